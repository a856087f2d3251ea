using System;
namespace Ixvazo
{
	/// <summary>
	/// Handles the envelope of HL7 messages with their file, batch and message header segments and trailers.
	/// </summary>
	internal sealed class Hl7MessageParser:EnvelopeBase
	{

		/// <summary>
		/// Header and trailer read the same index, 10, which is the eleventh field.
		/// </summary>
		private const int HeaderSequenceIndex = 10;

		private const int TrailerSequenceIndex = 10;

		/// <summary>
		/// Index 9 holds the message control ID in the MSH field layout defined below.
		/// </summary>
		private const int ControlIdIndex = 9;

		private const string TransactionTrailerTag = "TXE";

		private ElementParser headerParser = new ElementParser();

		private LoopDefinition fileHeader = new LoopDefinition();

		private LoopDefinition batchHeader = new LoopDefinition();

		private LoopDefinition messageHeader = new LoopDefinition();

		private LoopDefinition transactionTrailer = new LoopDefinition();

		private LoopDefinition batchTrailer = new LoopDefinition();

		private LoopDefinition fileTrailer = new LoopDefinition();

		private string firstTag = "";

		/// <summary>
		/// Constructor.
		/// </summary>
		public Hl7MessageParser()
		{
			InitializeSegmentTags();
			InitializeDefinitions();
		}
		
		/// <summary>
		/// Resets the state and removes the listener of the header parser.
		/// </summary>
		
		public void ResetState()
		{
			this.ResetToDefaults();
			headerParser.SetListener(null);
		}
		
		/// <summary>
		/// Returns the number of delimiters.
		/// </summary>
		public override int GetDelimiterCount()
		{
			// Five delimiters: element, sub-element, repetition, release and component; the
			// segment terminator is not counted.
			return 5;
		}
		
		/// <summary>
		/// Sets the default HL7 delimiters.
		/// </summary>
		
		public override void ConfigureDelimiters(DelimiterSet delimiters)
		{
			delimiters.SetSegmentTerminator('\r');
			delimiters.SetElementSeparator('|');
			delimiters.SetSubElementSeparator('^');
			delimiters.SetRepetitionSeparator('~');
			delimiters.SetReleaseCharacter('\\');
			delimiters.SetComponentSeparator('&');
		}
		
		/// <summary>
		/// Resets the parsing state.
		/// </summary>
		
		public override void ResetParsing()
		{
			base.ResetParsing();
			headerParser.Reset();
			firstTag = "";
		}
		
		/// <summary>
		/// Extracts the first sequence number of the interchange control information.
		/// </summary>
		/// <param name="segment">the header segment.</param>
		/// <returns>the first sequence number as a string.</returns>
		 public override string GetHeaderPrefix(Segment3 segment)
		{
			// Headers with fewer fields give an empty string rather than an index error.
			if (segment.GetFieldCount() > HeaderSequenceIndex)
			{
				return segment.GetFieldValue(HeaderSequenceIndex);
			}
			return "";
		}
		
		/// <summary>
		/// Extracts the second sequence number of the interchange control information.
		/// </summary>
		/// <param name="segment">the header segment.</param>
		/// <returns>the second sequence number as a string.</returns>
		
		public override string GetTrailerPrefix(Segment3 segment)
		{
			if (segment.GetFieldCount() > TrailerSequenceIndex)
			{
				return segment.GetFieldValue(TrailerSequenceIndex);
			}
			return "";
		}
		
		/// <summary>
		/// Extracts the unique message identifier of the interchange control information.
		/// </summary>
		/// <param name="segment">the header segment.</param>
		/// <returns>the message identifier as a string.</returns>
		
		public override string GetSubcomponentValue(Segment3 segment)
		{
			// No count check here, unlike the prefix readers, so the header must have at least ten
			// fields.
			return segment.GetFieldValue(ControlIdIndex);
		}

