using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class OutputFileTests
	{
		[Fact]
		public void WritesInterchangeThatDocumentParserReadsBack()
		{
			using (OutputFile writer = new OutputFile())
			{
				// SetName loads the schema. SetDirectory starts the interchange (its version
				// picks the schema), Compact the group, SetGroupName a transaction, SetComment a
				// segment (a path inside loops) and SetKey an element; Flush, BeginWrite and
				// EndWrite end the transaction, group and interchange with their trailers.
				writer.SetName(EdiEvents.Schema("X12", "004010_810"));
				writer.SetDirectory("004010");
				foreach (string value in new[] { "00", "          ", "00", "          ", "ZZ", "SENDER         ", "ZZ", "RECEIVER       ", "240101", "1200", "U", "00401", "000000001", "0", "T", ">" })
				{
					writer.SetKey(value);
				}
				writer.Compact();
				foreach (string value in new[] { "IN", "SENDER", "RECEIVER", "20240101", "1200", "1", "X", "004010" })
				{
					writer.SetKey(value);
				}
				for (int i = 1; i <= 2; i++)
				{
					writer.SetGroupName("810");
					writer.SetKey("810");
					writer.SetKey("000" + i);
					writer.SetComment("BIG");
					writer.SetKey("2024010" + i);
					writer.SetKey("INV" + i);
					writer.SetComment("IT1Loop/IT1");
					writer.SetKey("1");
					writer.SetKey("" + (5 * i));
					writer.SetKey("EA");
					writer.SetComment("TDS");
					writer.SetKey(i + "000");
					writer.Flush();
				}
				writer.BeginWrite();
				writer.EndWrite();

				string text = Encoding.ASCII.GetString(writer.GetContent());
				Assert.Equal(DocumentParserTests.Interchange.Replace("\n", "").Replace("IT1*1*2*EA~IT1*2*3*EA~", "IT1*1*5*EA~").Replace("SE*6", "SE*5").Replace("*7*EA", "*10*EA"), text);
				EdiEvents events = DocumentParserTests.Read(text);
				Assert.Empty(events.Named("OnDetail"));
				Assert.Equal(2, events.Named("OnWarning").Length);
			}
		}

		[Fact]
		public void RefusesTransactionWhileInterchangeHasNoControlNumber()
		{
			using (OutputFile writer = new OutputFile())
			{
				writer.SetName(EdiEvents.Schema("X12", "004010_810"));
				writer.SetDirectory("004010");
				CryptoException error = Assert.Throws<CryptoException>(() => writer.SetGroupName("810"));
				Assert.Equal("Segment ISA does not have a value for field Control Number", error.Message);
			}
		}
	}
}
