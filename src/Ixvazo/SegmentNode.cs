using System;

namespace Ixvazo {

    /**
     * A node of the segment structure tree: a segment tag, its occurrence
     * limits and the segments nested below it.
     */
    internal sealed class SegmentNode : AtomBase {
        private String tag;
        private int minOccurs;
        private int maxOccurs;
        private ObjectList children;

        public String GetTag() {
            return tag;
        }

        public void SetTag(String c) {
            tag = c;
        }

        public int GetMinOccurs() {
            return minOccurs;
        }

        public void SetMinOccurs(int c) {
            minOccurs = c;
        }

        public int GetMaxOccurs() {
            return this.maxOccurs;
        }

        public void SetMaxOccurs(int c) {
            this.maxOccurs = c;
        }

        public ObjectList GetChildren() {
            return children;
        }

        public void AddChild(SegmentNode c) {
            // The child list is created on first use
            if (children == null) {
                children = new ObjectList();
            }
            children.Add(c);
        }

        public bool HasChildren() {
            return children != null && children.GetCount() > 0;
        }
    }
}
