/*
 * Wraps a MessageReceiver and exposes its write mode, file path, element index and newline mode as
 * integer and name-based properties, plus many one-call operations. Setters and operations call
 * the receiver inside a try block that rethrows PgpException as CryptoException, while the plain
 * getters call it directly. Most operations forward to a receiver member with a different name,
 * for example Begin calls EndElement and Commit calls Flush, so the comments below give each
 * target. The three WriteSignature callbacks relay to an IStatusWriter2 listener when one is set.
 */
using System;
using System.IO;
namespace Ixvazo
{
	internal class FileDocumentWriter : NullSignatureWriter, ISignatureWriter, IDisposable
	{
		/// <summary>
		/// Write-mode codes for SetMode. The constructor starts at ModeCreate.
		/// </summary>
		public const int ModeCreate = 0;
		
		public const int ModeOverwrite = 1;
		
		public const int ModeAppend = 2;
		
		
		/// <summary>
		/// Codes stored as the receiver's element index. They have the same values and names as the
		/// mode codes of DocumentProcessor.
		/// </summary>
		public const int EncodingAutomatic = 0;
		
		public const int EncodingBinary = 1;
		
		public const int EncodingBizTalk = 2;
		
		public const int EncodingSef = 3;
		
		public const int EncodingBots = 4;
		
		public const int EncodingAltova = 5;
		
		public const int EncodingJson = 6;
		
		
		/// <summary>
		/// Newline codes. The name methods use the literals 0 to 3, so the two must be kept
		/// matching.
		/// </summary>
		public const int LineNone = 0;
		
		public const int LineCr = 1;
		
		public const int LineLf = 2;
		
		public const int LineCrlf = 3;
		
		/// <summary>
		/// Holds all writer state. Dispose clears it, and no other member can be used after that.
		/// </summary>
		private MessageReceiver component;
		/// <summary>
		/// Target of the WriteSignature relays. It may be null.
		/// </summary>
		private IStatusWriter2 actobj;
		
		public FileDocumentWriter() : this(((IStatusWriter2) (null)))
		{
		}
		
		public FileDocumentWriter(IStatusWriter2 MyEvents) : this(MyEvents, null)
		{
		}
		
		public FileDocumentWriter(IStatusWriter2 MyEvents, object MyExtendedClass)
		{
			actobj = MyEvents;
			try
			{
				// The receiver gets this writer as owner, plus the extended object or this writer
				// when none is given. A PgpException in this block is swallowed, which can leave
				// the receiver missing or partly set up.
				component = new MessageReceiver(this, (MyExtendedClass != null?MyExtendedClass:this));
				// Starting state: CREATE mode, an empty file path and element index 0, which reads
				// back as AUTOMATIC.
				component.SetFileWriteMode(0);
				component.SetFilePath("");
				component.SetElementIndex(0);
			}
			catch (PgpException)
			{
			}
		}
		/// <summary>
		/// Clearing the field makes a repeated call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (component != null)
			{
				component.Dispose();
				component = null;
			}
		}
		
		public void SetListener(IStatusWriter2 MyEvents)
		{
			actobj = MyEvents;
		}
		

		public int GetMode()
		{
			return component.GetFileWriteMode();
		}
		
