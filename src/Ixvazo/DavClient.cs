/*
 * Extends the HTTP request client to send WebDAV requests (PROPFIND, PROPPATCH, LOCK, UNLOCK,
 * MKCOL, COPY, MOVE, DELETE) and to hold the namespace, property, resource and lock state behind
 * them. Each request method calls ResetRequest, which clears the base transfer state but keeps
 * credentials, host, port, scheme, cookies and proxy. It then installs headers from
 * CreateRequestBuilder, sets a method override, starts the request and clears the override in a
 * finally block. XML bodies are built from the namespaces and properties lists before
 * SendPropRequest clears both. While SendPropRequest runs, parseMode is 1, so OnDataBlock feeds
 * successful response text to the multi-status parser. Transfer events go to the owner when it
 * implements IEventDispatcher.
 */
using System;
using System.Text;
namespace Ixvazo
{
	
	/// <summary>WebDAV client built on the HTTP request client. It sends PROPFIND,
	/// PROPPATCH, LOCK, UNLOCK, MKCOL, COPY, MOVE and DELETE requests and keeps the
	/// properties, namespaces and resources returned by the server.
	/// </summary>
	internal sealed class DavClient:HttpRequestClient
	{
		/// <summary>
		/// Error codes thrown in this class: 471 when MKCOL, DELETE, COPY or MOVE gets a 207
		/// status, 472 from GetPropertyValueByName, 476 when a LOCK response has no lock token, 477
		/// when PROPPATCH has no operations, and 9999 when LOCK gets a status other than 200 or
		/// 201.
		/// </summary>
		public const int ServerErrorCode = 471;
		public const int NoSuchPropertyCode = 472;
		public const int ReservedCode473 = 473;
		public const int ReservedCode474 = 474;
		public const int ReservedCode475 = 475;
		public const int LockTokenMissingCode = 476;
		public const int PatchEmptyCode = 477;
		public const int UnknownResponseCode = 9999;
		
		/// <summary>
		/// These values match the indexes of PropertyOperations: a property whose GetLevel is 1 is
		/// written in a set block and 2 in a remove block by BuildPropPatchBody, and 0 is skipped.
		/// </summary>
		private const int OperationNone = 0;
		private const int OperationSet = 1;
		private const int OperationRemove = 2;
		
		// XML control constants
		internal const string XmlDeclaration = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
		private const string PropFindElement = "propfind";
		private const string PropertyUpdateElement = "propertyupdate";
		private const string PropElement = "prop";
		private const string LockInfoElement = "lockinfo";
		private const string LockScopeElement = "lockscope";
		private const string LockTypeElement = "locktype";
		private const string OwnerElement = "owner";
		private const string HrefElement = "href";
		private const string PropNameElement = "propname";
		private const string AllPropElement = "allprop";
		internal const string DavNamespace = "DAV:";
		private const string XmlnsPrefix = "xmlns";
		private const string ExclusiveScope = "exclusive";
		private const string SharedScope = "shared";
		private const string WriteLockType = "write";
		/// <summary>
		/// parseMode holds ParseMultiStatus only while SendPropRequest's request is running, and
		/// OnDataBlock parses response data only in that mode.
		/// </summary>
		private const int ParseNone = 0;
		private const int ParseMultiStatus = 1;
		
		/// <summary>
		/// Set to true only for the duration of PropFindQueried's request.
		/// </summary>
		public bool isListing = false;
		/// <summary>
		/// Stored as a code rather than the header value: 1 sends "Depth: 0", 2 sends "Depth: 1", 3
		/// sends "Depth: infinity", and any other value sends no Depth header.
		/// </summary>
		private int depth = 0;
		private int parseMode = 0;
		private DavMultiStatusParser multiStatusParser;
		/// <summary>
		/// Only true adds "Overwrite: T" to COPY and MOVE; false adds no Overwrite header.
		/// </summary>
		private bool overwrite = false;
		private IEventDispatcher dispatcher;
		
		/// <summary>
		/// Caller-supplied headers are kept here rather than in the base client, and
		/// CreateRequestBuilder starts each request's header text from a copy of them.
		/// </summary>
		private System.String otherHeaders = "";
		/// <summary>
		/// When non-empty, it is converted to bytes with StringHelper.FromHexString and sent as the
		/// COPY or MOVE body.
		/// </summary>
		private System.String pendingBody = "";
		private System.String lockToken = ""; // returned locktoken
		private System.String lockScope = ""; // scope
		/// <summary>
		/// Once Reset runs to completion in the constructor, this becomes an empty string, so a
		/// lock type has to be set again before Lock will send one.
		/// </summary>
		private System.String lockType = "write"; // locktype
		private System.String lockOwner = ""; // owner
		private System.String lockTimeout = ""; // timeout
		
