/*
 * Parses a MIME document from a file, a byte array or a seekable stream into a top-level message
 * and a list of parts, and assembles such a document back into a file, bytes or a stream. Every
 * operation runs through ExecuteAction, which refuses to start while another action is running and
 * records the last action, so that WritePart and GetBody can reopen the same source later. Parsing
 * only records each part's headers and byte offsets via BoundaryReader; WritePart decodes a body
 * from those offsets on demand. Writing builds headers with BuildHeaders and streams each part's
 * encoded body between boundary delimiters, reporting progress to an optional listener.
 */
namespace Ixvazo;
using System;
using System.IO;

internal class MimeDocument : ExpectSession
{
	public const int ReadErrorCode = 3;

	public const int WriteErrorCode = 4;

	public const int CloseErrorCode = 5;

	public const int SeekErrorCode = 6;

	public const int InvalidPartIndexError = 280;

	public const int UnknownMimeVersionError = 281;

	public const int MissingBoundaryError = 282;

	public const int PartRangeError = 283;

	public const int BusyStateError = 284;

	public const int InvalidEncodingError = 286;

	public const int UnsupportedOperationError = 287;

	public const int FileOpenError = 289;

	public const int SeekNotSupportedError = 290;

	protected internal const int ActionNone = 0;

	protected internal const int ActionParseFile = 1;

	protected internal const int ActionParseBytes = 2;

	protected internal const int ActionWriteFile = 3;

	protected internal const int ActionWriteBytes = 4;

	protected internal const int ActionClear = 5;

	protected internal const int ActionParseStream = 6;

	protected internal const int ActionWriteStream = 7;

	public const int StateIdle = 0;

	public const int StateParsing = 1;

	public const int StateFormatting = 2;

	public const int StateWritten = 3;

	public const int StateReady = 4;

	public const int StateFaulted = 5;

	private const int LineLengthLimit = 76;

	private const int SourceFile = 1;

	private const int SourceBytes = 2;

	private const int TargetFile = 1;

	private const int TargetBytes = 2;

	private AuthEncodingStream codec;

	private int currentAction;

	private int lastAction;

	private string boundaryPrefix = "boundary";

	/// <summary>
	/// A value of -1 means no limit.
	/// </summary>
	private int maxParts = 100;

	private bool dontQuoteBoundary;

	private bool includeHeaders;

	private bool allowBlankLineBeforeHeaders;

	/// <summary>
	/// Header block handed to ReadHeaders; ParseSource replaces it for each part.
	/// </summary>
	private byte[] headerBytes = SecurityProvider.EmptyBytes;

	/// <summary>
	/// Message data captured when a parse starts: the file name for a file parse, the document
	/// itself for a byte parse; WritePart reopens the source from it.
	/// </summary>
	private byte[] sourceBytes = SecurityProvider.EmptyBytes;

	/// <summary>
	/// Total size across all parts, which WritePartBody uses to split the progress range between
	/// them.
	/// </summary>
	private long totalSize;

	private int progress;

	private bool dontFoldHeaders;

	private bool ignoreInvalidQPEncoding;

	private bool emitLeadingNewline = true;

	private string tempFilePath = "";

	private ObjectList parts = new ObjectList();

	private MimePart2 message;

	private ByteStream2 inputStream;

	private ByteStream2 outputStream;

	private IBlobWriter listener;

	private bool requireVersionHeader;

	private bool autoJapaneseCharset;

	private bool allowMissingBoundary;

	private bool sanitizeFilename;

	private string alternateCharsetNames = "";

	/// <summary>
	/// The listener is kept only if it implements IBlobWriter; otherwise no notifications are sent.
	/// </summary>
	public MimeDocument(object listener, object owner) : base(owner)
	{
		if (listener is IBlobWriter) { this.listener = (IBlobWriter) listener; }
		
		this.IsWindowsPlatform();
	}

	/// <summary>
	/// Restores the parse and write settings set here to their defaults and replaces the parts list
	/// and the top-level message.
	/// </summary>
	private void Reset()
	{
		this.codec = new AuthEncodingStream(null,new object());
		this.currentAction = 0;
		this.lastAction = 0;
		this.boundaryPrefix = "boundary";
		this.maxParts = 100;
		this.dontQuoteBoundary = false;
		this.includeHeaders = false;
		this.allowBlankLineBeforeHeaders = false;
		this.headerBytes = SecurityProvider.EmptyBytes;
		this.sourceBytes = SecurityProvider.EmptyBytes;
		this.totalSize = 0L;
		this.progress = 0;
		this.dontFoldHeaders = false;
		this.ignoreInvalidQPEncoding = false;
		this.emitLeadingNewline = true;
		this.tempFilePath = "";
		this.parts = new ObjectList();
		this.inputStream = null;
		this.outputStream = null;
		this.requireVersionHeader = false;
		this.autoJapaneseCharset = false;
		this.allowMissingBoundary = false;
		this.sanitizeFilename = false;
		this.message = this.CreatePart();
	}

	public void IsWindowsPlatform()
	{
		this.Reset();
	}

	public void SetDontFoldHeaders(bool value)
	{
		this.dontFoldHeaders = value;
	}

	public bool GetDontFoldHeaders()
	{
		return this.dontFoldHeaders;
	}

