/*
 * Per-id report writer; from WriteReportTable on, each member ends with an int[] result an
 * implementation can write into, giving these void calls a way to pass data back; row and detail
 * share one sixteen-parameter shape, and WriteReportFull widens it with flags, mode and
 * extensions.
 */
namespace Ixvazo
{
    internal interface IReportWriter
    {
        void WriteReportFlags(string id, int code, bool[] flags);
        void WriteReportText(string id, int code, string text);
        void WriteReportValue(string id, int code, string text);
        void WriteReportLabel(string id, int code, string text);
        void WriteReportPair(string id, string text);
        void WriteReportEntry(string id, int code, string name, string text);
        /// <summary>
        /// accept, partial, available and prompts are arrays, so an implementation can set elements
        /// for the caller; message is a plain string and cannot be changed for it.
        /// </summary>
        void WriteReportGroup(string id, string user, string service, string method, string data, bool[] accept, bool[] partial, string[] available, string[] prompts, string message);
        void WriteReportTable(string id, string path, string name, int control, string[] targets, int[] result);
        /// <summary>
        /// Eleven separate arrays follow count; nothing in the signature forces their lengths to
        /// match count, so caller and implementation must agree on it.
        /// </summary>
        void WriteReportMatrix(string id, string path, string name, int count, int[] kinds, long[] sizes, string[] owners, string[] groups, int[] permissions, long[] accessTimes, long[] createTimes, long[] modifyTimes, int[] uids, int[] gids, string[] linkTargets, int[] result);
        void WriteReportRow(string id, string path, string name, int kind, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, bool isDirectory, int[] result);
        /// <summary>
        /// Shares its shape with WriteReportNote and WriteReportStatus, so a swapped call still
        /// compiles.
        /// </summary>
        void WriteReportSummary(string id, string path, string name, bool flag, int[] result);
        void WriteReportDetail(string id, string path, string name, int kind, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, bool isDirectory, int[] result);
        void WriteReportNote(string id, string path, string name, bool flag, int[] result);
        void WriteReportFull(string id, string path, string name, int kind, int flags, int mode, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, string[] extensions, bool isDirectory, int[] result);
        void WriteReportCount(string id, string path, string name, long offset, int length, int[] result);
        void WriteReportFlag(string id, string path, string name, long offset, bool flag, int[] result);
        void WriteReportOption(string id, string path, string name, string target, int flags, bool flag, int[] result);
        void WriteReportStatus(string id, string path, string name, bool flag, int[] result);
        void WriteReportSection(string id, string path, string name, string target, int[] result);
    }
}
