/*
 * Unwraps a secure MIME message layer by layer and writes the innermost content to an RCD output.
 * Input is either pulled from a stream by L or pushed in chunks by I. Bytes then pass through the
 * stage methods rP (after decryption), rd (after outer decompression), rS (after verification) and
 * rm (final). Each stage may first collect its layer's inner headers with ReadHeaders and may
 * start the next layer's RPO, RPP or RPH processor from them. The shared headers field carries the
 * latest header block between stages and is cleared whenever a layer begins. Most setters only
 * affect processors created after them.
 */
using System;
using System.Globalization;

namespace talvoria
{
    internal sealed class RPD : iGH, ROw
	{
		/// <summary>
		/// Error code thrown when a required encryption or signature is absent.
		/// </summary>
		public const int jmb = 773;

		public const string jmc = ".input";
		public const string u = ".decrypt";
		public const string N = ".decompress";
		public const string jmd = ".verify";
		public const string t = ".debug";

		public const int i = 128;

		public const int R = 4096;

		/// <summary>
		/// Number of bytes of unterminated header data ReadHeaders will buffer before it may give
		/// up and treat them as content.
		/// </summary>
		private const int HEADER_SCAN_LIMIT = 4096;

		private bool detectFormat = false;
		private int digestAlgorithm = 0;
		private bool compressed = false;
		/// <summary>
		/// Set when compression is found inside the signed layer (in rS) rather than outside it (in
		/// rP). It decides which stage feeds the decompressor and whether the decompressor is
		/// finished before or after the verifier.
		/// </summary>
		private bool compressedInsideSignature;
		private bool encrypted = false;
		/// <summary>
		/// There is one flag per layer, telling whether that layer's inner header block has been
		/// consumed. ReadHeaders keeps buffering until MarkHeadersRead sets the matching flag.
		/// </summary>
		private bool decompressedHeadersFound = false;
		private bool decryptedHeadersFound = false;
		private bool verifiedHeadersFound = false;
		private bool digestHeadersAdded = false;
		private bool hasAttachment;
		private bool requireEncryption = false;
		private bool requireSignature = false;
		private bool signed = false;
		private bool decryptorResult = false;
		private bool compressedWithoutHeaders;
		private bool verifierOptionD;
		private bool verifierOptionF;
		/// <summary>
		/// Accumulates bytes across calls until a header block ends. It is reset to null each time
		/// a block is resolved, so the next layer starts fresh.
		/// </summary>
		private RBV headerBuffer = null;
		private bool handleChunkedEncoding = false;
		/// <summary>
		/// For signed messages this comes from the verifier; otherwise FinishDigest sets it from
		/// the local hasher.
		/// </summary>
		private byte[] digest = new byte[0];
		private string originalHeaders = "";
		private string compressedHeaders = "";
		/// <summary>
		/// The most recent header block read. It is cleared when a layer begins, so later
		/// content-type checks see only that layer's own headers.
		/// </summary>
		private string headers = "";
		private string encryptedHeaders = "";
		private string encryptionAlgorithm = "";
		private string decryptorDetail = "";
		private string outputPath = "";
		private string recipientCert = "";
		private string recipientCertFile = "";
		private string signatureAlgorithm = "";
		private string signerDetail = "";
		private string signedHeaders = "";
		private string signatureDetail = "";
		private string verifierDetail = "";
		private bool outputOption = true;
		private bool base64Option = true;
		private RCD output = null;
		private iTs certificate = null;
		private RCi signerCertificates = null;
		private iTs rolloverCertificate = null;
		private RCi verifiedCertificates = null;
		private iwP hasher = null;
		private RPO decryptor = null;
		private RPP decompressor = null;
		private RPH verifier = null;
		private RPl base64Decoder = null;
		private RPz quotedPrintableDecoder = null;
		private bool verifierOptionL = false;
		private bool decryptorOptionC = false;
		private bool verifierOptionW = false;
		private ROO logger = null;
		private bool decodeTransferEncoding = true;
		/// <summary>
		/// Each of these two flags allows a single look at the headers, on the first call to rm.
		/// </summary>
		private bool checkBase64 = true;
		private bool checkQuotedPrintable = true;
		public const int jnp = 0;
		public const int m = 1;
		public const int k = 2;

		public const int jnq = -1;

		private int outputMode = -1;
		private int keyLength = -1;

		private ROl context = null;
		private RCD signedContent = null;
		private bool verifierMode = false;

		internal RPD(ROl context, Object owner, RCD output) : this(context, owner, output, false, false, false)
		{
		}

		internal RPD(ROl context, Object owner, RCD output, bool detectFormat) : this(context, owner, output, detectFormat, false, false)
		{
		}

