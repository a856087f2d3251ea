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

		internal string il()
		{
			return this.id;
		}

		internal string GetId()
		{
			return il();
		}

		internal void S(string value)
		{
			this.id = value;
		}

		internal string RG()
		{
			return this.name;
		}

		internal string GetName()
		{
			return RG();
		}

		internal void m(string value)
		{
			this.name = value;
		}

		internal void SetName(string value)
		{
			m(value);
		}

		internal string iz()
		{
			return this.mimeType;
		}

		internal string RR()
		{
			return iz();
		}

		internal string GetMimeType()
		{
			return iz();
		}

		internal void D(string value)
		{
			this.mimeType = value;
		}

		internal void SetMimeType(string value)
		{
			D(value);
		}

		internal int RW()
		{
			return this.resourceType;
		}

		internal int GetResourceType()
		{
			return RW();
		}

		internal void rP(int value)
		{
			this.resourceType = value;
		}

		internal string @if()
		{
			return this.description;
		}

		internal string GetDescription()
		{
			return @if();
		}

		internal void I(string value)
		{
			this.description = value;
		}

		internal void SetDescription(string value)
		{
			I(value);
		}

		internal string @in()
		{
			return this.createdTime;
		}

		internal string GetCreatedTime()
		{
			return @in();
		}

		internal void K(string value)
		{
			this.createdTime = value;
		}

		internal void SetCreatedTime(string value)
		{
			K(value);
		}

		internal string Rd()
		{
			return this.modifiedTime;
		}

		internal string GetModifiedTime()
		{
			return Rd();
		}

		internal void N(string value)
		{
			this.modifiedTime = value;
		}

		internal void SetModifiedTime(string value)
		{
			N(value);
		}

		internal string Rh()
		{
			return this.parentIds;
		}

		internal string ic()
		{
			return Rh();
		}

		internal string GetParentIds()
		{
			return Rh();
		}

		internal void Z(string value)
		{
			this.parentIds = value;
		}

		internal long Rx()
		{
			return this.size;
		}

		internal long GetSize()
		{
			return Rx();
		}

		internal void rr(long value)
		{
			this.size = value;
		}

		internal bool iA()
		{
			return this.copyRequiresWriterPermission;
		}

		internal bool IsCopyRequiresWriterPermission()
		{
			return iA();
		}

		internal void r(bool value)
		{
			this.copyRequiresWriterPermission = value;
		}

		internal void SetCopyRequiresWriterPermission(bool value)
		{
			r(value);
		}

		internal bool Ri()
		{
			return this.starred;
		}

		internal bool IsStarred()
		{
			return Ri();
		}

		internal void rK(bool value)
		{
			this.starred = value;
		}

		internal void SetStarred(bool value)
		{
			rK(value);
		}

		internal bool Rb()
		{
			return this.trashed;
		}

		internal bool IsTrashed()
		{
			return Rb();
		}

		internal void rX(bool value)
		{
			this.trashed = value;
		}

		internal void SetTrashed(bool value)
		{
			rX(value);
		}

		internal bool IsViewedByMe()
		{
			return this.viewedByMe;
		}

		internal void rS(bool value)
		{
			this.viewedByMe = value;
		}

		internal void X(string value)
		{
			this.fullFileExtension = value;
		}

		internal string iy()
		{
			return this.iconLink;
		}

		internal void P(string value)
		{
			this.iconLink = value;
		}

		internal void Y(string value)
		{
			this.md5Checksum = value;
		}

		internal void O(string value)
		{
			this.originalFilename = value;
		}

		internal string GetOwnerName()
		{
			return this.ownerName;
		}

		internal void C(string value)
		{
			this.ownerName = value;
		}

		internal string GetOwnerEmail()
		{
			return this.ownerEmail;
		}

		internal void a(string value)
		{
			this.ownerEmail = value;
		}

		internal void rI(string value)
		{
			this.driveId = value;
		}

		internal string RJ()
		{
			return this.resourceKey;
		}

		internal void rl(string value)
		{
			this.resourceKey = value;
		}

		internal string GetWebViewLink()
		{
			return this.webViewLink;
		}

		internal void rf(string value)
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
