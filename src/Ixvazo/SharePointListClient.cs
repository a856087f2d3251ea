/*
 * Wraps calls to the SharePoint Lists and Webs SOAP services and turns their replies into handler
 * callbacks and stored values. Each public method follows one pattern. It calls BuildSoapHeaders,
 * which writes the reply's root path into rootPath. It then sets parameters and calls ParseLong
 * with ListsServicePath or WebsServicePath. Last, it walks the reply with SelectPath, GetNodeIndex
 * and 1-based indexed paths. Column definitions read from replies are kept in the shared fields
 * list, and BuildFieldsXml later turns that list into New, Update and Delete batches for the
 * update calls. List and library collections go to the optional IResponseHandler, and when storing
 * is switched on they are also pushed into parallel stacks that ApplyConfigProperty reads by
 * index.
 */
using System;
using System.Collections.Generic;

namespace Ixvazo
{
	internal sealed class SharePointListClient : SharePointClient2
	{
		public const int ModeDefault = 0;
		public const int ModeSingle2 = 1;
		public const int ModeBatch = 2;
		/// <summary>
		/// When false, the list-collection walks keep only entries whose Hidden attribute equals
		/// "false", ignoring case; when true, every entry is kept.
		/// </summary>
		private bool includeHidden;
		/// <summary>
		/// Filled only by SetEncoding from the List node's ItemCount, and reset to 0 at the start
		/// of each SetEncoding call.
		/// </summary>
		private int listItemCount;
		/// <summary>
		/// The five regional values stay 0 unless SetEncoding finds the matching child under
		/// List/RegionalSettings.
		/// </summary>
		private int regionalLanguage;
		private int regionalLocale;
		private int regionalCalendarType;
		private int regionalTimeZone;
		private int regionalSortOrder;
		/// <summary>
		/// When true, CleanSession clears the nine list stacks and refills them; when false, those
		/// stacks keep whatever an earlier run left.
		/// </summary>
		private bool storeListsList;
		/// <summary>
		/// Same role as storeListsList, but for the five library stacks filled by GetSyncLock.
		/// </summary>
		private bool storeLibraryList;
		/// <summary>
		/// Null when the owner does not implement IResponseHandler, which turns every Report method
		/// and WriteTokenCode into a no-op.
		/// </summary>
		private IResponseHandler handler;
		/// <summary>
		/// Holds the current entry's text only while its handler callback runs, and is cleared
		/// right after, so the RawEntry property shows it only from inside a callback.
		/// </summary>
		private TextBuffer rawEntry = new TextBuffer();
		private TextBuffer libraryName = new TextBuffer();
		/// <summary>
		/// Shared column list: the read methods clear and refill it, and BuildFieldsXml emits one
		/// Method per entry, using list position plus one as the Method ID.
		/// </summary>
		private ObjectList fields = new ObjectList();
		/// <summary>
		/// The nine list stacks are pushed together in CleanSession, so one index refers to the
		/// same list in each of them.
		/// </summary>
		private ValueStack listIds = new ValueStack();
		private ValueStack listTypes = new ValueStack();
		private ValueStack listBaseTypes = new ValueStack();
		private ValueStack listTitles = new ValueStack();
		private ValueStack listDescriptions = new ValueStack();
		private ValueStack listCreated = new ValueStack();
		private ValueStack listModified = new ValueStack();
		private ValueStack listItemCounts = new ValueStack();
		private ValueStack listViewUrls = new ValueStack();
		/// <summary>
		/// The five library stacks are pushed together in GetSyncLock, so one index refers to the
		/// same library in each.
		/// </summary>
		private ValueStack libraryTitles = new ValueStack();
		private ValueStack libraryDescriptions = new ValueStack();
		private ValueStack libraryCreated = new ValueStack();
		private ValueStack libraryModified = new ValueStack();
		private ValueStack libraryItemCounts = new ValueStack();

