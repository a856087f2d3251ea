/*
 * Reads and writes a CFB-encrypted packet body that starts with a check prefix of blockSize + 2
 * bytes, whose last two bytes repeat the two before them. e() decrypts the first two blocks under
 * a zero IV, tests that repeat and builds a new decryptor from the ciphertext at offset 2. I()
 * then decrypts a whole body, or QF() decrypts a streamed body chunk by chunk. L() writes the same
 * prefix layout, then D(), or Qt() followed by QW(), encrypts the data.
 */
namespace talvoria {

using System;
using System.Security.Cryptography;

/// <summary>The Sym. Enc. Data packet.</summary>
/// <remarks>The OpenPGP packet name is Symmetrically Encrypted Data.</remarks>
internal sealed class RwA : RNm {
	/// <summary>
	/// Cipher block size in bytes, set by e() or L() from the algorithm's bit size divided by 8.
	/// </summary>
	private int blockSize;
	private ICryptoTransform cipher;
	/// <summary>
	/// Ciphertext read past the prefix in e(); in stream mode it is moved to pending.
	/// </summary>
	private readonly RBx prefix = new RBx();
	/// <summary>
	/// Streamed ciphertext not yet decrypted; QF keeps partial blocks here until more data arrives.
	/// </summary>
	private readonly RBx pending = new RBx();
	private readonly RBx data = new RBx();

	/// <summary>Constructor.</summary>
	public  RwA() {
		U(9);
	}

	public override int QC() {
		return 0;
	}

	public byte[] T() {
		D();
		return data.X();
	}

	public int M() {
		D();
		return data.n();
	}

	public void e(byte[] TKey, int TKeyOffset, int algorithm) {
		try {
			SymmetricAlgorithm ia = RwY.h(algorithm);
			RwY.g(ia, CipherMode.CFB);
			RwY.v(ia, PaddingMode.None);
			blockSize = RwY.K(ia) / 8;
			cipher = ia.CreateDecryptor(TKey, new byte[blockSize]);
			// With a 16-byte block, ftLen is 18 and up to 32 bytes are taken, and the check below
			// compares byte 15 with 17 and byte 14 with 16.
			int ftLen = blockSize + 2;
			int length = blockSize * 2;
			byte[] ft = new byte[length];
			if (s()) {
				int n = 0;
				n = a(ft, length);
				length = RwY.II(length, n);
			} else {
				length = RwY.II(length, g());
				RwY.M(Y(), 0, ft, 0, length);
			}
			if (length < ftLen) throw new RBi(130, "Not enough data.");
			RBx rd = new RBx();
			byte[] enc = new byte[length];
			cipher.TransformBlock(ft, 0, length, enc, 0);
			rd.h(enc);
			if (rd.Az(ftLen - 3) != rd.Az(ftLen - 1)
				|| rd.Az(ftLen - 4) != rd.Az(ftLen - 2)) {
				throw new RBi(130, "The key is invalid.");
			}
			// The new decryptor starts from an IV taken from the ciphertext at offset 2, so data
			// after the prefix does not continue the first decryptor's state.
			cipher = ia.CreateDecryptor(TKey, RHz.D(ft, 2, blockSize));
			prefix.K(ft, length);
			// Drops the ftLen prefix bytes and keeps only ciphertext read past them.
			prefix.GX(ftLen);
			if (s()) {
				pending.Aq(prefix);
				prefix.w();
			}
		} catch (Exception e) {
			throw new RBi(e, 130, RwY.It(130));
		}
	}

	/// <summary>Decrypts the encrypted message data.</summary>
	/// <param name="rd">the output object.</param>
	public void I(byte[] TKey, int TKeyOffset, int algorithm, RBx rd) {
		try {
			e(TKey, TKeyOffset, algorithm);
			// Skips the blockSize + 2 prefix bytes and decrypts everything after them in one final
			// call.
			rd.h(cipher.TransformFinalBlock(Y(), blockSize + 2, g() - blockSize - 2));
		} catch (Exception e) {
			throw new RBi(e, 130, RwY.It(130));
		}
	}

