/*
 * Reads and writes a CFB-encrypted packet whose plaintext is a blockSize + 2 byte check prefix,
 * then the data, then a 22-byte trailer made of a marker and a digest from integrityHash. Unlike
 * RwA, the cipher runs as one continuous CFB stream from a zero IV and is not re-keyed after the
 * prefix. f() checks the prefix and starts the hash. h() then decrypts a whole body, or QF() a
 * stream, and both hold back the last 22 plaintext bytes in decrypted so that M() can check them.
 * For writing, X() builds the prefix, and T(), or Qt() followed by QW(), hashes, appends the
 * trailer and encrypts.
 */
namespace talvoria {

using System;
using System.Security.Cryptography;

/// <summary>The Sym. Enc. Integr. Prot. Data packet.</summary>
/// <remarks>The OpenPGP packet name is Symmetrically Encrypted Integrity Protected Data.</remarks>
/// <seealso cref="RwA"/>
internal sealed class RwQ : RNm {
	private int version;
	private int blockSize;
	private ICryptoTransform cipher;
	/// <summary>
	/// Number of bytes at the start of prebuffer still waiting to be decrypted.
	/// </summary>
	private int pendingLength;
	/// <summary>
	/// Takes in the plaintext prefix, the data and the marker; its digest becomes the last 20 bytes
	/// of the trailer.
	/// </summary>
	internal HashAlgorithm integrityHash;
	private readonly RBx data = new RBx();
	private readonly RBx prefix = new RBx();
	/// <summary>
	/// Decrypted plaintext not yet handed out; at the end it holds the 22-byte trailer that M()
	/// checks.
	/// </summary>
	private readonly RBx decrypted = new RBx();
	private readonly byte[] prebuffer = new byte[262144]; // avails 256KB as a prebuffer

	/// <summary>Constructor.</summary>
	public  RwQ() {
		U(18);
		version = 1;
		this.blockSize = 0;
		pendingLength = 0;
	}

	/// <summary>Returns the version number of this packet.</summary>
	/// <returns>Currently 1.</returns>
	public int B() {
		D();
		return version;
	}

	public byte[] T() {
		D();
		return data.X();
	}

	public int n() {
		D();
		return data.n();
	}

	public override int QC() {
		return 1;
	}

	public void f(byte[] TKey, int TKeyOffset, int algorithm) {
		try {
			SymmetricAlgorithm ia = RwY.h(algorithm);
			RwY.g(ia, CipherMode.CFB);
			RwY.v(ia, PaddingMode.None);
			this.blockSize = RwY.K(ia) / 8;
			cipher = ia.CreateDecryptor(TKey, new byte[blockSize]);
			RBx rd = new RBx();
			int ftLen = this.blockSize + 2;
			int length = this.blockSize * 2;
			byte[] ft = new byte[length];
			if (s()) {
				int n = 0;
				n = a(ft, length);
				// A short read is retried until both blocks are filled, the stream ends or a read
				// returns nothing.
				if (n < length && q()) {
					int offset = n;
					byte[] buffer = new byte[length];
					while ((offset < length) && (q()) && (n > 0)) {
						n = a(buffer, length - offset);
						if (n <= 0) break;
						RwY.M(buffer, 0, ft, offset, n);
						offset += n;
					}
					n = offset;
				}
				length = RwY.II(length, n);
			} else {
				length = RwY.II(length, n());
				RwY.M(T(), 0, ft, 0, length);
			}
			// With 8-byte blocks, ftLen is 10 and 16 bytes are read, and bytes 7 and 9 and bytes 6
			// and 8 must match.
			if (length < ftLen) throw new RBi(130, "Not enough data.");
			byte[] ds = new byte[length];
			cipher.TransformBlock(ft, 0, length, ds, 0);
			rd.h(ds);
			if (rd.Az(ftLen - 3) != rd.Az(ftLen - 1) || rd.Az(ftLen - 4) != rd.Az(ftLen - 2)) {
				throw new RBi(130, "The key is invalid.");
			}
			// The hash starts with the first ftLen decrypted bytes; the same decryptor then
			// carries on with no new IV.
			integrityHash = RwY.e(2);
			RwY.D(integrityHash, rd.X(), ftLen);
			// prefix now holds the decrypted bytes read past ftLen, which are plaintext data, not
			// ciphertext.
			prefix.Aq(rd);
			prefix.GX(ftLen);
			if (s()) {
				this.decrypted.Aq(prefix);
				prefix.w();
			}
		} catch (Exception e) {
			throw new RBi(e, 130, RwY.It(130));
		}
	}

