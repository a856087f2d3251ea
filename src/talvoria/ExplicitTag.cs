/*
 * Wraps a single Inner element in an outer element whose cgg is 160 by default or the tag passed
 * in. Writing emits Inner and wraps it with cgg. Reading overrides Gl: base.Gl takes the outer
 * element, Inner is read from the offset it returns, and base.GW runs once Inner's k is set. GC
 * returns offset unchanged.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class ExplicitTag : iGs
    {
        internal iGs Inner;

        public ExplicitTag()
        {
            base.cgg = 160;
        }

        public ExplicitTag(int tag)
        {
            base.cgg = tag;
        }

        public override void kF(iGe writer)
        {
            iGe content = new iGe();
            // Inner must be set before kF, or this dereference throws NullReferenceException;
            // TbsCertificate sets it to an iex.
            this.Inner.kF(content);
            content.Sd(base.cgg);
            writer.Sp(content.Jo());
        }

        public override int Gl(byte[] data, int offset)
        {
            if (base.k)
            {
                return offset;
            }
            offset = base.Gl(data, offset);
            // With no Inner preset, a plain iGs is created, so callers wanting a typed value must
            // set Inner first.
            if (this.Inner == null)
            {
                this.Inner = new iGs();
            }
            offset = this.Inner.Gl(data, offset);
            if (!this.Inner.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }

        /// <summary>
        /// Same steps as Gl, but the caller's inner is used only when Inner is still null, and
        /// there is no base.k early return.
        /// </summary>
        public int ParseWith(byte[] data, int offset, iGs inner)
        {
            offset = base.Gl(data, offset);
            if (this.Inner == null)
            {
                this.Inner = inner;
            }
            offset = this.Inner.Gl(data, offset);
            if (!this.Inner.k)
            {
                return offset;
            }
            offset = base.GW(data, offset);
            return offset;
        }

        protected internal override int GC(byte[] data, int offset) => 
            offset;
    }
}
