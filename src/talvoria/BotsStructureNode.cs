/*
 * One node of the grammar's segment tree: a segment tag, its min and max occurrences, and the
 * child nodes read from LEVEL.
 */
namespace talvoria {
	internal sealed class BotsStructureNode : RBk {

		private string tag;
		private int minOccurs;
		private int maxOccurs;
		/// <summary>
		/// Stays null until AddChild is called, so GetChildren on a leaf returns null; HasChildren
		/// checks for that.
		/// </summary>
		private RCi children;

		public string GetTag () {
			return tag;
		}

		public void SetTag (string value) {
			tag = value;
			return;
		}

		public int GetMinOccurs () {
			return this.minOccurs;
		}

		public void SetMinOccurs (int value) {
			this.minOccurs = value;
			return;
		}

		public int GetMaxOccurs () {
			return maxOccurs;
		}

		public void SetMaxOccurs (int value) {
			maxOccurs = value;
			return;
		}

		public RCi GetChildren () {
			return children;
		}

		public void AddChild (BotsStructureNode child) {
			if (children == null) {
				children = new RCi();
			}
			children.Add(child);
			return;
		}

		public bool HasChildren () {
			return (children != null && children.T() > 0);
		}

	}
}
