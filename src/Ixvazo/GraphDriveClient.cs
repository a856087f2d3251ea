/*
 * Client for the Microsoft Graph drive API. It lists drives and items, reads item metadata,
 * creates folders and sharing links, copies, moves, deletes, downloads and uploads files, and
 * polls asynchronous copy status. Each public operation builds a relative URL from the selected
 * drive, group, site, user, item id or path, writes a JSON body through SetupSession when needed,
 * and calls SendRequest. BuildRequestUrl and SendBytes then add the endpoint and query parameters
 * and send the request, guided by one-request flags that ResetAfterTransfer clears. Parsed drives
 * and items go into the drives and resources lists and are forwarded to an owner that implements
 * IMetaWriter. Paging links for delta, children, shared and search listings are kept between
 * calls, so the next call continues where the last one stopped.
 */
using System;

namespace Ixvazo {
  /// <summary>
  /// Inherits transfer, JSON session and header handling from RemoteFolderNode; the IMetaWriter
  /// callbacks at the end only forward to metaWriter.
  /// </summary>
  internal class GraphDriveClient : RemoteFolderNode, IMetaWriter, IDataWriter, IBaseWriter2 {
    private const string ConflictFail = "fail";
    private const string ConflictRename = "rename";
    private const string ConflictReplace = "replace";
    private const string DefaultEndpoint = "https://graph.microsoft.com";
    private const string ApiVersion = "/v1.0";
    private const string ListSeparator = ";";
    /// <summary>
    /// List modes passed to ListResources and remembered in lastListMode: 0 reads delta changes, 1
    /// lists children, 2 runs a search, and 3 lists shared items, whose entries are read from
    /// remoteItem.
    /// </summary>
    public const int DeltaListMode = 0;
    public const int ChildrenListMode = 1;
    public const int SearchListMode = 2;
    public const int SharedListMode = 3;
    private const string QuotaNormal = "normal";
    private const string QuotaNearing = "nearing";
    private const string QuotaCritical = "critical";
    private const string QuotaExceeded = "exceeded";
    /// <summary>
    /// Values accepted by SetListDrivesScope; ListDrives uses them to pick the user, group or site
    /// drives URL.
    /// </summary>
    public const int MyDrivesScope = 0;
    public const int GroupDrivesScope = 1;
    public const int SiteDrivesScope = 2;
    private const string DriveTypePersonal = "personal";
    private const string DriveTypeBusiness = "business";
    private const string DriveTypeDocumentLibrary = "documentLibrary";
    private const string LinkScopeAnonymous = "anonymous";
    private const string LinkScopeOrganization = "organization";
    /// <summary>
    /// Codes returned by ParseDriveType for the driveType field; any type that is neither personal
    /// nor business falls to 2.
    /// </summary>
    public const int PersonalDriveTypeCode = 0;
    public const int BusinessDriveTypeCode = 1;
    public const int SiteDriveTypeCode = 2;
    /// <summary>
    /// Codes returned by ParseQuotaState; any state text other than the first three maps to 3.
    /// </summary>
    private const int QuotaStateNormal = 0;
    private const int QuotaStateNearing = 1;
    private const int QuotaStateCritical = 2;
    private const int QuotaStateExceeded = 3;
    private const string GroupTypeName = "#microsoft.graph.group";
    private const string ConflictBehaviorKey = "@microsoft.graph.conflictBehavior";
    private const string SelectParam = "$select";
    private const string TopParam = "$top";
    private const string DeltaLinkPath = "/json/@odata.deltaLink";
    private const string NextLinkPath = "/json/@odata.nextLink";
    private const string ValuePath = "/json/value";
    /// <summary>
    /// Format templates for one 1-based entry of the value array; RemoteItemPath is used only while
    /// lastListMode is the shared mode.
    /// </summary>
    private const string ValueItemPath = "/json/value/[%d]";
    private const string RemoteItemPath = "/json/value/[%d]/remoteItem";
    private int listDrivesScope;
    private bool listSharedResources;
    private int maxResults;
    private bool renameIfExists;
    /// <summary>
    /// Owner cast to IMetaWriter in the constructor, or null; every event forwarder checks it
    /// before calling.
    /// </summary>
    private IMetaWriter metaWriter;
    /// <summary>
    /// One-request flags. decodeQueryValues URL-decodes query pairs already in the URL,
    /// skipAuthorization blanks the Authorization header, absoluteUrl stops the endpoint and
    /// version from being prefixed, and skipQueryParams sends a paging link unchanged.
    /// ResetAfterTransfer clears all four.
    /// </summary>
    private bool decodeQueryValues;
    private bool skipAuthorization;
    private bool absoluteUrl;
    private bool skipQueryParams;
    /// <summary>
    /// Mode of the previous ListResources call, or -1 after a reset. It decides whether accumulated
    /// pages may be kept and which JSON path ReadResources reads.
    /// </summary>
    private int lastListMode;
    private ObjectList drives = new ObjectList();
    /// <summary>
    /// Extra query parameters added through AddCookie. They are copied into each request's query
    /// string unless skipQueryParams is set.
    /// </summary>
    private ObjectList parameters = new ObjectList();
    private ObjectList resources = new ObjectList();
    /// <summary>
    /// Next-page link of a delta listing, or the marker latest set by ResetDeltaToLatest. Its
    /// setter and deltaLink's setter empty each other, so giving one of them text clears the other.
    /// </summary>
    private TextBuffer deltaNextLink = new TextBuffer();
    private TextBuffer copyResourceId = new TextBuffer();
    private TextBuffer copyPercentage = new TextBuffer();
    private TextBuffer copyStatus = new TextBuffer();
    private TextBuffer copyStatusUrl = new TextBuffer();
    private TextBuffer copyToDrive = new TextBuffer();
    private TextBuffer createLinkScope = new TextBuffer();
    private TextBuffer driveId = new TextBuffer();
    private TextBuffer drivesNextLink = new TextBuffer();
    private TextBuffer endpoint = new TextBuffer();
    private TextBuffer groupId = new TextBuffer();
    /// <summary>
    /// Delta link returned on the last page of a delta listing; ListDeltaChanges starts from it
    /// when no next-page link is pending.
    /// </summary>
    private TextBuffer deltaLink = new TextBuffer();
    private TextBuffer relativePath = new TextBuffer();
    private TextBuffer remoteId = new TextBuffer();
    private TextBuffer remotePath = new TextBuffer();
    /// <summary>
    /// Byte buffer for upload data; it is also handed to FinishTransfer after requests and
    /// downloads.
    /// </summary>
    private ByteBuffer3 uploadData = new ByteBuffer3();
    /// <summary>
    /// Next-page link shared by the children and shared listings (modes 1 and 3).
    /// </summary>
    private TextBuffer childrenNextLink = new TextBuffer();
    /// <summary>
    /// Upload session URL stored by CreateUploadSession; chunk, resume and cancel requests are sent
    /// to it.
    /// </summary>
    private TextBuffer resumeUrl = new TextBuffer();
    private TextBuffer searchNextLink = new TextBuffer();
    private TextBuffer siteId = new TextBuffer();
    private TextBuffer clientCreatedTime = new TextBuffer();
    private TextBuffer clientModifiedTime = new TextBuffer();
    private TextBuffer uploadExpDate = new TextBuffer();
    private TextBuffer userId = new TextBuffer();
    private TextBuffer specialFolder = new TextBuffer();
    private TextBuffer conflictBehavior = new TextBuffer();

    /// <summary>
    /// The base receives both arguments. ResetState then sets every field to its default, so a new
    /// object and one after Reset start from the same values.
    /// </summary>
    public GraphDriveClient(object owner, object context) : base(owner, context) {
      if (owner is IMetaWriter) {
        metaWriter = (IMetaWriter)owner;
      }
      ResetState();
    }

    /// <summary>
    /// Restores the defaults used by both the constructor and Reset. Content type becomes JSON,
    /// redirects are followed, list mode becomes -1, and MaxResults becomes -1, meaning no $top.
    /// The link scope is set to anonymous and the endpoint to its default. Links, ids, lists and
    /// buffers are emptied, including the ResponseHeaders list that BuildRequestUrl turns into the
    /// query string.
    /// </summary>
    private void ResetState() {
      decodeQueryValues = false;
      skipAuthorization = false;
      absoluteUrl = false;
      skipQueryParams = false;
      lastListMode = -1;
      listDrivesScope = 0;
      listSharedResources = false;
      maxResults = -1;
      renameIfExists = false;
      SetContentType("application/json");
      SetFollowRedirects(1);
      deltaNextLink.Clear();
      conflictBehavior.Clear();
      copyResourceId.Clear();
      copyPercentage.Clear();
      copyStatus.Clear();
      copyStatusUrl.Clear();
      copyToDrive.Clear();
      createLinkScope.SetText("anonymous");
      driveId.Clear();
      drives.Clear();
      drivesNextLink.Clear();
      endpoint.SetText("https://graph.microsoft.com");
      groupId.Clear();
      ResponseHeaders.Clear();
      deltaLink.Clear();
      relativePath.Clear();
      remoteId.Clear();
      remotePath.Clear();
      resources.Clear();
      uploadData.Clear();
      childrenNextLink.Clear();
      resumeUrl.Clear();
      searchNextLink.Clear();
      siteId.Clear();
      clientCreatedTime.Clear();
      clientModifiedTime.Clear();
      uploadExpDate.Clear();
    }