		/// <summary>
		/// XmlNamespace entries rendered as declarations on the root element of each body; Reset
		/// and SendPropRequest clear the list, and GetAbsoluteTimeout adds a DAV: entry when none
		/// exists.
		/// </summary>
		internal ObjectList namespaces = new ObjectList();
		/// <summary>
		/// DavNamedProperty slots, where GetOwner and SetOwner carry the property value; a slot
		/// holding null is replaced by an empty property the first time GetProperty reaches it.
		/// </summary>
		private ObjectList properties = new ObjectList();
		/// <summary>
		/// DavLockInfo entries added by AddResource; PropFindQueried clears the list, but Reset
		/// does not.
		/// </summary>
		private ObjectList resources = new ObjectList();
		/// <summary>
		/// Filled from the comma-separated QueryPropertyNames setting; PropFindQueried writes each
		/// name as an empty element after allprop.
		/// </summary>
		public ValueStack queriedPropertyNames = new ValueStack();
		/// <summary>
		/// -1 means no limit, 0 means no resource is stored, and a positive value caps the number
		/// stored by AddResource.
		/// </summary>
		private int maxResources = -1;
		/// <summary>
		/// Used as the local file name: Get2 hands it to the base as the file name, and Post hands
		/// it over as the local path. Setting an upload stream clears it.
		/// </summary>
		internal System.String requestUrl = "";
		/// <summary>
		/// The base reset clears its own credentials, so ResetRequest copies these two fields back
		/// into the base before every request.
		/// </summary>
		private System.String userName = "";
		private System.String password = "";
		
		// Constructors
		public DavClient(System.Object owner, System.Object context):base(owner, context)
		{
			// Without an IEventDispatcher owner, dispatcher stays null and every notification
			// override below does nothing.
			if (owner is IEventDispatcher)
				dispatcher = (IEventDispatcher) owner;
			try
			{
				// Reset clears every working field; a PgpException is swallowed so the parser
				// below is still created.
				Reset();
			}
			catch (PgpException)
			{
				// Not caught
			}
			SetTransferLimit(0);
			// The parser is created last and receives this client as its owner.
			multiStatusParser = new DavMultiStatusParser(this, context);
		}
		public override void DisposeManaged(bool disposing)
		{
			// The parser is disposed before the base so that it is released first.
			if (multiStatusParser != null)
				multiStatusParser.Dispose();
			base.DisposeManaged(disposing);
		}
		public override void SetOtherHeaders(System.String headers)
		{
			// The value is stored locally only; request methods pass it to the base through
			// CreateRequestBuilder.
			otherHeaders = StringHelper.NormalizeHeaders(headers);
		}
		internal void ApplyConfig(System.String headers)
		{
			// Writes straight to the base headers, bypassing otherHeaders, so the next request
			// method here replaces this value with CreateRequestBuilder's output.
			base.SetOtherHeaders(headers);
		}
		
		public override System.String GetOtherHeaders()
		{
			return otherHeaders;
		}
		
		public void SetDepth(int value)
		{
			depth = value;
		}
		public int Address()
		{
			return depth;
		}
		/// <summary>
		/// The stored code is one more than the header value: depth 2 appends "Depth: 1\r\n", while
		/// depth 0 or 4 appends nothing.
		/// </summary>
		private void AppendDepthHeader(TextBuffer2 headers)
		{
			switch (depth)
			{
				
				default:  ;
					break;
				
				case 1: 
					headers.AppendText("Depth: 0\r\n");
					break;
				
				case 2: 
					headers.AppendText("Depth: 1\r\n");
					break;
				
				case 3: 
					headers.AppendText("Depth: infinity\r\n");
					break;
				
			}
		}
		public override System.String GetUserName()
		{
			return userName;
		}
		public override void SetUserName(System.String value)
		{
			// The name is kept locally and pushed into the base by ResetRequest before each
			// request.
			userName = StringHelper.NormalizePath(value);
		}
		public override System.String GetPassword()
		{
			return password;
		}
		public override void SetPassword(System.String value)
		{
			password = StringHelper.NormalizePath(value);
		}
		public override System.String GetFileName()
		{
			return requestUrl;
		}
		public override void SetFileName(System.String value)
		{
			// The assignment is made while holding SyncLock.
			lock (SyncLock)
			{
				requestUrl = StringHelper.NormalizePath(value);
			}
		}
		public override void SetUploadAttachment(ByteStream2 stream)
		{
			base.SetUploadAttachment(stream);
			// A non-null attachment clears requestUrl, so Get2 and Post then pass an empty path.
			if (stream != null)
				requestUrl = "";
		}
		public override void SetUploadSource(ByteStream2 stream)
		{
			base.SetUploadSource(stream);
			// Tests the base's LocalStream after the call, not the argument itself.
			if (LocalStream != null)
				requestUrl = "";
		}
		
