using System;

namespace talvoria
{
	/// <summary>
	/// Encrypted element information, it is a object used to preserve the element information which need to be encrypted.
	/// </summary>
	internal sealed class RkQ : System.ICloneable
	{
		/// <summary>
		/// Initialize the object with the specified messages.
		/// </summary>
		/// <param name="id">element namespace.</param>
		/// <param name="xpath">element xpath</param>
		/// <param name="encode_type">encryption type.</param>
		public RkQ(string id, string xpath, int encode_type)
		{
			// encode_type 0 encrypts the whole element including its tags; 1 encrypts only its
			// content.
			this.encryptType = encode_type;
		    this.xpathText.q(xpath);
			this.idText.q(id);
		}

		/// <summary>
		/// Initialize the object with the specified messages.
		/// </summary>
		/// <param name="id">element namespace.</param>
		/// <param name="xpath">element xpath</param>
		/// <param name="encode_type">encryption type.</param>
		/// <param name="alias">Specify encryption configuration to use.</param>
		public RkQ(string id, string xpath, int encode_type, string alias)
		{
			this.encryptType = encode_type;
		    this.xpathText.q(xpath);
			this.idText.q(id);
		    this.aliasText.q(alias);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public RkQ()
		{
			f();
		}

		/// <summary>
		/// Initialisze the object with default value.
		/// </summary>
		public void f()
		{
			this.encryptType = 0;
		    this.xpathText.q("/");
		    this.idText.w();
		    this.aliasText.w();
		}

		/// <summary>
		/// The type of node to encryption.
		/// </summary>
		public int X()
		{
			return encryptType;
		}

		/// <summary>
		/// The xpath of node to encryption.
		/// </summary>
		public string c()
		{
		    return this.xpathText.f();
		}

		/// <summary>
		/// The type of node to encryption.
		/// </summary>
		public void f(int value)
		{
			this.encryptType = value;
		}

		/// <summary>
		/// The xpath of node to encrypted.
		/// </summary>
		public void c(string value)
		{
		    this.xpathText.q(value);
		}

		/// <summary>
		/// The xml namespace of node to encryption.
		/// </summary>
		public string o()
		{
		    return this.idText.f();
		}
    	
		/// <summary>
		/// The xml namespace of node to encryption.
		/// </summary>
		public void o(string value)
		{
		    this.idText.q(value);
		}
       

		/// <summary>
		/// Setting of encrypt config used to encrypt target node.
		/// </summary>
		public string I()
		{
		    return this.aliasText.f();
		}

		/// <summary>
		///  Setting of encrypt config used to encrypt target node.
		/// </summary>
		public void R(string value)
		{
		    this.aliasText.q(value);
		}

		/// <summary>
		/// Copy this object.
		/// </summary>
		/// <returns>Return the object where copy data to.</returns>
		public object Clone()
		{
			return new RkQ(this.idText.f(), this.xpathText.f(), encryptType, this.aliasText.f());
		}
		
		private int encryptType = 0;
        private RBx xpathText = new RBx();
        private RBx idText = new RBx();
        private RBx aliasText = new RBx();
    }
}
