/*
 * Sets up an RNA with s(7, 5, false) and W = 3.
 */
namespace talvoria {
internal sealed class Rwk : RNA {
	/// <summary>Constructor.</summary>
	public  Rwk() {
		s(7, 5, false);
		W = 3;
	}
}
}
