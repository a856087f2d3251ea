using System;
using System.Collections.Generic;

namespace Ixvazo
{
	internal sealed class SharePointListClient : SharePointClient2
	{
		public const int ModeDefault = 0;
		public const int ModeSingle2 = 1;
		public const int ModeBatch = 2;
		private bool includeHidden;
		private int listItemCount;
		private int regionalLanguage;
		private int regionalLocale;
		private int regionalCalendarType;
		private int regionalTimeZone;
		private int regionalSortOrder;
		private bool storeListsList;
		private bool storeLibraryList;
		private IResponseHandler handler;
		private TextBuffer rawEntry = new TextBuffer();
		private TextBuffer libraryName = new TextBuffer();
		private ObjectList fields = new ObjectList();
		private ValueStack listIds = new ValueStack();
		private ValueStack listTypes = new ValueStack();
		private ValueStack listBaseTypes = new ValueStack();
		private ValueStack listTitles = new ValueStack();
		private ValueStack listDescriptions = new ValueStack();
		private ValueStack listCreated = new ValueStack();
		private ValueStack listModified = new ValueStack();
		private ValueStack listItemCounts = new ValueStack();
		private ValueStack listViewUrls = new ValueStack();
		private ValueStack libraryTitles = new ValueStack();
		private ValueStack libraryDescriptions = new ValueStack();
		private ValueStack libraryCreated = new ValueStack();
		private ValueStack libraryModified = new ValueStack();
		private ValueStack libraryItemCounts = new ValueStack();

		public SharePointListClient(object owner, object context)
			: base(owner, context)
		{
			if(owner is IResponseHandler)
				handler = (IResponseHandler)owner;

			try
			{
				ResetState();
			}
			catch (PgpException)
			{
			}
		}

		private int ResetState()
		{
			Reset();

			includeHidden = false;

			listItemCount = 0;

			regionalLanguage = 0;

			regionalLocale = 0;

			regionalCalendarType = 0;

			regionalTimeZone = 0;

			regionalSortOrder = 0;

			rawEntry.SetContent("");

			fields.Clear();

			storeListsList = false;

			listIds.Clear();

			listTypes.Clear();

			listBaseTypes.Clear();

			listTitles.Clear();

			listDescriptions.Clear();

			listCreated.Clear();

			listModified.Clear();

			listItemCounts.Clear();

			listViewUrls.Clear();

			storeLibraryList = false;

			libraryTitles.Clear();

			libraryDescriptions.Clear();

			libraryCreated.Clear();

			libraryModified.Clear();

			libraryItemCounts.Clear();


			return 0;
		}

		public string CreateContentType(string displayName, string parentType)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer newFields = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("CreateContentType", rootPath);

			SetXmlResponse("displayName", displayName);

			SetXmlResponse("parentType", parentType);

			BuildFieldsXml("New", newFields);

			AddXmlParameter("newFields", newFields.ToText());

			SetXmlResponse("contentTypeProperties", "");

			ParseLong(WebsServicePath.ToText());

			SelectPath(rootPath.ToText());

			return GetBodyContent();
		}

		public void ApplyContentTypeToList(string contentTypeId, string listName)
		{
			TextBuffer rootPath = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("ApplyContentTypeToList", rootPath);

			SetXmlResponse("webUrl", TargetSiteUrl.ToText());

			SetXmlResponse("contentTypeId", contentTypeId);

			SetXmlResponse("listName", listName);

			ParseLong(ListsServicePath.ToText());
		}

