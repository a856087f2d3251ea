namespace Ixvazo
{
	/// <summary>
	/// One file or folder of a cloud drive, as read from or sent to the service. Text values are
	/// kept as the service sends them; unset text is empty.
	/// </summary>
	internal sealed class FileResource
	{
		/// <summary>
		/// Resource id.
		/// </summary>
		private string id = "";

		/// <summary>
		/// File or folder name.
		/// </summary>
		private string name = "";

		/// <summary>
		/// MIME type; the folder type marks a folder.
		/// </summary>
		private string mimeType = "";

		/// <summary>
		/// Resource type: 1 for a folder, 0 for a file.
		/// </summary>
		private int resourceType;

		/// <summary>
		/// Description.
		/// </summary>
		private string description = "";

		/// <summary>
		/// Creation time as sent by the server.
		/// </summary>
		private string createdTime = "";

		/// <summary>
		/// Last modification time as sent by the server.
		/// </summary>
		private string modifiedTime = "";

		/// <summary>
		/// Ids of the parent folders, joined by the list separator.
		/// </summary>
		private string parentIds = "";

		/// <summary>
		/// Size in bytes.
		/// </summary>
		private long size;

		/// <summary>
		/// Whether copying needs writer permission.
		/// </summary>
		private bool copyRequiresWriterPermission;

		/// <summary>
		/// Whether the resource is starred.
		/// </summary>
		private bool starred;

		/// <summary>
		/// Whether the resource is in the trash.
		/// </summary>
		private bool trashed;

		/// <summary>
		/// Whether the current user has viewed the resource.
		/// </summary>
		private bool viewedByMe;

		/// <summary>
		/// Full file extension.
		/// </summary>
		private string fullFileExtension = "";

		/// <summary>
		/// Link to the icon of the resource.
		/// </summary>
		private string iconLink = "";

		/// <summary>
		/// MD5 checksum of the content.
		/// </summary>
		private string md5Checksum = "";

		/// <summary>
		/// Original file name of an upload.
		/// </summary>
		private string originalFilename = "";

		/// <summary>
		/// Display name of the first owner.
		/// </summary>
		private string ownerName = "";

		/// <summary>
		/// Email address of the first owner.
		/// </summary>
		private string ownerEmail = "";

		/// <summary>
		/// Id of the shared drive holding the resource.
		/// </summary>
		private string driveId = "";

		/// <summary>
		/// Resource key needed for some shared links.
		/// </summary>
		private string resourceKey = "";

		/// <summary>
		/// Link for viewing the resource in a browser.
		/// </summary>
		private string webViewLink = "";

		/// <summary>
		/// Link for downloading the content.
		/// </summary>
		private string downloadLink = "";

		/// <summary>
		/// Folder color.
		/// </summary>
		private string folderColor = "";

		/// <summary>
		/// Custom properties.
		/// </summary>
		private string properties = "";

		/// <summary>
		/// User who shared the resource.
		/// </summary>
		private string sharingUser = "";

		internal string Id()
		{
			return this.id;
		}

		internal string GetId()
		{
			return Id();
		}

		internal void SetId(string value)
		{
			this.id = value;
		}

		internal string Name()
		{
			return this.name;
		}

		internal string GetName()
		{
			return Name();
		}

		internal void AssignName(string value)
		{
			this.name = value;
		}

		internal void SetName(string value)
		{
			AssignName(value);
		}

		internal string MimeType()
		{
			return this.mimeType;
		}

		internal string RR()
		{
			return GetMimeType();
		}

		internal string GetMimeType()
		{
			return MimeType();
		}

		internal void AssignMimeType(string value)
		{
			this.mimeType = value;
		}

		internal void SetMimeType(string value)
		{
			AssignMimeType(value);
		}

		internal int ResourceType()
		{
			return this.resourceType;
		}

		internal int GetResourceType()
		{
			return ResourceType();
		}

		internal void SetResourceType(int value)
		{
			this.resourceType = value;
		}

		internal string Description()
		{
			return this.description;
		}

		internal string GetDescription()
		{
			return Description();
		}

		internal void AssignDescription(string value)
		{
			this.description = value;
		}

		internal void SetDescription(string value)
		{
			AssignDescription(value);
		}

		internal string CreatedTime()
		{
			return this.createdTime;
		}

		internal string GetCreatedTime()
		{
			return CreatedTime();
		}

		internal void AssignCreatedTime(string value)
		{
			this.createdTime = value;
		}

		internal void SetCreatedTime(string value)
		{
			AssignCreatedTime(value);
		}

		internal string ModifiedTime()
		{
			return this.modifiedTime;
		}

		internal string GetModifiedTime()
		{
			return ModifiedTime();
		}

		internal void AssignModifiedTime(string value)
		{
			this.modifiedTime = value;
		}

		internal void SetModifiedTime(string value)
		{
			AssignModifiedTime(value);
		}

		internal string ParentIds()
		{
			return this.parentIds;
		}

		internal string ic()
		{
			return GetParentIds();
		}

		internal string GetParentIds()
		{
			return ParentIds();
		}

		internal void SetParentIds(string value)
		{
			this.parentIds = value;
		}

		internal long Size()
		{
			return this.size;
		}

		internal long GetSize()
		{
			return Size();
		}

		internal void SetSize(long value)
		{
			this.size = value;
		}

		internal bool CopyRequiresWriterPermission()
		{
			return this.copyRequiresWriterPermission;
		}

		internal bool IsCopyRequiresWriterPermission()
		{
			return CopyRequiresWriterPermission();
		}

		internal void AssignCopyRequiresWriterPermission(bool value)
		{
			this.copyRequiresWriterPermission = value;
		}

		internal void SetCopyRequiresWriterPermission(bool value)
		{
			AssignCopyRequiresWriterPermission(value);
		}

		internal bool Starred()
		{
			return this.starred;
		}

		internal bool IsStarred()
		{
			return Starred();
		}

		internal void AssignStarred(bool value)
		{
			this.starred = value;
		}

		internal void SetStarred(bool value)
		{
			AssignStarred(value);
		}

		internal bool Trashed()
		{
			return this.trashed;
		}

		internal bool IsTrashed()
		{
			return Trashed();
		}

		internal void AssignTrashed(bool value)
		{
			this.trashed = value;
		}

		internal void SetTrashed(bool value)
		{
			AssignTrashed(value);
		}

		internal bool IsViewedByMe()
		{
			return this.viewedByMe;
		}

		internal void SetViewedByMe(bool value)
		{
			this.viewedByMe = value;
		}

		internal void SetFullFileExtension(string value)
		{
			this.fullFileExtension = value;
		}

		internal string GetIconLink()
		{
			return this.iconLink;
		}

		internal void SetIconLink(string value)
		{
			this.iconLink = value;
		}

		internal void SetMd5Checksum(string value)
		{
			this.md5Checksum = value;
		}

		internal void SetOriginalFilename(string value)
		{
			this.originalFilename = value;
		}

		internal string GetOwnerName()
		{
			return this.ownerName;
		}

		internal void SetOwnerName(string value)
		{
			this.ownerName = value;
		}

		internal string GetOwnerEmail()
		{
			return this.ownerEmail;
		}

		internal void SetOwnerEmail(string value)
		{
			this.ownerEmail = value;
		}

		internal void SetDriveId(string value)
		{
			this.driveId = value;
		}

		internal string GetResourceKey()
		{
			return this.resourceKey;
		}

		internal void SetResourceKey(string value)
		{
			this.resourceKey = value;
		}

		internal string GetWebViewLink()
		{
			return this.webViewLink;
		}

		internal void SetWebViewLink(string value)
		{
			this.webViewLink = value;
		}

		internal string GetDownloadLink()
		{
			return this.downloadLink;
		}

		internal string GetFolderColor()
		{
			return this.folderColor;
		}

		internal void SetFolderColor(string value)
		{
			this.folderColor = value;
		}

		internal string GetProperties()
		{
			return this.properties;
		}

		internal void SetProperties(string value)
		{
			this.properties = value;
		}

		internal string GetSharingUser()
		{
			return this.sharingUser;
		}
	}
}
