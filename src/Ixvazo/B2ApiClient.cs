/*
 * Talks to the Backblaze B2 native API (version v2) on behalf of a listener. Most public
 * operations first make sure an account token exists, then build an operation URL from the stored
 * API URL, pass parameters as query pairs or a JSON body, send the request and read fields back
 * from the parsed response. Authorization fills the account record and the API and download URLs,
 * and on first use or after a credential change it also sets the fragment size and the
 * simple-upload limit. UploadFile switches to a multipart flow above that limit: parts are hashed,
 * uploaded and retried one at a time, then finished with their collected hashes, and progress can
 * be saved and restored as text. Listings page through results with cursors kept in fields and
 * report each parsed item to the listener.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Acts both as the transfer object and, through the relay methods at the end, as the path for
	/// listing events to the listener.
	/// </summary>
	internal class B2ApiClient : RemoteFolderNode, IStreamSender, IDataWriter, IBaseWriter2
	{
		private const string ApiVersion = "v2";
		private const string AuthorizeUrl = "https://api.backblazeb2.com/b2api/v2/b2_authorize_account";
		private const string DefaultBucketType = "allPrivate";
		/// <summary>
		/// Bounds enforced by SetFragmentSize3; the upper one equals int.MaxValue.
		/// </summary>
		private const int MinFragmentSize = 5242880;
		private const int MaxFragmentSize = 2147483647;
		private const int Unlimited = -1;
		/// <summary>
		/// authMode takes these values as literals below. 0 lets SendBytes attach the account
		/// token, 1 marks a download with a preset token, 2 an upload and 3 an upload part.
		/// Authorize2 uses -1 so no token is attached. HandleErrorBody maps them to error codes 700
		/// to 702.
		/// </summary>
		private const int AuthModeApi = 0;
		private const int AuthModeDownload = 1;
		private const int AuthModeUpload = 2;
		private const int AuthModeUploadPart = 3;
		/// <summary>
		/// Modes passed to ListFilesInternal as literals: 0 lists file names, 1 unfinished large
		/// files and 2 file versions.
		/// </summary>
		private const int ListModeFileNames = 0;
		private const int ListModeUnfinished = 1;
		private const int ListModeVersions = 2;
		private const string AutoContentType = "b2/x-auto";
		/// <summary>
		/// Thrown by HandleErrorBody for bad or expired tokens. 702 is also thrown for a busy
		/// service, and OnChunkTransferred retries a part once on that code.
		/// </summary>
		private const int ApiAuthError = 700;
		private const int DownloadAuthError = 701;
		private const int UploadAuthError = 702;
		private const string AccountIdParam = "accountId";
		private const string BucketIdParam = "bucketId";
		private const string FileIdParam = "fileId";
		private const string FileNameParam = "fileName";
		/// <summary>
		/// The parsers use these JSON paths as literal strings, in the same form.
		/// </summary>
		private const string KeysPath = "/json/keys";
		private const string BucketsPath = "/json/buckets";
		private const string FileIdPath = "/json/fileId";
		private const string FilesPath = "/json/files";
		private const string NextFileIdPath = "/json/nextFileId";
		private const string NextFileNamePath = "/json/nextFileName";
		private const string PartsPath = "/json/parts";
		/// <summary>
		/// listener also receives listing events when it implements IStreamSender.
		/// </summary>
		public B2ApiClient(Object listener, Object owner) : base(listener, owner)
		{
			// Events are forwarded only when the listener implements IStreamSender; otherwise
			// eventSink stays null and every relay method does nothing.
			if(listener is IStreamSender)
			{
				this.eventSink = (IStreamSender)listener;
			}
			// The hasher is created before ClearState runs because ClearState calls its ResetHash.
			// It is reused for every hash, and ComputeSha1 resets it each time.
			this.sha1Hasher = new HashCalculator(listener, owner);
			this.ClearState();
		}
		/// <summary>
		/// When true, ParseFiles and ListBuckets also read fileInfo or bucketInfo entries and
		/// report them.
		/// </summary>
		private bool listWithMetadata = false;
		/// <summary>
		/// -1 leaves the matching count parameter out of the request. The setters accept -1 or 1 to
		/// 10000, or 1 to 1000 for parts.
		/// </summary>
		private int maxAppKeyResults = -1;
		private int maxPartResults = -1;
		private int maxResults = -1;
		/// <summary>
		/// Number of the next part in the multipart flow; 0 means none is in progress. UploadChunk
		/// raises it only after a part has been sent.
		/// </summary>
		private int partNumber = 0;
		private bool sendMetadataOnCopy = false;
		/// <summary>
		/// -1 turns off the switch to multipart upload in UploadFile. Authorization sets it to
		/// twice the recommended part size.
		/// </summary>
		protected internal long simpleUploadLimit = -1;
		private IStreamSender eventSink = null;
		private HashCalculator sha1Hasher;
		/// <summary>
		/// Selects which token an auth error refers to in HandleErrorBody. ResetAfterTransfer
		/// returns it to 0 after each request.
		/// </summary>
		private int authMode = 0;
		/// <summary>
		/// Set when a non-empty key or key id is replaced by a different value. The next
		/// authorization then recomputes FragmentSize and the limit.
		/// </summary>
		private bool credentialsChanged = false;
		/// <summary>
		/// True only during the part retry in OnChunkTransferred. It makes ResetAfterTransfer keep
		/// the base transfer state.
		/// </summary>
		private bool retryingPart = false;
		/// <summary>
		/// Mode of the previous ListFilesInternal call. A stored cursor is used only when the same
		/// mode repeats.
		/// </summary>
		private int lastListMode = -1;
		/// <summary>
		/// Filled by ParseAuthorizeResponse. Name supplies accountId to requests, Title the allowed
		/// bucket and Code the allowed prefix.
		/// </summary>
		private ImportRecord account = new ImportRecord();
		private ObjectList keys = new ObjectList();
		private ObjectList buckets = new ObjectList();
		private ObjectList files = new ObjectList();
		/// <summary>
		/// Name/value pairs. As input they become X-Bz-Info headers or fileInfo/bucketInfo JSON; as
		/// output GetFileInfo and RefreshBucket fill them.
		/// </summary>
		private ObjectList fileInfos = new ObjectList();
		private ObjectList parts = new ObjectList();
		/// <summary>
		/// Extra pairs from AddRequestParameter, merged into the request URL by BuildRequestUrl.
		/// </summary>
		private ObjectList queryParameters = new ObjectList();
		private TextBuffer apiUrl = new TextBuffer();
		private TextBuffer nextAppKeyId = new TextBuffer();
		private TextBuffer applicationKey = new TextBuffer();
		private TextBuffer applicationKeyId = new TextBuffer();
		private TextBuffer clientModifiedTime = new TextBuffer();
		private TextBuffer contentType = new TextBuffer();
		private TextBuffer delimiter = new TextBuffer();
		private TextBuffer downloadAuthToken = new TextBuffer();
		private TextBuffer downloadUrl = new TextBuffer();
		private ByteBuffer3 body = new ByteBuffer3();
		/// <summary>
		/// Cursor for name listings (mode 0). In mode 1 it holds the next file id instead.
		/// </summary>
		private TextBuffer startFileName = new TextBuffer();
		private TextBuffer ifRevision = new TextBuffer();
		private TextBuffer startPartNumber = new TextBuffer();
		private TextBuffer namePrefix = new TextBuffer();
		/// <summary>
		/// CR LF separated header lines, parsed into RequestHeaders2 on every SendBytes.
		/// </summary>
		private TextBuffer rawHeaders = new TextBuffer();
		/// <summary>
		/// Cursor for version listings: a file name, optionally followed by the separator and a
		/// file id.
		/// </summary>
		private TextBuffer nextFileName = new TextBuffer();
		/// <summary>
		/// The large file id, the part URL and the part token are the multipart state that
		/// GetResumableUploadState saves.
		/// </summary>
		private TextBuffer uploadPartAuthToken = new TextBuffer();
		private TextBuffer largeFileId = new TextBuffer();
		private TextBuffer uploadPartUrl = new TextBuffer();
		private TextBuffer authToken = new TextBuffer();
		/// <summary>
		/// Returns every setting and result to its start value; used by the constructor and by
		/// Reset after the base reset. FragmentSize -1 lets the next authorization choose the part
		/// size.
		/// </summary>
		private void ClearState()
		{
			this.credentialsChanged = false;
			this.authMode = 0;
			this.FragmentSize = -1;
			this.lastListMode = -1;
			this.listWithMetadata = false;
			this.maxAppKeyResults = -1;
			this.maxPartResults = -1;
			this.maxResults = -1;
			this.partNumber = 0;
			this.ignoreRangeForResume = true;
			this.sendMetadataOnCopy = false;
			this.simpleUploadLimit = -1;
			this.retryingPart = false;
			this.account.Reset();
			this.apiUrl.Clear();
			this.nextAppKeyId.Clear();
			this.keys.Clear();
			this.applicationKey.Clear();
			this.applicationKeyId.Clear();
			this.authToken.Clear();
			this.uploadPartAuthToken.Clear();
			this.largeFileId.Clear();
			this.uploadPartUrl.Clear();
			this.buckets.Clear();
			this.clientModifiedTime.Clear();
			this.contentType.Clear();
			this.delimiter.Clear();
			this.downloadAuthToken.Clear();
			this.downloadUrl.Clear();
			this.body.Clear();
			this.startFileName.Clear();
			this.files.Clear();
			this.sha1Hasher.ResetHash();
			this.ifRevision.Clear();
			this.fileInfos.Clear();
			this.startPartNumber.Clear();
			this.parts.Clear();
			this.namePrefix.Clear();
			this.queryParameters.Clear();
			this.rawHeaders.Clear();
			this.nextFileName.Clear();
		}
		public ImportRecord GetAccount()
		{
			return this.account;
		}
		public string GetNextAppKeyId()
		{
			return this.nextAppKeyId.GetText();
		}
		public void SetNextAppKeyId(string value)
		{
			this.nextAppKeyId.SetText(value);
		}
		public ObjectList GetKeys()
		{
			return this.keys;
		}
		public string GetApplicationKey()
		{
			return this.applicationKey.GetText();
		}
		public void SetApplicationKey(string value)
		{
			// A first assignment does not count as a change. Only replacing a non-empty key with a
			// different one sets credentialsChanged.
			if((this.applicationKey.GetLength() > 0) && (!this.applicationKey.Equal(value)))
			{
				this.credentialsChanged = true;
			}
			this.applicationKey.SetText(value);
		}
		public string GetApplicationKeyId()
		{
			return this.applicationKeyId.GetText();
		}
		public void SetApplicationKeyId(string value) // ApplicationKeyId
		{
			// Same rule as SetApplicationKey: replacing a non-empty id with a different one marks
			// the credentials as changed.
			if((this.applicationKeyId.GetLength() > 0) && (!this.applicationKeyId.Equal(value)))
			{
				this.credentialsChanged = true;
			}
			this.applicationKeyId.SetText(value);
		}
		public ObjectList GetBuckets()
		{
			return this.buckets;
		}
		public string GetContentType2()
		{
			return this.contentType.GetText();
		}
		public void SetContentType2(string value)
		{
			this.contentType.SetText(value);
		}
		public string GetDelimiter()
		{
			return this.delimiter.GetText();
		}
		public void SetDelimiter(string value) // Delimiter
		{
			this.delimiter.SetText(value);
		}
		public byte[] GetBody()
		{
			return this.body.GetBytes();
		}
		public void SetBody(byte[] value)
		{
			this.body.SetData(value);
		}
		public string GetStartFileName()
		{
			return this.startFileName.GetText();
		}
		public void SetStartFileName(string value)
		{
			this.startFileName.SetText(value);
		}
		public ObjectList GetFiles()
		{
			return this.files;
		}
		public int GetFragmentSize()
		{
			return this.FragmentSize;
		}
		public void SetFragmentSize3(int value) // PartSize
		{
			// ParseAuthorizeResponse writes FragmentSize directly rather than through this check.
			if((value < 5242880) || (value > 2147483647))
			{
				throw new PgpException(202, "Valid values for FragmentSize are 5242880 to 2147483647, inclusive.");
			}
			this.FragmentSize = value;
		}
		private int GetMaxAppKeyResults()
		{
			return this.maxAppKeyResults;
		}
		private void SetMaxAppKeyResults(int value)
		{
			// -1 means no limit is sent. 0 and other values below 1 throw; for example 0 throws,
			// -1 and 10000 pass, 10001 throws.
			if(((value != -1) && (value < 1)) || (value > 10000))
			{
				throw new PgpException(202, "Valid values for MaxAppKeyResults are -1 or 1-10000 (inclusive).");
			}
			this.maxAppKeyResults = value;
		}
		private int GetMaxPartResults()
		{
			return this.maxPartResults;
		}
		private void SetMaxPartResults(int value)
		{
			// Same rule as the other result limits, with a ceiling of 1000.
			if(((value != -1) && (value < 1)) || (value > 1000))
			{
				throw new PgpException(202, "Valid values for MaxPartResults are -1 or 1-1000 (inclusive).");
			}
			this.maxPartResults = value;
		}
		private int GetMaxResults()
		{
			return this.maxResults;
		}
		private void SetMaxResults(int value)
		{
			if(((value != -1) && (value < 1)) || (value > 10000))
			{
				throw new PgpException(202, "Valid values for MaxResults are -1 or 1-10000 (inclusive).");
			}
			this.maxResults = value;
		}
		public ObjectList GetFileInfos()
		{
			return this.fileInfos;
		}
		public string GetRawHeaders()
		{
			return this.rawHeaders.GetText();
		}
		public void SetRawHeaders(string value)
		{
			this.rawHeaders.SetText(value);
		}
		public string GetStartPartNumber()
		{
			return this.startPartNumber.GetText();
		}
		public void SetStartPartNumber(string value)
		{
			this.startPartNumber.SetText(value);
		}
		public ObjectList GetParts()
		{
			return this.parts;
		}
		public string GetNamePrefix()
		{
			return this.namePrefix.GetText();
		}
		public void SetNamePrefix(string value)
		{
			this.namePrefix.SetText(value);
		}
		public ObjectList GetQueryParameters()
		{
			return this.queryParameters;
		}
		public string GetRange() // RangeRequest
		{
			return this.RangeHeader.GetText();
		}
		public void SetRange(string value)
		{
			this.RangeHeader.SetText(value);
		}
		public string GetResumableUploadState()
		{
			// Returns "" unless a multipart upload is in progress, meaning partNumber is above 0
			// and a large file id is stored.
			if((this.partNumber <= 0) || (this.largeFileId.GetLength() == 0))
			{
				return "";
			}
			// ContentHeaders serves as a shared scratch buffer here and elsewhere. The result is
			// largeFileId and partNumber joined by the separator; for example id X at part 3 gives
			// "X<#[|]#>3".
			this.ContentHeaders.Assign(this.largeFileId);
			this.ContentHeaders.Add("<#[|]#>");
			this.ContentHeaders.Append(this.partNumber);
			// URL and token are added only together, so restoring the state can skip fetching a
			// new part URL.
			if((this.uploadPartUrl.GetLength() > 0) && (this.uploadPartAuthToken.GetLength() > 0))
			{
				this.ContentHeaders.Add("<#[|]#>");
				this.ContentHeaders.Add(this.uploadPartUrl.GetText());
				this.ContentHeaders.Add("<#[|]#>");
				this.ContentHeaders.Add(this.uploadPartAuthToken.GetText());
			}
			return this.ContentHeaders.GetText();
		}
		public void SetResumableUploadState(string value)
		{
			ValueStack ab = new ValueStack();
			ParseValues(value, "<#[|]#>", ab);
			// Only two or four fields are accepted; any other count throws, and so does a part
			// number of 0 or below.
			if((ab.Count() != 2) && (ab.Count() != 4))
			{
				throw new PgpException(202, "Invalid ResumableUploadState value.");
			}
			this.largeFileId.SetText(ab.ItemAsText(0));
			this.partNumber = ab.ItemAsInt(1);
			if(this.partNumber <= 0)
			{
				throw new PgpException(202, "Invalid ResumableUploadState value.");
			}
			// With two fields, the stored part URL and token are left as they were.
			if(ab.Count() == 4)
			{
				this.uploadPartUrl.SetText(ab.ItemAsText(2));
				this.uploadPartAuthToken.SetText(ab.ItemAsText(3));
			}
		}
		public long GetSimpleUploadLimit() // SimpleLimit
		{
			return this.simpleUploadLimit;
		}
		public void SetSimpleUploadLimit(long value)
		{
			// -1 disables the automatic switch to multipart upload, and 0 or more is a byte limit;
			// anything below -1 throws.
			if(value < -1)
			{
				throw new PgpException(202, "Invalid SimpleUploadLimit value.");
			}
			this.simpleUploadLimit = value;
		}
		public string GetNextFileName()
		{
			return this.nextFileName.GetText();
		}
		public void SetNextFileName(string value)
		{
			this.nextFileName.SetText(value);
		}
		public override void Reset()
		{
			// The base reset runs before ClearState, so the client-level defaults are applied
			// last.
			base.Reset();
			this.ClearState();
		}
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			// A property without a value reads the setting as text; one with a value sets it and
			// the method returns "". APIURL and APIVersion are read-only: given a value they fall
			// through the chain to the base class, as every unknown name does.
			if(property.IsNamed("APIURL") && property.IsValueless())
			{
				return this.apiUrl.GetText();
			}
			if(property.IsNamed("APIVersion") && property.IsValueless())
			{
				return "v2";
			}
			if(property.IsNamed("ClientModifiedTime"))
			{
				if(property.IsValueless())
				{
					return this.clientModifiedTime.GetText();
				}
				this.clientModifiedTime.SetText(property.GetRawValue());
			}
			else if(property.IsNamed("DownloadAuthToken"))
			{
				if(property.IsValueless())
				{
					return this.downloadAuthToken.GetText();
				}
				this.downloadAuthToken.SetText(property.GetRawValue());
			}
			else if(property.IsNamed("DownloadURL"))
			{
				if(property.IsValueless())
				{
					return this.downloadUrl.GetText();
				}
				this.downloadUrl.SetText(property.GetRawValue());
			}
			else if(property.IsNamed("FragmentSize"))
			{
				if(property.IsValueless())
				{
					return this.GetFragmentSize().ToString() ?? "";
				}
				// Goes through SetFragmentSize3, so out-of-range values throw.
				this.SetFragmentSize3(property.GetIntValue());
			}
			else if(property.IsNamed("IfRevision"))
			{
				if(property.IsValueless())
				{
					return this.ifRevision.GetText();
				}
				this.ifRevision.SetText(property.GetRawValue());
			}
			else if(property.IsNamed("ListWithMetadata"))
			{
				if(property.IsValueless())
				{
					return this.listWithMetadata ? "True" : "False";
				}
				this.listWithMetadata = property.GetBooleanValue();
			}
			else if(property.IsNamed("MaxAppKeyResults"))
			{
				if(property.IsValueless())
				{
					return this.GetMaxAppKeyResults().ToString() ?? "";
				}
				this.SetMaxAppKeyResults(property.GetIntValue());
			}
			else if(property.IsNamed("MaxPartResults"))
			{
				if(property.IsValueless())
				{
					return this.GetMaxPartResults().ToString() ?? "";
				}
				this.SetMaxPartResults(property.GetIntValue());
			}
			else if(property.IsNamed("MaxResults"))
			{
				if(property.IsValueless())
				{
					return this.GetMaxResults().ToString() ?? "";
				}
				this.SetMaxResults(property.GetIntValue());
			}
			else if(property.IsNamed("ResumableUploadState"))
			{
				if(property.IsValueless())
				{
					return this.GetResumableUploadState();
				}
				this.SetResumableUploadState(property.GetRawValue());
			}
			else if(property.IsNamed("SendMetadataOnCopy"))
			{
				if(property.IsValueless())
				{
					return this.sendMetadataOnCopy ? "True" : "False";
				}
				this.sendMetadataOnCopy = property.GetBooleanValue();
			}
			else if(property.IsNamed("SimpleUploadLimit"))
			{
				if(property.IsValueless())
				{
					return this.GetSimpleUploadLimit().ToString() ?? "";
				}
				this.SetSimpleUploadLimit(property.GetLongValue());
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}
		public void CancelLargeFile(string multipartFileId)
		{
			// The fileId pair below goes into the query string: AddResponseHeader collects pairs
			// that BuildRequestUrl appends to the URL.
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			TextBuffer ab = new TextBuffer();
			this.BuildApiUrl("b2_cancel_large_file", ab);
			this.AddResponseHeader("fileId", multipartFileId);
			SendRequest(ab.GetText(), 1, "");
		}
		public void AddCookie(string name, string value)
		{
			// Only the name is checked; an empty value is allowed, and duplicate names stay as
			// separate entries.
			this.CheckNotEmpty(name, "Name must be specified when calling this method.");
			NamePair ac = new NamePair();
			ac.SetFirstName(name);
			ac.SetLastName(value);
			this.fileInfos.Add(ac);
		}
		public void AddRequestParameter(string name, string value)
		{
			// The pair is stored in queryParameters and merged into the URL by BuildRequestUrl.
			this.AddHeader(this.queryParameters, name, value, false);
		}
		public void Authorize2()
		{
			this.CheckNotEmpty(this.applicationKeyId.GetText(), "The ApplicationKeyId property must be set before calling this method.");
			this.CheckNotEmpty(this.applicationKey.GetText(), "The ApplicationKey property must be set before calling this method.");
			// The key id and key are sent as user name and password, not as a token. authMode -1
			// keeps SendBytes from attaching an old account token, and ParseAuthorizeResponse then
			// stores the new URLs, token and limits.
			this.SetAuthScheme(0);
			base.SetUserName(this.applicationKeyId.GetText());
			base.SetPassword(this.applicationKey.GetText());
			this.authMode = -1;
			this.SendRequest(AuthorizeUrl, 1, "");
			this.ParseAuthorizeResponse();
		}
		public void FinishLargeFile(string multipartFileId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			try
			{
				// While verboseLogging is true, SendBytes skips its own GetEncodeUrl call, so the
				// several requests below share the single call made here.
				this.verboseLogging = true;
				this.GetEncodeUrl();
				ObjectList ab = new ObjectList();
				// ContentHeaders doubles as the start-part cursor. It is cleared so the first page
				// has no startPartNumber, and ListPartsInternal empties it when no nextPartNumber
				// returns, which ends the loop. Pages of up to 1000 parts are appended to ab
				// without events.
				this.ContentHeaders.Clear();
				do
				{
					this.ListPartsInternal(multipartFileId, 1000, false, ab, this.ContentHeaders);
				} while(this.ContentHeaders.GetLength() > 0);
				TextBuffer ac = new TextBuffer();
				this.BuildApiUrl("b2_finish_large_file", ac);
				this.UpdateDelayClock();
				this.SetupSession.WriteStartObject();
				this.WriteElement("fileId", multipartFileId);
				this.SetupSession.WritePropertyName("partSha1Array");
				this.SetupSession.WriteStartArray();
				Reading ad = null;
				// partSha1Array lists each part's contentSha1, which ParsePartsList keeps in
				// Reading.Unit, in the order the listing returned the parts.
				for(int ae = 0; ae < ab.GetCount(); ae++)
				{
					ad = (Reading)ab.Get(ae);
					this.SetupSession.WriteToken(ad.Unit(), 2);
				}
				this.SetupSession.WriteEndArray();
				this.SetupSession.WriteEndObject();
				this.SendRequest(ac.GetText(), 2, this.SetupSession.GetOutputText());
			}
			finally
			{
				this.verboseLogging = false;
				this.ResetAfterTransfer();
			}
		}
		public string CopyFile(string srcFileId, string destBucketId, string destFileName)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(srcFileId, "SrcFileId must be specified when calling this method.", true);
			this.CheckNotEmptyOrThrow(destFileName, "DestFileName must be specified when calling this method.", true);
			TextBuffer ad = new TextBuffer();
			this.BuildApiUrl("b2_copy_file", ad);
			this.UpdateDelayClock();
			this.SetupSession.WriteStartObject();
			this.WriteElement("sourceFileId", srcFileId);
			this.WriteElementIfPresent("destinationBucketId", destBucketId, 2);
			this.WriteElement("fileName", destFileName);
			this.WriteElementIfPresent("range", this.RangeHeader.GetText(), 2);
			// Metadata is replaced only when SendMetadataOnCopy is on and a content type, a client
			// modified time or info pairs are set; contentType then defaults to b2/x-auto. In
			// every other case metadataDirective is COPY.
			if((this.sendMetadataOnCopy) && ((this.contentType.GetLength() > 0) || (this.clientModifiedTime.GetLength() > 0) || (this.fileInfos.GetCount() > 0)))
			{
				this.WriteElement("metadataDirective", "REPLACE");
				this.WriteElement("contentType", (this.contentType.GetLength() > 0) ? this.contentType.GetText() : "b2/x-auto");
				this.WriteFileInfo("fileInfo", false);
			}
			else
			{
				this.WriteElement("metadataDirective", "COPY");
			}
			this.SetupSession.WriteEndObject();
			this.SendRequest(ad.GetText(), 2, this.SetupSession.GetOutputText());
			// The new file's id is read from /json/fileId in the response and returned.
			this.ApplyConfig("/json/fileId");
			return this.IsLegacyPlatformSecurity();
		}
		public void CopyPart(string srcFileId, string multipartFileId, int destPartNumber)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(srcFileId, "SrcFileId must be specified when calling this method.", true);
			this.CheckNotEmptyOrThrow(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			TextBuffer ad = new TextBuffer();
			this.BuildApiUrl("b2_copy_part", ad);
			this.UpdateDelayClock();
			this.SetupSession.WriteStartObject();
			this.WriteElement("sourceFileId", srcFileId);
			this.WriteElement("largeFileId", multipartFileId);
			// destPartNumber is sent as given. The optional range comes from the same RangeHeader
			// that downloads use.
			this.WriteInt("partNumber", destPartNumber);
			this.WriteElementIfPresent("range", this.RangeHeader.GetText(), 2);
			this.SetupSession.WriteEndObject();
			this.SendRequest(ad.GetText(), 2, this.SetupSession.GetOutputText());
		}
		public string CreateKey(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validDuration)
		{
			this.EnsureAuthorized();
			this.CheckNotEmpty(keyName, "KeyName must be specified when calling this method.");
			this.CheckNotEmpty(capabilities, "Capabilities cannot be empty.");
			// A prefix restriction needs a bucket restriction, but a bucket without a prefix is
			// allowed.
			if((this.GetLength(allowedBucketId) == 0) && (this.GetLength(allowedPrefix) > 0))
			{
				throw new PgpException(202, "A value must be specified for AllowedBucketId in order to specify a value for AllowedPrefix.");
			}
			TextBuffer af = new TextBuffer();
			ValueStack ag = new ValueStack();
			this.BuildApiUrl("b2_create_key", af);
			// capabilities is a comma-separated string split into a JSON array; for example
			// "listFiles,readFiles" becomes two entries.
			ParseValues(capabilities, ",", ag);
			this.UpdateDelayClock();
			this.SetupSession.WriteStartObject();
			this.WriteElement("accountId", this.account.Name());
			this.WriteChildList("capabilities", ag, 2);
			this.WriteElement("keyName", keyName);
			// A duration of 0 or less leaves validDurationInSeconds out of the body.
			if(validDuration > 0)
			{
				this.WriteLong("validDurationInSeconds", validDuration);
			}
			this.WriteElementIfPresent("bucketId", allowedBucketId, 2);
			this.WriteElementIfPresent("namePrefix", allowedPrefix, 2);
			this.SetupSession.WriteEndObject();
			this.SendRequest(af.GetText(), 2, this.SetupSession.GetOutputText());
			// Returns the new key id, a newline, then the key text, both read from the response.
			this.ApplyConfig("/json/applicationKeyId");
			this.ContentHeaders.SetText(this.IsLegacyPlatformSecurity());
			this.ContentHeaders.Append('\n');
			this.ApplyConfig("/json/applicationKey");
			this.ContentHeaders.Add(this.IsLegacyPlatformSecurity());
			return this.ContentHeaders.GetText();
		}
		public string CreateBucket(string bucketName, string bucketType)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketName, "BucketName must be specified when calling this method.", true);
			// An empty type defaults to allPrivate. Info pairs are sent as bucketInfo only when
			// there are some.
			if(this.GetLength(bucketType) == 0)
			{
				bucketType = "allPrivate";
			}
			TextBuffer ac = new TextBuffer();
			this.BuildApiUrl("b2_create_bucket", ac);
			this.UpdateDelayClock();
			this.SetupSession.WriteStartObject();
			this.WriteElement("accountId", this.account.Name());
			this.WriteElement("bucketName", bucketName);
			this.WriteElement("bucketType", bucketType);
			this.WriteFileInfo("bucketInfo", false);
			this.SetupSession.WriteEndObject();
			this.SendRequest(ac.GetText(), 2, this.SetupSession.GetOutputText());
			this.ApplyConfig("/json/bucketId");
			return this.IsLegacyPlatformSecurity();
		}
		public void DeleteKey(string keyId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(keyId, "KeyId must be specified when calling this method.", true);
			TextBuffer ab = new TextBuffer();
			this.BuildApiUrl("b2_delete_key", ab);
			// The key to delete is passed as an applicationKeyId query pair.
			this.AddResponseHeader("applicationKeyId", keyId);
			SendRequest(ab.GetText(), 1, "");
		}
		public void DeleteBucket(string bucketId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			TextBuffer ab = new TextBuffer();
			this.BuildApiUrl("b2_delete_bucket", ab);
			// Both the account id from authorization and the bucket id are sent.
			this.AddResponseHeader("accountId", this.account.Name());
			this.AddResponseHeader("bucketId", bucketId);
			SendRequest(ab.GetText(), 1, "");
		}
		public void CompareIgnoreCase(string bucketId, string fileName)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			this.CheckNotEmptyOrThrow(fileName, "FileName must be specified when calling this method.", true);
			try
			{
				// Removes every version of one exact file name. One GetEncodeUrl call covers all
				// the requests, and the finally block resets the transfer state once.
				this.verboseLogging = true;
				this.GetEncodeUrl();
				ValueStack ac = new ValueStack();
				TextBuffer ad = new TextBuffer();
				// Gathers the matching ids across all pages before anything is deleted.
				this.CollectFileVersionIds(bucketId, fileName, ac);
				this.BuildApiUrl("b2_delete_file_version", ad);
				// One delete request per id, walking from the last collected id to the first. The
				// name and id pairs are added again before each request.
				for(int ae = (ac.Count() - 1); ae >= 0; ae--)
				{
					this.AddResponseHeader("fileName", fileName);
					this.AddResponseHeader("fileId", ac.ItemAsText(ae));
					this.SendRequest(ad.GetText(), 1, "");
				}
			}
			finally
			{
				this.verboseLogging = false;
				this.ResetAfterTransfer();
			}
		}
		public void DeleteFileVersion(string fileId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(fileId, "FileId must be specified when calling this method.", true);
			try
			{
				this.verboseLogging = true;
				this.GetEncodeUrl();
				BookRecord ab = new BookRecord();
				TextBuffer ac = new TextBuffer();
				// The delete call needs the file name as well as the id, so the name is looked up
				// first; Publisher holds fileName.
				this.FetchFileInfo(fileId, ab);
				this.BuildApiUrl("b2_delete_file_version", ac);
				this.AddResponseHeader("fileName", ab.Publisher());
				this.AddResponseHeader("fileId", fileId);
				SendRequest(ac.GetText(), 1, "");
			}
			finally
			{
				this.verboseLogging = false;
				this.ResetAfterTransfer();
			}
		}
		public void DownloadFileByName(string bucketName, string fileName)
		{
			// Without an account token there are four cases. A download token without a URL
			// throws. A URL without a token authorizes if key credentials exist and throws
			// otherwise. Neither one authorizes. Both together use the preset token and URL with
			// no authorization.
			if(this.authToken.GetLength() == 0)
			{
				if((this.downloadAuthToken.GetLength() > 0) && (this.downloadUrl.GetLength() == 0))
				{
					throw new PgpException(202, "The DownloadURL config must be set if the DownloadAuthToken config is set.");
				}
				if((this.downloadAuthToken.GetLength() == 0) && (this.downloadUrl.GetLength() > 0))
				{
					if((this.applicationKeyId.GetLength() == 0) && (this.applicationKey.GetLength() == 0))
					{
						throw new PgpException(202, "The DownloadAuthToken config must be set if the DownloadURL config is set.");
					}
					// Authorization replaces a preset DownloadURL with the one from the response.
					this.Authorize2();
				}
				if((this.downloadAuthToken.GetLength() == 0) && (this.downloadUrl.GetLength() == 0))
				{
					this.Authorize2();
				}
			}
			else if(this.downloadUrl.GetLength() == 0)
			{
				throw new PgpException(202, "The DownloadURL config cannot be empty; call Authorize() or set it manually.");
			}
			this.CheckNotEmptyOrThrow(bucketName, "BucketName must be specified when calling this method.", true);
			this.CheckNotEmptyOrThrow(fileName, "FileName must be specified when calling this method.", true);
			// The URL is downloadUrl + "/file/" + encoded bucket + "/" + encoded name; for example
			// bucket "b" and file "x.txt" give <downloadUrl>/file/b/x.txt.
			TextBuffer ac = new TextBuffer();
			ac.SetText(this.downloadUrl.GetText());
			ac.Add("/file/");
			ac.AppendEncoded(bucketName);
			ac.Append('/');
			ac.AppendEncoded(fileName);
			// authMode 1 makes a token error throw 701 without clearing the account token. A
			// preset download token wins over the account token.
			if(this.downloadAuthToken.GetLength() > 0)
			{
				this.authMode = 1;
			}
			this.DownloadFrom(ac.GetText(), (this.downloadAuthToken.GetLength() > 0) ? this.downloadAuthToken.GetText() : this.authToken.GetText());
		}
		public void DownloadFileById(string fileId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(fileId, "FileId must be specified when calling this method.", true);
			TextBuffer ab = new TextBuffer();
			// Goes through the API URL with fileId in the query and the account token.
			this.BuildApiUrl("b2_download_file_by_id", ab);
			this.AddResponseHeader("fileId", fileId);
			this.DownloadFrom(ab.GetText(), this.authToken.GetText());
		}
		public void RefreshBucket(string bucketId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			TextBuffer ab = new TextBuffer();
			this.BuildApiUrl("b2_list_buckets", ab);
			this.AddResponseHeader("accountId", this.account.Name());
			this.AddResponseHeader("bucketId", bucketId);
			SendRequest(ab.GetText(), 1, "");
			this.ApplyConfig("/json/buckets");
			// An empty result for the given bucket id is reported as not_found.
			if(this.StartTimeoutClock() == 0)
			{
				throw new PgpException(TransferBase.ServerError, "Server Error [not_found]: Bucket not found.");
			}
			// fileInfos and buckets are replaced with this one bucket. Its bucketInfo entries are
			// read and stored in fileInfos even when ListWithMetadata is off.
			this.fileInfos.Clear();
			this.buckets.Clear();
			this.ParseBuckets(true, true);
		}
		public string CompareOrdinalLength(string allowedBucketId, string allowedPrefix, int validityDuration)
		{
			this.EnsureAuthorized();
			this.CheckNotEmpty(allowedBucketId, "AllowedBucketId must be specified when calling this method.");
			this.CheckNotEmpty(allowedPrefix, "AllowedPrefix must be specified when calling this method.");
			// Both the bucket and the prefix must be non-empty, and the duration in seconds must
			// be from 1 to 604800. The returned token comes from /json/authorizationToken.
			if((validityDuration < 1) || (validityDuration > 604800))
			{
				throw new PgpException(202, "ValidityDuration must be a value in the range 1 to 604800, inclusive");
			}
			TextBuffer ad = new TextBuffer();
			this.BuildApiUrl("b2_get_download_authorization", ad);
			this.AddResponseHeader("bucketId", allowedBucketId);
			this.AddResponseHeader("fileNamePrefix", allowedPrefix);
			this.AddResponseIntHeader("validDurationInSeconds", validityDuration);
			SendRequest(ad.GetText(), 1, "");
			this.ApplyConfig("/json/authorizationToken");
			return this.IsLegacyPlatformSecurity();
		}
		public void GetFileInfo(string fileId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(fileId, "FileId must be specified when calling this method.", true);
			BookRecord ab = new BookRecord();
			this.FetchFileInfo(fileId, ab);
			// files and fileInfos end up holding just this file. Its info entries are stored and
			// also reported with the file's bucket and id.
			this.files.Clear();
			this.files.Add(ab);
			this.fileInfos.Clear();
			this.ForwardObject(ab.Genre(), ab.Publisher(), ab.Title(), ab.Flags(), ab.Author(), ab.FirstId(), ab.LastId(), ab.Summary(), ab.Isbn());
			this.ParseFileInfoEntries("/json/fileInfo", ab.Title(), ab.Genre(), this.fileInfos);
		}
		public string HideFile(string bucketId, string fileName)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			this.CheckNotEmptyOrThrow(fileName, "FileName must be specified when calling this method.", true);
			TextBuffer ac = new TextBuffer();
			this.BuildApiUrl("b2_hide_file", ac);
			this.AddResponseHeader("bucketId", bucketId);
			this.AddResponseHeader("fileName", fileName);
			SendRequest(ac.GetText(), 1, "");
			// Returns the fileId carried in the response.
			this.ApplyConfig("/json/fileId");
			return this.IsLegacyPlatformSecurity();
		}
		public void ListKeys()
		{
			this.EnsureAuthorized();
			TextBuffer aa = new TextBuffer();
			this.BuildApiUrl("b2_list_keys", aa);
			this.AddResponseHeader("accountId", this.account.Name());
			// maxKeyCount is sent only when a limit is set, and startApplicationKeyId only when an
			// earlier page left a cursor.
			this.AddResponseIntHeaderIf(!(this.maxAppKeyResults == -1), "maxKeyCount", this.maxAppKeyResults);
			this.AddResponseHeaderIfSet("startApplicationKeyId", this.nextAppKeyId.GetText());
			SendRequest(aa.GetText(), 1, "");
			// Keys accumulate only when AccumulatePages is on and the call continues from a
			// cursor; a first page always starts a fresh list.
			if((!this.AccumulatePages) || (this.nextAppKeyId.GetLength() == 0))
			{
				this.keys.Clear();
			}
			this.ParseKeys();
			// A missing nextApplicationKeyId empties the cursor, so the next call starts from the
			// first key again.
			if(!this.TryGetValue("/json/nextApplicationKeyId", true, this.nextAppKeyId))
			{
				this.nextAppKeyId.Clear();
			}
		}
		public void ListBuckets()
		{
			this.EnsureAuthorized();
			TextBuffer aa = new TextBuffer();
			this.BuildApiUrl("b2_list_buckets", aa);
			this.AddResponseHeader("accountId", this.account.Name());
			// When authorization restricted the key to one bucket, account.Title holds that
			// bucket's id and the listing is filtered to it. The bucket list is always replaced,
			// never accumulated.
			this.AddResponseHeaderIfSet("bucketId", this.account.Title());
			SendRequest(aa.GetText(), 1, "");
			this.buckets.Clear();
			this.ParseBuckets(this.listWithMetadata, false);
		}
		public void ListFileNames2(string bucketId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			// The three public listings differ only in the mode passed here; the cursor handling
			// in ListFilesInternal is shared.
			this.ListFilesInternal(0, bucketId);
		}
		public void ListFileVersions2(string bucketId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			this.ListFilesInternal(2, bucketId);
		}
		public void ListUnfinishedLargeFiles(string bucketId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			this.ListFilesInternal(1, bucketId);
		}
		public void ListParts(string multipartFileId)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			// Uses maxPartResults, fires events and keeps its cursor in startPartNumber, so
			// repeated calls walk the pages.
			this.ListPartsInternal(multipartFileId, this.maxPartResults, true, this.parts, this.startPartNumber);
		}
		public void SendRequest(string httpMethod, string operation, string requestBody)
		{
			// Sends a request to any operation name. The method text is parsed to an action code,
			// and only codes 1, 2 and 3 pass; the message names GET, HEAD and POST. Unlike the
			// named operations, this does not call EnsureAuthorized.
			int ad = this.ParseHttpAction(httpMethod, 1);
			if((ad != 1) && (ad != 3) && (ad != 2))
			{
				throw new PgpException(202, "HttpMethod must be GET, HEAD, or POST.");
			}
			this.CheckNotEmpty(operation, "Operation must be specified when calling this method.");
			TextBuffer ae = new TextBuffer();
			this.BuildApiUrl(operation, ae);
			this.StartTransferInternal(false, -1, false);
			this.SendRequestInternal(ae.GetText(), ad, requestBody, false);
			// Response bytes go into body. When GetAbsoluteTimeout returns true, the response text
			// is also handed to HandleResponseBody.
			this.FinishTransfer(this.body, false);
			if(base.GetAbsoluteTimeout())
			{
				TextBuffer af = new TextBuffer();
				this.ReadResponseText(af);
				this.HandleResponseBody(af);
			}
		}
		public string AddRequestHeader(string bucketId, string fileName)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			this.CheckNotEmptyOrThrow(fileName, "FileName must be specified when calling this method.", true);
			TextBuffer ac = new TextBuffer();
			// Starts a large file and returns its id. UploadLargeFile calls this when no large
			// file id is stored; content type defaults to b2/x-auto.
			this.BuildApiUrl("b2_start_large_file", ac);
			this.UpdateDelayClock();
			this.SetupSession.WriteStartObject();
			this.WriteElement("bucketId", bucketId);
			this.WriteElement("fileName", fileName);
			this.WriteElement("contentType", (this.contentType.GetLength() > 0) ? this.contentType.GetText() : "b2/x-auto");
			this.WriteFileInfo("fileInfo", false);
			this.SetupSession.WriteEndObject();
			this.SendRequest(ac.GetText(), 2, this.SetupSession.GetOutputText());
			this.ApplyConfig("/json/fileId");
			return this.IsLegacyPlatformSecurity();
		}
		public void UpdateBucket(string bucketId, string bucketType, bool sendBucketInfo)
		{
			// With no new type and no info to send, the call returns before authorizing or sending
			// anything.
			if((this.GetLength(bucketType) == 0) && (!sendBucketInfo))
			{
				return;
			}
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			TextBuffer ad = new TextBuffer();
			this.BuildApiUrl("b2_update_bucket", ad);
			this.UpdateDelayClock();
			this.SetupSession.WriteStartObject();
			this.WriteElement("accountId", this.account.Name());
			this.WriteElement("bucketId", bucketId);
			this.WriteElementIfPresent("bucketType", bucketType, 2);
			if(sendBucketInfo)
			{
				// writeIfEmpty true makes an empty fileInfos send an empty bucketInfo object.
				this.WriteFileInfo("bucketInfo", true);
			}
			if(this.ifRevision.GetLength() > 0)
			{
				// The IfRevision text is parsed as a long and sent as ifRevisionIs.
				this.WriteLong("ifRevisionIs", this.ifRevision.ToLong());
			}
			this.SetupSession.WriteEndObject();
			this.SendRequest(ad.GetText(), 2, this.SetupSession.GetOutputText());
		}
		public string UploadFile(string bucketId, string fileName)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(bucketId, "BucketId must be specified when calling this method.", true);
			this.CheckNotEmptyOrThrow(fileName, "FileName must be specified when calling this method.", true);
			// With a limit set, the upload length is measured first, and anything above the limit
			// goes through UploadLargeFile. For example, a limit of 200000000 sends a
			// 300000000-byte source down the multipart path, while a length equal to the limit
			// stays a simple upload.
			if(this.simpleUploadLimit != -1)
			{
				this.GetRequestUrl();
				long ac = this.GetUploadLength(this.body);
				if(ac > this.simpleUploadLimit)
				{
					return this.UploadLargeFile(bucketId, fileName, ac);
				}
			}
			try
			{
				this.verboseLogging = true;
				this.GetEncodeUrl();
				TextBuffer ad = new TextBuffer();
				TextBuffer ae = new TextBuffer();
				TextBuffer af = new TextBuffer();
				// Fetches a per-bucket upload URL and token into ad and ae; the upload uses these
				// instead of the API URL and the account token.
				this.GetUploadUrl(bucketId, false, ad, ae);
				af.AppendEncoded(fileName);
				((TransferBase)this).AddRequestHeader("X-Bz-File-Name", af.GetText());
				// An unset content type becomes b2/x-auto. The client modified time goes through
				// AddRequestHeaderIfValid.
				base.SetContentType((this.contentType.GetLength() > 0) ? this.contentType.GetText() : "b2/x-auto");
				this.AddRequestHeaderIfValid("X-Bz-Info-src_last_modified_millis", this.clientModifiedTime.GetText());
				NamePair ag = null;
				for(int ah = 0; ah < this.fileInfos.GetCount(); ah++)
				{
					ag = (NamePair)this.fileInfos.Get(ah);
					// Each info pair becomes an X-Bz-Info-<name> header, with its value written
					// through AddUrlEncoded, as the file name is.
					this.ContentHeaders.SetText("X-Bz-Info-");
					this.ContentHeaders.Add(ag.FirstName());
					af.Clear();
					af.AppendEncoded(ag.LastName());
					((TransferBase)this).AddRequestHeader(this.ContentHeaders.GetText(), af.GetText());
				}
				// authMode 2 makes a token error on this request throw 702.
				this.authMode = 2;
				this.UploadContent(ad.GetText(), ae.GetText(), true);
			}
			finally
			{
				this.verboseLogging = false;
				this.ResetAfterTransfer();
			}
			// The fileId is read after the finally block has reset the transfer state.
			this.ApplyConfig("/json/fileId");
			return this.IsLegacyPlatformSecurity();
		}
		public void UploadPart(string multipartFileId, int uploadPartNumber)
		{
			this.EnsureAuthorized();
			this.CheckNotEmptyOrThrow(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			try
			{
				this.verboseLogging = true;
				this.GetEncodeUrl();
				TextBuffer ac = new TextBuffer();
				TextBuffer ad = new TextBuffer();
				// Uploads the whole current source as one part through a freshly fetched part URL.
				// It never encrypts and leaves partNumber and the resumable state unchanged.
				this.GetUploadUrl(multipartFileId, true, ac, ad);
				this.AddRequestIntHeader("X-Bz-Part-Number", uploadPartNumber);
				this.authMode = 2;
				this.UploadContent(ac.GetText(), ad.GetText(), false);
			}
			finally
			{
				this.verboseLogging = false;
				this.ResetAfterTransfer();
			}
		}
		/// <summary>
		/// writeIfEmpty set forces the object to be written even when it is empty. UpdateBucket relies on
		/// this to send an empty bucketInfo. src_last_modified_millis is added only to an object
		/// named fileInfo, never to bucketInfo.
		/// </summary>
		private void WriteFileInfo(string propertyName, bool writeIfEmpty)
		{
			bool ac = ((this.CompareOrdinal("fileInfo", propertyName) == 0) && (this.clientModifiedTime.GetLength() > 0));
			if((!writeIfEmpty) && (this.fileInfos.GetCount() == 0) && (!ac))
			{
				return;
			}
			this.SetupSession.WritePropertyName(propertyName);
			SetupSession.WriteStartObject();
			if(ac)
			{
				this.WriteElement("src_last_modified_millis", this.clientModifiedTime.GetText());
			}
			NamePair ad = null;
			for(int ae = 0; ae < this.fileInfos.GetCount(); ae++)
			{
				ad = (NamePair)this.fileInfos.Get(ae);
				this.WriteElement(ad.FirstName(), ad.LastName());
			}
			SetupSession.WriteEndObject();
		}
		private void EnsureAuthorized()
		{
			// HandleErrorBody clears the token after an auth error in mode 0, so the next
			// operation authorizes again.
			if(this.authToken.GetLength() == 0)
			{
				this.Authorize2();
			}
		}
		private void BuildApiUrl(string operation, TextBuffer requestUrl)
		{
			// For example, operation b2_list_buckets gives <apiUrl>/b2api/v2/b2_list_buckets; an
			// empty apiUrl leaves only the path.
			requestUrl.SetText(this.apiUrl.GetText());
			requestUrl.Add("/b2api/");
			requestUrl.Add("v2");
			requestUrl.Append('/');
			requestUrl.Add(operation);
		}
		private void DownloadFrom(string requestUrl, string token)
		{
			// A Range header built from RangeHeader is added only when valid.
			this.BuildRangeHeader(this.ContentHeaders);
			this.AddRequestHeaderIfValid("Range", this.ContentHeaders.GetText());
			try
			{
				this.ResumeIfNeeded(true);
				this.StartDownload(true);
				this.SetAuthorizationHeader(token);
				SendRequestInternal(requestUrl, 1, "", false);
			}
			finally
			{
				// GetPath runs even when the request throws; FinishTransfer moves the data into
				// body only when the request succeeded.
				this.GetPath();
			}
			this.FinishTransfer(this.body, true);
		}
		protected internal bool FileExists(string bucketName, string fileName)
		{
			TextBuffer ac = new TextBuffer();
			ac.SetText(this.downloadUrl.GetText());
			ac.Add("/file/");
			ac.AppendEncoded(bucketName);
			ac.Append('/');
			ac.AppendEncoded(fileName);
			// Any PgpException, not only a missing file, yields false.
			try
			{
				this.SendRequest(ac.GetText(), 3, "");
				return true;
			}
			catch(PgpException)
			{
			}
			return false;
		}
		private void ComputeSha1(string filePath, ByteBuffer3 chunk, TextBuffer hash)
		{
			// The source is picked in this order: the chunk, filePath (the encrypted temp file),
			// the downloadTarget stream, the path from GetCharsetModeValue when LocalPath2 is set,
			// and finally the in-memory body.
			this.sha1Hasher.ResetHash();
			this.sha1Hasher.SetUsePlatformHash(this.UsePlatformHash);
			this.sha1Hasher.SetHashId(0);
			// Keeps the stream open after hashing so the same data can still be uploaded.
			this.sha1Hasher.ApplyConfig("CloseInputStreamAfterProcessing=False");
			long ad = -1;
			if(chunk != null)
			{
				this.sha1Hasher.SetHashValue(chunk.GetBytes());
			}
			else if(this.GetLength(filePath) > 0)
			{
				this.sha1Hasher.SetFilePath(filePath);
			}
			else if(this.downloadTarget != null)
			{
				// The stream position is saved here and restored by SeekUploadStream after
				// hashing; for the other sources ad stays -1.
				ad = this.GetUploadStreamPosition();
				this.sha1Hasher.SetInputSource(this.downloadTarget);
			}
			else if(this.LocalPath2.Length() > 0)
			{
				this.sha1Hasher.SetFilePath(((TransferBase)this).GetCharsetModeValue());
			}
			else
			{
				this.sha1Hasher.SetHashValue(this.body.GetBytes());
			}
			sha1Hasher.ProcessInput();
			SeekUploadStream(ad);
			// The result is written into hash with SetBytes and trimmed at the start.
			hash.SetBytes(this.sha1Hasher.GetFinalResult());
			hash.TrimStart();
		}
		private void FetchFileInfo(string fileId, BookRecord record)
		{
			TextBuffer ac = new TextBuffer();
			this.BuildApiUrl("b2_get_file_info", ac);
			this.AddResponseHeader("fileId", fileId);
			SendRequest(ac.GetText(), 1, "");
			// Fills record from the response root using the same mapping as the file listings.
			this.ParseFileRecord("/json", record);
		}
		private void ListFilesInternal(int listMode, string bucketId)
		{
			TextBuffer ac = new TextBuffer();
			// ad is true when this call continues the previous listing: the mode must repeat, and
			// a cursor must be present (nextFileName for versions, or startFileName in any mode).
			bool ad = ((this.lastListMode == listMode) && (((listMode == 2) && (this.nextFileName.GetLength() > 0)) || (this.startFileName.GetLength() > 0)));
			// The prefix allowed by authorization becomes the default when none is set, and it
			// stays in namePrefix afterwards.
			if((this.GetLength(this.account.Code()) > 0) && (this.namePrefix.GetLength() == 0))
			{
				this.namePrefix.SetText(this.account.Code());
			}
			this.AddResponseHeader("bucketId", bucketId);
			// The unfinished-file listing names this parameter namePrefix; the other listings use
			// prefix.
			this.AddResponseHeaderIfSet((listMode == 1) ? "namePrefix" : "prefix", this.namePrefix.GetText());
			switch(listMode)
			{
			case 0:
				this.BuildApiUrl("b2_list_file_names", ac);
				this.AddResponseHeaderIfSet("delimiter", this.delimiter.GetText());
				this.AddResponseIntHeaderIf(!(this.maxResults == -1), "maxFileCount", this.maxResults);
				if(ad)
				{
					AddResponseHeader("startFileName", startFileName.GetText());
				}
				break;
			case 1:
				this.BuildApiUrl("b2_list_unfinished_large_files", ac);
				if(ad)
				{
					this.AddResponseHeader("startFileId", this.startFileName.GetText());
				}
				break;
			case 2:
				this.BuildApiUrl("b2_list_file_versions", ac);
				this.AddResponseHeaderIfSet("delimiter", this.delimiter.GetText());
				this.AddResponseIntHeaderIf(!(this.maxResults == -1), "maxFileCount", this.maxResults);
				if(ad)
				{
					// The versions cursor is a name, optionally followed by the separator and an
					// id. For example "a.txt<#[|]#>4_z" sends startFileName a.txt and startFileId
					// 4_z, while "a.txt" alone sends only the name.
					ValueStack ae = new ValueStack();
					ParseValues(this.nextFileName.GetText(), "<#[|]#>", ae);
					this.AddResponseHeader("startFileName", ae.ItemAsText(0));
					this.AddResponseHeaderIf(ae.Count() == 2, "startFileId", ae.ItemAsText(1));
				}
				break;
			}
			SendRequest(ac.GetText(), 1, "");
			// files are kept only when accumulating pages and continuing in the same mode; a new
			// or switched listing starts empty.
			if((!this.AccumulatePages) || (this.lastListMode != listMode) || (!ad))
			{
				this.files.Clear();
			}
			this.ParseFiles();
			// Cursors are refreshed from the response, and a missing next value clears them to
			// mark the last page.
			switch(listMode)
			{
			case 0:
				if(!this.TryGetValue("/json/nextFileName", true, this.startFileName))
				{
					this.startFileName.Clear();
				}
				break;
			case 1:
				if(!this.TryGetValue("/json/nextFileId", true, this.startFileName))
				{
					this.startFileName.Clear();
				}
				break;
			case 2:
				if(this.TryGetValue("/json/nextFileName", true, this.nextFileName))
				{
					// nextFileId is appended only when present and not null.
					if(this.ParseIntLenient("/json/nextFileId") && !this.IsNull())
					{
						this.nextFileName.Add("<#[|]#>");
						this.nextFileName.Add(this.IsLegacyPlatformSecurity());
					}
				}
				else
				{
					this.nextFileName.Clear();
				}
				break;
			}
			// Recorded last, so a failed request leaves the previous mode in place.
			this.lastListMode = listMode;
		}
		/// <summary>
		/// The version listing matches by prefix, so it can return other names that start with fileName.
		/// Only IDs whose file name equals fileName exactly are kept.
		/// </summary>
		private void CollectFileVersionIds(string bucketId, string fileName, ValueStack fileIds)
		{
			TextBuffer ad = new TextBuffer();
			TextBuffer ae = new TextBuffer();
			TextBuffer af = new TextBuffer();
			this.BuildApiUrl("b2_list_file_versions", ad);
			do
			{
				this.AddResponseHeader("bucketId", bucketId);
				// Each pass asks for up to 10000 versions. All pairs are added again on every
				// pass.
				this.AddResponseIntHeader("maxFileCount", 10000);
				this.AddResponseHeader("prefix", fileName);
				this.AddResponseHeaderIfSet("startFileName", ae.GetText());
				this.AddResponseHeaderIfSet("startFileId", af.GetText());
				this.SendRequest(ad.GetText(), 1, "");
				this.ApplyConfig("/json/files");
				int ag = this.StartTimeoutClock();
				// Paging continues until both nextFileName and nextFileId are missing; either one
				// alone keeps the loop going.
				for(int ah = 1; ah <= ag; ah++)
				{
					this.WriteIndexedSegment("/json/files", ah, "/fileName");
					if(this.CompareOrdinal(fileName, this.IsLegacyPlatformSecurity()) == 0)
					{
						this.WriteIndexedSegment("/json/files", ah, "/fileId");
						fileIds.PushString(this.IsLegacyPlatformSecurity());
					}
				}
				if(!this.TryGetValue("/json/nextFileName", true, ae))
				{
					ae.Clear();
				}
				if(!this.TryGetValue("/json/nextFileId", true, af))
				{
					af.Clear();
				}
			} while((ae.GetLength() > 0) || (af.GetLength() > 0));
		}
		private void ListPartsInternal(string fileId, int maxCount, bool fireEvents, ObjectList partList, TextBuffer startPart)
		{
			TextBuffer af = new TextBuffer();
			this.BuildApiUrl("b2_list_parts", af);
			this.AddResponseHeader("fileId", fileId);
			// startPartNumber is sent as an integer only when the cursor is non-empty, and
			// maxPartCount only when maxCount is not -1.
			this.AddResponseIntHeaderIf((startPart.GetLength() > 0), "startPartNumber", startPart.ToInt());
			this.AddResponseIntHeaderIf(!(maxCount == -1), "maxPartCount", maxCount);
			this.SendRequest(af.GetText(), 1, "");
			// && binds tighter than ||. The list is cleared when this is the first page (no start
			// part number), or when a public listing is not accumulating pages. With fireEvents false, as
			// FinishLargeFile passes, the list is cleared only on the first page, so every later
			// page is appended.
			if((fireEvents) && (!this.AccumulatePages) || (startPart.GetLength() == 0))
			{
				partList.Clear();
			}
			this.ParsePartsList(fireEvents, partList);
			// A missing nextPartNumber empties startPart. FinishLargeFile uses that empty value to end
			// its paging loop.
			if(!this.TryGetValue("/json/nextPartNumber", true, startPart))
			{
				startPart.Clear();
			}
		}
		private void ParseAuthorizeResponse()
		{
			// Both URLs are required. If either is missing, authorization fails before anything
			// else is read.
			if((!this.TryReadValue("/json/apiUrl", this.apiUrl)) || (!this.TryReadValue("/json/downloadUrl", this.downloadUrl)))
			{
				throw new PgpException(TransferBase.ServerError, "The server's response did not include the required information.");
			}
			// account fields: Name holds the account id, Title the allowed bucket id, Path its
			// name, Code the allowed prefix, Label the token, Note the comma-joined capabilities,
			// FirstIndex the minimum part size and LastIndex the recommended size. Null
			// restrictions are skipped.
			if(this.ParseIntLenient("/json/accountId"))
			{
				this.account.SetName(this.IsLegacyPlatformSecurity());
			}
			if(this.ParseIntLenient("/json/allowed/bucketId") && !this.IsNull())
			{
				this.account.SetTitle(this.IsLegacyPlatformSecurity());
			}
			if(this.ParseIntLenient("/json/allowed/bucketName") && !this.IsNull())
			{
				this.account.SetPath(this.IsLegacyPlatformSecurity());
			}
			if(this.ParseIntLenient("/json/allowed/namePrefix") && !this.IsNull())
			{
				this.account.SetCode(this.IsLegacyPlatformSecurity());
			}
			if(this.ParseIntLenient("/json/authorizationToken"))
			{
				this.account.SetLabel(this.IsLegacyPlatformSecurity());
				this.authToken.SetText(this.IsLegacyPlatformSecurity());
			}
			if(this.ParseIntLenient("/json/allowed/capabilities"))
			{
				ValueStack aa = new ValueStack();
				CollectChildTexts(aa);
				JoinValues(aa, ",", ContentHeaders);
				account.SetNote(this.ContentHeaders.GetText());
			}
			if(this.ParseIntLenient("/json/absoluteMinimumPartSize"))
			{
				this.account.SetFirstIndex(this.GetLongValue());
			}
			if(this.ParseIntLenient("/json/recommendedPartSize"))
			{
				long ab = this.GetLongValue();
				this.account.SetLastIndex(ab);
				// The server's part size is used only when no FragmentSize is set or the
				// credentials changed, so a user-set FragmentSize and SimpleUploadLimit survive
				// re-authorization. For example, a recommended size of 100000000 gives
				// FragmentSize 100000000 and a limit of 200000000; a size above int.MaxValue
				// clamps FragmentSize but still doubles the full value for the limit.
				if((this.FragmentSize == -1) || (this.credentialsChanged))
				{
					this.FragmentSize = (ab > 2147483647) ? 2147483647 : (int)ab;
					this.simpleUploadLimit = (2 * ab);
					this.credentialsChanged = false;
				}
			}
		}
		private void ParseKeys()
		{
			ValueStack aa = new ValueStack();
			this.ApplyConfig("/json/keys");
			TextBuffer ab = new TextBuffer();
			int ac = this.StartTimeoutClock();
			AddressRecord ad = null;
			// Each entry becomes an AddressRecord: Street holds bucketId, City namePrefix, Region
			// the joined capabilities, Sequence expirationTimestamp, Postal applicationKeyId and
			// Country keyName. It is appended and reported. This method never clears keys;
			// ListKeys decides that.
			for(int ae = 1; ae <= ac; ae++)
			{
				this.SetIndexedPath("/json/keys", ae);
				ab.SetText(this.GetCharsetModeValue());
				ad = new AddressRecord();
				if(this.ExistsAt(ab.GetText(), "/bucketId"))
				{
					ad.SetStreet(this.IsLegacyPlatformSecurity());
				}
				if(this.ExistsAt(ab.GetText(), "/namePrefix"))
				{
					ad.SetCity(this.IsLegacyPlatformSecurity());
				}
				if(this.ExistsAt(ab.GetText(), "/capabilities"))
				{
					CollectChildTexts(aa);
					JoinValues(aa, ",", ContentHeaders);
					ad.SetRegion(ContentHeaders.GetText());
				}
				if(this.ExistsAt(ab.GetText(), "/expirationTimestamp"))
				{
					ad.SetSequence(this.GetLongValue());
				}
				if(this.ExistsAt(ab.GetText(), "/applicationKeyId"))
				{
					ad.SetPostal(this.IsLegacyPlatformSecurity());
				}
				if(this.ExistsAt(ab.GetText(), "/keyName"))
				{
					ad.SetCountry(this.IsLegacyPlatformSecurity());
				}
				this.keys.Add(ad);
				this.ReportBucketEvent(ad.Postal(), ad.Country(), ad.Region(), ad.Street(), ad.City(), ad.Sequence());
			}
		}
		private void ParseBuckets(bool withMetadata, bool storeInfo)
		{
			this.ApplyConfig("/json/buckets");
			TextBuffer ac = new TextBuffer();
			int ad = this.StartTimeoutClock();
			Contact ae = null;
			// Each bucket becomes a Contact: Name holds bucketId, Email bucketType, Phone
			// bucketName and Rank revision. It is appended and reported before its info entries.
			for(int af = 1; af <= ad; af++)
			{
				this.SetIndexedPath("/json/buckets", af);
				ac.SetText(this.GetCharsetModeValue());
				ae = new Contact();
				if(this.ExistsAt(ac.GetText(), "/bucketId"))
				{
					ae.SetName(this.IsLegacyPlatformSecurity());
				}
				if(this.ExistsAt(ac.GetText(), "/bucketType"))
				{
					ae.SetEmail(this.IsLegacyPlatformSecurity());
				}
				if(this.ExistsAt(ac.GetText(), "/bucketName"))
				{
					ae.SetPhone(this.IsLegacyPlatformSecurity());
				}
				if(this.ExistsAt(ac.GetText(), "/revision"))
				{
					ae.SetRank(this.GetLongValue());
				}
				this.buckets.Add(ae);
				this.ForwardBucket(ae.Name(), ae.Phone(), ae.Email(), ae.Rank());
				// Info entries are read only when metadata was requested and the object has
				// entries. storeInfo decides whether they are also kept in fileInfos or only reported.
				if(withMetadata && this.ExistsAt(ac.GetText(), "/bucketInfo") && (this.StartTimeoutClock() > 0))
				{
					ac.SetText(this.GetCharsetModeValue());
					this.ParseFileInfoEntries(ac.GetText(), ae.Name(), "", storeInfo ? this.fileInfos : null);
				}
			}
		}
		private void ParseFiles()
		{
			this.ApplyConfig("/json/files");
			TextBuffer aa = new TextBuffer();
			int ab = this.StartTimeoutClock();
			BookRecord ac = null;
			// Each file is parsed, appended and reported. With ListWithMetadata on, its fileInfo
			// entries are reported with the file's bucket and id but not stored, because the list
			// passed is null.
			for(int ad = 1; ad <= ab; ad++)
			{
				this.SetIndexedPath("/json/files", ad);
				aa.SetText(this.GetCharsetModeValue());
				ac = new BookRecord();
				this.ParseFileRecord(aa.GetText(), ac);
				this.files.Add(ac);
				this.ForwardObject(ac.Genre(), ac.Publisher(), ac.Title(), ac.Flags(), ac.Author(), ac.FirstId(), ac.LastId(), ac.Summary(), ac.Isbn());
				if(this.listWithMetadata && this.ExistsAt(aa.GetText(), "/fileInfo") && (this.StartTimeoutClock() > 0))
				{
					aa.SetText(this.GetCharsetModeValue());
					this.ParseFileInfoEntries(aa.GetText(), ac.Title(), ac.Genre(), null);
				}
			}
		}
		private void ParseFileRecord(string jsonPath, BookRecord record)
		{
			// Mapping: Title holds bucketId, Author contentType, FirstId uploadTimestamp, Genre
			// fileId, Summary action, Language contentMd5, LastId src_last_modified_millis,
			// Publisher fileName, Isbn contentSha1 and Flags contentLength. Null values are
			// skipped where checked.
			if(this.ExistsAt(jsonPath, "/bucketId"))
			{
				record.SetTitle(this.IsLegacyPlatformSecurity());
			}
			if(this.ExistsAt(jsonPath, "/contentType") && !this.IsNull())
			{
				record.SetAuthor(this.IsLegacyPlatformSecurity());
			}
			if(this.ExistsAt(jsonPath, "/uploadTimestamp"))
			{
				record.SetFirstId(this.GetLongValue());
			}
			if(this.ExistsAt(jsonPath, "/fileId") && !this.IsNull())
			{
				record.SetGenre(this.IsLegacyPlatformSecurity());
			}
			if(this.ExistsAt(jsonPath, "/action"))
			{
				record.SetSummary(this.IsLegacyPlatformSecurity());
			}
			if(this.ExistsAt(jsonPath, "/contentMd5") && !this.IsNull())
			{
				record.SetLanguage(this.IsLegacyPlatformSecurity());
			}
			if(this.ExistsAt(jsonPath, "/fileInfo/src_last_modified_millis") && !this.IsNull())
			{
				record.SetLastId(this.GetLongValue());
			}
			if(this.ExistsAt(jsonPath, "/fileName"))
			{
				record.SetPublisher(this.IsLegacyPlatformSecurity());
			}
			// A contentSha1 of "none", in any letter case, leaves Isbn unset.
			if(this.ExistsAt(jsonPath, "/contentSha1") && !this.IsNull() && (((SecurityProvider)this).CompareIgnoreCase("none", this.IsLegacyPlatformSecurity()) != 0))
			{
				record.SetIsbn(this.IsLegacyPlatformSecurity());
			}
			if(this.ExistsAt(jsonPath, "/contentLength"))
			{
				record.SetFlags(this.GetLongValue());
			}
		}
		private void ParseFileInfoEntries(string jsonPath, string bucketId, string fileId, ObjectList infoList)
		{
			// Events fire only when bucketId is non-empty, and pairs are stored only when infoList
			// is given.
			bool ae = (this.GetLength(bucketId) > 0);
			this.ApplyConfig(jsonPath);
			int af = this.StartTimeoutClock();
			NamePair ag = null;
			for(int ah = 1; ah <= af; ah++)
			{
				this.SetIndexedPath(jsonPath, ah);
				if(infoList != null)
				{
					ag = new NamePair();
					// The entry's name comes from GetRecordFile and its value from
					// IsLegacyPlatformSecurity at the indexed path.
					ag.SetFirstName(base.GetRecordFile());
					ag.SetLastName(this.IsLegacyPlatformSecurity());
					infoList.Add(ag);
				}
				if(ae)
				{
					this.ReportObjectEvent(bucketId, fileId, base.GetRecordFile(), this.IsLegacyPlatformSecurity());
				}
			}
		}
		private void ParsePartsList(bool fireEvents, ObjectList partList)
		{
			this.ApplyConfig("/json/parts");
			TextBuffer ac = new TextBuffer();
			int ad = this.StartTimeoutClock();
			Reading ae = null;
			// Each part becomes a Reading: Timestamp holds uploadTimestamp, Label contentMd5, Code
			// partNumber, Unit contentSha1 and Offset contentLength. Events fire only with
			// fireEvents.
			for(int af = 1; af <= ad; af++)
			{
				this.SetIndexedPath("/json/parts", af);
				ac.SetText(this.GetCharsetModeValue());
				ae = new Reading();
				if(this.ExistsAt(ac.GetText(), "/uploadTimestamp"))
				{
					ae.SetTimestamp(this.GetLongValue());
				}
				if(this.ExistsAt(ac.GetText(), "/contentMd5") && !this.IsNull())
				{
					ae.SetLabel(this.IsLegacyPlatformSecurity());
				}
				if(this.ExistsAt(ac.GetText(), "/partNumber"))
				{
					ae.SetCode(this.GetIntValue());
				}
				if(this.ExistsAt(ac.GetText(), "/contentSha1"))
				{
					ae.SetUnit(this.IsLegacyPlatformSecurity());
				}
				if(this.ExistsAt(ac.GetText(), "/contentLength"))
				{
					ae.SetOffset(this.GetLongValue());
				}
				partList.Add(ae);
				if(fireEvents)
				{
					this.ReportDeletion(ae.Code(), ae.Label(), ae.Offset(), ae.Timestamp(), ae.Unit());
				}
			}
		}
		private void GetUploadUrl(string targetId, bool forPart, TextBuffer uploadUrl, TextBuffer uploadToken)
		{
			// Parts need the large file id as fileId, and whole files need the bucket id.
			this.BuildApiUrl(forPart ? "b2_get_upload_part_url" : "b2_get_upload_url", uploadUrl);
			this.AddResponseHeader(forPart ? "fileId" : "bucketId", targetId);
			this.SendRequest(uploadUrl.GetText(), 1, "");
			// uploadUrl first holds the operation URL and is then overwritten with the upload URL
			// from the response; uploadToken receives the matching token.
			this.ApplyConfig("/json/uploadUrl");
			uploadUrl.SetText(this.IsLegacyPlatformSecurity());
			this.ApplyConfig("/json/authorizationToken");
			uploadToken.SetText(this.IsLegacyPlatformSecurity());
		}
		private string UploadLargeFile(string bucketId, string fileName, long length)
		{
			TextBuffer ad = new TextBuffer();
			bool ae = false;
			try
			{
				this.verboseLogging = true;
				this.GetEncodeUrl();
				// A stored large file id, left by an earlier interrupted run or set through
				// SetResumableUploadState, is reused. Only when none is stored is a new large file
				// started at part 1.
				if(!(this.largeFileId.GetLength() > 0))
				{
					this.largeFileId.SetText(this.AddRequestHeader(bucketId, fileName));
					this.partNumber = 1;
				}
				// StartByte counts bytes already uploaded. When it already reaches length, no part
				// is sent and the file is only finished.
				if(this.StartByte < length)
				{
					if((length > 0) || (this.downloadTarget != null))
					{
						// With encryption input configured, the source is first encrypted into a
						// temp file, and length becomes that file's size. The finally block
						// deletes the temp file.
						if(this.HasEncryptionInput())
						{
							this.GetTempPathFile(ad);
							this.EncryptOrDecrypt(ad.GetText(), true, this.body, this.downloadTarget);
							ae = true;
							length = this.GetRemoteFileSize(ad.GetText());
						}
					}
					// A part URL and token restored from saved state are reused; if either is
					// missing, a new pair is fetched.
					if((this.uploadPartUrl.GetLength() == 0) || (this.uploadPartAuthToken.GetLength() == 0))
					{
						GetUploadUrl(this.largeFileId.GetText(), true, this.uploadPartUrl, this.uploadPartAuthToken);
					}
					// Chunks are uploaded through OnChunkTransferred, which advances StartByte and
					// partNumber after each part.
					this.ProcessTransfer(length, this.body, ad.GetText());
				}
				this.FinishLargeFile(this.largeFileId.GetText());
				// The id is copied after FinishLargeFile, which uses ContentHeaders as its cursor,
				// and before the state is cleared, so it can still be returned.
				this.ContentHeaders.SetText(this.largeFileId.GetText());
				// Clearing this state makes GetResumableUploadState return "" again. If anything
				// above throws, the state is kept for a later resume.
				this.StartByte = 0;
				this.partNumber = 0;
				this.uploadPartUrl.Clear();
				this.uploadPartAuthToken.Clear();
				this.largeFileId.Clear();
				return this.ContentHeaders.GetText();
			}
			finally
			{
				this.verboseLogging = false;
				if(ae)
				{
					this.DeleteLocalFile(ad.GetText());
				}
				this.ResetAfterTransfer();
			}
		}
		private void UploadContent(string requestUrl, string token, bool encryptIfNeeded)
		{
			this.GetRequestUrl();
			TextBuffer ad = new TextBuffer();
			bool ae = false;
			// For example, a 1000-byte body that encrypts to a 1024-byte temp file reports 1024.
			long af = this.GetUploadLength(this.body);
			if(encryptIfNeeded)
			{
				if((af > 0) || (this.downloadTarget != null))
				{
					if(this.HasEncryptionInput())
					{
						this.GetTempPathFile(ad);
						this.EncryptOrDecrypt(ad.GetText(), true, this.body, this.downloadTarget);
						ae = true;
						af = this.GetRemoteFileSize(ad.GetText());
					}
				}
			}
			try
			{
				this.EnterProgress(af);
				// The hash covers the temp file when one was made. With an empty path, ComputeSha1
				// falls back to the other sources.
				this.ComputeSha1(ad.GetText(), null, this.ContentHeaders);
				((TransferBase)this).AddRequestHeader("X-Bz-Content-Sha1", this.ContentHeaders.GetText());
				this.SetAuthorizationHeader(token);
				// When TryDeleteRemote returns true for the temp path, the in-memory body is sent
				// with SendBytes; otherwise SendRequest sends with an empty body.
				if(this.TryDeleteRemote(ad.GetText()))
				{
					this.SendBytes(requestUrl, 2, this.body.GetBytes(), this.body.GetLength(), true);
				}
				else
				{
					this.SendRequest(requestUrl, 2, "");
				}
			}
			finally
			{
				this.GetRequestRecordingText();
				if(ae)
				{
					this.DeleteLocalFile(ad.GetText());
				}
			}
		}
		protected internal override void OnChunkTransferred(ByteBuffer3 chunk, long totalLength)
		{
			TextBuffer ac = new TextBuffer();
			try
			{
				this.ComputeSha1("", chunk, ac);
				this.UploadChunk(chunk, ac.GetText());
				return;
			}
			catch(PgpException ad)
			{
				// On 702 (a bad or expired part token, or a busy service) the part is retried
				// once. retryingPart keeps the base transfer state through the reset, a new part
				// URL and token are fetched, and the same chunk and hash are sent again. A second
				// failure, or any other code, propagates.
				if(ad.GetErrorCode() == 702)
				{
					this.retryingPart = true;
					this.ResetAfterTransfer();
					GetUploadUrl(this.largeFileId.GetText(), true, this.uploadPartUrl, this.uploadPartAuthToken);
					this.UploadChunk(chunk, ac.GetText());
				}
				else
				{
					throw;
				}
				return;
			}
			finally
			{
				// retryingPart is cleared before the last reset, so that reset is a full one.
				this.retryingPart = false;
				this.ResetAfterTransfer();
			}
		}
		private void UploadChunk(ByteBuffer3 chunk, string sha1)
		{
			// authMode 3 makes a token error clear the part URL and token in HandleErrorBody.
			this.authMode = 3;
			this.SetAuthorizationHeader(this.uploadPartAuthToken.GetText());
			this.AddRequestIntHeader("X-Bz-Part-Number", this.partNumber);
			((TransferBase)this).AddRequestHeader("X-Bz-Content-Sha1", sha1);
			this.SendBytes(this.uploadPartUrl.GetText(), 2, chunk.GetBytes(), chunk.GetLength(), true);
			// StartByte and partNumber advance only after SendBytes returns, so a failed part is
			// retried with the same number and offset, and any saved state points at it.
			this.StartByte += chunk.GetLength();
			this.partNumber++;
		}
		private void BuildRequestUrl(string baseUrl, TextBuffer fullUrl)
		{
			fullUrl.SetText(baseUrl);
			fullUrl.Trim();
			SortKey ad = null;
			for(int ae = 0; ae < this.queryParameters.GetCount(); ae++)
			{
				ad = (SortKey)this.queryParameters.Get(ae);
				this.AddResponseHeader(ad.GetKeyPart(), ad.GetValuePart());
			}
			// A query already in baseUrl is split on &, and its pairs are added back. A pair
			// without = gets an empty value, and one starting with = is dropped; for example
			// "?a=1&b&=x" yields a=1 and b= and drops =x.
			int ac = fullUrl.IndexOf('?');
			if(ac > -1)
			{
				ValueStack af = new ValueStack();
				this.ParseValues(fullUrl.Substring(ac + 1), "&", af);
				fullUrl.KeepRange(0, ac);
				TextBuffer ag = new TextBuffer();
				TextBuffer ah = new TextBuffer();
				int aj = 0;
				for(int ai = 0; ai < af.Count(); ai++)
				{
					ag.SetText(af.ItemAsText(ai));
					aj = ag.IndexOf('=');
					if(aj < 0)
					{
						ah.Clear();
					}
					else
					{
						if(aj <= 0)
						{
							continue;
						}
						ah.SetText(ag.Substring(aj + 1));
						ag.KeepRange(0, aj);
					}
					this.AddResponseHeader(ag.GetText(), ah.GetText());
				}
			}
			// Every collected pair is appended with ? before the first and & before the rest, with
			// key and value encoded.
			for(int ak = 0; ak < this.ResponseHeaders.GetCount(); ak++)
			{
				ad = (SortKey)this.ResponseHeaders.Get(ak);
				fullUrl.Append((ak > 0) ? '&' : '?');
				fullUrl.AppendEncoded(ad.GetKeyPart());
				fullUrl.Append('=');
				fullUrl.AppendEncoded(ad.GetValuePart());
			}
		}
		protected internal void ParseResponseHeaders()
		{
			TextBuffer aa = new TextBuffer();
			StringTokenizer ab = new StringTokenizer();
			SortKey ac = null;
			// Empty tokens are skipped. A "Name: value" line becomes a pair in RequestHeaders2
			// with trailing whitespace removed from the value.
			ab.Initialize(this.rawHeaders.GetText(), "\r\n");
			ab.SetSkipDelimiters(true);
			while(ab.HasMoreTokens())
			{
				aa.SetText(ab.ReadNextToken());
				int ad = aa.IndexOf(':');
				if(ad >= 0)
				{
					ac = new SortKey();
					ac.SetKeyPartWithIndex(aa.GetText(), ad);
					aa.RemoveStart(ad + 1);
					aa.TrimEnd();
					ac.SetValuePart(aa.GetText());
					this.RequestHeaders2.Add(ac);
				}
				else if(ac != null)
				{
					aa.TrimEnd();
					ac.SetValueRaw(" ");
					ac.SetValueRaw(aa.GetText());
				}
			}
		}
		private void BuildOtherHeaders()
		{
			TextBuffer aa = new TextBuffer();
			SortKey ab = null;
			for(int ac = 0; ac < this.RequestHeaders2.GetCount(); ac++)
			{
				ab = (SortKey)this.RequestHeaders2.Get(ac);
				// Each pair is written back as "Name: value" followed by CR LF.
				aa.Add(ab.GetKeyPart());
				aa.Add(": ");
				aa.Add(ab.GetValuePart());
				aa.Add("\r\n");
			}
			this.SetOtherHeaders(aa.GetText());
		}
		protected internal override void SendBytes(string requestUrl, int method, byte[] data, int length, bool flag)
		{
			if(length < 0)
			{
				// A negative length sends the whole array.
				length = data.Length;
			}
			TextBuffer af = new TextBuffer();
			try
			{
				// Only authMode 0 attaches the account token here. The other modes set their own
				// Authorization header before calling, and -1 relies on the user name and
				// password.
				if(this.authMode == 0)
				{
					this.SetAuthorizationHeader(this.authToken.GetText());
				}
				this.BuildRequestUrl(requestUrl, af);
				this.ParseResponseHeaders();
				this.BuildOtherHeaders();
				this.SetUrl(af.GetText());
				this.SetPostDataRange(data, 0, length);
				this.ExecuteRequest(method, flag);
			}
			finally
			{
				// When a caller that sends several requests has set verboseLogging, GetEncodeUrl
				// is left to that caller. ResetAfterTransfer runs after every request, which is
				// why callers add their parameters again for each one.
				if(!this.verboseLogging)
				{
					this.GetEncodeUrl();
				}
				this.GetAllowCompression();
				this.ResetAfterTransfer();
			}
		}
		protected internal override void ResetAfterTransfer()
		{
			this.authMode = 0;
			// During a part retry only the header and query lists are cleared; the base reset is
			// skipped, keeping the rest of the transfer state for the resend.
			if(this.retryingPart)
			{
				this.RequestHeaders2.Clear();
				this.queryParameters.Clear();
			}
			else
			{
				base.ResetAfterTransfer();
			}
			// Credentials, the Authorization header, content type, extra headers and range are
			// cleared after every request, so Authorize2's user name and password never reach a
			// later one.
			this.SetUserName("");
			this.SetPassword("");
			this.SetAuthorizationHeader("");
			this.SetContentType("");
			this.SetOtherHeaders("");
			this.SetRangeSpec("");
		}
		protected internal override void HandleErrorBody(TextBuffer response)
		{
			TextBuffer ab = new TextBuffer();
			base.GetPostDataAfterNegotiate();
			try
			{
				// The error JSON's code and message form "Server Error [code]: message". If the
				// body cannot be parsed, a fixed text is used instead, and none of the token rules
				// below can match.
				this.Session.SetInputText(response.GetText());
				this.Session.ProcessInput();
				this.Session.SetFilterPath("/json/code");
				ab.Format("Server Error [%s]", this.IsLegacyPlatformSecurity());
				if(this.ParseIntLenient("/json/message") && !this.IsNull())
				{
					ab.AppendFormat(": %s", this.IsLegacyPlatformSecurity());
				}
			}
			catch(Exception)
			{
				ab.SetText("Unable to parse the response error from the received data.");
			}
			// Token errors are sorted by authMode. 0 clears the account token and throws 700, 1
			// throws 701 and 2 throws 702. 3 also clears the part URL and token before 702, so the
			// retry fetches new ones. Any other mode throws 700 without clearing anything.
			if(ab.Contains("bad_auth_token") || ab.Contains("expired_auth_token"))
			{
				int ac = 700;
				switch(this.authMode)
				{
				case 0:
					this.authToken.Clear();
					break;
				case 1:
					ac = 701;
					break;
				case 2:
					ac = 702;
					break;
				case 3:
					this.uploadPartAuthToken.Clear();
					this.uploadPartUrl.Clear();
					ac = 702;
					break;
				}
				throw new PgpException(ac, ab.GetText());
			}
			if(ab.Contains("service_unavailable") && ab.Contains("busy"))
			{
				// A busy service also throws 702, so OnChunkTransferred retries the part.
				throw new PgpException(702, ab.GetText());
			}
			// The text tests match anywhere in the message, not only in the code.
			if(ab.Contains("unauthorized") || ab.Contains("unsupported"))
			{
				throw new PgpException(603, ab.GetText());
			}
			throw new PgpException(TransferBase.ServerError, ab.GetText());
		}
		public void ReportBucketEvent(string bucket, string key, string version, string owner, string text, long size)
		{
			// Each relay below passes its arguments unchanged to eventSink when the constructor
			// received one, and does nothing otherwise.
			if(this.eventSink != null)
			{
				this.eventSink.ReportBucketEvent(bucket, key, version, owner, text, size);
			}
		}
		public void ForwardBucket(string bucket, string owner, string created, long size)
		{
			if(this.eventSink != null)
			{
				this.eventSink.ForwardBucket(bucket, owner, created, size);
			}
		}
		public void ForwardObject(string bucket, string key, string etag, long size, string modified, long offset, long length, string owner, string storageClass)
		{
			if(this.eventSink != null)
			{
				this.eventSink.ForwardObject(bucket, key, etag, size, modified, offset, length, owner, storageClass);
			}
		}
		public override void ReportBits(int code, int count, bool[] flags)
		{
			if(this.eventSink != null)
			{
				this.eventSink.ReportBits(code, count, flags);
			}
		}
		public void ReportObjectEvent(string bucket, string key, string version, string text)
		{
			if(this.eventSink != null)
			{
				this.eventSink.ReportObjectEvent(bucket, key, version, text);
			}
		}
		public void ReportDeletion(int code, string key, long offset, long length, string text)
		{
			if(this.eventSink != null)
			{
				this.eventSink.ReportDeletion(code, key, offset, length, text);
			}
		}
	}
}
