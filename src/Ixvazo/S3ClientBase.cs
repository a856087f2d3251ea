/*
 * Implements an S3-style object storage client. Its request settings live in mutable fields, and
 * it turns them into signed HTTP requests for whichever provider the numeric serviceProvider code
 * selects. Setters and ApplyConfigProperty fill the fields, and UpdateBaseEndpoint rebuilds
 * BaseEndpoint whenever the region, scheme, custom URL or namespace changes. Each operation then
 * builds its URL with ComposeUrl, collects query parameters through AddResponseHeader into
 * ResponseHeaders and headers through AddRequestHeader, and sends the request. SendBytes assembles
 * a request in a fixed order: BuildResourcePath, AddPayloadHeaders, PrepareHeaders, SignRequest,
 * ApplyRequestHeaders. XML replies are parsed into bucket, object and part entries made by the
 * abstract factories and reported to an optional IBlockRelay owner. Listing markers, the multipart
 * upload id, part number and StartByte persist in fields, so listing calls page forward and a
 * failed upload can resume.
 */
using System;

namespace Ixvazo {

/// <summary>
/// Generic over the entry types that subclasses create through NewBucketEntry, NewObjectEntry and
/// NewPartEntry; the parsers here fill those entries only through the setters of ExchangeIdentity,
/// TransferOptions and MessageEnvelope.
/// </summary>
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
	/// <summary>
	/// Request body for CreateBucket; its single %s is filled by TextBuffer.Format with either the
	/// region or the provider 7 location constraint.
	/// </summary>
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
	/// <summary>
	/// A custom URL may contain this placeholder. SetUrl2 rewrites it in lower case,
	/// UpdateBaseEndpoint replaces it with Region, and DetectSigningRegion then signs with Region
	/// instead of parsing the host.
	/// </summary>
	private const string RegionPlaceholder = "%region%";
	private const string AccelerateEndpoint = "s3-accelerate.amazonaws.com";
	private const string S3ApiVersion = "2009-02-01";
	private const string DefaultRegion = "us-east-1";
	private const string ServiceName = "s3";
	/// <summary>
	/// Same value that InitializeState assigns to FragmentSize; SetFragmentSize2 only accepts
	/// values from 5242880 up to the TransferBase maximum.
	/// </summary>
	private const int DefaultFragmentSize = 26214400;
	private const int MinFragmentSize = 5242880;
	private const int MaxFragmentSize = 2147483647;
	private const int ListObjectsMode = 0;
	private const int ListUploadsMode = 1;
	private const int ListVersionsMode = 2;
	/// <summary>
	/// Same value that InitializeState assigns to SimpleUploadLimit, above which PutObject switches
	/// to a multipart upload.
	/// </summary>
	private const long DefaultSimpleUploadLimit = 104857600;
	/// <summary>
	/// StreamObject compares this with the start of the status code, so any 2xx status passes and
	/// anything else throws.
	/// </summary>
	private const string SuccessStatusPrefix = "2";

	private ObjectList metadataEntries;
	private ObjectList queryParams;
	private TextBuffer accessKey;
	/// <summary>
	/// Canned ACL index read by AddAclHeader: 1 to 5 pick a named ACL, 0 sends private, and any
	/// value outside 0..5 sends no ACL header. It is written by SetEncryptionAlgorithm and read by
	/// GetSynchronizeEvents.
	/// </summary>
	private int cannedAcl;
	private TextBuffer accessPolicy;
	private bool autoDetectSigningRegion;
	private TextBuffer awsProfile;
	private TextBuffer awsProfileDir;
	/// <summary>
	/// Current bucket; nearly every operation calls RequireBucket and passes this to ComposeUrl.
	/// SetEncryptionIV assigns it and can validate the name first.
	/// </summary>
	protected internal TextBuffer BucketName;
	private TextBuffer contentDisposition;
	private TextBuffer contentRange;
	private TextBuffer contentType;
	private TextBuffer copyPartRange;
	protected internal TextBuffer CustomHttpMethod;
	/// <summary>
	/// Custom endpoint template; when non-empty, UpdateBaseEndpoint builds BaseEndpoint from it
	/// instead of from the provider prefix and suffix tables.
	/// </summary>
	protected internal TextBuffer CustomUrl;
	private bool enforceBucketNameRestrictions;
	private TextBuffer etag;
	protected internal bool ForceDeleteNonEmptyBuckets;
	private TextBuffer authorization;
	private TextBuffer ifMatch;
	private bool includeContentMd5;
	protected internal bool IncludeObjectMd5;
	private bool includePartMd5;
	/// <summary>
	/// -1 by default; only a positive maxObjects adds max-keys or max-uploads in ListItems, and
	/// only a positive maxParts adds max-parts in ListPartsPage.
	/// </summary>
	private int maxObjects;
	private int maxParts;
	protected internal ByteBuffer3 ContentBuffer;
	private TextBuffer delimiter;
	/// <summary>
	/// Continuation state for ListItems modes 0 and 1. It holds a marker or continuation token for
	/// objects, and key and upload id joined by &lt;#[|]#&gt; for uploads; it is rewritten or
	/// cleared after every page.
	/// </summary>
	private TextBuffer listMarker;
	private TextBuffer prefix;
	private TextBuffer oracleNamespace;
	private TextBuffer partNumberMarker;
	/// <summary>
	/// Common prefixes from the last object listing, kept only when storePrefixList is set and read
	/// through the PrefixCount and Prefix config entries.
	/// </summary>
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
	/// <summary>
	/// Passed to the signer by every ConfigureSigner call; it stays 0 unless the SigningTime config
	/// sets it.
	/// </summary>
	private long signingTime;
	/// <summary>
	/// -1 turns off the automatic multipart switch in PutObject; SetSimpleUploadLimit rejects
	/// anything below -1.
	/// </summary>
	protected internal long SimpleUploadLimit;
	protected internal TextBuffer StorageClass;
	private bool storePrefixList;
	/// <summary>
	/// Id returned by the last InitiateMultipartUpload call.
	/// </summary>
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
	/// <summary>
	/// Holds the versions listing marker, key and version id joined by &lt;#[|]#&gt;, which
	/// ListItems mode 2 splits back into two query parameters.
	/// </summary>
	private TextBuffer versionIdMarker;
	private TextBuffer assumeRoleArn;
	private TextBuffer assumeRoleSessionName;
	private int assumeRoleDuration;
	/// <summary>
	/// -1 before AssumeRole has ever run and 0 while it requests new credentials. After that it
	/// holds the credential expiry in Unix milliseconds, one minute early.
	/// </summary>
	private long assumeRoleExpiration;
	/// <summary>
	/// Copies of the configured key, secret and token, kept apart from accessKey, secretKey and
	/// sessionToken. AssumeRole and the instance credential fetchers overwrite those three, while
	/// AssumeRole signs its own call with these copies.
	/// </summary>
	private TextBuffer signingAccessKey;
	private TextBuffer signingSecretKey;
	private TextBuffer signingSessionToken;
	/// <summary>
	/// Upload id of the automatic multipart upload run by UploadMultipart, together with
	/// partNumber, the number of the next part to send. GetResumableUploadState serializes both. A
	/// failed upload leaves them set, so a later PutObject resumes the same upload.
	/// </summary>
	private TextBuffer multipartUploadId;
	private int partNumber;
	private IBlockRelay relay;
	/// <summary>
	/// Cached platform hash object, reused by ComputePlatformHash while the requested algorithm id
	/// equals hashAlgorithmId; -1 means nothing is cached yet.
	/// </summary>
	private System.Security.Cryptography.HashAlgorithm hashAlgorithm;
	private int hashAlgorithmId;
	private RequestSigner signer;
	private HashCalculator hashCalculator;
	/// <summary>
	/// SHA-256 payload hash for the next signed request. Uploads fill it in advance,
	/// AddPayloadHeaders computes it from the body when it is empty, and ResetAfterTransfer clears
	/// it after each request.
	/// </summary>
	protected internal TextBuffer PayloadHash;
	/// <summary>
	/// Per-request switch read by AddPayloadHeaders to add Content-MD5; ResetAfterTransfer turns it
	/// off again.
	/// </summary>
	private bool sendContentMd5;
	protected internal bool ServiceProviderLocked;
	/// <summary>
	/// Mode of the previous ListItems call (0 objects, 1 uploads, 2 versions) or -1; a stored
	/// marker only continues a listing of the same mode.
	/// </summary>
	private int lastListMode;
	/// <summary>
	/// Query names that BuildResourcePath writes bare, without =value; InitializeSubresourceNames
	/// fills the set per provider.
	/// </summary>
	protected internal ValueStack SubresourceNames;
	private TextBuffer multipartObjectName;
	/// <summary>
	/// Set by LoadProfile when the profile yields an access key; PrepareHeaders then skips EC2
	/// instance credentials.
	/// </summary>
	private bool profileLoaded;
	private int serviceProvider;
	protected internal TextBuffer BaseEndpoint;
	/// <summary>
	/// When true, SignRequest leaves the request unsigned; SendObjectRequest sets it for one call
	/// when SignCustomRequest is off.
	/// </summary>
	private bool useAnonymousAuthentication;

	/// <summary>
	/// Factories for the concrete entry types that ParseBucketList, ParseObjectList, GetObjectInfo
	/// and ParsePartList fill.
	/// </summary>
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

	/// <summary>
	/// Called by ParsePartList for each part when notify is true. The arguments come from the
	/// part's Version, ReceiverId, ControlNumber, Sequence, SenderId, TypeText and DateText fields,
	/// in that order.
	/// </summary>
	public abstract void OnPartAdded (int partNumber, string objectKey, string lastModified, long size, string etag,
		string ownerId, string ownerName);

	/// <summary>
	/// Allocates every buffer before InitializeState runs, because InitializeState clears them and
	/// calls methods that read them.
	/// </summary>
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

		// Notifications reach the owner only when it implements IBlockRelay; otherwise every
		// Notify method does nothing.
		if (owner is IBlockRelay) {
			relay = (IBlockRelay)owner;
		}

