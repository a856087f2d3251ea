/*
 * A read-only stream that wraps the bytes of source in a CMS SignedData structure with an attached
 * signature (OID 1.2.840.113549.1.7.2). The constructor builds the structure once with a
 * zero-filled digest of a size chosen by algorithm code; from that build only the header is used.
 * FillBuffer then returns the header, then source content in chunks of up to 64 KB, each wrapped
 * as its own OCTET STRING. When source is exhausted, it rebuilds the structure with source.a() as
 * the digest and returns the trailer from that build.
 */
using System;

namespace talvoria
{
	internal sealed class RPC : RCD
	{
		private const int HashNone = 0;

		private const int HashSha1 = 1;

		private const int HashSha224 = 3;

		private const int HashSha256 = 4;

		private const int HashSha512 = 6;

		private RPN source;

		private int hashAlgorithm;

		private int signerMode;

		private bool signFlag;

		private bool includeCertificates;

		private bool signerOptionA;

		private bool includeChain;

		private bool signerOptionB;

		private int bufferLength;

		private byte[] buffer;

		private byte[] header;

		private byte[] trailer;

		private int position;

		/// <summary>
		/// 0: header not yet sent; 1: streaming content; 3: content finished, trailer next; 4:
		/// done. In state 4, FillBuffer leaves bufferLength at 0, so reads report end of data.
		/// </summary>
		private int state;

		private RCi certificates;

		private ROO logger;

		private string contentType = "1.2.840.113549.1.7.1";

		internal RPC(RPN source, bool signFlag, bool includeCertificates, bool includeChain, int hashAlgorithm, RCi certificates, bool signerOptionA, bool signerOptionB, int signerMode, string contentType, ROO logger)
		{
			this.source = source;
			this.signFlag = signFlag;
			this.includeCertificates = includeCertificates;
			this.includeChain = includeChain;
			this.hashAlgorithm = hashAlgorithm;
			this.certificates = certificates;
			this.signerOptionA = signerOptionA;
			this.signerOptionB = signerOptionB;
			this.signerMode = signerMode;
			this.contentType = contentType;
			this.logger = logger;
			byte[] placeholderDigest = null;
			if (hashAlgorithm == 1)
			{
				placeholderDigest = new byte[20];
			}
			else if (hashAlgorithm == 2)
			{
				placeholderDigest = new byte[16];
			}
			else if (hashAlgorithm == 4)
			{
				placeholderDigest = new byte[32];
			}
			else if (hashAlgorithm == 5)
			{
				placeholderDigest = new byte[48];
			}
			else if (hashAlgorithm == 6)
			{
				placeholderDigest = new byte[64];
			}
			else if (hashAlgorithm == 3)
			{
				placeholderDigest = new byte[28];
			}
			// Only header is taken from this build.
			BuildSignedData(placeholderDigest);
		}

		public override int tm()
		{
			if (position >= bufferLength)
			{
				FillBuffer();
				if (bufferLength == 0)
				{
					return -1;
				}
			}
			return buffer[position++];
		}

		public override int kP(byte[] target)
		{
			return EF(target, 0, target.Length);
		}

		/// <summary>
		/// Keeps refilling until count bytes are copied or the stream ends. At end it returns 0,
		/// not -1.
		/// </summary>
		public override int EF(byte[] target, int offset, int count)
		{
			int copied = 0;
			while (copied < count)
			{
				if (position >= bufferLength)
				{
					FillBuffer();
				}
				if (bufferLength <= 0)
				{
					break;
				}
				int chunk = System.Math.Min(count - copied, bufferLength - position);
				RBH.Y(buffer, position, target, offset + copied, chunk);
				copied += chunk;
				position += chunk;
			}
			return copied;
		}

		/// <summary>
		/// Counts buffered bytes plus source.tS(). Header and trailer bytes not yet generated are
		/// not included.
		/// </summary>
		public override int tS()
		{
			int available = bufferLength - position + source.tS();
			if (available <= 0)
			{
				return 0;
			}
			return available;
		}

		public override void tG()
		{
			source.tG();
		}

