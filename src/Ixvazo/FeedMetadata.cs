/*
 * Keeps feed-level Atom metadata as children of one feed XmlNode, read and written through short
 * paths of slash-separated element names whose last part may end in "@name" to address an
 * attribute. Reads walk the tree without changing it and give "" for anything missing. Writes
 * create missing elements on the way, and an empty value instead removes the target and prunes
 * elements left empty. The type attributes of title, subtitle, rights and content are backed by
 * stored kinds that apply whenever the attribute is absent. WriteFeed serializes everything under
 * the root, metadata first and entry elements after it.
 */
using System;

namespace Ixvazo {

    /// <summary>
    /// Feed-level metadata of an Atom document, kept as an XML tree and addressed by short paths
    /// such as "author/name" or "link@href".
    /// </summary>
    internal sealed class FeedMetadata : AtomBase {

        /// <summary>
        /// Compared without regard to case against child local names, so WriteChildren can separate
        /// entries from metadata directly under the root.
        /// </summary>
        private const string EntryName = "entry";
        /// <summary>
        /// Text kinds. KindToString and ParseKind map them to and from the type attribute values
        /// "text", "html" and "xhtml"; any other attribute value parses as KindText.
        /// </summary>
        private const int KindText = 0;
        private const int KindHtml = 1;
        private const int KindXhtml = 2;

        /// <summary>
        /// Paths for GetPathValue and SetPathValue: "author/name" is the name child of the root's
        /// author child, and "link@href" is the href attribute of the first link child.
        /// </summary>
        public const string AuthorEmailPath = "author/email";
        public const string AuthorNamePath = "author/name";
        public const string AuthorUriPath = "author/uri";
        public const string CategoryLabelPath = "category@label";
        public const string CategorySchemePath = "category@scheme";
        public const string CategoryTermPath = "category@term";
        public const string ContentTypePath = "content@type";
        public const string ContributorEmailPath = "contributor/email";
        public const string ContributorNamePath = "contributor/name";
        public const string ContributorUriPath = "contributor/uri";
        public const string GeneratorPath = "generator";
        public const string IconPath = "icon";
        public const string IdPath = "id";
        public const string LinkHrefPath = "link@href";
        public const string LinkHreflangPath = "link@hreflang";
        public const string LinkLengthPath = "link@length";
        public const string LinkRelPath = "link@rel";
        public const string LinkTitlePath = "link@title";
        public const string LinkTypePath = "link@type";
        public const string LogoPath = "logo";
        public const string RightsPath = "rights";
        public const string RightsTypePath = "rights@type";
        public const string SubtitlePath = "subtitle";
        public const string SubtitleTypePath = "subtitle@type";
        public const string TitlePath = "title";
        public const string TitleTypePath = "title@type";
        public const string UpdatedPath = "updated";

        /// <summary> Text kinds set for content, rights, subtitle and title. </summary>
        private int contentKind;
        private int rightsKind;
        private int subtitleKind;
        private int titleKind;

        /// <summary> The feed element. </summary>
        private XmlNode root;

        /// <summary> Whether the metadata changed since the feed was last built or loaded. </summary>
        public bool PendingChanges;

        /// <summary>
        /// A fresh root named "feed" with no children, so every text getter returns "" and every
        /// kind getter returns its stored kind until something is set.
        /// </summary>
        public FeedMetadata() {
            root = new XmlNode();
            root.SetValue("feed");
        }

        /// <summary>
        /// The client passes the parsed feed element here; reads and writes then act directly on
        /// that parsed tree, the same node the client's entry list is built on.
        /// </summary>
        public void SetRoot(XmlNode node) {
            root = node;
        }

        public XmlNode GetRoot() {
            return root;
        }

        /// <summary> Returns the attribute with the given name, or null. </summary>
        protected internal XmlAttribute FindAttribute(ObjectList attributes, string name) {
            // Compares only the attribute name, with case-sensitive string equality, and returns
            // the first hit, so a later duplicate name is never reached.
            for (int i = 0; i < attributes.Size(); i++) {
                if (((XmlAttribute) attributes.ItemAt(i)).GetName().Equals(name)) {
                    return (XmlAttribute) attributes.ItemAt(i);
                }
            }
            return null;
        }