    public string GetLocalPath() {
      return deltaNextLink.GetText();
    }

    /// <summary>
    /// Stores the delta next-page link. A non-empty value clears any stored delta link through
    /// ParseIntLenient(""). The empty argument keeps that call from calling back here, so there is
    /// no loop.
    /// </summary>
    public void SetAuthorizationString(string value) {
      if (GetLength(value) > 0 && GetLength(GetIntValue()) > 0) {
        ParseIntLenient("");
      }
      deltaNextLink.SetText(value);
    }

    public string StartTimeoutClock() {
      return copyResourceId.GetText();
    }

    public string GetRecordFile() {
      return copyPercentage.GetText();
    }

    public string IsReady() {
      return copyStatus.GetText();
    }

    public string GetCharsetModeValue() {
      return createLinkScope.GetText();
    }

    /// <summary>
    /// Validates the link scope used by CreateSharingLink. The value is lowercased first, so
    /// "Organization" is stored as "organization". Anything other than the two scopes throws 202
    /// and leaves the stored scope unchanged.
    /// </summary>
    public void SetEncryptionIV(string value) {
      TextBuffer scope = new TextBuffer();
      scope.SetText(value);
      scope.ToLower();
      if (!scope.EqualsIgnoreCase("anonymous") && !scope.EqualsIgnoreCase("organization")) {
        throw new PgpException(202, "CreateLinkScope must be set to \"anonymous\" or \"organization\".");
      }
      createLinkScope.SetText(scope.GetText());
    }

    public string AttachCurrentThread() {
      return driveId.GetText();
    }

    public void SetEncryptionKey(string value) {
      driveId.SetText(value);
    }

    public ObjectList IsLegacyPlatformSecurity() {
      return drives;
    }

    public string GetAbsoluteTimeout() {
      return drivesNextLink.GetText();
    }

    public void SetEncoding(string value) {
      drivesNextLink.SetText(value);
    }

    public string UpdateDelayClock() {
      return endpoint.GetText();
    }

    /// <summary>
    /// Trims the value and restores the default endpoint when nothing is left. Otherwise one
    /// trailing slash is dropped, because BuildRequestUrl appends the version path starting with a
    /// slash; " host/ " is stored as "host".
    /// </summary>
    public void SetEndpoint(string value) {
      endpoint.SetText(value);
      endpoint.Trim();
      if (endpoint.Length() == 0) {
        endpoint.SetText("https://graph.microsoft.com");
        return;
      }
      if (endpoint.EndsWith("/")) {
        endpoint.Keep(0, endpoint.Length() - 1);
      }
    }

    public int GetPostDataAfterNegotiate() {
      return listDrivesScope;
    }

    /// <summary>
    /// Only 0, 1 and 2 are accepted, matching the three cases in ListDrives; any other value throws
    /// 202.
    /// </summary>
    public void SetListDrivesScope(int value) {
      if (value < 0 || value > 2) {
        throw new PgpException(202, "ListDrivesScope must be set to 0, 1, or 2.");
      }
      listDrivesScope = value;
    }

    public int GetResponseState() {
      return maxResults;
    }

    /// <summary>
    /// -1 disables the $top parameter; otherwise the value must be 1 to 1000 inclusive. So 0 and
    /// 1001 throw, while 1 and 1000 are stored.
    /// </summary>
    public void SetMaxResults(int value) {
      if ((value != -1 && value < 1) || value > 1000) {
        throw new PgpException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
      }
      maxResults = value;
    }

    public string GetIntValue() {
      return deltaLink.GetText();
    }

    /// <summary>
    /// Stores the delta link; the mirror of SetAuthorizationString, where a non-empty value empties
    /// the pending next-page link.
    /// </summary>
    public void ParseIntLenient(string value) {
      if (GetLength(value) > 0 && GetLength(GetLocalPath()) > 0) {
        SetAuthorizationString("");
      }
      deltaLink.SetText(value);
    }

    public ObjectList GetLongValue() {
      return parameters;
    }

    public string IsNull() {
      return remoteId.GetText();
    }

    public void ParseInt(string value) {
      remoteId.SetText(value);
    }

    public string GetRemotePath() {
      return remotePath.GetText();
    }

    public void ParseLong(string value) {
      remotePath.SetText(value);
    }

    public bool IsRenameIfExists() {
      return renameIfExists;
    }

    public void BoolToBit(bool value) {
      renameIfExists = value;
    }

    public byte[] GetUploadBytes() {
      return uploadData.GetBytes();
    }

    public void SetUploadBytes(byte[] value) {
      uploadData.SetBytes(value);
    }

    public string GetChildrenUrl() {
      return childrenNextLink.GetText();
    }

    public void PassThrough(string value) {
      childrenNextLink.SetText(value);
    }

    public ObjectList GetResourceItemList() {
      return resources;
    }

    public string GetUploadUrl() {
      return resumeUrl.GetText();
    }

    public void SetUploadUrl(string value) {
      resumeUrl.SetText(value);
    }

    public string GetSearchQuery() {
      return searchNextLink.GetText();
    }

    public void SetSearchQuery(string value) {
      searchNextLink.SetText(value);
    }

    /// <summary>
    /// The base reset runs first, then this class restores its own defaults.
    /// </summary>
    public override void Reset() {
      base.Reset();
      ResetState();
    }

    /// <summary>
    /// Handles named configuration properties. A valueless property returns the current value; a
    /// property with a value sets it and returns empty text. CreateLinkScope, Endpoint,
    /// ListDrivesScope and MaxResults go through their validating setters, so bad values throw.
    /// Unrecognised names fall through to the base.
    /// </summary>
    protected internal override string ApplyConfigProperty(ConfigProperty property) {
      if (property.IsNamed("ClientCreatedTime")) {
        if (property.IsValueless()) {
          return clientCreatedTime.GetText();
        }
        clientCreatedTime.SetText(property.GetRawValue());
      } else if (property.IsNamed("ClientModifiedTime")) {
        if (property.IsValueless()) {
          return clientModifiedTime.GetText();
        }
        clientModifiedTime.SetText(property.GetRawValue());
      } else if (property.IsNamed("CopyStatusUrl")) {
        if (property.IsValueless()) {
          return copyStatusUrl.GetText();
        }
        copyStatusUrl.SetText(property.GetRawValue());
      } else if (property.IsNamed("CopyToDrive")) {
        if (property.IsValueless()) {
          return copyToDrive.GetText();
        }
        copyToDrive.SetText(property.GetRawValue());
      } else if (property.IsNamed("CreateLinkScope")) {
        if (property.IsValueless()) {
          return GetCharsetModeValue();
        }
        SetEncryptionIV(property.GetRawValue());
      } else if (property.IsNamed("Endpoint")) {
        if (property.IsValueless()) {
          return UpdateDelayClock();
        }
        SetEndpoint(property.GetRawValue());
      } else if (property.IsNamed("GroupId")) {
        if (property.IsValueless()) {
          return groupId.GetText();
        }
        groupId.SetText(property.GetRawValue());
      } else if (property.IsNamed("ListDrivesScope")) {
        if (property.IsValueless()) {
          return GetPostDataAfterNegotiate().ToString();
        }
        SetListDrivesScope(property.GetIntValue());
      } else if (property.IsNamed("ListSharedResources")) {
        if (property.IsValueless()) {
          return listSharedResources ? "True" : "False";
        }
        listSharedResources = property.GetBooleanValue();
      } else if (property.IsNamed("MaxResults")) {
        if (property.IsValueless()) {
          return GetResponseState().ToString();
        }
        SetMaxResults(property.GetIntValue());
      } else if (property.IsNamed("RelativePath")) {
        if (property.IsValueless()) {
          return relativePath.GetText();
        }
        relativePath.SetText(property.GetRawValue());
      } else if (property.IsNamed("RenameIfExists")) {
        if (property.IsValueless()) {
          return IsRenameIfExists() ? "True" : "False";
        }
        BoolToBit(property.GetBooleanValue());
      } else if (property.IsNamed("ResourceClientCreatedTime") && property.IsValueless()) {
        int index = property.GetIndex();
        if (index < 0 || index >= resources.Size()) {
          throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
        }
        return ((HashSettings)resources.ItemAt(index)).GetName();
      } else if (property.IsNamed("ResourceClientModifiedTime") && property.IsValueless()) {
        int index = property.GetIndex();
        if (index < 0 || index >= resources.Size()) {
          throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
        }
        return ((HashSettings)resources.ItemAt(index)).GetValue();
      } else if (property.IsNamed("SiteId")) {
        if (property.IsValueless()) {
          return siteId.GetText();
        }
        siteId.SetText(property.GetRawValue());
      } else if (property.IsNamed("SubSites") && property.IsValueless()) {
        TextBuffer subSites = new TextBuffer();
        ListSubSites(subSites);
        return subSites.GetText();
      } else if (property.IsNamed("UploadExpDate")) {
        if (property.IsValueless()) {
          return uploadExpDate.GetText();
        }
        uploadExpDate.SetText(property.GetRawValue());
      } else if (property.IsNamed("UsersGroups") && property.IsValueless()) {
        TextBuffer groups = new TextBuffer();
        ListUserGroups(groups);
        return groups.GetText();
      } else if (property.IsNamed("Range")) {
        if (property.IsValueless()) {
          return RangeHeader.GetText();
        }
        RangeHeader.SetText(property.GetRawValue());
      } else if (property.IsNamed("UserId")) {
        if (property.IsValueless()) {
          return userId.GetText();
        }
        userId.SetText(property.GetRawValue());
      } else if (property.IsNamed("SpecialFolders")) {
        if (property.IsValueless()) {
          return specialFolder.GetText();
        }
        specialFolder.SetText(property.GetRawValue());
      } else {
        return base.ApplyConfigProperty(property);
      }
      return "";
    }

