/*
 * Converts EDI envelopes and segments to a JSON form and back, and hands format-specific work to
 * an inner handler chosen by CreateHandler. Writing goes through WriteSegment. It emits JSON one
 * segment at a time and uses the pending flags and trailerOpen to remember which arrays and
 * objects are still open. Reading goes through ReadDocumentElement: JSON text is fed to a
 * JsonDocument, the EnterState, SetCurrentValue and LeaveState callbacks walk an EdiStateMachine
 * tree, and any segment the tree finishes is returned. On this side envelope segments carry the
 * tags from InitializeTags, so most envelope overrides call the inner handler first and then put
 * those tags back.
 */
using System;
using System.Text;

namespace Ixvazo
{
  internal sealed class EdiDocumentHandler : EnvelopeBase, ISignalWriter
  {
    /// <summary>
    /// Default property names of the JSON form. The Tag fields further down start with the same
    /// strings, and they are what the writer emits and the state machine compares.
    /// </summary>
    public const String TransactionSetsKey = "transactionsets";
    public const String FunctionalGroupsKey = "functionalgroups";
    public const String SegmentsKey = "segments";
    public const String MetaKey = "meta";
    public const String TypeKey = "type";
    public const String DescKey = "desc";
    public const String ValueKey = "value";
    public const String NameKey = "name";
    public const String DelimitersKey = "delimiters";

    /// <summary>
    /// Inner format handler that knows the real envelope tags, definitions and delimiters. It is
    /// null until CreateHandler gets a known kind, and until then most overrides return an empty
    /// string, null or the base result.
    /// </summary>
    private EnvelopeBase handler;
    /// <summary>
    /// Passed to the X12 handler constructor for kind 0, so it must hold the wanted value before
    /// CreateHandler runs.
    /// </summary>
    private bool validating;
    /// <summary>
    /// Given to the X12 handler as its keep-space-delimiter setting when CreateHandler creates kind
    /// 0.
    /// </summary>
    private bool pending;
    /// <summary>
    /// Set by LeaveState once delimiters read from a JSON delimiters property have been applied.
    /// </summary>
    private bool headerWritten;
    /// <summary>
    /// Forwarded to SetUseDefaults on every element, component and sub-component before its name
    /// and value are read for output.
    /// </summary>
    private bool ending;
    /// <summary>
    /// JSON reader rebuilt by every ResetState; this handler is passed to it at construction, and
    /// text fed to it moves currentState.
    /// </summary>
    private JsonDocument document;
    /// <summary>
    /// Set when an inner trailer segment has already closed the segments array, so the end markers
    /// that follow skip WriteEndArray. Only the next interchange header clears it.
    /// </summary>
    private bool trailerOpen;
    /// <summary>
    /// Root of the state tree and owner of its pool of reusable states.
    /// </summary>
    private EdiStateMachine rootState;
    /// <summary>
    /// State for the JSON property being read; EnterState moves it down one level and LeaveState
    /// moves it back to the parent.
    /// </summary>
    private EdiStateMachine currentState;

    /// <summary>
    /// Keeps only the first character of prefix, so "xyz" gives tags such as "xmeta". The
    /// TransactionSets, FunctionalGroups and Segments tags are not changed here.
    /// </summary>
    public void SetTagPrefix(String prefix)
    {
      if (prefix.Length > 1)
      {
        prefix = StringHelper.Substring(prefix, 0, 1);
      }
      MetaTag = prefix + "meta";
      TypeTag = prefix + "type";
      DescTag = prefix + "desc";
      ValueTag = prefix + "value";
      NameTag = prefix + "name";
      DelimitersTag = prefix + "delimiters";
    }

