using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Disk channel backed by a local file.
	/// </summary>
	sealed class LocalFileStream : ByteStream2
	{
		///
		/// private members.
		///

		/// <summary>
		/// The local file object. 
		/// </summary>
		private FileAccessor m_file;

		///
		/// public methods.
		///

		public LocalFileStream(string fileName, bool append)
		{
			// Three cases: a new file is created, an existing file is truncated by deleting and
			// recreating it, or an existing file is opened and positioned at its end so that
			// writes append.
			FilePath f = new FilePath(fileName);
			if (!f.Exists())
			{
				if (!f.CreateNewFile())
					throw new IOException("Failed to create file.");
				m_file = new FileAccessor(fileName, "rw");
			}
			else
			{
				// Without append the old content is removed by delete-then-create rather than by
				// truncation, so a failure between the two steps leaves no file at all.
				if (!append)
				{
					if (!f.Delete())
						throw new IOException("Failed to delete old file.");
					if (!f.CreateNewFile())
						throw new IOException("Failed to create file.");
					m_file = new FileAccessor(fileName, "rw");
				}
				else
				{
					m_file = new FileAccessor(fileName, "rw");
					// Appending depends on the accessor already being open, because GetLength and
					// SetPosition throw while m_file is null.
					SetPosition(GetLength());
				}
			}
		}

		/// <summary> 
		/// Write one byte to this channel. This method is from the super class.
		/// </summary>
		/// <param name="byteChar"> byte to write </param>
		public override void WriteByte(int byteChar)
		{
			// Only the low 8 bits are kept, so 0x1FF writes 0xFF.
			this.Write(new byte[] { (byte)(byteChar & 0xFF) }, 0, 1);
		}

		/// <summary>
		/// Write all or part of the byte array to this channel.
		/// This method is from the super class.
		/// </summary>
		/// <param name="buf"> the array buffer that holds the data to write. </param>
		/// <param name="ofs"> the offset in the buffer to start from </param>
		/// <param name="cnt"> the number of bytes to write </param>
		public override void Write(byte[] buf, int ofs, int cnt)
		{
			if (m_file == null)
				throw new IOException("The file is closed.");
			m_file.WriteRange(buf, ofs, cnt);
		}

		/// <summary>
		/// Close disk channel.
		/// </summary>
		public override void Close()
		{
			// Close can be called more than once; the second call does nothing because m_file is
			// already null.
			if (m_file != null)
			{
				m_file.Close();
				m_file = null;
			}
		}

		/// <summary> 
		/// Get current file position. 
		/// </summary>
		/// <returns> file position </returns>
		public long GetPosition()
		{
			if (m_file == null)
				throw new IOException("The file is closed.");
			return m_file.GetPosition();
		}

		/// <summary> 
		/// Position to the specified location. 
		/// </summary>
		/// <param name="pos"> location of file pointer </param>
		public void SetPosition(long pos)
		{
			if (m_file == null)
				throw new IOException("The file is closed.");
			m_file.SeekTo(pos);
		}

		/// <summary> 
		/// Get length of file. 
		/// </summary>
		/// <returns> length of file </returns>
		public long GetLength()
		{
			if (m_file == null)
				throw new IOException("The file is closed.");
			return m_file.Length;
		}

		/// <summary> 
		/// Return true if the channel is closed. 
		/// </summary>
		/// <returns> true or false </returns>
		public bool IsClosed()
		{
			return m_file == null;
		}
	}
}
