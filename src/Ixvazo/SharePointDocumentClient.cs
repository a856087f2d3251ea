namespace Ixvazo;
/// <summary>
/// Remote file control.
/// </summary>
internal sealed class SharePointDocumentClient : SharePointClient2
{
    //**************************************************************************
    // private data
    //**************************************************************************
    private    IRequestHandler2             observer; // the remote file control observer

    /// <summary>
    /// Raw library name as supplied through PassThrough; changing it clears resolvedLibrary, so the
    /// next EnsureLibrary resolves again. ListDocuments, GetDocumentId and DocumentExists send this
    /// raw name as listName, while request URLs use the resolved name.
    /// </summary>
    TextBuffer library          = new TextBuffer(); // the doc library
    TextBuffer rawEntry         = new TextBuffer(); // the returned RawFolderEntry
    TextBuffer subfolder        = new TextBuffer(); // the subfolder to be searched
    TextBuffer pagingId         = new TextBuffer(); // the paging id
    TextBuffer viewScope        = new TextBuffer(); // the view scope
    TextBuffer docMetaInfo      = new TextBuffer(); // the doc meta information string
    TextBuffer docComment       = new TextBuffer(); // the doc comment
    TextBuffer rowLimit         = new TextBuffer(); // the row limit
    /// <summary>
    /// Cache for ResolveLibraryName, where empty means not yet resolved. EnsureLibrary and
    /// GetResolvedLibraryName fill it and fall back to library when the lookup yields nothing.
    /// Writing the LibraryName property sets it directly and skips the lookup. Reset does not clear
    /// it.
    /// </summary>
    TextBuffer resolvedLibrary  = new TextBuffer(); // resolved library name
    TextBuffer viewName         = new TextBuffer(); // the view name
    bool checkOutToLocal        = false; // check out files to the local computer
    bool useSoap                = false; // use SOAP client
    int checkInType             = -1; // the checkin type
    TextBuffer lastModified     = new TextBuffer(); // last modified time
    TextBuffer query            = new TextBuffer(); // the query record
    /// <summary>
    /// Server position string for the next page. ListDocuments refreshes it from
    /// ListItemCollectionPositionNext after each call, and SetPagingId rewrites it.
    /// BuildQueryOptions sends it as the Paging element only when it is non-empty.
    /// </summary>
    TextBuffer pagingQuery      = new TextBuffer(); // the paging query string
    bool includeOrderById       = true; // added an <OrderBy> to the <query> in generating the list
    ObjectList versions         = new ObjectList(); // doc versions
    /// <summary>
    /// One StringPairList per listed row, filled only while storeDocumentList is set. The
    /// DocumentField* properties pick an entry by documentIndex.
    /// </summary>
    ObjectList documentFieldLists = new ObjectList(); // field collections of the listed documents
    TextBuffer rpcResponse      = new TextBuffer(); // the RPC response
    TextBuffer rpcRequest       = new TextBuffer(); // the RPC request
    TextBuffer requestBuffer    = new TextBuffer(); // the request being built
    TextBuffer documentId       = new TextBuffer(); // the Document ID
    /// <summary>
    /// Local path for uploads and downloads. ProcessEncryptedFile reads it as the plaintext source
    /// when encrypting and overwrites it as the output when decrypting. HasPath takes the remote
    /// name from its last segment when none is given.
    /// </summary>
    StringCell localFile        = new StringCell(); // the local file
    bool includeFieldsWithViewId = false; // will base on associated content type to decide which fields to be returned.

    /// <summary>
    /// Lets Get run with neither a local file nor a stream, so only the transfer itself and its
    /// events take place; Reset turns it off.
    /// </summary>
    bool allowTransferEventOnly = false; // whether transfer event only
    TextBuffer versionUrl       = new TextBuffer(); // for the version download
    /// <summary>
    /// documentNames through documentIsFolder are parallel lists. ListDocuments pushes one entry to
    /// each of them per row while storeDocumentList is set, so entry i of every list describes the
    /// same document, and the Document* properties read them by that index.
    /// </summary>
    ValueStack documentNames    = new ValueStack(); // document name list
    ValueStack documentReferences = new ValueStack(); // document reference list
    ValueStack documentCreated  = new ValueStack(); // document creation time list
    ValueStack documentModified = new ValueStack(); // document last modified time list
    ValueStack documentAuthors  = new ValueStack(); // document author list
    ValueStack documentCheckedOutBy = new ValueStack(); // document checked out by list
    ValueStack documentVersions = new ValueStack(); // document source control version list
    ValueStack documentIsFolder = new ValueStack(); // document is folder list
    /// <summary>
    /// Holds only the most recent row's non-empty fields, because ListDocuments clears it at the
    /// start of each row. The DocumentField* properties read it while documentIndex is negative.
    /// </summary>
    StringPairList documentFields = new StringPairList(); // xml attribute collection containing original document fields
    bool resolveLibraryNames    = false; // resolve the document library name from the list collection
    /// <summary>
    /// Set only by HasPath and cleared at the end of SendRpcRequest. It is the condition that lets
    /// SendRpcRequest attach the local file or stream and, when keys are set, encrypt it first.
    /// </summary>
    bool isPutCall              = false; // a flag indicates whether last operation is a put
    bool storeMetaName          = false; // store meta name.
    bool storeDocumentList      = false; // access the document collections
    int encryptionAlgorithm     = 0; // encryption algorithm
    TextBuffer encryptionKey    = new TextBuffer(); // encryption key
    TextBuffer encryptionIv     = new TextBuffer(); // encryption iv
    TextBuffer keyPassword      = new TextBuffer(); // key password
    TextBuffer tempPath         = new TextBuffer(); // temp path
    TextBuffer downloadTempFile = new TextBuffer(); // Download to temp file when decrypt
    int rpcStatusCode           = 0; // status of rpc
    long resumeOffset           = 0; // length of the file to be resumed, if > 0, we resume the download
    /// <summary>
    /// -1 makes the DocumentField* reads use documentFields, which is the last row listed. A value
    /// n selects the n-th stored row. ListDocuments and Reset put it back to -1.
    /// </summary>
    int documentIndex           = -1; // the index of the document to operate
    /// <summary>
    /// EnsureLibrary sets this while it may run a library lookup. ForwardCount, ForwardLimit and
    /// ForwardChunk drop events while it is true; the other relays do not check it.
    /// </summary>
    public    bool SuppressEvents       = false; // a flag to avoid calling event from endwebcall
    //**************************************************************************
    // protected methods.
    //**************************************************************************
    /// <summary>
    /// Construct.
    /// </summary>
    public SharePointDocumentClient(object owner, object context)
            : base(owner, context)
    {
            // observer stays null when the owner does not implement IRequestHandler2, and every
            // relay method below then does nothing.
            if (owner is IRequestHandler2)
                observer = (IRequestHandler2) owner;
            try
            {
                    // Reset runs first so all per-operation state starts empty. The assignments
                    // after it set options that Reset leaves alone: library resolution on, RPC
                    // rather than SOAP for check-in and check-out, no checkin type, and no stored
                    // document list.
                    Reset();
                    resolveLibraryNames = true;
                    checkOutToLocal = false;
                    useSoap = false;
                    checkInType = -1;
                    storeDocumentList = false;
            }
            catch (PgpException)
            {
            }

    }

    /// <summary>
    /// Returns the list that ListVersions fills with one ViewParams per version. ListVersions
    /// clears it before filling, so it holds only the latest listing.
    /// </summary>
    public ObjectList GetSyncLock()
    {
            return versions;
    }

    public string GetLocalPath()
    {
            return localFile.GetText();
    }

    /// <summary>
    /// Reads localFile through GetValue rather than GetText. HasPath and ProcessEncryptedFile use
    /// this form as the local path.
    /// </summary>
    public string StartTimeoutClock()
    {
            return localFile.GetValue();
    }

    string GetLibrary()
    {
            return library.GetText();
    }

    /// <summary>
    /// Lazily resolves and caches the library name without EnsureLibrary's checks, so there is no
    /// empty-library error and no event suppression. When the lookup finds nothing the raw name is
    /// cached, so the lookup runs only once until PassThrough changes the library.
    /// </summary>
    string GetResolvedLibraryName()
    {
            if (resolvedLibrary.GetLength() == 0)
            {
                    ResolveLibraryName(library.GetText(), resolvedLibrary);
                    if (resolvedLibrary.GetLength() == 0)
                            resolvedLibrary.SetText(library.GetText());
            }

            return resolvedLibrary.GetText();
    }

    /// <summary>
    /// Sets the local file used by HasPath, by the upload step of CheckIn, as the destination of
    /// Get, and by the encryption helpers.
    /// </summary>
    public void ApplyConfig(string fileName)
    {
            localFile.SetText(fileName);
    }

    /// <summary>
    /// Returns encryptionAlgorithm. DeriveKeyAndIv uses it to size the key and IV, CreateDecryptor
    /// uses it to choose the transform, and ProcessEncryptedFile hands it to the cipher. The
    /// base.GetCharsetModeValue called in Get is the inherited member and a different value.
    /// </summary>
    public int GetCharsetModeValue()
    {
        return encryptionAlgorithm;
    }

    public void SetEncryptionAlgorithm(int algorithm)
    {
        encryptionAlgorithm = algorithm;
    }

    /// <summary>
    /// The accessors from here down to ParseIntLenient get and set the encryption key, the IV, the
    /// key password and the temp folder. ApplyConfigProperty routes the EncryptionKey, EncryptionIV
    /// and TempPath properties through them. When a key password is set, ProcessEncryptedFile uses
    /// it instead of the key and IV.
    /// </summary>
    public string AttachCurrentThread()
    {
        return encryptionKey.GetText();
    }

    public void SetSoapAction(string key)
    {
        encryptionKey.SetText(key);
    }

    public string IsLegacyPlatformSecurity()
    {
        return encryptionIv.GetText();
    }

    public void HasChildPath(string iv)
    {
        encryptionIv.SetText(iv);
    }

    public string GetAbsoluteTimeout()
    {
        return keyPassword.GetText();
    }

    public void SetKeyPassword(string password)
    {
        keyPassword.SetText(password);
    }

    public string UpdateDelayClock()
    {
        return tempPath.GetText();
    }

    /// <summary>
    /// Sets the folder in which CreateTempFile makes its files. ListVersions calls a
    /// SecurityProvider member of the same name through a cast, and that cast selects the other
    /// member, not this setter.
    /// </summary>
    public void ParseIntLenient(string path)
    {
        tempPath.SetText(path);
    }


    /// <summary>
    /// Returns resumeOffset; a positive value makes Get request the remote file from that byte
    /// onward.
    /// </summary>
    public long GetPostDataAfterNegotiate()
    {
            return resumeOffset;
    }

    public void SetResumeOffset(long offset)
    {
            resumeOffset = offset;
    }

