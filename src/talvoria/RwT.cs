/*
 * Sets up an RNA with s(4, 5, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwT : RNA {
	public  RwT() {
		s(4, 5, false);
		W = 3;
	}
}
}
