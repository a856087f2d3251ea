namespace Ixvazo
{
	/// <summary>
	/// Permission mask with the member and object information it belongs to.
	/// </summary>
	internal sealed class PermissionMask
	{
		/// <summary>
		/// No permissions.
		/// </summary>
		public const int None = 0;
		/// <summary>
		/// View items.
		/// </summary>
		public const int ViewItems = 1;
		/// <summary>
		/// Add items.
		/// </summary>
		public const int AddItems = 2;
		/// <summary>
		/// Edit items.
		/// </summary>
		public const int EditItems = 4;
		/// <summary>
		/// Delete items.
		/// </summary>
		public const int DeleteItems = 8;
		/// <summary>
		/// Cancel checkout.
		/// </summary>
		public const int CancelCheckout = 0x100;
		/// <summary>
		/// Manage personal views.
		/// </summary>
		public const int ManagePersonalViews = 0x200;
		/// <summary>
		/// Manage lists.
		/// </summary>
		public const int ManageLists = 0x400;
		/// <summary>
		/// View form pages.
		/// </summary>
		public const int ViewFormPages = 0x800;
		/// <summary>
		/// Open items.
		/// </summary>
		public const int OpenItems = 0x10000;
		/// <summary>
		/// View pages.
		/// </summary>
		public const int ViewPages = 0x20000;
		/// <summary>
		/// Add and customize pages.
		/// </summary>
		public const int AddAndCustomizePages = 0x40000;
		/// <summary>
		/// Apply theme and border.
		/// </summary>
		public const int ApplyThemeAndBorder = 0x80000;
		/// <summary>
		/// Apply style sheets.
		/// </summary>
		public const int ApplyStyleSheets = 0x100000;
		/// <summary>
		/// View usage data.
		/// </summary>
		public const int ViewUsageData = 0x200000;
		/// <summary>
		/// Create self-service sites.
		/// </summary>
		public const int CreateSSCSite = 0x400000;
		/// <summary>
		/// Manage subwebs.
		/// </summary>
		public const int ManageSubwebs = 0x800000;
		/// <summary>
		/// Create groups.
		/// </summary>
		public const int CreateGroups = 0x1000000;
		/// <summary>
		/// Manage permissions.
		/// </summary>
		public const int ManagePermissions = 0x2000000;
		/// <summary>
		/// Browse directories.
		/// </summary>
		public const int BrowseDirectories = 0x4000000;
		/// <summary>
		/// Browse user information.
		/// </summary>
		public const int BrowseUserInfo = 0x8000000;
		/// <summary>
		/// Add or delete private web parts.
		/// </summary>
		public const int AddDelPrivateWebParts = 0x10000000;
		/// <summary>
		/// Update personal web parts.
		/// </summary>
		public const int UpdatePersonalWebParts = 0x20000000;
		/// <summary>
		/// Manage the web site.
		/// </summary>
		public const int ManageWeb = 0x40000000;
		/// <summary>
		/// All permissions.
		/// </summary>
		public const int FullMask = -1;
		private long mask;
		private bool fullControl;
		private TextBuffer title = new TextBuffer();
		private TextBuffer description = new TextBuffer();
		private TextBuffer groupName = new TextBuffer();
		private TextBuffer userLogin = new TextBuffer();
		private TextBuffer ownerName = new TextBuffer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public PermissionMask()
		{
			this.mask = 0;
			this.fullControl = false;
		}

		/// <summary>
		/// Get the title.
		/// </summary>
		/// <returns>The title.</returns>
		public string GetTitle()
		{
			return this.title.GetText();
		}

		/// <summary>
		/// Get the description.
		/// </summary>
		/// <returns>The description.</returns>
		public string GetDescription()
		{
			return this.description.GetText();
		}

		/// <summary>
		/// Get the group name.
		/// </summary>
		/// <returns>The group name.</returns>
		public string GetGroupName()
		{
			return this.groupName.GetText();
		}

		/// <summary>
		/// Get the user login.
		/// </summary>
		/// <returns>The user login.</returns>
		public string GetUserLogin()
		{
			return this.userLogin.GetText();
		}

		/// <summary>
		/// Get the owner name.
		/// </summary>
		/// <returns>The owner name.</returns>
		public string GetOwnerName()
		{
			return this.ownerName.GetText();
		}

		/// <summary>
		/// Get the permission mask.
		/// </summary>
		/// <returns>The permission mask.</returns>
		public long GetMask()
		{
			return this.mask;
		}

		/// <summary>
		/// Get the full control property.
		/// </summary>
		/// <returns>True if full control is granted.</returns>
		public bool IsFullControl()
		{
			return this.fullControl;
		}

		/// <summary>
		/// Set the title.
		/// </summary>
		/// <param name="c">The title.</param>
		public void SetTitle(string c)
		{
			this.title.SetText(c);
		}

		/// <summary>
		/// Set the description.
		/// </summary>
		/// <param name="c">The description.</param>
		public void SetDescription(string c)
		{
			this.description.SetText(c);
		}

		/// <summary>
		/// Set the group name.
		/// </summary>
		/// <param name="c">The group name.</param>
		public void SetGroupName(string c)
		{
			this.groupName.SetText(c);
		}

		/// <summary>
		/// Set the user login.
		/// </summary>
		/// <param name="c">The user login.</param>
		public void SetUserLogin(string c)
		{
			this.userLogin.SetText(c);
		}

		/// <summary>
		/// Set the owner name.
		/// </summary>
		/// <param name="c">The owner name.</param>
		public void SetOwnerName(string c)
		{
			this.ownerName.SetText(c);
		}

		/// <summary>
		/// Set the permission mask.
		/// </summary>
		/// <param name="c">The permission mask.</param>
		public void SetMask(long c)
		{
			this.mask = c;
		}

		/// <summary>
		/// Set the full control property.
		/// </summary>
		/// <param name="c">True if full control is granted.</param>
		public void SetFullControl(bool c)
		{
			this.fullControl = c;
		}

		/// <summary>
		/// Clone this object.
		/// </summary>
		/// <returns>The cloned object.</returns>
		public object Clone()
		{
			PermissionMask copy = (PermissionMask)this.MemberwiseClone();
			copy.title = new TextBuffer(this.title.GetText());
			copy.description = new TextBuffer(this.description.GetText());
			copy.groupName = new TextBuffer(this.groupName.GetText());
			copy.userLogin = new TextBuffer(this.userLogin.GetText());
			copy.ownerName = new TextBuffer(this.ownerName.GetText());
			return copy;
		}
	}
}
