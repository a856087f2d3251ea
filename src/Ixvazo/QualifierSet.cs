using System;

namespace Ixvazo
{

	using ICloneable = System.ICloneable;

	/// <summary>
	/// Set of four text qualifiers. The three-argument constructor leaves the fourth empty.
	/// </summary>
	internal sealed class QualifierSet : ICloneable
	{

		private TextBuffer firstQualifier = new TextBuffer();
		private TextBuffer secondQualifier = new TextBuffer();
		private TextBuffer thirdQualifier = new TextBuffer();
		private TextBuffer fourthQualifier = new TextBuffer();

		public QualifierSet()
		{

		}

		public QualifierSet(string first, string second, string third)
		{
			firstQualifier.m(first);
			this.secondQualifier.m(second);
			thirdQualifier.m(third);
		}

		/// <summary>
		/// Clears in place, which affects clones because they share the buffers.
		/// </summary>
		public void ResetQualifiers()
		{
			firstQualifier.B();
			this.secondQualifier.B();
			thirdQualifier.B();
			fourthQualifier.B();
		}


		public string GetFirstQualifier()
		{
			return firstQualifier.H();
		}

		public string GetSecondQualifier()
		{
			return this.secondQualifier.H();
		}

		public string GetThirdQualifier()
		{
			return thirdQualifier.H();
		}

		public string GetFourthQualifier()
		{
			return fourthQualifier.H();
		}

		public void SetFirstQualifier(string value)
		{
			firstQualifier.m(value);
		}

		public void SetSecondQualifier(string value)
		{
			this.secondQualifier.m(value);
		}

		public void SetThirdQualifier(string value)
		{
			thirdQualifier.m(value);
		}

		public void SetFourthQualifier(string value)
		{
			fourthQualifier.m(value);
		}

		/// <summary>
		/// Memberwise copy: the four buffers are shared.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}

}
