/*
 * Keeps notation subpacket 20 as decoded flags, name and value. Getters run the base parse first,
 * and setters mark the packet for re-encoding only when the new value differs from the stored one.
 * WriteBody and ReadBody share one layout: four flag bytes, a two-byte name length, a two-byte
 * value length, then the name bytes and the value bytes.
 */
namespace Ixvazo
{
	internal sealed class NotationSubpacket : Packet
	{
		private int flags;

		private TextBuffer notationName = new TextBuffer();

		private TextBuffer notationValue = new TextBuffer();

		public NotationSubpacket()
			: base()
		{
			SetSubpacketTag(20, false);
			flags = 0;
		}

		/// <summary>
		/// Runs the base parse and returns the flags field.
		/// </summary>
		public new int EnsureParsed()
		{
			base.EnsureParsed();
			return flags;
		}

		public void SetFlags(int value)
		{
			if (flags != value)
			{
				flags = value;
				MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the notation name, not a flag, after the base parse.
		/// </summary>
		public new string IsNeedingDecode()
		{
			base.EnsureParsed();
			return notationName.GetText();
		}

		public void SetName(string text)
		{
			if (!notationName.Equal(text))
			{
				notationName.SetText(text);
				MarkNeedsEncode();
			}
		}

		public string GetValue()
		{
			base.EnsureParsed();
			return notationValue.GetText();
		}

		public void SetValue(string text)
		{
			if (!notationValue.Equal(text))
			{
				notationValue.SetText(text);
				MarkNeedsEncode();
			}
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			// Both lengths must come before both strings, so each string is first encoded into a
			// scratch buffer whose length is then known.
			TextBuffer nameBytes = new TextBuffer();
			TextBuffer valueBytes = new TextBuffer();
			Packet.WriteString(nameBytes, notationName.GetText());
			Packet.WriteString(valueBytes, notationValue.GetText());
			Packet.WriteOctets(output, flags, 4);
			// The lengths count the bytes WriteString produced, not the characters of the strings.
			Packet.WriteOctets(output, nameBytes.GetLength(), 2);
			Packet.WriteOctets(output, valueBytes.GetLength(), 2);
			output.Append(nameBytes.GetBytes(), nameBytes.GetLength());
			output.Append(valueBytes.GetBytes(), valueBytes.GetLength());
		}

		protected internal override void ReadBody()
		{
			flags = ReadOctets(4);
			// Both lengths are read before either string, in the order WriteBody writes them.
			int nameLength = ReadOctets(2);
			int valueLength = ReadOctets(2);
			notationName.Clear();
			AppendOctets(notationName, nameLength);
			notationValue.Clear();
			AppendOctets(notationValue, valueLength);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\t\t\tFlags: ");
			textBuffer.Append(EnsureParsed());
			textBuffer.Add("\r\n\t\t\tName: ");
			textBuffer.Add(IsNeedingDecode());
			textBuffer.Add("\r\n\t\t\tValue: ");
			textBuffer.Add(GetValue());
			return textBuffer.GetText();
		}
	}
}
