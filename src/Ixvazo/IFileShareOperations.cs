using System;
using System.IO;


namespace Ixvazo
{
	/// <summary>
	/// The carrier class for Azure File storage access
	/// </summary>
	internal class IFileShareOperations : XmlNavigatorBase,IChannelWriter,IDataWriter,IBaseWriter2
	{
		// Internal constants
		private const string ApiVersion = "2018-03-28";		// The file service version
		
		// Internal constants
		private const string DefaultEndpoint = ".core.windows.net";		// File host domain name
		/// <summary>
		/// Each upload fragment is at most this many bytes (4 MiB); ClearSettings restores
		/// FragmentSize to it on every reset.
		/// </summary>
		private const int MaxFragmentSize = 4194304;		// The maximum file fragment size
		
		// Internal parameter names
		private const string ContentLengthHeader = "x-ms-content-length";
		private const string WriteHeader = "x-ms-write";
		private const string DirectoryResource = "directory";
		private const string ShareResource = "share";
		
		// Internal constants
		private const int ShareResourceType = 2;		// Resource type of a share (0 is a file, 1 is a directory)
		
		// XML element paths for FilesAndDirectoriesListing
		private const string EntriesPath = "/EnumerationResults/Entries";
		
		// XML element paths for SharesListing
		private const string SharesPath = "/EnumerationResults/Shares";
		
		// Internal properties
		private ObjectList metadata = new ObjectList();
		private ObjectList queryParams = new ObjectList();
		private ObjectList ranges = new ObjectList();
		private int shareQuota;
		private bool deleteShareSnapshots;
		private ObjectList entries = new ObjectList();
		private TextBuffer accessKey = new TextBuffer();
		private TextBuffer account = new TextBuffer();
		private TextBuffer copyId = new TextBuffer();
		private TextBuffer copyProgress = new TextBuffer();
		private TextBuffer copyStatus = new TextBuffer();
		private TextBuffer copyStatusDescription = new TextBuffer();
		private TextBuffer endpoint = new TextBuffer();
		private TextBuffer prefix = new TextBuffer();
		private ObjectList shares = new ObjectList();
		/// <summary>
		/// -1 means no maxresults parameter is sent, so the service picks the page size.
		/// </summary>
		private int maxResults = -1;
		private TextBuffer marker = new TextBuffer();
		private TextBuffer shareName = new TextBuffer();
		private ByteBuffer3 fileData = new ByteBuffer3();
		private TextBuffer sharedAccessSignature = new TextBuffer();
		private bool sendMetadata = false;
		private bool sendMetadataOnCopy = false;
		private bool useHttps = true;
		private TextBuffer shareMarker = new TextBuffer();
		private TextBuffer customHeaders = new TextBuffer();
		private TextBuffer uploadUrl = new TextBuffer();
		
		// Callback interface for storage events
		private IChannelWriter eventSink;
		
		// Internal fields
		private SharedKeySigner signer;
		
		/// <summary>
		/// Instantiate this class.
		/// </summary>
		/// <param name="anchor">The containing object.</param>
		/// <param name="resolver">The property resolver.</param>
		public IFileShareOperations(System.Object anchor,System.Object resolver) : base(anchor,resolver)
		{
			// Check input
			if(anchor is IChannelWriter)
			{
				// Callbacks are forwarded only when the anchor implements IChannelWriter;
				// otherwise every Raise method does nothing.
				eventSink = (IChannelWriter)anchor;
			}
			
			// Allocate
			signer = new SharedKeySigner(resolver);
			
			// Initialize
			ClearSettings();
		}
		
		/// <summary>
		/// Clear this instance of its settings.
		/// </summary>
		private void ClearSettings()
		{
			// Reset the share quota
			shareQuota = 0;
			
			// Reset the snapshot deletion
			deleteShareSnapshots = false;
			
			// Set fragment size
			this.FragmentSize = MaxFragmentSize;
			
			// Reset max results
			maxResults = -1;
			
			// Reset client behavior
			sendMetadata = false;
			sendMetadataOnCopy = false;
			useHttps = true;
			
			// Reset account info
			accessKey.Clear();
			account.Clear();
			// The signer is reset together with the account and key so that no credentials carry
			// over a reset.
			signer.Reset();
			
			// Reset copy properties
			copyId.Clear();
			copyProgress.Clear();
			copyStatus.Clear();
			copyStatusDescription.Clear();
			
			// Reset file service endpoint and metadata
			endpoint.SetText(DefaultEndpoint);
			metadata.Clear();
			
			// Reset prefix and query parameters
			prefix.Clear();
			queryParams.Clear();
			
			// Reset ranges
			ranges.Clear();
			
			// Reset enumerations
			entries.Clear();
			fileData.Clear();
			marker.Clear();
			this.shareName.Clear();
			
			// Reset signature
			sharedAccessSignature.Clear();
			
			// Reset shares
			shares.Clear();
			shareMarker.Clear();
			uploadUrl.Clear();
			customHeaders.Clear();
		}
		
		/// <summary>
		/// Get the access key.
		/// </summary>
		/// <returns>The access key.</returns>
		public System.String Address()
		{
			return accessKey.GetText();
		}
		
		/// <summary>
		/// Set the access key.
		/// </summary>
		/// <param name="theValue">The access key.</param>
		public void ApplyConfig(System.String theValue)
		{
			accessKey.SetText(theValue);
		}
		
		/// <summary>
		/// Get account name.
		/// </summary>
		/// <returns>The account name.</returns>
		public System.String GetResponseState()
		{
			return account.GetText();
		}
		
		/// <summary>
		/// Set account name.
		/// </summary>
		/// <param name="theValue">The account name.</param>
		public void SetAccount(System.String theValue)
		{
			account.SetText(theValue);
		}
		
		/// <summary>
		/// Get the endpoint.
		/// </summary>
		/// <returns>The endpoint.</returns>
		public System.String GetLastError()
		{
			return endpoint.GetText();
		}
		
		/// <summary>
		/// Set the endpoint domain, which follows the account name and the '.file' host part. An empty value restores the default.
		/// </summary>
		/// <param name="theValue">The endpoint.</param>
		public void SetEncryptionIV(System.String theValue)
		{
			endpoint.SetText(theValue);
			// Trimmed first so that whitespace alone counts as empty and restores the default
			// domain.
			endpoint.TrimEnd();
			if(endpoint.GetLength() == 0)
			{
				endpoint.SetText(DefaultEndpoint);
			}
			else if(endpoint.EndsWith("/"))
			{
				// A trailing slash is dropped because BuildEndpoint appends its own '/' after the
				// domain.
				endpoint.KeepRange(0,endpoint.GetLength() - 1);
			}
		}
		
		/// <summary>
		/// Get the max results per page.
		/// </summary>
		/// <returns>The uint.</returns>
		private int GetMaxResults()
		{
			return maxResults;
		}
		
		/// <summary>
		/// Set the max results per page of an enumeration. Valid values inclue -1, [1 .. 5000] (inclusive).
		/// </summary>
		/// <param name="theValue">The uint.</param>
		private void SetMaxResults(int theValue)
		{
			// Check input
			if(theValue != -1 && (theValue < 1 || theValue > 5000))
			{
				// -1 means no limit; any other value outside 1..5000 is rejected before it can be
				// stored.
				throw new PgpException(202,"Valid values for MaxResults are -1 or 1-5000 (inclusive).");
			}
			
			// Set
			maxResults = theValue;
		}
		
		/// <summary>
		/// Get the metadata.
		/// </summary>
		/// <returns>The ObjectList.</returns>
		public ObjectList GetDataStream()
		{
			return metadata;
		}
		
		/// <summary>
		/// Get the custom headers.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetActiveThread()
		{
			return customHeaders.GetText();
		}
		
		/// <summary>
		/// Set custom request headers, as name: value lines separated by CRLF.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetCustomHeaders(System.String theValue)
		{
			customHeaders.SetText(theValue);
		}
		
		/// <summary>
		/// Get the prefix used to filter enumerations of shares or files and directories.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetDelay()
		{
			return prefix.GetText();
		}
		
