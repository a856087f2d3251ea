/*
 * Serves as a base for header objects that keep their text form in u and rebuild it through Ol()
 * only when the dirty flag t is set. c(text, validate) loads text and lets OC parse it. The read
 * helpers pull named elements into RBx values or RCi lists under the lock on r. The setters mark
 * t, so the next B() call regenerates the text. The remaining helpers write indented XML tags into
 * an RBx builder, two spaces per level.
 */
using System;

namespace talvoria
{
	internal abstract class izH : iNz
	{
		/// <summary>
		/// Dirty flag: every setter here sets it, and it is cleared after regeneration in B() or
		/// after loading in c.
		/// </summary>
		protected internal bool t;

		protected internal string u = "";

		private string headerName = "";

		/// <summary>
		/// The allowed range is 0 to 1, and the default is i, which is 1.
		/// </summary>
		private int version = izH.i;

		protected internal const int hjs = 0;

		protected internal const int b = 1;

		protected internal const int y = 2;

		protected internal const int hjt = 0;

		protected internal const int i = 1;

		public izH(object owner, string headerName) : base((object)null, owner)
		{
			this.headerName = headerName;
		}

		protected internal abstract string Ol();

		protected internal abstract void OC();

		protected internal virtual void Om()
		{
		}

		/// <summary>
		/// Om runs first on every call, then Ol rebuilds u only if something changed since the last
		/// build.
		/// </summary>
		public string B()
		{
			lock (this.r)
			{
				this.Om();
				if (this.t)
				{
					this.u = this.Ol();
					this.t = false;
				}
				return this.u;
			}
		}

		public byte[] J()
		{
			return RHz.Hr(this.B());
		}

		protected internal int h()
		{
			this.CheckVersion();
			return this.version;
		}

		public void q(int value)
		{
			// The value is stored first and checked afterwards, and h() checks it again on each
			// read.
			this.version = value;
			this.CheckVersion();
		}

		private void CheckVersion()
		{
			if (this.version < 0 || this.version >= 2)
			{
				throw new RBi(3004, "Invalid RNIF version value.");
			}
		}

		public void c(string text, bool validate)
		{
			lock (this.r)
			{
				// t is cleared last, so a setter that OC calls cannot leave the loaded text marked
				// for rebuild.
				this.NS();
				this.fn(true);
				this.u = text;
				this.Si(text);
				this.OC();
				if (validate)
				{
					this.Nd();
				}
				this.t = false;
			}
		}

		protected internal bool M(string elementName, bool required)
		{
			lock (this.r)
			{
				// A missing optional element returns false, while a missing required one throws
				// 3007; a header named Preamble missing "Id" gives: Preamble header is missing the
				// required field "Id".
				if (this.Bo(elementName))
				{
					this.Bj(elementName);
					return true;
				}
				if (required)
				{
					string message = this.headerName + " header is missing the required field \"" + elementName + "\".";
					throw new RBi(3007, message);
				}
				return false;
			}
		}

		protected internal void L(RBx target, string elementName, bool required)
		{
			// A missing optional element sets the target to an empty string rather than leaving it
			// unchanged.
			target.q(this.M(elementName, required) ? this.FY() : "");
		}

		protected internal void a(RBx target, string elementName, string closingName, bool required)
		{
			// The closing element is always required, even when the opening one is optional.
			this.L(target, elementName, required);
			this.M(closingName, true);
		}

		protected internal void q(RCi list, string elementName, bool required)
		{
			list.Add((object)(this.M(elementName, required) ? this.FY() : ""));
		}

		protected internal void e(RCi list, string elementName, string closingName, bool required)
		{
			this.q(list, elementName, required);
			this.M(closingName, true);
		}

		protected internal string X(RCi list, int index)
		{
			// Indexes are 1-based, so index 3 reads list position 2, and a null entry reads as an
			// empty string.
			object item = list.v(index - 1);
			if (item == null)
			{
				return "";
			}
			return (string)item;
		}

		protected internal string o(RCi list, int index)
		{
			// Valid indexes run from 1 to the list count; 0 or count+1 throws 202.
			if (index < 1 || index > list.T())
			{
				throw new RBi(202, "Array property index out of bounds.");
			}
			return this.X(list, index);
		}

		protected internal void p(RCi list, int index, string value)
		{
			if (index < 1 || index > list.T())
			{
				throw new RBi(202, "Array property index out of bounds.");
			}
			list.Y((object)value, index - 1);
			this.t = true;
		}

		protected internal void I(RCi list, int count)
		{
			list.U(count);
			this.t = true;
		}

		protected internal bool B(RBx property)
		{
			// An empty property reads as false, and any other text is checked with v("Yes").
			if (property.n() == 0)
			{
				return false;
			}
			return property.v("Yes");
		}

		protected internal int c(RBx property)
		{
			if (property.n() == 0)
			{
				return 0;
			}
			return property.ii();
		}

		protected internal void B(RBx property, string value)
		{
			property.q(value);
			this.t = true;
		}

		protected internal void h(RBx property, bool value)
		{
			this.B(property, value ? "Yes" : "No");
		}

		protected internal void U(RBx property, int value)
		{
			this.B(property, value.ToString() ?? "");
		}

		protected internal void c(RBx builder, string tagName, int indent)
		{
			this.B(builder, tagName, "", indent, false);
		}

		protected internal void L(RBx builder, string tagName, int indent, bool newLine)
		{
			this.B(builder, tagName, "", indent, newLine);
		}

		/// <summary>
		/// Writes two spaces per indent level, then the tag, adding attributes only when
		/// T(attributes) is above zero: indent 2, tag A and attributes x="1" give four spaces, then
		/// &lt;A x="1"&gt;.
		/// </summary>
		protected internal void B(RBx builder, string tagName, string attributes, int indent, bool newLine)
		{
			for (int i = 0; i < indent; i++)
			{
				builder.f("  ");
			}
			builder.f("<" + tagName);
			if (this.T(attributes) > 0)
			{
				builder.f(" " + attributes);
			}
			builder.f(">" + (newLine ? RHH.d : ""));
		}

		protected internal void B(RBx builder, string tagName, int indent)
		{
			// A closing tag gets a trailing newline only when indented, so a top-level closing tag
			// ends without one.
			this.v(builder, tagName, indent, indent > 0);
		}

		protected internal void v(RBx builder, string tagName, int indent, bool newLine)
		{
			for (int i = 0; i < indent; i++)
			{
				builder.f("  ");
			}
			builder.f("</" + tagName + ">");
			if (newLine)
			{
				builder.f(RHH.d);
			}
		}

		protected internal void q(RBx builder, string tagName, RBx value, int indent)
		{
			this.B(builder, tagName, value.f(), indent);
		}

		protected internal void B(RBx builder, string tagName, string text, int indent)
		{
			this.T(builder, tagName, "", text, indent);
		}

		protected internal void T(RBx builder, string tagName, string attributes, string text, int indent)
		{
			// Opens without a newline and closes at indent 0, so a text element stays on one line.
			this.B(builder, tagName, attributes, indent, false);
			builder.f(text);
			this.v(builder, tagName, 0, true);
		}

		protected internal void n(RBx builder, string parentName, string childName, RBx value, int indent)
		{
			this.L(builder, parentName, childName, "", value, indent);
		}

		protected internal void L(RBx builder, string parentName, string childName, string attributes, RBx value, int indent)
		{
			// The parent tags sit at indent and the child one level deeper, on its own line.
			this.L(builder, parentName, indent, true);
			this.T(builder, childName, attributes, value.f(), indent + 1);
			this.B(builder, parentName, indent);
		}
	}
}
