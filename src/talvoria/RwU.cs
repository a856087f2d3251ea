/*
 * Sets up an RNA with s(27, 4, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwU : RNA {
	/// <summary>Constructor.</summary>
	public  RwU() {
		s(27, 4, false);
		W = 3;
	}
}
}
