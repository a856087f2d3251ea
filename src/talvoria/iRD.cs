using System;

namespace talvoria
{
	/// <summary>
	/// This class holds information about a Site Definition 
	/// or Web Template as returned by GetWebTemplates, 
	/// and listed with internal names and descriptions.
	/// </summary>
	internal sealed class iRD
	{
		private bool hidden;
			// "Hidden" template?
		private bool multipleInstance;
			// "Multiple" instance template?

		private RBx title = new RBx();
			// Title
		private RBx name = new RBx();
			//	Name
		private RBx displayName = new RBx();
			//	Display name
		private RBx type = new RBx();
			//	Type
		private RBx description = new RBx();
			//	Description
		private RBx rawXml = new RBx();
			//	RawXML

		public iRD()
		{
			this.hidden = false;
			multipleInstance = false;
		}

		public string D()
		{
			return title.f();
		}

		public string B()
		{
			return name.f();
		}

		public string o()
		{
			return displayName.f();
		}

		public string R()
		{
			return type.f();
		}

		public string h()
		{
			return description.f();
		}

		public string v()
		{
			return rawXml.f();
		}

		public bool I()
		{
			return hidden;
		}

		public bool L()
		{
			return multipleInstance;
		}

		public void q(string value)
		{
			title.q(value);
		}

		public void D(string value)
		{
			name.q(value);
		}

		public void f(string value)
		{
			displayName.q(value);
		}

		public void n(string value)
		{
			type.q(value);
		}

		public void c(string value)
		{
			description.q(value);
		}

		public void a(string value)
		{
			rawXml.q(value);
		}

		public void e(bool value)
		{
			hidden = value;
		}

		public void s(bool value)
		{
			multipleInstance = value;
		}

		public object X()
		{
			return MemberwiseClone();
		}
	}
}
