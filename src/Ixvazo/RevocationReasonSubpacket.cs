/*
 * Stores subpacket 29 as a one-byte reason code followed by reason text. Getters parse before
 * reading, and setters mark the packet for re-encoding only when the value changes.
 */
namespace Ixvazo
{
	internal sealed class RevocationReasonSubpacket : Packet
	{
		private int reasonCode;

		private TextBuffer reasonText = new TextBuffer();

		public RevocationReasonSubpacket()
			: base()
		{
			SetSubpacketTag(29, false);
			reasonCode = 0;
		}

		/// <summary>
		/// Returns the reason code after the parse.
		/// </summary>
		public new int GetBody()
		{
			EnsureParsed();
			return reasonCode;
		}

		public void SetReasonCode(int code)
		{
			if (reasonCode != code)
			{
				reasonCode = code;
				MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the reason text, not a length.
		/// </summary>
		public new string GetBodyLength()
		{
			EnsureParsed();
			return reasonText.GetText();
		}

		public void SetReasonText(string text)
		{
			if (!reasonText.Equal(text))
			{
				reasonText.SetText(text);
				MarkNeedsEncode();
			}
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteOctets(output, reasonCode, 1);
			Packet.WriteString(output, reasonText.GetText());
		}

		protected internal override void ReadBody()
		{
			reasonCode = ReadOctets(1);
			reasonText.Clear();
			// The text is read from what follows the code byte, in the same order WriteBody writes
			// it.
			AppendOctets(reasonText, -1);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\t\t\tCode: ");
			textBuffer.Append(GetBody());
			textBuffer.Add("\r\n\t\t\tReason: ");
			textBuffer.Add(GetBodyLength());
			return textBuffer.GetText();
		}
	}
}
