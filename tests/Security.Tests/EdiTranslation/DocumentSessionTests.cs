using System.Xml;
using Ixvazo;
using Xunit;
using JsonDocument = System.Text.Json.JsonDocument;

namespace Security.Tests
{
	public class DocumentSessionTests
	{
		/// <summary>
		/// DocumentSession translates TRADACOMS (4) to and from XML (0) and JSON (1): AppendText
		/// loads the schema, SetFormatCode and SetFlags are the input and output formats, SetText
		/// the input text, Flush translates and GetEncoding is the output text.
		/// </summary>
		static string Translate(string text, int from, int to)
		{
			using (DocumentSession translator = new DocumentSession())
			{
				translator.AppendText(EdiEvents.Schema("TRADACOMS", "9_INVOIC"));
				translator.SetLineEnding(2);
				translator.SetFormatCode(from);
				translator.SetFlags(to);
				translator.SetText(text);
				translator.Flush();
				return translator.GetEncoding();
			}
		}

		[Fact]
		public void TranslatesTradacomsToXmlAndJsonAndBack()
		{
			XmlDocument xml;
			JsonDocument json;
			EdiTranslations.RoundTrip(Translate, EdiSettingsTests.Interchange, 4, out xml, out json);
			Assert.Equal("INV2", EdiTranslations.Text(xml, "IRF01", 1));
			Assert.Equal("LOC1", EdiTranslations.Text(xml, "CLO0102", 0));
			Assert.Equal("250", json.RootElement.GetProperty("transactionsets")[0].GetProperty("segments")[3]
				.GetProperty("ILDLoop")[0].GetProperty("ILD04").GetProperty("value").GetString());
		}
	}
}
