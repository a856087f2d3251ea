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

			firstPart.m(first);
			secondPart.m(second);
			thirdPart.m(third);
			fourthPart.m(fourth);
		}


		public string GetFirstPart()
		{
			return firstPart.H();
		}

		public void SetFirstPart(string value)
		{
			firstPart.m(value);
		}

		public string GetSecondPart()
		{
			return secondPart.H();
		}

		public void SetSecondPart(string value)
		{
			secondPart.m(value);
		}

		public string GetThirdPart()
		{
			return thirdPart.H();
		}

		public void SetThirdPart(string value)
		{
			thirdPart.m(value);
		}

		public string GetFourthPart()
		{
			return fourthPart.H();
		}

		public void SetFourthPart(string value)
		{
			fourthPart.m(value);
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
