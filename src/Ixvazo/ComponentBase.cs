/*
 * Holds the configuration shared by the EDI components. It picks an EnvelopeBase handler by
 * standard number, keeps flags that it forwards to that handler, and loads schemas into a
 * SchemaLoader2 using the current XSD and schema settings. Named configuration properties are read
 * and written through ApplyConfigProperty. Validation problems arrive through Report, where
 * errorLevel decides whether they reach OnError, are thrown or are dropped. The one-line members
 * forward to the longer ones.
 */
using System;
using System.Text;

namespace Ixvazo
{
	
	internal class ComponentBase : ExpectSession, ILogEntryWriter
	{
		
		private int standard;
		
		private int elementIndex;
		
		/// <summary>
		/// Holds 0 or 1 from boolean settings, or another integer when the UseXMLComments property
		/// is given as 2.
		/// </summary>
		private int useXmlComments;

		/// <summary>
		/// 1 routes reports to OnError, 2 throws them, and any other value drops them; see Report.
		/// </summary>
		private int errorLevel = 1;
		
		private string xsdLoopIdentifier = "Loop";
		
		private string xsdRootElement = "";
		
		private string schemaVersion = "";
		
		private string schemaType = "";
		
		private string schemaDictionaryFile = "";

		/// <summary>
		/// Forwarded to the handler for standards 0, 2 and 6 only, both when SetStandard builds the
		/// handler and when the setter runs later.
		/// </summary>
		private bool isa11RepetitionSeparator = true;
		
		private bool allowSpaceDelimiter = true;
		
		private bool checkQualifiers = true;
		
		private bool commentsToJson = true;
		
		private string jsonPrefix = "";

		private SchemaLoader2 schemaSet = new SchemaLoader2();

		/// <summary>
		/// Starts as a parameterless X12EnvelopeHandler while standard is 0, so the standard-0
		/// casts in the setters match it until SetStandard replaces it.
		/// </summary>
		private EnvelopeBase validator = new X12EnvelopeHandler();
		
		public ComponentBase(object owner):base(owner)
		{
		}
		
		public string GetSyncLock()
		{
			return validator.GetInterchangeControlId();
		}
		
		public int GetStandard()
		{
			return standard;
		}
		
		/// <summary>
		/// Stores the number first, then builds a new handler and reapplies the stored flags, so
		/// flags set before this call still reach it. Each call creates a new handler object, even
		/// for the same number. Numbers outside 0 to 7 change standard but keep the previous
		/// handler, and then none of the setter casts run.
		/// </summary>
		public virtual void SetStandard(int value)
		{
			standard = value;
			switch (standard)
			{
				
				default: 
					return ;
				
				case 0: 
					validator = new X12EnvelopeHandler(isa11RepetitionSeparator);
					((X12EnvelopeHandler) validator).SetKeepSpaceDelimiter(allowSpaceDelimiter);
					validator.SetValidationMode(checkQualifiers);
					return ;
				
				case 7: 
					validator = new X12SchemaHandler();
					return ;
				
				case 1: 
					validator = new EdifactSyntaxHandler();
					validator.SetValidationMode(checkQualifiers);
					return ;
				
				case 2: 
					validator = new EdiToXmlConverter(isa11RepetitionSeparator);
					((EdiToXmlConverter) validator).SetAllowRepeats(allowSpaceDelimiter);
					validator.SetValidationMode(checkQualifiers);
					return ;
				
				case 3: 
					validator = new BatchFormat();
					return ;
				
				case 4: 
					validator = new InterchangeFormat();
					return ;
				
				case 5: 
					validator = new Hl7MessageParser();
					return ;
				
				case 6: 
					validator = new EdiDocumentHandler();
					((EdiDocumentHandler) validator).SetValidating(isa11RepetitionSeparator);
					((EdiDocumentHandler) validator).SetPending(allowSpaceDelimiter);
					((EdiDocumentHandler) validator).SetTagPrefix(jsonPrefix);
					((EdiDocumentHandler) validator).SetIncludeDescriptions(commentsToJson);
					validator.SetValidationMode(checkQualifiers);
					return ;
				
			}
		}
		
		public int GetElementIndex()
		{
			return elementIndex;
		}
		
		public void SetElementIndex(int value)
		{
			elementIndex = value;
		}
		
		public int GetErrorLevel()
		{
			return errorLevel;
		}
		
		public void SetErrorLevel(int value)
		{
			errorLevel = value;
		}
		
		public bool GetRepetitionSeparator()
		{
			return isa11RepetitionSeparator;
		}
		
