/*
 * Carries what the reader learned about one grammar: the standard, document type and version taken
 * from the file name, the segment tree, and the records table keyed by record name.
 */
namespace talvoria {
	using System.Collections;

	internal sealed class BotsGrammar : RBk {

		private string documentType;
		private string version;
		private int standard;
		private BotsStructureNode structure;
		private Hashtable recordDefinitions;

		public string GetDocumentType () {
			return documentType;
		}

		public void SetDocumentType (string value) {
			documentType = value;
			return;
		}

		public string GetVersion () {
			return this.version;
		}

		public void SetVersion (string value) {
			this.version = value;
			return;
		}

		public int GetStandard () {
			return standard;
		}

		public void SetStandard (int value) {
			standard = value;
			return;
		}

		public BotsStructureNode GetStructure () {
			return structure;
		}

		public void SetStructure (BotsStructureNode value) {
			structure = value;
			return;
		}

		public void SetRecordDefinitions (Hashtable value) {
			recordDefinitions = value;
			return;
		}

		/// <summary>
		/// Looks recordName up through RBR.K in the table given to SetRecordDefinitions; the
		/// converter treats a null result as a missing segment.
		/// </summary>
		public BotsRecord GetRecord (string recordName) {
			return ((BotsRecord)RBR.K(recordDefinitions, recordName));
		}

	}
}
