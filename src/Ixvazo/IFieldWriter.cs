/*
 * Per-connection callback contract: most members take a connectionId string first, often followed
 * by a channel id, and several end in an accept array.
 */
namespace Ixvazo
{
    internal interface IFieldWriter
    {
        /// <summary>
        /// accept is shared with the caller, so setting an element is the only way an
        /// implementation can answer this void call.
        /// </summary>
        void WriteFieldFlags(string address, int port, bool[] accept);
        void WriteFieldText(string connectionId, int code, string description);
        void WriteFieldValue(string connectionId, int code, string description);
        void WriteFieldLabel(string p0, int p1, string p2);
        void WriteFieldPair(string connectionId, string channelId);
        void WriteFieldBytes(string connectionId, string channelId, byte[] data);
        void WriteFieldKey(string connectionId, string channelId);
        void WriteFieldBlock(string connectionId, string channelId, string channelType, byte[] data, bool[] accept);
        void WriteFieldSegment(string connectionId, string channelId, string requestType, byte[] data, bool[] accept);
        void WriteFieldData(string connectionId, string channelId, string requestType, byte[] data);
        void WriteFieldName(string connectionId, string user);
        void WriteFieldTitle(string connectionId, string channelId);
        void WriteFieldList(string connectionId, string response, bool[] accept);
        void WriteFieldTag(string connectionId, string message);
        void WriteFieldRecord(string connectionId, int level, string message, string logType);
        /// <summary>
        /// accept, partialSuccess and availableMethods are array references, so an implementation
        /// can fill elements to pass several results back through this void call.
        /// </summary>
        void WriteFieldGroup(string connectionId, string user, string service, string authMethod, string authParam, bool[] accept, bool[] partialSuccess, string[] availableMethods, string keyAlgorithm);
    }
}
