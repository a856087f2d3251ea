/*
 * Handles the EDIFACT service envelope: delimiters from UNA, the layouts of UNB, UNG, UNE and UNZ,
 * and the message identifier in UNH. ParseSegment takes either UNA text, which only replaces the
 * delimiters, or UNB text, whose syntax version then decides whether GetSegmentDefinition returns
 * the version 3 or version 4 layouts. BuildDefinitions rebuilds all eight layouts whenever
 * validation mode changes, because code tables are attached to elements only in that mode.
 * BuildServiceAdvice and ParseServiceStringAdvice write and read the same UNA layout.
 */
using System;
using System.Text;

namespace Ixvazo
{
  internal sealed class EdifactSyntaxHandler : EnvelopeBase
  {
        protected internal const int FirstIndex = 1;
        protected internal const int ThirdIndex = 3;
        protected internal const int FourthIndex = 4;

    /// <summary>
    /// Syntax version number read from UNB; 4 or above selects the V4 layouts, and reset paths set
    /// it back to 1.
    /// </summary>
    private int version;
    /// <summary>
    /// Written into component 3 of the message identifier by WriteElementsFor.
    /// </summary>
    private String syntaxIdentifier;
    /// <summary>
    /// Used only to parse the UNB segment.
    /// </summary>
    private ElementParser parser = new ElementParser();
    /// <summary>
    /// Version 3 and version 4 layouts of the four service segments; BuildDefinitions fills all of
    /// them.
    /// </summary>
    private LoopDefinition unbDefinition = new LoopDefinition();
    private LoopDefinition ungDefinition = new LoopDefinition();
    private LoopDefinition uneDefinition = new LoopDefinition();
    private LoopDefinition unzDefinition = new LoopDefinition();
        private LoopDefinition unbDefinitionV4 = new LoopDefinition();
        private LoopDefinition ungDefinitionV4 = new LoopDefinition();
        private LoopDefinition uneDefinitionV4 = new LoopDefinition();
        private LoopDefinition unzDefinitionV4 = new LoopDefinition();

    /// <summary>
    /// The listener is cleared and the layouts are built with the validation mode in force at
    /// construction.
    /// </summary>
    public EdifactSyntaxHandler()
    {
      this.version = 1;
      this.syntaxIdentifier = "UN";
      this.parser.SetListener(null);

      InitializeTags();
      BuildDefinitions();
    }

    /// <summary>
    /// Sets the version back to 1 before the base reset and clears the parser listener again.
    /// </summary>
    public override void Reset()
    {
      version = 1;
      base.Reset();
      this.parser.SetListener(null);
    }

    // Overrides GetDialectId, which GetProtocolVersion and Ru reach: the XML converter asks its
    // dialect by GetDialectId and took EDIFACT for X12 (code 0).
    public override int GetDialectId()
    {
      return 1;
    }

    public int GetVersion()
    {
      return this.version;
    }

    public void SetVersion(int value)
    {
      this.version = value;
    }

    public String GetSyntaxIdentifier()
    {
      return this.syntaxIdentifier;
    }

    public void SetSyntaxIdentifier(String value)
    {
      this.syntaxIdentifier = value;
    }

    /// <summary>
    /// A space in the repetition position means none, so it is turned into the null character
    /// before the base applies the set.
    /// </summary>
    protected internal override void ApplyServiceAdvice(DelimiterSet delimiters)
    {
      ApplyRepetitionSeparator(delimiters, delimiters.GetRepetitionSeparator());
      base.ApplyServiceAdvice(delimiters);
    }

    /// <summary>
    /// Rebuilds the layouts only on a real change, since code tables are attached or left out
    /// depending on the mode.
    /// </summary>
    public override void SetValidationMode(bool value)
    {
      if (value != this.GetValidationMode())
      {
        base.SetValidationMode(value);
        BuildDefinitions();
      }
    }

    /// <summary>
    /// Standard EDIFACT defaults, used until a UNA segment replaces them.
    /// </summary>
    public override void ConfigureDelimiters(DelimiterSet delimiters)
    {
      delimiters.SetElementSeparator('+');
      delimiters.SetSegmentTerminator('\'');
      delimiters.SetSubElementSeparator(':');
      delimiters.SetRepetitionSeparator('*');
      delimiters.SetReleaseCharacter('?');
    }

    /// <summary>
    /// Position 4 holds UNB5 and UNG5, the control references in the layouts below; both four-field
    /// readers return it.
    /// </summary>
    public override String ReadFourCharField(Segment3 segment)
    {
      return segment.GetFieldValue(4);
    }

