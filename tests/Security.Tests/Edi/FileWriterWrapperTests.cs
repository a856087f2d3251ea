using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class FileWriterWrapperTests
	{
		[Fact]
		public void WritesEscapedMessagesThatEdiParserWrapperReadsBack()
		{
			using (FileWriterWrapper writer = new FileWriterWrapper())
			{
				// WriteText loads the schema and SetCorrelationId starts the interchange (its
				// version picks the schema; UNA comes first). SetTrailerValue starts a message,
				// SetHeaderValue a segment and SetBodyValue an element; Close, SetFooterValue and
				// Seek write a composite. Rewind and Commit write the UNT and UNZ trailers.
				writer.WriteText(EdiEvents.Schema("EDIFACT", "D96A_INVOIC"));
				writer.SetCorrelationId("D96A");
				Composite(writer, "UNOA", "3");
				Composite(writer, "SENDER");
				Composite(writer, "RECEIVER");
				Composite(writer, "240101", "1200");
				writer.SetBodyValue("1");
				for (int i = 1; i <= 2; i++)
				{
					writer.SetTrailerValue("INVOIC");
					writer.SetBodyValue("" + i);
					writer.SetHeaderValue("BGM");
					Composite(writer, "380");
					// The second number holds the element separator and the release character.
					writer.SetBodyValue(i == 1 ? "INV1" : "IN+V2?");
					writer.SetHeaderValue("DTM");
					Composite(writer, "137", "20240101", "102");
					writer.SetHeaderValue("UNS");
					writer.SetBodyValue("S");
					writer.SetHeaderValue("MOA");
					Composite(writer, "77", "1000");
					writer.Rewind();
				}
				writer.Commit();

				string text = Encoding.ASCII.GetString(writer.GetBytes());
				string message = "BGM+380+{0}'DTM+137:20240101:102'UNS+S'MOA+77:1000'";
				Assert.Equal("UNA:+.?*'UNB+UNOA:3+SENDER+RECEIVER+240101:1200+1'" +
					"UNH+1+INVOIC:D:96A:UN'" + string.Format(message, "INV1") + "UNT+6+1'" +
					"UNH+2+INVOIC:D:96A:UN'" + string.Format(message, "IN?+V2??") + "UNT+6+2'UNZ+2+1'", text);
				string documentNumber;
				EdiEvents events = EdiParserWrapperTests.Read(text, out documentNumber);
				Assert.Empty(events.Named("OnExtendedEvent"));
				Assert.Equal("IN+V2?", documentNumber);
			}
		}

		static void Composite(FileWriterWrapper writer, params string[] components)
		{
			writer.Close();
			foreach (string component in components)
			{
				writer.SetFooterValue(component);
			}
			writer.Seek();
		}
	}
}
