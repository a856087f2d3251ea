/*
 * Declares internal contracts only, with no method bodies: callback sinks that pass codes, names,
 * byte ranges and flag arrays outward, stores and stream sources and sinks keyed by an item index,
 * a bag of connection settings and actions, and key interfaces built from BigIntegerValue
 * accessors. Many sink interfaces extend IBaseWriter2, so each of them also requires
 * ForwardMessage and ForwardBlob. IStreamSink and IStreamSource both extend IByteStore. The key
 * interfaces are assembled from IReadable, IFactory, IGroupProvider and IProvider together with
 * AsymmetricKey or Certificate. Call order, shared state and failure behavior are left to
 * implementers.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Adds one member on top of ISpanReader, so an implementer must satisfy both contracts.
	/// ReadSpanNames returns void and takes a string array the caller allocates, so the array's
	/// length is fixed before the call.
	/// </summary>
	internal interface IArchiveReader : ISpanReader
	{
		void ReadSpanNames(int index, string[] names);
	}

	/// <summary>
	/// WriteBytes and AppendBytes have the same signature, so only their names tell them apart.
	/// WriteMessage has the same (int, string) shape as IKeyWriter2.WriteMessage, so one public
	/// method on a class implementing both would satisfy both.
	/// </summary>
	internal interface IBufferWriter2
	{
		void WriteBytes(byte[] data);

		void AppendBytes(byte[] data);

		void WriteMessage(int code, string text);
	}

	/// <summary>
	/// Shared base of IStreamSink and IStreamSource. Code holding either one can resolve an item
	/// path by index and store or fetch a named byte array through these three members.
	/// </summary>
	internal interface IByteStore
	{
		string GetItemPath(int index);

		void SetBinary(string name, byte[] value);

		byte[] GetBinary(string name);
	}

	/// <summary>
	/// Write-side contract keyed by item index. GetStream takes a create flag that the
	/// IStreamSource version lacks. Selection and an integer result are recorded per index. As an
	/// IByteStore, it also requires GetItemPath, SetBinary and GetBinary.
	/// </summary>
	internal interface IStreamSink : IByteStore
	{
		ByteStream2 GetStream(int index, bool create);

		/// <summary>
		/// Takes the buffer, offset and count in the same order as Stream.Write.
		/// </summary>
		void WriteData(int index, byte[] buffer, int offset, int count);

		void SetOperationResult(int index, int result);

		void SetSelected(int index, bool selected);

		bool IsSelected(int index);
	}

	/// <summary>
	/// Read-side counterpart over IByteStore. GetStream here has no create flag, and GetItemIndex
	/// maps one index to another int. The Is... members are plain bool queries with no matching
	/// setters in this contract.
	/// </summary>
	internal interface IStreamSource : IByteStore
	{
		int GetItemIndex(int index);

		bool IsCreatingArchive();

		bool IsAborted();

		bool IsNewArchive();

		/// <summary>
		/// WriteChunk and ReportProgress share one signature, so a caller that mixes them up gets
		/// no compile-time error.
		/// </summary>
		void WriteChunk(byte[] buffer, int offset, int count);

		void ReportProgress(byte[] buffer, int offset, int count);

		ByteStream2 GetStream(int index);

		bool HasName(int index);

		int GetCompressionLevel(int index);
	}

	/// <summary>
	/// One method with ten positional parameters, several of them adjacent strings or ints. The
	/// compiler cannot catch swapped neighbors, for example category and message, so callers must
	/// follow the declared order exactly.
	/// </summary>
	internal interface ILogEntryWriter
	{
		void Report(int code, string source, int line, string category, string message, string detail, string context, int level, int flags, int count);
	}

	/// <summary>
	/// Both members are keyed by the same int index.
	/// </summary>
	internal interface IIndexWriter2
	{
		void FeedProcessor(int index, string data);

		void FinishProcessor(int index);
	}

	/// <summary>
	/// Combines log-level filtering, progress totals and ranges, toggles and text input and output.
	/// TotalBytes, StartProgress, EndProgress, CacheEnabled and ValidateInput each come as a get
	/// and set pair. The progress methods take bool[] cancel. Arrays are passed by reference, so an
	/// implementation can set an element and the caller sees it after the call returns.
	/// </summary>
	internal interface IConfigStore
	{
		int GetLogLevel();

		void ReportIfLevel(string message, int level);

		long GetTotalBytes();

		void SetTotalBytes(long value);

		int GetStartProgress();

		void SetStartProgress(int value);

		int GetEndProgress();

		void SetEndProgress(int value);

		/// <summary>
		/// Passes the byte count, the current and total counts and a start and end pair in a single
		/// call. The cancel array is this call's only parameter that can carry a value back.
		/// </summary>
		void UpdateProgress(long bytes, int current, int total, int start, int end, bool[] cancel);

		void ReportCurrentProgress(int current, int total, bool[] cancel);

		void ReportByteProgress(long bytes, int percent, bool[] cancel);

		bool GetReadProgressEvent();

		bool GetWriteProgressEvent();

		void SetCacheEnabled(bool value);

		bool GetCacheEnabled();

		bool GetValidateInput();

		void SetValidateInput(bool value);

		void WriteOutput(string text);

		string GetOutputText2();

		void SetInputText(string text);
	}

	/// <summary>
	/// Read takes a buffer and a count but no offset, unlike Stream.Read. ReadByte returns int
	/// rather than byte, so its range is not limited to 0 through 255.
	/// </summary>
	internal interface IReadCounter
	{
		int GetMarkLimit();

		int ReadByte();

		int Read(byte[] buffer, int count);
	}

	/// <summary>
	/// Each member has the same parameter list as its counterpart in IMessageSink: ForwardInfo and
	/// OnInfo, ForwardDetail and OnDetail, ForwardRecord and OnRecord, ForwardBatch and OnBatch,
	/// ForwardSummary and OnSummary, and ForwardClosed and OnClosed.
	/// </summary>
	internal interface IMessageWriter2
	{
		void ForwardInfo(int code, string message);

		void ForwardDetail(string name, string path, string type, string owner, string group, string permissions, string date, int size, int count);

		void ForwardRecord(string name, string path, string type, bool isDirectory, string date, int size, string owner);

		void ForwardBatch(string name, string path, string[] items);

		void ForwardSummary(string name, string path, string type, int size, string date, int count, string owner, string group, string permissions, bool isDirectory);

		void ForwardClosed(string reason);
	}

	/// <summary>
	/// Both members take a TextBuffer and return nothing.
	/// </summary>
	internal interface IEventRelay
	{
		void ReportReadProgress(TextBuffer buffer);

		void ReportWriteProgress(TextBuffer buffer);
	}

	/// <summary>
	/// Write takes a count but no offset. Close carries its own flush flag, separate from the
	/// standalone Flush member.
	/// </summary>
	internal interface IChunkWriter
	{
		void Close(bool flush);

		void Flush();

		void WriteByte(int value);

		void Write(byte[] buffer, int count);
	}

	/// <summary>
	/// As an IBaseWriter2, it also requires ForwardMessage and ForwardBlob.
	/// </summary>
	internal interface INetworkSender : IBaseWriter2
	{
		void OnStatusMessage(int code, string message);

		void OnDataReceived(string host, int port, string data);

		void OnErrorMessage(int code, string message);

		void OnProgress(int percent, string message);

		void OnConnected();

		void OnWarning(int code, string message, string detail);

		/// <summary>
		/// OnCertificateReceived and OnCertificateValidated have identical parameter lists. Their
		/// trusted and accept bools are passed by value, so neither call can return a decision
		/// through them.
		/// </summary>
		void OnCertificateReceived(int code, string subject, int status, byte[] data, bool trusted, bool accept);

		void OnLineReceived(string line, int index, int length);

		void OnPromptRequested(string prompt, int type);

		void OnDataProgress(int sent, int received, int total, int percent);

		void OnCertificateValidated(int code, string subject, int status, byte[] data, bool trusted, bool accept);
	}

	/// <summary>
	/// A single member that takes a long byte count.
	/// </summary>
	internal interface ITimestampSink
	{
		void AdvanceReadProgress(long bytes);
	}

	/// <summary>
	/// RaiseBytes is the only member here with an array an implementation can write back to the
	/// caller.
	/// </summary>
	internal interface IRecordWriter2
	{
		void WriteTokenCode(int code, string token);

		void RaiseFiles(string name, string path, string[] files);

		void RaiseEntry(string name, string value);

		void RaiseItem(string name, string value, string type);

		void RaiseWarning(string message, int code);

		void RaiseError(string message);

		void RaiseBytes(long bytes, int current, int total, bool[] cancel);
	}

	/// <summary>
	/// NotifyRecordDetail has the same parameters as NotifyRecord plus a trailing offset and
	/// length. NotifyDataChanged instead adds an int[] codes array.
	/// </summary>
	internal interface IPacketSender : IBaseWriter2
	{
		void NotifyMessage(int code, string message);

		void NotifyStatus(string name, int code, string message);

		void NotifyProgress(int percent, string message);

		void NotifyWarning(int code, string message);

		void NotifyLog(string message, int level);

		void NotifyError(int code, string message, string detail);

		void NotifyDataChanged(string name, int index, string value, int type, string source, int[] codes);

		void NotifyRecord(string name, int index, string value, int type, string source);

		void NotifyRecordDetail(string name, int index, string value, int type, string source, int offset, int length);
	}

	/// <summary>
	/// WriteDatFile and WriteRaw share one signature, (name, data, offset, count), so only the
	/// method name selects which one runs.
	/// </summary>
	internal interface IStreamBuffer
	{
		void WriteDatFile(string name, byte[] data, int offset, int count);

		bool GetEnabled();

		void WriteRaw(string name, byte[] data, int offset, int count);

		int GetStatus();

		void Report(int code, string message, string detail);
	}

	/// <summary>
	/// RaiseStatusEvent, RaiseRecordEvent and RaiseRecordBytesEvent have the same shapes as
	/// IHeaderWriter2's Notify, Publish and PublishBinary and as IPairWriter2's OnCodeReceived,
	/// OnRecordReceived and OnBinaryReceived.
	/// </summary>
	internal interface IFieldWriter2
	{
		void RaiseStatusEvent(int code, string message);

		void RaiseRecordEvent(string name, string value, string type, string source);

		void RaiseRecordBytesEvent(string name, string value, string type, byte[] data);

		void RaiseDetailEvent(int code, string name, string value);
	}

	/// <summary>
	/// The four Process members share one signature ending in a bool last, so a caller streaming a
	/// payload in pieces passes last on each call. SetCurrentHeaders takes a single string.
	/// </summary>
	internal interface IBlockWriter2
	{
		void ProcessEncryptedData(byte[] data, int offset, int count, bool last);

		void ProcessDecompressedData(byte[] data, int offset, int count, bool last);

		void ProcessVerifiedData(byte[] data, int offset, int count, bool last);

		void ProcessSignedContent(byte[] data, int offset, int count, bool last);

		void SetCurrentHeaders(string headers);
	}

	/// <summary>
	/// FilePath is the first parameter type, and the answer comes back as a bool.
	/// </summary>
	internal interface IPermissionCheck
	{
		bool HasPermission(FilePath token, string permission);
	}

	/// <summary>
	/// The same five shapes recur in IBitmapSink, IFlagWriter and IBitmapReader: (int, bool[]),
	/// (int), (string, int, int, string, bool[]), (string[], bool[]) and (byte[], string, long,
	/// int). The three calls that take bool[] cancel let an implementation write back to the
	/// caller.
	/// </summary>
	internal interface IBitmapWriter
	{
		void WriteFlags(int value, bool[] cancel);

		void WriteCode(int code);

		void WriteEntry(string name, int index, int length, string value, bool[] cancel);

		void WriteNames(string[] names, bool[] cancel);

		void WriteData(byte[] data, string name, long offset, int length);
	}

	/// <summary>
	/// WriteKey and WriteSecret each take a whole byte array, with no offset or count.
	/// </summary>
	internal interface IKeyWriter2
	{
		void WriteKey(byte[] key);

		void WriteSecret(byte[] secret);

		void WriteMessage(int code, string message);
	}

	/// <summary>
	/// Same shapes as IBitmapWriter, plus OnIndexedNames, whose (int, string[]) list matches
	/// IArchiveReader.ReadSpanNames.
	/// </summary>
	internal interface IBitmapSink
	{
		void OnFlags(int value, bool[] cancel);

		void OnCode(int code);

		void OnEntry(string name, int index, int length, string value, bool[] cancel);

		void OnNames(string[] names, bool[] cancel);

		void OnIndexedNames(int index, string[] names);

		void OnData(byte[] data, string name, long offset, int length);
	}

	/// <summary>
	/// HasValue is separate from GetValue. The contract does not say what GetValue returns when
	/// HasValue is false, so callers should check HasValue first.
	/// </summary>
	internal interface IValueHolder
	{
		object GetValue();

		bool HasValue();
	}

	/// <summary>
	/// Extends ICryptoTransform and IDisposable. Implementers must also provide TransformBlock,
	/// TransformFinalBlock, InputBlockSize, OutputBlockSize, CanTransformMultipleBlocks,
	/// CanReuseTransform and Dispose. GetTag and SetAdditionalData are the only members added on
	/// top.
	/// </summary>
	internal interface ICryptoStream : ICryptoTransform, IDisposable
	{
		byte[] GetTag();

		void SetAdditionalData(byte[] data);
	}

	/// <summary>
	/// The three Write overloads differ in their parameter lists: (int, string), a seven-parameter
	/// form starting with int, and a six-parameter form starting with byte[]. Overload resolution
	/// picks among them from the argument count and types.
	/// </summary>
	internal interface IOverloadedWriter
	{
		void Write(int code, string text);

		void Write(int code, string name, string value, bool flag, string type, string source, string target);

		void WriteCodes(int first, int second);

		void Write(byte[] data, string name, byte[] extra, string type, int offset, int count);
	}

	/// <summary>
	/// Connection settings and actions behind one interface. Most settings are get and set pairs.
	/// There are two separate keep-alive pairs, GetKeepAlive2 with SetKeepAlive and GetKeepAlive
	/// with ApplyKeepAlive, and nothing in the contract ties them together. IsConnected,
	/// GetMessageTag and GetFilter have no setters here.
	/// </summary>
	internal interface IPropertyBag
	{
		/// <summary>
		/// The socket is typed as object, so callers need a cast to use any member beyond object's
		/// own.
		/// </summary>
		object GetSocket();

		void ReplaceSocket(object socket);

		string GetLocalHost();

		void SetLocalHost(string host);

		int GetLocalPort();

		void SetLocalPort(int port);

		string GetRemoteHost();

		void SetRemoteHost(string host);

		int GetRemotePort();

		void SetRemotePort(int port);

		bool IsConnected();

		bool GetReadBlocked();

		void SetReadBlocked(bool value);

		bool GetBlocking();

		void SetBlocking(bool value);

		/// <summary>
		/// The idle timeout is a long in ticks, while SetLingerTime takes int seconds. Mixing the
		/// two units compiles without complaint.
		/// </summary>
		long GetIdleTimeoutTicks();

		void SetIdleTimeoutTicks(long ticks);

		bool GetKeepAlive2();

		void SetKeepAlive(bool value);

		bool GetSending();

		void SetSending(bool value);

		bool GetIPv6Enabled();

		void SetIPv6Enabled(bool value);

		int GetIPVersion();

		void SetIPVersion(int version);

		bool GetEchoEnabled();

		void SetEchoEnabled(bool value);

		int GetBufferLimit();

		void SetBufferLimit(int limit);

		bool GetWriteBlocked();

		void SetWriteBlocked(bool value);

		bool GetLinger();

		void SetLinger(bool value);

		int GetLingerTime();

		void SetLingerTime(int seconds);

		bool GetOutOfBandInline();

		void SetOutOfBandInline(bool value);

		bool GetDebug();

		void SetDebug(bool value);

		bool GetKeepAlive();

		void ApplyKeepAlive(bool value);

		int GetKeepAliveTime();

		void SetKeepAliveTime(int time);

		int GetKeepAliveInterval();

		void SetKeepAliveInterval(int interval);

		/// <summary>
		/// The receive buffer is read through GetReceiveBufferSetting and changed through
		/// ApplyReceiveBufferSize, so the pair does not follow the Get/Set naming of its neighbors.
		/// </summary>
		int GetReceiveBufferSetting();

		void ApplyReceiveBufferSize(int size);

		int GetSendBufferSize();

		void SetSendBufferSize(int size);

		byte[] GetDelimiter();

		void SetDelimiter(byte[] delimiter);

		int GetReceiveLimit();

		void SetReceiveLimit(int limit);

		bool GetConnectPending();

		void SetConnectPending(bool value);

		bool GetPaused();

		void SetPaused(bool value);

		bool GetDiscarding();

		void SetDiscarding(bool value);

		bool GetFlushRequested();

		void SetFlushRequested(bool value);

		bool GetDataAvailable();

		void SetDataAvailable(bool value);

		void Flush();

		void SetAutoProcess(bool value);

		void ConnectOrDisconnect(bool connect, bool wait);

		void SendUrgentData(byte[] data);

		void SendRange(byte[] data, int offset, int count);

		void SendWithFlags(byte[] data, int offset, int count, int flags);

		int GetMessageTag();

		void SendBytes(byte[] data);

		/// <summary>
		/// DetachFilter takes no argument. AttachFilter and GetFilter both use IConnectionState.
		/// </summary>
		void DetachFilter();

		void AttachFilter(IConnectionState filter);

		IConnectionState GetFilter();

		void OnReadable();

		/// <summary>
		/// NotifyError, NotifyClosed and ReportError all take a PgpException.
		/// </summary>
		void NotifyError(PgpException error);

		void NotifyClosed(PgpException error);

		void NotifyLine(byte[] line, bool complete);

		void ReportError(PgpException error);

		void NotifyConnected();

		void NotifyMessage(int code, byte[] data);
	}

	/// <summary>
	/// As an IBaseWriter2, it also requires ForwardMessage and ForwardBlob.
	/// </summary>
	internal interface IFileEventSink : IBaseWriter2
	{
		void OnTokenReceived(string token);

		void OnTokenValidated(string token);

		void OnCredentialsChanged(string user, string password, string domain, bool persist);

		void OnErrorRaised(int code, string message);

		void OnMessageSent(string message);

		void OnSessionUpdated(string id, string user, string state, bool active);
	}

	internal interface ITextWriter
	{
		void RaiseKeyEvent(int code, string key);
	}

	internal interface INameSink
	{
		void NotifyCode(int code, string text);

		void NotifyStatus(string name, string status, int code);

		void NotifyProgress(string name, string status, int percent);

		void NotifyDetail(string name, string detail);

		void NotifyMessage(string name, string message);
	}

	/// <summary>
	/// NotifyFullElement takes ten positional parameters, eight of them strings after depth, so
	/// argument order is the only thing telling prefix, localName, ns and the rest apart.
	/// </summary>
	internal interface IFieldSink
	{
		void NotifyPi(string target, string data);

		void NotifyFullElement(int depth, string prefix, string localName, string ns, string name, string value, string type, string baseUri, string lang, string text);
	}

	/// <summary>
	/// Builds on IPayloadEncoder. Many members report an outcome as a success bool followed by
	/// parallel int[] codes and string[] messages. The types do not require those arrays to have
	/// equal length.
	/// </summary>
	internal interface IQueryWriter : IPayloadEncoder
	{
		void RaiseValueSet(string name, int index, string value);

		void RaiseAttributeSet(string name, int index, string attribute, string value);

		void RaiseAttributeRemoved(string name, int index, string attribute);

		void RaiseEntryListed(string name, string path, string type, string[] values);

		void RaiseSubjectCreated(string name, string subject, string issuer, bool success, int[] codes, string[] messages);

		void RaiseKeyPairGenerated(string name, string algorithm, bool success, int[] codes, string[] messages);

		void RaiseCertificateImported(string name, string subject, string issuer, bool success, string[] items, string[] values, int[] codes, string[] messages);

		void RaiseRecordUpdated(string name, string id, bool success, int[] codes, string[] messages);

		void RaiseRecordRemoved(string name, string id, bool success, int[] codes, string[] messages);

		void RaiseSignatureCompleted(string name, string id, long size, bool success, string[] items, int[] codes, string[] messages);

		void RaiseDataImported(string name, string id, bool success, string[] items, int[] codes, string[] messages);

		void RaiseDataExported(string name, string id, bool success, string[] items, int[] codes, string[] messages);

		void RaiseItemAdded(string name, string id, string value, bool success, int[] codes, string[] messages);

		void RaiseBundleSaved(string name, string id, long size, bool success, bool signed, bool encrypted, string[] items, int[] codes, string[] messages);

		/// <summary>
		/// The only member here with a bool[] flags argument besides RaiseFlagsChanged. Either can
		/// receive values written into that array by the implementation.
		/// </summary>
		void RaiseKeyFileWritten(string name, string path, int format, string user, string password, string[] items, string[] values, bool[] flags);

		void RaiseEntryDeleted(string name);

		void RaiseLabelCleared(string name);

		void RaiseFlagsChanged(string name, int value, bool[] flags);

		void RaiseTagAssigned(string name, string tag, int value);

		void RaiseSealedPayload(string name, string id, int type, long size, byte[] data);

		void RaiseCounterAdvanced(string name, string id, int current, int total, string status);
	}

	/// <summary>
	/// RaiseTransferEvent pairs a long position with an int length and a last flag, so the position
	/// can exceed int range while each slice length cannot.
	/// </summary>
	internal interface IRecordSender : IBaseWriter2
	{
		void RaiseStatusEvent(string name, int code, string message);

		void RaiseTextPairEvent(string name, string value);

		void RaiseProgressEvent(int code, string message, int percent);

		void RaiseDataEvent(int code, string data);

		void RaiseCountEvent(int count);

		void RaiseTransferEvent(int index, long position, int length, byte[] data, bool last);

		void RaiseCodeEvent(int code);

		void RaiseCodeTextEvent(int code, string text);
	}

	internal interface IOffsetWriter
	{
		void RaiseMessage(int code, string message);

		void RaiseCode(int code);
	}

	internal interface IPathWriter2
	{
		void ForwardNotice(int code, string message);

		void ForwardPayload(int code, string data);

		void ForwardFault(int code, string message, string detail);
	}

	/// <summary>
	/// OnAnswerReceived ends with bool[] accept, through which the implementation can pass a
	/// decision back to the caller.
	/// </summary>
	internal interface IRowWriter
	{
		void OnStatus(int code, string message);

		void OnMessage(int code, string message, int level, string detail, bool last);

		void OnAnswerReceived(string name, int type, byte[] data, string value, string source, string target, bool[] accept);

		void OnQuestion(string name, int type, string value);
	}

	/// <summary>
	/// The two Notify overloads are told apart by argument count: two parameters or eight.
	/// </summary>
	internal interface IOverloadedSink
	{
		void Notify(int code, string message);

		void Notify(int code, string name, string value, int index, int length, int flags, string type, bool last);
	}

	/// <summary>
	/// ReportEnvelope has exactly the same parameter list as the inherited
	/// IBaseWriter2.ForwardBlob. SendChunk and ReceiveChunk also share one signature.
	/// </summary>
	internal interface IChunkSender : IBaseWriter2
	{
		void SendChunk(byte[] data, int offset, int count);

		void ReceiveChunk(byte[] data, int offset, int count);

		void Begin();

		void End();

		void ReportStatus(int code, string message);

		void ReportEnvelope(byte[] data, string name, string type, string source, bool[] accept);
	}

	internal interface IRemoteWriter : IBaseWriter2
	{
		void NotifyStatus(string name, int code, string message);

		void NotifyTextPair(string name, string value);

		void NotifyTriple(string name, string value, string type);

		void NotifyDetails(string name, string value, string detail);

		void NotifyFullMessage(string from, string to, string subject, string date, string id, long size);

		void NotifyEnvelope(string id, long size, string from, string to, string cc, string subject, string date, string messageId, string flags);

		void NotifyIndexedText(int index, string text);

		void NotifyCount(int count);

		void NotifyProgress(int index, long position, int length, string status);

		void NotifyCode(int code);

		void NotifyNamedValue(int code, string value);

		void NotifyFlags(string name, bool[] flags);
	}

	/// <summary>
	/// EnterState and LeaveState take a state string each. OnDocumentStart and ResetDocument take
	/// nothing.
	/// </summary>
	internal interface ISignalWriter
	{
		void SetCurrentValue(string value);

		void LeaveState(string state);

		void WriteTokenCode(int code, string token);

		void OnTagStart(string tag);

		void EnterState(string state);

		void OnDocumentStart();

		void ResetDocument();
	}

	/// <summary>
	/// OnFullRecordReceived takes ten parameters, nine of them strings after the code, so callers
	/// must match the declared order.
	/// </summary>
	internal interface IRecordRelay : IBaseWriter2
	{
		void OnStatusChanged(int code, string status);

		void OnProgress(string name, int percent, string message);

		void OnDataReceived(int code, string data);

		void OnNameValueReceived(string name, string value);

		void OnFlagsReceived(string name, bool[] flags);

		void OnDetailedReceived(string name, string value, string type, string source, string target, bool flag);

		void OnNamedNumberReceived(string name, int value, string text);

		void OnTripleReceived(int code, string name, string value);

		void OnNumberReceived(int value);

		void OnLargeDataReceived(int index, long position, int length, byte[] data);

		void OnCodeReceived(int code);

		void OnMessageReceived(int code, string message);

		void OnPairReceived(string name, string value);

		void OnFullRecordReceived(int code, string id, string name, string value, string type, string source, string target, string owner, string date, string status);
	}

	/// <summary>
	/// Base of many sink interfaces in this document. In ForwardBlob, the bool[] accept array is
	/// the one argument an implementation can change and have the caller observe after the call.
	/// </summary>
	internal interface IBaseWriter2
	{
		void ForwardMessage(string message);

		void ForwardBlob(byte[] data, string name, string type, string source, bool[] accept);
	}

	/// <summary>
	/// Same parameter order as Stream.Write: buffer, offset, count.
	/// </summary>
	internal interface IBufferSink
	{
		void Write(byte[] buffer, int offset, int count);
	}

	/// <summary>
	/// The SSL provider, cipher strength, enabled protocols, security flags, active state and
	/// server certificate come as set and get pairs. GetSslClientMode and GetUseDefaultCredentials
	/// have no setter in this contract.
	/// </summary>
	internal interface IScopeHolder
	{
		void SetSslProvider(string provider);

		string GetSslProvider();

		void SetSslCipherStrength(int strength);

		int GetSslCipherStrength();

		void SetSslEnabledProtocols(int protocols);

		int GetSslEnabledProtocols();

		void SetSslSecurityFlags(int flags);

		int GetSslSecurityFlags();

		void SetActive(bool active);

		bool IsActive();

		bool GetSslClientMode();

		bool GetUseDefaultCredentials();

		void SetServerCertificate(CertificateManager2 certificate);

		CertificateManager2 GetServerCertificate();
	}

	/// <summary>
	/// Built on IPayloadEncoder. Every member here has the same signature as the matching member of
	/// IRecordBatch: NotifyTextInt and OnTextInt, NotifyBoolArray and OnBoolArray, and so on
	/// through NotifyString and OnString.
	/// </summary>
	internal interface IRecordNotifier : IPayloadEncoder
	{
		void NotifyTextInt(string name, int value, string text);

		void NotifyBoolArray(string name, int value, bool[] flags);

		void NotifyBytesBool(string name, byte[] data, bool flag);

		void NotifyIntText(string name, int value, string text);

		void NotifyIntTextAlt(string name, int value, string text);

		void NotifyString(string value);
	}

	/// <summary>
	/// Every member is keyed by an int index.
	/// </summary>
	internal interface IBlobWriter
	{
		void NotifyItemRemoved(int index);

		void NotifyValueChanged(int index, string value);

		void NotifyBlobChanged(int index, string name, byte[] data);
	}

	/// <summary>
	/// As an IBaseWriter2, it also requires ForwardMessage and ForwardBlob. SendCode and
	/// SendMessage share the (int, string) shape.
	/// </summary>
	internal interface IItemSender : IBaseWriter2
	{
		void SendCode(int code, string text);

		void SendNamedValue(string name, int value, string text);

		void SendText(int index, string text);

		void SendPair(string name, string value);

		void SendFlags(string name, bool[] flags);

		void SendRecord(string name, string value, string type, string source, string target, bool flag);

		void SendLabeled(string label, int value, string text);

		void SendIndex(int index);

		void SendRange(int index, long position, int length);

		void SendCount(int count);

		void SendMessage(int code, string message);

		void SendTriple(int code, string name, string value);
	}

	/// <summary>
	/// WriteCount is the only member here that returns a value. OnTimeout takes the same
	/// PgpException type used by IPropertyBag's error callbacks.
	/// </summary>
	internal interface IStreamCodec
	{
		int WriteCount(byte[] data, int offset, int count);

		void SendTagged(byte[] data, int offset, int count, int tag, int flags);

		void SendTag(byte[] tag);

		void OnTimeout(PgpException error);

		void OnFlushComplete();

		void SetFilterDetach(bool detach);

		void PumpLoop();
	}

	/// <summary>
	/// OnServerResponse and OnServerError share the (int, string) shape, so only the method name
	/// distinguishes a response from an error.
	/// </summary>
	internal interface IItemWriter : IBaseWriter2
	{
		void OnLogMessage(string name, int level, string message);

		void OnServerResponse(int code, string response);

		void OnServerError(int code, string message);

		void OnResponseCode(int code);

		void OnBytesTransferred(int index, long bytes, int percent);

		void OnProgressChanged(int percent);
	}

	/// <summary>
	/// OnStartTransfer takes a count, OnTransfer an index, long position and length, and
	/// OnEndTransfer an index. A transfer is therefore described by index across the three calls.
	/// </summary>
	internal interface IRowSender : IBaseWriter2
	{
		void OnConnectionStatus(string name, int code, string message);

		void OnExpand(string name);

		void OnError(int code, string text);

		void OnEndTransfer(int index);

		void OnTransfer(int index, long position, int length);

		void OnStartTransfer(int count);

		void OnProtocolTrail(int code, string message);
	}

	/// <summary>
	/// ForwardCount, WriteTokenCode, ForwardLimit and ForwardChunk match IDataWriter's signatures.
	/// Because this interface declares them itself rather than extending IDataWriter, an
	/// IEntryNotifier cannot be passed where an IDataWriter is expected.
	/// </summary>
	internal interface IEntryNotifier : IBaseWriter2
	{
		void OnMessage(string name, int code, string message);

		void NotifyTransfer(string name, string path, bool upload, long size, string status);

		void OnReplyText(int code, string reply);

		void ForwardLimit(int limit);

		void ForwardChunk(int index, long position, int length, byte[] data);

		void ForwardCount(int count);

		void WriteTokenCode(int code, string token);
	}

	/// <summary>
	/// Repeats the same four IDataWriter-shaped members as IEntryNotifier without extending
	/// IDataWriter. The permission flags arrive as bool[], which an implementation could also write
	/// to.
	/// </summary>
	internal interface IEntrySink : IBaseWriter2
	{
		void OnProgress(int percent, string message);

		void OnMessage(string name, int code, string message);

		void OnWarning(int code, string message);

		void ForwardCount(int count);

		void WriteTokenCode(int code, string token);

		void OnNameResolved(string name, string address);

		void OnFileTransferred(int code, string source, string target);

		void OnPermissionsChanged(string name, bool[] flags);

		void OnHandshakeCompleted(string name, string protocol, string cipher, string hash, string exchange, bool success);

		void OnDirectoryListed(string path, int count, string listing);

		void ForwardLimit(int limit);

		void ForwardChunk(int index, long position, int length, byte[] data);
	}

	/// <summary>
	/// NotifyMessage, NotifyCode and NotifyEvent all take (int, string), so a swapped call still
	/// compiles.
	/// </summary>
	internal interface IFolderWriter : IBaseWriter2
	{
		void NotifyMessage(int code, string message);

		void NotifyFailure(string name, int code, string message);

		void NotifyDataReceived(byte[] data, bool last);

		void NotifyCode(int code, string text);

		void NotifyEvent(int code, string text);

		void NotifyClosed();
	}

	/// <summary>
	/// Has the same members as ILifecycle under Notify names. Numbers and booleans are passed as
	/// strings, so any parsing falls to the implementer.
	/// </summary>
	internal interface ISimpleWriter
	{
		void NotifyIndexedValue(int index, string value);

		void NotifyString(string value);

		void NotifyPropertyName(string name);

		void NotifyNumber(string value);

		void NotifyRaw(string value);

		void NotifyBoolean(string value);

		void NotifyEndObject();

		void NotifyNull();
	}

	/// <summary>
	/// UpdateRange takes a slice by offset and count. The results are read back separately, as a
	/// byte array and as a long.
	/// </summary>
	internal interface IStreamReader
	{
		void UpdateRange(byte[] data, int offset, int count);

		byte[] GetHashBytes();

		long GetCrcValue();
	}

	/// <summary>
	/// OnBind, OnUnbind, OnInfo, OnDebug and OnError all share (int, string). OnResult is the only
	/// member with a writable bool[] cancel.
	/// </summary>
	internal interface IItemRelay : IBaseWriter2
	{
		void OnError(int code, string message);

		void OnWarning(string name, int code, string message);

		void OnInfo(int code, string message);

		void OnDebug(int code, string message);

		void OnWarningDetail(int code, string message, int level, string detail);

		void OnMessageDetail(int code, string message, int level, string detail);

		void OnResponse(int code, string message, string detail);

		void OnResult(int code, string message, int count, string detail, bool[] cancel);

		void OnBind(int code, string message);

		void OnUnbind(int code, string message);

		void OnBinaryResponse(int code, string message, int type, string name, string value, byte[] data);

		void OnMessage(string name, string value, string type);

		void OnCertificate(string subject, string issuer, string serial, string thumbprint, string status);

		void OnSearchEntry(string name, string value, string type, int index, string path);
	}

	/// <summary>
	/// An implementer supplies GetPoint here, GetCurveParameters from IProvider and Encode from
	/// IReadable, plus whatever Certificate requires.
	/// </summary>
	internal interface IExtendedSource : Certificate, IReadable, IProvider
	{
		EcPoint GetPoint();
	}

	internal interface IProvider
	{
		EcDomainParameters GetCurveParameters();
	}

	/// <summary>
	/// The private-side counterpart of IExtendedSource. It swaps Certificate for AsymmetricKey and
	/// GetPoint for GetPrivateValue, and keeps IReadable and IProvider.
	/// </summary>
	internal interface IExtendedProvider : AsymmetricKey, IReadable, IProvider
	{
		BigIntegerValue GetPrivateValue();
	}

	internal interface ICounter2
	{
		int BitLength();
	}

	/// <summary>
	/// WriteTransactionField returns a bool, while OnData returns nothing.
	/// </summary>
	internal interface IAccessChecker
	{
		bool WriteTransactionField(TextBuffer2 buffer, string name);

		void OnData(string name, byte[] data);
	}

	/// <summary>
	/// As an IBaseWriter2, it also requires ForwardMessage and ForwardBlob. RaiseMessageEvent and
	/// RaiseErrorEvent share (int, string).
	/// </summary>
	internal interface ISinkWriter : IBaseWriter2
	{
		void RaiseHeaderEvent(int code, string header);

		void RaiseStatusEvent(string name, int code, string message);

		void RaiseMessageEvent(int code, string message);

		void RaiseProgressEvent(int percent);

		void RaiseErrorEvent(int code, string message);

		void RaiseLogEvent(string name, string message);

		void RaiseDataEvent(int code, string name, string value);

		void RaiseFlagsEvent(string name, bool[] flags);

		void RaiseDetailsEvent(string name, string value, string type, string source, string target, bool flag);

		void RaiseCodeEvent(int code);

		void RaiseNumberEvent(string name, int value, string text);

		void RaiseBlockEvent(int index, long position, int length, byte[] data);
	}

	/// <summary>
	/// RaiseBlockReceived takes an offset and count after the strings, while RaiseDataFlagged takes
	/// a single bool in those positions.
	/// </summary>
	internal interface IBlockSink
	{
		void RaiseBlockReceived(byte[] data, string name, string type, string source, int offset, int count);

		void RaiseDataFlagged(byte[] data, string name, string type, string source, bool flag);

		void RaiseRecordAdded(string name, int index, string value, int type);

		void RaiseStatusText(int code, string text);

		void RaiseMessage(string message);

		void RaiseItemAdded(int index, string name, string value);
	}

	internal interface IFactory
	{
		BigIntegerValue Modulus();
	}

	/// <summary>
	/// IValueProvider already brings in AsymmetricKey, IReadable and IFactory, so listing them
	/// again adds nothing. An implementer ends up supplying Encode, Modulus, PublicExponent and the
	/// six accessors below, eight BigIntegerValue accessors in all.
	/// </summary>
	internal interface IFullProvider : IValueProvider, AsymmetricKey, IReadable, IFactory
	{
		BigIntegerValue PrivateExponent();

		BigIntegerValue Prime1();

		BigIntegerValue Prime2();

		BigIntegerValue Exponent1();

		BigIntegerValue Exponent2();

		BigIntegerValue Coefficient();
	}

	internal interface IReadable
	{
		byte[] Encode();
	}

	/// <summary>
	/// Three BigIntegerValue accessors. IGroupProvider.Parameters returns this interface, and both
	/// IContainer and IRecordProvider reach it that way.
	/// </summary>
	internal interface IGroupFactory
	{
		BigIntegerValue Prime();

		BigIntegerValue Subprime();

		BigIntegerValue Generator();
	}

	/// <summary>
	/// Pairs with IRecordProvider. Both expose the same IGroupProvider parameters, and this side
	/// adds PublicValue on top of Certificate.
	/// </summary>
	internal interface IContainer : IGroupProvider, Certificate, IReadable
	{
		BigIntegerValue PublicValue();
	}

	/// <summary>
	/// IItemProvider declares a PublicExponent with the same signature. A class implementing both
	/// can satisfy both with one public method.
	/// </summary>
	internal interface IValueProvider : AsymmetricKey, IReadable, IFactory
	{
		BigIntegerValue PublicExponent();
	}

	internal interface IRecordProvider : IGroupProvider, AsymmetricKey, IReadable
	{
		BigIntegerValue PrivateValue();
	}

	internal interface IGroupProvider
	{
		IGroupFactory Parameters();
	}

	/// <summary>
	/// Same members as IValueProvider, but built on Certificate instead of AsymmetricKey. An object
	/// implementing only one of the two cannot be used as the other.
	/// </summary>
	internal interface IItemProvider : Certificate, IReadable, IFactory
	{
		BigIntegerValue PublicExponent();
	}

	internal interface IBlockWriterExt : IDataWriter, IBaseWriter2
	{
		void ReportBits(int current, int total, bool[] cancel);

		void NotifyTransfer(string name, string path, string type, int code, string user, long size, int mode, string date, string owner, bool isDirectory);

		void NotifyEntry(string name, string path, string type, string owner, int size, int mode, string date);
	}

	/// <summary>
	/// IBlockRelay already extends IDataWriter and IBaseWriter2, so the extra bases change nothing.
	/// IBlockHandler, IBlockProcessor and IBlockStream declare identical members, yet as separate
	/// types none of them can stand in for another.
	/// </summary>
	internal interface IBlockReader : IBlockRelay, IDataWriter, IBaseWriter2
	{
		void ReportBits(int current, int total, bool[] cancel);

		void ReportMetadata(int code, string name, string path, long size, string type, string owner, string date);
	}

	/// <summary>
	/// NotifyProgress carries the current and total as longs, while NotifyData uses an int length
	/// with a long position.
	/// </summary>
	internal interface IRangeWriter2 : IBaseWriter2
	{
		void NotifyTransfer(string name, bool upload, long size, string status);

		void NotifyStatus(int status);

		void WriteTokenCode(int code, string token);

		void NotifyError(int code, string message, string detail);

		void NotifyProgress(int index, long current, long total, int percent);

		void NotifyState(int state);

		void NotifyData(int index, long position, int length, byte[] data);
	}

	/// <summary>
	/// ForwardValue has ten positional parameters, including two longs, created and modified, side
	/// by side that the compiler cannot tell apart.
	/// </summary>
	internal interface IStatisticsWriter : IDataWriter, IBaseWriter2
	{
		void ForwardValue(string name, string path, int type, long size, long created, long modified, string owner, string group, string permissions, int count);
	}

	/// <summary>
	/// ForwardEntry ends with two bools, isDirectory and isLink, in that order.
	/// </summary>
	internal interface IBlockRelay : IDataWriter, IBaseWriter2
	{
		void ForwardLink(string name, string path, string target, string type);

		void ReportIgnored(string name, string reason);

		void ForwardEntry(string name, string path, long size, string type, string owner, string group, string permissions, string date, bool isDirectory, bool isLink);

		void ForwardFolder(string path);
	}

	/// <summary>
	/// Base of the Block, Batch, Meta, Stamped and Statistics writers. ForwardRange uses long
	/// current and total with an int percent.
	/// </summary>
	internal interface IDataWriter : IBaseWriter2
	{
		void ForwardCount(int count);

		void WriteTokenCode(int code, string token);

		void ReportPair(string name, string value);

		void ForwardTriple(int code, string name, string value);

		void ForwardRange(int index, long current, long total, int percent);

		void ForwardLimit(int limit);

		void ForwardChunk(int index, long position, int length, byte[] data);
	}

	internal interface IBlockHandler : IBlockRelay, IDataWriter, IBaseWriter2
	{
		void ReportBits(int current, int total, bool[] cancel);

		void ReportMetadata(int code, string name, string path, long size, string type, string owner, string date);
	}

	/// <summary>
	/// ForwardNormalizedName takes ten parameters, and its int mode sits between owner and group.
	/// </summary>
	internal interface IBatchWriter : IDataWriter, IBaseWriter2
	{
		void OnSessionOpened(string host, string user, bool secure, string banner, int port);

		void ReportBits(int current, int total, bool[] cancel);

		void OnTransferStarted(string name, int index, int count, string source, string target, bool upload);

		void ForwardNormalizedName(string name, string path, string type, string owner, int mode, string group, string permissions, string date, long size, bool isDirectory);

		void OnFileListed(string name, string path, string type, bool isDirectory, int index, int count);
	}

	internal interface IBlockProcessor : IBlockRelay, IDataWriter, IBaseWriter2
	{
		void ReportBits(int current, int total, bool[] cancel);

		void ReportMetadata(int code, string name, string path, long size, string type, string owner, string date);
	}

	internal interface IBlockStream : IBlockRelay, IDataWriter, IBaseWriter2
	{
		void ReportBits(int current, int total, bool[] cancel);

		void ReportMetadata(int code, string name, string path, long size, string type, string owner, string date);
	}

	/// <summary>
	/// OnAuthenticationEvent takes ten parameters, including a long timestamp and a trailing
	/// success bool.
	/// </summary>
	internal interface IMetaWriter : IDataWriter, IBaseWriter2
	{
		void OnConnectionInfo(string host, string user, string protocol, int port, string cipher, string banner);

		void ReportBits(int current, int total, bool[] cancel);

		void OnAuthenticationEvent(string user, string method, string host, string key, int code, string status, string detail, long timestamp, string message, bool success);
	}

	/// <summary>
	/// ForwardEntryItem passes created and modified as strings, unlike the long values in
	/// IStatisticsWriter.ForwardValue.
	/// </summary>
	internal interface IStampedWriter : IDataWriter, IBaseWriter2
	{
		void ReportBits(int current, int total, bool[] cancel);

		void ReportEntryEvent(string name, string path, int code, string type, string owner, string date);

		void ForwardEntryItem(string name, string path, string type, int mode, string owner, string group, long size, string created, string modified, string permissions, bool isDirectory, string target);
	}
}
