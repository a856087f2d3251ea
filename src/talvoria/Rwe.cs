/*
 * Sets up an RNA with s(26, 1, false) and W = 3.
 */
namespace talvoria {
internal sealed class Rwe : RNA {
	/// <summary>Constructor.</summary>
	public  Rwe() {
		s(26, 1, false);
		W = 3;
	}
}

}
