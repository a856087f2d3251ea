/*
 * Forwards S/MIME log messages to whichever session type it was built with, adding an "SMIME: "
 * prefix; the two block methods accept their data and discard it.
 */
namespace Ixvazo
{
    internal sealed class SmimeLogger : IBlockWriter
    {
        private OftpSession2 session2;
        private OftpSession session;

        public SmimeLogger(OftpSession2 owner)
        {
            session2 = owner;
            session = null;
        }

        public SmimeLogger(OftpSession owner)
        {
            session2 = null;
            session = owner;
        }

        /// <summary>
        /// Each constructor leaves one of the two fields null, so at most one session receives each
        /// message.
        /// </summary>
        public void WriteTokenCode(int level, string message)
        {
            if (session2 != null)
            {
                session2.WriteTokenCode(level, "SMIME: " + message);
            }
            if (session != null)
            {
                session.WriteTokenCode(level, "SMIME: " + message);
            }
        }

        public void WriteBlockEntry(string first, string second, string third, string fourth) { }

        public void WriteBlockBuffer(string first, string second, string third, byte[] data) { }
    }
}