		/// <summary>
		/// Each cast relies on SetStandard having built the handler type that matches the standard;
		/// a different handler method receives the value for each standard.
		/// </summary>
		public void SetRepetitionSeparator(bool value)
		{
			isa11RepetitionSeparator = value;
			if (standard == 0)
			{
				((X12EnvelopeHandler) validator).SetEnforceVersionRules(value);
			}
			if (standard == 2)
			{
				((EdiToXmlConverter) validator).SetIncludeEmpty(value);
			}
			if (standard == 6)
			{
				((EdiDocumentHandler) validator).SetValidating(value);
			}
		}
		
		public bool GetAllowSpaceDelimiter()
		{
			return allowSpaceDelimiter;
		}
		
		public void SetUseMasterThread(bool value)
		{
			allowSpaceDelimiter = value;
			if (standard == 0)
			{
				((X12EnvelopeHandler) validator).SetKeepSpaceDelimiter(value);
			}
			if (standard == 2)
			{
				((EdiToXmlConverter) validator).SetAllowRepeats(value);
			}
			if (standard == 6)
			{
				((EdiDocumentHandler) validator).SetPending(value);
			}
		}
		
		public string GetActiveThread()
		{
			return jsonPrefix;
		}
		
		/// <summary>
		/// Same pattern as SetUseMasterThread, for the JSON prefix.
		/// </summary>
		public void SetJsonPrefix(string value)
		{
			jsonPrefix = value;
			if (standard == 6)
			{
				((EdiDocumentHandler) validator).SetTagPrefix(value);
			}
		}
		
		public bool GetDelay()
		{
			return checkQualifiers;
		}
		
		/// <summary>
		/// Calls the handler only when its current mode differs from the new value.
		/// </summary>
		public virtual void SetCheckQualifiers(bool value)
		{
			checkQualifiers = value;
			if (validator != null && validator.GetValidationMode() != checkQualifiers)
			{
				validator.SetValidationMode(checkQualifiers);
			}
		}
		
		public int GetUseXmlComments()
		{
			return useXmlComments;
		}
		
		public void SetUseXmlComments(int value)
		{
			useXmlComments = value;
		}
		
		public bool GetAbsoluteTimeout()
		{
			return commentsToJson;
		}
		
		/// <summary>
		/// Same pattern as SetUseMasterThread, for the JSON comments flag.
		/// </summary>
		public void SetCommentsToJson(bool value)
		{
			commentsToJson = value;
			if (standard == 6)
			{
				((EdiDocumentHandler) validator).SetIncludeDescriptions(value);
			}
		}
		
		public SchemaLoader2 GetSchemaSet()
		{
			return schemaSet;
		}
		
		public virtual void SetSchemaSet(SchemaLoader2 value)
		{
			schemaSet = value;
		}
		
		/// <summary>
		/// Returns the handler's delimiters, so the result follows whichever handler SetStandard
		/// last built.
		/// </summary>
		protected internal DelimiterSet OpenRecordFile()
		{
			return validator.GetDelimiters();
		}
		
		protected internal void SetValidatorSeparators(DelimiterSet delimiters)
		{
			validator.ConfigureSegmentDelimiters(delimiters);
		}
		
		protected internal EnvelopeBase GetValidator()
		{
			return validator;
		}
		
		protected internal EnvelopeBase ky() { return GetValidator(); }
		
		public int D() { return GetStandard(); }
		
		protected internal DelimiterSet Z() { return OpenRecordFile(); }
		
		public void ApplyComponentKind(int value) { SetStandard(value); }
		
		public void ApplyChanges(int value) { SetStandard(value); }
		
		public void ApplyInputSetting(string path) { ApplySchema(path); }
		
		public void ApplyOutputSetting(SchemaLoader2 value) { SetSchemaSet(value); }
		
		public void AttachStream(ByteStream2 stream) { ApplySchemaStream(stream); }
		
		public void ul(string path) { ApplySchema(path); }
		
		public void uM(ByteStream2 stream) { ApplySchemaStream(stream); }
		
		public void H(int value) { SetElementIndex(value); }
		
		public int T() { return GetElementIndex(); }
		
		public void a(string schemaPath, string outputPath) { WriteReport(schemaPath, outputPath); }
		
		public string Config(string setting) { return ApplyConfig(setting); }
		
		public string kk() { return GetJsonOutput(); }
		
		/// <summary>
		/// The five XSD and schema settings are pushed into the loader before loading, so
		/// properties set after a load take effect only on the next load; elementIndex is passed
		/// along.
		/// </summary>
		public virtual void ApplySchema(string path)
		{
			schemaSet.SetLoopLabel(xsdLoopIdentifier);
			schemaSet.SetGroupTag(xsdRootElement);
			schemaSet.SetSegmentPrefix(schemaVersion);
			schemaSet.SetVersionCode(schemaType);
			schemaSet.SetSchemaVersion(schemaDictionaryFile);
			schemaSet.LoadSchema(path, elementIndex);
		}
		
