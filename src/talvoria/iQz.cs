/*
 * Stores a small record of three texts in RBx holders plus a long and a bool, each read and
 * written through paired methods.
 */
using System;

namespace talvoria
{
	/// <summary>
	/// Record with three texts, a number and a flag. Clone gives the copy its own RBx holders,
	/// filled with the original's texts.
	/// </summary>
	internal sealed class iQz : ICloneable
	{
		private RBx firstText = new RBx();
		private RBx secondText = new RBx();
		private RBx thirdText = new RBx();
		private long number;
		private bool flag;

		/// <summary>
		/// The texts start in fresh RBx holders; number and flag start at 0 and false.
		/// </summary>
		public iQz()
		{
			flag = false;
			number = 0;
		}

		/// <summary>
		/// Arguments arrive in the order first text, second text, flag, number, third text, which
		/// differs from the field order.
		/// </summary>
		public iQz(String firstValue, String secondValue, bool flagValue, long numberValue, String thirdValue)
		{
			firstText.q(firstValue);
			secondText.q(secondValue);
			flag = flagValue;
			number = numberValue;
			thirdText.q(thirdValue);
		}

		#pragma warning disable
		public String K()
		{
			return firstText.f();
		}
		#pragma warning restore

		public void a(String value)
		{
			firstText.q(value);
		}

		#pragma warning disable
		public String B()
		{
			return secondText.f();
		}
		#pragma warning restore

		public void I(String value)
		{
			secondText.q(value);
		}

		public long v()
		{
			return number;
		}

		public void g(long value)
		{
			number = value;
		}

		public bool T()
		{
			return flag;
		}

		public void s(bool value)
		{
			flag = value;
		}

		#pragma warning disable
		public String L()
		{
			return thirdText.f();
		}
		#pragma warning restore

		public void X(String value)
		{
			thirdText.q(value);
		}

		#pragma warning disable
		#region ICloneable Members
		
		public object Clone()
		{
			// MemberwiseClone carries over number and flag; the text holders it copied by
			// reference are replaced next.
			iQz copy = (iQz)this.MemberwiseClone();
			copy.firstText = new RBx();
			copy.firstText.q(firstText.f());
			copy.secondText = new RBx();
			copy.secondText.q(secondText.f());
			copy.thirdText = new RBx();
			copy.thirdText.q(thirdText.f());
			return copy;
		}
    	#endregion
		#pragma warning restore
	}
}