    /// <summary>
    /// Sends action 6, the same code DeleteItem uses, to the stored upload URL. The flags treat the
    /// URL as absolute, drop the Authorization header and decode its query values. The session URL,
    /// expiry and StartByte are then cleared, so a later upload starts from the beginning. Throws
    /// when no upload URL is set.
    /// </summary>
    public void CancelUploadSession() {
      CheckNotEmpty(resumeUrl.GetText(), "ResumeURL must be set before calling this method.");
      skipAuthorization = absoluteUrl = decodeQueryValues = true;
      SendRequestInternal(resumeUrl.GetText(), 6, "", false);
      resumeUrl.Clear();
      uploadExpDate.Clear();
      StartByte = 0L;
    }

    /// <summary>
    /// Adds a name/value pair to parameters, which BuildRequestUrl copies into the query string of
    /// each request that is not a followed link.
    /// </summary>
    public void AddCookie(string name, string value) {
      AddHeader(parameters, name, value, false);
    }

    /// <summary>
    /// Requires a selected item and at least one of newName or parentId, otherwise error 604. It
    /// calls CopyOrMoveItem with the copy flag set to true. The request therefore goes to the copy
    /// action with Prefer: respond-async, and CopyStatusUrl is filled from the Location header.
    /// </summary>
    public void RenameOrMoveItem(string parentId, string newName) {
      CheckResourceSelected();
      if (newName == null || GetLength(newName) == 0) {
        if (parentId == null || GetLength(parentId) == 0) {
          throw new PgpException(604, "At least one of NewName or ParentId must be specified when calling this method.");
        }
      }
      CopyOrMoveItem(parentId, newName, true);
    }

    /// <summary>
    /// Posts (action 2) to the children of the selected location, or of the drive root when nothing
    /// is selected. The body holds the name, a folder facet, optional fileSystemInfo times and a
    /// conflict behavior of rename or fail; Overwrite does not lead to replace here. Returns the
    /// value IdXPath selects from the response.
    /// </summary>
    public string CreateFolder(string folderName) {
      CheckNotEmpty(folderName, "FolderName must be specified when calling this method.");
      TextBuffer url = new TextBuffer();
      BuildItemUrl("children", "", url);
      UpdateConflictBehavior();
      base.UpdateDelayClock();
      SetupSession.WriteStartObject();
      SetupSession.WritePropertyWithValue("@microsoft.graph.conflictBehavior", renameIfExists ? "rename" : "fail", 2);
      SetupSession.WritePropertyWithValue("name", folderName, 2);
      if (clientCreatedTime.Length() > 0 || clientModifiedTime.Length() > 0) {
        SetupSession.WritePropertyName("fileSystemInfo");
        SetupSession.WriteStartObject();
        WriteElementIfPresent("createdDateTime", clientCreatedTime.GetText(), 2);
        WriteElementIfPresent("lastModifiedDateTime", clientModifiedTime.GetText(), 2);
        SetupSession.WriteEndObject();
      }
      SetupSession.WritePropertyWithValue("folder", "{}", 0);
      SetupSession.WriteEndObject();
      SendRequest(url.GetText(), 2, SetupSession.GetOutputText());
      ApplyConfig(IdXPath);
      return base.IsLegacyPlatformSecurity();
    }

    /// <summary>
    /// Posts to createLink with type view or edit and the scope checked by SetEncryptionIV, and
    /// returns the link's webUrl read from the response.
    /// </summary>
    public string CreateSharingLink(bool viewOnly) {
      CheckResourceSelected();
      TextBuffer url = new TextBuffer();
      BuildItemUrl("createLink", "", url);
      base.UpdateDelayClock();
      SetupSession.WriteStartObject();
      SetupSession.WritePropertyWithValue(TypeName, viewOnly ? "view" : "edit", 2);
      SetupSession.WritePropertyWithValue("scope", createLinkScope.GetText(), 2);
      SetupSession.WriteEndObject();
      SendRequest(url.GetText(), 2, SetupSession.GetOutputText());
      ApplyConfig("/json/link/webUrl");
      return base.IsLegacyPlatformSecurity();
    }

    /// <summary>
    /// Sends action 6 to the selected item's own URL, built with no action and no name.
    /// </summary>
    public void DeleteItem() {
      CheckResourceSelected();
      TextBuffer url = new TextBuffer();
      BuildItemUrl("", "", url);
      SendRequest(url.GetText(), 6, "");
    }

    /// <summary>
    /// Fetches the item's metadata first. Priority 0 means ReadResource saw a file facet; any other
    /// value is treated as a folder and rejected with IsFolderError. The size read from the
    /// metadata is passed on to DownloadContent and from there to StartDownloadFrom.
    /// </summary>
    public void DownloadFile() {
      CheckResourceSelected();
      HashSettings resource = new HashSettings();
      LoadResource(IsNull(), GetRemotePath(), relativePath.GetText(), resource);
      if (resource.GetPriority() != 0) {
        throw new PgpException(TransferBase.IsFolderError, "The currently selected resource is a folder and cannot be downloaded.");
      }
      DownloadContent(resource.GetSizeBytes());
    }

    /// <summary>
    /// Setting the delta next-page link to latest also clears any stored delta link. ListResources
    /// then takes its latest branch: it adds token=latest as a query parameter, empties the marker
    /// and builds a fresh delta URL. The new links are stored from the response as usual.
    /// </summary>
    public void ResetDeltaToLatest() {
      SetAuthorizationString("latest");
      ListDeltaChanges();
    }

    /// <summary>
    /// Reads the single drive chosen by BuildDriveUrl, makes it the only entry in drives, and
    /// reports it through OnConnectionInfo.
    /// </summary>
    public void GetDriveRoot() {
      TextBuffer url = new TextBuffer();
      RecordState2 drive = new RecordState2();
      BuildDriveUrl(url);
      SendRequest(url.GetText(), 1, "");
      ReadDrive("/json", drive);
      drives.Clear();
      drives.Add(drive);
      // ReadDrive stores id, name and description in the second, third and first text fields,
      // which is why they are passed here in that order.
      OnConnectionInfo(drive.GetSecondText(), drive.GetThirdText(), drive.GetFirstText(), drive.GetMode(), drive.GetPlainText(), drive.GetFourthText());
    }

    /// <summary>
    /// Loads metadata for the selected item, RelativePath included, and makes it the only entry of
    /// resources, where FetchItemContent can later find it.
    /// </summary>
    public void GetItemResource() {
      CheckResourceSelected();
      HashSettings resource = new HashSettings();
      LoadResource(IsNull(), GetRemotePath(), relativePath.GetText(), resource);
      resources.Clear();
      resources.Add(resource);
      OnAuthenticationEvent(resource.GetPath(), resource.GetPrefix(), resource.GetHash(), resource.GetKey(), resource.GetPriority(), resource.GetLabel(), resource.GetDigest(), resource.GetSizeBytes(), resource.GetNotes(), resource.IsEnabled());
    }

    public void ListDeltaChanges() {
      ListResources(0, "");
    }

    /// <summary>
    /// Either continues from the stored next-page link, which is sent as it stands with no endpoint
    /// prefix or extra query, or builds a drives URL for the current scope. A built URL also gets
    /// $top when MaxResults is positive. Group and site ids are URL-encoded. Without an id, the
    /// group scope falls back to /drives and the site scope to the root site.
    /// </summary>
    public void ListDrives() {
      TextBuffer url = new TextBuffer();
      if (drivesNextLink.Length() > 0) {
        absoluteUrl = skipQueryParams = true;
        url.SetText(drivesNextLink.GetText());
      } else {
        switch (listDrivesScope) {
          case 1:
            if (groupId.Length() > 0) {
              url.SetText("/groups/");
              url.AppendEncoded(groupId.GetText());
              url.Append("/drives");
            } else {
              url.SetText("/drives");
            }
            break;
          case 2:
            if (siteId.Length() > 0) {
              url.SetText("/sites/");
              url.AppendEncoded(siteId.GetText());
              url.Append("/drives");
            } else {
              url.SetText("/sites/root/drives");
            }
            break;
          default:
            if (userId.Length() > 0) {
              url.Format("/users/%s/drives", new object[]{userId.GetText()});
            } else {
              url.SetText("/me/drives");
            }
            break;
        }
        if (maxResults > 0) {
          AddResponseIntHeader("$top", maxResults);
        }
      }
      SendRequest(url.GetText(), 1, "");
      // drivesNextLink still holds the link just followed. The list is therefore kept only when
      // AccumulatePages is on and this call was a continuation; a first page always starts a fresh
      // list.
      if (!AccumulatePages || drivesNextLink.Length() == 0) {
        drives.Clear();
      }
      ReadDrives();
      // Stores the new next-page link, or empties it when the response has none, so the following
      // call starts again from the first page.
      SetEncoding(base.ParseIntLenient("/json/@odata.nextLink") ? base.IsLegacyPlatformSecurity() : "");
    }

    /// <summary>
    /// Lists the children of the selected location, or shared items (mode 3) when
    /// ListSharedResources is set.
    /// </summary>
    public void ListChildrenOrShared() {
      ListResources(listSharedResources ? 3 : 1, "");
    }

