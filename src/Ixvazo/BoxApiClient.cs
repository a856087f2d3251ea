using System;
namespace Ixvazo {
	/// <summary>
	/// The event methods at the end of the class relay to the owner when the owner is itself an
	/// IStampedWriter; with any other owner they do nothing.
	/// </summary>
	internal class BoxApiClient : RemoteFolderNode, IStampedWriter, IDataWriter, IBaseWriter2 {
		/// <summary>
		/// Role codes produced by ParseRole from the account's role text; any role other than admin
		/// or coadmin becomes 0.
		/// </summary>
		private const int UserRoleCode = 0;
		private const int CoadminRoleCode = 1;
		private const int AdminRoleCode = 2;
		private const string UserRoleName = "user";
		private const string CoadminRoleName = "coadmin";
		private const string AdminRoleName = "admin";
		/// <summary>
		/// Status codes produced by ParseStatus; "active" and any unrecognized status text both
		/// become 0.
		/// </summary>
		private const int StatusNone = 0;
		private const int StatusInactiveCode = 1;
		private const int StatusCannotDeleteEditCode = 2;
		private const int StatusCannotDeleteEditUploadCode = 3;
		private const string StatusActiveName = "active";
		private const string StatusInactiveName = "inactive";
		private const string StatusCannotDeleteEditName = "cannot_delete_edit";
		private const string StatusCannotDeleteEditUploadName = "cannot_delete_edit_upload";
		/// <summary>
		/// Scope and template used by the metadata calls when the caller passes empty values;
		/// SendMetadata treats this exact pair as the global properties template and writes its
		/// values as plain tokens.
		/// </summary>
		private const string GlobalScopeName = "global";
		private const string PropertiesTemplateName = "properties";
		private const int ValueKindText = 0;
		private const int ValueKindNumber = 1;
		/// <summary>
		/// Substituted whenever a folder or parent id is empty; StripPrefix turns it into "0" for
		/// URLs and bodies.
		/// </summary>
		protected internal const string DefaultRootFolderId = "d:0";
		/// <summary>
		/// Pseudo folder id used for the trash listing; BuildResourceUrl turns it into
		/// .../folders/trash.
		/// </summary>
		private const string TrashFolderId = "d:trash";
		private const int TrustUnknown = 0;
		private const int ListKindSearch = 1;
		private const int ListKindTrash = 2;
		private const int ListKindVersions = 3;
		private const int ThumbnailFormatJpg = 0;
		private const int ThumbnailFormatPng = 1;
		private const string JpgExtension = "jpg";
		private const string PngExtension = "png";
		private const int TrustFull = 0;
		/// <summary>
		/// Codes 1 to 6 accepted by SetThumbnailSize; code 0, the default, falls to the default
		/// branch of ThumbnailSizeName and becomes "32".
		/// </summary>
		private const int ThumbnailSize64 = 1;
		private const int ThumbnailSize94 = 2;
		private const int ThumbnailSize128 = 3;
		private const int ThumbnailSize160 = 4;
		private const int ThumbnailSize256 = 5;
		private const int ThumbnailSize320 = 6;
		private const string ThumbnailSize32Text = "32";
		private const string ThumbnailSize64Text = "64";
		private const string ThumbnailSize94Text = "94";
		private const string ThumbnailSize128Text = "128";
		private const string ThumbnailSize160Text = "160";
		private const string ThumbnailSize256Text = "256";
		private const string ThumbnailSize320Text = "320";
		private const string ApiBaseUrl = "https://api.box.com/2.0";
		private const string UploadBaseUrl = "https://upload.box.com/api/2.0/files";
		private const string CurrentUserUrl = "https://api.box.com/2.0/users/me";
		private const string FilesUrl = "https://api.box.com/2.0/files";
		private const string FoldersUrl = "https://api.box.com/2.0/folders";
		private const string SearchUrl = "https://api.box.com/2.0/search";
		/// <summary>
		/// The same field lists ResetState loads into defaultAccountFields and
		/// defaultResourceFields, which are sent as the fields query parameter.
		/// </summary>
		private const string DefaultAccountFieldList = "address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type";
		private const string DefaultResourceFieldList = "content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type";
		/// <summary>
		/// Header templates for chunked uploads and for the two multipart form parts; the %lld and
		/// %s slots are filled with TextBuffer.Format.
		/// </summary>
		private const string ContentRangeHeaderFormat = "Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n";
		private const string AttributesPartHeader = "Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n";
		private const string FilePartHeaderFormat = "Content-Disposition: form-data; name=\"file\"; filename=\"%s\"\r\nContent-Type: application/octet-stream\r\n";
		/// <summary>
		/// Shared link access codes; AccessName turns them into the access text and ParseAccess
		/// reads effective_access back into them.
		/// </summary>
		private const int AccessOpen = 0;
		private const int AccessCompany = 1;
		private const int AccessCollaborators = 2;
		private const string OpenAccessName = "open";
		private const string CompanyAccessName = "company";
		private const string CollaboratorsAccessName = "collaborators";
		/// <summary>
		/// Operation names that OperationName emits as the op member of each JSON Patch entry,
		/// chosen by the metadata item's stage.
		/// </summary>
		private const string AddOperationName = "add";
		private const string ReplaceOperationName = "replace";
		private const string CopyOperationName = "copy";
		private const string MoveOperationName = "move";
		private const string RemoveOperationName = "remove";
		private const string TestOperationName = "test";
		/// <summary>
		/// Error codes raised for a thumbnail that is not ready yet (700) and for a metadata update
		/// with nothing to send (701).
		/// </summary>
		private const int ThumbnailNotReadyErrorCode = 700;
		private const int MetadataEmptyErrorCode = 701;
		private const int MetadataSyncErrorCode = 702;
		/// <summary>
		/// Local id prefixes: "d:" marks folders and "f:" marks files; IsFolderId and IsFileId test
		/// exactly these two characters.
		/// </summary>
		private const string UserResourcePrefix = "d:";
		private const string FileResourcePrefix = "f:";
		private const string ParentFieldName = "parent";
		private const string SharedLinkFieldName = "shared_link";
		/// <summary>
		/// Sync state codes produced by ParseSyncState; SyncStateName only writes 1 and 2 back, so
		/// 0 and 3 are never sent.
		/// </summary>
		private const int SyncStateNone = 0;
		private const int SyncStateSynced = 1;
		private const int SyncStateNotSynced = 2;
		private const int SyncStatePartiallySynced = 3;
		private const string SyncedStateName = "synced";
		private const string NotSyncedStateName = "not_synced";
		private const string PartiallySyncedStateName = "partially_synced";
		/// <summary>
		/// JSON paths into the parsed reply; entry indexes in the format are 1-based, as the loops
		/// over entries start at 1.
		/// </summary>
		private const string EntriesJsonPath = "/json/entries";
		private const string EntryIndexJsonPathFormat = "/json/entries/[%d]";
		/// <summary>
		/// Shared link access level 0-2 used by SendSharedLink; 2 also suppresses the permissions
		/// object.
		/// </summary>
		private int createLinkAccessLevel;
		private bool createLinkAllowDownloads;
		/// <summary>
		/// 0 downloads file content and 1 downloads a thumbnail; DownloadFile branches on this.
		/// </summary>
		private int downloadType;
		private bool hashSimpleUploads;
		/// <summary>
		/// -1 means no limit parameter is sent; ListItems only adds a limit for positive values.
		/// </summary>
		private int maxResults;
		private int maxSearchResults;
		private int thumbnailFormat;
		private int thumbnailSize;
		/// <summary>
		/// Owner cast to IStampedWriter, or null when the owner does not implement it; the event
		/// methods test it before relaying.
		/// </summary>
		private IStampedWriter eventSink;
		/// <summary>
		/// Hash calculator reused by ComputeDigest for every digest, reset at the start of each
		/// use.
		/// </summary>
		private HashCalculator formWriter;
		/// <summary>
		/// Multipart document rebuilt for each simple upload by UploadMultipart.
		/// </summary>
		private MimeDocument multipartBody;
		/// <summary>
		/// When true, SendBytes clears the content type for that one request and restores it
		/// afterwards; callers set it before requests without a JSON body.
		/// </summary>
		private bool bodyPending;
		/// <summary>
		/// When true, BuildRequestUrl leaves the searchFilters pairs out of the query string;
		/// callers set it before requests to session, embed-link, shared-link and upload URLs.
		/// </summary>
		private bool uploadResumed;
		/// <summary>
		/// ListItems mode of the previous listing, or -1; a stored listMarker is only reused when
		/// the next listing has the same mode.
		/// </summary>
		private int lastListingMode;
		/// <summary>
		/// While true, ResetAfterTransfer does nothing, so FetchResource can retry against /trash
		/// with the request state of its first attempt.
		/// </summary>
		private bool keepRequestState;
		private SessionState2 accountInfo = new SessionState2();
		/// <summary>
		/// Metadata items parsed by ListMetadata or added by the caller; their stage selects create
		/// or patch operations in SendMetadata.
		/// </summary>
		private ObjectList metadataOperations = new ObjectList();
		/// <summary>
		/// Extra query pairs added through AddCookie; BuildRequestUrl appends them to every URL
		/// sent while uploadResumed is false, and ListItems strips "d:" from an ancestor_folder_ids
		/// value.
		/// </summary>
		private ObjectList searchFilters = new ObjectList();
		/// <summary>
		/// Resource records from the last listing or GetResourceInfo; the indexed Resource*
		/// properties, UpdateResource and DeleteResource look records up here.
		/// </summary>
		private ObjectList resourceItems = new ObjectList();
		private TextBuffer sharedLinkExpiration = new TextBuffer();
		private TextBuffer sharedLinkPassword = new TextBuffer();
		private TextBuffer defaultAccountFields = new TextBuffer();
		private TextBuffer defaultResourceFields = new TextBuffer();
		private TextBuffer metadataUpdateOrder = new TextBuffer();
		private ByteBuffer3 uploadContent = new ByteBuffer3();
		/// <summary>
		/// Continuation for folder and trash listings: a next_marker value for folders, a numeric
		/// offset for trash.
		/// </summary>
		private TextBuffer listMarker = new TextBuffer();
		/// <summary>
		/// Holds the upload session's status URL taken from the reply, not a bare id; chunks, part
		/// listing, commit, status and abort all go to this URL.
		/// </summary>
		private TextBuffer uploadSessionId = new TextBuffer();
		/// <summary>
		/// Retry-After header of the last thumbnail download; non-empty means the thumbnail was not
		/// ready.
		/// </summary>
		private TextBuffer retryAfter = new TextBuffer();
		/// <summary>
		/// Offset for the next page of Search results; empty starts from the first page.
		/// </summary>
		private TextBuffer searchCursor = new TextBuffer();
		private TextBuffer clientCreatedTime = new TextBuffer();
		private TextBuffer clientModifiedTime = new TextBuffer();
		private TextBuffer uploadSessionExpiry = new TextBuffer();
		/// <summary>
		/// Version used by DownloadFile, and by CopyResource for files; empty means the current
		/// version.
		/// </summary>
		private TextBuffer versionId = new TextBuffer();
		/// <summary>
		/// Offset for the next page of ListVersions.
		/// </summary>
		private TextBuffer versionOffset = new TextBuffer();
		/// <summary>
		/// When set, UploadMultipart builds its body in this file instead of memory and deletes the
		/// file afterwards.
		/// </summary>
		private TextBuffer uploadTempFile = new TextBuffer();
		/// <summary>
		/// Keeps the owner as eventSink only when it implements IStampedWriter, then builds the
		/// helper objects before ResetState so ResetState can reset them.
		/// </summary>
		public BoxApiClient(object owner, object context) : base(owner, context) {
			if (owner is IStampedWriter) {
				eventSink = (IStampedWriter)owner;
			}
			formWriter = new HashCalculator(owner, context);
			multipartBody = new MimeDocument(owner, context);
			ResetState();
		}
		/// <summary>
		/// Restores every setting and buffer to its default: open shared links that allow
		/// downloads, content downloads, 32 pixel JPG thumbnails, no result limits, and JSON as the
		/// content type.
		/// </summary>
		private void ResetState() {
			createLinkAccessLevel = 0;
			createLinkAllowDownloads = true;
			downloadType = 0;
			// -1 leaves the fragment size unset until an upload session reply supplies part_size.
			this.FragmentSize = -1;
			hashSimpleUploads = false;
			bodyPending = false;
			uploadResumed = false;
			lastListingMode = -1;
			maxResults = -1;
			maxSearchResults = -1;
			keepRequestState = false;
			thumbnailFormat = 0;
			thumbnailSize = 0;
			// JSON is the default content type; the upload and metadata paths change it
			// temporarily and restore it in their finally blocks.
			SetContentType("application/json");
			SetFollowRedirects(1);
			accountInfo.Reset();
			sharedLinkExpiration.Clear();
			sharedLinkPassword.Clear();
			defaultAccountFields.SetText("address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type");
			defaultResourceFields.SetText("content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type");
			formWriter.ResetHash();
			metadataOperations.Clear();
			metadataUpdateOrder.Clear();
			multipartBody.OpenRecordFile();
			searchFilters.Clear();
			resourceItems.Clear();
			uploadContent.Clear();
			listMarker.Clear();
			uploadSessionId.Clear();
			retryAfter.Clear();
			searchCursor.Clear();
			uploadTempFile.Clear();
			clientCreatedTime.Clear();
			clientModifiedTime.Clear();
			uploadSessionExpiry.Clear();
			versionId.Clear();
			versionOffset.Clear();
		}
		public SessionState2 GetLocalPath() {
			return accountInfo;
		}
		/// <summary>
		/// Returns the CreateLinkAccess level 0-2 that SendSharedLink uses.
		/// </summary>
		public int StartTimeoutClock() {
			return createLinkAccessLevel;
		}
		/// <summary>
		/// Accepts only 0, 1 or 2 and raises error 202 for anything else.
		/// </summary>
		public void SetCreateLinkAccess(int value) {
			if (value < 0 || value > 2) {
				throw new PgpException(202, "CreateLinkAccess must be set to 0, 1, or 2.");
			}
			createLinkAccessLevel = value;
		}
		public int GetRecordFile() {
			return downloadType;
		}
		public void SetDownloadType(int value) {
			if (value < 0 || value > 1) {
				throw new PgpException(202, "DownloadType must be set to 0 or 1.");
			}
			downloadType = value;
		}
		/// <summary>
		/// Returns the MaxResults value, -1 when unset.
		/// </summary>
		public int IsReady() {
			return maxResults;
		}
		/// <summary>
		/// Stores MaxResults; the check groups as (value != -1 &amp;&amp; value &lt; 1) || value
		/// &gt; 1000, so -1 and 1 to 1000 pass while 0, -5 and 1001 raise error 202.
		/// </summary>
		public void SetEncryptionAlgorithm(int value) {
			if (value != -1 && value < 1 || value > 1000) {
				throw new PgpException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
			}
			maxResults = value;
		}
		public int GetCharsetModeValue() {
			return maxSearchResults;
		}
		/// <summary>
		/// Same check with an upper bound of 200: -1 and 1 to 200 pass, 0 and 201 raise error 202.
		/// </summary>
		public void SetMaxSearchResults(int value) {
			if (value != -1 && value < 1 || value > 200) {
				throw new PgpException(202, "Valid values for MaxSearchResults are -1 or 1-200 (inclusive).");
			}
			maxSearchResults = value;
		}
		/// <summary>
		/// Returns the live metadata list; entries added here are what SendMetadata scans.
		/// </summary>
		public ObjectList AttachCurrentThread() {
			return metadataOperations;
		}
		public ObjectList IsLegacyPlatformSecurity() {
			return searchFilters;
		}
		/// <summary>
		/// Returns the in-memory bytes that uploads send when no file, stream or local path is set,
		/// and that downloads and custom requests fill.
		/// </summary>
		public byte[] GetAbsoluteTimeout() {
			return uploadContent.GetBytes();
		}
		public void SetResourceData(byte[] value) {
			uploadContent.SetData(value);
		}
		/// <summary>
		/// Returns the listing continuation text stored by the last folder or trash listing.
		/// </summary>
		public string UpdateDelayClock() {
			return listMarker.GetText();
		}
		/// <summary>
		/// Stores the listing continuation; ListItems passes it back as marker or offset on the
		/// next call of the same mode.
		/// </summary>
		public void SetRangeSpec(string value) {
			listMarker.SetText(value);
		}
		public ObjectList GetPostDataAfterNegotiate() {
			return resourceItems;
		}
		/// <summary>
		/// Returns the upload session status URL that AbortUpload, GetUploadStatus and chunked
		/// uploads use.
		/// </summary>
		public string GetResponseState() {
			return uploadSessionId.GetText();
		}
		/// <summary>
		/// Lets the caller supply a session URL so an interrupted chunked upload can be resumed.
		/// </summary>
		public void SetEncryptionIV(string value) {
			uploadSessionId.SetText(value);
		}
		public string GetIntValue() {
			return searchCursor.GetText();
		}
		public void SetSearchCursor(string value) {
			searchCursor.SetText(value);
		}
		public int GetLongValue() {
			return thumbnailFormat;
		}
		/// <summary>
		/// 0 requests a .jpg thumbnail and 1 a .png one; anything else raises error 202.
		/// </summary>
		public void SetThumbnailFormat(int value) {
			if (value < 0 || value > 1) {
				throw new PgpException(202, "ThumbnailFormat must be set to 0 or 1");
			}
			thumbnailFormat = value;
		}
		public int IsNull() {
			return thumbnailSize;
		}
		/// <summary>
		/// Size codes 0-6 map through ThumbnailSizeName to 32, 64, 94, 128, 160, 256 or 320 pixels.
		/// </summary>
		public void SetThumbnailSize(int value) {
			if (value < 0 || value > 6) {
				throw new PgpException(202, "ThumbnailSize must be set to a value in the range 0-6 (inclusive).");
			}
			thumbnailSize = value;
		}
		public string GetVersionOffset() {
			return versionOffset.GetText();
		}
		/// <summary>
		/// Stores the offset ListVersions sends as its next page start.
		/// </summary>
		public void SetVersionOffset(string value) {
			versionOffset.SetText(value);
		}
		/// <summary>
		/// Resets the base state first, then this class's own defaults.
		/// </summary>
		public override void Reset() {
			base.Reset();
			ResetState();
		}
		/// <summary>
		/// Acts as a getter when the property carries no value, returning its current text, and as
		/// a setter otherwise, returning an empty string. Names whose branch requires IsValueless
		/// are read-only; assigning them skips that branch and ends at the base class. Setting
		/// UploadFragmentSize or FragmentSize takes its branch but changes nothing.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property) {
			if (property.IsNamed("AccountMaxFileSize") && property.IsValueless()) {
                // ParseAccount stores max_upload_size in the account's timestamp slot, so this
                // returns the account's maximum file size.
                return accountInfo.GetTimestamp() + "";
			} else if (property.IsNamed("ClientCreatedTime")) {
				if (property.IsValueless()) {
					return clientCreatedTime.GetText();
				}
				clientCreatedTime.SetText(property.GetRawValue());
			} else if (property.IsNamed("ClientModifiedTime")) {
				if (property.IsValueless()) {
					return clientModifiedTime.GetText();
				}
				clientModifiedTime.SetText(property.GetRawValue());
			} else if (property.IsNamed("CreateLinkAccess")) {
				if (property.IsValueless()) {
					return StartTimeoutClock() + "";
				}
				SetCreateLinkAccess(property.GetIntValue());
			} else if (property.IsNamed("CreateLinkAllowDownloads")) {
				if (property.IsValueless()) {
					// Booleans come back as the text "True" or "False".
					if (!createLinkAllowDownloads){
						return "False";
					}
					return "True";
				}
				createLinkAllowDownloads = property.GetBooleanValue();
			} else if (property.IsNamed("CreateLinkExpiration")) {
				if (property.IsValueless()) {
					return sharedLinkExpiration.GetText();
				}
				sharedLinkExpiration.SetText(property.GetRawValue());
			} else if (property.IsNamed("CreateLinkPassword")) {
				if (property.IsValueless()) {
					return sharedLinkPassword.GetText();
				}
				sharedLinkPassword.SetText(property.GetRawValue());
			} else if (property.IsNamed("DefaultAccountFields")) {
				if (property.IsValueless()) {
					return defaultAccountFields.GetText();
				}
				defaultAccountFields.SetText(property.GetRawValue());
			} else if (property.IsNamed("DefaultResourceFields")) {
				if (property.IsValueless()) {
					return defaultResourceFields.GetText();
				}
				defaultResourceFields.SetText(property.GetRawValue());
			} else if (property.IsNamed("HashSimpleUploads")) {
				if (property.IsValueless()) {
					if (!hashSimpleUploads){
						return "False";
					}
					return "True";
				}
				hashSimpleUploads = property.GetBooleanValue();
			} else if (property.IsNamed("MaxResults")) {
				if (property.IsValueless()) {
					return IsReady() + "";
				}
				SetEncryptionAlgorithm(property.GetIntValue());
			} else if (property.IsNamed("MaxSearchResults")) {
				if (property.IsValueless()) {
					return GetCharsetModeValue() + "";
				}
				SetMaxSearchResults(property.GetIntValue());
			} else if (property.IsNamed("MetadataUpdateOrder")) {
				if (property.IsValueless()) {
					return metadataUpdateOrder.GetText();
				}
				metadataUpdateOrder.SetText(property.GetRawValue());
			} else if (property.IsNamed("ResourceClientCreatedTime")&& property.IsValueless()) {
				// The indexed properties read the record at that index of resourceItems; an index
				// outside 0..count-1 raises InvalidIndexError. ParseResource put
				// content_created_at into the record's Name slot.
				int index = property.GetIndex();
				if (index < 0 || index >= resourceItems.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((ContactRecord)resourceItems.Get(index)).GetName();
			} else if (property.IsNamed("ResourceClientModifiedTime")&& property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= resourceItems.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((ContactRecord)resourceItems.Get(index)).GetAlias();
			} else if (property.IsNamed("ResourceExpirationTime")&& property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= resourceItems.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((ContactRecord)resourceItems.Get(index)).GetRegion();
			} else if (property.IsNamed("ResourcePurgeTime")&& property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= resourceItems.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((ContactRecord)resourceItems.Get(index)).GetSource();
			} else if (property.IsNamed("ResourceSharedLinkCanDownload")&& property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= resourceItems.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				if (!((ContactRecord)resourceItems.Get(index)).GetEnabled()){
					return "False";
				}
				return "True";
			} else if (property.IsNamed("ResourceSharedLinkDownloadURL")&& property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= resourceItems.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((ContactRecord)resourceItems.Get(index)).GetFormat();
			} else if (property.IsNamed("ResourceSharedLinkExpiration")&& property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= resourceItems.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((ContactRecord)resourceItems.Get(index)).GetPrefix();
			} else if (property.IsNamed("RetryAfter")) {
				if (property.IsValueless()) {
					return retryAfter.GetText();
				}
				retryAfter.SetText(property.GetRawValue());
			} else if (property.IsNamed("ThumbnailFormat")) {
				if (property.IsValueless()) {
					return GetLongValue() + "";
				}
				SetThumbnailFormat(property.GetIntValue());
			} else if (property.IsNamed("ThumbnailSize")) {
				if (property.IsValueless()) {
					return IsNull() + "";
				}
				SetThumbnailSize(property.GetIntValue());
			} else if (property.IsNamed("UploadExpDate")&& property.IsValueless()) {
				return uploadSessionExpiry.GetText();
			} else if (property.IsNamed("UploadFragmentSize")||property.IsNamed("FragmentSize")) {
				if (property.IsValueless()) {
					return FragmentSize + "";
				}
			} else if (property.IsNamed("UploadTempFile")) {
				if (property.IsValueless()) {
					return uploadTempFile.GetText();
				}
				uploadTempFile.SetText(property.GetRawValue());
			} else if (property.IsNamed("VersionId")) {
				if (property.IsValueless()) {
					return versionId.GetText();
				}
				versionId.SetText(property.GetRawValue());
			} else {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }
		/// <summary>
		/// Needs a session URL. It sends the same request code as DeleteResource to that URL, then
		/// forgets the session and resets StartByte to 0 and FragmentSize to -1 so the next upload
		/// starts a new session.
		/// </summary>
		public void AbortUpload() {
			CheckNotEmpty(uploadSessionId.GetText(), "ResumeURL must be set before calling this method.");
			uploadResumed = true;
			SendRequestInternal(uploadSessionId.GetText(), 6, "", false);
			uploadSessionId.Clear();
			uploadSessionExpiry.Clear();
			StartByte = 0L;
			FragmentSize = -1;
		}
		/// <summary>
		/// Adds a pair to searchFilters; BuildRequestUrl puts these pairs on the query string of
		/// later requests.
		/// </summary>
		public void AddCookie(string name, string value) {
			AddHeader(searchFilters, name, value, false);
		}
		/// <summary>
		/// Copies a file or folder into parentId, with the root folder used when it is empty, and
		/// may rename it; for files a set VersionId copies that version. Returns the new id with
		/// the prefix matching the source kind.
		/// </summary>
		public string CopyResource(string resourceId, string parentId, string newName) {
			CheckResourceId("ResourceId", resourceId, true, true, false);
			CheckResourceId("ParentId", parentId, false, true, true);
			TextBuffer url = new TextBuffer();
			bool isFile = IsFileId(resourceId);
			BuildResourceUrl("/copy", resourceId, url);
			// base.UpdateDelayClock is called before each JSON body is written with SetupSession
			// throughout the class.
			base.UpdateDelayClock();
			SetupSession.WriteStartObject();
			WriteElementIfPresent("name", newName, AccessCollaborators);
			SetupSession.WritePropertyName("parent");
			SetupSession.WriteStartObject();
			// An empty parent becomes "d:0" and is sent as {"id":"0"}; "d:123" is sent as "123".
			WriteElement("id", StripPrefix((GetLength(parentId) > 0) ? parentId:DefaultRootFolderId));
			SetupSession.WriteEndObject();
			WriteElementIfPresent("version", isFile ? versionId.GetText():"", AccessCollaborators);
			SetupSession.WriteEndObject();
			SendRequest(url.GetText(), AccessCollaborators, SetupSession.GetOutputText());
			// The reply's id gets "f:" when the source was a file and "d:" otherwise.
			return ParseResourceId(isFile);
		}
		/// <summary>
		/// Creates folderName under parentId, or under the root when parentId is empty, and returns
		/// the new id with "d:".
		/// </summary>
		public string CreateFolder(string folderName, string parentId) {
			CheckNotEmpty(folderName, "FolderName must be specified when calling this method.");
			CheckResourceId("ParentId", parentId, false, true, true);
			base.UpdateDelayClock();
			SetupSession.WriteStartObject();
			WriteElement("name", folderName);
			SetupSession.WritePropertyName("parent");
			SetupSession.WriteStartObject();
			WriteElement("id", StripPrefix((GetLength(parentId) > 0) ? parentId:DefaultRootFolderId));
			SetupSession.WriteEndObject();
			SetupSession.WriteEndObject();
			SendRequest(FoldersUrl, AccessCollaborators, SetupSession.GetOutputText());
			return ParseResourceId(false);
		}
		/// <summary>
		/// Creates or updates the shared link of the given resource, or of the root folder when the
		/// id is empty, using the CreateLink* settings, and returns the link URL read from
		/// /json/shared_link/url.
		/// </summary>
		public string PassThrough(string resourceId) {
			CheckResourceId("ResourceId", resourceId, true, true, true);
			SendSharedLink((GetLength(resourceId) > 0) ? resourceId:DefaultRootFolderId, false);
			base.ApplyConfig("/json/shared_link/url");
			return base.IsLegacyPlatformSecurity();
		}
		/// <summary>
		/// Empty scope and template fall back to global and properties; the items to send come from
		/// metadataOperations.
		/// </summary>
		public void CreateMetadata(string resourceId, string scope, string templateKey) {
			CheckResourceId("ResourceId", resourceId, true, true, false);
			SendMetadata(resourceId, (GetLength(scope) > 0) ? scope:GlobalScopeName, (GetLength(templateKey) > 0) ? templateKey:PropertiesTemplateName, false);
		}
		/// <summary>
		/// Asks for the file with fields=expiring_embed_link and returns the url inside that
		/// object.
		/// </summary>
		public string GetEmbedLink(string fileId) {
			CheckResourceId("FileId", fileId, true, false, false);
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("", fileId, url);
			AddResponseHeader("fields", "expiring_embed_link");
			uploadResumed = true;
			SendRequest(url.GetText(), AccessCompany, "");
			base.ApplyConfig("/json/expiring_embed_link/url");
			return base.IsLegacyPlatformSecurity();
		}
		/// <summary>
		/// Removes a whole metadata instance, falling back to global/properties when scope or
		/// template is empty.
		/// </summary>
		public void DeleteMetadata(string resourceId, string scope, string templateKey) {
			CheckResourceId("ResourceId", resourceId, true, true, false);
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("/metadata", resourceId, url);
			url.AppendFormat("/%s/%s", new object[] {
								(GetLength(scope) > 0) ? scope:GlobalScopeName, (GetLength(templateKey) > 0) ? templateKey:PropertiesTemplateName
						});
			SendRequest(url.GetText(), 6, "");
		}
		/// <summary>
		/// Deletes a file or folder. It loads the record first, from resourceItems when cached or
		/// else from the server, so it knows the etag and whether the item is already trashed.
		/// </summary>
		public void DeleteResource(string resourceId) {
			CheckResourceId("ResourceId", resourceId, true, true, false);
			ContactRecord resource = new ContactRecord();
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			LoadResource(resourceId, resource);
			BuildResourceUrl("", resourceId, url);
			savedHeaders.SetText(GetOtherHeaders());
			try {
				// ParseResource sets this flag when item_status is anything but "active", as for a
				// trashed item; such an item is deleted through its /trash endpoint instead.
				if (resource.GetLocked()) {
					url.Add("/trash");
				}
				// The etag from the loaded record goes out as If-Match, so the delete applies only
				// to the version that was loaded.
				if (GetLength(resource.GetCity()) > 0) {
					headers.Format("If-Match: %s\r\n", new object[] {
										resource.GetCity()
								});
				}
				// Folders are deleted with the recursive parameter set, so non-empty folders are
				// removed too.
				if (IsFolderId(resourceId)) {
					AddResponseHeader(RecursiveName, "true");
				}
				SetOtherHeaders(headers.GetText());
				SendRequest(url.GetText(), 6, "");
			}
			finally {
				// Puts back the caller's extra headers whether the request succeeded or threw.
				SetOtherHeaders(savedHeaders.GetText());
				ResetAfterTransfer();
			}
		}
		/// <summary>
		/// Downloads a file's content, or its thumbnail when DownloadType is 1. Folders raise
		/// IsFolderError because they cannot be downloaded.
		/// </summary>
		public void DownloadFile(string fileId) {
			if (GetLength(fileId) == 0) {
				throw new PgpException(604, "FileId must be specified when calling this method.");
			}
			if (!IsFileId(fileId)) {
				throw new PgpException(TransferBase.IsFolderError, "The specified resource is a folder and cannot be downloaded.");
			}
			TextBuffer suffix = new TextBuffer();
			bool isContent;
			long fileSize = -1L;
			TextBuffer url;
			if (downloadType == StatusNone) {
				// The size is fetched first for content downloads; GetFileSize returns -1 when
				// that request fails, so the download still proceeds.
				fileSize = GetFileSize(fileId, versionId.GetText());
				suffix.SetText("/content");
				AddResponseHeaderIfSet("version", versionId.GetText());
				isContent = true;
			}
			else  {
				TextBuffer value = new TextBuffer();
				// Builds a suffix such as "/thumbnail.png" and sends the chosen size as both
				// min_height and min_width, e.g. code 3 gives 128.
				ThumbnailFormatName(thumbnailFormat, value);
				suffix.Format("/thumbnail.%s", new object[] {
										value.GetText()
								});
				ThumbnailSizeName(thumbnailSize, value);
				AddResponseHeader("min_height", value.GetText());
				AddResponseHeader("min_width", value.GetText());
				// Cleared first so a Retry-After value from an earlier thumbnail request cannot
				// raise the not-ready error for this one.
				retryAfter.Clear();
				isContent = false;
			}
			url = new TextBuffer();
			BuildResourceUrl(suffix.GetText(), fileId, url);
			DownloadResource(url.GetText(), isContent, fileSize);
			// A thumbnail reply carrying Retry-After means the image is still being generated; the
			// header text is kept in retryAfter and error 700 is raised.
			if (downloadType == StatusInactiveCode) {
				retryAfter.SetText(GetHeaderValue("Retry-After"));
				if (retryAfter.GetLength() > 0) {
					throw new PgpException(ThumbnailNotReadyErrorCode, "The thumbnail is not ready yet; retry the request later.");
				}
			}
		}
		/// <summary>
		/// Requests users/me with the configured field list and rebuilds accountInfo from the
		/// reply; bodyPending makes the request go out without a content type.
		/// </summary>
		public void GetAccountInfo() {
			bodyPending = true;
			AddResponseHeader("fields", defaultAccountFields.GetText());
			SendRequest(CurrentUserUrl, AccessCompany, "");
			accountInfo.Reset();
			ParseAccount(accountInfo);
		}
		/// <summary>
		/// Fetches one resource, or the root folder when the id is empty, replaces resourceItems
		/// with that single record and reports it to the event sink.
		/// </summary>
		public void GetResourceInfo(string resourceId) {
			CheckResourceId("ResourceId", resourceId, true, true, true);
			ContactRecord resource = new ContactRecord();
			FetchResource((GetLength(resourceId) > 0) ? resourceId : DefaultRootFolderId, resource);
			resourceItems.Clear();
			resourceItems.Add(resource);
			ForwardEntryItem(resource.GetZip(), resource.GetFax(), resource.GetAddress(), resource.GetRank(), resource.GetPhone(), resource.GetNote(), resource.GetCreated(), resource.GetKey(), resource.GetCity(), resource.GetCountry(), resource.GetLocked(), resource.GetLabel());
		}
		/// <summary>
		/// Lists either every metadata instance of the resource or the single one named by scope
		/// and template; both must be given or both left empty, e.g. a scope with no template
		/// raises error 202.
		/// </summary>
		public void ListMetadata(string resourceId, string scope, string templateKey) {
			CheckResourceId("ResourceId", resourceId, true, true, false);
			if (GetLength(scope) > 0 && GetLength(templateKey) == 0 || GetLength(scope) == 0 && GetLength(templateKey) > 0) {
				throw new PgpException(202, "Scope and Schema must be specified together or not at all when calling this method.");
			}
			bool listAll = GetLength(scope) == 0;
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("/metadata", resourceId, url);
			if (!listAll) {
				url.AppendFormat("/%s/%s", new object[] {
										scope,
										templateKey
								});
			}
			SendRequest(url.GetText(), AccessCompany, "");
			// Parsed items replace the previous metadataOperations contents.
			metadataOperations.Clear();
			if (listAll) {
				ParseMetadataList();
			}
			else  {
				ParseMetadataInstance("/json");
			}
		}
		/// <summary>
		/// "trash" in any letter case lists the trash (mode 2) instead of a folder; otherwise the
		/// folder id is checked and an empty one lists the root.
		/// </summary>
		public void ListResources(string folderId) {
			if (((SecurityProvider)this).CompareIgnoreCase("trash", folderId) == 0) {
				ListItems(AccessCollaborators, TrashFolderId);
				return;
			}
			CheckResourceId("ResourceId", folderId, false, true, true);
			ListItems(StatusNone, (GetLength(folderId) > 0) ? folderId:DefaultRootFolderId);
		}
		/// <summary>
		/// Lists the versions of a file in mode 3, paged by versionOffset.
		/// </summary>
		public void ListVersions(string fileId) {
			CheckResourceId("FileId", fileId, true, false, false);
			ListItems(StatusCannotDeleteEditUploadCode, fileId);
		}
		/// <summary>
		/// Locks a file by sending {"lock":{...}} with an optional expires_at;
		/// is_download_prevented is the negation of allowDownload.
		/// </summary>
		public void LockFile(string fileId, string expiresAt, bool allowDownload) {
			CheckResourceId("FileId", fileId, true, false, false);
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("", fileId, url);
			base.UpdateDelayClock();
			SetupSession.WriteStartObject();
			SetupSession.WritePropertyName("lock");
			SetupSession.WriteStartObject();
			// wB holds the member name used for the "lock" type value.
			WriteElement(wB, "lock");
			WriteElementIfPresent("expires_at", expiresAt, AccessCollaborators);
			WriteBoolean("is_download_prevented", !allowDownload);
			SetupSession.WriteEndObject();
			SetupSession.WriteEndObject();
			SendRequest(url.GetText(), ThumbnailSize256, SetupSession.GetOutputText());
		}
		/// <summary>
		/// Moves and optionally renames a resource by sending a parent-and-name update; an empty
		/// parent moves it to the root folder.
		/// </summary>
		public void MoveResource(string resourceId, string parentId, string newName) {
			CheckResourceId("ResourceId", resourceId, true, true, false);
			CheckResourceId("ParentId", parentId, false, true, true);
			ContactRecord resource = new ContactRecord();
			resource.SetZip(resourceId);
			// Rank 0 marks a file and 1 a folder, the same codes ParseResource assigns.
			resource.SetRank(IsFileId(resourceId) ? AccessOpen:AccessCompany);
			resource.SetPager((GetLength(parentId) > 0) ? parentId:DefaultRootFolderId);
			resource.SetFax(newName);
			SendResourceUpdate(resource, true);
		}
		/// <summary>
		/// Reads the session status URL and reloads the session URL, expiry, part size and
		/// StartByte from the reply, which is how an interrupted chunked upload learns where to
		/// resume.
		/// </summary>
		public void GetUploadStatus() {
			CheckNotEmpty(uploadSessionId.GetText(), "ResumeURL must be set before calling this method.");
			uploadResumed = true;
			SendRequest(uploadSessionId.GetText(), AccessCompany, "");
			ParseUploadSession();
		}
		/// <summary>
		/// Makes an earlier version current by sending
		/// {"type":"file_version","id":"&lt;version&gt;"} to /versions/current.
		/// </summary>
		public void PromoteVersion(string fileId, string version) {
			CheckResourceId("FileId", fileId, true, false, false);
			CheckNotEmpty(version, "VersionId must be specified when calling this method.");
			TextBuffer url = new TextBuffer();
			TextBuffer body = new TextBuffer();
			BuildResourceUrl("/versions/current", fileId, url);
			body.Format("{\"type\":\"file_version\",\"id\":\"%s\"}", new object[] {
								version
						});
			SendRequest(url.GetText(), AccessCollaborators, body.GetText());
		}
		/// <summary>
		/// Restores a trashed resource, optionally renaming it or placing it under parentId.
		/// </summary>
		public void RestoreResource(string resourceId, string parentId, string newName) {
			CheckResourceId("ResourceId", resourceId, true, true, false);
			CheckResourceId("ParentId", parentId, false, true, true);
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("", resourceId, url);
			base.UpdateDelayClock();
			SetupSession.WriteStartObject();
			WriteElementIfPresent("name", newName, AccessCollaborators);
			if (GetLength(parentId) > 0) {
				SetupSession.WritePropertyName("parent");
				SetupSession.WriteStartObject();
				WriteElement("id", StripPrefix(parentId));
				SetupSession.WriteEndObject();
			}
			SetupSession.WriteEndObject();
			// With no name and no parent the body is "{}"; the writer is restarted and bodyPending
			// set so the request goes out without a JSON content type.
			if (CompareOrdinal("{}", SetupSession.GetOutputText()) == 0) {
				base.UpdateDelayClock();
				bodyPending = true;
			}
			SendRequest(url.GetText(), AccessCollaborators, SetupSession.GetOutputText());
		}
		/// <summary>
		/// Removes the shared link of the resource, or of the root folder when the id is empty.
		/// </summary>
		public void DeleteLink(string resourceId) {
			CheckResourceId("ResourceId", resourceId, true, true, true);
			SendSharedLink((GetLength(resourceId) > 0) ? resourceId : DefaultRootFolderId, true);
		}
		/// <summary>
		/// Runs a search in mode 1; each call continues from searchCursor when it is non-empty.
		/// </summary>
		public void Search(string query) {
			ListItems(AccessCompany, query);
		}
		/// <summary>
		/// Sends an arbitrary request under the API base URL. Only the method codes for GET, HEAD,
		/// POST, PUT and DELETE pass the switch. The response body is handled when the base reports
		/// one through GetAbsoluteTimeout.
		/// </summary>
		public void SendCustomRequest(string httpMethod, string requestPath, string body) {
			int method = ParseHttpAction(httpMethod, AccessCompany);
			switch (method) {
			case 1:
			case 2:
			case 3:
			case 5:
			case 6:
				break;
			default:
				throw new PgpException(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
			}
			if (GetLength(requestPath) == 0) {
				throw new PgpException(202, "RequestPath must not be empty.");
			}
			TextBuffer url = new TextBuffer();
			url.SetText(ApiBaseUrl);
			if (requestPath[0] != '/') {
				url.Append('/');
			}
			url.Add(requestPath);
			// No body means no content type is sent either.
			if (GetLength(body) == 0) {
				bodyPending = true;
			}
			StartTransferInternal(false, -1L, false);
			SendRequestInternal(url.GetText(), method, body, false);
			// The reply bytes are collected into uploadContent, where GetAbsoluteTimeout exposes
			// them to the caller.
			FinishTransfer(uploadContent, false);
			if (base.GetAbsoluteTimeout()) {
				TextBuffer response = new TextBuffer();
				ReadResponseText(response);
				HandleResponseBody(response);
			}
		}
		/// <summary>
		/// Unlocks a file by sending {"lock":null} with the same request code LockFile uses.
		/// </summary>
		public void UnlockFile(string fileId) {
			CheckResourceId("FileId", fileId, true, false, false);
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("", fileId, url);
			SendRequest(url.GetText(), ThumbnailSize256, "{\"lock\":null}");
		}
		/// <summary>
		/// Same as CreateMetadata but sends a JSON Patch of every pending item instead of a new
		/// instance.
		/// </summary>
		public void UpdateMetadata(string resourceId, string scope, string templateKey) {
			CheckResourceId("ResourceId", resourceId, true, true, false);
			SendMetadata(resourceId, (GetLength(scope) > 0) ? scope:GlobalScopeName, (GetLength(templateKey) > 0) ? templateKey:PropertiesTemplateName, true);
		}
		/// <summary>
		/// Sends the cached record's name, description, tags and, for folders, sync state; for a
		/// file it then uploads new content when there is any. The record must already be in
		/// resourceItems, from a listing or GetResourceInfo, or error 604 is raised.
		/// </summary>
		public void UpdateResource(string resourceId) {
			CheckResourceId("ResourceId", resourceId, true, true, true);
			ContactRecord resource = FindResource((GetLength(resourceId) > 0) ? resourceId : DefaultRootFolderId);
			if (resource == null) {
				TextBuffer message = new TextBuffer();
				message.SetText("Could not find an item in the Resource");
				message.Add("s collection property");
				message.Add(" with the specified resource Id.");
				throw new PgpException(604, message.GetText());
			}
			SendResourceUpdate(resource, false);
			// Only files (rank 0) continue to the content upload.
			if (resource.GetRank() != TrustUnknown) {
				return;
			}
			ContactRecord updated = new ContactRecord();
			// The update reply is parsed into a fresh record so the upload uses the new etag as
			// If-Match.
			ParseResource("/json", updated);
			UploadResource(updated, true);
		}
		/// <summary>
		/// Uploads new content as fileName under parentId, or under the root when parentId is
		/// empty, and returns the new file id with "f:".
		/// </summary>
		public string CompareIgnoreCase(string fileName, string parentId) {
			CheckNotEmpty(fileName, "FileName must be specified when calling this method.");
			CheckResourceId("ParentId", parentId, false, true, true);
			ContactRecord resource = new ContactRecord();
			resource.SetFax(fileName);
			resource.SetPager((GetLength(parentId) > 0) ? parentId:DefaultRootFolderId);
			UploadResource(resource, false);
			return ParseResourceId(true);
		}
		/// <summary>
		/// Writes one JSON Patch object: op from the item's stage, path "/" plus the escaped key,
		/// then value for add, replace and test or "from" for copy and move. Remove has only op and
		/// path.
		/// </summary>
		private void WriteMetadataOperation(FieldMatcher item, bool isGlobal) {
			TextBuffer buffer = new TextBuffer();
			SetupSession.WriteStartObject();
			OperationName(item.GetStage(), buffer);
			WriteElement(OpName, buffer.GetText());
			buffer.SetText("/");
			buffer.Add(EscapePointer(item.GetGroupFilter()));
			WriteElement(PathName, buffer.GetText());
			switch (item.GetStage()) {
			case AccessCompany:
			case AccessCollaborators:
			case ThumbnailSize320:
				SetupSession.WritePropertyName("value");
				WriteMetadataValue(item, isGlobal);
				break;
			case StatusCannotDeleteEditUploadCode:
			case ThumbnailSize160:
				buffer.SetText("/");
				buffer.Add(EscapePointer(item.GetKindFilter()));
				WriteElement("from", buffer.GetText());
				break;
			}
			SetupSession.WriteEndObject();
		}
		/// <summary>
		/// Outside the global scope, mode 2 values are split on commas and written as a list, and
		/// mode 1 values use token type 3; everything else, and any value in the global scope, uses
		/// token type 2.
		/// </summary>
		private void WriteMetadataValue(FieldMatcher item, bool isGlobal) {
			ValueStack values;
			if (!isGlobal && item.GetMode() == AccessCollaborators) {
				values = new ValueStack();
				ParseValues(item.GetRegionFilter(), ",", values);
				WriteChildList("", values, AccessCollaborators);
			}
			else  {
				int valueType = (!isGlobal && item.GetMode() == AccessCompany) ? ListKindVersions : AccessCollaborators;
				SetupSession.WriteToken(item.GetRegionFilter(), valueType);
			}
		}
		private void BuildResourceUrl(string suffix, string resourceId, TextBuffer url) {
			if (IsFileId(resourceId)) {
				url.SetText(FilesUrl);
			}
			else if (IsFolderId(resourceId)) {
				url.SetText(FoldersUrl);
			}
			else  {
				throw new PgpException(604, "Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");
			}
			url.Append('/');
			url.Add(StripPrefix(resourceId));
			url.Add(suffix);
		}
		/// <summary>
		/// Computes the next page offset as offset plus limit, kept only while it is below
		/// total_count. Example: offset 0, limit 100, total 250 gives 100; offset 200 gives 300,
		/// which is not below 250, so the result is empty and paging ends. The base. prefix matters
		/// because this class's own GetIntValue returns the search cursor text.
		/// </summary>
		private void ReadNextOffset(TextBuffer offset) {
			offset.Clear();
			if (HasKey("/json/total_count") && HasKey("/json/limit") && ParseIntLenient("/json/offset")) {
				int next = base.GetIntValue();
				base.ApplyConfig("/json/limit");
				next += base.GetIntValue();
				base.ApplyConfig("/json/total_count");
				if (next > 0 && next < base.GetIntValue()) {
					offset.Append(next);
				}
			}
		}
		/// <summary>
		/// Passes when the value is empty and allowEmpty is set, or has a prefix of an allowed
		/// kind; e.g. "d:5" fails when only files are allowed. Failures raise error 604 naming the
		/// parameter.
		/// </summary>
		private void CheckResourceId(string parameterName, string value, bool allowFile, bool allowFolder, bool allowEmpty) {
			if (allowEmpty && GetLength(value) == 0 || (allowFile && IsFileId(value)) || (allowFolder && IsFolderId(value))) {
				return;
			}
			TextBuffer message = new TextBuffer();
			message.Format("Invalid value \"%s\" provided for the '%s' parameter.", new object[] {
								value,
								parameterName
						});
			throw new PgpException(604, message.GetText());
		}
		/// <summary>
		/// Builds the metadata request for one resource, scope and template: a plain object of
		/// key/value pairs when creating, or a JSON Patch array when updating. Only items that
		/// match and whose stage qualifies are written, and their indexes are remembered.
		/// </summary>
		private void SendMetadata(string resourceId, string scope, string templateKey, bool isUpdate) {
			TextBuffer url = new TextBuffer();
			// Only the exact pair global/properties counts as global.
			bool isGlobal = CompareOrdinal(GlobalScopeName, scope) == 0 && CompareOrdinal(PropertiesTemplateName, templateKey) == 0;
			BuildResourceUrl("/metadata", resourceId, url);
			url.AppendFormat("/%s/%s", new object[] {
								scope,
								templateKey
						});
			base.UpdateDelayClock();
			IntList sent = new IntList();
			if (isUpdate) {
				SetupSession.WriteStartArray();
			}
			else  {
				SetupSession.WriteStartObject();
			}
			TextBuffer savedContentType;
			// MetadataUpdateOrder such as "2,0,1" sends items 2, 0 and 1 in that order; indexes
			// out of range or not eligible are skipped.
			if (isUpdate && (metadataUpdateOrder.GetLength() > 0)) {
				ValueStack order = new ValueStack();
				ParseValues(metadataUpdateOrder.GetText(), ",", order);
				FieldMatcher item = null;
				for (int position = 0; position < order.Count(); position++) {
					int index = order.ItemAsInt(position);
					item = GetMetadataOperation(index, resourceId, scope, templateKey, true);
					if (item != null) {
						WriteMetadataOperation(item, isGlobal);
						sent.AddItem(index);
					}
				}
			}
			else  {
				FieldMatcher item = null;
				for (int index = 0; index < metadataOperations.GetCount(); index++) {
					item = GetMetadataOperation(index, resourceId, scope, templateKey, isUpdate);
					if (item != null) {
						if (isUpdate) {
							WriteMetadataOperation(item, isGlobal);
						}
						else  {
							SetupSession.WritePropertyName(item.GetGroupFilter());
							WriteMetadataValue(item, isGlobal);
						}
						sent.AddItem(index);
					}
				}
			}
			if (isUpdate) {
				SetupSession.WriteEndArray();
			}
			else  {
				SetupSession.WriteEndObject();
			}
			// An update whose array stayed empty has nothing to send and raises error 701 before
			// any request.
			if (CompareOrdinal("[]", SetupSession.GetOutputText()) == 0) {
				throw new PgpException(701, "No valid metadata item modification operations to send.");
			}
			savedContentType = new TextBuffer();
			savedContentType.SetText(GetContentType());
			try {
				if (isUpdate) {
					// Updates need the JSON Patch content type; the finally block restores the
					// previous content type.
					SetContentType("application/json-patch+json");
				}
				SendRequest(url.GetText(), isUpdate ? ThumbnailSize256 : AccessCollaborators, SetupSession.GetOutputText());
				// After a successful send each sent item's stage is set to 0, so the next
				// SendMetadata skips it.
				for (int position = 0; position < sent.GetCount(); position++) {
					((FieldMatcher)metadataOperations.Get(sent.GetAt(position))).SetStage(TrustUnknown);
				}
			}
			finally {
				SetContentType(savedContentType.GetText());
			}
		}
		/// <summary>
		/// Sends a GET and streams the reply into the download target. When the base resumes an
		/// earlier download, StartByte is above 0 and a Range header asks only for the rest.
		/// </summary>
		private void DownloadResource(string url, bool isContent, long fileSize) {
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			savedHeaders.SetText(GetOtherHeaders());
			try {
				ResumeIfNeeded(isContent);
				// StartByte 1000 appends "Range: bytes=1000-", adding a CRLF first if the caller's
				// headers lack one at the end.
				if (StartByte > 0L) {
					headers.SetText(GetOtherHeaders());
					savedHeaders.SetText(GetOtherHeaders());
					if (headers.GetLength() > 0 && !headers.EndsWith("\r\n")) {
						headers.Add("\r\n");
					}
					headers.Add("Range: bytes=");
					headers.Append(StartByte);
					headers.Add("-\r\n");
					SetOtherHeaders(headers.GetText());
				}
				bodyPending = true;
				base.StartDownloadFrom(isContent, fileSize);
				SendRequestInternal(url, AccessCompany, "", false);
			}
			finally {
				// Restores the caller's headers before FinishTransfer collects the data.
				SetOtherHeaders(savedHeaders.GetText());
				GetPath();
			}
			FinishTransfer(uploadContent, isContent);
		}
		/// <summary>
		/// Linear search of resourceItems by full prefixed id; an empty id returns null without
		/// searching.
		/// </summary>
		private ContactRecord FindResource(string resourceId) {
			if (GetLength(resourceId) == 0) {
				return null;
			}
			for (int index = 0; index < resourceItems.GetCount(); index++) {
				ContactRecord resource = (ContactRecord)resourceItems.Get(index);
				if (CompareOrdinal(resourceId, resource.GetZip()) == 0) {
					return resource;
				}
			}
			return null;
		}
		/// <summary>
		/// Uses a copy of the cached record when one exists, so only an uncached id costs a
		/// request.
		/// </summary>
		private void LoadResource(string resourceId, ContactRecord resource) {
			ContactRecord cached = FindResource(resourceId);
			if (cached != null) {
				resource.CopyFrom(cached);
			}
			else  {
				FetchResource(resourceId, resource);
			}
		}
		/// <summary>
		/// "admin" gives 2 and "coadmin" 1, the values of AdminRoleCode and CoadminRoleCode; other
		/// text gives 0.
		/// </summary>
		private int ParseRole(string role) {
			if (CompareOrdinal(role, AdminRoleName) == 0) {
				return AccessCollaborators;
			}
			else if (CompareOrdinal(role, CoadminRoleName) == 0) {
				return AccessCompany;
			}
			return UserRoleCode;
		}
		/// <summary>
		/// Maps cannot_delete_edit_upload to 3, cannot_delete_edit to 2, inactive to 1 and anything
		/// else to 0.
		/// </summary>
		private int ParseStatus(string status) {
			if (CompareOrdinal(status, StatusCannotDeleteEditUploadName) == 0) {
				return StatusCannotDeleteEditUploadCode;
			}
			else if (CompareOrdinal(status, StatusCannotDeleteEditName) == 0) {
				return AccessCollaborators;
			}
			else if (CompareOrdinal(status, StatusInactiveName) == 0) {
				return AccessCompany;
			}
			return StatusNone;
		}
		/// <summary>
		/// "collaborators" gives 2, "company" 1, and any other text 0 (open).
		/// </summary>
		private int ParseAccess(string access) {
			if (CompareOrdinal(access, CollaboratorsAccessName) == 0) {
				return AccessCollaborators;
			}
			else if (CompareOrdinal(access, "company") == 0) {
				return AccessCompany;
			}
			return AccessOpen;
		}
		/// <summary>
		/// Reverse of ParseAccess; codes other than 1 and 2 all produce "open".
		/// </summary>
		private void AccessName(int access, TextBuffer result) {
			switch (access) {
			case AccessCompany:
				result.SetText("company");
				break;
			case AccessCollaborators:
				result.SetText(CollaboratorsAccessName);
				break;
			default:
				result.SetText(OpenAccessName);
				break;
			}
		}
		/// <summary>
		/// Returns the item when the index is valid, the item matches the resource, scope and
		/// template, and its stage qualifies: stage 1 always, any positive stage on update.
		/// Otherwise null.
		/// </summary>
		private FieldMatcher GetMetadataOperation(int index, string resourceId, string scope, string templateKey, bool isUpdate) {
			if (index < 0 || index >= metadataOperations.GetCount()) {
				return null;
			}
			FieldMatcher item = (FieldMatcher)metadataOperations.Get(index);
			if (((isUpdate && item.GetStage() > 0) || item.GetStage() == AccessCompany) && item.Matches(resourceId, scope, templateKey)) {
				return item;
			}
			return null;
		}
		/// <summary>
		/// Stages 1-6 map to add, replace, copy, move, remove and test; any other stage leaves the
		/// name empty.
		/// </summary>
		private void OperationName(int operation, TextBuffer result) {
			switch (operation) {
			case AccessCompany:
				result.SetText(AddOperationName);
				break;
			case AccessCollaborators:
				result.SetText(ReplaceOperationName);
				break;
			case StatusCannotDeleteEditUploadCode:
				result.SetText(CopyOperationName);
				break;
			case ThumbnailSize160:
				result.SetText(MoveOperationName);
				break;
			case ThumbnailSize256:
				result.SetText(RemoveOperationName);
				break;
			case ThumbnailSize320:
				result.SetText(TestOperationName);
				break;
			default:
				result.Clear();
				break;
			}
		}
		/// <summary>
		/// Reads a resource's fields into the given record. If the server reports the item as
		/// trashed, the request is repeated against its /trash endpoint.
		/// </summary>
		protected internal void FetchResource(string resourceId, ContactRecord resource) {
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("", resourceId, url);
			// A caller-supplied fields parameter is kept; only its absence adds the default list.
			if (!HasHeader(ResponseHeaders, "fields")) {
				AddResponseHeader("fields", defaultResourceFields.GetText());
			}
			try {
				// Holds the request state through the first SendRequest so the retry below still
				// carries the same parameters.
				keepRequestState = true;
				SendRequest(url.GetText(), AccessCompany, "");
			} catch (PgpException error) {
				// HandleErrorBody raises PlatformUnavailableError when the message contains
				// "[trashed]"; every other error is rethrown.
				if (error.GetErrorCode() == SecurityProvider.PlatformUnavailableError) {
					url.Add("/trash");
					SendRequest(url.GetText(), AccessCompany, "");
				}
				else  {
					throw;
				}
			}
			finally {
				// Clears the hold first so this ResetAfterTransfer really resets.
				keepRequestState = false;
				ResetAfterTransfer();
			}
			ParseResource("/json", resource);
		}
		/// <summary>
		/// "partially_synced" gives 3, "not_synced" 2, "synced" 1 and any other text 0.
		/// </summary>
		private int ParseSyncState(string state) {
			if (CompareOrdinal(state, PartiallySyncedStateName) == 0) {
				return StatusCannotDeleteEditUploadCode;
			}
			else if (CompareOrdinal(state, NotSyncedStateName) == 0) {
				return AccessCollaborators;
			}
			else if (CompareOrdinal(state, SyncedStateName) == 0) {
				return AccessCompany;
			}
			return SyncStateNone;
		}
		/// <summary>
		/// Only 1 and 2 have names; other codes clear the result, and SendResourceUpdate then omits
		/// sync_state.
		/// </summary>
		private void SyncStateName(int state, TextBuffer result) {
			switch (state) {
			case AccessCompany:
				result.SetText(SyncedStateName);
				break;
			case AccessCollaborators:
				result.SetText(NotSyncedStateName);
				break;
			default:
				result.Clear();
				break;
			}
		}
		/// <summary>
		/// Format 1 gives "png" and any other value "jpg".
		/// </summary>
		private void ThumbnailFormatName(int format, TextBuffer result) {
			if (format == AccessCompany) {
				result.SetText(PngExtension);
			}
			else  {
				result.SetText(JpgExtension);
			}
		}
		private void ThumbnailSizeName(int size, TextBuffer result) {
			switch (size) {
			case AccessCompany:
				result.SetText(ThumbnailSize64Text);
				break;
			case AccessCollaborators:
				result.SetText(ThumbnailSize94Text);
				break;
			case ThumbnailSize128:
				result.SetText(ThumbnailSize128Text);
				break;
			case ThumbnailSize160:
				result.SetText(ThumbnailSize160Text);
				break;
			case ThumbnailSize256:
				result.SetText(ThumbnailSize256Text);
				break;
			case ThumbnailSize320:
				result.SetText(ThumbnailSize320Text);
				break;
			default:
				result.SetText(ThumbnailSize32Text);
				break;
			}
		}
		/// <summary>
		/// Hashes the upload source with formWriter, returning base64 text or raw bytes. The source
		/// is the first one available: the given bytes, filePath, the caller's stream, the local
		/// path, then uploadContent.
		/// </summary>
		private void ComputeDigest(ByteBuffer3 data, string filePath, bool closeInput, bool encodeBase64, TextBuffer result) {
			formWriter.ResetHash();
			formWriter.SetUsePlatformHash(UsePlatformHash);
			formWriter.SetHashId(TrustUnknown);
			formWriter.SetRawOutput(!encodeBase64);
			formWriter.ApplyConfig(closeInput ? "CloseInputStreamAfterProcessing=True":"CloseInputStreamAfterProcessing=False");
			long position = -1L;
			if (data.GetLength() > 0) {
				formWriter.SetHashValue(data.GetBytes());
			}
			else if (GetLength(filePath) > 0) {
				formWriter.SetFilePath(filePath);
			}
			else if (downloadTarget != null) {
				// Stream position is saved so the stream can be rewound after hashing when
				// closeInput is false.
				position = GetUploadStreamPosition();
				formWriter.SetInputSource(downloadTarget);
			}
			else if (LocalPath2.Length() > 0) {
				formWriter.SetFilePath(((TransferBase)this).GetCharsetModeValue());
			}
			else  {
				formWriter.SetHashValue(uploadContent.GetBytes());
			}
			formWriter.ProcessInput();
			if (!closeInput) {
				SeekUploadStream(position);
			}
			if (encodeBase64) {
				result.SetText(StringHelper.ToText(StringHelper.EncodeBase64(formWriter.GetFinalResult(), false)));
			}
			else  {
				result.SetBytes(formWriter.GetFinalResult());
				// Raw output goes in as bytes, then leading whitespace is trimmed.
				result.TrimStart();
			}
		}
		/// <summary>
		/// Needs more than two characters, so "d:" alone is not a folder id while "d:0" is.
		/// </summary>
		private bool IsFolderId(string resourceId) {
			return GetLength(resourceId) > 2 && CompareOrdinalLength(UserResourcePrefix, resourceId, 2) == 0;
		}
		private bool IsFileId(string resourceId) {
			return GetLength(resourceId) > 2 && CompareOrdinalLength(FileResourcePrefix, resourceId, 2) == 0;
		}
		/// <summary>
		/// Escapes a key for a JSON Pointer path: "~" must be replaced before "/", otherwise the
		/// "~1" from a slash would turn into "~01". Example: "a/b~c" becomes "a~1b~0c".
		/// </summary>
		private string EscapePointer(string value) {
			ContentHeaders.SetText(value);
			ContentHeaders.Replace("~", "~0");
			ContentHeaders.Replace("/", "~1");
			return ContentHeaders.GetText();
		}
		/// <summary>
		/// Runs one page of a listing. Mode 0 is a folder's items with marker paging, 2 the trash
		/// with offset paging, 1 a search and 3 a file's versions. The parsed page replaces
		/// resourceItems or is added to it, and the continuation for the next call is stored.
		/// </summary>
		private void ListItems(int listKind, string target) {
			TextBuffer url = new TextBuffer();
			bool isContinuation = false;
			switch (listKind) {
			case StatusNone:
			case AccessCollaborators:
				BuildResourceUrl("/items", target, url);
				if (maxResults > 0) {
					AddResponseIntHeader("limit", maxResults);
				}
				if (listKind == StatusNone) {
					AddResponseHeader("usemarker", "true");
				}
				// A stored marker counts only when the previous listing had the same mode, so a
				// folder marker is never sent as a trash offset.
				isContinuation = lastListingMode == listKind && listMarker.GetLength() > 0;
				if (isContinuation) {
					AddResponseHeader(listKind == StatusNone ? "marker":"offset", listMarker.GetText());
				}
				break;
			case AccessCompany:
				url.SetText(SearchUrl);
				AddResponseHeader(QueryName, target);
				if (maxSearchResults > 0) {
					AddResponseIntHeader("limit", maxSearchResults);
				}
				isContinuation = searchCursor.GetLength() > 0;
				if (isContinuation) {
					AddResponseHeader("offset", searchCursor.GetText());
				}
				// Search filters keep prefixed ids for the caller, but the API needs bare ones:
				// "d:12,d:34" becomes "12,34".
				int filterIndex = FindHeaderIndex(searchFilters, "ancestor_folder_ids");
				if (filterIndex > -1) {
					SortKey filter = (SortKey)searchFilters.Get(filterIndex);
					TextBuffer folderIds = new TextBuffer();
					folderIds.SetText(filter.GetValuePart());
					folderIds.Replace(UserResourcePrefix, "");
					filter.SetValuePart(folderIds.GetText());
				}
				break;
			case StatusCannotDeleteEditUploadCode:
				BuildResourceUrl("/versions", target, url);
				if (maxResults > 0) {
					AddResponseIntHeader("limit", maxResults);
				}
				isContinuation = versionOffset.GetLength() > 0;
				if (isContinuation) {
					AddResponseHeader("offset", versionOffset.GetText());
				}
				break;
			}
			// Version listings are the only ones sent without the default fields list.
			if (listKind != StatusCannotDeleteEditUploadCode) {
				AddResponseHeader("fields", defaultResourceFields.GetText());
			}
			bodyPending = true;
			SendRequest(url.GetText(), AccessCompany, "");
			// Items are kept only when AccumulatePages is on, the mode matches the previous call
			// and this call continued it; any other case starts a fresh list.
			if (!AccumulatePages || lastListingMode != listKind || !isContinuation) {
				resourceItems.Clear();
			}
			// For versions the file id is passed in, so each version record keeps the file's id.
			ParseEntries((listKind == StatusCannotDeleteEditUploadCode) ? target:"");
			switch (listKind) {
			case StatusNone:
				// Folder paging uses next_marker; a missing or null marker stores an empty one,
				// which ends the listing.
				SetRangeSpec(ParseIntLenient("/json/next_marker") && !base.IsNull() ? base.IsLegacyPlatformSecurity():"");
				break;
			case AccessCompany:
				ReadNextOffset(searchCursor);
				break;
			case AccessCollaborators:
				ReadNextOffset(listMarker);
				break;
			case StatusCannotDeleteEditUploadCode:
				ReadNextOffset(versionOffset);
				break;
			}
			lastListingMode = listKind;
		}
		/// <summary>
		/// Drops the first two characters when the second is ':', so "f:123" becomes "123" and
		/// "123" is unchanged. It uses the shared ContentHeaders buffer as scratch.
		/// </summary>
		private string StripPrefix(string resourceId) {
			ContentHeaders.SetText(resourceId);
			if (ContentHeaders.GetCharAt(AccessCompany) == ':') {
				ContentHeaders.RemoveStart(2);
			}
			return ContentHeaders.GetText();
		}
		/// <summary>
		/// Copies each account field present in the reply into its slot in the session record;
		/// absent fields leave their slot untouched, and role and status are converted to codes.
		/// </summary>
		private void ParseAccount(SessionState2 account) {
			if (ParseIntLenient("/json/address")) {
				account.SetTitle(base.IsLegacyPlatformSecurity());
			}
			if (ParseIntLenient("/json/created_at")) {
				account.SetAuthor(base.IsLegacyPlatformSecurity());
			}
			if (ParseIntLenient("/json/login")) {
				account.SetSubject(base.IsLegacyPlatformSecurity());
			}
			if (ParseIntLenient("/json/enterprise/id")) {
				account.SetSummary(base.IsLegacyPlatformSecurity());
			}
			if (ParseIntLenient(wN)) {
				account.SetNote(base.IsLegacyPlatformSecurity());
			}
			if (ParseIntLenient("/json/max_upload_size")) {
				account.SetTimestamp(base.GetLongValue());
			}
			if (ParseIntLenient("/json/modified_at")) {
				account.SetPath(base.IsLegacyPlatformSecurity());
			}
			if (ParseIntLenient("/json/name")) {
				account.SetHeader(base.IsLegacyPlatformSecurity());
			}
			if (ParseIntLenient("/json/phone")) {
				account.SetBody(base.IsLegacyPlatformSecurity());
			}
			if (ParseIntLenient("/json/role")) {
				account.SetRetryCount(ParseRole(base.IsLegacyPlatformSecurity()));
			}
			if (ParseIntLenient("/json/status")) {
				account.SetSequence(ParseStatus(base.IsLegacyPlatformSecurity()));
			}
			// Tags are joined with commas, e.g. ["a","b"] gives "a,b".
			if (ParseIntLenient("/json/my_tags")) {
				ValueStack tags = new ValueStack();
				CollectChildTexts(tags);
				JoinValues(tags, ",", ContentHeaders);
				account.SetTag(ContentHeaders.GetText());
			}
			if (ParseIntLenient("/json/space_amount")) {
				account.SetLengthLimit(base.GetLongValue());
			}
			if (ParseIntLenient("/json/space_used")) {
				account.SetExpiryTicks(base.GetLongValue());
			}
		}
		/// <summary>
		/// Parses each element of /json/entries from index 1 up to the child count as one metadata
		/// instance.
		/// </summary>
		private void ParseMetadataList() {
			TextBuffer path = new TextBuffer();
			base.ApplyConfig(EntriesJsonPath);
			for (int count = base.StartTimeoutClock(), index = AccessCompany; index <= count; index++) {
				path.Format(EntryIndexJsonPathFormat, new object[] {
										index
								});
				ParseMetadataInstance(path.GetText());
			}
		}
		/// <summary>
		/// Reads the instance's $parent, $scope and $template, then adds one item per remaining key
		/// with those three as filters, reporting each through ReportEntryEvent.
		/// </summary>
		private void ParseMetadataInstance(string path) {
			TextBuffer parent = new TextBuffer();
			TextBuffer scope = new TextBuffer();
			TextBuffer templateKey = new TextBuffer();
			AddRequestHeader(path, "/$parent");
			parent.SetText(base.IsLegacyPlatformSecurity());
			// Converts the API's parent form to a local id, e.g. "file_123" to "f:123" and
			// "folder_9" to "d:9".
			parent.Replace("file_", FileResourcePrefix);
			parent.Replace("folder_", UserResourcePrefix);
			AddRequestHeader(path, "/$scope");
			scope.SetText(base.IsLegacyPlatformSecurity());
			AddRequestHeader(path, "/$template");
			templateKey.SetText(base.IsLegacyPlatformSecurity());
			base.ApplyConfig(path);
			for (JsonNode node = Session.GetDocumentTree().GetFirstChild(); node != null; node = node.GetNextSibling()) {
				// Keys starting with "$" are system fields and are skipped.
				if (CompareOrdinalLength("$", node.GetName(), AccessCompany) != TrustUnknown) {
					FieldMatcher item = new FieldMatcher();
					item.SetOwnerFilter(parent.GetText());
					item.SetNameFilter(scope.GetText());
					item.SetValueFilter(templateKey.GetText());
					item.SetGroupFilter(node.GetName());
					ParseMetadataValue(node, item);
					metadataOperations.Add(item);
					ReportEntryEvent(item.GetGroupFilter(), item.GetRegionFilter(), item.GetMode(), item.GetNameFilter(), item.GetValueFilter(), item.GetOwnerFilter());
				}
			}
		}
		/// <summary>
		/// Sets the item's value text and mode from the node's tag. Tag 3 marks the value as a
		/// number (mode 1); tag 1 gathers the children's non-empty GetKey texts into a comma list
		/// with mode 2, e.g. a, empty and b give "a,b". Tags 2 and 4 copy the text, tag 5 leaves
		/// the item unchanged, and any other tag raises ServerError.
		/// </summary>
		private void ParseMetadataValue(JsonNode node, FieldMatcher item) {
			int nodeType = node.GetTag();
			switch (nodeType) {
			case 5:
				return;
			case 3:
				item.SetMode(ValueKindNumber);
				item.SetRegionFilter(node.GetKey());
				break;
			case 1:
				item.SetMode(AdminRoleCode);
				TextBuffer values = new TextBuffer();
				for (JsonNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
					if (GetLength(child.GetKey()) > TrustUnknown) {
						if (values.GetLength() > 0) {
							values.Append(',');
						}
						values.Add(child.GetKey());
					}
				}
				item.SetRegionFilter(values.GetText());
				break;
			case 2:
			case 4:
				item.SetRegionFilter(node.GetKey());
				break;
			default:
				throw new PgpException(TransferBase.ServerError, "Could not parse metadata item type.");
			}
		}
		/// <summary>
		/// Parses each page entry from index 1 up to the child count into a record, adds it to
		/// resourceItems and reports it to the event sink.
		/// </summary>
		private void ParseEntries(string fileId) {
			TextBuffer path = new TextBuffer();
			base.ApplyConfig("/json/entries");
			for (int count = base.StartTimeoutClock(), index = AccessCompany; index <= count; index++) {
				path.Format(EntryIndexJsonPathFormat, new object[] {
										index
								});
				AddRequestHeader(path.GetText(), "/type");
				// web_link entries are skipped, since ParseResource accepts only files, file
				// versions and folders.
				if (CompareOrdinal("web_link", base.IsLegacyPlatformSecurity()) != TrustUnknown) {
					ContactRecord resource = new ContactRecord();
					resource.SetZip(fileId);
					ParseResource(path.GetText(), resource);
					resourceItems.Add(resource);
					ForwardEntryItem(resource.GetZip(), resource.GetFax(), resource.GetAddress(), resource.GetRank(), resource.GetPhone(), resource.GetNote(), resource.GetCreated(), resource.GetKey(), resource.GetCity(), resource.GetCountry(), resource.GetLocked(), resource.GetLabel());
				}
			}
		}
		/// <summary>
		/// Fills a record from the object at path, setting rank 0 for files and versions or 1 for
		/// folders. Other types raise ServerError. Fields missing from the reply, and most that are
		/// JSON null, leave the record's slot as it was.
		/// </summary>
		private void ParseResource(string path, ContactRecord resource) {
			TextBuffer type = new TextBuffer();
			AddRequestHeader(path, "/type");
			type.SetText(base.IsLegacyPlatformSecurity());
			bool isVersion = type.Equal("file_version");
			if (isVersion||type.StartsWith(TransferBase.FileResourceType)) {
				resource.SetRank(AccessOpen);
			}
			else if (type.Equal("folder")) {
				resource.SetRank(AccessCompany);
			}
			else  {
				throw new PgpException(TransferBase.ServerError, "Couldn't parse resource; unsupported type.");
			}
			// The base. calls read the value at the path just tested; this class's own IsNull,
			// GetLongValue and IsLegacyPlatformSecurity return settings instead.
			if (ExistsAt(path, "/content_created_at") && !base.IsNull()) {
				resource.SetName(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/content_modified_at") && !base.IsNull()) {
				resource.SetAlias(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/created_by/login")) {
				resource.SetEmail(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/created_at") && !base.IsNull()) {
				resource.SetPhone(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/description")) {
				resource.SetAddress(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/etag") && !base.IsNull()) {
				resource.SetCity(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/expires_at") && !base.IsNull()) {
				resource.SetRegion(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/sha1")) {
				resource.SetCountry(base.IsLegacyPlatformSecurity());
			}
			// A version's id is its version key, while the record keeps the file id set by
			// ParseEntries; other types get their id with "f:" or "d:".
			if (ExistsAt(path, "/id")) {
				if (isVersion) {
					resource.SetKey(base.IsLegacyPlatformSecurity());
				} else {
					resource.SetZip(AddPrefix(base.IsLegacyPlatformSecurity(), resource.GetRank() == AccessOpen));
				}
			}
			if (ExistsAt(path, "/modified_by/login")) {
				resource.SetWeb(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/modified_at")) {
				resource.SetNote(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/name")) {
				resource.SetFax(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/owned_by/login")) {
				resource.SetMobile(base.IsLegacyPlatformSecurity());
			}
			// Parents are always folders, so they get "d:".
			if (ExistsAt(path, "/parent/id")) {
				resource.SetPager(AddPrefix(base.IsLegacyPlatformSecurity(), false));
			}
			if (ExistsAt(path, "/purged_at") && !base.IsNull()) {
				resource.SetSource(base.IsLegacyPlatformSecurity());
			}
			if (ExistsAt(path, "/shared_link") && !base.IsNull()) {
				if (ExistsAt(path, "/shared_link/url")) {
					resource.SetLabel(base.IsLegacyPlatformSecurity());
				}
				if (ExistsAt(path, "/shared_link/effective_access")) {
					resource.SetOrder(ParseAccess(base.IsLegacyPlatformSecurity()));
				}
				if (ExistsAt(path, "/shared_link/permissions/can_download")) {
					resource.SetEnabled(base.GetResponseState());
				}
				if (ExistsAt(path, "/shared_link/download_url") && !base.IsNull()) {
					resource.SetFormat(base.IsLegacyPlatformSecurity());
				}
				if (ExistsAt(path, "/shared_link/unshared_at") && !base.IsNull()) {
					resource.SetPrefix(base.IsLegacyPlatformSecurity());
				}
				if (ExistsAt(path, "/shared_link/is_password_enabled")) {
					resource.SetHidden(base.GetResponseState());
				}
			}
			if (ExistsAt(path, "/size")) {
				resource.SetCreated(base.GetLongValue());
			}
			if (ExistsAt(path, "/sync_state")) {
				resource.SetWeight(ParseSyncState(base.IsLegacyPlatformSecurity()));
			}
			if (ExistsAt(path, "/tags")) {
				ValueStack tags = new ValueStack();
				CollectChildTexts(tags);
				JoinValues(tags, ",", type);
				resource.SetSuffix(type.GetText());
			}
			// Anything other than "active", e.g. "trashed", sets the flag DeleteResource uses to
			// pick the /trash endpoint.
			if (ExistsAt(path, "/item_status")) {
				resource.SetLocked(CompareOrdinal(StatusActiveName, base.IsLegacyPlatformSecurity()) != TrustUnknown);
			}
			if (ExistsAt(path, "/trashed_at") && !base.IsNull()) {
				resource.SetCode(base.IsLegacyPlatformSecurity());
			}
			// For files this replaces any version key set above with the current version id.
			if (ExistsAt(path, "/file_version/id")) {
				resource.SetKey(base.IsLegacyPlatformSecurity());
			}
		}
		/// <summary>
		/// Takes the id from the wN path, or else from the first entry of /json/entries, and adds
		/// the prefix for the given kind; finding neither raises ServerError.
		/// </summary>
		private string ParseResourceId(bool isFile) {
			if (ParseIntLenient(wN)) {
				return AddPrefix(base.IsLegacyPlatformSecurity(), isFile);
			}
			else if (ExistsAt(EntriesJsonPath, "/[1]/id")) {
				return AddPrefix(base.IsLegacyPlatformSecurity(), isFile);
			}
			throw new PgpException(TransferBase.ServerError, "Cannot parse resource Id from response.");
		}
		/// <summary>
		/// Stores the session's status URL and expiry, sets FragmentSize to part_size, and derives
		/// the resume point from the parts already processed.
		/// </summary>
		private void ParseUploadSession() {
			base.ApplyConfig("/json/session_endpoints/status");
			uploadSessionId.SetText(base.IsLegacyPlatformSecurity());
			base.ApplyConfig("/json/session_expires_at");
			uploadSessionExpiry.SetText(base.IsLegacyPlatformSecurity());
			base.ApplyConfig("/json/part_size");
			FragmentSize = base.GetIntValue();
			base.ApplyConfig("/json/num_parts_processed");
			// Part size 8388608 with 3 parts processed gives StartByte 25165824.
			StartByte = (long)FragmentSize * base.GetLongValue();
		}
		private string AddPrefix(string id, bool isFile) {
			ContentHeaders.SetText(isFile ? FileResourcePrefix : UserResourcePrefix);
			ContentHeaders.Add(id);
			return ContentHeaders.GetText();
		}
		/// <summary>
		/// Creating a session needs a JSON body, so the content type is set explicitly before the
		/// request.
		/// </summary>
		private void CreateUploadSession(string url, string body) {
			uploadResumed = true;
			SetContentType("application/json");
			SendRequest(url, AccessCollaborators, body);
			ParseUploadSession();
		}
		/// <summary>
		/// Collects every uploaded part of the session into one comma-separated text of part
		/// objects, fetching page after page until ReadNextOffset finds no next offset.
		/// </summary>
		private void ListUploadedParts(TextBuffer parts) {
			TextBuffer url = new TextBuffer();
			CheckNotEmpty(uploadSessionId.GetText(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
			url.SetText(uploadSessionId.GetText());
			url.Add("/parts");
			SetContentType("");
			parts.Clear();
			TextBuffer chunk = new TextBuffer();
			do {
				uploadResumed = true;
				if (chunk.GetLength() > 0) {
					AddResponseHeader("offset", chunk.GetText());
				}
				SendRequest(url.GetText(), AccessCompany, "");
				Session.SetShowXText(true);
				if (!TryReadValue(EntriesJsonPath, chunk)) {
					throw new PgpException(TransferBase.ServerError, "Failed to commit resumable upload.");
				}
				// Keeps what lies between the outer brackets, so [{"a":1},{"b":2}] contributes
				// {"a":1},{"b":2}.
				chunk.KeepRange(chunk.IndexOf('[') + AccessCompany, chunk.LastIndexOf(']'));
				chunk.TrimEnd();
				if (parts.GetLength() > 0) {
					parts.Append(',');
				}
				parts.Add(chunk.GetText());
				// The chunk buffer is reused for the next offset, which is sent from the second
				// page on and ends the loop when empty.
				ReadNextOffset(chunk);
			} while (chunk.GetLength() > 0);
		}
		/// <summary>
		/// Uploads a new file (isUpdate false) or new content for an existing one. Non-files, and
		/// updates with no data, return without a request.
		/// </summary>
		private void UploadResource(ContactRecord resource, bool isUpdate) {
			// A resume needs chunked transfer on and a non-zero StartByte, and it also needs the
			// session URL.
			bool resuming = AllowTransferEventOnly && StartByte > 0L;
			if (resuming && uploadSessionId.GetLength() == 0) {
				throw new PgpException(TransferBase.ResumeError, "UploadSessionId must be set before attempting to resume an upload.");
			}
			GetRequestUrl();
			TextBuffer tempFile = new TextBuffer();
			bool encrypted = false;
			long length = GetUploadLength(uploadContent);
			if (resource.GetRank() != TrustUnknown || (length == 0L & isUpdate)) {
				return;
			}
			else if (length > 0L || downloadTarget != null) {
				// With an encryption input the data is first encrypted into a temp file, and that
				// file's size replaces the length.
				if (HasEncryptionInput()) {
					GetTempPathFile(tempFile);
					EncryptOrDecrypt(tempFile.GetText(), true, uploadContent, downloadTarget);
					encrypted = true;
					length = GetRemoteFileSize(tempFile.GetText());
				}
			}
			// Without chunked transfer every upload is one multipart request; with it, any
			// non-empty upload goes through a session.
			bool chunked = resuming || AllowTransferEventOnly && length > 0L;
			long streamPosition = -1L;
			// The caller's stream position is saved so it can be rewound for the whole-file digest
			// after the chunks are sent.
			if (chunked && !encrypted && downloadTarget != null) {
				streamPosition = GetUploadStreamPosition();
			}
			// The close-after-transfer setting is captured through IsWriterOpen so the finally
			// block can put it back after the chunked path turns it off.
			bool closeInput = IsWriterOpen();
			TextBuffer savedContentType = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			try {
				savedContentType.SetText(GetContentType());
				savedHeaders.SetText(GetOtherHeaders());
				GetEncodeUrl();
				// While verboseLogging is true SendBytes skips its GetEncodeUrl call between the
				// several requests of one upload; the finally block clears it.
				verboseLogging = true;
				TextBuffer attributes = new TextBuffer();
				// A resumed upload already has its session, so no attributes are built.
				if (!resuming) {
					base.UpdateDelayClock();
					SetupSession.WriteStartObject();
					if (!isUpdate) {
						WriteElement(chunked ? "file_name" : "name", resource.GetFax());
					}
					if (chunked) {
						WriteLong("file_size", length);
						if (!isUpdate) {
							WriteElement("folder_id", StripPrefix(resource.GetPager()));
						}
					}
					else {
						WriteElementIfPresent("content_modified_at", clientModifiedTime.GetText(), AccessCollaborators);
						if (!isUpdate) {
							WriteElementIfPresent("content_created_at", clientCreatedTime.GetText(), AccessCollaborators);
							SetupSession.WritePropertyName("parent");
							SetupSession.WriteStartObject();
							WriteElement("id", StripPrefix(resource.GetPager()));
							SetupSession.WriteEndObject();
						}
					}
					SetupSession.WriteEndObject();
					attributes.SetText(SetupSession.GetOutputText());
					// An empty attributes object is dropped, so UploadMultipart sends no
					// attributes part.
					if (attributes.Equal("{}")) {
						attributes.Clear();
					}
				}
				TextBuffer url = new TextBuffer();
				url.SetText(UploadBaseUrl);
				// Updates go to /files/<id>, e.g. /files/123/content or
				// /files/123/upload_sessions.
				if (isUpdate && !resuming) {
					url.AppendFormat("/%s", new object[] {
											StripPrefix(resource.GetZip())
									});
				}
				if (chunked) {
					if (!resuming) {
						url.Add("/upload_sessions");
						CreateUploadSession(url.GetText(), attributes.GetText());
					}
					if (streamPosition > -1L) {
						SetCloseStreamAfterTransfer(false);
					}
					// Sends the data in chunks; OnChunkTransferred posts each chunk and advances
					// StartByte.
					ProcessTransfer(length, uploadContent, tempFile.GetText());
					ByteBuffer3 noData = new ByteBuffer3();
					TextBuffer headers = new TextBuffer();
					TextBuffer digest = new TextBuffer();
					SeekUploadStream(streamPosition);
					// The whole file is hashed again for the commit's Digest header.
					ComputeDigest(noData, tempFile.GetText(), closeInput, true, digest);
					headers.Format("Digest: sha=%s\r\n", new object[] {
											digest.GetText()
									});
					if (isUpdate && GetLength(resource.GetCity()) > 0) {
						headers.AppendFormat("If-Match: %s\r\n", new object[] {
												resource.GetCity()
										});
					}
					SetOtherHeaders(headers.GetText());
					SetContentType("application/json");
					// The digest buffer is reused: its text is already in the header, and
					// ListUploadedParts now replaces it with the part list that the commit body
					// sends.
					ListUploadedParts(digest);
					// ListUploadedParts cleared the content type for its GET requests, so JSON is
					// set again for the commit.
					SetContentType("application/json");
					base.UpdateDelayClock();
					SetupSession.WriteStartObject();
					if (clientModifiedTime.GetLength() > 0) {
						SetupSession.WritePropertyName("attributes");
						SetupSession.WriteStartObject();
						WriteElement("content_modified_at", clientModifiedTime.GetText());
						SetupSession.WriteEndObject();
					}
					SetupSession.WritePropertyName("parts");
					SetupSession.WriteStartArray();
					SetupSession.WriteStringValue(digest.GetText());
					SetupSession.WriteEndArray();
					SetupSession.WriteEndObject();
					// The commit goes to the session URL plus /commit, with optional
					// content_modified_at attributes and the parts list.
					url.SetText(uploadSessionId.GetText());
					url.Add("/commit");
					uploadResumed = true;
					SendRequest(url.GetText(), AccessCollaborators, SetupSession.GetOutputText());
					return;
				}
				url.Add("/content");
				// Simple uploads send the etag as If-Match only when updating.
				UploadMultipart(url.GetText(), resource.GetFax(), isUpdate ? resource.GetCity() : "", attributes, tempFile.GetText());
			}
			finally {
				// Removes the encrypted temp file and restores the content type, headers and
				// stream setting even when a request failed.
				if (encrypted) {
					DeleteLocalFile(tempFile.GetText());
				}
				SetContentType(savedContentType.GetText());
				SetOtherHeaders(savedHeaders.GetText());
				verboseLogging = false;
				ResetAfterTransfer();
				SetCloseStreamAfterTransfer(closeInput);
			}
		}
		/// <summary>
		/// Returns the file's size, or -1 when the id is not a file, the reply has no size, or the
		/// request fails, since request errors are swallowed.
		/// </summary>
		private long GetFileSize(string fileId, string version) {
			long size = -1L;
			if (!IsFileId(fileId)) {
				return size;
			}
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("", fileId, url);
			AddResponseHeaderIfSet("version", version);
			AddResponseHeader("fields", "size");
			try {
				SendRequest(url.GetText(), AccessCompany, "");
				if (ParseIntLenient("/json/size")) {
					size = base.GetLongValue();
				}
			}
			catch (PgpException) {
            }
			return size;
		}
		/// <summary>
		/// Sends a PATCH-style update of one record: the parent when set, then either just an
		/// optional name or the full name, description, tags and folder sync state. The record's
		/// etag goes out as If-Match.
		/// </summary>
		private void SendResourceUpdate(ContactRecord resource, bool nameOnly) {
			TextBuffer buffer = new TextBuffer();
			base.UpdateDelayClock();
			SetupSession.WriteStartObject();
			// An empty parent produces an empty id and no parent object.
			buffer.SetText(StripPrefix(resource.GetPager()));
			if (buffer.GetLength() > 0) {
				SetupSession.WritePropertyName("parent");
				SetupSession.WriteStartObject();
				WriteElement("id", buffer.GetText());
				SetupSession.WriteEndObject();
			}
			if (nameOnly) {
				WriteElementIfPresent("name", resource.GetFax(), AccessCollaborators);
			}
			else  {
				ValueStack tags = new ValueStack();
				WriteElement("name", resource.GetFax());
				WriteElement("description", resource.GetAddress());
				// Tags are stored comma-joined and sent as a JSON list.
				ParseValues(resource.GetSuffix(), ",", tags);
				WriteChildList("tags", tags, AccessCollaborators);
				if (resource.GetRank() == AccessCompany) {
					SyncStateName(resource.GetWeight(), buffer);
					WriteElementIfPresent("sync_state", buffer.GetText(), AccessCollaborators);
				}
			}
			SetupSession.WriteEndObject();
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			BuildResourceUrl("", resource.GetZip(), url);
			savedHeaders.SetText(GetOtherHeaders());
			if (GetLength(resource.GetCity()) > 0) {
				headers.Format("If-Match: %s\r\n", new object[] {
										resource.GetCity()
								});
			}
			try {
				uploadResumed = true;
				SetOtherHeaders(headers.GetText());
				AddResponseHeader("fields", defaultResourceFields.GetText());
				SendRequest(url.GetText(), ThumbnailSize256, SetupSession.GetOutputText());
			}
			finally {
				SetOtherHeaders(savedHeaders.GetText());
				ResetAfterTransfer();
			}
		}
		/// <summary>
		/// Builds the shared_link body and sends it to the resource, asking only for the
		/// shared_link field back. For removal, the shared_link member itself goes through
		/// SetAuthorizationString.
		/// </summary>
		private void SendSharedLink(string resourceId, bool remove) {
			base.UpdateDelayClock();
			SetupSession.WriteStartObject();
			if (remove) {
				SetAuthorizationString(SharedLinkFieldName);
			}
			else  {
				TextBuffer access = new TextBuffer();
				AccessName(createLinkAccessLevel, access);
				SetupSession.WritePropertyName(SharedLinkFieldName);
				SetupSession.WriteStartObject();
				WriteElement("access", access.GetText());
				WriteElementIfPresent("unshared_at", sharedLinkExpiration.GetText(), AccessCollaborators);
				// The literal text "null" for the password goes through SetAuthorizationString,
				// like the removed link; any other non-empty text is written as the password.
				if (sharedLinkPassword.Equal("null")) {
					SetAuthorizationString("password");
				}
				else if (sharedLinkPassword.GetLength() > 0) {
					WriteElement("password", sharedLinkPassword.GetText());
				}
				// Collaborator-only links (2) carry no permissions object.
				if (createLinkAccessLevel != AccessCollaborators) {
					SetupSession.WritePropertyName("permissions");
					SetupSession.WriteStartObject();
					WriteBoolean("can_download", createLinkAllowDownloads);
					SetupSession.WriteEndObject();
				}
				SetupSession.WriteEndObject();
			}
			SetupSession.WriteEndObject();
			TextBuffer url = new TextBuffer();
			BuildResourceUrl("", resourceId, url);
			AddResponseHeader("fields", SharedLinkFieldName);
			uploadResumed = true;
			SendRequest(url.GetText(), ThumbnailSize256, SetupSession.GetOutputText());
		}
		/// <summary>
		/// Sends a simple upload as multipart/form-data: an optional attributes part first, then
		/// the file part named after the file. Extra headers carry Content-MD5 when hashing is on
		/// and If-Match when an etag is given.
		/// </summary>
		private void UploadMultipart(string url, string fileName, string etag, TextBuffer attributes, string filePath) {
			TextBuffer headers = new TextBuffer();
			MimePart2 filePart;
			if (hashSimpleUploads) {
				ByteBuffer3 noData = new ByteBuffer3();
				TextBuffer digest = new TextBuffer();
				// The digest is taken as raw output, without base64 encoding, for the Content-MD5
				// header.
				ComputeDigest(noData, filePath, false, false, digest);
				headers.Format("Content-MD5: %s\r\n", new object[] {
										digest.GetText()
								});
			}
			if (GetLength(etag) > 0) {
				headers.AppendFormat("If-Match: %s\r\n", new object[] {
										etag
								});
			}
			multipartBody.OpenRecordFile();
			if (attributes.GetLength() > 0) {
				MimePart2 attributesPart = new MimePart2();
				attributesPart.SetEncodingIndex(4);
				attributesPart.SetHeadersFromString(AttributesPartHeader);
				attributesPart.SetData(attributes.GetBytes());
				multipartBody.GetParts().AddItem(attributesPart);
			}
			filePart = new MimePart2();
			// The file part's source follows the same priority as ComputeDigest: temp file,
			// stream, local path, then in-memory bytes.
			if (GetLength(filePath) > 0) {
				filePart.SetTextContent(filePath);
			}
			else if (downloadTarget != null) {
				filePart.SetSource(downloadTarget);
			}
			else if (LocalPath2.Length() > 0) {
				filePart.SetTextContent(((TransferBase)this).GetCharsetModeValue());
			}
			else if (uploadContent.GetLength() > 0) {
				filePart.Data = uploadContent.GetBytes();
			}
			TextBuffer partHeaders = new TextBuffer();
			partHeaders.Format(FilePartHeaderFormat, new object[] {
									fileName
							});
			filePart.SetEncodingIndex(4);
			filePart.SetHeadersFromString(partHeaders.GetText());
			multipartBody.GetParts().AddItem(filePart);
			bool useTempFile = false;
			try {
				// With UploadTempFile set the body is written to that file and sent from it;
				// otherwise it is built in memory and sent as bytes.
				if (uploadTempFile.GetLength() > 0) {
					useTempFile = true;
					multipartBody.SetTempFilePath(uploadTempFile.GetText());
					multipartBody.GetCharsetModeValue();
					SetLocalPath(uploadTempFile.GetText());
				}
				else  {
					multipartBody.GetActiveThread();
				}
				TextBuffer contentType = new TextBuffer();
				contentType.Format("multipart/form-data; boundary=\"%s\"", new object[] {
										multipartBody.GetBoundary()
								});
				SetContentType(contentType.GetText());
				SetOtherHeaders(headers.GetText());
				uploadResumed = true;
				if (useTempFile) {
					// Progress is set up with the body size before sending, either the temp file's
					// size or the byte count.
					EnterProgress(GetRemoteFileSize(uploadTempFile.GetText()));
					SendRequest(url, AccessCollaborators, "");
				}
				else  {
					byte[] body = multipartBody.GetBody();
					EnterProgress(body.Length);
					SendBytes(url, AccessCollaborators, body, body.Length, true);
				}
			}
			finally {
				if (useTempFile) {
					// The temp body file is deleted even when the send failed.
					DeleteLocalFile(uploadTempFile.GetText());
				}
			}
		}
		/// <summary>
		/// Sends one chunk of a session upload with its byte range and SHA digest, then moves
		/// StartByte past it.
		/// </summary>
		protected internal override void OnChunkTransferred(ByteBuffer3 chunk, long totalLength) {
			uploadResumed = true;
			TextBuffer digest = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			ComputeDigest(chunk, "", false, true, digest);
			// StartByte 0, a chunk of 8388608 bytes and a total of 20000000 give "Content-Range:
			// bytes 0-8388607/20000000".
			headers.Format("Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n", new object[] {
								StartByte,
								StartByte + chunk.GetLength() - AccessCompany,
								totalLength,
								digest.GetText()
						});
			SetOtherHeaders(headers.GetText());
			SetContentType("application/octet-stream");
			SendBytes(uploadSessionId.GetText(), ThumbnailSize256, chunk.GetBytes(), chunk.GetLength(), true);
			StartByte += chunk.GetLength();
		}
		/// <summary>
		/// Builds the final URL: the searchFilters pairs unless uploadResumed is set, then any
		/// query already in the URL split into pairs, then every pair in ResponseHeaders
		/// URL-encoded after "?" and "&amp;".
		/// </summary>
		private void BuildRequestUrl(string url, TextBuffer result) {
			result.SetText(url);
			result.Trim();
			int queryStart;
			if (!uploadResumed) {
				for (int index = 0; index < searchFilters.GetCount(); index++) {
					SortKey filter = (SortKey)searchFilters.Get(index);
					AddResponseHeader(filter.GetKeyPart(), filter.GetValuePart());
				}
			}
			// "...?a=1&b" is cut at "?" and re-added as a=1 and b with an empty value; a pair
			// starting with "=" is dropped.
			queryStart = result.IndexOf('?');
			if (queryStart > -1) {
				ValueStack pairs = new ValueStack();
				ParseValues(result.Substring(queryStart + AccessCompany), "&", pairs);
				result.KeepRange(TrustUnknown, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for (int index = 0; index < pairs.Count(); index++) {
					name.SetText(pairs.ItemAsText(index));
					int separator = name.IndexOf('=');
					if (separator < 0 || separator >= name.GetLength() - AccessCompany) {
						value.Clear();
					}
					else {
						if (separator > 0) {
							value.SetText(name.Substring(separator + AccessCompany));
							name.KeepRange(TrustUnknown, separator);
						}
						else {
							continue;
						}
					}
					AddResponseHeader(name.GetText(), value.GetText());
				}
			}
			for (int index = 0; index < ResponseHeaders.GetCount(); index++) {
				SortKey parameter = (SortKey)ResponseHeaders.Get(index);
				result.Append(index > TrustUnknown ? '&' : '?');
				result.AppendEncoded(parameter.GetKeyPart());
				result.Append('=');
				result.AppendEncoded(parameter.GetValuePart());
			}
		}
		/// <summary>
		/// Sends a request with the given bytes as body, -1 meaning all of data. It builds the URL
		/// with BuildRequestUrl and always resets the per-request state afterwards.
		/// </summary>
		protected internal override void SendBytes(string url, int method, byte[] data, int length, bool flag) {
			if (length < 0) {
				length = data.Length;
			}
			TextBuffer requestUrl = new TextBuffer();
			TextBuffer savedContentType = new TextBuffer();
			try {
				// A pending body flag sends this request with no content type; the saved type is
				// restored in the finally block.
				if (bodyPending) {
					savedContentType.SetText(GetContentType());
					SetContentType("");
				}
				BuildRequestUrl(url, requestUrl);
				SetUrl(requestUrl.GetText());
				SetPostDataRange(data, TrustUnknown, length);
				ExecuteRequest(method, flag);
			}
			finally {
				if (savedContentType.GetLength() > 0) {
					SetContentType(savedContentType.GetText());
				}
				if (!verboseLogging) {
					GetEncodeUrl();
				}
				GetAllowCompression();
				ResetAfterTransfer();
			}
		}
		/// <summary>
		/// Clears the per-request flags and the base state, except while keepRequestState is set
		/// for FetchResource's retry.
		/// </summary>
		protected internal override void ResetAfterTransfer() {
			if (!keepRequestState) {
				bodyPending = false;
				uploadResumed = false;
				base.ResetAfterTransfer();
			}
		}
		/// <summary>
		/// Turns an error reply into an exception whose message reads "Server Error [code]:
		/// message". Authorization failures raise 603 and "[trashed]" raises
		/// PlatformUnavailableError, which FetchResource catches to retry. Everything else,
		/// including replies that cannot be parsed, raises ServerError.
		/// </summary>
		protected internal override void HandleErrorBody(TextBuffer response) {
			TextBuffer message = new TextBuffer();
			base.GetPostDataAfterNegotiate();
			try {
				Session.SetInputText(response.GetText());
				Session.ProcessInput();
				Session.SetFilterPath("/json/code");
				message.Format("Server Error [%s]", new object[] {
										base.IsLegacyPlatformSecurity()
								});
				if (ParseIntLenient("/json/message")) {
					message.AppendFormat(": %s", new object[] {
												base.IsLegacyPlatformSecurity()
										});
				}
			}
			catch (System.Exception) {
				message.SetText("Unable to parse the response error from the received data.");
			}
			if (message.Contains("unauthorized") || message.Contains("invalid_grant") || message.Contains("access_denied_insufficient_permissions")) {
				throw new PgpException(603, message.GetText());
			}
			else if (message.Contains("[trashed]")) {
				throw new PgpException(SecurityProvider.PlatformUnavailableError, message.GetText());
			}
			else  {
				throw new PgpException(TransferBase.ServerError, message.GetText());
			}
		}
		/// <summary>
		/// Relays to the owner when it implements IStampedWriter; otherwise the call does nothing.
		/// </summary>
		public override void ReportBits(int first, int second, bool[] bits) {
			if (eventSink != null) {
				eventSink.ReportBits(first, second, bits);
			}
		}
		/// <summary>
		/// Reports one parsed metadata item; a no-op without an event sink.
		/// </summary>
		public void ReportEntryEvent(string name, string value, int mode, string scope, string templateKey, string parentId) {
			if (eventSink != null) {
				eventSink.ReportEntryEvent(name, value, mode, scope, templateKey, parentId);
			}
		}
		/// <summary>
		/// Reports one parsed resource record; a no-op without an event sink.
		/// </summary>
		public void ForwardEntryItem(string id, string name, string description, int kind, string createdAt, string contentCreatedAt, long size, string versionKey, string etag, string sha1, bool isTrashed, string sharedLinkUrl) {
			if (eventSink != null) {
				eventSink.ForwardEntryItem(id, name, description, kind, createdAt, contentCreatedAt, size, versionKey, etag, sha1, isTrashed, sharedLinkUrl);
			}
		}
	}
}
