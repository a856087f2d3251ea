/*
 * Builds a TransactionSchema from two JSON files. The transaction file gives the release and
 * document type texts and a TransactionSet tree of entries with id, min, max, loop and choice
 * keys. A separate segment file gives qualifier lists and segment definitions with their elements.
 * Parse reads the first file, works out where the segment file is, loads it (through a static
 * cache when UseSegmentCache is set) and then converts the TransactionSet nodes. Property keys
 * match without regard to case, and a missing required section raises PgpException 1044.
 */
namespace Ixvazo
{
	using System;
	using System.Collections;

	internal sealed class SchemaLoader3 : AtomBase
	{
		/// <summary>
		/// Static, so it applies to every load in the process; when true, each segment file path is
		/// loaded once and its table reused.
		/// </summary>
		public static bool UseSegmentCache = false;

		private const string IdKey = "id";

		private const string NameKey = "name";

		private const string DescKey = "desc";

		private const string RequiredKey = "required";

		private const string RepeatKey = "repeat";

		private const string LengthKey = "length";

		private const string MinLengthKey = "minlength";

		private const string MaxLengthKey = "maxlength";

		private const string QualifiersKey = "qualifiers";

		private const string DataTypeKey = "datatype";

		private const string QualifierRefKey = "qualifierref";

		private const string CountKey = "count";

		private const string ComponentsKey = "components";

		private const string LoopIdKey = "id";

		private const string MinKey = "min";

		private const string MaxKey = "max";

		private const string SyntaxKey = "syntax";

		private const string LoopKey = "loop";

		private const string ChoiceKey = "choice";

		/// <summary>
		/// Maps a segment file path to its loaded table of segment definitions keyed by segment
		/// name.
		/// </summary>
		private static Hashtable segmentCache = new Hashtable();

		public static TransactionSchema LoadSchema(string c, ByteStream2 d, string o)
		{
			JsonDocument document = new JsonDocument(null, new object());
			document.SetDomMode(true);
			document.SetIgnoreExtraChars(true);
			document.SetStrictMode(true);
			document.SetCacheInput(false);
			try
			{
				return SchemaLoader3.Parse(document, c, d, o);
			}
			catch (System.IO.IOException u)
			{
				// Only an IOException is wrapped here; a PgpException from parsing passes through
				// unchanged.
				throw new PgpException(u);
			}
		}

		public static void ClearCache()
		{
			lock (SchemaLoader3.segmentCache)
			{
				SchemaLoader3.segmentCache.Clear();
			}
		}

		private static TransactionSchema Parse(JsonDocument c, string d, ByteStream2 o, string p)
		{
			TransactionSchema schema = new TransactionSchema();
			SchemaLoader3.ReadInput(c, d, o);
			string root = "";
			// The Release text also names the segment file, and both sections are required.
			if (c.SelectPath("/json/Release"))
			{
				root = c.GetCurrentRawText();
				schema.DocumentType(root);
			}
			else
			{
				throw new PgpException(1044, "Invalid schema.");
			}
			if (c.SelectPath("/json/DocumentType"))
			{
				schema.Release(c.GetCurrentRawText());
			}
			else
			{
				throw new PgpException(1044, "Invalid schema.");
			}
			// With no explicit segment path, the segment file is looked for next to the schema
			// file, or in ./ when only a stream was given. A prefixed file name is tried first and
			// then <Release>.json, so a schema at dir/ts.json with Release R tries
			// dir/<prefix>R.json and then dir/R.json.
			if (p == null || p.Length <= 0)
			{
				string text = (d == null) ? "./" : (new FilePath(d).GetParent() + "/");
				string segmentPath = text + "RSSBus_" + root + ".json";
				if (!Hl7Utilities.HasValidContent(segmentPath))
				{
					segmentPath = text + root + ".json";
				}
				if (SchemaLoader3.UseSegmentCache)
				{
					Hashtable n = SchemaLoader3.GetCachedSegments(segmentPath);
					schema.SegmentTable(n);
				}
				else
				{
					schema.SegmentTable(SchemaLoader3.LoadSegments(segmentPath));
				}
			}
			else if (SchemaLoader3.UseSegmentCache)
			{
				Hashtable n2 = SchemaLoader3.GetCachedSegments(p);
				schema.SegmentTable(n2);
			}
			else
			{
				schema.SegmentTable(SchemaLoader3.LoadSegments(p));
			}
			// The TransactionSet children, from the first one on, become the top-level entries of
			// the schema.
			schema.Segments(SchemaLoader3.ReadTransactionSet(c.FindNode("/json/TransactionSet").GetFirstChild()));
			return schema;
		}

