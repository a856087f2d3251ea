using System;

namespace Ixvazo
{
    /**
     * Parse an X12 XML schema file looking for a transaction set root node and convert it to a true HIERARCHICAL syntax Tag
     * structure.
     */
    internal sealed class SchemaConverter2 : AtomBase {
        private const String NameAttribute = "name";
        private const String RecordInfoPath = "annotation/appinfo/recordInfo";
        private const String MinOccursAttribute = "minOccurs";
        private const String MaxOccursAttribute = "maxOccurs";

        private String loopMarker = "Loop";
        private String rootElementName = "";
        private XmlStreamParser parser;

        public String GetLoopMarker() {
            return this.loopMarker;
        }

        public void SetLoopMarker(String cLoop) {
            this.loopMarker = cLoop;
        }

        public String GetRootElementName() {
            return this.rootElementName;
        }

        public void SetRootElementName(String cRootElementName) {
            this.rootElementName = cRootElementName;
        }

        /// <summary>
        /// The root element gives both the label and the subtree that is converted. In the default
        /// case FindRootElement also sets the version and document type.
        /// </summary>
        public TransactionSet2 ConvertFile(String c) {
            TransactionSet2 f = new TransactionSet2();
            this.parser = new XmlStreamParser(null, new object()); // Create a blank XPath document
            this.parser.SetBuildDom(true);
            this.parser.ReadFromFile(c); // Load the XSD document to be parsed.

            XmlNode n = FindRootElement(f); // Find the root element of the transaction

            f.SetLabel(this.GetAttribute(n, NameAttribute)); // Set the syntax name in the Tag to the name attribute of the element
            this.ParseChildren((SchemaNode)f, n); // Recursively build the Tag tree.

            return f;
        }

        public TransactionSet2 ConvertStream(ByteStream2 c) {
            this.parser = new XmlStreamParser(null, new object()); // Create a blank XPath document
            this.parser.SetBuildDom(true);
            this.parser.ReadFromStream(c); // Open a stream to load the XSD to be parsed.
            TransactionSet2 f = new TransactionSet2();
            XmlNode n = FindRootElement(f); // Find the root element of the transaction

            f.SetLabel(this.GetAttribute(n, NameAttribute)); // Set the syntax name in the Tag to the name attribute of the element
            this.ParseChildren((SchemaNode)f, n); // Recursively build the Tag tree.

            return f;
        }

        private void ParseChildren(SchemaNode c, XmlNode f) {
            // xs:element

            // xs:complexType
            // xs:sequence        - for each xs:element within sequence
            // xs:element
            // xs:complexType
            // xs:choice      - each item in the Choice collection is a xs:element with an 'element name' attribute.
            // xs:sequence    - each xs:element implies specific element within specific segment

            // xs:all			- not supported yet

            XmlNode n = f;
            // An xs:element is skipped to reach its complexType/sequence. A node with no such
            // sequence, such as xs:all or xs:choice, throws error 1099.
            if (n.GetValue().Equals("element")) {
                f = n.SelectNode("complexType/sequence"); // Skip the element, it's just the segment name
            }
            if (f == null) {
                throw new PgpException(1099, "Complex Types with xs:all or xs:choice are not supported at this time.");
            }
            for (XmlNode u = f.GetFirstChild(); u != null; u = u.GetNextSibling()) {
                if (u.GetValue().Equals("element")) {
                    // This will be another segment, set of segments, or an element reference
                    if (this.GetAttribute(u, "ref") != null) { // There is a "ref" attribute, it's a ref to an element
                        this.ParseElementReference(c, u);
                    } else {
                        this.ParseElement(c, u);
                    }
                }
            }
        }

        private void ParseElementReference(SchemaNode c, XmlNode f) {
            String n = this.GetAttribute(f, "ref"); // Get the 'ref=' attribute value = element name
            // The ref value is placed unescaped inside an XPath string literal, so a value
            // containing an apostrophe breaks the query. ExpectXPath fails if no element matches.
            String u = "/schema/element[@name='" + n + "']";
            parser.ExpectXPath(u); // Go find the element
            XmlNode v = parser.currentNode;
            SchemaNode z = this.ParseElement(c, v);
            // Occurrence limits and notes on the referencing node override those read from the
            // referenced element. Empty notes keep the element's own notes.
            z.SetMinOccurs(this.ReadMinOccurs(f));
            z.SetMaxOccurs(this.ReadMaxOccurs(f));
            String aa = this.GetNotes(f);
            if (!StringHelper.IsEmpty(aa)) {
                z.SetQualifier(aa);
            }
        }

