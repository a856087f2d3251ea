/*
 * Parses JSON text incrementally with a character-driven state machine. Depending on settings, it
 * either builds a tree of JsonNode objects or tracks the current location on a PathStack, and in
 * both cases it forwards tokens to an optional ISignalWriter. Text arrives through FeedText,
 * FeedChars, FeedString or FeedBuffer and is appended to the shared input buffer, and ProcessChar
 * runs until every new character is consumed. ValidateEndState then checks that parsing stopped in
 * a state that is acceptable for the chosen input format. In DOM mode, ResolvePath and the Select
 * methods move CurrentNode through the tree, the edit methods change it and flag changed nodes,
 * and Serialize writes flagged nodes back out while unflagged ones are sliced from the cached
 * input.
 */
using System.Collections.Generic;
using System;

namespace Ixvazo {

internal sealed class JsonDocument:ExpectSession
{
	public const int ErrorBaseCode = 0x2710;
	/// <summary>
	/// The throws below use these values as literals: 0x2818 mostly for markup and end-state
	/// failures, 0x2819 for path failures, and 0x281a when no DOM tree exists.
	/// </summary>
	public const int ErrorCodeUnknown = 0x2817;
	public const int ErrorCodeInvalidJson = 0x2818;
	public const int ErrorCodeInvalidXPath = 0x2819;
	public const int ErrorCodeDomUnavailable = 0x281a;
	public const int LastStateMarker = 0x10;
	/// <summary>
	/// Input formats accepted by SetInputFormat. ProcessChar and ValidateEndState treat 1 and 3 the
	/// same way, and only 2 uses the recordStart and recordEnd delimiters.
	/// </summary>
	public const int FormatSingleDocument = 0;
	public const int FormatDocumentSequence = 1;
	public const int FormatDelimitedRecords = 2;
	public const int FormatSequenceWithSeparators = 3;
	/// <summary>
	/// Node tags: ProcessChar, CloseValue and CreateValueNode use these numbers directly, with 0 to
	/// 5 for object, array, string, number, boolean and null; 6 is accepted by CreateValueNode,
	/// where the type is then taken from the parsed value.
	/// </summary>
	public const int TypeBoolean = 4;
	public const int TypeNull = 5;
	public const int TypeAny = 6;
	public const int TypeObject = 0;
	public const int TypeArray = 1;
	public const int TypeString = 2;
	public const int TypeNumber = 3;
	/// <summary>
	/// Bits for SetParseOptions: bit 1 strips surrounding quotes and bit 2 resolves escape
	/// sequences in DecodeText, so 3 does both.
	/// </summary>
	private const int ParseRaw = 0;
	private const int ParseStripQuotes = 1;
	private const int ParseUnescape = 2;
	private const int ParseFull = 3;
	/// <summary>
	/// UsesJsonPath only compares against 2; any other mode lets PathWalker.IsPathExpression
	/// decide.
	/// </summary>
	private const int PathModeAuto = 0;
	private const int PathModeXPath = 1;
	private const int PathModeJsonPath = 2;
	/// <summary>
	/// Parser states. ProcessChar's switch uses the bare numbers, so case 8 is StateNumber and case
	/// 11 is StateAfterValue; 13 has no case and is handled after the switch.
	/// </summary>
	private const int StateStart = 0;
	private const int StateValue = 1;
	private const int StateObjectStart = 2;
	private const int StateArrayStart = 3;
	private const int StateObjectKey = 4;
	private const int StateElement = 5;
	private const int StateKeyString = 6;
	private const int StateStringValue = 7;
	private const int StateNumber = 8;
	private const int StateLiteral = 9;
	private const int StateAfterKey = 10;
	private const int StateAfterValue = 11;
	private const int StateEnd = 12;
	private const int StateValueComplete = 13;
	private const int StateRecordStart = 14;
	private const int StateRecordEnd = 15;
	/// <summary>
	/// Character classes from CharClasses: class 1 characters are skipped between tokens, class 2
	/// characters continue a number, and a class 1 or class 4 character ends a number or literal
	/// (the mask 5 tests both).
	/// </summary>
	private const int CharWhitespace = 1;
	private const int CharNumber = 2;
	private const int CharDelimiter = 4;
	private const int CharOther = 8;
	protected internal const int WriteModeNone = 0;
	protected internal const int WriteModeIndent = 1;
	protected internal const int WriteModeCompact = 2;
	protected internal const int WriteModeFull = 3;
	/// <summary>
	/// Kinds passed to EmitToken: 0 raises a string value, 1 raises the pending text as a number
	/// token, 2 pushes the token as a name.
	/// </summary>
	private const int TokenValue = 0;
	private const int TokenRaw = 1;
	private const int TokenName = 2;
	private const string ObjectOpen = "{";
	private const string ObjectClose = "}";
	private const string ArrayOpen = "[";
	private const string ArrayClose = "]";
	private const string RootName = "json";
	/// <summary>
	/// Exists only in non-DOM mode: OpenContainer creates it with a RootName entry on the first
	/// container, and it is dropped between records once it is back at depth 0.
	/// </summary>
	private PathStack pathStack;
	/// <summary>
	/// During a DOM parse this is the cursor: OpenContainer moves it down to a new child and
	/// CloseValue attaches the finished node to its parent and moves back up.
	/// </summary>
	protected internal JsonNode RootNode;
	/// <summary>
	/// The node that path selection and the edit methods act on; ResolvePath starts relative paths
	/// here.
	/// </summary>
	protected internal JsonNode CurrentNode;
	private int position;
	private int state;
	/// <summary>
	/// Holds all text fed so far when cacheInput is set; otherwise each feed first drops everything
	/// before the current token, so node offsets into it only stay meaningful with caching on.
	/// </summary>
	private System.Text.StringBuilder input;
	/// <summary>
	/// Index in input where the current token begins; CurrentToken reads from here up to the
	/// character before position.
	/// </summary>
	private int tokenStart;
	/// <summary>
	/// Characters still to skip inside a string after a backslash: 1 for a simple escape, 4 after a
	/// u.
	/// </summary>
	private int escapeCount;
	private int parseOptions;
	private bool stripQuotes;
	private bool unescapeStrings;
	private int pathMode;
	private bool domMode;
	/// <summary>
	/// Character handled by the last ProcessChar call that ran to its end. The early returns that
	/// wait for more input leave it alone, so state 11 still sees an opening bracket or comma
	/// across skipped whitespace.
	/// </summary>
	private char previousChar;
	/// <summary>
	/// Set when the input opens with '('; the matching ')' then becomes a valid end.
	/// </summary>
	private bool wrapped;
	/// <summary>
	/// Set when the top-level value is not a container; state 7 then finishes a string as the whole
	/// document value.
	/// </summary>
	private bool scalarRoot;
	private bool ignoreExtraChars;
	private bool formatOutput;
	private bool strictPaths;
	private bool collapseEmpty;
	private bool streamTokens;
	private bool trimWhitespace;
	private bool trackNames;
	private int containerKind;
	private int inputFormat;
	private ISignalWriter signalWriter;
	internal const int GrowthChunk = 256;
	/// <summary>
	/// Kinds (2 or 3) of the containers still open. OpenContainer pushes them, and state 11 pops
	/// them when it reads a closing bracket, which must match.
	/// </summary>
	private IntStack containerStack = new IntStack();
	private string selectedPath = "";
	private bool resolveSelectedPath = true;
	private bool cacheInput = true;
	private string currentName = "";
	/// <summary>
	/// Delimiters for input format 2. An empty recordStart lets each record begin directly, and an
	/// empty recordEnd ends the record as soon as its value completes.
	/// </summary>
	private string recordStart = "";
	private string recordEnd = "";
	/// <summary>
	/// Collects the characters of a record delimiter matched so far, across calls.
	/// </summary>
	private TextBuffer delimiterBuffer = new TextBuffer();
	/// <summary>
	/// True until the current value's completion has been reported, so the reporting after the
	/// switch runs once per value.
	/// </summary>
	private bool atRecordStart = true;
	/// <summary>
	/// Scratch buffer that AppendRange copies through, 100 characters at a time.
	/// </summary>
	private char[] copyBuffer = new char[100];

