using System;

namespace talvoria
{
	/// <summary>
	/// This web service is used to edit the schema of lists or content types. 
	/// Lists contain list items, which hold Field values, and must be based 
	/// on a particular ContentType, which defines the schema of Fields that 
	/// exist in that list. Use this service to create new ContentTypes, and 
	/// apply them to lists.
	/// </summary>
	internal sealed class iRe : iRG
	{
		public const int cep = 0;
		public const int A = 1;
		public const int G = 2;

		private bool includeHidden;
		private int listItemCount;
		private int regionalLanguage;
		private int regionalLocale;
		private int regionalCalendarType;
		private int regionalTimeZone;
		private int regionalSortOrder;
		private bool storeListsList;
		private bool storeLibraryList;
		private iRC eventSink;

		private RBx rawEntry = new RBx();
			// Temporary xfer object
		private RBx libraryName = new RBx();
			// Library root folder name
		private RCi fields = new RCi();
			// Internal persistent list
		private RBP listIds = new RBP();
			// GetListCollection data: list ID
		private RBP listTypes = new RBP();
			// GetListCollection data: server template
		private RBP listBaseTypes = new RBP();
			// GetListCollection data: list base type
		private RBP listTitles = new RBP();
			// GetListCollection data: list title
		private RBP listDescriptions = new RBP();
			// GetListCollection data: list description
		private RBP listCreated = new RBP();
			// GetListCollection data: created
		private RBP listModified = new RBP();
			// GetListCollection data: modified
		private RBP listItemCounts = new RBP();
			// GetListCollection data: item count
		private RBP listViewUrls = new RBP();
			// GetListCollection data: default view
		private RBP libraryTitles = new RBP();
			// Library data: title
		private RBP libraryDescriptions = new RBP();
			// Library data: description
		private RBP libraryCreated = new RBP();
			// Library data: created
		private RBP libraryModified = new RBP();
			// Library data: modified
		private RBP libraryItemCounts = new RBP();
			// Library data: item count

		public iRe(object owner, object host)
			: base(owner, host)
		{
			// See if caller wants output
			if(owner is iRC)
			{
				eventSink = (iRC)owner;
			}
			try
			{
				Reset();
			}
			catch(RBi)
			{
			}
		}

		#region Protected Member Functions

		private int Reset()
		{
			tC();

			// Initialize internal properties
			this.includeHidden = false;
			listItemCount = 0;
			regionalLanguage = 0;
			regionalLocale = 0;
			regionalCalendarType = 0;
			regionalTimeZone = 0;
			regionalSortOrder = 0;
			this.rawEntry.q("");
			fields.Clear();
			storeListsList = false;
			listIds.e();
			this.listTypes.e();
			listBaseTypes.e();
			listTitles.e();
			listDescriptions.e();
			listCreated.e();
			listModified.e();
			listItemCounts.e();
			listViewUrls.e();
			storeLibraryList = false;
			libraryTitles.e();
			libraryDescriptions.e();
			libraryCreated.e();
			libraryModified.e();
			libraryItemCounts.e();
			return 0;
		}

		#endregion

		#region Public Web Methods

		/// <summary>
		/// Create a new content type.
		/// </summary>
		/// <param name="displayName">DisplayName (string)</param>
		/// <param name="parentType">ParentType (string)</param>
		/// <returns>ContentTypeID (string)</returns>
		public string v(string displayName, string parentType)
		{
			RBx root = new RBx();
			RBx newFields = new RBx();

			// Send 'CreateContentType' command
			base.c();
			this.s("CreateContentType",root);

			// Add parameters
			this.ii("displayName", displayName);
			this.ii("parentType", parentType);
			BuildFieldsXml("New",newFields);
			ic("newFields",newFields.f());
			this.ii("contentTypeProperties", "");

			// Call web service
			uN(cbf.f());
            
			// Get return parameters
			IJ(root.f());

			// Return ContentTypeID
			return yg();
		}

		/// <summary>
		/// Apply a ContentType to a List using ApplyContentTypeToList.
		/// </summary>
		/// <param name="contentTypeId">Content type ID as known to the client (string).</param>
		/// <param name="listName">The list name (string).</param>
		public void M(string contentTypeId, string listName)
		{
			RBx root = new RBx();

			// Send 'ApplyContentTypeToList' command
			base.c();
			this.s("ApplyContentTypeToList",root);

			// Add parameters
			this.ii("webUrl", cbr.f());
			this.ii("contentTypeId", contentTypeId);
			this.ii("listName", listName);

			// Call web service (output not expected)
			uN(cbe.f());
		}

		/// <summary>
		/// Create a new List using AddList.
		/// </summary>
		/// <param name="listName">Name of list (string).</param>
		/// <param name="templateId">Template ID for list (int).</param>
		public void U(string listName, int templateId)
		{
			RBx root = new RBx();
			RBx template = new RBx();

			// Containers for templates int
			base.c();
			template.o(templateId);
            
			// Send 'AddList' command
			this.s("AddList", root);

			// Add parameters
			this.ii("listName", listName);
			this.ii("templateID", template.f());

			// Call web service (output *is* expected)
			uN(cbe.f());
		}

