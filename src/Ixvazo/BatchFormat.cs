/*
 * Supplies the delimiters, envelope tag list and segment layouts for batches built from STX, BAT,
 * MHD, MTR, EOB and END segments. The constructor builds the STX, BAT, EOB and END layouts once
 * through f_top, and GetLoopByName hands them out by tag. An STX segment is read by a private
 * ElementParser that has no listener. Each parse resets that parser, gives it the current
 * delimiters and the STX layout, feeds it the text and flushes it. The result is then taken from
 * the parser's last completed segment. ApplySegment takes the message type from MHD segments.
 */
using System.Text;

namespace Ixvazo
{
	/// <summary> Envelope settings for batch files made of STX, BAT, MHD, MTR, EOB and END segments.
	/// Parses the STX segment with its own parser and defines the layouts of the envelope segments.
	/// </summary>
	internal sealed class BatchFormat : EnvelopeBase
	{
		/// <summary>
		/// Runs without a listener, so a parse result is only available through GetLastSegment.
		/// </summary>
		private ElementParser myParser = new ElementParser();
		private LoopDefinition HL7_BEGIN_STRUCTURE_LOCATION = new LoopDefinition();
		private LoopDefinition HL7_ENVELOPE_START_STRUCTURE_LOCATION = new LoopDefinition();
		private LoopDefinition yes_END_ENVELOPE_LOCATION = new LoopDefinition();
		private LoopDefinition yes_END_TRANS_LOCATION = new LoopDefinition();

		public BatchFormat() : base()
		{
			myParser.SetListener(null);
			// Six slots in a fixed order; InterchangeFormat fills the same six slots with its own
			// tags.
			envelopeTags = new string[] {"STX", "BAT", "MHD", "MTR", "EOB", "END"};

			//---ARRIVAL PATTERNS ---//
			f_top("STX", HL7_BEGIN_STRUCTURE_LOCATION);
			// BAT gets only its label and tag, because f_top defines fields for STX and END alone.
			f_top("BAT", HL7_ENVELOPE_START_STRUCTURE_LOCATION);

			//---END SEGS ---//
			f_top("EOB", yes_END_ENVELOPE_LOCATION);
			f_top("END", yes_END_TRANS_LOCATION);
		}

		public override void ResetAll()
		{
			base.ResetAll();
			myParser.SetListener(null);
		}

		public override int LevelCount()
		{
			return 3;
		}

		public override void ResetParserState()
		{
			base.ResetParserState();
			myParser.Reset();
		}

		public override void ConfigureDelimiters(DelimiterSet combined_delims)
		{
			// With these delimiters a text such as STX+A:B' has '+' between fields, ':' between
			// components and an apostrophe ending the segment; ElementParser also opens a new
			// field on the '=' decimal mark, just as it does on '+'.
			combined_delims.SetElementSeparator('+');
			combined_delims.SetSegmentTerminator('\'');
			combined_delims.SetSubElementSeparator(':');
			// A NUL repetition separator only matches a NUL character in the text.
			combined_delims.SetRepetitionSeparator('\0');
			combined_delims.SetReleaseCharacter('?');
			combined_delims.SetDecimalMark('=');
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
			// The code is the plain text of field 0.
			return main.GetFieldValue(0);
		}

		public override System.String GetElementValue(Segment3 main)
		{
			// If field 1 was split into components, the first component's value is returned;
			// otherwise the field's whole text is returned, which ElementParser.EndValue stores
			// through SetCurrentSeparator.
			CompositeElement br = main.GetField(1);
			if (br.GetComponentCount() > 0)
			{
				return br.GetComponentAt(0).GetValue();
			}
			return br.GetCurrentSeparator();
		}

		public override void ApplySegment(Segment3 curSegment)
		{
			System.String segName = curSegment.GetCachedValue();

			// Only MHD changes state here; an MHD whose field 1 has fewer than two components
			// leaves the message type as it was.
			if ("MHD".Equals(segName))
			{
				CompositeElement fsf = curSegment.GetField(1);
				if (fsf.GetComponentCount() >= 2)
				{
					SetMessageType(fsf.GetComponentAt(1).GetValue());
				}
			}
		}

		public override System.String GetPrefix()
		{
			return "";
		}

		public override Segment3 ParseSegment(EdiInputSource parserReader, System.String segname_value)
		{
			return myParser_parse(parserReader, segname_value);
		}

