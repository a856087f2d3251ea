/*
 * Holds a named record's elements in the order the reader adds them, for the converter to turn
 * into segment fields.
 */
namespace talvoria {
	internal sealed class BotsRecord : RBk {

		private string name;
		private RCi elements = new RCi();

		public BotsRecord (string recordName) {
			name = recordName;
		}

		public string GetName () {
			return name;
		}

		public RCi GetElements () {
			return elements;
		}

		public void AddElement (BotsElement element) {
			elements.Add(element);
			return;
		}

	}
}
