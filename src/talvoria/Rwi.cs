/*
 * An RNA set up with s(22, 4, false); ToString lists each of the first h() bytes of c() through
 * RwY.wy.
 */
namespace talvoria {
internal sealed class Rwi : RNA {
	public  Rwi() {
		s(22, 4, false);
		W = 3;
	}

	public override string ToString() {
		base.ToString();
		byte[] dat = c();
		for (int i = 0; i < h(); ++i) {
			jgs.f(", ");
			jgs.f(RwY.wy(dat[i]));
		}
		return jgs.f();
	}
}
}