		internal RPD(ROl context, Object owner, RCD output, bool detectFormat, bool requireEncryption, bool requireSignature) : base(owner)
		{
			this.context = context;
			this.output = output;
			this.detectFormat = detectFormat;
			this.requireEncryption = requireEncryption;
			this.requireSignature = requireSignature;
		}

		public String s()
		{
			return requiredSignatureAlgorithms;
		}

		/// <summary>
		/// Holds a comma-separated list. The check after verification runs only when RHz.Lx is
		/// false for this value.
		/// </summary>
		private string requiredSignatureAlgorithms = "";

		public void T(String value)
		{
			requiredSignatureAlgorithms = value;
		}

		public bool e()
		{
			return this.verifierMode;
		}

		public void J(bool value)
		{
			this.verifierMode = value;
		}

		/// <summary>
		/// f and w are complementary. With digestAlgorithm non-zero, f returns the digest through
		/// RHz.w and w returns an empty array; with zero it is the reverse. Since no local hasher
		/// exists at zero, w can only carry the verifier's digest.
		/// </summary>
		public byte[] f()
		{
			if (this.digestAlgorithm == 0)
				return new byte[0];
			return RHz.w(digest, false);
		}

		public byte[] w()
		{
			if (this.digestAlgorithm != 0)
				return new byte[0];
			return RHz.w(digest, false);
		}

		public void M(int value)
		{
			this.digestAlgorithm = value;
		}

		/// <summary>
		/// An existing decryptor receives the new certificate at once, but only if xl() is true for
		/// it; otherwise RBi ROY.o is thrown. Passing null only clears the field.
		/// </summary>
		public void Y(iTs value)
		{
			certificate = value;

			if (decryptor != null && value != null)
			{
				if (!value.xl())
					throw new RBi(ROY.o, "No digital id was specified.");
				decryptor.I(value);
			}
		}

		public void L(iTs value)
		{
			rolloverCertificate = value;
		}

		public string I()
		{
			return compressedHeaders;
		}

		/// <summary>
		/// These RPV getters report details only after rm has replaced output with an RPV for an
		/// attachment; until then they return null or an empty string.
		/// </summary>
		public byte[] p()
		{
			if (output is RPV)
			{
				return ((RPV)output).J();
			}
			return null;
		}

		public String K()
		{
			if (output is RPV)
			{
				return ((RPV)output).R();
			}
			return "";
		}

		public String Y()
		{
			if (output is RPV)
			{
				return ((RPV)output).M();
			}
			return "";
		}

		public String o()
		{
			if (output is RPV)
			{
				return ((RPV)output).g();
			}
			return "";
		}

		public void s(bool value)
		{
			outputOption = value;
		}

		public void n(String value)
		{
			outputPath = value;
		}

		public void v(ROO value)
		{
			logger = value;
		}

		public void w(bool value)
		{
			encrypted = value;
		}

		public void h(bool value)
		{
			compressedWithoutHeaders = value;
		}

		public void c(bool value)
		{
			verifierOptionD = value;
		}

		public void JT(bool value)
		{
			verifierOptionF = value;
		}

		public String J()
		{
			return encryptedHeaders;
		}

		public String z()
		{
			return encryptionAlgorithm;
		}

		public String sG()
		{
			// keyLength stays -1 until a decryptor finishes, so before that the RC2 names below
			// cannot be produced.
			return B(encryptionAlgorithm, keyLength);
		}

		/// <summary>
		/// Returns the "security level" version of the specified algorithm.<br />
		/// The following are examples:<br />
		/// "1.2.840.113549.3.2" will be translated to "RC2CBC40".<br />
		/// "2.16.840.1.101.3.4.1.2" will be translated to "AESCBC128".<br />
		/// "2.16.840.1.101.3.4.1.22" will be translated to "AESCBC192".<br />
		/// "2.16.840.1.101.3.4.1.42" will be translated to "AESCBC256".<br />
		/// "1.2.840.113549.3.7" will be translated to "3DES".<br />
		/// "1.3.14.3.2.7" will be translated to "DES".<br />
		/// If the specified algorithm is not one of the above values, the
		/// upper-cased string is returned.
		/// </summary>
		/// <param name="algorithm">	The algorithm identifier of the encrypted data </param>
		/// <param name="bits">	The key length of the algorithm.
		/// </param>
		/// <returns> The "security level" version of the specified algorithm. </returns>
		public static String B(String algorithm, int bits)
		{
			// RC2 also needs a matching key length: that identifier with bits of 56 falls through,
			// and the upper-cased identifier is returned.
			algorithm = algorithm.ToUpper(CultureInfo.InvariantCulture);
			if (algorithm.Equals("1.2.840.113549.3.2") && bits == 40)
				return "RC2CBC40";
			if (algorithm.Equals("1.2.840.113549.3.2") && bits == 64)
				return "RC2CBC64";
			if (algorithm.Equals("1.2.840.113549.3.2") && bits == 128)
				return "RC2CBC128";
			if (algorithm.Equals("2.16.840.1.101.3.4.1.2"))
				return "AESCBC128";
			if (algorithm.Equals("2.16.840.1.101.3.4.1.22"))
				return "AESCBC192";
			if (algorithm.Equals("2.16.840.1.101.3.4.1.42"))
				return "AESCBC256";
			if (algorithm.Equals("1.2.840.113549.3.7"))
				return "3DES";
			if (algorithm.Equals("1.3.14.3.2.7"))
				return "DES";
			return algorithm;
		}

