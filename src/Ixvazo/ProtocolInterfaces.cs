/*
 * Declares one-way callback contracts. Every member returns void, so data moves from the caller
 * into the implementer and nothing comes back except through exceptions or state the implementer
 * keeps. Parameters are only strings, ints, longs, bools, byte arrays and arrays of those. No
 * interface here inherits another, and all are internal, so every implementer and caller lives in
 * this assembly and a signature change shows up at compile time there. Many interfaces repeat the
 * same parameter list under different method names. Where two neighbouring arguments share a type,
 * the compiler cannot catch them being passed in the wrong order.
 */
namespace Ixvazo {
    /// <summary>
    /// Sixteen report methods. ReportSessionDetails takes ten positional arguments, nine of them
    /// strings after the leading int, so swapping any two of those strings compiles silently.
    /// ReportHostEvent and ReportTimedEvent share the (string, int, string) shape.
    /// </summary>
    internal interface IConnectionReporter {
        void ReportPortState(int code, string text);
        void ReportHostEvent(string text, int code, string name);
        void ReportDeviceState(int code, string text);
        void ReportErrorCode(int code);
        void ReportLinkState(int code, string text);
        void ReportAddress(string text, string name);
        void ReportRouteEntry(int code, string text, string name);
        void ReportCredential(string text, string name);
        void ReportSessionDetails(int code, string text, string name, string value, string detail, string note, string label, string tag, string info, string extra);
        void ReportFlagList(string text, bool[] flags);
        void ReportPolicyChange(string text, string name, string value, string detail, string note, bool enabled);
        void ReportBlobRecord(byte[] data, string text, string name, string value, bool[] flags);
        void ReportNamedItem(string text);
        void ReportCountValue(int code);
        void ReportTimedEvent(string text, int code, string name);
        /// <summary>
        /// Uses the same (int, long, int, byte[]) order as ClientEventSink.ReportSessionPayload, so
        /// an adapter between the two can forward its arguments unchanged.
        /// </summary>
        void ReportPayloadChunk(int code, long size, int count, byte[] data);
    }

    /// <summary>
    /// A single method with the same (int, string) shape as IDeviceEventSink.NotifyDeviceChanged,
    /// so either sink receives a code followed by text.
    /// </summary>
    internal interface IPortEventSink {
        void NotifyPortOpened(int code, string text);
    }

    internal interface IDeviceEventSink {
        void NotifyDeviceChanged(int code, string text);
    }

    /// <summary>
    /// Seven notifications. NotifyAuthFlags is the only member here that leads with a long, ordered
    /// (long, int, int, bool[]), so the int-first order used by the other members does not carry
    /// over to it.
    /// </summary>
    internal interface IAuthEventSink {
        void NotifyAuthStage(int code, string text);
        void NotifyAuthUsers(string text, string name, string[] names);
        void NotifyAuthFlags(long size, int code, int count, bool[] flags);
        void NotifyAuthMessage(string text, string name);
        void NotifyAuthDetails(string text, string name, string value);
        void NotifyAuthName(string text);
        void NotifyAuthCount(string text, int code);
    }

