/*
 * Reads a code-list XML file into the shared EdiSchema: each Field element becomes one named list
 * of the Code attributes of its Value elements, handed to addCodeList when the Field ends.
 */
namespace talvoria {
	internal sealed class EdiCodeListParser : iNz {

		private EdiSchema schema;
		private RCi codes;
		private string fieldName;

		public EdiCodeListParser(EdiSchema schema) : base(null, new object()) {
			this.schema = schema;
		}

		public void parse(string path) {
			fieldName = null;
			codes = null;
			NS();
			fn(false);
			fk(path);
		}

		/// <summary>
		/// codes is null between fields; a new list starts at each Field start.
		/// </summary>
		public override void rC(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
			if (RHz.It(localName, "Field")) {
				codes = new RCi();
				fieldName = fo("Name");
				return;
			}
			if (RHz.It(localName, "Value")) {
				codes.Add(fo("Code"));
			}
		}

		public override void rF(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
			if (RHz.It(localName, "Field")) {
				schema.addCodeList(fieldName, codes);
				fieldName = null;
				codes = null;
			}
		}
	}
}
