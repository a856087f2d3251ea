/*
 * Sets up an RNA with s(3, 6, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwG : RNA {
	/// <summary>Constructor.</summary>
	public  RwG() {
		s(3, 6, false);
		W = 3;
	}
}
}
