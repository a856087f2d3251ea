namespace Ixvazo
{
	/// <summary>
	/// Change record: file id, drive id, time, removed flag and change type.
	/// </summary>
	internal sealed class ChangeResource
	{
		private string fileId = "";
		private string time = "";
		private bool removed = false;
		private string driveId = "";
		private int changeType = 0;

		internal string GetFileId()
		{
			return fileId;
		}
		internal string T()
		{
			return fileId;
		}
		internal void SetFileId(string value)
		{
			fileId = value == null ? "" : value;
		}

		internal string GetTime()
		{
			return time;
		}
		internal string g()
		{
			return time;
		}
		internal void SetTime(string value)
		{
			time = value == null ? "" : value;
		}

		internal bool IsRemoved()
		{
			return removed;
		}
		internal bool D()
		{
			return removed;
		}
		internal void SetRemoved(bool value)
		{
			removed = value;
		}

		internal string GetDriveId()
		{
			return driveId;
		}
		internal string j()
		{
			return driveId;
		}
		internal void SetDriveId(string value)
		{
			driveId = value == null ? "" : value;
		}

		internal int GetChangeType()
		{
			return changeType;
		}
		internal int P()
		{
			return changeType;
		}
		internal void SetChangeType(int value)
		{
			changeType = value;
		}
	}
}
