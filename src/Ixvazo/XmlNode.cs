namespace Ixvazo
{
    using System;

    /// <summary>
    /// DOM tree node implementation.
    /// </summary>
    sealed class XmlNode : AtomBase
    {
        /// <summary>
        /// Parent node
        /// </summary>
        private XmlNode parent = null;

        /// <summary>
        /// Previous sibling node
        /// </summary>
        private XmlNode previousSibling = null;

        /// <summary>
        /// Next sibling node
        /// </summary>
        private XmlNode nextSibling = null;

        /// <summary>
        /// First child node
        /// </summary>
        private XmlNode firstChild = null;

        /// <summary>
        /// Last child node
        /// </summary>
        private XmlNode lastChild = null;

        /// <summary>
        /// Namespace declaration list
        /// </summary>
        internal ObjectList namespaces = null;

        /// <summary>
        /// Node attr list
        /// </summary>
        internal ObjectList attributes = null;

        /// <summary>
        /// Cached list of child nodes
        /// </summary>
        internal ObjectList childList = null;

        /// <summary>
        /// User annotation string
        /// </summary>
        internal string annotation = null;

        /// <summary>
        /// Source line
        /// </summary>
        internal int line = 0;

        /// <summary>
        /// Source column
        /// </summary>
        internal int column = 0;

        /// <summary>
        /// Depth value
        /// </summary>
        internal int depth = 0;

        /// <summary>
        /// Offset value
        /// </summary>
        internal int offset = 0;

        /// <summary>
        /// Child elements count
        /// </summary>
        private int childCount = 0;

        /// <summary>
        /// Name fully defined flag
        /// </summary>
        private bool nameDefined = false;

        /// <summary>
        /// Node name object
        /// </summary>
        private QualifiedName qualifiedName = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public XmlNode()
        {
            namespaces = new ObjectList();
            attributes = new ObjectList();
            qualifiedName = new QualifiedName();

            // New empty element is always with fully defined name
            nameDefined = true;

            annotation = "";
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parentNode">Parent node</param>
        /// <param name="pri">Element namespace prefix</param>
        /// <param name="puri">Element namespace URI</param>
        /// <param name="nsu">Element namespace URI</param>
        /// <param name="localName">Element local name</param>
        /// <param name="attributeList">Element attr list</param>
        /// <param name="namespaceList">Element namespace declaration list</param>
        /// <param name="line">Source line</param>
        /// <param name="depth">Depth value</param>
        public XmlNode(
            XmlNode parentNode,
            string pri,
            string puri,
            string nsu,
            string localName,
            ObjectList attributeList,
            ObjectList namespaceList,
            int line,
            int depth)
        {
            parent = parentNode;
            qualifiedName = new QualifiedName(nsu, localName, pri, puri);
            nameDefined = true;
            annotation = "";
            attributes = attributeList;
            namespaces = namespaceList;
            this.line = line;
            this.depth = depth;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parentNode">Parent node</param>
        /// <param name="name">QualifiedName object</param>
        /// <param name="attributeList">Element attr list</param>
        /// <param name="namespaceList">Element namespace declaration list</param>
        /// <param name="line">Source line</param>
        /// <param name="depth">Depth value</param>
        internal XmlNode(
            XmlNode parentNode,
            QualifiedName name,
            ObjectList attributeList,
            ObjectList namespaceList,
            int line,
            int depth)
        {
            parent = parentNode;
            qualifiedName = name;
            nameDefined = false;
            attributes = attributeList;
            namespaces = namespaceList;
            this.line = line;
            this.depth = depth;
            annotation = "";
        }

        /// <summary>
        /// Get source line
        /// </summary>
        /// <returns>Source line</returns>
        public int GetLine()
        {
            return line;
        }

        /// <summary>
        /// Set source line
        /// </summary>
        /// <param name="value">Source line</param>
        public void SetLine(int value)
        {
            line = value;
        }

        /// <summary>
        /// Get source column
        /// </summary>
        /// <returns>Source column</returns>
        public int GetColumn()
        {
            return column;
        }

        /// <summary>
        /// Set source column
        /// </summary>
        /// <param name="value">Source column</param>
        public void SetColumn(int value)
        {
            column = value;
        }

        /// <summary>
        /// Set offset value
        /// </summary>
        /// <param name="value">Offset value</param>
        public void SetOffset(int value)
        {
            offset = value;
        }

        /// <summary>
        /// Get offset value
        /// </summary>
        /// <returns>Offset value</returns>
        public int GetOffset()
        {
            return offset;
        }

        /// <summary>
        /// Set depth value
        /// </summary>
        /// <param name="value">Depth value</param>
        public void SetDepth(int value)
        {
            depth = value;
        }

        /// <summary>
        /// Get depth value
        /// </summary>
        /// <returns>Depth value</returns>
        public int GetDepth()
        {
            return depth;
        }

        /// <summary>
        /// Namespace declaration list
        /// </summary>
        /// <returns>ObjectList object</returns>
        public ObjectList GetNamespaces()
        {
            return namespaces;
        }

        /// <summary>
        /// Attributes list
        /// </summary>
        /// <returns>ObjectList object</returns>
        public ObjectList GetAttributes()
        {
            return attributes;
        }

        /// <summary>
        /// Get attribute value by name
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <returns>Attribute value</returns>
        public string GetAttributeValue(string name)
        {
            for (int j = 0; j < attributes.GetCount(); j++)
            {
                XmlAttribute ae = (XmlAttribute)attributes.Get(j);

                if (ae.GetLocalName().Equals(name))
                {
                    return ae.GetValue();
                }
            }

            return "";
        }

        /// <summary>
        /// Get element local name
        /// </summary>
        /// <returns>Element name</returns>
        public string GetLocalName()
        {
            return qualifiedName.QualifiedValue;
        }

        /// <summary>
        /// Get element namespace name
        /// </summary>
        /// <returns>Element namespace name</returns>
        public string GetNamespaceName()
        {
            return qualifiedName.NamespaceUri;
        }

        /// <summary>
        /// Set element namespace name
        /// </summary>
        /// <param name="name">Element namespace name</param>
        public void SetNamespaceName(string name)
        {
            EnsureName().NamespaceUri = name;
        }

        /// <summary>
        /// Get element prefix
        /// </summary>
        /// <returns>Element prefix</returns>
        public string GetPrefix()
        {
            return qualifiedName.Prefix;
        }

        /// <summary>
        /// Set element prefix
        /// </summary>
        /// <param name="prefix">Element prefix</param>
        public void SetPrefix(string prefix)
        {
            EnsureName().SetPrefix(prefix);
        }

        /// <summary>
        /// Get element qualified name (namespace:name)
        /// </summary>
        /// <returns>Element qualified name</returns>
        public string GetName()
        {
            return qualifiedName.BuildUri();
        }

        /// <summary>
        /// Get element name value
        /// </summary>
        /// <returns>Element name value</returns>
        public string GetValue()
        {
            return qualifiedName.LocalName;
        }

        /// <summary>
        /// Set element name value
        /// </summary>
        /// <param name="value">Element name value</param>
        public void SetValue(string value)
        {
            EnsureName().SetLocalName(value);
        }

        /// <summary>
        /// Get the element path in form /element1/element2/element
        /// </summary>
        /// <returns>Path string</returns>
        public string GetFullPath()
        {
            string path = "";

            if (parent != null)
            {
                path = parent.GetFullPath();
            }

            return path + "/" + GetLocalName();
        }

        /// <summary>
        /// Get child element count
        /// </summary>
        /// <returns>Element count</returns>
        public int GetChildCount()
        {
            return childCount;
        }

        /// <summary>
        /// Get first child node
        /// </summary>
        /// <returns>Child node</returns>
        public XmlNode GetFirstChild()
        {
            return firstChild;
        }

        /// <summary>
        /// Get last child node
        /// </summary>
        /// <returns>Child node</returns>
        public XmlNode GetLastChild()
        {
            return lastChild;
        }

        /// <summary>
        /// Get following (next) node
        /// </summary>
        /// <returns>Following node</returns>
        public XmlNode GetNextSibling()
        {
            return nextSibling;
        }

        /// <summary>
        /// Get preceding (prev) node
        /// </summary>
        /// <returns>Sibling node</returns>
        public XmlNode GetPreviousSibling()
        {
            return previousSibling;
        }

        /// <summary>
        /// Get parent node
        /// </summary>
        /// <returns>Parent node</returns>
        public XmlNode GetParent()
        {
            return parent;
        }

        /// <summary>
        /// Check element name and create & fill QualifiedName object if needed
        /// </summary>
        /// <returns>QualifiedName object</returns>
        internal QualifiedName EnsureName()
        {
            if (qualifiedName == null || nameDefined == false)
            {
                qualifiedName = new QualifiedName(qualifiedName);
                nameDefined = true;
            }

            return qualifiedName;
        }

        /// <summary>
        /// Fill QualifiedName object
        /// </summary>
        /// <param name="pri">Namespace prefix</param>
        /// <param name="nsu">Namespace URI</param>
        /// <param name="localName">Element local name</param>
        public void SetName(string pri, string nsu, string localName)
        {
            qualifiedName = new QualifiedName(pri, nsu, localName);
            nameDefined = true;
        }

        /// <summary>
        /// Get direct child element count
        /// </summary>
        /// <returns>Element count</returns>
        public int CountChildren()
        {
            return childCount;
        }

        /// <summary>
        /// Create children list and get it
        /// </summary>
        /// <returns>List of children</returns>
        public ObjectList GetChildList()
        {
            if (childList == null)
            {
                childList = new ObjectList(childCount);
                for (XmlNode child = firstChild; child != null; child = child.nextSibling)
                {
                    childList.Add(child);
                }
            }

            return childList;
        }

        /// <summary>
        /// Get child element count of the parent node
        /// </summary>
        /// <param name="name">Element name to count</param>
        /// <returns>Element count</returns>
        public int GetParentChildCount(string name)
        {
            return parent != null ? parent.childCount : 0;
        }

        /// <summary>
        /// Lookup for namespace URI
        /// </summary>
        /// <param name="name">Namespace prefix</param>
        /// <returns>Namespace URI</returns>
        public string ResolveNamespace(string name)
        {
            for (int j = 0; j < namespaces.GetCount(); j++)
            {
                XmlNamespace ae = (XmlNamespace)namespaces.Get(j);

                if (ae.GetPrefix().Equals(name)
                        || ae.GetValue().Equals(name))
                {
                    return ae.GetValue();
                }
            }

            return parent == null ? "" : parent.ResolveNamespace(name);
        }

        /// <summary>
        /// Path based access to child element(s), e.g. "element1/element2",
        /// "element1[1]", "element1[@attr='value']", "element1[last()]"
        /// </summary>
        /// <param name="xpath">Path string</param>
        /// <returns>Node found</returns>
        public XmlNode SelectNode(string xpath)
        {
            return this.SelectFrom(new PathQuery(xpath, "/"));
        }

        /// <summary>
        /// Path based access to child element(s)
        /// </summary>
        /// <param name="st">String tokenizer object</param>
        /// <returns>Node found</returns>
        public XmlNode SelectFrom(PathQuery st)
        {
            return SelectPath(st, false);
        }

        /// <summary>
        /// XSL match="..." simple test implementation
        /// </summary>
        /// <param name="st">String tokenizer object</param>
        /// <param name="sl">Must match node flag</param>
        /// <returns>Node found</returns>
        public XmlNode SelectPath(PathQuery st, bool sl)
        {
            XmlNode tmp = null;
            string step = st.NextToken();

            if (step.Equals("."))
            {
                tmp = this;
            }
            else if (step.Equals(".."))
            {
                tmp = parent;
            }
            else
            {
                int pos = 0;
                int end = 0;
                string predicate = "";

                if ((pos = step.IndexOf("[", StringComparison.Ordinal)) > -1)
                {
                    end = step.IndexOf("]", pos, StringComparison.Ordinal);
                    predicate = StringHelper.Substring(step, pos + 1, end).Trim();
                    step = StringHelper.Substring(step, 0, pos).Trim();
                }

                if ((pos = step.IndexOf(":", StringComparison.Ordinal)) != -1)
                {
                    string uri = this.ResolveNamespace(StringHelper.Substring(step, 0, pos).Trim());

                    if (uri.Length == 0)
                    {
                        return null;
                    }

                    if (!uri.EndsWith("/", StringComparison.Ordinal))
                    {
                        uri += "/";
                    }

                    step = uri
                        + StringHelper.Substring(step, pos + 1).Trim();
                }

                if (sl && step.Length > 0 && !MatchesName(step))
                {
                    return null;
                }

                if (predicate.Length > 0 && firstChild != null | sl)
                {
                    if (IsNumeric(predicate))
                    {
                        pos = ParseNumber(predicate);

                        if (firstChild == null & sl)
                        {
                            if (pos != 1)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            if (pos < 1 || pos > childCount)
                            {
                                return null;
                            }

                            if (!sl)
                            {
                                if (step.Length == 0)
                                {
                                    tmp = (XmlNode)GetChildList().Get(pos - 1);
                                }
                                else
                                {
                                    tmp = this.firstChild;
                                    while (tmp != null)
                                    {
                                        if (tmp.MatchesName(step))
                                        {
                                            pos--;
                                        }

                                        if (pos == 0)
                                        {
                                            break;
                                        }

                                        tmp = tmp.nextSibling;
                                    }
                                }
                            }
                            else if (pos != 1)
                            {
                                return null;
                            }
                        }
                    }

                    else if (predicate.StartsWith("@", StringComparison.Ordinal))
                    {
                        string attrName = "";
                        string attrValue = "";

                        if ((pos = predicate.IndexOf("=", 1, StringComparison.Ordinal)) > 1)
                        {
                            attrName = StringHelper.Substring(predicate, 1, pos).Trim();
                            ++pos;
                            end = predicate.Length - 1;
                            char quote = predicate[end];

                            switch (quote)
                            {
                                case '"':
                                    // intentional fallthrough
                                case '\'':
                                    while (predicate[pos] == quote)
                                    {
                                        ++pos;
                                    }

                                    break;
                                default:
                                    break;
                            }

                            switch (quote)
                            {
                                case '"':
                                    // intentional fallthrough
                                case '\'':
                                    while (predicate[end] == quote)
                                    {
                                        --end;
                                    }

                                    break;
                                default:
                                    break;
                            }

                            attrValue = StringHelper.Substring(predicate, pos, end + 1).Trim();
                        }
                        else
                        {
                            attrName = StringHelper.Substring(predicate, 1).Trim();
                        }

                        if (!sl)
                        {
                            tmp = this.firstChild;

                            while (tmp != null)
                            {
                                if (tmp.MatchesName(step) && tmp.HasAttribute(attrName, attrValue))
                                {
                                    break;
                                }

                                tmp = tmp.nextSibling;
                            }
                        }
                        else if (!HasAttribute(attrName, attrValue))
                        {
                            return null;
                        }
                    }
                    else if (predicate.StartsWith("last()", StringComparison.Ordinal))
                    {
                        end = 0;

                        if ((pos = predicate.IndexOf("-", StringComparison.Ordinal)) > -1)
                        {
                            string offsetText = StringHelper.Substring(predicate, pos + 1).Trim();

                            if (IsNumeric(offsetText))
                            {
                                end = ParseNumber(offsetText);
                            }
                            else
                            {
                                return null;
                            }
                        }

                        tmp = lastChild;
                        while (tmp != null)
                        {
                            if (tmp.MatchesName(step))
                            {
                                if (end == 0)
                                {
                                    break;
                                }

                                end--;
                            }

                            tmp = tmp.previousSibling;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    if (!sl)
                    {
                        tmp = this.firstChild;
                        while (tmp != null)
                        {
                            if (tmp.MatchesName(step))
                            {
                                break;
                            }

                            tmp = tmp.nextSibling;
                        }
                    }
                }
            }

            if (sl)
            {
                tmp = this;
            }

            if (st.HasMoreTokens() && tmp != null)
            {
                return tmp.SelectPath(st, false);
            }

            return tmp;
        }

        /// <summary>
        /// Node name testing by qualified name
        /// </summary>
        /// <param name="name">Qualified name string</param>
        /// <returns>True/False</returns>
        public bool MatchesName(string name)
        {
            if (name.Length == 0 || name.Equals("*"))
            {
                return true;
            }

            return qualifiedName.Matches(name);
        }

        /// <summary>
        /// Determine if string is numeric
        /// </summary>
        /// <param name="d">String</param>
        /// <returns>True/False</returns>
        private static bool IsNumeric(string d)
        {
            for (int pos = 0; pos < d.Length; pos++)
            {
                if (!Char.IsDigit(d[pos]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Convert numeric string to int
        /// </summary>
        /// <param name="d">String</param>
        /// <returns>Int</returns>
        private static int ParseNumber(string d)
        {
            int r = 0;

            for (int j = 0; j < d.Length; j++)
            {
                r = r * 10 + (d[j] - '0');
            }

            return r;
        }

        /// <summary>
        /// Find attribute by conditions
        /// </summary>
        /// <param name="name">Qualified name</param>
        /// <param name="val">Value string</param>
        /// <returns>True/False</returns>
        public bool HasAttribute(string name, string val)
        {
            string pref = "";
            int j = name.IndexOf(":", StringComparison.Ordinal);

            if (j >= 0)
            {
                pref = StringHelper.Substring(name, 0, j);
                name = StringHelper.Substring(name, j + 1);
            }

            for (j = 0; j < attributes.GetCount(); j++)
            {
                XmlAttribute ae = (XmlAttribute)attributes.Get(j);

                if (pref.Length <= 0 || ae.GetPrefix().Equals(pref))
                {
                    if (ae.GetLocalName().Equals(name) && ae.GetValue().Equals(val))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Append child node
        /// </summary>
        /// <param name="n">XmlNode child object to append</param>
        public void AppendChild(XmlNode n)
        {
            n.parent = this; InsertAfter(lastChild, n);
        }

        /// <summary>
        /// Insert child node after childNode
        /// </summary>
        /// <param name="childNode">Child node to insert after</param>
        /// <param name="n">XmlNode child object to insert</param>
        private void InsertAfter(XmlNode childNode, XmlNode n)
        {
            ++childCount;
            if (firstChild == null || lastChild == null || childNode == null)
            {
                InsertFirst(n);
                return;
            }

            XmlNode tmp = childNode.nextSibling;
            childNode.nextSibling = n;
            n.previousSibling = childNode;
            n.nextSibling = tmp;

            if (tmp == null)
            {
                lastChild = n;
            }

            childList = null;
        }

        /// <summary>
        /// Insert child node as first child of empty or non-empty node
        /// </summary>
        /// <param name="n">XmlNode child object to insert</param>
        private void InsertFirst(XmlNode n)
        {
            if (firstChild == null)
            {
                firstChild = lastChild = n;
                n.nextSibling = null;
                n.previousSibling = null;
            }
            else
            {
                n.nextSibling = firstChild;
                firstChild.previousSibling = n;
                firstChild = n;
            }

            childList = null;
        }

        /// <summary>
        /// Remove child node by node path
        /// </summary>
        /// <param name="xpath">Path of node to remove</param>
        public void RemoveByName(string xpath)
        {
            XmlNode n = SelectNode(xpath);
            if (n != null)
            {
                this.RemoveChild(n);
            }
        }

        /// <summary>
        /// Remove child node
        /// </summary>
        /// <param name="n">XmlNode child object to remove</param>
        public void RemoveChild(XmlNode n)
        {
            if (n.parent != this)
            {
                return;
            }

            --childCount;

            XmlNode prev = n.previousSibling;
            XmlNode next = n.nextSibling;

            if (prev == null)
            {
                firstChild = next;
            }
            else
            {
                prev.nextSibling = next;
            }

            if (next == null)
            {
                lastChild = prev;
            }
            else
            {
                next.previousSibling = prev;
            }

            childList = null;
        }

        /// <summary>
        /// Remove child at position
        /// </summary>
        /// <param name="index">
        /// Position of child node to remove, The position is 0-based , So first
        /// child node is given 0
        /// </param>
        public void RemoveAt(int index)
        {
            XmlNode nChild = ChildAt(index);
            if (nChild != null)
            {
                this.RemoveChild(nChild);
            }

            childList = null;
        }

        /// <summary>
        /// Looking for direct child node by name
        /// </summary>
        /// <param name="name">
        /// Name of element to look up.
        /// </param>
        /// <returns>XmlNode object</returns>
        public XmlNode FindChild(string name)
        {
            for (XmlNode child = firstChild; child != null; child = child.nextSibling)
            {
                if (child.MatchesName(name))
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Find the node at position.
        /// If the node has no child nodes or index is greater than
        /// number of children then null is returned
        /// </summary>
        /// <param name="index">Position</param>
        /// <returns>XmlNode object</returns>
        public XmlNode ChildAt(int index)
        {
            XmlNode node = firstChild;
            while (index-- > 0 && node != null)
            {
                node = node.nextSibling;
            }
            return node;
        }

        /// <summary>
        /// Insert node after the child at index position
        /// </summary>
        /// <param name="n">XmlNode child object to insert</param>
        /// <param name="i">Position index</param>
        public void InsertAt(XmlNode n, int i)
        {
            XmlNode c = ChildAt(i);
            InsertAfter(c, n);
        }

        /// <summary>
        /// Insert node to index
        /// </summary>
        /// <param name="n">XmlNode child object to insert</param>
        /// <param name="i">Position index</param>
        public void InsertChildAt(XmlNode n, int i)
        {
            InsertAt(n, i);
        }

        /// <summary>
        /// Child nodes clear
        /// </summary>
        public void Clear()
        {
            for (XmlNode c = firstChild; c != null; c = c.nextSibling)
            {
                c.parent = null;
            }

            firstChild = null;
            lastChild = null;
            childList = null;
            childCount = 0;
        }

        /// <summary>
        /// Get stored annotation
        /// </summary>
        /// <returns>String value</returns>
        public string GetAnnotation()
        {
            return annotation.ToString();
        }

        /// <summary>
        /// Store cache data, raw values, etc.
        /// </summary>
        /// <param name="s">
        /// Any string by user to store to node object
        /// </param>
        public void SetAnnotation(string s)
        {
            annotation = s;
        }

        /// <summary>
        /// Make a copy of node (clone implementation)
        /// </summary>
        /// <returns>XmlNode clone object</returns>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
