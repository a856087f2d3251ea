/*
 * Holds one certificate read from a store together with its local key id, friendly name and a mark
 * flag, and computes its MD5, SHA-1 and SHA-256 thumbprints on demand. Each getter hashes
 * Certificate.h() through iTi.II on the first call and caches the string in its field, so later
 * calls reuse it. While Certificate is null, each getter returns the empty string and caches
 * nothing.
 */
using System.Security.Cryptography.X509Certificates;

namespace talvoria
{
    internal sealed class CertificateEntry
    {
        internal iUm Certificate;

        internal string LocalKeyId = "";

        internal string FriendlyName = "";

        internal string md5Thumbprint = "";

        internal string sha1Thumbprint = "";

        internal string sha256Thumbprint = "";

        internal bool Marked;

        public string GetMd5Thumbprint()
        {
            // An empty field means not yet computed, so a hash that came back empty would be
            // recomputed on the next call.
            if (md5Thumbprint.Length == 0 && Certificate != null)
            {
                md5Thumbprint = iTi.II("MD5", Certificate.h());
            }
            return md5Thumbprint;
        }

        public string GetSha1Thumbprint()
        {
            if (this.sha1Thumbprint.Length == 0 && Certificate != null)
            {
                this.sha1Thumbprint = iTi.II("SHA1", Certificate.h());
            }
            return this.sha1Thumbprint;
        }

        public string GetSha256Thumbprint()
        {
            if (sha256Thumbprint.Length == 0 && Certificate != null)
            {
                sha256Thumbprint = iTi.II("SHA256", Certificate.h());
            }
            return sha256Thumbprint;
        }
    }
}