	/// <summary>Decrypts the encrypted message data.</summary>
	/// <param name="fd">the output object.</param>
	public void h(byte[] TKey, int TKeyOffset, int algorithm, RBx fd) {
		try {
			f(TKey, TKeyOffset, algorithm);
			// Decryption resumes right after the bytes f() already read: with 16-byte blocks,
			// prefix has 14 bytes, so bpsiz is 32.
			int bpsiz = prefix.n() + this.blockSize + 2;
			// The bytes already decrypted go first, so fd is in order.
			fd.Aq(prefix);
			fd.X(cipher.TransformFinalBlock(T(), bpsiz, n() - bpsiz));
			// The trailing 22 bytes are a 2-byte marker and a 20-byte hash; everything before
			// them is hashed here, and M hashes the marker.
			RwY.D(integrityHash, fd.X(), fd.n() - 22);
			// The trailer is kept for M(), which must be called to check integrity; fd is then cut
			// back to the data alone.
			this.decrypted.K(fd.AM(fd.n() - 22), 22);
			fd.Gf(fd.n() - 22);
		} catch (Exception e) {
			throw new RBi(e, 130, RwY.It(130));
		}
	}

	public void X(byte[] TKey, int TKeyOffset, int algorithm) {
		try {
			SymmetricAlgorithm ia = RwY.h(algorithm);
			RwY.g(ia, CipherMode.CFB);
			RwY.v(ia, PaddingMode.None);
			this.blockSize = RwY.K(ia) / 8;
			RBx rd = new RBx();
			// Once RwY.M gives rd its blockSize + 2 bytes, the bytes at n-3 and n-4 are copied
			// into the last two, which gives the repeat f() checks.
			RwY.M(rd, this.blockSize + 2);
			rd.v(rd.n() - 1, rd.Az(rd.n() - 3));
			rd.v(rd.n() - 2, rd.Az(rd.n() - 4));
			prefix.Aq(rd);
			// Zero IV with no later re-keying, as in f().
			cipher = ia.CreateEncryptor(TKey, new byte[blockSize]);
			integrityHash = RwY.e(2);
		} catch (YV e) {
			throw new RBi((Exception)e, 130, RwY.It(130));
		}
	}

	/// <summary>Encrypts the input data.</summary>
	/// <param name="In_dat">the input byte array.</param>
	/// <param name="In_datLength">the length of In_dat.</param>
	public void T(byte[] TKey, int TKeyOffset, int algorithm, byte[] In_dat, int In_datLength) {
		try {
			X(TKey, TKeyOffset, algorithm);
			// The hash takes the prefix, then the data, then the marker through RwY.B, the call
			// used for the last input before RwY.J reads the digest.
			RwY.D(integrityHash, prefix.X(), prefix.n());
			RwY.D(integrityHash, In_dat, In_datLength);
			byte[] fd4 = new byte[2];
			fd4[0] = unchecked((byte)0xD3);
			fd4[1] = 0x14;
			RwY.B(integrityHash, fd4, 2);
			RBx rd = new RBx();
			rd.J(prefix.X(), prefix.n());
			rd.J(In_dat, In_datLength);
			rd.J(fd4, 2);
			// The digest goes after the marker, so the plaintext ends with the 22-byte trailer,
			// and all of it is encrypted in one call.
			RwY.J(integrityHash, rd);
			data.h(cipher.TransformFinalBlock(rd.X(), 0, rd.n()));
		} catch (Exception e) {
			throw new RBi(e, 130, RwY.It(130));
		}
	}

	/// <summary>Checks if the decrypted message has not been modified.</summary>
	public void M() {
		bool d = true;
		// 211 and 20 are 0xD3 and 0x14, the marker that T() and QW() write; any other length or
		// marker counts as modified.
		if ((decrypted.n() == 22) && (decrypted.Az(0) == 211) && (decrypted.Az(1) == 20)) {
			try {
				RwY.B(integrityHash, decrypted.X(), decrypted.n() - 20);
			} catch (Exception e) {
				throw new RBi(e, 130, RwY.It(130));
			}
			// Once the marker has been hashed, only the 20 stored digest bytes remain to compare
			// with the computed digest.
			decrypted.GX(2);
			RBx fd = new RBx();
			RwY.J(integrityHash, fd);
			d = !fd.o(decrypted.X(), decrypted.n());
		}
		if (d) throw new RBi(123, "The decrypted data was modified.");
		// decrypted is cleared only after a successful check.
		decrypted.w();
	}

	protected internal override void xA(RBx fd) {
		RNT.f(fd, version, 1);
		if (!U() && data.n() <= 0) throw new RBi(113, RwY.It(113));
		fd.J(data.X(), data.n());
	}

	protected internal override void QA() {
		// Only version 1 is accepted; any other version raises error 108 before the body is read.
		version = p(1);
		if (version == 1) {
			data.w();
			D(data, -1);
		} else {
			RBx rd = new RBx();
			rd.q("Do not support version ");
			rd.o(version);
			rd.f(" symmetrically encrypted integrity protected data packet.");
			throw new RBi(108, rd.f());
		}
	}