		/// <summary>
		/// Create a new List using AddList, with a specified description.
		/// </summary>
		/// <param name="listName">Name of list (string).</param>
		/// <param name="description">Description of list (string).</param>
		/// <param name="templateId">Template ID for list (int).</param>
		public void c(string listName, string description, int templateId)
		{
			RBx root = new RBx();
			RBx template = new RBx();

			// Containers for templates int
			base.c();
			template.o(templateId);
            
			// Send 'AddList' command
			this.s("AddList", root);

			// Add parameters
			this.ii("listName", listName);
			this.ii("description", description);
			this.ii("templateID", template.f());

			// Call web service (output *is* expected)
			uN(cbe.f());
		}

		/// <summary>
		/// Delete a ContentType using DeleteContentType. For use within a site ("Global" content type list)
		/// </summary>
		/// <param name="contentTypeId">ContentType ID (string)</param>
		public void s(string contentTypeId)
		{
			RBx root = new RBx();

			// Send 'DeleteContentType' command
			base.c();
			this.s("DeleteContentType", root);

			// Add parameters
			this.ii("contentTypeId", contentTypeId);

			// Call web service
			uN(cbf.f());
		}

		/// <summary>
		/// Delete a ContentType using DeleteContentType.
		/// </summary>
		/// <param name="contentTypeId">Content type ID (string).</param>
		/// <param name="listName">List containing content type ID (string).</param>
		public void B(string contentTypeId, string listName)
		{
			RBx root = new RBx();

			// Send 'DeleteContentType' command
			base.c();
			this.s("DeleteContentType",root);

			// Add parameters
			this.ii("listName", listName);
			this.ii("contentTypeId", contentTypeId);

			// Call web service (output not expected)
			uN(cbe.f());
		}

		/// <summary>
		/// Delete a List using DeleteList (can take from Recycle Bin also - full wipe).
		/// </summary>
		/// <param name="listName">List name (string).</param>
		public void R(string listName)
		{
			RBx root = new RBx();

			// Send 'DeleteList' command
			base.c();
			this.s("DeleteList", root);

			// Add parameters
			this.ii("listName", listName);

			// Call web service (output not expected)
			uN(cbe.f());
		}

