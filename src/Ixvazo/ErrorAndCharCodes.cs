/*
 * Collects the numeric and string constants used while reading, validating and writing delimited
 * transaction sets. It covers error codes, character code points, code and element strings, small
 * enumerations such as modes, rules, states and scopes, attribute and node names, and envelope
 * segment tags. Every member is a compile-time const, so callers read values through the type name
 * and there is no shared state or call order. Each group numbers from its own start, so one
 * integer can appear in several groups and means something only next to the group it came from.
 */
namespace Ixvazo
{
	/// <summary> Constants used for delimited transaction set processing.
	/// 
	///</summary>
	internal sealed class ErrorAndCharCodes
	{
		/// <summary>
		/// Error codes passed as the first argument of PgpException; DelimiterSet and
		/// X12SchemaHandler throw literal numbers that match several of the entries below.
		/// </summary>
		public const int ErrorEmptyInput = 304;
		public const int ErrorInvalidInput = 306;
		public const int ErrorSegmentMissing = 1000;
		public const int ErrorElementMissing = 1001;
		public const int ErrorElementTooLong = 1002;
		/// <summary>
		/// X12SchemaHandler.ParseSegment throws this code by name when the segment text does not
		/// start with "DXS".
		/// </summary>
		public const int ErrorSegmentNotFound = 1003;
		public const int ErrorSegmentOrder = 1004;
		public const int ErrorDuplicateSegment = 1005;
		public const int ErrorInvalidCode = 1010;
		public const int ErrorInvalidValue = 1011;
		public const int ErrorRequiredMissing = 1012;
		public const int ErrorCountExceeded = 1013;
		public const int ErrorInvalidRange = 1014;
		public const int ErrorInvalidFormat = 1015;
		public const int ErrorControlMismatch = 1020;
		public const int ErrorControlCount = 1021;
		public const int ErrorControlNumber = 1022;
		/// <summary>
		/// ErrorGeneral and ErrorUnexpected share 1100, so a handler that receives 1100 cannot tell
		/// which of the two was meant.
		/// </summary>
		public const int ErrorGeneral = 1100;
		public const int ErrorRepeatLimit = 1044;
		/// <summary>
		/// DelimiterSet.EscapeValue throws 1099 when a delimiter appears in a value but no release
		/// character is set. X12SchemaHandler throws the same number when a DXS field is longer
		/// than its maximum length.
		/// </summary>
		public const int ErrorReleaseCharacter = 1099;
		public const int ErrorUnexpected = 1100;
		public const int ErrorNotSupported = 1101;
		/// <summary>
		/// X12SchemaHandler raises 1102 when a DXS segment has fewer than six fields, 1106 when
		/// DXS02 is not "DX", and 1107 when DXS06 is neither "P" nor "T". It writes these as
		/// literals, so changing them here does not change what it throws.
		/// </summary>
		public const int ErrorSegmentTooShort = 1102;
		public const int ErrorSegmentInvalid = 1103;
		public const int ErrorElementType = 1104;
		public const int ErrorElementLength = 1105;
		public const int ErrorDxsVersion = 1106;
		public const int ErrorDxsTestIndicator = 1107;
		
		/// <summary>
		/// Character codes kept as ints, each equal to its ASCII value. For example,
		/// CharCarriageReturn 13 is '\r' and CharLineFeed 10 is '\n'. A char compares with them
		/// directly because C# widens char to int.
		/// </summary>
		public const int CodeNull = 0;
		public const int CharPeriod = 46;
		public const int CharHyphen = 45;
		public const int CharComma = 44;
		public const int CharPlus = 43;
		public const int CharAsterisk = 42;
		public const int CharCloseParen = 41;
		public const int CharOpenParen = 40;
		public const int CharExclamation = 33;
		public const int CharSpace = 32;
		public const int CharUnitSeparator = 31;
		public const int CharRecordSeparator = 30;
		public const int CharShiftOut = 14;
		/// <summary>
		/// Together with CharLineFeed, these are the line breaks that
		/// DelimiterSet.IsSegmentTerminatorChar accepts as a segment end when no terminator
		/// character is set.
		/// </summary>
		public const int CharCarriageReturn = 13;
		public const int CharFormFeed = 12;
		public const int CharVerticalTab = 11;
		public const int CharLineFeed = 10;
		public const int CharAcknowledge = 6;
		public const int CharEnquiry = 5;
		public const int CharEndOfTransmission = 4;
		public const int CharEndOfText = 3;
		public const int CharStartOfText = 2;
		public const int CharStartOfHeading = 1;
		
		/// <summary>
		/// Codes are kept as strings so they compare directly with element text. "10", "12" and
		/// "I12" span several characters, so compare whole strings, not first characters.
		/// </summary>
		public const string CodeOne = "1";
		public const string CodeTwo = "2";
		public const string CodeThree = "3";
		public const string CodeFour = "4";
		public const string CodeFive = "5";
		public const string CodeSix = "6";
		public const string CodeSeven = "7";
		public const string CodeEight = "8";
		public const string CodeNine = "9";
		public const string CodeTen = "10";
		public const string CodeTwelve = "12";
		public const string CodeThirteen = "13";
		public const string CodeI9 = "I9";
		public const string CodeI12 = "I12";
		
