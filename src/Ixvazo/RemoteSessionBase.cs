using System;
namespace Ixvazo
{
/// <summary>
/// Dropbox API v2 client. RPC calls post a JSON body to api.dropboxapi.com; uploads and downloads
/// go to content.dropboxapi.com and carry their arguments in the Dropbox-API-Arg header. The
/// bearer token is given through SetAuthorizationHeader.
/// </summary>
internal class RemoteSessionBase : RemoteFolderNode
{
	private const string ApiUrl = "https://api.dropboxapi.com/2/";
	private const string ContentUrl = "https://content.dropboxapi.com/2/";
	private const string NotifyUrl = "https://notify.dropboxapi.com/2/";
	public const int ContentFile = 0;
	public const int ContentThumbnail = 1;
	public const int ContentPreview = 2;
	public const int TypeFile = 0;
	public const int TypeFolder = 1;
	public const int TypeDeleted = 2;
	private const int MethodPost = 2;
	private static readonly string[] Editions = { "basic", "pro", "business" };
	private static readonly string[] Visibilities = { "public", "team_only", "password", "team_and_password", "shared_folder_only", "no_one", "only_you" };

	private IBlockWriterExt eventSink;
	private RemoteAccount account = new RemoteAccount();
	private ObjectList queryParams = new ObjectList();
	private ObjectList resources = new ObjectList();
	private ObjectList sharedLinks = new ObjectList();
	private ByteBuffer3 resourceData = new ByteBuffer3();
	private TextBuffer resourceMarker = new TextBuffer();
	private TextBuffer sessionRoot = new TextBuffer();
	private TextBuffer teamMemberId = new TextBuffer();
	private TextBuffer searchCategories = new TextBuffer();
	private TextBuffer searchExtensions = new TextBuffer();
	private TextBuffer searchMarker = new TextBuffer();
	private TextBuffer searchPath = new TextBuffer();
	private TextBuffer uploadSessionId = new TextBuffer();
	private string apiArg = "";
	private int contentKind;
	private int searchStatus;
	private bool searchNameOnly;

	public RemoteSessionBase(object owner, object context) : base(owner, context)
	{
		eventSink = owner as IBlockWriterExt;
		ResetSessionState();
	}

	private void ResetSessionState()
	{
		account = new RemoteAccount();
		queryParams.Clear();
		resources.Clear();
		sharedLinks.Clear();
		resourceData.Clear();
		resourceMarker.Clear();
		sessionRoot.Clear();
		teamMemberId.Clear();
		searchCategories.Clear();
		searchExtensions.Clear();
		searchMarker.Clear();
		searchPath.Clear();
		uploadSessionId.Clear();
		apiArg = "";
		contentKind = ContentFile;
		searchStatus = 0;
		searchNameOnly = false;
		SetContentType("application/json");
	}

	public override void Reset()
	{
		base.Reset();
		ResetSessionState();
	}

	public RemoteAccount GetAccountInfo() { return account; }

	/// <summary>Namespace id sent as Dropbox-API-Path-Root; empty uses the user's home namespace.</summary>
	public string GetSessionRoot() { return sessionRoot.GetText(); }
	public void SetSessionRoot(string value) { sessionRoot.SetText(value); }

	/// <summary>What DownloadFile fetches: 0 the file content, 1 a thumbnail, 2 a preview.</summary>
	public int GetContentKind() { return contentKind; }
	public void SetContentKind(int value)
	{
		if (value < ContentFile || value > ContentPreview) {
			throw new PgpException(202, "DownloadType must be set to 0, 1, or 2.");
		}
		contentKind = value;
	}

	/// <summary>Team member id sent as Dropbox-API-Select-User, for team tokens.</summary>
	public string GetTeamMemberId() { return teamMemberId.GetText(); }
	public void SetTeamMemberId(string value) { teamMemberId.SetText(value); }

	public ObjectList GetQueryParams() { return queryParams; }
	public void AddQueryParam(string name, string value) { AddHeader(queryParams, name, value, false); }

