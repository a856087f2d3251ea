/*
 * Parses XML, and loosely formed markup, in pieces. WriteText, AppendChars and the stream and file
 * readers append text to the xml buffer, and InternalParse runs a character state machine from
 * parserBeginIndex up to the new end, so a document can arrive in any number of chunks. Each
 * recognised piece goes through the virtual On* hooks to an optional ICommandReceiver. When DOM
 * building is on, the pieces are also assembled into an XmlNode tree whose cursor, currentNode, is
 * moved by SelectNode. Integer index fields mark spans in the buffer between calls; when content
 * caching is off, the consumed prefix is cut off before each append and every index is shifted.
 * Parse(string, ...) and FinishParsing end the input through FinishDocument, which flushes
 * trailing text and checks the end state.
 */
using System;

namespace Ixvazo
{
	internal class XmlStreamParser : SecurityProvider
	{
		public const int ReadBufferSize = 10000;

		/// <summary>
		/// Error codes carried by the PgpException instances this class throws. Several are also
		/// written as literals at the throw sites, for example 201 for a mismatched end tag and 202
		/// for a bad index or an unknown element prefix.
		/// </summary>
		public const int ErrorUnbalancedTag = 201;

		public const int ErrorInvalidIndex = 202;

		public const int ErrorInvalidAttribute = 203;

		public const int ErrorInvalidCharacter = 204;

		public const int ErrorInvalidState = 205;

		public const int ErrorUnbalancedDocument = 206;

		public const int ErrorInvalidXPath = 207;

		public const int ErrorReserved208 = 208;

		public const int ErrorReserved209 = 209;

		public const int ErrorDomUnavailable = 210;

		public const int ErrorAttributeMissing = 107;

		public const int ErrorExtendedCode = 10201;

		private const int LTXT_INIT = 0;

		private const int LTXT_LT = 1;

		private const int LTXT_MARKUP = 2;

		private const int LTXT_END = 3;

		private const int INIT = 0;

		private const int LT = 1;

		private const int XMLDECL1 = 2;

		private const int XMLDECL2 = 3;

		private const int XMLDECL3 = 4;

		private const int XMLDECL4 = 5;

		private const int XMLDECL5 = 6;

		private const int XMLDECL6 = 7;

		private const int XMLDECL7 = 8;

		private const int PI1 = 9;

		private const int PI2 = 10;

		private const int PI3 = 11;

		private const int COMM1 = 12;

		private const int COMM1_1 = 13;

		private const int COMM7 = 29;

		private const int COMM1_2 = 14;

		private const int COMM1_3 = 15;

		private const int COMM1_4 = 16;

		private const int COMM2 = 17;

		private const int COMM2_1 = 18;

		private const int COMM3 = 19;

		private const int COMM4 = 20;

		private const int COMM8 = 30;

		private const int COMM9 = 31;

		private const int CDSTART1 = 21;

		private const int CDSTART2 = 22;

		private const int CDATA1 = 23;

		private const int CDATAEND = 24;

		private const int CDATAEND1 = 25;

		private const int DOCTYPE1 = 26;

		private const int DOCTYPE2 = 27;

		private const int DOCTYPE3 = 28;

		private const byte IN_WHITESPACE = 1;

		private const byte IN_NUMERIC = 2;

		private const byte XMLCHARDATA = 4;

		private const int XMLDOC = 1;

		private const int XMLFRAGMENT = 2;

		protected internal const int OptIgnoreAttrPrefix = 0;

		protected internal const int OptIgnoreElemPrefix = 1;

		/// <summary>
		/// Pulls name=value pairs out of a processing instruction. HandlePIData reads group 1 as
		/// the name and group 3 as the value; the value may be single-quoted, double-quoted or a
		/// bare run of word characters.
		/// </summary>
		private static PatternMatcher attributePattern;

		private const string SCRIPT_TAG = "SCRIPT";

		private const string XMLNS = "xmlns";

		private const string XMLP_ERR_UNBALANCED_ELEMENT = "Unbalanced element tag: ";

		/// <summary>
		/// Shared character-class flags, indexed by char. Bit 1 marks characters the state machine
		/// skips as whitespace, bit 2 marks characters that may start a tag or attribute name, and
		/// bit 4 marks characters that may continue one. Per-instance edits go to a copy, never to
		/// this array.
		/// </summary>
		public static byte[] CharClassTable;

		/// <summary>
		/// Current state-machine state, kept between calls so parsing resumes mid-token when a
		/// chunk ends. 0 is character data, 8 follows a finished piece of markup, and the other
		/// values track tags, attributes, entities, comments, declarations and CDATA.
		/// </summary>
		private int state;

		/// <summary>
		/// Interns element and attribute names taken from buffer spans, so repeated names share one
		/// string. It is replaced on every reset.
		/// </summary>
		private StringTable baseElementAttrIndex;

		/// <summary>
		/// Name of the most recent start tag. A self-closing tag reuses it as its end-tag name.
		/// </summary>
		private string lastElementName;

		/// <summary>
		/// Name of the attribute being read, set by HandleAttr1 and cleared by HandleAttr2 once the
		/// value is stored.
		/// </summary>
		private string worksp;

		/// <summary>
		/// All text appended so far, or, when cacheContent is false, only the part not yet
		/// consumed. Every index field below points into this buffer.
		/// </summary>
		protected internal System.Text.StringBuilder xml;

		/// <summary>
		/// Turns on tag balancing, namespace scoping and the strict character checks.
		/// SetBuildDom(true) forces it on.
		/// </summary>
		private bool DTDbalancing;

		private bool buildDOM;

		private bool allowReservedChars;

		/// <summary>
		/// Set when a '&lt;' is seen in text. FinishDocument rejects input with no markup when
		/// DTDbalancing is on.
		/// </summary>
		private bool markupFound;

		/// <summary>
		/// Lets a comment end at whitespace after "--" or continue after another '-', instead of
		/// requiring "--&gt;".
		/// </summary>
		private bool htmlComments;

		/// <summary>
		/// Names of open elements, innermost last. SetAttrs matches each end tag against the last
		/// entry.
		/// </summary>
		protected internal ObjectList openTagStack;

		/// <summary>
		/// Namespace scopes, one per open element, used to resolve prefixes and popped at each end
		/// tag.
		/// </summary>
		private ScopeStack elementStack;

		protected internal ObjectList namespaceList;

		protected internal ObjectList attributeList;

		protected internal XmlNode rootNode;

		protected internal XmlNode currentNode;

		private string extraNameChars;

		private string extraStartChars;

		/// <summary>
		/// XmlNode found for lastPath. ResolvePath returns it again for a repeated absolute path,
		/// so any change to the buffer or the tree clears lastPath.
		/// </summary>
		private XmlNode cachedElement;

		private string lastPath;

		/// <summary>
		/// True between a SCRIPT start tag and its end tag. While it is set, a '&lt;' followed by a
		/// name is treated as text, but end tags are still parsed.
		/// </summary>
		private bool isCDATASection;

		/// <summary>
		/// Keeps whitespace-only runs between markup as part of text or as a node's annotation,
		/// instead of reporting them separately.
		/// </summary>
		private bool retainWS;

		private bool errorOnEmptyAttr;

		/// <summary>
		/// Index of the next unread character in xml. Parsing stops when it reaches the end index
		/// passed to InternalParse.
		/// </summary>
		private int parserBeginIndex;

		/// <summary>
		/// Start and end of the raw span of the last recognised piece, returned by GetSyncLock.
		/// When caching is off, everything before rawStartIndex may be discarded.
		/// </summary>
		private int rawStartIndex;

		private int rawEndIndex;

		/// <summary>
		/// Running count of characters removed from the front of xml. CurrentElementOffset adds it
		/// back to turn a buffer index into an offset in the whole input.
		/// </summary>
		private int currentNodeTextEndIndex;

		/// <summary>
		/// Start and end of the pending character data that FlushWorkspace will emit next.
		/// </summary>
		private int charStartIndex;

		private int charEndIndex;

		/// <summary>
		/// Start and end of the current token: an element or attribute name, an attribute value, a
		/// comment body, PI text or a declaration. GetCurrentName returns this span.
		/// </summary>
		private int startTagSaveBeginIndex;

		private int tagEndIndex;

		/// <summary>
		/// Span of an entity name, from just after '&amp;' to just before its terminator.
		/// </summary>
		private int entityStart;

		private int entityEnd;

		/// <summary>
		/// Set once an entity appears in an attribute value. The value is then built in
		/// attrValueBuffer instead of being read straight from the buffer.
		/// </summary>
		private bool populateAtt;

		/// <summary>
		/// Buffer index of the '&lt;' that opened the current tag, recorded when the character
		/// after '&lt;' is read.
		/// </summary>
		private int indexStartIndex;

		private ICommandReceiver saxClient;

		private bool allowLeadingDigit;

		/// <summary>
		/// When true, '&amp;' in text and in quoted values is left as plain text rather than
		/// starting an entity.
		/// </summary>
		private bool parseContentDirectly;

		/// <summary>
		/// When true, ReadEntity skips the OnEntity hook. The DisableEvalEntityEvent property sets
		/// it.
		/// </summary>
		private bool checkMarkup;

		/// <summary>
		/// When true, attributes go to OnAttribute instead of into attributeList, and the list is
		/// not replaced at each tag.
		/// </summary>
		private bool reportAttributes;

		/// <summary>
		/// A value of 1 makes ReadEntity decode entity references even when no DOM is being built.
		/// </summary>
		private int stringProcessingOptions;

