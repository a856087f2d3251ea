#pragma warning disable 1591

using System;
using System.IO;
using System.Text;

namespace talvoria
{
    /// <summary>
    /// Schema-driven EDI parser. Feeds the input to the tokenizer, optionally builds an element tree
    /// that can be navigated by XPath, and forwards the parsing events to the owning parser.
    /// </summary>
    internal class iCf : iBU, RRx
    {
        #region Constants
        /// <summary>
        /// Process the Level At Set.
        /// </summary>
        protected internal const int atSet = 0x0000;
        /// <summary>
        /// Process the Level At Interchange.
        /// </summary>
        protected internal const int atInterchange = 0x0001;
        /// <summary>
        /// Process the Level At Group.
        /// </summary>
        protected internal const int atGroup = 0x0002;
        /// <summary>
        /// Process the Level At Transaction Set.
        /// </summary>
        protected internal const int atTransactionSet = 0x0003;
        #endregion
        #region Private Data Member(s)

        private const int OPEN_NONE_FLAG           = 0x0;
        private const int OPEN_INTERCHANGE_FLAG    = 0x1;
        private const int OPEN_GROUP_FLAG          = 0x2;
        private const int OPEN_SET_FLAG            = 0x4;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_UNKNOWN                        = 0;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_INTERCHANGE                    = 1;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_FUNCTIONAL_GROUP               = 2;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_TRANSACTION_SET                = 3;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_INTERCHANGE_HEADER             = 4;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_FUNCTIONAL_GROUP_HEADER        = 5;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_TRANSACTION_SET_HEADER         = 6;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_DATA_SEGMENT                   = 7;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_LOOP                           = 8;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_TRANSACTION_SET_TRAILER        = 9;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_FUNCTIONAL_GROUP_TRAILER       = 10;

        /// <summary>
        /// Legal constant for the EDI element type.
        /// </summary>
        private const int EDI_TYPE_INTERCHANGE_TRAILER            = 11;

        /// <summary>
        /// Fallback attribute collection returned when no attributes are available.
        /// </summary>
        private static RCi EDIElements                            = new RCi();

        /// <summary>
        /// Encoding used to read the input file or stream.
        /// </summary>
        private string m_encoding            = "ASCII";

        /// <summary>
        /// Level at which HandleEvents is called.
        /// </summary>
        private int m_level                  = atInterchange;

        /// <summary>
        /// Holds the offset of the file that is being parsed
        /// </summary>
        private long m_offsetInFile;

        /// <summary>
        /// Holds the flags of the currently open interchange, functional group and transaction set
        /// </summary>
        private int m_openBlockFlag;

        /// <summary>
        /// Indicates whether or not the XPath is resolved to the element's own path when it is set
        /// </summary>
        private bool m_resolveByID;

        /// <summary>
        /// Indicates whether or not the parser is busy
        /// </summary>
        private bool m_busy;

        /// <summary>
        /// Holds the EDI string to parse
        /// </summary>
        private string m_inputString         = "";

        /// <summary>
        /// Holds the path of the EDI file to parse
        /// </summary>
        private string m_inputFile           = "";

        /// <summary>
        /// Holds the location of the Xpath
        /// </summary>
        private string m_xpath;

        /// <summary>
        /// Tokenizer that splits the input into segments and elements
        /// </summary>
        private RRG m_ediTokenizer;

        /// <summary>
        /// Holds the attributes of the segment that was processed last
        /// </summary>
        private iCN m_txHeader;

        /// <summary>
        /// Holds the root of the element tree
        /// </summary>
        private iCs m_root;

        /// <summary>
        /// Holds the element of the tree under which new elements are added
        /// </summary>
        private iCs m_context;

        /// <summary>
        /// Holds the element found by the current XPath
        /// </summary>
        private iCs m_currentElement;

        /// <summary>
        /// Indicates whether or not the attributes use the schema id
        /// </summary>
        private bool m_useSchemaID;

        /// <summary>
        /// Indicates whether or not should preserve white spaces before the actual data.
        /// </summary>
        private bool m_preserveWhitespace;

        /// <summary>
        /// Indicates whether or not a short ISA header is allowed
        /// </summary>
        private bool m_allowShortISAHeader;

        /// <summary>
        /// Holds the ISADelimiter field
        /// </summary>
        private string m_isaDelimiter        = "";

        /// <summary>
        /// Indicates whether or not changing a delimiter is only allowed after the StartInterchange event is fired
        /// </summary>
        private bool m_changeDelimiterCheck  = true;

        /// <summary>
        /// Holds the stream to parse
        /// </summary>
        private RCD m_streamToParse;

        /// <summary>
        /// Holds the the EdiParser parameter needed to delegate the call.
        /// </summary>
        private RiQ m_ediParser;

        /// <summary>
        /// Creates the elements of the tree
        /// </summary>
        private iCx m_elementFactory = new iCx();
        #endregion // END Private Data Member(s)

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        public iCf(object parser, object obj) : base(obj)
        {
            if (parser != null && parser is RiQ)
            {
                this.m_ediParser = (RiQ)parser;
            }
            // The tokenizer must exist before Reset, because Reset_Internal calls into it.
            m_ediTokenizer = new RRG(this);
            m_ediTokenizer.D((RRl)this);
            // Reset sets m_level to 0 (atSet). Gi then sets the base level and hands the table
            // specification to the tokenizer.
            Reset();
            Gi(atSet);
        }

        #endregion // End constructor(s)

        #region Private method(s)

        /// <summary>
        /// Reset default parameters to default values
        /// </summary>
        private void Reset()
        {
            // This resets only this class's level. The base level set through Gi is left as it is.
            m_level                    = 0;

            m_useSchemaID              = false;
            m_preserveWhitespace       = false;
            m_allowShortISAHeader      = false;
            m_isaDelimiter             = "";
            m_streamToParse            = null;

            m_inputString              = "";
            m_inputFile                = "";
            m_encoding                 = "ASCII";
            m_changeDelimiterCheck     = true;

            Reset_Internal();
        }

        /// <summary>
        /// Resets internal variables only. This method is called by the parse methods
        /// and by the Reset() method.
        /// </summary>
        private void Reset_Internal()
        {
            m_offsetInFile         = 0;

            m_resolveByID          = false;
            m_busy                 = false;
            m_openBlockFlag        = 0;

            m_txHeader             = null;
            m_currentElement       = null;
            m_root                 = null;
            m_context              = null;

            // The stored short-ISA and ISA-delimiter settings are pushed after q(), so the
            // tokenizer ends up with the values held in these fields.
            m_ediTokenizer.q();

            m_xpath                = "";
            m_ediTokenizer.M(m_allowShortISAHeader);
            m_ediTokenizer.J(m_isaDelimiter);
        }
        #endregion // END Private method(s)

        #region Public method(s)