        private SchemaNode ParseElement(SchemaNode c, XmlNode f) {
            String n = this.GetAttribute(f, NameAttribute);
            // Any name that contains the loop marker text is treated as a loop. The match is
            // case-sensitive and can fall anywhere in the name.
            if (this.IsLoop(n)) {
                return this.ParseLoop(c, f);
            }
            LoopDefinition u = this.ParseSegment(c, f); // Create and recursively parse a new Tag tree
            // The tag is the label up to the first '_'. For example "N1_PartyName" gives "N1".
            u.SetTag(this.StripSuffix(u.GetLabel())); // Derive the tag from the name
            return u;
        }

        private SchemaNode ParseLoop(SchemaNode c, XmlNode f) {
            LoopNode n = new LoopNode();
            n.SetLabel(this.GetAttribute(f, NameAttribute));
            n.SetMinOccurs(this.ReadMinOccurs(f));
            n.SetMaxOccurs(this.ReadMaxOccurs(f));
            n.SetQualifier(this.GetNotes(f));
            this.ParseChildren((SchemaNode)n, f);
            c.AddChild(n);
            return n;
        }

        private LoopDefinition ParseSegment(SchemaNode c, XmlNode f) {
            LoopDefinition n = new LoopDefinition();
            n.SetLabel(this.GetAttribute(f, NameAttribute));
            n.SetMinOccurs(this.ReadMinOccurs(f));
            n.SetMaxOccurs(this.ReadMaxOccurs(f));
            n.SetQualifier(this.GetNotes(f));

            // This expects a complexType/sequence; a segment without one fails here.
            for (XmlNode u = f.SelectNode("complexType/sequence").GetFirstChild(); u != null;
                 u = u.GetNextSibling()) {
                if (u.GetValue().Equals("element")) {
                    n.AddSegment(this.ParseField(u));
                }
            }
            // Find the Rules if any
            this.AddSegmentRules(n, f); // Identify and store the rules for this node
            c.AddChild(n);
            return n;
        }

        private void AddSegmentRules(LoopDefinition c, XmlNode f) {
            XmlNode n = this.FindRules(f); // Locate the rules for this element
            if (n == null) {
                return;
            }
            for (XmlNode u = n.GetFirstChild(); u != null; u = u.GetNextSibling()) {
                if (u.GetValue().Equals("Rule")) {
                    c.AddValidator(this.ParseRule(u));
                }
            }
        }

        private XmlNode FindRules(XmlNode c) {
            // The path is written "appInfo", while RecordInfoPath is written "appinfo". Node
            // matching may be case-sensitive, so the two are kept as they stand.
            PathQuery f = new PathQuery("annotation/appInfo/recordInfo", "/");
            return c.SelectFrom(f); // Go find the list of rule elements.
        }

        private ElementRuleValidator ParseRule(XmlNode c) {
            ElementRuleValidator f = new ElementRuleValidator();
            String n = this.GetAttribute(c, "subjects"); // Fetch the relation type of the rule
            f.SetValType(this.GetRelationType(n));
            // The rule's own qualifier attribute is added as the first subject, ahead of the
            // Subject children.
            f.AddSubject(this.GetAttribute(c, "qualifier"));

            // Build up the list of subject names
            for (XmlNode u = c.GetFirstChild(); u != null;
                 u = u.GetNextSibling()) {
                if (u.GetValue().Equals("Subject")) {
                    f.AddSubject(this.GetAttribute(u, NameAttribute)); // Append it to the list of subject
                }
            }
            return f;
        }

