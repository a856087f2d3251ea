/*
 * Drives the Drive v3 REST API: most public methods check their arguments, queue query parameters
 * with AddResponseHeader, write any JSON body through SetupSession and send the request, then the
 * Read* methods walk the parsed response by JSON path into resource objects. Those objects fill
 * live ObjectList fields and are forwarded to eventSink when the owner implements IBatchWriter.
 * List requests read a page token first and replace it from nextPageToken afterwards, with
 * AccumulatePages choosing append or replace. BuildRequestUrl assembles request URLs and AND-joins
 * all q clauses. Uploads run through a resumable session kept in resumeUrl; downloads either
 * export Google-native files or fetch raw media.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// One instance keeps a single set of tokens, result lists, flags and pending query parameters
    /// that all its operations read and overwrite, so each call starts from whatever the previous
    /// call left behind.
    /// </summary>
    internal class GoogleDriveClient : RemoteFolderNode, IBatchWriter, IDataWriter, IBaseWriter2
    {
        public const int DefaultMode = 0;
        public const int AlternateMode = 1;
        /// <summary>
        /// These four extensions match the defaults that InitializeState gives the Docs, Drawings,
        /// Sheets and Slides export-format settings; ResolveExportFormat turns such a value into an
        /// export MIME type and a file extension.
        /// </summary>
        public const string DocxExtension = "docx";
        public const string PngExtension = "png";
        public const string XlsxExtension = "xlsx";
        public const string PptxExtension = "pptx";
        /// <summary>
        /// Same value InitializeState puts in hostName; BuildRequestUrl removes one trailing slash
        /// from hostName before appending the request path.
        /// </summary>
        private const string DefaultHostName = "https://www.googleapis.com";
        /// <summary>
        /// Separator for the id lists this class accepts and produces, such as parentIds "p1,p2";
        /// ReadFile joins parsed parents with it and ParseValues splits caller lists on it.
        /// </summary>
        private const string ListSeparator = ",";
        /// <summary>
        /// ReadFile gives a resource type 1 exactly when its mimeType equals FolderMimeType, folder
        /// creation writes it as the mimeType, and ListResourcesInternal filters on it; the other
        /// Google MIME types below pick a branch in ResolveExportFormat.
        /// </summary>
        public const string FolderMimeType = "application/vnd.google-apps.folder";
        public const string DocumentMimeType = "application/vnd.google-apps.document";
        public const string DrawingMimeType = "application/vnd.google-apps.drawing";
        public const string FormMimeType = "application/vnd.google-apps.form";
        public const string ScriptMimeType = "application/vnd.google-apps.script";
        public const string SpreadsheetMimeType = "application/vnd.google-apps.spreadsheet";
        public const string PresentationMimeType = "application/vnd.google-apps.presentation";
        /// <summary>
        /// ListResourcesMode values: 1 adds a q clause that excludes folders, 2 adds one that keeps
        /// only folders, and 0 adds no filter; SetListResourcesMode rejects anything outside 0 to
        /// 2.
        /// </summary>
        public const int ModeAll = 0;
        public const int ModeExcludeFolders = 1;
        public const int ModeFoldersOnly = 2;
        /// <summary>
        /// ListResourcesScope values, turned into the corpora parameter by WriteCorpora; ScopeDrive
        /// also needs SharedDriveId, and ScopeDrive or ScopeAllDrives forces
        /// includeItemsFromAllDrives=true in ListResourcesInternal.
        /// </summary>
        public const int ScopeUser = 0;
        public const int ScopeDomain = 1;
        public const int ScopeDrive = 2;
        public const int ScopeAllDrives = 3;
        /// <summary>
        /// Query parameter names; each one is queued with AddResponseHeader and written into the
        /// URL by BuildRequestUrl, with QueryParam entries merged by MergeQueryClauses first.
        /// </summary>
        private const string AltParam = "alt";
        private const string IncludeItemsFromAllDrivesParam = "includeItemsFromAllDrives";
        private const string PageSizeParam = "pageSize";
        private const string PageTokenParam = "pageToken";
        private const string QueryParam = "q";
        private const string SupportsAllDrivesParam = "supportsAllDrives";
        private const string DriveIdParam = "driveId";
        private const string UseDomainAdminAccessParam = "useDomainAdminAccess";
        public const int SortKeyNone = 0;
        public const int SortKeyName = 1;
        public const int SortKeyDate = 2;
        public const int SortKeySize = 3;
        /// <summary>
        /// Role codes; ParseRole and WriteRoleName map them to and from the API strings, and a
        /// string they do not know reads back as RoleReader. CreatePermission and
        /// UpdatePermissionRole refuse RoleOwner.
        /// </summary>
        public const int RoleReader = 0;
        public const int RoleCommenter = 1;
        public const int RoleWriter = 2;
        public const int RoleOwner = 3;
        public const int RoleFileOrganizer = 4;
        public const int RoleOrganizer = 5;
        /// <summary>
        /// Grantee codes: user and group permissions are written with emailAddress, domain with
        /// domain plus allowFileDiscovery, and anyone with allowFileDiscovery only (see
        /// SendPermissionRequest).
        /// </summary>
        public const int GranteeUser = 0;
        public const int GranteeGroup = 1;
        public const int GranteeDomain = 2;
        public const int GranteeAnyone = 3;
        /// <summary>
        /// Capability flags, one distinct power of two each so ReadSharedDrive can OR them into one
        /// int; a drive whose canCopy and canEdit are true gets 64 | 1024 = 1088.
        /// </summary>
        public const int CapabilityCanAddChildren = 1;
        public const int CapabilityCanChangeCopyRequiresWriterRestriction = 2;
        public const int CapabilityCanChangeDomainUsersOnlyRestriction = 4;
        public const int CapabilityCanChangeDriveBackground = 8;
        public const int CapabilityCanChangeDriveMembersOnlyRestriction = 16;
        public const int CapabilityCanComment = 32;
        public const int CapabilityCanCopy = 64;
        public const int CapabilityCanDeleteChildren = 128;
        public const int CapabilityCanDeleteDrive = 256;
        public const int CapabilityCanDownload = 512;
        public const int CapabilityCanEdit = 1024;
        public const int CapabilityCanListChildren = 2048;
        public const int CapabilityCanManageMembers = 4096;
        public const int CapabilityCanReadRevisions = 8192;
        public const int CapabilityCanRename = 16384;
        public const int CapabilityCanRenameDrive = 32768;
        public const int CapabilityCanShare = 65536;
        public const int CapabilityCanTrashChildren = 131072;
        /// <summary>
        /// Restriction flags for shared drives; ReadSharedDrive ORs them together and
        /// UpdateSharedDriveRestrictions writes only the ones named in its set or unset masks.
        /// </summary>
        public const int RestrictionAdminManaged = 1;
        public const int RestrictionCopyRequiresWriter = 2;
        public const int RestrictionDomainUsersOnly = 4;
        public const int RestrictionDriveMembersOnly = 8;
        /// <summary>
        /// Union of the four restriction flags (1|2|4|8 = 15); (x | 15) != 15 detects any other
        /// bit, for example 16 | 15 = 31.
        /// </summary>
        private const int RestrictionMask = 15;
        /// <summary>
        /// Request paths relative to hostName; UploadFilesPath is used only for creating resumable
        /// upload sessions in CreateUploadSession.
        /// </summary>
        public const string DriveV3Path = "/drive/v3";
        public const string AboutPath = "/drive/v3/about";
        public const string ChangesPath = "/drive/v3/changes";
        public const string FilesPath = "/drive/v3/files";
        public const string DrivesPath = "/drive/v3/drives";
        public const string UploadFilesPath = "/upload/drive/v3/files";
        /// <summary>
        /// Extra headers on the session-creating request, announcing the content length (chunked
        /// mode only) and the content type of the data that will follow.
        /// </summary>
        private const string UploadContentLengthHeader = "X-Upload-Content-Length";
        private const string UploadContentTypeHeader = "X-Upload-Content-Type";
        /// <summary>
        /// JSON paths into the parsed response; the parser roots the body at /json, and array items
        /// are addressed as /[1], /[2] and so on.
        /// </summary>
        public const string JsonChangesPath = "/json/changes";
        public const string JsonFilesPath = "/json/files";
        public const string JsonNextPageTokenPath = "/json/nextPageToken";
        public const string JsonPermissionsPath = "/json/permissions";
        public const string JsonDrivesPath = "/json/drives";
        /// <summary>
        /// Filled by FetchAbout; the same instance is cleared and refilled in place, so a reference
        /// obtained earlier sees the newest values.
        /// </summary>
        private AboutInfo about = new AboutInfo();
        /// <summary>
        /// Live result lists: changes from ListChanges, searchResources from SearchInFolders,
        /// permissions from the permission calls, resources from ListFiles and LoadFileList,
        /// sharedDrives from the shared-drive calls. Getters hand out these same objects.
        /// </summary>
        private ObjectList changes = new ObjectList();
        private ObjectList searchResources = new ObjectList();
        private ObjectList permissions = new ObjectList();
        /// <summary>
        /// Caller-supplied query parameters; only InitializeState clears them, so MergeQueryClauses
        /// adds them to every URL that BuildRequestUrl builds until Reset.
        /// </summary>
        private ObjectList extraQueryClauses = new ObjectList();
        private ObjectList resources = new ObjectList();
        private ObjectList sharedDrives = new ObjectList();
        /// <summary>
        /// changesPageToken and startPageToken (below) are kept mutually exclusive by SetEncoding
        /// and SetFilesPageToken; ListChanges sends whichever one is set, preferring
        /// changesPageToken.
        /// </summary>
        private TextBuffer changesPageToken = new TextBuffer();
        private TextBuffer searchPageToken = new TextBuffer();
        /// <summary>
        /// Export settings hold either a bare extension such as "pdf" (an optional leading dot is
        /// allowed) or "extension,mimeType" for a custom target; ResolveExportFormat interprets
        /// them.
        /// </summary>
        private TextBuffer docsExportFormat = new TextBuffer();
        private TextBuffer drawingsExportFormat = new TextBuffer();
        private TextBuffer sheetsExportFormat = new TextBuffer();
        private TextBuffer slidesExportFormat = new TextBuffer();
        /// <summary>
        /// When true, folder creation copies description, times and starred from resources[0].
        /// </summary>
        private bool includeFolderProperties;
        private bool includeItemsFromAllDrives;
        private TextBuffer startPageToken = new TextBuffer();
        private TextBuffer permissionsPageToken = new TextBuffer();
        /// <summary>
        /// Holds bytes to upload and also receives downloaded or exported bytes when no local file
        /// or other target is set.
        /// </summary>
        private ByteBuffer3 uploadData = new ByteBuffer3();
        private TextBuffer resourcesPageToken = new TextBuffer();
        /// <summary>
        /// Set from incompleteSearch after each ListResourcesInternal call; false when the response
        /// lacks that field.
        /// </summary>
        private bool searchIncomplete;
        private int listResourcesMode;
        private int listResourcesScope;
        /// <summary>
        /// Page-size limits; -1 means the pageSize parameter is left out of the request.
        /// </summary>
        private int maxPermissionResults;
        private int maxResults;
        private int maxSharedDriveResults;
        /// <summary>
        /// Location returned when a resumable upload session is created; ResumeUpload,
        /// SendUploadContent and OnChunkTransferred send to it as an absolute URL.
        /// </summary>
        private TextBuffer resumeUrl = new TextBuffer();
        private TextBuffer sharedDriveId = new TextBuffer();
        private TextBuffer sharedDrivesPageToken = new TextBuffer();
        private bool transferOwnership;
        private bool useDomainAdminAccess;
        /// <summary>
        /// When true, the list and get calls add fields=* so the API returns every field instead of
        /// its default subset.
        /// </summary>
        private bool includeAllFields;
        /// <summary>
        /// Caller-chosen timestamps; when non-empty they are written into request bodies and take
        /// precedence over times copied from a template FileResource.
        /// </summary>
        private TextBuffer clientCreatedTime = new TextBuffer();
        private TextBuffer clientModifiedTime = new TextBuffer();
        /// <summary>
        /// Owner that receives the per-item callbacks; null when the owner does not implement
        /// IBatchWriter, in which case the forwarding methods at the end do nothing.
        /// </summary>
        private IBatchWriter eventSink;
        /// <summary>
        /// When true, BuildRequestUrl does not prefix hostName, because the path passed in
        /// (resumeUrl) is already a full URL; ResetAfterTransfer clears it.
        /// </summary>
        private bool absoluteUrlRequest;
        /// <summary>
        /// While true, ResetAfterTransfer does nothing, so the state prepared for an export
        /// survives its first request and is reused by the second.
        /// </summary>
        private bool exportInProgress;
        private TextBuffer hostName = new TextBuffer();

        /// <summary>
        /// Keeps the owner as eventSink only when it implements IBatchWriter, then applies the
        /// defaults.
        /// </summary>
        public GoogleDriveClient(object owner, object context): base(owner, context)
        {
            if (owner is IBatchWriter)
            {
                eventSink = (IBatchWriter) owner;
            }
            InitializeState();
        }

        /// <summary>
        /// Puts every setting, token and list back to its default; shared by the constructor and
        /// Reset so both start from identical state.
        /// </summary>
        private void InitializeState()
        {
            absoluteUrlRequest = false;

            includeFolderProperties = false;
            // Items from all drives are included by default; only ListChanges and
            // ListResourcesInternal read this flag.
            includeItemsFromAllDrives = true;
            this.listResourcesMode = 0;
            listResourcesScope = 0;
            // -1 for each limit means no pageSize is sent, letting the service choose.
            maxPermissionResults = -1;
            maxResults = -1;
            this.maxSharedDriveResults = -1;
            searchIncomplete = false;
            exportInProgress = false;
            transferOwnership = false;
            useDomainAdminAccess = false;
            includeAllFields = true;
            // Request bodies default to JSON; UploadResource switches the content type to the
            // file's MIME type and restores this value afterwards.
            SetContentType("application/json");

            about.Clear();
            changes.Clear();
            searchResources.Clear();
            changesPageToken.Clear();
            searchPageToken.Clear();
            docsExportFormat.SetText("docx");
            drawingsExportFormat.SetText("png");
            sheetsExportFormat.SetText("xlsx");
            slidesExportFormat.SetText("pptx");
            hostName.SetText("https://www.googleapis.com");
            startPageToken.Clear();
            permissions.Clear();
            permissionsPageToken.Clear();
            extraQueryClauses.Clear();
            resources.Clear();
            uploadData.Clear();
            resourcesPageToken.Clear();
            resumeUrl.Clear();
            sharedDriveId.Clear();
            sharedDrives.Clear();
            sharedDrivesPageToken.Clear();
            clientCreatedTime.Clear();
            clientModifiedTime.Clear();
        }

        /// <summary>
        /// Returns the AboutInfo that FetchAbout refills; it is the same object on every call.
        /// </summary>
        public AboutInfo IsWindowsPlatform()
        {
            return about;
        }

        /// <summary>
        /// Returns the page token ListChanges will send next, or an empty string when it will fall
        /// back to startPageToken.
        /// </summary>
        public string GetState()
        {
            return changesPageToken.GetText();
        }

        /// <summary>
        /// Setting a non-empty changes token while startPageToken is also non-empty first clears
        /// startPageToken through SetFilesPageToken("") (the empty value stops any recursion), so
        /// ListChanges never has two tokens to choose from. An empty value only clears this token.
        /// </summary>
        public void SetEncoding(string value)
        {
            if (((SecurityProvider) this).GetLength(value) > 0 && ((SecurityProvider) this).GetLength(this.GetActiveThread()) > 0)
            {
                this.SetFilesPageToken("");
            }

            changesPageToken.SetText(value);
        }

        /// <summary>
        /// Returns the page token for the next SearchInFolders call; empty means the next search
        /// starts from the first page.
        /// </summary>
        public string GetSyncLock()
        {
            return searchPageToken.GetText();
        }

        public void SetSearchPageToken(string value)
        {
            searchPageToken.SetText(value);
        }

        /// <summary>
        /// Returns the live changes list; ListChanges clears or appends to this same object.
        /// </summary>
        public ObjectList CleanSession()
        {
            return changes;
        }

        /// <summary>
        /// Returns the live searchResources list filled by SearchInFolders.
        /// </summary>
        public ObjectList IsPlatformSecurityEnabled()
        {
            return searchResources;
        }

        /// <summary>
        /// Returns the current ListResourcesMode (0, 1 or 2).
        /// </summary>
        public int GetConfiguration()
        {
            return this.listResourcesMode;
        }

        /// <summary>
        /// Only 0, 1 and 2 are accepted; anything else throws code 202 and leaves the old mode in
        /// place.
        /// </summary>
        public void SetListResourcesMode(int value)
        {
            if (value < 0 || value > 2)
            {
                throw new PgpException(202, "ListResourcesMode must be set to 0, 1, or 2.");
            }

            this.listResourcesMode = value;
        }

        /// <summary>
        /// Returns the current ListResourcesScope (0 to 3).
        /// </summary>
        public int IsReady()
        {
            return listResourcesScope;
        }

        /// <summary>
        /// Only 0 to 3 are accepted; 2 is checked later against SharedDriveId when a listing runs.
        /// </summary>
        public void SetListResourcesScope(int value)
        {
            if (value < 0 || value > 3)
            {
                throw new PgpException(202, "ListResourcesScope must be set to 0, 1, 2, or 3.");
            }

            listResourcesScope = value;
        }

        public int GetDataStream()
        {
            return maxPermissionResults;
        }

        /// <summary>
        /// The check groups as (value != -1 &amp;&amp; value &lt; 1) || value &gt; 100: -1 passes,
        /// 0 makes the first part true and throws, 50 passes, 101 throws.
        /// </summary>
        public void SetDelay(int value)
        {
            if (value != -1 && value < 1 || value > 100)
            {
                throw new PgpException(202, "Valid values for MaxPermissionResults are -1 or 1-100 (inclusive).");
            }

            maxPermissionResults = value;
        }

        public int IsLegacyPlatformSecurity()
        {
            return maxResults;
        }

        /// <summary>
        /// Same check with an upper bound of 1000, e.g. -1 and 1000 pass while 0 and 1001 throw;
        /// the value is shared by ListChanges and both file listings.
        /// </summary>
        public void SetProgressStep(int value)
        {
            if (value != -1 && value < 1 || value > 1000)
            {
                throw new PgpException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
            }

            maxResults = value;
        }

        public int GetCharsetModeValue()
        {
            return this.maxSharedDriveResults;
        }

        /// <summary>
        /// Validates and stores the page-size limit used by ListSharedDrives, with the same -1 or 1
        /// to 100 rule.
        /// </summary>
        public void IntToString(int value)
        {
            if (value != -1 && value < 1 || value > 100)
            {
                throw new PgpException(202, "Valid values for MaxSharedDriveResults are -1 or 1-100 (inclusive).");
            }

            this.maxSharedDriveResults = value;
        }

        /// <summary>
        /// Returns startPageToken, the token ListChanges falls back to when no changes page token
        /// is set.
        /// </summary>
        public string GetActiveThread()
        {
            return startPageToken.GetText();
        }

        /// <summary>
        /// Mirror of SetEncoding: a non-empty value clears a non-empty changesPageToken first, so
        /// after FetchStartPageToken or a newStartPageToken response the next ListChanges starts
        /// from this token.
        /// </summary>
        public void SetFilesPageToken(string value)
        {
            if (((SecurityProvider) this).GetLength(value) > 0 && ((SecurityProvider) this).GetLength(GetState()) > 0)
            {
                SetEncoding("");
            }

            startPageToken.SetText(value);
        }

        /// <summary>
        /// Returns the token ListPermissions will send; empty after the last page or after a
        /// single-permission fetch.
        /// </summary>
        public string OpenRecordFile()
        {
            return permissionsPageToken.GetText();
        }

        public void SetPermissionsPageToken(string value)
        {
            permissionsPageToken.SetText(value);
        }

        /// <summary>
        /// Returns the live permissions list; callers can add PermissionResource entries with a
        /// non-zero kind for ApplyPermissions, while entries read from the server carry kind 0 and
        /// are skipped.
        /// </summary>
        public ObjectList GetPermissions()
        {
            return permissions;
        }

        /// <summary>
        /// Returns the live list of extra query parameters that AddExtraQuery appends to.
        /// </summary>
        public ObjectList GetExtraQueryClauses()
        {
            return extraQueryClauses;
        }

        /// <summary>
        /// Returns the current uploadData bytes, which after an export or media download hold the
        /// received content when no other target was given.
        /// </summary>
        public byte[] GetUploadBytes()
        {
            return uploadData.GetBytes();
        }

        public void SetUploadBytes(byte[] value)
        {
            uploadData.SetData(value);
        }

        public string GetDrivePageToken()
        {
            return resourcesPageToken.GetText();
        }

        /// <summary>
        /// Sets the page token the next ListFiles call sends.
        /// </summary>
        public void SetRangeSpec(string value)
        {
            resourcesPageToken.SetText(value);
        }

        public ObjectList GetResources()
        {
            return resources;
        }

        public string GetResumeUrl()
        {
            return resumeUrl.GetText();
        }

        /// <summary>
        /// Sets resumeUrl, which UploadResource needs before it can resume a chunked upload with
        /// StartByte above zero.
        /// </summary>
        public void PassThrough(string value)
        {
            resumeUrl.SetText(value);
        }

        public string GetSharedDriveId()
        {
            return sharedDriveId.GetText();
        }

        /// <summary>
        /// Sets the drive id used by ListChanges, FetchStartPageToken and scope-2 listings.
        /// </summary>
        public void SetSharedDriveId(string value)
        {
            sharedDriveId.SetText(value);
        }

        public string GetSharedDrivesPageToken()
        {
            return sharedDrivesPageToken.GetText();
        }

        public void SetSharedDrivesPageToken(string value)
        {
            sharedDrivesPageToken.SetText(value);
        }

        public ObjectList GetSharedDrives()
        {
            return sharedDrives;
        }

        /// <summary>
        /// The base state is reset first, then this class's own fields and lists, so nothing from a
        /// prior call leaks into the next.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            InitializeState();
        }

        /// <summary>
        /// Handles named settings: with no value the current value is returned as text, otherwise
        /// the value is stored and "" is returned; names not matched here go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("ClientCreatedTime"))
            {
                if (property.IsValueless())
                {
                    return clientCreatedTime.GetText();
                }

                // Stored as given; WriteFileMetadata, folder creation, CopyFile and UpdateParents
                // write it only when non-empty.
                clientCreatedTime.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("ClientModifiedTime"))
            {
                if (property.IsValueless())
                {
                    return clientModifiedTime.GetText();
                }

                clientModifiedTime.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("DocsExportFormat"))
            {
                if (property.IsValueless())
                {
                    return docsExportFormat.GetText();
                }

                // Not checked here; a bad value surfaces only when ResolveExportFormat throws
                // during a download or a NormalizedFileName read.
                docsExportFormat.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("DrawingsExportFormat"))
            {
                if (property.IsValueless())
                {
                    return drawingsExportFormat.GetText();
                }

                drawingsExportFormat.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("HostName"))
            {
                if (property.IsValueless())
                {
                    return hostName.GetText();
                }

                hostName.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("IconLink") && property.IsValueless())
            {
                int index = property.GetIndex();
                // The index must point into the current resources list, so these indexed reads
                // reflect the most recent ListFiles or LoadFileList.
                if (index < 0 || index >= resources.GetCount())
                {
                    throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
                }

                return ((FileResource) resources.Get(index)).GetIconLink();
            }
            else if (property.IsNamed("IncludeFolderProperties"))
            {
                if (property.IsValueless())
                {
                    if (!includeFolderProperties)
                    {
                        return "False";
                    }
                    return "True";
                }

                includeFolderProperties = property.GetBooleanValue();
            }
            else if (property.IsNamed("IncludeItemsFromAllDrives"))
            {
                if (property.IsValueless())
                {
                    if (!includeItemsFromAllDrives)
                    {
                        return "False";
                    }
                    return "True";
                }

                includeItemsFromAllDrives = property.GetBooleanValue();
            }
            else if (property.IsNamed("ListResourcesMode"))
            {
                if (property.IsValueless())
                {
                    return this.GetConfiguration().ToString() ?? "";
                }

                // Routed through the setter so the same 0 to 2 range check applies to settings as
                // to direct calls.
                SetListResourcesMode(property.GetIntValue());
            }
            else if (property.IsNamed("ListResourcesScope"))
            {
                if (property.IsValueless())
                {
                    return IsReady().ToString() ?? "";
                }

                SetListResourcesScope(property.GetIntValue());
            }
            else if (property.IsNamed("MaxPermissionResults"))
            {
                if (property.IsValueless())
                {
                    return GetDataStream().ToString() ?? "";
                }

                this.SetDelay(property.GetIntValue());
            }
            else if (property.IsNamed("MaxResults"))
            {
                if (property.IsValueless())
                {
                    return this.IsLegacyPlatformSecurity().ToString() ?? "";
                }

                SetProgressStep(property.GetIntValue());
            }
            else if (property.IsNamed("MaxSharedDriveResults"))
            {
                if (property.IsValueless())
                {
                    return this.GetCharsetModeValue().ToString() ?? "";
                }

                this.IntToString(property.GetIntValue());
            }
            else if (property.IsNamed("NormalizedFileName") && property.IsValueless())
            {
                int index = property.GetIndex();
                if (index < 0 || index >= resources.GetCount())
                {
                    throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
                }

                TextBuffer fileName = new TextBuffer();
                BuildNormalizedFileName((FileResource) resources.Get(index), fileName);
                return fileName.GetText();
            }
            else if (property.IsNamed("ResourceKey") && property.IsValueless())
            {
                int index = property.GetIndex();
                if (index < 0 || index >= resources.GetCount())
                {
                    throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
                }

                return ((FileResource) resources.Get(index)).GetResourceKey();
            }
            else if (property.IsNamed("SearchIncomplete") && property.IsValueless())
            {
                // bool.ToString yields "True" or "False", matching the text the other boolean
                // settings return.
                return searchIncomplete.ToString() ?? "";
            }
            else if (property.IsNamed("SharedDriveId"))
            {
                if (property.IsValueless())
                {
                    return GetSharedDriveId();
                }

                SetSharedDriveId(property.GetRawValue());
            }
            else if (property.IsNamed("SheetsExportFormat"))
            {
                if (property.IsValueless())
                {
                    return sheetsExportFormat.GetText();
                }

                sheetsExportFormat.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("SlidesExportFormat"))
            {
                if (property.IsValueless())
                {
                    return slidesExportFormat.GetText();
                }

                slidesExportFormat.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("TransferOwnership"))
            {
                if (property.IsValueless())
                {
                    if (!transferOwnership)
                    {
                        return "False";
                    }
                    return "True";
                }

                transferOwnership = property.GetBooleanValue();
            }
            else if (property.IsNamed("UseDomainAdminAccess"))
            {
                if (property.IsValueless())
                {
                    if (!useDomainAdminAccess)
                    {
                        return "False";
                    }
                    return "True";
                }

                useDomainAdminAccess = property.GetBooleanValue();
            }
            else if (property.IsNamed("IncludeAllFields"))
            {
                if (property.IsValueless())
                {
                    if (!includeAllFields)
                    {
                        return "False";
                    }
                    return "True";
                }

                includeAllFields = property.GetBooleanValue();
            }
            else
            {
                // Anything not handled here is the base class's to answer.
                return base.ApplyConfigProperty(property);
            }

            // Every setter branch returns an empty string once the value is stored.
            return "";
        }

        /// <summary>
        /// Adds parents only, by passing an empty remove list to UpdateParents; an empty parentIds
        /// makes the call send nothing.
        /// </summary>
        public void AddParent(string resourceId, string parentIds)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            UpdateParents(resourceId, "", parentIds);
        }

        /// <summary>
        /// The entry stays in extraQueryClauses until Reset, so it is attached to every later
        /// request; entries named q are AND-merged into the single query by MergeQueryClauses.
        /// </summary>
        public void AddExtraQuery(string name, string value)
        {
            AddHeader(extraQueryClauses, name, value, false);
        }

        /// <summary>
        /// Creates a permission on the given file, folder or drive: an email is required, so only
        /// grantee codes 0 and 1 are accepted, and role 3 is refused along with anything outside 0
        /// to 5.
        /// </summary>
        public string CreatePermission(string driveId, int role, int granteeType, string email)
        {
            this.CheckNotEmptyOrThrow(driveId, "Must specify a shared drive Id when calling this method.", true);
            CheckNotEmpty(email, "Must specify an email when calling this method.");
            if (role < 0 || role > 5 || role == 3)
            {
                throw new PgpException(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
            }

            if (granteeType < 0 || granteeType > 1)
            {
                throw new PgpException(202, "Invalid permission type, must be 0 or 1.");
            }

            PermissionResource permission = new PermissionResource();
            permission.SetRole(role);
            permission.SetGranteeType(granteeType);
            permission.SetEmail(email);
            // Kind 1 makes SendPermissionRequest post to the permissions collection without an id
            // in the path and store the new id on the object.
            permission.SetKind(1);
            this.SendPermissionRequest(driveId, permission);
            // The response is read once more through ApplyConfig(wN) and
            // base.IsLegacyPlatformSecurity() is returned to the caller.
            this.ApplyConfig(wN);
            return base.IsLegacyPlatformSecurity();
        }

        /// <summary>
        /// Copies a resource via POST-style action 2 to files/{id}/copy; the body carries the new
        /// name, the optional parents list and the optional ClientModifiedTime.
        /// </summary>
        public string CopyFile(string resourceId, string newName, string parentIds)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            CheckNotEmpty(newName, "Must specify a new name when calling this method.");
            TextBuffer path = new TextBuffer();
            ValueStack parents = new ValueStack();
            path.SetText("/drive/v3/files");
            path.Append('/');
            path.AppendEncoded(resourceId);
            path.Add("/copy");
            // parentIds such as "a,b" is split into two entries; an empty string gives an empty
            // list, which WriteOptionalChildList is given as is.
            ParseValues(parentIds, ",", parents);
            AddResponseHeader("supportsAllDrives", "true");
            this.UpdateDelayClock();
            SetupSession.WriteStartObject();
            base.WriteElement("name", newName);
            this.WriteOptionalChildList("parents", parents, 2);
            WriteElementIfPresent("modifiedTime", clientModifiedTime.GetText(), 2);
            SetupSession.WriteEndObject();
            SendRequest(path.GetText(), 2, SetupSession.GetOutputText());
            this.ApplyConfig(wN);
            return base.IsLegacyPlatformSecurity();
        }

        /// <summary>
        /// Creates a folder: the body names FolderMimeType, and parents, times and optional
        /// properties are added when present.
        /// </summary>
        public string WriteElement(string name, string parentIds)
        {
            CheckNotEmpty(name, "Must specify a name when calling this method.");
            ValueStack parents = new ValueStack();
            ParseValues(parentIds, ",", parents);
            AddResponseHeader("supportsAllDrives", "true");
            this.UpdateDelayClock();
            SetupSession.WriteStartObject();
            base.WriteElement("kind", "drive#file");
            base.WriteElement("name", name);
            base.WriteElement("mimeType", FolderMimeType);
            this.WriteOptionalChildList("parents", parents, 2);
            WriteElementIfPresent("createdTime", clientCreatedTime.GetText(), 2);
            WriteElementIfPresent("modifiedTime", clientModifiedTime.GetText(), 2);
            // With IncludeFolderProperties on and at least one loaded resource, resources[0] acts
            // as a template for the new folder's properties.
            if (includeFolderProperties && resources.GetCount() > 0)
            {
                FileResource source = (FileResource) resources.Get(0);
                // The source's time is written only when the matching Client*Time is empty, since
                // in that case the earlier write was skipped; so at most one createdTime and one
                // modifiedTime reach the body.
                WriteElementIfPresent("createdTime", clientCreatedTime.GetLength() > 0 ? "" : source.GetCreatedTime(), 2);
                WriteElementIfPresent("description", source.GetDescription(), 2);
                WriteElementIfPresent("modifiedTime", clientModifiedTime.GetLength() > 0 ? "" : source.GetModifiedTime(), 2);
                WriteElementIfPresent("starred", source.IsStarred() ? "true" : "", 4);
            }

            SetupSession.WriteEndObject();
            SendRequest("/drive/v3/files", 2, SetupSession.GetOutputText());
            this.ApplyConfig(wN);
            return base.IsLegacyPlatformSecurity();
        }

        /// <summary>
        /// Both the name and the requestId are required; requestId travels as a query parameter,
        /// not in the body.
        /// </summary>
        public string CreateSharedDrive(string name, string requestId)
        {
            CheckNotEmpty(name, "Must specify a name when calling this method.");
            CheckNotEmpty(requestId, "Must specify a non-empty request Id when calling this method.");
            AddResponseHeader("requestId", requestId);
            this.UpdateDelayClock();
            SetupSession.WriteStartObject();
            base.WriteElement("kind", "drive#drive");
            base.WriteElement("name", name);
            SetupSession.WriteEndObject();
            SendRequest("/drive/v3/drives", 2, SetupSession.GetOutputText());
            this.ApplyConfig(wN);
            return base.IsLegacyPlatformSecurity();
        }

        /// <summary>
        /// Sends action 6 to files/{id} with no body and supportsAllDrives=true; nothing is read
        /// back.
        /// </summary>
        public void DeleteFile(string resourceId)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/files");
            path.Append('/');
            path.AppendEncoded(resourceId);
            AddResponseHeader("supportsAllDrives", "true");
            SendRequest(path.GetText(), 6, "");
        }

        /// <summary>
        /// Same pattern as DeleteFile but on the drives collection and without supportsAllDrives.
        /// </summary>
        public void DeleteSharedDrive(string driveId)
        {
            this.CheckNotEmptyOrThrow(driveId, "Must specify a shared drive Id when calling this method.", true);
            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/drives");
            path.Append('/');
            path.AppendEncoded(driveId);
            SendRequest(path.GetText(), 6, "");
        }

        /// <summary>
        /// Downloads a file's content: metadata is loaded first to reject folders and learn the
        /// MIME type and size, then Google-native types are exported and other types are fetched as
        /// raw media.
        /// </summary>
        public void CompareOrdinal(string resourceId, string exportMimeType)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            FileResource file = new FileResource();
            // Fields "*" is needed so that mimeType and size are present in the loaded metadata.
            this.LoadFile(resourceId, "*", file);
            if (file.GetResourceType() == 1)
            {
                throw new PgpException(TransferBase.IsFolderError, "The specified resource is a folder and cannot be downloaded.");
            }

            TextBuffer mimeType = new TextBuffer();
            TextBuffer extension = new TextBuffer();
            mimeType.SetText(exportMimeType);
            // An explicit export MIME type skips the lookup and leaves extension empty, so the
            // local path is then left unchanged.
            if (mimeType.GetLength() == 0)
            {
                mimeType.SetText(file.GetMimeType());
                ResolveExportFormat(mimeType, extension);
            }

            if (mimeType.GetLength() > 0)
            {
                // The comparison is case-insensitive by upper-casing both sides: local path
                // "report" with ".docx" becomes "report.docx", while "REPORT.DOCX" is kept.
                if (LocalPath2.Length() > 0 && extension.GetLength() > 0)
                {
                    TextBuffer localPath = new TextBuffer();
                    TextBuffer expectedExtension = new TextBuffer();
                    localPath.SetText(LocalPath2.GetValue());
                    expectedExtension.Assign(extension);
                    localPath.ToUpperCase();
                    expectedExtension.ToUpperCase();
                    if (!localPath.EndsWith(expectedExtension.GetText()))
                    {
                        LocalPath2.Append(extension.GetText());
                        // ProcessItem is called on LocalPath2 only when the extension was actually
                        // appended.
                        ProcessItem(LocalPath2);
                    }
                }

                ExportFile(resourceId, mimeType.GetText());
            }
            else
            {
                // No export format applies (ordinary uploaded file), so the stored bytes are
                // fetched, using the size from the metadata.
                DownloadMedia(resourceId, file.GetSize());
            }
        }

        /// <summary>
        /// Empties the trash with action 6 on files/trash and no body.
        /// </summary>
        public void EmptyTrash()
        {
            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/files");
            path.Add("/trash");
            SendRequest(path.GetText(), 6, "");
        }

        /// <summary>
        /// Reads account information from the about endpoint into the shared about object.
        /// </summary>
        public void FetchAbout()
        {
            if (includeAllFields)
            {
                AddResponseHeader("fields", "*");
            }

            SendRequest("/drive/v3/about", 1, "");
            // Clearing happens only after the request returned, so a failed request leaves the
            // previous values in place; fields missing from the response then stay at their
            // cleared defaults.
            about.Clear();
            if (ParseIntLenient("/json/canCreateDrives"))
            {
                about.SetCanCreateDrives(GetResponseState());
            }

            if (ParseIntLenient("/json/storageQuota/usageInDrive"))
            {
                about.SetMaxUploadSize(GetLongValue());
            }

            if (ParseIntLenient("/json/user/emailAddress"))
            {
                about.SetUserEmail(base.IsLegacyPlatformSecurity());
            }

            if (ParseIntLenient("/json/user/displayName"))
            {
                about.SetUserName(base.IsLegacyPlatformSecurity());
            }

            if (ParseIntLenient("/json/user/permissionId"))
            {
                about.SetPermissionId(base.IsLegacyPlatformSecurity());
            }

            if (ParseIntLenient("/json/storageQuota/limit"))
            {
                about.SetStorageLimit(GetLongValue());
            }

            if (ParseIntLenient("/json/storageQuota/usage"))
            {
                about.SetStorageUsage(GetLongValue());
            }

            if (ParseIntLenient("/json/storageQuota/usageInDriveTrash"))
            {
                about.SetStorageUsageInTrash(GetLongValue());
            }
        }

        /// <summary>
        /// Asks the changes endpoint for a start token, limited to SharedDriveId when that is set.
        /// </summary>
        public void FetchStartPageToken()
        {
            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/changes");
            path.Add("/startPageToken");
            AddResponseHeader("supportsAllDrives", "true");
            AddResponseHeaderIfSet(DriveIdParam, sharedDriveId.GetText());
            SendRequest(path.GetText(), 1, "");
            this.ApplyConfig("/json/startPageToken");
            // Stored through SetFilesPageToken, which also clears any changesPageToken, so the
            // next ListChanges begins at this fresh token.
            this.SetFilesPageToken(base.IsLegacyPlatformSecurity());
        }

        /// <summary>
        /// Despite its name this sends action 1 to files/{id}/permissions/{permissionId} with no
        /// body, then makes the returned permission the only entry in permissions and clears the
        /// permissions page token.
        /// </summary>
        public void UpdatePermission(string resourceId, string permissionId)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
            this.CheckNotEmptyOrThrow(permissionId, "Must specify a permission Id when calling this method.", true);
            TextBuffer path = new TextBuffer();
            PermissionResource permission = new PermissionResource();
            path.SetText("/drive/v3/files");
            path.Append('/');
            path.AppendEncoded(resourceId);
            path.Add("/permissions/");
            path.AppendEncoded(permissionId);
            AddResponseHeader("supportsAllDrives", "true");
            if (includeAllFields)
            {
                AddResponseHeader("fields", "*");
            }

            AddResponseHeaderIf(useDomainAdminAccess, "useDomainAdminAccess", "true");
            SendRequest(path.GetText(), 1, "");
            ReadPermission("/json", permission);
            permissions.Clear();
            SetPermissionsPageToken("");
            permissions.Add(permission);
            // Raised once for the single permission, the same callback ListPermissions raises per
            // item.
            OnTransferStarted(permission.GetId(), permission.GetRole(), permission.GetGranteeType(), permission.GetEmail(), permission.GetDomain(), permission.IsAllowFileDiscovery());
        }

        /// <summary>
        /// Loads full metadata for each id in a comma-separated list and replaces resources with
        /// the results in the same order; an empty list leaves resources empty.
        /// </summary>
        public void LoadFileList(string resourceIds)
        {
            ValueStack ids = new ValueStack();
            ParseValues(resourceIds, ",", ids);
            try
            {
                // All loads finish into a temporary list first, so a failure on any id throws
                // before resources or resourcesPageToken is touched.
                ObjectList loaded = new ObjectList();
                for (int index = 0; index < ids.Count(); index++)
                {
                    FileResource file = new FileResource();
                    this.LoadFile(ids.ItemAsText(index), "*", file);
                    loaded.Add(file);
                }

                resources.Clear();
                // The list now holds exactly the requested items, so no page token can continue
                // it.
                SetRangeSpec("");
                for (int index = 0; index < loaded.GetCount(); index++)
                {
                    FileResource file = (FileResource) loaded.Get(index);
                    resources.Add(file);
                    ForwardNormalizedName(file.GetId(), file.GetName(), file.GetParentIds(), file.GetDescription(), file.GetResourceType(), file.GetMimeType(), file.GetCreatedTime(), file.GetModifiedTime(), file.GetSize(), file.IsTrashed());
                }
            }
            finally
            {
                // Runs even when a load throws, so the transfer state is reset for the next call.
                this.ResetAfterTransfer();
            }
        }

        /// <summary>
        /// Fetches one shared drive and makes it the only entry in sharedDrives, clearing the
        /// drives page token.
        /// </summary>
        public void GetSharedDrive(string driveId)
        {
            this.CheckNotEmptyOrThrow(driveId, "Must specify a shared drive Id when calling this method.", true);
            TextBuffer path = new TextBuffer();
            SharedDriveResource drive = new SharedDriveResource();
            path.SetText("/drive/v3/drives");
            path.Append('/');
            path.AppendEncoded(driveId);
            if (includeAllFields)
            {
                AddResponseHeader("fields", "*");
            }

            AddResponseHeaderIf(useDomainAdminAccess, "useDomainAdminAccess", "true");
            SendRequest(path.GetText(), 1, "");
            ReadSharedDrive("/json", drive);
            sharedDrives.Clear();
            this.SetSharedDrivesPageToken("");
            sharedDrives.Add(drive);
            this.OnFileListed(drive.GetId(), drive.GetName(), drive.GetCreatedTime(), drive.IsHidden(), drive.GetCapabilities(), drive.GetRestrictions());
        }

        public void ResumeUpload()
        {
            CheckNotEmpty(resumeUrl.GetText(), "ResumeURL must be set before calling this method.");
            int savedFollowRedirects = this.GetFollowRedirects();
            TextBuffer savedHeaders = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            savedHeaders.SetText(GetOtherHeaders());
            headers.Add("Content-Length: 0\r\n");
            headers.Add("Content-Range: bytes */*\r\n");
            // Redirects must stay off so the session's status reply reaches this code instead of
            // being followed.
            SetFollowRedirects(0);
            this.SetOtherHeaders(headers.GetText());

            try
            {
                absoluteUrlRequest = true;
                SendRequest(resumeUrl.GetText(), 5, "");
            }
            catch (PgpException)
            {
                // The status reply arrives as an exception; CheckResumeOffset returns 0 when it
                // could read a Range from a 308 reply, and only then is the exception swallowed.
                if (CheckResumeOffset() > 0)
                {
                    throw;
                }
            }
            finally
            {
                // Restores the caller's redirect setting and headers whether or not the request
                // succeeded.
                SetFollowRedirects(savedFollowRedirects);
                this.SetOtherHeaders(savedHeaders.GetText());
                absoluteUrlRequest = false;
            }
        }

        /// <summary>
        /// Fetches one page of changes; with no token of either kind a start token is obtained
        /// first.
        /// </summary>
        public void ListChanges()
        {
            if (changesPageToken.GetLength() == 0 && startPageToken.GetLength() == 0)
            {
                FetchStartPageToken();
            }

            // changesPageToken wins when both are set, though the setters normally keep only one
            // non-empty.
            AddResponseHeader("pageToken", changesPageToken.GetLength() > 0 ? changesPageToken.GetText() : startPageToken.GetText());
            AddResponseHeader("supportsAllDrives", "true");
            if (includeItemsFromAllDrives)
            {
                AddResponseHeader(GoogleDriveClient.IncludeItemsFromAllDrivesParam, "true");
                AddResponseHeaderIfSet(DriveIdParam, sharedDriveId.GetText());
            }

            // With MaxResults at -1 no pageSize is sent.
            AddResponseIntHeaderIf(!(maxResults == -1), "pageSize", maxResults);
            SendRequest("/drive/v3/changes", 1, "");
            // A fresh start (no changes token) or AccumulatePages off replaces the list; otherwise
            // the page is appended.
            if (!AccumulatePages || changesPageToken.GetLength() == 0)
            {
                changes.Clear();
            }

            ReadChanges();
            // nextPageToken means more pages follow and becomes changesPageToken (clearing
            // startPageToken); otherwise newStartPageToken becomes startPageToken (clearing
            // changesPageToken) for polling later changes.
            if (ParseIntLenient(JsonNextPageTokenPath))
            {
                SetEncoding(base.IsLegacyPlatformSecurity());
            }
            else if (ParseIntLenient("/json/newStartPageToken"))
            {
                this.SetFilesPageToken(base.IsLegacyPlatformSecurity());
            }
        }

        /// <summary>
        /// Lists resources that are children of any of the given folders, storing them in
        /// searchResources.
        /// </summary>
        public void SearchInFolders(string folderIds)
        {
            ValueStack ids = new ValueStack();
            ParseValues(folderIds, ",", ids);
            if (ids.Count() == 0)
            {
                throw new PgpException(604, "Must supply at least one folder Id when calling this method.");
            }

            // "A,B" becomes "'A' in parents or 'B' in parents"; MergeQueryClauses later wraps it
            // in parentheses so the OR stays grouped when ANDed with other clauses.
            TextBuffer query = new TextBuffer();
            for (int index = 0; index < ids.Count(); index++)
            {
                if (index > 0)
                {
                    query.Add(" or ");
                }

                query.Append('\'');
                query.Add(ids.ItemAsText(index));
                query.Add("' in parents");
            }

            AddHeader(ResponseHeaders, "q", query.GetText(), true);
            ListResourcesInternal(true);
        }

        /// <summary>
        /// Loads the resource's parents field only, then replaces resources with full metadata for
        /// each parent through LoadFileList.
        /// </summary>
        public void LoadParents(string resourceId)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            FileResource file = new FileResource();
            try
            {
                // verboseLogging stays true across both requests so SendBytes does not call
                // GetEncodeUrl after each one; GetEncodeUrl is called once here instead, and the
                // finally block turns the flag off again.
                verboseLogging = true;
                GetEncodeUrl();
                this.LoadFile(resourceId, "parents", file);
                this.LoadFileList(file.GetParentIds());
            }
            finally
            {
                verboseLogging = false;
            }
        }

        /// <summary>
        /// Fetches one page of permissions for a file, folder or shared drive.
        /// </summary>
        public void ListPermissions(string resourceId)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/files");
            path.Append('/');
            path.AppendEncoded(resourceId);
            path.Add("/permissions");
            AddResponseHeader("supportsAllDrives", "true");
            if (includeAllFields)
            {
                AddResponseHeader("fields", "*");
            }

            AddResponseHeaderIfSet("pageToken", permissionsPageToken.GetText());
            AddResponseIntHeaderIf(!(maxPermissionResults == -1), "pageSize", maxPermissionResults);
            AddResponseHeaderIf(useDomainAdminAccess, "useDomainAdminAccess", "true");
            SendRequest(path.GetText(), 1, "");
            // Replaced on a first page or when AccumulatePages is off, appended otherwise.
            if (!AccumulatePages || permissionsPageToken.GetLength() == 0)
            {
                permissions.Clear();
            }

            ReadPermissions();
            // The token is overwritten every time, empty when no nextPageToken came back, so an
            // empty token after a call means the last page was reached.
            SetPermissionsPageToken(ParseIntLenient(JsonNextPageTokenPath) ? base.IsLegacyPlatformSecurity() : "");
        }

        /// <summary>
        /// Lists resources into the resources list using resourcesPageToken.
        /// </summary>
        public void ListFiles()
        {
            ListResourcesInternal(false);
        }

        /// <summary>
        /// Fetches one page of shared drives with the same token and append rules as
        /// ListPermissions.
        /// </summary>
        public void ListSharedDrives()
        {
            if (includeAllFields)
            {
                AddResponseHeader("fields", "*");
            }

            AddResponseHeaderIfSet("pageToken", sharedDrivesPageToken.GetText());
            AddResponseIntHeaderIf(!(this.maxSharedDriveResults == -1), "pageSize", this.maxSharedDriveResults);
            AddResponseHeaderIf(useDomainAdminAccess, "useDomainAdminAccess", "true");
            SendRequest("/drive/v3/drives", 1, "");
            if (!AccumulatePages || sharedDrivesPageToken.GetLength() == 0)
            {
                sharedDrives.Clear();
            }

            ReadSharedDrives();
            this.SetSharedDrivesPageToken(ParseIntLenient(JsonNextPageTokenPath) ? base.IsLegacyPlatformSecurity() : "");
        }

        /// <summary>
        /// Moves a resource by reading its current parents and sending one request that removes all
        /// of them and adds the given ones.
        /// </summary>
        public void MoveFile(string resourceId, string parentIds)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            FileResource file = new FileResource();
            try
            {
                verboseLogging = true;
                GetEncodeUrl();
                this.LoadFile(resourceId, "parents", file);
                UpdateParents(resourceId, file.GetParentIds(), parentIds);
            }
            finally
            {
                verboseLogging = false;
            }
        }

        /// <summary>
        /// Removes the listed parents only, by passing them as the remove list with nothing to add.
        /// </summary>
        public void AddRequestHeader(string resourceId, string parentIds)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            UpdateParents(resourceId, parentIds, "");
        }

        /// <summary>
        /// Despite its name this sends the permission with kind 3, which SendPermissionRequest
        /// turns into an action-6 request on files/{driveId}/permissions/{permissionId} with no
        /// body.
        /// </summary>
        public void AddSharedDriveMember(string driveId, string permissionId)
        {
            this.CheckNotEmptyOrThrow(driveId, "Must specify a shared drive Id when calling this method.", true);
            this.CheckNotEmptyOrThrow(permissionId, "Must specify a permission Id when calling this method.", true);
            PermissionResource permission = new PermissionResource();
            permission.SetId(permissionId);
            permission.SetKind(3);
            this.SendPermissionRequest(driveId, permission);
        }

        public void UntrashFile(string resourceId)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            SetTrashed(resourceId, false);
        }

        /// <summary>
        /// Sends a caller-built request under /drive/v3; the method name must parse to one of six
        /// action codes, and the path must not be empty.
        /// </summary>
        public void SendRawRequest(string httpMethod, string requestPath, string body)
        {
            int action = base.ParseHttpAction(httpMethod, 1);
            switch (action)
            {
                case 1: case 3: case 2: case 5: case 7: case 6:
                    break;
                default:
                    throw new PgpException(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
            }

            if (((SecurityProvider) this).GetLength(requestPath) == 0)
            {
                throw new PgpException(202, "RequestPath must not be empty.");
            }

            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3");
            // "files/abc" and "/files/abc" both become "/drive/v3/files/abc".
            if (requestPath[0] != '/')
            {
                path.Append('/');
            }

            path.Add(requestPath);
            // The transfer is started, sent and finished explicitly here, and FinishTransfer
            // receives uploadData as its buffer.
            StartTransferInternal(false, -1, false);
            SendRequestInternal(path.GetText(), action, body, false);
            FinishTransfer(uploadData, false);
            // Only when GetAbsoluteTimeout() is true is the response text read and passed to
            // HandleResponseBody.
            if (GetAbsoluteTimeout())
            {
                TextBuffer response = new TextBuffer();
                ReadResponseText(response);
                HandleResponseBody(response);
            }
        }

        /// <summary>
        /// Hides or unhides a shared drive with action 2 on drives/{id}/hide or /unhide and an
        /// empty body.
        /// </summary>
        public void SetSharedDriveHidden(string driveId, bool hidden)
        {
            this.CheckNotEmptyOrThrow(driveId, "Must specify a shared drive Id when calling this method.", true);
            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/drives");
            path.Append('/');
            path.AppendEncoded(driveId);
            path.Add(hidden ? "/hide" : "/unhide");
            SendRequest(path.GetText(), 2, "");
        }

        public void TrashFile(string resourceId)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            SetTrashed(resourceId, true);
        }

        /// <summary>
        /// Sends each entry in permissions to the resource in list order, skipping those with kind
        /// 0; each sent entry is reset to kind 0, so a second call after success sends nothing.
        /// </summary>
        public void ApplyPermissions(string resourceId)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            GetEncodeUrl();
            verboseLogging = true;
            for (int index = 0; index < permissions.GetCount(); index++)
            {
                PermissionResource permission = (PermissionResource) permissions.Get(index);
                try
                {
                    this.SendPermissionRequest(resourceId, permission);
                }
                catch (System.Exception error)
                {
                    // Turns the flag off before wrapping, then rethrows with the original error
                    // code and a message naming the index, e.g. "...Permission item at index 2:
                    // <original message>".
                    verboseLogging = false;
                    TextBuffer message = new TextBuffer();
                    message.SetText("The following error occurred while processing the Permission item at index ");
                    message.Append(index);
                    message.Add(": ");
                    message.Add(PgpException.GetMessage(error));
                    throw new PgpException(PgpException.GetExceptionCode(error), message.GetText());
                }
            }

            verboseLogging = false;
        }

        /// <summary>
        /// Resends a loaded resource's metadata (name, description, times, starred, trashed) as an
        /// update; if uploadData holds bytes its content is uploaded too.
        /// </summary>
        public void RefreshResource(string resourceId)
        {
            this.CheckNotEmptyOrThrow(resourceId, "Must specify a resource Id when calling this method.", true);
            // The id must match an entry in resources, so a ListFiles or LoadFileList must have
            // loaded it first.
            FileResource file = FindResourceById(resourceId);
            if (file == null)
            {
                TextBuffer message = new TextBuffer();
                message.SetText("Could not find an item in the Resource");
                message.Add("s collection property");
                message.Add(" with the specified resource Id.");
                throw new PgpException(604, message.GetText());
            }

            this.UploadResource("", "", file, true);
        }

        /// <summary>
        /// Renames a shared drive and/or turns restriction flags on and off in one request with
        /// action 7.
        /// </summary>
        public void UpdateSharedDriveRestrictions(string driveId, string name, int setRestrictions, int unsetRestrictions)
        {
            this.CheckNotEmptyOrThrow(driveId, "Must specify a shared drive Id when calling this method.", true);
            // With no name and no flags there is nothing to change, so no request is made.
            if (((SecurityProvider) this).GetLength(name) == 0 && setRestrictions == 0 && unsetRestrictions == 0)
            {
                return;
            }

            // Any bit outside the four restriction flags is rejected before a request is built.
            if ((setRestrictions | GoogleDriveClient.RestrictionMask) != GoogleDriveClient.RestrictionMask)
            {
                throw new PgpException(202, "Invalid flag present in SetRestrictions value.");
            }

            if ((unsetRestrictions | GoogleDriveClient.RestrictionMask) != GoogleDriveClient.RestrictionMask)
            {
                throw new PgpException(202, "Invalid flag present in UnsetRestrictions value.");
            }

            // A flag may not be both set and unset; 2 and 2 would throw here.
            if ((setRestrictions & unsetRestrictions) != 0)
            {
                throw new PgpException(202, "No flag may be present in both SetRestrictions and UnsetRestrictions.");
            }

            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/drives");
            path.Append('/');
            path.AppendEncoded(driveId);
            AddResponseHeaderIf(useDomainAdminAccess, "useDomainAdminAccess", "true");
            this.UpdateDelayClock();
            SetupSession.WriteStartObject();
            WriteElementIfPresent("name", name, 2);
            if (setRestrictions != 0 || unsetRestrictions != 0)
            {
                SetupSession.WritePropertyName("restrictions");
                SetupSession.WriteStartObject();
                // Only flags named in either mask are written, true when in setRestrictions:
                // set=2, unset=8 gives changed=10 and writes copyRequiresWriterPermission=true and
                // driveMembersOnly=false.
                int changed = setRestrictions | unsetRestrictions;
                if (HasFlag(changed, RestrictionAdminManaged))
                {
                    WriteBoolean("adminManagedRestrictions", HasFlag(setRestrictions, RestrictionAdminManaged));
                }

                if (HasFlag(changed, GoogleDriveClient.RestrictionCopyRequiresWriter))
                {
                    WriteBoolean("copyRequiresWriterPermission", HasFlag(setRestrictions, GoogleDriveClient.RestrictionCopyRequiresWriter));
                }

                if (HasFlag(changed, GoogleDriveClient.RestrictionDomainUsersOnly))
                {
                    WriteBoolean("domainUsersOnly", HasFlag(setRestrictions, GoogleDriveClient.RestrictionDomainUsersOnly));
                }

                if (HasFlag(changed, GoogleDriveClient.RestrictionDriveMembersOnly))
                {
                    WriteBoolean("driveMembersOnly", HasFlag(setRestrictions, GoogleDriveClient.RestrictionDriveMembersOnly));
                }

                SetupSession.WriteEndObject();
            }

            SetupSession.WriteEndObject();
            SendRequest(path.GetText(), 7, SetupSession.GetOutputText());
        }

        /// <summary>
        /// Changes one permission's role via kind 2, which SendPermissionRequest sends with action
        /// 7 and a body holding only the role; role 3 and values outside 0 to 5 are refused.
        /// </summary>
        public void UpdatePermissionRole(string driveId, string permissionId, int role)
        {
            this.CheckNotEmptyOrThrow(driveId, "Must specify a shared drive Id when calling this method.", true);
            this.CheckNotEmptyOrThrow(permissionId, "Must specify a permission Id when calling this method.", true);
            if (role < 0 || role > 5 || role == 3)
            {
                throw new PgpException(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
            }

            PermissionResource permission = new PermissionResource();
            permission.SetId(permissionId);
            permission.SetRole(role);
            permission.SetKind(2);
            this.SendPermissionRequest(driveId, permission);
        }

        /// <summary>
        /// Creates a new resource named fileName, using resources[0], when there is one, as a
        /// template for its metadata; content comes from uploadData or the configured source.
        /// </summary>
        public string UploadFile(string fileName, string mimeType)
        {
            CheckNotEmpty(fileName, "Must specify a file name to use as the new resource name when calling this method.");
            FileResource file = resources.GetCount() > 0 ? (FileResource) resources.Get(0) : null;
            this.UploadResource(fileName, mimeType, file, false);
            this.ApplyConfig(wN);
            if (file != null)
            {
                // The template resource takes the new id, so it then refers to the created
                // resource.
                file.SetId(base.IsLegacyPlatformSecurity());
            }

            return base.IsLegacyPlatformSecurity();
        }

        /// <summary>
        /// Turns a PermissionResource into one request according to its kind: 0 does nothing, 1
        /// creates it, 2 changes its role, 3 and above send action 6 to its id.
        /// </summary>
        private void SendPermissionRequest(string resourceId, PermissionResource permission)
        {
            int operation = permission.GetKind();
            if (operation == 0)
            {
                return;
            }

            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/files");
            path.Append('/');
            path.AppendEncoded(resourceId);
            path.Add("/permissions");
            // Kinds 2 and above address an existing permission, so its id is appended to the path.
            if (operation >= 2)
            {
                path.Append('/');
                path.AppendEncoded(permission.GetId());
            }

            AddResponseHeader("supportsAllDrives", "true");
            AddResponseHeaderIf(useDomainAdminAccess, "useDomainAdminAccess", "true");
            this.UpdateDelayClock();
            int action;
            // Only create and role change carry a body; transferOwnership is added as a parameter
            // just for those.
            if (operation == 1 || operation == 2)
            {
                AddResponseHeaderIf(transferOwnership, "transferOwnership", "true");
                TextBuffer text = new TextBuffer();
                SetupSession.WriteStartObject();
                WriteRoleName(permission.GetRole(), text);
                base.WriteElement("role", text.GetText());
                if (operation == 1)
                {
                    this.WriteGranteeType(permission.GetGranteeType(), text);
                    base.WriteElement(wB, text.GetText());
                    // Grantee 0 or 1 writes emailAddress; 2 writes domain and allowFileDiscovery;
                    // 3 writes only allowFileDiscovery.
                    if (permission.GetGranteeType() <= 1)
                    {
                        base.WriteElement("emailAddress", permission.GetEmail());
                    }
                    else
                    {
                        if (permission.GetGranteeType() == 2)
                        {
                            base.WriteElement("domain", permission.GetDomain());
                        }

                        WriteBoolean("allowFileDiscovery", permission.IsAllowFileDiscovery());
                    }
                }

                SetupSession.WriteEndObject();
            }

            // Kind 2 maps to action 7, kind 1 to action 2, and every other kind to action 6.
            action = operation == 2 ? 7 : operation == 1 ? 2 : 6;
            SendRequest(path.GetText(), action, SetupSession.GetOutputText());
            // Marks the entry as sent so ApplyPermissions will not send it again.
            permission.SetKind(0);
            if (operation == 1)
            {
                // For a create, the id of the new permission is read from the response and stored
                // on the object.
                this.ApplyConfig(wN);
                permission.SetId(base.IsLegacyPlatformSecurity());
            }
        }

        /// <summary>
        /// Writes the JSON body used for uploads and metadata updates; fields come from the
        /// optional template file plus the Client*Time overrides.
        /// </summary>
        private void WriteFileMetadata(string name, string mimeType, FileResource file, bool update)
        {
            this.UpdateDelayClock();
            SetupSession.WriteStartObject();
            base.WriteElement("kind", "drive#file");
            base.WriteElement("name", name);
            WriteElementIfPresent("mimeType", mimeType, 2);
            if (file != null)
            {
                // copyRequiresWriterPermission is left out for folders (resource type 1).
                if (file.GetResourceType() != 1)
                {
                    WriteBoolean("copyRequiresWriterPermission", file.IsCopyRequiresWriterPermission());
                }

                WriteElementIfPresent("description", file.GetDescription(), 2);
                // The file's modifiedTime goes in only when ClientModifiedTime is empty; the
                // override itself is written near the end, so at most one modifiedTime appears.
                WriteElementIfPresent("modifiedTime", clientModifiedTime.GetLength() > 0 ? "" : file.GetModifiedTime(), 2);
                WriteBoolean("starred", file.IsStarred());
                // A new resource takes createdTime and parents from the template, while an update
                // sends trashed instead; createdTime follows the same override rule as
                // modifiedTime.
                if (!update)
                {
                    ValueStack parents = new ValueStack();
                    WriteElementIfPresent("createdTime", clientCreatedTime.GetLength() > 0 ? "" : file.GetCreatedTime(), 2);
                    ParseValues(file.GetParentIds(), ListSeparator, parents);
                    this.WriteOptionalChildList("parents", parents, 2);
                }

                if (update)
                {
                    WriteBoolean("trashed", file.IsTrashed());
                }
            }

            if (!update)
            {
                WriteElementIfPresent("createdTime", clientCreatedTime.GetText(), 2);
            }

            WriteElementIfPresent("modifiedTime", clientModifiedTime.GetText(), 2);
            SetupSession.WriteEndObject();
        }

        /// <summary>
        /// Fetches raw content with alt=media, resuming from StartByte when it is above zero.
        /// </summary>
        private void DownloadMedia(string resourceId, long size)
        {
            TextBuffer path = new TextBuffer();
            TextBuffer rangeHeaders = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            savedHeaders.SetText(this.GetOtherHeaders());
            try
            {
                path.SetText("/drive/v3/files");
                path.Append('/');
                path.AppendEncoded(resourceId);
                AddResponseHeader(GoogleDriveClient.AltParam, "media");
                AddResponseHeader(GoogleDriveClient.SupportsAllDrivesParam, "true");
                ResumeIfNeeded(true);
                // After ResumeIfNeeded(true), a StartByte of 1000 adds "Range: bytes=1000-" to the
                // existing extra headers.
                if (StartByte > 0L)
                {
                    rangeHeaders.SetText(this.GetOtherHeaders());
                    // Existing header text must end in CRLF before another header line is
                    // appended.
                    if (rangeHeaders.GetLength() > 0 && !rangeHeaders.EndsWith("\r\n"))
                    {
                        rangeHeaders.Add("\r\n");
                    }

                    rangeHeaders.Add("Range: bytes=");
                    rangeHeaders.Append(StartByte);
                    rangeHeaders.Add("-\r\n");
                    this.SetOtherHeaders(rangeHeaders.GetText());
                }

                this.StartDownloadFrom(true, size);
                SendRequestInternal(path.GetText(), 1, "", false);
            }
            finally
            {
                // The caller's headers come back in the finally block, so the Range header never
                // leaks into later requests.
                this.SetOtherHeaders(savedHeaders.GetText());
                GetPath();
            }

            FinishTransfer(uploadData, true);
        }

        /// <summary>
        /// Exports a Google-native file with two requests to files/{id}/export: one with action 3
        /// to read Content-Length, then one with action 1 that receives the content.
        /// </summary>
        private void ExportFile(string resourceId, string mimeType)
        {
            this.GetHost();
            TextBuffer path = new TextBuffer();
            try
            {
                path.SetText("/drive/v3/files");
                path.Append('/');
                path.AppendEncoded(resourceId);
                path.Add("/export");
                this.AddResponseHeader("mimeType", mimeType);
                this.AddResponseHeader(GoogleDriveClient.SupportsAllDrivesParam, "true");
                ((TransferBase) this).AddRequestHeader("Range", "bytes=0-");
                ((TransferBase) this).AddRequestHeader("Accept-Encoding", "identity");
                // Set around the first request so ResetAfterTransfer does nothing in between,
                // keeping the queued parameters and headers for the second request.
                this.exportInProgress = true;
                this.SendRequestInternal(path.GetText(), 3, "", false);
                this.exportInProgress = false;
                // The length from the first reply's Content-Length sizes the download before the
                // second request.
                this.StartDownloadFrom(false, ((SecurityProvider) this).ParseLong(this.GetHeaderValue("Content-Length")));
                this.SendRequestInternal(path.GetText(), 1, "", false);
            }
            finally
            {
                this.exportInProgress = false;
                this.GetPath();
            }

            // With no local path and no other destination, the exported bytes are copied into
            // uploadData for GetUploadBytes.
            if (this.LocalPath2.Length() == 0 && this.uploadSource == null)
            {
                this.ReadResponseBytes(this.uploadData);
            }
        }

        /// <summary>
        /// Linear, ordinal (case-sensitive) search of resources; returns the first match or null.
        /// </summary>
        protected internal FileResource FindResourceById(string resourceId)
        {
            for (int index = 0; index < resources.GetCount(); index++)
            {
                FileResource file = (FileResource) resources.Get(index);
                if (((SecurityProvider) this).CompareOrdinal(resourceId, file.GetId()) == 0)
                {
                    return file;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 1 only for exactly "drive"; every other value, including empty, gives 0.
        /// </summary>
        private int ParseChangeType(string value)
        {
            if (((SecurityProvider) this).CompareOrdinal(value, "drive") != 0)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Maps ListResourcesScope to the corpora value; anything other than 1 to 3 falls back to
        /// "user".
        /// </summary>
        private void WriteCorpora(int scope, TextBuffer target)
        {
            switch (scope)
            {
                case GoogleDriveClient.ScopeAllDrives:
                    {
                        target.SetText("allDrives");
                        return;
                    }

                case GoogleDriveClient.ScopeDrive:
                    {
                        target.SetText("drive");
                        return;
                    }

                case GoogleDriveClient.ScopeDomain:
                    {
                        target.SetText("domain");
                        return;
                    }

                default:
                    {
                        target.SetText("user");
                        return;
                    }
            }
        }

        /// <summary>
        /// Writes the resource name into fileName, appending the export extension when the MIME
        /// type maps to one and the name does not already end with it, compared case-insensitively;
        /// an empty name or MIME type leaves the name as is.
        /// </summary>
        private void BuildNormalizedFileName(FileResource file, TextBuffer fileName)
        {
            TextBuffer mimeType = new TextBuffer();
            TextBuffer extension = new TextBuffer();
            fileName.SetText(file.GetName());
            mimeType.SetText(file.GetMimeType());
            if (fileName.GetLength() > 0 && mimeType.GetLength() > 0)
            {
                // May throw when an export-format setting is invalid, so a bad setting also breaks
                // NormalizedFileName reads.
                ResolveExportFormat(mimeType, extension);
                if (mimeType.GetLength() > 0 && extension.GetLength() > 0)
                {
                    TextBuffer currentName = new TextBuffer();
                    TextBuffer expectedExtension = new TextBuffer();
                    currentName.Assign(fileName);
                    expectedExtension.Assign(extension);
                    currentName.ToUpperCase();
                    expectedExtension.ToUpperCase();
                    if (!currentName.EndsWith(expectedExtension.GetText()))
                    {
                        fileName.Add(extension.GetText());
                    }
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the API role strings; an unknown or empty string
        /// yields RoleReader.
        /// </summary>
        private int ParseRole(string value)
        {
            if (((SecurityProvider) this).CompareOrdinal(value, "organizer") == 0)
            {
                return GoogleDriveClient.RoleOrganizer;
            }

            if (((SecurityProvider) this).CompareOrdinal(value, "fileOrganizer") == 0)
            {
                return GoogleDriveClient.RoleFileOrganizer;
            }

            if (((SecurityProvider) this).CompareOrdinal(value, "owner") == 0)
            {
                return GoogleDriveClient.RoleOwner;
            }

            if (((SecurityProvider) this).CompareOrdinal(value, "writer") == 0)
            {
                return GoogleDriveClient.RoleWriter;
            }

            if (((SecurityProvider) this).CompareOrdinal(value, "commenter") == 0)
            {
                return GoogleDriveClient.RoleCommenter;
            }

            return GoogleDriveClient.RoleReader;
        }

        /// <summary>
        /// Inverse of ParseRole; any code without a case, including out-of-range values, is written
        /// as "reader".
        /// </summary>
        private void WriteRoleName(int role, TextBuffer target)
        {
            switch (role)
            {
                case GoogleDriveClient.RoleOrganizer:
                    {
                        target.SetText("organizer");
                        return;
                    }

                case GoogleDriveClient.RoleFileOrganizer:
                    {
                        target.SetText("fileOrganizer");
                        return;
                    }

                case GoogleDriveClient.RoleOwner:
                    {
                        target.SetText("owner");
                        return;
                    }

                case GoogleDriveClient.RoleWriter:
                    {
                        target.SetText("writer");
                        return;
                    }

                case GoogleDriveClient.RoleCommenter:
                    {
                        target.SetText("commenter");
                        return;
                    }

                default:
                    {
                        target.SetText("reader");
                        return;
                    }
            }
        }

        /// <summary>
        /// "anyone", "domain" and "group" map to their codes; anything else, including empty,
        /// becomes GranteeUser.
        /// </summary>
        private int ParseGranteeType(string value)
        {
            if (((SecurityProvider) this).CompareOrdinal(value, "anyone") == 0)
            {
                return GoogleDriveClient.GranteeAnyone;
            }

            if (((SecurityProvider) this).CompareOrdinal(value, "domain") == 0)
            {
                return GoogleDriveClient.GranteeDomain;
            }

            return ((SecurityProvider) this).CompareOrdinal(value, "group") == 0 ? GoogleDriveClient.GranteeGroup : GoogleDriveClient.GranteeUser;
        }

        /// <summary>
        /// Inverse of ParseGranteeType; unmatched codes are written as "user".
        /// </summary>
        private void WriteGranteeType(int granteeType, TextBuffer target)
        {
            switch (granteeType)
            {
                case GoogleDriveClient.GranteeAnyone:
                    {
                        target.SetText("anyone");
                        return;
                    }

                case GoogleDriveClient.GranteeDomain:
                    {
                        target.SetText("domain");
                        return;
                    }

                case GoogleDriveClient.GranteeGroup:
                    {
                        target.SetText("group");
                        return;
                    }

                default:
                    {
                        target.SetText("user");
                        return;
                    }
            }
        }

        /// <summary>
        /// Loads the given fields of one resource into file with verboseLogging held on for the
        /// request, and always switches it off afterwards.
        /// </summary>
        protected internal void FetchFileFields(string resourceId, string fields, FileResource file)
        {
            try
            {
                this.verboseLogging = true;
                this.GetEncodeUrl();
                this.LoadFile(resourceId, fields, file);
            }
            finally
            {
                this.verboseLogging = false;
            }
        }

        /// <summary>
        /// Shared single-resource fetch: the fields parameter is sent only when non-empty, and the
        /// response root is parsed into file.
        /// </summary>
        private void LoadFile(string resourceId, string fields, FileResource file)
        {
            TextBuffer path = new TextBuffer();
            path.SetText("/drive/v3/files");
            path.Append('/');
            path.AppendEncoded(resourceId);
            AddResponseHeaderIfSet("fields", fields);
            this.AddResponseHeader("supportsAllDrives", "true");
            this.SendRequest(path.GetText(), 1, "");
            this.ReadFile("/json", file);
        }

        /// <summary>
        /// Lists resources for ListFiles (search false) or SearchInFolders (search true); the two
        /// share parameters but keep separate page tokens and result lists.
        /// </summary>
        private void ListResourcesInternal(bool search)
        {
            // Scope 2 lists one shared drive, so a drive id is required before any request is
            // sent.
            if (listResourcesScope == 2 && sharedDriveId.GetLength() == 0)
            {
                throw new PgpException(604, "SharedDrive must be set to a valid shared drive Id when ListResourcesScope is set to 2.");
            }

            TextBuffer corpora = new TextBuffer();
            AddResponseHeader("supportsAllDrives", "true");
            WriteCorpora(listResourcesScope, corpora);
            AddResponseHeader("corpora", corpora.GetText());
            if (includeAllFields)
            {
                AddResponseHeader("fields", "*");
            }

            AddResponseHeaderIfSet("pageToken", search ? searchPageToken.GetText() : resourcesPageToken.GetText());
            AddResponseIntHeaderIf(!(maxResults == -1), "pageSize", maxResults);
            // Scopes 2 and 3 need includeItemsFromAllDrives=true whatever the setting says;
            // driveId is sent only for scope 2.
            AddResponseHeaderIf(listResourcesScope >= 2 || includeItemsFromAllDrives, GoogleDriveClient.IncludeItemsFromAllDrivesParam, "true");
            AddResponseHeaderIf(listResourcesScope == 2, DriveIdParam, sharedDriveId.GetText());
            // The folder filter is queued as another q entry and merged by MergeQueryClauses with
            // any folder query from SearchInFolders and with extra q clauses.
            if (this.listResourcesMode == 1)
            {
                AddHeader(ResponseHeaders, GoogleDriveClient.QueryParam, "mimeType != 'application/vnd.google-apps.folder'", true);
            }
            else
            {
                if (this.listResourcesMode == 2)
                {
                    AddHeader(ResponseHeaders, GoogleDriveClient.QueryParam, "mimeType = 'application/vnd.google-apps.folder'", true);
                }
            }

            SendRequest("/drive/v3/files", 1, "");
            bool searchCleared = false;
            // A search that starts over empties searchResources and skips the resources check; in
            // every other case resources is emptied unless AccumulatePages is on and
            // resourcesPageToken is set.
            if (search && (!AccumulatePages || searchPageToken.GetLength() == 0))
            {
                searchResources.Clear();
                searchCleared = true;
            }

            if (!searchCleared && (!AccumulatePages || resourcesPageToken.GetLength() == 0))
            {
                resources.Clear();
            }

            this.ReadFiles(search);
            // Each listing overwrites its own token, empty when no nextPageToken came back.
            if (search)
            {
                this.SetSearchPageToken(this.ParseIntLenient(JsonNextPageTokenPath) ? base.IsLegacyPlatformSecurity() : "");
            }
            else
            {
                this.SetRangeSpec(this.ParseIntLenient(JsonNextPageTokenPath) ? base.IsLegacyPlatformSecurity() : "");
            }

            // True only when incompleteSearch is present and true.
            searchIncomplete = ParseIntLenient("/json/incompleteSearch") && GetResponseState();
        }

        /// <summary>
        /// Adds and removes parents in one request with action 7; removeIds and addIds are
        /// comma-separated lists normalised by ParseValueString.
        /// </summary>
        private void UpdateParents(string resourceId, string removeIds, string addIds)
        {
            TextBuffer removeList = new TextBuffer();
            TextBuffer addList = new TextBuffer();
            ParseValueString(removeIds, GoogleDriveClient.ListSeparator, removeList);
            ParseValueString(addIds, GoogleDriveClient.ListSeparator, addList);
            // Nothing to add or remove, so no request is sent.
            if (removeList.GetLength() == 0 && addList.GetLength() == 0)
            {
                return;
            }

            TextBuffer path = new TextBuffer();
            path.SetText(GoogleDriveClient.FilesPath);
            path.Append('/');
            path.AppendEncoded(resourceId);
            AddResponseHeader("supportsAllDrives", "true");
            // The response is limited to id and parents, which is all this call needs.
            AddResponseHeader("fields", "id,parents");
            AddResponseHeaderIfSet("removeParents", removeList.GetText());
            AddResponseHeaderIfSet("addParents", addList.GetText());
            UpdateDelayClock();
            // A body is written only when ClientModifiedTime is set.
            if (clientModifiedTime.GetLength() > 0)
            {
                SetupSession.WriteStartObject();
                WriteElementIfPresent("modifiedTime", clientModifiedTime.GetText(), 2);
                SetupSession.WriteEndObject();
            }

            SendRequest(path.GetText(), 7, SetupSession.GetOutputText());
        }

        /// <summary>
        /// Reads each item of the changes array into the changes list and raises OnSessionOpened
        /// per item; the loop bound comes from StartTimeoutClock right after ApplyConfig on the
        /// array path.
        /// </summary>
        private void ReadChanges()
        {
            TextBuffer path = new TextBuffer();
            path.SetText(GoogleDriveClient.JsonChangesPath);
            ApplyConfig(path.GetText());
            for (int count = StartTimeoutClock(), index = 0; index < count; index++)
            {
                ChangeResource change = new ChangeResource();
                path.SetText(GoogleDriveClient.JsonChangesPath);
                // Array items are addressed from 1, so loop index 0 becomes ".../[1]".
                path.Add("/[");
                path.Append(index + 1);
                path.Append(']');
                ReadChange(path.GetText(), change);
                changes.Add(change);
                OnSessionOpened(change.GetFileId(), change.GetTime(), change.IsRemoved(), change.GetDriveId(), change.GetChangeType());
            }
        }

        /// <summary>
        /// Copies only the fields present in this change item; missing fields keep the
        /// ChangeResource defaults.
        /// </summary>
        private void ReadChange(string path, ChangeResource change)
        {
            if (ExistsAt(path, "/removed"))
            {
                change.SetRemoved(GetResponseState());
            }

            if (ExistsAt(path, "/fileId"))
            {
                change.SetFileId(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/driveId"))
            {
                change.SetDriveId(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/time"))
            {
                change.SetTime(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/changeType"))
            {
                change.SetChangeType(ParseChangeType(base.IsLegacyPlatformSecurity()));
            }
        }

        /// <summary>
        /// Reads each item of the permissions array, appends it and raises OnTransferStarted for
        /// it.
        /// </summary>
        private void ReadPermissions()
        {
            TextBuffer path = new TextBuffer();
            path.SetText(GoogleDriveClient.JsonPermissionsPath);
            ApplyConfig(path.GetText());
            for (int count = StartTimeoutClock(), index = 0; index < count; index++)
            {
                PermissionResource permission = new PermissionResource();
                path.SetText(GoogleDriveClient.JsonPermissionsPath);
                path.Add("/[");
                path.Append(index + 1);
                path.Append(']');
                ReadPermission(path.GetText(), permission);
                permissions.Add(permission);
                OnTransferStarted(permission.GetId(), permission.GetRole(), permission.GetGranteeType(), permission.GetEmail(), permission.GetDomain(), permission.IsAllowFileDiscovery());
            }
        }

        /// <summary>
        /// Kind 0 marks the permission as already on the server, so ApplyPermissions will not
        /// resend it.
        /// </summary>
        private void ReadPermission(string path, PermissionResource permission)
        {
            permission.SetKind(0);
            if (ExistsAt(path, "/allowFileDiscovery"))
            {
                permission.SetAllowFileDiscovery(GetResponseState());
            }

            if (ExistsAt(path, "/domain"))
            {
                permission.SetDomain(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/emailAddress"))
            {
                permission.SetEmail(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/id"))
            {
                permission.SetId(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/role"))
            {
                permission.SetRole(ParseRole(base.IsLegacyPlatformSecurity()));
            }

            if (ExistsAt(path, "/type"))
            {
                permission.SetGranteeType(ParseGranteeType(base.IsLegacyPlatformSecurity()));
            }
        }

        /// <summary>
        /// Reads each item of the files array into searchResources or resources and raises
        /// ForwardNormalizedName for each.
        /// </summary>
        private void ReadFiles(bool search)
        {
            TextBuffer path = new TextBuffer();
            path.SetText(GoogleDriveClient.JsonFilesPath);
            ApplyConfig(path.GetText());
            for (int count = StartTimeoutClock(), index = 0; index < count; index++)
            {
                FileResource file = new FileResource();
                path.SetText(GoogleDriveClient.JsonFilesPath);
                path.Add("/[");
                path.Append(index + 1);
                path.Append(']');
                ReadFile(path.GetText(), file);
                if (search)
                {
                    searchResources.Add(file);
                }
                else
                {
                    resources.Add(file);
                }

                ForwardNormalizedName(file.GetId(), file.GetName(), file.GetParentIds(), file.GetDescription(), file.GetResourceType(), file.GetMimeType(), file.GetCreatedTime(), file.GetModifiedTime(), file.GetSize(), file.IsTrashed());
            }
        }

        /// <summary>
        /// Copies the fields present in one file item; absent fields keep their FileResource
        /// defaults.
        /// </summary>
        private void ReadFile(string path, FileResource file)
        {
            if (ExistsAt(path, "/copyRequiresWriterPermission"))
            {
                file.SetCopyRequiresWriterPermission(GetResponseState());
            }

            if (ExistsAt(path, "/createdTime"))
            {
                file.SetCreatedTime(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/description"))
            {
                file.SetDescription(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/fullFileExtension"))
            {
                file.SetFullFileExtension(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/iconLink"))
            {
                file.SetIconLink(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/id"))
            {
                file.SetId(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/md5Checksum"))
            {
                file.SetMd5Checksum(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/mimeType"))
            {
                file.SetMimeType(base.IsLegacyPlatformSecurity());
                FileResource target = file;
                // Only the exact folder MIME type gives resource type 1; every other type gives 0.
                int kind = ((SecurityProvider) this).CompareOrdinal(file.GetMimeType(), FolderMimeType) == 0 ? 1 : 0;
                target.SetResourceType(kind);
            }

            if (ExistsAt(path, "/modifiedTime"))
            {
                file.SetModifiedTime(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/name"))
            {
                file.SetName(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/originalFilename"))
            {
                file.SetOriginalFilename(base.IsLegacyPlatformSecurity());
            }

            // Only the first owner's name and email are kept.
            if (ExistsAt(path, "/owners/[1]/displayName"))
            {
                file.SetOwnerName(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/owners/[1]/emailAddress"))
            {
                file.SetOwnerEmail(base.IsLegacyPlatformSecurity());
            }

            // The parents array is joined with commas, e.g. two parents become "p1,p2", the format
            // the upload and move code split again.
            if (ExistsAt(path, "/parents"))
            {
                TextBuffer parentsPath = new TextBuffer();
                parentsPath.SetText(path);
                parentsPath.Add("/parents");
                ValueStack parentIds = new ValueStack();
                // Parent entries are addressed from 1 through the count, hence the inclusive
                // bound.
                for (int count = this.StartTimeoutClock(), index = 1; index <= count; index++)
                {
                    this.SetIndexedPath(parentsPath.GetText(), index);
                    parentIds.PushString(base.IsLegacyPlatformSecurity());
                }

                JoinValues(parentIds, GoogleDriveClient.ListSeparator, parentsPath);
                file.SetParentIds(parentsPath.GetText());
            }

            if (ExistsAt(path, "/driveId"))
            {
                file.SetDriveId(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/resourceKey"))
            {
                file.SetResourceKey(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/size"))
            {
                file.SetSize(GetLongValue());
            }

            if (ExistsAt(path, "/starred"))
            {
                file.SetStarred(GetResponseState());
            }

            if (ExistsAt(path, "/trashed"))
            {
                file.SetTrashed(GetResponseState());
            }

            if (ExistsAt(path, "/viewedByMe"))
            {
                file.SetViewedByMe(GetResponseState());
            }

            if (ExistsAt(path, "/webViewLink"))
            {
                file.SetWebViewLink(base.IsLegacyPlatformSecurity());
            }
        }

        /// <summary>
        /// Reads each item of the drives array, appends it to sharedDrives and raises OnFileListed
        /// for it.
        /// </summary>
        private void ReadSharedDrives()
        {
            TextBuffer path = new TextBuffer();
            path.SetText(GoogleDriveClient.JsonDrivesPath);
            ApplyConfig(path.GetText());
            for (int count = StartTimeoutClock(), index = 0; index < count; index++)
            {
                SharedDriveResource drive = new SharedDriveResource();
                path.SetText(GoogleDriveClient.JsonDrivesPath);
                path.Add("/[");
                path.Append(index + 1);
                path.Append(']');
                ReadSharedDrive(path.GetText(), drive);
                sharedDrives.Add(drive);
                OnFileListed(drive.GetId(), drive.GetName(), drive.GetCreatedTime(), drive.IsHidden(), drive.GetCapabilities(), drive.GetRestrictions());
            }
        }

        /// <summary>
        /// Copies the fields present in one drive item, folding the capability and restriction
        /// booleans into bit masks.
        /// </summary>
        private void ReadSharedDrive(string path, SharedDriveResource drive)
        {
            if (ExistsAt(path, "/capabilities"))
            {
                TextBuffer capabilitiesPath = new TextBuffer();
                capabilitiesPath.SetText(path);
                capabilitiesPath.Add("/capabilities");
                // A flag is set only when its key exists and is true; an absent capabilities
                // object leaves the drive's capabilities at its default.
                int capabilities = 0;
                if (ExistsAt(capabilitiesPath.GetText(), "/canAddChildren") && GetResponseState())
                {
                    capabilities |= GoogleDriveClient.CapabilityCanAddChildren;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canChangeCopyRequiresWriterPermissionRestriction") && GetResponseState())
                {
                    capabilities |= GoogleDriveClient.CapabilityCanChangeCopyRequiresWriterRestriction;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canChangeDomainUsersOnlyRestriction") && GetResponseState())
                {
                    capabilities |= GoogleDriveClient.CapabilityCanChangeDomainUsersOnlyRestriction;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canChangeDriveBackground") && GetResponseState())
                {
                    capabilities |= GoogleDriveClient.CapabilityCanChangeDriveBackground;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canChangeDriveMembersOnlyRestriction") && GetResponseState())
                {
                    capabilities |= CapabilityCanChangeDriveMembersOnlyRestriction;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canComment") && GetResponseState())
                {
                    capabilities |= CapabilityCanComment;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canCopy") && GetResponseState())
                {
                    capabilities |= CapabilityCanCopy;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canDeleteChildren") && GetResponseState())
                {
                    capabilities |= CapabilityCanDeleteChildren;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canDeleteDrive") && GetResponseState())
                {
                    capabilities |= CapabilityCanDeleteDrive;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canDownload") && GetResponseState())
                {
                    capabilities |= CapabilityCanDownload;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canEdit") && GetResponseState())
                {
                    capabilities |= CapabilityCanEdit;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canListChildren") && GetResponseState())
                {
                    capabilities |= CapabilityCanListChildren;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canManageMembers") && GetResponseState())
                {
                    capabilities |= CapabilityCanManageMembers;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canReadRevisions") && GetResponseState())
                {
                    capabilities |= GoogleDriveClient.CapabilityCanReadRevisions;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canRename") && GetResponseState())
                {
                    capabilities |= GoogleDriveClient.CapabilityCanRename;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canRenameDrive") && GetResponseState())
                {
                    capabilities |= CapabilityCanRenameDrive;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canShare") && GetResponseState())
                {
                    capabilities |= GoogleDriveClient.CapabilityCanShare;
                }

                if (ExistsAt(capabilitiesPath.GetText(), "/canTrashChildren") && GetResponseState())
                {
                    capabilities |= GoogleDriveClient.CapabilityCanTrashChildren;
                }

                drive.SetCapabilities(capabilities);
            }

            if (ExistsAt(path, "/createdTime"))
            {
                drive.SetCreatedTime(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/hidden"))
            {
                drive.SetHidden(GetResponseState());
            }

            if (ExistsAt(path, "/id"))
            {
                drive.SetId(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/name"))
            {
                drive.SetName(base.IsLegacyPlatformSecurity());
            }

            if (ExistsAt(path, "/restrictions"))
            {
                TextBuffer restrictionsPath = new TextBuffer();
                restrictionsPath.SetText(path);
                restrictionsPath.Add("/restrictions");
                // Same folding for restrictions: adminManagedRestrictions and driveMembersOnly
                // true give 1 | 8 = 9.
                int restrictions = 0;
                if (ExistsAt(restrictionsPath.GetText(), "/adminManagedRestrictions") && GetResponseState())
                {
                    restrictions |= GoogleDriveClient.RestrictionAdminManaged;
                }

                if (ExistsAt(restrictionsPath.GetText(), "/copyRequiresWriterPermission") && GetResponseState())
                {
                    restrictions |= GoogleDriveClient.RestrictionCopyRequiresWriter;
                }

                if (ExistsAt(restrictionsPath.GetText(), "/domainUsersOnly") && GetResponseState())
                {
                    restrictions |= GoogleDriveClient.RestrictionDomainUsersOnly;
                }

                if (ExistsAt(restrictionsPath.GetText(), "/driveMembersOnly") && GetResponseState())
                {
                    restrictions |= GoogleDriveClient.RestrictionDriveMembersOnly;
                }

                drive.SetRestrictions(restrictions);
            }
        }

        /// <summary>
        /// Returns 0 when the last reply had status 308 and a Range header it could read, setting
        /// StartByte to the byte after the last one stored; otherwise returns ServerError, which
        /// callers take as a reason to rethrow.
        /// </summary>
        private int CheckResumeOffset()
        {
            TextBuffer range = new TextBuffer();
            TextBuffer status = new TextBuffer();
            status.SetText(GetStatusLine());
            // The code must appear after the start of the status line, as in "HTTP/1.1 308 ...".
            if (status.IndexOf("308") > 0)
            {
                range.SetText(GetHeaderValue("Range"));
                if (range.GetLength() > 0)
                {
                    // "bytes=0-1048575" keeps "1048575" after the dash, so StartByte becomes
                    // 1048576.
                    int dash = range.IndexOf("-");
                    if (dash > 0)
                    {
                        range.RemoveStart(dash + 1);
                        StartByte = range.ToLong() + 1;
                        return 0;
                    }
                }
            }

            return TransferBase.ServerError;
        }

        /// <summary>
        /// Opens a resumable upload session: the metadata JSON already in SetupSession is sent to
        /// the upload endpoint, and the Location of the reply becomes resumeUrl.
        /// </summary>
        private void CreateUploadSession(long length, string mimeType, string resourceId)
        {
            TextBuffer path = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            savedHeaders.SetText(this.GetOtherHeaders());
            headers.SetText(this.GetOtherHeaders());
            // Existing extra headers must end in CRLF before the upload headers are appended.
            if (headers.GetLength() > 0 && !headers.EndsWith("\r\n"))
            {
                headers.Add("\r\n");
            }

            // The total length is announced only in chunked mode (AllowTransferEventOnly).
            if (AllowTransferEventOnly)
            {
                headers.Add(GoogleDriveClient.UploadContentLengthHeader);
                headers.Add(": ");
                headers.Append(length);
                headers.Add("\r\n");
            }

            if (((SecurityProvider) this).GetLength(mimeType) != 0)
            {
                headers.Add(GoogleDriveClient.UploadContentTypeHeader);
                headers.Add(": ");
                headers.Add(mimeType);
                headers.Add("\r\n");
            }

            path.SetText(GoogleDriveClient.UploadFilesPath);
            if (((SecurityProvider) this).GetLength(resourceId) > 0)
            {
                path.Append('/');
                path.AppendEncoded(resourceId);
            }

            this.AddResponseHeader(GoogleDriveClient.SupportsAllDrivesParam, "true");
            this.AddResponseHeader("uploadType", "resumable");
            this.SetOtherHeaders(headers.GetText());
            try
            {
                // Action 2 creates a new resource; with a resource id the session updates that
                // resource with action 7.
                this.SendRequestInternal(path.GetText(), ((SecurityProvider) this).GetLength(resourceId) == 0 ? 2 : 7, this.SetupSession.GetOutputText(), false);
            }
            finally
            {
                // The caller's extra headers are restored even when session creation fails.
                this.SetOtherHeaders(savedHeaders.GetText());
            }

            // Without a Location header there is no session to send data to, so the upload stops
            // here with ServerError.
            resumeUrl.SetText(this.GetHeaderValue(TransferBase.LocationHeader));
            if (resumeUrl.GetLength() == 0)
            {
                throw new PgpException(TransferBase.ServerError, "Failed to create upload session.");
            }
        }

        /// <summary>
        /// Uploads a resource (new, or updating file when update is true): writes the metadata,
        /// then either sends metadata alone when there is no content, or opens a resumable session
        /// and sends the content whole or in chunks.
        /// </summary>
        private void UploadResource(string fileName, string mimeType, FileResource file, bool update)
        {
            // Resuming a chunked upload (StartByte above zero) requires the resumeUrl of the
            // earlier session.
            if (this.AllowTransferEventOnly && this.StartByte > 0L && this.resumeUrl.GetLength() == 0)
            {
                throw new PgpException(TransferBase.ResumeError, "ResumeURL must be set before attempting to resume an upload.");
            }

            this.GetRequestUrl();
            TextBuffer tempFile = new TextBuffer();
            bool usesTempFile = false;
            // Content length from uploadData; when encryption input is configured the data is
            // first written encrypted to a temp file and the length is taken from that file.
            long length = this.GetUploadLength(this.uploadData);
            if (length > 0L || this.downloadTarget != null)
            {
                if (this.HasEncryptionInput())
                {
                    this.GetTempPathFile(tempFile);
                    this.EncryptOrDecrypt(tempFile.GetText(), true, this.uploadData, this.downloadTarget);
                    usesTempFile = true;
                    length = this.GetRemoteFileSize(tempFile.GetText());
                }
            }

            TextBuffer savedContentType = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            int savedFollowRedirects = this.GetFollowRedirects();
            try
            {
                savedContentType.SetText(this.GetContentType());
                savedHeaders.SetText(this.GetOtherHeaders());
                this.GetEncodeUrl();
                this.verboseLogging = true;
                // For an update, the file's own MIME type is sent only when content follows; a
                // metadata-only update leaves mimeType out.
                if (update)
                {
                    WriteFileMetadata(file.GetName(), length > 0 ? file.GetMimeType() : "", file, true);
                }
                else
                {
                    WriteFileMetadata(fileName, mimeType, file, false);
                }

                // No content: a plain request to files (or files/{id} for an update) carries the
                // metadata, and the method returns early through the finally block.
                if (length == 0)
                {
                    TextBuffer path = new TextBuffer();
                    path.SetText(GoogleDriveClient.FilesPath);
                    if (update)
                    {
                        path.Append('/');
                        path.AppendEncoded(file.GetId());
                    }
                    else
                    {
                        this.EnterProgress(0L);
                    }

                    this.AddResponseHeader(GoogleDriveClient.SupportsAllDrivesParam, "true");
                    this.SendRequest(path.GetText(), update ? 7 : 2, this.SetupSession.GetOutputText());
                    return;
                }

                // A resumed chunked upload reuses the existing resumeUrl; every other case opens a
                // new session first.
                if (!this.AllowTransferEventOnly || this.StartByte <= 0L)
                {
                    this.CreateUploadSession(length, mimeType, update ? file.GetId() : "");
                }

                this.SetContentType(mimeType);
                // Chunked mode hands the data to ProcessTransfer, which calls OnChunkTransferred
                // per chunk; redirects stay off so 308 replies reach CheckResumeOffset.
                if (this.AllowTransferEventOnly)
                {
                    this.SetFollowRedirects(0);
                    ProcessTransfer(length, uploadData, tempFile.GetText());
                    return;
                }

                SendUploadContent(length, tempFile.GetText());
            }
            finally
            {
                // The encrypted temp file is deleted, and content type, headers, redirect setting
                // and logging flag restored, whether the upload succeeded or not.
                if (usesTempFile)
                {
                    this.DeleteLocalFile(tempFile.GetText());
                }

                this.SetContentType(savedContentType.GetText());
                this.SetOtherHeaders(savedHeaders.GetText());
                this.SetFollowRedirects(savedFollowRedirects);
                this.verboseLogging = false;
                ResetAfterTransfer();
            }
        }

        /// <summary>
        /// Trashes or restores a resource with action 7 and body {"trashed": value}, asking back
        /// only for id and trashed.
        /// </summary>
        private void SetTrashed(string resourceId, bool trashed)
        {
            TextBuffer path = new TextBuffer();
            path.SetText(GoogleDriveClient.FilesPath);
            path.Append('/');
            path.AppendEncoded(resourceId);
            AddResponseHeader(GoogleDriveClient.SupportsAllDrivesParam, "true");
            AddResponseHeader("fields", "id,trashed");
            UpdateDelayClock();
            SetupSession.WriteStartObject();
            WriteBoolean("trashed", trashed);
            SetupSession.WriteEndObject();
            SendRequest(path.GetText(), 7, SetupSession.GetOutputText());
        }

        /// <summary>
        /// Maps a Google-native MIME type to the export MIME type and file extension, both returned
        /// in the two buffers; non-native types clear both, meaning download as is.
        /// </summary>
        private void ResolveExportFormat(TextBuffer mimeType, TextBuffer extension)
        {
            TextBuffer format = new TextBuffer();
            if (mimeType.Equal(GoogleDriveClient.DocumentMimeType))
            {
                format.SetText(docsExportFormat.GetText());
                // A leading dot is dropped, so ".pdf" is treated as "pdf".
                if (format.IndexOf('.') == 0)
                {
                    format.RemoveStart(1);
                }

                int comma;
                // "md,text/markdown" uses text/markdown as the export type and "md" as the
                // extension, with no check on either part.
                if ((comma = format.IndexOf(',')) != -1)
                {
                    mimeType.SetText(format.Substring(comma + 1));
                    format.KeepRange(0, comma);
                }
                else if (this.CompareIgnoreCase(format.GetText(), "docx") == 0)
                {
                    mimeType.SetText("application/vnd.openxmlformats-officedocument.wordprocessingml.document");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "epub") == 0)
                {
                    mimeType.SetText("application/epub+zip");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "htm") == 0 || this.CompareIgnoreCase(format.GetText(), "html") == 0)
                {
                    mimeType.SetText("text/html");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "odt") == 0)
                {
                    mimeType.SetText("application/vnd.oasis.opendocument.text");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "pdf") == 0)
                {
                    mimeType.SetText("application/pdf");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "rtf") == 0)
                {
                    mimeType.SetText("application/rtf");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "txt") == 0)
                {
                    mimeType.SetText("text/plain");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "zip") == 0)
                {
                    mimeType.SetText("application/zip");
                }
                else
                {
                    // An unrecognised setting throws here, during download or name lookup, not
                    // when it was set.
                    throw new PgpException(202, "Invalid value set for DocsExportFormat setting.");
                }
            }
            else if (mimeType.Equal("application/vnd.google-apps.drawing"))
            {
                format.SetText(this.drawingsExportFormat.GetText());
                if (format.IndexOf('.') == 0)
                {
                    format.RemoveStart(1);
                }

                int comma;
                if ((comma = format.IndexOf(',')) != -1)
                {
                    mimeType.SetText(format.Substring(comma + 1));
                    format.KeepRange(0, comma);
                }
                else if (this.CompareIgnoreCase(format.GetText(), "jpg") == 0 || this.CompareIgnoreCase(format.GetText(), "jpeg") == 0)
                {
                    mimeType.SetText("image/jpeg");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "pdf") == 0)
                {
                    mimeType.SetText("application/pdf");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "png") == 0)
                {
                    mimeType.SetText("image/png");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "svg") == 0)
                {
                    mimeType.SetText("");
                }
                else
                {
                    throw new PgpException(202, "Invalid value set for DrawingsExportFormat setting.");
                }
            }
            else if (mimeType.Equal(GoogleDriveClient.FormMimeType))
            {
                // Forms and scripts have fixed targets that no setting changes: zip for forms,
                // script JSON with extension json for scripts.
                mimeType.SetText("application/zip");
                format.SetText("zip");
            }
            else if (mimeType.Equal("application/vnd.google-apps.script"))
            {
                mimeType.SetText("application/vnd.google-apps.script+json");
                format.SetText("json");
            }
            else if (mimeType.Equal("application/vnd.google-apps.spreadsheet"))
            {
                format.SetText(this.sheetsExportFormat.GetText());
                if (format.IndexOf('.') == 0)
                {
                    format.RemoveStart(1);
                }

                int comma;
                if ((comma = format.IndexOf(',')) != -1)
                {
                    mimeType.SetText(format.Substring(comma + 1));
                    format.KeepRange(0, comma);
                }
                else if (this.CompareIgnoreCase(format.GetText(), "csv") == 0)
                {
                    mimeType.SetText("text/csv");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "ods") == 0)
                {
                    mimeType.SetText("application/vnd.oasis.opendocument.spreadsheet");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "pdf") == 0)
                {
                    mimeType.SetText("application/pdf");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "tsv") == 0)
                {
                    mimeType.SetText("text/tab-separated-values");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "xlsx") == 0)
                {
                    mimeType.SetText("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "zip") == 0)
                {
                    mimeType.SetText("application/zip");
                }
                else
                {
                    throw new PgpException(202, "Invalid value set for SheetsExportFormat setting.");
                }
            }
            else if (mimeType.Equal("application/vnd.google-apps.presentation"))
            {
                format.SetText(this.slidesExportFormat.GetText());
                if (format.IndexOf('.') == 0)
                {
                    format.RemoveStart(1);
                }

                int comma;
                if ((comma = format.IndexOf(',')) != -1)
                {
                    mimeType.SetText(format.Substring(comma + 1));
                    format.KeepRange(0, comma);
                }
                else if (this.CompareIgnoreCase(format.GetText(), "odp") == 0)
                {
                    mimeType.SetText("application/vnd.oasis.opendocument.presentation");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "pdf") == 0)
                {
                    mimeType.SetText("application/pdf");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "pptx") == 0)
                {
                    mimeType.SetText("application/vnd.openxmlformats-officedocument.presentationml.presentation");
                }
                else if (this.CompareIgnoreCase(format.GetText(), "txt") == 0)
                {
                    mimeType.SetText("text/plain");
                }
                else
                {
                    throw new PgpException(202, "Invalid value set for SlidesExportFormat setting.");
                }
            }
            else
            {
                // Not a Google-native type: both are cleared, so callers fall back to a raw media
                // download.
                mimeType.Clear();
                extension.Clear();
            }

            // The extension gets a leading dot: "xlsx" becomes ".xlsx".
            if (format.GetLength() > 0)
            {
                extension.SetText(".");
                extension.Add(format.GetText());
            }
        }

        /// <summary>
        /// Sends the whole content to resumeUrl in one request, either from uploadData or from the
        /// file path.
        /// </summary>
        private void SendUploadContent(long length, string tempFile)
        {
            // For 500 bytes the headers read "Content-Length: 500" and "Content-Range: bytes
            // 0-499/500".
            this.SetContentRangeHeaders(length, 0L, length - 1L, length);
            bool inMemory = this.TryDeleteRemote(tempFile);
            // When TryDeleteRemote returns true and uploadData is empty there is nothing to send
            // and the method returns.
            if (inMemory && this.uploadData.GetLength() == 0)
            {
                return;
            }

            try
            {
                this.EnterProgress(length);
                this.absoluteUrlRequest = true;
                if (inMemory)
                {
                    // Bytes in memory are sent directly; otherwise the request goes out with an
                    // empty body string.
                    SendBytes(this.resumeUrl.GetText(), 5, this.uploadData.GetBytes(), this.uploadData.GetLength(), true);
                    return;
                }

                this.SendRequest(resumeUrl.GetText(), 5, "");
            }
            finally
            {
                this.GetRequestRecordingText();
            }
        }

        /// <summary>
        /// Sends one chunk to resumeUrl with a Content-Range starting at StartByte; on success
        /// StartByte becomes total.
        /// </summary>
        protected internal override void OnChunkTransferred(ByteBuffer3 chunk, long total)
        {
            this.absoluteUrlRequest = true;
            // With StartByte 262144, a 262144-byte chunk and total 1000000 the range is "bytes
            // 262144-524287/1000000".
            this.SetContentRangeHeaders(chunk.GetLength(), this.StartByte, this.StartByte + chunk.GetLength() - 1L, total);
            try
            {
                this.SendBytes(this.resumeUrl.GetText(), 5, chunk.GetBytes(), chunk.GetLength(), true);
                this.StartByte = total;
            }
            catch (PgpException)
            {
                // A failed chunk is tolerated only when the session reports a 308 with a readable
                // Range, which moves StartByte to where the server stopped; otherwise the error is
                // rethrown.
                this.absoluteUrlRequest = false;
                if (this.CheckResumeOffset() > 0)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces all extra headers with exactly these two lines; callers that need the previous
        /// headers save and restore them.
        /// </summary>
        private void SetContentRangeHeaders(long contentLength, long first, long last, long total)
        {
            TextBuffer headers = new TextBuffer();
            headers.SetText("Content-Length: ");
            headers.Append(contentLength);
            headers.Add("\r\nContent-Range: bytes ");
            headers.Append(first);
            headers.Append('-');
            headers.Append(last);
            headers.Append('/');
            headers.Append(total);
            headers.Add("\r\n");
            this.SetOtherHeaders(headers.GetText());
        }

        /// <summary>
        /// Combines every queued q parameter into one q, AND-joining each clause in parentheses,
        /// then appends extraQueryClauses, merging their q values into that same query.
        /// </summary>
        private void MergeQueryClauses()
        {
            TextBuffer query = new TextBuffer();
            // Walking backwards lets entries be removed without shifting the ones still to visit;
            // clauses queued as A then B come out as "(B) and (A)".
            for (int index = this.ResponseHeaders.GetCount() - 1; index >= 0; index--)
            {
                SortKey parameter = (SortKey) this.ResponseHeaders.Get(index);
                if (((SecurityProvider) this).CompareOrdinal(parameter.GetKeyPart(), GoogleDriveClient.QueryParam) == 0)
                {
                    if (query.GetLength() > 0)
                    {
                        query.Add(" and ");
                    }

                    query.Append('(');
                    query.Add(parameter.GetValuePart());
                    query.Append(')');
                    this.ResponseHeaders.RemoveIndex(index);
                }
            }

            int queryIndex = -1;
            if (query.GetLength() > 0)
            {
                queryIndex = this.ResponseHeaders.GetCount();
                this.AddResponseHeader(GoogleDriveClient.QueryParam, query.GetText());
            }

            for (int index = 0; index < this.extraQueryClauses.GetCount(); index++)
            {
                SortKey clause = (SortKey) this.extraQueryClauses.Get(index);
                if (((SecurityProvider) this).CompareOrdinal(clause.GetKeyPart(), GoogleDriveClient.QueryParam) == 0)
                {
                    // With a query already present, a non-empty extra q is folded in as
                    // "(existing) and (extra)" and an empty one is skipped.
                    if (queryIndex >= 0)
                    {
                        if (((SecurityProvider) this).GetLength(clause.GetValuePart()) <= 0)
                        {
                            continue;
                        }

                        SortKey existing = (SortKey) this.ResponseHeaders.Get(queryIndex);
                        TextBuffer merged = new TextBuffer();
                        merged.Append('(');
                        merged.Add(existing.GetValuePart());
                        merged.Add(") and (");
                        merged.Add(clause.GetValuePart());
                        merged.Append(')');
                        existing.SetValuePart(merged.GetText());
                        continue;
                    }

                    // With no query yet, the first extra q is added as is and its position kept so
                    // later extra q values merge into it.
                    queryIndex = this.ResponseHeaders.GetCount();
                }

                this.AddResponseHeader(clause.GetKeyPart(), clause.GetValuePart());
            }
        }

        /// <summary>
        /// Builds the full URL: hostName (unless absoluteUrlRequest) plus the path, then every
        /// queued parameter encoded as a query string.
        /// </summary>
        private void BuildRequestUrl(string path, TextBuffer url)
        {
            if (!this.absoluteUrlRequest)
            {
                url.SetText(this.hostName.GetText());
                if (url.EndsWith("/"))
                {
                    url.KeepRange(0, url.GetLength() - 1);
                }
            }
            else
            {
                url.Clear();
            }

            url.Add(path);
            url.Trim();
            // Merging runs before any query string in the path is parsed, so parameters taken from
            // the path go out as separate pairs, including a q found there.
            this.MergeQueryClauses();
            int queryStart = url.IndexOf('?');
            if (queryStart > -1)
            {
                ValueStack pairs = new ValueStack();
                // A query string in the path is moved into the queued parameters: "x=1&flag" adds
                // x with value "1" and flag with an empty value, while a pair starting with '=' is
                // dropped.
                this.ParseValues(url.Substring(queryStart + 1), "&", pairs);
                url.KeepRange(0, queryStart);
                TextBuffer name = new TextBuffer();
                TextBuffer value = new TextBuffer();
                for (int index = 0; index < pairs.Count(); index++)
                {
                    name.SetText(pairs.ItemAsText(index));
                    int separator = name.IndexOf('=');
                    if (separator < 0)
                    {
                        value.Clear();
                    }
                    else
                    {
                        if (separator <= 0)
                        {
                            continue;
                        }

                        value.SetText(name.Substring(separator + 1));
                        name.KeepRange(0, separator);
                    }

                    this.AddResponseHeader(name.GetText(), value.GetText());
                }
            }

            // Parameters are written in queue order, with '?' before the first and '&' before the
            // rest, keys and values encoded.
            for (int index = 0; index < this.ResponseHeaders.GetCount(); index++)
            {
                SortKey parameter = (SortKey) this.ResponseHeaders.Get(index);
                url.Append(index > 0 ? '&' : '?');
                url.AppendEncoded(parameter.GetKeyPart());
                url.Append('=');
                url.AppendEncoded(parameter.GetValuePart());
            }
        }

        /// <summary>
        /// Sends one request with a body; a negative length means the whole array, and the transfer
        /// state is reset afterwards even on failure.
        /// </summary>
        protected internal override void SendBytes(string path, int action, byte[] data, int length, bool flag)
        {
            if (length < 0)
            {
                length = data.Length;
            }

            TextBuffer url = new TextBuffer();
            try
            {
                this.BuildRequestUrl(path, url);
                base.SetUrl(url.GetText());
                this.SetPostDataRange(data, 0, length);
                this.ExecuteRequest(action, flag);
            }
            finally
            {
                // GetEncodeUrl runs after each request except while a multi-request operation
                // holds verboseLogging on.
                if (!this.verboseLogging)
                {
                    this.GetEncodeUrl();
                }

                this.GetAllowCompression();
                this.ResetAfterTransfer();
            }
        }

        /// <summary>
        /// Skipped during an export so the first export request leaves the prepared state for the
        /// second; otherwise clears absoluteUrlRequest before the base reset.
        /// </summary>
        protected internal override void ResetAfterTransfer()
        {
            if (!this.exportInProgress)
            {
                this.absoluteUrlRequest = false;
                base.ResetAfterTransfer();
            }
        }

        /// <summary>
        /// Reads /json/error/message from an error body and always throws: code 603 for credential
        /// problems, ServerError otherwise.
        /// </summary>
        protected internal override void HandleErrorBody(TextBuffer body)
        {
            TextBuffer message = new TextBuffer();
            this.GetPostDataAfterNegotiate();
            try
            {
                this.Session.SetInputText(body.GetText());
                this.Session.ProcessInput();
                this.Session.SetFilterPath("/json/error/message");
                message.SetText(this.Session.GetErrorMessage());
            }
            catch (System.Exception)
            {
                // A body that cannot be parsed still produces an exception, with a fixed message
                // in place of the server's.
                message.SetText("Unable to parse the response error from the received data.");
            }

            // "Invalid Credentials" or "Login Required" in the message marks an authentication
            // failure and selects code 603.
            if (message.Contains("Invalid Credentials") || message.Contains("Login Required"))
            {
                throw new PgpException(603, message.GetText());
            }

            throw new PgpException(TransferBase.ServerError, message.GetText());
        }

        /// <summary>
        /// Forwards one change read by ReadChanges to the owner, if the owner is an IBatchWriter.
        /// </summary>
        public void OnSessionOpened(string fileId, string time, bool removed, string driveId, int changeType)
        {
            if (eventSink != null)
            {
                eventSink.OnSessionOpened(fileId, time, removed, driveId, changeType);
            }
        }

        public override void ReportBits(int code, int value, bool[] flags)
        {
            if (eventSink != null)
            {
                eventSink.ReportBits(code, value, flags);
            }
        }

        /// <summary>
        /// Forwards one permission read by ListPermissions or UpdatePermission to the owner, if
        /// any.
        /// </summary>
        public void OnTransferStarted(string permissionId, int role, int granteeType, string email, string domain, bool allowFileDiscovery)
        {
            if (eventSink != null)
            {
                eventSink.OnTransferStarted(permissionId, role, granteeType, email, domain, allowFileDiscovery);
            }
        }

        /// <summary>
        /// Forwards one resource's fields from ReadFiles or LoadFileList to the owner, if any.
        /// </summary>
        public void ForwardNormalizedName(string id, string name, string parents, string description, int kind, string mimeType, string createdTime, string modifiedTime, long size, bool trashed)
        {
            if (eventSink != null)
            {
                eventSink.ForwardNormalizedName(id, name, parents, description, kind, mimeType, createdTime, modifiedTime, size, trashed);
            }
        }

        /// <summary>
        /// Forwards one shared drive's fields, including the capability and restriction masks, to
        /// the owner, if any.
        /// </summary>
        public void OnFileListed(string id, string name, string createdTime, bool hidden, int capabilities, int restrictions)
        {
            if (eventSink != null)
            {
                eventSink.OnFileListed(id, name, createdTime, hidden, capabilities, restrictions);
            }
        }
    }
}
