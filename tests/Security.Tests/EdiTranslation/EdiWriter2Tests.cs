using System.Xml;
using Ixvazo;
using Xunit;
using JsonDocument = System.Text.Json.JsonDocument;

namespace Security.Tests
{
	public class EdiWriter2Tests
	{
		/// <summary>
		/// EdiWriter2 translates X12 (3) to and from XML (0) and JSON (1): SetFileAlias loads the
		/// schema, GetValueOf sets a configuration, SetOutputFormat and SetWriterMode are the input
		/// and output formats, SetFilePath the input text, Close translates and GetHeader is the
		/// output text.
		/// </summary>
		static string Translate(string text, int from, int to, params string[] settings)
		{
			using (EdiWriter2 translator = new EdiWriter2())
			{
				translator.SetFileAlias(EdiEvents.Schema("X12", "004010_810"));
				// ISA elements are padded to their length, so XML keeps its whitespace.
				translator.GetValueOf("PreserveWhitespace=true");
				foreach (string setting in settings)
				{
					translator.SetComment(setting);
				}
				translator.SetLineEnding(2);
				translator.SetOutputFormat(from);
				translator.SetWriterMode(to);
				translator.SetFilePath(text);
				translator.Close();
				return translator.GetHeader();
			}
		}

		[Fact]
		public void TranslatesX12ToXmlAndJsonAndBack()
		{
			XmlDocument xml;
			JsonDocument json;
			EdiTranslations.RoundTrip((text, from, to) => Translate(text, from, to), DocumentParserTests.Interchange, 3, out xml, out json);
			Assert.Equal("          ", EdiTranslations.Text(xml, "ISA02", 0));
			Assert.Equal("INV2", EdiTranslations.Text(xml, "BIG02", 1));
			Assert.Equal("7", EdiTranslations.Text(xml, "IT102", 2));
			Assert.Equal("INV2", json.RootElement.GetProperty("functionalgroups")[0].GetProperty("transactionsets")[1]
				.GetProperty("segments")[0].GetProperty("BIG02").GetProperty("value").GetString());
		}

		[Fact]
		public void RenamedSegmentIsNamedBackInEdi()
		{
			// SetComment adds a renaming rule; the XML element keeps the EDI name in SegmentName.
			string xml = Translate(DocumentParserTests.Interchange, 3, 0, "BIG:Invoice");
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			Assert.Equal("BIG", ((XmlElement)doc.GetElementsByTagName("Invoice")[0]).GetAttribute("SegmentName"));
			Assert.Equal(DocumentParserTests.Interchange, Translate(xml, 0, 3));
		}

		[Fact]
		public void RefusesTranslationsWithoutEdi()
		{
			CryptoException error = Assert.Throws<CryptoException>(() => Translate("<Interchange/>", 0, 1));
			Assert.Contains("Translation between JSON and XML is not supported.", error.Message);
			error = Assert.Throws<CryptoException>(() => Translate(DocumentParserTests.Interchange, 3, 3));
			Assert.Contains("InputFormat and OutputFormat must be different.", error.Message);
		}

		[Fact]
		public void ReportsIncompleteDocuments()
		{
			string text = DocumentParserTests.Interchange;
			CryptoException error = Assert.Throws<CryptoException>(() => Translate(text.Substring(0, text.IndexOf("SE*6")), 3, 0));
			Assert.Contains("Document contains an open transaction set.", error.Message);
			error = Assert.Throws<CryptoException>(() => Translate(text + "ST*810", 3, 1));
			Assert.Contains("Document contains incomplete segments.", error.Message);
		}

		[Fact]
		public void ElementDefinitionsWithOtherCodesDiffer()
		{
			SimpleElement invoiceType = new SimpleElement();
			invoiceType.Reset("BIG07");
			invoiceType.AddValue("CN");
			SimpleElement other = new SimpleElement();
			other.Reset("BIG07");
			other.AddValue("DI");
			Assert.False(invoiceType.IsEqualTo(other));
			other.Reset("BIG07");
			other.AddValue("CN");
			Assert.True(invoiceType.IsEqualTo(other));
		}
	}
}
