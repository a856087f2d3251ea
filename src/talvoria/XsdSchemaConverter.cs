/*
 * Builds an RTf document from an XML schema given as a string or a stream. The schema is loaded
 * into xmlDocument, and the root element is found either by a configured name or through an EDI
 * schemaInfo annotation. Its sequence is then walked recursively: elements whose name contains the
 * loop marker become RGT loops, and the others become RTk segments whose sequence children become
 * iBk composite or RGN simple fields. The ref and type attributes are resolved by path lookups in
 * the same document, and rules come from Rule entries under annotation recordInfo.
 */
namespace talvoria {
	using System;

	internal sealed class XsdSchemaConverter : RBk {

		private const string NameAttribute = "name";
		private const string RefAttribute = "ref";
		private const string BaseAttribute = "base";
		private const string TypeAttribute = "type";
		private const string ValueAttribute = "value";
		private const string NotesAttribute = "notes";
		private const string SequencePath = "complexType/sequence";
		private const string RecordInfoPath = "annotation/appinfo/recordInfo";
		private const string FieldInfoPath = "annotation/appinfo/fieldInfo";
		private const string ElementTag = "element";
		private const string MinOccursAttribute = "minOccurs";
		private const string MaxOccursAttribute = "maxOccurs";
		private const string X12Paired = "X12ConditionDesignatorX_Paired";
		private const string X12Required = "X12ConditionDesignatorX_Required";
		private const string X12Exclusion = "X12ConditionDesignatorX_Exclusion";
		private const string X12Conditional = "X12ConditionDesignatorX_Conditional";
		private const string X12ListConditional = "X12ConditionDesignatorX_ListConditional";
		private const string EdifactD1 = "EFACT_DependencyNote_D1";
		private const string EdifactD2 = "EFACT_DependencyNote_D2";
		private const string EdifactD3 = "EFACT_DependencyNote_D3";
		private const string EdifactD4 = "EFACT_DependencyNote_D4";
		private const string EdifactD5 = "EFACT_DependencyNote_D5";
		private const string EdifactD6 = "EFACT_DependencyNote_D6";
		private const string EdifactD7 = "EFACT_DependencyNote_D7";
		/// <summary>
		/// Any element name containing this text, compared by ordinal and with case, is taken as a
		/// loop; set it before calling Convert.
		/// </summary>
		private string loopMarker = "Loop";
		/// <summary>
		/// When set, the root is looked up by this name instead of through schemaInfo.
		/// </summary>
		private string rootElementName = "";
		/// <summary>
		/// Replaced by each Convert and read by every helper, so one instance cannot run two
		/// conversions at once.
		/// </summary>
		private iNz xmlDocument;

		public string GetLoopMarker () {
			return this.loopMarker;
		}

		public void SetLoopMarker (string value) {
			this.loopMarker = value;
			return;
		}

		public string GetRootElementName () {
			return this.rootElementName;
		}

		public void SetRootElementName (string value) {
			this.rootElementName = value;
			return;
		}

		public RTf Convert (string schema) {
			RTf document = new RTf();
			// Both overloads load the schema and call FindRootElement before naming the document
			// from the root's name attribute.
			xmlDocument = new iNz(null, new object());
			xmlDocument.fn(true);
			xmlDocument.fk(schema);
			iNB root = this.FindRootElement(document);
			document.U(GetAttribute(root, NameAttribute));
			AddChildElements(document, root);
			return document;
		}

		public RTf Convert (RCD stream) {
			xmlDocument = new iNz(null, new object());
			xmlDocument.fn(true);
			xmlDocument.fS(stream);
			RTf document = new RTf();
			iNB root = this.FindRootElement(document);
			document.U(GetAttribute(root, NameAttribute));
			AddChildElements(document, root);
			return document;
		}