    public override String ReadFourCharSecondField(Segment3 segment)
    {
      return segment.GetFieldValue(4);
    }

    /// <summary>
    /// Position 0 is the first field of UNH, which ValidateControlNumber also checks.
    /// </summary>
    public override String ReadZeroCharField(Segment3 segment)
    {
      return segment.GetFieldValue(0);
    }

    /// <summary>
    /// Returns the first component of field 1 when it has components, else the whole field value.
    /// </summary>
    public override String ReadFirstCompositeValue(Segment3 segment)
    {
      CompositeElement field = segment.GetField(1);
      if (field.GetComponentCount() > 0)
      {
        return field.GetComponent(0).GetValue();
      }
      else
      {
        return field.GetValue();
      }
    }

    public override void ResetState()
    {
      this.version = 1;
      this.syntaxIdentifier = "UN";
      base.ResetState();
      this.parser.Reset();
    }

    /// <summary>
    /// Joins components 1 and 2 of field 1 into the message type. Version "D" and release "96A"
    /// give "D96A". With only two components the version alone is used, and with fewer nothing is
    /// set.
    /// </summary>
    public override void ReadMessageHeader(Segment3 segment)
    {
      if ("UNH".Equals(segment.GetCachedValue()))
      {
        CompositeElement field = segment.GetField(1); 
        int count = field.GetComponentCount();
        if (count >= 2)
        {
          Component2 component = field.GetComponent(1);
          String messageType = component.GetValue();
          if (count >= 3)
          {
            component = field.GetComponent(2);
            messageType = messageType + component.GetValue();
          }
          SetMessageType(messageType);
        }
      }
    }

    /// <summary>
    /// Only the four service segments have layouts here, so UNH, UNT and every message segment get
    /// null.
    /// </summary>
    public override LoopDefinition GetSegmentDefinition(String tag)
    {
      if ("UNB".Equals(tag))
      {
        if (this.version >= 4)
        {
          return this.unbDefinitionV4;
        }
        return this.unbDefinition;
      }

      if ("UNG".Equals(tag))
      {
        if (this.version >= 4)
        {
          return this.ungDefinitionV4;
        }
        return this.ungDefinition;
      }

      if ("UNE".Equals(tag))
      {
        if (this.version >= 4)
        {
          return this.uneDefinitionV4;
        }
        return this.uneDefinition;
      }

      if ("UNZ".Equals(tag))
      {
        if (this.version >= 4)
        {
          return this.unzDefinitionV4;
        }
        return this.unzDefinition;
      }

      return null;
    }

    public override Segment3 ParseSegment(EdiInputSource source, String text)
    {
      if (text.StartsWith("UNA", StringComparison.Ordinal))
      {
        return ParseUna(source, text);
      }
      else
      {
        return this.ParseUnb(source, text);
      }
    }

    /// <summary>
    /// With the default delimiters this gives "UNA:+.?*'". The decimal mark is always '.', a
    /// missing repetition separator is written as a space, and a null terminator is left off.
    /// </summary>
    public override String BuildServiceAdvice()
    {
      DelimiterSet delimiters = this.GetDelimiters();
      String advice = "UNA" + delimiters.GetSubElementSeparator() + delimiters.GetElementSeparator() + "." + delimiters.GetReleaseCharacter() + GetRepetitionOrSpace(delimiters);
      char terminator = delimiters.GetSegmentTerminator();
      if (terminator != '\0')
      {
        advice = advice + terminator;
      }
      return advice;
    }
        
    public override void WriteUnbDefinition(Segment3 segment) {
      segment.Initialize(this.GetSegmentDefinition("UNB"));
    }

    public override void WriteUngDefinition(Segment3 segment) {
      segment.Initialize(this.GetSegmentDefinition("UNG"));
    }

    /// <summary>
    /// Mirrors ReadMessageHeader. A four-character value "D96A" from GetInterchangeControlId puts
    /// "D" in component 1 and "96A" in component 2, while a value of one to three characters fills
    /// only component 1.
    /// </summary>
    public override void WriteElementsFor(TransactionSet2 transactionSet, String messageType, Segment3 segment) {
      if (transactionSet != null)
        segment.Initialize(transactionSet.GetChildAsSegment(0));
      else
        segment.SetCachedValue("UNH");

      segment.SetComponentValue(1, 0, messageType);

      String messageVersion = GetInterchangeControlId();
      if (messageVersion != null && messageVersion.Length >= 1)
        segment.SetComponentValue(1, 1, StringHelper.Substring(messageVersion, 0, 1));

      if (messageVersion != null && messageVersion.Length >= 4)
        segment.SetComponentValue(1, 2, StringHelper.Substring(messageVersion, 1, 4));

      segment.SetComponentValue(1, 3, this.GetSyntaxIdentifier());
    }