        /// <summary>
        /// Sets the level of the base parser and passes the table specification to the tokenizer
        /// </summary>
        /// <param name="a_value">The new level</param>
        public override void Gi(int a_value)
        {
            // The base level is set first. The table specification is then fetched again, and the
            // same specification is passed on to the tokenizer below.
            base.Gi(a_value);

            RiR tableSpec = No();
            // The whitespace setting only reaches specifications of kind 2. Changing
            // PreserveWhitespace takes effect at the next Gi call.
            if (tableSpec.OG() == 2)
            {
                ((RiT)tableSpec).n(this.m_preserveWhitespace);
            }
            this.m_ediTokenizer.w(No());
        }

        /// <summary>
        /// This method gets the encoding used to read the input
        /// </summary>
        /// <returns>The name of the encoding</returns>
        public string GetEndoding()
        {
            return this.m_encoding;
        }

        /// <summary>
        /// This method sets the encoding used to read the input
        /// </summary>
        /// <param name="a_value">The name of the encoding</param>
        public void SetEncoding(string a_value)
        {
            m_encoding = a_value;
        }

        /// <summary>
        /// Get the level at which HandleEvents is called.
        /// </summary>
        /// <returns>The current level.</returns>
        public int GetLevel()
        {
            return this.m_level;
        }

        /// <summary>
        /// Set the level at which HandleEvents is called.
        /// </summary>
        /// <param name="a_level">The new level at which HandleEvents is called.</param>
        public void SetLevel(int a_level)
        {
            /* Value will be converted to atTransactionSet if out of range. */
            this.m_level = a_level;
            // Any value outside 0..3 becomes atTransactionSet, so tree building stops. For
            // example, both -1 and 7 end up as 3.
            if (this.m_level < 0 || this.m_level > atTransactionSet)
            {
                this.m_level = atTransactionSet;
            }
        }

        /// <summary>
        /// Get the position at which we are currently parsing.
        /// </summary>
        /// <returns>The current position.</returns>
        public long GetOffsetInFile()
        {
            return this.m_offsetInFile;
        }

        /// <summary>
        /// Gets the EDI string to parse.
        /// </summary>
        public string GetInputString()
        {
            return this.m_inputString;
        }

        /// <summary>
        /// Sets the EDI string to parse.
        /// </summary>
        public void SetInputString(string a_value)
        {
            this.m_inputString = a_value;
        }

        /// <summary>
        /// Gets the path of the EDI file to parse.
        /// </summary>
        public string GetInputFile()
        {
            return this.m_inputFile;
        }

        /// <summary>
        /// Sets the path of the EDI file to parse.
        /// </summary>
        public void SetInputFile(string a_value)
        {
            this.m_inputFile = a_value;
        }

        /// <summary>
        /// Returns whether or not the XPath is resolved when it is set
        /// </summary>
        private bool ResolveXPathOnSet()
        {
            return this.m_resolveByID;
        }

        /// <summary>
        /// Sets whether or not the XPath is resolved when it is set
        /// </summary>
        /// <param name="value">TRUE/FALSE</param>
        public void SetResolveXPathOnSet(bool value)
        {
            this.m_resolveByID = value;
        }

        /// <summary>
        /// Get the data that was not yet processed by the tokenizer.
        /// </summary>
        public string GetExtractedData()
        {
            return this.m_ediTokenizer.U();
        }

        /// <summary>
        /// Returns the control number of the transaction set that contains the current element.
        /// </summary>
        public string GetTransactionSetControlNumber()
        {
            if (this.m_currentElement != null)
            {
                iCs element = this.m_currentElement;
                RiR tableSpec = No();
                // Walks up through the ancestors to the enclosing transaction set node (type 5).
                // It returns "" when the current element is not inside a set, or when no tree
                // exists.
                for (; element != null; element = element.U())
                {
                    if (element.OE() == 5)
                    {
                        return tableSpec.Vm(element.OQ());
                    }
                }
            }
            return "";
        }

        /// <summary>Returns the name of the current element.
        /// </summary>
        public string GetElementName()
        {
            if (this.m_currentElement != null)
            {
                return this.m_currentElement.Or();
            }
            // Without a tree there is no current element. The getters then describe the most
            // recently processed segment instead.
            if (!this.IsBuildParseTree() && this.m_txHeader != null)
            {
                return this.m_txHeader.f();
            }
            return "";
        }

        /// <summary>Returns the reference path of the Element.
        /// </summary>
        public int GetReferencePath()
        {
            if (this.m_currentElement != null)
            {
                iCN attribute = this.m_currentElement.OQ();
                if (attribute != null)
                {
                    return attribute.h();
                }
            }
            else if (!this.IsBuildParseTree()
                && this.m_txHeader != null)
            {
                return this.m_txHeader.h();
            }
            return 0;
        }

        /// <summary>This method returns the segment tag of the current element.
        /// </summary>
        public string GetCommonNodeName()
        {
            if (this.m_currentElement != null)
            {
                return this.m_currentElement.OO();
            }
            if (!this.IsBuildParseTree() && this.m_txHeader != null)
            {
                return this.m_txHeader.D();
            }
            return "";
        }

        /// <summary>This method returns the number of children of the current element.
        /// </summary>
        public int GetCommonChildCount()
        {
            if (this.m_currentElement != null)
            {
                return this.m_currentElement.OA();
            }
            return 0;
        }

        /// <summary>Returns the EDI type of the current element.
        /// </summary>
        public int GetCurrentEDIType()
        {
            if (this.m_currentElement != null)
            {
                return GetNodeEDIType(this.m_currentElement);
            }
            if (!this.IsBuildParseTree() && this.m_txHeader != null)
            {
                return this.GetSegmentEDIType(this.m_txHeader);
            }
            return 0;
        }

        /// <summary>
        /// Get XPath location
        /// </summary>
        public string GetXPath()
        {
            return m_xpath;
        }

        /// <summary>
        /// Moves the current position to the specified XPath.
        /// </summary>
        /// <param name="str">The XPath to move to.</param>
        public void SetXPath(string str)
        {
            // Empty, null or "." is a silent no-op. Any other path that cannot be resolved throws
            // 1012.
            if (str == null || str.Length == 0 || str.Equals("."))
            {
                return;
            }
            if (!this.MoveToXPath(str))
            {
                throw new RBi(1012, "Invalid XPath.");
            }
        }

        /// <summary>
        /// Returns the attributes of the current element.
        /// </summary>
        public RCi GetAttributes()
        {
            RCi attributes = null;
            // Attributes come from the current tree element first. Only when no tree is built does
            // the last processed segment serve.
            if (GetTxHeader() != null)
            {
                attributes = GetTxHeader().s();
            }
            else if (!IsBuildParseTree() && m_txHeader != null)
            {
                attributes = m_txHeader.s();
            }
            if (attributes == null)
            {
                // The fallback collection is static and shared by all instances. The flag loop
                // below therefore writes into that shared object as well.
                attributes = EDIElements;
            }
            for (int i = 0; i < attributes.T(); i++)
            {
                ((iBQ)attributes.v(i)).e(m_useSchemaID);
            }
            return attributes;
        }