    /// <summary>
    /// Stores the id and rewrites pagingQuery, so that the next ListDocuments call asks for the
    /// page that follows this id.
    /// </summary>
    public void SetPagingId(string value)
    {
            pagingId.SetText(value);

            //
            // This is a page request. But there is no more pages left,
            // directly return.
            //
            if (pagingId.GetLength() == 0)
            {
                    // An empty id clears pagingQuery, so BuildQueryOptions leaves out the Paging
                    // element and the next listing sends no position.
                    pagingQuery.Clear();
                    return;
            }

            //
            // Now, modify the URL using the new paging id given.
            //
            if (pagingQuery.GetLength() > 0)
            {
                    // Get rid of the old p_ID param (if any)
                    TextBuffer remainder = new TextBuffer();
                    int nextParamPos;
                    int idEndPos;
                    // Overwrite only the value after the first "p_ID=". Example: with
                    // "Paged=TRUE&p_ID=40&x=1" and value "80", the prefix up to index 16 is kept,
                    // "80" is appended, then "&x=1" is re-added, giving "Paged=TRUE&p_ID=80&x=1".
                    // If "p_ID=" is absent, IndexOfText presumably returns -1, so idEndPos is 4 and
                    // the first four characters are kept.
                    idEndPos = pagingQuery.IndexOf("p_ID=") + 5;
                    // remainder keeps the whole old query, because pagingQuery is truncated next
                    // and the parameters after the old id must be copied from the untouched text.
                    remainder.SetText(pagingQuery.GetText());
                    pagingQuery.KeepRange(0, idEndPos);
                    pagingQuery.Add(value);
                    nextParamPos = remainder.IndexOfFrom("&", idEndPos);
                    // nextParamPos points at the '&' that ends the old id value, so RemoveStart
                    // keeps that '&' and everything after it.
                    if (nextParamPos > 0)
                    {
                            remainder.RemoveStart(nextParamPos);
                            pagingQuery.Add(remainder.GetText());
                    }
                    // Do nothing... p_ID is at end of the list
            }
            else
            {
                    // With no previous query a fresh one is built; for example, value 40 gives
                    // Paged=TRUE&p_ID=40.
                    pagingQuery.Add("Paged=TRUE&p_ID=");
                    pagingQuery.Add(value);
            }

    }

    public string GetResponseState()
    {
            return subfolder.GetText();
    }

    /// <summary>
    /// Folder sent as the Folder element of the query options. When it starts with the raw library
    /// name, BuildQueryOptions replaces that prefix with the resolved name.
    /// </summary>
    public void SetSubfolder(string folder)
    {
            subfolder.SetText(folder);
    }

    /// <summary>
    /// Clears per-operation state (buffers, cached lists, encryption settings and flags), then the
    /// base state. rowLimit, docMetaInfo, docComment, lastModified, versionUrl and resolvedLibrary
    /// keep their values. So do the useSoap, checkOutToLocal, checkInType, storeDocumentList and
    /// resolveLibraryNames options.
    /// </summary>
    public override void Reset()
    {
            localFile.Clear();
            documentId.SetText("");
            library.SetText("");
            rawEntry.SetText("");
            subfolder.SetText("");
            pagingId.SetText("");
            viewScope.SetText("");
            versions.Clear();
            documentFieldLists.Clear();
            documentFields.Clear();
            rpcResponse.SetText("");
            rpcRequest.SetText("");
            requestBuffer.SetText("");
            viewName.SetText("");
            query.SetText("");
            encryptionKey.Clear();
            encryptionIv.Clear();
            keyPassword.Clear();
            tempPath.Clear();
            downloadTempFile.Clear();
            pagingQuery.Clear();

            //
            // attribute lists
            //
            documentNames.Clear();
            documentReferences.Clear();
            documentCreated.Clear();
            documentModified.Clear();
            documentAuthors.Clear();
            documentCheckedOutBy.Clear();
            documentVersions.Clear();
            documentIsFolder.Clear();

            //
            // flags
            //
            isPutCall = false;
            includeOrderById = true;
            storeMetaName = false;
            includeFieldsWithViewId = false;
            allowTransferEventOnly = false;
            SuppressEvents = false;
            rpcStatusCode = 0;
            encryptionAlgorithm = 0;
            resumeOffset = 0;



            // -1 makes the DocumentField* properties read the single-row documentFields list.
            documentIndex = -1;

            // includedFields is set after base.Reset(), so this list remains whatever the base
            // reset does. ListDocuments splits it on commas into the columns it reads from each
            // row.
            base.Reset();

            //
            // Filter some special property
            //
            includedFields.SetText(
                    "LinkFilename,Created Date,Last Modified,Editor,CheckoutUser,owshiddenversion,FSObjType");
    }



    /// <summary>
    /// Parse the RPC response.
    /// </summary>
    private void ParseRpcResponse(string response)
    {
            // The cast selects SecurityProvider's GetLength, because this class's own
            // GetLength(string) creates a remote folder. An empty reply throws 909 before any
            // status is stored.
            if (((SecurityProvider) this).GetLength(response) == 0)
                throw new PgpException(909, "Request error, empty http response.");

            TextBuffer body = new TextBuffer();
            TextBuffer status = new TextBuffer();

            // The reply is HTML whose values carry HTML character references (e.g. &#34;).
            body.SetText(System.Net.WebUtility.HtmlDecode(response));

            // status works on a copy, so body stays whole for the msg= search below.
            status.Assign(body);
            int statusPos = status.IndexOf("<li>status=");
            if (statusPos > 0)
            {
                // 11 is the length of "<li>status=", so the kept range runs from the first
                // character after it up to the next newline; "<li>status=3" followed by a newline
                // leaves 3. A match at index 0 does not count. With no match the code is set to 0,
                // so RPCStatusCode reflects each response parsed past the empty check.
                status.KeepRange(statusPos + 11, status.IndexOfChar('\n', statusPos));
                rpcStatusCode = status.ToInt();
            }
            else
                rpcStatusCode = 0;


            int messagePos = body.IndexOf("msg=");
            if (messagePos > 0)
            {
                    // Any msg= entry turns the reply into PgpException 909 carrying the text after
                    // msg= up to the newline, decoded as UTF-8. The status code is stored above
                    // first, so it can still be read after the throw.
                    body.KeepRange(messagePos + 4, body.IndexOfChar('\n', messagePos));
                    throw new PgpException(909, StringHelper.DecodeUtf8(body.GetBytes()));
            }
    }

    /// <summary>
    /// Perform a vermeer common call.
    /// </summary>
    private void SendRpcRequest(TextBuffer request, TextBuffer response)
    {
            // Prepares the inherited HTTP state for one author.dll post: the transfer state is
            // reset, redirects are set, and credentials come from base.IsReady() and
            // GetConfiguration(). The urlencoded content type goes in both Content-Type and
            // X-Vermeer-Content-Type, then the form and online cookies are ensured.
            base.ResetTransferState();
            SetFollowRedirects(1);
            SetUserName(base.IsReady());
            SetPassword(this.GetConfiguration());
            SetContentType("application/x-vermeer-urlencoded");
            this.SetOtherHeaders("X-Vermeer-Content-Type: application/x-vermeer-urlencoded");
            this.SetTransferLimit(0);
            this.EnsureFormCookies();
            this.EnsureSpOnlineCookies();

            bool encrypted = false;
            TextBuffer file = new TextBuffer();
            // Only a put with a local path and no stream sends a file. With a key password, or
            // with both key and IV, the local file is first encrypted into a temp file and the
            // temp file is what goes up; otherwise the local file is set as it is.
            if (localFile.Length() > 0 && DataStream == null && isPutCall)
            {
                    if (keyPassword.GetLength() > 0 || (encryptionKey.GetLength() > 0 && encryptionIv.GetLength() > 0))
                    {
                            encrypted = true;
                            CreateTempFile(file);
                            ProcessEncryptedFile(file.GetText(), true);
                            SetLocalPath(file.GetText());
                    }
                    else
                            SetLocalPath(GetLocalPath());
            }

            // A stream source is encrypted into a temp file in the same way. The stream is then
            // detached so the request reads only from the encrypted file. Only a put consumes it.
            if (DataStream != null && isPutCall)
            {
                    if (keyPassword.GetLength() > 0 || (encryptionKey.GetLength() > 0 && encryptionIv.GetLength() > 0))
                    {
                            encrypted = true;
                            CreateTempFile(file);
                            ProcessEncryptedFile(file.GetText(), true, DataStream);
                            SetUploadSource(null);
                            SetLocalPath(file.GetText());
                    }
            }

            // The RPC text becomes the POST body. The endpoint is TargetSiteUrl when set;
            // otherwise it is SiteUrl with the author.dll path appended and no separator added, so
            // SiteUrl must end with '/'.
            SetPostData(request.GetBytes());

            // Check if we have a global URI configuration string
            // available.
            if (TargetSiteUrl.GetLength() > 0) {
                    base.SetRequestUrl(TargetSiteUrl.GetText());
                    ExecuteRequest(2);
            } else {
                    TextBuffer url = new TextBuffer();
                    url.SetText(base.SiteUrl.GetText());
                    url.Add("_vti_bin/_vti_aut/author.dll");
                    base.SetRequestUrl(url.GetText());
                    ExecuteRequest(2);
            }

            // The encrypted temp copy is deleted once the request has run; the plaintext local
            // file is not touched.
            if (encrypted)
                    GetSoapResponseValue(file.GetText());

            // The raw reply bytes go into the caller's buffer. Every caller then passes them to
            // ParseRpcResponse except GetDocument, which leaves them unparsed.
            response.SetBytes(GetResponseBytes());

            // The put flag and the upload file are cleared after every RPC, so only the call
            // immediately following HasPath uploads the local file.
            isPutCall = false;
            SetLocalPath("");
    }