		/// <summary>
		/// Get all fields defined for content type using 'GetContentType'.
		/// </summary>
		/// <param name="contentTypeId">ContentType ID (string).</param>
		public void T(string contentTypeId)
		{
			RBx root = new RBx();
			RBx path = new RBx();

			// Send 'GetContentType' command
			base.c();
			this.s("GetContentType", root);

			// Add parameters
			this.ii("contentTypeId", contentTypeId);

			// Call web service
			uN(cbf.f());

			// Get return parameters
			path.q(root.f());
			path.f("/ContentType");
			IJ(path.f());
			p(ue("ID"), ue("Name"), ue("Group"), ue("Description"), ue("Version"));
			// Get fields
			IJ("Fields");
			fields.Clear();
			int count = ya();
			for(int index = 0; index < count; index++)
			{
				iRk field = new iRk();
				path.q(root.f());
				path.f("/ContentType/Fields/[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				field.h(ue("ColName"));
				field.e(ue("Type"));
				field.M(ue("Name"));
				field.v(ue("DisplayName"));
				field.q(ut("Required"));
				field.D(ut("FromBaseType"));
				field.J(ut("ReadOnly"));
				field.U(ut("Hidden"));
				field.T(ut("PrimaryKey"));
				field.a(uF("MaxLength"));
				field.Ge(ue("Filterable"));
				field.n(((ifl)this).f());
				fields.Add(field);	// Add field info to internal list
				
				J(field.M(), field.c(), field.J(), field.w(), field.I());	// Update event
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get all fields defined for list content type using 'GetListContentType'.
		/// </summary>
		/// <param name="listName">List name (string).</param>
		/// <param name="contentTypeId">Content type ID (string).</param>
		public void L(string listName, string contentTypeId)
		{
			RBx root = new RBx();
			RBx path = new RBx();

			// Send 'GetListContentType' command
			base.c();
			this.s("GetListContentType", root);

			// Add parameters
			this.ii("listName", listName);
			this.ii("contentTypeId", contentTypeId);

			// Call web service
			uN(cbe.f());

			// Get return parameters
			path.q(root.f());
			path.f("/ContentType");
			IJ(path.f());
			p(ue("ID"), ue("Name"), ue("Group"), ue("Description"), ue("Version"));
			// Get fields
			IJ("Fields");
			fields.Clear();
			int count = ya();
			for(int index = 0; index < count; index++)
			{
				iRk field = new iRk();
				path.q(root.f());
				path.f("/ContentType/Fields/[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				field.h(ue("ColName"));
				field.e(ue("Type"));
				field.M(ue("Name"));
				field.v(ue("DisplayName"));
				field.q(ut("Required"));
				field.D(ut("FromBaseType"));
				field.J(ut("ReadOnly"));
				field.U(ut("Hidden"));
				field.T(ut("PrimaryKey"));
				field.a(uF("MaxLength"));
				field.Ge(ue("Filterable"));
				field.n(((ifl)this).f());
				fields.Add(field);	// Add field info to internal list

				J(field.M(), field.c(), field.J(), field.w(), ue("ColName"));	// Update event
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get a list of fields that exist in a list using GetList.
		/// </summary>
		/// <param name="listName">List name (string).</param>
		public void f(string listName)
		{
			RBx root = new RBx();
			RBx path = new RBx();

			// Invalidate other regional settings
			listItemCount = 0;
			regionalLanguage = 0;
			regionalLocale = 0;
			regionalCalendarType = 0;
			regionalTimeZone = 0;
			regionalSortOrder = 0;
			
			// Send 'GetList' command
			base.c();
			this.s("GetList", root);

			// Add parameters
			this.ii("listName", listName);

			// Call web service
			uN(cbe.f());

			// Get return parameters
			path.q(root.f());
			path.f("/List");
			IJ(path.f());
			listItemCount = uF("ItemCount");       // internal item count
			// Get fields
			path.f("/Fields");
			IJ(path.f());
			fields.Clear();
			int count = ya();
			for(int index = 0; index < count; index++)
			{
				iRk field = new iRk();
				path.q(root.f());
				path.f("/List/Fields/[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				field.h(ue("ColName"));    // column name
				field.e(ue("Type"));    // type
				field.M(ue("Name"));    // internal name
				field.v(ue("DisplayName"));    // display name
				field.q(ut("Required"));    // required?
				field.D(ut("FromBaseType"));    // part of base type?
				field.J(ut("ReadOnly"));    // read only?
				field.U(ut("Hidden"));    // hidden?
				field.T(ut("PrimaryKey"));    // primary key?
				field.a(uF("MaxLength"));    // max length
				field.Ge(ue("Filterable"));	 // filterable
				field.R(2);
				field.n(((ifl)this).f());
				// See if list requests default value
				path.f("/Default");
				if(Iu(path.f()))
				{
					IJ(path.f());
					field.GG(p());
				}
				fields.Add(field);	// Add field info to internal list
				
				J(field.M(), field.c(), field.J(), field.w(), field.I());	// Update event
			}

			// Get regional settings
			root.f("/List/RegionalSettings");
			if(Iu(root.f()))
			{
				// Language
				path.q(root.f());
				path.f("/Language");
				if(Iu(path.f()))
				{
					IJ(path.f());
					regionalLanguage = n(yg());
				}
				// Locale
				path.q(root.f());
				path.f("/Locale");
				if(Iu(path.f()))
				{
					IJ(path.f());
					regionalLocale = n(yg());
				}
				// Calendar
				path.q(root.f());
				path.f("/CalendarType");
				if(Iu(path.f()))
				{
					IJ(path.f());
					regionalCalendarType = n(yg());
				}
				// Time zone
				path.q(root.f());
				path.f("/TimeZone");
				if(Iu(path.f()))
				{
					IJ(path.f());
					regionalTimeZone = n(yg());
				}
				// Sort order
				path.q(root.f());
				path.f("/SortOrder");
				if(Iu(path.f()))
				{
					IJ(path.f());
					regionalSortOrder = n(yg());
				}
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get all fields defined for the web using GetColumns.
		/// </summary>
		public void s()
		{
			RBx root = new RBx();
			RBx path = new RBx();

			// Send 'GetColumns' command
			base.c();
			this.s("GetColumns", root);

			// Call web service
			uN(cbf.f());

			// Get return parameters
			path.q(root.f());
			path.f("/Fields");
			IJ(path.f());
			// Get fields
			fields.Clear();
			int count = ya();
			for(int index = 0; index < count; index++)
			{
				iRk field = new iRk();
				path.q(root.f());
				path.f("/Fields/[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				field.h(ue("ColName"));
				field.e(ue("Type"));
				field.M(ue("Name"));
				field.v(ue("DisplayName"));
				field.q(ut("Required"));
				field.D(ut("FromBaseType"));
				field.J(ut("ReadOnly"));
				field.U(ut("Hidden"));
				field.T(ut("PrimaryKey"));
				field.a(uF("MaxLength"));
				field.Ge(ue("Filterable"));
				field.R(2);
				field.n(((ifl)this).f());
				// See if list requests default value
				path.f("/Default");
				if(Iu(path.f()))
				{
					IJ(path.f());
					field.GG(p());
				}
				fields.Add(field);	// Add field info to internal list
				
				J(field.M(), field.c(), field.J(), field.w(), field.I());	// Update event
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get all content types defined for the site collection using GetContentTypes.
		/// </summary>
		public void B()
		{
			RBx root = new RBx();
			RBx path = new RBx();

			// Send 'GetContentTypes' command
			base.c();
			this.s("GetContentTypes", root);

			// Call web service
			uN(cbf.f());

			// Get return parameters
			path.q(root.f());
			path.f("/ContentTypes");
			IJ(path.f());
			int count = ya();
			for(int index = 0; index < count; index++)
			{
				path.q(root.f());
				path.f("/ContentTypes/ContentType[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				rawEntry.q(((ifl)this).f());
				p(ue("ID"), ue("Name"), ue("Group"), ue("Description"), ue("Version"));
				rawEntry.w();
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get all content types defined for the list using GetListContentTypes.
		/// </summary>
		/// <param name="listName">List Name (string)</param>
		public void w(string listName)
		{
			RBx root = new RBx();
			RBx path = new RBx();

			// Send 'GetListContentTypes' command
			base.c();
			this.s("GetListContentTypes", root);

			// Add parameters
			this.ii("listName", listName);
			this.ii("contentTypeId", "");

			// Call web service
			uN(cbe.f());

			// Get return parameters
			path.q(root.f());
			path.f("/ContentTypes");
			IJ(path.f());
			int count = ya();
			for(int index = 0; index < count; index++)
			{
				path.q(root.f());
				path.f("/ContentTypes/ContentType[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				rawEntry.q(((ifl)this).f());
				p(ue("ID"), ue("Name"), ue("Group"), ue("Description"), ue("Version"));
				rawEntry.w();
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get all document libraries in the current web using GetListCollection.
		/// </summary>
		public void T()
		{
			RBx root = new RBx();
			RBx path = new RBx();
			RBx baseType = new RBx();
			RBx hidden = new RBx();

			// Send 'GetListCollection' command
			base.c();
			this.s("GetListCollection", root);

			// Call web service
			uN(cbe.f());

			// Get return parameters
			path.q(root.f());
			path.f("/Lists");
			IJ(path.f());
			int count = ya();
			// Get lists
			if(storeLibraryList)
			{
				libraryTitles.e();
				libraryDescriptions.e();
				libraryCreated.e();
				libraryModified.e();
				libraryItemCounts.e();
			}
			for(int index = 0; index < count; index++)
			{
				path.q(root.f());
				path.f("/Lists/[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				baseType.q(ue("BaseType"));
				hidden.q(ue("Hidden"));
                if(baseType.v("1"))
				{
					// Document library
					if(this.includeHidden || hidden.M("false"))
					// Ignore hidden lists
					{
						rawEntry.q(((ifl)this).f());
						libraryName.q(ue("DefaultViewUrl"));
						if(libraryName.Ac("/Forms/") > 0)
						{
							libraryName.p(0, libraryName.AU("/Forms/"));
							libraryName.R(libraryName.AU("/") + 1);
						}
						else
						{
							libraryName.w();
						}
						// Process
						string title = ue("Title");
						string description = ue("Description");
						string created = ue("Created");
						string modified = ue("Modified");
						int itemCount = uF("ItemCount");
						this.e(title, description, created, modified, itemCount);
						rawEntry.w();
						libraryName.w();
						// Put in specialized lists
						if(storeLibraryList)
						{
							libraryTitles.p(title);
							libraryDescriptions.p(description);
							libraryCreated.p(created);
							libraryModified.p(modified);
							libraryItemCounts.q(itemCount);
						}
					}
				}
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get all lists in the current web using GetListCollection.
		/// </summary>
		public void n()
		{
			RBx root = new RBx();
			RBx path = new RBx();
			RBx hidden = new RBx();

			// Send 'GetListCollection' command
			base.c();
			this.s("GetListCollection", root);

			// Call web service
			uN(cbe.f());

			// Get return parameters
			path.q(root.f());
			path.f("/Lists");
			IJ(path.f());
			int count = ya();
			// Get lists
			if(storeListsList)
			{
				listIds.e();
				this.listTypes.e();
				listBaseTypes.e();
				listTitles.e();
				listDescriptions.e();
				listCreated.e();
				listModified.e();
				listItemCounts.e();
				listViewUrls.e();
			}
			for(int index = 0; index < count; index++)
			{
				path.q(root.f());
				path.f("/Lists/[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				hidden.q(ue("Hidden"));
                if (this.includeHidden || hidden.M("false"))
				// Ignore hidden lists
				{
					string id = ue("ID");
					int serverTemplate = uF("ServerTemplate");
					int baseType = uF("BaseType");
					string title = ue("Title");
					string description = ue("Description");
					string created = ue("Created");
					string modified = ue("Modified");
					int itemCount = uF("ItemCount");
					string defaultViewUrl = ue("DefaultViewUrl");
					rawEntry.q(((ifl)this).f());
					a(id, serverTemplate, baseType, title, description, created, modified, itemCount, defaultViewUrl);
					rawEntry.w();
					// Put in specialized lists
					if(storeListsList)
					{
						listIds.p(id);
						this.listTypes.q(serverTemplate);
						listBaseTypes.q(baseType);
						listTitles.p(title);
						listDescriptions.p(description);
						listCreated.p(created);
						listModified.p(modified);
						listItemCounts.q(itemCount);
						listViewUrls.p(defaultViewUrl);
					}
				}
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get the webs in the current site using GetWebCollection.
		/// </summary>
		public void R()
		{
			RBx root = new RBx();
			RBx path = new RBx();

			// Send 'GetWebCollection' command
			base.c();
			this.s("GetWebCollection", root);

			// Call web service
			uN(cbf.f());

			// Get return parameters
			path.q(root.f());
			path.f("/Webs");
			IJ(path.f());
			int count = ya();
			for(int index = 0; index < count; index++)
			{
				path.q(root.f());
				path.f("/Webs/[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				this.h(ue("Title"), ue("Url"));	// Title, URL web service
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Get a list templates applicable to the current webusing GetListTemplates.
		/// </summary>
		public void e()
		{
			RBx root = new RBx();
			RBx path = new RBx();

			// Send 'GetListTemplates' command
			base.c();
			this.s("GetListTemplates", root);

			// Call web service
			uN(cbf.f());

			// Get return parameters
			path.q(root.f());
			path.f("/ListTemplates");
			IJ(path.f());
			int count = ya();
			for(int index = 0; index < count; index++)
			{
				path.q(root.f());
				path.f("/ListTemplates/[");
				path.o(index + 1);
				path.f("]");
				IJ(path.f());
				a(ue("Name"), ue("DisplayName"), ue("Type"), ue("Description"));
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Update a list using UpdateList.
		/// </summary>
		/// <param name="listName">List name (string).</param>
		public void e(string listName)
		{
			RBx root = new RBx();
			RBx fieldsXml = new RBx();

			// Send 'UpdateList' command
			base.c();
			this.s("UpdateList", root);

			// Add parameters
			this.ii("listName", listName);
			this.ii("listProperties", "");
			BuildFieldsXml("New", fieldsXml);
			ic("newFields",fieldsXml.f());
			fieldsXml.w();
			BuildFieldsXml("Update",fieldsXml);
			ic("updateFields",fieldsXml.f());
			fieldsXml.w();
			BuildFieldsXml("Delete",fieldsXml);
			ic("deleteFields",fieldsXml.f());
			this.ii("listVersion", "");

			// Call web service
			uN(cbe.f());
			// Process errors
			X("UpdateList", "NewFields");
			X("UpdateList", "UpdateFields");
			X("UpdateList", "DeleteFields");
			((RHH)this).c();
		}

		/// <summary>
		/// Update the web using UpdateColumns.
		/// </summary>
		public void M()
		{
			RBx root = new RBx();
			RBx fieldsXml = new RBx();

			// Send 'UpdateColumns' command
			base.c();
			this.s("UpdateColumns", root);

			// Add parameters
			BuildFieldsXml("New",fieldsXml);
			ic("newFields",fieldsXml.f());
			fieldsXml.w();
			BuildFieldsXml("Update",fieldsXml);
			ic("updateFields",fieldsXml.f());
			fieldsXml.w();
			BuildFieldsXml("Delete",fieldsXml);
			ic("deleteFields",fieldsXml.f());
			// Call web service
			uN(cbf.f());
			// Process errors
			X("UpdateColumns", "NewFields");
			X("UpdateColumns", "UpdateFields");
			X("UpdateColumns", "DeleteFields");
			((RHH)this).c();
		}

		/// <summary>
		/// Update a content type using UpdateContentType.
		/// </summary>
		/// <param name="contentTypeId">Content type ID (string)</param>
		public void U(string contentTypeId)
		{
			RBx root = new RBx();
			RBx fieldsXml = new RBx();

			// Send 'UpdateContentType' command
			base.c();
			this.s("UpdateContentType", root);

			// Add parameters
			this.ii("contentTypeId", contentTypeId);
			ic("contentTypeProperties", "<ContentType/>");
			BuildFieldsXml("New",fieldsXml);
			ic("newFields",fieldsXml.f());
			fieldsXml.w();
			BuildFieldsXml("Update",fieldsXml);
			ic("updateFields",fieldsXml.f());
			fieldsXml.w();
			BuildFieldsXml("Delete",fieldsXml);
			ic("deleteFields",fieldsXml.f());

			// Call web service
			uN(cbf.f());
			((RHH)this).c();
		}

		/// <summary>
		/// Update a list content type using UpdateContentType.
		/// </summary>
		/// <param name="listName">List name (string).</param>
		/// <param name="contentTypeId">Content type ID (string).</param>
		/// <param name="addToView">Add columns to the default view? (bool)</param>
		public void M(string listName, string contentTypeId, bool addToView)
		{
			RBx root = new RBx();
			RBx fieldsXml = new RBx();

			// Send 'UpdateContentType' command
			base.c();
			this.s("UpdateContentType", root);

			// Add parameters
			this.ii("listName", listName);
			this.ii("contentTypeId", contentTypeId);
			ic("contentTypeProperties", "<ContentType/>");
			BuildFieldsXml("New",fieldsXml);
			ic("newFields",fieldsXml.f());
			fieldsXml.w();
			BuildFieldsXml("Update",fieldsXml);
			ic("updateFields",fieldsXml.f());
			fieldsXml.w();
			BuildFieldsXml("Delete",fieldsXml);
			ic("deleteFields",fieldsXml.f());
			this.ii("addToView", addToView ? "true" : "false");

			// Call web service
			uN(cbe.f());
			((RHH)this).c();
		}

		/// <summary>
		/// Updates a list.  Used for the rare method properties.
		/// </summary>
		/// <param name="listName">The list name (string).</param>
		/// <param name="propertyName">ListProperty name (string, i.e., "Description").</param>
		/// <param name="propertyValue">ListProperty value (string, i.e., "Updated description").</param>
		public void X(string listName, string propertyName, string propertyValue)
		{
			RBx root = new RBx();
			RBx properties = new RBx();

			// Send 'UpdateList' command
			base.c();
			this.s("UpdateList", root);

			// Add parameters
			this.ii("listName", listName);
			properties.f("<List ");
			properties.f(propertyName);
			properties.f("=\"");
			properties.Gc(propertyValue);
			properties.f("\" />");
			ic("listProperties", properties.f());
			this.ii("newFields", "");
			this.ii("updateFields", "");
			this.ii("deleteFields", "");
			this.ii("listVersion", "");

			// Call web service
			uN(cbe.f());
		}

		#endregion

		#region Protected Member Functions

		/// <summary>
		/// Initialize a list of fields.
		/// </summary>
		/// <param name="command">Command (string).</param>
		/// <param name="xml">XML buffer (RBx).</param>
		private void BuildFieldsXml(string command, RBx xml)
		{
			xml.q("<Fields>");
			for(int index = 0; index < fields.T(); index++)
			{
				iRk field = (iRk)fields.s(index);
				if(((RHH)this).q(command, "new") != 0 
					|| field.n() == 0)
				{
					if(((RHH)this).q(command, "update") != 0 
						|| field.n() == 2)
					{
						if(((RHH)this).q(command, "delete") != 0 
							|| field.n() == 1)
						{
							xml.f("<Method ID=\"");
							xml.o(index + 1);
							xml.f("\" Cmd=\"");
							xml.f(command);
							xml.f("\">");
							if(!field.o())
							{
								// Use RawXML
								xml.f(field.Y());
							}
							else
							{
								xml.f("<Field ");
								xml.f("Name=\"");
								xml.f(field.c());
								xml.f("\" ");
								xml.f(field.T() ? "ReadOnly=\"TRUE\" " : "");
								if(((RHH)this).T(field.M()) > 0)
								{
									xml.f("Type=\"");
									xml.f(field.M());
									xml.f("\" ");
									if(((RHH)this).q(field.M(), "Lookup") == 0)
									{
										string message = "Lookup types must contain "
											+ "\"List\""
											+ " and " 
											+ "\"ShowField\""
											+ " params.  Please use the RawXML property to specify this type.";
										throw new RBi(909, message);
									}
								}
								else
								{
									xml.f("Type=\"Text\" ");
								}
								if(field.q())
								{
									xml.f("PrimaryKey=\"TRUE\" ");
								}
								if(((RHH)this).T(field.J()) > 0)
								{
									xml.f("DisplayName=\"");
									xml.f(field.J());
									xml.f("\" ");
								}
								if(field.B())
								{
									xml.f("FromBaseType=\"TRUE\" ");
								}
								if(field.a())
								{
									xml.f("Hidden=\"TRUE\" ");
								}
								else
								{
									xml.f(field.K() ? "Hidden=\"FALSE\" " : "");
								}
								xml.f("/>");
							}
							xml.f("</Method>");
						}
					}
				}
			}
			xml.f("</Fields>");
		}

		/// <summary>
		/// Very specialized function. Parses nested XML.
		/// </summary>
		/// <param name="field">Field (iRk).</param>
		/// <param name="propertyName">Attribute to search for (string).</param>
		/// <param name="value">Variable to store property value (RBx).</param>
		private void GetFieldProperty(iRk field, string propertyName, RBx value)
		{
			iNz parser = new iNz(null, this);
			RBx path = new RBx();

			// Find Property array
			path.q("/Field/Customization/ArrayOfProperty");
			parser.fn(true);
			parser.Si(field.Y());
			if(!parser.Bo(path.f()))
			{
				value.w();
				return;
			}
			// Get Property array length
			parser.Bj(path.f());
			int count = parser.Fg();

			// Get properties
			path.f("/Property");
			int baseLength = path.n();
			int index;
			for(index = 1; index < count; index++)
			{
				// Find Property tag with Name == propertyName
				path.Gf(baseLength);
				path.f("[");
				path.o(index);
				path.f("]");
				path.f("/Name");
				parser.Bj(path.f());
				if(K(parser.bo(), propertyName) == 0)
				{
					break;
				}
			}
			// Found it! Get value
			if(index < count)
			{
				path.Gf(baseLength);
				path.f("[");
				path.o(index);
				path.f("]");
				path.f("/Value");
				parser.Bj(path.f());
				value.q(parser.bo());
			}
		}

		#endregion

		#region Properties

		public RCi c() 
		{
			return fields;
		}
		public void D(RCi value) 
		{
			fields = value;
		}

		#endregion

		#region Events

		/// <summary>
		/// Event to return fields of list.
		/// </summary>
		/// <param name="columnName">Column name (string).</param>
		/// <param name="internalName">Internal name (string).</param>
		/// <param name="displayName">Display name (string).</param>
		/// <param name="hidden">If the field is hidden (bool).</param>
		/// <param name="spColumns">SP column equivalent(s) (string).</param>
		public void J(string columnName, string internalName, string displayName, bool hidden, string spColumns)
		{
			if(eventSink != null)
			{
				eventSink.WC(columnName, internalName, displayName, hidden, spColumns);
			}
		}

		/// <summary>
		/// Event to return types of content types.
		/// </summary>
		/// <param name="id">ID (string)</param>
		/// <param name="name">Name (string)</param>
		/// <param name="group">Group (string)</param>
		/// <param name="description">Description (string)</param>
		/// <param name="version">Version (string)</param>
		public void p(string id, string name, string group, string description, string version)
		{
			if(eventSink != null)
			{
				eventSink.WF(id, name, group, description, version);
			}
		}

		/// <summary>
		/// Event to return title, description, related fields for a library.
		/// </summary>
		/// <param name="title">Title of the library (string).</param>
		/// <param name="description">Description (string).</param>
		/// <param name="created">Created datetime (string)</param>
		/// <param name="modified">Modified datetime (string)</param>
		/// <param name="itemCount">Item count</param>
		public void e(string title, string description, string created, string modified, int itemCount)
		{
			if(eventSink != null)
			{
				eventSink.Wt(title, description, created, modified, itemCount);
			}
		}

		/// <summary>
		/// Event to return title, description, related fields for a list.
		/// </summary>
		/// <param name="id">List ID (string).</param>
		/// <param name="listType">List type (int).</param>
		/// <param name="baseType">Base list type as defined by our schema (int).</param>
		/// <param name="title">Title (string).</param>
		/// <param name="description">Description (string).</param>
		/// <param name="created">Created datetime (string).</param>
		/// <param name="modified">Modified datetime (string).</param>
		/// <param name="itemCount">Item count (int).</param>
		/// <param name="defaultViewUrl">Default view URL for user (string).</param>
		public void a(string id, int listType, int baseType, string title, string description, string created, string modified, int itemCount, string defaultViewUrl)
		{
			if(eventSink != null)
			{
				eventSink.Q(id, listType, baseType, title, description, created, modified, itemCount, defaultViewUrl);
			}
		}

		/// <summary>
		/// Event to return list templates.
		/// </summary>
		/// <param name="name">Name (string).</param>
		/// <param name="displayName">Display name (string).</param>
		/// <param name="type">Type (string).</param>
		/// <param name="description">Description (string).</param>
		public void a(string name, string displayName, string type, string description)
		{
			if(eventSink != null)
			{
				eventSink.Ax(name, displayName, type, description);
			}
		}

		/// <summary>
		/// Event to return URLs for webs.
		/// </summary>
		/// <param name="title">Title (string).</param>
		/// <param name="url">URL (string)</param>
		public void h(string title, string url)
		{
			if(eventSink != null)
			{
				eventSink.kj(title, url);
			}
		}

		/// <summary>
		/// Output events.
		/// </summary>
		/// <param name="code">Error code.</param>
		/// <param name="message">Error message.</param>
		public override void FG(int code, string message)
		{
			if(eventSink != null)
			{
				eventSink.kH(code, message);
			}
		}

		#endregion

		#region Accessor Functions

		protected internal override string QZ(RHB property)
		{
			if(property.w("LibraryName"))
			{
				// Library root folder name
				if(property.T())
				{
					return libraryName.f();
				}
				else
				{
					libraryName.q(property.e());
				}
			}
			else if(property.w("RawEntry"))
			{
				// Raw XML initializer
				if(property.T())
				{
					return rawEntry.f();
				}
				else
				{
					rawEntry.q(property.e());
				}
			}
			else if(property.w("IncludeHidden"))
			{
				// Include hidden fields in GetContentType?
				if(property.T())
				{
					return includeHidden+"";
				}
				else
				{
					includeHidden = property.U();
				}
			}
            else if(property.w("ColumnHidden"))
			{
				// Column hidden?
				int index = property.s();
				if(index < 0 || index >= fields.T())
				{
					if(property.T())
					{
						return "";
					}
					else
					{
						throw new RBi(912, "Index out of bounds.");
					}
				}
				else
				{
					iRk field = (iRk)fields.s(index);
					if(property.T())
					{
						return field.a()+"";
					}
					else
					{
						field.p(property.U());
						return "";
					}
				}
			}
			else if(property.w("ListFields.SspId"))
			{
				// Element 1 SspId vector of Field[i]
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= fields.T())
					{
						return "";
					}
					else
					{
						iRk field = (iRk)fields.s(index);
						RBx value = new RBx();
						GetFieldProperty(field, "SspId", value);
						return value.f();
					}
				}
			}
			else if(property.w("ListFields.TermSetId"))
			{
				// Element 1 TermSetId vector of Field[i]
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= fields.T())
					{
						return "";
					}
					else
					{
						iRk field = (iRk)fields.s(index);
						RBx value = new RBx();
						GetFieldProperty(field, "TermSetId", value);
						return value.f();
					}
				}
			}
			else if(property.w("ListFields.AnchorId"))
			{
				// Element 2 AnchorId vector of Field[i]
				int index = property.s();
				if(index < 0 || index >= fields.T())
				{
					return "";
				}
				else
				{
					iRk field = (iRk)fields.s(index);
					RBx value = new RBx();
					GetFieldProperty(field, "AnchorId", value);
					return value.f();
				}
			}
			else if(property.w("ListItemCount"))
			{
				if(property.T())
				{
					return listItemCount+"";
				}
			}
			else if(property.w("ListRegionalLanguage"))
			{
				if(property.T())
				{
					return regionalLanguage+"";
				}
			}
			else if(property.w("ListRegionalLocale"))
			{
				if(property.T())
				{
					return regionalLocale+"";
				}
			}
			else if(property.w("ListRegionalCalendarType"))
			{
				if(property.T())
				{
					return regionalCalendarType+"";
				}
			}
			else if(property.w("ListRegionalTimeZone"))
			{
				if(property.T())
				{
					return regionalTimeZone+"";
				}
			}
			else if(property.w("ListRegionalSortOrder"))
			{
				if(property.T())
				{
					return regionalSortOrder+"";
				}
			}
			else if(property.w("StoreListsList"))
			{
				// Public; store lists list?
				if(property.T())
				{
					return storeListsList + "";
				}
				else
				{
					storeListsList = property.U();
				}
			}
            else if(property.w("ListsCount"))
            {
                if (property.T())
                {
                    return listIds.s() + "";
                }
			}
			else if(property.w("ListsId"))
			{
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= listIds.s())
					{
						return "";
					}
					else
					{
						return listIds.L(index);
					}
				}
			}
			else if(property.w("ListsListType"))
			{
				// List type
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= this.listTypes.s())
					{
						return "";
					}
					else
					{
						return this.listTypes.D(index) + "";
					}
				}				
			}
			else if(property.w("ListsListBaseType"))
			{
				// Hard coded list type
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= listBaseTypes.s())
					{
						return "";
					}
					else
					{
						return listBaseTypes.D(index) + "";
					}
				}				
			}
			else if(property.w("ListsTitle"))
			{
				// Title
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= listTitles.s())
					{
						return "";
					}
					else
					{
						return listTitles.L(index);
					}
				}
			}
			else if(property.w("ListsDescription"))
			{
				// Description
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= listDescriptions.s())
					{
						return "";
					}
					else
					{
						return listDescriptions.L(index);
					}
				}
			}
			else if(property.w("ListsCreated"))
			{
				// Created
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= listCreated.s())
					{
						return "";
					}
					else
					{
						return listCreated.L(index);
					}
				}
			}
			else if(property.w("ListsModified"))
			{
				// Modified
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= listModified.s())
					{
						return "";
					}
					else
					{
						return listModified.L(index);
					}
				}
			}
			else if(property.w("ListsItemCount"))
			{
				// Item count
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= listItemCounts.s())
					{
						return "";
					}
					else
					{
						return listItemCounts.D(index) + "";
					}
				}
			}
			else if(property.w("ListsViewURL"))
			{
				// ViewURL
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= listViewUrls.s())
					{
						return "";
					}
					else
					{
						return listViewUrls.L(index);
					}
				}
			}
			else if(property.w("StoreLibraryList"))
			{
				// Store library list?
				if(property.T())
				{
					return storeLibraryList + "";
				}
				else
				{
					storeLibraryList = property.U();
				}
			}
			else if(property.w("LibraryCount"))
			{
				if(property.T())
				{
					return libraryTitles.s() + "";
				}
			}
			else if(property.w("LibraryTitle"))
			{
				// Title
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= libraryTitles.s())
					{
						return "";
					}
					else
					{
						return libraryTitles.L(index);
					}
				}
			}
			else if(property.w("LibraryDescription"))
			{
				// Description
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= libraryDescriptions.s())
					{
						return "";
					}
					else
					{
						return libraryDescriptions.L(index);
					}
				}
			}
			else if(property.w("LibraryCreated"))
			{
				// Created
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= libraryCreated.s())
					{
						return "";
					}
					else
					{
						return libraryCreated.L(index);
					}
				}
			}
			else if(property.w("LibraryModified"))
			{
				// Modified
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= libraryModified.s())
					{
						return "";
					}
					else
					{
						return libraryModified.L(index);
					}
				}
			}
			else if(property.w("LibraryItemCount"))
			{
				// Item count
				if(property.T())
				{
					int index = property.s();
					if(index < 0 || index >= libraryItemCounts.s())
					{
						return "";
					}
					else
					{
						return libraryItemCounts.D(index) + "";
					}
				}
			}
			else
			{
				return base.QZ(property);
			}
			return "";
		}

		#endregion
	}
}
