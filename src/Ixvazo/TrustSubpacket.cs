/*
 * Holds subpacket 5 as two one-byte fields, level then amount, in that order for both WriteBody
 * and ReadBody.
 */
namespace Ixvazo
{
	internal sealed class TrustSubpacket : Packet
	{
		private int level;

		private int amount;

		public TrustSubpacket()
			: base()
		{
			SetSubpacketTag(5, false);
			level = 0;
			amount = 0;
		}

		public int GetLevel()
		{
			EnsureParsed();
			return level;
		}

		public void SetLevel(int value)
		{
			if (level != value)
			{
				level = value;
				MarkNeedsEncode();
			}
		}

		public int GetAmount()
		{
			EnsureParsed();
			return amount;
		}

		/// <summary>
		/// Sets the amount, marking for re-encoding only on change. It hides the base member of the
		/// same name.
		/// </summary>
		public new void EnsureAvailable(int value)
		{
			if (amount != value)
			{
				amount = value;
				MarkNeedsEncode();
			}
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteOctets(output, level, 1);
			Packet.WriteOctets(output, amount, 1);
		}

		protected internal override void ReadBody()
		{
			level = ReadOctets(1);
			amount = ReadOctets(1);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\t\t\tLevel: ");
			textBuffer.Append(GetLevel());
			textBuffer.Add("\r\n\t\t\tAmount: ");
			textBuffer.Append(GetAmount());
			return textBuffer.GetText();
		}
	}
}
