/*
 * Parses a grammar written as Python literals. ReadGrammar takes document type and version from
 * file.p() matched against two file-name patterns, finds the records module named after 'from',
 * reads it into a table of BotsRecord objects, and then reads the structure list into a
 * BotsStructureNode tree. Each Read method consumes the tokens of its own construct from one
 * tokenizer and returns null when it meets a closing bracket instead.
 */
namespace talvoria {
	using System;
	using System.Globalization;
	using System.IO;
	using System.Collections;

	internal sealed class BotsGrammarReader : RBk {

		public static BotsGrammar ReadGrammar (string path) {
			RBz file = new RBz(path);
			BotsGrammarTokenizer tokenizer = null;
			// The tokenizer is closed in finally even when parsing throws, and an IOException is
			// rethrown wrapped in RBi.
			try {
				tokenizer = new BotsGrammarTokenizer(new RCH(file));
				return ParseGrammar(tokenizer, file);
			} catch (IOException ex) {
				throw new RBi((Exception)ex);
			} finally {
				if (tokenizer != null) {
					tokenizer.Close();
				}
			}
		}

		/// <summary>
		/// Reads one element such as ['N101','M',(2,3),'ID'] or a composite whose third entry is a
		/// list of elements. The opening '[' is optional, because a caller may already have
		/// consumed it; a leading ']' ends the enclosing list and gives null.
		/// </summary>
		protected internal static BotsElement ReadElement (BotsGrammarTokenizer tokenizer) {
			if (tokenizer.IsEndOfFile()) {
				return null;
			}
			string token = tokenizer.NextToken();
			if (tokenizer.Matches(token, "[")) {
				token = tokenizer.NextToken();
			}
			else if (tokenizer.Matches(token, "]")) {
				return null;
			}

			tokenizer.RequireToken(token, "element name");
			BotsElement element = new BotsElement();
			element.SetName(token);
			tokenizer.Expect(tokenizer.NextToken(), ",");
			token = tokenizer.NextRequiredToken("element usage");
			// Only the first character of the usage token is kept.
			element.SetUsage(token [0]);
			tokenizer.Expect(tokenizer.NextToken(), ",");
			token = tokenizer.NextRequiredToken("element max length, \'(\' or \'[\'");
			// A '[' here makes the element a composite: its sub-list and the element's own ']' are
			// consumed, and no length or data type is read.
			if (tokenizer.Matches(token, "[")) {
				ReadSubElements(element, tokenizer);
				tokenizer.Expect(tokenizer.NextToken(), "]");
				return element;
			}
			// A parenthesised pair sets both min and max length; a bare number sets only the max
			// and leaves the min at 1.
			if (tokenizer.Matches(token, "(")) {
				token = tokenizer.NextRequiredToken("element min length");
				element.SetMinLength(Rim.f(token));
				tokenizer.Expect(tokenizer.NextToken(), ",");
				token = tokenizer.NextRequiredToken("element max length");
				element.SetMaxLength(Rim.f(token));
				tokenizer.Expect(tokenizer.NextToken(), ")");
			}
			else {
				element.SetMaxLength(Rim.f(token));
			}

			tokenizer.Expect(tokenizer.NextToken(), ",");
			token = tokenizer.NextToken();
			tokenizer.RequireToken(token, "element data type");
			element.SetDataType(token);
			tokenizer.Expect(tokenizer.NextToken(), "]");
			return element;
		}

		/// <summary>
		/// Three digits, five digits, one more digit and .py; for 850004010.py the two groups are
		/// 850 and 00401.
		/// </summary>
		internal static RBT X12FileNamePattern = new RBT("(\\d{3,3})(\\d{5,5})\\d\\.py");
		/// <summary>
		/// Six word characters, four letters or digits, two more word characters and .py; the first
		/// two parts give document type and version.
		/// </summary>
		internal static RBT EdifactFileNamePattern = new RBT("(\\w{6,6})([a-zA-Z0-9]{4,4})\\w\\w\\.py");

