/*
 * Wraps a ResettableClient and exposes its settings as integer and name-based get/set pairs, plus
 * load, save, stream and translate operations. Setters and operations call the client inside a try
 * block that rethrows PgpException as CryptoException, while the plain getters call it directly
 * and let exceptions pass unchanged. The name-based accessors convert between upper-case strings
 * and the integer constants declared in the class. The ISessionWriter callbacks relay each event
 * to the IAddressSender listener when one is set. Every member except those callbacks goes through
 * the client, so none of them may be used after Dispose.
 */
using System;
using System.IO;
namespace Ixvazo
{
	internal class DocumentProcessor : SessionWriterBase, ISessionWriter, IDisposable
	{
		/// <summary>
		/// Codes for SetFormat and GetFormat. SetFormat passes any int to the client, but
		/// GetFormatName rejects any stored value without a name, such as 2 through 5.
		/// </summary>
		public const int FormatXml = 0;
		
		public const int FormatJson = 1;
		
		public const int FormatHl7 = 6;
		
		
		/// <summary>
		/// Codes used to decode GetEncoding, which reports the client's output format. Their values
		/// equal the Format codes.
		/// </summary>
		public const int SchemaXml = 0;
		
		public const int SchemaJson = 1;
		
		public const int SchemaHl7 = 6;
		
		
		/// <summary>
		/// Codes stored as the client's element index through SetMode and GetMode. The constructor
		/// starts at 0.
		/// </summary>
		public const int EncodingAutomatic = 0;
		
		public const int EncodingBinary = 1;
		
		public const int EncodingBizTalk = 2;
		
		public const int EncodingSef = 3;
		
		public const int EncodingBots = 4;
		
		public const int EncodingAltova = 5;
		
		public const int EncodingJsonAlt = 6;
		
		
		/// <summary>
		/// Codes for the line-ending pair, stored as the client's revision index. The name methods
		/// use the literals 0 to 3 rather than these constants, so the two must be kept matching.
		/// </summary>
		public const int LineNone = 0;
		
		public const int LineCr = 1;
		
		public const int LineLf = 2;
		
		public const int LineCrlf = 3;
		
		/// <summary>
		/// Holds every setting and does all the work. Dispose sets it to null.
		/// </summary>
		private ResettableClient anclass;
		/// <summary>
		/// Target of the WriteSession relays. When null, relayed events are dropped.
		/// </summary>
		private IAddressSender actobj;
		
		/// <summary>
		/// Chains to the full constructor with no listener and no extended object.
		/// </summary>
		public DocumentProcessor() : this(((IAddressSender) (null)))
		{
		}
		
		public DocumentProcessor(IAddressSender MyEvents) : this(MyEvents, null)
		{
		}
		
