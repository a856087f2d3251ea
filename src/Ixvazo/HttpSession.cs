/*
 * Exposes one ListsServiceClient through a flat set of getters, setters and actions, and relays
 * the client's callbacks to an optional IDocumentReader2 sink. The constructor builds the client
 * with this session as its first argument and seeds defaults. Other members delegate to the client
 * or to an object it returns: two settings objects, the header row list, or one of three
 * certificate objects. Most setters and actions turn a PgpException into a CryptoException, while
 * the single-property getters let exceptions pass unchanged. Paired name members translate integer
 * codes to and from upper-case names through switch tables, and Dispose releases the client.
 */
using System;
using System.IO;
using System.Runtime;
namespace Ixvazo
{
	/// <summary>
	/// Implements IDisposable because it holds the client object, which Dispose disposes and drops.
	/// </summary>
	internal class HttpSession : IStatusNotifier, IBaseWriter2, System.IDisposable
	{
		/// <summary>
		/// The Auth* constants are the codes that GetAuthScheme and SetAuthScheme map to and from
		/// names. For example, AuthNegotiate is 5, the code SetAuthScheme("Negotiate") passes on.
		/// </summary>
		public const int AuthBasic = 0;

		public const int AuthDigest = 1;

		public const int AuthProprietary = 2;

		public const int AuthNone = 3;

		public const int AuthNtlm = 4;

		public const int AuthNegotiate = 5;

		public const int AuthFormBased = 6;

		/// <summary>
		/// AuthSpOnline is 7, the highest code GetAuthScheme names; GetServerAuthScheme stops at 5.
		/// </summary>
		public const int AuthSpOnline = 7;

		/// <summary>
		/// Set in the constructor and cleared by Dispose. While it is null, every member that
		/// dereferences it throws NullReferenceException.
		/// </summary>
		private ListsServiceClient client;

		/// <summary>
		/// Receives the relayed callbacks and may be null, in which case the five relay methods at
		/// the end do nothing. SetEventSink can replace it at any time.
		/// </summary>
		private IDocumentReader2 eventSink;

		/// <summary>
		/// Creates a session with no sink, so events raised before SetEventSink is called are
		/// dropped.
		/// </summary>
		public HttpSession() : this((IDocumentReader2)null)
		{
		}

		/// <summary>
		/// Delegates with a null owner, so the client receives this session in both of its
		/// constructor arguments.
		/// </summary>
		public HttpSession(IDocumentReader2 sink) : this(sink, (object)null)
		{
		}

