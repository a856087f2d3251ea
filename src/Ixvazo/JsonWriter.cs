/*
 * Produces JSON text in two ways and also parses JSON input into a JsonDocument. The Write*
 * methods stream one token at a time through WriteElement. WriteElement checks each token against
 * the container state kept in a ScopeStack2, adds commas and optional indentation, and hands the
 * text to WriteOutput, which sends it to an output file, a caller-supplied stream or the
 * outputText buffer. Output is closed as soon as the root value is complete. FinishWriting instead
 * serializes the whole document tree at once. ProcessInput feeds a file, stream or inputText into
 * the document, and ApplyConfigProperty reads or sets options by name.
 */
using System;
using System.IO;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// <para>
	/// <br/>  Writes JSON text to a string buffer, a file or a stream, and feeds
	/// <br/>  JSON input to a document.
	/// <br/>
	/// </para>
	/// </summary>
	internal sealed class JsonWriter : ExpectSession, ISignalWriter
	{
		/// <summary>
		/// Token codes used by WriteElement and ValidateAction: 0 to 4 are structural (start and
		/// end object, start and end array, property name) and 5 to 9 are values, which
		/// WriteElement detects with the range check token &gt;= 5 &amp;&amp; token &lt;= 9.
		/// </summary>
		private const int TokenStartObject = 0;
		private const int TokenEndObject = 1;
		private const int TokenStartArray = 2;
		private const int TokenEndArray = 3;
		private const int TokenPropertyName = 4;
		private const int TokenString = 5;
		private const int TokenNumber = 6;
		private const int TokenBoolean = 7;
		private const int TokenNull = 8;
		private const int TokenRaw = 9;

		public const int ActionNone = 0;
		public const int ActionWrite = 1;
		public const int ActionFlush = 2;
		public const int ActionReset = 3;
		public const int ActionStop = 4;

		public const int ActionSkip = 5;

		public const int InputSingle = 0;
		public const int InputMulti = 1;
		public const int InputChunked = 2;

		public const int ActionEmit = 6;

		public const int FormatNone = 0;
		public const int FormatEscape = 1;
		public const int FormatTrim = 2;
		public const int FormatPretty = 3;
		public const int FormatRaw = 4;

		/// <summary>
		/// Parsed tree that ProcessInput and WriteChars feed and FinishWriting serializes; many of
		/// the getters and setters below simply delegate to it.
		/// </summary>
		private JsonDocument document;

		private bool domFlag;
		/// <summary>
		/// Decides whether the current input or output stream is closed at the end of a run.
		/// ProcessInput and OpenOutput set it each time: true for a stream opened here from a file
		/// name, otherwise copied from closeInputAfterProcess or closeOutputAfterProcess.
		/// </summary>
		private bool closeInput;
		private bool closeOutput;

		private ByteStream2 inputStream;
		private ByteStream2 outputStream;

		private bool prettyPrint;

		/// <summary>
		/// Set only when the owner passed to the constructor implements ISimpleWriter; while it is
		/// null, every notification method below does nothing.
		/// </summary>
		private ISimpleWriter listener;

		private string inputText = "";

		/// <summary>
		/// Receives output only when neither an output stream nor an output file is set; OpenOutput
		/// empties it at the start of each document.
		/// </summary>
		private System.Text.StringBuilder outputText = new System.Text.StringBuilder();

		private string inputFile = "";
		private string outputFile = "";

		/// <summary>
		/// Consulted only for streams handed in through SetInputStream or SetOutputStream, because
		/// a stream opened from a file name is always closed.
		/// </summary>
		private bool closeInputAfterProcess = true;
		private bool closeOutputAfterProcess = true;

		private string expectedRoot = "";

		private bool readyFlag = true;
		private bool escape8BitAscii = true;
		private bool escapeForwardSlashes = true;

		/// <summary>
		/// Open containers and write state for the streaming writer; ResetState clears it back to
		/// Start.
		/// </summary>
		private ScopeStack2 scopes = new ScopeStack2();

		public JsonWriter(object owner, object syncRoot) : base(syncRoot)
			{
					if (owner is ISimpleWriter)
					{
							this.listener = (ISimpleWriter) owner;
					}

					this.document = new JsonDocument(this, this.SyncLock);
					this.Configuration.SetCharset("UTF-8");

					// A PgpException raised by ResetState during construction is swallowed, so the
					// writer is still created.
					try
					{
							this.ResetState();
					}
					catch (PgpException)
					{
					}
			}

		public bool GetSyncLock()
			{
					return this.document.GetCharsetModeValue();
			}

		public void SetUseMasterThread(bool value)
			{
					this.document.SetDomMode(value);
			}

		public string GetInputText()
			{
					return this.inputText;
			}

		public void SetInputText(string value)
			{
					this.inputText = value;
			}

		public string GetOutputText()
			{
					return this.outputText.ToString();
			}

		/// <summary>
		/// Clearing sets Length to zero and keeps the same StringBuilder, whereas ResetOutputText
		/// replaces it.
		/// </summary>
		public string TakeOutputText(bool clear)
			{
					string text = this.outputText.ToString();
					if (clear)
					{
							this.outputText.Length = 0;
					}
					return text;
			}

		public void ResetOutputText(string value)
			{
					this.outputText = new System.Text.StringBuilder();
					this.outputText.Append(value);
			}

		public string GetLastError()
			{
					return this.inputFile;
			}

		public void ParseLong(string value)
			{
					this.inputFile = value;
			}

		public string IsLegacyPlatformSecurity()
			{
					return this.outputFile;
			}

		public void ParseInt(string value)
			{
					this.outputFile = value;
			}

		public bool GetDomFlag()
			{
					return this.domFlag;
			}

		public void SetDomFlag(bool value)
			{
					this.domFlag = value;
			}

		public bool GetActiveThread()
			{
					return this.readyFlag;
			}

		public void SetReadyFlag(bool value)
			{
					this.readyFlag = value;
			}

		public ObjectList GetDelay()
			{
					return this.document.GetSelectedNodes();
			}

		public int GetOptionInt()
			{
					return this.document.GetCurrentNodeCount();
			}

		public string GetAbsoluteTimeout()
			{
					return this.document.GetCurrentNodeName();
			}

		public void ThrowIfUnsupported(string value)
			{
					if (!(StringHelper.IsEmpty(value)))
					{
							throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
					}
			}

		public JsonNode GetDocumentTree()
			{
					return this.document.CurrentNode;
			}

		public int OpenRecordFile()
			{
					return this.document.GetCurrentKind();
			}

		public string GetExpectedRoot()
			{
					return this.expectedRoot;
			}

		public void SetExpectedRoot(string value)
			{
					this.expectedRoot = value;
			}

		public string GetEndElementFlag()
			{
					return this.document.GetParentNodeName();
			}

		public string GetFilterPath()
			{
					return this.document.GetSelectedPath();
			}

		public void SetFilterPath(string value)
			{
					this.document.SelectPathOrThrow(value);
			}

		public string GetBufferedText()
			{
					return this.document.GetCurrentValue();
			}

		public string GetErrorMessage()
			{
					return this.document.GetCurrentRawText();
			}

		public void PassThrough(string value)
			{
					if (!(StringHelper.IsEmpty(value)))
					{
							throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
					}
			}

		public int GetStringProcessingOptions()
			{
					return this.document.ThrowPendingErrors();
			}

		public bool GetXTextFlag()
			{
					return this.document.GetTrimWhitespace();
			}

		public void SetStringProcessingOptions(int value)
			{
					this.document.SetParseOptions(value);
			}

		public void SetShowXText(bool value)
			{
					this.document.SetTrimWhitespace(value);
			}

		public void SetEscape8BitAscii(bool value)
			{
					this.escape8BitAscii = value;
			}

		public void SetEscapeForwardSlashes(bool value)
			{
					this.escapeForwardSlashes = value;
			}

		public void SetFireEventsOnBrackets(bool value)
			{
					this.document.SetFormatOutput(value);
			}

		public void SetCloseInputAfterProcess(bool value)
			{
					this.closeInputAfterProcess = value;
			}

		public void SetTrackNameStack(bool value)
			{
					this.document.SetCacheInput(value);
			}

		/// <summary>
		/// Returns the writer to its starting point for a new run. Paths, input text, the output
		/// buffer and the flags go back to their defaults, and the scope stack returns to Start so
		/// a new root value can be written. prettyPrint, the escape flags, the close-after-process
		/// flags and any stream set through SetInputStream or SetOutputStream are left unchanged.
		/// </summary>
		public void ResetState()
			{
					this.expectedRoot = "";
					this.inputText = "";
					this.outputText = new System.Text.StringBuilder();
					this.inputFile = "";
					this.outputFile = "";
					this.domFlag = false;
					this.readyFlag = true;
					this.closeInput = false;
					this.closeOutput = false;
					this.document.IsLegacyPlatformSecurity();
					this.scopes.Clear();
			}

		/// <summary>
		/// Parses the configured input into the document. An input file comes first and is always
		/// closed. A stream from SetInputStream comes next and is closed only when
		/// closeInputAfterProcess is true. Otherwise inputText is used.
		/// </summary>
		public void ProcessInput()
			{
					// A nonzero input format (the value the InputFormat property reports through
					// IsReady), combined with GetSyncLock returning true, is rejected with code
					// 202 before any input is read.
					if (this.document.IsReady() != 0 && this.GetSyncLock())
					{
							throw new PgpException(202, "When InputFormat is not SINGLE(0), BuildDOM should be set to false.");
					}

					// A positive GetLength for inputFile takes priority: a new FileInputStream
					// replaces any stream set earlier.
					if (this.inputStream != null || this.GetLength(this.inputFile) > 0)
					{
							try
							{
									this.document.IsLegacyPlatformSecurity();
									if (this.GetLength(this.inputFile) > 0)
									{
											this.inputStream = new FileInputStream(this.inputFile);
											this.closeInput = true;
									}
									else
									{
											this.closeInput = this.closeInputAfterProcess;
									}
									System.IO.TextReader textReader = DictionaryHelper.CreateTextReader(this.inputStream, this.Configuration.GetCharset());
									// Input is decoded with the configured charset and fed to the
									// document in chunks of up to 131072 chars; for example,
									// 300000 chars may arrive as 131072, 131072 and 37856.
									char[] buffer = new char[131072];
									int count = 0;
									while ((count = textReader.Read(buffer, 0, buffer.Length)) > 0)
									{
											this.document.FeedChars(buffer, 0, count);
									}
							}
							catch (System.IO.IOException ex)
							{
									// An IOException while opening or reading becomes PgpException
									// 305 naming inputFile, which is empty when a caller-supplied
									// stream was used.
									throw new PgpException(305, "Can't read file \"" + this.inputFile + "\": " + PgpException.GetMessage(ex));
							}
							finally
							{
									// Runs on both success and failure. An IOException from the
									// stream call here is ignored so it cannot replace the
									// original error, and inputStream is cleared so the next run
									// does not reuse it.
									if (this.closeInput && this.inputStream != null)
									{
											try
											{
													this.inputStream.ou();
											}
											catch (System.IO.IOException)
											{
											}
											this.inputStream = null;
									}
							}
					}
					else
					{
							// Without a file or stream, the whole inputText string is passed to
							// the document in one call.
							this.document.FeedText(this.inputText);
					}

					// When expectedRoot is set and that path exists in the parsed document, the
					// path is selected and a PgpException with code 0 carrying the node's raw text
					// is thrown; if the path is absent, the method returns normally.
					if (this.expectedRoot.Length > 0)
					{
							if (this.document.HasNode(this.expectedRoot))
							{
									this.document.SelectPathOrThrow(this.expectedRoot);
									throw new PgpException(0, this.document.GetCurrentRawText());
							}
					}
			}

		/// <summary>
		/// The document's ValidateEndState runs first. Flushing is then allowed only before
		/// anything was written (IsEmpty) or after the root value is complete (state 4); in the
		/// middle of a document it throws 10232. Stream I/O errors become code 304.
		/// </summary>
		public void FlushStream()
			{
					this.document.ValidateEndState();
					if (!(this.scopes.IsEmpty()) && this.scopes.GetState() != 4)
					{
							throw new PgpException(10232, "Invalid Action: Flush operation is not permitted in the current state.");
					}

					if (this.outputStream != null)
					{
							try
							{
									this.outputStream.hA();
							}
							catch (System.IO.IOException ex)
							{
									throw new PgpException(304, PgpException.GetMessage(ex));
							}
					}
			}

		public void WriteChars(char[] buffer, int offset, int count)
			{
					this.document.FeedChars(buffer, offset, count);
			}

		public void AdvanceCursor()
			{
					this.document.ValidateEndState();
			}

		/// <summary>
		/// Writes the whole document tree as one piece instead of token by token. OpenOutput picks
		/// the target, prettyPrint chooses the indented or compact serialization, and CloseOutput
		/// finishes. The scope stack is neither checked nor changed.
		/// </summary>
		public void FinishWriting()
			{
					this.OpenOutput();
					this.WriteOutput(this.prettyPrint ? this.document.SerializeRootIndented() : this.document.SerializeRoot());
					this.CloseOutput();
			}

		public void WriteStartObject()
			{
					this.WriteElement("{", 0);
			}

		public void WriteEndObject()
			{
					this.WriteElement("}", 1);
			}

		public void WriteStartArray()
			{
					this.WriteElement("[", 2);
			}

		public void WriteEndArray()
			{
					this.WriteElement("]", 3);
			}

		public void WritePropertyName(string name)
			{
					this.WriteElement(name, 4);
			}

		/// <summary>
		/// Maps the caller's valueType to a token code: 2 is string, 3 number, 4 boolean and 5
		/// null. The values 0, 1, 6 and any other value become raw (9), which is written unchanged.
		/// </summary>
		public void WriteToken(string value, int valueType)
			{
					int token = 9;
					switch (valueType)
					{
							case 0:
									token = 9;
									break;
					case 1:
							token = 9;
							break;
					case 2:
							token = 5;
							break;
					case 3:
							token = 6;
							break;
					case 4:
							token = 7;
							// Lowercasing with the invariant culture and trimming turn " True "
							// into "true", which then passes WriteElement's exact check.
							value = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
							break;
					case 5:
							token = 8;
							break;
					case 6:
							token = 9;
							break;
					}
					this.WriteElement(value, token);
			}

		public void WritePropertyWithValue(string name, string value, int valueType)
			{
					this.WritePropertyName(name);
					this.WriteToken(value, valueType);
			}

		public void WriteStringValue(string value)
			{
					// valueType 6 maps to token 9, so this text is written as given, without
					// quotes or escaping.
					this.WriteToken(value, 6);
			}

		public void ResetParser()
			{
					this.document.MoveToParent();
			}

		public void SetNamespaceDeclaration(string value)
			{
					this.document.RenameNode(value);
			}

		public void WriteNamedToken(string value, int index)
			{
					this.document.ReplaceNode(value, index);
			}

		public void WriteRangeValue(string value, int first, int second)
			{
					this.document.InsertNode(value, first, second);
			}

		public void WriteRecord(string name, string value, int first, int second)
			{
					this.document.InsertNamedNode(name, value, first, second);
			}

		public void RaiseNotImplemented(string value)
			{
					throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
			}

		public void SetInputStream(ByteStream2 stream)
			{
					this.inputStream = stream;
			}

		public void SetOutputStream(ByteStream2 stream)
			{
					this.outputStream = stream;
			}

		public bool HasPendingElement(string path)
			{
					return this.document.HasNode(path);
			}

		public bool IsKnownName(string path)
			{
					return this.document.TrySelectPath(path);
			}

		public int GetScopeValue(int index)
			{
					return this.document.GetContextStack().MarkerAt(index);
			}

		public string GetScopeName(int index)
			{
					return this.document.GetContextStack().NameAt(index);
			}

		public int GetScopeDepth()
			{
					return this.document.GetContextStack().Depth();
			}

		public int GetCharacterPosition()
			{
					return this.document.GetTokenStart();
			}

		/// <summary>
		/// Every recognised name acts as both getter and setter: a valueless property returns the
		/// current value as text, and otherwise the value is applied and an empty string is
		/// returned. Unrecognised names are passed to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
			{
					if (property.IsNamed("CacheContent"))
					{
							if (property.IsValueless())
							{
									return this.document.GetCacheInput().ToString() ?? "";
							}
							this.document.SetCacheInput(property.GetBooleanValue());
					}
					else if (property.IsNamed("ReturnRawString"))
					{
							if (property.IsValueless())
							{
									return (!this.document.GetLastError()).ToString() ?? "";
							}
							this.document.SetStrictMode(!property.GetBooleanValue());
					}
					else if (property.IsNamed("IgnoreExtraChars"))
					{
							if (property.IsValueless())
							{
									return this.document.GetSynchronizeEvents().ToString() ?? "";
							}
							this.document.SetIgnoreExtraChars(property.GetBooleanValue());
					}
					else if (property.IsNamed("FireEventsOnBrackets"))
					{
							if (property.IsValueless())
							{
									return this.document.GetFormatOutput().ToString() ?? "";
							}
							this.document.SetFormatOutput(property.GetBooleanValue());
					}
					else if (property.IsNamed("XPathZeroBased"))
					{
							if (property.IsValueless())
							{
									return this.document.GetStrictPaths().ToString() ?? "";
							}
							this.document.SetStrictPaths(property.GetBooleanValue());
					}
					else if (property.IsNamed("TrackNameStackIndexes"))
					{
							if (property.IsValueless())
							{
									return this.document.OpenRecordFile().ToString() ?? "";
							}
							this.document.SetCollapseEmpty(property.GetBooleanValue());
					}
					else if (property.IsNamed("FireEndElementBeforeStackUpdate"))
					{
							if (property.IsValueless())
							{
									return this.document.GetStreamTokens().ToString() ?? "";
							}
							this.document.SetStreamTokens(property.GetBooleanValue());
					}
					else if (property.IsNamed("StringProcessingOptions"))
					{
							if (property.IsValueless())
							{
									return this.GetStringProcessingOptions().ToString() ?? "";
							}
							this.SetStringProcessingOptions(property.GetIntValue());
					}
					else if (property.IsNamed("XpathNotation"))
					{
							if (property.IsValueless())
							{
									return this.document.GetPathMode().ToString() ?? "";
							}
							this.document.SetPathMode(property.GetIntValue());
					}
					else if (property.IsNamed("CloseInputStreamAfterProcess"))
					{
							if (property.IsValueless())
							{
									return this.closeInputAfterProcess.ToString() ?? "";
							}
							this.closeInputAfterProcess = property.GetBooleanValue();
					}
					else if (property.IsNamed("CloseOutputStreamAfterProcess"))
					{
							if (property.IsValueless())
							{
									return this.closeOutputAfterProcess.ToString() ?? "";
							}
							this.closeOutputAfterProcess = property.GetBooleanValue();
					}
					else if (property.IsNamed("Escape8BitASCII"))
					{
							if (property.IsValueless())
							{
									return this.escape8BitAscii.ToString() ?? "";
							}
							this.escape8BitAscii = property.GetBooleanValue();
					}
					else if (property.IsNamed("ShowXTextForComplexElement"))
					{
							if (property.IsValueless())
							{
									return this.document.GetTrimWhitespace().ToString() ?? "";
							}
							this.document.SetTrimWhitespace(property.GetBooleanValue());
					}
					else if (property.IsNamed("RecordStartDelimiter"))
					{
							if (property.IsValueless())
							{
									return this.document.GetConfiguration();
							}
							this.document.SetRecordStart(property.GetRawValue());
					}
					else if (property.IsNamed("RecordEndDelimiter"))
					{
							if (property.IsValueless())
							{
									return this.document.GetSyncLock();
							}
							this.document.SetThreadCulture(property.GetRawValue());
					}
					else if (property.IsNamed("InputFormat"))
					{
							if (property.IsValueless())
							{
									return this.document.IsReady().ToString() ?? "";
							}
							this.document.SetInputFormat(property.GetIntValue());
					}
					else if (property.IsNamed("PrettyPrint"))
					{
							if (property.IsValueless())
							{
									return this.prettyPrint.ToString() ?? "";
							}
							this.prettyPrint = property.GetBooleanValue();
					}
					else if (property.IsNamed("EscapeForwardSlashes"))
					{
							if (property.IsValueless())
							{
									return this.escapeForwardSlashes.ToString() ?? "";
							}
							this.escapeForwardSlashes = property.GetBooleanValue();
					}
					else if (property.IsNamed("ElementXPath") && property.IsValueless())
					{
							return this.document.GetWrittenText();
					}
					else if (property.IsNamed("FireEventsForXML"))
					{
							if (property.IsValueless())
							{
									return this.document.GetTrackNames().ToString() ?? "";
							}
							this.document.SetFormatOutput(property.GetBooleanValue());
							this.document.SetTrackNames(property.GetBooleanValue());
					}
					else
					{
							return base.ApplyConfigProperty(property);
					}

					return "";
			}

		/// <summary>
		/// The document is disposed before the base class; a null document is skipped.
		/// </summary>
		public override void DisposeManaged(bool disposing)
			{
					if (this.document != null)
					{
							this.document.Dispose();
					}
					base.DisposeManaged(disposing);
			}

		/// <summary>
		/// This method and each notification method below forward to the listener only when the
		/// constructor set one; otherwise the call does nothing and raises no error.
		/// </summary>
		public override void WriteTokenCode(int code, string text)
			{
					if (this.listener != null)
					{
							this.listener.NotifyIndexedValue(code, text);
					}
			}

		public void SetCurrentValue(string value)
			{
					if (this.listener != null)
					{
							this.listener.NotifyString(value);
					}
			}

		public void LeaveState(string value)
			{
					if (this.listener != null)
					{
							this.listener.NotifyPropertyName(value);
					}
			}

		public void OnTagStart(string value)
			{
					if (this.listener != null)
					{
							this.listener.NotifyNumber(value);
					}
			}

		public void EnterState(string value)
			{
					if (this.listener != null)
					{
							this.listener.NotifyRaw(value);
					}
			}

		public void NotifyRawValue(string value)
			{
					if (this.listener != null)
					{
							this.listener.NotifyBoolean(value);
					}
			}

		public void OnDocumentStart()
			{
					if (this.listener != null)
					{
							this.listener.NotifyEndObject();
					}
			}

		public void ResetDocument()
			{
					if (this.listener != null)
					{
							this.listener.NotifyNull();
					}
			}

		/// <summary>
		/// Writes one token of streamed JSON, and the order of steps matters. The token is
		/// validated before anything is written, and the comma is written before the token. The
		/// scope stack is updated before indentation, so depth already reflects a push or pop. The
		/// state updates at the end decide whether the root is complete. Example for {"a":1,"b":2}:
		/// "a" sees an item count of 0 and gets no comma; writing 1 raises the count to 1, so "b"
		/// gets a comma.
		/// </summary>
		private void WriteElement(string value, int token)
			{
					bool isValue = token >= 5 && token <= 9; // Is the token a value?

					int state = this.scopes.GetState();

					this.ValidateAction(state, token);

					// The first token of a document, written from state 0, opens the output
					// target, and in buffer mode this empties outputText.
					if (state == 0)
					{
							this.OpenOutput();
					}

					// In an object a comma goes before every property name after the first, and in
					// an array before every value or nested container after the first. In state 2
					// no comma is written, because the value belongs to the name just written.
					if (state == 1 && token == 4 && this.scopes.GetItemCount() > 0)
					{
							this.WriteOutput(",");
					}
					else if (state == 3 && (isValue || token == 0 || token == 2) && this.scopes.GetItemCount() > 0)
					{
							this.WriteOutput(",");
					}

					switch (token)
					{
							case 0:
								// Starting a container counts as one item of the enclosing
								// container, so that container's next member gets its comma; the
								// count is added before the push makes the new scope current.
								if (this.scopes.HasScope())
								{
										this.scopes.IncrementCount();
								}
								this.scopes.PushScope(0);
								this.scopes.SetState(1);
								break;
							case 1:
								// After the pop the parent becomes current again. Its state is
								// still 2 when the closed container was a property value, and the
								// update further down turns it back to 1.
								this.scopes.PopScope();
								break;
							case 2:
								if (this.scopes.HasScope())
								{
										this.scopes.IncrementCount();
								}
								// An array scope starts in state 3 through the ContainerScope
								// constructor, so no SetState call follows.
								this.scopes.PushScope(1);
								break;
							case 3:
								this.scopes.PopScope();
								break;
							case 4:
								// Property names and string values are escaped according to
								// escape8BitAscii and escapeForwardSlashes, then quoted.
								value = "\"" + JsonDocument.EscapeJsonString(value, this.escape8BitAscii, this.escapeForwardSlashes) + "\":";
								break;
							case 5:
								value = "\"" + JsonDocument.EscapeJsonString(value, this.escape8BitAscii, this.escapeForwardSlashes) + "\"";
								break;
							case 6:
								value = JsonDocument.NormalizeNumber(value);
								break;
							case 7:
								// Only exact lowercase text is accepted; anything else, such as
								// "yes", throws 10232.
								if (!(value.Equals("true")) && !(value.Equals("false")))
								{
										throw new PgpException(10232, "Bool values must be either 'true' or 'false'.");
								}
								break;
							case 8:
								// The given text is ignored and null is always written.
								value = "null";
								break;
							case 9:
								break;
					}

					// After a property name (state 2) the value stays on the same line after one
					// space. Any other token is indented two spaces per open container. Start
					// tokens subtract one because their scope is already pushed, and end tokens
					// are measured after the pop. Every token except the first of a document and a
					// value after a name starts a new line with CRLF. Example: property "a" in the
					// root object is written as CRLF plus two spaces plus "a":.
					if (this.prettyPrint)
					{
							if (state != 2)
							{
									string indent = "";
									int depth = this.scopes.GetDepth();
									if (token == 0 || token == 2)
									{
											depth--;
									}
									for (int level = 0; level < depth; level++)
									{
											indent += "  ";
									}
									value = indent + value;
							}
							else
							{
									value = " " + value;
							}

							switch (state)
							{
									case 0:
									case 2:
									break;
							default:
									value = "\r\n" + value;
									break;
							}

					}
					this.WriteOutput(value);

					// After a value or a closing bracket with no container open, the root value is
					// complete and the state becomes 4. Inside an object that was waiting for a
					// value (state 2), the state returns to 1 so the next property is accepted.
					if (isValue || token == 1 || token == 3)
					{
							if (!(this.scopes.HasScope()))
							{
									this.scopes.SetState(4);
							}
							else if (this.scopes.GetState() == 2)
							{
									this.scopes.SetState(1);
							}
					}

					// A property name leaves its object waiting for a value.
					if (token == 4)
					{
							this.scopes.SetState(2);
					}

					// Scalar values are counted here, while containers were counted when they
					// started, so each item is counted exactly once.
					if (this.scopes.HasScope()) // If it is an array or object
					{
							if (isValue)
							{
									this.scopes.IncrementCount();
							}
					}

					// State 4 means the root value is complete, whether a closed container or a
					// lone top-level scalar such as 42. Output is finished at once, and
					// ValidateAction rejects further writes until ResetState.
					if (this.scopes.GetState() == 4)
					{
							this.CloseOutput();
					}
			}

		/// <summary>
		/// Rejects, always with code 10232, any token that would make malformed JSON in the current
		/// state, and changes nothing. Start takes an opening token or a scalar. An object takes a
		/// property name or its closing brace. A pending property takes a value or an opening
		/// token. An array takes anything except a closing brace or a property name. A completed
		/// document takes nothing.
		/// </summary>
		private void ValidateAction(int state, int token)
			{
					switch (state)
					{
							case 0: // Start
									switch (token)
									{
											case 1:
											case 3:
											case 4:
											throw new PgpException(10232, "Invalid Action: EndObject, EndArray and Property operations are not permitted in the current state.");
									}
									break;
							case 1: // Inside an object
									if (token != 4 && token != 1)
									{
											throw new PgpException(10232, "Invalid Action: Only properties may be written in the current state.");
									}
									break;
							case 2: // After a property name
									switch (token)
									{
											case 1:
											case 3:
											case 4:
											throw new PgpException(10232, "Invalid Action: EndObject, EndArray and Property operations are not allowed in the current state.");
									}
									break;
							case 3: // Inside an array
									if (token == 1 || token == 4)
									{
											throw new PgpException(10232, "Invalid Action: EndObject and Property operations are not allowed in the current state.");
									}
									break;
							case 4: // Document complete
									throw new PgpException(10232, "Invalid Action: Data cannot be written in the current state.");
					}
			}

		/// <summary>
		/// Chooses where the next document goes. A file named by outputFile comes first; it is
		/// opened here, replaces any stream set earlier and is always closed. A SetOutputStream
		/// stream comes next and is closed only if closeOutputAfterProcess is true. Otherwise
		/// outputText is emptied so it holds just this document.
		/// </summary>
		private void OpenOutput()
			{
					if (this.outputStream != null || this.GetLength(this.outputFile) > 0)
					{
							try
							{
									if (this.GetLength(this.outputFile) > 0)
									{
											this.outputStream = new FileOutputStream(this.outputFile);
											this.closeOutput = true;
									}
									else
									{
											this.closeOutput = this.closeOutputAfterProcess;
									}
							}
							catch (System.IO.IOException ex)
							{
									throw new PgpException(305, "Cannot write file \"" + this.outputFile + "\": " + PgpException.GetMessage(ex));
							}
					}
					else
					{
							this.outputText.Length = 0;
					}
			}

		/// <summary>
		/// Every piece of text is first passed to NotifyRawValue for the listener. It is then
		/// encoded with the configured charset and written to the open stream, or appended to
		/// outputText when no stream is open. A write error becomes 305 quoting outputFile, which
		/// is empty for a caller-supplied stream.
		/// </summary>
		private void WriteOutput(string text)
			{
					this.NotifyRawValue(text);

					if (this.outputStream != null)
					{
							try
							{
									this.outputStream.kG(StringHelper.GetBytes(text, this.Configuration.GetCharset()));
							}
							catch (System.IO.IOException ex)
							{
									throw new PgpException(305, "Cannot write file \"" + this.outputFile + "\": " + PgpException.GetMessage(ex));
							}
					}
					else
					{
							this.outputText.Append(text);
					}
			}

		/// <summary>
		/// An IOException from the first stream call is held rather than thrown at once. This lets
		/// the second stream call and the clearing of outputStream still happen when closeOutput is
		/// true. Only then is the held error rethrown as 304. When closeOutput is false, the stream
		/// is kept.
		/// </summary>
		private void CloseOutput()
			{
					System.IO.IOException flushError = null;
					if (this.outputStream != null)
					{
							try
							{
									this.outputStream.hA();
							}
							catch (System.IO.IOException ex)
							{
									flushError = ex;
							}
					}

					if (this.closeOutput && this.outputStream != null)
					{
							try
							{
									this.outputStream.ou();
							}
							catch (System.IO.IOException)
							{
							}
							this.outputStream = null;
					}

					if (flushError != null)
					{
							throw new PgpException(304, PgpException.GetMessage(flushError));
					}
			}
	}

}