        /// <summary>
        /// Check on unclosed interchange, functional group or transaction set
        /// </summary>
        public void CheckUnclosedDocuments()
        {
            // The checks run in order: leftover unsegmented text first, then the innermost open
            // block, set before group before interchange. Only the first problem found is
            // reported.
            CheckBusy();
            // Whitespace-only leftovers, such as a trailing line break, do not count as an
            // incomplete segment.
            if (m_ediTokenizer.U().Trim().Length > 0)
            {
                throw new RBi(1014, "Invalid input: Document contains incomplete segments.");
            }
            if ((this.m_openBlockFlag & OPEN_SET_FLAG) != 0)
            {
                throw new RBi(1015, "Invalid input: Document contains an open transaction set.");
            }
            if ((this.m_openBlockFlag & OPEN_GROUP_FLAG) != 0)
            {
                throw new RBi(1015, "Invalid input: Document contains an open functional group.");
            }
            if ((this.m_openBlockFlag & OPEN_INTERCHANGE_FLAG) != 0)
            {
                throw new RBi(1015, "Invalid input: Document contains an open interchange.");
            }
        }

        /// <summary>
        /// Set the stream to parse with the Parse() method.
        /// </summary>
        public void SetStreamToParse(RCD a_value)
        {
            this.m_streamToParse = a_value;
        }

        /// <summary>
        /// Parses the stream, the file or the string that was set, in this order.
        /// </summary>
        public void Parse()
        {
            // The stream wins over the file, and the file over the string. The string path does
            // not reset internal state.
            if ((this.m_streamToParse) != null)
            {
                this.ParseEDIDocument(this.m_streamToParse);
                return;
            }
            if (this.m_inputFile != null && this.m_inputFile.Length > 0)
            {
                this.ParseEDIDoc(this.m_inputFile);
                return;
            }
            this.ParseString(this.m_inputString);
        }

        /// <summary>
        /// Resets all parameters to their default values.
        /// </summary>
        public void Start()
        {
            Reset();
        }

        /// <summary>
        /// Moves to the specified XPath if it exists.
        /// </summary>
        /// <param name="str">The XPath to locate.</param>
        /// <returns>true if the specified XPath was found, false otherwise.</returns>
        public bool TrySetXPath(string str)
        {
            if (str == null || Rim.U(str, "") || Rim.U(str, "."))
            {
                return false;
            }
            // Unlike SetXPath, a missing tree gives false here instead of exception 1013.
            if (this.m_root == null)
            {
                return false;
            }
            return this.MoveToXPath(str);
        }

        /// <summary>
        /// Checks for the existance of the specified XPath without changing the current position.
        /// </summary>
        /// <param name="str">The expression to try to locate.</param>
        /// <returns>True if and only if the location specified by the XPath expression is found.</returns>
        public bool HasXPath(string str)
        {
            return XPathExists(str);
        }

        /// <summary>
        /// Returns the XML normal document.
        /// </summary>
        public string GetXML()
        {
            string str = "";
            if (this.m_root != null)
            {
                // Only the root's children are printed, each at indent 0. The root itself never
                // appears in the output.
                for (iCs xel = m_root.ON(); xel != null; xel = xel.T())
                {
                    str += this.PrintElement(xel, 0);
                }
            }
            return str;
        }

        /// <summary>
        /// Returns the full normal document with preserved white spaces.
        /// </summary>
        public string GetFullXML()
        {
            throw new RBi(702, "This functionality is not yet implemented.");
        }

        /// <summary> Handles the parser specific properties. If the property is not for this parser, it
        /// calls the base class implementation.
        /// </summary>
        /// <param name="property">Complete information of the property to get or set.
        /// </param>
        /// <returns>Property value if Get property. "" if Set property.
        /// </returns>
        protected internal override string QZ(RHB property)
        {
            /* Check for all the parser specific simple values */
            if (property.w("Encoding"))
            {
                // T() selects a get. Every branch that sets falls through to the final return of
                // "".
                if (property.T())
                {
                    return GetEndoding();
                }
                else
                {
                    this.SetEncoding(property.w());
                }
            }
            else if (property.w("CrossFieldValidationEnabled"))
            {
                if (property.T())
                {
                    return DoPerformCrossFieldValidation().ToString() ?? "";
                }
                else
                {
                    this.SetPerformCrossFieldValidation(property.U());
                }
            }
            else if (property.w("FieldDatatypeValidationEnabled"))
            {
                if (property.T())
                {
                    return DoPerformDatatypeValidation().ToString() ?? "";
                }
                else
                {
                    this.SetPerformDatatypeValidation(property.U());
                }
            }
            else if (property.w("ResolveXPathOnSet"))
            {
                if (property.T())
                {
                    return ResolveXPathOnSet().ToString() ?? "";
                }
                else
                {
                    this.SetResolveXPathOnSet(property.U());
                }
            }
            else if (property.w("ElementDelimiter"))
            {
                if (property.T())
                {
                    return GetElementDelimiter().ToString() ?? "";
                }
                else
                {
                    this.SetElementDelimiter(M(property));
                }
            }
            else if (property.w("SegmentDelimiter"))
            {
                if (property.T())
                {
                    return GetSegmentDelimiter().ToString() ?? "";
                }
                else
                {
                    this.SetSegmentDelimiter(M(property));
                }
            }
            else if (property.w("ComponentDelimiter"))
            {
                if (property.T())
                {
                    return GetComponentDelimiter().ToString() ?? "";
                }
                else
                {
                    this.SetComponentDelimiter(M(property));
                }
            }
            else if (property.w("ChangeDelimiterCheck"))
            {
                if (property.T())
                {
                    return m_changeDelimiterCheck.ToString() ?? "";
                }
                else
                {
                    m_changeDelimiterCheck = property.U();
                }
            }
            else if (property.w("ReleaseChar"))
            {
                if (property.T())
                {
                    return GetReleaseCharacter().ToString() ?? "";
                }
                else
                {
                    this.SetReleaseCharacter(M(property));
                }
            }
            else if (property.w("ConvertToXML"))
            {
                if (property.T())
                {
                    return "";
                }
                else
                {
                    // ConvertToXML works only as a set. It converts the given text with a separate
                    // converter and leaves this parser's tree untouched.
                    return this.ChangeEDIToXML(property.e());
                }
            }
            else if (property.w("HasXPath") && !property.T())
            {
                // HasXPath is answered on a set-style call whose value is the path. It throws 1013
                // when there is no tree.
                return XPathExists(property.w()).ToString() ?? "";
            }
            else if ((property.w("PrintXElements") || property.w("PrintXML")) && property.T())
            {
                return this.GetXML();
            }
            else if (property.w("AllowShortISA"))
            {
                if (property.T())
                {
                    return this.IsShortISAHeaderAllowed().ToString() ?? "";
                }
                else
                {
                    this.SetAllowShortISAHeader(property.U());
                }
            }
            else if (property.w("ISADelimiter"))
            {
                if (property.T())
                {
                    return this.GetISADelimiter() ?? "";
                }
                else
                {
                    this.SetISADelimiter(property.w());
                }
            }
            else if (property.w("AllowTrailingSeparator"))
            {
                if (property.T())
                {
                    return this.GetAllowTrailingSeparator().ToString() ?? "";
                }
                else
                {
                    this.SetAllowTrailingSeparator(property.U());
                }
            }
            else if (property.w("UseSchemaId"))
            {
                if (property.T())
                {
                    return m_useSchemaID.ToString() ?? "";
                }
                else
                {
                    m_useSchemaID = property.U();
                }
            }
            else if (property.w("PreserveWhitespace"))
            {
                if (property.T())
                {
                    return m_preserveWhitespace.ToString() ?? "";
                }
                else
                {
                    m_preserveWhitespace = property.U();
                }
            }
            else if (property.w("ExtraData") && property.T())
            {
                return GetExtractedData();
            }
            /* If unable to find, call the base class implementation. */
            else
            {
                // Unknown property names go to the base class, which may handle or reject them.
                return base.QZ(property);
            }
            return "";
        }