	/// <summary>
	/// Only a writer implementing ISignalWriter receives events; any other object, or null, leaves
	/// signalWriter unset, and every Raise method then does nothing. syncLock goes to the base
	/// class.
	/// </summary>
	public JsonDocument(object writer, object syncLock):base(syncLock)
	{
		if (writer is ISignalWriter) {
			signalWriter = (ISignalWriter)writer;
		}
		ResetParser();
	}
 	/// <summary>
 	/// Clears parse progress, the DOM tree and the path stack, and starts a fresh input buffer, but
 	/// keeps the settings. tokenStart starts at 1 because the first non-caching feed removes
 	/// tokenStart - 1 characters, which is then none.
 	/// </summary>
 	private void ResetParser()
	{
		previousChar = '\0';
		escapeCount = 0;
		position = 0;
		state = 0;
		wrapped = false;
		scalarRoot = false;
		containerStack.Reset();
		pathStack = null;
		tokenStart = 1;
		input = new System.Text.StringBuilder();
		RootNode = null;
		CurrentNode = null;
		delimiterBuffer.Clear();
		SetEncoding("utf-8");
	}
	/// <summary>
	/// Full reset: in addition to parse state, it returns to input format 0, forgets the selected
	/// path and clears the base class's last exception.
	/// </summary>
	public void IsLegacyPlatformSecurity()
	{
		ResetParser();
		inputFormat = 0;
		atRecordStart = true;
		selectedPath = "";
		SetLastException(null);
	}
	public void IsWindowsPlatform()
	{
		IsLegacyPlatformSecurity();
	}
	/// <summary>
	/// Handles only CacheContent here. Without a value it reports the current setting as bool text,
	/// and with one it sets cacheInput; every other property goes to the base class.
	/// </summary>
	protected internal override string ApplyConfigProperty(ConfigProperty property)
	{
		if (property.IsNamed("CacheContent")) {
			if (property.IsValueless()) {
				return GetCacheInput().ToString() ?? "";
			} else {
				this.SetCacheInput(property.GetBooleanValue());
				return "";
			}
		} else {
			return base.ApplyConfigProperty(property);
		}
	}
	public int IsReady()
	{
		return inputFormat;
	}
	/// <summary>
	/// Rejects values outside 0 to 3, and any non-zero format while ignoreExtraChars is on. Only
	/// this setter compares the two settings; SetIgnoreExtraChars does not check the format.
	/// </summary>
	public void SetInputFormat(int format)
	{
		if (format < 0 || format  > 3) {
			throw new PgpException(202, "Invalid InputFormat value.");
		}
		
		if (ignoreExtraChars && format != 0) {
			throw new PgpException(202, "IgnoreExtraChars must be False when InputFormat is set to a non-zero value.");
		}
		
		inputFormat = format;
	}
	/// <summary>
	/// Returns recordStart. Together with SetRecordStart, GetSyncLock and SetThreadCulture it
	/// exposes the format-2 delimiters; the latter two read and write recordEnd.
	/// </summary>
	public string GetConfiguration()
	{
		return recordStart;
	}
	public void SetRecordStart(string value)
	{
		recordStart = value;
	}
	public string GetSyncLock()
	{
		return recordEnd;
	}
	public void SetThreadCulture(string value)
	{
		recordEnd = value;
	}
	public bool GetCharsetModeValue()
	{
		return domMode;
	}
	/// <summary>
	/// When set, parsing builds the JsonNode tree that the path and edit methods need; otherwise
	/// only the path stack and events are maintained.
	/// </summary>
	public void SetDomMode(bool value)
	{
		domMode = value;
	}
	public void SetCacheInput(bool value)
	{
		cacheInput = value;
	}
	/// <summary>
	/// True only when parseOptions is 3, meaning both quote stripping and unescaping.
	/// SetStrictMode(true) sets exactly that, and false sets 0.
	/// </summary>
	public bool GetLastError()
	{
		return (parseOptions == 3);
	}
	public void SetStrictMode(bool value)
	{
		SetParseOptions(value ? 3 : 0);
	}
	public int ThrowPendingErrors()
	{
		return parseOptions;
	}
	/// <summary>
	/// Derives the two flags from the bits. DecodeText reads the flags, while EmitToken and state 6
	/// only test whether parseOptions is 0 to decide whether to call DecodeText at all.
	/// </summary>
	public void SetParseOptions(int options)
	{
		parseOptions = options;
		stripQuotes = (parseOptions & 1) == 1;
		unescapeStrings = (parseOptions & 2) == 2;
	}
	public int GetPathMode()
	{
		return pathMode;
	}
	public void SetPathMode(int mode)
	{
		pathMode = mode;
	}
	public bool GetSynchronizeEvents()
	{
		return ignoreExtraChars;
	}
	public void SetIgnoreExtraChars(bool value)
	{
		ignoreExtraChars = value;
	}
	public bool GetFormatOutput()
	{
		return formatOutput;
	}
	public void SetFormatOutput(bool value)
	{
		formatOutput = value;
	}
	public bool OpenRecordFile()
	{
		return collapseEmpty;
	}
	public void SetCollapseEmpty(bool value)
	{
		collapseEmpty = value;
	}
	public bool GetStrictPaths()
	{
		return strictPaths;
	}
	public void SetStrictPaths(bool value)
	{
		strictPaths = value;
	}
	public bool GetStreamTokens()
	{
		return streamTokens;
	}
	public void SetStreamTokens(bool value)
	{
		streamTokens = value;
	}
	public bool GetTrimWhitespace()
	{
		return trimWhitespace;
	}
	public void SetTrimWhitespace(bool value)
	{
		trimWhitespace = value;
	}
	public bool GetTrackNames()
	{
		return this.trackNames;
	}
	public void SetTrackNames(bool value)
	{
		this.trackNames = value;
	}
	public int GetContainerKind()
	{
		return containerKind;
	}
	public void SetContainerKind(int value)
	{
		containerKind = value;
	}
	public string GetCurrentName()
	{
		return currentName;
	}
	public void SetCurrentName(string value)
	{
		currentName = value;
	}
	public bool GetCacheInput()
	{
		return cacheInput;
	}
	/// <summary>
	/// In DOM mode returns the tag of CurrentNode, or of RootNode when nothing is selected, and
	/// throws without either. In streaming mode returns the marker on top of pathStack, which
	/// CompleteValue, CloseValue and the close-bracket handling set.
	/// </summary>
	public int GetCurrentKind()
	{
		if (domMode) {
			if (CurrentNode != null) {
				return CurrentNode.GetTag();
			} else if (RootNode != null) {
				return RootNode.GetTag();
			}
		} else {
			return pathStack.Marker();
		}
		throw new PgpException(0x2819, "Invalid XPath.");
	}
	/// <summary>
	/// Returns a copy of the selected node's children, or an empty list when nothing is selected.
	/// </summary>
	public ObjectList GetSelectedNodes()
	{
		if (CurrentNode == null) {
			return new ObjectList();
		} else {
			return CurrentNode.CopyChildren();
		}
	}
	public JsonNode GetCurrentNode()
	{
		return CurrentNode;
	}
	public JsonNode GetRootNode()
	{
		return RootNode;
	}
	/// <summary>
	/// With trackNames on, the name maintained while streaming is returned instead of the selected
	/// node's name.
	/// </summary>
	public string GetCurrentNodeName()
	{
		if (this.trackNames) {
			return currentName;
		}
		if (CurrentNode == null) {
			return "";
		}
		return CurrentNode.GetName();
	}
	public string GetParentNodeName()
	{
		if (CurrentNode == null || CurrentNode.GetParent() == null) {
			return "";
		}
		return CurrentNode.GetParent().GetName();
	}
	public int GetCurrentNodeCount()
	{
		if (CurrentNode == null) {
			return 0;
		}
		return CurrentNode.CountChildren();
	}
	/// <summary>
	/// An empty path, or "@" for JSONPath and "." otherwise, means the current node and is reported
	/// as not found. HasNode and TrySelectPath also return false when there is no tree, whereas
	/// SelectNodeByPath throws.
	/// </summary>
	public bool HasNode(string path)
	{
		bool jsonPath = UsesJsonPath(path);
		if (path == null || path.Equals("") || path.Equals(jsonPath ? "@" : ".")) {
			return false;
		}
		if (RootNode == null) {
			return false;
		}
		return ResolvePath(path, jsonPath) != null;
	}
	public string GetSelectedPath()
	{
		return selectedPath;
	}
	/// <summary>
	/// Ignores the same current-node paths but throws 0x2819 when the path does not resolve; with
	/// no tree the throw comes from SelectNodeByPath.
	/// </summary>
	public void SelectPathOrThrow(string path)
	{
		bool jsonPath = UsesJsonPath(path);
		if (path == null || path.Equals("") || path.Equals(jsonPath ? "@" : ".")) {
			return;
		}
		if (!SelectNodeByPath(path, jsonPath)) {
			throw new PgpException(0x2819, "Invalid XPath.");
		}
	}
	public bool TrySelectPath(string path)
	{
		bool jsonPath = UsesJsonPath(path);
		if (path == null || path.Equals("") || path.Equals(jsonPath ? "@" : ".")) {
			return false;
		}
		if (RootNode == null) {
			return false;
		}
		return SelectNodeByPath(path, jsonPath);
	}
	/// <summary>
	/// Always uses the slash-separated syntax, whatever pathMode says.
	/// </summary>
	public bool SelectPath(string path)
	{
		return SelectNodeByPath(path, false);
	}
	/// <summary>
	/// CurrentNode moves only on success. selectedPath then holds the node's canonical path from
	/// GetPath while resolveSelectedPath is set, which is its initial value, or otherwise the path
	/// text as given.
	/// </summary>
	public bool SelectNodeByPath(string path, bool jsonPath)
	{
		if (path == null || path.Equals("") || path.Equals(jsonPath ? "@" : ".")) {
			return false;
		}
		if (RootNode == null) {
			throw new PgpException(0x281a, "DOM tree unavailable (set BuildDOM to true and reparse).");
		}
		JsonNode node = ResolvePath(path, jsonPath);
		if (node != null) {
			CurrentNode = node;
			if (resolveSelectedPath) {
				selectedPath = node.GetPath(jsonPath);
			} else {
				selectedPath = path;
			}
		}
		return node != null;
	}
	public JsonNode FindNode(string path)
	{
		return ResolvePath(path, false);
	}
	/// <summary>
	/// A path is absolute when it starts with "$" for JSONPath or "/" for the slash syntax, or
	/// whenever nothing is selected yet; otherwise the walk starts at CurrentNode. A path without
	/// segments returns the start node, and a null start stays null. strictPaths is handed to the
	/// slash walker.
	/// </summary>
	public JsonNode ResolvePath(string path, bool jsonPath)
	{
		bool absolute;
		JsonNode node = CurrentNode;
		if (jsonPath) {
			PathWalker walker = new PathWalker();
			walker.Start(path);
			absolute = path.StartsWith("$", System.StringComparison.Ordinal) || CurrentNode == null;
			if (absolute) {
				node = RootNode;
			}
			if (walker.HasNext() && node != null) {
				node = node.SelectQuery(walker);
			}
		} else {
			absolute = path.StartsWith("/", System.StringComparison.Ordinal) || CurrentNode == null;
			PathQuery segments = new PathQuery(path, "/");
			if (absolute) {
				node = RootNode;
			}
			if (segments.HasMoreTokens() && node != null) {
				node = node.ResolveSegments(segments, absolute, strictPaths);
			}
		}
		return node;
	}
	/// <summary>
	/// Streaming mode only: returns the current location as rendered by pathStack.ToPath; DOM mode
	/// returns an empty string.
	/// </summary>
	public string GetWrittenText()
	{
		if (domMode) {
			return "";
		}
		return pathStack.ToPath();
	}
	/// <summary>
	/// Unmarked nodes are cut straight from input between Index and Slot, which is why caching must
	/// be on. Marked nodes, the ones edited or created, are re-serialized instead, because their
	/// offsets no longer match the text.
	/// </summary>
	public string GetCurrentValue()
	{
		if (CurrentNode == null || !cacheInput) {
			return "";
		}
		if (CurrentNode.Marked) {
			return Serialize(CurrentNode, null);
		} else {
			return GetSubstring(CurrentNode.Index, CurrentNode.Slot);
		}
	}
	public string GetSubstring(int start, int end)
	{
		return Slice(input, start, end);
	}
	/// <summary>
	/// With trimWhitespace and an empty key, returns the input from BaseIndex to Slot when
	/// BaseIndex is not before Index; otherwise returns the node's accumulated Key text.
	/// </summary>
	public string GetCurrentRawText()
	{
		if (CurrentNode == null) {
			return "";
		}
		if (trimWhitespace && CurrentNode.Key.Length <= 0 && CurrentNode.BaseIndex >= CurrentNode.Index) {
			return Slice(input, CurrentNode.BaseIndex, CurrentNode.Slot);
		}
		return CurrentNode.Key.ToText();
	}
	public PathStack GetContextStack()
	{
		return pathStack;
	}
	/// <summary>
	/// State 0 means nothing has been fed, which passes. Format 0 must finish in StateEnd; formats
	/// 1 and 3 accept StateEnd or StateValueComplete; format 2 accepts StateEnd or StateRecordEnd.
	/// </summary>
	public void ValidateEndState()
	{
		if (state == 0) {
			return;
		}
		if (domMode && RootNode == null) {
			throw new PgpException(0x281a, "DOM tree unavailable: no JSON markup was found in input text.");
		}
		if (inputFormat == 0 && state != StateEnd) {
			throw new PgpException(0x2818, "Invalid end state for parser.");
		}
		if (inputFormat == 0 || inputFormat == 1 || inputFormat == 3) {
			if (state != StateEnd && state != StateValueComplete) {
				throw new PgpException(0x2818, "Invalid end state for parser.");
			}
		}
		if (inputFormat == 2 && state != StateEnd && state != StateRecordEnd) {
			throw new PgpException(0x2818, "Invalid end state for parser.");
		}
	}
	public void FeedText(string text)
	{
		FeedString(text);
	}
	public void FeedChars(char[] chars, int offset, int count)
	{
		FeedBuffer(chars, offset, count);
	}
	/// <summary>
	/// Without caching, everything before tokenStart - 1 is removed, so an unfinished token
	/// survives with one character ahead of it; for example, tokenStart 40 removes 39 characters
	/// and tokenStart becomes 1. ProcessChar then runs until position reaches the end computed
	/// before the loop, since some states step position back to reread a character.
	/// </summary>
	public void FeedString(string text)
	{
		if (cacheInput) {
			input.Append(text);
		} else {
			input.Remove(0, tokenStart - 1);
			tokenStart  = 1;
			position  = input.Length;
			input.Append(text);
		}
		int end = position + text.Length;
		while (end > position) {
			ProcessChar();
		}
	}
	/// <summary>
	/// Ignores a null array, a negative offset or a non-positive count, and trims count to what the
	/// array holds. Otherwise it works like FeedString, adding GrowthChunk extra capacity when the
	/// trimmed buffer is too small.
	/// </summary>
	public void FeedBuffer(char[] chars, int offset, int count)
	{
		if (chars == null || offset < 0 || count <= 0) {
			return;
		}
		
		if (offset + count > chars.Length) {
			count = chars.Length - offset;
		}
		
		if (cacheInput) {
			input.Append(chars, offset, count);
		} else {
			input.Remove(0, tokenStart - 1);
			if (input.Capacity < input.Length + count) {
				input.EnsureCapacity(input.Length + count + GrowthChunk);
			}
			tokenStart  = 1;
			position  = input.Length;
			input.Append(chars, offset, count);
		}
		
		int end = position + count;
		while (end > position) {
			ProcessChar();
		}
	}
	public int GetTokenStart()
	{
		return tokenStart;
	}
	/// <summary>
	/// Advances the state machine from the character at position, though several states keep
	/// reading within one call until the class changes or input ends. Running out of input makes a
	/// state return early with state unchanged, so the next feed continues it. A state steps
	/// position back when the next state must handle the same character; states 4 and 5 do this at
	/// once through a recursive call for an empty container.
	/// </summary>
	private void ProcessChar()
	{
		char c = input[position];
		// Characters at or above 128 are always class 8.
		int charClass = 8;
		if (c < 128) {
			charClass = CharClasses[c];
		}
		position ++;
		int current = state;
		switch (current) {
		case 0:
			// A leading U+FEFF byte order mark is skipped, and state 0 stays for the next
			// character.
			if (c == 0xfeff) {
				break;
			} else if (c == '(') {
				wrapped = true;
				tokenStart  = position;
			} else {
				position --;
			}
			state  = inputFormat == 2 ? StateRecordStart : 1;
			break;
		case 14:
			// Class 1 characters before a delimiter begins are skipped; each later character must
			// match the next delimiter character, or the record is rejected.
			if (delimiterBuffer.GetLength() == 0 && charClass == 1) {
				return;
			}
			if (delimiterBuffer.GetLength() < recordStart.Length) {
				if (c == recordStart[delimiterBuffer.GetLength()]) {
					delimiterBuffer.Append(c);
				} else {
					throw new PgpException(0x2818, "Invalid record start delimiter found.");
				}
			}
			if (delimiterBuffer.GetLength() == recordStart.Length) {
				delimiterBuffer.Clear();
				state  = 1;
				// With no start delimiter, the character just read belongs to the value, so it is
				// stepped back.
				if (recordStart.Length == 0) {
					position --;
				}
			}
			break;
		case 1:
			// Skips class 1 characters; if input runs out, the state stays 1 and the next feed
			// resumes the scan.
			while (true) {
				if (charClass != 1) {
					break;
				}
				if (position >= input.Length) {
					return;
				}
				c = input[position ++];
				charClass = c < 128 ? CharClasses[c] : 8;
			}
			EmitToken(1);
			RaiseBeginValue();
			if (c == '[') {
				OpenContainer(true, 3);
			} else if (c == '{') {
				OpenContainer(true, 2);
			} else {
				// Anything other than a bracket is a scalar top-level value, and tokenStart points
				// at its first character.
				scalarRoot = true;
				tokenStart  = position - 1;
				if (c == '\"') {
					if (domMode) {
						RootNode = new JsonNode(RootNode, tokenStart);
						RootNode.SetTag(2);
					}
					state  = 7;
				} else if (charClass == 2) {
					// Reads the number up to its first non-number character. At the end of input,
					// position is pushed one further so that position - 1 still marks the number's
					// end, as if a terminator followed.
					while (charClass == 2) {
						if (position >= input.Length) {
							position ++;
							break;
						}
						c = input[position ++];
						charClass = c < 128 ? CharClasses[c] : 8;
					}
					if (domMode) {
						RootNode = new JsonNode(RootNode, tokenStart);
						RootNode.SetTag(3);
						RootNode.Slot = position - 1;
					}
					CompleteValue(0, 3);
					state  = StateValueComplete;
				} else {
					while (true) {
						if (charClass == 1) {
							break;
						}
						if (position >= input.Length) {
							position ++;
							break;
						}
						c = input[position ++];
						charClass = c < 128 ? CharClasses[c] : 8;
					}
					string literal = CurrentToken();
					// Here the literal must match exactly in lower case, whereas state 9 compares
					// ignoring case.
					if (literal.Equals("true") || literal.Equals("false") || literal.Equals("null")) {
						if (domMode) {
							RootNode = new JsonNode(RootNode, tokenStart);
							RootNode.SetTag(literal.Equals("null") ? 5 : 4);
							RootNode.Slot = position - 1;
						}
						CompleteValue(0, literal.Equals("null") ? 5 : 4);
						state  = StateValueComplete;
					} else {
						throw new PgpException(0x2818, "Invalid JSON markup.");
					}
				}
			}
			break;
		case 4:
			while (true) {
				if (charClass != 1) {
					break;
				}
				if (position >= input.Length) {
					return;
				}
				c = input[position ++];
				charClass = c < 128 ? CharClasses[c] : 8;
			}
			// Inside an object, expects a key's opening quote, or a '}' after '{' or a comma,
			// which is stepped back and handled by state 11 in a recursive call.
			escapeCount  = 0;
			EmitToken(1);
			if (c == '\"') {
				state  = 6;
			} else if (c == '}') {
				state  = StateAfterValue;
				position --;
				ProcessChar();
			} else {
				throw new PgpException(0x2818, "Invalid JSON markup.");
			}
			break;
		case 5:
			while (true) {
				if (charClass != 1) {
					break;
				}
				if (position >= input.Length) {
					return;
				}
				c = input[position ++];
				charClass = c < 128 ? CharClasses[c] : 8;
			}
			escapeCount  = 0;
			EmitToken(1);
			// EmitToken set tokenStart past c; stepping back one makes the value's token start at
			// c itself, so a string's token keeps its opening quote.
			tokenStart --;
			if (domMode) {
				RootNode.BaseIndex = tokenStart;
			}
			// A number goes to state 8 and a string to 7, brackets open nested containers, ']'
			// closes an empty array through state 11, and anything else is read as a literal in
			// state 9.
			if (charClass == 2) {
				state  = 8;
			} else if (c == '\"') {
				state  = 7;
			} else if (c == '{') {
				OpenContainer(true, 2);
			} else if (c == '[') {
				OpenContainer(true, 3);
			} else if (c == ']') {
				state  = StateAfterValue;
				position --;
				ProcessChar();
			} else {
				state  = 9;
			}
			break;
		case 6:
			while (true) {
				if (escapeCount == 0) {
					if (c == '\\') {
						escapeCount  = 1;
					} else if (c == '\"') {
						if (RootNode != null) {
							// While a tree is being built, the name goes onto the node being
							// parsed, decoded unless parseOptions is 0.
							RootNode.SetName(parseOptions == 0 ? CurrentToken() : DecodeText(input, tokenStart, position - 1));
						}
						EmitToken(2);
						state  = 10;
						break;
					}
				} else {
					escapeCount --;
					if (c == 'u') {
						escapeCount  = 4;
					}
				}
				if (position >= input.Length) {
					return;
				}
				c = input[position ++];
			}
			break;
		case 8:
			// A class 1 or 4 character ends the number; it is stepped back so state 11 reads it.
			if ((charClass & 5) > 0) {
				CompleteValue(0, 3);
				// Under formatOutput in streaming mode, array elements push no name entry, so
				// PopName("") is called instead of CloseValue; PopName does not pop the array's
				// bracket entry for an empty name.
				if (formatOutput && !domMode && pathStack.Top().Equals(ArrayOpen)) {
					if (collapseEmpty) {
						pathStack.IncrementTop();
					}
					PopName("");
				} else {
					CloseValue(3);
				}
				state  = StateAfterValue;
				position --;
				tokenStart  = position;
			} else if (charClass == 2) {
				// Further digits are read in a loop; the first non-number character is stepped
				// back, so the next call takes the terminator branch.
				while (true) {
					if (position >= input.Length) {
						return;
					}
					c = input[position ++];
					charClass = c < 128 ? CharClasses[c] : 8;
					if (charClass != 2) {
						break;
					}
				}
				position --;
			} else {
				throw new PgpException(0x2818, "Invalid JSON markup.");
			}
			break;
		case 9:
			if ((charClass & 5) > 0) {
				string literal = CurrentToken();
				int type = 0;
				if (StringHelper.EqualsIgnoreCase(literal, "true") || StringHelper.EqualsIgnoreCase(literal, "false")) {
					type = 4;
				} else if (StringHelper.EqualsIgnoreCase(literal, "null")) {
					type = 5;
				} else {
					throw new PgpException(0x2818, "Invalid JSON markup.");
				}
				CompleteValue(0, type);
				if (formatOutput && !domMode && pathStack.Top().Equals(ArrayOpen)) {
					if (collapseEmpty) {
						pathStack.IncrementTop();
					}
					PopName("");
				} else {
					CloseValue(type);
				}
				state  = StateAfterValue;
				position --;
				tokenStart  = position;
			} else if (position - tokenStart - 1 >= 5) {
				throw new PgpException(0x2818, "Invalid JSON markup.");
			}
			break;
		// After a format-2 value, the end delimiter is matched character by character and the
		// record is reported once it is complete. The next non-class-1 character is then stepped
		// back and starts a new record, unless it is the ')' that closes a '(' wrapper.
		case 15:
			if (delimiterBuffer.GetLength() < recordEnd.Length) {
				if (c == recordEnd[delimiterBuffer.GetLength()]) {
					delimiterBuffer.Append(c);
				} else {
					throw new PgpException(0x2818, "Invalid record end delimiter found.");
				}
				if (delimiterBuffer.GetLength() == recordEnd.Length) {
					RaiseEndRecord();
				}
			} else if (charClass  != 1) {
				delimiterBuffer.Clear();
				atRecordStart = true;
				position --;
				if (wrapped && c == ')') {
					state  = StateEnd;
				} else {
					state  = StateRecordStart;
					// A path stack emptied by the finished record is discarded, so the next
					// record's OpenContainer builds a new one with its own root entry.
					if (pathStack != null && pathStack.Depth() == 0) {
						pathStack = null;
					}
				}
			}
			break;
		case 7:
			// Scans a string value with the same escape skipping as keys. On the closing quote,
			// position is bumped for CompleteValue so the token runs through the quote, and then
			// stepped back.
			while (true) {
				if (escapeCount == 0) {
					if (c == '\\') {
						escapeCount  = 1;
					} else if (c == '\"') {
						position ++;
						CompleteValue(0, 2);
						// A top-level string completes the document value; in DOM mode its Slot is
						// the index just after the closing quote.
						if (scalarRoot) {
							position --;
							if (domMode) {
								RootNode.Slot = position;
							}
							state  = StateValueComplete;
						} else {
							if (formatOutput && !domMode && pathStack.Top().Equals(ArrayOpen)) {
								if (collapseEmpty) {
									pathStack.IncrementTop();
								}
								PopName("");
							} else {
								CloseValue(2);
							}
							state  = StateAfterValue;
							position --;
							tokenStart  = position;
						}
						break;
					}
				} else {
					escapeCount --;
					if (c == 'u') {
						escapeCount  = 4;
					}
				}
				if (position >= input.Length) {
					return;
				}
				c = input[position ++];
			}
			break;
		case 10:
			// After a key only ':' is accepted, which leads to state 5 for the value.
			while (true) {
				if (charClass != 1) {
					break;
				}
				if (position >= input.Length) {
					return;
				}
				c = input[position ++];
				charClass = c < 128 ? CharClasses[c] : 8;
			}
			EmitToken(1);
			if (c == ':') {
				state  = 5;
			} else {
				throw new PgpException(0x2818, "Invalid JSON markup.");
			}
			break;
		case 11:
			// After a value, ',' starts the next member or element of the innermost open container
			// without pushing it again, and a closing bracket must match the kind popped from
			// containerStack.
			while (true) {
				if (charClass != 1) {
					break;
				}
				if (position >= input.Length) {
					return;
				}
				c = input[position ++];
				charClass = c < 128 ? CharClasses[c] : 8;
			}
			EmitToken(1);
			if (c == ',') {
				OpenContainer(false, containerStack.Peek());
			} else if (c == '}') {
				if (containerStack.Pop() != 2) {
					throw new PgpException(0x2818, "Invalid JSON markup.");
				}
				if (domMode) {
					// OpenContainer creates the node for the next member before it knows whether
					// one follows. When '}' comes right after '{' or ',', that node was never
					// attached, and moving to its parent drops it.
					if (previousChar == ObjectOpen[0] || previousChar == ',') {
						RootNode = RootNode.GetParent();
					}
				}
				if (formatOutput) {
					if (!domMode) {
						pathStack.SetMarker(0);
					}
					PopName(ObjectClose);
					if (domMode) {
						CloseValue(0);
					} else {
						string top = pathStack.Top();
						if (!top.Equals(ArrayOpen)) {
							PopName(top);
						}
					}
				} else {
					CloseValue(0);
				}
				// When the outermost container closes, the value is complete.
				if (containerStack.Count() == 0) {
					state  = StateValueComplete;
				}
			} else if (c == ']') {
				if (containerStack.Pop() != 3) {
					throw new PgpException(0x2818, "Invalid JSON markup.");
				}
				// An array closed right after '[' is empty. Without formatOutput, the "" entry
				// that OpenContainer pushed is popped here, and in DOM mode the unused element
				// node is dropped by stepping up.
				if (previousChar == ArrayOpen[0]) {
					if (!formatOutput) {
						PopName("");
					}
					if (domMode) {
						RootNode = RootNode.GetParent();
					}
				}
				if (formatOutput) {
					if (!domMode) {
						pathStack.SetMarker(1);
					}
					PopName(ArrayClose);
					if (domMode) {
						CloseValue(1);
					} else {
						string top = pathStack.Top();
						if (!top.Equals(ArrayOpen)) {
							if (collapseEmpty && previousChar == '\"') {
								pathStack.IncrementTop();
							}
							PopName(top);
						}
					}
				} else {
					CloseValue(1);
				}
				if (containerStack.Count() == 0) {
					state  = StateValueComplete;
				}
			} else {
				throw new PgpException(0x2818, "Invalid JSON markup.");
			}
			break;
		case 12:
			// After the document, only one ')' closing a '(' wrapper and class 1 characters are
			// allowed, unless ignoreExtraChars is set.
			if (wrapped && c == ')') {
				wrapped = false;
			} else {
				if (!(charClass == 1 || ignoreExtraChars)) {
					throw new PgpException(0x2818, "Unexpected content found after end of JSON document.");
				}
			}
			break;
		}
		previousChar = c;
		// StateValueComplete has no case in the switch. A value completed by this character is
		// reported here once, and later characters are handled here. Format 0 goes straight to
		// StateEnd. Formats 1 and 3 stay in this state and restart at state 1 on the next
		// non-class-1 character. Format 2 moves to StateRecordEnd, at once when recordEnd is
		// empty.
		if (state == StateValueComplete) {
			if (atRecordStart) {
				if (inputFormat == 1 || inputFormat == 3) {
					RaiseEndRecord();
					atRecordStart = false;
				} else if (inputFormat == 2) {
					if (recordEnd.Length == 0) {
						RaiseEndRecord();
						state  = StateRecordEnd;
					}
					atRecordStart = false;
				} else if (inputFormat == 0) {
					RaiseEndRecord();
					state  = StateEnd;
				}
			} else if (inputFormat == 1 || inputFormat == 3) {
				if (wrapped && c == ')') {
					state  = StateEnd;
					atRecordStart = true;
				} else if (charClass != 1) {
					position --;
					state  = 1;
					atRecordStart = true;
					if (pathStack != null && pathStack.Depth() == 0) {
						pathStack = null;
					}
				}
			} else if (inputFormat == 2 && charClass != 1) {
				position --;
				state  = StateRecordEnd;
				atRecordStart = true;
			}
		}
	}
	/// <summary>
	/// Deletes the selected node: it is unlinked from its parent, which becomes the selection, and
	/// the ancestors are marked so they are re-serialized without it. For a node with no parent,
	/// the whole tree is dropped and CurrentNode is left as it was.
	/// </summary>
	public void MoveToParent()
	{
		if (CurrentNode == null) {
			throw new PgpException(202, "No element is selected by XPath.");
		}
		if (CurrentNode.GetParent() == null) {
			RootNode = null;
			return;
		}
		JsonNode parent = CurrentNode.GetParent();
		MarkModified(parent);
		parent.RemoveChild(CurrentNode);
		CurrentNode = parent;
	}
	/// <summary>
	/// Returns compact JSON of the whole tree, or an empty string when none was built.
	/// </summary>
	public string SerializeRoot()
	{
		return Serialize(RootNode, null);
	}
	/// <summary>
	/// Refuses the top node and array elements, which have no names; the name is stored escaped,
	/// and Serialize adds the quotes.
	/// </summary>
	public void RenameNode(string name)
	{
		if (CurrentNode == null) {
			throw new PgpException(202, "No element is selected by XPath.");
		}
		if (CurrentNode.GetParent() == null || CurrentNode.GetParent().GetTag() == 1) {
			throw new PgpException(202, "The selected element has no name.");
		}
		CurrentNode.SetName(EscapeJson(name));
		MarkModified(CurrentNode);
	}
	/// <summary>
	/// Builds the new value with CreateValueNode and copies its tag, key and children into the
	/// selected node, so the node keeps its place and name in the tree.
	/// </summary>
	public void ReplaceNode(string value, int type)
	{
		if (CurrentNode == null) {
			throw new PgpException(202, "No element is selected by XPath.");
		}
		JsonNode replacement = CreateValueNode(value, type);
		CurrentNode.SetTag(replacement.GetTag());
		CurrentNode.SetKey(replacement.GetKey());
		CurrentNode.Reset();
		for (JsonNode child = replacement.GetFirstChild(); child != null; child = child.GetNextSibling()) {
			CurrentNode.AddChild(child);
		}
		MarkModified(CurrentNode);
	}
	/// <summary>
	/// A where value of 0 or 1 inserts a sibling, which needs an array parent; any other value
	/// inserts a child into the selected array. InsertRelative receives the same where value.
	/// </summary>
	public void InsertNode(string value, int type, int where)
	{
		if (CurrentNode == null) {
			throw new PgpException(202, "No element is selected by XPath.");
		}
		if (where == 0 || where == 1) {
			if (CurrentNode.GetParent() == null) {
				throw new PgpException(202, "Failed to insert sibling element: the parent cannot be null.");
			}
			if (CurrentNode.GetParent().GetTag() != 1) {
				throw new PgpException(202, "Failed to insert sibling element: the parent element must be an array.");
			}
		} else {
			if (CurrentNode.GetTag() != 1) {
				throw new PgpException(202, "Failed to insert child element: the current element must be an array.");
			}
		}
		JsonNode node = CreateValueNode(value, type);
		CurrentNode.InsertRelative(node, where);
		MarkModified(node);
	}
	/// <summary>
	/// Same rules as InsertNode, but with objects instead of arrays and with a required name, which
	/// is stored escaped.
	/// </summary>
	public void InsertNamedNode(string name, string value, int type, int where)
	{
		if (CurrentNode == null) {
			throw new PgpException(202, "No element is selected by XPath.");
		}
		if (StringHelper.IsEmpty(name)) {
			throw new PgpException(0x2818, "Name cannot be null or empty.");
		}
		if (where == 0 || where == 1) {
			if (CurrentNode.GetParent() == null) {
				throw new PgpException(202, "Failed to insert sibling element: the parent cannot be null.");
			}
			if (CurrentNode.GetParent().GetTag() != 0) {
				throw new PgpException(202, "Failed to insert sibling element: the parent element must be an object.");
			}
		} else {
			if (CurrentNode.GetTag() != 0) {
				throw new PgpException(202, "Failed to insert child element: the current element must be an object.");
			}
		}
		JsonNode node = CreateValueNode(value, type);
		node.SetName(EscapeJson(name));
		CurrentNode.InsertRelative(node, where);
		MarkModified(node);
	}
	public string SerializeRootIndented()
	{
		return Serialize(RootNode, "");
	}
	/// <summary>
	/// A null indent gives compact output. A string indent gives one line per value with CRLF
	/// breaks, using the parent's indent plus two spaces per level. Names are written only for
	/// children of objects. Each child is followed by a comma, and the last comma is cut off. For
	/// example, members a=1 and b=true serialize compactly as {"a":1,"b":true}.
	/// </summary>
	private string Serialize(JsonNode node, string indent)
	{
		if (node == null) {
			return "";
		}
		TextBuffer output = new TextBuffer();
		if (indent != null) {
			if (node.GetParent() != null) {
				output.Add("\r\n");
			}
			output.Add(indent);
		}
		if (node.GetParent() != null && node.GetParent().GetTag() == 0 && node.GetName().Length > 0) {
			output.Add("\"" + node.GetName() + "\":");
		}
		if (indent != null && node.GetParent() != null && node.GetName().Length > 0) {
			output.Add(" ");
		}
		int tag = node.GetTag();
		switch (tag) {
		case 1:
			output.Add("[");
			for (JsonNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
				output.Add(Serialize(child, indent == null ? null : indent + "  "));
				output.Add(",");
			}
			if (node.CountChildren() > 0) {
				output.KeepRange(0, output.GetLength() - 1);
			}
			if (indent != null) {
				output.Add("\r\n" + indent);
			}
			output.Add("]");
			break;
		case 0:
			output.Add("{");
			for (JsonNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
				output.Add(Serialize(child, indent == null ? null : indent + "  "));
				output.Add(",");
			}
			if (node.CountChildren() > 0) {
				output.KeepRange(0, output.GetLength() - 1);
			}
			if (indent != null) {
				output.Add("\r\n" + indent);
			}
			output.Add("}");
			break;
		default:
			if (tag == 2) {
				// Strings and numbers are written as their stored key text, so a string key must
				// already carry its quotes, as CreateValueNode stores them.
				output.Add(node.GetKey());
			} else if (tag == 3) {
				output.Add(node.GetKey());
			} else if (tag == 4) {
				output.Add("true".Equals(node.GetKey()) ? "true" : "false");
			} else if (tag == 5) {
				output.Add("null");
			}
			break;
		}
		return output.ToString();
	}
	/// <summary>
	/// Flags the node and every ancestor, so GetCurrentValue on any of them re-serializes instead
	/// of slicing stale input offsets.
	/// </summary>
	private void MarkModified(JsonNode node)
	{
		while (node != null) {
			node.Marked = true;
			node = node.GetParent();
		}
	}
	/// <summary>
	/// Flags all descendants but not the node itself.
	/// </summary>
	private void MarkChildrenModified(JsonNode node)
	{
		for (JsonNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
			child.Marked = true;
			MarkChildrenModified(child);
		}
	}
	/// <summary>
	/// Containers and type 6 are parsed from value by a separate DOM parser, and any parse error is
	/// reported as 202; the parsed node must have the requested tag unless type is 6. An empty
	/// value gives an empty container, or null for type 6. All descendants are marked because their
	/// offsets refer to the other parser's input.
	/// </summary>
	private JsonNode CreateValueNode(string value, int type)
	{
		if (type < 0 || type > 6) {
			throw new PgpException(202, "Invalid value type.");
		}
		JsonNode node = new JsonNode();
		node.SetTag(type);
		switch (type) {
		case 0:
		case 1:
		case 6:
			if (!StringHelper.IsEmpty(value)) {
				JsonDocument parser = new JsonDocument(null, new object());
				parser.SetDomMode(true);
				try {
					parser.FeedText(value);
					parser.ValidateEndState();
				} catch (PgpException) {
					throw new PgpException(202, "Invalid value.");
				}
				node = parser.RootNode;
				if (type != 6 && node.GetTag() != type) {
					throw new PgpException(202, "Json value's type is inconsistent with value type.");
				}
			} else {
				if (type == 6) {
					node.SetTag(5);
					node.SetKey("null");
				}
			}
			node.SetName("");
			break;
		case 2:
			// Strings are escaped and quoted, numbers lose leading zeros, and booleans must be
			// exactly lower-case true or false.
			node.SetKey("\"" + EscapeJson(value) + "\"");
			break;
		case 3:
			node.SetKey(NormalizeNumber(value));
			break;
		case 4:
			if (!value.Equals("true") && !value.Equals("false")) {
				throw new PgpException(0x2818, "Bool values must be either 'true' or 'false'.");
			}
			node.SetKey(value);
			break;
		case 5:
			node.SetKey("null");
			break;
		}
		MarkChildrenModified(node);
		return node;
	}
	private string Slice(System.Text.StringBuilder text, int start, int end)
	{
		return text.ToString(start, end - start);
	}
	/// <summary>
	/// Returns the position of the first occurrence of value in [start, end), or -1.
	/// </summary>
	private int IndexOfChar(char value, System.Text.StringBuilder text, int start, int end)
	{
		for (int index = start; index < end; index++) {
			if (value == text[index]) {
				return index;
			}
		}
		return -1;
	}
	/// <summary>
	/// Appends source[start, end) to target in chunks the size of copyBuffer, after reserving room.
	/// </summary>
	private void AppendRange(System.Text.StringBuilder target, System.Text.StringBuilder source, int start, int end)
	{
		target.EnsureCapacity(target.Length + (end - start));
		while (start < end) {
			int count = System.Math.Min(end - start, copyBuffer.Length);
			source.CopyTo(start, copyBuffer, 0, count);
			target.Append(copyBuffer, 0, count);
			start += count;
		}
	}
	private string DecodeText(System.Text.StringBuilder text, int start, int end)
	{
		if (stripQuotes) {
			if (start < end && text[start] == '\"') {
				start ++;
			}
			if (start < end && text[end - 1] == '\"') {
				end --;
			}
		}
		if (end - start < 1) {
			return "";
		}
		if (unescapeStrings) {
			int backslash = IndexOfChar('\\', text, start, end);
			if (backslash < 0) {
				return Slice(text, start, end);
			}
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			for (; backslash >= 0; backslash = IndexOfChar('\\', text, start, end)) {
				if (start < backslash) {
					AppendRange(result, text, start, backslash);
				}
				// backslash now indexes the escaped character, and start the character after it.
				backslash ++;
				start = backslash + 1;
				if (backslash >= end) {
					result.Append('\\');
					break;
				}
				char escaped = text[backslash];
				switch (escaped) {
				case '\"':
				case '/':
				case '\\':
					result.Append(escaped);
					continue;
				case 'b':
					result.Append('\b');
					continue;
				case 'f':
					result.Append('\f');
					continue;
				case 'n':
					result.Append('\n');
					continue;
				case 'r':
					result.Append('\r');
					continue;
				case 't':
					result.Append('\t');
					continue;
				case 'u':
					if (backslash + 4 < end) {
						byte[] bytes = new byte[2];
						bytes[0] = (byte)(int.Parse(Slice(text, backslash + 1, backslash + 3), System.Globalization.NumberStyles.HexNumber) & 0xff);
						bytes[1] = (byte)(int.Parse(Slice(text, backslash + 3, backslash + 5), System.Globalization.NumberStyles.HexNumber) & 0xff);
						result.Append((char)(((bytes[0] & 0xff) << 8) | (bytes[1] & 0xff)));
						start += 4;
						continue;
					}
					break;
				}
				// Reached by unknown escapes and by the break above, so the backslash and the
				// character are copied unchanged.
				result.Append('\\');
				result.Append(escaped);
			}
			if (start < end) {
				AppendRange(result, text, start, end);
			}
			return result.ToString();
		} else {
			return Slice(text, start, end);
		}
	}
	/// <summary>
	/// A bracket passes true and pushes its kind on containerStack; a comma passes false and reuses
	/// the innermost kind. The first container also creates the top node named RootName in DOM
	/// mode, or otherwise the path stack with RootName at its bottom. In DOM mode each call then
	/// creates the node for the container's next child under the cursor. Objects go to state 4 and
	/// arrays to state 5.
	/// </summary>
	private void OpenContainer(bool opening, int kind)
	{
		if (opening) {
			containerStack.Push(kind);
		}
		if (domMode) {
			if (RootNode == null) {
				RootNode = new JsonNode(RootNode, RootName, position - 1);
				PushName(RootName);
			}
		} else {
			if (pathStack == null) {
				pathStack = new PathStack();
				PushName(RootName);
			}
		}
		if (kind == 2) {
			if (domMode) {
				RootNode = new JsonNode(RootNode, position);
			}
			// Under formatOutput, a bracket entry is pushed for each opened object or array;
			// without it, each array element pushes an empty name instead.
			if (formatOutput & opening) {
				if (!domMode && collapseEmpty && pathStack.Top().Equals(ArrayOpen)) {
					pathStack.IncrementTop();
				}
				PushName(ObjectOpen);
			}
			state  = 4;
		} else {
			if (domMode) {
				RootNode = new JsonNode(RootNode, "", position);
			}
			if (formatOutput) {
				if (opening) {
					if (!domMode && collapseEmpty && pathStack.Top().Equals(ArrayOpen)) {
						pathStack.IncrementTop();
					}
					PushName(ArrayOpen);
				}
			} else {
				PushName("");
			}
			state  = 5;
		}
		tokenStart  = position;
	}
	/// <summary>
	/// In DOM mode, stamps the cursor node with its end and tag, attaches it to its parent and
	/// moves the cursor up; the topmost node has no parent and stays the cursor. In streaming mode,
	/// records the type on the path stack and pops the top entry.
	/// </summary>
	private void CloseValue(int kind)
	{
		if (domMode) {
			// A container ends after its bracket; a value's end is read one character past it
			// (its closing quote or the delimiter that ended it).
			RootNode.Slot = kind > 1 ? position - 1 : position;
			RootNode.SetTag(kind);
			RaiseRawToken(RootNode.GetName());
			if (RootNode.GetParent() != null) {
				RootNode.GetParent().AddChild(RootNode);
				RootNode = RootNode.GetParent();
			}
		} else {
			pathStack.SetMarker(kind);
			PopName(pathStack.Top());
		}
	}
	/// <summary>
	/// Returns the text from tokenStart up to, but not including, position - 1; callers have read
	/// one character past a token's end, so that character is excluded.
	/// </summary>
	private string CurrentToken()
	{
		return Slice(input, tokenStart, position - 1);
	}
	/// <summary>
	/// Kind 0 raises the value, decoded unless parseOptions is 0, and appends it to the node's key;
	/// kind 1 raises the pending text. Both do nothing when the token would be empty, since
	/// position - tokenStart &gt; 1 means at least one character. Kind 2 pushes the token as a
	/// name. Every kind moves tokenStart to position.
	/// </summary>
	private void EmitToken(int kind)
	{
		switch (kind) {
		case 0:
			if (position - tokenStart > 1) {
				string value = parseOptions == 0 ? CurrentToken() : DecodeText(input, tokenStart, position - 1);
				RaiseStringValue(value);
				if (RootNode != null) {
					RootNode.Key.AppendText(value);
					if (trimWhitespace && RootNode.Key.Length == 0) {
						RootNode.BaseIndex = 0;
					}
				}
			}
			break;
		case 1:
			if (position - tokenStart > 1) {
				RaiseNumberValue(CurrentToken());
			}
			break;
		case 2:
			PushName(CurrentToken());
			break;
		}
		tokenStart  = position;
	}
	/// <summary>
	/// In streaming mode, records the completed value's type on the path stack and, with
	/// trackNames, the name it belongs to, which is blank when the top entry is a bracket, as for
	/// array elements. Then emits the token.
	/// </summary>
	private void CompleteValue(int kind, int type)
	{
		if (!domMode && kind == 0 && pathStack != null) {
			pathStack.SetMarker(type);
			if (trackNames) {
				containerKind = type;
				string top = pathStack.Top();
				currentName = top.Equals(ObjectOpen) || top.Equals(ArrayOpen) ? "" : top;
			}
		}
		EmitToken(kind);
	}
	/// <summary>
	/// With collapseEmpty, an array entry gets a count of -1 and any other entry 0; IncrementTop is
	/// called on an array entry before each element. With trackNames, a bracket entry updates
	/// containerKind and takes currentName from the entry at Depth() - 2, the key the container
	/// sits under.
	/// </summary>
	private void PushName(string name)
	{
		if (!domMode) {
			pathStack.Push(name);
			if (collapseEmpty) {
				pathStack.SetTopCount(name.Equals(ArrayOpen) ? -1 : 0);
			}
			if (trackNames) {
				if (!name.Equals(ObjectOpen) && !name.Equals(ArrayOpen)) {
					return;
				}
				containerKind = name.Equals(ArrayOpen) ? 1 : 0;
				pathStack.SetMarker(containerKind);
				string parent = pathStack.NameAt(pathStack.Depth() - 2);
				currentName = parent.Equals(ObjectOpen) || parent.Equals(ArrayOpen) ? "" : parent;
			}
		}
		RaiseStructureToken(name);
	}
	/// <summary>
	/// With formatOutput only a matching entry is popped: ']' pops '[', and '}' pops anything
	/// except '['. Without formatOutput the top is popped unconditionally. streamTokens decides
	/// whether the raw token is raised before the pop, inside the streaming branch, or at the end.
	/// With trackNames, a closing bracket restores containerKind and currentName from the new top.
	/// </summary>
	private void PopName(string name)
	{
		if (!domMode && pathStack.Depth() > 0) {
			if (formatOutput) {
				if (streamTokens) {
					RaiseRawToken(name);
				}
				string top = pathStack.Top();
				if (top.Equals(name) || (name.Equals(ArrayClose) && top.Equals(ArrayOpen)) || (name.Equals(ObjectClose) && (top.Equals(ObjectOpen) || !top.Equals(ArrayOpen)))) {
					pathStack.Pop();
				}
			} else {
				if (streamTokens) {
					RaiseRawToken(name);
				}
				pathStack.Pop();
			}
			if (trackNames) {
				if (!name.Equals(ArrayClose) && !name.Equals(ObjectClose)) {
					return;
				}
				containerKind = name.Equals(ArrayClose) ? 1 : 0;
				pathStack.SetMarker(containerKind);
				string top = pathStack.Top();
				currentName = top.Equals(ArrayOpen) || top.Equals(ObjectOpen) ? "" : top;
			}
		}
		if (!streamTokens) {
			RaiseRawToken(name);
		}
	}
	private bool UsesJsonPath(string path)
	{
		if (pathMode == 2) {
			return true;
		}
		return PathWalker.IsPathExpression(path);
	}
	/// <summary>
	/// Each Raise method forwards to one ISignalWriter callback and does nothing without a writer.
	/// </summary>
	public void RaiseStringValue(string value)
	{
		if (signalWriter != null) {
			signalWriter.SetCurrentValue(value);
		}
	}
	public void RaiseRawToken(string value)
	{
		if (signalWriter != null) {
			signalWriter.LeaveState(value);
		}
	}
	public override void WriteTokenCode(int code, string value)
	{
		if (signalWriter != null) {
			signalWriter.WriteTokenCode(code, value);
		}
	}
	public void RaiseNumberValue(string value)
	{
		if (signalWriter != null) {
			signalWriter.OnTagStart(value);
		}
	}
	public void RaiseStructureToken(string value)
	{
		if (signalWriter != null) {
			signalWriter.EnterState(value);
		}
	}
	public void RaiseBeginValue()
	{
		if (signalWriter != null) {
			signalWriter.OnDocumentStart();
		}
	}
	public void RaiseEndRecord()
	{
		if (signalWriter != null) {
			signalWriter.ResetDocument();
		}
	}
	/// <summary>
	/// Drops leading zeros but keeps one before '.', 'e' or 'E', and keeps a leading minus;
	/// all-zero input, with or without a minus, becomes "0". For example, "-007.5" gives "-7.5",
	/// "00.5" gives "0.5", and "000" gives "0". Text that is empty after TrimEnd is returned as is.
	/// </summary>
	public static string NormalizeNumber(string number)
	{
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		TextBuffer buffer = new TextBuffer();
		buffer.SetText(number);
		buffer.TrimEnd();
		if (buffer.GetLength() == 0) {
			return buffer.GetText();
		}
		bool negative = false;
		bool allZero = true;
		int index = 0;
		while (index < buffer.GetLength() && allZero) {
			char c = buffer.GetCharAt(index);
			if (c == '-') {
				negative = true;
			} else if (c == '0') {
			} else {
				allZero = false;
				switch (c) {
				case '.':
				case 'e':
				case 'E':
					// Steps back so the zero before the point or exponent stays; at index 0 the
					// clamp below keeps the index at 0.
					index --;
					break;
				}
				if (index < 0) {
					index = 0;
				}
				break;
			}
			index ++;
		}
		if (allZero) {
			result.Append("0");
			return result.ToString();
		}
		if (negative) {
			result.Append('-');
		}
		result.Append(buffer.Substring(index));
		return result.ToString();
	}
	public static string EscapeJson(string text)
	{
		return EscapeJsonString(text, true, true);
	}
	public static string EscapeJsonString(string text, bool escapeExtended, bool escapeSlash)
	{
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		string hex = "0123456789ABCDEF";
		for (int index = 0; index < text.Length; index++) {
			char c = text[index];
			switch (c) {
			case '\"':
			case '\\':
				result.Append('\\');
				break;
			default:
				if (escapeSlash && c == '/') {
					result.Append('\\');
				}
				break;
			}
			if (c == '\b') {
				result.Append("\\b");
			} else if (c == 0xc) {
				result.Append("\\f");
			} else if (c == '\n') {
				result.Append("\\n");
			} else if (c == '\r') {
				result.Append("\\r");
			} else if (c == '\t') {
				result.Append("\\t");
			} else if ((c & 0xffff) < 32 || (escapeExtended && (c & 0xffff) > 126 && (c & 0xffff) < 255)) {
				result.Append("\\u00");
				result.Append(hex[(c & 0xff) >> 4]);
				result.Append(hex[c & 15]);
			} else {
				result.Append(c);
			}
		}
		return result.ToString();
	}
	/// <summary>
	/// Indexed by character code for codes below 128; the values are the Char* class bits that
	/// ProcessChar tests.
	/// </summary>
	private static readonly int[] CharClasses = new int[] {8,8,8,8,8,8,8,8,8,1,1,8,1,1,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,1,8,8,8,8,8,8,8,8,8,8,2,4,2,2,8,2,2,2,2,2,2,2,2,2,2,8,8,8,8,8,8,8,8,8,8,8,2,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,4,8,8,8,8,8,8,8,2,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,4,8,8};
}
}
