/*
 * Sets up an RNA with s(25, 5, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwO : RNA {
	/// <summary>Constructor.</summary>
	public  RwO() {
		s(25, 5, false);
		W = 3;
	}
}
}