    /// <summary>
    /// Message reported through WriteTokenCode during one ReadDocumentElement call; null when none
    /// arrived.
    /// </summary>
    private String lastMessage = "";
    public String TransactionSetsTag = "transactionsets";
    /// <summary>
    /// Each pending flag means its array property (groups, transaction sets or segments) is not
    /// open yet in the current parent. The next matching item must then write the property name and
    /// start the array first.
    /// </summary>
    private bool groupsPending = true;
    private bool transactionSetsPending = true;
    public String FunctionalGroupsTag = "functionalgroups";
    public String SegmentsTag = "segments";
    public String MetaTag = "meta";
    public String TypeTag = "type";
    public String DescTag = "desc";
    public String ValueTag = "value";
    public String NameTag = "name";
    public String DelimitersTag = "delimiters";
    private bool segmentsPending = true;
    private bool includeDescriptions = true;

    /// <summary>
    /// Reinitialize runs before rootState exists, which is why ResetState checks rootState for
    /// null. The root is then initialized with itself as root, so it holds the pool that every
    /// child state uses.
    /// </summary>
    public EdiDocumentHandler()
    {
      InitializeTags();
      Reinitialize(false);
      this.headerWritten = false;
      this.validating = true;
      this.ending = false;
      rootState = new EdiStateMachine();
      rootState.Initialize(rootState, this);
      currentState = rootState;
    }

    /// <summary>
    /// ResetState sets validating to true, so the argument is assigned afterwards to take effect.
    /// The inner handler is dropped and must be created again through CreateHandler.
    /// </summary>
    public void Reinitialize(bool value)
    {
      base.Reset();
      ResetState();
      this.handler = null;
      this.validating = value;
      this.pending = true;
      this.ending = false;
    }

    public bool IsValidating()
    {
      return this.validating;
    }

    public void SetValidating(bool value)
    {
      this.validating = value;
    }

    public bool IsPending()
    {
      return this.pending;
    }

    public void SetPending(bool value)
    {
      this.pending = value;
    }

    /// <summary>
    /// Only a real change is applied and passed to the inner handler; repeating the current mode
    /// does nothing.
    /// </summary>
    public override void SetValidationMode(bool value)
    {
      if (value != GetValidationMode())
      {
        base.SetValidationMode(value);
        if (handler != null)
        {
          handler.SetValidationMode(value);
        }
      }
    }

    public bool IsEnding()
    {
      return ending;
    }

    public void SetEnding(bool value)
    {
      ending = value;
    }

    public bool IncludeDescriptions()
    {
      return includeDescriptions;
    }

    public void SetIncludeDescriptions(bool value)
    {
      includeDescriptions = value;
    }

    public bool IsHeaderWritten()
    {
      return headerWritten;
    }

    /// <summary>
    /// Only an inner handler reporting protocol 1 is cast to EdifactSyntaxHandler; with any other
    /// handler the call has no effect.
    /// </summary>
    public void SetVersion(int version)
    {
      if ((handler != null) && (handler.GetProtocolVersion() == 1))
      {
        ((EdifactSyntaxHandler)handler).SetVersion(version);
      }
    }

    /// <summary>
    /// Reports 1 when there is no EDIFACT inner handler, the same start value EdifactSyntaxHandler
    /// uses.
    /// </summary>
    public int GetVersion()
    {
      if ((handler != null) && (handler.GetProtocolVersion() == 1))
      {
        return ((EdifactSyntaxHandler)handler).GetVersion();
      }
      return 1;
    }

    /// <summary>
    /// Protocol 6 marks this JSON bridge; WriteDelimiters and the version accessors instead check
    /// the inner handler's own number.
    /// </summary>
    public override int GetProtocolVersion()
    {
      return 6;
    }

    /// <summary>
    /// The JSON form has no separators, so every delimiter is set to the null character.
    /// </summary>
    public override void ConfigureDelimiters(DelimiterSet delimiters)
    {
      delimiters.SetElementSeparator('\0');
      delimiters.SetSegmentTerminator('\0');
      delimiters.SetSubElementSeparator('\0');
      delimiters.SetRepetitionSeparator('\0');
      delimiters.SetReleaseCharacter('\0');
    }

    /// <summary>
    /// The field readers forward to the inner handler, which knows where each value sits, and give
    /// an empty string without one.
    /// </summary>
    public override String ReadFourCharField(Segment3 segment)
    {
      if (handler != null)
      {
        return handler.ReadFourCharField(segment);
      }
      return "";
    }

