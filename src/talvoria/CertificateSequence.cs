/*
 * Holds a list of iez elements in Certificates. Reading creates and reads one iez per pass and
 * adds it to the list until offset reaches the end of data. Writing emits each entry in list order
 * and wraps them with cgg (0x30).
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class CertificateSequence : iGs
    {
        internal RCi Certificates;

        public CertificateSequence()
        {
            base.cgg = 0x30;
            this.Certificates = new RCi();
        }

        protected internal override int GC(byte[] data, int offset)
        {
            // The loop bound is data.Length, not this element's cgi; with offset already at the
            // end, no iez is added and base.GW runs at once.
            while (offset < data.Length)
            {
                iez certificate = new iez();
                offset = certificate.Gl(data, offset);
                this.Certificates.Add(certificate);
            }
            offset = base.GW(data, offset);
            return offset;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            for (int i = 0; i < this.Certificates.T(); i++)
            {
                ((iez) this.Certificates.s(i)).kF(content);
            }
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }
    }
}