        /// <summary>
        /// The X12 names are matched exactly, while the EFACT names are matched by prefix. Anything
        /// unrecognised returns 0. A null value throws at the first StartsWith.
        /// </summary>
        private int GetRelationType(String c) {
            if ("X12ConditionDesignatorX_Paired".Equals(c)) {
                return 2; // Rel->Paired
            }
            if ("X12ConditionDesignatorX_Required".Equals(c)) {
                return 3; // Rel->Required
            }
            if ("X12ConditionDesignatorX_Exclusion".Equals(c)) {
                return 1; // Rel->Exclusive
            }
            if ("X12ConditionDesignatorX_Conditional".Equals(c)) {
                return 5; // Rel->Conditional
            }
            if ("X12ConditionDesignatorX_ListConditional".Equals(c)) {
                return 6; // Rel->List
            }

            if (c.StartsWith("EFACT_DependencyNote_D1", StringComparison.Ordinal)) {
                return 1; // Rel->Exclusive
            }

            if (c.StartsWith("EFACT_DependencyNote_D2", StringComparison.Ordinal)) {
                return 2; // Rel->Paired
            }

            if (c.StartsWith("EFACT_DependencyNote_D3", StringComparison.Ordinal)) {
                return 3; // Rel->Required
            }

            if (c.StartsWith("EFACT_DependencyNote_D4", StringComparison.Ordinal)) {
                return 4;
            }

            if (c.StartsWith("EFACT_DependencyNote_D5", StringComparison.Ordinal)) {
                return 5; // Rel->Conditional
            }

            if (c.StartsWith("EFACT_DependencyNote_D6", StringComparison.Ordinal)) {
                return 6; // Rel->List
            }

            if (c.StartsWith("EFACT_DependencyNote_D7", StringComparison.Ordinal)) {
                return 7; // Rel->Inclusive
            }

            return 0; // Rel->Unknown
        }

        private FieldDefinitionBase ParseField(XmlNode c) {
            if (this.GetAttribute(c, "ref") != null) { // References another element
                return this.ParseFieldReference(c);
            }

            if (this.GetAttribute(c, "type") != null) { // References a named type
                return this.ParseTypedField(c);
            }

            return this.ParseInlineField(c); // Inner complex type.
        }

        private FieldDefinitionBase ParseTypedField(XmlNode c) {
            String f = this.GetAttribute(c, "type"); // Get the reference to the type
            FieldDefinitionBase n = null;
            String u = "/schema/complexType[@name='" + f + "']";
            // A named complexType is tried first; if none is found, a simpleType of that name must
            // exist or ExpectXPath throws.
            if (this.parser.SelectNode(u)) {
                n = this.ParseComposite(this.parser.currentNode); // Build a new composite element object
                this.AddCompositeRules((SchemaGroup)n, c); // Apply rules associated with the element
            } else {
                u = "/schema/simpleType[@name='" + f + "']";
                this.parser.ExpectXPath(u); // Go find the element
                SimpleElement z = this.ParseSimpleType(this.parser.currentNode, null); // Create and recursively parse a new Tag
                // The type code comes from the type name, which replaces the code derived from the
                // restriction base.
                z.SetTypeCode(this.GetDataType(f));
                n = z;
            }
            // Name and occurrence limits come from the referencing element, not from the type
            // definition.
            n.SetValue(this.GetAttribute(c, NameAttribute)); // Assign name
            n.SetMinOccurs(this.ReadMinOccurs(c));
            n.SetMaxOccurs(this.ReadMaxOccurs(c));
            String v = this.GetNotes(c); // Append any notes
            if (!StringHelper.IsEmpty(v)) {
                n.SetNote(v);
            }
            return n;
        }

        private FieldDefinitionBase ParseInlineField(XmlNode c) {
            FieldDefinitionBase f = null;
            XmlNode n = c.SelectNode("complexType");
            if (n != null) {
                f = this.ParseComposite(n); // Build a new composite element object
                this.AddCompositeRules((SchemaGroup)f, c); // Apply rules associated with the element
            } else {
                f = this.ParseSimpleType(c.SelectNode("simpleType"), c.SelectNode("annotation"));
            }
            f.SetValue(this.GetAttribute(c, NameAttribute));
            f.SetMinOccurs(this.ReadMinOccurs(c));
            f.SetMaxOccurs(this.ReadMaxOccurs(c));
            // Notes are always set here, even when empty, unlike the reference paths.
            f.SetNote(this.GetNotes(c));
            return f;
        }