		/// <summary>
		/// Converts the schema file with the current loop and root settings and writes the result
		/// to outputPath.
		/// </summary>
		public void WriteReport(string schemaPath, string outputPath)
		{
			SchemaConverter2 converter = new SchemaConverter2();
			converter.SetLoopMarker(xsdLoopIdentifier);
			converter.SetRootElementName(xsdRootElement);
			converter.ConvertFile(schemaPath).IsSkipped().BuildDomFrom(outputPath);
		}
		
		public string GetJsonOutput()
		{
			return BuildSchemaListing();
		}
		
		public virtual void ApplySchemaStream(ByteStream2 stream)
		{
			schemaSet.SetLoopLabel(xsdLoopIdentifier);
			schemaSet.SetGroupTag(xsdRootElement);
			schemaSet.SetSegmentPrefix(schemaVersion);
			schemaSet.SetVersionCode(schemaType);
			schemaSet.SetSchemaVersion(schemaDictionaryFile);
			schemaSet.LoadFromStream(stream, elementIndex);
		}
		
		/// <summary>
		/// For each known name, a property without a value returns the current setting; a property
		/// with a value stores it and returns an empty string. Unknown names go to the base class.
		/// printSchemas given with a value and AddSchemaFilename given without one also fall
		/// through the chain to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("XsdLoopIdentifier"))
			{
				if (property.IsValueless())
				{
					return xsdLoopIdentifier;
				}
				xsdLoopIdentifier = property.GetRawValue();
			}
			else if (property.IsNamed("XsdRootElement"))
			{
				if (property.IsValueless())
				{
					return xsdRootElement;
				}
				xsdRootElement = property.GetRawValue();
			}
			else if (property.IsNamed("ISA11IsRepetitionSeparator"))
			{
				if (property.IsValueless())
				{
					return (this.GetRepetitionSeparator().ToString() + "");
				}
				SetRepetitionSeparator(property.GetBooleanValue());
			}
			else if (property.IsNamed("AllowSpaceCharAsComponentDelimiter"))
			{
				if (property.IsValueless())
				{
					return (GetAllowSpaceDelimiter().ToString() + "");
				}
				SetUseMasterThread(property.GetBooleanValue());
			}
			else if (property.IsNamed("CheckISAQualifiers"))
			{
				if (property.IsValueless())
				{
					return (this.GetDelay().ToString() + "");
				}
				this.SetCheckQualifiers(property.GetBooleanValue());
			}
			else if (property.IsNamed("printSchemas") && property.IsValueless())
			{
				return BuildSchemaListing();
			}
			else if (property.IsNamed("SchemaVersion"))
			{
				if (property.IsValueless())
				{
					return schemaVersion;
				}
				schemaVersion = property.GetRawValue();
			}
			else if (property.IsNamed("SchemaType"))
			{
				if (property.IsValueless())
				{
					return schemaType;
				}
				schemaType = property.GetRawValue();
			}
			else if (property.IsNamed("SchemaDictionaryFile"))
			{
				if (property.IsValueless())
				{
					return schemaDictionaryFile;
				}
				schemaDictionaryFile = property.GetRawValue();
			}
			else if (property.IsNamed("AddSchemaFilename") && !property.IsValueless())
			{
				schemaSet.RecordSegmentKey(property.GetRawValue());
			}
			else if (property.IsNamed("UseXMLComments"))
			{
				if (property.IsValueless())
				{
					// Only the value 1 reads back as True, so a stored 2 reports False.
					if (GetUseXmlComments() != 1)
						return "False";
					else
						return "True";
				}
				// A raw value of exactly 2, after trimming, is stored as that integer; any other
				// value is read as a boolean and stored as 1 or 0.
				if (property.GetRawValue().Trim().Equals(2.ToString() + ""))
				{
					this.SetUseXmlComments(property.GetIntValue());
				}
				else
				{
					this.SetUseXmlComments(property.GetBooleanValue()?1:0);
				}
			}
			else if (property.IsNamed("OutputCommentsToJSON"))
			{
				if (property.IsValueless())
				{
					return (GetAbsoluteTimeout().ToString() + "");
				}
				SetCommentsToJson(property.GetBooleanValue());
			}
			else if (property.IsNamed("StrictSchemaValidation"))
			{
				if (property.IsValueless())
				{
					return (GetErrorLevel().ToString() + "");
				}
				this.ParseErrorLevel(property.GetRawValue());
			}
			else if (property.IsNamed("EDIStandard"))
			{
				if (property.IsValueless())
				{
					return (GetStandard().ToString() + "");
				}
				SetStandard(property.GetIntValue());
			}
			else if (property.IsNamed("CacheJSONSchemas"))
			{
				if (property.IsValueless())
				{
					return (SchemaLoader3.UseSegmentCache.ToString() + "");
				}
				// The cache flag is static, so the change applies to every instance; turning it
				// off also empties the cache.
				SchemaLoader3.UseSegmentCache = property.GetBooleanValue();
				if (!property.GetBooleanValue())
				{
					SchemaLoader3.ClearCache();
				}
			}
			else if (property.IsNamed("ClearSchemaCache"))
			{
				SchemaLoader3.ClearCache();
			}
			else if (property.IsNamed("JSONElementPrefix"))
			{
				if (property.IsValueless())
				{
					return (this.GetActiveThread() + "");
				}
				SetJsonPrefix(property.GetRawValue());
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}

