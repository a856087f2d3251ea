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

    TextBuffer library          = new TextBuffer(); // the doc library
    TextBuffer rawEntry         = new TextBuffer(); // the returned RawFolderEntry
    TextBuffer subfolder        = new TextBuffer(); // the subfolder to be searched
    TextBuffer pagingId         = new TextBuffer(); // the paging id
    TextBuffer viewScope        = new TextBuffer(); // the view scope
    TextBuffer docMetaInfo      = new TextBuffer(); // the doc meta information string
    TextBuffer docComment       = new TextBuffer(); // the doc comment
    TextBuffer rowLimit         = new TextBuffer(); // the row limit
    TextBuffer resolvedLibrary  = new TextBuffer(); // resolved library name
    TextBuffer viewName         = new TextBuffer(); // the view name
    bool checkOutToLocal        = false; // check out files to the local computer
    bool useSoap                = false; // use SOAP client
    int checkInType             = -1; // the checkin type
    TextBuffer lastModified     = new TextBuffer(); // last modified time
    TextBuffer query            = new TextBuffer(); // the query record
    TextBuffer pagingQuery      = new TextBuffer(); // the paging query string
    bool includeOrderById       = true; // added an <OrderBy> to the <query> in generating the list
    ObjectList versions         = new ObjectList(); // doc versions
    ObjectList documentFieldLists = new ObjectList(); // field collections of the listed documents
    TextBuffer rpcResponse      = new TextBuffer(); // the RPC response
    TextBuffer rpcRequest       = new TextBuffer(); // the RPC request
    TextBuffer requestBuffer    = new TextBuffer(); // the request being built
    TextBuffer documentId       = new TextBuffer(); // the Document ID
    StringCell localFile        = new StringCell(); // the local file
    bool includeFieldsWithViewId = false; // will base on associated content type to decide which fields to be returned.

    bool allowTransferEventOnly = false; // whether transfer event only
    TextBuffer versionUrl       = new TextBuffer(); // for the version download
    ValueStack documentNames    = new ValueStack(); // document name list
    ValueStack documentReferences = new ValueStack(); // document reference list
    ValueStack documentCreated  = new ValueStack(); // document creation time list
    ValueStack documentModified = new ValueStack(); // document last modified time list
    ValueStack documentAuthors  = new ValueStack(); // document author list
    ValueStack documentCheckedOutBy = new ValueStack(); // document checked out by list
    ValueStack documentVersions = new ValueStack(); // document source control version list
    ValueStack documentIsFolder = new ValueStack(); // document is folder list
    StringPairList documentFields = new StringPairList(); // xml attribute collection containing original document fields
    bool resolveLibraryNames    = false; // resolve the document library name from the list collection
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
    int documentIndex           = -1; // the index of the document to operate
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
            if (owner is IRequestHandler2)
                observer = (IRequestHandler2) owner;
            try
            {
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

    public ObjectList GetSyncLock()
    {
            return versions;
    }

    public string GetLocalPath()
    {
            return localFile.GetText();
    }

    public string StartTimeoutClock()
    {
            return localFile.GetValue();
    }

    string GetLibrary()
    {
            return library.H();
    }

    string GetResolvedLibraryName()
    {
            if (resolvedLibrary.N() == 0)
            {
                    ResolveLibraryName(library.H(), resolvedLibrary);
                    if (resolvedLibrary.N() == 0)
                            resolvedLibrary.m(library.H());
            }

            return resolvedLibrary.H();
    }

    public void ApplyConfig(string fileName)
    {
            localFile.SetText(fileName);
    }

    public int GetCharsetModeValue()
    {
        return encryptionAlgorithm;
    }

    public void SetEncryptionAlgorithm(int algorithm)
    {
        encryptionAlgorithm = algorithm;
    }

    public string AttachCurrentThread()
    {
        return encryptionKey.H();
    }

    public void SetSoapAction(string key)
    {
        encryptionKey.m(key);
    }

    public string IsLegacyPlatformSecurity()
    {
        return encryptionIv.H();
    }

    public void HasChildPath(string iv)
    {
        encryptionIv.m(iv);
    }

    public string GetAbsoluteTimeout()
    {
        return keyPassword.H();
    }

    public void SetKeyPassword(string password)
    {
        keyPassword.m(password);
    }

    public string UpdateDelayClock()
    {
        return tempPath.H();
    }

    public void ParseIntLenient(string path)
    {
        tempPath.m(path);
    }


    public long GetPostDataAfterNegotiate()
    {
            return resumeOffset;
    }

    public void SetResumeOffset(long offset)
    {
            resumeOffset = offset;
    }

    public void SetPagingId(string value)
    {
            pagingId.m(value);

            //
            // This is a page request. But there is no more pages left,
            // directly return.
            //
            if (pagingId.N() == 0)
            {
                    // An empty paging id clears the paging query, so the next listing starts again
                    // from the first page instead of reusing a stale position.
                    pagingQuery.B();
                    return;
            }

            //
            // Now, modify the URL using the new paging id given.
            //
            if (pagingQuery.N() > 0)
            {
                    // Get rid of the old p_ID param (if any)
                    TextBuffer remainder = new TextBuffer();
                    int nextParamPos;
                    int idEndPos;
                    // Overwrite only the value after the first "p_ID=". Example: with
                    // "Paged=TRUE&p_ID=40&x=1" and value "80", the prefix up to index 16 is kept,
                    // "80" is appended, then "&x=1" is re-added, giving "Paged=TRUE&p_ID=80&x=1".
                    // If "p_ID=" is absent, rS presumably returns -1, so idEndPos is 4 and the
                    // first four characters are kept.
                    idEndPos = pagingQuery.rS("p_ID=") + 5;
                    remainder.m(pagingQuery.H());
                    pagingQuery.N(0, idEndPos);
                    pagingQuery.r(value);
                    // The tail search starts from the old id's offset in the unmodified copy,
                    // because pagingQuery has already been cut and rewritten at this point.
                    nextParamPos = remainder.T("&", idEndPos);
                    if (nextParamPos > 0)
                    {
                            remainder.rl(nextParamPos);
                            pagingQuery.r(remainder.H());
                    }
                    // Do nothing... p_ID is at end of the list
            }
            else
            {
                    // With no query from a previous listing, a minimal paging string is built from
                    // the id alone.
                    pagingQuery.r("Paged=TRUE&p_ID=");
                    pagingQuery.r(value);
            }

    }

    public string GetResponseState()
    {
            return subfolder.H();
    }

    public void SetSubfolder(string folder)
    {
            subfolder.m(folder);
    }

    public override void Reset()
    {
            localFile.Clear();
            documentId.m("");
            library.m("");
            rawEntry.m("");
            subfolder.m("");
            pagingId.m("");
            viewScope.m("");
            versions.Clear();
            documentFieldLists.Clear();
            documentFields.Clear();
            rpcResponse.m("");
            rpcRequest.m("");
            requestBuffer.m("");
            viewName.m("");
            query.m("");
            encryptionKey.B();
            encryptionIv.B();
            keyPassword.B();
            tempPath.B();
            downloadTempFile.B();
            pagingQuery.B();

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



            documentIndex = -1;

            base.Reset();

            //
            // Filter some special property
            //
            includedFields.m(
                    "LinkFilename,Created Date,Last Modified,Editor,CheckoutUser,owshiddenversion,FSObjType");
    }



    /// <summary>
    /// Parse the RPC response.
    /// </summary>
    private void ParseRpcResponse(string response)
    {
            // An empty response is rejected before decoding, so the status from the previous call
            // is left unchanged.
            if (((SecurityProvider) this).GetLength(response) == 0)
                throw new PgpException(909, "Request error, empty http response.");

            TextBuffer body = new TextBuffer();
            TextBuffer status = new TextBuffer();

            // The reply is HTML whose values carry HTML character references (e.g. &#34;).
            body.m(System.Net.WebUtility.HtmlDecode(response));

            status.rY(body);
            // Offset 11 is the length of "<li>status=". The status code is read from there up to
            // the end of the line. When there is no status line, rpcStatusCode resets to 0, so a
            // value from an earlier call never remains.
            int statusPos = status.rS("<li>status=");
            if (statusPos > 0)
            {
                status.N(statusPos + 11, status.xU('\n', statusPos));
                rpcStatusCode = status.S();
            }
            else
                rpcStatusCode = 0;


            // Any "msg=" in the body is treated as a server error. Its text, taken from just after
            // "msg=" (4 chars) to the end of the line, becomes the exception message, so a reply
            // containing one always throws.
            int messagePos = body.rS("msg=");
            if (messagePos > 0)
            {
                    body.N(messagePos + 4, body.xU('\n', messagePos));
                    throw new PgpException(909, StringHelper.wa(body.I()));
            }
    }

    /// <summary>
    /// Perform a vermeer common call.
    /// </summary>
    private void SendRpcRequest(TextBuffer request, TextBuffer response)
    {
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
            // A put of a local file is encrypted into a temp file when a password, or both a key
            // and an IV, are set. The temp file, not the user's file, becomes the upload source.
            if (localFile.Length() > 0 && DataStream == null && isPutCall)
            {
                    if (keyPassword.N() > 0 || (encryptionKey.N() > 0 && encryptionIv.N() > 0))
                    {
                            encrypted = true;
                            CreateTempFile(file);
                            ProcessEncryptedFile(file.H(), true);
                            SetLocalPath(file.H());
                    }
                    else
                            SetLocalPath(GetLocalPath());
            }

            // A stream source is encrypted into a temp file in the same way. The stream is then
            // detached so the request reads only from the encrypted file. Only a put consumes it.
            if (DataStream != null && isPutCall)
            {
                    if (keyPassword.N() > 0 || (encryptionKey.N() > 0 && encryptionIv.N() > 0))
                    {
                            encrypted = true;
                            CreateTempFile(file);
                            ProcessEncryptedFile(file.H(), true, DataStream);
                            SetUploadSource(null);
                            SetLocalPath(file.H());
                    }
            }

            SetPostData(request.I());

            // Check if we have a global URI configuration string
            // available.
            if (TargetSiteUrl.N() > 0) {
                    base.S(TargetSiteUrl.H());
                    ExecuteRequest(2);
            } else {
                    TextBuffer url = new TextBuffer();
                    url.m(base.SiteUrl.H());
                    url.r("_vti_bin/_vti_aut/author.dll");
                    base.S(url.H());
                    ExecuteRequest(2);
            }

            // The encrypted temp file is removed only after the request has run, because the
            // upload reads from it.
            if (encrypted)
                    GetSoapResponseValue(file.H());

            response.O(GetResponseBytes());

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
                            // previous is 0 at index 0, so a bracket at the start of the string is
                            // always escaped.
                            if (previous != '\\')
                                    result.a('\\');
                    }
                    result.a(ch);
            }
    }
    /// <summary>
    /// Main entry for put a remote file
    /// </summary>
    public void HasPath(string remoteName)
    {
            TextBuffer name = new TextBuffer();
            name.m(remoteName);

            // The upload stream is detached while the library is resolved, so the SOAP lookup that
            // EnsureLibrary may run does not consume it. The stream is restored even if that
            // lookup throws.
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

            // With no remote name, the last path segment of the local file is used. Whichever
            // separator comes later wins. Example: "C:\docs/a\b.txt" gives "b.txt".
            if (name.N() == 0)
            {
                    name.m(StartTimeoutClock());
                    int backslash = name.rb('\\');
                    int slash = name.rb('/');
                    if (backslash != -1 && backslash > slash)
                            name.ra(backslash + 1);
                    else if (slash != -1)
                            name.ra(slash + 1);
            }
            ValidateFileNames(StartTimeoutClock(), name.H());

            // Specifies that this is a put call, needs
            // to be checked in after call.
            isPutCall = true;

            TextBuffer escaped = new TextBuffer();

            EscapeBrackets(name.H(), escaped);

            requestBuffer.m("method=put+document%3a5%2e0%2e2%2e6738&service_name=&document=[document_name=");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escaped.H());
            requestBuffer.r(";meta_info=[");
            requestBuffer.KI(docMetaInfo.H());
            requestBuffer.r("]]&put_option=overwrite&comment=");
            requestBuffer.KI(docComment.H());
            requestBuffer.r("&keep_checked_out=false\n");
            rpcRequest.m(requestBuffer.H());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.H());
    }
    /// <summary>
    /// Main entry for create a folder.
    /// </summary>
    public void GetLength(string folderName)
    {
            EnsureLibrary();
            if (((SecurityProvider) this).GetLength(folderName) <= 0)
                    throw new PgpException(903, "The folder name you provided was invalid.");

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(folderName, escaped);

            requestBuffer.B();
            requestBuffer.r(
                    "method=create+url-directories%3a5%2e0%2e2%2e6738&urldirs=[[url=");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escaped.H());
            requestBuffer.r(";meta_info=[vti_isbrowsable;BR|true;");
            requestBuffer.r("vti_isscriptable;BR|true]]]");
            rpcRequest.m(requestBuffer.H());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.H());
    }
    /// <summary>
    /// Main entry for check in a remote file.
    /// </summary>
    public void CheckIn(string fileName, string comment)
    {
            EnsureLibrary();

            if (fileName == null || fileName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");

            // When a local file is set, the file is uploaded first, so the check-in covers the new
            // content.
            if (localFile.Length() != 0)
                    HasPath(fileName);

            // The SOAP path receives the unescaped name, because bracket escaping applies only to
            // the RPC syntax.
            if (useSoap)
            {
                    CheckInWithSoap(fileName, comment, checkInType);
                    return;
            }

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(fileName, escaped);

            requestBuffer.m(
                    "method=checkin+document%3a5%2e0%2e2%2e6738&document_name=");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escaped.H());
            requestBuffer.r("&comment=");
            requestBuffer.KI(comment);
            requestBuffer.r("&keep_checked_out=false\n");
            SendRpcRequest(requestBuffer, rpcResponse);
            ParseRpcResponse(rpcResponse.H());
    }

    void CheckInWithSoap(string fileName, string comment, int type)
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer pageUrl = new TextBuffer();
            TextBuffer typeText = new TextBuffer();
            TextBuffer result = new TextBuffer();

            typeText.X(type);
            pageUrl.m(base.SiteUrl.H());
            pageUrl.KI(GetResolvedLibraryName());
            pageUrl.r("/");
            pageUrl.KI(fileName);
            IsPlatformSecurityEnabled();
            BuildSoapHeaders("CheckInFile", resultPath);
            SetXmlResponse("pageUrl", pageUrl.H());
            SetXmlResponse("comment", comment);
            // A check-in type of -1 means the CheckinType element is omitted and the server
            // default applies.
            if (type != -1)
                    SetXmlResponse("CheckinType", typeText.H());
            base.ParseLong(ListsServicePath.H());
            SelectPath(resultPath.H());
            result.m(GetBodyContent());
            result.C();
            // The body is trimmed and must equal "true". Any other reply, including an empty one,
            // is reported as a failure.
            if (!result.rr("true"))
                    throw new PgpException(909, "Check in file failed.");
    }


    /// <summary>
    /// Main entry for check out a remote file.
    /// </summary>
    public void ParseLong(string fileName)
    {
            EnsureLibrary();

            if (useSoap)
            {
                    CheckOutWithSoap(fileName, checkOutToLocal, lastModified.H());
                    return;
            }

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(fileName, escaped);

            requestBuffer.m(
                    "method=checkout+document%3a5%2e0%2e2%2e6738&document_name=");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escaped.H());
            SendRpcRequest(requestBuffer, rpcResponse);
            ParseRpcResponse(rpcResponse.H());
    }

    /// <summary>
    /// Checks a file out through the Lists web service. The modified argument is sent as given,
    /// even when it is empty.
    /// </summary>
    void CheckOutWithSoap(string fileName, bool toLocal, string modified)
    {
            TextBuffer pageUrl = new TextBuffer();
            TextBuffer resultPath = new TextBuffer();
            TextBuffer result = new TextBuffer();

            pageUrl.m(base.SiteUrl.H());
            pageUrl.KI(GetResolvedLibraryName());
            pageUrl.r("/");
            pageUrl.KI(fileName);
            IsPlatformSecurityEnabled();
            BuildSoapHeaders("CheckOutFile", resultPath);
            SetXmlResponse("pageUrl", pageUrl.H());
            SetXmlResponse("checkoutToLocal", toLocal ? "true" : "false");
            SetXmlResponse("lastmodified", modified);
            base.ParseLong(ListsServicePath.H());
            SelectPath(resultPath.H());
            result.m(GetBodyContent());
            result.C();
            if (!result.rr("true"))
                throw new PgpException(909, "Check out file failed.");
    }

    /// <summary>
    /// main entry for undo check out a remote file.
    /// </summary>
    public void SetServerCaKey(string fileName)
    {
            EnsureLibrary();

            if (fileName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(fileName, escaped);

            requestBuffer.m(
                    "method=uncheckout+document%3a5%2e0%2e2%2e6738&rlsshortterm=false&document_name=");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escaped.H());
            SendRpcRequest(requestBuffer, rpcResponse);
            ParseRpcResponse(rpcResponse.H());


    }

    /// <summary>
    /// Main call for deleting a file.
    /// </summary>
    public override void Delete(string fileName)
    {
            EnsureLibrary();

            if (fileName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");

            TextBuffer escaped = new TextBuffer();
            EscapeBrackets(fileName, escaped);

            requestBuffer.m("method=remove+documents%3a5%2e0%2e2%2e6738&url_list=[");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escaped.H());
            requestBuffer.r("]");
            SendRpcRequest(requestBuffer, rpcResponse);
            ParseRpcResponse(rpcResponse.H());
    }
    //**************************************************************************
    // public methods
    //**************************************************************************

    /// <summary>
    /// Main entry for get a remote file.
    /// </summary>
    public override void Get(string remoteName)
    {
            // The download stream is detached during library resolution for the same reason as in
            // HasPath, and restored in the finally block.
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

            // A local file or stream is required unless transfer events alone are wanted. In that
            // case the content is only reported to the observer.
            if (!allowTransferEventOnly && localFile.Length() == 0 && LocalStream == null)
                    throw new PgpException(908, "The local filename you provided is invalid.");

            if (remoteName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");

            base.ResetTransferState();
            SetFollowRedirects(1);
            SetUserName(base.IsReady());
            SetPassword(this.GetConfiguration());
            this.EnsureFormCookies();
            this.EnsureSpOnlineCookies();

            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            savedHeaders.m(base.GetOtherHeaders());
            headers.m(savedHeaders.H());

            bool resume = false;
            // Resuming requests everything from resumeOffset to the end. Example: an offset of
            // 1024 adds "Range: bytes=1024-". Existing headers are kept and get a trailing CRLF
            // first, so the Range line starts on its own line.
            if (resumeOffset > 0)
            {
                    headers.m(base.GetOtherHeaders());
                    if (headers.N() > 0 && !headers.rI("\r\n"))
                            headers.r("\r\n");

                    // Currently we only support from specific offset to
                    // end-of-file, and it is quite enough.
                    headers.r("Range: bytes=");
                    headers.N(resumeOffset);
                    headers.r("-\r\n");
                    resume = true;
            }


            // Any one of password, key or IV switches to decryption. A stream is wrapped in a
            // decrypting stream. A file target is written encrypted to a temp file and decrypted
            // after the transfer.
            if (keyPassword.N() > 0 || encryptionIv.N() > 0 || encryptionKey.N() > 0)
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
                            if (downloadTempFile.N() == 0)
                            {
                                    // A resumed encrypted download must append to the same temp
                                    // file as before. A newly created temp file would not hold the
                                    // earlier bytes.
                                    if (resumeOffset > 0)
                                            throw new PgpException(914, "DownloadTempFile must be specified when resuming download of an encrypted file.");
                                    CreateTempFile(downloadTempFile);
                            }
                            base.SetFileName(downloadTempFile.H());
                    }
            }
            else if (LocalStream != null)
                    SetUploadAttachment(LocalStream);
            else if (localFile.Length() > 0)
                    base.SetFileName(GetLocalPath());

            if (versionUrl.N() == 0)
            {
                    requestBuffer.m(base.SiteUrl.H());
                    // Mode 7 from the base class fetches the file through the download page with
                    // the path as a query argument. Otherwise the file URL is used directly.
                    if (base.GetCharsetModeValue() == 7)
                    {
                        requestBuffer.r("_layouts/download.aspx?SourceUrl=");
                        requestBuffer.KI(GetResolvedLibraryName() + "/" + remoteName);
                    }
                    else
                    {
                    requestBuffer.KI(GetResolvedLibraryName());
                    requestBuffer.r("/");
                    requestBuffer.KI(remoteName);
                    }
            }
            else
                    requestBuffer.rY(versionUrl);

            SetOtherHeaders(headers.H());

            base.SetSynchronizeEvents(resume);

            base.S(requestBuffer.H());
            try
            {
                    ExecuteRequest(1);
            }
            finally
            {
                
                    SetOtherHeaders(savedHeaders.H());

                    base.SetSynchronizeEvents(false);
                    if (LocalStream != null && LocalStream is EncryptingStream2)
                    {
                            // Finishing the decrypting stream flushes the final padded block. A
                            // failure there is reported as a decryption error.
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
                    base.SetUploadAttachment(null);
            }

            if (versionUrl.N() > 0)
                    versionUrl.B();

            // The temp file is decrypted into the local file and then deleted. It is cleared so
            // the next download creates a fresh one.
            if (downloadTempFile.N() > 0)
            {
                    ProcessEncryptedFile(downloadTempFile.H(), false);
                    GetSoapResponseValue(downloadTempFile.H());
                    downloadTempFile.B();
            }
    }

    /// <summary>
    /// Main entry to get doument list.
    /// </summary>
    public void ListDocuments()
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer path = new TextBuffer();
            TextBuffer options = new TextBuffer();
            EnsureLibrary();
            IsPlatformSecurityEnabled();
            BuildSoapHeaders("GetListItems", resultPath);
            SetXmlResponse("listName", GetLibrary());
            SetXmlResponse("viewName", viewName.H());
            // An explicit query replaces the default. Without one, items are ordered by ID unless
            // IncludeOrderById is false, which keeps paging positions stable.
            if (query.N() > 0)
                    fP("query", query.H());
            else
                    fP("query", includeOrderById ?
                            "<Query><OrderBy><FieldRef Name=\"ID\" /></OrderBy></Query>" : "");
            TextBuffer fields = new TextBuffer();
            AppendViewFields(fields, storeMetaName);
            // With a view ID, the view chooses the fields, unless IncludeFieldsWithViewId forces
            // the explicit list.
            fP("viewFields",
                    includeFieldsWithViewId ? fields.H() : (viewName.N() > 0 ? "" : fields.H()));
            SetXmlResponse("rowLimit", rowLimit.H());
            BuildQueryOptions(options);
            fP("queryOptions", options.H());
            SetXmlResponse("webID", "");
            base.ParseLong(ListsServicePath.H());
            path.m(resultPath.H());
            path.r("/listitems/rs:data/");
            SelectPath(path.H());

            TextBuffer position = new TextBuffer();

            // The paging id is reset, then taken from the response's next-position string. When no
            // "Paged=TRUE" appears, the id stays empty, which marks the last page.
            pagingId.B();
            pagingQuery.m(base.SetServerCaKey("ListItemCollectionPositionNext"));
            position.m(pagingQuery.H());
            if (position.rS("Paged=TRUE") > -1)
            {
                // Example: "Paged=TRUE&p_ID=57&x=2" gives idStart 16 and the id "57". With no '&'
                // after it, the id runs to the end of the string.
                int idStart = position.rS("p_ID=") + 5;
                int idEnd = position.T("&", idStart);

                // No other params after the p_ID
                position.N(idStart, idEnd > 0 ? idEnd : position.N());
                pagingId.m(position.H());
            }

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

            // Any per-document index from an earlier listing is invalid against the new result, so
            // it is reset to -1, which selects the current row's fields.
            documentIndex = -1;

            StringTokenizer tokenizer = new StringTokenizer();
            ValueStack columnNames = new ValueStack();
            ValueStack fieldNames = new ValueStack();

            tokenizer.Initialize(includedFields.H(), ",");
            while (tokenizer.HasMoreTokens())
            {
                    string fieldName = tokenizer.NextToken();
                    TextBuffer column = new TextBuffer();

                    fieldNames.PushString(fieldName);

                    // Unless meta names are stored, field names are encoded into column names as
                    // they appear in the row attributes. Field names are kept separately as the
                    // keys that callers see.
                    if (!storeMetaName)
                    {
                            TextBuffer name = new TextBuffer();
                            name.m(fieldName);
                            EncodeColumnNames(name, column);
                            columnNames.PushString(column.H());
                    }
                    else
                            columnNames.PushString(fieldName);
            }


            int rowCount = GetNodeIndex();
            for (int row = 0; row < rowCount; row++)
            {
                    StringPairList rowFields = new StringPairList();

                    path.m(resultPath.H());
                    path.r("/listitems/rs:data/[");
                    path.X(row + 1);
                    path.r("]");
                    SelectPath(path.H());

                    rawEntry.m(((SoapClientCall)this).GetCharsetModeValue());
                    documentFields.Clear();
                    for (int field = 0; field < columnNames.Count(); field++)
                    {
                        TextBuffer value = new TextBuffer();
                        TextBuffer attribute = new TextBuffer();
                        // Each field is looked up first with the "ows_" prefix and then without
                        // it. A field is recorded only when it has a non-empty value.
                        attribute.m("ows_");
                        attribute.r(columnNames.ItemAsText(field));
                        ReadFieldValue(attribute.H(), value);
                        if (value.N() == 0)
                        {
                            ReadFieldValue(columnNames.ItemAsText(field), value);
                        }

                        if (value.N() > 0)
                        {
                            documentFields.AddPair(fieldNames.ItemAsText(field), value.H());
                            if (storeDocumentList)
                                rowFields.AddPair(fieldNames.ItemAsText(field), value.H());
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
                    ReadFieldValue("ows_LinkFilename", fileName);
                    // When there is no link file name, the name-or-title column is used as the
                    // fallback.
                    if (fileName.N() == 0)
                        ReadFieldValue("ows_NameOrTitle", fileName);
                    ReadFieldValue("ows_FileRef", fileRef);
                    ReadFieldValue("ows_Created_x0020_Date", created);
                    ReadFieldValue("ows_Last_x0020_Modified", modified);
                    ReadFieldValue("ows_Editor", author);
                    ReadFieldValue("ows_CheckoutUser", checkedOutBy);
                    ReadFieldValue("ows_owshiddenversion", version);
                    ReadFieldValue("ows_FSObjType", objectType);

                    RaiseDocumentListed(fileName.H(), fileRef.H(), created.H(), modified.H(), author.H(),
                        checkedOutBy.H(), version.H(), CompareIgnoreCase(objectType.H(), "1") == 0);

                    // The raw row entry is valid only during the listing event and is cleared
                    // afterwards.
                    rawEntry.B();
                    //
                    // The attributes's type is string.
                    if (storeDocumentList)
                    {
                        // The parallel lists all get one entry per row, even when the entry is
                        // empty, so one index addresses the same document in every list.
                        documentNames.PushString(fileName.H());
                        documentReferences.PushString(fileRef.H());
                        documentCreated.PushString(created.H());
                        documentModified.PushString(modified.H());
                        documentAuthors.PushString(author.H());
                        documentCheckedOutBy.PushString(checkedOutBy.H());
                        documentVersions.PushString(version.H());
                        documentIsFolder.PushString(CompareIgnoreCase(objectType.H(), "1") == 0 ? "True" : "False");
                        documentFieldLists.Add(rowFields);
                    }
            }
            ((SecurityProvider) this).ThrowPendingErrors();
    }

    public void RenameFile(string oldName, string newName)
    {
            EnsureLibrary();

            TextBuffer escapedOld = new TextBuffer();
            TextBuffer escapedNew = new TextBuffer();

            EscapeBrackets(oldName, escapedOld);
            EscapeBrackets(newName, escapedNew);

            requestBuffer.B();
            requestBuffer.r(
                    "method=move+document%3a5%2e0%2e2%2e6738&service_name=/&oldUrl=");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escapedOld.H());
            requestBuffer.r("&newUrl=");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escapedNew.H());
            requestBuffer.r("&url_list=[]&rename_option=findbacklinks&put_option=edit");
            rpcRequest.m(requestBuffer.H());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.H());
    }

    /// <summary>
    /// Lookup values arrive as "id;#text". Only the text after the first ";#" is kept, and a value
    /// that ends right after the separator becomes empty. Example: "12;#Jane" gives "Jane", and
    /// "12;#" gives "".
    /// </summary>
    private void ReadFieldValue(string attribute, TextBuffer value)
    {
            value.m(base.SetServerCaKey(attribute));
            TextBuffer separator = new TextBuffer();

            separator.m(";#");
            int separatorPos = value.rS(separator.H());
            if (separatorPos >= 0)
            {
                    if (separatorPos + separator.N() == value.N())
                    {
                            value.B();
                            return;
                    }
                    value.rl(separatorPos + separator.N());
            }
    }

    private void RewriteBuffer(TextBuffer text)
    {
            TextBuffer temp = new TextBuffer();
            temp.m(text.H());
            text.B();
            text.Kl(temp.H());
    }

    private void ValidateFileNames(string localName, string remoteName)
    {
            if (localName.Length == 0 && DataStream == null)
                    throw new PgpException(908, "The local filename you provided is invalid.");
            if (remoteName.Length == 0)
                    throw new PgpException(908, "The remote filename you provided is invalid.");
    }

    /// <summary>
    /// Events are suppressed while the library is resolved, because the nested SOAP call would
    /// otherwise report progress for an internal request.
    /// </summary>
    private void EnsureLibrary()
    {
            SuppressEvents = true;
            OpenRecordFile();

            // A library name is required for every document operation.
            if (library.N() == 0)
                    throw new PgpException(SharePointClient2.SessionTimeoutCode, "No Library has been specified.");

            if (resolvedLibrary.N() == 0)
            {
                    ResolveLibraryName(library.H(), resolvedLibrary);
                    if (resolvedLibrary.N() == 0)
                            resolvedLibrary.m(library.H());
            }

            SuppressEvents = false;
    }

    public string GetLibraryName()
    {
            return library.H();
    }

    public void PassThrough(string libraryName)
    {
            // Changing the library invalidates the cached resolved name. Setting the same name
            // keeps the cache.
            if (((SecurityProvider) this).CompareOrdinal(libraryName, library.H()) != 0)
            {
                    resolvedLibrary.B();
                    library.m(libraryName);
            }
    }

    public void CopyFile(string sourceName, string targetLibrary, string targetName)
    {
            MoveOrCopyFile(sourceName, targetLibrary, targetName, true);
    }

    public string GetDocumentId(string fileName)
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer queryText = new TextBuffer();
            TextBuffer value = new TextBuffer();
            TextBuffer temp = new TextBuffer();
            TextBuffer options = new TextBuffer();

            documentId.m("");

            // Get the document id
            queryText.m("<Query><Where><Eq><FieldRef Name='LinkFilename'/><Value Type='Text'>");
            queryText.r(System.Security.SecurityElement.Escape(fileName));
            queryText.r("</Value></Eq></Where></Query>");

            IsPlatformSecurityEnabled();
            BuildSoapHeaders("GetListItems", resultPath);
            BuildQueryOptions(options);

            // Set Input
            SetXmlResponse("listName", GetLibrary());
            fP("queryOptions", options.H());
            fP("query", queryText.H());

            // Call Web Service
            base.ParseLong(ListsServicePath.H());

            // Get Results
            resultPath.r("/listitems/rs:data");
            // An item count of "0" means no match, and the Document ID lookup then fails below.
            if (((SecurityProvider) this).CompareOrdinal(base.SetServerCaKey("ItemCount"), "0") != 0)
            {
                resultPath.r("/z:row");
                SelectPath(resultPath.H());
                value.m(base.SetServerCaKey("ows_MetaInfo"));

                if (value.N() > 0)
                {
                    StringTokenizer tokenizer = new StringTokenizer();
                    tokenizer.Initialize(value.H(), "\r\n");
                    while (tokenizer.HasMoreTokens())
                    {
                        temp.m(tokenizer.NextToken());
                        if (temp.rX("_dlc_DocId"))
                        {
                            // 14 characters are removed from the matching meta line, so the ID is
                            // what follows the field name and its type tag.
                            temp.rl(14);
                            documentId.rY(temp);
                            break;
                        }
                    }
                    // When the meta info has no document ID entry, the item's unique ID is used
                    // instead.
                    if (documentId.N() == 0)
                        documentId.m(base.SetServerCaKey("ows_UniqueId"));
                }
                else
                {
                    // Without meta info, the ID is read from the DocIdUrl field. That field is a
                    // comma-separated "url, id" pair, and the second part, trimmed, is the ID.
                    value.m(base.SetServerCaKey("ows__dlc_DocIdUrl"));
                    if (value.N() > 0)
                    {
                        StringTokenizer tokenizer = new StringTokenizer();
                        int part = 0;
                        tokenizer.Initialize(value.H(), ",");
                        while (tokenizer.HasMoreTokens())
                        {
                            temp.m(tokenizer.NextToken());
                            if (part > 0)
                            {
                                temp.F();
                                documentId.rY(temp);
                                break;
                            }
                            part++;
                        }
                    }
                }
            }

            if (documentId.N() == 0)
                throw new PgpException(909, "Cannot retrieve the Document ID. Please make sure the Document ID Service has been properly configured.");

            return documentId.H();
    }

    public bool DocumentExists(string fileName)
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer queryText = new TextBuffer();
            TextBuffer options = new TextBuffer();

            // Check out the value
            BuildQueryOptions(options);

            // Get the document id
            queryText.m("<Query><Where><Eq><FieldRef Name='LinkFilename'/><Value Type='Text'>");
            queryText.r(System.Security.SecurityElement.Escape(fileName));
            queryText.r("</Value></Eq></Where></Query>");

            IsPlatformSecurityEnabled();
            BuildSoapHeaders("GetListItems", resultPath);

            // Set Input
            SetXmlResponse("listName", GetLibrary());
            fP("query", queryText.H());
            fP("queryOptions", options.H());

            // Call Web Service
            try
            {
                    base.ParseLong(ListsServicePath.H());
            }
            catch (PgpException)
            {
            return false;
            }

            // Get Results
            resultPath.r("/listitems/rs:data");
            SelectPath(resultPath.H());
            if (((SecurityProvider) this).CompareOrdinal(base.SetServerCaKey("ItemCount"), "0") != 0)
                    return true;

            return false;
    }
    public void ListVersions(string fileName)
    {
            TextBuffer resultPath = new TextBuffer();
            TextBuffer filePath = new TextBuffer();
            TextBuffer itemPath = new TextBuffer();
            EnsureLibrary();

            versions.Clear();
            IsPlatformSecurityEnabled();
            BuildSoapHeaders("GetVersions", resultPath);

            filePath.m(GetResolvedLibraryName());
            // A slash is added only when the library path does not already end with one.
            if (!filePath.rI("/"))
                    filePath.r("/");
            filePath.KI(fileName);
            SetXmlResponse("fileName", filePath.H());
            base.ParseLong(base.VersionsServicePath.H());
            resultPath.r("/results");
            SelectPath(resultPath.H());
            // The results node carries three child nodes that are not version entries. Example: 7
            // children give 4 versions.
            int count = GetNodeIndex() - 3;
            for (int index = 0; index < count; index++)
            {
                    ViewParams version = new ViewParams();
                    itemPath.m(resultPath.H());
                    itemPath.r("/result[");
                    itemPath.X(index + 1);
                    itemPath.r("]");
                    SelectPath(itemPath.H());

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

    public void GetDocsMetaInfo(string documentName)
    {
            TextBuffer escaped = new TextBuffer();
            EnsureLibrary();
            if (((SecurityProvider) this).GetLength(documentName) == 0)
                    throw new PgpException(908, "The document name you provided is invalid.");

            EscapeBrackets(documentName, escaped);

            requestBuffer.m("method=getDocsMetaInfo:");
            requestBuffer.r("&url_list=[");
            requestBuffer.r(escaped.H());
            requestBuffer.r("]");
            requestBuffer.r("&listHiddenDocs=true&listLinkInfo=true");
            requestBuffer.r("\n");
            rpcRequest.m(requestBuffer.H());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.H());
    }
    //******************************************************************
    // Get Doc content
    //******************************************************************
    public void GetDocument(string documentName)
    {
            TextBuffer escaped = new TextBuffer();
            EnsureLibrary();
            if (((SecurityProvider) this).GetLength(documentName) == 0)
                throw new PgpException(908, "The document name you provided is invalid.");
            
            EscapeBrackets(documentName, escaped);

            requestBuffer.m("method=get document:");
            requestBuffer.r("&service_name=/");
            requestBuffer.r("&document_name=");
            requestBuffer.KI(GetResolvedLibraryName());
            requestBuffer.r("/");
            requestBuffer.KI(escaped.H());

            // To specify to get no field.
            requestBuffer.r("&get_option=none");

            requestBuffer.r("\n");
            rpcRequest.m(requestBuffer.H());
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

            oldUrl.m(GetResolvedLibraryName());
            oldUrl.r("/");
            oldUrl.KI(escapedSource.H());

            // An empty target library means the operation stays within the current library. A
            // named library is resolved only when resolution is on.
            if (targetLibrary == null || targetLibrary.Length == 0)
                    newUrl.m(GetResolvedLibraryName());
            else if (!resolveLibraryNames)
                    newUrl.m(targetLibrary);
            else
            {
                    TextBuffer resolved = new TextBuffer();

                    ResolveLibraryName(targetLibrary, resolved);
                    newUrl.m(resolved.H());
            }

            EscapeBrackets(targetName, escapedTarget);

            newUrl.r("/");
            newUrl.KI(escapedTarget.H());

            requestBuffer.m(
                    "method=move+document%3a5%2e0%2e2%2e6738&service_name=&oldUrl=");
            requestBuffer.r(oldUrl.H());
            requestBuffer.r("&newUrl=");
            requestBuffer.r(newUrl.H());
            // Moving and copying share one RPC method, which docopy tells apart.
            requestBuffer.r("&url_list=[]&rename_option=findbacklinks&docopy=");
            requestBuffer.r(copy ? "true" : "false");
            requestBuffer.r("\n");
            rpcRequest.m(requestBuffer.H());
            SendRpcRequest(rpcRequest, rpcResponse);
            ParseRpcResponse(rpcResponse.H());
    }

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


                    baseName.m(libraryName);
                    // Only the part before the first '/' is matched against the list titles. The
                    // subpath is appended to the match afterwards. Example: "Docs/Sub" is matched
                    // on "Docs" and gives the URL folder plus "/Sub".
                    int slashPos = baseName.rS("/");
                    if (slashPos != -1)
                    {
                            rest.m(libraryName);
                            baseName.N(0, slashPos);
                            rest.rl(slashPos);
                    }

                    IsPlatformSecurityEnabled();
                    BuildSoapHeaders("GetListCollection", resultPath);
                    base.ParseLong(ListsServicePath.H());

                    path.m(resultPath.H());
                    path.r("/Lists");
                    SelectPath(path.H());

                    int count = GetNodeIndex();
                    for (int index = 0; index < count; index++)
                    {
                            path.m(resultPath.H());

                            path.r("/Lists/[");
                            path.X(index + 1);
                            path.r("]");
                            SelectPath(path.H());
                            temp.m(base.SetServerCaKey("DefaultViewUrl"));
                            title.m(base.SetServerCaKey("Title"));
                            // The URL folder name is the path segment just before "/Forms/" in the
                            // list's default view URL. Lists without "/Forms/" cannot match.
                            if (temp.rS("/Forms/") > 0)
                            {
                                    temp.N(0, temp.rG("/Forms/"));
                                    temp.rl(temp.rG("/") + 1);
                            }
                            else
                                    temp.B();

                            if (temp.N() > 0)
                            {
                                    // The requested name may match either the list title or its
                                    // URL folder name. The first list that matches is used.
                                    if (title.rr(baseName.H()) || temp.rr(baseName.H()))
                                    {
                                            result.m(temp.H());
                                            break;
                                    }
                            }
                    }

                    // With no match, result keeps its earlier contents, and the subpath is still
                    // appended.
                    if (rest.N() > 0)
                            result.r(rest.H());

                    // The transfer limit is reset after the list-collection call.
                    SetTransferLimit(base.IsLegacyPlatformSecurity());
            }
            else
            {
                    TextBuffer temp = new TextBuffer();

                    // Without resolution, the name is used as it stands, except that characters
                    // outside the range 1 to 128 are dropped.
                    result.B();
                    temp.m(libraryName);
                    for (int index = 0; index < temp.N(); index++)
                    {
                            char ch = temp.rC(index);
                            if (ch > 0 && ch <= 128)
                                    result.a(ch);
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

            cipher.SetKeySize2(this.GetCharsetModeValue());

            // A password takes priority over an explicit key and IV.
            if (keyPassword.N() > 0)
                    cipher.SetKeyPasswordString(GetAbsoluteTimeout());
            else
            {
                    TextBuffer iv = new TextBuffer();
                    TextBuffer key = new TextBuffer();
                    DecodeKeyBytes(encryptionIv.I(), iv);
                    DecodeKeyBytes(encryptionKey.I(), key);

                    cipher.SetIv(iv.I());
                    cipher.SetKey(key.I());
            }

            if (encrypt)
                    cipher.EncryptStream();
            else
                    cipher.DecryptStream();
            // Overwrite is turned off again once the cipher operation is done.
            cipher.SetOverwriteOutput(false);
    }

    /// <summary>
    /// Deletes the file and ignores any failure, so cleanup never masks the main result. A null or
    /// empty name does nothing.
    /// </summary>
    public void GetSoapResponseValue(string fileName)
    {
            if (fileName == null || fileName.Length == 0)
                    return;
            try
            {
                    FilePath file = new FilePath(fileName);
                    file.DeletePath();
            }
            catch (System.Exception)
            {
            }
    }

    int DecodeKeyBytes(byte[] data, TextBuffer result)
    {
            int status = 0;
            AuthEncodingStream decoder = new AuthEncodingStream(null, new object());
            decoder.g(false);
            decoder.N(data);
            decoder.Dy(8);
            try
            {
                    decoder.g();
            }
            catch (PgpException)
            {
            // When decoding fails, an empty result is written first, but it is then replaced by
            // whatever the decoder produced.
            result.O(SecurityProvider.EmptyBytes);
            }

            result.O(decoder.X());

            return status;
    }

    private void BuildQueryOptions(TextBuffer options)
    {
            options.m("<QueryOptions>");
            if (subfolder.N() > 0)
            {
                    TextBuffer folder = new TextBuffer();
                    // A subfolder that starts with the unresolved library name has that prefix
                    // replaced by the resolved name, so the folder path matches the server's URL
                    // form.
                    if (subfolder.rX(GetLibrary()) && resolveLibraryNames)
                    {
                            TextBuffer rest = new TextBuffer();

                            rest.r(subfolder.H());
                            rest.rl(((SecurityProvider) this).GetLength(GetLibrary()));

                            folder.r(GetResolvedLibraryName());
                            folder.r(rest.H());
                    }
                    else
                            folder.m(subfolder.H());

                    // The folder text is escaped as XML before it is inserted into the query
                    // options.
                    options.r("<Folder>");
                    options.Kl(folder.H());
                    options.r("</Folder>");
            }

            if (pagingQuery.N() > 0)
            {
                    options.r("<Paging ListItemCollectionPositionNext=\"");
                    options.rh(pagingQuery.H());
                    options.r("\" />");
            }

            if (viewScope.N() > 0)
            {
                options.r("<ViewAttributes Scope=\"");
                    options.r(viewScope.H());
                    options.r("\" />");
            }

            options.r("</QueryOptions>");
    }

    protected internal override string ApplyConfigProperty(ConfigProperty property)
    {
            if (property.IsNamed("RowLimit"))
            {
                    if (property.IsValueless())
                            return rowLimit.H();
                    rowLimit.m(property.GetRawValue());
            }
            else if (property.IsNamed("RawEntry"))
            {
                    if (property.IsValueless())
                            return rawEntry.H();
                    rawEntry.m(property.GetRawValue());
            }
            else if (property.IsNamed("Subfolder"))
            {
                    if (property.IsValueless())
                            return subfolder.H();
                    subfolder.m(property.GetRawValue());
            }
            else if (property.IsNamed("DocMetaInfo"))
            {
                    if (property.IsValueless())
                            return docMetaInfo.H();
                    docMetaInfo.m(property.GetRawValue());
            }
            else if (property.IsNamed("DocComment"))
            {
                    if (property.IsValueless())
                            return docComment.H();
                    docComment.m(property.GetRawValue());
            }
            else if (property.IsNamed("PagingId"))
            {
                    if (property.IsValueless())
                            return pagingId.H();
                    SetPagingId(property.GetRawValue());
            }
            else if (property.IsNamed("Scope"))
            {
                    if (property.IsValueless())
                            return viewScope.H();
                    viewScope.m(property.GetRawValue());
            }
            else if (property.IsNamed("VersionURL"))
            {
                    if (property.IsValueless())
                            return versionUrl.H();
                    versionUrl.m(property.GetValue());
            }
            else if (property.IsNamed("ResolveLibraryNames"))
            {
                    if (property.IsValueless())
                            return resolveLibraryNames.ToString();
                    resolveLibraryNames = property.GetBooleanValue();
            }
            else if (property.IsNamed("LibraryName"))
            {
                    if (property.IsValueless())
                    {
                            EnsureLibrary();
                            return resolvedLibrary.H();
                    }
                    // Setting LibraryName stores the resolved name directly, which bypasses lookup
                    // for later calls.
                    resolvedLibrary.m(property.GetValue());
            }
            else if (property.IsNamed("ViewId"))
            {
                    if (property.IsValueless())
                            return viewName.H();
                    viewName.m(property.GetRawValue());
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
                            return lastModified.H();
                    lastModified.m(property.GetValue());
            }
            else if (property.IsNamed("StoreDocumentList"))
            {
                    if (property.IsValueless())
                            return storeDocumentList.ToString();
                    storeDocumentList = property.GetBooleanValue();
            }
            else if (property.IsNamed("DocumentCount"))
            {
                    if (property.IsValueless())
                            return documentNames.Count().ToString();
            } else if (property.IsNamed("DocumentIndex"))
            {
                    if (property.IsValueless())
                            return documentIndex.ToString();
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
                        // A negative document index selects the fields of the most recently listed
                        // row. A non-negative one selects a stored row, and an index past the end
                        // yields 0 or empty.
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
                    // This branch always returns, whether or not a value was supplied.
                    if (documentIndex < 0)
                        return documentFields.GetRight(property.GetIndex());
                    if (documentFieldLists.GetCount() > documentIndex)
                        return ((StringPairList)documentFieldLists.Get(documentIndex)).GetRight(property.GetIndex());
                    return "";
            }
            else if (property.IsNamed("Query"))
            {
                    if (property.IsValueless())
                            return query.H();
                    query.m(property.GetValue());
            }
            else if (property.IsNamed("EncryptionKey"))
            {
                    if (property.IsValueless())
                            return AttachCurrentThread();
                    SetSoapAction(property.GetValue());
            }
            else if (property.IsNamed("EncryptionIV"))
            {
                    if (property.IsValueless())
                            return IsLegacyPlatformSecurity();
                    HasChildPath(property.GetValue());
            }

            else if (property.IsNamed("TempPath"))
            {
                    if (property.IsValueless())
                            return UpdateDelayClock();
                    ParseIntLenient(property.GetValue());
            }


            else if (property.IsNamed("RPCStatusCode"))
            {
                    if (property.IsValueless())
                            return rpcStatusCode.ToString();
            }

            else if (property.IsNamed("DownloadTempFile"))
            {
                    if (property.IsValueless())
                            return downloadTempFile.H();
                    downloadTempFile.m(property.GetValue());
            }
            else if (property.IsNamed("GetDocsMetaInfo"))
            {
                    if (!property.IsValueless())
                            GetDocsMetaInfo(property.GetValue());
            }
            else if (property.IsNamed("GetDocument"))
            {
                    if (!property.IsValueless())
                            GetDocument(property.GetValue());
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

            // Setters and unknown write-only names return an empty string.
            return "";
    }
    //----------------------------------------------------------------------------
    public override void OnConnectionStateChanged(int code, string description)
    {
            if (observer != null)
                    observer.OnProgress(code, description);
    }
    //----------------------------------------------------------------------------
    public override void OnDisconnectionComplete(int code, string description)
    {
            if (observer != null)
                    observer.OnWarning(code, description);
    }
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
            // The percent value is computed by the tracker for this transfer index before the
            // event is forwarded.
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
            base.ForwardTriple(code, first, second);
            if (observer != null)
                    observer.OnFileTransferred(code, first, second);
    }
    //----------------------------------------------------------------------------
    public override void RaiseRedirect(string location, bool[] accept)
    {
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
            if (observer != null)
                    observer.OnMessage(name, code, message);
    }
    //----------------------------------------------------------------------------
    public void RaiseVersionListed(string name, string displayName, string type, long size, string url,
        string defaultValue)
    {
            if (observer != null)
                    observer.OnItemListed(name, displayName, type, size, url, defaultValue);
    }

    /// <summary>
    /// Creates a uniquely named file in the configured temp path, deletes it, and returns only its
    /// name, so a later writer creates it afresh.
    /// </summary>
    public void CreateTempFile(TextBuffer path)
    {
            FilePath file = FilePath.TempPathIn(tempPath.H());
            string name =
            file.FullPathOrGiven();
            file.DeletePath();
            path.m(name);
    }
    //----------------------------------------------------------------------------

    void DeriveKeyAndIv(TextBuffer key, TextBuffer iv)
    {
            Pbkdf1Deriver deriver = new Pbkdf1Deriver();
            byte[] keyBytes = null;
            byte[] ivBytes = null;

            // An explicit key and IV pair takes priority over password derivation.
            if (encryptionKey.N() > 0 && encryptionIv.N() > 0)
            {
                    DecodeKeyBytes(encryptionKey.I(), key);
                    DecodeKeyBytes(encryptionIv.I(), iv);
                    return;
            }

            deriver.SetPassword(keyPassword.H());


            // Key and IV sizes in bytes for each algorithm number. Example: algorithm 0 derives a
            // 32-byte key and a 16-byte IV. Algorithm 6 has no IV. Numbers outside 0 to 9 leave
            // the arrays null, so derivation fails with the key error.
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
                // The key and IV are derived from the password with 10 iterations.
                deriver.DeriveSplit(10, keyBytes, ivBytes, false);
                key.O(keyBytes);
                iv.O(ivBytes);
            }
            catch (System.Exception)
            {
            throw new PgpException(2801, "Error when get key and iv.");
            }
    }

    System.Security.Cryptography.ICryptoTransform CreateDecryptor()
    {
            TextBuffer key = new TextBuffer();
            TextBuffer iv = new TextBuffer();
            DeriveKeyAndIv(key, iv);

            // In FIPS mode, only algorithms 0 and 8 go through the platform providers. Every other
            // number is rejected.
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

                        return algorithm.CreateDecryptor(key.I(), iv.I());
                    }
                    else if (encryptionAlgorithm == 8)
                    {
                        System.Security.Cryptography.SymmetricAlgorithm algorithm = CryptoUtilities.CreateSymmetricAlgorithm("tripledes");
                        CryptoUtilities.SetCipherMode(algorithm, System.Security.Cryptography.CipherMode.CBC);
                        CryptoUtilities.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.PKCS7);
                        algorithm.FeedbackSize = 64;

                        return algorithm.CreateDecryptor(key.I(), iv.I());
                    }
                    else
                        throw new PgpException("FIPS does not support this algorithm.");
                }
            catch (System.Exception error)
            {
            throw new PgpException(error.Message);
            }
            }

            if (encryptionAlgorithm == 0)
                    return new RijndaelModeTransform(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 16, 128);
            else if (encryptionAlgorithm == 1)
                return new BlowfishDecryptor(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
            else if (encryptionAlgorithm == 2)
                return new Cast5Decryptor(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
            else if (encryptionAlgorithm == 3)
                return new DesModeTransform(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);

            else if (encryptionAlgorithm == 4)
                return new IdeaModeTransform(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);

            else if (encryptionAlgorithm == 5)
                return new KeyedModeTransform(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);

            else if (encryptionAlgorithm == 6)
                return new LegacyModeTransform(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);

            else if (encryptionAlgorithm == 7)
                return new VariableBlockModeTransform(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
            else if (encryptionAlgorithm == 8)
                return new TripleDesModeTransform(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 64);
            else if (encryptionAlgorithm == 9)
                return new Block16ModeTransform(key.I(), iv.I(), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, 128);
            else
                throw new PgpException(2801, "Error when get decryptor.");
    }
}