    public override String ReadFourCharSecondField(Segment3 segment)
    {
      if (handler != null)
      {
        return handler.ReadFourCharSecondField(segment);
      }
      return "";
    }

    public override String ReadZeroCharField(Segment3 segment)
    {
      if (handler != null)
      {
        return handler.ReadZeroCharField(segment);
      }
      return "";
    }

    public override String ReadFirstCompositeValue(Segment3 segment)
    {
      if (handler != null)
      {
        return handler.ReadFirstCompositeValue(segment);
      }
      return "";
    }

    /// <summary>
    /// Falls back to the base value while no inner handler exists.
    /// </summary>
    public override String GetInterchangeControlId()
    {
      if (handler != null)
      {
        return handler.GetInterchangeControlId();
      }
      return base.GetInterchangeControlId();
    }

    /// <summary>
    /// The inner handler is told first, then the base keeps its own copy of the message type.
    /// </summary>
    protected internal override void SetMessageType(String messageType)
    {
      if (handler != null)
      {
        handler.SetMessageType(messageType);
      }
      base.SetMessageType(messageType);
    }

    public override LoopDefinition GetSegmentDefinition(String tag)
    {
      if (handler != null)
      {
        // A transaction header read from JSON carries the neutral name; the handler defines it
        // under its own tag (a fixed-width TXS is no segment of the message's schema).
        return handler.GetSegmentDefinition(IsTransactionHeader(tag) ? handler.GetTransactionHeaderTag() : tag);
      }
      return null;
    }

    public override String ReadSegmentName(Segment3 segment)
    {
      if (handler != null)
      {
        return handler.ReadSegmentName(segment);
      }
      return base.ReadSegmentName(segment);
    }

    /// <summary>
    /// Asks the inner handler when there is one, otherwise the base.
    /// </summary>
    public override bool IsAtEnd()
    {
      if (handler == null)
      {
        return base.IsAtEnd();
      }
      return handler.IsAtEnd();
    }

    public override EnvelopeBase GetActiveHandler()
    {
      return handler;
    }

    public override void ReadMessageHeader(Segment3 segment)
    {
      if (handler != null)
      {
        handler.ReadMessageHeader(segment);
      }
    }

    /// <summary>
    /// The input source is ignored, because text is JSON read through the state machine; no message
    /// array is passed, so any reported message is dropped.
    /// </summary>
    public override Segment3 ParseSegment(EdiInputSource source, string text)
    {
      return ReadDocumentElement(text, null);
    }

    /// <summary>
    /// The JSON form has no service string advice, so an empty string is returned.
    /// </summary>
    public override String BuildServiceAdvice()
    {
      return "";
    }

    /// <summary>
    /// The inner handler fills the segment with its header layout first. The neutral interchange
    /// tag is set last so it replaces any tag the inner call left, and WriteSegment then recognises
    /// the segment as an interchange header.
    /// </summary>
    public override void WriteUnbDefinition(Segment3 segment)
    {
      if (handler != null)
      {
        handler.WriteUnbDefinition(segment);
      }
      segment.SetCachedValue(base.GetInterchangeHeaderTag());
    }

    /// <summary>
    /// Same order as WriteUnbDefinition, ending with the neutral group header tag.
    /// </summary>
    public override void WriteUngDefinition(Segment3 segment)
    {
      if (handler != null)
      {
        handler.WriteUngDefinition(segment);
      }
      segment.SetCachedValue(GetGroupHeaderTag());
    }

    /// <summary>
    /// For EDIFACT the inner call may set "UNH"; the neutral transaction header tag set afterwards
    /// replaces it.
    /// </summary>
    public override void WriteElementsFor(TransactionSet2 transactionSet, String messageType, Segment3 segment)
    {
      if (handler != null)
      {
        handler.WriteElementsFor(transactionSet, messageType, segment);
      }
      segment.SetCachedValue(base.GetTransactionHeaderTag());
    }

