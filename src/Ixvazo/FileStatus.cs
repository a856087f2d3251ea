using System;

namespace Ixvazo
{
	/// <summary>
	/// Stores the status attributes of a WebHDFS file, directory or symbolic link.
	/// </summary>
	internal sealed class FileStatus : ICloneable
	{
		private long accessTime;

		private long blockSize;

		private long childrenNum;

		private long modificationTime;

		private int replication;

		private long length;

		private int fileType;
		
		private TextBuffer group = new TextBuffer();

		private TextBuffer pathSuffix = new TextBuffer();

		private TextBuffer owner = new TextBuffer();

		private TextBuffer fullPath = new TextBuffer(); 

		private TextBuffer permission = new TextBuffer();

		private TextBuffer symlink = new TextBuffer();

		/// <summary>
		/// Constructs a status object and sets all properties to their default values.
		/// </summary>
		public FileStatus()
		{
			Reset();
		} // <init>

		/// <summary>
		/// 
		/// </summary>
		public void Reset()
		{
			accessTime = 0L;
			blockSize = 0L;
			childrenNum = 0L;
			modificationTime = 0L;
			replication = 0;
			length = 0L;
			fileType = 0;
			group.Clear();
			pathSuffix.Clear();
			owner.Clear();
			fullPath.Clear();
			permission.Clear();
			symlink.Clear();
		} // Reset

		#region +++ Attribute Accessors +++

		public long GetAccessTime()
		{
			return accessTime;
		}

		public void SetAccessTime(long value)
		{
			accessTime = value;
		}

		public long GetBlockSize()
		{
			return blockSize;
		}

		public void SetBlockSize(long value)
		{
			blockSize = value;
		}

		public long GetChildrenNum()
		{
			return childrenNum;
		}

		public void SetChildrenNum(long value)
		{
			childrenNum = value;
		}

		public string GetGroup()
		{
			return group.GetText();
		}

		public void SetGroup(string val)
		{
			group.SetText(val);
		}

		public long GetModificationTime()
		{
			return modificationTime;
		}

		public void SetModificationTime(long value)
		{
			modificationTime = value;
		}

		public string GetPathSuffix()
		{
			return pathSuffix.GetText();
		}

		public void SetPathSuffix(string name)
		{
			pathSuffix.SetText(name);
		}

		public string GetOwner()
		{
			return owner.GetText();
		}

		public void SetOwner(string val)
		{
			owner.SetText(val);
		}

		public string GetFullPath()
		{
			return fullPath.GetText();
		}

		public void SetFullPath(string val)
		{
			fullPath.SetText(val);
		}

		/// <summary>
		/// Sets the full path to the given base path followed by the path suffix,
		/// when a path suffix is present.
		/// </summary>
		internal void BuildFullPath(string val)
		{
			// With no suffix, the full path is left unchanged. This keeps the path set by
			// FetchFileStatus.
			if (pathSuffix.GetLength() == 0)
			{
				return;
			}

			fullPath.SetText(val);
			fullPath.Add(pathSuffix.GetText());
		}

		public string GetPermission()
		{
			return permission.GetText();
		}

		public void SetPermission(string val)
		{
			permission.SetText(val);
		}

		public int GetReplication()
		{
			return replication;
		}

		public void SetReplication(int value)
		{
			replication = value;
		}

		public long GetLength()
		{
			return length;
		}

		public void SetLength(long value)
		{
			length = value;
		}

		public string GetSymlink()
		{
			return symlink.GetText();
		}

		public void SetSymlink(string val)
		{
			symlink.SetText(val);
		}

		/// <summary>
		/// </summary>
		/// <returns> 0 for a file, 1 for a directory, 2 for a symbolic link.</returns>
		public int GetFileType()
		{
			return fileType;
		}

		public void SetFileType(int value)
		{
			fileType = value;
		}

		/// <summary>
		/// </summary>
		/// <returns> True if the entry is a directory.</returns>
		public bool IsDirectory()
		{
			return fileType == 1;
		}

		/// <summary>
		/// </summary>
		/// <returns> True if the entry is a symbolic link.</returns>
		public bool IsSymlink()
		{
			return fileType == 2;
		}

		#endregion +++ Attribute Accessors +++

		public object Clone()
		{
			// The copy is shallow: the text buffers are shared. CopyFrom copies values instead.
			return this.MemberwiseClone();
		}

		public void CopyFrom(FileStatus fobj)
		{
			this.SetAccessTime(fobj.GetAccessTime());
			this.SetBlockSize(fobj.GetBlockSize());
			this.SetChildrenNum(fobj.GetChildrenNum());
			this.SetGroup(fobj.GetGroup());
			this.SetModificationTime(fobj.GetModificationTime());
			this.SetPathSuffix(fobj.GetPathSuffix());
			this.SetOwner(fobj.GetOwner());
			this.SetFullPath(fobj.GetFullPath());
			this.SetPermission(fobj.GetPermission());
			this.SetReplication(fobj.GetReplication());
			this.SetLength(fobj.GetLength());
			this.SetSymlink(fobj.GetSymlink());
			this.SetFileType(fobj.GetFileType());
		}
	}
}
