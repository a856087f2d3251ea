using System.Collections.Generic;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class StreamWriterAdapterTests
	{
		[Fact]
		public void WritesFixedWidthRecordsThatEdiInterchangeReadsBack()
		{
			using (StreamWriterAdapter writer = new StreamWriterAdapter())
			{
				// SetOutputPath loads the schema, SetNewLineCode(3) ends each record with CRLF and
				// SetSchemaPath starts the interchange with the record version. SetTargetPath
				// starts a message, SetSchemaSource a record and SetBaseText writes an element,
				// padded to its length; FinishWriter and DisposeWriter end message and interchange.
				writer.SetOutputPath(EdiEvents.Schema("VDA", "01_511"));
				writer.SetNewLineCode(3);
				writer.SetSchemaPath("01");
				// Elements left short are padded; the filler element takes one space.
				writer.SetTargetPath("511");
				Record(writer, "511", "01", "CUST00001", "SUPP00001", "00001", "00002", "240101", " ");
				Record(writer, "512", "01", "P01", "000000001", "240115", "MATERIAL-A", " ");
				Record(writer, "512", "01", "P01", "000000002", "240122", "MATERIAL-B", " ");
				Record(writer, "519", "01", "0000001", "0000002", " ");
				writer.FinishWriter();
				writer.SetTargetPath("511");
				Record(writer, "511", "01", "CUST00001", "SUPP00001", "00002", "00003", "240201", " ");
				Record(writer, "512", "01", "P01", "000000003", "240215", "MATERIAL-C", " ");
				Record(writer, "519", "01", "0000001", "0000001", " ");
				writer.FinishWriter();
				writer.DisposeWriter();

				string text = Encoding.ASCII.GetString(writer.GetContentBytes());
				Assert.Equal(EdiInterchangeTests.Schedules, text);
				List<string> messages;
				string material;
				Assert.Empty(EdiInterchangeTests.Read(text, out messages, out material));
				Assert.Equal(2, messages.Count);
				Assert.Equal("MATERIAL-B", material);
			}
		}

		static void Record(StreamWriterAdapter writer, string tag, params string[] elements)
		{
			writer.SetSchemaSource(tag);
			foreach (string element in elements)
			{
				writer.SetBaseText(element);
			}
		}
	}
}
