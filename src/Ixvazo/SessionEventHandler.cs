/*
 * An empty default implementation of every IDocumentReader callback. A handler subclass overrides
 * only the events it needs and inherits silent no-ops for the rest. SshClient sends its session
 * events to such a reader, and skips the call when no reader is set.
 */
namespace Ixvazo
{
	/// <summary>
	/// The class is abstract only to block direct construction, since none of its members is
	/// abstract. A subclass with no overrides compiles and ignores every event.
	/// </summary>
	internal abstract class SessionEventHandler : IDocumentReader
	{
		public virtual void  ReadDocumentCode(int command, string message)
		{
		}
		public virtual void  ReadDocumentEntry(string prompt, int echo, string reply)
		{
		}
		public virtual void  ReadDocumentValue(int command, string message)
		{
		}
		public virtual void  ReadDocumentLabel(int command, string message)
		{
		}
		public virtual void  ReadDocumentPair(int command, string user, string message)
		{
		}
		public virtual void  ReadDocumentName(string key)
		{
		}
		public virtual void  ReadDocumentBytes(string host, byte[] key)
		{
		}
		public virtual void  ReadDocumentKey(string pkey)
		{
		}
		public virtual void  ReadDocumentTag(string pkey)
		{
		}
		/// <summary>
		/// The reject array is passed by reference. Elements an override writes are therefore seen
		/// by the code that raised the event, and leaving the array untouched keeps that code's own
		/// values.
		/// </summary>
		public virtual void  ReadDocumentBlock(string hostname, string alg, byte[] fingerprint, bool[] reject)
		{
		}
		public virtual void  ReadDocumentTitle(string banner)
		{
		}
		public virtual void  ReadDocumentSegment(string hostname, string alg, byte[] fingerprint, bool[] reject)
		{
		}
		public virtual void  ReadDocumentData(string hostname, string alg, byte[] fingerprint)
		{
		}
		public virtual void  ReadDocumentList(string[] methods)
		{
		}
		public virtual void  ReadDocumentGroup(string username, string service, string methodname, string[] info, bool accept)
		{
		}
		public virtual void  ReadDocumentSegment2(byte[] clientid, string cversion, string sversion, string extensions, string capabilities, string kexalgs, bool[] reject)
		{
		}
		public virtual void  ReadDocumentItem(string message)
		{
		}
		protected SessionEventHandler()
		{
		}
	}
}
