/*
 * Reads and writes a pair made of an algorithm OID (Algorithm) and an optional Parameters element.
 * Writing emits Algorithm, then Parameters when its q() is true, and wraps both with cgg (0x30).
 * Reading takes Algorithm first and decides once whether parameters follow. It then swaps the
 * generic Parameters object for a type matched to the OID and reads into it, so callers find the
 * specific class in Parameters afterwards.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal class AlgorithmIdentifier : iGs
    {
        internal iGk Algorithm = new iGk();
        public iGs Parameters = new iGs();
        /// <summary>
        /// Set by CheckParametersPresent so the presence test runs at most once per instance, even
        /// if GC is called again.
        /// </summary>
        private bool parametersChecked;
        /// <summary>
        /// Set once a Parameters object has been picked, so a repeated GC call reuses that object
        /// and what it already holds instead of building another.
        /// </summary>
        private bool parametersChosen;

        public AlgorithmIdentifier()
        {
            base.cgg = 0x30;
            this.Parameters.s(false);
            this.Parameters.B(true);
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            this.Algorithm.kF(content);
            // Parameters is written only while q() is true; CheckParametersPresent calls B(false)
            // on it in the cases it treats as absent.
            if (this.Parameters.q())
            {
                this.Parameters.kF(content);
            }
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        protected internal override int GC(byte[] data, int offset)
        {
            offset = this.Algorithm.Gl(data, offset);
            // Stop after Algorithm when its k is false. With base.a set, also stop when offset + 1
            // is past the end, since the check below reads the bytes at offset and offset + 1.
            // Example: 10 bytes and offset 9 gives 10 >= 10, so 9 is returned.
            if (!this.Algorithm.k || (base.a && ((offset + 1) >= data.Length)))
            {
                return offset;
            }
            if (!this.parametersChecked)
            {
                // Passes Algorithm.cgh + Algorithm.cgi, which CheckParametersPresent compares with
                // this object's own cgi.
                this.CheckParametersPresent(this.Algorithm.cgh + this.Algorithm.cgi, data, offset);
            }
            if (this.Parameters.q())
            {
                if (this.parametersChosen)
                {
                    // The parameter object was already chosen on an earlier pass.
                }
                else if (this.Algorithm.L.Equals("1.2.840.113549.1.1.10"))
                {
                    this.Parameters = new RsassaPssParameters();
                }
                else if (this.Algorithm.L.Equals("1.2.840.10045.2.1"))
                {
                    this.Parameters = new iGk();
                }
                else if (this.Algorithm.L.Equals("1.2.840.113549.1.1.7"))
                {
                    this.Parameters = new RsaesOaepParameters();
                }
                else if (this.Algorithm.L.Equals("1.2.840.113549.1.1.9"))
                {
                    this.Parameters = new iGf();
                }
                else if (this.Algorithm.L.Equals("1.2.840.113549.3.2"))
                {
                    this.Parameters = new Rc2CbcParameters();
                }
                // Set after the OID match whether or not a branch replaced Parameters; an OID that
                // none of the branches match keeps the iGs built in the constructor.
                this.parametersChosen = true;
                offset = this.Parameters.Gl(data, offset);
                // An incomplete Parameters returns here, and parametersChosen keeps that same
                // object for the next call.
                if (!this.Parameters.k)
                {
                    return offset;
                }
                this.Parameters.e();
            }
            offset = base.GW(data, offset);
            return offset;
        }

        /// <summary>
        /// With base.a set, a Gt value of 0 at both offset and offset + 1 calls B(false). Otherwise
        /// B(false) is called when algorithmLength is at least this object's cgi. Example: cgi 11
        /// and Algorithm cgh + cgi of 11 gives B(false), while 13 against 11 would too and 9 would
        /// not.
        /// </summary>
        protected internal void CheckParametersPresent(int algorithmLength, byte[] data, int offset)
        {
            if (base.a)
            {
                if ((base.Gt(data, offset) == 0) && (base.Gt(data, offset + 1) == 0))
                {
                    this.Parameters.B(false);
                }
            }
            else if (algorithmLength >= base.cgi)
            {
                this.Parameters.B(false);
            }
            this.parametersChecked = true;
        }
    }
}
