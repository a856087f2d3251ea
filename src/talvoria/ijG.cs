/*
 * Holds ten texts in RBx holders plus two ints, a long and a bool, each with a getter and a
 * setter. h clears every value and the constructor calls it. Clone returns a shallow copy, while X
 * copies values one at a time from another instance.
 */
using System;

namespace talvoria
{
	internal sealed class ijG : ICloneable
	{
		private RBx firstText = new RBx();
		private RBx secondText = new RBx();
		private RBx thirdText = new RBx();
		private RBx fourthText = new RBx();
		private RBx fifthText = new RBx();
		private RBx sixthText = new RBx();
		private RBx seventhText = new RBx();
		private RBx eighthText = new RBx();
		private RBx ninthText = new RBx();
		private RBx tenthText = new RBx();
		private int firstNumber;
		private bool flag;
		private long longValue;
		private int secondNumber;

		public ijG()
		{
			h();
		}

		/// <summary>
		/// Sets all four scalars to zero or false and clears each of the ten holders with w.
		/// </summary>
		public void h()
		{
			firstNumber = 0;
			flag = false;
			longValue = 0;
			secondNumber = 0;

			firstText.w();
			secondText.w();
			thirdText.w();
			fourthText.w();
			fifthText.w();
			sixthText.w();
			seventhText.w();
			eighthText.w();
			ninthText.w();
			tenthText.w();
		}

		/// <summary>
		/// Getter and setter names don't pair by field. e() reads firstNumber but e(String) writes
		/// secondText, and J() reads sixthText while J(String) writes fifthText. Check the field
		/// behind each name before changing a call.
		/// </summary>
		public int e()
		{
			return firstNumber;
		}
		
		public void s(int value){
			firstNumber = value;
		}
		
		public String v()
		{
			return firstText.f();
		}
		
		public void h(String value){
			firstText.q(value);
		}
		
		public bool D()
		{
			return flag;
		}
		
		public void p(bool value){
			flag = value;
		}
		
		public String a()
		{
			return secondText.f();
		}
		
		public void e(String value){
			secondText.q(value);
		}
		
		public String M()
		{
			return thirdText.f();
		}
		
		public void f(String value){
			thirdText.q(value);
		}
		
		public String T()
		{
			return fourthText.f();
		}
		
		public void D(String value){
			fourthText.q(value);
		}
		
		public String n()
		{
			return fifthText.f();
		}
		
		public void J(String value){
			fifthText.q(value);
		}
		
		public String J()
		{
			return sixthText.f();
		}
		
		public void B(String value){
			sixthText.q(value);
		}
		
		public String U()
		{
			return seventhText.f();
		}
		
		public void n(String value){
			seventhText.q(value);
		}
		
		public String p()
		{
			return eighthText.f();
		}
		
		public void M(String value){
			eighthText.q(value);
		}
		
		public String q()
		{
			return ninthText.f();
		}
		
		public void a(String value){
			ninthText.q(value);
		}
		
		public String f()
		{
			return tenthText.f();
		}
		
		public void I(String value){
			tenthText.q(value);
		}
		
		public long R()
		{
			return longValue;
		}
		
		public void T(long value){
			longValue = value;
		}
		
		public int Gh()
		{
			return secondNumber;
		}
		
		public void R(int value){
			secondNumber = value;
		}

		#region ICloneable Members
		
		/// <summary>
		/// The copy refers to the same ten RBx holders as this instance.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
    	#endregion
		
		/// <summary>
		/// Passes each of other's fourteen values through this instance's setters, so the texts are
		/// written into this object's own holders rather than sharing other's. The pairing follows
		/// fields; for example, other.J() reads sixthText and goes to B, the sixthText setter.
		/// </summary>
		public void X(ijG other)
		{
			s(other.e());
			h(other.v());
			p(other.D());
			e(other.a());
			f(other.M());
			D(other.T());
			J(other.n());
			B(other.J());
			n(other.U());
			M(other.p());
			a(other.q());
			I(other.f());
			T(other.R());
			R(other.Gh());
		}
	}
}