		/// <summary>
		/// Elements are separated by ','. A ']' ends the list, whether it follows an element or
		/// comes first in an empty list, where ReadElement consumes it and returns null.
		/// </summary>
		private static void ReadSubElements (BotsElement parent, BotsGrammarTokenizer tokenizer) {
			while (true) {
				BotsElement element = BotsGrammarReader.ReadElement(tokenizer);
				if (element == null) {
					break;
				}
				parent.AddSubElement(element);
				string token = tokenizer.NextToken();
				if (tokenizer.Matches(token, "]")) {
					break;
				}
				tokenizer.Expect(token, ",");
			}
			return;
		}

		/// <summary>
		/// Opens a separate tokenizer on the records file and closes it in finally.
		/// </summary>
		public static Hashtable ReadRecordDefinitions (RBz file) {
			BotsGrammarTokenizer tokenizer = new BotsGrammarTokenizer(new RCH(file));
			try {
				return BotsGrammarReader.ParseRecordDefinitions(tokenizer);
			} finally {
				tokenizer.Close();
			}
		}

		public static Hashtable ParseRecordDefinitions (BotsGrammarTokenizer tokenizer) {
			Hashtable records = new Hashtable();
			string token = null;
			// Skips every token up to 'recorddefs'; reaching end of file first raises a
			// premature-end error that names recorddefs.
			while (true) {
				token = tokenizer.NextToken();
				tokenizer.RequireToken(token, "recorddefs");
				if (tokenizer.Matches(token, "recorddefs")) {
					break;
				}
			}
			tokenizer.Expect(tokenizer.NextToken(), "=");
			tokenizer.Expect(tokenizer.NextToken(), "{");
			do {
				BotsRecord record = BotsGrammarReader.ReadRecord(tokenizer);
				if (record == null) {
					break;
				}
				RBR.D(records, record.GetName(), record);
				token = tokenizer.NextRequiredToken(", or }");
				if (tokenizer.Matches(token, "}")) {
					break;
				}
				tokenizer.Expect(token, ",");
			} while (true);
			return records;
		}

		/// <summary>
		/// Reads an entry of the form name : [ [element], [element], ... ]. It returns null at end
		/// of file, or on a token that Rim.q accepts or that is a '}' closing the table.
		/// </summary>
		public static BotsRecord ReadRecord (BotsGrammarTokenizer tokenizer) {
			if (tokenizer.IsEndOfFile()) {
				return null;
			}
			string token = tokenizer.NextToken();
			if (Rim.q(token) || tokenizer.Matches(token, "}")) {
				return null;
			}
			string recordName = token;
			tokenizer.Expect(tokenizer.NextToken(), ":");
			BotsRecord record = new BotsRecord(recordName);
			// The outer '[' is read without a check, and the next token must be the first
			// element's '['. The first ReadElement therefore starts at the element's name, while
			// the later ones see their own '['.
			token = tokenizer.NextToken();
			token = tokenizer.NextToken();
			tokenizer.Expect(token, "[");
			do {
				BotsElement element = BotsGrammarReader.ReadElement(tokenizer);
				if (element == null) {
					break;
				}
				record.AddElement(element);
				token = tokenizer.NextRequiredToken(", or ]");
				if (tokenizer.Matches(token, "]")) {
					break;
				}
				tokenizer.Expect(token, ",");
			} while (true);
			return record;
		}

		/// <summary>
		/// Reads a dict such as {ID:'N1',MIN:0,MAX:200,LEVEL:[...]}. ID, MIN, MAX and LEVEL set the
		/// node; for any other key, its single value token is read and dropped.
		/// </summary>
		public static BotsStructureNode ReadStructureNode (BotsGrammarTokenizer tokenizer) {
			if (tokenizer.IsEndOfFile()) {
				return null;
			}
			string token = tokenizer.NextToken();
			// A leading ']' ends the enclosing LEVEL or structure list and gives null.
			if (tokenizer.Matches(token, "{")) {
				token = tokenizer.NextToken();
			}
			else if (tokenizer.Matches(token, "]")) {
				return null;
			}

			BotsStructureNode node = new BotsStructureNode();
			do {
				string fieldName = token;
				tokenizer.Expect(tokenizer.NextToken(), ":");
				if (RHz.It(fieldName, "ID")) {
					node.SetTag(tokenizer.NextRequiredToken("segment tag"));
				}
				else if (RHz.It(fieldName, "MIN")) {
					node.SetMinOccurs(Rim.f(tokenizer.NextRequiredToken("min occurs")));
				}
				else if (RHz.It(fieldName, "MAX")) {
					node.SetMaxOccurs(Rim.f(tokenizer.NextRequiredToken("max occurs")));
				}
				else if (RHz.It(fieldName, "LEVEL")) {
					BotsGrammarReader.ReadStructureLevel(tokenizer, node);
				}
				else {
					tokenizer.NextRequiredToken("field value");
				}


				token = tokenizer.NextToken();
				if (tokenizer.Matches(token, "}")) {
					break;
				}
				tokenizer.Expect(token, ",");
				token = tokenizer.NextRequiredToken("field name");
			} while (true);
			return node;
		}

