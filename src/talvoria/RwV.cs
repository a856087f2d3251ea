/*
 * Sets up an RNA with s(9, 6, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwV : RNA {
	/// <summary>Constructor.</summary>
	public  RwV() {
		s(9, 6, false);
		W = 3;
	}
}
}
