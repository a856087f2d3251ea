namespace Ixvazo {
    /*
     * Container for a group of components in a schema.
     */
    internal sealed class SchemaGroup : FieldDefinitionBase {
        /*
         * Returns the type of component.
         */
        public override int GetFieldKind() {
            return 2;
        }

        /*
         * Returns the size of this component including all member components.
         */
        public override int GetMaxLength() {
            int total = 0;
            for (int index = 0; index < children.GetCount(); index++) {
                FieldDefinitionBase child = (FieldDefinitionBase)children.Get(index);
                total = total + child.GetMaxLength();
            }
            return total;
        }

        /*
         * Returns the number of child components.
         */
        public int GetChildCount() {
            return children.GetCount();
        }

        /*
         * Returns the child at the specified index.
         */
        public FieldDefinitionBase GetChild(int index) {
            if (index >= children.GetCount()) {
                return null;
            } else {
                return (FieldDefinitionBase)children.Get(index);
            }
        }

        /*
         * Adds a child component.
         */
        public void AddChild(FieldDefinitionBase child) {
            children.Add(child);
        }

        /*
         * Adds a simple element.
         * @param typeCode The type code of the element.
         * @param minLength The minimum length of the element.
         * @param maxLength The maximum length of the element.
         * @param optional Whether the element may be left out.
         */
        public void AddElement(int typeCode, int minLength, int maxLength, bool optional) {
            this.AddNamedElement(typeCode, minLength, maxLength, optional, "");
        }

        /*
         * Adds a simple element.
         * @param typeCode The type code of the element.
         * @param minLength The minimum length of the element.
         * @param maxLength The maximum length of the element.
         * @param optional Whether the element may be left out.
         * @param note The note of the element.
         */
        public void AddNamedElement(int typeCode, int minLength, int maxLength, bool optional, string note) {
            SimpleElement element = new SimpleElement();
            element.SetValue(GetValue() + "." + (this.GetChildCount() + 1).ToString());
            element.SetTypeCode(typeCode);
            element.SetMinLength(minLength);
            element.SetMaxLength(maxLength);
            element.SetNote(note);
            if (optional) {
                element.SetMinOccurs(0);
            }
            AddChild(element);
        }

        /*
         * Adds a rule.
         */
        public void AddRule(ElementRuleValidator rule) {
            rules.Add(rule);
        }

        /*
         * Sets the list of rules in this group.
         */
        public void SetRules(ObjectList newRules) {
            rules = newRules;
        }

        /*
         * Applies all rules in this group.
         */
        public void ApplyRules(ElementLookup lookup, int index, string text, int start, int end,
                            int count, ILogEntryWriter writer) {
            for (int i = 0; i < rules.GetCount(); i++) {
                ((ElementRuleValidator)rules.Get(i)).Validate(lookup, index, text, start, end, count, writer);
            }
        }

        /*
         * Whether two components are equal.
         */
        public override bool IsEqualTo(FieldDefinitionBase other) {
            if (other.GetFieldKind() != 2) {
                return false;
            } else if (!base.IsEqualTo(other)) {
                return false;
            } else {
                SchemaGroup group = (SchemaGroup)other;
                ObjectList mine = children;
                ObjectList theirs = group.children;
                if (mine == null) {
                    mine = new ObjectList();
                }
                if (theirs == null) {
                    theirs = new ObjectList();
                }
                if (mine.GetCount() != theirs.GetCount()) {
                    return false;
                }
                for (int index = 0; index < mine.GetCount(); index++) {
                    FieldDefinitionBase first = (FieldDefinitionBase)mine.Get(index);
                    FieldDefinitionBase second = (FieldDefinitionBase)theirs.Get(index);
                    if (first.GetFieldKind() != second.GetFieldKind() || !first.IsEqualTo(second)) {
                        return false;
                    }
                }
                return true;
            }
        }

        /*
         * Returns the XmlNode for this element.
         */
        public override XmlNode GetChildElements() {
            ObjectList attributes = new ObjectList();
            attributes.Add(NodeFactory.CreateAttribute("name", GetValue()));
            attributes.Add(NodeFactory.CreateIntAttribute("minOccurs", this.GetMinOccurs()));
            attributes.Add(NodeFactory.CreateIntAttribute("maxOccurs", this.GetMaxOccurs()));
            XmlNode node = NodeFactory.CreateNode("cde", attributes, "");
            for (int index = 0; index < this.GetChildCount(); index++) {
                FieldDefinitionBase child = GetChild(index);
                node.AppendChild(child.GetChildElements());
            }
            for (int index = 0; index < rules.GetCount(); index++) {
                ElementRuleValidator rule = (ElementRuleValidator)rules.Get(index);
                node.AppendChild(rule.BuildXml());
            }
            return node;
        }

        /*
         * Initializes this component from another.
         */
        public void CopyFrom(SchemaGroup other) {
            base.CopyFrom(other);
            children.Clear();
            rules.Clear();
            for (int index = 0; index < other.children.GetCount(); index++) {
                children.Add(other.children.Get(index));
            }
            for (int index = 0; index < other.rules.GetCount(); index++) {
                rules.Add(other.rules.Get(index));
            }
        }

        /* List of child components. */
        private ObjectList children = new ObjectList();
        /* List of rules to apply to components. */
        private ObjectList rules = new ObjectList();
    }
}