		/// <summary>
		/// Builds the shared regex and character table once for all instances.
		/// </summary>
		static XmlStreamParser()
		{
			attributePattern = new PatternMatcher("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
			// The array has one byte per char, so any char value can index it directly.
			CharClassTable = new byte[FlagWide];
			// Space, tab, line feed, carriage return and form feed get only bit 1.
			CharClassTable[32] |= 1;
			CharClassTable[9] |= 1;
			CharClassTable[10] |= 1;
			CharClassTable[13] |= 1;
			CharClassTable[12] |= 1;
			// Colon, underscore, the ASCII letters and the following Unicode ranges get 6, which
			// sets bit 2 and bit 4: they may start and continue a name.
			CharClassTable[58] |= 6;
			CharClassTable[95] |= 6;
			int i = 65;
			for (; i <= 90; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 97; i <= 122; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 192; i <= 214; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 216; i <= 246; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 248; i <= 767; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 880; i <= 893; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 895; i <= 8191; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 8204; i <= 8205; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 8304; i <= 8591; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 11264; i <= 12271; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 12289; i <= 55295; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 63744; i <= 64975; i++)
			{
				CharClassTable[i] |= 6;
			}
			for (i = 65008; i <= 65533; i++)
			{
				CharClassTable[i] |= 6;
			}
			// Hyphen, period, digits and these combining ranges get only bit 4: they may continue
			// a name but not start one.
			CharClassTable[45] |= 4;
			CharClassTable[46] |= 4;
			CharClassTable[183] |= 4;
			for (i = 48; i <= 57; i++)
			{
				CharClassTable[i] |= 4;
			}
			for (i = 768; i <= 879; i++)
			{
				CharClassTable[i] |= 4;
			}
			for (i = 8255; i <= 8256; i++)
			{
				CharClassTable[i] |= 4;
			}
		}

		/// <summary>
		/// Both static helpers read the shared table, so they ignore per-instance additions made
		/// through currentPreScanMap.
		/// </summary>
		internal static bool IsNameStartCharacter(char c)
		{
			return (CharClassTable[c] & 2) != 0;
		}

		internal static bool IsNameCharacter(char c)
		{
			return (CharClassTable[c] & 4) != 0;
		}

		/// <summary>
		/// Table the state machine consults. It starts as the shared CharClassTable and is copied
		/// by CheckAndCreateCopy before the first per-instance edit.
		/// </summary>
		private byte[] currentPreScanMap = CharClassTable;

		private bool cacheContent = true;

		private bool validateLessThan = true;

		private bool collectNamespaces = true;

		private string xpathLocation = "";

		private bool resolveXPathOnSet = true;

		/// <summary>
		/// Bit 1 ignores unknown attribute prefixes and bit 2 ignores unknown element prefixes. The
		/// default of 3 ignores both.
		/// </summary>
		private int options = 3;

		/// <summary>
		/// When true, each newline in text triggers a FlushWorkspace(3), so OnText is raised line
		/// by line.
		/// </summary>
		private bool flushOnNewLine = true;

		/// <summary>
		/// Builds an attribute value piece by piece when it contains entities.
		/// </summary>
		private TextBuffer2 attrValueBuffer = new TextBuffer2();

		private bool checkPendingException = true;

		private bool keepQualifiedNames = true;

		/// <summary>
		/// Encoding name guessed by DetectEncoding. HandlePIData overwrites it when a parsed
		/// declaration carries an encoding pseudo-attribute.
		/// </summary>
		private string tmpEncStr = "";

		/// <summary>
		/// Resolved names of open elements, pushed at each start tag and popped at the matching end
		/// tag. SetFromRole can fill in a missing namespace URI on them.
		/// </summary>
		private System.Collections.Generic.Stack<QualifiedName> unclosedElementTags = new System.Collections.Generic.Stack<QualifiedName>();

		/// <summary>
		/// The receiver is kept only if it implements ICommandReceiver; otherwise every On* hook
		/// does nothing until SetReceiver is given one.
		/// </summary>
		public XmlStreamParser(object receiver, object value)
			: base(value)
		{
			if (receiver is ICommandReceiver)
			{
				saxClient = (ICommandReceiver)receiver;
			}
			Initialize();
		}

		/// <summary>
		/// Drops references to the buffer, tree and lists so they can be collected, then lets the
		/// base class dispose.
		/// </summary>
		public override void DisposeManaged(bool disposing)
		{
			openTagStack = null;
			elementStack = null;
			attributeList = null;
			namespaceList = null;
			baseElementAttrIndex = null;
			rootNode = null;
			currentNode = null;
			xml = null;
			base.DisposeManaged(disposing);
		}

		public void SetReceiver(object receiver)
		{
			if (receiver is ICommandReceiver)
			{
				saxClient = (ICommandReceiver)receiver;
			}
		}

		public XmlNode GetResultBytes()
		{
			return rootNode;
		}

		public void SetRootNode(XmlNode node)
		{
			rootNode = node;
		}

		public XmlNode GetOutputText()
		{
			return currentNode;
		}

		public ObjectList GetAttributes()
		{
			return attributeList;
		}

		/// <summary>
		/// Reads or writes a setting by name. A property with no value returns the current setting
		/// as a string; a property with a value sets it and returns "". Unknown names go to the
		/// base class. HasXPath, XContents, RawText and CurrentElementOffset are queries only.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("IgnoreBadAttributePrefixes"))
			{
				if (property.IsValueless())
				{
					return GetIgnoreBadAttributePrefixes().ToString();
				}
				SetIgnoreBadAttributePrefixes(property.GetBooleanValue());
			}
			else if (property.IsNamed("IgnoreBadElementPrefixes"))
			{
				if (property.IsValueless())
				{
					return GetCharsetModeValue().ToString();
				}
				SetIgnoreBadElementPrefixes(property.GetBooleanValue());
			}
			else if (property.IsNamed("CacheContent"))
			{
				if (property.IsValueless())
				{
					return GetCacheContent().ToString();
				}
				SetCacheContent(property.GetBooleanValue());
			}
			else if (property.IsNamed("DisableEvalEntityEvent"))
			{
				if (property.IsValueless())
				{
					return IsBuffering().ToString();
				}
				// Setting this to true suppresses OnEntity calls, because ReadEntity checks
				// checkMarkup.
				SetSecureTransportRequired(property.GetBooleanValue());
			}
			else if (property.IsNamed("HTMLComments"))
			{
				if (property.IsValueless())
				{
					return htmlComments.ToString();
				}
				htmlComments = property.GetBooleanValue();
			}
			else if (property.IsNamed("ResolveXPathOnSet"))
			{
				if (property.IsValueless())
				{
					return resolveXPathOnSet.ToString();
				}
				resolveXPathOnSet = property.GetBooleanValue();
			}
			else if (property.IsNamed("CustomNamespace"))
			{
				if (property.IsValueless())
				{
					return "";
				}
				// Expects "prefix:uri" text, which SetFromRole splits at the first colon.
				SetFromRole(property.GetRawValue());
			}
			else if (property.IsNamed("PreserveWhitespace"))
			{
				if (property.IsValueless())
				{
					return retainWS.ToString();
				}
				retainWS = property.GetBooleanValue();
			}
			else if (property.IsNamed("ErrorOnEmptyAttr"))
			{
				if (property.IsValueless())
				{
					return errorOnEmptyAttr.ToString();
				}
				errorOnEmptyAttr = property.GetBooleanValue();
			}
			else if (property.IsNamed("HasXPath") && !property.IsValueless())
			{
				// Reports whether the given path resolves, without moving the cursor.
				return HasNode(property.GetRawValue()).ToString();
			}
			else if (property.IsNamed("CheckPendingException"))
			{
				if (property.IsValueless())
				{
					return checkPendingException.ToString();
				}
				checkPendingException = property.GetBooleanValue();
			}
			else if (property.IsNamed("AllowLeadingDigit"))
			{
				if (property.IsValueless())
				{
					return GetAllowLeadingDigit().ToString();
				}
				SetAllowLeadingDigit(property.GetBooleanValue());
			}
			else if (property.IsNamed("XContents") && property.IsValueless())
			{
				return GetContentText();
			}
			else if (property.IsNamed("RawText") && property.IsValueless())
			{
				return GetSyncLock();
			}
			else if (property.IsNamed("StringProcessingOptions"))
			{
				if (property.IsValueless())
				{
					return IsReady().ToString();
				}
				// Stores the int unchanged. ReadEntity decodes entities when the value is 1.
				SetStringProcessingOptions(property.GetIntValue());
			}
			else if (property.IsNamed("CurrentElementOffset") && property.IsValueless())
			{
				// When the buffer is being trimmed, indexStartIndex is relative to what remains,
				// so the removed count is added. Example: 300 characters trimmed and the tag at
				// index 20 gives 320.
				if (!cacheContent)
				{
					return (currentNodeTextEndIndex + indexStartIndex).ToString();
				}
				return indexStartIndex.ToString();
			}
			else if (property.IsNamed("ValidateLessThanSign"))
			{
				if (property.IsValueless())
				{
					return validateLessThan.ToString();
				}
				validateLessThan = property.GetBooleanValue();
			}
			else if (property.IsNamed("AllowReservedCharacters"))
			{
				if (property.IsValueless())
				{
					return allowReservedChars ? "True" : "False";
				}
				allowReservedChars = property.GetBooleanValue();
			}
			else if (property.IsNamed("TreatEntityAsText"))
			{
				if (property.IsValueless())
				{
					return GetTreatEntityAsText().ToString();
				}
				SetTreatEntityAsText(property.GetBooleanValue());
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		protected internal bool PopDepth()
		{
			return retainWS;
		}

		protected internal void SetBuffering(bool value)
		{
			retainWS = value;
		}

		protected internal bool GetTreatEntityAsText()
		{
			return parseContentDirectly;
		}

		protected internal void SetTreatEntityAsText(bool value)
		{
			parseContentDirectly = value;
		}

		protected internal bool GetCurrentProgress()
		{
			return keepQualifiedNames;
		}

		protected internal void SetPreserveWhitespace(bool value)
		{
			keepQualifiedNames = value;
		}

		protected internal bool IsBuffering()
		{
			return checkMarkup;
		}

		protected internal void SetSecureTransportRequired(bool value)
		{
			checkMarkup = value;
		}

		protected internal bool GetContext()
		{
			return reportAttributes;
		}

		protected internal void SetEmitNamespaces(bool value)
		{
			reportAttributes = value;
		}

		protected internal int IsReady()
		{
			return stringProcessingOptions;
		}

		protected internal void SetStringProcessingOptions(int value)
		{
			stringProcessingOptions = value;
		}

		/// <summary>
		/// Declares a namespace from outside the document. For "a:urn:x" the first colon gives
		/// prefix "a" and URI "urn:x". Input without a colon is ignored.
		/// </summary>
		public void SetFromRole(string declaration)
		{
			int colonIndex = declaration.IndexOf(":", System.StringComparison.Ordinal);
			if (colonIndex > -1)
			{
				string prefix = StringHelper.Substring(declaration, 0, colonIndex);
				string uri = StringHelper.Substring(declaration, colonIndex + 1);
				XmlNamespace xmlNamespace = new XmlNamespace(uri, prefix);
				if (collectNamespaces)
				{
					namespaceList.Add(xmlNamespace);
				}
				// While elements are open, the declaration only fills in the empty URI of open
				// names with the same prefix and is not added to a scope. Otherwise it goes into
				// the current scope for later prefixes.
				if (unclosedElementTags.Count > 0)
				{
					foreach (QualifiedName qualifiedName in unclosedElementTags)
					{
						if (qualifiedName.Prefix.Equals(prefix) && qualifiedName.NamespaceUri.Equals(""))
						{
							qualifiedName.NamespaceUri = uri;
						}
					}
					return;
				}
				elementStack.Add(xmlNamespace);
			}
		}

		public bool GetCharCount()
		{
			return resolveXPathOnSet;
		}

		public void SetEnabled(bool value)
		{
			resolveXPathOnSet = value;
		}

		public void ParseLong(string value)
		{
		}

		/// <summary>
		/// Sets or clears bit 1 of options and leaves the other bits alone. Example: options 3 with
		/// false gives 3 &amp; -2 = 2.
		/// </summary>
		public void SetIgnoreBadAttributePrefixes(bool value)
		{
			options = (value ? (options | 1) : (options & -2));
		}

		public bool GetIgnoreBadAttributePrefixes()
		{
			return (options & 1) != 0;
		}

		public void SetIgnoreBadElementPrefixes(bool value)
		{
			options = (value ? (options | 2) : (options & -3));
		}

		public bool GetCharsetModeValue()
		{
			return (options & 2) != 0;
		}

		public void SetStreaming(bool value)
		{
			collectNamespaces = value;
		}

		/// <summary>
		/// Returns the raw text of the last recognised piece of markup.
		/// </summary>
		public string GetSyncLock()
		{
			return xml.ToString(rawStartIndex, rawEndIndex - rawStartIndex);
		}

		/// <summary>
		/// Returns the pending character-data span.
		/// </summary>
		public string WriteFromSources()
		{
			return xml.ToString(charStartIndex, charEndIndex - charStartIndex);
		}

		public string GetCurrentName()
		{
			return xml.ToString(startTagSaveBeginIndex, tagEndIndex - startTagSaveBeginIndex);
		}

		/// <summary>
		/// Returns the current attribute value. Once an entity has been seen, attrValueBuffer holds
		/// everything up to and including the last entity, so only the raw tail after it is added.
		/// Example: x&amp;amp;y yields "x", then "&amp;", then the tail "y", giving x&amp;y when
		/// entities are decoded.
		/// </summary>
		public string GetPendingText()
		{
			if (populateAtt)
			{
				if (startTagSaveBeginIndex < tagEndIndex)
				{
					attrValueBuffer.AppendText(xml.ToString(startTagSaveBeginIndex, tagEndIndex - startTagSaveBeginIndex));
				}
				return attrValueBuffer.ToText();
			}
			if (tagEndIndex > startTagSaveBeginIndex)
			{
				return xml.ToString(startTagSaveBeginIndex, tagEndIndex - startTagSaveBeginIndex);
			}
			return "";
		}

		public string GetRange(int start, int end)
		{
			return xml.ToString(start, end - start);
		}

		public string a(int start, int end)
		{
			return GetRange(start, end);
		}

		private void Initialize()
		{
			openTagStack = new ObjectList();
			elementStack = new ScopeStack();
			attributeList = new ObjectList();
			namespaceList = new ObjectList();
			ResetFields();
		}

		/// <summary>
		/// Returns the parser to its starting state with an empty buffer. Because the buffer is
		/// new, every index is reset to zero with it. Settings such as options and cacheContent are
		/// kept.
		/// </summary>
		private void ResetFields()
		{
			state = 0;
			isCDATASection = false;
			lastElementName = "";
			worksp = "";
			parserBeginIndex = 0;
			indexStartIndex = 0;
			rawStartIndex = 0;
			rawEndIndex = 0;
			currentNodeTextEndIndex = 0;
			charStartIndex = 0;
			charEndIndex = 0;
			startTagSaveBeginIndex = 0;
			tagEndIndex = 0;
			entityStart = 0;
			entityEnd = 0;
			openTagStack.Clear();
			elementStack.Reset();
			rootNode = null;
			currentNode = null;
			attributeList.Clear();
			namespaceList.Clear();
			baseElementAttrIndex = new StringTable();
			xml = new System.Text.StringBuilder();
			SetEncoding("utf-8");
		}

		internal int GetAttributeCount()
		{
			return attributeList.GetCount();
		}

		internal string GetAttributeName(int index)
		{
			return ((XmlAttribute)attributeList.Get(index)).GetLocalName();
		}

		internal string GetAttributeValueAt(int index)
		{
			return ((XmlAttribute)attributeList.Get(index)).GetValue();
		}

		/// <summary>
		/// Linear search of the current attribute list by local name; the first match wins. A
		/// missing name gives "", or throws code 107 when errorOnEmptyAttr is set.
		/// </summary>
		internal string FindAttributeValue(string name)
		{
			for (int i = 0; i < attributeList.GetCount(); i++)
			{
				XmlAttribute xmlAttribute = (XmlAttribute)attributeList.Get(i);
				if (xmlAttribute.GetLocalName().Equals(name))
				{
					return xmlAttribute.GetValue();
				}
			}
			if (errorOnEmptyAttr)
			{
				throw new PgpException(ErrorAttributeMissing, "Attribute does not exist.");
			}
			return "";
		}

		internal string FindAttributeValue(string name, bool ignoreCase)
		{
			if (!ignoreCase)
			{
				return FindAttributeValue(name);
			}
			for (int i = 0; i < attributeList.GetCount(); i++)
			{
				XmlAttribute xmlAttribute = (XmlAttribute)attributeList.Get(i);
				if (StringHelper.EqualsIgnoreCase(xmlAttribute.GetLocalName(), name))
				{
					return xmlAttribute.GetValue();
				}
			}
			if (errorOnEmptyAttr)
			{
				throw new PgpException(ErrorAttributeMissing, "Attribute does not exist.");
			}
			return "";
		}

		/// <summary>
		/// Needs a built tree. With removeNode, the current element is detached and the cursor
		/// moves to its parent; for the root the cursor becomes null. Otherwise the element is
		/// cleared in place. The path cache is dropped either way, because the tree has changed.
		/// </summary>
		public void ExitNode(bool removeNode)
		{
			if (!buildDOM || currentNode == null)
			{
				throw new PgpException(210, "BuildDOM must have been enabled when parsing the file");
			}
			if (removeNode)
			{
				if (currentNode.GetParent() == null)
				{
					currentNode = null;
				}
				else
				{
					XmlNode parent = currentNode.GetParent();
					parent.RemoveChild(currentNode);
					currentNode = parent;
				}
			}
			else
			{
				currentNode.Clear();
			}
			cachedElement = null;
			lastPath = "";
		}

		public string GetAttribute(string name)
		{
			return FindAttributeValue(name);
		}

		public void FinishParsing()
		{
			FinishDocument(true);
		}

		public void WriteRaw(string text)
		{
			WriteText(text);
		}

		public void WriteChars(char[] buffer, int offset, int count)
		{
			AppendChars(buffer, offset, count);
		}

		/// <summary>
		/// Resolves a namespace prefix from the cursor, falling back to the root when there is no
		/// cursor.
		/// </summary>
		public string GetDomValue(string prefix)
		{
			if (currentNode != null)
			{
				return currentNode.ResolveNamespace(prefix);
			}
			if (rootNode != null)
			{
				return rootNode.ResolveNamespace(prefix);
			}
			return "";
		}

		/// <summary>
		/// Consumes the leading bytes of the stream to choose an encoding, then parses the header
		/// up to the first '&gt;'. Parsing the header lets a declared encoding in it replace the
		/// guess before the caller creates its reader.
		/// </summary>
		private void DetectEncoding(ByteStream2 input)
		{
			tmpEncStr = "";
			bool hasByteOrderMark = false;
			ByteBuffer2 header = new ByteBuffer2();
			int byte1 = input.ReadByte() & 0xFF;
			int byte2 = input.ReadByte() & 0xFF;
			int byte3 = input.ReadByte() & 0xFF;
			// A three-byte UTF-8 byte order mark is dropped, and nothing is parsed here.
			if (byte1 == 239 && byte2 == 187 && byte3 == 191)
			{
				tmpEncStr = "UTF-8";
				return;
			}
			int byte4 = input.ReadByte() & 0xFF;
			if (byte1 == 0 && byte2 == 0 && byte3 == 254 && byte4 == 255)
			{
				tmpEncStr = "UTF-32BE";
			}
			else if (byte1 == 255 && byte2 == 254 && byte3 == 0 && byte4 == 0)
			{
				tmpEncStr = "UTF-32LE";
			}
			else if (byte1 == 254 && byte2 == 255)
			{
				tmpEncStr = "UTF-16BE";
				hasByteOrderMark = true;
			}
			else if (byte1 == 255 && byte2 == 254)
			{
				tmpEncStr = "UTF-16LE";
				hasByteOrderMark = true;
			}
			// UTF-32 marks are dropped and the header is not read. For UTF-16, the two bytes after
			// the mark are content and are kept.
			if (!StringHelper.IsEmpty(tmpEncStr))
			{
				if (!hasByteOrderMark)
				{
					return;
				}
				// The two bytes after a UTF-16 mark are content and are kept at the start of the
				// header.
				header.Append(new byte[2]
				{
					(byte)byte3,
					(byte)byte4
				});
			}
			else
			{
				// With no mark, the first four bytes are checked for a UTF-16 pattern, then kept
				// as the start of the header.
				if (byte1 == 0 && byte2 == 60 && byte3 == 0 && byte4 == 63)
				{
					tmpEncStr = "UTF-16BE";
				}
				else if (byte1 == 60 && byte2 == 0 && byte3 == 63 && byte4 == 0)
				{
					tmpEncStr = "UTF-16LE";
				}
				else
				{
					tmpEncStr = "UTF-8";
				}
				header.Append(new byte[4]
				{
					(byte)byte1,
					(byte)byte2,
					(byte)byte3,
					(byte)byte4
				});
			}
			// Reads bytes until one equals 62 or the stream's op() is no longer positive.
			byte current;
			do
			{
				current = (byte)(input.ReadByte() & 0xFF);
				header.Append(current);
			}
			while (current != 62 && input.op() > 0);
			string text = StringHelper.DR(header.ToByteArray(), tmpEncStr);
			// In a two-byte encoding the byte that stopped the first loop may be only half of a
			// character. More bytes are added until the decoded text really ends with '>'.
			while (!text.EndsWith(">", System.StringComparison.Ordinal) && input.op() > 0)
			{
				header.Append((byte)(input.ReadByte() & 0xFF));
				text = StringHelper.DR(header.ToByteArray(), tmpEncStr);
			}
			// Parsing the header runs HandlePIData, which may replace tmpEncStr with the declared
			// encoding.
			WriteText(text);
		}

		/// <summary>
		/// Sets the encoding from DetectEncoding, then decodes the rest of the stream in chunks of
		/// 4096 chars. Each chunk goes through WriteChars, which parses it at once. IO errors
		/// become PgpException code 305.
		/// </summary>
		public void ReadFromStream(ByteStream2 input)
		{
			try
			{
				DetectEncoding(input);
				SetEncoding(tmpEncStr);
				System.IO.StreamReader reader = new System.IO.StreamReader(input, System.Text.Encoding.GetEncoding(GetEncodingName()));
				char[] buffer = new char[4096];
				int count = 0;
				while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
				{
					WriteChars(buffer, 0, count);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex, 305, PgpException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Same header handling as ReadFromStream, but reads 10000-char chunks and appends and
		/// parses each one itself. The end state is not checked here; only the root is selected at
		/// the end.
		/// </summary>
		public void ReadFromFile(string path)
		{
			ByteStream2 input = null;
			System.IO.TextReader reader = null;
			lastPath = "";
			try
			{
				input = new FileInputStream(path);
				DetectEncoding(input);
				SetEncoding(tmpEncStr);
				reader = DictionaryHelper.CreateTextReader((ByteStream2)(System.IO.Stream)new DecodingStream(input), GetEncodingName());
				char[] buffer = new char[10000];
				int count = 0;
				while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
				{
					// Without caching, the consumed prefix is trimmed before each chunk is
					// appended, so the buffer holds only unconsumed text.
					if (cacheContent)
					{
						xml.Append(buffer, 0, count);
					}
					else
					{
						IgnoredWhiteSpaceBalanceError();
						xml.Append(buffer, 0, count);
					}
					// parserBeginIndex + count is the buffer end after the append, so each chunk
					// is parsed completely.
					Parse(parserBeginIndex + count);
					if (checkPendingException)
					{
						ThrowPendingErrors();
					}
				}
				// Moves the cursor to the root once a tree exists.
				if (rootNode != null)
				{
					ExpectXPath("/");
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex, 303, "Could not parse XML file: " + PgpException.GetMessage(ex));
			}
			finally
			{
				if (reader != null)
				{
					try
					{
						reader.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
				// If the reader was never created, the raw stream is closed with its own ou()
				// instead. Errors while closing are ignored in both cases.
				if (reader == null && input != null)
				{
					try
					{
						input.ou();
					}
					catch (System.Exception)
					{
					}
				}
			}
		}

		public virtual void CloseTagNode()
		{
			CloseOpenElement();
		}

		public void ParseWithReader(string text)
		{
			ReaderHelper readerHelper = new ReaderHelper();
			readerHelper.Load(this, text);
		}

		public void ParseStream(ByteStream2 input)
		{
			ReaderHelper readerHelper = new ReaderHelper();
			readerHelper.Load(this, input, false);
		}

		public bool HasXPathNode(string path)
		{
			return HasNode(path);
		}

		/// <summary>
		/// Unlike HasNode, this moves the cursor on success. Empty text and "." give false.
		/// </summary>
		public bool IsXPathValid(string path)
		{
			if (path == null || path.Equals("") || path.Equals("."))
			{
				return false;
			}
			if (rootNode == null)
			{
				return false;
			}
			return SelectNode(path);
		}

		/// <summary>
		/// Needs a tree built during parsing; the work itself is done by DomBuilder.
		/// </summary>
		public void BuildDomFrom(string text)
		{
			if (!buildDOM || rootNode == null)
			{
				throw new PgpException(210, "BuildDOM must have been enabled when parsing the file");
			}
			DomBuilder domBuilder = new DomBuilder();
			domBuilder.Save(this, text);
		}

		public void SetCacheContent(bool value)
		{
			cacheContent = value;
		}

		public bool GetCacheContent()
		{
			return cacheContent;
		}

		public ObjectList GetAttributeList()
		{
			return attributeList;
		}

		internal void AddAttribute(string localName, string uri, string prefix, string value)
		{
			attributeList.Add(new XmlAttribute(localName, uri, prefix, value));
		}

		public XmlNode GetNodeAt(int index)
		{
			ValidateNodeIndex(index);
			return currentNode.ChildAt(index);
		}

		internal void ValidateNodeIndex(int index)
		{
			if (index < 0 || index >= currentNode.GetChildCount())
			{
				throw new PgpException(202, "Invalid ElementIndex.");
			}
		}

		public ObjectList GetChildNodes()
		{
			if (currentNode == null)
			{
				return new ObjectList();
			}
			return currentNode.GetChildList();
		}

		public int GetNodeCount()
		{
			if (currentNode == null)
			{
				return 0;
			}
			return currentNode.GetChildCount();
		}

		public XmlNamespace GetNamespaceAt(int index)
		{
			ValidateNamespaceIndex(index);
			return (XmlNamespace)namespaceList.Get(index);
		}

		internal void ValidateNamespaceIndex(int index)
		{
			if (index < 0 || index >= namespaceList.GetCount())
			{
				throw new PgpException(202, "Invalid NamespaceIndex.");
			}
		}

		public ObjectList GetNamespaceList()
		{
			return namespaceList;
		}

		public int GetNamespaceCount()
		{
			return namespaceList.GetCount();
		}

		public string GetExtraNameChars()
		{
			if (extraNameChars != null)
			{
				return extraNameChars;
			}
			return "";
		}

		/// <summary>
		/// Marks each given character with 6 (bit 2 and bit 4) in this instance's table, so it may
		/// start or continue a name. Empty input changes nothing.
		/// </summary>
		public void SetExtraNameChars(string chars)
		{
			if (chars == null || chars.Length == 0)
			{
				return;
			}
			CheckAndCreateCopy();
			for (int i = 0; i < chars.Length; i++)
			{
				currentPreScanMap[chars[i]] |= 6;
			}
			extraNameChars = chars;
		}

		public string GetExtraStartChars()
		{
			if (extraStartChars != null)
			{
				return extraStartChars;
			}
			return "";
		}

		/// <summary>
		/// Marks each given character with bit 1 in this instance's table.
		/// </summary>
		public void SetExtraStartChars(string chars)
		{
			if (chars == null || chars.Length == 0)
			{
				return;
			}
			CheckAndCreateCopy();
			for (int i = 0; i < chars.Length; i++)
			{
				currentPreScanMap[chars[i]] |= 1;
			}
			extraStartChars = chars;
		}

		public bool GetAllowLeadingDigit()
		{
			return allowLeadingDigit;
		}

		/// <summary>
		/// Gives the digits bit 2 in this instance's table, so a tag or attribute name may begin
		/// with one.
		/// </summary>
		public void SetAllowLeadingDigit(bool allow)
		{
			if (allow)
			{
				CheckAndCreateCopy();
				for (int i = 48; i < 58; i++)
				{
					currentPreScanMap[i] |= 2;
				}
			}
			allowLeadingDigit = allow;
		}

		public int GetOptions()
		{
			return options;
		}

		public void SetOptions(int value)
		{
			options = value;
		}

		public bool GetDefaultFlag()
		{
			return flushOnNewLine;
		}

		public void SetDefaultFlag(bool value)
		{
			flushOnNewLine = value;
		}

		public bool GetBuildDom()
		{
			return buildDOM;
		}

		/// <summary>
		/// Turning DOM building on also turns on DTDbalancing and caching, because tree nodes keep
		/// buffer offsets. Turning it off stops caching but leaves DTDbalancing as it was.
		/// </summary>
		public void SetBuildDom(bool value)
		{
			buildDOM = value;
			if (value)
			{
				DTDbalancing = true;
				cacheContent = true;
				return;
			}
			cacheContent = false;
		}

		public bool GetNestingFlag()
		{
			return DTDbalancing;
		}

		public void SetNestingFlag(bool value)
		{
			DTDbalancing = value;
		}

		public int GetPosition()
		{
			return parserBeginIndex;
		}

		public void Parse(string text, bool requireDom)
		{
			Parse(text, requireDom, true);
		}

		public void a(string text, bool requireDom, bool reset)
		{
			Parse(text, requireDom, reset);
		}

		/// <summary>
		/// Parses one complete document. With reset, earlier state is flushed and cleared first.
		/// DOM building is forced on, the end state is checked, and the root is selected.
		/// </summary>
		public void Parse(string text, bool requireDom, bool reset)
		{
			if (reset)
			{
				CloseOpenElement();
			}
			SetBuildDom(true);
			WriteText(text);
			FinishDocument(requireDom);
			ExpectXPath("/");
		}

		/// <summary>
		/// Appends and parses at once. Without caching, the consumed prefix is trimmed first, which
		/// shifts parserBeginIndex, so the end index is computed after the append.
		/// </summary>
		public virtual void WriteText(string text)
		{
			lastPath = "";
			if (cacheContent)
			{
				xml.Append(text);
			}
			else
			{
				IgnoredWhiteSpaceBalanceError();
				xml.Append(text);
			}
			int length = text.Length;
			Parse(parserBeginIndex + length);
		}

		public void H(char[] buffer, int offset, int count)
		{
			WriteChars(buffer, offset, count);
		}

		public void N(bool value)
		{
			SetTreatEntityAsText(value);
		}

		/// <summary>
		/// A null buffer or a negative offset does nothing.
		/// </summary>
		public virtual void AppendChars(char[] buffer, int offset, int count)
		{
			if (buffer == null || offset < 0)
			{
				return;
			}
			lastPath = "";
			// The count is clamped to the array. Example: length 10, offset 8, count 5 gives a
			// count of 2.
			if (offset + count > buffer.Length)
			{
				count = buffer.Length - offset;
			}
			if (cacheContent)
			{
				xml.Append(buffer, offset, count);
			}
			else
			{
				IgnoredWhiteSpaceBalanceError();
				xml.Append(buffer, offset, count);
			}
			lastPath = "";
			Parse(parserBeginIndex + count);
		}

		public void EndIfFlag(bool flush)
		{
			if (flush)
			{
				FlushWorkspace(0);
			}
		}

		public void ResetAfter(bool flush)
		{
			if (flush)
			{
				FlushWorkspace(0);
			}
			ResetFields();
		}

		/// <summary>
		/// Flushes any pending text, then clears all state so a new document can follow.
		/// </summary>
		public virtual void CloseOpenElement()
		{
			// Trailing text only gets an end index when a delimiter arrives. In the text states,
			// the span is therefore extended to the end of the input so that it is flushed.
			if (charStartIndex >= charEndIndex && (state == 8 || state == 0 || state == 14))
			{
				charEndIndex = parserBeginIndex;
			}
			FlushWorkspace(0);
			ResetFields();
			xpathLocation = "";
			lastPath = "";
			cachedElement = null;
			SetLastException(null);
			markupFound = false;
		}

		/// <summary>
		/// Ends the input: trailing text is flushed with trailing whitespace split off, then the
		/// checks run in order: unclosed elements (206), a missing tree (210), a state other than 0
		/// or 8 (205), and no markup at all (205).
		/// </summary>
		internal void FinishDocument(bool requireDom)
		{
			rawEndIndex = parserBeginIndex;
			if (charStartIndex >= charEndIndex && (state == 8 || state == 0 || state == 14))
			{
				charEndIndex = parserBeginIndex;
			}
			FlushWorkspace(2);
			// Open tags left on the stack mean the document ended inside an element.
			if (DTDbalancing && openTagStack.GetCount() > 0)
			{
				throw new PgpException(ErrorUnbalancedDocument, "Document contains unbalanced elements.");
			}
			if (buildDOM && requireDom && currentNode == null)
			{
				throw new PgpException(210, "DOM tree unavailable: no XML markup was found in input text.");
			}
			// Any state other than 0 or 8 means the input stopped inside markup, such as an
			// unclosed tag, quote or comment.
			if (state != 0 && state != 8)
			{
				throw new PgpException(205, "Invalid end state for parser.");
			}
			if (DTDbalancing && !markupFound)
			{
				throw new PgpException(205, "no XML markup was found in input text.");
			}
			markupFound = false;
		}

		public string GetPrefixText()
		{
			if (currentNode == null || !cacheContent)
			{
				return "";
			}
			return GetTextRange(currentNode.line, currentNode.column);
		}

		/// <summary>
		/// Returns the element's content between its depth and offset fields. SetAttrs sets offset
		/// to the '&lt;' of the end tag, or to depth for a self-closing element, which gives "".
		/// </summary>
		public string GetContentText()
		{
			if (currentNode == null || !cacheContent)
			{
				return "";
			}
			return GetTextRange(currentNode.depth, currentNode.offset);
		}

		public string GetTextRange(int start, int end)
		{
			return xml.ToString(start, end - start);
		}

		public string GetNameText()
		{
			if (currentNode == null)
			{
				return "";
			}
			return currentNode.GetName();
		}

		public string GetValueText()
		{
			if (currentNode == null)
			{
				return "";
			}
			return currentNode.GetLocalName();
		}

		public string GetPrefix()
		{
			if (currentNode == null)
			{
				return "";
			}
			return currentNode.GetValue();
		}

		public string GetLocalName()
		{
			if (currentNode == null)
			{
				return "";
			}
			return currentNode.GetNamespaceName();
		}

		public string GetParentName()
		{
			if (currentNode == null || currentNode.GetParent() == null)
			{
				return "";
			}
			return currentNode.GetParent().GetLocalName();
		}

		public int GetNodeIndex()
		{
			if (currentNode == null)
			{
				return 0;
			}
			return currentNode.CountChildren();
		}

		public string GetTextContent()
		{
			if (currentNode == null)
			{
				return "";
			}
			return currentNode.GetPrefix();
		}

		public string GetDomText()
		{
			if (currentNode == null)
			{
				return "";
			}
			return currentNode.annotation.ToString();
		}

		public string GetLastPath()
		{
			return xpathLocation;
		}

		/// <summary>
		/// Resolves the path without moving the cursor, though the result is still cached. No tree,
		/// empty text or "." gives false.
		/// </summary>
		public bool HasNode(string path)
		{
			if (path == null || path.Equals("") || path.Equals("."))
			{
				return false;
			}
			if (rootNode == null)
			{
				return false;
			}
			return ResolvePath(path) != null;
		}

		public XmlNode GetCurrentDomNode()
		{
			return currentNode;
		}

		/// <summary>
		/// A path starting with "/" is resolved from the root; any other path from the cursor, or
		/// from the root when there is no cursor. The result, which may be null, is cached under
		/// the path.
		/// </summary>
		public XmlNode ResolvePath(string path)
		{
			// Only absolute paths are served from the cache, because a relative path depends on
			// where the cursor is.
			if (path.Equals(lastPath) && lastPath.StartsWith("/", System.StringComparison.Ordinal))
			{
				return cachedElement;
			}
			lastPath = path;
			bool absolute = false;
			if (path.StartsWith("/", System.StringComparison.Ordinal))
			{
				absolute = true;
				path = StringHelper.Substring(path, 1);
			}
			XmlNode node = null;
			if (absolute || currentNode == null)
			{
				node = rootNode;
			}
			else
			{
				node = currentNode;
			}
			PathQuery pathQuery = new PathQuery(path, "/");
			if (pathQuery.HasMoreTokens() && node != null)
			{
				node = node.SelectPath(pathQuery, absolute);
			}
			cachedElement = node;
			return node;
		}

		public void ExpectXPath(string path)
		{
			if (path == null || path.Equals("") || path.Equals("."))
			{
				return;
			}
			if (!SelectNode(path))
			{
				throw new PgpException(207, "Invalid XPath.");
			}
		}

		/// <summary>
		/// Moves the cursor to the resolved node and switches the attribute and namespace lists to
		/// that node's own lists. With resolveXPathOnSet, the stored location becomes the node's
		/// full path rather than the text given.
		/// </summary>
		public bool SelectNode(string path)
		{
			if (path == null || path.Equals("") || path.Equals("."))
			{
				return false;
			}
			if (rootNode == null)
			{
				throw new PgpException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			XmlNode node = ResolvePath(path);
			if (node != null)
			{
				currentNode = node;
				// After this, the attribute getters read the selected node's attributes, not those
				// of the last parsed tag.
				attributeList = currentNode.attributes;
				namespaceList = currentNode.namespaces;
				if (resolveXPathOnSet)
				{
					path = node.GetFullPath();
				}
				xpathLocation = path;
			}
			return node != null;
		}

		/// <summary>
		/// Copies an attribute of the element at path into output and moves the cursor there. Any
		/// failure is swallowed, leaving output cleared.
		/// </summary>
		public void ReadAttributeInto(string path, string attributeName, TextBuffer output)
		{
			try
			{
				output.Clear();
				if (HasNode(path))
				{
					ExpectXPath(path);
					output.SetText(FindAttributeValue(attributeName));
				}
			}
			catch (System.Exception)
			{
			}
		}

		public void Y(string path, TextBuffer output)
		{
			ReadTextInto(path, output);
		}

		public void K(string path, string attributeName, TextBuffer output)
		{
			ReadAttributeInto(path, attributeName, output);
		}

		public string GetSourceText(int start, int end)
		{
			return GetRange(start, end);
		}

		internal string GetAttributeValue(string name, bool ignoreCase)
		{
			return FindAttributeValue(name, ignoreCase);
		}

		/// <summary>
		/// Copies the text collected for the element at path into output and moves the cursor. Any
		/// failure is swallowed, leaving output cleared.
		/// </summary>
		public void ReadTextInto(string path, TextBuffer output)
		{
			try
			{
				output.Clear();
				if (HasNode(path))
				{
					ExpectXPath(path);
					output.SetText(GetDomText());
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// These test bits 1, 4 and 2 of this instance's table.
		/// </summary>
		protected internal bool IsInitialNameChar(char c)
		{
			return (currentPreScanMap[c] & 1) != 0;
		}

		protected internal bool IsExtendedChar(char c)
		{
			return (currentPreScanMap[c] & 4) != 0;
		}

		protected internal bool IsDigitChar(char c)
		{
			return (currentPreScanMap[c] & 2) != 0;
		}

		/// <summary>
		/// Returns true when the parser is lenient. Callers throw on bad characters only when it
		/// returns false, that is, with DTDbalancing on and allowReservedChars off.
		/// </summary>
		private bool RaiseError()
		{
			return !DTDbalancing || allowReservedChars;
		}

		/// <summary>
		/// Emits already decoded entity text and marks the pending span as consumed. Empty text
		/// changes nothing.
		/// </summary>
		private void DoCacheText(string text)
		{
			if (text.Length <= 0)
			{
				return;
			}
			OnText(text);
			if (buildDOM && currentNode != null)
			{
				currentNode.annotation += text;
			}
			rawStartIndex = rawEndIndex;
			charStartIndex = charEndIndex;
		}

		/// <summary>
		/// Emits the pending span charStartIndex..charEndIndex and advances charStartIndex past it.
		/// Mode 0 emits it all as text, mode 1 all as whitespace, mode 2 splits off trailing
		/// whitespace unless retainWS is set, and mode 3 emits text up to the trailing whitespace
		/// but keeps that whitespace pending.
		/// </summary>
		private void FlushWorkspace(int mode)
		{
			// With nothing pending, the start is moved to the read position, except in state 8
			// without retainWS.
			if (charStartIndex >= charEndIndex)
			{
				if (retainWS || state != 8)
				{
					charStartIndex = parserBeginIndex;
				}
				return;
			}
			string text;
			int textEnd;
			switch (mode)
			{
			case 0:
				text = WriteFromSources();
				OnText(text);
				if (buildDOM && currentNode != null)
				{
					currentNode.annotation += text;
				}
				break;
			case 1:
				OnWhitespace(WriteFromSources());
				break;
			// Example: a span "ab  " gives OnText("ab") and then OnWhitespace("  ").
			case 2:
				textEnd = charEndIndex;
				if (!retainWS)
				{
					while (textEnd > charStartIndex && (currentPreScanMap[xml[textEnd - 1]] & 1) != 0)
					{
						textEnd--;
					}
				}
				if (textEnd > charStartIndex)
				{
					text = xml.ToString(charStartIndex, textEnd - charStartIndex);
					OnText(text);
					if (buildDOM && currentNode != null)
					{
						currentNode.annotation += text;
					}
				}
				if (textEnd < charEndIndex)
				{
					OnWhitespace(xml.ToString(textEnd, charEndIndex - textEnd));
				}
				break;
			// Used at each newline. Emitting only the text keeps trailing whitespace pending, so
			// it can join the next line's text or be split off later.
			case 3:
				textEnd = charEndIndex;
				while (textEnd > charStartIndex && (currentPreScanMap[xml[textEnd - 1]] & 1) != 0)
				{
					textEnd--;
				}
				if (textEnd > charStartIndex)
				{
					text = xml.ToString(charStartIndex, textEnd - charStartIndex);
					OnText(text);
					rawStartIndex = rawEndIndex;
					if (buildDOM && currentNode != null)
					{
						currentNode.annotation += text;
					}
				}
				// The trailing whitespace stays pending; it is not marked consumed.
				charStartIndex = textEnd;
				return;
			}
			rawStartIndex = rawEndIndex;
			charStartIndex = charEndIndex;
		}

		/// <summary>
		/// Decodes the entity name in input[start..end) into output: the five predefined names, or
		/// a numeric reference after '#', read as hex after "#x" and as decimal otherwise. Unknown
		/// names and numbers that fail to parse leave output untouched.
		/// </summary>
		private void StripText(System.Text.StringBuilder input, int start, int end, TextBuffer2 output)
		{
			int length = end - start;
			if ((length == 2 && input[start] == 'l' && input[start + 1] == 't'))
			{
				output.AppendChar('<');
			}
			else if ((length == 2 && input[start] == 'g' && input[start + 1] == 't'))
			{
				output.AppendChar('>');
			}
			else if ((length == 3 && input[start] == 'a' && input[start + 1] == 'm' && input[start + 2] == 'p'))
			{
				output.AppendChar('&');
			}
			else if ((length == 4 && input[start] == 'a' && input[start + 1] == 'p' && input[start + 2] == 'o' && input[start + 3] == 's'))
			{
				output.AppendChar('\'');
			}
			else if ((length == 4 && input[start] == 'q' && input[start + 1] == 'u' && input[start + 2] == 'o' && input[start + 3] == 't'))
			{
				output.AppendChar('"');
			}
			else if (length > 0 && input[start] == '#')
			{
				try
				{
					int codePoint = (((input[start + 1] == 'x')) ? StringHelper.ParseLeadingHex(input.ToString(start + 2, end - (start + 2))) : int.Parse(input.ToString(start + 1, end - (start + 1))));
					output.AppendChar((char)codePoint);
				}
				catch (System.Exception)
				{
				}
			}
		}

		/// <summary>
		/// Returns the replacement text for the entity at entityStart..entityEnd. Names that are
		/// not decoded are rebuilt as '&amp;', the name and, only if present, the ';'. Example:
		/// "&amp;foo;" stays "&amp;foo;". The receiver may replace the result through OnEntity.
		/// </summary>
		private string ReadEntity(char nextChar)
		{
			TextBuffer2 tempStrBuffer = new TextBuffer2(16);
			if (buildDOM || stringProcessingOptions == 1)
			{
				StripText(xml, entityStart, entityEnd, tempStrBuffer);
			}
			// An empty name means a bare '&'. This is an error only in strict mode.
			if (tempStrBuffer.Length == 0)
			{
				string name = GetRange(entityStart, entityEnd);
				if (!RaiseError() && StringHelper.IsEmpty(name))
				{
					throw new PgpException(204, "Unescaped character " + xml[entityStart - 1] + " in the XML");
				}
				tempStrBuffer.AppendChar('&');
				tempStrBuffer.AppendText(name);
				if (nextChar == ';')
				{
					tempStrBuffer.AppendChar(nextChar);
				}
			}
			if (!checkMarkup)
			{
				string text = GetRange(entityStart, entityEnd);
				OnEntity(text, tempStrBuffer);
			}
			return tempStrBuffer.ToText();
		}

		/// <summary>
		/// Ends an element name: it is interned and, with DTDbalancing, a new namespace scope is
		/// opened and the name is pushed for the end-tag check. This must run before any attribute,
		/// so that xmlns declarations go into the new scope.
		/// </summary>
		private void HandleGenL()
		{
			lastElementName = baseElementAttrIndex.Intern(xml, startTagSaveBeginIndex, tagEndIndex);
			startTagSaveBeginIndex = parserBeginIndex;
			worksp = "";
			if (DTDbalancing)
			{
				elementStack.Push();
				openTagStack.AddItem(lastElementName);
			}
		}

		/// <summary>
		/// Ends an attribute name; the value span starts afterwards.
		/// </summary>
		private void HandleAttr1()
		{
			worksp = baseElementAttrIndex.Intern(xml, startTagSaveBeginIndex, tagEndIndex);
			startTagSaveBeginIndex = parserBeginIndex;
		}

		/// <summary>
		/// Stores the finished attribute and resets the token state for the next one. With
		/// DTDbalancing, xmlns and xmlns:p declare namespaces instead of becoming attributes;
		/// otherwise the name is resolved and added with its value.
		/// </summary>
		private void HandleAttr2()
		{
			if (DTDbalancing && worksp.StartsWith("xmlns", System.StringComparison.Ordinal))
			{
				string text = "";
				int colonIndex = worksp.IndexOf(":", System.StringComparison.Ordinal);
				if (colonIndex > 0)
				{
					text = StringHelper.Substring(worksp, colonIndex + 1);
				}
				string namespaceUri = GetCurrentName();
				XmlNamespace xmlNamespace = new XmlNamespace(namespaceUri, text);
				if (collectNamespaces)
				{
					namespaceList.Add(xmlNamespace);
				}
				elementStack.Add(xmlNamespace);
				// Attributes earlier in the same tag may use a prefix declared later in it, so
				// their URIs are filled in here.
				for (int i = 0; i < attributeList.GetCount(); i++)
				{
					XmlAttribute xmlAttribute = (XmlAttribute)attributeList.Get(i);
					if (xmlAttribute != null && text.Equals(xmlAttribute.GetPrefix()))
					{
						xmlAttribute.SetNamespaceUri(namespaceUri);
					}
				}
				OnNamespace(text, namespaceUri);
			}
			else if (reportAttributes)
			{
				OnAttribute(worksp, GetPendingText());
			}
			else
			{
				// If the prefix cannot be resolved, the attribute is still kept under its plain
				// name.
				QualifiedName qualifiedName;
				try
				{
					qualifiedName = ParseAdTag(worksp);
				}
				catch (PgpException)
				{
					qualifiedName = new QualifiedName(worksp);
				}
				AddAttribute(qualifiedName.LocalName, qualifiedName.NamespaceUri, qualifiedName.Prefix, GetPendingText());
			}
			worksp = "";
			startTagSaveBeginIndex = parserBeginIndex;
			populateAtt = false;
		}

		/// <summary>
		/// A self-closing tag: its start and end are reported one after the other.
		/// </summary>
		private void HandleStartTag()
		{
			SetElemEntry(true);
			SetAttrs(true);
		}

		/// <summary>
		/// Reports a start tag and, with DOM building, adds a child node under the cursor and moves
		/// the cursor to it. The first node without a parent becomes the root.
		/// </summary>
		private void SetElemEntry(bool selfClosing)
		{
			// Starting a SCRIPT element, in any case, makes later "<name" text literal until its
			// end tag.
			if (lastElementName.Length == 6 && StringHelper.EqualsIgnoreCase("SCRIPT", lastElementName))
			{
				isCDATASection = true;
			}
			if (buildDOM || DTDbalancing)
			{
				QualifiedName qualifiedName;
				if (DTDbalancing)
				{
					qualifiedName = ReadQualOrUnqualAttName(lastElementName, true);
				}
				else
				{
					qualifiedName = new QualifiedName((keepQualifiedNames ? lastElementName : LocalName(lastElementName)));
				}
				OnStartTag(qualifiedName.NamespaceUri, qualifiedName.LocalName, lastElementName, selfClosing);
				if (buildDOM)
				{
					// The node records the '<' index and the index just after '>', which later
					// give its markup and content ranges.
					currentNode = new XmlNode(currentNode, qualifiedName, attributeList, namespaceList, indexStartIndex, parserBeginIndex);
					if (currentNode.GetParent() == null)
					{
						rootNode = currentNode;
					}
					else
					{
						currentNode.GetParent().AppendChild(currentNode);
					}
					if (cachedElement == null && lastPath != null && lastPath.Length > 0)
					{
						lastPath = "";
					}
				}
			}
			else
			{
				OnStartTag("", (keepQualifiedNames ? lastElementName : LocalName(lastElementName)), lastElementName, selfClosing);
			}
			rawStartIndex = rawEndIndex;
		}

		/// <summary>
		/// Reports an end tag, moves the cursor to the parent and, with DTDbalancing, checks the
		/// tag against the open-tag stack and closes its namespace scope. Pending text is flushed
		/// first, so it belongs to the element being closed.
		/// </summary>
		private void SetAttrs(bool selfClosing)
		{
			FlushWorkspace(0);
			// A self-closing tag reuses the start-tag name; otherwise the name is read from the
			// end-tag span.
			string tag = ((selfClosing ? lastElementName : baseElementAttrIndex.Intern(xml, startTagSaveBeginIndex, tagEndIndex)));
			if (isCDATASection && StringHelper.EqualsIgnoreCase(tag, "SCRIPT"))
			{
				isCDATASection = false;
			}
			if (buildDOM || DTDbalancing)
			{
				QualifiedName qualifiedName;
				if (DTDbalancing)
				{
					qualifiedName = ReadQualOrUnqualAttName(tag, false);
				}
				else
				{
					qualifiedName = new QualifiedName((keepQualifiedNames ? tag : LocalName(tag)));
				}
				XmlNode parent;
				if (buildDOM && currentNode != null)
				{
					currentNode.column = parserBeginIndex;
					if (selfClosing)
					{
						currentNode.offset = currentNode.depth;
					}
					else
					{
						currentNode.offset = indexStartIndex;
					}
					// With retainWS, content that is only whitespace becomes the node's
					// annotation, because that whitespace was reported apart from text and never
					// added to it.
					if (retainWS && currentNode.GetAnnotation().Length == 0 && currentNode.offset > currentNode.depth)
					{
						bool result = true;
						for (int position = currentNode.depth; result && position < currentNode.offset; position++)
						{
							if ((currentPreScanMap[xml[position]] & 1) == 0)
							{
								result = false;
							}
						}
						string s = GetTextRange(currentNode.depth, currentNode.offset);
						if (result)
						{
							currentNode.SetAnnotation(s);
						}
					}
				}
				// The parent is taken before OnEndTag so the cursor can move up afterwards. The
				// root has no parent, so the cursor stays on it at the end of the document.
				parent = ((currentNode == null) ? null : currentNode.GetParent());
				OnEndTag(qualifiedName.NamespaceUri, qualifiedName.LocalName, tag, selfClosing);
				if (buildDOM && parent != null)
				{
					currentNode = parent;
				}
				// Example: "<a><b></a>" throws code 201 here, because the last open tag is b.
				if (DTDbalancing)
				{
					if (openTagStack.IsEmpty() || !tag.Equals(openTagStack.GetLast()))
					{
						throw new PgpException(201, "Unbalanced element tag: " + tag);
					}
					openTagStack.RemoveIndex(openTagStack.GetCount() - 1);
					System.Collections.Generic.List<XmlNamespace> list = elementStack.GetItems();
					if (list != null)
					{
						XmlNamespace xmlNamespace = null;
						for (int namespaceIndex = 0; namespaceIndex < list.Count; namespaceIndex++)
						{
							xmlNamespace = list[namespaceIndex];
							OnNamespaceEnd(xmlNamespace.GetValue());
						}
					}
					elementStack.Pop();
				}
			}
			else
			{
				OnEndTag("", (keepQualifiedNames ? tag : LocalName(tag)), tag, selfClosing);
			}
			startTagSaveBeginIndex = parserBeginIndex;
			rawStartIndex = rawEndIndex;
		}

		/// <summary>
		/// The comment body lies between "&lt;!--" and the closing "--".
		/// </summary>
		private void HandleComment()
		{
			FlushWorkspace(0);
			OnComment(GetCurrentName());
			rawStartIndex = rawEndIndex;
		}

		/// <summary>
		/// Reports a processing instruction as one string: everything between "&lt;?" and "?&gt;".
		/// If it contains a space, the text after the first space is scanned for name=value pairs.
		/// An encoding pair updates tmpEncStr, which DetectEncoding relies on.
		/// </summary>
		private void HandlePIData()
		{
			FlushWorkspace(0);
			string target;
			if (startTagSaveBeginIndex < tagEndIndex)
			{
				target = GetRange(startTagSaveBeginIndex, tagEndIndex);
			}
			else
			{
				target = "";
			}
			int spaceIndex = target.IndexOf(" ", System.StringComparison.Ordinal);
			if (spaceIndex > -1)
			{
				string input = StringHelper.Substring(target, spaceIndex + 1);
				MatchResult matchResult = attributePattern.Match(input);
				if (matchResult.HasMatch())
				{
					do
					{
						string name = matchResult.GetGroup(1);
						string value = matchResult.GetGroup(3);
						if (StringHelper.EqualsIgnoreCase(name, "encoding"))
						{
							tmpEncStr = value;
						}
						if (reportAttributes)
						{
							OnAttribute(name, value);
						}
						else
						{
							attributeList.Add(new XmlAttribute(name, "", "", value));
						}
					}
					while (matchResult.FindNext());
				}
			}
			OnDeclaration(target);
			// The pairs are in attributeList only while OnDeclaration runs, then they are removed.
			if (!reportAttributes)
			{
				attributeList.Clear();
			}
			rawStartIndex = rawEndIndex;
			startTagSaveBeginIndex = parserBeginIndex;
		}

		/// <summary>
		/// Reports everything between "&lt;!" and '&gt;', for example a DOCTYPE, as one string.
		/// </summary>
		private void HandleDocType()
		{
			FlushWorkspace(0);
			OnDocType(GetCurrentName());
			rawStartIndex = rawEndIndex;
		}

		/// <summary>
		/// Reports a "&lt;![keyword[...]]&gt;" section: the keyword is the current token and the
		/// body is the pending character span. Only a section whose keyword is exactly CDATA adds
		/// its body to the node's text.
		/// </summary>
		private void HandleCData2_3()
		{
			string cDataContent = GetCurrentName();
			string ignoredWhitespaces = "";
			if (charEndIndex > charStartIndex)
			{
				ignoredWhitespaces = WriteFromSources();
			}
			OnCData(cDataContent.Trim(), ignoredWhitespaces);
			if (buildDOM && cDataContent.Equals("CDATA") && currentNode != null)
			{
				currentNode.annotation += ignoredWhitespaces;
			}
			rawStartIndex = rawEndIndex;
			charStartIndex = parserBeginIndex;
			startTagSaveBeginIndex = parserBeginIndex;
		}

		/// <summary>
		/// At a start tag, resolves the name and pushes it. At an end tag, the top entry is popped
		/// if its qualified name matches; otherwise the name is resolved again and the stack is
		/// left alone. An empty stack gives code 201.
		/// </summary>
		private QualifiedName ReadQualOrUnqualAttName(string name, bool isStart)
		{
			QualifiedName result = null;
			if (isStart)
			{
				result = GetAttName(name);
				unclosedElementTags.Push(result);
			}
			else
			{
				try
				{
					result = unclosedElementTags.Peek();
				}
				catch (System.Exception)
				{
					throw new PgpException(201, "Unbalanced element tag: " + name);
				}
				if (result.QualifiedValue.Equals(name))
				{
					unclosedElementTags.Pop();
				}
				else
				{
					result = GetAttName(name);
				}
			}
			return result;
		}

		/// <summary>
		/// Splits at the first colon, if it is past position 0, and looks the prefix up in the
		/// namespace scopes. A name with no prefix looks up the default namespace.
		/// </summary>
		private QualifiedName GetAttName(string name)
		{
			string text = name;
			int colonIndex = text.IndexOf(':');
			string localPart;
			string prefix;
			if (colonIndex > 0)
			{
				localPart = StringHelper.Substring(text, colonIndex + 1);
				prefix = StringHelper.Substring(text, 0, colonIndex);
			}
			else
			{
				localPart = text;
				prefix = "";
			}
			string pfUri = GetPfUri(prefix);
			return new QualifiedName(prefix, localPart, pfUri, name);
		}

		/// <summary>
		/// An unknown element prefix throws code 202 unless option bit 2 is set; in that case it is
		/// only reported through WriteTokenCode and the URI is "".
		/// </summary>
		private string GetPfUri(string pfx)
		{
			XmlNamespace xmlNamespace = elementStack.Find(pfx);
			if (xmlNamespace == null)
			{
				string text = "Unknown element prefix (can't find namespace).";
				if (!GetCharsetModeValue())
				{
					throw new PgpException(202, text);
				}
				WriteTokenCode(202, text);
				return "";
			}
			return xmlNamespace.GetValue();
		}

		/// <summary>
		/// A missing prefix gives an empty URI, so unprefixed attributes take no namespace. An
		/// unknown prefix throws 203 unless option bit 1 is set.
		/// </summary>
		private string GetPfUri1(string pfx)
		{
			if (pfx == null || pfx.Length == 0)
			{
				return "";
			}
			XmlNamespace xmlNamespace = elementStack.Find(pfx);
			if (xmlNamespace == null)
			{
				string text = "Unknown attribute prefix (can't find namespace).";
				if (!GetIgnoreBadAttributePrefixes())
				{
					throw new PgpException(203, text);
				}
				WriteTokenCode(203, text);
				return "";
			}
			return xmlNamespace.GetValue();
		}

		private string LocalName(string name)
		{
			int colonIndex = name.IndexOf(':');
			if (colonIndex > 0)
			{
				return StringHelper.Substring(name, colonIndex + 1);
			}
			return name;
		}

		/// <summary>
		/// Removes the consumed prefix of the buffer before more text is added, then shifts every
		/// index down by the removed length, clamping at zero. Example: with rawStartIndex 120,
		/// parserBeginIndex 150 becomes 30.
		/// </summary>
		private void IgnoredWhiteSpaceBalanceError()
		{
			// In text, pending characters that start before the last markup span must survive, so
			// only the text before them is cut, and the cut point becomes the shift amount.
			if (state == 0 && charStartIndex < rawStartIndex)
			{
				xml.Remove(0, charStartIndex);
				rawStartIndex = charStartIndex;
				currentNodeTextEndIndex += charStartIndex;
			}
			else if (rawStartIndex > 0)
			{
				int removeCount = ((rawStartIndex < xml.Length) ? rawStartIndex : xml.Length);
				xml.Remove(0, removeCount);
				currentNodeTextEndIndex += removeCount;
			}
			// Once the prefix is cut, the markup start is 0 again.
			if (rawStartIndex > 0)
			{
				startTagSaveBeginIndex = ((startTagSaveBeginIndex < rawStartIndex) ? 0 : (startTagSaveBeginIndex - rawStartIndex));
				tagEndIndex = ((tagEndIndex < rawStartIndex) ? 0 : (tagEndIndex - rawStartIndex));
				charStartIndex = ((charStartIndex < rawStartIndex) ? 0 : (charStartIndex - rawStartIndex));
				charEndIndex = ((charEndIndex < rawStartIndex) ? 0 : (charEndIndex - rawStartIndex));
				rawEndIndex = ((rawEndIndex < rawStartIndex) ? 0 : (rawEndIndex - rawStartIndex));
				parserBeginIndex = ((parserBeginIndex < rawStartIndex) ? 0 : (parserBeginIndex - rawStartIndex));
				indexStartIndex = ((indexStartIndex < rawStartIndex) ? 0 : (indexStartIndex - rawStartIndex));
				entityStart = ((entityStart < rawStartIndex) ? 0 : (entityStart - rawStartIndex));
				entityEnd = ((entityEnd < rawStartIndex) ? 0 : (entityEnd - rawStartIndex));
				// With retainWS, the cursor node's content start is a buffer index that must move
				// with the text; this applies only while its end is still unset.
				if (retainWS && buildDOM && currentNode != null && currentNode.offset == 0 && currentNode.depth >= rawStartIndex)
				{
					currentNode.depth -= rawStartIndex;
				}
				rawStartIndex = 0;
			}
		}

		/// <summary>
		/// Splits an attribute name into prefix and local part. The xml prefix always maps to the
		/// XML namespace; any other prefix is looked up through GetPfUri1.
		/// </summary>
		private QualifiedName ParseAdTag(string name)
		{
			string text = name;
			string namespaceUri = "";
			string prefix = "";
			int colonIndex = name.IndexOf(':');
			if (colonIndex > 0)
			{
				prefix = StringHelper.Substring(name, 0, colonIndex);
				if (prefix.Equals("xml"))
				{
					namespaceUri = "http://www.w3.org/XML/1998/namespace";
				}
				text = StringHelper.Substring(name, colonIndex + 1);
			}
			if (namespaceUri.Length == 0)
			{
				namespaceUri = GetPfUri1(prefix);
			}
			return new QualifiedName(prefix, text, namespaceUri, name);
		}

		/// <summary>
		/// With checkPendingException on, errors recorded during the parse are thrown before
		/// returning.
		/// </summary>
		private void Parse(int endIndex)
		{
			InternalParse(endIndex);
			if (checkPendingException)
			{
				ThrowPendingErrors();
			}
		}

		/// <summary>
		/// Reads characters from parserBeginIndex up to endIndex, changing state as it goes. When
		/// input runs out mid-token, it returns with the state and spans saved so the next call
		/// continues. Inner loops read ahead with the same index checks.
		/// </summary>
		private void InternalParse(int endIndex)
		{
			while (parserBeginIndex != endIndex)
			{
				char c = xml[parserBeginIndex];
				parserBeginIndex++;
				// After markup, whitespace is skipped. When '<' follows, or whitespace is not
				// retained, the run is reported as whitespace; then the character is handled as
				// text.
				if (state == 8)
				{
					while ((currentPreScanMap[c] & 1) != 0)
					{
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					if (c == '<' || !retainWS)
					{
						rawEndIndex = parserBeginIndex - 1;
						charEndIndex = parserBeginIndex - 1;
						startTagSaveBeginIndex = parserBeginIndex - 1;
						FlushWorkspace(1);
					}
					state = 0;
				}
				if (state == 0)
				{
					while (true)
					{
						// Marks the text before '&' as pending and starts an entity.
						if (c == '&' && !parseContentDirectly)
						{
							charEndIndex = parserBeginIndex - 1;
							entityStart = parserBeginIndex;
							state = 14;
							break;
						}
						// Text before the tag is emitted with its trailing whitespace split off.
						// Unless attributes are being reported, a new list is made for the coming
						// tag, so lists already given to nodes stay intact.
						if (c == '<')
						{
							rawEndIndex = parserBeginIndex - 1;
							charEndIndex = parserBeginIndex - 1;
							startTagSaveBeginIndex = parserBeginIndex;
							FlushWorkspace(2);
							state = 2;
							markupFound = true;
							if (!reportAttributes)
							{
								attributeList = new ObjectList();
							}
							break;
						}
						if (c == '\n' && flushOnNewLine)
						{
							rawEndIndex = parserBeginIndex;
							charEndIndex = parserBeginIndex;
							FlushWorkspace(3);
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					continue;
				}
				// The character after '<' decides whether this is markup. Otherwise the '<' is
				// re-read as text, for example in "a < b", and strict mode with validateLessThan
				// throws code 204.
				if (state == 2)
				{
					indexStartIndex = parserBeginIndex - 2;
					if ((currentPreScanMap[c] & 2) == 0 && c != '/' && c != '?' && c != '!')
					{
						charStartIndex = parserBeginIndex - 2;
						state = 0;
						parserBeginIndex--;
						if (!RaiseError() && validateLessThan && xml[parserBeginIndex - 1] == '<')
						{
							throw new PgpException(204, "Unescaped character < in the XML");
						}
						continue;
					}
					state = 1;
				}
				// Reads a name. Then "!" starts a comment or declaration, "?" a processing
				// instruction, and "/" right after '<' an end tag.
				if (state == 1)
				{
					while ((currentPreScanMap[c] & 4) != 0)
					{
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					rawEndIndex = parserBeginIndex;
					if (c == '!')
					{
						startTagSaveBeginIndex = parserBeginIndex;
						FlushWorkspace(0);
						state = 22;
						continue;
					}
					if (c == '?')
					{
						startTagSaveBeginIndex = parserBeginIndex;
						FlushWorkspace(0);
						state = 21;
						continue;
					}
					if (c == '/' && xml[parserBeginIndex - 2] == '<')
					{
						state = 13;
						startTagSaveBeginIndex = parserBeginIndex;
						continue;
					}
					// Inside SCRIPT, the read position is moved back so the text is read again as
					// character data.
					if (isCDATASection)
					{
						charStartIndex--;
						state = 0;
						parserBeginIndex--;
						continue;
					}
					// The element name ends here. A '>' closes the tag at once, self-closing if a
					// '/' came before it; anything else starts the attribute part.
					tagEndIndex = parserBeginIndex - 1;
					HandleGenL();
					if (c == '>')
					{
						charStartIndex = parserBeginIndex;
						if (xml[parserBeginIndex - 2] == '/')
						{
							HandleStartTag();
						}
						else
						{
							SetElemEntry(false);
						}
						state = 8;
						continue;
					}
					state = 3;
					continue;
				}
				// End-tag name. A '/' followed by a character that cannot start a name is read
				// again as text.
				if (state == 13)
				{
					if (xml[parserBeginIndex - 2] == '/' && (currentPreScanMap[c] & 2) == 0)
					{
						charStartIndex--;
						state = 0;
						parserBeginIndex--;
						continue;
					}
					while ((currentPreScanMap[c] & 4) != 0)
					{
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					state = 29;
					tagEndIndex = parserBeginIndex - 1;
				}
				// Waits for the first character that is not whitespace, then closes the element.
				// Anything other than '>' leads to state 18.
				if (state == 29)
				{
					if ((currentPreScanMap[c] & 1) == 0)
					{
						rawEndIndex = parserBeginIndex;
						SetAttrs(false);
						state = ((c != '>') ? 18 : 8);
					}
					continue;
				}
				switch (state)
				{
				// Between attributes: whitespace and '/' are skipped, '>' ends the start tag, and
				// any other character starts an attribute name.
				case 3:
				{
					while ((currentPreScanMap[c] & 1) != 0 || c == '/')
					{
						charStartIndex = parserBeginIndex;
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					if (c == '>')
					{
						rawEndIndex = parserBeginIndex;
						charStartIndex = parserBeginIndex;
						if (xml[parserBeginIndex - 2] == '/')
						{
							HandleStartTag();
						}
						else
						{
							SetElemEntry(false);
						}
						state = 8;
						break;
					}
					if (!RaiseError() && (currentPreScanMap[c] & 2) == 0)
					{
						throw new PgpException(204, "Invalid character " + c + " used as the Attribute Name");
					}
					startTagSaveBeginIndex = parserBeginIndex - 1;
					state = 4;
					break;
				}
				// Attribute name. It ends at whitespace, '=', '/' or '>'; with '/' or '>', the
				// attribute has no value.
				case 4:
				{
					while (true)
					{
						bool isSpace = (currentPreScanMap[c] & 1) != 0;
						bool isClose = c == '>';
						bool isEquals = c == '=';
						bool isSlash = c == '/';
						if (isSpace || isClose || isEquals || isSlash)
						{
							tagEndIndex = parserBeginIndex - 1;
							HandleAttr1();
							if (isSpace)
							{
								state = 5;
								startTagSaveBeginIndex = parserBeginIndex;
							}
							else if (isEquals)
							{
								state = 6;
							}
							else
							{
								tagEndIndex = parserBeginIndex - 1;
								HandleAttr2();
								if (isClose)
								{
									charStartIndex = parserBeginIndex;
									if (xml[parserBeginIndex - 2] == '/')
									{
										HandleStartTag();
									}
									else
									{
										SetElemEntry(false);
									}
									state = 8;
								}
								else
								{
									state = 5;
								}
							}
							break;
						}
						if (!RaiseError() && (currentPreScanMap[c] & 4) == 0)
						{
							throw new PgpException(204, "Invalid character " + c + " used as the Attribute Name");
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// After a name and whitespace: '=' expects a value, while any other character
				// means the previous attribute had no value.
				case 5:
				{
					while ((currentPreScanMap[c] & 1) != 0)
					{
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					startTagSaveBeginIndex = parserBeginIndex - 1;
					if (c == '=')
					{
						state = 6;
					}
					else if (c != '>')
					{
						tagEndIndex = parserBeginIndex - 1;
						HandleAttr2();
						startTagSaveBeginIndex = parserBeginIndex - 1;
						state = 4;
					}
					else
					{
						rawEndIndex = parserBeginIndex;
						tagEndIndex = parserBeginIndex - 1;
						HandleAttr2();
						if (xml[parserBeginIndex - 2] == '/')
						{
							HandleStartTag();
						}
						else
						{
							SetElemEntry(false);
						}
						state = 8;
					}
					break;
				}
				// After '=': a quote starts a quoted value, '&' an unquoted value that begins with
				// an entity, and '>' an empty value, which is an error under DTDbalancing.
				case 6:
				{
					while ((currentPreScanMap[c] & 1) != 0)
					{
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					if (c == '>')
					{
						if (DTDbalancing)
						{
							throw new PgpException(204, "Invalid XML markup.");
						}
						rawEndIndex = parserBeginIndex;
						tagEndIndex = parserBeginIndex - 1;
						HandleAttr2();
						if (xml[parserBeginIndex - 2] == '/')
						{
							HandleStartTag();
						}
						else
						{
							SetElemEntry(false);
						}
						state = 8;
					}
					else if (c == '\'')
					{
						state = 11;
						startTagSaveBeginIndex = parserBeginIndex;
					}
					else if (c == '"')
					{
						state = 12;
						startTagSaveBeginIndex = parserBeginIndex;
					}
					else if (c == '&')
					{
						state = 15;
						entityStart = parserBeginIndex;
						populateAtt = true;
						attrValueBuffer.SetLength(0);
					}
					else
					{
						startTagSaveBeginIndex = parserBeginIndex - 1;
						state = 7;
					}
					break;
				}
				// An unquoted value runs until whitespace or '>'. With "/>", the slash is dropped
				// from the value and the tag is self-closing.
				case 7:
				{
					while (true)
					{
						bool isClose = c == '>';
						if (c == '&')
						{
							state = 15;
							entityStart = parserBeginIndex;
							break;
						}
						if ((currentPreScanMap[c] & 1) != 0 || isClose)
						{
							tagEndIndex = parserBeginIndex - 1;
							bool selfClosing = xml[parserBeginIndex - 2] == '/';
							if (isClose && selfClosing)
							{
								tagEndIndex = parserBeginIndex - 2;
							}
							rawEndIndex = parserBeginIndex;
							HandleAttr2();
							if (isClose)
							{
								charStartIndex = parserBeginIndex;
								if (selfClosing)
								{
									HandleStartTag();
								}
								else
								{
									SetElemEntry(false);
								}
								state = 8;
							}
							else
							{
								state = 3;
							}
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// Single-quoted value. Each '&' moves the text so far into attrValueBuffer and
				// starts entity state 16.
				case 11:
				{
					while (true)
					{
						if (c == '&' && !parseContentDirectly)
						{
							if (!populateAtt)
							{
								populateAtt = true;
								attrValueBuffer.SetLength(0);
							}
							tagEndIndex = parserBeginIndex - 1;
							entityStart = parserBeginIndex;
							state = 16;
							break;
						}
						if (c == '\'')
						{
							tagEndIndex = parserBeginIndex - 1;
							HandleAttr2();
							state = 3;
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				case 12:
				{
					while (true)
					{
						if (c == '&' && !parseContentDirectly)
						{
							if (!populateAtt)
							{
								populateAtt = true;
								attrValueBuffer.SetLength(0);
							}
							tagEndIndex = parserBeginIndex - 1;
							entityStart = parserBeginIndex;
							state = 17;
							break;
						}
						if (c == '"')
						{
							tagEndIndex = parserBeginIndex - 1;
							HandleAttr2();
							state = 3;
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// Entity in text. The name runs while characters carry bit 4 or are '#'; the first
				// other character ends it. If that character is not ';', it is read again as text.
				case 14:
				{
					while (true)
					{
						if ((currentPreScanMap[c] & 4) == 0 && c != '#')
						{
							rawEndIndex = parserBeginIndex;
							entityEnd = parserBeginIndex - 1;
							FlushWorkspace(0);
							string text = ReadEntity(c);
							charEndIndex = parserBeginIndex;
							DoCacheText(text);
							state = 0;
							if (c != ';')
							{
								charStartIndex--;
								parserBeginIndex--;
							}
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// Entity in an unquoted value. Text before it is added to the buffer and reading
				// returns to state 7.
				case 15:
				{
					while (true)
					{
						if ((currentPreScanMap[c] & 4) == 0 && c != '#')
						{
							rawEndIndex = parserBeginIndex;
							entityEnd = parserBeginIndex - 1;
							string text = ReadEntity(c);
							if (tagEndIndex > startTagSaveBeginIndex)
							{
								attrValueBuffer.AppendText(GetRange(startTagSaveBeginIndex, tagEndIndex));
							}
							attrValueBuffer.AppendText(text);
							state = 7;
							if (c != ';')
							{
								parserBeginIndex--;
							}
							else
							{
								startTagSaveBeginIndex = parserBeginIndex;
							}
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// Entity in a quoted value. After it, reading returns to the quote state it came
				// from. With ';', the raw span restarts after it; otherwise the ending character
				// is read again.
				case 16:
				case 17:
				{
					while (true)
					{
						if ((currentPreScanMap[c] & 4) == 0 && c != '#')
						{
							rawEndIndex = parserBeginIndex;
							entityEnd = parserBeginIndex - 1;
							string text = ReadEntity(c);
							attrValueBuffer.AppendText(GetRange(startTagSaveBeginIndex, tagEndIndex));
							attrValueBuffer.AppendText(text);
							tagEndIndex = entityEnd;
							startTagSaveBeginIndex = entityEnd;
							state = ((state == 16) ? 11 : 12);
							if (c != ';')
							{
								parserBeginIndex--;
							}
							else
							{
								startTagSaveBeginIndex = parserBeginIndex;
							}
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// Extra characters after an end-tag name are an error under DTDbalancing;
				// otherwise they are skipped up to '>'.
				case 18:
					if (DTDbalancing)
					{
						throw new PgpException(204, "Invalid XML markup.");
					}
					if (c == '>')
					{
						state = 0;
					}
					break;
				// After "<!-", a second '-' starts the comment body, and anything else is read as
				// a declaration.
				case 19:
					if (c == '-')
					{
						startTagSaveBeginIndex = parserBeginIndex;
						state = 20;
					}
					else
					{
						state = 23;
					}
					break;
				// States 20, 30 and 31 look for "--". A single '-' inside the body returns to
				// state 20. After "--", anything but '>' throws unless htmlComments allows it.
				case 20:
				{
					while (c != '-')
					{
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					state = 30;
					break;
				}
				case 30:
					state = ((c == '-') ? 31 : 20);
					break;
				case 31:
				{
					if (htmlComments)
					{
						if (c == '-')
						{
							state = 19;
							break;
						}
						if (char.IsWhiteSpace(c))
						{
							if (xml[parserBeginIndex - 3] == '-' && xml[parserBeginIndex - 2] == '-')
							{
								rawEndIndex = parserBeginIndex;
								tagEndIndex = parserBeginIndex - 3;
								HandleComment();
							}
							break;
						}
					}
					if (c != '>')
					{
						throw new PgpException(204, "Invalid XML: extra characters in comment declaration.");
					}
					rawEndIndex = parserBeginIndex;
					tagEndIndex = parserBeginIndex - 3;
					HandleComment();
					charStartIndex = parserBeginIndex;
					state = 8;
					break;
				}
				// Processing instruction: it ends at "?>".
				case 21:
				{
					while (true)
					{
						if (c == '>' && xml[parserBeginIndex - 2] == '?')
						{
							rawEndIndex = parserBeginIndex;
							tagEndIndex = parserBeginIndex - 2;
							HandlePIData();
							state = 8;
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// After "<!": '-' starts a comment, '>' ends an empty declaration, '[' starts a
				// marked section, and anything else starts a declaration.
				case 22:
					if (c == '-')
					{
						state = 19;
					}
					else if (c == '>')
					{
						charStartIndex = parserBeginIndex;
						state = 8;
					}
					else if (c == '[')
					{
						startTagSaveBeginIndex = parserBeginIndex;
						state = 25;
					}
					else
					{
						state = 23;
					}
					break;
				// Declaration body. Quoted strings and bracketed internal subsets are skipped
				// whole so that a '>' inside them does not end it.
				case 23:
				{
					while (state == 23)
					{
						if (c == '>')
						{
							rawEndIndex = parserBeginIndex;
							tagEndIndex = parserBeginIndex - 1;
							HandleDocType();
							state = 8;
						}
						else if (c == '[')
						{
							state = 28;
						}
						else if (c == '"')
						{
							state = 27;
						}
						else if (c == '\'')
						{
							state = 26;
						}
						else
						{
							if (parserBeginIndex == endIndex)
							{
								return;
							}
							c = xml[parserBeginIndex++];
						}
					}
					break;
				}
				// Section body: it ends at "]]>", and the body before those three characters is
				// what HandleCData2_3 reports.
				case 24:
				{
					while (true)
					{
						if (c == '>' && xml[parserBeginIndex - 2] == ']' && xml[parserBeginIndex - 3] == ']')
						{
							rawEndIndex = parserBeginIndex;
							charEndIndex = parserBeginIndex - 3;
							HandleCData2_3();
							state = 0;
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// Reads the section keyword up to '['; the keyword becomes the current token and
				// the body starts after it. "]>" before any '[' ends the section with an empty
				// body.
				case 25:
				{
					while (true)
					{
						if (c == '[')
						{
							state = 24;
							charStartIndex = parserBeginIndex;
							tagEndIndex = parserBeginIndex - 1;
							break;
						}
						if (c == '>' && xml[parserBeginIndex - 2] == ']')
						{
							rawEndIndex = parserBeginIndex;
							tagEndIndex = parserBeginIndex - 2;
							HandleCData2_3();
							state = 0;
							break;
						}
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					break;
				}
				// Skips to the matching quote or ']' and returns to the declaration.
				case 26:
				case 27:
				case 28:
				{
					char terminator = ((state == 26) ? '\'' : ((state == 27) ? '"' : ']'));
					while (c != terminator)
					{
						if (parserBeginIndex == endIndex)
						{
							return;
						}
						c = xml[parserBeginIndex++];
					}
					state = 23;
					break;
				}
				}
			}
		}

		/// <summary>
		/// Copies the shared table before the first per-instance edit, so extra name characters set
		/// on one parser do not affect others.
		/// </summary>
		private void CheckAndCreateCopy()
		{
			if (currentPreScanMap == CharClassTable)
			{
				currentPreScanMap = new byte[CharClassTable.Length];
				SystemUtils.CopyElements(CharClassTable, 0, currentPreScanMap, 0, CharClassTable.Length);
			}
		}

		/// <summary>
		/// The On* hooks forward to the receiver when there is one. They are virtual, so a subclass
		/// can handle the events itself.
		/// </summary>
		public virtual void OnText(string data)
		{
			if (saxClient != null)
			{
				saxClient.RaiseWarning(data);
			}
		}

		public virtual void OnNamespace(string prefix, string uri)
		{
			if (saxClient != null)
			{
				saxClient.RaiseReset(prefix, uri);
			}
		}

		public virtual void OnNamespaceEnd(string prefix)
		{
			if (saxClient != null)
			{
				saxClient.RaiseDebug(prefix);
			}
		}

		public virtual void OnWhitespace(string data)
		{
			if (saxClient != null)
			{
				saxClient.RaiseClosed(data);
			}
		}

		/// <summary>
		/// The receiver gets the replacement text in a one-element array, and whatever it leaves
		/// there replaces the buffer's contents.
		/// </summary>
		public virtual void OnEntity(string name, TextBuffer2 buffer)
		{
			if (saxClient != null)
			{
				string[] values = new string[1] { buffer.ToText() };
				saxClient.RaiseListChanged(name, values);
				buffer.SetLength(0);
				buffer.AppendText(values[0]);
			}
		}

		public virtual void OnStartTag(string uri, string localName, string qName, bool selfClosing)
		{
			if (saxClient != null)
			{
				saxClient.RaiseStateChanged(uri, localName, qName, selfClosing);
			}
		}

		public virtual void OnEndTag(string uri, string localName, string qName, bool selfClosing)
		{
			if (saxClient != null)
			{
				saxClient.RaiseProgress(uri, localName, qName, selfClosing);
			}
		}

		/// <summary>
		/// Does nothing unless overridden; with reportAttributes on, these attributes are otherwise
		/// lost.
		/// </summary>
		public virtual void OnAttribute(string name, string value)
		{
		}

		public virtual void OnDeclaration(string text)
		{
			if (saxClient != null)
			{
				saxClient.RaiseLoaded(text);
			}
		}

		public virtual void OnComment(string data)
		{
			if (saxClient != null)
			{
				saxClient.RaiseNotice(data);
			}
		}

		public virtual void OnCData(string keyword, string data)
		{
			if (saxClient != null)
			{
				saxClient.RaiseSaved(keyword, data);
			}
		}

		public virtual void OnDocType(string data)
		{
			if (saxClient != null)
			{
				saxClient.RaiseOpened(data);
			}
		}

		/// <summary>
		/// Forwards non-fatal notices, such as ignored unknown prefixes, to the receiver.
		/// </summary>
		public override void WriteTokenCode(int errorCode, string description)
		{
			if (saxClient != null)
			{
				saxClient.WriteTokenCode(errorCode, description);
			}
		}
	}
}
