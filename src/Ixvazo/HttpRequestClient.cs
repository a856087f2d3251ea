using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Ixvazo
{
	
	/// <summary>
	/// HTTP/1.1 client on top of the transfer client. A request connects (with TLS for https),
	/// sends the request line, headers and body, then pumps events until the response is complete.
	/// The response is parsed as it arrives: status line, headers, and a body framed by
	/// Content-Length, chunked transfer coding, or the close of the connection. Subclasses hook in
	/// through the Raise*/Forward* methods and through AppendCustomHeaders.
	/// </summary>
	internal class HttpRequestClient : FileTransfer
	{
		
		public const string Version10String = "1.0";
		
		public const string Version11String = "1.1";
		
		public const string Version20String = "2.0";
		
		public const int AuthBasic = 0;
		
		public const int AuthDigest = 1;
		
		public const int AuthProprietary = 2;
		
		public const int AuthNone = 3;
		
		public const int AuthNtlm = 4;
		
		public const int AuthNegotiate = 5;
		
		public const int AuthOAuth = 6;
		
		public const int RedirectNever = 0;
		
		public const int RedirectAlways = 1;
		
		public const int RedirectSameScheme = 2;
		
		public const int RedirectFireEvent = 3;
		
		public const int RequestNone = 0;
		
		public const int RequestGet = 1;
		
		public const int RequestPost = 2;
		
		public const int RequestPut = 5;
		
		public const int RequestReset = 4;
		
		public const int RequestHead = 3;
		
		public const int RequestDelete = 6;
		
		public const int ProtocolError = 151;
		
		public const int RedirectError = 163;
		
		public const int ConnectionClosedError = 32000;
		
		private const int MaxRedirects = 20;
		
		private const int ResponseStatus = 0;
		
		private const int ResponseHeaders = 1;
		
		private const int ResponseBody = 2;
		
		private const int ResponseDone = 3;
		
		private const int ResponseChunkSize = 4;
		
		private const int ResponseChunkData = 5;
		
		private const int ResponseChunkEnd = 6;
		
		private const int ResponseTrailer = 7;
		
		/// <summary>
		/// Scheme names: a URL without a scheme gets DefaultScheme, and HttpsScheme selects TLS.
		/// Subclasses speaking another protocol over HTTP replace them.
		/// </summary>
		protected internal string DefaultScheme = "http";
		
		protected internal string HttpScheme = "http";
		
		protected internal string HttpsScheme = "https";
		
		/// <summary>
		/// 0 status line, 1 headers, 2 body, 3 done; the chunked states follow.
		/// </summary>
		protected internal int ResponseState = ResponseDone;
		
		/// <summary>
		/// Header fields of the last response, as TextAccumulator name/value pairs.
		/// </summary>
		protected internal ObjectList RequestHeaders = new ObjectList();
		
		protected internal byte[] SentHeaderBytes = SecurityProvider.EmptyBytes;
		
		private string url = "";
		
		private string scheme = "http";
		
		private string host = "";
		
		private int port = 80;
		
		private string path = "/";
		
		private string methodOverride = "";
		
		private string httpVersion = Version11String;
		
		private string accept = "";
		
		private bool allowCompression;
		
		private string authorization = "";
		
		private int authScheme = AuthBasic;
		
		private string userName = "";
		
		private string password = "";
		
		private string contentType = "";
		
		private int followRedirects = RedirectNever;
		
		private string from = "";
		
		private string ifModifiedSince = "";
		
		private string otherHeaders = "";
		
		private byte[] postData;
		
		private string pragma = "";
		
		private string rangeSpec = "";
		
		private string referer = "";
		
		private long transferLimit;
		
		private string userAgent = "";
		
		private bool preAuthenticate;
		
		private bool encodeUrl;
		
		private bool useChunkedEncoding;
		
		private CertificateManager2 sslClientCertificate;
		
		private ObjectList cookies = new ObjectList();
		
		private ProxySettings proxy;
		
		private string statusLine = "";
		
		private string responseHeaders = "";
		
		private string returnedContentType = "";
		
		private ByteBuffer2 responseBody = new ByteBuffer2();
		
		private ByteBuffer2 pending = new ByteBuffer2();
		
		private long contentLength = -1;
		
		private long chunkRemaining;
		
		private long bodyReceived;
		
		private bool responseChunked;
		
		private bool responseKeepAlive;
		
		private bool readUntilClose;
		
		private bool noResponseBody;
		
		private string contentEncoding = "";
		
		private string location = "";
		
		private int statusCode;
		
		private bool busy;
		
		private bool bodyDropped;
		
		private bool appendToFile;
		
		private bool transferredRequest;

		public HttpRequestClient(object sink, object owner) : base(sink, owner)
		{
		}

		public virtual void Get(string requestUrl)
		{
			this.SetUrl(requestUrl);
			this.StartRequest(RequestGet);
		}

		public virtual void Post(string requestUrl)
		{
			this.SetUrl(requestUrl);
			this.StartRequest(RequestPost);
		}

		public virtual void Put(string requestUrl)
		{
			this.SetUrl(requestUrl);
			this.StartRequest(RequestPut);
		}

		public virtual void Head(string requestUrl)
		{
			this.SetUrl(requestUrl);
			this.StartRequest(RequestHead);
		}

		public virtual void Delete(string requestUrl)
		{
			this.SetUrl(requestUrl);
			this.StartRequest(RequestDelete);
		}

		/// <summary>
		/// Kind 4 only clears the request settings. Every other kind sends one request, following
		/// redirects as the policy allows. A final status of 300 or more is raised as error 151.
		/// </summary>
		public virtual void StartRequest(int kind)
		{
			this.ExecuteRequest(kind);
		}

		/// <summary>
		/// The HTTP request itself, also where a subclass gives StartRequest other operations
		/// (SoapClientCall's SOAP calls).
		/// </summary>
		public void ExecuteRequest(int kind)
		{
			if (kind == RequestReset)
			{
				// Not the virtual Reset: SoapClientCall's Reset starts this very request.
				this.ResetRequest();
				return ;
			}
			
			lock (base.SyncLock)
			{
				if (this.busy)
				{
					throw new PgpException(StateError, "Operation in progress.");
				}
				
				this.busy = true;
				// One timeout clock covers the whole request, redirects included. Starting it also
				// clears an error left over from an earlier request.
				bool startedClock = base.TimeoutStart == 0L;
				if (startedClock)
				{
					this.ResetSession();
				}
				
				try
				{
					this.PerformRequest(kind);
				}
				finally
				{
					this.busy = false;
					if (startedClock)
					{
						base.TimeoutStart = 0L;
						if (base.SynchronizeEvents)
						{
							this.RestorePreviousThread();
						}
					}
				}
			}
		}

		public virtual int GetRequestKind()
		{
			return RequestNone;
		}

		public bool IsIdle()
		{
			return !this.busy;
		}

		private void PerformRequest(int kind)
		{
			if (this.url == null || this.url.Length == 0)
			{
				throw new PgpException(ArgumentError, "No URL specified.");
			}
			
			string method = this.MethodName(kind);
			this.bodyDropped = false;
			for (int redirects = 0; ; redirects++)
			{
				// Not the virtual ResetTransferState: subclasses override that one as their
				// component reset (ServiceMetadataLookup clears its participant there).
				this.ClearResponse();
				this.SendRequest(method, kind);
				this.ReceiveResponse(method);
				this.FinishBody();
				if (!this.responseKeepAlive)
				{
					this.CloseConnection();
				}
				
				if (this.statusCode >= 300 && this.statusCode < 400 && this.statusCode != 304 && this.location.Length > 0)
				{
					string target = this.ResolveLocation(this.location);
					bool[] accept = new bool[] {this.followRedirects == RedirectAlways || (this.followRedirects == RedirectSameScheme && SameScheme(target, this.url))};
					this.RaiseRedirect(target, accept);
					if (this.followRedirects == RedirectNever || !accept[0])
					{
						throw new PgpException(RedirectError, "Redirection not followed: " + this.statusLine);
					}
					
					if (redirects >= MaxRedirects)
					{
						throw new PgpException(RedirectError, "Too many redirects.");
					}
					
					this.SetUrl(target);
					if (this.statusCode == 303 || ((this.statusCode == 301 || this.statusCode == 302) && method == "POST"))
					{
						// The redirected request is a plain GET: the body is not sent again.
						method = "GET";
						kind = RequestGet;
						this.bodyDropped = true;
					}
					
					continue;
				}
				
				if (this.statusCode >= 300)
				{
					throw new PgpException(ProtocolError, "HTTP protocol error. " + this.statusLine);
				}
				
				return ;
			}
		}

		private string MethodName(int kind)
		{
			if (this.methodOverride != null && this.methodOverride.Length > 0)
			{
				return this.methodOverride;
			}
			
			switch (kind)
			{
				case RequestPost:
					return "POST";
				case RequestPut:
					return "PUT";
				case RequestHead:
					return "HEAD";
				case RequestDelete:
					return "DELETE";
				default:
					return "GET";
			}
		}

		private static bool SameScheme(string first, string second)
		{
			int a = first.IndexOf("://", StringComparison.Ordinal);
			int b = second.IndexOf("://", StringComparison.Ordinal);
			if (a < 0 || b < 0)
			{
				return true;
			}
			
			return string.Compare(first.Substring(0, a), second.Substring(0, b), StringComparison.OrdinalIgnoreCase) == 0;
		}

		private string ResolveLocation(string target)
		{
			if (target.IndexOf("://", StringComparison.Ordinal) > 0)
			{
				return target;
			}
			
			string origin = this.scheme + "://" + this.host + (this.IsDefaultPort() ? "" : ":" + this.port);
			if (target.StartsWith("/", StringComparison.Ordinal))
			{
				return origin + target;
			}
			
			string basePath = this.path;
			int query = basePath.IndexOf('?');
			if (query >= 0)
			{
				basePath = basePath.Substring(0, query);
			}
			
			int slash = basePath.LastIndexOf('/');
			return origin + (slash >= 0 ? basePath.Substring(0, slash + 1) : "/") + target;
		}

		private bool IsSecureScheme()
		{
			return string.Compare(this.scheme, this.HttpsScheme, StringComparison.OrdinalIgnoreCase) == 0;
		}

		private bool IsDefaultPort()
		{
			return this.port == (this.IsSecureScheme() ? 443 : 80);
		}

		private void SendRequest(string method, int kind)
		{
			byte[] body = this.RequestBody(method);
			byte[] head = this.GetRequestBytes(method, body);
			bool https = this.IsSecureScheme();
			bool viaProxy = this.proxy != null && this.proxy.GetHost().Length > 0 && !https;
			string connectHost = viaProxy ? this.proxy.GetHost() : this.host;
			int connectPort = viaProxy ? this.proxy.GetPort() : this.port;
			if (this.IsConnected() && (!this.GetRemoteHost().Equals(connectHost, StringComparison.OrdinalIgnoreCase) || this.GetRemotePort() != connectPort || this.IsConnectionModeSet() != https))
			{
				this.CloseConnection();
			}
			
			if (!this.IsConnected())
			{
				this.SetConnectionModeEnabled(https);
				this.SetRemoteHost(connectHost);
				this.SetRemotePort(connectPort);
				base.ConnectInternal(true);
				while (!this.IsConnected())
				{
					if (((SecurityProvider) this).LastError != null)
					{
						throw ((SecurityProvider) this).LastError;
					}
					
					((ExpectSession) this).GetSyncLock();
				}
			}
			
			this.ConfigureReceiveMode(SecurityProvider.EmptyBytes, this.GetMaxLineLength(), false);
			this.SetSendEnabled(true);
			this.pending.Clear();
			this.ResponseState = ResponseStatus;
			this.noResponseBody = (method == "HEAD");
			this.SentHeaderBytes = head;
			base.SendRaw(head, 0, head.Length);
			if (body != null && body.Length > 0)
			{
				this.SendBody(body);
			}
			else if (this.DataStream != null && !this.bodyDropped && (method == "POST" || method == "PUT"))
			{
				this.SendStream(this.DataStream);
			}
		}

		/// <summary>
		/// Closes the connection and pumps events until the close has completed.
		/// </summary>
		private void CloseConnection()
		{
			if (!this.IsConnected())
			{
				return ;
			}
			
			this.Disconnect();
			while (this.IsConnected())
			{
				((ExpectSession) this).GetSyncLock();
			}
		}

		private byte[] RequestBody(string method)
		{
			// A GET or HEAD sends no body, whatever post data an earlier request left.
			if (this.bodyDropped || method == "GET" || method == "HEAD")
			{
				return null;
			}
			
			byte[] head = this.postData != null ? this.postData : SecurityProvider.EmptyBytes;
			if (this.LocalPath.Length > 0 && this.DataStream == null && (method == "POST" || method == "PUT"))
			{
				// The file follows the post data, as a FrontPage RPC "put document" sends it.
				try
				{
					return StringHelper.Concat(head, File.ReadAllBytes(this.LocalPath));
				}
				catch (IOException)
				{
					throw new PgpException(304, "Cannot read file \"" + this.LocalPath + "\".");
				}
			}
			
			return head.Length > 0 ? head : null;
		}

		private void SendBody(byte[] body)
		{
			this.ProgressTrackers[0].SetTotal(body.Length);
			this.ForwardLimit(0);
			int offset = 0;
			while (offset < body.Length)
			{
				int count = Math.Min(16384, body.Length - offset);
				byte[] part = new byte[count];
				Array.Copy(body, offset, part, 0, count);
				this.SendBytes(part);
				offset += count;
				this.ForwardChunk(0, offset, this.ProgressTrackers[0].ComputePercent(offset), part);
			}
			
			this.ForwardCount(0);
		}

		/// <summary>
		/// A stream of unknown length is sent with chunked transfer coding.
		/// </summary>
		private void SendStream(ByteStream2 source)
		{
			this.ForwardLimit(0);
			byte[] buffer = new byte[16384];
			long sent = 0;
			bool chunked = this.useChunkedEncoding || !source.IsSeekable();
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				byte[] part = new byte[read];
				Array.Copy(buffer, 0, part, 0, read);
				if (chunked)
				{
					this.SendBytes(Encoding.ASCII.GetBytes(read.ToString("X") + "\r\n"));
					this.SendBytes(part);
					this.SendBytes(Encoding.ASCII.GetBytes("\r\n"));
				}
				else
				{
					this.SendBytes(part);
				}
				
				sent += read;
				this.ForwardChunk(0, sent, this.ProgressTrackers[0].ComputePercent(sent), part);
			}
			
			if (chunked)
			{
				this.SendBytes(Encoding.ASCII.GetBytes("0\r\n\r\n"));
			}
			
			this.ForwardCount(0);
		}

		private void ReceiveResponse(string method)
		{
			while (this.ResponseState != ResponseDone)
			{
				if (!this.IsConnected())
				{
					if (this.readUntilClose && this.ResponseState == ResponseBody)
					{
						this.ResponseState = ResponseDone;
						break;
					}
					
					if (((SecurityProvider) this).LastError != null)
					{
						throw ((SecurityProvider) this).LastError;
					}
					
					throw new PgpException(ConnectionClosedError, "Connection closed.");
				}
				
				((ExpectSession) this).GetSyncLock();
			}
		}

		/// <summary>
		/// Line mode splits received data at CRLF, one line at a time; otherwise data arrives raw.
		/// maxLength becomes the MaxLineLength setting.
		/// </summary>
		protected internal void SetReadMode(bool lineMode, long maxLength)
		{
			this.ConfigureReceiveMode(lineMode ? CrLfBytes : SecurityProvider.EmptyBytes, (int) maxLength, lineMode);
		}

		public override void OnDataReceived(byte[] data, bool lineComplete)
		{
			if (this.ResponseState == ResponseDone || data == null)
			{
				base.OnDataReceived(data, lineComplete);
				return ;
			}
			
			int length = this.ReduceMemoryAllocation ? this.ReceivedLength : data.Length;
			this.pending.Append(data, 0, length);
			if (lineComplete)
			{
				this.pending.Append(CrLfBytes);
			}
			
			try
			{
				this.ParsePending();
			}
			catch (PgpException error)
			{
				this.SetLastException(error);
				this.ResponseState = ResponseDone;
			}
		}

		private void ParsePending()
		{
			while (this.ResponseState != ResponseDone)
			{
				if (this.ResponseState == ResponseBody)
				{
					int available = this.pending.GetLength();
					if (available == 0)
					{
						return ;
					}
					
					int take = available;
					if (!this.readUntilClose && this.contentLength - this.bodyReceived < take)
					{
						take = (int) (this.contentLength - this.bodyReceived);
					}
					
					this.TakeBody(take);
					if (!this.readUntilClose && this.bodyReceived >= this.contentLength)
					{
						this.ResponseState = ResponseDone;
					}
					
					continue;
				}
				
				if (this.ResponseState == ResponseChunkData)
				{
					int available = this.pending.GetLength();
					if (available == 0)
					{
						return ;
					}
					
					int take = (int) Math.Min(available, this.chunkRemaining);
					this.TakeBody(take);
					this.chunkRemaining -= take;
					if (this.chunkRemaining == 0)
					{
						this.ResponseState = ResponseChunkEnd;
					}
					
					continue;
				}
				
				string line = this.NextLine();
				if (line == null)
				{
					return ;
				}
				
				switch (this.ResponseState)
				{
					case ResponseStatus:
						if (line.Length > 0)
						{
							this.ParseStatusLine(line);
						}
						
						break;
					case ResponseHeaders:
						if (line.Length == 0)
						{
							this.EndOfHeaders();
						}
						else
						{
							this.ParseHeaderLine(line);
						}
						
						break;
					case ResponseChunkSize:
						this.ParseChunkSize(line);
						break;
					case ResponseChunkEnd:
						this.ResponseState = ResponseChunkSize;
						break;
					case ResponseTrailer:
						if (line.Length == 0)
						{
							this.ResponseState = ResponseDone;
						}
						
						break;
				}
			}
		}

		private string NextLine()
		{
			byte[] buffered = this.pending.ToByteArray();
			int end = ByteBuffer2.IndexOf(buffered, LineFeedBytes);
			if (end < 0)
			{
				return null;
			}
			
			int textEnd = (end > 0 && buffered[end - 1] == (byte) CarriageReturnCode) ? end - 1 : end;
			string line = Encoding.GetEncoding("ISO-8859-1").GetString(buffered, 0, textEnd);
			this.pending = this.pending.Remove(0, end + 1);
			return line;
		}

		private void TakeBody(int count)
		{
			if (count <= 0)
			{
				return ;
			}
			
			byte[] part = this.pending.Slice(0, count);
			this.pending = this.pending.Remove(0, count);
			if (this.transferLimit > 0 && this.bodyReceived + count > this.transferLimit)
			{
				int allowed = (int) Math.Max(0, this.transferLimit - this.bodyReceived);
				byte[] trimmed = new byte[allowed];
				Array.Copy(part, 0, trimmed, 0, allowed);
				part = trimmed;
			}
			
			if (part.Length == 0)
			{
				return ;
			}
			
			this.bodyReceived += part.Length;
			this.responseBody.Append(part);
			this.ForwardChunk(1, this.bodyReceived, this.ProgressTrackers[1].ComputePercent(this.bodyReceived), part);
		}

		private void ParseStatusLine(string line)
		{
			this.statusLine = line;
			string version = "";
			string description = "";
			int code = 0;
			string[] parts = line.Split(new char[] {' '}, 3);
			if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.Ordinal) || !int.TryParse(parts[1], out code))
			{
				throw new PgpException(ProtocolError, "Invalid HTTP response: " + line);
			}
			
			version = parts[0].Substring(5);
			if (parts.Length > 2)
			{
				description = parts[2];
			}
			
			this.statusCode = code;
			this.responseKeepAlive = version != Version10String;
			this.RaiseStatusLine(version, code, description);
			this.ResponseState = ResponseHeaders;
		}

		private void ParseHeaderLine(string line)
		{
			this.responseHeaders += line + "\r\n";
			int colon = line.IndexOf(':');
			if (colon <= 0)
			{
				return ;
			}
			
			string name = line.Substring(0, colon).Trim();
			string value = line.Substring(colon + 1).Trim();
			this.RequestHeaders.Add(new TextAccumulator(name, value));
			this.ReportPair(name, value);
			string key = name.ToLowerInvariant();
			if (key == "content-length")
			{
				long parsed;
				if (long.TryParse(value, out parsed))
				{
					this.contentLength = parsed;
				}
			}
			else if (key == "transfer-encoding")
			{
				this.responseChunked = value.ToLowerInvariant().IndexOf("chunked", StringComparison.Ordinal) >= 0;
			}
			else if (key == "content-type")
			{
				this.returnedContentType = value;
			}
			else if (key == "content-encoding")
			{
				this.contentEncoding = value.ToLowerInvariant();
			}
			else if (key == "location")
			{
				this.location = value;
			}
			else if (key == "connection")
			{
				string lower = value.ToLowerInvariant();
				if (lower.IndexOf("close", StringComparison.Ordinal) >= 0)
				{
					this.responseKeepAlive = false;
				}
				else if (lower.IndexOf("keep-alive", StringComparison.Ordinal) >= 0)
				{
					this.responseKeepAlive = true;
				}
			}
			else if (key == "set-cookie")
			{
				this.ReceiveCookie(value);
			}
		}

		private void ReceiveCookie(string value)
		{
			string[] parts = value.Split(';');
			int equals = parts[0].IndexOf('=');
			if (equals <= 0)
			{
				return ;
			}
			
			string name = parts[0].Substring(0, equals).Trim();
			string content = parts[0].Substring(equals + 1).Trim();
			string expires = "";
			string domain = "";
			string cookiePath = "";
			bool secure = false;
			for (int index = 1; index < parts.Length; index++)
			{
				string attribute = parts[index].Trim();
				int split = attribute.IndexOf('=');
				string attributeName = (split < 0 ? attribute : attribute.Substring(0, split)).Trim().ToLowerInvariant();
				string attributeValue = split < 0 ? "" : attribute.Substring(split + 1).Trim();
				if (attributeName == "expires")
				{
					expires = attributeValue;
				}
				else if (attributeName == "domain")
				{
					domain = attributeValue;
				}
				else if (attributeName == "path")
				{
					cookiePath = attributeValue;
				}
				else if (attributeName == "secure")
				{
					secure = true;
				}
			}
			
			// A received cookie replaces one with the same name, so the next request sends it back.
			for (int index = 0; index < this.cookies.Count; index++)
			{
				Cookie cookie = this.cookies[index] as Cookie;
				if (cookie != null && cookie.Name() == name)
				{
					this.cookies.RemoveAt(index);
					break;
				}
			}
			
			this.cookies.Add(new Cookie(name, content, expires, domain, cookiePath, secure, false));
			this.RaiseCookieReceived(name, content, expires, domain, cookiePath, secure);
		}

		private void EndOfHeaders()
		{
			// 1xx responses are interim and the real status line follows, except 101: after it the
			// connection belongs to the upgraded protocol.
			if (this.statusCode == 101)
			{
				this.responseKeepAlive = true;
				this.ResponseState = ResponseDone;
				return ;
			}
			
			if (this.statusCode >= 100 && this.statusCode < 200)
			{
				this.responseHeaders = "";
				this.ResponseState = ResponseStatus;
				return ;
			}
			
			this.ProgressTrackers[1].SetTotal(this.contentLength > 0 ? this.contentLength : 0);
			this.ForwardLimit(1);
			if (this.noResponseBody || this.statusCode == 204 || this.statusCode == 304)
			{
				this.ResponseState = ResponseDone;
			}
			else if (this.responseChunked)
			{
				this.ResponseState = ResponseChunkSize;
			}
			else if (this.contentLength >= 0)
			{
				this.ResponseState = this.contentLength == 0 ? ResponseDone : ResponseBody;
			}
			else
			{
				this.readUntilClose = true;
				this.responseKeepAlive = false;
				this.ResponseState = ResponseBody;
			}
		}

		private void ParseChunkSize(string line)
		{
			string size = line;
			int extension = size.IndexOf(';');
			if (extension >= 0)
			{
				size = size.Substring(0, extension);
			}
			
			size = size.Trim();
			if (size.Length == 0)
			{
				return ;
			}
			
			long value;
			if (!long.TryParse(size, System.Globalization.NumberStyles.HexNumber, null, out value))
			{
				throw new PgpException(ProtocolError, "Invalid chunk size: " + line);
			}
			
			this.chunkRemaining = value;
			this.ResponseState = value == 0 ? ResponseTrailer : ResponseChunkData;
		}

		/// <summary>
		/// A compressed body is inflated once it is complete. The body then goes to the data stream
		/// or the local file when one is set, and otherwise stays available through GetResponseBytes.
		/// </summary>
		private void FinishBody()
		{
			if (this.contentEncoding == "gzip" || this.contentEncoding == "deflate")
			{
				byte[] raw = this.responseBody.ToByteArray();
				if (raw.Length > 0)
				{
					using (MemoryStream input = new MemoryStream(raw))
					using (Stream inflater = this.contentEncoding == "gzip" ? (Stream) new GZipStream(input, CompressionMode.Decompress) : new ZLibStream(input, CompressionMode.Decompress))
					using (MemoryStream output = new MemoryStream())
					{
						inflater.CopyTo(output);
						this.responseBody.Clear();
						this.responseBody.Append(output.ToArray());
					}
				}
			}
			
			if (this.statusCode >= 200 && this.statusCode < 300 && !this.noResponseBody && (this.LocalStream != null || this.FileName.Length > 0))
			{
				if (this.LocalStream == null)
				{
					this.OpenFileForWrite(this.appendToFile && File.Exists(this.FileName) ? new FileInfo(this.FileName).Length : 0);
				}
				
				try
				{
					this.WriteChunk(this.responseBody.ToByteArray(), SecurityProvider.EmptyBytes);
				}
				finally
				{
					this.CloseLocalFile();
				}
			}
			
			this.ForwardCount(1);
		}

		/// <summary>
		/// Splits a URL into scheme, host, port and path. A URL without a scheme is taken as http.
		/// </summary>
		public virtual void SetUrl(string value)
		{
			this.url = value == null ? "" : value;
			if (this.url.Length == 0)
			{
				return ;
			}
			
			string rest = this.url;
			int schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
			this.scheme = this.DefaultScheme.ToLowerInvariant();
			if (schemeEnd > 0)
			{
				this.scheme = rest.Substring(0, schemeEnd).ToLowerInvariant();
				rest = rest.Substring(schemeEnd + 3);
			}
			
			int pathStart = rest.IndexOfAny(new char[] {'/', '?'});
			string authority = pathStart < 0 ? rest : rest.Substring(0, pathStart);
			this.path = pathStart < 0 ? "/" : rest.Substring(pathStart);
			if (this.path.StartsWith("?", StringComparison.Ordinal))
			{
				this.path = "/" + this.path;
			}
			
			int fragment = this.path.IndexOf('#');
			if (fragment >= 0)
			{
				this.path = this.path.Substring(0, fragment);
			}
			
			int at = authority.LastIndexOf('@');
			if (at >= 0)
			{
				string credentials = authority.Substring(0, at);
				authority = authority.Substring(at + 1);
				int split = credentials.IndexOf(':');
				this.userName = Uri.UnescapeDataString(split < 0 ? credentials : credentials.Substring(0, split));
				if (split >= 0)
				{
					this.password = Uri.UnescapeDataString(credentials.Substring(split + 1));
				}
			}
			
			this.port = this.IsSecureScheme() ? 443 : 80;
			int portStart = authority.LastIndexOf(':');
			if (portStart >= 0 && authority.IndexOf(']', portStart) < 0)
			{
				int parsed;
				if (int.TryParse(authority.Substring(portStart + 1), out parsed))
				{
					this.port = parsed;
				}
				
				authority = authority.Substring(0, portStart);
			}
			
			if (authority.StartsWith("[", StringComparison.Ordinal) && authority.EndsWith("]", StringComparison.Ordinal))
			{
				authority = authority.Substring(1, authority.Length - 2);
			}
			
			this.host = authority;
		}

		public string GetUrl()
		{
			return this.url;
		}

		public string GetRequestUrl()
		{
			return this.url;
		}

		public string GetScheme()
		{
			return this.scheme;
		}

		public void SetScheme(string value)
		{
			this.scheme = value == null || value.Length == 0 ? this.DefaultScheme.ToLowerInvariant() : value.ToLowerInvariant();
			this.RebuildUrl();
		}

		public string GetHost()
		{
			return this.host;
		}

		public void SetHost(string value)
		{
			this.host = value == null ? "" : value;
			this.RebuildUrl();
		}

		public int GetPort()
		{
			return this.port;
		}

		public void SetPort(int value)
		{
			this.port = value;
			this.RebuildUrl();
		}

		public string GetPath()
		{
			return this.path;
		}

		public void SetPath(string value)
		{
			this.path = value == null || value.Length == 0 ? "/" : (value.StartsWith("/", StringComparison.Ordinal) ? value : "/" + value);
			this.RebuildUrl();
		}

		private void RebuildUrl()
		{
			this.url = this.scheme + "://" + this.host + (this.IsDefaultPort() ? "" : ":" + this.port) + this.path;
		}

		/// <summary>
		/// Builds the request head for the given method and the current body.
		/// </summary>
		public byte[] GetRequestBytes(string method)
		{
			return this.GetRequestBytes(method, this.RequestBody(method));
		}

		public string GetRequestText(string method)
		{
			return Encoding.GetEncoding("ISO-8859-1").GetString(this.GetRequestBytes(method));
		}

		private byte[] GetRequestBytes(string method, byte[] body)
		{
			TextBuffer2 request = new TextBuffer2();
			string target = this.path;
			if (this.encodeUrl)
			{
				target = Uri.EscapeUriString(Uri.UnescapeDataString(target));
			}
			
			bool viaProxy = this.proxy != null && this.proxy.GetHost().Length > 0 && !this.IsSecureScheme();
			if ((this.IsFirewallHttpProxy() || viaProxy) && !this.IsSecureScheme())
			{
				target = this.scheme + "://" + this.host + (this.IsDefaultPort() ? "" : ":" + this.port) + target;
			}
			
			request.Append(method + " " + target + " HTTP/" + (this.httpVersion == Version20String ? Version11String : this.httpVersion) + "\r\n");
			request.Append("Host: " + (this.host.IndexOf(':') >= 0 ? "[" + this.host + "]" : this.host) + (this.IsDefaultPort() ? "" : ":" + this.port) + "\r\n");
			this.AppendHeader(request, "Accept", this.accept);
			this.AppendHeader(request, "Referer", this.referer);
			this.AppendHeader(request, "From", this.from);
			this.AppendHeader(request, "Pragma", this.pragma);
			this.AppendHeader(request, "If-Modified-Since", this.ifModifiedSince);
			if (this.rangeSpec != null && this.rangeSpec.Length > 0)
			{
				this.AppendHeader(request, "Range", this.rangeSpec.IndexOf('=') >= 0 ? this.rangeSpec : "bytes=" + this.rangeSpec);
			}
			
			this.AppendHeader(request, "User-Agent", this.userAgent);
			if (this.allowCompression)
			{
				request.Append("Accept-Encoding: gzip, deflate\r\n");
			}
			
			if (viaProxy && this.proxy.GetUserName().Length > 0)
			{
				request.Append("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(this.proxy.GetUserName() + ":" + this.proxy.GetPassword())) + "\r\n");
			}
			
			string credentials = this.BuildAuthorization();
			this.AppendHeader(request, "Authorization", credentials);
			string cookieHeader = this.BuildCookieHeader();
			this.AppendHeader(request, "Cookie", cookieHeader);
			bool hasBody = body != null && body.Length > 0;
			bool streamed = !hasBody && this.DataStream != null && (method == "POST" || method == "PUT");
			if (hasBody || streamed || method == "POST" || method == "PUT")
			{
				this.AppendHeader(request, "Content-Type", this.GetContentType());
			}
			
			if (hasBody)
			{
				request.Append("Content-Length: " + body.Length + "\r\n");
			}
			else if (streamed)
			{
				ByteStream2 source = this.DataStream;
				if (this.useChunkedEncoding || !source.IsSeekable())
				{
					request.Append("Transfer-Encoding: chunked\r\n");
				}
				else
				{
					request.Append("Content-Length: " + source.GetRemaining() + "\r\n");
				}
			}
			else if (method == "POST" || method == "PUT")
			{
				request.Append("Content-Length: 0\r\n");
			}
			
			if (this.httpVersion == Version10String)
			{
				request.Append("Connection: Keep-Alive\r\n");
			}
			
			// A trailing blank line in the extra headers (AS2 and S/MIME headers end with one)
			// would end the head early and put a line break in front of the body. The field is
			// read, not GetOtherHeaders: the WebDAV and Atom clients override that getter with
			// the caller's headers and hand the request's full header set to this class.
			string extra = this.otherHeaders.TrimEnd('\r', '\n');
			if (extra.Length > 0)
			{
				request.Append(extra + "\r\n");
			}
			
			this.AppendCustomHeaders(request);
			request.Append("\r\n");
			return Encoding.GetEncoding("ISO-8859-1").GetBytes(request.ToText());
		}

		private void AppendHeader(TextBuffer2 request, string name, string value)
		{
			if (value != null && value.Length > 0)
			{
				request.Append(name + ": " + value + "\r\n");
			}
		}

		private string BuildAuthorization()
		{
			if (this.authorization != null && this.authorization.Length > 0)
			{
				return this.authorization;
			}
			
			if (this.authScheme == AuthBasic && this.userName != null && this.userName.Length > 0)
			{
				return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(this.userName + ":" + this.password));
			}
			
			return "";
		}

		private string BuildCookieHeader()
		{
			StringBuilder header = new StringBuilder();
			for (int index = 0; index < this.cookies.Count; index++)
			{
				Cookie cookie = this.cookies[index] as Cookie;
				if (cookie == null || cookie.Name().Length == 0)
				{
					continue;
				}
				
				if (header.Length > 0)
				{
					header.Append("; ");
				}
				
				header.Append(cookie.Name()).Append('=').Append(cookie.Value());
			}
			
			return header.ToString();
		}

		/// <summary>
		/// Clears the state of the last response before a new request.
		/// </summary>
		protected internal virtual void ResetTransferState()
		{
			this.ClearResponse();
		}

		private void ClearResponse()
		{
			this.statusLine = "";
			this.statusCode = 0;
			this.responseHeaders = "";
			this.returnedContentType = "";
			this.responseBody = new ByteBuffer2();
			this.pending = new ByteBuffer2();
			this.ResponseState = ResponseDone;
			this.RequestHeaders = new ObjectList();
			this.SentHeaderBytes = SecurityProvider.EmptyBytes;
			this.contentLength = -1;
			this.chunkRemaining = 0;
			this.bodyReceived = 0;
			this.responseChunked = false;
			this.readUntilClose = false;
			this.noResponseBody = false;
			this.responseKeepAlive = true;
			this.contentEncoding = "";
			this.location = "";
			this.ProgressTrackers[0].Reset();
			this.ProgressTrackers[1].Reset();
		}

		public override void Reset()
		{
			this.ResetRequest();
		}

		private void ResetRequest()
		{
			// A kept-alive connection would outlive the reset connection state.
			this.CloseConnection();
			base.Reset();
			this.ResetTransferState();
			this.url = "";
			this.scheme = this.DefaultScheme.ToLowerInvariant();
			this.host = "";
			this.port = 80;
			this.path = "/";
			this.methodOverride = "";
			this.accept = "";
			this.authorization = "";
			this.userName = "";
			this.password = "";
			this.contentType = "";
			this.from = "";
			this.ifModifiedSince = "";
			this.otherHeaders = "";
			this.postData = null;
			this.pragma = "";
			this.rangeSpec = "";
			this.referer = "";
			this.transferLimit = 0;
			this.cookies.Clear();
		}

		public byte[] GetResponseBytes()
		{
			return this.responseBody.ToByteArray();
		}

		/// <summary>
		/// Drops the body received so far; a body read in parts is then delivered only through the
		/// chunk events and not also kept in memory or written out at the end.
		/// </summary>
		public void ResetResponseBuffers()
		{
			this.responseBody = new ByteBuffer2();
		}

		/// <summary>
		/// Content-Length of the last response, -1 when it gave none (chunked or read to close).
		/// </summary>
		public long GetResponseContentLength()
		{
			return this.contentLength;
		}

		/// <summary>
		/// Resume mode: a downloaded body is appended to the existing local file instead of
		/// replacing it.
		/// </summary>
		public void SetAppendMode(bool value)
		{
			this.appendToFile = value;
		}

		/// <summary>
		/// The TransferredRequest setting: while on, subclasses keep the raw text of each request
		/// and response.
		/// </summary>
		public bool GetTransferredRequest()
		{
			return this.transferredRequest;
		}

		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("TransferredRequest"))
			{
				if (property.IsValueless())
				{
					return this.transferredRequest ? "True" : "False";
				}
				
				this.transferredRequest = property.GetBooleanValue();
				return "";
			}
			
			if (property.IsNamed("AlwaysFireStartTransfer"))
			{
				// Start-transfer events fire for every request body and response here.
				return property.IsValueless() ? "True" : "";
			}
			
			if (property.IsNamed("EncodeURL"))
			{
				if (property.IsValueless())
				{
					return this.encodeUrl ? "True" : "False";
				}
				
				this.encodeUrl = property.GetBooleanValue();
				return "";
			}
			
			return base.ApplyConfigProperty(property);
		}

		public string GetResponseHeaders()
		{
			return this.responseHeaders;
		}

		public string GetStatusLine()
		{
			return this.statusLine;
		}

		/// <summary>
		/// Status code of the last response, 0 before one has arrived.
		/// </summary>
		public int IsReady()
		{
			return this.statusCode;
		}

		/// <summary>
		/// The second word of a status line, e.g. "404" for "HTTP/1.1 404 Not Found".
		/// </summary>
		public string GetStatusCode(string line)
		{
			if (line == null)
			{
				return "";
			}
			
			string[] parts = line.Split(new char[] {' '}, 3);
			return parts.Length > 1 ? parts[1] : "";
		}

		/// <summary>
		/// Everything after the status code, e.g. "Not Found".
		/// </summary>
		public string GetStatusMessage(string line)
		{
			if (line == null)
			{
				return "";
			}
			
			string[] parts = line.Split(new char[] {' '}, 3);
			return parts.Length > 2 ? parts[2] : "";
		}

		public string GetReturnedContentType()
		{
			return this.returnedContentType;
		}

		public ObjectList GetCookies()
		{
			return this.cookies;
		}

		public void AddCookie(string name, string value)
		{
			this.cookies.Add(new Cookie(name, value));
		}

		public ObjectList GetRequestHeaders()
		{
			return this.RequestHeaders;
		}

		public string GetAccept()
		{
			return this.accept;
		}

		public void SetAccept(string value)
		{
			this.accept = value == null ? "" : value;
		}

		public bool GetAllowCompression()
		{
			return this.allowCompression;
		}

		public void SetAllowCompression(bool value)
		{
			this.allowCompression = value;
		}

		public string GetAuthorization()
		{
			return this.authorization;
		}

		public void SetAuthorizationHeader(string value)
		{
			this.authorization = value == null ? "" : value;
		}

		public void SetAuthorizationString(string value)
		{
			this.SetAuthorizationHeader(value);
		}

		public int GetAuthScheme()
		{
			return this.authScheme;
		}

		public void SetAuthScheme(int value)
		{
			if (value < AuthBasic || value > AuthOAuth)
			{
				throw new PgpException(ArgumentError, "Invalid authentication scheme.");
			}
			
			this.authScheme = value;
		}

		public virtual string GetUserName()
		{
			return this.userName;
		}

		public virtual void SetUserName(string value)
		{
			this.userName = value == null ? "" : value;
		}

		public virtual string GetPassword()
		{
			return this.password;
		}

		public virtual void SetPassword(string value)
		{
			this.password = value == null ? "" : value;
		}

		public virtual string GetContentType()
		{
			return this.contentType;
		}

		public virtual void SetContentType(string value)
		{
			this.contentType = value == null ? "" : value;
		}

		public int GetFollowRedirects()
		{
			return this.followRedirects;
		}

		public void SetFollowRedirects(int value)
		{
			if (value < RedirectNever || value > RedirectFireEvent)
			{
				throw new PgpException(ArgumentError, "Invalid redirect policy.");
			}
			
			this.followRedirects = value;
		}

		public string GetFrom()
		{
			return this.from;
		}

		public void SetFrom(string value)
		{
			this.from = value == null ? "" : value;
		}

		public string GetHttpVersion()
		{
			return this.httpVersion;
		}

		public void SetHttpVersion(string value)
		{
			if (value != Version10String && value != Version11String && value != Version20String)
			{
				throw new PgpException(ArgumentError, "Invalid HTTP version.");
			}
			
			this.httpVersion = value;
		}

		public string GetIfModifiedSince()
		{
			return this.ifModifiedSince;
		}

		public void SetIfModifiedSince(string value)
		{
			this.ifModifiedSince = value == null ? "" : value;
		}

		public string GetMethodOverride()
		{
			return this.methodOverride;
		}

		public void SetMethodOverride(string value)
		{
			this.methodOverride = value == null ? "" : value;
		}

		public virtual string GetOtherHeaders()
		{
			return this.otherHeaders;
		}

		public virtual void SetOtherHeaders(string value)
		{
			this.otherHeaders = value == null ? "" : value;
		}

		public byte[] GetPostData()
		{
			return this.postData;
		}

		/// <summary>
		/// The request body from a slice of data; the socket-level form of the same name sets the
		/// receive delimiter instead.
		/// </summary>
		public new void SetPostDataRange(byte[] data, int offset, int length)
		{
			this.SetPostData(StringHelper.CopyRange(data, offset, length));
		}

		public void SetPostData(byte[] value)
		{
			this.postData = value;
		}

		public string GetPragma()
		{
			return this.pragma;
		}

		public void SetPragma(string value)
		{
			this.pragma = value == null ? "" : value;
		}

		public void SetPreAuthenticate(bool value)
		{
			this.preAuthenticate = value;
		}

		public string GetRangeSpec()
		{
			return this.rangeSpec;
		}

		public void SetRangeSpec(string value)
		{
			this.rangeSpec = value == null ? "" : value;
		}

		public string GetReferer()
		{
			return this.referer;
		}

		public void SetReferer(string value)
		{
			this.referer = value == null ? "" : value;
		}

		public long GetTransferLimit()
		{
			return this.transferLimit;
		}

		public void SetTransferLimit(long value)
		{
			this.transferLimit = value < 0 ? 0 : value;
		}

		public string GetUserAgent()
		{
			return this.userAgent;
		}

		public void SetUserAgent(string value)
		{
			this.userAgent = value == null ? "" : value;
		}

		public bool GetEncodeUrl()
		{
			return this.encodeUrl;
		}

		public void SetEncodeUrl(bool value)
		{
			this.encodeUrl = value;
		}

		public bool GetUseChunkedEncoding()
		{
			return this.useChunkedEncoding;
		}

		public void SetUseChunkedEncoding(bool value)
		{
			this.useChunkedEncoding = value;
		}

		public virtual void SetUploadSource(ByteStream2 stream)
		{
			this.SetDataStream(stream);
		}

		public virtual void SetUploadAttachment(ByteStream2 stream)
		{
			this.SetUploadSource(stream);
		}

		public string GetEncodingName()
		{
			int charset = this.contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
			if (charset < 0)
			{
				return "UTF-8";
			}
			
			string name = this.contentType.Substring(charset + 8).Trim().Trim('"');
			int end = name.IndexOf(';');
			return end >= 0 ? name.Substring(0, end).Trim() : name;
		}

		public CertificateManager2 GetSslClientCertificate()
		{
			return this.sslClientCertificate;
		}

		public void SetSslClientCertificate(CertificateManager2 certificate)
		{
			this.sslClientCertificate = certificate;
		}

		public ProxySettings GetProxySettings2()
		{
			if (this.proxy == null)
			{
				this.proxy = new ProxySettings();
			}
			
			return this.proxy;
		}

		/// <summary>
		/// An HTTP proxy for plain http requests: the request goes to the proxy with the absolute URL.
		/// </summary>
		public void SetProxySettings(ProxySettings settings)
		{
			this.proxy = settings;
		}

		public void SetCookies(ObjectList list)
		{
			this.cookies.Clear();
			if (list != null)
			{
				this.cookies.AddRange(list);
			}
		}

		public void LogMessage(string message, string level)
		{
			this.ForwardTriple(1, message, level);
		}

		public void LogRequestInfo(string message, string category)
		{
			this.ForwardTriple(2, message, category);
		}

		/// <summary>
		/// Events from a protocol running on this client's connection, by event code.
		/// </summary>
		public virtual void OnProtocolEvent(int code, object data)
		{
		}

		/// <summary>
		/// Subclasses append their own header lines, each ending in CRLF.
		/// </summary>
		protected internal virtual void AppendCustomHeaders(TextBuffer2 headers)
		{
		}

		public virtual void ForwardChunk(int direction, long bytesTransferred, int percentDone, byte[] data)
		{
			this.OnDataBlock(direction, bytesTransferred, data);
		}

		public virtual void ReportPair(string name, string value)
		{
		}

		public virtual void RaiseStatusLine(string version, int code, string description)
		{
		}

		public virtual void RaiseRedirect(string target, bool[] accept)
		{
		}

		public virtual void RaiseCookieReceived(string name, string value, string expires, string domain, string cookiePath, bool secure)
		{
		}
	}
}