	public bool GetSyncLock()
	{
		return this.autoJapaneseCharset;
	}

	public void SetSynchronizeEvents(bool value)
	{
		this.autoJapaneseCharset = value;
	}

	public bool GetAllowMissingBoundary()
	{
		return this.allowMissingBoundary;
	}

	public void SetFlagBit(bool value)
	{
		this.allowMissingBoundary = value;
	}

	public bool IsPlatformSecurityEnabled()
	{
		return this.sanitizeFilename;
	}

	public void SetSanitizeFilename(bool value)
	{
		this.sanitizeFilename = value;
	}

	/// <summary>
	/// A property without a value reads the current setting as a string; one with a value sets it
	/// and returns an empty string. Unknown names go to the base class.
	/// </summary>
	protected internal override string ApplyConfigProperty(ConfigProperty property)
	{
		if (property.IsNamed("TempFilePath"))
		{
			if (property.IsValueless())
			{
				return this.GetTempFilePath();
			}
			else
			{
				this.SetTempFilePath(property.GetRawValue());
			}
		}
		else
		{
			if (property.IsNamed("MaxParts"))
			{
				if (property.IsValueless())
				{
					return this.GetConfiguration().ToString() ?? "";
				}
				else
				{
					this.SetMaxParts(property.GetIntValue());
				}
			}
			else
			{
				if (property.IsNamed("IncludeHeaders"))
				{
					if (property.IsValueless())
					{
						return this.includeHeaders.ToString() ?? "";
					}
					else
					{
						this.includeHeaders = property.GetBooleanValue();
					}
				}
				else
				{
					if (property.IsNamed("RequireVersionHeader"))
					{
						if (property.IsValueless())
						{
							return this.requireVersionHeader.ToString() ?? "";
						}
						else
						{
							this.requireVersionHeader = property.GetBooleanValue();
						}
					}
					else
					{
						if (property.IsNamed("DontFoldHeaders"))
						{
							if (property.IsValueless())
							{
								return this.GetDontFoldHeaders().ToString() ?? "";
							}
							else
							{
								this.SetDontFoldHeaders(property.GetBooleanValue());
							}
						}
						else
						{
							if (property.IsNamed("FoldHeaders"))
							{
								if (property.IsValueless())
								{
									return (!this.GetDontFoldHeaders()).ToString() ?? "";
								}
								else
								{
									this.SetDontFoldHeaders(!property.GetBooleanValue());
								}
							}
							else
							{
								if (property.IsNamed("DontQuoteBoundary"))
								{
									if (property.IsValueless())
									{
										return this.GetDontQuoteBoundary().ToString() ?? "";
									}
									else
									{
										this.SetDontQuoteBoundary(property.GetBooleanValue());
									}
								}
								else
								{
									if (property.IsNamed("AllowBlankLineBeforeHeaders"))
									{
										if (property.IsValueless())
										{
											return this.GetAllowBlankLineBeforeHeaders().ToString() ?? "";
										}
										else
										{
											this.SetAllowBlankLineBeforeHeaders(property.GetBooleanValue());
										}
									}
									else
									{
										if (property.IsNamed("IgnoreInvalidQPEncoding"))
										{
											if (property.IsValueless())
											{
												return this.ignoreInvalidQPEncoding.ToString() ?? "";
											}
											else
											{
												this.ignoreInvalidQPEncoding = property.GetBooleanValue();
											}
										}
										else
										{
											if (property.IsNamed("AutoJapaneseCharset"))
											{
												if (property.IsValueless())
												{
													return this.GetSyncLock().ToString() ?? "";
												}
												else
												{
													this.SetSynchronizeEvents(property.GetBooleanValue());
												}
											}
											else
											{
												if (property.IsNamed("AllowMissingBoundary"))
												{
													if (property.IsValueless())
													{
														return this.GetAllowMissingBoundary().ToString() ?? "";
													}
													else
													{
														this.SetFlagBit(property.GetBooleanValue());
													}
												}
												else
												{
													if (property.IsNamed("SanitizeFilename"))
													{
														if (property.IsValueless())
														{
															return this.IsPlatformSecurityEnabled().ToString() ?? "";
														}
														else
														{
															this.SetSanitizeFilename(property.GetBooleanValue());
														}
													}
													else
													{
														if (property.IsNamed("AlternateCharsetNames"))
														{
															if (property.IsValueless())
															{
																return this.alternateCharsetNames;
															}
															else
															{
																this.alternateCharsetNames = property.GetRawValue();
															}
														}
														else
														{
															// BodyOffset, PartsOffset and PartsLength are
															// read-only; with a value they fall through to the
															// base class.
															if (property.IsNamed("BodyOffset") && property.IsValueless())
															{
																if (this.message == null)
																{
																	return "";
																}
																else
																{
																	return this.message.EncodedStart.ToString() ?? "";
																}
															}
															else
															{
																if (property.IsNamed("PartsOffset") && property.IsValueless())
																{
																	// CachedSize holds where the part's headers start,
																	// as set in ParseSource, and CachedOffset the length
																	// from there to the end of the body.
																	MimePart2 part = this.GetPart(property.GetIndex());
																	if (part == null)
																	{
																		return "";
																	}
																	else
																	{
																		return part.CachedSize.ToString() ?? "";
																	}
																}
																else
																{
																	if (property.IsNamed("PartsLength") && property.IsValueless())
																	{
																		MimePart2 part = this.GetPart(property.GetIndex());
																		if (part == null)
																		{
																			return "";
																		}
																		else
																		{
																			return part.CachedOffset.ToString() ?? "";
																		}
																	}
																	else
																	{
																		return base.ApplyConfigProperty(property);
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return "";
	}

	/// <summary>
	/// A lower limit drops any parts beyond it; -1 keeps them all.
	/// </summary>
	public void SetMaxParts(int count)
	{
		this.maxParts = count;
		if (this.parts.Size() > count && count != -1)
		{
			this.parts.SetSize(count);
		}
	}

	public int GetConfiguration()
	{
		return this.maxParts;
	}

	public void IsReady()
	{
		this.parts.Clear();
		this.message = this.CreatePart();
	}

	public void ParseFile()
	{
		this.RunAction(1);
	}

	public void IsLegacyPlatformSecurity()
	{
		this.RunAction(2);
	}

	/// <summary>
	/// Seeking is needed because parsing rewinds the stream when done and WritePart later seeks to
	/// each part's offsets.
	/// </summary>
	public void ParseStream(ByteStream2 stream)
	{
		try
		{
			if (!stream.IsSeekable())
			{
				throw new PgpException(290,"InputStream must have seeking enabled.");
			}

		}
		catch (System.IO.IOException exception)
		{
			throw new PgpException((System.Exception) exception,290,"InputStream must have seeking enabled.");
		}

		this.inputStream = stream;
		this.RunAction(6);
	}

	public void GetCharsetModeValue()
	{
		this.RunAction(3);
	}

	public void GetActiveThread()
	{
		this.RunAction(4);
	}

	public void WriteToStream(ByteStream2 stream)
	{
		this.outputStream = stream;
		this.RunAction(7);
	}

	public void OpenRecordFile()
	{
		this.RunAction(5);
	}

	public void SetTempFilePath(string path)
	{
		this.tempFilePath = StringHelper.NormalizePath(path);
	}

	public string GetTempFilePath()
	{
		return this.tempFilePath;
	}

	public int GetCurrentAction()
	{
		return this.currentAction;
	}

	public string GetBoundary()
	{
		return this.message.GetBoundary();
	}

	public void SetBoundary(string boundary)
	{
		this.message.SetBoundary(boundary);
	}

	public string GetContentType()
	{
		return this.message.GetMediaType();
	}

	public void SetContentType(string contentType)
	{
		if (contentType.Equals(this.message.GetMediaType()))
		{
			return;
		}

		this.message.ParseContentType(contentType);
	}

	public string GetContentEncoding()
	{
		return this.message.GetContentTypeParams();
	}

	public void SetContentEncoding(string encoding)
	{
		if (encoding.Equals(this.message.GetContentTypeParams()))
		{
			return;
		}

		this.message.ParseContentTypeParams(encoding);
	}

	/// <summary>
	/// After a file or byte parse, decodes the top-level body from the original source into Data,
	/// returning an empty array if decoding fails. Otherwise Data is returned as it stands, e.g.
	/// the output of a write to bytes.
	/// </summary>
	public byte[] GetBody()
	{
		if (this.lastAction != 2 && this.lastAction != 1)
		{
			return this.message.Data;
		}

		try
		{
			this.WritePart(this.message,false);
			return this.message.Data;
		}
		catch (PgpException)
		{
			return SecurityProvider.EmptyBytes;
		}
	}

	public void SetBodySegment(byte[] data, int offset, int count)
	{
		this.SetBody(StringHelper.Slice(data,offset,count));
	}

	public void SetBody(byte[] data)
	{
		this.message.Data = data != null ?  data : SecurityProvider.EmptyBytes;
	}

	public void SetPartBodySegment(int index, byte[] data, int offset, int count)
	{
		this.SetPartRawBytes(index,StringHelper.Slice(data,offset,count));
	}

	public void SetPartBody(int index, byte[] data)
	{
		this.SetPartRawBytes(index,StringHelper.Slice(data,0,data.Length));
	}

	public ObjectList GetCurrentHeaders()
	{
		return this.message.GetHeaders();
	}

	public void SetCurrentHeaders(ObjectList headers)
	{
		this.message.SetHeaders(headers);
	}

	public string GetCurrentName()
	{
		return this.message.GetHeaderString();
	}

	public void SetCurrentName(string headers)
	{
		this.message.SetHeadersFromString(headers);
	}

	public bool GetDontQuoteBoundary()
	{
		return this.dontQuoteBoundary;
	}

	public void SetDontQuoteBoundary(bool value)
	{
		this.dontQuoteBoundary = value;
	}

	public bool GetAllowBlankLineBeforeHeaders()
	{
		return this.allowBlankLineBeforeHeaders;
	}

	public void SetAllowBlankLineBeforeHeaders(bool value)
	{
		this.allowBlankLineBeforeHeaders = value;
	}

	public ObjectList GetParts()
	{
		return this.parts;
	}

	public MimePart2 GetPart(int index)
	{
		if (index < 0 || index >= this.parts.Size())
		{
			throw new PgpException(202,"MIMEPart index was outside the bounds of the array.");
		}

		return (MimePart2) this.parts.GetItem(index);
	}

	public string GetPartName(int index)
	{
		return this.GetPart(index).GetContentId();
	}

	public void SetPartName(int index, string value)
	{
		this.GetPart(index).SetContentId(value);
	}

	public string GetPartContentType(int index)
	{
		return this.GetPart(index).GetMediaType();
	}

	public void SetPartContentType(int index, string value)
	{
		this.GetPart(index).ParseContentType(value);
	}

	public string GetPartCharset(int index)
	{
		return this.GetPart(index).GetContentTypeParams();
	}

	public void SetPartCharset(int index, string value)
	{
		this.GetPart(index).ParseContentTypeParams(value);
	}

	public string GetPartTransferEncoding(int index)
	{
		return this.GetPart(index).GetDisposition();
	}

	public void SetPartTransferEncoding(int index, string value)
	{
		this.GetPart(index).ParseDisposition(value);
	}

	public string GetPartDisposition(int index)
	{
		return this.GetPart(index).GetDispositionValue();
	}

	public void SetPartDisposition(int index, string value)
	{
		this.GetPart(index).ParseDispositionParams(value);
	}

	public int GetPartEncodingCode(int index)
	{
		return this.GetPart(index).GetEncodingIndex();
	}

	public void SetPartEncodingCode(int index, int encoding)
	{
		this.GetPart(index).SetEncodingIndex(encoding);
	}

	/// <summary>
	/// Reopens the source of the last parse, limits it to the part's encoded range and decodes it
	/// by transfer encoding, either into a temporary file whose path becomes the part's text
	/// content or into part.Data.
	/// </summary>
	public void WritePart(MimePart2 part, bool toFile)
	{
		ByteStream2 source = null;
		int available = 0;
		try
		{
			bool closeSource = true;
			FilePath tempFile;
			switch (this.lastAction)
			{
				case 1:
					try
					{
						string fileName;
						if (Configuration.GetCharset().Length > 0)
						{
							fileName = StringHelper.Decode(this.sourceBytes,Configuration.GetCharset());
						}
						else
						{
							fileName = StringHelper.Decode(this.sourceBytes);
						}
						source = (ByteStream2) new DecodingStream((ByteStream2) new FileInputStream(fileName));
					}
					catch (System.IO.IOException)
					{
						throw new PgpException(303,"Could not open file \"" + StringHelper.Decode(this.message.Data) + "\".");
					}

					break;
				case 2:
					source = new ByteArrayDataSource(this.sourceBytes);
					break;
				case 6:
					source = this.inputStream;
					try
					{
						// Kept so the finally block can move the stream back by what was consumed.
						available = this.inputStream.Available();
					}
					catch (System.IO.IOException)
					{
					}

					closeSource = false;
					break;
			}

			// LimitedStream seeks to EncodedStart and stops after EncodedLength bytes. A caller's
			// stream is not closed.
			this.codec.Input = new LimitedStream(source,part.EncodedStart,part.EncodedLength,closeSource);
			tempFile = null;
			if (toFile)
			{
				try
				{
					tempFile = FilePath.CreateTemp(this.tempFilePath);
					this.codec.Output = (ByteStream2) new BufferedStream((ByteStream2) new FileOutputStream(tempFile));
				}
				catch (System.IO.IOException)
				{
					throw new PgpException(306,"Could not create temporary file.");
				}
			}
			else
			{
				this.codec.Output = new MemoryOutputStream();
			}

			try
			{
				// 1 selects quoted-printable, 2 base64 and 5 uuencode; any other index copies the
				// bytes unchanged.
				switch (part.GetEncodingIndex())
				{
					case 1:
						this.codec.DecodeQuotedPrintable(this.ignoreInvalidQPEncoding);
						break;
					case 2:
						this.codec.DecodeBase64();
						break;
					case 5:
						this.codec.ReadUuencodeHeader();
						this.codec.DecodeUuencode();
						break;
					default:
						int count;
						byte[] chunk = new byte[FlagWide];
						while ((count = this.codec.Input.Read(chunk)) > 0)
						{
							this.codec.Output.WriteBytes(chunk,0,count);
						}

						break;
				}

			}
			catch (System.IO.IOException)
			{
				throw new PgpException(304,"Could not write to file.");
			}

			if (toFile)
			{
				part.SetTextContent(tempFile.GetPath());
				return ;
			}
			else
			{
				part.Data = ((MemoryOutputStream) this.codec.Output).ToByteArray();
			}

		}
		finally
		{
			if (this.codec.Input != null && 6 != this.lastAction)
			{
				try
				{
					this.codec.Input.Close();
				}
				catch (System.IO.IOException)
				{
				}

			}

			if (this.codec.Output != null)
			{
				try
				{
					this.codec.Output.Close();
				}
				catch (System.IO.IOException)
				{
				}

			}

			if (6 == this.lastAction && this.inputStream != null)
			{
				try
				{
					// Seeks by the change in Available(): e.g. 1000 before and 600 after gives
					// Seek(-400).
					this.inputStream.Seek(this.inputStream.Available() - available);
				}
				catch (System.IO.IOException)
				{
				}

			}

			this.codec.Input = null;
			this.codec.Output = null;
		}	}

	public string GetPartFileName(int index)
	{
		return this.GetPart(index).GetTextContent();
	}

	public void SetPartFileName(int index, string value)
	{
		this.GetPart(index).SetTextContent(value);
	}

	public byte[] GetPartBytes(int index)
	{
		MimePart2 part = this.GetPart(index);
		// After a byte parse, message.Data holds the document itself, so this slices the part's
		// encoded range out of it.
		return StringHelper.Slice(this.message.Data,(int)part.EncodedStart,(int)part.EncodedLength);
	}

	public byte[] GetPartRawBytes(int index)
	{
		return this.GetPart(index).GetData();
	}

	public void SetPartRawBytes(int index, byte[] data)
	{
		this.GetPart(index).SetData(data);
	}

	public string GetPartText(int index)
	{
		return this.GetPart(index).GetFileName();
	}

	public void SetPartText(int index, string value)
	{
		this.GetPart(index).SetFileName(value);
	}

	public string GetPartId(int index)
	{
		return this.GetPart(index).GetFieldName();
	}

	public void SetPartId(int index, string value)
	{
		this.GetPart(index).SetFieldName(value);
	}

	public string GetPartMediaType(int index)
	{
		return this.GetPart(index).GetHeaderString();
	}

	public void SetPartMediaType(int index, string value)
	{
		this.GetPart(index).SetHeadersFromString(value);
	}

	public int GetPartSize(int index)
	{
		return this.GetPart(index).GetSize();
	}

	public int GetPartCount()
	{
		return this.parts.Size();
	}

	public void TruncateParts(int count)
	{
		if (count < 0 && count >= this.maxParts)
		{
			throw new PgpException(280,"Invalid PartIdx index.");
		}

		this.parts.SetSize(count);
	}

	/// <summary>
	/// Walks the document once, switching the reader's boundary between the blank line that ends a
	/// header block and the "--" delimiter that ends a body, and stores the offsets on each part.
	/// Progress runs from 0 to 100 through the wrapped ProgressStream.
	/// </summary>
	internal void ParseSource(ByteStream2 source, long length)
	{
		BoundaryReader reader = new BoundaryReader(new ProgressStream(source,length,0,100,this,SyncLock),SecurityProvider.DoubleCrLfBytes);
		// Headers captured before the parse take priority, and the source is then treated as body
		// only; otherwise the first block up to the blank line becomes the headers, with CRLF
		// appended.
		if (this.headerBytes.Length == 0)
		{
			ByteBuffer2 buffer = new ByteBuffer2();
			buffer.AppendBytes(reader.ReadAllBytes());
			buffer.Append(SecurityProvider.CrLfBytes);
			this.headerBytes = buffer.ToArray();
		}

		this.ReadHeaders(this.message);
		if (this.requireVersionHeader)
		{
			ObjectList headers = this.message.GetHeaders();
			string version = "";
			for (int index = 0; index < headers.Size(); index++)
			{
				TextAccumulator header = (TextAccumulator) headers.Get(index);
				if (header.MatchesPrefix("MIME-Version"))
				{
					version = header.GetContent();
					// Parenthesised comments are stripped, so "1.0 (generated)" passes; a missing
					// header leaves the version empty and fails.
					version = PatternMatcher.Replace(version,"(\\([^\\)]*\\))","").Trim();
					break;
				}

			}

			if (!version.Equals("1.0"))
			{
				throw new PgpException(281,"Unknown MIME Version.");
			}

		}

		this.message.EncodedStart = reader.GetPosition();
		this.message.CachedSize = reader.GetPosition();
		// Without a boundary, everything after the headers is one body, and the message itself
		// becomes the only part.
		if (this.GetBoundary().Length == 0)
		{
			this.message.EncodedLength = length - this.message.EncodedStart;
			this.message.CachedOffset = length - this.message.CachedSize;
			this.parts.Add((object) this.message);
		}
		else
		{
			reader.SetInlineBoundary(true);
			reader.SetBoundary(StringHelper.Encode("--" + this.GetBoundary()));
			reader.ReadAllText(Configuration);
			// After the -2, the position includes the delimiter ("--" plus the boundary), which is
			// subtracted. E.g. EncodedStart 100, a 10-byte preamble and boundary "abc" give
			// position 115 and length 115 - 100 - 5 = 10.
			this.message.EncodedLength = reader.GetPosition() - this.message.EncodedStart - (this.GetBoundary().Length + 2);
			string delimiter = "--" + this.GetBoundary();
			// Part lengths also drop the CRLF that precedes each delimiter, hence the extra 2.
			int delimiterLength = delimiter.Length + 2;
			while (this.maxParts == -1 || this.parts.Size() < this.maxParts)
			{
				reader.SetInlineBoundary(false);
				reader.SetBoundary(SecurityProvider.DoubleCrLfBytes);
				long partStart = reader.GetPosition();
				byte[] headerData = reader.ReadAllBytes();
				// A blank line right after the delimiter: the next block is taken instead and gets
				// a CRLF prefix so the strip below applies, unless it is the closing delimiter or
				// already starts with CRLF.
				if (headerData.Length == 0 && this.GetAllowBlankLineBeforeHeaders())
				{
					headerData = reader.ReadAllBytes();
					if (headerData.Length != 0 && !ByteBuffer2.StartsWith(headerData,StringHelper.Encode("--")) && !ByteBuffer2.StartsWith(headerData,SecurityProvider.CrLfBytes))
					{
						ByteBuffer2 prefixed = new ByteBuffer2(SecurityProvider.CrLfBytes);
						prefixed.Append(headerData);
						headerData = prefixed.ToArray();
					}

				}

				// The closing delimiter leaves "--" right after the boundary, which ends the part
				// list.
				if (ByteBuffer2.StartsWith(headerData,StringHelper.Encode("--")))
				{
					break;
				}
				else
				{
					MimePart2 part = this.CreateNewPart();
					// A header block normally starts with the CRLF that ends the delimiter line;
					// it is dropped and the start moves past it. A block without it gives the part
					// no headers.
					if (ByteBuffer2.StartsWith(headerData,SecurityProvider.CrLfBytes))
					{
						ByteBuffer2 trimmed = new ByteBuffer2();
						trimmed.WriteRange(headerData,2,headerData.Length - 2);
						trimmed.Append(SecurityProvider.CrLfBytes);
						partStart += 2L;
						this.headerBytes = trimmed.ToArray();
					}
					else
					{
						this.headerBytes = SecurityProvider.EmptyBytes;
					}

					this.ReadHeaders(part);
					part.CachedSize = partStart;
					part.EncodedStart = reader.GetPosition();
					reader.SetInlineBoundary(true);
					reader.SetBoundary(StringHelper.ToAscii(delimiter));
					// Reaching end of data instead of a delimiter either keeps the rest as the
					// last part or fails with MissingBoundaryError.
					if (!reader.ReachedBoundary())
					{
						if (this.GetAllowMissingBoundary())
						{
							part.EncodedLength = reader.GetPosition() - part.EncodedStart;
							part.CachedOffset = reader.GetPosition() - part.CachedSize;
							this.AddPart(part);
							break;
						}
						else
						{
							throw new PgpException(MimeDocument.MissingBoundaryError,"No MIME-boundary found.");
						}

					}

					// E.g. body "hello", then CRLF, then "--abc": the position is 12 bytes past
					// EncodedStart, and 12 - 7 leaves 5.
					part.EncodedLength = reader.GetPosition() - part.EncodedStart - delimiterLength;
					part.CachedOffset = reader.GetPosition() - part.CachedSize - delimiterLength;
					this.AddPart(part);
				}

			}
		}

		try
		{
			// Rewinds the source by every byte the reader pulled, so a caller's stream is back
			// where parsing began, ready for WritePart's offsets.
			source.Seek( - reader.GetTotalRead());
		}
		catch (System.IO.IOException exception)
		{
			throw new PgpException((System.Exception) exception);
		}
	}

	protected internal virtual MimePart2 CreatePart()
	{
		return new MimePart2(false,this);
	}

	protected internal virtual MimePart2 CreateNewPart()
	{
		return new MimePart2(false,this);
	}

	internal void SetBoundaryPrefix(string prefix)
	{
		this.boundaryPrefix = prefix;
	}

	/// <summary>
	/// For the top-level message, first fills in a random boundary if none is set, multipart/mixed
	/// if the type is empty, and a leading MIME-Version: 1.0 if absent; these changes stay on the
	/// message.
	/// </summary>
	private string BuildHeaders(MimePart2 part)
	{
		if ((object) part == (object) this.message && this.GetBoundary().Length == 0)
		{
			string boundary = this.boundaryPrefix + StringHelper.Clean(StringHelper.Pad(1,StringHelper.ToHex(MimeDocument.random.Next())));
			this.SetBoundary(boundary);
		}

		if ((object) part == (object) this.message && part.GetMediaType().Equals(""))
		{
			part.ParseContentType("multipart/mixed");
		}

		TextBuffer2 text = new TextBuffer2();
		ObjectList headers = part.GetHeaders();
		if ((object) part == (object) this.message)
		{
			ObjectList messageHeaders = part.GetHeaders();
			if (!HeaderBlock.ContainsHeader(messageHeaders,"MIME-Version"))
			{
				messageHeaders.InsertAt(new TextAccumulator("MIME-Version","1.0"),0);
			}

		}

		for (int index = 0; index < headers.Size(); index++)
		{
			TextAccumulator header = (TextAccumulator) headers.Get(index);
			string prefix = header.GetPrefix() + ": ";
			if (!this.dontFoldHeaders)
			{
				// Width 70 unless folding is turned off, in which case int.MaxValue lifts the
				// limit.
				text.Append(Configuration.FoldHeader(prefix,header.GetContent(),70));
			}
			else
			{
				text.Append(Configuration.FoldHeader(prefix,header.GetContent(),int.MaxValue));
			}

			text.Append("\r\n");
		}

		return text.GetText();
	}

	/// <summary>
	/// Decodes headerBytes into fields, decodes encoded words in the values, notifies the listener
	/// of each field and applies them to the part.
	/// </summary>
	private void ReadHeaders(MimePart2 part)
	{
		string headerText = Configuration.Decode(this.headerBytes);
		ObjectList headers = new ObjectList();
		HeaderBlock.ParseInto(headers,headerText);
		for (int index = 0; index < headers.Size(); index++)
		{
			TextAccumulator header = (TextAccumulator) headers.Get(index);
			header.SetContent(Configuration.DecodeWords(header.GetContent()));
		}

		// Header notifications use index -1 for the top-level message. Parts are added only after
		// ReadHeaders, so Size() gives the index this part will take once added.
		int partIndex = this.parts.Size();
		if ((object) part == (object) this.message)
		{
			partIndex =  - 1;
		}

		for (int index = 0; index < headers.Size(); index++)
		{
			TextAccumulator header = (TextAccumulator) headers.Get(index);
			NotifyPartHeader(partIndex,header.GetPrefix(),StringHelper.Encode(header.GetContent()));
		}

		part.ApplyHeaderList(headers,true,(object) part == (object) this.message);
		string charset = part.GetCharsetName();
		// A ';'-separated list of name:replacement entries, matched case-insensitively against the
		// part's charset: e.g. "iso-8859-1:windows-1252" turns iso-8859-1 into windows-1252. If
		// several entries match, the last one wins.
		if (this.alternateCharsetNames.Length > 0 && charset.Length > 0 && this.alternateCharsetNames.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains(charset.ToLower(System.Globalization.CultureInfo.InvariantCulture) + ":"))
		{
			string[] names = StringHelper.Split(this.alternateCharsetNames,";",true);
			for (int index = 0; index < names.Length; index++)
			{
				if (names[index].ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(charset.ToLower(System.Globalization.CultureInfo.InvariantCulture) + ":", System.StringComparison.Ordinal))
				{
					part.SetCharset(StringHelper.SubstringFrom(names[index],charset.Length + 1));
				}

			}

		}

	}

	private void WritePartBody(ByteStream2 stream, int index)
	{
		this.WritePartBody(stream,this.GetPart(index));
	}

	/// <summary>
	/// Takes the body from the part's attached stream, else from the file named by its text
	/// content, else from its in-memory data.
	/// </summary>
	private void WritePartBody(ByteStream2 stream, MimePart2 part)
	{
		try
		{
			ByteStream2 source;
			if (part.GetSource() != null)
			{
				source = part.GetSource();
			}
			else
			{
				if (!StringHelper.IsEmpty(part.GetTextContent()))
				{
					try
					{
						source = (ByteStream2) new DecodingStream((ByteStream2) new FileInputStream(part.GetTextContent()));
					}
					catch (System.IO.IOException)
					{
						throw new PgpException(4,"Could not open file \"" + part.GetTextContent() + "\" for read.");
					}

				}
				else
				{
					source = new ByteArrayDataSource(part.Data);
				}

			}

			int size = part.GetSize();
			// This part's slice of the 0-100 range. WriteDocument starts totalSize at 1, so it is
			// never zero: sizes 300 and 700 give a total of 1001 and slices of 29 and 69.
			int share = (int)(size * 100.0 / this.totalSize);
			this.codec.Input = new ProgressStream(source,size,this.progress,this.progress + share,this,SyncLock);
			this.codec.Output = stream;
			this.progress += share;
			try
			{
				switch (part.GetEncodingIndex())
				{
					case 1:
						this.codec.EncodeQuotedPrintable();
						break;
					case 2:
						this.codec.EncodeBase64();
						break;
					default:
						int count;
						byte[] chunk = new byte[20000];
						while ((count = this.codec.Input.Read(chunk)) > 0)
						{
							this.codec.Output.WriteBytes(chunk,0,count);
						}

						break;
				}

			}
			catch (System.IO.IOException)
			{
				throw new PgpException(304,"Could not write to file.");
			}

		}
		finally
		{
			// Closing the ProgressStream also closes the chosen source, including an attached one;
			// the output is the document stream and is left open.
			if (this.codec.Input != null)
			{
				try
				{
					this.codec.Input.Close();
				}
				catch (System.IO.IOException)
				{
				}

			}

			this.codec.Input = null;
			this.codec.Output = null;
		}	}

	internal void SetEmitLeadingNewline(bool value)
	{
		this.emitLeadingNewline = value;
	}

	private static void Emit(ByteStream2 stream, byte[] data)
	{
		MimeDocument.Emit(stream,data,0,data.Length);
	}

	private static void Emit(ByteStream2 stream, byte[] data, int offset, int count)
	{
		try
		{
			stream.WriteBytes(data,offset,count);
		}
		catch (System.Exception exception)
		{
			throw new PgpException(exception,304,"Could not write to file.");
		}

	}

	/// <summary>
	/// BuildHeaders runs even when headers are not written, because it sets the boundary used
	/// below. Each part is written as CRLF, headers, CRLF, body, CRLF, delimiter, and the final
	/// "--\r\n" turns the last delimiter into the closing one. With no parts, only the headers are
	/// written, and only if enabled.
	/// </summary>
	private void WriteDocument(ByteStream2 stream)
	{
		string headers = this.BuildHeaders(this.message);
		if (this.includeHeaders)
		{
			MimeDocument.Emit(stream,StringHelper.ToAscii(headers));
		}

		if (this.parts.Size() > 0)
		{
			if (this.emitLeadingNewline)
			{
				MimeDocument.Emit(stream,SecurityProvider.CrLfBytes);
			}

			byte[] delimiter = StringHelper.ToAscii("--" + this.GetBoundary());
			MimeDocument.Emit(stream,delimiter);
			this.progress = 0;
			this.totalSize = 1L;
			for (int index = 0; index < this.parts.Size(); index++)
			{
				this.totalSize += this.GetPartSize(index);
			}

			for (int index = 0; index < this.parts.Size(); index++)
			{
				MimePart2 part = this.GetPart(index);
				MimeDocument.Emit(stream,SecurityProvider.CrLfBytes);
				MimeDocument.Emit(stream,StringHelper.ToAscii(this.BuildHeaders(part)));
				MimeDocument.Emit(stream,SecurityProvider.CrLfBytes);
				this.WritePartBody(stream,index);
				MimeDocument.Emit(stream,SecurityProvider.CrLfBytes);
				MimeDocument.Emit(stream,delimiter);
			}

			MimeDocument.Emit(stream,StringHelper.ToAscii("--\r\n"));
		}

	}

	public bool IsIdle()
	{
		return this.currentAction == 0;
	}

	public void RunAction(int action)
	{
		this.ExecuteAction(action);
	}

	private void ExecuteAction(int action)
	{
		// The lock covers only the busy check and claim, so a second call fails with 284 rather
		// than waiting.
		lock (SyncLock)
		{
			if (this.currentAction != 0)
			{
				throw new PgpException(284,"Busy performing current action.");
			}

			this.currentAction = action;
		}

		ByteStream2 input = null;
		ByteStream2 output = null;
		try
		{
			switch (action)
			{
				case 1:
					// For a file parse, Data holds the file name. It and the current headers are
					// captured before IsReady replaces the message, then the name is put back on
					// the new one.
					this.sourceBytes = this.message.Data;
					string fileName;
					if (Configuration.GetCharset().Length > 0)
					{
						this.headerBytes = StringHelper.Encode(this.GetCurrentName(),Configuration.GetCharset());
						fileName = StringHelper.Decode(this.sourceBytes,Configuration.GetCharset());
					}
					else
					{
						this.headerBytes = StringHelper.Encode(this.GetCurrentName());
						fileName = StringHelper.Decode(this.sourceBytes);
					}

					input = (ByteStream2) new DecodingStream((ByteStream2) new FileInputStream(fileName));
					this.IsReady();
					this.message.Data = this.sourceBytes;
					this.ParseSource(input,new FilePath(fileName).Length);
					break;
				case 2:
					this.sourceBytes = this.message.Data;
					if (Configuration.GetCharset().Length > 0)
					{
						this.headerBytes = StringHelper.Encode(this.GetCurrentName(),Configuration.GetCharset());
					}
					else
					{
						this.headerBytes = StringHelper.Encode(this.GetCurrentName());
					}

					input = new ByteArrayDataSource(this.message.Data);
					this.IsReady();
					this.message.Data = this.sourceBytes;
					this.ParseSource(input,this.sourceBytes.Length);
					break;
				case 6:
					this.sourceBytes = this.message.Data;
					if (Configuration.GetCharset().Length > 0)
					{
						this.headerBytes = StringHelper.Encode(this.GetCurrentName(),Configuration.GetCharset());
					}
					else
					{
						this.headerBytes = StringHelper.Encode(this.GetCurrentName());
					}

					input = this.inputStream;
					this.IsReady();
					this.message.Data = this.sourceBytes;
					// The stream's length is taken as the number of bytes it reports available.
					this.ParseSource(input,input.Available());
					break;
				case 3:
					output = (ByteStream2) new BufferedStream((ByteStream2) new FileOutputStream(StringHelper.Decode(this.message.Data)));
					this.WriteDocument(output);
					break;
				case 4:
					output = new MemoryOutputStream();
					this.WriteDocument(output);
					this.message.Data = ((MemoryOutputStream) output).ToByteArray();
					break;
				case 7:
					output = this.outputStream;
					this.WriteDocument(output);
					break;
				case 5:
					this.IsReady();
					break;
			}

		}
		catch (System.IO.IOException)
		{
			throw new PgpException(303,"Could not open file.");
		}
		finally
		{
			// A caller's input stream stays open; output is closed after every write, including a
			// caller's stream. lastAction is recorded even when the action fails.
			if (input != null && 6 != action)
			{
				try
				{
					input.Close();
				}
				catch (System.IO.IOException)
				{
				}

			}

			if (output != null)
			{
				try
				{
					output.Close();
				}
				catch (System.IO.IOException)
				{
				}

			}

			this.lastAction = action;
			this.currentAction = 0;
		}	}

	public virtual void NotifyPartHeader(int index, string name, byte[] value)
	{
		if (this.listener != null)
		{
			this.listener.NotifyBlobChanged(index,name,value);
		}

	}

	/// <summary>
	/// Forwards the percentage to the listener, if there is one.
	/// </summary>
	public virtual void NotifyProgress(int percent)
	{
		if (this.listener != null)
		{
			this.listener.NotifyItemRemoved(percent);
		}

	}

	public virtual void AddPart(MimePart2 part)
	{
		this.parts.Add((object) part);
	}

	private static Random random = new Random();
}
