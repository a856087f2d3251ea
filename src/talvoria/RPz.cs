/*
 * An incremental quoted-printable decoder. T puts the bytes left over in U from the previous call
 * in front of the new data, decodes '=' escapes and soft line breaks, and copies other bytes
 * through. An escape cut off by the end of the data is kept in U for the next call.
 */
namespace talvoria
{
	internal sealed class RPz
	{
		/// <summary>
		/// Holds the undecoded tail of the previous call; starts empty.
		/// </summary>
		internal byte[] U = new byte[0];

		public byte[] T(byte[] data, int offset, int count)
		{
			byte[] decoded = new byte[1];
			byte[] combined = new byte[U.Length + count];
			RBH.Y(U, 0, combined, 0, U.Length);
			RBH.Y(data, offset, combined, U.Length, count);
			RBV output = new RBV();
			int current = 0;
			int index = 0;
			byte[] hex = new byte[2];
			while (index < combined.Length)
			{
				int next = index;
				current = combined[next++];
				if (current == 61)
				{
					// A break here leaves index at this '=', so the unfinished escape is saved in
					// U.
					if (next >= combined.Length)
					{
						break;
					}
					int first = combined[next++];
					// A doubled '=' followed by CRLF takes the byte after CRLF as the first hex
					// digit. A doubled '=' followed by anything else throws.
					if (first == 61)
					{
						if (next + 2 >= combined.Length)
						{
							break;
						}
						if (combined[next++] == 13 && combined[next++] == 10)
						{
							first = combined[next++];
						}
						else
						{
							throw new RBi(1, "Protocol error.");
						}
					}
					hex[0] = (byte)first;
					if (next >= combined.Length)
					{
						break;
					}
					hex[1] = combined[next++];
					// '=' followed by CRLF is a soft line break and produces no output.
					if (hex[0] == 13 && hex[1] == 10)
					{
						index = next;
						continue;
					}
					if (((hex[0] < 48 || hex[0] > 57) && (hex[0] < 65 || hex[0] > 70) && (hex[0] < 97 || hex[0] > 102)) || ((hex[1] < 48 || hex[1] > 57) && (hex[1] < 65 || hex[1] > 70) && (hex[1] < 97 || hex[1] > 102)))
					{
						throw new RBi(1, "Protocol error.");
					}
					// Hex digits of either case are accepted; for example, "=3D" gives (3 << 4) |
					// 13 = 61.
					int value = (byte)(((hex[0] - ((hex[0] > 96) ? 87 : ((hex[0] > 64) ? 55 : 48))) << 4) & 0xF0);
					value |= (byte)(hex[1] - ((hex[1] > 96) ? 87 : ((hex[1] > 64) ? 55 : 48)) & 0xF);
					decoded[0] = (byte)(value & 0xFF);
					output.X(decoded, 0, 1);
				}
				else
				{
					output.w(current);
				}
				index = next;
			}
			U = RHz.D(combined, index, combined.Length - index);
			return output.h();
		}
	}
}