		/// <summary>
		/// Each lock setter stores null as an empty string; an empty token makes Lock send a lock
		/// body and Unlock omit the Lock-Token header.
		/// </summary>
		public void SetLockToken(System.String value)
		{	lockToken = value != null?value:"";}
		public System.String GetSyncLock()
		{	return lockToken;}
		public void SetLockScope(System.String value)
		{	lockScope = value != null?value:"";}
		public System.String GetSynchronizeEvents()
		{	return lockScope;}
		/// <summary>
		/// Stores the lock type that BuildLockBody sends; null becomes an empty string.
		/// </summary>
		public void ParseIntLenient(System.String value)
		{	lockType = value != null?value:"";}
		public System.String GetRecordFile()
		{	return lockType;}
		public void SetLockOwner(System.String value)
		{	lockOwner = value != null?value:"";}
		public System.String IsPlatformSecurityEnabled()
		{	return lockOwner;}
		public void SetLockTimeout(int seconds)
		{	lockTimeout = seconds == 0?"":seconds == -1?"Infinite":"Second-" + seconds;}
		public int GetPostDataAfterNegotiate()
		{
			// Matching is case-insensitive. "Second-600" returns 600, "Infinite" returns -1, and
			// any other text, including empty, returns 0. After Lock, the value is the server's
			// text, and a non-numeric suffix makes Int64.Parse throw FormatException.
			if (lockTimeout.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("second-",System.StringComparison.Ordinal))
				return (int) System.Int64.Parse(StringHelper.Substring(lockTimeout, "second-".Length));
			else if (lockTimeout.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("infinite"))
				return - 1;
			return 0;
		}
		
		
		public ObjectList IsWindowsPlatform()
		{
			return namespaces;
		}
		public int CleanSession()
		{
			return namespaces.GetCount();
		}
		public void AddNamespace(XmlNamespace entry)
		{
			namespaces.Add(entry);
		}
		/// <summary>
		/// Compares prefixes with a case-sensitive Equals.
		/// </summary>
		public void RemoveNamespace(System.String prefix)
		{
			// Remove any existing attribute-name, value pair matching name
			for (int index = 0; index < namespaces.GetCount(); index++)
				if (((XmlNamespace) namespaces.Get(index)).GetPrefix().Equals(prefix))
					namespaces.RemoveIndex(index);
		}
		/// <summary>
		/// Adds an entry with value DAV: and prefix xmlns when no entry already has the DAV: value.
		/// GetNamespacePrefix and GetPrefixForNamespace both ignore the xmlns prefix, so this
		/// addition never changes element prefixes.
		/// </summary>
		internal void GetAbsoluteTimeout()
		{
			if (namespaces != null)
			{
				for (int index = 0; index < namespaces.GetCount(); index++)
				{
					XmlNamespace entry = (XmlNamespace) namespaces.Get(index);
					if ("DAV:".Equals(entry.GetValue()))
						return ;
				}
			}
			namespaces.Add(new XmlNamespace("DAV:", "xmlns"));
		}
		/// <summary>
		/// Builds the attribute text placed right after the root element name, one space before
		/// each entry. Calling GetAbsoluteTimeout first means a DAV: declaration is always emitted,
		/// and it is also left in the namespaces list.
		/// </summary>
		internal System.String GetConfiguration()
		{
			TextBuffer2 declarations = new TextBuffer2();
			GetAbsoluteTimeout();
			try
			{
				for (int index = 0; index < namespaces.GetCount(); index++)
				{
					XmlNamespace entry = (XmlNamespace) namespaces.Get(index);
					declarations.AppendText(" " + entry);
				}
			}
			catch (PgpException)
			{
				// Not caught
			}
			return declarations.ToText();
		}
		
		public DavNamedProperty GetProperty(int index)
		{
			// Throws PgpException 202 for an index outside 0 to count-1.
			EnsurePropertyAt(index);
			return (DavNamedProperty) properties.Get(index);
		}
		internal void EnsurePropertyAt(int index)
		{
			if (index < 0 || index >= properties.GetCount())
				throw new PgpException(202, "Invalid DAVPropertyIndex.");
			if (properties.Get(index) == null)
				properties.Set(new DavNamedProperty(), index);
		}
		internal void GetDelay()
		{
			// Empties the property list.
			properties.Clear();
		}
		public ObjectList OpenRecordFile()
		{
			return properties;
		}
		public int GetPropertyCount()
		{
			return properties.GetCount();
		}
		internal void SetDelay(int count)
		{
			// Shrinking truncates the list; growing appends empty properties. For example, a count
			// of 2 raised to 5 adds three new DavNamedProperty objects.
			if (count <= properties.GetCount())
				properties.SetCount(count);
			else
			{
				for (int index = properties.GetCount(); index < count; index++)
					properties.AddItem(new DavNamedProperty());
			}
		}
		/**
		* Places the given property value in memory, not on the server.
		**/
		public void AddProperty(DavNamedProperty property)
		{
			properties.Add(property);
		}
		public void RemovePropertyAt(int index)
		{
			properties.RemoveIndex(index);
		}
		
