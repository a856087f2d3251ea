/*
 * Holds four qualifier texts in reusable buffers; the three-argument constructor fills only the
 * first three, leaving the fourth as its new buffer left it.
 */
using System;

namespace Ixvazo
{

	using ICloneable = System.ICloneable;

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
			firstQualifier.SetText(first);
			this.secondQualifier.SetText(second);
			thirdQualifier.SetText(third);
		}

		/// <summary>
		/// Clears in place; TransferSession2 resets its cached set this way without replacing the
		/// object.
		/// </summary>
		public void ResetQualifiers()
		{
			firstQualifier.Clear();
			this.secondQualifier.Clear();
			thirdQualifier.Clear();
			fourthQualifier.Clear();
		}


		public string GetFirstQualifier()
		{
			return firstQualifier.GetText();
		}

		public string GetSecondQualifier()
		{
			return this.secondQualifier.GetText();
		}

		public string GetThirdQualifier()
		{
			return thirdQualifier.GetText();
		}

		public string GetFourthQualifier()
		{
			return fourthQualifier.GetText();
		}

		public void SetFirstQualifier(string value)
		{
			firstQualifier.SetText(value);
		}

		public void SetSecondQualifier(string value)
		{
			this.secondQualifier.SetText(value);
		}

		public void SetThirdQualifier(string value)
		{
			thirdQualifier.SetText(value);
		}

		public void SetFourthQualifier(string value)
		{
			fourthQualifier.SetText(value);
		}

		/// <summary>
		/// MemberwiseClone copies references, so the clone holds the very same four buffer objects
		/// as the original rather than copies of them.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}

}