    /// <summary>
    /// Interchange and group headers need position 4 and a transaction header needs position 0, the
    /// same positions the field readers return.
    /// </summary>
    public override void ValidateControlNumber(Segment3 segment) {
      if (IsInterchangeHeader(segment.GetCachedValue())) {
        if (!segment.HasValue(4)) {
          throw Hl7Utilities.MissingFieldValueError(segment.GetValue(), "Control Number");
        } 
      } else if (this.IsGroupHeader(segment.GetCachedValue())) {
        if (!segment.HasValue(4)) {
          throw Hl7Utilities.MissingFieldValueError(segment.GetValue(), "Control Number");
        } 
      } else if (this.IsTransactionHeader(segment.GetCachedValue()) && !segment.HasValue(0)) {
        throw Hl7Utilities.MissingFieldValueError(segment.GetValue(), "Control Number");
      }
    }

    /// <summary>
    /// Returns null because UNA holds no segment data; it only replaces the delimiters for the rest
    /// of the interchange.
    /// </summary>
    private Segment3 ParseUna(EdiInputSource source, String text) {
      DelimiterSet delimiters = this.GetDelimiters();
      ParseServiceStringAdvice(text, delimiters);
      this.ApplyServiceAdvice(delimiters);
      return null;
    }

    /// <summary>
    /// Only UNB is accepted here; other text raises error 1099.
    /// </summary>
    private Segment3 ParseUnb(EdiInputSource source, String text) {
      if (!text.StartsWith("UNB", StringComparison.Ordinal)) {
        throw new PgpException(1099, "Could not locate UNB segment. Make sure the Encoding set matches the document encoding.");
      } 

      // The syntax version is the character after the first sub-element separator, so
      // "UNB+UNOC:4+..." sets version 4.
      char separator = this.GetDelimiters().GetSubElementSeparator();
      int index = text.IndexOf(separator);
      this.version = Hl7Utilities.ParseInt(StringHelper.Substring(text, index + 1, index + 2));

      this.parser.ResetState();
      this.parser.SetDelimiters(this.GetDelimiters());
      // The UNB layout is looked up after version is set, so a version 4 header is parsed with the
      // version 4 layout.
      this.parser.SetLoopDefinition(this.GetSegmentDefinition("UNB"));
      this.parser.ProcessText(source, text);

      this.parser.Flush();
      return this.parser.GetLastSegment();
    }

    /// <summary>
    /// Starts from the common layout and changes only UNB and UNG. UNB gets two more syntax
    /// identifier components and internal sender and recipient identifiers. Both UNB and UNG get a
    /// date fixed at eight characters in place of six.
    /// </summary>
    private void DefineVersion4Segment(String tag, LoopDefinition definition) {
      this.DefineCommonSegment(tag, definition);

      SchemaGroup group;

      if ("UNB".Equals(tag)) {
        group = definition.GetCompositeDefinition(0);
        DefineComponent(group, 1, 1, 6, true, "Service code list directory version number");
        DefineComponent(group, 3, 1, 3, true, "Character encoding, coded");
        group = definition.GetCompositeDefinition(1);
        DefineComponent(group, 3, 1, 35, true, "Interchange sender internal identification");
        DefineComponent(group, 3, 1, 35, true, "Interchange sender internal sub-identification");
        group = definition.GetCompositeDefinition(2);
        DefineComponent(group, 3, 1, 35, true, "Interchange recipient internal identification");
        DefineComponent(group, 3, 1, 35, true, "Interchange recipient internal sub-identification");
        group = definition.GetCompositeDefinition(3);
        SimpleElement date = (SimpleElement)group.GetChild(0);
        date.SetMaxLength(8);
        date.SetMinLength(8);
      } else if ("UNG".Equals(tag)) {
        group = definition.GetCompositeDefinition(3);
        SimpleElement date = (SimpleElement)group.GetChild(0);
        date.SetMaxLength(8);
        date.SetMinLength(8);
      }
    }

    /// <summary>
    /// Adds a routing address as the third component of the UNB sender and recipient; the other
    /// tags keep the common layout.
    /// </summary>
    private void DefineVersion3Segment(String tag, LoopDefinition definition) {
      this.DefineCommonSegment(tag, definition);

      if ("UNB".Equals(tag)) {
        SchemaGroup group = definition.GetCompositeDefinition(1);
        DefineComponent(group, 3, 1, 14, true, "Address for reverse routing");
        group = definition.GetCompositeDefinition(2);
        DefineComponent(group, 3, 1, 14, true, "Routing address");
      } 
    }

