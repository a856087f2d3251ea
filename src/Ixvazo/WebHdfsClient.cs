using System;
using System.Net;


namespace Ixvazo
{
	/// <summary>
	/// WebHDFS client. Every request is built as a base path plus a path plus a set of query
	/// parameters; the op is always sent as one of those parameters.
	/// </summary>
	internal class WebHdfsClient:RemoteFolderNode, IStatisticsWriter, IDataWriter, IBaseWriter2
	{
		/// <summary>
		/// Max allowed replication value.
		/// </summary>
		private const int MaxReplication = 32767;

		private const string UrlPrefix = "/webhdfs/v1";

		private int authMechanism;
		private long readLength;
		private bool recursiveDelete;
		private IStatisticsWriter statisticsWriter;
		private bool skipQueryParams;
		private ContentSummary contentSummary = new ContentSummary();
		private ObjectList customParams = new ObjectList();
		private ObjectList fileStatusCache = new ObjectList();
		private TextBuffer createPermission = new TextBuffer();
		private TextBuffer authorization = new TextBuffer();
		private TextBuffer password = new TextBuffer();
		private TextBuffer basePath = new TextBuffer();
		private TextBuffer userName = new TextBuffer();
		private ByteBuffer3 fileContent = new ByteBuffer3();
		
		/// <summary>
		/// Constructs a client with the specified parent object and configuration.
		/// </summary>
		/// <param name="parent"> Parent object; receives file status notifications when it is a statistics writer.
		/// </param>
		/// <param name="config"> Configuration object.
		/// </param>
		public WebHdfsClient(object parent, object config):base(parent, config)
		{
			// File status notifications are forwarded only when the parent implements
			// IStatisticsWriter; otherwise ForwardValue does nothing.
			if (parent is IStatisticsWriter)
			{
				IStatisticsWriter tmpParent = (IStatisticsWriter) parent;
				statisticsWriter = tmpParent;
			}

			CPResetProperties();
		} // <init>

		/// <summary>Restores all properties to their default values.</summary>
		private void CPResetProperties()
		{
			skipQueryParams = false;
			authMechanism = 0;
			// -1 means read to the end of the file, so no length parameter is sent.
			readLength = - 1L;

			// Deletes are recursive unless RecursiveDelete is turned off.
			recursiveDelete = true;

			// Scheme 3 matches what UpdateAuthentication picks for mechanisms 0 and 1, the default
			// mechanism.
			SetAuthScheme(HttpRequestClient.AuthNone);

			createPermission.Clear();
			contentSummary.Reset();
			authorization.Clear();
			password.Clear();
			basePath.Clear();
			userName.Clear();
			fileContent.Clear();

			customParams.Clear();
			fileStatusCache.Clear();
		} // CPResetProperties

		# region +++ Attributes Accessors +++

		/// <summary>
		/// Authorization value used with the custom authentication mechanism.
		/// </summary>
		public string GetUserName2()
		{
			return this.authorization.GetText();
		}

		/// <summary>
		/// Authorization value used with the custom authentication mechanism.
		/// </summary>
		/// <param name="user"> Authorization value.
		/// </param>
		public void SetRangeSpec(string user)
		{
			// Authentication is recomputed only when the value actually changes.
			if (!this.authorization.Equal(user))
			{
				authorization.SetText(user);
				UpdateAuthentication();
			}
		}

		/// <summary>
		/// WebHDFS authentication mechanism to use.
		/// </summary>
		public int GetAuthMechanism()
		{
			return this.authMechanism;
		}

		/// <summary>
		/// WebHDFS authentication mechanism to use.
		/// </summary>
		/// <param name="mech"> WebHDFS authentication mechanism to use. Valid values are 0 through 5.
		/// </param>
		public void SetEncryptionAlgorithm(int mech)
		{
			// The range 0 to 5 matches the branches handled in UpdateAuthentication; anything else
			// is rejected before it is stored.
			if ((mech < 0) || (mech > 5))
			{
				throw new PgpException(202, "AuthMechanism must be set to 0, 1, 2, 3, 4, or 5.");
			}

			if (authMechanism != mech)
			{
				authMechanism = mech;
				this.UpdateAuthentication();
			}
		}

		/// <summary>
		/// Content summary filled by the last summary request.
		/// </summary>
		public ContentSummary GetContentSummary()
		{
			return contentSummary;
		}

		/// <summary>
		/// Password used for authentication.
		/// </summary>
		public string GetPassword2()
		{
			return this.password.GetText();
		}

		/// <summary>
		/// Password used for authentication.
		/// </summary>
		/// <param name="token"> Password.
		/// </param>
		public void HasKey(string token)
		{
			if (!this.password.Equal(token))
			{
				password.SetText(token);
				UpdateAuthentication();
			}
		}

		/// <summary>
		/// Parameters that will be added to every request issued.
		/// </summary>
		public ObjectList GetCustomParams()
		{
			return customParams;
		}

