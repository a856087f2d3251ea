/*
 * Resource writer over IBaseWriter2 with a flag array, coded messages, name-value pairs, typed
 * entries and buffers, and byte payloads.
 */
namespace Ixvazo
{
    internal interface IResourceWriter : IBaseWriter2
    {
        /// <summary>
        /// flags is an array, so an implementation can set elements the caller reads after the
        /// call.
        /// </summary>
        void WriteResourceFlags(string name, string value, bool[] flags);
        void WriteResourceCode(int code, string message);
        void WriteResourceEntry(string name, string value, string type, string text);
        void WriteResourceBuffer(string name, string value, string type, byte[] data);
        void WriteResourcePair(string name, string value);
        void WriteResourceName(string name, string value);
        void WriteResourceBytes(string name, byte[] data);
    }
}
