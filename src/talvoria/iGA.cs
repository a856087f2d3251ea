/*
 * Holds Atom feed-level metadata as a tree of iNB nodes under root, read and written through path
 * strings such as "author/name" or "link@href": '/' steps into a child element and '@' names an
 * attribute of the last one. The named getters and setters forward fixed paths to p and s, and s
 * with an empty value removes the property instead. The type of content, rights, subtitle and
 * title is kept both in an int field and as a type attribute, and a present attribute wins. mC
 * writes root's children as XML for iGD, which writes the enclosing feed tag.
 */
using System;

namespace talvoria
{
	internal sealed class iGA : RBk
	{
		private const string EntryElement = "entry";
		/// <summary>
		/// Text-construct kinds; TypeName and ParseType map them to and from the attribute values
		/// "text", "html" and "xhtml".
		/// </summary>
		private const int TextType = 0;
		private const int HtmlType = 1;
		private const int XhtmlType = 2;
		public const string M = "author/email";
		public const string J = "author/name";
		public const string chn = "author/uri";
		public const string k = "category@label";
		public const string cho = "category@scheme";
		public const string chp = "category@term";
		public const string l = "content@type";
		public const string chq = "contributor/email";
		public const string e = "contributor/name";
		public const string N = "contributor/uri";
		public const string chr = "generator";
		public const string chs = "icon";
		public const string r = "id";
		public const string H = "link@href";
		public const string cht = "link@hreflang";
		public const string F = "link@length";
		public const string i = "link@rel";
		public const string Q = "link@title";
		public const string chu = "link@type";
		public const string b = "logo";
		public const string chv = "rights";
		public const string W = "rights@type";
		public const string chw = "subtitle";
		public const string S = "subtitle@type";
		public const string chx = "title";
		public const string MT = "title@type";
		public const string MM = "updated";
		/// <summary>
		/// Fallback types returned by the type getters when the element has no type attribute, and
		/// the value the text setters apply when they create the element.
		/// </summary>
		private int contentType;
		private int rightsType;
		private int subtitleType;
		private int titleType;
		private iNB root;
		/// <summary>
		/// Modified flag that iGD checks before rebuilding its output bytes; none of the setters in
		/// this class change it.
		/// </summary>
		public bool cic;
		public iGA()
		{
			// A fresh instance starts with an empty element named "feed" as root; iGD swaps in a
			// parsed feed element through U.
			this.root = new iNB();
			this.root.n("feed");
		}
		/// <summary>
		/// The given node is stored by reference, so later reads, writes and mC work directly on
		/// that tree.
		/// </summary>
		public void U(iNB node)
		{
			this.root = node;
		}
		public iNB Y()
		{
			return this.root;
		}
		/// <summary>
		/// Linear scan returning the first attribute whose h() equals name by exact ordinal
		/// comparison, or null; a later duplicate name is never found.
		/// </summary>
		protected internal iNQ L(RCi attributes, string name)
		{
			for (int index = 0; index < attributes.T(); index++)
			{
				if (((iNQ)attributes.v(index)).h().Equals(name))
				{
					return (iNQ)attributes.v(index);
				}
			}
			return null;
		}
		/// <summary>
		/// Handles only "element@attribute" with a single element level and needs the '@'; returns
		/// -1 when the element or the attribute is missing so callers fall back to their stored
		/// field.
		/// </summary>
		private int ReadType(string path)
		{
			iNB node = this.root;
			string attributeName = "";
			attributeName = RHz.IM(path, path.IndexOf("@", System.StringComparison.Ordinal) + 1);
			path = RHz.Nv(path, 0, path.IndexOf("@", System.StringComparison.Ordinal));
			node = node.rw(path);
			if (node == null || L(node.j, attributeName) == null)
			{
				return -1;
			}
			return ParseType(L(node.j, attributeName).D());
		}
		/// <summary>
		/// Walks the path from root segment by segment and returns the named attribute's value, or
		/// the final node's text when no attribute is named; a missing node or attribute yields ""
		/// rather than null.
		/// </summary>
		protected internal string p(string path)
		{
			string[] segments = RHz.IJ(path, "/");
			iNB node = this.root;
			string attributeName = "";
			for (int index = 0; index < segments.Length; index++)
			{
				string segment = segments[index];
				int atIndex = segment.IndexOf("@", StringComparison.Ordinal);
				if (atIndex > 0)
				{
					// A '[' right before the first '@' marks a predicate such as
					// "link[@rel='x']@href": that '@' belongs to the predicate, the next one
					// starts the attribute name, and the rest is resolved through RCk and M
					// instead of rw. Without a second '@' the segment is skipped and node stays
					// put.
					if (RHz.Nv(segment, atIndex - 1, atIndex) == "[")
					{
						if (segment.IndexOf("@", atIndex + 1, StringComparison.Ordinal) > atIndex)
						{
							atIndex = segment.IndexOf("@", atIndex + 1, StringComparison.Ordinal);
							attributeName = RHz.IM(segment, atIndex + 1);
							segment = RHz.Nv(segment, 0, atIndex);
							RCk nodePath = new RCk(segment, "/");
							if (nodePath.e() && node != null)
							{
								node = node.M(nodePath, false);
							}
						}
					}
					else
					{
						attributeName = RHz.IM(segment, atIndex + 1);
						segment = RHz.Nv(segment, 0, atIndex);
						node = node.rw(segment);
					}
				}
				else
				{
					node = node.rw(segment);
				}
				if (node == null)
				{
					return "";
				}
			}
			// attributeName keeps the attribute from the last segment that named one, so only the
			// final segment should carry '@'.
			if (attributeName.Length > 0)
			{
				if (L(node.j, attributeName) == null)
				{
					return "";
				}
				return L(node.j, attributeName).D();
			}
			return node.aa();
		}
		public string a()
		{
			return p(M);
		}
		public string I()
		{
			return p(J);
		}
		public string T()
		{
			return p("author/uri");
		}
		public string D()
		{
			return p(iGA.k);
		}
		public string X()
		{
			return p("category@scheme");
		}
		public string g()
		{
			return p("category@term");
		}
		/// <summary>
		/// The type getters prefer the stored type attribute and fall back to the field, so a type
		/// set before its element exists is still reported.
		/// </summary>
		public int L()
		{
			int type = ReadType(l);
			if (type != -1)
			{
				return type;
			}
			return contentType;
		}
		public string B()
		{
			return p("contributor/email");
		}
		public string h()
		{
			return p(iGA.e);
		}
		public string f()
		{
			return p(iGA.N);
		}
		public string o()
		{
			return p("generator");
		}
		public string s()
		{
			return p("icon");
		}
		public string c()
		{
			return p(r);
		}
		public string p()
		{
			return p("link@href");
		}
		public string z()
		{
			return p("link@hreflang");
		}
		public string Yu()
		{
			return p(F);
		}
		public string YY()
		{
			return p(iGA.i);
		}
		public string YN()
		{
			return p(iGA.Q);
		}
		public string YV()
		{
			return p("link@type");
		}
		public string Ym()
		{
			return p(b);
		}
		public string Ya()
		{
			return p("rights");
		}
		public int YE()
		{
			int type = ReadType("rights@type");
			if (type != -1)
			{
				return type;
			}
			return rightsType;
		}
		public string YI()
		{
			return p("subtitle");
		}
		public int YT()
		{
			int type = ReadType(S);
			if (type != -1)
			{
				return type;
			}
			return subtitleType;
		}
		public string YD()
		{
			return p("title");
		}
		public int YX()
		{
			int type = ReadType(MT);
			if (type != -1)
			{
				return type;
			}
			return titleType;
		}
		public string Yg()
		{
			return p(MM);
		}
		public void v(string value)
		{
			this.s("author/email", value);
		}
		public void s(string value)
		{
			this.s("author/name", value);
		}
		public void q(string value)
		{
			this.s("author/uri", value);
		}
		public void Y(string value)
		{
			this.s("category@label", value);
		}
		public void h(string value)
		{
			this.s("category@scheme", value);
		}
		public void mU(string value)
		{
			this.s("category@term", value);
		}
		/// <summary>
		/// The attribute is updated only if the content element already exists; otherwise the type
		/// waits in the field.
		/// </summary>
		public void mm(int type)
		{
			contentType = type;
			SetTypeAttribute("content@type", type, false);
		}
		public void mT(string value)
		{
			this.s("contributor/email", value);
		}
		public void ml(string value)
		{
			this.s("contributor/name", value);
		}
		public void mE(string value)
		{
			this.s("contributor/uri", value);
		}
		public void mb(string value)
		{
			this.s("generator", value);
		}
		public void mk(string value)
		{
			this.s("icon", value);
		}
		public void mj(string value)
		{
			this.s("id", value);
		}
		public void mp(string value)
		{
			this.s("link@href", value);
		}
		public void mW(string value)
		{
			this.s("link@hreflang", value);
		}
		public void mv(string value)
		{
			this.s("link@length", value);
		}
		public void mr(string value)
		{
			this.s("link@rel", value);
		}
		public void ms(string value)
		{
			this.s("link@title", value);
		}
		public void mx(string value)
		{
			this.s("link@type", value);
		}
		public void mq(string value)
		{
			this.s("logo", value);
		}
		public void mA(string value)
		{
			this.s("rights", value);
			// Reapplies the current type so newly created text gets a type attribute; an empty
			// value passes remove=true so the element is dropped.
			SetTypeAttribute("rights@type", YE(), value.Length == 0);
		}
		public void mN(int type)
		{
			rightsType = type;
			SetTypeAttribute("rights@type", type, false);
		}
		public void md(string value)
		{
			this.s("subtitle", value);
			SetTypeAttribute("subtitle@type", this.YT(), value.Length == 0);
		}
		public void mF(int type)
		{
			subtitleType = type;
			SetTypeAttribute("subtitle@type", type, false);
		}
		public void mi(string value)
		{
			this.s("title", value);
			// Example: mG(1) then mi("Hi"). No title existed, so mG only stored 1; mi creates the
			// element, YX finds no attribute and returns 1, and SetTypeAttribute adds type="html".
			SetTypeAttribute("title@type", YX(), value.Length == 0);
		}
		public void mG(int type)
		{
			titleType = type;
			SetTypeAttribute("title@type", type, false);
		}
		public void mO(string value)
		{
			this.s("updated", value);
		}
		/// <summary>
		/// Takes a single-level "element@attribute" path. With remove set, rg is called on root if
		/// rw still finds the element; after that, and whenever the element is absent, nothing is
		/// stored. An unknown type is written as "" by TypeName.
		/// </summary>
		private void SetTypeAttribute(string path, int type, bool remove)
		{
			iNB node = this.root;
			string attributeName = "";
			attributeName = RHz.IM(path, path.IndexOf("@", System.StringComparison.Ordinal) + 1);
			path = RHz.Nv(path, 0, path.IndexOf("@", System.StringComparison.Ordinal));
			if (remove && this.root.rw(path) != null)
			{
				this.root.rg(path);
			}
			if (node.rw(path) != null)
			{
				node = node.rw(path);
			}
			else
			{
				return;
			}
			iNQ attribute = null;
			attribute = L(node.j, attributeName);
			if (attribute == null)
			{
				attribute = new iNQ(attributeName, "", "", TypeName(type));
				node.j.Add(attribute);
				return;
			}
			attribute.J = TypeName(type);
		}
		/// <summary>
		/// Creates each missing element along the path, then sets the attribute (adding it if
		/// absent) or the node's text via rv; an empty value goes to RemoveProperty, so "" is never
		/// stored.
		/// </summary>
		public void s(string path, string value)
		{
			if (value.Length == 0)
			{
				this.RemoveProperty(path);
				return;
			}
			string[] segments = RHz.IJ(path, "/");
			iNB node = this.root;
			string attributeName = "";
			for (int index = 0; index < segments.Length; index++)
			{
				string segment = segments[index];
				if (segment.IndexOf("@", StringComparison.Ordinal) > 0)
				{
					attributeName = RHz.IM(segment, segment.IndexOf("@", StringComparison.Ordinal) + 1);
					segment = RHz.Nv(segment, 0, segment.IndexOf("@", StringComparison.Ordinal));
				}
				if (FindChild(segment, node) != null)
				{
					node = FindChild(segment, node);
				}
				else
				{
					// Elements made here get the namespace string shown, whereas those FindChild
					// creates for "name[n]" get an empty one.
					iNB child = new iNB();
					child.L("", segment, "http://www.w3.org/2005/Atom/");
					node.U(child);
					node = node.rw(segment);
				}
			}
			if (attributeName.Length > 0)
			{
				iNQ attribute = null;
				attribute = L(node.j, attributeName);
				if (attribute == null)
				{
					attribute = new iNQ(attributeName, "", "", value);
					node.j.Add(attribute);
					return;
				}
				attribute.J = value;
				return;
			}
			node.rv(value);
		}
		/// <summary>
		/// A missing element anywhere on the path ends the call with no change. Otherwise the named
		/// attribute is removed, then, at most once per segment, the current node is handed to rs
		/// on the node tg returns, stopping at the first node that still has children (tL) or
		/// attributes; without an attribute the element itself goes when it has neither, whatever
		/// its text.
		/// </summary>
		private void RemoveProperty(string path)
		{
			string[] segments = RHz.IJ(path, "/");
			iNB node = this.root;
			string attributeName = "";
			for (int index = 0; index < segments.Length; index++)
			{
				string segment = segments[index];
				if (segment.IndexOf("@", StringComparison.Ordinal) > 0)
				{
					attributeName = RHz.IM(segment, segment.IndexOf("@", StringComparison.Ordinal) + 1);
					segment = RHz.Nv(segment, 0, segment.IndexOf("@", StringComparison.Ordinal));
				}
				if (node.rw(segment) != null)
				{
					node = node.rw(segment);
				}
				else
				{
					return;
				}
			}
			if (attributeName.Length > 0)
			{
				iNQ attribute = null;
				attribute = L(node.j, attributeName);
				if (attribute == null)
				{
					return;
				}
				node.j.Remove(attribute);
			}
			for (int level = segments.Length - 1; level >= 0; level--)
			{
				if (node.tL() != 0 || node.j.T() != 0)
				{
					break;
				}
				iNB emptyNode = node;
				node = node.tg();
				node.rs(emptyNode);
			}
		}
		/// <summary>
		/// Resolves "name[n]" to the n-th child (1-based) for which D(name) holds, appending
		/// elements until there are n. For example, "link[3]" with one link child appends two and
		/// returns the last. An n below 1 returns null, and non-numeric bracket text makes
		/// int.Parse throw; plain names go to rw.
		/// </summary>
		private iNB FindChild(string name, iNB node)
		{
			if (name.IndexOf("[", StringComparison.Ordinal) > -1)
			{
				string elementName = RHz.Nv(name, 0, name.IndexOf("[", StringComparison.Ordinal));
				int position = 1;
				int wanted = int.Parse(RHz.Nv(name, name.IndexOf("[", StringComparison.Ordinal) + 1, name.Length - 1));
				bool found = false;
				for (int index = 0; index < node.tL(); index++)
				{
					iNB child = node.ra(index);
					if (child.D(elementName))
					{
						if (position == wanted)
						{
							found = true;
							node = child;
							break;
						}
						position++;
					}
				}
				if (!found)
				{
					iNB created = null;
					for (; position <= wanted; position++)
					{
						created = new iNB();
						created.L("", elementName, "");
						node.U(created);
					}
					node = created;
				}
			}
			else
			{
				node = node.rw(name);
			}
			return node;
		}
		/// <summary>
		/// Two passes put every non-entry child of root before all entry children, whatever their
		/// order in the tree; below root both passes let every child through.
		/// </summary>
		public void mC(RBV writer)
		{
			WriteChildren(this.root, writer, "\t", false);
			WriteChildren(this.root, writer, "\t", true);
		}
		private void WriteChildren(iNB parent, RBV writer, string indent, bool entriesOnly)
		{
			for (int index = 0; index < parent.tL(); index++)
			{
				iNB child = parent.ra(index);
				// At root, the first condition drops entry children in the metadata pass, and the
				// second keeps only entry children in the entries pass.
				if ((object)parent != (object)this.root || entriesOnly || !RHz.It("entry", child.J()))
				{
					if (!((object)parent == (object)this.root & entriesOnly) || RHz.It("entry", child.J()))
					{
						writer.q("\r\n" + indent + "<" + child.J());
						for (int attributeIndex = 0; attributeIndex < child.j.T(); attributeIndex++)
						{
							iNQ attribute = (iNQ)child.j.v(attributeIndex);
							string qualifiedName = ((attribute.v().Length <= 0) ? attribute.h() : attribute.v() + ":" + attribute.h());
							writer.q(" " + qualifiedName + "=\"" + EscapeXml(attribute.D(), true) + "\"");
						}
						// No children and no text gives a self-closing tag; when there are
						// children, any text on the node is not written.
						if (child.tL() == 0 && child.aa().Length == 0)
						{
							writer.q("/>");
						}
						else
						{
							writer.q(">");
							if (child.tL() > 0)
							{
								WriteChildren(child, writer, indent + "\t", entriesOnly);
								writer.q("\r\n" + indent + "</" + child.J() + ">");
							}
							else if (child.aa().Length > 0)
							{
								WriteText(child, writer);
								writer.q("</" + child.J() + ">");
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// A missing type, text and html are escaped, so html markup travels as escaped text. xhtml
		/// is written raw and wrapped in an XHTML div when there is no "div" or a '&gt;' comes
		/// before the first one. For example, "&lt;div&gt;hi&lt;/div&gt;" ('&gt;' at 4, "div" at 1)
		/// is left alone, while "&lt;p&gt;div&lt;/p&gt;" ('&gt;' at 2, "div" at 3) is wrapped.
		/// </summary>
		private void WriteText(iNB node, RBV writer)
		{
			if (L(node.j, "type") == null)
			{
				writer.q(EscapeXml(node.aa(), false));
				return;
			}
			string typeName = L(node.j, "type").D();
			int type = ParseType(typeName);
			if (type == TextType || type == HtmlType)
			{
				writer.q(EscapeXml(node.aa(), false));
				return;
			}
			if (type == XhtmlType)
			{
				string text = node.aa();
				if (text.IndexOf("div", StringComparison.Ordinal) < 0 || text.IndexOf(">", StringComparison.Ordinal) < text.IndexOf("div", StringComparison.Ordinal))
				{
					text = "<div xmlns=\"http://www.w3.org/1999/xhtml\">" + text + "</div>";
				}
				writer.q(text);
				return;
			}
			writer.q(node.aa());
		}
		/// <summary>
		/// Always escapes &lt;, &gt; and &amp;, and escapes double quotes only when asked, as for
		/// attribute values; apostrophes and all other characters pass through.
		/// </summary>
		private static string EscapeXml(string text, bool escapeQuotes)
		{
			RCU result = new RCU();
			for (int index = 0; index < text.Length; index++)
			{
				char current = text[index];
				switch (current)
				{
				case '<':
					result.bO("&lt;");
					break;
				case '>':
					result.bO("&gt;");
					break;
				case '&':
					result.bO("&amp;");
					break;
				case '"':
					if (escapeQuotes)
					{
						result.bO("&quot;");
					}
					else
					{
						result.bO(current);
					}
					break;
				default:
					result.bO(current);
					break;
				}
			}
			return result.p();
		}
		private string TypeName(int type)
		{
			switch (type)
			{
			case 0:
				return "text";
			case HtmlType:
				return "html";
			case XhtmlType:
				return "xhtml";
			default:
				return "";
			}
		}
		/// <summary>
		/// Anything not matched by RHz.It as html or xhtml, including "text" and "", maps to
		/// TextType.
		/// </summary>
		private int ParseType(string typeName)
		{
			if (RHz.It(typeName, "html"))
			{
				return HtmlType;
			}
			if (RHz.It(typeName, "xhtml"))
			{
				return XhtmlType;
			}
			return 0;
		}
		/// <summary>
		/// MemberwiseClone copies fields shallowly, so the clone shares root and its node tree with
		/// this instance.
		/// </summary>
		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
