/*
 * Base for elements built from child elements, with tag 49 by default. GC decodes children one at
 * a time into W, creating each through the subclass's tW, and can resume across calls because an
 * unfinished last child is reused on the next call. p counts the bytes the children use to find
 * where the element ends.
 */
using System;

namespace talvoria {
    internal abstract class iGO : iGs {
        private int consumed;
        public abstract override void kF(iGe encoder);
        protected internal abstract iGs tW();
        internal RCi W = new RCi();
        public iGO() {
            cgg = 49;
        }
        public void B(iGs element) {
            W.Add(element);
        }
        public int c() {
            return W.T();
        }
        public iGs J(int index) {
            return (iGs)W.s(index);
        }
        protected internal override int GC(byte[] data, int offset) {
            while (!this.k) {
                iGs child;
                int count = W.T();
                if (count > 0 && !J(count - 1).k) {
                    child = J(count - 1);
                } else {
                    child = tW();
                    W.Add(child);
                }
                // Children skip the tag check and then adopt the tag they were read with through
                // e(), so any child type is accepted.
                child.s(false);
                offset = child.Gl(data, offset);
                if (!child.k) {
                    return offset;
                }
                child.e();
                offset = p(child.cgh + child.cgi, data, offset);
            }
            return offset;
        }
        protected internal int p(int length, byte[] data, int offset) {
            consumed += length;
            if (a) {
                // Indefinite length ends at a 00 00 pair, which is skipped; definite length ends
                // once the child bytes reach cgi, e.g. children of 3 and 5 bytes finish a length
                // of 8.
                if (data.Length > offset + 1 && Gt(data, offset) == 0 && Gt(data, offset + 1) == 0) {
                    this.k = true;
                    offset += 2;
                }
            } else if (consumed >= cgi) {
                this.k = true;
            }
            return offset;
        }
    }
}
