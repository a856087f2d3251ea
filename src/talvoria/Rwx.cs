/*
 * Sets up an RNA with s(10, 4, false) and W = 3.
 */
namespace talvoria {
internal sealed class Rwx : RNA {

	/// <summary>Constructor.</summary>
	public  Rwx() {
		s(10, 4, false);
		W = 3;
	}
}
}
