using System.Xml;
using Ixvazo;
using Xunit;
using JsonDocument = System.Text.Json.JsonDocument;

namespace Security.Tests
{
	public class DocumentParserWrapperTests
	{
		/// <summary>
		/// DocumentParserWrapper translates EDIFACT (2) to and from XML (0) and JSON (1):
		/// LoadFromString loads the schema, SetNewlineMode sets the line ending, SetDocumentFormat
		/// and SetTokenCount are the input and output formats, SetInputPath the input text, Flush
		/// translates and GetEncodingName is the output text.
		/// </summary>
		static string Translate(string text, int from, int to)
		{
			using (DocumentParserWrapper translator = new DocumentParserWrapper())
			{
				translator.LoadFromString(EdiEvents.Schema("EDIFACT", "D96A_INVOIC"));
				translator.SetNewlineMode(2);
				translator.SetDocumentFormat(from);
				translator.SetTokenCount(to);
				translator.SetInputPath(text);
				translator.Flush();
				return translator.GetEncodingName();
			}
		}

		[Fact]
		public void TranslatesEdifactToXmlAndJsonAndBack()
		{
			XmlDocument xml;
			JsonDocument json;
			// The document number carries an escaped '+', written back with the release character.
			string edi = EdiParserWrapperTests.Interchange.Replace("INV2", "INV?+2");
			EdiTranslations.RoundTrip(Translate, edi, 2, out xml, out json);
			Assert.Equal(":+.? '", ((XmlElement)xml.DocumentElement).GetAttribute("Delimiters"));
			Assert.Equal("INV+2", EdiTranslations.Text(xml, "BGM02", 1));
			Assert.Equal("20240102", EdiTranslations.Text(xml, "DTM0102", 1));
			Assert.Equal("ITEM1", json.RootElement.GetProperty("transactionsets")[0].GetProperty("segments")[2]
				.GetProperty("LINLoop")[0].GetProperty("LIN03").GetProperty("LIN0301").GetProperty("value").GetString());
		}

		[Fact]
		public void GeneratesSchemaFileForEdifactToJson()
		{
			// SetInputData writes the XSD of the loaded schema for the chosen formats.
			string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".xsd");
			try
			{
				using (DocumentParserWrapper translator = new DocumentParserWrapper())
				{
					translator.LoadFromString(EdiEvents.Schema("EDIFACT", "D96A_INVOIC"));
					translator.SetDocumentFormat(2);
					translator.SetTokenCount(1);
					translator.SetInputData(path);
				}
				XmlDocument xsd = new XmlDocument();
				xsd.Load(path);
				Assert.Equal("schema", xsd.DocumentElement.LocalName);
				Assert.Contains("name=\"BGM\"", xsd.OuterXml);
			}
			finally
			{
				System.IO.File.Delete(path);
			}
		}
	}
}
