/*
 * Translates EDI text to structured output and back. Settings come in through the accessor pairs
 * and ApplyConfigProperty, and Translate then configures an EdiParser and an EdiWriter and feeds
 * characters from a stream, a file or a string into the parser. The parser calls back into the
 * ISecurityWriter and ISignatureWriter methods near the end of the class for each interchange,
 * group, transaction, loop and data segment. Those callbacks track open envelopes in openState,
 * raise events on the optional ISessionWriter listener and pass the segment to the writer, whose
 * bytes return through WriteSignatureBytes into a stream or outputText. Renaming rules, kept as
 * parallel from/to lists, rewrite segment and element names on the way out, and the same schema
 * data drives GenerateSchemaFile (XSD text) and GenerateSampleXml (a sample document).
 */
using System;
using System.Collections;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Implements both callback interfaces itself and hands itself to the parser and the writer it
	/// builds, so parse and write notifications arrive back on this instance.
	/// </summary>
	internal class EdiTranslator : ComponentBase, ISignatureWriter, ISecurityWriter
	{
		#region Variables and Constants Declarations
		/// <summary>
		/// Passed to parser.SegmentTerminator in ConfigureTranslation; it stays empty until the
		/// ISADelimiter property sets it.
		/// </summary>
		private string isaDelimiter = "";
		private string inputText = "";
		private string renamingRulesData = "";
		private String inputFileName = "";
		private string outputFileName = "";
		/// <summary>
		/// Name given to System.Text.Encoding.GetEncoding or the file reader to decode input;
		/// ConfigureTranslation also uses it for output whenever outputEncoding is empty.
		/// </summary>
		private string encoding = "ASCII";
		private string outputEncoding = "";
		private string interchangeMetaXml = "";
		private string groupMetaXml = "";
		private String xmlNamespace = "http://www.nsoftware.com";
		private string transactionMetaXml = "";
		/// <summary>
		/// Selects the envelope family: it picks the default delimiters in GetDelimiters and the
		/// parser and writer kinds in ConfigureTranslation, and changing it discards custom
		/// delimiters.
		/// </summary>
		private int componentType = 1;
		/// <summary>
		/// Internal codes, not the public ones: when mapCodes is on, the accessors translate
		/// between them, and internal 0 is the form whose meaning depends on componentType.
		/// </summary>
		private int inputFormat = 0;
		private int outputFormat = 1;
		/// <summary>
		/// Set once any delimiter property is written; only then are the stored delimiters pushed
		/// to the validators, so otherwise each side keeps its own defaults.
		/// </summary>
		private bool customDelimiters;
		private DelimiterSet delimiters;
		/// <summary>
		/// Index of the selected renaming rule, -1 when none is selected; readers go through
		/// ClampRenamingIndex so it is always kept inside the list.
		/// </summary>
		private int renamingIndex = -1;
		private bool includeFooters = true;
		private bool closeStreamAfterTranslate = true;
		/// <summary>
		/// Stack of loop names currently entered: WriteSecurityName pushes, ResetSecurity pops, and
		/// GetLoopPath joins it into a prefix for segment names.
		/// </summary>
		private ObjectList loopPath = new ObjectList();
		/// <summary>
		/// renameFrom and renameTo are parallel lists; the rule at index i maps renameFrom[i] to
		/// renameTo[i], so every add, set and clear touches both.
		/// </summary>
		private ObjectList renameFrom = new ObjectList();
		private ObjectList renameTo = new ObjectList();
		private ObjectList restrictions = new ObjectList();
		/// <summary>
		/// State for one WriteSchema run: declaredTypes holds type names already defined so each is
		/// written once, typeDefinitions collects those definitions, and restrictions holds the
		/// distinct length-restricted string types; all are emitted at the end of the schema.
		/// </summary>
		private ObjectList declaredTypes = new ObjectList();
		/// <summary>
		/// Receives translated output only when no output stream is set; Translate clears it at the
		/// start of each run.
		/// </summary>
		private TextBuffer outputText = new TextBuffer();
		private TextBuffer typeDefinitions = new TextBuffer();
		private bool crossFieldValidation;
		private bool overwrite;
		private bool useSchemaId;
		private bool preserveWhitespace;
		private bool allowShortIsa;
		private bool fieldDatatypeValidation;
		private bool expandQualifierValues;
		private bool alwaysOutputFunctionalGroup;
		private bool outputDelimitersAttr = true;
		private bool includeMeta = true;
		private bool includeNullAttr = true;
		/// <summary>
		/// True while Translate, GenerateSchemaFile or SaveRenamingRules runs; CheckBusy throws if
		/// another of these starts meanwhile, including from an event handler.
		/// </summary>
		private bool busy;
		/// <summary>
		/// Bit mask of open envelopes: 1 interchange, 2 functional group, 4 transaction set, the
		/// same values as StateInterchange, StateGroup and StateTransaction below.
		/// </summary>
		private int openState = 0;
		private int revisionIndex = 3;
		private EdiParser parser;
		private EdiWriter writer;
		/// <summary>
		/// Most recent segment passed to a callback; GetFieldValue reads fields from it.
		/// </summary>
		private Segment3 lastSegment = null;
		private ByteStream2 inputStream;
		private ByteStream2 outputStream;
		private const int StateNone = 0;
		private const int StateInterchange = 1;
		private const int StateGroup = 2;
		private const int StateTransaction = 4;
		/// <summary>
		/// Listener for events; null unless the constructor received an ISessionWriter.
		/// </summary>
		private ISessionWriter eventSink;
		/// <summary>
		/// When true, the InputFormat and OutputFormat accessors map between public and internal
		/// codes and Translate rejects equal internal formats.
		/// </summary>
		protected internal bool mapCodes = true;
		#endregion
		
		#region Constructors and Destructors
		public EdiTranslator(object listener, object owner) : base(owner)
		{
			// Any listener that is not an ISessionWriter is dropped, leaving eventSink null so
			// every Raise method below does nothing.
			if(listener != null && listener is ISessionWriter)
			{
				eventSink = (ISessionWriter)listener;
			}
			parser = new EdiParser(this);
			// Parse errors are reported back to this instance, reaching OnError and from there the
			// listener.
			parser.ErrorSink((ILogEntryWriter)this);
			writer = new EdiWriter(this, new Object());
			lastSegment = null;
			closeStreamAfterTranslate = true;
			crossFieldValidation = false;
			fieldDatatypeValidation = false;
			includeFooters = true;
			encoding = "ASCII";
			xmlNamespace = "http://www.nsoftware.com";
			mapCodes = true;
			outputDelimitersAttr = true;
			includeMeta = true;
			includeNullAttr = true;
			expandQualifierValues = false;
			// ResetState clears customDelimiters but leaves the stored delimiter set untouched, so
			// this call is what nulls it.
			ResetDelimiters();
			ResetState();
		}
		
		#endregion
		
		#region Private and Protected Methods
		/// <summary>
		/// Returns per-run settings, inputs, outputs, renaming rules and parser and writer state to
		/// their starting values; encoding, validation flags, includeFooters, meta XML and the
		/// namespace keep their current values.
		/// </summary>
		private void ResetState()
		{
			overwrite = false;
			inputFormat = 0;
			outputFormat = 1;
			inputText = "";
			inputFileName = "";
			// The buffer is cleared in place, so any text it held is lost here.
			outputText.Clear();
			outputFileName = "";
			inputStream = null;
			outputStream = null;
			renamingIndex = -1;
			componentType = 1;
			revisionIndex = 3;
			openState = 0;
			customDelimiters = false;
			useSchemaId = false;
			preserveWhitespace = false;
			allowShortIsa = false;
			isaDelimiter = "";
			alwaysOutputFunctionalGroup = false;
			busy = false;
			lastSegment = null;
			loopPath.Clear();
			renameFrom.Clear();
			renameTo.Clear();
			declaredTypes.Clear();
			// Parser and writer are reset together so neither keeps state from the previous
			// document.
			parser.Reset();
			writer.ResetState();
			restrictions.Clear();
			typeDefinitions.Clear();
		}
		
		public virtual string InputText()
		{
			return inputText;
		}
		
		public virtual void InputText(string n)
		{
			inputText = n;
		}
		
		public virtual string InputFileName()
		{
			return inputFileName;
		}
		
		public virtual void InputFileName(string n)
		{
			inputFileName = n;
		}
		
		/// <summary>
		/// Holds only what was written while no output stream was set; output sent to a stream or
		/// file never appears here.
		/// </summary>
		public virtual string OutputText()
		{
			return outputText.GetText();
		}
		
		public virtual void OutputText(string n)
		{
			outputText.SetText(n);
		}
		
		public virtual string OutputFileName()
		{
			return outputFileName;
		}
		
		public virtual void OutputFileName(string n)
		{
			outputFileName = n;
		}
		
		public virtual string Encoding()
		{
			return encoding;
		}
		
		public virtual void Encoding(string n)
		{
			encoding = n;
		}
		
		public virtual string OutputEncoding()
		{
			return outputEncoding;
		}
		
		public virtual void OutputEncoding(string n)
		{
			outputEncoding = n;
		}
		
		public virtual int ComponentType()
		{
			return componentType;
		}
		
		public virtual void ComponentType(int n)
		{
			// Only a real change clears delimiters, so setting the same type again keeps custom
			// delimiters; set ComponentType before any delimiter property or the delimiters are
			// discarded.
			if(componentType != n)
			{
				componentType = n;
				ResetDelimiters();
			}
		}
		
		/// <summary>
		/// Maps the internal code back to a public one. With mapCodes on, internal 1 gives 0,
		/// internal 2 gives 1, and internal 0 gives 2 plus componentType, for example 4 when
		/// componentType is 2.
		/// </summary>
		public virtual int InputFormat()
		{
			if(!mapCodes)
			{
				return inputFormat;
			}
			else if(inputFormat == 1)
			{
				return 0;
			}
			else if(inputFormat == 2)
			{
				return 1;
			}
			else if(inputFormat == 0)
			{
				if(componentType == 0)
				{
					return 2;
				}
				else if(componentType == 1)
				{
					return 3;
				}
				else if(componentType == 2)
				{
					return 4;
				}
				else if(componentType == 3)
				{
					return 5;
				}
				else if(componentType == 4)
				{
					return 6;
				}
			}
			// Reached for internal 0 with componentType outside 0..4 or any unknown internal code.
			return 3;
		}
		
		/// <summary>
		/// Inverse of the getter: public 2..6 set componentType 0..4 and internal 0, public 0 sets
		/// internal 1, and any other value sets internal 2. For example, InputFormat(3) sets
		/// componentType 1 and inputFormat 0.
		/// </summary>
		public virtual void InputFormat(int n)
		{
			if(!mapCodes)
			{
				inputFormat = n;
				return;
			}
			
			// These calls go through ComponentType, so a new type here also discards custom
			// delimiters.
			if(n == 2)
			{
				ComponentType(0);
				inputFormat = 0;
			}
			else if(n == 3)
			{
				ComponentType(1);
				inputFormat = 0;
			}
			else if(n == 4)
			{
				ComponentType(2);
				inputFormat = 0;
			}
			else if(n == 5)
			{
				ComponentType(3);
				inputFormat = 0;
			}
			else if(n == 6)
			{
				ComponentType(4);
				inputFormat = 0;
			}
			else if(n == 0)
			{
				inputFormat = 1;
			}
			else
			{
				inputFormat = 2;
			}
		}
		
		/// <summary>
		/// Same mapping as InputFormat, applied to outputFormat.
		/// </summary>
		public virtual int OutputFormat()
		{
			if(!mapCodes)
			{
				return outputFormat;
			}
			else if(outputFormat == 1)
			{
				return 0;
			}
			else if(outputFormat == 2)
			{
				return 1;
			}
			else if(outputFormat == 0)
			{
				if(componentType == 0)
				{
					return 2;
				}
				else if(componentType == 1)
				{
					return 3;
				}
				else if(componentType == 2)
				{
					return 4;
				}
				else if(componentType == 3)
				{
					return 5;
				}
				else if(componentType == 4)
				{
					return 6;
				}
			}
			// Unlike InputFormat, the fallback here is 0.
			return 0;
		}
		
		/// <summary>
		/// Shares componentType with InputFormat, so the last of the two setters that selects a
		/// public code of 2..6 decides the component type for both sides.
		/// </summary>
		public virtual void OutputFormat(int n)
		{
			if(!mapCodes)
			{
				outputFormat = n;
				return;
			}
			
			if(n == 2)
			{
				ComponentType(0);
				outputFormat = 0;
			}
			else if(n == 3)
			{
				ComponentType(1);
				outputFormat = 0;
			}
			else if(n == 4)
			{
				ComponentType(2);
				outputFormat = 0;
			}
			else if(n == 5)
			{
				ComponentType(3);
				outputFormat = 0;
			}
			else if(n == 6)
			{
				ComponentType(4);
				outputFormat = 0;
			}
			else if(n == 0)
			{
				outputFormat = 1;
			}
			else
			{
				outputFormat = 2;
			}
		}
		
		public virtual int RenamingCount()
		{
			return renameFrom.GetCount();
		}
		
		/// <summary>
		/// Forces renamingIndex into range and stores the result. With 3 rules, an index of 5
		/// becomes 2 and an index of -1 becomes 0; with no rules it becomes -1.
		/// </summary>
		public virtual int ClampRenamingIndex()
		{
			if(RenamingCount() == 0)
			{
				renamingIndex = -1;
			}
			else if(renamingIndex >= RenamingCount())
			{
				renamingIndex = RenamingCount() - 1;
			}
			else if(renamingIndex < 0)
			{
				renamingIndex = 0;
			}
			return renamingIndex;
		}
		
		/// <summary>
		/// Stores the index unchecked; it is clamped only when a rule is read or replaced.
		/// </summary>
		public virtual void SelectRenamingIndex(int n)
		{
			renamingIndex = n;
		}
		
		/// <summary>
		/// Returns the selected rule in the from:to form LoadRenamingRules reads, or an empty
		/// string when there are no rules.
		/// </summary>
		public virtual string CurrentRenamingRule()
		{
			if(RenamingCount() == 0)
			{
				return "";
			}
			
			int n = ClampRenamingIndex();
			return (string)renameFrom.Get(n) + ":" + (string)renameTo.Get(n);
		}
		
		/// <summary>
		/// Replaces the selected rule in place. It does nothing when no rules exist, when the text
		/// is empty, or when the text has no usable colon, so it cannot add a rule.
		/// </summary>
		public virtual void SetRenamingRule(string n)
		{
			if(RenamingCount() == 0 || Hl7Utilities.IsNullOrEmpty(n))
			{
				return;
			}
			
			int ab = ClampRenamingIndex();
			string[] ac = new string[1];
			string[] ad = new string[1];
			if(ParseRenamingRule(n, ac, ad))
			{
				renameFrom.Set(ac[0], ab);
				renameTo.Set(ad[0], ab);
			}
		}
		
		public virtual bool Overwrite()
		{
			return overwrite;
		}
		
		public virtual void Overwrite(bool n)
		{
			overwrite = n;
		}
		
		/// <summary>
		/// Splits at the first colon and returns the parts through one-element arrays. "A:B" gives
		/// A and B, "A:B:C" gives A and "B:C", and "A:" gives A and an empty target, which is
		/// accepted and means the name is dropped on output. ":" or text without a colon gives two
		/// empty parts and false.
		/// </summary>
		private bool ParseRenamingRule(string rule, string[] source, string[] target)
		{
			int ad = rule.IndexOf(":", System.StringComparison.Ordinal);
			if(ad >= 0)
			{
				source[0] = StringHelper.Substring(rule, 0, ad);
				target[0] = StringHelper.Substring(rule, ad + 1);
			}
			else
			{
				source[0] = "";
				target[0] = "";
			}
			return source[0].Length > 0 || target[0].Length > 0;
		}
		
		public virtual bool UseSchemaId()
		{
			return useSchemaId;
		}
		
		public virtual void UseSchemaId(bool n)
		{
			useSchemaId = n;
		}
		
		/// <summary>
		/// Maps the standard code to a component type (0 to 1, 1 to 0, 3 to 2, 4 to 3, 5 to 4); any
		/// other code keeps the current type. It then lets the base class select the validator and
		/// configures that validator.
		/// </summary>
		public override void SetStandard(int n)
		{
			int ab = componentType;
			
			switch(n)
			{
				case 0:
					ab = 1;
					break;
				case 1:
					ab = 0;
					break;
				case 3:
					ab = 2;
					break;
				case 4:
					ab = 3;
					break;
				case 5:
					ab = 4;
					break;
			}
			
			// Runs before the customDelimiters check below, because a change of type clears custom
			// delimiters and they must not be applied to the new type.
			ComponentType(ab);
			base.SetStandard(n);
			
			EnvelopeBase ac = GetValidator();
			// Only a validator reporting kind 2 is an EdiToXmlConverter, which receives the meta
			// XML templates, the comment style and the whitespace setting.
			if(ac.Ru() == 2)
			{
				EdiToXmlConverter ad = (EdiToXmlConverter)ac;
				ad.SetInterchangeHeader(interchangeMetaXml);
				ad.SetGroupHeader(groupMetaXml);
				ad.SetTransactionHeader(transactionMetaXml);
				ad.SetXmlStyle(GetUseXmlComments());
				ad.SetStrictMode(preserveWhitespace);
			}
			if(customDelimiters)
			{
				ac.Ay(GetDelimiters());
			}
			// The parser works with the same validator, so its dialect follows the standard just
			// chosen.
			parser.Dialect(ac);
		}
		
		private void ResetDelimiters()
		{
			customDelimiters = false;
			delimiters = null;
		}
		
		public virtual int RevisionIndex()
		{
			return revisionIndex;
		}
		
		public virtual void RevisionIndex(int n)
		{
			revisionIndex = n;
			// Also pushed to the writer here, and again in ConfigureTranslation before each run.
			writer.SetNewlineMode(n);
		}
		
		public virtual bool ExpandQualifierValues()
		{
			return expandQualifierValues;
		}
		
		public virtual void ExpandQualifierValues(bool n)
		{
			expandQualifierValues = n;
		}
		
		public virtual bool CloseStreamAfterTranslate()
		{
			return closeStreamAfterTranslate;
		}
		
		public virtual void CloseStreamAfterTranslate(bool n)
		{
			closeStreamAfterTranslate = n;
		}
		
		/// <summary>
		/// Returns the stored set if one exists; otherwise it builds defaults for componentType
		/// without storing them, so a plain read never marks delimiters as custom. Types outside
		/// 0..4 get an unconfigured DelimiterSet.
		/// </summary>
		private DelimiterSet GetDelimiters()
		{
			if(delimiters == null)
			{
				DelimiterSet n = new DelimiterSet();
				if(componentType == 0)
				{
					new EdifactSyntaxHandler().ConfigureDelimiters(n);
				}
				else if(componentType == 1)
				{
					new X12EnvelopeHandler().ApplyDelimiters(n);
				}
				else if(componentType == 2)
				{
					new BatchFormat().ConfigureDelimiters(n);
				}
				else if(componentType == 3)
				{
					new InterchangeFormat().ConfigureDelimiters(n);
				}
				else if(componentType == 4)
				{
					new Hl7MessageParser().ConfigureDelimiters(n);
				}
				return n;
			}
			return delimiters;
		}
		
		/// <summary>
		/// Runs one translation. The checks use internal codes: internal 1 against 2 is refused in
		/// either direction, and with mapCodes on equal codes are refused. For example, public
		/// InputFormat 3 with OutputFormat 5 both become internal 0 and throw.
		/// </summary>
		public virtual void Translate()
		{
			CheckBusy();
			if(inputFormat == 1 && outputFormat == 2 || inputFormat == 2 && outputFormat == 1)
			{
				throw new PgpException(1105, "Translation between JSON and XML is not supported.");
			}
			if(mapCodes && inputFormat == outputFormat)
			{
				throw new PgpException(1105, "InputFormat and OutputFormat must be different.");
			}
			
			// PrepareTranslation resets parser and writer and clears busy, so it must come before
			// ConfigureTranslation and before busy is set below.
			PrepareTranslation();
			ConfigureTranslation();
			outputText.Clear();
			busy = true;
			// Starts from the configured close policy, but a stream opened from outputFileName by
			// this call is always closed at the end.
			bool n = closeStreamAfterTranslate;
			try
			{
				if(outputStream == null && !Hl7Utilities.IsNullOrEmpty(outputFileName))
				{
					n = true;
					outputStream = CreateOutputFile(outputFileName);
				}
				// Input precedence: a set stream first, then a file name, then inputText, even if
				// it is empty.
				if(inputStream != null)
				{
					ParseStream(inputStream);
				}
				else if(!Hl7Utilities.IsNullOrEmpty(inputFileName))
				{
					ParseFile(inputFileName);
				}
				else
				{
					ParseText(inputText);
				}
				// Runs only after parsing succeeds; it turns leftover text or unclosed envelopes
				// into errors.
				CheckComplete();
			}
			finally
			{
				// busy is cleared in finally so a failed run does not lock the instance.
				busy = false;
				if(n && outputStream != null)
				{
					try
					{
						// Closing and nulling the stream means the next run needs a new stream or
						// a file name; a failure while closing is ignored so it cannot hide the
						// original exception.
						outputStream.ou();
						outputStream = null;
					}
					catch(System.IO.IOException)
					{
					}
				}
			}
		}
		
		/// <summary>
		/// Writes an XSD for the loaded schemas to file n. The file is created first, so an empty
		/// name or an existing file without overwrite fails before any work is done.
		/// </summary>
		public virtual void GenerateSchemaFile(string n)
		{
			CheckBusy();
			busy = true;
			ByteStream2 ab = null;
			try
			{
				ab = CreateOutputFile(n);
				PrepareTranslation();
				ConfigureTranslation();
				ObjectList ac = base.GetSchemaSet().GetResults();
				// Without loaded schema results there is nothing to describe, so this throws
				// before any text is written.
				if(ac.GetCount() == 0)
				{
					throw new PgpException(1005, "No schema.");
				}
				
				System.Text.StringBuilder ad = new System.Text.StringBuilder();
				WriteSchema(ad, ac);
				try
				{
					// The whole schema is built in memory and written in one call; a write failure
					// becomes error 304 and the file is still closed in finally.
					ab.kG(StringHelper.GetBytes(ad.ToString()));
					ab.hA();
				}
				catch(System.Exception ao)
				{
					throw new PgpException(304, "Failed to write bytes to output stream (" + PgpException.GetMessage(ao) + ").");
				}
			}
			finally
			{
				busy = false;
				if(ab != null)
				{
					try
					{
						ab.ou();
						ab = null;
					}
					catch(System.IO.IOException)
					{
					}
				}
			}
		}
		
		/// <summary>
		/// Does everything ResetState does and also restores the meta XML templates and the
		/// namespace.
		/// </summary>
		public virtual void ResetDefaults()
		{
			interchangeMetaXml = "";
			groupMetaXml = "";
			transactionMetaXml = "";
			xmlNamespace = "http://www.nsoftware.com";
			ResetState();
		}
		
		#endregion
		
		#region Functions
		/// <summary>
		/// Appends a parsed rule without checking for duplicates; ApplyRenaming uses the first
		/// match, so an earlier rule with the same source wins.
		/// </summary>
		public virtual void AddRenamingRuleLine(string n)
		{
			string[] ab = new string[1];
			string[] ac = new string[1];
			if(ParseRenamingRule(n, ab, ac))
			{
				renameFrom.Add(ab[0]);
				renameTo.Add(ac[0]);
			}
		}
		
		public override void ApplySchema(string n)
		{
			base.ApplySchema(n);
			// The schema is applied on both sides so the writer sees the same definitions as the
			// parser.
			writer.ApplyInputSetting(n);
		}
		
		public override void SetSchemaSet(SchemaLoader2 n)
		{
			base.SetSchemaSet(n);
			writer.ApplyOutputSetting(n);
		}
		
		/// <summary>
		/// Replaces all rules. With an empty name and stored RenamingRulesData, the rules come from
		/// that text; otherwise file n is read. Lines are split on CR or LF and empty lines are
		/// skipped, so "A:B\r\n\r\nC:D" gives two rules.
		/// </summary>
		public virtual void LoadRenamingRules(string n)
		{
			// The lists are cleared before reading, so a failure partway leaves only the rules
			// read up to that point.
			renameFrom.Clear();
			renameTo.Clear();
			int ab;
			int ac;
			ab = ac = 0;
			try
			{
				byte[] ad = new byte[0];
				if(Hl7Utilities.IsNullOrEmpty(n) && renamingRulesData.Length > 0)
				{
					ad = StringHelper.ToByteArray(renamingRulesData);
				}
				else
				{
					// Also reached when both the name and the stored data are empty; any error
					// opening or reading ends as error 305.
					FileInputStream ar = new FileInputStream(n);
					ad = new byte[ar.op()];
					ar.Read(ad, 0, ad.Length);
				}
				while(ac < ad.Length)
				{
					if(ad[ac] == 13 || ad[ac] == 10)
					{
						// A CR LF pair produces one empty run between the two bytes; this branch
						// skips it and moves the line start past it.
						if(ac - ab > 0)
						{
							string ao = StringHelper.kj(ad, ab, ac - ab);
							AddRenamingRuleLine(ao);
							ac++;
							ab = ac;
						}
						else
						{
							ac++;
							ab = ac;
						}
					}
					else
					{
						ac++;
					}
				}
				// Picks up a last line that has no line break at the end.
				if(ac - ab > 0)
				{
					string ap = StringHelper.kj(ad, ab, ac - ab);
					AddRenamingRuleLine(ap);
				}
			}
			catch(System.Exception aq)
			{
				throw new PgpException(305, "Failed to read renaming rules (" + PgpException.GetMessage(aq) + ").");
			}
		}
		
		/// <summary>
		/// Writes each rule as from:to with CRLF. With an empty name, the text goes to memory and
		/// is stored as RenamingRulesData, so LoadRenamingRules with an empty name reads it back.
		/// </summary>
		public virtual void SaveRenamingRules(string n)
		{
			CheckBusy();
			busy = true;
			ByteStream2 ab = null;
			try
			{
				if(Hl7Utilities.IsNullOrEmpty(n))
				{
					ab = new MemoryOutputStream();
				}
				else
				{
					ab = CreateOutputFile(n);
				}
			}
			catch(System.Exception ac)
			{
				busy = false;
				if(ab != null)
				{
					try
					{
						ab.ou();
						ab = null;
					}
					catch(System.IO.IOException)
					{
					}
				}
				throw new PgpException(ac);
			}
			
			try
			{
				for(int ad = renameFrom.GetCount(), ao = 0; ao < ad; ao++)
				{
					string ap = (string)renameFrom.Get(ao);
					string aq = (string)renameTo.Get(ao);
					ab.kG(StringHelper.ToByteArray(ap + ":" + aq + "\r\n"));
					ab.hA();
				}
			}
			catch(System.Exception ar)
			{
				throw new PgpException(304, "Failed to save renaming rules (" + PgpException.GetMessage(ar) + ").");
			}
			finally
			{
				busy = false;
				if(Hl7Utilities.IsNullOrEmpty(n))
				{
					// Captured before the stream is closed; this runs even when a write failed, so
					// partial text can be stored.
					renamingRulesData = StringHelper.DecodeUtf8(((MemoryOutputStream)ab).ToArray());
				}
				if(ab != null)
				{
					try
					{
						ab.ou();
						ab = null;
					}
					catch(System.IO.IOException)
					{
					}
				}
			}
		}
		
		public virtual void SetInputStream(ByteStream2 n)
		{
			// The stream is not closed by parsing; it is only replaced when a later call sets
			// another.
			inputStream = n;
		}
		
		public virtual void SetOutputStream(ByteStream2 n)
		{
			// Translate closes this stream only when CloseStreamAfterTranslate is on, and in every
			// case after writing to a file it opened itself.
			outputStream = n;
		}
		
		public override void ApplySchemaStream(ByteStream2 n)
		{
			base.ApplySchemaStream(n);
			writer.ApplyOutputSetting(base.GetSchemaSet());
		}
		
		public virtual string ReservedFeature()
		{
			throw new PgpException(SecurityProvider.PlatformUnavailableError, "This functionality is not yet implemented.");
		}
		
		/// <summary>
		/// For each recognized name, a property with no value acts as a getter and returns the
		/// setting as text (bools print as True or False); with a value it acts as a setter and the
		/// method returns an empty string. Unrecognized names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty n)
		{
			if(n.IsNamed("Encoding"))
			{
				if(n.IsValueless())
				{
					return Encoding();
				}
				Encoding(n.GetRawValue());
			}
			if(n.IsNamed("OutputEncoding"))
			{
				if(n.IsValueless())
				{
					return OutputEncoding();
				}
				OutputEncoding(n.GetRawValue());
			}
			else if(n.IsNamed("CrossFieldValidationEnabled"))
			{
				if(n.IsValueless())
				{
					return crossFieldValidation + "";
				}
				crossFieldValidation = n.GetBooleanValue();
			}
			else if(n.IsNamed("FieldDatatypeValidationEnabled"))
			{
				if(n.IsValueless())
				{
					return fieldDatatypeValidation + "";
				}
				fieldDatatypeValidation = n.GetBooleanValue();
			}
			else if(n.IsNamed("RenamingRulesData"))
			{
				if(n.IsValueless())
				{
					return renamingRulesData;
				}
				renamingRulesData = n.GetRawValue();
			}
			else if(n.IsNamed("CloseStreamAfterTranslate"))
			{
				if(n.IsValueless())
				{
					return closeStreamAfterTranslate + "";
				}
				closeStreamAfterTranslate = n.GetBooleanValue();
			}
			else if(n.IsNamed("ComponentType"))
			{
				if(n.IsValueless())
				{
					return ComponentType() + "";
				}
				ComponentType(n.GetIntValue());
			}
			else if(n.IsNamed("IXMetaXML"))
			{
				if(n.IsValueless())
				{
					return interchangeMetaXml;
				}
				interchangeMetaXml = n.GetRawValue();
			}
			else if(n.IsNamed("GSMetaXML"))
			{
				if(n.IsValueless())
				{
					return groupMetaXml;
				}
				groupMetaXml = n.GetRawValue();
			}
			else if(n.IsNamed("TXMetaXML"))
			{
				if(n.IsValueless())
				{
					return transactionMetaXml;
				}
				transactionMetaXml = n.GetRawValue();
			}
			else if(n.IsNamed("XsdLoopIdentifier") || n.IsNamed("XsdRootElement") || n.IsNamed("SchemaDictionaryFile") || n.IsNamed("UseXMLComments"))
			{
				// These settings matter to both the writer and the base class; the base's answer
				// is returned.
				writer.ApplyConfigProperty(n);
				return base.ApplyConfigProperty(n);
			}
			else if(n.IsNamed("IncludeFooters"))
			{
				if(n.IsValueless())
				{
					return includeFooters + "";
				}
				includeFooters = n.GetBooleanValue();
			}
			else if(n.IsNamed("AllowShortISA"))
			{
				if(n.IsValueless())
				{
					return allowShortIsa + "";
				}
				allowShortIsa = n.GetBooleanValue();
			}
			else if(n.IsNamed("ISADelimiter"))
			{
				if(n.IsValueless())
				{
					return isaDelimiter + "";
				}
				isaDelimiter = n.GetRawValue();
			}
			else if(n.IsNamed("AllowTrailingSeparator"))
			{
				if(n.IsValueless())
				{
					return parser.TrackPositions() + "";
				}
				parser.TrackPositions(n.GetBooleanValue());
			}
			else if(n.IsValueless() && n.IsNamed("EDIStandardVersion"))
			{
				return base.GetSyncLock();
			}
			else if(n.IsNamed("ElementDelimiter"))
			{
				if(n.IsValueless())
				{
					return GetDelimiters().GetElementSeparator() + "";
				}
				// Stores the current set, or fresh defaults for componentType, before changing one
				// character, so the other delimiters keep their default values and later reads see
				// the change.
				delimiters = GetDelimiters();
				delimiters.SetElementSeparator(ReadSingleChar(n));
				customDelimiters = true;
			}
			else if(n.IsNamed("SegmentDelimiter"))
			{
				if(n.IsValueless())
				{
					return GetDelimiters().GetSegmentTerminator() + "";
				}
				delimiters = GetDelimiters();
				delimiters.SetSegmentTerminator(ReadChar(n, true));
				customDelimiters = true;
			}
			else if(n.IsNamed("ComponentDelimiter"))
			{
				if(n.IsValueless())
				{
					return GetDelimiters().GetSubElementSeparator() + "";
				}
				delimiters = GetDelimiters();
				delimiters.SetSubElementSeparator(ReadSingleChar(n));
				customDelimiters = true;
			}
			else if(n.IsNamed("ReleaseChar"))
			{
				if(n.IsValueless())
				{
					return GetDelimiters().GetReleaseCharacter() + "";
				}
				delimiters = GetDelimiters();
				delimiters.SetReleaseCharacter(ReadSingleChar(n));
				customDelimiters = true;
			}
			else if(n.IsNamed("RepetitionChar"))
			{
				if(n.IsValueless())
				{
					return GetDelimiters().GetRepetitionSeparator() + "";
				}
				delimiters = GetDelimiters();
				delimiters.SetRepetitionSeparator(ReadChar(n, true));
				customDelimiters = true;
			}
			else if(n.IsNamed("ExpandQualifierValues"))
			{
				if(n.IsValueless())
				{
					return ExpandQualifierValues() + "";
				}
				ExpandQualifierValues(n.GetBooleanValue());
				// Also pushed to the writer at once, so a change takes effect without waiting for
				// the next ConfigureTranslation.
				writer.SetExpandQualifierValues(ExpandQualifierValues());
			}
			else if(n.IsNamed("IncludeUNA") || n.IsNamed("IncludeEmptyElements"))
			{
				// Handled by the writer alone; this class keeps no copy.
				return writer.ApplyConfigProperty(n);
			}
			else if(n.IsNamed("Namespace"))
			{
				if(n.IsValueless())
				{
					return xmlNamespace;
				}
				xmlNamespace = n.GetRawValue();
			}
			else if(n.IsNamed("UseSchemaId"))
			{
				if(n.IsValueless())
				{
					return useSchemaId + "";
				}
				useSchemaId = n.GetBooleanValue();
			}
			else if(n.IsNamed("PreserveWhitespace"))
			{
				if(n.IsValueless())
				{
					return preserveWhitespace + "";
				}
				preserveWhitespace = n.GetBooleanValue();
			}
			else if(n.IsNamed("GenerateXMLEDI") && n.IsValueless())
			{
				// Read-only; builds a sample document from the last loaded schema.
				return GenerateSampleXml();
			}
			else if(n.IsNamed("GenerateXMLEDIIncludeMeta"))
			{
				if(n.IsValueless())
				{
					return includeMeta + "";
				}
				includeMeta = n.GetBooleanValue();
			}
			else if(n.IsNamed("GenerateXMLEDIIncludeNullAttr"))
			{
				if(n.IsValueless())
				{
					return includeNullAttr + "";
				}
				includeNullAttr = n.GetBooleanValue();
			}
			else if(n.IsNamed("GetFieldValue") && n.IsValueless())
			{
				// The index text of the property selects the field; see GetFieldValue for its
				// format.
				return GetFieldValue(n.GetIndexText());
			}
			else if(n.IsNamed("AlwaysOutputFunctionalGroup"))
			{
				if(n.IsValueless())
				{
					return alwaysOutputFunctionalGroup + "";
				}
				alwaysOutputFunctionalGroup = n.GetBooleanValue();
			}
			else if(n.IsNamed("OutputDelimitersAttrInXML"))
			{
				if(n.IsValueless())
				{
					return outputDelimitersAttr + "";
				}
				outputDelimitersAttr = n.GetBooleanValue();
			}
			else if(n.IsNamed("LastIXControlNumber"))
			{
				// Read-only; a supplied value is ignored and an empty string returned.
				if(n.IsValueless())
				{
					return parser.MessageType() + "";
				}
			}
			else if(n.IsNamed("LastTransactionControlNumber"))
			{
				if(n.IsValueless())
				{
					return parser.GroupType() + "";
				}
			}
			else
			{
				return base.ApplyConfigProperty(n);
			}
			return "";
		}
		
		/// <summary>
		/// Reads the first field of a trailer segment as an integer for group and transaction end
		/// events; a segment with no fields gives 0.
		/// </summary>
		private int GetIncludedCount(Segment3 n)
		{
			if(n.GetFieldCount() <= 0)
			{
				return 0;
			}
			return Hl7Utilities.ParseInt(n.GetField(0).GetCurrentSeparator());
		}
		
		private void CheckBusy()
		{
			if(busy)
			{
				throw new PgpException(1100, "Component is busy.");
			}
		}
		
		/// <summary>
		/// Feeds the string one character at a time between StartMessage and FlushPending;
		/// FlushPending lets the parser finish a final segment that has no terminator.
		/// </summary>
		private void ParseText(string n)
		{
			parser.StartMessage();
			for(int ab = 0; ab < n.Length; ab++)
			{
				parser.FeedChar(n[ab]);
			}
			parser.FlushPending();
		}
		
		/// <summary>
		/// Decodes with the configured encoding in chunks of 10000 characters. An unknown encoding
		/// name makes GetEncoding throw an ArgumentException, which is not wrapped; I/O failures
		/// become error 303. The stream is not closed here.
		/// </summary>
		private void ParseStream(ByteStream2 n)
		{
			System.IO.StreamReader ab = null;
			try
			{
				ab = new System.IO.StreamReader(n, System.Text.Encoding.GetEncoding(encoding));
				char[] ac = new char[10000];
				int ad = 0;
				parser.StartMessage();
				while((ad = ab.Read(ac, 0, ac.Length)) > 0)
				{
					for(int ao = 0; ao < ad; ao++)
					{
						parser.FeedChar(ac[ao]);
					}
					WaitForTimeout(0);
				}
				parser.FlushPending();
			}
			catch(System.IO.IOException ap)
			{
				throw new PgpException(ap, 303, PgpException.GetMessage(ap));
			}
		}
		
		private void ParseFile(string n)
		{
			System.IO.TextReader ab = null;
			try
			{
				// Unlike ParseStream, the reader opened here is owned by this method and closed in
				// finally.
				ab = DictionaryHelper.CreateTextReader(new FileInputStream(n), encoding);
				char[] ac = new char[10000];
				int ad = 0;
				parser.StartMessage();
				while((ad = ab.Read(ac, 0, ac.Length)) > 0)
				{
					for(int ao = 0; ao < ad; ao++)
					{
						parser.FeedChar(ac[ao]);
					}
				}
				parser.FlushPending();
			}
			catch(System.IO.IOException ap)
			{
				throw new PgpException(ap, 303, "Could not parse EDI file: " + PgpException.GetMessage(ap));
			}
			finally
			{
				if(ab != null)
				{
					try
					{
						ab.Close();
						ab = null;
					}
					catch(System.IO.IOException)
					{
					}
				}
			}
		}
		
		/// <summary>
		/// Called after parsing; any non-blank text left in the parser means an unterminated
		/// segment. Open envelopes are checked from the innermost outward, so a document cut off
		/// inside a transaction reports the open transaction set rather than the interchange.
		/// </summary>
		private void CheckComplete()
		{
			if(parser.RawText().Trim().Length > 0)
			{
				throw new PgpException(1014, "Invalid input: Document contains incomplete segments.");
			}
			if((openState & 4) != 0)
			{
				throw new PgpException(1015, "Invalid input: Document contains an open transaction set.");
			}
			if((openState & 2) != 0)
			{
				throw new PgpException(1015, "Invalid input: Document contains an open functional group.");
			}
			if((openState & 1) != 0)
			{
				throw new PgpException(1015, "Invalid input: Document contains an open interchange.");
			}
		}
		
		/// <summary>
		/// Chooses parser and writer kinds from componentType and the internal formats. Input 0
		/// gives the parser the type's own kind and the writer kind 6 or 2 by output format; input
		/// 1 gives the parser kind 2 and input 2 kind 6, with the writer taking the type's kind.
		/// For example, type 1, input 0, output 1 gives parser kind 0, writer kind 2 and
		/// SelectFormat(0).
		/// </summary>
		private void ConfigureTranslation()
		{
			// Output encoding falls back to the input encoding when none is set.
			writer.SetEncoding(outputEncoding.Length > 0?OutputEncoding():Encoding());
			writer.SetCheckQualifiers(base.GetDelay());
			
			// Kinds per type, as used in each branch: type 0 uses 1, type 1 uses 0, type 5 uses 7,
			// type 2 uses 3, type 3 uses 4, type 4 uses 5.
			if(componentType == 0)
			{
				if(inputFormat == 0)
				{
					ApplyComponentKind(1);
					if(outputFormat == 2)
					{
						writer.ApplyComponentKind(6);
						((EdiDocumentHandler)writer.GetValidator()).CreateHandler(1);
					}
					else if(outputFormat == 1)
					{
						writer.ApplyComponentKind(2);
						EdiToXmlConverter ac = (EdiToXmlConverter)writer.GetValidator();
						ac.SelectFormat(1);
						ac.SetXmlNamespace(xmlNamespace);
						ac.SetEmitDelimiters(outputDelimitersAttr);
					}
				}
				else if(inputFormat == 1)
				{
					ApplyComponentKind(2);
					writer.ApplyComponentKind(1);
				}
				else if(inputFormat == 2)
				{
					ApplyComponentKind(6);
					((EdiDocumentHandler)GetValidator()).CreateHandler(1);
					writer.ApplyComponentKind(1);
				}
			}
			else if(componentType == 1)
			{
				if(inputFormat == 0)
				{
					ApplyComponentKind(0);
					if(outputFormat == 2)
					{
						writer.ApplyComponentKind(6);
						((EdiDocumentHandler)writer.GetValidator()).CreateHandler(0);
					}
					else if(outputFormat == 1)
					{
						writer.ApplyComponentKind(2);
						EdiToXmlConverter ad = (EdiToXmlConverter)writer.GetValidator();
						ad.SelectFormat(0);
						ad.SetXmlNamespace(xmlNamespace);
						ad.SetEmitDelimiters(outputDelimitersAttr);
					}
				}
				else if(inputFormat == 1)
				{
					ApplyComponentKind(2);
					writer.ApplyComponentKind(0);
				}
				else if(inputFormat == 2)
				{
					ApplyComponentKind(6);
					((EdiDocumentHandler)GetValidator()).CreateHandler(0);
					writer.ApplyComponentKind(0);
				}
			}
			else if(componentType == 5)
			{
				if(inputFormat == 0)
				{
					ApplyComponentKind(7);
					if(outputFormat == 2)
					{
						writer.ApplyComponentKind(6);
						((EdiDocumentHandler)writer.GetValidator()).CreateHandler(7);
					}
					else if(outputFormat == 1)
					{
						writer.ApplyComponentKind(2);
						EdiToXmlConverter ao = (EdiToXmlConverter)writer.GetValidator();
						ao.SelectFormat(7);
						ao.SetXmlNamespace(xmlNamespace);
						ao.SetEmitDelimiters(outputDelimitersAttr);
					}
				}
				else if(inputFormat == 1)
				{
					ApplyComponentKind(2);
					writer.ApplyComponentKind(7);
				}
				else if(inputFormat == 2)
				{
					ApplyComponentKind(6);
					((EdiDocumentHandler)GetValidator()).CreateHandler(7);
					writer.ApplyComponentKind(7);
				}
			}
			else if(componentType == 2)
			{
				if(inputFormat == 0)
				{
					ApplyComponentKind(3);
					if(outputFormat == 2)
					{
						writer.ApplyComponentKind(6);
						((EdiDocumentHandler)writer.GetValidator()).CreateHandler(3);
					}
					else if(outputFormat == 1)
					{
						writer.ApplyComponentKind(2);
						EdiToXmlConverter ap = (EdiToXmlConverter)writer.GetValidator();
						ap.SelectFormat(3);
						ap.SetXmlNamespace(xmlNamespace);
						ap.SetEmitDelimiters(outputDelimitersAttr);
					}
				}
				else if(inputFormat == 1)
				{
					ApplyComponentKind(2);
					writer.ApplyComponentKind(3);
				}
				else if(inputFormat == 2)
				{
					ApplyComponentKind(6);
					((EdiDocumentHandler)GetValidator()).CreateHandler(3);
					writer.ApplyComponentKind(3);
				}
			}
			else if(componentType == 3)
			{
				if(inputFormat == 0)
				{
					ApplyComponentKind(4);
					if(outputFormat == 2)
					{
						writer.ApplyComponentKind(6);
						((EdiDocumentHandler)writer.GetValidator()).CreateHandler(4);
					}
					else if(outputFormat == 1)
					{
						writer.ApplyComponentKind(2);
						EdiToXmlConverter aq = (EdiToXmlConverter)writer.GetValidator();
						aq.SelectFormat(4);
						aq.SetXmlNamespace(xmlNamespace);
						aq.SetEmitDelimiters(outputDelimitersAttr);
					}
				}
				else if(inputFormat == 1)
				{
					ApplyComponentKind(2);
					writer.ApplyComponentKind(4);
					((EdiToXmlConverter)GetValidator()).SelectFormat(4);
				}
				else if(inputFormat == 2)
				{
					ApplyComponentKind(6);
					((EdiDocumentHandler)GetValidator()).CreateHandler(4);
					writer.ApplyComponentKind(4);
				}
			}
			else if(componentType == 4)
			{
				if(inputFormat == 0)
				{
					ApplyComponentKind(5);
					if(outputFormat == 2)
					{
						writer.ApplyComponentKind(6);
						((EdiDocumentHandler)writer.GetValidator()).CreateHandler(5);
					}
					else if(outputFormat == 1)
					{
						writer.ApplyComponentKind(2);
						EdiToXmlConverter ar = (EdiToXmlConverter)writer.GetValidator();
						ar.SelectFormat(5);
						ar.SetXmlNamespace(xmlNamespace);
						ar.SetEmitDelimiters(outputDelimitersAttr);
					}
				}
				else if(inputFormat == 1)
				{
					ApplyComponentKind(2);
					writer.ApplyComponentKind(5);
					((EdiToXmlConverter)GetValidator()).SelectFormat(5);
				}
				else if(inputFormat == 2)
				{
					ApplyComponentKind(6);
					((EdiDocumentHandler)GetValidator()).CreateHandler(5);
					writer.ApplyComponentKind(5);
				}
			}
			
			// Default delimiters are not pushed; the writer then takes delimiters from the input
			// in StartInterchangeOutput when they are known.
			if(customDelimiters)
			{
				writer.SetValidatorSeparators(delimiters);
			}
			writer.SetNewlineMode(revisionIndex);
			writer.SetIncludeUnaSegment(useSchemaId);
			writer.SetUseMemoryStream(true);
			writer.SetErrorLevel(0);
			// Parser settings are applied after the kinds are chosen, so they hold for the
			// validator set up above.
			parser.MaxLevel(GetErrorLevel());
			parser.AllowEmptySegment(allowShortIsa);
			parser.SegmentTerminator(isaDelimiter);
			parser.ReportDetails(crossFieldValidation);
			parser.IsValidated(fieldDatatypeValidation);
		}
		
		/// <summary>
		/// Clears state left by an earlier run, including a failed one, so envelopes or loops still
		/// open from it do not affect this run.
		/// </summary>
		private void PrepareTranslation()
		{
			parser.Reset();
			writer.ResetState();
			writer.SetJsonPrefix(GetActiveThread());
			writer.SetCommentsToJson(base.GetAbsoluteTimeout());
			busy = false;
			openState = 0;
			loopPath.Clear();
		}
		
		/// <summary>
		/// Applies renaming only when the input is internal format 0; otherwise names pass through
		/// unchanged. Matching is an exact ordinal comparison and the first matching rule wins, so
		/// with rule N1:Name, "N1" becomes "Name".
		/// </summary>
		private string ApplyRenaming(string n)
		{
			if(inputFormat == 0)
			{
				for(int ab = renameFrom.GetCount(), ac = 0; ac < ab; ac++)
				{
					if(n.Equals(renameFrom.Get(ac)))
					{
						return (string)renameTo.Get(ac);
					}
				}
			}
			return n;
		}
		
		/// <summary>
		/// Joins the open loop names and the given name with slashes; with loops L1 and L2 open,
		/// "N1" becomes "L1/L2/N1", and with no loops open the name is returned as is.
		/// </summary>
		private string GetLoopPath(string n)
		{
			int ab = loopPath.GetCount();
			if(ab == 0)
			{
				return n;
			}
			
			string ac = "";
			for(int ad = 0; ad < ab; ad++)
			{
				ac = ac + (string)loopPath.Get(ad) + "/";
			}
			ac += n;
			return ac;
		}
		
		/// <summary>
		/// Refuses an empty name (error 1000) and, unless Overwrite is set, a name for which
		/// HasValidContent is true (error 304); any failure creating the stream becomes error 304
		/// with the name.
		/// </summary>
		private ByteStream2 CreateOutputFile(string n)
		{
			if(Hl7Utilities.IsNullOrEmpty(n))
			{
				throw new PgpException(1000, "The file name cannot be empty.");
			}
			if(!overwrite && Hl7Utilities.HasValidContent(n))
			{
				throw new PgpException(304, "File exists and overwrite is set to false.");
			}
			ByteStream2 ab = null;
			try
			{
				ab = new FileOutputStream(n);
			}
			catch(System.Exception)
			{
				throw new PgpException(304, "Failed to create output stream for the file '" + n + "'.");
			}
			return ab;
		}
		
		/// <summary>
		/// Before the interchange starts, the writer's validator may take the input's delimiters so
		/// the output matches them; custom delimiters block this, since they were already set in
		/// ConfigureTranslation.
		/// </summary>
		private void StartInterchangeOutput(Segment3 n)
		{
			EnvelopeBase ab = writer.GetValidator();
			if(parser.DelimitersKnown() && writer.IsAutoNewline())
			{
				writer.SetAutoNewline(true);
				if(!customDelimiters)
				{
					EnvelopeBase ac = GetValidator();
					ab.Ay(ac.GetDelimiters());
				}
			}
			writer.StartInterchange("");
			// The header's elements are written only when the writer's validator asks for them
			// through Rz().
			if(ab.Rz())
			{
				WriteElements(n);
			}
		}
		
		private void EndInterchangeOutput(Segment3 n)
		{
			// The flag is cleared after each interchange, so the delimiters of the next
			// interchange are not treated as already known.
			if(parser.DelimitersKnown())
			{
				parser.DelimitersKnown(false);
			}
			EnvelopeBase ab = GetValidator();
			// The trailer check uses the inner dialect when one exists and the validator itself
			// otherwise.
			EnvelopeBase ac = (ab.GetInnerDialect() != null)?ab.GetInnerDialect():ab;
			if((ab.bd() && includeFooters && inputFormat == 0) || ac.HasElements(n))
			{
				WriteSegmentOutput(n, true);
			}
			writer.EndInterchange();
			writer.SetUnaWritten(false);
		}
		
		private void StartGroupOutput(Segment3 n)
		{
			writer.StartFunctionalGroup();
			WriteElements(n);
		}
		
		private void EndGroupOutput(Segment3 n)
		{
			EnvelopeBase ab = GetValidator();
			EnvelopeBase ac = (ab.GetInnerDialect() != null)?ab.GetInnerDialect():ab;
			// Without footers, a trailer is still written when the dialect reports that it has
			// elements.
			if((includeFooters && inputFormat == 0) || ac.HasElements(n))
			{
				WriteSegmentOutput(n, true);
			}
			writer.EndFunctionalGroup();
		}
		
		private void StartTransactionOutput(Segment3 n)
		{
			EnvelopeBase ab = GetValidator();
			EnvelopeBase ad = writer.GetValidator();
			// The transaction code is read from the input side and handed to the writer's
			// validator before the transaction starts.
			string ac = ab.GetElementValue(n);
			ad.SetMessageType(ab.Ry());
			writer.StartTransaction(ac);
			if(ad.bG())
			{
				WriteElements(n);
			}
		}
		
		private void EndTransactionOutput(Segment3 n)
		{
			if(GetValidator().bv() && includeFooters && inputFormat == 0)
			{
				WriteSegmentOutput(n, true);
			}
			writer.EndTransaction();
		}
		
		private void StartLoopOutput(string n)
		{
			writer.StartLoop(n);
		}
		
		private void EndLoopOutput()
		{
			writer.EndLoop();
		}
		
		private void WriteDataSegment(Segment3 n)
		{
			WriteSegmentOutput(n, false);
		}
		
		private void WriteSegmentOutput(Segment3 segment, bool allowOutsideTransaction)
		{
			// A segment without schema that carries a stored exception is rejected by throwing
			// that exception, which ends the run.
			if(segment.GetSchema() == null && segment.GetContext() != null)
			{
				throw segment.GetContext();
			}
			
			string ac = ApplyRenaming(segment.GetValue());
			// A rule with an empty target drops the whole segment, its elements included.
			if(ac != null && GetLength(ac) == 0)
			{
				return;
			}
			
			if(inputFormat == 0)
			{
				// The loop path is built from the original tag; when the name was renamed, both
				// names go to the writer so the original can be kept alongside the new one.
				string ad = GetLoopPath(segment.GetValue());
				if(CompareOrdinal(ac, segment.GetValue()) == 0)
				{
					writer.CreateSegment(ad, null, null, allowOutsideTransaction);
				}
				else
				{
					writer.CreateSegment(ad, ac, segment.GetValue(), allowOutsideTransaction);
				}
			}
			else
			{
				// For non-EDI input, ApplyRenaming returned the name unchanged, so the path uses
				// it directly.
				string ao = GetLoopPath(ac);
				writer.CreateSegment(ao, null, null, allowOutsideTransaction);
			}
			
			WriteElements(segment);
			writer.FinishSegment();
		}
		
		/// <summary>
		/// Fields renamed to an empty target are skipped. An exception here is passed on to the
		/// caller, so the run fails instead of truncating output.
		/// </summary>
		private void WriteElements(Segment3 n)
		{
			// Each field is renamed by its repetition value before writing; a field left with a
			// null name is still written.
			for(int ab = n.GetFieldCount(), ac = 0; ac < ab; ac++)
			{
				CompositeElement ad = n.GetField(ac);
				string ao = ApplyRenaming(ad.GetRepetitionValue());
				if(ao == null || GetLength(ao) != 0)
				{
					writer.WriteField(ad, ao);
				}
			}
		}
		
		/// <summary>
		/// Builds the XSD in this order: the interchange element with its header fields, the
		/// functionalgroup type, the transaction set types, then the type definitions and
		/// restrictions collected while walking, which can only be appended once the walk is
		/// complete.
		/// </summary>
		private void WriteSchema(System.Text.StringBuilder output, ObjectList transactionSets)
		{
			// Header field definitions come from ISA and GS when componentType is 1 and from UNB
			// and UNG for every other type.
			bool ac = componentType == 1;
			declaredTypes.Clear();
			typeDefinitions.Clear();
			restrictions.Clear();
			
			output.Append("<?xml version=\"1.0\"?>\r\n" + 
			"<xs:schema attributeFormDefault=\"unqualified\" \r\n" +
			"  elementFormDefault=\"qualified\"\r\n" +
			"  xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"\r\n" +
			"  targetNamespace=\"" + xmlNamespace + "\"\r\n" +
			"  xmlns=\"" + xmlNamespace + "\">\r\n");
			
			output.Append("  <xs:element name=\"Interchange\">\r\n" +
			"    <xs:complexType>\r\n" +
			"      <xs:sequence>\r\n" +
			"        <xs:element name=\"Meta\">\r\n" +
			"          <xs:complexType>\r\n" +
			"            <xs:sequence>\r\n");
			string ad = "              ";
			
			LoopDefinition ao;
			LoopDefinition ap;
			if(ac)
			{
				X12EnvelopeHandler bc = new X12EnvelopeHandler();
				bc.SetValidationMode(ExpandQualifierValues());
				ao = bc.GetSegmentDefinition("ISA");
				ap = bc.GetSegmentDefinition("GS");
			}
			else
			{
				EdifactSyntaxHandler bd = new EdifactSyntaxHandler();
				bd.SetValidationMode(ExpandQualifierValues());
				ao = bd.GetSegmentDefinition("UNB");
				ap = bd.GetSegmentDefinition("UNG");
			}
			
			for(int ar = 0; ar < ao.GetKind(); ar++)
			{
				FieldDefinitionBase at = ao.GetSegment(ar);
				if(at.GetFieldKind() == 1)
				{
					WriteSimpleElementSchema(output, ad, (SimpleElement)at, null);
				}
				else if(at.GetFieldKind() == 2)
				{
					WriteCompositeSchema(output, ad, (SchemaGroup)at, null);
				}
			}
			output.Append("            </xs:sequence>\r\n" +
			"          </xs:complexType>\r\n" +
			"        </xs:element>\r\n" +
			"        <xs:choice>\r\n" +
			"          <xs:element name=\"FunctionalGroup\" type=\"functionalgroup\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n" +
			"          <xs:element name=\"TransactionSet\" type=\"transactionset\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n" +
			"        </xs:choice>\r\n");
			
			EnvelopeBase aq = writer.GetValidator();
			if(inputFormat == 0)
			{
				// For EDI input the writer's validator is a wrapper, so trailer tags come from its
				// inner dialect; if there is none, no trailer element is written.
				aq = aq.GetInnerDialect();
			}
			if(aq != null)
			{
				LoopDefinition av = aq.GetSegmentDefinition(aq.GetInterchangeTrailerTag());
				if(av != null && includeFooters)
				{
					ad = "        ";
					// The trailer is optional in the schema, at most once; the limits are set on
					// the definition object itself before it is written.
					av.SetMinOccurs(0);
					av.SetMaxOccurs(1);
					WriteSegmentSchema(output, ad, av);
				}
			}
			
			output.Append("      </xs:sequence> \r\n" +
			"      <xs:attribute name=\"Delimiters\" type=\"xs:string\"/>\r\n" +
			"    </xs:complexType>\r\n" +
			"  </xs:element>\r\n" +
			"  <xs:complexType name=\"functionalgroup\">\r\n" +
			"    <xs:sequence>\r\n" +
			"      <xs:element name=\"Meta\">\r\n" +
			"        <xs:complexType>\r\n" +
			"          <xs:sequence>\r\n");
			
			ad = "            ";
			for(int aw = 0; aw < ap.GetKind(); aw++)
			{
				FieldDefinitionBase ax = ap.GetSegment(aw);
				if(ax.GetFieldKind() == 1)
				{
					WriteSimpleElementSchema(output, ad, (SimpleElement)ax, null);
				}
				else if(ax.GetFieldKind() == 2)
				{
					WriteCompositeSchema(output, ad, (SchemaGroup)ax, null);
				}
			}
			
			output.Append("          </xs:sequence>\r\n" +
			"        </xs:complexType>\r\n" +
			"      </xs:element>\r\n" +
			"      <xs:element name=\"TransactionSet\" type=\"transactionset\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n");
			
			if(aq != null)
			{
				LoopDefinition ba = aq.GetSegmentDefinition(aq.GetGroupTrailerTag());
				if(ba != null && includeFooters)
				{
					ad = "      ";
					ba.SetMinOccurs(0);
					ba.SetMaxOccurs(1);
					WriteSegmentSchema(output, ad, ba);
				}
			}
			
			output.Append("    </xs:sequence>\r\n" +
			"  </xs:complexType>\r\n");
			ad = "  ";
			// Transaction set types are written before typeDefinitions is appended, because
			// walking them adds more element types.
			WriteTransactionSetTypes(output, ad, transactionSets);
			output.Append(typeDefinitions.GetText());
			for(int bb = 0; bb < restrictions.GetCount(); bb++)
			{
				((StringRestriction)restrictions.Get(bb)).WriteSchema(output, ad);
			}
			output.Append("</xs:schema>");
		}
		
		/// <summary>
		/// Declares a transactionset type as a choice when there are several transaction sets and
		/// as a sequence when there is one, then writes one "&lt;name&gt;-Type" complex type for
		/// each.
		/// </summary>
		private void WriteTransactionSetTypes(System.Text.StringBuilder output, string indent, ObjectList transactionSets)
		{
			ObjectList ad = new ObjectList();
			output.Append(indent + "<xs:complexType name=\"transactionset\">\r\n");
			if(transactionSets.GetCount() > 1)
			{
				output.Append(indent + "  <xs:choice>\r\n");
			}
			else
			{
				output.Append(indent + "  <xs:sequence>\r\n");
			}
			for(int ao = 0; ao < transactionSets.GetCount(); ao++)
			{
				string ap = EdiToXmlConverter.SchemaNameFor((TransactionSet2)transactionSets.Get(ao));
				string aq = ap + "-Type";
				output.Append(indent + "    <xs:element name=\"" + ap + "\" type=\"" + aq + "\"/>\r\n");
				ad.Add(aq);
			}
			if(transactionSets.GetCount() > 1)
			{
				output.Append(indent + "  </xs:choice>\r\n");
			}
			else
			{
				output.Append(indent + "  </xs:sequence>\r\n");
			}
			output.Append(indent + "</xs:complexType>\r\n");
			for(int ar = 0; ar < transactionSets.GetCount(); ar++)
			{
				WriteTransactionSetType(output, indent, (TransactionSet2)transactionSets.Get(ar), (string)ad.Get(ar));
			}
		}
		
		/// <summary>
		/// Child 0 of the transaction set is its header segment and becomes the Meta element;
		/// children 1 onward form the body.
		/// </summary>
		private void WriteTransactionSetType(System.Text.StringBuilder output, string indent, TransactionSet2 transactionSet, string typeName)
		{
			output.Append(indent + "<xs:complexType name=\"" + typeName + "\">\r\n");
			output.Append(indent + "  <xs:sequence>\r\n");
			output.Append(indent + "    <xs:element name=\"Meta\" minOccurs=\"1\" maxOccurs=\"1\">\r\n");
			output.Append(indent + "      <xs:complexType>\r\n");
			output.Append(indent + "        <xs:sequence>\r\n");
			string ao = indent + "          ";
			LoopDefinition ap = (LoopDefinition)transactionSet.GetChild(0);
			for(int at = 0; at < ap.GetKind(); at++)
			{
				FieldDefinitionBase av = ap.GetSegment(at);
				if(av.GetFieldKind() == 1)
				{
					WriteSimpleElementSchema(output, ao, (SimpleElement)av, null);
				}
				else if(av.GetFieldKind() == 2)
				{
					WriteCompositeSchema(output, ao, (SchemaGroup)av, null);
				}
			}
			output.Append(indent + "        </xs:sequence>\r\n");
			output.Append(indent + "      </xs:complexType>\r\n");
			output.Append(indent + "    </xs:element>\r\n");
			ao = indent + "    ";
			EnvelopeBase aq = writer.GetValidator();
			if(inputFormat == 0)
			{
				aq = aq.GetInnerDialect();
			}
			int ar = transactionSet.ChildCount();
			// When footers are off and the last child has the dialect's trailer tag, that child is
			// left out of the body.
			if(!includeFooters && aq != null && aq.GetTransactionTrailerTag().Equals(transactionSet.GetChild(ar - 1).GetTag()))
			{
				--ar;
			}
			for(int aw = 1; aw < ar; aw++)
			{
				SchemaNode ax = transactionSet.GetChild(aw);
				if(ax.GetKind() == 2)
				{
					this.WriteLoopSchema(output, ao, (LoopNode)ax);
				}
				else if(ax.GetKind() == 1)
				{
					WriteSegmentSchema(output, ao, (LoopDefinition)ax);
				}
			}
			output.Append(indent + "  </xs:sequence>\r\n");
			output.Append(indent + "  <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"TransactionSet\"/>\r\n");
			output.Append(indent + "</xs:complexType>\r\n");
		}
		
		/// <summary>
		/// Writes a loop as a nested element using its label and occurrence limits, recursing for
		/// child loops; skipped loops produce nothing.
		/// </summary>
		private void WriteLoopSchema(System.Text.StringBuilder output, string indent, LoopNode loop)
		{
			if(loop.IsSkipped())
			{
				return;
			}
			output.Append(indent + "<xs:element name=\"" + loop.GetLabel() + "\" minOccurs=\"" + loop.GetMinOccurs() + "\" maxOccurs=\"" + MaxOccursText(loop) + "\">\r\n");
			output.Append(indent + "  <xs:complexType>\r\n");
			output.Append(indent + "    <xs:sequence>\r\n");
			string ad = indent + "      ";
			for(int ap = 0; ap < loop.ChildCount(); ap++)
			{
				SchemaNode aq = loop.GetChild(ap);
				if(aq.GetKind() == 2)
				{
					this.WriteLoopSchema(output, ad, (LoopNode)aq);
				}
				else if(aq.GetKind() == 1)
				{
					WriteSegmentSchema(output, ad, (LoopDefinition)aq);
				}
			}
			output.Append(indent + "    </xs:sequence>\r\n");
			output.Append(indent + "    <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"Loop\"/>\r\n");
			output.Append(indent + "  </xs:complexType>\r\n");
			output.Append(indent + "</xs:element>\r\n");
		}
		
		/// <summary>
		/// A max of -1 means no limit and prints as unbounded; other values print as numbers.
		/// </summary>
		private string MaxOccursText(SchemaNode n)
		{
			if(n.GetMaxOccurs() == -1)
			{
				return "unbounded";
			}
			return n.GetMaxOccurs() + "";
		}
		
		private string FieldMaxOccursText(FieldDefinitionBase n)
		{
			if(n.GetMaxOccurs() == -1)
			{
				return "unbounded";
			}
			return n.GetMaxOccurs() + "";
		}
		
		/// <summary>
		/// Marks an element nillable only when it is optional and Reset() is above zero.
		/// </summary>
		private string NillableAttribute(SimpleElement n)
		{
			if(n.IsOptional() && n.Reset() > 0)
			{
				return "nillable=\"true\"";
			}
			return "";
		}
		
		/// <summary>
		/// Writes a segment element; a skipped segment, or one renamed to an empty name, produces
		/// nothing. Each field's XML goes into its own buffer first so duplicates can be dropped by
		/// name.
		/// </summary>
		private void WriteSegmentSchema(System.Text.StringBuilder output, string indent, LoopDefinition segment)
		{
			if(segment.IsSkipped())
			{
				return;
			}
			string ad = ApplyRenaming(segment.GetTag());
			if(ad != null && GetLength(ad) == 0)
			{
				return;
			}
			
			output.Append(indent + "<xs:element name=\"" + ad + "\" minOccurs=\"" + segment.GetMinOccurs() + "\" maxOccurs=\"" + MaxOccursText(segment) + "\">\r\n");
			output.Append(indent + "  <xs:complexType>\r\n");
			output.Append(indent + "    <xs:sequence>\r\n");
			string ao = indent + "      ";
			System.Text.StringBuilder ap = new System.Text.StringBuilder();
			ArrayList aq = new ArrayList();
			string[] ar = new string[1];
			for(int av = 0; av < segment.GetKind(); av++)
			{
				FieldDefinitionBase aw = segment.GetSegment(av);
				System.Text.StringBuilder ax = new System.Text.StringBuilder();
				if(aw.GetFieldKind() == 1)
				{
					WriteSimpleElementSchema(ax, ao, (SimpleElement)aw, ar);
				}
				else if(aw.GetFieldKind() == 2)
				{
					WriteCompositeSchema(ax, ao, (SchemaGroup)aw, ar);
				}
				// A field with no name is still counted, by its index, so it does not by itself
				// trigger the choice below.
				if(ar[0] == null || ar[0].Length <= 0)
				{
					aq.Add(av);
				}
				else if(aq.IndexOf(ar[0]) < 0)
				{
					ap.Append(ax);
					aq.Add(ar[0]);
				}
			}
			// Fewer entries than fields means a name repeated and its later copies were dropped.
			// For example, fields named A, B, A give two entries for three fields, so A and B are
			// wrapped in an unbounded choice.
			if(aq.Count < segment.GetKind())
			{
				output.Append(indent + "      <xs:choice maxOccurs=\"unbounded\">\r\n");
			}
			output.Append(ap);
			if(aq.Count < segment.GetKind())
			{
				output.Append(indent + "      </xs:choice>\r\n");
			}
			output.Append(indent + "    </xs:sequence>\r\n");
			output.Append(indent + "    <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"Segment\" use=\"required\"/>\r\n");
			// When renaming changed the name, the original tag is kept as a fixed SegmentName
			// attribute.
			if(CompareOrdinal(ad, segment.GetTag()) != 0)
			{
				output.Append(indent + "    <xs:attribute name=\"SegmentName\" type=\"xs:string\" fixed=\"" + segment.GetTag() + "\" use=\"required\"/>\r\n");
			}
			output.Append(indent + "    <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n");
			output.Append(indent + "  </xs:complexType>\r\n");
			output.Append(indent + "</xs:element>\r\n");
		}
		
		/// <summary>
		/// Names the element by its label when UseSchemaId is on and the label is not empty, and
		/// otherwise by its value; the name is renamed and sanitized and reported to the caller,
		/// even when empty.
		/// </summary>
		private void WriteSimpleElementSchema(System.Text.StringBuilder output, string indent, SimpleElement element, string[] writtenName)
		{
			string ao = Hl7Utilities.SanitizeIdentifier(ApplyRenaming(useSchemaId && GetLength(element.GetLabel()) > 0? element.GetLabel() : ((FieldDefinitionBase)element).GetValue()));
			if(writtenName != null && writtenName.Length != 0)
			{
				writtenName[0] = ao;
			}
			if(ao.Length <= 0)
			{
				return;
			}
			output.Append(indent + "<xs:element name=\"" + ao + "\" type=\"" + ao + "\" " + "minOccurs=\"" + ((FieldDefinitionBase)element).GetMinOccurs() + "\" " + "maxOccurs=\"" + FieldMaxOccursText(element) + "\" " + NillableAttribute(element) + "/>\r\n");
			// The type is defined only the first time a name is seen, so later elements with the
			// same name reuse the first definition.
			if(declaredTypes.IndexOf(ao) < 0)
			{
				string aq;
				// With ExpandQualifierValues on and a true GetValue(), the type holds Code and
				// Value children instead of plain text.
				if(ExpandQualifierValues() && element.GetValue())
				{
					aq = "  <xs:complexType name=\"" + ao + "\" mixed=\"true\">\r\n" + "    <xs:sequence>\r\n" + "      <xs:element name=\"Code\" type=\"" + GetRestrictionType(element) + "\" minOccurs=\"0\" maxOccurs=\"1\" />\r\n" + "      <xs:element name=\"Value\" type=\"xs:string\" minOccurs=\"0\" maxOccurs=\"1\" />\r\n" + "    </xs:sequence>\r\n" + "    <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n" + "  </xs:complexType>\r\n";
				}
				else
				{
					aq = "  <xs:complexType name=\"" + ao + "\">\r\n" + "    <xs:simpleContent>\r\n" + "      <xs:extension base=\"" + GetRestrictionType(element) + "\">\r\n" + "        <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n" + "      </xs:extension>\r\n" + "    </xs:simpleContent>\r\n" + "  </xs:complexType>\r\n";
				}
				declaredTypes.Add(ao);
				typeDefinitions.Add(aq);
			}
		}
		
		/// <summary>
		/// Writes an element reference to output and, on first use of the name, the composite's
		/// type to typeDefinitions, deduplicating children the same way WriteSegmentSchema does.
		/// </summary>
		private void WriteCompositeSchema(System.Text.StringBuilder output, string indent, SchemaGroup composite, string[] writtenName)
		{
			string ao = Hl7Utilities.SanitizeIdentifier(ApplyRenaming(useSchemaId && GetLength(composite.GetLabel()) > 0? composite.GetLabel() : composite.GetValue()));
			if(writtenName != null && writtenName.Length != 0)
			{
				writtenName[0] = ao;
			}
			if(ao.Length <= 0)
			{
				return;
			}
			output.Append(indent + "<xs:element name=\"" + ao + "\" type=\"" + ao + "\" minOccurs=\"" + composite.GetMinOccurs() + "\" maxOccurs=\"" + FieldMaxOccursText(composite) + "\" />\r\n");
			if(declaredTypes.IndexOf(ao) < 0)
			{
				System.Text.StringBuilder aq = new System.Text.StringBuilder();
				ArrayList ar = new ArrayList();
				string[] at = new string[1];
				for(int av = 0; av < composite.GetChildCount(); av++)
				{
					FieldDefinitionBase aw = composite.GetChild(av);
					System.Text.StringBuilder ax = new System.Text.StringBuilder();
					if(aw.IsComposite())
					{
						// Nested composites are written during this loop, so their types enter
						// typeDefinitions before the outer type, which is added after the loop.
						WriteCompositeSchema(ax, "      ", (SchemaGroup)aw, at);
					}
					else
					{
						WriteSimpleElementSchema(ax, "      ", (SimpleElement)aw, at);
					}
					if(at[0] == null || at[0].Length <= 0)
					{
						ar.Add(av);
					}
					else if(ar.IndexOf(at[0]) < 0)
					{
						aq.Append(ax);
						ar.Add(at[0]);
					}
				}
				
				typeDefinitions.Add("  <xs:complexType name=\"");
				typeDefinitions.Add(ao);
				typeDefinitions.Add("\">\r\n");
				typeDefinitions.Add("    <xs:sequence>\r\n");
				if(ar.Count < composite.GetChildCount())
				{
					typeDefinitions.Add("      <xs:choice maxOccurs=\"unbounded\">\r\n");
				}
				typeDefinitions.Add(aq.ToString());
				if(ar.Count < composite.GetChildCount())
				{
					typeDefinitions.Add("      </xs:choice>\r\n");
				}
				typeDefinitions.Add("    </xs:sequence>\r\n");
				typeDefinitions.Add("    <xs:attribute name=\"");
				typeDefinitions.Add("type");
				typeDefinitions.Add("\" type=\"xs:string\" fixed=\"");
				typeDefinitions.Add("Composite");
				typeDefinitions.Add("\"/>\r\n");
				typeDefinitions.Add("    <xs:attribute name=\"");
				typeDefinitions.Add("desc");
				typeDefinitions.Add("\" type=\"xs:string\"/>\r\n");
				typeDefinitions.Add("  </xs:complexType>\r\n");
				declaredTypes.Add(ao);
			}
		}
		
		/// <summary>
		/// Returns xs:string for the default restriction; otherwise the restriction is recorded
		/// once per equivalent pair of Reset() and max length, and its type name is returned.
		/// </summary>
		private string GetRestrictionType(SimpleElement n)
		{
			StringRestriction ab = new StringRestriction(n.Reset(), n.GetMaxLength());
			if(!ab.IsDefaultRestriction())
			{
				for(int ac = 0; ac < restrictions.GetCount(); ac++)
				{
					if(ab.IsEquivalentTo((StringRestriction)restrictions.Get(ac)))
					{
						return ab.GetTypeName();
					}
				}
				restrictions.Add(ab);
				return ab.GetTypeName();
			}
			return "xs:string";
		}
		
		/// <summary>
		/// Builds sample XML for the last loaded transaction set, with the interchange, an optional
		/// functional group and one transaction set, each filled from its header definition.
		/// </summary>
		private string GenerateSampleXml()
		{
			ObjectList ar = base.GetSchemaSet().GetResults();
			if(ar.GetCount() == 0)
			{
				throw new PgpException(1005, "No schema.");
			}
			TransactionSet2 n = (TransactionSet2)ar.Get(ar.GetCount() - 1);
			EnvelopeBase ab = GetValidator();
			ab.StoreValidationMode(expandQualifierValues);
			LoopDefinition ac = ab.GetSegmentDefinition(ab.GetInterchangeHeaderTag());
			LoopDefinition ad = ab.GetSegmentDefinition(ab.GetGroupHeaderTag());
			
			System.Text.StringBuilder ao = new System.Text.StringBuilder();
			string ap = "  ";
			string aq = "\r\n";
			ao.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			ao.Append(aq);
			ao.Append("<Interchange Delimiters=\"Delimiters1\" xmlns=\"" + xmlNamespace + "\" " + "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
			ao.Append(aq);
			// Interchange Meta appears only when meta is on and the validator's Rz() allows it;
			// group Meta only needs meta on.
			if(includeMeta && ab.Rz())
			{
				ao.Append(ap);
				ao.Append("<Meta>");
				ao.Append(aq);
				WriteSampleSegment(ao, ap + ap, ap, aq, ac, true);
				ao.Append(ap);
				ao.Append("</Meta>");
				ao.Append(aq);
			}
			
			if(alwaysOutputFunctionalGroup)
			{
				ao.Append(ap);
				ao.Append("<FunctionalGroup>");
				ao.Append(aq);
				if(includeMeta)
				{
					ao.Append(ap + ap);
					ao.Append("<Meta>");
					ao.Append(aq);
					WriteSampleSegment(ao, ap + ap + ap, ap, aq, ad, true);
					ao.Append(ap + ap);
					ao.Append("</Meta>");
					ao.Append(aq);
				}
			}
			
			ao.Append(ap + ap);
			ao.Append("<TransactionSet>");
			ao.Append(aq);
			WriteSampleTransactionSet(ao, ap + ap + ap, ap, aq, n);
			ao.Append(ap + ap);
			ao.Append("</TransactionSet>");
			ao.Append(aq);
			
			if(alwaysOutputFunctionalGroup)
			{
				ao.Append(ap);
				ao.Append("</FunctionalGroup>");
				ao.Append(aq);
			}
			
			ao.Append("</Interchange>");
			return ao.ToString();
		}
		
		/// <summary>
		/// Reads from the last segment seen, using "field[,repetition[,component[,subcomponent]]]"
		/// indexes. For example "1,0,3" selects field 1, repetition 0, component 3. Any
		/// out-of-range index, no last segment, or more than four parts gives null.
		/// </summary>
		private string GetFieldValue(string n)
		{
			Segment3 ab = lastSegment;
			if(ab == null || ab.GetFieldCount() <= 0)
			{
				return null;
			}
			
			string[] ac = StringHelper.Tokenize(n, ",", true);
			if(ac.Length == 0 || ac.Length > 4)
			{
				return null;
			}
			
			int ad = StringHelper.ParseInt32(ac[0]);
			if(ad < 0 || ad >= ab.GetFieldCount())
			{
				return null;
			}
			
			CompositeElement ao = ab.GetField(ad);
			if(ac.Length == 1)
			{
				return ao.GetCurrentSeparator();
			}
			
			ad = StringHelper.ParseInt32(ac[1]);
			// Repetition 0 is always accepted; only higher indexes are checked against the repeat
			// count.
			if(ad < 0 || ad > 0 && ad >= ao.GetRepeatCount())
			{
				return null;
			}
			
			// This changes which repetition the field reports, and the change stays on the stored
			// segment.
			ao.SetRepetitionIndex(ad);
			if(ac.Length == 2)
			{
				return ao.GetCurrentSeparator();
			}
			
			ad = StringHelper.ParseInt32(ac[2]);
			if(ad < 0 || ad >= ao.GetComponentCount())
			{
				return null;
			}
			
			Component2 ap = ao.GetComponentAt(ad);
			if(ac.Length == 3)
			{
				return ap.GetValue();
			}
			
			ad = StringHelper.ParseInt32(ac[3]);
			if(ad < 0 || ad >= ap.GetChildCount())
			{
				return null;
			}
			
			return ap.GetValueAt(ad);
		}
		
		/// <summary>
		/// Writes the transaction set element with its header as Meta, then each body child.
		/// </summary>
		private void WriteSampleTransactionSet(System.Text.StringBuilder output, string indent, string indentStep, string newLine, TransactionSet2 transactionSet)
		{
			output.Append(indent);
			output.Append("<" + EdiToXmlConverter.SchemaNameFor(transactionSet) + " " + TypeAttribute("TransactionSet") + ">");
			output.Append(newLine);
			LoopDefinition ap = (LoopDefinition)transactionSet.GetChild(0);
			output.Append(indent + indentStep);
			output.Append("<Meta>");
			output.Append(newLine);
			WriteSampleSegment(output, indent + indentStep + indentStep, indentStep, newLine, ap, true);
			output.Append(indent + indentStep);
			output.Append("</Meta>");
			output.Append(newLine);
			for(int aq = 1; aq < transactionSet.ChildCount(); aq++)
			{
				SchemaNode ar = transactionSet.GetChild(aq);
				// A kind 3 node with children is written as its first child; one without children
				// is then neither loop nor segment and is skipped.
				if(ar.GetKind() == 3 && ar.ChildCount() > 0)
				{
					ar = ar.GetChild(0);
				}
				if(ar.GetKind() == 2)
				{
					WriteSampleLoop(output, indent + indentStep, indentStep, newLine, (LoopNode)ar);
				}
				else if(ar.GetKind() == 1)
				{
					WriteSampleSegment(output, indent + indentStep, indentStep, newLine, (LoopDefinition)ar, false);
				}
			}
			output.Append(indent);
			output.Append("</" + EdiToXmlConverter.SchemaNameFor(transactionSet) + ">");
			output.Append(newLine);
		}
		
		private void WriteSampleLoop(System.Text.StringBuilder output, string indent, string indentStep, string newLine, LoopNode loop)
		{
			if(loop.IsSkipped())
			{
				return;
			}
			output.Append(indent);
			output.Append("<" + loop.GetLabel() + " " + TypeAttribute("Loop") + ">");
			output.Append(newLine);
			for(int ap = 0; ap < loop.ChildCount(); ap++)
			{
				SchemaNode aq = loop.GetChild(ap);
				if(aq.GetKind() == 3 && aq.ChildCount() > 0)
				{
					aq = aq.GetChild(0);
				}
				if(aq.GetKind() == 2)
				{
					WriteSampleLoop(output, indent + indentStep, indentStep, newLine, (LoopNode)aq);
				}
				else if(aq.GetKind() == 1)
				{
					WriteSampleSegment(output, indent + indentStep, indentStep, newLine, (LoopDefinition)aq, false);
				}
			}
			output.Append(indent);
			output.Append("</" + loop.GetLabel() + ">");
			output.Append(newLine);
		}
		
		/// <summary>
		/// Meta segments are written without a wrapping element and their fields at the given
		/// indent; others are wrapped in a tag element and their fields indented one step further.
		/// When footers are off, a transaction trailer is left out.
		/// </summary>
		private void WriteSampleSegment(System.Text.StringBuilder output, string indent, string indentStep, string newLine, LoopDefinition segment, bool isMeta)
		{
			if(!includeFooters && GetValidator().IsTransactionTrailer(segment.GetLabel()))
			{
				return;
			}
			string aq = isMeta? indent : indent + indentStep;
			if(!isMeta)
			{
				output.Append(indent);
				output.Append("<" + segment.GetTag() + " " + TypeAttribute("Segment") + ">");
				output.Append(newLine);
			}
			for(int ar = 0; ar < segment.GetKind(); ar++)
			{
				FieldDefinitionBase at = segment.GetSegment(ar);
				if(at.GetFieldKind() == 1)
				{
					WriteSampleElement(output, aq, indentStep, newLine, (SimpleElement)at);
				}
				else if(at.GetFieldKind() == 2)
				{
					WriteSampleComposite(output, aq, indentStep, newLine, (SchemaGroup)at);
				}
			}
			if(!isMeta)
			{
				output.Append(indent);
				output.Append("</" + segment.GetTag() + ">");
				output.Append(newLine);
			}
		}
		
		private void WriteSampleElement(System.Text.StringBuilder output, string indent, string indentStep, string newLine, SimpleElement element)
		{
			string ap = Hl7Utilities.SanitizeIdentifier(ApplyRenaming(useSchemaId && GetLength(element.GetLabel()) > 0? element.GetLabel() : ((FieldDefinitionBase)element).GetValue()));
			if(ap.Length <= 0)
			{
				return;
			}
			string aq = SampleValue(element);
			// xsi:nil="false" goes only on nillable elements that have a value and only when null
			// attributes are enabled.
			bool ar = includeNullAttr && NillableAttribute(element).Length > 0;
			if(aq.Length > 0)
			{
				output.Append(indent);
				// An empty desc attribute is added when GetUseXmlComments() returns 0.
				output.Append("<" + ap + (GetUseXmlComments() == 0? " desc=\"\"" : "") + (ar? " xsi:nil=\"false\"" : "") + ">");
				output.Append(aq);
				output.Append("</" + ap + ">");
			}
			else
			{
				output.Append(indent);
				output.Append("<" + ap + (GetUseXmlComments() == 0? " desc=\"\"" : "") + "/>");
			}
			output.Append(newLine);
		}
		
		private void WriteSampleComposite(System.Text.StringBuilder output, string indent, string indentStep, string newLine, SchemaGroup composite)
		{
			string ap = Hl7Utilities.SanitizeIdentifier(ApplyRenaming(useSchemaId && GetLength(composite.GetLabel()) > 0? composite.GetLabel() : composite.GetValue()));
			if(ap.Length <= 0)
			{
				return;
			}
			output.Append(indent);
			output.Append("<" + ap + " " + TypeAttribute("Composite") + (GetUseXmlComments() == 0? " desc=\"\"" : "") + ">");
			output.Append(newLine);
			for(int aq = 0; aq < composite.GetChildCount(); aq++)
			{
				FieldDefinitionBase ar = composite.GetChild(aq);
				if(ar.IsComposite())
				{
					WriteSampleComposite(output, indent + indentStep, indentStep, newLine, (SchemaGroup)ar);
				}
				else
				{
					WriteSampleElement(output, indent + indentStep, indentStep, newLine, (SimpleElement)ar);
				}
			}
			output.Append(indent);
			output.Append("</" + ap + ">");
			output.Append(newLine);
		}
		
		private string TypeAttribute(string n)
		{
			return "type=\"" + n + "\"";
		}
		
		/// <summary>
		/// Builds a placeholder from lowercase x for the Reset() count and uppercase X up to the
		/// max length. Reset() 2 with max 5 gives "xxXXX"; a gap of 128 or more is shortened, so
		/// Reset() 1 with max 200 gives "x", 16 X, then "....(199)".
		/// </summary>
		private string SampleValue(SimpleElement n)
		{
			System.Text.StringBuilder ab = new System.Text.StringBuilder();
			for(int ac = 0; ac < n.Reset(); ac++)
			{
				ab.Append("x");
			}
			if(n.GetMaxLength() - n.Reset() < 128)
			{
				for(int ad = n.Reset(); ad < n.GetMaxLength(); ad++)
				{
					ab.Append("X");
				}
			}
			else
			{
				ab.Append("XXXXXXXXXXXXXXXX....(").Append(n.GetMaxLength() - n.Reset()).Append(")");
			}
			// With ExpandQualifierValues on, the placeholder is wrapped as a Code element followed
			// by an empty Value element.
			if(expandQualifierValues && n.GetValue() == true)
			{
				return "<Code>" + ab.ToString() + "</Code>" + "<Value/>";
			}
			return ab.ToString();
		}
		
		/// <summary>
		/// Interchange header callback. It marks the interchange open, copies the syntax version
		/// between sides when one of them is an EdifactSyntaxHandler (kind 1), raises the start
		/// event and starts the output interchange.
		/// </summary>
		public virtual void WriteSecurityToken(Segment3 n)
		{
			lastSegment = n;
			openState |= 1;
			EnvelopeBase ab = writer.GetValidator();
			EnvelopeBase ac = GetValidator();
			string ad;
			// When the input side is kind 1 its version goes to the writer; otherwise, when the
			// writer is kind 1, it takes the version from an input of kind 2 or 6.
			if(ac.Ru() == 1)
			{
				EdifactSyntaxHandler ao = (EdifactSyntaxHandler)ac;
				if(ab.Ru() == 2)
				{
					((EdiToXmlConverter)ab).SetFormatOption(ao.GetVersion());
				}
				else if(ab.Ru() == 6)
				{
					((EdiDocumentHandler)ab).SetVersion(ao.GetVersion());
				}
			}
			else if(ab.Ru() == 1)
			{
				EdifactSyntaxHandler ap = (EdifactSyntaxHandler)ab;
				if(ac.Ru() == 2)
				{
					EdiToXmlConverter aq = (EdiToXmlConverter)ac;
					ap.SetVersion(aq.GetFormatOption());
				}
				else if(ac.Ru() == 6)
				{
					EdiDocumentHandler ar = (EdiDocumentHandler)ac;
					ap.SetVersion(ar.GetVersion());
				}
			}
			// The value Ak returns is passed as the control number.
			ad = ac.Ak(n);
			RaiseSegmentStart(n.GetCachedValue(), ad, parser.RawText());
			StartInterchangeOutput(n);
		}
		
		/// <summary>
		/// Interchange trailer callback. It first closes a group opened only because
		/// AlwaysOutputFunctionalGroup is on, then clears the interchange bit and writes the
		/// trailer.
		/// </summary>
		public virtual void WriteSecurityKey(Segment3 n)
		{
			EnvelopeBase ab = GetValidator();
			if(alwaysOutputFunctionalGroup && (openState & 2) != 0)
			{
				openState &= ~(1 << 1);
				RaiseGroupEnd(ab.GetGroupTrailerTag(), "", 0, "");
				writer.WriteFunctionalGroupMarker(false);
			}
			lastSegment = n;
			openState &= ~(1 << 0);
			string ac = "";
			try
			{
				// A missing control number is reported as error 10 at the position just after the
				// last field; processing continues with an empty number.
				ac = ab.Az(n);
			}
			catch(PgpException)
			{
				Report(10, "IX End Control Number is missing.", n.GetPosition(), n.GetCachedValue(), "000", "8", "1", n.GetFieldCount() + 1, n.GetStartPosition(n.GetFieldCount() + 1), n.GetStartOffset(n.GetFieldCount() + 1));
			}
			RaiseElementNotice(n.GetCachedValue(), ac, parser.RawText());
			EndInterchangeOutput(n);
		}
		
		/// <summary>
		/// Group header callback: sets the group bit, raises RaiseSegmentEnd with the control
		/// number from At, and starts the output group.
		/// </summary>
		public virtual void WriteSecurityCert(Segment3 n)
		{
			lastSegment = n;
			openState |= 2;
			string ab = GetValidator().At(n);
			RaiseSegmentEnd(n.GetCachedValue(), ab, parser.RawText());
			StartGroupOutput(n);
		}
		
		/// <summary>
		/// Group trailer callback: clears the group bit and raises the end event with the count
		/// read from the trailer's first field.
		/// </summary>
		public virtual void WriteSecurityHash(Segment3 n)
		{
			lastSegment = n;
			openState &= ~(1 << 1);
			EnvelopeBase ab = GetValidator();
			string ac = "";
			try
			{
				ac = ab.Az(n);
			}
			catch(PgpException)
			{
				Report(10, "GS End Control Number is missing.", n.GetPosition(), n.GetCachedValue(), "000", "8", "1", n.GetFieldCount() + 1, n.GetStartPosition(n.GetFieldCount() + 1), n.GetStartOffset(n.GetFieldCount() + 1));
			}
			RaiseGroupEnd(n.GetCachedValue(), ac, GetIncludedCount(n), parser.RawText());
			EndGroupOutput(n);
		}
		
		/// <summary>
		/// Transaction header callback. With AlwaysOutputFunctionalGroup on and no group open, it
		/// first opens a group in the output and events, then sets the transaction bit.
		/// </summary>
		public virtual void WriteSecuritySignature(Segment3 n)
		{
			EnvelopeBase ab = GetValidator();
			if(alwaysOutputFunctionalGroup && (openState & 2) == 0)
			{
				openState |= 1 << 1;
				RaiseSegmentEnd(ab.GetGroupHeaderTag(), "", "");
				writer.WriteFunctionalGroupMarker(true);
			}
			lastSegment = n;
			openState |= 4;
			if("UNH".Equals(n.GetCachedValue()))
			{
				// Cleared first so an agency from an earlier message never carries over; it is
				// taken from the fourth component of field 1 when present.
				writer.SetUnhAgency("");
				if(n.GetFieldCount() >= 2)
				{
					CompositeElement ao = n.GetField(1);
					if(ao.GetComponentCount() >= 4)
					{
						Component2 ap = ao.GetComponentAt(3);
						writer.SetUnhAgency(ap.GetValue());
					}
				}
			}
			string ac = ab.Ap(n);
			string ad = ab.GetElementValue(n);
			RaiseSegmentHeader(n.GetCachedValue(), ac, ad, parser.RawText());
			StartTransactionOutput(n);
		}
		
		/// <summary>
		/// Transaction trailer callback: clears the transaction bit and reports a missing control
		/// number the same way as the other trailers.
		/// </summary>
		public virtual void WriteSecurityPolicy(Segment3 n)
		{
			lastSegment = n;
			openState &= ~(1 << 2);
			EnvelopeBase ab = GetValidator();
			string ac = "";
			try
			{
				ac = ab.Az(n);
			}
			catch(PgpException)
			{
				Report(10, "TX End Control Number is missing.", n.GetPosition(), n.GetCachedValue(), "000", "8", "1", n.GetFieldCount() + 1, n.GetStartPosition(n.GetFieldCount() + 1), n.GetStartOffset(n.GetFieldCount() + 1));
			}
			RaiseGroupStart(n.GetCachedValue(), ac, GetIncludedCount(n), parser.RawText());
			EndTransactionOutput(n);
		}
		
		/// <summary>
		/// Loop entry: the event is raised and the output loop started before the name is pushed,
		/// so the path of the loop header itself does not include its own name.
		/// </summary>
		public virtual void WriteSecurityName(string n)
		{
			RaiseEnterLoop(n);
			StartLoopOutput(n);
			loopPath.Add(n);
		}
		
		public virtual void ResetSecurity()
		{
			RaiseExitLoop();
			EndLoopOutput();
			// Pops the innermost loop name; this relies on the parser pairing each exit with an
			// earlier entry.
			loopPath.RemoveIndex(loopPath.GetCount() - 1);
		}
		
		/// <summary>
		/// Data segment callback: raises the event, then writes the segment through renaming and
		/// the loop path.
		/// </summary>
		public virtual void WriteSecurityAccess(Segment3 n)
		{
			lastSegment = n;
			RaiseTransactionEvent(n.GetCachedValue(), n.GetValue(), n.GetCompositeValue(), parser.RawText());
			WriteDataSegment(n);
		}
		
		public virtual void WriteSecurityLabel(string n)
		{
		}
		
		public virtual void WriteSecurityTicket(Segment3 n)
		{
		}
		
		/// <summary>
		/// Looks up the transaction set schema; if it is missing, the listener is notified so it
		/// can supply one, and the lookup runs again. The parser receives the result even if it is
		/// still null.
		/// </summary>
		public virtual void WriteSecurityPair(EnvelopeBase envelope, string transactionSet)
		{
			TransactionSet2 ac = FindLoop(transactionSet);
			if(ac == null)
			{
				RaiseNotice(transactionSet, base.GetSyncLock());
				ac = FindLoop(transactionSet);
			}
			parser.Schema(ac);
		}
		
		/// <summary>
		/// Destination of all writer output: the output stream when set, otherwise outputText,
		/// decoded with the writer's encoding.
		/// </summary>
		public virtual void WriteSignatureBytes(byte[] n)
		{
			if(outputStream != null)
			{
				try
				{
					outputStream.kG(n);
				}
				catch(System.Exception)
				{
					throw new PgpException(1000, "Failed to write output data to output stream.");
				}
			}
			else
			{
				outputText.Add(StringHelper.Decode(n, writer.GetEncoding()));
			}
		}
		
		public virtual void WriteSignatureCode(int code, string message)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionCode(code, message);
			}
		}
		
		public override void WriteTokenCode(int n, string message) { WriteSignatureCode(n, message); }
		
		public virtual void RaiseNotice(string name, string value)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionPair(name, value);
			}
		}
		
		/// <summary>
		/// Start and offset are not passed to the listener.
		/// </summary>
		public override void OnError(int n, string message, int position, string segment, string context, string level, string detail, int element, int start, int offset)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionRecord(n, message, position, segment, context, level, detail, element);
			}
		}
		
		/// <summary>
		/// Passes "000" in the context slot of the listener record.
		/// </summary>
		public virtual void WriteSignatureRecord(int code, string message, int segmentNumber, string segmentTag, string source, string fieldName, int position)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionRecord(code, message, segmentNumber, segmentTag, "000", source, fieldName, position);
			}
		}
		
		public virtual void RaiseSegmentStart(string tag, string controlNumber, string rawText)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionEntry(tag, controlNumber, rawText);
			}
		}
		
		public virtual void RaiseSegmentEnd(string tag, string controlNumber, string rawText)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionLabel(tag, controlNumber, rawText);
			}
		}
		
		public virtual void RaiseSegmentHeader(string tag, string controlNumber, string transactionCode, string rawText)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionDetail(tag, controlNumber, transactionCode, rawText);
			}
		}
		
		public virtual void RaiseEnterLoop(string n)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionName(n);
			}
		}
		
		public virtual void RaiseExitLoop()
		{
			if(eventSink != null)
			{
				eventSink.CloseSession();
			}
		}
		
		public virtual void RaiseGroupStart(string tag, string controlNumber, int count, string rawText)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionField(tag, controlNumber, count, rawText);
			}
		}
		
		public virtual void RaiseGroupEnd(string tag, string controlNumber, int count, string rawText)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionNote(tag, controlNumber, count, rawText);
			}
		}
		
		public virtual void RaiseElementNotice(string tag, string controlNumber, string rawText)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionTag(tag, controlNumber, rawText);
			}
		}
		
		public virtual void RaiseTransactionEvent(string tag, string name, string loopName, string rawText)
		{
			if(eventSink != null)
			{
				eventSink.WriteSessionTitle(tag, name, loopName, rawText);
			}
		}
		#endregion
	}
}
