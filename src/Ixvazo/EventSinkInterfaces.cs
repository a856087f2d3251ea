/*
 * Declares void callback contracts with no bodies and no base interfaces. Several repeat the
 * shapes of sender interfaces declared alongside: ILifecycle matches ISimpleWriter, IMessageSink
 * matches IMessageWriter2, IIdWriter matches IPathWriter2, and IFlagWriter and IBitmapReader match
 * IBitmapWriter. Array parameters such as bool[] cancel and bool[] accept let an implementation
 * set elements the caller can read after the call returns.
 */
namespace Ixvazo
{
	/// <summary>
	/// OnStatus and OnProgress share the (string, string) shape, as do OnError and OnDiagnostic's
	/// leading strings. Argument order is the only guard.
	/// </summary>
	internal interface INameWriter
	{
		void OnError(string source, string message, int code);

		void OnMessage(int code, string message);

		void OnDiagnostic(string source, string message, int level);

		void OnStatus(string name, string value);

		void OnProgress(string name, string value);
	}

	/// <summary>
	/// Same five shapes as IBitmapWriter. OnBlockStart, OnNamedValue and OnNames carry a writable
	/// cancel array.
	/// </summary>
	internal interface IFlagWriter
	{
		void OnBlockStart(int size, bool[] cancel);

		void OnIndent(int level);

		void OnNamedValue(string name, int index, int length, string value, bool[] cancel);

		void OnNames(string[] names, bool[] cancel);

		void OnBinaryValue(byte[] data, string name, long offset, int length);
	}

	/// <summary>
	/// Numbers and booleans arrive as strings, so conversion is up to the implementer.
	/// </summary>
	internal interface ILifecycle
	{
		void OnString(string value);

		void OnNull();

		void OnPropertyName(string name);

		void OnIndexedValue(int index, string value);

		void OnNumber(string value);

		void OnBoolean(string value);

		void OnEndObject();

		void OnRaw(string value);
	}

	/// <summary>
	/// OnInfo, OnRecord, OnBatch, OnDetail, OnClosed and OnSummary match IMessageWriter2's Forward
	/// members parameter for parameter.
	/// </summary>
	internal interface IMessageSink
	{
		void OnInfo(int code, string message);

		void OnRecord(string name, string path, string type, bool isDirectory, string date, int size, string owner);

		void OnBatch(string name, string path, string[] items);

		void OnDetail(string name, string path, string type, string owner, string group, string permissions, string date, int size, int count);

		void OnClosed(string reason);

		void OnSummary(string name, string path, string type, int size, string date, int count, string owner, string group, string permissions, bool isDirectory);
	}

	/// <summary>
	/// OnNotice, OnFault and OnPayload match IPathWriter2's ForwardNotice, ForwardFault and
	/// ForwardPayload.
	/// </summary>
	internal interface IIdWriter
	{
		void OnNotice(int code, string message);

		void OnFault(int code, string message, string detail);

		void OnPayload(int code, string data);
	}

	/// <summary>
	/// OnBinaryEntry has the same parameter list as IBaseWriter2.ForwardBlob, ending in a writable
	/// accept array. OnFieldInt, OnLabel and OnKey all share (int, string).
	/// </summary>
	internal interface IRecordSink
	{
		void OnFieldInt(int code, string text);

		void OnNamedValue(string name, int value, string text);

		void OnLabel(int code, string label);

		void OnCount(int count);

		void OnKey(int code, string key);

		void OnPair(string name, string value);

		void OnTriple(int code, string name, string value);

		void OnFlags(string name, bool[] flags);

		void OnFullEntry(string name, string value, string type, string source, string target, bool flag);

		void OnBinaryEntry(byte[] data, string name, string type, string source, bool[] accept);

		void OnMarker(string marker);

		void OnIndex(int index);

		void OnSpan(string name, int length, string text);

		void OnSequence(int index, long position, int length, byte[] data);
	}

	/// <summary>
	/// Its first six members match IRecordNotifier's Notify members. OnBlob and OnStrings add
	/// writable or parallel arrays on top.
	/// </summary>
	internal interface IRecordBatch
	{
		void OnTextInt(string name, int value, string text);

		void OnBoolArray(string name, int value, bool[] flags);

		void OnBytesBool(string name, byte[] data, bool flag);

		void OnIntText(string name, int value, string text);

		void OnIntTextAlt(string name, int value, string text);

		void OnString(string value);

		void OnBlob(string name, byte[] data, string type, string source, string target, bool[] accept);

		void OnStrings(string name, string path, string type, int[] codes, string[] names, string[] values, string[] types);

		void OnPair(string name, string value);
	}

	/// <summary>
	/// OnIdText, OnIdTextB and OnIdTextC share one signature, so only the member name separates
	/// them.
	/// </summary>
	internal interface IResetWriter
	{
		void OnIdText(int id, string text);

		void OnTextIdNum(string text, int id, string value);

		void OnBytesFlag(byte[] data, bool flag);

		void OnIdTextB(int id, string text);

		void OnIdTextC(int id, string text);

		void OnReset();

		void OnBlobPack(byte[] data, string name, string type, string source, bool[] accept);

		void OnName(string name);
	}

	/// <summary>
	/// OnFullRecord passes size and flags as ints around four strings.
	/// </summary>
	internal interface IStatusWriter2
	{
		void OnStatus(int code, string message);

		void OnBytes(byte[] data);

		void OnFullRecord(int code, string name, int size, string type, string source, string target, int flags);
	}

