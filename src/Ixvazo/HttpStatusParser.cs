/*
 * Holds an integer given directly or parsed with int.Parse, which throws on text that is not an
 * integer.
 */
namespace Ixvazo
{

	internal sealed class HttpStatusParser
	{
		public HttpStatusParser(int value)
		{
			this.Value = value;
		}
		
		public HttpStatusParser(string value)
		{
			this.Value = HttpStatusParser.ParseValue(value);
		}
		
		public int GetValue()
		{
			return this.Value;
		}
		
		public static int ParseValue(string s)
		{
			return int.Parse(s);
		}
		
		internal int Value;
	}
}