	/// <summary>Data uploaded when no local file or stream is set, and downloaded data when neither is set.</summary>
	public byte[] GetResourceData() { return resourceData.GetBytes(); }
	public void SetResourceData(byte[] value) { resourceData.SetData(value); }

	/// <summary>Listing cursor; empty once the last page of ListResources has been read.</summary>
	public string GetResourceMarker() { return resourceMarker.GetText(); }
	public void SetResourceMarker(string value) { resourceMarker.SetText(value); }

	public ObjectList GetResources() { return resources; }

	/// <summary>Comma-separated search file categories (image, document, pdf, ...).</summary>
	public string GetSearchCategories() { return searchCategories.GetText(); }
	public void SetSearchCategories(string value) { searchCategories.SetText(value); }
	/// <summary>Comma-separated file extensions the search is limited to.</summary>
	public string GetSearchExtensions() { return searchExtensions.GetText(); }
	public void SetSearchExtensions(string value) { searchExtensions.SetText(value); }
	/// <summary>0 searches active files, 1 deleted ones.</summary>
	public int GetSearchStatus() { return searchStatus; }
	public void SetSearchStatus(int value)
	{
		if (value < 0 || value > 1) {
			throw new PgpException(202, "SearchFileStatus must be set to 0 or 1.");
		}
		searchStatus = value;
	}
	/// <summary>Search cursor; empty once the last page of results has been read.</summary>
	public string GetSearchMarker() { return searchMarker.GetText(); }
	public void SetSearchMarker(string value) { searchMarker.SetText(value); }
	public bool IsSearchNameOnly() { return searchNameOnly; }
	public void SetSearchNameOnly(bool value) { searchNameOnly = value; }
	/// <summary>Folder the search is limited to; empty searches everywhere.</summary>
	public string GetSearchPath() { return searchPath.GetText(); }
	public void SetSearchPath(string value) { searchPath.SetText(value); }

	public ObjectList GetSharedLinks() { return sharedLinks; }

	/// <summary>Upload session of the last UploadFile that did not finish; with StartByte it resumes that upload.</summary>
	public string GetUploadSessionId() { return uploadSessionId.GetText(); }
	public void SetUploadSessionId(string value) { uploadSessionId.SetText(value); }

	public string CopyResource(string fromPath, string toPath)
	{
		return Relocate("files/copy_v2", fromPath, toPath);
	}

	public void MoveResource(string fromPath, string toPath)
	{
		Relocate("files/move_v2", fromPath, toPath);
	}

	private string Relocate(string endpoint, string fromPath, string toPath)
	{
		CheckNotEmpty(fromPath, "FromPath must be specified when calling this method.");
		CheckNotEmpty(toPath, "ToPath must be specified when calling this method.");
		BeginJson();
		WriteElement("from_path", fromPath);
		WriteElement("to_path", toPath);
		CallJson(endpoint);
		return ReadText("/json/metadata/id");
	}

	public string CreateFolder(string path)
	{
		CheckNotEmpty(path, "Path must be specified when calling this method.");
		BeginJson();
		WriteElement("path", path);
		CallJson("files/create_folder_v2");
		return ReadText("/json/metadata/id");
	}

	/// <summary>Creates a shared link for the item and returns its URL.</summary>
	public string CreateLink(string path)
	{
		CheckNotEmpty(path, "Path must be specified when calling this method.");
		BeginJson();
		WriteElement("path", path);
		CallJson("sharing/create_shared_link_with_settings");
		sharedLinks.Clear();
		return AddSharedLink("/json").GetPattern();
	}

	public void DeleteResource(string path)
	{
		CheckNotEmpty(path, "Path must be specified when calling this method.");
		BeginJson();
		WriteElement("path", path);
		CallJson("files/delete_v2");
	}