	protected internal override void QF() {
		jhb = 0;
		this.N = 0;
		byte[] buf = new byte[131072];
		bool endData = !q();
		int n = 0;
		// Keeps reading until more than 22 bytes are decrypted, the body ends or a read returns
		// nothing, so data beyond the held-back trailer can be returned.
		do {
			n = a(buf, 131072);
			if (!endData && (K() == 0)) endData = true;
			if (n > 0) {
				RwY.M(buf, 0, prebuffer, pendingLength, n);
				this.pendingLength += n;
			}

			if (this.pendingLength > 0) {
				try {
					int block = this.pendingLength / blockSize * blockSize;
					// As in RwA, the final call also takes a partial block, but only if the output
					// stays under 131072 bytes.
					if (endData && (block + this.N < 131072)) {
						this.decrypted.X(cipher.TransformFinalBlock(prebuffer, 0, this.pendingLength));
						this.pendingLength = 0;
					} else {
						byte[] eq = new byte[block];
						cipher.TransformBlock(prebuffer, 0, block, eq, 0);
						this.decrypted.J(eq, block);
						// Leftover bytes of a partial block move to the front of prebuffer.
						if (block < this.pendingLength) {
							RwY.M(prebuffer, block, prebuffer, 0, this.pendingLength - block);
							this.pendingLength -= block;
						} else this.pendingLength = 0;
					}
				} catch (Exception e) {
					throw new RBi(e, 130, RwY.It(130));
				}
			}

		} while (!endData && ((this.decrypted.n() <= 22) && (n > 0)));
		// Everything but the last 22 decrypted bytes is released to jha and hashed. With 100 bytes
		// decrypted, 78 are released and 22 stay, since they may be the trailer.
		if (this.decrypted.n() > 22) {
			RwY.M(this.decrypted.X(), 0, jha, this.N, this.decrypted.n() - 22);
			this.N += (this.decrypted.n() - 22);
			try {
				RwY.D(integrityHash, this.decrypted.X(), this.decrypted.n() - 22);
			} catch (YV e) {
				throw new RBi((Exception)e, 130, RwY.It(130));
			}
			this.decrypted.GX(this.decrypted.n() - 22);
		}
	}

	protected internal override void Qt() {
		RBx rd = new RBx();
		byte[] buf = jha;
		int length = this.N;
		// On the first call, the plaintext prefix is placed before jha's data, so it is hashed and
		// encrypted ahead of the body.
		if (prefix.n() > 0) {
			rd.J(prefix.X(), prefix.n());
			prefix.w();
			rd.J(jha, this.N);
			buf = rd.X();
			length = rd.n();
		}

		// With 16-byte blocks, 18 prefix bytes plus 30 data bytes give 48, so three blocks are
		// hashed and encrypted and nothing is left over.
		int block = length / blockSize * blockSize;
		if (block > 0) {
			byte[] dec = new byte[block];
			try {
				RwY.D(integrityHash, buf, block);
				cipher.TransformBlock(buf, 0, block, dec, 0);
			} catch (Exception e) {
				throw new RBi(e, 123, RwY.It(123));
			}
			I(dec, block);
		}
		// The partial block moves to the start of jha for the next call or for QW().
		this.N = length - block;
		RwY.M(buf, block, jha, 0, this.N);
	}

	/// <summary>Encrypts the information data of this packet.</summary>
	protected internal override void QW() {
		RBx rd = new RBx();
		try {
			RBx ys = new RBx();
			// The remaining bytes are hashed, then the marker and the digest are appended before
			// the final encryption, as in T().
			if (this.N > 0) {
				ys.J(jha, N);
				RwY.D(integrityHash, jha, N);
			}

			byte[] fd = new byte[2];
			fd[0] = unchecked((byte)0xD3);
			fd[1] = 0x14;
			RwY.B(integrityHash, fd, 2);
			ys.J(fd, 2);
			RwY.J(integrityHash, ys);
			rd.h(cipher.TransformFinalBlock(ys.X(), 0, ys.n()));
		} catch (Exception e) {
			throw new RBi(e, 123, RwY.It(123));
		}
		I(rd.X(), rd.n());
	}

	public override string ToString() {
		base.ToString();
		jgs.f("\r\n\tVersion: ");
		jgs.o(B());
		jgs.f("\r\n\tEncrypted Data: ");
		if (s() || U()) {
			jgs.f("[Dynamic Data]");
			if (s()) {
				jgs.f(", len = ");
				jgs.o(K());
			}
		} else RwY.NX(T(), n(), jgs);
		return jgs.f();
	}
}
}
