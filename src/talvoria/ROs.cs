/*
 * A read-only stream that quoted-printable encodes the bytes of source on demand. Encode builds
 * each encoded line in line and moves finished lines, with soft breaks, into output. It stops once
 * more than 16284 bytes are waiting. The read methods drain output and call Encode again only when
 * it is empty. A byte read just as the limit is passed is kept in pending for the next Encode.
 */
namespace talvoria
{
	internal sealed class ROs : RCD
	{
		private const int BufferSize = 16384;

		/// <summary>
		/// Encode stops once available exceeds this. The 100 bytes left below BufferSize hold one
		/// more flushed line with its soft break and CRLF.
		/// </summary>
		private const int FlushThreshold = 16284;

		private int readPosition;

		private int available;

		private int lineLength;

		private RCD source;

		private byte[] output = new byte[16384];

		/// <summary>
		/// -1 means no byte is held back.
		/// </summary>
		private int pending = -1;

		/// <summary>
		/// Flushed as soon as it exceeds 76 bytes, and one input byte adds at most 3, so it never
		/// passes 79.
		/// </summary>
		private byte[] line = new byte[128];

		private static byte[] HexDigits = new byte[16]
		{
			48, 49, 50, 51, 52, 53, 54, 55, 56, 57,
			65, 66, 67, 68, 69, 70
		};

		public ROs(RCD source)
		{
			this.source = source;
		}

		/// <summary>
		/// Returns -1, not 0, once Encode produces nothing more.
		/// </summary>
		public override int EF(byte[] target, int offset, int count)
		{
			if (available == 0)
			{
				readPosition = 0;
				Encode();
				if (available == 0)
				{
					return -1;
				}
			}
			int num = ((available > count) ? count : available);
			RBH.Y(output, readPosition, target, offset, num);
			readPosition += num;
			available -= num;
			return num;
		}

		public override int kP(byte[] target)
		{
			return EF(target, 0, target.Length);
		}

		public override int tm()
		{
			if (available == 0)
			{
				readPosition = 0;
				Encode();
				if (available == 0)
				{
					return -1;
				}
			}
			available--;
			return output[readPosition++] & 0xFF;
		}

		public override void tG()
		{
			source.tG();
		}

		private void FlushLine()
		{
			// For lines over 76 bytes, the cut falls at the first '=' between index 73 and
			// lineLength-3, so an escape is not split; otherwise it falls at 75. For example, 78
			// plain bytes leave as 75 bytes, '=' and CRLF, with 3 bytes kept in line.
			int num = 75;
			if (lineLength > 76)
			{
				for (int i = 73; i < lineLength - 2; i++)
				{
					if (line[i] == 61)
					{
						num = i;
						break;
					}
				}
				RBH.Y(line, 0, output, available, num);
				available += num;
				lineLength -= num;
				output[available++] = 61;
				RBH.Y(line, num, line, 0, lineLength);
			}
			else if (lineLength > 0)
			{
				RBH.Y(line, 0, output, available, lineLength);
				available += lineLength;
				lineLength = 0;
				// A trailing space or tab is escaped; for example, a final space becomes "=20".
				byte b = output[available - 1];
				if (b == 32 || b == 9)
				{
					output[available - 1] = 61;
					output[available++] = HexDigits[(b >> 4) & 0xF];
					output[available++] = HexDigits[b & 0xF];
				}
			}
			output[available++] = 13;
			output[available++] = 10;
		}

		private void Encode()
		{
			int num = -1;
			int num2 = -1;
			num = ((pending != -1) ? pending : source.tm());
			pending = -1;
			while (num != -1)
			{
				// Only CR directly followed by LF ends a line. The byte read after a lone CR is
				// kept in num2 and handled next.
				if (num == 13 && (num2 = source.tm()) == 10)
				{
					FlushLine();
					num2 = -1;
					num = source.tm();
					if (available > 16284)
					{
						pending = num;
						break;
					}
					continue;
				}
				// Tab and printable ASCII other than '=' pass through. Every other byte becomes
				// '=' and two uppercase hex digits; for example, a lone CR gives "=0D".
				if ((num >= 32 && num <= 60) || (num >= 62 && num <= 126) || num == 9)
				{
					line[lineLength++] = (byte)num;
				}
				else
				{
					line[lineLength++] = 61;
					line[lineLength++] = HexDigits[(num >> 4) & 0xF];
					line[lineLength++] = HexDigits[num & 0xF];
				}
				if (lineLength > 76)
				{
					FlushLine();
				}
				num = ((num2 == -1) ? source.tm() : num2);
				num2 = -1;
				if (available > 16284)
				{
					pending = num;
					break;
				}
			}
			// At the end of source, the last partial line is emitted without a CRLF.
			if (pending == -1 && lineLength > 0)
			{
				RBH.Y(line, 0, output, available, lineLength);
				available += lineLength;
				lineLength = 0;
			}
		}
	}
}
