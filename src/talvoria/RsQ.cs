/*
 * Holds a definition's code, alias, note and minimum and maximum counts behind getters and
 * setters, with subclasses supplying rH() and rj(). K() restores the constructor defaults (both
 * counts 1, strings empty), Gu compares all five fields, and Gx copies them after the base copy.
 */
using System;
namespace talvoria
{
	internal abstract class RsQ : RBk
	{
		private string code = "";
		private string alias = "";
		private string note = "";
		private int minCount;
		private int maxCount;
		public abstract int rH();
		public abstract int rj();
		public RsQ()
		{
			this.minCount = 1;
			this.maxCount = 1;
		}
		public virtual void K()
		{
			this.minCount = 1;
			this.maxCount = 1;
			this.note = "";
			this.code = "";
			this.alias = "";
		}
		public int X()
		{
			return this.maxCount;
		}
		public void v(int value)
		{
			this.maxCount = value;
		}
		public int f()
		{
			return this.minCount;
		}
		public void M(int value)
		{
			this.minCount = value;
		}
		public string v()
		{
			return this.code;
		}
		public void U(string value)
		{
			this.code = value;
		}
		public string n()
		{
			return this.alias;
		}
		public void B(string value)
		{
			this.alias = value;
		}
		public string J()
		{
			return this.note;
		}
		public void L(string value)
		{
			this.note = value;
		}
		public bool L()
		{
			return this.f() <= 0;
		}
		public string q()
		{
			if (this.alias != null && this.alias.Length > 0)
			{
				return this.alias;
			}
			return this.code;
		}
		public virtual bool Gu(RsQ other)
		{
			return this.code.Equals(other.code) && this.alias.Equals(other.alias) && this.minCount == other.minCount && this.maxCount == other.maxCount && this.note.Equals(other.note);
		}
		public bool w()
		{
			return this.rH() == 2;
		}
		public virtual iNB rZ()
		{
			return null;
		}
		public virtual void Gx(RsQ source)
		{
			base.Gx(source);
			this.code = source.code;
			this.alias = source.alias;
			this.note = source.note;
			this.minCount = source.f();
			this.maxCount = source.X();
		}
	}
}
