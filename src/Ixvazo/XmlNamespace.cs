namespace Ixvazo
{
    using System;

    /// <summary>
    /// Namespace definition class representation
    /// </summary>
    sealed class XmlNamespace : AtomBase
    {
        /// <summary>
        /// Namespace URI
        /// </summary>
        private string value = null;

        /// <summary>
        /// Namespace prefix
        /// </summary>
        private string prefix = null;

        /// <summary>
        /// Used in current element flag
        /// </summary>
        private bool declared = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public XmlNamespace() : this("", "")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uri">Namespace URI</param>
        /// <param name="prefix">Namespace prefix</param>
        public XmlNamespace(string uri, string prefix)
        {
            value = uri;
            this.prefix = prefix;
        }

        /// <summary>
        /// Namespace URI
        /// </summary>
        /// <returns>Name string</returns>
        public string GetValue()
        {
            return value;
        }

        /// <summary>
        /// Namespace prefix
        /// </summary>
        /// <returns>Name string</returns>
        public string GetPrefix()
        {
            return prefix;
        }

        /// <summary>
        /// In use flag
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsDeclared()
        {
            return declared;
        }

        /// <summary>
        /// Store namespace URI
        /// </summary>
        /// <param name="url">Namespace URI</param>
        public void SetValue(string url)
        {
            value = url;
        }

        /// <summary>
        /// Store namespace prefix
        /// </summary>
        /// <param name="pre">Namespace prefix</param>
        public void SetPrefix(string pre)
        {
            prefix = pre;
        }

        /// <summary>
        /// Touch element (set as used)
        /// </summary>
        /// <param name="t">Flag</param>
        public void SetDeclared(bool t)
        {
            declared = t;
        }

        /// <summary>
        /// Pseudo-override equals
        /// </summary>
        /// <param name="obj">Pattern to compare with</param>
        /// <returns>True/False</returns>
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                string r = (string)obj;

                if (r.IndexOf(":", StringComparison.Ordinal) > 0)
                {
                    return (prefix + ":" + r).Equals(prefix + ":" + value);
                }

                return r.Equals(value);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Pseudo-override hash code method
        /// </summary>
        /// <returns>Integer - hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Store namespace to string
        /// </summary>
        /// <returns>String object</returns>
        public override string ToString()
        {
            TextBuffer2 sb = new TextBuffer2();
            sb.AppendText("xmlns");

            if (!prefix.Equals("xmlns"))
            {
                sb.AppendText(":" + prefix);
            }

            sb.AppendText("=\"" + value + "\"");

            return sb.ToText();
        }

        /// <summary>
        /// Make a copy of node (clone implementation)
        /// </summary>
        /// <returns>XmlNamespace clone object</returns>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Test namespace URI by wildcard pattern
        /// </summary>
        /// <param name="pat">Pattern to check with namespace URI</param>
        /// <returns>True/False</returns>
        public bool MatchesValue(string pat)
        {
            return StringHelper.EqualsIgnoreCase(value, pat);
        }
    }
}
