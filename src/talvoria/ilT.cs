/*
 * Forwards three Rmf callbacks to an ilU parent through Nk, Nd and td, and drops them when the
 * parent is not an ilU.
 */
namespace talvoria
{
	internal sealed class ilT : Rmf
	{
		private ilU owner;

		public ilT(object parent, object context)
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

		public override void GH(string name, string value)
		{
			if (owner != null)
			{
				owner.Nd(name, value);
			}
		}

		public override void EH(string name, string value, int level)
		{
			if (owner != null)
			{
				owner.td(name, value, level);
			}
		}
	}
}
