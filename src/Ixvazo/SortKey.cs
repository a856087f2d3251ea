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
			this.keyPart.m(b);
			this.valuePart.m(c);
		}
		public string GetKeyPart()
		{
			return this.keyPart.H();
		}
		public void SetKeyPart(string b)
		{
			this.keyPart.m(b);
		}
		public void SetKeyPartWithIndex(string b, int c)
		{
			this.keyPart.w(b, c);
		}
		public void SetKeyPartPair(string b, string c)
		{
			this.keyPart.xQ(b, c);
		}
		public string GetValuePart()
		{
			return this.valuePart.H();
		}
		public void SetValuePart(string b)
		{
			this.valuePart.m(b);
		}
		/// <summary>
		/// The buffer goes through B before X, so the result does not depend on what valuePart held
		/// before.
		/// </summary>
		public void SetValueIndex(int b)
		{
			this.valuePart.B();
			this.valuePart.X(b);
		}
		public void SetValueNumber(long b)
		{
			this.valuePart.D(b);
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
			this.valuePart.r(b);
		}
		internal int CompareKeys(SortKey b, bool c)
		{
			return SortKey.CompareParts(this.keyPart.H(), this.valuePart.H(), b.keyPart.H(), b.valuePart.H(), c);
		}
		/// <summary>
		/// The flag picks xT or xV, and the same choice is used for both parts. The values are
		/// compared only when the keys compare equal, so any nonzero key result decides the order.
		/// </summary>
		internal static int CompareParts(string b, string c, string d, string e, bool f)
		{
			int i = f ? TextBuffer.xT(b, d) : TextBuffer.xV(b, d);
			if (i == 0)
			{
				if (!f)
				{
					return TextBuffer.xV(c, e);
				}
				return TextBuffer.xT(c, e);
			}
			return i;
		}
	}
}
