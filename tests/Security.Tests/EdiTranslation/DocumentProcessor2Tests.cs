using System.Xml;
using Ixvazo;
using Xunit;
using JsonDocument = System.Text.Json.JsonDocument;

namespace Security.Tests
{
	public class DocumentProcessor2Tests
	{
		/// <summary>
		/// DocumentProcessor2 translates fixed-width EDI (5, IXS/TXS envelopes built around the
		/// records) to and from XML (0) and JSON (1): SetFilePath loads the schema, ResolveAlias sets
		/// a configuration, SetFormatCode and SetLayoutCode are the input and output formats,
		/// SetRootName the input text, Flush translates and GetCaseLabel is the output text.
		/// </summary>
		static string Translate(string text, int from, int to)
		{
			using (DocumentProcessor2 translator = new DocumentProcessor2())
			{
				translator.SetFilePath(EdiEvents.Schema("VDA", "01_511"));
				// Records are padded with spaces, so XML keeps its whitespace.
				translator.ResolveAlias("PreserveWhitespace=true");
				translator.SetNewLineMode(3);
				translator.SetFormatCode(from);
				translator.SetLayoutCode(to);
				translator.SetRootName(text);
				translator.Flush();
				return translator.GetCaseLabel();
			}
		}

		[Fact]
		public void TranslatesFixedWidthToXmlAndJsonAndBack()
		{
			XmlDocument xml;
			JsonDocument json;
			EdiTranslations.RoundTrip(Translate, EdiInterchangeTests.Schedules, 5, out xml, out json);
			Assert.Equal("00003", EdiTranslations.Text(xml, "CtrlNum", 1));
			Assert.Equal("MATERIAL-B", EdiTranslations.Text(xml, "_512.06", 1).Trim());
			Assert.Equal("240215", json.RootElement.GetProperty("transactionsets")[1].GetProperty("segments")[1]
				.GetProperty("_512.05").GetProperty("value").GetString());
		}
	}
}