	/// <summary>
	/// OnEnvelopeReceived has the same parameter list as IBaseWriter2.ForwardBlob.
	/// </summary>
	internal interface IDocumentWriter2
	{
		void OnRequestReceived(string method, string path, string body);

		void OnBinaryPayloadReceived(string name, string type, byte[] data);

		void OnErrorReported(int code, string message);

		void OnStatusChanged(int code, string status, string detail);

		void OnRecordUpdated(string id, string name, string value, string type, string source, string target);

		void OnFlagsUpdated(string name, bool[] flags);

		void OnAttachmentReceived(string name, string type, string encoding, byte[] data);

		void OnEnvelopeReceived(byte[] data, string name, string type, string source, bool[] accept);

		void OnCommandReceived(string command);
	}

	/// <summary>
	/// OnRequestCompleted takes eight parameters, with two adjacent bools, success and cached, that
	/// can be swapped without a compile error.
	/// </summary>
	internal interface IDocumentSink2
	{
		void OnCodeReceived(int code, string text);

		void OnRecordUpdated(string id, string name, string value, string type, string source);

		void OnSessionChanged(string id, bool active, string user, string host, long timestamp, string state);

		void OnDataReceived(byte[] data, string name, string type, string source, bool[] accept);

		void OnWarning(string message);

		void OnRequestCompleted(string method, string url, bool success, bool cached, string status, string type, string body, string headers);
	}

	/// <summary>
	/// Same shapes as IBitmapWriter. Three members take a cancel array the implementation can set.
	/// </summary>
	internal interface IBitmapReader
	{
		void OnFrameReceived(int frame, bool[] cancel);

		void OnStatus(int status);

		void OnMessage(string name, int index, int length, string value, bool[] cancel);

		void OnBatch(string[] names, bool[] cancel);

		void OnData(byte[] data, string name, long offset, int length);
	}

	/// <summary>
	/// Notify, Publish and PublishBinary have the shapes of IFieldWriter2's first three Raise
	/// members.
	/// </summary>
	internal interface IHeaderWriter2
	{
		void Notify(int code, string message);

		void Publish(string name, string value, string type, string source);

		void PublishBinary(string name, string value, string type, byte[] data);
	}

	/// <summary>
	/// OnBlobRecord adds a last flag after the index, long position, length and data, like
	/// IRecordSender.RaiseTransferEvent.
	/// </summary>
	internal interface IRecordEditor
	{
		void OnTextEntry(string name, int value, string text);

		void OnCount(int count);

		void OnIndexedName(int index, string name);

		void OnPairText(string name, string value);

		void OnTripleValue(int code, string name, int value);

		void OnNamedIndex(int index, string name);

		void OnBinaryPayload(byte[] data, string name, string type, string source, bool[] accept);

		void OnLabel(string label);

		void OnOrdinal(int ordinal);

		void OnBlobRecord(int index, long position, int length, byte[] data, bool last);
	}

	/// <summary>
	/// OnDataReceived's accept array is the only way a call here can return a value.
	/// </summary>
	internal interface IDocumentReader2
	{
		void OnError(string message);

		void OnResponse(int code, string text);

		void OnRequest(int code, string method, string path, string body);

		void OnDataReceived(byte[] data, string name, string type, string source, bool[] accept);

		void OnClosed(string reason);
	}

	/// <summary>
	/// Shares thirteen members with IRecordWriterExt and adds OnEntry, OnChunk and OnTransfer.
	/// OnNumberText and OnCodeText both take (int, string).
	/// </summary>
	internal interface IRecordStore
	{
		void OnNumberText(int code, string text);

		void OnNamedValue(string name, int value, string text);

		void OnIndexedText(int index, string text);

		void OnEntry(string name, string value, string type, string source, string target, string owner, string date, bool flag);

		void OnIndex(int index);

		void OnCodeText(int code, string text);

		void OnPair(string name, string value);

		void OnTriple(int code, string name, string value);

		void OnFlags(string name, bool[] flags);

		void OnRecord(string name, string value, string type, string source, string target, bool flag);

		void OnBlob(byte[] data, string name, string type, string source, bool[] accept);

		void OnName(string name);

		void OnCount(int count);

		void OnLabeled(string label, int value, string text);

		void OnChunk(int index, long position, int length, byte[] data);

		void OnTransfer(string name, string source, string target, long size, string type, string status);
	}

	/// <summary>
	/// The same shared members as IRecordStore, with OnLongValue as its only addition.
	/// </summary>
	internal interface IRecordWriterExt
	{
		void OnNumberText(int code, string text);

		void OnNamedValue(string name, int value, string text);

		void OnIndexedText(int index, string text);

		void OnIndex(int index);

		void OnCodeText(int code, string text);

		void OnPair(string name, string value);

		void OnTriple(int code, string name, string value);

		void OnFlags(string name, bool[] flags);

		void OnRecord(string name, string value, string type, string source, string target, bool flag);

		void OnBlob(byte[] data, string name, string type, string source, bool[] accept);

		void OnName(string name);

		void OnCount(int count);

		void OnLabeled(string label, int value, string text);

		void OnLongValue(int index, long value, int length);
	}

	/// <summary>
	/// OnFlagsReceived passes a string[] and a bool[] side by side. The types do not require the
	/// two to have equal length.
	/// </summary>
	internal interface IPairWriter2
	{
		void OnCodeReceived(int code, string text);

		void OnTextReceived(string name, string value);

		void OnRecordReceived(string name, string value, string type, string source);

		void OnBinaryReceived(string name, string value, string type, byte[] data);

		void OnFlagsReceived(string name, string[] values, string type, bool[] flags);
	}
}
