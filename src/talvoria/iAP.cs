/*
 * Wraps a cloud file-storage REST service so that callers can manage files and folders. Callers
 * can list, search, copy, move, delete, lock and share files and folders, edit metadata, read
 * versions and account details, and upload content either as one multipart POST or through a
 * chunked upload session. Ids carry a "d:" or "f:" prefix, which BuildResourceUrl turns into the
 * folders or files endpoint. Each public operation builds its JSON body through base.E and hands
 * the URL to g or AO, and AO calls BuildRequestUrl to add the queued query parameters. rd then
 * clears the one-request flags unless keepRequestState holds them for a retry. Parsed results go
 * into the resources, metadataItems and account members and are also sent as events to the owner
 * when the owner implements iYU, and settings are read and written by name through QZ.
 */
namespace talvoria
{
    /// <summary>
    /// Implements iYU itself, and its b, O and t methods pass each event on to eventSink when one
    /// exists. Parsing code calls O and t on this object, so the owner receives events and
    /// subclasses can override them.
    /// </summary>
    internal class iAP : iAl, iYU, iYD, iPP
    {
        // --------------------------------------------------------------------------
        // Account roles
        private const int RoleUser = 0;
        private const int RoleCoadmin = 1;
        private const int RoleAdmin = 2;
        /// <summary>
        /// ParseRole compares response text against these names only. Any other value, including an
        /// empty one, becomes RoleUser (0).
        /// </summary>
        private const string RoleUserName = "user";
        private const string RoleCoadminName = "coadmin";
        private const string RoleAdminName = "admin";

        // *************************************
        // ***** Account status *****
        // *************************************
        private const int StatusActive = 0;
        private const int StatusInactive = 1;
        private const int StatusCannotDeleteEdit = 2;
        private const int StatusCannotDeleteEditUpload = 3;
        /// <summary>
        /// ParseStatus checks the longest name first, so "cannot_delete_edit_upload" is never taken
        /// for "cannot_delete_edit". Any unmatched value maps to StatusActive.
        /// </summary>
        private const string StatusActiveName = "active";
        private const string StatusInactiveName = "inactive";
        private const string StatusCannotDeleteEditName = "cannot_delete_edit";
        private const string StatusCannotDeleteEditUploadName = "cannot_delete_edit_upload";

        // *****************************************
        // ***** Default metadata scope and template *****
        // *****************************************
        private const string DefaultMetadataScope = "global";
        /// <summary>
        /// Used whenever a caller passes an empty scope or template. SendMetadata treats only this
        /// exact pair as the properties template, whose values are always written as plain strings
        /// and never split into arrays.
        /// </summary>
        private const string DefaultMetadataTemplate = "properties";

        // *************************************
        // ***** DownloadType Property *****
        // *************************************
        private const int DownloadFile = 0;
        /// <summary>
        /// ya reads downloadType as 0 for file content and 1 for a thumbnail. The setter p rejects
        /// every other value with error 202.
        /// </summary>
        private const int DownloadThumbnail = 1;

        // *************************************
        // ***** Folder ids and list modes *****
        // *************************************
        protected internal const string W = "d:0";
        /// <summary>
        /// Like W, the trash id passes IsFolderId because it starts with "d:" and is longer than
        /// two characters. For example, BuildResourceUrl("/items", "d:trash") produces the folders
        /// endpoint followed by "/trash/items".
        /// </summary>
        private const string TrashFolderId = "d:trash";
        /// <summary>
        /// ListItems takes one of these modes. lastListMode records the last mode it ran, so a
        /// stored marker continues paging only when the next call uses the same mode.
        /// </summary>
        private const int ListModeFolder = 0;
        private const int ListModeSearch = 1;
        private const int ListModeTrash = 2;
        private const int ListModeVersions = 3;

        // *************************************
        // ***** ThumbnailFormat Property *****
        // *************************************
        private const int ThumbnailJpg = 0;
        /// <summary>
        /// FormatThumbnailExtension maps 1 to "png", and every other value, including 0, falls back
        /// to "jpg".
        /// </summary>
        private const int ThumbnailPng = 1;
        private const string ThumbnailJpgName = "jpg";
        private const string ThumbnailPngName = "png";

        // *************************************
        // ***** ThumbnailSize Property *****
        // *************************************
        private const int ThumbnailSize32 = 0;
        /// <summary>
        /// These sizes are indexes 0 to 6. FormatThumbnailSize turns an index into its pixel text,
        /// and ya sends that text as both min_height and min_width, so index 3 asks for at least
        /// 128 by 128.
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

        // *************************************
        // ***** Destination URLs
        // *************************************

        // Standard REST base URL
        private const string ApiBaseUrl = "https://api.box.com/2.0";

        // "Upload Chunked" REST base URL
        private const string UploadFilesUrl = "https://upload.box.com/api/2.0/files";

        // Current user resource
        private const string CurrentUserUrl = "https://api.box.com/2.0/users/me";

        // Files and folders collections
        private const string FilesUrl = "https://api.box.com/2.0/files";
        private const string FoldersUrl = "https://api.box.com/2.0/folders";

        // Search
        private const string SearchUrl = "https://api.box.com/2.0/search";

        // Default account and resource fields to request
        private const string DefaultAccountFieldList = "address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type";
        /// <summary>
        /// Sent as the "fields" query parameter. The account list goes with qt and the resource
        /// list goes with resource reads, listings except version listings, and updates. Both lists
        /// can be replaced through QZ under DefaultAccountFields and DefaultResourceFields.
        /// </summary>
        private const string DefaultResourceFieldList = "content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type";
        // Content-Range header format
        private const string ContentRangeHeaderFormat = "Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n";
        // Multipart form data headers
        private const string AttributesPartHeaders = "Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n";
        /// <summary>
        /// GZ fills the range placeholders with the first byte offset, the last byte offset and the
        /// total size. For a 1000-byte fragment at offset 0 of a 2500-byte file the range reads
        /// "bytes 0-999/2500".
        /// </summary>
        private const string FilePartHeadersFormat = "Content-Disposition: form-data; name=\"file\"; filename=\"%s\"\r\nContent-Type: application/octet-stream\r\n";
        // Shared link access levels
        private const int AccessOpen = 0;
        /// <summary>
        /// ParseAccess maps unknown text to AccessOpen and FormatAccess maps out-of-range numbers
        /// to "open". SetSharedLink omits the download permission when the access level is 2
        /// (collaborators).
        /// </summary>
        private const int AccessCompany = 1;
        private const int AccessCollaborators = 2;
        private const string AccessOpenName = "open";
        private const string AccessCompanyName = "company";
        private const string AccessCollaboratorsName = "collaborators";
        // - JSON-Patch op fields -
        private const string PatchOpAdd = "add";
        /// <summary>
        /// FormatPatchOp maps operation codes 1 through 6 to these names in this order. Code 0 or
        /// any other number produces an empty op.
        /// </summary>
        private const string PatchOpReplace = "replace";
        private const string PatchOpCopy = "copy";
        private const string PatchOpMove = "move";
        private const string PatchOpRemove = "remove";
        private const string PatchOpTest = "test";

        // Error info
        private const int ErrorThumbnailNotReady = 700;
        /// <summary>
        /// 700 is thrown by ya while a thumbnail has a Retry-After value, and 701 is thrown by
        /// SendMetadata when no item qualifies. Gd raises 702 when the server error text contains
        /// "[trashed]", and w catches 702 to retry the read under the "/trash" path.
        /// </summary>
        private const int ErrorNoMetadataChanges = 701;
        private const int ErrorResourceTrashed = 702;

        // Resource id prefixes
        private const string FolderPrefix = "d:";
        private const string FilePrefix = "f:";

        // JSON fields
        private const string ParentField = "parent";
        private const string SharedLinkField = "shared_link";
        // Sync states
        private const int SyncStateUnknown = 0;
        /// <summary>
        /// ParseSyncState reads all three names, but FormatSyncState writes only "synced" and
        /// "not_synced". Partially synced or unknown states are written as an empty value.
        /// </summary>
        private const int SyncStateSynced = 1;
        private const int SyncStateNotSynced = 2;
        private const int SyncStatePartiallySynced = 3;
        private const string SyncedName = "synced";
        private const string NotSyncedName = "not_synced";
        private const string PartiallySyncedName = "partially_synced";
        /// <summary>
        /// Entries are addressed from 1, so "[1]" is the first element. The loops in ParseResources
        /// and ParseMetadataInstances run from 1 to the count inclusive.
        /// </summary>
        private const string EntriesPath = "/json/entries";
        private const string EntryPathFormat = "/json/entries/[%d]";

        // --------------------------------------------------------------------------
        // Private class property data members
        private int createLinkAccess;
        /// <summary>
        /// SetSharedLink reads these create-link settings and QZ writes them. Allowing downloads
        /// defaults to true, and the permission is sent only when the access level is not
        /// collaborators.
        /// </summary>
        private bool createLinkAllowDownloads;
        private int downloadType;
        /// <summary>
        /// When true, UploadSimple adds a Content-MD5 header that holds the non-base64 digest of
        /// the upload source.
        /// </summary>
        private bool hashSimpleUploads;
        /// <summary>
        /// A value of -1 means no "limit" parameter is sent. The setters R and L enforce the ranges
        /// 1-1000 and 1-200.
        /// </summary>
        private int maxResults;
        private int maxSearchResults;
        private int thumbnailFormat;
        private int thumbnailSize;

        /// <summary>
        /// Stays null unless the owner given to the constructor implements iYU. In that case the
        /// event methods at the end of the class drop every event.
        /// </summary>
        private iYU eventSink;

        /// <summary>
        /// Reset and reconfigured on each ComputeDigest call, so one digest never carries state
        /// into the next.
        /// </summary>
        private RmG hashGenerator;
        /// <summary>
        /// Cleared at the start of each UploadSimple call and then given an attributes part and a
        /// file part.
        /// </summary>
        private ixO multipartBuilder;

        /// <summary>
        /// AO clears the content type for the next request only and restores it afterwards. rd
        /// resets this flag to false.
        /// </summary>
        private bool suppressContentType;
        /// <summary>
        /// When true, BuildRequestUrl leaves out the caller's queryParams. Upload-session, commit
        /// and other fixed URLs set it so that custom parameters never reach them.
        /// </summary>
        private bool skipCustomParams;
        /// <summary>
        /// Starts at -1, so the first listing after a reset never counts as a next page.
        /// </summary>
        private int lastListMode;
        /// <summary>
        /// While true, rd leaves suppressContentType, skipCustomParams and the base request state
        /// alone. w uses this so that its "fields" parameter survives a retry under "/trash".
        /// </summary>
        private bool keepRequestState;

        private iAO account = new iAO();
        /// <summary>
        /// metadataItems is filled by the metadata parsers and read by SendMetadata. queryParams
        /// holds caller parameters that go on every request, and resources holds the parsed files
        /// and folders.
        /// </summary>
        private RCi metadataItems = new RCi(); // iAe objects
        private RCi queryParams = new RCi(); // ijH objects
        private RCi resources = new RCi(); // iAU objects
        private RBx createLinkExpiration = new RBx();
        private RBx createLinkPassword = new RBx();
        private RBx defaultAccountFields = new RBx();
        private RBx defaultResourceFields = new RBx();
        /// <summary>
        /// A comma-separated list of indexes into metadataItems. When it is set, a PATCH sends only
        /// the listed items in that order, so "2,0" sends item 2 first and then item 0.
        /// </summary>
        private RBx metadataUpdateOrder = new RBx();
        /// <summary>
        /// Holds data to upload or downloaded content. UploadFile uses it as a content source, and
        /// DownloadContent and the generic call v both hand it to D.
        /// </summary>
        private RBf contentBuffer = new RBf();
        /// <summary>
        /// Holds the folder marker or trash offset for the next page. It is empty when no more
        /// pages remain, and callers may set it to continue paging.
        /// </summary>
        private RBx listMarker = new RBx();
        /// <summary>
        /// Set from session_endpoints/status by ParseUploadSession. Cancel, status, part listing
        /// and commit all require it, and GZ sends every fragment to it.
        /// </summary>
        private RBx resumeUrl = new RBx();
        /// <summary>
        /// Cleared before each thumbnail download and then filled from the Retry-After response
        /// header.
        /// </summary>
        private RBx retryAfter = new RBx();
        private RBx searchMarker = new RBx();
        private RBx clientCreatedTime = new RBx();
        private RBx clientModifiedTime = new RBx();
        private RBx uploadExpDate = new RBx();
        /// <summary>
        /// When set, this version is sent with downloads, copies and size lookups.
        /// </summary>
        private RBx versionId = new RBx();
        private RBx versionsMarker = new RBx();
        /// <summary>
        /// When set, UploadSimple builds the multipart body in this file instead of in memory and
        /// deletes the file afterwards.
        /// </summary>
        private RBx uploadTempFile = new RBx();