		public DavLockInfo GetResource(int index)
		{
			// Same checks as GetProperty, with error 202 for an out-of-range index and a new
			// DavLockInfo placed in a null slot.
			EnsureResourceAt(index);
			return (DavLockInfo) resources.Get(index);
		}
		private void EnsureResourceAt(int index)
		{
			if (index < 0 || index >= GetResourceCount())
				throw new PgpException(202, "Invalid DAVResourceIndex.");
			if (resources.Get(index) == null)
				resources.Set(new DavLockInfo(), index);
		}
		public ObjectList GetResources()
		{
			return resources;
		}
		public int GetResourceCount()
		{
			return resources.GetCount();
		}
		protected internal override System.String ApplyConfigProperty(ConfigProperty property)
		{
			// A valueless property is a read and returns the current value as text; a property
			// with a value is a write and returns "".
			if (property.IsNamed("MaxResources"))
			{
				if (!(property.IsValueless()))
				{
					maxResources = property.GetIntValue();
					return "";
				}
				else
					return System.Convert.ToString(maxResources)??"";
			}
			else if (property.IsNamed("IsDir") && property.IsValueless())
			{
				// IsDir is read-only and indexed: it returns the resource's IsDeep flag as "True"
				// or "False". IsDir with a value falls through to the base.
				int index = property.GetIndex();
				EnsureResourceAt(index);
				return System.Convert.ToString(((DavLockInfo) resources.Get(index)).IsDeep())??"";
			}
			else if (property.IsNamed("QueryPropertyNames"))
			{
				if (!(property.IsValueless()))
				{
					// A write replaces the whole list; for example, "a:x,b:y" leaves two names,
					// "a:x" and "b:y".
					queriedPropertyNames.Clear();
					System.String[] names = StringHelper.Tokenize(property.GetRawValue(), ",", true);
					for (int index = 0; index < names.Length; index++)
						queriedPropertyNames.PushString(names[index]);
					return "";
				}
				else
				{
					// A read joins the names with commas and no spaces, giving "" when the list is
					// empty.
					System.Text.StringBuilder joined = new System.Text.StringBuilder();
					if (queriedPropertyNames.Count() > 0)
					{
						joined.Append(queriedPropertyNames.ItemAsText(0));
						for (int index = 1; index < queriedPropertyNames.Count(); index++)
						{
							joined.Append(",");
							joined.Append(queriedPropertyNames.ItemAsText(index));
						}
					}
					return joined.ToString();
				}
			}
			return base.ApplyConfigProperty(property);
		}
		public int FindPropertyIndex(System.String name)
		{
			// Returns the first name matching case-insensitively, or -1. Because it goes through
			// GetProperty, it also fills any null slots it passes.
			for (int index = 0; index < properties.GetCount(); index++)
				if (StringHelper.EqualsIgnoreCase(name, GetProperty(index).GetName()))
					return index;
			return - 1;
		}
		public void CompareOrdinal(System.String name, System.String value)
		{
			// Updates the value of a property found by name. If no name matches, the first slot
			// whose name and value are both empty is reused. If neither exists, a new property is
			// appended, built from DAV:, the name and the value.
			int found = FindPropertyIndex(name);
			if (found == - 1)
			{
				for (int index = 0; index < properties.GetCount(); index++)
				{
					// Each slot is checked in turn, so this finds the first property with an
					// empty name and an empty value.
					if (!StringHelper.EqualsIgnoreCase("", GetProperty(index).GetName()))
						continue;
					if (GetProperty(index).GetOwner().Equals(""))
					{
						found = index;
						break;
					}
				}
			}
			if (found == - 1)
				properties.AddItem(new DavNamedProperty("DAV:", name, 0, "", value, ""));
			else
			{
				GetProperty(found).SetName(name);
				GetProperty(found).SetOwner(value);
			}
		}
		public void AddNamespaceDeclaration(System.String prefix, System.String namespaceUri)
		{
			// Appends the entry without checking for an existing prefix or URI.
			namespaces.Add(new XmlNamespace(namespaceUri, prefix));
		}
		public System.String GetPropertyValueByName(System.String name)
		{
			// Unlike FindPropertyIndex, the name comparison here is case-sensitive; no match
			// throws 472.
			for (int index = 0; index < properties.GetCount(); index++)
				if (GetProperty(index).GetName().Equals(name))
					return GetProperty(index).GetOwner();
			throw new PgpException(472, "No such property: " + name + ".");
		}
		
		// Methods
		public override void Reset()
		{
			// Clears request, lock, property and namespace state. Credentials, maxResources and
			// the resource list are kept.
			ResetState17();
		}
		internal void ResetState17()
		{
			// Clear response (since we are sending another request)
			base.ResetTransferState();
			
			// Clear working fields
			otherHeaders = pendingBody = lockToken = lockScope = lockType = lockOwner = lockTimeout = "";
			requestUrl = "";
			depth = 0;
			overwrite = false;
			properties.Clear();
			namespaces.Clear();
			queriedPropertyNames.Clear();
		}
		
		public void SetOverwrite(bool value)
		{
			overwrite = value;
		}
		public bool GetOverwrite()
		{
			return overwrite;
		}
		
		/// <summary>Locks the resource at the given URL according to the current lock
		/// fields.  A request that already carries a lock token refreshes that lock.
		/// On success the lock type, scope, owner, timeout and token returned by the
		/// server are stored; otherwise an error is thrown.
		/// </summary>
		public void Lock(System.String url)
		{
			// Headers are built before ResetRequest; this is fine because the proxy host that
			// CreateRequestBuilder reads is restored by ResetRequest.
			TextBuffer2 headers = CreateRequestBuilder();
			AppendDepthHeader(headers);
			if (lockTimeout.Length > 0)
				headers.AppendText("Timeout: ").AppendText(lockTimeout).AppendText("\r\n");
			// With a token, this is a refresh: the If header names the lock and no lockinfo body
			// is sent.
			if (lockToken.Length > 0)
				headers.AppendText("If: (<").AppendText(lockToken).AppendText(">)\r\n");
			ResetRequest();
			SetUrl(url);
			SetMethodOverride("LOCK");
			base.SetOtherHeaders(headers.ToText());
			if (lockToken.Length == 0)
				SetPostData(StringHelper.FromHexString(BuildLockBody()));
			try
			{
				StartRequest(HttpRequestClient.RequestPost);
			}
			finally
			{
				// Clearing the override and post data in finally keeps them from leaking into the
				// next request even when StartRequest throws.
				SetMethodOverride("");
				SetPostData(SecurityProvider.EmptyBytes);
			}
			// Only 200 and 201 count as success; any other status throws 9999.
			if (GetStatusCode(GetStatusLine()).Equals("200") || GetStatusCode(GetStatusLine()).Equals("201"))
			{
				// The response is parsed in full here, rather than through multiStatusParser,
				// because parseMode is not 1 for LOCK.
				XmlStreamParser parser = new XmlStreamParser(null, SyncLock);
				parser.Parse(ByteEncoding.Decode(GetResponseBytes()), true);
				if (parser.HasNode("/prop/lockdiscovery/activelock/locktype/[1]"))
				{
					parser.ExpectXPath("/prop/lockdiscovery/activelock/locktype/[1]");
					// The parser's GetPrefix of the first child under locktype becomes the new
					// lock type; the same pattern is used for lockscope.
					lockType = parser.GetPrefix();
				}
				else
					lockType = "";
				if (parser.HasNode("/prop/lockdiscovery/activelock/lockscope/[1]"))
				{
					parser.ExpectXPath("/prop/lockdiscovery/activelock/lockscope/[1]");
					lockScope = parser.GetPrefix();
				}
				else
					lockScope = "";
				if (parser.HasNode("/prop/lockdiscovery/activelock/owner/href"))
				{
					parser.ExpectXPath("/prop/lockdiscovery/activelock/owner/href");
					lockOwner = parser.GetDomText();
				}
				else
					lockOwner = "";
				if (parser.HasNode("/prop/lockdiscovery/activelock/timeout"))
				{
					parser.ExpectXPath("/prop/lockdiscovery/activelock/timeout");
					// Holds the server's text, for example "Second-3600", which
					// GetPostDataAfterNegotiate then reads back as 3600.
					lockTimeout = parser.GetDomText();
				}
				else
					lockTimeout = "";
				if (parser.HasNode("/prop/lockdiscovery/activelock/locktoken/href"))
				{
					parser.ExpectXPath("/prop/lockdiscovery/activelock/locktoken/href");
					lockToken = parser.GetDomText();
				}
				else
					throw new PgpException(476, "Server did not return a locktokens value.");
			}
			else
				throw new PgpException(9999, "Unknown server response: " + GetStatusLine() + ".");
		}
		
