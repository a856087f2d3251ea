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
		internal void H(string value)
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
		internal void B(string value)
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
		internal void w(bool value)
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
		internal void I(string value)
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
		internal void N(int value)
		{
			changeType = value;
		}
	}
}