        private FieldDefinitionBase ParseFieldReference(XmlNode c) {
            String f = this.GetAttribute(c, "ref"); // Get the name of element to which this is a reference
            String n = "/schema/element[@name='" + f + "']";
            this.parser.ExpectXPath(n); // find the element
            XmlNode u = this.parser.currentNode;
            FieldDefinitionBase v = this.ParseField(u); // Create and recursively parse a new Tag tree
            v.SetMinOccurs(this.ReadMinOccurs(c));
            v.SetMaxOccurs(this.ReadMaxOccurs(c));
            String z = this.GetNotes(c); // Append the 'Notes' if any
            if (!StringHelper.IsEmpty(z)) {
                v.SetNote(z);
            }
            return v;
        }

        private SchemaGroup ParseComposite(XmlNode c) {
            SchemaGroup f = new SchemaGroup();
            f.SetValue(this.GetAttribute(c, NameAttribute));
            f.SetMinOccurs(this.ReadMinOccurs(c));
            f.SetMaxOccurs(this.ReadMaxOccurs(c));

            XmlNode n = c.SelectNode("sequence");
            if (n != null) {
                for (XmlNode u = n.GetFirstChild(); u != null; u = u.GetNextSibling()) {
                    if (u.GetValue().Equals("element")) {
                        f.AddChild(this.ParseField(u));
                    }
                }
            }
            return f;
        }

        private void AddCompositeRules(SchemaGroup c, XmlNode f) {
            XmlNode n = this.FindRules(f); // Locate the rules for this element
            if (n == null) {
                return;
            }
            for (XmlNode u = n.GetFirstChild(); u != null; u = u.GetNextSibling()) {
                if (u.GetValue().Equals("Rule")) {
                    c.AddRule(this.ParseRule(u));
                }
            }
        }

        private SimpleElement ParseSimpleType(XmlNode c, XmlNode f) {
            SimpleElement n = new SimpleElement();
            XmlNode u = c.SelectNode("restriction");
            this.ApplyRestrictions(n, u);
            String v = this.GetAttribute(u, "base");
            int z = this.GetDataType(v);
            // When the restriction base gives no known type, the STD_Info DataType in the
            // annotation is tried next.
            if (f != null && z == 0) {
                XmlNode aa = f.SelectNode("appinfo/STD_Info");
                if (aa != null) {
                    v = this.GetAttribute(aa, "DataType");
                    z = this.GetDataType(v);
                }
            }
            n.SetTypeCode(z);
            n.SetMinOccurs(this.ReadMinOccurs(c));
            n.SetMaxOccurs(this.ReadMaxOccurs(c));
            return n;
        }

        private string GetNotes(XmlNode c) {
            if (c != null) {
                // A recordInfo note is preferred; a fieldInfo note is used only when there is no
                // recordInfo node. With neither, the result is an empty string.
                XmlNode f = c.SelectNode(RecordInfoPath);
                if (f != null) {
                    return this.GetAttribute(f, "notes");
                }
                XmlNode n = c.SelectNode("annotation/appinfo/fieldInfo");
                if (n != null) {
                    return this.GetAttribute(n, "notes");
                }
            }
            return "";
        }

        private void ApplyRestrictions(SimpleElement c, XmlNode f)
        {
            // Only enumeration, minLength and maxLength are read; other facets are ignored. A
            // length value that is not numeric throws from int.Parse.
            for (XmlNode n = f.GetFirstChild(); n != null; n = n.GetNextSibling())
            {
                string u = n.GetValue();
                if (u.Equals("enumeration"))
                {
                    c.AddValue(this.GetAttribute(n, "value"));
                }
                else if (u.Equals("minLength"))
                {
                    c.SetMinLength(int.Parse(this.GetAttribute(n, "value")));
                }
                else if (u.Equals("maxLength"))
                {
                    c.SetMaxLength(int.Parse(this.GetAttribute(n, "value")));
                }
            }
        }
        private bool IsLoop(string c) {
            if (c.IndexOf(this.loopMarker, StringComparison.Ordinal) >= 0) {
                return true;
            }
            return false;
        }
        
        private string StripSuffix(string c)
        {
            // With no '_', or '_' in first position, the name is returned unchanged.
            int f = c.IndexOf('_');
            if (f > 0)
            {
                return StringHelper.Substring(c, 0, f);
            }
            return c;
        }
        