	/// <summary>
	/// Downloads the content, a JPEG thumbnail or a preview of a file, as chosen by SetContentKind,
	/// to the local file, the download stream, or else the resource data.
	/// </summary>
	public void DownloadFile(string path)
	{
		CheckNotEmptyOrThrow(path, "Path must be specified when calling this method.", true);
		bool isContent = contentKind == ContentFile;
		long size = -1L;
		string endpoint;
		BeginJson();
		if (contentKind == ContentThumbnail) {
			SetupSession.WritePropertyName("resource");
			SetupSession.WriteStartObject();
			WriteElement(".tag", "path");
			WriteElement("path", path);
			SetupSession.WriteEndObject();
			endpoint = "files/get_thumbnail_v2";
		}
		else {
			WriteElement("path", path);
			endpoint = isContent ? "files/download" : "files/get_preview";
		}
		SetupSession.WriteEndObject();
		// The size of an entry already listed for this path drives the progress events.
		for (int i = 0; isContent && i < resources.Count; i++) {
			RemoteEntry entry = (RemoteEntry)resources[i];
			if (CompareIgnoreCase(entry.pathDisplay, path) == 0 || CompareOrdinal(entry.id, path) == 0) {
				size = entry.size;
			}
		}
		TextBuffer savedHeaders = new TextBuffer();
		savedHeaders.SetText(GetOtherHeaders());
		try {
			ResumeIfNeeded(isContent);
			if (StartByte > 0L) {
				TextBuffer headers = new TextBuffer();
				headers.SetText(savedHeaders.GetText());
				if (headers.GetLength() > 0 && !headers.EndsWith("\r\n")) {
					headers.Add("\r\n");
				}
				headers.Add("Range: bytes=" + StartByte + "-\r\n");
				SetOtherHeaders(headers.GetText());
			}
			apiArg = SetupSession.GetOutputText();
			// Content endpoints take no request body, so no content type is sent.
			SetContentType("");
			StartDownloadFrom(isContent, size);
			SendRequestInternal(ContentUrl + endpoint, MethodPost, "", false);
		}
		finally {
			SetOtherHeaders(savedHeaders.GetText());
			SetContentType("application/json");
			GetPath();
		}
		FinishTransfer(resourceData, isContent);
	}

	/// <summary>Reads the current account and its space usage into GetAccountInfo().</summary>
	public void RequestAccountInfo()
	{
		RemoteAccount info = new RemoteAccount();
		Call(ApiUrl + "users/get_current_account", "null");
		info.accountId = ReadText("/json/account_id");
		info.country = ReadText("/json/country");
		info.displayName = ReadText("/json/name/display_name");
		info.email = ReadText("/json/email");
		info.familiarName = ReadText("/json/name/familiar_name");
		info.givenName = ReadText("/json/name/given_name");
		info.homeNamespaceId = ReadText("/json/root_info/home_namespace_id");
		info.rootNamespaceId = ReadText("/json/root_info/root_namespace_id");
		info.surname = ReadText("/json/name/surname");
		info.edition = Math.Max(0, Array.IndexOf(Editions, ReadText("/json/account_type/.tag")));
		Call(ApiUrl + "users/get_space_usage", "null");
		info.used = ReadLong("/json/used");
		info.allocated = ReadLong("/json/allocation/allocated");
		info.teamUsed = ReadLong("/json/allocation/used");
		info.memberAllocated = ReadLong("/json/allocation/user_within_team_space_allocated");
		account = info;
	}

	public void GetResourceInfo(string path)
	{
		RemoteEntry entry = new RemoteEntry();
		FetchResource(path, entry);
		resources.Clear();
		resources.Add(entry);
		ReportResource(entry);
	}

	/// <summary>Reads the metadata of one item into entry; a missing item raises the server's not_found error.</summary>
	public void FetchResource(string path, RemoteEntry entry)
	{
		CheckNotEmpty(path, "Path must be specified when calling this method.");
		BeginJson();
		WriteElement("path", path);
		CallJson("files/get_metadata");
		ParseEntry("/json", entry);
	}

