/*
 * Extends FieldDefinitionBase with a type code, minimum and maximum lengths, an optional ordered
 * list of permitted values, and an optional table mapping a value to an attribute string. Values
 * arrive one at a time, from a NUL-separated string through AddValues, or paired with an attribute
 * through AddAttribute. ContainsValue then checks input against them. GetChildElements writes the
 * whole definition as an "sde" node, and IsEqualTo compares two definitions field by field.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// SDEFElement
    /// This class holds information about SDE: Segment, Composite, or Element
    /// </summary>
    internal sealed class SimpleElement : FieldDefinitionBase
    {
        private int typeCode;
        private int maxLength = -1;
        private ObjectList values = null;
        private System.Collections.Hashtable attributes = null;
        private int minLength = 0;

        public SimpleElement() : base() { }

        public void Reset(string name)
        {
            base.Reset();
            this.SetValue(name);
            // The list and table are emptied in place rather than replaced, so an object handed in
            // through SetValues or SetAttributes is also cleared for its other holders.
            if (this.values != null)
            {
                this.values.Clear();
            }
            typeCode = 0;
            this.minLength = 0;
            // maxLength returns to -1, the same value as its field initializer.
            maxLength = -1;
            if (this.attributes != null)
            {
                this.attributes.Clear();
            }
        }

        public override int GetFieldKind()
        {
            return 1;
        }

        public override int GetMaxLength()
        {
            return maxLength;
        }

        public void SetMaxLength(int length)
        {
            maxLength = length;
        }

        /// <summary>
        /// This parameterless Reset returns minLength and changes nothing; GetChildElements uses it
        /// for minLen.
        /// </summary>
        public int Reset()
        {
            return minLength;
        }

        public void SetMinLength(int length)
        {
            minLength = length;
        }

        /// <summary>
        /// Returns typeCode, which GetChildElements writes as the type attribute.
        /// </summary>
        public int GetMaxOccurs()
        {
            return typeCode;
        }

        public void SetTypeCode(int code)
        {
            typeCode = code;
        }

        public void SetValues(ObjectList list)
        {
            this.values = list;
        }

        public void SetAttributes(System.Collections.Hashtable table)
        {
            this.attributes = table;
        }

        public void AddValue(string value)
        {
            if (this.values == null)
            {
                this.values = new ObjectList();
            }
            this.values.Add(value);
        }

        public void AddAttribute(string value, string attribute)
        {
            if (this.attributes == null)
            {
                this.attributes = new System.Collections.Hashtable();
            }
            // The value is always added to the list, even without an attribute, and a repeated
            // value is added again; the attribute is stored only when it is non-empty.
            this.AddValue(value);
            if (attribute != null && attribute.Length > 0)
            {
                DictionaryHelper.SetValue(this.attributes, value, attribute);
            }
        }

        public string GetAttribute(string value)
        {
            // A missing or empty table yields an empty string before any lookup.
            if (this.attributes == null || DictionaryHelper.GetCount(this.attributes) <= 0)
                return "";
            return (string)DictionaryHelper.Get(this.attributes, value);
        }

        public string GetMinOccurs()
        {
            return JoinValues(',');
        }

        public string JoinValues(char separator)
        {
            if (this.values != null)
            {
                TextBuffer2 buffer = new TextBuffer2();
                for (int i = 0; i < this.values.GetCount(); i++)
                {
                    // The separator follows every value, the last one included, so A and B joined
                    // with ',' give "A,B,". With no list the result is empty.
                    buffer.AppendText((string)this.values.Get(i)).AppendChar(separator);
                }
                return buffer.ToText();
            }
            return "";
        }

        public bool GetValue()
        {
            // True only when the value list exists and holds at least one entry.
            return this.values != null && this.values.GetCount() > 0;
        }

        public bool ContainsValue(string value)
        {
            if (this.IsOptional() && Hl7Utilities.IsNullOrEmpty(value))
                return true;
            // Empty input passes when the base class reports the element optional. With no
            // permitted values every input passes; otherwise the input must equal a listed value,
            // so with A and B, "B" passes and "C" fails.
            return !this.GetValue() || this.values.IndexOf(value) >= 0;
        }

        //--------------------------------------------------- AddValues
        // Parse elements value and call AddValue() for each element.

		public void AddValues(string text)
        {
            if (Hl7Utilities.IsNullOrEmpty(text))
                return;
            // Splits on NUL, the same separator GetChildElements uses for the enum attribute; each
            // part goes through AddValue in order.
            string[] parts = Hl7Utilities.SplitString(text, '\0');
            int count = parts.Length;
            for (int i = 0; i < count; i++)
            {
                this.AddValue(parts[i]);
            }
        }

        /// <summary>
        /// Compares the permitted values one by one, in order, so lists of equal length with
        /// different entries are not equal.
        /// </summary>
        public override bool IsEqualTo(FieldDefinitionBase other)
        {
            if (other.GetFieldKind() != GetFieldKind())
                return false;
            if (!base.IsEqualTo(other))
                return false;
            SimpleElement element = (SimpleElement)other;
            ObjectList ownValues = this.values;
            ObjectList otherValues = element.values;
            if (typeCode != element.typeCode || this.minLength != element.minLength || maxLength != element.maxLength)
                return false;
            int count = ownValues != null ? ownValues.GetCount() : 0;
            // A null list and an empty list both count as zero entries, so they compare equal.
            if (count != (otherValues != null ? otherValues.GetCount() : 0))
                return false;
            for (int i = 0; i < count; i++)
            {
                if (!object.Equals(ownValues.Get(i), otherValues.Get(i)))
                    return false;
            }
            return true;
        }

        public override XmlNode GetChildElements()
        {
            ObjectList list = new ObjectList();
            list.Add(NodeFactory.CreateAttribute("name", base.GetValue()));
            // this.GetMaxOccurs here gives typeCode, while minOccurs and maxOccurs below come from
            // the base class.
            list.Add(NodeFactory.CreateIntAttribute("type", this.GetMaxOccurs()));
            list.Add(NodeFactory.CreateIntAttribute("minLen", this.Reset()));
            list.Add(NodeFactory.CreateIntAttribute("maxLen", this.GetMaxLength()));
            list.Add(NodeFactory.CreateIntAttribute("minOccurs", base.GetMinOccurs()));
            list.Add(NodeFactory.CreateIntAttribute("maxOccurs", base.GetMaxOccurs()));
            list.Add(NodeFactory.CreateAttribute("enum", this.JoinValues('\0')));
            return NodeFactory.CreateNode("sde", list, "");
        }
    }
}
