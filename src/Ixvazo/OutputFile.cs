/*
 * Wraps a SegmentLevel0 writer behind get/set accessors and writing operations. A PgpException
 * from any setter or operation is turned into a CryptoException, while simple getters read
 * directly. Open mode, format and line ending are integer settings with name forms matched
 * case-insensitively against the constants declared here. Each remaining operation calls a single
 * writer method such as StartInterchange, WriteSegment or EndTransaction, so the writer call in
 * each body, not the public name, shows what happens. The WriteSignature* members implement
 * ISignatureWriter by forwarding to the IFlushSender listener whenever one is set.
 */
using System;

namespace Ixvazo
{
	internal class OutputFile : OutputFileBase, ISignatureWriter, System.IDisposable
	{
		/// <summary>
		/// Open mode codes are kept in writer's file-write mode, and the constructor selects 0
		/// (CREATE).
		/// </summary>
		public const int ModeCreate = 0;

		public const int ModeOverwrite = 1;

		public const int ModeAppend = 2;

		public const int FormatAutomatic = 0;

		public const int FormatBinary = 1;

		public const int FormatBizTalk = 2;

		public const int FormatSef = 3;

		public const int FormatBots = 4;

		public const int FormatAltova = 5;

		public const int FormatJson = 6;

		/// <summary>
		/// Line ending codes are stored through writer.SetNewlineMode.
		/// </summary>
		public const int LineEndingNone = 0;

		public const int LineEndingCr = 1;

		public const int LineEndingLf = 2;

		public const int LineEndingCrlf = 3;

		/// <summary>
		/// Owned writer. The accessors and operations delegate to it, and Dispose sets it to null.
		/// </summary>
		private SegmentLevel0 writer;

		/// <summary>
		/// Listener for the WriteSignature* forwards; when it is null, those calls are dropped.
		/// </summary>
		private IFlushSender eventSink;

		public OutputFile()
			: this((IFlushSender)null)
		{
		}

		public OutputFile(IFlushSender listener)
			: this(listener, null)
		{
		}

