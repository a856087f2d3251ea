/*
 * Handles X12 interchange envelopes. It keeps field definitions for ISA, GS, GE and IEA, finds
 * delimiters in the raw ISA text, validates envelope segments and fills in envelope segments being
 * built. ParseInterchange reads the element separator and segment terminator from the text itself
 * and parses the ISA with the shared ElementParser. It then takes the sub-element separator from
 * the last ISA field and, when enforceVersionRules is set, a repetition separator from ISA11.
 * InitializeDefinitions rebuilds the four LoopDefinition fields on construction and whenever
 * SetValidationMode changes the mode, because AddElement consults that mode. Four flags tune
 * validation and delimiter handling, and ResetParser and ClearState restore them.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using System.Security.Cryptography.X509Certificates;

namespace Ixvazo
{
    internal sealed class X12EnvelopeHandler : EnvelopeBase
    {
        /// <summary>
        /// ParseInterchange uses this parser on every call and resets its state and delimiters
        /// before each ISA parse; ResetParser clears its listener.
        /// </summary>
        private ElementParser parser = new ElementParser();
        

        /// <summary>
        /// Holds the ISA field definitions that DefineSegment fills and GetSegmentDefinition("ISA")
        /// returns. The same instance is reset and refilled rather than replaced, so any existing
        /// reference sees the rebuilt fields.
        /// </summary>
        private LoopDefinition isaDefinition = new LoopDefinition();

        
        private LoopDefinition gsDefinition = new LoopDefinition();

       
        private LoopDefinition geDefinition = new LoopDefinition();

       
        private LoopDefinition ieaDefinition = new LoopDefinition();

       
        /// <summary>
        /// Zero-based index of ISA13, since ISA01 is index 0; it matches the literal 12 read by
        /// GetIsaControlNumber and ValidateControlNumber.
        /// </summary>
        private const int IsaControlNumberIndex = 12;

        /// <summary>
        /// Zero-based index of GS06, since GS01 is index 0; it matches the literal 5 read by
        /// GetGsControlNumber and ValidateControlNumber.
        /// </summary>
        private const int GsControlNumberIndex = 5;
       
        /// <summary>
        /// GetSegmentId reads this index, and BuildSegmentHeader writes the control number to the
        /// same index.
        /// </summary>
        private const int SegmentIdIndex = 0;

        /// <summary>
        /// GetControlCount reads this index, and ValidateControlNumber checks it for transaction
        /// headers.
        /// </summary>
        private const int ControlCountIndex = 1;

        /// <summary>
        /// When true and the value parsed from Ry() is 404 or more, ParseInterchange takes the
        /// repetition separator from ISA11.
        /// </summary>
        private bool enforceVersionRules;

        /// <summary>
        /// Turns on the per-field length check for ISA in ValidateEnvelopeSegment; the ISA09 date
        /// and ISA10 time checks run whatever this flag says.
        /// </summary>
        private bool validateElementLengths;

        /// <summary>
        /// Lets ISA values be shorter than the field minimum; the maximum is still enforced.
        /// </summary>
        private bool allowShortElements;

        /// <summary>
        /// When false, a space found in ISA16 is dropped and '\0' is used as the sub-element
        /// separator instead.
        /// </summary>
        private bool keepSpaceDelimiter;

        /// <summary>
        /// Defaults: version rules off, length validation on, short values rejected, space
        /// separator kept. The tag list and the four envelope definitions are then built using the
        /// current validation mode.
        /// </summary>
        public X12EnvelopeHandler()
        {
            this.enforceVersionRules = false;
            this.validateElementLengths = true;
            this.allowShortElements = false;
            this.keepSpaceDelimiter = true;
            this.InitializeSegmentNames();
            this.InitializeDefinitions();
        }

        /// <summary>
        /// Uses the same defaults as the parameterless constructor, except that enforceVersionRules
        /// comes from the argument.
        /// </summary>
        public X12EnvelopeHandler(bool enforceRules)
        {
            this.enforceVersionRules = enforceRules;
            this.validateElementLengths = true;
            this.allowShortElements = false;
            this.keepSpaceDelimiter = true;
            this.InitializeSegmentNames();
            this.InitializeDefinitions();
        }

       
        /// <summary>
        /// Resets the base settings and detaches the parser listener, then restores all four flags,
        /// with enforceVersionRules taken from the argument; the definitions are not rebuilt.
        /// </summary>
        public void ResetParser(bool enforceRules)
        {
            base.ResetToDefaults();
            this.parser.SetListener(null);
            this.enforceVersionRules = enforceRules;
            this.validateElementLengths = true;
            this.allowShortElements = false;
            this.keepSpaceDelimiter = true;
        }

        
        public bool GetEnforceVersionRules()
        {
            return this.enforceVersionRules;
        }

        
        public void SetEnforceVersionRules(bool value)
        {
            this.enforceVersionRules = value;
        }

        public bool GetValidateElementLengths()
        {
            return this.validateElementLengths;
        }

        public void SetValidateElementLengths(bool value)
        {
            this.validateElementLengths = value;
        }

        
        public bool GetAllowShortElements()
        {
            return this.allowShortElements;
        }

        
        public void SetAllowShortElements(bool value)
        {
            this.allowShortElements = value;
        }

        public bool GetKeepSpaceDelimiter()
        {
            return this.keepSpaceDelimiter;
        }

        public void SetKeepSpaceDelimiter(bool value)
        {
            this.keepSpaceDelimiter = value;
        }

        
        /// <summary>
        /// Rebuilds the definitions only when the mode actually changes, because AddElement
        /// populates fields differently depending on the mode; passing the current value leaves the
        /// existing definitions untouched.
        /// </summary>
        public override void SetValidationMode(bool value)
        {
            if (value != this.GetValidationMode())
            {
                base.SetValidationMode(value);
                this.InitializeDefinitions();
            }
        }

       
        public override int GetDefaultOffset()
        {
            return 0;
        }
       
        /// <summary>
        /// Writes the default delimiters: '*' for elements, '~' for segments, '&gt;' for
        /// sub-elements, '^' for repetitions and '\0' for the release character.
        /// </summary>
        public override void ApplyDelimiters(DelimiterSet delimiters)
        {
            delimiters.SetElementSeparator('*');
            delimiters.SetSegmentTerminator('~');
            delimiters.SetSubElementSeparator('>');
            delimiters.SetRepetitionSeparator('^');
            delimiters.SetReleaseCharacter('\0');
        }

       
        /// <summary>
        /// Unlike ResetParser, this leaves validateElementLengths unchanged and calls parser.Reset
        /// instead of detaching the listener.
        /// </summary>
        public override void ClearState()
        {
            base.ClearState();
            this.parser.Reset();
            this.enforceVersionRules = false;
            this.allowShortElements = false;
            this.keepSpaceDelimiter = true;
        }

        public override string GetIsaControlNumber(Segment3 segment)
        {
            return segment.GetFieldValue(12);
        }
        
        public override string GetGsControlNumber(Segment3 segment)
        {
            return segment.GetFieldValue(5);
        }
        
        public override string GetControlCount(Segment3 segment)
        {
            return segment.GetFieldValue(1);
        }

        public override string GetSegmentId(Segment3 segment)
        {
            return segment.GetFieldValue(0);
        }

        /// <summary>
        /// Checks only GS and ISA, matched on the cached segment value; any other segment returns
        /// without checks.
        /// </summary>
        public override void ValidateEnvelopeSegment(Segment3 segment)
        {
            if ("GS".Equals(segment.GetCachedValue()))
            {
                // GS08 is at index 7, so eight fields are required, and its text becomes the
                // message type.
                if (segment.GetFieldCount() <= 7)
                {
                    throw new PgpException(1101, "Invalid segment: Missing elements in GS. Cannot parse version value.");
                }
                this.SetMessageType(segment.GetField(7).GetCurrentSeparator());
                return;
            }
            if ("ISA".Equals(segment.GetCachedValue()))
            {
                // ISA has sixteen fields (indices 0 to 15); fewer raises 1102 before any field is
                // read.
                if (segment.GetFieldCount() < 16)
                {
                    throw new PgpException(1102, "Invalid segment: Missing elements in ISA or ISA too short.");
                }
                if (this.validateElementLengths)
                {
                    for (int i = 0; i < segment.GetFieldCount(); i++)
                    {
                        CompositeElement elementAt = segment.GetField(i);
                        // Fields whose schema element is null are skipped.
                        SimpleElement definition = (SimpleElement)elementAt.GetSchemaElement();
                        if (definition != null)
                        {
                            string value = elementAt.GetCurrentSeparator();
                            // Reset() serves as the lower bound and GetMaxLength() as the upper
                            // one, as the message prints them. Example: ISA06 is defined with
                            // range 15 to 15, so a 10-character value raises 1099 unless
                            // allowShortElements is set, and 16 characters fail either way.
                            if (value.Length > definition.GetMaxLength() || (!this.allowShortElements && value.Length < definition.Reset()))
                            {
                                string message = "Value for field " + ((FieldDefinitionBase)definition).GetValue() + " has length (" + value.Length + ") outside of range [" + definition.Reset() + "," + definition.GetMaxLength() + "].";
                                throw new PgpException(1099, message);
                            }
                        }
                    }
                }
                // ISA09 (index 8) must be exactly six digits that form a valid yyMMdd value; a
                // six-digit value whose month part is 13 fails with 1103 even though its length is
                // right.
                string fieldValue = segment.GetField(8).GetCurrentSeparator();
                if (fieldValue.Length != 6 || !Hl7Utilities.IsAllDigits(fieldValue) || !Hl7Utilities.IsValidDateFormat(fieldValue, "yyMMdd"))
                {
                    throw new PgpException(1103, "ISA09 contains invalid date.");
                }
                // ISA10 (index 9) must be four digits that are valid as HHmm; an hour part of 25
                // gives 1104.
                fieldValue = segment.GetField(9).GetCurrentSeparator();
                if (fieldValue.Length != 4 || !Hl7Utilities.IsAllDigits(fieldValue) || !Hl7Utilities.IsValidDateFormat(fieldValue, "HHmm"))
                {
                    throw new PgpException(1104, "ISA10 contains invalid time.");
                }
            }
        }

        /// <summary>
        /// Returns false for a null or empty value from Ry. Otherwise it compares the parsed number
        /// with 402, so 401 gives false and 402 or more gives true.
        /// </summary>
        public override bool HasSupportedVersion()
        {
            string version = this.Ry();
            if (Hl7Utilities.IsNullOrEmpty(version))
            {
                return false;
            }
            int versionInt = Hl7Utilities.ParseInt(version);
            return versionInt >= 402;
        }

        public override Segment3 ParseInterchange(EdiInputSource source, string text)
        {
            // The text must begin exactly with ISA; anything before it, such as leading
            // whitespace, is rejected with 1003.
            if (!text.StartsWith("ISA", System.StringComparison.Ordinal))
            {
                throw new PgpException(1003, "Did not find ISA segment");
            }
            // The character right after "ISA" becomes the element separator, for example '*' in
            // text starting ISA*00*.
            char HTTP_UploadInstructionsCHAR1 = text[3];
            DelimiterSet delimiters = new DelimiterSet();
            // The last character of the text becomes the segment terminator; a trailing CR or LF
            // is replaced by '\0'.
            char HTTP_UploadInstructionsCHAR2 = text[text.Length - 1];
            if (HTTP_UploadInstructionsCHAR2 == '\r' || HTTP_UploadInstructionsCHAR2 == '\n')
            {
                HTTP_UploadInstructionsCHAR2 = '\0';
            }
            // Starts from the current delimiters and overrides the two found above. It clears the
            // sub-element and repetition separators, which are only known once ISA16 and ISA11
            // have been parsed.
            delimiters.CopyFrom(this.GetDelimiters());
            delimiters.SetElementSeparator(HTTP_UploadInstructionsCHAR1);
            delimiters.SetSegmentTerminator(HTTP_UploadInstructionsCHAR2);
            delimiters.SetSubElementSeparator('\0');
            delimiters.SetRepetitionSeparator('\0');
            LoopDefinition isaLoop = this.GetSegmentDefinition("ISA");
            // The parser's state, delimiters and ISA definition are all set before ProcessText, so
            // nothing from a previous interchange carries over.
            this.parser.ResetState();
            this.parser.SetDelimiters(delimiters);
            this.parser.SetLoopDefinition(isaLoop);
            this.parser.ProcessText(source, text);
            this.parser.Flush();
            Segment3 segment = this.parser.GetLastSegment();
            if (segment.GetFieldCount() >= 16)
            {
                // The first character of the last field (ISA16 when there are exactly sixteen
                // fields) supplies the sub-element separator; an empty value leaves '\0'.
                CompositeElement elementAt = segment.GetField(segment.GetFieldCount() - 1);
                string data;
                char HTTP_SendInstructionsCHAR = '\0';
                data = elementAt.GetCurrentSeparator();
                if (data.Length > 0)
                {
                    HTTP_SendInstructionsCHAR = data[0];
                }
                if (!this.keepSpaceDelimiter && HTTP_SendInstructionsCHAR == ' ')
                {
                    HTTP_SendInstructionsCHAR = '\0';
                }
                delimiters.SetSubElementSeparator(HTTP_SendInstructionsCHAR);
                CompositeElement elementAt2 = segment.GetField(11);
                // ISA12 (index 11) becomes the message type.
                this.SetMessageType((data=elementAt2.GetCurrentSeparator()));
                // Stays 401 when parsing the Ry value throws, so a non-numeric value never turns
                // on the repetition-separator rule.
                int version = 401;
                try
                {
                    version = Hl7Utilities.ParseInt(this.Ry());
                }
                catch (System.Exception)
                {
                }
                // With version rules on and a value of 404 or more, the ISA11 character becomes
                // the repetition separator unless it is 'U', the value BuildIsaSegment writes. For
                // example, ISA11 '^' gives '^', while 'U' leaves '\0'.
                if (version >= 404 && this.enforceVersionRules)
                {
                    elementAt2 = segment.GetField(10);
                    if (elementAt2.GetSeparatorChar() != 'U')
                    {
                        delimiters.SetRepetitionSeparator(elementAt2.GetSeparatorChar());
                    }
                }
                // Ay receives the final delimiters only when the ISA had at least sixteen fields.
                this.Ay(delimiters);
            }
            else
            {
                // A short ISA is still tagged "ISA" so that ValidateEnvelopeSegment recognises it
                // and raises 1102.
                segment.SetCachedValue("ISA");
            }
            return segment;
        }

        /// <summary>
        /// Returns the shared definition instances for the four envelope tags only, matched
        /// case-sensitively; ST, SE or any other tag gives null.
        /// </summary>
        public override LoopDefinition GetSegmentDefinition(string tag)
        {
            if ("ISA".Equals(tag))
            {
                return this.isaDefinition;
            }
            if ("GS".Equals(tag))
            {
                return this.gsDefinition;
            }
            if ("GE".Equals(tag))
            {
                return this.geDefinition;
            }
            if ("IEA".Equals(tag))
            {
                return this.ieaDefinition;
            }
            return null;
        }
        public override string GetDefaultSeparator()
        {
            return "";
        }
        /// <summary>
        /// Writes the current sub-element separator into ISA16 (index 15) and 'U' into ISA11 (index
        /// 10); ParseInterchange treats 'U' as meaning no repetition separator.
        /// </summary>
        public override void BuildIsaSegment(Segment3 segment)
        {
            segment.Initialize(this.GetSegmentDefinition("ISA"));
            segment.SetFieldText(15, this.GetDelimiters().GetSubElementSeparator().ToString()??"");
            segment.SetFieldText(10, "U");
        }
        /// <summary>
        /// GS08 (index 7) receives the Ry value; ValidateEnvelopeSegment reads the same index back.
        /// </summary>
        public override void BuildGsSegment(Segment3 segment)
        {
            segment.Initialize(this.GetSegmentDefinition("GS"));
            segment.SetFieldText(7, this.Ry());
        }
        /// <summary>
        /// With a transaction set, the header is initialised from its first child segment; without
        /// one, only the cached tag is set to ST. In both cases the control number goes into field
        /// 0.
        /// </summary>
        public override void BuildSegmentHeader(TransactionSet2 transactionSet, string controlNumber, Segment3 segment)
        {
            if (transactionSet != null)
            {
                segment.Initialize(transactionSet.GetChildAsSegment(0));
            }
            else
            {
                segment.SetCachedValue("ST");
            }
            segment.SetFieldText(0, controlNumber);
        }
       
        /// <summary>
        /// Requires a control number for each header kind: ISA13 (index 12), GS06 (index 5) and
        /// field 1 for a transaction header. Other segments pass unchecked.
        /// </summary>
        public override void ValidateControlNumber(Segment3 segment)
        {
            if (this.IsInterchangeHeader(segment.GetCachedValue()))
            {
                if (!segment.HasValue(12))
                {
                    throw Hl7Utilities.MissingFieldValueError(segment.GetValue(), "Control Number");
                }
                return;
            }
            else
                if (this.IsGroupHeader(segment.GetCachedValue()))
            {
                if (!segment.HasValue(5))
                {
                    throw Hl7Utilities.MissingFieldValueError(segment.GetValue(), "Control Number");
                }
                return;
            }
            else if (this.IsTransactionHeader(segment.GetCachedValue()) && !segment.HasValue(1))
            {
                throw Hl7Utilities.MissingFieldValueError(segment.GetValue(), "Control Number");
            }
        }
        /// <summary>
        /// Label and tag are both set to the segment name, and fields are added in order, so ISA01
        /// lands at index 0. An unknown tag gets a label and tag but no fields.
        /// </summary>
        private void DefineSegment(string tag, LoopDefinition definition)
        {
            definition.SetLabel(tag);
            definition.SetTag(tag);
            if (Hl7Utilities.EqualsNullSafe(tag, "ISA"))
            {
                this.AddElement(definition, "ISA01", 1, 2, 2, false, "Authorization Information Qualifier");
                this.AddElement(definition, "ISA02", 3, 10, 10, false, "Authorization Information");
                this.AddElement(definition, "ISA03", 1, 2, 2, false, "Security Information Qualifer");
                this.AddElement(definition, "ISA04", 3, 10, 10, false, "Security Information");
                this.AddElement(definition, "ISA05", 1, 2, 2, false, "Interchange ID Qualifier");
                this.AddElement(definition, "ISA06", 1, 15, 15, false, "Interchange Sender ID");
                this.AddElement(definition, "ISA07", 1, 2, 2, false, "Interchange ID Qualifier");
                this.AddElement(definition, "ISA08", 1, 15, 15, false, "Interchange Receiver ID");
                this.AddElement(definition, "ISA09", 5, 6, 6, false, "Interchange Date");
                this.AddElement(definition, "ISA10", 6, 4, 4, false, "Interchange Time");
                this.AddElement(definition, "ISA11", 1, 1, 1, false, "Interchange Control Standards Identifier");
                this.AddElement(definition, "ISA12", 1, 5, 5, false, "Interchange Control Version Number Code");
                this.AddElement(definition, "ISA13", 4, 9, 9, false, "Inter Control Number");
                this.AddElement(definition, "ISA14", 1, 1, 1, false, "Acknowlegment Requested Code");
                this.AddElement(definition, "ISA15", 1, 1, 1, false, "Interchange Usage Indicator Code");
                this.AddElement(definition, "ISA16", 1, 1, 1, false, "Component Element Separator");
                return;
            }
            if (Hl7Utilities.EqualsNullSafe(tag, "GS"))
            {
                this.AddElement(definition, "GS01", 1, 2, 2, false, "Functional Identifier Code");
                this.AddElement(definition, "GS02", 1, 2, 15, false, "Application Sender's Code");
                this.AddElement(definition, "GS03", 1, 2, 15, false, "Application Receiver's Code");
                this.AddElement(definition, "GS04", 5, 8, 8, false, "Date");
                this.AddElement(definition, "GS05", 6, 4, 8, false, "Time");
                this.AddElement(definition, "GS06", 4, 1, 9, false, "Group Control Number");
                this.AddElement(definition, "GS07", 1, 1, 2, false, "Responsible Agency Code");
                this.AddElement(definition, "GS08", 1, 1, 12, false, "Version / Release / Industry Identifier Code");
                return;
            }
            if (Hl7Utilities.EqualsNullSafe(tag, "GE"))
            {
                this.AddElement(definition, "GE01", 4, 1, 6, false, "Number of Transaction Sets Included");
                this.AddElement(definition, "GE02", 4, 1, 9, false, "Group Control Number");
                return;
            }
            if (Hl7Utilities.EqualsNullSafe(tag, "IEA"))
            {
                this.AddElement(definition, "IEA01", 4, 1, 5, false, "Number of Included Functional Groups");
                this.AddElement(definition, "IEA02", 4, 9, 9, false, "Interchange Control Number");
            }
        }
        /// <summary>
        /// After the field is created, validation mode fetches it at GetKind() - 1 and passes it
        /// with its description to CodeTableLoader.Populate.
        /// </summary>
        private void AddElement(LoopDefinition definition, string name, int dataType, int minLength, int maxLength, bool optional, string description)
        {
            definition.CreateField(name, dataType, minLength, maxLength, optional, description);
            if (this.GetValidationMode())
            {
                CodeTableLoader.Populate(0, (SimpleElement)definition.GetSegment(definition.GetKind() - 1), description);
            }
        }
        /// <summary>
        /// Stores the six envelope tags, in nesting order, in the inherited envelopeTags field.
        /// </summary>
        private void InitializeSegmentNames()
        {
            this.envelopeTags = new string[]{
				"ISA",
				"GS",
				"ST",
				"SE",
				"GE",
				"IEA"
			};
        }
        /// <summary>
        /// Each definition is reset before it is refilled, because this method runs again from
        /// SetValidationMode on instances that are already built.
        /// </summary>
        private void InitializeDefinitions()
        {
            this.isaDefinition.Reset();
            this.gsDefinition.Reset();
            this.geDefinition.Reset();
            this.ieaDefinition.Reset();
            this.DefineSegment("ISA", this.isaDefinition);
            this.DefineSegment("GS", this.gsDefinition);
            this.DefineSegment("GE", this.geDefinition);
            this.DefineSegment("IEA", this.ieaDefinition);
        }
    }
}
