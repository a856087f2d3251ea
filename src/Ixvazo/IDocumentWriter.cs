/*
 * Document writer for coded text, an indexed entry with two flags, a flagged byte block and a
 * name.
 */
namespace Ixvazo
{
    internal interface IDocumentWriter
    {
        void WriteDocumentCode(int code, string text);
        void WriteDocumentEntry(string name, int index, bool firstFlag, bool secondFlag, string value);
        void WriteDocumentBlock(byte[] data, string name, string type, string value, bool[] flags);
        void WriteDocumentName(string name);
    }
}
