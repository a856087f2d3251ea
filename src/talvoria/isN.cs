/*
 * AY is the cipher transform of an isN. It builds a context W from the owner's IV, key and tag
 * through isf, then sends data through isf.g to encrypt or isf.v to decrypt, using a scratch
 * buffer L whose size comes from isf.e. While flag i is set in W.y, which happens when the owner's
 * c is true and bzm is not, Process handles only whole blocks and holds the remainder in b for the
 * next call. TransformFinalBlock clears i, processes what is left once, and returns RHH.kzw on
 * later calls. Ci copies the tag out of W, and a re-initializes the transform so it can be used
 * again.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace talvoria
{
	internal abstract partial class isN : jO
	{
		private sealed partial class AY : Bm, ICryptoTransform, IDisposable
		{
			public bool f()
			{
				return bzm;
			}

			public void w(bool value)
			{
				bzm = value;
			}

			public AY(isN owner, bool encrypt)
			{
				F = owner;
				u = encrypt;
				if (encrypt)
				{
					// Encryption passes RHH.kzw as the tag and decryption passes the owner's X().
					// Initialize replaces a null or empty tag with zeros.
					Initialize(owner.IV, owner.K(), RHH.kzw, owner.f());
				}
				else
				{
					Initialize(owner.IV, owner.K(), owner.X(), owner.f());
				}
			}

			private void Initialize(byte[] iv, byte[] key, byte[] tag, int tagBits)
			{
				try
				{
					byte[] info = isf.e(F.u, isf.V);
					// contextSize is read from bytes 4 to 7 of the info returned by isf.e, in the
					// machine's byte order.
					int contextSize = BitConverter.ToInt32(new byte[] { info[4], info[5], info[6], info[7] }, 0);
					L = new byte[contextSize];
					if (tag == null || tag.Length == 0)
					{
						// A missing tag becomes a zero array of tagBits/8 bytes, for example 16
						// bytes for 128 bits.
						tag = new byte[tagBits / 8];
					}
					// The previous context is disposed before the new one is made, so calling a
					// again releases the old one.
					W.Dispose();
					W = new isf.AI(iv, key, tag, contextSize);
					if (F.c && !bzm)
					{
						W.y |= i;
					}
				}
				catch
				{
					// On any failure the transform is disposed and the exception is rethrown
					// unchanged.
					Dispose();
					throw;
				}
			}

			public byte[] Ci()
			{
				byte[] tag = new byte[W.S];
				// The tag is W.S bytes copied from unmanaged memory at W.B.
				Marshal.Copy(W.B, tag, 0, W.S);
				return tag;
			}

			public void Ql(byte[] tag)
			{
				W.f(tag);
			}

			public bool CanReuseTransform
			{ get{
				return false;
			} }

			public bool CanTransformMultipleBlocks
			{ get{
				return true;
			} }

			public int InputBlockSize
			{ get{
				return F.BlockSize;
			} }

			public int OutputBlockSize
			{ get{
				return F.BlockSize;
			} }

			public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
			{
				if (F.c)
				{
					byte[] result = Process(inputBuffer, inputOffset, inputCount);
					Array.Copy(result, 0, outputBuffer, outputOffset, result.Length);
					return result.Length;
				}
				return 0;
			}

			public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				// J makes TransformFinalBlock run only once. Later calls return RHH.kzw until a
				// resets J.
				if (J)
				{
					return RHH.kzw;
				}
				J = true;
				if (!u && F.N == isf.byv)
				{
					string message = "Failed to decrypt: invalid cipher/tag.";
					// When decrypting with F.N equal to isf.byv, a tag whose length differs from
					// F.f()/8 bytes fails with RBi 2001.
					if (F.f() / 8 != this.Ci().Length)
					{
						throw new RBi(2001, message);
					}
				}
				// Clearing i makes Process take every remaining byte, including a final partial
				// block.
				W.y &= ~i;
				return Process(inputBuffer, inputOffset, inputCount);
			}

			private byte[] Process(byte[] input, int offset, int count)
			{
				byte[] data;
				if (!bzm && b != null && b.Length != 0)
				{
					byte[] combined = new byte[b.Length + count];
					RBR.B(b, 0, combined, 0, b.Length);
					RBR.B(input, offset, combined, b.Length, count);
					b = null;
					input = combined;
					offset = 0;
					count = input.Length;
				}
				data = null;
				try
				{
					data = input;
					if ((W.y & i) == i)
					{
						// Only whole blocks are processed. With a 128-bit BlockSize and count 37,
						// 32 bytes go through and 5 are kept in b.
						int remainder = count % (F.BlockSize / 8);
						if (remainder > 0)
						{
							count -= remainder;
							b = RHz.D(data, offset + count, remainder);
						}
					}
					if (offset > 0 || count != input.Length)
					{
						data = new byte[count];
						Array.Copy(input, offset, data, 0, data.Length);
					}
					if (bzm && count == 0)
					{
						return RHH.kzw;
					}
					if (u)
					{
						return isf.g(F.O, data, L, ref W);
					}
					return isf.v(F.O, data, L, ref W);
				}
				finally
				{
					// Temporary copies are zeroed after use, and the caller's own array is left
					// untouched.
					if (data != input)
					{
						Array.Clear(data, 0, data.Length);
					}
				}
			}

			~AY()
			{
				Release(false);
			}

			public void Dispose()
			{
				Release(true);
				GC.SuppressFinalize(this);
			}

			private void Release(bool disposing)
			{
				W.Dispose();
			}

			public void a(byte[] iv, byte[] key, byte[] tag, int tagBits)
			{
				J = false;
				Initialize(iv, key, tag, tagBits);
				// a also updates the owner's tag size through p.
				F.p(tagBits);
			}
		}
	}
}
