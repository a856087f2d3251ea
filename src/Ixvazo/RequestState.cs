/*
 * Keeps an HTTP request's header text, its raw bytes and a name-value header collection. Its
 * constructor throws PgpException 704, so no instance is made through it.
 */
namespace Ixvazo
{
    internal sealed class RequestState
    {
        private string headers = "";

        private byte[] rawData = new byte[0];

        private System.Collections.Specialized.NameValueCollection headerCollection;

        public void ThrowNoContext()
        {
            throw new PgpException(704, "There is not a current HTTP Context.");
        }

        public RequestState()
        {
            this.ThrowNoContext();
        }

        public string GetHeaders()
        {
            return this.headers;
        }

        private void BuildHeaders()
        {
            // Rebuilds the text from scratch with one line per collection key; for example, key
            // Host with value x adds "Host: x" followed by CR LF.
            this.headers = ("");
            string[] keys = this.headerCollection.AllKeys;
            foreach (string key in keys)
            {
                this.headers = this.headers + key + ": " + this.headerCollection.Get(key) + "\r\n";
            }
        }

        private string GetHeaderValue(string name, bool fromCollection)
        {
            if (fromCollection)
            {
                string text = this.headerCollection.Get(name);
                if (text != null)
                {
                    return text;
                }
                // A missing header gives an empty string rather than null.
                return "";
            }
            // Otherwise the header text is parsed afresh on each call, and the named value is
            // formatted from the parsed list.
            ObjectList list = new ObjectList();
            HeaderBlock.ParseInto(list, this.headers);
            return SmimeMessage.FormatHeaderCollection(list, name);
        }

        public byte[] GetRawData()
        {
            return this.rawData;
        }
    }
}