		public const string ElementOne = "1";
		public const string ElementTwo = "2";
		public const string ElementThree = "3";
		public const string ElementFour = "4";
		public const string ElementFive = "5";
		public const string ElementSix = "6";
		public const string ElementSeven = "7";
		public const string ElementEight = "8";
		public const string ElementI4 = "I4";
		public const string ElementI6 = "I6";
		public const string ElementI7 = "I7";
		public const string ElementI8 = "I8";
		public const string ElementI9 = "I9";
		
		/// <summary>
		/// Zero-padded three-digit values: as strings, "001" and "1" are not equal, so input must
		/// be padded the same way before comparing.
		/// </summary>
		public const string ValueZeroes = "000";
		public const string ValueZeroOne = "001";
		public const string ValueZeroFourteen = "014";
		public const string ValueZeroFifteen = "015";
		public const string ValueZeroTwentyTwo = "022";
		public const string ValueZeroTwentyFour = "024";
		
		public const int ModeNone = 0;
		public const int ModeFirst = 1;
		public const int ModeSecond = 2;
		public const int ModeThird = 3;
		public const int ModeUnknown = -1;
		public const string WildcardAll = "*";
		
		public const int RuleNone = 0;
		public const int RuleRequired = 1;
		public const int RuleOptional = 2;
		public const int RuleRepeating = 3;
		public const int RuleConditional = 4;
		public const int RuleExclusive = 5;
		public const int RuleSequential = 6;
		public const int RuleOther = 7;
		
		public const int StateIdle = 0;
		public const int StateReading = 1;
		public const int StateWriting = 2;
		public const int StateClosed = 3;
		public const int StateError = 4;
		public const int StateComplete = 5;
		public const int StateAborted = 6;
		
		/// <summary>
		/// ModeRead, ModeWrite and ModeAppend reuse 0, 1 and 2 from ModeNone, ModeFirst and
		/// ModeSecond, so one variable cannot hold both kinds of mode without ambiguity.
		/// </summary>
		public const int ModeRead = 0;
		public const int ModeWrite = 1;
		public const int ModeAppend = 2;
		
		public const int PriorityLow = 0;
		public const int PriorityNormal = 1;
		public const int PriorityHigh = 2;
		
		public const int LogLevelNone = 0;
		public const int LogLevelError = 1;
		public const int LogLevelWarning = 2;
		public const int LogLevelInfo = 3;
		public const int LogLevelDebug = 4;
		public const int LogLevelTrace = 5;
		
		public const int AlignLeft = 0;
		public const int AlignRight = 1;
		public const int AlignCenter = 2;
		
		public const int SortNone = 0;
		public const int SortAscending = 1;
		public const int SortDescending = 2;
		
		public const int FormatNone = 0;
		public const int FormatText = 1;
		public const int FormatBinary = 2;
		public const int FormatXml = 3;
		public const int FormatJson = 4;
		public const int FormatCsv = 5;
		public const int FormatEdi = 6;
		
		public const int StatusPending = 0;
		public const int StatusActive = 1;
		public const int StatusSuspended = 2;
		public const int StatusFailed = 3;
		public const int StatusCancelled = 4;
		public const int StatusArchived = 5;
		public const int StatusDeleted = 6;
		
		public const int StepFirst = 1;
		public const int StepSecond = 2;
		public const int StepThird = 3;
		public const int StepFourth = 4;
		public const int StepFifth = 5;
		public const int StepSixth = 6;
		public const int StepSeventh = 7;
		
		public const int ReportNone = 0;
		public const int ReportSummary = 1;
		public const int ReportDetail = 2;
		public const int ReportFull = 3;
		
		public const int ScopeNone = 0;
		public const int ScopeSegment = 1;
		public const int ScopeElement = 2;
		public const int ScopeComponent = 3;
		public const int ScopeLoop = 4;
		public const int ScopeTransaction = 5;
		public const int ScopeGroup = 6;
		public const int ScopeInterchange = 7;
		public const int ScopeFile = 8;
		public const int ScopeGlobal = 9;
		/// <summary>
		/// ScopeInvalid is -1, below ScopeNone 0 and the scopes 1 to 9.
		/// </summary>
		public const int ScopeInvalid = -1;
		
		public const int BucketEmpty = 0;
		public const int BucketSmall = 1;
		public const int BucketMedium = 2;
		public const int BucketLarge = 3;
		public const int BucketHuge = 4;
		public const int BucketOverflow = 5;
		public const int BucketReserved = 6;
		public const int BucketMax = 7;
		
		public const int SplitNone = 0;
		public const int SplitOnce = 1;
		