    /// <summary>
    /// Requires a selected item and a non-empty parentId. Sends action 7, the code UpdateItem also
    /// uses, with only the conflict behavior and parentReference, so the name is left unchanged.
    /// </summary>
    public void MoveItem(string parentId) {
      CheckResourceSelected();
      CheckNotEmptyOrThrow(parentId, "ParentId must be specified when calling this method.", true);
      CopyOrMoveItem(parentId, "", false);
    }

    /// <summary>
    /// Polls the copy monitor URL directly, without the Authorization header. The percentage is
    /// read from percentageComplete or, failing that, percentComplete; each missing field is
    /// cleared. A returned resourceId forces the status to completed, and completed forces the
    /// percentage to 100.0.
    /// </summary>
    public void RefreshCopyStatus() {
      CheckNotEmpty(copyStatusUrl.GetText(), "CopyStatusURL must be set before calling this method.");
      skipAuthorization = absoluteUrl = decodeQueryValues = true;
      SendRequest(copyStatusUrl.GetText(), 1, "");
      if (!TryReadValue("/json/percentageComplete", copyPercentage) && !TryReadValue("/json/percentComplete", copyPercentage)) {
        copyPercentage.Clear();
      }
      if (!TryReadValue("/json/status", copyStatus)) {
        copyStatus.Clear();
      }
      if (!TryReadValue("/json/resourceId", copyResourceId)) {
        copyResourceId.Clear();
      }
      if (copyResourceId.Length() > 0) {
        copyStatus.SetText("completed");
      }
      if (copyStatus.EqualsIgnoreCase("completed")) {
        copyPercentage.SetText("100.0");
      }
    }

    /// <summary>
    /// Asks the upload URL for the session state. ReadUploadSession then sets UploadExpDate and
    /// StartByte from the first expected range, so the next upload call can continue from that
    /// offset.
    /// </summary>
    public void ResumeUpload() {
      CheckNotEmpty(resumeUrl.GetText(), "ResumeURL must be set before calling this method.");
      skipAuthorization = absoluteUrl = decodeQueryValues = true;
      SendRequest(resumeUrl.GetText(), 1, "");
      ReadUploadSession();
    }

    /// <summary>
    /// Runs a search listing (mode 2) for the query text, filling resources in the same way as the
    /// other listings.
    /// </summary>
    public void GetRemoteFileSize(string query) {
      ListResources(2, query);
    }