		/// <summary>Unlocks the resource at the given URL using the current lock token.
		/// If the token is empty the Lock-Token request header is omitted.
		/// </summary>
		public void Unlock(System.String url)
		{
			TextBuffer2 headers = CreateRequestBuilder();
			// Unlike Lock and SendCopyOrMove, no Depth or If header is added here.
			if (lockToken.Length > 0)
				headers.AppendText("Lock-Token: <").AppendText(lockToken).AppendText(">\r\n");
			ResetRequest();
			base.SetOtherHeaders(headers.ToText());
			SetUrl(url);
			SetMethodOverride("UNLOCK");
			try
			{
				StartRequest(HttpRequestClient.RequestPost);
			}
			finally
			{
				// No status code is examined after this request.
				SetMethodOverride("");
			}
		}
		/// <summary>Creates a collection at the given URL on the server.  A multi-status
		/// response is reported as an error.
		/// </summary>
		public void MakeCollection(System.String url)
		{
			ResetRequest();
			base.SetOtherHeaders(CreateRequestBuilder().ToText());
			SetUrl(url);
			SetMethodOverride("MKCOL");
			try
			{
				StartRequest(HttpRequestClient.RequestPost);
			}
			finally
			{
				SetMethodOverride("");
			}
			// Only 207 is turned into an error here; other statuses return normally and are left
			// in the status line.
			if (GetStatusCode(GetStatusLine()).Equals("207"))
				throw new PgpException(471, "Server error: " + GetStatusLine());
		}
		/// <summary>Retrieves the resource at the given URL, using the current file name
		/// for the duration of the request.
		/// </summary>
		public void Get2(System.String url)
		{
			try
			{
				ResetRequest();
				// The base file name is set only for this request and cleared in finally, so later
				// requests do not reuse it.
				base.SetFileName(requestUrl);
				base.SetOtherHeaders(CreateRequestBuilder().ToText());
				SetUrl(url);
				StartRequest(1);
			}
			finally
			{
				base.SetFileName("");
			}
		}
		/// <summary>Posts the given data to the given URL on the server.
		/// </summary>
		public void Put(System.String url, byte[] data)
		{
			ResetRequest();
			// The data is sent through base.Post, and the post data is emptied in finally.
			SetPostData(data);
			base.SetOtherHeaders(CreateRequestBuilder().ToText());
			try
			{
				base.Post(url);
			}
			finally
			{
				SetPostData(SecurityProvider.EmptyBytes);
			}
		}
		/// <summary>Sends the request for the given URL, using the current file name
		/// as the local path for the duration of the request.
		/// </summary>
		public void Post(System.String url)
		{
			try
			{
				ResetRequest();
				// The local path is set only for the duration of base.Put.
				SetLocalPath(requestUrl);
				base.SetOtherHeaders(CreateRequestBuilder().ToText());
				base.Put(url);
			}
			finally
			{
				SetLocalPath("");
			}
		}
		
		/// <summary>Copies the resource at the given URL to the destination URL.
		/// The depth, overwrite flag and lock token are sent along when set.
		/// </summary>
		public void Copy(System.String source, System.String destination)
		{
			SendCopyOrMove("COPY", source, destination);
		}
		
		/// <summary>Moves the resource at the given URL to the destination URL.
		/// The depth, overwrite flag and lock token are sent along when set.
		/// </summary>
		public void JoinPath(System.String source, System.String destination)
		{
			SendCopyOrMove("MOVE", source, destination);
		}
		
		/// <summary>Deletes the resource at the given URL.  A multi-status response is
		/// reported as an error.
		/// </summary>
		