        /// <summary> Parses an EDI (String) input. This method will parse and handle all
        /// events in the EDI input string.
        /// </summary>
        /// <param name="a_input">Contains the EDI input to parse.
        /// </param>
        protected internal void ParseString(string a_input)
        {
            // No Reset_Internal here, unlike the file and stream parsers. Offset, open-block flags
            // and tree state carry over between calls, so one document can be fed in several
            // strings. A null input throws before any character is processed.
            CheckBusy();
            // Set before the try so the finally block always clears it, even when the tokenizer
            // throws part way through.
            m_busy = true;
            try
            {
                int len = a_input.Length;
                for (int i = 0; i < len; i++)
                {
                    m_ediTokenizer.uN(a_input[i]);
                    // Here the offset is advanced after the character is handed over. The file and
                    // stream parsers advance it before, so during a callback the offset differs by
                    // one between the two paths.
                    m_offsetInFile ++;
                }
            }
            finally
            {
                m_busy = false;
            }
        }

        /// <summary> Parses an EDI file.
        /// </summary>
        /// <param name="ediData">The complete path and file name of the file
        /// to parse.
        /// </param>
        protected internal void ParseEDIDoc(string ediData)
        {
            System.IO.TextReader reader = null;
            CheckBusy();
            // CheckBusy runs before the reset so a parse already in progress never has its state
            // cleared underneath it.
            Reset_Internal();
            m_busy = true;
            try
            {
                char[] chBuf;
                int length;

                reader = RBR.R(new RCH(ediData), this.m_encoding);
                chBuf = new char[10000];
                length = 0;
                // The tokenizer is prepared once before the first block. R() after the loop is
                // only reached when every block has been read.
                m_ediTokenizer.f();

                while ((length = reader.Read(chBuf, 0, 10000)) > 0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        // The offset counts characters, not bytes. For a multibyte encoding it
                        // does not match the position in the file.
                        m_offsetInFile++;
                        m_ediTokenizer.uN(chBuf[i]);
                    }

                    // Called once per block of up to 10000 characters, not per character.
                    kk(0);
                }
                m_ediTokenizer.R();

                if (IsBuildParseTree())
                {
                    // After a full parse with a tree, the position moves to the root so the
                    // element getters have a current element. With no tree, "/" still goes through
                    // MoveToXPath.
                    SetXPath("/");
                }
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is wrapped, as code 303. Parser errors and other exceptions
                // pass through unchanged.
                throw new RBi(ex, 303, "Could not parse EDI file: " + RBi.U(ex));
            }
            finally
            {
                m_busy = false;
                if (reader != null)
                {
                    // Close failures are swallowed so they cannot replace an exception already
                    // leaving the try block.
                    try
                    {
                        reader.Close();
                    }
                    catch (System.IO.IOException)
                    {
                        /* ignored */
                    }
                }
            }
        }

