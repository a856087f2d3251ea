/*
 * Holds one Atom feed entry as an element tree, and reads, edits and serializes it through paths
 * such as "author/name" or "link@href". The typed getters and setters all route through GetValue
 * or SetValue. The title, content, summary and rights setters also call SetKindAttribute, which
 * keeps a type attribute in step with a kind code cached in a field. Every successful edit sets
 * IsDirty, and GetXml rebuilds its cached text through WriteXml and WriteChildren only when
 * IsDirty is set or the cache is empty. LoadXml replaces the tree from text and, when the entry
 * has an index, also installs the new node in its parent at that index.
 */
using System;

namespace talvoria
{
    internal sealed class AtomEntry : RBk
    {
        /// <summary>
        /// Namespace passed to the parser in LoadXml and given to every child element that SetValue
        /// creates.
        /// </summary>
        public const string AtomNamespace = "http://www.w3.org/2005/Atom/";
        /// <summary>
        /// Kind codes 0 to 3. KindToString turns them into "text", "html", "xhtml" and
        /// "application/xml", ParseKind turns those strings back into codes, and WriteText uses the
        /// code to choose how element text is written.
        /// </summary>
        protected internal const int ContentKindText = 0;
        protected internal const int ContentKindHtml = 1;
        protected internal const int ContentKindXhtml = 2;
        protected internal const int ContentKindXml = 3;
        /// <summary>
        /// A slash separates nested element levels and an '@' names an attribute of the last
        /// element, so "link@href" is the href attribute of the link element.
        /// </summary>
        public const string AuthorEmail = "author/email";
        public const string AuthorName = "author/name";
        public const string AuthorUri = "author/uri";
        public const string CategoryLabel = "category@label";
        public const string CategoryScheme = "category@scheme";
        public const string CategoryTerm = "category@term";
        public const string Content = "content";
        public const string ContentType = "content@type";
        public const string ContributorEmail = "contributor/email";
        public const string ContributorName = "contributor/name";
        public const string ContributorUri = "contributor/uri";
        public const string Copyright = "copyright";
        public const string Created = "created";
        public const string Id = "id";
        public const string Issued = "issued";
        public const string LinkHref = "link@href";
        public const string LinkHrefLang = "link@hreflang";
        public const string LinkLength = "link@length";
        public const string LinkRel = "link@rel";
        public const string LinkTitle = "link@title";
        public const string LinkType = "link@type";
        public const string Modified = "modified";
        public const string Published = "published";
        public const string Rights = "rights";
        public const string RightsType = "rights@type";
        public const string Source = "source";
        public const string Summary = "summary";
        public const string SummaryType = "summary@type";
        public const string Title = "title";
        public const string TitleType = "title@type";
        public const string Updated = "updated";
        /// <summary>
        /// Kind codes stored by the SetXKind methods. The matching GetXKind methods return them
        /// only when the tree has no type attribute for that element.
        /// </summary>
        private int contentKind = 0;
        private int rightsKind = 0;
        private int summaryKind = 0;
        private int titleKind = 0;
        /// <summary>
        /// Root of the entry's element tree. Every path lookup and every write starts from here.
        /// </summary>
        protected internal iNB entryNode;
        private iNB parentNode = null;
        /// <summary>
        /// Position of this entry under its parent, where -1 means none. LoadXml installs the new
        /// node in the parent only when this is above -1.
        /// </summary>
        public int IndexInParent = -1;
        /// <summary>
        /// True while cachedXml may not match the tree. It starts true so that a new entry is
        /// serialized on its first GetXml call.
        /// </summary>
        public bool IsDirty = true;
        /// <summary>
        /// Last serialized or loaded text, which GetXml returns unchanged while IsDirty is false.
        /// </summary>
        private string cachedXml = "";
        /// <summary>
        /// Declarations that WriteXml writes as xmlns attributes on the entry start tag.
        /// </summary>
        private RCi namespaces = new RCi();
        public AtomEntry(string title) : this(title, "", "") { }
        public AtomEntry(string title, string content) : this(title, content, "") { }
        /// <summary>
        /// Starts from an empty entry, then applies each argument. An empty argument goes through
        /// the removal path in SetValue, so no element is kept for it.
        /// </summary>
        public AtomEntry(string title, string content, string link) : this(null as iNB, null as iNB, -1, "")
        {
            this.SetTitle(title);
            this.SetContent(content);
            this.SetLinkHref(link);
        }
        public AtomEntry() : this(null as iNB, null as iNB, -1, "") { }
        /// <summary>
        /// With no node given, a fresh "entry" node is created under parent. A non-empty xml is
        /// taken to match the node already, so IsDirty is cleared and GetXml can return that text
        /// without rebuilding it.
        /// </summary>
        public AtomEntry(iNB node, iNB parent, int index, string xml)
        {
            if (node == null)
            {
                node = new iNB(parent, "", "entry", "", "entry", new RCi(), new RCi(), -1, -1);
            }
            this.entryNode = node;
            this.parentNode = parent;
            this.IndexInParent = index;
            if (xml.Length > 0)
            {
                this.IsDirty = false;
            }

            this.cachedXml = xml;
        }
        public iNB GetEntryNode()
        {
            return this.entryNode;
        }
        public iNB GetParentNode()
        {
            return this.parentNode;
        }
        public void SetParentNode(iNB parent)
        {
            this.parentNode = parent;
        }
        public void SetNamespaces(RCi list)
        {
            this.namespaces = list;
        }
        /// <summary>
        /// Linear scan that compares each attribute's h() with name and returns the first match, or
        /// null when nothing matches.
        /// </summary>
        protected internal iNQ FindAttribute(RCi attributes, string name)
        {
            for (int i = 0; i < attributes.T(); i++)
            {
                if (((iNQ) attributes.v(i)).h().Equals(name))
                {
                    return (iNQ) attributes.v(i);
                }
            }

            return null;
        }
        /// <summary>
        /// For a path such as "content@type", looks up the element with a single rw call and parses
        /// its attribute into a kind code. Returns -1 when either the element or the attribute is
        /// missing, and the GetXKind methods read -1 as "use the cached field".
        /// </summary>
        public int GetKind(string path)
        {
            iNB node = this.entryNode;
            string attributeName = "";
            attributeName = RHz.IM(path, path.IndexOf("@", StringComparison.Ordinal) + 1);
            path = RHz.Nv(path, 0, path.IndexOf("@", StringComparison.Ordinal));
            node = node.rw(path);
            if (node == null || this.FindAttribute(node.j, attributeName) == null)
            {
                return -1;
            }

            return this.ParseKind(FindAttribute(node.j, attributeName).D());
        }
        /// <summary>
        /// Walks each part of path from the entry node and returns "" as soon as a step is missing.
        /// A part containing '@' after its first character sets the attribute name. The result is
        /// then that attribute's D(), or "" if the attribute is absent; without an attribute it is
        /// the element's aa(). For example, "author/name" descends into author and then into name.
        /// </summary>
        public string GetValue(string path)
        {
            string[] parts = RHz.IJ(path, "/");
            iNB node = this.entryNode;
            string attributeName = "";
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.IndexOf("@", StringComparison.Ordinal) > 0)
                {
                    attributeName = RHz.IM(part, part.IndexOf("@", StringComparison.Ordinal) + 1);
                    part = RHz.Nv(part, 0, part.IndexOf("@", StringComparison.Ordinal));
                }

