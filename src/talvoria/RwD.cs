/*
 * Sets up an RNA with s(28, 1, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwD : RNA {
	/// <summary>Constructor.</summary>
	public  RwD() {
		s(28, 1, false);
		W = 3;
	}
}
}
