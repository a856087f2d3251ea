/*
 * Supplies empty default bodies for the IFileWriter calls, so a subclass overrides only the calls
 * it needs and every other call silently does nothing. No state is kept and no call order is
 * enforced here, so any pairing of BeginFile and EndFile by fileId is left to overriding classes.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// Being abstract, it cannot be created directly and serves only as a base for concrete
    /// handlers.
    /// </summary>
    abstract class MessageHandlerBase : IFileWriter
    {

        public virtual void BeginFile(int fileId)
        {
        }

        public virtual void WriteFileLine(int fileId, string line)
        {

        }

        public virtual void WriteFileFlags(int fileId, int count, bool[] flags)
        {
        }

        public virtual void WriteFileEntry(string key, string value)
        {
        }

        public virtual void WriteFileField(int fileId, string name, string value)
        {
        }

        public virtual void WriteFileRange(int fileId, long start, long end, int length)
        {
        }

        public virtual void WriteFileRecord(string name, string path, string type, int version, string hash, long size, string date)
        {
        }

        public virtual void WriteFileHeader(string name, string path, string type, int version)
        {
        }

        /// <summary>
        /// Byte here and byte in WriteFileBuffer name the same System type.
        /// </summary>
        public virtual void WriteFileBlock(Byte[] data, string name, string path, string type, bool[] flags)
        {
        }

        public virtual void WriteFileName(string name)
        {
        }

        public virtual void EndFile(int fileId)
        {
        }

        public virtual void WriteFileBuffer(int fileId, long offset, int count, byte[] buffer)
        {
        }
    }
}
