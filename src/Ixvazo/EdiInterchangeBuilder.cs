using System;
using System.Collections;


namespace Ixvazo {
    /**
     * This class is used to generate EDIFACT syntax specific delimiters and
     * positional structures.
     */
    internal sealed class EdiInterchangeBuilder : AtomBase {
        private Hashtable labelCounters = new Hashtable();

        /**
         * Given a filename for the records structure, build a syntax Tag hierarchy
         * structure for EDIFACT EANCOM.
         * <p>
         * The top level Tag is an object that represents the ISA, GS and the
         * Interchange structure. The second level is an object that represents the
         * Transaction and the third level is composed of objects representing the
         * Body of the EANCOM transaction structure.
         * 
         * @param filename
         * @return syntax Tag structure
         */
        public TransactionSet2 BuildInterchange(String c) {
            SchemaContext d = RecordDefinitionParser.ReadRecordsFromText(c); // read the EDIFACT records structure from file
            TransactionSet2 f = new TransactionSet2(); // instantiate the top level construct object
            int i = d.GetContextLevel();
            if (i == 0) {
                f.SetSpecName("X12");
            } else if (i == 1) {
                f.SetSpecName("EFACT");
            }
            f.SetDocType(d.GetContextName());
            f.SetVersion(d.GetContextValue());
            // The label is built from the new set's defaults: max occurs, required flag and min
            // occurs, joined with "_".
            String n = f.GetMaxOccurs() + "_" + f.IsRequired() + "_";
            f.SetLabel(n + f.GetMinOccurs());

            // Now build the nodes for the elements and recurse through the subsets
            this.AddRootSegment((SchemaNode)f, d, d.GetContextRoot());

            return f;
        }

        /**
         * Add the first segment of the structure and then each of the segments
         * nested below it at the same level.
         * 
         * @param parent
         * @param context
         * @param node
         */
        private void AddRootSegment(SchemaNode c, SchemaContext d, SegmentNode f) {
            LoopDefinition segment = new LoopDefinition();
            // Labels come from per-tag counters kept for the life of this builder. A second build
            // on the same instance goes on numbering from where the last one stopped.
            segment.SetLabel(Hl7Utilities.NextSequenceName(labelCounters, f.GetTag(), false));
            segment.SetTag(f.GetTag());
            segment.SetMinOccurs(f.GetMinOccurs());
            segment.SetMaxOccurs(f.GetMaxOccurs());
            SegmentDefinition2 definition = d.FindContextEntry(f.GetTag());
            if (definition == null) {
                throw Hl7Utilities.SchemaValidationError("Could not find segment " + f.GetTag());
            }
            this.AddElements(segment, definition);
            c.AddChild(segment);

            ObjectList children = f.GetChildren();
            int last = children.GetCount() - 1;
            for (int s = 0; s < last; s++) {
                AddSegmentNode(c, d, (SegmentNode)children.Get(s));
            }
            AddSegmentNode(c, d, (SegmentNode)children.Get(last));
        }

        /**
         * Add a segment; a segment with nested segments opens a loop that holds
         * the segment and its nested segments.
         * 
         * @param parent
         * @param context
         * @param node
         */
        private void AddSegmentNode(SchemaNode c, SchemaContext d, SegmentNode f) {
            LoopDefinition segment = new LoopDefinition();
            segment.SetMinOccurs(f.GetMinOccurs());
            segment.SetMaxOccurs(f.GetMaxOccurs());
            segment.SetTag(f.GetTag());
            segment.SetLabel(Hl7Utilities.NextSequenceName(labelCounters, f.GetTag(), false));
            // For a segment with children, the loop takes over the node's occurrence limits and
            // the segment is fixed at exactly once per loop. For example, MAX 3 with children
            // gives a loop of 0..3 or 1..3 around a 1..1 segment. The segment and its children are
            // then added to the loop, not to the parent.
            if (f.HasChildren()) {
                // The loop takes over the occurrence limits, the segment occurs once per loop
                LoopNode loop = new LoopNode();
                loop.SetLabel(Hl7Utilities.NextSequenceName(labelCounters, f.GetTag() + "Loop", true));
                loop.SetMaxOccurs(f.GetMaxOccurs());
                loop.SetMinOccurs(f.GetMinOccurs());
                segment.SetMinOccurs(1);
                segment.SetMaxOccurs(1);
                c.AddChild(loop);
                c = loop;
            }
            SegmentDefinition2 definition = d.FindContextEntry(f.GetTag());
            if (definition == null) {
                throw Hl7Utilities.SchemaValidationError("Could not find segment " + f.GetTag());
            }
            this.AddElements(segment, definition);
            c.AddChild(segment);
            if (f.HasChildren()) {
                ObjectList children = f.GetChildren();
                for (int s = 0; s < children.GetCount(); s++) {
                    AddSegmentNode(c, d, (SegmentNode)children.Get(s));
                }
            }
        }

        /**
         * Given an element structure from the records structure, build a syntax Tag
         * hierarchy structure for EAN composites and elements.
         * 
         * @param tag
         * @param element
         */
        private void AddElements(LoopDefinition c, SegmentDefinition2 d) {
            ObjectList j = d.GetElements();
            for (int i = 0; i < j.GetCount(); i++) {
                ParseState n = (ParseState)j.Get(i);
                // BOTSID elements are left out of the built segment.
                if (Hl7Utilities.EqualsNullSafe("BOTSID", n.GetCurrentText())) // skip BOTSIDs
                    continue;
                if (n.HasChildren()) {
                    c.AddSegment(this.BuildComposite(n));
                }
                else {
                    c.AddSegment(this.BuildSimpleElement(n));
                }
            }
        }

        /**
         * Generate a composite element structure.
         * 
         * @param element
         * @return composite element structure node
         */
        private SchemaGroup BuildComposite(ParseState c) {
            SchemaGroup d = new SchemaGroup();
            d.SetValue(this.ReplaceHashes(c.GetCurrentText()));
            d.SetMinOccurs(this.UsageToMinOccurs(c.GetDelimiter()));
            ObjectList j = c.GetChildren();
            for (int i = 0; i < j.GetCount(); i++) {
                ParseState n = (ParseState)j.Get(i);
                SimpleElement o = this.BuildSimpleElement(n);
                // Child names are the composite name with a padded position starting at 1.
                o.SetValue(Hl7Utilities.AppendPaddedNumber(d.GetValue(), i + 1));
                d.AddChild(o);
            }
            return d;
        }

        /**
         * Generate a data element structure.
         * 
         * @param element
         * @return data element structure node
         */
        private SimpleElement BuildSimpleElement(ParseState c) {
            SimpleElement d = new SimpleElement();

            d.SetValue(this.ReplaceHashes(c.GetCurrentText()));
            d.SetMinLength(c.GetMinCount());
            d.SetMaxLength(c.GetMaxCount());
            d.SetTypeCode(Hl7Utilities.DataTypeCode(c.GetValueText()));
            d.SetMinOccurs(this.UsageToMinOccurs(c.GetDelimiter()));
            return d;
        }

        private String ReplaceHashes(String c) {
            // '#' in definition names becomes '_' in built names.
            return c.Replace('#', '_');
        }

        private int UsageToMinOccurs(char c) {
            if (c == 'M') { // Mandatory
                return 1;
            }
            return 0;
        }
    }
}
