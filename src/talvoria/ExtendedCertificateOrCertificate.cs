/*
 * A choice between an iez Certificate and an ExtendedCertificate, picked from the Gt value at the
 * first offset and then read by delegation. Gl copies the chosen element's cgh, cgi and k onto
 * itself and passes the consumed range to rawBytes. GetEncoded returns those bytes once reading is
 * complete instead of re-encoding. kF writes Certificate when set, else ExtendedCertificate, and
 * throws code NoChoiceError when neither is set.
 */
namespace talvoria
{
    using aktb;

    internal sealed class ExtendedCertificateOrCertificate : iGR
    {
        /// <summary>
        /// Error code thrown by kF when neither choice is set; kF passes the same value, 0xe2, as a
        /// literal.
        /// </summary>
        public const int NoChoiceError = 0xe2;
        internal iez Certificate;
        internal ExtendedCertificate ExtendedCertificate;
        internal RBV rawBytes = new RBV(0);
        /// <summary>
        /// Set once the first Gt value has fixed the choice, so later Gl calls keep feeding the
        /// same element.
        /// </summary>
        private bool choiceMade;

        public ExtendedCertificateOrCertificate()
        {
        }

        public override void kF(iGe writer)
        {
            if ((this.Certificate == null) && (this.ExtendedCertificate == null))
            {
                throw new RBi(0xe2, "None of the choices were specified in ExtendedCertificateOrCertificate.");
            }
            if (this.Certificate != null)
            {
                this.Certificate.kF(writer);
            }
            else if (this.ExtendedCertificate != null)
            {
                this.ExtendedCertificate.kF(writer);
            }
        }

        public override int Gl(byte[] data, int offset)
        {
            if (base.k)
            {
                return offset;
            }
            int start = offset;
            // A choice whose k is already set is dropped here; since choiceMade stays true,
            // nothing new is created and neither delegate branch below runs.
            if ((this.Certificate != null) && this.Certificate.k)
            {
                this.Certificate = null;
            }
            if ((this.ExtendedCertificate != null) && this.ExtendedCertificate.k)
            {
                this.ExtendedCertificate = null;
            }
            if (!this.choiceMade)
            {
                // With no byte at offset, rawBytes.X is called with start equal to offset and the
                // choice waits for a later call.
                if (offset >= data.Length)
                {
                    this.rawBytes.X(data, start, offset);
                    return offset;
                }
                // A Gt value of 160 selects ExtendedCertificate, whose cgg is set to 160 to match.
                // 0x30 selects iez, and any other value throws RBi 0xde.
                if (base.Gt(data, offset) == 160)
                {
                    this.ExtendedCertificate = new ExtendedCertificate();
                    this.ExtendedCertificate.cgg = 160;
                    this.choiceMade = true;
                }
                else
                {
                    if (base.Gt(data, offset) != 0x30)
                    {
                        throw new RBi(0xde, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
                    }
                    this.Certificate = new iez();
                    this.choiceMade = true;
                }
            }
            // The delegate's cgh, cgi and k are copied after each read, so callers checking this
            // wrapper's k see the chosen element's progress.
            if (this.ExtendedCertificate != null)
            {
                offset = this.ExtendedCertificate.Gl(data, offset);
                this.cgh = this.ExtendedCertificate.cgh;
                this.cgi = this.ExtendedCertificate.cgi;
                base.k = this.ExtendedCertificate.k;
            }
            else if (this.Certificate != null)
            {
                offset = this.Certificate.Gl(data, offset);
                this.cgh = this.Certificate.cgh;
                this.cgi = this.Certificate.cgi;
                base.k = this.Certificate.k;
            }
            this.rawBytes.X(data, start, offset);
            return offset;
        }

        public byte[] GetEncoded()
        {
            // rawBytes.h() is returned only when base.k is set and rawBytes.T() is above 0;
            // otherwise base.v() is used.
            if (base.k && (this.rawBytes.T() > 0))
            {
                return this.rawBytes.h();
            }
            return base.v();
        }
    }
}
