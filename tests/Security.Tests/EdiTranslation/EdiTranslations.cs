using System;
using System.Xml;
using Xunit;
using JsonDocument = System.Text.Json.JsonDocument;

namespace Security.Tests
{
	/// <summary>
	/// Runs a translator (given as its wrapper's calls: text, input format, output format) from
	/// EDI to XML and to JSON and each back, and hands out the XML and JSON read by .NET.
	/// </summary>
	internal static class EdiTranslations
	{
		internal static void RoundTrip(Func<string, int, int, string> translate, string edi, int ediFormat, out XmlDocument xml, out JsonDocument json)
		{
			string xmlText = translate(edi, ediFormat, 0);
			Assert.Equal(edi, translate(xmlText, 0, ediFormat));
			string jsonText = translate(edi, ediFormat, 1);
			Assert.Equal(edi, translate(jsonText, 1, ediFormat));
			xml = new XmlDocument { PreserveWhitespace = true };
			xml.LoadXml(xmlText);
			json = JsonDocument.Parse(jsonText);
		}

		internal static string Text(XmlDocument xml, string element, int index)
		{
			return xml.GetElementsByTagName(element)[index].InnerText;
		}
	}
}
