namespace Ixvazo
{
	/// <summary>
	/// Holds one string value, as stored in the SessionWrapper2 string list.
	/// </summary>
	internal sealed class StringHolder : AtomBase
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