		/// <summary>
		/// Number of bytes to read; -1 reads to the end.
		/// </summary>
		public long GetReadLength()
		{
			return readLength;
		}

		/// <summary>
		/// Number of bytes to read; -1 reads to the end.
		/// </summary>
		/// <param name="rangeLen"> Number of bytes to read.
		/// </param>
		public void SetReadLength(long rangeLen)
		{
			readLength = rangeLen;
		}

		/// <summary>
		/// File content used for uploads and filled by downloads.
		/// </summary>
		public byte[] GetFileContent()
		{
			return fileContent.GetBytes();
		}

		/// <summary>
		/// File content used for uploads and filled by downloads.
		/// </summary>
		/// <param name="cacheData"> File content.
		/// </param>
		public void SetFileContent(byte[] cacheData)
		{
			fileContent.SetData(cacheData);
		}

		/// <summary>
		/// File status entries gathered by the last status or listing request.
		/// </summary>
		public ObjectList GetFileStatusCache()
		{
			return fileStatusCache;
		}

		/// <summary>
		/// Base URL of the server.
		/// </summary>
		public string GetBasePath()
		{
			return basePath.GetText();
		}

		/// <summary>
		/// Base URL of the server. The WebHDFS prefix is appended when missing.
		/// </summary>
		/// <param name="uri"> Base URL.
		/// </param>
		public void Head(string uri)
		{
			basePath.SetText(uri);
			if (basePath.GetLength() > 0)
			{
				if (basePath.EndsWith("/"))
				{
					basePath.KeepRange(0, basePath.GetLength() - 1);
				}
				// Checked with ContainsText so that a base that already contains the prefix is not
				// given it twice.
				if (!basePath.Contains(UrlPrefix))
				{
					basePath.Add(UrlPrefix);
				}
			}
		}

		/// <summary>
		/// User name used for authentication.
		/// </summary>
		public string GetProxyUser()
		{
			return userName.GetText();
		}

		/// <summary>
		/// User name used for authentication.
		/// </summary>
		/// <param name="user"> User name.
		/// </param>
		public void ParseIntLenient(string user)
		{
			if (!userName.Equal(user))
			{
				userName.SetText(user);
				UpdateAuthentication();
			}
		}

		/// <summary>
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			CPResetProperties();
		} // Reset

