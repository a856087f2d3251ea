using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class OutputWriterTests
	{
		[Fact]
		public void WritesMessagesThatEdiSettingsReadsBack()
		{
			using (OutputWriter writer = new OutputWriter())
			{
				// AppendText loads the schema and SetPath starts the interchange (STX) with the
				// message version; WriteLine starts a message, ProcessLine a segment, ParseText an
				// element, and Unlock, EncodeText and Commit a composite. Abort ends a message with
				// MTR and Finish the interchange with END.
				writer.AppendText(EdiEvents.Schema("TRADACOMS", "9_INVOIC"));
				writer.SetPath("9");
				Composite(writer, "ANA", "1");
				Composite(writer, "5000000000000", "SENDER");
				Composite(writer, "5010000000000", "RECEIVER");
				Composite(writer, "240101", "120000");
				writer.ParseText("REF1");
				for (int i = 1; i <= 2; i++)
				{
					writer.WriteLine("INVOIC");
					writer.ParseText("" + i);
					Composite(writer, "INVOIC", "9");
					writer.ProcessLine("CLO");
					Composite(writer, "5010000000001", "LOC1");
					writer.ProcessLine("IRF");
					writer.ParseText("INV" + i);
					writer.ParseText("24010" + i);
					writer.ProcessLine("ILDLoop/ILD");
					foreach (string value in new[] { "1", "1", "2", "500" })
					{
						writer.ParseText(value);
					}
					writer.ProcessLine("TLR");
					writer.ParseText("1000");
					writer.ParseText("1000");
					writer.Abort();
				}
				writer.Finish();

				string text = Encoding.ASCII.GetString(writer.GetBytes());
				string message = "MHD={0}+INVOIC:9'CLO=5010000000001:LOC1'IRF=INV{0}+24010{0}'ILD=1+1+2+500'TLR=1000+1000'MTR=6'";
				Assert.Equal("STX=ANA:1+5000000000000:SENDER+5010000000000:RECEIVER+240101:120000+REF1'" + string.Format(message, 1) + string.Format(message, 2) + "END=2'", text);
				string invoiceNumber;
				EdiEvents events = EdiSettingsTests.Read(text, out invoiceNumber);
				Assert.Empty(events.Named("DialFullProgress"));
				Assert.Equal("INV2", invoiceNumber);
			}
		}

		static void Composite(OutputWriter writer, params string[] components)
		{
			writer.Unlock();
			foreach (string component in components)
			{
				writer.EncodeText(component);
			}
			writer.Commit();
		}
	}
}