		private void AddChildElements (RGV parent, iNB node) {
			iNB current = node;
			// For an element, the walk moves to its complexType/sequence child; when none comes
			// back, error 1099 is raised.
			if (current.ta().Equals("element")) {
				node = current.L(("complexType" + "/sequence"));
			}
			if (node == null) {
				throw new RBi(1099, "Complex Types with xs:all or xs:choice are not supported at this time.");
			}
			// Only children named element are taken, and those with a ref attribute are resolved
			// first.
			for (iNB child = node.tv(); child != null; child = child.tB()) {
				if (child.ta().Equals("element")) {
					if (GetAttribute(child, "ref") != null) {
						AddReferencedElement(parent, child);
					}
					else {
						AddElement(parent, child);
					}
				}
			}
			return;
		}

		/// <summary>
		/// The referenced global element is added, then its occurrence counts are replaced by those
		/// of the ref site; the site's notes replace its own only when RHz.Lx rejects them.
		/// </summary>
		private void AddReferencedElement (RGV parent, iNB node) {
			string reference = GetAttribute(node, "ref");
			string xpath = (("/schema/element[@name=\'" + reference) + "\']");
			xmlDocument.Bj(xpath);
			iNB target = xmlDocument.enx;
			RGV added = this.AddElement(parent, target);
			added.Y(GetMinOccurs(node));
			added.q(GetMaxOccurs(node));
			string notes = this.GetNotes(node);
			if (!RHz.Lx(notes)) {
				added.M(notes);
			}
			return;
		}

		private RGV AddElement (RGV parent, iNB node) {
			string name = GetAttribute(node, NameAttribute);
			if (this.IsLoop(name)) {
				return this.AddLoop(parent, node);
			}
			RTk segment = this.AddSegment(parent, node);
			// The tag is the part of segment.q() before the first '_', so N1_PartyName gives N1.
			segment.B(GetSegmentTag(segment.q()));
			return segment;
		}

		private RGV AddLoop (RGV parent, iNB node) {
			RGT loop = new RGT();
			loop.U(GetAttribute(node, NameAttribute));
			loop.Y(GetMinOccurs(node));
			loop.q(GetMaxOccurs(node));
			loop.M(this.GetNotes(node));
			// The loop's contents are built before the loop is added to its parent.
			AddChildElements(loop, node);
			parent.K(loop);
			return loop;
		}

		private RTk AddSegment (RGV parent, iNB node) {
			RTk segment = new RTk();
			segment.U(GetAttribute(node, NameAttribute));
			segment.Y(GetMinOccurs(node));
			segment.q(GetMaxOccurs(node));
			segment.M(this.GetNotes(node));
			// Every element child of the segment's complexType/sequence becomes a field, in schema
			// order.
			for (iNB child = node.L(("complexType" + "/sequence")).tv(); child != null; child = child.tB()) {
				if (child.ta().Equals("element")) {
					segment.K(CreateField(child));
				}
			}
			AddSegmentRules(segment, node);
			parent.K(segment);
			return segment;
		}

		private void AddSegmentRules (RTk segment, iNB node) {
			iNB recordInfo = GetRecordInfo(node);
			if (recordInfo == null) {
				return;
			}
			for (iNB child = recordInfo.tv(); child != null; child = child.tB()) {
				if (child.ta().Equals("Rule")) {
					// Each Rule under recordInfo is turned into an RGm and handed to segment.q.
					segment.q(CreateRule(child));
				}
			}
			return;
		}

		private iNB GetRecordInfo (iNB node) {
			// Paths are tried with "appInfo" here but "appinfo" in the notes lookup; node names
			// are matched without case, so both find the same element.
			RCk path = new RCk((("annotation" + "/appInfo/recordInfo")), "/");
			return node.B(path);
		}

		private RGm CreateRule (iNB node) {
			RGm rule = new RGm();
			// The rule type comes from the subjects attribute; the qualifier and then each
			// Subject's name are passed to rule.o in that order.
			string subjects = GetAttribute(node, "subjects");
			rule.B(GetRuleType(subjects));
			rule.o(GetAttribute(node, "qualifier"));
			for (iNB child = node.tv(); child != null; child = child.tB()) {
				if (child.ta().Equals("Subject")) {
					rule.o(GetAttribute(child, NameAttribute));
				}
			}
			return rule;
		}

