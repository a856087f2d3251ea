/*
 * Describes interchanges built from IXS, TXS, TXE and IXE segments, which carry no delimiters:
 * every delimiter is set to NUL and ParseSegment returns null. The layouts for the four tags are
 * built once in the constructor, with fields only for TXS and TXE. ApplySegment tracks the message
 * type from TXS and TXE. It also cuts any other segment that arrived as one block of text into
 * fixed width fields, using the maximum lengths in its layout. WriteHeader reads the message type
 * and control number from fixed offsets of a one-field header and rewrites the header's first
 * three fields.
 */
using System;

namespace Ixvazo
{
	/// <summary> Envelope settings for interchange files made of IXS, TXS, TXE and IXE segments.
	/// Defines the layouts of the envelope segments and splits fixed width header text into fields.
	/// </summary>
	internal sealed class InterchangeFormat : EnvelopeBase
	{
		private const int PARSE_FIELD_START = 0;
		private const int PARSE_FIELD_VALUE = 1;
		private const int PARSE_FIELD_COMPONENT = 2;
		private const int PARSE_SUBEXPECT_FIELDS = 3;

		private const string HL7_BEGIN_SEGMENT = "IXS";
		private const string HL7_ENVELOPE_START_SEGMENT = "TXS";
		private const string yes_END_ENVELOPE_SEGMENT = "TXE";
		private const string yes_END_TRANS_SEGMENT = "IXE";

		private LoopDefinition HL7_BEGIN_STRUCTURE_LOCATION = new LoopDefinition();
		private LoopDefinition HL7_ENVELOPE_START_STRUCTURE_LOCATION = new LoopDefinition();
		private LoopDefinition yes_END_ENVELOPE_LOCATION = new LoopDefinition();
		private LoopDefinition yes_END_TRANS_LOCATION = new LoopDefinition();

		public InterchangeFormat():base()
		{
			LoadSegLocNames();
			LoadLocations();
		}

		public override void ResetAll()
		{
			base.ResetAll();
		}

		public override int LevelCount()
		{
			return 4;
		}

		public override void ConfigureDelimiters(DelimiterSet combined_delims)
		{
			// All delimiters are NUL, so only NUL characters in the text could match a delimiter.
			combined_delims.SetElementSeparator('\0');
			combined_delims.SetSegmentTerminator('\0');
			combined_delims.SetSubElementSeparator('\0');
			combined_delims.SetRepetitionSeparator('\0');
			combined_delims.SetReleaseCharacter('\0');
		}

		public override System.String GetLeadingText(Segment3 main)
		{
			return "";
		}

		public override System.String GetTrailingText(Segment3 main)
		{
			return "";
		}

		public override System.String GetSegmentCode(Segment3 main)
		{
			// The code comes from field 2, which WriteHeader fills with the control number.
			return main.GetFieldValue(2);
		}

		public override System.String GetSuffix(Segment3 main)
		{
			return "";
		}

		public override System.String GetElementValue(Segment3 main)
		{
			// The value is the whole text of field 0.
			return main.GetField(0).GetCurrentSeparator();
		}