        /// <summary> Reads the text kind stored in an attribute such as "title@type", or -1 if absent. </summary>
        private int GetKindAt(string path) {
            // For "title@type" the attribute is "type" and the element "title", looked up only as
            // a direct child of the root; the path must contain "@", as the four callers' paths
            // do.
            string attributeName = StringHelper.SubstringFrom(path, path.IndexOf("@", StringComparison.Ordinal) + 1);
            string elementName = StringHelper.SubstringRange(path, 0, path.IndexOf("@", StringComparison.Ordinal));
            XmlNode node = root.FindChild(elementName);
            // -1 makes the kind getters fall back to their stored field; a present attribute
            // always wins, including one that came from a loaded document.
            if (node == null || FindAttribute(node.attributes, attributeName) == null) {
                return -1;
            }
            // E.g. type="HTML" gives KindHtml because ParseKind ignores case, and type="foo" gives
            // KindText.
            return ParseKind(FindAttribute(node.attributes, attributeName).GetValue());
        }

        /// <summary> Reads the element text or attribute value at the given path, or "" if absent. </summary>
        protected internal string GetPathValue(string path) {
            // Each part moves one level down via FindChild, so "author/name" visits author, then
            // its name child; the first missing step ends the walk with "".
            string[] parts = StringHelper.Split(path, "/");
            XmlNode node = root;
            string attributeName = "";
            for (int i = 0; i < parts.Length; i++) {
                string part = parts[i];
                // Only an "@" after the first character counts; a part starting with "@" is looked
                // up as an element name as it stands.
                int at = part.IndexOf("@", StringComparison.Ordinal);
                if (at > 0) {
                    // In a part such as "link[@rel]@href" the first "@" follows "[", so the
                    // attribute name comes from the second "@" and the bracketed remainder is
                    // resolved by SelectPath from the current node; without a second "@" the part
                    // leaves the node where it is.
                    if (StringHelper.SubstringRange(part, at - 1, at) == "[") {
                        if (part.IndexOf("@", at + 1, StringComparison.Ordinal) > at) {
                            at = part.IndexOf("@", at + 1, StringComparison.Ordinal);
                            attributeName = StringHelper.SubstringFrom(part, at + 1);
                            part = StringHelper.SubstringRange(part, 0, at);
                            PathQuery query = new PathQuery(part, "/");
                            if (query.HasTokens() && node != null) {
                                node = node.SelectPath(query, false);
                            }
                        }
                    } else {
                        // Plain "name@attr": the element before "@" is found as a child, and the
                        // attribute is read once the loop ends.
                        attributeName = StringHelper.SubstringFrom(part, at + 1);
                        part = StringHelper.SubstringRange(part, 0, at);
                        node = node.FindChild(part);
                    }
                } else {
                    node = node.FindChild(part);
                }
                if (node == null) {
                    return "";
                }
            }
            // With an attribute name the element's text is ignored; a missing attribute also
            // yields "", so callers cannot tell absent from empty.
            if (attributeName.Length > 0) {
                XmlAttribute attribute = FindAttribute(node.attributes, attributeName);
                if (attribute == null) {
                    return "";
                }
                return attribute.GetValue();
            }
            // Element text lives in the annotation, which is where SetPathValue stores it.
            return node.GetAnnotation();
        }

        public string GetAuthorEmail() {
            return GetPathValue(AuthorEmailPath);
        }

        public string GetAuthorName() {
            return GetPathValue(AuthorNamePath);
        }

        public string GetAuthorUri() {
            return GetPathValue(AuthorUriPath);
        }

        public string GetCategoryLabel() {
            return GetPathValue(CategoryLabelPath);
        }

        public string GetCategoryScheme() {
            return GetPathValue(CategorySchemePath);
        }

        public string GetCategoryTerm() {
            return GetPathValue(CategoryTermPath);
        }

        /// <summary>
        /// All four kind getters work alike: the type attribute in the tree first, then the value
        /// last given to the matching kind setter, which is KindText if none was given.
        /// </summary>
        public int GetContentKind() {
            int kind = this.GetKindAt(ContentTypePath);
            if (kind != -1) {
                return kind;
            }
            return contentKind;
        }

        public string GetContributorEmail() {
            return GetPathValue(ContributorEmailPath);
        }

        public string GetContributorName() {
            return GetPathValue(ContributorNamePath);
        }

        public string GetContributorUri() {
            return GetPathValue(ContributorUriPath);
        }

        public string GetGenerator() {
            return GetPathValue(GeneratorPath);
        }

        public string GetIcon() {
            return GetPathValue(IconPath);
        }

