/*
 * Document reader callbacks for coded messages, prompts, keys, banners, fingerprints, method lists
 * and group requests; it declares no base interface.
 */
namespace Ixvazo
{
    internal interface IDocumentReader
    {
        void ReadDocumentCode(int command, string message);
        void ReadDocumentEntry(string prompt, int echo, string reply);
        void ReadDocumentValue(int command, string message);
        void ReadDocumentLabel(int command, string message);
        void ReadDocumentPair(int command, string user, string message);
        void ReadDocumentName(string key);
        void ReadDocumentBytes(string host, byte[] key);
        void ReadDocumentKey(string pkey);
        void ReadDocumentTag(string pkey);
        /// <summary>
        /// reject is an array, so an implementation can set an element to hand a decision back;
        /// ReadDocumentSegment and ReadDocumentSegment2 share this.
        /// </summary>
        void ReadDocumentBlock(string hostname, string alg, byte[] fingerprint, bool[] reject);
        void ReadDocumentTitle(string banner);
        void ReadDocumentSegment(string hostname, string alg, byte[] fingerprint, bool[] reject);
        void ReadDocumentData(string hostname, string alg, byte[] fingerprint);
        void ReadDocumentList(string[] methods);
        /// <summary>
        /// accept is a plain bool passed by value, so changes made by an implementation never reach
        /// the caller.
        /// </summary>
        void ReadDocumentGroup(string username, string service, string methodname, string[] info, bool accept);
        void ReadDocumentSegment2(byte[] clientid, string cversion, string sversion, string extensions, string capabilities, string kexalgs, bool[] reject);
        void ReadDocumentItem(string message);
    }
}
