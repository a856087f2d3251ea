using System;

namespace Ixvazo {

internal abstract class S3ClientBase<TBucket, TObject, TPart>: XmlNavigatorBase
 where TBucket: ExchangeIdentity
 where TObject: TransferOptions
 where TPart: MessageEnvelope {

	/// <summary>integer constant.</summary>
	public const int AmazonProvider = 0;
	/// <summary>integer constant.</summary>
	public const int DigitalOceanProvider = 1;
	/// <summary>integer constant.</summary>
	public const int GoogleProvider = 2;
	/// <summary>integer constant.</summary>
	public const int WasabiProvider = 3;
	/// <summary>integer constant.</summary>
	public const int BackblazeProvider = 4;
	/// <summary>integer constant.</summary>
	public const int HuaweiProvider = 5;
	/// <summary>integer constant.</summary>
	public const int AlibabaProvider = 6;
	/// <summary>integer constant.</summary>
	public const int IbmProvider = 7;
	/// <summary>integer constant.</summary>
	public const int OracleProvider = 8;
	/// <summary>integer constant.</summary>
	public const int LinodeProvider = 9;
	/// <summary>integer constant.</summary>
	public const int TencentProvider = 10;
	/// <summary>integer constant.</summary>
	public const int ProviderLimit = 11;
	/// <summary>integer constant.</summary>
	public const int CustomProvider = 255;
	private const string CreateBucketConfigurationFormat = "<CreateBucketConfiguration><LocationConstraint>%s</LocationConstraint></CreateBucketConfiguration>";
	private const string AclHeader = "x-amz-acl";
	private const string ContentSha256Header = "x-amz-content-sha256";
	private const string CopySourceHeader = "x-amz-copy-source";
	private const string CopySourceRangeHeader = "x-amz-copy-source-range";
	private const string MetadataDirectiveHeader = "x-amz-metadata-directive";
	private const string S3VersionHeader = "x-amz-s3-version";
	private const string SecurityTokenHeader = "x-amz-security-token";
	private const string ServerSideEncryptionHeader = "x-amz-server-side-encryption";
	private const string StorageClassHeader = "x-amz-storage-class";
	private const string VersionIdHeader = "x-amz-version-id";
	private const string ContentDispositionHeader = "Content-Disposition";
	private const string GoogleProjectIdHeader = "x-goog-project-id";
	private const string AmazonHeaderPrefix = "x-amz-";
	private const string GoogleHeaderPrefix = "x-goog-";
	private const int ComposeErrorCode = 700;
	private const string AccelerateParam = "accelerate";
	private const string AclParam = "acl";
	private const string ContinuationTokenParam = "continuation-token";
	private const string GenerationParam = "generation";
	private const string GenerationMarkerParam = "generation-marker";
	private const string KeyMarkerParam = "key-marker";
	private const string LocationParam = "location";
	private const string MaxKeysParam = "max-keys";
	private const string MaxUploadsParam = "max-uploads";
	private const string PartNumberParam = "partNumber";
	private const string UploadsParam = "uploads";
	private const string UploadIdParam = "uploadId";
	private const string UploadIdMarkerParam = "upload-id-marker";
	private const string VersionsParam = "versions";
	private const string VersionIdParam = "versionId";
	private const string VersionIdMarkerParam = "version-id-marker";
	private const string VersioningParam = "versioning";
	private const int AclPrivate = 0;
	private const int AclPublicRead = 1;
	private const int AclPublicReadWrite = 2;
	private const int AclAuthenticatedRead = 3;
	private const int AclBucketOwnerRead = 4;
	private const int AclBucketOwnerFullControl = 5;
	private const int AclCount = 6;
	private const string PrivateAcl = "private";
	private const string PublicReadAcl = "public-read";
	private const string PublicReadWriteAcl = "public-read-write";
	private const string AuthenticatedReadAcl = "authenticated-read";
	private const string BucketOwnerReadAcl = "bucket-owner-read";
	private const string BucketOwnerFullControlAcl = "bucket-owner-full-control";
	private const string RegionPlaceholder = "%region%";
	private const string AccelerateEndpoint = "s3-accelerate.amazonaws.com";
	private const string S3ApiVersion = "2009-02-01";
	private const string DefaultRegion = "us-east-1";
	private const string ServiceName = "s3";
	private const int DefaultFragmentSize = 26214400;
	private const int MinFragmentSize = 5242880;
	private const int MaxFragmentSize = 2147483647;
	private const int ListObjectsMode = 0;
	private const int ListUploadsMode = 1;
	private const int ListVersionsMode = 2;
	private const long DefaultSimpleUploadLimit = 104857600;
	private const string SuccessStatusPrefix = "2";

	private ObjectList metadataEntries;
	private ObjectList queryParams;
	private TextBuffer accessKey;
	private int cannedAcl;
	private TextBuffer accessPolicy;
	private bool autoDetectSigningRegion;
	private TextBuffer awsProfile;
	private TextBuffer awsProfileDir;
	protected internal TextBuffer BucketName;
	private TextBuffer contentDisposition;
	private TextBuffer contentRange;
	private TextBuffer contentType;
	private TextBuffer copyPartRange;
	protected internal TextBuffer CustomHttpMethod;
	protected internal TextBuffer CustomUrl;
	private bool enforceBucketNameRestrictions;
	private TextBuffer etag;
	protected internal bool ForceDeleteNonEmptyBuckets;
	private TextBuffer authorization;
	private TextBuffer ifMatch;
	private bool includeContentMd5;
	protected internal bool IncludeObjectMd5;
	private bool includePartMd5;
	private int maxObjects;
	private int maxParts;
	protected internal ByteBuffer3 ContentBuffer;
	private TextBuffer delimiter;
	private TextBuffer listMarker;
	private TextBuffer prefix;
	private TextBuffer oracleNamespace;
	private TextBuffer partNumberMarker;
	private ValueStack prefixList;
	private TextBuffer productToken;
	private TextBuffer projectId;
	protected internal TextBuffer Region;
	private TextBuffer responseCacheControl;
	private TextBuffer responseContentDisposition;
	private TextBuffer responseContentEncoding;
	private TextBuffer responseContentLanguage;
	private TextBuffer responseContentType;
	private TextBuffer responseExpires;
	private TextBuffer secretKey;
	private bool sendObjectAcls;
	private TextBuffer sessionToken;
	private TextBuffer signatureVersion;
	protected internal bool SignCustomRequest;
	private long signingTime;
	protected internal long SimpleUploadLimit;
	protected internal TextBuffer StorageClass;
	private bool storePrefixList;
	private TextBuffer uploadId;
	private bool useEc2RoleCredentials;
	private bool useFirewallForEc2Credentials;
	private int imdsVersion;
	private long imdsTokenDuration;
	private bool useEcsRoleCredentials;
	private TextBuffer rawHeaders;
	private TextBuffer userToken;
	protected internal bool UseLegacyListObjects;
	private bool useServerSideEncryption;
	protected internal bool UseHttps;
	private bool useTransferAcceleration;
	protected internal bool UseVirtualHosting;
	private bool encodeSlashInObjectName;
	private TextBuffer versionId;
	private TextBuffer versionIdMarker;
	private TextBuffer assumeRoleArn;
	private TextBuffer assumeRoleSessionName;
	private int assumeRoleDuration;
	private long assumeRoleExpiration;
	private TextBuffer signingAccessKey;
	private TextBuffer signingSecretKey;
	private TextBuffer signingSessionToken;
	private TextBuffer multipartUploadId;
	private int partNumber;
	private IBlockRelay relay;
	private System.Security.Cryptography.HashAlgorithm hashAlgorithm;
	private int hashAlgorithmId;
	private RequestSigner signer;
	private HashCalculator hashCalculator;
	protected internal TextBuffer PayloadHash;
	private bool sendContentMd5;
	protected internal bool ServiceProviderLocked;
	private int lastListMode;
	protected internal ValueStack SubresourceNames;
	private TextBuffer multipartObjectName;
	private bool profileLoaded;
	private int serviceProvider;
	protected internal TextBuffer BaseEndpoint;
	private bool useAnonymousAuthentication;

	protected internal abstract TBucket NewBucketEntry ();

	protected internal abstract TObject NewObjectEntry ();

	protected internal abstract TPart NewPartEntry ();

	/// <summary>
	/// Gets the list of Buckets.
	/// </summary>
	/// <returns>The corresponding <see cref="ObjectList"/> object.</returns>
	protected internal abstract ObjectList GetBucketItems ();

	/// <summary>
	/// Gets the list of Objects.
	/// </summary>
	/// <returns>The corresponding <see cref="ObjectList"/> object.</returns>
	protected internal abstract ObjectList GetObjectItems ();

	/// <summary>
	/// Gets the list of Parts.
	/// </summary>
	/// <returns>The corresponding <see cref="ObjectList"/> object.</returns>
	protected internal abstract ObjectList GetPartItems ();

	public abstract void OnPartAdded (int partNumber, string objectKey, string lastModified, long size, string etag,
		string ownerId, string ownerName);

	public S3ClientBase (object owner, object syncLock, int provider) : base (owner, syncLock) {
		metadataEntries = new ObjectList ();
		queryParams = new ObjectList ();
		accessKey = new TextBuffer ();
		accessPolicy = new TextBuffer ();
		awsProfile = new TextBuffer ();
		awsProfileDir = new TextBuffer ();
		BucketName = new TextBuffer ();
		contentDisposition = new TextBuffer ();
		contentRange = new TextBuffer ();
		contentType = new TextBuffer ();
		copyPartRange = new TextBuffer ();
		CustomHttpMethod = new TextBuffer ();
		CustomUrl = new TextBuffer ();
		etag = new TextBuffer ();
		authorization = new TextBuffer ();
		ifMatch = new TextBuffer ();
		ContentBuffer = new ByteBuffer3 ();
		delimiter = new TextBuffer ();
		listMarker = new TextBuffer ();
		prefix = new TextBuffer ();
		oracleNamespace = new TextBuffer ();
		partNumberMarker = new TextBuffer ();
		prefixList = new ValueStack ();
		productToken = new TextBuffer ();
		projectId = new TextBuffer ();
		Region = new TextBuffer ();
		responseCacheControl = new TextBuffer ();
		responseContentDisposition = new TextBuffer ();
		responseContentEncoding = new TextBuffer ();
		responseContentLanguage = new TextBuffer ();
		responseContentType = new TextBuffer ();
		responseExpires = new TextBuffer ();
		secretKey = new TextBuffer ();
		sessionToken = new TextBuffer ();
		signatureVersion = new TextBuffer ();
		StorageClass = new TextBuffer ();
		uploadId = new TextBuffer ();
		rawHeaders = new TextBuffer ();
		userToken = new TextBuffer ();
		versionId = new TextBuffer ();
		versionIdMarker = new TextBuffer ();
		assumeRoleArn = new TextBuffer ();
		assumeRoleSessionName = new TextBuffer ();
		signingAccessKey = new TextBuffer ();
		signingSecretKey = new TextBuffer ();
		signingSessionToken = new TextBuffer ();
		multipartUploadId = new TextBuffer ();
		PayloadHash = new TextBuffer ();
		SubresourceNames = new ValueStack ();
		multipartObjectName = new TextBuffer ();
		BaseEndpoint = new TextBuffer ();

		if (owner is IBlockRelay) {
			relay = (IBlockRelay)owner;
		}

		signer = new RequestSigner (syncLock);
		hashCalculator = new HashCalculator (owner, syncLock);
		serviceProvider = provider;
		ServiceProviderLocked = false;
		InitializeState ();
	}

	private void InitializeState () {
		cannedAcl = 0;
		autoDetectSigningRegion = true;
		sendContentMd5 = false;
		enforceBucketNameRestrictions = false;
		ForceDeleteNonEmptyBuckets = true;
		FragmentSize = 26214400;
		includeContentMd5 = false;
		IncludeObjectMd5 = false;
		includePartMd5 = false;
		lastListMode = -1;
		maxObjects = -1;
		maxParts = -1;
		partNumber = 0;
		prefixList.Clear ();
		profileLoaded = false;
		ignoreRangeForResume = true;
		sendObjectAcls = true;
		SignCustomRequest = true;
		signingTime = 0;
		SimpleUploadLimit = 104857600;
		useAnonymousAuthentication = false;
		storePrefixList = false;
		useEc2RoleCredentials = false;
		imdsVersion = 1;
		imdsTokenDuration = 21600;
		useEcsRoleCredentials = false;
		useFirewallForEc2Credentials = false;
		UseLegacyListObjects = UsesLegacyListing ();
		useServerSideEncryption = false;
		UseHttps = true;
		useTransferAcceleration = false;
		UseVirtualHosting = DefaultsToVirtualHosting ();
		encodeSlashInObjectName = true;
		hashAlgorithmId = -1;
		assumeRoleDuration = 0;
		assumeRoleExpiration = -1;

		ClearCollections ();
		GetBucketItems ().Clear ();
		GetObjectItems ().Clear ();
		GetPartItems ().Clear ();
		SetRegion (GetDefaultRegion ());

		accessKey.ClearContent ();
		accessPolicy.ClearContent ();
		multipartUploadId.ClearContent ();
		awsProfile.ClearContent ();
		awsProfileDir.ClearContent ();
		signer.ClearProfile ();
		PayloadHash.ClearContent ();
		BucketName.ClearContent ();
		contentDisposition.ClearContent ();
		contentRange.ClearContent ();
		contentType.ClearContent ();
		copyPartRange.ClearContent ();
		CustomHttpMethod.ClearContent ();
		etag.ClearContent ();
		authorization.ClearContent ();
		hashCalculator.ResetHash ();
		ifMatch.ClearContent ();
		ContentBuffer.ClearContent ();
		delimiter.ClearContent ();
		listMarker.ClearContent ();
		prefix.ClearContent ();
		oracleNamespace.ClearContent ();
		partNumberMarker.ClearContent ();
		multipartObjectName.ClearContent ();
		productToken.ClearContent ();
		projectId.ClearContent ();
		RangeHeader.ClearContent ();
		responseCacheControl.ClearContent ();
		responseContentDisposition.ClearContent ();
		responseContentEncoding.ClearContent ();
		responseContentLanguage.ClearContent ();
		responseContentType.ClearContent ();
		responseExpires.ClearContent ();
		secretKey.ClearContent ();
		sessionToken.ClearContent ();
		StorageClass.ClearContent ();
		uploadId.ClearContent ();
		userToken.ClearContent ();
		versionId.ClearContent ();
		versionIdMarker.ClearContent ();
		assumeRoleArn.ClearContent ();
		assumeRoleSessionName.ClearContent ();
		signingAccessKey.ClearContent ();
		signingSecretKey.ClearContent ();
		signingSessionToken.ClearContent ();

		InitializeSubresourceNames ();
		ConfigureSigner ();
	}

	public string GetSyncLock () {
		return accessKey.ToText ();
	}

	public void ApplyConfig (string value) {
		accessKey.SetContent (value);
		accessKey.TrimTrailingWhiteSpace ();
		signingAccessKey.SetContent (accessKey);
	}

	public int GetSynchronizeEvents () {
		return cannedAcl;
	}

	public void SetEncryptionAlgorithm (int value) {
		cannedAcl = value;
	}

	public string GetRecordFile () {
		return authorization.ToText ();
	}

	public void SetRecordFile (string value) {
		authorization.SetContent (value);
	}

	public string IsPlatformSecurityEnabled () {
		return awsProfile.ToText ();
	}

	public void SetAwsProfile (string value) {
		ClearProfile ();
		LoadProfile (value);
		awsProfile.SetContent (value);
	}

	public string GetPostDataAfterNegotiate () {
		return awsProfileDir.ToText ();
	}

	public void ParseIntLenient (string value) {
		ClearProfile ();
		awsProfileDir.SetContent (value);
	}

	public string IsWindowsPlatform () {
		return BucketName.ToText ();
	}

	public void SetEncryptionIV (string value) {
		if (value == null || ((SecurityProvider)this).GetLength (value) == 0) {
			BucketName.SetContent ("");
		}
		else if (enforceBucketNameRestrictions) {
			TextBuffer name = new TextBuffer ();
			name.SetContent (value);

			if (name.IndexOfText (".-") >= 0 || name.IndexOfText ("-.") >= 0) {
				throw new PgpException (604, "Bucket names cannot contain dashes next to periods.");
			}
			if (name.HasSuffix ("-")) {
				throw new PgpException (604, "Bucket names should not end with a dash.");
			}
			if (name.ByteCount () > 63 || name.ByteCount () < 3) {
				throw new PgpException (604, "Bucket names should be between 3 and 63 characters long.");
			}
			if (name.IndexOfChar ('_') >= 0) {
				WriteTokenCode (604, "Bucket names should not contain underscores.");
			}
			if (name.IndexOfText ("..") >= 0) {
				throw new PgpException (604, "Bucket names should not contain two adjacent periods.");
			}
			if (name.IndexOfChar (' ') >= 0) {
				throw new PgpException (604, "Bucket names should not contain spaces.");
			}

			char ch;
			for (int i = 0; i < name.ByteCount (); i++) {
				ch = name.GetCharAt (i);
				if (ch >= 'A' && ch <= 'Z') {
					throw new PgpException (604, "Bucket names should not contain upper-case characters.");
				}
				if (ch >= '\0' && ch < '-' || (ch > '9' && ch < '_' || (ch == '`' || ch > 'z'))) {
					throw new PgpException (604, "Bucket names may contain only lower-case characters, numbers, periods, underscores, and dashes.");
				}
			}

			ch = name.GetCharAt (0);
			if (ch == '_' || ch == '-' || ch == '.') {
				throw new PgpException (604, "Bucket names must start with a letter or number.");
			}
			if (LooksLikeIpAddress (name.ToText ())) {
				throw new PgpException (604, "Bucket names must not be formatted as an IP address (eg: 192.168.5.4).");
			}
			if (serviceProvider == 2) {
				if (name.HasPrefix ("goog")) {
					throw new PgpException (604, "Bucket names must not begin with the \"goog\" prefix.");
				}
				if (name.ContainsText ("google")) {
					throw new PgpException (604, "Bucket names must not contain \"google\" or close misspellings (eg: \"g00gle\").");
				}
			}
		}

		BucketName.SetContent (value);
	}

	public ObjectList CleanSession () {
		return GetBucketItems ();
	}

	public string GetAbsoluteTimeout () {
		return contentDisposition.ToText ();
	}

	public void Head (string value) {
		contentDisposition.SetContent (value);
	}

	public string GetConfiguration () {
		return contentType.ToText ();
	}

	public void SetThreadCulture (string value) {
		contentType.SetContent (value);
	}

	public string GetDelay () {
		if (!ServiceProviderLocked || serviceProvider != CustomProvider) {
			return GetBaseEndpoint ();
		}
		return CustomUrl.ToText ();
	}

	public void SetUrl2 (string value) {
		CustomUrl.SetContent (value);
		CustomUrl.TrimWhiteSpace ();
		CustomUrl.TrimEnd ('/');

		int index = CustomUrl.IndexOfIgnoreCase (RegionPlaceholder);
		if (index >= 0) {
			for (int i = 0; i < ((SecurityProvider)this).GetLength (RegionPlaceholder); i++) {
				CustomUrl.SetCharAt (i + index, RegionPlaceholder[i]);
			}
		}

		UpdateBaseEndpoint ();
	}

	public bool OpenRecordFile () {
		if (serviceProvider != 0) {
			return false;
		}

		useTransferAcceleration = false;

		TextBuffer url = new TextBuffer ();
		RequireBucket ();
		ComposeUrl (BucketName.ToText (), "", false, url);
		AddResponseHeader (AccelerateParam, "");
		SendRequest (url.ToText (), 1, "");

		if (PathIsValid ("/AccelerateConfiguration/Status") && ((SecurityProvider)this).CompareOrdinal ("Enabled", GetCharsetModeValue ()) == 0) {
			useTransferAcceleration = UseVirtualHosting = true;
		}

		return useTransferAcceleration;
	}

	public void BoolToBit (bool enable) {
		if (serviceProvider != 0) {
			return;
		}

		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), "", false, url);
		AddResponseHeader (AccelerateParam, "");
		body.SetFormatted ("<AccelerateConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>%s</Status></AccelerateConfiguration>",
			new object[] { enable ? "Enabled" : "Suspended" });
		SendRequest (url.ToText (), 5, body.ToText ());

