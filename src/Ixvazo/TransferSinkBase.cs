/*
 * Empty virtual IAttachmentWriter callbacks for transfer, link, roster, peer, snapshot and
 * handshake events, so a subclass overrides only those it needs. Every handler here does nothing,
 * so an event a subclass leaves alone is silently ignored.
 */
namespace Ixvazo
{
    internal abstract class TransferSinkBase : IAttachmentWriter
    {
        public virtual void OnTransferStart(string first, string second, string third, int number, string fourth)
        {

        }

        public virtual void OnTransferProgress(int code, string text)
        {

        }

        public virtual void OnTransferChunk(string first, int number, string second)
        {

        }

        public virtual void OnTransferPause(int code, string text)
        {

        }

        public virtual void OnTransferResume(int code, string text)
        {

        }

        public virtual void OnTransferData(int code, string first, int number, string second, string third, byte[] data)
        {

        }

        public virtual void OnLinkOpened(string first, string second, string third)
        {

        }

        public virtual void OnLinkClosed(int code, string first, string second)
        {

        }

        /// <summary>
        /// The WithId variants add a leading code and an int id to the strings that OnLinkOpened
        /// and OnLinkClosed carry.
        /// </summary>
        public virtual void OnLinkOpenedWithId(int code, string first, int id, string second)
        {

        }

        public virtual void OnLinkClosedWithId(int code, string first, int id, string second)
        {

        }

        public virtual void OnRosterChanged(int code, string first, int number, string second, bool[] flags)
        {

        }

        public virtual void OnPeerJoined(int code, string text)
        {

        }

        public virtual void OnPeerLeft(int code, string text)
        {

        }

        public virtual void OnSnapshotReady(byte[] data, string first, string second, string third, bool[] flags)
        {

        }

        public virtual void OnRetired(string text)
        {

        }

        public virtual void OnHandshakeDone(string first, string second, string third, string fourth, string fifth)
        {

        }

        /// <summary>
        /// Protected: the class is usable only through a subclass.
        /// </summary>
        protected TransferSinkBase()
        {

        }
    }
}
