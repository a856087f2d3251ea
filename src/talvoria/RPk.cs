/*
 * Produces signed S/MIME output and decodes MIME part bodies. RPk is a readable stream that sends
 * a multipart/signed body: a boundary line, the content copied from an RPN stream, then a
 * signature part. After c(true) it instead drains the content and sends only the signature. Its
 * static T builds a CMS SignedData, calling Y for the digest algorithm, D for each SignerInfo, and
 * s and q for the certificate list. RPV is a writable stream that buffers a part's bytes and, on
 * each flush, copies them raw and decodes base64 or quoted-printable into a caller stream, a new
 * file or memory.
 */
using System;
using System.Globalization;

namespace talvoria
{
	internal sealed class RPk : RCD
	{
		/// <summary>
		/// FillBuffer runs the boundary, content and signature states in order, or only the
		/// detached state; no case matches StateDone, so reads end there.
		/// </summary>
		private const int StateBoundary = 0;

		private const int StateContent = 1;

		private const int StateSignature = 3;

		private const int StateDone = 4;

		private const int StateDetached = 5;

		private const int StateReserved = 6;

		private RPN content;

		private int hashAlgorithm;

		private bool isBinary;

		private bool useSignedAttributes;

		private bool includeCertificates;

		private bool signerOption;

		private bool useRsaPss;

		private int signerIdentifierType;

		private bool detached;

		private bool includeChain = true;

		/// <summary>
		/// Encapsulated content type OID, written into SignedData and into the content-type signed
		/// attribute; f replaces it.
		/// </summary>
		private string contentTypeOid = "1.2.840.113549.1.7.1";

		private string boundary = "";

		private RCi certificates = new RCi();

		private byte[] buffer;

		private int bufferPosition;

		private int bufferLength;

		private int state;

		private string capabilities = "";

		private ROO logger;

		/// <summary>
		/// The boundary is stored with its leading "--", so it serves directly as the delimiter
		/// line and gets a trailing "--" for the closing line.
		/// </summary>
		internal RPk(RPN contentStream, string boundaryText, bool binary, bool signedAttributes, bool certificatesIncluded, bool chainIncluded, int hashAlgorithmId, RCi signingCertificates, bool signOption, bool rsaPss, int identifierType)
		{
			content = contentStream;
			boundary = "--" + boundaryText;
			isBinary = binary;
			useSignedAttributes = signedAttributes;
			includeCertificates = certificatesIncluded;
			includeChain = chainIncluded;
			hashAlgorithm = hashAlgorithmId;
			certificates = signingCertificates;
			signerOption = signOption;
			useRsaPss = rsaPss;
			signerIdentifierType = identifierType;
		}

		/// <summary>
		/// Choosing detached or not also sets the state, so calling this after reading has begun
		/// restarts the machine from that state.
		/// </summary>
		public void c(bool value)
		{
			detached = value;
			if (detached)
			{
				state = StateDetached;
			}
			else
			{
				state = StateBoundary;
			}
		}

		public void f(string oid)
		{
			contentTypeOid = oid;
		}

		public void X(ROO value)
		{
			logger = value;
		}

		public void w(string value)
		{
			capabilities = value;
		}

