/*
 * Write-only stream that collects bytes in a 4096-byte buffer. A full buffer is only flushed when
 * the next byte arrives, or on Flush or Close. Each flush sends the buffered bytes to one of two
 * sinks chosen by the constructor (an RCD via EN or an RBQ via e). It then feeds them into the lz
 * digest and, if given, the RjC object, and empties the buffer. An IOException raised during a
 * flush is rethrown wrapped in RBi.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed class RYB : Stream, RYz
	{
		private const int BufferSize = 4096;

		private lz _digest;
		private byte[] _singleByte;
		private byte[] _buffer;
		private RBQ _outputStream;
		private RCD _baseStream;
		/// <summary>
		/// Picks the sink in Flush. True sends output to _baseStream; false sends it to
		/// _outputStream.
		/// </summary>
		private bool _useBaseStream;
		private RjC _aux;
		/// <summary>
		/// Only set from outside through SetProcessedSize. Length reports it; Position reports
		/// _bytesWritten.
		/// </summary>
		private long _size;
		private long _bytesWritten;
		private int _bufferPosition;

		public RYB(RBQ baseStream, RjC aux)
		{
            _digest = new lz();
            _singleByte = new byte[1];
            _buffer = new byte[BufferSize];
            this._outputStream = baseStream;
            this._useBaseStream = false;
            this._aux = aux;
        }

        public RYB(RCD baseStream, RjC aux)
        {
            _digest = new lz();
            _singleByte = new byte[1];
            _buffer = new byte[BufferSize];
            this._baseStream = baseStream;
            this._useBaseStream = true;
            this._aux = aux;
        }


		public long GetProcessedSize()
		{
	    	return
				_size;
		}
    
		public void SetProcessedSize(long size)
		{
			_size = size;
		}

		public RCD GetBaseStream()
		{
			return (RCD)(Stream)this;
		}

		public int GetProgress()
		{
			return (int)_digest.w();
		}

		public long CalcSize()
		{
			return
				_bytesWritten;
		}

		/// <summary>
		/// Only the low 8 bits are stored, so 0x1FF becomes 0xFF. The count grows before the byte
		/// is buffered, so Position includes bytes not yet flushed.
		/// </summary>
		public void Write(int b)
		{
            _bytesWritten++;
            if (_bufferPosition >= BufferSize)
                Flush();
            _buffer[_bufferPosition++] = (byte)(b & 0xFF);
        }

        /// <summary>
        /// Copies in chunks no larger than the free space. For example, with 4000 bytes buffered
        /// and count 200, the first pass copies 96 and fills the buffer. The next pass flushes it
        /// and copies the other 104.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) 
        {
            _bytesWritten += count;
            int bufferOffset = offset;
            while (count > 0)
            {
                if (_bufferPosition >= BufferSize)
                    Flush();
                int toCopy = BufferSize - _bufferPosition;
                int realToCopy = toCopy < count ? toCopy : count;
                for (int i = 0; i < realToCopy; i++)
                 _buffer[_bufferPosition + i] = buffer[bufferOffset + i];
                bufferOffset += realToCopy;
                _bufferPosition += realToCopy;
                count -= realToCopy;
            }
        }

        public override void WriteByte(byte value)
        {
            Write(value);
        }

        public override void Close()
        {
            Flush();
            base.Close();
        }

        /// <summary>
        /// When the RCD sink is selected but null, output is skipped. The bytes are still digested,
        /// passed to the RjC object and dropped. An empty buffer is passed on with length 0.
        /// </summary>
        public override void Flush()
        {
            try
            {
                if (_useBaseStream)
                { if (_baseStream != null) _baseStream.EN(_buffer, 0, _bufferPosition); }
                else
                    _outputStream.e(_buffer, 0, _bufferPosition);

                _digest.T(_buffer, 0, (uint)_bufferPosition);

                if (_aux != null)
                { _aux.QV(_buffer, 0, _bufferPosition); }

                _bufferPosition = 0;
            }
            
            catch (IOException ex)
            { throw new RBi(ex); }
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return GetProcessedSize(); } }
        public override long Position
        {
            get { return CalcSize(); }
            set { }
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        { throw new System.NotSupportedException("no need to implement"); }

        public override void SetLength(long value)
        { throw new System.NotSupportedException("no need to implement"); }
        public override int Read(byte[] buffer, int offset, int count)
        { throw new System.NotSupportedException("no need to implement"); }
    }
}
