/*
 * Loads Atom feed or single-entry documents from bytes, a file or a request reply into the chg
 * parser, and exposes them as an iGA feed plus an iGl list of iGQ entries sharing the parsed node
 * tree. h() serializes the feed back through BuildFeed, but only when the feed or an entry is
 * flagged modified. K, c, g, w and DD prepare headers and content type before handing the URL to
 * base-class methods, and a posted entry's reply is parsed by the separate S parser. Base-class
 * events go to an optional iwO listener.
 */
using System;

namespace talvoria
{
	internal sealed class iGD : ikk
	{
		public const int u = 501;
		private const string EntryElement = "entry";
		private const string AtomNamespace = "http://www.w3.org/2005/Atom";
		private iGl entries;
		private RCi namespaces = new RCi();
		private iGA feed = new iGA();
		private iGQ entry = new iGQ();
		/// <summary>
		/// Last received, loaded or built document bytes; h() returns them unless something is
		/// flagged modified.
		/// </summary>
		private byte[] data = RHH.kzw;
		private string inputFile = "";
		private string slug = "";
		private string otherHeaders = "";
		private string contentType = "";
		/// <summary>
		/// -1 means no limit; read and set through the MaxEntries setting in QZ.
		/// </summary>
		private int maxEntries = -1;
		private iwO listener;
		/// <summary>
		/// chg parses received or loaded documents and backs h(string); S parses the reply to a
		/// posted entry.
		/// </summary>
		protected internal iNz chg;
		protected internal iNz S;
		private static byte[] utf8Bom = new byte[] { 239, 187, 191 };
		private static string xmlnsPrefix = "xmlns";
		public iGD(object owner, object context) : base(owner, context)
		{
			if (owner is iwO)
			{
				listener = (iwO)owner;
			}
			EX(0L);
			chg = new iNz(this, context);
			S = new iNz(this, context);
			((RHH)this).u.p("UTF-8");
			try
			{
				tC();
			}
			catch (RBi)
			{
			}
		}
		public override void kt(bool disposing)
		{
			if (chg != null)
			{
				chg.Dispose();
			}
			if (chg != null)
			{
				S.Dispose();
			}
			base.kt(disposing);
		}
		/// <summary>
		/// entries is bound to the new feed's root, so adding an entry writes its node into that
		/// tree.
		/// </summary>
		public override void tC()
		{
			feed = new iGA();
			entries = new iGl(feed.Y());
			entry = new iGQ();
			data = RHH.kzw;
			this.namespaces.Clear();
			chg.NS();
			chg.fn(true);
			S.NS();
			S.fn(true);
			chg.p("http://www.w3.org/2005/Atom");
			S.p("http://www.w3.org/2005/Atom");
		}
		public void D(byte[] bytes)
		{
			this.DA(RHz.B(bytes));
		}
		/// <summary>
		/// A build failure leaves the encoded error text in data instead of feed XML.
		/// </summary>
		public byte[] h()
		{
			if (this.IsModified())
			{
				try
				{
					this.BuildFeed();
				}
				catch (RBi ex)
				{
					data = ((RHH)this).u.c(ex.T());
				}
			}
			return data;
		}
		private bool IsModified()
		{
			if (feed.cic)
			{
				return true;
			}
			for (int i = 0; i < entries.T(); i++)
			{
				if (((iGQ)entries.v(i)).cjb)
				{
					return true;
				}
			}
			return false;
		}
		private void SetModified(bool modified)
		{
			feed.cic = modified;
			for (int i = 0; i < entries.T(); i++)
			{
				((iGQ)entries.v(i)).cjb = modified;
			}
		}
		public RCi v()
		{
			return this.namespaces;
		}
		public int D()
		{
			return this.namespaces.T();
		}
		public iGA a()
		{
			return feed;
		}
		/// <summary>
		/// Flags the new feed modified so the next h() rebuilds; entries stays bound to the tree it
		/// had before.
		/// </summary>
		public void B(iGA value)
		{
			feed = value;
			feed.cic = true;
		}
		/// <summary>
		/// The caller's content type is held here and pushed to the base only when a request is
		/// prepared; n and M reach the base value directly.
		/// </summary>
		public override void kW(string value)
		{
			contentType = value;
		}
		public override string tA()
		{
			return contentType;
		}
		protected internal void n(string value)
		{
			base.kW(value);
		}
		protected internal string M()
		{
			return base.tA();
		}
		public RCi T()
		{
			return entries;
		}
		public int n()
		{
			return entries.T();
		}
		/// <summary>
		/// BuildHeaders adds Slug to a copy of these headers on each request, so repeated requests
		/// don't pile up Slug lines.
		/// </summary>
		public override void kA(string value)
		{
			otherHeaders = RHz.f(value);
		}
		public override string tN()
		{
			return otherHeaders;
		}
		protected internal void R(string value)
		{
			base.kA(value);
		}
		protected internal string J()
		{
			return base.tN();
		}
		public string U()
		{
			return slug;
		}
		public void v(string value)
		{
			slug = value;
		}
		public iGQ p()
		{
			return entry;
		}
		public void M(iGQ value)
		{
			entry = value;
		}
		public string q()
		{
			return inputFile;
		}
		public void Y(string value)
		{
			inputFile = value;
		}
		/// <summary>
		/// For MaxEntries, setting.T() returns the current limit as text, otherwise setting.D()
		/// becomes the new limit and "" is returned; other settings go to the base.
		/// </summary>
		protected internal override string QZ(RHB setting)
		{
			if (setting.w("MaxEntries"))
			{
				if (setting.T())
				{
					return maxEntries.ToString() ?? "";
				}
				maxEntries = setting.D();
			}
			else
			{
				return base.QZ(setting);
			}
			return "";
		}
		/// <summary>
		/// Declarations added here are written on the feed tag by BuildFeed and copied onto a
		/// posted entry by K and c.
		/// </summary>
		public void T(string prefix, string namespaceUri)
		{
			this.namespaces.Add(new iNC(namespaceUri, prefix));
		}
		public void g(string url)
		{
			BuildHeaders();
			base.kW(contentType);
			this.jl(RHH.kzw);
			this.kl(url);
		}
		private void BuildHeaders()
		{
			RCU headers = new RCU(otherHeaders);
			if (slug.Length > 0)
			{
				headers.bO("Slug: " + slug + RHH.d);
			}
			base.kA(headers.p());
		}
		/// <summary>
		/// Loads feed's tree into chg when nothing is parsed. Absolute paths must start with /feed/
		/// or /entry/, and '@' splits as in iGA.p, so "/feed/link@href" moves to /feed/link and
		/// reads href. A bad path or missing attribute throws RBi 501, and chg is moved back to "/"
		/// so relative paths start from the root next time.
		/// </summary>
		public string h(string propertyName)
		{
			if (chg.enw == null)
			{
				chg.I(feed.Y());
			}
			if (propertyName.StartsWith("/", StringComparison.Ordinal) && !propertyName.StartsWith("/feed/", StringComparison.Ordinal) && !propertyName.StartsWith("/entry/", StringComparison.Ordinal))
			{
				throw new RBi(u, "Invalid property name");
			}
			string attributeName = "";
			string value;
			if (propertyName.IndexOf("@", StringComparison.Ordinal) > 0)
			{
				int atIndex = propertyName.IndexOf("@", StringComparison.Ordinal);
				if (RHz.Nv(propertyName, atIndex - 1, atIndex) == "[")
				{
					if (propertyName.IndexOf("@", atIndex + 1, StringComparison.Ordinal) > atIndex)
					{
						atIndex = propertyName.IndexOf("@", atIndex + 1, StringComparison.Ordinal);
						attributeName = RHz.IM(propertyName, atIndex + 1);
						propertyName = RHz.Nv(propertyName, 0, atIndex);
					}
				}
				else
				{
					attributeName = RHz.IM(propertyName, atIndex + 1);
					propertyName = RHz.Nv(propertyName, 0, atIndex);
				}
			}
			try
			{
				chg.Bj(propertyName);
			}
			catch (Exception)
			{
				throw new RBi(u, "Invalid property name");
			}
			value = "";
			if (attributeName.Length > 0)
			{
				iNQ attribute = FindAttribute(chg.env, attributeName);
				if (attribute == null)
				{
					throw new RBi(u, "Invalid property name");
				}
				value = attribute.D();
			}
			else
			{
				value = chg.FY();
			}
			chg.Bj("/");
			return value;
		}
		private iNQ FindAttribute(RCi attributes, string name)
		{
			for (int i = 0; i < attributes.T(); i++)
			{
				if (((iNQ)attributes.v(i)).h().Equals(name))
				{
					return (iNQ)attributes.v(i);
				}
			}
			return null;
		}
		/// <summary>
		/// The reply is parsed through DA only when a content-type header matched by RHz.It is
		/// application/atom+xml; otherwise data just holds the raw reply.
		/// </summary>
		public void w(string url)
		{
			BuildHeaders();
			base.kW(contentType);
			this.kC(url);
			data = dC();
			for (int i = 0; i < cxg.T(); i++)
			{
				iks header = (iks)cxg.v(i);
				if (header != null && RHz.It(header.U(), "content-type") && RHz.It(header.T(), "application/atom+xml"))
				{
					this.DA(dC());
				}
			}
		}
		/// <summary>
		/// An explicit contentType wins. Otherwise an existing input file's lowercased extension
		/// picks the type ("photo.PNG" gives "image/png"), and an unlisted extension leaves the
		/// base value unchanged. A named but missing file sets the empty contentType, and no file
		/// gives application/atom+xml.
		/// </summary>
		private void ApplyContentType()
		{
			if (contentType.Length > 0)
			{
				base.kW(contentType);
				return;
			}
			if (inputFile.Length > 0 && new RBz(inputFile).w())
			{
				string extension = RHz.IM(inputFile, inputFile.LastIndexOf('.') + 1).ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if (extension.Equals("htm"))
				{
					base.kW("text/html");
					return;
				}
				if (extension.Equals("txt"))
				{
					base.kW("text/plain");
					return;
				}
				if (extension.Equals("jpg"))
				{
					base.kW("image/jpg");
					return;
				}
				if (extension.Equals("gif"))
				{
					base.kW("image/gif");
					return;
				}
				if (extension.Equals("bmp"))
				{
					base.kW("image/bmp");
					return;
				}
				if (extension.Equals("png"))
				{
					base.kW("image/png");
					return;
				}
				if (extension.Equals("exe"))
				{
					base.kW("application/stream");
					return;
				}
			}
			else
			{
				if (inputFile.Length > 0)
				{
					base.kW(contentType);
					return;
				}
				base.kW("application/atom+xml");
			}
		}
		public void K(string url)
		{
			BuildHeaders();
			this.ApplyContentType();
			if (inputFile.Length > 0)
			{
				if (!new RBz(inputFile).w())
				{
					throw new RBi(303, "Cannot find file \"" + inputFile + "\".");
				}
				I(inputFile);
				this.jl(RHH.kzw);
				this.T(url);
				I("");
			}
			else
			{
				EnsureAtomNamespace();
				entry.v((RCi)this.namespaces.Clone());
				RBV buffer = new RBV();
				entry.hF(buffer);
				this.jl(buffer.h());
				this.T(url);
				S.fI(((RHH)this).u.X(dC()));
				entry = new iGQ(S.enw, S.enw.tg(), -1, S.bo());
				entries.Clear();
				entries.Add(new iGQ(S.enw, S.enw.tg(), -1, S.bo()));
			}
			data = dC();
		}
		public void c(string url)
		{
			BuildHeaders();
			this.ApplyContentType();
			if (inputFile.Length > 0)
			{
				if (!new RBz(inputFile).w())
				{
					throw new RBi(303, "Cannot find file \"" + inputFile + "\".");
				}
				I(inputFile);
				this.jl(RHH.kzw);
				Pr(url);
				I("");
			}
			else
			{
				EnsureAtomNamespace();
				entry.v((RCi)this.namespaces.Clone());
				RBV buffer = new RBV();
				entry.hF(buffer);
				this.jl(buffer.h());
				Pr(url);
				S.fI(((RHH)this).u.X(dC()));
				entry = new iGQ(S.enw, S.enw.tg(), -1, S.bo());
				entries.Clear();
				entries.Add(new iGQ(S.enw, S.enw.tg(), -1, S.bo()));
			}
			data = dC();
		}
		/// <summary>
		/// "/feed/title" is stripped to "title" for iGA.s; other absolute paths throw RBi 501, and
		/// an empty value removes the property.
		/// </summary>
		public void M(string propertyName, string value)
		{
			if (propertyName.StartsWith("/", StringComparison.Ordinal))
			{
				if (!propertyName.StartsWith("/feed/", StringComparison.Ordinal))
				{
					throw new RBi(u, "Invalid property name");
				}
				propertyName = RHz.IM(propertyName, "/feed/".Length);
			}
			feed.s(propertyName, value);
		}
		/// <summary>
		/// BuildFeed clears the modified flags, so the h() below returns the bytes just built; an
		/// IOException becomes RBi 304.
		/// </summary>
		public void z(string fileName)
		{
			this.BuildFeed();
			try
			{
				RCD stream = (RCD)(System.IO.Stream)new RCP((System.IO.Stream)(RCD)new RCB(fileName));
				byte[] bytes = h();
				stream.EN(bytes, 0, bytes.Length);
				stream.tG();
			}
			catch (System.IO.IOException)
			{
				throw new RBi(304, "Can't write to file \"" + fileName + "\".");
			}
		}
		/// <summary>
		/// Unlike ParseFeed, a root entry element is not handled, and data keeps the value tC set
		/// rather than the file's bytes.
		/// </summary>
		public void Dt(string fileName)
		{
			tC();
			SetModified(false);
			chg.fk(fileName);
			chg.Bj("/");
			this.namespaces = chg.bA();
			chg.Bj("/feed");
			feed.U(chg.enw);
			entries = new iGl(chg.enw);
			iNB child = chg.enw.tv();
			int index = 0;
			while (child != null)
			{
				if (RHz.It("entry", child.J()))
				{
					if (maxEntries == -1 || entries.T() < maxEntries)
					{
						entries.I(new iGQ(child, chg.enw, index, ""));
					}
				}
				index++;
				child = child.tB();
			}
			SetModified(false);
		}
		/// <summary>
		/// Unlike w, any non-empty reply is parsed, whatever its content type.
		/// </summary>
		public void DD(string url)
		{
			BuildHeaders();
			base.kW(contentType);
			this.kC(url);
			data = dC();
			if (data != null && data.Length != 0)
			{
				this.DA(data);
			}
		}
		/// <summary>
		/// The raw bytes stay in data; text is decoded without the utf8Bom prefix when RBV.B finds
		/// it.
		/// </summary>
		protected internal void DA(byte[] bytes)
		{
			tC();
			data = bytes;
			if (RBV.B(bytes, utf8Bom))
			{
				ParseFeed(((RHH)this).u.J(bytes, utf8Bom.Length, bytes.Length - utf8Bom.Length));
			}
			else
			{
				ParseFeed(((RHH)this).u.X(bytes));
			}
		}
		/// <summary>
		/// A document rooted at entry becomes a one-item list bound to that element, with feed left
		/// empty from tC; otherwise /feed is required. With maxEntries 2 and a feed of title, id
		/// and five entries, the list holds the entries at child indexes 2 and 3, but all five stay
		/// in the tree BuildFeed writes.
		/// </summary>
		private void ParseFeed(string xml)
		{
			SetModified(false);
			chg.fI(xml);
			chg.Bj("/");
			this.namespaces = chg.bA();
			if (chg.bT().Equals("entry"))
			{
				chg.Bj("/entry");
				entries = new iGl(chg.enw);
				entries.I(new iGQ(chg.enw, chg.enw, 0, ""));
			}
			else
			{
				try
				{
					chg.Bj("/feed");
				}
				catch (Exception)
				{
					throw new RBi("Invalid feed: feed element not found.");
				}
				feed.U(chg.enw);
				entries = new iGl(chg.enw);
				iNB child = chg.enw.tv();
				int index = 0;
				while (child != null)
				{
					if (RHz.It("entry", child.J()))
					{
						if (maxEntries == -1 || entries.T() < maxEntries)
						{
							entries.I(new iGQ(child, chg.enw, index, ""));
						}
					}
					index++;
					child = child.tB();
				}
			}
			SetModified(false);
		}
		/// <summary>
		/// Any declaration using the Atom URI or the "xmlns" prefix counts, so a different default
		/// namespace also keeps the Atom one from being added.
		/// </summary>
		private void EnsureAtomNamespace()
		{
			for (int i = 0; i < this.namespaces.T(); i++)
			{
				iNC ns = (iNC)this.namespaces.s(i);
				if ("http://www.w3.org/2005/Atom".Equals(ns.D()) || xmlnsPrefix.Equals(ns.B()))
				{
					return;
				}
			}
			this.namespaces.Add(new iNC("http://www.w3.org/2005/Atom", xmlnsPrefix));
		}
		/// <summary>
		/// An empty or "xmlns" prefix is written as a default xmlns declaration, others as
		/// xmlns:prefix; the feed tag carries only these, and its content comes from feed.mC.
		/// </summary>
		private void BuildFeed()
		{
			RBV buffer = new RBV();
			buffer.c("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<feed");
			EnsureAtomNamespace();
			for (int i = 0; i < this.namespaces.T(); i++)
			{
				iNC ns = (iNC)this.namespaces.s(i);
				buffer.q(" xmlns");
				if (ns.B().Length > 0 && !ns.B().Equals(xmlnsPrefix))
				{
					buffer.q(":");
					buffer.q(ns.B());
				}
				buffer.q("=\"");
				buffer.q(ns.D());
				buffer.q("\"");
			}
			buffer.q(">");
			feed.mC(buffer);
			buffer.q("\r\n</feed>");
			data = buffer.h();
			SetModified(false);
		}
		/// <summary>
		/// These overrides forward only when the owner given to the constructor was an iwO; mZ also
		/// runs the base handler first.
		/// </summary>
		public override void mj(int code, string message)
		{
			if (listener != null)
			{
				listener.FE(code, message);
			}
		}
		public override void yH(string name, int index, string value, string extra)
		{
			if (listener != null)
			{
				listener.S(name, index, value);
			}
		}
		public override void mZ(int code, string message)
		{
			base.mZ(code, message);
			if (listener != null)
			{
				listener.FQ(code, message);
			}
		}
		public override void CE(int connection)
		{
			if (listener != null)
			{
				listener.Ct(connection);
			}
		}
		public override void El(int connection, long count, byte[] text)
		{
			if (listener != null)
			{
				listener.CC(connection, count, dda[connection].T(count), text);
			}
		}
		public override void Cr(int connection)
		{
			if (listener != null)
			{
				listener.CF(connection);
			}
		}
		public override void FG(int code, string message)
		{
			if (listener != null)
			{
				listener.Fk(code, message);
			}
		}
		public override void FV(string field, string value)
		{
			if (listener != null)
			{
				listener.FP(field, value);
			}
		}
		public override void mH(string name, bool[] flags)
		{
			if (listener != null)
			{
				listener.Fd(name, flags);
			}
		}
		public override void FV(string encoded, string subject, string issuer, string status, string error, bool accept)
		{
			if (listener != null)
			{
				listener.y(encoded, subject, issuer, status, error, accept);
			}
		}
		public override void EC(string name, int index, string value)
		{
			if (listener != null)
			{
				listener.G(name, index, value);
			}
		}
		public override void H(int code, string name, string value)
		{
			if (listener != null)
			{
				listener.m(code, name, value);
			}
		}
	}
}
