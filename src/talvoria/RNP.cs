/*
 * Holds a public-key encrypted session key packet of type 1 and version 3: a key ID, a public-key
 * algorithm, one or two encrypted fields and, once decrypted, a symmetric algorithm and a session
 * key. J decrypts the fields with a private key into the session key, and p does the reverse,
 * filling the fields from the session key and a public key. Algorithm 16 goes through ElGamal, the
 * RwY.IR family through RSA, and 18 through ECDH using the shared helper a, which derives a
 * wrapping key and then wraps or unwraps. QA parses the fields from a packet body and xA writes
 * them back in the same order, so what p or QA stores is what xA serializes.
 */
using System;
using System.Security.Cryptography;

namespace talvoria
{
	internal sealed class RNP : RNT
	{
		private int version;
		private int algorithm;
		/// <summary>
		/// Filled from the first decrypted byte in J, and placed first in the plaintext that p
		/// builds.
		/// </summary>
		private byte symmetricAlgorithm;
		private RBx keyId = new RBx();
		/// <summary>
		/// First encrypted value: the RSA or first ElGamal value, or the ephemeral ECDH point.
		/// </summary>
		private RBx firstField = new RBx();
		/// <summary>
		/// Second ElGamal value, or for ECDH the wrapped session key, which p stores with a
		/// one-byte length in front.
		/// </summary>
		private RBx secondField = new RBx();
		/// <summary>
		/// Session key without the algorithm byte or checksum; J sets it only after the checksum
		/// matches, and p encrypts it.
		/// </summary>
		private RBx sessionKey = new RBx();
		/// <summary>
		/// Sets packet type 1, matching the factory's tag for this class, with defaults of version
		/// 3, algorithm 1 and symmetric algorithm 3.
		/// </summary>
		public RNP()
		{
			this.U(1);
			this.version = 3;
			this.algorithm = 1;
			this.symmetricAlgorithm = 3;
		}
		public int c()
		{
			base.D();
			return this.version;
		}
		public byte[] M()
		{
			base.D();
			return this.keyId.X();
		}
		/// <summary>
		/// Calls base.n() only when the new bytes differ from the stored ones; v, e and M follow
		/// the same pattern, while T and n call it on every store.
		/// </summary>
		public void B(byte[] data, int length)
		{
			if (!this.keyId.o(data, length))
			{
				this.keyId.K(data, length);
				base.n();
			}
		}
		public int X()
		{
			base.D();
			return this.algorithm;
		}
		public void v(int value)
		{
			if (this.algorithm != value)
			{
				this.algorithm = value;
				base.n();
			}
		}
		public byte[] o()
		{
			base.D();
			return this.firstField.X();
		}
		public int I()
		{
			base.D();
			return this.firstField.n();
		}
		public void T(byte[] data, int length)
		{
			this.firstField.K(data, length);
			base.n();
		}
		public byte[] B()
		{
			base.D();
			return this.secondField.X();
		}
		public int h()
		{
			base.D();
			return this.secondField.n();
		}
		public void n(byte[] data, int length)
		{
			this.secondField.K(data, length);
			base.n();
		}
		/// <summary>
		/// Unlike the getters above, U, w and D return their values without calling base.D() first.
		/// </summary>
		public byte U()
		{
			return this.symmetricAlgorithm;
		}
		public void e(byte value)
		{
			if (this.symmetricAlgorithm != value)
			{
				this.symmetricAlgorithm = value;
				base.n();
			}
		}
		public byte[] w()
		{
			return this.sessionKey.X();
		}
		public int D()
		{
			return this.sessionKey.n();
		}
		public void M(byte[] data, int length)
		{
			if (!this.sessionKey.o(data, length))
			{
				this.sessionKey.K(data, length);
				base.n();
			}
		}
		/// <summary>
		/// Decrypts the stored fields with key, whose runtime type must match the algorithm (Hj for
		/// 16, RSAParameters for the RSA family, YY for 18), or RBi 508 is thrown; fingerprint and
		/// kdfParameters are used only by the ECDH branch.
		/// </summary>
		public void J(object key, RBx fingerprint, RBx kdfParameters)
		{
			RBx decrypted = new RBx();
			if (X() == 16)
			{
				// ElGamal is refused with RBi 109 whenever RwY.n() holds, as the message names
				// FIPS.
				if (RwY.n())
				{
					throw new RBi(109, "ElGamal is not a FIPS compliant algorithm.");
				}
				if (!(key is Hj))
				{
					throw new RBi(508, "Mismatch key and algorithm, should not happen!");
				}
				HA elGamal = (HA)Yx.jP("ElGamal");
				elGamal.Qm((Hj)key);
				decrypted.h(elGamal.QP(new byte[][]{ o(), B() }));
			}
			else if (RwY.IR(X()))
			{
				if (!(key is RSAParameters))
				{
					throw new RBi(508, "Mismatch key and algorithm, should not happen!");
				}
				Cl rsa = (Cl)Yx.jP("RSA");
				rsa.Qi((RSAParameters)key);
				decrypted.h(rsa.QV(o()));
			}
			else if (X() == 18)
			{
				if (!(key is YY))
				{
					throw new RBi(508, "Mismatch key and algorithm, should not happen!");
				}
				YY privateKey = (YY)key;
				// The sender's ephemeral key is rebuilt on the private key's curve (vt), so a()
				// takes the curve OID from the same curve on both sides; the first field holds its
				// point, loaded through H when n() is true and through L otherwise.
				YY ephemeralKey = new YY();
				ephemeralKey.vt = privateKey.vt;
				if (ephemeralKey.n())
				{
					ephemeralKey.H = RwY.R(o());
				}
				else
				{
					ephemeralKey.L(o());
				}
				RNP.a(decrypted, false, B(), privateKey, ephemeralKey, fingerprint, kdfParameters);
			}
			else
			{
				throw new RBi(508, "Unsupported asymmetric algorithm, should not happen!");
			}
			// The plaintext is one symmetric-algorithm byte, the key bytes and a two-byte
			// checksum, so fewer than three bytes cannot hold it. Example: 35 bytes give the
			// algorithm at index 0, 32 key bytes from index 1, and the checksum at indexes 33 and
			// 34.
			if (decrypted.n() < 3)
			{
				throw new RBi(508, "Invalid session key data, should not happen!");
			}
			this.symmetricAlgorithm = decrypted.X()[0];
			RBx checksum = new RBx();
			RBx keyData = new RBx();
			RBx computedChecksum = new RBx();
			checksum.K(decrypted.AM(decrypted.n() - 2), 2);
			keyData.K(decrypted.AM(1), decrypted.n() - 3);
			// The checksum is recomputed over the key bytes alone with RwY.I and compared with the
			// stored two bytes; a mismatch throws RBi 130 before sessionKey is touched.
			RwY.I(keyData.X(), keyData.n(), computedChecksum);
			if (!computedChecksum.o(checksum.X(), checksum.n()))
			{
				throw new RBi(130, "Invalid public key session key.");
			}
			this.sessionKey.Aq(keyData);
		}
		/// <summary>
		/// Encrypts the session key to the public key given as key and stores the result in the
		/// fields; the plaintext is the symmetric-algorithm byte, the session key and its RwY.I
		/// checksum, the same layout that J checks.
		/// </summary>
		public void p(object key, RBx fingerprint, RBx kdfParameters)
		{
			RBx plain = new RBx();
			plain.Y(this.U());
			plain.J(this.sessionKey.X(), this.sessionKey.n());
			RwY.I(this.sessionKey.X(), this.sessionKey.n(), plain);
			if (X() == 16)
			{
				if (RwY.n())
				{
					throw new RBi(109, "ElGamal is not a FIPS compliant algorithm.");
				}
				if (!(key is Hj))
				{
					throw new RBi(508, "Mismatch key and algorithm, should not happen!");
				}
				HA elGamal = (HA)Yx.jP("ElGamal");
				elGamal.Qm((Hj)key);
				// ElGamal yields two values, stored in the first and second fields.
				byte[][] encrypted = elGamal.Qd(plain.X());
				T(encrypted[0], encrypted[0].Length);
				n(encrypted[1], encrypted[1].Length);
				return;
			}
			if (RwY.IR(X()))
			{
				if (!(key is RSAParameters))
				{
					throw new RBi(508, "Mismatch key and algorithm, should not happen!");
				}
				Cl rsa = (Cl)Yx.jP("RSA");
				rsa.Qi((RSAParameters)key);
				RBx encrypted = new RBx();
				encrypted.h(rsa.Qu(plain.X()));
				T(encrypted.X(), encrypted.n());
				// RSA uses only the first field, so the second is set from RHC.V with length zero.
				n(RHC.V, 0);
				return;
			}
			if (X() == 18)
			{
				if (!(key is YY))
				{
					throw new RBi(508, "Mismatch key and algorithm, should not happen!");
				}
				YY publicKey = (YY)key;
				YH ecdh = (YH)Yx.jP("ECDH");
				ecdh.a(publicKey.vt);
				// A fresh ephemeral key pair on the recipient's curve is made on each call, and
				// its public point goes into the first field.
				YY ephemeralKey = ecdh.q(true);
				RBx wrapped = new RBx();
				RNP.a(wrapped, true, plain.X(), ephemeralKey, publicKey, fingerprint, kdfParameters);
				byte[] ephemeralPoint;
				if (ephemeralKey.n())
				{
					ephemeralPoint = RwY.IP(ephemeralKey.H);
				}
				else
				{
					ephemeralPoint = ephemeralKey.g(false);
				}
				T(ephemeralPoint, ephemeralPoint.Length);
				// plain is reset and reused to build the second field as a one-byte length
				// followed by the wrapped bytes. Example: a 48-byte wrapped result is stored as 49
				// bytes, the first holding 48.
				plain.w();
				RNT.f(plain, wrapped.n(), 1);
				plain.J(wrapped.X(), wrapped.n());
				n(plain.X(), plain.n());
				return;
			}
			throw new RBi(508, "Unsupported asymmetric algorithm, should not happen!");
		}
		/// <summary>
		/// Writes the version byte, key ID and algorithm byte, then the fields in the layout QA
		/// reads; an empty first field throws RBi 113, and an algorithm outside the three handled
		/// families throws RBi 109 with the algorithm's name.
		/// </summary>
		protected internal override void xA(RBx output)
		{
			RNT.f(output, this.version, 1);
			RNT.I(output, this.keyId.X(), this.keyId.n());
			RNT.f(output, this.algorithm, 1);
			if (this.firstField.n() <= 0)
			{
				throw new RBi(113, RwY.It(113));
			}
			if (RwY.IR(this.algorithm))
			{
				RNT.o(output, this.firstField.X(), this.firstField.n());
				return;
			}
			if (this.algorithm == 16)
			{
				RNT.o(output, this.firstField.X(), this.firstField.n());
				RNT.o(output, this.secondField.X(), this.secondField.n());
				return;
			}
			if (this.algorithm == 18)
			{
				RNT.o(output, this.firstField.X(), this.firstField.n());
				// The ECDH second field is written as raw bytes, matching the length byte that p
				// places in front of it.
				output.J(this.secondField.X(), this.secondField.n());
				return;
			}
			RBx message = new RBx();
			message.q("Unsupport public-key algorithms: ");
			message.f(RwY.wJ(this.algorithm));
			throw new RBi(109, message.f());
		}
		/// <summary>
		/// Parses the body in the order xA writes it and accepts only version 3; both fields are
		/// cleared before reading so no values from an earlier parse remain, and an algorithm
		/// outside the three families leaves them empty without an error.
		/// </summary>
		protected internal override void QA()
		{
			this.version = base.p(1);
			if (this.version != 3)
			{
				throw new RBi(108, "Unsupport version of Public-Key Encrypted Session Key Packet.");
			}
			this.keyId.w();
			this.q(this.keyId);
			this.algorithm = base.p(1);
			this.firstField.w();
			this.secondField.w();
			if (RwY.IR(this.algorithm))
			{
				this.s(this.firstField);
				return;
			}
			if (this.algorithm == 16)
			{
				this.s(this.firstField);
				this.s(this.secondField);
				return;
			}
			if (this.algorithm == 18)
			{
				this.s(this.firstField);
				// For ECDH the second field is preceded by a one-byte count, read with p(1) and
				// passed to D.
				this.D(this.secondField, base.p(1));
			}
		}
		/// <summary>
		/// Appends header values to the shared jgs buffer; field dumps are written only for the RSA
		/// family and algorithm 16, and any other algorithm gets the unsupported line instead.
		/// </summary>
		public override string ToString()
		{
			base.ToString();
			this.jgs.f("\r\n\tVersion: ");
			this.jgs.o(this.c());
			this.jgs.f("\r\n\tKeyId: ");
			RwY.NX(this.M(), 8, this.jgs);
			this.jgs.f("\r\n\tPublic-key algorithm: ");
			this.jgs.f(RwY.wJ(this.X()));
			this.jgs.f("\r\n\tSymmetric algorithm: ");
			this.jgs.f(RwY.wA((int)this.U()));
			if (RwY.IR(this.X()))
			{
				this.jgs.f("\r\n\tField1: ");
				RwY.NX(this.o(), this.I(), this.jgs);
			}
			else if (this.X() == 16)
			{
				this.jgs.f("\r\n\tField1: ");
				RwY.NX(this.o(), this.I(), this.jgs);
				this.jgs.f("\r\n\tField2: ");
				RwY.NX(this.B(), this.h(), this.jgs);
			}
			else
			{
				this.jgs.f("\r\nUnsupported public-key algorithm!!!");
			}
			return this.jgs.f();
		}
		/// <summary>
		/// ECDH step shared by both directions: derives a wrapping key from localKey and remoteKey
		/// through the provider's v, using the remote key's curve OID, algorithm ID 18,
		/// kdfParameters, the fixed sender label and the fingerprint. It then wraps (wrap true) or
		/// unwraps data with jx and appends the result to output; errors use code 123 when wrapping
		/// and 130 when unwrapping.
		/// </summary>
		public static void a(RBx output, bool wrap, byte[] data, YY localKey, YY remoteKey, RBx fingerprint, RBx kdfParameters)
		{
			RBx buffer = new RBx();
			int dataLength = data.Length;
			int errorCode = wrap ? 123 : 130;
			// kdfParameters.Az(2) selects the KDF hash and Az(3) the wrapping cipher; only hashes
			// 8 to 10 and ciphers 7 to 9 pass.
			int hashAlgorithm = kdfParameters.Az(2);
			int cipherAlgorithm = kdfParameters.Az(3);
			if (cipherAlgorithm != 7 && cipherAlgorithm != 8 && cipherAlgorithm != 9)
			{
				throw new RBi(errorCode, "Unsupported KDF symmetric algorithm.");
			}
			if (hashAlgorithm != 8 && hashAlgorithm != 9 && hashAlgorithm != 10)
			{
				throw new RBi(errorCode, "Unsupported KDF Hash algorithm.");
			}
			byte[] curveOid = RwY.IN(remoteKey.vt);
			RNT.s(buffer, curveOid);
			byte[] algorithmId = new byte[]{ 18 };
			byte[] senderLabel = RHz.Hr("Anonymous Sender    ");
			string hashName = RwY.wu(hashAlgorithm);
			RBx wrapKey = new RBx();
			YH ecdh = (YH)Yx.jP("ECDH");
			ecdh.z(localKey);
			wrapKey.h(ecdh.v(remoteKey, hashName, buffer.X(), algorithmId, kdfParameters.X(), senderLabel, fingerprint.X()));
			wrapKey.Gf(RwY.Ie(cipherAlgorithm) / 8);
			if (wrap)
			{
				// Pads to a multiple of 8 with bytes that each equal the pad count, adding a full
				// 8 when the data is already aligned. Example: 35 bytes get five bytes of value 5,
				// giving 40; 32 bytes get eight bytes of value 8.
				int padding = 8 - dataLength % 8;
				buffer.K(data, dataLength);
				for (int index = 0; index < padding; index++)
				{
					buffer.w((char)padding);
				}
				data = buffer.X();
				dataLength = buffer.n();
			}
			jx keyWrap = new jx();
			RBx result = new RBx();
			try
			{
				if (wrap)
				{
					result.h(keyWrap.q(wrapKey.X(), data, 0, dataLength));
				}
				else
				{
					result.h(keyWrap.D(wrapKey.X(), data, 0, dataLength));
				}
			}
			catch (Exception)
			{
				buffer.w();
				buffer.T("Failed to %s AES cipher", new object[]{ wrap ? "wrap" : "unwrap" });
				throw new RBi(errorCode, buffer.f());
			}
			int resultLength = result.n();
			if (!wrap)
			{
				// After unwrapping, the last byte is the pad count; the result must be longer than
				// 8 bytes, and the count must be at most 16 and at most the result length,
				// otherwise RBi 508 is thrown. Example: 40 bytes ending in 5 leave 35 bytes in
				// output.
				if (resultLength <= 8 || result.Az(resultLength - 1) > 16 || result.Az(resultLength - 1) > resultLength)
				{
					throw new RBi(508, "Invalid padded session key, should not happen!");
				}
				resultLength -= result.Az(resultLength - 1);
			}
			output.K(result.X(), resultLength);
		}
	}
}
