/*
 * Collects header-style name/value pairs without regard to case, keeping every value under its
 * name and recording each name once, in first-seen order, in keys.
 */
using System;
using System.Collections;
using System.Globalization;

namespace talvoria
{
	internal sealed class izQ
	{
		private RCi keys = new RCi();

		private Hashtable values = new Hashtable();

		public void v()
		{
			this.values.Clear();
			this.keys.U(0);
		}

		public void n(string name, string value)
		{
			// Names are lowercased, so Content-Type and content-type share one list.
			name = name.ToLower(CultureInfo.InvariantCulture);
			RCi list = this.U(name);
			if (list == null)
			{
				list = new RCi();
				this.values[name] = list;
				this.keys.Add(name);
			}
			list.Add(value);
		}

		public RCi M()
		{
			return this.keys;
		}

		public RCi U(string name)
		{
			name = name.ToLower(CultureInfo.InvariantCulture);
			return (RCi)this.values[name];
		}

		public string p(string name)
		{
			RCi list = this.U(name);
			if (list == null || list.T() == 0)
			{
				// Returns null for an unknown name and otherwise the first value added.
				return null;
			}
			return (string)list.v(0);
		}

		public override string ToString()
		{
			RCU builder = new RCU();
			// Keys come from the hashtable through RBR.K rather than from keys, and each value
			// gets its own name: value line ending in CRLF.
			IEnumerator enumerator = RBR.K(this.values);
			while (enumerator.MoveNext())
			{
				string key = (string)enumerator.Current;
				RCi list = this.U(key);
				for (int i = 0; i < list.T(); i++)
				{
					builder.bO(key + ": " + (string)list.v(i) + "\r\n");
				}
			}
			return builder.p();
		}
	}
}
