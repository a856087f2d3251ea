/*
 * Forwards three RmV callbacks to an ilU parent through Nk, NP and td, and drops them when the
 * parent is not an ilU.
 */
namespace talvoria
{
	internal sealed class ilG : RmV
	{
		private ilU owner;

		public ilG(object parent, object context)
			: base(parent, context)
		{
			if (parent is ilU)
			{
				owner = (ilU)parent;
			}
		}

		public override void FG(int code, string message)
		{
			if (owner != null)
			{
				owner.Nk(code, message);
			}
		}

		public override void Gb(string name, string value)
		{
			if (owner != null)
			{
				owner.NP(name, value);
			}
		}

		public override void Eb(string name, string value, int level)
		{
			if (owner != null)
			{
				owner.td(name, value, level);
			}
		}
	}
}