        public string GetId() {
            return GetPathValue(IdPath);
        }

        public string GetLinkHref() {
            return GetPathValue(LinkHrefPath);
        }

        public string GetLinkHreflang() {
            return GetPathValue(LinkHreflangPath);
        }

        public string GetLinkLength() {
            return GetPathValue(LinkLengthPath);
        }

        public string GetLinkRel() {
            return GetPathValue(LinkRelPath);
        }

        public string GetLinkTitle() {
            return GetPathValue(LinkTitlePath);
        }

        public string GetLinkType() {
            return GetPathValue(LinkTypePath);
        }

        public string GetLogo() {
            return GetPathValue(LogoPath);
        }

        public string GetRights() {
            return GetPathValue(RightsPath);
        }

        public int GetRightsKind() {
            int kind = this.GetKindAt(RightsTypePath);
            if (kind != -1) {
                return kind;
            }
            return rightsKind;
        }

        public string GetSubtitle() {
            return GetPathValue(SubtitlePath);
        }

        public int GetSubtitleKind() {
            int kind = this.GetKindAt(SubtitleTypePath);
            if (kind != -1) {
                return kind;
            }
            return subtitleKind;
        }

        public string GetTitle() {
            return GetPathValue(TitlePath);
        }

        public int GetTitleKind() {
            int kind = this.GetKindAt(TitleTypePath);
            if (kind != -1) {
                return kind;
            }
            return titleKind;
        }

        public string GetUpdated() {
            return GetPathValue(UpdatedPath);
        }

        public void SetAuthorEmail(string value) {
            SetPathValue(AuthorEmailPath, value);
        }

        public void SetAuthorName(string value) {
            SetPathValue(AuthorNamePath, value);
        }

        public void SetAuthorUri(string value) {
            SetPathValue(AuthorUriPath, value);
        }

        public void SetCategoryLabel(string value) {
            SetPathValue(CategoryLabelPath, value);
        }

        public void SetCategoryScheme(string value) {
            SetPathValue(CategorySchemePath, value);
        }

        public void SetCategoryTerm(string value) {
            SetPathValue(CategoryTermPath, value);
        }

        /// <summary>
        /// The kind is stored even when no content element exists; SetKindAttribute then writes
        /// nothing, and GetContentKind reports the stored kind.
        /// </summary>
        public void SetContentKind(int kind) {
            contentKind = kind;
            SetKindAttribute(ContentTypePath, kind, false);
        }

        public void SetContributorEmail(string value) {
            SetPathValue(ContributorEmailPath, value);
        }

        public void SetContributorName(string value) {
            SetPathValue(ContributorNamePath, value);
        }

        public void SetContributorUri(string value) {
            SetPathValue(ContributorUriPath, value);
        }

        public void SetGenerator(string value) {
            SetPathValue(GeneratorPath, value);
        }

        public void SetIcon(string value) {
            SetPathValue(IconPath, value);
        }

        public void SetId(string value) {
            SetPathValue(IdPath, value);
        }

        public void SetLinkHref(string value) {
            SetPathValue(LinkHrefPath, value);
        }

        public void SetLinkHreflang(string value) {
            SetPathValue(LinkHreflangPath, value);
        }

        public void SetLinkLength(string value) {
            SetPathValue(LinkLengthPath, value);
        }

        public void SetLinkRel(string value) {
            SetPathValue(LinkRelPath, value);
        }

        public void SetLinkTitle(string value) {
            SetPathValue(LinkTitlePath, value);
        }

        public void SetLinkType(string value) {
            SetPathValue(LinkTypePath, value);
        }

        public void SetLogo(string value) {
            SetPathValue(LogoPath, value);
        }

        public void SetRights(string value) {
            SetPathValue(RightsPath, value);
            // The type attribute is rewritten from GetRightsKind after the text changes, so a kind
            // set before the element existed lands on the new element; an empty value removes the
            // element together with its type attribute.
            SetKindAttribute(RightsTypePath, this.GetRightsKind(), value.Length == 0);
        }

        public void SetRightsKind(int kind) {
            rightsKind = kind;
            SetKindAttribute(RightsTypePath, kind, false);
        }

        public void SetSubtitle(string value) {
            SetPathValue(SubtitlePath, value);
            SetKindAttribute(SubtitleTypePath, GetSubtitleKind(), value.Length == 0);
        }

