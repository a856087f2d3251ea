/*
 * Mutable holder for an int, built directly or by parsing text with int.Parse, which throws on
 * text that is not a valid integer.
 */
namespace talvoria
{
	internal sealed class IntegerValue
	{
		internal int value;

		public IntegerValue(int value)
		{
			this.value = value;
		}

		public IntegerValue(string text)
		{
			this.value = talvoria.IntegerValue.Parse(text);
		}

		public int GetValue()
		{
			return this.value;
		}

		public static int Parse(string text)
		{
			return int.Parse(text);
		}
	}
}
