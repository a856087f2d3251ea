/*
 * Turns a schema file into an RTf document: EdiSchemaParser first fills an EdiSchema, then the
 * top-level entries are walked recursively. Entries with children become RGT loops; leaf entries
 * become RTk segments whose elements come from the segment definition found by ref, each element
 * resolved again in the element table. Occurrence counts come from the usage entry, while lengths,
 * type and code list come from the definition.
 */
using System;
using System.Collections;

namespace talvoria {

	internal sealed class EdiSchemaConverter : RBk {

		/// <summary>
		/// Passed to every Rim.J naming call and never cleared, so it carries over between convert
		/// calls on the same instance.
		/// </summary>
		private Hashtable names = new Hashtable();

		public EdiSchemaConverter() {
		}

		public RTf convert(string path) {
			EdiSchema schema = new EdiSchema();
			EdiSchemaParser parser = new EdiSchemaParser(schema);
			parser.parse(path);
			RTf document = new RTf();
			int standard = schema.getStandard();
			// A standard other than 0 or 1 leaves this property unset.
			if (standard == 0) {
				document.w("X12");
			} else if (standard == 1) {
				document.w("EFACT");
			}
			document.I(schema.getMessageType());
			document.c(schema.getVersion());
			addEntries(document, schema, schema.getEntries());
			return document;
		}

		private void addEntries(RGV parent, EdiSchema schema, RCi entries) {
			for (int i = 0; i < entries.T(); i++) {
				EdiSchemaEntry entry = (EdiSchemaEntry)entries.s(i);
				if (entry.hasChildren()) {
					RGT loop = new RGT();
					// A loop's name is built from the tag of its first leaf, e.g. a group starting
					// with segment ST passes "STLoop".
					loop.U(Rim.J(names, entry.getTag() + "Loop", true));
					loop.Y(entry.getMinOccurs());
					loop.q(entry.getMaxOccurs());
					addEntries(loop, schema, entry.getChildren());
					parent.K(loop);
				} else {
					RTk segment = new RTk();
					segment.Y(entry.getMinOccurs());
					segment.q(entry.getMaxOccurs());
					segment.B(entry.getTag());
					segment.U(Rim.J(names, entry.getDisplayName(), false));
					// A segment whose ref names no definition is still added, with no info and no
					// elements.
					EdiSchemaEntry definition = schema.getSegment(entry.getRef());
					if (definition != null) {
						segment.M(definition.getInfo());
						addElements(segment, schema, definition.getChildren());
					}
					parent.K(segment);
				}
			}
		}

		private void addElements(RTk segment, EdiSchema schema, RCi entries) {
			// index runs across the whole segment and rises once per emitted element, so with
			// entry A (merged 1) then entry B (merged 3), A gets 1 and B's copies get 2, 3 and 4.
			int index = 0;
			for (int i = 0; i < entries.T(); i++) {
				EdiSchemaEntry entry = (EdiSchemaEntry)entries.s(i);
				EdiSchemaEntry definition = entry;
				if (!Rim.q(entry.getRef())) {
					// A referenced element takes its definition from the schema; an unknown ref
					// leaves the entry itself, so the elements after it keep their positions.
					definition = schema.getElement(entry.getRef());
				}
				if (definition == null) {
					definition = entry;
				}
				RsQ element = null;
				// An entry is emitted mergedEntries times; a value of 0 or less emits nothing.
				for (int j = 0; j < entry.getMergedEntries(); j++) {
					if (definition.hasChildren()) {
						element = createComposite(entry, definition, schema, segment.Od(), ++index);
					} else {
						element = createElement(entry, definition, schema, segment.Od(), ++index);
					}
					element.L(definition.getInfo());
					segment.K(element);
				}
			}
		}

		private iBk createComposite(EdiSchemaEntry entry, EdiSchemaEntry definition, EdiSchema schema, string segmentName, int index) {
			iBk composite = new iBk();
			// Merged copies are named from the parent name and position through Rim.q; a single
			// entry keeps its display name.
			if (entry.getMergedEntries() <= 1) {
				composite.U(entry.getDisplayName());
			} else {
				composite.U(Rim.q(segmentName, index));
			}
			composite.M(entry.getMinOccurs());
			composite.v(entry.getMaxOccurs());
			int childIndex = 0;
			RCi children = definition.getChildren();
			for (int i = 0; i < children.T(); i++) {
				EdiSchemaEntry child = (EdiSchemaEntry)children.s(i);
				EdiSchemaEntry childDefinition = child;
				if (!Rim.q(child.getRef())) {
					childDefinition = schema.getElement(child.getRef());
				}
				if (childDefinition == null) {
					childDefinition = child;
				}
				for (int j = 0; j < child.getMergedEntries(); j++) {
					RGN element = createElement(child, childDefinition, schema, composite.v(), ++childIndex);
					composite.X((RsQ)element);
				}
			}
			return composite;
		}

		private RGN createElement(EdiSchemaEntry entry, EdiSchemaEntry definition, EdiSchema schema, string parentName, int index) {
			RGN element = new RGN();
			if (entry.getMergedEntries() <= 1) {
				((RsQ)element).U(entry.getDisplayName());
			} else {
				((RsQ)element).U(Rim.q(parentName, index));
			}
			element.M(entry.getMinOccurs());
			element.v(entry.getMaxOccurs());
			element.h(definition.getMinLength());
			element.X(definition.getMaxLength());
			element.I(toDataType(definition.getType()));
			// The code list is keyed by the definition's name, so a referenced element uses the
			// list of the element it points to.
			RCi codes = schema.getCodeList(definition.getName());
			if (codes != null) {
				element.f(codes);
			}
			return element;
		}

		private int toDataType(string type) {
			type = Rim.D(type);
			if (type.Equals("string")) {
				return 3;
			}
			if (type.Equals("decimal")) {
				return 4;
			}
			if (type.Equals("time")) {
				return 6;
			}
			if (type.Equals("date")) {
				return 5;
			}
			// Any other type maps to the same code as string.
			return 3;
		}
	}
}
