/*
 * Builds a CMS enveloped-data wrapper around a content stream and hands it out as a readable
 * stream. The constructor wraps one content key for each recipient certificate, encodes the whole
 * ContentInfo once, and splits that encoding into a prefix and a suffix around the point where the
 * encrypted content belongs. Reads then drive FillBuffer's state machine: first the prefix, then
 * the content in 64 KB pieces, encrypted and framed as OCTET STRING pieces, then the final padded
 * block, then the suffix. The transform, the held-back plaintext and the state carry over between
 * calls, so reads must run in order.
 */
using System;
using System.Security.Cryptography;

namespace talvoria
{
	internal sealed class RPf : RCD
	{
		public const int t = 0;

		public const int f = 1;

		/// <summary>
		/// FillBuffer moves through these in order 0, 1, 2, 3; no case matches state 3, so the
		/// buffer stays empty and reads report end of data.
		/// </summary>
		private const int StatePrefix = 0;

		private const int StateContent = 1;

		private const int StateSuffix = 2;

		private const int StateDone = 3;

		private const int StateReserved = 6;

		private RCD content;

		private ICryptoTransform encryptor;

		private byte[] buffer;

		private int bufferLength;

		private string contentHeader = "";

		/// <summary>
		/// Plaintext not yet encrypted. It starts as the encoded content header and then holds the
		/// tail kept back from each read, so the TransformFinalBlock call always receives it.
		/// </summary>
		private byte[] pending = new byte[0];

		private int state;

		/// <summary>
		/// Encoded ContentInfo bytes from before and after the offset where the streamed ciphertext
		/// goes.
		/// </summary>
		private byte[] prefix;

		private byte[] suffix;

		private int bufferPosition;

		private ROO logger;

