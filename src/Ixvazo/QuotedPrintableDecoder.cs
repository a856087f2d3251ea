/*
 * Decodes quoted-printable bytes in pieces. Each call decodes the bytes left from the previous
 * call plus the new data, and keeps an incomplete escape at the end for the next call.
 */
namespace Ixvazo
{
	internal sealed class QuotedPrintableDecoder
	{
		internal byte[] decoded = new byte[0];
		public QuotedPrintableDecoder()
		{
		}

		public byte[] Decode(byte[] data, int offset, int count)
		{
			byte[] single = new byte[1];
			byte[] input = new byte[decoded.Length + count];
			SystemUtils.CopyElements(decoded, 0, input, 0, decoded.Length);
			SystemUtils.CopyElements(data, offset, input, decoded.Length, count);
			ByteBuffer2 output = new ByteBuffer2();
			int current;
			int position = 0;
			byte[] pair = new byte[2];
			while (position < input.Length) {
				int index = position;
				current = input[index++];
				// After "=", a CRLF is a soft line break and is dropped. Two hex digits give one
				// byte, so "=3D" yields 3<<4 | 13 = 0x3D. Anything else throws.
				if (current == 61) {
					if (index >= input.Length) {
						break;
					}
					int next = input[index++];
					// An "=" straight after "=" must be followed by CRLF, and the escape's two hex
					// digits are read after that break.
					if (next == 61) {
						if (index + 2 >= input.Length) {
							break;
						}
						if (input[index++] != 13 || input[index++] != 10) {
							throw new PgpException(1, "Protocol error.");
						}
						next = input[index++];
					}
					pair[0] = (byte)next;
					if (index >= input.Length) {
						break;
					}
					pair[1] = input[index++];
					if (pair[0] == 13 && pair[1] == 10) // \r\n
					{
						position = index;
						continue;
					} else if (((pair[0] >= 48 && pair[0] <= 57) || (pair[0] >= 65 && pair[0] <= 70) || (pair[0] >= 97 && pair[0] <= 102)) && ((pair[1] >= 48 && pair[1] <= 57) || (pair[1] >= 65 && pair[1] <= 70) || (pair[1] >= 97 && pair[1] <= 102))) // 0-9 || A-F || a-f
					{
						int value = (byte)(( (byte)(pair[0] - ((pair[0] > 96) ? 87 : ((pair[0] > 64) ? 55 : 48)) << 4) ) & 0xf0);
						value |= (byte)(( (byte)(pair[1] - ((pair[1] > 96) ? 87 : ((pair[1] > 64) ? 55 : 48))) ) & 0x0f);
						single[0] = (byte)(( (byte)value ) & 0xff);
						output.Write(single, 0, 1);
					} else {
						throw new PgpException(1, "Protocol error.");
					}
				} else {
					output.Write(current);
				}

				position = index;
			}
			// Bytes from position on, such as a trailing "=4", are kept in decoded and put in
			// front of the next call's input.
			decoded = StringHelper.CopyRange(input, position, input.Length - position);
			return output.ToArray();
		}
	}

}
