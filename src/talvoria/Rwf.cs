/*
 * Sets up an RNA with s(32, 4, false) and W = 3.
 */
namespace talvoria {
internal sealed class Rwf : RNA {

	/// <summary>Constructor.</summary>
	public  Rwf() {
		s(32, 4, false);
		W = 3;
	}
}
}
