/*
 * Two sealed CipherProcessor subclasses pass owner and context to the base constructor and differ
 * only in its third argument, 0 or 3.
 */
namespace Ixvazo
{
    internal sealed class PlainSegmentCollection : CipherProcessor {
        public PlainSegmentCollection(object owner, object context) : base(owner, context, 0) { }
    }

    internal sealed class IndexedSegmentCollection : CipherProcessor {
        public IndexedSegmentCollection(object owner, object context) : base(owner, context, 3) { }
    }
}