                node = node.rw(part);
                if (node == null)
                {
                    return "";
                }
            }

            if (attributeName.Length > 0)
            {
                if (this.FindAttribute(node.j, attributeName) == null)
                {
                    return "";
                }

                return this.FindAttribute(node.j, attributeName).D();
            }

            return node.aa();
        }
        public string GetAuthorEmail()
        {
            return GetValue("author/email");
        }
        public string GetAuthorName()
        {
            return GetValue("author/name");
        }
        public string GetAuthorUri()
        {
            return GetValue("author/uri");
        }
        public string GetCategoryLabel()
        {
            return GetValue(CategoryLabel);
        }
        public string GetCategoryScheme()
        {
            return GetValue(CategoryScheme);
        }
        public string GetCategoryTerm()
        {
            return GetValue("category@term");
        }
        public string GetContent()
        {
            return GetValue("content");
        }
        /// <summary>
        /// A type attribute in the tree takes priority over the field, so a loaded entry reports
        /// its stored type even if SetContentKind was never called.
        /// </summary>
        public int GetContentKind()
        {
            int kind = GetKind("content@type");
            if (kind != -1)
            {
                return kind;
            }

            return this.contentKind;
        }
        public string GetContributorEmail()
        {
            return GetValue("contributor/email");
        }
        public string GetContributorName()
        {
            return GetValue("contributor/name");
        }
        public string GetContributorUri()
        {
            return GetValue("contributor/uri");
        }
        public string GetCopyright()
        {
            return GetValue("copyright");
        }
        public string GetCreated()
        {
            return GetValue(Created);
        }
        public string GetId()
        {
            return GetValue(Id);
        }
        public string GetIssued()
        {
            return GetValue("issued");
        }
        public string GetLinkHref()
        {
            return GetValue(LinkHref);
        }
        public string GetLinkHrefLang()
        {
            return GetValue("link@hreflang");
        }
        public string GetLinkLength()
        {
            return GetValue(AtomEntry.LinkLength);
        }
        public string GetLinkRel()
        {
            return GetValue("link@rel");
        }
        public string GetLinkTitle()
        {
            return GetValue("link@title");
        }
        public string GetLinkType()
        {
            return GetValue("link@type");
        }
        public string GetModified()
        {
            return GetValue("modified");
        }
        public string GetPublished()
        {
            return GetValue("published");
        }
        public string GetRights()
        {
            return GetValue("rights");
        }
        public int GetRightsKind()
        {
            // Same priority rule as GetContentKind: the tree attribute wins, and the field is the
            // fallback.
            int kind = GetKind(RightsType);
            if (kind != -1)
            {
                return kind;
            }

            return this.rightsKind;
        }
        public string GetSource()
        {
            return GetValue("source");
        }
        public string GetSummary()
        {
            return GetValue("summary");
        }
        public int GetSummaryKind()
        {
            int kind = GetKind(SummaryType);
            if (kind != -1)
            {
                return kind;
            }

            return this.summaryKind;
        }
        public string GetTitle()
        {
            return GetValue(Title);
        }
        public int GetTitleKind()
        {
            int kind = GetKind(TitleType);
            if (kind != -1)
            {
                return kind;
            }

            return this.titleKind;
        }
        public string GetUpdated()
        {
            return GetValue(Updated);
        }
        public void SetAuthorEmail(string value)
        {
            SetValue("author/email", value);
        }
        public void SetAuthorName(string value)
        {
            SetValue("author/name", value);
        }
        public void SetAuthorUri(string value)
        {
            SetValue("author/uri", value);
        }
        public void SetCategoryLabel(string value)
        {
            SetValue(CategoryLabel, value);
        }
        public void SetCategoryScheme(string value)
        {
            SetValue(CategoryScheme, value);
        }
        public void SetCategoryTerm(string value)
        {
            SetValue("category@term", value);
        }
        /// <summary>
        /// The value is written first so that GetContentKind can see an existing type attribute.
        /// Then the kind is applied to the element. An empty value passes remove as true, so
        /// SetKindAttribute calls rg on the element before it looks the element up.
        /// </summary>
        public void SetContent(string value)
        {
            SetValue("content", value);
            SetKindAttribute("content@type", this.GetContentKind(), value.Length == 0);
        }
        /// <summary>
        /// Storing the kind in the field keeps it when no content element exists yet. In that case
        /// SetKindAttribute returns without effect, and the next SetContent applies the stored
        /// kind.
        /// </summary>
        public void SetContentKind(int kind)
        {
            this.contentKind = kind;
            SetKindAttribute("content@type", kind, false);
        }
        public void SetContributorEmail(string value)
        {
            SetValue("contributor/email", value);
        }
        public void SetContributorName(string value)
        {
            SetValue("contributor/name", value);
        }
        public void SetContributorUri(string value)
        {
            SetValue("contributor/uri", value);
        }
        public void SetCopyright(string value)
        {
            SetValue("copyright", value);
        }
        public void SetCreated(string value)
        {
            SetValue(Created, value);
        }
        public void SetId(string value)
        {
            SetValue(Id, value);
        }
        public void SetIssued(string value)
        {
            SetValue("issued", value);
        }
        public void SetLinkHref(string value)
        {
            SetValue(LinkHref, value);
        }
        public void SetLinkHrefLang(string value)
        {
            SetValue("link@hreflang", value);
        }
        public void SetLinkLength(string value)
        {
            SetValue(AtomEntry.LinkLength, value);
        }
        public void SetLinkRel(string value)
        {
            SetValue("link@rel", value);
        }
        public void SetLinkTitle(string value)
        {
            SetValue("link@title", value);
        }
        public void SetLinkType(string value)
        {
            SetValue("link@type", value);
        }
        public void SetModified(string value)
        {
            SetValue("modified", value);
        }
        public void SetPublished(string value)
        {
            SetValue("published", value);
        }
        public void SetRights(string value)
        {
            SetValue("rights", value);
            SetKindAttribute(RightsType, this.GetRightsKind(), value.Length == 0);
        }
        public void SetRightsKind(int kind)
        {
            this.rightsKind = kind;
            SetKindAttribute(RightsType, kind, false);
        }
        public void SetSource(string value)
        {
            SetValue("source", value);
        }
        public void SetSummary(string value)
        {
            SetValue("summary", value);
            SetKindAttribute(SummaryType, this.GetSummaryKind(), value.Length == 0);
        }
        public void SetSummaryKind(int kind)
        {
            this.summaryKind = kind;
            SetKindAttribute(SummaryType, kind, false);
        }
        public void SetTitle(string value)
        {
            SetValue(Title, value);
            SetKindAttribute(TitleType, this.GetTitleKind(), value.Length == 0);
        }
        public void SetTitleKind(int kind)
        {
            this.titleKind = kind;
            SetKindAttribute(TitleType, kind, false);
        }
        public void SetUpdated(string value)
        {
            SetValue(Updated, value);
        }
        /// <summary>
        /// Finds the element named before '@' with one rw lookup and writes KindToString(kind) into
        /// the named attribute, adding the attribute if it is missing. When remove is set,
        /// entryNode.rg is called on the element part first. If the element is not found, nothing
        /// changes and IsDirty keeps its value. A kind outside 0 to 3 writes an empty string.
        /// </summary>
        void SetKindAttribute(string path, int kind, bool remove)
        {
            iNB node = this.entryNode;

            string attributeName = "";
            attributeName = RHz.IM(path, path.IndexOf("@", StringComparison.Ordinal) + 1);
            path = RHz.Nv(path, 0, path.IndexOf("@", StringComparison.Ordinal));
            if (remove)
            {
                this.entryNode.rg(path);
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
            attribute = this.FindAttribute(node.j, attributeName);
            if (attribute == null)
            {
                attribute = new iNQ(attributeName, "", "", this.KindToString(kind));
                node.j.Add(attribute);
            }
            else
            {
                attribute.J = this.KindToString(kind);
            }

            this.IsDirty = true;
        }
        /// <summary>
        /// An empty value is handed to RemoveValue, so setting "" deletes a value instead of
        /// storing an empty element. Otherwise every missing level is created in the Atom
        /// namespace, so deeper parts always have a parent. For example, SetValue("author/name",
        /// "x") on an empty entry creates author and then name under it. For an attribute path the
        /// attribute is updated or appended on the last element; otherwise the element text is set
        /// through rv.
        /// </summary>
        public void SetValue(string path, string value)
        {
            if (value.Length == 0)
            {
                this.RemoveValue(path);
                return;
            }

            string[] parts = RHz.IJ(path, "/");
            iNB node = this.entryNode;
            string attributeName = "";
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.IndexOf("@", StringComparison.Ordinal) > 0)
                {
                    attributeName = RHz.IM(part, part.IndexOf("@", StringComparison.Ordinal) + 1);
                    part = RHz.Nv(part, 0, part.IndexOf("@", StringComparison.Ordinal));
                }

                if (node.rw(part) != null)
                {
                    node = node.rw(part);
                }
                else
                {
                    // The new child is attached with U and then fetched back through rw, so the
                    // loop continues from the element as it now sits in the tree.
                    iNB child = new iNB();
                    child.L("", part, "http://www.w3.org/2005/Atom/");
                    node.U(child);
                    node = node.rw(part);
                }
            }

            if (attributeName.Length > 0)
            {
                iNQ attribute = null;
                attribute = this.FindAttribute(node.j, attributeName);
                if (attribute == null)
                {
                    attribute = new iNQ(attributeName, "", "", value);
                    node.j.Add(attribute);
                    this.IsDirty = true;
                    return;
                }

                attribute.J = value;
                this.IsDirty = true;
                return;
            }

            node.rv(value);
            this.IsDirty = true;
        }
        /// <summary>
        /// Descends like SetValue but returns silently at the first missing part, leaving IsDirty
        /// unchanged. For an attribute path only that attribute is removed, and a missing attribute
        /// is a no-op.
        /// </summary>
        void RemoveValue(string path)
        {
            string[] parts = RHz.IJ(path, "/");
            iNB node = this.entryNode;
            string attributeName = "";
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.IndexOf("@", StringComparison.Ordinal) > 0)
                {
                    attributeName = RHz.IM(part, part.IndexOf("@", StringComparison.Ordinal) + 1);
                    part = RHz.Nv(part, 0, part.IndexOf("@", StringComparison.Ordinal));
                }

                if (node.rw(part) != null)
                {
                    node = node.rw(part);
                }
                else
                {
                    return;
                }
            }

            if (attributeName.Length > 0)
            {
                iNQ attribute = null;
                attribute = this.FindAttribute(node.j, attributeName);
                if (attribute == null)
                {
                    return;
                }

                node.j.Remove(attribute);
            }

            // Climbs back up at most parts.Length levels and detaches each element whose tL() is
            // zero and whose attributes are empty or all named "type". The first element that
            // still holds something ends the climb. For example, removing "author/name" also
            // detaches author when name was its only child.
            for (int level = parts.Length - 1; level >= 0; level--)
            {
                if (node.tL() != 0 || (node.j.T() != 0 && !this.HasOnlyTypeAttributes(node.j)))
                {
                    break;
                }

                iNB emptyNode = node;
                node = node.tg();
                node.rs(emptyNode);
            }

            this.IsDirty = true;
        }
        /// <summary>
        /// Also returns true for an empty list. This lets a leftover type attribute fail to keep an
        /// otherwise empty element in the tree.
        /// </summary>
        bool HasOnlyTypeAttributes(RCi attributes)
        {
            bool onlyType = true;
            for (int i = 0; i < attributes.T(); i++)
            {
                if (!((iNQ) attributes.s(i)).h().Equals("type"))
                {
                    onlyType = false;
                }
            }

            return onlyType;
        }
        /// <summary>
        /// Returns "" when there is no entry node or when its tL() is zero. Otherwise the cache is
        /// reused unless it is stale or empty, and IsDirty is cleared afterwards.
        /// </summary>
        public string GetXml()
        {
            if (this.entryNode == null || this.entryNode.tL() == 0)
            {
                return "";
            }

            if (this.IsDirty || this.cachedXml == null || this.cachedXml.Length <= 0)
            {
                RBV writer = new RBV();
                this.WriteXml(writer);
                this.cachedXml = writer.q();
            }

            this.IsDirty = false;
            return this.cachedXml;
        }
        /// <summary>
        /// The parser is built around this entry, and its enw result becomes the new tree. When
        /// IndexInParent is above -1, parentNode must be set, because the new node is first
        /// installed there through h. The input text becomes the cache, so GetXml returns it
        /// verbatim until the next edit.
        /// </summary>
        public void LoadXml(string xml)
        {
            iNz parser = new iNz(this, new object());
            parser.p("http://www.w3.org/2005/Atom/");
            parser.X(xml, true, false);
            if (this.IndexInParent > -1)
            {
                this.parentNode.h(parser.enw, this.IndexInParent);
            }

            this.entryNode = parser.enw;
            this.cachedXml = xml;
            this.IsDirty = false;
        }
        /// <summary>
        /// With no parent, writes an XML declaration and places the entry at column zero. Inside a
        /// parent, it writes no declaration and indents the entry by one tab, with the children one
        /// tab deeper.
        /// </summary>
        public void WriteXml(RBV writer)
        {
            string indent = "";
            if (this.parentNode == null)
            {
                writer.q("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            }
            else
            {
                indent = "\t";
            }

            writer.q("\r\n" + indent + "<entry");
            // Each entry is written as xmlns, or as xmlns: followed by B() when B() is non-empty
            // and not "xmlns". D() is written as the quoted value.
            for (int i = 0; i < this.namespaces.T(); i++)
            {
                iNC ns = (iNC) this.namespaces.s(i);
                writer.q(" xmlns");
                if (ns.B().Length > 0 && !ns.B().Equals("xmlns"))
                {
                    writer.q(":");
                    writer.q(ns.B());
                }

                writer.q("=\"");
                writer.q(ns.D());
                writer.q("\"");
            }

            writer.q(">");
            this.WriteChildren(this.entryNode, writer, indent + "\t");
            writer.q("\r\n" + indent + "</entry>");
        }
        /// <summary>
        /// Recursive, adding one tab per level. Attribute values are escaped including quotes, and
        /// a non-empty v() is written as a prefix with a colon. An element with tL() zero and an
        /// empty aa() is self-closed. An element with children gets its closing tag on its own
        /// line. A text element is written inline through WriteText, with its closing tag on the
        /// same line.
        /// </summary>
        void WriteChildren(iNB node, RBV writer, string indent)
        {
            for (int i = 0; i < node.tL(); i++)
            {
                iNB child = node.ra(i);
                writer.q("\r\n" + indent + "<" + child.J());
                for (int k = 0; k < child.j.T(); k++)
                {
                    iNQ attribute = (iNQ) child.j.v(k);
                    string attributeName = attribute.v().Length > 0 ? attribute.v() + ":" + attribute.h() : attribute.h();
                    writer.q(" " + attributeName + "=\"" + EscapeXml(attribute.D(), true) + "\"");
                }

                if (child.tL() == 0 && child.aa().Length == 0)
                {
                    writer.q("/>");
                }
                else
                {
                    writer.q(">");
                    if (child.tL() > 0)
                    {
                        this.WriteChildren(child, writer, indent + "\t");
                        writer.q("\r\n" + indent + "</" + child.J() + ">");
                    }
                    else if (child.aa().Length > 0)
                    {
                        this.WriteText(child, writer);
                        writer.q("</" + child.J() + ">");
                    }
                }
            }
        }
        /// <summary>
        /// With no type attribute, or with kind text or html, the text is escaped, so html content
        /// comes out as escaped markup. Kind application/xml is written raw.
        /// </summary>
        void WriteText(iNB node, RBV writer)
        {
            if (this.FindAttribute(node.j, "type") == null)
            {
                writer.q(EscapeXml(node.aa(), false));
                return;
            }

            string type = this.FindAttribute(node.j, "type").D();
            switch (this.ParseKind(type))
            {
                case 0:
                case 1:
                    writer.q(EscapeXml(node.aa(), false));
                    break;
                // Xhtml text is wrapped in an XHTML div unless it contains "div" and its first ">"
                // is not before that "div". For example, "<p>a</p>" has no "div" and so gets
                // wrapped, while "<div>x</div>" has ">" at index 4 after "div" at index 1 and is
                // written as is.
                case 2:
                {
                    string text = node.aa();
                    if (text.IndexOf("div", StringComparison.Ordinal) < 0 ||
                        text.IndexOf(">", StringComparison.Ordinal) < text.IndexOf("div", StringComparison.Ordinal))
                    {
                        text = "<div xmlns=\"http://www.w3.org/1999/xhtml\">" + text + "</div>";
                    }

                    writer.q(text);
                    break;
                }
                case 3:
                default:
                    writer.q(node.aa());
                    break;
            }
        }

        /// <summary>
        /// Always replaces &lt;, &gt; and &amp;, and replaces " only when escapeQuotes is set;
        /// apostrophes pass through. With quotes enabled, a"b&lt;c becomes a&amp;quot;b&amp;lt;c.
        /// WriteChildren enables quotes for attribute values, and WriteText disables them for
        /// element text.
        /// </summary>
        static string EscapeXml(string text, bool escapeQuotes)
        {
            RCU builder = new RCU();
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                switch (ch)
                {
                    case '<':
                        builder.bO("&lt;");
                        break;
                    case '>':
                        builder.bO("&gt;");
                        break;
                    case '&':
                        builder.bO("&amp;");
                        break;
                    case '"':
                        if (escapeQuotes)
                        {
                            builder.bO("&quot;");
                        }
                        else
                        {
                            builder.bO(ch);
                        }

                        break;
                    default:
                        builder.bO(ch);
                        break;
                }
            }

            return builder.p();
        }
        /// <summary>
        /// Any code outside 0 to 3 maps to "".
        /// </summary>
        string KindToString(int kind)
        {
            switch (kind)
            {
                case 0:
                    return "text";
                case 1:
                    return "html";
                case 2:
                    return "xhtml";
                case 3:
                    return "application/xml";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Checks html, then xhtml, then application/xml, in that order. A type that matches none
        /// of them, including "", counts as text (0).
        /// </summary>
        int ParseKind(string type)
        {
            if (RHz.It(type, "html"))
            {
                return 1;
            }

            if (RHz.It(type, "xhtml"))
            {
                return 2;
            }

            if (RHz.It(type, "application/xml"))
            {
                return 3;
            }

            return 0;
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone shares the entryNode, parentNode
        /// and namespaces objects with the original, and tree edits through one show in the other.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
