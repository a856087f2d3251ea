/*
 * Represents an attachment part for ixO, holding content bytes or a file name together with a
 * description, a content id and an optional target directory. AG copies the source file into that
 * directory when the path is read, while K returns the base path without copying.
 */
namespace talvoria
{
	internal sealed class izY : ixl
	{
		private string description = "";

		private string contentId = "";

		private string directory = "";

		public izY(bool flag, ixO owner) : base(flag, owner)
		{
		}

		public izY() : this(RHC.V, "", "", "", "")
		{
		}

		public izY(string fileName) : this(RHC.V, fileName, "", "", "")
		{
		}

		public izY(string fileName, string contentId) : this(RHC.V, fileName, contentId, "", "")
		{
		}

		public izY(string fileName, string contentId, string description) : this(RHC.V, fileName, contentId, description, "")
		{
		}

		public izY(string fileName, string contentId, string description, string partHeaders) : this(RHC.V, fileName, contentId, description, partHeaders)
		{
		}

		public izY(byte[] data) : this(data, "", "", "", "")
		{
		}

		public izY(byte[] data, string contentId) : this(data, "", contentId, "", "")
		{
		}

		public izY(byte[] data, string contentId, string description) : this(data, "", contentId, description, "")
		{
		}

		public izY(byte[] data, string contentId, string description, string partHeaders) : this(data, "", contentId, description, partHeaders)
		{
		}

		/// <summary>
		/// Every public constructor except the ixO one ends here, setting content, headers,
		/// description and content id before marking the part as an attachment through K(2) and B.
		/// </summary>
		public izY(byte[] data, string fileName, string contentId, string description, string partHeaders)
		{
			h(data);
			dd(fileName);
			a(partHeaders);
			e(description);
			v(contentId);
			K(2);
			this.B("attachment");
			this.dd(fileName);
		}

		public void h(byte[] data)
		{
			sF(data);
		}

		public void s(byte[] data, int offset, int count)
		{
			X(data, offset, count);
		}

		public byte[] L()
		{
			return T();
		}

		public void e(string value)
		{
			this.description = value;
		}

		public string J()
		{
			return description;
		}

		/// <summary>
		/// Passes the name to kG as well as to the base setter.
		/// </summary>
		public override void dd(string fileName)
		{
			base.dd(fileName);
			kG(fileName);
		}

		/// <summary>
		/// Reads the base path directly, skipping the copy step in AG.
		/// </summary>
		public string K()
		{
			return base.AG();
		}

		public override string AG()
		{
			// Runs only while dqc is false: dpy falls back to the path from s(), and with a
			// directory set the file is copied into that directory under the name part of dpy,
			// after which dpy points at the copy.
			if (!this.dqc)
			{
				string sourcePath = this.s();
				if (this.dpy.Length == 0)
				{
					this.dpy = sourcePath;
				}
				if (this.directory.Length > 0)
				{
					RBz source = new RBz(sourcePath);
					RBz target = new RBz(System.IO.Path.Combine(this.directory, new RBz(this.dpy).p()));
					RBR.J(source, target);
					this.dpy = target.bg();
				}
			}
			return base.AG();
		}

		public void v(string value)
		{
			this.contentId = value;
		}

		public string q()
		{
			return this.contentId;
		}

		public void D(RCD value)
		{
			su(value);
		}

		public RCD w()
		{
			return lW();
		}

		public void a(string value)
		{
			base.M(value);
		}

		public string a()
		{
			return base.J();
		}

		public void M(string value)
		{
			this.directory = value;
		}

		public string p()
		{
			return this.directory;
		}

		public void T(RCD value)
		{
			sn(value);
		}

		public RCD o()
		{
			return lg();
		}
	}
}
