/*
 * Holds a key packet made of a version, a symmetric algorithm number, the RPs in s2k and an
 * optional encrypted key. a() fills b_out through s2k.Y from the string and the algorithm. If an
 * encrypted key is present, a() then uses b_out as the key to decrypt it in CFB mode under a zero
 * IV and writes the result to b_out.
 */
namespace talvoria {

using System;
using System.Security.Cryptography;

/// <summary>The Sym. Enc. Session Key packet.</summary>
/// <remarks>The OpenPGP packet name is Symmetric-Key Encrypted Session Key.</remarks>
internal sealed class Rwj : RNT {
	private int version;
	private byte algorithm;
	private readonly RPs s2k = new RPs();
	private readonly RBx encryptedKey = new RBx();

	public  Rwj() {
		U(3);
		version = 4;
		// Defaults are version 4 and algorithm 3; QA overwrites both when reading.
		algorithm = 3;
	}

	public int o() {
		base.D();
		return version;
	}

	public byte X() {
		return algorithm;
	}

	public void n(byte out0) {
		// n() is called only when the algorithm actually changes.
		if (algorithm != out0) {
			algorithm = out0;
			n();
		}
	}

	public RPs e() {
		base.D();
		return s2k;
	}

	public byte[] s() {
		base.D();
		return encryptedKey.X();
	}

	public int D() {
		base.D();
		return encryptedKey.n();
	}

	public void a(string str, RBx b_out) {
		try {
			e().Y(b_out, str, RwY.Ie(algorithm));
			// Without an encrypted key, b_out keeps the bytes produced by s2k.Y.
			if ((s() != null) && (D() > 0)) {
				SymmetricAlgorithm ia = RwY.h((int)algorithm);
				RwY.g(ia, CipherMode.CFB);
				RwY.v(ia, PaddingMode.None);
				ICryptoTransform icd = ia.CreateDecryptor(b_out.X(), new byte[RwY.K(ia) / 8]);
				b_out.h(icd.TransformFinalBlock(s(), 0, D()));
			}
		} catch (Exception e) {
			throw new RBi(e, 130, RwY.It(130));
		}
	}

	protected internal override void xA(RBx fd) {
		f(fd, version, 1);
		f(fd, algorithm & 0xFF, 1);
		RNT.n(fd, s2k);
		if (encryptedKey.n() >= 0) fd.J(encryptedKey.X(), encryptedKey.n());
	}

	protected internal override void QA() {
		version = p(1);
		algorithm = (byte)p(1);
		Y(s2k);
		encryptedKey.w();
		D(encryptedKey, -1);
		// The version is checked only after the whole body has been read.
		if (version != 4) {
			RBx rd = new RBx();
			rd.q("Do not support version ");
			rd.o(version);
			rd.f(" symmetric key encrypted session key packet.");
			throw new RBi(108, rd.f());
		}
	}

	public override string ToString() {
		base.ToString();
		jgs.f("\r\n\tVersion: ");
		jgs.o(o());
		jgs.f("\r\n\tSymmetric Algorithm: ");
		jgs.f(RwY.wA(X()));
		jgs.f("\r\n\tS2K: ");
		jgs.f(s2k.ToString());
		jgs.f("\r\n\tEncrypted Session Key: ");
		RwY.NX(s(), D(), jgs);
		return jgs.f();
	}
}
}
