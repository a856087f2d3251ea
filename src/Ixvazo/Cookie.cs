/*
 * Represents one HTTP cookie as a name and value plus expires, domain and path attributes and
 * secure and http-only flags. A cookie is built either directly through the constructors or from a
 * header string by Parse. Two cookies are equal when their name, domain and path match, whatever
 * their values; a plain string is compared with the name alone.
 */
namespace Ixvazo
{
    internal sealed class Cookie : AtomBase
    {
        private string domain;
        private string expires;
        private string name;
        private string path;
        private bool secure;
        private string value;
        private bool httpOnly;

        /// <summary>
        /// Splits text into parameters. The first parameter supplies the cookie's name and value,
        /// and expires, domain, path and the presence of secure are looked up in the whole list.
        /// Returns null when no parameter is found. Http-only is always false here, unlike in the
        /// two shorter constructors.
        /// </summary>
        public static Cookie Parse(string text)
        {
            ObjectList list = MimeParameter.ParseParameters(text);
            if (list.GetCount() > 0)
            {
                MimeParameter cookie = (MimeParameter)list.Get(0);
                string name = cookie.GetName();
                string value = cookie.GetValue();
                string expires = MimeParameter.GetParameterValue(list, "expires");
                string domain = MimeParameter.GetParameterValue(list, "domain");
                string path = MimeParameter.GetParameterValue(list, "path");
                bool secure = MimeParameter.HasParameter(list, "secure");
                return new Cookie(name, value, expires, domain, path, secure, false);
            }
            return null;
        }

        public bool Secure() => this.secure;

        public string Domain() => this.domain;

        public string Path() => this.path;

        /// <summary>
        /// Both shorter constructors fill every missing string with empty rather than null and mark
        /// the cookie as http-only.
        /// </summary>
        public Cookie() : this("", "", "", "", "", false, true)
        {
        }

        public Cookie(string name, string value) : this(name, value, "", "", "", false, true)
        {
        }

        public Cookie(string name, string value, string expires, string domain, string path, bool secure, bool httpOnly)
        {
            this.name = name;
            this.value = value;
            this.expires = expires;
            this.domain = domain;
            this.path = path;
            this.secure = secure;
            this.httpOnly = httpOnly;
        }

        public string Name() => this.name;

        public string Value() => this.value;

        public string Expires() => this.expires;

        public void SetName(string name)
        {
            this.name = name;
        }

        public void SetValue(string value)
        {
            this.value = value;
        }

        public bool IsHttpOnly() => this.httpOnly;

        /// <summary>
        /// Value is not compared, so cookies with the same name, domain and path but different
        /// values count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                return this.name.Equals(obj);
            }
            if (obj is Cookie)
            {
                Cookie other = (Cookie)obj;
                return this.name.Equals(other.name) && this.domain.Equals(other.domain) && this.path.Equals(other.path);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => this.name + "=" + this.value;

        /// <summary>
        /// Makes a shallow copy: the clone starts with the same string references, and a later
        /// setter on either object changes only that object.
        /// </summary>
        public override object Clone() => MemberwiseClone();
    }
}