		public void Delete2(System.String url)
		{
			ResetRequest();
			base.SetOtherHeaders(CreateRequestBuilder().ToText());
			SetUrl(url);
			SetMethodOverride("DELETE");
			try
			{
				StartRequest(HttpRequestClient.RequestPost);
			}
			finally
			{
				SetMethodOverride("");
			}
			if (GetStatusCode(GetStatusLine()).Equals("207"))
				throw new PgpException(471, "Server error: " + GetStatusLine());
		}
		
		/// <summary>Requests the names of all properties of the resource at the given URL.
		/// </summary>
		public void PropFindNames(System.String url)
		{
			System.String prefix = GetNamespacePrefix();
			// Builds a propfind body with a single propname element. The prefix is computed before
			// GetConfiguration, which is safe because the xmlns entry that GetConfiguration may
			// add is ignored by GetNamespacePrefix.
			System.String body = XmlDeclaration + "<" + prefix + PropFindElement + GetConfiguration() + "><" + prefix + PropNameElement + "/></" + prefix + PropFindElement + ">";
			SendPropRequest(url, "PROPFIND", body);
		}

		/// <summary>Requests the properties added to this client for the resource at the
		/// given URL.  If no properties have been added, all properties are requested.
		/// </summary>
		public void PropFindAll(System.String url)
		{
			SendPropRequest(url, "PROPFIND", BuildPropFindBody());
		}
		
		/// <summary>Sets or removes the properties marked for an operation on the resource
		/// at the given URL.
		/// </summary>
		public void PropPatch(System.String url)
		{
			SendPropRequest(url, "PROPPATCH", BuildPropPatchBody());
		}
		
		/// <summary>Lists the resources at the given URL.  When property names are queried
		/// they are requested in addition to all properties; the found resources are
		/// kept in the resource list.
		/// </summary>
		public void PropFindQueried(System.String url)
		{
			// The resource list is cleared so that it holds only results from this listing.
			isListing = true;
			resources.Clear();
			// With no queried names, the body stays empty and the request is sent without XML.
			System.String body = "";
			if (queriedPropertyNames.Count() > 0)
			{
				TextBuffer2 builder = new TextBuffer2();
				builder.AppendText(DavClient.XmlDeclaration);
				System.String prefix = GetNamespacePrefix();
				builder.AppendText("<" + prefix + PropFindElement + GetConfiguration() + ">").AppendText("<" + prefix + AllPropElement + "/>");
				for (int index = 0; index < queriedPropertyNames.Count(); index++)
					builder.AppendText("<").AppendText(queriedPropertyNames.ItemAsText(index)).AppendText("/>");
				builder.AppendText("</" + prefix + PropFindElement + ">");
				body = builder.ToText();
			}
			SendPropRequest(url, "PROPFIND", body);
			isListing = false;
		}
		
		
		
		
		internal TextBuffer2 CreateRequestBuilder()
		{
			TextBuffer2 headers = new TextBuffer2(otherHeaders);
			// A proxy host adds Cache-Control: no-cache to every request built from this header
			// text.
			if (GetProxySettings2().GetHost().Length > 0)
				headers.AppendText("Cache-Control: no-cache\r\n");
			return headers;
		}
		private void SendCopyOrMove(System.String method, System.String source, System.String destination)
		{
			TextBuffer2 headers = CreateRequestBuilder();
			// Only the destination is escaped, and only when GetEncodeUrl is true; the source goes
			// to SetUrl unchanged.
			headers.AppendText("Destination: ").AppendText(GetEncodeUrl()?StringHelper.EscapeUrl(destination):destination).AppendText("\r\n");
			AppendDepthHeader(headers);
			if (overwrite == true)
				headers.AppendText("Overwrite: ").AppendText("T").AppendText("\r\n");
			if (lockToken.Length > 0)
				headers.AppendText("If: (<").AppendText(lockToken).AppendText(">)\r\n");
			if (pendingBody.Length > 0)
				SetPostData(StringHelper.FromHexString(pendingBody));
			ResetRequest();
			SetMethodOverride(method);
			SetUrl(source);
			base.SetOtherHeaders(headers.ToText());
			try
			{
				StartRequest(HttpRequestClient.RequestPost);
			}
			finally
			{
				SetMethodOverride("");
			}
			if (GetStatusCode(GetStatusLine()).Equals("207"))
				throw new PgpException(471, "Server error: " + GetStatusLine());
		}
		/// <summary>
		/// With prefix "D:" and scope "exclusive", this produces
		/// &lt;D:lockscope&gt;&lt;D:exclusive/&gt;&lt;/D:lockscope&gt;. Values other than
		/// exclusive, shared or write are written as given, so callers can pass an already prefixed
		/// name.
		/// </summary>
		private System.String BuildLockBody()
		{
			TextBuffer2 body = new TextBuffer2();
			System.String prefix = GetNamespacePrefix();
			body.AppendText("<?xml version=\"1.0\" encoding=\"utf-8\"?>").AppendText("<" + prefix + LockInfoElement + GetConfiguration() + ">");
			if (lockScope.Length > 0)
			{
				System.String scope = lockScope;
				if (scope.Equals(DavClient.ExclusiveScope) || scope.Equals(DavClient.SharedScope))
					scope = prefix + scope;
				body.AppendText("<" + prefix + LockScopeElement + ">").AppendText("<").AppendText(scope).AppendText("/>").AppendText("</" + prefix + LockScopeElement + ">");
			}
			if (lockType.Length > 0)
			{
				System.String type = lockType;
				if (type.Equals(DavClient.WriteLockType))
					type = prefix + type;
				body.AppendText("<" + prefix + LockTypeElement + ">").AppendText("<").AppendText(type).AppendText("/>").AppendText("</" + prefix + LockTypeElement + ">");
			}
			// The owner element is always written, even when lockOwner is empty.
			body.AppendText("<" + prefix + OwnerElement + ">").AppendText("<" + prefix + HrefElement + ">").AppendText(lockOwner).AppendText("</" + prefix + HrefElement + ">").AppendText("</" + prefix + OwnerElement + ">");
			body.AppendText("</" + prefix + LockInfoElement + ">");
			return body.ToText();
		}
		