	/// <summary>Reads the metadata of a shared link into GetSharedLinks().</summary>
	public void GetSharedLinkInfo(string url)
	{
		CheckNotEmpty(url, "Url must be specified when calling this method.");
		BeginJson();
		WriteElement("url", url);
		CallJson("sharing/get_shared_link_metadata");
		sharedLinks.Clear();
		AddSharedLink("/json");
	}

	/// <summary>
	/// Reads one page of changes below path. With no ResourceMarker it only takes the current cursor,
	/// so the next call returns what changed since; the cursor is kept for WaitForChanges.
	/// </summary>
	public void ListChanges(string path)
	{
		BeginJson();
		if (resourceMarker.GetLength() == 0) {
			WriteElement("path", RootPath(path));
			WriteBoolean("recursive", true);
			WriteBoolean("include_deleted", true);
			CallJson("files/list_folder/get_latest_cursor");
			resources.Clear();
		}
		else {
			WriteElement("cursor", resourceMarker.GetText());
			CallJson("files/list_folder/continue");
			resources.Clear();
			ParseEntries("/json/entries");
		}
		resourceMarker.SetText(ReadText("/json/cursor"));
	}

	/// <summary>
	/// Reads one page of the folder. Call again while GetResourceMarker() is not empty; pages add
	/// up in GetResources() while AccumulatePages is set.
	/// </summary>
	public void ListResources(string path)
	{
		bool continuing = resourceMarker.GetLength() > 0;
		BeginJson();
		if (continuing) {
			WriteElement("cursor", resourceMarker.GetText());
			CallJson("files/list_folder/continue");
		}
		else {
			WriteElement("path", RootPath(path));
			CallJson("files/list_folder");
		}
		if (!AccumulatePages || !continuing) {
			resources.Clear();
		}
		ParseEntries("/json/entries");
		resourceMarker.SetText(ReadBool("/json/has_more") ? ReadText("/json/cursor") : "");
	}

	public void ListRevisions(string path)
	{
		CheckNotEmpty(path, "Path must be specified when calling this method.");
		BeginJson();
		WriteElement("path", path);
		WriteInt("limit", 100);
		CallJson("files/list_revisions");
		resources.Clear();
		ParseEntries("/json/entries");
	}

	/// <summary>Lists the shared links of path, or all of the user's links when path is empty.</summary>
	public void ListSharedLinks(string path)
	{
		BeginJson();
		WriteElementIfPresent("path", path, 2);
		CallJson("sharing/list_shared_links");
		sharedLinks.Clear();
		ApplyConfig("/json/links");
		for (int count = StartTimeoutClock(), i = 1; i <= count; i++) {
			AddSharedLink("/json/links/[" + i + "]");
		}
	}

	/// <summary>Restores a file to revision rev and returns its id.</summary>
	public string RestoreResource(string path, string rev)
	{
		CheckNotEmpty(path, "Path must be specified when calling this method.");
		CheckNotEmpty(rev, "Revision must be specified when calling this method.");
		BeginJson();
		WriteElement("path", path);
		WriteElement("rev", rev);
		CallJson("files/restore");
		return ReadText("/json/id");
	}

	/// <summary>
	/// Searches file names and contents, filtered by the Search* settings. While GetSearchMarker()
	/// is not empty the next call reads the following page of the same search.
	/// </summary>
	public void Search(string query)
	{
		bool continuing = searchMarker.GetLength() > 0;
		BeginJson();
		if (continuing) {
			WriteElement("cursor", searchMarker.GetText());
			CallJson("files/search/continue_v2");
		}
		else {
			CheckNotEmpty(query, "Query must be specified when calling this method.");
			ValueStack values = new ValueStack();
			WriteElement("query", query);
			SetupSession.WritePropertyName("options");
			SetupSession.WriteStartObject();
			WriteElementIfPresent("path", searchPath.GetText(), 2);
			WriteElement("file_status", searchStatus == 0 ? "active" : "deleted");
			WriteBoolean("filename_only", searchNameOnly);
			ParseValues(searchExtensions.GetText(), ",", values);
			WriteOptionalChildList("file_extensions", values, 2);
			values.Clear();
			ParseValues(searchCategories.GetText(), ",", values);
			WriteOptionalChildList("file_categories", values, 2);
			SetupSession.WriteEndObject();
			CallJson("files/search_v2");
		}
		if (!AccumulatePages || !continuing) {
			resources.Clear();
		}
		ApplyConfig("/json/matches");
		for (int count = StartTimeoutClock(), i = 1; i <= count; i++) {
			RemoteEntry entry = new RemoteEntry();
			ParseEntry("/json/matches/[" + i + "]/metadata/metadata", entry);
			resources.Add(entry);
			ReportResource(entry);
		}
		searchMarker.SetText(ReadBool("/json/has_more") ? ReadText("/json/cursor") : "");
	}