		public void AddList(string listName, int templateId)
		{
			TextBuffer rootPath = new TextBuffer();
			TextBuffer templateText = new TextBuffer();
			base.IsPlatformSecurityEnabled();

			templateText.AddInt(templateId);

			BuildSoapHeaders("AddList", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("templateID", templateText.ToText());

			ParseLong(ListsServicePath.ToText());
		}

		public void CompareOrdinalLength(string listName, string description, int templateId)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer templateText = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			templateText.AddInt(templateId);

			BuildSoapHeaders("AddList", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("description", description);

			SetXmlResponse("templateID", templateText.ToText());

			ParseLong(ListsServicePath.ToText());
		}

		public void SetAuthorizationString(string contentTypeId)
		{
			TextBuffer rootPath = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("DeleteContentType", rootPath);

			SetXmlResponse("contentTypeId", contentTypeId);

			ParseLong(WebsServicePath.ToText());
		}

		public void AddHeader(string contentTypeId, string listName)
		{
			TextBuffer rootPath = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("DeleteContentType", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("contentTypeId", contentTypeId);

			ParseLong(ListsServicePath.ToText());
		}

		public void SetSoapAction(string listName)
		{
			TextBuffer rootPath = new TextBuffer();
			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("DeleteList", rootPath);

			SetXmlResponse("listName", listName);

			ParseLong(ListsServicePath.ToText());
		}

		public void SetMethodName(string contentTypeId)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();


			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetContentType", rootPath);

			SetXmlResponse("contentTypeId", contentTypeId);

			ParseLong(WebsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/ContentType");

			SelectPath(path.ToText());

			ReportContentType(SetServerCaKey("ID"), SetServerCaKey("Name"), SetServerCaKey("Group"), SetServerCaKey("Description"), SetServerCaKey("Version"));


			SelectPath("Fields");

			fields.Clear();
			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				SiteRequestOptions field = new SiteRequestOptions();


				path.SetContent(rootPath.ToText());
				path.Add("/ContentType/Fields/[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				field.SetFirstValue(SetServerCaKey("ColName"));
				field.SetSecondValue(SetServerCaKey("Type"));
				field.SetKeyText(SetServerCaKey("Name"));
				field.SetThirdValue(SetServerCaKey("DisplayName"));
				field.SetActive(GetResponseBool("Required"));
				field.SetFlagged(GetResponseBool("FromBaseType"));
				field.SetAdmin(GetResponseBool("ReadOnly"));
				field.SetSiteAdmin(GetResponseBool("Hidden"));
				field.SetAllowsOverwrite(GetResponseBool("PrimaryKey"));
				field.SetSizeLimit(PassThrough("MaxLength"));
				field.SetFooterText(SetServerCaKey("Filterable"));
				field.SetNoteText(((SoapClientCall)this).GetCharsetModeValue());

				fields.Add(field);

				ReportField(field.GetSecondValue(), field.GetKeyText(), field.GetThirdValue(), field.IsActive(), field.GetFirstValue());
			}

			ThrowPendingErrors();
		}

		public void AddRequestHeader(string listName, string contentTypeId)
		{
			TextBuffer rootPath = new TextBuffer();
			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListContentType", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("contentTypeId", contentTypeId);

			ParseLong(ListsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/ContentType");

			SelectPath(path.ToText());

			ReportContentType(SetServerCaKey("ID"), SetServerCaKey("Name"), SetServerCaKey("Group"), SetServerCaKey("Description"), SetServerCaKey("Version"));


			SelectPath("Fields");

			fields.Clear();

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				SiteRequestOptions field = new SiteRequestOptions();


				path.SetContent(rootPath.ToText());
				path.Add("/ContentType/Fields/[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				field.SetFirstValue(SetServerCaKey("ColName"));
				field.SetSecondValue(SetServerCaKey("Type"));
				field.SetKeyText(SetServerCaKey("Name"));
				field.SetThirdValue(SetServerCaKey("DisplayName"));
				field.SetActive(GetResponseBool("Required"));
				field.SetFlagged(GetResponseBool("FromBaseType"));
				field.SetAdmin(GetResponseBool("ReadOnly"));
				field.SetSiteAdmin(GetResponseBool("Hidden"));
				field.SetAllowsOverwrite(GetResponseBool("PrimaryKey"));
				field.SetSizeLimit(PassThrough("MaxLength"));
				field.SetFooterText(SetServerCaKey("Filterable"));
				field.SetNoteText(((SoapClientCall)this).GetCharsetModeValue());

				fields.Add(field);

				ReportField(field.GetSecondValue(), field.GetKeyText(), field.GetThirdValue(), field.IsActive(), SetServerCaKey("ColName"));
			}

			ThrowPendingErrors();
		}

		public void SetEncoding(string listName)
		{
			TextBuffer rootPath = new TextBuffer();
			TextBuffer path = new TextBuffer();

			listItemCount = 0;

			regionalLanguage = 0;

			regionalLocale = 0;

			regionalCalendarType = 0;

			regionalTimeZone = 0;

			regionalSortOrder = 0;


			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetList", rootPath);

			SetXmlResponse("listName", listName);

			ParseLong(ListsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/List");

			SelectPath(path.ToText());

			listItemCount = PassThrough("ItemCount");

			path.Add("/Fields");

			SelectPath(path.ToText());

			fields.Clear();

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				SiteRequestOptions field = new SiteRequestOptions();


				path.SetContent(rootPath.ToText());
				path.Add("/List/Fields/[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				field.SetFirstValue(SetServerCaKey("ColName"));
				field.SetSecondValue(SetServerCaKey("Type"));
				field.SetKeyText(SetServerCaKey("Name"));
				field.SetThirdValue(SetServerCaKey("DisplayName"));
				field.SetActive(GetResponseBool("Required"));
				field.SetFlagged(GetResponseBool("FromBaseType"));
				field.SetAdmin(GetResponseBool("ReadOnly"));
				field.SetSiteAdmin(GetResponseBool("Hidden"));
				field.SetAllowsOverwrite(GetResponseBool("PrimaryKey"));
				field.SetSizeLimit(PassThrough("MaxLength"));
				field.SetFooterText(SetServerCaKey("Filterable"));
				field.SetRetryCount(2);
				field.SetNoteText(((SoapClientCall)this).GetCharsetModeValue());

				path.Add("/Default");

				if(HasXPath(path.ToText()))
				{
					SelectPath(path.ToText());

					field.SetCodeText(((SoapClientCall)this).GetConfiguration());
				}

				fields.Add(field);

				ReportField(field.GetSecondValue(), field.GetKeyText(), field.GetThirdValue(), field.IsActive(), field.GetFirstValue());
			}

			rootPath.Add("/List/RegionalSettings");

			if(HasXPath(rootPath.ToText()))
			{
				path.SetContent(rootPath.ToText());
				path.Add("/Language");

				if(HasXPath(path.ToText()))
				{
					SelectPath(path.ToText());

					regionalLanguage = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}

				path.SetContent(rootPath.ToText());
				path.Add("/Locale");

				if(HasXPath(path.ToText()))
				{
					SelectPath(path.ToText());

					regionalLocale = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}

				path.SetContent(rootPath.ToText());
				path.Add("/CalendarType");

				if(HasXPath(path.ToText()))
				{
					SelectPath(path.ToText());

					regionalCalendarType = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}

				path.SetContent(rootPath.ToText());
				path.Add("/TimeZone");

				if(HasXPath(path.ToText()))
				{
					SelectPath(path.ToText());

					regionalTimeZone = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}

				path.SetContent(rootPath.ToText());
				path.Add("/SortOrder");

				if(HasXPath(path.ToText()))
				{
					SelectPath(path.ToText());

					regionalSortOrder = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}
			}

			ThrowPendingErrors();
		}

		public void IsWindowsPlatform()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetColumns", rootPath);

			ParseLong(WebsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/Fields");

			SelectPath(path.ToText());

			fields.Clear();

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				SiteRequestOptions field = new SiteRequestOptions();


				path.SetContent(rootPath.ToText());
				path.Add("/Fields/[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				field.SetFirstValue(SetServerCaKey("ColName"));
				field.SetSecondValue(SetServerCaKey("Type"));
				field.SetKeyText(SetServerCaKey("Name"));
				field.SetThirdValue(SetServerCaKey("DisplayName"));
				field.SetActive(GetResponseBool("Required"));
				field.SetFlagged(GetResponseBool("FromBaseType"));
				field.SetAdmin(GetResponseBool("ReadOnly"));
				field.SetSiteAdmin(GetResponseBool("Hidden"));
				field.SetAllowsOverwrite(GetResponseBool("PrimaryKey"));
				field.SetSizeLimit(PassThrough("MaxLength"));
				field.SetFooterText(SetServerCaKey("Filterable"));
				field.SetRetryCount(2);
				field.SetNoteText(((SoapClientCall)this).GetCharsetModeValue());

				path.Add("/Default");

				if(HasXPath(path.ToText()))
				{
					SelectPath(path.ToText());

					field.SetCodeText(((SoapClientCall)this).GetConfiguration());
				}

				fields.Add(field);

				ReportField(field.GetSecondValue(), field.GetKeyText(), field.GetThirdValue(), field.IsActive(), field.GetFirstValue());
			}

			ThrowPendingErrors();
		}

		public void GetState()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetContentTypes", rootPath);

			ParseLong(WebsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/ContentTypes");

			SelectPath(path.ToText());

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				path.SetContent(rootPath.ToText());
				path.Add("/ContentTypes/ContentType[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				rawEntry.SetContent(((SoapClientCall)this).GetCharsetModeValue());

				ReportContentType(SetServerCaKey("ID"), SetServerCaKey("Name"), SetServerCaKey("Group"), SetServerCaKey("Description"), SetServerCaKey("Version"));

				rawEntry.ClearContent();
			}

			ThrowPendingErrors();
		}

		public void GetListContentTypes(string listName)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListContentTypes", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("contentTypeId", "");

			ParseLong(ListsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/ContentTypes");

			SelectPath(path.ToText());

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				path.SetContent(rootPath.ToText());
				path.Add("/ContentTypes/ContentType[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				rawEntry.SetContent(((SoapClientCall)this).GetCharsetModeValue());

				ReportContentType(SetServerCaKey("ID"), SetServerCaKey("Name"), SetServerCaKey("Group"), SetServerCaKey("Description"), SetServerCaKey("Version"));

				rawEntry.ClearContent();
			}

			ThrowPendingErrors();
		}

		public void GetSyncLock()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			TextBuffer baseType = new TextBuffer();

			TextBuffer hidden = new TextBuffer();


			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListCollection", rootPath);

			ParseLong(ListsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/Lists");

			SelectPath(path.ToText());

			int count = GetNodeIndex();

			if(storeLibraryList)
			{
				libraryTitles.Clear();

				libraryDescriptions.Clear();

				libraryCreated.Clear();

				libraryModified.Clear();

				libraryItemCounts.Clear();
			}

			for (int index = 0; index < count; index++)
			{
				path.SetContent(rootPath.ToText());
				path.Add("/Lists/[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				baseType.SetContent(SetServerCaKey("BaseType"));

				hidden.SetContent(SetServerCaKey("Hidden"));

				if(baseType.EqualTo("1"))
				{
					if(includeHidden || hidden.EqualToIgnoreCase("false"))
					{
						rawEntry.SetContent(((SoapClientCall)this).GetCharsetModeValue());

						libraryName.SetContent(SetServerCaKey("DefaultViewUrl"));

						if(libraryName.IndexOfText("/Forms/") > 0)
						{
							libraryName.KeepOnly(0, libraryName.LastIndexOf("/Forms/"));
							libraryName.RemoveFirst(libraryName.LastIndexOf("/") + 1);
						}
						else
							libraryName.ClearContent();

						string title = SetServerCaKey("Title");
						string description = SetServerCaKey("Description");
						string created = SetServerCaKey("Created");
						string modified = SetServerCaKey("Modified");
						int itemCount = PassThrough("ItemCount");

						ReportLibrary(title, description, created, modified, itemCount);

						rawEntry.ClearContent();

						libraryName.ClearContent();

						if(storeLibraryList)
						{
							libraryTitles.PushString(title);
							libraryDescriptions.PushString(description);
							libraryCreated.PushString(created);
							libraryModified.PushString(modified);
							libraryItemCounts.PushInt(itemCount);
						}
					}
				}
			}

			ThrowPendingErrors();
		}

		public void CleanSession()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			TextBuffer hidden = new TextBuffer();


			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListCollection", rootPath);

			ParseLong(ListsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/Lists");

			SelectPath(path.ToText());

			int count = GetNodeIndex();

			if(storeListsList)
			{
				listIds.Clear();

				listTypes.Clear();

				listBaseTypes.Clear();

				listTitles.Clear();

				listDescriptions.Clear();

				listCreated.Clear();

				listModified.Clear();

				listItemCounts.Clear();

				listViewUrls.Clear();
			}

			for (int index = 0; index < count; index++)
			{
				path.SetContent(rootPath.ToText());
				path.Add("/Lists/[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				hidden.SetContent(SetServerCaKey("Hidden"));

				if(includeHidden || hidden.EqualToIgnoreCase("false"))
				{
					string listId = SetServerCaKey("ID");
					int serverTemplate = PassThrough("ServerTemplate");
					int baseType = PassThrough("BaseType");
					string title = SetServerCaKey("Title");
					string description = SetServerCaKey("Description");
					string created = SetServerCaKey("Created");
					string modified = SetServerCaKey("Modified");
					int itemCount = PassThrough("ItemCount");
					string viewUrl = SetServerCaKey("DefaultViewUrl");

					rawEntry.SetContent(((SoapClientCall)this).GetCharsetModeValue());

					ReportList(listId, serverTemplate, baseType, title, description, created, modified, itemCount, viewUrl);

					rawEntry.ClearContent();

					if(storeListsList)
					{
						listIds.PushString(listId);
						listTypes.PushInt(serverTemplate);
						listBaseTypes.PushInt(baseType);
						listTitles.PushString(title);
						listDescriptions.PushString(description);
						listCreated.PushString(created);
						listModified.PushString(modified);
						listItemCounts.PushInt(itemCount);
						listViewUrls.PushString(viewUrl);
					}
				}
			}

			ThrowPendingErrors();
		}

		public void IsPlatformSecurityEnabled()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetWebCollection", rootPath);

			ParseLong(WebsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/Webs");

			SelectPath(path.ToText());

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				path.SetContent(rootPath.ToText());
				path.Add("/Webs/[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());


				JoinPath(SetServerCaKey("Title"), SetServerCaKey("Url"));

			}

			ThrowPendingErrors();
		}

		public void GetConfiguration()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListTemplates", rootPath);

			ParseLong(WebsServicePath.ToText());

			path.SetContent(rootPath.ToText());

			path.Add("/ListTemplates");

			SelectPath(path.ToText());

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				path.SetContent(rootPath.ToText());
				path.Add("/ListTemplates/[");
				path.AddInt(index + 1);
				path.Add("]");

				SelectPath(path.ToText());

				ReportTemplate(SetServerCaKey("Name"), SetServerCaKey("DisplayName"), SetServerCaKey("Type"), SetServerCaKey("Description"));

			}

			ThrowPendingErrors();
		}

		public void ApplyConfig(string listName)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer fieldsXml = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("UpdateList", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("listProperties", "");

			BuildFieldsXml("New", fieldsXml);

			AddXmlParameter("newFields", fieldsXml.ToText());

			fieldsXml.ClearContent();

			BuildFieldsXml("Update", fieldsXml);

			AddXmlParameter("updateFields", fieldsXml.ToText());

			fieldsXml.ClearContent();

			BuildFieldsXml("Delete", fieldsXml);

			AddXmlParameter("deleteFields", fieldsXml.ToText());

			SetXmlResponse("listVersion", "");

			ParseLong(ListsServicePath.ToText());

			AddParameter("UpdateList", "NewFields");

			AddParameter("UpdateList", "UpdateFields");

			AddParameter("UpdateList", "DeleteFields");

			ThrowPendingErrors();
		}

		public void IsReady()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer fieldsXml = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("UpdateColumns", rootPath);

			BuildFieldsXml("New", fieldsXml);

			AddXmlParameter("newFields", fieldsXml.ToText());

			fieldsXml.ClearContent();

			BuildFieldsXml("Update", fieldsXml);

			AddXmlParameter("updateFields", fieldsXml.ToText());

			fieldsXml.ClearContent();

			BuildFieldsXml("Delete", fieldsXml);

			AddXmlParameter("deleteFields", fieldsXml.ToText());

			ParseLong(WebsServicePath.ToText());

			AddParameter("UpdateColumns", "NewFields");

			AddParameter("UpdateColumns", "UpdateFields");

			AddParameter("UpdateColumns", "DeleteFields");

			ThrowPendingErrors();
		}

		public void GetLength(string contentTypeId)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer fieldsXml = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("UpdateContentType", rootPath);

			SetXmlResponse("contentTypeId", contentTypeId);

			AddXmlParameter("contentTypeProperties", "<ContentType/>");

			BuildFieldsXml("New", fieldsXml);

			AddXmlParameter("newFields", fieldsXml.ToText());

			fieldsXml.ClearContent();

			BuildFieldsXml("Update", fieldsXml);

			AddXmlParameter("updateFields", fieldsXml.ToText());

			fieldsXml.ClearContent();

			BuildFieldsXml("Delete", fieldsXml);

			AddXmlParameter("deleteFields", fieldsXml.ToText());

			ParseLong(WebsServicePath.ToText());

			ThrowPendingErrors();
		}

		public void UpdateListContentType(string listName, string contentTypeId, bool addToView)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer fieldsXml = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("UpdateContentType", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("contentTypeId", contentTypeId);

			AddXmlParameter("contentTypeProperties", "<ContentType/>");

			BuildFieldsXml("New", fieldsXml);

			AddXmlParameter("newFields", fieldsXml.ToText());

			fieldsXml.ClearContent();

			BuildFieldsXml("Update", fieldsXml);

			AddXmlParameter("updateFields", fieldsXml.ToText());

			fieldsXml.ClearContent();

			BuildFieldsXml("Delete", fieldsXml);

			AddXmlParameter("deleteFields", fieldsXml.ToText());

			SetXmlResponse("addToView", addToView ? "true" : "false");

			ParseLong(ListsServicePath.ToText());

			ThrowPendingErrors();
		}

		public void SendFormatted(string listName, string propertyName, string propertyValue)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer properties = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("UpdateList", rootPath);

			SetXmlResponse("listName", listName);

			properties.Add("<List ");
			properties.Add(propertyName);
			properties.Add("=\"");
			properties.AppendXmlAttributeValue(propertyValue);
			properties.Add("\" />");

			AddXmlParameter("listProperties", properties.ToText());

			SetXmlResponse("newFields", "");

			SetXmlResponse("updateFields", "");

			SetXmlResponse("deleteFields", "");

			SetXmlResponse("listVersion", "");

			ParseLong(ListsServicePath.ToText());
		}

		private void BuildFieldsXml(string method, TextBuffer output)
		{
			output.SetContent("<Fields>");

			for (int index = 0; index < fields.GetCount(); index++)
			{
				SiteRequestOptions field = (SiteRequestOptions)fields.Get(index);
			
				if(CompareIgnoreCase(method, "new") != 0 || field.GetRetryCount() == 0)
				{
					if(CompareIgnoreCase(method, "update") != 0 || field.GetRetryCount() == 2)
					{
						if(CompareIgnoreCase(method, "delete") != 0 || field.GetRetryCount() == 1)
						{
							output.Add("<Method ID=\"");
							output.AddInt(index + 1);
							output.Add("\" Cmd=\"");
							output.Add(method);
							output.Add("\">");

							if(! field.IsValid())
							{
								output.Add(field.GetNoteText());
							}
							else
							{
								output.Add("<Field ");
								output.Add("Name=\"");
								output.Add(field.GetKeyText());
								output.Add("\" ");

								output.Add(field.IsAdmin() ? "ReadOnly=\"TRUE\" " : "");

								if(base.GetLength(field.GetSecondValue()) > 0)
								{
									output.Add("Type=\"");
									output.Add(field.GetSecondValue());
									output.Add("\" ");

									if(CompareIgnoreCase(field.GetSecondValue(), "Lookup") == 0)
									{
										string message = "Lookup types must contain \"List\" and \"ShowField\" params.  Please use the RawXML property to specify this type.";
										throw new PgpException(909, message);
									}
								}
								else
								{
									output.Add("Type=\"Text\" ");
								}

								if(field.AllowsOverwrite())
								{
									output.Add("PrimaryKey=\"TRUE\" ");
								}

								if(base.GetLength(field.GetThirdValue()) > 0)
								{
									output.Add("DisplayName=\"");
									output.Add(field.GetThirdValue());
									output.Add("\" ");
								}

								if(field.IsFlagged())
								{
									output.Add("FromBaseType=\"TRUE\" ");
								}

								if(field.IsSiteAdmin())
								{
									output.Add("Hidden=\"TRUE\" ");
								}
								else
								{
									output.Add(field.HasExplicitSiteAdmin() ? "Hidden=\"FALSE\" " : "");
								}

								output.Add("/>");
							}

							output.Add("</Method>");
						}
					}
				}
			}

			output.Add("</Fields>");

		}

		private void FindCustomizationProperty(SiteRequestOptions field, string propertyName, TextBuffer result)
		{
			XmlStreamParser parser = new XmlStreamParser(null,this);
			TextBuffer path = new TextBuffer();

			path.SetContent("/Field/Customization/ArrayOfProperty");

			parser.SetBuildDom(true);

			parser.WriteText(field.GetNoteText());

			if ((!parser.HasNode(path.ToText())) == true)
			{
				result.ClearContent();
				return;
			}

			parser.ExpectXPath(path.ToText());

			int count = parser.GetNodeIndex();

			path.Add("/Property");
			int baseLength = path.ByteCount();

			int index = 1;

			for (; index < count; index++)
			{
				path.Resize(baseLength);
				path.Add("[");
				path.AddInt(index);
				path.Add("]");
				path.Add("/Name");

				parser.ExpectXPath(path.ToText());

				if (CompareOrdinal(parser.GetContentText(), propertyName) == 0)
					break;
			}

			if (index < count)
			{
				path.Resize(baseLength);
				path.Add("[");
				path.AddInt(index);
				path.Add("]");
				path.Add("/Value");

				parser.ExpectXPath(path.ToText());

				result.SetContent(parser.GetContentText());
			}
		}

		public ObjectList GetDataStream()
		{
			return fields;
		}

		public void SetFields(ObjectList list)
		{
			fields = list;
		}

		public void ReportField(string type, string name, string displayName, bool required, string columnName)
		{
			if(handler != null)
				handler.OnCredentialsRequested(type, name, displayName, required, columnName);
		}

		public void ReportContentType(string id, string name, string group, string description, string version)
		{
			if(handler != null)
				handler.OnCertificateRequested(id, name, group, description, version);
		}

		public void ReportLibrary(string title, string description, string created, string modified, int itemCount)
		{
			if(handler != null)
				handler.OnTransferProgress(title, description, created, modified, itemCount);
		}

		public void ReportList(string id, int serverTemplate, int baseType, string title, string description, string created, string modified, int itemCount, string defaultViewUrl)
		{
			if(handler != null)
				handler.OnFileInfo(id, serverTemplate, baseType, title, description, created, modified, itemCount, defaultViewUrl);
		}

		public void ReportTemplate(string name, string displayName, string type, string description)
		{
			if(handler != null)
				handler.OnAuthenticationRequested(name, displayName, type, description);
		}

		public void JoinPath(string title, string url)
		{
			if(handler != null)
				handler.OnChallenge(title, url);
		}

		public override void WriteTokenCode(int code, string message)
		{
			if(handler != null)
				handler.OnMessage(code, message);
		}

		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if(property.IsNamed("LibraryName"))
			{
				if(property.IsValueless())
					return libraryName.ToText();

				libraryName.SetContent(property.GetRawValue());
			}
			else if(property.IsNamed("RawEntry"))
			{
				if(property.IsValueless())
					return rawEntry.ToText();

				rawEntry.SetContent(property.GetRawValue());
			}
			else if(property.IsNamed("IncludeHidden"))
			{
				if(property.IsValueless())
					return includeHidden.ToString() ?? "";

				includeHidden = property.GetBooleanValue();
			}
			// Column Props
			else if(property.IsNamed("ColumnHidden"))
			{
				int index = property.GetIndex();

				if(index < 0 || index >= fields.GetCount())
				{
					if(property.IsValueless())
						return "";

					throw new PgpException(912, "Index out of bounds.");
				}

				SiteRequestOptions column = (SiteRequestOptions)fields.Get(index);

				if(property.IsValueless())
					return column.IsSiteAdmin().ToString() ?? "";

				column.SetExplicitSiteAdmin(property.GetBooleanValue());

				return "";
			}
			else if(property.IsNamed("ListFields.SspId"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= fields.GetCount())
					{
						return "";
					}

					SiteRequestOptions column = (SiteRequestOptions)fields.Get(index);
					TextBuffer value = new TextBuffer();

					FindCustomizationProperty(column, "SspId", value);

					return value.ToText();
				}
			}
			else if(property.IsNamed("ListFields.TermSetId"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= fields.GetCount())
					{
						return "";
					}

					SiteRequestOptions column = (SiteRequestOptions)fields.Get(index);
					TextBuffer value = new TextBuffer();

					FindCustomizationProperty(column, "TermSetId", value);

					return value.ToText();
				}
			}
			else if(property.IsNamed("ListFields.AnchorId"))
			{
				int index = property.GetIndex();

				if(index < 0 || index >= fields.GetCount())
				{
					return "";
				}

				SiteRequestOptions column = (SiteRequestOptions)fields.Get(index);
				TextBuffer value = new TextBuffer();

				FindCustomizationProperty(column, "AnchorId", value);

				return value.ToText();
			}
			else if(property.IsNamed("ListItemCount"))
			{
				if(property.IsValueless())
					return listItemCount.ToString() ?? "";
			}
			else if(property.IsNamed("ListRegionalLanguage"))
			{
				if(property.IsValueless())
					return regionalLanguage.ToString() ?? "";
			}
			else if(property.IsNamed("ListRegionalLocale"))
			{
				if(property.IsValueless())
					return regionalLocale.ToString() ?? "";
			}
			else if(property.IsNamed("ListRegionalCalendarType"))
			{
				if(property.IsValueless())
					return regionalCalendarType.ToString() ?? "";
			}
			else if(property.IsNamed("ListRegionalTimeZone"))
			{
				if(property.IsValueless())
					return regionalTimeZone.ToString() ?? "";
			}
			else if(property.IsNamed("ListRegionalSortOrder"))
			{
				if(property.IsValueless())
					return regionalSortOrder.ToString() ?? "";
			}
			else if(property.IsNamed("StoreListsList"))
			{
				if(property.IsValueless())
					return storeListsList.ToString() ?? "";

				storeListsList = property.GetBooleanValue();
			}
			else if(property.IsNamed("ListsCount"))
			{
				if(property.IsValueless())
					return listIds.Count().ToString() ?? "";
			}
			else if(property.IsNamed("ListsId"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listIds.Count())
					{
						return "";
					}

					return listIds.ItemAsText(index);
				}
			}
			else if(property.IsNamed("ListsListType"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listTypes.Count())
					{
						return "";
					}

					return listTypes.ItemAsInt(index).ToString() ?? "";
				}
			}
			else if(property.IsNamed("ListsListBaseType"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listBaseTypes.Count())
					{
						return "";
					}

					return listBaseTypes.ItemAsInt(index).ToString() ?? "";
				}
			}
			else if(property.IsNamed("ListsTitle"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listTitles.Count())
					{
						return "";
					}

					return listTitles.ItemAsText(index);
				}
			}
			else if(property.IsNamed("ListsDescription"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listDescriptions.Count())
					{
						return "";
					}

					return listDescriptions.ItemAsText(index);
				}
			}
			else if(property.IsNamed("ListsCreated"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listCreated.Count())
					{
						return "";
					}

					return listCreated.ItemAsText(index);
				}
			}
			else if(property.IsNamed("ListsModified"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listModified.Count())
					{
						return "";
					}

					return listModified.ItemAsText(index);
				}
			}
			else if(property.IsNamed("ListsItemCount"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listItemCounts.Count())
					{
						return "";
					}

					return listItemCounts.ItemAsInt(index).ToString() ?? "";
				}
			}
			else if(property.IsNamed("ListsViewURL"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= listViewUrls.Count())
					{
						return "";
					}

					return listViewUrls.ItemAsText(index);
				}
			}
			else if(property.IsNamed("StoreLibraryList"))
			{
				if(property.IsValueless())
					return storeLibraryList.ToString() ?? "";

				storeLibraryList = property.GetBooleanValue();
			}
			else if(property.IsNamed("LibraryCount"))
			{
				if(property.IsValueless())
					return libraryTitles.Count().ToString() ?? "";
			}
			else if(property.IsNamed("LibraryTitle"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= libraryTitles.Count())
					{
						return "";
					}

					return libraryTitles.ItemAsText(index);
				}
			}
			else if(property.IsNamed("LibraryDescription"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= libraryDescriptions.Count())
					{
						return "";
					}

					return libraryDescriptions.ItemAsText(index);
				}
			}
			else if(property.IsNamed("LibraryCreated"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= libraryCreated.Count())
					{
						return "";
					}

					return libraryCreated.ItemAsText(index);
				}
			}
			else if(property.IsNamed("LibraryModified"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= libraryModified.Count())
					{
						return "";
					}

					return libraryModified.ItemAsText(index);
				}
			}
			else if(property.IsNamed("LibraryItemCount"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					if(index < 0 || index >= libraryItemCounts.Count())
					{
						return "";
					}

					return libraryItemCounts.ItemAsInt(index).ToString() ?? "";
				}
			}
			else
				return base.ApplyConfigProperty(property);

			return "";
		}
	}

	internal sealed class ColumnDefinition
	{
		public const int FirstSlot = 0;
		public const int SecondSlot = 1;
		public const int ThirdSlot = 2;
		public const int FourthSlot = 3;
		public const int FifthSlot = 4;
		public const int SixthSlot = 5;
		public const int SeventhSlot = 6;
		public const int EighthSlot = 7;
		public const int NinthSlot = 8;
		public const int TenthSlot = 9;
		public const int EleventhSlot = 10;
		public const int TwelfthSlot = 11;
		public const int ThirteenthSlot = 12;
		private int position;
		private TextBuffer id = new TextBuffer();
		private TextBuffer displayName = new TextBuffer();
		private TextBuffer fieldType = new TextBuffer();
		private TextBuffer groupName = new TextBuffer();
		private TextBuffer description = new TextBuffer();
		private TextBuffer defaultValue = new TextBuffer();
		public ColumnDefinition()
		{
			position = 0;
		}
		public string GetId()
		{
			return id.ToText();
		}
		public string GetDisplayName()
		{
			return displayName.ToText();
		}
		public string GetFieldType()
		{
			return fieldType.ToText();
		}
		public string GetGroupName()
		{
			return groupName.ToText();
		}
		public string GetDescription()
		{
			return description.ToText();
		}
		public string GetDefaultValue()
		{
			return defaultValue.ToText();
		}
		public int GetPosition()
		{
			return position;
		}
		public void SetId(string value)
		{
			id.SetContent(value);
		}
		public void SetDisplayName(string value)
		{
			displayName.SetContent(value);
		}
		public void SetFieldType(string value)
		{
			fieldType.SetContent(value);
		}
		public void SetGroupName(string value)
		{
			groupName.SetContent(value);
		}
		public void SetDescription(string value)
		{
			description.SetContent(value);
		}
		public void SetDefaultValue(string value)
		{
			defaultValue.SetContent(value);
		}
		public void SetPosition(int value)
		{
			position = value;
		}
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
	internal sealed class ListSnapshot
	{
		private bool readOnly;
		private bool primaryKey;
		private TextBuffer listName = new TextBuffer();
		private TextBuffer listTitle = new TextBuffer();
		private TextBuffer listDescription = new TextBuffer();
		private TextBuffer listCreated = new TextBuffer();
		private TextBuffer listModified = new TextBuffer();
		private TextBuffer listViewUrl = new TextBuffer();
		public ListSnapshot()
		{
			readOnly = false;
			primaryKey = false;
		}
		public string GetListName()
		{
			return listName.ToText();
		}
		public string GetListTitle()
		{
			return listTitle.ToText();
		}
		public string GetListDescription()
		{
			return listDescription.ToText();
		}
		public string GetListCreated()
		{
			return listCreated.ToText();
		}
		public string GetListModified()
		{
			return listModified.ToText();
		}
		public string GetListViewUrl()
		{
			return listViewUrl.ToText();
		}
		public bool IsReadOnly()
		{
			return readOnly;
		}
		public bool IsPrimaryKey()
		{
			return primaryKey;
		}
		public void SetListName(string value)
		{
			listName.SetContent(value);
		}
		public void SetListTitle(string value)
		{
			listTitle.SetContent(value);
		}
		public void SetListDescription(string value)
		{
			listDescription.SetContent(value);
		}
		public void SetListCreated(string value)
		{
			listCreated.SetContent(value);
		}
		public void SetListModified(string value)
		{
			listModified.SetContent(value);
		}
		public void SetListViewUrl(string value)
		{
			listViewUrl.SetContent(value);
		}
		public void SetReadOnly(bool value)
		{
			readOnly = value;
		}
		public void SetPrimaryKey(bool value)
		{
			primaryKey = value;
		}
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
