/*
 * Root writer contract that several reader and writer interfaces here extend, so each implementer
 * of those also supplies these five prompt, name, label, segment and list calls.
 */
namespace Ixvazo
{
    internal interface IBaseWriter
    {
        void WriteBaseEntry(string first, string second, string third, string[] prompts, bool echo);
        void WriteBaseName(string name);
        void WriteBaseLabel(int code, string first, string second);
        void WriteBaseSegment(byte[] data, string first, string second, string third, string fourth, string fifth, bool[] flags);
        void WriteBaseList(string[] items);
    }
}