		/// <summary>
		/// Children follow '[' and are read until the token after one of them is ']'.
		/// </summary>
		private static void ReadStructureLevel (BotsGrammarTokenizer tokenizer, BotsStructureNode parent) {
			string token = null;
			tokenizer.Expect(tokenizer.NextToken(), "[");
			do {
				BotsStructureNode child = ReadStructureNode(tokenizer);
				if (child == null) {
					break;
				}
				parent.AddChild(child);
				token = tokenizer.NextRequiredToken(", or ]");
			} while (!tokenizer.Matches(token, "]"));
			return;
		}

		/// <summary>
		/// The records import must come before 'structure', since the search for 'structure' starts
		/// where the import scan stopped.
		/// </summary>
		private static BotsGrammar ParseGrammar (BotsGrammarTokenizer tokenizer, RBz file) {
			string token = null;
			BotsGrammar grammar = new BotsGrammar();
			ParseFileName(grammar, file.p());
			do {
				token = tokenizer.NextRequiredToken("records file name");
				if (tokenizer.Matches("from", token)) {
					token = tokenizer.NextRequiredToken("import file name");
					if (token.StartsWith("records", StringComparison.Ordinal)) {
						break;
					}
				}
			} while (true);
			// The records file name is the import name plus .py, so records004010 gives
			// records004010.py.
			RBz recordsFile = new RBz(file.g(), token + ".py");
			grammar.SetRecordDefinitions(ReadRecordDefinitions(recordsFile));
			while (true) {
				token = tokenizer.NextToken();
				tokenizer.RequireToken(token, "structure");
				if (tokenizer.Matches(token, "structure")) {
					break;
				}
			}
			tokenizer.Expect(tokenizer.NextToken(), "=");
			tokenizer.Expect(tokenizer.NextToken(), "[");
			// Only the first node of the structure list is read, and it may be followed by a
			// trailing ',' before ']'.
			grammar.SetStructure(BotsGrammarReader.ReadStructureNode(tokenizer));
			token = tokenizer.NextToken();
			if (token.Equals(",")) {
				token = tokenizer.NextToken();
			}
			tokenizer.Expect(token, "]");
			return grammar;
		}

		/// <summary>
		/// The X12 pattern is tried first; a name that matches neither pattern leaves the standard
		/// at 0 and the document type and version unset.
		/// </summary>
		private static void ParseFileName (BotsGrammar grammar, string fileName) {
			// The locks stop concurrent callers from using a shared static pattern object at the
			// same time.
			lock (X12FileNamePattern) {
				RBm x12Match = X12FileNamePattern.s(fileName);
				if (x12Match.s()) {
					grammar.SetStandard(0);
					grammar.SetDocumentType(x12Match.f(1).ToUpper(CultureInfo.InvariantCulture));
					grammar.SetVersion(x12Match.f(2).ToUpper(CultureInfo.InvariantCulture));
					return;
				}
			}
			lock (EdifactFileNamePattern) {
				RBm edifactMatch = EdifactFileNamePattern.s(fileName);
				if (edifactMatch.s()) {
					grammar.SetStandard(1);
					grammar.SetDocumentType(edifactMatch.f(1).ToUpper(CultureInfo.InvariantCulture));
					grammar.SetVersion(edifactMatch.f(2).ToUpper(CultureInfo.InvariantCulture));
				}
			}
			return;
		}

	}
}