		/// <summary>
		/// o is the name of the owning segment or element and p the element's index in it; both are
		/// used only to name an unnamed element.
		/// </summary>
		private static SchemaElement ReadElement(JsonNode c, Hashtable d, string o, int p)
		{
			SchemaElement element = new SchemaElement();
			JsonNode node = c.GetFirstChild();
			JsonNode componentsNode = null;
			JsonNode syntaxNode = null;
			while (node != null)
			{
				string text = Hl7Utilities.ToLowerCase(node.GetName());
				string value = node.GetKey();
				if (text.Equals("id"))
				{
					element.Id(value);
				}
				else if (text.Equals("name"))
				{
					element.Name(value);
				}
				else if (text.Equals("desc"))
				{
					element.Description(value);
				}
				else if (text.Equals("required"))
				{
					element.ParseRequired(value);
				}
				else if (text.Equals("repeat"))
				{
					element.RepeatCount(Hl7Utilities.ParseInt(node.GetKey()));
				}
				else if (text.Equals("datatype"))
				{
					element.DataType(value);
				}
				else if (text.Equals("length"))
				{
					// length sets both limits. Keys apply in document order, so a later minlength
					// or maxlength key overrides one of them.
					element.MinLength(Hl7Utilities.ParseInt(value));
					element.MaxLength(element.MinLength());
				}
				else if (text.Equals("minlength"))
				{
					element.MinLength(Hl7Utilities.ParseInt(value));
				}
				else if (text.Equals("maxlength"))
				{
					element.MaxLength(Hl7Utilities.ParseInt(value));
				}
				else if (text.Equals("qualifiers"))
				{
					element.AddQualifier(SchemaLoader3.ReadQualifier(node));
				}
				else if (text.Equals("count"))
				{
					element.OccurrenceCount(Hl7Utilities.ParseInt(node.GetKey()));
				}
				else if (text.Equals("components"))
				{
					// Components and syntax are only noted here and read after the loop, once the
					// element's final name is known, because component names and rule subjects are
					// built from that name.
					componentsNode = node;
				}
				else if (text.Equals("syntax"))
				{
					syntaxNode = node;
				}
				else if (text.Equals("qualifierref"))
				{
					// qualifierref looks up, by trimmed name, a qualifier list loaded from the
					// segment file's Qualifiers section; an unknown name stops the load with
					// PgpException 1044.
					string qualifierName = value;
					qualifierName = qualifierName.Trim();
					SegmentData qualifier = (SegmentData)DictionaryHelper.Get(d, qualifierName);
					if (qualifier == null)
					{
						throw new PgpException(1044, "Invalid schema: Cannot find Qualifier \"" + qualifierName + "\".");
					}
					element.AddQualifier(qualifier);
				}
				node = node.GetNextSibling();
			}
			element.Name(SchemaLoader3.ResolveName(element, o, p));
			element.Id(SchemaLoader3.ResolveId(element));
			if (componentsNode != null)
			{
				SchemaLoader3.ReadComponents(element, componentsNode, d);
				// Syntax rules are read only for elements that have components.
				if (syntaxNode != null)
				{
					element.SyntaxRules(SchemaLoader3.ReadSyntaxRules(syntaxNode, element.Name()));
				}
			}
			return element;
		}

		private static void ReadComponents(SchemaElement c, JsonNode d, Hashtable o)
		{
			JsonNode node = d.GetFirstChild();
			while (node != null)
			{
				// Each component is named from the parent's name and its index, which is the
				// number of components added so far.
				SchemaElement component = SchemaLoader3.ReadElement(node, o, c.Name(), c.ComponentCount());
				if (component == null)
				{
					break;
				}
				c.AddComponent(component);
				node = node.GetNextSibling();
			}
		}

