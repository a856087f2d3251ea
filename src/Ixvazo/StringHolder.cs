namespace Ixvazo
{
	/// <summary>
	/// One string entry of a wrapper list (the entries SessionWrapper2 keeps in its core's string list).
	/// </summary>
	internal sealed class StringHolder
	{
		private string _value = "";

		public StringHolder()
		{
		}

		public StringHolder(string value)
		{
			_value = value;
		}

		public string GetValue()
		{
			return _value;
		}

		public void SetValue(string value)
		{
			_value = value;
		}
	}
}
