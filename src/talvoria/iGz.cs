/*
 * Value holder for a label, a byte payload and a flag; T passes a new payload through RHz.B while
 * the constructor keeps the given array as is, and Clone is a memberwise copy sharing the same
 * payload array.
 */
namespace talvoria
{
	internal sealed class iGz:RBk
	{
		private System.String label = "";
		private byte[] payload = new byte[0];
		private bool flag;
		
		public iGz()
		{
		}
		
		public iGz(System.String label, byte[] payload, bool flag)
		{
			this.label = label;
			this.payload = payload;
			this.flag = flag;
		}

		public System.String v()
		{
			return label;
		}
		
		public byte[] e()
		{
			return payload;
		}
		
		public bool w()
		{
			return flag;
		}
		
		public void T(byte[] value)
		{
			payload = talvoria.RHz.B(value);
		}
		
		public void J(bool value)
		{
			flag = value;
		}
		
		public void M(System.String value)
		{
			label = value;
		}
		
		public override System.Object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