		private void FillBuffer()
		{
			position = 0;
			bufferLength = 0;
			if (state == 0)
			{
				buffer = RHz.B(header);
				bufferLength = buffer.Length;
				state = 1;
				return;
			}
			if (state == 1)
			{
				// For a 65536-byte chunk, WriteOctetStringHeader writes 04 83 01 00 00, which is 5
				// bytes and fits within the 6 spare bytes.
				buffer = new byte[65536];
				bufferLength = source.kP(buffer);
				if (bufferLength > 0)
				{
					byte[] chunk = new byte[bufferLength + 6];
					int headerLength = WriteOctetStringHeader(chunk, bufferLength);
					RBH.Y(buffer, 0, chunk, headerLength, bufferLength);
					buffer = chunk;
					bufferLength += headerLength;
					return;
				}
				// Source is exhausted: fall through so the trailer is produced in this same call.
				state = 3;
			}
			if (state == 3)
			{
				byte[] digest = null;
				if (hashAlgorithm != 0)
				{
					digest = source.a();
				}
				BuildSignedData(digest);
				buffer = RHz.B(trailer);
				bufferLength = buffer.Length;
				state = 4;
				Log(logger, 1, "Signing complete", "INFO");
			}
		}

		private void BuildSignedData(byte[] digest)
		{
			iUV algorithm = RPk.Y(hashAlgorithm);
			// header is null only during the constructor's call. So the algorithm is logged on the
			// first build and each signing certificate on the rebuild.
			bool rebuilding = header != null;
			iUP signedData = new iUP();
			signedData.v.s = 1;
			signedData.P.B(algorithm);
			signedData.D.t.L = contentType;
			signedData.D.r.M = new ieD();
			signedData.D.r.B(true);
			signedData.u.B(includeCertificates);
			if (!rebuilding)
			{
				Log(logger, 1, "Using signature hash algorithm: " + algorithm.X.L + " (" + iOD.I(algorithm.X.L) + ")", "SIGN");
			}
			iUk certificateSet = new iUk();
			for (int index = 0; index < certificates.T(); index++)
			{
				iTs certificate = (iTs)certificates.s(index);
				if (rebuilding)
				{
					Log(logger, 1, "Signing with certificate \"" + iTi.IA(certificate.xO()) + "\"", "SIGN");
				}
				iez identifier = RPk.s(certificate);
				if (includeCertificates)
				{
					RPk.q(certificateSet, certificate, identifier, includeChain);
				}
				// Adds one signer entry per certificate, in the order of certificates.
				signedData.G.B(RPk.D(digest, algorithm, signFlag, identifier, certificate, signerOptionA, signerOptionB, signerMode, contentType, ""));
			}
			if (includeCertificates)
			{
				signedData.u = certificateSet;
			}
			RPH.J(logger, "SIGN", signedData);
			RPH.T(logger, "SIGN", signedData);
			iGU encoded = new iel
			{
				t = 
				{
					L = "1.2.840.113549.1.7.2"
				},
				r = 
				{
					M = signedData
				}
			}.g();
			// Bytes before encoded.M become header and the rest become trailer; content chunks are
			// streamed between the two.
			header = RHz.D(encoded.u, 0, encoded.M);
			trailer = RHz.D(encoded.u, encoded.M, encoded.u.Length - encoded.M);
		}

		/// <summary>
		/// Writes tag 4 and a DER definite length, and returns the number of bytes written (2 to
		/// 6). Lengths under 128 use one byte. Otherwise 0x80 is ORed with the count of length
		/// bytes, followed by those bytes in big-endian order. For example, 300 becomes 04 82 01
		/// 2C.
		/// </summary>
		private static int WriteOctetStringHeader(byte[] target, int length)
		{
			int index = 0;
			target[index++] = 4;
			if (length < 128)
			{
				target[index++] = (byte)length;
			}
			else
			{
				int lengthBytes = 0;
				for (int i = 0; i < 4; i++)
				{
					if (length >> 8 * i != 0)
					{
						lengthBytes = i + 1;
					}
				}
				target[index++] = (byte)(lengthBytes | 0x80);
				for (int i = lengthBytes; i > 0; i--)
				{
					target[index++] = (byte)(((uint)length >> (8 * i - 8)) & 0xFFu);
				}
			}
			return index;
		}

		private static void Log(ROO log, int level, string message, string category)
		{
			// Logs only when log is non-null, level is at most OW(), and Ot() is true.
			if (log != null && log.OW() >= level && log.Ot())
			{
				log.Ej(level, message, category);
			}
		}
	}
}
