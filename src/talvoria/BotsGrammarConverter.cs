/*
 * Turns a grammar file into an RTf document tree. Each structure node becomes an RTk segment
 * filled with fields from the record of the same tag, and a node with children becomes an RGT loop
 * holding that segment followed by its children. Record elements become RGN fields, or iBk
 * composites when they have sub-elements.
 */
namespace talvoria {
	using System;
	using System.Collections;

	internal sealed class BotsGrammarConverter : RBk {

		/// <summary>
		/// Shared by every Rim.J call, so whatever it collects carries over between segments and
		/// between Convert calls on one instance.
		/// </summary>
		private Hashtable segmentNames = new Hashtable();

		public RTf Convert (string path) {
			BotsGrammar grammar = BotsGrammarReader.ReadGrammar(path);
			RTf document = new RTf();
			int standard = grammar.GetStandard();
			// Standard 1 writes EFACT and 0 writes X12; any other value writes neither.
			if (standard != 0) {
				if (standard == 1) {
					document.w("EFACT");
				}
			}
			else {
				document.w("X12");
			}

			document.I(grammar.GetDocumentType());
			document.c(grammar.GetVersion());
			document.U((document.q() + ("_" + (document.T() + ("_" + document.p())))));
			AddRootSegment(document, grammar, grammar.GetStructure());
			return document;
		}

		private void AddRootSegment (RGV parent, BotsGrammar grammar, BotsStructureNode node) {
			RTk segment = new RTk();
			segment.U(Rim.J(segmentNames, node.GetTag(), false));
			segment.B(node.GetTag());
			segment.Y(node.GetMinOccurs());
			segment.q(node.GetMaxOccurs());
			BotsRecord record = grammar.GetRecord(node.GetTag());
			if (record == null) {
				throw Rim.OD(("Could not find segment " + node.GetTag()));
			}
			AddElements(segment, record);
			parent.K(segment);
			RCi children = node.GetChildren();
			// The root's children are added beside it on the same parent, not under it.
			for (int index = 0; index < (children.T() - 1); index++) {
				BotsStructureNode child = (BotsStructureNode)children.s(index);
				AddSegment(parent, grammar, child);
			}
			BotsStructureNode last = (BotsStructureNode)children.s((children.T() - 1));
			AddSegment(parent, grammar, last);
			return;
		}

		private void AddSegment (RGV parent, BotsGrammar grammar, BotsStructureNode node) {
			RTk segment = new RTk();
			segment.Y(node.GetMinOccurs());
			segment.q(node.GetMaxOccurs());
			segment.B(node.GetTag());
			segment.U(Rim.J(segmentNames, node.GetTag(), false));
			if (node.HasChildren()) {
				RGT loop = new RGT();
				// For a node with MIN 0 and MAX 200 the loop gets 0 and 200, while the segment
				// inside it is fixed at 1 and 1.
				loop.U(Rim.J(segmentNames, (node.GetTag() + "Loop"), true));
				loop.q(node.GetMaxOccurs());
				loop.Y(node.GetMinOccurs());
				segment.Y(1);
				segment.q(1);
				parent.K(loop);
				// From here the segment, and then every child, is added inside the loop.
				parent = loop;
			}

			BotsRecord record = grammar.GetRecord(node.GetTag());
			if (record == null) {
				throw Rim.OD(("Could not find segment " + node.GetTag()));
			}
			AddElements(segment, record);
			parent.K(segment);
			if (node.HasChildren()) {
				RCi children = node.GetChildren();
				for (int index = 0; index < children.T(); index++) {
					BotsStructureNode child = (BotsStructureNode)children.s(index);
					AddSegment(parent, grammar, child);
				}
			}
			return;
		}

		private void AddElements (RTk segment, BotsRecord record) {
			RCi elements = record.GetElements();
			for (int index = 0; index < elements.T(); index++) {
				BotsElement element = (BotsElement)elements.s(index);
				// Elements that Rim.U matches with BOTSID get no field.
				if (!Rim.U("BOTSID", element.GetName())) {
					RsQ field;if (element.HasSubElements()) {
						field = CreateComposite(element);
					}
					else {
						field = CreateElement(element);
					}
					segment.K(field);
				}
			}
			return;
		}

		private iBk CreateComposite (BotsElement element) {
			iBk composite = new iBk();
			composite.U(CleanName(element.GetName()));
			composite.M(this.ToUsage(element.GetUsage()));
			RCi subElements = element.GetSubElements();
			for (int index = 0; index < subElements.T(); index++) {
				BotsElement subElement = (BotsElement)subElements.s(index);
				RGN field = CreateElement(subElement);
				// Overwrites the sub-element's cleaned name with a value Rim.s builds from
				// composite.v() and the 1-based position.
				field.U(Rim.s(composite.v(), (index + 1)));
				composite.X(field);
			}
			return composite;
		}

		private RGN CreateElement (BotsElement element) {
			RGN field = new RGN();
			field.U(CleanName(element.GetName()));
			field.h(element.GetMinLength());
			field.X(element.GetMaxLength());
			field.I(Rim.c(element.GetDataType()));
			field.M(this.ToUsage(element.GetUsage()));
			return field;
		}

		private string CleanName (string name) {
			// A name such as N1#2 becomes N1_2.
			return name.Replace('#', '_');
		}

		private int ToUsage (char usage) {
			// Only 'M' gives 1; any other letter, including an unset '\0', gives 0.
			if (usage == 'M') {
				return 1;
			}
			return 0;
		}

	}
}