		/// <summary>
		/// recipients must hold recipientCount certificates; a null entry or a DSA certificate
		/// throws before any key is made. The algorithm OID sets the IV length, the key size and
		/// the transform. An unsupported OID is rejected only at the end, after the header encoding
		/// has been built.
		/// </summary>
		internal RPf(RCD contentStream, string header, RCi recipients, int recipientCount, string algorithmOid, int keySize, bool useOaep, string oaepHash, string mgfHash, string oaepParams, int recipientIdentifierType, ROO logger)
		{
			content = contentStream;
			contentHeader = header;
			this.logger = logger;
			iez[] identifiers = new iez[recipientCount];
			iGs[] publicKeys = new iGs[recipientCount];
			for (int i = 0; i < recipientCount; i++)
			{
				if (recipients.s(i) == null)
				{
					throw new RBi(ROY.Q, "Certificate " + (i + 1) + " was null.");
				}
				identifiers[i] = new iez();
				identifiers[i].T(((iTs)recipients.s(i)).xb());
				if (RHz.It(identifiers[i].f.E.H.X.L, "1.2.840.10040.4.1"))
				{
					throw new RBi(ROY.H, "The encryption certificate is a DSA certificate and cannot be used for encryption. Please specify an RSA certificate.");
				}
				publicKeys[i] = identifiers[i].f.E.a;
			}
			// AES OIDs share this prefix and get a 16-byte IV; every other algorithm gets 8 bytes.
			byte[] iv = new byte[((!algorithmOid.StartsWith("2.16.840.1.101.3.4.1", StringComparison.Ordinal)) ? 8 : 16)];
			byte[][] encryptedKeys = new byte[recipientCount][];
			// For 3DES, DES and RC4 the caller's keySize is replaced with a fixed size; RC2 and
			// AES keep the value passed in.
			if (algorithmOid.Equals("1.2.840.113549.3.7"))
			{
				keySize = 192;
			}
			else if (algorithmOid.Equals("1.3.14.3.2.7"))
			{
				keySize = 64;
			}
			else if (algorithmOid.Equals("1.2.840.113549.3.4"))
			{
				keySize = 128;
			}
			// The key is allocated in whole bytes, so 128 bits gives a 16-byte key and a size such
			// as 100 is refused.
			if (keySize % 8 != 0)
			{
				throw new RBi(ROY.M, "Illegal encryption key size.");
			}
			byte[] key = new byte[keySize / 8];
			ROj random = new ROj();
			random.K(iv);
			random.K(key);
			// Default OAEP label. It is replaced only when useOaep is set and oaepParams is
			// non-empty, and whatever value remains is also written into each recipient's OAEP
			// parameters.
			byte[] oaepLabel = RHH.kzw;
			for (int j = 0; j < recipientCount; j++)
			{
				object publicKey = null;
				// Recipients whose key algorithm name contains ECDSA get an EC key object built
				// from the algorithm parameter OID and the key bytes; all others are treated as
				// RSA, using the modulus and exponent from the key.
				if (iTi.IF(identifiers[j].t.X.L).Contains("ECDSA"))
				{
					YY ecKey = new YY();
					ecKey.f(((iGk)identifiers[j].f.E.H.I).L);
					ecKey.L(publicKeys[j].i);

					publicKey = ecKey;
				}
				else
				{
					publicKey = new RSAParameters
					{
						Modulus = ((ieQ)publicKeys[j]).X.i,
						Exponent = ((ieQ)publicKeys[j]).N.i
					};
				}

				try
				{
					if (useOaep)
					{
						if (!RHz.Lx(oaepParams))
						{
							_WriteLog(logger, 2, "OAEPParams: " + oaepParams, "ENCRYPT");
							oaepLabel = RHz.g(8, RHz.Hf(oaepParams));
						}
					}
					// An empty hash name defaults to sha1, and an empty MGF hash follows the OAEP
					// hash. These assignments change the parameters themselves, so they also hold
					// for later recipients and for the OAEP parameter block below.
					if (RHz.Lx(oaepHash))
					{
						oaepHash = "sha1";
					}
					if (RHz.Lx(mgfHash))
					{
						mgfHash = oaepHash;
					}
					encryptedKeys[j] = Yx.q(publicKey, key, useOaep, oaepLabel, oaepHash, mgfHash);
				}
				catch (YV ex)
				{
					throw new RBi(ex, ROY.y, "Unable to encrypt data");
				}
			}

			iel contentInfo = new iel();
			contentInfo.t.L = "1.2.840.113549.1.7.3";
			iee envelopedData = new iee();
			envelopedData.t.s = 0;
			for (int i = 0; i < recipientCount; i++)
			{
				_WriteLog(logger, 1, "Encrypting with certificate: \"" + iTi.IA(((iTs)recipients.s(i)).xO()) + "\"", "ENCRYPT");
				ieN recipientInfo = new ieN();
				recipientInfo.n.i = encryptedKeys[i];
				// Identifier type 0 writes version 0 with issuer and serial number; any other
				// value writes version 2 with the value from xA.
				if (recipientIdentifierType == 0)
				{
					recipientInfo.X.s = 0;
					recipientInfo.U.D = identifiers[i].f.W;
					recipientInfo.U.D.L = identifiers[i].f.W.L;
                    recipientInfo.U.u = identifiers[i].f.r;
					recipientInfo.U.u.K = identifiers[i].f.r.i;
				}
				else
				{
					recipientInfo.X.s = 2;
					recipientInfo.v.i = ((iTs)recipients.s(i)).xA();
				}
				recipientInfo.k.X.L = (useOaep ? "1.2.840.113549.1.1.7" : "1.2.840.113549.1.1.1");
				recipientInfo.k.I = new iGG();
				if (useOaep)
				{
					ieG oaepParameters = new ieG();
					oaepParameters.N = new ieT();
					oaepParameters.N.X.L = iOD.g(oaepHash);
					oaepParameters.G = new iUi();
					if (RHz.Lx(mgfHash))
					{
						mgfHash = oaepHash;
					}
					oaepParameters.G.d.X.L = iOD.g(mgfHash);
					oaepParameters.D = new ieT();
					oaepParameters.D.X.L = "1.2.840.113549.1.1.9";
					iGf labelValue = new iGf();
					labelValue.i = oaepLabel;
					oaepParameters.D.I = labelValue;
					recipientInfo.k.I = oaepParameters;
				}
				envelopedData.A.B(recipientInfo);
			}
			envelopedData.c.u.L = "1.2.840.113549.1.7.1";
			envelopedData.c.h.X.L = algorithmOid;
			iGs algorithmParameters = null;
			// RC2 carries the IV plus the key size as parameters, RC4 has its parameters flagged
			// with B(false), and every other algorithm stores the IV as an OCTET STRING.
			if (algorithmOid.Equals("1.2.840.113549.3.2"))
			{
				ieR rc2Parameters = new ieR();
				rc2Parameters.f.i = iv;
				rc2Parameters.M(keySize);
				algorithmParameters = rc2Parameters;
			}
			else
			{
				algorithmParameters = new iGf(iv);
			}
			if (algorithmOid.Equals("1.2.840.113549.3.4"))
			{
				envelopedData.c.h.I.B(false);
			}
			else
			{
				envelopedData.c.h.I = algorithmParameters;
			}
			contentInfo.r.M = envelopedData;
			RPO.f(logger, envelopedData, "ENCRYPT");
			iGU encoded = contentInfo.g();
			// encoded.M marks where the content belongs. Bytes before it are sent first, and bytes
			// from it to the end are sent after all ciphertext.
			prefix = RHz.D(encoded.u, 0, encoded.M);
			suffix = RHz.D(encoded.u, encoded.M, encoded.u.Length - encoded.M);
			SymmetricAlgorithm symmetricAlgorithm = null;
			try
			{
				if (algorithmOid.Equals("1.2.840.113549.3.7"))
				{
					symmetricAlgorithm = Yx.jY("3des");
				}
				else if (algorithmOid.Equals("1.2.840.113549.3.2"))
				{
					symmetricAlgorithm = Yx.jY("rc2");
				}
				else if (algorithmOid.Equals("1.3.14.3.2.7"))
				{
					symmetricAlgorithm = Yx.jY("des");
				}
				else if (algorithmOid.Equals("1.2.840.113549.3.4"))
				{
					symmetricAlgorithm = Yx.jY("rc4");
				}
				else
				{
					if (!algorithmOid.StartsWith("2.16.840.1.101.3.4.1", StringComparison.Ordinal))
					{
						throw new RBi(ROY.M, "Unsupported encryption algorithm \"" + algorithmOid + "\".");
					}
					symmetricAlgorithm = Yx.jY("aes");
				}
				_WriteLog(logger, 1, "Using encryption algorithm: \"" + ROT.X(algorithmOid) + "\"", "ENCRYPT");
				// For the block ciphers, PKCS7 padding lets TransformFinalBlock close the stream
				// even when pending is empty.
				Yx.w(symmetricAlgorithm, PaddingMode.PKCS7);
				encryptor = symmetricAlgorithm.CreateEncryptor(key, iv);
			}
			catch (YV)
			{
				throw new RBi(ROY.y, "Unable to encrypt data");
			}
		}