    /// <summary>
    /// Nineteen write methods whose parameter lists overlap heavily. WriteNamedInt,
    /// WriteCountedName and WriteTimedName share (string, int, string). WriteRecordFlags,
    /// WriteRecordOptions and WriteRecordToggle share (string, string, string, bool, int[]).
    /// WriteRecordFull and WriteRecordSummary have identical sixteen-argument lists. A call written
    /// for one member of a matching group compiles against any other member of it, so the method
    /// name alone decides which method receives a record.
    /// </summary>
    internal interface IRecordWriter4 {
        void WriteNamedInt(string text, int code, string name);
        void WriteFlagSet(string text, int code, bool[] flags);
        /// <summary>
        /// Three longs in a row (total, start, end) and two ints in a row (index, length) sit
        /// between the strings, and swapping neighbours of the same type compiles without warning.
        /// </summary>
        void WriteRecordFull(string text, string name, string value, int code, long size, string detail, string note, int count, long total, long start, long end, int index, int length, string label, bool enabled, int[] codes);
        void WriteRecordFlags(string text, string name, string value, bool enabled, int[] codes);
        void WriteRecordOptions(string text, string name, string value, bool enabled, int[] codes);
        void WriteCountedName(string text, int code, string name);
        void WriteTimedName(string text, int code, string name);
        void WriteRecordCodes(string text, string name, string value, string detail, int[] codes);
        /// <summary>
        /// Nineteen positional parameters. Unlike WriteRecordFull, this method puts code, count and
        /// index before size and adds position, status and names. Arguments therefore cannot be
        /// copied over from a WriteRecordFull call in the same order.
        /// </summary>
        void WriteRecordWide(string text, string name, string value, int code, int count, int index, long size, string detail, string note, int length, long total, long start, long end, int position, int status, string label, string[] names, bool enabled, int[] codes);
        void WriteRecordSizes(string text, string name, string value, long size, int code, int[] codes);
        void WriteRecordToggle(string text, string name, string value, bool enabled, int[] codes);
        void WriteRecordIndexed(string text, string name, string value, string detail, int code, bool enabled, int[] codes);
        void WriteRecordTotal(string text, string name, string value, long size, bool enabled, int[] codes);
        /// <summary>
        /// Takes twelve arrays after four scalars. The signature ties none of the array lengths
        /// together, so any agreement between, say, starts and ends is a matter between caller and
        /// implementer, not something the type enforces.
        /// </summary>
        void WriteRecordTable(string text, string name, string value, int code, int[] codes, long[] sizeList, string[] names, string[] items, int[] values, long[] totals, long[] starts, long[] ends, int[] sizes, int[] ids, string[] entries, int[] kinds);
        void WriteRecordPair(string text, int code, string name, string value);
        void WriteRecordList(string text, string name, string value, int code, string[] names, int[] codes);
        void WriteRecordSummary(string text, string name, string value, int code, long size, string detail, string note, int count, long total, long start, long end, int index, int length, string label, bool enabled, int[] codes);
        void WriteRecordKey(string text, string name);
        void WriteRecordMatrix(string text, string name, string value, string detail, string note, bool[] flags, bool[] options, string[] names, string[] items, string label);
    }

    /// <summary>
    /// Eleven logging calls. LogBytes and LogPayload share the single byte[] shape, and LogCode,
    /// LogCount and LogStatus all take (int, string), so only the chosen method tells these calls
    /// apart.
    /// </summary>
    internal interface ILogSink {
        void LogCode(int code, string text);
        void LogNamedEvent(string text, int code, string name);
        void LogCount(int code, string text);
        void LogStatus(int code, string text);
        void LogTriple(int code, string text, string name);
        void LogNames(string[] names);
        void LogDetails(string text, string name, string value, string[] names, bool enabled);
        void LogBlob(byte[] data, string text, string name, string value, string detail, string note, bool[] flags);
        void LogMessage(string text);
        void LogBytes(byte[] data);
        void LogPayload(byte[] data);
    }

    /// <summary>
    /// Repeats most ILogSink shapes under other names: CloseCode matches LogCode, CloseNameList
    /// matches LogDetails, CloseBlob matches LogBlob and ReleaseNames matches LogNames. An adapter
    /// can therefore forward those calls argument for argument. CloseDetails and CloseWithPayload
    /// have no ILogSink counterpart.
    /// </summary>
    internal interface IClientListener {
        void CloseCode(int code, string text);
        void CloseNamedEvent(string text, int code, string name);
        /// <summary>
        /// Takes two bools, enabled and active, with a long and a string between them, and
        /// exchanging the two bools compiles.
        /// </summary>
        void CloseDetails(string text, string name, bool enabled, long size, string value, bool active);
        void CloseStatus(int code, string text);
        void CloseTriple(int code, string text, string name);
        void CloseQuad(int code, string text, string name, string value);
        void ReleaseHandles(int code, string text, string name);
        void ReleaseNames(string[] names);
        void CloseNameList(string text, string name, string value, string[] names, bool enabled);
        void CloseBlob(byte[] data, string text, string name, string value, string detail, string note, bool[] flags);
        void FlushName(string text);
        void FlushRecord(int code, string text, string name);
        void CloseWithPayload(int code, string text, string name, long size, int count, byte[] data, bool[] flags);
    }

