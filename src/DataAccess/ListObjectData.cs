/*
 * Keeps parallel lists of descriptions and references, where position i in one matches position i
 * in the other. AddItem appends to both so the indices stay aligned, and lookups outside the range
 * return an empty string.
 */
using System;
using IdentityManager;

namespace DataAccess {

    internal sealed class ListObjectData : System.ICloneable {
        public void AddItem(string a, string b) {
            description.AddString(a);
            reference.AddString(b);
        }

        public string GetDescription(int i) {
            // Valid indices run from 0 to count minus 1; -1 or the count itself yields "".
            if ((i > -1) & (i < description.GetCount())) {
                return description.GetElement(i);
            }
            return "";
        }

        public string GetReference(int i) {
            if ((i > -1) & (i < reference.GetCount())) {
                return reference.GetElement(i);
            }
            return "";
        }

        public int GetSize() {
            return description.GetCount();
        }

        public void Clean() {
            description.RemoveAll();
            reference.RemoveAll();
        }

        public object Clone() {
            return MemberwiseClone();
        }
        private StringCollection description = new StringCollection();
        private StringCollection reference = new StringCollection();
        public ListObjectData() {
        }
    }
}
