/*
 * Holds what the schema parsers collect: standard, version and message type, top-level entries in
 * document order, and three name-keyed tables of element definitions, segment definitions and code
 * lists, which EdiSchemaConverter reads back.
 */
using System.Collections;

namespace talvoria {
	internal sealed class EdiSchema : RBk {

		/// <summary>
		/// EdiSchemaParser sets 0 for agency X12 and 1 for any other agency.
		/// </summary>
		private int standard;
		private string version;
		private string messageType;
		private Hashtable elements = new Hashtable();
		private Hashtable segments = new Hashtable();
		private Hashtable codeLists = new Hashtable();
		private RCi entries = new RCi();

		public EdiSchema() {
		}

		public int getStandard() {
			return standard;
		}

		public void setStandard(int standard) {
			this.standard = standard;
		}

		public string getVersion() {
			return version;
		}

		public void setVersion(string version) {
			this.version = version;
		}

		public string getMessageType() {
			return messageType;
		}

		public void setMessageType(string messageType) {
			this.messageType = messageType;
		}

		public void addElement(EdiSchemaEntry element) {
			RBR.D(elements, element.getName(), element);
		}

		public EdiSchemaEntry getElement(string name) {
			return (EdiSchemaEntry)RBR.K((IDictionary)elements, (object)name);
		}

		public void addSegment(EdiSchemaEntry segment) {
			RBR.D(segments, segment.getName(), segment);
		}

		public EdiSchemaEntry getSegment(string name) {
			return (EdiSchemaEntry)RBR.K((IDictionary)segments, (object)name);
		}

		public void addCodeList(string name, RCi codes) {
			RBR.D(codeLists, name, codes);
		}

		public RCi getCodeList(string name) {
			return (RCi)RBR.K((IDictionary)codeLists, (object)name);
		}

		/// <summary>
		/// Returns the live list, not a copy, so entries added through addEntry show up in it.
		/// </summary>
		public RCi getEntries() {
			return entries;
		}

		public void addEntry(EdiSchemaEntry entry) {
			entries.Add(entry);
		}

		/// <summary>
		/// An index at or past the count gives null; a negative index is passed to s unchecked.
		/// </summary>
		public EdiSchemaEntry getEntry(int index) {
			if (index >= entries.T()) {
				return null;
			}
			return (EdiSchemaEntry)entries.s(index);
		}

		public int getEntryCount() {
			return entries.T();
		}
	}
}
