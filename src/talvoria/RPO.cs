/*
 * Decrypts a CMS enveloped-data message that arrives in pieces, possibly as PEM or Base64 text,
 * and passes the plaintext to an ROw target. c classifies and decodes incoming text, feeds it to
 * an iel parser and keeps whatever the parser leaves unconsumed. Ex takes content bytes, builds
 * the symmetric decryptor on first use from the parsed envelope, and batches them into a 64 KB
 * buffer. InitDecryptor picks the RecipientInfo matching a configured or added certificate,
 * unwraps the content key and checks content type, cipher and IV. Decrypt withholds the last block
 * in tail so B can strip PKCS7 padding with TransformFinalBlock.
 */
using System;

namespace talvoria
{
	internal sealed class RPO : iwD
	{
		private const int MinimumBuffer = 512; //minimum buffer before processing

		private ROw output;
		private iel parser;
		private System.Security.Cryptography.ICryptoTransform decryptor;
		private RPl base64Decoder;
		private string contentAlgorithm;
		private string recipientCert;
		private string keyAlgorithm;
		/// <summary>
		/// Set when a random content key replaced a failed key unwrap; B then tolerates a bad final
		/// block.
		/// </summary>
		private bool usedRandomKey;
		/// <summary>
		/// When true, only RSAES-OAEP key transport is accepted.
		/// </summary>
		private bool requireOaep;
		private int keyBits; //size of decryption key

		private ROl events;
		private ROO logger;

		//digital IDs
		private RCi certificates = new RCi();

		//OID to Field label
		protected internal System.Collections.Hashtable U = new System.Collections.Hashtable();

		//buffers
		private byte[] remainder = new byte[0];
		/// <summary>
		/// Batch buffer for Ex; its first pendingLength bytes hold content not yet decrypted.
		/// </summary>
		private byte[] pending = new byte[65536];

		//flags
		private bool detectEncoding = true;
		//bufs
		private RBV detectBuffer = new RBV();
		/// <summary>
		/// tailLength counts the bytes in tail, the block withheld from TransformBlock; tail is
		/// sized to one cipher block in InitDecryptor.
		/// </summary>
		private int tailLength;
		private byte[] tail;
		private int pendingLength;
		private RPA reader = new RPA();
		private string recipientCertAlt = "";
		//config flags
		private bool randomKeyOnFailure = true;

		/// <summary>
		/// Scratch buffer reused by Decrypt to join tail with new data.
		/// </summary>
		private RBV blockBuffer = new RBV();

