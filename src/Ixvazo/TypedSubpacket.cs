/*
 * Base for subpackets whose body is one value of a fixed kind, chosen when the tag is set. Every
 * getter and setter first checks that kind and throws error 111 on a mismatch. Setters encode into
 * a fresh buffer, store it with SetBody, then call MarkClean, and ToString picks its rendering
 * from the same kind.
 */
using System;

namespace Ixvazo
{
	internal class TypedSubpacket : Packet
	{
		protected internal const int NoneType = 0;

		protected internal const int StringType = 1;

		protected internal const int TimeType = 2;

		protected internal const int KeyIdType = 3;

		protected internal const int BytesType = 4;

		protected internal const int BoolType = 5;

		protected internal const int SecondsType = 6;

		private int valueType;

		/// <summary>
		/// Number of tabs written before the value line in ToString.
		/// </summary>
		protected internal int indentLevel;

		private TextBuffer buffer = new TextBuffer();

		public TypedSubpacket()
			: base()
		{
			valueType = 0;
			indentLevel = 1;
		}

		public void SetSubpacketType(int tag, int type)
		{
			SetTag(tag);
			valueType = type;
		}

		public void SetSubpacketTypeAndFlag(int tag, int type, bool critical)
		{
			SetSubpacketTag(tag, critical);
			valueType = type;
		}

		/// <summary>
		/// String accessor: decodes the whole body as text.
		/// </summary>
		public new string IsNeedingDecode()
		{
			CheckValueType(1);
			buffer.Clear();
			PgpCryptoHelper.AppendEncodedBytes(buffer, GetBody(), 0, GetBodyLength());
			return buffer.GetText();
		}

		public void SetString(string value)
		{
			TextBuffer encoded = new TextBuffer();
			CheckValueType(1);
			PgpCryptoHelper.AppendStringBytes(encoded, value);
			SetBody(encoded.GetBytes(), encoded.GetLength());
			MarkClean();
		}

		/// <summary>
		/// Time accessor: rewinds and reads a timestamp, or returns the current time when the body
		/// is empty.
		/// </summary>
		public new long EnsureParsed()
		{
			CheckValueType(2);
			ResetPosition();
			if (HasMoreData())
			{
				return ReadTimestamp();
			}
			return PgpCryptoHelper.GetCurrentTimestamp();
		}

		public void SetTime(long time)
		{
			TextBuffer encoded = new TextBuffer();
			CheckValueType(2);
			Packet.WriteTimestamp(encoded, time);
			SetBody(encoded.GetBytes(), encoded.GetLength());
			MarkClean();
		}

		public uint GetTimeSeconds()
		{
			CheckValueType(6);
			// Rewinding makes repeated reads start at the body's first byte.
			ResetPosition();
			return (uint)ReadOctets(4);
		}

		public void SetTimeSeconds(uint seconds)
		{
			TextBuffer encoded = new TextBuffer();
			CheckValueType(6);
			Packet.WriteOctets(encoded, (int)seconds, 4);
			SetBody(encoded.GetBytes(), encoded.GetLength());
			MarkClean();
		}

		public byte[] GetKeyId()
		{
			CheckValueType(3);
			return GetBody();
		}

		public void SetKeyId(byte[] keyId, int length)
		{
			CheckValueType(3);
			SetBody(keyId, length);
			MarkClean();
		}

		public byte[] GetBytes()
		{
			CheckValueType(4);
			return GetBody();
		}

		public new int IsSubpacket()
		{
			CheckValueType(4);
			return GetBodyLength();
		}

		public void SetBytes(byte[] value, int length)
		{
			CheckValueType(4);
			SetBody(value, length);
			MarkClean();
		}

		public bool GetBool()
		{
			CheckValueType(5);
			// An empty body reads as false; otherwise any nonzero first byte reads as true.
			if (GetBodyLength() >= 1)
			{
				return GetBody()[0] > 0;
			}
			return false;
		}

		public void SetBool(bool value)
		{
			TextBuffer encoded = new TextBuffer();
			// The value is encoded before the type check, but the body is replaced only if the
			// check passes.
			encoded.Append(value ? ((byte)1) : ((byte)0));
			CheckValueType(5);
			SetBody(encoded.GetBytes(), 1);
			MarkClean();
		}

		private void CheckValueType(int expected)
		{
			if (expected != valueType)
			{
				throw new PgpException(111, "The value type is not match.");
			}
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n");
			int tabs = indentLevel;
			while (tabs-- > 0)
			{
				textBuffer.Append('\t');
			}
			// Case 0, or any kind outside 1 to 6, falls through to the default text.
			switch (valueType)
			{
				case 1:
					textBuffer.Add("String: ");
					textBuffer.Add(IsNeedingDecode());
					break;
				case 2:
					textBuffer.Add("Time: ");
					PgpCryptoHelper.AppendFormattedDateTime(EnsureParsed(), "dd-MMM-yyyy HH:mm:ss", textBuffer);
					break;
				case 6:
					textBuffer.Add("Time(seconds): ");
					textBuffer.AppendNumber(GetTimeSeconds());
					break;
				case 3:
					textBuffer.Add("KeyId: ");
					PgpCryptoHelper.AppendHexEncoded(GetKeyId(), 8, textBuffer);
					break;
				case 4:
					textBuffer.Add("Bytes: ");
					PgpCryptoHelper.AppendHexEncoded(GetBytes(), IsSubpacket(), textBuffer);
					break;
				case 5:
					textBuffer.Add("Bool: ");
					textBuffer.Add(GetBool() ? "True" : "False");
					break;
				default:
					textBuffer.Add("Unknown value type!!!");
					break;
			}
			return textBuffer.GetText();
		}
	}
}
