/*
 * Contact writer on top of IBaseWriter2, so implementers owe its members too; calls cover codes,
 * name-value pairs, six-string details, flag arrays and byte payloads.
 */
namespace Ixvazo
{
    internal interface IContactWriter : IBaseWriter2
    {
        void WriteContactData(string code, string name, byte[] data);
        void WriteContactCode(int code, string message);
        void WriteContactPair(int code, string name, string value);
        void WriteContactEntry(string code, string name, string value);
        void WriteContactDetail(string id, string name, string type, string value, string extra, string description);
        void WriteContactFlags(string name, bool[] flags);
        void WriteContactBuffer(string code, string name, string value, byte[] data);
    }
}