    /// <summary>
    /// Fourteen channel calls. IBufferSink3 repeats seven of these shapes exactly under Buffer
    /// names. ChannelSizedEvent, however, ends with a string that BufferSizedEvent lacks, so
    /// forwarding between the two needs that argument dropped or supplied.
    /// </summary>
    internal interface IEventSink {
        void ChannelNamedEvent(string text, int code, string name);
        void ChannelCode(int code);
        void ChannelStatus(int code, string text);
        void ChannelPair(string text, string name);
        void ChannelFlags(string text, bool[] flags);
        void ChannelTriple(string text, string name, string value);
        void ChannelTripleAlt(string text, string name, string value);
        void ChannelDetails(string text, string name, string value, string detail, string note, long size);
        /// <summary>
        /// The long size comes second, right after the first string, whereas in ChannelDetails it
        /// comes last.
        /// </summary>
        void ChannelFullDetails(string text, long size, string name, string value, string detail, string note, string label, string tag, string info);
        void ChannelLabel(int code, string text);
        void ChannelBlob(byte[] data, string text, string name, string value, bool[] flags);
        void ChannelName(string text);
        void ChannelIndex(int code);
        void ChannelSizedEvent(int code, long size, int count, string text);
    }

    /// <summary>
    /// BufferCode and BufferIndex both take one int, and BufferStatus and BufferLabel both take
    /// (int, string), so only the method name separates each pair.
    /// </summary>
    internal interface IBufferSink3 {
        void BufferNamedEvent(string text, int code, string name);
        void BufferCode(int code);
        void BufferStatus(int code, string text);
        void BufferLabel(int code, string text);
        void BufferBlob(byte[] data, string text, string name, string value, bool[] flags);
        void BufferName(string text);
        void BufferIndex(int code);
        void BufferSizedEvent(int code, long size, int count);
    }

    /// <summary>
    /// Eight route calls. RouteName, RouteTarget, RouteLabel and RouteSource all take one string,
    /// and RouteDetails and RouteAltDetails share (string, string, string, bool).
    /// </summary>
    internal interface IRouteNotifier {
        void RouteName(string text);
        void RouteTarget(string text);
        void RouteDetails(string text, string name, string value, bool enabled);
        void RouteStatus(int code, string text);
        void RouteLabel(string text);
        void RouteBlob(byte[] data, string text, string name, string value, bool[] flags);
        void RouteSource(string text);
        void RouteAltDetails(string text, string name, string value, bool enabled);
    }

    /// <summary>
    /// Reuses ILogSink's code, named-event, triple, name-list, details and blob shapes under Status
    /// names. StatusQuad, StatusFivefold, StatusListed and StatusPayload extend the (int, string)
    /// prefix with more strings, an array or a payload.
    /// </summary>
    internal interface EventSink {
        void StatusCode(int code, string text);
        void StatusNamedEvent(string text, int code, string name);
        void StatusMessage(int code, string text);
        void StatusQuad(int code, string text, string name, string value);
        void StatusFivefold(int code, string text, string name, string value, string detail);
        void StatusTriple(int code, string text, string name);
        void StatusNames(string[] names);
        void StatusNameList(string text, string name, string value, string[] names, bool enabled);
        void StatusBlob(byte[] data, string text, string name, string value, string detail, string note, bool[] flags);
        void StatusText(string text);
        void StatusListed(int code, string text, string name, string value, string[] names);
        void StatusPayload(int code, string text, string name, string value, long size, int count, byte[] data);
    }

