/*
 * Sets up an RNA with s(2, 2, false) and W = 3.
 */
namespace talvoria {
internal sealed class RwR : RNA {
	public  RwR() {
		s(2, 2, false);
		W = 3;
	}
}
}