		private int GetRuleType (string designator) {
			// X12 designators must match exactly.
			if (X12Paired.Equals(designator)) {
				return 2;
			}
			if (X12Required.Equals(designator)) {
				return 3;
			}
			if (X12Exclusion.Equals(designator)) {
				return 1;
			}
			if ("X12ConditionDesignatorX_Conditional".Equals(designator)) {
				return 5;
			}
			if (X12ListConditional.Equals(designator)) {
				return 6;
			}
			// EDIFACT designators only need to start with the note name, so
			// EFACT_DependencyNote_D3 and any longer name after it give 3; an unknown designator
			// gives 0.
			if (designator.StartsWith("EFACT_DependencyNote_D1", StringComparison.Ordinal)) {
				return 1;
			}
			if (designator.StartsWith("EFACT_DependencyNote_D2", StringComparison.Ordinal)) {
				return 2;
			}
			if (designator.StartsWith(XsdSchemaConverter.EdifactD3, StringComparison.Ordinal)) {
				return 3;
			}
			if (designator.StartsWith(XsdSchemaConverter.EdifactD4, StringComparison.Ordinal)) {
				return 4;
			}
			if (designator.StartsWith("EFACT_DependencyNote_D5", StringComparison.Ordinal)) {
				return 5;
			}
			if (designator.StartsWith("EFACT_DependencyNote_D6", StringComparison.Ordinal)) {
				return 6;
			}
			if (designator.StartsWith(XsdSchemaConverter.EdifactD7, StringComparison.Ordinal)) {
				return 7;
			}
			return 0;
		}

		private RsQ CreateField (iNB node) {
			// A ref wins over a type attribute, and a type attribute wins over inline content.
			if (GetAttribute(node, "ref") != null) {
				return CreateReferencedField(node);
			}
			if (GetAttribute(node, TypeAttribute) != null) {
				return CreateTypedField(node);
			}
			return CreateInlineField(node);
		}

		private RsQ CreateTypedField (iNB node) {
			string typeName = GetAttribute(node, TypeAttribute);
			RsQ field = null;
			string xpath = (("/schema/complexType[@name=\'" + typeName) + "\']");
			// A complex type of that name gives a composite whose rules come from the referencing
			// element. Otherwise the simple type of that name is used, and its data type is taken
			// from the type name rather than from its base.
			if (xmlDocument.Bc(xpath)) {
				iBk composite = this.CreateComposite(xmlDocument.enx);
				AddCompositeRules(composite, node);
				field = composite;
			}
			else {
				xpath = (("/schema/simpleType[@name=\'" + typeName) + "\']");
				xmlDocument.Bj(xpath);
				RGN element = this.CreateSimpleElement(xmlDocument.enx, null);
				element.I(this.GetDataType(typeName));
				field = element;
			}
			// The name, the occurrence counts and any non-empty notes come from the referencing
			// element.
			field.U(GetAttribute(node, NameAttribute));
			field.M(GetMinOccurs(node));
			field.v(GetMaxOccurs(node));
			string notes = this.GetNotes(node);
			if (!RHz.Lx(notes)) {
				field.L(notes);
			}
			return field;
		}

		private RsQ CreateInlineField (iNB node) {
			RsQ field = null;
			iNB complexType = node.L("complexType");
			if (complexType != null) {
				iBk composite = this.CreateComposite(complexType);
				AddCompositeRules(composite, node);
				field = composite;
			}
			else {
				field = this.CreateSimpleElement(node.L("simpleType"), node.L("annotation"));
			}
			field.U(GetAttribute(node, NameAttribute));
			field.M(GetMinOccurs(node));
			field.v(GetMaxOccurs(node));
			// Unlike the typed case, notes are set here even when empty.
			field.L(this.GetNotes(node));
			return field;
		}

		private RsQ CreateReferencedField (iNB node) {
			string reference = GetAttribute(node, "ref");
			string xpath = (("/schema/element[@name=\'" + reference) + "\']");
			xmlDocument.Bj(xpath);
			iNB target = xmlDocument.enx;
			// Recursing through CreateField lets the target be typed, inline or another ref. The
			// field keeps the target's name, while its counts and non-empty notes come from this
			// node.
			RsQ field = CreateField(target);
			field.M(GetMinOccurs(node));
			field.v(GetMaxOccurs(node));
			string notes = this.GetNotes(node);
			if (!RHz.Lx(notes)) {
				field.L(notes);
			}
			return field;
		}

