using Ixvazo;
using Xunit;
using JsonElement = System.Text.Json.JsonElement;

namespace Security.Tests
{
	public class TokenReaderParseTests
	{
		const string Document = "{\"name\":\"Ada \\\"L\\\"\",\"born\":1815,\"tags\":[true,null,\"x\"],\"o\":{\"k\":\"v\"}}";

		[Fact]
		public void ParsesJsonIntoEventsAndDom()
		{
			EdiEvents events;
			using (TokenReader json = new TokenReader(EdiEvents.Listen<ILifecycle>(out events)))
			using (System.Text.Json.JsonDocument reference = System.Text.Json.JsonDocument.Parse(Document))
			{
				// SetAllowTrailing builds the DOM, SetCurrentValue is the input text and PopScope
				// parses it (JsonWriter over JsonDocument).
				json.SetAllowTrailing(true);
				json.SetCurrentValue(Document);
				json.PopScope();
				// OnEndObject starts the document and OnNull ends it; OnRaw starts an element,
				// OnString carries a value's text and OnPropertyName ends the element.
				Assert.Equal(new[] { "OnEndObject|", "OnRaw|json", "OnRaw|name", "OnString|\"Ada \\\"L\\\"\"", "OnPropertyName|name" }, events.Calls.GetRange(0, 5));
				Assert.Equal("OnNull|", events.Calls[events.Calls.Count - 1]);

				// SetEscaped selects by XPath: GetTokenType is the selected element's type,
				// GetPrefix its value, GetLiteral its JSON text, GetSource its name and GetEscaped
				// its parent's name.
				JsonElement root = reference.RootElement;
				json.SetEscaped("/json/tags/[3]");
				Assert.Equal(2, json.GetTokenType());
				Assert.Equal(root.GetProperty("tags")[2].GetRawText(), json.GetPrefix());
				Assert.Equal(json.GetPrefix(), json.GetLiteral());
				json.SetEscaped("/json/o/k");
				Assert.Equal("\"k\":" + root.GetProperty("o").GetProperty("k").GetRawText(), json.GetLiteral());
				Assert.Equal("k", json.GetSource());
				Assert.Equal("o", json.GetEscaped());
				json.SetEscaped("/json/born");
				Assert.Equal(3, json.GetTokenType());
				Assert.Equal(root.GetProperty("born").GetRawText(), json.GetPrefix());
				json.SetEscaped("/json/tags");
				Assert.Equal(1, json.GetTokenType());
				Assert.Equal(root.GetProperty("tags").GetArrayLength(), json.GetItemCount());
			}
		}

		[Fact]
		public void StreamsBareTopLevelValue()
		{
			EdiEvents events;
			using (TokenReader json = new TokenReader(EdiEvents.Listen<ILifecycle>(out events)))
			{
				// SetAllowTrailing(false) builds no DOM, so the events stream as parsed.
				json.SetAllowTrailing(false);
				json.SetCurrentValue("42");
				json.PopScope();
				Assert.Equal(new[] { "OnEndObject|", "OnString|42", "OnNull|" }, events.Calls);
			}
		}

		[Fact]
		public void ReportsMalformedJsonAndUnknownPath()
		{
			using (TokenReader json = new TokenReader())
			{
				json.SetAllowTrailing(true);
				json.SetCurrentValue("{\"a\":[1,2}");
				Assert.Contains("Invalid JSON markup.", Assert.Throws<CryptoException>(() => json.PopScope()).Message);
				// ReadFooter resets the parser for the next document.
				json.ReadFooter();
				json.SetCurrentValue(Document);
				json.PopScope();
				Assert.Contains("Invalid XPath.", Assert.Throws<CryptoException>(() => json.SetEscaped("/json/none")).Message);
			}
		}
	}
}