			return "";
		}
		
		/// <summary>
		/// At level 1 the report goes to the OnError hook. At level 2 it becomes PgpException 1099
		/// carrying the message. Any other level discards it.
		/// </summary>
		public void Report(int code, string message, int position, string segment, string context, string level, string detail, int element, int start, int offset)
		{
			if (GetErrorLevel() == 1)
			{
				OnError(code, message, position, segment, context, level, detail, element, start, offset);
			}
			else if (GetErrorLevel() == 2)
			{
				throw new PgpException(1099, message);
			}
		}
		
		/// <summary>
		/// Empty hook that subclasses override to receive the reports routed here.
		/// </summary>
		public virtual void OnError(int code, string message, int position, string segment, string context, string level, string detail, int element, int start, int offset)
		{
		}
		
		/// <summary>
		/// Lists each TransactionSet2 among the loader's results by label, with its child nodes
		/// indented two spaces per level. A dashed line precedes every transaction that is not the
		/// first result, and other result types are skipped.
		/// </summary>
		private string BuildSchemaListing()
		{
			StringBuilder text = new StringBuilder();
			ObjectList results = schemaSet.GetResults();
			for (int i = 0; i < results.GetCount(); i++)
			{
				object item = results.Get(i);
				if (item is TransactionSet2)
				{
					TransactionSet2 transaction = (TransactionSet2) item;
					int indent = 0;
					if (i > 0)
					{
						text.Append("\r\n------------------------------------------\r\n");
					}
					
					text.Append(((SchemaNode) transaction).GetLabel());
					text.Append("\r\n");
					indent += 2;
					for (int j = 0; j < transaction.ChildCount(); j++)
					{
						object child = transaction.GetChild(j);
						if (child is SchemaNode)
						{
							AppendSchemaNode(indent, (SchemaNode) child, text);
						}
					}
				}
			}
			return text.ToString();
		}
		
		/// <summary>
		/// Writes one indented line per node: the label, then [NOT USED] for skipped nodes or
		/// [min,max] otherwise. For example, a node labelled N1 with 0 and 1 at depth one gives "
		/// N1[0,1]". It then recurses into SchemaNode children with two more spaces.
		/// </summary>
		private void AppendSchemaNode(int indent, SchemaNode node, StringBuilder text)
		{
			for (int i = 0; i < indent; i++)
			{
				text.Append(" ");
			}
			
			text.Append(node.GetLabel());
			if (node.IsSkipped())
			{
				text.Append("[NOT USED]");
			}
			else
			{
				text.Append("[");
				text.Append(node.GetMinOccurs());
				text.Append(",");
				text.Append(node.GetMaxOccurs());
				text.Append("]");
			}
			
			text.Append("\r\n");
			indent += 2;
			for (int j = 0; j < node.ChildCount(); j++)
			{
				object child = node.GetChild(j);
				if (child is SchemaNode)
				{
					AppendSchemaNode(indent, (SchemaNode) child, text);
				}
			}
		}
		
		/// <summary>
		/// "Fail" or "2" give 2 and "Warn" or "1" give 1, with the names compared regardless of
		/// case; any other text sets 0.
		/// </summary>
		private void ParseErrorLevel(string value)
		{
			if (StringHelper.EqualsIgnoreCase(value, "Fail") || value.Equals("2"))
			{
				errorLevel = 2;
				return ;
			}
			if (StringHelper.EqualsIgnoreCase(value, "Warn") || value.Equals("1"))
			{
				errorLevel = 1;
				return ;
			}
			errorLevel = 0;
		}
		
		internal TransactionSet2 FindLoop(string name)
		{
			return schemaSet.FindMatchingResult(this.GetValidator(), name);
		}
		
		
		internal char ReadSingleChar(ConfigProperty property)
		{
			return ReadChar(property, false);
		}
		
		/// <summary>
		/// Accepts exactly one character. An empty value yields NUL only when allowEmpty is true,
		/// and anything else throws PgpException 0 naming the property.
		/// </summary>
		internal char ReadChar(ConfigProperty property, bool allowEmpty)
		{
			string value = property.GetRawValue();
			if (value.Length == 1)
				return value[0];
			if (allowEmpty && value.Length == 0)
				return '\x0000';
			throw new PgpException(0, "Invalid value for property: " + property.GetName());
		}
	}
}
