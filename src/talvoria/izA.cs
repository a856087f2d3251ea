/*
 * Holds a mutable name and value string pair, both starting empty, read through e and L and
 * replaced through D and B.
 */
namespace talvoria
{
	internal sealed class izA : RBk
	{
		private string name = "";

		private string value = "";

		public izA()
		{
		}

		public izA(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string e()
		{
			return this.name;
		}

		public string L()
		{
			return this.value;
		}

		public void D(string newName)
		{
			this.name = newName;
		}

		public void B(string newValue)
		{
			this.value = newValue;
		}
	}
}
