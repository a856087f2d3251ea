using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// A file or directory path with file-system queries. Failures give false, null or 0 rather
	/// than exceptions, except where noted. Times are Unix milliseconds.
	/// </summary>
	internal sealed class FilePath
	{
		/// <summary>
		/// Full paths longer than this many characters count as long paths.
		/// </summary>
		internal const int LongPathThreshold = 247;

		private FileNotFoundException pathError;
		private FileInfo fileInfo;
		private string originalPath;

		/// <summary>
		/// Never throws for a bad path: the failure is kept in pathError and rethrown later by
		/// FullPathStrict or CreateFileIfAbsent.
		/// </summary>
		internal FilePath(string path)
		{
			originalPath = path;
			// An empty path gets no FileInfo, so every query then answers empty, false or throws
			// pathError.
			if (path.Equals(""))
			{
				fileInfo = null;
				pathError = new FileNotFoundException("File path is empty.");
				return;
			}
			try
			{
				fileInfo = new FileInfo(path);
			}
			catch (Exception error)
			{
				fileInfo = null;
				pathError = new FileNotFoundException("File " + path + " not found. Error: " + error.Message);
				return;
			}
		}

		internal FilePath(string directory, string name) : this(Combine(directory, name))
		{
		}

		private static string Combine(string directory, string name)
		{
			// Two empty parts stay empty so the constructor takes its empty-path branch.
			if (directory.Equals("") && name.Equals(""))
			{
				return "";
			}
			return Path.Combine(directory, name);
		}

		/// <summary>
		/// Also true when GetFullPath throws PathTooLongException; other exceptions from GetFullPath
		/// reach the caller.
		/// </summary>
		public static bool IsLongPath(string path)
		{
			try
			{
				if (Path.GetFullPath(path).Length > LongPathThreshold)
				{
					return true;
				}
				return false;
			}
			catch (PathTooLongException)
			{
				return true;
			}
		}

		/// <summary>
		/// The directory part; empty when the path could not be parsed.
		/// </summary>
		internal string DirectoryName()
		{
			if (fileInfo != null)
			{
				return fileInfo.DirectoryName;
			}
			return "";
		}

		internal string GetParent()
		{
			return DirectoryName();
		}

		/// <summary>
		/// The last name in the path.
		/// </summary>
		internal string FileName()
		{
			if (fileInfo != null)
			{
				return fileInfo.Name;
			}
			return "";
		}

		internal string GetName()
		{
			return FileName();
		}

		internal string GetFileName()
		{
			return GetName();
		}

		internal bool PathExists()
		{
			if (fileInfo != null)
			{
				// FileInfo.Exists is false for a directory, so the directory check is needed too.
				fileInfo.Refresh();
				return fileInfo.Exists || IsDirectory();
			}
			return false;
		}

		internal bool Exists()
		{
			return PathExists();
		}

		/// <summary>
		/// Deletes the file or empty directory; false when nothing was there or it could not be
		/// deleted.
		/// </summary>
		internal bool DeletePath()
		{
			if (!Exists())
			{
				return false;
			}
			try
			{
				// Directory.Delete without the recursive flag fails on a non-empty directory, which
				// ends up as false.
				if (IsDirectory())
				{
					Directory.Delete(fileInfo.FullName);
				}
				else
				{
					fileInfo.Delete();
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		internal bool Delete()
		{
			return DeletePath();
		}

		/// <summary>
		/// Size in bytes; 0 for a directory, a missing file or an unparsable path.
		/// </summary>
		internal long SizeInBytes
		{
			get
			{
				try
				{
					if (fileInfo == null)
					{
						return 0;
					}
					fileInfo.Refresh();
					if (!fileInfo.Exists)
					{
						return 0;
					}
					return fileInfo.Length;
				}
				catch (IOException)
				{
					return 0;
				}
			}
		}

		internal long Length
		{
			get
			{
				return SizeInBytes;
			}
		}

		private FileSystemInfo Entry()
		{
			if (IsDirectory())
			{
				return new DirectoryInfo(fileInfo.FullName);
			}
			return fileInfo;
		}

		/// <summary>
		/// Last write time; 0 when the path does not exist.
		/// </summary>
		internal long LastWriteMillis()
		{
			if (!Exists())
			{
				return 0;
			}
			return TimeConverter.ToUnixMillis(Entry().LastWriteTime.Ticks);
		}

		internal long LastModified()
		{
			return LastWriteMillis();
		}

		internal long GetLastWriteTime()
		{
			return LastModified();
		}

		/// <summary>
		/// Creation time; 0 when the path does not exist.
		/// </summary>
		internal long CreationMillis()
		{
			if (!Exists())
			{
				return 0;
			}
			return TimeConverter.ToUnixMillis(Entry().CreationTime.Ticks);
		}

		internal long GetCreationTime()
		{
			return CreationMillis();
		}

		/// <summary>
		/// Last access time; 0 when the path does not exist.
		/// </summary>
		internal long LastAccessMillis()
		{
			if (!Exists())
			{
				return 0;
			}
			return TimeConverter.ToUnixMillis(Entry().LastAccessTime.Ticks);
		}

		internal long GetLastAccessTime()
		{
			return LastAccessMillis();
		}

		/// <summary>
		/// Sets the last write time. Only IOException becomes false; other failures, such as
		/// denied access, reach the caller.
		/// </summary>
		internal bool TrySetLastWriteTime(long time)
		{
			try
			{
				Entry().LastWriteTime = new DateTime(TimeConverter.FromUnixMillis(time));
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		internal bool SetLastWriteTime(long time)
		{
			return SetLastModified(time);
		}

		internal bool SetLastModified(long time)
		{
			return TrySetLastWriteTime(time);
		}

		/// <summary>
		/// Sets the last access time; IOException becomes false.
		/// </summary>
		internal bool TrySetLastAccessTime(long time)
		{
			try
			{
				Entry().LastAccessTime = new DateTime(TimeConverter.FromUnixMillis(time));
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		internal bool SetLastAccessTime(long time)
		{
			return TrySetLastAccessTime(time);
		}

		/// <summary>
		/// Sets the creation time; IOException becomes false.
		/// </summary>
		internal bool TrySetCreationTime(long time)
		{
			try
			{
				Entry().CreationTime = new DateTime(TimeConverter.FromUnixMillis(time));
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		internal bool SetCreationTime(long time)
		{
			return TrySetCreationTime(time);
		}

		internal FileAttributes GetAttributes()
		{
			return Entry().Attributes;
		}

		internal void SetAttributes(FileAttributes attributes)
		{
			Entry().Attributes = attributes;
		}

		private static string CreateTempFileName()
		{
			return Path.GetTempFileName();
		}

		/// <summary>
		/// GetTempFileName creates an empty file on disk, so the returned object already exists.
		/// The prefix and suffix are not used.
		/// </summary>
		internal static FilePath NewTempFile(string prefix, string suffix)
		{
			return new FilePath(CreateTempFileName());
		}

		internal static FilePath CreateTempFile(string prefix, string suffix)
		{
			return NewTempFile(prefix, suffix);
		}

		internal static FilePath CreateTemp(string prefix, string suffix)
		{
			return CreateTempFile(prefix, suffix);
		}

		/// <summary>
		/// Only builds a random name inside the directory; no file is created.
		/// </summary>
		internal static FilePath WithRandomName(string prefix, string suffix, FilePath directory)
		{
			string path = directory.GetAbsolutePath();
			// Adds a separator only when one is missing, so "dir" and "dir/" give the same result.
			if (!path.EndsWith(new string(Path.DirectorySeparatorChar, 1), StringComparison.Ordinal))
			{
				path += Path.DirectorySeparatorChar;
			}
			path += Path.GetRandomFileName();
			return new FilePath(path);
		}

		internal static FilePath CreateTempFile(string prefix, string suffix, FilePath directory)
		{
			return WithRandomName(prefix, suffix, directory);
		}

		/// <summary>
		/// An empty or null directory gives a created temp file; otherwise only a name is built.
		/// </summary>
		internal static FilePath TempPathIn(string directory)
		{
			string path = null;
			if (string.IsNullOrEmpty(directory))
			{
				path = Path.GetTempFileName();
			}
			else
			{
				path = Path.Combine(directory, Path.GetRandomFileName());
			}
			return new FilePath(path);
		}

		internal static FilePath CreateTempFile(string directory)
		{
			return TempPathIn(directory);
		}

		internal static FilePath CreateTemp(string directory)
		{
			return CreateTempFile(directory);
		}

		internal static FilePath FromPath(string directory)
		{
			return CreateTempFile(directory);
		}

		/// <summary>
		/// The directory separator as a string.
		/// </summary>
		public static string SeparatorString
		{
			get
			{
				return "" + Path.DirectorySeparatorChar;
			}
		}

		public static string Separator
		{
			get
			{
				return SeparatorString;
			}
		}

		internal static char DirSeparatorChar
		{
			get
			{
				return Path.DirectorySeparatorChar;
			}
		}

		internal static char SeparatorChar
		{
			get
			{
				return DirSeparatorChar;
			}
		}

		/// <summary>
		/// Returns true only when this call created the file, and false when it already existed.
		/// </summary>
		internal bool CreateFileIfAbsent()
		{
			if (fileInfo == null && pathError != null)
			{
				throw pathError;
			}
			fileInfo.Refresh();
			if (fileInfo.Exists)
			{
				return false;
			}
			try
			{
				new FileStream(fileInfo.FullName, FileMode.CreateNew).Close();
				return true;
			}
			catch (IOException error)
			{
				// FileInfo caches Exists, so Refresh is needed to see a file created by someone else
				// in the meantime.
				fileInfo.Refresh();
				if (fileInfo.Exists)
				{
					return false;
				}
				// Any other IO failure, with the file still absent, is passed on.
				throw error;
			}
		}

		internal bool CreateNewFile()
		{
			return CreateFileIfAbsent();
		}

		/// <summary>
		/// Renames (moves) to the target path; false on any failure, such as an existing target.
		/// </summary>
		internal bool MoveTo(FilePath target)
		{
			try
			{
				// Moved by path, so this object keeps naming the old path afterwards.
				if (IsDirectory())
				{
					Directory.Move(fileInfo.FullName, target.GetAbsolutePath());
				}
				else
				{
					File.Move(fileInfo.FullName, target.GetAbsolutePath());
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		internal bool RenameTo(FilePath target)
		{
			return MoveTo(target);
		}

		/// <summary>
		/// The full path; throws the construction failure when the path could not be parsed.
		/// </summary>
		internal string FullPathStrict()
		{
			if (fileInfo != null)
			{
				return fileInfo.FullName;
			}
			// Reached only when construction failed; pathError holds that failure.
			throw pathError;
		}

		internal string GetCanonicalPath()
		{
			return GetAbsolutePath();
		}

		internal string GetAbsolutePath()
		{
			return FullPathStrict();
		}

		internal FilePath GetAbsoluteFile()
		{
			return new FilePath(GetAbsolutePath());
		}

		internal FilePath DK()
		{
			return GetAbsoluteFile();
		}

		/// <summary>
		/// Unlike FullPathStrict, falls back to the path as given instead of throwing.
		/// </summary>
		internal string FullPathOrGiven()
		{
			if (fileInfo != null)
			{
				return fileInfo.FullName;
			}
			return originalPath;
		}

		internal string GetPath()
		{
			return FullPathOrGiven();
		}

		internal string GetFullPath()
		{
			return GetPath();
		}

		internal bool IsExistingDirectory()
		{
			return fileInfo != null && Directory.Exists(fileInfo.FullName);
		}

		internal bool IsDirectory()
		{
			return IsExistingDirectory();
		}

		internal bool IsFile()
		{
			return fileInfo != null && File.Exists(fileInfo.FullName);
		}

		/// <summary>
		/// True when the path carries the hidden attribute.
		/// </summary>
		internal bool IsHidden()
		{
			if (fileInfo == null || !Exists())
			{
				return false;
			}
			return (Entry().Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
		}

		/// <summary>
		/// Writable unless the read-only attribute is set; an unparsable path counts as writable.
		/// </summary>
		internal bool CanWrite()
		{
			if (fileInfo == null || !Exists())
			{
				return true;
			}
			return (Entry().Attributes & FileAttributes.ReadOnly) == 0;
		}

		internal bool EnsureDirectories()
		{
			return EnsureDirectories(false);
		}

		internal bool CreateDirectories()
		{
			return EnsureDirectories();
		}

		internal bool MakeDirectories()
		{
			return CreateDirectories();
		}

		internal bool EnsureDirectories(bool asDirectory)
		{
			try
			{
				// A path with an extension is taken as a file, so only its parent is created:
				// "a/b.txt" creates "a".
				if (!asDirectory && Path.HasExtension(fileInfo.FullName))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(fileInfo.FullName));
				}
				else
				{
					Directory.CreateDirectory(Path.GetFullPath(fileInfo.FullName));
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private static string BareName(string entry)
		{
			int slash = entry.LastIndexOf('/');
			string name = entry.Substring(slash + 1);
			int backslash = name.LastIndexOf('\\');
			return name.Substring(backslash + 1);
		}

		/// <summary>
		/// Returns bare names, cut after the last '/' and the last '\\', so either separator works;
		/// null on any failure.
		/// </summary>
		internal string[] ListNames()
		{
			try
			{
				string[] entries = Directory.GetFileSystemEntries(fileInfo.FullName);
				string[] names = new string[entries.Length];
				for (int i = 0; i < names.Length; i++)
				{
					names[i] = BareName(entries[i]);
				}
				return names;
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal string[] List()
		{
			return ListNames();
		}

		/// <summary>
		/// The entries of this directory; null when it cannot be listed.
		/// </summary>
		internal FilePath[] ListFilePaths()
		{
			string[] names = List();
			if (names == null)
			{
				return null;
			}
			FilePath[] files = new FilePath[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				files[i] = new FilePath(GetAbsolutePath(), names[i]);
			}
			return files;
		}

		/// <summary>
		/// Bare names of the entries the filter accepts; null on any failure.
		/// </summary>
		internal string[] ListFiles(ITokenReader filter)
		{
			try
			{
				string[] entries = Directory.GetFileSystemEntries(fileInfo.FullName);
				System.Collections.Generic.List<string> matches = new System.Collections.Generic.List<string>();
				for (int i = 0; i < entries.Length; i++)
				{
					string name = BareName(entries[i]);
					if (filter.ReadToken(this, name))
					{
						matches.Add(name);
					}
				}
				return matches.ToArray();
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Opens the file directly: mode "r" reads an existing file, any other mode reads and
		/// writes, creating the file when missing.
		/// </summary>
		internal FileStream OpenStream(string mode)
		{
			if (fileInfo == null)
			{
				throw pathError;
			}
			if (mode == "r")
			{
				return new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			return new FileStream(fileInfo.FullName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		}

		internal static Stream OpenFileStream(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}
	}
}