	/// <summary>
	/// Sends any API call. A relative requestPath is taken below https://api.dropboxapi.com/2/; a
	/// JSON answer is parsed, any other answer goes to the local file, the stream or the resource data.
	/// </summary>
	public void SendCustomRequest(string httpMethod, string requestPath, string body)
	{
		CheckNotEmpty(requestPath, "RequestPath must not be empty.");
		string url = requestPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? requestPath : ApiUrl + requestPath.TrimStart('/');
		try {
			SetContentType(GetLength(body) > 0 ? "application/json" : "");
			StartTransferInternal(false, -1L, false);
			SendRequestInternal(url, ParseHttpAction(httpMethod, MethodPost), body ?? "", false);
			FinishTransfer(resourceData, false);
		}
		finally {
			SetContentType("application/json");
		}
		if (GetAbsoluteTimeout()) {
			TextBuffer response = new TextBuffer();
			ReadResponseText(response);
			HandleResponseBody(response);
		}
	}

	/// <summary>
	/// Uploads the local file, the upload stream or the resource data to path through an upload
	/// session, one fragment per request, and returns the new file's id. Overwrite replaces an
	/// existing file; a StartByte with the session id of a broken upload resumes it.
	/// </summary>
	public string UploadFile(string path)
	{
		CheckNotEmpty(path, "Path must be specified when calling this method.");
		if (StartByte > 0L && uploadSessionId.GetLength() == 0) {
			throw new PgpException(TransferBase.ResumeError, "UploadSessionId must be set before attempting to resume an upload.");
		}
		if (StartByte == 0L) {
			uploadSessionId.Clear();
		}
		GetRequestUrl();
		TextBuffer tempFile = new TextBuffer();
		bool encrypted = false;
		long length = GetUploadLength(resourceData);
		try {
			if (HasEncryptionInput()) {
				GetTempPathFile(tempFile);
				EncryptOrDecrypt(tempFile.GetText(), true, resourceData, downloadTarget);
				encrypted = true;
				length = GetRemoteFileSize(tempFile.GetText());
			}
			ProcessTransfer(length, resourceData, tempFile.GetText());
			if (uploadSessionId.GetLength() == 0) {
				// An empty upload sends no fragment, so its session is opened here.
				OnChunkTransferred(new ByteBuffer3(), 0L);
			}
			BeginJson();
			WriteCursor(length);
			SetupSession.WritePropertyName("commit");
			SetupSession.WriteStartObject();
			WriteElement("path", path);
			WriteElement("mode", Overwrite ? "overwrite" : "add");
			SetupSession.WriteEndObject();
			SetupSession.WriteEndObject();
			SendContent("files/upload_session/finish", new byte[0], 0, true);
			uploadSessionId.Clear();
			return ReadText("/json/id");
		}
		finally {
			if (encrypted) {
				DeleteLocalFile(tempFile.GetText());
			}
			SetContentType("application/json");
			ResetAfterTransfer();
		}
	}

