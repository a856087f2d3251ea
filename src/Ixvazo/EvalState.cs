namespace Ixvazo
{
	/// <summary>
	/// State of one SFTP operation in progress: its parameters, its progress and the request ids
	/// (marks) still awaiting a response, together with the responses (frames) received for them.
	/// Marks and frames are kept in the order they arrive.
	/// </summary>
	internal sealed class EvalState
	{
		/// <summary>
		/// Kind of operation (the SFTP packet type it started with, or an internal code).
		/// </summary>
		internal int Position;

		/// <summary>
		/// Step the operation has reached; 99 when it is finished.
		/// </summary>
		internal int Flags;

		/// <summary>
		/// Identifier under which the operation is reported and can be cancelled.
		/// </summary>
		internal string Label;

		/// <summary>
		/// Local file name.
		/// </summary>
		internal string Name;

		/// <summary>
		/// Remote directory.
		/// </summary>
		internal string InputPath;

		/// <summary>
		/// Remote file name (or pattern).
		/// </summary>
		internal string OutputPath;

		/// <summary>
		/// New name for a rename.
		/// </summary>
		internal string Extension;

		/// <summary>
		/// Remote path being built or resolved.
		/// </summary>
		internal string Tag;

		/// <summary>
		/// Include pattern for directory listings.
		/// </summary>
		internal string Password;

		/// <summary>
		/// Date format for directory listings.
		/// </summary>
		internal string Comment;

		/// <summary>
		/// Remote file handle.
		/// </summary>
		internal byte[] Checksum;

		/// <summary>
		/// Remote directory handle.
		/// </summary>
		internal byte[] FooterBytes;

		/// <summary>
		/// Newline sequence of the remote side.
		/// </summary>
		internal byte[] HeaderBytes;

		/// <summary>
		/// Newline sequence of the local side.
		/// </summary>
		internal byte[] WorkBuffer;

		/// <summary>
		/// Data buffer for reads and writes.
		/// </summary>
		internal byte[] Buffer;

		/// <summary>
		/// Error that ended the operation, or null.
		/// </summary>
		internal PgpException Checksummer;

		/// <summary>
		/// File attributes read or to be set.
		/// </summary>
		internal SftpFileAttributes BlockTable;

		/// <summary>
		/// Time of the next progress report.
		/// </summary>
		internal SyndicationDate RecordHeader;

		/// <summary>
		/// Local stream that downloaded data is written to.
		/// </summary>
		internal ByteStream2 InputStream;

		/// <summary>
		/// Local stream that uploaded data is read from.
		/// </summary>
		internal ByteStream2 OutputStream;

		/// <summary>
		/// Path segments still to be created.
		/// </summary>
		internal ObjectList Settings = new ObjectList();

		/// <summary>
		/// Offset at which the transfer started.
		/// </summary>
		internal long TotalSize;

		/// <summary>
		/// Offset of the next read request.
		/// </summary>
		internal long BytesRead;

		/// <summary>
		/// Bytes confirmed so far.
		/// </summary>
		internal long BytesWritten;

		/// <summary>
		/// Total size of the transfer; 0 when unknown.
		/// </summary>
		internal long Offset;

		/// <summary>
		/// Byte limit for a partial download; 0 for none.
		/// </summary>
		internal long StartOffset;

		/// <summary>
		/// Offset to resume from.
		/// </summary>
		internal long EndOffset;

		/// <summary>
		/// Bytes delivered so far for a partial download.
		/// </summary>
		internal int BlockCount;

		/// <summary>
		/// Length of a single read or write.
		/// </summary>
		internal int BlockSize;

		/// <summary>
		/// Size of each data request.
		/// </summary>
		internal int MinLevel;

		/// <summary>
		/// Control byte for path resolution requests.
		/// </summary>
		internal int MaxLevel;

		/// <summary>
		/// Number of requests kept outstanding at once.
		/// </summary>
		internal int ThreadCount;

		/// <summary>
		/// Seconds between progress reports.
		/// </summary>
		internal int DictionarySize;

		/// <summary>
		/// Transfer mode (1 for text, with newline conversion).
		/// </summary>
		internal int WindowSize;

		/// <summary>
		/// Requested protocol version.
		/// </summary>
		internal int RetryCount;

		/// <summary>
		/// Retries made for the current request.
		/// </summary>
		internal int Version;

		/// <summary>
		/// True to overwrite rather than append or resume.
		/// </summary>
		internal bool HasHeader;

		/// <summary>
		/// True to preserve file times.
		/// </summary>
		internal bool HasFooter;

		/// <summary>
		/// True when a handle is opened for writing.
		/// </summary>
		internal bool IsOpen;

		/// <summary>
		/// True when backslashes are allowed in remote names.
		/// </summary>
		internal bool IsFinal;

		/// <summary>
		/// True to follow symbolic links.
		/// </summary>
		internal bool IsDirty;

		/// <summary>
		/// True when progress is reported by time.
		/// </summary>
		internal bool IsEncoded;

		/// <summary>
		/// Result of an existence check.
		/// </summary>
		internal bool IsCompressed;

		/// <summary>
		/// True when name matching ignores case.
		/// </summary>
		internal bool KeepTemp;

		/// <summary>
		/// True when the local file is kept open by the writer.
		/// </summary>
		internal bool DeleteOnClose;

		private readonly System.Collections.Generic.List<int> marks = new System.Collections.Generic.List<int>();
		private readonly System.Collections.Generic.List<ByteBuffer4> frames = new System.Collections.Generic.List<ByteBuffer4>();

		/// <summary>
		/// Records the id of a request sent for this operation.
		/// </summary>
		internal void PushMark(int requestId)
		{
			marks.Add(requestId);
		}

		internal bool IsMarked(int requestId)
		{
			return marks.Contains(requestId);
		}

		internal int MarkCount()
		{
			return marks.Count;
		}

		/// <summary>
		/// The oldest outstanding request id; -1 when there is none.
		/// </summary>
		internal int PeekMark()
		{
			if (marks.Count == 0)
			{
				return -1;
			}
			return marks[0];
		}

		/// <summary>
		/// Drops the oldest outstanding request id once its response has been handled.
		/// </summary>
		internal void ClearMarks()
		{
			if (marks.Count > 0)
			{
				marks.RemoveAt(0);
			}
		}

		/// <summary>
		/// Stores a response received for one of the marked requests.
		/// </summary>
		internal void PushFrame(ByteBuffer4 frame)
		{
			frames.Add(frame);
		}

		internal int FrameCount()
		{
			return frames.Count;
		}

		/// <summary>
		/// The oldest response not yet handled; null when there is none.
		/// </summary>
		internal ByteBuffer4 PeekFrame()
		{
			if (frames.Count == 0)
			{
				return null;
			}
			return frames[0];
		}

		/// <summary>
		/// Drops the oldest response once it has been handled.
		/// </summary>
		internal void ClearFrames()
		{
			if (frames.Count > 0)
			{
				frames.RemoveAt(0);
			}
		}

		/// <summary>
		/// Closes the local streams and forgets them; a failure on the first still closes the
		/// second before it is passed on.
		/// </summary>
		internal void CloseStreams()
		{
			ByteStream2 input = InputStream;
			ByteStream2 output = OutputStream;
			InputStream = null;
			OutputStream = null;
			try
			{
				if (input != null)
				{
					input.Close();
				}
			}
			finally
			{
				if (output != null)
				{
					output.Close();
				}
			}
		}
	}
}