        /// <summary>
        /// A missing or empty attribute gives 1, matching the XML Schema default.
        /// </summary>
        private int ReadMinOccurs(XmlNode c)
        {
            string f = this.GetAttribute(c, MinOccursAttribute);
            if (f == null || f.Length == 0)
            {
                return 1;
            }
            return int.Parse(f);
        }

        private int ReadMaxOccurs(XmlNode c)
        {
            string f = this.GetAttribute(c, MaxOccursAttribute);
            if (f == null || f.Length == 0)
            {
                return 1;
            }
            // "unbounded" is stored as -1.
            if (f.Equals("unbounded"))
            {
                return -1;
            }
            return int.Parse(f);
        }

        private XmlNode FindRootElement(TransactionSet2 c)
        {
            string f = "";
            // A configured root name selects that element directly; any failure is reported as
            // error 207.
            if (StringHelper.EqualsIgnoreCase(this.rootElementName, "") == false)
            {
                try
                {
                    f = "/schema/element[@name='" + this.rootElementName + "']";
                    this.parser.ExpectXPath(f);
                }
                catch (Exception)
                {
                    throw new PgpException(207,
                            "Invalid XPath: " + f + ". Failed to find transaction set root element, try config 'XsdRootElement'");
                }
                return this.parser.currentNode;
            }
            else
            {
                f = "/xs:schema/xs:annotation/xs:appinfo/schemaInfo[@standard='EDI']";
                try
                {
                    // see if it's an X12 schema
                    this.parser.ExpectXPath(f);
                }
                catch (Exception)
                {
                    throw new PgpException(207,
                            "Invalid XPath: " + f + ". Failed to find transaction set root element, try config 'XsdRootElement'");
                }
                // In the default case the schemaInfo attributes supply the version and document
                // type, and root_reference names the root element.
                c.SetVersion(this.parser.GetAttribute("standards_version"));
                c.SetDocType(this.parser.GetAttribute("document_type"));
                String n = this.parser.GetAttribute("root_reference");
                if (c.GetMinOccurs() == null || c.GetMinOccurs().Length == 0)
                {
                    String u = c.IsRequired();
                    // The document type is the text after the required marker plus one separator
                    // character, cut at the next '_' after its first position. For example, with
                    // marker "X12", "X12_850_Loop0000" gives "850".
                    int v = n.IndexOf(u, StringComparison.Ordinal);
                    String z = StringHelper.Substring(n, v + u.Length + 1);
                    v = z.IndexOf('_');
                    if (v > 0)
                    { // If there is one, it's probably 'Loop0000' or 'Loop1234'
                        z = StringHelper.Substring(z, 0, v);
                    }
                    c.SetDocType(z);
                }
                f = "/schema/element[@name='" + n + "']";
                this.parser.ExpectXPath(f);
                return this.parser.currentNode;
            }
        }

        // Convenience Methods

        private String GetAttribute(XmlNode c, String f) {
            ObjectList n = c.attributes;
            for (int u = 0; u < n.GetCount(); u++) {
                XmlAttribute v = (XmlAttribute)n.Get(u);
                if (v.GetLocalName().Equals(f)) {
                    return v.GetValue();
                }
            }
            return null;
        }

        private int GetDataType(String c) {
            // The order of tests matters because matching is by substring. "ID" and "AN" are tried
            // before "A", and "DT" before "N", so that for example "AN" gives 3 and not 2.
            if (c.IndexOf("ID", StringComparison.Ordinal) >= 0) {
                return 1;
            }
            if (c.IndexOf("AN", StringComparison.Ordinal) >= 0) {
                return 3;
            }
            if (c.IndexOf("A", StringComparison.Ordinal) >= 0) {
                return 2; // Alphabetic
            }
            if (c.IndexOf("DT", StringComparison.Ordinal) >= 0) {
                return 5; // Date
            }
            if (c.IndexOf("TM", StringComparison.Ordinal) >= 0) {
                return 6; // Time
            }
            if (c.IndexOf("N", StringComparison.Ordinal) >= 0) {
                return 4; // Numeric
            }
            if (c.IndexOf("R", StringComparison.Ordinal) >= 0) {
                return 7; // Real (Decimal)
            }
            return 0;
        }
    }
}
