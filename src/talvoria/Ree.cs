/*
 * Seals or opens length-prefixed packets with a cipher object kea made by Yx.jY, either AES-GCM
 * or, when chacha is set, ChaCha together with a second engine kec that processes the 4-byte
 * length header. ProcessPacket reads the header, sizes buffer v as header plus body plus tag, and
 * once count covers that size copies the packet and calls CryptPacket. CryptPacket gives kea the
 * header and nonce and transforms the body, appending the tag when sealing or supplying it when
 * opening. The ICryptoTransform block methods are placeholders: TransformBlock returns 0 and
 * TransformFinalBlock returns null.
 */
using System;
using System.Security.Cryptography;

namespace talvoria
{
	internal sealed partial class Ree : ICryptoTransform, IDisposable
	{
		public Ree(byte[] key, byte[] iv, int tagBits, bool encrypt, bool chacha)
		{
			try
			{
				if (chacha)
				{
					// ChaCha is refused while RHH.lak is set, as the exception text says.
					if (RHH.lak)
					{
						throw new RBi("Chacha is not supported in FIPS compliance mode.");
					}
					kea = (jO)Yx.jY(jO.Q);
					((jC)kea).B(true);
					// The ChaCha key material is split: the 32 bytes from offset 32 go to ked for
					// kec, and the first 32 become the cipher key.
					ked = RHz.D(key, 32, 32);
					key = RHz.D(key, 0, 32);
					kec = new BQ();
				}
				else
				{
					kea = (jO)Yx.jY("aes-gcm");
				}
				kea.Qt(key);
				kea.QC(iv);
				kea.p(tagBits);
			}
			catch (YV)
			{
			}
			keb = encrypt;
		}

		public int CryptLength(byte[] data, int offset, byte[] nonce, byte[] output, int outputOffset)
		{
			// kec is reset and set up with ked and this packet's nonce every time, so each header
			// is processed on its own.
			kec.v();
			kec.h(ked, nonce, 0L);
			byte[] header = RHz.D(data, offset, 4);
			kec.h(header);
			// With an output buffer, the processed header is written there and 0 is returned.
			// Without one, RHz.z reads the processed header as the length.
			if (output != null)
			{
				RBH.Y(header, 0, output, outputOffset, 4);
				return 0;
			}
			return RHz.z(header, 0, 4);
		}

		public int ProcessPacket(byte[] nonce, byte[] input, int offset, int count, byte[] output, int outputOffset)
		{
			if (v == null)
			{
				// Fewer than 4 bytes cannot hold the header, so nothing is consumed yet.
				if (count < 4)
				{
					return 0;
				}
				// When opening with ChaCha, the header arrives processed by kec and goes through
				// CryptLength before its length is read. In every other case it is read as is.
				if (kec != null && !keb)
				{
					v = new byte[GetPacketSize(CryptLength(input, offset, nonce, null, 0))];
				}
				else
				{
					v = new byte[GetPacketSize(RHz.z(input, offset, 4))];
				}
			}
			// v stays allocated across calls until a whole packet is present. Returning 0 tells
			// the caller to supply more input.
			if (count >= v.Length)
			{
				try
				{
					// For AES-GCM the body length must be a multiple of 16. With a 16-byte tag,
					// 4+32+16 = 52 passes and 4+30+16 = 50 fails.
					if (kec == null && (GetPendingLength() - 4 - kea.f() / 8) % 16 != 0)
					{
						throw new RBi(1014, "Invalid packet.");
					}
					if (kec != null && keb)
					{
						// When sealing with ChaCha, the header in input is replaced in place by
						// its processed form before the packet is copied.
						CryptLength(input, offset, nonce, input, offset);
					}
					RBH.Y(input, offset, v, 0, v.Length);
					CryptPacket(nonce, v, output, outputOffset);
				}
				catch (Exception ex)
				{
					string message = string.Concat("Packet ", keb ? "encryption" : "decryption", " failed: ", RBi.U(ex));
					throw new RBi(1015, message);
				}
				// The packet length is returned as the number of bytes consumed, and v is cleared
				// so the next call starts on a new header.
				int length = v.Length;
				v = null;
				return length;
			}
			return 0;
		}

		private int GetPacketSize(int length)
		{
			int tagLength = kea.f() / 8;
			// Lengths that would overflow int once the header and tag are added are rejected. With
			// a 16-byte tag the limit is int.MaxValue - 20.
			if (length < 0 || length > int.MaxValue - 4 - tagLength)
			{
				throw new RBi(1014, "Invalid packet.");
			}
			return 4 + length + tagLength;
		}

		private void CryptPacket(byte[] nonce, byte[] packet, byte[] output, int outputOffset)
		{
			int packetLength = packet.Length;
			byte[] header = new byte[4];
			RBH.Y(packet, 0, header, 0, header.Length);
			// The 4-byte header is copied unchanged ahead of the body in the output.
			RBH.Y(packet, 0, output, outputOffset, 4);
			outputOffset += 4;
			int tagLength = kea.f() / 8;
			Bm transform = null;
			byte[] result;
			if (keb)
			{
				kea.o(header);
				kea.QC(nonce);
				transform = (Bm)kea.CreateEncryptor();
			}
			else
			{
				kea.o(header);
				kea.QC(nonce);
				byte[] tag = new byte[tagLength];
				// When opening, the tag is the last tagLength bytes of the packet and is handed to
				// kea before the decryptor is made.
				RBH.Y(packet, packetLength - tagLength, tag, 0, tagLength);
				kea.B(tag);
				transform = (Bm)kea.CreateDecryptor();
			}
			// Only the body, between the header and the tag, is transformed.
			result = transform.TransformFinalBlock(packet, 4, packetLength - 4 - tagLength);
			RBH.Y(result, 0, output, outputOffset, result.Length);
			if (keb)
			{
				// When sealing, the computed tag from Ci follows the body in the output.
				byte[] computedTag = transform.Ci();
				RBH.Y(computedTag, 0, output, outputOffset + result.Length, computedTag.Length);
			}
			// The nonce array is passed to ReO.bS after every packet, sealed or opened.
			ReO.bS(nonce);
		}

		public int GetPendingLength()
		{
			if (v != null)
			{
				return v.Length;
			}
			return 0;
		}

		public bool CanReuse()
		{
			return true;
		}

		public bool CanTransformMany()
		{
			return true;
		}

		public int GetInputBlockSize()
		{
			return 16;
		}

		public int GetOutputBlockSize()
		{
			return 16;
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			return 0;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			return null;
		}

		public bool CanReuseTransform
		{ get{
			return CanReuse();
		} }

		public bool CanTransformMultipleBlocks
		{ get{
			return CanTransformMany();
		} }

		public int InputBlockSize
		{ get{
			return this.GetInputBlockSize();
		} }

		public int OutputBlockSize
		{ get{
			return GetOutputBlockSize();
		} }

		private void Dispose(bool disposing)
		{
			if (b)
			{
				return;
			}
			b = true;
		}

		~Ree()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}