    /// <summary>
    /// Escape the brackets in the string.
    /// </summary>
    private void EscapeBrackets(string text, TextBuffer result)
    {
            // Appends to result instead of replacing it, so callers pass a fresh buffer. Each '['
            // or ']' not already preceded by a backslash gets one, so escaping twice adds nothing
            // more: a[1] becomes a\[1\], and a\[1] also becomes a\[1\]. A bracket at index 0 is
            // always escaped.
            int length = ((SecurityProvider) this).GetLength(text);
            for (int index = 0; index < length; index++)
            {
                    char ch = text[index];

                    if (ch == '[' || ch == ']')
                    {
                            int previous;

                            if (index <= 0)
                                    previous = 0;
                            else
                                    previous = text[index - 1];
                            if (previous != '\\')
                                    result.Append('\\');
                    }
                    result.Append(ch);
            }
    }
    /// <summary>
    /// Main entry for put a remote file
    /// </summary>
    public void HasPath(string remoteName)
    {
            // Uploads the local file or stream as remoteName in the resolved library with an RPC
            // put that uses keep_checked_out=false.
            TextBuffer name = new TextBuffer();
            name.SetText(remoteName);

            // DataStream is detached while EnsureLibrary runs, because that call may send its own
            // lookup request. It is restored in finally, even when EnsureLibrary throws.
            ByteStream2 savedStream = DataStream;
            DataStream = null;
            try
            {
                EnsureLibrary();
            }
            finally
            {
                DataStream = savedStream;
            }

            // With no remote name, the last segment of the local path is used, splitting at
            // whichever of '\' or '/' comes last. C:\docs\a/b.txt gives b.txt, and
            // C:\docs\report.docx gives report.docx.
            if (name.GetLength() == 0)
            {
                    name.SetText(StartTimeoutClock());
                    int backslash = name.LastIndexOf('\\');
                    int slash = name.LastIndexOf('/');
                    if (backslash != -1 && backslash > slash)
                            name.RemoveStart(backslash + 1);
                    else if (slash != -1)
                            name.RemoveStart(slash + 1);
            }
            // Throws 908 when there is neither a local path nor a stream, or when the remote name
            // is still empty.
            ValidateFileNames(StartTimeoutClock(), name.GetText());

            // Specifies that this is a put call, needs
            // to be checked in after call.
            isPutCall = true;

            // isPutCall, set just above, is read and then cleared by the SendRpcRequest call
            // below.
            TextBuffer escaped = new TextBuffer();

            EscapeBrackets(name.GetText(), escaped);

            // document_name is library/name with brackets escaped and both parts URL-encoded.
            // meta_info carries docMetaInfo and comment carries docComment, both encoded.
            // put_option=overwrite replaces an existing file.
            requestBuffer.SetText("method=put+document%3a5%2e0%2e2%2e6738&service_name=&document=[document_name=");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escaped.GetText());
            requestBuffer.Add(";meta_info=[");
            requestBuffer.AppendEncoded(docMetaInfo.GetText());
            requestBuffer.Add("]]&put_option=overwrite&comment=");
            requestBuffer.AppendEncoded(docComment.GetText());
            requestBuffer.Add("&keep_checked_out=false\n");
            rpcRequest.SetText(requestBuffer.GetText());
            // rpcRequest keeps a copy of the sent text, so requestBuffer can be reused by later
            // calls.
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());
    }
    /// <summary>
    /// Main entry for create a folder.
    /// </summary>
    public void GetLength(string folderName)
    {
            // Creates folderName under the resolved library with a create url-directories RPC
            // whose meta_info marks it browsable and scriptable. An empty name throws 903 once
            // EnsureLibrary has run; the name only has its brackets escaped before encoding.
            EnsureLibrary();
            if (((SecurityProvider) this).GetLength(folderName) <= 0)
                    throw new PgpException(903, "The folder name you provided was invalid.");

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(folderName, escaped);

            requestBuffer.Clear();
            requestBuffer.Add(
                    "method=create+url-directories%3a5%2e0%2e2%2e6738&urldirs=[[url=");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escaped.GetText());
            requestBuffer.Add(";meta_info=[vti_isbrowsable;BR|true;");
            requestBuffer.Add("vti_isscriptable;BR|true]]]");
            rpcRequest.SetText(requestBuffer.GetText());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());
    }
    /// <summary>
    /// Main entry for check in a remote file.
    /// </summary>
    public void CheckIn(string fileName, string comment)
    {
            // Checks in fileName. When a local file is set, it is first uploaded through HasPath,
            // so one call can put and check in.
            EnsureLibrary();

            if (fileName == null || fileName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");

            if (localFile.Length() != 0)
                    HasPath(fileName);

            // With UseSOAP set, the check-in goes through the Lists service operation CheckInFile
            // and the RPC below is skipped.
            if (useSoap)
            {
                    CheckInWithSoap(fileName, comment, checkInType);
                    return;
            }

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(fileName, escaped);

            requestBuffer.SetText(
                    "method=checkin+document%3a5%2e0%2e2%2e6738&document_name=");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escaped.GetText());
            requestBuffer.Add("&comment=");
            requestBuffer.AppendEncoded(comment);
            requestBuffer.Add("&keep_checked_out=false\n");
            SendRpcRequest(requestBuffer, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());
    }

    /// <summary>
    /// Builds the item's absolute page URL from SiteUrl, the encoded resolved library and the
    /// encoded fileName; brackets are not escaped on this path. The call succeeds only when the
    /// body is exactly true after TrimStart, and anything else throws 909.
    /// </summary>
    void CheckInWithSoap(string fileName, string comment, int type)
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer pageUrl = new TextBuffer();
            TextBuffer typeText = new TextBuffer();
            TextBuffer result = new TextBuffer();

            typeText.Append(type);
            pageUrl.SetText(base.SiteUrl.GetText());
            pageUrl.AppendEncoded(GetResolvedLibraryName());
            pageUrl.Add("/");
            pageUrl.AppendEncoded(fileName);
            IsPlatformSecurityEnabled();
            BuildSoapHeaders("CheckInFile", resultPath);
            SetXmlResponse("pageUrl", pageUrl.GetText());
            SetXmlResponse("comment", comment);
            // -1, the constructor default, leaves CheckinType out of the request.
            if (type != -1)
                    SetXmlResponse("CheckinType", typeText.GetText());
            // base.ParseLong issues the SOAP call. The base prefix is required, because this
            // class's ParseLong(string) checks a file out.
            base.ParseLong(ListsServicePath.GetText());
            SelectPath(resultPath.GetText());
            result.SetText(GetBodyContent());
            result.TrimStart();
            if (!result.Equal("true"))
                    throw new PgpException(909, "Check in file failed.");
    }


    /// <summary>
    /// Main entry for check out a remote file.
    /// </summary>
    public void ParseLong(string fileName)
    {
            // Checks fileName out, through the Lists service operation CheckOutFile when UseSOAP
            // is set and with a checkout RPC otherwise. Only the SOAP form uses CheckOutToLocal
            // and LastModified.
            EnsureLibrary();

            if (useSoap)
            {
                    CheckOutWithSoap(fileName, checkOutToLocal, lastModified.GetText());
                    return;
            }

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(fileName, escaped);

            requestBuffer.SetText(
                    "method=checkout+document%3a5%2e0%2e2%2e6738&document_name=");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escaped.GetText());
            SendRpcRequest(requestBuffer, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());
    }

    /// <summary>
    /// Follows the same pattern as CheckInWithSoap. checkoutToLocal is sent as the text true or
    /// false, and lastmodified is sent as stored, which may be empty.
    /// </summary>
    void CheckOutWithSoap(string fileName, bool toLocal, string modified)
    {
            TextBuffer pageUrl = new TextBuffer();
            TextBuffer resultPath = new TextBuffer();
            TextBuffer result = new TextBuffer();

            pageUrl.SetText(base.SiteUrl.GetText());
            pageUrl.AppendEncoded(GetResolvedLibraryName());
            pageUrl.Add("/");
            pageUrl.AppendEncoded(fileName);
            IsPlatformSecurityEnabled();
            BuildSoapHeaders("CheckOutFile", resultPath);
            SetXmlResponse("pageUrl", pageUrl.GetText());
            SetXmlResponse("checkoutToLocal", toLocal ? "true" : "false");
            SetXmlResponse("lastmodified", modified);
            base.ParseLong(ListsServicePath.GetText());
            SelectPath(resultPath.GetText());
            result.SetText(GetBodyContent());
            result.TrimStart();
            if (!result.Equal("true"))
                throw new PgpException(909, "Check out file failed.");
    }

    /// <summary>
    /// main entry for undo check out a remote file.
    /// </summary>
    public void SetServerCaKey(string fileName)
    {
            // Undoes a check-out with an uncheckout RPC on the resolved library path, with
            // rlsshortterm=false as a fixed parameter. The base-prefixed SetServerCaKey used
            // elsewhere reads response values and is a different member.
            EnsureLibrary();

            if (fileName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(fileName, escaped);

            requestBuffer.SetText(
                    "method=uncheckout+document%3a5%2e0%2e2%2e6738&rlsshortterm=false&document_name=");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escaped.GetText());
            SendRpcRequest(requestBuffer, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());


    }

    /// <summary>
    /// Main call for deleting a file.
    /// </summary>
    public override void Delete(string fileName)
    {
            // Removes one file with a remove documents RPC whose url_list holds a single
            // library/name entry.
            EnsureLibrary();

            if (fileName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(fileName, escaped);

            requestBuffer.SetText("method=remove+documents%3a5%2e0%2e2%2e6738&url_list=[");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escaped.GetText());
            requestBuffer.Add("]");
            SendRpcRequest(requestBuffer, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());
    }
    //**************************************************************************
    // public methods
    //**************************************************************************

    /// <summary>
    /// Main entry for get a remote file.
    /// </summary>
    public override void Get(string remoteName)
    {
            // Downloads remoteName to the local file, to LocalStream, or to neither when
            // AllowTransferEventOnly is set. LocalStream is detached while EnsureLibrary runs and
            // restored in finally.
            ByteStream2 savedStream = LocalStream;
            LocalStream = null;
            try
            {
                EnsureLibrary();
            }
            finally
            {
                LocalStream = savedStream;
            }

            // Unless AllowTransferEventOnly is set, a destination is required: either a local path
            // or a LocalStream.
            if (!allowTransferEventOnly && localFile.Length() == 0 && LocalStream == null)
                    throw new PgpException(908, "The local filename you provided is invalid.");

            if (remoteName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");

            // Uses the same credential and cookie setup as SendRpcRequest, but sets no content
            // type and no post data.
            base.ResetTransferState();
            SetFollowRedirects(1);
            SetUserName(base.IsReady());
            SetPassword(this.GetConfiguration());
            this.EnsureFormCookies();
            this.EnsureSpOnlineCookies();

            TextBuffer headers = new TextBuffer();
            // savedHeaders keeps the caller's extra headers, so the finally block can restore them
            // after a Range header is added for this one request.
            TextBuffer savedHeaders = new TextBuffer();
            savedHeaders.SetText(base.GetOtherHeaders());
            headers.SetText(savedHeaders.GetText());

            bool resume = false;
            // A positive resumeOffset adds an open-ended Range header after the existing headers,
            // inserting a CRLF first if they lack one. An offset of 1024 adds Range: bytes=1024-.
            if (resumeOffset > 0)
            {
                    headers.SetText(base.GetOtherHeaders());
                    if (headers.GetLength() > 0 && !headers.EndsWith("\r\n"))
                            headers.Add("\r\n");

                    // Currently we only support from specific offset to
                    // end-of-file, and it is quite enough.
                    headers.Add("Range: bytes=");
                    headers.Append(resumeOffset);
                    headers.Add("-\r\n");
                    resume = true;
            }


            // A key, an IV or a password means the download is treated as encrypted. A LocalStream
            // is wrapped in an EncryptingStream2 built with CreateDecryptor's transform. Otherwise
            // the data goes to a temp file, which is decrypted into the local file after the
            // transfer.
            if (keyPassword.GetLength() > 0 || encryptionIv.GetLength() > 0 || encryptionKey.GetLength() > 0)
            {
                    //
                    // set destination
                    //
                    if (LocalStream != null)
                    {
                            System.Security.Cryptography.ICryptoTransform decryptor = CreateDecryptor();
                            EncryptingStream2 decryptingStream = new EncryptingStream2(LocalStream, decryptor);
                            SetUploadAttachment(decryptingStream);
                    }

                    else
                    {
                            if (downloadTempFile.GetLength() == 0)
                            {
                                    // Resuming needs the caller's DownloadTempFile, because
                                    // CreateTempFile returns a new name whose file holds none of
                                    // the bytes before the offset.
                                    if (resumeOffset > 0)
                                            throw new PgpException(914, "DownloadTempFile must be specified when resuming download of an encrypted file.");
                                    CreateTempFile(downloadTempFile);
                            }
                            base.SetFileName(downloadTempFile.GetText());
                    }
            }
            else if (LocalStream != null)
                    SetUploadAttachment(LocalStream);
            else if (localFile.Length() > 0)
                    base.SetFileName(GetLocalPath());

            // A VersionURL set through ApplyConfigProperty replaces the computed URL for this one
            // call and is cleared after the transfer. Otherwise SiteUrl is followed by the encoded
            // library and name. When base.GetCharsetModeValue() returns 7, SiteUrl is instead
            // followed by download.aspx with the whole library/name path encoded as SourceUrl.
            if (versionUrl.GetLength() == 0)
            {
                    requestBuffer.SetText(base.SiteUrl.GetText());
                    if (base.GetCharsetModeValue() == 7)
                    {
                        requestBuffer.Add("_layouts/download.aspx?SourceUrl=");
                        requestBuffer.AppendEncoded(GetResolvedLibraryName() + "/" + remoteName);
                    }
                    else
                    {
                    requestBuffer.AppendEncoded(GetResolvedLibraryName());
                    requestBuffer.Add("/");
                    requestBuffer.AppendEncoded(remoteName);
                    }
            }
            else
                    requestBuffer.Assign(versionUrl);

            SetOtherHeaders(headers.GetText());

            // Event synchronization is on only for a resumed transfer and is switched off again in
            // finally.
            base.SetSynchronizeEvents(resume);

            base.SetRequestUrl(requestBuffer.GetText());
            try
            {
                    ExecuteRequest(1);
            }
            finally
            {
                
                    // Restoring savedHeaders removes this call's Range header, so later requests
                    // do not carry it.
                    SetOtherHeaders(savedHeaders.GetText());

                    base.SetSynchronizeEvents(false);
                    if (LocalStream != null && LocalStream is EncryptingStream2)
                    {
                            if (!closeStreamAfterTransfer)
                                    try
                                    {
                                            LocalStream.hA();
                                    }
                                    catch (System.Exception)
                                    {
                                            throw new PgpException(2801, "Error during decryption.");
                                    }
                    }
                    // The attachment set above is detached in every case, including after an
                    // exception.
                    base.SetUploadAttachment(null);
            }

            if (versionUrl.GetLength() > 0)
                    versionUrl.Clear();

            // Whenever a temp file name is set, that file is decrypted into the local path,
            // deleted, and the name cleared. A DownloadTempFile given for a resume therefore
            // serves a single call.
            if (downloadTempFile.GetLength() > 0)
            {
                    ProcessEncryptedFile(downloadTempFile.GetText(), false);
                    GetSoapResponseValue(downloadTempFile.GetText());
                    downloadTempFile.Clear();
            }
    }

    /// <summary>
    /// Main entry to get doument list.
    /// </summary>
    public void ListDocuments()
    {
            // Lists the library's items through the Lists service operation GetListItems. It then
            // walks each returned row, raising one listing event per row and, with
            // StoreDocumentList set, keeping the values for the Document* properties.
            TextBuffer resultPath = new TextBuffer();
            TextBuffer path = new TextBuffer();
            TextBuffer options = new TextBuffer();
            EnsureLibrary();
            IsPlatformSecurityEnabled();
            BuildSoapHeaders("GetListItems", resultPath);
            // listName is the raw library name, not the resolved one used in URLs.
            SetXmlResponse("listName", GetLibrary());
            SetXmlResponse("viewName", viewName.GetText());
            // A Query set by the caller replaces the default query, which orders by ID. With
            // IncludeOrderById off and no Query, an empty query is sent.
            if (query.GetLength() > 0)
                    AddXmlParameter("query", query.GetText());
            else
                    AddXmlParameter("query", includeOrderById ?
                            "<Query><OrderBy><FieldRef Name=\"ID\" /></OrderBy></Query>" : "");
            TextBuffer fields = new TextBuffer();
            AppendViewFields(fields, storeMetaName);
            // View fields are sent when IncludeFieldsWithViewId is on or when no view is named; a
            // named view without that flag gets an empty viewFields.
            AddXmlParameter("viewFields",
                    includeFieldsWithViewId ? fields.GetText() : (viewName.GetLength() > 0 ? "" : fields.GetText()));
            SetXmlResponse("rowLimit", rowLimit.GetText());
            BuildQueryOptions(options);
            AddXmlParameter("queryOptions", options.GetText());
            SetXmlResponse("webID", "");
            base.ParseLong(ListsServicePath.GetText());
            path.SetText(resultPath.GetText());
            path.Add("/listitems/rs:data/");
            SelectPath(path.GetText());

            TextBuffer position = new TextBuffer();

            pagingId.Clear();
            // The next-page position replaces pagingQuery, so a following ListDocuments call
            // fetches the next page without SetPagingId. When the server returns no position,
            // pagingQuery becomes empty and the next call sends no Paging element. base is
            // required because this class's SetServerCaKey(string) undoes a check-out.
            pagingQuery.SetText(base.SetServerCaKey("ListItemCollectionPositionNext"));
            position.SetText(pagingQuery.GetText());
            if (position.IndexOf("Paged=TRUE") > -1)
            {
                // pagingId becomes the p_ID value. Paged=TRUE&p_ID=120 gives 120, and
                // Paged=TRUE&p_ID=120&y=2 also gives 120, because idEnd stops at the '&'.
                int idStart = position.IndexOf("p_ID=") + 5;
                int idEnd = position.IndexOfFrom("&", idStart);

                // No other params after the p_ID
                position.KeepRange(idStart, idEnd > 0 ? idEnd : position.GetLength());
                pagingId.SetText(position.GetText());
            }

            // The stored lists are cleared only when StoreDocumentList is on; with it off, lists
            // from an earlier call stay readable.
            if (storeDocumentList)
            {
                    documentNames.Clear();
                    documentReferences.Clear();
                    documentCreated.Clear();
                    documentModified.Clear();
                    documentAuthors.Clear();
                    documentCheckedOutBy.Clear();
                    documentVersions.Clear();
                    documentIsFolder.Clear();
                    documentFieldLists.Clear();
            }

            documentIndex = -1;

            StringTokenizer tokenizer = new StringTokenizer();
            ValueStack columnNames = new ValueStack();
            ValueStack fieldNames = new ValueStack();

            // Builds two parallel lists from includedFields. fieldNames keeps each name as given,
            // for reporting. columnNames holds the form looked up in the row, which is passed
            // through EncodeColumnNames unless storeMetaName is set.
            tokenizer.Initialize(includedFields.GetText(), ",");
            while (tokenizer.HasMoreTokens())
            {
                    string fieldName = tokenizer.NextToken();
                    TextBuffer column = new TextBuffer();

                    fieldNames.PushString(fieldName);

                    if (!storeMetaName)
                    {
                            TextBuffer name = new TextBuffer();
                            name.SetText(fieldName);
                            EncodeColumnNames(name, column);
                            columnNames.PushString(column.GetText());
                    }
                    else
                            columnNames.PushString(fieldName);
            }


            // Rows are selected by 1-based position under rs:data, so loop row 0 selects [1].
            int rowCount = GetNodeIndex();
            for (int row = 0; row < rowCount; row++)
            {
                    StringPairList rowFields = new StringPairList();

                    path.SetText(resultPath.GetText());
                    path.Add("/listitems/rs:data/[");
                    path.Append(row + 1);
                    path.Add("]");
                    SelectPath(path.GetText());

                    // rawEntry is set from SoapClientCall's GetCharsetModeValue, with the cast
                    // choosing that member over this class's method of the same name. It is
                    // cleared again once the row's event has fired.
                    rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());
                    // documentFields is cleared for each row, so after the loop it holds the last
                    // row only.
                    documentFields.Clear();
                    for (int field = 0; field < columnNames.Count(); field++)
                    {
                        TextBuffer value = new TextBuffer();
                        TextBuffer attribute = new TextBuffer();
                        attribute.SetText("ows_");
                        attribute.Add(columnNames.ItemAsText(field));
                        // Each column is tried with the ows_ prefix first and then bare. Only
                        // non-empty values are kept, so a row can have fewer fields than there are
                        // columns.
                        ReadFieldValue(attribute.GetText(), value);
                        if (value.GetLength() == 0)
                        {
                            ReadFieldValue(columnNames.ItemAsText(field), value);
                        }

                        if (value.GetLength() > 0)
                        {
                            documentFields.AddPair(fieldNames.ItemAsText(field), value.GetText());
                            if (storeDocumentList)
                                rowFields.AddPair(fieldNames.ItemAsText(field), value.GetText());
                        }
                    }

                    TextBuffer fileName = new TextBuffer();
                    TextBuffer fileRef = new TextBuffer();
                    TextBuffer created = new TextBuffer();
                    TextBuffer modified = new TextBuffer();
                    TextBuffer author = new TextBuffer();
                    TextBuffer checkedOutBy = new TextBuffer();
                    TextBuffer version = new TextBuffer();
                    TextBuffer objectType = new TextBuffer();
                    // The fixed columns are read by their ows_ names regardless of includedFields,
                    // and an empty LinkFilename falls back to NameOrTitle.
                    ReadFieldValue("ows_LinkFilename", fileName);
                    if (fileName.GetLength() == 0)
                        ReadFieldValue("ows_NameOrTitle", fileName);
                    ReadFieldValue("ows_FileRef", fileRef);
                    ReadFieldValue("ows_Created_x0020_Date", created);
                    ReadFieldValue("ows_Last_x0020_Modified", modified);
                    ReadFieldValue("ows_Editor", author);
                    ReadFieldValue("ows_CheckoutUser", checkedOutBy);
                    ReadFieldValue("ows_owshiddenversion", version);
                    ReadFieldValue("ows_FSObjType", objectType);

                    // A row counts as a folder when FSObjType equals 1, compared without case,
                    // after ReadFieldValue has removed any text up to the first ;#.
                    RaiseDocumentListed(fileName.GetText(), fileRef.GetText(), created.GetText(), modified.GetText(), author.GetText(),
                        checkedOutBy.GetText(), version.GetText(), CompareIgnoreCase(objectType.GetText(), "1") == 0);

                    rawEntry.Clear();
                    //
                    // The attributes's type is string.
                    if (storeDocumentList)
                    {
                        documentNames.PushString(fileName.GetText());
                        documentReferences.PushString(fileRef.GetText());
                        documentCreated.PushString(created.GetText());
                        documentModified.PushString(modified.GetText());
                        documentAuthors.PushString(author.GetText());
                        documentCheckedOutBy.PushString(checkedOutBy.GetText());
                        documentVersions.PushString(version.GetText());
                        // Folder state is stored as the text True or False. documentFieldLists
                        // gets rowFields even when it is empty, so its indexes stay in step with
                        // the other lists.
                        documentIsFolder.PushString(CompareIgnoreCase(objectType.GetText(), "1") == 0 ? "True" : "False");
                        documentFieldLists.Add(rowFields);
                    }
            }
            ((SecurityProvider) this).ThrowPendingErrors();
    }

    public void RenameFile(string oldName, string newName)
    {
            // Renames a file within the resolved library with a move document RPC whose old and
            // new URLs share that library; both names are bracket-escaped and encoded. Unlike
            // MoveOrCopyFile, it sends service_name=/ and put_option=edit and has no docopy flag.
            EnsureLibrary();

            TextBuffer escapedOld = new TextBuffer();
            TextBuffer escapedNew = new TextBuffer();

            EscapeBrackets(oldName, escapedOld);
            EscapeBrackets(newName, escapedNew);

            requestBuffer.Clear();
            requestBuffer.Add(
                    "method=move+document%3a5%2e0%2e2%2e6738&service_name=/&oldUrl=");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escapedOld.GetText());
            requestBuffer.Add("&newUrl=");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escapedNew.GetText());
            requestBuffer.Add("&url_list=[]&rename_option=findbacklinks&put_option=edit");
            rpcRequest.SetText(requestBuffer.GetText());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());
    }

    /// <summary>
    /// Reads attribute from the selected node through base.SetServerCaKey and drops everything up
    /// to and including the first ;#. 12;#Doc.docx gives Doc.docx, and 1;#a;#b gives a;#b. A value
    /// ending right after the separator, such as 5;#, becomes empty, and a value without the
    /// separator is kept whole.
    /// </summary>
    private void ReadFieldValue(string attribute, TextBuffer value)
    {
            value.SetText(base.SetServerCaKey(attribute));
            TextBuffer separator = new TextBuffer();

            separator.SetText(";#");
            int separatorPos = value.IndexOf(separator.GetText());
            if (separatorPos >= 0)
            {
                    if (separatorPos + separator.GetLength() == value.GetLength())
                    {
                            value.Clear();
                            return;
                    }
                    value.RemoveStart(separatorPos + separator.GetLength());
            }
    }

    /// <summary>
    /// Replaces text with its XML-escaped form through AppendXmlText. The text is copied to temp
    /// first because it is cleared before the append.
    /// </summary>
    private void RewriteBuffer(TextBuffer text)
    {
            TextBuffer temp = new TextBuffer();
            temp.SetText(text.GetText());
            text.Clear();
            text.AppendXmlText(temp.GetText());
    }

    /// <summary>
    /// An empty local name throws 908 only when there is no DataStream either, since a stream can
    /// stand in for the file.
    /// </summary>
    private void ValidateFileNames(string localName, string remoteName)
    {
            if (localName.Length == 0 && DataStream == null)
                    throw new PgpException(908, "The local filename you provided is invalid.");
            if (remoteName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");
    }

    /// <summary>
    /// Runs at the start of the operations that call it. It sets SuppressEvents while it works,
    /// calls OpenRecordFile, requires a library name, and resolves that name once into
    /// resolvedLibrary, falling back to the raw name. Progress events from the lookup request are
    /// therefore not relayed.
    /// </summary>
    private void EnsureLibrary()
    {
            SuppressEvents = true;
            OpenRecordFile();

            // The empty-library error uses SharePointClient2.SessionTimeoutCode as its code.
            if (library.GetLength() == 0)
                    throw new PgpException(SharePointClient2.SessionTimeoutCode, "No Library has been specified.");

            if (resolvedLibrary.GetLength() == 0)
            {
                    ResolveLibraryName(library.GetText(), resolvedLibrary);
                    if (resolvedLibrary.GetLength() == 0)
                            resolvedLibrary.SetText(library.GetText());
            }

            SuppressEvents = false;
    }

    public string GetLibraryName()
    {
            return library.GetText();
    }

    /// <summary>
    /// Sets the library name. The resolved cache is dropped only when the name differs by ordinal
    /// comparison, so setting the same name again keeps the cached resolution and avoids another
    /// lookup.
    /// </summary>
    public void PassThrough(string libraryName)
    {
            if (((SecurityProvider) this).CompareOrdinal(libraryName, library.GetText()) != 0)
            {
                    resolvedLibrary.Clear();
                    library.SetText(libraryName);
            }
    }

    /// <summary>
    /// Copies sourceName to targetName in targetLibrary, or in the current library when
    /// targetLibrary is empty, through MoveOrCopyFile with docopy=true.
    /// </summary>
    public void CopyFile(string sourceName, string targetLibrary, string targetName)
    {
            MoveOrCopyFile(sourceName, targetLibrary, targetName, true);
    }

    /// <summary>
    /// Finds the item whose LinkFilename equals fileName and returns its Document ID, throwing 909
    /// when no ID can be read. It makes no EnsureLibrary call and sends the raw library name as
    /// listName.
    /// </summary>
    public string GetDocumentId(string fileName)
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer queryText = new TextBuffer();
            TextBuffer value = new TextBuffer();
            TextBuffer temp = new TextBuffer();
            TextBuffer options = new TextBuffer();

            documentId.SetText("");

            // Get the document id
            queryText.SetText("<Query><Where><Eq><FieldRef Name='LinkFilename'/><Value Type='Text'>");
            // SecurityElement.Escape replaces XML special characters inside the CAML value, so
            // a&b.docx is sent as a&amp;b.docx.
            queryText.Add(System.Security.SecurityElement.Escape(fileName));
            queryText.Add("</Value></Eq></Where></Query>");

            IsPlatformSecurityEnabled();
            BuildSoapHeaders("GetListItems", resultPath);
            BuildQueryOptions(options);

            // Set Input
            SetXmlResponse("listName", GetLibrary());
            AddXmlParameter("queryOptions", options.GetText());
            AddXmlParameter("query", queryText.GetText());

            // Call Web Service
            base.ParseLong(ListsServicePath.GetText());

            // Get Results
            resultPath.Add("/listitems/rs:data");
            // Only an ItemCount of exactly 0 goes straight to the not-found error. Any other text,
            // including empty, is treated as a hit.
            if (((SecurityProvider) this).CompareOrdinal(base.SetServerCaKey("ItemCount"), "0") != 0)
            {
                resultPath.Add("/z:row");
                SelectPath(resultPath.GetText());
                value.SetText(base.SetServerCaKey("ows_MetaInfo"));

                if (value.GetLength() > 0)
                {
                    StringTokenizer tokenizer = new StringTokenizer();
                    // ows_MetaInfo is split into lines. The first line starting with _dlc_DocId
                    // supplies the ID once its first 14 characters are removed. If no line
                    // matches, ows_UniqueId is used instead.
                    tokenizer.Initialize(value.GetText(), "\r\n");
                    while (tokenizer.HasMoreTokens())
                    {
                        temp.SetText(tokenizer.NextToken());
                        if (temp.StartsWith("_dlc_DocId"))
                        {
                            temp.RemoveStart(14);
                            documentId.Assign(temp);
                            break;
                        }
                    }
                    if (documentId.GetLength() == 0)
                        documentId.SetText(base.SetServerCaKey("ows_UniqueId"));
                }
                else
                {
                    // Without MetaInfo, the ID is the second comma-separated part of
                    // ows__dlc_DocIdUrl with trailing spaces trimmed; u,ID-7 followed by a space
                    // gives ID-7. A value with no comma leaves the ID empty.
                    value.SetText(base.SetServerCaKey("ows__dlc_DocIdUrl"));
                    if (value.GetLength() > 0)
                    {
                        StringTokenizer tokenizer = new StringTokenizer();
                        int part = 0;
                        tokenizer.Initialize(value.GetText(), ",");
                        while (tokenizer.HasMoreTokens())
                        {
                            temp.SetText(tokenizer.NextToken());
                            if (part > 0)
                            {
                                temp.TrimEnd();
                                documentId.Assign(temp);
                                break;
                            }
                            part++;
                        }
                    }
                }
            }

            if (documentId.GetLength() == 0)
                throw new PgpException(909, "Cannot retrieve the Document ID. Please make sure the Document ID Service has been properly configured.");

            return documentId.GetText();
    }

    /// <summary>
    /// Reports whether an item with this LinkFilename exists. A call that throws PgpException
    /// counts as not found, and so does an ItemCount of 0. It runs no EnsureLibrary and uses the
    /// raw library name.
    /// </summary>
    public bool DocumentExists(string fileName)
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer queryText = new TextBuffer();
            TextBuffer options = new TextBuffer();

            // Check out the value
            BuildQueryOptions(options);

            // Get the document id
            queryText.SetText("<Query><Where><Eq><FieldRef Name='LinkFilename'/><Value Type='Text'>");
            queryText.Add(System.Security.SecurityElement.Escape(fileName));
            queryText.Add("</Value></Eq></Where></Query>");

            IsPlatformSecurityEnabled();
            BuildSoapHeaders("GetListItems", resultPath);

            // Set Input
            SetXmlResponse("listName", GetLibrary());
            AddXmlParameter("query", queryText.GetText());
            AddXmlParameter("queryOptions", options.GetText());

            // Call Web Service
            try
            {
                    base.ParseLong(ListsServicePath.GetText());
            }
            catch (PgpException)
            {
            return false;
            }

            // Get Results
            resultPath.Add("/listitems/rs:data");
            SelectPath(resultPath.GetText());
            if (((SecurityProvider) this).CompareOrdinal(base.SetServerCaKey("ItemCount"), "0") != 0)
                    return true;

            return false;
    }
    /// <summary>
    /// Lists the versions of a file through the Versions service operation GetVersions, filling
    /// versions and raising one event per version. The file path is the resolved library, with a
    /// '/' added if missing, followed by the encoded file name.
    /// </summary>
    public void ListVersions(string fileName)
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer filePath = new TextBuffer();
            TextBuffer itemPath = new TextBuffer();
            EnsureLibrary();

            versions.Clear();
            IsPlatformSecurityEnabled();
            BuildSoapHeaders("GetVersions", resultPath);

            filePath.SetText(GetResolvedLibraryName());
            if (!filePath.EndsWith("/"))
                    filePath.Add("/");
            filePath.AppendEncoded(fileName);
            SetXmlResponse("fileName", filePath.GetText());
            base.ParseLong(base.VersionsServicePath.GetText());
            resultPath.Add("/results");
            SelectPath(resultPath.GetText());
            // Only GetNodeIndex() minus 3 result entries are read, so 5 gives 2, and a result
            // below 1 reads none.
            int count = GetNodeIndex() - 3;
            for (int index = 0; index < count; index++)
            {
                    ViewParams version = new ViewParams();
                    itemPath.SetText(resultPath.GetText());
                    itemPath.Add("/result[");
                    itemPath.Append(index + 1);
                    itemPath.Add("]");
                    SelectPath(itemPath.GetText());

                    // The setters store the response attributes in ViewParams slots: version in
                    // Default, url in Url, createdBy in DisplayName, comments in Name and created
                    // in Type. size goes into RowLimit after passing through SecurityProvider's
                    // ParseIntLenient. The event then passes them on in the order comments,
                    // createdBy, created, size, url, version.
                    version.SetDefault(base.SetServerCaKey("version"));
                    version.SetUrl(base.SetServerCaKey("url"));
                    version.SetDisplayName(base.SetServerCaKey("createdBy"));
                    version.SetName(base.SetServerCaKey("comments"));
                    version.SetType(base.SetServerCaKey("created"));
                    version.SetRowLimit(((SecurityProvider) this).ParseIntLenient(base.SetServerCaKey("size")));
                    versions.Add(version);

                    RaiseVersionListed(version.GetName(), version.GetDisplayName(), version.GetType(), version.GetRowLimit(), version.GetUrl(),
                             version.GetDefault());
            }
            ((SecurityProvider) this).ThrowPendingErrors();
    }



    public void MoveFile(string sourceName, string targetLibrary, string targetName)
    {
            MoveOrCopyFile(sourceName, targetLibrary, targetName, false);
    }

    /// <summary>
    /// Sends a getDocsMetaInfo RPC for one name and parses the reply for status and errors. Here
    /// the url_list entry is the bracket-escaped name alone, with no library prefix and no URL
    /// encoding. Hidden documents and link info are requested.
    /// </summary>
    public void GetDocsMetaInfo(string documentName)
    {
            TextBuffer escaped = new TextBuffer();
            EnsureLibrary();
            if (((SecurityProvider) this).GetLength(documentName) == 0)
                    throw new PgpException(908, "The document name you provided is invalid.");

            EscapeBrackets(documentName, escaped);

            requestBuffer.SetText("method=getDocsMetaInfo:");
            requestBuffer.Add("&url_list=[");
            requestBuffer.Add(escaped.GetText());
            requestBuffer.Add("]");
            requestBuffer.Add("&listHiddenDocs=true&listLinkInfo=true");
            requestBuffer.Add("\n");
            rpcRequest.SetText(requestBuffer.GetText());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());
    }
    //******************************************************************
    // Get Doc content
    //******************************************************************
    public void GetDocument(string documentName)
    {
            // Fetches a document with a get document RPC using get_option=none. The reply stays in
            // rpcResponse without going through ParseRpcResponse, so RPCStatusCode is not updated
            // and msg= entries do not throw.
            TextBuffer escaped = new TextBuffer();
            EnsureLibrary();
            if (((SecurityProvider) this).GetLength(documentName) == 0)
                throw new PgpException(908, "The document name you provided is invalid.");
            
            EscapeBrackets(documentName, escaped);

            requestBuffer.SetText("method=get document:");
            requestBuffer.Add("&service_name=/");
            requestBuffer.Add("&document_name=");
            requestBuffer.AppendEncoded(GetResolvedLibraryName());
            requestBuffer.Add("/");
            requestBuffer.AppendEncoded(escaped.GetText());

            // To specify to get no field.
            requestBuffer.Add("&get_option=none");

            requestBuffer.Add("\n");
            rpcRequest.SetText(requestBuffer.GetText());
            SendRpcRequest(rpcRequest, rpcResponse);
    }
    //******************************************************************
    // private methods
    //******************************************************************
    /// <summary>
    /// Used by MoveFile and CopyFile.
    /// </summary>
    private void MoveOrCopyFile(string sourceName, string targetLibrary, string targetName, bool copy)
    {
            // Both names are checked after EnsureLibrary runs, and the source URL always lies in
            // the resolved current library.
            EnsureLibrary();

            TextBuffer oldUrl = new TextBuffer();
            TextBuffer newUrl = new TextBuffer();
            TextBuffer escapedSource = new TextBuffer();
            TextBuffer escapedTarget = new TextBuffer();

            if (((SecurityProvider) this).GetLength(sourceName) == 0)
                    throw new PgpException(908, "The document name you provided is invalid.");

            if (((SecurityProvider) this).GetLength(targetName) == 0)
                    throw new PgpException(908, "The new document name you provided is invalid.");

            EscapeBrackets(sourceName, escapedSource);

            oldUrl.SetText(GetResolvedLibraryName());
            oldUrl.Add("/");
            oldUrl.AppendEncoded(escapedSource.GetText());

            // The target library is the current resolved library when empty, is used as given when
            // ResolveLibraryNames is off, and is looked up through ResolveLibraryName otherwise.
            if (targetLibrary == null || targetLibrary.Length == 0)
                    newUrl.SetText(GetResolvedLibraryName());
            else if (!resolveLibraryNames)
                    newUrl.SetText(targetLibrary);
            else
            {
                    TextBuffer resolved = new TextBuffer();

                    ResolveLibraryName(targetLibrary, resolved);
                    newUrl.SetText(resolved.GetText());
            }

            EscapeBrackets(targetName, escapedTarget);

            newUrl.Add("/");
            newUrl.AppendEncoded(escapedTarget.GetText());

            // oldUrl and newUrl are appended as built, since their parts were already encoded
            // while assembling them. docopy chooses between copy and move.
            requestBuffer.SetText(
                    "method=move+document%3a5%2e0%2e2%2e6738&service_name=&oldUrl=");
            requestBuffer.Add(oldUrl.GetText());
            requestBuffer.Add("&newUrl=");
            requestBuffer.Add(newUrl.GetText());
            requestBuffer.Add("&url_list=[]&rename_option=findbacklinks&docopy=");
            requestBuffer.Add(copy ? "true" : "false");
            requestBuffer.Add("\n");
            rpcRequest.SetText(requestBuffer.GetText());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.GetText());
    }

    /// <summary>
    /// Maps a library name to the folder name used in URLs. With resolution on, it reads the list
    /// collection from the Lists service and matches lists by title or by the folder in their
    /// default view URL. With resolution off, it only strips characters.
    /// </summary>
    private void ResolveLibraryName(string libraryName, TextBuffer result)
    {
            if (resolveLibraryNames)
            {
                    TextBuffer resultPath = new TextBuffer();
                    TextBuffer path = new TextBuffer();
                    TextBuffer title = new TextBuffer();
                    TextBuffer temp = new TextBuffer();
                    TextBuffer baseName = new TextBuffer();
                    TextBuffer rest = new TextBuffer();


                    // Only the part before the first '/' is matched, and the rest, slash included,
                    // is appended to the result afterwards. Documents/Reports matches Documents
                    // and keeps /Reports.
                    baseName.SetText(libraryName);
                    int slashPos = baseName.IndexOf("/");
                    if (slashPos != -1)
                    {
                            rest.SetText(libraryName);
                            baseName.KeepRange(0, slashPos);
                            rest.RemoveStart(slashPos);
                    }

                    IsPlatformSecurityEnabled();
                    BuildSoapHeaders("GetListCollection", resultPath);
                    base.ParseLong(ListsServicePath.GetText());

                    path.SetText(resultPath.GetText());
                    path.Add("/Lists");
                    SelectPath(path.GetText());

                    int count = GetNodeIndex();
                    for (int index = 0; index < count; index++)
                    {
                            path.SetText(resultPath.GetText());

                            path.Add("/Lists/[");
                            path.Append(index + 1);
                            path.Add("]");
                            SelectPath(path.GetText());
                            temp.SetText(base.SetServerCaKey("DefaultViewUrl"));
                            title.SetText(base.SetServerCaKey("Title"));
                            // The folder name is the segment before the last /Forms/ of
                            // DefaultViewUrl, so .../Shared Documents/Forms/AllItems.aspx gives
                            // Shared Documents. Lists without /Forms/ after the first character
                            // cannot match.
                            if (temp.IndexOf("/Forms/") > 0)
                            {
                                    temp.KeepRange(0, temp.LastIndexOf("/Forms/"));
                                    temp.RemoveStart(temp.LastIndexOf("/") + 1);
                            }
                            else
                                    temp.Clear();

                            if (temp.GetLength() > 0)
                            {
                                    // A list matches when its Title or that folder name equals the
                                    // base name exactly. The first match wins, and its folder
                                    // name, not its title, becomes the result. A list titled
                                    // Documents with folder Shared Documents turns
                                    // Documents/Reports into Shared Documents/Reports.
                                    if (title.Equal(baseName.GetText()) || temp.Equal(baseName.GetText()))
                                    {
                                            result.SetText(temp.GetText());
                                            break;
                                    }
                            }
                    }

                    // rest is appended even when nothing matched, and result is otherwise left as
                    // passed in. EnsureLibrary and GetResolvedLibraryName therefore check for an
                    // empty result and fall back to the raw name.
                    if (rest.GetLength() > 0)
                            result.Add(rest.GetText());

                    // Once the lookup request is done, the transfer limit is set from
                    // base.IsLegacyPlatformSecurity().
                    SetTransferLimit(base.IsLegacyPlatformSecurity());
            }
            else
            {
                    TextBuffer temp = new TextBuffer();

                    // Without resolution, the result is the name with every character outside
                    // codes 1 to 128 removed, so Doc Ä keeps Doc followed by the space.
                    result.Clear();
                    temp.SetText(libraryName);
                    for (int index = 0; index < temp.GetLength(); index++)
                    {
                            char ch = temp.GetCharAt(index);
                            if (ch > 0 && ch <= 128)
                                    result.Append(ch);
                    }
            }
    }

    void ProcessEncryptedFile(string fileName, bool encrypt)
    {
            ProcessEncryptedFile(fileName, encrypt, null);
    }
    //----------------------------------------------------------------------------
    void ProcessEncryptedFile(string fileName, bool encrypt, ByteStream2 source)
    {
            // Sets up one KeySizeSettings run. Encryption reads the stream source, or the local
            // file when there is none, and writes fileName. Decryption reads fileName and
            // overwrites the local file.
            KeySizeSettings cipher = new KeySizeSettings(null, SyncLock);

            if (encrypt)
            {
                    if (source != null)
                    {
                            cipher.SetCloseInputAfter(closeStreamAfterTransfer);
                            cipher.SetInputSource(source);
                            cipher.SetOutputFileName(fileName);
                    }
                    else
                    {
                            cipher.SetInputFileName(StartTimeoutClock());
                            cipher.SetOutputFileName(fileName);
                    }
            }
            else
            {
                    cipher.SetOverwriteOutput(true);
                    cipher.SetInputFileName(fileName);
                    cipher.SetOutputFileName(StartTimeoutClock());
            }

            // The key size setting is this class's encryptionAlgorithm. A key password, when
            // present, is handed over as text; otherwise the key and IV are decoded from their
            // stored text by DecodeKeyBytes.
            cipher.SetKeySize2(this.GetCharsetModeValue());

            if (keyPassword.GetLength() > 0)
                    cipher.SetKeyPasswordString(GetAbsoluteTimeout());
            else
            {
                    TextBuffer iv = new TextBuffer();
                    TextBuffer key = new TextBuffer();
                    DecodeKeyBytes(encryptionIv.GetBytes(), iv);
                    DecodeKeyBytes(encryptionKey.GetBytes(), key);

                    cipher.SetIv(iv.GetBytes());
                    cipher.SetKey(key.GetBytes());
            }

            if (encrypt)
                    cipher.EncryptStream();
            else
                    cipher.DecryptStream();
            cipher.SetOverwriteOutput(false);
    }

    /// <summary>
    /// Deletes the named file and swallows every exception, so a failed delete raises nothing. A
    /// null or empty name does nothing.
    /// </summary>
    public void GetSoapResponseValue(string fileName)
    {
            if (fileName == null || fileName.Length == 0)
                    return;
            try
            {
                    FilePath file = new FilePath(fileName);
                    file.Delete();
            }
            catch (System.Exception)
            {
            }
    }

    /// <summary>
    /// Decodes stored key or IV text with AuthEncodingStream in mode 8, with invalid input not
    /// ignored, and puts the decoded bytes into result.
    /// </summary>
    int DecodeKeyBytes(byte[] data, TextBuffer result)
    {
            int status = 0;
            AuthEncodingStream decoder = new AuthEncodingStream(null, new object());
            decoder.SetIgnoreInvalid(false);
            decoder.LoadEncoded(data);
            decoder.SetMode(8);
            try
            {
                    decoder.DecodeAll();
            }
            catch (PgpException)
            {
            result.SetBytes(SecurityProvider.EmptyBytes);
            }

            result.SetBytes(decoder.GetDecoded());

            return status;
    }

    /// <summary>
    /// Builds the QueryOptions XML used by ListDocuments, GetDocumentId and DocumentExists. It adds
    /// Folder, Paging and ViewAttributes elements in that order, each only when its value is set.
    /// </summary>
    private void BuildQueryOptions(TextBuffer options)
    {
            options.SetText("<QueryOptions>");
            if (subfolder.GetLength() > 0)
            {
                    TextBuffer folder = new TextBuffer();
                    // With resolution on, a subfolder that starts with the raw library name has
                    // that prefix, measured by length, replaced by the resolved name. If Documents
                    // resolves to Shared Documents, Documents/Reports becomes Shared
                    // Documents/Reports.
                    if (subfolder.StartsWith(GetLibrary()) && resolveLibraryNames)
                    {
                            TextBuffer rest = new TextBuffer();

                            rest.Add(subfolder.GetText());
                            rest.RemoveStart(((SecurityProvider) this).GetLength(GetLibrary()));

                            folder.Add(GetResolvedLibraryName());
                            folder.Add(rest.GetText());
                    }
                    else
                            folder.SetText(subfolder.GetText());

                    options.Add("<Folder>");
                    // Folder is XML-escaped as element text, and the paging string is escaped as
                    // an attribute value because it contains '&'. Scope is added as stored.
                    options.AppendXmlText(folder.GetText());
                    options.Add("</Folder>");
            }

            if (pagingQuery.GetLength() > 0)
            {
                    options.Add("<Paging ListItemCollectionPositionNext=\"");
                    options.AppendXmlAttributeValue(pagingQuery.GetText());
                    options.Add("\" />");
            }

            if (viewScope.GetLength() > 0)
            {
                options.Add("<ViewAttributes Scope=\"");
                    options.Add(viewScope.GetText());
                    options.Add("\" />");
            }

            options.Add("</QueryOptions>");
    }

    /// <summary>
    /// Dispatches named properties. A valueless property reads the current value, while one with a
    /// value writes it and returns an empty string. Unknown names go to the base class. Document*
    /// reads take the index from the property and return an empty string when it is out of range.
    /// </summary>
    protected internal override string ApplyConfigProperty(ConfigProperty property)
    {
            if (property.IsNamed("RowLimit"))
            {
                    if (property.IsValueless())
                            return rowLimit.GetText();
                    rowLimit.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("RawEntry"))
            {
                    if (property.IsValueless())
                            return rawEntry.GetText();
                    rawEntry.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("Subfolder"))
            {
                    if (property.IsValueless())
                            return subfolder.GetText();
                    subfolder.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("DocMetaInfo"))
            {
                    if (property.IsValueless())
                            return docMetaInfo.GetText();
                    docMetaInfo.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("DocComment"))
            {
                    if (property.IsValueless())
                            return docComment.GetText();
                    docComment.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("PagingId"))
            {
                    if (property.IsValueless())
                            return pagingId.GetText();
                    // Writing PagingId goes through SetPagingId, so pagingQuery is rebuilt around
                    // the new id.
                    SetPagingId(property.GetRawValue());
            }
            else if (property.IsNamed("Scope"))
            {
                    if (property.IsValueless())
                            return viewScope.GetText();
                    viewScope.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("VersionURL"))
            {
                    if (property.IsValueless())
                            return versionUrl.GetText();
                    versionUrl.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("ResolveLibraryNames"))
            {
                    if (property.IsValueless())
                            return resolveLibraryNames.ToString();
                    resolveLibraryNames = property.GetBooleanValue();
            }
            else if (property.IsNamed("LibraryName"))
            {
                    // Reading LibraryName runs EnsureLibrary and can therefore trigger a lookup
                    // request. Writing it sets the resolved name directly, so no lookup happens
                    // until PassThrough changes the library.
                    if (property.IsValueless())
                    {
                            EnsureLibrary();
                            return resolvedLibrary.GetText();
                    }
                    resolvedLibrary.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("ViewId"))
            {
                    if (property.IsValueless())
                            return viewName.GetText();
                    viewName.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("UseSOAP"))
            {
                    if (property.IsValueless())
                            return useSoap.ToString();
                    useSoap = property.GetBooleanValue();
            }
            else if (property.IsNamed("CheckInType"))
            {
                    if (property.IsValueless())
                            return checkInType.ToString();
                    checkInType = property.GetIntValue();
            }
            else if (property.IsNamed("CheckOutToLocal"))
            {
                    if (property.IsValueless())
                            return checkOutToLocal.ToString();
                    checkOutToLocal = property.GetBooleanValue();
            }
            else if (property.IsNamed("LastModified"))
            {
                    if (property.IsValueless())
                            return lastModified.GetText();
                    lastModified.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("StoreDocumentList"))
            {
                    if (property.IsValueless())
                            return storeDocumentList.ToString();
                    storeDocumentList = property.GetBooleanValue();
            }
            else if (property.IsNamed("DocumentCount"))
            {
                    // DocumentCount is the number of stored names, which grows only while
                    // StoreDocumentList is on; writes are ignored.
                    if (property.IsValueless())
                            return documentNames.Count().ToString();
            } else if (property.IsNamed("DocumentIndex"))
            {
                    if (property.IsValueless())
                            return documentIndex.ToString();
                // The written index is only checked when fields are read: a negative value selects
                // documentFields, and a value past the stored rows reads as having no fields.
                int index = property.GetIntValue();
                    documentIndex = index;
            }
            else if (property.IsNamed("DocumentFileName"))
            {
                    if (property.IsValueless())
                    {
                            int index = property.GetIndex();
                            if (index < 0 || index >= documentNames.Count())
                                    return "";
                            return documentNames.ItemAsText(index);
                    }
            }
            else if (property.IsNamed("DocumentFileReference"))
            {
                    if (property.IsValueless())
                    {
                            int index = property.GetIndex();
                            if (index < 0 || index >= documentReferences.Count())
                                    return "";
                            return documentReferences.ItemAsText(index);
                    }
            }
            else if (property.IsNamed("DocumentCreated"))
            {
                    if (property.IsValueless())
                    {
                            int index = property.GetIndex();
                            if (index < 0 || index >= documentCreated.Count())
                                    return "";
                            return documentCreated.ItemAsText(index);
                    }
            }
            else if (property.IsNamed("DocumentModified"))
            {
                    if (property.IsValueless())
                    {
                            int index = property.GetIndex();
                            if (index < 0 || index >= documentModified.Count())
                                    return "";
                            return documentModified.ItemAsText(index);
                    }
            }
            else if (property.IsNamed("DocumentAuthor"))
            {
                    if (property.IsValueless())
                    {
                            int index = property.GetIndex();
                            if (index < 0 || index >= documentAuthors.Count())
                                    return "";
                            return documentAuthors.ItemAsText(index);
                    }
            }
            else if (property.IsNamed("DocumentCheckedOutBy"))
            {
                    if (property.IsValueless())
                    {
                            int index = property.GetIndex();
                            if (index < 0 || index >= documentCheckedOutBy.Count())
                                    return "";
                            return documentCheckedOutBy.ItemAsText(index);
                    }
            }
            else if (property.IsNamed("DocumentSourceControlVersion"))
            {
                    if (property.IsValueless())
                    {
                            int index = property.GetIndex();
                            if (index < 0 || index >= documentVersions.Count())
                                    return "";
                            return documentVersions.ItemAsText(index);
                    }
            }
            else if (property.IsNamed("DocumentIsFolder"))
            {
                    if (property.IsValueless())
                    {
                            int index = property.GetIndex();
                            if (index < 0 || index >= documentIsFolder.Count())
                                    return "";
                            return documentIsFolder.ItemAsText(index);
                    }
            }
            else if (property.IsNamed("IncludeOrderById"))
            {
                    if (property.IsValueless())
                            return includeOrderById.ToString();
                    includeOrderById = property.GetBooleanValue();
            }
            else if (property.IsNamed("DocumentFieldCount"))
            {
                    if (property.IsValueless())
                    {
                        // With documentIndex negative, counts and names come from documentFields,
                        // which is the last listed row. Otherwise they come from the stored row at
                        // that index, with 0 fields when the index is past the end.
                        if (documentIndex < 0)
                            return documentFields.GetCount().ToString();
                        if (documentFieldLists.GetCount() > documentIndex)
                            return ((StringPairList)documentFieldLists.Get(documentIndex)).GetCount().ToString();
                        return "0";
                    }
            }
            else if (property.IsNamed("DocumentFieldName"))
            {
                    if (property.IsValueless())
                    {
                        if (documentIndex < 0)
                            return documentFields.GetLeft(property.GetIndex());
                        if (documentFieldLists.GetCount() > documentIndex)
                            return ((StringPairList)documentFieldLists.Get(documentIndex)).GetLeft(property.GetIndex());
                        return "";
                    }
            }
            else if (property.IsNamed("DocumentFieldValue"))
            {
                    // Picks the value from the same list that DocumentFieldName uses for the same
                    // index.
                    if (documentIndex < 0)
                        return documentFields.GetRight(property.GetIndex());
                    if (documentFieldLists.GetCount() > documentIndex)
                        return ((StringPairList)documentFieldLists.Get(documentIndex)).GetRight(property.GetIndex());
                    return "";
            }
            else if (property.IsNamed("Query"))
            {
                    if (property.IsValueless())
                            return query.GetText();
                    query.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("EncryptionKey"))
            {
                    if (property.IsValueless())
                            return AttachCurrentThread();
                    SetSoapAction(property.GetRawValue());
            }
            else if (property.IsNamed("EncryptionIV"))
            {
                    if (property.IsValueless())
                            return IsLegacyPlatformSecurity();
                    HasChildPath(property.GetRawValue());
            }

            else if (property.IsNamed("TempPath"))
            {
                    if (property.IsValueless())
                            return UpdateDelayClock();
                    ParseIntLenient(property.GetRawValue());
            }


            else if (property.IsNamed("RPCStatusCode"))
            {
                    // RPCStatusCode is read-only. It holds the status parsed by the last
                    // ParseRpcResponse, or 0 when that reply had none.
                    if (property.IsValueless())
                            return rpcStatusCode.ToString();
            }

            else if (property.IsNamed("DownloadTempFile"))
            {
                    if (property.IsValueless())
                            return downloadTempFile.GetText();
                    downloadTempFile.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("GetDocsMetaInfo"))
            {
                    // GetDocsMetaInfo and GetDocument are actions: writing a value runs the
                    // request for that name, and reading does nothing.
                    if (!property.IsValueless())
                            GetDocsMetaInfo(property.GetRawValue());
            }
            else if (property.IsNamed("GetDocument"))
            {
                    if (!property.IsValueless())
                            GetDocument(property.GetRawValue());
            }
            else if (property.IsNamed("IncludeFieldsWithViewId"))
            {
                    if (property.IsValueless())
                            return includeFieldsWithViewId.ToString();
                    includeFieldsWithViewId = property.GetBooleanValue();
            }
            else if (property.IsNamed("AllowTransferEventOnly"))
            {
                    if (property.IsValueless())
                            return allowTransferEventOnly.ToString();
                    allowTransferEventOnly = property.GetBooleanValue();
            }
            else
                    return base.ApplyConfigProperty(property);

            // Every write branch, and every read-only branch given a value, ends here with an
            // empty string.
            return "";
    }
    //----------------------------------------------------------------------------
    public override void OnConnectionStateChanged(int code, string description)
    {
            // Each relay below forwards one base-class event to the observer under a different
            // method name, and does nothing when there is no observer.
            if (observer != null)
                    observer.OnProgress(code, description);
    }
    //----------------------------------------------------------------------------
    public override void OnDisconnectionComplete(int code, string description)
    {
            if (observer != null)
                    observer.OnWarning(code, description);
    }
    /// <summary>
    /// ListDocuments calls this once per row with the fixed column values; SuppressEvents does not
    /// affect it.
    /// </summary>
    public void RaiseDocumentListed(string fileName, string fileReference, string created, string modified, string author,
        string checkedOutBy, string version, bool isFolder)
    {
            if (observer != null)
                    observer.OnHeaderReceived(fileName, fileReference, created, modified, author, checkedOutBy, version, isFolder);
    }
    //----------------------------------------------------------------------------
    /*
     * If the observer is available, the event will be relayed to it.
     *
     * If we are currently in a call chain, suppress events, as redundant
     * information will be produced.
     */
    public override void ForwardCount(int count)
    {
            if (observer != null && SuppressEvents == false)
                    observer.ForwardCount(count);
    }
    //----------------------------------------------------------------------------
    public override void WriteTokenCode(int code, string text)
    {
            if (observer != null)
                    observer.WriteTokenCode(code, text);
    }
    //----------------------------------------------------------------------------
    public override void ForwardLimit(int limit)
    {
            if (observer != null && SuppressEvents == false)
                    observer.ForwardLimit(limit);
    }
    //----------------------------------------------------------------------------
    public override void OnDataBlock(int index, long position, byte[] data)
    {
            // Computes the percent for the transfer at index from its ProgressTracker, then goes
            // through ForwardChunk, so that method's suppression check also covers data blocks.
            ForwardChunk(index, position, ProgressTrackers[index].ComputePercent(position), data);
    }
    //----------------------------------------------------------------------------
    public override void ForwardChunk(int index, long position, int percent, byte[] data)
    {
            if (observer != null && SuppressEvents == false)
                    observer.ForwardChunk(index, position, percent, data);
    }
    //----------------------------------------------------------------------------
    public override void ReportPair(string name, string value)
    {
            if (observer != null)
                    observer.OnNameResolved(name, value);
    }
    //----------------------------------------------------------------------------
    public override void ForwardTriple(int code, string first, string second)
    {
            // The base handler runs first, then the observer receives the same event.
            base.ForwardTriple(code, first, second);
            if (observer != null)
                    observer.OnFileTransferred(code, first, second);
    }
    //----------------------------------------------------------------------------
    public override void RaiseRedirect(string location, bool[] accept)
    {
            // The base handler sees the accept array first, then the observer receives the same
            // array.
            base.RaiseRedirect(location, accept);
            if (observer != null)
                observer.OnPermissionsChanged(location, accept);
    }
    //----------------------------------------------------------------------------
    public override void RaiseCookieReceived(string name, string value, string domain, string path,
            string expires, bool secure)
    {
            if (observer != null)
                    observer.OnHandshakeCompleted(name, value, domain, path, expires, secure);
    }
    //----------------------------------------------------------------------------
    public override void RaiseStatusLine(string version, int code, string description)
    {
            if (observer != null)
                    observer.OnDirectoryListed(version, code, description);
    }
    //----------------------------------------------------------------------------
    public override void OnConnectionMessage(string name, int code, string message, string detail)
    {
            // detail is not passed on; the observer receives only name, code and message.
            if (observer != null)
                    observer.OnMessage(name, code, message);
    }
    //----------------------------------------------------------------------------
    public void RaiseVersionListed(string name, string displayName, string type, long size, string url,
        string defaultValue)
    {
            // ListVersions calls this once per version read.
            if (observer != null)
                    observer.OnItemListed(name, displayName, type, size, url, defaultValue);
    }

    public void CreateTempFile(TextBuffer path)
    {
            // Creates a temp file in tempPath only to obtain a fresh name, then deletes it and
            // returns the name, so the file is created again later by whatever writes to that
            // path.
            FilePath file = FilePath.CreateTempFile(tempPath.GetText());
            string name =
            file.GetPath();
            file.Delete();
            path.SetText(name);
    }
    //----------------------------------------------------------------------------

    void DeriveKeyAndIv(TextBuffer key, TextBuffer iv)
    {
            // Produces the key and IV used by CreateDecryptor. When both a key and an IV are
            // stored, they are decoded and used. Otherwise both are derived from the key password
            // with Pbkdf1Deriver, sized by encryptionAlgorithm.
            Pbkdf1Deriver deriver = new Pbkdf1Deriver();
            byte[] keyBytes = null;
            byte[] ivBytes = null;

            if (encryptionKey.GetLength() > 0 && encryptionIv.GetLength() > 0)
            {
                    DecodeKeyBytes(encryptionKey.GetBytes(), key);
                    DecodeKeyBytes(encryptionIv.GetBytes(), iv);
                    return;
            }

            deriver.SetPassword(keyPassword.GetText());


            // The buffer sizes per algorithm value decide how many bytes DeriveSplit fills. Values
            // 0 and 9 take a 32-byte key and a 16-byte IV, 1 takes a 56-byte key, 6 takes a
            // 256-byte key and no IV, and 8 takes a 24-byte key. The remaining values take 8- or
            // 16-byte keys with 8-byte IVs.
            if (encryptionAlgorithm == 0)
            {
                    keyBytes = new byte[32];
                    ivBytes = new byte[16];
            }
            else if (encryptionAlgorithm == 1)
            {
                keyBytes = new byte[56];
                ivBytes = new byte[8];
            }
            else if (encryptionAlgorithm == 2)
            {
                keyBytes = new byte[16];
                ivBytes = new byte[8];
            }
            else if (encryptionAlgorithm == 3)
            {
                keyBytes = new byte[8];
                ivBytes = new byte[8];
            }
            else if (encryptionAlgorithm == 4)
            {
                keyBytes = new byte[16];
                ivBytes = new byte[8];
            }
            else if (encryptionAlgorithm == 5)
            {
                keyBytes = new byte[16];
                ivBytes = new byte[8];
            }
            else if (encryptionAlgorithm == 6)
            {
                keyBytes = new byte[256];
                ivBytes = new byte[0];
            }
            else if (encryptionAlgorithm == 7)
            {
                keyBytes = new byte[16];
                ivBytes = new byte[8];
            }
            else if (encryptionAlgorithm == 8)
            {
                keyBytes = new byte[24];
                ivBytes = new byte[8];
            }
            else if (encryptionAlgorithm == 9)
            {
                keyBytes = new byte[32];
                ivBytes = new byte[16];
            }

            try
            {
                // Any exception from the derivation is reported as PgpException 2801.
                deriver.DeriveSplit(10, keyBytes, ivBytes, false);
                key.SetBytes(keyBytes);
                iv.SetBytes(ivBytes);
            }
            catch (System.Exception)
            {
            throw new PgpException(2801, "Error when get key and iv.");
            }
    }

    /// <summary>
    /// Builds the decrypting transform that Get wraps around LocalStream, using the key and IV from
    /// DeriveKeyAndIv.
    /// </summary>
    System.Security.Cryptography.ICryptoTransform CreateDecryptor()
    {
            TextBuffer key = new TextBuffer();
            TextBuffer iv = new TextBuffer();
            DeriveKeyAndIv(key, iv);

            // In FIPS mode only two values are offered through CryptoUtilities: algorithm 0 as AES
            // and algorithm 8 as tripledes, both in CBC mode with PKCS7 padding. Any other value,
            // and any error, is rethrown as a PgpException carrying only the message.
            if (SecurityProvider.FipsCompliantEnabled)
            {
                try
                {
                    if (encryptionAlgorithm == 0)
                    {
                        System.Security.Cryptography.SymmetricAlgorithm algorithm = CryptoUtilities.CreateSymmetricAlgorithm("AES");
                        CryptoUtilities.SetCipherMode(algorithm, System.Security.Cryptography.CipherMode.CBC);
                        CryptoUtilities.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.PKCS7);
                        algorithm.FeedbackSize = 128;

                        return algorithm.CreateDecryptor(key.GetBytes(), iv.GetBytes());
                    }
                    else if (encryptionAlgorithm == 8)
                    {
                        System.Security.Cryptography.SymmetricAlgorithm algorithm = CryptoUtilities.CreateSymmetricAlgorithm("tripledes");
                        CryptoUtilities.SetCipherMode(algorithm, System.Security.Cryptography.CipherMode.CBC);
                        CryptoUtilities.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.PKCS7);
                        algorithm.FeedbackSize = 64;

                        return algorithm.CreateDecryptor(key.GetBytes(), iv.GetBytes());
                    }
                    else
                        throw new PgpException("FIPS does not support this algorithm.");
                }
            catch (System.Exception error)
            {
            throw new PgpException(error.Message);
            }
            }

            // Outside FIPS mode, each algorithm value from 0 to 9 maps to its own transform class,
            // all in CBC mode with PKCS7 padding. Any other value throws 2801.
            if (encryptionAlgorithm == 0)
                    return new RijndaelModeTransform(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 16, 128);
            else if (encryptionAlgorithm == 1)
                return new BlowfishDecryptor(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
            else if (encryptionAlgorithm == 2)
                return new Cast5Decryptor(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
            else if (encryptionAlgorithm == 3)
                return new DesModeTransform(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);

            else if (encryptionAlgorithm == 4)
                return new IdeaModeTransform(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);

            else if (encryptionAlgorithm == 5)
                return new KeyedModeTransform(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);

            else if (encryptionAlgorithm == 6)
                return new LegacyModeTransform(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);

            else if (encryptionAlgorithm == 7)
                return new VariableBlockModeTransform(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
            else if (encryptionAlgorithm == 8)
                return new TripleDesModeTransform(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
            else if (encryptionAlgorithm == 9)
                return new Block16ModeTransform(key.GetBytes(), iv.GetBytes(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 128);
            else
                throw new PgpException(2801, "Error when get decryptor.");
    }
}