		/// <summary>
		/// Returns the next output byte and refills when the buffer runs out; -1 means every stage
		/// has run.
		/// </summary>
		public override int tm()
		{
			if (bufferPosition >= bufferLength)
			{
				FillBuffer();
				if (bufferLength <= 0)
				{
					return -1;
				}
			}
			return buffer[bufferPosition++];
		}

		public override int kP(byte[] target)
		{
			return EF(target, 0, target.Length);
		}

		/// <summary>
		/// Copies from the current buffer and refills as needed, so one call can span stages. It
		/// returns less than count only once FillBuffer produces nothing.
		/// </summary>
		public override int EF(byte[] target, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				if (bufferPosition >= bufferLength)
				{
					FillBuffer();
				}
				if (bufferLength <= 0)
				{
					break;
				}
				int chunk = Math.Min(count - total, bufferLength - bufferPosition);
				RBH.Y(buffer, bufferPosition, target, offset + total, chunk);
				total += chunk;
				bufferPosition += chunk;
			}
			return total;
		}

		public override int tS()
		{
			// Adds the buffered bytes to whatever the content stream reports. This counts
			// plaintext still to come, not the larger encrypted output, and is clamped at zero.
			int available = bufferLength - bufferPosition + content.tS();
			if (available <= 0)
			{
				return 0;
			}
			return available;
		}

		public override void tG()
		{
			content.tG();
		}