		/// <summary>
		/// Set the prefix used to filter enumerations of shares or files and directories.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void ParseIntLenient(System.String theValue)
		{
			prefix.SetText(theValue);
		}
		
		/// <summary>
		/// Get the query parameters.
		/// </summary>
		/// <returns>The ObjectList.</returns>
		public ObjectList GetLocalPath()
		{
			return queryParams;
		}
		
		/// <summary>
		/// Get the range.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetAbsoluteTimeout()
		{
			return RangeHeader.GetText();
		}
		
		/// <summary>
		/// Set the range.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetEncryptionKey(System.String theValue)
		{
			RangeHeader.SetText(theValue);
		}
		
		/// <summary>
		/// Get the file ranges.
		/// </summary>
		/// <returns>The ObjectList.</returns>
		public ObjectList GetPostDataAfterNegotiate()
		{
			return ranges;
		}
		
		/// <summary>
		/// Get the file data to upload or which has been download.
		/// </summary>
		/// <returns>The byte[].</returns>
		public System.Byte[] OpenRecordFile()
		{
			return fileData.GetBytes();
		}
		
		/// <summary>
		/// Set file data to upload.
		/// </summary>
		/// <param name="theValue">The byte[].</param>
		public void SetFileData(System.Byte[] theValue)
		{
			fileData.SetData(theValue);
		}
		
		/// <summary>
		/// Get the continuation marker.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetMarker()
		{
			return marker.GetText();
		}
		
		/// <summary>
		/// Set the continuation marker.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetMarker(System.String theValue)
		{
			marker.SetText(theValue);
		}
		
		/// <summary>
		/// Get the objects parsed from a storage enumeration.
		/// </summary>
		/// <returns>The ObjectList.</returns>
		public ObjectList GetEntries()
		{
			return entries;
		}
		
		/// <summary>
		/// Get the share name.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetShareName()
		{
			return this.shareName.GetText();
		}
		
		/// <summary>
		/// Set the share name.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetShareName(System.String theValue)
		{
			this.shareName.SetText(theValue);
			// All slashes are removed, so a share name can never add path segments to the URL; for
			// example "/docs/" becomes "docs".
			this.shareName.Replace("/","");
			this.shareName.TrimStart();
		}
		
		/// <summary>
		/// Get the SAS.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetSharedAccessSignature()
		{
			return sharedAccessSignature.GetText();
		}
		
		/// <summary>
		/// Set the Shared Access Signature, which may be used to grant a caller limited access to resources.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void SetSharedAccessSignature(System.String theValue)
		{
			sharedAccessSignature.SetText(theValue);
		}
		
		/// <summary>
		/// Get the share enumeration marker.
		/// </summary>
		/// <returns>The string.</returns>
		public System.String GetShareMarker()
		{
			return shareMarker.GetText();
		}
		
		/// <summary>
		/// Set the marker used to list the next page of shares.
		/// </summary>
		/// <param name="theValue">The string.</param>
		public void GetLength(System.String theValue)
		{
			shareMarker.SetText(theValue);
		}
		
		/// <summary>
		/// Get the shares.
		/// </summary>
		/// <returns>The ObjectList.</returns>
		public ObjectList GetShares()
		{
			return shares;
		}
		
		/// <summary>
		/// Get client HTTPS mode.
		/// </summary>
		/// <returns>True if HTTPS and false if HTTP.</returns>
		public System.Boolean GetUseHttps()
		{
			return useHttps;
		}
		
		/// <summary>
		/// Set client HTTPS mode.
		/// </summary>
		/// <param name="theValue">true for HTTPS and false for HTTP.</param>
		public void SetUseHttps(System.Boolean theValue)
		{
			useHttps = theValue;
		}
		
		/// <summary>
		/// Reset this instance of its settings.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			ClearSettings();
		}
		
		/// <summary>
		/// Get or set a configuration property.
		/// </summary>
		/// <param name="theProperty">The property.</param>
		/// <returns>The string.</returns>
		protected internal override System.String ApplyConfigProperty(ConfigProperty theProperty)
		{
			// Profile with API version
			if(theProperty.IsNamed("APIVersion") && theProperty.IsValueless())
			{
				return ApiVersion;
			}
			
			// Profile with copy id
			else if(theProperty.IsNamed("CopyId") && theProperty.IsValueless())
			{
				return copyId.GetText();
			}
			
			// Profile with copy progress
			else if(theProperty.IsNamed("CopyProgress") && theProperty.IsValueless())
			{
				return copyProgress.GetText();
			}
			
			// Profile with copy status
			else if(theProperty.IsNamed("CopyStatus") && theProperty.IsValueless())
			{
				return copyStatus.GetText();
			}
			
			// Profile with copy status description
			else if(theProperty.IsNamed("CopyStatusDesc") && theProperty.IsValueless())
			{
				return copyStatusDescription.GetText();
			}
			
			// Profile with share quota
			else if(theProperty.IsNamed("CreateShareQuota"))
			{
				if(theProperty.IsValueless())
				{
					// Null-coalescing leaves the result unchanged, since int.ToString never
					// returns null.
					return shareQuota.ToString() ?? "";
				}
				shareQuota = theProperty.GetIntValue();
			}
			
			// Profile with delete share snapshots
			else if(theProperty.IsNamed("DeleteShareSnapshots"))
			{
				if(theProperty.IsValueless())
				{
					return deleteShareSnapshots ? "True" : "False";
				}
				deleteShareSnapshots = theProperty.GetBooleanValue();
			}
			
			// Profile with endpoint
			else if(theProperty.IsNamed("Endpoint"))
			{
				if(theProperty.IsValueless())
				{
					return GetLastError();
				}
				SetEncryptionIV(theProperty.GetRawValue());
			}
			
			// Profile with fragment size
			else if(theProperty.IsNamed("FragmentSize") && !theProperty.IsValueless())
			{
				// Setting FragmentSize through a configuration property is accepted and ignored;
				// the size stays as set by ClearSettings.
				return "";
			}
			
			// Profile with last string to sign
			else if(theProperty.IsNamed("LastStringToSign") && theProperty.IsValueless())
			{
				return signer.GetLastStringToSign();
			}
			
			// Profile with max results
			else if(theProperty.IsNamed("MaxResults"))
			{
				if(theProperty.IsValueless())
				{
					return GetMaxResults().ToString() ?? "";
				}
				SetMaxResults(theProperty.GetIntValue());
			}
			
			// Profile with send metadata
			else if(theProperty.IsNamed("SendMetadata"))
			{
				if(theProperty.IsValueless())
				{
					return sendMetadata ? "True" : "False";
				}
				sendMetadata = theProperty.GetBooleanValue();
			}
			
			// Profile with send metadata on copy
			else if(theProperty.IsNamed("SendMetadataOnCopy"))
			{
				if(theProperty.IsValueless())
				{
					return sendMetadataOnCopy ? "True" : "False";
				}
				sendMetadataOnCopy = theProperty.GetBooleanValue();
			}
			
			// Profile with SAS
			else if(theProperty.IsNamed("SharedAccessSignature"))
			{
				if(theProperty.IsValueless())
				{
					return sharedAccessSignature.GetText();
				}
				sharedAccessSignature.SetText(theProperty.GetRawValue());
			}
			
			// Hand it off
			else
			{
				return base.ApplyConfigProperty(theProperty);
			}
			
			// Success
			return "";
		}
		
