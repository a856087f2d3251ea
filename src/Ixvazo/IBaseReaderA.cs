/*
 * Reader callbacks on top of IBaseWriter for codes with messages, prompts with echo and reply,
 * keys, banners and host fingerprints by algorithm.
 */
namespace Ixvazo
{
    internal interface IBaseReaderA : IBaseWriter
    {
        void ReadBaseCode(int command, string message);
        void ReadBaseEntry(string prompt, int echo, string reply);
        void ReadBaseValue(int command, string message);
        void ReadBaseLabel(int command, string message);
        void ReadBaseName(string key);
        void ReadBaseBytes(string host, byte[] key);
        /// <summary>
        /// reject is an array reference, so an implementation can set an element to pass a decision
        /// back from this void call; ReadBaseSegment has the same shape.
        /// </summary>
        void ReadBaseBlock(string hostname, string alg, byte[] fingerprint, bool[] reject);
        void ReadBaseKey(string key);
        void ReadBaseSegment(string hostname, string alg, byte[] fingerprint, bool[] reject);
        void ReadBaseData(string hostname, string alg, byte[] fingerprint);
        void ReadBaseTag(string banner);
        void ReadBaseTitle(string key);
    }
}
