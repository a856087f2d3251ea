/*
 * Message writer for coded text, leveled messages, channel data and requests, prompt lists and
 * groups, and a host key segment; many parameters are named only p0 to p5, so type and position
 * are their contract.
 */
namespace Ixvazo
{
    internal interface IMessageWriter
    {
        void WriteMessageCode(int code, string description);
        void WriteMessageNumbered(string message, int code, string description);
        void WriteMessageText(int code, string description);
        void WriteMessageLabel(int code, string message);
        void WriteMessagePair(int level, string message, string category);
        void WriteMessageRecord(string p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7, bool[] p8);
        void WriteMessageName(string p0);
        void WriteMessageBytes(string channelName, byte[] data);
        void WriteMessageKey(string channelName);
        void WriteMessageValue(string p0);
        /// <summary>
        /// accept is an array, so an implementation can set an element to answer this void call;
        /// WriteMessageBlock and WriteMessageSegment do the same.
        /// </summary>
        void WriteMessageDetail(string p0, string channelType, string host, int port, string originHost, int originPort, bool[] accept);
        void WriteMessageTag(string p0);
        void WriteMessageBlock(string p0, string channelType, byte[] data, bool[] accept);
        void WriteMessageData(string channelName, string requestType, byte[] data);
        void WriteMessageList(string[] prompts);
        /// <summary>
        /// echo is a plain bool passed by value, so an implementation cannot hand a value back
        /// through it.
        /// </summary>
        void WriteMessageGroup(string p0, string p1, string p2, string[] prompts, bool echo);
        void WriteMessageSegment(byte[] hostKey, string p1, string p2, string p3, string p4, string p5, bool[] accept);
        void WriteMessageTitle(string text);
    }
}