		public String ss()
		{
			return decryptorDetail;
		}

		public String se()
		{
			return headers;
		}

		public void JJ(bool value)
		{
			base64Option = value;
		}

		public void Jd(bool value)
		{
			hasAttachment = value;
		}

		public void JM(String value)
		{
			recipientCert = value;
		}

		public void JY(String value)
		{
			recipientCertFile = value;
		}

		public String sQ()
		{
			return signedHeaders;
		}

		public String sf()
		{
			return signatureDetail;
		}

		public void Jx(bool value)
		{
			signed = value;
		}

		public iTs sw()
		{
			if (verifier == null)
				return null;
			return verifier.w();
		}

		public void JO(RCi value)
		{
			signerCertificates = value;
			if (verifier != null)
				verifier.e(value);
		}

		/// <summary>
		/// Creates the list on first use, then goes through JO so that an existing verifier sees
		/// the grown list.
		/// </summary>
		public void JG(iTs signer)
		{
			if (signerCertificates == null)
				signerCertificates = new RCi();
			signerCertificates.Add(signer);
			JO(signerCertificates);
		}

		public RCi sI()
		{
			if (verifier == null)
				return null;
			return verifier.c();
		}

		public String st()
		{
			return signatureAlgorithm;
		}

		public String sm()
		{
			return signerDetail;
		}

		public String sp()
		{
			return verifierDetail;
		}

		public RCi sd()
		{
			return verifiedCertificates;
		}

		public bool sx()
		{
			return verifierOptionL;
		}

		public void JA(bool value)
		{
			verifierOptionL = value;
		}

		public void JL(bool value)
		{
			decryptorOptionC = value;
		}

		public void JE(bool value)
		{
			verifierOptionW = value;
		}

		public int sA()
		{
			return outputMode;
		}

		public void Jk(int value)
		{
			outputMode = value;
		}

		public void Ju(bool value)
		{
			decryptorOptionW = value;
		}

		private bool decryptorOptionW = true;

		public bool sK()
		{
			return decryptorResult;
		}

		public void Js(RCD value)
		{
			signedContent = value;
		}

		public void Jn(bool value)
		{
			handleChunkedEncoding = value;
		}

		public void JP(bool value)
		{
			decodeTransferEncoding = value;
		}

		/// <summary>
		/// This is the push-mode entry. A call with finished true only finalizes; any bytes passed
		/// with it are not fed. When encrypted is set, the first chunk creates the decryptor,
		/// clears headers and restarts the digest before any bytes reach it.
		/// </summary>
		public void I(byte[] data, int offset, int count, bool finished)
		{
			if (!finished)
			{
				if (encrypted)
				{
					if (decryptor == null)
					{
						decryptor = new RPO(context, this, certificate, recipientCert, recipientCertFile);
						decryptor.w(decryptorOptionW);
						decryptor.c(decryptorOptionC);
						decryptor.J(logger);
						if (rolloverCertificate != null)
							decryptor.I(rolloverCertificate);
						Trace(".input", "==Decryptor==\r\n   Cert         : " + (certificate == null ? "Null" : "Issuer(" + certificate.xO() + ") SeriNum(" + certificate.qb() + ") Subject(" + certificate.xC() + ")") + "\r\n   RecipientCert: " + recipientCert + "\r\n   RecipCertFile: " + recipientCertFile + "\r\n   RolloverCert : " + (rolloverCertificate == null ? "Null" : "Issuer(" + rolloverCertificate.xO() + ") SeriNum(" + rolloverCertificate.qb() + ") Subject(" + rolloverCertificate.xC() + ")"));

						headers = "";
						InitDigest();
					}
					decryptor.c(data, offset, count);
				}
				else
				{
					if (requireEncryption)
					{
						String message = "Encryption was expected, and an unencrypted message was received.";
						throw new RBi(RPD.jmb, message);
					}
					rP(data, offset, count, false);
				}
			}

			// Finalization follows the nesting: decryptor, outer decompressor, verifier with its
			// results and algorithm check, then inner decompressor. Only after that come the local
			// digest, base.p and the output flush, where an IOException becomes RBi 304.
			if (finished)
			{
				if (decryptor != null)
				{
					Trace(".debug", "\r\n===Start decryptor.finish()===\r\n");
					decryptor.B();
					Trace(".debug", "\r\n===End decryptor.finish()===\r\n");
					Log(logger, 1, "Finished decrypting");
					encryptionAlgorithm = decryptor.L();
					decryptorDetail = decryptor.M();
					decryptorResult = decryptor.I();
					keyLength = decryptor.g();
				}

				if (!this.compressedInsideSignature && decompressor != null)
				{
					decompressor.c();
					Log(logger, 1, "Finished decompressing");
				}

				if (verifier != null)
				{
					verifier.h();
					Log(logger, 1, "Finished verifying");
					signatureAlgorithm = verifier.g();
					verifiedCertificates = verifier.J();
					digest = verifier.I();
					signatureDetail = verifier.M();
					signerDetail = verifier.v();
					verifierDetail = verifier.e();
					if (!RHz.Lx(requiredSignatureAlgorithms))
					{
						CheckSignatureAlgorithms();
					}
				}

				if (this.compressedInsideSignature && decompressor != null)
				{
					decompressor.c();
					Log(logger, 1, "Finished decompressing");
				}

				if (!signed)
				{
					FinishDigest();
				}

				base.p();

				if (output != null)
				{
					try
					{
						output.AV();
					}
					catch (System.IO.IOException ex)
					{
						throw new RBi(304, "Error writing data (" + RBi.U(ex, true) + ").");
					}
				}
			}
		}

