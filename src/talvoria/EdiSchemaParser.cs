/*
 * Reads a message structure file into an EdiSchema through the rC, rF and SH overrides of iNz.
 * Include elements hand segment and code-list files to the two helper parsers, which fill the same
 * schema. Meta values are gathered from element text and turned into standard and version when
 * meta ends. Segments and groups count only inside a Group named message or message_..., and
 * nested groups sit on a stack until they close.
 */
using System;

namespace talvoria {

	internal sealed class EdiSchemaParser : iNz {

		private EdiSchema schema;
		private string release;
		private string agency;
		private string version;
		private string text;
		private string path;
		/// <summary>
		/// -1 outside the message group, 0 directly inside it, and one more for each nested group
		/// open.
		/// </summary>
		private int groupDepth;
		private EdiSchemaEntry current;
		private EdiSegmentParser segmentParser;
		private EdiCodeListParser codeListParser;
		private RCi groups = new RCi();

		public EdiSchemaParser(EdiSchema schema) : base(null, new object()) {
			this.schema = schema;
			segmentParser = new EdiSegmentParser(schema);
			codeListParser = new EdiCodeListParser(schema);
			groupDepth = -1;
			current = null;
		}

		public void parse(string path) {
			groupDepth = -1;
			current = null;
			release = null;
			agency = null;
			NS();
			fn(false);
			groups.Clear();
			this.path = path;
			fk(path);
		}

		/// <summary>
		/// Resolved against new RBz(path).g(); an href with any other ending is ignored.
		/// </summary>
		private void include(string href) {
			RBz file = new RBz(new RBz(path).g(), href);
			string name = Rim.D(href);
			if (name.EndsWith(".segment", StringComparison.Ordinal)) {
				segmentParser.parse(file.bg());
				return;
			}
			if (name.EndsWith(".codelist", StringComparison.Ordinal)) {
				codeListParser.parse(file.bg());
			}
		}

		/// <summary>
		/// Needs both agency and release by the end of meta, otherwise the parse stops with the
		/// Rim.OD exception.
		/// </summary>
		private void processMeta() {
			if (agency == null || release == null) {
				throw Rim.OD("Schema file is missing required information in the <Meta> element.");
			}
			if (RHz.It(agency, "X12")) {
				schema.setStandard(0);
				int number = Rim.f(release);
				// Only the last character of the text is checked, but the division applies to the
				// number from Rim.f, e.g. 4010 becomes 401 before Rim.M pads it with '0' to 5.
				if (release.EndsWith("0", StringComparison.Ordinal)) {
					number /= 10;
				}
				release = Rim.M(number, '0', 5);
				schema.setVersion(release);
				return;
			}
			// Other agencies get version followed by release, e.g. D and 96A give D96A; while
			// version is null only the release remains, since concatenating null yields the other
			// string.
			schema.setStandard(1);
			release = version + release;
			schema.setVersion(release);
		}

		private void readAttributes() {
			for (int i = 0; i < env.T(); i++) {
				iNQ attribute = (iNQ)env.s(i);
				if (attribute.g("name")) {
					current.setName(attribute.D());
				} else if (attribute.g("ref")) {
					current.setRef(attribute.D());
				} else if (attribute.g("minOccurs")) {
					current.setMinOccurs(Rim.f(attribute.D()));
				} else if (attribute.g("maxOccurs")) {
					string value = attribute.D();
					if (RHz.It(value, "unbounded")) {
						current.setMaxOccurs(EdiSchemaEntry.UNBOUNDED);
					} else {
						current.setMaxOccurs(Rim.f(value));
					}
				}
			}
		}

		private void push(EdiSchemaEntry group) {
			groups.Add(group);
		}

		private EdiSchemaEntry peek() {
			if (groups.T() > 0) {
				return (EdiSchemaEntry)groups.s(groups.T() - 1);
			}
			return null;
		}

		private EdiSchemaEntry pop() {
			EdiSchemaEntry group = peek();
			if (group != null) {
				groups.U(groups.T() - 1);
			}
			return group;
		}

		public override void rC(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
			// Every start tag clears text, so the end handlers see only the text of the innermost
			// element.
			text = "";
			if (RHz.It(localName, "Include")) {
				include(fo("href"));
				return;
			}
			// A segment is attached at its start tag, a group only when it closes; that still
			// happens before any later sibling opens, so document order is kept.
			if (groupDepth >= 0) {
				if (RHz.It(localName, "Segment")) {
					current = new EdiSchemaEntry();
					EdiSchemaEntry parent = peek();
					if (parent != null) {
						parent.addChild(current);
					} else {
						schema.addEntry(current);
					}
					readAttributes();
					return;
				}
				if (RHz.It(localName, "Group")) {
					groupDepth++;
					current = new EdiSchemaEntry();
					push(current);
					readAttributes();
				}
			} else if (RHz.It(localName, "Group")) {
				string name = Rim.D(fo("name"));
				if (name.Equals("message") || name.StartsWith("message_", StringComparison.Ordinal)) {
					groupDepth = 0;
					groups.Clear();
				}
			}
		}

		public override void rF(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
			qualifiedName = Rim.D(qualifiedName);
			if (qualifiedName.Equals("release")) {
				release = text.Trim();
				return;
			}
			if (qualifiedName.Equals("agency")) {
				agency = text.Trim();
				return;
			}
			if (qualifiedName.Equals("version")) {
				version = text.Trim();
				return;
			}
			if (qualifiedName.Equals("messagetype")) {
				schema.setMessageType(text.Trim());
				return;
			}
			if (qualifiedName.Equals("meta")) {
				processMeta();
				return;
			}
			// Closing the message group itself brings the depth back to -1 and returns, since that
			// group was never pushed.
			if (groupDepth >= 0 && qualifiedName.Equals("group")) {
				groupDepth--;
				if (groupDepth < 0) {
					return;
				}
				current = pop();
				EdiSchemaEntry parent = peek();
				if (parent != null) {
					parent.addChild(current);
				} else {
					schema.addEntry(current);
				}
				current = null;
			}
		}

		public override void SH(string characters) {
			text += characters;
		}
	}
}