		/// <summary>
		/// Extracts the group number of the interchange control information.
		/// </summary>
		/// <param name="segment">the header segment.</param>
		/// <returns>always an empty string.</returns>
		public override string GetEmptyValue(Segment3 segment)
		{
			return "";
		}
		
		/// <summary>
		/// Trailers carry no control number.
		/// </summary>
		public override string GetSuffix(Segment3 segment)
		{
			return "";
		}

		/// <summary>
		/// Extracts the message type, joining its first two components with an underscore.
		/// </summary>
		/// <param name="segment">the header segment.</param>
		/// <returns>the message type as a string.</returns>
		 public override string GetCompositeFieldValue(Segment3 segment)
		{
			// Field 8 is the message type; "ADT" with event "A01" gives "ADT_A01", and a single
			// component is returned alone.
			var field = segment.GetField(8);
			var value = "";
			if (field.GetComponentCount() > 0)
			{
				value = field.GetComponentValue(0);
				if (field.GetComponentCount() > 1)
				{
					value = value + "_" + field.GetComponentValue(1);
				}
			}
			return value;
		}
		
		/// <summary>
		/// Passes on the version ID of an MSH segment.
		/// </summary>
		public override void ProcessMshSegment(Segment3 segment)
		{
			if ("MSH".Equals(segment.GetCachedValue()))
			{
				// Twelve fields are needed because index 11 holds the version ID.
				if (segment.GetFieldCount() < 12)
				{
					throw new PgpException(1102, "Invalid segment: Missing elements in MSH or MSH too short.");
				}
				var field = segment.GetField(11);
				// A composite version takes its first component; otherwise the whole field value
				// is used.
				if (field.GetComponentCount() > 0)
				{
					SetMessageType(field.GetComponentValue(0));
					return;
				}
				SetMessageType(field.GetCurrentSeparator());
			}
		}
		/// <summary>
		/// Returns false, everything is part of the transmitted interchange.
		/// </summary>
		/// <returns>false.</returns>
		public override bool RequiresBatchHeader()
		{
			return false;
		}
		
		/// <summary>
		/// Return whether or not the first tag read is "FHS".
		/// </summary>
		/// <returns>indicator flag value.</returns>
		public override bool IsFileMessage()
		{
			return "FHS".Equals(firstTag);
		}
		
		/// <summary>
		/// Return false.
		/// </summary>
		/// <returns>false.</returns>
		public override bool HasSegmentTerminator()
		{
			return false;
		}
		
		/// <summary>
		/// Returns whether or not the segment has any fields.
		/// </summary>
		/// <param name="segment">the segment.</param>
		/// <returns>true if the segment has fields.</returns>
		public override bool HasElements(Segment3 segment)
		{
			return segment.GetFieldCount() > 0;
		}
		
		/// <summary>
		/// Return false.
		/// </summary>
		/// <returns>false.</returns>
		public override bool RequiresTrailer()
		{
			return false;
		}

