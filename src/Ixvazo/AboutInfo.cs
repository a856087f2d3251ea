namespace Ixvazo
{
	/// <summary>
	/// Account details: drive creation right, user email, name and permission id, and storage sizes.
	/// </summary>
	internal sealed class AboutInfo
	{
		private bool canCreateDrives = false;
		private long maxUploadSize = 0L;
		private string userEmail = "";
		private string userName = "";
		private string permissionId = "";
		private long storageLimit = 0L;
		private long storageUsage = 0L;
		private long storageUsageInTrash = 0L;

		internal bool CanCreateDrives()
		{
			return canCreateDrives;
		}
		internal void SetCanCreateDrives(bool value)
		{
			canCreateDrives = value;
		}

		internal long GetMaxUploadSize()
		{
			return maxUploadSize;
		}
		internal void SetMaxUploadSize(long value)
		{
			maxUploadSize = value;
		}

		internal string GetUserEmail()
		{
			return userEmail;
		}
		internal void SetUserEmail(string value)
		{
			userEmail = value == null ? "" : value;
		}

		internal string GetUserName()
		{
			return userName;
		}
		internal void SetUserName(string value)
		{
			userName = value == null ? "" : value;
		}

		internal string GetPermissionId()
		{
			return permissionId;
		}
		internal void SetPermissionId(string value)
		{
			permissionId = value == null ? "" : value;
		}

		internal long GetStorageLimit()
		{
			return storageLimit;
		}
		internal void SetStorageLimit(long value)
		{
			storageLimit = value;
		}

		internal long GetStorageUsage()
		{
			return storageUsage;
		}
		internal void SetStorageUsage(long value)
		{
			storageUsage = value;
		}

		internal long GetStorageUsageInTrash()
		{
			return storageUsageInTrash;
		}
		internal void SetStorageUsageInTrash(long value)
		{
			storageUsageInTrash = value;
		}

		/// <summary>Clears every value.</summary>
		internal void Clear()
		{
			canCreateDrives = false;
			maxUploadSize = 0L;
			userEmail = "";
			userName = "";
			permissionId = "";
			storageLimit = 0L;
			storageUsage = 0L;
			storageUsageInTrash = 0L;
		}
	}
}