        public void SetSubtitleKind(int kind) {
            subtitleKind = kind;
            SetKindAttribute(SubtitleTypePath, kind, false);
        }

        public void SetTitle(string value) {
            SetPathValue(TitlePath, value);
            // E.g. SetTitleKind(1) on an empty feed stores 1 but writes nothing; SetTitle("x")
            // then creates title, GetTitleKind finds no attribute and returns 1, and type="html"
            // is added. SetTitle("") removes title even when it carries a type attribute, which
            // RemovePath alone keeps.
            SetKindAttribute(TitleTypePath, this.GetTitleKind(), value.Length == 0);
        }

        public void SetTitleKind(int kind) {
            titleKind = kind;
            SetKindAttribute(TitleTypePath, kind, false);
        }

        public void SetUpdated(string value) {
            SetPathValue(UpdatedPath, value);
        }

        /// <summary>
        /// Writes the text kind into an attribute such as "title@type" of an existing element;
        /// removes the element first when asked to.
        /// </summary>
        private void SetKindAttribute(string path, int kind, bool removeElement) {
            // Acts only on an element that already exists directly under the root and never
            // creates one, so the attribute appears only once the element's text has been set.
            XmlNode node = root;
            string attributeName = StringHelper.SubstringFrom(path, path.IndexOf("@", StringComparison.Ordinal) + 1);
            path = StringHelper.SubstringRange(path, 0, path.IndexOf("@", StringComparison.Ordinal));
            // Removal comes before the lookup, so with removeElement set the lookup fails and
            // nothing more is written.
            if (removeElement && root.FindChild(path) != null) {
                root.RemoveByName(path);
            }
            if (node.FindChild(path) != null) {
                node = node.FindChild(path);
            } else {
                return;
            }
            XmlAttribute attribute = FindAttribute(node.attributes, attributeName);
            if (attribute == null) {
                // A kind other than 0, 1 or 2 is written as an empty type value, which ParseKind
                // later reads back as KindText.
                attribute = new XmlAttribute(attributeName, "", "", KindToString(kind));
                node.attributes.Add((object) attribute);
                return;
            }
            attribute.Value = KindToString(kind);
        }

        /// <summary> Sets the element text or attribute at the given path, creating elements as needed; an empty value removes it. </summary>
        public void SetPathValue(string path, string value) {
            // An empty value is a delete request: RemovePath drops the attribute or element and
            // any ancestors it leaves empty.
            if (value.Length == 0) {
                RemovePath(path);
                return;
            }
            string[] parts = StringHelper.Split(path, "/");
            XmlNode node = root;
            string attributeName = "";
            for (int i = 0; i < parts.Length; i++) {
                string part = parts[i];
                // The text after the first "@" becomes the attribute name and is applied after the
                // loop, so "link@href" walks to link and then sets href on it.
                if (part.IndexOf("@", StringComparison.Ordinal) > 0) {
                    attributeName = StringHelper.SubstringFrom(part, part.IndexOf("@", StringComparison.Ordinal) + 1);
                    part = StringHelper.SubstringRange(part, 0, part.IndexOf("@", StringComparison.Ordinal));
                }
                // FindOrCreateChild resolves "name[n]" parts itself; null comes back when a plain
                // name has no match, or for a position below 1, and the element is then created
                // here.
                XmlNode child = FindOrCreateChild(part, node);
                if (child != null) {
                    node = child;
                } else {
                    // The new element takes the part as its local name, is appended after existing
                    // children, and is fetched back with FindChild so the walk continues from it.
                    XmlNode created = new XmlNode();
                    created.SetName("", part, "http://www.w3.org/2005/Atom/");
                    node.AppendChild(created);
                    node = node.FindChild(part);
                }
            }
            // Setting an attribute leaves the element's text alone, and setting text leaves its
            // attributes alone.
            if (attributeName.Length > 0) {
                XmlAttribute attribute = FindAttribute(node.attributes, attributeName);
                if (attribute == null) {
                    attribute = new XmlAttribute(attributeName, "", "", value);
                    node.attributes.Add((object) attribute);
                    return;
                }
                attribute.Value = value;
                return;
            }
            // Replaces the element text; WriteContent later escapes or wraps it according to the
            // element's type attribute.
            node.SetAnnotation(value);
        }

