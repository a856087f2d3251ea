/*
 * Wraps an ArchiveProcessor behind string, byte-array and stream entry points, rethrowing each
 * PgpException from the processor's setters and operations as CryptoException, while getters
 * return processor values directly. The constructor creates the processor with this instance as
 * first argument and as owner unless another is given, then sets archive file, name prefix and
 * archive path to empty strings. Byte input arrives whole, as a StringHelper.CopyRange slice, or
 * as text encoded with the processor's encoding name. The five ReadSpan methods pass notifications
 * to an optional IStringListReader and drop them when none is set.
 */
using System;
using System.IO;

namespace Ixvazo
{
    internal class StoreWrapper : ProgressBase, ISpanReader, System.IDisposable
    {
        /// <summary>
        /// Created in the constructor and set to null by Dispose; other members use it without a
        /// null check.
        /// </summary>
        private ArchiveProcessor processor;
        /// <summary>
        /// Target of the ReadSpan forwards; null means those notifications are dropped.
        /// </summary>
        private IStringListReader listener;

        public StoreWrapper()
            : this((IStringListReader) null)
        {
        }

        public StoreWrapper(IStringListReader sink)
            : this(sink, (object) null)
        {
        }

        public StoreWrapper(IStringListReader sink, object owner)
        {
            listener = sink;

            // PgpExceptions during setup are swallowed; if the ArchiveProcessor constructor itself
            // throws, processor stays null and later calls throw NullReferenceException.
            try
            {
                processor = new ArchiveProcessor(this, owner == null ? this : owner);
                processor.SetArchiveFile("");
                processor.SetNamePrefix("");
                processor.SetArchivePath("");
            }
            catch (PgpException)
            {
            }
        }

        /// <summary>
        /// Disposes once and nulls the field, so a repeated Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (processor != null)
            {
                processor.Dispose();
                processor = null;
            }
        }

        /// <summary>
        /// Replaces the listener at any time; null stops forwarding.
        /// </summary>
        public void SetSink(IStringListReader sink)
        {
            listener = sink;
        }

        public string ReadAll()
        {
            return processor.GetArchiveFile();
        }

        public void WriteString(string value)
        {
            try
            {
                processor.SetArchiveFile(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Unlike KeyStoreFacade's setters, no clone is made before handing data to the processor.
        /// </summary>
        public void WriteBlock(byte[] data)
        {
            try
            {
                processor.SetArchiveData(data);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes StringHelper.CopyRange(data, offset, length) instead of the whole array, with no
        /// bounds check here.
        /// </summary>
        public void WriteRange(byte[] data, int offset, int length)
        {
            try
            {
                processor.SetArchiveData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Encodes with the processor's current encoding name, as WriteEncodedData does for
        /// OpenFromBytes.
        /// </summary>
        public void WriteEncoded(string text)
        {
            try
            {
                processor.SetArchiveData(TextEncoder.GetBytes(text, processor.GetEncodingName()));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string ReadChunk()
        {
            return processor.AttachCurrentThread();
        }

        public void SendText(string text)
        {
            try
            {
                processor.SetNamePrefix(text);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string ReadText()
        {
            return processor.GetArchivePath();
        }

        public void WriteLabel(string label)
        {
            try
            {
                processor.SetArchivePath(label);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public byte[] ReadBytes()
        {
            return processor.GetRecordFile();
        }

        /// <summary>
        /// WriteBytes, WriteSegment and WriteEncodedData give OpenFromBytes the same three input
        /// forms that WriteBlock, WriteRange and WriteEncoded give SetArchiveData.
        /// </summary>
        public void WriteBytes(byte[] data)
        {
            try
            {
                processor.OpenFromBytes(data);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void WriteSegment(byte[] data, int offset, int length)
        {
            try
            {
                processor.OpenFromBytes(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void WriteEncodedData(string text)
        {
            try
            {
                processor.OpenFromBytes(TextEncoder.GetBytes(text, processor.GetEncodingName()));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public bool IsReady()
        {
            return processor.IsReady();
        }

        /// <summary>
        /// Each of the following parameterless operations makes one processor call and discards any
        /// return value, wrapping a PgpException as CryptoException.
        /// </summary>
        public void Commit()
        {
            try
            {
                processor.RequestAbort();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Seal()
        {
            try
            {
                processor.IsWriteToFile();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Drain()
        {
            try
            {
                processor.CompressFiles();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns ApplyConfig's string unchanged.
        /// </summary>
        public string Query(string query)
        {
            try
            {
                return processor.ApplyConfig(query);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Restart()
        {
            try
            {
                processor.GetBytesProcessed();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Advance()
        {
            try
            {
                processor.StartTimeoutClock();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Skip()
        {
            try
            {
                processor.Reset();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Abort()
        {
            try
            {
                processor.GetDelay();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each stream method casts to ByteStream2; any other Stream type throws
        /// InvalidCastException, which is not a PgpException and so passes through unwrapped.
        /// </summary>
        public void LoadStream(System.IO.Stream stream)
        {
            try
            {
                processor.SetArchiveStream((ByteStream2) stream);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SaveStream(System.IO.Stream stream)
        {
            try
            {
                processor.SetOutputStream((ByteStream2) stream);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AppendStream(System.IO.Stream stream)
        {
            try
            {
                processor.SetInputStream((ByteStream2) stream);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each ReadSpan method forwards to the matching IStringListReader call, for example
        /// ReadSpanCode to ReadCount, when a listener is set; they are virtual so a subclass can
        /// intercept them.
        /// </summary>
        public virtual void ReadSpanFlags(int code, bool[] flags)
        {
            if (listener != null)
            {
                listener.ReadFlags(code, flags);
            }
        }

        public virtual void ReadSpanCode(int count)
        {
            if (listener != null)
            {
                listener.ReadCount(count);
            }
        }

        public virtual void ReadSpanEntry(string name, int first, int second, string text, bool[] flags)
        {
            if (listener != null)
            {
                listener.ReadEntry(name, first, second, text, flags);
            }
        }

        public virtual void ReadSpanList(string[] names, bool[] flags)
        {
            if (listener != null)
            {
                listener.ReadEntries(names, flags);
            }
        }

        public virtual void ReadSpanBlock(byte[] data, string name, long position, int length)
        {
            if (listener != null)
            {
                listener.ReadSpan(data, name, position, length);
            }
        }
    }
}