		/// <summary>
		/// Returns "D:" for an entry with value DAV: and prefix D. When several qualify, the last
		/// one wins, and an empty or xmlns prefix gives "".
		/// </summary>
		internal System.String GetNamespacePrefix()
		{
			System.String prefix = "";
			for (int index = 0; index < namespaces.GetCount(); index++)
			{
				XmlNamespace entry = (XmlNamespace) namespaces.Get(index);
				if (entry.GetValue().Equals(DavClient.DavNamespace) && entry.GetPrefix().Length > 0 && !entry.GetPrefix().Equals(DavClient.XmlnsPrefix))
					prefix = ((XmlNamespace) namespaces.Get(index)).GetPrefix() + ":";
			}
			return prefix;
		}
		private System.String BuildPropFindBody()
		{
			TextBuffer2 body = new TextBuffer2();
			body.AppendText(DavClient.XmlDeclaration);
			System.String prefix = GetNamespacePrefix();
			body.AppendText("<" + prefix + PropFindElement + GetConfiguration() + ">");
			// An empty property list sends allprop; otherwise each property is named inside a prop
			// element.
			if (properties.GetCount() == 0)
				body.AppendText("<" + prefix + AllPropElement + "/>");
			else
			{
				body.AppendText("<" + prefix + PropElement + ">");
				for (int index = 0; index < properties.GetCount(); index++)
				{
					DavNamedProperty property = GetProperty(index);
					// A property with a namespace URI uses that URI's declared prefix; if none is
					// declared, GetPrefixForNamespace returns "" and the element is unprefixed.
					body.AppendText("<").AppendText(property.GetNamespaceUri().Length > 0?GetPrefixForNamespace(property.GetNamespaceUri()):prefix).AppendText(property.GetName() + "/>");
				}
				body.AppendText("</" + prefix + PropElement + ">");
			}
			body.AppendText("</" + prefix + PropFindElement + ">");
			return body.ToText();
		}
		private System.String GetPrefixForNamespace(System.String namespaceUri)
		{
			for (int index = 0; index < namespaces.GetCount(); index++)
			{
				XmlNamespace entry = (XmlNamespace) namespaces.Get(index);
				if (entry.GetValue().Equals(namespaceUri) && !entry.GetPrefix().Equals(DavClient.XmlnsPrefix))
					return entry.GetPrefix() + ":";
			}
			return "";
		}
		private System.String BuildPropPatchBody()
		{
			TextBuffer2 body = new TextBuffer2();
			System.String prefix = GetNamespacePrefix();
			body.AppendText(DavClient.XmlDeclaration);
			body.AppendText("<" + prefix + PropertyUpdateElement + GetConfiguration() + ">");
			bool hasOperation = false;
			// Each property with a nonzero level gets its own block. For example, level 1, name
			// color, value red and prefix D: give
			// <D:set><D:prop><D:color>red</D:color></D:prop></D:set>; an empty value gives
			// <D:color/>.
			for (int index = 0; index < properties.GetCount(); index++)
			{
				int operation = GetProperty(index).GetLevel();
				if (operation != 0)
				{
					hasOperation = true;
					DavNamedProperty property = GetProperty(index);
					body.AppendText("<" + prefix + PropertyOperations[operation] + ">").AppendText("<" + prefix + "prop>").AppendText("<").AppendText(property.GetNamespaceUri().Length > 0?GetPrefixForNamespace(property.GetNamespaceUri()):prefix).AppendText(property.GetName());
					if (property.GetOwner().Length > 0)
						body.AppendText(">" + property.GetOwner() + "</").AppendText(property.GetNamespaceUri().Length > 0?GetPrefixForNamespace(property.GetNamespaceUri()):prefix).AppendText(property.GetName() + ">");
					else
						body.AppendText("/>");
					body.AppendText("</" + prefix + "prop>").AppendText("</" + prefix + PropertyOperations[operation] + ">");
				}
			}
			// If no property has a nonzero level, error 477 is thrown before anything is sent.
			if (hasOperation == false)
				throw new PgpException(477, "PatchProperties cannot be performed when no property operations are specified.");
			body.AppendText("</" + prefix + PropertyUpdateElement + ">");
			return body.ToText();
		}
		internal void SendPropRequest(System.String url, System.String method, System.String body)
		{
			// ResetRequest runs before the headers are installed, because the base reset would
			// otherwise discard them.
			ResetRequest();
			TextBuffer2 headers = CreateRequestBuilder();
			AppendDepthHeader(headers);
			base.SetOtherHeaders(headers.ToText());
			SetContentType("text/xml; charset=\"utf-8\"");
			SetMethodOverride(method);
			SetUrl(url);
			// The body was already built by the caller from properties and namespaces, so clearing
			// both below does not change what is sent; only what arrives during this request
			// remains.
			SetPostData(StringHelper.FromHexString(body));
			parseMode = 1;
			properties.SetCount(0);
			namespaces.Clear();
			// Closes any element left open by an earlier parse before new response data arrives.
			multiStatusParser.CloseOpenElement();
			try
			{
				StartRequest(HttpRequestClient.RequestPost);
			}
			finally
			{
				SetPostData(SecurityProvider.EmptyBytes);
				SetMethodOverride("");
				// Restoring parseMode in finally stops later non-property responses from reaching
				// the multi-status parser.
				parseMode = 0;
			}
		}
		internal void ResetRequest()
		{
			ProxySettings proxy = null;
			// Authorization, proxy, port, scheme, host and cookies are captured before
			// ResetTransferState and restored afterwards. If cloning the proxy throws, proxy stays
			// null and the proxy settings are not restored.
			System.String authorization = GetAuthorization();
			try
			{
				proxy = (ProxySettings) GetProxySettings2().Clone();
			}
			catch (System.Exception)
			{
				// Not caught
			}
			int port = GetPort();
			System.String scheme = GetScheme();
			System.String host = GetHost();
			ObjectList cookies = new ObjectList();
			// The cookies are copied into a new list before the reset.
			cookies.AddAll(GetCookies());
			base.ResetTransferState();
			SetAuthorizationString(authorization);
			base.SetUserName(userName);
			base.SetPassword(password);
			SetPort(port);
			SetScheme(scheme);
			SetHost(host);
			SetCookies(cookies);
			if (proxy != null)
				SetProxySettings(proxy);
		}
		public override void OnDataBlock(int direction, long position, byte[] data)
		{
			// Data is handled only when there is a dispatcher to notify or a property request is
			// in progress.
			if (dispatcher != null || parseMode == 1)
			{
				if (dispatcher != null)
					dispatcher.NotifyTransfer(direction, position, ProgressTrackers[direction].ComputePercent(position), data);
				try
				{
					// Only incoming data (direction 1) with a 2xx status is parsed. Each block is
					// decoded and written on its own.
					if (direction == 1 && parseMode == 1 && GetStatusCode(GetStatusLine()).StartsWith("2",System.StringComparison.Ordinal))
					{
						try
						{
							System.String text = StringHelper.DecodeUtf8(data);
							multiStatusParser.WriteText(text);
						}
						catch (PgpException error)
						{
							// A parser error is reported through ReportError rather than thrown,
							// so the transfer continues.
							ReportError(error);
						}
					}
				}
				catch (PgpException)
				{
					// Not caught
				}
			}
		}
		public override void OnConnectionMessage(System.String text, int code, System.String description, System.String extra)
		{
			if (dispatcher != null)
				dispatcher.NotifyHeader(text, code, description);
		}
		public override void OnConnectionStateChanged(int code, System.String description)
		{
			if (dispatcher != null)
				dispatcher.NotifyStatus(code, description);
		}
		public override void OnDisconnectionComplete(int code, System.String description)
		{
			base.OnDisconnectionComplete(code, description);
			if (dispatcher != null)
				dispatcher.NotifyCode(code, description);
		}
		public override void ReportPair(System.String name, System.String value)
		{
			// Field notifications are suppressed once LastError is set.
			if (dispatcher != null && LastError == null)
				dispatcher.NotifyField(name, value);
		}
		public override void RaiseRedirect(System.String location, bool[] accept)
		{
			if (dispatcher != null)
				dispatcher.NotifyFlags(location, accept);
		}
		public override void RaiseStatusLine(System.String version, int code, System.String description)
		{
			if (dispatcher != null)
				dispatcher.NotifyResult(version, code, description);
		}

