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
			this.keyPart.SetContent(b);
			this.valuePart.SetContent(c);
		}
		public string GetKeyPart()
		{
			return this.keyPart.ToText();
		}
		public void SetKeyPart(string b)
		{
			this.keyPart.SetContent(b);
		}
		public void SetKeyPartWithIndex(string b, int c)
		{
			this.keyPart.AppendFirstChars(b, c);
		}
		public void SetKeyPartPair(string b, string c)
		{
			this.keyPart.ReplaceAll(b, c);
		}
		public string GetValuePart()
		{
			return this.valuePart.ToText();
		}
		public void SetValuePart(string b)
		{
			this.valuePart.SetContent(b);
		}
		/// <summary>
		/// The buffer goes through B before X, so the result does not depend on what valuePart held
		/// before.
		/// </summary>
		public void SetValueIndex(int b)
		{
			this.valuePart.ClearContent();
			this.valuePart.AddInt(b);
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
			return SortKey.CompareParts(this.keyPart.ToText(), this.valuePart.ToText(), b.keyPart.ToText(), b.valuePart.ToText(), c);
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
