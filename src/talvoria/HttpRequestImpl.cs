/*
 * Keeps a request's header collection, its text form and its body, and reads one header either
 * from the collection or by parsing that text. The constructor calls EnsureContext, which throws
 * in every case.
 */
using System;

namespace talvoria
{
    internal sealed class HttpRequestImpl
    {
        /// <summary>
        /// NameValueCollection.Get joins repeated values for one key with commas.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection headers;
        private String headerText = "";
        private byte[] body = new byte[0];

        public HttpRequestImpl()
        {
            EnsureContext();
        }

        public String GetHeaderText()
        {
            return headerText;
        }

        public byte[] GetBody()
        {
            return body;
        }

        /// <summary>
        /// Rebuilds the text from scratch, one "Key: value\r\n" line per key in collection order,
        /// e.g. Host=a gives "Host: a\r\n".
        /// </summary>
        private void BuildHeaderText()
        {
            headerText = "";
            foreach (String key in headers.AllKeys)
            {
                headerText += key + ": " + headers.Get(key) + "\r\n";
            }
        }

        /// <summary>
        /// A missing name gives "" on the collection path; the other path parses headerText anew on
        /// each call.
        /// </summary>
        private string GetHeader(String name, bool fromCollection)
        {
            if (fromCollection)
            {
                String value = headers.Get(name);
                if (value != null)
                {
                    return value;
                }
                return "";
            }
            RCi parsed = new RCi();
            ifT.U(parsed, headerText);
            return ROG.T(parsed, name);
        }

        /// <summary>
        /// Throws RBi with code 704 whatever the state, so the constructor never returns normally.
        /// </summary>
        public void EnsureContext()
        {
            throw new RBi
                (704, "There is not a current HTTP Context.");
        }
    }
}