		/// <summary>
		/// The owner doubles as the response handler when it implements IResponseHandler.
		/// </summary>
		public SharePointListClient(object owner, object context)
			: base(owner, context)
		{
			if(owner is IResponseHandler)
				handler = (IResponseHandler)owner;

			// A PgpException from ResetState is swallowed, so construction completes even if the
			// reset fails.
			try
			{
				ResetState();
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Runs the base Reset and then returns every option, counter and stored collection to its
		/// empty state; it returns 0 and does not touch libraryName.
		/// </summary>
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

			rawEntry.SetText("");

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

		/// <summary>
		/// Creates a site content type. The new content type takes as its columns the fields
		/// entries that BuildFieldsXml puts in the "New" batch. The method returns the body text of
		/// the reply's root node.
		/// </summary>
		public string CreateContentType(string displayName, string parentType)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer newFields = new TextBuffer();

			// The base-class member is called explicitly, so this class's own
			// IsPlatformSecurityEnabled, which runs GetWebCollection, is not triggered here or in
			// the other methods.
			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("CreateContentType", rootPath);

			SetXmlResponse("displayName", displayName);

			SetXmlResponse("parentType", parentType);

			// Only fields whose RetryCount is 0 reach this batch, so the caller must fill fields
			// before calling, through a read or SetFields.
			BuildFieldsXml("New", newFields);

			// The built XML fragment goes through AddXmlParameter, while the plain values above go
			// through SetXmlResponse.
			AddXmlParameter("newFields", newFields.GetText());

			SetXmlResponse("contentTypeProperties", "");

			ParseLong(WebsServicePath.GetText());

			// Selects the reply root so that GetBodyContent returns its text.
			SelectPath(rootPath.GetText());

			return GetBodyContent();
		}

		public void ApplyContentTypeToList(string contentTypeId, string listName)
		{
			TextBuffer rootPath = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("ApplyContentTypeToList", rootPath);

			// The web URL comes from TargetSiteUrl rather than from a parameter.
			SetXmlResponse("webUrl", TargetSiteUrl.GetText());

			SetXmlResponse("contentTypeId", contentTypeId);

			SetXmlResponse("listName", listName);

			ParseLong(ListsServicePath.GetText());
		}

		/// <summary>
		/// templateId is turned into text through TextBuffer.Append, because the parameter is
		/// passed as text.
		/// </summary>
		public void AddList(string listName, int templateId)
		{
			TextBuffer rootPath = new TextBuffer();
			TextBuffer templateText = new TextBuffer();
			base.IsPlatformSecurityEnabled();

			templateText.Append(templateId);

			BuildSoapHeaders("AddList", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("templateID", templateText.GetText());

			ParseLong(ListsServicePath.GetText());
		}

		/// <summary>
		/// Sends the same AddList request as AddList, with an added description parameter.
		/// </summary>
		public void CompareOrdinalLength(string listName, string description, int templateId)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer templateText = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			templateText.Append(templateId);

			BuildSoapHeaders("AddList", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("description", description);

			SetXmlResponse("templateID", templateText.GetText());

			ParseLong(ListsServicePath.GetText());
		}

		/// <summary>
		/// Issues DeleteContentType to the Webs service with only an id, which acts on the site
		/// level.
		/// </summary>
		public void SetAuthorizationString(string contentTypeId)
		{
			TextBuffer rootPath = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("DeleteContentType", rootPath);

			SetXmlResponse("contentTypeId", contentTypeId);

			ParseLong(WebsServicePath.GetText());
		}

		/// <summary>
		/// Issues DeleteContentType to the Lists service, where listName selects the list that
		/// holds the content type.
		/// </summary>
		public void AddHeader(string contentTypeId, string listName)
		{
			TextBuffer rootPath = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("DeleteContentType", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("contentTypeId", contentTypeId);

			ParseLong(ListsServicePath.GetText());
		}

		/// <summary>
		/// Issues DeleteList for the named list; nothing is read from the reply.
		/// </summary>
		public void SetSoapAction(string listName)
		{
			TextBuffer rootPath = new TextBuffer();
			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("DeleteList", rootPath);

			SetXmlResponse("listName", listName);

			ParseLong(ListsServicePath.GetText());
		}

		/// <summary>
		/// Fetches one site content type, reports it, and then replaces fields with its columns,
		/// reporting each column as it is read.
		/// </summary>
		public void SetMethodName(string contentTypeId)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();


			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetContentType", rootPath);

			SetXmlResponse("contentTypeId", contentTypeId);

			ParseLong(WebsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/ContentType");

			SelectPath(path.GetText());

			ReportContentType(SetServerCaKey("ID"), SetServerCaKey("Name"), SetServerCaKey("Group"), SetServerCaKey("Description"), SetServerCaKey("Version"));


			// The relative "Fields" is selected while ContentType is current, so GetNodeIndex
			// counts that node's children.
			SelectPath("Fields");

			fields.Clear();
			int count = GetNodeIndex();

			// Paths are 1-based: index 0 builds "<root>/ContentType/Fields/[1]".
			for (int index = 0; index < count; index++)
			{
				// RetryCount is not set here, unlike in SetEncoding and IsWindowsPlatform, so how
				// these fields later fall into batches depends on the type's default.
				SiteRequestOptions field = new SiteRequestOptions();


				path.SetText(rootPath.GetText());
				path.Add("/ContentType/Fields/[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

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
				// Keeps the node's text, which FindCustomizationProperty later parses as XML
				// rooted at Field, and which BuildFieldsXml writes out as-is for invalid entries.
				field.SetNoteText(((SoapClientCall)this).GetCharsetModeValue());

				fields.Add(field);

				ReportField(field.GetSecondValue(), field.GetKeyText(), field.GetThirdValue(), field.IsActive(), field.GetFirstValue());
			}

			// Called only after every entry has been reported.
			ThrowPendingErrors();
		}

		/// <summary>
		/// Fetches one list content type and rebuilds fields from its columns, as SetMethodName
		/// does, but through the Lists service.
		/// </summary>
		public void AddRequestHeader(string listName, string contentTypeId)
		{
			TextBuffer rootPath = new TextBuffer();
			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListContentType", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("contentTypeId", contentTypeId);

			ParseLong(ListsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/ContentType");

			SelectPath(path.GetText());

			ReportContentType(SetServerCaKey("ID"), SetServerCaKey("Name"), SetServerCaKey("Group"), SetServerCaKey("Description"), SetServerCaKey("Version"));


			SelectPath("Fields");

			fields.Clear();

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				SiteRequestOptions field = new SiteRequestOptions();


				path.SetText(rootPath.GetText());
				path.Add("/ContentType/Fields/[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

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

				// ColName is read again from the current node here; it is the same node, so the
				// value matches the one stored in the field.
				ReportField(field.GetSecondValue(), field.GetKeyText(), field.GetThirdValue(), field.IsActive(), SetServerCaKey("ColName"));
			}

			ThrowPendingErrors();
		}

		/// <summary>
		/// Reads one list's item count, columns and regional settings. The counters are zeroed
		/// first, so a reply without a given node leaves 0 and not the previous list's value.
		/// </summary>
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

			ParseLong(ListsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/List");

			SelectPath(path.GetText());

			// path still holds "<root>/List" at this point, so the next Add gives
			// "<root>/List/Fields".
			listItemCount = PassThrough("ItemCount");

			path.Add("/Fields");

			SelectPath(path.GetText());

			fields.Clear();

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				SiteRequestOptions field = new SiteRequestOptions();


				path.SetText(rootPath.GetText());
				path.Add("/List/Fields/[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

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
				// RetryCount 2 puts every column read here into the "Update" batch of
				// BuildFieldsXml, so an update after this read sends them as updates.
				field.SetRetryCount(2);
				field.SetNoteText(((SoapClientCall)this).GetCharsetModeValue());

				// Appended to the indexed field path, as in "<root>/List/Fields/[3]/Default";
				// CodeText is set only when that node exists.
				path.Add("/Default");

				if(HasXPath(path.GetText()))
				{
					SelectPath(path.GetText());

					field.SetCodeText(((SoapClientCall)this).GetConfiguration());
				}

				fields.Add(field);

				ReportField(field.GetSecondValue(), field.GetKeyText(), field.GetThirdValue(), field.IsActive(), field.GetFirstValue());
			}

			// rootPath itself is extended here; each setting is then built from it and read only
			// if present, parsed with ParseIntLenient.
			rootPath.Add("/List/RegionalSettings");

			if(HasXPath(rootPath.GetText()))
			{
				path.SetText(rootPath.GetText());
				path.Add("/Language");

				if(HasXPath(path.GetText()))
				{
					SelectPath(path.GetText());

					regionalLanguage = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}

				path.SetText(rootPath.GetText());
				path.Add("/Locale");

				if(HasXPath(path.GetText()))
				{
					SelectPath(path.GetText());

					regionalLocale = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}

				path.SetText(rootPath.GetText());
				path.Add("/CalendarType");

				if(HasXPath(path.GetText()))
				{
					SelectPath(path.GetText());

					regionalCalendarType = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}

				path.SetText(rootPath.GetText());
				path.Add("/TimeZone");

				if(HasXPath(path.GetText()))
				{
					SelectPath(path.GetText());

					regionalTimeZone = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}

				path.SetText(rootPath.GetText());
				path.Add("/SortOrder");

				if(HasXPath(path.GetText()))
				{
					SelectPath(path.GetText());

					regionalSortOrder = ((SecurityProvider)this).ParseIntLenient(GetBodyContent());
				}
			}

			ThrowPendingErrors();
		}

		/// <summary>
		/// Reads the site columns through GetColumns and rebuilds fields from them. As in
		/// SetEncoding, each column gets RetryCount 2, and a Default node's value is taken when
		/// present.
		/// </summary>
		public void IsWindowsPlatform()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetColumns", rootPath);

			ParseLong(WebsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/Fields");

			SelectPath(path.GetText());

			fields.Clear();

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				SiteRequestOptions field = new SiteRequestOptions();


				path.SetText(rootPath.GetText());
				path.Add("/Fields/[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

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

				if(HasXPath(path.GetText()))
				{
					SelectPath(path.GetText());

					field.SetCodeText(((SoapClientCall)this).GetConfiguration());
				}

				fields.Add(field);

				ReportField(field.GetSecondValue(), field.GetKeyText(), field.GetThirdValue(), field.IsActive(), field.GetFirstValue());
			}

			ThrowPendingErrors();
		}

		/// <summary>
		/// Reports every site content type from GetContentTypes. rawEntry holds the node text
		/// during each callback and nothing is stored.
		/// </summary>
		public void GetState()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetContentTypes", rootPath);

			ParseLong(WebsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/ContentTypes");

			SelectPath(path.GetText());

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				path.SetText(rootPath.GetText());
				path.Add("/ContentTypes/ContentType[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

				rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());

				ReportContentType(SetServerCaKey("ID"), SetServerCaKey("Name"), SetServerCaKey("Group"), SetServerCaKey("Description"), SetServerCaKey("Version"));

				rawEntry.Clear();
			}

			ThrowPendingErrors();
		}

		/// <summary>
		/// List version of GetState; the empty contentTypeId parameter asks for no particular
		/// content type.
		/// </summary>
		public void GetListContentTypes(string listName)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListContentTypes", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("contentTypeId", "");

			ParseLong(ListsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/ContentTypes");

			SelectPath(path.GetText());

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				path.SetText(rootPath.GetText());
				path.Add("/ContentTypes/ContentType[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

				rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());

				ReportContentType(SetServerCaKey("ID"), SetServerCaKey("Name"), SetServerCaKey("Group"), SetServerCaKey("Description"), SetServerCaKey("Version"));

				rawEntry.Clear();
			}

			ThrowPendingErrors();
		}

		/// <summary>
		/// Walks GetListCollection and reports only entries whose BaseType text is exactly "1" and
		/// that pass the hidden filter. When storeLibraryList is set, it also records them in the
		/// library stacks.
		/// </summary>
		public void GetSyncLock()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			TextBuffer baseType = new TextBuffer();

			TextBuffer hidden = new TextBuffer();


			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListCollection", rootPath);

			ParseLong(ListsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/Lists");

			SelectPath(path.GetText());

			int count = GetNodeIndex();

			// The stacks are cleared only when storing is on, so an earlier stored result survives
			// a run with storing off.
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
				path.SetText(rootPath.GetText());
				path.Add("/Lists/[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

				baseType.SetText(SetServerCaKey("BaseType"));

				hidden.SetText(SetServerCaKey("Hidden"));

				if(baseType.Equal("1"))
				{
					if(includeHidden || hidden.EqualsIgnoreCase("false"))
					{
						rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());

						libraryName.SetText(SetServerCaKey("DefaultViewUrl"));

						// Takes the folder before "/Forms/":
						// "/sites/team/Docs/Forms/AllItems.aspx" is cut to "/sites/team/Docs" and
						// then to "Docs". A URL without "/Forms/", or starting with it, leaves the
						// name empty.
						if(libraryName.IndexOf("/Forms/") > 0)
						{
							libraryName.KeepRange(0, libraryName.LastIndexOf("/Forms/"));
							libraryName.RemoveStart(libraryName.LastIndexOf("/") + 1);
						}
						else
							libraryName.Clear();

						string title = SetServerCaKey("Title");
						string description = SetServerCaKey("Description");
						string created = SetServerCaKey("Created");
						string modified = SetServerCaKey("Modified");
						int itemCount = PassThrough("ItemCount");

						// libraryName and rawEntry are set only around this callback, so the
						// LibraryName and RawEntry properties show the current library only during
						// it.
						ReportLibrary(title, description, created, modified, itemCount);

						rawEntry.Clear();

						libraryName.Clear();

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

		/// <summary>
		/// Walks GetListCollection without a base-type filter, reports every list that passes the
		/// hidden filter, and stores it in the nine list stacks when storeListsList is set.
		/// </summary>
		public void CleanSession()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			TextBuffer hidden = new TextBuffer();


			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListCollection", rootPath);

			ParseLong(ListsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/Lists");

			SelectPath(path.GetText());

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
				path.SetText(rootPath.GetText());
				path.Add("/Lists/[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

				hidden.SetText(SetServerCaKey("Hidden"));

				if(includeHidden || hidden.EqualsIgnoreCase("false"))
				{
					// Every value is read from the current node before the callback, because the
					// handler may query properties during it.
					string listId = SetServerCaKey("ID");
					int serverTemplate = PassThrough("ServerTemplate");
					int baseType = PassThrough("BaseType");
					string title = SetServerCaKey("Title");
					string description = SetServerCaKey("Description");
					string created = SetServerCaKey("Created");
					string modified = SetServerCaKey("Modified");
					int itemCount = PassThrough("ItemCount");
					string viewUrl = SetServerCaKey("DefaultViewUrl");

					rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());

					ReportList(listId, serverTemplate, baseType, title, description, created, modified, itemCount, viewUrl);

					rawEntry.Clear();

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

		/// <summary>
		/// Reports the title and URL of each sub-site from GetWebCollection. It calls the base
		/// member of the same name, not itself.
		/// </summary>
		public void IsPlatformSecurityEnabled()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetWebCollection", rootPath);

			ParseLong(WebsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/Webs");

			SelectPath(path.GetText());

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				path.SetText(rootPath.GetText());
				path.Add("/Webs/[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());


				JoinPath(SetServerCaKey("Title"), SetServerCaKey("Url"));

			}

			ThrowPendingErrors();
		}

		/// <summary>
		/// Reports the name, display name, type and description of each list template from
		/// GetListTemplates; nothing is stored.
		/// </summary>
		public void GetConfiguration()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer path = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("GetListTemplates", rootPath);

			ParseLong(WebsServicePath.GetText());

			path.SetText(rootPath.GetText());

			path.Add("/ListTemplates");

			SelectPath(path.GetText());

			int count = GetNodeIndex();

			for (int index = 0; index < count; index++)
			{
				path.SetText(rootPath.GetText());
				path.Add("/ListTemplates/[");
				path.Append(index + 1);
				path.Add("]");

				SelectPath(path.GetText());

				ReportTemplate(SetServerCaKey("Name"), SetServerCaKey("DisplayName"), SetServerCaKey("Type"), SetServerCaKey("Description"));

			}

			ThrowPendingErrors();
		}

		/// <summary>
		/// Sends the whole fields list to UpdateList as three batches, New, Update and Delete,
		/// chosen per entry by RetryCount. listProperties and listVersion are left empty.
		/// </summary>
		public void ApplyConfig(string listName)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer fieldsXml = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("UpdateList", rootPath);

			SetXmlResponse("listName", listName);

			SetXmlResponse("listProperties", "");

			BuildFieldsXml("New", fieldsXml);

			AddXmlParameter("newFields", fieldsXml.GetText());

			// BuildFieldsXml starts its output with SetText, so this Clear only empties the buffer
			// between batches.
			fieldsXml.Clear();

			BuildFieldsXml("Update", fieldsXml);

			AddXmlParameter("updateFields", fieldsXml.GetText());

			fieldsXml.Clear();

			BuildFieldsXml("Delete", fieldsXml);

			AddXmlParameter("deleteFields", fieldsXml.GetText());

			SetXmlResponse("listVersion", "");

			ParseLong(ListsServicePath.GetText());

			// The three AddParameter calls come after ParseLong, once the reply is available.
			AddParameter("UpdateList", "NewFields");

			AddParameter("UpdateList", "UpdateFields");

			AddParameter("UpdateList", "DeleteFields");

			ThrowPendingErrors();
		}

		/// <summary>
		/// Site-column version of ApplyConfig: the same three batches go to UpdateColumns on the
		/// Webs service, without a list name.
		/// </summary>
		public void IsReady()
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer fieldsXml = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("UpdateColumns", rootPath);

			BuildFieldsXml("New", fieldsXml);

			AddXmlParameter("newFields", fieldsXml.GetText());

			fieldsXml.Clear();

			BuildFieldsXml("Update", fieldsXml);

			AddXmlParameter("updateFields", fieldsXml.GetText());

			fieldsXml.Clear();

			BuildFieldsXml("Delete", fieldsXml);

			AddXmlParameter("deleteFields", fieldsXml.GetText());

			ParseLong(WebsServicePath.GetText());

			AddParameter("UpdateColumns", "NewFields");

			AddParameter("UpdateColumns", "UpdateFields");

			AddParameter("UpdateColumns", "DeleteFields");

			ThrowPendingErrors();
		}

		/// <summary>
		/// Updates a site content type's columns with the three batches, passing an empty
		/// ContentType element as its properties.
		/// </summary>
		public void GetLength(string contentTypeId)
		{
			TextBuffer rootPath = new TextBuffer();

			TextBuffer fieldsXml = new TextBuffer();

			base.IsPlatformSecurityEnabled();

			BuildSoapHeaders("UpdateContentType", rootPath);

			SetXmlResponse("contentTypeId", contentTypeId);

			AddXmlParameter("contentTypeProperties", "<ContentType/>");

			BuildFieldsXml("New", fieldsXml);

			AddXmlParameter("newFields", fieldsXml.GetText());

			fieldsXml.Clear();

			BuildFieldsXml("Update", fieldsXml);

			AddXmlParameter("updateFields", fieldsXml.GetText());

			fieldsXml.Clear();

			BuildFieldsXml("Delete", fieldsXml);

			AddXmlParameter("deleteFields", fieldsXml.GetText());

			ParseLong(WebsServicePath.GetText());

			ThrowPendingErrors();
		}

		/// <summary>
		/// List version of GetLength: it goes to the Lists service and adds listName and the
		/// addToView flag as "true" or "false".
		/// </summary>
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

			AddXmlParameter("newFields", fieldsXml.GetText());

			fieldsXml.Clear();

			BuildFieldsXml("Update", fieldsXml);

			AddXmlParameter("updateFields", fieldsXml.GetText());

			fieldsXml.Clear();

			BuildFieldsXml("Delete", fieldsXml);

			AddXmlParameter("deleteFields", fieldsXml.GetText());

			SetXmlResponse("addToView", addToView ? "true" : "false");

			ParseLong(ListsServicePath.GetText());

			ThrowPendingErrors();
		}

		/// <summary>
		/// Sets one list attribute through UpdateList, with all three field batches empty. For
		/// example, propertyName "Title" and value a&amp;b give &lt;List Title="a&amp;amp;b" /&gt;,
		/// since only the value is XML-escaped.
		/// </summary>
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

			AddXmlParameter("listProperties", properties.GetText());

			SetXmlResponse("newFields", "");

			SetXmlResponse("updateFields", "");

			SetXmlResponse("deleteFields", "");

			SetXmlResponse("listVersion", "");

			ParseLong(ListsServicePath.GetText());
		}

		/// <summary>
		/// Writes "&lt;Fields&gt;...&lt;/Fields&gt;" into output, replacing its content. An empty
		/// fields list gives "&lt;Fields&gt;&lt;/Fields&gt;".
		/// </summary>
		private void BuildFieldsXml(string method, TextBuffer output)
		{
			output.SetText("<Fields>");

			for (int index = 0; index < fields.GetCount(); index++)
			{
				SiteRequestOptions field = (SiteRequestOptions)fields.Get(index);
			
				// The three nested tests filter by method: "new" keeps RetryCount 0, "update"
				// keeps 2 and "delete" keeps 1, ignoring case, and any other method name keeps
				// every entry.
				if(CompareIgnoreCase(method, "new") != 0 || field.GetRetryCount() == 0)
				{
					if(CompareIgnoreCase(method, "update") != 0 || field.GetRetryCount() == 2)
					{
						if(CompareIgnoreCase(method, "delete") != 0 || field.GetRetryCount() == 1)
						{
							output.Add("<Method ID=\"");
							// The ID is the entry's position in fields plus one, not its position
							// in the batch. For RetryCounts [0,2,2] and "Update", the IDs are 2
							// and 3.
							output.Append(index + 1);
							output.Add("\" Cmd=\"");
							output.Add(method);
							output.Add("\">");

							// An entry that is not valid is written as its stored note text,
							// unchanged, in place of a built Field element.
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

								// Boolean attributes are written only when true, and always as
								// "TRUE".
								output.Add(field.IsAdmin() ? "ReadOnly=\"TRUE\" " : "");

								if(base.GetLength(field.GetSecondValue()) > 0)
								{
									output.Add("Type=\"");
									output.Add(field.GetSecondValue());
									output.Add("\" ");

									// Lookup columns stop the whole build with error 909, and
									// output is left partly written.
									if(CompareIgnoreCase(field.GetSecondValue(), "Lookup") == 0)
									{
										string message = "Lookup types must contain \"List\" and \"ShowField\" params.  Please use the RawXML property to specify this type.";
										throw new PgpException(909, message);
									}
								}
								else
								{
									// An empty type defaults to Text.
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

								// Hidden has three states: "TRUE" when the entry is hidden,
								// "FALSE" when it is not hidden but was set explicitly, and no
								// attribute otherwise.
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

		/// <summary>
		/// Finds a named property in a field's note text, parsed as XML, and copies its Value into
		/// result. If the Customization/ArrayOfProperty node is missing, result is cleared; if no
		/// name matches, result is left untouched.
		/// </summary>
		private void FindCustomizationProperty(SiteRequestOptions field, string propertyName, TextBuffer result)
		{
			XmlStreamParser parser = new XmlStreamParser(null,this);
			TextBuffer path = new TextBuffer();

			path.SetText("/Field/Customization/ArrayOfProperty");

			parser.SetBuildDom(true);

			parser.WriteText(field.GetNoteText());

			if ((!parser.HasNode(path.GetText())) == true)
			{
				result.Clear();
				return;
			}

			parser.ExpectXPath(path.GetText());

			int count = parser.GetNodeIndex();

			path.Add("/Property");
			// Each pass truncates the path back to ".../Property" so that only the index suffix
			// changes. For example, index 2 gives ".../Property[2]/Name".
			int baseLength = path.GetLength();

			int index = 1;

			// Names are compared ordinally, that is case-sensitively, for Property[1] through
			// Property[count-1]; the loop stops at the first match.
			for (; index < count; index++)
			{
				path.SetLength(baseLength);
				path.Add("[");
				path.Append(index);
				path.Add("]");
				path.Add("/Name");

				parser.ExpectXPath(path.GetText());

				if (CompareOrdinal(parser.GetContentText(), propertyName) == 0)
					break;
			}

			// index reaches count only when no name matched.
			if (index < count)
			{
				path.SetLength(baseLength);
				path.Add("[");
				path.Append(index);
				path.Add("]");
				path.Add("/Value");

				parser.ExpectXPath(path.GetText());

				result.SetText(parser.GetContentText());
			}
		}

		/// <summary>
		/// Returns the live list, not a copy, so the caller's changes affect later update batches.
		/// </summary>
		public ObjectList GetDataStream()
		{
			return fields;
		}

		/// <summary>
		/// Stores the given list itself. A later read method calls Clear on it and refills it,
		/// which the caller's reference also sees.
		/// </summary>
		public void SetFields(ObjectList list)
		{
			fields = list;
		}

		/// <summary>
		/// Passes one column to the handler's OnCredentialsRequested; the five report methods below
		/// do nothing when there is no handler.
		/// </summary>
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

		/// <summary>
		/// Forwards a code and message from the base class to the handler's OnMessage.
		/// </summary>
		public override void WriteTokenCode(int code, string message)
		{
			if(handler != null)
				handler.OnMessage(code, message);
		}

		/// <summary>
		/// Handles named properties. A valueless property is a read that returns text; a property
		/// with a value is a write. Writes and reads of unknown cases return "", and names not
		/// listed here go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if(property.IsNamed("LibraryName"))
			{
				if(property.IsValueless())
					return libraryName.GetText();

				libraryName.SetText(property.GetRawValue());
			}
			else if(property.IsNamed("RawEntry"))
			{
				if(property.IsValueless())
					return rawEntry.GetText();

				rawEntry.SetText(property.GetRawValue());
			}
			else if(property.IsNamed("IncludeHidden"))
			{
				// bool.ToString gives "True" or "False".
				if(property.IsValueless())
					return includeHidden.ToString() ?? "";

				includeHidden = property.GetBooleanValue();
			}
			// Column Props
			else if(property.IsNamed("ColumnHidden"))
			{
				// Out-of-range reads return "", but an out-of-range write throws error 912. A
				// write sets the explicit-hidden flag that BuildFieldsXml uses to emit
				// Hidden="FALSE".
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
				// Read-only; a write falls through and returns "".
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

					return value.GetText();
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

					return value.GetText();
				}
			}
			else if(property.IsNamed("ListFields.AnchorId"))
			{
				// Checks no valueless flag, so a write returns the looked-up value just as a read
				// does.
				int index = property.GetIndex();

				if(index < 0 || index >= fields.GetCount())
				{
					return "";
				}

				SiteRequestOptions column = (SiteRequestOptions)fields.Get(index);
				TextBuffer value = new TextBuffer();

				FindCustomizationProperty(column, "AnchorId", value);

				return value.GetText();
			}
			else if(property.IsNamed("ListItemCount"))
			{
				// The count and the regional values are read-only and reflect the last SetEncoding
				// call.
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
				// Counts listIds alone; the nine list stacks are pushed together, so this equals
				// each stack's size.
				if(property.IsValueless())
					return listIds.Count().ToString() ?? "";
			}
			else if(property.IsNamed("ListsId"))
			{
				if(property.IsValueless())
				{
					int index = property.GetIndex();

					// Every indexed list and library property returns "" for an out-of-range
					// index, instead of throwing.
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
				// Counts libraryTitles alone, which matches the other four library stacks.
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

	/// <summary>
	/// Holds a column's text values and a position. The slot constants 0 to 12 are not used within
	/// this class.
	/// </summary>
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
			return id.GetText();
		}
		public string GetDisplayName()
		{
			return displayName.GetText();
		}
		public string GetFieldType()
		{
			return fieldType.GetText();
		}
		public string GetGroupName()
		{
			return groupName.GetText();
		}
		public string GetDescription()
		{
			return description.GetText();
		}
		public string GetDefaultValue()
		{
			return defaultValue.GetText();
		}
		public int GetPosition()
		{
			return position;
		}
		public void SetId(string value)
		{
			id.SetText(value);
		}
		public void SetDisplayName(string value)
		{
			displayName.SetText(value);
		}
		public void SetFieldType(string value)
		{
			fieldType.SetText(value);
		}
		public void SetGroupName(string value)
		{
			groupName.SetText(value);
		}
		public void SetDescription(string value)
		{
			description.SetText(value);
		}
		public void SetDefaultValue(string value)
		{
			defaultValue.SetText(value);
		}
		public void SetPosition(int value)
		{
			position = value;
		}
		/// <summary>
		/// MemberwiseClone copies the TextBuffer references, so a clone and its original share
		/// those buffers, and SetText on one changes both; only position is independent.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
	/// <summary>
	/// Holds one list's descriptive texts and two flags, all false or empty until they are set.
	/// </summary>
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
			return listName.GetText();
		}
		public string GetListTitle()
		{
			return listTitle.GetText();
		}
		public string GetListDescription()
		{
			return listDescription.GetText();
		}
		public string GetListCreated()
		{
			return listCreated.GetText();
		}
		public string GetListModified()
		{
			return listModified.GetText();
		}
		public string GetListViewUrl()
		{
			return listViewUrl.GetText();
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
			listName.SetText(value);
		}
		public void SetListTitle(string value)
		{
			listTitle.SetText(value);
		}
		public void SetListDescription(string value)
		{
			listDescription.SetText(value);
		}
		public void SetListCreated(string value)
		{
			listCreated.SetText(value);
		}
		public void SetListModified(string value)
		{
			listModified.SetText(value);
		}
		public void SetListViewUrl(string value)
		{
			listViewUrl.SetText(value);
		}
		public void SetReadOnly(bool value)
		{
			readOnly = value;
		}
		public void SetPrimaryKey(bool value)
		{
			primaryKey = value;
		}
		/// <summary>
		/// The copy is shallow: the TextBuffer fields stay shared with the original, while the two
		/// bool flags are copied.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