		internal RPO(ROl eventSink, ROw target, iTs certificate, string cert, string certAlt)
		{
			this.events = eventSink;
			this.output = target;
			this.certificates.Clear();
			this.certificates.Add(certificate);
			this.parser = new iel(this);
			this.recipientCert = cert;
			this.recipientCertAlt = certAlt;
			this.randomKeyOnFailure = true;
			this.usedRandomKey = false;
			RBR.D(this.U, "1.2.840.113549.1.9.1", "E");
			RBR.D(this.U, "2.5.4.3", "CN");
			RBR.D(this.U, "2.5.4.6", "C");
			RBR.D(this.U, "2.5.4.7", "L");
			RBR.D(this.U, "2.5.4.8", "S");
			RBR.D(this.U, "2.5.4.9", "STREET");
			RBR.D(this.U, "2.5.4.10", "O");
			RBR.D(this.U, "2.5.4.11", "OU");
			RBR.D(this.U, "2.5.4.12", "T");
			RBR.D(this.U, "2.5.4.17", "PostalCode");
			if (certificate == null || !certificate.xl())
			{
				throw new RBi(ROY.o, "No digital id was specified.");
			}
			String serialNumber = certificate.qb();
			if (cert == null || cert.Length == 0)
			{
				if (certAlt == null || certAlt.Length == 0)
				{
					if (serialNumber == null || serialNumber.Length == 0)
					{
						throw new RBi(ROY.B, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
					}
				}
			}
		}
		public void I(iTs certificate)
		{
			this.certificates.Add(certificate);
		}
		public string L()
		{
			return this.contentAlgorithm;
		}
		public string M()
		{
			return this.keyAlgorithm;
		}
		/// <summary>
		/// Changing the policy also clears the record of a random key having been used.
		/// </summary>
		public void w(bool enabled)
		{
			this.randomKeyOnFailure = enabled;
			this.usedRandomKey = false;
		}
		public bool I()
		{
			return this.usedRandomKey;
		}
		public void c(bool required)
		{
			this.requireOaep = required;
		}
		public void J(ROO log)
		{
			this.logger = log;
		}
		public int g()
		{
			return this.keyBits;
		}
		/// <summary>
		/// Returns the number of bytes the parser consumed from the leftover bytes plus the decoded
		/// input, not the count passed in. While input is still being collected for classification
		/// it returns 0.
		/// </summary>
		public int c(byte[] data, int offset, int length)
		{
			//Data coming off wire may be either Binary, Base64 or PEM
			//until input has been classified, buffer then write
			//PEM overrides base64, base64 overrides binary
			if (this.reader.Y(data, offset, length))
			{
				// When the reader yields data, its buffer, offset and length replace the caller's;
				// a length of zero means nothing is ready yet.
				data = this.reader.s();
				offset = this.reader.h();
				length = this.reader.p();
				if (length == 0)
				{
					return 0;
				}
				if (this.reader.e()) //PEM
				{
					RPO.Log(this.logger, 1, "INFO", "Input message PEM encoded");
				}
				// PEM implies Base64, so classification is switched off and decoding starts here.
				if (this.base64Decoder == null && this.reader.e()) //PEM
				{
					this.detectEncoding = false;
					this.base64Decoder = new RPl();
				}
			}
			if (detectEncoding)
			{
				if (this.detectBuffer != null)
				{
					// Check whether it's Base64 encoded (Base64 Header available)
					this.detectBuffer.X(data, offset, offset + length);
					// At least 512 bytes are gathered before RPD.B looks for Base64, so short
					// chunks are buffered and 0 is returned. Once classified, detectBuffer is
					// dropped and its whole content is processed.
					if (this.detectBuffer.T() < 512)
					{
						return 0;
					}
					data = this.detectBuffer.h();
					offset = 0;
					length = data.Length;
					this.detectBuffer = null;
				}
				// If RPD.B says no, the data is treated as binary and later chunks skip detection.
				if (RPD.B(data, offset, length))
				{
					RPO.Log(this.logger, 1, "INFO", "Input message Base64 encoded");
					this.base64Decoder = new RPl();
				}
				this.detectEncoding = false;
			}
			if (this.base64Decoder != null)
			{
				data = this.base64Decoder.c(data, offset, length);
				offset = 0;
				length = data.Length;
			}
			// Bytes the parser did not consume last time are placed before the new input, and
			// whatever it leaves now is kept for the next call. For example, 10 left over plus 100
			// new with 90 consumed leaves 20.
			byte[] combined = new byte[remainder.Length + length];
			RBH.Y(remainder, 0, combined, 0, remainder.Length);
			RBH.Y(data, offset, combined, remainder.Length, length);
			int count = parser.Gl(combined, 0);
			remainder = new byte[combined.Length - count];
			RBH.Y(combined, count, remainder, 0, combined.Length - count);
			return count;
		}
		/// <summary>
		/// The decryptor is built on the first content bytes because it reads the envelope the
		/// parser has already parsed. Input is batched in pending until adding it would reach 65536
		/// bytes; 60000 pending plus 6000 new decrypts all 66000 at once from a fresh array.
		/// </summary>
		public void Ex(byte[] data, int offset, int length)
		{
			if (decryptor == null)
			{
				this.InitDecryptor();
			}
			if (pendingLength + length >= this.pending.Length)
			{
				byte[] tmp = new byte[pendingLength + length];
				RBH.Y(this.pending, 0, tmp, 0, pendingLength);
				RBH.Y(data, offset, tmp, pendingLength, length);
				this.Decrypt(tmp, 0, tmp.Length);
				pendingLength = 0;
			}
			else //fill buffer before processing
			{
				RBH.Y(data, offset, this.pending, pendingLength, length);
				pendingLength += length;
			}
		}
		/// <summary>
		/// The recipient's issuer, converted with iTi.c, and the given issuer both pass through
		/// iTi.IA before an exact string comparison.
		/// </summary>
		private static bool IssuerMatches(string issuer, iei recipient)
		{
			//returns true if the issuer dn matches this detail
			string expected = iTi.IA(iTi.c(recipient.D.t));
			string actual = iTi.IA(issuer);
			return expected.Equals(actual);
		}
		/// <summary>
		/// Runs from the first Ex call. It first gathers issuer, serial bytes and key identifier
		/// from recipientCert (loaded as iTs type 7) or recipientCertAlt (type 6). Without either,
		/// at least one added certificate must carry a serial number or key identifier. Any failure
		/// is rethrown as ROm, with an RBi error's code appended to the message.
		/// </summary>
		private void InitDecryptor()
		{
			RPO.Log(this.logger, 1, "DECRYPT", "Initializing decryptor");
			string issuer = "";
			byte[] serialBytes = null;
			byte[] skid = null;
			//do decrypt init
			try
			{
				if ((recipientCert != null) && (recipientCert.Length > 0))
				{
					iTs dig = new iTs(7, recipientCert, "", "*");
					issuer = dig.xO();
					serialBytes = RHz.HC(dig.qb());
					skid = dig.xA();
				}
				else if ((recipientCertAlt != null) && (recipientCertAlt.Length > 0))
				{
					iTs dig = new iTs(6, recipientCertAlt, "", "*");
					issuer = dig.xO();
					serialBytes = RHz.HC(dig.qb());
					skid = dig.xA();
				}
				else
				{
					bool noSerial = true;
					bool noKeyId = true;
					for (int i = 0; i < this.certificates.T(); i++)
					{
						iTs candidate = (iTs) certificates.s(i);
						if (noSerial)
						{
							noSerial = RHz.Lx(candidate.qb());
						}
						if (noKeyId)
						{
							noKeyId = (candidate.xA() == null || candidate.xA().Length == 0);
						}
					}
					if (noSerial && noKeyId)
					{
						throw new RBi(ROY.B, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
					}
				}
				// The parser's current content must be enveloped data.
				if (!(parser.r.M is iee))
				{
					throw new RBi(ROY.V, "Data is not encrypted data!");
				}
				iee enveloped = (iee) parser.r.M;
				RPO.f(this.logger, enveloped, "DECRYPT");

				if (!enveloped.c.u.L.Equals("1.2.840.113549.1.7.1")) //REQUIRE_DATA_TYPE_OID
				{
					throw new RBi(ROY.V, "Unrecognized encrypted content type.");
				}
				// Accepted ciphers are 3DES-CBC, RC2-CBC, RC4, DES-CBC and AES-128, AES-192 and
				// AES-256 CBC.
				this.contentAlgorithm = enveloped.c.h.X.L;
				if ((!this.contentAlgorithm.Equals("1.2.840.113549.3.7")) && (!this.contentAlgorithm.Equals("1.2.840.113549.3.2")) && (!this.contentAlgorithm.Equals("1.2.840.113549.3.4")) && (!this.contentAlgorithm.Equals("1.3.14.3.2.7")) && (!this.contentAlgorithm.Equals("2.16.840.1.101.3.4.1.2")) && (!this.contentAlgorithm.Equals("2.16.840.1.101.3.4.1.22")) && (!this.contentAlgorithm.Equals("2.16.840.1.101.3.4.1.42")))
				{
					throw new RBi(ROY.M, "Unrecognized encryption algorithm.");
				}
				// 3DES, DES and AES carry the IV directly as parameters, and RC2 parameters are
				// parsed for it. RC4 has none, so iv stays null and both length checks skip it.
				iGs parameters = enveloped.c.h.I;
				byte[] iv = null;
				if (this.contentAlgorithm.Equals("1.2.840.113549.3.7") || this.contentAlgorithm.Equals("1.3.14.3.2.7") || this.contentAlgorithm.StartsWith("2.16.840.1.101.3.4.1", System.StringComparison.Ordinal))
				{
					iv = parameters.i;
				}
				else if (this.contentAlgorithm.Equals("1.2.840.113549.3.2"))
				{
					byte[] encoded = parameters.v(); //ignore version
					ieR rb2parms = new ieR();
					rb2parms.T(encoded);
					iv = rb2parms.f.i;
					rb2parms.B();
				}
				// AES needs a 16-byte IV, the other block ciphers an 8-byte one.
				if (this.contentAlgorithm.StartsWith("2.16.840.1.101.3.4.1", System.StringComparison.Ordinal) && iv.Length != 16)
				{
					throw new RBi(ROY.C, "Length of initialization vector must be 16.");
				}
				else if (!this.contentAlgorithm.Equals("1.2.840.113549.3.4") && !this.contentAlgorithm.StartsWith("2.16.840.1.101.3.4.1", System.StringComparison.Ordinal) && (iv.Length != 8))
				{
					throw new RBi(ROY.C, "Length of initialization vector must be 8.");
				}
				if (enveloped.A.c() == 0) //FAILURE
				{
					throw new RBi(ROY.C, "No RecipientInfos specified!");
				}
				// found remembers the last RecipientInfo index that matched anything, and
				// certIndex the certificate whose private key will be used.
				ieN rinfo = null;
				int found = -1;
				int certIndex = -1;
				string moreinfo = "";
				// Each RecipientInfo is tried in order until one is accepted: first the configured
				// serial number, then the configured key identifier, then a search of the added
				// certificates. A serial or key-identifier match uses the last added certificate's
				// key. Every recipient is reported to events, and rejected ones are appended to
				// moreinfo.
				for (int k = 0; k < enveloped.A.c(); k++)
				{
					ieN recipient = (ieN) enveloped.A.J(k);
					byte[] recipientSerial = recipient.U.u.i; //issuer's serial number
					byte[] recipientKeyId = recipient.v.i; //recipient's subject key id
					// The recipient serial is DER-encoded for comparison and shown in upper-case
					// hex for events and messages.
					byte[] serialDer = (new isV(1, recipientSerial)).Ah();
					string serialHex = RHz.Hg(serialDer).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
					string recipientIssuer = iTi.c(recipient.U.D.t); //Issuer of this recipient info

					string[] matchedIssuer = new string[]
						{""};

					bool isMatchedSerialNumber = false;
					bool validLocalKey = false;
					bool isMatchedSecretKey = false;
					bool isServiceCertMatched = false;

					if (serialBytes != null && iTi.wJ(serialDer, serialBytes))
					{
						isMatchedSerialNumber = true;
						validLocalKey = IssuerMatches(issuer, (((ieN) enveloped.A.J(k)).U));
						found = k;
						certIndex = this.certificates.T() - 1;
						if (validLocalKey)
						{
							matchedIssuer[0] = issuer;
						}
					}
					else if (skid != null && skid.Length != 0 && L(recipientKeyId, skid))
					{
						isMatchedSecretKey = true;
						found = k;
						certIndex = this.certificates.T() - 1;
					}
					else
					{
						// A certificate match also replaces issuer and serialBytes, which later
						// feed the log lines.
						int match = FindCertificate((((ieN) enveloped.A.J(k)).U), recipientKeyId, (certificates), matchedIssuer);
						if (match >= 0)
						{
							certIndex = match;
							isServiceCertMatched = true;
							found = k;
							issuer = ((iTs) certificates.s(certIndex)).xO();
							serialBytes = RHz.HC(((iTs) certificates.s(certIndex)).qb());
						}
					}
					if (events != null)
					{
						events.AA((matchedIssuer[0].Length > 0 ? matchedIssuer[0] : recipientIssuer), serialHex, RHz.Hg(recipientKeyId).ToUpper(System.Globalization.CultureInfo.InvariantCulture), this.contentAlgorithm);
					}
					if (!isServiceCertMatched && !isMatchedSerialNumber && !isMatchedSecretKey)
					{
						int match = FindCertificate((((ieN) enveloped.A.J(k)).U), recipientKeyId, (certificates), matchedIssuer);
						if (match >= 0)
						{
							certIndex = match;
							isServiceCertMatched = true;
							found = k;
							issuer = ((iTs) certificates.s(certIndex)).xO();
							serialBytes = RHz.HC(((iTs) certificates.s(certIndex)).qb());
						}
					}
					// When no issuer has been confirmed yet, the current issuer is compared again
					// so events and moreinfo can show it.
					if (RHz.Lx(matchedIssuer[0]))
					{
						validLocalKey = IssuerMatches(issuer, (((ieN) enveloped.A.J(k)).U));
						if (validLocalKey)
						{
							matchedIssuer[0] = issuer;
						}
					}
					//if I have a serial number, but it doesn't match, drop through and reject the recipient
					if ((isMatchedSerialNumber & validLocalKey) || isMatchedSecretKey || isServiceCertMatched)
					{
						rinfo = (ieN) enveloped.A.J(k);
						break;
					}
					else
					{
						moreinfo += "\r\nRecipient SerialNumber" + ": " + serialHex + ";  ";
						moreinfo += "Recipient Issuer" + ": " + (matchedIssuer[0].Length > 0 ? matchedIssuer[0] : recipientIssuer);
					}
				}
				// This happens only after a serial match whose issuer differed, since every other
				// match leaves the loop at once; the last such recipient is accepted.
				if (rinfo == null && found != -1)
				{
					//though haven't found an exact match, found an ekt match.
					rinfo = (ieN) enveloped.A.J(found);
				}
				// The detailed list goes to the error event while the exception carries a shorter
				// message.
				if (rinfo == null)
				{
					string msg = "This certificate cannot be used to decrypt this message. The message can be decrypted with one of the following certificates:" + moreinfo;
					if (events != null) { events.FG(ROY.B, msg); }
					throw new RBi(ROY.B, "This certificate cannot be used to decrypt this message. Check the error event for more detailed information.");
				}
				RPO.Log(this.logger, 1, "DECRYPT", "RecipientInfo " + found + " Matched");
				RPO.Log(this.logger, 1, "DECRYPT", "Matched Issuer      : " + iTi.IA(issuer));
				RPO.Log(this.logger, 1, "DECRYPT", "Matched SerialNumber: " + RHz.Hg(serialBytes));
				RPO.Log(this.logger, 1, "DECRYPT", "Encryption algorithm: " + this.contentAlgorithm + " (" + iTi.IQ(this.contentAlgorithm) + ")");
				RPO.Log(this.logger, 3, "DECRYPT", "EncryptedKey        : (" + rinfo.n.i.Length + " bytes) " + RHz.Hg(rinfo.n.i));
				byte[] data = rinfo.n.i;
				iTs cert = (iTs) certificates.s(certIndex);
				byte[] key = null;
				this.keyAlgorithm = iOD.s(rinfo.k.X.L);
				bool isRSA;
				// Only rsaEncryption (PKCS#1 v1.5) and RSAES-OAEP are accepted, and isRSA is true
				// just for OAEP.
				if (rinfo.k.X.L.Equals("1.2.840.113549.1.1.1"))
				{
					isRSA = false;
				}
				else if (rinfo.k.X.L.Equals("1.2.840.113549.1.1.7"))
				{
					isRSA = true;
				}
				else
				{
					throw new RBi(ROY.M, "Unrecognized secret key encryption algorithm (OID: " + rinfo.k.X.L + "). Please use RSA.");
				}

				// The private key is loaded with iTi.e when the certificate's qv value is 3,
				// otherwise with iTi.v.
				object privateKey = null;
				if (cert.qv() == 3)
				{
					privateKey = iTi.e(cert);
				}
				else
				{
					privateKey = iTi.v(cert);
				}
				byte[] label = null;
				string hash = null;
				string MGF = null;
				// OAEP hash, mask-generation hash and a non-empty label are taken from the
				// parameters when present; absent ones stay null for Yx.D.
				if (isRSA == true)
				{
					ieG oaepParams = (ieG) rinfo.k.I;
					if (oaepParams != null)
					{
						if (oaepParams.N != null)
						{
							hash = iOD.I(oaepParams.N.X.L);
						}
						if (oaepParams.G != null)
						{
							MGF = iOD.I(oaepParams.G.d.X.L);
						}
						if (oaepParams.D != null && oaepParams.D.I != null && oaepParams.D.I.i != null && oaepParams.D.I.i.Length > 0)
						{
							label = oaepParams.D.I.i;
						}
					}
				}
				else if (this.requireOaep == true)
				{
					throw new RBi(ROY.C, "S/MIME message was not encrypted with RSAES-OAEP.");
				}

				try
				{
					// keyBits is the unwrapped key size; a 24-byte 3DES key gives 192.
					key = Yx.D(privateKey, data, isRSA, label, hash, MGF);
					keyBits = key.Length * 8;
					RPO.Log(this.logger, 3, "DECRYPT", "Decrypted secret key: (" + key.Length + " bytes)");
				}
				catch (System.Exception ex)
				{
					// With PKCS#1 v1.5 and randomKeyOnFailure set, a failed unwrap is replaced by
					// a random key whose bit length comes from iOD.D. Decryption then continues,
					// and usedRandomKey makes B accept a bad final block. A negative length, OAEP
					// or a disabled policy rethrows the original error.
					if ((isRSA == false) && randomKeyOnFailure)
					{
						int keylen = iOD.D(this.contentAlgorithm);
						if (keylen < 0)
						{
							throw ex;
						}
						key = new byte[keylen / 8];
						Yx.ji(key);
						usedRandomKey = true;
					}
					else
					{
						throw ex;
					}
				}
				System.Security.Cryptography.SymmetricAlgorithm cipher = null;
				if (this.contentAlgorithm.Equals("1.2.840.113549.3.7"))
				{
					cipher = Yx.jY("3des");
				}
				else if (this.contentAlgorithm.Equals("1.2.840.113549.3.2"))
				{
					cipher = Yx.jY("rc2");
				}
				else if (this.contentAlgorithm.Equals("1.3.14.3.2.7"))
				{
					cipher = Yx.jY("des");
				}
				else if (this.contentAlgorithm.Equals("1.2.840.113549.3.4"))
				{
					cipher = Yx.jY("rc4");
				}
				else if (this.contentAlgorithm.StartsWith("2.16.840.1.101.3.4.1", System.StringComparison.Ordinal))
				{
					cipher = Yx.jY("aes");
				}
				// Padding is removed only by TransformFinalBlock in B, and tail holds one input
				// block for it.
				Yx.w(cipher, System.Security.Cryptography.PaddingMode.PKCS7);
				decryptor = cipher.CreateDecryptor(key, iv);
				tail = new byte[decryptor.InputBlockSize];
			}
			catch (System.Exception e)
			{
				string message = "Unable to decrypt message: " + RBi.U(e);
				if (e is RBi)
				{
					message += " (Code " + ((RBi) e).U() + ")";
				}
				throw new ROm(e, ROY.C, message);
			}
		}
		//checks for issuer serial, or matches by authkeyid
		//returns the index of the matching digital id, or -1
		private int FindCertificate(iei recipient, byte[] keyId, RCi candidates, string[] matchedIssuer)
		{
			int index = -1;
			if (candidates == null || candidates.T() == 0)
			{
				return -1;
			}
			byte[] serial = (new isV(1, recipient.u.i)).Ah(); //DER encode
			for (int i = 0; i < candidates.T(); i++)
			{
				iTs candidate = (iTs) candidates.s(i);
				string serialHex = candidate.qb();
				// An odd-length hex serial gets a leading zero so it converts to whole bytes, e.g.
				// "ABC" becomes "0ABC". A serial match also needs the issuer to match, while a
				// key-identifier match alone is enough.
				serialHex = serialHex.Length % 2 == 1 ? "0" + serialHex : serialHex;
				if (!RHz.Lx(serialHex))
				{
					byte[] temp = RHz.HC(serialHex);
					if (iTi.wJ(serial, temp) && IssuerMatches(candidate.xO(), recipient))
					{
						index = i;
						matchedIssuer[0] = candidate.xO();
						break;
					}
				}
				byte[] skid = candidate.xA();
				if (skid != null && skid.Length != 0 && L(keyId, skid))
				{
					index = i;
					break;
				}
			}
			return index;
		}
		/// <summary>
		/// Logs each RecipientInfo when the log is enabled at level 2 or more. Key-identifier
		/// recipients show the identifier and others their issuer and serial, while encrypted keys
		/// appear only at level 3.
		/// </summary>
		public static void f(ROO log, iee enveloped, string header)
		{
			if (log == null || log.OW() < 2 || !log.Ot())
			{
				return;
			}
			RPO.Log(log, 2, header, "RecipientInfo count: " + enveloped.A.c());
			for (int i = 0; i < enveloped.A.c(); i++)
			{
				ieN recipient = (ieN) enveloped.A.J(i);
				RPO.Log(log, 2, header, "-----BEGIN RecipientInfo " + i + "-----");
				RPO.Log(log, 2, header, "CMSVersion      : " + recipient.X.s);
				if (recipient.v.i.Length != 0)
				{
					RPO.Log(log, 2, header, "SubjectKeyIdentifier   : " + RHz.Hg(recipient.v.i));
				}
				else
				{
					RPO.Log(log, 2, header, "Issuer          : " + iTi.c(recipient.U.D.t));
					RPO.Log(log, 2, header, "SerialNumber    : " + RHz.Hg(recipient.U.u.i));
				}
				RPO.Log(log, 2, header, "KeyEncryptionAlg: " + recipient.k.X.L + " (" + iTi.IQ(recipient.k.X.L) + ")");
				RPO.Log(log, 3, header, "EncryptedKey    : (" + recipient.n.i.Length + " bytes) " + RHz.Hg(recipient.n.i));
				RPO.Log(log, 2, header, "-----END RecipientInfo " + i + "-----");
			}
			RPO.Log(log, 2, header, "ContentEncryptionAlg: " + enveloped.c.h.X.L + " (" + iTi.IQ(enveloped.c.h.X.L) + ") ");
		}
		/// <summary>
		/// Ends decryption: leftover reader bytes and any still-undetected buffer go through c, and
		/// pending content is decrypted. The parser must report completion or error 447 is thrown.
		/// The withheld tail is then finished with padding removal and sent with the final flag.
		/// </summary>
		public void B()
		{
			byte[] data = reader.f();
			if (data != null)
			{
				this.c(data, 0, data.Length);
			}
			if (detectEncoding && detectBuffer != null && detectBuffer.T() > 0)
			{
				byte[] tmpdata = detectBuffer.h();
				detectBuffer = null;
				this.c(tmpdata, 0, tmpdata.Length);
			}
			if (pendingLength > 0)
			{
				this.Decrypt(this.pending, 0, pendingLength);
			}
			if (!parser.k)
			{
				throw new ROm(447, "No more data.");
			}
			byte[] result = RHH.kzw;
			try
			{
				result = decryptor.TransformFinalBlock(tail, 0, tailLength);
			}
			catch (System.Exception)
			{
				if (!this.usedRandomKey)
				{
					throw new ROm(ROY.C, "Could not decode message.");
				}
			}
			output.rP(result, 0, result.Length, true);
		}
		/// <summary>
		/// TransformBlock needs whole blocks, so the last partial block of tail plus new data is
		/// held back, or a full one when the total divides evenly. With 8-byte blocks, 4 held plus
		/// 20 new gives 24, so 16 are decrypted and 8 held.
		/// </summary>
		private void Decrypt(byte[] data, int offset, int length)
		{
			this.blockBuffer.B();
			this.blockBuffer.X(tail, 0, tailLength);
			this.blockBuffer.X(data, offset, offset + length);
			this.tailLength = this.blockBuffer.T() % decryptor.InputBlockSize;
			this.tailLength = this.tailLength > 0 ? this.tailLength : decryptor.InputBlockSize;

			int temp1 = this.blockBuffer.T() - this.tailLength;
			RBH.Y(this.blockBuffer.h(), temp1, tail, 0, this.tailLength);
			data = new byte[temp1];

			int size = 0;
			try
			{
				size = decryptor.TransformBlock(this.blockBuffer.h(), 0, temp1, data, 0);
			}
			catch (System.Exception e)
			{
				throw new ROm(ROY.y, "Unknown crypto error: " + RBi.U(e));
			}
			output.rP(data, 0, size, false);
		}
		/// <summary>
		/// Byte-by-byte equality; two nulls are equal, one null is not.
		/// </summary>
		public static bool L(byte[] first, byte[] second)
		{
			if (first == null && second == null)
			{
				return true;
			}
			if (first == null || second == null)
			{
				return false;
			}
			if (first.Length != second.Length)
			{
				return false;
			}
			for (int i = 0; i < first.Length; i++)
			{
				if (first[i] != second[i])
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Writes only when the log exists, its level is at least the message level and Ot is true.
		/// </summary>
		private static void Log(ROO log, int level, string header, string message)
		{
			if (log != null && log.OW() >= level && log.Ot())
			{
				log.Ej(level, message, header);
			}
		}
	}
	
}