		/// <summary>
		/// Tags without a layout, such as MHD and MTR, give null.
		/// </summary>
		public override LoopDefinition GetLoopByName(System.String c)
		{
			if ("STX".Equals(c))
			{
				return HL7_BEGIN_STRUCTURE_LOCATION;
			}
			if ("BAT".Equals(c))
			{
				return HL7_ENVELOPE_START_STRUCTURE_LOCATION;
			}
			if ("EOB".Equals(c))
			{
				return yes_END_ENVELOPE_LOCATION;
			}
			if ("END".Equals(c))
			{
				return yes_END_TRANS_LOCATION;
			}

			return null;
		}

		public override System.String GetSuffix(Segment3 main)
		{
			return "";
		}

		public override bool IsRepeatable()
		{
			return false;
		}

		public override void AssignStxLoop(Segment3 curIndex)
		{
			curIndex.Initialize(GetLoopByName("STX"));
		}

		public override void AssignBatLoop(Segment3 curIndex)
		{
			curIndex.Initialize(GetLoopByName("BAT"));
		}

		public override void WriteHeader(TransactionSet2 inLegacy, System.String messageCount, Segment3 curStructure)
		{
			// With a transaction set, the header copies the set's first child segment; without
			// one, only the tag MHD is set.
			if (inLegacy != null)
			{
				curStructure.Initialize(inLegacy.GetChildAsSegment(0));
			}
			else
			{
				curStructure.SetCachedValue("MHD");
			}
		}

		public override void Finish(Segment3 curStructure)
		{
		}

		/// **** Parse a segment as a Main Segment.  ********///
		private Segment3 myParser_parse(EdiInputSource rMainBuffer, System.String c)
		{
			// Ordinal prefix check: text not starting with STX throws error 1099 before the parser
			// is touched.
			if (!c.StartsWith("STX", System.StringComparison.Ordinal))
			{
				throw new PgpException(1099, "Could not locate STX segment. Make sure the Encoding set matches the document encoding.");
			}

			DelimiterSet di = GetDelimiters();
			// ResetState also clears the parser's loop definition, so the STX layout must be set
			// after it, not before.
			myParser.ResetState();
			myParser.SetDelimiters(di);
			myParser.SetLoopDefinition(GetLoopByName("STX"));
			myParser.ProcessText(rMainBuffer, c);
			// Flush completes a segment that is still open because the text ended without a
			// segment terminator; without it GetLastSegment would return a previous result or
			// null.
			myParser.Flush();
			return myParser.GetLastSegment();
		}

		private void f_top(System.String name, LoopDefinition curLocation)
		{
			curLocation.SetLabel(name);
			curLocation.SetTag(name);

			if ("STX".Equals(name))
			{
				curLocation.AddComposite("STX1", false);
				// Composite definitions are fetched by position, so each index must match the
				// order of the AddComposite calls before it: STX1 is 0, STX2 is 1, and so on.
				SchemaGroup l1 = curLocation.GetCompositeDefinition(0);
				l1.AddElement(1, 0, -1, false);
				l1.AddElement(3, 1, 1, false);
				curLocation.AddComposite("STX2", false);
				SchemaGroup l2 = curLocation.GetCompositeDefinition(1);
				l2.AddElement(3, 0, -1, true);
				l2.AddElement(3, 0, -1, true);
				curLocation.AddComposite("STX3", false);
				SchemaGroup l3 = curLocation.GetCompositeDefinition(2);
				l3.AddElement(3, 0, -1, false);
				l3.AddElement(3, 0, -1, true);
				curLocation.AddComposite("STX4", false);
				SchemaGroup l4 = curLocation.GetCompositeDefinition(3);
				l4.AddElement(5, 6, 6, false);
				l4.AddElement(6, 6, 6, true);
				// A true last argument sets the field's minimum occurrence to 0, so STX6 to STX8
				// become optional while STX5 keeps the default occurrence.
				curLocation.AddOptionalField("STX5", 3, 0, -1, false);
				curLocation.AddOptionalField("STX6", 3, 0, -1, true);
				curLocation.AddOptionalField("STX7", 3, 0, -1, true);
				curLocation.AddOptionalField("STX8", 3, 1, 1, true);
			}
			else if (!Hl7Utilities.EqualsNullSafe(name, "BAT") && !Hl7Utilities.EqualsNullSafe(name, "EOB") && Hl7Utilities.EqualsNullSafe(name, "END"))
			{
				// One non-optional field of type 4, with length 1 to 5.
				curLocation.AddField("END1", 4, 1, 5);
			}
		}
	}
}