    /// <summary>
    /// Five frame calls whose shapes IBandwidthSink repeats one for one in the same order, so an
    /// adapter can forward each call unchanged.
    /// </summary>
    internal interface ChannelEventSink {
        void WriteFrameFlags(int code, bool[] flags);
        void WriteFrameCode(int code);
        void WriteFrameDetails(string text, int code, int count, string name, bool[] flags);
        void WriteFrameNames(string[] names, bool[] flags);
        /// <summary>
        /// Ordered (byte[], string, long, int), with the data first and the int code last, the
        /// reverse of the int-first order most sinks here use.
        /// </summary>
        void WriteFramePayload(byte[] data, string text, long size, int code);
    }

    /// <summary>
    /// Fifteen session reports. ReportSessionPair, ReportSessionLabel and ReportSessionName are all
    /// (string, string). ReportSessionFull ends with two adjacent bools, enabled then active, that
    /// the compiler cannot keep apart.
    /// </summary>
    internal interface ClientEventSink {
        void ReportSessionQuad(string text, string name, string value, string detail);
        void ReportSessionCode(int code);
        void ReportSessionStatus(int code, string text);
        void ReportSessionFlags(int code, int count, bool[] flags);
        void ReportSessionPair(string text, string name);
        void ReportSessionTriple(int code, string text, string name);
        void ReportSessionLabel(string text, string name);
        void ReportSessionFull(string text, string name, string value, long size, string detail, string note, string label, string tag, string info, bool enabled, bool active);
        void ReportSessionSummary(int code, string text, string name, long size, string value, string detail, string note);
        void ReportSessionName(string text, string name);
        /// <summary>
        /// Two longs, size then total, sit between ints, and passing them reversed compiles.
        /// </summary>
        void ReportSessionSizes(int code, long size, long total, int count);
        void ReportSessionBlob(byte[] data, string text, string name, string value, bool[] flags);
        void ReportSessionText(string text);
        void ReportSessionIndex(int code);
        void ReportSessionPayload(int code, long size, int count, byte[] data);
    }

    /// <summary>
    /// One of four twelve-method contracts with identical shapes in identical order, the others
    /// being DocumentEventSink, ValidationEventSink and IScriptErrorSink. Each has one
    /// parameterless completion call and one eight-argument call that starts and ends with an int.
    /// </summary>
    internal interface EdiEventSink {
        /// <summary>
        /// Same (string, string, int, string) shape as DialProgress, with the int third rather than
        /// first.
        /// </summary>
        void DialNamedProgress(string text, string name, int code, string value);
        void DialTriple(string text, string name, string value);
        void DialComplete();
        void DialProgress(string text, string name, int code, string value);
        void DialStatus(int code, string text);
        void DialPair(string text, string name);
        void DialQuad(string text, string name, string value, string detail);
        void DialTripleAlt(string text, string name, string value);
        void DialTripleBeta(string text, string name, string value);
        void DialName(string text);
        void DialQuadAlt(string text, string name, string value, string detail);
        void DialFullProgress(int code, string text, int count, string name, string value, string detail, string note, int index);
    }

    /// <summary>
    /// Matches EdiEventSink member for member under DialError names, so an adapter between them
    /// maps each call to the method in the same position.
    /// </summary>
    internal interface DocumentEventSink {
        void DialErrorNamed(string text, string name, int code, string value);
        void DialErrorTriple(string text, string name, string value);
        void DialErrorComplete();
        void DialErrorProgress(string text, string name, int code, string value);
        void DialErrorStatus(int code, string text);
        void DialErrorPair(string text, string name);
        void DialErrorQuad(string text, string name, string value, string detail);
        void DialErrorTripleAlt(string text, string name, string value);
        void DialErrorTripleBeta(string text, string name, string value);
        void DialErrorName(string text);
        void DialErrorQuadAlt(string text, string name, string value, string detail);
        void DialErrorFull(int code, string text, int count, string name, string value, string detail, string note, int index);
    }

    /// <summary>
    /// Its three member shapes are repeated exactly by IStateListener. StateFull takes seven
    /// arguments, one string fewer than the eight-argument Full calls in the dial and script sinks.
    /// </summary>
    internal interface EventSinkBase12 {
        void StateCode(int code, string text);
        void StateBlob(byte[] data);
        void StateFull(int code, string text, int count, string name, string value, string detail, int index);
    }