		public override void ApplySegment(Segment3 curStructure)
		{
			// TXS sets the message type from field 1 and TXE clears it; IXS returns unsplit as
			// well, so only other segments reach the split below.
			if (HL7_ENVELOPE_START_SEGMENT.Equals(curStructure.GetCachedValue()))
			{
				SetMessageType(curStructure.GetField(1).GetCurrentSeparator());
				return;
			}
			if (Hl7Utilities.EqualsNullSafe(curStructure.GetCachedValue(), "TXE"))
			{
				SetMessageType("");
				return;
			}
			if (HL7_BEGIN_SEGMENT.Equals(curStructure.GetCachedValue()) || "TXE".Equals(curStructure.GetCachedValue()))
			{
				return;
			}

			//-- A segment read as one block of text is split into its fixed width fields.
			LoopDefinition loop = curStructure.GetSchema();
			// Splitting needs a layout, exactly one field and more than one field definition.
			// Example: maximum lengths 3 and 5 with text AB give 'AB ' and five spaces. Text
			// ABCDEFGHIJ gives ABC and DEFGH, and the remaining IJ is not kept.
			if (loop != null && curStructure.GetFieldCount() == 1 && loop.GetKind() > 1)
			{
				string rest = curStructure.GetField(0).GetCurrentSeparator();
				for (int i = 0; i < loop.GetKind(); i++)
				{
					// Each definition must be a SimpleElement because of this cast.
					SimpleElement key = (SimpleElement) loop.GetSegment(i);
					// Each pass adds at most one field, so field i is created exactly when the
					// loop first reaches it.
					if (curStructure.GetFieldCount() == i)
					{
						curStructure.AddField(new CompositeElement());
					}
					CompositeElement field = curStructure.GetField(i);
					string part = rest;
					// A part no longer than its maximum is padded with spaces to that length and
					// uses up the text, so all later fields become spaces only.
					if (part.Length > key.GetMaxLength())
					{
						part = StringHelper.Substring(part, 0, key.GetMaxLength());
						rest = StringHelper.Substring(rest, key.GetMaxLength());
					}
					else
					{
						System.Text.StringBuilder padded = new System.Text.StringBuilder(part);
						EnvelopeBase.AppendRepeated(key.GetMaxLength() - part.Length, ' ', padded);
						part = padded.ToString();
						rest = "";
					}
					field.SetCurrentSeparator(part);
				}
				// The fields split off are bound to their definitions like the first one.
				curStructure.ApplySchema(loop);
			}
		}

		public override bool SkipsValidation()
		{
			return false;
		}

		public override bool IsOptional()
		{
			return false;
		}

		public override bool HasChildren()
		{
			return false;
		}

		public override bool IsCompound()
		{
			return false;
		}

		public override bool IsIgnored()
		{
			return false;
		}

		public override bool IsRepeatable()
		{
			return false;
		}

		public override int GetDepth()
		{
			return 3;
		}

		public override Segment3 ParseSegment(EdiInputSource reader, System.String curSegment)
		{
			return null;
		}

		public override LoopDefinition GetLoopByName(System.String name)
		{
			if (HL7_BEGIN_SEGMENT.Equals(name))
			{
				return HL7_BEGIN_STRUCTURE_LOCATION;
			}
			else if (HL7_ENVELOPE_START_SEGMENT.Equals(name))
			{
				return HL7_ENVELOPE_START_STRUCTURE_LOCATION;
			}
			else if ("TXE".Equals(name))
			{
				return yes_END_ENVELOPE_LOCATION;
			}
			else if ("IXE".Equals(name))
			{
				return yes_END_TRANS_LOCATION;
			}
			return null;
		}

		public override System.String GetPrefix()
		{
			return "";
		}

		public override void AssignIxsLoop(Segment3 curIndex)
		{
			curIndex.Initialize(HL7_BEGIN_STRUCTURE_LOCATION);
		}

		public override void ClearSegment(Segment3 curIndex)
		{
		}