		/// <summary>
		/// Sets the carriage return as segment terminator before the base configuration.
		/// </summary>
		/// <param name="delimiters">the delimiters to configure.</param>
		protected internal override void ConfigureSegmentDelimiters(DelimiterSet delimiters)
		{
			delimiters.SetSegmentTerminator('\r');
			base.ConfigureSegmentDelimiters(delimiters);
		}
		/// <summary>
		/// Parses a header segment and returns it with its fields.
		/// </summary>
		/// <param name="source">the input source.</param>
		/// <param name="text">the text of the header segment.</param>
		public override Segment3 ParseHeaderSegment(EdiInputSource source, string text)
		{
			if (!text.StartsWith("FHS", System.StringComparison.Ordinal) && !text.StartsWith("BHS", System.StringComparison.Ordinal) && !text.StartsWith("MSH", System.StringComparison.Ordinal))
			{
				throw new PgpException(1003, "Did not find MSH segment.");
			}
			// The shortest header must reach the encoding chars at index 7 and beyond, so under
			// ten chars is refused.
			if (text.Length < 10)
			{
				throw new PgpException(1102, "Invalid segment: Missing elements in MSH or MSH too short.");
			}
			var delimiters = new DelimiterSet();
			delimiters.CopyFrom(this.GetDelimiters());
			delimiters.SetSegmentTerminator('\r');
			// HL7 headers declare their own delimiters: the char after the three-letter tag is the
			// field separator, and the next four are the encoding chars.
			delimiters.SetElementSeparator(text[3]);
			delimiters.SetSubElementSeparator(text[4]);
			delimiters.SetRepetitionSeparator(text[5]);
			delimiters.SetReleaseCharacter(text[6]);
			delimiters.SetComponentSeparator(text[7]);
			var tag = StringHelper.Substring(text, 0, 3);
			// Only the first header of the input is kept; IsFileMessage relies on it.
			if (firstTag.Length <= 0)
			{
				firstTag = tag;
			}
			headerParser.ResetState();
			headerParser.SetDelimiters(delimiters);
			headerParser.SetLoopDefinition(this.GetSegmentDefinition(tag));
			// The field separator and encoding chars are replaced by two separators, so the parser
			// sees them as empty fields 0 and 1 rather than splitting on them.
			tag += delimiters.GetElementSeparator();
			tag += delimiters.GetElementSeparator();
			// The rest of the text from index 8, the first field after the encoding chars,
			// follows.
			tag += StringHelper.Substring(text, 8);
			headerParser.ProcessText(source, tag);
			// Flush ends the last pending value so the final field is in the segment.
			headerParser.Flush();
			this.ConfigureSegmentDelimiters(delimiters);
			var segment = headerParser.GetLastSegment();
			// Fields 0 and 1 are then filled with the real separator and encoding chars that the
			// parse left empty.
			segment.GetField(0).SetCurrentSeparator(delimiters.GetElementSeparator() + "");
			var encodingField = segment.GetField(1);
			// The encoding chars come back in header order: "^~\&" for the default set.
			var encoding = "" + delimiters.GetSubElementSeparator() + delimiters.GetRepetitionSeparator() + delimiters.GetReleaseCharacter() + delimiters.GetComponentSeparator();
			encodingField.SetCurrentSeparator(encoding);
			return segment;
		}
		
		/// <summary>
		/// Returns the built-in definition of the segment with the given tag, or null.
		/// </summary>
		public override LoopDefinition GetSegmentDefinition(string tag)
		{
			if ("FHS".Equals(tag))
			{
				return fileHeader;
			}
			if ("BHS".Equals(tag))
			{
				return batchHeader;
			}
			if ("MSH".Equals(tag))
			{
				return messageHeader;
			}
			if (TransactionTrailerTag.Equals(tag))
			{
				return transactionTrailer;
			}
			if ("BTS".Equals(tag))
			{
				return batchTrailer;
			}
			if ("FTS".Equals(tag))
			{
				return fileTrailer;
			}
			return null;
		}
		
		/// <summary>
		/// Return "".
		/// </summary>
		/// <returns>an empty string.</returns>
		public override string GetBatchTag()
		{
			return "";
		}
		
		/// <summary>
		/// Applies the file header definition to the segment.
		/// </summary>
		public override void ApplyFileHeader(Segment3 segment)
		{
			segment.Initialize(fileHeader);
		}
		
		/// <summary>
		/// Applies the batch header definition to the segment.
		/// </summary>
		public override void ApplyBatchHeader(Segment3 segment)
		{
			segment.Initialize(batchHeader);
		}
		
		/// <summary>
		/// Applies the message header definition to the segment and links it to the transaction set.
		/// </summary>
		public override void ApplyMshDefinition(TransactionSet2 transactionSet, string version, Segment3 segment)
		{
			segment.Initialize(messageHeader);
			// The shared MSH definition is re-parented to each transaction set, so it belongs to
			// the latest set applied.
			messageHeader.SetParent(transactionSet);
		}
		