        /// <summary> Parses an EDI stream.
        /// </summary>
        /// <param name="ediData">The stream to parse.
        /// </param>
        public void ParseEDIDocument(RCD ediData)
        {
            CheckBusy();
            Reset_Internal();
            m_busy = true;
            System.IO.StreamReader isReader = null;
            try
            {
                // An unknown encoding name makes GetEncoding throw ArgumentException, which is not
                // caught below. The reader is never closed here, so the caller's stream stays open
                // and remains the caller's to close.
                isReader = new System.IO.StreamReader(ediData, System.Text.Encoding.GetEncoding(this.m_encoding));
                char[] chBuf = new char[10000];
                int length = 0;

                m_ediTokenizer.f();

                while ((length = isReader.Read(chBuf, 0, chBuf.Length)) > 0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        m_offsetInFile++;
                        m_ediTokenizer.uN(chBuf[i]);
                    }

                    kk(0);
                }
                m_ediTokenizer.R();

                if (IsBuildParseTree())
                {
                    SetXPath("/");
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex, 303, RBi.U(ex));
            }
            finally
            {
                m_busy = false;
            }
        }

        /// <summary>
        /// This method gets the component delimiter
        /// </summary>
        /// <returns>Specifies the component delimiter</returns>
        private char GetComponentDelimiter()
        {
            return this.NB().D();
        }

        /// <summary>
        /// This method sets the component delimiter
        /// </summary>
        /// <param name="a_value">Specifies the component delimiter</param>
        private void SetComponentDelimiter(char a_value)
        {
            // With the check on, delimiters can only change between an interchange header and its
            // trailer, while OPEN_INTERCHANGE_FLAG is set. Turning ChangeDelimiterCheck off allows
            // a change at any time.
            if (this.m_changeDelimiterCheck && (this.m_openBlockFlag & OPEN_INTERCHANGE_FLAG) == 0)
            {
                throw new RBi(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            this.NB().o(a_value);
        }

        /// <summary>
        /// This method gets the element delimiter
        /// </summary>
        /// <returns>Specifies the element delimeter</returns>
        private char GetElementDelimiter()
        {
            return this.NB().M();
        }

        /// <summary>
        /// This method sets the element delimiter
        /// </summary>
        /// <param name="a_value">Specifies the element delimeter</param>
        private void SetElementDelimiter(char a_value)
        {
            if (this.m_changeDelimiterCheck && (this.m_openBlockFlag & OPEN_INTERCHANGE_FLAG) == 0)
            {
                throw new RBi(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            this.NB().c(a_value);
        }

        /// <summary>
        /// This method gets the segment delimiter
        /// </summary>
        /// <returns>Specifies the segment delimiter</returns>
        private char GetSegmentDelimiter()
        {
            return this.NB().T();
        }

        /// <summary>
        /// This method sets the segment delimiter
        /// </summary>
        /// <param name="a_value">Specifies the segment delimiter</param>
        private void SetSegmentDelimiter(char a_value)
        {
            if (this.m_changeDelimiterCheck && (this.m_openBlockFlag & OPEN_INTERCHANGE_FLAG) == 0)
            {
                throw new RBi(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            this.NB().X(a_value);
        }

        /// <summary>
        /// This method gets the segment terminator
        /// </summary>
        private char GetSegmentTerminator()
        {
            return this.NB().v();
        }

        /// <summary>
        /// This method sets the segment terminator
        /// </summary>
        /// <param name="a_value">Specifies the segment terminator</param>
        private void SetSegmentTerminator(char a_value)
        {
            if (this.m_changeDelimiterCheck && (this.m_openBlockFlag & OPEN_INTERCHANGE_FLAG) == 0)
            {
                throw new RBi(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            this.NB().B(a_value);
        }

        /// <summary>
        /// This method gets the release character
        /// </summary>
        /// <returns>Specifies the release character</returns>
        private char GetReleaseCharacter()
        {
            return this.NB().e();
        }

        /// <summary>
        /// This method sets the release character
        /// </summary>
        /// <param name="a_value">Specifies the release character</param>
        private void SetReleaseCharacter(char a_value)
        {
            if (this.m_changeDelimiterCheck && (this.m_openBlockFlag & OPEN_INTERCHANGE_FLAG) == 0)
            {
                throw new RBi(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            this.NB().f(a_value);
        }

        /// <summary> Get the attributes of the current element or of the last processed segment.
        /// </summary>
        /// <returns>The attributes, or null if none are available.
        /// </returns>
        protected internal iCN GetTxHeader()
        {
            if (m_currentElement != null)
            {
                return m_currentElement.OQ();
            }
            if (!this.IsBuildParseTree() && this.m_txHeader != null)
            {
                return this.m_txHeader;
            }
            return null;
        }

        /// <summary>
        /// Returns if cross-field validation is to be performed.
        /// </summary>
        public bool DoPerformCrossFieldValidation()
        {
            // The validation switches are held by the tokenizer, not by this class, so
            // Reset_Internal does not reset them.
            return this.m_ediTokenizer.a();
        }

        /// <summary>
        /// Specifies whether or not cross-field validation is required.
        /// </summary>
        /// <param name="a_value">If true then cross-field validation will be done.</param>
        public void SetPerformCrossFieldValidation(bool a_value)
        {
            this.m_ediTokenizer.R(a_value);
        }

        /// <summary>
        /// Returns if field datatype validation is to be performed.
        /// </summary>
        private bool DoPerformDatatypeValidation()
        {
            return this.m_ediTokenizer.M();
        }

        /// <summary>
        /// Specifies whether or not field datatype validation is required.
        /// </summary>
        /// <param name="a_value">If true then field datatype validation will be done.</param>
        protected internal void SetPerformDatatypeValidation(bool a_value)
        {
            this.m_ediTokenizer.o(a_value);
        }

        /// <summary>This method gets whether or not a trailing separator is allowed
        /// </summary>
        /// <returns>Value indicating whether or not we should allow a trailing separator
        /// </returns>
        private bool GetAllowTrailingSeparator()
        {
            return this.m_ediTokenizer.J();
        }

        /// <summary>
        /// This method sets a value indicating whether or not we should allow a trailing separator
        /// </summary>
        protected internal void SetAllowTrailingSeparator(bool a_value)
        {
            this.m_ediTokenizer.z(a_value);
        }

        /// <summary>
        /// Returns if a short ISA header is allowed
        /// </summary>
        private bool IsShortISAHeaderAllowed()
        {
            return this.m_ediTokenizer.T();
        }

        /// <summary>
        /// Sets whether or not a short ISA header is allowed
        /// </summary>
        /// <param name="value">TRUE to allow a short ISA header</param>
        protected internal void SetAllowShortISAHeader(bool value)
        {
            // Kept in a field as well so Reset_Internal can reapply it to the tokenizer at the
            // start of each file or stream parse.
            this.m_allowShortISAHeader = value;
            this.m_ediTokenizer.M(value);
        }

        /// <summary>
        /// Gets current ISADelimiter
        /// </summary>
        private string GetISADelimiter()
        {
            return this.m_ediTokenizer.n();
        }

        /// <summary>
        /// Sets current ISADelimiter.
        /// </summary>
        /// <param name="value">The new value for the ISADelimiter field</param>
        private void SetISADelimiter(string value)
        {
            // Stored for the same reason as the short-ISA setting: Reset_Internal reapplies it on
            // every file or stream parse.
            this.m_isaDelimiter = value;
            this.m_ediTokenizer.J(value);
        }

        /// <summary>
        /// Moves the current position to the specified XPath if it exists.
        /// </summary>
        /// <param name="str">The expression to try to locate.</param>
        /// <returns> True if and only if the location specified by the XPath expression is found.</returns>
        private bool MoveToXPath(string str)
        {
            if (str == null || str.Length == 0 || str.Equals("."))
            {
                return false;
            }
            if (this.m_root == null)
            {
                // 1013 is raised when no interchange has created the root, including every parse
                // at atTransactionSet.
                throw new RBi(1013, "DOM tree unavailable (set BuildDOM and reparse).");
            }
            // On failure, the current element and m_xpath keep their previous values.
            iCs pos = Traverse(str);
            if (pos != null)
            {
                this.m_currentElement = pos;
                iCN attributes = this.m_currentElement.OQ();
                if (attributes != null)
                {
                    attributes.R();
                }
                m_xpath = str;
                // With ResolveXPathOnSet on, the stored path is the element's own path rather than
                // the string passed in. GetXPath can then differ from what was set, for example a
                // relative path.
                if (m_resolveByID)
                {
                    m_xpath = pos.v();
                }
            }
            return (pos != null);
        }

        /// <summary> Returns if the XPath specified exists.</summary>
        /// <param name="str">XPath.
        /// </param>
        /// <returns>Whether or not the XPath was found.
        /// </returns>
        private bool XPathExists(string str)
        {
            if (str == null || str.Length == 0 || str.Equals("."))
            {
                return false;
            }
            if (this.m_root == null)
            {
                throw new RBi(1013, "DOM tree unavailable (set BuildDOM and reparse).");
            }
            return Traverse(str) != null;
        }

        /// <summary>Returns how functional groups and transaction sets are added to their parent.
        /// </summary>
        private int GetChildInsertType()
        {
            // atSet and atInterchange give 0, atGroup gives 1, and atTransactionSet gives the
            // default 0.
            switch (this.GetLevel())
            {
                case atSet:
                case atInterchange:
                    return 0;

                case atGroup:
                    return 1;

                default:
                    return 0;
            }
        }

        /// <summary>Returns how interchanges are added to the root.
        /// </summary>
        private int GetInterchangeInsertType()
        {
            // Interchanges use insert type 1 at atInterchange and atGroup, and 0 otherwise.
            switch (this.GetLevel())
            {
                case atSet:
                    return 0;

                case atInterchange:
                case atGroup:
                    return 1;

                default:
                    return 0;
            }
        }

        /// <summary>Returns whether or not the element tree is built.
        /// </summary>
        private bool IsBuildParseTree()
        {
            // The tree is built at every level except atTransactionSet. At that level the element
            // getters fall back to m_txHeader.
            return this.GetLevel() != atTransactionSet;
        }

        /// <summary>Moves the context up to the enclosing interchange.
        /// </summary>
        private void GoUpToInterchange()
        {
            while (m_context != null)
            {
                // Type 3 is the interchange node. The climb stops at it, or ends at null when
                // there is none above.
                if (m_context.OE() == 3)
                {
                    break;
                }
                m_context = m_context.U();
            }
        }

        /// <summary>Moves the context up to the enclosing transaction set.
        /// </summary>
        private void GoUpToTransactionSet()
        {
            while (m_context != null)
            {
                if (m_context.OE() == 5)
                {
                    break;
                }
                m_context = m_context.U();
            }
        }

        /// <summary>Moves the context up to the enclosing functional group.
        /// </summary>
        private void GoUpToFunctionalGroup()
        {
            while (m_context != null)
            {
                if (m_context.OE() == 4)
                {
                    break;
                }
                m_context = m_context.U();
            }
        }

        /// <summary>Returns the count held by the first element of a trailer segment.
        /// </summary>
        private int GetTrailerCount(iCN attributes)
        {
            // An empty trailer yields 0 rather than an index error.
            if (attributes.M() <= 0)
            {
                return 0;
            }
            return Rim.f(attributes.s(0).B());
        }

        // Resolves an XPath starting at the root or at the current element.
        private iCs Traverse(string xpath)
        {
            bool absolutePath = false;
            if (xpath.StartsWith("/", System.StringComparison.Ordinal))
            {
                absolutePath = true;
                // An absolute path gets a leading step so that its first segment stands for the
                // root node. For example, "/ISA" becomes "root/ISA" before it is split on "/".
                xpath = "root" + xpath;
            }

            iCs curPos = null;
            // A relative path starts at the current element. When no element has been selected
            // yet, it starts at the root instead.
            if (absolutePath || this.m_currentElement == null)
            {
                curPos = m_root;
            }
            else
            {
                curPos = m_currentElement;
            }

            RBD segmenter = new RBD(xpath, "/");
            segmenter.U(true);
            // When this condition fails, the start node itself is returned unchanged. For an
            // absolute path that is the root.
            if (segmenter.n() && curPos != null)
            {
                // absolutePath is passed on so the first step can be matched against the root
                // rather than against a child.
                curPos = curPos.c(segmenter, absolutePath);  /* curPos could be null here if not found. */
            }
            return curPos;
        }

        /// <summary>Checks if the parser is busy.
        /// </summary>
        private void CheckBusy()
        {
            if (m_busy)
            {
                throw new RBi(1100, "Component is busy.");
            }
        }

        /// <summary>Returns the EDI type of an element of the tree.
        /// </summary>
        private int GetNodeEDIType(iCs element)
        {
            // The tree type codes map as 1 segment, 2 loop, 3 interchange, 4 group and 5 set.
            // Anything else is unknown.
            if (element.OE() == 1)
            {
                return EDI_TYPE_DATA_SEGMENT;
            }
            if (element.OE() == 3)
            {
                return EDI_TYPE_INTERCHANGE;
            }
            if (element.OE() == 4)
            {
                return EDI_TYPE_FUNCTIONAL_GROUP;
            }
            if (element.OE() == 5)
            {
                return EDI_TYPE_TRANSACTION_SET;
            }
            if (element.OE() == 2)
            {
                return EDI_TYPE_LOOP;
            }
            return EDI_TYPE_UNKNOWN;
        }

        /// <summary>Returns the EDI type of a segment according to its tag.
        /// </summary>
        private int GetSegmentEDIType(iCN attributes)
        {
            string tag = attributes.D();
            RiR tableSpec = No();
            // Without a table specification every segment is treated as a data segment.
            if (tableSpec == null)
            {
                return EDI_TYPE_DATA_SEGMENT;
            }
            if (tableSpec.K(tag))
            {
                return EDI_TYPE_INTERCHANGE_HEADER;
            }
            if (tableSpec.I(tag))
            {
                return EDI_TYPE_INTERCHANGE_TRAILER;
            }
            if (tableSpec.I(tag))
            {
                return EDI_TYPE_FUNCTIONAL_GROUP_HEADER;
            }
            if (tableSpec.n(tag))
            {
                return EDI_TYPE_FUNCTIONAL_GROUP_TRAILER;
            }
            if (tableSpec.g(tag))
            {
                return EDI_TYPE_TRANSACTION_SET_HEADER;
            }
            if (tableSpec.D(tag))
            {
                return EDI_TYPE_TRANSACTION_SET_TRAILER;
            }
            return EDI_TYPE_DATA_SEGMENT;
        }

        /// <summary>Converts an EDI document to XML.
        /// </summary>
        private string ChangeEDIToXML(string a_input)
        {
            iCP converter = new iCP(null, new object());
            converter.Gb(base.ND());
            converter.D(a_input);
            // The base value B() is mapped to the converter's level: 0→1, 1→0, 3→2, 4→3, 5→4. Any
            // other value leaves the converter at its defaults.
            if (this.B() == 0)
            {
                converter.e(1);
                converter.s(0);
            }
            else if (this.B() == 1)
            {
                converter.e(0);
                converter.s(0);
            }
            else if (this.B() == 3)
            {
                converter.e(2);
                converter.s(0);
            }
            else if (this.B() == 4)
            {
                converter.e(3);
                converter.s(0);
            }
            else if (this.B() == 5)
            {
                converter.e(4);
                converter.s(0);
            }
            converter.EG();
            return converter.J();
        }

        private string PrintElement(iCs p_element, int indent)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string spaces = "";
            // Each indent level adds two spaces. A grandchild of a top-level element (indent 2)
            // starts with four spaces.
            for (int i=0; i<indent;++i)
            {
                spaces += "  ";
            }
            sb.Append(spaces);
            sb.Append("<");
            sb.Append(p_element.Or());
            // The tag attribute is written only when the node has a segment tag.
            if (!Rim.q(p_element.OO()))
            {
                sb.Append(" tag=\"");
                sb.Append(p_element.OO());
                sb.Append("\"");
            }
            iCN xA = p_element.OQ();
            if (null!=xA)
            {
                for(int i=0;i<xA.M();++i)
                {
                    iBQ xad = xA.s(i);
                    sb.Append(" ");
                    sb.Append(xad.c());
                    sb.Append("=\"");
                    RiT.p(xad.h(),sb);
                    sb.Append("\"");
                }
            }
            iCs xel = p_element.ON();
            // Childless elements are self-closed. Every line ends in CRLF whatever the platform.
            if(xel == null)
            {
                sb.Append("/>\r\n");
            }
            else
            {
                sb.Append(">\r\n");
                for (; xel != null; xel = xel.T())
                {
                    sb.Append(this.PrintElement(xel, indent + 1));
                }
                sb.Append(spaces);
                sb.Append("</");
                sb.Append(p_element.Or());
                sb.Append(">\r\n");
            }
            return sb.ToString();
        }
        #endregion // END Public method(s)

        #region EDI DOM Methods(s)

        /// <summary>
        /// Adds an Interchange Header Node.
        /// </summary>
        public void VF(iCN attributes)
        {
            // The flag is set before the tree and control-number work. A delimiter change made
            // from the StartInterchange handler further down is therefore already permitted.
            m_txHeader = attributes;
            m_openBlockFlag |= OPEN_INTERCHANGE_FLAG;
            if (IsBuildParseTree())
            {
                m_context = m_elementFactory.I(3, attributes);
                // The root is created lazily by the first interchange and lives until
                // Reset_Internal. Later interchanges in the same parse attach to the same root.
                if (m_root == null)
                {
                    m_root = m_elementFactory.a(6);
                }
                m_root.Vt(m_context, GetInterchangeInsertType());
            }

            string controlInformation = "";
            RiR schema = No();
            // Any exception from reading the control number is reported as warning code 10 rather
            // than stopping the parse. The event then fires with an empty control number.
            try
            {
                controlInformation = schema.VP(attributes);
            }
            catch (System.Exception )
            {
                // The reported position is one past the last element, M() + 1, because the missing
                // value would follow it. For a segment with 15 elements, entry 16 is reported.
                H(10, "IX Control Number is missing.", attributes.h(), attributes.D(), "000", "8", "1", attributes.M() + 1, attributes.AJ(attributes.M() + 1),
                    attributes.Ap(attributes.M() + 1));
            }
            ValidateAndStoreImplementation(attributes.D(), controlInformation, m_ediTokenizer.U());
        }

        /// <summary>
        /// Closes an Interchange.
        /// </summary>
        public void Vt(iCN attributes)
        {
            m_txHeader = attributes;
            // The flag is cleared before the trailer event, so delimiter setters called from that
            // handler are refused while the check is on.
            m_openBlockFlag &= ~OPEN_INTERCHANGE_FLAG;
            if (IsBuildParseTree())
            {
                /* Returns to the parent of the interchange */
                GoUpToInterchange();
                m_context = m_context.U();
            }

            string controlInformation = "";
            RiR schema = No();
            try
            {
                controlInformation = schema.VZ(attributes);
            }
            catch (RBi )
            {
                H(10, "IX End Control Number is missing.", attributes.h(), attributes.D(), "000", "8", "1", attributes.M() + 1, attributes.AJ(attributes.M() + 1),
                    attributes.Ap(attributes.M() + 1));
            }
            ValidateCloseImplementation(attributes.D(), controlInformation, m_ediTokenizer.U());
        }

        /// <summary>
        /// Adds an Functional Group Header Node.
        /// </summary>
        public void VW(iCN attributes)
        {
            m_txHeader = attributes;
            m_openBlockFlag |= OPEN_GROUP_FLAG;
            if (IsBuildParseTree())
            {
                iCs segment = m_elementFactory.I(4, attributes);
                // The insert type depends on the level: 1 at atGroup, 0 otherwise.
                m_context.Vt(segment, GetChildInsertType());
                m_context = segment;
            }

            string controlInformation = "";
            RiR schema = No();
            try
            {
                controlInformation = schema.Vd(attributes);
            }
            catch (RBi e)
            {
                // Only code 1011 is downgraded to warning 10. Any other RBi aborts the parse with
                // the tree already extended.
                if (e.U() == 1011)
                {
                    H(10, RBi.U(e), attributes.h(), attributes.D(),
					            "024", "8", "1", attributes.M()+1,
					            attributes.AJ(attributes.M()+1),
						        attributes.Ap(attributes.M()+1));
                }
                else
                {
                    throw;
                }
            }
            AddFunctionalGroupChildNodeImplementation(attributes.D(), controlInformation, m_ediTokenizer.U());
        }

        /// <summary>
        /// Closes a Functional Group.
        /// </summary>
        public void VA(iCN attributes)
        {
            m_txHeader = attributes;
            m_openBlockFlag &= ~OPEN_GROUP_FLAG;
            if (IsBuildParseTree())
            {
                /* Returns to the parent of the functional group */
                GoUpToFunctionalGroup();
                m_context = m_context.U();
            }

            string controlInformation = "";
            RiR schema = No();
            try
            {
                controlInformation = schema.VZ(attributes);
            }
            catch (RBi )
            {
                H(10,
					        "GS End Control Number is missing.",
					        attributes.h(), attributes.D(), "000",
					        "8", "1", attributes.M()+1,
					        attributes.AJ(attributes.M()+1),
						    attributes.Ap(attributes.M()+1));
            }
            // The count is the first element of the trailer, read as an integer, or 0 when the
            // trailer has no elements.
            ValidateFunctionalGroupImplementation(attributes.D(), controlInformation, GetTrailerCount(attributes), m_ediTokenizer.U());
        }
        
        /// <summary>
        /// Adds an Transaction Set Header Node.
        /// </summary>
        public void VN(iCN attributes)
        {
            m_txHeader = attributes;
            m_openBlockFlag |= OPEN_SET_FLAG;
            if (IsBuildParseTree())
            {
                iCs segment = m_elementFactory.I(5, attributes);
                m_context.Vt(segment, GetChildInsertType());
                m_context = segment;
            }

            string setID;
            string controlInformation;
            RiR schema = No();
            // There is no try here. A failure reading the set id or control number propagates, and
            // it does so after the node has been added and the flag set.
            setID = schema.VS(attributes);
            controlInformation = schema.Vm(attributes);
            AddTransactionSetChildNodeImplementation(attributes.D(), setID, controlInformation, m_ediTokenizer.U());
        }

        /// <summary>
        /// Closes a Transaction Set.
        /// </summary>
        public void Vy(iCN attributes)
        {
            m_txHeader = attributes;
            m_openBlockFlag &= ~OPEN_SET_FLAG;
            if (IsBuildParseTree())
            {
                /* Returns to the parent of the transaction set */
                GoUpToTransactionSet();
                m_context = m_context.U();
            }

            string controlInformation = "";
            RiR schema = No();
            try
            {
                controlInformation = schema.VZ(attributes);
            }
            catch (RBi )
            {
                H(10, "TX End Control Number is missing.", attributes.h(), attributes.D(), "000", "8", "1", attributes.M() + 1, attributes.AJ(attributes.M() + 1), attributes.Ap(attributes.M() + 1));
            }
            AddTransactionSetTrailerChildNodeImplementation(attributes.D(), controlInformation, GetTrailerCount(attributes), m_ediTokenizer.U());
        }

        /// <summary>
        /// Adds a loop node with the given tag and makes it the current context.
        /// </summary>
        public void Vr(String a_tag)
        {
            if (IsBuildParseTree())
            {
                iCs segment = m_elementFactory.a(2, a_tag);
                // Loops are appended with Vl and no insert type, and become the context. Segments
                // that follow nest under the loop until OP pops it.
                m_context.Vl(segment);
                m_context = segment;
            }
            AddSegmentTerminatorSegmentChildNodeImplementation(a_tag);
        }

        /// <summary>
        /// Closes the current loop node.
        /// </summary>
        public void OP()
        {
            if (IsBuildParseTree())
            {
                // OP pops exactly one level, so every loop start needs exactly one matching end.
                m_context = m_context.U();
            }
            DSEnded();
        }
        
        /// <summary>
        /// Adds a Data Segment Node.
        /// </summary>
        public void VO(iCN attributes)
        {
            m_txHeader = attributes;
            if (IsBuildParseTree())
            {
                iCs segment = m_elementFactory.I(1, attributes);
                // Data segments are leaves. The context stays unchanged, so siblings keep
                // attaching to the same parent.
                m_context.Vl(segment);
            }
            AddDataElementChildNodeImplementation(attributes.D(), attributes.f(), attributes.e(), m_ediTokenizer.U());
        }

        public void VE(string a_tag)
        {
        }        
        
        public void VQ(iCN a_attribute)
        {
        }

        #endregion // End EDI DOM Methods(s)

        #region Object Directory Implementation(s)

        public void VW(RiR value, string xid)
        {
            // If the first lookup fails, the owner is asked through the implicit-directory event
            // to supply the schema. The lookup is then retried once.
            RTf schema = X(xid);
            if (schema == null)
            {
                FireImplicitObjectDirectorySelectedEvent(xid, base.D());
                schema = X(xid);
            }
            if (schema == null)
            {
                string message = "Could not find schema for transaction set " + xid;
                // The failure is reported through FG, which is silent when there is no owning
                // parser.
                FG(1005, message);
            }
            // The tokenizer is handed the result of the second lookup whatever it is.
            m_ediTokenizer.c(schema);
        }

        #endregion // END Object Directory Implementation(s)

        #region Event Registration Method(s)

        /// <summary>
        /// Handles the Error event of the tokenizer.
        /// </summary>
        public override void FG(int a_code, string a_message)
        {
            // Every event in this region is dropped when the constructor was given no RiQ parser.
            if (this.m_ediParser != null)
            {
                this.m_ediParser.tV(a_code, a_message);
            }
        }

        /// <summary>
        /// Event to be fired when a requested schema for a specific XID is not found.
        /// </summary>
        public virtual void FireImplicitObjectDirectorySelectedEvent(string a_xid, string a_encoding)
        {
            if (this.m_ediParser != null)
            {
               this.m_ediParser.tu(a_xid,a_encoding);
            }
        }

        /// <summary>
        /// Returns a warning/error message to the translator.
        /// </summary>
        public override void j(int a_code, string a_description, int a_refPath, string a_location, string a_value,
                            string a_schemaElement, string a_valueIndex, int a_entryNumber, int a_startOffset, int a_endOffset)
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.C(a_code, a_description, a_refPath, a_location,
                    a_value, a_schemaElement, a_valueIndex, a_entryNumber);
            }
        }

        /// <summary>
        /// This event indicates the beginning of an Interchange within the EDI file.
        /// </summary>
        public virtual void ValidateAndStoreImplementation(string a_tag, string a_controlNumber, string a_delimiter)
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.CG(a_tag, a_controlNumber, a_delimiter);
            }
        }

        /// <summary>
        /// This event indicates the beginning of a Functional Group within the EDI file.
        /// </summary>
        public virtual void AddFunctionalGroupChildNodeImplementation(string a_tag, string a_controlNumber, string a_delimiter)
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.Cm(a_tag, a_controlNumber, a_delimiter);
            }
        }

        /// <summary>
        /// This event indicates the beginning of a Transaction Set within the EDI file.
        /// </summary>
        public virtual void AddTransactionSetChildNodeImplementation(string a_tag, string a_id, string a_controlNumber, string a_delimiter)
        {
           if (this.m_ediParser != null)
           {
               this.m_ediParser.FO(a_tag, a_id, a_controlNumber, a_delimiter);
           }
        }

        /// <summary>
        /// This event indicates the start of a loop.
        /// </summary>
        public virtual void AddSegmentTerminatorSegmentChildNodeImplementation(string a_tag)
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.FW(a_tag);
            }
        }

        /// <summary>
        /// This event indicates the end of a loop.
        /// </summary>
        public virtual void DSEnded()
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.A();
            }
        }

        /// <summary>
        /// This event indicates the end of a Transaction Set within the EDI file.
        /// </summary>
        public virtual void AddTransactionSetTrailerChildNodeImplementation(string a_tag, string a_controlNumber,
            int a_count, string a_delimiter)
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.Fy(a_tag, a_controlNumber, a_count, a_delimiter);
            }
        }

        /// <summary>
        /// This event indicates the end of a Functional Group within the EDI file.
        /// </summary>
        public virtual void ValidateFunctionalGroupImplementation(string a_tag, string a_controlNumber, int a_count, string a_delimiter)
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.FN(a_tag, a_controlNumber, a_count, a_delimiter);
            }
        }

        /// <summary>
        /// This event indicates the end of an Interchange within the EDI file.
        /// </summary>
        public virtual void ValidateCloseImplementation(string a_tag, string a_controlNumber, string a_delimiter)
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.CS(a_tag, a_controlNumber, a_delimiter);
            }
        }

        /// <summary>
        /// This event indicates a Data Segment within the EDI file.
        /// </summary>
        public virtual void AddDataElementChildNodeImplementation(string a_tag, string a_value, string a_hierarchyLevel, string a_delimiter)
        {
            if (this.m_ediParser != null)
            {
                this.m_ediParser.Fr(a_tag, a_value, a_hierarchyLevel, a_delimiter);
            }
        }

        #endregion // END Event Registration Method(s)
    }
}
