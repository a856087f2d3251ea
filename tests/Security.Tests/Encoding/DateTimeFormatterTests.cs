using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class DateTimeFormatterTests
	{
		/// <summary>
		/// A zone name is read back to its own offset: the zone table's empty entries match no name.
		/// </summary>
		[Fact]
		public void ZoneNameIsReadAsItsOffset()
		{
			DateTimeFormatter formatter = new DateTimeFormatter();
			formatter.Parse("2024-03-05 12:30:00 GMT", "yyyy-MM-dd HH:mm:ss Z");
			Assert.Equal(0, formatter.GetUtcOffsetHours());
			formatter.Parse("2024-03-05 12:30:00 CET", "yyyy-MM-dd HH:mm:ss Z");
			Assert.Equal(1, formatter.GetUtcOffsetHours());
		}

		/// <summary>
		/// Each field of the pattern is read from its own characters of the text.
		/// </summary>
		[Fact]
		public void ParsedDateIsFormattedBackUnchanged()
		{
			DateTimeFormatter formatter = new DateTimeFormatter();
			formatter.Parse("2024-03-05 12:30:45 GMT", "yyyy-MM-dd HH:mm:ss Z");
			TextBuffer output = new TextBuffer();
			formatter.Format(output, "yyyy-MM-dd HH:mm:ss Z");
			Assert.Equal("2024-03-05 12:30:45 GMT", output.GetText());
		}
	}
}
