/*
 * Produces a CMS signed-data encoding as a pull stream while the content is still being read. The
 * structure is encoded twice. The constructor's pass uses a digest that has only the right length,
 * to get the header bytes that come before the content. The second pass runs after the source is
 * drained, using the source's digest, to get the trailer. Reads go through header, content chunks
 * and trailer in that order, one buffer at a time, and FillBuffer refills the buffer once the
 * reader has used it up.
 */
using System;

namespace Ixvazo
{
	internal sealed class CmsSigningStream : ByteStream2
	{
		internal CmsSigningStream(MicCalculatingStream source, bool signedAttributes, bool includeCertificates, bool includeChain, int digestAlgorithm, ObjectList certificates, bool signerOption, bool signerOption2, int signerMode, string contentType, IStreamBuffer logger)
		{
			this.source = source;
			this.signedAttributes = signedAttributes;
			this.includeCertificates = includeCertificates;
			this.includeChain = includeChain;
			this.digestAlgorithm = digestAlgorithm;
			this.certificates = certificates;
			this.signerOption = signerOption;
			this.signerOption2 = signerOption2;
			this.signerMode = signerMode;
			this.contentType = contentType;
			this.logger = logger;
			// The digest array only needs the right length here, because its bytes are never
			// filled in before FillBuffer passes the real digest. An algorithm code outside 1 to 6
			// leaves it null.
			byte[] digest = null;
			if (digestAlgorithm == 1) {
				digest = new byte[20];
			} else if (digestAlgorithm == 2) {
				digest = new byte[16];
			} else if (digestAlgorithm == 4) {
				digest = new byte[32];
			} else if (digestAlgorithm == 5) {
				digest = new byte[48];
			} else if (digestAlgorithm == 6) {
				digest = new byte[64];
			} else if (digestAlgorithm == 3) {
				digest = new byte[28];
			}
			BuildSignedData(digest);
		}

		/// <summary>
		/// Resets position and bufferLength, then fills buffer for the current state and moves the
		/// state on. In StateDone it leaves bufferLength at 0, which the readers treat as end of
		/// stream.
		/// </summary>
		private void FillBuffer()
		{
			position = 0;
			bufferLength = 0;
			if (state == StateHeader) {
				buffer = StringHelper.Copy(header);
				bufferLength = buffer.Length;
				state = StateContent;
				return;
			}
			if (state == StateContent) {
				buffer = new byte[65536];
				bufferLength = source.Read(buffer);
				if (bufferLength > 0) {
					// Each chunk becomes its own OCTET STRING with a definite length. The extra
					// MaxPrefixLength bytes hold the tag and length, which take at most six bytes:
					// one for the tag, one for the length form and up to four for the length.
					byte[] chunk = new byte[bufferLength + MaxPrefixLength];
					int prefixLength = WriteOctetStringHeader(chunk, bufferLength);
					SystemUtils.CopyElements(buffer, 0, chunk, prefixLength, bufferLength);
					buffer = chunk;
					bufferLength += prefixLength;
					return;
				}
				// A zero or negative read means the content is used up, so the same call falls
				// through to emit the trailer.
				state = StateSignature;
			}
			if (state != StateSignature) {
				return;
			}
			byte[] digest = null;
			if (digestAlgorithm != 0) {
				// The digest is requested only after source has returned all its content. A
				// digestAlgorithm of 0 leaves it null.
				digest = source.GetDigest();
			}
			// Rebuilds the whole structure with the real digest, but only its trailer is sent; the
			// header was already emitted from the constructor's pass.
			BuildSignedData(digest);
			buffer = StringHelper.Copy(trailer);
			bufferLength = buffer.Length;
			state = StateDone;
			Log(logger, 1, "Signing complete", "INFO");
		}
		
		public override int ReadByte()
		{
			if (position >= bufferLength) {
				FillBuffer();
				if (bufferLength == 0) {
					return -1;
				}
			}
			return (int)buffer[position++];
		}