		public void L(String messageHeaders, RCD input)
		{
			originalHeaders = messageHeaders;
			// The lower-cased headers must contain the exact CRLF-bounded line. A
			// Transfer-Encoding on the very first line, or one not followed by CRLF, is not
			// matched.
			if (handleChunkedEncoding && originalHeaders.ToLower(CultureInfo.InvariantCulture).Contains("\r\ntransfer-encoding: chunked\r\n"))
			{
				input = new RPj(input);
			}
			headers = messageHeaders;
			Trace(".input", "==Headers==\r\n" + messageHeaders);
			// Because && binds tighter than ||, the encrypted flag alone selects decryption.
			// Detection otherwise needs detectFormat plus both application/pkcs7-mime and
			// enveloped-data in the headers.
			if (encrypted || this.detectFormat && headers.ToLower(CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && headers.ToLower(CultureInfo.InvariantCulture).IndexOf("enveloped-data", StringComparison.Ordinal) != -1)
			{
				Log(logger, 1, "Beginning decryption");
				encryptedHeaders = headers;
				encrypted = true;
				decryptor = new RPO(context, this, certificate, recipientCert, recipientCertFile);
				decryptor.w(decryptorOptionW);
				decryptor.c(decryptorOptionC);
				decryptor.J(logger);
				if (rolloverCertificate != null)
					decryptor.I(rolloverCertificate);
				Trace(".input", "==Decryptor==\r\n   Cert         : " + (certificate == null ? "Null" : "Issuer(" + certificate.xO() + ") SeriNum(" + certificate.qb() + ") Subject(" + certificate.xC() + ")") + "\r\n   RecipientCert: " + recipientCert + "\r\n   RecipCertFile: " + recipientCertFile + "\r\n   RolloverCert : " + (rolloverCertificate == null ? "Null" : "Issuer(" + rolloverCertificate.xO() + ") SeriNum(" + rolloverCertificate.qb() + ") Subject(" + rolloverCertificate.xC() + ")"));

				headers = "";
				InitDigest();
			}
			else if (requireEncryption)
			{
				String message = "Encryption was expected, and an unencrypted message was received.";
				throw new RBi(RPD.jmb, message);
			}

			Trace(".input", "\r\n\r\n==Input Content==\r\n");

			// Reads blocks of RHH.W bytes until kP returns zero or less. Each block goes to the
			// decryptor when there is one, otherwise straight into rP.
			int bytesRead = 0;
			byte[] buffer = new byte[RHH.W];

			try
			{
				while ((bytesRead = input.kP(buffer)) > 0)
				{
					TraceBytes(".input", buffer, 0, bytesRead);
					Trace(".debug", "\r\n===Read " + bytesRead.ToString() + " bytes===\r\n");
					TraceBytes(".debug", buffer, 0, bytesRead);

					if (decryptor != null)
					{
						decryptor.c(buffer, 0, bytesRead);
					}
					else
					{
						rP(buffer, 0, bytesRead, false);
					}
					this.kk(0);
				}

				if (decryptor != null)
				{
					Trace(".debug", "\r\n===Start decryptor.finish()===\r\n");
					decryptor.B();
					Trace(".debug", "\r\n===End decryptor.finish()===\r\n");
					Log(logger, 1, "Finished decrypting");
					encryptionAlgorithm = decryptor.L();
					decryptorDetail = decryptor.M();
					decryptorResult = decryptor.I();
					keyLength = decryptor.g();
				}

				if (!this.compressedInsideSignature && decompressor != null)
				{
					decompressor.c();
					Log(logger, 1, "Finished decompressing");
				}

				if (verifier != null)
				{
					verifier.h();
					Log(logger, 1, "Finished verifying");
					signatureAlgorithm = verifier.g();
					verifiedCertificates = verifier.J();
					digest = verifier.I();
					signatureDetail = verifier.M();
					signerDetail = verifier.v();
					verifierDetail = verifier.e();
					if (!RHz.Lx(requiredSignatureAlgorithms))
					{
						CheckSignatureAlgorithms();
					}
				}

				if (this.compressedInsideSignature && decompressor != null)
				{
					decompressor.c();
					Log(logger, 1, "Finished decompressing");
				}

				if (!signed)
				{
					FinishDigest();
				}

				base.p();

				if (output != null)
				{
					try
					{
						output.AV();
					}
					catch (System.IO.IOException writeError)
					{
						throw new RBi(304, "Error writing data (" + RBi.U(writeError, true) + ").");
					}
				}
			}
			catch (System.IO.IOException e)
			{
				// When RHz.Lx holds for the message, the exception's ToString text is used as the
				// message instead.
				if (RHz.Lx(e.Message))
				{
					throw new RBi(e, e.ToString());
				}
				else
				{
					throw new RBi(e);
				}
			}
		}

		/// <summary>
		/// This is the stage after decryption, or the first stage when the message is not
		/// encrypted. Until the decrypted header block is complete, ReadHeaders returns an empty
		/// array and nothing passes on. Once the block is found, the remaining buffered bytes
		/// continue from offset 0.
		/// </summary>
		public void rP(byte[] data, int offset, int count, bool finished)
		{
			if (decryptor != null)
				TraceBytes(".decrypt", data, offset, count);
			if (encrypted && !decryptedHeadersFound)
			{
				data = ReadHeaders(data, offset, count, finished);
				offset = 0;
				count = data.Length;
				if (!decryptedHeadersFound)
					return;
				if (!RHz.Lx(headers))
					Log(logger, 2, "FoundDecryptedHeaders: \r\n-----\r\n" + headers + "\r\n-----");
			}

			if (decompressor == null && verifier == null)
			{
				// Outer compression is chosen when no headers were read and
				// compressedWithoutHeaders is set, or when the headers name both
				// application/pkcs7-mime and compressed-data. This is checked only while neither a
				// decompressor nor a verifier exists.
				if (headers.Length == 0 && compressedWithoutHeaders || headers.ToLower(CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && headers.ToLower(CultureInfo.InvariantCulture).IndexOf("compressed-data", StringComparison.Ordinal) != -1)
				{
					compressedHeaders = headers;
					compressed = true;
					compressedInsideSignature = false;
					decompressor = new RPP(this, headers, compressedInsideSignature);
					headers = "";
					InitDigest();
					Log(logger, 1, "Beginning decompression");
				}
			}

			// An outer decompressor takes the bytes; otherwise they go straight on to rd.
			if (!this.compressedInsideSignature && decompressor != null)
			{
				decompressor.s(data, offset, count);
			}
			else
			{
				rd(data, offset, count, finished);
			}
		}

		/// <summary>
		/// This is the stage after outer decompression. It reads the decompressed layer's headers,
		/// then decides whether a signature layer follows.
		/// </summary>
		public void rd(byte[] data, int offset, int count, bool finished)
		{
			if (!this.compressedInsideSignature && decompressor != null)
			{
				TraceBytes(".decompress", data, offset, count);
			}
			if (compressed && !this.compressedInsideSignature && !decompressedHeadersFound)
			{
				data = ReadHeaders(data, offset, count, finished);
				offset = 0;
				count = data.Length;
				if (!decompressedHeadersFound)
					return;
				if (!RHz.Lx(headers))
					Log(logger, 1, "FoundDecompressedHeaders: \r\n-----\r\n" + headers + "\r\n-----");
			}

			if (verifier == null)
			{
				// The signed flag alone starts verification. Detection otherwise needs
				// detectFormat and either multipart/signed or signed-data in the headers. With
				// requireSignature set, the first call that reaches here without detection throws.
				if (signed || this.detectFormat && (headers.ToLower(CultureInfo.InvariantCulture).IndexOf("multipart/signed", StringComparison.Ordinal) != -1 || headers.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-data", StringComparison.Ordinal) != -1))
				{
					Log(logger, 1, "Beginning verification");
					signedHeaders = headers;
					signed = true;
					// The verifier is given the signed layer's headers before they are cleared,
					// along with the signer certificates, signedContent and the options set so
					// far.
					verifier = new RPH(context, this, signerCertificates, headers, this.verifierMode);
					verifier.L(verifierOptionL);
					verifier.w(verifierOptionW);
					verifier.g(signedContent);
					verifier.B(logger);
					verifier.D(verifierOptionD);
					verifier.f(verifierOptionF);


					headers = "";
				}
				else if (requireSignature)
				{
					String message = "A signature was expected and not provided.";
					throw new RBi(RPD.jmb, message);
				}
			}

			if (verifier != null)
			{
				verifier.B(data, offset, count);
			}
			else
			{
				rS(data, offset, count, finished);
			}
		}

		/// <summary>
		/// This is the stage after verification. It reads the signed content's headers and may
		/// start a decompressor found inside the signature.
		/// </summary>
		public void rS(byte[] data, int offset, int count, bool finished)
		{
			if (verifier != null)
			{
				TraceBytes(".verify", data, offset, count);
			}
			if (signed && !verifiedHeadersFound)
			{
				data = ReadHeaders(data, offset, count, finished);
				offset = 0;
				count = data.Length;
				if (!verifiedHeadersFound)
					return;
				if (!RHz.Lx(headers))
					Log(logger, 2, "FoundVerifiedHeaders: \r\n-----\r\n" + headers + "\r\n-----");
			}

			// Inner compression is only considered when a verifier exists and no decompressor has
			// been made, so at most one decompressor is created per message.
			if (decompressor == null && verifier != null && headers.ToLower(CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && headers.ToLower(CultureInfo.InvariantCulture).IndexOf("compressed-data", StringComparison.Ordinal) != -1)
			{
				compressedHeaders = headers;
				compressed = true;
				compressedInsideSignature = true;
				decompressor = new RPP(this, headers, compressedInsideSignature);
				headers = "";
				InitDigest();
				Log(logger, 1, "Beginning decompression");
			}

			if (compressedInsideSignature && decompressor != null)
			{
				decompressor.s(data, offset, count);
			}
			else
			{
				rm(data, offset, count, finished);
			}
		}

		/// <summary>
		/// This is the final stage. It finishes the inner decompressed headers, updates the digest,
		/// removes any transfer encoding and writes to the output.
		/// </summary>
		public void rm(byte[] data, int offset, int count, bool finished)
		{
			if (compressedInsideSignature && decompressor != null)
			{
				TraceBytes(".decompress", data, offset, count);
			}

			// MarkHeadersRead's last fallback sets decompressedHeadersFound, which is the flag
			// this inner layer waits on.
			if (compressedInsideSignature && !decompressedHeadersFound)
			{
				data = ReadHeaders(data, offset, count, finished);
				offset = 0;
				count = data.Length;
				if (!decompressedHeadersFound)
					return;
			}

			// For unsigned messages the digest covers the headers plus a blank line, added once,
			// and then each chunk as received before any transfer decoding. For example, a base64
			// body is hashed in its encoded form.
			if (!signed && digestAlgorithm != 0)
			{
				if (!digestHeadersAdded)
				{
					DigestHeaders(RHz.Ho(headers + "\r\n\r\n"));
					digestHeadersAdded = true;
				}
				data = RHz.D(data, offset, count);
				offset = 0;
				count = data.Length;

				DigestContent(data, offset, count);
			}


			// BASE64
			if (this.checkBase64)
			{
				// This is decided once, on the first call to rm, from the headers known at that
				// point. No decoder is made for attachments or when decodeTransferEncoding is off.
				if (headers.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: base64") && !hasAttachment && this.decodeTransferEncoding)
				{
					base64Decoder = new RPl();
					Log(logger, 2, "The encapsulated message is Base64 encoded");
				}
				checkBase64 = false;
			}
			if (base64Decoder != null)
			{
				data = base64Decoder.c(data, offset, count);
				offset = 0;
				count = data.Length;
			}

			// QUOTED-PRINTABLE
			if (checkQuotedPrintable)
			{
				if (headers.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: quoted-printable") && !hasAttachment && decodeTransferEncoding)
				{
					quotedPrintableDecoder = new RPz();
					Log(logger, 2, "The encapsulated message is quoted-printable encoded");
				}
				checkQuotedPrintable = false;
			}

			if (quotedPrintableDecoder != null)
			{
				data = quotedPrintableDecoder.T(data, offset, count);
				offset = 0;
				count = data.Length;
			}

			// Only the first call swaps output for an RPV that wraps the previous output, plus an
			// RPQ trace sink when a logger exists. hasAttachment is cleared here, after the
			// decoder checks above have already seen it set.
			if (hasAttachment)
			{
				hasAttachment = false;
				RCD tin = logger != null ? new RPQ(null, logger, ".dat") : null;
				output = new RPV(outputPath, headers, outputOption, tin, output, context, originalHeaders, outputMode);
			}

			try
			{
				output.EN(data, offset, count);
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi(304, "Error writing data (" + RBi.U(ex, true) + ").");
			}
		}

		/// <summary>
		/// Calls tG on the output and maps an IOException to RBi 304, as the write paths do.
		/// </summary>
		public void sY()
		{
			if (output != null)
			{
				try
				{
					output.tG();
				}
				catch (System.IO.IOException ex)
				{
					throw new RBi(304, "Error writing data (" + RBi.U(ex, true) + ").");
				}
			}
		}

		public void xy(String value)
		{
			headers = value;
		}

		/// <summary>
		/// Called whenever a layer begins, so the hasher restarts on that layer's content. The
		/// codes are 1 sha1, 2 md5 (skipped when RHH.lak is true), 3 sha-224, 4 sha-256, 5 sha-384
		/// and 6 sha-512. Any other code leaves hasher as it was. Any exception becomes RBi ROY.y.
		/// </summary>
		private void InitDigest()
		{
			try
			{
				if (digestAlgorithm == 2 && !RHH.lak)
					hasher = new iwP("md5");
				if (digestAlgorithm == 1)
					hasher = new iwP("sha1");
				if (digestAlgorithm == 4)
					hasher = new iwP("sha-256");
				if (digestAlgorithm == 5)
					hasher = new iwP("sha-384");
				if (digestAlgorithm == 6)
					hasher = new iwP("sha-512");
				if (digestAlgorithm == 3)
					hasher = new iwP("sha-224");

				if (hasher != null)
				{
					hasher.D();
				}
			}
			catch (System.Exception e)
			{
				throw new RBi(ROY.y, "Unknown crypto error: " + RBi.U(e));
			}
		}

		private void DigestHeaders(byte[] data)
		{
			if (hasher != null)
			{
				hasher.L(data);
			}
		}

		private void DigestContent(byte[] data, int offset, int count)
		{
			if (hasher != null)
			{
				hasher.Y(data, offset, count);
			}
		}

		private void FinishDigest()
		{
			if (hasher != null)
			{
				digest = hasher.L();
			}
		}

		/// <summary>
		/// Pure 7-bit data goes through RHz.HD. If any high bit is set, the bytes are read with
		/// RHz.HN and kept as that text only if RHz.Hr turns it back into identical bytes;
		/// otherwise RHz.HD is used.
		/// </summary>
		private String DecodeHeaderBytes(byte[] data)
		{
			bool isASCII = true;
			for (int index = 0; index < data.Length; index++)
			{
				if ((data[index] & (byte)0x80) != 0)
				{
					isASCII = false;
					break;
				}
			}
			if (!isASCII)
			{
				String iso8859_1 = RHz.HN(data);
				byte[] temp = RHz.Hr(iso8859_1);
				if (RHz.Iw(data, temp))
				{
					return iso8859_1;
				}
			}
			return RHz.HD(data);
		}

		/// <summary>
		/// Buffers bytes until RHH.lag is found at a position above 0. If the text before it passes
		/// Y as complete headers, it becomes headers and the bytes from end + 4 onward are
		/// returned. Otherwise the whole buffer is returned and headers stay unchanged. Either way,
		/// the pending layer is marked as read.
		/// </summary>
		private byte[] ReadHeaders(byte[] data, int offset, int count, bool finished)
		{
			if (headerBuffer == null)
				headerBuffer = new RBV();
			headerBuffer.X(data, offset, count);

			int end = headerBuffer.z(RHH.lag);

			byte[] result = new byte[0];
			if (end > 0)
			{
				if (Y(headerBuffer.f(0, end), true))
				{
					headers = DecodeHeaderBytes(headerBuffer.f(0, end));
					result = headerBuffer.fo(end + 4);
				}
				else
					result = headerBuffer.h();
				headerBuffer = null;
				MarkHeadersRead();
			}
			else
			{
				// Without a terminator it keeps waiting and returns an empty array. It stops
				// waiting when input is finished, or when more than 4096 bytes are buffered and Y
				// rejects them; for example, 5000 buffered bytes containing no RHH.laf are
				// released as content.
				if (finished || (headerBuffer.T() > HEADER_SCAN_LIMIT) && !Y(headerBuffer.h(), false))
				{
					result = headerBuffer.h();
					headerBuffer = null;
					MarkHeadersRead();
				}
			}

			return result;
		}
		/// <summary>
		/// Marks the outermost layer whose headers are still pending, in the order the stages run.
		/// The final line covers the decompressor inside a signature.
		/// </summary>
		private void MarkHeadersRead()
		{
			if (encrypted && !decryptedHeadersFound)
			{
				decryptedHeadersFound = true;
				return;
			}
			if (compressed && !compressedInsideSignature && !decompressedHeadersFound)
			{
				decompressedHeadersFound = true;
				return;
			}
			if (signed && !verifiedHeadersFound)
			{
				verifiedHeadersFound = true;
				return;
			}

			decompressedHeadersFound = true;
		}

		/// <summary>
		/// Decides whether bytes look like a header block. With complete false, only the part
		/// before RHH.laf is checked, and if it is absent the result is false. The text is decoded
		/// as in DecodeHeaderBytes, except that a failed round trip returns false. ifT.U must then
		/// parse at least one field without error. Each field value may contain no control
		/// character except CR, LF and tab, and no character from 127 to 255; for example, a value
		/// containing character 127 fails.
		/// </summary>
		public static bool Y(byte[] data, bool complete)
		{
			if (!complete)
			{
				int end = RBV.K(data, RHH.laf);
				if (end < 0)
				{
					return false;
				}
				data = RHz.D(data, 0, end);
			}
			bool isASCII = true;
			String text = "";
			for (int index = 0; index < data.Length; index++)
			{
				if ((data[index] & (byte)0x80) != 0)
				{
					isASCII = false;
					break;
				}
			}
			if (!isASCII)
			{
				String iso8859_1 = RHz.HN(data);
				byte[] temp = RHz.Hr(iso8859_1);
				if (RHz.Iw(data, temp))
				{
					text = iso8859_1;
				}
				else
				{
					return false;
				}
			}
			else
			{
				text = RHz.HD(data);
			}

			RCi fields = new RCi();
			String[] errors = new String[1];
			ifT.U(fields, text, errors);
			if (errors[0] != null || fields.T() == 0)
			{
				return false;
			}

			for (int index = 0; index < fields.T(); index++)
			{
				String value = ((iks)fields.v(index)).U();
				for (int position = 0; position < value.Length; position++)
				{
					char ch = value[position];
					if ((ch < 32) || ((ch > 126) && (ch <= 255)))
					{
						if ((ch != 13) && (ch != 10) && (ch != 9))
						{
							return false;
						}
					}
				}
			}

			return true;
		}


		public static byte[] jme = new byte[] { 0x3a }; // :

		/// <summary>
		/// Writes only when the logger is set, Ot() is true and its level OW() is at least level.
		/// </summary>
		private static void Log(ROO target, int level, String message)
		{
			if (target != null && target.OW() >= level && target.Ot())
			{
				target.Ej(level, message, "INFO");
			}
		}

		/// <summary>
		/// Converts the text with RHz.Hf and writes it to the named channel, but only when logging
		/// is on.
		/// </summary>
		private void Trace(String channel, String text)
		{
			if (logger != null && logger.Ot())
			{
				byte[] bytes = RHz.Hf(text);
				logger.rr(channel, bytes, 0, bytes.Length);
			}
		}

		private void TraceBytes(String channel, byte[] data, int offset, int count)
		{
			if (logger != null && logger.Ot())
			{
				logger.rr(channel, data, offset, count);
			}
		}

		/// <summary>
		/// Each comma-separated entry and the actual algorithm are normalized by iOD.g and compared
		/// with RHz.It; an entry that throws is skipped. If nothing matches, RBi ROY.M is thrown;
		/// if the split returns null, the check is skipped.
		/// </summary>
		private void CheckSignatureAlgorithms()
		{
			String[] algorithms = RHz.IJ(requiredSignatureAlgorithms, ",");
			if (algorithms != null)
			{
				bool found = false;
				for (int index = 0; index < algorithms.Length; index++)
				{
					String algorithm = algorithms[index];
					try
					{
						if (RHz.It(iOD.g(algorithm), iOD.g(signatureAlgorithm)))
						{
							found = true;
							break;
						}
					}
					catch (System.Exception)
					{
					}
				}
				if (!found)
				{
					throw new RBi(ROY.M, "The required signature algorithms are: " + requiredSignatureAlgorithms + " , but the signature algorithms is: " + signatureAlgorithm);
				}
			}
		}

		/// <summary>
		/// Returns false at the first byte that is below 0x2b (other than space, tab, CR or LF) or
		/// above 0x7a. The loop runs from offset up to the smaller of count and 5000.
		/// </summary>
		public static bool B(byte[] data, int offset, int count)
		{
			int top = 5000;
			if (count < 5000)
			{
				top = count;
			}
			for (int index = offset; index < top; index++)
			{
				if ((data[index] < (byte)0x2b) && (data[index] != (byte)0x20) && (data[index] != (byte)0x0d) && (data[index] != (byte)0x0a) && (data[index] != (byte)0x09) || (data[index] > (byte)0x7a))
				{
					return false;
				}
			}
			return true;
		}
	}
}