    /// <summary>
    /// Composites and simple fields share one position numbering, so the index passed to
    /// GetCompositeDefinition counts every field created before it. Adding a field shifts all later
    /// indices, including those used in DefineVersion3Segment and DefineVersion4Segment.
    /// </summary>
    private void DefineCommonSegment(String tag, LoopDefinition definition) {
      definition.SetLabel(tag);
      definition.SetTag(tag);

      SchemaGroup group;

      if ("UNB".Equals(tag)) {
        definition.CreateComposite("UNB1", false, "SYNTAX IDENTIFIER");
        group = definition.GetCompositeDefinition(0);
        DefineComponent(group, 1, 4, 4, false, "Syntax identifier");
        DefineComponent(group, 3, 1, 1, false, "Syntax version number");
        definition.CreateComposite("UNB2", false, "INTERCHANGE SENDER");
        group = definition.GetCompositeDefinition(1);
        DefineComponent(group, 3, 1, 35, false, "Interchange sender identification");
        DefineComponent(group, 3, 1, 4, true, "Identification code qualifier");
        definition.CreateComposite("UNB3", false, "INTERCHANGE RECIPIENT");
        group = definition.GetCompositeDefinition(2);
        DefineComponent(group, 3, 1, 35, false, "Interchange recipient identification");
        DefineComponent(group, 3, 1, 4, true, "Identification code qualifier");
        definition.CreateComposite("UNB4", false, "DATE AND TIME OF PREPARATION");
        group = definition.GetCompositeDefinition(3);
        DefineComponent(group, 5, 6, 6, false, "Date");
        DefineComponent(group, 6, 4, 4, false, "Time");
        DefineField(definition, "UNB5", 3, 1, 35, false, "Interchange control reference");
        definition.CreateComposite("UNB6", true, "RECIPIENT'S REFERENCE/PASSWORD DETAILS");
        // Index 5 because UNB5, a simple field, sits at position 4.
        group = definition.GetCompositeDefinition(5);
        DefineComponent(group, 3, 1, 14, true, "Recipient reference/password");
        DefineComponent(group, 3, 2, 2, true, "Recipient reference/password qualifier");
        DefineField(definition, "UNB7", 3, 1, 14, true, "Application reference");
        DefineField(definition, "UNB8", 3, 0, 1, true, "Processing priority code");
        DefineField(definition, "UNB9", 4, 0, 1, true, "Acknowledgement request");
        DefineField(definition, "UNB10", 3, 0, 35, true, "Interchange agreement identifier");
        DefineField(definition, "UNB11", 4, 0, 1, true, "Test indicator");
      } else if ("UNG".Equals(tag)) {
        DefineField(definition, "UNG1", 3, 1, 6, false, "Message group identification");
        definition.CreateComposite("UNG2", false, "APPLICATION SENDER IDENTIFICATION");
        group = definition.GetCompositeDefinition(1);
        DefineComponent(group, 3, 1, 35, false, "Application sender identification");
        DefineComponent(group, 3, 1, 4, true, "Identification code qualifier");
        definition.CreateComposite("UNG3", false, "APPLICATION RECIPIENT IDENTIFICATION");
        group = definition.GetCompositeDefinition(2);
        DefineComponent(group, 3, 1, 35, false, "Application recipient identification");
        DefineComponent(group, 3, 1, 4, true, "Identification code qualifier");
        definition.CreateComposite("UNG4", false, "DATE AND TIME OF PREPARATION");
        group = definition.GetCompositeDefinition(3);
        DefineComponent(group, 5, 6, 6, false, "Date");
        DefineComponent(group, 6, 4, 4, false, "Time");
        DefineField(definition, "UNG5", 3, 1, 14, false, "Group reference number");
        DefineField(definition, "UNG6", 3, 1, 3, true, "Controlling agency, coded");
        definition.CreateComposite("UNG7", true, "MESSAGE VERSION");
        // Index 6 because UNG1 to UNG6 take positions 0 to 5.
        group = definition.GetCompositeDefinition(6);
        DefineComponent(group, 3, 1, 3, false, "Message version number");
        DefineComponent(group, 3, 1, 3, false, "Message release number");
        DefineComponent(group, 3, 1, 6, true, "Association assigned code");
        DefineField(definition, "UNG8", 3, 1, 14, true, "Application password");
      } else if ("UNE".Equals(tag)) {
        DefineField(definition, "UNE1", 4, 1, 6, false, "Group control count");
        DefineField(definition, "UNE2", 3, 1, 14, false, "Group reference number");
      } else if ("UNZ".Equals(tag)) {
        DefineField(definition, "UNZ1", 4, 1, 6, false, "Interchange control count");
        DefineField(definition, "UNZ2", 3, 1, 14, false, "Interchange control reference");
      } 
    }

