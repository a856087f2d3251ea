using System;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Memory channel that hands its content to the session on close.
	/// </summary>
	sealed class SessionBufferStream : ByteStream2
	{
		/// <summary>
		/// The owning session.
		/// </summary>
		private IKeyEntry m_FTPConnection;

		/// <summary>
		/// memory channel.
		/// </summary>
		private MemoryOutputStream m_memory;

		/// <summary>
		/// Constructor; optionally starts with the data the session already holds.
		/// </summary>
		public SessionBufferStream(IKeyEntry conn, bool init )
		{
			m_FTPConnection = conn;
			m_memory = new MemoryOutputStream();
			if ( init )
			{
				// With init, the session's current data is copied in first, so new writes add to
				// it instead of replacing it.
				byte[] bytes = conn.GetFileData();
				if ( bytes!=null && bytes.Length!=0 )
				{
					m_memory.Write(bytes, 0, bytes.Length);
				}
			}
		}

		/// <summary>
		/// Write one byte to this channel. This method is from the super class.
		/// </summary>
		public override void WriteByte( int byteChar )
		{
			this.Write( new byte[] { (byte)(byteChar & 0xFF) }, 0, 1 );
		}

		/// <summary>
		/// Write all or part of the byte array to this channel. 
		/// This method is from the super class.
		/// </summary>
		/// <param name="buf"> the array buffer that holds the data to write. </param>
		/// <param name="ofs"> the offset in the buffer to start from </param>
		/// <param name="cnt"> the number of bytes to write </param>
		public override void Write( byte[] buf, int ofs, int cnt )
		{
			if ( m_memory==null )
				throw new System.IO.IOException( "The stream is closed.");
			m_memory.Write(buf, ofs, cnt);
		}

		/// <summary>
		/// Close memory file.
		/// </summary>
		public override void Close()
		{
			if ( m_memory!=null )
			{
				// On close, the buffered bytes are handed to the session through
				// SetBuffer. This happens only on the first Close.
				m_memory.Flush();
				m_FTPConnection.SetBuffer(m_memory.GetBytes());
				m_memory.Close();
				m_memory = null;
			}
		}

		/// <summary>
		/// Return the data length.
		/// </summary>
		/// <returns> data length </returns>
		public long GetLength()
		{
			if ( m_memory==null )
				throw new System.IO.IOException( "The file is closed.");
			return m_memory.Size();
		}
		
		/// <summary>
		/// Positioning is not supported by this stream.
		/// </summary>
		public void SetPosition(long position)
		{
			if ( m_memory==null )
				throw new System.IO.IOException( "The file is closed.");
			// Positioning is refused even on an open stream; the closed check only picks which
			// message is thrown.
			throw new System.IO.IOException( "It is not supported for the stream.");
		}

		/// <summary>
		/// Return the current position, which is the end of the data. 
		/// </summary>
		/// <returns> position </returns>
		public long GetPosition()
		{
			if ( m_memory==null )
				throw new System.IO.IOException( "The file is closed.");
			// The stream can only be appended to, so the position is always the current size.
			return m_memory.Size();
		}

		/// <summary>
		/// Check whether the memery stream is closed. 
		/// </summary>
		/// <returns> true or false </returns>
		public bool IsClosed()
		{
			return m_memory==null;
		}
	}
}
