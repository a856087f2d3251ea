using System;

namespace Ixvazo
{

    using ICloneable = System.ICloneable;

    /// <summary>
    /// Record of four text parts held in reusable buffers. A clone gets its own buffers, filled with
    /// its source's parts.
    /// </summary>
    internal class ExchangeIdentity : ICloneable
	{

		private TextBuffer firstPart = new TextBuffer();
		private TextBuffer secondPart = new TextBuffer();
		private TextBuffer thirdPart = new TextBuffer();
		private TextBuffer fourthPart = new TextBuffer();

		public ExchangeIdentity()
		{

		}

		public ExchangeIdentity(string first, string second, string third, string fourth)
		{

			firstPart.SetText(first);
			secondPart.SetText(second);
			thirdPart.SetText(third);
			fourthPart.SetText(fourth);
		}


		public string GetFirstPart()
		{
			return firstPart.GetText();
		}

		public void SetFirstPart(string value)
		{
			firstPart.SetText(value);
		}

		public string GetSecondPart()
		{
			return secondPart.GetText();
		}

		public void SetSecondPart(string value)
		{
			secondPart.SetText(value);
		}

		public string GetThirdPart()
		{
			return thirdPart.GetText();
		}

		public void SetThirdPart(string value)
		{
			thirdPart.SetText(value);
		}

		public string GetFourthPart()
		{
			return fourthPart.GetText();
		}

		public void SetFourthPart(string value)
		{
			fourthPart.SetText(value);
		}

		/// <summary>
		/// The copy has its own buffers, so setting a part on the clone leaves the original as it is.
		/// </summary>
		public object Clone()
		{
			ExchangeIdentity copy = (ExchangeIdentity)this.MemberwiseClone();
			copy.firstPart = new TextBuffer(firstPart.GetText());
			copy.secondPart = new TextBuffer(secondPart.GetText());
			copy.thirdPart = new TextBuffer(thirdPart.GetText());
			copy.fourthPart = new TextBuffer(fourthPart.GetText());
			return copy;
		}
	}

}
