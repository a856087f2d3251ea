using Ixvazo;
using Xunit;
using JsonDocument = System.Text.Json.JsonDocument;
using JsonElement = System.Text.Json.JsonElement;

namespace Security.Tests
{
	public class TokenReaderTests
	{
		[Fact]
		public void WrittenJsonParsesWithSystemTextJson()
		{
			using (TokenReader json = new TokenReader())
			{
				// Rewind/SkipValue open and close an object, Reset/SkipToken an array;
				// MergeToken writes a property and ExpectToken a value (2 string, 3 number,
				// 4 boolean, 5 null).
				json.Rewind();
				json.MergeToken("name", "Ada \"Countess\" \\ Lovelace\n", 2);
				json.MergeToken("born", "1815", 3);
				json.PushName("tags");
				json.Reset();
				json.ExpectToken("TRUE", 4);
				json.ExpectToken("", 5);
				json.ExpectToken("caf\u00e9 \u20ac", 2);
				json.SkipToken();
				json.SkipValue();

				using (JsonDocument parsed = JsonDocument.Parse(json.GetRawToken()))
				{
					JsonElement root = parsed.RootElement;
					Assert.Equal("Ada \"Countess\" \\ Lovelace\n", root.GetProperty("name").GetString());
					Assert.Equal(1815, root.GetProperty("born").GetInt32());
					JsonElement tags = root.GetProperty("tags");
					Assert.Equal(3, tags.GetArrayLength());
					Assert.True(tags[0].GetBoolean());
					Assert.Equal(System.Text.Json.JsonValueKind.Null, tags[1].ValueKind);
					Assert.Equal("caf\u00e9 \u20ac", tags[2].GetString());
				}
			}
		}
	}
}
