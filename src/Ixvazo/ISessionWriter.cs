/*
 * Session writer that matches IAccountWriter member for member: each of its twelve signatures has
 * a twin there, with CloseSession in the place of FlushAccount.
 */
namespace Ixvazo
{
    internal interface ISessionWriter
    {
        void WriteSessionCode(int code, string message);
        /// <summary>
        /// Eight positional values, five adjacent strings, so a swapped pair compiles silently.
        /// </summary>
        void WriteSessionRecord(int code, string name, int index, string path, string value, string type, string text, int flags);
        void WriteSessionPair(string name, string value);
        void WriteSessionEntry(string name, string tag, string value);
        void WriteSessionLabel(string name, string tag, string value);
        void WriteSessionDetail(string name, string tag, string type, string value);
        void WriteSessionName(string name);
        void CloseSession();
        void WriteSessionField(string name, string tag, int index, string value);
        void WriteSessionNote(string name, string tag, int index, string value);
        void WriteSessionTag(string name, string tag, string value);
        void WriteSessionTitle(string name, string tag, string type, string value);
    }
}
