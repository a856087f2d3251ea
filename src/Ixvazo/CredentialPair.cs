namespace Ixvazo
{
	/// <summary>
	/// A JOSE header parameter: name, value and JSON value type (2 = string by default), as
	/// JwsHeader2.AddHeader stores them.
	/// </summary>
	internal sealed class CredentialPair
	{
		private string firstValue = "";
		private string secondValue = "";
		private int iterationCount = 2;

		public CredentialPair()
		{
		}

		public CredentialPair(string name, string value) : this(name, value, 2)
		{
		}

		public CredentialPair(string name, string value, int valueType)
		{
			firstValue = name ?? "";
			secondValue = value ?? "";
			iterationCount = valueType;
		}

		public string GetFirstValue()
		{
			return firstValue;
		}

		public void SetFirstValue(string value)
		{
			firstValue = value ?? "";
		}

		public string GetSecondValue()
		{
			return secondValue;
		}

		public void SetSecondValue(string value)
		{
			secondValue = value ?? "";
		}

		public int GetIterationCount()
		{
			return iterationCount;
		}

		public void SetIterationCount(int value)
		{
			iterationCount = value;
		}
	}
}
