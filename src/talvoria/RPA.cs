/*
 * Removes a PEM-style wrapper from a stream that arrives in chunks. On the first bytes, Y compares
 * the input with the begin marker in O. After a match, Y exposes each chunk's payload through s, h
 * and p, and holds back everything from a trailing dash onward. One shared RBV buffer holds both a
 * begin marker split across calls and that held-back tail. The caller must call f after the last
 * chunk: it checks the tail against the end marker in B, or returns marker-prefix bytes that never
 * formed a full marker.
 */
using System;
namespace talvoria
{
	internal sealed class RPA
	{
		/// <summary>
		/// Stays true across calls while only part of the begin marker has arrived, and becomes
		/// false once the marker has either matched fully or failed to match.
		/// </summary>
		private bool awaitingHeader = true;
		private bool inPem = false;
		/// <summary>
		/// Holds either the part of the begin marker received so far or, in armoured mode, the
		/// bytes from the held dash onward.
		/// </summary>
		private RBV buffer = new RBV();
		private byte[] data = null;
		private int dataOffset = 0;
		private int dataLength = 0;

		public static byte[] O = RHz.Ho("-----BEGIN CMS-----");
		public static byte[] B = RHz.Ho("-----END CMS-----");

		public byte[] s()
		{
			return data;
		}
		public int h()
		{
			return dataOffset;
		}
		public int p()
		{
			return this.dataLength;
		}
		public bool e()
		{
			return inPem;
		}

		/// <summary>
		/// Call once after the last Y. In armoured mode the held tail must pass RBV.w against B, or
		/// RBi 10000 is thrown. If input ended while the begin marker was still only partly
		/// matched, those held bytes are returned as plain data; otherwise the result is null.
		/// </summary>
		public byte[] f()
		{
			if (inPem && !RBV.w(buffer.h(), B))
			{
				throw new RBi(10000, "Invalid PEM data.");
			}
			if (awaitingHeader && !inPem && buffer.T() > 0)
			{
				byte[] result = buffer.h();
				buffer.B();
				awaitingHeader = inPem = false;
				return result;
			}
			return null;
		}
		public bool Y(byte[] input, int offset, int count)
		{
			bool handled = false;
			if (awaitingHeader)
			{
				// Only enough bytes to complete the marker are taken. For example, with 5 marker
				// bytes already held and a 40-byte chunk, needed is O.Length minus 5.
				int needed = O.Length - buffer.T();
				if (count < needed)
					needed = count;
				buffer.X(input, offset, offset + needed);

				// A full match sets the payload window to just after the marker. A partial match
				// returns true with an empty window (RHH.kzw) and keeps the bytes in the buffer
				// for the next call, because it returns before the buffer is cleared below.
				if (RBV.B(O, buffer.h()))
				{
					if (buffer.T() == O.Length)
					{
						inPem = true;
						awaitingHeader = false;
						buffer.B();
						offset += needed;
						count -= needed;
						data = input;
						dataOffset = offset;
						this.dataLength = count;
						handled = true;
					}
					else
					{
						data = RHH.kzw;
						dataOffset = this.dataLength = 0;
						return true;
					}
				}

				else
				{
					// If the buffer holds only bytes from this chunk, returning false tells the
					// caller to use its own chunk unchanged. Otherwise the earlier held bytes are
					// joined with the rest of the chunk and offered as the data.
					awaitingHeader = false;
					if (needed == buffer.T())
					{
						handled = false;
					}
					else
					{
						buffer.X(input, offset + needed, offset + count);
						data = buffer.h();
						dataOffset = 0;
						this.dataLength = data.Length;
						handled = true;
					}
				}
				buffer.B();
			}

			if (inPem)
			{
				// A trailer was started in an earlier call, so the whole chunk joins it and no
				// payload is exposed. Any bytes beyond B.Length must be space, tab, CR or LF, or
				// RBi 10000 is thrown; the buffer is then cut back with R.
				if (buffer.T() > 0)
				{
					buffer.X(input, offset, offset + count);

					if (buffer.T() > B.Length)
					{
						byte[] trailer = buffer.fo(B.Length);
						for (int index = 0; index < trailer.Length; index++)
						{
							if ((trailer[index] != 0x20) && (trailer[index] != 0x09) && (trailer[index] != 0x0d) && (trailer[index] != 0x0a))
							{
								throw new RBi(10000, "Invalid PEM data.");
							}
						}
						buffer.R(B.Length);
					}
					data = RHH.kzw;
					dataOffset = 0;
					this.dataLength = 0;
					return true;
				}

				// Only the last B.Length + 8 bytes are scanned; for example, offset 0, count 100
				// and B.Length 17 start the scan at 75. The payload is everything before the first
				// dash found. Without a dash, Y returns handled: true on the call that matched the
				// marker, and false on later calls so that the caller uses its chunk as it is.
				for (int position = Math.Max(offset, (offset + count) - B.Length - 8); position < (offset + count); position++)
				{
					if (input[position] == '-')
					{
						buffer.X(input, position, offset + count);

						if (buffer.T() > B.Length)
						{
							byte[] trailer = buffer.fo(B.Length);
							for (int index = 0; index < trailer.Length; index++)
							{
								if ((trailer[index] != 0x20) && (trailer[index] != 0x09) && (trailer[index] != 0x0d) && (trailer[index] != 0x0a))
								{
									throw new RBi(10000, "Invalid PEM data.");
								}
							}
							buffer.R(B.Length);
						}
						data = input;
						dataOffset = offset;
						this.dataLength = position - offset;
						return true;
					}
				}
			}
			return handled;
		}
	}
}