		private iBk CreateComposite (iNB node) {
			iBk composite = new iBk();
			composite.U(GetAttribute(node, NameAttribute));
			// A complexType without minOccurs or maxOccurs gets 1 and 1 here; the callers then
			// overwrite these with the element's own counts.
			composite.M(GetMinOccurs(node));
			composite.v(GetMaxOccurs(node));
			iNB sequence = node.L("sequence");
			if (sequence != null) {
				for (iNB child = sequence.tv(); child != null; child = child.tB()) {
					if (child.ta().Equals("element")) {
						composite.X(CreateField(child));
					}
				}
			}
			return composite;
		}

		private void AddCompositeRules (iBk composite, iNB node) {
			// Rules are read from the element's annotation, not from the complex type's.
			iNB recordInfo = GetRecordInfo(node);
			if (recordInfo == null) {
				return;
			}
			for (iNB child = recordInfo.tv(); child != null; child = child.tB()) {
				if (child.ta().Equals("Rule")) {
					composite.D(CreateRule(child));
				}
			}
			return;
		}

		private RGN CreateSimpleElement (iNB node, iNB annotation) {
			RGN element = new RGN();
			iNB restriction = node.L("restriction");
			ApplyRestrictions(element, restriction);
			string baseType = GetAttribute(restriction, BaseAttribute);
			int dataType = this.GetDataType(baseType);
			// A base such as xs:string contains none of the upper-case codes GetDataType looks
			// for, so it gives 0. In that case the DataType attribute of appinfo/STD_Info in the
			// annotation is tried, when present.
			if (annotation != null && dataType == 0) {
				iNB info = annotation.L(("appinfo" + "/STD_Info"));
				if (info != null) {
					baseType = GetAttribute(info, "DataType");
					dataType = this.GetDataType(baseType);
				}
			}
			element.I(dataType);
			// The counts come from the simpleType node; the callers overwrite them with the
			// element's.
			element.M(GetMinOccurs(node));
			element.v(GetMaxOccurs(node));
			return element;
		}

		private string GetNotes (iNB node) {
			// recordInfo notes are preferred over fieldInfo notes; a null node, or a node with
			// neither path, gives an empty string.
			if (node != null) {
				iNB recordInfo = node.L(RecordInfoPath);
				if (recordInfo != null) {
					return GetAttribute(recordInfo, NotesAttribute);
				}
				iNB fieldInfo = node.L(FieldInfoPath);
				if (fieldInfo != null) {
					return GetAttribute(fieldInfo, NotesAttribute);
				}
			}
			return "";
		}

		private void ApplyRestrictions (RGN element, iNB restriction) {
			for (iNB facet = restriction.tv(); facet != null; facet = facet.tB()) {
				string facetName = facet.ta();
				// Each enumeration value is passed to element.K. The length facets go through
				// int.Parse, which throws FormatException on a non-numeric value.
				if (facetName.Equals("enumeration")) {
					element.K(GetAttribute(facet, ValueAttribute));
				}
				else if (facetName.Equals("minLength")) {
					element.h(int.Parse(GetAttribute(facet, ValueAttribute)));
				}
				else if (facetName.Equals("maxLength")) {
					element.X(int.Parse(GetAttribute(facet, ValueAttribute)));
				}
			}
			return;
		}

		private bool IsLoop (string name) {
			if (name.IndexOf(this.loopMarker, StringComparison.Ordinal) >= 0) {
				return true;
			}
			return false;
		}

		private string GetSegmentTag (string name) {
			int index = name.IndexOf('_');
			// Only a '_' after the first character splits the name; _X, or a name with no '_', is
			// kept whole.
			if (index > 0) {
				return RHz.Nv(name, 0, index);
			}
			return name;
		}

