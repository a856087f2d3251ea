/*
 * Base for parsed schema entries, carrying a name, a count and an integer position index.
 */
namespace Ixvazo
{
	internal class SchemaItem : AtomBase
	{
		private int index;
		private int count;
		private string name;

		public SchemaItem()
		{
			index = 0;
			count = 0;
			name = "";
		}

		/// <summary>
		/// Setting a count also rewinds the index to zero.
		/// </summary>
		public void SetCount(int i)
		{
			index = 0;
			count = i;
		}

		public int GetCount()
		{
			return count;
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public int GetIndex()
		{
			return index;
		}

		public void SetIndex(int i)
		{
			index = i;
		}

		public string GetIndexText()
		{
			return Hl7Utilities.FormatThreeDigits(index);
		}
	}
}