    /// <summary>
    /// Creates the field and, in validation mode only, fills a code table for the element at
    /// GetKind() - 1, passing the description.
    /// </summary>
    private void DefineField(LoopDefinition definition, String name, int type, int minLength, int maxLength, bool optional, String description) {
      definition.CreateField(name, type, minLength, maxLength, optional, description);

      if (this.GetValidationMode()) {
        CodeTableLoader.Populate(1, (SimpleElement)definition.GetSegment(definition.GetKind() - 1), description);
      }
    }

    /// <summary>
    /// Adds the component at the end of group; in validation mode only, the new last child gets its
    /// code table.
    /// </summary>
    private void DefineComponent(SchemaGroup group, int type, int minLength, int maxLength, bool optional, String description) {
      group.AddNamedElement(type, minLength, maxLength, optional, description);
      if (this.GetValidationMode()) {
        CodeTableLoader.Populate(1, (SimpleElement)group.GetChild(group.GetChildCount() - 1), description);
      }
    }

    private void InitializeTags() {
      this.EnvelopeTags = new String[] { "UNB", "UNG", "UNH", "UNT", "UNE", "UNZ" };
    }

    /// <summary>
    /// All eight definitions are reset before being defined again, because the Define calls add
    /// fields in order.
    /// </summary>
    private void BuildDefinitions() {
      this.unbDefinition.Reset();
      this.ungDefinition.Reset();
      this.uneDefinition.Reset();
      this.unzDefinition.Reset();
      this.unbDefinitionV4.Reset();
      this.ungDefinitionV4.Reset();
      this.uneDefinitionV4.Reset();
      this.unzDefinitionV4.Reset();

      DefineVersion3Segment("UNB", this.unbDefinition);
      DefineVersion3Segment("UNG", this.ungDefinition);
      DefineVersion3Segment("UNE", this.uneDefinition);
      DefineVersion3Segment("UNZ", this.unzDefinition);

      DefineVersion4Segment("UNB", this.unbDefinitionV4);
      DefineVersion4Segment("UNG", this.ungDefinitionV4);
      DefineVersion4Segment("UNE", this.uneDefinitionV4);
      DefineVersion4Segment("UNZ", this.unzDefinitionV4);
    }

    /// <summary>
    /// A space stands for "no repetition separator" in UNA text; ApplyRepetitionSeparator reverses
    /// this.
    /// </summary>
    private static char GetRepetitionOrSpace(DelimiterSet delimiters)
    {
      if (delimiters.GetRepetitionSeparator() != '\0')
      {
        return delimiters.GetRepetitionSeparator();
      }
      else
      {
        return ' ';
      }
    }

    /// <summary>
    /// Maps a space to the null character, which elsewhere in this class means no repetition
    /// separator.
    /// </summary>
    private static void ApplyRepetitionSeparator(DelimiterSet delimiters, char separator)
    {
      if (separator != ' ')
      {
        delimiters.SetRepetitionSeparator(separator);
      }
      else
      {
        delimiters.SetRepetitionSeparator('\u0000');
      }
    }

        /// <summary>
        /// Reads the fixed UNA positions: 3 sub-element, 4 element, 5 the decimal mark (skipped), 6
        /// release, 7 repetition. text must have at least eight characters. "UNA:+.?*'" gives ':'
        /// '+' '?' '*' and the apostrophe as terminator.
        /// </summary>
        public static void ParseServiceStringAdvice(String text, DelimiterSet delimiters)
    {
      int index = 3;

      delimiters.SetSubElementSeparator(text[index++]);
      delimiters.SetElementSeparator(text[index++]);
      ++index;
      delimiters.SetReleaseCharacter(text[index++]);
      ApplyRepetitionSeparator(delimiters, text[index++]);

      char terminator = '\u0000';
      if (text.Length > index)
      {
        terminator = text[index];
        // A line break right after the advice is not taken as the terminator; in that case, and
        // when position 8 is missing, the terminator is set to the null character.
        if (terminator == '\r' || terminator == '\n')
        {
          terminator = '\u0000';
        }
      }
      delimiters.SetSegmentTerminator(terminator);
    }
  }
}
