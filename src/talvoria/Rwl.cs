/*
 * Sets up an RNA with s(30, 4, false) and W = 3.
 */
namespace talvoria {
internal sealed class Rwl : RNA {
	/// <summary>Constructor.</summary>
	public  Rwl() {
		s(30, 4, false);
		W = 3;
	}
}
}