		/// <summary>
		/// Applies the transaction trailer definition to the segment.
		/// </summary>
		public override void ApplyTxeDefinition(TransactionSet2 transactionSet, Segment3 header, Segment3 segment, int count)
		{
			segment.Initialize(transactionTrailer);
		}
		
		/// <summary>
		/// Applies the batch trailer definition to the segment.
		/// </summary>
		public override void ApplyBtsDefinition(Segment3 header, Segment3 segment, int count)
		{
			segment.ApplySchema(batchTrailer);
		}
		
		/// <summary>
		/// Applies the file trailer definition to the segment.
		/// </summary>
		public override void ApplyFtsDefinition(Segment3 header, Segment3 segment, int count)
		{
			segment.ApplySchema(fileTrailer);
		}
		
		/// <summary>
		/// Does nothing at the end of a message.
		/// </summary>
		public override void OnMessageEnd(Segment3 segment)
		{
		}
		
		/// <summary>
		/// Adds a simple data element to the inbuilt segment definition.
		/// </summary>
		private void AddSimpleField(LoopDefinition definition, string name, int type, int minLength, int maxLength, bool optional, string label)
		{
			definition.CreateField(name, type, minLength, maxLength, optional, label);
			if (GetValidationMode())
			{
				// The new field is the last one added, at GetKind() minus one; code tables are
				// loaded only when P() holds.
				CodeTableLoader.Populate(0, (SimpleElement) definition.GetSegment(definition.GetKind() - 1), label);
			}
		}

		/// <summary>
		/// Adds a component to the inbuilt composite.
		/// </summary>
		private void AddComponent(SchemaGroup group, int type, int minLength, int maxLength, bool optional, string label)
		{
			group.AddNamedElement(type, minLength, maxLength, optional, label);
			if (GetValidationMode())
			{
				CodeTableLoader.Populate(1, (SimpleElement) group.GetChild(group.GetChildCount() - 1), label);
			}
		}

		/// <summary>
		/// Adds a composite data element to the inbuilt segment definition.
		/// </summary>
		private void AddCompositeField(LoopDefinition definition, string name, bool optional, string label, string type)
		{
			definition.CreateComposite(type, optional, label);
			// The composite just created is the last one, so its group is fetched at GetKind()
			// minus one.
			SchemaGroup group = definition.GetCompositeDefinition(definition.GetKind() - 1);
			if (Hl7Utilities.EqualsNullSafe(type, "HD"))
			{
				this.AddComponent(group, 3, 1, 20, false, "Namespace ID");
				this.AddComponent(group, 3, 1, 199, true, "Universal ID");
				this.AddComponent(group, 3, 1, 6, true, "Universal ID Type");
			}
			else if (Hl7Utilities.EqualsNullSafe(type, "TS"))
			{
				this.AddComponent(group, 6, 1, 24, false, "Time");
				this.AddComponent(group, 1, 1, 1, true, "Degree Of Precision");
			}
			else if (Hl7Utilities.EqualsNullSafe(type, "MSG"))
			{
				this.AddComponent(group, 1, 1, 3, false, "Message Code");
				this.AddComponent(group, 1, 0, 3, false, "Trigger Event");
				this.AddComponent(group, 1, 1, 7, true, "Message Structure");
			}
			else if (Hl7Utilities.EqualsNullSafe(type, "PT"))
			{
				this.AddComponent(group, 1, 1, 3, false, "Processing Id");
				this.AddComponent(group, 1, 1, 3, true, "Processing Mode");
			}
			else if (Hl7Utilities.EqualsNullSafe(type, "VID"))
			{
				this.AddComponent(group, 1, 1, 8, false, "Version ID");
			}
			else if (Hl7Utilities.EqualsNullSafe(type, "CDE"))
			{
				this.AddComponent(group, 1, 1, 20, false, "Identifier");
				this.AddComponent(group, 1, 1, 199, true, "Text");
				this.AddComponent(group, 1, 1, 20, true, "Name Of Coding System");
				this.AddComponent(group, 1, 1, 20, true, "Alternate Identifier");
				this.AddComponent(group, 1, 1, 199, true, "Alternate Text");
				this.AddComponent(group, 1, 1, 20, true, "Name Of Alternate Coding System\n");
			}
			// The group name is set after its components, so unknown types keep an empty group
			// with the given name.
			group.SetValue(name);
		}
		
