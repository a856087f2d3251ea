/*
 * Holds one attribute's local name, namespace URI, prefix and value, with several accessors and
 * properties reading the same four fields. Equality against a string matches by name through
 * MatchesName. Equality against another XmlAttribute compares only namespace URI and local name,
 * ignoring prefix and value, and GetHashCode combines the same two fields. ToString renders the
 * prefix, name and quoted value.
 */
using System;

namespace Ixvazo
{
    // Attribute entry
    internal sealed class XmlAttribute : AtomBase
    {
        internal string localName;
        internal string namespaceUri;
        internal string prefix;
        internal string value;

        /// <summary>
        /// Stores the arguments as given; Equals, GetHashCode and ToString call methods on the
        /// name, URI, prefix and value, so they expect these fields to be non-null.
        /// </summary>
        public XmlAttribute(
            string name,
            string uri,
            string attributePrefix,
            string attributeValue)
        {
            localName = name;
            namespaceUri = uri;
            prefix = attributePrefix;
            value = attributeValue;
        }

        public XmlAttribute()
        {
            localName = "";
            namespaceUri = "";
            prefix = "";
            value = "";
        }

        public string GetLocalName()
        {
            return localName;
        }

        public void SetLocalName(string name)
        {
            localName = name;
        }

        public string GetNamespaceUri()
        {
            return namespaceUri;
        }

        public void SetNamespaceUri(string uri)
        {
            namespaceUri = uri;
        }

        public string GetPrefix()
        {
            return prefix;
        }

        public string GetValue()
        {
            return value;
        }

        public void SetValue(string attributeValue)
        {
            value = attributeValue;
        }

        public void D(string uri)
        {
            SetNamespaceUri(uri);
        }

        public bool MatchesName(string name)
        {
            // A colon after the first character marks a qualified name, which is compared with
            // prefix:localName; otherwise only the local name is compared, so "id" matches an
            // attribute with any prefix. For example, "x:id" matches prefix "x" with local name
            // "id".
            if (name.IndexOf(":", StringComparison.Ordinal) > 0)
            {
                return name.Equals(prefix + ":" + localName);
            }
            return name.Equals(localName);
        }

        public string a()
        {
            return GetLocalName();
        }

        public string GetName()
        {
            return GetLocalName();
        }

        public string m()
        {
            return GetNamespaceUri();
        }

        public string U()
        {
            return GetPrefix();
        }

        public string D()
        {
            return GetValue();
        }

        public bool g(string name)
        {
            return MatchesName(name);
        }

        internal string LocalName
        {
            get { return localName; }
            set { localName = value; }
        }

        internal string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        internal string u
        {
            get { return this.value; }
            set { this.value = value; }
        }

        internal string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override bool Equals(object other)
        {
            if (other is string)
            {
                return MatchesName((string) other);
            }
            if (other is XmlAttribute)
            {
                XmlAttribute attribute = (XmlAttribute) other;
                return namespaceUri.Equals(attribute.namespaceUri) && localName.Equals(attribute.localName);
            }
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplies the URI hash by 31 and adds the local-name hash, using the two fields
            // that attribute-to-attribute Equals compares.
            return namespaceUri.GetHashCode() * 31 + localName.GetHashCode();
        }

        public override string ToString()
        {
            TextBuffer2 text = new TextBuffer2();
            if (prefix.Length > 0)
            {
                text.AppendText(prefix + ":");
            }
            // Uses single quotes when the value contains a double quote: the value say "hi"
            // renders as name='say "hi"'.
            char quote = value.IndexOf("\"", StringComparison.Ordinal) >= 0 ? '\'' : '"';
            text.AppendText(localName + "=" + quote + value + quote);
            return text.ToText();
        }

        /// <summary>
        /// A shallow copy is enough because all four fields are strings.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