		private int GetMinOccurs (iNB node) {
			string value = GetAttribute(node, XsdSchemaConverter.MinOccursAttribute);
			// A missing or empty minOccurs means 1, as in XML Schema.
			if (value == null || value.Length == 0) {
				return 1;
			}
			return int.Parse(value);
		}

		private int GetMaxOccurs (iNB node) {
			string value = GetAttribute(node, "maxOccurs");
			if (value == null || value.Length == 0) {
				return 1;
			}
			// maxOccurs="unbounded" gives -1, while maxOccurs="5" gives 5.
			if (value.Equals("unbounded")) {
				return -1;
			}
			return int.Parse(value);
		}

		private iNB FindRootElement (RTf document) {
			string xpath = "";
			// With a configured name, the root is /schema/element[@name=...], and any exception
			// from that lookup becomes error 207.
			if (!RHz.It(this.rootElementName, "")) {
				try {
					xpath = (("/schema/element[@name=\'" + this.rootElementName) + "\']");
					xmlDocument.Bj(xpath);
				} catch (Exception) {
					throw new RBi(207, ((("Invalid XPath: " + xpath) + ". Failed") + ((" to find transaction" + " set root element") + ", try config \'XsdRootElement\'")));
				}
				return xmlDocument.enx;
			}
			xpath = (("/xs:schema/xs:annotation/xs:appinfo" + "/schemaInfo") + "[@standard=\'EDI\']");
			try {
				xmlDocument.Bj(xpath);
			} catch (Exception) {
				throw new RBi(207, ((("Invalid XPath: " + xpath) + ". Failed to find transaction") + ((" set root element" + ", try config") + " \'XsdRootElement\'")));
			}
			// The version, document type and root reference come from what fo returns for
			// standards_version, document_type and root_reference.
			document.c(xmlDocument.fo("standards_version"));
			document.I(xmlDocument.fo("document_type"));
			string rootReference = xmlDocument.fo("root_reference");
			// When document.p() is empty, the document type is cut from root_reference: the part
			// after document.T() and one more character, up to the next '_'. If T() gives X12 and
			// the reference is X12_850_Root, this yields 850.
			if (document.p() == null || document.p().Length == 0) {
				string prefix = document.T();
				int index = rootReference.IndexOf(prefix, StringComparison.Ordinal);
				string remainder = RHz.IM(rootReference, (index + (prefix.Length + 1)));
				index = remainder.IndexOf('_');
				if (index > 0) {
					remainder = RHz.Nv(remainder, 0, index);
				}
				document.I(remainder);
			}
			xpath = (("/schema/element[@name=\'" + rootReference) + "\']");
			xmlDocument.Bj(xpath);
			return xmlDocument.enx;
		}

		/// <summary>
		/// Attribute names must match exactly, with case. The first match wins, and null means none
		/// was found, which CreateField and the ref checks rely on.
		/// </summary>
		private string GetAttribute (iNB node, string attributeName) {
			RCi attributes = node.j;
			for (int index = 0; index < attributes.T(); index++) {
				iNQ attribute = (iNQ)attributes.v(index);
				if (attribute.h().Equals(attributeName)) {
					return attribute.D();
				}
			}
			return null;
		}

		private int GetDataType (string typeName) {
			// The tests run in order and the first hit wins. AN must come before A because every
			// AN name also contains A. ADT gives 2 before DT is ever tried, N0 gives 4 and R gives
			// 7.
			if (typeName.IndexOf("ID", StringComparison.Ordinal) >= 0) {
				return 1;
			}
			if (typeName.IndexOf("AN", StringComparison.Ordinal) >= 0) {
				return 3;
			}
			if (typeName.IndexOf("A", StringComparison.Ordinal) >= 0) {
				return 2;
			}
			if (typeName.IndexOf("DT", StringComparison.Ordinal) >= 0) {
				return 5;
			}
			if (typeName.IndexOf("TM", StringComparison.Ordinal) >= 0) {
				return 6;
			}
			if (typeName.IndexOf("N", StringComparison.Ordinal) >= 0) {
				return 4;
			}
			if (typeName.IndexOf("R", StringComparison.Ordinal) >= 0) {
				return 7;
			}
			return 0;
		}

	}
}