	/// <summary>
	/// Waits up to timeout seconds (30 to 480) for a change below the folder whose cursor
	/// ListChanges left in ResourceMarker; true when something changed.
	/// </summary>
	public bool WaitForChanges(int timeout)
	{
		CheckNotEmpty(resourceMarker.GetText(), "ResourceMarker must be set by ListChanges before calling this method.");
		string authorization = GetAuthorization();
		BeginJson();
		WriteElement("cursor", resourceMarker.GetText());
		WriteInt("timeout", timeout);
		SetupSession.WriteEndObject();
		try {
			// The notify endpoint is called without the bearer token.
			SetAuthorizationHeader("");
			Call(NotifyUrl + "files/list_folder/longpoll", SetupSession.GetOutputText());
		}
		finally {
			SetAuthorizationHeader(authorization);
		}
		return ReadBool("/json/changes");
	}

	protected internal override void OnChunkTransferred(ByteBuffer3 chunk, long totalLength)
	{
		bool start = uploadSessionId.GetLength() == 0;
		BeginJson();
		if (!start) {
			WriteCursor(StartByte);
		}
		SetupSession.WriteEndObject();
		SendContent(start ? "files/upload_session/start" : "files/upload_session/append_v2", chunk.GetBytes(), chunk.GetLength(), start);
		if (start) {
			uploadSessionId.SetText(ReadText("/json/session_id"));
		}
		// Advanced only after the fragment was accepted, so a failed upload resumes at it.
		StartByte += chunk.GetLength();
	}

	private void WriteCursor(long offset)
	{
		SetupSession.WritePropertyName("cursor");
		SetupSession.WriteStartObject();
		WriteElement("session_id", uploadSessionId.GetText());
		WriteLong("offset", offset);
		SetupSession.WriteEndObject();
	}

	private void SendContent(string endpoint, byte[] data, int length, bool parse)
	{
		apiArg = SetupSession.GetOutputText();
		SetContentType("application/octet-stream");
		SendBytes(ContentUrl + endpoint, MethodPost, data, length, parse);
	}

	/// <summary>Starts a JSON object; non-ASCII text is escaped, as the Dropbox-API-Arg header must be ASCII.</summary>
	private void BeginJson()
	{
		UpdateDelayClock();
		SetupSession.SetEscape8BitAscii(true);
		SetupSession.WriteStartObject();
	}

	private void CallJson(string endpoint)
	{
		SetupSession.WriteEndObject();
		Call(ApiUrl + endpoint, SetupSession.GetOutputText());
	}

	private void Call(string url, string body)
	{
		SetContentType("application/json");
		SendRequest(url, MethodPost, body);
	}

	/// <summary>The API names the root folder "", not "/".</summary>
	private string RootPath(string path)
	{
		return (path == null || path == "/") ? "" : path;
	}

	private string ReadText(string path)
	{
		return (ParseIntLenient(path) && !IsNull()) ? IsLegacyPlatformSecurity() : "";
	}

	private long ReadLong(string path)
	{
		return (ParseIntLenient(path) && !IsNull()) ? GetLongValue() : 0L;
	}

	private bool ReadBool(string path)
	{
		return ParseIntLenient(path) && GetResponseState();
	}

	private void ParseEntries(string path)
	{
		ApplyConfig(path);
		for (int count = StartTimeoutClock(), i = 1; i <= count; i++) {
			RemoteEntry entry = new RemoteEntry();
			ParseEntry(path + "/[" + i + "]", entry);
			resources.Add(entry);
			ReportResource(entry);
		}
	}

	private void ParseEntry(string path, RemoteEntry entry)
	{
		string tag = ReadText(path + "/.tag");
		entry.type = tag == "folder" ? TypeFolder : (tag == "deleted" ? TypeDeleted : TypeFile);
		entry.id = ReadText(path + "/id");
		entry.name = ReadText(path + "/name");
		entry.pathDisplay = ReadText(path + "/path_display");
		entry.pathLower = ReadText(path + "/path_lower");
		entry.rev = ReadText(path + "/rev");
		entry.clientModified = ReadText(path + "/client_modified");
		entry.serverModified = ReadText(path + "/server_modified");
		entry.contentHash = ReadText(path + "/content_hash");
		entry.size = ReadLong(path + "/size");
		// is_downloadable is only sent for files; it is false for cloud documents.
		entry.downloadable = entry.type == TypeFile && (!ParseIntLenient(path + "/is_downloadable") || GetResponseState());
		entry.modifiedBy = ReadText(path + "/sharing_info/modified_by");
		entry.parentSharedFolderId = ReadText(path + "/sharing_info/parent_shared_folder_id");
		entry.sharing = !ParseIntLenient(path + "/sharing_info") ? 0 : (ReadBool(path + "/sharing_info/read_only") ? 2 : 1);
	}

