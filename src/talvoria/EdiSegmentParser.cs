/*
 * Reads a segment definition file into an EdiSchema with two parallel stacks: states records which
 * kind of element is open and parents records the enclosing entries. Each data or composite start
 * pushes the current entry as the new parent, and each end puts current back to that parent. Named
 * data and composite entries go to the schema's element table, unnamed ones become children of
 * their parent, and a segment is stored as a segment definition when it ends.
 */
using System;

namespace talvoria {

	internal sealed class EdiSegmentParser : iNz {

		private const int STATE_NONE = 0;
		private const int STATE_DATA = 1;
		private const int STATE_COMPOSITE = 2;
		private const int STATE_SEGMENT = 3;

		private EdiSchema schema;
		private EdiSchemaEntry current;
		private EdiSchemaEntry parent;
		private RCi states = new RCi();
		private RCi parents = new RCi();

		public EdiSegmentParser(EdiSchema schema) : base(null, new object()) {
			this.schema = schema;
			current = null;
			parent = null;
		}

		/// <summary>
		/// STATE_NONE is pushed first so a segment is only recognized at the outer level.
		/// </summary>
		public void parse(string path) {
			states.Clear();
			parents.Clear();
			pushState(STATE_NONE);
			current = null;
			parent = null;
			NS();
			fn(false);
			fk(path);
		}

		/// <summary>
		/// An empty stack also counts as STATE_NONE.
		/// </summary>
		public int getState() {
			if (states.T() == 0) {
				return STATE_NONE;
			}
			return (int)states.s(states.T() - 1);
		}

		public void pushState(int state) {
			states.Add((object)state);
		}

		private EdiSchemaEntry popParent() {
			if (parents.T() == 0) {
				return null;
			}
			EdiSchemaEntry entry = (EdiSchemaEntry)parents.s(parents.T() - 1);
			parents.U(parents.T() - 1);
			return entry;
		}

		public void popState() {
			if (states.T() > 0) {
				states.U(states.T() - 1);
			}
		}

		private void readAttributes() {
			for (int i = 0; i < env.T(); i++) {
				iNQ attribute = (iNQ)env.s(i);
				if (attribute.g("name")) {
					current.setName(attribute.D());
				} else if (attribute.g("info")) {
					current.setInfo(attribute.D());
				} else if (attribute.g("type")) {
					current.setType(attribute.D());
				} else if (attribute.g("minLength")) {
					current.setMinLength(Rim.f(attribute.D()));
				} else if (attribute.g("maxLength")) {
					current.setMaxLength(Rim.f(attribute.D()));
				} else if (attribute.g("ref")) {
					current.setRef(attribute.D());
				} else if (attribute.g("nodeName")) {
					current.setNodeName(attribute.D());
				} else if (attribute.g("mergedEntries")) {
					current.setMergedEntries(Rim.f(attribute.D()));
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

		/// <summary>
		/// parents receives the old parent before it is replaced, so the matching end tag can
		/// restore it.
		/// </summary>
		public override void rC(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
			int state = getState();
			string name = Rim.D(localName);
			if (name.Equals("data")) {
				parents.Add((object)parent);
				parent = current;
				current = new EdiSchemaEntry();
				pushState(STATE_DATA);
				readAttributes();
				return;
			}
			if (name.Equals("composite")) {
				parents.Add((object)parent);
				parent = current;
				current = new EdiSchemaEntry();
				pushState(STATE_COMPOSITE);
				readAttributes();
				return;
			}
			// A segment start while a data or composite is open is ignored; a top-level segment
			// starts with no parent.
			if (name.Equals("segment") && state == STATE_NONE) {
				parent = null;
				current = new EdiSchemaEntry();
				pushState(STATE_SEGMENT);
				readAttributes();
			}
		}

		public override void rF(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
			string name = Rim.D(localName);
			if (name.Equals("data")) {
				if (current != null) {
					// A name marks a definition: data name="353" is registered by name and not
					// attached, while data ref="353" without a name becomes a child of the segment
					// or composite around it.
					if (!Rim.q(current.getName())) {
						schema.addElement(current);
					} else {
						parent.addChild(current);
					}
					// current goes back to the immediate parent, and parent to the entry that
					// enclosed it.
					current = parent;
					parent = popParent();
					popState();
				}
			} else if (name.Equals("composite")) {
				if (current != null) {
					if (!Rim.q(current.getName())) {
						schema.addElement(current);
					} else {
						parent.addChild(current);
					}
					current = parent;
					parent = popParent();
					popState();
				}
			} else if (name.Equals("segment")) {
				// The segment holds the unnamed children gathered above; after popState only the
				// outer STATE_NONE remains.
				schema.addSegment(current);
				popState();
				current = parent = null;
			}
		}
	}
}
