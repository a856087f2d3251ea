/*
 * Maps slash-separated paths to item ids through a cache of two lists, and uses it for the public
 * operations. ResolveId seeds "/" with the root id, then for an uncached path resolves the parent
 * recursively and lists the parent's children page by page, caching each one. Public methods act
 * only when an id came back, then keep the cache in step. GS forwards status to the listener when
 * one is set.
 */
namespace talvoria
{
	internal sealed class iQD : ijN
	{
		private iQH listener;
		/// <summary>
		/// ids[i] is the id for paths[i]; every insert and removal touches both lists at the same
		/// index.
		/// </summary>
		private RBP ids = new RBP();
		private RBP paths = new RBP();
		public bool fqb;

		public iQD(object owner, object context, iQH eventListener) : base(owner, context)
		{
			listener = eventListener;
			fqb = false;
		}

		protected internal override void GS(RBO status)
		{
			if (listener != null)
			{
				listener.X(status);
			}
		}

		private void ResetCache()
		{
			ids.e();
			paths.e();
			ijx root = new ijx();
			this.f("root", "id", root);
			ids.p(root.q());
			paths.p("/");
		}

		private void AddToCache(string path, string id)
		{
			// A path already present is ignored, so the first id stored wins and both lists stay
			// the same length.
			if (paths.J(path) < 0)
			{
				paths.p(path);
				ids.p(id);
			}
		}

		private void RemoveFromCache(string path, bool recursive)
		{
			RBx entry;
			int index;

			if (recursive)
			{
				entry = new RBx();
				for (index = 0; index < paths.s(); index++)
				{
					entry.q(paths.L(index));
					if (entry.Af(path))
					{
						paths.f(index);
						ids.f(index);
						// Step back so the entry shifted into this index is checked too.
						index--;
					}
				}
				return;
			}

			int position = paths.J(path);

			if (position > -1)
			{
				paths.f(position);
				ids.f(position);
			}
		}

		private void FindCachedId(string path, RBx id)
		{
			// A path for which RHH's T gives 0 is looked up as "/"; on a miss id is left
			// unchanged, so callers pass it empty.
			if (((RHH)this).T(path) == 0)
			{
				path = "/";
			}
			int index = paths.J(path);
			if (index > -1)
			{
				id.q(ids.L(index));
			}
		}

		private void ResolveId(string path, RBx id, bool refresh)
		{
			if (refresh || paths.s() == 0)
			{
				ResetCache();
			}
			FindCachedId(path, id);
			// is the remote path cached? 
			if (id.n() == 0)
			{
				RBx parent = new RBx();
				RBx name = new RBx();
				RBx childPath = new RBx();
				iAD.D(path, parent, name, false);
				ResolveId(parent.f(), id, false);
				// An empty id means the parent was not resolved; the method then returns with id
				// empty and throws nothing.
				if (id.n() > 0)
				{
					RBx query = new RBx();
					Th().Clear();
					query.w('\'');
					query.f(id.f());
					query.f("' in parents");
					this.f("q", query.f());
					bool found = false;
					// Pages repeat until T(Ty()) reports 0; the break ends only the current page's
					// loop, so later pages are still listed and cached.
					do
					{
						this.Ts();
						for (int i = 0; i < Tg().T(); i++)
						{
							ijx item = (ijx)Tg().s(i);
							childPath.q(parent.f());
							childPath.w('/');
							childPath.f(item.p());
							AddToCache(childPath.f(), item.q());
							if (childPath.v(path))
							{
								id.q(item.q());
								found = true;
								break;
							}
						}
					} while (((RHH)this).T(Ty()) > 0);
					if (!found)
					{
						// id is cleared before RBi 604 is thrown, so a caller that catches it sees
						// no id.
						id.w();
						RBx message = new RBx();
						message.q("File not found: ");
						message.f(path);
						// Specified item was not found
						throw new RBi(604, message.f());
					}
				}
			}
		}

		public void p(string path)
		{
			RBx id = new RBx();
			ResolveId(path, id, false);
			if (id.n() > 0)
			{
				M(id.f());
				this.RemoveFromCache(path, false);
			}
		}

		public void R(string path)
		{
			RBx id = new RBx();
			ResolveId(path, id, false);
			if (id.n() > 0)
			{
				n(id.f(), "");
			}
		}

		public bool T(string path)
		{
			RBx id = new RBx();
			try
			{
				ResolveId(path, id, false);
			}
			catch (RBi)
			{
			}
			return id.n() > 0;
		}

		public void q(string path)
		{
			RBx id = new RBx();
			try
			{
				// fqb is true only while the path resolves; the finally resets it even when
				// ResolveId throws.
				fqb = true;
				ResolveId(path, id, false);
			}
			finally
			{
				fqb = false;
			}

			if (id.n() > 0)
			{
				RBx query = new RBx();
				Th().Clear();
				query.w('\'');
				query.f(id.f());
				query.f("' in parents");
				this.f("q", query.f());

				do
				{
					this.Ts();
				} while (((RHH)this).T(Ty()) > 0);
			}
		}

		public void J(string path, string name)
		{
			RBx id = new RBx();
			ResolveId(path, id, false);
			if (id.n() > 0)
			{
				string newId;
				ijx item = new ijx();
				RBx childPath = new RBx();
				newId = X(name, id.f());
				this.f(newId, "*", item);
				childPath.q(path);
				childPath.w('/');
				childPath.f(item.p());
				AddToCache(childPath.f(), item.q());
			}
		}

		public void v(string path)
		{
			RBx id = new RBx();
			ResolveId(path, id, false);
			if (id.n() > 0)
			{
				M(id.f());
				// Unlike p, every cached entry for which Af(path) holds is dropped.
				RemoveFromCache(path, true);
			}
		}

		public void g(string path, string value)
		{
			RBx id = new RBx();
			ResolveId(path, id, false);
			if (id.n() > 0)
			{
				ijx item = new ijx();
				RBx parent = new RBx();
				RBx name = new RBx();
				this.f(id.f(), "*", item);
				item.TE(value);
				Tg().Clear();
				Tg().Add(item);
				qF(item.q());
				// The old entry goes and the item is recached under its parent plus the name
				// item.p() now returns.
				RemoveFromCache(path, false);
				iAD.D(path, parent, name, false);
				parent.w('/');
				parent.f(item.p());
				AddToCache(parent.f(), item.q());
			}
		}

		public void v(string path, string name)
		{
			RBx id = new RBx();
			ResolveId(path, id, false);
			if (id.n() > 0)
			{
				string newId;
				ijx parentItem = new ijx();
				ijx item = new ijx();
				RBx childPath = new RBx();
				Tg().Clear();
				parentItem.TN(id.f());
				Tg().Add(parentItem);
				newId = ii(name, "");
				Tg().Clear();
				this.f(newId, "*", item);
				childPath.q(path);
				childPath.w('/');
				childPath.f(item.p());
				AddToCache(childPath.f(), item.q());
			}
		}
	}
	// end class
}
// end namespace
