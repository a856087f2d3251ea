/*
 * Describes one schema element as RRB builds it: id, name, description, data type, required flag,
 * repeat, count, length bounds, qualifiers, components and syntax rules. New and reset elements
 * start with minLength 0, maxLength -1, repeat 1 and count 1. Adding a component clears the data
 * type. Because RRB parses components after all scalar keys, a composite element ends up with an
 * empty data type.
 */
using System;

namespace talvoria
{
	internal sealed class RRY : RBk
	{
		public RRY()
		{
			minLength = 0;
			maxLength = -1;
			required = false;
			repeat = 1;
			count = 1;
		}

		/// <summary>
		/// Restores the constructor's values and empties components and qualifiers; syntaxRules is
		/// kept.
		/// </summary>
		public void X()
		{
			minLength = 0;
			maxLength = -1;
			required = false;
			repeat = 1;
			count = 1;
			id = "";
			name = "";
			description = "";
			dataType = "";
			components.Clear();
			qualifiers.Clear();
		}

		public string K()
		{
			return dataType;
		}

		public void I(string value)
		{
			dataType = value;
		}

		public string I()
		{
			return id;
		}

		public void g(string value)
		{
			id = value;
		}

		public string g()
		{
			return name;
		}

		public void p(string value)
		{
			name = value;
		}

		public string D()
		{
			return description;
		}

		public void Y(string value)
		{
			description = value;
		}

		public bool n()
		{
			return required;
		}

		public void w(bool value)
		{
			required = value;
		}

		/// <summary>
		/// Parses the flag after trimming and Rim.D. "1", "yes" and "true" set it; "0", "no" and
		/// "false" clear it; any other value throws RBi 202.
		/// </summary>
		public void q(string value)
		{
			string normalized = Rim.D(value.Trim());
			if (normalized.Equals("1") || normalized.Equals("yes") || normalized.Equals("true"))
			{
				required = true;
				return;
			}
			if (normalized.Equals("0") || normalized.Equals("no") || normalized.Equals("false"))
			{
				required = false;
				return;
			}
			throw new RBi(202, "Error parsing boolean value.");
		}

		public int J()
		{
			return repeat;
		}

		public void R(int value)
		{
			repeat = value;
		}

		public int o()
		{
			return minLength;
		}

		public void v(int value)
		{
			minLength = value;
		}

		public int f()
		{
			return maxLength;
		}

		public void c(int value)
		{
			maxLength = value;
		}

		public int a()
		{
			return count;
		}

		public void o(int value)
		{
			count = value;
		}

		public bool p()
		{
			return components.T() > 0;
		}

		public int R()
		{
			return components.T();
		}

		/// <summary>
		/// Out-of-range indexes return null instead of throwing; bI does the same for qualifiers.
		/// </summary>
		public RRY L(int index)
		{
			if (index < 0 || index >= components.T())
			{
				return null;
			}
			return (RRY)components.s(index);
		}

		public void T(RRY component)
		{
			components.Add(component);
			dataType = "";
		}

		public void K(int index)
		{
			components.ky(index);
		}

		public void z(RRC qualifier)
		{
			qualifiers.Add(qualifier);
		}

		public int v()
		{
			return qualifiers.T();
		}

		public RRC bI(int index)
		{
			if (index < 0 || index >= qualifiers.T())
			{
				return null;
			}
			return (RRC)qualifiers.s(index);
		}

		public void bb(RCi value)
		{
			syntaxRules = value;
		}

		public RCi s()
		{
			return syntaxRules;
		}

		private int minLength;

		private int maxLength;

		private bool required;

		private int repeat;

		private int count;

		private string id = "";

		private string name = "";

		private string description = "";

		private string dataType = "";

		private RCi qualifiers = new RCi();

		private RCi components = new RCi();

		private RCi syntaxRules = new RCi();
	}
}
