/*
 * Holds five texts in RBx holders plus a bool and two ints. They are read through r-prefixed
 * getters and written through single-letter setters. rG resets everything and the constructor runs
 * it.
 */
using System;

namespace talvoria
{
	internal sealed class ijT : ICloneable
	{
		private RBx firstText = new RBx();
		private RBx secondText = new RBx();
		private RBx thirdText = new RBx();
		private RBx fourthText = new RBx();
		private RBx fifthText = new RBx();
		private bool flag;
		private int firstNumber;
		private int secondNumber;

		public ijT()
		{
			rG();
		}

		/// <summary>
		/// Sets flag to false and both ints to 0, then clears each of the five holders with w.
		/// </summary>
		public void rG()
		{
			flag = false;
			firstNumber = 0;
			secondNumber = 0;

			firstText.w();
			secondText.w();
			thirdText.w();
			fourthText.w();
			fifthText.w();
		}

		public bool rV()
		{
			return flag;
		}

		public void q(bool value)
		{
			flag = value;
		}

		public String ru()
		{
			return firstText.f();
		}
		
		public void D(String value){
			firstText.q(value);
		}
		
		public String rx()
		{
			return secondText.f();
		}
		
		public void f(String value){
			secondText.q(value);
		}
		
		public String ri()
		{
			return thirdText.f();
		}
		
		public void n(String value){
			thirdText.q(value);
		}
		
		public String rb()
		{
			return fourthText.f();
		}
		
		public void c(String value){
			fourthText.q(value);
		}
		
		public int rH()
		{
			return firstNumber;
		}
		
		public void a(int value){
			firstNumber = value;
		}
		
		public String rj()
		{
			return fifthText.f();
		}
		
		public void e(String value){
			fifthText.q(value);
		}
		
		public int rZ()
		{
			return secondNumber;
		}
		
		public void s(int value){
			secondNumber = value;
		}

		#region ICloneable Members
		
		/// <summary>
		/// Shallow copy: the clone points at the same five RBx holders as this instance.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
    	#endregion
	}
}