        // --------------------------------------------------------------------------
        // Constructor method
        public iAP(object owner, object options) : base(owner, options)
        {
            // The owner becomes the event sink only when it implements the callback interface.
            // Otherwise the event methods do nothing.
            if (owner is iYU)
            {
                eventSink = (iYU)owner;
            }

            // The digest and multipart helpers are built with the same owner and options as this
            // object.
            hashGenerator = new RmG(owner, options);
            multipartBuilder = new ixO(owner, options);

            // ResetState sets up the initial defaults here, and tC runs it again after the base
            // reset.
            ResetState();
        }

        // --------------------------------------------------------------------------
        // Restores the default settings
        private void ResetState()
        {
            // The create-link defaults are open access with downloads allowed. tW starts at -1 and
            // stays there until an upload session reports a part_size.
            createLinkAccess = 0;
            createLinkAllowDownloads = true;
            downloadType = 0;
            tW = -1;
            hashSimpleUploads = false;
            suppressContentType = false;
            skipCustomParams = false;
            lastListMode = -1;
            this.maxResults = -1;
            maxSearchResults = -1;
            keepRequestState = false;
            thumbnailFormat = 0;
            this.thumbnailSize = 0;

            // Default to using JSON content type
            kW("application/json");

            Ep(1);

            // Clear objects
            account.D();
            createLinkExpiration.w();
            createLinkPassword.w();
            // The field lists return to the built-in defaults and drop any value set through QZ.
            defaultAccountFields.q(DefaultAccountFieldList);
            defaultResourceFields.q(DefaultResourceFieldList);
            hashGenerator.J();
            metadataItems.Clear();
            metadataUpdateOrder.w();
            multipartBuilder.EE();
            queryParams.Clear();
            resources.Clear();
            // Clears every marker, the resume state and the cached results, so a reset also stops
            // any paging in progress.
            contentBuffer.a();
            listMarker.w();
            resumeUrl.w();
            retryAfter.w();
            searchMarker.w();
            uploadTempFile.w();
            clientCreatedTime.w();
            clientModifiedTime.w();
            uploadExpDate.w();
            versionId.w();
            versionsMarker.w();
        }

        // --------------------------------------------------------------------------
        // Property accessors
        public iAO q()
        {
            return account;
        }

        /// <summary>
        /// Returns the shared-link access level as a number from 0 to 2, which FormatAccess turns
        /// into text.
        /// </summary>
        public int s()
        {
            return createLinkAccess;
        }

        /// <summary>
        /// Only 0, 1 and 2 are accepted. For example, 3 or -1 throws error 202 and leaves the
        /// current value unchanged.
        /// </summary>
        public void U(int value)
        {
            if (value < 0 || value > 2)
            {
                throw new RBi(202, "CreateLinkAccess must be set to 0, 1, or 2.");
            }

            createLinkAccess = value;
        }

        public int U()
        {
            return downloadType;
        }

        /// <summary>
        /// Accepts only 0 (file content) or 1 (thumbnail). Any other value throws error 202.
        /// </summary>
        public void p(int value)
        {
            if (value < 0 || value > 1)
            {
                throw new RBi(202, "DownloadType must be set to 0 or 1.");
            }

            downloadType = value;
        }

        public int h()
        {
            return this.maxResults;
        }

        /// <summary>
        /// For example, 0, -5 and 1001 all throw error 202, while -1, 1 and 1000 are accepted.
        /// </summary>
        public void R(int value)
        {
            // Valid values are: -1 == "unlimited" (ignore value), or 1-1000 (inclusive)
            if ( ( value != -1 && value < 1) || value > 1000)
            {
                throw new RBi(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
            }

            this.maxResults = value;
        }

        public int I()
        {
            return maxSearchResults;
        }

        /// <summary>
        /// Same rule as R with a ceiling of 200: 200 passes and 201 throws error 202.
        /// </summary>
        public void L(int value)
        {
            // Valid values are: -1 == "unlimited" (ignore value), or 1-200 (inclusive)
            if ((value != -1 && value < 1) || value > 200)
            {
                throw new RBi(202, "Valid values for MaxSearchResults are -1 or 1-200 (inclusive).");
            }

            maxSearchResults = value;
        }

        public RCi L()
        {
            return metadataItems;
        }

        public RCi J()
        {
            return queryParams;
        }

        /// <summary>
        /// Both accessors go through contentBuffer, which is the same buffer that uploads read and
        /// downloads fill.
        /// </summary>
        public byte[] a()
        {
            return contentBuffer.h();
        }

        public void a(byte[] value)
        {
            contentBuffer.o(value);
        }

        public string Y()
        {
            return listMarker.f();
        }

        /// <summary>
        /// A caller can store a marker that an earlier listing returned. It is used only when the
        /// next ListItems call runs in the same mode as the last one.
        /// </summary>
        public void g(string value)
        {
            listMarker.q(value);
        }

        public RCi X()
        {
            return resources;
        }

        public string M()
        {
            return resumeUrl.f();
        }

        /// <summary>
        /// Setting ResumeURL together with a nonzero offset lets UploadFile resume a session
        /// instead of opening a new one.
        /// </summary>
        public void B(string value)
        {
            resumeUrl.q(value);
        }

        public string g()
        {
            return searchMarker.f();
        }

        /// <summary>
        /// A non-empty value makes the next search send it as "offset". UpdateNextOffset clears it
        /// when no more results remain.
        /// </summary>
        public void X(string value)
        {
            searchMarker.q(value);
        }

        public int n()
        {
            return thumbnailFormat;
        }

        /// <summary>
        /// Accepts only 0 (jpg) or 1 (png). Any other value throws error 202.
        /// </summary>
        public void c(int value)
        {
            if (value < 0 || value > 1)
            {
                throw new RBi(202, "ThumbnailFormat must be set to 0 or 1");
            }
            thumbnailFormat = value;
        }

        public int qK()
        {
            return this.thumbnailSize;
        }

        /// <summary>
        /// Accepts the indexes 0-6 defined by the ThumbnailSize constants. Any other value throws
        /// error 202.
        /// </summary>
        public void q(int value)
        {
            if (value < 0 || value > 6)
            {
                throw new RBi(202, "ThumbnailSize must be set to a value in the range 0-6 (inclusive).");
            }

            this.thumbnailSize = value;
        }

        public string qq()
        {
            return versionsMarker.f();
        }

        /// <summary>
        /// Holds the offset for the next page of version history that yX requests. UpdateNextOffset
        /// replaces it after each page.
        /// </summary>
        public void yU(string value)
        {
            versionsMarker.q(value);
        }

        /// <summary>
        /// The base reset runs first so that ResetState can then set this class's defaults,
        /// including the JSON content type, on top of it.
        /// </summary>
        public override void tC()
        {
            base.tC();
            ResetState();
        }

        // --------------------------------------------------------------------------
        // Configuration settings
        protected internal override string QZ(RHB request)
        {
            // This key is read-only. A write request fails this test, matches no other key and
            // ends up in base.QZ.
            if (request.w("AccountMaxFileSize") && request.T())
            {
                return account.M().ToString() ?? "";
            }
            else if (request.w("ClientCreatedTime"))
            {
                if (request.T())
                {
                    return clientCreatedTime.f();
                }
                else
                {
                    clientCreatedTime.q(request.w());
                }
            }
            else if (request.w("ClientModifiedTime"))
            {
                if (request.T())
                {
                    return clientModifiedTime.f();
                }
                else
                {
                    clientModifiedTime.q(request.w());
                }
            }
            else if (request.w("CreateLinkAccess"))
            {
                if (request.T())
                {
                    return this.s().ToString() ?? "";
                }
                else
                {
                    // Writes go through the validating setters, so an out-of-range number throws
                    // error 202 here exactly as it does from the setter.
                    U(request.D());
                }
            }
            else if (request.w("CreateLinkAllowDownloads"))
            {
                if (request.T())
                {
                    if (!createLinkAllowDownloads)
                    {
                        return "False";
                    }
                    else
                    {
                        return "True";
                    }
                }
                else
                {
                    createLinkAllowDownloads = request.U();
                }
            }
            else if (request.w("CreateLinkExpiration"))
            {
                if (request.T())
                {
                    return createLinkExpiration.f();
                }
                else
                {
                    createLinkExpiration.q(request.w());
                }
            }
            else if (request.w("CreateLinkPassword"))
            {
                if (request.T())
                {
                    return createLinkPassword.f();
                }
                else
                {
                    createLinkPassword.q(request.w());
                }
            }
            else if (request.w("DefaultAccountFields"))
            {
                if (request.T())
                {
                    return defaultAccountFields.f();
                }
                else
                {
                    defaultAccountFields.q(request.w());
                }
            }
            else if (request.w("DefaultResourceFields"))
            {
                if (request.T())
                {
                    return defaultResourceFields.f();
                }
                else
                {
                    defaultResourceFields.q(request.w());
                }
            }
            else if (request.w("HashSimpleUploads"))
            {
                if (request.T())
                {
                    if (!hashSimpleUploads)
                    {
                        return "False";
                    }
                    else
                    {
                        return "True";
                    }
                }
                else
                {
                    hashSimpleUploads = request.U();
                }
            }
            else if (request.w("MaxResults"))
            {
                if (request.T())
                {
                    return h().ToString() ?? "";
                }
                else
                {
                    this.R(request.D());
                }
            }
            else if (request.w("MaxSearchResults"))
            {
                if (request.T())
                {
                    return I().ToString() ?? "";
                }
                else
                {
                    L(request.D());
                }
            }
            else if (request.w("MetadataUpdateOrder"))
            {
                if (request.T())
                {
                    return metadataUpdateOrder.f();
                }
                else
                {
                    metadataUpdateOrder.q(request.w());
                }
            }
            else if (request.w("ResourceClientCreatedTime") && request.T())
            {
                // The Resource* keys are read-only and indexed by request.s(). An index outside 0
                // to one less than the resources count throws error 605; for example, index 3 with
                // 3 resources fails.
                int index = request.s();
                if (index < 0 || index >= resources.T())
                {
                    throw new RBi(605, "Invalid index.");
                }
                return ((iAU)resources.s(index)).B();
            }
            else if (request.w("ResourceClientModifiedTime") && request.T())
            {
                int index = request.s();
                if (index < 0 || index >= resources.T())
                {
                    throw new RBi(605, "Invalid index.");
                }
                return ((iAU)resources.s(index)).p();
            }
            else if (request.w("ResourceExpirationTime") && request.T())
            {
                int index = request.s();
                if (index < 0 || index >= resources.T())
                {
                    throw new RBi(605, "Invalid index.");
                }
                return ((iAU)resources.s(index)).Y();
            }
            else if (request.w("ResourcePurgeTime") && request.T())
            {
                int index = request.s();
                if (index < 0 || index >= resources.T())
                {
                    throw new RBi(605, "Invalid index.");
                }
                return ((iAU)resources.s(index)).z();
            }
            else if (request.w("ResourceSharedLinkCanDownload") && request.T())
            {
                int index = request.s();
                if (index < 0 || index >= resources.T())
                {
                    throw new RBi(605, "Invalid index.");
                }
                if (!((iAU)resources.s(index)).BA())
                {
                    return "False";
                }
                else
                {
                    return "True";
                }
            }
            else if (request.w("ResourceSharedLinkDownloadURL") && request.T())
            {
                int index = request.s();
                if (index < 0 || index >= resources.T())
                {
                    throw new RBi(605, "Invalid index.");
                }
                return ((iAU)resources.s(index)).Bp();
            }
            else if (request.w("ResourceSharedLinkExpiration") && request.T())
            {
                int index = request.s();
                if (index < 0 || index >= resources.T())
                {
                    throw new RBi(605, "Invalid index.");
                }
                return ((iAU)resources.s(index)).BK();
            }
            else if (request.w("RetryAfter"))
            {
                if (request.T())
                {
                    return retryAfter.f();
                }
                else
                {
                    retryAfter.q(request.w());
                }
            }
            else if (request.w("ThumbnailFormat"))
            {
                if (request.T())
                {
                    return n().ToString() ?? "";
                }
                else
                {
                    c(request.D());
                }
            }
            else if (request.w("ThumbnailSize"))
            {
                if (request.T())
                {
                    return qK().ToString() ?? "";
                }
                else
                {
                    this.q(request.D());
                }
            }
            else if (request.w("UploadExpDate") && request.T())
            {
                return uploadExpDate.f();
            }
            else if (request.w("UploadFragmentSize") || request.w("FragmentSize"))
            {
                if (request.T())
                {
                    return tW.ToString() ?? "";
                }
            }
            else if (request.w("UploadTempFile"))
            {
                if (request.T())
                {
                    return uploadTempFile.f();
                }
                else
                {
                    uploadTempFile.q(request.w());
                }
            }
            else if (request.w("VersionId"))
            {
                if (request.T())
                {
                    return versionId.f();
                }
                else
                {
                    versionId.q(request.w());
                }
            }
            else
                return base.QZ(request);

            // Every write, and every read of a handled key, that has not already returned ends
            // here with an empty string.
            return "";
        }

        /// <summary>
        /// Cancels a chunked upload session. Afterwards the offset goes back to 0 and the fragment
        /// size to -1, so the next upload opens a new session rather than resuming this one.
        /// </summary>
        public void qs()
        {
            // RESTRICTIONS: "ResumeURL" must be set!
            this.QR(resumeUrl.f(), "ResumeURL must be set before calling this method.");

            // The session URL must not carry the caller's custom query parameters.
            skipCustomParams = true;
            // DELETE the upload session at ResumeURL
            this.e(resumeUrl.f(), 6, "", false);

            resumeUrl.w();
            uploadExpDate.w();

            fpi = 0;
            tW = -1;
        }

        /// <summary>
        /// Queues a custom query parameter that BuildRequestUrl adds to every later request unless
        /// skipCustomParams is set.
        /// </summary>
        public void f(string name, string value)
        {
            v(queryParams, name, value, false);
        }

        /// <summary>
        /// Copies a file or folder into parentId, or into the root folder when parentId is empty,
        /// and returns the new id with its prefix. For example, copying "f:12" into "d:7" posts to
        /// the files endpoint at "/12/copy" with parent id "7" and returns "f:" plus the new id.
        /// </summary>
        public string I(string resourceId, string parentId, string newName)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            ValidateResourceId("ParentId", parentId, false, true, true);

            RBx url = new RBx();
            bool isFile = this.IsFileId(resourceId);

            // Create the request path
            BuildResourceUrl("/copy", resourceId, url);

            ir();
            base.E.Me();
            p("name", newName, 2);
            base.E.jK(ParentField);
            base.E.Me();
            // The parent id loses its prefix because the body takes the raw id. An empty parent
            // falls back to W, the root folder.
            Y("id", StripIdPrefix(((RHH)this).T(parentId) > 0 ? parentId : iAP.W));
            base.E.MN();

            // We are copying a specific version
            p("version", isFile ? versionId.f() : "", 2);
            base.E.MN();
            g(url.f(), 2, base.E.J());

            // The new id gets the same kind of prefix as the source, because isFile was decided
            // from resourceId.
            return this.ParseResultId(isFile);
        }

