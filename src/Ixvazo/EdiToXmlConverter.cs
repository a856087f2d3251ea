/*
 * Converts between segment objects and an XML form of EDI interchanges, in both directions, and
 * hands format-specific work to an inner dialect handler. That handler is chosen by SelectFormat
 * or detected from the first child of the interchange header. WriteSegment renders one segment at
 * a time: envelope start segments open their element and a Meta block, and the envelope element
 * stays open until the matching end segment. ParseText feeds XML into a reused XmlStreamParser,
 * which calls RaiseStateChanged and RaiseProgress at element boundaries. A three-state machine
 * (envelope level, transaction body, inside a segment) turns each completed element into a header,
 * body or trailer segment and keeps counts so the dialect can fill trailer counts. Optional XML
 * header templates can supply interchange, group and transaction headers when the matching element
 * opens.
 */
using System;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Reports dialect id 2 for itself. Most segment-level queries go to the inner dialect when one
	/// is set and fall back to empty strings, null or base behaviour when it is not.
	/// </summary>
	internal sealed class EdiToXmlConverter : EnvelopeBase, ICommandReceiver
	{
		#region Constants / Constructors

		/// <summary>
		/// InitEnvelopeNames runs before Reset so the default envelope names exist. The default
		/// constructor keeps empty fields and turns on delimiter emission, which neither Reset nor
		/// ResetState changes.
		/// </summary>
		public EdiToXmlConverter()
		{
			InitEnvelopeNames();
			Reset(false);
			segmentCount = 0;
			transactionCount = 0;
			groupCount = 0;
			hasUna = false;
			includeEmpty = true;
			allowRepeats = true;
			xmlStyle = 0;
			writeEmpty = false;
			strictMode = false;
			emitDelimiters = true;
		}

		/// <summary>
		/// Same as the default constructor, except the flag decides whether empty fields are kept.
		/// Reset receives the flag too and restores it after ResetState has forced it back to true.
		/// </summary>
		public EdiToXmlConverter(bool includeEmptyFields)
		{
			InitEnvelopeNames();
			Reset(includeEmptyFields);
			segmentCount = 0;
			transactionCount = 0;
			groupCount = 0;
			hasUna = false;
			includeEmpty = includeEmptyFields;
			allowRepeats = true;
			xmlStyle = 0;
			writeEmpty = false;
			strictMode = false;
			emitDelimiters = true;
		}
		#endregion

		#region Functions

		/// <summary>
		/// Returns the converter to a fresh state. ResetState also empties all three header
		/// templates, drops the parser and zeroes every counter. The dialect and all open envelope
		/// segments are dropped, so a format chosen earlier must be selected again and templates
		/// must be set after this call. The includeEmpty assignment has to follow ResetState, which
		/// sets it to true. The delimiter-emission flag is kept.
		/// </summary>
		public void Reset(bool includeEmptyFields)
		{
			base.ResetAll();
			ResetState();
			this.dialect = null;
			this.interchangeSegment = null;
			this.groupSegment = null;
			this.transactionSegment = null;
			this.pendingTrailer = null;
			this.includeEmpty = includeEmptyFields;
			this.allowRepeats = true;
			this.xmlStyle = 0;
			this.writeEmpty = false;
			this.strictMode = false;
			this.result = null;
			this.errorText = null;
			this.parser = null;
			this.state = 0;
			this.skipDepth = 0;
		}

		public bool GetIncludeEmpty()
		{
			return includeEmpty;
		}

		public void SetIncludeEmpty(bool value)
		{
			includeEmpty = value;
		}

		public bool GetAllowRepeats()
		{
			return allowRepeats;
		}

		public void SetAllowRepeats(bool value)
		{
			allowRepeats = value;
		}

		/// <summary>
		/// Acts only on a real change and copies the mode to the current dialect. SelectFormat
		/// copies the current mode into newly created X12 and EDIFACT dialects (formats 0 and 1),
		/// so for those two the call order does not matter.
		/// </summary>
		public override void SetValidationMode(bool value)
		{
			if (value != base.GetValidationMode())
			{
				base.SetValidationMode(value);
				if (this.dialect != null)
				{
					this.dialect.SetValidationMode(value);
				}
			}
		}

		public int GetXmlStyle()
		{
			return xmlStyle;
		}

		/// <summary>
		/// Chooses how schema notes are written. Style 1 writes notes and code descriptions as XML
		/// comments and enables code-value output. Style 0 writes notes as desc attributes. Any
		/// other value writes neither.
		/// </summary>
		public void SetXmlStyle(int value)
		{
			xmlStyle = value;
		}

		public bool GetWriteEmpty()
		{
			return writeEmpty;
		}

		/// <summary>
		/// Passed to SetUseDefaults on every field, component and subcomponent just before it is
		/// written.
		/// </summary>
		public void SetWriteEmpty(bool value)
		{
			writeEmpty = value;
		}

		public bool GetStrictMode()
		{
			return strictMode;
		}

		/// <summary>
		/// Template parsing reads this value each time. The main parser reads it only once, when
		/// ParseXml creates it, so a change after the first ParseText reaches that parser only
		/// after a Reset.
		/// </summary>
		public void SetStrictMode(bool value)
		{
			strictMode = value;
		}

		public string GetInterchangeHeader()
		{
			return this.interchangeTemplate;
		}

		/// <summary>
		/// XML for an interchange header, applied when an Interchange element opens unless the
		/// dialect is non-optional. The format is detected from the template's first child. An
		/// empty string turns it off.
		/// </summary>
		public void SetInterchangeHeader(string value)
		{
			this.interchangeTemplate = value;
		}

		public string GetGroupHeader()
		{
			return this.groupTemplate;
		}

		/// <summary>
		/// XML for a group header, applied each time a FunctionalGroup element opens while
		/// non-empty.
		/// </summary>
		public void SetGroupHeader(string value)
		{
			this.groupTemplate = value;
		}

		public string GetTransactionHeader()
		{
			return this.transactionTemplate;
		}

		/// <summary>
		/// XML for a transaction header, applied when an element typed TransactionSet opens. It
		/// moves the reader into the transaction state at once.
		/// </summary>
		public void SetTransactionHeader(string value)
		{
			this.transactionTemplate = value;
		}

		/// <summary>
		/// True after an Interchange element was read whose Delimiters attribute had at least five
		/// characters.
		/// </summary>
		public bool GetHasUna()
		{
			return this.hasUna;
		}

		/// <summary>
		/// Forwarded only when the inner dialect reports id 1, the EDIFACT handler. Otherwise the
		/// value is ignored.
		/// </summary>
		public void SetFormatOption(int value)
		{
			if (this.dialect != null && this.dialect.GetDialectId() == 1)
			{
				((EdifactSyntaxHandler)this.dialect).SetVersion(value);
			}
		}

		/// <summary>
		/// Returns 1 when no EDIFACT dialect is selected.
		/// </summary>
		public int GetFormatOption()
		{
			if (this.dialect != null && this.dialect.GetDialectId() == 1)
			{
				return ((EdifactSyntaxHandler)this.dialect).GetVersion();
			}
			return 1;
		}

		public void SetFormatString(string value)
		{
			if (this.dialect != null && this.dialect.GetDialectId() == 1)
			{
				((EdifactSyntaxHandler)this.dialect).SetSyntaxIdentifier(value);
			}
		}

		/// <summary>
		/// Controls whether the Interchange element gets a Delimiters attribute. Without it,
		/// reading the XML back cannot restore the delimiters and hasUna stays false.
		/// </summary>
		public void SetEmitDelimiters(bool value)
		{
			this.emitDelimiters = value;
		}
		#endregion

		#region Overrides

		public override int GetDialectId()
		{
			return 2;
		}

		/// <summary>
		/// Sets all five delimiters of the given set to '\0'.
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
		/// These forwarding members return the inner dialect's answer when one is selected, and an
		/// empty string otherwise.
		/// </summary>
		public override string GetLeadingText(Segment3 segment)
		{
			if (this.dialect != null)
			{
				return this.dialect.GetLeadingText(segment);
			}
			return "";
		}

		public override string GetTrailingText(Segment3 segment)
		{
			if (this.dialect != null)
			{
				return this.dialect.GetTrailingText(segment);
			}
			return "";
		}

		public override string GetSegmentCode(Segment3 segment)
		{
			if (this.dialect != null)
			{
				return this.dialect.GetSegmentCode(segment);
			}
			return "";
		}

		public override string GetElementValue(Segment3 segment)
		{
			if (this.dialect != null)
			{
				return this.dialect.GetElementValue(segment);
			}
			return "";
		}

		public override string GetDescription()
		{
			if (this.dialect != null)
			{
				return this.dialect.GetDescription();
			}
			return base.GetDescription();
		}

		/// <summary>
		/// The dialect sees the setting first, then the base class.
		/// </summary>
		protected internal override void ApplySetting(string value)
		{
			if (this.dialect != null)
			{
				this.dialect.ApplySetting(value);
			}
			base.ApplySetting(value);
		}

		public override LoopDefinition GetSegmentDefinition(string name)
		{
			if (this.dialect != null)
			{
				return this.dialect.GetSegmentDefinition(name);
			}
			return null;
		}

		public override string GetSuffix(Segment3 segment)
		{
			if (this.dialect != null)
			{
				return this.dialect.GetSuffix(segment);
			}
			return base.GetSuffix(segment);
		}

		public override bool IsRepeatable()
		{
			if (this.dialect == null)
			{
				return base.IsRepeatable();
			}
			return this.dialect.IsRepeatable();
		}

		public override EnvelopeBase GetInnerDialect()
		{
			return this.dialect;
		}

		/// <summary>
		/// Without a dialect the segment is ignored.
		/// </summary>
		public override void ApplySegment(Segment3 segment)
		{
			if (this.dialect != null)
			{
				this.dialect.ApplySegment(segment);
			}
		}

		/// <summary>
		/// The input source is not used and no error array is passed, so an invalid type attribute
		/// yields null with no message.
		/// </summary>
		public override Segment3 ParseSegment(EdiInputSource source, string text)
		{
			return ParseText(text, (string[])null);
		}

		public override string GetPrefix()
		{
			return "";
		}

		/// <summary>
		/// After the dialect handles the segment, its name is replaced by this converter's
		/// interchange header tag, whatever the dialect set.
		/// </summary>
		public override void AssignInterchangeDefinition(Segment3 segment)
		{
			if (this.dialect != null)
			{
				this.dialect.AssignInterchangeDefinition(segment);
			}
			segment.SetCachedValue(this.GetInterchangeHeaderTag());
		}

		/// <summary>
		/// As for interchanges: the group segment ends up named with this converter's group header
		/// tag.
		/// </summary>
		public override void AssignGroupDefinition(Segment3 segment)
		{
			if (this.dialect != null)
			{
				this.dialect.AssignGroupDefinition(segment);
			}
			segment.SetCachedValue(this.GetGroupHeaderTag());
		}

		/// <summary>
		/// The transaction header ends up named with this converter's transaction header tag after
		/// the dialect has handled it.
		/// </summary>
		public override void WriteHeader(TransactionSet2 transactionSet, string text, Segment3 segment)
		{
			if (this.dialect != null)
			{
				this.dialect.WriteHeader(transactionSet, text, segment);
			}
			segment.SetCachedValue(this.GetTransactionHeaderTag());
		}

		public override void ValidateControlNumber(Segment3 segment)
		{
		}

		/// <summary>
		/// The trailer is renamed to this converter's tag after the dialect has handled it with the
		/// given count.
		/// </summary>
		public override void AssignInterchangeTrailer(Segment3 header, Segment3 trailer, int count)
		{
			if (this.dialect != null)
			{
				this.dialect.AssignInterchangeTrailer(header, trailer, count);
			}
			trailer.SetCachedValue(this.GetInterchangeTrailerTag());
		}

		public override void AssignGroupTrailer(Segment3 header, Segment3 trailer, int count)
		{
			if (this.dialect != null)
			{
				this.dialect.AssignGroupTrailer(header, trailer, count);
			}
			trailer.SetCachedValue(base.GetGroupTrailerTag());
		}

		public override void AssignTransactionTrailer(TransactionSet2 transactionSet, Segment3 header, Segment3 trailer, int count)
		{
			if (this.dialect != null)
			{
				this.dialect.AssignTransactionTrailer(transactionSet, header, trailer, count);
			}
			trailer.SetCachedValue(this.GetTransactionTrailerTag());
		}

		/// <summary>
		/// Clears the transaction wrapper, all three templates, every counter and all parse state.
		/// It forces includeEmpty to true, which Reset and the constructors then override.
		/// </summary>
		public override void ResetState()
		{
			base.ResetState();
			this.transactionWrapper = "";
			this.interchangeTemplate = "";
			this.transactionTemplate = "";
			this.groupTemplate = "";
			this.segmentCount = 0;
			this.transactionCount = 0;
			this.groupCount = 0;
			this.hasUna = false;
			this.includeEmpty = true;
			this.allowRepeats = true;
			this.xmlStyle = 0;
			this.writeEmpty = false;
			this.strictMode = false;
			this.result = null;
			this.errorText = null;
			this.parser = null;
			this.state = 0;
			this.skipDepth = 0;
		}

		/// <summary>
		/// Creates a new dialect for a format code: 0 X12EnvelopeHandler, 7 X12SchemaHandler, 1
		/// EdifactSyntaxHandler, 3 BatchFormat, 4 InterchangeFormat, 5 Hl7MessageParser. Any other
		/// code leaves no dialect. An earlier dialect and its settings are discarded.
		/// </summary>
		public void SelectFormat(int format)
		{
			if (format == 0)
			{
				// The X12 handler receives includeEmpty at construction and allowRepeats as its
				// keep-space setting. Both must be set before this call, because later changes do
				// not reach the handler.
				this.dialect = new X12EnvelopeHandler(this.includeEmpty);
				this.dialect.SetValidationMode(base.GetValidationMode());
				X12EnvelopeHandler handler = (X12EnvelopeHandler)this.dialect;
				handler.SetValidateElementLengths(false);
				handler.SetKeepSpaceDelimiter(this.allowRepeats);
			}
			else if (format == 7)
			{
				this.dialect = new X12SchemaHandler();
			}
			else if (format == 1)
			{
				this.dialect = new EdifactSyntaxHandler();
				this.dialect.SetValidationMode(base.GetValidationMode());
			}
			else if (format == 3)
			{
				this.dialect = new BatchFormat();
			}
			else if (format == 4)
			{
				this.dialect = new InterchangeFormat();
			}
			else if (format == 5)
			{
				this.dialect = new Hl7MessageParser();
			}
			else
			{
				this.dialect = null;
			}
		}

		/// <summary>
		/// Clears the previous outcome and parses the text. result keeps only the last segment
		/// completed while this text was processed. Null is returned when nothing completed or when
		/// an error was recorded. The error text is copied to errors[0] when the array has a slot.
		/// </summary>
		public Segment3 ParseText(string xml, string[] errors)
		{
			this.result = null;
			this.errorText = null;
			this.ParseXml(xml);
			if (this.errorText != null)
			{
				if (errors != null && errors.Length != 0)
				{
					errors[0] = this.errorText;
				}
				return null;
			}
			return this.result;
		}

		/// <summary>
		/// Writes one segment as XML. An envelope end segment produces one closing tag. An envelope
		/// start opens its element, a TX- wrapper for transactions, and a Meta element holding the
		/// header fields, but closes only Meta. Any other segment becomes a complete element typed
		/// Segment, with one child element per field repetition.
		/// </summary>
		public void WriteSegment(Segment3 segment, string newLine, bool allFields, bool codeValues, System.Text.StringBuilder output)
		{
			bool inMeta = false;
			string name = segment.GetCachedValue();
			string tagName = name;
			// End names in the default envelope list start with a slash, such as "/Interchange",
			// so '<' + name + '>' writes a closing tag.
			if (this.IsInterchangeEnd(name) || base.IsGroupEnd(name))
			{
				output.Append('<');
				output.Append(name);
				output.Append('>');
				return;
			}
			if (this.IsTransactionEnd(name))
			{
				// The TX- wrapper opened by the transaction start must be closed before the
				// transaction element itself.
				if (this.transactionWrapper.Length > 0)
				{
					output.Append("</");
					output.Append(this.transactionWrapper);
					output.Append('>');
					output.Append(newLine);
				}
				this.transactionWrapper = "";
				output.Append('<');
				output.Append(name);
				output.Append('>');
				return;
			}
			string[] lastName;
			int fieldCount;
			if (this.IsInterchangeStart(name))
			{
				output.Append('<');
				output.Append(name);
				this.AppendDelimitersAttribute(output);
				if (!Hl7Utilities.IsNullOrEmpty(base.GetXmlNamespace()))
				{
					output.Append(" xmlns=\"");
					output.Append(base.GetXmlNamespace());
					output.Append("\"");
				}
				output.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
				// A non-optional dialect gets no Meta block and no header fields. On reading,
				// BeginInterchange then builds the header with fromDialect set instead of reading
				// fields.
				if (this.dialect != null && !this.dialect.IsOptional())
				{
					return;
				}
				output.Append(newLine);
				output.Append('<');
				output.Append("Meta");
				output.Append('>');
				output.Append(newLine);
				inMeta = true;
			}
			else if (this.IsGroupStart(name))
			{
				output.Append('<');
				output.Append(name);
				output.Append('>');
				output.Append(newLine);
				output.Append('<');
				output.Append("Meta");
				output.Append('>');
				output.Append(newLine);
				inMeta = true;
			}
			else if (this.IsTransactionStart(name))
			{
				output.Append('<');
				output.Append(name);
				output.Append('>');
				output.Append(newLine);
				// FindSchemaName returns "TX-" plus the transaction set's label, or "TX-NoSchema".
				// The name is stored so the transaction end can close the wrapper.
				this.transactionWrapper = this.FindSchemaName(segment.GetSchema());
				if (this.transactionWrapper.Length > 0)
				{
					output.Append('<');
					output.Append(this.transactionWrapper);
					output.Append(" ");
					output.Append("type");
					output.Append("=\"");
					output.Append("TransactionSet");
					output.Append("\">");
					output.Append(newLine);
				}
				output.Append('<');
				output.Append("Meta");
				output.Append('>');
				output.Append(newLine);
				inMeta = true;
			}
			else
			{
				LoopDefinition definition = segment.GetSchema();
				if (definition != null && this.xmlStyle == 1)
				{
					this.AppendComment(definition.GetQualifier(), newLine, output);
				}
				// Names that are not valid XML names are rewritten. The original name is kept as
				// the pending value and written as a SegmentName attribute, which SegmentFromNode
				// uses to restore the real name on reading.
				tagName = Hl7Utilities.ReplaceInvalidChars(name, 'S');
				if (Hl7Utilities.IsNullOrEmpty(segment.GetPendingValue()) && !tagName.Equals(name))
				{
					segment.SetPendingValue(name);
				}
				output.Append('<');
				output.Append(tagName);
				output.Append(" ");
				output.Append("type");
				output.Append("=\"");
				output.Append("Segment");
				output.Append("\"");
				if (!Hl7Utilities.IsNullOrEmpty(segment.GetPendingValue()))
				{
					output.Append(" ");
					output.Append("SegmentName");
					output.Append("=\"");
					output.Append(segment.GetPendingValue());
					output.Append("\"");
				}
				if (definition != null && this.xmlStyle == 0)
				{
					this.AppendDescription(definition.GetQualifier(), output);
				}
				output.Append('>');
				output.Append(newLine);
			}
			// A one-slot holder shared by all fields of this segment. It lets each field writer
			// see the previous tag name and mark a new field that happens to repeat it.
			lastName = new string[1];
			// allFields writes every field; otherwise the trimmed count is used.
			fieldCount = allFields ? segment.GetFieldCount() : segment.CountTrimmedFields();
			for (int i = 0; i < fieldCount; i++)
			{
				CompositeElement field = segment.GetField(i);
				int repetitions = allFields ? field.GetRepeatCount() : field.CountTrimmedRepetitions();
				if (field.IsComposite())
				{
					// A field reporting no repetitions is still written once, with repetition -1,
					// which writes it without selecting any repetition.
					if (repetitions > 0)
					{
						for (int repetition = 0; repetition < repetitions; repetition++)
						{
							this.WriteCompositeField(output, field, repetition, newLine, lastName, allFields, codeValues);
						}
					}
					else
					{
						this.WriteCompositeField(output, field, -1, newLine, lastName, allFields, codeValues);
					}
				}
				else
				{
					if (repetitions > 0)
					{
						for (int repetition = 0; repetition < repetitions; repetition++)
						{
							this.WriteSimpleField(output, field, repetition, newLine, lastName, codeValues);
						}
					}
					else
					{
						this.WriteSimpleField(output, field, -1, newLine, lastName, codeValues);
					}
				}
			}
			// Envelope starts close only Meta and leave the envelope element open for its content.
			if (inMeta)
			{
				output.Append("</");
				output.Append("Meta");
				output.Append('>');
				return;
			}
			output.Append("</");
			output.Append(tagName);
			output.Append('>');
		}
		#endregion

		#region Working Functions

		/// <summary>
		/// Uses the trailer read from the document when its name matches the expected tag.
		/// Otherwise it creates an empty segment with that tag for the dialect to fill. The pending
		/// trailer is cleared either way, so a later envelope cannot pick it up.
		/// </summary>
		private Segment3 TakeTrailerSegment(string tag)
		{
			Segment3 segment = this.pendingTrailer;
			this.pendingTrailer = null;
			if (segment == null || !Hl7Utilities.EqualsNullSafe(segment.GetCachedValue(), tag))
			{
				segment = new Segment3();
				segment.SetCachedValue(tag);
			}
			return segment;
		}

		private void InitEnvelopeNames()
		{
			// Default envelope element names. A detected format replaces them with the dialect's
			// own list.
			this.envelopeNames = new string[]{"Interchange", "FunctionalGroup", "TransactionSet", "/TransactionSet", "/FunctionalGroup", "/Interchange"};
		}

		private void AppendComment(string text, string newLine, System.Text.StringBuilder output)
		{
			if (text == null || text.Length <= 0)
			{
				return;
			}
			output.Append("<!--");
			EscapeXmlText(text, output);
			output.Append("-->");
			output.Append(newLine);
		}

		/// <summary>
		/// With codeValues, writes a Code element holding the code and a Value element holding the
		/// escaped description, or empty elements when either is missing. SegmentFromNode
		/// recognises this pair and reads the Code back. Without codeValues only the code is
		/// appended. The code is appended as given, because callers pass text they have already
		/// escaped. Style 1 also writes the description as a comment first.
		/// </summary>
		private void AppendCodeValue(string code, string description, bool codeValues, System.Text.StringBuilder output)
		{
			if (this.xmlStyle == 1)
			{
				this.AppendComment(description, "", output);
			}
			if (codeValues)
			{
				if (code == null || code.Length == 0)
				{
					output.Append("<");
					output.Append("Code");
					output.Append("/>");
				}
				else
				{
					output.Append("<");
					output.Append("Code");
					output.Append(">");
					output.Append(code);
					output.Append("</");
					output.Append("Code");
					output.Append(">");
				}
				if (description == null || description.Length == 0)
				{
					output.Append("<");
					output.Append("Value");
					output.Append("/>");
					return;
				}
				else
				{
					output.Append("<");
					output.Append("Value");
					output.Append(">");
					EscapeXmlText(description, output);
					output.Append("</");
					output.Append("Value");
					output.Append(">");
					return;
				}
			}
			else
			{
				output.Append(code);
			}
		}

		private void AppendDescription(string text, System.Text.StringBuilder output)
		{
			if (text == null || text.Length <= 0)
			{
				return;
			}
			output.Append(" ");
			output.Append("desc");
			output.Append("=\"");
			EscapeXmlText(text, output);
			output.Append("\"");
		}

		/// <summary>
		/// Builds a segment from a segment element. Each child becomes a field. Consecutive
		/// children with the same name and the same composite status become repetitions of one
		/// field, unless the later child has repeat="false". The element name is the segment name,
		/// replaced by a SegmentName attribute when present.
		/// </summary>
		private Segment3 SegmentFromNode(XmlNode node)
		{
			Segment3 segment = new Segment3();
			segment.SetCachedValue(this.StripPrefix(node.GetLocalName()));
			string segmentName = node.GetAttributeValue("SegmentName");
			if (!Hl7Utilities.IsNullOrEmpty(segmentName))
			{
				segment.SetCachedValue(segmentName);
			}
			CompositeElement previousField = null;
			string previousName = "";
			bool previousComposite = false;
			bool isNew = true;
			for (XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				CompositeElement field = null;
				string fieldName = this.StripPrefix(child.GetLocalName());
				// A child is composite when it is typed Composite, or when its children are
				// anything other than exactly a Code then a Value pair. A Code/Value pair stays a
				// simple field whose value is read from the first child, the Code.
				bool composite = Hl7Utilities.EqualsIgnoreCase(child.GetAttributeValue("type"), "Composite") || child.CountChildren() > 0 && (child.CountChildren() != 2 || !"Code".Equals(child.ChildAt(0).GetLocalName()) || !"Value".Equals(child.ChildAt(1).GetLocalName()));
				bool noRepeat = Hl7Utilities.EqualsIgnoreCase(child.GetAttributeValue("repeat"), "false");
				isNew = true;
				if (!noRepeat && previousField != null && previousName.Equals(fieldName) && previousComposite == composite)
				{
					field = previousField;
					field.AddRepetition();
					isNew = false;
				}
				else
				{
					field = new CompositeElement();
					field.SetName(fieldName);
					previousField = field;
					previousName = fieldName;
					previousComposite = composite;
				}
				if (composite)
				{
					for (int i = 0; i < child.CountChildren(); i++)
					{
						XmlNode componentNode = child.ChildAt(i);
						Component2 component = new Component2();
						// The component's element name is stored as its raw value. On writing,
						// component tags are taken from GetEffectiveValue, falling back to
						// field.N.
						component.SetRawValue(this.StripPrefix(componentNode.GetLocalName()));
						if (Hl7Utilities.EqualsIgnoreCase(componentNode.GetAttributeValue("type"), "Composite") || componentNode.CountChildren() > 0 && (componentNode.CountChildren() != 2 || !"Code".Equals(componentNode.ChildAt(0).GetLocalName()) || !"Value".Equals(componentNode.ChildAt(1).GetLocalName())))
						{
							for (int j = 0; j < componentNode.CountChildren(); j++)
							{
								XmlNode subNode = componentNode.ChildAt(j);
								Component2 subComponent = new Component2();
								subComponent.SetRawValue(this.StripPrefix(subNode.GetLocalName()));
								// A subcomponent takes its value from its first child when it has
								// one, so a Code/Value pair again yields the Code.
								subComponent.SetValue(subNode.CountChildren() > 0 ? subNode.ChildAt(0).GetAnnotation() : subNode.GetAnnotation());
								component.AddSubComponent(subComponent);
							}
						}
						else if (componentNode.CountChildren() <= 0)
						{
							component.SetValue(componentNode.GetAnnotation());
						}
						else
						{
							component.SetValue(componentNode.ChildAt(0).GetAnnotation());
						}
						field.AddComponent(component);
					}
				}
				else if (child.CountChildren() <= 0)
				{
					field.SetValue(child.GetAnnotation());
				}
				else
				{
					field.SetValue(child.ChildAt(0).GetAnnotation());
				}
				// A repetition was added to the existing field, so only a new field is appended to
				// the segment.
				if (isNew)
				{
					segment.AddField(field);
				}
			}
			return segment;
		}

		/// <summary>
		/// Writes one repetition of a composite field: the field element typed Composite, one
		/// element per component, and one element per subcomponent inside composite components.
		/// </summary>
		private void WriteCompositeField(System.Text.StringBuilder output, CompositeElement field, int repetition, string newLine, string[] lastName, bool allFields, bool codeValues)
		{
			FieldDefinitionBase definition = field.GetDefinition();
			field.SetUseDefaults(this.writeEmpty);
			System.Text.StringBuilder componentText, subText;
			string fieldName = Hl7Utilities.SanitizeIdentifier(field.GetName());
			if (definition != null && this.xmlStyle == 1)
			{
				this.AppendComment(definition.GetNote(), newLine, output);
			}
			output.Append("<");
			output.Append(fieldName);
			output.Append(" ");
			output.Append("type");
			output.Append("=\"");
			output.Append("Composite");
			output.Append("\"");
			// repeat="false" appears only on the first repetition of a field whose tag equals the
			// previous field's tag. This stops SegmentFromNode from merging two separate fields.
			// Later repetitions of the same field omit it, so they merge as intended.
			if (!Hl7Utilities.EqualsNullSafe(lastName[0], fieldName))
			{
				lastName[0] = fieldName;
			}
			else if (repetition == -1 || repetition == 0)
			{
				output.Append(" ");
				output.Append("repeat");
				output.Append("=\"");
				output.Append("false");
				output.Append("\"");
			}
			if (definition != null && this.xmlStyle == 0)
			{
				this.AppendDescription(definition.GetNote(), output);
			}
			output.Append(">");
			output.Append(newLine);
			if (repetition != -1)
			{
				field.SelectRepetition(repetition);
			}
			for (int count = allFields ? field.GetComponentCount() : field.CountTrailingEmptyComponents(), i = 0; i < count; i++)
			{
				Component2 component = field.GetComponent(i);
				component.SetUseDefaults(this.writeEmpty);
				string componentName = Hl7Utilities.SanitizeIdentifier(component.GetEffectiveValue());
				if (componentName.Length <= 0)
				{
					// An unnamed component uses the field name and a 1-based index. For example,
					// index 2 of field C040 gives "C040.3".
					componentName = fieldName + "." + (i + 1).ToString();
				}
				FieldDefinitionBase componentDefinition = component.GetDefinition();
				bool isComposite = componentDefinition != null && componentDefinition.IsComposite();
				if (componentDefinition != null && this.xmlStyle == 1)
				{
					this.AppendComment(componentDefinition.GetNote(), newLine, output);
				}
				output.Append("<");
				output.Append(componentName);
				if (componentDefinition != null && this.xmlStyle == 0)
				{
					this.AppendDescription(componentDefinition.GetNote(), output);
				}
				if (isComposite)
				{
					output.Append(" ");
					output.Append("type");
					output.Append("=\"");
					output.Append("Composite");
					output.Append("\"");
				}
				output.Append(">");
				componentText = new System.Text.StringBuilder();
				if (!isComposite)
				{
					EscapeXmlText(component.GetValue(), componentText);
					// | binds tighter than &&, so this means "definition present and (style 1 or
					// codeValues)". The definition is cast to SimpleElement. When its GetValue is
					// true, the text goes through AppendCodeValue and componentText is set to null
					// so it is not written twice.
					if (componentDefinition != null && this.xmlStyle == 1 | codeValues)
					{
						string description = ((SimpleElement)componentDefinition).GetAttribute(component.GetValue());
						if (((SimpleElement)componentDefinition).GetValue())
						{
							this.AppendCodeValue(componentText.ToString(), description, codeValues, output);
							componentText = null;
						}
					}
				}
				else
				{
					// Subcomponent elements start on a new line only when there is at least one
					// subcomponent.
					int subCount = allFields ? component.GetSubComponentCount() : component.CountTrimmedSubComponents();
					if (subCount > 0)
					{
						output.Append(newLine);
					}
					for (int j = 0; j < subCount; j++)
					{
						Component2 subComponent = component.GetSubComponent(j);
						subComponent.SetUseDefaults(this.writeEmpty);
						string subName = Hl7Utilities.SanitizeIdentifier(subComponent.GetEffectiveValue());
						if (subName.Length <= 0)
						{
							// Unnamed subcomponents extend the component name: index 0 under
							// C040.3 gives "C040.3.1".
							subName = componentName + "." + (j + 1).ToString();
						}
						SimpleElement subDefinition = (SimpleElement)subComponent.GetDefinition();
						if (subDefinition != null && this.xmlStyle == 1)
						{
							this.AppendComment(subDefinition.GetNote(), newLine, output);
						}
						output.Append("<");
						output.Append(subName);
						if (subDefinition != null && this.xmlStyle == 0)
						{
							this.AppendDescription(subDefinition.GetNote(), output);
						}
						output.Append(">");
						subText = new System.Text.StringBuilder();
						EscapeXmlText(subComponent.GetValue(), subText);
						if (subDefinition != null && this.xmlStyle == 1 | codeValues)
						{
							string description = subDefinition.GetAttribute(subComponent.GetValue());
							if (subDefinition.GetValue())
							{
								this.AppendCodeValue(subText.ToString(), description, codeValues, output);
								subText = null;
							}
						}
						if (subText != null)
						{
							output.Append(subText.ToString());
						}
						output.Append("</");
						output.Append(subName);
						output.Append(">");
						output.Append(newLine);
					}
				}
				if (componentText != null)
				{
					output.Append(componentText.ToString());
				}
				output.Append("</");
				output.Append(componentName);
				output.Append(">");
				output.Append(newLine);
			}
			output.Append("</");
			output.Append(fieldName);
			output.Append(">");
			output.Append(newLine);
		}

		/// <summary>
		/// Writes one repetition of a simple field as an element holding its escaped value, or an
		/// empty element.
		/// </summary>
		private void WriteSimpleField(System.Text.StringBuilder output, CompositeElement field, int repetition, string newLine, string[] lastName, bool codeValues)
		{
			if (repetition != -1)
			{
				field.SelectRepetition(repetition);
			}
			SimpleElement definition = (SimpleElement)field.GetDefinition();
			if (definition != null && this.xmlStyle == 1)
			{
				this.AppendComment(definition.GetNote(), newLine, output);
			}
			field.SetUseDefaults(this.writeEmpty);
			string fieldName = Hl7Utilities.SanitizeIdentifier(field.GetName());
			output.Append("<");
			output.Append(fieldName);
			if (!fieldName.Equals(lastName[0]))
			{
				lastName[0] = fieldName;
			}
			else if (repetition == -1 || repetition == 0)
			{
				output.Append(" ");
				output.Append("repeat");
				output.Append("=\"");
				output.Append("false");
				output.Append("\"");
			}
			if (definition != null && this.xmlStyle == 0)
			{
				this.AppendDescription(definition.GetNote(), output);
			}
			System.Text.StringBuilder valueText = new System.Text.StringBuilder();
			EscapeXmlText(field.GetValue(), valueText);
			if (valueText.Length <= 0)
			{
				if (codeValues && definition != null && definition.GetValue())
				{
					output.Append(">");
					this.AppendCodeValue("", "", codeValues, output);
					output.Append("</");
					output.Append(fieldName);
					output.Append(">");
				}
				else
				{
					// An empty value becomes a self-closing element. It gets xsi:nil="true" when
					// the definition is optional and its Reset() returns more than zero.
					output.Append(definition != null && definition.IsOptional() && definition.Reset() > 0 ? " xsi:nil=\"true\"/>" : "/>");
				}
			}
			else
			{
				output.Append(">");
				// Same precedence as in the composite writer: definition present, style 1 or
				// codeValues, and a non-composite definition.
				if (definition != null && this.xmlStyle == 1 | codeValues && !definition.IsComposite())
				{
					SimpleElement element = definition;
					string description = element.GetAttribute(field.GetValue());
					if (element.GetValue())
					{
						this.AppendCodeValue(valueText.ToString(), description, codeValues, output);
						valueText = null;
					}
				}
				if (valueText != null)
				{
					output.Append(valueText.ToString());
				}
				output.Append("</");
				output.Append(fieldName);
				output.Append(">");
			}
			output.Append(newLine);
		}

		/// <summary>
		/// Encodes the delimiters in the order of an EDIFACT UNA string without its tag:
		/// sub-element separator, element separator, '.' in the decimal-mark slot, release
		/// character, repetition separator, then the segment terminator if it is set.
		/// RaiseStateChanged rebuilds the UNA by putting "UNA" in front.
		/// </summary>
		private void AppendDelimitersAttribute(System.Text.StringBuilder output)
		{
			if (!this.emitDelimiters)
			{
				return;
			}
			DelimiterSet delimiters = this.GetDelimiters();
			if (delimiters != null && !delimiters.IsEmpty())
			{
				// X12 dialects (ids 0 and 7) write a space as the release character, and an unset
				// repetition separator is also written as a space. For example, ':' '+' '?' '*'
				// and a quote give the six characters :+.?*' .
				char releaseCharacter = this.dialect.GetDialectId() == 0 || this.dialect.GetDialectId() == 7 ? ' ' : delimiters.GetReleaseCharacter();
				char repetitionSeparator = delimiters.GetRepetitionSeparator();
				if (repetitionSeparator == 0)
				{
					repetitionSeparator = ' ';
				}
				string text = string.Concat(new string[]{delimiters.GetSubElementSeparator().ToString(), delimiters.GetElementSeparator().ToString(), ".", releaseCharacter.ToString(), repetitionSeparator.ToString()});
				char terminator = delimiters.GetSegmentTerminator();
				if (terminator != 0)
				{
					text += terminator.ToString();
				}
				output.Append(" ");
				output.Append("Delimiters");
				output.Append("=\"");
				EscapeXmlText(text, output);
				output.Append("\"");
				return;
			}
		}

		/// <summary>
		/// Walks up from the segment's schema node to the nearest node of kind 0, which is treated
		/// as the transaction set.
		/// </summary>
		private string FindSchemaName(SchemaNode node)
		{
			for (; node != null; node = node.GetParent())
			{
				if (node.GetKind() == 0)
				{
					return SchemaNameFor((TransactionSet2)node);
				}
			}
			return "TX-NoSchema";
		}

		/// <summary>
		/// Drops a namespace prefix: "x:ISA" gives "ISA". A colon at index 0 is kept.
		/// </summary>
		private string StripPrefix(string name)
		{
			int index = name.IndexOf(':');
			if (index > 0)
			{
				return StringHelper.Substring(name, index + 1);
			}
			return name;
		}

		/// <summary>
		/// Appends text with &lt; &gt; &amp; ' and " replaced by entities and characters 0 to 31
		/// replaced by hexadecimal character references. Unchanged runs between escapes are copied
		/// whole. For example, "a&lt;b" appends "a", then "&amp;lt;", then "b".
		/// </summary>
		public static void EscapeXmlText(string text, System.Text.StringBuilder output)
		{
			int start = 0;
			int i = 0;
			int length = text.Length;
			i = 0;
			for (; i < length; i++)
			{
				char ch = text[i];
				if (ch == '<')
				{
					if (i > start)
					{
						output.Append(StringHelper.Substring(text, start, i));
					}
					output.Append("&lt;");
					start = i + 1;
				}
				else if (ch == '>')
				{
					if (i > start)
					{
						output.Append(StringHelper.Substring(text, start, i));
					}
					output.Append("&gt;");
					start = i + 1;
				}
				else if (ch == '&')
				{
					if (i > start)
					{
						output.Append(StringHelper.Substring(text, start, i));
					}
					output.Append("&amp;");
					start = i + 1;
				}
				else if (ch == '\'')
				{
					if (i > start)
					{
						output.Append(StringHelper.Substring(text, start, i));
					}
					output.Append("&apos;");
					start = i + 1;
				}
				else if (ch == '"')
				{
					if (i > start)
					{
						output.Append(StringHelper.Substring(text, start, i));
					}
					output.Append("&quot;");
					start = i + 1;
				}
				else if (ch >= '\0' && ch <= 31)
				{
					if (i > start)
					{
						output.Append(StringHelper.Substring(text, start, i));
					}
					output.Append("&#x" + StringHelper.ToHex(ch) + ";");
					start = i + 1;
				}
			}
			// start stays 0 only when nothing was escaped, so the whole text can be appended at
			// once.
			if (start == 0)
			{
				output.Append(text);
				return;
			}
			if (i > start)
			{
				output.Append(StringHelper.Substring(text, start, i));
			}
		}

		public static string SchemaNameFor(TransactionSet2 transactionSet)
		{
			return "TX-" + transactionSet.GetLabel();
		}

		/// <summary>
		/// The parser is created once, with this converter as its receiver. It and the state
		/// machine persist across ParseText calls, and its options are fixed when it is created.
		/// </summary>
		private void ParseXml(string xml)
		{
			if (this.parser == null)
			{
				this.parser = new XmlStreamParser(this, new object());
				this.parser.SetBuildDom(true);
				this.parser.SetNestingFlag(false);
				this.parser.SetBuffering(this.strictMode);
				this.parser.SetCacheContent(false);
			}
			this.parser.WriteRaw(xml);
		}

		/// <summary>
		/// Called when an element opens; RaiseProgress handles its close. In state 2 it only counts
		/// nested elements. In state 0 it reads the Interchange delimiters and applies header
		/// templates. In state 1, a Loop element keeps the state, a Segment or untyped element
		/// moves to state 2, and any other type records an error for ParseText.
		/// </summary>
		public void RaiseStateChanged(string namespaceUri, string name, string qualifiedName, bool isEmpty)
		{
			if (this.state == 2)
			{
				this.skipDepth++;
				return;
			}
			if (this.state == 0)
			{
				name = this.StripPrefix(name);
				if (name.Equals("Interchange"))
				{
					this.hasUna = false;
					string delimiterText = this.parser.FindAttributeValue("Delimiters");
					// 8 minus the length of "UNA" is 5, so at least five delimiter characters are
					// needed to build a UNA string. A shorter attribute leaves the current
					// delimiters untouched.
					if (delimiterText.Length >= 8 - "UNA".Length)
					{
						DelimiterSet delimiters = this.GetDelimiters();
						EdifactSyntaxHandler.ParseServiceStringAdvice("UNA" + delimiterText, delimiters);
						this.SetDelimiters(delimiters);
						this.hasUna = true;
					}
					// With a non-optional dialect the header comes from the dialect alone. With
					// neither that nor a template, the header is built later from the Meta block.
					bool fromDialect = this.dialect != null && !this.dialect.IsOptional();
					if (!fromDialect && this.interchangeTemplate.Length <= 0)
					{
						return;
					}
					XmlNode template = null;
					if (!fromDialect)
					{
						template = ParseTemplate(this.interchangeTemplate, this.strictMode);
					}
					this.BeginInterchange(template, fromDialect);
					if (template == null)
					{
						return;
					}
					// The template node is cleared after BeginInterchange has read it.
					template.Clear();
					return;
				}
				if (this.groupTemplate.Length > 0 && name.Equals("FunctionalGroup"))
				{
					XmlNode groupNode = ParseTemplate(this.groupTemplate, this.strictMode);
					this.BeginGroup(groupNode);
					groupNode.Clear();
					return;
				}
				if (this.transactionTemplate.Length <= 0 || !Hl7Utilities.EqualsIgnoreCase(this.parser.FindAttributeValue("type"), "TransactionSet"))
				{
					return;
				}
				XmlNode transactionNode = ParseTemplate(this.transactionTemplate, this.strictMode);
				this.BeginTransaction(transactionNode, this.parser.GetCurrentDomNode());
				transactionNode.Clear();
				// The transaction state is entered on open here because the template already
				// supplied the header.
				this.state = 1;
				return;
			}
			if (this.state == 1)
			{
				string type = this.parser.FindAttributeValue("type");
				// An untyped element whose name contains "Loop" is treated as a loop. The name is
				// compared here without removing a prefix.
				if (type.Length == 0 && name.Contains("Loop"))
				{
					type = "Loop";
				}
				if (!Hl7Utilities.EqualsIgnoreCase(type, "Loop"))
				{
					if (type.Length > 0 && !Hl7Utilities.EqualsIgnoreCase(type, "Segment"))
					{
						this.errorText = "Invalid type value (" + type + "), it must be TransactionSet, Loop, or Segment.";
						return;
					}
					this.state = 2;
					this.skipDepth = 0;
				}
			}
		}

		/// <summary>
		/// Called when an element closes. In state 2 a segment opens with skipDepth 0, and a child
		/// opening raises it to 1. The child's close returns early and brings it back to 0. The
		/// segment's own close sees 0, sets -1 and falls through to case 2.
		/// </summary>
		public void RaiseProgress(string namespaceUri, string name, string qualifiedName, bool isEmpty)
		{
			int depth;
			if (this.state == 2)
			{
				depth = this.skipDepth;
				this.skipDepth = depth - 1;
				if (depth > 0)
				{
					return;
				}
			}
			switch (this.state)
			{
				default:
					return;
				case 0:
					name = this.StripPrefix(name);
					// On a closing Meta element, the parent decides whether its content becomes
					// the interchange, group or transaction header. A Meta element with any other
					// parent, or with no parent, is read as a plain segment.
					if (Hl7Utilities.EqualsIgnoreCase(name, "Meta"))
					{
						XmlNode parent = this.parser.GetCurrentDomNode().GetParent();
						if (parent != null)
						{
							name = this.StripPrefix(parent.GetLocalName());
							if (name.Equals("Interchange"))
							{
								this.BeginInterchange(this.parser.GetCurrentDomNode(), this.dialect != null && !this.dialect.IsOptional());
							}
							else if (name.Equals("FunctionalGroup"))
							{
								this.BeginGroup(this.parser.GetCurrentDomNode());
							}
							else if (Hl7Utilities.EqualsIgnoreCase(parent.GetAttributeValue("type"), "TransactionSet"))
							{
								this.BeginTransaction(this.parser.GetCurrentDomNode(), parent);
								this.state = 1;
							}
							else
							{
								this.result = this.SegmentFromNode(this.parser.GetCurrentDomNode());
							}
						}
						else
						{
							this.result = this.SegmentFromNode(this.parser.GetCurrentDomNode());
						}
						this.parser.ExitNode(true);
						return;
					}
					if (Hl7Utilities.EqualsIgnoreCase(this.parser.GetCurrentDomNode().GetAttributeValue("type"), "Segment"))
					{
						Segment3 segment = this.SegmentFromNode(this.parser.GetCurrentDomNode());
						// Envelope-level trailers wait until their envelope element closes. An X12
						// TA1 is returned directly. Any other typed segment outside a transaction
						// is an error.
						if (name.Equals(base.GetGroupTrailerTag()) || name.Equals(this.GetInterchangeTrailerTag()))
						{
							this.pendingTrailer = segment;
							return;
						}
						if (this.dialect != null && this.dialect.GetDialectId() == 0 && name.Equals("TA1"))
						{
							this.result = segment;
							return;
						}
						throw new PgpException(1014, "Invalid input: Document contains incomplete segments.");
					}
					if (name.Equals("TransactionSet"))
					{
						this.parser.ExitNode(true);
						return;
					}
					if (name.Equals("FunctionalGroup"))
					{
						// The group trailer gets the number of transactions read since the group
						// header.
						this.result = this.TakeTrailerSegment(base.GetGroupTrailerTag());
						this.dialect.AssignGroupTrailer(this.groupSegment, this.result, this.transactionCount);
						this.parser.ExitNode(true);
						this.groupSegment = null;
						return;
					}
					if (name.Equals("Interchange"))
					{
						this.result = this.TakeTrailerSegment(this.GetInterchangeTrailerTag());
						// The interchange trailer count is the number of groups when any were
						// read, and the number of transactions otherwise. For example, 0 groups
						// and 3 transactions give 3.
						this.dialect.AssignInterchangeTrailer(this.interchangeSegment, this.result, this.groupCount == 0 ? this.transactionCount : this.groupCount);
						this.parser.ExitNode(true);
						this.interchangeSegment = null;
						return;
					}
					break;
				case 1:
					if (Hl7Utilities.EqualsIgnoreCase(this.parser.GetCurrentDomNode().GetAttributeValue("type"), "TransactionSet"))
					{
						this.result = this.TakeTrailerSegment(this.GetTransactionTrailerTag());
						// Adds 2 to the body count, so 5 body segments give 7. segmentCount
						// includes neither the header, which comes from Meta, nor the trailer,
						// which is held in pendingTrailer.
						this.dialect.AssignTransactionTrailer(null, this.transactionSegment, this.result, this.segmentCount + 2);
						this.state = 0;
						this.transactionSegment = null;
					}
					this.parser.ExitNode(true);
					return;
				case 2:
					Segment3 current = this.SegmentFromNode(this.parser.GetCurrentDomNode());
					// A trailer is kept for TakeTrailerSegment instead of being returned, and is
					// not counted.
					if (current.GetCachedValue().Equals(this.GetTransactionTrailerTag()) || current.GetCachedValue().Equals(base.GetGroupTrailerTag()) || current.GetCachedValue().Equals(this.GetInterchangeTrailerTag()))
					{
						this.pendingTrailer = current;
					}
					else
					{
						this.result = current;
						this.segmentCount++;
					}
					this.state = 1;
					this.parser.ExitNode(true);
					break;
			}
		}

		/// <summary>
		/// The remaining receiver callbacks do nothing.
		/// </summary>
		public void RaiseWarning(string message)
		{
		}

		public void RaiseNotice(string message)
		{
		}

		public void RaiseDebug(string message)
		{
		}

		public void WriteTokenCode(int code, string text)
		{
		}

		public void RaiseListChanged(string name, string[] values)
		{
		}

		public void RaiseClosed(string name)
		{
		}

		public void RaiseOpened(string name)
		{
		}

		public void RaiseLoaded(string name)
		{
		}

		public void RaiseSaved(string name, string value)
		{
		}

		public void RaiseReset(string name, string value)
		{
		}
		#endregion

		#region Private Functions

		/// <summary>
		/// Sets up the interchange from a header node. Unless the dialect is non-optional, the
		/// format is detected from the first child's tag: ISA, DXS, UNB, STX or FHS select formats
		/// 0, 7, 1, 3 and 5, replacing any earlier dialect. Nothing is built when no dialect
		/// results or the tag does not start with the dialect's header tag. The counters are reset
		/// and the header becomes the result.
		/// </summary>
		private void BeginInterchange(XmlNode node, bool fromDialect)
		{
			if (!fromDialect && node != null)
			{
				string tag = "";
				XmlNode first = node.ChildAt(0);
				if (first == null)
				{
					// An empty header is accepted only when the current dialect reports id 5. It
					// is then handled as FHS.
					if (this.dialect != null && this.dialect.GetDialectId() == 5)
					{
						tag = "FHS";
					}
					else
					{
						throw new PgpException(1014, "Invalid input: Document contains incomplete segments.");
					}
				}
				else
				{
					tag = this.StripPrefix(first.GetLocalName());
				}
				if (tag.StartsWith("ISA", StringComparison.Ordinal))
				{
					this.SelectFormat(0);
					this.envelopeNames = this.dialect.GetEnvelopeNames();
					// For the X12 formats, the release character read from the attribute is
					// cleared on a copy of the delimiters. The writer puts a space in that slot
					// for these formats.
					if (this.hasUna)
					{
						DelimiterSet delimiters = new DelimiterSet();
						delimiters.CopyFrom(this.GetDelimiters());
						delimiters.SetReleaseCharacter('\0');
						this.SetDelimiters(delimiters);
					}
				}
				else if (tag.StartsWith("DXS", StringComparison.Ordinal))
				{
					this.SelectFormat(7);
					this.envelopeNames = this.dialect.GetEnvelopeNames();
					if (this.hasUna)
					{
						DelimiterSet delimiters = new DelimiterSet();
						delimiters.CopyFrom(this.GetDelimiters());
						delimiters.SetReleaseCharacter('\0');
						this.SetDelimiters(delimiters);
					}
				}
				else if (tag.StartsWith("UNB", StringComparison.Ordinal))
				{
					this.SelectFormat(1);
					this.envelopeNames = this.dialect.GetEnvelopeNames();
				}
				else if (tag.StartsWith("STX", StringComparison.Ordinal))
				{
					this.SelectFormat(3);
					this.envelopeNames = this.dialect.GetEnvelopeNames();
				}
				else if (tag.StartsWith("FHS", StringComparison.Ordinal))
				{
					this.SelectFormat(5);
					this.envelopeNames = this.dialect.GetEnvelopeNames();
				}
				else
				{
					this.SelectFormat(-1);
				}
				if (this.dialect == null || !tag.StartsWith(this.dialect.GetInterchangeHeaderTag(), StringComparison.Ordinal))
				{
					return;
				}
			}
			else if (fromDialect)
			{
				this.envelopeNames = this.dialect.GetEnvelopeNames();
			}
			else
			{
				return;
			}
			this.interchangeSegment = node == null ? new Segment3() : this.SegmentFromNode(node);
			this.interchangeSegment.SetCachedValue(this.dialect.GetInterchangeHeaderTag());
			this.pendingTrailer = null;
			if (this.dialect is EdifactSyntaxHandler)
			{
				// The EDIFACT syntax version is read from the second component of the first header
				// field, when that component is not blank.
				CompositeElement syntaxField = this.interchangeSegment.GetField(0);
				if (syntaxField != null && syntaxField.IsComposite())
				{
					string version = syntaxField.GetComponent(1).GetValue();
					if (!StringHelper.IsBlank(version))
					{
						((EdifactSyntaxHandler)this.dialect).SetVersion(Hl7Utilities.ParseInt(version));
					}
				}
			}
			this.groupCount = this.transactionCount = this.segmentCount = 0;
			this.result = this.interchangeSegment;
		}

		/// <summary>
		/// Needs an open interchange. A null node does nothing, and a node whose first child does
		/// not start with the dialect's group header tag is ignored.
		/// </summary>
		private void BeginGroup(XmlNode node)
		{
			if (this.interchangeSegment == null)
			{
				throw new PgpException(1014, "Invalid input: Document contains incomplete segments.");
			}
			if (node != null)
			{
				XmlNode first = node.ChildAt(0);
				if (first == null)
				{
					throw new PgpException(1014, "Invalid input: Document contains incomplete segments.");
				}
				string tag = this.StripPrefix(first.GetLocalName());
				if (this.dialect != null && tag.StartsWith(this.dialect.GetGroupHeaderTag(), StringComparison.Ordinal))
				{
					this.groupSegment = this.SegmentFromNode(node);
					this.groupSegment.SetCachedValue(this.dialect.GetGroupHeaderTag());
					this.pendingTrailer = null;
					this.groupCount++;
					this.transactionCount = this.segmentCount = 0;
					this.result = this.groupSegment;
				}
			}
		}

		/// <summary>
		/// Needs an open interchange. When no group header is open, a FunctionalGroup ancestor is
		/// an error, because a group element was entered without a usable header. Transactions
		/// directly under Interchange are allowed.
		/// </summary>
		private void BeginTransaction(XmlNode node, XmlNode ancestor)
		{
			if (this.interchangeSegment == null)
			{
				throw new PgpException(1014, "Invalid input: Document contains incomplete segments.");
			}
			if (this.groupSegment == null && ancestor != null)
			{
				do
				{
					if ("FunctionalGroup".Equals(this.StripPrefix(ancestor.GetLocalName())))
					{
						throw new PgpException(1014, "Invalid input: Document contains incomplete segments.");
					}
					ancestor = ancestor.GetParent();
				} while (ancestor != null);
			}
			if (this.dialect != null && node != null)
			{
				this.transactionSegment = this.SegmentFromNode(node);
				this.transactionSegment.SetCachedValue(this.dialect.GetTransactionHeaderTag());
				this.pendingTrailer = null;
				this.transactionCount++;
				this.segmentCount = 0;
				this.result = this.transactionSegment;
			}
		}

		/// <summary>
		/// Parses a template with its own parser that has no receiver, and returns the node at path
		/// "/[1]".
		/// </summary>
		private static XmlNode ParseTemplate(string xml, bool strict)
		{
			XmlStreamParser templateParser = new XmlStreamParser(null, new object());
			templateParser.SetBuildDom(true);
			templateParser.SetNestingFlag(false);
			templateParser.SetBuffering(strict);
			templateParser.WriteRaw(xml);
			return templateParser.ResolvePath("/[1]");
		}
		#endregion

		#region Private Section

		/// <summary>
		/// Inner format handler. It is null until SelectFormat or detection in BeginInterchange
		/// sets it, and many overrides fall back when it is null.
		/// </summary>
		private EnvelopeBase dialect;

		/// <summary>
		/// Body segments read in the current transaction. Every transaction, group and interchange
		/// header resets it.
		/// </summary>
		private int segmentCount;

		/// <summary>
		/// Transactions read since the last group or interchange header.
		/// </summary>
		private int transactionCount;

		/// <summary>
		/// Groups read since the interchange header. When it is zero, the interchange trailer
		/// counts transactions instead.
		/// </summary>
		private int groupCount;

		/// <summary>
		/// Open interchange header. BeginGroup and BeginTransaction throw while it is null, and the
		/// interchange trailer is built against it.
		/// </summary>
		private Segment3 interchangeSegment;

		private Segment3 groupSegment;

		private Segment3 transactionSegment;

		/// <summary>
		/// Trailer read from the document, waiting for its envelope element to close.
		/// </summary>
		private Segment3 pendingTrailer;

		private bool hasUna;

		private bool includeEmpty;

		private bool allowRepeats;

		private int xmlStyle;

		private bool writeEmpty;

		private bool strictMode;

		/// <summary>
		/// Last segment completed during the current ParseText call.
		/// </summary>
		private Segment3 result;

		/// <summary>
		/// Set by RaiseStateChanged for an invalid type attribute; it makes ParseText return null.
		/// </summary>
		private string errorText;

		private bool emitDelimiters;

		private const int StateEnvelope = 0;

		private const int StateTransaction = 1;

		private const int StateSkipping = 2;

		private XmlStreamParser parser;

		/// <summary>
		/// Read state: 0 at envelope level, 1 inside a transaction body, 2 inside a segment
		/// element. The three constants above name these values.
		/// </summary>
		private int state;

		/// <summary>
		/// Nesting depth below the current segment element while the state is 2.
		/// </summary>
		private int skipDepth;

		/// <summary>
		/// Name of the TX- element opened by the last transaction start, closed when that
		/// transaction ends.
		/// </summary>
		private string transactionWrapper = "";

		private string interchangeTemplate = "";

		private string groupTemplate = "";

		private string transactionTemplate = "";
		#endregion
	}
}