		private static void ReadInput(JsonDocument c, string d, ByteStream2 o)
		{
			// A stream passed in is read but left open. A stream opened here from the path d is
			// handed to ou() in the finally block, with its IOException ignored.
			bool openedHere = false;
			if (o == null)
			{
				try
				{
					d = new FilePath(d).GetPath();
					o = new FileInputStream(d);
				}
				catch (System.IO.IOException u)
				{
					throw new PgpException(1000, "Could not parse file: " + PgpException.GetMessage(u));
				}
				openedHere = true;
			}
			try
			{
				byte[] buffer = new byte[10000];
				int bytesRead;
				// Each chunk is decoded separately, so a multibyte character split across the
				// 10000-byte boundary depends on how GetUtf8String decodes.
				while ((bytesRead = o.qk(buffer)) > 0)
				{
					c.FeedText(StringHelper.GetUtf8String(buffer, 0, bytesRead));
				}
			}
			catch (System.IO.IOException u2)
			{
				throw new PgpException(1000, "Could not parse file: " + PgpException.GetMessage(u2));
			}
			finally
			{
				if (openedHere && o != null)
				{
					try
					{
						o.ou();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		private static Hashtable LoadSegments(string c)
		{
			Hashtable hashtable = new Hashtable();
			JsonDocument document = new JsonDocument(null, new object());
			document.SetDomMode(true);
			document.SetIgnoreExtraChars(true);
			document.SetStrictMode(true);
			document.SetCacheInput(false);
			SchemaLoader3.ReadInput(document, c, null);
			Hashtable hashtable2 = new Hashtable();
			// Qualifiers are read before segments so that qualifierref entries in elements can be
			// resolved. The Qualifiers section is optional; Segments is required.
			JsonNode node = document.FindNode("/json/Qualifiers");
			JsonNode child = null;
			if (node != null)
			{
				child = node.GetFirstChild();
				while (child != null)
				{
					SegmentData qualifier = SchemaLoader3.ReadQualifier(child);
					DictionaryHelper.SetValue(hashtable2, qualifier.GetName(), qualifier);
					child = child.GetNextSibling();
				}
			}
			node = document.FindNode("/json/Segments");
			if (node == null)
			{
				throw new PgpException(1044, "Invalid schema.");
			}
			child = node.GetFirstChild();
			while (child != null)
			{
				SegmentDefinition segment = SchemaLoader3.ReadSegment(child, hashtable2);
				if (segment == null)
				{
					// A segment node without a name ends the segment list early.
					break;
				}
				DictionaryHelper.SetValue(hashtable, segment.GetName(), segment);
				child = child.GetNextSibling();
			}
			return hashtable;
		}

		private static SegmentData ReadQualifier(JsonNode c)
		{
			SegmentData qualifier = new SegmentData();
			JsonNode node = c;
			// The node's name is the qualifier name, and each child adds its name and its key to
			// two parallel value lists.
			qualifier.SetName(node.GetName());
			node = node.GetFirstChild();
			while (node != null)
			{
				qualifier.AddElementValue(node.GetName());
				qualifier.AddComponentValue(node.GetKey());
				node = node.GetNextSibling();
			}
			return qualifier;
		}

		private static SegmentDefinition ReadSegment(JsonNode c, Hashtable d)
		{
			string text = c.GetName();
			if (text == null)
			{
				return null;
			}
			SegmentDefinition segment = new SegmentDefinition(text);
			for (JsonNode node = c.GetFirstChild(); node != null; node = node.GetNextSibling())
			{
				// Only the desc, elements and syntax keys are read; other keys are ignored.
				string propertyName = Hl7Utilities.ToLowerCase(node.GetName());
				if (propertyName.Equals("desc"))
				{
					segment.SetCode(node.GetKey());
				}
				else if (propertyName.Equals("elements"))
				{
					for (JsonNode elementNode = node.GetFirstChild(); elementNode != null; elementNode = elementNode.GetNextSibling())
					{
						// The element index is the number of elements added so far, so unnamed
						// elements are numbered in order.
						SchemaElement element = SchemaLoader3.ReadElement(elementNode, d, text, segment.CompositeCount());
						if (element == null)
						{
							break;
						}
						segment.AddComposite(element);
					}
				}
				else if (propertyName.Equals("syntax"))
				{
					segment.SetChildren(SchemaLoader3.ReadSyntaxRules(node, text));
				}
			}
			return segment;
		}

		private static ObjectList ReadTransactionSet(JsonNode c)
		{
			ObjectList list = new ObjectList();
			while (c != null)
			{
				ElementDefinition definition = SchemaLoader3.ReadLoopElement(c);
				list.Add(definition);
				c = c.GetNextSibling();
			}
			return list;
		}

		private static ElementDefinition ReadLoopElement(JsonNode c)
		{
			ElementDefinition definition = new ElementDefinition();
			JsonNode node = c.GetFirstChild();
			JsonNode syntaxNode = null;
			while (node != null)
			{
				string text = Hl7Utilities.ToLowerCase(node.GetName());
				string value = node.GetKey();
				if (text.Equals("id"))
				{
					definition.SetTag(value);
				}
				else if (text.Equals("min"))
				{
					int minOccurs = Hl7Utilities.ParseInt(value);
					definition.SetMinOccurs(minOccurs);
				}
				else if (text.Equals("max"))
				{
					// Quotes are stripped. "unbounded" becomes 999999, and any value of 0 or below
					// becomes 1, so a max of 0 allows one occurrence.
					string maxText = value.Replace("\"", "");
					if (StringHelper.EqualsIgnoreCase(maxText, "unbounded"))
					{
						definition.SetMaxOccurs(999999);
					}
					else
					{
						int maxOccurs = Hl7Utilities.ParseInt(maxText);
						definition.SetMaxOccurs((maxOccurs <= 0) ? 1 : maxOccurs);
					}
				}
				else if (text.Equals("syntax"))
				{
					syntaxNode = node;
				}
				else if (text.Equals("loop"))
				{
					SchemaLoader3.ReadChildren(node, definition);
				}
				else if (text.Equals("choice"))
				{
					// choice marks the entry as alternate and reads its children the same way loop
					// does.
					definition.SetAlternate(true);
					SchemaLoader3.ReadChildren(node, definition);
				}
				node = node.GetNextSibling();
			}
			if (syntaxNode != null)
			{
				// Syntax is read after all keys, so the rule subjects use the id even when the id
				// comes later in the node.
				definition.SetElementList(SchemaLoader3.ReadSyntaxRules(syntaxNode, definition.GetTag()));
			}
			return definition;
		}

		private static void ReadChildren(JsonNode c, ElementDefinition d)
		{
			JsonNode node = c.GetFirstChild();
			while (node != null)
			{
				ElementDefinition child = SchemaLoader3.ReadLoopElement(node);
				if (child == null)
				{
					break;
				}
				d.AddChild(child);
				node = node.GetNextSibling();
			}
		}

		private static Hashtable GetCachedSegments(string c)
		{
			// The lookup happens outside the lock and the load happens before the lock is taken,
			// so simultaneous misses on one path can each load the file; the table keeps whichever
			// table was stored last.
			if (SchemaLoader3.segmentCache.ContainsKey(c))
			{
				return (Hashtable)DictionaryHelper.Get(SchemaLoader3.segmentCache, c);
			}
			Hashtable hashtable = SchemaLoader3.LoadSegments(c);
			lock (SchemaLoader3.segmentCache)
			{
				DictionaryHelper.SetValue(SchemaLoader3.segmentCache, c, hashtable);
			}
			return hashtable;
		}

		private static ObjectList ReadSyntaxRules(JsonNode c, string d)
		{
			ObjectList list = new ObjectList();
			for (c = c.GetFirstChild(); c != null; c = c.GetNextSibling())
			{
				ElementRuleValidator rule = SchemaLoader3.ReadSyntaxRule(c, d);
				// A rule that fails to parse, or whose letter gives type 0, is dropped.
				if (rule != null && rule.GetValType() > 0)
				{
					list.Add(rule);
				}
			}
			return list;
		}

		private static ElementRuleValidator ReadSyntaxRule(JsonNode c, string d)
		{
			string text = c.GetKey();
			// A rule is one letter followed by pairs of characters, so its length must be odd and
			// at least 3: "P0102" is accepted and "P010" is not. Each pair, prefixed with d,
			// becomes one subject.
			if (text == null || text.Length < 3 || text.Length % 2 == 0)
			{
				return null;
			}
			ElementRuleValidator rule = new ElementRuleValidator();
			rule.SetValType(SchemaLoader3.RuleType(text[0]));
			for (int i = 1; i < text.Length; i += 2)
			{
				rule.AddSubject(d + StringHelper.Substring(text, i, i + 2));
			}
			return rule;
		}

		private static int RuleType(char c)
		{
			// Matching is case-sensitive; any other letter gives 0, which ReadSyntaxRules drops.
			switch (c)
			{
			case 'C':
				return 5;
			case 'E':
				return 1;
			case 'F':
				return 7;
			case 'L':
				return 6;
			case 'O':
				return 4;
			case 'P':
				return 2;
			case 'R':
				return 3;
			default:
				return 0;
			}
		}

		private static string ResolveName(SchemaElement c, string d, int o)
		{
			if (!Hl7Utilities.IsNullOrEmpty(c.Name()))
			{
				return SchemaLoader3.SanitizeName(c.Name());
			}
			// An unnamed element is named after its parent with AppendPaddedNumber(parent, index +
			// 1), so the element at index 0 passes 1.
			return Hl7Utilities.AppendPaddedNumber(d, o + 1);
		}

		private static string ResolveId(SchemaElement c)
		{
			if (!Hl7Utilities.IsNullOrEmpty(c.Id()))
			{
				return SchemaLoader3.SanitizeName(c.Id());
			}
			return "";
		}

		private static string SanitizeName(string c)
		{
			// '#' becomes '_' only in explicit names and ids; generated names are left as they
			// are.
			return c.Replace('#', '_');
		}
	}
}
