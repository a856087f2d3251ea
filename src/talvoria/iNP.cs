/*
 * Holds a prefix s, local name L, text B, flag eji and a list t of iNC children. T returns
 * "prefix:local", or just the local name when the prefix is empty, and f searches from the end so
 * the most recently added child whose B() matches wins.
 */
using System;

namespace talvoria
{
	internal sealed class iNP
	{
		public String L;
		public String s;
		public String B;
		public bool eji;

		public iNP()
			: this("", "", "")
		{
		}

		public RCi t = new RCi();

		public iNP(String prefix, String localName, String text)
		{
			L = localName;
			B = text;
			s = prefix;
		}
		
		public String T()
		{
			if ((s).Length > 0) {
				return (s + (":" + L));
			}
			
			return L;
		}
		
		public iNC D(String name, String value)
		{
			iNC child = new iNC(value, name);
			t.Add(child);
			return child;
		}
		
		public iNC f(String name)
		{
			for (int index = t.T() - 1; index >= 0; index--) {
				iNC child = (iNC)t.s(index);
				if (child.B().Equals(name)) {
					return child;
				}
			}
			return null;
		}
	}
}