	private FilterEntry AddSharedLink(string path)
	{
		FilterEntry link = new FilterEntry();
		link.canRevoke = ReadBool(path + "/link_permissions/can_revoke");
		link.expires = ReadText(path + "/expires");
		link.id = ReadText(path + "/id");
		link.name = ReadText(path + "/name");
		link.pathLower = ReadText(path + "/path_lower");
		link.type = ReadText(path + "/.tag") == "folder" ? TypeFolder : TypeFile;
		link.url = ReadText(path + "/url");
		link.visibility = Array.IndexOf(Visibilities, ReadText(path + "/link_permissions/resolved_visibility/.tag"));
		sharedLinks.Add(link);
		if (eventSink != null) {
			eventSink.NotifyEntry(link.id, link.name, link.pathLower, link.url, link.type, link.visibility, link.expires);
		}
		return link;
	}

	private void ReportResource(RemoteEntry entry)
	{
		if (eventSink != null) {
			eventSink.NotifyTransfer(entry.id, entry.name, entry.pathDisplay, entry.type, entry.clientModified, entry.size, entry.sharing, entry.serverModified, entry.rev, entry.downloadable);
		}
	}

	/// <summary>
	/// Adds the Dropbox-API-Arg, path root and select-user headers and the query parameters to the
	/// request; the caller's extra headers are restored afterwards.
	/// </summary>
	protected internal override void SendBytes(string url, int method, byte[] data, int length, bool parse)
	{
		if (length < 0) {
			length = data.Length;
		}
		string savedHeaders = GetOtherHeaders();
		TextBuffer headers = new TextBuffer();
		headers.SetText(savedHeaders);
		if (headers.GetLength() > 0 && !headers.EndsWith("\r\n")) {
			headers.Add("\r\n");
		}
		if (apiArg.Length > 0) {
			headers.Add("Dropbox-API-Arg: " + apiArg + "\r\n");
		}
		if (sessionRoot.GetLength() > 0) {
			headers.Add("Dropbox-API-Path-Root: {\".tag\": \"namespace_id\", \"namespace_id\": \"" + sessionRoot.GetText() + "\"}\r\n");
		}
		if (teamMemberId.GetLength() > 0) {
			headers.Add("Dropbox-API-Select-User: " + teamMemberId.GetText() + "\r\n");
		}
		TextBuffer requestUrl = new TextBuffer();
		requestUrl.SetText(url);
		for (int i = 0; i < queryParams.Count; i++) {
			SortKey param = (SortKey)queryParams[i];
			requestUrl.Append(i == 0 ? '?' : '&');
			requestUrl.AppendEncoded(param.GetKeyPart());
			requestUrl.Append('=');
			requestUrl.AppendEncoded(param.GetValuePart());
		}
		try {
			SetOtherHeaders(headers.GetText());
			SetUrl(requestUrl.GetText());
			SetPostDataRange(data, 0, length);
			ExecuteRequest(method, parse);
		}
		finally {
			apiArg = "";
			SetOtherHeaders(savedHeaders);
			if (!verboseLogging) {
				GetEncodeUrl();
			}
			GetAllowCompression();
			ResetAfterTransfer();
		}
	}

