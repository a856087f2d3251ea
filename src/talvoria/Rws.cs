/*
 * An RNA set up with s(21, 4, false); ToString lists each of the first h() bytes of c() through
 * RwY.wu.
 */
namespace talvoria {
internal sealed class Rws : RNA {
	public  Rws() {
		s(21, 4, false);
		W = 3;
	}

	public override string ToString() {
		base.ToString();
		byte[] dat = c();
		for (int i = 0; i < h(); ++i) {
			jgs.f(", ");
			jgs.f(RwY.wu(dat[i]));
		}
		return jgs.f();
	}
}

}
