/*
 * Maps path operations onto base calls and forwards status to the listener when one is set; J and
 * R first fetch an ijG record through z, and M repeats YX until T(Ou()) reports 0.
 */
namespace talvoria
{
	internal sealed class iQU : iji
	{
		private iQH listener;

		public iQU(object owner, object context, iQH eventListener) : base(owner, context)
		{
			listener = eventListener;
		}

		protected internal override void GS(RBO status)
		{
			if (listener != null)
			{
				listener.X(status);
			}
		}

		public void p(string path)
		{
			WM(path);
		}

		public void J(string path)
		{
			ijG info = new ijG();
			this.z(path, info);
			// OO is left holding only the fetched record before Wz runs.
			this.OO().Clear();
			this.OO().Add(info);
			Wz(path);
		}

		public bool R(string path)
		{
			ijG info = new ijG();
			try
			{
				this.z(path, info);
				// file exists
				return true;
			}
			catch (RBi)
			{
				// File not found
				return false;
			}
		}

		public void M(string path)
		{
			do
			{
				YX(path);
			} while (((RHH)this).T(Ou()) > 0);
		}

		public void g(string path)
		{
			Wh(path);
		}

		public void v(string path)
		{
			p(path);
		}

		public void a(string path, string newName)
		{
			RBx newPath = new RBx();
			newPath.q(path);
			// The new path keeps path up to the '/' found by AD and appends newName.
			newPath.p(0, newPath.AD('/') + 1);
			newPath.f(newName);
			T(path, newPath.f());
		}

		public void Y(string path)
		{
			YF(path);
		}
	}
	// end class
}
// end namespace
