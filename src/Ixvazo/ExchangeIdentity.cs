using System;

namespace Ixvazo
{

    using ICloneable = System.ICloneable;

    /// <summary>
    /// Record of four text parts held in reusable buffers. Clone is a memberwise copy, so a clone
    /// shares the same buffer objects with its source.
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
		/// The copy shares the buffers, so setting a part on the clone also changes the original.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}

}
