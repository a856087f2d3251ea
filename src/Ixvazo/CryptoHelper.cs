namespace Ixvazo
{
	using System;

	/// <summary>
	/// SSH packet helpers: new outgoing packets, hex text for packets, reading and appending typed
	/// payload fields, and the key lengths that the negotiated algorithms need.
	/// Field type codes: "b" byte, "f" boolean, "i" uint32, "l" uint64, "s" string (UTF-8 text),
	/// "sb" string given and returned as hex, "m" mpint given and returned as hex.
	/// </summary>
	internal static class CryptoHelper
	{
		/// <summary>
		/// An outgoing packet: 4 bytes for the packet length and 1 for the padding length, both
		/// filled in when the packet is written, then the message type.
		/// </summary>
		public static ByteBuffer4 CreatePacket(byte messageType)
		{
			ByteBuffer4 packet = new ByteBuffer4();
			packet.AppendInt32(0);
			packet.AppendByte(0);
			packet.AppendByte(messageType);
			return packet;
		}

		/// <summary>Packet bytes as hex text.</summary>
		public static string PacketToHex(byte[] packet)
		{
			return Convert.ToHexString(packet ?? new byte[0]);
		}

		/// <summary>Hex text (whitespace allowed) back to packet bytes.</summary>
		public static byte[] HexToPacket(string text)
		{
			string hex = System.Text.RegularExpressions.Regex.Replace(text ?? "", "\\s", "");
			try
			{
				return Convert.FromHexString(hex);
			}
			catch (FormatException)
			{
				throw new PgpException(1003, "Invalid hex encoded packet.");
			}
		}

		/// <summary>
		/// Reads the payload field by field, as listed by the comma separated type codes in
		/// fields, and returns the last field read as text.
		/// </summary>
		public static string ReadFieldText(byte[] payload, string fields)
		{
			object value = ReadField(payload, fields);
			return value is byte[] bytes ? Convert.ToHexString(bytes) : value.ToString();
		}

		/// <summary>As D, but returns the raw bytes of the last field read.</summary>
		public static byte[] ReadFieldBytes(byte[] payload, string fields)
		{
			object value = ReadField(payload, fields);
			if (value is byte[] bytes) return bytes;
			return System.Text.Encoding.UTF8.GetBytes(value.ToString());
		}

		/// <summary>Returns a copy of the payload with one field of the given type appended.</summary>
		public static byte[] AppendField(byte[] payload, string fieldType, string value)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			if (payload != null) buffer.AppendBytes(payload);
			switch ((fieldType ?? "").Trim().ToLowerInvariant())
			{
				case "b": buffer.AppendByte(byte.Parse(value)); break;
				case "f": buffer.AppendBool(bool.Parse(value)); break;
				case "i": buffer.AppendInt32Wide(uint.Parse(value)); break;
				case "l": buffer.AppendInt64(long.Parse(value)); break;
				case "s": buffer.AppendPrefixed(System.Text.Encoding.UTF8.GetBytes(value ?? "")); break;
				case "sb": buffer.AppendPrefixed(HexToPacket(value)); break;
				case "m":
				{
					byte[] magnitude = HexToPacket(value);
					int start = 0;
					while (start < magnitude.Length && magnitude[start] == 0) start++;
					int length = magnitude.Length - start;
					bool pad = length > 0 && (magnitude[start] & 0x80) != 0;
					byte[] mpint = new byte[length + (pad ? 1 : 0)];
					Array.Copy(magnitude, start, mpint, pad ? 1 : 0, length);
					buffer.AppendPrefixed(mpint);
					break;
				}
				default: throw new PgpException(1003, "Unknown SSH field type: " + fieldType);
			}
			return buffer.ToArray();
		}

		private static object ReadField(byte[] payload, string fields)
		{
			ByteBuffer4 reader = new ByteBuffer4(payload ?? new byte[0]);
			object value = "";
			try
			{
				foreach (string code in (fields ?? "").Split(','))
				{
					switch (code.Trim().ToLowerInvariant())
					{
						case "b": value = reader.ReadByte().ToString(); break;
						case "f": value = reader.ReadBool().ToString(); break;
						case "i": value = ((uint)reader.ReadInt32()).ToString(); break;
						case "l": value = reader.ReadInt64().ToString(); break;
						case "s": value = System.Text.Encoding.UTF8.GetString(reader.ReadLengthPrefixed()); break;
						case "sb":
						case "m": value = reader.ReadLengthPrefixed(); break;
						default: throw new PgpException(1003, "Unknown SSH field type: " + code);
					}
				}
			}
			catch (IndexOutOfRangeException)
			{
				throw new PgpException(1003, "The payload ends before the requested field.");
			}
			return value;
		}

		/// <summary>Bytes of cipher key needed for the SSH encryption algorithm.</summary>
		public static int GetCipherKeyLength(string cipher)
		{
			if (cipher.StartsWith("chacha20-poly1305", StringComparison.Ordinal)) return 64;
			if (cipher.StartsWith("aes256", StringComparison.Ordinal) || cipher.Equals("arcfour256")) return 32;
			if (cipher.StartsWith("aes192", StringComparison.Ordinal) || cipher.StartsWith("3des", StringComparison.Ordinal)) return 24;
			if (cipher.Equals("none")) return 0;
			return 16;
		}

		/// <summary>Bytes of IV needed for the SSH encryption algorithm.</summary>
		public static int GetCipherIvLength(string cipher)
		{
			if (cipher.StartsWith("chacha20-poly1305", StringComparison.Ordinal) || cipher.Equals("none")) return 0;
			if (cipher.EndsWith("-gcm@openssh.com", StringComparison.Ordinal)) return 12;
			if (cipher.StartsWith("aes", StringComparison.Ordinal)) return 16;
			return 8;
		}

		/// <summary>
		/// Bytes of MAC key for the SSH MAC algorithm; with bugCompatible, 16 as older servers use.
		/// </summary>
		public static int GetMacKeyLength(string mac, bool bugCompatible)
		{
			if (mac.Equals("none")) return 0;
			if (bugCompatible) return 16;
			if (mac.StartsWith("hmac-sha2-512", StringComparison.Ordinal)) return 64;
			if (mac.StartsWith("hmac-sha2-256", StringComparison.Ordinal)) return 32;
			if (mac.StartsWith("hmac-md5", StringComparison.Ordinal)) return 16;
			return 20;
		}
	}
}
