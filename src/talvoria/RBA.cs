/*
 * Joins several readable streams into one forward-only stream that yields their bytes in list
 * order. The first Read creates a lazy enumerator, and every later Read keeps pulling bytes from
 * it. Seeking, writing and setting the length do nothing. Disposing this stream also disposes
 * every stream in the list.
 */
using System.Collections.Generic;
using System.IO;

namespace talvoria
{
	internal sealed class RBA : Stream
	{
		private List<Stream> _streamList;
		private long _bytePosition;

        /// <summary>
        /// Walks the list by index and drains each stream one byte at a time with ReadByte until it
        /// returns -1. Null entries are skipped. Count is re-read on each pass, so a stream
        /// appended before the walk reaches the end is still read.
        /// </summary>
        private IEnumerator<int> GetEnumerator()
        {
            for (int i = 0; i < _streamList.Count; i++)
            {
                var baseStream = _streamList[i];
                if (baseStream != null)
                {
                    int r = baseStream.ReadByte();
                    while (r != -1)
                    {
                        // Counted before the yield, so Position equals the number of bytes handed
                        // to Read so far.
                        _bytePosition++;
                        yield return r;
                        r = baseStream.ReadByte();
                    }
                }
            }
        }

        public RBA(params Stream[] streamsList)
        {
		    _streamList = new List<Stream>(streamsList);
		}

		public RBA()
		{
			_streamList = new List<Stream>();
		}


		public void AddStream(Stream stream)
		{
		    if (_streamList == null) _streamList = new List<Stream>();
			_streamList.Add(stream);
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override void Flush()
		{
			
		}

		public override long Length
		{
			get
			{
				long length = 0;
				if (_streamList != null)
				{
					for (int index = 0; index < _streamList.Count; index++)
					{
						var s = _streamList[index];
						length += s.Length;
					}
				}
				return length;
			}
		}

		public override long Position
		{
			get
			{
				return _bytePosition;
			}

			set
			{
			}
		}
	    
		private IEnumerator<int> _enumerator;
	    
		/// <summary>
		/// Copies one byte per step. A target index outside the buffer is skipped instead of
		/// throwing. For example, offset 2 and count 5 into a 4-byte buffer fills only indexes 2
		/// and 3 and returns 2. Once every stream is drained, it returns 0.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
		    if (_enumerator == null)
		    { _enumerator = GetEnumerator(); }

			int readSize = 0;

			if (buffer != null)
			{
    		    for (int index = 0; index < count; index++)
    		    {
        			int realPosition = offset + index;
        			if ((realPosition >= 0) && 
        				(realPosition < buffer.Length) && 
        				_enumerator.MoveNext())
        			    {
        				    readSize++;
        					buffer[realPosition] = (byte)_enumerator.Current;
        			}
    		    }
			}

			return readSize;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return 0;
		}

		public override void SetLength(long value)
		{
		
		}

		public override void Write(byte[] bytes, int position, int count)
		{
			
		}

		/// <summary>
		/// Null entries are skipped. Every other stream in the list is disposed, so callers must
		/// not reuse them afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		    base.Dispose(disposing);
            if (_streamList != null)
            {
                for (int index = 0; index < _streamList.Count; index++)
                {
                    var s = _streamList[index];
                    s?.Dispose();
                }
            }
		}
	}
}