    /// <summary>
    /// Nothing is checked for the JSON form.
    /// </summary>
    public override void ValidateControlNumber(Segment3 segment)
    {
    }

    /// <summary>
    /// Each count writer lets the inner handler store its counts in the trailer, then gives the
    /// trailer the neutral end tag for its level.
    /// </summary>
    public override void WriteRepetitionCount(Segment3 header, Segment3 trailer, int count)
    {
      if (handler != null)
      {
        handler.WriteRepetitionCount(header, trailer, count);
      }
      trailer.SetCachedValue(this.GetInterchangeTrailerTag());
    }

    public override void WriteSegmentCount(Segment3 header, Segment3 trailer, int count)
    {
      if (handler != null)
      {
        handler.WriteSegmentCount(header, trailer, count);
      }
      trailer.SetCachedValue(base.GetGroupTrailerTag());
    }

    public override void WriteCompositeCount(TransactionSet2 transactionSet, Segment3 header, Segment3 trailer, int count)
    {
      if (handler != null)
      {
        handler.WriteCompositeCount(transactionSet, header, trailer, count);
      }
      trailer.SetCachedValue(base.GetTransactionTrailerTag());
    }

    /// <summary>
    /// Returns every flag to its start value and replaces the JsonDocument, so reading in progress
    /// is abandoned. currentState goes back to the root once the root exists.
    /// </summary>
    public override void ResetState()
    {
      base.ResetState();
      this.headerWritten = false;
      this.validating = true;
      this.pending = true;
      this.ending = false;
      this.groupsPending = true;
      this.transactionSetsPending = true;
      this.segmentsPending = true;
      this.includeDescriptions = true;
      // Strict mode is switched on and input caching off for every new reader.
      this.document = new JsonDocument(this, new object());
      this.document.SetStrictMode(true);
      this.document.SetCacheInput(false);
      if (rootState != null)
      {
        currentState = rootState;
      }
    }

    /// <summary>
    /// Kinds 0, 1, 3, 4, 5 and 7 select an inner handler; any other kind leaves none. Only the X12
    /// and EDIFACT handlers receive the current validation mode. The X12 handler also takes
    /// validating and pending as they are at this call.
    /// </summary>
    public void CreateHandler(int kind)
    {
      if (kind == 0)
      {
        this.handler = new X12EnvelopeHandler(this.validating);
        this.handler.SetValidationMode(GetValidationMode());
        X12EnvelopeHandler x12Handler = (X12EnvelopeHandler) handler;
        x12Handler.SetValidateElementLengths(false);
        x12Handler.SetKeepSpaceDelimiter(this.pending);
      }
      else if (kind == 7)
      {
        this.handler = new X12SchemaHandler();
      }
      else if (kind == 1)
      {
        this.handler = new EdifactSyntaxHandler();
        this.handler.SetValidationMode(GetValidationMode());
      }
      else if (kind == 3)
      {
        this.handler = new BatchFormat();
      }
      else if (kind == 4)
      {
        this.handler = new InterchangeFormat();
      }
      else if (kind == 5)
      {
        this.handler = new Hl7MessageParser();
      }
      else
      {
        this.handler = null;
      }
    }

    /// <summary>
    /// Feeds one piece of JSON and returns the segment the state machine finished during it, or
    /// null. messages[0], when given, receives the message reported while parsing, or null.
    /// </summary>
    public Segment3 ReadDocumentElement(String text, String[] messages)
    {
      Segment3 result = null;
      this.lastMessage = null;
      document.FeedText(text);
      if ((messages != null) && (messages.Length != 0))
      {
        messages[0] = this.lastMessage;
      }
      // The segment is taken from the current state and cleared, so each finished segment is
      // returned once.
      if (currentState.OutputSegment != null)
      {
        result = currentState.OutputSegment;
        currentState.OutputSegment = null;
      }
      return result;
    }