		/// <summary>
		/// Resets the buffer and produces the next stage's output; an empty result is read as the
		/// end.
		/// </summary>
		private void FillBuffer()
		{
			bufferPosition = 0;
			bufferLength = 0;
			switch (state)
			{
			case StatePrefix:
				buffer = RHz.B(prefix);
				bufferLength = buffer.Length;
				state = StateContent;
				// The content header bytes are seeded into pending so they are encrypted ahead of
				// the first content bytes.
				if (contentHeader.Length > 0)
				{
					pending = RHz.Hf(contentHeader);
                }
				break;
			case StateContent:
			{
				// pending is copied to the front of a 64 KB work array, and new content is read
				// into the space after it.
				byte[] chunk = new byte[65536];
				RBH.Y(pending, 0, chunk, 0, pending.Length);
				bufferLength = content.EF(chunk, pending.Length, chunk.Length - pending.Length);
				if (bufferLength > 0)
				{
					bufferLength += pending.Length;
					// The last partial block is kept back, or a full block when the data is
					// aligned. With 16-byte blocks and 100 bytes in hand, 4 are kept and 96
					// encrypted; with exactly 96, 16 are kept and 80 encrypted.
					int remainder = bufferLength % encryptor.InputBlockSize;
					int kept = ((remainder == 0) ? encryptor.InputBlockSize : remainder);
					bufferLength -= kept;
					pending = RHz.D(chunk, bufferLength, kept);
					// Nothing was left to encrypt this round, so FillBuffer recurses to read more
					// content instead of returning an empty buffer, which callers would take as
					// the end.
					if (bufferLength == 0)
					{
						FillBuffer();
						break;
					}
					byte[] encrypted = new byte[bufferLength];
					try
					{
						bufferLength = encryptor.TransformBlock(chunk, 0, bufferLength, encrypted, 0);
					}
					catch (Exception ex)
					{
						throw new ROm(ROY.y, "Unknown crypto error: " + RBi.U(ex));
					}
					// The six spare bytes hold the OCTET STRING tag plus a length of up to five
					// bytes, which g writes before the ciphertext.
					buffer = new byte[bufferLength + 6];
					int headerLength = g(buffer, bufferLength);
					RBH.Y(encrypted, 0, buffer, headerLength, bufferLength);
					bufferLength += headerLength;
					break;
				}
				// The content is exhausted: the held-back bytes are finished with padding and
				// wrapped the same way, and the machine moves on to the suffix.
				try
				{
					byte[] finalBlock = encryptor.TransformFinalBlock(pending, 0, pending.Length);
					buffer = new byte[finalBlock.Length + 6];
					int headerLength = g(buffer, finalBlock.Length);
					RBH.Y(finalBlock, 0, buffer, headerLength, finalBlock.Length);
					bufferLength = headerLength + finalBlock.Length;
					state = StateSuffix;
				}
				catch (Exception)
				{
					throw new ROm(ROY.C, "Could not decode message.");
				}
				break;
			}
			case StateSuffix:
				buffer = RHz.B(suffix);
				bufferLength = buffer.Length;
				state = StateDone;
				_WriteLog(logger, 1, "Encryption complete", "INFO");
				break;
			}
		}

		/// <summary>
		/// Writes an OCTET STRING tag (4) and a DER length for h into b and returns the header
		/// size. Below 128 the length is one byte. Otherwise 0x80 plus the count of length bytes is
		/// followed by big-endian bytes, so 300 gives 04 82 01 2C and returns 4.
		/// </summary>
		private static int g(byte[] b, int h)
		{
			int position = 0;
			b[position++] = 4;
			if (h < 128)
			{
				b[position++] = (byte)h;
			}
			else
			{
				int lengthBytes = 0;
				for (int i = 0; i < 4; i++)
				{
					if ((h >> 8 * i) != 0)
					{
						lengthBytes = i + 1;
					}
				}
				b[position++] = (byte)(lengthBytes | 0x80);
				for (int index = lengthBytes; index > 0; index--)
				{
					b[position++] = (byte)((h >> (index * 8 - 8)) & 0xFF);
				}
			}
			return position;
		}

		/// <summary>
		/// Writes only when a logger is set, OW() is at least the message level and Ot() is true.
		/// </summary>
		private static void _WriteLog(ROO logger, int level, string message, string category)
		{
			if (logger != null && logger.OW() >= level && logger.Ot())
			{
				logger.Ej(level, message, category);
			}
		}
	}
}
