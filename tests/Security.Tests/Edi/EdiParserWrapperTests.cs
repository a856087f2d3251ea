using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class EdiParserWrapperTests
	{
		internal const string Interchange = "UNA:+.? '\nUNB+UNOA:3+SENDER+RECEIVER+240101:1200+1'\n" +
			"UNH+1+INVOIC:D:96A:UN'\nBGM+380+INV1+9'\nDTM+137:20240101:102'\nLIN+1++ITEM1:IN'\nQTY+47:2'\nUNS+S'\nMOA+77:1000'\nUNT+8+1'\n" +
			"UNH+2+INVOIC:D:96A:UN'\nBGM+380+INV2+9'\nDTM+137:20240102:102'\nUNS+S'\nMOA+77:2000'\nUNT+6+2'\n" +
			"UNZ+2+1'\n";

		/// <summary>
		/// Parses EDIFACT text with the INVOIC schema; IGroupSender gets validation errors as
		/// OnExtendedEvent and each message start as OnDataReceived.
		/// </summary>
		internal static EdiEvents Read(string text, out string documentNumber)
		{
			EdiEvents events;
			using (EdiParserWrapper parser = new EdiParserWrapper(EdiEvents.Listen<IGroupSender>(out events)))
			{
				// LoadFromString loads the schema, SetSenderId sets the input, Validate parses it
				// and Reset checks that nothing was left open; SetDelimiterSet selects by XPath and GetElementValue reads an element.
				parser.LoadFromString(EdiEvents.Schema("EDIFACT", "D96A_INVOIC"));
				parser.SetSenderId(text);
				parser.Validate();
				parser.Reset();
				parser.SetDelimiterSet("/IX/TX[2]/BGM");
				documentNumber = parser.GetElementValue(1);
			}
			return events;
		}

		[Fact]
		public void ReadsBothMessagesWithoutErrors()
		{
			string documentNumber;
			EdiEvents events = Read(Interchange, out documentNumber);
			Assert.Empty(events.Named("OnExtendedEvent"));
			Assert.Empty(events.Named("OnWarning"));
			Assert.Equal(2, events.Named("OnDataReceived").Length);
			Assert.StartsWith("OnRecordChanged|UNZ|1|", events.Calls[events.Calls.Count - 1]);
			Assert.Equal("INV2", documentNumber);
		}

		[Fact]
		public void ReportsEmptyRequiredComponent()
		{
			string documentNumber;
			EdiEvents events = Read(Interchange.Replace("DTM+137:20240102", "DTM+:20240102"), out documentNumber);
			Assert.Contains("OnExtendedEvent|11|Value for field DTM0101 has length (0) outside of range [1,3].|12|DTM|000|8|4|1", events.Calls);
		}

		[Fact]
		public void ReadsAnEmptyCompositeElement()
		{
			EdiEvents events;
			using (EdiParserWrapper parser = new EdiParserWrapper(EdiEvents.Listen<IGroupSender>(out events)))
			{
				parser.LoadFromString(EdiEvents.Schema("EDIFACT", "D96A_INVOIC"));
				parser.SetSenderId(Interchange.Replace("BGM+380+INV2+9", "BGM++INV2+9"));
				parser.Validate();
				parser.SetDelimiterSet("/IX/TX[2]/BGM");
				// BGM01 is the composite C002, empty here: GetSegmentTag reads its current component
				// value and GetElementValue its current display value.
				Assert.Equal("", parser.GetSegmentTag(0));
				Assert.Equal("", parser.GetElementValue(0));
				Assert.Equal("INV2", parser.GetElementValue(1));
			}
		}
	}
}
