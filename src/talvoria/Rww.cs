/*
 * Sets up an RNA with s(23, 4, false) and W = 3.
 */
namespace talvoria {
internal sealed class Rww : RNA {
	public  Rww() {
		s(23, 4, false);
		W = 3;
	}
}
}
