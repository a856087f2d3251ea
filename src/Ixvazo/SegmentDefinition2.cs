using System;

namespace Ixvazo {

    /**
     * A record definition: its name and the ordered list of its elements.
     */
    internal sealed class SegmentDefinition2 : AtomBase {
        private String name;
        private ObjectList elements = new ObjectList();

        public SegmentDefinition2(String c) {
            name = c;
        }

        public String GetName() {
            return name;
        }

        public ObjectList GetElements() {
            return elements;
        }

        public void AddElement(ParseState c) {
            elements.Add(c);
        }
    }
}
