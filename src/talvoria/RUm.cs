/*
 * Holds a name and an on/off flag with getters and setters; g() without arguments returns a new
 * RUm with the same two values, typed as Object.
 */
using System;

namespace talvoria
{
	internal sealed class RUm
	{
		private string name = "";
		private bool enabled;

		public RUm()
		{
		}

		public RUm(string value, bool flag)
		{
			this.name = value;
			enabled = flag;
		}

		public String q()
		{
			return name;
		}

		public void Y(string value)
		{
			this.name = value;
		}

		public bool v()
		{
			return enabled;
		}

		public void g(bool flag)
		{
			enabled = flag;
		}

		public Object g()
		{
			return new RUm(name, enabled);
		}
	}
}
