using System;

namespace Ixvazo
{
	/// <summary>
	/// Blob storage client: each public operation builds the request URL, adds query parameters and
	/// headers, signs the request, sends it and parses the XML or header reply into the collections
	/// below. Per-request state is cleared after each transfer; the settings persist until Reset.
	/// </summary>
	internal class BlobClient : XmlNavigatorBase, IChannelReader, IDataWriter, IBaseWriter2
	{
		const string DefaultApiVersion = "2019-02-02";
		const string DefaultEndpoint = ".core.windows.net";
		/// <summary>
		/// Block size for chunked uploads: 104857600 bytes is 100 MB.
		/// </summary>
		const int DefaultFragmentSize = 104857600;
		/// <summary>
		/// Ceiling for SimpleUploadLimit and for a direct upload when the limit is -1: 268435456
		/// bytes is 256 MB.
		/// </summary>
		const int MaxSimpleUploadSize = 268435456;
		/// <summary>
		/// Page blob offsets, sizes and cleared ranges must be multiples of this.
		/// </summary>
		const int PageSize = 512;
		protected internal const int BlockListCommitted = 0;
		protected internal const int BlockListUncommitted = 1;
		protected internal const int BlockListLatest = 2;
		const string BlockBlobType = "BlockBlob";
		const string PageBlobType = "PageBlob";
		const string AppendBlobType = "AppendBlob";
		const int BlobTypeBlock = 0;
		const int BlobTypePage = 1;
		const int BlobTypeAppend = 2;
		const int DeleteBlobOnly = 0;
		const int DeleteSnapshotsOnly = 1;
		const int DeleteWithSnapshots = 2;
		protected internal const int SequenceActionNone = 0;
		protected internal const int SequenceActionSet = 1;
		protected internal const int SequenceActionIncrement = 2;
		const string BlobContentLengthHeader = "x-ms-blob-content-length";
		const string LeaseIdHeader = "x-ms-lease-id";
		const string PageWriteHeader = "x-ms-page-write";
		const int LeaseActionAcquire = 0;
		const int LeaseActionRenew = 1;
		const int LeaseActionChange = 2;
		const int LeaseActionRelease = 3;
		const int LeaseActionBreak = 4;
		const string LeaseActionAcquireName = "acquire";
		const string LeaseActionRenewName = "renew";
		const string LeaseActionChangeName = "change";
		const string LeaseActionReleaseName = "release";
		const string LeaseActionBreakName = "break";
		const int LeaseStateAvailable = 0;
		const int LeaseStateLeased = 1;
		const int LeaseStateExpired = 2;
		const int LeaseStateBreaking = 3;
		const int LeaseStateBroken = 4;
		const string LeaseStateAvailableName = "available";
		const string LeaseStateLeasedName = "leased";
		const string LeaseStateExpiredName = "expired";
		const string LeaseStateBreakingName = "breaking";
		const string LeaseStateBrokenName = "broken";
		const string SnapshotParam = "snapshot";
		const int CopyStatusInvalid = 0;
		const int CopyStatusPending = 1;
		const int CopyStatusSuccess = 2;
		const int CopyStatusAborted = 3;
		const string PublicAccessBlob = "blob";
		const string ResourceContainer = "container";
		const string SignedIdentifiersPath = "/SignedIdentifiers";
		const string BlobsPath = "/EnumerationResults/Blobs";
		const string CommittedBlocksPath = "/BlockList/CommittedBlocks";
		const string UncommittedBlocksPath = "/BlockList/UncommittedBlocks";
		const string ContainersPath = "/EnumerationResults/Containers";
		const string NextMarkerPath = "/EnumerationResults/NextMarker";
		const string PageListPath = "/PageList";
		const string LastModifiedFormat = "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'";
		/// <summary>
		/// Committed block count from the last FetchAttributes; -1 until one has run.
		/// </summary>
		long committedBlockCount;
		bool autoAddBlocks;
		bool encodeBlockIds;
		bool includeSnapshots;
		bool includeSoftDeleted;
		bool includeUncommittedBlobs;
		int leaseBreakPeriod;
		bool listWithMetadata;
		int maxResults;
		bool sendMetadata;
		bool sendMetadataOnCopy;
		bool sendMetadataOnPutBlockList;
		bool sendMetadataOnSnapshot;
		long simpleUploadLimit;
		bool storePrefixList;
		bool useHttps;
		IChannelReader channelReader;
		SharedKeySigner signer;
		ObjectList signedIdentifiers = new ObjectList();
		ObjectList blobs = new ObjectList();
		ObjectList blockList = new ObjectList();
		ObjectList containers = new ObjectList();
		ObjectList metadata = new ObjectList();
		ObjectList pageRanges = new ObjectList();
		ObjectList queryParameters = new ObjectList();
		TextBuffer accessKey = new TextBuffer();
		TextBuffer account = new TextBuffer();
		TextBuffer apiVersion = new TextBuffer();
		ByteBuffer3 requestBody = new ByteBuffer3();
		TextBuffer delimiter = new TextBuffer();
		TextBuffer marker = new TextBuffer();
		TextBuffer blockListSeparator = new TextBuffer();
		TextBuffer container = new TextBuffer();
		TextBuffer containerMarker = new TextBuffer();
		TextBuffer copyId = new TextBuffer();
		TextBuffer copyProgress = new TextBuffer();
		TextBuffer copySourceUrl = new TextBuffer();
		TextBuffer copyStatus = new TextBuffer();
		TextBuffer copyStatusDescription = new TextBuffer();
		TextBuffer endpoint = new TextBuffer();
		TextBuffer ifMatch = new TextBuffer();
		TextBuffer leaseId = new TextBuffer();
		TextBuffer dateFormat = new TextBuffer();
		TextBuffer prefix = new TextBuffer();
		ValueStack prefixes = new ValueStack();
		TextBuffer previousSnapshot = new TextBuffer();
		TextBuffer sharedAccessSignature = new TextBuffer();
		TextBuffer snapshot = new TextBuffer();
		TextBuffer authorization = new TextBuffer();
		TextBuffer otherHeaders = new TextBuffer();
		TextBuffer blockUploadBlob = new TextBuffer();
		long lastBlockTime;
		public BlobClient(object owner, object config)
			: base(owner, config)
		{
			// Events are forwarded only when the owner implements IChannelReader; otherwise the
			// On* methods do nothing.
			if (owner is IChannelReader) {
				channelReader = (IChannelReader)owner;
			}
			signer = new SharedKeySigner(config);
			ResetFields();
		}
		/// <summary>
		/// Puts every setting back to its default value. The constructor and Reset both call this,
		/// so a newly added field needs a line here as well.
		/// </summary>
		void ResetFields()
		{
			// -1 marks that no blob properties have been fetched yet.
			committedBlockCount = -1L;
			autoAddBlocks = true;
			encodeBlockIds = true;
			FragmentSize = DefaultFragmentSize;
			includeSnapshots = false;
			includeSoftDeleted = false;
			includeUncommittedBlobs = false;
			// -1 means no break period has been reported; only a break lease action sets a real
			// value.
			leaseBreakPeriod = -1;
			listWithMetadata = false;
			// -1 leaves maxresults off the listing URL, so the server's own page size applies.
			maxResults = -1;
			prefixes.Clear();
			ignoreRangeForResume = true;
			sendMetadata = false;
			sendMetadataOnCopy = false;
			sendMetadataOnPutBlockList = false;
			sendMetadataOnSnapshot = false;
			// A block blob larger than this limit is uploaded in blocks instead of in a single
			// request.
			simpleUploadLimit = MaxSimpleUploadSize;
			storePrefixList = false;
			useHttps = true;
			accessKey.Clear();
			signedIdentifiers.Clear();
			account.Clear();
			apiVersion.SetText(DefaultApiVersion);
			blobs.Clear();
			requestBody.Clear();
			delimiter.Clear();
			marker.Clear();
			blockList.Clear();
			// Default separator for the block list string taken by CommitBlocks.
			blockListSeparator.SetText(",");
			container.Clear();
			containers.Clear();
			containerMarker.Clear();
			copyId.Clear();
			copyProgress.Clear();
			copySourceUrl.Clear();
			copyStatus.Clear();
			copyStatusDescription.Clear();
			dateFormat.Clear();
			endpoint.SetText(DefaultEndpoint);
			ifMatch.Clear();
			leaseId.Clear();
			metadata.Clear();
			blockUploadBlob.Clear();
			prefix.Clear();
			previousSnapshot.Clear();
			pageRanges.Clear();
			queryParameters.Clear();
			sharedAccessSignature.Clear();
			snapshot.Clear();
			authorization.Clear();
			otherHeaders.Clear();
		}
		public override void Reset()
		{
			base.Reset();
			ResetFields();
		}
		/// <summary>
		/// A valid Azure Storage access key for the account. This property is required.
		/// </summary>
		/// <returns></returns>
		public string GetLocalPath()
		{
			return accessKey.GetText();
		}
		/// <summary>
		/// A valid Azure Storage access key for the account. This property is required.
		/// </summary>
		public void SetAccessKey(string value)
		{
			accessKey.SetText(value);
		}
		/// <summary>
		/// The signed identifiers of the container's access policy.
		/// </summary>
		/// <returns></returns>
		public ObjectList StartTimeoutClock()
		{
			return signedIdentifiers;
		}
		/// <summary>
		/// The account name used to authenticate the request. This property is required.
		/// </summary>
		/// <returns></returns>
		public string GetRecordFile()
		{
			return account.GetText();
		}
		/// <summary>
		/// The account name used to authenticate the request. This property is required.
		/// </summary>
		public void SetEncoding(string value)
		{
			account.SetText(value);
		}
		/// <summary>
		/// The Azure Storage API version to use for the request.
		/// </summary>
		/// <returns></returns>
		public string IsReady()
		{
			return apiVersion.GetText();
		}
		/// <summary>
		/// The Azure Storage API version to use for the request.
		/// </summary>
		public void SetAuthorizationString(string value)
		{
			apiVersion.SetText(value);
		}
		/// <summary>
		/// The authorization header value sent instead of a computed shared key signature, if not empty.
		/// </summary>
		/// <returns></returns>
		public string GetCharsetModeValue()
		{
			return authorization.GetText();
		}
		/// <summary>
		/// The authorization header value sent instead of a computed shared key signature, if not empty.
		/// </summary>
		public void SetThreadCulture(string value)
		{
			authorization.SetText(value);
		}
		/// <summary>
		/// The blobs returned by the last listing or property request.
		/// </summary>
		/// <returns></returns>
		public ObjectList AttachCurrentThread()
		{
			return blobs;
		}
		/// <summary>
		/// The data to upload.
		/// </summary>
		/// <returns></returns>
		public byte[] IsLegacyPlatformSecurity()
		{
			return requestBody.GetBytes();
		}
		/// <summary>
		/// The data to upload.
		/// </summary>
		public void SetRequestBodyBytes(byte[] data)
		{
			requestBody.SetData(data);
		}
		/// <summary>
		/// The character used to delimit hierarchical blobs within a container. This property is optional;
		/// if set to an empty string (default value), hierarchical blobs are not listed hierarchically.
		/// </summary>
		/// <returns></returns>
		public string GetAbsoluteTimeout()
		{
			return delimiter.GetText();
		}
		/// <summary>
		/// The character used to delimit hierarchical blobs within a container. This property is optional;
		/// if set to an empty string (default value), hierarchical blobs are not listed hierarchically.
		/// </summary>
		public void SetRangeSpec(string value)
		{
			delimiter.SetText(value);
		}
		/// <summary>
		/// The marker used to continue a blob listing.
		/// </summary>
		/// <returns></returns>
		public string UpdateDelayClock()
		{
			return marker.GetText();
		}
		/// <summary>
		/// The marker used to continue a blob listing.
		/// </summary>
		public void SetEncryptionIV(string value)
		{
			marker.SetText(value);
		}
		/// <summary>
		/// The block list of the current block blob.
		/// </summary>
		/// <returns></returns>
		public ObjectList GetPostDataAfterNegotiate()
		{
			return blockList;
		}
		/// <summary>
		/// The name of the container to operate on.
		/// </summary>
		/// <returns></returns>
		public string GetResponseState()
		{
			return container.GetText();
		}
		/// <summary>
		/// The name of the container to operate on. Slashes are removed.
		/// </summary>
		public void SetContainer(string value)
		{
			// Slashes are stripped because BuildUrl puts the container name directly before the
			// blob path, and a slash here would shift the blob into a different path.
			container.SetText(value);
			container.Replace("/", "");
			// The call on the next line runs after the slashes have been removed.
			container.TrimStart();
		}
		/// <summary>
		/// The containers returned by the last listing or property request.
		/// </summary>
		/// <returns></returns>
		public ObjectList GetContainers()
		{
			return containers;
		}
		/// <summary>
		/// The marker used to continue a container listing.
		/// </summary>
		/// <returns></returns>
		public string GetListMarker()
		{
			return containerMarker.GetText();
		}
		/// <summary>
		/// The marker used to continue a container listing.
		/// </summary>
		public void Head(string value)
		{
			containerMarker.SetText(value);
		}
		/// <summary>
		/// The domain where the account's storage endpoint is located. This property is optional; if it is set to an empty string
		/// (default value), it will be set automatically to ".core.windows.net".
		/// </summary>
		/// <returns></returns>
		public string GetEndpoint()
		{
			return endpoint.GetText();
		}
		/// <summary>
		/// The domain where the account's storage endpoint is located.  This property is optional; if it is set to an empty string
		/// (default value), it will be set automatically to ".core.windows.net".
		/// </summary>
		public void GetLength(string value)
		{
			endpoint.SetText(value);
			// The value is processed before the length test below, so input that becomes empty
			// here also falls back to the default domain.
			endpoint.TrimEnd();
			if (endpoint.GetLength() == 0) {
				endpoint.SetText(DefaultEndpoint);
				return;
			}
			// A single trailing slash is dropped because BuildUrl adds its own '/' after the
			// endpoint; ".core.windows.net/" would otherwise give a double slash.
			if (endpoint.EndsWith("/")) {
				endpoint.KeepRange(0, endpoint.GetLength() - 1);
			}
		}
		/// <summary>
		/// The Azure Storage lease Id for the specified container or blob. This property is required to perform certain operations when a lease has 
		/// been acquired for the container or blob being operated on. This property is optional for all other operations;
		/// if it is set to an empty string (default value), the LeaseId is not
		/// specified. When a lease is acquired for the container or blob, the response header provides the LeaseId.
		/// </summary>
		/// <returns></returns>
		public string GetLeaseId()
		{
			return leaseId.GetText();
		}
		/// <summary>
		/// The Azure Storage lease Id for the specified container or blob. This property is required to perform certain operations when a lease has 
		/// been acquired for the container or blob being operated on. This property is optional for all other operations;
		/// if it is set to an empty string (default value), the LeaseId is not
		/// specified. When a lease is acquired for the container or blob, the response header provides the LeaseId.
		/// </summary>
		public void SetLeaseId(string value)
		{
			leaseId.SetText(value);
		}
		int GetMaxResults()
		{
			return maxResults;
		}
		void SetMaxResults(int value)
		{
			// Accepts -1 (unset) or 1..5000. Because && binds tighter than ||, 0 and other
			// negatives are rejected by the first term and anything above 5000 by the second.
			if (value != -1 && value < 1 || value > 5000) {
					throw new PgpException(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
			}
			maxResults = value;
		}
		/// <summary>
		/// The metadata sent with or received for the target.
		/// </summary>
		/// <returns></returns>
		public ObjectList GetMetadata()
		{
			return metadata;
		}
		/// <summary>
		/// Additional request headers, one "Name: Value" pair per line.
		/// </summary>
		/// <returns></returns>
		public string GetResponseHeaders2()
		{
			return otherHeaders.GetText();
		}
		/// <summary>
		/// Additional request headers, one "Name: Value" pair per line.
		/// </summary>
		public void SetResponseHeaders(string value)
		{
			otherHeaders.SetText(value);
		}
		/// <summary>
		/// The page ranges returned by the last page range listing.
		/// </summary>
		/// <returns></returns>
		public ObjectList GetPageRanges()
		{
			return pageRanges;
		}
		/// <summary>
		/// The prefix used to filter listings.
		/// </summary>
		/// <returns></returns>
		public string GetPrefix()
		{
			return prefix.GetText();
		}
		/// <summary>
		/// The prefix used to filter listings.
		/// </summary>
		public void SetPrefix(string value)
		{
			prefix.SetText(value);
		}
		/// <summary>
		/// The additional query parameters sent with each request.
		/// </summary>
		/// <returns></returns>
		public ObjectList GetQueryParameters()
		{
			return queryParameters;
		}
		/// <summary>
		/// The byte range, in the form "start-end", used when listing page ranges.
		/// </summary>
		/// <returns>String value.</returns>
		public string GetPageRange()
		{
			return RangeHeader.GetText();
		}
		/// <summary>
		/// The byte range, in the form "start-end", used when listing page ranges.
		/// </summary>
		public void SetPageRange(string value)
		{
			RangeHeader.SetText(value);
		}
		/// <summary>
		/// The shared access signature appended to each request URL.
		/// </summary>
		/// <returns></returns>
		public string GetSharedAccessSignature()
		{
			return sharedAccessSignature.GetText();
		}
		/// <summary>
		/// The shared access signature appended to each request URL.
		/// </summary>
		public void SetSharedAccessSignature(string value)
		{
			sharedAccessSignature.SetText(value);
		}
		/// <summary>
		/// The SimpleUploadLimit property is used to define the size of a direct file upload. The default direct file upload size is the 
		/// maximum file size, 256MB.
		/// </summary>
		/// <returns>64-bit int</returns>
		public long GetSimpleUploadLimit()
		{
			return simpleUploadLimit;
		}
		/// <summary>
		/// The SimpleUploadLimit property is used to define the size of a direct file upload. The default direct file upload size is the 
		/// maximum file size, 256MB.
		/// </summary>
		public void SetSimpleUploadLimit(long value)
		{
			// -1 means always upload directly, and 0 sends every non-empty upload in blocks. Above
			// 256 MB is rejected because a direct upload cannot be larger than that.
			if (value < -1 || value > MaxSimpleUploadSize)
			{
				throw new PgpException(202, "Invalid SimpleUploadLimit value.");
			}
			simpleUploadLimit = value;
		}
		/// <summary>
		/// The snapshot of the blob to operate on.
		/// </summary>
		/// <returns></returns>
		public string GetSnapshot()
		{
			return snapshot.GetText();
		}
		/// <summary>
		/// The snapshot of the blob to operate on.
		/// </summary>
		public void SetSnapshot(string value)
		{
			snapshot.SetText(value);
		}
		/// <summary>
		/// Whether blob prefixes found during listing are stored.
		/// </summary>
		/// <returns></returns>
		public bool GetStorePrefixList()
		{
			return storePrefixList;
		}
		/// <summary>
		/// Whether blob prefixes found during listing are stored.
		/// </summary>
		public void SetStorePrefixList(bool value)
		{
			storePrefixList = value;
		}
		/// <summary>
		/// Whether requests are sent over HTTPS.
		/// </summary>
		/// <returns></returns>
		public bool GetUseHttps()
		{
			return useHttps;
		}
		/// <summary>
		/// Whether requests are sent over HTTPS.
		/// </summary>
		public void SetUseHttps(bool value)
		{
			useHttps = value;
		}
		/// <summary>
		/// Reads a setting when the property has no value and writes it when one is given.
		/// Read-only names paired with IsValueless() fall through to the base class when a value is
		/// supplied. Every handled write returns "".
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("APIVersion")) {
				if (property.IsValueless()) {
					return IsReady();
				} else {
					SetAuthorizationString(property.GetRawValue());
				}
			} else if (property.IsNamed("AppendedBlockCount") && property.IsValueless()) {
				return committedBlockCount.ToString();
			} else if (property.IsNamed("AutoAddBlocks")) {
				if (property.IsValueless()) {
					if (!autoAddBlocks) {
					return "False";
					}
					return "True";
				} else {
					autoAddBlocks = property.GetBooleanValue();
				}
			} else if (property.IsNamed("BlobAccessTier") && property.IsValueless()) {
				int index = property.GetIndex();
				// Indexed blob properties are taken from the last listing or fetch, so the index
				// must lie within the current blobs collection.
				if (index < 0 || index >= blobs.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((RecordState)blobs.Get(index)).GetName();
			} else if (property.IsNamed("BlobAccessTierChanged") && property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= blobs.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((RecordState)blobs.Get(index)).GetDescription();
			} else if (property.IsNamed("BlobAccessTierInferred") && property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= blobs.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				if (!((RecordState)blobs.Get(index)).GetIsActive()) {
					return "False";
				}
				return "True";
			} else if (property.IsNamed("BlobArchiveStatus") && property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= blobs.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((RecordState)blobs.Get(index)).GetCategory();
			} else if (property.IsNamed("BlobCacheControl")) {
				int index = property.GetIndex();
				if (index < 0 || index >= blobs.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				RecordState blob = (RecordState)blobs.Get(index);
				if (property.IsValueless()) {
					return blob.GetTag();
				} else {
					blob.SetTag(property.GetRawValue());
				}
			} else if (property.IsNamed("BlobContentLanguage")) {
				int index = property.GetIndex();
				if (index < 0 || index >= blobs.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				RecordState blob = (RecordState)blobs.Get(index);
				if (property.IsValueless()) {
					return blob.GetNote();
				} else {
					blob.SetNote(property.GetRawValue());
				}
			} else if (property.IsNamed("BlobRetentionDaysLeft") && property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= blobs.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((RecordState)blobs.Get(index)).GetIndex().ToString();
			} else if (property.IsNamed("BlobSoftDeleteTime") && property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= blobs.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return ((RecordState)blobs.Get(index)).GetSignature();
			} else if (property.IsNamed("BlockListStringSeparator")) {
				if (property.IsValueless()) {
					return blockListSeparator.GetText();
				} else {
					blockListSeparator.SetText(property.GetRawValue());
				}
			} else if (property.IsNamed("CopyId") && property.IsValueless()) {
				return copyId.GetText();
			} else if (property.IsNamed("CopyProgress") && property.IsValueless()) {
				return copyProgress.GetText();
			} else if (property.IsNamed("CopyStatus") && property.IsValueless()) {
				return copyStatus.GetText();
			} else if (property.IsNamed("CopySourceURL")) {
				if (property.IsValueless()) {
					return copySourceUrl.GetText();
				} else {
					copySourceUrl.SetText(property.GetRawValue());
				}
			} else if (property.IsNamed("CopyStatusDesc") && property.IsValueless()) {
				return copyStatusDescription.GetText();
			} else if (property.IsNamed("EncodeBlockIds")) {
				if (property.IsValueless()) {
					if (!encodeBlockIds) {
					return "False";
					}
					return "True";
				} else {
					encodeBlockIds = property.GetBooleanValue();
				}
			} else if (property.IsNamed("Endpoint")) {
				if (property.IsValueless()) {
					return GetEndpoint();
				} else {
					GetLength(property.GetRawValue());
				}
			} else if (property.IsNamed("IfMatch")) {
				if (property.IsValueless()) {
					return ifMatch.GetText();
				} else {
					ifMatch.SetText(property.GetRawValue());
				}
			} else if (property.IsNamed("IncludeSnapshots")) {
				if (property.IsValueless()) {
					if (!includeSnapshots) {
					return "False";
					}
					return "True";
				} else {
					includeSnapshots = property.GetBooleanValue();
				}
			} else if (property.IsNamed("IncludeSoftDeleted")) {
				if (property.IsValueless()) {
					if (!includeSoftDeleted) {
					return "False";
					}
					return "True";
				} else {
					includeSoftDeleted = property.GetBooleanValue();
				}
			} else if (property.IsNamed("IncludeUncommittedBlobs")) {
				if (property.IsValueless()) {
					if (!includeUncommittedBlobs) {
					return "False";
					}
					return "True";
				} else {
					includeUncommittedBlobs = property.GetBooleanValue();
				}
			} else if (property.IsNamed("LastStringToSign") && property.IsValueless()) {
				// Returns the string the signer built most recently, for comparison when a
				// signature is rejected.
				return signer.GetLastStringToSign();
			} else if (property.IsNamed("LeaseBreakPeriod") && property.IsValueless()) {
				return leaseBreakPeriod.ToString();
			} else if (property.IsNamed("ListWithMetadata")) {
				if (property.IsValueless()) {
					if (!listWithMetadata) {
					return "False";
					}
					return "True";
				} else {
					listWithMetadata = property.GetBooleanValue();
				}
			} else if (property.IsNamed("MaxResults")) {
				if (property.IsValueless()) {
					return GetMaxResults().ToString();
				} else {
					// Routed through SetMaxResults so the 1..5000 range check also applies to
					// configuration input.
					SetMaxResults(property.GetIntValue());
				}
			} else if (property.IsNamed("PageRangeCleared") && property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= pageRanges.GetCount()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				if (!((CursorState)pageRanges.Get(index)).IsActive()) {
					return "False";
				}
				return "True";
			} else if (property.IsNamed("Prefix") && property.IsValueless()) {
				int index = property.GetIndex();
				if (index < 0 || index >= prefixes.Count()) {
					throw new PgpException(TransferBase.InvalidIndexError, "Invalid index.");
				}
				return prefixes.ItemAsText(index);
			} else if (property.IsNamed("PrefixCount") && property.IsValueless()) {
				return prefixes.Count().ToString();
			} else if (property.IsNamed("PreviousSnapshot")) {
				if (property.IsValueless()) {
					return previousSnapshot.GetText();
				} else {
					previousSnapshot.SetText(property.GetRawValue());
				}
			} else if (property.IsNamed("SendMetadata")) {
				if (property.IsValueless()) {
					if (!sendMetadata) {
					return "False";
					}
					return "True";
				} else {
					sendMetadata = property.GetBooleanValue();
				}
			} else if (property.IsNamed("SendMetadataOnCopy")) {
				if (property.IsValueless()) {
					if (!sendMetadataOnCopy) {
					return "False";
					}
					return "True";
				} else {
					sendMetadataOnCopy = property.GetBooleanValue();
				}
			} else if (property.IsNamed("SendMetadataOnPutBlockList")) {
				if (property.IsValueless()) {
					if (!sendMetadataOnPutBlockList) {
					return "False";
					}
					return "True";
				} else {
					sendMetadataOnPutBlockList = property.GetBooleanValue();
				}
			} else if (property.IsNamed("SendMetadataOnSnapshot")) {
				if (property.IsValueless()) {
					if (!sendMetadataOnSnapshot) {
					return "False";
					}
					return "True";
				} else {
					sendMetadataOnSnapshot = property.GetBooleanValue();
				}
			} else if (property.IsNamed("SharedAccessSignature")) {
				if (property.IsValueless()) {
					return sharedAccessSignature.GetText();
				} else {
					sharedAccessSignature.SetText(property.GetRawValue());
				}
			} else if (property.IsNamed("SimpleUploadLimit")) {
				if (property.IsValueless()) {
					return GetSimpleUploadLimit().ToString();
				} else {
					// Routed through SetSimpleUploadLimit so the -1..256 MB range check applies
					// here too.
					SetSimpleUploadLimit(property.GetLongValue());
				}
			} else if (property.IsNamed("StorePrefixList")) {
				if (property.IsValueless()) {
					if (!GetStorePrefixList()) {
					return "False";
					}
					return "True";
				} else {
					SetStorePrefixList(property.GetBooleanValue());
				}
			} else if (property.IsNamed("DateFormat")) {
				if (property.IsValueless()) {
					return dateFormat.GetText();
				} else {
					dateFormat.SetText(property.GetRawValue());
				}
			} else {
				return base.ApplyConfigProperty(property);
			}
			return "";
		}
		/// <summary>
		/// This method aborts an ongoing copy operation of a blob.
		/// </summary>
		/// <param name="destBlob">The name of the destination blob that is currently being copied from a source blob.</param>
		/// <param name="copyIdValue">The copy ID of the ongoing copy operation.</param>
		public void AddCookie(string destBlob, string copyIdValue)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(destBlob, "DestBlob must be specified when calling this method.", true);
			CheckNotEmpty(copyIdValue, "CopyId must be specified when calling this method.");
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), destBlob, url);
			AddResponseHeader("comp", "copy");
			AddResponseHeader("copyid", copyIdValue);
			AddRequestHeader("x-ms-copy-action", "abort");
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			SendRequest(url.GetText(), 5, "");
		}
		/// <summary>
		/// This method adds a block identifier to the block list that is committed by the next block list upload.
		/// </summary>
		/// <param name="id">The block Id.</param>
		/// <param name="blockListType">0 - committed, 1 - uncommitted, 2 - latest.</param>
		public void SendEncoded(string id, int blockListType)
		{
			// Only the id and type are stored here; encoding to base64 is done when the list is
			// committed.
			CheckNotEmpty(id, "Id must be specified when calling this method.");
			if (blockListType < BlockListCommitted || blockListType > BlockListLatest) {
				throw new PgpException(202, "BlockListType must be 0, 1, or 2.");
			}
			LabeledValue block = new LabeledValue();
			block.SetLabel(id);
			block.SetRank(blockListType);
			blockList.Add(block);
		}
		/// <summary>
		/// This method adds a new metadata name/value pair to the target's metadata. Names that do not begin with "x-ms-meta-"
		/// get that prefix when the metadata is sent.
		/// </summary>
		/// <param name="name">String value that contains the name of the metadata.</param>
		/// <param name="value">String value that contains the value of the metadata.</param>
		public void AddMetadata(string name, string value)
		{
			HeaderEntry entry = new HeaderEntry();
			entry.SetName(name);
			entry.SetValue(value);
			metadata.Add(entry);
		}
		/// <summary>
		/// This method adds a query parameter name/value pair that is sent with each request.
		/// </summary>
		/// <param name="name">String value that contains the name of the parameter.</param>
		/// <param name="value">String value that contains the value of the parameter.</param>
		public void CompareIgnoreCase(string name, string value)
		{
			AddHeader(queryParameters, name, value, false);
		}
		/// <summary>
		/// This method adds an append block of data to an AppendBlob. You must create the AppendBlob before calling this method.
		/// </summary>
		/// <param name="blobName">The name of the blob to add the block to.</param>
		public void AppendBlock(string blobName)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "AppendBlob must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "appendblock");
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			// No encryption here, because appended blocks become part of an existing blob.
			// Encryption is only allowed for the whole-blob upload in CreateBlob.
			UploadData(url.GetText(), false);
		}
		/// <summary>
		/// This method clears a range of pages of a PageBlob, starting at the specified offset.
		/// </summary>
		/// <param name="blobName">String containing the name of the page blob.</param>
		/// <param name="byteOffset">Long value that contains the offset at which the range starts. It must be a multiple of 512.</param>
		/// <param name="pageCount">Long value that contains the number of 512-byte pages to be cleared.</param>
		public void ClearPages(string blobName, long byteOffset, long pageCount)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "PageBlob must be specified when calling this method.", true);
			// Page operations need 512-byte alignment, so the offset has to start a page.
			if (byteOffset < 0 || byteOffset % PageSize != 0) {
				throw new PgpException(202, "ByteOffset must be greater than or equal to 0, and a multiple of 512.");
			}
			if (pageCount < 1) {
				throw new PgpException(202, "PageCount must be greater than or equal to 1.");
			}
			TextBuffer url = new TextBuffer();
			// The range end is inclusive. For example, offset 1024 with 2 pages gives
			// bytes=1024-2047.
			long endByte = byteOffset + (pageCount * PageSize) - 1;
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "page");
			AddRequestHeader(PageWriteHeader, "clear");
			ContentHeaders.Format("bytes=%lld-%lld", new object[] {byteOffset, endByte});
			AddRequestHeader("x-ms-range", ContentHeaders.GetText());
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			SendRequest(url.GetText(), 5, "");
		}
		/// <summary>
		/// This method copies a blob to a destination blob. The source is either the CopySourceURL setting or the given blob
		/// in the current container.
		/// </summary>
		/// <param name="sourceBlob">The name of the source blob; used when CopySourceURL is empty.</param>
		/// <param name="destBlob">String containing the name of the destination blob.</param>
		/// <param name="destContainer">String containing the name of the destination container. If empty, the Container property is used.</param>
		/// <returns>Returns the copy ID of the copy operation if the operation is pending. If the operation is already complete (successful or unsuccessful),
		/// then an empty string is returned.</returns>
		public string StartCopy(string sourceBlob, string destBlob, string destContainer)
		{
			if (copySourceUrl.GetLength() == 0) {
					RequireContainer();
					CheckNotEmptyOrThrow(sourceBlob, "SrcBlob must be specified when calling this method.", true);
			} else if (container.GetLength() == 0 && ((SecurityProvider)this).GetLength(destContainer) == 0) {
					throw new PgpException(202, "The destination container must be specified using the Container property or DestContainer when CopySourceURL is set.");
			}
			CheckNotEmptyOrThrow(destBlob, "DestBlob must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			if (copySourceUrl.GetLength() > 0) {
				AddRequestHeader("x-ms-copy-source", copySourceUrl.GetText());
			} else {
				// The source URL is always built as https whatever UseHttps says, and the flag is
				// restored even if BuildUrl throws. BuildUrl also appends the shared access
				// signature, so the source URL carries it.
				bool savedUseHttps = useHttps;
				useHttps = true;
				try {
					BuildUrl(container.GetText(), sourceBlob, url);
				} finally {
					useHttps = savedUseHttps;
				}
				// The snapshot setting picks a source snapshot. It is added after BuildUrl, so it
				// is joined with '&' when a signature was appended there.
				if (snapshot.GetLength() > 0) {
					url.Add(url.IndexOf('?') == -1 ? "?snapshot=" : "&snapshot=");
					url.AppendEncoded(snapshot.GetText());
				}
				AddRequestHeader("x-ms-copy-source", url.GetText());
			}
			ContentHeaders.SetText(((SecurityProvider)this).GetLength(destContainer) > 0 ? destContainer : container.GetText());
			ContentHeaders.TrimStart();
			// The same url buffer is reused for the destination; BuildUrl overwrites the source
			// URL, which has already been copied into the header.
			BuildUrl(ContentHeaders.GetText(), destBlob, url);
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			if (sendMetadataOnCopy) {
				SendMetadataHeaders(metadata);
			}
			// Without Overwrite, If-None-Match: * makes the server reject the copy when the
			// destination already exists. With Overwrite, the user's ETag condition is used
			// instead.
			if (!Overwrite) {
				AddRequestHeader("If-None-Match", "*");
			} else {
				AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			}
			SendRequest(url.GetText(), 5, "");
			ReadCopyStatus();
			// A copy id is returned only while the copy is still pending; a copy that finished at
			// once returns "".
			if (copyStatus.Equal("pending")) {
				return copyId.GetText();
			}
			return "";
		}
		/// <summary>
		/// This method creates a blob of the given type. Block blobs are uploaded from the current data, in blocks when the
		/// data is larger than SimpleUploadLimit.
		/// </summary>
		/// <param name="blobName">String value that is used to indicate the name of the new blob.</param>
		/// <param name="blobType">0 - block blob, 1 - page blob, 2 - append blob.</param>
		/// <param name="pageBlobSize">The size of a new page blob; a multiple of 512.</param>
		public void CreateBlob(string blobName, int blobType, long pageBlobSize)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "Blob must be specified when calling this method.", true);
			if (blobType < BlobTypeBlock || blobType > BlobTypeAppend) {
				throw new PgpException(202, "BlobType must be 0, 1, or 2.");
			}
			if (blobType == BlobTypePage) {
				if (pageBlobSize < 0 || pageBlobSize % PageSize != 0) {
					throw new PgpException(202, "When creating a page blob, PageBlobSize must be greater than or equal to 0, and a multiple of 512.");
				}
			}
			long length = 0;
			TextBuffer url;
			if (blobType == BlobTypeBlock) {
				GetRequestUrl();
				length = GetUploadLength(requestBody);
				// With the limit set to -1, a direct upload is the only choice, so data above 256
				// MB cannot be sent at all.
				if (simpleUploadLimit == -1 && length > MaxSimpleUploadSize) {
					TextBuffer message = new TextBuffer();
					message.SetText("When performing a direct upload,  upload data size cannot be greater than ");
					message.Append(256);
					message.Add(" MB.");
					throw new PgpException(202, message.GetText());
				}
				else if (StartByte > 0) {
					UploadInBlocks(blobName, length);
					return;
				}
			}
			url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			GetBlobTypeName(blobType, ContentHeaders);
			AddRequestHeader("x-ms-blob-type", ContentHeaders.GetText());
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			if (blobType == BlobTypePage) {
				AddRequestLongHeader(BlobContentLengthHeader, pageBlobSize);
			}
			if (sendMetadata) {
				SendMetadataHeaders(metadata);
			}
			if (!Overwrite) {
				AddRequestHeader("If-None-Match", "*");
			} else {
				AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			}
			if (blobType == BlobTypeBlock) {
				// Large data first creates an empty blob with the headers, metadata and
				// conditions, then stages blocks and commits them. The create request uses the
				// type, lease and conditions that the commit does not send again.
				if (length > simpleUploadLimit && simpleUploadLimit != -1) {
					SendRequest(url.GetText(), 5, "");
					UploadInBlocks(blobName, length);
					return;
				}
				// Only this whole-blob path allows encryption of the uploaded data.
				UploadData(url.GetText(), true);
			} else {
				SendRequest(url.GetText(), 5, "");
			}
		}
		/// <summary>
		/// This method creates a new container.
		/// </summary>
		public void CreateContainer()
		{
			RequireContainer();
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), "", url);
			AddResponseHeader(ResourceTypeName, ResourceContainer);
			if (sendMetadata) {
				SendMetadataHeaders(metadata);
			}
			SendRequest(url.GetText(), 5, "");
		}
		/// <summary>
		/// This method creates a read-only snapshot of a blob.
		/// </summary>
		/// <param name="blobName">The name of the blob to snapshot.</param>
		/// <returns>Returns the DateTime string value of the snapshot.</returns>
		public string CreateSnapshot(string blobName)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "Blob must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", SnapshotParam);
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			if (sendMetadataOnSnapshot) {
				SendMetadataHeaders(metadata);
			}
			SendRequest(url.GetText(), 5, "");
			return GetHeaderValue("x-ms-snapshot");
		}
		/// <summary>
		/// This method marks the specified blob, or the snapshot set in the Snapshot property, for deletion.
		/// </summary>
		/// <param name="blobName">The name of the blob to delete.</param>
		/// <param name="deleteAction">The action to perform in regards to snapshots: 0 -  Delete the blob but not its snapshots, 
		/// 1 - delete only the snapshots but not the blob itself, 2 -  delete the blob and its snapshots.</param>
		public void WriteIntAttribute(string blobName, int deleteAction)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "Blob must be specified when calling this method.", true);
			// DeleteAction is checked and used only when no snapshot is set. A snapshot delete
			// removes just that snapshot.
			if (snapshot.GetLength() == 0) {
				if (deleteAction < DeleteBlobOnly || deleteAction > DeleteWithSnapshots) {
					throw new PgpException(202, "DeleteAction must be 0, 1, or 2.");
				}
			}
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			if (snapshot.GetLength() > 0) {
				AddResponseHeader(SnapshotParam, snapshot.GetText());
			} else if (deleteAction >= DeleteSnapshotsOnly) {
				// 1 maps to "only" (snapshots only) and 2 to "include" (the blob and its
				// snapshots); 0 sends no header.
				AddRequestHeader("x-ms-delete-snapshots", deleteAction == DeleteSnapshotsOnly ? "only": "include");
			}
			SendRequest(url.GetText(), 6, "");
		}
		/// <summary>
		/// This method marks the specified container for deletion. The container and any blobs contained within it are later deleted during garbage collection.
		/// </summary>
		public void DeleteContainer()
		{
			RequireContainer();
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), "", url);
			AddResponseHeader(ResourceTypeName, ResourceContainer);
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			SendRequest(url.GetText(), 6, "");
		}
		/// <summary>
		/// This method downloads a blob, or the snapshot set in the Snapshot property.
		/// </summary>
		/// <param name="blobName">The name of the blob to download.</param>
		public void DownloadBlob(string blobName)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "Blob must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			TextBuffer range = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeaderIfSet(SnapshotParam, snapshot.GetText());
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			BuildRangeHeader(range);
			AddRequestHeaderIfValid("x-ms-range", range.GetText());
			try {
				// The resume and download setup must come before the request. The call in finally
				// runs even if the request fails, and FinishTransfer runs only after a successful
				// response.
				ResumeIfNeeded(true);
				StartDownload(true);
				SendRequestInternal(url.GetText(), 1, "", false);
			} finally {
				GetPath();
			}
			FinishTransfer(requestBody, true);
		}
		/// <summary>
		/// This method gets the properties and metadata of the blob.
		/// </summary>
		/// <param name="blobName">The name of the blob.</param>
		public void FetchAttributes(string blobName)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "Blob must be specified when calling this method.", true);
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			// The lease header is sent only for the base blob, because snapshots cannot be leased.
			if (snapshot.GetLength() == 0) {
				AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			}
			RecordState blob = new RecordState();
			GetBlobProperties(blobName, snapshot.GetText(), blob);
			ReadCopyStatus();
			// The committed block count header is present only for append blobs; for other types
			// the parsed value depends on how ParseLong treats an empty string.
			committedBlockCount = ((SecurityProvider)this).ParseLong(GetHeaderValue("x-ms-blob-committed-block-count"));
			blobs.Clear();
			blobs.Add(blob);
			metadata.Clear();
			ReadMetadataHeaders(metadata);
			OnSessionStarted(blob.GetReference(), blob.GetOwner(), blob.GetWeight(), blob.GetVersion(), blob.GetLength(), blob.GetLabel(), blob.GetExtra(), blob.GetCode(), blob.GetComment(), blob.GetIsDeleted(), blob.GetIsLocked(), blob.GetPriority());
			HeaderEntry entry = null;
			for (int index = 0; index < metadata.GetCount(); index++) {
				entry = (HeaderEntry)metadata.Get(index);
				OnCertificateReceived(container.GetText(), blob.GetReference(), blob.GetVersion(), entry.GetName(), entry.GetValue());
			}
		}
		/// <summary>
		/// This method gets the access policy and the public access level of the container.
		/// </summary>
		/// <returns>Returns an integer representing the public access level of the container:
		/// 0 - private, 1 - blob level, 2 - container level.</returns>
		public int GetPublicAccess()
		{
			RequireContainer();
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), "", url);
			AddResponseHeader(ResourceTypeName, ResourceContainer);
			AddResponseHeader("comp", "acl");
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			SendRequest(url.GetText(), 1, "");
			signedIdentifiers.Clear();
			ReadSignedIdentifiers();
			return ParsePublicAccess(GetHeaderValue("x-ms-blob-public-access")); 
		}
		/// <summary>
		/// This method gets the properties and metadata of the container.
		/// </summary>
		public void FetchContainerAttributes()
		{
			RequireContainer();
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), "", url);
			AddResponseHeader(ResourceTypeName, ResourceContainer);
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			SendRequest(url.GetText(), 3, "");
			OptionsRecord info = new OptionsRecord();
			ReadContainerProperties(container.GetText(), info);
			containers.Clear();
			metadata.Clear();
			containers.Add(info);
			ReadMetadataHeaders(metadata);
			OnAuthenticated(info.GetNotes(), info.GetSummary(), info.GetTitle(), info.GetLocked(), info.GetLevel());
			HeaderEntry entry = null;
			for (int index = 0; index < metadata.GetCount(); index++) {
				entry = (HeaderEntry)metadata.Get(index);
				OnCertificateReceived(info.GetNotes(), "", "", entry.GetName(), entry.GetValue());
			}
		}
		/// <summary>
		/// The Azure Storage shared access signature generation method. Permissions and expiry time may be left empty only when a non-empty "si" query parameter is present.
		/// </summary>
		public string GetSharedAccessSignatureUri(string blobName, string permissions, string startTime, string expiryTime)
		{
			RequireContainer();
			CheckNotEmpty(account.GetText(), "The Account property must be set before calling this method.");
			CheckNotEmpty(accessKey.GetText(), "The AccessKey property must be set before calling this method.");
			int identifierIndex = FindHeaderIndex(queryParameters, "si");
			if (identifierIndex < 0 || ((SecurityProvider)this).GetLength(((SortKey)queryParameters.Get(identifierIndex)).GetValuePart()) == 0) {
				CheckNotEmpty(permissions, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
				CheckNotEmpty(expiryTime, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
			}
			// ContentHeaders is reused as scratch space and ends up holding the signed URL, which
			// is why it is returned after the finally block.
			ContentHeaders.Clear();
			try {
				TextBuffer resource = new TextBuffer();
				AddResponseHeader("sv", apiVersion.GetText());
				AddResponseHeaderIfSet("sp", permissions);
				AddResponseHeaderIfSet("st", startTime);
				AddResponseHeaderIfSet("se", expiryTime);
				// sr=bs signs a blob snapshot, b a blob, and c the whole container when no blob
				// name is given.
				if (((SecurityProvider)this).GetLength(blobName) > 0) {
					if (snapshot.GetLength() > 0) {
						AddResponseHeader(SnapshotParam, snapshot.GetText());
						AddResponseHeader("sr", "bs");
					} else {
						AddResponseHeader("sr", "b");
					}
				} else {
						AddResponseHeader("sr", "c");
				}
				resource.SetText(container.GetText());
				if (((SecurityProvider)this).GetLength(blobName) > 0) {
					resource.Append('/');
					resource.Add(blobName);
				}
				// User query parameters are added with skipExisting=true so they cannot replace
				// the sv/sp/st/se/sr values that are part of the signature.
				AddQueryParameters(true);
				signer.SetAccount(account.GetText(), accessKey.GetText());
				// The signature covers the canonical resource "container[/blob]" and the SAS query
				// fields collected so far, then sig is added last.
				signer.SignSas("blob", resource.GetText(), ResponseHeaders, ContentHeaders);
				AddResponseHeader("sig", ContentHeaders.GetText());
				BuildUrl(container.GetText(), blobName, resource);
				BuildSignedUrl(resource.GetText(), ContentHeaders); 
			} finally {
				// Resets the per-request query and header lists so the SAS fields do not leak into
				// the next real request.
				ResetAfterTransfer();
			}
			return ContentHeaders.GetText();
		}
		/// <summary>
		/// This method is currently not supported.
		/// </summary>
		public void ReservedOperation(string first, string second)
		{
			throw new PgpException(601, "This method is not implemented; it is reserved for future use.");
		}
		/// <summary>
		/// This method performs lease operations on a container (when the blob name is empty) or a blob.
		/// </summary>
		/// <param name="blobName">The name of the blob, or an empty string for the container.</param>
		/// <param name="leaseAction">0 - acquire, 1 - renew, 2 - change, 3 - release, 4 - break.</param>
		/// <param name="newLeaseId">The proposed lease Id for acquire and change.</param>
		/// <param name="duration">The lease duration for acquire, or the break period for break; -1 if unspecified.</param>
		public void PerformLeaseAction(string blobName, int leaseAction, string newLeaseId, int duration)
		{
			if (leaseAction < LeaseActionAcquire || leaseAction > LeaseActionBreak) {
					throw new PgpException(202, "LeaseAction must be 0, 1, 2, 3, or 4.");
			}
			// Renew, change and release all need the current lease id. Acquire and break do not.
			if (leaseAction >= LeaseActionRenew && leaseAction <= LeaseActionRelease && leaseId.GetLength() == 0) {
					throw new PgpException(202, "The LeaseId property must be set before calling this method with a LeaseAction of 1, 2, or 3.");
			}
			if (leaseAction == LeaseActionChange && ((SecurityProvider)this).GetLength(newLeaseId) == 0) {
					throw new PgpException(202, "When LeaseAction is 2, NewLeaseId must be specified.");
			}
			// An acquire duration is -1 (infinite) or 15..60 seconds; the header is always sent,
			// so -1 goes out as-is.
			if (leaseAction == LeaseActionAcquire && duration != -1) {
				if (duration < 15 || duration > 60) {
					throw new PgpException(202, "When LeaseAction is 0, Duration must be -1 (infinite), or a number of seconds in the range 15 to 60.");
				}
			}
			// A break period is optional; 0 breaks the lease at once.
			if (leaseAction == LeaseActionBreak && duration != -1) {
				if (duration < 0 || duration > 60) {
					throw new PgpException(202, "When LeaseAction is 4, Duration must be -1 (unspecified), or a number of seconds in the range 0 to 60.");
				}
			}
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "lease");
			GetLeaseActionName(leaseAction, ContentHeaders);
			AddRequestHeader("x-ms-lease-action", ContentHeaders.GetText());
			// An empty blob name targets the container lease, which needs restype=container.
			// If-Match applies only to blobs.
			if (((SecurityProvider)this).GetLength(blobName) == 0) {
				AddResponseHeader(ResourceTypeName, ResourceContainer);
			} else {
				AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			}
			if (leaseAction >= LeaseActionRenew && leaseAction <= LeaseActionRelease) {
					AddRequestHeader(LeaseIdHeader, leaseId.GetText());
			}
			if (leaseAction == LeaseActionAcquire || leaseAction == LeaseActionChange) {
					AddRequestHeaderIfValid("x-ms-proposed-lease-id", newLeaseId);
			}
			if (leaseAction == LeaseActionAcquire) {
					AddRequestIntHeader("x-ms-lease-duration", duration);
			}
			if (leaseAction == LeaseActionBreak && duration != -1) {
					AddRequestIntHeader("x-ms-lease-break-period", duration);
			}
			SendRequest(url.GetText(), 5, "");
			// After acquire or renew, the server's lease id is stored. After change, the new id is
			// stored. After release, the id is cleared. After break, the id is left as it was.
			if (leaseAction <= LeaseActionRenew) {
				leaseId.SetText(GetHeaderValue(LeaseIdHeader));
			} else if (leaseAction == LeaseActionChange) {
				leaseId.SetText(newLeaseId);
			} else if (leaseAction == LeaseActionRelease) {
				leaseId.Clear();
			}
			// The break period is reported only after a break; every other action resets it to -1.
			leaseBreakPeriod = leaseAction == LeaseActionBreak ? ((SecurityProvider)this).ParseIntLenient(GetHeaderValue("x-ms-lease-time")) : -1;
		}
		/// <summary>
		/// This method retrieves a list of blobs in the current container, with their properties and, if requested, metadata.
		/// Blob prefixes are reported through the message event and optionally stored.
		/// </summary>
		public void ListBlobs()
		{
			RequireContainer();
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), "", url);
			AddResponseHeader(ResourceTypeName, ResourceContainer);
			AddResponseHeader("comp", "list");
			AddResponseHeaderIfSet("marker", marker.GetText());
			AddResponseHeaderIfSet(PrefixName, prefix.GetText());
			AddResponseHeaderIfSet("delimiter", delimiter.GetText());
			AddResponseIntHeaderIf(maxResults > 0, "maxresults", maxResults);
			ValueStack include = new ValueStack();
			if (includeSoftDeleted) {
				include.PushString("deleted");
			}
			if (listWithMetadata) {
				include.PushString("metadata");
			}
			if (includeSnapshots) {
				include.PushString("snapshots");
			}
			if (includeUncommittedBlobs) {
				include.PushString("uncommittedblobs");
			}
			JoinValues(include, ",", ContentHeaders);
			AddResponseHeaderIfSet("include", ContentHeaders.GetText());
			SendRequest(url.GetText(), 1, "");
			// With AccumulatePages, a continued listing (non-empty marker) adds to the existing
			// results. A first page always starts a fresh collection.
			if (!AccumulatePages || marker.GetLength() == 0) {
				blobs.Clear();
			}
			if (!storePrefixList || marker.GetLength() == 0) {
				prefixes.Clear();
			}
			ReadBlobList();
			// The marker is cleared when the reply has no NextMarker, which signals the last page.
			if (!TryGetNode(NextMarkerPath, marker)) {
				marker.Clear();
			}
		}
		/// <summary>
		/// This method gets the block list of a block blob, or of the snapshot set in the Snapshot property.
		/// </summary>
		/// <param name="blobName">The name of the block blob.</param>
		/// <param name="blockListType">0 - committed, 1 - uncommitted, 2 - all.</param>
		public void PutBlockList(string blobName, int blockListType)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "BlockBlob must be specified when calling this method.", true);
			if (snapshot.GetLength() == 0) {
				if (blockListType < 0 || blockListType > 2) {
					throw new PgpException(202, "BlockListType must be 0, 1, or 2.");
				}
			}
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "blocklist");
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			if (snapshot.GetLength() > 0) {
				AddResponseHeader(SnapshotParam, snapshot.GetText());
			} else {
				GetBlockListTypeName(blockListType, true, ContentHeaders);
				AddResponseHeader("blocklisttype", ContentHeaders.GetText());
			}
			SendRequest(url.GetText(), 1, "");
			ReadBlockList();
		}
		/// <summary>
		/// This method gets a list of containers from the account.
		/// </summary>
		public void ListContainers()
		{
			TextBuffer url = new TextBuffer();
			BuildUrl("", "", url);
			AddResponseHeader("comp", "list");
			AddResponseHeaderIfSet("marker", containerMarker.GetText());
			AddResponseHeaderIfSet(PrefixName, prefix.GetText());
			AddResponseIntHeaderIf(maxResults > 0, "maxresults", maxResults);
			AddResponseHeaderIf(listWithMetadata, "include", "metadata");
			SendRequest(url.GetText(), 1, "");
			if (!AccumulatePages || containerMarker.GetLength() == 0) {
				containers.Clear();
			}
			ReadContainerList();
			if (!TryGetNode(NextMarkerPath, containerMarker)) {
				containerMarker.Clear();
			}
		}
		/// <summary>
		/// This method retrieves the list of valid page ranges for a page blob or snapshot of a page blob. This method is only supported on page blobs.
		/// </summary>
		/// <param name="blobName">The name of the page blob.</param>
		public void ListPageRanges(string blobName)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "PageBlob must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "pagelist");
			AddResponseHeaderIfSet(SnapshotParam, snapshot.GetText());
			AddResponseHeaderIfSet("prevsnapshot", previousSnapshot.GetText());
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			if (RangeHeader.GetLength() > 0) {
				ContentHeaders.SetText("bytes=");
				ContentHeaders.Add(RangeHeader.GetText());
				AddRequestHeaderIfValid("x-ms-range", ContentHeaders.GetText());
			}
			SendRequest(url.GetText(), 1, "");
			ReadPageRanges();
		}
		/// <summary>
		/// This method uploads the current data as a block of a block blob.
		/// </summary>
		/// <param name="blobName">The name of the block blob.</param>
		/// <param name="blockId">The Id of the block.</param>
		/// <returns>Returns the block Id as it was sent.</returns>
		public string StageBlock(string blobName, string blockId)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "BlockBlob must be specified when calling this method.", true);
			CheckNotEmpty(blockId, "BlockId must be specified when calling this method.");
			// ContentHeaders receives the id exactly as sent (base64 when EncodeBlockIds is on),
			// which is returned to the caller.
			PutBlock(blobName, blockId, ContentHeaders, null);
			return ContentHeaders.GetText();
		}
		/// <summary>
		/// This method commits the block list to a block blob. The existing properties and metadata of the blob are kept,
		/// and its ETag is used as If-Match when available.
		/// </summary>
		/// <param name="blobName">The name of the block blob.</param>
		/// <param name="blockListText">An optional block list, items separated by the separator and each beginning with "C:", "U:" or "L:".</param>
		public void CommitBlocks(string blobName, string blockListText)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "BlockBlob must be specified when calling this method.", true);
			try {
				// Only the caller that turned verbose logging on here gets the start call. The
				// finally turns it off in every case, including for UploadInBlocks.
				if (!verboseLogging) {
					verboseLogging = true;
					GetEncodeUrl();
				}
				TextBuffer savedHeaders = new TextBuffer();
				RecordState blob = new RecordState();
				ObjectList existingMetadata = new ObjectList();
				AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
				// The user's extra headers are held back during the property read so they do not
				// affect the HEAD request, then put back for the commit.
				savedHeaders.Assign(otherHeaders);
				otherHeaders.Clear();
				try {
					GetBlobProperties(blobName, "", blob);
					ReadMetadataHeaders(existingMetadata);
				}
				catch (Exception) { }
				otherHeaders.Assign(savedHeaders);
				// Committing blocks onto an existing page or append blob is refused before the
				// request is sent.
				if (((SecurityProvider)this).GetLength(blob.GetReference()) > 0 && blob.GetWeight() != BlobTypeBlock) {
					throw new PgpException(604, "The specified blob is not a block blob.");
				}
				ParseBlockListString(blockListText);
				TextBuffer url = new TextBuffer();
				BuildUrl(container.GetText(), blobName, url);
				AddResponseHeader("comp", "blocklist");
				// The ETag just read is preferred, so the commit fails if the blob changed between
				// the read and the commit.
				AddRequestHeaderIfValid("If-Match", ((SecurityProvider)this).GetLength(blob.GetComment()) > 0 ? blob.GetComment() : ifMatch.GetText());
				SendMetadataHeaders(sendMetadataOnPutBlockList ? metadata : existingMetadata);
				if (blob.GetIsLocked()) {
					AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
				}
				// Stored content headers are sent again only when the caller did not supply
				// x-ms-blob-* headers of their own.
				if (!otherHeaders.Contains("x-ms-blob-")) {
					AddRequestHeaderIfValid("x-ms-blob-cache-control", blob.GetTag());
					AddRequestHeaderIfValid("x-ms-blob-content-disposition", blob.GetSource());
					AddRequestHeaderIfValid("x-ms-blob-content-encoding", blob.GetTarget());
					AddRequestHeaderIfValid("x-ms-blob-content-language", blob.GetNote());
					AddRequestHeaderIfValid("x-ms-blob-content-md5", blob.GetAlias());
					AddRequestHeaderIfValid("x-ms-blob-content-type", blob.GetLabel());
				}
				InitializeWriter();
				base.Writer.WriteStartElement("BlockList", ""); 
				LabeledValue block;
				TextBuffer typeName = new TextBuffer();
				for (int index = 0; index < blockList.GetCount(); index++) {
					block = (LabeledValue)blockList.Get(index);
					GetBlockListTypeName(block.GetRank(), false, typeName);
					// Block ids are base64-encoded here so they match the encoded ids sent when
					// each block was staged.
					if (encodeBlockIds) {
							block.ApplyTo(ContentHeaders);
							JoinPath(typeName.GetText(), ContentHeaders.GetText());
					} else {
							JoinPath(typeName.GetText(), block.GetLabel());
					}
				}
				base.Writer.WriteEndElement();
				base.Writer.FlushOutput();
				SendRequest(url.GetText(), 5, base.Writer.GetOutputData());
			}
			finally {
				verboseLogging = false;
				ResetAfterTransfer();
			}
		}
		/// <summary>
		/// This method writes the current data as a range of pages to an existing Page Blob.
		/// </summary>
		/// <param name="blobName">The name of the page blob.</param>
		/// <param name="writeOffset">Long value representing the offset in bytes; a multiple of 512.</param>
		public void WritePages(string blobName, long writeOffset)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "PageBlob must be specified when calling this method.", true);
			if (writeOffset < 0 || writeOffset % PageSize != 0) {
				throw new PgpException(202, "WriteOffset must be greater than or equal to 0, and a multiple of 512.");
			}
			GetRequestUrl();
			long length = GetUploadLength(requestBody);
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "page");
			AddRequestHeader(PageWriteHeader, "update");
			// The range end is inclusive and follows the data length, for example 1024 bytes at
			// offset 512 give bytes=512-1535. The data length itself is not checked against the
			// 512-byte page size here.
			ContentHeaders.Format("bytes=%lld-%lld", new object [] {writeOffset, writeOffset + length - 1});
			AddRequestHeader("x-ms-range", ContentHeaders.GetText());
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			UploadData(url.GetText(), false);
		}
		/// <summary>
		/// This method sends a custom request to the container or blob.
		/// </summary>
		/// <param name="httpMethod">GET, HEAD, POST, PUT, or DELETE.</param>
		/// <param name="blobName">The name of the blob, or an empty string for the container.</param>
		/// <param name="requestData">The data to send with the request.</param>
		public void SendFormatted(string httpMethod, string blobName, string requestData)
		{
			if (container.GetLength() == 0 && ((SecurityProvider)this).GetLength(blobName) > 0) {
				throw new PgpException(202, "The Container property must be set if Blob is non-empty.");
			}
			// The code numbers accepted here are the ones the other methods send with: 1 for GET,
			// 3 for HEAD, 5 for PUT and 6 for DELETE. 2 is taken to be POST, going by the error
			// message below.
			int method = ParseHttpAction(httpMethod, 1);
			switch (method) {
				case 1:
				case 3:
				case 2:
				case 5:
				case 6:
					break;
				default:
					throw new PgpException(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
			}
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			if (((SecurityProvider)this).GetLength(blobName) > 0) {
				AddResponseHeaderIfSet(SnapshotParam, snapshot.GetText());
			}
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			StartTransferInternal(false, -1, false);
			SendRequestInternal(url.GetText(), method, requestData, false);
			FinishTransfer(requestBody, false);
			// Non-empty response bodies are kept as text and handed to HandleResponseBody.
			if (base.IsLegacyPlatformSecurity()) {
				TextBuffer response = new TextBuffer();
				ReadResponseText(response);
				HandleResponseBody(response);
			}
		}
		/// <summary>
		/// This method sets the public access level and the signed identifiers of the container's access policy.
		/// </summary>
		/// <param name="publicAccess">0 - private, 1 - blob level access, 2 - container level access.</param>
		public void SetContainerAcl(int publicAccess)
		{
			RequireContainer();
			if (publicAccess < 0 || publicAccess > 2) {
				throw new PgpException(202, "PublicAccess must be 0, 1, or 2.");
			}
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), "", url);
			AddResponseHeader(ResourceTypeName, ResourceContainer);
			AddResponseHeader("comp", "acl");
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			// Private access (0) sends no header, which the service treats as removing public
			// access.
			if (publicAccess > 0) {
				AddRequestHeader("x-ms-blob-public-access", publicAccess == 1 ? PublicAccessBlob : ResourceContainer);
			}
			InitializeWriter();
			base.Writer.WriteStartElement("SignedIdentifiers", "");
			SignedIdentifierEntry entry;
			// Every stored identifier is written out; the request replaces the container's whole
			// policy set, so an empty list removes all policies.
			for (int index = 0; index < signedIdentifiers.GetCount(); index++) {
				entry = (SignedIdentifierEntry)signedIdentifiers.Get(index); 
				base.Writer.WriteStartElement("SignedIdentifier", "");
				JoinPath("Id", entry.GetId());
				base.Writer.WriteStartElement("AccessPolicy", "");
				JoinPath("Start", entry.GetStart());
				JoinPath("Expiry", entry.GetExpiry());
				JoinPath("Permission", entry.GetPermission());
				base.Writer.WriteEndElement();
				base.Writer.WriteEndElement();
			}
			base.Writer.WriteEndElement();
			base.Writer.FlushOutput();
			SendRequest(url.GetText(), 5, base.Writer.GetOutputData());
		}
		/// <summary>
		/// This method restores a soft-deleted blob during the delete retention period.
		/// </summary>
		/// <param name="blobName">The name of the blob to restore.</param>
		public void UndeleteBlob(string blobName)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "Blob must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "undelete");
			SendRequest(url.GetText(), 5, "");
		}
		/// <summary>
		/// This method sets the properties of the blob from the matching item of the blob collection.
		/// Only non-empty values are sent to the server.
		/// </summary>
		/// <param name="blobName">The name of the blob to set blob properties for.</param>
		public void SetBlobProperties(string blobName)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "Blob must be specified when calling this method.", true);
			// Only a base-blob entry (no snapshot) with the exact same name supplies the values.
			RecordState blob = FindBlob(blobName);
			if (blob == null) {
				TextBuffer message = new TextBuffer();
				message.SetText("Could not find an item in the Blob");
				message.Add("s collection property");
				message.Add(" with the specified blob name.");
				throw new PgpException(604, message.GetText());
			}
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "properties");
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			AddRequestHeaderIfValid("x-ms-blob-cache-control", blob.GetTag());
			AddRequestHeaderIfValid("x-ms-blob-content-disposition", blob.GetSource());
			AddRequestHeaderIfValid("x-ms-blob-content-encoding", blob.GetTarget());
			AddRequestHeaderIfValid("x-ms-blob-content-language", blob.GetNote());
			AddRequestHeaderIfValid("x-ms-blob-content-md5", blob.GetAlias());
			AddRequestHeaderIfValid("x-ms-blob-content-type", blob.GetLabel());
			SendRequest(url.GetText(), 5, "");
		}
		/// <summary>
		/// This method sets the metadata of the container (when the blob name is empty) or of a blob.
		/// </summary>
		/// <param name="blobName">The name of the blob, or an empty string for the container.</param>
		public void SetContainerMetadata(string blobName)
		{
			RequireContainer();
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			// restype=container is added only when no blob name is given, so the same method sets
			// container or blob metadata.
			AddResponseHeaderIf(((SecurityProvider)this).GetLength(blobName) == 0, ResourceTypeName, ResourceContainer);
			AddResponseHeader("comp", "metadata");
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			SendMetadataHeaders(metadata);
			SendRequest(url.GetText(), 5, "");
		}
		/// <summary>
		/// This method sets information on a page blob.
		/// </summary>
		/// <param name="blobName">The name of the page blob.</param>
		/// <param name="newSize">Long value that indicates the new size of the page blob. If you specify -1, the value will 
		/// not be updated.</param>
		/// <param name="sequenceNumAction">An integer value that indicates how the server should handle the x-ms-blob-sequence-number header: 0 -  Do not change the value of the header; 1 -  
		/// Increment the value by 1; 2 -  Update the value to the value specified by the newSequenceNum parameter; 3 - Set the value to the greater value between the previous value and the value specified by the newSequenceNum parameter.</param>
		/// <param name="newSequenceNum">Long value containing a user-controlled, sequential value associated with the page blob. Specify 0 if this
		/// parameter is not used.</param>
		public void SetPageProperties(string blobName, long newSize, int sequenceNumAction, long newSequenceNum)
		{
			RequireContainer();
			CheckNotEmptyOrThrow(blobName, "PageBlob must be specified when calling this method.", true);
			if (newSize != -1) {
				if (newSize < 0 || newSize % PageSize != 0) {
					throw new PgpException(202, "NewSize must be -1, or a value that is greater than or equal to 0 and a multiple of 512.");
				}
			}
			if (sequenceNumAction < 0 || sequenceNumAction > 3) {
				throw new PgpException(202, "SequenceNumAction must be 0, 1, 2, or 3.");
			}
			// Actions 2 (update) and 3 (max) need a non-negative sequence number to send.
			if (sequenceNumAction >= 2 && newSequenceNum < 0) {
				throw new PgpException(202, "When SequenceNumAction is 2 or 3, NewSequenceNum must be a value in the range 0 to 2^63 - 1.");
			}
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "properties");
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			AddRequestHeaderIfValid("If-Match", ifMatch.GetText());
			if (newSize != -1) {	
				AddRequestLongHeader(BlobContentLengthHeader, newSize);
			}
			if (sequenceNumAction != 0) {
				GetSequenceActionName(sequenceNumAction, ContentHeaders);
				AddRequestHeader("x-ms-sequence-number-action", ContentHeaders.GetText());
				if (sequenceNumAction >= 2) {
					AddRequestLongHeader("x-ms-blob-sequence-number", newSequenceNum);
				}
			}
			SendRequest(url.GetText(), 5, "");
		}
		private void SendMetadataHeaders(ObjectList entries)
		{
			HeaderEntry entry;
			TextBuffer name = new TextBuffer();
			for (int index = 0; index < entries.GetCount(); index++) {
				entry = (HeaderEntry)entries.Get(index);
				name.SetText(entry.GetName());
				// Names that already carry the x-ms-meta- prefix are used as they are, so they are
				// not prefixed twice.
				if (!name.StartsWith("x-ms-meta-")) {
					name.SetText("x-ms-meta-");
					name.Add(entry.GetName());
				}
				AddRequestHeader(name.GetText(), entry.GetValue());
			}
		}
		/// <summary>
		/// This method loads the target URL with a properly formatted URL representing the blob.
		/// </summary>
		/// <param name="containerName">The name of the container. If it is empty, only the storage endpoint path is set.</param>
		/// <param name="blobName">The name of the blob to load into the URL. If you specify a blank string,
		/// only the container path is set.</param>
		/// <param name="url">Receives the URL.</param>
		private void BuildUrl(string containerName, string blobName, TextBuffer url)
		{
			if (account.GetLength() == 0) {
				throw new PgpException(603, "Account must be set.");
			}
			url.SetText(useHttps ? "https://" : "http://");
			url.Add(account.GetText());
			url.Add(".blob");
			url.Add(endpoint.GetText());
			url.Append('/');
			if (((SecurityProvider)this).GetLength(containerName) > 0) {
				url.Add(containerName);
				if (((SecurityProvider)this).GetLength(blobName) > 0) {
					url.Append('/');
					SharedKeySigner.AppendBlobPath(blobName, url);
				}
			}
			AppendSharedAccessSignature(url);
		}
		private void ParseBlockListString(string text)
		{
			if (((SecurityProvider)this).GetLength(text) == 0) {
				return;
			}
			ValueStack items = new ValueStack();
			// Items are split on BlockListStringSeparator; an empty string leaves the current
			// block list untouched.
			ParseValuesInternal(text, blockListSeparator.GetText(), items, false, false, true);
			if (items.Count() == 0) {
				throw new PgpException(202, "Malformed block list string.");
			}
			// Cleared only after parsing succeeds, so a list with no items leaves the old block
			// list in place. A bad item found in the loop still leaves the list partly rebuilt.
			blockList.Clear();
			for (int index = 0; index < items.Count(); index++) {
				string item = items.ItemAsText(index);
				int blockListType;
				if (CompareOrdinalLength("C:", item, 2) == 0) {
					blockListType = BlockListCommitted;
				} else if (CompareOrdinalLength("U:", item, 2) == 0) {
					blockListType = BlockListUncommitted;
				} else if (CompareOrdinalLength("L:", item, 2) == 0) {
					blockListType = BlockListLatest;
				} else {
					throw new PgpException(202, "Malformed block list string; each item must begin with \"C:\", \"U:\", or \"L:\".");
				}
				if (((SecurityProvider)this).GetLength(item) <= 2) {
					throw new PgpException(202, "Malformed block string; each item must include a block Id.");
				}
				SendEncoded(item.Substring(2), blockListType);
			}
		}
		private RecordState FindBlob(string blobName)
		{
			RecordState blob;
			for (int index = 0; index < blobs.GetCount(); index++) {
				blob = (RecordState)blobs.Get(index);
				if (((SecurityProvider)this).GetLength(blob.GetVersion()) == 0 && CompareOrdinal(blobName, blob.GetReference()) == 0) {
					return blob;
				}
			}
			return null;
		}
		private string FormatDate(string value, string format, TextBuffer outputFormat)
		{
			// Without an output format, the server's RFC 1123 date string is returned unchanged.
			if (outputFormat.GetLength() == 0 || value.Length == 0) {
				return value;
			}
			SyndicationDate date = new SyndicationDate(value, format);
			return date.Format(outputFormat.GetText());
		} 
		protected internal void GetBlobProperties(string blobName, string snapshotTime, RecordState blob)
		{
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeaderIfSet(SnapshotParam, snapshotTime);
			SendRequest(url.GetText(), 3, "");
			ReadBlobProperties(blobName, snapshotTime, blob);
		}
		int ParseBlobType(string name)
		{
			if (CompareOrdinal(name, AppendBlobType) == 0) {
				return BlobTypeAppend;
			}
			if (CompareOrdinal(name, PageBlobType) == 0) {
				return BlobTypePage;
			}
			// Any unknown or missing type is treated as a block blob.
			return BlobTypeBlock;
		}
		void GetBlobTypeName(int blobType, TextBuffer name)
		{
			if (blobType == BlobTypePage) {
				name.SetText(PageBlobType);
			} else if (blobType == BlobTypeAppend) {
				name.SetText(AppendBlobType);
			} else  {
				name.SetText(BlockBlobType);
			}
		}
		/// <summary>
		/// Query values use lower case and "all"; the XML body uses capitalised names and "Latest".
		/// </summary>
		void GetBlockListTypeName(int blockListType, bool forQuery, TextBuffer name)
		{
			if (blockListType == BlockListUncommitted) {
				name.SetText(forQuery ? "uncommitted" : "Uncommitted");
			} else if (blockListType == BlockListLatest) {
				name.SetText(forQuery ? "all" : "Latest");
			} else {
				name.SetText(forQuery ? "committed" : "Committed");
			}
		}
		void GetLeaseActionName(int leaseAction, TextBuffer name)
		{
			if (leaseAction == LeaseActionBreak) {
				name.SetText(LeaseActionBreakName);
			} else if (leaseAction == LeaseActionRelease) {
				name.SetText(LeaseActionReleaseName);
			} else if (leaseAction == LeaseActionChange) {
				name.SetText(LeaseActionChangeName);
			} else if (leaseAction == LeaseActionRenew) {
				name.SetText(LeaseActionRenewName);
			} else {
				name.SetText(LeaseActionAcquireName);
			}
		}
		int ParseLeaseState(string name)
		{
			if (CompareOrdinal(name, LeaseStateBrokenName) == 0) {
				return LeaseStateBroken;
			}
			if (CompareOrdinal(name, LeaseStateBreakingName) == 0) {
				return LeaseStateBreaking;
			}
			if (CompareOrdinal(name, LeaseStateExpiredName) == 0) {
				return LeaseStateExpired;
			}
			if (CompareOrdinal(name, LeaseStateLeasedName) == 0) {
				return LeaseStateLeased;
			}
			// An unrecognised or missing state counts as available.
			return LeaseStateAvailable;
		}
		int ParsePublicAccess(string name)
		{
			if (CompareOrdinal(name, ResourceContainer) == 0) {
				return 2;
			}
			if (CompareOrdinal(name, PublicAccessBlob) == 0) {
				return 1;
			}
			return 0;
		}
		void GetSequenceActionName(int action, TextBuffer name)
		{
			if (action == 3) {
				name.SetText("max");
			} else if (action == 2) {
				name.SetText("update");
			} else if (action == 1) {
				name.SetText("increment");
			} else {
				name.Clear();
			}
		}
		void ReadSignedIdentifiers()
		{
			if (PathIsValid(SignedIdentifiersPath)) {
				// XML indexes are 1-based.
				for (int count = Address(), index = 1; index <= count; index++) {
					SignedIdentifierEntry entry = new SignedIdentifierEntry();
					AppendIndexedPath(SignedIdentifiersPath, index, "/Id");
					entry.SetId(base.GetCharsetModeValue());
					if (IndexedPathIsValid(SignedIdentifiersPath, index, "/AccessPolicy/Expiry")) {
						entry.SetExpiry(base.GetCharsetModeValue());
					}
					if (IndexedPathIsValid(SignedIdentifiersPath, index, "/AccessPolicy/Permission")) {
						entry.SetPermission(base.GetCharsetModeValue());
					}
					if (IndexedPathIsValid(SignedIdentifiersPath, index, "/AccessPolicy/Start")) {
						entry.SetStart(base.GetCharsetModeValue());
					}
					signedIdentifiers.Add(entry);
				}
			}
		}
		void ReadBlobProperties(string blobName, string snapshotTime, RecordState blob)
		{
			blob.Reset();
			blob.SetName(GetHeaderValue("x-ms-access-tier"));
			blob.SetDescription(GetHeaderValue("x-ms-access-tier-change-time"));
			blob.SetIsActive(((SecurityProvider)this).CompareIgnoreCase("true", GetHeaderValue("x-ms-access-tier-inferred")) == 0);
			blob.SetCategory(GetHeaderValue("x-ms-archive-status"));
			blob.SetTag(GetHeaderValue("Cache-Control"));
			blob.SetOwner(container.GetText());
			blob.SetSource(GetHeaderValue("Content-Disposition"));
			blob.SetTarget(GetHeaderValue("Content-Encoding"));
			blob.SetNote(GetHeaderValue("Content-Language"));
			blob.SetLength(((SecurityProvider)this).ParseLong(GetHeaderValue("Content-Length")));
			blob.SetAlias(GetHeaderValue("Content-MD5"));
			blob.SetLabel(GetHeaderValue("Content-Type"));
			blob.SetExtra(GetHeaderValue("x-ms-creation-time"));
			blob.SetComment(GetHeaderValue("ETag"));
			// Header values are compared without regard to case, while the listing XML below is
			// compared exactly.
			blob.SetIsLocked(((SecurityProvider)this).CompareIgnoreCase("locked", GetHeaderValue("x-ms-lease-status")) == 0);
			blob.SetIsHidden(((SecurityProvider)this).CompareIgnoreCase("infinite", GetHeaderValue("x-ms-lease-duration")) == 0);
			blob.SetPriority(ParseLeaseState(GetHeaderValue("x-ms-lease-state")));
			blob.SetCode(FormatDate(GetHeaderValue("Last-Modified"), LastModifiedFormat, dateFormat));
			blob.SetReference(blobName);
			blob.SetVersion(snapshotTime);
			blob.SetWeight(ParseBlobType(GetHeaderValue("x-ms-blob-type")));
			// Only page blobs carry a sequence number.
			if (blob.GetWeight() == BlobTypePage) {
				blob.SetTimestamp(((SecurityProvider)this).ParseLong(GetHeaderValue("x-ms-blob-sequence-number")));
			}
		}
		void ReadBlobList()
		{
			TextBuffer containerName = new TextBuffer();
			// The container name from the reply is preferred; the current setting is used only
			// when the reply lacks it.
			if (!ParseValueString("/EnumerationResults", "ContainerName", containerName)) {
				containerName.Assign(container);
			}
			SetPath2(BlobsPath); 
			int count = Address();
			TextBuffer path = new TextBuffer();
			for (int index = 1; index <= count; index++) {
				AppendIndex(BlobsPath, index);
				// Children of Blobs are Blob or BlobPrefix; the prefixes appear only when a
				// delimiter is set.
				if (CompareOrdinal("Blob", GetState()) == 0) {
					path.SetText(base.UpdateDelayClock());
					RecordState blob = new RecordState();
					blob.SetOwner(containerName.GetText());
					if (PathPartsAreValid(path.GetText(), "/Properties/AccessTier")) {
						blob.SetName(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/AccessTierChangeTime")) {
						blob.SetDescription(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/AccessTierInferred")) {
						blob.SetIsActive(IsTrue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/ArchiveStatus")) {
						blob.SetCategory(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Cache-Control")) {
						blob.SetTag(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Content-Disposition")) {
						blob.SetSource(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Content-Encoding")) {
						blob.SetTarget(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Content-Language")) {
						blob.SetNote(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Content-Length")) {
						blob.SetLength(EvaluateLong());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Content-MD5")) {
						blob.SetAlias(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Content-Type")) {
						blob.SetLabel(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Creation-Time")) {
						blob.SetExtra(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Etag")) {
						blob.SetComment(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/LeaseStatus")) {
						blob.SetIsLocked(CompareOrdinal("locked", base.GetCharsetModeValue()) == 0);
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/LeaseDuration")) {
						blob.SetIsHidden(CompareOrdinal("infinite", base.GetCharsetModeValue()) == 0);
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/LeaseState")) {
						blob.SetPriority(ParseLeaseState(base.GetCharsetModeValue()));
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/RemainingRetentionDays")) {
						blob.SetIndex(EvaluateInt());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/Last-Modified")) {
						blob.SetCode(FormatDate(base.GetCharsetModeValue(), LastModifiedFormat, dateFormat));
					}
					if (PathPartsAreValid(path.GetText(), "/Name")) {
						blob.SetReference(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/x-ms-blob-sequence-number")) {
						blob.SetTimestamp(EvaluateLong());
					}
					if (PathPartsAreValid(path.GetText(), "/Snapshot")) {
						blob.SetVersion(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Deleted")) {
						blob.SetIsDeleted(IsTrue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/DeletedTime")) {
						blob.SetSignature(base.GetCharsetModeValue());
					}
					if (PathPartsAreValid(path.GetText(), "/Properties/BlobType")) {
						blob.SetWeight(ParseBlobType(base.GetCharsetModeValue()));
					}
					blobs.Add(blob);
					OnSessionStarted(blob.GetReference(), blob.GetOwner(), blob.GetWeight(), blob.GetVersion(), blob.GetLength(), blob.GetLabel(), blob.GetExtra(), blob.GetCode(), blob.GetComment(), blob.GetIsDeleted(), blob.GetIsLocked(), blob.GetPriority());
					if (listWithMetadata && PathPartsAreValid(path.GetText(), "/Metadata") && Address() > 0) {
						path.SetText(base.UpdateDelayClock());
						for (int metaCount = Address(), metaIndex = 1; metaIndex <= metaCount; metaIndex++) {
							AppendIndex(path.GetText(), metaIndex);
							// Metadata the service could not represent is reported as
							// x-ms-invalid-name and skipped.
							if (CompareOrdinal("x-ms-invalid-name", GetState()) != 0) {
								OnCertificateReceived(blob.GetOwner(), blob.GetReference(), blob.GetVersion(), GetState(), base.GetCharsetModeValue());
							}
						}
					}
				} else if (CompareOrdinal("BlobPrefix", GetState()) == 0) {
					AppendIndexedPath(BlobsPath, index, "/Name");
					if (storePrefixList) {
						prefixes.PushString(base.GetCharsetModeValue());
					}
					OnMessage(base.GetCharsetModeValue());
				}
			}
		}
		void ReadBlockList()
		{
			// Committed blocks come first, then uncommitted, each tagged with its list type.
			blockList.Clear();
			ReadBlocks(CommittedBlocksPath, BlockListCommitted);
			ReadBlocks(UncommittedBlocksPath, BlockListUncommitted);
		}
		void ReadBlocks(string path, int blockListType)
		{
			if (PathIsValid(path)) {
				for (int count = Address(), index = 1; index <= count; index++) { 
					LabeledValue block = new LabeledValue();
					AppendIndexedPath(path, index, "/Name");
					// Ids are decoded back from base64 when EncodeBlockIds is on, so callers see
					// the ids they supplied.
					if (encodeBlockIds) {
							ContentHeaders.SetText(base.GetCharsetModeValue());
							ContentHeaders.DecodeBase64();
							block.SetLabel(ContentHeaders.GetText());
					} else {
							block.SetLabel(base.GetCharsetModeValue());
					}
					AppendIndexedPath(path, index, "/Size");
					block.SetId(EvaluateInt());
					block.SetRank(blockListType);
					blockList.Add(block);
					OnDataReceived(block.GetLabel(), block.GetRank(), block.GetId());
				}
			}
		}
		void ReadContainerProperties(string containerName, OptionsRecord info)
		{
			info.Reset();
			info.SetTitle(GetHeaderValue("ETag"));
			info.SetIsEnabled(((SecurityProvider)this).CompareIgnoreCase("true", GetHeaderValue("x-ms-has-immutability-policy")) == 0);
			info.SetVisible(((SecurityProvider)this).CompareIgnoreCase("true", GetHeaderValue("x-ms-has-legal-hold")) == 0);
			info.SetLocked(((SecurityProvider)this).CompareIgnoreCase("locked", GetHeaderValue("x-ms-lease-status")) == 0);
			info.SetArchived(((SecurityProvider)this).CompareIgnoreCase("infinite", GetHeaderValue("x-ms-lease-duration")) == 0);
			info.SetLevel(ParseLeaseState(GetHeaderValue("x-ms-lease-state")));
			info.SetSummary(FormatDate(GetHeaderValue("Last-Modified"), LastModifiedFormat, dateFormat));
			info.SetNotes(containerName);
			info.SetCount(ParsePublicAccess(GetHeaderValue("x-ms-blob-public-access")));
		}
		void ReadContainerList()
		{
			SetPath2(ContainersPath);
			int count = Address();
			TextBuffer path = new TextBuffer();
			for (int index = 1; index <= count; index++) {
				AppendIndex(ContainersPath, index);
				path.SetText(base.UpdateDelayClock());
				OptionsRecord info = new OptionsRecord();
				if (PathPartsAreValid(path.GetText(), "/Properties/Etag")) {
					info.SetTitle(base.GetCharsetModeValue());
				}
				if (PathPartsAreValid(path.GetText(), "/Properties/HasImmutabilityPolicy")) {
					info.SetIsEnabled(IsTrue());
				}
				if (PathPartsAreValid(path.GetText(), "/Properties/HasLegalHold")) {
					info.SetVisible(IsTrue());
				}
				if (PathPartsAreValid(path.GetText(), "/Properties/LeaseStatus")) {
					info.SetLocked(CompareOrdinal("locked", base.GetCharsetModeValue()) == 0);
				}
				if (PathPartsAreValid(path.GetText(), "/Properties/LeaseDuration")) {
					info.SetArchived(CompareOrdinal("infinite", base.GetCharsetModeValue()) == 0);
				}
				if (PathPartsAreValid(path.GetText(), "/Properties/LeaseState")) {
					info.SetLevel(ParseLeaseState(base.GetCharsetModeValue()));
				}
				if (PathPartsAreValid(path.GetText(), "/Properties/Last-Modified")) {
					info.SetSummary(FormatDate(base.GetCharsetModeValue(), LastModifiedFormat, dateFormat));
				}
				if (PathPartsAreValid(path.GetText(), "/Name")) {
					info.SetNotes(base.GetCharsetModeValue());
				}
				if (PathPartsAreValid(path.GetText(), "/Properties/PublicAccess")) {
					info.SetCount(ParsePublicAccess(base.GetCharsetModeValue()));
				}
				containers.Add(info);
				OnAuthenticated(info.GetNotes(), info.GetSummary(), info.GetTitle(), info.GetLocked(), info.GetLevel());
				if (listWithMetadata && PathPartsAreValid(path.GetText(), "/Metadata") && Address() > 0) {
					path.SetText(base.UpdateDelayClock());
					for (int metaCount = Address(), metaIndex = 1; metaIndex <= metaCount; metaIndex++) {
						AppendIndex(path.GetText(), metaIndex);
						if (CompareOrdinal("x-ms-invalid-name", GetState()) != 0) {
							OnCertificateReceived(info.GetNotes(), "", "", GetState(), base.GetCharsetModeValue());
						}
					}
				}
			}
		}
		void ReadCopyStatus()
		{
			copyId.SetText(GetHeaderValue("x-ms-copy-id"));
			copyProgress.SetText(GetHeaderValue("x-ms-copy-progress"));
			copyStatus.SetText(GetHeaderValue("x-ms-copy-status"));
			copyStatusDescription.SetText(GetHeaderValue("x-ms-copy-status-description"));
		}
		void ReadMetadataHeaders(ObjectList entries)
		{
			TextBuffer name = new TextBuffer(); 
			ObjectList headers = GetRequestHeaders();
			for (int index = 0; index < headers.GetCount(); index++) {
				TextAccumulator header = (TextAccumulator)headers.Get(index);
				name.SetText(header.GetPrefix());
				if (name.StartsWith("x-ms-meta-")) {
					// Removes the 10-character "x-ms-meta-" prefix, so only the bare name is
					// stored.
					name.RemoveStart(10);
					HeaderEntry entry = new HeaderEntry();
					entry.SetName(name.GetText());
					entry.SetValue(header.GetContent());
					entries.Add(entry);
				}
			}
		}
		void ReadPageRanges()
		{
			pageRanges.Clear();
			SetPath2(PageListPath);
			for (int count = Address(), index = 1; index <= count; index++) {
				CursorState range = new CursorState();
				AppendIndex(PageListPath, index);
				// Page lists mix PageRange and ClearRange elements; the flag marks cleared ranges.
				range.SetActive(CompareOrdinal("ClearRange", GetState()) == 0);
				AppendIndexedPath(PageListPath, index, "/Start");
				range.SetPosition(EvaluateLong());
				AppendIndexedPath(PageListPath, index, "/End");
				range.SetSpan(EvaluateLong());
				pageRanges.Add(range);
			}
		}
		void PutBlock(string blobName, string blockId, TextBuffer sentId, ByteBuffer3 data)
		{
			TextBuffer url = new TextBuffer();
			BuildUrl(container.GetText(), blobName, url);
			AddResponseHeader("comp", "block");
			sentId.Clear();
			if (encodeBlockIds) {
				// The id is encoded to base64 when EncodeBlockIds is on. The service wants every
				// block id in a blob to be the same length, so ids of uneven length can be
				// rejected.
				sentId.AppendFirstCharsBase64(blockId, ((SecurityProvider)this).GetLength(blockId));
			} else {
				sentId.SetText(blockId);
			}
			AddResponseHeader("blockid", sentId.GetText());
			AddRequestHeaderIfValid(LeaseIdHeader, leaseId.GetText());
			if (data != null) {
				SendBytes(url.GetText(), 5, data.GetBytes(), data.GetLength(), false);
			} else {
				UploadData(url.GetText(), false);
			}
			// The raw id is recorded, not the encoded one, because CommitBlocks encodes it again.
			if (autoAddBlocks) {
				SendEncoded(blockId, BlockListUncommitted);
			}
		}
		void UploadData(string url, bool allowEncryption)
		{
			GetRequestUrl();
			TextBuffer tempFile = new TextBuffer();
			bool usedTempFile = false;
			long length = GetUploadLength(requestBody);
			if (allowEncryption) {
				if (length > 0 || downloadTarget != null) {
					if (HasEncryptionInput()) {
						GetTempPathFile(tempFile);
						EncryptOrDecrypt(tempFile.GetText(), true, requestBody, downloadTarget);
						usedTempFile = true;
						length = GetRemoteFileSize(tempFile.GetText());
					}
				}
			}
			// The data is sent from memory unless the upload comes from a stream or a temporary
			// encrypted file.
			bool sendFromMemory = TryDeleteRemote(tempFile.GetText());
			try {
				EnterProgress(length);
				if (sendFromMemory) {
					SendBytes(url, 5, requestBody.GetBytes(), requestBody.GetLength(), false);
					return;
				}
				signer.SetContentLength(length);
				SendRequest(url, 5, "");
			} finally {
				GetRequestRecordingText();
				if (usedTempFile) {
					DeleteLocalFile(tempFile.GetText());
				}
			}
		}
		/// <summary>
		/// Stages the data as blocks through OnChunkTransferred, then commits them. StartByte
		/// carries the resume point, so an interrupted upload continues where it stopped.
		/// </summary>
		void UploadInBlocks(string blobName, long length)
		{
			TextBuffer tempFile = new TextBuffer();
			bool usedTempFile = false;
			bool savedSendMetadata = sendMetadataOnPutBlockList;
			try {
				verboseLogging = true;
				GetEncodeUrl();
				if (StartByte < length) {
					// Only a fresh upload clears the block list; a resumed one keeps the blocks
					// already staged.
					if (StartByte == 0) {
						blockList.Clear();
					}
					if (length > 0 || downloadTarget != null) {
						if (HasEncryptionInput()) {
							GetTempPathFile(tempFile);
							EncryptOrDecrypt(tempFile.GetText(), true, requestBody, downloadTarget);
							usedTempFile = true;
							length = GetRemoteFileSize(tempFile.GetText());
						}
					}
					blockUploadBlob.SetText(blobName);
					ProcessTransfer(length, requestBody, tempFile.GetText());
				}
				// The commit sends the metadata chosen by SendMetadata, and the caller's
				// SendMetadataOnPutBlockList is put back afterwards.
				sendMetadataOnPutBlockList = sendMetadata;
				CommitBlocks(blobName, "");
				// StartByte returns to 0 only after a successful commit, so a failure leaves the
				// resume point in place.
				StartByte = 0;
			}
			finally {
				sendMetadataOnPutBlockList = savedSendMetadata;
				verboseLogging = false;
				blockUploadBlob.Clear();
				if (usedTempFile) {
					DeleteLocalFile(tempFile.GetText());
				}
				ResetAfterTransfer();
			}
		}
		void RequireContainer()
		{
			if (container.GetLength() == 0) {
				throw new PgpException(604, "The Container property must be set before calling this method.");
			}
		}
		/// <summary>
		/// Writes a new block id: the UTC time in ticks as 19 digits, kept strictly increasing, so
		/// the ids of one blob never repeat (also across a resumed upload) and all have the same
		/// length.
		/// </summary>
		void WriteDate(TextBuffer blockId)
		{
			long now = DateTime.UtcNow.Ticks;
			if (now <= lastBlockTime) {
				now = lastBlockTime + 1;
			}
			lastBlockTime = now;
			blockId.SetText(now.ToString("D19", System.Globalization.CultureInfo.InvariantCulture));
		}
		protected internal override void OnChunkTransferred(ByteBuffer3 chunk, long position)
		{
			// Chunk uploads always auto-add and encode ids; the generated ids are then listed and
			// committed in order. The user settings are put back afterwards.
			bool savedAutoAddBlocks = autoAddBlocks;
			bool savedEncodeBlockIds = encodeBlockIds;
			autoAddBlocks = encodeBlockIds = true;
			try {
				TextBuffer blockId = new TextBuffer();
				WriteDate(blockId);
				PutBlock(blockUploadBlob.GetText(), blockId.GetText(), ContentHeaders, chunk);
				StartByte += chunk.GetLength();
			} finally {
				autoAddBlocks = savedAutoAddBlocks;
				encodeBlockIds = savedEncodeBlockIds;
			}
		}
		void AddQueryParameters(bool skipExisting)
		{
			SortKey parameter;
			for (int index = 0; index < queryParameters.GetCount(); index++) {
				parameter = (SortKey)queryParameters.Get(index);
				if (!skipExisting || !HasHeader(ResponseHeaders, parameter.GetKeyPart())) {
					AddResponseHeader(parameter.GetKeyPart(), parameter.GetValuePart());
				}
			}
		}
		/// <summary>
		/// Any leading "?" in the SAS is dropped, and it is joined with '&amp;' when the URL
		/// already has a query.
		/// </summary>
		void AppendSharedAccessSignature(TextBuffer url)
		{
			if (((SecurityProvider)this).GetLength(GetSharedAccessSignature()) > 0) {
				TextBuffer signature = new TextBuffer();
				signature.SetText(GetSharedAccessSignature());
				int position = signature.IndexOf('?');
				if (position > -1) {
					signature.RemoveStart(position + 1);
				}
				position = url.IndexOf('?');
				if (position == -1) {
					url.Add("?");
				} else {
					url.Add("&");
				}
				url.Add(signature.GetText());
			}
		}
		/// <summary>
		/// Moves any query already in the URL into the parameter list, then rebuilds the query from
		/// that list with every name and value escaped.
		/// </summary>
		void BuildSignedUrl(string url, TextBuffer result)
		{
			result.SetText(url);
			result.Trim();
			int queryStart = result.IndexOf('?');
			if (queryStart > -1) {
				ValueStack pairs = new ValueStack();
				ParseValues(result.Substring(queryStart + 1), "&", pairs);
				result.KeepRange(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for (int index = 0; index < pairs.Count(); index++) {
					name.SetText(pairs.ItemAsText(index));
					int equals = name.IndexOf('=');
					// A pair with no '=' or ending in '=' is kept with an empty value. A pair
					// starting with '=' is skipped.
					if (equals < 0) {
						value.Clear();
					} else if (equals <= 0) {
						continue;
					} else {
						value.SetText(name.Substring(equals + 1));
						value.UrlDecode();
						name.KeepRange(0, equals);
					}
					AddResponseHeader(name.GetText(), value.GetText());
				}
			}
			SortKey parameter;
			for (int index = 0; index < ResponseHeaders.GetCount(); index++) {
				parameter = (SortKey)ResponseHeaders.Get(index);
				result.Append(index > 0 ? '&' : '?');
				result.AppendEncoded(parameter.GetKeyPart());
				result.Append('=');
				result.AppendEncoded(parameter.GetValuePart());
			}
		}
		void AddStandardHeaders()
		{
			TextBuffer line = new TextBuffer();
			AddRequestHeader("x-ms-version", apiVersion.GetText());
			StringTokenizer tokens = new StringTokenizer();
			SortKey header = null;
			// Lines without a colon are continuation lines; they are joined to the previous header
			// with one space.
			tokens.Initialize(otherHeaders.GetText(), "\r\n");
			tokens.SetSkipDelimiters(true);
			while (tokens.HasMoreTokens()) {
				line.SetText(tokens.ReadNextToken());
				int colon = line.IndexOf(':');
				if (colon >= 0) {
					header = new SortKey();
					header.SetKeyPartWithIndex(line.GetText(), colon);
					line.RemoveStart(colon + 1);
					line.TrimEnd();
					header.SetValuePart(line.GetText());
					RequestHeaders2.Add(header);
				} else if (header != null) {
					line.TrimEnd();
					header.SetValueRaw(" ");
					header.SetValueRaw(line.GetText());
				}
			}
		}
		void Authorize(int httpMethod, string url)
		{
			// A supplied Authorization value replaces the SharedKey signature.
			if (authorization.GetLength() == 0) {
				TextBuffer method = new TextBuffer();
				TextBuffer signature = new TextBuffer();
				WriteHttpAction(httpMethod, method);
				signer.SetAccount(account.GetText(), accessKey.GetText());
				// The signature must be computed after every header and query parameter has been
				// added, so this call comes just before the headers are applied.
				signer.SignRequest(method.GetText(), url, ResponseHeaders, RequestHeaders2, signature);
				SetAuthorizationHeader(signature.GetText());
			} else {
				SetAuthorizationHeader(authorization.GetText());
			}
		}
		void ApplyRequestHeaders()
		{
			TextBuffer headers = new TextBuffer();
			SortKey header;
			for (int index = 0; index < RequestHeaders2.GetCount(); index++) {
				header = (SortKey)RequestHeaders2.Get(index);
				headers.Add(header.GetKeyPart());
				headers.Add(": ");
				headers.Add(header.GetValuePart());
				headers.Add("\r\n");
			}
			base.SetOtherHeaders(headers.GetText());
		}
		protected internal override void SendBytes(string requestUrl, int httpMethod, byte[] data, int length, bool option)
		{
			// A negative length means the whole array.
			if (length < 0) {
				length = data.Length;
			}
			try {
				TextBuffer url = new TextBuffer();
				// User query parameters go in without the skip check, so duplicates of names the
				// operation already set are possible.
				AddQueryParameters(false);
				BuildSignedUrl(requestUrl, url);
				AddStandardHeaders();
				if (length > 0) {
					signer.SetContentLength(length);
				}
				Authorize(httpMethod, url.GetText());
				ApplyRequestHeaders();
				base.SetUrl(url.GetText());
				SetPostDataRange(data, 0, length);
				ExecuteRequest(httpMethod, option);
			} finally {
				if (!verboseLogging) {
					GetEncodeUrl();
				}
				GetAllowCompression();
				ResetAfterTransfer();
			}
		}
		protected internal override void ResetAfterTransfer()
		{
			base.ResetAfterTransfer();
			SetAuthorizationHeader("");
			base.SetContentType("");
			base.SetOtherHeaders("");
			base.SetRangeSpec("");
		}
		protected internal override void OnRetry()
		{
			// Only replies that carry x-ms-error-code become exceptions here; AuthenticationFailed
			// maps to its own code.
			string errorCode = GetHeaderValue("x-ms-error-code");
			if (((SecurityProvider)this).GetLength(errorCode) <= 0) {
				return;
			}
			TextBuffer message = new TextBuffer();
			try {
				message.Format("Server Error [%s]: ", new object[] {errorCode});
				message.Add(GetStatusMessage(GetStatusLine()));
			} catch (Exception) { }
			if (message.GetLength() > 0) {
				if (message.Contains("AuthenticationFailed")) {
					throw new PgpException(603, message.GetText());
				}
				throw new PgpException(TransferBase.ServerError, message.GetText());
			}
		}
		protected internal override void HandleErrorBody(TextBuffer body)
		{
			TextBuffer message = new TextBuffer();
			InitializeNavigator();
			try {
				base.Navigator.SetInputData(body.GetText());
				base.Navigator.ParseInput();
				SetPath2("/Error/Code");
				message.Format("Server Error [%s]", new object[] {base.GetCharsetModeValue()});
				if (PathIsValid("/Error/Message")) {
					message.Add(": ");
					message.Add(base.GetCharsetModeValue());
				}
				if (PathIsValid("/Error/Reason")) {
					message.Add(" (Reason: ");
					message.Add(base.GetCharsetModeValue());
					message.Append(')');
				}
				if (PathIsValid("/Error/HeaderName")) {
					message.Add(" (HeaderName: ");
					message.Add(base.GetCharsetModeValue());
					message.Append(')');
				}
				if (PathIsValid("/Error/QueryParameterName")) {
					message.Add(" (QueryParameterName: ");
					message.Add(base.GetCharsetModeValue());
					message.Append(')');
				}
			} catch (Exception) {
				message.SetText("Unable to parse the response error from the received data.");
			}
			if (message.Contains("AuthenticationFailed")) {
				throw new PgpException(603, message.GetText());
			}
			throw new PgpException(TransferBase.ServerError, message.GetText());
		}
		/// <summary>
		/// The On* methods forward parser events to the owner when it implements IChannelReader.
		/// </summary>
		public void OnSessionStarted(string blobName, string user, int blobType, string snapshotTime, long size, string created, string modified, string owner, string group, bool isDirectory, bool isLink, int mode)
		{
				if (channelReader != null) {
						channelReader.OnSessionStarted(blobName, user, blobType, snapshotTime, size, created, modified, owner, group, isDirectory, isLink, mode);
				}
		}
		public void OnDataReceived(string name, int offset, int length)
		{
				if (channelReader != null) {
						channelReader.OnDataReceived(name, offset, length);
				}
		}
		public void OnAuthenticated(string user, string method, string message, bool accepted, int code)
		{
				if (channelReader != null) {
						channelReader.OnAuthenticated(user, method, message, accepted, code);
				}
		}
		public override void ReportBits(int code, int count, bool[] flags)
		{
				if (channelReader != null) {
						channelReader.ReportBits(code, count, flags);
				}
		}
		public void OnCertificateReceived(string subject, string issuer, string serial, string thumbprint, string encoded)
		{
				if (channelReader != null) {
						channelReader.OnCertificateReceived(subject, issuer, serial, thumbprint, encoded);
				}
		}
		public void OnMessage(string text)
		{
				if (channelReader != null) {
						channelReader.OnMessage(text);
				}
		}
	}
}
