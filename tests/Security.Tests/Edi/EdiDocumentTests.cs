using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class EdiDocumentTests
	{
		[Fact]
		public void ReadsX12IntoEventsAndDomSelectedByXPath()
		{
			EdiEvents events;
			using (EdiDocument document = new EdiDocument(EdiEvents.Listen<ITopicSender>(out events)))
			{
				// Load reads the schema, SetSenderId sets the input text, Commit parses it and
				// Validate checks that no segment or envelope was left open.
				document.Load(EdiEvents.Schema("X12", "004010_810"));
				document.SetSenderId(DocumentParserTests.Interchange);
				document.Commit();
				document.Validate();

				Assert.Empty(events.Named("OnRecordRead"));
				Assert.Empty(events.Named("OnError"));
				Assert.Equal(2, events.Named("OnHeaderRead").Length);
				Assert.StartsWith("OnEnvelopeEnd|ISA|000000001|", events.Calls[0]);

				// SetDocumentName selects a node by XPath; GetItemCode reads an element's value.
				document.SetDocumentName("/IX/FG/TX[1]/IT1Loop[2]/IT1");
				Assert.Equal("IT1", document.GetPath());
				Assert.Equal("TRANSACTION_SEGMENT", document.GetKindName());
				Assert.Equal(3, document.GetItemCount());
				Assert.Equal("3", document.GetItemCode(1));
				Assert.Equal("R", document.GetItemTag(1));
				document.SetDocumentName("/IX/FG/TX[2]/BIG");
				Assert.Equal("INV2", document.GetItemCode(1));
				Assert.True(document.Exists("/IX/FG/TX[2]/IT1Loop/IT1"));
				Assert.False(document.Exists("/IX/FG/TX[3]"));
			}
		}

		[Fact]
		public void FieldPredicateWithoutValueMatchesAnyValue()
		{
			using (EdiDocument document = new EdiDocument())
			{
				document.Load(EdiEvents.Schema("X12", "004010_810"));
				document.SetSenderId(DocumentParserTests.Interchange);
				document.Commit();

				// A predicate that names only a field selects the first segment that has that field.
				document.SetDocumentName("/IX/FG/TX[1]/IT1Loop/IT1[IT102]");
				Assert.Equal("2", document.GetItemCode(1));
			}
		}

		[Fact]
		public void SelectedStandardReadsEdifactAndReportsWrongControlNumber()
		{
			EdiEvents events;
			using (EdiDocument document = new EdiDocument(EdiEvents.Listen<ITopicSender>(out events)))
			{
				document.SetStandard("EDIFACT");
				document.Load(EdiEvents.Schema("EDIFACT", "D96A_INVOIC"));
				document.SetSenderId(EdiParserWrapperTests.Interchange.Replace("UNT+6+2'", "UNT+6+3'"));
				document.Commit();
				document.Validate();

				Assert.Equal("EDIFACT", document.GetStandard());
				Assert.Equal("OnRecordRead|6|UNT02 has an invalid control number. Expected value was: 2|15|UNT|000|8|7|0", Assert.Single(events.Named("OnRecordRead")));
				document.SetDocumentName("/IX/TX[2]/BGM");
				Assert.Equal("INV2", document.GetItemCode(1));
			}
		}
	}
}
