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
			firstQualifier.SetContent(first);
			this.secondQualifier.SetContent(second);
			thirdQualifier.SetContent(third);
		}

		/// <summary>
		/// Clears in place, which affects clones because they share the buffers.
		/// </summary>
		public void ResetQualifiers()
		{
			firstQualifier.ClearContent();
			this.secondQualifier.ClearContent();
			thirdQualifier.ClearContent();
			fourthQualifier.ClearContent();
		}


		public string GetFirstQualifier()
		{
			return firstQualifier.ToText();
		}

		public string GetSecondQualifier()
		{
			return this.secondQualifier.ToText();
		}

		public string GetThirdQualifier()
		{
			return thirdQualifier.ToText();
		}

		public string GetFourthQualifier()
		{
			return fourthQualifier.ToText();
		}

		public void SetFirstQualifier(string value)
		{
			firstQualifier.SetContent(value);
		}

		public void SetSecondQualifier(string value)
		{
			this.secondQualifier.SetContent(value);
		}

		public void SetThirdQualifier(string value)
		{
			thirdQualifier.SetContent(value);
		}

		public void SetFourthQualifier(string value)
		{
			fourthQualifier.SetContent(value);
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
