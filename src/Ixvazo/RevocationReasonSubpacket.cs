namespace Ixvazo
{
	/// <summary>
	/// Subpacket 29: one code byte, then reason text that runs to the end of the body.
	/// </summary>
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
		/// Despite the name, this returns the reason code.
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
		/// Despite the name, this returns the reason text.
		/// </summary>
		public new string GetBodyLength()
		{
			EnsureParsed();
			return reasonText.H();
		}

		public void SetReasonText(string text)
		{
			if (!reasonText.rr(text))
			{
				reasonText.m(text);
				MarkNeedsEncode();
			}
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteOctets(output, reasonCode, 1);
			Packet.WriteString(output, reasonText.H());
		}

		protected internal override void ReadBody()
		{
			reasonCode = ReadOctets(1);
			reasonText.B();
			AppendOctets(reasonText, -1);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.r("\r\n\t\t\tCode: ");
			textBuffer.X(GetBody());
			textBuffer.r("\r\n\t\t\tReason: ");
			textBuffer.r(GetBodyLength());
			return textBuffer.H();
		}
	}
}