    /// <summary>
    /// Emits the JSON for one segment and appends it to output. Envelope headers open an object,
    /// plus the array holding it when the parent has none yet, and fill a meta object; neutral
    /// trailers only close what is open. For an interchange holding one group, one transaction and
    /// one segment, the fragments are: interchange object with meta, functionalgroups array, group
    /// object with meta, transactionsets array, transaction object with meta, segments array,
    /// segment object.
    /// </summary>
    public void WriteSegment(Segment3 segment, bool includeEmpty, bool useCodeLists, StringBuilder output, JsonWriter writer)
    {
      String tag = segment.GetCachedValue();
      LoopDefinition definition = segment.GetSchema();
      // End markers write no fields. Each one closes the open array, unless an inner trailer
      // already did, and then the envelope object, and resets the pending flags so the next
      // envelope opens new arrays.
      if ((IsInterchangeTrailer(tag)) || (IsGroupTrailer(tag)))
      {
        if (IsGroupTrailer(tag))
        {
          if (!trailerOpen)
          {
            writer.WriteEndArray();
          }
          writer.WriteEndObject();
          segmentsPending = true;
        }
        if (IsInterchangeTrailer(tag))
        {
          if (!trailerOpen)
          {
            writer.WriteEndArray();
          }
          writer.WriteEndObject();
          this.groupsPending = true;
          this.transactionSetsPending = true;
          segmentsPending = true;
        }
        output.Append(writer.TakeOutputText(true));
        return;
      }
      if (IsTransactionTrailer(tag))
      {
        segmentsPending = true;
        if (!trailerOpen)
        {
          writer.WriteEndArray();
        }
        writer.WriteEndObject();
        output.Append(writer.TakeOutputText(true));
        return;
      }
      // Each interchange restarts the writer, so one JSON document is built per interchange. The
      // delimiters are written inside its meta object.
      if (IsInterchangeHeader(tag))
      {
        trailerOpen = false;
        writer.ResetState();
        writer.WriteStartObject();

        writer.WritePropertyName(this.MetaTag);
        writer.WriteStartObject();
        writer.WritePropertyWithValue(this.TypeTag, tag, 2);

        this.WriteDelimiters(writer);
      }
      else if (IsGroupHeader(tag))
      {
        // A segments array still open at this level is closed before the group object starts.
        if (!this.segmentsPending)
        {
          writer.WriteEndArray();
        }
        // Each group opens its own transactionsets array.
        this.transactionSetsPending = true;
        if (this.groupsPending)
        {
          writer.WritePropertyName(this.FunctionalGroupsTag);
          writer.WriteStartArray();
        }
        this.groupsPending = false;
        writer.WriteStartObject();

        writer.WritePropertyName(this.MetaTag);
        writer.WriteStartObject();
        writer.WritePropertyWithValue(this.TypeTag, tag, 2);
      }
      else if (IsTransactionHeader(tag))
      {
        // Each transaction set opens its own segments array.
        this.segmentsPending = true;
        if (this.transactionSetsPending)
        {
          writer.WritePropertyName(this.TransactionSetsTag);
          writer.WriteStartArray();
        }
        this.transactionSetsPending = false;
        writer.WriteStartObject();

        writer.WritePropertyName(this.MetaTag);
        writer.WriteStartObject();
        writer.WritePropertyWithValue(this.TypeTag, tag, 2);
      }
      else
      {
        // Ordinary segments go into the segments array. A trailer tag of the inner format instead
        // closes that array and becomes a property named by its tag, and trailerOpen records that
        // the array is already closed.
        if (!IsSubTrailer(tag))
        {
          if (segmentsPending)
          {
            writer.WritePropertyName(this.SegmentsTag);
            writer.WriteStartArray();
          }
          this.segmentsPending = false;
          writer.WriteStartObject();

          writer.WritePropertyWithValue(this.TypeTag, "Segment", 2);
          writer.WritePropertyWithValue(this.NameTag, tag, 2);
        }
        else
        {
          trailerOpen = true;
          writer.WriteEndArray();

          writer.WritePropertyName(tag);
          writer.WriteStartObject();

          writer.WritePropertyWithValue(this.TypeTag, "Segment", 2);
        }
        if ((definition != null) && (this.includeDescriptions))
        {
          WriteDescription(definition.GetQualifier(), output, writer);
        }
      }
      // Shared across this segment's fields so that WriteComposite and WriteSimpleElement can
      // compare each name with the previous field's name.
      String[] lastName = new String[1];
      // With includeEmpty false the trimmed field, repetition, component and sub-component counts
      // are used. A field with no repetitions is still written once, with repetition -1, meaning
      // that no repetition is selected.
      for (int index = 0; index < (includeEmpty ? segment.GetFieldCount() : segment.CountTrimmedFields()); index++)
      {
        CompositeElement element = segment.GetField(index);
        int repeats = includeEmpty ? element.GetRepeatCount() : element.CountTrimmedRepetitions();
        if (element.IsComposite())
        {
          if (repeats > 0)
          {
            for (int repetition = 0; repetition < repeats; repetition++)
            {
              WriteComposite(output, element, repetition, lastName, includeEmpty, useCodeLists, writer);
            }
          }
          else
          {
            WriteComposite(output, element, -1, lastName, includeEmpty, useCodeLists, writer);
          }
        }
        else if (repeats > 0)
        {
          for (int repetition = 0; repetition < repeats; repetition++)
          {
            WriteSimpleElement(output, element, repetition, lastName, useCodeLists, writer);
          }
        }
        else
        {
          WriteSimpleElement(output, element, -1, lastName, useCodeLists, writer);
        }
      }
      // Closes the meta object for envelope headers or the segment object otherwise, then moves
      // the JSON written so far into output.
      writer.WriteEndObject();
      output.Append(writer.TakeOutputText(true));
    }