		signer = new RequestSigner (syncLock);
		hashCalculator = new HashCalculator (owner, syncLock);
		// Must be set before InitializeState, because the default region, listing style, virtual
		// hosting and subresource names all read serviceProvider.
		serviceProvider = provider;
		ServiceProviderLocked = false;
		InitializeState ();
	}

	/// <summary>
	/// Puts every setting back to its default; the constructor and Reset both use it, so a reset
	/// client behaves like a new one for the same provider.
	/// </summary>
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
		// -1 ensures the first ListItems call never treats a leftover marker as a continuation.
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
		// IMDS version 1 is the default; FetchEc2Credentials only requests a session token when
		// this is 2, using imdsTokenDuration as its lifetime.
		imdsVersion = 1;
		imdsTokenDuration = 21600;
		useEcsRoleCredentials = false;
		useFirewallForEc2Credentials = false;
		// Both defaults derive from serviceProvider and ServiceProviderLocked, which the
		// constructor assigns before this runs.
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
		// Clears the subclass-owned lists, so earlier listings do not survive a reset.
		GetBucketItems ().Clear ();
		GetObjectItems ().Clear ();
		GetPartItems ().Clear ();
		// SetRegion also rebuilds BaseEndpoint through UpdateBaseEndpoint.
		SetRegion (GetDefaultRegion ());

		accessKey.Clear ();
		accessPolicy.Clear ();
		multipartUploadId.Clear ();
		awsProfile.Clear ();
		awsProfileDir.Clear ();
		signer.ClearProfile ();
		PayloadHash.Clear ();
		BucketName.Clear ();
		contentDisposition.Clear ();
		contentRange.Clear ();
		contentType.Clear ();
		copyPartRange.Clear ();
		CustomHttpMethod.Clear ();
		etag.Clear ();
		authorization.Clear ();
		hashCalculator.ResetHash ();
		ifMatch.Clear ();
		ContentBuffer.Clear ();
		delimiter.Clear ();
		listMarker.Clear ();
		prefix.Clear ();
		oracleNamespace.Clear ();
		partNumberMarker.Clear ();
		multipartObjectName.Clear ();
		productToken.Clear ();
		projectId.Clear ();
		RangeHeader.Clear ();
		responseCacheControl.Clear ();
		responseContentDisposition.Clear ();
		responseContentEncoding.Clear ();
		responseContentLanguage.Clear ();
		responseContentType.Clear ();
		responseExpires.Clear ();
		secretKey.Clear ();
		sessionToken.Clear ();
		StorageClass.Clear ();
		uploadId.Clear ();
		userToken.Clear ();
		versionId.Clear ();
		versionIdMarker.Clear ();
		assumeRoleArn.Clear ();
		assumeRoleSessionName.Clear ();
		signingAccessKey.Clear ();
		signingSecretKey.Clear ();
		signingSessionToken.Clear ();

		InitializeSubresourceNames ();
		// Runs after the key buffers are cleared, so the signer starts with empty credentials.
		ConfigureSigner ();
	}

	public string GetSyncLock () {
		return accessKey.GetText ();
	}

	/// <summary>
	/// Stores the trimmed access key and copies it to signingAccessKey. AssumeRole can then keep
	/// signing with the configured key after temporary credentials replace accessKey.
	/// </summary>
	public void ApplyConfig (string value) {
		accessKey.SetText (value);
		accessKey.TrimEnd ();
		signingAccessKey.Assign (accessKey);
	}

	public int GetSynchronizeEvents () {
		return cannedAcl;
	}

	/// <summary>
	/// Accepts any integer; AddAclHeader silently ignores values outside 0..5.
	/// </summary>
	public void SetEncryptionAlgorithm (int value) {
		cannedAcl = value;
	}

	public string GetRecordFile () {
		return authorization.GetText ();
	}

	public void SetRecordFile (string value) {
		authorization.SetText (value);
	}

	public string IsPlatformSecurityEnabled () {
		return awsProfile.GetText ();
	}

	/// <summary>
	/// Clears the session token and signer profile, then loads the named profile. LoadProfile may
	/// set keys, token, role ARN and region. PrepareHeaders reloads the stored profile name before
	/// each signed request.
	/// </summary>
	public void SetAwsProfile (string value) {
		ClearProfile ();
		LoadProfile (value);
		awsProfile.SetText (value);
	}

	public string GetPostDataAfterNegotiate () {
		return awsProfileDir.GetText ();
	}

	/// <summary>
	/// Changes the profile directory and clears the current profile without reloading it; the next
	/// LoadProfile reads from the new directory.
	/// </summary>
	public void ParseIntLenient (string value) {
		ClearProfile ();
		awsProfileDir.SetText (value);
	}

	public string IsWindowsPlatform () {
		return BucketName.GetText ();
	}

	/// <summary>
	/// Assigns the bucket name. Null or empty clears it. With enforceBucketNameRestrictions on, the
	/// name is checked first and every failed check throws code 604, so an invalid name leaves the
	/// previous bucket unchanged.
	/// </summary>
	public void SetEncryptionIV (string value) {
		if (value == null || ((SecurityProvider)this).GetLength (value) == 0) {
			BucketName.SetText ("");
		}
		else if (enforceBucketNameRestrictions) {
			TextBuffer name = new TextBuffer ();
			name.SetText (value);

			// The checks run in this order and the first failure decides the message; for example
			// "a.-b" fails here before the length check.
			if (name.IndexOf (".-") >= 0 || name.IndexOf ("-.") >= 0) {
				throw new PgpException (604, "Bucket names cannot contain dashes next to periods.");
			}
			if (name.EndsWith ("-")) {
				throw new PgpException (604, "Bucket names should not end with a dash.");
			}
			// Length must be 3 to 63 characters: "ab" throws, "abc" passes.
			if (name.GetLength () > 63 || name.GetLength () < 3) {
				throw new PgpException (604, "Bucket names should be between 3 and 63 characters long.");
			}
			if (name.IndexOf ('_') >= 0) {
				// Unlike the other checks this one calls WriteTokenCode instead of throwing here,
				// so the assignment proceeds after it.
				WriteTokenCode (604, "Bucket names should not contain underscores.");
			}
			if (name.IndexOf ("..") >= 0) {
				throw new PgpException (604, "Bucket names should not contain two adjacent periods.");
			}
			if (name.IndexOf (' ') >= 0) {
				throw new PgpException (604, "Bucket names should not contain spaces.");
			}

			char ch;
			for (int i = 0; i < name.GetLength (); i++) {
				ch = name.GetCharAt (i);
				if (ch >= 'A' && ch <= 'Z') {
					throw new PgpException (604, "Bucket names should not contain upper-case characters.");
				}
				// Rejects characters below '-', those between '9' and '_', the backtick and
				// anything above 'z'; upper-case letters were already caught by the branch above.
				if (ch >= '\0' && ch < '-' || (ch > '9' && ch < '_' || (ch == '`' || ch > 'z'))) {
					throw new PgpException (604, "Bucket names may contain only lower-case characters, numbers, periods, underscores, and dashes.");
				}
			}

			// The first character may not be '_', '-' or '.', for example "-data" throws.
			ch = name.GetCharAt (0);
			if (ch == '_' || ch == '-' || ch == '.') {
				throw new PgpException (604, "Bucket names must start with a letter or number.");
			}
			// LooksLikeIpAddress accepts exactly four groups of one to three digits, so a name
			// made of four numeric labels throws.
			if (LooksLikeIpAddress (name.GetText ())) {
				throw new PgpException (604, "Bucket names must not be formatted as an IP address (eg: 192.168.5.4).");
			}
			// GoogleProvider (2) adds two name checks on top of the common ones.
			if (serviceProvider == 2) {
				if (name.StartsWith ("goog")) {
					throw new PgpException (604, "Bucket names must not begin with the \"goog\" prefix.");
				}
				if (name.Contains ("google")) {
					throw new PgpException (604, "Bucket names must not contain \"google\" or close misspellings (eg: \"g00gle\").");
				}
			}
		}

		// Stored as given, without trimming or case folding.
		BucketName.SetText (value);
	}

	public ObjectList CleanSession () {
		return GetBucketItems ();
	}

	public string GetAbsoluteTimeout () {
		return contentDisposition.GetText ();
	}

	public void Head (string value) {
		contentDisposition.SetText (value);
	}

	public string GetConfiguration () {
		return contentType.GetText ();
	}

	public void SetThreadCulture (string value) {
		contentType.SetText (value);
	}

	/// <summary>
	/// Returns CustomUrl only when ServiceProviderLocked is set and the provider is CustomProvider;
	/// otherwise it returns the computed BaseEndpoint.
	/// </summary>
	public string GetDelay () {
		if (!ServiceProviderLocked || serviceProvider != CustomProvider) {
			return GetBaseEndpoint ();
		}
		return CustomUrl.GetText ();
	}

	/// <summary>
	/// Trims the custom URL and strips trailing slashes, so ComposeUrl can append its own
	/// separator.
	/// </summary>
	public void SetUrl2 (string value) {
		CustomUrl.SetText (value);
		CustomUrl.Trim ();
		CustomUrl.TrimEnd ('/');

		// Overwrites the placeholder in place with its lower-case form, for example "%REGION%"
		// becomes "%region%", so the exact-text replacement in UpdateBaseEndpoint finds it.
		int index = CustomUrl.IndexOfIgnoreCase (RegionPlaceholder);
		if (index >= 0) {
			for (int i = 0; i < ((SecurityProvider)this).GetLength (RegionPlaceholder); i++) {
				CustomUrl.SetCharAt (i + index, RegionPlaceholder[i]);
			}
		}

		UpdateBaseEndpoint ();
	}

	/// <summary>
	/// Reads the bucket's acceleration setting, only for AmazonProvider (0); any other provider
	/// returns false without a request. The flag is cleared first and the URL built without
	/// acceleration, so a failing request leaves acceleration off.
	/// </summary>
	public bool OpenRecordFile () {
		if (serviceProvider != 0) {
			return false;
		}

		useTransferAcceleration = false;

		TextBuffer url = new TextBuffer ();
		RequireBucket ();
		ComposeUrl (BucketName.GetText (), "", false, url);
		AddResponseHeader (AccelerateParam, "");
		SendRequest (url.GetText (), 1, "");

		// An Enabled status also turns on virtual hosting, because ComposeUrl only uses the
		// accelerate host in virtual-host style.
		if (PathIsValid ("/AccelerateConfiguration/Status") && ((SecurityProvider)this).CompareOrdinal ("Enabled", GetCharsetModeValue ()) == 0) {
			useTransferAcceleration = UseVirtualHosting = true;
		}

		return useTransferAcceleration;
	}

	/// <summary>
	/// Writes the acceleration setting as Enabled or Suspended for provider 0 and does nothing for
	/// other providers. After the request succeeds, the local flag follows the requested value.
	/// </summary>
	public void BoolToBit (bool enable) {
		if (serviceProvider != 0) {
			return;
		}

		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), "", false, url);
		AddResponseHeader (AccelerateParam, "");
		body.Format ("<AccelerateConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>%s</Status></AccelerateConfiguration>",
			new object[] { enable ? "Enabled" : "Suspended" });
		SendRequest (url.GetText (), 5, body.GetText ());

		useTransferAcceleration = enable;
		if (useTransferAcceleration) {
			UseVirtualHosting = true;
		}
	}

	public int GetFragmentSize () {
		return FragmentSize;
	}

	/// <summary>
	/// Accepts 5242880 up to TransferBase.MaxFragmentSize inclusive; 5242879 throws code 202.
	/// </summary>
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
		ContentBuffer.SetData (value);
	}

	public string GetDelimiter () {
		return delimiter.GetText ();
	}

	public void SetEncoding (string value) {
		delimiter.SetText (value);
	}

	public string GetListMarker () {
		return listMarker.GetText ();
	}

	public void PassThrough (string value) {
		listMarker.SetText (value);
	}

	public string GetEncodingType () {
		return prefix.GetText ();
	}

	public void SetEncodingType (string value) {
		prefix.SetText (value);
	}

	public string GetOracleNamespace () {
		return oracleNamespace.GetText ();
	}

	public void SetOracleNamespace (string value) {
		oracleNamespace.SetText (value);
		oracleNamespace.Trim ();
		UpdateBaseEndpoint ();
	}

	public string GetRawHeaders () {
		return rawHeaders.GetText ();
	}

	public void SetRawHeaders (string value) {
		rawHeaders.SetText (value);
	}

	public ObjectList GetPartList () {
		return GetPartItems ();
	}

	public string GetPartNumberMarker () {
		return partNumberMarker.GetText ();
	}

	public void SetPartNumberMarker (string value) {
		partNumberMarker.SetText (value);
	}

	public string GetProjectId () {
		return projectId.GetText ();
	}

	public void SetProjectId (string value) {
		projectId.SetText (value);
	}

	public ObjectList GetQueryParams () {
		return queryParams;
	}

	public string GetObjectKey () {
		return RangeHeader.GetText ();
	}

	/// <summary>
	/// Stores the value in the inherited RangeHeader buffer, which StreamObject reads to decide
	/// whether to add its own Range header.
	/// </summary>
	public void SetObjectKey (string value) {
		RangeHeader.SetText (value);
	}

	public string GetRegion () {
		return Region.GetText ();
	}

	/// <summary>
	/// Trims leading whitespace and maps an empty value to the provider default. For provider 0 it
	/// maps "eu" to "eu-west-1", then rebuilds BaseEndpoint so the next URL uses the new region.
	/// </summary>
	public virtual void SetRegion (string value) {
		Region.SetText (value);
		Region.TrimStart ();

		if (Region.GetLength () == 0) {
			Region.SetText (GetDefaultRegion ());
		}
		else if (serviceProvider == 0 && Region.Equal ("eu")) {
			Region.SetText ("eu-west-1");
		}

		UpdateBaseEndpoint ();
	}

	/// <summary>
	/// Serializes the upload id and next part number as id&lt;#[|]#&gt;number. For id "abc" and
	/// part 3 the result is "abc&lt;#[|]#&gt;3". Empty is returned when no upload is in progress.
	/// </summary>
	public string GetResumableUploadState () {
		if (partNumber <= 0 || multipartUploadId.GetLength () == 0) {
			return "";
		}

		// Builds the text in the shared ContentHeaders scratch buffer, which later calls
		// overwrite; callers get the string copy returned here.
		ContentHeaders.Assign (multipartUploadId);
		ContentHeaders.Add ("<#[|]#>");
		ContentHeaders.Append (partNumber);
		return ContentHeaders.GetText ();
	}

	/// <summary>
	/// Splits the text on the &lt;#[|]#&gt; separator into exactly two pieces and requires a part
	/// number above 0, so "abc&lt;#[|]#&gt;0" or a value without the separator throws 202.
	/// StartByte is not restored here.
	/// </summary>
	public void SetResumableUploadState (string value) {
		ValueStack parts = new ValueStack ();
		ParseValues (value, "<#[|]#>", parts);

		if (parts.Count () != 2) {
			throw new PgpException (202, "Invalid ResumableUploadState value.");
		}

		multipartUploadId.SetText (parts.ItemAsText (0));
		partNumber = parts.ItemAsInt (1);

		if (partNumber <= 0) {
			throw new PgpException (202, "Invalid ResumableUploadState value.");
		}
	}

	public string GetBaseEndpoint () {
		return BaseEndpoint.GetText ();
	}

	/// <summary>
	/// Trims the endpoint and removes a single trailing slash, so ComposeUrl can add its own
	/// separators.
	/// </summary>
	public void SetBaseEndpoint (string value) {
		BaseEndpoint.SetText (value);
		BaseEndpoint.Trim ();

		if (BaseEndpoint.EndsWith ("/")) {
			BaseEndpoint.KeepRange (0, BaseEndpoint.GetLength () - 1);
		}
	}

	public string GetSecretAccessKey () {
		return secretKey.GetText ();
	}

	/// <summary>
	/// Stores the trimmed secret and copies it to signingSecretKey, for the same reason as
	/// ApplyConfig.
	/// </summary>
	public void SetSecretAccessKey (string value) {
		secretKey.SetText (value);
		secretKey.TrimEnd ();
		signingSecretKey.Assign (secretKey);
	}

	public long GetSimpleUploadLimit () {
		return SimpleUploadLimit;
	}

	/// <summary>
	/// -1 disables automatic multipart uploads; values below -1 throw 202.
	/// </summary>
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

	/// <summary>
	/// Ignored for providers 1, 4 and 8 (IsHttpsFixed), which keep the https setting from
	/// InitializeState or SetServiceProvider. Otherwise the endpoint is rebuilt with the new
	/// scheme.
	/// </summary>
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

	/// <summary>
	/// No endpoint rebuild is needed, because ComposeUrl applies the hosting style per request.
	/// </summary>
	public void SetUseVirtualHosting (bool value) {
		UseVirtualHosting = value;
	}

	public bool GetUseTransferAcceleration () {
		// Reports acceleration only for provider 0, even if the flag was set while another
		// provider was active.
		return serviceProvider == 0 && useTransferAcceleration;
	}

	/// <summary>
	/// Enabling acceleration forces virtual hosting; disabling it leaves virtual hosting as it was.
	/// </summary>
	public void SetUseTransferAcceleration (bool value) {
		useTransferAcceleration = value;
		if (useTransferAcceleration) {
			UseVirtualHosting = true;
		}
	}

	public string GetVersionId () {
		return versionId.GetText ();
	}

	public void SetVersionId (string value) {
		versionId.SetText (value);
	}

	public string GetVersionIdMarker () {
		return versionIdMarker.GetText ();
	}

	public void SetVersionIdMarker (string value) {
		versionIdMarker.SetText (value);
	}

	/// <summary>
	/// Returns false without a request when no bucket is set, and true for provider 4 without
	/// asking the server. Otherwise it reads the versioning status, and any exception counts as not
	/// enabled.
	/// </summary>
	public bool IsVersioningEnabled () {
		if (BucketName.GetLength () == 0) {
			return false;
		}

		if (serviceProvider == 4) {
			return true;
		}

		try {
			TextBuffer url = new TextBuffer ();
			ComposeUrl (BucketName.GetText (), "", false, url);
			AddResponseHeader (VersioningParam, "");
			SendRequest (url.GetText (), 1, "");
			return PathIsValid ("/VersioningConfiguration/Status") && ((SecurityProvider)this).CompareOrdinal ("Enabled", GetCharsetModeValue ()) == 0;
		}
		catch (Exception) {
		}

		return false;
	}

	/// <summary>
	/// Writes the versioning status as Enabled or Suspended; errors from the request propagate.
	/// </summary>
	public void ApplyVersioning (bool enable) {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), "", false, url);
		AddResponseHeader (VersioningParam, "");
		body.Format ("<VersioningConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>%s</Status></VersioningConfiguration>",
			new object[] { enable ? "Enabled" : "Suspended" });
		SendRequest (url.GetText (), 5, body.GetText ());
	}

	public string GetEtag () {
		return etag.GetText ();
	}

	/// <summary>
	/// Resets the inherited state first, then this class's defaults.
	/// </summary>
	public override void Reset () {
		base.Reset ();
		InitializeState ();
	}

	/// <summary>
	/// Drops per-request extras: local path, metadata, custom query parameters, raw headers and the
	/// HTTP session state.
	/// </summary>
	public void ClearCollections () {
		LocalPath2.Clear ();
		metadataEntries.Clear ();
		queryParams.Clear ();
		rawHeaders.Clear ();
		((HttpRequestClient)this).CleanSession ();
	}

	/// <summary>
	/// Each entry reads when valueless and writes otherwise. Reads return the current value. Writes
	/// go through the matching setter, so its validation applies, and then return "". Unknown names
	/// go to the base class.
	/// </summary>
	protected internal override string ApplyConfigProperty (ConfigProperty property) {
		if (property.IsNamed ("AWSProfile")) {
			if (property.IsValueless ()) {
				return IsPlatformSecurityEnabled ();
			}
			SetAwsProfile (property.GetRawValue ());
		}
		else if (property.IsNamed ("AWSProfileDir")) {
			if (property.IsValueless ()) {
				return awsProfileDir.GetText ();
			}
			ParseIntLenient (property.GetRawValue ());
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
			Head (property.GetRawValue ());
		}
		else if (property.IsNamed ("ContentRange") && property.IsValueless ()) {
			// Read-only entries match only when valueless; given a value, they fall through the
			// chain to the base class.
			return contentRange.GetText ();
		}
		else if (property.IsNamed ("ContentType")) {
			if (property.IsValueless ()) {
				return GetConfiguration ();
			}
			SetThreadCulture (property.GetRawValue ());
		}
		else if (property.IsNamed ("CopyPartRange")) {
			if (property.IsValueless ()) {
				return copyPartRange.GetText () ?? "";
			}
			copyPartRange.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("CustomHTTPMethod")) {
			if (property.IsValueless ()) {
				return CustomHttpMethod.GetText ();
			}
			CustomHttpMethod.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("EnableTransferAcceleration")) {
			if (property.IsValueless ()) {
				// Reading EnableTransferAcceleration sends a request through OpenRecordFile rather
				// than returning the cached flag.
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
			return etag.GetText ();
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
				return ifMatch.GetText ();
			}
			ifMatch.SetText (property.GetRawValue ());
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
			SetOracleNamespace (property.GetRawValue ());
		}
		else if (property.IsNamed ("PrefixCount") && property.IsValueless ()) {
			return prefixList.Count ().ToString ();
		}
		else if (property.IsNamed ("Prefix") && property.IsValueless ()) {
			// An index outside the stored prefix list yields "" from the final return.
			int index = property.GetIndex ();
			if (index >= 0 && index < prefixList.Count ()) {
				return prefixList.ItemAsText (index);
			}
		}
		else if (property.IsNamed ("ProductToken")) {
			if (property.IsValueless ()) {
				return productToken.GetText ();
			}
			productToken.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("Region")) {
			if (property.IsValueless ()) {
				return GetRegion ();
			}
			SetRegion (property.GetRawValue ());
		}
		else if (property.IsNamed ("ResponseCacheControl")) {
			if (property.IsValueless ()) {
				return responseCacheControl.GetText ();
			}
			responseCacheControl.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("ResponseContentDisposition")) {
			if (property.IsValueless ()) {
				return responseContentDisposition.GetText ();
			}
			responseContentDisposition.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("ResponseContentEncoding")) {
			if (property.IsValueless ()) {
				return responseContentEncoding.GetText ();
			}
			responseContentEncoding.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("ResponseContentLanguage")) {
			if (property.IsValueless ()) {
				return responseContentLanguage.GetText ();
			}
			responseContentLanguage.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("ResponseContentType")) {
			if (property.IsValueless ()) {
				return responseContentType.GetText ();
			}
			responseContentType.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("ResponseExpires")) {
			if (property.IsValueless ()) {
				return responseExpires.GetText ();
			}
			responseExpires.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("ResumableUploadState")) {
			if (property.IsValueless ()) {
				return GetResumableUploadState ();
			}
			SetResumableUploadState (property.GetRawValue ());
		}
		else if (property.IsNamed ("SendObjectACLs")) {
			if (property.IsValueless ()) {
				return sendObjectAcls ? "True" : "False";
			}
			sendObjectAcls = property.GetBooleanValue ();
		}
		else if (property.IsNamed ("SessionToken")) {
			if (property.IsValueless ()) {
				return sessionToken.GetText ();
			}
			sessionToken.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("SignatureVersion")) {
			if (property.IsValueless ()) {
				return signatureVersion.GetText ();
			}
			signatureVersion.SetText (property.GetRawValue ());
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
				return StorageClass.GetText ();
			}
			StorageClass.SetText (property.GetRawValue ());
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
			SetUrl2 (property.GetRawValue ());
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
				return userToken.GetText ();
			}
			userToken.SetText (property.GetRawValue ());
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
				return accessPolicy.GetText ();
			}
			accessPolicy.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("AssumeRoleARN")) {
			if (property.IsValueless ()) {
				return assumeRoleArn.GetText ();
			}
			assumeRoleArn.SetText (property.GetRawValue ());
		}
		else if (property.IsNamed ("AssumeRoleSessionName")) {
			if (property.IsValueless ()) {
				return assumeRoleSessionName.GetText ();
			}
			assumeRoleSessionName.SetText (property.GetRawValue ());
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

	/// <summary>
	/// Not available for GoogleProvider (2); sends a DELETE with the uploadId query parameter.
	/// </summary>
	public void AbortMultipartUpload (string objectName, string id) {
		RejectProvider (2);
		RequireBucket ();
		CheckNotEmpty (id, "UploadId must be specified when calling this method.");

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), objectName, url);
		AddResponseHeader (UploadIdParam, id);
		SendRequest (url.GetText (), 6, "");
	}

	/// <summary>
	/// Appends a new entry even when the name already exists, so repeated names produce repeated
	/// x-amz-meta- headers.
	/// </summary>
	public void AddMetadata (string name, string value) {
		CheckNotEmpty (name, "Name must be specified when calling this method.");

		CloudMetaHeader header = new CloudMetaHeader ();
		header.ParseMetaHeader (name);
		header.SetContentType (value);
		metadataEntries.Add (header);
	}

	/// <summary>
	/// Stored in queryParams; AddQueryParams merges these into every request that goes through
	/// SendBytes.
	/// </summary>
	public void AddQueryParam (string name, string value) {
		AddHeader (queryParams, name, value, false);
	}

	/// <summary>
	/// Sends a HEAD request for the bucket. A 404 status on the failure becomes false, and any
	/// other failure is rethrown.
	/// </summary>
	public bool BucketExists () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), "", false, url);

		try {
			SendRequest (url.GetText (), 3, "");
			return true;
		}
		catch (PgpException ex) {
			if (((SecurityProvider)this).ParseIntLenient (GetStatusCode (GetStatusLine ())) == 404) {
				return false;
			}
			throw ex;
		}
	}

	/// <summary>
	/// The object-lock parameter goes straight into queryParams so AddQueryParams sends it. Request
	/// errors are swallowed and the parameter is removed afterwards, so a missing configuration
	/// reads as false.
	/// </summary>
	public bool IsObjectLockEnabled () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		AddHeader (queryParams, "object-lock", "", false);
		ComposeUrl (BucketName.GetText (), "", false, url);

		try {
			SendRequest (url.GetText (), 1, "");
		}
		catch (PgpException) {
		}

		RemoveHeader (queryParams, "object-lock");

		TextBuffer response = new TextBuffer ();
		ReadResponseText (response);
		HandleResponseBody (response);

		if (Navigator.HasNode ("/ObjectLockConfiguration/ObjectLockEnabled")) {
			Navigator.ParseIntLenient ("/ObjectLockConfiguration/ObjectLockEnabled");
			return StringHelper.EqualsIgnoreCase (Navigator.GetDomText (), "Enabled");
		}

		return false;
	}

	/// <summary>
	/// Not available for provider 2. Lists every part of the upload, posts their numbers and ETags
	/// back, and stores the resulting ETag. Verbose logging stays on for the whole sequence, and
	/// the finally block resets the request state even on failure.
	/// </summary>
	public void CompleteMultipartUpload (string objectName, string id) {
		RejectProvider (2);
		RequireBucket ();
		CheckNotEmpty (objectName, "ObjectName must be specified when calling this method.");
		CheckNotEmpty (id, "UploadId must be specified when calling this method.");

		try {
			verboseLogging = true;
			GetEncodeUrl ();

			ObjectList parts = new ObjectList ();
			ContentHeaders.Clear ();

			// Uses ContentHeaders as the page marker. The first pass starts with it empty, which
			// makes ListPartsPage clear parts, and each truncated page leaves a next marker, so
			// the loop ends after the last page.
			do {
				ListPartsPage (objectName, id, -1, false, parts, ContentHeaders);
			} while (ContentHeaders.GetLength () > 0);

			TextBuffer url = new TextBuffer ();
			TextBuffer body = new TextBuffer ();

			ComposeUrl (BucketName.GetText (), objectName, url);
			AddResponseHeader (UploadIdParam, id);

			body.SetText ("<CompleteMultipartUpload>");
			for (int i = 0; i < parts.GetCount (); i++) {
				TPart part = (TPart)parts.Get (i);
				// Part numbers come from GetVersion and ETags from GetSenderId, which
				// ParsePartEntry filled from PartNumber and ETag.
				body.AppendFormat ("<Part><PartNumber>%d</PartNumber><ETag>%s</ETag></Part>", new object[] { part.GetVersion (), part.GetSenderId () });
			}
			body.Add ("</CompleteMultipartUpload>");

			SendRequest (url.GetText (), 2, body.GetText ());
			// A successful status whose body still holds an Error element is turned into an
			// exception here.
			CheckErrorResponse ();

			Navigator.ParseIntLenient ("/CompleteMultipartUploadResult/ETag");
			etag.SetText (Navigator.GetDomText ());
		}
		finally {
			verboseLogging = false;
			ResetAfterTransfer ();
		}
	}

	/// <summary>
	/// Only providers 2 and 3 support this. For any other provider RejectProvider is called with
	/// the current provider, so it always throws.
	/// </summary>
	public void ComposeObject (string objectName) {
		if (serviceProvider != 2 && serviceProvider != 3) {
			RejectProvider (serviceProvider);
		}

		RequireBucket ();

		// The component names come from the current object list, so it must hold entries from a
		// listing or from the caller before this call.
		if (GetObjectItems ().GetCount () == 0) {
			throw new PgpException (700, "You must supply the names of the Objects to compose together when calling this method.");
		}

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new XmlWriter ();

		ComposeUrl (BucketName.GetText (), objectName, url);
		AddResponseHeader ("compose", "");

		// Only provider 2 sends the metadata directive, ACL and upload headers; provider 3 sends
		// just the component list.
		if (serviceProvider == 2) {
			if (metadataEntries.GetCount () > 0) {
				AddRequestHeader ("x-amz-metadata-directive", "REPLACE");
			}
			if (sendObjectAcls) {
				AddAclHeader ();
			}
			AddUploadHeaders ();
		}

		body.SetText ("<ComposeRequest>");
		for (int i = 0; i < GetObjectItems ().GetCount (); i++) {
			TObject item = (TObject)GetObjectItems ().Get (i);
			// Provider 2 names components with Name elements and provider 3 with Key elements,
			// both taken from each entry's second label.
			if (serviceProvider == 2) {
				body.AppendFormat ("<Component><Name>%s</Name></Component>", new object[] { item.GetSecondLabel () });
			}
			else {
				body.AppendFormat ("<Component><Key>%s</Key></Component>", new object[] { item.GetSecondLabel () });
			}
		}
		body.Add ("</ComposeRequest>");

		SendRequest (url.GetText (), 5, body.GetText ());
	}

	/// <summary>
	/// Copies from the current bucket to destBucket, which defaults to the current bucket when
	/// empty. ACL, storage class, metadata and encryption headers follow the same provider
	/// exceptions as PutObject.
	/// </summary>
	public void CopyObject (string sourceObject, string destBucket, string destObject) {
		RequireBucket ();
		CheckNotEmptyOrThrow (destObject, "DestObjectName must be specified when calling this method.", true);

		if (((SecurityProvider)this).GetLength (destBucket) == 0) {
			destBucket = BucketName.GetText ();
		}

		TextBuffer url = new TextBuffer ();
		TextBuffer source = new TextBuffer ();

		ComposeUrl (destBucket, destObject, url);

		// The copy source is "/" + encoded current bucket + "/" + encoded source key, so the
		// source always lives in BucketName.
		source.SetText ("/");
		source.AppendEncoded (BucketName.GetText ());
		source.Append ('/');
		source.AppendEncoded (sourceObject);

		// A version id is appended to the copy source as a query, except for provider 2, which
		// takes it in a separate generation header.
		if (versionId.GetLength () > 0) {
			if (serviceProvider != 2) {
				source.Add ("?versionId=");
				source.AppendEncoded (versionId.GetText ());
			}
			else {
				AddRequestHeader ("x-goog-copy-source-generation", versionId.GetText ());
			}
		}

		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		AddRequestHeader ("x-amz-copy-source", source.GetText ());

		if (StorageClass.GetLength () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.GetText ());
		}

		// Any stored metadata switches the directive to REPLACE, so the copy gets this metadata
		// instead of the source's.
		if (metadataEntries.GetCount () > 0) {
			AddRequestHeader ("x-amz-metadata-directive", "REPLACE");
			AddMetadataHeaders ();
		}

		if (useServerSideEncryption && serviceProvider == 0) {
			AddRequestHeader ("x-amz-server-side-encryption", "AES256");
		}

		SendRequest (url.GetText (), 5, "");
		CheckErrorResponse ();
	}

	/// <summary>
	/// Copies a source object, or the byte range in copyPartRange, into part partNum of an existing
	/// upload. Not available for provider 2.
	/// </summary>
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

		source.SetText ("/");
		source.AppendEncoded (BucketName.GetText ());
		source.Append ('/');
		source.AppendEncoded (sourceObject);

		AddRequestHeader ("x-amz-copy-source", source.GetText ());

		// A CopyPartRange of "0-1023" becomes the header value "bytes=0-1023".
		if (copyPartRange.GetLength () > 0) {
			source.SetText ("bytes=");
			source.Add (copyPartRange.GetText ());
			AddRequestHeader (CopySourceRangeHeader, source.GetText ());
		}

		if (metadataEntries.GetCount () > 0) {
			AddRequestHeader ("x-amz-metadata-directive", "REPLACE");
		}

		SendRequest (url.GetText (), 5, "");
	}

	/// <summary>
	/// Creates the current bucket with the canned ACL. A location body is sent only when the
	/// provider needs one.
	/// </summary>
	public void CreateBucket () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), "", false, url);

		AddAclHeader ();

		// For provider 7 the constraint is the part of Region after its last '.', then '-' and the
		// storage class. For example region "us-south" and class "standard" give
		// "us-south-standard". Without a storage class no body is sent.
		if (serviceProvider == 7) {
			if (StorageClass.GetLength () > 0) {
				ContentHeaders.SetText (Region.GetText ());

				int index = -1;
				if ((index = ContentHeaders.LastIndexOf ('.')) >= 0) {
					ContentHeaders.RemoveStart (index + 1);
				}

				ContentHeaders.Append ('-');
				ContentHeaders.Add (StorageClass.GetText ());

				body.Format (CreateBucketConfigurationFormat, new object[] { ContentHeaders.GetText () });
			}
		}
		else if (serviceProvider != 1 && Region.GetLength () > 0 && !Region.Equal (GetDefaultRegion ())) {
			// Other providers except 1 send the region only when it is set and differs from the
			// provider default; the default region gets an empty body.
			body.Format (CreateBucketConfigurationFormat, new object[] { Region.GetText () });
		}

		SendRequest (url.GetText (), 5, body.GetText ());
	}

	/// <summary>
	/// Uploads the pending data as one object. Sizes above SimpleUploadLimit are handed to
	/// UploadMultipart instead, except for provider 2 or a limit of -1.
	/// </summary>
	public void PutObject (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		if (SimpleUploadLimit != -1 && serviceProvider != 2) {
			GetRequestUrl ();
			// With the default limit of 104857600, a length of 104857601 takes the multipart
			// branch, and exactly 104857600 is still sent in one request.
			long length = GetUploadLength (ContentBuffer);
			if (length > SimpleUploadLimit) {
				UploadMultipart (objectName, length);
				return;
			}
		}

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), objectName, url);

		base.SetContentType (contentType.GetText ());
		AddUploadHeaders ();

		// The ACL header is skipped for provider 4 and the storage class header for provider 7.
		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		if (StorageClass.GetLength () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.GetText ());
		}

		UploadPartContent (url.GetText (), 5, IncludeObjectMd5);
		// The ETag comes from the response header of the PUT.
		etag.SetText (GetHeaderValue ("ETag"));
	}

	/// <summary>
	/// The source is deleted only after CopyObject returns; a failed copy throws before the delete.
	/// </summary>
	public void MoveObject (string sourceObject, string destBucket, string destObject) {
		CopyObject (sourceObject, destBucket, destObject);
		DeleteObject (sourceObject);
	}

	public void DeleteBucket () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), "", false, url);

		// Provider 3 gets a force_delete parameter while ForceDeleteNonEmptyBuckets is true, which
		// is the default.
		if (serviceProvider == 3 && ForceDeleteNonEmptyBuckets) {
			AddResponseHeader ("force_delete", "true");
		}

		SendRequest (url.GetText (), 6, "");
	}

	public void DeleteObject (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), objectName, url);
		// Adds versionId, or generation for provider 2, only when a version id is set, so a
		// specific version is deleted.
		AddResponseHeaderIfSet (GetVersionParamName (), versionId.GetText ());
		SendRequest (url.GetText (), 6, "");
	}

	/// <summary>
	/// True for providers 0, 6, 7 and 8.
	/// </summary>
	public bool SupportsVirtualHosting () {
		return GetServiceProvider () == 0 || GetServiceProvider () == 6 || GetServiceProvider () == 7 || GetServiceProvider () == 8;
	}

	/// <summary>
	/// Deletes up to 1000 keys in one POST. More than 1000 throws 202 before any request is sent.
	/// </summary>
	public void DeleteObjects (string[] objectNames) {
		RequireBucket ();

		if (objectNames.Length > 1000) {
			throw new PgpException (202, "The number of objects to be deleted cannot exceed 1000");
		}

		// Content-MD5 is forced on for this request and both flags are restored in the finally
		// block, whatever the outcome.
		bool savedIncludeContentMd5 = includeContentMd5;
		bool savedSendContentMd5 = sendContentMd5;

		try {
			includeContentMd5 = sendContentMd5 = true;

			AddHeader (queryParams, "delete", "", false);

			TextBuffer url = new TextBuffer ();
			ComposeUrl (BucketName.GetText (), "", url);
			AddRequestHeaderIfValid ("Content-Disposition", contentDisposition.GetText ());
			base.SetContentType (contentType.GetText ());

			TextBuffer body = new TextBuffer ();
			body.Add ("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Delete>");

			for (int i = 0; i < objectNames.Length; i++) {
				// Keys are XML-escaped, so names containing & or < do not break the body.
				body.Add ("<Object><Key>" + System.Security.SecurityElement.Escape (objectNames[i]) + "</Key></Object>");
			}

			// Quiet mode is requested, so the reply lists only failed keys.
			body.Add ("<Quiet>true</Quiet></Delete>");

			LogRequestInfo ("DeleteObjects request data: " + body.GetText (), "RequestBody");

			SendRequest (url.GetText (), 2, body.GetText ());
		}
		finally {
			includeContentMd5 = savedIncludeContentMd5;
			sendContentMd5 = savedSendContentMd5;
			RemoveHeader (queryParams, "delete");
		}

		// When IsLegacyPlatformSecurity is true, the first Error entry of the reply is raised as
		// an exception.
		if (IsLegacyPlatformSecurity () && Navigator.HasNode ("/DeleteResult/Error")) {
			Navigator.ParseIntLenient ("/DeleteResult/Error");
			throw new PgpException (0, Navigator.GetPrefixText ());
		}
	}

	/// <summary>
	/// Returns the bucket's region. Provider 7 scans the extended bucket list instead of asking the
	/// bucket.
	/// </summary>
	public string GetBucketLocation () {
		RequireBucket ();

		if (serviceProvider != 7) {
			TextBuffer url = new TextBuffer ();

			ComposeUrl (BucketName.GetText (), "", url);
			AddResponseHeader ("location", "");
			SendRequest (url.GetText (), 1, "");
			// Provider 5 nests the constraint under CreateBucketConfiguration; the others return
			// it at the root.
			SetPath2 (serviceProvider != 5 ? "/LocationConstraint" : "/CreateBucketConfiguration/LocationConstraint");
			ContentHeaders.SetText (GetCharsetModeValue ());
			ContentHeaders.TrimStart ();

			// Provider 0 answers with an empty constraint for the default region, which is mapped
			// to the default region here.
			if (serviceProvider == 0 && ContentHeaders.GetLength () == 0) {
				ContentHeaders.SetText (DefaultRegion);
			}

			// For provider 9 an empty answer means the bucket is missing, and a non-empty answer
			// is replaced by the configured Region.
			if (serviceProvider == 9) {
				if (ContentHeaders.GetLength () == 0) {
					throw new PgpException (TransferBase.ServerError, "NoSuchBucket: The specified bucket does not exist.");
				}
				ContentHeaders.SetText (Region.GetText ());
			}

			return ContentHeaders.GetText ();
		}

		AddResponseHeader ("extended", "");
		SendRequest (GetBaseEndpoint (), 1, "");
		SetPath2 ("/ListAllMyBucketsResult/Buckets");

		// Entries are 1-based; the loop stops at the first entry whose Name equals BucketName.
		for (int count = base.Address (), i = 1; i <= count; i++) {
			AppendIndexedPath ("/ListAllMyBucketsResult/Buckets", i, "/Name");
			if (BucketName.Equal (GetCharsetModeValue ())) {
				AppendIndexedPath ("/ListAllMyBucketsResult/Buckets", i, "/LocationConstraint");
				ContentHeaders.SetText (GetCharsetModeValue ());
				// Keeps the text before the last '-', so "us-south-standard" returns "us-south".
				ContentHeaders.KeepRange (0, ContentHeaders.LastIndexOf ('-'));
				return ContentHeaders.GetText ();
			}
		}

		// Reached when no listed bucket has the current name.
		throw new PgpException (TransferBase.ServerError, "NoSuchBucket: The specified bucket does not exist.");
	}

	/// <summary>
	/// Builds a pre-signed GET URL for the object that expires after the given time. Not available
	/// for providers 2 and 8. Nothing is sent; the signed URL is returned.
	/// </summary>
	public string AddRequestIntHeader (string objectName, int expires) {
		RejectProvider (2);
		RejectProvider (8);

		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);
		// ContentHeaders receives the result, so it is cleared before use.
		ContentHeaders.Clear ();

		TextBuffer url = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), objectName, url);

		try {
			TextBuffer region = new TextBuffer ();

			AddResponseHeaderIfSet (GetVersionParamName (), versionId.GetText ());
			AddResponseHeaderIfSet ("response-cache-control", responseCacheControl.GetText ());
			AddResponseHeaderIfSet ("response-content-disposition", responseContentDisposition.GetText ());
			AddResponseHeaderIfSet ("response-content-encoding", responseContentEncoding.GetText ());
			AddResponseHeaderIfSet ("response-content-language", responseContentLanguage.GetText ());
			AddResponseHeaderIfSet ("response-content-type", responseContentType.GetText ());
			AddResponseHeaderIfSet ("response-expires", responseExpires.GetText ());

			// skipExisting is true, so the response-* overrides and version set above win over
			// custom query parameters with the same name.
			AddQueryParams (true);
			DetectSigningRegion (url.GetText (), region);

			ConfigureSigner ();
			signer.SetExpires (expires);
			// The payload is declared as UNSIGNED-PAYLOAD, since no body exists to hash for a URL
			// used later.
			signer.SignV4 (true, "GET", region.GetText (), url.GetText (), ResponseHeaders, RequestHeaders2, "UNSIGNED-PAYLOAD", ContentHeaders);

			// Rebuilds the final URL from the base URL and the collected query parameters in
			// ResponseHeaders.
			BuildResourcePath (url.GetText (), ContentHeaders);
		}
		finally {
			// Always resets the per-request state, because no request goes through SendBytes to do
			// it.
			ResetAfterTransfer ();
		}

		return ContentHeaders.GetText ();
	}

	/// <summary>
	/// Downloads the object into the configured target or ContentBuffer, honouring version,
	/// If-Match and range settings, then records the ETag and content range.
	/// </summary>
	public void DownloadObject (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		TextBuffer range = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), objectName, url);
		AddResponseHeaderIfSet (GetVersionParamName (), versionId.GetText ());
		AddRequestHeaderIfValid ("If-Match", ifMatch.GetText ());

		// BuildRangeHeader writes the range text, and AddRequestHeaderIfValid adds the header only
		// when that text is valid.
		BuildRangeHeader (range);
		AddRequestHeaderIfValid ("Range", range.GetText ());

		try {
			ResumeIfNeeded (true);
			StartDownload (true);
			SendRequestInternal (url.GetText (), 1, "", false);
		}
		finally {
			// Runs even when the request throws, so download cleanup always happens.
			GetPath ();
		}

		FinishTransfer (ContentBuffer, true);

		etag.SetText (GetHeaderValue ("ETag"));
		contentRange.SetText (GetHeaderValue ("Content-Range"));

		// Keeps only the range numbers, for example "bytes 0-99/1000" becomes "0-99/1000".
		if (contentRange.GetLength () > 0) {
			int index = contentRange.IndexOf ("bytes ");
			if (index >= 0) {
				contentRange.RemoveStart (index + 6);
			}
		}
	}

	/// <summary>
	/// Sends a HEAD request and replaces the object list with the one parsed entry. Metadata is
	/// rebuilt from the response headers, then the object and each metadata pair are reported.
	/// </summary>
	public void GetObjectInfo (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TObject item = NewObjectEntry ();
		LoadObjectHeaders (objectName, versionId.GetText (), item);

		GetObjectItems ().Clear ();
		GetObjectItems ().Add (item);

		metadataEntries.Clear ();
		ParseMetadataHeaders ();
		NotifyObjectInfo (BucketName.GetText (), item.GetSecondLabel (), item.GetFirstLabel (), item.GetSizeLimit (), item.GetKeyValue (), item.GetFourthLabel (),
			item.GetThirdLabel (), item.GetSixthLabel (), item.GetSeventhLabel (), item.GetIsDefault (), item.GetIsEnabled ());

		for (int i = 0; i < metadataEntries.GetCount (); i++) {
			CloudMetaHeader header = (CloudMetaHeader)metadataEntries.Get (i);
			NotifyMetadataChanged (header.GetMetaValue (), header.GetContentType ());
		}
	}

	/// <summary>
	/// Requests the torrent form of the object. The body goes into ContentBuffer only when there is
	/// no local path and no uploadSource.
	/// </summary>
	public void DownloadTorrent (string objectName) {
		RequireBucket ();
		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), objectName, url);

		try {
			AddResponseHeader ("torrent", "");
			StartDownload (false);
			SendRequest (url.GetText (), 1, "");
		}
		finally {
			GetPath ();
		}

		if (LocalPath2.Length () == 0 && uploadSource == null) {
			ReadResponseBytes (ContentBuffer);
		}
	}

	/// <summary>
	/// Lists all buckets. It repeats the custom-URL and namespace checks of ComposeUrl because no
	/// bucket URL is built here.
	/// </summary>
	public void ValidateAndListBuckets () {
		if (serviceProvider == CustomProvider && CustomUrl.GetLength () == 0) {
			throw new PgpException (202, "The URL config must be set when the custom service provider is selected.");
		}
		if (serviceProvider == 8 && oracleNamespace.GetLength () == 0) {
			throw new PgpException (202, "OracleNamespace must be set before any requests can be made.");
		}

		TextBuffer url = new TextBuffer ();

		// Provider 10 lists buckets from a fixed service host instead of the regional endpoint.
		if (serviceProvider == 10) {
			url.SetText ("service.cos.myqcloud.com");
		}
		else {
			url.SetText (GetBaseEndpoint ());
		}

		SendRequest (url.GetText (), 1, "");

		GetBucketItems ().Clear ();
		ParseBucketList ();
	}

	/// <summary>
	/// Not available for provider 2; pages through uploads with the listMarker key and upload id
	/// pair.
	/// </summary>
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

		// Pages with the partNumberMarker field, so repeated calls move forward, and reports each
		// part through OnPartAdded.
		ListPartsPage (objectName, id, maxParts, true, GetPartItems (), partNumberMarker);
	}

	public void ListObjectVersions () {
		RequireBucket ();
		ListItems (2);
	}

	/// <summary>
	/// Sends a caller-chosen request to the bucket, the object, or the service root when no bucket
	/// is set. A non-empty object name needs a bucket.
	/// </summary>
	public void SendObjectRequest (string httpMethod, string objectName, string body) {
		if (BucketName.GetLength () == 0 && ((SecurityProvider)this).GetLength (objectName) > 0) {
			throw new PgpException (202, "The Bucket property must be set if ObjectName is non-empty.");
		}

		int action = ParseHttpAction (httpMethod, 1);
		// Accepts only the action codes this class passes elsewhere for GET (1), POST (2), HEAD
		// (3), PUT (5) and DELETE (6).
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
			if (BucketName.GetLength () == 0) {
				url.SetText (GetBaseEndpoint ());
			}
			else {
				ComposeUrl (BucketName.GetText (), objectName, url);
			}

			if (((SecurityProvider)this).GetLength (objectName) > 0) {
				AddResponseHeaderIfSet (GetVersionParamName (), versionId.GetText ());
			}

			AddRequestHeaderIfValid ("Content-Disposition", contentDisposition.GetText ());

			base.SetContentType (contentType.GetText ());

			// With SignCustomRequest off the request goes out unsigned. The finally block turns
			// anonymous mode off again, so only this call is affected.
			if (SignCustomRequest) {
				if (includeContentMd5) {
					sendContentMd5 = true;
				}
			}
			else {
				useAnonymousAuthentication = true;
			}

			StartTransferInternal (true, -1, false);
			SendRequest (url.GetText (), action, body);
		}
		finally {
			useAnonymousAuthentication = false;
			ResetAfterTransfer ();
		}

		FinishTransfer (ContentBuffer, true);

		etag.SetText (GetHeaderValue ("ETag"));
		contentRange.SetText (GetHeaderValue ("Content-Range"));

		if (contentRange.GetLength () > 0) {
			int index = contentRange.IndexOf ("bytes ");
			if (index >= 0) {
				contentRange.RemoveStart (index + 6);
			}
		}

		// When IsLegacyPlatformSecurity is true, the response body is also read and handed to
		// HandleResponseBody.
		if (IsLegacyPlatformSecurity ()) {
			TextBuffer response = new TextBuffer ();

			ReadResponseText (response);
			HandleResponseBody (response);
		}
	}

	/// <summary>
	/// Starts a multipart upload with POST ?uploads and the same headers as PutObject. The UploadId
	/// from the reply is returned and kept in uploadId.
	/// </summary>
	public string InitiateMultipartUpload (string objectName) {
		RejectProvider (2);
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), objectName, url);

		AddResponseHeader (UploadsParam, "");
		base.SetContentType (contentType.GetText ());

		AddUploadHeaders ();

		if (sendObjectAcls && serviceProvider != 4) {
			AddAclHeader ();
		}

		if (StorageClass.GetLength () > 0 && serviceProvider != 7) {
			AddRequestHeader ("x-amz-storage-class", StorageClass.GetText ());
		}

		SendRequest (url.GetText (), 2, "");
		SetPath2 ("/InitiateMultipartUploadResult/UploadId");

		uploadId.SetText (GetCharsetModeValue ());

		return uploadId.GetText ();
	}

	public void PutBucketAcl () {
		RequireBucket ();

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), "", url);
		AddResponseHeader ("acl", "");

		// An AccessPolicyBody is sent as the body instead of the canned ACL header; the two are
		// never sent together.
		if (accessPolicy.GetLength () > 0) {
			body.SetText (accessPolicy.GetText ());
		}
		else {
			AddAclHeader ();
		}

		SendRequest (url.GetText (), 5, body.GetText ());
	}

	public void PutObjectAcl (string objectName) {
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		TextBuffer body = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), objectName, url);

		AddResponseHeaderIfSet (GetVersionParamName (), versionId.GetText ());
		AddResponseHeader ("acl", "");

		if (accessPolicy.GetLength () > 0) {
			body.SetText (accessPolicy.GetText ());
		}
		else {
			AddAclHeader ();
		}

		SendRequest (url.GetText (), 5, body.GetText ());
	}

	/// <summary>
	/// Uploads the pending data as part partNum of an upload. Encryption input is refused with 601,
	/// and Content-MD5 follows IncludePartMD5.
	/// </summary>
	public void UploadPart (string objectName, int partNum, string id) {
		RejectProvider (2);
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);
		CheckNotEmpty (id, "UploadId must be specified when calling this method");

		if (HasEncryptionInput ()) {
			throw new PgpException (601, "Encryption is not supported for multipart uploads.");
		}

		TextBuffer url = new TextBuffer ();

		ComposeUrl (BucketName.GetText (), objectName, url);

		AddResponseIntHeader ("partNumber", partNum);
		AddResponseHeader (UploadIdParam, id);

		UploadPartContent (url.GetText (), 5, includePartMd5);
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

		// Valid codes are 0 to 10 and 255, so 11 throws 202 while 255 selects the custom provider.
		if (provider < 0 || provider >= 11 && provider != CustomProvider) {
			throw new PgpException (202, "Invalid service provider.");
		}

		serviceProvider = provider;
		// Progress and markers from the old provider are discarded, so a resume or listing never
		// continues across providers.
		partNumber = 0;
		StartByte = 0;

		multipartUploadId.Clear ();
		listMarker.Clear ();
		partNumberMarker.Clear ();
		StorageClass.Clear ();
		versionIdMarker.Clear ();

		UseLegacyListObjects = UsesLegacyListing ();

		InitializeSubresourceNames ();

		// Sets https directly, bypassing SetUseHttps. SetRegion then rebuilds the endpoint for the
		// new provider's default region.
		UseHttps = true;

		SetRegion (GetDefaultRegion ());
	}

	/// <summary>
	/// Picks the provider whose endpoint suffix ends the given host text. Anything unmatched
	/// becomes CustomProvider with the text as its URL.
	/// </summary>
	public void DetectServiceProvider (string url) {
		TextBuffer host = new TextBuffer ();

		host.SetText (url);
		host.TrimStart ();
		host.Trim ();

		if (host.EndsWith ("/")) {
			host.KeepRange (0, host.GetLength () - 1);
		}

		// Providers are tried from 0 upward and the first matching suffix wins.
		for (int i = 0; i < 11; i++) {
			if (host.EndsWith (GetEndpointSuffix (i))) {
				SetServiceProvider (i);
				return;
			}
		}

		SetServiceProvider (CustomProvider);
		SetUrl2 (url);
	}

	/// <summary>
	/// Region used when none is set. Providers without a case, such as 0, 3 and 9, use
	/// DefaultRegion, and the custom provider has none.
	/// </summary>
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

	/// <summary>
	/// Any value without its own case falls to the default name.
	/// </summary>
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

	/// <summary>
	/// Host suffix per provider; 0 and any value without a case fall to the default. CustomProvider
	/// has none, so DetectSigningRegion skips suffix matching for it.
	/// </summary>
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

	/// <summary>
	/// Text between namespace and region in UpdateBaseEndpoint. For provider 8 it follows the
	/// namespace.
	/// </summary>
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

	/// <summary>
	/// Throws 601 naming the provider when it is the current one. ContentHeaders is used as scratch
	/// for the message.
	/// </summary>
	private void RejectProvider (int provider) {
		if (serviceProvider == provider) {
			ContentHeaders.Format ("This method is not supported by the %s provider.", new object[] { GetProviderName (provider) });
			throw new PgpException (601, ContentHeaders.GetText ());
		}
	}

	/// <summary>
	/// Provider 6 always uses bucket host names and provider 8 never does, whatever
	/// UseVirtualHosting says.
	/// </summary>
	private bool UsesVirtualHostStyle () {
		return (UseVirtualHosting || serviceProvider == 6) && !(serviceProvider == 8);
	}

	/// <summary>
	/// Default for UseVirtualHosting: always on when ServiceProviderLocked is set, otherwise off
	/// only for providers 1, 2 and 3.
	/// </summary>
	private bool DefaultsToVirtualHosting () {
		return ServiceProviderLocked || serviceProvider != 1 && serviceProvider != 2 && !(serviceProvider == 3);
	}

	private void AddAclHeader () {
		// Values outside 0..5 add no header, so the request carries no ACL.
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
		if (contentDisposition.GetLength () > 0) {
			AddRequestHeader ("Content-Disposition", contentDisposition.GetText ());
		}

		AddMetadataHeaders ();

		// Server-side encryption is only requested for provider 0.
		if (useServerSideEncryption && serviceProvider == 0) {
			AddRequestHeader ("x-amz-server-side-encryption", "AES256");
		}
	}

	private void AddMetadataHeaders () {
		TextBuffer name = new TextBuffer ();

		for (int i = 0; i < metadataEntries.GetCount (); i++) {
			CloudMetaHeader header = (CloudMetaHeader)metadataEntries.Get (i);

			// Each entry's GetMetaValue gets the x-amz-meta- prefix, and its GetContentType
			// becomes the header value.
			name.SetText ("x-amz-meta-");
			name.Add (header.GetMetaValue ());

			AddRequestHeader (name.GetText (), header.GetContentType ());
		}
	}

	/// <summary>
	/// Uses the current acceleration flag; OpenRecordFile and BoolToBit call the other overload
	/// with false.
	/// </summary>
	protected internal void ComposeUrl (string bucket, string objectName, TextBuffer url) {
		ComposeUrl (bucket, objectName, useTransferAcceleration, url);
	}

	/// <summary>
	/// Builds the bucket or object URL from BaseEndpoint in virtual-host or path style. The result
	/// always ends with '/' before the encoded key.
	/// </summary>
	private void ComposeUrl (string bucket, string objectName, bool accelerate, TextBuffer url) {
		if (serviceProvider == CustomProvider && CustomUrl.GetLength () == 0) {
			throw new PgpException (202, "The URL config must be set when the custom service provider is selected.");
		}
		if (serviceProvider == 8 && oracleNamespace.GetLength () == 0) {
			throw new PgpException (202, "OracleNamespace must be set before any requests can be made.");
		}

		// Throws 508 when the bucket is empty, in either hosting style.
		if (((SecurityProvider)this).GetLength (bucket) == 0) {
			throw new PgpException (508, "Virtual hosting is enabled, but no bucket name provided!");
		}

		TextBuffer endpoint = new TextBuffer ();
		endpoint.SetText (GetBaseEndpoint ());

		if (UsesVirtualHostStyle ()) {
			TextBuffer host = new TextBuffer ();
			int start = endpoint.IndexOf ("://") + 3;
			host.Add (bucket);
			host.Append ('.');
			// The accelerate host replaces the endpoint host only for provider 0, and only when
			// the URL is for the current bucket.
			if (serviceProvider == 0 & accelerate && BucketName.GetLength () > 0 && BucketName.Equal (bucket)) {
				host.TrimStart ();
				host.Add (AccelerateEndpoint);
			}
			else {
				host.Add (endpoint.Substring (start));
			}
			// Keeps just the scheme and "://" before appending the new host.
			endpoint.KeepRange (0, start);
			endpoint.Add (host.GetText ());
		}
		else {
			if (!endpoint.EndsWith ("/")) {
				endpoint.Append ('/');
			}
			endpoint.AppendEncoded (bucket);
		}

		if (!endpoint.EndsWith ("/")) {
			endpoint.Append ('/');
		}

		url.SetText (endpoint.GetText ());

		if (((SecurityProvider)this).GetLength (objectName) > 0) {
			// These providers, or EncodeSlashInObjectName off, keep '/' in keys. "dir/file" stays
			// "dir/file" instead of "dir%2Ffile".
			if (serviceProvider == 5 || serviceProvider == 10 || serviceProvider == 1 || !encodeSlashInObjectName) {
				TextBuffer encoded = new TextBuffer ();
				encoded.AppendEncoded (objectName);
				encoded.Replace ("%2F", "/");
				url.Append (encoded.GetBytes ());
				return;
			}
			url.AppendEncoded (objectName);
		}
	}

	/// <summary>
	/// Derives BaseEndpoint from CustomUrl when one is set, otherwise from scheme, namespace,
	/// provider prefix, region and suffix. Every setter that changes one of these calls it.
	/// </summary>
	private void UpdateBaseEndpoint () {
		TextBuffer endpoint = new TextBuffer ();

		if (CustomUrl.GetLength () > 0) {
			int start = 0;

			// With ServiceProviderLocked set, the custom URL's own scheme is replaced by one
			// chosen from UseHttps.
			if (ServiceProviderLocked) {
				start = CustomUrl.IndexOf ("://");
				if (start >= 0) {
					start += 3;
				}

				endpoint.SetText (UseHttps ? "https://" : "http://");
			}

			endpoint.Add (CustomUrl.Substring (start));
			// The region placeholder is filled with the current Region, so a region change after
			// SetUrl2 moves the endpoint.
			endpoint.Replace (RegionPlaceholder, Region.GetText ());

			SetBaseEndpoint (endpoint.GetText ());
			return;
		}

		// The host is namespace (provider 8 only), prefix, region (every provider except 2), then
		// suffix. For provider 0 with region "eu-west-1" that is "s3." + "eu-west-1" + the default
		// suffix.
		endpoint.Format ("http%s://%s%s%s%s",
			new object[] { UseHttps ? "s" : "", serviceProvider == 8 ? oracleNamespace.GetText () : "", GetEndpointPrefix (),
			serviceProvider != 2 ? Region.GetLength () > 0 ? Region.GetText () : GetDefaultRegion () : "",
			GetEndpointSuffix (serviceProvider) });

		// Provider 0 regions starting with "cn-" get an extra ".cn" at the end of the host.
		if (serviceProvider == 0 && Region.StartsWith ("cn-")) {
			endpoint.Add (".cn");
		}

		SetBaseEndpoint (endpoint.GetText ());
	}

	/// <summary>
	/// Sends a HEAD request for the object or version and copies the response headers into item.
	/// </summary>
	private void LoadObjectHeaders (string objectName, string version, TObject item) {
		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), objectName, url);
		AddResponseHeaderIfSet (GetVersionParamName (), version);
		SendRequest (url.GetText (), 3, "");
		ParseObjectHeaders (objectName, version, item);
	}

	/// <summary>
	/// Hashes the first available source with the algorithm id and writes base64 text or raw bytes
	/// into output. Sources are tried in order: data, filePath, the download target stream, the
	/// local path, then ContentBuffer. UsePlatformHash routes to ComputePlatformHash.
	/// </summary>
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
			// The stream position is saved so SeekUploadStream can put it back, because the upload
			// must read the same bytes after hashing.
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
			output.SetText (StringHelper.ToText (StringHelper.EncodeBase64 (hashCalculator.GetFinalResult (), false)));
		}
		else {
			output.SetBytes (hashCalculator.GetFinalResult ());
			output.TrimStart ();
		}

		hashCalculator.ResetHash ();
	}

	private void ComputePlatformHash (int algorithm, string filePath, ByteBuffer3 data, bool encode, TextBuffer output) {
		try {
			// Reuses the cached hash object when the algorithm is unchanged, resetting it with
			// Initialize; otherwise it creates a new one.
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
				hash = hashAlgorithm.ComputeHash (data.GetBytes (), 0, data.GetLength ());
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
				hash = hashAlgorithm.ComputeHash (ContentBuffer.GetBytes (), 0, ContentBuffer.GetLength ());
			}
		}
		catch (Exception ex) {
			throw new PgpException (ex);
		}
		finally {
			// The file stream opened for hashing is closed in finally, and any close error is
			// ignored.
			if (stream != null) {
				try {
					stream.ou ();
				}
				catch (Exception) {
				}
			}
		}

		// Encoded output is base64, as Content-MD5 needs; otherwise it is hex text, as the SHA-256
		// payload header needs.
		if (encode) {
			output.SetText (StringHelper.ToText (StringHelper.EncodeBase64 (hash, false)));
			return;
		}

		output.Clear ();
		output.AppendHex (hash);
		output.TrimStart ();
	}

	/// <summary>
	/// Maps algorithm ids to the names CryptoUtilities expects; this class passes 7 (md5) and 2
	/// (sha256). Unknown ids throw.
	/// </summary>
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

	/// <summary>
	/// Runs before every signature, so the signer always uses the current accessKey and secretKey,
	/// which may hold temporary credentials.
	/// </summary>
	private void ConfigureSigner () {
		signer.Reset ();
		signer.SetCredentials (GetSyncLock (), GetSecretAccessKey (), ServiceName);

		// Providers 1 and 2 sign a restricted header set, and provider 2 also turns off
		// AWS-specific naming.
		signer.SetSignedHeadersRestricted (serviceProvider == 1 || serviceProvider == 2);
		signer.SetAwsNames (!(serviceProvider == 2));
		signer.SetSigningTime (signingTime);
	}

	/// <summary>
	/// Every provider treats acl, versions and versioning as bare subresources. Some providers add
	/// their own names, which BuildResourcePath then writes without a value.
	/// </summary>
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

	/// <summary>
	/// True only for exactly four dot-separated groups of 1 to 3 digits. Three groups, five groups,
	/// an empty group or a four-digit group give false.
	/// </summary>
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

	/// <summary>
	/// False for an empty string; otherwise true only when every character is 0 to 9.
	/// </summary>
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

	/// <summary>
	/// Lists one page of objects (0), uploads (1) or versions (2). It sends the stored marker when
	/// continuing the same mode, then parses the page and stores the next marker or clears it.
	/// </summary>
	private void ListItems (int mode) {
		TextBuffer url = new TextBuffer ();
		// A listing continues only in the same mode as the previous call with a marker present. In
		// mode 2 either versionIdMarker or listMarker counts.
		bool continuing = lastListMode == mode && (mode == 2 && versionIdMarker.GetLength () > 0 || listMarker.GetLength () > 0);

		ComposeUrl (BucketName.GetText (), "", url);
		AddResponseHeaderIfSet ("delimiter", delimiter.GetText ());
		AddResponseHeaderIfSet (TransferBase.PrefixName, prefix.GetText ());

		switch (mode) {
		case 0:
			if (continuing) {
				// Legacy listing sends the marker as "marker", and list version 2 sends it as
				// "continuation-token".
				AddResponseHeader (UseLegacyListObjects ? "marker" : "continuation-token", listMarker.GetText ());
			}
			// List version 2 also asks for owner fields, which it omits unless fetch-owner is set.
			if (!UseLegacyListObjects) {
				AddResponseHeader ("fetch-owner", "true");
				AddResponseIntHeader ("list-type", 2);
			}

			AddResponseIntHeaderIf (maxObjects > 0, "max-keys", maxObjects);
			break;

		case 1:
			if (continuing) {
				// An upload marker "k<#[|]#>u" becomes key-marker k and upload-id-marker u. A
				// marker without the separator is sent whole as key-marker.
				ValueStack markers = new ValueStack ();
				ParseValues (listMarker.GetText (), "<#[|]#>", markers);

				if (markers.Count () > 1) {
					AddResponseHeader ("key-marker", markers.ItemAsText (0));
					AddResponseHeader (UploadIdMarkerParam, markers.ItemAsText (1));
				}
				else {
					AddResponseHeader ("key-marker", listMarker.GetText ());
				}
			}

			AddResponseIntHeaderIf (maxObjects > 0, MaxUploadsParam, maxObjects);
			AddResponseHeader (UploadsParam, "");
			break;

		case 2:
			if (continuing) {
				ValueStack markers = new ValueStack ();
				ParseValues (versionIdMarker.GetText (), "<#[|]#>", markers);

				if (markers.Count () > 1) {
					// Provider 2 names the version markers marker and generation-marker; the
					// others use key-marker and version-id-marker.
					AddResponseHeader (serviceProvider != 2 ? "key-marker" : "marker", markers.ItemAsText (0));
					AddResponseHeader (serviceProvider != 2 ? VersionIdMarkerParam : "generation-marker", markers.ItemAsText (1));
				}
				else {
					AddResponseHeader (serviceProvider != 2 ? "key-marker" : "marker", versionIdMarker.GetText ());
				}
			}

			AddResponseIntHeaderIf (maxObjects > 0, "max-keys", maxObjects);
			AddResponseHeader (VersionsParam, "");
			break;
		}

		SendRequest (url.GetText (), 1, "");

		// Previous entries are kept only when AccumulatePages is on and this call continues the
		// same listing; otherwise the list starts empty.
		if (!AccumulatePages || lastListMode != mode || !continuing) {
			GetObjectItems ().Clear ();
		}

		switch (mode) {
		case 0:
			// The stored prefix list restarts on every object page, even while pages accumulate.
			if (storePrefixList) {
				prefixList.Clear ();
			}

			ParseObjectList ("/ListBucketResult", true);

			// A truncated legacy page continues after NextMarker, or after the last key when the
			// server gives none. A page that is not truncated clears the marker, so the next call
			// starts over.
			if (PathIsValid ("/ListBucketResult/IsTruncated") && IsTrue ()) {
				if (UseLegacyListObjects) {
					if (PathIsValid ("/ListBucketResult/NextMarker")) {
						listMarker.SetText (GetCharsetModeValue ());
					}
					else if (GetObjectItems ().GetCount () > 0) {
						TObject last = (TObject)GetObjectItems ().Get (GetObjectItems ().GetCount () - 1);
						listMarker.SetText (last.GetSecondLabel ());
					}
					else {
						listMarker.Clear ();
					}
				}
				else {
					// List version 2 continues with the NextContinuationToken from the reply.
					SetPath2 ("/ListBucketResult/NextContinuationToken");
					listMarker.SetText (GetCharsetModeValue ());
				}
			}
			else {
				listMarker.Clear ();
			}
			break;

		case 1:
			// Upload pages pass false, so CommonPrefixes are not reported for them.
			ParseObjectList ("/ListMultipartUploadsResult", false);
			if (PathIsValid ("/ListMultipartUploadsResult/IsTruncated") && IsTrue ()) {
				SetPath2 ("/ListMultipartUploadsResult/NextKeyMarker");
				listMarker.SetText (GetCharsetModeValue ());
				listMarker.Add ("<#[|]#>");
				SetPath2 ("/ListMultipartUploadsResult/NextUploadIdMarker");
				listMarker.Add (GetCharsetModeValue ());
			}
			else {
				listMarker.Clear ();
			}
			break;

		case 2:
			// Provider 2 returns versions in a ListBucketResult with generation markers; the
			// others use ListVersionsResult.
			ParseObjectList (serviceProvider != 2 ? "/ListVersionsResult" : "/ListBucketResult", true);
			if (PathIsValid (serviceProvider != 2 ? "/ListVersionsResult/IsTruncated" : "/ListBucketResult/IsTruncated") && IsTrue ()) {
				SetPath2 (serviceProvider != 2 ? "/ListVersionsResult/NextKeyMarker" : "/ListBucketResult/NextMarker");
				versionIdMarker.SetText (GetCharsetModeValue ());
				versionIdMarker.Add ("<#[|]#>");
				SetPath2 (serviceProvider != 2 ? "/ListVersionsResult/NextVersionIdMarker" : "/ListBucketResult/NextGenerationMarker");
				versionIdMarker.Add (GetCharsetModeValue ());
			}
			else {
				versionIdMarker.Clear ();
			}
			break;
		}

		// Recorded after a successful page, so a failed request leaves the previous mode in place.
		lastListMode = mode;
	}

	/// <summary>
	/// Fetches one page of parts into parts, clearing them first when marker is empty, and leaves
	/// the next part number in marker. CompleteMultipartUpload and ListParts both page through it.
	/// </summary>
	private void ListPartsPage (string objectName, string id, int max, bool notify, ObjectList parts, TextBuffer marker) {
		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), objectName, url);

		AddResponseHeader (UploadIdParam, id);
		AddResponseIntHeaderIf (max > 0, "max-parts", max);
		AddResponseHeaderIfSet ("part-number-marker", marker.GetText ());
		SendRequest (url.GetText (), 1, "");

		if (marker.GetLength () == 0) {
			parts.Clear ();
		}

		ParsePartList (parts, notify);

		// The marker is cleared unless the page is truncated and TryGetNode writes
		// NextPartNumberMarker into it, which ends a paging loop.
		if (!PathIsValid ("/ListPartsResult/IsTruncated") ||
			!IsTrue () ||
			!TryGetNode ("/ListPartsResult/NextPartNumberMarker", marker)) {
			marker.Clear ();
		}
	}

	private void LoadProfile (string profile) {
		// Returns early when the signer already holds a profile role ARN and a session token is
		// set, so the profile is not reloaded over them.
		if (((SecurityProvider)this).GetLength (signer.GetProfileRoleArn ()) > 0 && sessionToken.GetLength () > 0) {
			return;
		}

		signer.LoadProfile (profile, awsProfileDir.GetText ());

		// Only a profile with an access key counts as loaded; then PrepareHeaders skips EC2
		// credentials.
		profileLoaded = ((SecurityProvider)this).GetLength (signer.GetProfileAccessKey ()) > 0;

		if (profileLoaded) {
			// Going through ApplyConfig and SetSecretAccessKey also refreshes the signing copies
			// used by AssumeRole.
			ApplyConfig (signer.GetProfileAccessKey ());
			SetSecretAccessKey (signer.GetProfileSecretKey ());

			if (((SecurityProvider)this).GetLength (signer.GetProfileSessionToken ()) > 0) {
				sessionToken.SetText (signer.GetProfileSessionToken ());
				signingSessionToken.Assign (sessionToken);
			}

			if (((SecurityProvider)this).GetLength (signer.GetProfileRoleArn ()) > 0) {
				assumeRoleArn.SetText (signer.GetProfileRoleArn ());

				if (assumeRoleSessionName.GetLength () == 0) {
					// When no session name is set, the current Unix time in milliseconds becomes
					// the session name.
					assumeRoleSessionName.SetNumber (SystemUtils.GetUnixTimeMillis ());
				}
			}
		}

		// A region in the profile overrides the configured one and rebuilds the endpoint.
		if (((SecurityProvider)this).GetLength (signer.GetProfileRegion ()) > 0) {
			SetRegion (signer.GetProfileRegion ());
		}
	}

	private void ClearProfile () {
		sessionToken.Clear ();
		signer.ClearProfile ();
	}

	private void LoadEc2Credentials () {
		// Passes a token expiry of 0, so an IMDS version 2 token is fetched afresh on every call.
		// The proxy settings are used only when UseFirewallForEC2CredsRetrieval is on. The token
		// and expiry outputs are thrown away and only the keys and token fields are written.
		FetchEc2Credentials (imdsVersion, 0, imdsTokenDuration, useFirewallForEc2Credentials ? GetProxySettings () : null,
			useFirewallForEc2Credentials ? GetProxySettings2 () : null, new TextBuffer (), new long[1],
			accessKey, secretKey, sessionToken, new long[1]);
	}

	/// <summary>
	/// Reads temporary credentials from the EC2 instance metadata service into the given buffers.
	/// It first gets a session token when version is 2, and every failure is rethrown as code 202
	/// with the cause in the message.
	/// </summary>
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
			// A token is requested only when tokenExpiration has passed; otherwise the caller's
			// token is reused.
			if (now > tokenExpiration) {
				newTokenExpiration[0] = 0;
				token.Clear ();
				try {
					text.SetText ("X-aws-ec2-metadata-token-ttl-seconds: ");
					text.Append (tokenDuration);

					client.SetOtherHeaders (text.GetText ());
					client.Put ("");

					token.SetBytes (client.GetResponseBytes ());

					// The token counts as expired 60 seconds early: a duration of 21600 gives now
					// + 21540000 ms.
					newTokenExpiration[0] = now + (tokenDuration - 60) * 1000;
				}
				catch (Exception ex) {
					text.SetText ("Failed to retrieve session token from EC2 instance: ");
					text.Add (PgpException.GetMessage (ex));
					throw new PgpException (202, text.GetText ());
				}
			}
		}

		try {
			// The client is reset so the token request's headers do not carry over, and only the
			// token header is set for version 2.
			client.Reset ();

			if (version == 2) {
				text.SetText ("X-aws-ec2-metadata-token:");
				text.Add (token.GetText ());
				client.SetOtherHeaders (text.GetText ());
			}

			json.SetDomMode (true);
			json.SetParseOptions (3);

			// The first GET returns the role name, which is appended to the same path for the
			// second GET, and that one returns the credential JSON.
			text.SetText ("http://169.254.169.254/latest/meta-data/iam/security-credentials/");
			client.Get (text.GetText ());

			text.Append (client.GetResponseBytes ());
			client.Get (text.GetText ());

			text.SetBytes (client.GetResponseBytes ());
			json.FeedText (text.GetText ());

			json.SelectPathOrThrow ("/json/AccessKeyId");
			accessKeyId.SetText (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/SecretAccessKey");
			secretAccessKey.SetText (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Token");
			securityToken.SetText (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Expiration");
			DateTime expires = SyndicationDate.ParseDateWithFormats (json.GetCurrentRawText (),
				new string[] { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ" }, false);
			// The expiry is stored one minute before the reported time.
			expiration[0] = new SyndicationDate (expires).GetUtcUnixMilliseconds () - 60000;
		}
		catch (Exception ex) {
			text.SetText ("Failed to retrieve temporary security credentials from EC2 instance: ");
			text.Add (PgpException.GetMessage (ex));
			throw new PgpException (202, text.GetText ());
		}
	}

	/// <summary>
	/// Reads temporary credentials from the container endpoint given by the relative URI
	/// environment variable. The keys and token are written straight into accessKey, secretKey and
	/// sessionToken, and failures are rethrown as 202.
	/// </summary>
	public void FetchEcsCredentials () {
		TextBuffer url = new TextBuffer ();
		TextBuffer log = new TextBuffer ();

		LogRequestInfo ("Try to retrieve temporary security credentials from ECS container", "Info");

		try {
			string relativeUri = Environment.GetEnvironmentVariable ("AWS_CONTAINER_CREDENTIALS_RELATIVE_URI");
			if (StringHelper.IsEmpty (relativeUri)) {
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

			url.SetText ((string)null);
			url.Add (relativeUri);
			log.Format ("Get url: %s\r\n", new object[] { url.GetText () });

			client.Get (url.GetText ());
			log.Add (client.GetResponseHeaders ());
			log.Add ("\r\n");

			url.SetBytes (client.GetResponseBytes ());

			LogRequestInfo (log.GetText (), "Info");

			json.FeedText (url.GetText ());

			json.SelectPathOrThrow ("/json/AccessKeyId");
			accessKey.SetText (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/SecretAccessKey");
			secretKey.SetText (json.GetCurrentRawText ());

			json.SelectPathOrThrow ("/json/Token");
			sessionToken.SetText (json.GetCurrentRawText ());
		}
		catch (Exception ex) {
			url.SetText ("Failed to retrieve temporary security credentials from ECS container: ");
			url.Add (PgpException.GetMessage (ex));
			throw new PgpException (202, url.GetText ());
		}

		LogRequestInfo ("Retrieve temporary security credentials successfully", "Info");
	}

	/// <summary>
	/// Exchanges the configured keys for role credentials and overwrites accessKey, secretKey and
	/// sessionToken. While the previous credentials have not expired, it returns without a request.
	/// </summary>
	public void AssumeRole () {
		TextBuffer message = new TextBuffer ();
		message.Format ("AssumeRole: AssumeRoleARN=%s,AssumeRoleSessionName=%s,AssumeRoleDuration=%d",
			new object[] { assumeRoleArn.GetText (), assumeRoleSessionName.GetText (), assumeRoleDuration });
		LogRequestInfo (message.GetText (), "Info");

		if (assumeRoleExpiration > 0) {
			if (assumeRoleExpiration > SystemUtils.GetUnixTimeMillis ()) {
				LogRequestInfo ("AssumeRole: The current access key and secret key is not expired, reuse it", "Info");
				return;
			}

			LogRequestInfo ("AssumeRole: The current access key and secret key is expired, get a new one", "Info");
		}

		// 0 marks a request in progress; an exception here leaves it at 0, so the next call tries
		// again.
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
		AddHeader (queryItems, "RoleSessionName", assumeRoleSessionName.GetText (), false);
		AddHeader (queryItems, "RoleArn", assumeRoleArn.GetText (), false);
		AddResponseIntHeaderIf (assumeRoleDuration > 0, "DurationSeconds", assumeRoleDuration);

		if (assumeRoleDuration > 0) {
			TextBuffer duration = new TextBuffer ();
			duration.Append (assumeRoleDuration);
			AddHeader (queryItems, "DurationSeconds", duration.GetText (), false);
		}

		// The query string is built in insertion order, with each name and value URL-encoded.
		for (int i = 0; i < queryItems.GetCount (); i++) {
			SortKey item = (SortKey)queryItems.Get (i);

			url.Append (i > 0 ? '&' : '?');
			url.AppendEncoded (item.GetKeyPart ());

			url.Append ('=');
			url.AppendEncoded (item.GetValuePart ());
		}

		// The configured session token is sent with this request except for provider 2.
		if (signingSessionToken.GetLength () > 0 && serviceProvider != 2) {
			AddHeader (headers, "x-amz-security-token", signingSessionToken.GetText (), false);
		}

		AddHeader (headers, "x-amz-content-sha256", payloadHash.GetText (), false);

		ConfigureSigner ();
		// Signs with the configured key copies for the sts service, because accessKey may already
		// hold earlier assumed credentials.
		signer.SetCredentials (signingAccessKey.GetText (), signingSecretKey.GetText (), "sts");
		signer.SignV4 (false, "GET", DefaultRegion, url.GetText (), queryItems, headers, payloadHash.GetText (), signature);

		client.SetAuthorizationHeader (signature.GetText ());

		for (int i = 0; i < headers.GetCount (); i++) {
			SortKey header = (SortKey)headers.Get (i);
			// Only the date, content hash and token headers produced for signing are forwarded to
			// the client.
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

		client.SetOtherHeaders (headerText.GetText ());
		client.SetUrl (url.GetText ());

		client.SetPostData (SecurityProvider.EmptyBytes);
		client.StartRequest (1);

		byte[] response = client.GetResponseBytes ();
		// A UTF-8 byte order mark is skipped before the reply is decoded as text.
		if (ByteBuffer2.StartsWith (response, TransferBase.UtfByteOrderMark)) {
			responseText.SetText (Configuration.GetString (response, TransferBase.UtfByteOrderMark.Length, response.Length - TransferBase.UtfByteOrderMark.Length));
		}
		else {
			responseText.SetText (Configuration.Decode (response));
		}

		message.SetText ("AssumeRole: receive response \n");

		LogRequestInfo (message.GetText (), "Info");

		parser.WriteText (responseText.GetText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/AccessKeyId");
		accessKey.SetText (parser.GetDomText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/SecretAccessKey");
		secretKey.SetText (parser.GetDomText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/SessionToken");
		sessionToken.SetText (parser.GetDomText ());

		parser.ExpectXPath ("/AssumeRoleResponse/AssumeRoleResult/Credentials/Expiration");
		DateTime expires = SyndicationDate.ParseDateWithFormats (parser.GetDomText (),
			new string[] { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ" },
			false);
		// The expiry is stored a minute early, so credentials are renewed before the server
		// rejects them.
		assumeRoleExpiration = new SyndicationDate (expires).GetUtcUnixMilliseconds () - 60000;
	}

	/// <summary>
	/// Turns the bucket list reply into entries. The owner fields are read once and copied into
	/// every bucket.
	/// </summary>
	private void ParseBucketList () {
		string ownerId = PathIsValid ("/ListAllMyBucketsResult/Owner/ID") ? GetCharsetModeValue () : "";
		string ownerName = PathIsValid ("/ListAllMyBucketsResult/Owner/DisplayName") ? GetCharsetModeValue () : "";

		TextBuffer path = new TextBuffer ();

		SetPath2 ("/ListAllMyBucketsResult/Buckets");

		// Children are 1-based; each one becomes an entry and is reported through
		// NotifyBucketAdded.
		for (int count = base.Address (), i = 1; i <= count; i++) {
			TBucket bucket = NewBucketEntry ();

			path.Format ("/ListAllMyBucketsResult/Buckets/[%d]", new object[] { i });

			ParseBucketEntry (path.GetText (), ownerId, ownerName, bucket);

			GetBucketItems ().Add (bucket);
			NotifyBucketAdded (bucket.GetFirstPart (), bucket.GetSecondPart (), bucket.GetThirdPart (), bucket.GetFourthPart ());

			IsContentLengthZero ();
		}
	}

	private void ParseBucketEntry (string path, string ownerId, string ownerName, TBucket bucket) {
		// Name goes to FirstPart and CreationDate to SecondPart, with owner id in ThirdPart and
		// owner name in FourthPart; NotifyBucketAdded reads them in that order.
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
		// Collects every x-amz-meta- or x-goog-meta- header of the last response into
		// metadataEntries through AddMetadata.
		ObjectList headers = GetRequestHeaders ();
		for (int i = 0; i < headers.GetCount (); i++) {
			TextAccumulator header = (TextAccumulator)headers.Get (i);
			string name = header.GetPrefix ();

			// The lengths 11 and 12 are the lengths of the two prefixes, so these compare prefixes
			// only.
			if (CompareOrdinalLength ("x-amz-meta-", name, 11) == 0
				|| CompareOrdinalLength ("x-goog-meta-", name, 12) == 0) {
				AddMetadata (name, header.GetContent ());
			}
		}
	}

	/// <summary>
	/// Walks the children of root. Elements with a Key become object entries, and when
	/// includePrefixes is set, each child of a CommonPrefixes element is reported as a prefix.
	/// </summary>
	private void ParseObjectList (string root, bool includePrefixes) {
		TextBuffer path = new TextBuffer ();
		SetPath2 (root);

		for (int count = base.Address (), i = 1; i <= count; i++) {
			path.Format ("%s/[%d]", new object[] { root, i });
			SetPath2 (path.GetText ());

			if (PathExists (path.GetText (), "/Key")) {
				TObject item = NewObjectEntry ();
				ParseObjectEntry (path.GetText (), item);
				GetObjectItems ().Add (item);

				NotifyObjectInfo (BucketName.GetText (), item.GetSecondLabel (), item.GetFirstLabel (), item.GetSizeLimit (), item.GetKeyValue (), item.GetFourthLabel (),
					item.GetThirdLabel (), item.GetSixthLabel (), item.GetSeventhLabel (), item.GetIsDefault (), item.GetIsEnabled ());
				IsContentLengthZero ();
			}
			else if (includePrefixes && ((SecurityProvider)this).CompareOrdinal ("CommonPrefixes", GetState ()) == 0) {
				// Each CommonPrefixes element can hold several children, each reported and, with
				// storePrefixList, stored.
				for (int prefixCount = base.Address (), j = 1; j <= prefixCount; j++) {
					AppendIndex (path.GetText (), j);
					NotifyPrefixFound (BucketName.GetText (), GetCharsetModeValue ());

					if (storePrefixList) {
						prefixList.PushString (GetCharsetModeValue ());
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills an entry from one listing element. It treats the element as a version when the element
	/// is named Version or the response carries an x-amz-version-id header.
	/// </summary>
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

		// A DeleteMarker element, or a version with a non-empty DeletedTime, marks the entry as
		// deleted and also as a version.
		if (!isVersion && ((SecurityProvider)this).CompareOrdinal ("DeleteMarker", GetState ()) == 0
			|| isVersion && PathPartsAreValid (path, "/DeletedTime") && ((SecurityProvider)this).GetLength (GetCharsetModeValue ()) > 0) {
			item.SetIsEnabled (isVersion = true);
		}
		// ETag goes to KeyValue, LastModified to FirstLabel, Key to SecondLabel, owner name and id
		// to ThirdLabel and FourthLabel, storage class to FifthLabel and upload id to SixthLabel.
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
			// Provider 2 carries the version in Generation, the others in VersionId; either goes
			// to SeventhLabel.
			if (PathPartsAreValid (path, serviceProvider != 2 ? "/VersionId" : "/Generation")) {
				item.SetSeventhLabel (GetCharsetModeValue ());
			}

			// Without a version id in the element, the one from the response header is used.
			if (((SecurityProvider)this).GetLength (item.GetSeventhLabel ()) == 0) {
				item.SetSeventhLabel (headerVersion);
			}
		}
	}

	/// <summary>
	/// Fills an entry from HEAD response headers, using the same label layout as ParseObjectEntry.
	/// </summary>
	private void ParseObjectHeaders (string objectName, string version, TObject item) {
		item.SetIsEnabled (CompareIgnoreCase ("true", GetHeaderValue ("x-amz-delete-marker")) == 0);
		item.SetKeyValue (GetHeaderValue ("ETag"));
		item.SetFirstLabel (GetHeaderValue ("Last-Modified"));
		item.SetSecondLabel (objectName);
		item.SetSizeLimit (((SecurityProvider)this).ParseLong (GetHeaderValue ("Content-Length")));
		item.SetFifthLabel (GetHeaderValue (serviceProvider != 2 ? "x-amz-storage-class" : "x-goog-storage-class"));

		// An explicit version wins; otherwise the version header of the response is used.
		item.SetSeventhLabel (((SecurityProvider)this).GetLength (version) == 0
			? GetHeaderValue ("x-amz-version-id")
			: version);

		// Objects without a storage class header are reported as STANDARD.
		if (((SecurityProvider)this).GetLength (item.GetFifthLabel ()) == 0) {
			item.SetFifthLabel ("STANDARD");
		}
	}

	/// <summary>
	/// Adds each Part child of the parts reply to parts, reporting it when notify is true. The key
	/// and owner fields are read once for all parts.
	/// </summary>
	private void ParsePartList (ObjectList parts, bool notify) {
		string key = PathIsValid ("/ListPartsResult/Key") ? GetCharsetModeValue () : "";
		string ownerId = PathIsValid ("/ListPartsResult/Owner/ID") ? GetCharsetModeValue () : "";
		string ownerName = PathIsValid ("/ListPartsResult/Owner/DisplayName") ? GetCharsetModeValue () : "";

		TextBuffer path = new TextBuffer ();

		SetPath2 ("/ListPartsResult");

		for (int count = base.Address (), i = 1; i <= count; i++) {
			path.Format ("/ListPartsResult/[%d]", new object[] { i });
			SetPath2 (path.GetText ());

			if (((SecurityProvider)this).CompareOrdinal ("Part", GetState ()) == 0) {
				TPart part = NewPartEntry ();
				ParsePartEntry (path.GetText (), key, ownerId, ownerName, part);
				parts.Add (part);

				if (notify) {
					OnPartAdded (part.GetVersion (), part.GetReceiverId (), part.GetControlNumber (), part.GetSequence (),
						part.GetSenderId (), part.GetTypeText (), part.GetDateText ());
				}
			}
		}
	}

	/// <summary>
	/// ETag goes to SenderId, LastModified to ControlNumber, key to ReceiverId, owner name to
	/// DateText, owner id to TypeText, PartNumber to Version and Size to Sequence.
	/// </summary>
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

	/// <summary>
	/// Drives the automatic multipart upload used by PutObject. It starts or resumes an upload,
	/// transfers the remaining data in chunks and completes the upload. On success the resume state
	/// is cleared.
	/// </summary>
	private void UploadMultipart (string objectName, long length) {
		TextBuffer tempFile = new TextBuffer ();
		bool encrypted = false;

		try {
			verboseLogging = true;
			GetEncodeUrl ();

			// With a stored upload id it resumes from StartByte and partNumber; otherwise it
			// starts a new upload at part 1.
			if (!(multipartUploadId.GetLength () > 0)) {
				multipartUploadId.SetText (InitiateMultipartUpload (objectName));
				partNumber = 1;
			}

			// When StartByte already equals the length, no data is sent and only the completion
			// request runs.
			if (StartByte < length) {
				if (length > 0 || downloadTarget != null) {
					// Encryption writes a temporary file, and its size replaces the length used
					// for the transfer.
					if (HasEncryptionInput ()) {
						GetTempPathFile (tempFile);
						EncryptOrDecrypt (tempFile.GetText (), true, ContentBuffer, downloadTarget);
						encrypted = true;
						length = GetRemoteFileSize (tempFile.GetText ());
					}
				}
				// OnChunkTransferred reads this name to build each part URL, so it is set for the
				// transfer and cleared in finally.
				multipartObjectName.SetText (objectName);
				ProcessTransfer (length, ContentBuffer, tempFile.GetText ());
			}

			CompleteMultipartUpload (objectName, multipartUploadId.GetText ());

			// Cleared only after completion succeeds; on failure StartByte, partNumber and the
			// upload id remain, so the upload can resume.
			StartByte = 0;
			partNumber = 0;
			multipartUploadId.Clear ();
		}
		finally {
			verboseLogging = false;
			multipartObjectName.Clear ();

			if (encrypted) {
				DeleteLocalFile (tempFile.GetText ());
			}

			ResetAfterTransfer ();
		}
	}

	/// <summary>
	/// Uploads the pending data in one request. It hashes the data first (optional Content-MD5,
	/// SHA-256 into PayloadHash), going through a temporary encrypted file when encryption input is
	/// set.
	/// </summary>
	protected internal void UploadPartContent (string url, int action, bool includeMd5) {
		GetRequestUrl ();

		TextBuffer tempFile = new TextBuffer ();
		bool encrypted = false;
		long length = GetUploadLength (ContentBuffer);

		if (length > 0 || downloadTarget != null) {
			if (HasEncryptionInput ()) {
				GetTempPathFile (tempFile);
				EncryptOrDecrypt (tempFile.GetText (), true, ContentBuffer, downloadTarget);

				encrypted = true;
				length = GetRemoteFileSize (tempFile.GetText ());
			}
		}

		try {
			EnterProgress (length);

			if (includeMd5) {
				TextBuffer md5 = new TextBuffer ();
				ComputeHash (7, tempFile.GetText (), null, true, md5);
				AddRequestHeader ("Content-MD5", md5.GetText ());
			}

			// The SHA-256 is computed ahead of time into PayloadHash, so AddPayloadHeaders does
			// not hash the body again.
			ComputeHash (2, tempFile.GetText (), null, false, PayloadHash);

			// Depending on TryDeleteRemote for the temporary path, the in-memory ContentBuffer is
			// sent through SendBytes; otherwise SendRequest is called with an empty body string.
			if (TryDeleteRemote (tempFile.GetText ())) {
				SendBytes (url, action, ContentBuffer.GetBytes (), ContentBuffer.GetLength (), true);
				return;
			}

			SendRequest (url, action, "");
		}
		finally {
			// Runs on every path, and the temporary encrypted file is deleted afterwards.
			GetRequestRecordingText ();

			if (encrypted) {
				DeleteLocalFile (tempFile.GetText ());
			}

			verboseLogging = false;
			ResetAfterTransfer ();
		}
	}

	/// <summary>
	/// Throws 604 when no bucket is set; most operations call this first.
	/// </summary>
	protected internal void RequireBucket () {
		if (BucketName.GetLength () == 0) {
			throw new PgpException (604, "Bucket must be set before attempting this action.");
		}
	}

	/// <summary>
	/// Sends one chunk as part partNumber of the current multipart upload, with optional
	/// Content-MD5 and a precomputed SHA-256.
	/// </summary>
	protected internal override void OnChunkTransferred (ByteBuffer3 chunk, long offset) {
		try {
			TextBuffer url = new TextBuffer ();
			ComposeUrl (BucketName.GetText (), multipartObjectName.GetText (), url);

			AddResponseIntHeader ("partNumber", partNumber);
			AddResponseHeader (UploadIdParam, multipartUploadId.GetText ());

			if (IncludeObjectMd5) {
				TextBuffer md5 = new TextBuffer ();
				ComputeHash (7, "", chunk, true, md5);
				AddRequestHeader ("Content-MD5", md5.GetText ());
			}

			ComputeHash (2, "", chunk, false, PayloadHash);

			SendBytes (url.GetText (), 5, chunk.GetBytes (), chunk.GetLength (), true);

			// StartByte and partNumber advance only after the part was sent, so a failure resumes
			// with the same part.
			StartByte += chunk.GetLength ();
			partNumber++;
		}
		finally {
			ResetAfterTransfer ();
		}
	}

	/// <summary>
	/// Provider 2 addresses versions by generation; the others use versionId.
	/// </summary>
	private string GetVersionParamName () {
		if (serviceProvider == 2) {
			return "generation";
		}

		return VersionIdParam;
	}

	/// <summary>
	/// Opens a GET for the object on the connection and reads only the status line, leaving the
	/// body to the inherited receive path. A resumed download asks for the bytes from StartByte
	/// onward.
	/// </summary>
	public void StreamObject (string objectName) {
		RequireBucket ();

		CheckNotEmptyOrThrow (objectName, "ObjectName must be specified when calling this method", true);

		TextBuffer url = new TextBuffer ();
		ComposeUrl (BucketName.GetText (), objectName, url);

		ResumeIfNeeded (true);
		RequestHeaders2.Clear ();
		ResponseHeaders.Clear ();

		// With no explicit range and StartByte 1000, the header is "bytes=1000-".
		if (RangeHeader.GetLength () == 0 && StartByte > 0) {
			TextBuffer range = new TextBuffer ();
			range.SetText ("bytes=");

			range.Append (StartByte);
			range.Append ('-');
			AddRequestHeader ("Range", range.GetText ());
		}

		if (ifMatch.GetLength () > 0) {
			AddRequestHeader ("If-Match", ifMatch.GetText ());
		}

		SetRangeSpec (RangeHeader.GetText ());
		StartDownload (true);

		TextBuffer resource = new TextBuffer ();
		// The request is signed and its headers applied in the same order as SendBytes, with an
		// empty payload.
		BuildResourcePath (url.GetText (), resource);

		AddPayloadHeaders (SecurityProvider.EmptyBytes, 0);
		PrepareHeaders ();
		SignRequest (1, resource.GetText ());
		ApplyRequestHeaders ();
		SetUrl (resource.GetText ());

		SetPostDataRange (SecurityProvider.EmptyBytes, 0, 0);
		ParseLong ("GET");

		if (!IsConnected ()) {
			EndReceive ();
		}

		string requestText = GetRequestText ("GET");
		LogRequestInfo (TransformHeadersForLog (requestText), "Info");
		SendWithFlags (Configuration.GetBytes (requestText), 1);

		// Line mode, so the status line can be read here before the body.
		ConfigureReceiveMode (new byte[] { 13, 10 }, 0, true);

		while (IsConnected () && ResponseState == 0) {
			string statusLine = Log (0, GetHttpErrorEncoding ());

			// A non-2xx status throws 151 carrying the status line.
			if (!GetStatusCode (statusLine).StartsWith (SuccessStatusPrefix, StringComparison.Ordinal)) {
				throw new PgpException (151, statusLine);
			}

			// After a good status line the response state moves on so the loop ends.
			ResponseState = 1;

			SetSendEnabled (true);
		}
	}

	public void Release () {
		GetPath ();
	}

	/// <summary>
	/// Adds the custom query parameters to ResponseHeaders. When skipExisting is true, names
	/// already present are not added again.
	/// </summary>
	private void AddQueryParams (bool skipExisting) {
		for (int i = 0; i < queryParams.GetCount (); i++) {
			SortKey param = (SortKey)queryParams.Get (i);

			if (!skipExisting || !HasHeader (ResponseHeaders, param.GetKeyPart ())) {
				AddResponseHeader (param.GetKeyPart (), param.GetValuePart ());
			}
		}
	}

	/// <summary>
	/// Splits an existing query off resource into ResponseHeaders, then rebuilds path from the bare
	/// resource plus every collected parameter. Subresource names are written without a value.
	/// </summary>
	private void BuildResourcePath (string resource, TextBuffer path) {
		path.SetText (resource);
		path.Trim ();

		int queryStart = path.IndexOf ('?');
		if (queryStart > -1) {
			ValueStack pairs = new ValueStack ();
			// For "x?uploads&partNumber=3" the pairs are "uploads" and "partNumber=3", and the
			// path keeps "x".
			ParseValues (path.Substring (queryStart + 1), "&", pairs);
			path.KeepRange (0, queryStart);

			TextBuffer name = new TextBuffer ();
			TextBuffer value = new TextBuffer ();

			for (int i = 0; i < pairs.Count (); i++) {
				name.SetText (pairs.ItemAsText (i));
				int equals = name.IndexOf ('=');
				if (equals < 0 || equals >= name.GetLength () - 1) {
					value.Clear ();
				}
				else {
					// A pair that starts with '=' has no name and is dropped.
					if (equals <= 0) {
						continue;
					}
					value.SetText (name.Substring (equals + 1));
					name.KeepRange (0, equals);
				}

				AddResponseHeader (name.GetText (), value.GetText ());
			}
		}

		// Provider 1 gets "~" back in the uploadId value in place of its %7E encoding.
		if (serviceProvider == 1) {
			int index = FindHeaderIndex (ResponseHeaders, UploadIdParam);
			if (index > -1) {
				SortKey param = (SortKey)ResponseHeaders.Get (index);
				TextBuffer decoded = new TextBuffer ();
				decoded.SetText (param.GetValuePart ());
				decoded.Replace ("%7E", "~");
				param.SetValuePart (decoded.GetText ());
			}
		}

		for (int i = 0; i < ResponseHeaders.GetCount (); i++) {
			SortKey param = (SortKey)ResponseHeaders.Get (i);

			path.Append (i > 0 ? '&' : '?');
			path.AppendEncoded (param.GetKeyPart ());

			// For example acl is written as "?acl", while max-keys is written as "max-keys=100".
			if (SubresourceNames.IndexOf (param.GetKeyPart ()) < 0) {
				path.Append ('=');
				path.AppendEncoded (param.GetValuePart ());
			}
		}
	}

	/// <summary>
	/// Adds Content-MD5 when requested and the SHA-256 payload header. The hash is computed from
	/// the body unless an upload already stored it in PayloadHash.
	/// </summary>
	private void AddPayloadHeaders (byte[] data, int length) {
		if (sendContentMd5) {
			ByteBuffer3 buffer = new ByteBuffer3 ();
			buffer.AppendBytes (data, length);

			ComputeHash (7, "", buffer, true, ContentHeaders);
			AddRequestHeader ("Content-MD5", ContentHeaders.GetText ());
		}

		if (PayloadHash.GetLength () == 0) {
			TextBuffer text = new TextBuffer ();
			text.Assign (data, length);
			RequestSigner.Sha256Hex (text, PayloadHash);
		}

		AddRequestHeader ("x-amz-content-sha256", PayloadHash.GetText ());
	}

	/// <summary>
	/// Resolves credentials and adds the token, version and raw headers that SignRequest must
	/// cover. Credentials come from the profile, then EC2 instance credentials, then ECS
	/// credentials, then AssumeRole.
	/// </summary>
	private void PrepareHeaders () {
		TextBuffer line = new TextBuffer ();

		if (awsProfile.GetLength () > 0) {
			LoadProfile (awsProfile.GetText ());
		}

		// EC2 instance credentials are used only for provider 0 and only when no profile supplied
		// keys.
		if (useEc2RoleCredentials && serviceProvider == 0 && !profileLoaded) {
			LoadEc2Credentials ();
		}

		if (useEcsRoleCredentials && serviceProvider == 0) {
			FetchEcsCredentials ();
		}

		// AssumeRole runs only for provider 0 with both a role ARN and a session name set.
		if (assumeRoleArn.GetLength () > 0 && assumeRoleSessionName.GetLength () > 0 && serviceProvider == 0) {
			AssumeRole ();
		}

		AddRequestHeader ("x-amz-s3-version", S3ApiVersion);

		// User and product tokens are sent as extra security token headers with their own
		// prefixes, only for provider 0.
		if (userToken.GetLength () > 0 && serviceProvider == 0) {
			line.Format ("{UserToken}%s", new object[] { userToken.GetText () });
			AddRequestHeader ("x-amz-security-token", line.GetText ());
		}

		if (productToken.GetLength () > 0 && serviceProvider == 0) {
			line.Format ("{ProductToken}%s", new object[] { productToken.GetText () });
			AddRequestHeader ("x-amz-security-token", line.GetText ());
		}

		// The session token is sent for every provider except 2.
		if (sessionToken.GetLength () > 0 && serviceProvider != 2) {
			AddRequestHeader ("x-amz-security-token", sessionToken.GetText ());
		}

		StringTokenizer tokens = new StringTokenizer ();
		SortKey header = null;

		// Raw headers are parsed one line at a time: a line with ':' starts a header, split at the
		// first colon.
		tokens.Initialize (rawHeaders.GetText (), "\r\n");
		tokens.SetSkipDelimiters (true);

		while (tokens.HasMoreTokens ()) {
			line.SetText (tokens.ReadNextToken ());

			int colon = line.IndexOf (':');
			if (colon >= 0) {
				header = new SortKey ();

				header.SetKeyPartWithIndex (line.GetText (), colon);

				line.RemoveStart (colon + 1);
				line.TrimEnd ();

				header.SetValuePart (line.GetText ());

				RequestHeaders2.Add (header);
			}
			else if (header != null) {
				// A line without ':' continues the previous header, joined with a space; a leading
				// line without ':' is ignored.
				line.TrimEnd ();

				header.SetValueRaw (" ");
				header.SetValueRaw (line.GetText ());
			}
		}

		// Provider 2 with its own authorization and project id gets every x-amz- header renamed to
		// x-goog-.
		if (serviceProvider == 2 && authorization.GetLength () > 0 && projectId.GetLength () > 0) {
			for (int i = 0; i < RequestHeaders2.GetCount (); i++) {
				header = (SortKey)RequestHeaders2.Get (i);

				header.SetKeyPartPair ("x-amz-", "x-goog-");
			}
		}
	}

	/// <summary>
	/// Works out the region to sign for. An explicit Region wins when auto-detection is off.
	/// Otherwise the host is stripped of scheme, bucket label, provider prefixes and suffix, and
	/// what remains becomes the region, with Region or the provider default as a fallback.
	/// </summary>
	private void DetectSigningRegion (string url, TextBuffer region) {
		if (!autoDetectSigningRegion && Region.GetLength () > 0) {
			region.SetText (Region.GetText ());
			return;
		}

		TextBuffer host = new TextBuffer ();

		// Provider 2, and a custom URL containing the region placeholder, always sign with Region.
		if (serviceProvider == 2 || serviceProvider == CustomProvider && CustomUrl.Contains (RegionPlaceholder)) {
			region.SetText (Region.GetText ());
			return;
		}

		host.SetText (url);
		host.TrimStart ();

		int index = host.IndexOf ("://");
		if (index >= 0) {
			host.RemoveStart (index + 3);
		}

		region.Clear ();

		if (host.Contains (AccelerateEndpoint)) {
			region.SetText (Region.GetLength () > 0 ? Region.GetText () : DefaultRegion);
			return;
		}

		// The global hosts carry no region, so the provider default is used.
		if (host.Contains ("s3.amazonaws.com") || host.Contains ("s3.wasabisys.com")) {
			region.SetText (GetDefaultRegion ());
			return;
		}

		// In virtual-host style the leading "bucket." label is removed, so mybucket.s3.eu-west-1…
		// becomes s3.eu-west-1….
		if (UsesVirtualHostStyle () && BucketName.GetLength () > 0) {
			int bucketIndex = host.IndexOf (BucketName.GetText ());

			index = bucketIndex;
			if (bucketIndex >= 0 && host.GetCharAt (index + BucketName.GetLength ()) == '.') {
				host.RemoveStart (index + BucketName.GetLength () + 1);
			}
		}

		if (serviceProvider == 0) {
			TextBuffer hostOnly = new TextBuffer ();
			hostOnly.Assign (host);
			index = hostOnly.IndexOf ("/");
			if (index > 0) {
				hostOnly.KeepRange (0, index);
			}

			// These provider 0 host forms are removed up to their fixed prefix; the numbers are
			// the prefix lengths, for example 13 for "s3.dualstack.".
			if ((index = hostOnly.IndexOf ("s3.dualstack.")) >= 0) {
				host.RemoveStart (index + 13);
			}
			else if ((index = hostOnly.IndexOf ("s3-accesspoint.")) >= 0) {
				host.RemoveStart (index + 15);
			}
			else if ((index = hostOnly.IndexOf ("s3-website-")) >= 0) {
				host.RemoveStart (index + 11);
			}
			else if ((index = hostOnly.IndexOf ("s3-website.")) >= 0) {
				host.RemoveStart (index + 11);
			}
			else if ((index = hostOnly.IndexOf ("s3-fips-")) >= 0) {
				host.RemoveStart (index + 8);
			}
			else if ((index = hostOnly.IndexOf ("s3-fips.")) >= 0) {
				host.RemoveStart (index + 8);
			}
			else if ((index = hostOnly.IndexOf ("s3-")) >= 0) {
				host.RemoveStart (index + 3);
			}
		}

		// The provider prefix is removed next, so "s3.eu-west-1" + suffix becomes "eu-west-1" +
		// suffix.
		if (((SecurityProvider)this).GetLength (GetEndpointPrefix ()) > 0) {
			if ((index = host.IndexOf (GetEndpointPrefix ())) >= 0) {
				host.RemoveStart (index + ((SecurityProvider)this).GetLength (GetEndpointPrefix ()));
			}
		}

		bool found = false;
		if (((SecurityProvider)this).GetLength (GetEndpointSuffix (serviceProvider)) > 0) {
			// Everything before the provider suffix is the region; the suffix must not be at
			// position 0.
			if ((index = host.IndexOf (GetEndpointSuffix (serviceProvider))) > 0) {
				host.KeepRange (0, index);
				region.SetText (host.GetText ());

				// Provider 0 maps "external-1" to the default region.
				if (serviceProvider == 0 && region.Equal ("external-1")) {
					region.SetText (DefaultRegion);
				}
				found = true;
			}
		}

		// Without a suffix match, the first label becomes the region when at least two dots
		// remain, for example "r1.host.tld" gives "r1".
		if (!found) {
			if ((index = host.IndexOf ("s3.")) >= 0) {
				host.RemoveStart (index + 3);
			}

			int dot = host.IndexOf ('.');
			index = dot;
			if (dot >= 0 && index != host.LastIndexOf ('.')) {
				host.KeepRange (0, index);
				region.SetText (host.GetText ());
			}
		}

		if (region.GetLength () == 0) {
			region.SetText (Region.GetLength () > 0 ? Region.GetText () : GetDefaultRegion ());
		}

		// Throws 202 only when even the provider default is empty, as for the custom provider
		// without a Region.
		if (region.GetLength () == 0) {
			throw new PgpException (202, "Unable to detect region string to use for signature calculation; please set the Region property.");
		}
	}

	/// <summary>
	/// Adds the Authorization header. A preset authorization is used for provider 2 with a project
	/// id, and anonymous mode leaves the request unsigned. Otherwise the request gets a V2
	/// signature when SignatureVersion is "2", or a V4 signature over the query and header lists.
	/// </summary>
	private void SignRequest (int action, string resource) {
		if (serviceProvider == 2 && authorization.GetLength () > 0 && projectId.GetLength () > 0) {
			AddRequestHeader ("x-goog-project-id", projectId.GetText ());
			SetAuthorizationHeader (authorization.GetText ());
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

		if (signatureVersion.Equal ("2")) {
			signer.SignV2 (method.GetText (), resource, base.GetContentType (), ResponseHeaders, RequestHeaders2, signature);
			SetAuthorizationHeader (signature.GetText ());
			return;
		}

		// V4 signing includes PayloadHash, so AddPayloadHeaders must have run before this.
		signer.SignV4 (false, method.GetText (), region.GetText (), resource, ResponseHeaders, RequestHeaders2, PayloadHash.GetText (), signature);
		SetAuthorizationHeader (signature.GetText ());
	}

	/// <summary>
	/// Writes every collected request header as "name: value" lines into the inherited
	/// other-headers text.
	/// </summary>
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

		base.SetOtherHeaders (text.GetText ());
	}

	/// <summary>
	/// Sends a request with a byte body. The URL, payload headers, credentials, signature and
	/// headers are assembled in that order, because the signature covers the final query and
	/// headers. The finally block always resets per-request state.
	/// </summary>
	protected internal override void SendBytes (string resource, int action, byte[] data, int length,
		bool flag) {
		// A negative length means the whole array.
		if (length < 0) {
			length = data.Length;
		}

		try {
			TextBuffer path = new TextBuffer ();

			AddQueryParams (false);
			BuildResourcePath (resource, path);

			AddPayloadHeaders (data, length);

			PrepareHeaders ();

			SignRequest (action, path.GetText ());

			ApplyRequestHeaders ();

			base.SetUrl (path.GetText ());

			// An empty body is sent as empty post data instead of a data stream.
			if (length > 0) {
				SetDataStream (new ByteArrayDataSource (data, 0, length));
			}
			else {
				SetPostData (SecurityProvider.EmptyBytes);
			}

			ExecuteRequest (action, flag);
		}
		finally {
			// Verbose logging from multipart operations is kept open until they finish.
			if (!verboseLogging) {
				GetEncodeUrl ();
			}

			GetAllowCompression ();
			ResetAfterTransfer ();
		}
	}

	/// <summary>
	/// Clears per-request values so nothing leaks into the next request: the payload hash, the MD5
	/// switch, authorization, content type, extra headers and the range.
	/// </summary>
	protected internal override void ResetAfterTransfer () {
		base.ResetAfterTransfer ();

		PayloadHash.Clear ();
		sendContentMd5 = false;

		SetAuthorizationHeader ("");
		base.SetContentType ("");
		base.SetOtherHeaders ("");
		SetRangeSpec ("");
	}

	/// <summary>
	/// Builds "Code: Message (Details: …) (Endpoint: …)" from an error body and always throws it as
	/// a server error. A body that does not parse is used as the message.
	/// </summary>
	protected internal override void HandleErrorBody (TextBuffer body) {
		TextBuffer message = new TextBuffer ();

		InitializeNavigator ();

		try {
			Navigator.SetInputData (body.GetText ());
			Navigator.ParseInput ();
			SetPath2 ("/Error/Code");
			message.SetText (GetCharsetModeValue ());

			if (PathIsValid ("/Error/Message")) {
				message.Add (": ");
				message.Add (GetCharsetModeValue ());
			}
			if (PathIsValid ("/Error/Details")) {
				message.Add (" (Details: ");
				message.Add (GetCharsetModeValue ());
				message.Append (')');
			}
			if (PathIsValid ("/Error/Endpoint")) {
				message.AppendFormat (" (Endpoint: %s)", new object[] { GetCharsetModeValue () });
			}
		}
		catch (Exception) {
			message.SetBytes (body.GetBytes ());
		}

		throw new PgpException (TransferBase.ServerError, message.GetText ());
	}

	/// <summary>
	/// Throws through HandleErrorBody when the last reply contains an Error code.
	/// </summary>
	private void CheckErrorResponse () {
		if (NodeExists ("/Error/Code")) {
			ContentHeaders.Clear ();
			ReadResponseText (ContentHeaders);
			ContentHeaders.TrimEnd ();
			HandleErrorBody (ContentHeaders);
		}
	}

	protected internal string TransformHeadersForLog (string text) {
		// The access key is masked in logged request text only when IsTransportEncrypted is true.
		if (accessKey.GetLength () > 0 && IsTransportEncrypted ()) {
			return text.Replace (accessKey.GetText (), "******");
		}

		return text;
	}

	public virtual void NotifyBucketAdded (string name, string creationDate, string ownerId, string ownerName) {
		// Forwards to the owner relay, when there is one.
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
		// The bucket argument is dropped; only object data reaches NotifyObjectAdded.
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
		// The bucket argument is dropped; the prefix goes through GetRequestBytes to the relay.
		GetRequestBytes (prefixName);
	}

	public virtual void GetRequestBytes (string prefixName) {
		if (relay != null) {
			relay.ForwardFolder (prefixName);
		}
	}
}

}