    internal interface IStateListener {
        void ListenerCode(int code, string text);
        void ListenerBlob(byte[] data);
        void ListenerFull(int code, string text, int count, string name, string value, string detail, int index);
    }

    /// <summary>
    /// The third copy of the twelve-method dial shape, here under Script names.
    /// </summary>
    internal interface ValidationEventSink {
        void ScriptNamedProgress(string text, string name, int code, string value);
        void ScriptTriple(string text, string name, string value);
        void ScriptComplete();
        void ScriptProgress(string text, string name, int code, string value);
        void ScriptStatus(int code, string text);
        void ScriptPair(string text, string name);
        void ScriptQuad(string text, string name, string value, string detail);
        void ScriptTripleAlt(string text, string name, string value);
        void ScriptTripleBeta(string text, string name, string value);
        void ScriptName(string text);
        void ScriptQuadAlt(string text, string name, string value, string detail);
        void ScriptFull(int code, string text, int count, string name, string value, string detail, string note, int index);
    }

    /// <summary>
    /// Same five shapes as ChannelEventSink, and BandwidthRelease takes the lone int that
    /// WriteFrameCode takes.
    /// </summary>
    internal interface IBandwidthSink {
        void BandwidthFlags(int code, bool[] flags);
        void BandwidthRelease(int code);
        void BandwidthDetails(string text, int code, int count, string name, bool[] flags);
        void BandwidthNames(string[] names, bool[] flags);
        void BandwidthPayload(byte[] data, string text, long size, int code);
    }

    /// <summary>
    /// LinkSize is ordered (long, int), the reverse of LinkStatus's int-first order. An int passed
    /// where the long goes widens implicitly, so a swap compiles whenever both arguments are
    /// int-typed.
    /// </summary>
    internal interface ILinkSink {
        void LinkStatus(int code, string text);
        void LinkSize(long size, int code);
    }

    /// <summary>
    /// The fourth copy of the twelve-method dial shape, here under ScriptError names.
    /// </summary>
    internal interface IScriptErrorSink {
        void ScriptErrorNamed(string text, string name, int code, string value);
        void ScriptErrorTriple(string text, string name, string value);
        void ScriptErrorComplete();
        void ScriptErrorProgress(string text, string name, int code, string value);
        void ScriptErrorStatus(int code, string text);
        void ScriptErrorPair(string text, string name);
        void ScriptErrorQuad(string text, string name, string value, string detail);
        void ScriptErrorTripleAlt(string text, string name, string value);
        void ScriptErrorTripleBeta(string text, string name, string value);
        void ScriptErrorName(string text);
        void ScriptErrorQuadAlt(string text, string name, string value, string detail);
        void ScriptErrorFull(int code, string text, int count, string name, string value, string detail, string note, int index);
    }

    /// <summary>
    /// Eight retry calls. RetryNamedEvent and RetryProgress share (string, int, int, string),
    /// RetryNamed and RetryTriple share (string, int, string), and RetryBlob and RetryBlobAlt are
    /// identical, so each pair is told apart only by method name.
    /// </summary>
    internal interface IRetrySink {
        void RetryNamedEvent(string text, int code, int count, string name);
        void RetryNamed(string text, int code, string name);
        void RetryProgress(string text, int code, int count, string name);
        void RetryStatus(int code, string text);
        /// <summary>
        /// Eleven arguments, with the byte[] placed after the bool in mid-list rather than near the
        /// front as in the Blob-style calls.
        /// </summary>
        void RetryFull(int code, string text, int count, string name, string value, string detail, string note, bool enabled, byte[] data, string label, int index);
        void RetryBlob(string text, int code, byte[] data, string name, string value, string detail, bool[] flags);
        void RetryBlobAlt(string text, int code, byte[] data, string name, string value, string detail, bool[] flags);
        void RetryTriple(string text, int code, string name);
    }
}
