/*
 * Callback contract of twelve void account methods taking codes, messages and name-path-value
 * strings; FlushAccount is the only one without arguments, and no call returns data.
 */
namespace Ixvazo
{
    internal interface IAccountWriter
    {
        void WriteAccountCode(int code, string message);
        /// <summary>
        /// Eight arguments, five of them strings in a row, so a swapped argument still compiles;
        /// callers must keep the declared order.
        /// </summary>
        void WriteAccountRecord(int code, string name, int position, string segment, string value, string subElement, string text, int flags);
        void WriteAccountPair(string name, string value);
        void WriteAccountEntry(string name, string path, string value);
        void WriteAccountLabel(string name, string path, string value);
        void WriteAccountDetail(string name, string path, string type, string value);
        void WriteAccountName(string text);
        void FlushAccount();
        void WriteAccountField(string name, string path, int index, string value);
        void WriteAccountNote(string name, string path, int index, string value);
        void WriteAccountTag(string name, string path, string value);
        void WriteAccountTitle(string name, string path, string type, string value);
    }
}
