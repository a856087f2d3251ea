using System;

namespace Ixvazo {

    /// <summary>
    /// List of feed entries that keeps the entry elements of the feed's XML tree in step.
    /// </summary>
    internal sealed class EntryList : ObjectList, ICloneable {

        /// <summary> The element that holds the entries. </summary>
        internal XmlNode rootElement;

        internal EntryList(XmlNode root) {
            rootElement = root;
        }

        /// <summary> Index of the first entry element under the root, or 0 if there is none. </summary>
        private int GetEntryOffset() {
            int index = 0;
            int count = rootElement.GetChildCount();
            while (index < count && !rootElement.ChildAt(index).GetLocalName().Equals("entry")) {
                index++;
            }
            if (index != count) {
                return index;
            }
            return 0;
        }

        /// <summary> Sets the element that holds the entries. </summary>
        public void SetRoot(XmlNode root) {
            rootElement = root;
        }

        internal override void InsertItem(int index, object item) {
            int offset = this.GetEntryOffset();
            rootElement.InsertChildAt(((AtomEntry) item).GetElement(), offset + index);
            base.InsertItem(index, item);
        }

        public override int Add(object item) {
            rootElement.AppendChild(((AtomEntry) item).GetElement());
            return base.Add(item);
        }

        /// <summary> Adds an entry to the list only, leaving the XML tree as it is. </summary>
        public void AppendEntry(object item) {
            base.Add(item);
        }

        public override void Clear() {
            while (rootElement.FindChild("entry") != null) {
                rootElement.RemoveByName("entry");
            }
            base.Clear();
        }

        internal override bool RemoveEntry(object item) {
            rootElement.RemoveChild(((AtomEntry) item).GetElement());
            return base.RemoveEntry(item);
        }

        public override void RemoveAt(int index) {
            int offset = this.GetEntryOffset();
            rootElement.RemoveAt(offset + index);
            base.RemoveAt(index);
        }

        internal override void InsertAt(object item, int index) {
            int offset = this.GetEntryOffset();
            rootElement.InsertChildAt(((AtomEntry) item).GetElement(), offset + index);
            base.InsertAt(item, index);
        }
    }
}
