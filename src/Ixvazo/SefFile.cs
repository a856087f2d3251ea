/*
 * Holds the model built from one SEF source: a title, a numeric form type, a name, five hash
 * tables and an ordered list of text records. SefReader creates a fresh instance per parse and
 * calls SetTitle, SetFormType and ParseName from the .INI line, in that order. It then fills the
 * tables section by section through the Add methods. Each Add except AddRule stores an object
 * through DictionaryHelper.SetValue under a key read from that object, and the matching Find
 * method reads the same table and casts the result back to its type.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// A type holds an internal SEF structure for a version, such as X12V4010Syntax.
    /// </summary>
    internal sealed class SefFile : AtomBase
    {
        private int formType;
        private string name;
        private string title = "";

        // key = set name, value = TransactionSet
        private System.Collections.Hashtable sets = new System.Collections.Hashtable();

        // key = segment name, value = Segment
        private System.Collections.Hashtable fields = new System.Collections.Hashtable();
        // key = composite name, value = ElementSet
        private System.Collections.Hashtable composites = new System.Collections.Hashtable();

        // key = element id, value = ElementInfo
        private System.Collections.Hashtable elements = new System.Collections.Hashtable();
        // key = segment name, value = Segment2
        private System.Collections.Hashtable segments = new System.Collections.Hashtable();
        private ObjectList rules = new ObjectList();

        public SefFile()
        {
            formType = 0;
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;
        }

        public int GetFormType()
        {
            return formType;
        }

        public void SetFormType(string value)
        {
            // A null value throws here, since ToUpper runs before any check; matching is
            // case-insensitive, so "un" maps to 1.
            value = value.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            if (value.Equals("X"))
            {
                formType = 0;
            }
            else if (value.Equals("UN"))
            {
                formType = 1;
            }
            else if (value.Equals("TD"))
            {
                // Any unrecognized text leaves formType unchanged, which is 0 unless it was set
                // earlier.
                formType = 3;
            }
        }

        public string GetName()
        {
            return name;
        }

        public void ParseName(string value)
        {
            string[] parts = Hl7Utilities.SplitString(value, ' ');
            if (parts.Length >= 2)
            {
                // Reads formType, so SetFormType must run first. With form type 0 only the first
                // two characters of the second word are kept, so "AB 1234" gives "AB12"; any other
                // form type gives "AB1234". A second word shorter than two characters makes
                // Substring throw.
                name = parts[0] + (formType == 0 ? parts[1].Substring(0, 2) : parts[1]);
            }
            else if (parts.Length == 1)
            {
                // A single word becomes the name as is; if the split yields no parts, name keeps
                // its previous value, which is null on a new instance.
                name = parts[0];
            }
        }

        public System.Collections.Hashtable GetElements()
        {
            // Returns the table that AddElement and FindElement use, holding TransactionSet values
            // keyed by set name.
            return sets;
        }

        public System.Collections.Hashtable GetFields()
        {
            return fields;
        }

        public System.Collections.Hashtable GetSets()
        {
            return composites;
        }

        public System.Collections.Hashtable GetComposites()
        {
            return elements;
        }

        public System.Collections.Hashtable GetSegments()
        {
            return segments;
        }

        public ObjectList GetRules()
        {
            return rules;
        }

        public void AddElement(TransactionSet set)
        {
            DictionaryHelper.SetValue(sets, set.GetName(), set);
        }

        public TransactionSet FindElement(string key)
        {
            return (TransactionSet)DictionaryHelper.Get(sets, key);
        }

        public void AddField(Segment segment)
        {
            DictionaryHelper.SetValue(fields, segment.GetName(), segment);
        }

        public Segment FindField(string key)
        {
            return (Segment)DictionaryHelper.Get(fields, key);
        }

        public void AddSet(ElementSet set)
        {
            DictionaryHelper.SetValue(composites, set.GetName(), set);
        }

        public ElementSet FindSet(string key)
        {
            return (ElementSet)DictionaryHelper.Get(composites, key);
        }

        public void AddElementInfo(ElementInfo info)
        {
            DictionaryHelper.SetValue(elements, info.GetId(), info);
        }

        public ElementInfo FindElementInfo(string key)
        {
            return (ElementInfo)DictionaryHelper.Get(elements, key);
        }

        public void AddSegment(Segment2 segment)
        {
            DictionaryHelper.SetValue(segments, segment.Name(), segment);
        }

        public Segment2 FindSegment(string key)
        {
            return (Segment2)DictionaryHelper.Get(segments, key);
        }

        public void AddRule(SefRecord record)
        {
            rules.Add(record);
        }
    }
}
