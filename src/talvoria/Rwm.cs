/*
 * Sets up an RNA with s(6, 1, false) and W = 3.
 */
namespace talvoria {
internal sealed class Rwm : RNA {

	/// <summary>Constructor.</summary>
	public  Rwm() {
		s(6, 1, false);
		W = 3;
	}
}
}
