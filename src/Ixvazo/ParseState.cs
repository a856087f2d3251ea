/*
 * Mutable parse record holding text, a delimiter character, a value text, occurrence counts that
 * default to 1 and a child list created on first use.
 */
namespace Ixvazo
{
	internal sealed class ParseState : AtomBase
	{

		private int minCount = 1;
		private int maxCount = 1;
		private string currentText;
		private char delimiter;
		private string valueText;
		private ObjectList children;

		/// <summary>
		/// Keeps the child list object and empties it, so HasChildren turns false while GetChildren
		/// still returns the list.
		/// </summary>
		public void ResetState()
		{
			minCount = 1;
			maxCount = 1;
			delimiter = '\0';
			currentText = null;
			valueText = null;
			if (children != null)
			{
				children.Clear();
			}
		}

		public string GetCurrentText()
		{
			return currentText;
		}

		public void SetCurrentText(string value)
		{
			currentText = value;
		}

		public char GetDelimiter()
		{
			return delimiter;
		}

		public void SetDelimiter(char value)
		{
			delimiter = value;
		}

		public int GetMinCount()
		{
			return minCount;
		}

		public void SetMinCount(int value)
		{
			minCount = value;
		}

		public int GetMaxCount()
		{
			return maxCount;
		}

		public void SetMaxCount(int value)
		{
			maxCount = value;
		}

		public string GetValueText()
		{
			return valueText;
		}

		public void SetValueText(string value)
		{
			valueText = value;
		}

		public bool HasChildren()
		{
			return children != null && children.GetCount() > 0;
		}

		public ObjectList GetChildren()
		{
			return children;
		}

		/// <summary>
		/// Adding a child also sets the value text to empty, so a state with children carries no
		/// value of its own.
		/// </summary>
		public void AddChild(ParseState child)
		{
			if (children == null)
			{
				children = new ObjectList();
			}
			children.Add(child);
			valueText = "";
		}
	}

}