    private void InitializeTags()
    {
      // Neutral envelope names; the state machine puts the same "/..." strings on the end markers
      // it builds.
      this.EnvelopeTags = new String[] { "Interchange", "FunctionalGroup", "TransactionSet", "/TransactionSet", "/FunctionalGroup", "/Interchange" };
    }

    private bool IsSubTrailer(String tag)
    {
      // Asks the inner handler rather than the neutral names, so it matches trailer tags in the
      // inner format's own form.
      return (handler != null) && ((handler.IsInterchangeTrailer(tag)) || (handler.IsGroupTrailer(tag)) || (handler.IsTransactionTrailer(tag)));
    }

    /// <summary>
    /// Null or empty descriptions are skipped, so no empty desc property appears.
    /// </summary>
    private void WriteDescription(String description, StringBuilder output, JsonWriter writer)
    {
      if ((description == null) || (description.Length <= 0))
      {
        return;
      }
      writer.WritePropertyWithValue(this.DescTag, description, 2);
    }

    /// <summary>
    /// Writes a composite as an object keyed by its sanitized name, with one object per component
    /// and one more level for sub-components. A component with no usable name is keyed by the
    /// composite's name and its 1-based position, so index 2 of "C002" becomes "C002.3".
    /// </summary>
    private void WriteComposite(StringBuilder output, CompositeElement element, int repetition, String[] lastName, bool includeEmpty, bool useCodeLists, JsonWriter writer)
    {
      FieldDefinitionBase definition = element.GetDefinition();
      StringBuilder value = null;
      StringBuilder subValue = null;

      element.SetUseDefaults(ending);

      String name = Hl7Utilities.SanitizeIdentifier(element.GetName());
      writer.WritePropertyName(name);
      writer.WriteStartObject();

      writer.WritePropertyWithValue(this.TypeTag, "Composite", 2);

      // When the previous field had the same name and this is the first or only repetition, repeat
      // false marks a separate field rather than another repetition. For two successive fields
      // both named "DTM", the second gets repeat false, while repetitions 1 and up of one field
      // never do.
      if (!Hl7Utilities.EqualsNullSafe(lastName[0], name))
      {
        lastName[0] = name;
      }
      else if ((repetition == -1) || (repetition == 0))
      {
        writer.WritePropertyWithValue("repeat", "false", 2);
      }
      if ((definition != null) && (this.includeDescriptions))
      {
        WriteDescription(definition.GetNote(), output, writer);
      }
      // The repetition must be selected before the component reads below, which then see that
      // repetition's data.
      if (repetition != -1)
      {
        element.SelectRepetition(repetition);
      }
      // Component count depends on includeEmpty in the same way as the field count in
      // WriteSegment.
      int count = includeEmpty ? element.GetComponentCount() : element.CountTrailingEmptyComponents();
      for (int index = 0; index < count; index++)
      {
        Component2 component = element.GetComponent(index);

        component.SetUseDefaults(ending);
        String componentName = Hl7Utilities.SanitizeIdentifier(component.GetEffectiveValue());
        if (componentName.Length <= 0)
        {
          componentName = name + "." + (index + 1).ToString();
        }
        FieldDefinitionBase componentDefinition = component.GetDefinition();
        bool isComposite = (componentDefinition != null) && (componentDefinition.IsComposite());

        writer.WritePropertyName(componentName);
        writer.WriteStartObject();

        if ((componentDefinition != null) && (this.includeDescriptions))
        {
          WriteDescription(componentDefinition.GetNote(), output, writer);
        }
        if (isComposite)
        {
          writer.WritePropertyWithValue(this.TypeTag, "Composite", 2);
          value = null;

          int subCount = includeEmpty ? component.GetSubComponentCount() : component.CountTrimmedSubComponents();
          for (int subIndex = 0; subIndex < subCount; subIndex++)
          {
            Component2 subComponent = component.GetSubComponent(subIndex);
            subComponent.SetUseDefaults(this.ending);
            String subName = Hl7Utilities.SanitizeIdentifier(subComponent.GetEffectiveValue());
            if (subName.Length <= 0)
            {
              subName = componentName + "." + (subIndex + 1).ToString();
            }
            SimpleElement subDefinition = (SimpleElement)subComponent.GetDefinition();

            writer.WritePropertyName(subName);
            writer.WriteStartObject();
            if ((subDefinition != null) && (this.includeDescriptions))
            {
              WriteDescription(subDefinition.GetNote(), output, writer);
            }
            subValue = new StringBuilder();
            subValue.Append(subComponent.GetValue());
            if ((subDefinition != null) && ((this.includeDescriptions) || (useCodeLists)) && (!Hl7Utilities.IsNullOrEmpty(subDefinition.GetAttribute(subComponent.GetValue()))))
            {
              writer.WritePropertyWithValue(this.ValueTag, subValue.ToString(), 2);
              subValue = null;
            }
            if (subValue != null)
            {
              writer.WritePropertyWithValue(this.ValueTag, subValue.ToString(), 2);
            }
            writer.WriteEndObject();
          }
        }
        else
        {
          value = new StringBuilder();
          value.Append(component.GetValue());
          if ((componentDefinition != null) && ((this.includeDescriptions) || (useCodeLists)) && (!Hl7Utilities.IsNullOrEmpty(((SimpleElement)componentDefinition).GetAttribute(component.GetValue()))))
          {
            writer.WritePropertyWithValue(this.ValueTag, value.ToString(), 2);
            value = null;
          }
        }
        if (value != null)
        {
          writer.WritePropertyWithValue(this.ValueTag, value.ToString(), 2);
        }
        writer.WriteEndObject();
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Same layout as WriteComposite for an element with a single value: the repetition is selected
    /// first, then the name, the repeat marker, the description and the value are written.
    /// </summary>
    private void WriteSimpleElement(StringBuilder output, CompositeElement element, int repetition, String[] lastName, bool useCodeLists, JsonWriter writer)
    {
      if (repetition != -1)
      {
        element.SelectRepetition(repetition);
      }
      SimpleElement definition = (SimpleElement)element.GetDefinition();

      element.SetUseDefaults(ending);

      String name = Hl7Utilities.SanitizeIdentifier(element.GetName());
      writer.WritePropertyName(name);
      writer.WriteStartObject();
      if (!name.Equals(lastName[0]))
      {
        lastName[0] = name;
      }
      else if ((repetition == -1) || (repetition == 0))
      {
        writer.WritePropertyWithValue("repeat", "false", 2);
      }
      if ((definition != null) && (this.includeDescriptions))
      {
        WriteDescription(definition.GetNote(), output, writer);
      }
      StringBuilder value = new StringBuilder();
      value.Append(element.GetValue());
      // An empty value is written as null (kind 5) when the definition is optional and its Reset()
      // result is positive, and as an empty string otherwise; the method then returns early.
      if (value.Length <= 0)
      {
        if ((definition != null) && (definition.IsOptional()) && (definition.Reset() > 0))
        {
          writer.WritePropertyWithValue(this.ValueTag, null, 5);
        }
        else
        {
          writer.WritePropertyWithValue(this.ValueTag, "", 2);
        }
        writer.WriteEndObject();
        return;
      }
      if ((definition != null) && ((this.includeDescriptions) || (useCodeLists)) && (!definition.IsComposite()) && (!Hl7Utilities.IsNullOrEmpty(definition.GetAttribute(element.GetValue()))))
      {
        writer.WritePropertyWithValue(this.ValueTag, value.ToString(), 2);
        value = null;
      }
      if (value != null)
      {
        writer.WritePropertyWithValue(this.ValueTag, value.ToString(), 2);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes the delimiters in the same order as a UNA segment without its tag; when reading,
    /// EdiStateMachine puts "UNA" back in front. With ':' '+' '?' '*' and an apostrophe terminator
    /// the text is ":+.?*'". For inner protocols 0 and 7 the release character becomes a space. A
    /// missing repetition separator also becomes a space, so every position stays in place.
    /// </summary>
    private void WriteDelimiters(JsonWriter writer)
    {
      DelimiterSet delimiters = this.GetDelimiters();
      if ((delimiters != null) && (!delimiters.IsEmpty()))
      {
        char release = (handler != null) && ((handler.GetProtocolVersion() == 0) || (handler.GetProtocolVersion() == 7)) ? ' ' : delimiters.GetReleaseCharacter();
        char repetition = delimiters.GetRepetitionSeparator();
        if (repetition == 0)
        {
          repetition = ' ';
        }

        String text = "" + delimiters.GetSubElementSeparator() + delimiters.GetElementSeparator() + '.' + release + repetition;
        char terminator = delimiters.GetSegmentTerminator();
        // A null terminator is left off, which makes the text one character shorter.
        if (terminator != 0)
        {
          text = text + terminator;
        }
        writer.WritePropertyWithValue(this.DelimitersTag, text, 2);
      }
    }

    /// <summary>
    /// Moves one level down; the new state is picked from the property name and the current state's
    /// number.
    /// </summary>
    public void EnterState(String name)
    {
      currentState = currentState.Advance(name);
    }

    public void SetCurrentValue(String value)
    {
      // The literal "null" is stored as an empty string, so a JSON null and an empty value read
      // the same.
      if (value.Equals("null"))
      {
        currentState.TagValue = "";
      }
      else
      {
        currentState.TagValue = value;
      }
    }

    /// <summary>
    /// Completing a state may leave delimiters from a meta delimiters property on the parent. They
    /// are applied at once and then cleared so they are applied only once, and headerWritten
    /// records it.
    /// </summary>
    public void LeaveState(string name)
    {
      currentState = currentState.Complete();
      if (currentState.OutputAdvice != null)
      {
        ApplyServiceAdvice(currentState.OutputAdvice);
        headerWritten = true;
        currentState.OutputAdvice = null;
      }
    }

    public void WriteTokenCode(int code, string message)
    {
      // Only the message is kept, and the next ReadDocumentElement passes it to its caller; the
      // code is not used.
      this.lastMessage = message;
    }

    public void OnTagStart(string name)
    {
    }

    public void OnDocumentStart()
    {
    }

    public void ResetDocument()
    {
      // Starts over with a new reader and the root state.
      ResetState();
    }
  }
}
