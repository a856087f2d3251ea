/*
 * Mailbox reader callbacks layered on IPayloadEncoder, so implementers owe its members too; every
 * member takes a connectionId first, and several carry array parameters.
 */
namespace Ixvazo
{
    internal interface IMailboxReader : IPayloadEncoder
    {
        /// <summary>
        /// numbers, flags, values and items are array references, so an implementation can write
        /// elements for the caller to read after this void call.
        /// </summary>
        void ReadMailboxEntry(string connectionId, string name, string detail, int code, int[] numbers, bool[] flags, int[] values, string[] items);
        void ReadMailboxGroup(string connectionId, string name, string detail, string path, string description, bool[] flags, string[] names, bool[] options, int[] codes, string[] messages);
        void ReadMailboxCode(string connectionId, int code, string text);
        void ReadMailboxFlags(string connectionId, int code, bool[] flags);
        void ReadMailboxText(string connectionId, int code, string text);
        void ReadMailboxLabel(string connectionId, int code, string text);
        /// <summary>
        /// Twelve positional values with five adjacent strings after code, so callers must keep the
        /// declared order.
        /// </summary>
        void ReadMailboxRecord(string connectionId, int code, string name, string detail, string path, string description, string owner, int status, string text, long size, string message, bool[] flags);
        void ReadMailboxBlock(string connectionId, int code, byte[] data, int length, string text);
        void ReadMailboxName(string connectionId);
        void ReadMailboxList(string connectionId, int code, string[] items, string name, string detail, string path, string text);
        void ReadMailboxData(string connectionId, int code, string name, string detail, string path, string description, string text, long size, byte[] data);
        void ReadMailboxNumber(string connectionId, string text, int code);
        void ReadMailboxFull(string connectionId, string name, string detail, string path, string description, string owner, int code, string text, string[] items, string message, int status);
    }
}