		public HttpSession(IDocumentReader2 sink, object owner)
		{
			// The sink is stored before the client is built, so any callback the client raises
			// while it is being set up can already be relayed.
			this.eventSink = sink;
			// Any PgpException in this block is swallowed. If the client's constructor throws,
			// client stays null; if a later setter throws, the defaults after it are skipped.
			try
			{
				// The first argument is always this session; the second is owner, or this session
				// again when owner is null.
				this.client = new ListsServiceClient(this, (owner == null) ? this : owner);
				// 4 is the value of AuthNtlm, so a new session passes that authentication code to
				// the client.
				this.client.SetAuthMode(4);
				// The string settings are given empty strings here rather than being left at
				// whatever the client starts with.
				this.client.SetPositionNext("");
				this.client.SetListName("");
				this.client.SetLocalFileName("");
				this.client.SetSoapAction("");
				this.client.SetQuery("");
				// The default timeout is 60 seconds, and SetEngineTimeout passes a new value
				// through the same SetTimeoutSeconds call.
				this.client.SetTimeoutSeconds(60);
				((SharePointClient2)this.client).HasChildPath("");
				this.client.SetUserName2("");
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// A second call finds client null and does nothing. After the first call, members that
		/// dereference client throw NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			if (this.client != null)
			{
				this.client.Dispose();
				this.client = null;
			}
		}

		/// <summary>
		/// Replaces the sink used by the relay methods; passing null silences them from the next
		/// event on.
		/// </summary>
		public void SetEventSink(IDocumentReader2 sink)
		{
			this.eventSink = sink;
		}

		/// <summary>
		/// Reads GetCharsetModeValue, a different client member from the SetAuthMode that
		/// SetAuthSchemeCode and the constructor call. It does no range check and no exception
		/// wrapping.
		/// </summary>
		public int GetAuthSchemeCode()
		{
			return this.client.GetCharsetModeValue();
		}

		/// <summary>
		/// Maps the code to its name; for example, 5 gives "NEGOTIATE".
		/// </summary>
		public string GetAuthScheme()
		{
			try
			{
				int code = this.GetAuthSchemeCode();
				switch (code)
				{
				case 0:
					return "BASIC";
				case 1:
					return "DIGEST";
				case 2:
					return "PROPRIETARY";
				case 3:
					return "NONE";
				case 4:
					return "NTLM";
				case 5:
					return "NEGOTIATE";
				case 6:
					return "FORM_BASED";
				case 7:
					return "SPONLINE";
				}
				// Reached only when no case returned, meaning the code lies outside 0 through 7.
				// The PgpException is thrown inside the try, so the catch below hands the caller a
				// CryptoException.
				throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Passes any int through unchecked; nothing here limits value to the Auth* constants.
		/// </summary>
		public void SetAuthSchemeCode(int value)
		{
			try
			{
				this.client.SetAuthMode(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The lookup ignores case because the value is upper-cased first, so "ntlm" selects 4. A
		/// null or unknown name throws a PgpException, which the catch wraps as a CryptoException.
		/// </summary>
		public void SetAuthScheme(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "BASIC":
					// Each case goes through SetAuthSchemeCode, so the name and code setters share
					// one path to SetAuthMode.
					this.SetAuthSchemeCode(0);
					return;
				case "DIGEST":
					this.SetAuthSchemeCode(1);
					return;
				case "PROPRIETARY":
					this.SetAuthSchemeCode(2);
					return;
				case "NONE":
					this.SetAuthSchemeCode(3);
					return;
				case "NTLM":
					this.SetAuthSchemeCode(4);
					return;
				case "NEGOTIATE":
					this.SetAuthSchemeCode(5);
					return;
				case "FORM_BASED":
					this.SetAuthSchemeCode(6);
					return;
				case "SPONLINE":
					this.SetAuthSchemeCode(7);
					return;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Null is cast to FirewallSettings to pick that overload of SetProxySettings. ClearProxy
		/// passes null to the ProxySettings overload instead.
		/// </summary>
		public void ClearAuthHandler()
		{
			try
			{
				this.client.SetProxySettings((FirewallSettings)null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Hands the client a freshly constructed FirewallSettings through the same overload that
		/// ClearAuthHandler uses.
		/// </summary>
		public void SetDefaultAuthHandler()
		{
			try
			{
				this.client.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Reads IsAutoDetect from the object GetProxySettings returns. It does no null check and
		/// lets exceptions pass unwrapped.
		/// </summary>
		public bool GetFollowRedirects()
		{
			return this.client.GetProxySettings().IsAutoDetect();
		}

		/// <summary>
		/// Edits the object GetProxySettings returns in place instead of installing a new one.
		/// </summary>
		public void SetFollowRedirects(bool value)
		{
			try
			{
				this.client.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns the raw code that GetProxyTypeName decodes.
		/// </summary>
		public int GetProxyType()
		{
			return this.client.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// The codes are not contiguous: only 0 through 3 and 10 have names. For example, 10 gives
		/// "SOCKS4A", while 4 through 9 and any other value end in a CryptoException.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int code = this.GetProxyType();
				switch (code)
				{
				case 0:
					return "NONE";
				case 1:
					return "TUNNEL";
				case 2:
					return "SOCKS4";
				case 3:
					return "SOCKS5";
				// SOCKS4A's code is 10, not 4, so the table skips 4 through 9.
				case 10:
					return "SOCKS4A";
				}
				throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetProxyType(int value)
		{
			try
			{
				this.client.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// This is the reverse table: "socks4a" upper-cases to "SOCKS4A" and stores 10.
		/// </summary>
		public void SetProxyTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "NONE":
					this.SetProxyType(0);
					return;
				case "TUNNEL":
					this.SetProxyType(1);
					return;
				case "SOCKS4":
					this.SetProxyType(2);
					return;
				case "SOCKS5":
					this.SetProxyType(3);
					return;
				case "SOCKS4A":
					this.SetProxyType(10);
					return;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The proxy accessors down to SetProxyPassword go through GetProxySettings, touch one
		/// property each, and wrap exceptions only in the setters.
		/// </summary>
		public string GetProxyHost()
		{
			return this.client.GetProxySettings().GetHost();
		}

		public void SetProxyHost(string value)
		{
			try
			{
				this.client.GetProxySettings().SetHost(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetPassword of the proxy settings object, the property that SetProxyUser writes
		/// through SetPassword.
		/// </summary>
		public string GetProxyUser()
		{
			return this.client.GetProxySettings().GetPassword();
		}

		public void SetProxyUser(string value)
		{
			try
			{
				this.client.GetProxySettings().SetPassword(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetPort unchanged; SetProxyPort writes it without any range check here.
		/// </summary>
		public int GetProxyPort()
		{
			return this.client.GetProxySettings().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try
			{
				this.client.GetProxySettings().SetPort(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetUser, the property that SetProxyPassword writes through SetUser.
		/// </summary>
		public string GetProxyPassword()
		{
			return this.client.GetProxySettings().GetUser();
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				this.client.GetProxySettings().SetUser(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns whatever IsIdle reports; this class keeps no session state of its own.
		/// </summary>
		public bool IsSessionOpen()
		{
			return this.client.IsIdle();
		}

		/// <summary>
		/// Reads GetPositionNext, which SetRequestMethod writes through SetPositionNext and the
		/// constructor seeds with an empty string.
		/// </summary>
		public string GetSessionState()
		{
			return this.client.GetPositionNext();
		}

		public void SetRequestMethod(string value)
		{
			try
			{
				this.client.SetPositionNext(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The header rows live in the list returned by GetResultSet(). The index must lie between
		/// 0 and GetHeaderCount() minus 1.
		/// </summary>
		public void RemoveHeaderAt(int index)
		{
			// Errors from an out-of-range index are not wrapped and reach the caller as thrown.
			this.client.GetResultSet().RemoveAt(index);
		}

		/// <summary>
		/// Removes every row at once, invalidating any index the caller still holds.
		/// </summary>
		public void ClearHeaders()
		{
			this.client.GetResultSet().Clear();
		}

		/// <summary>
		/// Appends a default-constructed ListItemRow; its fields are then filled through the
		/// indexed Set* members below.
		/// </summary>
		public void AddHeader()
		{
			this.client.GetResultSet().Add(new ListItemRow());
		}

		/// <summary>
		/// Gives the upper bound for the index arguments of the header accessors.
		/// </summary>
		public int GetHeaderCount()
		{
			return this.client.GetResultSet().Count;
		}

		/// <summary>
		/// Every indexed accessor casts the element to ListItemRow, and an element of another type
		/// raises an InvalidCastException that no catch here handles. This one returns
		/// GetColumnCount.
		/// </summary>
		public int GetHeaderType(int index)
		{
			return ((ListItemRow)this.client.GetResultSet()[index]).GetColumnCount();
		}

		/// <summary>
		/// Indexing, casting and ResizeColumns all run inside the try, but only a PgpException is
		/// converted.
		/// </summary>
		public void SetHeaderType(int index, int value)
		{
			try
			{
				((ListItemRow)this.client.GetResultSet()[index]).ResizeColumns(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetRowIndex of the row, the property that SetHeaderFlags writes through
		/// SetRowIndex.
		/// </summary>
		public int GetHeaderFlags(int index)
		{
			return ((ListItemRow)this.client.GetResultSet()[index]).GetRowIndex();
		}

		public void SetHeaderFlags(int index, int value)
		{
			try
			{
				((ListItemRow)this.client.GetResultSet()[index]).SetRowIndex(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns the row's GetName, which SetHeaderText writes through SetName.
		/// </summary>
		public string GetHeaderText(int index)
		{
			return ((ListItemRow)this.client.GetResultSet()[index]).GetName();
		}

		public void SetHeaderText(int index, string value)
		{
			try
			{
				((ListItemRow)this.client.GetResultSet()[index]).SetName(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetTypeName, which SetHeaderName writes through SetTypeName.
		/// </summary>
		public string GetHeaderName(int index)
		{
			return ((ListItemRow)this.client.GetResultSet()[index]).GetTypeName();
		}

		public void SetHeaderName(int index, string value)
		{
			try
			{
				((ListItemRow)this.client.GetResultSet()[index]).SetTypeName(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns the row's GetValue, paired with SetHeaderValue's SetValue.
		/// </summary>
		public string GetHeaderValue(int index)
		{
			return ((ListItemRow)this.client.GetResultSet()[index]).GetValue();
		}

		public void SetHeaderValue(int index, string value)
		{
			try
			{
				((ListItemRow)this.client.GetResultSet()[index]).SetValue(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Reads GetListName, the same property that SetRequestBody writes and the constructor
		/// seeds with an empty string.
		/// </summary>
		public string GetResponseBody()
		{
			return this.client.GetListName();
		}

		public void SetRequestBody(string value)
		{
			try
			{
				this.client.SetListName(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Reads GetLocalFileName, which SetUserAgent writes and the constructor seeds with an
		/// empty string.
		/// </summary>
		public string GetUserAgent()
		{
			return this.client.GetLocalFileName();
		}

		public void SetUserAgent(string value)
		{
			try
			{
				this.client.SetLocalFileName(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Reads GetConfiguration, while SetReferer writes through SetSoapAction, a different
		/// client member.
		/// </summary>
		public string GetReferer()
		{
			return this.client.GetConfiguration();
		}

		public void SetReferer(string value)
		{
			try
			{
				this.client.SetSoapAction(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Null is cast to ProxySettings, which selects the ProxySettings overload of
		/// SetProxySettings rather than the FirewallSettings overload that ClearAuthHandler uses.
		/// </summary>
		public void ClearProxy()
		{
			try
			{
				this.client.SetProxySettings((ProxySettings)null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Hands the client a default-constructed ProxySettings.
		/// </summary>
		public void SetDefaultProxy()
		{
			try
			{
				this.client.SetProxySettings(new ProxySettings());
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Passes a new ProxySettings built from host and port only, so no user or password is
		/// carried over from an earlier object.
		/// </summary>
		public void SetProxy(string host, int port)
		{
			try
			{
				this.client.SetProxySettings(new ProxySettings(host, port));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Works like SetProxy, but the constructor also receives the user and password.
		/// </summary>
		public void SetProxyCredentials(string host, int port, string user, string password)
		{
			try
			{
				this.client.SetProxySettings(new ProxySettings(host, port, user, password));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The server members from here to SetCookieHost use the second settings object from
		/// GetProxySettings2, not the one that the proxy members use.
		/// </summary>
		public int GetServerAuthSchemeCode()
		{
			return this.client.GetProxySettings2().GetSchemeIndex();
		}

		/// <summary>
		/// Its table is shorter than GetAuthScheme's and covers only 0 through 5. Codes 6 and 7,
		/// which are valid there, come back here as a CryptoException.
		/// </summary>
		public string GetServerAuthScheme()
		{
			try
			{
				int code = this.GetServerAuthSchemeCode();
				switch (code)
				{
				case 0:
					return "BASIC";
				case 1:
					return "DIGEST";
				case 2:
					return "PROPRIETARY";
				case 3:
					return "NONE";
				case 4:
					return "NTLM";
				case 5:
					return "NEGOTIATE";
				}
				throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetServerAuthSchemeCode(int value)
		{
			try
			{
				this.client.GetProxySettings2().SetSchemeIndex(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Accepts BASIC through NEGOTIATE only; FORM_BASED and SPONLINE, which SetAuthScheme
		/// accepts, fall to the default case.
		/// </summary>
		public void SetServerAuthScheme(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "BASIC":
					this.SetServerAuthSchemeCode(0);
					return;
				case "DIGEST":
					this.SetServerAuthSchemeCode(1);
					return;
				case "PROPRIETARY":
					this.SetServerAuthSchemeCode(2);
					return;
				case "NONE":
					this.SetServerAuthSchemeCode(3);
					return;
				case "NTLM":
					this.SetServerAuthSchemeCode(4);
					return;
				case "NEGOTIATE":
					this.SetServerAuthSchemeCode(5);
					return;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Reads IsAutoDetect of the second settings object without wrapping exceptions.
		/// </summary>
		public bool IsServerAuthEnabled()
		{
			return this.client.GetProxySettings2().IsAutoDetect();
		}

		/// <summary>
		/// Edits the second settings object in place rather than replacing it.
		/// </summary>
		public void SetServerAuthEnabled(bool value)
		{
			try
			{
				this.client.GetProxySettings2().SetAutoDetect(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetPassword of the second settings object, the property that SetServerUser
		/// writes.
		/// </summary>
		public string GetServerUser()
		{
			return this.client.GetProxySettings2().GetPassword();
		}

		public void SetServerUser(string value)
		{
			try
			{
				this.client.GetProxySettings2().SetPassword(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetPort of the second settings object, which SetServerRetryCount writes with
		/// SetPort.
		/// </summary>
		public int GetServerRetryCount()
		{
			return this.client.GetProxySettings2().GetPort();
		}

		public void SetServerRetryCount(int value)
		{
			try
			{
				this.client.GetProxySettings2().SetPort(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetHost, which SetServerPassword writes with SetHost.
		/// </summary>
		public string GetServerPassword()
		{
			return this.client.GetProxySettings2().GetHost();
		}

		public void SetServerPassword(string value)
		{
			try
			{
				this.client.GetProxySettings2().SetHost(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetAuthType of the second settings object, which GetCookieModeName decodes.
		/// </summary>
		public int GetCookieMode()
		{
			return this.client.GetProxySettings2().GetAuthType();
		}

		/// <summary>
		/// Names codes 0 through 3; for example, 2 gives "NEVER", and any other value becomes a
		/// CryptoException.
		/// </summary>
		public string GetCookieModeName()
		{
			try
			{
				int code = this.GetCookieMode();
				switch (code)
				{
				case 0:
					return "AUTOMATIC";
				case 1:
					return "ALWAYS";
				case 2:
					return "NEVER";
				case 3:
					return "TUNNEL";
				}
				throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetCookieMode(int value)
		{
			try
			{
				this.client.GetProxySettings2().SetAuthType(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// This is the reverse of the table above: "always" upper-cases to "ALWAYS" and stores 1.
		/// </summary>
		public void SetCookieModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "AUTOMATIC":
					this.SetCookieMode(0);
					return;
				case "ALWAYS":
					this.SetCookieMode(1);
					return;
				case "NEVER":
					this.SetCookieMode(2);
					return;
				case "TUNNEL":
					this.SetCookieMode(3);
					return;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetUserName of the second settings object, which SetCookieHost writes through
		/// SetUserName.
		/// </summary>
		public string GetCookieHost()
		{
			return this.client.GetProxySettings2().GetUserName();
		}

		public void SetCookieHost(string value)
		{
			try
			{
				this.client.GetProxySettings2().SetUserName(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Reads GetQuery, which the constructor seeds with an empty string and SetCookieStorePath
		/// writes through SetQuery.
		/// </summary>
		public string GetCookieStorePath()
		{
			return this.client.GetQuery();
		}

		public void SetCookieStorePath(string value)
		{
			try
			{
				this.client.SetQuery(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// After this null, the Certificate* accessors below dereference whatever
		/// GetServerCertificate returns.
		/// </summary>
		public void ClearClientCertificate()
		{
			try
			{
				this.client.SetServerCertificate(null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Installs a default-constructed CertificateManager2 in place of the current object.
		/// </summary>
		public void ResetClientCertificate()
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Builds the certificate object from a single string argument.
		/// </summary>
		public void SetClientCertificateFile(string value)
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2(value));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The array is cloned before construction, so later changes to the caller's array do not
		/// reach the stored object, and a null array is passed on as null.
		/// </summary>
		public void SetClientCertificateBytes(byte[] value)
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2((value != null) ? ((byte[])value.Clone()) : null));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Builds the object from a store type code and three strings; this method does not check
		/// the code.
		/// </summary>
		public void SetClientCertificate(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Takes the same arguments as the four-argument form plus keyText.
		/// </summary>
		public void SetClientCertificateWithKey(int storeType, string store, string storePassword, string subject, string keyText)
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, keyText));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The store is given by name and the data as bytes; only the data array is cloned.
		/// </summary>
		public void SetClientCertificateFromBytes(int storeType, string store, string storePassword, byte[] data)
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, (data != null) ? ((byte[])data.Clone()) : null));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The store is given as bytes, which are cloned, and the subject as a string.
		/// </summary>
		public void SetClientCertificateData(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, subject));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Adds keyText to the byte-store form above, cloning storeData the same way.
		/// </summary>
		public void SetClientCertificateDataWithKey(int storeType, byte[] storeData, string storePassword, string subject, string keyText)
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, subject, keyText));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Both arrays are cloned independently, and either may be null.
		/// </summary>
		public void SetClientCertificateDataPair(int storeType, byte[] storeData, string storePassword, byte[] data)
		{
			try
			{
				this.client.SetServerCertificate(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, (data != null) ? ((byte[])data.Clone()) : null));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The client-certificate getters from here on read one property each from
		/// GetServerCertificate's result; this one returns GetNotAfter.
		/// </summary>
		public string GetCertificateSubject()
		{
			return this.client.GetServerCertificate().GetNotAfter();
		}

		/// <summary>
		/// Returns the array from GetPublicBytes directly, without the Clone that the setters
		/// apply.
		/// </summary>
		public byte[] GetCertificateBytes()
		{
			return this.client.GetServerCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Edits the current certificate object in place through SetKeyData, using a copy of value.
		/// </summary>
		public void SetCertificateBytes(byte[] value)
		{
			try
			{
				this.client.GetServerCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Hands the caller's array, offset and length to StringHelper.CopyOfRange instead of
		/// calling Clone. Bounds handling is left to that helper.
		/// </summary>
		public void SetCertificateBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetServerCertificate().SetKeyData(StringHelper.CopyOfRange(data, offset, length));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Turns the string into bytes with StringHelper.ToBytes before SetKeyData.
		/// </summary>
		public void SetCertificateText(string value)
		{
			try
			{
				this.client.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetNotBefore of the certificate object.
		/// </summary>
		public string GetCertificatePassword()
		{
			return this.client.GetServerCertificate().GetNotBefore();
		}

		/// <summary>
		/// Returns GetExtKeyUsage, which SetCertificateFileName writes through SetExtKeyUsage.
		/// </summary>
		public string GetCertificateFileName()
		{
			return this.client.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetCertificateFileName(string value)
		{
			try
			{
				this.client.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The getters down to GetCertificateKeyName return one property each with no wrapping.
		/// Alias reads GetMd5Fingerprint, issuer reads GetCommonName and serial number reads
		/// GetPrivateKeyExport.
		/// </summary>
		public string GetCertificateAlias()
		{
			return this.client.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetCertificateIssuer()
		{
			return this.client.GetServerCertificate().GetCommonName();
		}

		public string GetCertificateSerialNumber()
		{
			return this.client.GetServerCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns exactly what HasPrivateKey reports.
		/// </summary>
		public bool IsCertificateValid()
		{
			return this.client.GetServerCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetPrivateKeyInfo of the certificate object.
		/// </summary>
		public string GetCertificateThumbprint()
		{
			return this.client.GetServerCertificate().GetPrivateKeyInfo();
		}

		/// <summary>
		/// Returns GetPrivateKeyExportXml of the certificate object.
		/// </summary>
		public string GetCertificateContainer()
		{
			return this.client.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetCertificateKeyName()
		{
			return this.client.GetServerCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Passes value to SetStorePasswordIfOpen on the current certificate object.
		/// </summary>
		public void SetCertificateKeyName(string value)
		{
			try
			{
				this.client.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetVersion as an int.
		/// </summary>
		public int GetCertificateKeySize()
		{
			return this.client.GetServerCertificate().GetVersion();
		}

		/// <summary>
		/// Returns GetSerialNumber; GetCertificateCurve below returns GetSignature.
		/// </summary>
		public string GetCertificateAlgorithm()
		{
			return this.client.GetServerCertificate().GetSerialNumber();
		}

		public string GetCertificateCurve()
		{
			return this.client.GetServerCertificate().GetSignature();
		}

		/// <summary>
		/// Returns GetCertData without copying.
		/// </summary>
		public byte[] GetCertificateKeyBytes()
		{
			return this.client.GetServerCertificate().GetCertData();
		}

		/// <summary>
		/// Sends a copy of value to SetCertData, the member that all three KeyBytes/KeyText setters
		/// write through.
		/// </summary>
		public void SetCertificateKeyBytes(byte[] value)
		{
			try
			{
				this.client.GetServerCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The range form of the setter above, copied through StringHelper.CopyOfRange.
		/// </summary>
		public void SetCertificateKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetServerCertificate().SetCertData(StringHelper.CopyOfRange(data, offset, length));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The text form of the setter above, converted through StringHelper.ToBytes.
		/// </summary>
		public void SetCertificateKeyText(string value)
		{
			try
			{
				this.client.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetStorePassword, which SetCertificateSource writes.
		/// </summary>
		public string GetCertificateSource()
		{
			return this.client.GetServerCertificate().GetStorePassword();
		}

		public void SetCertificateSource(string value)
		{
			try
			{
				this.client.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns the raw store type code that GetCertificateStoreTypeName decodes.
		/// </summary>
		public int GetCertificateStoreType()
		{
			return this.client.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Codes 0 through 22 are contiguous, and 99 stands apart. Any code from 23 through 98, and
		/// any other unlisted value, throws inside the try and surfaces as a CryptoException. For
		/// example, 99 gives "AUTO" and 3 gives "PFXBLOB".
		/// </summary>
		public string GetCertificateStoreTypeName()
		{
			try
			{
				int code = this.GetCertificateStoreType();
				switch (code)
				{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				// 99 is the one code outside the contiguous 0 to 22 run.
				case 99:
					return "AUTO";
				}
				throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetCertificateStoreType(int value)
		{
			try
			{
				this.client.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Underscores are part of the names, so "pemkey_file" upper-cases to "PEMKEY_FILE" and
		/// stores 6, while "PEMKEYFILE" reaches the default case.
		/// </summary>
		public void SetCertificateStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "USER":
					this.SetCertificateStoreType(0);
					return;
				case "MACHINE":
					this.SetCertificateStoreType(1);
					return;
				case "PFXFILE":
					this.SetCertificateStoreType(2);
					return;
				case "PFXBLOB":
					this.SetCertificateStoreType(3);
					return;
				case "JKSFILE":
					this.SetCertificateStoreType(4);
					return;
				case "JKSBLOB":
					this.SetCertificateStoreType(5);
					return;
				case "PEMKEY_FILE":
					this.SetCertificateStoreType(6);
					return;
				case "PEMKEY_BLOB":
					this.SetCertificateStoreType(7);
					return;
				case "PUBLIC_KEY_FILE":
					this.SetCertificateStoreType(8);
					return;
				case "PUBLIC_KEY_BLOB":
					this.SetCertificateStoreType(9);
					return;
				case "SSHPUBLIC_KEY_BLOB":
					this.SetCertificateStoreType(10);
					return;
				case "P7BFILE":
					this.SetCertificateStoreType(11);
					return;
				case "P7BBLOB":
					this.SetCertificateStoreType(12);
					return;
				case "SSHPUBLIC_KEY_FILE":
					this.SetCertificateStoreType(13);
					return;
				case "PPKFILE":
					this.SetCertificateStoreType(14);
					return;
				case "PPKBLOB":
					this.SetCertificateStoreType(15);
					return;
				case "XMLFILE":
					this.SetCertificateStoreType(16);
					return;
				case "XMLBLOB":
					this.SetCertificateStoreType(17);
					return;
				case "JWKFILE":
					this.SetCertificateStoreType(18);
					return;
				case "JWKBLOB":
					this.SetCertificateStoreType(19);
					return;
				case "SECURITY_KEY":
					this.SetCertificateStoreType(20);
					return;
				case "BCFKSFILE":
					this.SetCertificateStoreType(21);
					return;
				case "BCFKSBLOB":
					this.SetCertificateStoreType(22);
					return;
				case "AUTO":
					this.SetCertificateStoreType(99);
					return;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetSubjectNameText, while SetCertificateStoreName writes through SetKeyAlias, a
		/// different member.
		/// </summary>
		public string GetCertificateStoreName()
		{
			return this.client.GetServerCertificate().GetSubjectNameText();
		}

		public void SetCertificateStoreName(string value)
		{
			try
			{
				this.client.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// This and the next three getters return GetSubjectAltNames, GetSubjectKeyHash,
		/// GetSubjectText and GetIssuerHash in turn.
		/// </summary>
		public string GetCertificateLocation()
		{
			return this.client.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetCertificateUsage()
		{
			return this.client.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetCertificateProtocol()
		{
			return this.client.GetServerCertificate().GetSubjectText();
		}

		public string GetCertificateVersion()
		{
			return this.client.GetServerCertificate().GetIssuerHash();
		}

		/// <summary>
		/// Returns GetKeyUsageName, which SetCertificatePassword writes through SetKeyUsageName.
		/// </summary>
		public string GetCertificateCipher()
		{
			return this.client.GetServerCertificate().GetKeyUsageName();
		}

		public void SetCertificatePassword(string value)
		{
			try
			{
				this.client.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns the integer flags from GetKeyUsageFlags, which SetCertificateFlags passes back
		/// unchanged.
		/// </summary>
		public int GetCertificateFlags()
		{
			return this.client.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetCertificateFlags(int value)
		{
			try
			{
				this.client.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetSignatureAlgorithm of the certificate object.
		/// </summary>
		public string GetCertificateComment()
		{
			return this.client.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The trusted certificate is stored through SetTrustedCertificate. The getters named
		/// GetProxyCertificate* read the same object back through GetTrustedCertificate.
		/// </summary>
		public void ClearTrustedCertificate()
		{
			try
			{
				// After this null, the GetProxyCertificate* members dereference whatever
				// GetTrustedCertificate returns.
				this.client.SetTrustedCertificate(null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Mirrors ResetClientCertificate but stores the object through SetTrustedCertificate.
		/// </summary>
		public void ResetTrustedCertificate()
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2());
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Builds the trusted object from a single string, as SetClientCertificateFile does for the
		/// client certificate.
		/// </summary>
		public void SetTrustedCertificateFile(string value)
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2(value));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Clones the array first, so the caller's later edits do not reach the stored object.
		/// </summary>
		public void SetTrustedCertificateBytes(byte[] value)
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2((value != null) ? ((byte[])value.Clone()) : null));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Builds the object from a store type code and three strings, with no check on the code
		/// here.
		/// </summary>
		public void SetTrustedCertificate(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Takes the same arguments as the form above plus keyText.
		/// </summary>
		public void SetTrustedCertificateWithKey(int storeType, string store, string storePassword, string subject, string keyText)
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject, keyText));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Only the data array is cloned; the store is passed by name.
		/// </summary>
		public void SetTrustedCertificateFromBytes(int storeType, string store, string storePassword, byte[] data)
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, (data != null) ? ((byte[])data.Clone()) : null));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The store bytes are cloned; the subject stays a string.
		/// </summary>
		public void SetTrustedCertificateData(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, subject));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Adds keyText to the byte-store form above.
		/// </summary>
		public void SetTrustedCertificateDataWithKey(int storeType, byte[] storeData, string storePassword, string subject, string keyText)
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, subject, keyText));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Clones both arrays independently; either may be null.
		/// </summary>
		public void SetTrustedCertificateDataPair(int storeType, byte[] storeData, string storePassword, byte[] data)
		{
			try
			{
				this.client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, (data != null) ? ((byte[])data.Clone()) : null));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Each GetProxyCertificate* and SetProxyCertificate* member below uses the same property
		/// of GetTrustedCertificate's result as its Certificate* counterpart does on the client
		/// certificate. This one reads GetNotAfter.
		/// </summary>
		public string GetProxyCertificateSubject()
		{
			return this.client.GetTrustedCertificate().GetNotAfter();
		}

		/// <summary>
		/// Returns the array from GetPublicBytes without copying.
		/// </summary>
		public byte[] GetProxyCertificateBytes()
		{
			return this.client.GetTrustedCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Edits the trusted object in place with a copy of value.
		/// </summary>
		public void SetProxyCertificateBytes(byte[] value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The range form of the setter above, copied through StringHelper.CopyOfRange.
		/// </summary>
		public void SetProxyCertificateBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetTrustedCertificate().SetKeyData(StringHelper.CopyOfRange(data, offset, length));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Converts the string to bytes with StringHelper.ToBytes before SetKeyData.
		/// </summary>
		public void SetProxyCertificateText(string value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetProxyCertificatePassword()
		{
			return this.client.GetTrustedCertificate().GetNotBefore();
		}

		public string GetProxyCertificateFileName()
		{
			return this.client.GetTrustedCertificate().GetExtKeyUsage();
		}

		public void SetProxyCertificateFileName(string value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetProxyCertificateAlias()
		{
			return this.client.GetTrustedCertificate().GetMd5Fingerprint();
		}

		public string GetProxyCertificateIssuer()
		{
			return this.client.GetTrustedCertificate().GetCommonName();
		}

		public string GetProxyCertificateSerialNumber()
		{
			return this.client.GetTrustedCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns what HasPrivateKey reports for the trusted object.
		/// </summary>
		public bool IsProxyCertificateValid()
		{
			return this.client.GetTrustedCertificate().HasPrivateKey();
		}

		public string GetProxyCertificateThumbprint()
		{
			return this.client.GetTrustedCertificate().GetPrivateKeyInfo();
		}

		public string GetProxyCertificateContainer()
		{
			return this.client.GetTrustedCertificate().GetPrivateKeyExportXml();
		}

		public string GetProxyCertificateKeyName()
		{
			return this.client.GetTrustedCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Passes value to SetStorePasswordIfOpen.
		/// </summary>
		public void SetProxyCertificateKeyName(string value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public int GetProxyCertificateKeySize()
		{
			return this.client.GetTrustedCertificate().GetVersion();
		}

		public string GetProxyCertificateAlgorithm()
		{
			return this.client.GetTrustedCertificate().GetSerialNumber();
		}

		public string GetProxyCertificateCurve()
		{
			return this.client.GetTrustedCertificate().GetSignature();
		}

		/// <summary>
		/// Returns GetCertData without copying.
		/// </summary>
		public byte[] GetProxyCertificateKeyBytes()
		{
			return this.client.GetTrustedCertificate().GetCertData();
		}

		/// <summary>
		/// Sends a copy of value to SetCertData.
		/// </summary>
		public void SetProxyCertificateKeyBytes(byte[] value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetProxyCertificateKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetTrustedCertificate().SetCertData(StringHelper.CopyOfRange(data, offset, length));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetProxyCertificateKeyText(string value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetProxyCertificateSource()
		{
			return this.client.GetTrustedCertificate().GetStorePassword();
		}

		public void SetProxyCertificateSource(string value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetStorePassword(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public int GetProxyCertificateStoreType()
		{
			return this.client.GetTrustedCertificate().GetStoreType();
		}

		/// <summary>
		/// Uses the same table as GetCertificateStoreTypeName: 0 through 22 plus 99. Any other code
		/// surfaces as a CryptoException.
		/// </summary>
		public string GetProxyCertificateStoreTypeName()
		{
			try
			{
				int code = this.GetProxyCertificateStoreType();
				switch (code)
				{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				case 99:
					return "AUTO";
				}
				throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetProxyCertificateStoreType(int value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetStoreType(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Upper-cases the name and maps it to 0 through 22 or 99; a null or unknown name becomes a
		/// CryptoException.
		/// </summary>
		public void SetProxyCertificateStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "USER":
					this.SetProxyCertificateStoreType(0);
					return;
				case "MACHINE":
					this.SetProxyCertificateStoreType(1);
					return;
				case "PFXFILE":
					this.SetProxyCertificateStoreType(2);
					return;
				case "PFXBLOB":
					this.SetProxyCertificateStoreType(3);
					return;
				case "JKSFILE":
					this.SetProxyCertificateStoreType(4);
					return;
				case "JKSBLOB":
					this.SetProxyCertificateStoreType(5);
					return;
				case "PEMKEY_FILE":
					this.SetProxyCertificateStoreType(6);
					return;
				case "PEMKEY_BLOB":
					this.SetProxyCertificateStoreType(7);
					return;
				case "PUBLIC_KEY_FILE":
					this.SetProxyCertificateStoreType(8);
					return;
				case "PUBLIC_KEY_BLOB":
					this.SetProxyCertificateStoreType(9);
					return;
				case "SSHPUBLIC_KEY_BLOB":
					this.SetProxyCertificateStoreType(10);
					return;
				case "P7BFILE":
					this.SetProxyCertificateStoreType(11);
					return;
				case "P7BBLOB":
					this.SetProxyCertificateStoreType(12);
					return;
				case "SSHPUBLIC_KEY_FILE":
					this.SetProxyCertificateStoreType(13);
					return;
				case "PPKFILE":
					this.SetProxyCertificateStoreType(14);
					return;
				case "PPKBLOB":
					this.SetProxyCertificateStoreType(15);
					return;
				case "XMLFILE":
					this.SetProxyCertificateStoreType(16);
					return;
				case "XMLBLOB":
					this.SetProxyCertificateStoreType(17);
					return;
				case "JWKFILE":
					this.SetProxyCertificateStoreType(18);
					return;
				case "JWKBLOB":
					this.SetProxyCertificateStoreType(19);
					return;
				case "SECURITY_KEY":
					this.SetProxyCertificateStoreType(20);
					return;
				case "BCFKSFILE":
					this.SetProxyCertificateStoreType(21);
					return;
				case "BCFKSBLOB":
					this.SetProxyCertificateStoreType(22);
					return;
				case "AUTO":
					this.SetProxyCertificateStoreType(99);
					return;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetSubjectNameText, while the setter below writes through SetKeyAlias.
		/// </summary>
		public string GetProxyCertificateStoreName()
		{
			return this.client.GetTrustedCertificate().GetSubjectNameText();
		}

		public void SetProxyCertificateStoreName(string value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetKeyAlias(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetProxyCertificateLocation()
		{
			return this.client.GetTrustedCertificate().GetSubjectAltNames();
		}

		public string GetProxyCertificateUsage()
		{
			return this.client.GetTrustedCertificate().GetSubjectKeyHash();
		}

		public string GetProxyCertificateProtocol()
		{
			return this.client.GetTrustedCertificate().GetSubjectText();
		}

		public string GetProxyCertificateVersion()
		{
			return this.client.GetTrustedCertificate().GetIssuerHash();
		}

		public string GetProxyCertificateCipher()
		{
			return this.client.GetTrustedCertificate().GetKeyUsageName();
		}

		/// <summary>
		/// Writes through SetKeyUsageName, the property that GetProxyCertificateCipher reads.
		/// </summary>
		public void SetProxyCertificatePassword(string value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetKeyUsageName(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public int GetProxyCertificateFlags()
		{
			return this.client.GetTrustedCertificate().GetKeyUsageFlags();
		}

		public void SetProxyCertificateFlags(int value)
		{
			try
			{
				this.client.GetTrustedCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetProxyCertificateComment()
		{
			return this.client.GetTrustedCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The signing certificate has no setter that replaces the whole object here. These members
		/// edit whatever object GetPeerCertificate returns.
		/// </summary>
		public string GetSigningCertificateSubject()
		{
			// Each Signing* member reads or edits the object from GetRemoteCertificate through the
			// same property as its Certificate* counterpart.
			return this.client.GetRemoteCertificate().GetNotAfter();
		}

		/// <summary>
		/// Returns the array from GetPublicBytes without copying.
		/// </summary>
		public byte[] GetSigningCertificateBytes()
		{
			return this.client.GetRemoteCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Edits the remote certificate object in place with a copy of value.
		/// </summary>
		public void SetSigningCertificateBytes(byte[] value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The range form of the setter above, copied through StringHelper.CopyOfRange.
		/// </summary>
		public void SetSigningCertificateBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetRemoteCertificate().SetKeyData(StringHelper.CopyOfRange(data, offset, length));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Converts the text with StringHelper.ToBytes before SetKeyData.
		/// </summary>
		public void SetSigningCertificateText(string value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetSigningCertificatePassword()
		{
			return this.client.GetRemoteCertificate().GetNotBefore();
		}

		public string GetSigningCertificateFileName()
		{
			return this.client.GetRemoteCertificate().GetExtKeyUsage();
		}

		public void SetSigningCertificateFileName(string value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetSigningCertificateAlias()
		{
			return this.client.GetRemoteCertificate().GetMd5Fingerprint();
		}

		public string GetSigningCertificateIssuer()
		{
			return this.client.GetRemoteCertificate().GetCommonName();
		}

		public string GetSigningCertificateSerialNumber()
		{
			return this.client.GetRemoteCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns what HasPrivateKey reports for the remote object.
		/// </summary>
		public bool IsSigningCertificateValid()
		{
			return this.client.GetRemoteCertificate().HasPrivateKey();
		}

		public string GetSigningCertificateThumbprint()
		{
			return this.client.GetRemoteCertificate().GetPrivateKeyInfo();
		}

		public string GetSigningCertificateContainer()
		{
			return this.client.GetRemoteCertificate().GetPrivateKeyExportXml();
		}

		public string GetSigningCertificateKeyName()
		{
			return this.client.GetRemoteCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Passes value to SetStorePasswordIfOpen.
		/// </summary>
		public void SetSigningCertificateKeyName(string value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public int GetSigningCertificateKeySize()
		{
			return this.client.GetRemoteCertificate().GetVersion();
		}

		public string GetSigningCertificateAlgorithm()
		{
			return this.client.GetRemoteCertificate().GetSerialNumber();
		}

		public string GetSigningCertificateCurve()
		{
			return this.client.GetRemoteCertificate().GetSignature();
		}

		public byte[] GetSigningCertificateKeyBytes()
		{
			return this.client.GetRemoteCertificate().GetCertData();
		}

		/// <summary>
		/// Sends a copy of value to SetCertData.
		/// </summary>
		public void SetSigningCertificateKeyBytes(byte[] value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetSigningCertificateKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetRemoteCertificate().SetCertData(StringHelper.CopyOfRange(data, offset, length));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetSigningCertificateKeyText(string value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetSigningCertificateSource()
		{
			return this.client.GetRemoteCertificate().GetStorePassword();
		}

		public void SetSigningCertificateSource(string value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetStorePassword(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public int GetSigningCertificateStoreType()
		{
			return this.client.GetRemoteCertificate().GetStoreType();
		}

		/// <summary>
		/// Uses the same store type table as the other two certificate groups; unlisted codes
		/// surface as a CryptoException.
		/// </summary>
		public string GetSigningCertificateStoreTypeName()
		{
			try
			{
				int code = this.GetSigningCertificateStoreType();
				switch (code)
				{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				case 99:
					return "AUTO";
				}
				throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public void SetSigningCertificateStoreType(int value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetStoreType(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Upper-cases the name before matching; null or unknown names become a CryptoException.
		/// </summary>
		public void SetSigningCertificateStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "USER":
					this.SetSigningCertificateStoreType(0);
					return;
				case "MACHINE":
					this.SetSigningCertificateStoreType(1);
					return;
				case "PFXFILE":
					this.SetSigningCertificateStoreType(2);
					return;
				case "PFXBLOB":
					this.SetSigningCertificateStoreType(3);
					return;
				case "JKSFILE":
					this.SetSigningCertificateStoreType(4);
					return;
				case "JKSBLOB":
					this.SetSigningCertificateStoreType(5);
					return;
				case "PEMKEY_FILE":
					this.SetSigningCertificateStoreType(6);
					return;
				case "PEMKEY_BLOB":
					this.SetSigningCertificateStoreType(7);
					return;
				case "PUBLIC_KEY_FILE":
					this.SetSigningCertificateStoreType(8);
					return;
				case "PUBLIC_KEY_BLOB":
					this.SetSigningCertificateStoreType(9);
					return;
				case "SSHPUBLIC_KEY_BLOB":
					this.SetSigningCertificateStoreType(10);
					return;
				case "P7BFILE":
					this.SetSigningCertificateStoreType(11);
					return;
				case "P7BBLOB":
					this.SetSigningCertificateStoreType(12);
					return;
				case "SSHPUBLIC_KEY_FILE":
					this.SetSigningCertificateStoreType(13);
					return;
				case "PPKFILE":
					this.SetSigningCertificateStoreType(14);
					return;
				case "PPKBLOB":
					this.SetSigningCertificateStoreType(15);
					return;
				case "XMLFILE":
					this.SetSigningCertificateStoreType(16);
					return;
				case "XMLBLOB":
					this.SetSigningCertificateStoreType(17);
					return;
				case "JWKFILE":
					this.SetSigningCertificateStoreType(18);
					return;
				case "JWKBLOB":
					this.SetSigningCertificateStoreType(19);
					return;
				case "SECURITY_KEY":
					this.SetSigningCertificateStoreType(20);
					return;
				case "BCFKSFILE":
					this.SetSigningCertificateStoreType(21);
					return;
				case "BCFKSBLOB":
					this.SetSigningCertificateStoreType(22);
					return;
				case "AUTO":
					this.SetSigningCertificateStoreType(99);
					return;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetSigningCertificateStoreName()
		{
			return this.client.GetRemoteCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// Writes through SetKeyAlias, while GetSigningCertificateStoreName reads
		/// GetSubjectNameText.
		/// </summary>
		public void SetSigningCertificateStoreName(string value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetKeyAlias(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetSigningCertificateLocation()
		{
			return this.client.GetRemoteCertificate().GetSubjectAltNames();
		}

		public string GetSigningCertificateUsage()
		{
			return this.client.GetRemoteCertificate().GetSubjectKeyHash();
		}

		public string GetSigningCertificateProtocol()
		{
			return this.client.GetRemoteCertificate().GetSubjectText();
		}

		public string GetSigningCertificateVersion()
		{
			return this.client.GetRemoteCertificate().GetIssuerHash();
		}

		public string GetSigningCertificateCipher()
		{
			return this.client.GetRemoteCertificate().GetKeyUsageName();
		}

		/// <summary>
		/// Writes through SetKeyUsageName, which GetSigningCertificateCipher reads.
		/// </summary>
		public void SetSigningCertificatePassword(string value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetKeyUsageName(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public int GetSigningCertificateFlags()
		{
			return this.client.GetRemoteCertificate().GetKeyUsageFlags();
		}

		public void SetSigningCertificateFlags(int value)
		{
			try
			{
				this.client.GetRemoteCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		public string GetSigningCertificateComment()
		{
			return this.client.GetRemoteCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Unlike SetEngineTimeout, which calls SetTimeoutSeconds on the client directly, this
		/// reads GetTimeoutSeconds through the ExpectSession cast. If the cast fails, the resulting
		/// InvalidCastException is not wrapped.
		/// </summary>
		public int GetEngineStatus()
		{
			return ((ExpectSession)this.client).GetTimeoutSeconds();
		}

		public void SetEngineTimeout(int value)
		{
			try
			{
				this.client.SetTimeoutSeconds(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Reads GetSyncLock, while SetEngineBaseUrl writes through SharePointClient2.HasChildPath,
		/// the same call the constructor makes with an empty string.
		/// </summary>
		public string GetEngineBaseUrl()
		{
			return this.client.GetSyncLock();
		}

		/// <summary>
		/// An InvalidCastException from the cast is not caught; only a PgpException is wrapped.
		/// </summary>
		public void SetEngineBaseUrl(string value)
		{
			try
			{
				((SharePointClient2)this.client).HasChildPath(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// IsReady returns a string here. SetEngineLogFile writes through SetUserName2, which the
		/// constructor seeds with an empty string.
		/// </summary>
		public string GetEngineLogFile()
		{
			return this.client.IsReady();
		}

		public void SetEngineLogFile(string value)
		{
			try
			{
				this.client.SetUserName2(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Passes name and value to AddAttachment; nothing is stored on this side.
		/// </summary>
		public void SetEngineOption(string name, string value)
		{
			try
			{
				this.client.AddAttachment(name, value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Any PgpException from CreateListItems comes back as a CryptoException.
		/// </summary>
		public void StartEngine()
		{
			try
			{
				this.client.CreateListItems();
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The cast selects SecurityProvider's ApplyConfig, which returns a string; SetUserAgent
		/// calls the client's own void SetLocalFileName instead.
		/// </summary>
		public string EncodeEngineText(string text)
		{
			try
			{
				return ((SecurityProvider)this.client).ApplyConfig(text);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Calls DeleteAttachment with both arguments in the order given.
		/// </summary>
		public void SetEngineHeader(string name, string value)
		{
			try
			{
				this.client.DeleteAttachment(name, value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Calls DeleteListItems with no arguments.
		/// </summary>
		public void ConnectEngine()
		{
			try
			{
				this.client.DeleteListItems();
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Calls PauseBriefly on the client.
		/// </summary>
		public void DisconnectEngine()
		{
			try
			{
				this.client.PauseBriefly();
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Unlike SetEngineBaseUrl, which calls SharePointClient2.HasChildPath through a cast, this
		/// calls the client's own UploadFile.
		/// </summary>
		public void SetEngineAddress(string value)
		{
			try
			{
				this.client.UploadFile(value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetItemField for the index and name; this method does no range check on the
		/// index.
		/// </summary>
		public string ReadEngineValue(int index, string name)
		{
			try
			{
				return this.client.GetItemField(index, name);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Calls GetVersionCollection with the three arguments and discards any result.
		/// </summary>
		public void WriteEngineValue(string target, string name, string value)
		{
			try
			{
				this.client.GetVersionCollection(target, name, value);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns GetSoapResponseValue for the given name.
		/// </summary>
		public string GetEngineFileInfo(string name)
		{
			try
			{
				return this.client.GetSoapResponseValue(name);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Calls Interrupt through the ExpectSession cast; only a PgpException is wrapped.
		/// </summary>
		public void FlushEngine()
		{
			try
			{
				((ExpectSession)this.client).Interrupt();
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Passes fileName to GetAttachments and drops any result.
		/// </summary>
		public void LoadEngineFile(string fileName)
		{
			try
			{
				this.client.GetAttachments(fileName);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Calls GetListItems and keeps no result.
		/// </summary>
		public void SaveEngine()
		{
			try
			{
				this.client.GetListItems();
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Calls Reset2 on the client.
		/// </summary>
		public void SendEngineRequest()
		{
			try
			{
				this.client.Reset2();
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Returns SendRequest's string unchanged, passing action, target and data in that order.
		/// </summary>
		public string ExecuteEngineCommand(string action, string target, string data)
		{
			try
			{
				return this.client.SendRequest(action, target, data);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// The stream must actually be a ByteStream2. Any other Stream makes the cast throw an
		/// InvalidCastException, which the catch does not handle.
		/// </summary>
		public void UploadEngineStream(System.IO.Stream stream)
		{
			try
			{
				this.client.SetUploadAttachment((ByteStream2)stream);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Has the same cast requirement as UploadEngineStream; the stream is handed to
		/// SetDataSource.
		/// </summary>
		public void DownloadEngineStream(System.IO.Stream stream)
		{
			try
			{
				this.client.SetDataSource((ByteStream2)stream);
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Calls UpdateListItems on the client.
		/// </summary>
		public void ResetEngineState()
		{
			try
			{
				this.client.UpdateListItems();
			}
			catch (PgpException catchEx)
			{
				throw new CryptoException(catchEx);
			}
		}

		/// <summary>
		/// Each relay method is virtual and forwards to one sink method when a sink is set;
		/// otherwise it returns without effect. This one forwards message to the sink's OnError.
		/// </summary>
		public virtual void OnMessage(string message)
		{
			// Reads the field on every call, so a SetEventSink call takes effect for the next
			// event.
			if (this.eventSink != null)
			{
				this.eventSink.OnError(message);
			}
		}

		/// <summary>
		/// Forwards code and text, unchanged, to the sink's OnResponse.
		/// </summary>
		public virtual void OnProgress(int code, string text)
		{
			if (this.eventSink != null)
			{
				this.eventSink.OnResponse(code, text);
			}
		}

		/// <summary>
		/// Forwards all four arguments, in the same order, to the sink's OnRequest.
		/// </summary>
		public virtual void OnError(int code, string description, string first, string second)
		{
			if (this.eventSink != null)
			{
				this.eventSink.OnRequest(code, description, first, second);
			}
		}

		/// <summary>
		/// Passes data and flags as the same array references, not copies, so the sink sees, and
		/// may change, the caller's arrays.
		/// </summary>
		public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (this.eventSink != null)
			{
				this.eventSink.OnDataReceived(data, first, second, third, flags);
			}
		}

		/// <summary>
		/// Forwards message to the sink's OnClosed.
		/// </summary>
		public virtual void ForwardMessage(string message)
		{
			if (this.eventSink != null)
			{
				this.eventSink.OnClosed(message);
			}
		}
	}
}
