using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class FileDocumentWriterTests
	{
		[Fact]
		public void WritesMessagesThatEdiParser2ReadsBack()
		{
			using (FileDocumentWriter writer = new FileDocumentWriter())
			{
				// Append loads the schema and Open starts the batch with the version. Insert starts a message with its MSH, Seek a
				// segment, Remove writes an element and Unlock an empty one; Pause, Replace and
				// Begin write a composite. Reset ends a message and Close the batch.
				writer.Append(EdiEvents.Schema("HL7", "2.5_ADT_A01"));
				writer.Open("2.5");
				for (int i = 1; i <= 2; i++)
				{
					writer.Insert("ADT_A01");
					writer.Remove("|");
					writer.Remove("^~\\&");
					Composite(writer, "SENDAPP");
					writer.Unlock();
					writer.Unlock();
					writer.Unlock();
					Composite(writer, "20240101120000");
					writer.Unlock();
					Composite(writer, "ADT", "A01");
					writer.Remove("MSG0000" + i);
					Composite(writer, "P");
					Composite(writer, "2.5");
					writer.Seek("EVN");
					writer.Remove("A01");
					writer.Remove("20240101120000");
					writer.Seek("PID");
					writer.Remove("1");
					writer.Unlock();
					Composite(writer, "12345", "", "", "HOSP", "MR");
					writer.Unlock();
					Composite(writer, "DOE", "JOHN");
					writer.Seek("PV1");
					writer.Remove("1");
					writer.Remove(i == 1 ? "I" : "O");
					writer.Reset();
				}
				writer.Close();

				string text = Encoding.ASCII.GetString(writer.GetBytes());
				string message = "MSH|^~\\&|SENDAPP||||20240101120000||ADT^A01|MSG0000{0}|P|2.5\rEVN|A01|20240101120000\rPID|1||12345^^^HOSP^MR||DOE^JOHN\rPV1|1|{1}\r";
				Assert.Equal(string.Format(message, 1, "I") + string.Format(message, 2, "O"), text);
				string controlId;
				EdiEvents events = EdiParser2Tests.Read(text, out controlId);
				Assert.Empty(events.Named("OnInterchangeHeader"));
				Assert.Equal(2, events.Named("OnError").Length);
				Assert.Equal("MSG00002", controlId);
			}
		}

		static void Composite(FileDocumentWriter writer, params string[] components)
		{
			writer.Pause();
			foreach (string component in components)
			{
				writer.Replace(component);
			}
			writer.Begin();
		}
	}
}
