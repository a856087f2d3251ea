/*
 * Holds a name with an optional prefix and a list of XmlNamespace entries. GetFullName joins
 * prefix and name with a colon only when the prefix is non-empty.
 */
namespace Ixvazo {
	internal sealed class SyslogNode {
		public string name;
		public string prefix;
		public string suffix;
		public bool isMarked;

		public SyslogNode() : this( "", "", "" ) {}

		public ObjectList children = new ObjectList();

		public SyslogNode(string prefixValue, string nameValue, string suffixValue) {
			name = nameValue;
			suffix = suffixValue;
			prefix = prefixValue;
		}

		public string GetFullName() {
			if (prefix.Length > 0) {
				return prefix + ":" + name;
			}
			else {
				return name;
			}
		}

		public XmlNamespace AddEntry(string namespaceUri, string entryPrefix) {
			XmlNamespace entry = new XmlNamespace(entryPrefix, namespaceUri);
			children.Add(entry);
			return entry;
		}

		/// <summary>
		/// The search runs from the newest entry back, so a later entry with the same prefix
		/// shadows an earlier one. Returns null when nothing matches.
		/// </summary>
		public XmlNamespace FindEntry(string entryPrefix) {
			for (int i = children.GetCount() - 1; i >= 0; i--) {
				XmlNamespace entry = (XmlNamespace)children.Get(i);

				if (entry.GetPrefix().Equals(entryPrefix)) {
					return entry;
				}
			}

			return null;
		}
	}
}
