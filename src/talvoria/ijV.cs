using System;

namespace talvoria
{
	/// <summary>
	/// Record with three texts, a flag and three ints. Clone is shallow, so the text holders are
	/// shared with the copy.
	/// </summary>
	internal sealed class ijV : ICloneable
	{
		private RBx firstText = new RBx();
		private RBx secondText = new RBx();
		private RBx thirdText = new RBx();
		private bool flag;
		private int firstNumber;
		private int secondNumber;
		private int thirdNumber;

		public ijV()
		{
			T();
		}

		/// <summary>
		/// Sets the flag to false and all three ints to 0, then clears the texts; the constructor
		/// calls this method too.
		/// </summary>
		public void T()
		{
			flag = false;
			firstNumber = 0;
			secondNumber = 0;
			thirdNumber = 0;

			firstText.w();
			secondText.w();
			thirdText.w();
		}

		public bool c()
		{
			return flag;
		}
	
		public void e(bool value){
			flag = value;
		}

		public String Y()
		{
			return firstText.f();
		}
		
		public void L(String value){
			firstText.q(value);
		}
		
		public String o()
		{
			return secondText.f();
		}
		
		public void w(String value){
			secondText.q(value);
		}
		
		public String L()
		{
			return thirdText.f();
		}
		
		public void g(String value){
			thirdText.q(value);
		}
		
		public int X()
		{
			return firstNumber;
		}
		
		public void B(int value){
			firstNumber = value;
		}
		
		public int v()
		{
			return secondNumber;
		}
		
		public void D(int value){
			secondNumber = value;
		}
		
		public int a()
		{
			return thirdNumber;
		}
		
		public void f(int value){
			thirdNumber = value;
		}

		#region ICloneable Members
		
		public object Clone()
		{
			return this.MemberwiseClone();
		}
    	#endregion
	}
}
