using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace Ixvazo {
    /**
     * Utility class that parses a Python-style records definition file
     */
    internal sealed class RecordDefinitionParser : AtomBase {
        /// <summary>
        /// Group 1 is the first three digits of the file name and group 2 the next five; one more
        /// digit and ".py" must follow. For example "850004010.py" gives name "850" and value
        /// "00401".
        /// </summary>
        internal static PatternMatcher NumericFilePattern = new PatternMatcher("(\\d{3,3})(\\d{5,5})\\d\\.py");
        /// <summary>
        /// Group 1 is six word characters and group 2 four letters or digits, then two more word
        /// characters and ".py".
        /// </summary>
        internal static PatternMatcher AlphaNumericFilePattern = new PatternMatcher("(\\w{6,6})([a-zA-Z0-9]{4,4})\\w\\w\\.py");

        /**
         * Given a filename (full path) to a records structure, return a Tag tree.
         * 
         * @param filespec
         * @return Tag pointing to the records structure
         */
        public static SchemaContext ReadRecordsFromText(String c) {
            // The reader is closed in the finally block even when parsing throws; an IOException
            // is rethrown wrapped in PgpException.
            FilePath d = new FilePath(c);
            TokenReader3 f = null;
            try {
                f = new TokenReader3(new FileInputStream(d));
                return ParseStructure(f, d);
            } catch (IOException n) {
                throw new PgpException(n);
            } finally {
                if (f != null) {
                    f.Close();
                }
            }
        }

        /**
         * Read an element structure from the definition file.
         * 
         * @param reader
         * @return element
         */
        protected internal static ParseState ReadElement(TokenReader3 c) {
            // <element-definition>
            if (c.IsEndOfStream()) {
                return null;
            }
            String d = c.ReadToken();
            // { IDENTIFIER ,UM (S,R) ,(M,3) ,a } or { BOTSID } or { }
            if (c.IsToken(d, "[")) {
                d = c.ReadToken();
            } else if (c.IsToken(d, "]")) {
                return null;
            } // </element-definition-begin>
            // The name token must be present; at end of input this throws a premature-end error
            // instead of building an element.
            c.RequireToken(d, "element name"); //        IDENTIFIER , UMS (S,R) (M,3) a
            ParseState f = new ParseState();
            f.SetCurrentText(d); // Set the segment ID
            c.ExpectToken(c.ReadToken(), ","); //       UMS , (S,R) (M,3) a
            d = c.ReadRequiredToken("element usage"); //        (S,R) (M,3) a
            // Only the first character of the usage token is kept; 'M' is later read as mandatory,
            // and any other letter as optional.
            f.SetDelimiter(d[0]); // extract 1st character
            c.ExpectToken(c.ReadToken(), ","); //       (S,R) , (M,3) a
            // The next thing is either the type and length for a simple element, or
            // a field structure for a composite
            d = c.ReadRequiredToken("element max length, '(' or '['"); //        (M,3) , a
            // A "[" where a length is expected marks a composite. Its children are read and the
            // closing "]" is consumed before returning, so a composite has no lengths and no data
            // type.
            if (c.IsToken(d, "[")) { // If it's a bracket, this element is an element
                // It's a composite, just recurse
                ReadComposite(f, c);
                c.ExpectToken(c.ReadToken(), "]"); // Swallow the bracket character
                return f;
            }
            // "(min,max)" sets both limits. A single number sets only the max, and the min keeps
            // its default.
            if (c.IsToken(d, "(")) {
                d = c.ReadRequiredToken("element min length"); //        M
                f.SetMinCount(Hl7Utilities.ParseInt(d)); // mex length -> min length
                c.ExpectToken(c.ReadToken(), ","); // swallow the comma
                d = c.ReadRequiredToken("element max length"); //        3
                f.SetMaxCount(Hl7Utilities.ParseInt(d));
                c.ExpectToken(c.ReadToken(), ")"); // Swallow the close paren
            } else {
                f.SetMaxCount(Hl7Utilities.ParseInt(d));
            }
            c.ExpectToken(c.ReadToken(), ","); //       , a
            // Next we have the max length or bracket
            d = c.ReadToken(); //        a
            c.RequireToken(d, "element data type"); //       a
            f.SetValueText(d);
            // </element-definition-end>
            // All data elements are simple, there's no reason to recurse
            c.ExpectToken(c.ReadToken(), "]"); // Swallow the close bracket character
            return f;
        }

        /**
         * This is used only for composite elements, and only EDIFACT has composite
         * elements.
         * 
         * @param element
         * @param reader
         */
        private static void ReadComposite(ParseState c, TokenReader3 d) {
            // This top has already consumed the '[' and will consume the ']' at
            // its end
            while (true) {
                ParseState f = ReadElement(d);
                if (f == null) { // It was a bracket, we're done.
                    break;
                }
                c.AddChild(f);
                String i = d.ReadToken();
                if (d.IsToken(i, "]")) // end of the composite field
                {
                    break;
                }
                d.ExpectToken(i, ",");
            }
        }

        /**
         * Given a filename (full path) to a records structure, return a hash of the
         * element definitions keyed by the element tag.
         * 
         * @param filename
         * @return records definitions in a hash keyed by the element tag
         */
        public static Hashtable ReadDefinitionsFromStream(FilePath c) {
            // The stream is opened before the try, so if opening fails there is nothing to close.
            TokenReader3 d = new TokenReader3(new FileInputStream(c));
            try {
                return ParseRecordDefinitions(d);
            } finally {
                d.Close();
            }
        }

        /**
         * @param c
         * @return records definitions in a hash keyed by the element tag
         */
        public static Hashtable ParseRecordDefinitions(TokenReader3 c) {
            Hashtable d = new Hashtable();
            // Get to recorddef
            String f = null;
            // Skips tokens until "recorddefs" is found. Reaching end of input first throws a
            // premature-end error.
            do {
                f = c.ReadToken();
                c.RequireToken(f, "recorddefs");
            } while (!c.IsToken(f, "recorddefs"));
            c.ExpectToken(c.ReadToken(), "=");
            c.ExpectToken(c.ReadToken(), "{");
            while (true) {
                SegmentDefinition2 i = ReadRecordDefinition(c);
                if (i == null) {
                    break;
                }
                // Records are keyed by name, so every record in the block needs its own name.
                DictionaryHelper.SetValue(d, i.GetName(), i);
                // After each record the next token must be "," or "}"; anything else throws.
                f = c.ReadRequiredToken(", or }");
                if (c.IsToken(f, "}")) {
                    break;
                }
                c.ExpectToken(f, ","); // now match the comma
            }
            return d;
        }

        /**
         * Read a record structure from the definition file.
         * 
         * @param c
         * @return record
         */
        public static SegmentDefinition2 ReadRecordDefinition(TokenReader3 c) {
            // <element-definition>
            if (c.IsEndOfStream()) {
                return null;
            }
            String d = c.ReadToken();
            if (Hl7Utilities.IsNullOrEmpty(d) || c.IsToken(d, "}")) {
                return null;
            }
            String n = d;
            c.ExpectToken(c.ReadToken(), ":");
            SegmentDefinition2 f = new SegmentDefinition2(n);
            // Gobble 'node'
            d = c.ReadToken();
            // Gobble '['
            d = c.ReadToken();
            c.ExpectToken(d, "[");
            while (true) {
                ParseState i = ReadElement(c);
                if (i == null) {
                    break;
                }
                f.AddElement(i);
                d = c.ReadRequiredToken(", or ]");
                if (c.IsToken(d, "]")) {
                    break;
                }
                c.ExpectToken(d, ","); // Gobble the comma
            }
            return f;
        }

        /**
         * This parses the subset tag of the format:
         * 
         * { ID: SG1 , MIN:0 , MAX:1 , LEVEL: [ { ID: BGN , MIN:0 , MAX:1 } , { ID:
         * NTE , MIN:1 , MAX:1 } , { ID: PER , MIN:1 , MAX:3 } ] }
         * 
         * @param reader
         * @return segment
         */
        public static SegmentNode ReadSegmentNode(TokenReader3 c) {
            if (c.IsEndOfStream()) {
                return null;
            }
            String d = c.ReadToken();
            if (c.IsToken(d, "{")) {
                d = c.ReadToken();
            } else if (c.IsToken(d, "]")) {
                return null;
            }
            SegmentNode f = new SegmentNode();
            // It's an object so just recurse
            while (true) {
                String i = d;
                c.ExpectToken(c.ReadToken(), ":");
                if (StringHelper.EqualsIgnoreCase(i, "ID")) {
                    f.SetTag(c.ReadRequiredToken("segment tag"));
                } else if (StringHelper.EqualsIgnoreCase(i, "MIN")) {
                    f.SetMinOccurs(Hl7Utilities.ParseInt(c.ReadRequiredToken("min occurs")));
                } else if (StringHelper.EqualsIgnoreCase(i, "MAX")) {
                    f.SetMaxOccurs(Hl7Utilities.ParseInt(c.ReadRequiredToken("max occurs")));
                } else if (StringHelper.EqualsIgnoreCase(i, "LEVEL")) {
                    // The LEVEL value is a bracketed list that becomes the children of this node.
                    ReadSegmentLevel(c, f);
                } else {
                    c.ReadRequiredToken("field value");
                }
                d = c.ReadToken();
                if (c.IsToken(d, "}")) {
                    break;
                }
                c.ExpectToken(d, ",");
                d = c.ReadRequiredToken("field name");
            }
            return f;
        }

        /// <summary>
        /// Reads "[", then nodes separated by "," until "]". A node that returns null ends the loop
        /// without reading a separator.
        /// </summary>
        private static void ReadSegmentLevel(TokenReader3 c, SegmentNode d) {
            String f = null;
            c.ExpectToken(c.ReadToken(), "[");
            do {
                SegmentNode i = ReadSegmentNode(c);
                if (i == null) {
                    break;
                }
                d.AddChild(i);
                f = c.ReadRequiredToken(", or ]");
            } while (!c.IsToken(f, "]"));
        }

        private static SchemaContext ParseStructure(TokenReader3 c, FilePath d) {
            String f = null; // the current data token
            SchemaContext i = new SchemaContext();
            // Sets the context level, name and value from the file name before the content is
            // read.
            ParseFileName(i, d.GetName());

            // Scans for "from X" until X starts with "records". That token names the definitions
            // file, which is read from the same directory with ".py" appended.
            while (true) {
                // If there is no matching import, this throws a premature-end error at end of
                // input.
                f = c.ReadRequiredToken("records file name");
                if (c.IsToken("from", f)) {
                    // The next thing was the import statement, read the file name
                    f = c.ReadRequiredToken("import file name");
                    if (f.StartsWith("records",StringComparison.Ordinal))
                    {
                        break;
                    }
                }
            }
            FilePath o = new FilePath(d.GetParent(), f + ".py");
            i.SetContextLookup(ReadDefinitionsFromStream(o));

            // Skips ahead to "structure = [" and reads one root node. An optional trailing comma
            // may come before the closing "]".
            do {
                f = c.ReadToken();
                c.RequireToken(f, "structure");
            } while (!c.IsToken(f, "structure"));
            c.ExpectToken(c.ReadToken(), "=");
            c.ExpectToken(c.ReadToken(), "[");
            i.SetContextRoot(ReadSegmentNode(c)); // Now go parse the tag tree
            f = c.ReadToken(); // Gobble the trailing comma if there
            if (f.Equals(",")) {
                f = c.ReadToken();
            }

            c.ExpectToken(f, "]");
            return i;
        }

        /// <summary>
        /// Level 0 is set when the numeric pattern matches and level 1 when the alphanumeric one
        /// does. If neither matches, the context is left unchanged.
        /// </summary>
        private static void ParseFileName(SchemaContext c, String d) {
            PatternMatcher f = NumericFilePattern;
            bool i = false;
            try {
                // Each shared pattern object is locked while in use, so concurrent parses do not
                // share match state.
                System.Threading.Monitor.Enter(f, ref i);
                MatchResult n = NumericFilePattern.Match(d);
                if (n.HasMatch()) {
                    c.SetContextLevel(0);
                    c.SetContextName(n.GetGroup(1).ToUpper(CultureInfo.InvariantCulture));
                    c.SetContextValue(n.GetGroup(2).ToUpper(CultureInfo.InvariantCulture));
                    // A numeric match returns at once, so the alphanumeric pattern is only tried
                    // when the numeric one fails.
                    return;
                }
            } finally {
                if (i) {
                    System.Threading.Monitor.Exit(f);
                }
            }

            f = AlphaNumericFilePattern;
            i = false;
            try {
                System.Threading.Monitor.Enter(f, ref i);
                MatchResult o = AlphaNumericFilePattern.Match(d);
                if (o.HasMatch()) {
                    c.SetContextLevel(1);
                    c.SetContextName(o.GetGroup(1).ToUpper(CultureInfo.InvariantCulture));
                    c.SetContextValue(o.GetGroup(2).ToUpper(CultureInfo.InvariantCulture));
                }
            } finally {
                if (i) {
                    System.Threading.Monitor.Exit(f);
                }
            }
        }
    }
}