		public const string EmptyPrefix = "";
		public const string EmptySuffix = "";
		public const string TsAttribute = "ts";
		public const string NameAttribute = "name";
		public const string DocTypeAttribute = "docType";
		public const string SpecNameAttribute = "specName";
		public const string VersionAttribute = "version";
		public const string SegAttribute = "seg";
		public const string TagAttribute = "tag";
		public const string SdeAttribute = "sde";
		public const string CdeAttribute = "cde";
		public const string TypeAttribute = "type";
		public const string MinLenAttribute = "minLen";
		public const string MaxLenAttribute = "maxLen";
		public const string MinOccursAttribute = "minOccurs";
		public const string MaxOccursAttribute = "maxOccurs";
		public const string EnumAttribute = "enum";
		/// <summary>
		/// This is the "unset" marker DelimiterSet relies on. IsEmpty tests every delimiter against
		/// it, and GetDecimalMark falls back to the element separator when the decimal mark equals
		/// it.
		/// </summary>
		public const char NullChar = '\0';
		public const string LoopAttribute = "loop";
		public const string RelValAttribute = "relVal";
		public const string ValTypeAttribute = "valType";
		public const string QualifierAttribute = "qualifier";
		public const string SubjectsAttribute = "subjects";
		/// <summary>
		/// X12SchemaHandler.GetMaxDepth returns its own literal 7 rather than this value.
		/// </summary>
		public const int MaxNestingDepth = 9;
		
		public const string UnaSegmentTag = "UNA";
		public const string UnbSegmentTag = "UNB";
		public const string UngSegmentTag = "UNG";
		public const string UnhSegmentTag = "UNH";
		public const string UntSegmentTag = "UNT";
		public const string UneSegmentTag = "UNE";
		public const string UnzSegmentTag = "UNZ";
		public const int ControlNumberLength = 106;
		public const string IsaSegmentTag = "ISA";
		public const string GsSegmentTag = "GS";
		public const string StSegmentTag = "ST";
		public const string SeSegmentTag = "SE";
		public const string GeSegmentTag = "GE";
		public const string IeaSegmentTag = "IEA";
		public const string Ta1SegmentTag = "TA1";
		/// <summary>
		/// X12SchemaHandler matches "DXS" and "DXE" as literals in its segment lookup and envelope
		/// tag list, so these names and that handler must be kept in step by hand.
		/// </summary>
		public const string DxsSegmentTag = "DXS";
		/// <summary>
		/// These hold the same strings as StSegmentTag and SeSegmentTag, so a test against either
		/// name behaves the same.
		/// </summary>
		public const string StSegmentTagAlt = "ST";
		public const string SeSegmentTagAlt = "SE";
		public const string DxeSegmentTag = "DXE";
		public const string StxSegmentTag = "STX";
		public const string BatSegmentTag = "BAT";
		public const string MhdSegmentTag = "MHD";
		public const string MtrSegmentTag = "MTR";
		public const string EobSegmentTag = "EOB";
		public const string EndSegmentTag = "END";
		public const string FhsSegmentTag = "FHS";
		public const string BhsSegmentTag = "BHS";
		public const string MshSegmentTag = "MSH";
		public const string BtsSegmentTag = "BTS";
		public const string FtsSegmentTag = "FTS";
		public const char CarriageReturnChar = '\r';
		
		/// <summary>
		/// Zero-based positions; FirstIndex and ItemIndexZero are both 0.
		/// </summary>
		public const int FirstIndex = 0;
		public const int SecondIndex = 1;
		public const int ItemIndexZero = 0;
		public const int ItemIndexOne = 1;
		public const int ItemIndexTwo = 2;
		public const int ItemIndexThree = 3;
		public const int ItemIndexFour = 4;
		public const int ItemIndexFive = 5;
		public const int ItemIndexSix = 6;
		
		/// <summary>
		/// Each closing name is its opening name with a leading "/"; for example,
		/// TransactionSetEndName "/TransactionSet" pairs with TransactionSetName.
		/// </summary>
		public const string InterchangeName = "Interchange";
		public const string FunctionalGroupName = "FunctionalGroup";
		public const string TransactionSetName = "TransactionSet";
		public const string TransactionSetEndName = "/TransactionSet";
		public const string FunctionalGroupEndName = "/FunctionalGroup";
		public const string InterchangeEndName = "/Interchange";
		public const string MetaName = "Meta";
		public const string TypeName = "type";
		public const string RepeatName = "repeat";
		public const string CompositeName = "Composite";
		public const string LoopName = "Loop";
		public const string SegmentName = "Segment";
		public const string TransactionSetTagName = "TransactionSet";
		public const string DelimitersName = "Delimiters";
		public const string DescName = "desc";
		public const string SegmentNameTag = "SegmentName";
		public const string TxPrefix = "TX-";
		/// <summary>
		/// TxNoSchemaName is TxPrefix followed by "NoSchema", so a test for the prefix also matches
		/// it.
		/// </summary>
		public const string TxNoSchemaName = "TX-NoSchema";
		public const string XmlNamespaceUri = "http://www.nsoftware.com";
		public const string CodeName = "Code";
		public const string ValueName = "Value";
		
		public const int FlagOne = 1;
		public const int FlagTwo = 2;
		public const int MaxInputSize = 200000;
		public const int MaxElementCount = 10000;
		
		/// <summary>
		/// Holds no state; all members are constants read through the type name.
		/// </summary>
		public ErrorAndCharCodes()
		{
		}
	}
}