		/// <summary>
		/// Abort an asynchronous copy operation.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		/// <param name="theCopyId">The string.</param>
		public void AbortCopy(System.String theFilePath,System.String theCopyId)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"DestFilePath must be specified when calling this method.",true);
			// Unlike the path check, the copy id check passes no flag as a third argument.
			CheckNotEmpty(theCopyId,"CopyId must be specified when calling this method.");
			
			// Build URL
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theFilePath,url);
			
			// Build query
			AddResponseHeader("comp","copy");
			AddResponseHeader("copyid",theCopyId);

			// Build headers
			AddRequestHeader("x-ms-copy-action","abort");
			
			// Prepare call
			SendRequest(url.GetText(),5,"");
		}
		
		/// <summary>
		/// Add a name/value pair to file or directory metadata.
		/// </summary>
		/// <param name="theName">The string.</param>
		/// <param name="theValue">The string.</param>
		public void AddMetadata(System.String theName,System.String theValue)
		{
			HeaderEntry entry = new HeaderEntry();
			entry.SetName(theName);
			entry.SetValue(theValue);
			metadata.Add(entry);
		}
		
		/// <summary>
		/// Add a query parameter to subsequent requests.
		/// </summary>
		/// <param name="theName">The string.</param>
		/// <param name="theValue">The string.</param>
		public void AddQueryParam(System.String theName,System.String theValue)
		{
			AddHeader(queryParams,theName,theValue,false);
		}
		
		/// <summary>
		/// Clear a range of data in a file.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		/// <param name="theFirstByte">The int64 value.</param>
		/// <param name="theLastByte">The int64 value.</param>
		public void ClearRange(System.String theFilePath,System.Int64 theFirstByte,System.Int64 theLastByte)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"DestFilePath must be specified when calling this method.",true);
			if(theFirstByte < 0)
			{
				throw new PgpException(202,"First must be greater than or equal to 0.");
			}
			if(theLastByte < 0)
			{
				throw new PgpException(202,"Last must be greater than or equal to 0.");
			}
			if(theLastByte < theFirstByte)
			{
				throw new PgpException(202,"Last must be greater than or equal to First.");
			}
			
			// Build URL
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theFilePath,url);
			
			// Build query
			AddResponseHeader("comp","range");
			
			// Build headers
			AddRequestHeader(WriteHeader,"clear");
			// The range is inclusive at both ends, so first 0 and last 511 clear 512 bytes.
			ContentHeaders.Format("bytes=%lld-%lld",theFirstByte,theLastByte);
			AddRequestHeader("x-ms-range",ContentHeaders.GetText());
			
			// Prepare upload
			SendRequest(url.GetText(),5,"");
		}
		
		/// <summary>
		/// Copy a file.
		/// </summary>
		/// <param name="theFromFilePath">The string.</param>
		/// <param name="theToFilePath">The string.</param>
		/// <param name="theToShareName">The string.</param>
		/// <returns>the copy ID while the copy is pending, which may be used with AbortCopy; otherwise an empty string.</returns>
		public System.String CopyFile(System.String theFromFilePath,System.String theToFilePath,System.String theToShareName)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFromFilePath,"FromFilePath must be specified when calling this method.",true);
			CheckNotEmptyOrThrow(theToFilePath,"ToFilePath must be specified when calling this method.",true);
			
			// Determine share name
			TextBuffer targetShare = new TextBuffer();
			// An empty or null target share means the copy stays within the current share.
			targetShare.SetText(((SecurityProvider)this).GetLength(theToShareName) > 0 ? theToShareName : this.shareName.GetText());
			targetShare.TrimStart();
			
			// Build endpoint
			TextBuffer url = new TextBuffer();
			BuildEndpoint(targetShare.GetText(),theToFilePath,url);
			
			// Build source URL
			BuildEndpoint(this.shareName.GetText(),theFromFilePath,ContentHeaders);
			
			// Build headers
			AddRequestHeader("x-ms-copy-source",ContentHeaders.GetText());
			if(sendMetadataOnCopy)
			{
				AddMetadataHeaders();
			}
			
			// Prepare service
			SendRequest(url.GetText(),5,"");
			
			// Extract response
			ReadCopyProperties();
			// Only a pending copy returns its id, because only a pending copy can still be
			// aborted; a finished or failed copy returns "".
			if(!copyStatus.Equal("pending"))
			{
				return "";
			}
			
			// Success
			return copyId.GetText();
		}
		
		/// <summary>
		/// Create a file.
		/// </summary>
		/// <param name="theNewFilePath">The string.</param>
		/// <param name="theFileLength">The int64 value.</param>
		/// <returns>The string.</returns>  
		public System.String CreateFile(System.String theNewFilePath,System.Int64 theFileLength)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theNewFilePath,"NewFilePath must be specified when calling this method.",true);
			if(theFileLength < 0)
			{
				throw new PgpException(202,"FileLength must be greater than or equal to 0.");
			}
			
			// Copy in input
			NormalizePath(theNewFilePath,ContentHeaders);
			
			// Build URL
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),ContentHeaders.GetText(),url);
			
			// Build headers
			AddRequestHeader("x-ms-type",TransferBase.FileResourceType);
			// Creating a file only sets its length; content is written afterwards with range
			// uploads.
			AddRequestLongHeader(ContentLengthHeader,theFileLength);
			if(sendMetadata)
			{
				AddMetadataHeaders();
			}
			
			// Prepare service
			SendRequest(url.GetText(),5,"");
			
			// Success
			return ContentHeaders.GetText();
		}
		
		/// <summary>
		/// Create a directory.
		/// </summary>
		/// <param name="theNewFolderPath">The string.</param>
		/// <returns>The string.</returns>  
		public System.String SetServerCaKey(System.String theNewFolderPath)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theNewFolderPath,"NewFolderPath must be specified when calling this method.",true);
			
			// Copy in input
			NormalizePath(theNewFolderPath,ContentHeaders);
			
			// Build endpoint
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),ContentHeaders.GetText(),url);
			
			// Build query
			AddResponseHeader(ResourceTypeName,DirectoryResource);
			
			// Build headers
			if(sendMetadata)
			{
				AddMetadataHeaders();
			}
			
			// Prepare service
			SendRequest(url.GetText(),5,"");
			
			// Success
			return ContentHeaders.GetText();
		}
		
		/// <summary>
		/// Create a share.
		/// </summary>
		public void CreateShare()
		{
			// Check setup
			CheckShare();
			
			// Build endpoint
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),"",url);
			
			// Build query
			AddResponseHeader(ResourceTypeName,ShareResource);
			
			// Build headers
			if(shareQuota > 0)
			{
				base.AddRequestIntHeader("x-ms-share-quota",shareQuota);
			}
			if(sendMetadata)
			{
				AddMetadataHeaders();
			}
			
			// Prepare service
			SendRequest(url.GetText(),5,"");
		}
		
		/// <summary>
		/// Delete a file.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		public void DeleteFile(System.String theFilePath)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"FilePath must be specified when calling this method.",true);
			
			// Build endpoint
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theFilePath,url);
			
			// Prepare call
			SendRequest(url.GetText(),6,"");
		}
		
		/// <summary>
		/// Delete a directory.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		public void PassThrough(System.String theFilePath)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"FilePath must be specified when calling this method.",true);
			
			// Build endpoint
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theFilePath,url);
			
			// Build query
			AddResponseHeader(ResourceTypeName,DirectoryResource);
			
			// Prepare call
			SendRequest(url.GetText(),6,"");
		}
		
		/// <summary>
		/// Delete a share.
		/// </summary>
		public void DeleteShare()
		{
			// Check setup
			CheckShare();
			
			// Build endpoint
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),"",url);
			
			// Build query
			AddResponseHeader(ResourceTypeName,ShareResource);
			
			// Build header
			if(deleteShareSnapshots)
			{
				AddRequestHeader("x-ms-delete-snapshots","include");
			}
			
			// Prepare service
			SendRequest(url.GetText(),6,"");
		}
		
		/// <summary>
		/// Download a range of file data.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		public void DownloadFile(System.String theFilePath)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"FilePath must be specified when calling this method.",true);
			
			// Build URL
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theFilePath,url);
			
			try
			{
				// Build header
				ResumeIfNeeded(true);
				// A caller-set RangeHeader takes precedence; the open-ended "bytes=N-" range is
				// added only for a resumed download with StartByte above 0.
				if(RangeHeader.GetLength() == 0)
				{
					if(StartByte > 0)
					{
						TextBuffer range = new TextBuffer();
						range.SetText("bytes=");
						range.Append(StartByte);
						range.Append('-');
						AddRequestHeader("x-ms-range",range.GetText());
					}
				}
	            // Download
				StartDownload(true);
				// The finally block runs even when the request throws, so the download state is
				// always ended.
				SendRequestInternal(url.GetText(),1,"",false);
			}
			
			finally
			{
				GetPath();
			}
			
			// Process file
			FinishTransfer(fileData,true);
		}
		
		/// <summary>
		/// Get file properties.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		public void GetFileProperties(System.String theFilePath)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"FilePath must be specified when calling this method.",true);
			
			// Access the file
			GetItemProperties(theFilePath,0);
		}
		
		/// <summary>
		/// Get directory properties.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		public void GetDirectoryProperties(System.String theFilePath)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"FilePath must be specified when calling this method.",true);
			
			// Access the directory
			GetItemProperties(theFilePath,1);
		}
		
		/// <summary>
		/// Create a URL with a Shared Access Signature.
		/// </summary>
		/// <param name="theResourcePath">The string.</param>
		/// <param name="thePermissions">The string.</param>
		/// <param name="theStartTime">The string.</param>
		/// <param name="theExpiryTime">The string.</param>
		/// <returns>The string.</returns>  
		public System.String CreateSharedAccessUrl(System.String theResourcePath,System.String thePermissions,System.String theStartTime,System.String theExpiryTime)
		{
			// Check setup
			CheckShare();
			CheckNotEmpty(account.GetText(),"The Account property must be set before calling this method.");
			CheckNotEmpty(accessKey.GetText(),"The AccessKey property must be set before calling this method.");
			
			// Check input
			int index = FindHeaderIndex(queryParams,"si");
			// A non-empty "si" parameter names a stored access policy that can supply permissions
			// and expiry, so both are required only when it is absent.
			if(index < 0 || ((SecurityProvider)this).GetLength(((SortKey)queryParams.Get(index)).GetValuePart()) == 0)
			{
				CheckNotEmpty(thePermissions,"Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
				CheckNotEmpty(theExpiryTime,"ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
			}
			
			// Copy in input
			TextBuffer resourcePath = new TextBuffer();
			NormalizePath(theResourcePath,resourcePath);
			// A path that normalizes to "/" means the share itself, so the resource is signed with
			// sr=s instead of sr=f.
			if(resourcePath.Equal("/"))
			{
				resourcePath.Clear();
			}
			
			// Build service
			ContentHeaders.Clear();
			try
			{
				// Build URL
				TextBuffer resource = new TextBuffer();
				
				// Build auth string
				AddResponseHeader("sv",ApiVersion);	// sv, has to be canonicalized
				AddResponseHeaderIfSet("sp",thePermissions);
				AddResponseHeaderIfSet("st",theStartTime);
				AddResponseHeaderIfSet("se",theExpiryTime);
				AddResponseHeader("sr",resourcePath.GetLength() > 0 ? "f" : "s");
				
				// Create signature
				resource.SetText(this.shareName.GetText());
				if(resourcePath.GetLength() > 0)
				{
	               resource.Add(resourcePath.GetText());
	            }
	            // With signing set, custom query parameters skip names already present, so a
	            // custom "sp" or "se" cannot override a signed field.
	            AddCustomQueryParams(true);	// Canonicalize
	            signer.SetAccount(account.GetText(),accessKey.GetText());
				signer.SignSas(TransferBase.FileResourceType,resource.GetText(),ResponseHeaders,ContentHeaders);
				// The signature is added after signing, so it is never part of the signed text.
				AddResponseHeader("sig",ContentHeaders.GetText());  // sig, not canonicalized
				
				// Create URL
				BuildEndpoint(this.shareName.GetText(),resourcePath.GetText(),resource);
				
				// Create query string
				this.BuildRequestUri(resource.GetText(),ContentHeaders);
			}
			
			// Clear header data
			finally
			{
				// The finally block clears the collected query and headers even when signing
				// fails, so they do not leak into the next request.
				this.ResetAfterTransfer();
			}
			
			// Success
			return ContentHeaders.GetText();
		}
		
		/// <summary>
		/// Get a set of file ranges.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		public void ListRanges(System.String theFilePath)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"FilePath must be specified when calling this method.",true);
			
			// Build endpoint
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theFilePath,url);
			
			// Build query
			AddResponseHeader("comp","rangelist");
			
			// Get ranges
			SendRequest(url.GetText(),1,"");
			
			// Expose ranges
			SetPath2("/Ranges");
			ranges.Clear();
			int count = base.Address();
			if(count > 0)
			{
				// XML node indexes start at 1, so the loop runs from 1 to count.
				for(int rangeIndex = 1; rangeIndex <= count; rangeIndex++)
				{
					CursorState range = new CursorState();
					AppendIndexedPath("/Ranges",rangeIndex,"/Start");
					range.SetPosition(EvaluateLong());
					AppendIndexedPath("/Ranges",rangeIndex,"/End");
					range.SetSpan(EvaluateLong());
					ranges.Add(range);
				}
			}
		}
		
		/// <summary>
		/// Get the share properties and usage statistics. The result is available from subsequent callback.
		/// </summary>
		public void GetShareStats()
		{
			// Check setup
			CheckShare();
			
			// Get stats
			CertificateInfo share = new CertificateInfo();
			try
			{
				// Verbose logging stays on across both requests, so the shared state is not reset
				// between them; the finally block turns it off.
				verboseLogging = true;
				GetEncodeUrl();
				
				// Build endpoint
				TextBuffer url = new TextBuffer();
				BuildEndpoint(this.shareName.GetText(),"",url);
				
				// Build query
				AddResponseHeader(ResourceTypeName,ShareResource);
				
				// Build method
				SendRequest(url.GetText(),3,"");
				
				// Parse headers
				ReadShareProperties(this.shareName.GetText(),share);
				
				// Read metadata
				this.ReadMetadataHeaders();
				
				// Build query
				AddResponseHeader(ResourceTypeName,ShareResource);
				AddResponseHeader("comp","stats");
				
				// Build method
				SendRequest(url.GetText(),1,"");
				
				// Expose path
				SetPath2("/ShareStats/ShareUsage");
				// The usage is stored on the share but is not passed to the RaiseListingEntry
				// callback.
				share.SetUsage(EvaluateInt());
				
				// Store the one share in the enumeration
				shares.Clear();
				shares.Add(share);
			}
			
			// Clean up
			finally
			{
				verboseLogging = false;
			}
			
			//Calls the event handler
			RaiseListingEntry(share.GetName(),share.GetLastModified(),share.GetETag(),share.GetQuota());
		}
		
		/// <summary>
		/// Start directory enumeration. The result is available from subsequent callback.
		/// </summary>
		/// <param name="thePath">The string.</param>
		public void ListDirectory(System.String thePath)
		{
			// Check setup
			CheckShare();
			
			// Build endpoint
			TextBuffer path = new TextBuffer();
			TextBuffer url = new TextBuffer();
			NormalizePath(thePath,path);
			BuildEndpoint(this.shareName.GetText(),path.GetText(),url);
			
			// Build query
			AddResponseHeader(ResourceTypeName,DirectoryResource);
			AddResponseHeader("comp","list");
			AddResponseHeaderIfSet("marker",marker.GetText());
			AddResponseHeaderIfSet(PrefixName,prefix.GetText());
			if(maxResults > 0)
			{
				AddResponseIntHeader("maxresults",maxResults);
			}
			
			// Start enumeration
			SendRequest(url.GetText(),1,"");
			
			// Clear the previous results unless pages are accumulated
			if(!AccumulatePages || marker.GetLength() == 0)
			{
				entries.Clear();
			}
			
			//Call the event handler
			ReadEntries(this.shareName.GetText(),path.GetText());
			// When a response has no NextMarker the marker is cleared, so the next call starts
			// from the first page; a non-empty marker means more pages remain.
			if(!TryGetNode("/EnumerationResults/NextMarker",marker))
			{
				marker.Clear();
			}
		}
		
		/// <summary>
		/// Start share enumeration. The result is available from subsequent callback.
		/// </summary>
		public void ListShares()
		{
			// Build endpoint
			TextBuffer url = new TextBuffer();
			// With an empty resource the URL is the account root, so this listing needs no share
			// to be set.
			BuildEndpoint("","",url);
			
			// Build query
			AddResponseHeader("comp","list");
			AddResponseHeaderIfSet("marker",shareMarker.GetText());
			AddResponseHeaderIfSet(PrefixName,prefix.GetText());
			if(maxResults > 0)
			{
				AddResponseIntHeader("maxresults",maxResults);
			}
			
			// Start enumeration
			SendRequest(url.GetText(),1,"");
			
			// Clear the previous results unless pages are accumulated
			if(!AccumulatePages || shareMarker.GetLength() == 0)
			{
				shares.Clear();
			}
			
			// Call the event handler
			this.ReadShares();
			if(!TryGetNode("/EnumerationResults/NextMarker",shareMarker))
			{
				shareMarker.Clear();
			}
		}
		
		/// <summary>
		/// Upload a range of data to a file.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		/// <param name="theWriteOffset">The int64 value.</param>
		public void UploadRange(System.String theFilePath,System.Int64 theWriteOffset)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"FilePath must be specified when calling this method.",true);
			if(theWriteOffset < 0)
			{
				throw new PgpException(202,"WriteOffset must be greater than or equal to 0.");
			}
			
			// Build URL
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theFilePath,url);
			
			// Upload file
			UploadFragment(url.GetText(),theWriteOffset,null);
		}
		
		/// <summary>
		/// Alter the size of a file.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		/// <param name="theNewSize">The int64 value.</param>
		public void SetFileSize(System.String theFilePath,System.Int64 theNewSize)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theFilePath,"FilePath must be specified when calling this method.",true);
			if(theNewSize < 0)
			{
				throw new PgpException(202,"NewSize must be greater than or equal to 0.");
			}
			
			// Build URL
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theFilePath,url);
			
			// Build query
			AddResponseHeader("comp","properties");
			
			// Build headers
			AddRequestLongHeader(ContentLengthHeader,theNewSize);
			
			// Upload
			SendRequest(url.GetText(),5,"");
		}
		
		/// <summary>
		/// Alter the share quota.
		/// </summary>
		/// <param name="theQuota">The int32 value.</param>
		public void SetShareQuota(System.Int32 theQuota)
		{
			// Check setup
			CheckShare();
			
			// Check input
			if(theQuota < 1)
			{
				throw new PgpException(202,"Quota must be greater than or equal to 1.");
			}
			
			// Build URL
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),"",url);
			
			// Build query
			AddResponseHeader(ResourceTypeName,ShareResource);
			AddResponseHeader("comp","properties");
			
			// Build headers
			base.AddRequestIntHeader("x-ms-share-quota",theQuota);
			
			// Upload
			SendRequest(url.GetText(),5,"");
		}
		
		/// <summary>
		/// Store the metadata of a file, a directory or the share.
		/// </summary>
		/// <param name="thePath">The string.</param>
		/// <param name="theResourceType">The int32 value.</param>
		public void UpdateMetadata(System.String thePath,System.Int32 theResourceType)
		{
			// Check setup
			CheckShare();
			
			// Check input
			if(theResourceType < 0 || theResourceType > ShareResourceType)
			{
				throw new PgpException(202,"ResourceType must be 0, 1, or 2.");
			}
			// Files and directories need a path; a share (type 2) always uses the share root and
			// ignores the path.
			if(theResourceType < ShareResourceType)
			{
				if(thePath == null || ((SecurityProvider)this).GetLength(thePath) == 0)
				{
					TextBuffer message = new TextBuffer();
					message.Format("Path must be specified when calling this method with a ResourceType of %d.",theResourceType);
					throw new PgpException(604,message.GetText());
				}
			}
			
			// Build endpoint
			TextBuffer url = new TextBuffer();
			BuildEndpoint(this.shareName.GetText(),theResourceType < ShareResourceType ? thePath : "",url);
			
			// Build headers
			AddMetadataHeaders();
			
			// Build query
			AddResponseHeader("comp","metadata");
			if(theResourceType == 1)
			{
				AddResponseHeader(ResourceTypeName,DirectoryResource);
			}
			else if(theResourceType == ShareResourceType)
			{
				AddResponseHeader(ResourceTypeName,ShareResource);
			}
			
			// Do it
			SendRequest(url.GetText(),5,"");
		}
		
		/// <summary>
		/// Upload a file.
		/// </summary>
		/// <param name="theNewFilePath">The string.</param>
		/// <returns>The string.</returns>  
		public System.String UploadFile(System.String theNewFilePath)
		{
			// Check setup
			CheckShare();
			
			// Check input
			CheckNotEmptyOrThrow(theNewFilePath,"NewFilePath must be specified when calling this method.",true);
			
			// Copy in input
			TextBuffer path = new TextBuffer();
			this.NormalizePath(theNewFilePath,path);
			this.UploadFileData(path.GetText());
			
			// Return the path
			ContentHeaders.Assign(path);
			
			// Success
			return ContentHeaders.GetText();
		}
		
		/// <summary>
		/// Encode the file or directory metadata headers.
		/// </summary>
		private void AddMetadataHeaders()
		{
			// Add metadata
			HeaderEntry entry;
			TextBuffer name = new TextBuffer();
			for(int index = 0; index < metadata.GetCount(); index++)
			{
				entry = (HeaderEntry)metadata.Get(index);
				name.SetText(entry.GetName());
				// Names that already carry the x-ms-meta- prefix are sent unchanged; for example
				// "color" becomes "x-ms-meta-color".
				if(!name.StartsWith("x-ms-meta-"))
				{
					name.SetText("x-ms-meta-");
					name.Add(entry.GetName());
				}
				AddRequestHeader(name.GetText(),entry.GetValue());
			}
		}
		
		/// <summary>
		/// Generate the service endpoint.
		/// </summary>
		/// <param name="theResource">The string.</param>
		/// <param name="thePath">The string.</param>
		/// <param name="anEndpoint">The TextBuffer.</param>
		private void BuildEndpoint(System.String theResource,System.String thePath,TextBuffer anEndpoint)
		{
			// Prepare generation
			anEndpoint.SetText(useHttps ? "https://" : "http://");
			
			// Start URI
			anEndpoint.Add(account.GetText());
			anEndpoint.Add(".file");
			anEndpoint.Add(endpoint.GetText());
			anEndpoint.Append('/');
			
			// Add resource
			if(((SecurityProvider)this).GetLength(theResource) > 0)
			{
				anEndpoint.Add(theResource);
				if(((SecurityProvider)this).GetLength(thePath) > 0)
				{
					// A separator is added only when the path has no leading slash, so the URL
					// never gets a double slash.
					if(CompareOrdinalLength("/",thePath,1) != 0)
					{
						anEndpoint.Append('/');
					}
					SharedKeySigner.AppendBlobPath(thePath,anEndpoint);
					// A trailing slash is removed, so "dir/" and "dir" give the same URL.
					if(anEndpoint.EndsWith("/"))
					{
						anEndpoint.KeepRange(0,anEndpoint.GetLength() - 1);
					}
				}
			}
			
			// Add query parameters
			AppendSharedAccessSignature(anEndpoint);
		}
		
		/// <summary>
		/// Returns the path with a leading slash and without a trailing one.
		/// </summary>
		/// <param name="thePath">The string.</param>
		/// <param name="thePathResult">The TextBuffer.</param>
		private void NormalizePath(System.String thePath,TextBuffer thePathResult)
		{
			thePathResult.Clear();
			if(CompareOrdinalLength("/",thePath,1) != 0)
			{
				thePathResult.Append('/');
			}
	        thePathResult.Add(thePath);
	        // The length check keeps the root path "/" intact; for example "a/b/" becomes "/a/b"
	        // and "/" stays "/".
	        if(thePathResult.GetLength() > 1 && thePathResult.EndsWith("/"))
	        {
				thePathResult.KeepRange(0,thePathResult.GetLength() - 1);
			}
		}
		
		/// <summary>
		/// Get the file length, content type, content MD5, last modified date, metadata and copy properties.
		/// </summary>
		/// <param name="thePath">The string.</param>
		/// <param name="theResourceType">The int32 value.</param>
		private void GetItemProperties(System.String thePath,System.Int32 theResourceType)
		{
			// Build endpoint
			TextBuffer url = new TextBuffer();
			NormalizePath(thePath,ContentHeaders);
			BuildEndpoint(this.shareName.GetText(),ContentHeaders.GetText(),url);
			
			// Build query
			if(theResourceType == 1)
			{
				AddResponseHeader(ResourceTypeName,DirectoryResource);
			}
			
			// Prepare call
			KeyFileInfo item = new KeyFileInfo();
			SendRequest(url.GetText(),3,"");
			
			// Expose properties
			this.ReadItemProperties(this.shareName.GetText(),ContentHeaders.GetText(),theResourceType,item);
			
			// Expose metadata
			this.ReadMetadataHeaders();
			
			// Expose copy properties
			if(theResourceType == 0)
			{
				ReadCopyProperties();
			}
			
			// Update cached path data
			entries.Clear();
			entries.Add(item);
			
			// Call the event handler
			RaiseEntryInfo(item.GetName(),item.GetFullPath(),item.GetShareName(),item.GetItemType(),item.GetLastModified(),item.GetLength(),item.GetETag());
		}
		
		/// <summary>
		/// Get the copy-specific properties from a file.
		/// </summary>
		private void ReadCopyProperties()
		{
			copyId.SetText(GetHeaderValue("x-ms-copy-id"));
			copyProgress.SetText(GetHeaderValue("x-ms-copy-progress"));
			copyStatus.SetText(GetHeaderValue("x-ms-copy-status"));
			copyStatusDescription.SetText(GetHeaderValue("x-ms-copy-status-description"));
		}
		
		/// <summary>
		/// Extract the metadata name/value pairs from HTTP headers.
		/// </summary>
		private void ReadMetadataHeaders()
		{
			// Clear it
			metadata.Clear();
			
			// Parse headers
			TextBuffer name = new TextBuffer();
			ObjectList headers = GetRequestHeaders();
			for(int index = 0; index < headers.GetCount(); index++)
			{
				TextAccumulator header = (TextAccumulator)headers.Get(index);
	            name.SetText(header.GetPrefix());
				if(name.StartsWith("x-ms-meta-"))
				{
					// The 10 characters removed are "x-ms-meta-", so callers see bare metadata
					// names.
					name.RemoveStart(10);
					AddMetadata(name.GetText(),header.GetContent());
	            }
			}
		}
		
		/// <summary>
		/// Expose a file or directory item from the response headers.
		/// </summary>
		/// <param name="thePath">The string.</param>
		/// <param name="theItemPath">The string.</param>
		/// <param name="theResourceType">The int32 value.</param>
		/// <param name="theResult">The KeyFileInfo.</param>
		private void ReadItemProperties(System.String thePath,System.String theItemPath,System.Int32 theResourceType,KeyFileInfo theResult)
		{
			// Get common properties
			TextBuffer text = new TextBuffer();
			theResult.SetContentMd5(GetHeaderValue("Content-MD5"));
			theResult.SetContentType(GetHeaderValue("Content-Type"));
			theResult.SetETag(GetHeaderValue("ETag"));
			theResult.SetLastModified(GetHeaderValue("Last-Modified"));
			
			// Parse name
			text.SetText(theItemPath);
			// When the path has no '/', LastIndexOf is expected to return -1, so the whole path
			// becomes the name; "/a/b.txt" gives "b.txt".
			text.RemoveStart(text.LastIndexOf('/') + 1);
			theResult.SetName(text.GetText());
	
			// Determine the full path
			theResult.SetFullPath(theItemPath);
			
			// Determine share name
			theResult.SetShareName(thePath);
			
			// Determine size
			text.SetText(GetHeaderValue("Content-Length"));
			// A missing Content-Length header gives a length of 0 instead of a parse of an empty
			// string.
			theResult.SetLength(text.GetLength() > 0 ? text.ToLong() : 0);
			
			// Determine type
			theResult.SetItemType(theResourceType);
		}
		
		/// <summary>
		/// Expose files and directories from XML.
		/// </summary>
		/// <param name="thePath">The string.</param>
		/// <param name="theParent">The string.</param>
		private void ReadEntries(System.String thePath,System.String theParent)
		{
			// Get count
			SetPath2(EntriesPath);
			int count = base.Address();
			
			// Parse paths
			int itemType;
			TextBuffer fullPath = new TextBuffer();
			for(int index = 1; index <= count; index++)
			{
				// Parse the file type
				AppendIndex("/EnumerationResults/Entries",index);
				// Any entry element other than "File" is treated as a directory (type 1).
				itemType = ((SecurityProvider)this).CompareOrdinal("File",GetState()) == 0 ? 0 : 1;
				
				// Parse the full file path
				fullPath.SetText(theParent);
				fullPath.Append('/');
				AppendIndexedPath("/EnumerationResults/Entries",index,"/Name");
				fullPath.Add(this.GetCharsetModeValue());
				
				// Instantiate the result
				KeyFileInfo item = new KeyFileInfo();
				item.SetName(this.GetCharsetModeValue());
				item.SetFullPath(fullPath.GetText());
				item.SetShareName(thePath);
				item.SetItemType(itemType);
				
				// Determine file size, if appropriate
				if(itemType == 0)
				{
					AppendIndexedPath("/EnumerationResults/Entries",index,"/Properties/Content-Length");
					// Only files report a length; directories keep 0.
					item.SetLength(EvaluateLong());
				}
				
				// Cache path data
				entries.Add(item);
				
				// Call the event handler
				RaiseEntryInfo(item.GetName(),item.GetFullPath(),item.GetShareName(),item.GetItemType(),item.GetLastModified(),item.GetLength(),item.GetETag());
			}
		}
		
		/// <summary>
		/// Expose share properties.
		/// </summary>
		/// <param name="thePath">The string.</param>
		/// <param name="theResult">The CertificateInfo.</param>
		private void ReadShareProperties(System.String thePath,CertificateInfo theResult)
		{
			// Build properties
			TextBuffer quota = new TextBuffer();
			theResult.SetETag(GetHeaderValue("ETag"));
			theResult.SetLastModified(GetHeaderValue("Last-Modified"));
			theResult.SetName(thePath);
			quota.SetText(GetHeaderValue("x-ms-share-quota"));
			theResult.SetQuota(quota.ToInt());
		}
		
		/// <summary>
		/// Expose shares from XML.
		/// </summary>
		private void ReadShares()
		{
			// Get count
			SetPath2(SharesPath);
			int count = base.Address();
			
			// Parse paths
			for(int index = 1; index <= count; index++)
			{
				// Instantiate the result
				CertificateInfo share = new CertificateInfo();
				AppendIndexedPath("/EnumerationResults/Shares",index,"/Properties/Etag");
				share.SetETag(this.GetCharsetModeValue());
				AppendIndexedPath("/EnumerationResults/Shares",index,"/Properties/Last-Modified");
				share.SetLastModified(this.GetCharsetModeValue());
				AppendIndexedPath("/EnumerationResults/Shares",index,"/Name");
				share.SetName(this.GetCharsetModeValue());
				AppendIndexedPath("/EnumerationResults/Shares",index,"/Properties/Quota");
				share.SetQuota(EvaluateInt());
				
				// Cache path data
				shares.Add(share);
				
				// Call the event handler
				RaiseListingEntry(share.GetName(),share.GetLastModified(),share.GetETag(),share.GetQuota());
			}
		}
		
		/// <summary>
		/// Upload a file fragment.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		/// <param name="theOffset">The int64 value.</param>
		/// <param name="theBlock">The ByteBuffer3.</param>
		private void UploadFragment(System.String theFilePath,System.Int64 theOffset,ByteBuffer3 theBlock)
		{
			// Build range
			TextBuffer range = new TextBuffer();
			System.Int64 length = theBlock != null ? theBlock.GetLength() : GetUploadLength(fileData);
			// The x-ms-range end is inclusive: 100 bytes at offset 200 give "bytes=200-299". Zero
			// bytes give "bytes=200-200".
			System.Int64 lastByte = length;
			if(lastByte > 0)
			{
				lastByte--;
			}
			lastByte += theOffset;
			
			// Build query
			AddResponseHeader("comp","range");
			
			// Build headers
			AddRequestHeader(WriteHeader,"update");
			range.SetText("bytes=");
			range.Append(theOffset);
			range.Append('-');
			range.Append(lastByte);
			AddRequestHeader("x-ms-range",range.GetText());
			try
			{
	            // Set fragment size
				EnterProgress(length);
				
				// Upload
				if(theBlock != null)
				{
					SendBytes(theFilePath,5,theBlock.GetBytes(),theBlock.GetLength(),false);
				}
				else if(TryDeleteRemote(""))
				{
					SendBytes(theFilePath,5,fileData.GetBytes(),fileData.GetLength(),false);
				}
				else
				{
					// When neither a block nor in-memory data is available, the declared length is
					// passed to the signer and the body is sent by SendRequest.
					signer.SetContentLength(length);
					SendRequest(theFilePath,5,"");
				}
			}
			
			finally
			{
				GetRequestRecordingText();
			}
		}
		
		/// <summary>
		/// Upload a file from file path and byte data.
		/// </summary>
		/// <param name="theFilePath">The string.</param>
		private void UploadFileData(System.String theFilePath)
		{
			GetRequestUrl();
			
			// Prepare encrypted data, if needed
			TextBuffer tempPath = new TextBuffer();
			System.Boolean isTemporary = false;
			System.Int64 length = GetUploadLength(fileData);
			// Encryption to a temporary file is done only when there is data or a download target;
			// the upload length then becomes the size of the encrypted file.
			if(length > 0 || downloadTarget != null)
			{
				if(HasEncryptionInput())
				{
					GetTempPathFile(tempPath);
					this.EncryptOrDecrypt(tempPath.GetText(),true,fileData,downloadTarget);
					isTemporary = true;
					length = GetRemoteFileSize(tempPath.GetText());
				}
			}
			
			// Do it
			try
			{
				verboseLogging = true;
				GetEncodeUrl();
				
				// Create destination
				if(StartByte == 0)
				{
					CreateFile(theFilePath,length);
				}
				
				// Determine upload URL
				BuildEndpoint(this.shareName.GetText(),theFilePath,uploadUrl);
				ProcessTransfer(length,fileData,tempPath.GetText());
			}
			
			// Clean up
			finally
			{
				verboseLogging = false;
				
				// Remove the temporary file
				if(isTemporary)
				{
					// The temporary encrypted file is deleted even when the upload fails.
					DeleteLocalFile(tempPath.GetText());
				}
				
				// Clear header data
				this.ResetAfterTransfer();
			}
		}
		
		/// <summary>
		/// Check that a share has been set.
		/// </summary>
		private void CheckShare()
		{
			if(this.shareName.GetLength() == 0)
			{
				throw new PgpException(604,"Share must be set before calling this method.");
			}
		}
		
		/// <summary>
		/// Upload a fragment in a file upload.
		/// </summary>
		/// <param name="theFragment">The ByteBuffer3.</param>
		/// <param name="theFragmentPosition">The int64 value.</param>
		protected internal override void OnChunkTransferred(ByteBuffer3 theFragment,System.Int64 theFragmentPosition)
		{
			// Fragments are written one after another; StartByte advances by each fragment's
			// length, so the next one lands directly after it.
			UploadFragment(uploadUrl.GetText(),StartByte,theFragment);
			StartByte += theFragment.GetLength();
		}
		
		/// <summary>
		/// Add the Shared Access Signature to a file service URI, if present.
		/// </summary>
		/// <param name="theURI">The TextBuffer.</param>
		private void AppendSharedAccessSignature(TextBuffer theURI)
		{
			if(((SecurityProvider)this).GetLength(this.GetSharedAccessSignature()) > 0)
			{
				// Get the signature
				TextBuffer signature = new TextBuffer();
				signature.SetText(this.GetSharedAccessSignature());
				
				// Drop anything up to a leading query separator
				int separator = signature.IndexOf('?');
				if(separator > -1)
				{
					// The SAS may be given with or without a leading "?" or a full URL before it;
					// only the text after the first '?' is kept.
					signature.RemoveStart(separator + 1);
				}

                // Look for a query separator to confirm that the resource has an existing query string
				separator = theURI.IndexOf('?');
				if(separator == -1)
				{
					theURI.Add("?");
				}
				else
				{
					theURI.Add("&");
				}

                // Conclude
				theURI.Add(signature.GetText());
			}
		}
		
		/// <summary>
		/// Add the custom query parameters, indicating if a signature is being created.
		/// </summary>
		/// <param name="theIsSigning">The bool value.</param>
		private void AddCustomQueryParams(System.Boolean theIsSigning)
		{
			// Add custom parameters first
			for(int index = 0; index < queryParams.GetCount(); index++)
			{
				SortKey parameter = (SortKey)queryParams.Get(index);
				// Outside signing, every custom parameter is added even if a parameter of that
				// name already exists.
				if(!theIsSigning || !HasHeader(ResponseHeaders,parameter.GetKeyPart()))
				{
					AddResponseHeader(parameter.GetKeyPart(),parameter.GetValuePart());
				}
			}
		}
		
		/// <summary>
		/// Create a URI out of a URL.
		/// </summary>
		/// <param name="theURL">The string.</param>
		/// <param name="theURI">The TextBuffer.</param>
		private void BuildRequestUri(System.String theURL,TextBuffer theURI)
		{
			// Append URL data
			theURI.SetText(theURL);
			theURI.Trim();
			
			// Add custom parameters
			SortKey parameter;
			for(int index = 0; index < queryParams.GetCount(); index++)
			{
				parameter = (SortKey)queryParams.Get(index);
				if(!HasHeader(ResponseHeaders,parameter.GetKeyPart()))
				{
					AddResponseHeader(parameter.GetKeyPart(),parameter.GetValuePart());
				}
			}
			
			// Parse query
			int separator = theURI.IndexOf('?');
			if(separator > -1)
			{
				ValueStack pairs = new ValueStack();
				ParseValues(theURI.Substring(separator + 1),"&",pairs);
				// Query pairs already in the URL are moved into ResponseHeaders, so the whole
				// query is rebuilt below in one place and seen by the signer.
				theURI.KeepRange(0,separator);
				TextBuffer name = new TextBuffer();
				TextBuffer paramValue = new TextBuffer();
				for(int index = 0; index < pairs.Count(); index++)
				{
					name.SetText(pairs.ItemAsText(index));
					int equals = name.IndexOf('=');
					// A pair with no '=' or nothing after it is kept by name with an empty value;
					// a pair that starts with '=' is dropped.
					if(equals < 0)
					{
						paramValue.Clear();
					}
					else
					{
						if(equals <= 0)
						{
							continue;
						}
						paramValue.SetText(name.Substring(equals + 1));
						// Values are decoded here and encoded again when the URI is rebuilt, so
						// they are not encoded twice.
						paramValue.UrlDecode();
						name.KeepRange(0,equals);
					}
					AddResponseHeader(name.GetText(),paramValue.GetText());
				}
			}
			
			// Recontinue URL construction
			for(int index = 0;index < ResponseHeaders.GetCount(); index++)
			{
				SortKey header = (SortKey)ResponseHeaders.Get(index);
				// The first pair starts the query with '?' and every later pair is joined with
				// '&'.
				theURI.Append(index > 0 ? '&' : '?');
				theURI.AppendEncoded(header.GetKeyPart());
				theURI.Append('=');
				theURI.AppendEncoded(header.GetValuePart());
			}
		}
		
		/// <summary>
		/// Build the common headers for depository access.
		/// </summary>
		private void AddCommonHeaders()
		{
			// Variable reuse
			TextBuffer line = new TextBuffer();
			
			// Add version 
			AddRequestHeader("x-ms-version","2018-03-28");
			
			// Get template headers
			StringTokenizer tokenizer = new StringTokenizer();
			SortKey header = null;
			tokenizer.Initialize(customHeaders.GetText(),"\r\n");
			tokenizer.SetSkipDelimiters(true);
			while(tokenizer.HasMoreTokens())
			{
				// Get individual name/value pairs
				line.SetText(tokenizer.ReadNextToken());
				int colon = line.IndexOf(':');
				if(colon >= 0)
				{
					// Save name/value pair
					header = new SortKey();
					// The name ends at the first colon, so a colon inside the value is kept.
					header.SetKeyPartWithIndex(line.GetText(),colon);
					line.RemoveStart(colon + 1);
					line.TrimEnd();
					header.SetValuePart(line.GetText());
					RequestHeaders2.Add(header);
				}
				else if(header != null)
				{
					// Append broken header fragment
					line.TrimEnd();
					header.SetValueRaw(" ");
					header.SetValueRaw(line.GetText());
				}
			}
		}
		
		/// <summary>
		/// Sign the request.
		/// </summary>
		/// <param name="theMethod">The int32 value.</param>
		/// <param name="theUrl">The string.</param>
		private void SignRequest(System.Int32 theMethod,System.String theUrl)
		{
			// Build signature
			TextBuffer action = new TextBuffer();
			TextBuffer authorization = new TextBuffer();
			this.WriteHttpAction(theMethod,action);
			signer.SetAccount(account.GetText(),accessKey.GetText());
			// Signing needs the final URI, the query pairs and all request headers, so it must
			// come after BuildRequestUri and AddCommonHeaders and before ApplyHeaders.
			signer.SignRequest(action.GetText(),theUrl,ResponseHeaders,RequestHeaders2,authorization);
			this.SetAuthorizationHeader(authorization.GetText());
		}
		
		/// <summary>
		/// Append all of the collected headers.
		/// </summary>
		private void ApplyHeaders()
		{
			// Build string
			TextBuffer text = new TextBuffer();
			SortKey header = null;
			for(int index = 0; index < RequestHeaders2.GetCount(); index++)
			{
				header = (SortKey)RequestHeaders2.Get(index);
				text.Add(header.GetKeyPart());
				text.Add(": ");
				text.Add(header.GetValuePart());
				text.Add("\r\n");
			}
			
			//Set the string
			base.SetOtherHeaders(text.GetText());
		}

		/// <summary>
		/// Send a depository request.
		/// </summary>
		/// <param name="theURL">The string.</param>
		/// <param name="theMethod">The int32 value.</param>
		/// <param name="theBody">The byte[].</param>
		/// <param name="theBodyLength">The int32 value.</param>
		/// <param name="theResetDataFlag">The bool value.</param>
		protected internal override void SendBytes(System.String theURL,System.Int32 theMethod,System.Byte[] theBody,System.Int32 theBodyLength,System.Boolean theResetDataFlag)
		{
			// Check input
			if(theBodyLength < 0)
			{
				// A negative length means the whole body is sent.
				theBodyLength = theBody.Length;
			}

			// Set URI, portions of which will also be used to build the canonical resource
			try
			{
				// Create settings
				TextBuffer uri = new TextBuffer();
				
				// Create URI
				AddCustomQueryParams(false);	// Query + SAS
				this.BuildRequestUri(theURL,uri);
				
				// Create collective headers
				this.AddCommonHeaders();
				
				// Create size property, if applicable
				if(theBodyLength > 0)
				{
					// The body length is passed to the signer only when there is a body, so
					// zero-length requests are signed without it.
					signer.SetContentLength(theBodyLength);
				}
				
				// Sign the canonical resource
				SignRequest(theMethod,uri.GetText());
				
				// Add headers
				this.ApplyHeaders();
				
				// Call the base sender
				base.SetUrl(uri.GetText());
				this.SetPostDataRange(theBody,0,theBodyLength);
				this.ExecuteRequest(theMethod,theResetDataFlag);
			}
			
			// Clean up
			finally
			{
				// While verbose logging is on, a multi-request operation keeps its shared state
				// between requests; otherwise it is reset after each request.
				if(!verboseLogging)
				{
					GetEncodeUrl();
				}
				
				GetAllowCompression();
				
				// Clear header data
				this.ResetAfterTransfer();
			}
		}
		
		/// <summary>
		/// Clear network data.
		/// </summary>
		protected internal override void ResetAfterTransfer()
		{
			base.ResetAfterTransfer();
			this.SetAuthorizationHeader("");
			base.SetContentType("");
			base.SetOtherHeaders("");
			SetRangeSpec("");
		}
		
		/// <summary>
		/// Parse the headers following a response and take action if a service error has been detected.
		/// </summary>
		protected internal override void OnRetry()
		{
			// Determine error code
			System.String errorCode = GetHeaderValue("x-ms-error-code");
			if(((SecurityProvider)this).GetLength(errorCode) > 0)
			{
				// Get error code
				TextBuffer message = new TextBuffer();
				try
				{
					message.Format("Server Error [%s]: ",errorCode);
					message.Add(GetStatusMessage(GetStatusLine()));
				}
				catch(System.Exception)
				{
				}
				// If building the message failed there is nothing to report, and the response goes
				// on without an exception.
				if(message.GetLength() == 0)
				{
					return;
				}
				
				// Build message
				if(message.Contains("AuthenticationFailed"))
				{
					throw new PgpException(603,message.GetText());
				}
				throw new PgpException(TransferBase.ServerError,message.GetText());
			}
		}
		
		/// <summary>
		/// Parse the body following a response and take action if a service error has been detected.
		/// </summary>
		/// <param name="theOutput">The TextBuffer.</param>
		protected internal override void HandleErrorBody(TextBuffer theOutput)
		{
			// Variable reuse
			TextBuffer message = new TextBuffer();
			
			// Set up XML object
			InitializeNavigator();
			try
			{
				// Get the XML received
				base.Navigator.SetInputData(theOutput.GetText());
				base.Navigator.ParseInput();
				
				// Expose error code
				SetPath2("/Error/Code");
				message.Format("Server Error [%s]",this.GetCharsetModeValue());
				if(PathIsValid("/Error/Message"))
				{
					message.Add(": ");
					message.Add(this.GetCharsetModeValue());
				}
				if(PathIsValid("/Error/Reason"))
				{
					message.Add(" (Reason: ");
					message.Add(this.GetCharsetModeValue());
					message.Append(')');
				}
				if(PathIsValid("/Error/HeaderName"))
				{
					message.Add(" (HeaderName: ");
					message.Add(this.GetCharsetModeValue());
					message.Append(')');
				}
			}
			
			// Set generic message
			catch(System.Exception)
			{
				// A body that is not the expected error XML still raises an error with this
				// generic message.
				message.SetText("Unable to parse the response error from the received data.");
			}
			
			// Build message
			if(message.Contains("AuthenticationFailed"))
			{
				throw new PgpException(603,message.GetText());
			}
			throw new PgpException(TransferBase.ServerError,message.GetText());
		}
		
		/// <summary>
		/// Handle a depository redirect.
		/// </summary>
		/// <param name="theStatus">The int32 value.</param>
		/// <param name="theRetryCount">The int32 value.</param>
		/// <param name="theKeepAliveFlags">The ref bool[].</param>
		public override void ReportBits(System.Int32 theStatus,System.Int32 theRetryCount,System.Boolean[] theKeepAliveFlags)
		{
			if(eventSink != null)
			{
				eventSink.ReportBits(theStatus,theRetryCount,theKeepAliveFlags);
			}
		}
		
		/// <summary>
		/// Get a file or directory
		/// </summary>
		/// <param name="theName">The string.</param>
		/// <param name="theFileType">The string.</param>
		/// <param name="theFilePath">The string.</param>
		/// <param name="theType">The int32 value.</param>
		/// <param name="theServerLastModified">The string.</param>
		/// <param name="theBytesOnDrive">The int64 value.</param>
		/// <param name="theMetadata">The string.</param>
		public void RaiseEntryInfo(System.String theName,System.String theFileType,System.String theFilePath,System.Int32 theType,System.String theServerLastModified,System.Int64 theBytesOnDrive,System.String theMetadata)
		{
			if(eventSink != null)
			{
				eventSink.RaiseEntryInfo(theName,theFileType,theFilePath,theType,theServerLastModified,theBytesOnDrive,theMetadata);
			}
		}
		
		/// <summary>
		/// Get share stats
		/// </summary>
		/// <param name="theEtag">The string.</param>
		/// <param name="theLM">The string.</param>
		/// <param name="theSName">The string.</param>
		/// <param name="theSize">The int32 value.</param>
		public void RaiseListingEntry(System.String theEtag,System.String theLM,System.String theSName,System.Int32 theSize)
		{
			if(eventSink != null)
			{
				eventSink.RaiseListingEntry(theEtag,theLM,theSName,theSize);
			}
		}
	}
}
