/*
 * Builds an RTf document from a simpler XML layout, either a file path or an RCD stream, by
 * walking the tree the base iNz parser produces. The root's attributes set the document
 * properties; seg and loop children become segments and loops, loops read recursively, and inside
 * segments sde and cde nodes become simple and composite elements while relVal nodes become
 * relations.
 */
using System;

namespace talvoria {

	internal sealed class EdiSchemaReader : RBk {

		public EdiSchemaReader() {
		}

		public RTf readFile(string path) {
			iNz parser = new iNz(null, new object());
			parser.fX(path);
			return buildDocument(parser.enw);
		}

		public RTf readStream(RCD input) {
			iNz parser = new iNz(null, new object());
			parser.fa(input);
			return buildDocument(parser.enw);
		}

		private RTf buildDocument(iNB root) {
			RTf document = new RTf();
			document.U(getAttribute(root, "name"));
			document.I(getAttribute(root, "docType"));
			document.w(getAttribute(root, "specName"));
			document.c(getAttribute(root, "version"));
			// Any child other than seg or loop makes readItem return null, which is still passed
			// to K.
			for (iNB node = root.tv(); node != null; node = node.tB()) {
				document.K(readItem(node));
			}
			return document;
		}

		private RGV readItem(iNB node) {
			string tag = node.J();
			if ("seg".Equals(tag)) {
				return readSegment(node);
			}
			if ("loop".Equals(tag)) {
				return readLoop(node);
			}
			return null;
		}

		private RGV readSegment(iNB node) {
			RTk segment = new RTk();
			segment.U(getAttribute(node, "name"));
			segment.B(getAttribute(node, "tag"));
			segment.Y(getIntAttribute(node, "minOccurs"));
			segment.q(getIntAttribute(node, "maxOccurs"));
			for (iNB child = node.tv(); child != null; child = child.tB()) {
				// relVal children go to the segment's relations through q; all others are read as
				// elements, and an unknown tag yields null.
				if ("relVal".Equals(child.J())) {
					segment.q(readRelation(child));
				} else {
					segment.K(readElement(child));
				}
			}
			return segment;
		}

		private RGm readRelation(iNB node) {
			RGm relation = new RGm();
			relation.B(getIntAttribute(node, "valType"));
			// A non-empty qualifier is added through o before the subjects, then each item RBD
			// yields from the subjects attribute with "," as separator.
			string qualifier = getAttribute(node, "qualifier");
			if (qualifier != null && qualifier.Length > 0) {
				relation.o(qualifier);
			}
			RBD subjects = new RBD(getAttribute(node, "subjects"), ",");
			while (subjects.n()) {
				relation.o(subjects.J());
			}
			return relation;
		}

		private RsQ readElement(iNB node) {
			string tag = node.J();
			if ("sde".Equals(tag)) {
				return readSimpleElement(node);
			}
			if ("cde".Equals(tag)) {
				return readComposite(node);
			}
			return null;
		}

		private RGN readSimpleElement(iNB node) {
			RGN element = new RGN();
			((RsQ)element).U(getAttribute(node, "name"));
			element.I(getIntAttribute(node, "type"));
			element.M(getIntAttribute(node, "minOccurs"));
			element.v(getIntAttribute(node, "maxOccurs"));
			element.h(getIntAttribute(node, "minLen"));
			element.X(getIntAttribute(node, "maxLen"));
			element.q(getAttribute(node, "enum"));
			return element;
		}

		private iBk readComposite(iNB node) {
			iBk composite = new iBk();
			composite.U(getAttribute(node, "name"));
			composite.M(getIntAttribute(node, "minOccurs"));
			composite.v(getIntAttribute(node, "maxOccurs"));
			for (iNB child = node.tv(); child != null; child = child.tB()) {
				// Inside a composite every non-relVal child is read as a simple element, whatever
				// its tag.
				if ("relVal".Equals(child.J())) {
					composite.D(readRelation(child));
				} else {
					composite.X((RsQ)readSimpleElement(child));
				}
			}
			return composite;
		}

		private RGV readLoop(iNB node) {
			RGT loop = new RGT();
			loop.U(getAttribute(node, "name"));
			loop.Y(getIntAttribute(node, "minOccurs"));
			loop.q(getIntAttribute(node, "maxOccurs"));
			for (iNB child = node.tv(); child != null; child = child.tB()) {
				loop.K(readItem(child));
			}
			return loop;
		}

		/// <summary>
		/// Linear scan of node.j; the first attribute whose h() equals the name exactly wins, and
		/// null comes back when none does.
		/// </summary>
		private string getAttribute(iNB node, string name) {
			RCi attributes = node.j;
			for (int i = 0; i < attributes.T(); i++) {
				iNQ attribute = (iNQ)attributes.v(i);
				if (attribute.h().Equals(name)) {
					return attribute.D();
				}
			}
			return null;
		}

		/// <summary>
		/// A missing attribute reaches Rim.f as null.
		/// </summary>
		private int getIntAttribute(iNB node, string name) {
			return Rim.f(getAttribute(node, name));
		}
	}
}