		public override void WriteHeader(TransactionSet2 transactionSet, System.String messageType, Segment3 curStructure)
		{
			// Only a header that is still one block of text is read this way; a header with more
			// fields gets the TXS layout instead.
			if (curStructure.GetFieldCount() == 1)
			{
				CompositeElement field = curStructure.GetField(0);
				string controlNumber = "";
				string text = field.GetCurrentSeparator();
				int start = 0;
				// Leading CR and LF characters are skipped, so the offsets count from the first
				// other character.
				for (; start < text.Length && (text[start] == '\r' || text[start] == '\n'); start++)
				{
				}
				// With two leading line breaks start is 2: the message type is read from offsets 5
				// to 7 when at least 7 characters exist. The control number is read from offsets
				// 30 to 35 when at least 35 exist; shorter text leaves the control number empty.
				if (start >= 0 && text.Length >= start + 3 + 2)
				{
					controlNumber = StringHelper.Substring(text, start + 3, start + 3 + 2);
					SetMessageType(controlNumber);
					if (text.Length >= start + 33)
					{
						controlNumber = StringHelper.Substring(text, start + 28, start + 28 + 5);
					}
					else
					{
						controlNumber = "";
					}
				}
				// Field 0 gets the messageType argument, not the type just read from the text,
				// which goes only to SetMessageType.
				curStructure.SetFieldText(0, messageType);
				curStructure.SetFieldText(1, GetInterchangeControlId());
				curStructure.SetFieldText(2, controlNumber);
			}
			else
			{
				curStructure.Initialize(HL7_ENVELOPE_START_STRUCTURE_LOCATION);
			}
			// The TXS layout's parent is set to the transaction set on both paths.
			HL7_ENVELOPE_START_STRUCTURE_LOCATION.SetParent(transactionSet);
		}

		public override void AssignTxeLoop(TransactionSet2 transactionSet, Segment3 header, Segment3 curStructure, int count)
		{
			curStructure.Initialize(yes_END_ENVELOPE_LOCATION);
		}

		public override void AssignIxeLoop(Segment3 header, Segment3 curStructure, int count)
		{
			curStructure.Initialize(yes_END_TRANS_LOCATION);
		}

		public override void Finish(Segment3 curStructure)
		{
		}

		private void LoadSegLocNames()
		{
			// Follows BatchFormat's six-slot order: IXS sits in the STX slot, TXS in the MHD slot,
			// TXE in the MTR slot and IXE in the END slot, while the BAT and EOB slots stay empty.
			envelopeTags = new string[] {HL7_BEGIN_SEGMENT, "", HL7_ENVELOPE_START_SEGMENT, "TXE", "", "IXE"};
		}

		private void LoadLocations()
		{
			// Each layout is reset first, so calling LoadLocations again does not duplicate
			// fields.
			HL7_BEGIN_STRUCTURE_LOCATION.Reset();
			HL7_ENVELOPE_START_STRUCTURE_LOCATION.Reset();
			yes_END_ENVELOPE_LOCATION.Reset();
			yes_END_TRANS_LOCATION.Reset();

			// IXS and IXE get only a label and tag, because BuildLocation defines fields for TXS
			// and TXE alone.
			BuildLocation(HL7_BEGIN_SEGMENT, HL7_BEGIN_STRUCTURE_LOCATION);
			BuildLocation(HL7_ENVELOPE_START_SEGMENT, HL7_ENVELOPE_START_STRUCTURE_LOCATION);

			BuildLocation("TXE", yes_END_ENVELOPE_LOCATION);
			BuildLocation("IXE", yes_END_TRANS_LOCATION);
		}

		private void BuildLocation(System.String name, LoopDefinition curLocation)
		{
			curLocation.SetLabel(name);
			curLocation.SetTag(name);

			if (HL7_ENVELOPE_START_SEGMENT.Equals(name))
			{
				// Three optional fields whose minimum and maximum lengths are equal (3, 2 and 5
				// characters), so TotalLength gives 10.
				curLocation.CreateField("Type", 4, 3, 3, true, "Message Type");
				curLocation.CreateField("Version", 4, 2, 2, true, "Version Number");
				curLocation.CreateField("CtrlNum", 4, 5, 5, true, "Control Number");
			}
			else if ("TXE".Equals(name))
			{
				// Two unnamed count fields of up to 10 and 5 characters, not marked optional.
				curLocation.CreateField("", 4, 1, 10, false, "Number of Included Segments");
				curLocation.CreateField("", 4, 1, 5, false, "Number of Included Functional Groups");
			}
		}
	}
}