        /// <summary>
        /// Creates a folder and returns its id with "d:" in front. An empty parentId creates it in
        /// the root, while an empty folderName throws before any request is made.
        /// </summary>
        public string B(string folderName, string parentId)
        {
            this.QR(folderName, "FolderName must be specified when calling this method.");
            ValidateResourceId("ParentId", parentId, false, true, true);

            ir();
            base.E.Me();
            Y("name", folderName);
            base.E.jK(ParentField);
            base.E.Me();
            Y("id", StripIdPrefix(((RHH)this).T(parentId) > 0 ? parentId : "d:0"));
            base.E.MN();
            base.E.MN();
            g(FoldersUrl, 2, base.E.J());

            return this.ParseResultId(false);
        }

        /// <summary>
        /// Creates or replaces the shared link using the CreateLink* settings and returns the
        /// link's URL. An empty id acts on the root folder.
        /// </summary>
        public string yp(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, true);

            SetSharedLink(((RHH)this).T(resourceId) > 0 ? resourceId : "d:0", false);
            J("/json/shared_link/url");
            return base.J();
        }

        /// <summary>
        /// Creates a metadata instance with a POST body. The call passes usePatch false to
        /// SendMetadata, so only items pending as op 1 are sent.
        /// </summary>
        public void g(string resourceId, string scope, string template)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);

            SendMetadata(resourceId, ((RHH)this).T(scope) > 0 ? scope : DefaultMetadataScope, ((RHH)this).T(template) > 0 ? template : DefaultMetadataTemplate, false);
        }

        /// <summary>
        /// Only a file id is valid here. The "fields" parameter asks only for expiring_embed_link,
        /// whose url is returned.
        /// </summary>
        public string yR(string fileId)
        {
            ValidateResourceId("FileId", fileId, true, false, false);

            RBx url = new RBx();

            BuildResourceUrl("", fileId, url);

            // Set the "fields" parameter to ONLY send us the "expiring_embed_link" object field
            this.Qs("fields", "expiring_embed_link");

            // Custom query parameters are skipped for this request so that they cannot interfere
            // with the restricted "fields" value.
            skipCustomParams = true;
            g(url.f(), 1, "");

            J("/json/expiring_embed_link/url");

            return base.Y();
        }

        /// <summary>
        /// Deletes the metadata instance named by scope and template. Empty values fall back to
        /// global and properties, as in the other metadata calls.
        /// </summary>
        public void p(string resourceId, string scope, string template)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);

            RBx url = new RBx();

            BuildResourceUrl("/metadata", resourceId, url);
            url.T("/%s/%s", new object[] { ((RHH)this).T(scope) > 0 ? scope : DefaultMetadataScope, ((RHH)this).T(template) > 0 ? template : DefaultMetadataTemplate });
            g(url.f(), 6, "");
        }

        /// <summary>
        /// Deletes a file or folder. The resource comes from the resources collection when present,
        /// and is fetched otherwise so that its trashed flag and ETag are known.
        /// </summary>
        public void yL(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);

            iAU resource = new iAU();
            RBx url = new RBx();
            RBx headers = new RBx();
            RBx savedHeaders = new RBx();

            LoadResource(resourceId, resource);
            BuildResourceUrl("", resourceId, url);
            // The current headers are saved so that the If-Match header added below applies to
            // this delete only and is restored in finally.
            savedHeaders.q(tN());
            try
            {
                // A resource that is already in the trash is deleted through its "/trash" path.
                if (resource.Bx())
                {
                    // Must use the "/trash" URI path when deleting from the trash
                    url.f("/trash");
                }
                if (((RHH)this).T(resource.n()) > 0)
                {
                    // Use the "If-Match" header to make sure we have the same version
                    headers.s("If-Match: %s\r\n", new object[] { resource.n() });
                }

                if (this.IsFolderId(resourceId))
                {
                    // Treat folders as recursive
                    this.Qs(rs, "true");
                }

                // The headers are replaced just before the request, and finally puts the saved
                // headers back even when the request throws.
                this.kA(headers.f());
                g(url.f(), 6, "");
            }
            finally
            {
                this.kA(savedHeaders.f());
                rd();
            }
        }

        /// <summary>
        /// Downloads a file's content or its thumbnail, as chosen by downloadType. A folder id
        /// throws 607 and an empty id throws 604.
        /// </summary>
        public void ya(string fileId)
        {
            if (((RHH)this).T(fileId) == 0)
            {
                throw new RBi(604, "FileId must be specified when calling this method.");
            }

            if (!this.IsFileId(fileId))
            {
                throw new RBi(607, "The specified resource is a folder and cannot be downloaded.");
            }

            RBx path = new RBx();
            bool isFileContent;
            // Stays -1 for thumbnails. For content downloads GetFileSize makes one extra request
            // and still returns -1 when that request fails.
            long fileSize = -1; // "not detected or not applicable"
            if (downloadType == 0)
            {
                // File content
                fileSize = this.GetFileSize(fileId, versionId.f());
                path.q("/content");
                QX("version", versionId.f());
                isFileContent = true;
            }
            else
            {
                // Thumbnail content
                RBx value = new RBx();
                // For example, format 1 with size 3 requests "/thumbnail.png" with min_height and
                // min_width of "128".
                FormatThumbnailExtension(thumbnailFormat, value);
                path.s("/thumbnail.%s", new object[] { value.f() });
                FormatThumbnailSize(this.thumbnailSize, value);
                this.Qs("min_height", value.f());
                this.Qs("min_width", value.f());
                // Cleared first so that a Retry-After value left from an earlier download can
                // never trigger the error below.
                retryAfter.w();
                isFileContent = false;
            }

            RBx url = new RBx();
            BuildResourceUrl(path.f(), fileId, url);
            DownloadContent(url.f(), isFileContent, fileSize);

            if (downloadType == 1)
            {
                // A Retry-After header means the thumbnail is not ready. Its value stays in
                // RetryAfter and the call throws 700, so the caller can wait and try again.
                retryAfter.q(Il("Retry-After"));

                if (retryAfter.n() > 0)
                {
                    throw new RBi(ErrorThumbnailNotReady, "The thumbnail is not ready yet; retry the request later.");
                }
            }
        }

        /// <summary>
        /// Fetches the current user's account. The fields list comes from DefaultAccountFields.
        /// </summary>
        public void qt()
        {
            suppressContentType = true;
            this.Qs("fields", defaultAccountFields.f());
            g(CurrentUserUrl, 1, "");

            // Populate account properties
            account.D();
            ParseAccount(account);
        }

        /// <summary>
        /// Fetches one file or folder, or the root folder when the id is empty. The result replaces
        /// the whole resources collection and is reported through t.
        /// </summary>
        public void yg(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, true);

            iAU resource = new iAU();
            this.w(((RHH)this).T(resourceId) > 0 ? resourceId : "d:0", resource);

            // Store the data model for the resource
            resources.Clear();
            resources.Add(resource);
            t(resource.J(), resource.L(), resource.c(), resource.Bi(), resource.h(), resource.T(), resource.BS(), resource.Bn(), resource.n(), resource.w(), resource.Bx(), resource.Bv());
        }

        /// <summary>
        /// Lists metadata instances for a resource. Scope and template must be given together or
        /// not at all; for example, a scope with an empty template throws 202 before any request.
        /// </summary>
        public void Y(string resourceId, string scope, string template)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);

            // Cannot have scope without schema, cannot have schema without scope (valid provided together or not at all)
            if (((RHH)this).T(scope) > 0 && ((RHH)this).T(template) == 0 || ((RHH)this).T(scope) == 0 && ((RHH)this).T(template) > 0)
            {
                throw new RBi(202, "Scope and Schema must be specified together or not at all when calling this method.");
            }

            bool listAll = ((RHH)this).T(scope) == 0;

            RBx url = new RBx();
            BuildResourceUrl("/metadata", resourceId, url);

            if (!listAll)
            {
                // Scope + schema specified, GET the specific metadata "instance"
                url.T("/%s/%s", new object[] { scope, template });
            }

            g(url.f(), 1, "");
            // Reset the member collection
            metadataItems.Clear();

            if (listAll)
            {
                // No scope or schema specified, GET all metadata instances on the item
                ParseMetadataInstances();
            }
            else
            {
                this.ParseMetadataInstance("/json");
            }
        }

        /// <summary>
        /// An id of "trash" takes the trash listing, which pages by offset. Any other id must be
        /// empty or a folder id, and an empty id lists the root.
        /// </summary>
        public void yB(string folderId)
        {
            // "trash" lists the Trash folder, an empty id lists the root folder
            if (((RHH)this).q("trash", folderId) == 0)
            {
                this.ListItems(2, TrashFolderId);
            }
            else
            {
                ValidateResourceId("ResourceId", folderId, false, true, true);
                this.ListItems(0, ((RHH)this).T(folderId) > 0 ? folderId : iAP.W);
            }
        }

        /// <summary>
        /// Lists the version history of a file, paged through versionsMarker.
        /// </summary>
        public void yX(string fileId)
        {
            ValidateResourceId("FileId", fileId, true, false, false);

            // Request the file's version history
            this.ListItems(3, fileId);
        }

        /// <summary>
        /// Locks a file with a PUT whose body holds a lock object. allowDownload is inverted into
        /// is_download_prevented, so passing false prevents downloads.
        /// </summary>
        public void w(string fileId, string expiration, bool allowDownload)
        {
            ValidateResourceId("FileId", fileId, true, false, false);

            RBx url = new RBx();
            BuildResourceUrl("", fileId, url);

            // Serialize request body
            ir();
            base.E.Me();
            base.E.jK("lock");
            base.E.Me();
            Y(rh, "lock");

            p("expires_at", expiration, 2);
            a("is_download_prevented", !allowDownload);

            base.E.MN();
            base.E.MN();

            g(url.f(), 5, base.E.J());
        }

        /// <summary>
        /// Moves a file or folder, and can rename it at the same time. Only the name and parent are
        /// sent, and an empty parentId moves the item to the root.
        /// </summary>
        public void q(string resourceId, string parentId, string newName)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            ValidateResourceId("ParentId", parentId, false, true, true);

            iAU resource = new iAU();
            resource.U(resourceId);
            // The type code follows ParseResource: 0 for a file and 1 for a folder.
            resource.bF(!this.IsFileId(resourceId) ? 1 : 0);
            resource.bL(((RHH)this).T(parentId) > 0 ? parentId : "d:0");
            resource.M(newName);
            UpdateResource(resource, true);
        }

        /// <summary>
        /// Fetches the status of the upload session at ResumeURL. ParseUploadSession then refreshes
        /// ResumeURL, the expiry, the part size tW and the offset fpi from the response.
        /// </summary>
        public void qU()
        {
            // RESTRICTIONS: "ResumeURL" must be set!
            this.QR(resumeUrl.f(), "ResumeURL must be set before calling this method.");

            skipCustomParams = true;
            g(resumeUrl.f(), 1, "");
            ParseUploadSession();
        }

        /// <summary>
        /// Makes the given version current by posting a file_version reference to
        /// "/versions/current".
        /// </summary>
        public void o(string fileId, string version)
        {
            ValidateResourceId("FileId", fileId, true, false, false);
            this.QR(version, "VersionId must be specified when calling this method.");

            RBx url = new RBx();
            RBx body = new RBx();

            BuildResourceUrl("/versions/current", fileId, url);
            body.s("{\"type\":\"file_version\",\"id\":\"%s\"}", new object[] { version });
            g(url.f(), 2, body.f());
        }

        /// <summary>
        /// Sends name and parent changes with method code 2. The parent object is added only when
        /// parentId is not empty.
        /// </summary>
        public void R(string resourceId, string parentId, string newName)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);
            ValidateResourceId("ParentId", parentId, false, true, true);

            RBx url = new RBx();
            BuildResourceUrl("", resourceId, url);

            ir();
            base.E.Me();
            p("name", newName, 2);
            if (((RHH)this).T(parentId) > 0)
            {
                base.E.jK(ParentField);
                base.E.Me();
                Y("id", StripIdPrefix(parentId));
                base.E.MN();
            }
            base.E.MN();

            // Special case: an empty request body is sent without a content type
            if (K("{}", base.E.J()) == 0)
            {
                ir();
                suppressContentType = true;
            }

            g(url.f(), 2, base.E.J());
        }

        public void yc(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, true);

            SetSharedLink(((RHH)this).T(resourceId) > 0 ? resourceId : "d:0", true);
        }

        /// <summary>
        /// Searches with the query passed as given. Paging uses searchMarker whatever the last
        /// listing mode was.
        /// </summary>
        public void yq(string query)
        {
            this.ListItems(1, query);
        }

        // Call an arbitrary REST service
        public void v(string httpMethod, string requestPath, string body)
        {
            int method = ((iAD)this).a(httpMethod, 1);

            switch (method)
            {
                case 1: // GET
                case 3: // HEAD
                case 2: // POST
                case 5: // PUT
                case 6: // DELETE
                    break; // We can call REST service directly
                default:
                    throw new RBi(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
            }

            if (((RHH)this).T(requestPath) == 0)
            {
                throw new RBi(202, "RequestPath must not be empty.");
            }

            // Create the endpoint URL
            RBx url = new RBx();
            url.q("https://api.box.com/2.0");
            // A leading slash is added when missing. For example, "folders/0" and "/folders/0"
            // produce the same URL.
            if (requestPath[0] != '/')
            {
                url.w('/');
            }
            url.f(requestPath);

            if (((RHH)this).T(body) == 0)
            {
                // A request with no body also goes out without a content type.
                suppressContentType = true;
            }

            a(false, -1, false);
            this.e(url.f(), method, body, false);
            // The response is handed on with contentBuffer. An error response, as detected by z(),
            // is read through Ie and passed to Gm.
            this.D(contentBuffer, false);
            if (this.z())
            {
                RBx response = new RBx();
                Ie(response);
                this.Gm(response);
            }
        }

        /// <summary>
        /// Unlocks a file by sending a lock value of null in a PUT.
        /// </summary>
        public void Ud(string fileId)
        {
            ValidateResourceId("FileId", fileId, true, false, false);

            RBx url = new RBx();
            BuildResourceUrl("", fileId, url);
            // Use the empty "lock" property to indicate "no lock" on unlocking resource instance
            g(url.f(), 5, "{\"lock\":null}");
        }

        /// <summary>
        /// Updates a metadata instance with a JSON-Patch request. Any item with a positive op code,
        /// in metadataUpdateOrder when that is set, goes into the patch.
        /// </summary>
        public void c(string resourceId, string scope, string template)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, false);

            SendMetadata(resourceId, ((RHH)this).T(scope) > 0 ? scope : DefaultMetadataScope, ((RHH)this).T(template) > 0 ? template : DefaultMetadataTemplate, true);
        }

        /// <summary>
        /// Pushes a cached resource's changes to the server. The id must match an entry already in
        /// the resources collection, and an empty id looks for the root folder.
        /// </summary>
        public void Uy(string resourceId)
        {
            ValidateResourceId("ResourceId", resourceId, true, true, true);

            iAU resource = this.FindResource(((RHH)this).T(resourceId) > 0 ? resourceId : "d:0");
            if (resource == null)
            {
                RBx message = new RBx();
                message.q("Could not find an item in the Resource");
                message.f("s collection property");
                message.f(" with the specified resource Id.");
                throw new RBi(604, message.f());
            }

            // The full update sends name, description, tags and, for folders, the sync state. A
            // folder stops here, while a file continues to upload its content.
            UpdateResource(resource, false);
            if (resource.Bi() != 0)
            {
                return;
            }
            // The resource is parsed again from the update response, so the content upload uses
            // the server's ETag and name rather than the cached ones.
            iAU updated = new iAU();
            ParseResource("/json", updated);
            this.UploadFile(updated, true);
        }

        /// <summary>
        /// Uploads a new file into parentId, or into the root when parentId is empty, and returns
        /// the new id with "f:" in front.
        /// </summary>
        public string I(string fileName, string parentId)
        {
            this.QR(fileName, "FileName must be specified when calling this method.");
            ValidateResourceId("ParentId", parentId, false, true, true);

            iAU resource = new iAU();
            resource.M(fileName);
            resource.bL(((RHH)this).T(parentId) > 0 ? parentId : "d:0");
            this.UploadFile(resource, false);

            return this.ParseResultId(true);
        }

        /// <summary>
        /// Writes one JSON-Patch object. The path is the escaped item name behind a slash, so a
        /// name "a/b" becomes the path "/a~1b".
        /// </summary>
        private void WritePatchOperation(iAe item, bool isPropertiesTemplate)
        {
            RBx value = new RBx();
            
            base.E.Me();
            FormatPatchOp(item.s(), value);
            Y(rF, value.f());
            value.q("/");
            value.f(EscapePatchPath(item.X()));
            Y(rr, value.f());

            // Ops 1, 2 and 6 carry a value and ops 3 and 4 carry a source path. Op 5 writes only
            // op and path.
            switch (item.s())
            {
                case 1:
                case 2:
                case 6:
                    // add, replace, test
                    base.E.jK("value");
                    WriteMetadataValue(item, isPropertiesTemplate);
                    break;
                case 3:
                case 4:
                    // copy, move
                    value.q("/");
                    value.f(EscapePatchPath(item.T()));
                    Y("from", value.f());
                    break;
            }

            base.E.MN();
        }

        /// <summary>
        /// For templates other than global/properties, an item with n() equal to 2 is split on
        /// commas and written as an array; for example, "x,y" becomes two elements.
        /// </summary>
        private void WriteMetadataValue(iAe item, bool isPropertiesTemplate)
        {
            RBP values;

            if (!isPropertiesTemplate && item.n() == 2)
            {
                values = new RBP();
                n(item.J(), ",", values);
                v("", values, 2);
                return;
            }

            // A value type of 3 is used only for non-properties items with n() equal to 1. Every
            // other case uses type 2.
            int valueType = !isPropertiesTemplate && item.n() == 1 ? 3 : 2;
            base.E.p(item.J(), valueType);
        }

        /// <summary>
        /// Chooses the endpoint from the id prefix and then adds the bare id and path. For example,
        /// ("/content", "f:42") gives the files endpoint followed by "/42/content".
        /// </summary>
        private void BuildResourceUrl(string path, string resourceId, RBx url)
        {
            if (this.IsFileId(resourceId))
            {
                url.q("https://api.box.com/2.0/files");
            }
            else if (this.IsFolderId(resourceId))
            {
                url.q("https://api.box.com/2.0/folders");
            }
            else
            {
                throw new RBi(604, "Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");
            }
            url.w('/');
            url.f(StripIdPrefix(resourceId));
            url.f(path);
        }

        /// <summary>
        /// Works out the next page offset from offset, limit and total_count. Offset 0 and limit
        /// 100 with a total of 250 gives 100, and offset 200 gives 300, which is not below 250, so
        /// the marker stays empty and paging ends.
        /// </summary>
        private void UpdateNextOffset(RBx marker)
        {
            // The marker is cleared first, so it also ends empty when the paging fields are
            // missing.
            marker.w();
            // Query the paging response info
            if (c("/json/total_count") && c("/json/limit") && base.B("/json/offset"))
            {
                int nextOffset = iE(); // Offset
                J("/json/limit");

                nextOffset += iE(); // Limit
                J("/json/total_count");

                // More results remain
                if (nextOffset > 0 && nextOffset < iE())
                {
                    marker.o(nextOffset);
                }
            }
        }

        /// <summary>
        /// Accepts an empty value only when allowEmpty is set, and otherwise requires a prefix of
        /// an allowed kind. For example, "f:1" fails with allowFile false, and "d:" alone fails
        /// because an id must be longer than two characters.
        /// </summary>
        private void ValidateResourceId(string paramName, string value, bool allowFile, bool allowFolder, bool allowEmpty)
        {
            if (allowEmpty && ((RHH)this).T(value) == 0
                || (allowFile && this.IsFileId(value)
                || allowFolder && this.IsFolderId(value)))
            {
                return;
            }

            RBx message = new RBx();
            message.s("Invalid value \"%s\" provided for the '%s' parameter.", new object[]{ value, paramName } );
            throw new RBi(604, message.f());
        }

        /// <summary>
        /// Sends pending metadata items either as a POST object or as a JSON-Patch array. Items are
        /// marked as sent only after the request returns.
        /// </summary>
        private void SendMetadata(string resourceId, string scope, string template, bool usePatch)
        {

            RBx url = new RBx();
            // Only the exact pair global and properties counts as the properties template.
            bool isPropertiesTemplate = K(DefaultMetadataScope, scope) == 0 && K(DefaultMetadataTemplate, template) == 0;

            // Create the URI request path to apply metadata instances
            BuildResourceUrl("/metadata", resourceId, url);
            url.T("/%s/%s", new object[] { scope, template });

            ir();
            RBN sentIndexes = new RBN();

            if (usePatch)
            {
                base.E.Mv();
            }
            else
            {
                base.E.Me();
            }

            // Serialize added/replaced/removed metadata items
            RBx savedContentType;
            // When an update order is set, only the listed indexes are visited, in that order.
            // Indexes that are out of range or that fail GetPendingMetadataItem are skipped.
            if (usePatch && metadataUpdateOrder.n() > 0)
            {
                RBP order = new RBP();
                n(metadataUpdateOrder.f(), ",", order);

                iAe item = null;
                for (int position = 0; position < order.s(); position++)
                {
                    int index = order.D(position);
                    item = GetPendingMetadataItem(index, resourceId, scope, template, true);
                    if (item != null)
                    {
                        WritePatchOperation(item, isPropertiesTemplate);
                        sentIndexes.p(index);
                    }
                }
            }
            else
            {
                iAe item = null;
                for (int index = 0; index < metadataItems.T(); index++)
                {
                    item = GetPendingMetadataItem(index, resourceId, scope, template, usePatch);
                    if (item != null)
                    {
                        if (usePatch)
                        {
                            WritePatchOperation(item, isPropertiesTemplate);
                        }
                        else
                        {
                            base.E.jK(item.X());
                            WriteMetadataValue(item, isPropertiesTemplate);
                        }

                        // The index is kept so that the item can be reset after a successful send.
                        // The reset never runs when the request throws.
                        sentIndexes.p(index);
                    }
                }
            }

            if (usePatch)
            {
                base.E.Ma();
            }
            else
            {
                base.E.MN();
            }

            // A patch array with no operations throws 701 before any request is made.
            if (K("[]", base.E.J()) == 0)
            {
                throw new RBi(ErrorNoMetadataChanges, "No valid metadata item modification operations to send.");
            }

            // Swap out the content type if needed
            savedContentType = new RBx();
            savedContentType.q(tA());
            try
            {
                if (usePatch)
                {
                    // A patch needs the JSON-Patch media type. finally restores the earlier
                    // content type even when the request fails.
                    kW("application/json-patch+json");
                }

                g(url.f(), usePatch ? 5 : 2, base.E.J());
                for (int sent = 0; sent < sentIndexes.T(); sent++)
                {
                    ((iAe)metadataItems.s(sentIndexes.U(sent))).v(0);
                }
            }
            finally
            {
                kW(savedContentType.f());
            }
        }

        /// <summary>
        /// Downloads from url into the configured output. When fpi is above 0, an open-ended Range
        /// header asks the server to continue from that byte.
        /// </summary>
        private void DownloadContent(string url, bool isFileContent, long fileSize)
        {
            RBx headers = new RBx();
            RBx savedHeaders = new RBx();
            try
            {
                Iy(isFileContent);

                if (fpi > 0)
                {
                    headers.q(tN());
                    savedHeaders.q(tN());
                    if (headers.n() > 0 && !headers.z(RHH.d))
                    {
                        headers.f(RHH.d);
                    }
                    // For example, fpi 1000 produces "Range: bytes=1000-". The header is added to
                    // a copy of the current headers, which are restored in finally.
                    headers.f("Range: bytes=");
                    headers.J(fpi);
                    headers.f("-\r\n");
                    this.kA(headers.f());
                }

                suppressContentType = true;
                X(isFileContent, fileSize);
                this.e(url, 1, "", false);
            }
            finally
            {
                this.kA(savedHeaders.f()); 
                EI();
            }

            // Do any output the caller has requested
            this.D(contentBuffer, isFileContent);
        }

        /// <summary>
        /// Returns the first entry whose id matches resourceId exactly, or null when none matches.
        /// Version entries store the file's id, so for those the first version with that id is
        /// returned.
        /// </summary>
        private iAU FindResource(string resourceId)
        {
            if (((RHH)this).T(resourceId) == 0)
            {
                // Return NULL; not considered an error condition to do a "contains" search
                // if no "needle" was specified...
                return null;
            }

            // Only immediate entries of the Resources collection are searched
            for (int index = 0; index < resources.T(); index++)
            {
                iAU resource = (iAU)resources.s(index);
                if (K(resourceId, resource.J()) == 0)
                {
                    return resource;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills resource from the cached entry when one exists, which saves a request. Otherwise
        /// it fetches the resource through w.
        /// </summary>
        private void LoadResource(string resourceId, iAU resource)
        {
            iAU found = this.FindResource(resourceId);
            if (found != null)
            {
                // We found it
                resource.bU(found);
                return;
            }

            // Got here, need to request the entire resource from the service
            this.w(resourceId, resource);
        }

        // Helpers for enumerated values
        private int ParseRole(string value)
        {
            if (K(value, RoleAdminName) == 0)
            {
                return 2;
            }
            else if (K(value, RoleCoadminName) == 0)
            {
                return 1;
            }

            return 0;
        }

        private int ParseStatus(string value)
        {
            if (K(value, StatusCannotDeleteEditUploadName) == 0)
            {
                return 3;
            }
            else if (K(value, StatusCannotDeleteEditName) == 0)
            {
                return 2;
            }
            else if (K(value, StatusInactiveName) == 0)
            {
                return 1;
            }

            return 0;
        }

        private int ParseAccess(string value)
        {
            if (K(value, AccessCollaboratorsName) == 0)
            {
                return 2;
            }
            else if (K(value, AccessCompanyName) == 0)
            {
                return 1;
            }

            return 0;
        }

        private void FormatAccess(int access, RBx result)
        {
            switch (access)
            {
                case 1:
                    result.q(AccessCompanyName);
                    break;
                case 2:
                    result.q(AccessCollaboratorsName);
                    break;
                default:
                    result.q(AccessOpenName);
                    break;
            }
        }

        /// <summary>
        /// With includeOperations false, only items whose s() is 1 pass. With it true, any item
        /// whose s() is positive passes, and in both cases the item's o check against resource,
        /// scope and template must hold.
        /// </summary>
        private iAe GetPendingMetadataItem(int index, string resourceId, string scope, string template, bool includeOperations)
        {
            if (index < 0 || index >= metadataItems.T())
            {
                return null;
            }

            iAe item = (iAe)metadataItems.s(index);
            // An index that is out of range returns null here instead of throwing, so SendMetadata
            // can skip bad entries in metadataUpdateOrder.
            if ((!includeOperations || item.s() <= 0) && item.s() != 1 || !item.o(resourceId, scope, template))
            {
                return null;
            }

            return item;
        }

        private void FormatPatchOp(int operation, RBx result)
        {
            switch (operation)
            {
                case 1:
                    result.q(PatchOpAdd);
                    break;
                case 2:
                    result.q(PatchOpReplace);
                    break;
                case 3:
                    result.q(PatchOpCopy);
                    break;
                case 4:
                    result.q(PatchOpMove);
                    break;
                case 5:
                    result.q(PatchOpRemove);
                    break;
                case 6:
                    result.q(PatchOpTest);
                    break;
                default:
                    result.w();
                    break;
            }
        }

        /// <summary>
        /// Fetches one resource into resource. Default fields are added unless the caller already
        /// queued a "fields" parameter.
        /// </summary>
        protected internal void w(string resourceId, iAU resource)
        {
            RBx url = new RBx();

            BuildResourceUrl("", resourceId, url);
            if (!this.QD(fpp, "fields"))
            {
                this.Qs("fields", defaultResourceFields.f());
            }

            try
            {
                // keepRequestState stops rd from clearing request state after the first failure,
                // so the retry below still has the fields parameter.
                keepRequestState = true;
                g(url.f(), 1, "");
            }
            catch (RBi ex)
            {
                // Only error 702 leads to a second request under "/trash". Any other error is
                // rethrown unchanged.
                if (ex.U() == ErrorResourceTrashed)
                {
                    // The resource resides in the trash, request it from there
                    url.f("/trash");
                    g(url.f(), 1, "");
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // The flag must be cleared before rd, otherwise rd would skip its reset and leave
                // the state for the next request.
                keepRequestState = false;
                rd();
            }

            // populate the data
            ParseResource("/json", resource);
        }

        private int ParseSyncState(string value)
        {
            if (K(value, PartiallySyncedName) == 0)
            {
                return 3;
            }
            else if (K(value, NotSyncedName) == 0)
            {
                return 2;
            }
            else if (K(value, SyncedName) == 0)
            {
                return 1;
            }

            return 0;
        }

        private void FormatSyncState(int syncState, RBx result)
        {
            switch (syncState)
            {
                case 1:
                    result.q(SyncedName);
                    break;
                case 2:
                    result.q(NotSyncedName);
                    break;
                default:
                    result.w();
                    break;
            }
        }

        private void FormatThumbnailExtension(int format, RBx result)
        {
            if (format == 1)
            {
                result.q("png");
                return;
            }
            result.q("jpg");
        }

        /// <summary>
        /// Indexes 1 to 6 map to 64, 94, 128, 160, 256 and 320 pixels. Index 0 and any out-of-range
        /// value give "32".
        /// </summary>
        private void FormatThumbnailSize(int size, RBx result)
        {
            switch (size)
            {
                case 1:
                    result.q("64");
                    break;
                case 2:
                    result.q(ThumbnailSize94Text);
                    break;
                case 3:
                    result.q(ThumbnailSize128Text);
                    break;
                case 4:
                    result.q(ThumbnailSize160Text);
                    break;
                case 5:
                    result.q("256");
                    break;
                case 6:
                    result.q("320");
                    break;
                default:
                    result.q("32");
                    break;
            }
        }

        // Misc methods
        private void ComputeDigest(RBf data, string fileName, bool closeStream, bool base64, RBx result)
        {
            hashGenerator.J();
            hashGenerator.a(base.V);
            hashGenerator.U(0);
            hashGenerator.e(!base64);
            hashGenerator.M(closeStream ? "CloseInputStreamAfterProcessing=True" : "CloseInputStreamAfterProcessing=False");
            long size = -1;

            if (data.w() > 0)
            {
                hashGenerator.Y(data.h());
            }
            else if (((RHH)this).T(fileName) > 0)
            {
                hashGenerator.h(fileName);
            }
            else if (fpn != null)
            {
                // Get the content length before the stream is read
                size = Ec();
                hashGenerator.v(fpn);
            }
            else if (fpd.s() > 0)
            {
                hashGenerator.h(((iAD)this).f());
            }
            else
            {
                hashGenerator.Y(contentBuffer.h());
            }

            hashGenerator.n();

            if (!closeStream)
            {
                IP(size);
            }

            if (base64)
            {
                result.q(RHz.HD(RHz.w(hashGenerator.v(), false)));
            }
            else
            {
                result.h(hashGenerator.v());
                result.ir(); // trim
            }
        }

        // Folder and file ids are stored with "d:" and "f:" prefixes to tell
        // the two kinds of resources apart.
        private bool IsFolderId(string resourceId)
        {
            // Needs at least three characters, so a bare "d:" or "f:" is neither a folder id nor a
            // file id.
            return ((RHH)this).T(resourceId) > 2 && ((RHH)this).p(FolderPrefix, resourceId, 2) == 0;
        }

        private bool IsFileId(string resourceId)
        {
            return ((RHH)this).T(resourceId) > 2 && ((RHH)this).p(FilePrefix, resourceId, 2) == 0;
        }

        // Convert "nested" JSON-Patch "path": elements from "a/b" to "a~1b", and handle ~ appropriately
        private string EscapePatchPath(string path)
        {
            // IMPORTANT: we need to do single character conversions in this order for the
            //            substitution to to be correct --first "~" to "~0", then "/" to "~1"
            fpt.q(path);
            fpt.Jl("~", "~0");
            fpt.Jl("/", "~1");
            return fpt.f();
        }

        /// <summary>
        /// Runs one listing page for mode 0 (folder), 1 (search), 2 (trash) or 3 (versions). It
        /// adds the page's query parameters, sends a GET, parses the entries and stores the marker
        /// for the next page.
        /// </summary>
        private void ListItems(int mode, string target)
        {
            RBx url = new RBx();
            bool isNextPage = false;

            switch (mode)
            {
                case 0:
                case 2:
                    BuildResourceUrl("/items", target, url);
                    if (this.maxResults > 0)
                    {
                        QI("limit", this.maxResults);
                    }
                    if (mode == 0)
                    {
                        this.Qs("usemarker", "true");
                    }
                    // The stored marker is used only if the last listing had the same mode. A
                    // folder listing after a trash listing therefore always starts at the
                    // beginning.
                    isNextPage = lastListMode == mode && listMarker.n() > 0;
                    if (isNextPage)
                    {
                        this.Qs(mode == 0 ? "marker" : "offset", listMarker.f());
                    }
                    break;
                case 1:
                    url.q(SearchUrl);
                    this.Qs(rj, target);
                    if (maxSearchResults > 0)
                    {
                        QI("limit", maxSearchResults);
                    }
                    isNextPage = searchMarker.n() > 0;
                    if (isNextPage)
                    {
                        this.Qs("offset", searchMarker.f());
                    }
                    // Ancestor folder ids are sent without the folder prefix
                    int index = this.QT(queryParams, "ancestor_folder_ids");
                    if (index > -1)
                    {
                        ijH param = (ijH)queryParams.s(index);
                        RBx value = new RBx();
                        value.q(param.J());
                        value.Jl(FolderPrefix, "");
                        param.e(value.f());
                    }
                    break;
                case 3:
                    // Build the append to the URI for the "versions" request
                    BuildResourceUrl("/versions", target, url);
                    if (this.maxResults > 0)
                    {
                        QI("limit", this.maxResults);
                    }
                    isNextPage = versionsMarker.n() > 0;
                    if (isNextPage)
                    {
                        this.Qs("offset", versionsMarker.f());
                    }
                    break;
            }

            if (mode != 3)
            {
                // Special case, do NOT send "fields" as a paramater in versions fields
                this.Qs("fields", defaultResourceFields.f());
            }

            suppressContentType = true;
            g(url.f(), 1, "");

            // Earlier results are kept only when fow is set and this call continues the same
            // listing. In that case each page adds to resources.
            if (!fow || lastListMode != mode || !isNextPage)
            {
                resources.Clear();
            }

            // Version entries get the file id as their resource id, because ParseResource stores a
            // version's own id as its version id.
            ParseResources(mode == 3 ? target : "");
            switch (mode)
            {
                case 0:
                    // Folder listings page by next_marker, and all other modes page by offset
                    // through UpdateNextOffset.
                    g(base.B("/json/next_marker") && !iX() ? base.J() : "");
                    break;
                case 1:
                    this.UpdateNextOffset(searchMarker);
                    break;
                case 2:
                    this.UpdateNextOffset(listMarker);
                    break;
                case 3:
                    this.UpdateNextOffset(versionsMarker);
                    break;
            }

            lastListMode = mode;
        }

        /// <summary>
        /// Removes the two-character prefix only when the second character is ':'. For example,
        /// "f:9" gives "9", and an unprefixed "123" is returned unchanged.
        /// </summary>
        private string StripIdPrefix(string resourceId)
        {
            fpt.q(resourceId);
            if (fpt.Az(1) == ':')
            {
                fpt.R(2);
            }

            return fpt.f();
        }

        /// <summary>
        /// Sets only the account fields present in the response. my_tags is joined into one
        /// comma-separated string.
        /// </summary>
        private void ParseAccount(iAO target)
        {
            if (base.B("/json/address"))
            { // Address
                target.h(base.J());
            }
            if (base.B("/json/created_at"))
            { // CreatedTime
                target.v(base.J());
            }
            if (base.B("/json/login"))
            { // EmailAddress
                target.K(base.J());
            }
            if (base.B("/json/enterprise/id"))
            { // EnterpriseId
                target.p(base.J());
            }
            if (base.B(rw))
            { // Id
                target.o(base.J());
            }
            if (base.B("/json/max_upload_size"))
            { // MaxFileSize
                target.n(this.@if());
            }
            if (base.B("/json/modified_at"))
            { // ModifiedTime
                target.e(base.J());
            }
            if (base.B("/json/name"))
            { // Name
                target.q(base.J());
            }
            if (base.B("/json/phone"))
            { // PhoneNumber
                target.z(base.J());
            }
            if (base.B("/json/role"))
            { // Role
                target.Ah(this.ParseRole(base.J()));
            }
            if (base.B("/json/status"))
            { // Status
                target.Av(this.ParseStatus(base.J()));
            }
            if (base.B("/json/my_tags"))
            { // Tags
                RBP tags = new RBP();
                base.a(tags);
                J(tags, ",", fpt);
                target.AK(fpt.f());
            }
            if (base.B("/json/space_amount"))
            { // TotalStorage
                target.Ap(this.@if());
            }
            if (base.B("/json/space_used"))
            { // UsedStorage
                target.Ao(this.@if());
            }
        }

        /// <summary>
        /// Parses each entry of a list response, from index 1 to the entry count, into
        /// metadataItems.
        /// </summary>
        private void ParseMetadataInstances()
        {
            RBx path = new RBx();

            // Get total metadata templates count in collection
            J(EntriesPath);

            // Populate all template instances in collection
            for (int count = base.X(), index = 1; index <= count; index++)
            {
                path.s(EntryPathFormat, new object[] { index });
                this.ParseMetadataInstance(path.f());
            }
        }

        /// <summary>
        /// Creates one metadata item for each key that does not start with '$'. The "$parent" value
        /// is rewritten so that "file_5" becomes "f:5" and "folder_5" becomes "d:5".
        /// </summary>
        private void ParseMetadataInstance(string path)
        {
            RBx parent = new RBx();
            RBx scope = new RBx();
            RBx template = new RBx();

            this.D(path, "/$parent");
            parent.q(base.J());
            parent.Jl("file_", FilePrefix);
            parent.Jl("folder_", FolderPrefix);

            this.D(path, "/$scope");
            scope.q(base.J());

            this.D(path, "/$template");
            template.q(base.J());

            J(path);
            for (iVl node = fpy.p().n(); node != null; node = node.U())
            {
                if (((RHH)this).p("$", node.e(), 1) != 0)
                {
                    iAe item = new iAe();
                    item.K(parent.f());
                    item.D(scope.f());
                    item.f(template.f());
                    item.R(node.e());
                    ParseMetadataValue(node, item);
                    metadataItems.Add(item);
                    // Each parsed item is also reported through O, so event listeners see items as
                    // they are added.
                    O(item.X(), item.J(), item.n(), item.I(), item.g(), item.D());
                }
            }
        }

        /// <summary>
        /// Node type 5 is skipped, type 3 marks the item with s(1), and type 1 marks it with s(2)
        /// and joins its children. Types 2 and 4 are stored as text, and any other type throws 600.
        /// </summary>
        private void ParseMetadataValue(iVl node, iAe item)
        {
            int nodeType = node.h();
            switch (nodeType)
            {
                case 5:
                    return;
                case 3:
                    item.s(1);
                    item.w(node.GG());
                    return;
                case 1:
                    item.s(2);
                    RBx values = new RBx();
                    for (iVl child = node.n(); child != null; child = child.U())
                    {
                        // Empty child values are dropped, so ["a","","b"] is stored as "a,b".
                        if (((RHH)this).T(child.GG()) > 0)
                        {
                            if (values.n() > 0)
                            {
                                values.w(',');
                            }
                            values.f(child.GG());
                        }
                    }
                    item.w(values.f());
                    return;
                default:
                    throw new RBi(600, "Could not parse metadata item type.");
                case 2:
                case 4:
                    item.w(node.GG());
                    break;
            }
        }

        /// <summary>
        /// Adds a resource for every entry except the web_link type and reports each one through t.
        /// fileId is passed only for version listings and is empty otherwise.
        /// </summary>
        private void ParseResources(string fileId)
        {
            RBx path = new RBx();

            J(EntriesPath);
            for (int count = base.X(), index = 1; index <= count; index++)
            {
                path.s(EntryPathFormat, new object[] { index });
                this.D(path.f(), "/type");
                if (K("web_link", base.J()) != 0)
                {
                    iAU resource = new iAU();
                    resource.U(fileId);
                    ParseResource(path.f(), resource);
                    resources.Add(resource);
                    t(resource.J(), resource.L(), resource.c(), resource.Bi(), resource.h(), resource.T(), resource.BS(), resource.Bn(), resource.n(), resource.w(), resource.Bx(), resource.Bv());
                }
            }
        }

        /// <summary>
        /// Reads one entry at path into resource. A type of "file_version" or one that Af matches
        /// with "file" gives a file, "folder" gives a folder, and anything else throws 600.
        /// </summary>
        private void ParseResource(string path, iAU resource)
        {
            RBx value = new RBx();
            this.D(path, "/type");
            value.q(base.J());
            bool isVersion = value.v("file_version");
            if (isVersion || value.Af("file"))
            {
                // File
                resource.bF(0);
            }
            else if (value.v("folder"))
            {
                // Folder
                resource.bF(1);
            }
            else
            {
                throw new RBi(600, "Couldn't parse resource; unsupported type.");
            }

            if (L(path, "/content_created_at") && !iX())
            { // ContentCreatedTime
                resource.L(base.J());
            }
            if (L(path, "/content_modified_at") && !iX())
            { // ContentModifiedTime
                resource.J(base.J());
            }
            if (L(path, "/created_by/login"))
            { // CreatedByEmailAddress
                resource.K(base.J());
            }
            if (L(path, "/created_at") && !iX())
            { // CreatedTime
                resource.q(base.J());
            }
            if (L(path, "/description"))
            { // Description
                resource.w(base.J());
            }
            if (L(path, "/etag") && !iX())
            { // ETag
                resource.a(base.J());
            }
            if (L(path, "/expires_at") && !iX())
            { // ExpirationTime
                resource.p(base.J());
            }
            if (L(path, "/sha1"))
            { // Hash
                resource.o(base.J());
            }
            if (L(path, "/id"))
            { // Id
                if (isVersion)
                { // FileVersionId
                    resource.bH(base.J());
                }
                else
                {
                    // A non-version id gets the prefix that matches the type just parsed, for
                    // example "f:" plus the id for a file.
                    resource.U(this.AddIdPrefix(base.J(), resource.Bi() == 0));
                }
            }
            if (L(path, "/modified_by/login"))
            { // ModifiedByEmailAddress
                resource.D(base.J());
            }
            if (L(path, "/modified_at"))
            { // ModifiedTime
                resource.c(base.J());
            }
            if (L(path, "/name"))
            { // Name
                resource.M(base.J());
            }
            if (L(path, "/owned_by/login"))
            { // OwnedByEmailAddress
                resource.R(base.J());
            }
            if (L(path, "/parent/id"))
            { // ParentFolderId
                resource.bL(this.AddIdPrefix(base.J(), false));
            }
            if (L(path, "/purged_at") && !iX())
            { // PurgeTime
                resource.bb(base.J());
            }
            if (L(path, "/shared_link") && !iX())
            { // SharedLink
                if (L(path, "/shared_link/url"))
                { // SharedLinkURL
                    resource.by(base.J());
                }
                if (L(path, "/shared_link/effective_access"))
                { // SharedLinkAccess
                    resource.bJ(ParseAccess(base.J()));
                }
                if (L(path, "/shared_link/permissions/can_download"))
                { //SharedLinkCanDownload
                    resource.bi(ic());
                }
                if (L(path, "/shared_link/download_url") && !iX())
                { // SharedLinkDownloadURL
                    resource.bV(base.J());
                }
                if (L(path, "/shared_link/unshared_at") && !iX())
                { //SharedLinkExpiration
                    resource.bK(base.J());
                }
                if (L(path, "/shared_link/is_password_enabled"))
                {
                    resource.bq(ic());
                }
            }
            if (L(path, "/size"))
            { // Size
                resource.bw(this.@if());
            }
            if (L(path, "/sync_state"))
            { // SyncState
                resource.ba(ParseSyncState(base.J()));
            }
            if (L(path, "/tags"))
            { // Tags
                RBP tags = new RBP();
                base.a(tags);
                J(tags, ",", value);
                resource.bp(value.f());
            }
            if (L(path, "/item_status"))
            { // Trashed
                // Any item_status other than "active", such as a trashed item's status, sets the
                // trashed flag.
                resource.bN(K("active", base.J()) != 0);
            }
            if (L(path, "/trashed_at") && !iX())
            { // TrashTime
                resource.bo(base.J());
            }
            if (L(path, "/file_version/id"))
            { // VersionId
                resource.bH(base.J());
            }
        }

        /// <summary>
        /// Uses the top-level id, or the first entry's id when the response is a list. The prefix
        /// follows isFile, and a response with neither throws 600.
        /// </summary>
        private string ParseResultId(bool isFile)
        {
            if (base.B(rw))
            {
                // Regular resource
                return this.AddIdPrefix(base.J(), isFile);
            }
            else if (L(EntriesPath, "/[1]/id"))
            {
                // Versions resource
                return this.AddIdPrefix(base.J(), isFile);
            }
            else
            {
                throw new RBi(600, "Cannot parse resource Id from response.");
            }
        }

        /// <summary>
        /// Stores the status URL, the expiry and the part size. The offset becomes part size times
        /// parts processed, so a part size of 1000 with 3 parts processed resumes at byte 3000.
        /// </summary>
        private void ParseUploadSession()
        {
            J("/json/session_endpoints/status");
            resumeUrl.q(base.J());
            J("/json/session_expires_at");
            uploadExpDate.q(base.J());
            J("/json/part_size");
            tW = iE();
            J("/json/num_parts_processed");
            fpi = tW * this.@if();
        }

        private string AddIdPrefix(string id, bool isFile)
        {
            fpt.q(isFile ? FilePrefix : FolderPrefix);
            fpt.f(id);
            return fpt.f();
        }

        /// <summary>
        /// Posts the session attributes as JSON without custom parameters and stores the returned
        /// session state.
        /// </summary>
        private void OpenUploadSession(string url, string body)
        {
            skipCustomParams = true;
            kW("application/json");
            g(url, 2, body);
            ParseUploadSession();
        }

        /// <summary>
        /// Collects every uploaded part across the pages of "/parts" into parts as one comma-joined
        /// list of part objects, ready to go inside the commit's parts array.
        /// </summary>
        private void ListUploadedParts(RBx parts)
        {
            RBx url = new RBx();
            this.QR(resumeUrl.f(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
            url.q(resumeUrl.f());
            url.f("/parts");

            // Clear the content type
            kW("");

            parts.w();

            RBx page = new RBx();
            do
            {
                skipCustomParams = true;
                if (page.n() > 0)
                {
                    this.Qs("offset", page.f());
                }
                g(url.f(), 1, "");
                fpy.q(true);

                // A page without an entries array throws 600.
                if (!g(EntriesPath, page))
                {
                    throw new RBi(600, "Failed to commit resumable upload.");
                }

                // Extract all part objects from the received parts array
                page.p(page.Ao('[') + 1, page.AD(']'));
                page.Y(); // trim, in case we have spaces between elements

                if (parts.n() > 0)
                {
                    parts.w(',');
                }
                parts.f(page.f());

                // page now becomes the marker for the next offset. When it ends up empty, the loop
                // stops.
                this.UpdateNextOffset(page); // Do next paging request, if needed
            } while (page.n() > 0);
        }

        /// <summary>
        /// Uploads content as a new file or as a new version of an existing file. It uses a chunked
        /// session when fpk is set and there is data, or when resuming, and a multipart POST
        /// otherwise.
        /// </summary>
        private void UploadFile(iAU resource, bool overwrite)
        {
            // Resuming needs a nonzero offset, and also needs ResumeURL. Without ResumeURL the
            // call throws 609.
            bool resuming = fpk && fpi > 0;
            if (resuming && resumeUrl.n() == 0)
            {
                throw new RBi(609, "UploadSessionId must be set before attempting to resume an upload.");
            }

            ES();

            RBx tempFile = new RBx();
            bool usesTempFile = false;
            long fileSize = IJ(contentBuffer);
            // Folders are never uploaded, and an overwrite with no content returns before any
            // request.
            if (resource.Bi() != 0 || fileSize == 0 && overwrite)
            {
                return;
            }
            if (fileSize > 0 || fpn != null)
            {
                if (Eb())
                {
                    // With Eb() set, the content is first written to a temporary file. That file
                    // becomes the source and is deleted in finally.
                    Ix(tempFile);
                    h(tempFile.f(), true, contentBuffer, fpn);
                    usesTempFile = true;
                    fileSize = Iu(tempFile.f());
                }
            }

            bool chunked = resuming || fpk && fileSize > 0;
            long streamSize = -1;
            if (chunked && !usesTempFile && fpn != null)
            {
                // Store file buffer size: setting buffer/file content type will reset this!
                streamSize = Ec();
            }

            bool closeStream = Wb();

            RBx savedContentType = new RBx();
            RBx savedHeaders = new RBx();

            try
            {
                savedContentType.q(tA());
                savedHeaders.q(tN());
                Et();

                // fpq stays true for the whole upload so that AO does not reset upload state after
                // each part request. finally clears it.
                fpq = true;
                // Create the JSON request, if requested
                RBx attributes = new RBx();
                // A resumed upload sends no attributes, because the session already holds them.
                if (!resuming)
                {
                    // Create/Update request

                    ir();
                    base.E.Me();

                    if (!overwrite)
                    {
                        // Not sent on file overwrites
                        Y(chunked ? "file_name" : "name", resource.L());
                    }

                    if (chunked)
                    {
                        T("file_size", fileSize);
                        if (!overwrite)
                        {
                            // Not sent on file overwrites
                            Y("folder_id", StripIdPrefix(resource.f()));
                        }
                    }
                    else
                    {
                        p("content_modified_at", clientModifiedTime.f(), 2);
                        if (!overwrite)
                        {
                            // Not sent for file overwrites
                            p("content_created_at", clientCreatedTime.f(), 2);
                            base.E.jK(ParentField);
                            base.E.Me();
                            Y("id", StripIdPrefix(resource.f()));
                            base.E.MN();
                        }
                    }

                    base.E.MN();

                    attributes.q(base.E.J());
                    // An empty object is dropped, so UploadSimple adds no attributes part.
                    if (attributes.v("{}"))
                    {
                        // No attributes to send
                        attributes.w();
                    }
                }

                RBx url = new RBx();
                url.q(UploadFilesUrl);
                // An overwrite targets the file's own upload URL by its bare id.
                if (overwrite && !resuming)
                {
                    url.T("/%s", new object[] { StripIdPrefix(resource.J()) });
                }

                if (chunked)
                {
                    if (!resuming)
                    {
                        // Open a new upload session
                        url.f("/upload_sessions");
                        OpenUploadSession(url.f(), attributes.f());
                    }
                    if (streamSize > -1)
                    {
                        JC(false);
                    }

                    I(fileSize, contentBuffer, tempFile.f());
                    RBf noData = new RBf();
                    RBx headers = new RBx();
                    RBx digest = new RBx();

                    IP(streamSize);
                    ComputeDigest(noData, tempFile.f(), closeStream, true, digest);

                    headers.s("Digest: sha=%s\r\n", new object[] { digest.f() });
                    // On an overwrite the file's ETag goes into If-Match, which is meant to keep
                    // the commit from replacing a changed file.
                    if (overwrite && ((RHH)this).T(resource.n()) > 0)
                    {
                        headers.T("If-Match: %s\r\n", new object[] { resource.n() });
                    }

                    this.kA(headers.f());

                    kW("application/json");

                    // ONLY after all required attributes have been set, we may list the uploaded parts
                    this.ListUploadedParts(digest);

                    // Commit the session with the list of uploaded parts
                    ir();
                    base.E.Me();
                    if (clientModifiedTime.n() > 0)
                    {
                        base.E.jK("attributes");
                        base.E.Me();
                        Y("content_modified_at", clientModifiedTime.f());
                        base.E.MN();
                    }

                    base.E.jK("parts");
                    base.E.Mv();
                    base.E.jG(digest.f());
                    base.E.Ma();
                    base.E.MN();

                    url.q(resumeUrl.f());
                    url.f("/commit"); // Close the session
                    skipCustomParams = true;
                    // The commit is posted to ResumeURL plus "/commit" with the collected parts.
                    // clientModifiedTime is added as an attribute only when it is set.
                    g(url.f(), 2, base.E.J());
                }
                else
                {
                    url.f("/content");
                    UploadSimple(url.f(), resource.L(), overwrite ? resource.n() : "", attributes, tempFile.f());
                }
            }
            finally
            {
                // Cleanup runs even after a failure: the temporary file is removed and the content
                // type and headers are restored. fpq is cleared before rd so that the request
                // state is reset.
                if (usesTempFile)
                {
                    Ic(tempFile.f());
                }

                kW(savedContentType.f());
                this.kA(savedHeaders.f());
                fpq = false;
                rd();
                // Restore settings if needed, do not close file
                JC(closeStream);
            }
        }

        // Retrieve a file's size, or -1 if it cannot be determined
        private long GetFileSize(string fileId, string version)
        {
            long size = -1;
            if (!this.IsFileId(fileId))
            {
                return size;
            }

            RBx url = new RBx();
            BuildResourceUrl("", fileId, url);
            QX("version", version);
            this.Qs("fields", "size");
            try
            {
                g(url.f(), 1, "");
                if (base.B("/json/size"))
                {
                    size = this.@if();
                }
            }
            catch (RBi)
            {
            }
            return size;
        }

        /// <summary>
        /// Sends a PUT with name and parent, plus description, tags and the folder sync state when
        /// nameAndParentOnly is false.
        /// </summary>
        private void UpdateResource(iAU resource, bool nameAndParentOnly)
        {
            RBx value = new RBx();

            // Create the JSON request
            ir();
            base.E.Me();

            value.q(StripIdPrefix(resource.f()));

            // The parent object is written only when the resource has a parent id, so an update
            // without one leaves the item where it is.
            if (value.n() > 0)
            {
                base.E.jK(ParentField);
                base.E.Me();
                Y("id", value.f());
                base.E.MN();
            }

            RBx url, headers, savedHeaders;
            if (nameAndParentOnly)
            {
                p("name", resource.L(), 2);
            }
            else
            {
                RBP tags = new RBP();

                Y("name", resource.L());
                Y("description", resource.c());
                // Tags are held as one comma-separated string and are split into a JSON array
                // here.
                n(resource.BO(), ",", tags);
                v("tags", tags, 2);

                if (resource.Bi() == 1)
                {
                    this.FormatSyncState(resource.BE(), value);
                    p("sync_state", value.f(), 2);
                }
            }
            base.E.MN();

            url = new RBx();
            headers = new RBx();
            savedHeaders = new RBx();

            BuildResourceUrl("", resource.J(), url);
            savedHeaders.q(tN());

            // When an ETag is known it goes into If-Match, which the server checks before applying
            // the update. The saved headers are restored in finally.
            if (((RHH)this).T(resource.n()) > 0)
            {
                headers.s("If-Match: %s\r\n", new object[] { resource.n() });
            }

            try
            {
                // Indicate to make PUT request
                skipCustomParams = true;
                this.kA(headers.f());
                this.Qs("fields", defaultResourceFields.f());
                g(url.f(), 5, base.E.J());
            }
            finally
            {
                this.kA(savedHeaders.f());
                rd();
            }
        }

        /// <summary>
        /// Creates, replaces or removes a shared link with a PUT that asks only for shared_link in
        /// the response, which yp then reads the URL from.
        /// </summary>
        private void SetSharedLink(string resourceId, bool remove)
        {
            ir();
            base.E.Me();

            if (remove)
            {
                // Need only send the "shared_link" property to turn off sharing, this indicates "unshare"
                T(SharedLinkField);
            }
            else
            {
                RBx access = new RBx();
                FormatAccess(createLinkAccess, access);

                base.E.jK(SharedLinkField);
                base.E.Me();
                Y("access", access.f());
                p("unshared_at", createLinkExpiration.f(), 2);
                // A password of the literal text "null" goes through T, the same call the removal
                // branch uses for shared_link, instead of being sent as a string.
                if (createLinkPassword.v("null"))
                {
                    T("password");
                }
                else if (createLinkPassword.n() > 0)
                {
                    Y("password", createLinkPassword.f());
                }

                // The can_download permission is left out for collaborators access (2).
                if (createLinkAccess != 2)
                {
                    base.E.jK("permissions");
                    base.E.Me();
                    a("can_download", createLinkAllowDownloads);
                    base.E.MN();
                }

                base.E.MN();
            }

            base.E.MN();

            RBx url = new RBx();
            BuildResourceUrl("", resourceId, url);

            this.Qs("fields", SharedLinkField);
            skipCustomParams = true;
            g(url.f(), 5, base.E.J());
        }


        /// <summary>
        /// Sends a multipart POST with an optional JSON attributes part and a file part. The file
        /// part comes from tempFile, then the stream, then fpd, then contentBuffer.
        /// </summary>
        private void UploadSimple(string url, string fileName, string etag, RBx attributes, string tempFile)
        {
            RBx headers = new RBx();
            if (hashSimpleUploads)
            {
                RBf noData = new RBf();
                RBx digest = new RBx();
                // The digest here is not base64, and the false argument leaves the input stream
                // open for the upload that follows.
                ComputeDigest(noData, tempFile, false, false, digest);

                headers.s("Content-MD5: %s\r\n", new object[] { digest.f() });
            }

            if (((RHH)this).T(etag) > 0)
            {
                headers.T("If-Match: %s\r\n", new object[] { etag });
            }

            multipartBuilder.EE(); // Make sure multipart upload generator is empty/started

            if (attributes.n() > 0)
            {
                ixl attributesPart = new ixl();
                attributesPart.K(4);
                attributesPart.ss(AttributesPartHeaders);
                attributesPart.sF(attributes.X());
                multipartBuilder.EW().T(attributesPart);
            }

            ixl filePart = new ixl();
            if (((RHH)this).T(tempFile) > 0)
            {
                filePart.sB(tempFile);
            }
            else if (fpn != null)
            {
                filePart.sV(fpn);
            }
            else if (fpd.s() > 0)
            {
                filePart.sB(((iAD)this).f());
            }
            else if (contentBuffer.w() > 0)
            {
                filePart.H = contentBuffer.h();
            }

            RBx partHeaders = new RBx();
            partHeaders.s(FilePartHeadersFormat, new object[] { fileName });
            filePart.K(4);
            filePart.ss(partHeaders.f());
            multipartBuilder.EW().T(filePart);

            bool useDiskBacking = false;
            try
            {
                // Use disk backing if a file source name has been set
                if (uploadTempFile.n() > 0)
                {
                    useDiskBacking = true;
                    multipartBuilder.xx(uploadTempFile.f());
                    multipartBuilder.U();
                    // Set content length header
                    I(uploadTempFile.f());
                }
                else
                {
                    multipartBuilder.EB(); // Build memory backing
                }

                RBx contentType = new RBx();
                // The boundary goes into the content type, so the server can split the attributes
                // part from the file part.
                contentType.s("multipart/form-data; boundary=\"%s\"", new object[] { multipartBuilder.EY() });
                kW(contentType.f());
                // Add the conditional "If-Match" and digest header fields
                this.kA(headers.f());
                skipCustomParams = true;

                if (useDiskBacking)
                {
                    IQ(Iu(uploadTempFile.f()));
                    g(url, 2, "");
                }
                else
                {
                    byte[] body = multipartBuilder.EG();
                    IQ(body.Length);
                    this.AO(url, 2, body, body.Length, true);
                }
            }
            finally
            {
                if (useDiskBacking)
                {
                    Ic(uploadTempFile.f());
                }
            }
        }

        /// <summary>
        /// Sends one fragment of a chunked upload to ResumeURL with a Content-Range header and a
        /// base64 digest. For example, fpi 0 with a 1000-byte fragment of 2500 bytes sends bytes
        /// 0-999/2500 and then moves fpi to 1000.
        /// </summary>
        protected internal override void GZ(RBf fragment, long totalSize)
        {
            skipCustomParams = true;
            RBx digest = new RBx();
            RBx headers = new RBx();

            // Set operation-sensitive headers
            ComputeDigest(fragment, "", false, true, digest);

            headers.s(ContentRangeHeaderFormat, new object[] { fpi, fpi + fragment.w() - 1, totalSize, digest.f() });

            this.kA(headers.f());

            kW("application/octet-stream");

            // PUT the part to the upload session
            this.AO(resumeUrl.f(), 5, fragment.h(), fragment.w(), true);

            // Update offset
            fpi += fragment.w();
        }

        /// <summary>
        /// Builds the final URL. The caller's parameters go in unless skipCustomParams is set, then
        /// any query already in url is moved into the queue, and then every queued parameter is
        /// appended after "?" and "&amp;".
        /// </summary>
        private void BuildRequestUrl(string url, RBx result)
        {
            result.q(url);
            result.s(); // base-class query string val trim

            int queryStart;
            // Add the custom query parameters
            if (!skipCustomParams)
            {
                for (int index = 0; index < queryParams.T(); index++)
                {
                    ijH param = (ijH)queryParams.s(index);
                    this.Qs(param.L(), param.J());
                }
            }

            // Move a query string already present in the URL into the parameter list
            queryStart = result.Ao('?');
            // For example, "x?a=1&b" is trimmed to "x", and the queue gets a=1 and b with an empty
            // value. A pair that starts with '=' is dropped.
            if (queryStart > -1)
            {
                RBP pairs = new RBP();
                n(result.Av(queryStart + 1), "&", pairs);
                result.p(0, queryStart); // Trim

                // Parse out additional query string params
                RBx name = new RBx();
                RBx value = new RBx();
                for (int index = 0; index < pairs.s(); index++)
                {
                    name.q(pairs.L(index));
                    int separator = name.Ao('=');
                    if (separator < 0 || separator >= name.n() - 1)
                    {
                        value.w();
                    }
                    else
                    {
                        if (separator <= 0)
                        {
                            continue;
                        }
                        value.q(name.Av(separator + 1));
                        name.p(0, separator);
                    }
                    this.Qs(name.f(), value.f());
                }
            }

            // Loop through the parameter queue and add each element to the query string...
            for (int index = 0; index < fpp.T(); index++)
            {
                ijH param = (ijH)fpp.s(index);
                result.w(index > 0 ? '&' : '?');
                result.GL(param.L());
                result.w('=');
                result.GL(param.J());
            }
        }

        /// <summary>
        /// Every request goes through here. A negative length means the whole body is sent, and a
        /// suppressed content type is cleared only for this request.
        /// </summary>
        protected internal override void AO(string url, int method, byte[] body, int length, bool complete)
        {
            if (length < 0)
            {
                length = body.Length;
            }
            RBx requestUrl = new RBx();
            RBx savedContentType = new RBx();
            try
            {
                if (suppressContentType)
                {
                    savedContentType.q(tA());
                    kW("");
                }

                this.BuildRequestUrl(url, requestUrl);
                this.jV(requestUrl.f());
                B(body, 0, length); // Add optional request body
                J(method, complete);
            }
            finally
            {
                if (savedContentType.n() > 0)
                {
                    kW(savedContentType.f());
                }
                // Et runs only when no upload is in progress. During an upload fpq is set, so the
                // state is kept between the session, part and commit requests.
                if (!fpq)
                {
                    Et();
                }
                Ek(); // close file, if one is open
                rd(); // clear request vars
            }
        }

        /// <summary>
        /// Clears the one-request flags and the base request state, except while keepRequestState
        /// holds them for w's retry under "/trash".
        /// </summary>
        protected internal override void rd()
        {
            if (!keepRequestState)
            {
                suppressContentType = false;
                skipCustomParams = false;
                base.rd();
            }
        }

        /// <summary>
        /// Turns an error body into "Server Error [code]: message" and throws the matching error. A
        /// body that cannot be parsed gives a fixed message and error 600.
        /// </summary>
        protected internal override void Gd(RBx response)
        {
            RBx message = new RBx();
            this.ii();
            try
            { // Parse the error and decode if possible!
                fpy.K(response.f());
                fpy.MD();
                fpy.X("/json/code");
                message.s("Server Error [%s]", new object[] { base.J() });
                if (base.B("/json/message"))
                {
                    message.T(": %s", new object[] { base.J() });
                }
            }
            catch (System.Exception)
            {
                message.q("Unable to parse the response error from the received data.");
            }
            // Throw appropriate exception
            if (message.Ah("unauthorized") || message.Ah("invalid_grant") || message.Ah("access_denied_insufficient_permissions"))
            {
                throw new RBi(603, message.f());
            }
            else if (message.Ah("[trashed]"))
            {
                throw new RBi(ErrorResourceTrashed, message.f());
            }
            else
            {
                throw new RBi(600, message.f());
            }
        }

        // Event handlers
        public override void b(int first, int second, bool[] flags)
        {
            // Each event method forwards its arguments unchanged, and does so only when an event
            // sink was set in the constructor.
            if (eventSink != null)
            {
                eventSink.b(first, second, flags);
            }
        }

        public void O(string name, string value, int valueType, string parentId, string template, string scope)
        {
            if (eventSink != null)
            {
                eventSink.O(name, value, valueType, parentId, template, scope);
            }
        }

        public void t(string id, string name, string description, int resourceType, string createdTime, string modifiedTime,
            long size, string sharedLinkUrl, string etag, string hash, bool trashed, string version)
        {
            if (eventSink != null)
            {
                eventSink.t(id, name, description, resourceType, createdTime, modifiedTime, size, sharedLinkUrl, etag, hash, trashed, version);
            }
        }
    }
}
