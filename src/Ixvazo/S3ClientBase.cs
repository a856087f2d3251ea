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
		ghg = true;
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

		accessKey.B ();
		accessPolicy.B ();
		multipartUploadId.B ();
		awsProfile.B ();
		awsProfileDir.B ();
		signer.X ();
		PayloadHash.B ();
		BucketName.B ();
		contentDisposition.B ();
		contentRange.B ();
		contentType.B ();
		copyPartRange.B ();
		CustomHttpMethod.B ();
		etag.B ();
		authorization.B ();
		hashCalculator.ResetHash ();
		ifMatch.B ();
		ContentBuffer.ClearContent ();
		delimiter.B ();
		listMarker.B ();
		prefix.B ();
		oracleNamespace.B ();
		partNumberMarker.B ();
		multipartObjectName.B ();
		productToken.B ();
		projectId.B ();
		RangeHeader.B ();
		responseCacheControl.B ();
		responseContentDisposition.B ();
		responseContentEncoding.B ();
		responseContentLanguage.B ();
		responseContentType.B ();
		responseExpires.B ();
		secretKey.B ();
		sessionToken.B ();
		StorageClass.B ();
		uploadId.B ();
		userToken.B ();
		versionId.B ();
		versionIdMarker.B ();
		assumeRoleArn.B ();
		assumeRoleSessionName.B ();
		signingAccessKey.B ();
		signingSecretKey.B ();
		signingSessionToken.B ();

		InitializeSubresourceNames ();
		ConfigureSigner ();
	}

	public string GetSyncLock () {
		return accessKey.H ();
	}

	public void ApplyConfig (string value) {
		accessKey.m (value);
		accessKey.F ();
		signingAccessKey.rY (accessKey);
	}

	public int GetSynchronizeEvents () {
		return cannedAcl;
	}

	public void SetEncryptionAlgorithm (int value) {
		cannedAcl = value;
	}

	public string GetRecordFile () {
		return authorization.H ();
	}

	public void SetRecordFile (string value) {
		authorization.m (value);
	}

	public string IsPlatformSecurityEnabled () {
		return awsProfile.H ();
	}

	public void SetAwsProfile (string value) {
		ClearProfile ();
		LoadProfile (value);
		awsProfile.m (value);
	}

	public string GetPostDataAfterNegotiate () {
		return awsProfileDir.H ();
	}

	public void ParseIntLenient (string value) {
		ClearProfile ();
		awsProfileDir.m (value);
	}

	public string IsWindowsPlatform () {
		return BucketName.H ();
	}

	public void SetEncryptionIV (string value) {
		if (value == null || ((SecurityProvider)this).GetLength (value) == 0) {
			BucketName.m ("");
		}
		else if (enforceBucketNameRestrictions) {
			TextBuffer name = new TextBuffer ();
			name.m (value);

			if (name.rS (".-") >= 0 || name.rS ("-.") >= 0) {
				throw new PgpException (604, "Bucket names cannot contain dashes next to periods.");
			}
			if (name.rI ("-")) {
				throw new PgpException (604, "Bucket names should not end with a dash.");
			}
			if (name.N () > 63 || name.N () < 3) {
				throw new PgpException (604, "Bucket names should be between 3 and 63 characters long.");
			}
			if (name.rf ('_') >= 0) {
				WriteTokenCode (604, "Bucket names should not contain underscores.");
			}
			if (name.rS ("..") >= 0) {
				throw new PgpException (604, "Bucket names should not contain two adjacent periods.");
			}
			if (name.rf (' ') >= 0) {
				throw new PgpException (604, "Bucket names should not contain spaces.");
			}

			char ch;
			for (int i = 0; i < name.N (); i++) {
				ch = name.rC (i);
				if (ch >= 'A' && ch <= 'Z') {
					throw new PgpException (604, "Bucket names should not contain upper-case characters.");
				}
				if (ch >= '\0' && ch < '-' || (ch > '9' && ch < '_' || (ch == '`' || ch > 'z'))) {
					throw new PgpException (604, "Bucket names may contain only lower-case characters, numbers, periods, underscores, and dashes.");
				}
			}

			ch = name.rC (0);
			if (ch == '_' || ch == '-' || ch == '.') {
				throw new PgpException (604, "Bucket names must start with a letter or number.");
			}
			if (LooksLikeIpAddress (name.H ())) {
				throw new PgpException (604, "Bucket names must not be formatted as an IP address (eg: 192.168.5.4).");
			}
			if (serviceProvider == 2) {
				if (name.rX ("goog")) {
					throw new PgpException (604, "Bucket names must not begin with the \"goog\" prefix.");
				}
				if (name.rD ("google")) {
					throw new PgpException (604, "Bucket names must not contain \"google\" or close misspellings (eg: \"g00gle\").");
				}
			}
		}

		BucketName.m (value);
	}

	public ObjectList CleanSession () {
		return GetBucketItems ();
	}

	public string GetAbsoluteTimeout () {
		return contentDisposition.H ();
	}

	public void Head (string value) {
		contentDisposition.m (value);
	}

	public string GetConfiguration () {
		return contentType.H ();
	}

	public void SetThreadCulture (string value) {
		contentType.m (value);
	}

	public string GetDelay () {
		if (!ServiceProviderLocked || serviceProvider != CustomProvider) {
			return GetBaseEndpoint ();
		}
		return CustomUrl.H ();
	}

	public void SetUrl2 (string value) {
		CustomUrl.m (value);
		CustomUrl.O ();
		CustomUrl.rN ('/');

		int index = CustomUrl.rW (RegionPlaceholder);
		if (index >= 0) {
			for (int i = 0; i < ((SecurityProvider)this).GetLength (RegionPlaceholder); i++) {
				CustomUrl.Y (i + index, RegionPlaceholder[i]);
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
		ComposeUrl (BucketName.H (), "", false, url);
		AddResponseHeader (AccelerateParam, "");
		SendRequest (url.H (), 1, "");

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

		ComposeUrl (BucketName.H (), "", false, url);
		AddResponseHeader (AccelerateParam, "");
		body.C ("<AccelerateConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>%s</Status></AccelerateConfiguration>",
			new object[] { enable ? "Enabled" : "Suspended" });
		SendRequest (url.H (), 5, body.H ());

		useTransferAcceleration = enable;
		if (useTransferAcceleration) {
			UseVirtualHosting = true;
		}
	}

	public int GetFragmentSize () {
		return FragmentSize;
	}

	public void SetFragmentSize2 (int value) {
		if (value < 5242880 || value > TransferBase.i) {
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
		return delimiter.H ();
	}

	public void SetEncoding (string value) {
		delimiter.m (value);
	}

	public string GetListMarker () {
		return listMarker.H ();
	}

	public void PassThrough (string value) {
		listMarker.m (value);
	}

	public string GetEncodingType () {
		return prefix.H ();
	}

	public void SetEncodingType (string value) {
		prefix.m (value);
	}

	public string GetOracleNamespace () {
		return oracleNamespace.H ();
	}

	public void SetOracleNamespace (string value) {
		oracleNamespace.m (value);
		oracleNamespace.O ();
		UpdateBaseEndpoint ();
	}

	public string GetRawHeaders () {
		return rawHeaders.H ();
	}

	public void SetRawHeaders (string value) {
		rawHeaders.m (value);
	}

	public ObjectList GetPartList () {
		return GetPartItems ();
	}

	public string GetPartNumberMarker () {
		return partNumberMarker.H ();
	}

	public void SetPartNumberMarker (string value) {
		partNumberMarker.m (value);
	}

	public string GetProjectId () {
		return projectId.H ();
	}

	public void SetProjectId (string value) {
		projectId.m (value);
	}

	public ObjectList GetQueryParams () {
		return queryParams;
	}

	public string GetObjectKey () {
		return RangeHeader.H ();
	}

	public void SetObjectKey (string value) {
		RangeHeader.m (value);
	}

	public string GetRegion () {
		return Region.H ();
	}

	public virtual void SetRegion (string value) {
		Region.m (value);
		Region.C ();

		if (Region.N () == 0) {
			Region.m (GetDefaultRegion ());
		}
		else if (serviceProvider == 0 && Region.rr ("eu")) {
			Region.m ("eu-west-1");
		}

		UpdateBaseEndpoint ();
	}

	public string GetResumableUploadState () {
		if (partNumber <= 0 || multipartUploadId.N () == 0) {
			return "";
		}

		ContentHeaders.rY (multipartUploadId);
		ContentHeaders.r ("<#[|]#>");
		ContentHeaders.X (partNumber);
		return ContentHeaders.H ();
	}

	public void SetResumableUploadState (string value) {
		ValueStack parts = new ValueStack ();
		ParseValues (value, "<#[|]#>", parts);

		if (parts.Count () != 2) {
			throw new PgpException (202, "Invalid ResumableUploadState value.");
		}

		multipartUploadId.m (parts.ItemAsText (0));
		partNumber = parts.ItemAsInt (1);

		if (partNumber <= 0) {
			throw new PgpException (202, "Invalid ResumableUploadState value.");
		}
	}

	public string GetBaseEndpoint () {
		return BaseEndpoint.H ();
	}

	public void SetBaseEndpoint (string value) {
		BaseEndpoint.m (value);
		BaseEndpoint.O ();

		if (BaseEndpoint.rI ("/")) {
			BaseEndpoint.N (0, BaseEndpoint.N () - 1);
		}
	}

	public string GetSecretAccessKey () {
		return secretKey.H ();
	}

	public void SetSecretAccessKey (string value) {
		secretKey.m (value);
		secretKey.F ();
		signingSecretKey.rY (secretKey);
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
		return versionId.H ();
	}

	public void SetVersionId (string value) {
		versionId.m (value);
	}

	public string GetVersionIdMarker () {
		return versionIdMarker.H ();
	}

	public void SetVersionIdMarker (string value) {
		versionIdMarker.m (value);
	}

	public bool IsVersioningEnabled () {
		if (BucketName.N () == 0) {
			return false;
		}

		if (serviceProvider == 4) {
			return true;
		}

		try {
			TextBuffer url = new TextBuffer ();
			ComposeUrl (BucketName.H (), "", false, url);
			AddResponseHeader (VersioningParam, "");
			SendRequest (url.H (), 1, "");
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

		ComposeUrl (BucketName.H (), "", false, url);
		AddResponseHeader (VersioningParam, "");
		body.C ("<VersioningConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>%s</Status></VersioningConfiguration>",
			new object[] { enable ? "Enabled" : "Suspended" });
		SendRequest (url.H (), 5, body.H ());
	}

	public string GetEtag () {
		return etag.H ();
	}

	public override void Reset () {
		base.Reset ();
		InitializeState ();
	}

	public void ClearCollections () {
		LocalPath2.Clear ();
		metadataEntries.Clear ();
		queryParams.Clear ();
		rawHeaders.B ();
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
				return awsProfileDir.H ();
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
			return contentRange.H ();
		}
		else if (property.IsNamed ("ContentType")) {
			if (property.IsValueless ()) {
				return GetConfiguration ();
			}
			SetThreadCulture (property.GetValue ());
		}
		else if (property.IsNamed ("CopyPartRange")) {
			if (property.IsValueless ()) {
				return copyPartRange.H () ?? "";
			}
			copyPartRange.m (property.GetValue ());
		}
		else if (property.IsNamed ("CustomHTTPMethod")) {
			if (property.IsValueless ()) {
				return CustomHttpMethod.H ();
			}
			CustomHttpMethod.m (property.GetValue ());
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
			return etag.H ();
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
				return ifMatch.H ();
			}
			ifMatch.m (property.GetValue ());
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
			return signer.F ();
		}
		else if (property.IsNamed ("LastStringToSign") && property.IsValueless ()) {
			return signer.B ();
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
				return productToken.H ();
			}
			productToken.m (property.GetValue ());
		}
		else if (property.IsNamed ("Region")) {
			if (property.IsValueless ()) {
				return GetRegion ();
			}
			SetRegion (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseCacheControl")) {
			if (property.IsValueless ()) {
				return responseCacheControl.H ();
			}
			responseCacheControl.m (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseContentDisposition")) {
			if (property.IsValueless ()) {
				return responseContentDisposition.H ();
			}
			responseContentDisposition.m (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseContentEncoding")) {
			if (property.IsValueless ()) {
				return responseContentEncoding.H ();
			}
			responseContentEncoding.m (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseContentLanguage")) {
			if (property.IsValueless ()) {
				return responseContentLanguage.H ();
			}
			responseContentLanguage.m (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseContentType")) {
			if (property.IsValueless ()) {
				return responseContentType.H ();
			}
			responseContentType.m (property.GetValue ());
		}
		else if (property.IsNamed ("ResponseExpires")) {
			if (property.IsValueless ()) {
				return responseExpires.H ();
			}
			responseExpires.m (property.GetValue ());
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
				return sessionToken.H ();
			}
			sessionToken.m (property.GetValue ());
		}
		else if (property.IsNamed ("SignatureVersion")) {
			if (property.IsValueless ()) {
				return signatureVersion.H ();
			}
			signatureVersion.m (property.GetValue ());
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
				return StorageClass.H ();
			}
			StorageClass.m (property.GetValue ());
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
				return userToken.H ();
			}
			userToken.m (property.GetValue ());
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
				return accessPolicy.H ();
			}
			accessPolicy.m (property.GetValue ());
		}
		else if (property.IsNamed ("AssumeRoleARN")) {
			if (property.IsValueless ()) {
				return assumeRoleArn.H ();
			}
			assumeRoleArn.m (property.GetValue ());
		}
		else if (property.IsNamed ("AssumeRoleSessionName")) {
			if (property.IsValueless ()) {
				return assumeRoleSessionName.H ();
			}
			assumeRoleSessionName.m (property.GetValue ());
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
		ComposeUrl (BucketName.H (), objectName, url);
		AddResponseHeader (UploadIdParam, id);
		SendRequest (url.H (), 6, "");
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
		ComposeUrl (BucketName.H (), "", false, url);

		try {
			SendRequest (url.H (), 3, "");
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
		ComposeUrl (BucketName.H (), "", false, url);

		try {
			SendRequest (url.H (), 1, "");
		}
		catch (PgpException) {
		}

		RemoveHeader (queryParams, "object-lock");

		TextBuffer response = new TextBuffer ();
		ReadResponseText (response);
		HandleResponseBody (response);

		if (Navigator.HasNode ("/ObjectLockConfiguration/ObjectLockEnabled")) {
			Navigator.ParseIntLenient ("/ObjectLockConfiguration/ObjectLockEnabled");
			return StringHelper.DU (Navigator.GetDomText (), "Enabled");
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
			ContentHeaders.B ();

			do {
				ListPartsPage (objectName, id, -1, false, parts, ContentHeaders);
			} while (ContentHeaders.N () > 0);

			TextBuffer url = new TextBuffer ();
			TextBuffer body = new TextBuffer ();

			ComposeUrl (BucketName.H (), objectName, url);
			AddResponseHeader (UploadIdParam, id);

			body.m ("<CompleteMultipartUpload>");
			for (int i = 0; i < parts.GetCount (); i++) {
				TPart part = (TPart)parts.Get (i);
				body.P ("<Part><PartNumber>%d</PartNumber><ETag>%s</ETag></Part>", new object[] { part.GetVersion (), part.GetSenderId () });
			}
			body.r ("</CompleteMultipartUpload>");

			SendRequest (url.H (), 2, body.H ());
			CheckErrorResponse ();

			Navigator.ParseIntLenient ("/CompleteMultipartUploadResult/ETag");
			etag.m (Navigator.GetDomText ());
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

		ComposeUrl (BucketName.H (), objectName, url);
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

		body.m ("<ComposeRequest>");
		for (int i = 0; i < GetObjectItems ().GetCount (); i++) {
			TObject item = (TObject)GetObjectItems ().Get (i);
			if (serviceProvider == 2) {
				body.P ("<Component><Name>%s</Name></Component>", new object[] { item.GetSecondLabel () });
			}
			else {
				body.P ("<Component><Key>%s</Key></Component>", new object[] { item.GetSecondLabel () });
			}
		}
		body.r ("</ComposeRequest>");

		SendRequest (url.H (), 5, body.H ());
	}

	public void CopyObject (string sourceObject, string destBucket, string destObject) {
		RequireBucket ();
		CheckNotEmptyOrThrow (destObject, "DestObjectName must be specified when calling this method.", true);

		if (((SecurityProvider)this).GetLength (destBucket) == 0) {
			destBucket = BucketName.H ();
		}

		TextBuffer url = new TextBuffer ();
		TextBuffer source = new TextBuffer ();

		ComposeUrl (destBucket, destObject, url);

		source.m ("/");
		source.KI (BucketName.H ());
		source.a ('/');
		source.KI (sourceObject);

		if (versionId.N () > 0) {
			if (serviceProvider != 2) {
				source.r ("?versionId=");
				source.KI (versionId.H ());
			}
			else {
				AddRequestHeader ("x-goog-copy-source-generation", versionId.H ());
			}
		}

		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		AddRequestHeader ("x-amz-copy-source", source.H ());

		if (StorageClass.N () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.H ());
		}

		if (metadataEntries.GetCount () > 0) {
			AddRequestHeader ("x-amz-metadata-directive", "REPLACE");
			AddMetadataHeaders ();
		}

		if (useServerSideEncryption && serviceProvider == 0) {
			AddRequestHeader ("x-amz-server-side-encryption", "AES256");
		}

		SendRequest (url.H (), 5, "");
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

		source.m ("/");
		source.KI (BucketName.H ());
		source.a ('/');
		source.KI (sourceObject);

		AddRequestHeader ("x-amz-copy-source", source.H ());

		if (copyPartRange.N () > 0) {
			source.m ("bytes=");
			source.r (copyPartRange.H ());
			AddRequestHeader (CopySourceRangeHeader, source.H ());
		}

		if (metadataEntries.GetCount () > 0) {
			AddRequestHeader ("x-amz-metadata-directive", "REPLACE");
		}

		SendRequest (url.H (), 5, "");
	}

	public void CreateBucket () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.H (), "", false, url);

		AddAclHeader ();

		if (serviceProvider == 7) {
			if (StorageClass.N () > 0) {
				ContentHeaders.m (Region.H ());

				int index = -1;
				if ((index = ContentHeaders.rb ('.')) >= 0) {
					ContentHeaders.rl (index + 1);
				}

				ContentHeaders.a ('-');
				ContentHeaders.r (StorageClass.H ());

				body.C (CreateBucketConfigurationFormat, new object[] { ContentHeaders.H () });
			}
		}
		else if (serviceProvider != 1 && Region.N () > 0 && !Region.rr (GetDefaultRegion ())) {
			body.C (CreateBucketConfigurationFormat, new object[] { Region.H () });
		}

		SendRequest (url.H (), 5, body.H ());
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
		ComposeUrl (BucketName.H (), objectName, url);

		base.SetContentType (contentType.H ());
		AddUploadHeaders ();

		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		if (StorageClass.N () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.H ());
		}

		UploadPartContent (url.H (), 5, IncludeObjectMd5);
		etag.m (GetHeaderValue ("ETag"));
	}

	public void MoveObject (string sourceObject, string destBucket, string destObject) {
		CopyObject (sourceObject, destBucket, destObject);
		DeleteObject (sourceObject);
	}

	public void DeleteBucket () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.H (), "", false, url);

		if (serviceProvider == 3 && ForceDeleteNonEmptyBuckets) {
			AddResponseHeader ("force_delete", "true");
		}

		SendRequest (url.H (), 6, "");
	}

	public void DeleteObject (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.H (), objectName, url);
		xK (GetVersionParamName (), versionId.H ());
		SendRequest (url.H (), 6, "");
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
			ComposeUrl (BucketName.H (), "", url);
			AddRequestHeaderIfValid ("Content-Disposition", contentDisposition.H ());
			base.SetContentType (contentType.H ());

			TextBuffer body = new TextBuffer ();
			body.r ("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Delete>");

			for (int i = 0; i < objectNames.Length; i++) {
				body.r ("<Object><Key>" + System.Security.SecurityElement.Escape (objectNames[i]) + "</Key></Object>");
			}

			body.r ("<Quiet>true</Quiet></Delete>");

			LogRequestInfo ("DeleteObjects request data: " + body.H (), "RequestBody");

			SendRequest (url.H (), 2, body.H ());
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

			ComposeUrl (BucketName.H (), "", url);
			AddResponseHeader ("location", "");
			SendRequest (url.H (), 1, "");
			SetPath2 (serviceProvider != 5 ? "/LocationConstraint" : "/CreateBucketConfiguration/LocationConstraint");
			ContentHeaders.m (GetCharsetModeValue ());
			ContentHeaders.C ();

			if (serviceProvider == 0 && ContentHeaders.N () == 0) {
				ContentHeaders.m (DefaultRegion);
			}

			if (serviceProvider == 9) {
				if (ContentHeaders.N () == 0) {
					throw new PgpException (TransferBase.W, "NoSuchBucket: The specified bucket does not exist.");
				}
				ContentHeaders.m (Region.H ());
			}

			return ContentHeaders.H ();
		}

		AddResponseHeader ("extended", "");
		SendRequest (GetBaseEndpoint (), 1, "");
		SetPath2 ("/ListAllMyBucketsResult/Buckets");

		for (int count = base.Address (), i = 1; i <= count; i++) {
			AppendIndexedPath ("/ListAllMyBucketsResult/Buckets", i, "/Name");
			if (BucketName.rr (GetCharsetModeValue ())) {
				AppendIndexedPath ("/ListAllMyBucketsResult/Buckets", i, "/LocationConstraint");
				ContentHeaders.m (GetCharsetModeValue ());
				ContentHeaders.N (0, ContentHeaders.rb ('-'));
				return ContentHeaders.H ();
			}
		}

		throw new PgpException (TransferBase.W, "NoSuchBucket: The specified bucket does not exist.");
	}

	public string AddRequestIntHeader (string objectName, int expires) {
		RejectProvider (2);
		RejectProvider (8);

		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);
		ContentHeaders.B ();

		TextBuffer url = new TextBuffer ();

		ComposeUrl (BucketName.H (), objectName, url);

		try {
			TextBuffer region = new TextBuffer ();

			xK (GetVersionParamName (), versionId.H ());
			xK ("response-cache-control", responseCacheControl.H ());
			xK ("response-content-disposition", responseContentDisposition.H ());
			xK ("response-content-encoding", responseContentEncoding.H ());
			xK ("response-content-language", responseContentLanguage.H ());
			xK ("response-content-type", responseContentType.H ());
			xK ("response-expires", responseExpires.H ());

			AddQueryParams (true);
			DetectSigningRegion (url.H (), region);

			ConfigureSigner ();
			signer.X (expires);
			signer.w (true, "GET", region.H (), url.H (), ResponseHeaders, RequestHeaders2, "UNSIGNED-PAYLOAD", ContentHeaders);

			BuildResourcePath (url.H (), ContentHeaders);
		}
		finally {
			ResetAfterTransfer ();
		}

		return ContentHeaders.H ();
	}

	public void DownloadObject (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		TextBuffer range = new TextBuffer ();

		ComposeUrl (BucketName.H (), objectName, url);
		xK (GetVersionParamName (), versionId.H ());
		AddRequestHeaderIfValid ("If-Match", ifMatch.H ());

		BuildRangeHeader (range);
		AddRequestHeaderIfValid ("Range", range.H ());

		try {
			ResumeIfNeeded (true);
			StartDownload (true);
			SendRequestInternal (url.H (), 1, "", false);
		}
		finally {
			GetPath ();
		}

		FinishTransfer (ContentBuffer, true);

		etag.m (GetHeaderValue ("ETag"));
		contentRange.m (GetHeaderValue ("Content-Range"));

		if (contentRange.N () > 0) {
			int index = contentRange.rS ("bytes ");
			if (index >= 0) {
				contentRange.rl (index + 6);
			}
		}
	}

	public void GetObjectInfo (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TObject item = NewObjectEntry ();
		LoadObjectHeaders (objectName, versionId.H (), item);

		GetObjectItems ().Clear ();
		GetObjectItems ().Add (item);

		metadataEntries.Clear ();
		ParseMetadataHeaders ();
		NotifyObjectInfo (BucketName.H (), item.GetSecondLabel (), item.GetFirstLabel (), item.GetSizeLimit (), item.GetKeyValue (), item.GetFourthLabel (),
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
		ComposeUrl (BucketName.H (), objectName, url);

		try {
			AddResponseHeader ("torrent", "");
			StartDownload (false);
			SendRequest (url.H (), 1, "");
		}
		finally {
			GetPath ();
		}

		if (LocalPath2.Length () == 0 && uploadSource == null) {
			ReadResponseBytes (ContentBuffer);
		}
	}

	public void ValidateAndListBuckets () {
		if (serviceProvider == CustomProvider && CustomUrl.N () == 0) {
			throw new PgpException (202, "The URL config must be set when the custom service provider is selected.");
		}
		if (serviceProvider == 8 && oracleNamespace.N () == 0) {
			throw new PgpException (202, "OracleNamespace must be set before any requests can be made.");
		}

		TextBuffer url = new TextBuffer ();

		if (serviceProvider == 10) {
			url.m ("service.cos.myqcloud.com");
		}
		else {
			url.m (GetBaseEndpoint ());
		}

		SendRequest (url.H (), 1, "");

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
		if (BucketName.N () == 0 && ((SecurityProvider)this).GetLength (objectName) > 0) {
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
			if (BucketName.N () == 0) {
				url.m (GetBaseEndpoint ());
			}
			else {
				ComposeUrl (BucketName.H (), objectName, url);
			}

			if (((SecurityProvider)this).GetLength (objectName) > 0) {
				xK (GetVersionParamName (), versionId.H ());
			}

			AddRequestHeaderIfValid ("Content-Disposition", contentDisposition.H ());

			base.SetContentType (contentType.H ());

			if (SignCustomRequest) {
				if (includeContentMd5) {
					sendContentMd5 = true;
				}
			}
			else {
				useAnonymousAuthentication = true;
			}

			StartTransferInternal (true, -1, false);
			SendRequest (url.H (), action, body);
		}
		finally {
			useAnonymousAuthentication = false;
			ResetAfterTransfer ();
		}

		FinishTransfer (ContentBuffer, true);

		etag.m (GetHeaderValue ("ETag"));
		contentRange.m (GetHeaderValue ("Content-Range"));

		if (contentRange.N () > 0) {
			int index = contentRange.rS ("bytes ");
			if (index >= 0) {
				contentRange.rl (index + 6);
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

		ComposeUrl (BucketName.H (), objectName, url);

		AddResponseHeader (UploadsParam, "");
		base.SetContentType (contentType.H ());

		AddUploadHeaders ();

		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		if (StorageClass.N () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.H ());
		}

		SendRequest (url.H (), 2, "");
		SetPath2 ("/InitiateMultipartUploadResult/UploadId");

		uploadId.m (GetCharsetModeValue ());

		return uploadId.H ();
	}

	public void PutBucketAcl () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.H (), "", url);
		AddResponseHeader ("acl", "");

		if (accessPolicy.N () > 0) {
			body.m (accessPolicy.H ());
		}
		else {
			AddAclHeader ();
		}

		SendRequest (url.H (), 5, body.H ());
	}

	public void PutObjectAcl (string objectName) {
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.H (), objectName, url);

		xK (GetVersionParamName (), versionId.H ());
		AddResponseHeader ("acl", "");

		if (accessPolicy.N () > 0) {
			body.m (accessPolicy.H ());
		}
		else {
			AddAclHeader ();
		}

		SendRequest (url.H (), 5, body.H ());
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

		ComposeUrl (BucketName.H (), objectName, url);

		AddResponseIntHeader ("partNumber", partNum);
		AddResponseHeader (UploadIdParam, id);

		UploadPartContent (url.H (), 5, includePartMd5);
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

		multipartUploadId.B ();
		listMarker.B ();
		partNumberMarker.B ();
		StorageClass.B ();
		versionIdMarker.B ();

		UseLegacyListObjects = UsesLegacyListing ();

		InitializeSubresourceNames ();

		UseHttps = true;

		SetRegion (GetDefaultRegion ());
	}

	public void DetectServiceProvider (string url) {
		TextBuffer host = new TextBuffer ();

		host.m (url);
		host.C ();
		host.O ();

		if (host.rI ("/")) {
			host.N (0, host.N () - 1);
		}

		for (int i = 0; i < 11; i++) {
			if (host.rI (GetEndpointSuffix (i))) {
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
		case 255:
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
			ContentHeaders.C ("This method is not supported by the %s provider.", new object[] { GetProviderName (provider) });
			throw new PgpException (601, ContentHeaders.H ());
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
		if (contentDisposition.N () > 0) {
			AddRequestHeader ("Content-Disposition", contentDisposition.H ());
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

			name.m ("x-amz-meta-");
			name.r (header.GetMetaValue ());

			AddRequestHeader (name.H (), header.GetContentType ());
		}
	}

	protected internal void ComposeUrl (string bucket, string objectName, TextBuffer url) {
		ComposeUrl (bucket, objectName, useTransferAcceleration, url);
	}

	private void ComposeUrl (string bucket, string objectName, bool accelerate, TextBuffer url) {
		if (serviceProvider == CustomProvider && CustomUrl.N () == 0) {
			throw new PgpException (202, "The URL config must be set when the custom service provider is selected.");
		}
		if (serviceProvider == 8 && oracleNamespace.N () == 0) {
			throw new PgpException (202, "OracleNamespace must be set before any requests can be made.");
		}

		if (((SecurityProvider)this).GetLength (bucket) == 0) {
			throw new PgpException (508, "Virtual hosting is enabled, but no bucket name provided!");
		}

		TextBuffer endpoint = new TextBuffer ();
		endpoint.m (GetBaseEndpoint ());

		if (UsesVirtualHostStyle ()) {
			TextBuffer host = new TextBuffer ();
			int start = endpoint.rS ("://") + 3;
			host.r (bucket);
			host.a ('.');
			if (serviceProvider == 0 & accelerate && BucketName.N () > 0 && BucketName.rr (bucket)) {
				host.C ();
				host.r (AccelerateEndpoint);
			}
			else {
				host.r (endpoint.rO (start));
			}
			endpoint.N (0, start);
			endpoint.r (host.H ());
		}
		else {
			if (!endpoint.rI ("/")) {
				endpoint.a ('/');
			}
			endpoint.KI (bucket);
		}

		if (!endpoint.rI ("/")) {
			endpoint.a ('/');
		}

		url.m (endpoint.H ());

		if (((SecurityProvider)this).GetLength (objectName) > 0) {
			if (serviceProvider == 5 || serviceProvider == 10 || serviceProvider == 1 || !encodeSlashInObjectName) {
				TextBuffer encoded = new TextBuffer ();
				encoded.KI (objectName);
				encoded.xQ ("%2F", "/");
				url.K (encoded.I ());
				return;
			}
			url.KI (objectName);
		}
	}

	private void UpdateBaseEndpoint () {
		TextBuffer endpoint = new TextBuffer ();

		if (CustomUrl.N () > 0) {
			int start = 0;

			if (ServiceProviderLocked) {
				start = CustomUrl.rS ("://");
				if (start >= 0) {
					start += 3;
				}

				endpoint.m (UseHttps ? "https://" : "http://");
			}

			endpoint.r (CustomUrl.rO (start));
			endpoint.xQ (RegionPlaceholder, Region.H ());

			SetBaseEndpoint (endpoint.H ());
			return;
		}

		endpoint.C ("http%s://%s%s%s%s",
			new object[] { UseHttps ? "s" : "", serviceProvider == 8 ? oracleNamespace.H () : "", GetEndpointPrefix (),
			serviceProvider != 2 ? Region.N () > 0 ? Region.H () : GetDefaultRegion () : "",
			GetEndpointSuffix (serviceProvider) });

		if (serviceProvider == 0 && Region.rX ("cn-")) {
			endpoint.r (".cn");
		}

		SetBaseEndpoint (endpoint.H ());
	}

	private void LoadObjectHeaders (string objectName, string version, TObject item) {
		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.H (), objectName, url);
		xK (GetVersionParamName (), version);
		SendRequest (url.H (), 3, "");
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
			output.m (StringHelper.wq (StringHelper.a (hashCalculator.GetFinalResult (), false)));
		}
		else {
			output.O (hashCalculator.GetFinalResult ());
			output.C ();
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
			output.m (StringHelper.wq (StringHelper.a (hash, false)));
			return;
		}

		output.B ();
		output.KP (hash);
		output.C ();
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
		signer.w ();
		signer.w (GetSyncLock (), GetSecretAccessKey (), ServiceName);

		signer.B (serviceProvider == 1 || serviceProvider == 2);
		signer.F (!(serviceProvider == 2));
		signer.w (signingTime);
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
		bool continuing = lastListMode == mode && (mode == 2 && versionIdMarker.N () > 0 || listMarker.N () > 0);

		ComposeUrl (BucketName.H (), "", url);
		xK ("delimiter", delimiter.H ());
		xK (TransferBase.wH, prefix.H ());

		switch (mode) {
		case 0:
			if (continuing) {
				AddResponseHeader (UseLegacyListObjects ? "marker" : "continuation-token", listMarker.H ());
			}
			if (!UseLegacyListObjects) {
				AddResponseHeader ("fetch-owner", "true");
				AddResponseIntHeader ("list-type", 2);
			}

			T (maxObjects > 0, "max-keys", maxObjects);
			break;

		case 1:
			if (continuing) {
				ValueStack markers = new ValueStack ();
				ParseValues (listMarker.H (), "<#[|]#>", markers);

				if (markers.Count () > 1) {
					AddResponseHeader ("key-marker", markers.ItemAsText (0));
					AddResponseHeader (UploadIdMarkerParam, markers.ItemAsText (1));
				}
				else {
					AddResponseHeader ("key-marker", listMarker.H ());
				}
			}

			T (maxObjects > 0, MaxUploadsParam, maxObjects);
			AddResponseHeader (UploadsParam, "");
			break;

		case 2:
			if (continuing) {
				ValueStack markers = new ValueStack ();
				ParseValues (versionIdMarker.H (), "<#[|]#>", markers);

				if (markers.Count () > 1) {
					AddResponseHeader (serviceProvider != 2 ? "key-marker" : "marker", markers.ItemAsText (0));
					AddResponseHeader (serviceProvider != 2 ? VersionIdMarkerParam : "generation-marker", markers.ItemAsText (1));
				}
				else {
					AddResponseHeader (serviceProvider != 2 ? "key-marker" : "marker", versionIdMarker.H ());
				}
			}

			T (maxObjects > 0, "max-keys", maxObjects);
			AddResponseHeader (VersionsParam, "");
			break;
		}

		SendRequest (url.H (), 1, "");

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
						listMarker.m (GetCharsetModeValue ());
					}
					else if (GetObjectItems ().GetCount () > 0) {
						TObject last = (TObject)GetObjectItems ().Get (GetObjectItems ().GetCount () - 1);
						listMarker.m (last.GetSecondLabel ());
					}
					else {
						listMarker.B ();
					}
				}
				else {
					SetPath2 ("/ListBucketResult/NextContinuationToken");
					listMarker.m (GetCharsetModeValue ());
				}
			}
			else {
				listMarker.B ();
			}
			break;

		case 1:
			ParseObjectList ("/ListMultipartUploadsResult", false);
			if (PathIsValid ("/ListMultipartUploadsResult/IsTruncated") && IsTrue ()) {
				SetPath2 ("/ListMultipartUploadsResult/NextKeyMarker");
				listMarker.m (GetCharsetModeValue ());
				listMarker.r ("<#[|]#>");
				SetPath2 ("/ListMultipartUploadsResult/NextUploadIdMarker");
				listMarker.r (GetCharsetModeValue ());
			}
			else {
				listMarker.B ();
			}
			break;

		case 2:
			ParseObjectList (serviceProvider != 2 ? "/ListVersionsResult" : "/ListBucketResult", true);
			if (PathIsValid (serviceProvider != 2 ? "/ListVersionsResult/IsTruncated" : "/ListBucketResult/IsTruncated") && IsTrue ()) {
				SetPath2 (serviceProvider != 2 ? "/ListVersionsResult/NextKeyMarker" : "/ListBucketResult/NextMarker");
				versionIdMarker.m (GetCharsetModeValue ());
				versionIdMarker.r ("<#[|]#>");
				SetPath2 (serviceProvider != 2 ? "/ListVersionsResult/NextVersionIdMarker" : "/ListBucketResult/NextGenerationMarker");
				versionIdMarker.r (GetCharsetModeValue ());
			}
			else {
				versionIdMarker.B ();
			}
			break;
		}

		lastListMode = mode;
	}

	private void ListPartsPage (string objectName, string id, int max, bool notify, ObjectList parts, TextBuffer marker) {
		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.H (), objectName, url);

		AddResponseHeader (UploadIdParam, id);
		T (max > 0, "max-parts", max);
		xK ("part-number-marker", marker.H ());
		SendRequest (url.H (), 1, "");

		if (marker.N () == 0) {
			parts.Clear ();
		}

		ParsePartList (parts, notify);

		if (!PathIsValid ("/ListPartsResult/IsTruncated") ||
			!IsTrue () ||
			!TryGetNode ("/ListPartsResult/NextPartNumberMarker", marker)) {
			marker.B ();
		}
	}

	private void LoadProfile (string profile) {
		if (((SecurityProvider)this).GetLength (signer.E ()) > 0 && sessionToken.N () > 0) {
			return;
		}

		signer.m (profile, awsProfileDir.H ());

		profileLoaded = ((SecurityProvider)this).GetLength (signer.m ()) > 0;

		if (profileLoaded) {
			ApplyConfig (signer.m ());
			SetSecretAccessKey (signer.r ());

			if (((SecurityProvider)this).GetLength (signer.S ()) > 0) {
				sessionToken.m (signer.S ());
				signingSessionToken.rY (sessionToken);
			}

			if (((SecurityProvider)this).GetLength (signer.E ()) > 0) {
				assumeRoleArn.m (signer.E ());

				if (assumeRoleSessionName.N () == 0) {
					assumeRoleSessionName.D (SystemUtils.GetUnixTimeMillis ());
				}
			}
		}

		if (((SecurityProvider)this).GetLength (signer.N ()) > 0) {
			SetRegion (signer.N ());
		}
	}

	private void ClearProfile () {
		sessionToken.B ();
		signer.X ();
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
				token.B ();
				try {
					text.m ("X-aws-ec2-metadata-token-ttl-seconds: ");
					text.N (tokenDuration);

					client.SetOtherHeaders (text.H ());
					client.Put ("");

					token.O (client.GetResponseBytes ());

					newTokenExpiration[0] = now + (tokenDuration - 60) * 1000;
				}
				catch (Exception ex) {
					text.m ("Failed to retrieve session token from EC2 instance: ");
					text.r (PgpException.w (ex));
					throw new PgpException (202, text.H ());
				}
			}
		}

		try {
			client.Reset ();

			if (version == 2) {
				text.m ("X-aws-ec2-metadata-token:");
				text.r (token.H ());
				client.SetOtherHeaders (text.H ());
			}

			json.SetDomMode (true);
			json.SetParseOptions (3);

			text.m ("http://169.254.169.254/latest/meta-data/iam/security-credentials/");
			client.Get (text.H ());

			text.K (client.GetResponseBytes ());
			client.Get (text.H ());

			text.O (client.GetResponseBytes ());
			json.FeedText (text.H ());

			json.SelectPathOrThrow ("/json/AccessKeyId");
			accessKeyId.m (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/SecretAccessKey");
			secretAccessKey.m (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Token");
			securityToken.m (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Expiration");
			DateTime expires = SyndicationDate.ParseDateWithFormats (json.GetCurrentRawText (),
				new string[] { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ" }, false);
			expiration[0] = new SyndicationDate (expires).GetUtcUnixMilliseconds () - 60000;
		}
		catch (Exception ex) {
			text.m ("Failed to retrieve temporary security credentials from EC2 instance: ");
			text.r (PgpException.w (ex));
			throw new PgpException (202, text.H ());
		}
	}

	public void FetchEcsCredentials () {
		TextBuffer url = new TextBuffer ();
		TextBuffer log = new TextBuffer ();

		LogRequestInfo ("Try to retrieve temporary security credentials from ECS container", "Info");

		try {
			string relativeUri = Environment.GetEnvironmentVariable ("AWS_CONTAINER_CREDENTIALS_RELATIVE_URI");
			if (StringHelper.Ht (relativeUri)) {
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

			url.m ((string)null);
			url.r (relativeUri);
			log.C ("Get url: %s\r\n", new object[] { url.H () });

			client.Get (url.H ());
			log.r (client.GetResponseHeaders ());
			log.r ("\r\n");

			url.O (client.GetResponseBytes ());

			LogRequestInfo (log.H (), "Info");

			json.FeedText (url.H ());

			json.SelectPathOrThrow ("/json/AccessKeyId");
			accessKey.m (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/SecretAccessKey");
			secretKey.m (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Token");
			sessionToken.m (json.GetCurrentRawText ());
		}
		catch (Exception ex) {
			url.m ("Failed to retrieve temporary security credentials from ECS container: ");
			url.r (PgpException.w (ex));
			throw new PgpException (202, url.H ());
		}

		LogRequestInfo ("Retrieve temporary security credentials successfully", "Info");
	}

	public void AssumeRole () {
		TextBuffer message = new TextBuffer ();
		message.C ("AssumeRole: AssumeRoleARN=%s,AssumeRoleSessionName=%s,AssumeRoleDuration=%d",
			new object[] { assumeRoleArn.H (), assumeRoleSessionName.H (), assumeRoleDuration });
		LogRequestInfo (message.H (), "Info");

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

		payloadHash.r ("");

		url.r ("https://sts.amazonaws.com/");

		AddHeader (queryItems, "Version", "2011-06-15", false);
		AddHeader (queryItems, "Action", "AssumeRole", false);
		AddHeader (queryItems, "RoleSessionName", assumeRoleSessionName.H (), false);
		AddHeader (queryItems, "RoleArn", assumeRoleArn.H (), false);
		T (assumeRoleDuration > 0, "DurationSeconds", assumeRoleDuration);

		if (assumeRoleDuration > 0) {
			TextBuffer duration = new TextBuffer ();
			duration.X (assumeRoleDuration);
			AddHeader (queryItems, "DurationSeconds", duration.H (), false);
		}

		for (int i = 0; i < queryItems.GetCount (); i++) {
			SortKey item = (SortKey)queryItems.Get (i);

			url.a (i > 0 ? '&' : '?');
			url.KI (item.GetKeyPart ());

			url.a ('=');
			url.KI (item.GetValuePart ());
		}

		if (signingSessionToken.N () > 0 && serviceProvider != 2) {
			AddHeader (headers, "x-amz-security-token", signingSessionToken.H (), false);
		}

		AddHeader (headers, "x-amz-content-sha256", payloadHash.H (), false);

		ConfigureSigner ();
		signer.w (signingAccessKey.H (), signingSecretKey.H (), "sts");
		signer.w (false, "GET", DefaultRegion, url.H (), queryItems, headers, payloadHash.H (), signature);

		client.SetAuthorizationHeader (signature.H ());

		for (int i = 0; i < headers.GetCount (); i++) {
			SortKey header = (SortKey)headers.Get (i);
			if (CompareIgnoreCase (header.GetKeyPart (), "date") == 0
				|| CompareIgnoreCase (header.GetKeyPart (), "x-amz-date") == 0
				|| CompareIgnoreCase (header.GetKeyPart (), "x-amz-content-sha256") == 0
				|| CompareIgnoreCase (header.GetKeyPart (), "x-amz-security-token") == 0) {
				headerText.r (header.GetKeyPart ());
				headerText.r (": ");
				headerText.r (header.GetValuePart ());
				headerText.r ("\r\n");
			}
		}

		client.SetOtherHeaders (headerText.H ());
		client.SetUrl (url.H ());

		client.SetPostData (SecurityProvider.EmptyBytes);
		client.StartRequest (1);

		byte[] response = client.GetResponseBytes ();
		if (ByteBuffer2.U (response, TransferBase.UtfByteOrderMark)) {
			responseText.m (Configuration.a (response, TransferBase.UtfByteOrderMark.Length, response.Length - TransferBase.UtfByteOrderMark.Length));
		}
		else {
			responseText.m (Configuration.D (response));
		}

		message.m ("AssumeRole: receive response \n");

		LogRequestInfo (message.H (), "Info");

		parser.WriteText (responseText.H ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/AccessKeyId");
		accessKey.m (parser.GetDomText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/SecretAccessKey");
		secretKey.m (parser.GetDomText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/SessionToken");
		sessionToken.m (parser.GetDomText ());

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

			path.C ("/ListAllMyBucketsResult/Buckets/[%d]", new object[] { i });

			ParseBucketEntry (path.H (), ownerId, ownerName, bucket);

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
			path.C ("%s/[%d]", new object[] { root, i });
			SetPath2 (path.H ());

			if (PathExists (path.H (), "/Key")) {
				TObject item = NewObjectEntry ();
				ParseObjectEntry (path.H (), item);
				GetObjectItems ().Add (item);

				NotifyObjectInfo (BucketName.H (), item.GetSecondLabel (), item.GetFirstLabel (), item.GetSizeLimit (), item.GetKeyValue (), item.GetFourthLabel (),
					item.GetThirdLabel (), item.GetSixthLabel (), item.GetSeventhLabel (), item.GetIsDefault (), item.GetIsEnabled ());
				IsContentLengthZero ();
			}
			else if (includePrefixes && ((SecurityProvider)this).CompareOrdinal ("CommonPrefixes", GetState ()) == 0) {
				for (int prefixCount = base.Address (), j = 1; j <= prefixCount; j++) {
					AppendIndex (path.H (), j);
					NotifyPrefixFound (BucketName.H (), GetCharsetModeValue ());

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
			path.C ("/ListPartsResult/[%d]", new object[] { i });
			SetPath2 (path.H ());

			if (((SecurityProvider)this).CompareOrdinal ("Part", GetState ()) == 0) {
				TPart part = NewPartEntry ();
				ParsePartEntry (path.H (), key, ownerId, ownerName, part);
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

			if (!(multipartUploadId.N () > 0)) {
				multipartUploadId.m (InitiateMultipartUpload (objectName));
				partNumber = 1;
			}

			if (StartByte < length) {
				if (length > 0 || downloadTarget != null) {
					if (HasEncryptionInput ()) {
						GetTempPathFile (tempFile);
						EncryptOrDecrypt (tempFile.H (), true, ContentBuffer, downloadTarget);
						encrypted = true;
						length = GetRemoteFileSize (tempFile.H ());
					}
				}
				multipartObjectName.m (objectName);
				ProcessTransfer (length, ContentBuffer, tempFile.H ());
			}

			CompleteMultipartUpload (objectName, multipartUploadId.H ());

			StartByte = 0;
			partNumber = 0;
			multipartUploadId.B ();
		}
		finally {
			verboseLogging = false;
			multipartObjectName.B ();

			if (encrypted) {
				DeleteLocalFile (tempFile.H ());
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
				EncryptOrDecrypt (tempFile.H (), true, ContentBuffer, downloadTarget);

				encrypted = true;
				length = GetRemoteFileSize (tempFile.H ());
			}
		}

		try {
			EnterProgress (length);

			if (includeMd5) {
				TextBuffer md5 = new TextBuffer ();
				ComputeHash (7, tempFile.H (), null, true, md5);
				AddRequestHeader ("Content-MD5", md5.H ());
			}

			ComputeHash (2, tempFile.H (), null, false, PayloadHash);

			if (TryDeleteRemote (tempFile.H ())) {
				SendBytes (url, action, ContentBuffer.GetBytes (), ContentBuffer.ByteCount (), true);
				return;
			}

			SendRequest (url, action, "");
		}
		finally {
			GetRequestRecordingText ();

			if (encrypted) {
				DeleteLocalFile (tempFile.H ());
			}

			verboseLogging = false;
			ResetAfterTransfer ();
		}
	}

	protected internal void RequireBucket () {
		if (BucketName.N () == 0) {
			throw new PgpException (604, "Bucket must be set before attempting this action.");
		}
	}

	protected internal override void OnChunkTransferred (ByteBuffer3 chunk, long offset) {
		try {
			TextBuffer url = new TextBuffer ();
			ComposeUrl (BucketName.H (), multipartObjectName.H (), url);

			AddResponseIntHeader ("partNumber", partNumber);
			AddResponseHeader (UploadIdParam, multipartUploadId.H ());

			if (IncludeObjectMd5) {
				TextBuffer md5 = new TextBuffer ();
				ComputeHash (7, "", chunk, true, md5);
				AddRequestHeader ("Content-MD5", md5.H ());
			}

			ComputeHash (2, "", chunk, false, PayloadHash);

			SendBytes (url.H (), 5, chunk.GetBytes (), chunk.ByteCount (), true);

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
		ComposeUrl (BucketName.H (), objectName, url);

		ResumeIfNeeded (true);
		RequestHeaders2.Clear ();
		ResponseHeaders.Clear ();

		if (RangeHeader.N () == 0 && StartByte > 0) {
			TextBuffer range = new TextBuffer ();
			range.m ("bytes=");

			range.N (StartByte);
			range.a ('-');
			AddRequestHeader ("Range", range.H ());
		}

		if (ifMatch.N () > 0) {
			AddRequestHeader ("If-Match", ifMatch.H ());
		}

		SetRangeSpec (RangeHeader.H ());
		StartDownload (true);

		TextBuffer resource = new TextBuffer ();
		BuildResourcePath (url.H (), resource);

		AddPayloadHeaders (SecurityProvider.EmptyBytes, 0);
		PrepareHeaders ();
		SignRequest (1, resource.H ());
		ApplyRequestHeaders ();
		SetUrl (resource.H ());

		SetPostDataRange (SecurityProvider.EmptyBytes, 0, 0);
		ParseLong ("GET");

		if (!IsConnected ()) {
			EndReceive ();
		}

		string requestText = GetRequestText ("GET");
		LogRequestInfo (TransformHeadersForLog (requestText), "Info");
		ui (Configuration.N (requestText), 1);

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
		path.m (resource);
		path.O ();

		int queryStart = path.rf ('?');
		if (queryStart > -1) {
			ValueStack pairs = new ValueStack ();
			ParseValues (path.rO (queryStart + 1), "&", pairs);
			path.N (0, queryStart);

			TextBuffer name = new TextBuffer ();
			TextBuffer value = new TextBuffer ();

			for (int i = 0; i < pairs.Count (); i++) {
				name.m (pairs.ItemAsText (i));
				int equals = name.rf ('=');
				if (equals < 0 || equals >= name.N () - 1) {
					value.B ();
				}
				else {
					if (equals <= 0) {
						continue;
					}
					value.m (name.rO (equals + 1));
					name.N (0, equals);
				}

				AddResponseHeader (name.H (), value.H ());
			}
		}

		if (serviceProvider == 1) {
			int index = FindHeaderIndex (ResponseHeaders, UploadIdParam);
			if (index > -1) {
				SortKey param = (SortKey)ResponseHeaders.Get (index);
				TextBuffer decoded = new TextBuffer ();
				decoded.m (param.GetValuePart ());
				decoded.xQ ("%7E", "~");
				param.SetValuePart (decoded.H ());
			}
		}

		for (int i = 0; i < ResponseHeaders.GetCount (); i++) {
			SortKey param = (SortKey)ResponseHeaders.Get (i);

			path.a (i > 0 ? '&' : '?');
			path.KI (param.GetKeyPart ());

			if (SubresourceNames.IndexOf (param.GetKeyPart ()) < 0) {
				path.a ('=');
				path.KI (param.GetValuePart ());
			}
		}
	}

	private void AddPayloadHeaders (byte[] data, int length) {
		if (sendContentMd5) {
			ByteBuffer3 buffer = new ByteBuffer3 ();
			buffer.AppendBytes (data, length);

			ComputeHash (7, "", buffer, true, ContentHeaders);
			AddRequestHeader ("Content-MD5", ContentHeaders.H ());
		}

		if (PayloadHash.N () == 0) {
			TextBuffer text = new TextBuffer ();
			text.Q (data, length);
			RequestSigner.E (text, PayloadHash);
		}

		AddRequestHeader ("x-amz-content-sha256", PayloadHash.H ());
	}

	private void PrepareHeaders () {
		TextBuffer line = new TextBuffer ();

		if (awsProfile.N () > 0) {
			LoadProfile (awsProfile.H ());
		}

		if (useEc2RoleCredentials && serviceProvider == 0 && !profileLoaded) {
			LoadEc2Credentials ();
		}

		if (useEcsRoleCredentials && serviceProvider == 0) {
			FetchEcsCredentials ();
		}

		if (assumeRoleArn.N () > 0 && assumeRoleSessionName.N () > 0 && serviceProvider == 0) {
			AssumeRole ();
		}

		AddRequestHeader ("x-amz-s3-version", S3ApiVersion);

		if (userToken.N () > 0 && serviceProvider == 0) {
			line.C ("{UserToken}%s", new object[] { userToken.H () });
			AddRequestHeader ("x-amz-security-token", line.H ());
		}

		if (productToken.N () > 0 && serviceProvider == 0) {
			line.C ("{ProductToken}%s", new object[] { productToken.H () });
			AddRequestHeader ("x-amz-security-token", line.H ());
		}

		if (sessionToken.N () > 0 && serviceProvider != 2) {
			AddRequestHeader ("x-amz-security-token", sessionToken.H ());
		}

		StringTokenizer tokens = new StringTokenizer ();
		SortKey header = null;

		tokens.Initialize (rawHeaders.H (), "\r\n");
		tokens.SetSkipDelimiters (true);

		while (tokens.HasMoreTokens ()) {
			line.m (tokens.ReadNextToken ());

			int colon = line.rf (':');
			if (colon >= 0) {
				header = new SortKey ();

				header.SetKeyPartWithIndex (line.H (), colon);

				line.ra (colon + 1);
				line.F ();

				header.SetValuePart (line.H ());

				RequestHeaders2.Add (header);
			}
			else if (header != null) {
				line.F ();

				header.SetValueRaw (" ");
				header.SetValueRaw (line.H ());
			}
		}

		if (serviceProvider == 2 && authorization.N () > 0 && projectId.N () > 0) {
			for (int i = 0; i < RequestHeaders2.GetCount (); i++) {
				header = (SortKey)RequestHeaders2.Get (i);

				header.SetKeyPartPair ("x-amz-", "x-goog-");
			}
		}
	}

	private void DetectSigningRegion (string url, TextBuffer region) {
		if (!autoDetectSigningRegion && Region.N () > 0) {
			region.m (Region.H ());
			return;
		}

		TextBuffer host = new TextBuffer ();

		if (serviceProvider == 2 || serviceProvider == CustomProvider && CustomUrl.rD (RegionPlaceholder)) {
			region.m (Region.H ());
			return;
		}

		host.m (url);
		host.C ();

		int index = host.rS ("://");
		if (index >= 0) {
			host.rl (index + 3);
		}

		region.B ();

		if (host.rD (AccelerateEndpoint)) {
			region.m (Region.N () > 0 ? Region.H () : DefaultRegion);
			return;
		}

		if (host.rD ("s3.amazonaws.com") || host.rD ("s3.wasabisys.com")) {
			region.m (GetDefaultRegion ());
			return;
		}

		if (UsesVirtualHostStyle () && BucketName.N () > 0) {
			int bucketIndex = host.rS (BucketName.H ());

			index = bucketIndex;
			if (bucketIndex >= 0 && host.rC (index + BucketName.N ()) == '.') {
				host.rl (index + BucketName.N () + 1);
			}
		}

		if (serviceProvider == 0) {
			TextBuffer hostOnly = new TextBuffer ();
			hostOnly.rY (host);
			index = hostOnly.rS ("/");
			if (index > 0) {
				hostOnly.N (0, index);
			}

			if ((index = hostOnly.rS ("s3.dualstack.")) >= 0) {
				host.rl (index + 13);
			}
			else if ((index = hostOnly.rS ("s3-accesspoint.")) >= 0) {
				host.rl (index + 15);
			}
			else if ((index = hostOnly.rS ("s3-website-")) >= 0) {
				host.rl (index + 11);
			}
			else if ((index = hostOnly.rS ("s3-website.")) >= 0) {
				host.rl (index + 11);
			}
			else if ((index = hostOnly.rS ("s3-fips-")) >= 0) {
				host.rl (index + 8);
			}
			else if ((index = hostOnly.rS ("s3-fips.")) >= 0) {
				host.rl (index + 8);
			}
			else if ((index = hostOnly.rS ("s3-")) >= 0) {
				host.rl (index + 3);
			}
		}

		if (((SecurityProvider)this).GetLength (GetEndpointPrefix ()) > 0) {
			if ((index = host.rS (GetEndpointPrefix ())) >= 0) {
				host.rl (index + ((SecurityProvider)this).GetLength (GetEndpointPrefix ()));
			}
		}

		bool found = false;
		if (((SecurityProvider)this).GetLength (GetEndpointSuffix (serviceProvider)) > 0) {
			if ((index = host.rS (GetEndpointSuffix (serviceProvider))) > 0) {
				host.N (0, index);
				region.m (host.H ());

				if (serviceProvider == 0 && region.rr ("external-1")) {
					region.m (DefaultRegion);
				}
				found = true;
			}
		}

		if (!found) {
			if ((index = host.rS ("s3.")) >= 0) {
				host.rl (index + 3);
			}

			int dot = host.rf ('.');
			index = dot;
			if (dot >= 0 && index != host.rb ('.')) {
				host.N (0, index);
				region.m (host.H ());
			}
		}

		if (region.N () == 0) {
			region.m (Region.N () > 0 ? Region.H () : GetDefaultRegion ());
		}

		if (region.N () == 0) {
			throw new PgpException (202, "Unable to detect region string to use for signature calculation; please set the Region property.");
		}
	}

	private void SignRequest (int action, string resource) {
		if (serviceProvider == 2 && authorization.N () > 0 && projectId.N () > 0) {
			AddRequestHeader ("x-goog-project-id", projectId.H ());
			SetAuthorizationHeader (authorization.H ());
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

		if (signatureVersion.rr ("2")) {
			signer.w (method.H (), resource, base.GetContentType (), ResponseHeaders, RequestHeaders2, signature);
			SetAuthorizationHeader (signature.H ());
			return;
		}

		signer.w (false, method.H (), region.H (), resource, ResponseHeaders, RequestHeaders2, PayloadHash.H (), signature);
		SetAuthorizationHeader (signature.H ());
	}

	private void ApplyRequestHeaders () {
		TextBuffer text = new TextBuffer ();
		SortKey header = null;

		for (int i = 0; i < RequestHeaders2.GetCount (); i++) {
			header = (SortKey)RequestHeaders2.Get (i);

			text.r (header.GetKeyPart ());
			text.r (": ");
			text.r (header.GetValuePart ());
			text.r ("\r\n");
		}

		base.SetOtherHeaders (text.H ());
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

			SignRequest (action, path.H ());

			ApplyRequestHeaders ();

			base.SetUrl (path.H ());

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

		PayloadHash.B ();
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
			Navigator.SetInputData (body.H ());
			Navigator.ParseInput ();
			SetPath2 ("/Error/Code");
			message.m (GetCharsetModeValue ());

			if (PathIsValid ("/Error/Message")) {
				message.r (": ");
				message.r (GetCharsetModeValue ());
			}
			if (PathIsValid ("/Error/Details")) {
				message.r (" (Details: ");
				message.r (GetCharsetModeValue ());
				message.a (')');
			}
			if (PathIsValid ("/Error/Endpoint")) {
				message.P (" (Endpoint: %s)", new object[] { GetCharsetModeValue () });
			}
		}
		catch (Exception) {
			message.O (body.I ());
		}

		throw new PgpException (TransferBase.W, message.H ());
	}

	private void CheckErrorResponse () {
		if (NodeExists ("/Error/Code")) {
			ContentHeaders.B ();
			ReadResponseText (ContentHeaders);
			ContentHeaders.F ();
			HandleErrorBody (ContentHeaders);
		}
	}

	protected internal string TransformHeadersForLog (string text) {
		if (accessKey.N () > 0 && IsTransportEncrypted ()) {
			return text.Replace (accessKey.H (), "******");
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