		public DocumentProcessor(IAddressSender MyEvents, object MyExtendedClass)
		{
			actobj = MyEvents;
			// A PgpException from any of these steps is caught and discarded, so the constructor
			// does not throw it, but the client may then be missing or only partly configured.
			try
			{
				// The client receives this instance as owner. It also receives the caller's
				// extended object, or this instance again when none is given.
				anclass = new ResettableClient(this, (MyExtendedClass != null?MyExtendedClass:this));
				// Starting state: Overwrite off, so IsEnabled is false; element index 0, so
				// GetModeName gives AUTOMATIC; schema id off, so IsTrimmed is false.
				anclass.Overwrite(false);
				anclass.SetElementIndex(0);
				anclass.UseSchemaId(false);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Because the field is cleared, a second call finds null and does nothing.
		/// </summary>
		public void Dispose()
		{
			if (anclass != null)
			{
				anclass.Dispose();
				anclass = null;
			}
		}
		
		/// <summary>
		/// Replaces the relay target. Passing null stops all relaying.
		/// </summary>
		public void SetListener(IAddressSender MyEvents)
		{
			actobj = MyEvents;
		}
		

		/// <summary>
		/// Reads the client's InputText. Title and Version map to the input text and input file
		/// name.
		/// </summary>
		public string GetTitle()
		{
			return anclass.InputText();
		}
		public void SetTitle(string value)
		{
			try
			{
				anclass.InputText(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public string GetVersion()
		{
			return anclass.InputFileName();
		}
		public void SetVersion(string value)
		{
			try
			{
				anclass.InputFileName(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public int GetFormat()
		{
			return anclass.InputFormat();
		}
		
		public string GetFormatName()
		{
			try
			{
				// Example: a stored 2 has no case, so the default throws PgpException, and this
				// method's own catch rethrows it as CryptoException.
				int e = GetFormat();
				switch (e)
				{
					case Ixvazo.DocumentProcessor.FormatXml: 
						return "XML";
					case Ixvazo.DocumentProcessor.FormatJson: 
						return "JSON";
					case Ixvazo.DocumentProcessor.FormatHl7: 
						return "HL7";
					default: 
						throw new PgpException("The Enum value '" + e.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void SetFormat(int value)
		{
			try
			{
				anclass.InputFormat(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void SetFormatByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// ToUpper makes the match case-insensitive, so "json" becomes "JSON" and selects
				// 1. A null or unknown name raises PgpException, which ends as CryptoException.
				switch (value.ToUpper())
				{
					case "XML":  this.SetFormat(Ixvazo.DocumentProcessor.FormatXml);  break;
					case "JSON":  this.SetFormat(Ixvazo.DocumentProcessor.FormatJson);  break;
					case "HL7":  this.SetFormat(Ixvazo.DocumentProcessor.FormatHl7);  break;
					default: 
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Author and Description map to the client's OutputText and OutputFileName, the
		/// output-side counterparts of Title and Version.
		/// </summary>
		public string GetAuthor()
		{
			return anclass.OutputText();
		}
		public void SetAuthor(string value)
		{
			try
			{
				anclass.OutputText(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public string GetDescription()
		{
			return anclass.OutputFileName();
		}
		public void SetDescription(string value)
		{
			try
			{
				anclass.OutputFileName(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Reads the client's OutputFormat, which GetEncodingName decodes with the Schema codes.
		/// </summary>
		public int GetEncoding()
		{
			return anclass.OutputFormat();
		}
		
		public string GetEncodingName()
		{
			try
			{
				int e = this.GetEncoding();
				switch (e)
				{
					case Ixvazo.DocumentProcessor.SchemaXml: 
						return "XML";
					case Ixvazo.DocumentProcessor.SchemaJson: 
						return "JSON";
					case Ixvazo.DocumentProcessor.SchemaHl7: 
						return "HL7";
					default: 
						throw new PgpException("The Enum value '" + e.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void SetEncoding(int value)
		{
			try
			{
				anclass.OutputFormat(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void SetEncodingByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "XML":  this.SetEncoding(Ixvazo.DocumentProcessor.SchemaXml);  break;
					case "JSON":  this.SetEncoding(Ixvazo.DocumentProcessor.SchemaJson);  break;
					case "HL7":  this.SetEncoding(Ixvazo.DocumentProcessor.SchemaHl7);  break;
					default: 
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Reflects the client's Overwrite flag, which starts false.
		/// </summary>
		public bool IsEnabled()
		{
			return anclass.Overwrite();
		}
		public void SetEnabled(bool value)
		{
			try
			{
				anclass.Overwrite(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Path maps to the client's renaming rule. SetHeader adds a rule line, Append loads rules
		/// and Save saves them.
		/// </summary>
		public string GetPath()
		{
			return anclass.CurrentRenamingRule();
		}

		public void SetPath(string value)
		{
			try
			{
				anclass.SetRenamingRule(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Reads RenamingCount from the client.
		/// </summary>
		public int GetLevel()
		{
			return anclass.RenamingCount();
		}
		

		/// <summary>
		/// Reads ClampRenamingIndex from the client.
		/// </summary>
		public int GetCount()
		{
			return anclass.ClampRenamingIndex();
		}
		
		/// <summary>
		/// Writes through SelectRenamingIndex. The getters in this group read RenamingCount and
		/// ClampRenamingIndex, so confirm which one reflects a change before reading back.
		/// </summary>
		public void SetLevel(int value)
		{
			try
			{
				anclass.SelectRenamingIndex(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public int GetMode()
		{
			return anclass.GetElementIndex();
		}
		
		/// <summary>
		/// Accepts seven codes, 0 to 6. Code 6 reads back as JSON, the same text that the Format
		/// and Encoding name methods use for code 1.
		/// </summary>
		public string GetModeName()
		{
			try
			{
				int e = this.GetMode();
				switch (e)
				{
					case Ixvazo.DocumentProcessor.EncodingAutomatic: 
						return "AUTOMATIC";
					case Ixvazo.DocumentProcessor.EncodingBinary: 
						return "BINARY";
					case Ixvazo.DocumentProcessor.EncodingBizTalk: 
						return "BIZ_TALK";
					case Ixvazo.DocumentProcessor.EncodingSef: 
						return "SEF";
					case Ixvazo.DocumentProcessor.EncodingBots: 
						return "BOTS";
					case Ixvazo.DocumentProcessor.EncodingAltova: 
						return "ALTOVA";
					case Ixvazo.DocumentProcessor.EncodingJsonAlt: 
						return "JSON";
					default: 
						throw new PgpException("The Enum value '" + e.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void SetMode(int value)
		{
			try
			{
				anclass.SetElementIndex(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void SetModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Case-insensitive. Here "JSON" selects code 6, not 1 as in SetFormatByName.
				switch (value.ToUpper())
				{
					case "AUTOMATIC":  this.SetMode(Ixvazo.DocumentProcessor.EncodingAutomatic);  break;
					case "BINARY":  this.SetMode(Ixvazo.DocumentProcessor.EncodingBinary);  break;
					case "BIZ_TALK":  this.SetMode(Ixvazo.DocumentProcessor.EncodingBizTalk);  break;
					case "SEF":  this.SetMode(Ixvazo.DocumentProcessor.EncodingSef);  break;
					case "BOTS":  this.SetMode(Ixvazo.DocumentProcessor.EncodingBots);  break;
					case "ALTOVA":  this.SetMode(Ixvazo.DocumentProcessor.EncodingAltova);  break;
					case "JSON":  this.SetMode(Ixvazo.DocumentProcessor.EncodingJsonAlt);  break;
					default: 
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException t)
			{
				throw new CryptoException(t);
			}
		}
		

		/// <summary>
		/// Reads the client's RevisionIndex, which the constructor does not set.
		/// </summary>
		public int GetLineEnding()
		{
			return anclass.RevisionIndex();
		}
		

		public string GetLineEndingName()
		{
			// convert numeric values to constant names
			try
			{
				int e = this.GetLineEnding();
				switch (e)
				{
					case 0: 
						return "NONE";
					case 1: 
						return "CR";
					case 2: 
						return "LF";
					case 3: 
						return "CRLF";
					default: 
						throw new PgpException("The Enum value '" + e.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		
		public void SetLineEnding(int value)
		{
			try
			{
				anclass.RevisionIndex(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		
		public void SetLineEndingByName(string value)
		{
			// convert constant names to numeric values
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "NONE":  this.SetLineEnding(0);  break;
					case "CR":  this.SetLineEnding(1);  break;
					case "LF":  this.SetLineEnding(2);  break;
					case "CRLF":  this.SetLineEnding(3);  break;
					default: 
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Reflects the client's UseSchemaId flag, which starts false.
		/// </summary>
		public bool IsTrimmed()
		{
			return anclass.UseSchemaId();
		}
		public void SetTrimmed(bool value)
		{
			try
			{
				anclass.UseSchemaId(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public void SetHeader(string value)
		{
			try
			{
				anclass.AddRenamingRuleLine(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Passes Index to ApplyConfig and returns its text.
		/// </summary>
		public string GetValue(string Index)
		{
			try
			{
				return anclass.ApplyConfig(Index);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Returns the result of the client's GetJsonOutput.
		/// </summary>
		public string ReadAll()
		{
			try
			{
				return anclass.GetJsonOutput();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Hands value to GenerateSchemaFile.
		/// </summary>
		public void Write(string value)
		{
			try
			{
				anclass.GenerateSchemaFile(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		
		/// <summary>
		/// Returns the result of the client's ReservedFeature.
		/// </summary>
		public string ReadLine()
		{
			try
			{
				return anclass.ReservedFeature();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public void Append(string value)
		{
			try
			{
				anclass.LoadRenamingRules(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Passes value to ApplyInputSetting.
		/// </summary>
		public void Load(string value)
		{
			try
			{
				anclass.ApplyInputSetting(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// The cast to ByteStream2 happens inside the try, but only PgpException is rethrown as
		/// CryptoException, so a failed cast keeps its own exception type.
		/// </summary>
		public void LoadFrom(Stream value)
		{
			try
			{
				anclass.AttachStream((ByteStream2) value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Calls ResetDefaults on the client.
		/// </summary>
		public void Flush()
		{
			try
			{
				anclass.ResetDefaults();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public void Save(string value)
		{
			try
			{
				anclass.SaveRenamingRules(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// SaveTo sets the client's input stream and Export sets its output stream, each with the
		/// same ByteStream2 cast as LoadFrom.
		/// </summary>
		public void SaveTo(Stream value)
		{
			try
			{
				anclass.SetInputStream((ByteStream2) value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Export(Stream value)
		{
			try
			{
				anclass.SetOutputStream((ByteStream2) value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		
		/// <summary>
		/// Runs the client's Translate step. Its failures arrive as CryptoException.
		/// </summary>
		public void Validate()
		{
			try
			{
				anclass.Translate();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Each relay below is virtual and forwards its arguments unchanged to one listener
		/// callback, or does nothing when no listener is set.
		/// </summary>
		public virtual void WriteSessionNote(String Caption, String Text, int type, String Title)
		{
			if (actobj != null)
				actobj.OnTag(Caption, Text, type, Title);
		}
		
		public virtual void WriteSessionTag(string Caption, string UserIcon, string UserBitmap)
		{
			if (actobj != null)
				actobj.OnTagValue(Caption, UserIcon, UserBitmap);
		}
		
		public virtual void CloseSession()
		{
			if (actobj != null)
				actobj.OnFinish();
		}
		
		public virtual void WriteSessionField(String Caption, String Text, int type, String Title)
		{
			if (actobj != null)
				actobj.OnTagEnd(Caption, Text, type, Title);
		}
		
		public virtual void WriteSessionCode(int value, string str)
		{
			if (actobj != null)
				actobj.OnIndexValue(value, str);
		}
		
		public virtual void WriteSessionPair(string value, string str)
		{
			if (actobj != null)
				actobj.OnIndexText(value, str);
		}
		
		public virtual void WriteSessionTitle(string Caption, string Text, string Type, string Title)
		{
			if (actobj != null)
				actobj.OnRecord(Caption, Text, Type, Title);
		}
		
		public virtual void WriteSessionLabel(string Caption, string UserBitmap, string UserIcon)
		{
			if (actobj != null)
				actobj.OnRecordValue(Caption, UserBitmap, UserIcon);
		}
		
		public virtual void WriteSessionEntry(string value, string index, string str)
		{
			if (actobj != null)
				actobj.OnRecordEnd(value, index, str);
		}
		
		public virtual void WriteSessionName(String ErrorMsg)
		{
			if (actobj != null)
				actobj.OnNote(ErrorMsg);
		}

		public virtual void WriteSessionDetail(string Message, string Caption, string  Text, string Title)
		{
			if (actobj != null)
				actobj.OnPayload(Message, Caption, Text, Title);
		}
		
		/// <summary>
		/// Passes all eight values in the same order to OnSummary.
		/// </summary>
		public virtual void WriteSessionRecord(int ID, string Text, int cmd, String Line, string Sym, string Cat, string Output, int Level)
		{
			if (actobj != null)
				actobj.OnSummary(ID, Text, cmd, Line, Sym, Cat, Output, Level);
		}
	}
}