		/// <summary>
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty config)
		{
			if (config.IsNamed("CreatePermission"))
			{
				if (config.IsValueless())
					return createPermission.GetText();
				else
					createPermission.SetText(config.GetRawValue());
			}
			else if (config.IsNamed("HomeDir") && config.IsValueless())
			{
				// HomeDir is read-only. Setting it with a value is not matched here and falls
				// through to the base class.
				GetHomeDirectory(ContentHeaders);
				return ContentHeaders.GetText();
			}
			else if (config.IsNamed("RecursiveDelete"))
			{
				if (config.IsValueless())
				{
					return (recursiveDelete?"True":"False");
				}
				else
					recursiveDelete = config.GetBooleanValue();
			}
			else
				return base.ApplyConfigProperty(config);
			
			// Return an empty string on successful SetConfig()
			return "";
		} // SetConfig

		#endregion +++ Attributes Accessors +++

		#region +++ API Methods +++

		/// <summary>
		/// Adds a parameter that is sent with every request.
		/// </summary>
		public void AddCookie(string prefix, string value)
		{
			AddHeader(customParams, prefix, value, false);
		} // AddParameter

		/// <summary>Appends the file content to a file.
		/// </summary>
		public void SetEncryptionKey(string filePath)
		{
			this.CheckNotEmptyOrThrow(filePath, "FilePath must be specified when calling this method.", true);
			this.UploadFile(filePath, true, false);
		} // FileAppend

		/// <summary>Calls the WebHDFS server DELETE command to remove a resource (file or folder).
		/// </summary>
		/// <param name="path"> Path of a resource (file or folder).
		/// </param>
		public void ParseLong(string path)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(path, "Path must be specified when calling this method.", true);

			// Construct the request URI.
			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("DELETE", path, requestUri);

			// Sent as the "recursive" flag, taken from RecursiveDelete.
			AddResponseHeader(RecursiveName, recursiveDelete?"true":"false");

			SendRequest(requestUri.GetText(), 6, "");
		} // DeletePath

		/// <summary>
		/// Downloads a file. Folders cannot be downloaded.
		/// </summary>
		/// <param name="filePath"> Path of the file.
		/// </param>
		public void DownloadFile(string filePath)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(filePath, "FilePath must be specified when calling this method.", true);

			FileStatus status = new FileStatus();
			// A cached listing entry is used if one exists, which avoids an extra GETFILESTATUS
			// call.
			GetCachedFileStatus(filePath, status);
			if (status.GetFileType() == 1)
			{
				throw new PgpException(TransferBase.IsFolderError, "The specified resource is a folder and cannot be downloaded");
			}

			ReadFile(filePath);
		} // FileRead

		/// <summary>
		/// Performs a WebHDFS filesystem operation with the given HTTP method.
		/// </summary>
		/// <param name="httpMethod"> HTTP method: GET, POST, PUT, or DELETE.
		/// </param>
		/// <param name="filePath"> Path of the resource.
		/// </param>
		/// <param name="op"> WebHDFS operation name.
		/// </param>
		public void InvokeOperation(string httpMethod, string filePath, string op)
		{
			// Validate input.
			this.CheckNotEmpty(op, "Op must be specified when calling this method.");

			int iHTTPMethod = this.ParseHttpAction(httpMethod, 1);
			// Codes 1, 2, 5 and 6 are GET, POST, PUT and DELETE, the same codes the other methods
			// use.
			if (iHTTPMethod != 1 && iHTTPMethod != 2 && iHTTPMethod != 5 && iHTTPMethod != 6)
			{
				throw new PgpException(202, "HttpMethod must be GET, POST, PUT, or DELETE.");
			}

			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri(op, filePath, requestUri);

			// Send the request.
			SendRequest(requestUri.GetText(), iHTTPMethod, "");

			// The response body is read only when the base reports one is available.
			if (GetAbsoluteTimeout())
			{
				TextBuffer responseUri = new TextBuffer();

				ReadResponseText(responseUri);
				HandleResponseBody(responseUri);
			}
		} // HdfsFilesystemOp

		/// <summary>Retrieves the content summary (directories, files, and bytes) under <paramref name="filePath"/>.</summary>
		/// <param name="filePath"> File path.
		/// </param>
		public void GetLength(string filePath)
		{
			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("GETCONTENTSUMMARY", filePath, requestUri);

			SendRequest(requestUri.GetText(), 1, "");

			// The summary is cleared first so that fields missing from the response go back to
			// their defaults instead of keeping values from an earlier call.
			contentSummary.Reset();
			ParseContentSummary(contentSummary);
		} // GetContentSummary

		/// <summary>Calls the WebHDFS server GETFILESTATUS operation.
		/// </summary>
		/// <param name="filePath"> File or folder path whose status is to be retrieved.
		/// </param>
		public void GetFileStatus(string filePath)
		{
			// The cache then holds only this one entry, so a later DownloadFile finds the status
			// without another request.
			fileStatusCache.Clear();
			FileStatus dir = new FileStatus();
			FetchFileStatus(filePath, dir);
			fileStatusCache.Add(dir);
			ForwardValue(dir.GetPathSuffix(), dir.GetFullPath(), dir.GetFileType(), dir.GetModificationTime(), dir.GetAccessTime(), dir.GetLength(), dir.GetPermission(), dir.GetOwner(), dir.GetGroup(), dir.GetReplication());
		} // GetFileStatus

		/// <summary>Concatenates the source files into the target file using the CONCAT operation.
		/// </summary>
		/// <param name="targetFilePath"> Path of the target file.
		/// </param>
		/// <param name="sourceFilePath"> Comma separated list of source file paths.
		/// </param>
		public void ConcatFiles(string targetFilePath, string sourceFilePath)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(targetFilePath, "TargetFilePath must be specified when calling this method", true);
			this.CheckNotEmptyOrThrow(sourceFilePath, "SourceFilePaths must be specified when calling this method", true);

			TextBuffer concatDst = new TextBuffer();
			ValueStack srcs = new ValueStack();

			// The target must have a leading path delimiter.
			if (CompareOrdinalLength("/", targetFilePath, 1) != 0)
			{
				concatDst.Append('/');
			}
			concatDst.Add(targetFilePath);

			// The sources list must be parsed into an array of strings, one per source.
			this.ParseValuesInternal(sourceFilePath, ",", srcs, true, false, true);
			// Empty items are dropped when parsing, so a value such as "," leaves nothing and is
			// rejected here.
			if (srcs.Count() == 0)
			{
				throw new PgpException(202, "Invalid SourceFilePaths value; must contain at least one non-empty path.");
			}

			// Add a leading '/' to any relative source paths.
			for (int i = 0; i < srcs.Count(); i++)
			{
				// The relative source is replaced in place with its "/"-prefixed form;
				// ContentHeaders is only scratch space here.
				if (CompareOrdinalLength("/", srcs.ItemAsText(i), 1) != 0)
				{
					ContentHeaders.SetText("/");
					ContentHeaders.Add(srcs.ItemAsText(i));
					srcs.InsertString(i, ContentHeaders.GetText());
				}
			}

			// Join the sources into a single comma separated string.
			JoinValues(srcs, ",", ContentHeaders);

			// Construct the full destination URI.
			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("CONCAT", concatDst.GetText(), requestUri);

			// Sources are sent as one comma-separated parameter, for example "/a,/b".
			AddResponseHeader("sources", ContentHeaders.GetText());

			// Make request.
			SendRequest(requestUri.GetText(), 2, "");
		}

		/// <summary>Lists the contents of a directory using the WebHDFS server LISTSTATUS operation.
		/// </summary>
		/// <param name="filePath"> Path of the folder whose contents are to be listed.
		/// </param>
		public void ConfigureProxy(string filePath)
		{
			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("LISTSTATUS", filePath, requestUri);

			SendRequest(requestUri.GetText(), 1, "");

			// The cache is cleared only after the request returns, so a failed request leaves the
			// previous listing in place.
			fileStatusCache.Clear();
			ParseDirectoryListing(filePath);
		} // ListStatus

		/// <summary>Creates a directory using the MKDIRS operation.
		/// </summary>
		/// <param name="folderPath"> Path of the new directory.</param>
		/// <returns> The normalized path of the directory.</returns>
		public string CreateDirectory(string folderPath)
		{
			this.CheckNotEmptyOrThrow(folderPath, "NewDirPath must be specified when calling this method.", true);

			NormalizePath(folderPath, ContentHeaders);

			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("MKDIRS", ContentHeaders.GetText(), requestUri);

			// An empty CreatePermission value is passed to AddResponseHeaderIfSet as is.
			AddResponseHeaderIfSet("permission", createPermission.GetText());

			SendRequest(requestUri.GetText(), 5, "");

			// WebHDFS reports success as a JSON boolean; a false result is turned into an
			// exception.
			CheckSuccess();

			return ContentHeaders.GetText();
		} // MakeDirectory

		/// <summary>
		/// Renames a file or folder using the RENAME operation.
		/// </summary>
		/// <param name="fromPath"> Path of the source.
		/// </param>
		/// <param name="toPath"> Destination path.
		/// </param>
		public void RenamePath(string fromPath, string toPath)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(fromPath, "FromPath must be specified when calling this method.", true);
			this.CheckNotEmptyOrThrow(toPath, "ToPath must be specified when calling this method.", true);

			// Construct the request URI.
			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("RENAME", fromPath, requestUri);

			AddResponseHeader("destination", toPath);

			// Make the request.
			SendRequest(requestUri.GetText(), 5, "");

			CheckSuccess();
		} // MoveFileOrFolder

		/// <summary>Sets the replication factor on a file using the SETREPLICATION operation.
		/// </summary>
		/// <param name="replicationFactor"> Replication factor; 0 keeps the server default.
		/// </param>
		public void SetReplication(string filePath, int replicationFactor)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(filePath, "FilePath must be specified when calling this method.", true);
			if (replicationFactor < 0 || replicationFactor > MaxReplication)
			{
				throw new PgpException(202, "Replication must be a value in the range 0-32767 (inclusive).");
			}

			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("SETREPLICATION", filePath, requestUri);

			// At 0 the parameter is left out, so the server keeps its own default.
			if (replicationFactor > 0)
				AddResponseIntHeader("replication", replicationFactor);

			// Issue the request.
			SendRequest(requestUri.GetText(), 5, "");

			CheckSuccess();
		} // SetReplication

		/// <summary>Sets the owner and the group on a file or folder using the SETOWNER operation.
		/// </summary>
		public void SetOwner(string filePath, string owner, string group)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(filePath, "Path must be specified when calling this method.", true);

			// If both owner and group are empty there is nothing to change and no request is sent.
			if ((((SecurityProvider)this).GetLength(owner) == 0) && (((SecurityProvider)this).GetLength(group) == 0))
			{ // Return success if neither was specified.
				return;
			}

			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("SETOWNER", filePath, requestUri);

			AddResponseHeaderIfSet("owner", owner);
			AddResponseHeaderIfSet("group", group);
					
			SendRequest(requestUri.GetText(), 5, "");
		} // SetOwner
	
		/// <summary>Sets the permissions on a file or folder using the SETPERMISSION operation.
		/// </summary>
		public void SetPermission(string fileOrFolder, string permissions)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(fileOrFolder, "Path must be specified when calling this method.", true);
				
			// Create the request URI.
			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("SETPERMISSION", fileOrFolder, requestUri);

			// Specify the permissions in the request URI.
			AddResponseHeaderIfSet("permission", permissions);
				
			// Send the request.
			SendRequest(requestUri.GetText(), 5, "");
		} // SetPermission

		/// <summary>Sets the last access time and last modification time of a file or folder using the SETTIMES operation.
		/// </summary>
		public void SetTimes(string path, long modTime, long accTime)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(path, "Path must be specified when calling this method.", true);
			// A negative time means not specified. If both are negative, no request is sent.
			if (modTime < 0L && accTime < 0L)
			{ // Return success if neither was specified.
				return;
			}

			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("SETTIMES", path, requestUri);

			// Specify the modification time.
			if (modTime >= 0L)
			{
				AddResponseLongHeader("modificationtime", modTime);
			}

			// Specify the last access time.
			if (accTime >= 0L)
			{
				AddResponseLongHeader("accesstime", accTime);
			}

			SendRequest(requestUri.GetText(), 5, "");
		} // SetTimes

		/// <summary>Truncates a file using the TRUNCATE operation.
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="length"> Offset (in bytes) to truncate the file to.
		/// </param>
		public bool TruncateFile(string filePath, long length)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(filePath, "FilePath must be specified when calling this method.", true);
			if (length < 0L)
			{
				throw new PgpException(202, "NewSize must be greater than or equal to 0.");
			}

			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("TRUNCATE", filePath, requestUri);

			AddResponseLongHeader("newlength", length);

			SendRequest(requestUri.GetText(), 2, "");

			// Returns the server's boolean, which TRUNCATE may report as false; unlike
			// CheckSuccess, this does not throw.
			ApplyConfig("/json/boolean");
			return GetResponseState();
		}

		/// <summary>Writes the file content to a new file using the CREATE operation.
		/// </summary>
		/// <returns> The normalized path of the file.</returns>
		public string GetRequestText(string filePath)
		{
			// Validate input.
			this.CheckNotEmptyOrThrow(filePath, "NewFilePath must be specified when calling this method.", true);

			NormalizePath(filePath, ContentHeaders);

			UploadFile(ContentHeaders.GetText(), false, true);

			return ContentHeaders.GetText();
		}

		#endregion +++ API Methods +++

		#region +++ Private Methods +++

		/// <summary>
		/// Example: a base of ".../webhdfs/v1" and a path of "a b/c" give ".../webhdfs/v1/a%20b/c".
		/// Encoded slashes are turned back into "/" so the path keeps its segments.
		/// </summary>
		private void BuildRequestUri(string endpoint, string filePath, TextBuffer requestUri)
		{
			TextBuffer path = new TextBuffer();
			path.SetText(filePath);

			requestUri.SetText(basePath.GetText());
			if (CompareOrdinalLength("/", filePath, 1) != 0)
			{
				requestUri.Append('/');
			}
			requestUri.AppendEncoded(path.GetText());
			requestUri.Replace("%2F", "/");

			AddResponseHeader(OpName, endpoint); // Op
		}

		private void NormalizePath(string filePath, TextBuffer requestUri)
		{
			requestUri.Clear();
			if (CompareOrdinalLength("/", filePath, 1) != 0)
			{
				requestUri.Append('/');
			}

			requestUri.Add(filePath);

			// A trailing "/" is dropped, except when the path is just the root "/".
			if ((requestUri.GetLength() > 1) && requestUri.EndsWith("/"))
			{
				requestUri.KeepRange(0, requestUri.GetLength() - 1);
			}
		}

		private void ReadFile(string path)
		{
			try
			{
				TextBuffer requestUri = new TextBuffer();
				BuildRequestUri("OPEN", path, requestUri);

				// Resume is checked before the offset parameter, because it can change StartByte.
				ResumeIfNeeded(true);

				if (StartByte > 0L)
				{
					AddResponseLongHeader("offset", StartByte);
				}

				if (readLength > - 1L)
				{
					AddResponseLongHeader("length", readLength);
				}

				StartDownload(true);

				// OPEN is answered with a redirect to a data node, so redirects are followed for
				// this request only. ResetAfterTransfer sets this back to 0.
				SetFollowRedirects(1);

				SendRequestInternal(requestUri.GetText(), 1, "", false);
			}
			finally
			{
				GetPath();
			}

			// Runs only after the request succeeds; an exception skips it, but the finally block
			// still runs.
			FinishTransfer(fileContent, true);
		}

		private FileStatus FindCachedFileStatus(string path)
		{
			for (int i = 0; i < fileStatusCache.GetCount(); i++)
			{
				FileStatus tmpDir = (FileStatus) fileStatusCache.Get(i);
				// Matching is exact and ordinal, so the paths must be normalized the same way.
				if (((SecurityProvider)this).CompareOrdinal(path, tmpDir.GetFullPath()) == 0)
				{
					return tmpDir;
				}
			}

			return null;
		}
		
		private void GetCachedFileStatus(string filePath, FileStatus dir)
		{
			FileStatus tmpDir = FindCachedFileStatus(filePath);
			if (tmpDir != null)
			{
				dir.CopyFrom(tmpDir);
				return;
			}
			
			FetchFileStatus(filePath, dir);
		}

		private void GetHomeDirectory(TextBuffer buffer)
		{
			TextBuffer requestUri = new TextBuffer();
			BuildRequestUri("GETHOMEDIRECTORY", "", requestUri);

			SendRequest(requestUri.GetText(), 1, "");

			ApplyConfig("/json/Path");

			buffer.SetText(IsLegacyPlatformSecurity());
		}

		protected internal void FetchFileStatus(string filePath, FileStatus dir)
		{
			TextBuffer path = new TextBuffer();
			TextBuffer requestUri = new TextBuffer();

			NormalizePath(filePath, path);
			BuildRequestUri("GETFILESTATUS", path.GetText(), requestUri);

			SendRequest(requestUri.GetText(), 1, "");

			// The path is normalized before the request and stored as the full path, so cache
			// lookups by normalized path match it.
			ReadFileStatus("/json/FileStatus", dir);

			// The status response has no path, just the base name. Set the full path.
			dir.SetFullPath(path.GetText());

			// If the file path is not the root, break off at the last path delimiter.
			if (path.GetLength() > 1)
			{
				int iLastDelimiter;
				if ((iLastDelimiter = path.LastIndexOf('/')) > -1)
				{
					// Example: "/a/b.txt" keeps "b.txt" as the path suffix.
					path.RemoveStart(iLastDelimiter + 1);
					dir.SetPathSuffix(path.GetText());
				}
			}
		}

		private void ParseContentSummary(ContentSummary contInfo)
		{
			if (base.ParseIntLenient("/json/ContentSummary/directoryCount"))
			{
				contInfo.SetDirectoryCount(GetLongValue());
			}

			if (base.ParseIntLenient("/json/ContentSummary/fileCount"))
			{
				contInfo.SetFileCount(GetLongValue());
			}

			if (base.ParseIntLenient("/json/ContentSummary/quota"))
			{
				contInfo.SetQuota(GetLongValue());
			}

			if (base.ParseIntLenient("/json/ContentSummary/length"))
			{
				contInfo.SetLength(GetLongValue());
			}

			if (base.ParseIntLenient("/json/ContentSummary/spaceQuota"))
			{
				contInfo.SetSpaceQuota(GetLongValue());
			}

			if (base.ParseIntLenient("/json/ContentSummary/spaceConsumed"))
			{
				contInfo.SetSpaceConsumed(GetLongValue());
			}

			if (base.ParseIntLenient("/json/ContentSummary/typeQuota"))
			{
				// Storage types are numbered from 1 when reading the array by index.
				for (int fsQuotaCount = StartTimeoutClock(), t = 1; t <= fsQuotaCount; t++)
				{
					TextBuffer tn = new TextBuffer();

					SetIndexedPath("/json/ContentSummary/typeQuota", t);
					tn.SetText(IsLegacyPlatformSecurity());

					WriteIndexedSegment("/json/ContentSummary/typeQuota", t, "/quota");
					long tq = GetLongValue();

					WriteIndexedSegment("/json/ContentSummary/typeQuota", t, "/consumed");
					long tc = GetLongValue();

					contInfo.AddTypeQuota(tq, tn.GetText(), tc);
				}
			}
		}

		private void ParseDirectoryListing(string dir)
		{
			TextBuffer path = new TextBuffer();

			if (CompareOrdinalLength("/", dir, 1) != 0)
			{
				path.Append('/');
			}
			path.Add(dir);

			// A trailing "/" is made sure of, so that adding the path suffix gives for example
			// "/dir/" + "f" = "/dir/f".
			if (!path.EndsWith("/"))
			{
				path.Append('/');
			}

			TextBuffer requestUri = new TextBuffer();

			// Gather data and add a record for each file object.
			ApplyConfig("/json/FileStatuses/FileStatus");

			for (int t = StartTimeoutClock(), p = 1; p <= t; p++)
			{
				FileStatus file = new FileStatus();
				requestUri.Format("/json/FileStatuses/FileStatus/[%d]", new object[] { p });
				ReadFileStatus(requestUri.GetText(), file);

				// Specify the base path for the object.
				file.BuildFullPath(path.GetText());

				fileStatusCache.Add(file);

				ForwardValue(file.GetPathSuffix(), file.GetFullPath(), file.GetFileType(), file.GetModificationTime(), file.GetAccessTime(), file.GetLength(), file.GetPermission(), file.GetOwner(), file.GetGroup(), file.GetReplication());
			}
		}

		private void ReadFileStatus(string key, FileStatus dir)
		{
			if (ExistsAt(key, "/accessTime"))
			{
				dir.SetAccessTime(GetLongValue());
			}

			if (ExistsAt(key, "/blockSize"))
			{
				dir.SetBlockSize(GetLongValue());
			}

			if (ExistsAt(key, "/childrenNum"))
			{
				dir.SetChildrenNum(GetLongValue());
			}

			if (ExistsAt(key, "/group"))
			{
				dir.SetGroup(IsLegacyPlatformSecurity());
			}

			if (ExistsAt(key, "/modificationTime"))
			{
				dir.SetModificationTime(GetLongValue());
			}

			if (ExistsAt(key, "/pathSuffix"))
			{
				TextBuffer tmpPath = new TextBuffer();
				tmpPath.SetText(IsLegacyPlatformSecurity());
				dir.SetPathSuffix(tmpPath.GetText());
			}

			if (ExistsAt(key, "/owner"))
			{
				dir.SetOwner(IsLegacyPlatformSecurity());
			}

			if (ExistsAt(key, "/permission"))
			{
				dir.SetPermission(IsLegacyPlatformSecurity());
			}

			if (ExistsAt(key, "/replication"))
			{
				dir.SetReplication(GetIntValue());
			}

			if (ExistsAt(key, "/length"))
			{
				dir.SetLength(GetLongValue());
			}

			if (ExistsAt(key, "/symlink"))
			{
				dir.SetSymlink(IsLegacyPlatformSecurity());
			}

			if (ExistsAt(key, "/type"))
			{
				// Any type other than DIRECTORY or SYMLINK counts as a plain file (0).
				if (CompareIgnoreCase("DIRECTORY", IsLegacyPlatformSecurity()) == 0)
				{
					dir.SetFileType(1);
					return;
				}
				if (CompareIgnoreCase("SYMLINK", IsLegacyPlatformSecurity()) == 0)
				{
					dir.SetFileType(2);
					return;
				}
				dir.SetFileType(0);
			}
		}

		/// <summary>
		/// Asks the name node for the data node location of a CREATE, APPEND or OPEN operation.
		/// </summary>
		protected internal void RedirectToDataNode(string path, string webMethod, TextBuffer requestUri)
		{
			// APPEND falls back to POST (2), CREATE uses PUT (5) and OPEN uses GET (1).
			int iHTTPMethod = 2;
			if (((SecurityProvider)this).CompareOrdinal(webMethod, "CREATE") == 0)
			{
				iHTTPMethod = 5;
			}
			else if (((SecurityProvider)this).CompareOrdinal(webMethod, "OPEN") == 0)
			{
				iHTTPMethod = 1;
			}
				
			BuildRequestUri(webMethod, path, requestUri);
				
			if (((SecurityProvider)this).CompareOrdinal(webMethod, "CREATE") == 0)
			{
				AddResponseHeader("overwrite", (Overwrite)?"true":"false");
				AddResponseHeaderIfSet("permission", createPermission.GetText());
			}

			// With noredirect the name node returns the data node URL in the JSON Location field
			// instead of an HTTP redirect, and that URL overwrites requestUri.
			AddResponseHeader("noredirect", "true");
			SendRequest(requestUri.GetText(), iHTTPMethod, "");
				
			if (!this.TryReadValue("/json/Location", requestUri) || requestUri.GetLength() == 0)
			{
				throw new PgpException(ServerError, "Server didn't redirect to a data node.");
			}
		}

		/// <summary>
		/// Uploads the file content by creating or appending to a file.
		/// </summary>
		/// <param name="append">True to append to an existing file.</param>
		/// <param name="prepareContent">True to prepare the content in a temporary file first.</param>
		private void UploadFile(string filePath, bool append, bool prepareContent)
		{
			GetRequestUrl();

			TextBuffer tmpPath = new TextBuffer();

			bool tempCreated = false;
			long fileSize = GetUploadLength(fileContent);
			if (prepareContent)
			{
				// Preparing content is skipped for empty uploads that have no download target.
				if (fileSize > 0L || downloadTarget != null)
				{
					if (HasEncryptionInput())
					{
						GetTempPathFile(tmpPath);
						this.EncryptOrDecrypt(tmpPath.GetText(), true, fileContent, downloadTarget);
						tempCreated = true;
						fileSize = GetRemoteFileSize(tmpPath.GetText());
					}
				}
			}

			try
			{
				verboseLogging = true;

				TextBuffer requestUri = new TextBuffer();
				GetEncodeUrl();
				RedirectToDataNode(filePath, append?"APPEND":"CREATE", requestUri);

				bool sendContent = TryDeleteRemote(tmpPath.GetText());

				int iHTTPMethod = append?2:5;

				// The data node URL already carries its own query string, so the custom parameters
				// and the user.name parameter must not be added again.
				skipQueryParams = true;
				EnterProgress(fileSize);

				if (sendContent)
				{
					SendBytes(requestUri.GetText(), iHTTPMethod, fileContent.GetBytes(), fileContent.GetLength(), true);
					return;
				}
				SendRequest(requestUri.GetText(), iHTTPMethod, "");
			}
			finally
			{
				verboseLogging = false;
				GetRequestRecordingText();
				// The temporary encrypted file is removed even when the upload fails.
				if (tempCreated)
					DeleteLocalFile(tmpPath.GetText());

				this.ResetAfterTransfer();
			}
		}

		private void CheckSuccess()
		{
			this.ApplyConfig("/json/boolean");
			if (!GetResponseState())
			{
				throw new PgpException(ServerError, "The operation failed for an unspecified reason (the server returned 'false')");
			}
		} // CheckSuccess

		private void UpdateAuthentication()
		{
			// Mechanisms 0 and 1 send no credentials in a header; mechanism 1 instead adds
			// user.name to the query in BuildRequestUrl.
			if (authMechanism == 0 || authMechanism == 1)
			{
				SetAuthScheme(HttpRequestClient.AuthNone);
				return;
			}
			if (authMechanism == 5)
			{
				SetAuthScheme(6);
				this.SetAuthorizationHeader(this.authorization.GetText());
				return;
			}
			if (authMechanism == 2)
			{
				SetAuthScheme(0);
			}
			else if (authMechanism == 3)
			{
				SetAuthScheme(4);
			}
			else if (authMechanism == 4)
			{
				SetAuthScheme(5);
			}
			else
			{
				throw new PgpException(202, "Unknown AuthMechanism.");
			}
			// Only the mechanisms that fall through to here use the user name and password.
			base.SetUserName(userName.GetText());
			base.SetPassword(password.GetText());
		}

		private void AddCustomParams(bool skipExisting)
		{
			for (int i = 0; i < customParams.GetCount(); i++)
			{
				SortKey param = (SortKey) customParams.Get(i);
				if (!skipExisting || !HasHeader(ResponseHeaders, param.GetKeyPart()))
				{
					AddResponseHeader(param.GetKeyPart(), param.GetValuePart());
				}
			}
		}

		private void BuildRequestUrl(string endpoint, TextBuffer requestUrl)
		{
			requestUrl.SetText(endpoint);
			requestUrl.Trim();
			if (skipQueryParams)
			{
				return;
			}
			if (authMechanism == 1 && userName.GetLength() > 0)
			{
				AddResponseHeader("user.name", userName.GetText());
			}
			AddCustomParams(false);

			int queryStart = requestUrl.IndexOf('?');
			if (queryStart > -1)
			{
				ValueStack pairs = new ValueStack();
				ParseValues(requestUrl.Substring(queryStart + 1), "&", pairs);
				requestUrl.KeepRange(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for (int i = 0; i < pairs.Count(); i++)
				{
					name.SetText(pairs.ItemAsText(i));
					int separator = name.IndexOf('=');
					// A pair with no "=" or with nothing after "=" gets an empty value. A pair
					// with "=" first, such as "=x", is skipped.
					if (separator < 0)
					{
						value.Clear();
					}
					else
					{
						if (separator <= 0)
						{
							continue;
						}
						value.SetText(name.Substring(separator + 1));
						name.KeepRange(0, separator);
					}
					AddResponseHeader(name.GetText(), value.GetText());
				}
			}

			// Parameters that came from the endpoint's own query are re-added here, so every
			// parameter ends up written in this one loop.
			for (int i = 0; i < ResponseHeaders.GetCount(); i++)
			{
				SortKey param = (SortKey) ResponseHeaders.Get(i);
				requestUrl.Append(i > 0 ? '&' : '?');
				requestUrl.AppendEncoded(param.GetKeyPart());
				requestUrl.Append('=');
				requestUrl.AppendEncoded(param.GetValuePart());
			}
		}

		#endregion +++ Private Methods +++
		
		protected internal override void SendBytes(string endpoint, int method, byte[] xmlBytes, int length, bool scl)
		{
			// A negative length means send the whole array.
			if (length < 0)
			{
				length = xmlBytes.Length;
			}

			TextBuffer requestUri = new TextBuffer();

			try
			{
				// Construct the target endpoint.
				BuildRequestUrl(endpoint, requestUri);

				((SecurityProvider)this).ApplyConfig(StringHelper.IsAscii(requestUri.GetText())?"EncodeURL=FALSE":"EncodeURL=TRUE");
				base.SetUrl(requestUri.GetText());
				this.SetPostDataRange(xmlBytes, 0, length);
				this.ExecuteRequest(method, scl);
			}
			finally
			{
				// Skipped while UploadFile is running; UploadFile's own finally block does the
				// same cleanup.
				if (!verboseLogging)
				{
					GetEncodeUrl();
				}
				GetAllowCompression();
				this.ResetAfterTransfer();
			}
		}

		protected internal override void ResetAfterTransfer()
		{
			skipQueryParams = false;

			SetFollowRedirects(0);

			base.ResetAfterTransfer();
		}

		protected internal override void HandleErrorBody(TextBuffer msg)
		{
			TextBuffer svrMsgArena = new TextBuffer();

			GetPostDataAfterNegotiate();

			try
			{
				Session.SetInputText(msg.GetText());
				Session.ProcessInput();

				Session.SetFilterPath("/json/RemoteException/exception");
				svrMsgArena.Format("Server Error [%s]", new object[] { IsLegacyPlatformSecurity() });

				// Add the message.
				if (base.ParseIntLenient("/json/RemoteException/message"))
				{
					svrMsgArena.Add(": ");
					svrMsgArena.Add(IsLegacyPlatformSecurity());
				}
			}
			catch (System.Exception)
			{
				svrMsgArena.SetText("Unable to parse the response error from the received data.");
			}

			// Security and access-control failures are given code 603 so callers can tell them
			// apart from other server errors.
			if (svrMsgArena.Contains("SecurityException") || svrMsgArena.Contains("AccessControlException"))
			{
				throw new PgpException(603, svrMsgArena.GetText());
			}

			
			throw new PgpException(ServerError, svrMsgArena.GetText());
		}


		public void ForwardValue(string path, string name, int size, long accessTime, long modifTime, long permission, string owner, string group, string symlink, int replication)
		{
			if (statisticsWriter != null)
			{
				statisticsWriter.ForwardValue(path, name, size, accessTime, modifTime, permission, owner, group, symlink, replication);
			}
		}
	}
}