		public override void ForwardTriple(int code, System.String first, System.String second)
		{
			if (dispatcher != null)
				dispatcher.NotifyRedirect(code, first, second);
		}
		public override void ForwardLimit(int value)
		{
			if (dispatcher != null)
				dispatcher.NotifyProgress(value);
		}
		public override void ForwardCount(int value)
		{
			if (dispatcher != null)
				dispatcher.NotifyCancel(value);
		}
		public override void WriteTokenCode(int code, System.String text)
		{
			if (dispatcher != null)
				dispatcher.NotifyPart(code, text);
		}
		public override void RaiseCookieReceived(System.String name, System.String value, System.String expires, System.String domain, System.String path, bool secure)
		{
			// As with ReportPair, cookie notifications stop once LastError is set.
			if (dispatcher != null && LastError == null)
				dispatcher.NotifyResponse(name, value, expires, domain, path, secure);
		}
		public void OnNamedAction(System.String name, System.String value)
		{
			if (dispatcher != null)
				dispatcher.NotifyCookie(name, value);
		}
		
		public void AddResource(System.String href, System.String displayName, System.String contentType, System.String contentLength, System.String lastModified, System.String creationDate, bool isCollection)
		{
			// With maxResources 2, the first two resources are stored and later ones are dropped,
			// but the dispatcher is still notified for every call.
			if (maxResources == - 1 || maxResources > 0 && resources.GetCount() < maxResources)
			{
				var resource = new DavLockInfo(href, displayName, contentType, contentLength, lastModified, creationDate, isCollection);
				resources.AddItem(resource);
			}
			if (dispatcher != null)
				dispatcher.NotifyBody(href, displayName, contentType, contentLength, lastModified, creationDate);
		}
		// Constant strings for proppatch methods
		private static System.String[] PropertyOperations = 
			{
				"", "set", "remove"
			};
	}
}
