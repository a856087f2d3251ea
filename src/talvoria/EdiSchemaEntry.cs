/*
 * Models one schema node, used both for segment and group usages from the message structure and
 * for segment and element definitions from segment files. Children are kept in a list created on
 * the first addChild, and getTag and getDisplayName derive names from whichever fields are set.
 */
namespace talvoria {
	internal sealed class EdiSchemaEntry : RBk {

		/// <summary>
		/// Stored as maxOccurs when the schema gives "unbounded".
		/// </summary>
		public const int UNBOUNDED = -1;

		private string name;
		private string reference;
		private string nodeName;
		private int minLength;
		private string type;
		private RCi children;
		private string info;
		/// <summary>
		/// Defaults: occurrences and mergedEntries 1, maxLength 1, minLength 0; reset restores the
		/// same values.
		/// </summary>
		private int minOccurs = 1;
		private int maxOccurs = 1;
		private int maxLength = 1;
		private int mergedEntries = 1;

		public EdiSchemaEntry() {
		}

		/// <summary>
		/// children is created lazily by addChild, so it may still be null here.
		/// </summary>
		public void reset() {
			minOccurs = 1;
			maxOccurs = 1;
			minLength = 0;
			maxLength = 1;
			mergedEntries = 1;
			children?.Clear();
			name = null;
			reference = null;
			nodeName = null;
			type = null;
			info = null;
		}

		public string getName() {
			return name;
		}

		public void setName(string name) {
			this.name = name;
		}

		public string getRef() {
			return reference;
		}

		public void setRef(string reference) {
			this.reference = reference;
		}

		public string getNodeName() {
			return nodeName;
		}

		public void setNodeName(string nodeName) {
			this.nodeName = nodeName;
		}

		public int getMinOccurs() {
			return minOccurs;
		}

		public void setMinOccurs(int minOccurs) {
			this.minOccurs = minOccurs;
		}

		public int getMaxOccurs() {
			return maxOccurs;
		}

		public void setMaxOccurs(int maxOccurs) {
			this.maxOccurs = maxOccurs;
		}

		public int getMinLength() {
			return minLength;
		}

		public void setMinLength(int minLength) {
			this.minLength = minLength;
		}

		public int getMaxLength() {
			return maxLength;
		}

		public void setMaxLength(int maxLength) {
			this.maxLength = maxLength;
		}

		public string getType() {
			return type;
		}

		public void setType(string type) {
			this.type = type;
		}

		public int getMergedEntries() {
			return mergedEntries;
		}

		public void setMergedEntries(int mergedEntries) {
			this.mergedEntries = mergedEntries;
		}

		public RCi getChildren() {
			return children;
		}

		/// <summary>
		/// Needs at least one addChild first, since children is null until then; an index past the
		/// end gives null.
		/// </summary>
		public EdiSchemaEntry getChild(int index) {
			if (index >= children.T()) {
				return null;
			}
			return (EdiSchemaEntry)children.s(index);
		}

		public int getChildCount() {
			return children == null ? 0 : children.T();
		}

		public string getInfo() {
			return info;
		}

		public void setInfo(string info) {
			this.info = info;
		}

		public void addChild(EdiSchemaEntry child) {
			if (children == null) {
				children = new RCi();
			}
			children.Add(child);
		}

		public bool hasChildren() {
			return children != null && children.T() > 0;
		}

		/// <summary>
		/// A group takes the tag of its first child, recursively, so a group whose first child is a
		/// group starting with a segment ref N1 returns "N1"; a leaf uses its name, or its ref when
		/// there is no name.
		/// </summary>
		public string getTag() {
			if (hasChildren()) {
				return ((EdiSchemaEntry)children.s(0)).getTag();
			}
			if (getName() != null) {
				return getName();
			}
			return getRef();
		}

		/// <summary>
		/// Preference order is nodeName, then ref, then name; a null field is skipped.
		/// </summary>
		public string getDisplayName() {
			if (getNodeName() != null) {
				return getNodeName();
			}
			if (getRef() != null) {
				return getRef();
			}
			return getName();
		}
	}
}