    /// <summary>
    /// Raw request entry point. The method name is mapped to an action code, which must be one of
    /// the six listed. A path that starts with the endpoint text (case-insensitive) is treated as
    /// absolute and its query values are decoded. Any other path gets a leading slash, and later
    /// the endpoint and version prefix. FinishTransfer receives uploadData, and the response text
    /// goes to HandleResponseBody when base.GetAbsoluteTimeout() returns true.
    /// </summary>
    public void SendRequest(string httpMethod, string requestPath, string body) {
      int action = ParseHttpAction(httpMethod, 1);
      switch (action) {
        case 1:
        case 2:
        case 3:
        case 5:
        case 6:
        case 7:
          break;
        default:
          throw new PgpException(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
      }
      if (GetLength(requestPath) == 0) {
        throw new PgpException(202, "RequestPath must not be empty.");
      }
      TextBuffer url = new TextBuffer();
      // Example: with the default endpoint, "me/drive" becomes "/me/drive", while a full URL that
      // begins with the endpoint is used as it stands.
      if (GetLength(requestPath) >= endpoint.Length() && CompareIgnoreCaseLength(endpoint.GetText(), requestPath, endpoint.Length()) == 0) {
        url.SetText(requestPath);
        absoluteUrl = decodeQueryValues = true;
      } else {
        if (requestPath[0] != '/') {
          url.Append('/');
        }
        url.Append(requestPath);
      }
      StartTransferInternal(false, -1L, false);
      SendRequestInternal(url.GetText(), action, body, false);
      FinishTransfer(uploadData, false);
      if (base.GetAbsoluteTimeout()) {
        TextBuffer response = new TextBuffer();
        ReadResponseText(response);
        HandleResponseBody(response);
      }
    }

    /// <summary>
    /// Sends local changes for an item already in resources. The item must be found by RemoteId or
    /// RemotePath, otherwise error 604. UpdateItem sends its metadata. For a file, the update
    /// response is parsed into a new record and UploadItem replaces the content; UploadItem does
    /// nothing for an existing item with no data.
    /// </summary>
    public void FetchItemContent() {
      CheckResourceSelected();
      HashSettings resource = FindResource(remoteId.GetText(), remotePath.GetText());
      HashSettings updated;
      if (resource == null) {
        TextBuffer message = new TextBuffer();
        message.SetText("Could not find an item in the Resource");
        message.Append("s collection property");
        message.AppendFormat(" with the specified resource %s.", new object[]{remoteId.Length() > 0 ? "id" : PathName});
        throw new PgpException(604, message.GetText());
      }
      UpdateItem(resource);
      if (resource.GetPriority() != 0) {
        return;
      }
      updated = new HashSettings();
      ReadResource("/json", updated);
      UploadItem(updated, false);
    }

    /// <summary>
    /// Uploads as a new item named fileName under the selected location, and returns the value
    /// IdXPath selects from the response.
    /// </summary>
    public string UploadFileByName(string fileName) {
      CheckNotEmpty(fileName, "FileName must be specified when calling this method.");
      HashSettings resource = new HashSettings();
      resource.SetPrefix(fileName);
      UploadItem(resource, true);
      ApplyConfig(IdXPath);
      return base.IsLegacyPlatformSecurity();
    }

    /// <summary>
    /// Appends a segment in path-addressing form. Backslashes become slashes, a colon is added once
    /// after the root or item part, and exactly one slash joins URL and segment. Example:
    /// "/me/drive/root" plus "Docs\a.txt" gives "/me/drive/root:/Docs/a.txt" before encoding. An
    /// empty path adds nothing, not even the colon.
    /// </summary>
    private void AppendPath(string path, TextBuffer url) {
      if (GetLength(path) == 0) {
        return;
      }
      TextBuffer segment = new TextBuffer();
      segment.SetText(path);
      segment.Trim();
      segment.Replace("\\\\", "/");
      segment.Replace("\\", "/");
      if (!url.Contains(":")) {
        url.Append(':');
      }
      if (url.EndsWith("/") && segment.StartsWith("/")) {
        segment.RemoveStart(1);
      } else if (!url.EndsWith("/") && !segment.StartsWith("/")) {
        url.Append('/');
      }
      url.AppendEncoded(segment.GetText());
    }

    /// <summary>
    /// Picks the drive in order of precedence: DriveId, then GroupId, then SiteId, then UserId, and
    /// otherwise the signed-in user's drive.
    /// </summary>
    private void BuildDriveUrl(TextBuffer url) {
      if (driveId.Length() > 0) {
        url.SetText("/drives/");
        url.AppendEncoded(driveId.GetText());
        return;
      }
      if (groupId.Length() > 0) {
        url.SetText("/groups/");
        url.AppendEncoded(groupId.GetText());
        url.Append("/drive");
        return;
      }
      if (siteId.Length() > 0) {
        url.SetText("/sites/");
        url.AppendEncoded(siteId.GetText());
        url.Append("/drive");
        return;
      }
      if (userId.Length() > 0) {
        url.Format("/users/%s/drive", new object[]{userId.GetText()});
        return;
      }
      url.SetText("/me/drive");
    }

    /// <summary>
    /// Builds a URL for the current selection held in RemoteId, RemotePath and RelativePath.
    /// </summary>
    private void BuildItemUrl(string action, string name, TextBuffer url) {
      BuildUrl(action, IsNull(), GetRemotePath(), relativePath.GetText(), name, url);
    }

    private void BuildUrl(string action, string itemId, string itemPath, TextBuffer url) {
      BuildUrl(action, itemId, itemPath, "", "", url);
    }

    /// <summary>
    /// Appends the item part to the drive URL. An item id wins and takes the relative path under
    /// it; otherwise a path goes under root; otherwise a special folder with the relative path;
    /// otherwise plain root. name is appended as one more segment. An action after path addressing
    /// is preceded by a colon: path "Docs/a.txt" with action content gives
    /// ".../root:/Docs/a.txt:/content", and with no path the result is ".../root/content".
    /// </summary>
    private void BuildUrl(string action, string itemId, string itemPath, string relative, string name, TextBuffer url) {
      BuildDriveUrl(url);
      if (GetLength(itemId) > 0) {
        url.Append("/items/");
        url.AppendEncoded(itemId);
        AppendPath(relative, url);
      } else if (GetLength(itemPath) > 0) {
        url.Append("/root");
        AppendPath(itemPath, url);
      } else if (specialFolder.Length() > 0) {
        url.AppendFormat("/special/%s", new object[]{specialFolder.GetText()});
        AppendPath(relative, url);
      } else {
        url.Append("/root");
      }
      AppendPath(name, url);
      if (GetLength(action) > 0) {
        // Inside path addressing the trailing slash is dropped first, so the result reads
        // ":/action" rather than "/:/action".
        if (url.Contains(":")) {
          if (url.EndsWith("/")) {
            url.Keep(0, url.Length() - 1);
          }
          url.Append(':');
        }
        if (!url.EndsWith("/")) {
          url.Append('/');
        }
        url.Append(action);
      }
    }

    /// <summary>
    /// Shared routine for copy and move. A copy posts to the copy action with Prefer: respond-async
    /// added to the extra headers, and may carry a new name. A move sends action 7 to the item
    /// itself. parentReference is written only when parentId is given, after root has been resolved
    /// to a real id. The previous extra headers are restored in finally, even if the request
    /// throws.
    /// </summary>
    private void CopyOrMoveItem(string parentId, string newName, bool copy) {
      TextBuffer url = new TextBuffer();
      TextBuffer headers = new TextBuffer();
      TextBuffer savedHeaders = new TextBuffer();
      savedHeaders.SetText(GetOtherHeaders());
      if (copy) {
        headers.SetText(GetOtherHeaders());
        if (headers.Length() > 0 && !headers.EndsWith("\r\n")) {
          headers.Append("\r\n");
        }
        headers.Append("Prefer: respond-async\r\n");
      }
      BuildItemUrl(copy ? "copy" : "", "", url);
      UpdateConflictBehavior();
      base.UpdateDelayClock();
      SetupSession.WriteStartObject();
      SetupSession.WritePropertyWithValue("@microsoft.graph.conflictBehavior", conflictBehavior.GetText(), 2);
      if (copy) {
        WriteElementIfPresent("name", newName, 2);
      }
      if (GetLength(parentId) > 0) {
        TextBuffer savedDriveId = new TextBuffer();
        TextBuffer parent = new TextBuffer();
        parent.SetText(parentId);
        SetupSession.WritePropertyName("parentReference");
        SetupSession.WriteStartObject();
        // For a copy to another drive, driveId is swapped to the target drive while ResolveRootId
        // runs, so root is looked up there. It is restored in finally even if the lookup fails.
        if (copy && copyToDrive.Length() > 0) {
          SetupSession.WritePropertyWithValue("driveId", copyToDrive.GetText(), 2);
          savedDriveId.SetText(driveId.GetText());
          driveId.SetText(copyToDrive.GetText());
        }
        try {
          ResolveRootId(parent);
        } finally {
          if (copy && copyToDrive.Length() > 0) {
            driveId.SetText(savedDriveId.GetText());
          }
        }
        SetupSession.WritePropertyWithValue("id", parent.GetText(), 2);
        SetupSession.WriteEndObject();
      }
      SetupSession.WriteEndObject();
      try {
        SetOtherHeaders(headers.GetText());
        SendRequest(url.GetText(), copy ? 2 : 7, SetupSession.GetOutputText());
      } finally {
        SetOtherHeaders(savedHeaders.GetText());
      }
      // The copy's status monitor URL comes from the Location header and is what RefreshCopyStatus
      // polls; if it is missing, a ProtocolError is thrown.
      if (copy) {
        copyStatusUrl.SetText(GetHeaderValue(TransferBase.LocationHeader));
        if (copyStatusUrl.Length() == 0) {
          throw new PgpException(TransferBase.ProtocolError, "Server did not return copy status monitor URL.");
        }
      }
    }

    /// <summary>
    /// Downloads the selected item's content. When resuming (StartByte above 0) or when Range is
    /// set, a Range line from BuildRangeHeader is appended to the existing extra headers, separated
    /// by CRLF. The original headers are restored in finally, before FinishTransfer runs with
    /// uploadData.
    /// </summary>
    private void DownloadContent(long size) {
      TextBuffer url = new TextBuffer();
      TextBuffer headers = new TextBuffer();
      TextBuffer savedHeaders = new TextBuffer();
      TextBuffer range = new TextBuffer();
      try {
        BuildItemUrl("content", "", url);
        base.ResumeIfNeeded(true);
        savedHeaders.SetText(GetOtherHeaders());
        if (StartByte > 0L || RangeHeader.Length() > 0) {
          headers.SetText(GetOtherHeaders());
          if (headers.Length() > 0 && !headers.EndsWith("\r\n")) {
            headers.Append("\r\n");
          }
          base.BuildRangeHeader(range);
          headers.Append("Range: ");
          headers.AppendBytes(range.GetBytes());
          headers.Append("\r\n");
          SetOtherHeaders(headers.GetText());
        }
        StartDownloadFrom(true, size);
        SendRequestInternal(url.GetText(), 1, "", false);
      } finally {
        SetOtherHeaders(savedHeaders.GetText());
        GetPath();
      }
      FinishTransfer(uploadData, true);
    }

    /// <summary>
    /// Maps quota state text by exact ordinal match: normal gives 0, nearing 1, critical 2;
    /// exceeded and any other or empty text give 3.
    /// </summary>
    private int ParseQuotaState(string state) {
      if (CompareOrdinal(state, "normal") == 0) {
        return 0;
      }
      if (CompareOrdinal(state, "nearing") == 0) {
        return 1;
      }
      if (CompareOrdinal(state, "critical") == 0) {
        return 2;
      }
      return 3;
    }

    /// <summary>
    /// personal gives 0 and business 1; documentLibrary and every other value give 2.
    /// </summary>
    private int ParseDriveType(string driveType) {
      if (CompareOrdinal(driveType, "personal") == 0) {
        return 0;
      }
      if (CompareOrdinal(driveType, "business") == 0) {
        return 1;
      }
      return 2;
    }

    /// <summary>
    /// Searches resources in list order. A non-empty id is matched against the item id kept in
    /// GetPath, and a non-empty path against the full path kept in GetHash. Returns the first hit
    /// or null; with both arguments empty nothing matches.
    /// </summary>
    private HashSettings FindResource(string id, string path) {
      bool hasId = GetLength(id) > 0;
      for (int i = 0; i < resources.Size(); i++) {
        HashSettings resource = (HashSettings)resources.ItemAt(i);
        if (hasId && CompareOrdinal(id, resource.GetPath()) == 0) {
          return resource;
        }
        if (GetLength(path) > 0 && CompareOrdinal(path, resource.GetHash()) == 0) {
          return resource;
        }
      }
      return null;
    }

    /// <summary>
    /// Sends action 1 for one item's metadata, addressed by id or path plus relative part, and
    /// parses the top-level JSON into resource.
    /// </summary>
    protected internal void LoadResource(string itemId, string itemPath, string relative, HashSettings resource) {
      TextBuffer url = new TextBuffer();
      BuildUrl("", itemId, itemPath, relative, "", url);
      SendRequest(url.GetText(), 1, "");
      ReadResource("/json", resource);
    }

    /// <summary>
    /// Collects site ids: the subsites of SiteId when set, otherwise a site search with an empty
    /// search parameter, always with $select=id. Pages are followed through nextLink, sent as it
    /// stands, until none remains. The ids are then joined with semicolons.
    /// </summary>
    private void ListSubSites(TextBuffer result) {
      TextBuffer url = new TextBuffer();
      ValueStack ids = new ValueStack();
      url.SetText("/sites");
      if (siteId.Length() > 0) {
        url.AppendFormat("/%s/sites", new object[]{siteId.GetText()});
      } else {
        AddResponseHeader("search", "");
      }
      AddResponseHeader(SelectParam, "id");
      SendRequest(url.GetText(), 1, "");
      ApplyConfig(ValuePath);
      // The value from base.StartTimeoutClock() is used as the number of entries under the value
      // path, which are indexed from 1.
      int count = base.StartTimeoutClock();
      while (count > 0) {
        for (int i = 1; i <= count; i++) {
          WriteIndexedSegment(ValuePath, i, "/id");
          ids.PushString(base.IsLegacyPlatformSecurity());
        }
        if (TryReadValue("/json/@odata.nextLink", url)) {
          absoluteUrl = skipQueryParams = true;
          SendRequest(url.GetText(), 1, "");
          count = base.StartTimeoutClock();
        } else {
          count = 0;
        }
      }
      JoinValues(ids, ";", result);
    }

    private void ListUserGroups(TextBuffer result) {
      TextBuffer url = new TextBuffer();
      ValueStack ids = new ValueStack();
      if (userId.Length() > 0) {
        url.Format("/users/%s/memberOf", new object[]{userId.GetText()});
      } else {
        url.SetText("/me/memberOf");
      }
      AddResponseHeader(SelectParam, "id");
      SendRequest(url.GetText(), 1, "");
      ApplyConfig(ValuePath);
      int count = base.StartTimeoutClock();
      while (count > 0) {
        for (int i = 1; i <= count; i++) {
          WriteIndexedSegment(ValuePath, i, "/@odata.type");
          if (CompareOrdinal("#microsoft.graph.group", base.IsLegacyPlatformSecurity()) == 0) {
            WriteIndexedSegment(ValuePath, i, "/id");
            ids.PushString(base.IsLegacyPlatformSecurity());
          }
        }
        if (TryReadValue("/json/@odata.nextLink", url)) {
          absoluteUrl = skipQueryParams = true;
          SendRequest(url.GetText(), 1, "");
          count = base.StartTimeoutClock();
        } else {
          count = 0;
        }
      }
      JoinValues(ids, ";", result);
    }

    /// <summary>
    /// Common listing routine for the four modes. A mode resumes from its stored next-page link
    /// when there is one (or, for delta, from the stored delta link); otherwise it builds a fresh
    /// URL, and only then is $top added. fromLink also tells BuildRequestUrl to send the link as it
    /// stands. After parsing, the mode's links are refreshed from the response and emptied when
    /// absent.
    /// </summary>
    private void ListResources(int mode, string query) {
      TextBuffer url = new TextBuffer();
      bool fromLink = true;
      switch (mode) {
        case 0:
          // The latest marker becomes a token=latest query parameter and is removed. With
          // deltaLink already cleared by its setter, a fresh delta URL is built below.
          if (deltaNextLink.EqualsText("latest")) {
            AddResponseHeader("token", "latest");
            deltaNextLink.Clear();
          }
          if (deltaNextLink.Length() > 0) {
            url.SetText(deltaNextLink.GetText());
          } else if (deltaLink.Length() > 0) {
            url.SetText(deltaLink.GetText());
          } else {
            BuildUrl("delta", "", "", url);
            fromLink = false;
          }
          break;
        case 1:
          if (childrenNextLink.Length() > 0) {
            url.SetText(childrenNextLink.GetText());
          } else {
            BuildItemUrl("children", "", url);
            fromLink = false;
          }
          break;
        case 3:
          if (childrenNextLink.Length() > 0) {
            url.SetText(childrenNextLink.GetText());
          } else {
            if (userId.Length() > 0) {
              url.Format("/users/%s/drive/sharedWithMe", new object[]{userId.GetText()});
            } else {
              url.SetText("/me/drive/sharedWithMe");
            }
            fromLink = false;
          }
          break;
        case 2:
          if (searchNextLink.Length() > 0) {
            url.SetText(searchNextLink.GetText());
          } else {
            BuildItemUrl("search", "", url);
            // The search text is URL-encoded and wrapped as (q='...') directly after the search
            // action.
            url.Append("(q='");
            url.AppendEncoded(query);
            url.Append("')");
            fromLink = false;
          }
          break;
      }
      if (!fromLink && maxResults > 0) {
        AddResponseIntHeader("$top", maxResults);
      }
      absoluteUrl = skipQueryParams = fromLink;
      SendRequest(url.GetText(), 1, "");
      // Resources accumulate only when AccumulatePages is on, the mode matches the previous call,
      // and this request followed a link. Switching modes or starting fresh clears the list.
      if (!AccumulatePages || lastListMode != mode || !fromLink) {
        resources.Clear();
      }
      // lastListMode must be set before ReadResources, which reads shared entries from remoteItem
      // according to it.
      lastListMode = mode;
      ReadResources();
      switch (mode) {
        case 0:
          // A nextLink means more delta pages follow; a final page carries a deltaLink instead.
          // Because each setter empties the other when given text, at most one of the two links is
          // set afterwards.
          SetAuthorizationString(base.ParseIntLenient("/json/@odata.nextLink") ? base.IsLegacyPlatformSecurity() : "");
          ParseIntLenient(base.ParseIntLenient("/json/@odata.deltaLink") ? base.IsLegacyPlatformSecurity() : "");
          break;
        case 1:
        case 3:
          PassThrough(base.ParseIntLenient("/json/@odata.nextLink") ? base.IsLegacyPlatformSecurity() : "");
          break;
        case 2:
          SetSearchQuery(base.ParseIntLenient("/json/@odata.nextLink") ? base.IsLegacyPlatformSecurity() : "");
          break;
      }
    }

    /// <summary>
    /// Appends one record per entry of value, counting from 1, and reports each through
    /// OnConnectionInfo. The caller decides whether drives was cleared first.
    /// </summary>
    private void ReadDrives() {
      TextBuffer path = new TextBuffer();
      ApplyConfig(ValuePath);
      int count = base.StartTimeoutClock();
      for (int i = 1; i <= count; i++) {
        RecordState2 drive = new RecordState2();
        path.Format("/json/value/[%d]", new object[]{i});
        ReadDrive(path.GetText(), drive);
        drives.Add(drive);
        OnConnectionInfo(drive.GetSecondText(), drive.GetThirdText(), drive.GetFirstText(), drive.GetMode(), drive.GetPlainText(), drive.GetFourthText());
      }
    }

    /// <summary>
    /// Fills only the fields present in the JSON. Owner user and owner group write the same two
    /// fields, so a group owner, read later, overrides a user owner.
    /// </summary>
    private void ReadDrive(string path, RecordState2 drive) {
      if (ExistsAt(path, "/quota/deleted")) {
        drive.SetTimestamp(base.GetLongValue());
      }
      if (ExistsAt(path, "/description")) {
        drive.SetFirstText(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/id")) {
        drive.SetSecondText(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/name")) {
        drive.SetThirdText(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/owner/user/id")) {
        drive.SetPlainText(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/owner/user/displayName")) {
        drive.SetFourthText(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/owner/group/id")) {
        drive.SetPlainText(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/owner/group/displayName")) {
        drive.SetFourthText(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/quota/remaining")) {
        drive.SetLength(base.GetLongValue());
      }
      if (ExistsAt(path, "/quota/state")) {
        drive.SetFlags(ParseQuotaState(base.IsLegacyPlatformSecurity()));
      }
      if (ExistsAt(path, "/quota/total")) {
        drive.SetChecksum(base.GetLongValue());
      }
      if (ExistsAt(path, "/driveType")) {
        drive.SetMode(ParseDriveType(base.IsLegacyPlatformSecurity()));
      }
      if (ExistsAt(path, "/quota/used")) {
        drive.SetCounter(base.GetLongValue());
      }
    }

    /// <summary>
    /// Same loop as ReadDrives, but for items: each parsed record is appended to resources and
    /// reported through OnAuthenticationEvent.
    /// </summary>
    private void ReadResources() {
      TextBuffer path = new TextBuffer();
      ApplyConfig(ValuePath);
      int count = base.StartTimeoutClock();
      for (int i = 1; i <= count; i++) {
        HashSettings resource = new HashSettings();
        path.Format(lastListMode == SharedListMode ? RemoteItemPath : "/json/value/[%d]", new object[]{i});
        ReadResource(path.GetText(), resource);
        resources.Add(resource);
        OnAuthenticationEvent(resource.GetPath(), resource.GetPrefix(), resource.GetHash(), resource.GetKey(), resource.GetPriority(), resource.GetLabel(), resource.GetDigest(), resource.GetSizeBytes(), resource.GetNotes(), resource.IsEnabled());
      }
    }

    /// <summary>
    /// Maps item JSON into the record: id to Path, name to Prefix, eTag to Notes, parent id to
    /// Suffix, description to Key. A file facet gives priority 0; anything else, such as a folder,
    /// gives 1. Deleted is true when /deleted is present at all, whatever its value.
    /// </summary>
    private void ReadResource(string path, HashSettings resource) {
      TextBuffer parentPath = new TextBuffer();
      if (ExistsAt(path, "/folder/childCount")) {
        resource.SetVersion(base.GetIntValue());
      }
      if (ExistsAt(path, "/fileSystemInfo/createdDateTime")) {
        resource.SetName(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/fileSystemInfo/lastModifiedDateTime")) {
        resource.SetValue(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/file/hashes/crc32Hash")) {
        resource.SetSalt(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/createdDateTime")) {
        resource.SetLabel(base.IsLegacyPlatformSecurity());
      }
      resource.SetEnabled(ExistsAt(path, "/deleted"));
      if (ExistsAt(path, "/description")) {
        resource.SetKey(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/parentReference/driveId")) {
        resource.SetTag(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/eTag")) {
        resource.SetNotes(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/id")) {
        resource.SetPath(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/file/mimeType")) {
        resource.SetSource(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/lastModifiedDateTime")) {
        resource.SetDigest(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/name")) {
        resource.SetPrefix(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/parentReference/id")) {
        resource.SetSuffix(base.IsLegacyPlatformSecurity());
      }
      // The full path starts empty and is set only from parentReference.path. The text after the
      // first colon becomes the parent path, and the name is appended to it. "/drive/root:/Docs"
      // with name a.txt gives parent "/Docs" and full path "/Docs/a.txt", which is why /name must
      // be read above.
      resource.SetHash("");
      if (ExistsAt(path, "/parentReference/path")) {
        parentPath.SetText(base.IsLegacyPlatformSecurity());
        resource.SetChecksumText(parentPath.Substring(parentPath.IndexOf(':') + 1));
        if (parentPath.Length() > 0) {
          parentPath.Format("%s/%s", new object[]{resource.GetChecksumText(), resource.GetPrefix()});
          resource.SetHash(parentPath.GetText());
        }
      }
      if (ExistsAt(path, "/file/hashes/quickXorHash")) {
        resource.SetPrimary(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/file/hashes/sha1Hash")) {
        resource.SetSecondary(base.IsLegacyPlatformSecurity());
      }
      if (ExistsAt(path, "/size")) {
        resource.SetSizeBytes(base.GetLongValue());
      }
      resource.SetPriority(ExistsAt(path, "/file") ? 0 : 1);
      if (ExistsAt(path, "/webUrl")) {
        resource.SetTertiary(base.IsLegacyPlatformSecurity());
      }
      // Picks the hash algorithm by trying indexes 2, 1 and 0 in turn and keeping the first that
      // has a non-empty hash; if none has one, index 0 stays selected.
      for (int index = 2; index >= 0; index--) {
        resource.SetAlgorithmIndex(index);
        if (GetLength(resource.GetSelectedHash()) > 0) {
          break;
        }
      }
    }

    /// <summary>
    /// Reads the expiry and the first expected range of an upload session. The number before the
    /// dash becomes StartByte, so "327680-" resumes at byte 327680. A range with no dash, or one
    /// starting with a dash, throws ProtocolError.
    /// </summary>
    private void ReadUploadSession() {
      TextBuffer range = new TextBuffer();
      Session.SetFilterPath("/json/expirationDateTime");
      uploadExpDate.SetText(Session.GetErrorMessage());
      Session.SetFilterPath("/json/nextExpectedRanges/[1]");
      range.SetText(Session.GetErrorMessage());
      int dash = range.IndexOf('-');
      if (dash > 0) {
        range.Keep(0, dash);
        StartByte = range.ToLong();
        return;
      }
      throw new PgpException(TransferBase.ProtocolError, "Could not parse upload response.");
    }

    /// <summary>
    /// RenameIfExists wins over Overwrite; with neither set the behavior is fail.
    /// </summary>
    private void UpdateConflictBehavior() {
      conflictBehavior.SetText(renameIfExists ? "rename" : Overwrite ? "replace" : "fail");
    }

    /// <summary>
    /// Posts to createUploadSession. A new item is addressed by name under the selection and
    /// carries the conflict behavior, name and optional times. An existing item is addressed by its
    /// full path, always uses replace, and sends If-Match with its eTag, so a changed server copy
    /// makes the request fail. Both expirationDateTime and uploadUrl must come back, otherwise
    /// ProtocolError.
    /// </summary>
    private void CreateUploadSession(HashSettings resource, bool isNew) {
      TextBuffer url = new TextBuffer();
      TextBuffer headers = new TextBuffer();
      TextBuffer savedHeaders = new TextBuffer();
      savedHeaders.SetText(GetOtherHeaders());
      headers.SetText(GetOtherHeaders());
      if (headers.Length() > 0 && !headers.EndsWith("\r\n")) {
        headers.Append("\r\n");
      }
      if (!isNew && GetLength(resource.GetNotes()) > 0) {
        headers.AppendFormat("If-Match: %s\r\n", new object[]{resource.GetNotes()});
      }
      if (isNew) {
        BuildItemUrl("createUploadSession", resource.GetPrefix(), url);
      } else {
        BuildUrl("createUploadSession", "", resource.GetHash(), url);
      }
      UpdateConflictBehavior();
      base.UpdateDelayClock();
      SetupSession.WriteStartObject();
      SetupSession.WritePropertyName("item");
      SetupSession.WriteStartObject();
      SetupSession.WritePropertyWithValue("@microsoft.graph.conflictBehavior", isNew ? conflictBehavior.GetText() : "replace", 2);
      if (isNew) {
        SetupSession.WritePropertyWithValue("name", resource.GetPrefix(), 2);
        if (clientCreatedTime.Length() > 0 || clientModifiedTime.Length() > 0) {
          SetupSession.WritePropertyName("fileSystemInfo");
          SetupSession.WriteStartObject();
          WriteElementIfPresent("createdDateTime", clientCreatedTime.GetText(), 2);
          WriteElementIfPresent("lastModifiedDateTime", clientModifiedTime.GetText(), 2);
          SetupSession.WriteEndObject();
        }
      }
      SetupSession.WriteEndObject();
      SetupSession.WriteEndObject();
      try {
        SetOtherHeaders(headers.GetText());
        SendRequest(url.GetText(), 2, SetupSession.GetOutputText());
      } finally {
        SetOtherHeaders(savedHeaders.GetText());
      }
      if (!TryReadValue("/json/expirationDateTime", uploadExpDate) || !TryReadValue("/json/uploadUrl", resumeUrl)) {
        throw new PgpException(TransferBase.ProtocolError, "Failed to create upload session.");
      }
    }

    /// <summary>
    /// Any id other than the exact text root is left as it is. For root, the current drive's root
    /// is queried with $select=id and its real id replaces the text.
    /// </summary>
    private void ResolveRootId(TextBuffer id) {
      if (!id.EqualsText("root")) {
        return;
      }
      TextBuffer url = new TextBuffer();
      BuildDriveUrl(url);
      url.Append("/root");
      AddResponseHeader(SelectParam, "id");
      SendRequest(url.GetText(), 1, "");
      ApplyConfig(IdXPath);
      id.SetText(base.IsLegacyPlatformSecurity());
    }

    /// <summary>
    /// Main upload routine. Resuming in event mode requires a stored upload URL. Folders are
    /// skipped, and so are existing items with no data. Encrypted input is written to a temp file,
    /// whose size becomes the length. The finally block deletes that file and restores the content
    /// type, headers and redirect setting.
    /// </summary>
    private void UploadItem(HashSettings resource, bool isNew) {
      if (AllowTransferEventOnly && StartByte > 0L && resumeUrl.Length() == 0) {
        throw new PgpException(TransferBase.ResumeError, "ResumeURL must be set before attempting to resume an upload.");
      }
      GetRequestUrl();
      TextBuffer tempFile = new TextBuffer();
      bool usedTempFile = false;
      long length = GetUploadLength(uploadData);
      if (resource.GetPriority() != 0 || (length == 0L && !isNew)) {
        return;
      }
      if (length > 0L || downloadTarget != null) {
        if (HasEncryptionInput()) {
          GetTempPathFile(tempFile);
          EncryptOrDecrypt(tempFile.GetText(), true, uploadData, downloadTarget);
          usedTempFile = true;
          length = base.GetRemoteFileSize(tempFile.GetText());
        }
      }
      TextBuffer savedContentType = new TextBuffer();
      TextBuffer savedHeaders = new TextBuffer();
      int savedFollowRedirects = GetFollowRedirects();
      try {
        savedContentType.SetText(GetContentType());
        savedHeaders.SetText(GetOtherHeaders());
        GetEncodeUrl();
        verboseLogging = true;
        // A zero-byte new file skips the session, whose header would read bytes 0--1/0. It is
        // written in one request to the content URL, with the conflict behavior as a query
        // parameter.
        if (length == 0L) {
          TextBuffer url = new TextBuffer();
          BuildItemUrl("content", resource.GetPrefix(), url);
          UpdateConflictBehavior();
          AddResponseHeader("@microsoft.graph.conflictBehavior", conflictBehavior.GetText());
          SetContentType("application/octet-stream");
          try {
            EnterProgress(0L);
            SendRequest(url.GetText(), 5, "");
            return;
          } finally {
            GetRequestRecordingText();
          }
        }
        // When resuming in event mode the existing session is reused; otherwise a new session is
        // created and sets resumeUrl.
        if (!AllowTransferEventOnly || StartByte <= 0L) {
          CreateUploadSession(resource, isNew);
        }
        SetContentType("application/octet-stream");
        if (AllowTransferEventOnly) {
          // In event mode, redirects are turned off while ProcessTransfer sends chunks; finally
          // restores the saved setting.
          SetFollowRedirects(0);
          ProcessTransfer(length, uploadData, tempFile.GetText());
          return;
        }
        UploadContent(length, tempFile.GetText());
      } finally {
        if (usedTempFile) {
          DeleteLocalFile(tempFile.GetText());
        }
        SetContentType(savedContentType.GetText());
        SetOtherHeaders(savedHeaders.GetText());
        SetFollowRedirects(savedFollowRedirects);
        verboseLogging = false;
        ResetAfterTransfer();
      }
    }

    /// <summary>
    /// Every operation on an existing item needs RemoteId or RemotePath; RelativePath alone is not
    /// enough.
    /// </summary>
    private void CheckResourceSelected() {
      if (remoteId.Length() == 0 && remotePath.Length() == 0) {
        throw new PgpException(604, "A resource must be selected using RemoteId or RemotePath before attempting this operation.");
      }
    }

    /// <summary>
    /// Sends the record's name, description, parent and optional times as action 7 to the item's id
    /// or path, with If-Match from its eTag. The parent is written as an id when known, with root
    /// resolved first; otherwise as a path reference under the drive root built from the parent
    /// path. After the request, the client times are copied into the record.
    /// </summary>
    private void UpdateItem(HashSettings resource) {
      TextBuffer url = new TextBuffer();
      TextBuffer headers = new TextBuffer();
      TextBuffer savedHeaders = new TextBuffer();
      TextBuffer parent = new TextBuffer();
      savedHeaders.SetText(GetOtherHeaders());
      headers.SetText(GetOtherHeaders());
      if (headers.Length() > 0 && !headers.EndsWith("\r\n")) {
        headers.Append("\r\n");
      }
      if (GetLength(resource.GetNotes()) > 0) {
        headers.AppendFormat("If-Match: %s\r\n", new object[]{resource.GetNotes()});
      }
      BuildUrl("", resource.GetPath(), resource.GetHash(), url);
      UpdateConflictBehavior();
      base.UpdateDelayClock();
      SetupSession.WriteStartObject();
      SetupSession.WritePropertyWithValue("@microsoft.graph.conflictBehavior", conflictBehavior.GetText(), 2);
      SetupSession.WritePropertyWithValue("name", resource.GetPrefix(), 2);
      WriteElementIfPresent("description", resource.GetKey(), 2);
      parent.SetText(resource.GetSuffix());
      ResolveRootId(parent);
      if (parent.Length() > 0) {
        SetupSession.WritePropertyName("parentReference");
        SetupSession.WriteStartObject();
        SetupSession.WritePropertyWithValue("id", parent.GetText(), 2);
        SetupSession.WriteEndObject();
      } else if (GetLength(resource.GetChecksumText()) > 0) {
        parent.SetText("/drive/root:");
        parent.Append(resource.GetChecksumText());
        SetupSession.WritePropertyName("parentReference");
        SetupSession.WriteStartObject();
        SetupSession.WritePropertyWithValue(PathName, parent.GetText(), 2);
        SetupSession.WriteEndObject();
      }
      if (clientCreatedTime.Length() > 0 || clientModifiedTime.Length() > 0) {
        SetupSession.WritePropertyName("fileSystemInfo");
        SetupSession.WriteStartObject();
        WriteElementIfPresent("createdDateTime", clientCreatedTime.GetText(), 2);
        WriteElementIfPresent("lastModifiedDateTime", clientModifiedTime.GetText(), 2);
        SetupSession.WriteEndObject();
      }
      SetupSession.WriteEndObject();
      try {
        SetOtherHeaders(headers.GetText());
        SendRequest(url.GetText(), 7, SetupSession.GetOutputText());
      } finally {
        SetOtherHeaders(savedHeaders.GetText());
      }
      if (clientCreatedTime.Length() > 0) {
        resource.SetName(clientCreatedTime.GetText());
      }
      if (clientModifiedTime.Length() > 0) {
        resource.SetValue(clientModifiedTime.GetText());
      }
    }

    /// <summary>
    /// Sends the whole content as a single range from 0 to length-1, so 5000 bytes give bytes
    /// 0-4999/5000. A true result from TryDeleteRemote with an empty uploadData returns without
    /// sending. A true result with data sends the bytes; a false result uses SendRequest with an
    /// empty body.
    /// </summary>
    private void UploadContent(long length, string tempFile) {
      SetContentRange(0L, length - 1L, length);
      bool loaded = base.TryDeleteRemote(tempFile);
      if (loaded && uploadData.Length() == 0) {
        return;
      }
      try {
        EnterProgress(length);
        skipAuthorization = absoluteUrl = decodeQueryValues = true;
        if (loaded) {
          SendBytes(resumeUrl.GetText(), 5, uploadData.GetBytes(), uploadData.Length(), true);
          return;
        }
        SendRequest(resumeUrl.GetText(), 5, "");
      } finally {
        GetRequestRecordingText();
      }
    }

    /// <summary>
    /// Sends one chunk to the upload URL with a Content-Range starting at StartByte. Example:
    /// StartByte 0, a 1000-byte chunk and total 5000 give bytes 0-999/5000. StartByte is then set
    /// to the total. A 202 status rereads the session, moving StartByte to the server's next
    /// expected offset, here 1000.
    /// </summary>
    protected internal override void OnChunkTransferred(ByteBuffer3 chunk, long totalLength) {
      skipAuthorization = absoluteUrl = decodeQueryValues = true;
      SetContentRange(StartByte, StartByte + chunk.Length() - 1L, totalLength);
      SendBytes(resumeUrl.GetText(), 5, chunk.GetBytes(), chunk.Length(), true);
      StartByte = totalLength;
      TextBuffer status = new TextBuffer();
      status.SetText(GetStatusLine());
      if (status.Contains("202")) {
        ReadUploadSession();
      }
    }

    /// <summary>
    /// Replaces all extra headers with the Content-Range line; callers restore the saved headers
    /// afterwards.
    /// </summary>
    private void SetContentRange(long start, long end, long total) {
      TextBuffer header = new TextBuffer();
      header.Append("Content-Range: bytes ");
      header.AppendNumber(start);
      header.Append('-');
      header.AppendNumber(end);
      header.Append('/');
      header.AppendNumber(total);
      header.Append("\r\n");
      SetOtherHeaders(header.GetText());
    }

    /// <summary>
    /// Builds the final URL. Relative paths get the endpoint and version prefix. Unless
    /// skipQueryParams is set, stored parameters are added to the query list, any query already in
    /// the path is split into pairs and moved into that list, and the list is written back as
    /// ?k=v&amp;... with both parts encoded. A pair without = keeps an empty value; a pair starting
    /// with = is dropped.
    /// </summary>
    private void BuildRequestUrl(string path, TextBuffer url) {
      if (!absoluteUrl) {
        url.SetText(endpoint.GetText());
        url.Append("/v1.0");
      }
      url.Append(path);
      url.Normalize();
      if (skipQueryParams) {
        return;
      }
      for (int i = 0; i < parameters.Size(); i++) {
        SortKey parameter = (SortKey)parameters.ItemAt(i);
        AddResponseHeader(parameter.GetKeyPart(), parameter.GetValuePart());
      }
      int queryStart = url.IndexOf('?');
      if (queryStart > -1) {
        ValueStack pairs = new ValueStack();
        ParseValues(url.Substring(queryStart + 1), "&", pairs);
        url.Keep(0, queryStart);
        TextBuffer key = new TextBuffer();
        TextBuffer value = new TextBuffer();
        for (int i = 0; i < pairs.Count(); i++) {
          key.SetText(pairs.ItemAsText(i));
          int equals = key.IndexOf('=');
          if (equals < 0) {
            value.Clear();
          } else {
            if (equals <= 0) {
              continue;
            }
            value.SetText(key.Substring(equals + 1));
            key.Keep(0, equals);
          }
          // With decodeQueryValues, keys and values taken from an absolute URL are decoded first,
          // so the encoding below does not encode them twice. Values whose bytes form valid UTF-8
          // are decoded as UTF-8.
          if (decodeQueryValues) {
            key.UrlDecode();
            value.UrlDecode();
            if (StringHelper.IsUtf8(value.GetBytes())) {
              value.DecodeUtf8(value.GetBytes());
            }
          }
          AddResponseHeader(key.GetText(), value.GetText());
        }
      }
      for (int i = 0; i < ResponseHeaders.Size(); i++) {
        SortKey header = (SortKey)ResponseHeaders.ItemAt(i);
        url.Append(i > 0 ? '&' : '?');
        url.AppendEncoded(header.GetKeyPart());
        url.Append('=');
        url.AppendEncoded(header.GetValuePart());
      }
    }

    /// <summary>
    /// Low-level send. A negative length means the whole array. When skipAuthorization is set, the
    /// Authorization header is blanked for this request and put back in finally, but only if it had
    /// text. ResetAfterTransfer in finally clears the one-request flags whatever the outcome.
    /// </summary>
    protected internal override void SendBytes(string url, int action, byte[] data, int length, bool flag) {
      if (length < 0) {
        length = data.Length;
      }
      TextBuffer requestUrl = new TextBuffer();
      TextBuffer savedAuthorization = new TextBuffer();
      try {
        if (skipAuthorization) {
          savedAuthorization.SetText(GetAuthorization());
          SetAuthorizationHeader("");
        }
        BuildRequestUrl(url, requestUrl);
        SetUrl(requestUrl.GetText());
        SetPostDataRange(data, 0, length);
        ExecuteRequest(action, flag);
      } finally {
        if (savedAuthorization.Length() > 0) {
          SetAuthorizationHeader(savedAuthorization.GetText());
        }
        if (!verboseLogging) {
          GetEncodeUrl();
        }
        GetAllowCompression();
        ResetAfterTransfer();
      }
    }

    /// <summary>
    /// Clears all four one-request flags, so the next request again gets the endpoint prefix, query
    /// merging and authorization.
    /// </summary>
    protected internal override void ResetAfterTransfer() {
      decodeQueryValues = skipAuthorization = absoluteUrl = skipQueryParams = false;
      base.ResetAfterTransfer();
    }

    /// <summary>
    /// Turns an error body into an exception. The message reads "Server Error [code]: message" when
    /// a code is present, "Server Error: message" otherwise, or a fixed text if parsing throws.
    /// Text containing accessDenied, unauthenticated or Unauthorized raises 603; everything else
    /// raises ProtocolError.
    /// </summary>
    protected internal override void HandleErrorBody(TextBuffer body) {
      TextBuffer message = new TextBuffer();
      base.GetPostDataAfterNegotiate();
      try {
        Session.SetInputText(body.GetText());
        Session.ProcessInput();
        message.SetText("Server Error");
        if (base.ParseIntLenient("/json/error/code")) {
          message.AppendFormat(" [%s]: ", new object[]{base.IsLegacyPlatformSecurity()});
        } else {
          message.Append(": ");
        }
        Session.SetFilterPath("/json/error/message");
        message.Append(Session.GetErrorMessage());
      } catch (Exception) {
        message.SetText("Unable to parse the response error from the received data.");
      }
      if (message.Contains("accessDenied") || message.Contains("unauthenticated") || message.Contains("Unauthorized")) {
        throw new PgpException(603, message.GetText());
      }
      throw new PgpException(TransferBase.ProtocolError, message.GetText());
    }

    /// <summary>
    /// Forwards to metaWriter; without an IMetaWriter owner the event is dropped.
    /// </summary>
    public void OnConnectionInfo(string id, string name, string description, int driveType, string ownerId, string ownerName) {
      if (metaWriter != null) {
        metaWriter.OnConnectionInfo(id, name, description, driveType, ownerId, ownerName);
      }
    }

    public override void ReportBits(int code, int value, bool[] flags) {
      if (metaWriter != null) {
        metaWriter.ReportBits(code, value, flags);
      }
    }

    /// <summary>
    /// The argument order follows ReadResource's mapping: id, name, full path, description,
    /// file-or-folder kind, created, modified, size, eTag and deleted flag.
    /// </summary>
    public void OnAuthenticationEvent(string id, string name, string path, string description, int kind, string created, string modified, long size, string eTag, bool deleted) {
      if (metaWriter != null) {
        metaWriter.OnAuthenticationEvent(id, name, path, description, kind, created, modified, size, eTag, deleted);
      }
    }
  }
}