		/// <summary>
		/// finalPass is false for the constructor's call and true for FillBuffer's, so the hash
		/// algorithm is logged at the start and each certificate at the end. The encoding is split
		/// at PrefixLength into header and trailer, and the content chunks stream between them.
		/// </summary>
		private void BuildSignedData(byte[] digest)
		{
			AlgorithmIdentifier digestAlgorithmId = SigningStream.GetDigestAlgorithm(digestAlgorithm);
			bool finalPass = header != null;
			SignedDataContent signedData = new SignedDataContent();
			signedData.Version.Value = 1;
			signedData.DigestAlgorithms.AddChild(digestAlgorithmId);
			signedData.CertificateList.ContentType.Value = contentType;
			signedData.CertificateList.Body.Inner = new BerOctetString();
			signedData.CertificateList.Body.SetIncludeHeader(true);
			signedData.Certificates.SetIncludeHeader(includeCertificates);
			if (!finalPass) {
				Log(logger, 1, "Using signature hash algorithm: " + digestAlgorithmId.Oid.Value + " (" + Oids.GetHashName(digestAlgorithmId.Oid.Value) + ")", "SIGN");
			}
			CertificateChoiceSet chain = new CertificateChoiceSet();
			for (int index = 0; index < certificates.Size(); index++) {
				CertificateManager2 certificate = (CertificateManager2)certificates.Get(index);
				if (finalPass) {
					Log(logger, 1, "Signing with certificate \"" + CertificateEncoding.NormalizeDistinguishedName(certificate.GetCommonName()) + "\"", "SIGN");
				}
				SignedCertificateBody parsed = SigningStream.ParseCertificate(certificate);
				if (includeCertificates) {
					SigningStream.AddCertificateChain(chain, certificate, parsed, includeChain);
				}
				signedData.SignerInfos.AddChild(SigningStream.CreateSignerInfo(digest, digestAlgorithmId, signedAttributes, parsed, certificate, signerOption, signerOption2, signerMode, contentType, ""));
			}
			if (includeCertificates) {
				signedData.Certificates = chain;
			}
			SignedMessageVerifier.LogCertificates(logger, "SIGN", signedData);
			SignedMessageVerifier.LogSignerInfos(logger, "SIGN", signedData);
			EncodedPart encoded = new ContentInfo(){ContentType = { Value = "1.2.840.113549.1.7.2" }, Body = { Inner = signedData }}.Encode();
			header = StringHelper.CopyRange(encoded.Bytes, 0, encoded.PrefixLength);
			trailer = StringHelper.CopyRange(encoded.Bytes, encoded.PrefixLength, encoded.Bytes.Length - encoded.PrefixLength);
		}
		
		/// <summary>
		/// Writes tag 4 and a definite length, then returns how many bytes it used. A length under
		/// 128 takes one byte. A longer one takes 0x80 plus the count of length bytes, followed by
		/// those bytes big-endian. For 300 this gives 04 82 01 2C, and for 65536 it gives 04 83 01
		/// 00 00.
		/// </summary>
		private static int WriteOctetStringHeader(byte[] target, int length)
		{
			int offset = 0;
			target[offset++] = 4; // Octet string tag
			// Set length.
			if (length < 128) {
				target[offset++] = (byte)length;
			} else {
				int count = 0; // Number of bytes.
				for (int i = 0; i < 4; i++) {
					if ((length >> 8 * i) != 0) {
						count = i + 1;
					}
				}
				target[offset++] = (byte)(count | 0x80);
				for (int i = count; i > 0; i--) {
					target[offset++] = (byte)((length >> (8 * i - 8)) & 0xff);
				}
			}
			return offset;
		}
		
		private static void Log(IStreamBuffer logger, int level, string message, string category)
		{
			if (logger != null && logger.GetStatus() >= level && logger.GetEnabled()) {
				logger.Report(level, message, category);
			}
		}
		
		/// <summary>
		/// Copies across refills until count bytes are copied or a refill yields nothing, then
		/// returns the bytes copied, which is 0 once the stream is finished.
		/// </summary>
		public override int Read(byte[] target, int offset, int count)
		{
			int total = 0;
			while (total < count) {
				if (position >= bufferLength) {
					FillBuffer();
				}
				if (bufferLength <= 0) {
					break;
				}
				int length = Math.Min(count - total, bufferLength - position);
				SystemUtils.CopyElements(buffer, position, target, offset + total, length);
				total += length;
				position += length;
			}
			return total;
		}
		
		public override int Read(byte[] target)
		{
			return ReadBlock(target, 0, target.Length);
		}

		/// <summary>
		/// Counts buffered bytes plus what source reports, but not the trailer still to come. A
		/// negative sum is reported as 0.
		/// </summary>
		public override int Available()
		{
			int available = bufferLength - position + source.Available();
			if (available <= 0) {
				return 0;
			}
			return available;
		}

		public override void Dispose()
		{
			source.Close();
		}
		
		private const int StateHeader = 0;
		
		private const int StateContent = 1;
		
		private const int StateSignature = 3;
		
		private const int StateDone = 4;
		
		private const int MaxPrefixLength = 6;
		
		private MicCalculatingStream source;
		
		private int digestAlgorithm;
		
		private int signerMode;
		
		private bool signedAttributes;
		
		private bool includeCertificates;
		
		private bool signerOption;
		
		private bool includeChain;
		
		private bool signerOption2;
		
		private int bufferLength;
		
		private byte[] buffer;
		
		private byte[] header;
		
		private byte[] trailer;
		
		private int position;
		
		private int state;
		
		private ObjectList certificates;
		
		private IStreamBuffer logger;
		
		private string contentType = "1.2.840.113549.1.7.1";
	}

}
