/*
 * Maps path operations onto base calls; every public method except L first passes path to X and
 * then makes one operation call, while D and h fetch an ijY record through s and leave ju holding
 * only that record.
 */
namespace talvoria
{
	internal sealed class iQY : ijQ
	{
		private iQH listener;

		public iQY(object owner, object context, iQH eventListener) : base(owner, context)
		{
			this.listener = eventListener;
		}


		public void M(string path)
		{
			this.X(path);
			this.jy();
		}

		public void D(string path)
		{
			ijY info = new ijY();
			this.s("", path, "", info);
			this.ju().Clear();
			this.ju().Add(info);
			this.X(path);
			this.jB();
		}
		
		public bool L(string path)
		{
			ijY info = new ijY();
			try
			{
				// Only RBi counts as not found; other exceptions propagate.
				this.s("", path, "", info);
				// file exists
				return true;
			}
			catch (RBi)
			{
				// File not found
				return false;
			}
		}
		
		public void e(string path)
		{
			this.X(path);
			do
			{
				this.jK();
			} while (((RHH)this).T(this.jC()) > 0);
		}

		public void T(string path, string destination)
		{
			this.X(path);
			this.K(destination);
		}

		public void B(string path)
		{
			this.M(path);
		}
		
		public void h(string path, string value)
		{
			ijY info = new ijY();
			this.s("", path, "", info);
			// The fetched record takes value through z before jI sends it.
			info.z(value);
			this.ju().Clear();
			this.ju().Add(info);
			this.X(path);
			this.jI();
		}

		public void n(string path, string value)
		{
			this.X(path);
			this.K(true);
			this.LS(value);
		}
	}
	// end of class
}
// end namespace