	public void L(byte[] TKey, int TKeyOffset, int algorithm) {
		try {
			SymmetricAlgorithm ia = RwY.h(algorithm);
			RwY.g(ia, CipherMode.CFB);
			RwY.v(ia, PaddingMode.None);
			blockSize = RwY.K(ia) / 8;
			RBx rd = new RBx();
			RwY.M(rd, blockSize + 2);
			// Copies the bytes at n-3 and n-4 into the last two positions, which gives the repeat
			// that e() checks.
			rd.v(rd.n() - 1, rd.Az(rd.n() - 3));
			rd.v(rd.n() - 2, rd.Az(rd.n() - 4));
			prefix.Aq(rd);

			cipher = ia.CreateEncryptor(TKey, new byte[blockSize]);
			data.h(cipher.TransformFinalBlock(prefix.X(), 0, prefix.n()));
			// Re-keys with an IV taken from the encrypted prefix, as e() does when decrypting.
			cipher = ia.CreateEncryptor(TKey, RHz.D(data.X(), 2, blockSize));
		} catch (Exception e) {
			throw new RBi(e, 130, RwY.It(130));
		}
	}

	/// <summary>Encrypts the input data.</summary>
	/// <param name="In_dat">the input byte array.</param>
	/// <param name="In_datLength">the length of In_dat.</param>
	public void D(byte[] TKey, int TKeyOffset, int algorithm, byte[] In_dat, int In_datLength) {
		try {
			L(TKey, TKeyOffset, algorithm);
			// The encrypted input is added after the encrypted prefix already in data.
			data.X(cipher.TransformFinalBlock(In_dat, 0, In_datLength));
		} catch (Exception e) {
			throw new RBi(e, 130, RwY.It(130));
		}
	}

	protected internal override void QF() {
		jhb = 0;
		this.N = 0;
		byte[] buf = new byte[131072];
		// The body counts as ended when q() is false, or later when K() returns 0.
		bool endData = !q();
		int n = 0;
		n = a(buf, 131072);
		if (!endData && (K() == 0)) endData = true;
		if (n > 0) pending.J(buf, n);

		if (pending.n() > 0) {
			try {
				// Only whole blocks are decrypted mid-stream: with 16-byte blocks and 100 pending
				// bytes, 96 are decrypted and 4 wait for the next chunk.
				int block = pending.n() / blockSize * blockSize;
				RBx eq = new RBx();
				// On the last chunk, a partial block is also finished, but only while the output
				// stays under 131072 bytes; otherwise whole blocks go first.
				if (endData && (block + this.N < 131072)) {
					eq.h(cipher.TransformFinalBlock(pending.X(), 0, pending.n()));
					pending.w();
					RwY.M(eq.X(), 0, jha, N, eq.n());
					this.N += eq.n();
				} else {
					cipher.TransformBlock(pending.X(), 0, block, jha, N);
					pending.GX(block);
					this.N += block;
				}
			} catch (Exception e) {
				throw new RBi(e, 130, RwY.It(130));
			}
		}
	}

	protected internal override void Qt() {
		if (prefix.n() > 0) prefix.w();
		// Encrypts only whole blocks of jha, hands them to I() and moves the remainder to the
		// front of jha for the next call or for QW().
		int block = N / blockSize * blockSize;
		if (block > 0) {
			byte[] dec = new byte[block];
			try {
				cipher.TransformBlock(jha, 0, block, dec, 0);
			} catch (Exception e) {
				throw new RBi(e, 123, RwY.It(123));
			}
			I(dec, block);
		}
		N -= block;
		RwY.M(jha, block, jha, 0, N);
	}

	/// <summary>Encrypts the information data of this packet.</summary>
	protected internal override void QW() {
		RBx rd = new RBx();
		try {
			RBx ys = new RBx();
			if (this.N > 0) ys.J(jha, N);
			// TransformFinalBlock accepts a partial last block here because no padding is used.
			rd.h(cipher.TransformFinalBlock(ys.X(), 0, ys.n()));
		} catch (Exception e) {
			throw new RBi(e, 123, RwY.It(123));
		}
		I(rd.X(), rd.n());
	}

	protected internal override void xA(RBx fd) {
		// Unless U() holds, there must be encrypted bytes to write.
		if (!U() && data.n() <= 0) throw new RBi(113, RwY.It(113));
		fd.J(data.X(), data.n());
	}

	protected internal override void QA() {
		data.w();
		D(data, -1);
	}

	public override string ToString() {
		base.ToString();
		jgs.f("\r\n\tEncrypted Data: ");
		// Stream bodies are shown as a placeholder, with K() as the length when s() holds;
		// otherwise the bytes of Y() are dumped.
		if (s() || U()) {
			jgs.f("[Dynamic Data]");
			if (s()) {
				jgs.f(", len = ");
				jgs.o(K());
			}
		} else RwY.NX(Y(), g(), jgs);
		return jgs.f();
	}
}
}
