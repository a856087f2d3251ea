/*
 * Holds nine text settings in RBx holders and an integer mechanism number limited to 0 through 5.
 * Each setting has a getter and a setter that pass values straight to the holder's f and q. v
 * clears everything, and Clone returns a shallow copy.
 */
using System;
using System.Security.Cryptography;

namespace talvoria
{
	internal sealed class iQB : ICloneable
	{
		private RBx firstSetting = new RBx();
		private RBx secondSetting = new RBx();
		private RBx thirdSetting = new RBx();
		private RBx fourthSetting = new RBx();
		private RBx fifthSetting = new RBx();
		private RBx sixthSetting = new RBx();
		private RBx seventhSetting = new RBx();
		private RBx eighthSetting = new RBx();
		private RBx ninthSetting = new RBx();
		/// <summary>
		/// Stays within 0..5 because L rejects anything else; it starts at 0.
		/// </summary>
		private int authMechanism;

		/// <summary>
		/// Clears all nine holders with w and sets the mechanism back to 0, so a reused instance
		/// starts like a new one.
		/// </summary>
		public void v()
		{
			firstSetting.w();
			secondSetting.w();
			thirdSetting.w();
			fourthSetting.w();
			authMechanism = 0;
			fifthSetting.w();
			sixthSetting.w();
			seventhSetting.w();
			eighthSetting.w();
			ninthSetting.w();
		}

		public String B()
		{
			return this.firstSetting.f();
		}
		
		public void a(String value){
			firstSetting.q(value);
		}

		#pragma warning disable
		public String p()
		{
			return secondSetting.f();
		}
		#pragma warning restore

		public void p(String value){
			secondSetting.q(value);
		}
		
		public String K()
		{
			return thirdSetting.f();
		}
		
		public void T(String value){
			thirdSetting.q(value);
		}
		
		public String h()
		{
			return fourthSetting.f();
		}
		
		public void J(String value){
			fourthSetting.q(value);
		}
		
		public int c()
		{
			return authMechanism;
		}
		
		public void L(int value){
			// The range check runs before the assignment, so a rejected value leaves the old one
			// in place. For example, 6 or -1 throws RBi code 202, while 5 is stored.
			if (value < 0 || value > 5) {
				throw new RBi(202, "Invalid AuthMechanism, must be 0, 1, 2, 3, 4, or 5.");
			}

			authMechanism = value;
		}

		public String n()
		{
			return fifthSetting.f();
		}
		
		public void w(String value){
			fifthSetting.q(value);
		}

		#pragma warning disable
		public String Y()
		{
			return sixthSetting.f();
		}
		#pragma warning restore
		
		public void h(String value){
			sixthSetting.q(value);
		}
		
		public String w()
		{
			return seventhSetting.f();
		}
		
		public void K(String value){
			seventhSetting.q(value);
		}
		
		public String J()
		{
			return eighthSetting.f();
		}
		
		public void R(String value){
			eighthSetting.q(value);
		}

		#pragma warning disable
		public String D()
		{
			return ninthSetting.f();
		}
		#pragma warning restore
		
		public void n(String value){
			ninthSetting.q(value);
		}
		
		#region ICloneable Members
		
		/// <summary>
		/// MemberwiseClone copies the references, so the copy points at the same nine RBx holders
		/// as this instance.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
    	#endregion
	}
}