		public override int tm()
		{
			if (bufferPosition >= bufferLength)
			{
				FillBuffer();
				if (bufferLength == 0)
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

		private void FillBuffer()
		{
			bufferPosition = 0;
			bufferLength = 0;
			switch (state)
			{
			// Reads the content through to the end and throws the bytes away, and only then takes
			// content.a() to sign. The output is the signature alone, either raw or in the same
			// text form that the multipart path labels base64.
			case StateDetached:
			{
				byte[] chunk = new byte[65536];
				int read;
				while ((read = content.kP(chunk)) > 0)
				{
				}
				chunk = content.a();
				byte[] signature = n(chunk);
				buffer = (isBinary ? signature : RHz.D(signature, 0, signature.Length, true));
				bufferLength = buffer.Length;
				state = StateDone;
				WriteLog(logger, 1, "Signing complete", "INFO");
				break;
			}
			case StateBoundary:
				buffer = RHz.Hf(boundary + "\r\n");
				bufferLength = buffer.Length;
				state = StateContent;
				break;
			case StateContent:
				buffer = new byte[65536];
				// Content passes through unchanged. Once it returns nothing, the signature part is
				// built in the same call, so no empty buffer escapes before the signature.
				bufferLength = content.kP(buffer);
				if (bufferLength <= 0)
				{
					state = StateSignature;
					WriteSignaturePart();
				}
				break;
			case StateSignature:
				WriteSignaturePart();
				break;
			}
		}

		/// <summary>
		/// Builds the closing MIME part: the delimiter, headers naming smime.p7s, the signature,
		/// then the closing delimiter. FillBuffer calls it only after content reports end, so
		/// content.a() is read after all content has passed.
		/// </summary>
		private void WriteSignaturePart()
		{
			RBV part = new RBV();
			part.U(RHH.laf);
			part.q(boundary);
			part.U(RHH.laf);
			part.q("Content-Type: application/pkcs7-signature;  \tname=\"smime.p7s\"\r\n");
			part.q("Content-Disposition: attachment; filename=\"smime.p7s\"\r\n");
			if (isBinary)
			{
				part.q("Content-Transfer-Encoding: binary\r\n\r\n");
			}
			else
			{
				part.q("Content-Transfer-Encoding: base64\r\n\r\n");
			}
			byte[] signedContent = null;
			if (hashAlgorithm != 0)
			{
				signedContent = content.a();
			}
			byte[] signature = n(signedContent);
			part.U(isBinary ? signature : RHz.D(signature, 0, signature.Length, true));
			part.U(RHH.lag);
			part.q(boundary + "--");
			part.U(RHH.laf);
			buffer = part.h();
			bufferLength = buffer.Length;
			state = StateDone;
			WriteLog(logger, 1, "Signing complete", "INFO");
		}

		public byte[] n(byte[] data)
		{
			return T(data, certificates, hashAlgorithm, useSignedAttributes, includeCertificates, includeChain, signerOption, useRsaPss, signerIdentifierType, contentTypeOid, logger, capabilities);
		}

		/// <summary>
		/// Builds a version 1 SignedData with one digest algorithm, one SignerInfo per certificate
		/// in order, and optionally the certificates and their chains, then returns the encoded
		/// ContentInfo. RBi errors pass through unchanged; any other exception is wrapped with its
		/// message.
		/// </summary>
		public static byte[] T(byte[] bytesToSign, RCi certificates, int hashAlg, bool useSignedAttributes, bool includeCertificates, bool includeChain, bool signerOption, bool useRsaPss, int signerIdentifierType, string oid, ROO preferences, string attrlist)
		{
			try
			{
				iUV hashOID = Y(hashAlg);
				iUP signedData = new iUP();
				signedData.v.s = 1;
				signedData.P.B(hashOID);
				WriteLog(preferences, 1, "Using signature hash algorithm: " + hashOID.X.L + " (" + iOD.I(hashOID.X.L) + ")", "SIGN");
				signedData.D.t.L = oid;
				// The encapsulated content is an empty iGG flagged with B(false), so only the
				// content type OID describes the content.
				signedData.D.r.M = new iGG();
				signedData.D.r.B(false);
				signedData.u.B(includeCertificates);
				iUk certificateList = new iUk();

				// An empty certificate collection yields a SignedData with no signers.
				for (int i = 0; i < certificates.T(); i++)
				{
					iTs signingCert = (iTs)certificates.s(i);
					WriteLog(preferences, 1, "Signing with certificate \"" + iTi.IA(signingCert.xO()) + "\"", "SIGN");

					iez issuerAndSerialNumber = s(signingCert);
					iUN signerInfo = D(bytesToSign, hashOID, useSignedAttributes, issuerAndSerialNumber, signingCert, signerOption, useRsaPss, signerIdentifierType, oid, attrlist);
					signedData.G.B(signerInfo);

					if (includeCertificates)
					{
						q(certificateList, signingCert, issuerAndSerialNumber, includeChain);
					}
				}

				// certificateList replaces the field only when certificates are included;
				// otherwise u keeps the flag set above.
				if (includeCertificates)
				{
					signedData.u = certificateList;
				}

				RPH.J(preferences, "SIGN", signedData);
				RPH.T(preferences, "SIGN", signedData);

				iel contentInfo = new iel();
				contentInfo.t.L = "1.2.840.113549.1.7.2";
				contentInfo.r.M = signedData;

				return contentInfo.v();
			}
			catch (Exception ex)
			{
				if (ex is RBi)
				{
					throw;
				}
				throw new RBi(ex, ROY.y, "Unable to prepare signature: " + RBi.U(ex));
			}
		}

		/// <summary>
		/// Builds one SignerInfo. With signed attributes, bytesToSign becomes the messageDigest
		/// value, and what is actually signed is the digest of the encoded attribute set. Without
		/// them, bytesToSign is signed directly. qv() picks the key type and signerIdentifierType
		/// picks the identifier form.
		/// </summary>
		public static iUN D(byte[] bytesToSign, iUV hashOID, bool useSignedAttributes, iez issuerAndSerialNumber, iTs signingCert, bool signerOption, bool useRsaPss, int signerIdentifierType, string oid, string attrlist)
		{
			iUN signerInfo = new iUN();
			if (useSignedAttributes)
			{
				signerInfo.L.B(true);

				iOj signerContentTypeAttribute = new iOj();
				signerContentTypeAttribute.t.L = "1.2.840.113549.1.9.3";
				iGk contentTypeValue = new iGk();
				contentTypeValue.L = oid;
				signerContentTypeAttribute.r.B(contentTypeValue);
				signerInfo.L.B(signerContentTypeAttribute);

				iOj signerSigningTimeAttribute = new iOj();
				signerSigningTimeAttribute.t.L = "1.2.840.113549.1.9.5";
				iGx utcTime = new iGx();
				utcTime.o();
				signerSigningTimeAttribute.r.B(utcTime);
				signerInfo.L.B(signerSigningTimeAttribute);

				iOj signerDigestAttribute = new iOj();
				signerDigestAttribute.t.L = "1.2.840.113549.1.9.4";
				iGf messageDigest = new iGf();
				messageDigest.i = bytesToSign;
				signerDigestAttribute.r.B(messageDigest);
				signerInfo.L.B(signerDigestAttribute);

				// attrlist is comma-separated, and each item is an OID, optionally followed by
				// -integer. "1.2.840.113549.3.2-128,1.2.840.113549.3.7" gives the first with
				// integer parameter 128 and the second with parameters flagged absent. A
				// non-numeric suffix makes int.Parse throw, which T wraps.
				if (!RHz.Lx(attrlist))
				{
					string[] att = RHz.IJ(attrlist, ",");

					iOj signerAttributes = new iOj();
					signerAttributes.t.L = "1.2.840.113549.1.9.15";
					iOC smimeCapabilities = new iOC();
					for (int j = 0; j < att.Length; j++)
					{
						string[] argInfo = RHz.IJ(att[j], "-");
						ieT algInfo = new ieT();
						algInfo.X.L = argInfo[0];
						if (argInfo.Length > 1 && !RHz.Lx(argInfo[1]))
						{
							iGT params0 = new iGT();
							params0.s = int.Parse(argInfo[1]);
							algInfo.I = params0;
						}
						else
						{
							algInfo.I.B(false);
						}
						smimeCapabilities.B(algInfo);
					}
					signerAttributes.r.B(smimeCapabilities);
					signerInfo.L.B(signerAttributes);
				}

				// The attributes are encoded with their implicit tag, and the first byte is
				// replaced with 49 (0x31, SET). This way the digest covers the SET OF form that
				// verifiers rebuild.
				byte[] newSignedAttTag = signerInfo.L.v();
				newSignedAttTag[0] = 49;
				bytesToSign = ComputeDigest(newSignedAttTag, hashOID.X.L);

			}

			int algorithm = -1;
			object signer = null;
			// qv() values 1 and 3 choose how the signing key is obtained; for any other value
			// signer stays null and goes to Yx.U as it is.
			if (signingCert.qv() == 1)
			{
				signer = iTi.v(signingCert);
			}
			else if (signingCert.qv() == 3)
			{
				signer = iTi.e(signingCert);
			}

			byte[] encryptedDigest;
			try
			{
				string digestAlgorithmOid = iOD.I(hashOID.X.L);

				// The true flag goes with the qv() 3 key, which is also labeled with the EC public
				// key OID below.
				if (signingCert.qv() == 3)
				{
					encryptedDigest = Yx.U(signer, bytesToSign, digestAlgorithmOid, useRsaPss, digestAlgorithmOid, algorithm, true, signerOption);
				}
				else
				{
					encryptedDigest = Yx.U(signer, bytesToSign, digestAlgorithmOid, useRsaPss, digestAlgorithmOid, algorithm, false, signerOption);
				}
			}
			catch (YV ex)
			{
				throw new RBi(ex, ROY.y, "Unable to sign data");
			}

			// Type 0 writes version 1 with issuer and serial, type 1 writes version 3 with the
			// subject key identifier, and other values set neither.
			if (signerIdentifierType == 0)
			{
				signerInfo.U.s = 1;
				signerInfo.etd.D = issuerAndSerialNumber.f.W;
				signerInfo.etd.D.L = issuerAndSerialNumber.f.W.L;
                signerInfo.etd.u = issuerAndSerialNumber.f.r;
				signerInfo.etd.u.K = issuerAndSerialNumber.f.r.i;
			}
			else if (signerIdentifierType == 1)
			{
				byte[] subjectKeyIdentifierBytes = signingCert.xA();
				if (subjectKeyIdentifierBytes == null || subjectKeyIdentifierBytes.Length == 0)
				{
                    throw new RBi(ROY.R, "Certificate not contain SubjectKeyIdentifier extension");
				}

				signerInfo.U.s = 3;
				signerInfo.G.i = subjectKeyIdentifierBytes;
			}

			signerInfo.l = hashOID;
			// A qv() 3 key always gets the EC OID, even when useRsaPss is set. Otherwise the
			// choice is RSA-PSS, with parameters built from the digest OID, or plain RSA.
			if (signingCert.qv() == 3)
			{
                signerInfo.u.X.L = "1.2.840.10045.2.1";
			}
			else if (useRsaPss)
			{
				signerInfo.u.X.L = "1.2.840.113549.1.1.10";

				iUR signAlgParams = new iUR(hashOID.X.L, hashOID.X.L, algorithm);
				signerInfo.u.I = signAlgParams;
			}
			else
			{
				signerInfo.u.X.L = "1.2.840.113549.1.1.1";
			}

			signerInfo.P.i = encryptedDigest;
			return signerInfo;
		}

		/// <summary>
		/// Maps the hash id to its digest OID: 1 SHA-1, 2 MD5, 3 SHA-224, 4 SHA-256, 5 SHA-384, 6
		/// SHA-512, as ComputeDigest pairs these OIDs with names. Any other id, including 0,
		/// throws.
		/// </summary>
		public static iUV Y(int a)
		{
			iUV result = new iUV();
			if (a == 1)
			{
                result.X.L = "1.3.14.3.2.26";
			}
			else if (a == 2)
			{
				result.X.L = "1.2.840.113549.2.5";
			}
			else if (a == 4)
			{
				result.X.L = "2.16.840.1.101.3.4.2.1";
			}
			else if (a == 5)
			{
				result.X.L = "2.16.840.1.101.3.4.2.2";
			}
			else if (a == 6)
			{
				result.X.L = "2.16.840.1.101.3.4.2.3";
			}
			else
			{
                if (a != 3)
				{
					throw new RBi(ROY.M, "Unrecognized hash algorithm.");
				}
				result.X.L = "2.16.840.1.101.3.4.2.4";
			}
			return result;
		}

		/// <summary>
		/// Parses the certificate's encoding into an iez and keeps the raw encoding in Q. Any parse
		/// failure becomes error 10280, naming the issuer and serial number.
		/// </summary>
		public static iez s(iTs certificate)
		{
			iez result = new iez();
			try
			{
				result.Q = certificate.xb();
				result.T(result.Q);
				return result;
			}
			catch (Exception)
			{
				throw new RBi(10280, "Unable to parse certificate.(Issuer=" + certificate.xO() + ", SerialNum=" + certificate.qb() + ")");
			}
		}

		/// <summary>
		/// Adds the signer certificate first. When includeChain is set and Y() returns a chain, it
		/// then adds every chain entry after the first, each parsed through s.
		/// </summary>
		public static void q(iUk certificateList, iTs certificate, iez identifier, bool includeChain)
		{
			iUm signerCert = new iUm();
			signerCert.v = identifier;
			certificateList.B(signerCert);

			iTs[] chain = includeChain ? certificate.Y() : null;
			if (chain != null)
			{
				for (int j = 1; j < chain.Length; j++)
				{
					iUm otherCert = new iUm();
					iez chainIdentifier = s(chain[j]);
					otherCert.v = chainIdentifier;
					certificateList.B(otherCert);
				}
			}
		}

		/// <summary>
		/// Accepts only the six OIDs that Y produces; anything else throws before hashing.
		/// </summary>
		private static byte[] ComputeDigest(byte[] data, string hashOid)
		{
			string choice = "";
			if (hashOid.Equals("1.2.840.113549.2.5"))
			{
				choice = "md5";
			}
			else if (hashOid.Equals("1.3.14.3.2.26"))
			{
				choice = "sha1";
			}
			else if (hashOid.Equals("2.16.840.1.101.3.4.2.1"))
			{
				choice = "sha-256";
			}
			else if (hashOid.Equals("2.16.840.1.101.3.4.2.2"))
			{
				choice = "sha-384";
			}
			else if (hashOid.Equals("2.16.840.1.101.3.4.2.3"))
			{
				choice = "sha-512";
			}
			else
			{
				if (!hashOid.Equals("2.16.840.1.101.3.4.2.4"))
				{
					throw new RBi(ROY.y, "Unable to compute message digest.");
				}
				choice = "sha-224";
			}
			try
			{
				byte[] digest = iwP.c(choice, data);
				return digest;
			}
			catch (YV ex)
			{
				throw new RBi(ex);
			}
		}

		private static void WriteLog(ROO logger, int level, string message, string category)
		{
			if (logger != null && logger.OW() >= level && logger.Ot())
			{
				logger.Ej(level, message, category);
			}
		}

    }



    /// <summary>
    /// Write-side sink for one MIME part: bytes gather in a 64 KB buffer and are passed on only
    /// when it fills or at AV or tG.
    /// </summary>
    internal sealed class RPV : talvoria.RCD
	{
        private RCD rawCopy;

		private RCD output;

		private int bufferCount;

		private RPl base64Decoder;

		private RPz quotedPrintableDecoder;

		private byte[] buffer = new byte[65536];

		private string contentType = "";

		private string outputFileName = "";

		private string fileName = "";

		private byte[] data = new byte[0];

		/// <summary>
		/// These overloads default otherPart to null and existingFileAction to 0, which turns off
		/// both filename fallbacks.
		/// </summary>
		public RPV(string decodeDirectory, string body, bool isBinary, RCD imContentStream, RCD outputContentStream, ROl saveToFileCallback)
			: this(decodeDirectory, body, isBinary, imContentStream, outputContentStream, saveToFileCallback, null)
		{
		}

		public RPV(string decodeDirectory, string body, bool isBinary, RCD imContentStream, RCD outputContentStream, ROl saveToFileCallback, string otherPart)
			: this(decodeDirectory, body, isBinary, imContentStream, outputContentStream, saveToFileCallback, otherPart, 0)
		{
		}

		/// <summary>
		/// Reads the part headers from body to choose the decoder, derive a filename and extension,
		/// and open the output. existingFileAction 2 adds a fallback to Content-Type parameters, 1
		/// adds a fallback to the headers in otherPart, and -1 does both; errors in either fallback
		/// are ignored.
		/// </summary>
		public RPV(string decodeDirectory, string body, bool isBinary, RCD imContentStream, RCD outputContentStream, ROl saveToFileCallback, string otherPart, int existingFileAction)
		{
			rawCopy = imContentStream;
			RCi tmpHeader = new RCi();
			ifT.U(tmpHeader, body);
			string contentTransferEncoding = ROG.T(tmpHeader, "Content-Transfer-Encoding").ToLower(CultureInfo.InvariantCulture);
			if (contentTransferEncoding.Equals("base64"))
			{
				base64Decoder = new RPl();
			}
			else if (isBinary && contentTransferEncoding.Equals("quoted-printable"))
			{
				quotedPrintableDecoder = new RPz();
			}
			contentType = ROG.T(tmpHeader, "Content-Type");
			bool isOmitted = false;
			bool isModifiedFileName = false;
			bool isModifiedDuplicatedFile = false;
			string filename = _GetArgValue(ROG.T(tmpHeader, "Content-Disposition"));
			isOmitted = RHz.Lx(filename);
			if (isOmitted && (existingFileAction == 2 || existingFileAction == -1))
			{
				try
				{
					filename = _GetArgValue(ROG.T(tmpHeader, "Content-Type"));
					if (RHz.Lx(filename))
					{
						filename = _GetContentTypeArgValue(ROG.T(tmpHeader, "Content-Type"), "name");
					}
					isOmitted = RHz.Lx(filename);
				}
				catch (Exception)
				{
				}
			}

			if (isOmitted && !RHz.Lx(otherPart) && (existingFileAction == 1 || existingFileAction == -1))
			{
				try
				{
					RCi tmpOtherPartHeader = new RCi();
					ifT.U(tmpOtherPartHeader, otherPart);
					filename = _GetArgValue(ROG.T(tmpOtherPartHeader, "Content-Disposition"));
					if (RHz.Lx(filename))
					{
						filename = _GetContentTypeArgValue(ROG.T(tmpOtherPartHeader, "Content-Type"), "name");
					}
					isOmitted = RHz.Lx(filename);
				}
				catch (Exception)
				{
				}
			}

			string tmp = filename;
			// isModifiedFileName records whether cleaning changed a name that was actually found.
			filename = _GetFileName(filename);
			if (!isOmitted)
			{
				isModifiedFileName = !tmp.Equals(filename);
			}

			if (decodeDirectory.Length > 0)
			{
				new RBz(decodeDirectory).bS();
			}

			string fileExtension = "";
			string extractFile = "";
			// The content type picks a default extension. The checks run in order, so a type
			// containing both x12 and xml gets .x12, and .edi is used when none match.
			if (contentType.ToLower(CultureInfo.InvariantCulture).IndexOf("x12", StringComparison.Ordinal) > -1)
			{
			    fileExtension = ".x12";
			}
			else if (contentType.ToLower(CultureInfo.InvariantCulture).IndexOf("edifact", StringComparison.Ordinal) > -1)
			{
			    fileExtension = ".edifact";
			}
			else if (contentType.ToLower(CultureInfo.InvariantCulture).IndexOf("xml", StringComparison.Ordinal) > -1)
			{
			    fileExtension = ".xml";
			}
			else
			{
			    fileExtension = ".edi";
			}

			if (filename != null && !filename.Equals(""))
			{
			    int point;
				// A given filename is split at its first dot, not its last, so "data.tar.gz" keeps
				// "data" as the base and the rest from that dot as the extension, replacing the
				// content-type default.
				if ((point = filename.IndexOf(".", StringComparison.Ordinal)) != -1)
				{
					extractFile = System.IO.Path.Combine(decodeDirectory, RHz.Nv(filename, 0, point));
					fileExtension = RHz.IM(filename, point);
				}
				else
				{
			        extractFile = System.IO.Path.Combine(decodeDirectory, filename);
			        fileExtension = "";
			    }
			}
			else
			{
				// Without a filename, iGj.f supplies the base name, and the content-type extension
				// is kept.
				extractFile = System.IO.Path.Combine(decodeDirectory, iGj.f(""));
			}

			fileName = filename;
            string first = contentType.ToLower(CultureInfo.InvariantCulture);

			// Certificate-exchange parts are never saved. The filename, directory, callback and
			// caller stream are dropped, so the data goes to memory and is read through J.
			if (first.IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) > -1)
			{
				fileName = "";
				decodeDirectory = "";
				saveToFileCallback = null;
				outputContentStream = null;
			}

			// Output priority is the caller's stream, then a new file in decodeDirectory, then
			// memory.
			if (outputContentStream != null)
			{
				output = outputContentStream;
			}
			else if (!decodeDirectory.Equals(""))
			{
				try
				{
					outputFileName = _GetUniqueFileName2(extractFile, fileExtension);
					output = new RCB(outputFileName);
					// isModifiedDuplicatedFile tells the callback that the name gained a
					// -duplicate-N suffix.
					isModifiedDuplicatedFile = !outputFileName.Equals(extractFile + fileExtension);
				}
                catch (Exception e)
				{
					throw new RBi(304, RBi.U(e));
                }
			}
			else
			{
				output = new RCQ();
			}

			try
			{
				// If the callback rejects the part by throwing RBi, the output is closed and any
				// file created for it is deleted before the exception is rethrown. Errors during
				// this cleanup are ignored.
				if (saveToFileCallback != null && saveToFileCallback is ROD)
				{
					((ROD)(object)saveToFileCallback).AQ(fileName, contentType, isOmitted, isModifiedFileName, isModifiedDuplicatedFile);
				}
			}
			catch (RBi e)
			{
				try
				{
					output.tG();
				}
				catch (System.IO.IOException)
				{
				}

				try
				{
					if (!RHz.Lx(outputFileName))
					{
						RBz file = new RBz(outputFileName);
						if (file.w())
						{
							file.q();
						}
					}
				}
				catch (Exception)
				{
				}
				throw e;
			}
		}

		public override void PC(int b)
		{
			if (bufferCount >= buffer.Length)
			{
				FlushBuffer();
			}
			buffer[bufferCount++] = (byte)b;
		}

		public override void PC(byte[] b)
		{
			EN(b, 0, b.Length);
		}

		public override void EN(byte[] source, int offset, int count)
		{
			int written = 0;
			while (written < count)
			{
				if (bufferCount >= buffer.Length)
				{
					FlushBuffer();
				}
				int chunk = Math.Min(buffer.Length - bufferCount, count - written);
				RBH.Y(source, offset, buffer, bufferCount, chunk);
				bufferCount += chunk;
				offset += chunk;
				written += chunk;
			}
		}

		/// <summary>
		/// The raw copy receives the undecoded bytes before decoding. Each flush hands the decoder
		/// up to 64 KB.
		/// </summary>
		private void FlushBuffer()
		{
			if (rawCopy != null)
			{
				rawCopy.EN(buffer, 0, bufferCount);
			}
			if (base64Decoder != null)
			{
				output.PC(base64Decoder.c(buffer, 0, bufferCount));
			}
			else if (quotedPrintableDecoder != null)
			{
				output.PC(quotedPrintableDecoder.T(buffer, 0, bufferCount));
			}
			else
			{
				output.EN(buffer, 0, bufferCount);
			}
			bufferCount = 0;
		}

		public override void AV()
		{
			FlushBuffer();
			if (rawCopy != null)
			{
				rawCopy.AV();
			}
			output.AV();
		}

		/// <summary>
		/// Flush errors are swallowed so both streams still get closed. Memory output is copied
		/// into data first, and that is the only point at which J gets a value.
		/// </summary>
		public override void tG()
		{
			try
			{
				AV();
			}
			catch (Exception)
			{
			}
			if (output is RCQ)
			{
				data = ((RCQ)output).X();
			}
			if (rawCopy != null)
			{
				rawCopy.tG();
			}
			output.tG();
		}

		public byte[] J()
		{
			return data;
		}

		public string R()
		{
			return contentType;
		}

		public string M()
		{
			return fileName;
		}

		public string g()
		{
			return outputFileName;
		}

		private string _GetArgValue(string strCD)
		{
			return _GetContentTypeArgValue(strCD, "filename");
		}

		/// <summary>
		/// Drops everything up to and including the first semicolon, unless it sits at index 0,
		/// then looks argName up in the parsed parameters.
		/// </summary>
		private string _GetContentTypeArgValue(string strCD, string argName)
		{
			int num;
			if ((num = strCD.IndexOf(";", StringComparison.Ordinal)) > 0)
			{
				strCD = RHz.IM(strCD, num + 1);
			}
			return iki.v(iki.f(strCD), argName);
		}

		private string _GetUniqueFileName(string dir, string ext)
		{
			string result = dir + ext;
			RBz file = new RBz(result);
			for (int ii = 1; file.w() && ii <= 2147483647; ii++)
			{
				result = string.Concat(dir, "-duplicate-", ii, ext);
				file = new RBz(result);
			}
			return result;
		}

		/// <summary>
		/// Starts from dir plus ext, then tries dir-duplicate-1 plus ext, -2 and so on, until w()
		/// is false and bI() is true for the candidate. For example, out and .edi give out.edi or
		/// out-duplicate-1.edi.
		/// </summary>
		private string _GetUniqueFileName2(string dir, string ext)
		{
			string result = dir + ext;
			RBz file = new RBz(result);
			if (file.w() || !file.bI())
			{
				for (int ii = 1; ii <= 2147483647; ii++)
				{
					result = string.Concat(dir, "-duplicate-", ii, ext);
					file = new RBz(result);
					if (!file.w() && file.bI())
					{
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps only the text after the last slash or backslash, so "a/b\c.txt" becomes "c.txt",
		/// then removes ? &lt; &gt; : * | and double quotes.
		/// </summary>
		private string _GetFileName(string srcfile)
		{
			RBx builder = new RBx();
			builder.q(srcfile);
			int backslashIndex = builder.AD('\\');
			int slashIndex = builder.AD('/');
			int lastSeparator = ((backslashIndex <= slashIndex) ? slashIndex : backslashIndex);
			if (lastSeparator >= 0)
			{
				builder.R(lastSeparator + 1);
			}
			builder.Jl("?", "");
			builder.Jl("<", "");
			builder.Jl(">", "");
			builder.Jl(":", "");
			builder.Jl("*", "");
			builder.Jl("|", "");
			builder.Jl("\"", "");
			return builder.f();
		}
	}
}
