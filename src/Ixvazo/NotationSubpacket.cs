namespace Ixvazo
{
	/// <summary>
	/// Subpacket 20, laid out as 4 flag bytes, a 2-byte name length, a 2-byte value length, then
	/// the name and the value.
	/// </summary>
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
		/// Despite the name, this returns the 4-byte flags.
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
		/// Despite the name, this returns the notation name.
		/// </summary>
		public new string IsNeedingDecode()
		{
			base.EnsureParsed();
			return notationName.ToText();
		}

		public void SetName(string text)
		{
			if (!notationName.EqualTo(text))
			{
				notationName.SetContent(text);
				MarkNeedsEncode();
			}
		}

		public string GetValue()
		{
			base.EnsureParsed();
			return notationValue.ToText();
		}

		public void SetValue(string text)
		{
			if (!notationValue.EqualTo(text))
			{
				notationValue.SetContent(text);
				MarkNeedsEncode();
			}
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			TextBuffer nameBytes = new TextBuffer();
			TextBuffer valueBytes = new TextBuffer();
			// Both strings are encoded first so their byte lengths, not character counts, go into
			// the header.
			Packet.WriteString(nameBytes, notationName.ToText());
			Packet.WriteString(valueBytes, notationValue.ToText());
			Packet.WriteOctets(output, flags, 4);
			Packet.WriteOctets(output, nameBytes.ByteCount(), 2);
			Packet.WriteOctets(output, valueBytes.ByteCount(), 2);
			output.AddBytes(nameBytes.ToByteArray(), nameBytes.ByteCount());
			output.AddBytes(valueBytes.ToByteArray(), valueBytes.ByteCount());
		}

		protected internal override void ReadBody()
		{
			flags = ReadOctets(4);
			int nameLength = ReadOctets(2);
			int valueLength = ReadOctets(2);
			notationName.ClearContent();
			AppendOctets(notationName, nameLength);
			notationValue.ClearContent();
			AppendOctets(notationValue, valueLength);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\t\t\tFlags: ");
			textBuffer.AddInt(EnsureParsed());
			textBuffer.Add("\r\n\t\t\tName: ");
			textBuffer.Add(IsNeedingDecode());
			textBuffer.Add("\r\n\t\t\tValue: ");
			textBuffer.Add(GetValue());
			return textBuffer.ToText();
		}
	}
}