		/// <summary>
		/// When vsi is null, the writer receives this object in both constructor arguments.
		/// </summary>
		public OutputFile(IFlushSender listener, object vsi)
		{
			eventSink = listener;
			// Starts in CREATE mode with an empty file path and format AUTOMATIC. A PgpException
			// is caught and not rethrown, and if SegmentLevel0's constructor throws, writer stays
			// null.
			try
			{
				writer = new SegmentLevel0(this, ((vsi == null) ? ((object)this) : vsi));
				writer.SetFileWriteMode(0);
				writer.SetFilePath("");
				writer.SetElementIndex(0);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Calling Dispose again finds writer null and does nothing.
		/// </summary>
		public void Dispose()
		{
			if (writer != null)
			{
				writer.Dispose();
				writer = null;
			}
		}

		public void SetEventSink(IFlushSender listener)
		{
			eventSink = listener;
		}

		public int GetOpenMode()
		{
			return writer.GetFileWriteMode();
		}

		/// <summary>
		/// Decodes 0 to CREATE, 1 to OVERWRITE and 2 to APPEND; anything else raises
		/// CryptoException.
		/// </summary>
		public string GetOpenModeName()
		{
			try
			{
				int value = this.GetOpenMode();
				switch (value)
				{
				case 0:
					return "CREATE";
				case 1:
					return "OVERWRITE";
				case 2:
					return "APPEND";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetOpenMode(int newVal)
		{
			try
			{
				writer.SetFileWriteMode(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// For example, "append" upper-cases to APPEND and stores 2; null or an unknown name raises
		/// CryptoException.
		/// </summary>
		public void SetOpenModeName(string newVal)
		{
			try
			{
				if (newVal == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (newVal.ToUpper())
				{
				case "CREATE":
					SetOpenMode(0);
					break;
				case "OVERWRITE":
					SetOpenMode(1);
					break;
				case "APPEND":
					SetOpenMode(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + newVal + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Returns the byte array from writer.GetOutputBytes().
		/// </summary>
		public byte[] GetContent()
		{
			return writer.GetOutputBytes();
		}

		public string GetPath()
		{
			return writer.GetFilePath();
		}

		public void SetPath(string newVal)
		{
			try
			{
				writer.SetFilePath(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls GetElementIndex through a ComponentBase cast, so if SegmentLevel0 hides that
		/// member with its own, the ComponentBase version is the one used.
		/// </summary>
		public int GetFormat()
		{
			return ((ComponentBase)writer).GetElementIndex();
		}

		public string GetFormatName()
		{
			try
			{
				int value = GetFormat();
				switch (value)
				{
				case 0:
					return "AUTOMATIC";
				case 1:
					return "BINARY";
				case 2:
					return "BIZ_TALK";
				case 3:
					return "SEF";
				case 4:
					return "BOTS";
				case 5:
					return "ALTOVA";
				case 6:
					return "JSON";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetFormat(int newVal)
		{
			try
			{
				writer.SetElementIndex(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// For example, "sef" stores 3; codes run from 0 (AUTOMATIC) to 6 (JSON).
		/// </summary>
		public void SetFormatName(string newVal)
		{
			try
			{
				if (newVal == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (newVal.ToUpper())
				{
				case "AUTOMATIC":
					SetFormat(0);
					break;
				case "BINARY":
					SetFormat(1);
					break;
				case "BIZ_TALK":
					SetFormat(2);
					break;
				case "SEF":
					SetFormat(3);
					break;
				case "BOTS":
					SetFormat(4);
					break;
				case "ALTOVA":
					SetFormat(5);
					break;
				case "JSON":
					SetFormat(6);
					break;
				default:
					throw new PgpException("The Enum string value '" + newVal + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public int GetLineEnding()
		{
			return writer.GetNewlineMode();
		}

		public string GetLineEndingName()
		{
			try
			{
				int value = GetLineEnding();
				switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetLineEnding(int newVal)
		{
			try
			{
				writer.SetNewlineMode(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// For example, "lf" stores 2 through SetLineEnding.
		/// </summary>
		public void SetLineEndingName(string newVal)
		{
			try
			{
				if (newVal == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (newVal.ToUpper())
				{
				case "NONE":
					SetLineEnding(0);
					break;
				case "CR":
					SetLineEnding(1);
					break;
				case "LF":
					SetLineEnding(2);
					break;
				case "CRLF":
					SetLineEnding(3);
					break;
				default:
					throw new PgpException("The Enum string value '" + newVal + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Named properties are passed to writer.WriteReport, and GetProperty reads them through
		/// writer.Config.
		/// </summary>
		public void SetProperty(string name, string val)
		{
			try
			{
				writer.WriteReport(name, val);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetProperty(string name)
		{
			try
			{
				return writer.Config(name);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.EndFunctionalGroup, while Compact calls StartFunctionalGroup.
		/// </summary>
		public void BeginWrite()
		{
			try
			{
				writer.EndFunctionalGroup();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.EndInterchange, while SetDirectory calls StartInterchange.
		/// </summary>
		public void EndWrite()
		{
			try
			{
				writer.EndInterchange();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.EndTransaction, while SetGroupName calls StartTransaction.
		/// </summary>
		public void Flush()
		{
			try
			{
				writer.EndTransaction();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Returns writer.GetJsonOutput().
		/// </summary>
		public string ReadText()
		{
			try
			{
				return writer.GetJsonOutput();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.EndElement, while Sync calls StartElement.
		/// </summary>
		public void Rewind()
		{
			try
			{
				writer.EndElement();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.FinishSegment.
		/// </summary>
		public void Skip()
		{
			try
			{
				writer.FinishSegment();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.Flush.
		/// </summary>
		public void SeekToEnd()
		{
			try
			{
				writer.Flush();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetName(string sPath)
		{
			try
			{
				writer.ApplySchema(sPath);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Passes a schema stream to writer.ApplySchemaStream. A stream that is not a ByteStream2
		/// throws InvalidCastException, which is not converted.
		/// </summary>
		public void CopyFrom(System.IO.Stream ous)
		{
			try
			{
				writer.ApplySchemaStream((ByteStream2)ous);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.StartRepeatedElement.
		/// </summary>
		public void ResetStream()
		{
			try
			{
				writer.StartRepeatedElement();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.ResetState.
		/// </summary>
		public void Truncate()
		{
			try
			{
				writer.ResetState();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Sets writer's output stream, subject to the same ByteStream2 cast as CopyFrom.
		/// </summary>
		public void AppendFrom(System.IO.Stream ous)
		{
			try
			{
				writer.SetOutputStream((ByteStream2)ous);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.StartComponent.
		/// </summary>
		public void LockFile()
		{
			try
			{
				writer.StartComponent();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls writer.WriteEmptyElement.
		/// </summary>
		public void UnlockFile()
		{
			try
			{
				writer.WriteEmptyElement();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void Sync()
		{
			try
			{
				writer.StartElement();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void Compact()
		{
			try
			{
				writer.StartFunctionalGroup();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetDirectory(string SID)
		{
			try
			{
				writer.StartInterchange(SID);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Passes the value to writer.WriteSegment, while SetTag uses WriteRawSegment.
		/// </summary>
		public void SetComment(string newVal)
		{
			try
			{
				writer.WriteSegment(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetGroupName(string SID)
		{
			try
			{
				writer.StartTransaction(SID);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Passes the value to writer.WriteComponentString, while SetKey uses WriteElement.
		/// </summary>
		public void SetTitle(string newVal)
		{
			try
			{
				writer.WriteComponentString(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetKey(string inVal)
		{
			try
			{
				writer.WriteElement(inVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetTag(string newVal)
		{
			try
			{
				writer.WriteRawSegment(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Each ISignatureWriter callback forwards unchanged to the listener: this one to OnRecord,
		/// WriteSignatureBytes to OnBytes and WriteSignatureRecord to OnHeader. Without a listener,
		/// each does nothing.
		/// </summary>
		public virtual void WriteSignatureCode(int iID, string sData)
		{
			if (eventSink != null)
			{
				eventSink.OnRecord(iID, sData);
			}
		}

		public virtual void WriteSignatureBytes(byte[] newData)
		{
			if (eventSink != null)
			{
				eventSink.OnBytes(newData);
			}
		}

		public virtual void WriteSignatureRecord(int eMessageType, string sMessage, int bIsValid, string sScriptFile, string sScriptPath, string sDataFile, int iContext)
		{
			if (eventSink != null)
			{
				eventSink.OnHeader(eMessageType, sMessage, bIsValid, sScriptFile, sScriptPath, sDataFile, iContext);
			}
		}
	}
}
