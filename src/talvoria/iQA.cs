/*
 * Exposes path-based operations over the base class: most methods pass the path straight to one
 * base call, while v and D first fetch an ijD record through c, h formats a time value, and s
 * derives a second path for p.
 */
using System;

namespace talvoria
{
	internal sealed class iQA : ije
	{
		private iQH listener;
		private RHY formatter = new RHY();

		private RBx buffer = new RBx();

		public iQA(object owner, object context, iQH eventListener) : base(owner, context)
		{
			listener = eventListener;
		}

		public string h(long time)
		{
			buffer.w();
			try
			{
				formatter.R(time);
				formatter.T(buffer, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
			}
			catch (System.Exception)
			{
				// Any exception from the formatter falls back to writing time through buffer.L, so
				// a formatting failure does not escape h.
				buffer.L(time);
			}
			return buffer.f();
		}

		public void e(string path)
		{
			base.n(path);
		}

		public void v(string path)
		{
			ijD info = new ijD();
			c(path, info);
			// The mU list is left holding only this record before R runs.
			this.mU().Clear();
			this.mU().Add(info);
			this.R(path);
		}

		public bool D(string path)
		{
			ijD info = new ijD();
			try
			{
				// Only RBi counts as not found; other exceptions propagate.
				this.c(path, info);
				// file exists
				return true;
			}
			catch (RBi)
			{
				// File not found
				return false;
			}
		}

		public void a(string path)
		{
			this.QI(path);
		}

		public void M(string path)
		{
			this.Qg(path);
		}

		public void T(string path)
		{
			this.e(path);
		}

		public void s(string path, string newName)
		{
			RBx newPath = new RBx();
			newPath.q(path);
			newPath.p(0, newPath.AD('/') + 1);
			newPath.f(newName);
			this.p(path, newPath.f());
		}

		public void n(string path)
		{
			this.Qs(path);
		}
	}
	// end of class
}
// end namespace
