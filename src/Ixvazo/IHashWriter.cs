/*
 * Writer for typed entries, five-string pairs, counted and nine-value records, flagged byte
 * blocks, messages, title-url pairs and field descriptions; no member returns data.
 */
namespace Ixvazo
{
    internal interface IHashWriter
    {
        void WriteHashEntry(string type, string name, string displayName, bool required, string column);
        void WriteHashPair(string id, string name, string group, string description, string version);
        void WriteHashNumber(string title, string description, string created, string modified, int count);
        void WriteHashCode(int code, string text);
        /// <summary>
        /// template and baseType are adjacent ints, so swapping them compiles silently.
        /// </summary>
        void WriteHashRecord(string id, int template, int baseType, string title, string description, string created, string modified, int count, string url);
        void WriteHashBlock(byte[] data, string name, string value, string detail, bool[] flags);
        void WriteHashName(string message);
        void WriteHashValue(string title, string url);
        void WriteHashField(string name, string displayName, string type, string description);
    }
}
