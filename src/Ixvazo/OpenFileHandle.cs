/*
 * Tracks one open file or directory listing and serves reads, writes and enumeration against it.
 * Execute opens whatever the base path names: a FileAccessor for files, or a name list for
 * directories, chosen by the listing bit and the request flags. ReadAt and WriteAt then work on
 * the stream, NextEntry walks the list, and Close releases the stream. The flags field is a bit
 * set shared by all of these, and the ended bit makes Execute return early and NextEntry hand out
 * names without attributes.
 */
using System.IO;

namespace Ixvazo
{
	internal sealed class OpenFileHandle
	{
		public const int FlagRead = 1;
		public const int FlagWrite = 2;
		public const int FlagListing = 4;
		public const int FlagEnded = 128;
		public string handle = null;
		public string relativePath = null;
		public string basePath = null;
		public int flags = 0;
		public FileAccessor stream = null;
		public string[] entries = null;
		public int entryIndex = 0;
		/// <summary>
		/// Recorded by Execute and later passed to attribute population in NextEntry, so Execute
		/// must run before listing.
		/// </summary>
		private int protocolVersion;
		private bool appendMode = false;
		private SftpFileAttributes attributes = null;
		public OpenFileHandle(string path, bool isDirectory)
		{
			// A directory handle starts with only the listing bit; a file handle starts with none,
			// and OpenFile adds read and write later.
			if (isDirectory)
			{
				this.flags = OpenFileHandle.FlagListing;
			}
			this.relativePath = path;
		}
		public void SetStream(FileAccessor value)
		{
			this.stream = value;
		}
		public int GetFlags()
		{
			return this.flags;
		}
		public void SetFlags(int value)
		{
			this.flags = value;
		}
		public string GetHandle()
		{
			return this.handle;
		}
		public void SetHandle(string value)
		{
			this.handle = value;
		}
		public string GetRelativePath()
		{
			return this.relativePath;
		}
		public void SetRelativePath(string value)
		{
			this.relativePath = value;
		}
		public string GetBasePath()
		{
			return this.basePath;
		}
		public void SetBasePath(string value)
		{
			this.basePath = value;
		}
		public void SetEntries(string[] value)
		{
			this.entries = value;
		}
		public void SetAttributes(SftpFileAttributes value)
		{
			this.attributes = value;
		}
		public SftpFileAttributes GetAttributes()
		{
			return this.attributes;
		}
		public bool IsEnded()
		{
			return (this.flags & OpenFileHandle.FlagEnded) != 0;
		}
		public void MarkEnded()
		{
			this.flags |= OpenFileHandle.FlagEnded;
		}
		public bool IsListing()
		{
			return (this.flags & OpenFileHandle.FlagListing) != 0;
		}
		public bool IsRead()
		{
			return (this.flags & OpenFileHandle.FlagRead) != 0;
		}
		public bool IsWrite()
		{
			return (this.flags & OpenFileHandle.FlagWrite) != 0;
		}
		public bool IsClosed()
		{
			return this.stream == null;
		}
		public int Execute(int access, int openFlags, SftpFileAttributes fileAttributes, int version)
		{
			this.protocolVersion = version;
			if (this.IsEnded())
			{
				return 0;
			}
			// The path opened comes from the base path, not from the relative path given to the
			// constructor.
			FilePath path = new FilePath(this.GetBasePath());
			if (this.IsListing())
			{
				return this.OpenDirectory(path, openFlags);
			}
			if (version <= ProtocolLevels.VersionFour)
			{
				return this.OpenFile(path, openFlags, fileAttributes);
			}
			return this.OpenFileExtended(path, access, openFlags, fileAttributes);
		}
		public int ReadAt(byte[] buffer, long offset)
		{
			if (this.stream == null)
			{
				return 0;
			}
			// Reading at or past the end returns 0 before any seek; for a 100-byte file, offset
			// 100 yields 0.
			if (offset >= this.stream.Length)
			{
				return 0;
			}
			this.stream.SeekTo(offset);
			return this.stream.Read(buffer);
		}
		public void WriteAt(byte[] buffer, long offset)
		{
			if (this.stream == null)
			{
				return;
			}
			// Writing past the end first extends the file to the offset: with length 10 and offset
			// 20 the length becomes 20 and the data lands at 20. Append mode is applied after
			// this, so the write then goes to the current end, including any length just added.
			if (offset > this.stream.Length)
			{
				this.stream.SetLength(offset);
			}
			if (this.appendMode)
			{
				offset = this.stream.Length;
			}
			this.stream.SeekTo(offset);
			this.stream.Write(buffer);
		}
		public bool NextEntry(string[] name, SftpFileAttributes fileAttributes, bool followLinks)
		{
			if (this.IsListing() && this.entries != null)
			{
				while (this.entryIndex < this.entries.Length)
				{
					// The index advances before any check, so every entry is handed out at most
					// once, including those skipped when attribute population fails.
					name[0] = this.entries[this.entryIndex++];
					if (this.IsEnded())
					{
						return true;
					}
					if (SftpHelper.PopulateAttributes(new FilePath(this.basePath, name[0]), fileAttributes, this.protocolVersion, followLinks))
					{
						return true;
					}
				}
			}
			return false;
		}
		public void Close()
		{
			if (this.stream != null)
			{
				try
				{
					this.stream.Close();
				}
				catch (System.IO.IOException)
				{
				}
				// Cleared even when closing threw an IOException, so a second Close does nothing
				// and IsClosed turns true.
				this.stream = null;
			}
		}
		private int OpenFile(FilePath path, int openFlags, SftpFileAttributes fileAttributes)
		{
			string mode = "r";
			// The open request uses the same bit values as FlagRead and FlagWrite, so those bits
			// are copied into this handle's flags; the mode string becomes "rw" only when writing
			// is requested.
			if ((openFlags & OpenFileHandle.FlagRead) != 0)
			{
				this.flags |= OpenFileHandle.FlagRead;
			}
			if ((openFlags & OpenFileHandle.FlagWrite) != 0)
			{
				mode += "w";
				this.flags |= OpenFileHandle.FlagWrite;
			}
			// Returns 2 when the file is missing and creation was not requested, and 11 when
			// exclusive creation meets an existing file; both return before any stream is opened
			// but after the read and write bits are set.
			if ((openFlags & SftpFileAttributes.FxfCreate) == 0 && !path.Exists())
			{
				return 2;
			}
			if ((openFlags & SftpFileAttributes.FxfExclusive) != 0 && path.Exists())
			{
				return 11;
			}
			if ((openFlags & SftpFileAttributes.FxfTruncate) != 0 && path.Exists())
			{
				path.Delete();
			}
			if ((openFlags & SftpFileAttributes.FxfAppend) != 0)
			{
				this.appendMode = true;
			}
			try
			{
				this.stream = new FileAccessor(path, mode);
			}
			catch (PathTooLongException ex)
			{
				// On PathTooLongException a second open through the path's own stream is tried,
				// and the original exception is rethrown when that yields null.
				System.IO.FileStream fileStream = path.OpenStream(mode);
				if (fileStream != null)
				{
					this.stream = new FileAccessor(fileStream);
				}
				else
				{
					throw ex;
				}
			}
			return 0;
		}
		private int OpenFileExtended(FilePath path, int access, int openFlags, SftpFileAttributes fileAttributes)
		{
			throw new PgpException(-1, "Not supported yet");
		}
		private int OpenDirectory(FilePath path, int openFlags)
		{
			if (!path.IsDirectory())
			{
				return 19;
			}
			this.entryIndex = 0;
			this.entries = path.List();
			if (this.entries == null)
			{
				return 3;
			}
			for (int index = 0; index < this.entries.Length; index++)
			{
				this.entries[index] = this.GetFileName(this.entries[index]);
			}
			// With the read bit set the list is rebuilt from a filtered copy, so entries may
			// shrink and entryIndex then counts within the filtered array.
			if ((openFlags & OpenFileHandle.FlagRead) == OpenFileHandle.FlagRead)
			{
				ObjectList validEntries = new ObjectList();
				for (int index = 0; index < this.entries.Length; index++)
				{
					if (!SftpHelper.IsEntryValid(new FilePath(this.GetBasePath() + "\\" + this.entries[index])))
					{
						validEntries.Add(this.entries[index]);
					}
				}
				this.entries = new string[validEntries.GetCount()];
				for (int index = 0; index < this.entries.Length; index++)
				{
					this.entries[index] = (string)validEntries.Get(index);
				}
			}
			return 0;
		}
		private string GetFileName(string path)
		{
			FilePath file = new FilePath(path);
			return file.GetName();
		}
	}
}
