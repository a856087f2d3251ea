/*
 * Sets up an RNA with s(24, 1, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwP : RNA {

	/// <summary>Constructor.</summary>
	public  RwP() {
		s(24, 1, false);
		W = 3;
	}
}

}
