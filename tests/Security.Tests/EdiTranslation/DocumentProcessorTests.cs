using System.Xml;
using Ixvazo;
using Xunit;
using JsonDocument = System.Text.Json.JsonDocument;

namespace Security.Tests
{
	public class DocumentProcessorTests
	{
		/// <summary>
		/// DocumentProcessor translates HL7 (6) to and from XML (0) and JSON (1): Load loads the
		/// schema, SetFormat and SetEncoding are the input and output formats, SetTitle the input
		/// text, Validate translates and GetAuthor is the output text.
		/// </summary>
		static string Translate(string text, int from, int to)
		{
			using (DocumentProcessor translator = new DocumentProcessor())
			{
				translator.Load(EdiEvents.Schema("HL7", "2.5_ADT_A01"));
				// HL7 segments end with their own CR; JSON output asks for a line ending.
				translator.SetLineEnding(to == 6 ? 0 : 1);
				translator.SetFormat(from);
				translator.SetEncoding(to);
				translator.SetTitle(text);
				translator.Validate();
				return translator.GetAuthor();
			}
		}

		[Fact]
		public void TranslatesHl7ToXmlAndJsonAndBack()
		{
			XmlDocument xml;
			JsonDocument json;
			EdiTranslations.RoundTrip(Translate, EdiParser2Tests.Messages, 6, out xml, out json);
			Assert.Equal("MSG00002", EdiTranslations.Text(xml, "MSH.10", 1));
			Assert.Equal("A01", EdiTranslations.Text(xml, "MSG.2", 0));
			Assert.Equal("JANE", json.RootElement.GetProperty("transactionsets")[1].GetProperty("segments")[1]
				.GetProperty("PID.5").GetProperty("PID.5.2").GetProperty("value").GetString());
		}
	}
}
