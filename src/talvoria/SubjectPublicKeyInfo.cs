/*
 * Algorithm followed by the iGP SubjectPublicKey, wrapped with cgg (0x30) on write. After both are
 * read, GC requires the first byte of SubjectPublicKey.i to be 0, strips it, and builds PublicKey
 * from the rest according to Algorithm's OID. An unknown OID throws UnrecognizedKeyError with the
 * OID in the message.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class SubjectPublicKeyInfo : iGs
    {
        public const int UnrecognizedKeyError = 0xe1;
        internal AlgorithmIdentifier Algorithm;
        internal iGP SubjectPublicKey;
        /// <summary>
        /// Filled only by GC; kF writes SubjectPublicKey and never reads this field.
        /// </summary>
        internal iGs PublicKey;

        public SubjectPublicKeyInfo()
        {
            base.cgg = 0x30;
            this.Algorithm = new AlgorithmIdentifier();
            this.SubjectPublicKey = new iGP();
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Algorithm.kF(content);
            this.SubjectPublicKey.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.Algorithm.Gl(data, offset);
            if (!this.Algorithm.k)
            {
                return offset;
            }
            offset = this.SubjectPublicKey.Gl(data, offset);
            if (!this.SubjectPublicKey.k)
            {
                return offset;
            }
            byte[] keyBits = this.SubjectPublicKey.i;
            // A non-zero leading byte throws RBi 0xe1; an empty i throws IndexOutOfRangeException
            // at keyBits[0] first.
            if (keyBits[0] != 0)
            {
                throw new RBi(0xe1, "Unrecognized public key format.");
            }
            // Example: an i of 1 + 270 bytes gives a 270-byte key copied from index 1.
            byte[] key = new byte[keyBits.Length - 1];
            RBH.Y(keyBits, 1, key, 0, key.Length);
            // OID 1.2.840.113549.1.1.1 reads the key as an RsaPublicKey and 1.2.840.10040.4.1 as
            // an iGm; both parse key from index 0 and ignore the returned offset.
            if (this.Algorithm.Algorithm.L.Equals("1.2.840.113549.1.1.1"))
            {
                this.PublicKey = new RsaPublicKey();
                this.PublicKey.Gl(key, 0);
            }
            else if (this.Algorithm.Algorithm.L.Equals("1.2.840.10040.4.1"))
            {
                this.PublicKey = new iGm();
                this.PublicKey.Gl(key, 0);
            }
            else if (this.Algorithm.Algorithm.L.Equals("1.2.840.10045.2.1"))
            {
                this.PublicKey = new iGP(key);
            }
            else if (this.Algorithm.Algorithm.L.Equals("1.3.101.112") || this.Algorithm.Algorithm.L.Equals("1.3.101.113"))
            {
                this.PublicKey = new iGP(key);
            }
            else
            {
                throw new RBi(0xe1, "Unrecognized public key format (algorithm: " + this.Algorithm.Algorithm.L + ").");
            }
            // base.GW gets the outer offset, which the inner key parse does not move.
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
