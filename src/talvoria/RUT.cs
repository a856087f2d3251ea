/*
 * Holds a name, an owning ReC and an integer h; D returns the name, or "" when it is null, and
 * Clone copies all three.
 */
using System;

namespace talvoria
{
	internal sealed class RUT : RBk
	{
		public string P = "";
		public ReC L;
		public int h;

		public RUT(string name, ReC owner)
		{
			this.P = name;
			L = owner;
		}

		public string D()
		{
			return P ?? "";
		}

		public override Object Clone()
		{
			return new RUT(P, L) { h = h };
		}
	}
}
