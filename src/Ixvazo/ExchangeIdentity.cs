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

			firstPart.SetContent(first);
			secondPart.SetContent(second);
			thirdPart.SetContent(third);
			fourthPart.SetContent(fourth);
		}


		public string GetFirstPart()
		{
			return firstPart.ToText();
		}

		public void SetFirstPart(string value)
		{
			firstPart.SetContent(value);
		}

		public string GetSecondPart()
		{
			return secondPart.ToText();
		}

		public void SetSecondPart(string value)
		{
			secondPart.SetContent(value);
		}

		public string GetThirdPart()
		{
			return thirdPart.ToText();
		}

		public void SetThirdPart(string value)
		{
			thirdPart.SetContent(value);
		}

		public string GetFourthPart()
		{
			return fourthPart.ToText();
		}

		public void SetFourthPart(string value)
		{
			fourthPart.SetContent(value);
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