	/// <summary>
	/// Dropbox answers errors with {"error_summary": ..., "error": ...}, or in plain text for a bad
	/// request. Token faults raise 603, everything else 601.
	/// </summary>
	protected internal override void HandleErrorBody(TextBuffer response)
	{
		TextBuffer message = new TextBuffer();
		GetPostDataAfterNegotiate();
		try {
			Session.SetInputText(response.GetText());
			Session.ProcessInput();
			message.SetText("Server Error: " + ReadText("/json/error_summary"));
		}
		catch (Exception) {
			message.SetText("Server Error: " + response.GetText());
		}
		if (message.Contains("invalid_access_token") || message.Contains("expired_access_token") || message.Contains("missing_scope")) {
			throw new PgpException(603, message.GetText());
		}
		throw new PgpException(TransferBase.ServerError, message.GetText());
	}
}

/// <summary>The account read by RequestAccountInfo; the getters are named as ClientSettings3 calls them.</summary>
internal class RemoteAccount
{
	internal string accountId = "", country = "", displayName = "", email = "", familiarName = "", givenName = "", homeNamespaceId = "", rootNamespaceId = "", surname = "";
	internal long allocated, teamUsed, memberAllocated, used;
	internal int edition;

	public string GetLabel() { return accountId; }
	public string GetTitle() { return country; }
	public string GetDescription() { return displayName; }
	public string GetAddress() { return email; }
	public string GetUserName() { return familiarName; }
	public string GetPassword() { return givenName; }
	public string GetHomeDirectory() { return homeNamespaceId; }
	public string GetServerRoot() { return rootNamespaceId; }
	public string GetFingerprint() { return surname; }
	/// <summary>Space allocated to the user, or to the whole team.</summary>
	public long GetFileSize() { return allocated; }
	/// <summary>Space used by the whole team; 0 for an individual account.</summary>
	public long GetTimeoutMs() { return teamUsed; }
	/// <summary>The member's share of the team space; 0 when unlimited or not in a team.</summary>
	public long GetMaxLength() { return memberAllocated; }
	/// <summary>0 Basic, 1 Pro, 2 Business.</summary>
	public int GetEditionCode() { return edition; }
	/// <summary>Space used by the user.</summary>
	public long GetRetryCount() { return used; }
}

/// <summary>A file, folder or deleted item; the getters are named as ClientSettings3 calls them.</summary>
internal class RemoteEntry
{
	internal string id = "", name = "", pathDisplay = "", pathLower = "", rev = "", clientModified = "", serverModified = "", contentHash = "", modifiedBy = "", parentSharedFolderId = "";
	internal long size;
	internal int type, sharing;
	internal bool downloadable;

	/// <summary>0 file, 1 folder, 2 deleted.</summary>
	public int GetWeight() { return type; }
	public string GetPattern() { return id; }
	public bool IsEnabled() { return downloadable; }
	public string GetTarget() { return name; }
	public string GetSource() { return pathDisplay; }
	public string GetFilter() { return pathLower; }
	public string GetMode() { return rev; }
	public string GetAction() { return clientModified; }
	public string GetLabel() { return serverModified; }
	public string GetComment() { return contentHash; }
	public string GetOwner() { return modifiedBy; }
	public string GetScope() { return parentSharedFolderId; }
	public long GetLimit() { return size; }
	/// <summary>0 not in a shared folder, 1 shared and writable, 2 shared read-only.</summary>
	public int GetPriority() { return sharing; }
}

/// <summary>A shared link; the getters are named as ClientSettings3 calls them.</summary>
internal class FilterEntry
{
	internal string expires = "", id = "", name = "", pathLower = "", url = "";
	internal int type, visibility;
	internal bool canRevoke;

	public bool IsEnabled() { return canRevoke; }
	public string GetName() { return expires; }
	public string GetValue() { return id; }
	public string GetOperator() { return name; }
	public string GetTarget() { return pathLower; }
	/// <summary>0 file, 1 folder.</summary>
	public int GetLimit() { return type; }
	public string GetPattern() { return url; }
	/// <summary>Index in public, team_only, password, team_and_password, shared_folder_only, no_one, only_you; -1 other.</summary>
	public int GetPriority() { return visibility; }
}
}
