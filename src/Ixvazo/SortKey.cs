using System;
namespace Ixvazo
{
	/// <summary>
	/// A key/value pair that sorts by key first and then by value.
	/// </summary>
	internal sealed class SortKey : ICloneable
	{
		private TextBuffer keyPart = new TextBuffer();
		private TextBuffer valuePart = new TextBuffer();
		public SortKey()
		{
		}
		public SortKey(string b, string c)
		{
			this.keyPart.SetText(b);
			this.valuePart.SetText(c);
		}
		public string GetKeyPart()
		{
			return this.keyPart.GetText();
		}
		public void SetKeyPart(string b)
		{
			this.keyPart.SetText(b);
		}
		public void SetKeyPartWithIndex(string b, int c)
		{
			this.keyPart.AppendFirstChars(b, c);
		}
		public void SetKeyPartPair(string b, string c)
		{
			this.keyPart.Replace(b, c);
		}
		public string GetValuePart()
		{
			return this.valuePart.GetText();
		}
		public void SetValuePart(string b)
		{
			this.valuePart.SetText(b);
		}
		/// <summary>
		/// The buffer goes through B before X, so the result does not depend on what valuePart held
		/// before.
		/// </summary>
		public void SetValueIndex(int b)
		{
			this.valuePart.Clear();
			this.valuePart.Append(b);
		}
		public void SetValueNumber(long b)
		{
			this.valuePart.SetNumber(b);
		}
		/// <summary>
		/// This is a shallow copy, so the clone shares keyPart and valuePart with the original.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
		internal void SetValueRaw(string b)
		{
			this.valuePart.Add(b);
		}
		internal int CompareKeys(SortKey b, bool c)
		{
			return SortKey.CompareParts(this.keyPart.GetText(), this.valuePart.GetText(), b.keyPart.GetText(), b.valuePart.GetText(), c);
		}
		/// <summary>
		/// The flag picks CompareIgnoreCase or Compare, and the same choice is used for both parts.
		/// The values are compared only when the keys compare equal, so any nonzero key result
		/// decides the order.
		/// </summary>
		internal static int CompareParts(string b, string c, string d, string e, bool f)
		{
			int i = f ? TextBuffer.CompareIgnoreCase(b, d) : TextBuffer.Compare(b, d);
			if (i == 0)
			{
				if (!f)
				{
					return TextBuffer.Compare(c, e);
				}
				return TextBuffer.CompareIgnoreCase(c, e);
			}
			return i;
		}
	}
}
