/*
 * Request handler callbacks ranging from a twelve-value request record to codes, messages, pairs,
 * five-string records, spans, buffers and a block whose accept array an implementation can set.
 */
namespace Ixvazo
{
    internal interface IRequestHandler
    {
        /// <summary>
        /// Twelve positional values with adjacent bools isLocked and isDeleted and several adjacent
        /// strings, so callers must keep the order.
        /// </summary>
        void HandleRequest(string name, string path, int code, string type, long size, string created, string modified, string tag, string state, bool isLocked, bool isDeleted, int kind);
        void HandleRange(string text, int offset, int length);
        void HandleOption(string name, string value, string detail, bool accepted, int code);
        void HandleCode(int count);
        void HandleMessage(int code, string text);
        void HandleFlags(int first, int second, bool[] flags);
        void HandlePair(string name, string value);
        void HandleField(int code, string first, string second);
        void HandleRecord(string encoded, string subject, string issuer, string status, string extra);
        void HandleName(string text);
        /// <summary>
        /// Two adjacent long values, so swapping them compiles silently.
        /// </summary>
        void HandleSpan(int direction, long done, long total, int percent);
        void HandleBlock(byte[] certificate, string subject, string issuer, string status, bool[] accept);
        void HandleKey(string text);
        void HandleStatus(int value);
        void HandleBuffer(int direction, long offset, int length, byte[] data);
    }
}