        /// <summary> Removes the attribute at the given path and then every element on the path left empty. </summary>
        private void RemovePath(string path) {
            // Walks without creating anything; if any element on the path is missing there is
            // nothing to remove and the method returns.
            string[] parts = StringHelper.Split(path, "/");
            XmlNode node = root;
            string attributeName = "";
            for (int i = 0; i < parts.Length; i++) {
                string part = parts[i];
                if (part.IndexOf("@", StringComparison.Ordinal) > 0) {
                    attributeName = StringHelper.SubstringFrom(part, part.IndexOf("@", StringComparison.Ordinal) + 1);
                    part = StringHelper.SubstringRange(part, 0, part.IndexOf("@", StringComparison.Ordinal));
                }
                if (node.FindChild(part) != null) {
                    node = node.FindChild(part);
                } else {
                    return;
                }
            }
            // A named attribute that is absent stops the method before pruning, so an element is
            // never dropped for lacking the attribute being removed.
            if (attributeName.Length > 0) {
                XmlAttribute attribute = FindAttribute(node.attributes, attributeName);
                if (attribute == null) {
                    return;
                }
                node.attributes.Remove((object) attribute);
            }
            // Climbs at most one level per path part, so the root itself is never removed. An
            // element is detached only with no children and no attributes; its text does not keep
            // it. E.g. removing "author/name" drops name, then author if it has no other children
            // or attributes.
            for (int i = parts.Length - 1; i >= 0; i--) {
                if (node.GetChildCount() != 0 || node.attributes.Size() != 0) {
                    break;
                }
                XmlNode empty = node;
                node = node.GetParent();
                node.RemoveChild(empty);
            }
        }

        /// <summary>
        /// Finds the named child; a name such as "link[2]" picks the n-th child of that name
        /// and appends as many as are missing.
        /// </summary>
        private XmlNode FindOrCreateChild(string name, XmlNode parent) {
            // "link[2]" means the second link child, counted from 1; the text between "[" and the
            // last character must parse as an integer, otherwise int.Parse throws.
            if (name.IndexOf("[", StringComparison.Ordinal) > -1) {
                string baseName = StringHelper.SubstringRange(name, 0, name.IndexOf("[", StringComparison.Ordinal));
                int position = 1;
                int wanted = int.Parse(StringHelper.SubstringRange(name, name.IndexOf("[", StringComparison.Ordinal) + 1, name.Length - 1));
                bool found = false;
                // The position advances only on children whose names match, so other elements in
                // between do not affect the count.
                for (int i = 0; i < parent.GetChildCount(); i++) {
                    XmlNode child = parent.ChildAt(i);
                    if (child.MatchesName(baseName)) {
                        if (position == wanted) {
                            found = true;
                            parent = child;
                            break;
                        }
                        position++;
                    }
                }
                // Appends the missing elements up to the wanted position and returns the last one.
                // E.g. with one link and "link[3]", the scan ends at position 2, two links are
                // appended and the second of them is returned. A position below 1 appends nothing
                // and returns null.
                if (!found) {
                    XmlNode created = null;
                    for (; position <= wanted; position++) {
                        created = new XmlNode();
                        created.SetName("", baseName, "");
                        parent.AppendChild(created);
                    }
                    parent = created;
                }
            } else {
                // A plain name gives the first child with that name, or null.
                parent = parent.FindChild(name);
            }
            return parent;
        }

        /// <summary> Writes the feed's elements, the entries last. </summary>
        public void WriteFeed(ByteBuffer2 output) {
            // Two passes over the root put all metadata elements before all entry elements in the
            // output, whatever their order in the tree.
            WriteChildren(root, output, "\t", false);
            WriteChildren(root, output, "\t", true);
        }

