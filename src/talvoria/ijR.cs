/*
 * Holds twelve texts in RBx holders plus four longs and an int, each behind a getter and a setter.
 * h zeroes the numbers and clears every holder, and the constructor runs it. Clone gives a shallow
 * copy.
 */
using System;

namespace talvoria
{
	internal sealed class ijR : ICloneable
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
		private RBx eleventhText = new RBx();
		private RBx twelfthText = new RBx();
		private long firstNumber;
		private long secondNumber;
		private long thirdNumber;
		private int integerValue;
		private long fourthNumber;

		public ijR()
		{
			h();
		}

		/// <summary>
		/// Resets scalars first and then holders, so after h every value matches a newly
		/// constructed instance.
		/// </summary>
		public void h()
		{
			firstNumber = 0;
			secondNumber = 0;
			thirdNumber = 0;
			integerValue = 0;
			fourthNumber = 0;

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
			eleventhText.w();
			twelfthText.w();
		}

		/// <summary>
		/// Method names don't pair by field. v() reads secondText but v(String) writes seventhText,
		/// D() reads thirdText while D(String) writes sixthText, and q() reads eleventhText while
		/// q(String) writes secondText.
		/// </summary>
		public String e()
		{
			return firstText.f();
		}
		
		public void L(String value){
			firstText.q(value);
		}
		
		public String v()
		{
			return secondText.f();
		}
		
		public void q(String value){
			secondText.q(value);
		}
		
		public String D()
		{
			return thirdText.f();
		}
		
		public void p(String value){
			thirdText.q(value);
		}
		
		public String a()
		{
			return fourthText.f();
		}
		
		public void c(String value){
			fourthText.q(value);
		}
		
		public String M()
		{
			return fifthText.f();
		}
		
		public void B(String value){
			fifthText.q(value);
		}
		
		public String T()
		{
			return sixthText.f();
		}
		
		public void D(String value){
			sixthText.q(value);
		}
		
		public String n()
		{
			return seventhText.f();
		}
		
		public void v(String value){
			seventhText.q(value);
		}
		
		public String J()
		{
			return eighthText.f();
		}
		
		public void J(String value){
			eighthText.q(value);
		}
		
		public String U()
		{
			return ninthText.f();
		}
		
		public void f(String value){
			ninthText.q(value);
		}
		
		public String p()
		{
			return tenthText.f();
		}
		
		public void X(String value){
			tenthText.q(value);
		}
		
		public String q()
		{
			return eleventhText.f();
		}
		
		public void Y(String value){
			eleventhText.q(value);
		}
		
		public String f()
		{
			return twelfthText.f();
		}
		
		public void a(String value){
			twelfthText.q(value);
		}
		
		/// <summary>
		/// The numeric setters also have single-letter names unrelated to their getters. R() reads
		/// firstNumber, which w(long) sets, and GG() reads thirdNumber, which n(long) sets.
		/// </summary>
		public long R()
		{
			return firstNumber;
		}
		
		public void w(long value){
			firstNumber = value;
		}
		
		public long Gh()
		{
			return secondNumber;
		}
		
		public void o(long value){
			secondNumber = value;
		}
		
		public long GG()
		{
			return thirdNumber;
		}
		
		public void n(long value){
			thirdNumber = value;
		}
		
		public int Ge()
		{
			return integerValue;
		}
		
		public void K(int value){
			integerValue = value;
		}
		
		public long GS()
		{
			return fourthNumber;
		}
		
		public void g(long value){
			fourthNumber = value;
		}

		#region ICloneable Members
		
		/// <summary>
		/// The copy refers to the same twelve RBx holders as this instance; only the number values
		/// are copied.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
    	#endregion
	}
}