		public string GetModeName()
		{
			try
			{
				// Example: a stored 2 returns APPEND, while 3 reaches the default, whose
				// PgpException is caught below and rethrown as CryptoException.
				int e = GetMode();
				switch (e)
				{
					case Ixvazo.FileDocumentWriter.ModeCreate: 
						return "CREATE";
					case Ixvazo.FileDocumentWriter.ModeOverwrite: 
						return "OVERWRITE";
					case Ixvazo.FileDocumentWriter.ModeAppend: 
						return "APPEND";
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
				component.SetFileWriteMode(value);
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
				// Case-insensitive, so "append" becomes "APPEND" and selects 2. A null or unknown
				// name ends as CryptoException.
				switch (value.ToUpper())
				{
					case "CREATE":  SetMode(Ixvazo.FileDocumentWriter.ModeCreate);  break;
					case "OVERWRITE":  SetMode(Ixvazo.FileDocumentWriter.ModeOverwrite);  break;
					case "APPEND":  SetMode(Ixvazo.FileDocumentWriter.ModeAppend);  break;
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
		/// Returns the receiver's output bytes without exception wrapping.
		/// </summary>
		public byte[] GetBytes()
		{
			return component.GetOutputBytes();
		}
		
		/// <summary>
		/// Text is the receiver's file path.
		/// </summary>
		public string GetText()
		{
			return component.GetFilePath();
		}
		public void SetText(string value)
		{
			try
			{
				component.SetFilePath(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public int GetEncoding()
		{
			// Reads the index through a ComponentBase reference, while SetEncoding writes it on
			// the receiver directly.
			return ((ComponentBase) (component)).GetElementIndex();
		}
		

		public string GetEncodingName()
		{
			try
			{
				int e = GetEncoding();
				switch (e)
				{
					case Ixvazo.FileDocumentWriter.EncodingAutomatic: 
						return "AUTOMATIC";
					case Ixvazo.FileDocumentWriter.EncodingBinary: 
						return "BINARY";
					case Ixvazo.FileDocumentWriter.EncodingBizTalk: 
						return "BIZ_TALK";
					case Ixvazo.FileDocumentWriter.EncodingSef: 
						return "SEF";
					case Ixvazo.FileDocumentWriter.EncodingBots: 
						return "BOTS";
					case Ixvazo.FileDocumentWriter.EncodingAltova: 
						return "ALTOVA";
					case Ixvazo.FileDocumentWriter.EncodingJson: 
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
		
		
		public void SetEncoding(int value)
		{
			try
			{
				component.SetElementIndex(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		
		public void SetEncodingByName(string value)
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
					case "AUTOMATIC":  SetEncoding(Ixvazo.FileDocumentWriter.EncodingAutomatic);  break;
					case "BINARY":  SetEncoding(Ixvazo.FileDocumentWriter.EncodingBinary);  break;
					case "BIZ_TALK":  SetEncoding(Ixvazo.FileDocumentWriter.EncodingBizTalk);  break;
					case "SEF":  SetEncoding(Ixvazo.FileDocumentWriter.EncodingSef);  break;
					case "BOTS":  SetEncoding(Ixvazo.FileDocumentWriter.EncodingBots);  break;
					case "ALTOVA":  SetEncoding(Ixvazo.FileDocumentWriter.EncodingAltova);  break;
					case "JSON":  SetEncoding(Ixvazo.FileDocumentWriter.EncodingJson);  break;
					default: 
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException g)
			{
				throw new CryptoException(g);
			}
		}
		


		/// <summary>
		/// Reads the receiver's newline mode, which the constructor does not set.
		/// </summary>
		public int GetLineEnding()
		{
			return component.GetNewlineMode();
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
				component.SetNewlineMode(value);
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
					case "NONE":  SetLineEnding(0);  break;
					case "CR":  SetLineEnding(1);  break;
					case "LF":  SetLineEnding(2);  break;
					case "CRLF":  SetLineEnding(3);  break;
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
		/// Passes both arguments to WriteReport.
		/// </summary>
		public void WriteValue(string Filter, string ParamName)
		{
			try
			{
				component.WriteReport(Filter, ParamName);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Returns the result of ApplyConfig for Index.
		/// </summary>
		public string ReadValue(string Index)
		{
			try
			{
				return component.ApplyConfig(Index);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// On the receiver, Flush ends a functional group, Close ends the interchange and Reset
		/// ends a transaction.
		/// </summary>
		public void Flush()
		{
			try
			{
				component.EndFunctionalGroup();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		public void Close()
		{
			try
			{
				component.EndInterchange();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		
		public void Reset()
		{
			try
			{
				component.EndTransaction();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Returns the result of the receiver's GetJsonOutput.
		/// </summary>
		public string ReadAll()
		{
			try
			{
				return component.GetJsonOutput();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Begin calls EndElement and End calls FinishSegment.
		/// </summary>
		public void Begin()
		{
			try
			{
				component.EndElement();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void End()
		{
			try
			{
				component.FinishSegment();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Forwards to the receiver's own Flush, unlike this class's Flush.
		/// </summary>
		public void Commit()
		{
			try
			{
				component.Flush();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		

		/// <summary>
		/// Passes value to ApplyInputSetting.
		/// </summary>
		public void Append(string value)
		{
			try
			{
				component.ApplyInputSetting(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Casts to ByteStream2 inside the try, but only PgpException is rethrown as
		/// CryptoException, so a failed cast keeps its own type. AppendStream does the same for the
		/// output stream.
		/// </summary>
		public void WriteStream(Stream value)
		{
			try
			{
				component.AttachStream((ByteStream2) value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Rewind starts a repeated element, and Skip resets the receiver state.
		/// </summary>
		public void Rewind()
		{
			try
			{
				component.StartRepeatedElement();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Skip()
		{
			try
			{
				component.ResetState();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void AppendStream(Stream value)
		{
			try
			{
				component.SetOutputStream((ByteStream2) value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Lock starts a component, Unlock writes an empty element, Pause starts an element and
		/// Resume starts a functional group.
		/// </summary>
		public void Lock()
		{
			try
			{
				component.StartComponent();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Unlock()
		{
			try
			{
				component.WriteEmptyElement();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Pause()
		{
			try
			{
				component.StartElement();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Resume()
		{
			try
			{
				component.StartFunctionalGroup();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Open starts an interchange with value, and Insert starts a transaction with value.
		/// </summary>
		public void Open(string value)
		{
			try
			{
				component.StartInterchange(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// Seek, Replace, Remove and Rename write value as a segment, a component string, an
		/// element and a raw segment respectively.
		/// </summary>
		public void Seek(string value)
		{
			try
			{
				component.WriteSegment(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Insert(string value)
		{
			try
			{
				component.StartTransaction(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Replace(string value)
		{
			try
			{
				component.WriteComponentString(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Remove(string value)
		{
			try
			{
				component.WriteElement(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		public void Rename(string value)
		{
			try
			{
				component.WriteRawSegment(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		
		/// <summary>
		/// The three relays are virtual and forward unchanged to OnStatus, OnBytes and
		/// OnFullRecord, or do nothing when no listener is set.
		/// </summary>
		public virtual void WriteSignatureCode(int value, string newName)
		{
			if (actobj != null)
				actobj.OnStatus(value, newName);
		}
		
		public virtual void WriteSignatureBytes(byte[] value)
		{
			if (actobj != null)
				actobj.OnBytes(value);
		}
		
		public virtual void WriteSignatureRecord(int ID, string Text, int cmd, String Line, string Sym, string Cat, int Level)
		{
			if (actobj != null)
				actobj.OnFullRecord(ID, Text, cmd, Line, Sym, Cat, Level);
		}
	}
}
