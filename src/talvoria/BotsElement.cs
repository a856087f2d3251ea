/*
 * Holds one element read from a record definition: its name, usage letter, min and max length and
 * data type, or a list of sub-elements when it is a composite. The reader fills it through the
 * setters and the converter reads it back.
 */
namespace talvoria {
	internal sealed class BotsElement : RBk {

		private int minLength = 1;
		private int maxLength = 1;
		private string name;
		private char usage = '\x00';
		private string dataType = null;
		/// <summary>
		/// Created on the first AddSubElement, so it stays null for simple elements and
		/// HasSubElements stays false.
		/// </summary>
		private RCi subElements = null;

		public BotsElement () {
		}

		public void Reset () {
			minLength = 1;
			this.maxLength = 1;
			usage = '\x00';
			name = null;
			dataType = null;
			if (subElements != null) {
				subElements.Clear();
			}
			return;
		}

		public string GetName () {
			return name;
		}

		public void SetName (string value) {
			name = value;
			return;
		}

		public char GetUsage () {
			return usage;
		}

		public void SetUsage (char value) {
			usage = value;
			return;
		}

		public int GetMinLength () {
			return minLength;
		}

		public void SetMinLength (int value) {
			minLength = value;
			return;
		}

		public int GetMaxLength () {
			return this.maxLength;
		}

		public void SetMaxLength (int value) {
			this.maxLength = value;
			return;
		}

		public string GetDataType () {
			return dataType;
		}

		public void SetDataType (string value) {
			dataType = value;
			return;
		}

		public bool HasSubElements () {
			return (subElements != null && subElements.T() > 0);
		}

		public RCi GetSubElements () {
			return subElements;
		}

		public void AddSubElement (BotsElement element) {
			if (subElements == null) {
				subElements = new RCi();
			}
			subElements.Add(element);
			// Adding a sub-element also overwrites any data type with an empty string.
			dataType = "";
			return;
		}

	}
}
