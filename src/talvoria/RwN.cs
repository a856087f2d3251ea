/*
 * Sets up an RNA with s(16, 3, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwN : RNA {

	/// <summary>Constructor.</summary>
	public  RwN() {
		s(16, 3, false);
		W = 3;
	}
}
}