        /// <summary>
        /// Writes the children of a node; directly under the feed element only entries are written
        /// when entriesOnly is set, and only the other elements otherwise.
        /// </summary>
        private void WriteChildren(XmlNode parent, ByteBuffer2 output, string indent, bool entriesOnly) {
            for (int i = 0; i < parent.GetChildCount(); i++) {
                XmlNode child = parent.ChildAt(i);
                bool isEntry = StringHelper.EqualsIgnoreCase(EntryName, child.GetLocalName());
                // The entry filter applies only directly under the root; deeper down every child
                // is written, so an entry's children appear in full.
                if (ReferenceEquals(parent, root) && entriesOnly != isEntry) {
                    continue;
                }
                // Elements are written by local name without prefix or namespace declaration;
                // attributes keep their prefix, and their values are escaped with quotes included
                // because they sit inside double quotes.
                output.Append("\r\n" + indent + "<" + child.GetLocalName());
                for (int j = 0; j < child.attributes.Size(); j++) {
                    XmlAttribute attribute = (XmlAttribute) child.attributes.ItemAt(j);
                    string attributeName = attribute.GetPrefix().Length > 0 ? attribute.GetPrefix() + ":" + attribute.GetName() : attribute.GetName();
                    output.Append(" " + attributeName + "=\"" + EscapeXml(attribute.GetValue(), true) + "\"");
                }
                // An element with neither children nor text is self-closed, e.g. <link href="x"/>.
                if (child.GetChildCount() == 0 && child.GetAnnotation().Length == 0) {
                    output.Append("/>");
                } else {
                    output.Append(">");
                    // Child elements take precedence, so an element's text is not written when it
                    // also has children. Nested elements go one tab deeper and close on their own
                    // line, while text-only elements close on the same line.
                    if (child.GetChildCount() > 0) {
                        WriteChildren(child, output, indent + "\t", entriesOnly);
                        output.Append("\r\n" + indent + "</" + child.GetLocalName() + ">");
                    } else if (child.GetAnnotation().Length > 0) {
                        WriteContent(child, output);
                        output.Append("</" + child.GetLocalName() + ">");
                    }
                }
            }
        }

        /// <summary> Writes the text of an element according to its type attribute. </summary>
        private void WriteContent(XmlNode node, ByteBuffer2 output) {
            // Without a type attribute the text is escaped as plain text.
            XmlAttribute typeAttribute = FindAttribute(node.attributes, "type");
            if (typeAttribute == null) {
                output.Append(EscapeXml(node.GetAnnotation(), false));
                return;
            }
            int kind = ParseKind(typeAttribute.GetValue());
            // html content is escaped too, so its markup travels as entity-encoded text, not as
            // child elements.
            if (kind == KindText || kind == KindHtml) {
                output.Append(EscapeXml(node.GetAnnotation(), false));
            } else if (kind == KindXhtml) {
                string text = node.GetAnnotation();
                // xhtml text is written raw and wrapped in an XHTML div unless it contains "div"
                // with no ">" before the first "div". E.g. "<p>hi</p>" is wrapped; "<div>hi</div>"
                // is not, since its first ">" follows "div"; "<p><div>" is wrapped, as ">" at
                // index 2 comes before "div" at index 4.
                if (text.IndexOf("div", StringComparison.Ordinal) < 0 || text.IndexOf(">", StringComparison.Ordinal) < text.IndexOf("div", StringComparison.Ordinal)) {
                    text = "<div xmlns=\"http://www.w3.org/1999/xhtml\">" + text + "</div>";
                }
                output.Append(text);
            } else {
                output.Append(node.GetAnnotation());
            }
        }

        /// <summary> Escapes the XML special characters, quotes only when asked to. </summary>
        private static string EscapeXml(string text, bool escapeQuotes) {
            // <, > and & are always replaced; the double quote only for attribute values. All
            // other characters, the apostrophe included, pass through unchanged.
            TextBuffer2 result = new TextBuffer2();
            for (int i = 0; i < text.Length; i++) {
                char c = text[i];
                switch (c) {
                case '<':
                    result.Append("&lt;");
                    break;
                case '>':
                    result.Append("&gt;");
                    break;
                case '&':
                    result.Append("&amp;");
                    break;
                case '"':
                    if (escapeQuotes) {
                        result.Append("&quot;");
                    } else {
                        result.Append(c);
                    }
                    break;
                default:
                    result.Append(c);
                    break;
                }
            }
            return result.GetText();
        }

        private string KindToString(int kind) {
            switch (kind) {
            case KindText:
                return "text";
            case KindHtml:
                return "html";
            case KindXhtml:
                return "xhtml";
            // Unknown kinds give "", which SetKindAttribute stores as an empty type attribute.
            default:
                return "";
            }
        }

        /// <summary>
        /// Ignores case; "text", an empty string and any unknown value all map to KindText.
        /// </summary>
        private int ParseKind(string value) {
            if (StringHelper.EqualsIgnoreCase(value, "html")) {
                return KindHtml;
            }
            if (StringHelper.EqualsIgnoreCase(value, "xhtml")) {
                return KindXhtml;
            }
            return KindText;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same root node and so the same tree, and
        /// changes through either copy show in both. Only the kind fields and PendingChanges are
        /// copied as separate values.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