		useTransferAcceleration = enable;
		if (useTransferAcceleration) {
			UseVirtualHosting = true;
		}
	}

	public int GetFragmentSize () {
		return FragmentSize;
	}

	public void SetFragmentSize2 (int value) {
		if (value < 5242880 || value > TransferBase.MaxFragmentSize) {
			throw new PgpException (202, "Valid values for FragmentSize are 5242880 to 2147483647, inclusive");
		}
		FragmentSize = value;
	}

	public ObjectList GetMetadataEntries () {
		return metadataEntries;
	}

	public ObjectList GetObjectEntries () {
		return GetObjectItems ();
	}

	public byte[] GetContentBytes () {
		return ContentBuffer.GetBytes ();
	}

	public void WriteRecordedData (byte[] value) {
		ContentBuffer.SetContent (value);
	}

	public string GetDelimiter () {
		return delimiter.ToText ();
	}

	public void SetEncoding (string value) {
		delimiter.SetContent (value);
	}

	public string GetListMarker () {
		return listMarker.ToText ();
	}

	public void PassThrough (string value) {
		listMarker.SetContent (value);
	}

	public string GetEncodingType () {
		return prefix.ToText ();
	}

	public void SetEncodingType (string value) {
		prefix.SetContent (value);
	}

	public string GetOracleNamespace () {
		return oracleNamespace.ToText ();
	}

	public void SetOracleNamespace (string value) {
		oracleNamespace.SetContent (value);
		oracleNamespace.TrimWhiteSpace ();
		UpdateBaseEndpoint ();
	}

	public string GetRawHeaders () {
		return rawHeaders.ToText ();
	}

	public void SetRawHeaders (string value) {
		rawHeaders.SetContent (value);
	}

	public ObjectList GetPartList () {
		return GetPartItems ();
	}

	public string GetPartNumberMarker () {
		return partNumberMarker.ToText ();
	}

	public void SetPartNumberMarker (string value) {
		partNumberMarker.SetContent (value);
	}

	public string GetProjectId () {
		return projectId.ToText ();
	}

	public void SetProjectId (string value) {
		projectId.SetContent (value);
	}

	public ObjectList GetQueryParams () {
		return queryParams;
	}

	public string GetObjectKey () {
		return RangeHeader.ToText ();
	}

	public void SetObjectKey (string value) {
		RangeHeader.SetContent (value);
	}

	public string GetRegion () {
		return Region.ToText ();
	}

	public virtual void SetRegion (string value) {
		Region.SetContent (value);
		Region.TrimLeadingWhiteSpace ();

		if (Region.ByteCount () == 0) {
			Region.SetContent (GetDefaultRegion ());
		}
		else if (serviceProvider == 0 && Region.EqualTo ("eu")) {
			Region.SetContent ("eu-west-1");
		}

		UpdateBaseEndpoint ();
	}

	public string GetResumableUploadState () {
		if (partNumber <= 0 || multipartUploadId.ByteCount () == 0) {
			return "";
		}

		ContentHeaders.SetContent (multipartUploadId);
		ContentHeaders.Add ("<#[|]#>");
		ContentHeaders.AddInt (partNumber);
		return ContentHeaders.ToText ();
	}

	public void SetResumableUploadState (string value) {
		ValueStack parts = new ValueStack ();
		ParseValues (value, "<#[|]#>", parts);

		if (parts.Count () != 2) {
			throw new PgpException (202, "Invalid ResumableUploadState value.");
		}

		multipartUploadId.SetContent (parts.ItemAsText (0));
		partNumber = parts.ItemAsInt (1);

		if (partNumber <= 0) {
			throw new PgpException (202, "Invalid ResumableUploadState value.");
		}
	}

	public string GetBaseEndpoint () {
		return BaseEndpoint.ToText ();
	}

	public void SetBaseEndpoint (string value) {
		BaseEndpoint.SetContent (value);
		BaseEndpoint.TrimWhiteSpace ();

		if (BaseEndpoint.HasSuffix ("/")) {
			BaseEndpoint.KeepOnly (0, BaseEndpoint.ByteCount () - 1);
		}
	}

	public string GetSecretAccessKey () {
		return secretKey.ToText ();
	}

	public void SetSecretAccessKey (string value) {
		secretKey.SetContent (value);
		secretKey.TrimTrailingWhiteSpace ();
		signingSecretKey.SetContent (secretKey);
	}

	public long GetSimpleUploadLimit () {
		return SimpleUploadLimit;
	}

	public void SetSimpleUploadLimit (long value) {
		if (value < -1) {
			throw new PgpException (202, "Invalid SimpleUploadLimit value.");
		}
		SimpleUploadLimit = value;
	}

	public bool GetStorePrefixList () {
		return storePrefixList;
	}

	public void SetStorePrefixList (bool value) {
		storePrefixList = value;
	}

	public bool GetUseServerSideEncryption () {
		return useServerSideEncryption;
	}

	public void SetUseServerSideEncryption (bool value) {
		useServerSideEncryption = value;
	}

	public bool GetUseHttps () {
		return UseHttps;
	}

	public void SetUseHttps (bool value) {
		if (IsHttpsFixed ()) {
			return;
		}
		UseHttps = value;
		UpdateBaseEndpoint ();
	}

	public bool GetUseVirtualHosting () {
		return UseVirtualHosting;
	}

	public void SetUseVirtualHosting (bool value) {
		UseVirtualHosting = value;
	}

	public bool GetUseTransferAcceleration () {
		return serviceProvider == 0 && useTransferAcceleration;
	}

	public void SetUseTransferAcceleration (bool value) {
		useTransferAcceleration = value;
		if (useTransferAcceleration) {
			UseVirtualHosting = true;
		}
	}

	public string GetVersionId () {
		return versionId.ToText ();
	}

	public void SetVersionId (string value) {
		versionId.SetContent (value);
	}

	public string GetVersionIdMarker () {
		return versionIdMarker.ToText ();
	}

	public void SetVersionIdMarker (string value) {
		versionIdMarker.SetContent (value);
	}

	public bool IsVersioningEnabled () {
		if (BucketName.ByteCount () == 0) {
			return false;
		}

		if (serviceProvider == 4) {
			return true;
		}

		try {
			TextBuffer url = new TextBuffer ();
			ComposeUrl (BucketName.ToText (), "", false, url);
			AddResponseHeader (VersioningParam, "");
			SendRequest (url.ToText (), 1, "");
			return PathIsValid ("/VersioningConfiguration/Status") && ((SecurityProvider)this).CompareOrdinal ("Enabled", GetCharsetModeValue ()) == 0;
		}
		catch (Exception) {
		}

		return false;
	}

	public void ApplyVersioning (bool enable) {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), "", false, url);
		AddResponseHeader (VersioningParam, "");
		body.SetFormatted ("<VersioningConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>%s</Status></VersioningConfiguration>",
			new object[] { enable ? "Enabled" : "Suspended" });
		SendRequest (url.ToText (), 5, body.ToText ());
	}

	public string GetEtag () {
		return etag.ToText ();
	}

	public override void Reset () {
		base.Reset ();
		InitializeState ();
	}

	public void ClearCollections () {
		LocalPath2.Clear ();
		metadataEntries.Clear ();
		queryParams.Clear ();
		rawHeaders.ClearContent ();
		((HttpRequestClient)this).CleanSession ();
	}

	protected internal override string ApplyConfigProperty (ConfigProperty property) {
		if (property.IsNamed ("AWSProfile")) {
			if (property.IsValueless ()) {
				return IsPlatformSecurityEnabled ();
			}
			SetAwsProfile (property.GetValue ());
		}
		else if (property.IsNamed ("AWSProfileDir")) {
			if (property.IsValueless ()) {
				return awsProfileDir.ToText ();
			}
			ParseIntLenient (property.GetValue ());
		}
		else if (property.IsNamed ("AutoDetectSigningRegion")) {
			if (property.IsValueless ()) {
				return autoDetectSigningRegion ? "True" : "False";
			}
			autoDetectSigningRegion = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("ContentDisposition")) {
			if (property.IsValueless ()) {
				return GetAbsoluteTimeout ();
			}
			Head (property.GetValue ());
		}
		else if (property.IsNamed ("ContentRange") && property.IsValueless ()) {
			return contentRange.ToText ();
		}
		else if (property.IsNamed ("ContentType")) {
			if (property.IsValueless ()) {
				return GetConfiguration ();
			}
			SetThreadCulture (property.GetValue ());
		}
		else if (property.IsNamed ("CopyPartRange")) {
			if (property.IsValueless ()) {
				return copyPartRange.ToText () ?? "";
			}
			copyPartRange.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("CustomHTTPMethod")) {
			if (property.IsValueless ()) {
				return CustomHttpMethod.ToText ();
			}
			CustomHttpMethod.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("EnableTransferAcceleration")) {
			if (property.IsValueless ()) {
				return OpenRecordFile () ? "True" : "False";
			}
			BoolToBit (property.GetBooleanValue ());
		}
		else if (property.IsNamed ("EnforceBucketNameRestrictions")) {
			if (property.IsValueless ()) {
				return enforceBucketNameRestrictions ? "True" : "False";
			}
			enforceBucketNameRestrictions = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("ETag") && property.IsValueless ()) {
			return etag.ToText ();
		}
		else if (property.IsNamed ("ForceDeleteNonEmptyBuckets")) {
			if (property.IsValueless ()) {
				return ForceDeleteNonEmptyBuckets.ToString ();
			}
			ForceDeleteNonEmptyBuckets = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("FragmentSize")) {
			if (property.IsValueless ()) {
				return GetFragmentSize ().ToString ();
			}
			SetFragmentSize2 (property.GetIntValue ());
		}
		else if (property.IsNamed ("IfMatch")) {
			if (property.IsValueless ()) {
				return ifMatch.ToText ();
			}
			ifMatch.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("IncludeContentMD5")) {
			if (property.IsValueless ()) {
				return includeContentMd5 ? "True" : "False";
			}
			includeContentMd5 = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("IncludeObjectMD5")) {
			if (property.IsValueless ()) {
				return IncludeObjectMd5 ? "True" : "False";
			}
			IncludeObjectMd5 = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("IncludePartMD5")) {
			if (property.IsValueless ()) {
				return includePartMd5 ? "True" : "False";
			}
			includePartMd5 = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("LastCanonicalRequest") && property.IsValueless ()) {
			return signer.GetCanonicalRequest ();
		}
		else if (property.IsNamed ("LastStringToSign") && property.IsValueless ()) {
			return signer.GetStringToSign ();
		}
		else if (property.IsNamed ("MaxObjects")) {
			if (property.IsValueless ()) {
				return maxObjects.ToString ();
			}
			maxObjects = property.GetIntValue ();
		}
		else if (property.IsNamed ("MaxParts")) {
			if (property.IsValueless ()) {
				return maxParts.ToString ();
			}
			maxParts = property.GetIntValue ();
		}
		else if (property.IsNamed ("OracleNamespace")) {
			if (property.IsValueless ()) {
				return GetOracleNamespace ();
			}
			SetOracleNamespace (property.GetValue ());
		}
		else if (property.IsNamed ("PrefixCount") && property.IsValueless ()) {
			return prefixList.Count ().ToString ();
		}
		else if (property.IsNamed ("Prefix") && property.IsValueless ()) {
			int index = property.GetIndex ();
			if (index >= 0 && index < prefixList.Count ()) {
				return prefixList.ItemAsText (index);
			}
		}
		else if (property.IsNamed ("ProductToken")) {
			if (property.IsValueless ()) {
				return productToken.ToText ();
			}
			productToken.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("Region")) {
			if (property.IsValueless ()) {
				return GetRegion ();
			}
			SetRegion (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseCacheControl")) {
			if (property.IsValueless ()) {
				return responseCacheControl.ToText ();
			}
			responseCacheControl.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseContentDisposition")) {
			if (property.IsValueless ()) {
				return responseContentDisposition.ToText ();
			}
			responseContentDisposition.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseContentEncoding")) {
			if (property.IsValueless ()) {
				return responseContentEncoding.ToText ();
			}
			responseContentEncoding.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseContentLanguage")) {
			if (property.IsValueless ()) {
				return responseContentLanguage.ToText ();
			}
			responseContentLanguage.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseContentType")) {
			if (property.IsValueless ()) {
				return responseContentType.ToText ();
			}
			responseContentType.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseExpires")) {
			if (property.IsValueless ()) {
				return responseExpires.ToText ();
			}
			responseExpires.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("ResumableUploadState")) {
			if (property.IsValueless ()) {
				return GetResumableUploadState ();
			}
			SetResumableUploadState (property.GetValue ());
		}
		else if (property.IsNamed ("SendObjectACLs")) {
			if (property.IsValueless ()) {
				return sendObjectAcls ? "True" : "False";
			}
			sendObjectAcls = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("SessionToken")) {
			if (property.IsValueless ()) {
				return sessionToken.ToText ();
			}
			sessionToken.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("SignatureVersion")) {
			if (property.IsValueless ()) {
				return signatureVersion.ToText ();
			}
			signatureVersion.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("SignCustomRequest")) {
			if (property.IsValueless ()) {
				return SignCustomRequest ? "True" : "False";
			}
			SignCustomRequest = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("SigningTime")) {
			if (property.IsValueless ()) {
				return signingTime.ToString ();
			}
			signingTime = property.GetLongValue ();
		}
		else if (property.IsNamed ("SimpleUploadLimit")) {
			if (property.IsValueless ()) {
				return GetSimpleUploadLimit ().ToString ();
			}
			SetSimpleUploadLimit (property.GetLongValue ());
		}
		else if (property.IsNamed ("StorageClass")) {
			if (property.IsValueless ()) {
				return StorageClass.ToText ();
			}
			StorageClass.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("StorePrefixList")) {
			if (property.IsValueless ()) {
				return GetStorePrefixList () ? "True" : "False";
			}
			SetStorePrefixList (property.GetBooleanValue ());
		}
		else if (property.IsNamed ("URL")) {
			if (property.IsValueless ()) {
				return GetDelay ();
			}
			SetUrl2 (property.GetValue ());
		}
		else if (property.IsNamed ("UseEC2RoleCreds") || property.IsNamed ("UseEC2RoleCredentials")) {
			if (property.IsValueless ()) {
				return useEc2RoleCredentials ? "True" : "False";
			}
			useEc2RoleCredentials = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("UseECSRoleCreds") || property.IsNamed ("UseECSRoleCredentials")) {
			if (property.IsValueless ()) {
				return useEcsRoleCredentials ? "True" : "False";
			}
			useEcsRoleCredentials = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("UseAnonymousAuthentication")) {
			if (property.IsValueless ()) {
				return useAnonymousAuthentication ? "True" : "False";
			}
			useAnonymousAuthentication = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("UseFirewallForEC2CredsRetrieval")) {
			if (property.IsValueless ()) {
				return useFirewallForEc2Credentials ? "True" : "False";
			}
			useFirewallForEc2Credentials = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("IMDSVersion")) {
			if (property.IsValueless ()) {
				return imdsVersion.ToString ();
			}
			imdsVersion = property.GetIntValue ();
		}
		else if (property.IsNamed ("IMDSv2SessionTokenDuration")) {
			if (property.IsValueless ()) {
				return imdsTokenDuration.ToString ();
			}
			imdsTokenDuration = property.GetLongValue ();
		}
		else if (property.IsNamed ("UseLegacyListObjectsAPI")) {
			if (property.IsValueless ()) {
				return UseLegacyListObjects ? "True" : "False";
			}
			UseLegacyListObjects = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("UseServerSideEncryption")) {
			if (property.IsValueless ()) {
				return GetUseServerSideEncryption () ? "True" : "False";
			}
			SetUseServerSideEncryption (property.GetBooleanValue ());
		}
		else if (property.IsNamed ("UserToken")) {
			if (property.IsValueless ()) {
				return userToken.ToText ();
			}
			userToken.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("UseTransferAcceleration")) {
			if (property.IsValueless ()) {
				return useTransferAcceleration ? "True" : "False";
			}
			SetUseTransferAcceleration (property.GetBooleanValue ());
		}
		else if (property.IsNamed ("UseVirtualHosting")) {
			if (property.IsValueless ()) {
				return GetUseVirtualHosting () ? "True" : "False";
			}
			SetUseVirtualHosting (property.GetBooleanValue ());
		}
		else if (property.IsNamed ("EncodeSlashInObjectName")) {
			if (property.IsValueless ()) {
				return encodeSlashInObjectName ? "True" : "False";
			}
			encodeSlashInObjectName = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("AccessPolicyBody")) {
			if (property.IsValueless ()) {
				return accessPolicy.ToText ();
			}
			accessPolicy.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("AssumeRoleARN")) {
			if (property.IsValueless ()) {
				return assumeRoleArn.ToText ();
			}
			assumeRoleArn.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("AssumeRoleSessionName")) {
			if (property.IsValueless ()) {
				return assumeRoleSessionName.ToText ();
			}
			assumeRoleSessionName.SetContent (property.GetValue ());
		}
		else if (property.IsNamed ("AssumeRoleDuration")) {
			if (property.IsValueless ()) {
				return assumeRoleDuration.ToString ();
			}
			assumeRoleDuration = property.GetIntValue ();
		}
		else {
			return base.ApplyConfigProperty (property);
		}

		return "";
	}

	public void AbortMultipartUpload (string objectName, string id) {
		RejectProvider (2);
		RequireBucket ();
		CheckNotEmpty (id, "UploadId must be specified when calling this method.");

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), objectName, url);
		AddResponseHeader (UploadIdParam, id);
		SendRequest (url.ToText (), 6, "");
	}

	public void AddMetadata (string name, string value) {
		CheckNotEmpty (name, "Name must be specified when calling this method.");

		CloudMetaHeader header = new CloudMetaHeader ();
		header.ParseMetaHeader (name);
		header.SetContentType (value);
		metadataEntries.Add (header);
	}

	public void AddQueryParam (string name, string value) {
		AddHeader (queryParams, name, value, false);
	}

	public bool BucketExists () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), "", false, url);

		try {
			SendRequest (url.ToText (), 3, "");
			return true;
		}
		catch (PgpException ex) {
			if (((SecurityProvider)this).ParseIntLenient (GetStatusCode (GetStatusLine ())) == 404) {
				return false;
			}
			throw ex;
		}
	}

	public bool IsObjectLockEnabled () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		AddHeader (queryParams, "object-lock", "", false);
		ComposeUrl (BucketName.ToText (), "", false, url);

		try {
			SendRequest (url.ToText (), 1, "");
		}
		catch (PgpException) {
		}

		RemoveHeader (queryParams, "object-lock");

		TextBuffer response = new TextBuffer ();
		ReadResponseText (response);
		HandleResponseBody (response);

		if (Navigator.HasNode ("/ObjectLockConfiguration/ObjectLockEnabled")) {
			Navigator.ParseIntLenient ("/ObjectLockConfiguration/ObjectLockEnabled");
			return StringHelper.EqualsIgnoringCase (Navigator.GetDomText (), "Enabled");
		}

		return false;
	}

	public void CompleteMultipartUpload (string objectName, string id) {
		RejectProvider (2);
		RequireBucket ();
		CheckNotEmpty (objectName, "ObjectName must be specified when calling this method.");
		CheckNotEmpty (id, "UploadId must be specified when calling this method.");

		try {
			verboseLogging = true;
			GetEncodeUrl ();

			ObjectList parts = new ObjectList ();
			ContentHeaders.ClearContent ();

			do {
				ListPartsPage (objectName, id, -1, false, parts, ContentHeaders);
			} while (ContentHeaders.ByteCount () > 0);

			TextBuffer url = new TextBuffer ();
			TextBuffer body = new TextBuffer ();

			ComposeUrl (BucketName.ToText (), objectName, url);
			AddResponseHeader (UploadIdParam, id);

			body.SetContent ("<CompleteMultipartUpload>");
			for (int i = 0; i < parts.GetCount (); i++) {
				TPart part = (TPart)parts.Get (i);
				body.AddFormatted ("<Part><PartNumber>%d</PartNumber><ETag>%s</ETag></Part>", new object[] { part.GetVersion (), part.GetSenderId () });
			}
			body.Add ("</CompleteMultipartUpload>");

			SendRequest (url.ToText (), 2, body.ToText ());
			CheckErrorResponse ();

			Navigator.ParseIntLenient ("/CompleteMultipartUploadResult/ETag");
			etag.SetContent (Navigator.GetDomText ());
		}
		finally {
			verboseLogging = false;
			ResetAfterTransfer ();
		}
	}

	public void ComposeObject (string objectName) {
		if (serviceProvider != 2 && serviceProvider != 3) {
			RejectProvider (serviceProvider);
		}

		RequireBucket ();

		if (GetObjectItems ().GetCount () == 0) {
			throw new PgpException (700, "You must supply the names of the Objects to compose together when calling this method.");
		}

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new XmlWriter ();

		ComposeUrl (BucketName.ToText (), objectName, url);
		AddResponseHeader ("compose", "");

		if (serviceProvider == 2) {
			if (metadataEntries.GetCount () > 0) {
				AddRequestHeader ("x-amz-metadata-directive", "REPLACE");
			}
			if (sendObjectAcls) {
				AddAclHeader ();
			}
			AddUploadHeaders ();
		}

		body.SetContent ("<ComposeRequest>");
		for (int i = 0; i < GetObjectItems ().GetCount (); i++) {
			TObject item = (TObject)GetObjectItems ().Get (i);
			if (serviceProvider == 2) {
				body.AddFormatted ("<Component><Name>%s</Name></Component>", new object[] { item.GetSecondLabel () });
			}
			else {
				body.AddFormatted ("<Component><Key>%s</Key></Component>", new object[] { item.GetSecondLabel () });
			}
		}
		body.Add ("</ComposeRequest>");

		SendRequest (url.ToText (), 5, body.ToText ());
	}

	public void CopyObject (string sourceObject, string destBucket, string destObject) {
		RequireBucket ();
		CheckNotEmptyOrThrow (destObject, "DestObjectName must be specified when calling this method.", true);

		if (((SecurityProvider)this).GetLength (destBucket) == 0) {
			destBucket = BucketName.ToText ();
		}

		TextBuffer url = new TextBuffer ();
		TextBuffer source = new TextBuffer ();

		ComposeUrl (destBucket, destObject, url);

		source.SetContent ("/");
		source.AddUrlEncoded (BucketName.ToText ());
		source.AddChar ('/');
		source.AddUrlEncoded (sourceObject);

		if (versionId.ByteCount () > 0) {
			if (serviceProvider != 2) {
				source.Add ("?versionId=");
				source.AddUrlEncoded (versionId.ToText ());
			}
			else {
				AddRequestHeader ("x-goog-copy-source-generation", versionId.ToText ());
			}
		}

		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		AddRequestHeader ("x-amz-copy-source", source.ToText ());

		if (StorageClass.ByteCount () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.ToText ());
		}

		if (metadataEntries.GetCount () > 0) {
			AddRequestHeader ("x-amz-metadata-directive", "REPLACE");
			AddMetadataHeaders ();
		}

		if (useServerSideEncryption && serviceProvider == 0) {
			AddRequestHeader ("x-amz-server-side-encryption", "AES256");
		}

		SendRequest (url.ToText (), 5, "");
		CheckErrorResponse ();
	}

	public void UploadPartCopy (string sourceObject, string destBucket, string destObject, int partNum, string destUploadId) {
		RejectProvider (2);
		RequireBucket ();

		CheckNotEmptyOrThrow (sourceObject, "SrcObjectName must be specified when calling this method.", true);
		CheckNotEmptyOrThrow (destBucket, "DestBucket must be specified when calling this method.", true);
		CheckNotEmptyOrThrow (destObject, "DestObjectName must be specified when calling this method.", true);
		CheckNotEmpty (destUploadId, "DestUploadId must be specified when calling this method.");

		TextBuffer url = new TextBuffer ();
		TextBuffer source = new TextBuffer ();

		ComposeUrl (destBucket, destObject, url);

		AddResponseIntHeader ("partNumber", partNum);
		AddResponseHeader (UploadIdParam, destUploadId);

		source.SetContent ("/");
		source.AddUrlEncoded (BucketName.ToText ());
		source.AddChar ('/');
		source.AddUrlEncoded (sourceObject);

		AddRequestHeader ("x-amz-copy-source", source.ToText ());

		if (copyPartRange.ByteCount () > 0) {
			source.SetContent ("bytes=");
			source.Add (copyPartRange.ToText ());
			AddRequestHeader (CopySourceRangeHeader, source.ToText ());
		}

		if (metadataEntries.GetCount () > 0) {
			AddRequestHeader ("x-amz-metadata-directive", "REPLACE");
		}

		SendRequest (url.ToText (), 5, "");
	}

	public void CreateBucket () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), "", false, url);

		AddAclHeader ();

		if (serviceProvider == 7) {
			if (StorageClass.ByteCount () > 0) {
				ContentHeaders.SetContent (Region.ToText ());

				int index = -1;
				if ((index = ContentHeaders.LastIndexOf ('.')) >= 0) {
					ContentHeaders.RemoveFirst (index + 1);
				}

				ContentHeaders.AddChar ('-');
				ContentHeaders.Add (StorageClass.ToText ());

				body.SetFormatted (CreateBucketConfigurationFormat, new object[] { ContentHeaders.ToText () });
			}
		}
		else if (serviceProvider != 1 && Region.ByteCount () > 0 && !Region.EqualTo (GetDefaultRegion ())) {
			body.SetFormatted (CreateBucketConfigurationFormat, new object[] { Region.ToText () });
		}

		SendRequest (url.ToText (), 5, body.ToText ());
	}

	public void PutObject (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		if (SimpleUploadLimit != -1 && serviceProvider != 2) {
			GetRequestUrl ();
			long length = GetUploadLength (ContentBuffer);
			if (length > SimpleUploadLimit) {
				UploadMultipart (objectName, length);
				return;
			}
		}

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), objectName, url);

		base.SetContentType (contentType.ToText ());
		AddUploadHeaders ();

		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		if (StorageClass.ByteCount () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.ToText ());
		}

		UploadPartContent (url.ToText (), 5, IncludeObjectMd5);
		etag.SetContent (GetHeaderValue ("ETag"));
	}

	public void MoveObject (string sourceObject, string destBucket, string destObject) {
		CopyObject (sourceObject, destBucket, destObject);
		DeleteObject (sourceObject);
	}

	public void DeleteBucket () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), "", false, url);

		if (serviceProvider == 3 && ForceDeleteNonEmptyBuckets) {
			AddResponseHeader ("force_delete", "true");
		}

		SendRequest (url.ToText (), 6, "");
	}

	public void DeleteObject (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), objectName, url);
		AddResponseHeaderIfSet (GetVersionParamName (), versionId.ToText ());
		SendRequest (url.ToText (), 6, "");
	}

	public bool SupportsVirtualHosting () {
		return GetServiceProvider () == 0 || GetServiceProvider () == 6 || GetServiceProvider () == 7 || GetServiceProvider () == 8;
	}

	public void DeleteObjects (string[] objectNames) {
		RequireBucket ();

		if (objectNames.Length > 1000) {
			throw new PgpException (202, "The number of objects to be deleted cannot exceed 1000");
		}

		bool savedIncludeContentMd5 = includeContentMd5;
		bool savedSendContentMd5 = sendContentMd5;

		try {
			includeContentMd5 = sendContentMd5 = true;

			AddHeader (queryParams, "delete", "", false);

			TextBuffer url = new TextBuffer ();
			ComposeUrl (BucketName.ToText (), "", url);
			AddRequestHeaderIfValid ("Content-Disposition", contentDisposition.ToText ());
			base.SetContentType (contentType.ToText ());

			TextBuffer body = new TextBuffer ();
			body.Add ("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Delete>");

			for (int i = 0; i < objectNames.Length; i++) {
				body.Add ("<Object><Key>" + System.Security.SecurityElement.Escape (objectNames[i]) + "</Key></Object>");
			}

			body.Add ("<Quiet>true</Quiet></Delete>");

			LogRequestInfo ("DeleteObjects request data: " + body.ToText (), "RequestBody");

			SendRequest (url.ToText (), 2, body.ToText ());
		}
		finally {
			includeContentMd5 = savedIncludeContentMd5;
			sendContentMd5 = savedSendContentMd5;
			RemoveHeader (queryParams, "delete");
		}

		if (IsLegacyPlatformSecurity () && Navigator.HasNode ("/DeleteResult/Error")) {
			Navigator.ParseIntLenient ("/DeleteResult/Error");
			throw new PgpException (0, Navigator.GetPrefixText ());
		}
	}

	public string GetBucketLocation () {
		RequireBucket ();

		if (serviceProvider != 7) {
			TextBuffer url = new TextBuffer ();

			ComposeUrl (BucketName.ToText (), "", url);
			AddResponseHeader ("location", "");
			SendRequest (url.ToText (), 1, "");
			SetPath2 (serviceProvider != 5 ? "/LocationConstraint" : "/CreateBucketConfiguration/LocationConstraint");
			ContentHeaders.SetContent (GetCharsetModeValue ());
			ContentHeaders.TrimLeadingWhiteSpace ();

			if (serviceProvider == 0 && ContentHeaders.ByteCount () == 0) {
				ContentHeaders.SetContent (DefaultRegion);
			}

			if (serviceProvider == 9) {
				if (ContentHeaders.ByteCount () == 0) {
					throw new PgpException (TransferBase.ServerError, "NoSuchBucket: The specified bucket does not exist.");
				}
				ContentHeaders.SetContent (Region.ToText ());
			}

			return ContentHeaders.ToText ();
		}

		AddResponseHeader ("extended", "");
		SendRequest (GetBaseEndpoint (), 1, "");
		SetPath2 ("/ListAllMyBucketsResult/Buckets");

		for (int count = base.Address (), i = 1; i <= count; i++) {
			AppendIndexedPath ("/ListAllMyBucketsResult/Buckets", i, "/Name");
			if (BucketName.EqualTo (GetCharsetModeValue ())) {
				AppendIndexedPath ("/ListAllMyBucketsResult/Buckets", i, "/LocationConstraint");
				ContentHeaders.SetContent (GetCharsetModeValue ());
				ContentHeaders.KeepOnly (0, ContentHeaders.LastIndexOf ('-'));
				return ContentHeaders.ToText ();
			}
		}

		throw new PgpException (TransferBase.ServerError, "NoSuchBucket: The specified bucket does not exist.");
	}

	public string AddRequestIntHeader (string objectName, int expires) {
		RejectProvider (2);
		RejectProvider (8);

		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);
		ContentHeaders.ClearContent ();

		TextBuffer url = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), objectName, url);

		try {
			TextBuffer region = new TextBuffer ();

			AddResponseHeaderIfSet (GetVersionParamName (), versionId.ToText ());
			AddResponseHeaderIfSet ("response-cache-control", responseCacheControl.ToText ());
			AddResponseHeaderIfSet ("response-content-disposition", responseContentDisposition.ToText ());
			AddResponseHeaderIfSet ("response-content-encoding", responseContentEncoding.ToText ());
			AddResponseHeaderIfSet ("response-content-language", responseContentLanguage.ToText ());
			AddResponseHeaderIfSet ("response-content-type", responseContentType.ToText ());
			AddResponseHeaderIfSet ("response-expires", responseExpires.ToText ());

			AddQueryParams (true);
			DetectSigningRegion (url.ToText (), region);

			ConfigureSigner ();
			signer.SetExpires (expires);
			signer.SignV4 (true, "GET", region.ToText (), url.ToText (), ResponseHeaders, RequestHeaders2, "UNSIGNED-PAYLOAD", ContentHeaders);

			BuildResourcePath (url.ToText (), ContentHeaders);
		}
		finally {
			ResetAfterTransfer ();
		}

		return ContentHeaders.ToText ();
	}

	public void DownloadObject (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		TextBuffer range = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), objectName, url);
		AddResponseHeaderIfSet (GetVersionParamName (), versionId.ToText ());
		AddRequestHeaderIfValid ("If-Match", ifMatch.ToText ());

		BuildRangeHeader (range);
		AddRequestHeaderIfValid ("Range", range.ToText ());

		try {
			ResumeIfNeeded (true);
			StartDownload (true);
			SendRequestInternal (url.ToText (), 1, "", false);
		}
		finally {
			GetPath ();
		}

		FinishTransfer (ContentBuffer, true);

		etag.SetContent (GetHeaderValue ("ETag"));
		contentRange.SetContent (GetHeaderValue ("Content-Range"));

		if (contentRange.ByteCount () > 0) {
			int index = contentRange.IndexOfText ("bytes ");
			if (index >= 0) {
				contentRange.RemoveFirst (index + 6);
			}
		}
	}

	public void GetObjectInfo (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TObject item = NewObjectEntry ();
		LoadObjectHeaders (objectName, versionId.ToText (), item);

		GetObjectItems ().Clear ();
		GetObjectItems ().Add (item);

		metadataEntries.Clear ();
		ParseMetadataHeaders ();
		NotifyObjectInfo (BucketName.ToText (), item.GetSecondLabel (), item.GetFirstLabel (), item.GetSizeLimit (), item.GetKeyValue (), item.GetFourthLabel (),
			item.GetThirdLabel (), item.GetSixthLabel (), item.GetSeventhLabel (), item.GetIsDefault (), item.GetIsEnabled ());

		for (int i = 0; i < metadataEntries.GetCount (); i++) {
			CloudMetaHeader header = (CloudMetaHeader)metadataEntries.Get (i);
			NotifyMetadataChanged (header.GetMetaValue (), header.GetContentType ());
		}
	}

	public void DownloadTorrent (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), objectName, url);

		try {
			AddResponseHeader ("torrent", "");
			StartDownload (false);
			SendRequest (url.ToText (), 1, "");
		}
		finally {
			GetPath ();
		}

		if (LocalPath2.Length () == 0 && uploadSource == null) {
			ReadResponseBytes (ContentBuffer);
		}
	}

	public void ValidateAndListBuckets () {
		if (serviceProvider == CustomProvider && CustomUrl.ByteCount () == 0) {
			throw new PgpException (202, "The URL config must be set when the custom service provider is selected.");
		}
		if (serviceProvider == 8 && oracleNamespace.ByteCount () == 0) {
			throw new PgpException (202, "OracleNamespace must be set before any requests can be made.");
		}

		TextBuffer url = new TextBuffer ();

		if (serviceProvider == 10) {
			url.SetContent ("service.cos.myqcloud.com");
		}
		else {
			url.SetContent (GetBaseEndpoint ());
		}

		SendRequest (url.ToText (), 1, "");

		GetBucketItems ().Clear ();
		ParseBucketList ();
	}

	public void ListMultipartUploads () {
		RejectProvider (2);
		RequireBucket ();
		ListItems (1);
	}

	public void ListObjects () {
		RequireBucket ();
		ListItems (0);
	}

	public void ListParts (string objectName, string id) {
		RejectProvider (2);
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);
		CheckNotEmpty (id, "UploadId must be specified when calling this method");

		ListPartsPage (objectName, id, maxParts, true, GetPartItems (), partNumberMarker);
	}

	public void ListObjectVersions () {
		RequireBucket ();
		ListItems (2);
	}

	public void SendObjectRequest (string httpMethod, string objectName, string body) {
		if (BucketName.ByteCount () == 0 && ((SecurityProvider)this).GetLength (objectName) > 0) {
			throw new PgpException (202, "The Bucket property must be set if ObjectName is non-empty.");
		}

		int action = ParseHttpAction (httpMethod, 1);
		switch (action) {
		case 1:
		case 2:
		case 3:
		case 5:
		case 6:
			break;
		default:
			throw new PgpException (202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
		}

		TextBuffer url = new TextBuffer ();

		try {
			if (BucketName.ByteCount () == 0) {
				url.SetContent (GetBaseEndpoint ());
			}
			else {
				ComposeUrl (BucketName.ToText (), objectName, url);
			}

			if (((SecurityProvider)this).GetLength (objectName) > 0) {
				AddResponseHeaderIfSet (GetVersionParamName (), versionId.ToText ());
			}

			AddRequestHeaderIfValid ("Content-Disposition", contentDisposition.ToText ());

			base.SetContentType (contentType.ToText ());

			if (SignCustomRequest) {
				if (includeContentMd5) {
					sendContentMd5 = true;
				}
			}
			else {
				useAnonymousAuthentication = true;
			}

			StartTransferInternal (true, -1, false);
			SendRequest (url.ToText (), action, body);
		}
		finally {
			useAnonymousAuthentication = false;
			ResetAfterTransfer ();
		}

		FinishTransfer (ContentBuffer, true);

		etag.SetContent (GetHeaderValue ("ETag"));
		contentRange.SetContent (GetHeaderValue ("Content-Range"));

		if (contentRange.ByteCount () > 0) {
			int index = contentRange.IndexOfText ("bytes ");
			if (index >= 0) {
				contentRange.RemoveFirst (index + 6);
			}
		}

		if (IsLegacyPlatformSecurity ()) {
			TextBuffer response = new TextBuffer ();

			ReadResponseText (response);
			HandleResponseBody (response);
		}
	}

	public string InitiateMultipartUpload (string objectName) {
		RejectProvider (2);
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), objectName, url);

		AddResponseHeader (UploadsParam, "");
		base.SetContentType (contentType.ToText ());

		AddUploadHeaders ();

		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		if (StorageClass.ByteCount () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.ToText ());
		}

		SendRequest (url.ToText (), 2, "");
		SetPath2 ("/InitiateMultipartUploadResult/UploadId");

		uploadId.SetContent (GetCharsetModeValue ());

		return uploadId.ToText ();
	}

	public void PutBucketAcl () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), "", url);
		AddResponseHeader ("acl", "");

		if (accessPolicy.ByteCount () > 0) {
			body.SetContent (accessPolicy.ToText ());
		}
		else {
			AddAclHeader ();
		}

		SendRequest (url.ToText (), 5, body.ToText ());
	}

	public void PutObjectAcl (string objectName) {
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), objectName, url);

		AddResponseHeaderIfSet (GetVersionParamName (), versionId.ToText ());
		AddResponseHeader ("acl", "");

		if (accessPolicy.ByteCount () > 0) {
			body.SetContent (accessPolicy.ToText ());
		}
		else {
			AddAclHeader ();
		}

		SendRequest (url.ToText (), 5, body.ToText ());
	}

	public void UploadPart (string objectName, int partNum, string id) {
		RejectProvider (2);
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);
		CheckNotEmpty (id, "UploadId must be specified when calling this method");

		if (HasEncryptionInput ()) {
			throw new PgpException (601, "Encryption is not supported for multipart uploads.");
		}

		TextBuffer url = new TextBuffer ();

		ComposeUrl (BucketName.ToText (), objectName, url);

		AddResponseIntHeader ("partNumber", partNum);
		AddResponseHeader (UploadIdParam, id);

		UploadPartContent (url.ToText (), 5, includePartMd5);
	}

	public int GetServiceProvider () {
		return serviceProvider;
	}

	public void SetServiceProvider (int provider) {
		if (!ServiceProviderLocked) {
			throw new PgpException (601, "The S3 service provider cannot be changed from its current value.");
		}

		if (provider == serviceProvider) {
			return;
		}

		if (provider < 0 || provider >= 11 && provider != CustomProvider) {
			throw new PgpException (202, "Invalid service provider.");
		}

		serviceProvider = provider;
		partNumber = 0;
		StartByte = 0;

		multipartUploadId.ClearContent ();
		listMarker.ClearContent ();
		partNumberMarker.ClearContent ();
		StorageClass.ClearContent ();
		versionIdMarker.ClearContent ();

		UseLegacyListObjects = UsesLegacyListing ();

		InitializeSubresourceNames ();

		UseHttps = true;

		SetRegion (GetDefaultRegion ());
	}

	public void DetectServiceProvider (string url) {
		TextBuffer host = new TextBuffer ();

		host.SetContent (url);
		host.TrimLeadingWhiteSpace ();
		host.TrimWhiteSpace ();

		if (host.HasSuffix ("/")) {
			host.KeepOnly (0, host.ByteCount () - 1);
		}

		for (int i = 0; i < 11; i++) {
			if (host.HasSuffix (GetEndpointSuffix (i))) {
				SetServiceProvider (i);
				return;
			}
		}

		SetServiceProvider (CustomProvider);
		SetUrl2 (url);
	}

	private string GetDefaultRegion () {
		switch (serviceProvider) {
		case 6:
			return "oss-cn-beijing";
		case 4:
			return "us-west-000";
		case 1:
			return "nyc3";
		case 2:
		case 7:
			return "us";
		case 5:
			return "cn-north-1";
		case 8:
			return "us-ashburn-1";
		case 10:
			return "ap-beijing";
		case CustomProvider:
			return "";
		default:
			return DefaultRegion;
		}
	}

	public static string GetProviderName (int provider) {
		switch (provider) {
		case 6:
			return "Alibaba";
		case 4:
			return "BackblazeB2";
		case 1:
			return "DigitalOcean";
		case 2:
			return "GoogleStorage";
		case 5:
			return "Huawei";
		case 7:
			return "IBM";
		case 9:
			return "Linode";
		case 8:
			return "Oracle";
		case 10:
			return "Tencent";
		case 255:
			return "Custom";
		default:
			return "AmazonS3";
		}
	}

	private string GetEndpointSuffix (int provider) {
		switch (provider) {
		case 6:
			return ".aliyuncs.com";
		case 4:
			return ".backblazeb2.com";
		case 1:
			return ".digitaloceanspaces.com";
		case 2:
			return "storage.googleapis.com";
		case 5:
			return ".myhuaweicloud.com";
		case 7:
			return ".cloud-object-storage.appdomain.cloud";
		case 9:
			return ".linodeobjects.com";
		case 8:
			return ".oraclecloud.com";
		case 3:
			return ".wasabisys.com";
		case 10:
			return ".myqcloud.com";
		case 255:
			return "";
		default:
			return ".amazonaws.com";
		}
	}

	private string GetEndpointPrefix () {
		switch (serviceProvider) {
		case 0:
		case 3:
		case 4:
		case 7:
			return "s3.";
		case 5:
			return "obs.";
		case 8:
			return ".compat.objectstorage.";
		case 10:
			return "cos.";
		default:
			return "";
		}
	}

	private bool IsHttpsFixed () {
		return serviceProvider == 1 || serviceProvider == 4 || serviceProvider == 8;
	}

	private bool UsesLegacyListing () {
		return serviceProvider == 6 || serviceProvider == 1 || serviceProvider == 2 || serviceProvider == 5 || serviceProvider == 10;
	}

	private void RejectProvider (int provider) {
		if (serviceProvider == provider) {
			ContentHeaders.SetFormatted ("This method is not supported by the %s provider.", new object[] { GetProviderName (provider) });
			throw new PgpException (601, ContentHeaders.ToText ());
		}
	}

	private bool UsesVirtualHostStyle () {
		return (UseVirtualHosting || serviceProvider == 6) && !(serviceProvider == 8);
	}

	private bool DefaultsToVirtualHosting () {
		return ServiceProviderLocked || serviceProvider != 1 && serviceProvider != 2 && !(serviceProvider == 3);
	}

	private void AddAclHeader () {
		if (cannedAcl < 0 || cannedAcl >= 6) {
			return;
		}

		switch (cannedAcl) {
		case 1:
			AddRequestHeader ("x-amz-acl", PublicReadAcl);
			break;
		case 2:
			AddRequestHeader ("x-amz-acl", PublicReadWriteAcl);
			break;
		case 3:
			AddRequestHeader ("x-amz-acl", AuthenticatedReadAcl);
			break;
		case 4:
			AddRequestHeader ("x-amz-acl", BucketOwnerReadAcl);
			break;
		case 5:
			AddRequestHeader ("x-amz-acl", BucketOwnerFullControlAcl);
			break;
		default:
			AddRequestHeader ("x-amz-acl", PrivateAcl);
			break;
		}
	}

	private void AddUploadHeaders () {
		if (contentDisposition.ByteCount () > 0) {
			AddRequestHeader ("Content-Disposition", contentDisposition.ToText ());
		}

		AddMetadataHeaders ();

		if (useServerSideEncryption && serviceProvider == 0) {
			AddRequestHeader ("x-amz-server-side-encryption", "AES256");
		}
	}

	private void AddMetadataHeaders () {
		TextBuffer name = new TextBuffer ();

		for (int i = 0; i < metadataEntries.GetCount (); i++) {
			CloudMetaHeader header = (CloudMetaHeader)metadataEntries.Get (i);

			name.SetContent ("x-amz-meta-");
			name.Add (header.GetMetaValue ());

			AddRequestHeader (name.ToText (), header.GetContentType ());
		}
	}

	protected internal void ComposeUrl (string bucket, string objectName, TextBuffer url) {
		ComposeUrl (bucket, objectName, useTransferAcceleration, url);
	}

	private void ComposeUrl (string bucket, string objectName, bool accelerate, TextBuffer url) {
		if (serviceProvider == CustomProvider && CustomUrl.ByteCount () == 0) {
			throw new PgpException (202, "The URL config must be set when the custom service provider is selected.");
		}
		if (serviceProvider == 8 && oracleNamespace.ByteCount () == 0) {
			throw new PgpException (202, "OracleNamespace must be set before any requests can be made.");
		}

		if (((SecurityProvider)this).GetLength (bucket) == 0) {
			throw new PgpException (508, "Virtual hosting is enabled, but no bucket name provided!");
		}

		TextBuffer endpoint = new TextBuffer ();
		endpoint.SetContent (GetBaseEndpoint ());

		if (UsesVirtualHostStyle ()) {
			TextBuffer host = new TextBuffer ();
			int start = endpoint.IndexOfText ("://") + 3;
			host.Add (bucket);
			host.AddChar ('.');
			if (serviceProvider == 0 & accelerate && BucketName.ByteCount () > 0 && BucketName.EqualTo (bucket)) {
				host.TrimLeadingWhiteSpace ();
				host.Add (AccelerateEndpoint);
			}
			else {
				host.Add (endpoint.GetTextFrom (start));
			}
			endpoint.KeepOnly (0, start);
			endpoint.Add (host.ToText ());
		}
		else {
			if (!endpoint.HasSuffix ("/")) {
				endpoint.AddChar ('/');
			}
			endpoint.AddUrlEncoded (bucket);
		}

		if (!endpoint.HasSuffix ("/")) {
			endpoint.AddChar ('/');
		}

		url.SetContent (endpoint.ToText ());

		if (((SecurityProvider)this).GetLength (objectName) > 0) {
			if (serviceProvider == 5 || serviceProvider == 10 || serviceProvider == 1 || !encodeSlashInObjectName) {
				TextBuffer encoded = new TextBuffer ();
				encoded.AddUrlEncoded (objectName);
				encoded.ReplaceAll ("%2F", "/");
				url.AddBytes (encoded.ToByteArray ());
				return;
			}
			url.AddUrlEncoded (objectName);
		}
	}

	private void UpdateBaseEndpoint () {
		TextBuffer endpoint = new TextBuffer ();

		if (CustomUrl.ByteCount () > 0) {
			int start = 0;

			if (ServiceProviderLocked) {
				start = CustomUrl.IndexOfText ("://");
				if (start >= 0) {
					start += 3;
				}

				endpoint.SetContent (UseHttps ? "https://" : "http://");
			}

			endpoint.Add (CustomUrl.GetTextFrom (start));
			endpoint.ReplaceAll (RegionPlaceholder, Region.ToText ());

			SetBaseEndpoint (endpoint.ToText ());
			return;
		}

		endpoint.SetFormatted ("http%s://%s%s%s%s",
			new object[] { UseHttps ? "s" : "", serviceProvider == 8 ? oracleNamespace.ToText () : "", GetEndpointPrefix (),
			serviceProvider != 2 ? Region.ByteCount () > 0 ? Region.ToText () : GetDefaultRegion () : "",
			GetEndpointSuffix (serviceProvider) });

		if (serviceProvider == 0 && Region.HasPrefix ("cn-")) {
			endpoint.Add (".cn");
		}

		SetBaseEndpoint (endpoint.ToText ());
	}

	private void LoadObjectHeaders (string objectName, string version, TObject item) {
		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), objectName, url);
		AddResponseHeaderIfSet (GetVersionParamName (), version);
		SendRequest (url.ToText (), 3, "");
		ParseObjectHeaders (objectName, version, item);
	}

	private void ComputeHash (int algorithm, string filePath, ByteBuffer3 data, bool encode, TextBuffer output) {
		if (UsePlatformHash) {
			ComputePlatformHash (algorithm, filePath, data, encode, output);
			return;
		}

		hashCalculator.ResetHash ();
		hashCalculator.SetUsePlatformHash (UsePlatformHash);
		hashCalculator.SetHashId (algorithm);
		hashCalculator.SetRawOutput (!encode);
		hashCalculator.ApplyConfig ("CloseInputStreamAfterProcessing=False");

		long position = -1;
		if (data != null) {
			hashCalculator.SetHashValue (data.GetBytes ());
		}
		else if (((SecurityProvider)this).GetLength (filePath) > 0) {
			hashCalculator.SetFilePath (filePath);
		}
		else if (downloadTarget != null) {
			position = GetUploadStreamPosition ();
			hashCalculator.SetInputSource (downloadTarget);
		}
		else if (LocalPath2.Length () > 0) {
			hashCalculator.SetFilePath (((TransferBase)this).GetCharsetModeValue ());
		}
		else {
			hashCalculator.SetHashValue (ContentBuffer.GetBytes ());
		}

		hashCalculator.ProcessInput ();

		SeekUploadStream (position);

		if (encode) {
			output.SetContent (StringHelper.GetAsciiString (StringHelper.ToBase64Bytes (hashCalculator.GetFinalResult (), false)));
		}
		else {
			output.SetContent (hashCalculator.GetFinalResult ());
			output.TrimLeadingWhiteSpace ();
		}

		hashCalculator.ResetHash ();
	}

	private void ComputePlatformHash (int algorithm, string filePath, ByteBuffer3 data, bool encode, TextBuffer output) {
		try {
			if (hashAlgorithm == null || algorithm != hashAlgorithmId) {
				hashAlgorithm = CryptoUtilities.CreateHashAlgorithmOfSize (GetHashAlgorithmName (algorithm), 3);
				hashAlgorithmId = algorithm;
			}
			else {
				hashAlgorithm.Initialize ();
			}
		}
		catch (CryptoException2 ex) {
			throw new PgpException (ex.Message);
		}

		byte[] hash = null;
		ByteStream2 stream = null;

		try {
			if (data != null) {
				hash = hashAlgorithm.ComputeHash (data.GetBytes (), 0, data.ByteCount ());
			}
			else if (filePath.Length > 0) {
				stream = new FileInputStream (filePath);
				hash = hashAlgorithm.ComputeHash ((System.IO.Stream)stream);
			}
			else if (downloadTarget != null) {
				long position = GetUploadStreamPosition ();
				hash = hashAlgorithm.ComputeHash ((System.IO.Stream)downloadTarget);
				SeekUploadStream (position);
			}
			else if (LocalPath2.Length () > 0) {
				stream = new FileInputStream (((TransferBase)this).GetCharsetModeValue ());
				hash = hashAlgorithm.ComputeHash ((System.IO.Stream)stream);
			}
			else {
				hash = hashAlgorithm.ComputeHash (ContentBuffer.GetBytes (), 0, ContentBuffer.ByteCount ());
			}
		}
		catch (Exception ex) {
			throw new PgpException (ex);
		}
		finally {
			if (stream != null) {
				try {
					stream.ou ();
				}
				catch (Exception) {
				}
			}
		}

		if (encode) {
			output.SetContent (StringHelper.GetAsciiString (StringHelper.ToBase64Bytes (hash, false)));
			return;
		}

		output.ClearContent ();
		output.AppendHex (hash);
		output.TrimLeadingWhiteSpace ();
	}

	private string GetHashAlgorithmName (int algorithm) {
		switch (algorithm) {
		case 0:
			return "sha1";
		case 1:
			return "sha224";
		case 2:
			return "sha256";
		case 3:
			return "sha384";
		case 4:
			return "sha512";
		case 21:
			return "sha512/224";
		case 22:
			return "sha512/256";

		case 5:
			return "md2";
		case 6:
			return "md4";
		case 7:
			return "md5";
		case 8:
			return "ripemd160";
		case 9:
			return "md5sha1";

		case 10:
			return "hmacmd5";
		case 16:
			return "hmacripemd160";
		case 11:
			return "hmacsha1";
		case 13:
			return "hmacsha256";
		case 14:
			return "hmacsha384";
		case 15:
			return "hmacsha512";
		case 12:
			return "hmacsha224";

		case 17:
			return "sha3_224";
		case 18:
			return "sha3_256";
		case 19:
			return "sha3_384";
		case 20:
			return "sha3_512";

		default:
			throw new PgpException ("Unsupported algorithm");
		}
	}

	private void ConfigureSigner () {
		signer.Reset ();
		signer.SetCredentials (GetSyncLock (), GetSecretAccessKey (), ServiceName);

		signer.SetSignedHeadersRestricted (serviceProvider == 1 || serviceProvider == 2);
		signer.SetAwsNames (!(serviceProvider == 2));
		signer.SetSigningTime (signingTime);
	}

	private void InitializeSubresourceNames () {
		SubresourceNames.Clear ();
		SubresourceNames.PushString ("acl");
		SubresourceNames.PushString (VersionsParam);
		SubresourceNames.PushString (VersioningParam);

		switch (serviceProvider) {
		case 7:
			SubresourceNames.PushString ("extended");
			return;

		case 8:
			SubresourceNames.PushString ("delete");
			SubresourceNames.PushString ("location");
			SubresourceNames.PushString ("restore");
			SubresourceNames.PushString ("tagging");
			SubresourceNames.PushString (UploadsParam);
			return;

		case 3:
			SubresourceNames.PushString ("append");
			SubresourceNames.PushString ("compliance");
			SubresourceNames.PushString ("compose");
			return;

		case 5:
		case 6:
		case 10:
			SubresourceNames.PushString ("location");
			return;

		default:
			return;
		}
	}

	private bool LooksLikeIpAddress (string value) {
		StringTokenizer tokens = new StringTokenizer ();
		tokens.SetSkipDelimiters (false);
		tokens.Initialize (value, ".");

		if (!tokens.HasMoreTokens ()) {
			return false;
		}
		string part = tokens.NextToken ();
		if (!IsDigits (part) || ((SecurityProvider)this).GetLength (part) > 3) {
			return false;
		}
		if (!tokens.HasMoreTokens ()) {
			return false;
		}
		part = tokens.NextToken ();
		if (!IsDigits (part) || ((SecurityProvider)this).GetLength (part) > 3) {
			return false;
		}
		if (!tokens.HasMoreTokens ()) {
			return false;
		}
		part = tokens.NextToken ();
		if (!IsDigits (part) || ((SecurityProvider)this).GetLength (part) > 3) {
			return false;
		}
		if (!tokens.HasMoreTokens ()) {
			return false;
		}
		part = tokens.NextToken ();
		if (!IsDigits (part) || ((SecurityProvider)this).GetLength (part) > 3) {
			return false;
		}
		if (tokens.HasMoreTokens ()) {
			return false;
		}
		return true;
	}

	private bool IsDigits (string value) {
		if (((SecurityProvider)this).GetLength (value) == 0) {
			return false;
		}

		for (int i = 0; i < ((SecurityProvider)this).GetLength (value); i++) {
			char ch = value[i];
			if (ch < '0' || ch > '9') {
				return false;
			}
		}
		return true;
	}

	private void ListItems (int mode) {
		TextBuffer url = new TextBuffer ();
		bool continuing = lastListMode == mode && (mode == 2 && versionIdMarker.ByteCount () > 0 || listMarker.ByteCount () > 0);

		ComposeUrl (BucketName.ToText (), "", url);
		AddResponseHeaderIfSet ("delimiter", delimiter.ToText ());
		AddResponseHeaderIfSet (TransferBase.PrefixName, prefix.ToText ());

		switch (mode) {
		case 0:
			if (continuing) {
				AddResponseHeader (UseLegacyListObjects ? "marker" : "continuation-token", listMarker.ToText ());
			}
			if (!UseLegacyListObjects) {
				AddResponseHeader ("fetch-owner", "true");
				AddResponseIntHeader ("list-type", 2);
			}

			AddResponseIntHeaderIf (maxObjects > 0, "max-keys", maxObjects);
			break;

		case 1:
			if (continuing) {
				ValueStack markers = new ValueStack ();
				ParseValues (listMarker.ToText (), "<#[|]#>", markers);

				if (markers.Count () > 1) {
					AddResponseHeader ("key-marker", markers.ItemAsText (0));
					AddResponseHeader (UploadIdMarkerParam, markers.ItemAsText (1));
				}
				else {
					AddResponseHeader ("key-marker", listMarker.ToText ());
				}
			}

			AddResponseIntHeaderIf (maxObjects > 0, MaxUploadsParam, maxObjects);
			AddResponseHeader (UploadsParam, "");
			break;

		case 2:
			if (continuing) {
				ValueStack markers = new ValueStack ();
				ParseValues (versionIdMarker.ToText (), "<#[|]#>", markers);

				if (markers.Count () > 1) {
					AddResponseHeader (serviceProvider != 2 ? "key-marker" : "marker", markers.ItemAsText (0));
					AddResponseHeader (serviceProvider != 2 ? VersionIdMarkerParam : "generation-marker", markers.ItemAsText (1));
				}
				else {
					AddResponseHeader (serviceProvider != 2 ? "key-marker" : "marker", versionIdMarker.ToText ());
				}
			}

			AddResponseIntHeaderIf (maxObjects > 0, "max-keys", maxObjects);
			AddResponseHeader (VersionsParam, "");
			break;
		}

		SendRequest (url.ToText (), 1, "");

		if (!AccumulatePages || lastListMode != mode || !continuing) {
			GetObjectItems ().Clear ();
		}

		switch (mode) {
		case 0:
			if (storePrefixList) {
				prefixList.Clear ();
			}

			ParseObjectList ("/ListBucketResult", true);

			if (PathIsValid ("/ListBucketResult/IsTruncated") && IsTrue ()) {
				if (UseLegacyListObjects) {
					if (PathIsValid ("/ListBucketResult/NextMarker")) {
						listMarker.SetContent (GetCharsetModeValue ());
					}
					else if (GetObjectItems ().GetCount () > 0) {
						TObject last = (TObject)GetObjectItems ().Get (GetObjectItems ().GetCount () - 1);
						listMarker.SetContent (last.GetSecondLabel ());
					}
					else {
						listMarker.ClearContent ();
					}
				}
				else {
					SetPath2 ("/ListBucketResult/NextContinuationToken");
					listMarker.SetContent (GetCharsetModeValue ());
				}
			}
			else {
				listMarker.ClearContent ();
			}
			break;

		case 1:
			ParseObjectList ("/ListMultipartUploadsResult", false);
			if (PathIsValid ("/ListMultipartUploadsResult/IsTruncated") && IsTrue ()) {
				SetPath2 ("/ListMultipartUploadsResult/NextKeyMarker");
				listMarker.SetContent (GetCharsetModeValue ());
				listMarker.Add ("<#[|]#>");
				SetPath2 ("/ListMultipartUploadsResult/NextUploadIdMarker");
				listMarker.Add (GetCharsetModeValue ());
			}
			else {
				listMarker.ClearContent ();
			}
			break;

		case 2:
			ParseObjectList (serviceProvider != 2 ? "/ListVersionsResult" : "/ListBucketResult", true);
			if (PathIsValid (serviceProvider != 2 ? "/ListVersionsResult/IsTruncated" : "/ListBucketResult/IsTruncated") && IsTrue ()) {
				SetPath2 (serviceProvider != 2 ? "/ListVersionsResult/NextKeyMarker" : "/ListBucketResult/NextMarker");
				versionIdMarker.SetContent (GetCharsetModeValue ());
				versionIdMarker.Add ("<#[|]#>");
				SetPath2 (serviceProvider != 2 ? "/ListVersionsResult/NextVersionIdMarker" : "/ListBucketResult/NextGenerationMarker");
				versionIdMarker.Add (GetCharsetModeValue ());
			}
			else {
				versionIdMarker.ClearContent ();
			}
			break;
		}

		lastListMode = mode;
	}

	private void ListPartsPage (string objectName, string id, int max, bool notify, ObjectList parts, TextBuffer marker) {
		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), objectName, url);

		AddResponseHeader (UploadIdParam, id);
		AddResponseIntHeaderIf (max > 0, "max-parts", max);
		AddResponseHeaderIfSet ("part-number-marker", marker.ToText ());
		SendRequest (url.ToText (), 1, "");

		if (marker.ByteCount () == 0) {
			parts.Clear ();
		}

		ParsePartList (parts, notify);

		if (!PathIsValid ("/ListPartsResult/IsTruncated") ||
			!IsTrue () ||
			!TryGetNode ("/ListPartsResult/NextPartNumberMarker", marker)) {
			marker.ClearContent ();
		}
	}

	private void LoadProfile (string profile) {
		if (((SecurityProvider)this).GetLength (signer.GetProfileRoleArn ()) > 0 && sessionToken.ByteCount () > 0) {
			return;
		}

		signer.LoadProfile (profile, awsProfileDir.ToText ());

		profileLoaded = ((SecurityProvider)this).GetLength (signer.GetProfileAccessKey ()) > 0;

		if (profileLoaded) {
			ApplyConfig (signer.GetProfileAccessKey ());
			SetSecretAccessKey (signer.GetProfileSecretKey ());

			if (((SecurityProvider)this).GetLength (signer.GetProfileSessionToken ()) > 0) {
				sessionToken.SetContent (signer.GetProfileSessionToken ());
				signingSessionToken.SetContent (sessionToken);
			}

			if (((SecurityProvider)this).GetLength (signer.GetProfileRoleArn ()) > 0) {
				assumeRoleArn.SetContent (signer.GetProfileRoleArn ());

				if (assumeRoleSessionName.ByteCount () == 0) {
					assumeRoleSessionName.SetNumber (SystemUtils.GetUnixTimeMillis ());
				}
			}
		}

		if (((SecurityProvider)this).GetLength (signer.GetProfileRegion ()) > 0) {
			SetRegion (signer.GetProfileRegion ());
		}
	}

	private void ClearProfile () {
		sessionToken.ClearContent ();
		signer.ClearProfile ();
	}

	private void LoadEc2Credentials () {
		FetchEc2Credentials (imdsVersion, 0, imdsTokenDuration, useFirewallForEc2Credentials ? GetProxySettings () : null,
			useFirewallForEc2Credentials ? GetProxySettings2 () : null, new TextBuffer (), new long[1],
			accessKey, secretKey, sessionToken, new long[1]);
	}

	public void FetchEc2Credentials (int version, long tokenExpiration, long tokenDuration, FirewallSettings firewall, ProxySettings proxy,
		TextBuffer token, long[] newTokenExpiration, TextBuffer accessKeyId, TextBuffer secretAccessKey, TextBuffer securityToken, long[] expiration) {
		TextBuffer text = new TextBuffer ();
		HttpRequestClient client = new HttpRequestClient (null, new object ());
		JsonDocument json = new JsonDocument (null, new object ());

		if (firewall != null) {
			client.SetProxySettings (firewall);
		}
		if (proxy != null) {
			client.SetProxySettings (proxy);
		}

		if (version == 2) {
			long now = SystemUtils.GetUnixTimeMillis ();
			if (now > tokenExpiration) {
				newTokenExpiration[0] = 0;
				token.ClearContent ();
				try {
					text.SetContent ("X-aws-ec2-metadata-token-ttl-seconds: ");
					text.AddNumber (tokenDuration);

					client.SetOtherHeaders (text.ToText ());
					client.Put ("");

					token.SetContent (client.GetResponseBytes ());

					newTokenExpiration[0] = now + (tokenDuration - 60) * 1000;
				}
				catch (Exception ex) {
					text.SetContent ("Failed to retrieve session token from EC2 instance: ");
					text.Add (PgpException.GetExceptionMessage (ex));
					throw new PgpException (202, text.ToText ());
				}
			}
		}

		try {
			client.Reset ();

			if (version == 2) {
				text.SetContent ("X-aws-ec2-metadata-token:");
				text.Add (token.ToText ());
				client.SetOtherHeaders (text.ToText ());
			}

			json.SetDomMode (true);
			json.SetParseOptions (3);

			text.SetContent ("http://169.254.169.254/latest/meta-data/iam/security-credentials/");
			client.Get (text.ToText ());

			text.AddBytes (client.GetResponseBytes ());
			client.Get (text.ToText ());

			text.SetContent (client.GetResponseBytes ());
			json.FeedText (text.ToText ());

			json.SelectPathOrThrow ("/json/AccessKeyId");
			accessKeyId.SetContent (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/SecretAccessKey");
			secretAccessKey.SetContent (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Token");
			securityToken.SetContent (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Expiration");
			DateTime expires = SyndicationDate.ParseDateWithFormats (json.GetCurrentRawText (),
				new string[] { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ" }, false);
			expiration[0] = new SyndicationDate (expires).GetUtcUnixMilliseconds () - 60000;
		}
		catch (Exception ex) {
			text.SetContent ("Failed to retrieve temporary security credentials from EC2 instance: ");
			text.Add (PgpException.GetExceptionMessage (ex));
			throw new PgpException (202, text.ToText ());
		}
	}

	public void FetchEcsCredentials () {
		TextBuffer url = new TextBuffer ();
		TextBuffer log = new TextBuffer ();

		LogRequestInfo ("Try to retrieve temporary security credentials from ECS container", "Info");

		try {
			string relativeUri = Environment.GetEnvironmentVariable ("AWS_CONTAINER_CREDENTIALS_RELATIVE_URI");
			if (StringHelper.IsEmptyOrNull (relativeUri)) {
				throw new PgpException ("Environment variable \"AWS_CONTAINER_CREDENTIALS_RELATIVE_URI\" is not available");
			}

			HttpRequestClient client = new HttpRequestClient (null, new object ());
			JsonDocument json = new JsonDocument (null, new object ());
			if (firewall != null) {
				client.SetProxySettings (firewall);
			}
			client.SetProxySettings (GetProxySettings2 ());

			json.SetDomMode (true);
			json.SetParseOptions (3);

			url.SetContent ((string)null);
			url.Add (relativeUri);
			log.SetFormatted ("Get url: %s\r\n", new object[] { url.ToText () });

			client.Get (url.ToText ());
			log.Add (client.GetResponseHeaders ());
			log.Add ("\r\n");

			url.SetContent (client.GetResponseBytes ());

			LogRequestInfo (log.ToText (), "Info");

			json.FeedText (url.ToText ());

			json.SelectPathOrThrow ("/json/AccessKeyId");
			accessKey.SetContent (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/SecretAccessKey");
			secretKey.SetContent (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Token");
			sessionToken.SetContent (json.GetCurrentRawText ());
		}
		catch (Exception ex) {
			url.SetContent ("Failed to retrieve temporary security credentials from ECS container: ");
			url.Add (PgpException.GetExceptionMessage (ex));
			throw new PgpException (202, url.ToText ());
		}

		LogRequestInfo ("Retrieve temporary security credentials successfully", "Info");
	}

	public void AssumeRole () {
		TextBuffer message = new TextBuffer ();
		message.SetFormatted ("AssumeRole: AssumeRoleARN=%s,AssumeRoleSessionName=%s,AssumeRoleDuration=%d",
			new object[] { assumeRoleArn.ToText (), assumeRoleSessionName.ToText (), assumeRoleDuration });
		LogRequestInfo (message.ToText (), "Info");

		if (assumeRoleExpiration > 0) {
			if (assumeRoleExpiration > SystemUtils.GetUnixTimeMillis ()) {
				LogRequestInfo ("AssumeRole: The current access key and secret key is not expired, reuse it", "Info");
				return;
			}

			LogRequestInfo ("AssumeRole: The current access key and secret key is expired, get a new one", "Info");
		}

		assumeRoleExpiration = 0;

		HttpRequestClient client = new HttpRequestClient (null, new object ());
		XmlStreamParser parser = new XmlStreamParser (null, new object ());

		TextBuffer url = new TextBuffer ();
		TextBuffer payloadHash = new TextBuffer ();
		TextBuffer signature = new TextBuffer ();
		TextBuffer headerText = new TextBuffer ();
		TextBuffer responseText = new TextBuffer ();

		ObjectList headers = new ObjectList ();
		ObjectList queryItems = new ObjectList ();

		client.GetConfiguration ();
		parser.SetBuildDom (true);

		payloadHash.Add ("");

		url.Add ("https://sts.amazonaws.com/");

		AddHeader (queryItems, "Version", "2011-06-15", false);
		AddHeader (queryItems, "Action", "AssumeRole", false);
		AddHeader (queryItems, "RoleSessionName", assumeRoleSessionName.ToText (), false);
		AddHeader (queryItems, "RoleArn", assumeRoleArn.ToText (), false);
		AddResponseIntHeaderIf (assumeRoleDuration > 0, "DurationSeconds", assumeRoleDuration);

		if (assumeRoleDuration > 0) {
			TextBuffer duration = new TextBuffer ();
			duration.AddInt (assumeRoleDuration);
			AddHeader (queryItems, "DurationSeconds", duration.ToText (), false);
		}

		for (int i = 0; i < queryItems.GetCount (); i++) {
			SortKey item = (SortKey)queryItems.Get (i);

			url.AddChar (i > 0 ? '&' : '?');
			url.AddUrlEncoded (item.GetKeyPart ());

			url.AddChar ('=');
			url.AddUrlEncoded (item.GetValuePart ());
		}

		if (signingSessionToken.ByteCount () > 0 && serviceProvider != 2) {
			AddHeader (headers, "x-amz-security-token", signingSessionToken.ToText (), false);
		}

		AddHeader (headers, "x-amz-content-sha256", payloadHash.ToText (), false);

		ConfigureSigner ();
		signer.SetCredentials (signingAccessKey.ToText (), signingSecretKey.ToText (), "sts");
		signer.SignV4 (false, "GET", DefaultRegion, url.ToText (), queryItems, headers, payloadHash.ToText (), signature);

		client.SetAuthorizationHeader (signature.ToText ());

		for (int i = 0; i < headers.GetCount (); i++) {
			SortKey header = (SortKey)headers.Get (i);
			if (CompareIgnoreCase (header.GetKeyPart (), "date") == 0
				|| CompareIgnoreCase (header.GetKeyPart (), "x-amz-date") == 0
				|| CompareIgnoreCase (header.GetKeyPart (), "x-amz-content-sha256") == 0
				|| CompareIgnoreCase (header.GetKeyPart (), "x-amz-security-token") == 0) {
				headerText.Add (header.GetKeyPart ());
				headerText.Add (": ");
				headerText.Add (header.GetValuePart ());
				headerText.Add ("\r\n");
			}
		}

		client.SetOtherHeaders (headerText.ToText ());
		client.SetUrl (url.ToText ());

		client.SetPostData (SecurityProvider.EmptyBytes);
		client.StartRequest (1);

		byte[] response = client.GetResponseBytes ();
		if (ByteBuffer2.StartsWith (response, TransferBase.UtfByteOrderMark)) {
			responseText.SetContent (Configuration.GetString (response, TransferBase.UtfByteOrderMark.Length, response.Length - TransferBase.UtfByteOrderMark.Length));
		}
		else {
			responseText.SetContent (Configuration.GetString (response));
		}

		message.SetContent ("AssumeRole: receive response \n");

		LogRequestInfo (message.ToText (), "Info");

		parser.WriteText (responseText.ToText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/AccessKeyId");
		accessKey.SetContent (parser.GetDomText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/SecretAccessKey");
		secretKey.SetContent (parser.GetDomText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/SessionToken");
		sessionToken.SetContent (parser.GetDomText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/Expiration");
		DateTime expires = SyndicationDate.ParseDateWithFormats (parser.GetDomText (),
			new string[] { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ" },
			false);
		assumeRoleExpiration = new SyndicationDate (expires).GetUtcUnixMilliseconds () - 60000;
	}

	private void ParseBucketList () {
		string ownerId = PathIsValid ("/ListAllMyBucketsResult/Owner/ID") ? GetCharsetModeValue () : "";
		string ownerName = PathIsValid ("/ListAllMyBucketsResult/Owner/DisplayName") ? GetCharsetModeValue () : "";

		TextBuffer path = new TextBuffer ();

		SetPath2 ("/ListAllMyBucketsResult/Buckets");

		for (int count = base.Address (), i = 1; i <= count; i++) {
			TBucket bucket = NewBucketEntry ();

			path.SetFormatted ("/ListAllMyBucketsResult/Buckets/[%d]", new object[] { i });

			ParseBucketEntry (path.ToText (), ownerId, ownerName, bucket);

			GetBucketItems ().Add (bucket);
			NotifyBucketAdded (bucket.GetFirstPart (), bucket.GetSecondPart (), bucket.GetThirdPart (), bucket.GetFourthPart ());

			IsContentLengthZero ();
		}
	}

	private void ParseBucketEntry (string path, string ownerId, string ownerName, TBucket bucket) {
		if (PathPartsAreValid (path, "/CreationDate")) {
			bucket.SetSecondPart (GetCharsetModeValue ());
		}

		if (PathPartsAreValid (path, "/Name")) {
			bucket.SetFirstPart (GetCharsetModeValue ());
		}

		bucket.SetFourthPart (ownerName);
		bucket.SetThirdPart (ownerId);
	}

	private void ParseMetadataHeaders () {
		ObjectList headers = GetRequestHeaders ();
		for (int i = 0; i < headers.GetCount (); i++) {
			TextAccumulator header = (TextAccumulator)headers.Get (i);
			string name = header.GetPrefix ();

			if (CompareOrdinalLength ("x-amz-meta-", name, 11) == 0
				|| CompareOrdinalLength ("x-goog-meta-", name, 12) == 0) {
				AddMetadata (name, header.GetContent ());
			}
		}
	}

	private void ParseObjectList (string root, bool includePrefixes) {
		TextBuffer path = new TextBuffer ();
		SetPath2 (root);

		for (int count = base.Address (), i = 1; i <= count; i++) {
			path.SetFormatted ("%s/[%d]", new object[] { root, i });
			SetPath2 (path.ToText ());

			if (PathExists (path.ToText (), "/Key")) {
				TObject item = NewObjectEntry ();
				ParseObjectEntry (path.ToText (), item);
				GetObjectItems ().Add (item);

				NotifyObjectInfo (BucketName.ToText (), item.GetSecondLabel (), item.GetFirstLabel (), item.GetSizeLimit (), item.GetKeyValue (), item.GetFourthLabel (),
					item.GetThirdLabel (), item.GetSixthLabel (), item.GetSeventhLabel (), item.GetIsDefault (), item.GetIsEnabled ());
				IsContentLengthZero ();
			}
			else if (includePrefixes && ((SecurityProvider)this).CompareOrdinal ("CommonPrefixes", GetState ()) == 0) {
				for (int prefixCount = base.Address (), j = 1; j <= prefixCount; j++) {
					AppendIndex (path.ToText (), j);
					NotifyPrefixFound (BucketName.ToText (), GetCharsetModeValue ());

					if (storePrefixList) {
						prefixList.PushString (GetCharsetModeValue ());
					}
				}
			}
		}
	}

	private void ParseObjectEntry (string path, TObject item) {
		SetPath2 (path);

		bool isVersion = ((SecurityProvider)this).CompareOrdinal ("Version", GetState ()) == 0;

		string headerVersion = "";

		if (!isVersion) {
			headerVersion = GetHeaderValue ("x-amz-version-id");

			if (((SecurityProvider)this).GetLength (headerVersion) != 0) {
				isVersion = true;
			}
		}

		if (!isVersion && ((SecurityProvider)this).CompareOrdinal ("DeleteMarker", GetState ()) == 0
			|| isVersion && PathPartsAreValid (path, "/DeletedTime") && ((SecurityProvider)this).GetLength (GetCharsetModeValue ()) > 0) {
			item.SetIsEnabled (isVersion = true);
		}
		if (PathPartsAreValid (path, "/ETag")) {
			item.SetKeyValue (GetCharsetModeValue ());
		}
		if (PathPartsAreValid (path, "/LastModified")) {
			item.SetFirstLabel (GetCharsetModeValue ());
		}
		if (PathPartsAreValid (path, "/Key")) {
			item.SetSecondLabel (GetCharsetModeValue ());
		}
		if (PathPartsAreValid (path, "/Owner/DisplayName")) {
			item.SetThirdLabel (GetCharsetModeValue ());
		}
		if (PathPartsAreValid (path, "/Owner/ID")) {
			item.SetFourthLabel (GetCharsetModeValue ());
		}
		if (PathPartsAreValid (path, "/Size")) {
			item.SetSizeLimit (EvaluateLong ());
		}
		if (PathPartsAreValid (path, "/StorageClass")) {
			item.SetFifthLabel (GetCharsetModeValue ());
		}
		if (PathPartsAreValid (path, "/UploadId")) {
			item.SetSixthLabel (GetCharsetModeValue ());
		}

		if (isVersion) {
			if (PathPartsAreValid (path, "/IsLatest")) {
				item.SetIsDefault (IsTrue ());
			}
			if (PathPartsAreValid (path, serviceProvider != 2 ? "/VersionId" : "/Generation")) {
				item.SetSeventhLabel (GetCharsetModeValue ());
			}

			if (((SecurityProvider)this).GetLength (item.GetSeventhLabel ()) == 0) {
				item.SetSeventhLabel (headerVersion);
			}
		}
	}

	private void ParseObjectHeaders (string objectName, string version, TObject item) {
		item.SetIsEnabled (CompareIgnoreCase ("true", GetHeaderValue ("x-amz-delete-marker")) == 0);
		item.SetKeyValue (GetHeaderValue ("ETag"));
		item.SetFirstLabel (GetHeaderValue ("Last-Modified"));
		item.SetSecondLabel (objectName);
		item.SetSizeLimit (((SecurityProvider)this).ParseLong (GetHeaderValue ("Content-Length")));
		item.SetFifthLabel (GetHeaderValue (serviceProvider != 2 ? "x-amz-storage-class" : "x-goog-storage-class"));

		item.SetSeventhLabel (((SecurityProvider)this).GetLength (version) == 0
			? GetHeaderValue ("x-amz-version-id")
			: version);

		if (((SecurityProvider)this).GetLength (item.GetFifthLabel ()) == 0) {
			item.SetFifthLabel ("STANDARD");
		}
	}

	private void ParsePartList (ObjectList parts, bool notify) {
		string key = PathIsValid ("/ListPartsResult/Key") ? GetCharsetModeValue () : "";
		string ownerId = PathIsValid ("/ListPartsResult/Owner/ID") ? GetCharsetModeValue () : "";
		string ownerName = PathIsValid ("/ListPartsResult/Owner/DisplayName") ? GetCharsetModeValue () : "";

		TextBuffer path = new TextBuffer ();

		SetPath2 ("/ListPartsResult");

		for (int count = base.Address (), i = 1; i <= count; i++) {
			path.SetFormatted ("/ListPartsResult/[%d]", new object[] { i });
			SetPath2 (path.ToText ());

			if (((SecurityProvider)this).CompareOrdinal ("Part", GetState ()) == 0) {
				TPart part = NewPartEntry ();
				ParsePartEntry (path.ToText (), key, ownerId, ownerName, part);
				parts.Add (part);

				if (notify) {
					OnPartAdded (part.GetVersion (), part.GetReceiverId (), part.GetControlNumber (), part.GetSequence (),
						part.GetSenderId (), part.GetTypeText (), part.GetDateText ());
				}
			}
		}
	}

	private void ParsePartEntry (string path, string key, string ownerId,
		string ownerName, TPart part) {
		if (PathPartsAreValid (path, "/ETag")) {
			part.SetSenderId (GetCharsetModeValue ());
		}

		if (PathPartsAreValid (path, "/LastModified")) {
			part.SetControlNumber (GetCharsetModeValue ());
		}

		part.SetReceiverId (key);
		part.SetDateText (ownerName);
		part.SetTypeText (ownerId);

		if (PathPartsAreValid (path, "/PartNumber")) {
			part.SetVersion (EvaluateInt ());
		}

		if (PathPartsAreValid (path, "/Size")) {
			part.SetSequence (EvaluateLong ());
		}
	}

	private void UploadMultipart (string objectName, long length) {
		TextBuffer tempFile = new TextBuffer ();
		bool encrypted = false;

		try {
			verboseLogging = true;
			GetEncodeUrl ();

			if (!(multipartUploadId.ByteCount () > 0)) {
				multipartUploadId.SetContent (InitiateMultipartUpload (objectName));
				partNumber = 1;
			}

			if (StartByte < length) {
				if (length > 0 || downloadTarget != null) {
					if (HasEncryptionInput ()) {
						GetTempPathFile (tempFile);
						EncryptOrDecrypt (tempFile.ToText (), true, ContentBuffer, downloadTarget);
						encrypted = true;
						length = GetRemoteFileSize (tempFile.ToText ());
					}
				}
				multipartObjectName.SetContent (objectName);
				ProcessTransfer (length, ContentBuffer, tempFile.ToText ());
			}

			CompleteMultipartUpload (objectName, multipartUploadId.ToText ());

			StartByte = 0;
			partNumber = 0;
			multipartUploadId.ClearContent ();
		}
		finally {
			verboseLogging = false;
			multipartObjectName.ClearContent ();

			if (encrypted) {
				DeleteLocalFile (tempFile.ToText ());
			}

			ResetAfterTransfer ();
		}
	}

	protected internal void UploadPartContent (string url, int action, bool includeMd5) {
		GetRequestUrl ();

		TextBuffer tempFile = new TextBuffer ();
		bool encrypted = false;
		long length = GetUploadLength (ContentBuffer);

		if (length > 0 || downloadTarget != null) {
			if (HasEncryptionInput ()) {
				GetTempPathFile (tempFile);
				EncryptOrDecrypt (tempFile.ToText (), true, ContentBuffer, downloadTarget);

				encrypted = true;
				length = GetRemoteFileSize (tempFile.ToText ());
			}
		}

		try {
			EnterProgress (length);

			if (includeMd5) {
				TextBuffer md5 = new TextBuffer ();
				ComputeHash (7, tempFile.ToText (), null, true, md5);
				AddRequestHeader ("Content-MD5", md5.ToText ());
			}

			ComputeHash (2, tempFile.ToText (), null, false, PayloadHash);

			if (TryDeleteRemote (tempFile.ToText ())) {
				SendBytes (url, action, ContentBuffer.GetBytes (), ContentBuffer.ByteCount (), true);
				return;
			}

			SendRequest (url, action, "");
		}
		finally {
			GetRequestRecordingText ();

			if (encrypted) {
				DeleteLocalFile (tempFile.ToText ());
			}

			verboseLogging = false;
			ResetAfterTransfer ();
		}
	}

	protected internal void RequireBucket () {
		if (BucketName.ByteCount () == 0) {
			throw new PgpException (604, "Bucket must be set before attempting this action.");
		}
	}

	protected internal override void OnChunkTransferred (ByteBuffer3 chunk, long offset) {
		try {
			TextBuffer url = new TextBuffer ();
			ComposeUrl (BucketName.ToText (), multipartObjectName.ToText (), url);

			AddResponseIntHeader ("partNumber", partNumber);
			AddResponseHeader (UploadIdParam, multipartUploadId.ToText ());

			if (IncludeObjectMd5) {
				TextBuffer md5 = new TextBuffer ();
				ComputeHash (7, "", chunk, true, md5);
				AddRequestHeader ("Content-MD5", md5.ToText ());
			}

			ComputeHash (2, "", chunk, false, PayloadHash);

			SendBytes (url.ToText (), 5, chunk.GetBytes (), chunk.ByteCount (), true);

			StartByte += chunk.ByteCount ();
			partNumber++;
		}
		finally {
			ResetAfterTransfer ();
		}
	}

	private string GetVersionParamName () {
		if (serviceProvider == 2) {
			return "generation";
		}

		return VersionIdParam;
	}

	public void StreamObject (string objectName) {
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.ToText (), objectName, url);

		ResumeIfNeeded (true);
		RequestHeaders2.Clear ();
		ResponseHeaders.Clear ();

		if (RangeHeader.ByteCount () == 0 && StartByte > 0) {
			TextBuffer range = new TextBuffer ();
			range.SetContent ("bytes=");

			range.AddNumber (StartByte);
			range.AddChar ('-');
			AddRequestHeader ("Range", range.ToText ());
		}

		if (ifMatch.ByteCount () > 0) {
			AddRequestHeader ("If-Match", ifMatch.ToText ());
		}

		SetRangeSpec (RangeHeader.ToText ());
		StartDownload (true);

		TextBuffer resource = new TextBuffer ();
		BuildResourcePath (url.ToText (), resource);

		AddPayloadHeaders (SecurityProvider.EmptyBytes, 0);
		PrepareHeaders ();
		SignRequest (1, resource.ToText ());
		ApplyRequestHeaders ();
		SetUrl (resource.ToText ());

		SetPostDataRange (SecurityProvider.EmptyBytes, 0, 0);
		ParseLong ("GET");

		if (!IsConnected ()) {
			EndReceive ();
		}

		string requestText = GetRequestText ("GET");
		LogRequestInfo (TransformHeadersForLog (requestText), "Info");
		SendWithFlags (Configuration.EncodeString (requestText), 1);

		// Line mode, so the status line can be read here before the body.
		ConfigureReceiveMode (new byte[] { 13, 10 }, 0, true);

		while (IsConnected () && ResponseState == 0) {
			string statusLine = Log (0, GetHttpErrorEncoding ());

			if (!GetStatusCode (statusLine).StartsWith (SuccessStatusPrefix, StringComparison.Ordinal)) {
				throw new PgpException (151, statusLine);
			}

			ResponseState = 1;

			SetSendEnabled (true);
		}
	}

	public void Release () {
		GetPath ();
	}

	private void AddQueryParams (bool skipExisting) {
		for (int i = 0; i < queryParams.GetCount (); i++) {
			SortKey param = (SortKey)queryParams.Get (i);

			if (!skipExisting || !HasHeader (ResponseHeaders, param.GetKeyPart ())) {
				AddResponseHeader (param.GetKeyPart (), param.GetValuePart ());
			}
		}
	}

	private void BuildResourcePath (string resource, TextBuffer path) {
		path.SetContent (resource);
		path.TrimWhiteSpace ();

		int queryStart = path.IndexOfChar ('?');
		if (queryStart > -1) {
			ValueStack pairs = new ValueStack ();
			ParseValues (path.GetTextFrom (queryStart + 1), "&", pairs);
			path.KeepOnly (0, queryStart);

			TextBuffer name = new TextBuffer ();
			TextBuffer value = new TextBuffer ();

			for (int i = 0; i < pairs.Count (); i++) {
				name.SetContent (pairs.ItemAsText (i));
				int equals = name.IndexOfChar ('=');
				if (equals < 0 || equals >= name.ByteCount () - 1) {
					value.ClearContent ();
				}
				else {
					if (equals <= 0) {
						continue;
					}
					value.SetContent (name.GetTextFrom (equals + 1));
					name.KeepOnly (0, equals);
				}

				AddResponseHeader (name.ToText (), value.ToText ());
			}
		}

		if (serviceProvider == 1) {
			int index = FindHeaderIndex (ResponseHeaders, UploadIdParam);
			if (index > -1) {
				SortKey param = (SortKey)ResponseHeaders.Get (index);
				TextBuffer decoded = new TextBuffer ();
				decoded.SetContent (param.GetValuePart ());
				decoded.ReplaceAll ("%7E", "~");
				param.SetValuePart (decoded.ToText ());
			}
		}

		for (int i = 0; i < ResponseHeaders.GetCount (); i++) {
			SortKey param = (SortKey)ResponseHeaders.Get (i);

			path.AddChar (i > 0 ? '&' : '?');
			path.AddUrlEncoded (param.GetKeyPart ());

			if (SubresourceNames.IndexOf (param.GetKeyPart ()) < 0) {
				path.AddChar ('=');
				path.AddUrlEncoded (param.GetValuePart ());
			}
		}
	}

	private void AddPayloadHeaders (byte[] data, int length) {
		if (sendContentMd5) {
			ByteBuffer3 buffer = new ByteBuffer3 ();
			buffer.AppendBytes (data, length);

			ComputeHash (7, "", buffer, true, ContentHeaders);
			AddRequestHeader ("Content-MD5", ContentHeaders.ToText ());
		}

		if (PayloadHash.ByteCount () == 0) {
			TextBuffer text = new TextBuffer ();
			text.SetContent (data, length);
			RequestSigner.Sha256Hex (text, PayloadHash);
		}

		AddRequestHeader ("x-amz-content-sha256", PayloadHash.ToText ());
	}

	private void PrepareHeaders () {
		TextBuffer line = new TextBuffer ();

		if (awsProfile.ByteCount () > 0) {
			LoadProfile (awsProfile.ToText ());
		}

		if (useEc2RoleCredentials && serviceProvider == 0 && !profileLoaded) {
			LoadEc2Credentials ();
		}

		if (useEcsRoleCredentials && serviceProvider == 0) {
			FetchEcsCredentials ();
		}

		if (assumeRoleArn.ByteCount () > 0 && assumeRoleSessionName.ByteCount () > 0 && serviceProvider == 0) {
			AssumeRole ();
		}

		AddRequestHeader ("x-amz-s3-version", S3ApiVersion);

		if (userToken.ByteCount () > 0 && serviceProvider == 0) {
			line.SetFormatted ("{UserToken}%s", new object[] { userToken.ToText () });
			AddRequestHeader ("x-amz-security-token", line.ToText ());
		}

		if (productToken.ByteCount () > 0 && serviceProvider == 0) {
			line.SetFormatted ("{ProductToken}%s", new object[] { productToken.ToText () });
			AddRequestHeader ("x-amz-security-token", line.ToText ());
		}

		if (sessionToken.ByteCount () > 0 && serviceProvider != 2) {
			AddRequestHeader ("x-amz-security-token", sessionToken.ToText ());
		}

		StringTokenizer tokens = new StringTokenizer ();
		SortKey header = null;

		tokens.Initialize (rawHeaders.ToText (), "\r\n");
		tokens.SetSkipDelimiters (true);

		while (tokens.HasMoreTokens ()) {
			line.SetContent (tokens.ReadNextToken ());

			int colon = line.IndexOfChar (':');
			if (colon >= 0) {
				header = new SortKey ();

				header.SetKeyPartWithIndex (line.ToText (), colon);

				line.RemoveStart (colon + 1);
				line.TrimTrailingWhiteSpace ();

				header.SetValuePart (line.ToText ());

				RequestHeaders2.Add (header);
			}
			else if (header != null) {
				line.TrimTrailingWhiteSpace ();

				header.SetValueRaw (" ");
				header.SetValueRaw (line.ToText ());
			}
		}

		if (serviceProvider == 2 && authorization.ByteCount () > 0 && projectId.ByteCount () > 0) {
			for (int i = 0; i < RequestHeaders2.GetCount (); i++) {
				header = (SortKey)RequestHeaders2.Get (i);

				header.SetKeyPartPair ("x-amz-", "x-goog-");
			}
		}
	}

	private void DetectSigningRegion (string url, TextBuffer region) {
		if (!autoDetectSigningRegion && Region.ByteCount () > 0) {
			region.SetContent (Region.ToText ());
			return;
		}

		TextBuffer host = new TextBuffer ();

		if (serviceProvider == 2 || serviceProvider == CustomProvider && CustomUrl.ContainsText (RegionPlaceholder)) {
			region.SetContent (Region.ToText ());
			return;
		}

		host.SetContent (url);
		host.TrimLeadingWhiteSpace ();

		int index = host.IndexOfText ("://");
		if (index >= 0) {
			host.RemoveFirst (index + 3);
		}

		region.ClearContent ();

		if (host.ContainsText (AccelerateEndpoint)) {
			region.SetContent (Region.ByteCount () > 0 ? Region.ToText () : DefaultRegion);
			return;
		}

		if (host.ContainsText ("s3.amazonaws.com") || host.ContainsText ("s3.wasabisys.com")) {
			region.SetContent (GetDefaultRegion ());
			return;
		}

		if (UsesVirtualHostStyle () && BucketName.ByteCount () > 0) {
			int bucketIndex = host.IndexOfText (BucketName.ToText ());

			index = bucketIndex;
			if (bucketIndex >= 0 && host.GetCharAt (index + BucketName.ByteCount ()) == '.') {
				host.RemoveFirst (index + BucketName.ByteCount () + 1);
			}
		}

		if (serviceProvider == 0) {
			TextBuffer hostOnly = new TextBuffer ();
			hostOnly.SetContent (host);
			index = hostOnly.IndexOfText ("/");
			if (index > 0) {
				hostOnly.KeepOnly (0, index);
			}

			if ((index = hostOnly.IndexOfText ("s3.dualstack.")) >= 0) {
				host.RemoveFirst (index + 13);
			}
			else if ((index = hostOnly.IndexOfText ("s3-accesspoint.")) >= 0) {
				host.RemoveFirst (index + 15);
			}
			else if ((index = hostOnly.IndexOfText ("s3-website-")) >= 0) {
				host.RemoveFirst (index + 11);
			}
			else if ((index = hostOnly.IndexOfText ("s3-website.")) >= 0) {
				host.RemoveFirst (index + 11);
			}
			else if ((index = hostOnly.IndexOfText ("s3-fips-")) >= 0) {
				host.RemoveFirst (index + 8);
			}
			else if ((index = hostOnly.IndexOfText ("s3-fips.")) >= 0) {
				host.RemoveFirst (index + 8);
			}
			else if ((index = hostOnly.IndexOfText ("s3-")) >= 0) {
				host.RemoveFirst (index + 3);
			}
		}

		if (((SecurityProvider)this).GetLength (GetEndpointPrefix ()) > 0) {
			if ((index = host.IndexOfText (GetEndpointPrefix ())) >= 0) {
				host.RemoveFirst (index + ((SecurityProvider)this).GetLength (GetEndpointPrefix ()));
			}
		}

		bool found = false;
		if (((SecurityProvider)this).GetLength (GetEndpointSuffix (serviceProvider)) > 0) {
			if ((index = host.IndexOfText (GetEndpointSuffix (serviceProvider))) > 0) {
				host.KeepOnly (0, index);
				region.SetContent (host.ToText ());

				if (serviceProvider == 0 && region.EqualTo ("external-1")) {
					region.SetContent (DefaultRegion);
				}
				found = true;
			}
		}

		if (!found) {
			if ((index = host.IndexOfText ("s3.")) >= 0) {
				host.RemoveFirst (index + 3);
			}

			int dot = host.IndexOfChar ('.');
			index = dot;
			if (dot >= 0 && index != host.LastIndexOf ('.')) {
				host.KeepOnly (0, index);
				region.SetContent (host.ToText ());
			}
		}

		if (region.ByteCount () == 0) {
			region.SetContent (Region.ByteCount () > 0 ? Region.ToText () : GetDefaultRegion ());
		}

		if (region.ByteCount () == 0) {
			throw new PgpException (202, "Unable to detect region string to use for signature calculation; please set the Region property.");
		}
	}

	private void SignRequest (int action, string resource) {
		if (serviceProvider == 2 && authorization.ByteCount () > 0 && projectId.ByteCount () > 0) {
			AddRequestHeader ("x-goog-project-id", projectId.ToText ());
			SetAuthorizationHeader (authorization.ToText ());
			return;
		}

		if (useAnonymousAuthentication) {
			return;
		}

		TextBuffer method = new TextBuffer ();
		TextBuffer region = new TextBuffer ();
		TextBuffer signature = new TextBuffer ();

		WriteHttpAction (action, method);
		DetectSigningRegion (resource, region);

		ConfigureSigner ();

		if (signatureVersion.EqualTo ("2")) {
			signer.SignV2 (method.ToText (), resource, base.GetContentType (), ResponseHeaders, RequestHeaders2, signature);
			SetAuthorizationHeader (signature.ToText ());
			return;
		}

		signer.SignV4 (false, method.ToText (), region.ToText (), resource, ResponseHeaders, RequestHeaders2, PayloadHash.ToText (), signature);
		SetAuthorizationHeader (signature.ToText ());
	}

	private void ApplyRequestHeaders () {
		TextBuffer text = new TextBuffer ();
		SortKey header = null;

		for (int i = 0; i < RequestHeaders2.GetCount (); i++) {
			header = (SortKey)RequestHeaders2.Get (i);

			text.Add (header.GetKeyPart ());
			text.Add (": ");
			text.Add (header.GetValuePart ());
			text.Add ("\r\n");
		}

		base.SetOtherHeaders (text.ToText ());
	}

	protected internal override void SendBytes (string resource, int action, byte[] data, int length,
		bool flag) {
		if (length < 0) {
			length = data.Length;
		}

		try {
			TextBuffer path = new TextBuffer ();

			AddQueryParams (false);
			BuildResourcePath (resource, path);

			AddPayloadHeaders (data, length);

			PrepareHeaders ();

			SignRequest (action, path.ToText ());

			ApplyRequestHeaders ();

			base.SetUrl (path.ToText ());

			if (length > 0) {
				SetDataStream (new ByteArrayDataSource (data, 0, length));
			}
			else {
				SetPostData (SecurityProvider.EmptyBytes);
			}

			ExecuteRequest (action, flag);
		}
		finally {
			if (!verboseLogging) {
				GetEncodeUrl ();
			}

			GetAllowCompression ();
			ResetAfterTransfer ();
		}
	}

	protected internal override void ResetAfterTransfer () {
		base.ResetAfterTransfer ();

		PayloadHash.ClearContent ();
		sendContentMd5 = false;

		SetAuthorizationHeader ("");
		base.SetContentType ("");
		base.SetOtherHeaders ("");
		SetRangeSpec ("");
	}

	protected internal override void HandleErrorBody (TextBuffer body) {
		TextBuffer message = new TextBuffer ();

		InitializeNavigator ();

		try {
			Navigator.SetInputData (body.ToText ());
			Navigator.ParseInput ();
			SetPath2 ("/Error/Code");
			message.SetContent (GetCharsetModeValue ());

			if (PathIsValid ("/Error/Message")) {
				message.Add (": ");
				message.Add (GetCharsetModeValue ());
			}
			if (PathIsValid ("/Error/Details")) {
				message.Add (" (Details: ");
				message.Add (GetCharsetModeValue ());
				message.AddChar (')');
			}
			if (PathIsValid ("/Error/Endpoint")) {
				message.AddFormatted (" (Endpoint: %s)", new object[] { GetCharsetModeValue () });
			}
		}
		catch (Exception) {
			message.SetContent (body.ToByteArray ());
		}

		throw new PgpException (TransferBase.ServerError, message.ToText ());
	}

	private void CheckErrorResponse () {
		if (NodeExists ("/Error/Code")) {
			ContentHeaders.ClearContent ();
			ReadResponseText (ContentHeaders);
			ContentHeaders.TrimTrailingWhiteSpace ();
			HandleErrorBody (ContentHeaders);
		}
	}

	protected internal string TransformHeadersForLog (string text) {
		if (accessKey.ByteCount () > 0 && IsTransportEncrypted ()) {
			return text.Replace (accessKey.ToText (), "******");
		}

		return text;
	}

	public virtual void NotifyBucketAdded (string name, string creationDate, string ownerId, string ownerName) {
		if (relay != null) {
			relay.ForwardLink (name, creationDate, ownerId, ownerName);
		}
	}

	public virtual void NotifyMetadataChanged (string name, string value) {
		if (relay != null) {
			relay.ReportIgnored (name, value);
		}
	}

	public virtual void NotifyObjectInfo (string bucket, string objectName, string lastModified, long size,
		string etag, string ownerId, string ownerName, string uploadId,
		string versionId, bool isLatest, bool isDeleted)
	{
		NotifyObjectAdded (objectName, lastModified, size, etag, ownerId, ownerName, uploadId, versionId, isLatest, isDeleted);
	}

	public virtual void NotifyObjectAdded (string objectName, string lastModified, long size,
		string etag, string ownerId, string ownerName, string uploadId, string versionId,
		bool isLatest, bool isDeleted)
	{
		if (relay != null) {
			relay.ForwardEntry (objectName, lastModified, size, etag, ownerId, ownerName, uploadId, versionId, isLatest, isDeleted);
		}
	}

	public virtual void NotifyPrefixFound (string bucket, string prefixName) {
		GetRequestBytes (prefixName);
	}

	public virtual void GetRequestBytes (string prefixName) {
		if (relay != null) {
			relay.ForwardFolder (prefixName);
		}
	}
}

}