		/// <summary>
		/// Initializes the tags of the inbuilt segments.
		/// </summary>
		private void InitializeSegmentTags()
		{
			// These tags are the segments this envelope recognises itself.
			envelopeTags = new string[] {"FHS", "BHS", "MSH", "TXE", "BTS", "FTS"};
		}
		
		/// <summary>
		/// Prepare the inbuilt segments.
		/// </summary>
		private void InitializeDefinitions()
		{
			// Each definition is reset first so fields are never added twice to a definition.
			fileHeader.Reset();
			batchHeader.Reset();
			messageHeader.Reset();
			transactionTrailer.Reset();
			batchTrailer.Reset();
			fileTrailer.Reset();
			DefineSegment("FHS", fileHeader);
			DefineSegment("BHS", batchHeader);
			DefineSegment("MSH", messageHeader);
			DefineSegment("TXE", transactionTrailer);
			DefineSegment("BTS", batchTrailer);
			DefineSegment("FTS", fileTrailer);
		}
		
		/// <summary>
		/// Prepare the segment types.
		/// </summary>
		private void DefineSegment(string tag, LoopDefinition definition)
		{
			definition.SetLabel(tag);
			definition.SetTag(tag);
			if (Hl7Utilities.EqualsNullSafe(tag, "FHS"))
			{
				AddSimpleField(definition, "FHS.1", 3, 1, 1, false, "File Field Separator");
				AddSimpleField(definition, "FHS.2", 1, 4, 4, false, "File Encoding Characters");
				AddCompositeField(definition, "FHS.3", true, "File Sending Application", "HD");
				AddCompositeField(definition, "FHS.4", true, "File Sending Facility", "HD");
				AddCompositeField(definition, "FHS.5", true, "File Receiving Application", "HD");
				AddCompositeField(definition, "FHS.6", true, "File Receiving Facility", "HD");
				AddSimpleField(definition, "FHS.7", 6, 1, 24, true, "File Creation Date/Time");
				AddSimpleField(definition, "FHS.8", 1, 0, 40, true, "File Security");
				AddSimpleField(definition, "FHS.9", 1, 0, 20, true, "File Name/ID");
				AddSimpleField(definition, "FHS.10", 1, 0, 80, true, "File Header Comment");
				AddSimpleField(definition, "FHS.11", 1, 0, 20, true, "File Control ID");
				AddSimpleField(definition, "FHS.12", 1, 0, 20, true, "Reference File Control ID");
				AddCompositeField(definition, "FHS.13", true, "File Sending Network Address", "HD");
				AddCompositeField(definition, "FHS.14", true, "File Receiving Network Address", "HD");
				return;
			}
			if (Hl7Utilities.EqualsNullSafe(tag, "BHS"))
			{
				AddSimpleField(definition, "BHS.1", 3, 1, 1, false, "Batch Field Separator");
				AddSimpleField(definition, "BHS.2", 1, 4, 4, false, "Batch Encoding Characters");
				AddCompositeField(definition, "BHS.3", true, "Batch Sending Application", "HD");
				AddCompositeField(definition, "BHS.4", true, "Batch Sending Facility", "HD");
				AddCompositeField(definition, "BHS.5", true, "Batch Receiving Application", "HD");
				AddCompositeField(definition, "BHS.6", true, "Batch Receiving Facility", "HD");
				AddSimpleField(definition, "BHS.7", 6, 1, 24, true, "Batch Creation Date/Time");
				AddSimpleField(definition, "BHS.8", 1, 0, 40, true, "Batch Security");
				AddSimpleField(definition, "BHS.9", 1, 0, 20, true, "Batch Name/ID");
				AddSimpleField(definition, "BHS.10", 1, 0, 80, true, "Batch Header Comment");
				AddSimpleField(definition, "BHS.11", 1, 0, 20, true, "Batch Control ID");
				AddSimpleField(definition, "BHS.12", 1, 0, 20, true, "Reference Batch Control ID");
				AddCompositeField(definition, "BHS.13", true, "Batch Sending Network Address", "HD");
				AddCompositeField(definition, "BHS.14", true, "Batch Receiving Network Address", "HD");
				return;
			}
			if (Hl7Utilities.EqualsNullSafe(tag, "MSH"))
			{
				AddSimpleField(definition, "MSH.1", 3, 1, 1, false, "Field Separator");
				AddSimpleField(definition, "MSH.2", 1, 4, 4, false, "Encoding Characters");
				AddCompositeField(definition, "MSH.3", true, "Sending Application", "HD");
				AddCompositeField(definition, "MSH.4", true, "Sending Facility", "HD");
				AddCompositeField(definition, "MSH.5", true, "Receiving Application", "HD");
				AddCompositeField(definition, "MSH.6", true, "Receiving Facility", "HD");
				AddCompositeField(definition, "MSH.7", true, "Date/Time Of Message", "TS");
				AddSimpleField(definition, "MSH.8", 3, 0, 40, true, "Security");
				AddCompositeField(definition, "MSH.9", false, "Message Type", "MSG");
				AddSimpleField(definition, "MSH.10", 3, 0, 20, false, "Message Control ID");
				AddCompositeField(definition, "MSH.11", false, "Processing ID", "PT");
				AddCompositeField(definition, "MSH.12", false, "Version ID", "VID");
				AddSimpleField(definition, "MSH.13", 4, 0, 15, true, "Sequence Number");
				AddSimpleField(definition, "MSH.14", 1, 0, 180, true, "Continuation Pointer");
				AddSimpleField(definition, "MSH.15", 1, 0, 2, true, "Accept Acknowledgment Type");
				AddSimpleField(definition, "MSH.16", 1, 0, 2, true, "Application Acknowledgment Type");
				AddSimpleField(definition, "MSH.17", 1, 0, 2, true, "Country Code");
				AddSimpleField(definition, "MSH.18", 1, 0, 6, true, "Character Set");
				AddCompositeField(definition, "MSH.19", true, "Principal Language Of Message", "CDE");
				return;
			}
			if (Hl7Utilities.EqualsNullSafe(tag, "TXE"))
			{
				// Trailer fields here have empty names, unlike the other segments.
				AddSimpleField(definition, "", 4, 1, 10, false, "Number of Included Segments");
				AddSimpleField(definition, "", 4, 1, 5, false, "Number of Included Functional Groups");
				return;
			}
			if (Hl7Utilities.EqualsNullSafe(tag, "BTS"))
			{
				AddSimpleField(definition, "BTS.1", 4, 1, 10, false, "Batch Message Count");
				AddSimpleField(definition, "BTS.2", 1, 1, 80, false, "Batch Comment");
				AddSimpleField(definition, "BTS.3", 4, 1, 100, false, "Batch Totals");
				return;
			}
			if (Hl7Utilities.EqualsNullSafe(tag, "FTS"))
			{
				AddSimpleField(definition, "FTS.1", 4, 1, 10, false, "File Batch Count");
				AddSimpleField(definition, "FTS.2", 1, 1, 80, false, "File Trailer Comment");
			}
		}
	}
}
