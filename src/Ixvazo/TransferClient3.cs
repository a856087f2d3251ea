/*
 * Wraps a SharePointListClient behind flat get, set and call methods, so each property or
 * operation here becomes one call on the client or on an object the client hands back: its
 * data-stream list, one of two proxy settings objects, or one of three certificate objects. The
 * constructor gives the client this object and an owner (this when none is given), then sets a
 * starting auth mode, a 60-second timeout and three empty strings. Switch tables translate integer
 * codes for auth type, proxy type, server auth type, server policy and key store format to and
 * from upper-case names. Most setters and every name-mapping method turn a PgpException into a
 * CryptoException, while plain getters and the entry add, remove and clear methods let exceptions
 * pass unchanged. The On* and Forward* methods copy their arguments to an optional IHashWriter
 * sink, which SetEventSink can replace at any time.
 */
using System;

namespace Ixvazo {
	/// <summary>
	/// Disposable because it creates and holds the client; Dispose releases it. The relay methods
	/// at the end of the class do not touch the client and keep working after Dispose.
	/// </summary>
	internal class TransferClient3 : IResponseHandler, IBaseWriter2, System.IDisposable {
		/// <summary>
		/// Auth codes 0 to 7, shared by GetAuthTypeName and SetAuthTypeName; the constructor's
		/// SetAuthMode(4) is the value named AuthNtlm.
		/// </summary>
		public const int AuthBasic = 0;
		public const int AuthDigest = 1;
		public const int AuthProprietary = 2;
		public const int AuthNone = 3;
		public const int AuthNtlm = 4;
		public const int AuthNegotiate = 5;
		public const int AuthFormBased = 6;
		public const int AuthSpOnline = 7;

		/// <summary>
		/// Created in the constructor and set to null by Dispose. Every member except the
		/// constructors, Dispose, SetEventSink and the relay methods dereferences it, so those
		/// members throw NullReferenceException once it is null.
		/// </summary>
		private SharePointListClient client;
		/// <summary>
		/// May be null; each relay method checks it at the moment the event arrives and drops the
		/// event when no sink is set.
		/// </summary>
		private IHashWriter eventSink;

		/// <summary>
		/// Builds an instance with no sink; events are dropped until SetEventSink supplies one.
		/// </summary>
		public TransferClient3() : this(null) {
		}

		/// <summary>
		/// Chains on with a null owner, so the client is given this as its owner as well as its
		/// first argument.
		/// </summary>
		public TransferClient3(IHashWriter sink) : this(sink, null) {
		}

		public TransferClient3(IHashWriter sink, object owner) {
			eventSink = sink;
			// A PgpException from any step is caught and dropped, so the steps after the failing
			// one are skipped and construction still returns normally; if the SharePointListClient
			// constructor itself throws, client stays null.
			try {
				// The first argument is always this; the second is owner, or this when owner is
				// null.
				client = new SharePointListClient(this, (owner == null) ? this : owner);
				// Starts the auth mode at 4, the code AuthNtlm names; GetAuthType reads the mode
				// back through a different client member.
				client.SetAuthMode(4);
				((SharePointClient2) client).SetSoapAction("");
				// Same setting GetTimeout and SetTimeout expose, in seconds.
				client.SetTimeoutSeconds(60);
				// HasChildPath and SetUserName2 are the calls SetBaseName and SetBaseLabel make,
				// so both start from an empty string; the SetSoapAction call above does the same
				// for SetBaseText.
				client.HasChildPath("");
				client.SetUserName2("");
			} catch (PgpException) {
			}
		}

		/// <summary>
		/// A second call finds client null and does nothing.
		/// </summary>
		public void Dispose() {
			if (client != null) {
				client.Dispose();
				// Clearing the field lets a repeat Dispose skip the client and keeps a disposed
				// client from being used through this object.
				client = null;
			}
		}

		/// <summary>
		/// Takes effect for the next event; passing null turns forwarding off without any other
		/// change.
		/// </summary>
		public void SetEventSink(IHashWriter sink) {
			this.eventSink = sink;
		}

		public int GetAuthType() {
			// Reads the mode back through GetCharsetModeValue, not through a getter named after
			// SetAuthMode.
			int authType = client.GetCharsetModeValue();
			return authType;
		}

		/// <summary>
		/// Maps the code from GetAuthType to a name using the Auth* constants; for example 5 gives
		/// "NEGOTIATE" and 7 gives "SPONLINE".
		/// </summary>
		public string GetAuthTypeName() {
			try {
				int value = GetAuthType();
				switch (value) {
				  case AuthBasic:
				     return "BASIC";
				  case AuthDigest:
				     return "DIGEST";
				  case AuthProprietary:
				     return "PROPRIETARY";
				  case AuthNone:
				     return "NONE";
				  case AuthNtlm:
				     return "NTLM";
				  case AuthNegotiate:
				     return "NEGOTIATE";
				  case AuthFormBased:
				     return "FORM_BASED";
				  case AuthSpOnline:
				     return "SPONLINE";
				  default:
				     // Any code outside 0 to 7, such as 8, lands here as a PgpException that the
				     // catch below turns into a CryptoException.
				     throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch (PgpException ex) {
				// The original PgpException is handed to the CryptoException constructor, so
				// callers of every wrapped member see one exception type.
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The code goes to SetAuthMode as it is; no range check happens in this class.
		/// </summary>
		public void SetAuthType(int authType) {
			try {
				client.SetAuthMode(authType);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Inverse of GetAuthTypeName: each accepted name stores its Auth* constant through
		/// SetAuthType.
		/// </summary>
		public void SetAuthTypeName(string name) {
			try {
				// Rejected up front because name.ToUpper() would otherwise throw
				// NullReferenceException, which the catch below does not convert.
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				// Upper-casing first makes the match case-insensitive, so "Ntlm" and "ntlm" both
				// store AuthNtlm (4).
				switch (name.ToUpper()) {
				  case "BASIC":
				     this.SetAuthType(AuthBasic);
				     break;
				  case "DIGEST":
				     this.SetAuthType(AuthDigest);
				     break;
				  case "PROPRIETARY":
				     this.SetAuthType(AuthProprietary);
				     break;
				  case "NONE":
				     this.SetAuthType(AuthNone);
				     break;
				  case "NTLM":
				     this.SetAuthType(AuthNtlm);
				     break;
				  case "NEGOTIATE":
				     this.SetAuthType(AuthNegotiate);
				     break;
				  case "FORM_BASED":
				     this.SetAuthType(AuthFormBased);
				     break;
				  case "SPONLINE":
				     this.SetAuthType(AuthSpOnline);
				     break;
				  default:
				     // A name outside the eight listed, such as "KERBEROS", ends as a
				     // CryptoException carrying this message.
				     throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Removes by position from the list GetDataStream returns; entries after it shift down
		/// under the list's own rules, and errors are not converted.
		/// </summary>
		public void RemoveEntry(int index) {
			client.GetDataStream().RemoveAt(index);
		}

		public void ClearEntries() {
			// Empties the list all Entry accessors index into, so any index held from before must
			// be looked up again through EntryCount.
			client.GetDataStream().Clear();
		}

		public void AddEntry() {
			// Adds one default SiteRequestOptions; the other AddEntry overloads pass their
			// arguments straight to the matching SiteRequestOptions constructor.
			client.GetDataStream().Add(new SiteRequestOptions());
		}

		public void AddEntry(string first, string second) {
			// Two strings become the item's first and second values only as far as the
			// SiteRequestOptions constructor arranges it; nothing is checked here.
			client.GetDataStream().Add(new SiteRequestOptions(first, second));
		}

		public void AddEntry(string first, string second, string third) {
			client.GetDataStream().Add(new SiteRequestOptions(first, second, third));
		}

		public void AddEntry(string first, string second, bool flag) {
			// The bool overloads give the new item its flag at creation instead of through a later
			// SetEntryEnabled call.
			client.GetDataStream().Add(new SiteRequestOptions(first, second, flag));
		}

		public void AddEntry(string first, string second, string third, bool flag) {
			client.GetDataStream().Add(new SiteRequestOptions(first, second, third, flag));
		}

		public int EntryCount() {
			// Item count of the data-stream list; the Entry accessors take indices from 0 to this
			// count minus one.
			return client.GetDataStream().Count;
		}

		public string GetEntryName(int index) {
			// Every Entry accessor fetches the list anew, casts the item at index to
			// SiteRequestOptions and reads or writes one of its members; Name maps to
			// GetFirstValue and SetFirstValue.
			string value = ((SiteRequestOptions) (client.GetDataStream()[index])).GetFirstValue();
			return value;
		}

		public void SetEntryName(int index, string value) {
			// Only PgpException is converted; an InvalidCastException from the cast, or whatever
			// the list throws for a bad index, passes through unchanged.
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetFirstValue(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetEntryValue(int index) {
			// Value maps to the item's second value.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).GetSecondValue();
		}

		public void SetEntryValue(int index, string value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetSecondValue(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetEntryLabel(int index) {
			// Label maps to GetCodeText and SetCodeText.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).GetCodeText();
		}

		public void SetEntryLabel(int index, string value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetCodeText(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetEntryTag(int index) {
			// Tag maps to the item's third value.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).GetThirdValue();
		}

		public void SetEntryTag(int index, string value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetThirdValue(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetEntryAlias(int index) {
			// Alias maps to GetFooterText and SetFooterText.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).GetFooterText();
		}

		public void SetEntryAlias(int index, string value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetFooterText(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsEntryEnabled(int index) {
			// Enabled maps to IsFlagged and SetFlagged, the flag the bool AddEntry overloads set
			// at creation.
			bool value = ((SiteRequestOptions) (client.GetDataStream()[index])).IsFlagged();
			return value;
		}

		public void SetEntryEnabled(int index, bool value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetFlagged(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsEntryRequired(int index) {
			// Read-only in this class: IsSiteAdmin has no paired setter here.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).IsSiteAdmin();
		}

		public int GetEntryTimeout(int index) {
			// Timeout maps to GetSizeLimit and SetSizeLimit of the item.
			int value = ((SiteRequestOptions) (client.GetDataStream()[index])).GetSizeLimit();
			return value;
		}

		public void SetEntryTimeout(int index, int value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetSizeLimit(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetEntryComment(int index) {
			// Comment maps to GetKeyText and SetKeyText.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).GetKeyText();
		}

		public void SetEntryComment(int index, string value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetKeyText(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsEntryHidden(int index) {
			// Hidden maps to AllowsOverwrite and SetAllowsOverwrite.
			bool value = ((SiteRequestOptions) (client.GetDataStream()[index])).AllowsOverwrite();
			return value;
		}

		public void SetEntryHidden(int index, bool value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetAllowsOverwrite(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetEntryDescription(int index) {
			// Description maps to GetNoteText and SetNoteText.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).GetNoteText();
		}

		public void SetEntryDescription(int index, string value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetNoteText(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsEntryLocked(int index) {
			// Locked maps to IsAdmin and SetAdmin.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).IsAdmin();
		}

		public void SetEntryLocked(int index, bool value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetAdmin(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsEntryReadOnly(int index) {
			// ReadOnly maps to IsActive and SetActive.
			return ((SiteRequestOptions) (client.GetDataStream()[index])).IsActive();
		}

		public void SetEntryReadOnly(int index, bool value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetActive(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetEntryPriority(int index) {
			// Priority maps to GetRetryCount and SetRetryCount.
			int value = ((SiteRequestOptions) (client.GetDataStream()[index])).GetRetryCount();
			return value;
		}

		public void SetEntryPriority(int index, int value) {
			try {
				 ((SiteRequestOptions) (client.GetDataStream()[index])).SetRetryCount(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ClearCertificate() {
			try {
				// The cast picks the FirewallSettings overload of SetProxySettings; a bare null
				// would match both that and the ProxySettings overload and fail to compile.
				client.SetProxySettings((FirewallSettings) null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ResetCertificate() {
			try {
				// Replaces the firewall settings with a fresh default object, so a host, port,
				// type or credentials set earlier through the Proxy* setters are no longer on the
				// object the client holds.
				client.SetProxySettings(new FirewallSettings());
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsProxyEnabled() {
			// Each Proxy* accessor calls GetProxySettings afresh and keeps no copy of the object;
			// auto-detect maps to IsAutoDetect and SetAutoDetect.
			bool value = client.GetProxySettings().IsAutoDetect();
			return value;
		}

		public void SetProxyEnabled(bool value) {
			try {
				client.GetProxySettings().SetAutoDetect(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetProxyType() {
			// Raw type code; GetProxyTypeName turns it into a name.
			return client.GetProxySettings().GetFirewallType();
		}

		public string GetProxyTypeName() {
			try {
				int value = GetProxyType();
				// Codes 0 to 3 and 10 are named; 4 to 9 and any other value fall to the default.
				// For example 10 gives "SOCKS4A" and 4 gives a CryptoException.
				switch (value) {
				  case 0:
				     return "NONE";
				  case 1:
				     return "TUNNEL";
				  case 2:
				     return "SOCKS4";
				  case 3:
				     return "SOCKS5";
				  case 10:
				     return "SOCKS4A";
				  default:
				     throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetProxyType(int value) {
			try {
				// The code is stored as given, so values the name table rejects can still be set
				// here and later make GetProxyTypeName throw.
				client.GetProxySettings().SetFirewallType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetProxyTypeName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				// Case-insensitive inverse of GetProxyTypeName: "socks4a" stores 10, "tunnel"
				// stores 1.
				switch (name.ToUpper()) {
				  case "NONE":
				     this.SetProxyType(0);
				     break;
				  case "TUNNEL":
				     this.SetProxyType(1);
				     break;
				  case "SOCKS4":
				     this.SetProxyType(2);
				     break;
				  case "SOCKS5":
				     this.SetProxyType(3);
				     break;
				  case "SOCKS4A":
				     this.SetProxyType(10);
				     break;
				  default:
				     throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetProxyHost() {
			// Host maps to GetHost and SetHost of the firewall settings.
			return client.GetProxySettings().GetHost();
		}

		public void SetProxyHost(string value) {
			try {
				client.GetProxySettings().SetHost(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetProxyUser() {
			// Reads GetPassword; SetProxyUser writes the same member through SetPassword, so this
			// pair reads back what it wrote.
			string value = client.GetProxySettings().GetPassword();
			return value;
		}

		public void SetProxyUser(string value) {
			try {
				// Writes through SetPassword, the member GetProxyUser reads.
				client.GetProxySettings().SetPassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetProxyPort() {
			// Port maps to GetPort and SetPort with no range check here.
			return client.GetProxySettings().GetPort();
		}

		public void SetProxyPort(int value) {
			try {
				client.GetProxySettings().SetPort(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetProxyPassword() {
			// Reads GetUser, the member SetProxyPassword writes through SetUser.
			return client.GetProxySettings().GetUser();
		}

		public void SetProxyPassword(string value) {
			try {
				client.GetProxySettings().SetUser(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsOpen() {
			// Returns the client's IsIdle result unchanged.
			return client.IsIdle();
		}

		public string GetBaseText() {
			// Reads GetConfiguration through the SharePointClient2 cast, while SetBaseText writes
			// through SetSoapAction, so the two call different client members.
			string value = ((SharePointClient2) client).GetConfiguration();
			return value;
		}

		public void SetBaseText(string value) {
			try {
				((SharePointClient2) client).SetSoapAction(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ClearProxy() {
			try {
				// This cast picks the ProxySettings overload, a slot separate from the
				// FirewallSettings one that ClearCertificate sets.
				client.SetProxySettings((ProxySettings) null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ResetProxy() {
			try {
				// Replaces the proxy settings with a default ProxySettings, discarding what
				// SetProxy stored.
				client.SetProxySettings(new ProxySettings());
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetProxy(string host, int port) {
			try {
				// Builds a new ProxySettings from host and port, replacing any earlier object
				// instead of editing it.
				client.SetProxySettings(new ProxySettings(host, port));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetProxy(string host, int port, string user, string password) {
			try {
				// Same as the two-argument form but with credentials given to the ProxySettings
				// constructor.
				client.SetProxySettings(new ProxySettings(host, port, user, password));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetServerAuthType() {
			// Server* members act on the object from GetProxySettings2, fetched afresh at each
			// call; the auth type maps to GetSchemeIndex and SetSchemeIndex.
			return client.GetProxySettings2().GetSchemeIndex();
		}

		public string GetServerAuthTypeName() {
			try {
				int value = this.GetServerAuthType();
				// Codes 0 to 5 carry the same names as AuthBasic to AuthNegotiate; 6 and 7, which
				// GetAuthTypeName accepts, raise a CryptoException here.
				switch (value) {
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
				  default:
				     throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerAuthType(int value) {
			try {
				// Stored as given, so a value such as 6 is accepted here but makes
				// GetServerAuthTypeName throw.
				client.GetProxySettings2().SetSchemeIndex(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerAuthTypeName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				// Accepts only the six names below; "FORM_BASED" or "SPONLINE" fall to the default
				// and raise a CryptoException.
				switch (name.ToUpper()) {
				  case "BASIC":
				     this.SetServerAuthType(0);
				     break;
				  case "DIGEST":
				     this.SetServerAuthType(1);
				     break;
				  case "PROPRIETARY":
				     this.SetServerAuthType(2);
				     break;
				  case "NONE":
				     this.SetServerAuthType(3);
				     break;
				  case "NTLM":
				     this.SetServerAuthType(4);
				     break;
				  case "NEGOTIATE":
				     this.SetServerAuthType(5);
				     break;
				  default:
				     throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsServerFlagEnabled() {
			// Flag maps to IsAutoDetect and SetAutoDetect of the second settings object.
			return client.GetProxySettings2().IsAutoDetect();
		}

		public void SetServerFlagEnabled(bool value) {
			try {
				client.GetProxySettings2().SetAutoDetect(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerName() {
			// Name maps to GetPassword and SetPassword of the second settings object.
			string value = client.GetProxySettings2().GetPassword();
			return value;
		}

		public void SetServerName(string value) {
			try {
				client.GetProxySettings2().SetPassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetServerPort() {
			// Port maps to GetPort and SetPort, unchecked here.
			return client.GetProxySettings2().GetPort();
		}

		public void SetServerPort(int value) {
			try {
				client.GetProxySettings2().SetPort(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerPath() {
			// Path maps to GetHost and SetHost of the second settings object.
			return client.GetProxySettings2().GetHost();
		}

		public void SetServerPath(string value) {
			try {
				client.GetProxySettings2().SetHost(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetServerPolicy() {
			// Policy maps to GetAuthType and SetAuthType of the second settings object, not to the
			// client's own auth mode.
			return client.GetProxySettings2().GetAuthType();
		}

		public string GetServerPolicyName() {
			try {
				int value = GetServerPolicy();
				// Four named codes, 0 "AUTOMATIC" to 3 "TUNNEL"; for example 4 or -1 raises a
				// CryptoException.
				switch (value) {
				  case 0:
				     return "AUTOMATIC";
				  case 1:
				     return "ALWAYS";
				  case 2:
				     return "NEVER";
				  case 3:
				     return "TUNNEL";
				  default:
				     throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerPolicy(int value) {
			try {
				// Stored as given; out-of-table values only fail later, in GetServerPolicyName.
				client.GetProxySettings2().SetAuthType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerPolicyName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				// Case-insensitive inverse of GetServerPolicyName: "never" stores 2.
				switch (name.ToUpper()) {
				  case "AUTOMATIC":
				     SetServerPolicy(0);
				     break;
				  case "ALWAYS":
				     SetServerPolicy(1);
				     break;
				  case "NEVER":
				     SetServerPolicy(2);
				     break;
				  case "TUNNEL":
				     SetServerPolicy(3);
				     break;
				  default:
				     throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerKey() {
			// Key maps to GetUserName and SetUserName of the second settings object.
			string value = client.GetProxySettings2().GetUserName();
			return value;
		}

		public void SetServerKey(string value) {
			try {
				client.GetProxySettings2().SetUserName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Removes the client certificate. The GetClientKey* accessors then depend on what
		/// GetServerCertificate returns when none is set.
		/// </summary>
		public void ClearClientKeyStore() {
			try {
				client.SetServerCertificate(null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ResetClientKeyStore() {
			try {
				// Installs an empty CertificateManager2 as the client certificate, replacing
				// whatever the client held before.
				client.SetServerCertificate(new CertificateManager2());
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyStoreFile(string path) {
			try {
				// Hands the path to the CertificateManager2(string) constructor; any PgpException
				// it raises is converted.
				client.SetServerCertificate(new CertificateManager2(path));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyStoreBlob(byte[] data) {
			try {
				// Cloning means changes the caller makes to its array after this call do not reach
				// the stored manager; a null array is passed on as null.
				client.SetServerCertificate(new CertificateManager2((data == null) ? null : (byte[]) (data.Clone())));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyStore(int storeType, string store, string password, string subject) {
			try {
				// storeType, store, password and subject reach CertificateManager2 as they are;
				// GetClientKeyFormat later reads a store type through GetStoreType.
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyStore(int storeType, string store, string password, string subject, string extra) {
			try {
				// Same as the four-argument form with one more string for the CertificateManager2
				// constructor.
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, extra));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyStore(int storeType, string store, string password, byte[] data) {
			try {
				// Only the byte array is cloned; strings are immutable and need no copy.
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, (data == null) ? null : (byte[]) (data.Clone())));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyStore(int storeType, byte[] store, string password, string subject) {
			try {
				// Here the store itself is given as bytes, so it is the array that gets cloned.
				client.SetServerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[]) (store.Clone()), password, subject));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyStore(int storeType, byte[] store, string password, string subject, string extra) {
			try {
				// Clones the store bytes as in the overload above and adds the extra string.
				client.SetServerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[]) (store.Clone()), password, subject, extra));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyStore(int storeType, byte[] store, string password, byte[] data) {
			try {
				// Both arrays are cloned independently, each keeping null as null.
				client.SetServerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[]) (store.Clone()), password, (data == null) ? null : (byte[]) (data.Clone())));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetClientKeyString() {
			// ClientKey getters read from the object GetServerCertificate returns at each call;
			// String maps to GetNotAfter.
			string value = client.GetServerCertificate().GetNotAfter();
			return value;
		}

		public byte[] GetClientKeyBytes() {
			// Reads GetPublicBytes, a different member from the SetKeyData that the ClientKeyBytes
			// setters write.
			return client.GetServerCertificate().GetPublicBytes();
		}

		public void SetClientKeyBytes(byte[] data) {
			try {
				// Copies the array before SetKeyData, so the caller's buffer stays independent.
				client.GetServerCertificate().SetKeyData((data == null) ? null : (byte[]) (data.Clone()));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyBytes(byte[] data, int offset, int length) {
			try {
				// Hands data, offset and length to StringHelper.SubArray and stores its result; no
				// whole-array Clone is made.
				client.GetServerCertificate().SetKeyData(StringHelper.SubArray(data, offset, length));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyString(string text) {
			try {
				// Turns text into bytes with StringHelper.ToBytes, then stores them through the
				// same SetKeyData as the byte overloads.
				client.GetServerCertificate().SetKeyData(StringHelper.ToBytes(text));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetClientKeyPath() {
			// Path maps to GetNotBefore.
			return client.GetServerCertificate().GetNotBefore();
		}

		public string GetClientKeyPassword() {
			// Password maps to GetExtKeyUsage and SetExtKeyUsage.
			return client.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetClientKeyPassword(string value) {
			try {
				client.GetServerCertificate().SetExtKeyUsage(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetClientKeySubject() {
			// Subject maps to GetMd5Fingerprint.
			return client.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetClientKeyIssuer() {
			// Issuer maps to GetCommonName.
			return client.GetServerCertificate().GetCommonName();
		}

		public string GetClientKeyThumbprint() {
			// Thumbprint maps to GetPrivateKeyExport.
			return client.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool IsClientKeyLoaded() {
			// Loaded reports HasPrivateKey.
			return client.GetServerCertificate().HasPrivateKey();
		}

		public string GetClientKeyAlgorithm() {
			// Algorithm maps to GetPrivateKeyInfo.
			return client.GetServerCertificate().GetPrivateKeyInfo();
		}

		public string GetClientKeyFingerprint() {
			// Fingerprint maps to GetPrivateKeyExportXml.
			return client.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetClientKeyEncoding() {
			// Reads GetKeyAlgorithmName, while SetClientKeyEncoding writes through
			// SetStorePasswordIfOpen.
			return client.GetServerCertificate().GetKeyAlgorithmName();
		}

		public void SetClientKeyEncoding(string value) {
			try {
				client.GetServerCertificate().SetStorePasswordIfOpen(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetClientKeySize() {
			// Size maps to GetVersion.
			return client.GetServerCertificate().GetVersion();
		}

		public string GetClientKeyComment() {
			// Comment maps to GetSerialNumber.
			return client.GetServerCertificate().GetSerialNumber();
		}

		public string GetClientKeyOwner() {
			// Owner maps to GetSignature.
			return client.GetServerCertificate().GetSignature();
		}

		public byte[] GetClientKeyData() {
			// Reads GetCertData, the member every ClientKeyData setter writes through SetCertData.
			return client.GetServerCertificate().GetCertData();
		}

		public void SetClientKeyData(byte[] data) {
			try {
				// Cloned like the other array setters; null stays null.
				client.GetServerCertificate().SetCertData((data == null) ? null : (byte[]) (data.Clone()));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyData(byte[] data, int offset, int length) {
			try {
				// Range form: StringHelper.SubArray takes data, offset and length, and its result
				// is stored.
				client.GetServerCertificate().SetCertData(StringHelper.SubArray(data, offset, length));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyData(string text) {
			try {
				// Text form: converted by StringHelper.ToBytes before SetCertData.
				client.GetServerCertificate().SetCertData(StringHelper.ToBytes(text));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetClientKeyName() {
			// Name maps to GetStorePassword and SetStorePassword.
			return client.GetServerCertificate().GetStorePassword();
		}

		public void SetClientKeyName(string value) {
			try {
				client.GetServerCertificate().SetStorePassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetClientKeyFormat() {
			// Raw store-type code; GetClientKeyFormatName turns it into a name.
			return client.GetServerCertificate().GetStoreType();
		}

		public string GetClientKeyFormatName() {
			try {
				int value = GetClientKeyFormat();
				// Codes 0 to 22 map in order and 99 is "AUTO"; 23 to 98 and negatives raise a
				// CryptoException. For example 14 gives "PPKFILE".
				switch (value) {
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
				  default:
				     throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyFormat(int value) {
			try {
				// Stored as given; a code outside the table only fails later, in
				// GetClientKeyFormatName.
				client.GetServerCertificate().SetStoreType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetClientKeyFormatName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				// Case-insensitive inverse of GetClientKeyFormatName: "pfxfile" stores 2 and
				// "auto" stores 99.
				switch (name.ToUpper()) {
				  case "USER":
				     this.SetClientKeyFormat(0);
				     break;
				  case "MACHINE":
				     this.SetClientKeyFormat(1);
				     break;
				  case "PFXFILE":
				     this.SetClientKeyFormat(2);
				     break;
				  case "PFXBLOB":
				     this.SetClientKeyFormat(3);
				     break;
				  case "JKSFILE":
				     this.SetClientKeyFormat(4);
				     break;
				  case "JKSBLOB":
				     this.SetClientKeyFormat(5);
				     break;
				  case "PEMKEY_FILE":
				     this.SetClientKeyFormat(6);
				     break;
				  case "PEMKEY_BLOB":
				     this.SetClientKeyFormat(7);
				     break;
				  case "PUBLIC_KEY_FILE":
				     this.SetClientKeyFormat(8);
				     break;
				  case "PUBLIC_KEY_BLOB":
				     this.SetClientKeyFormat(9);
				     break;
				  case "SSHPUBLIC_KEY_BLOB":
				     this.SetClientKeyFormat(10);
				     break;
				  case "P7BFILE":
				     this.SetClientKeyFormat(11);
				     break;
				  case "P7BBLOB":
				     this.SetClientKeyFormat(12);
				     break;
				  case "SSHPUBLIC_KEY_FILE":
				     this.SetClientKeyFormat(13);
				     break;
				  case "PPKFILE":
				     this.SetClientKeyFormat(14);
				     break;
				  case "PPKBLOB":
				     this.SetClientKeyFormat(15);
				     break;
				  case "XMLFILE":
				     this.SetClientKeyFormat(16);
				     break;
				  case "XMLBLOB":
				     this.SetClientKeyFormat(17);
				     break;
				  case "JWKFILE":
				     this.SetClientKeyFormat(18);
				     break;
				  case "JWKBLOB":
				     this.SetClientKeyFormat(19);
				     break;
				  case "SECURITY_KEY":
				     this.SetClientKeyFormat(20);
				     break;
				  case "BCFKSFILE":
				     this.SetClientKeyFormat(21);
				     break;
				  case "BCFKSBLOB":
				     this.SetClientKeyFormat(22);
				     break;
				  case "AUTO":
				     this.SetClientKeyFormat(99);
				     break;
				  default:
				     throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetClientKeyUsage() {
			// Reads GetSubjectNameText, while SetClientKeyUsage writes through SetKeyAlias.
			string value = client.GetServerCertificate().GetSubjectNameText();
			return value;
		}

		public void SetClientKeyUsage(string value) {
			try {
				client.GetServerCertificate().SetKeyAlias(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetClientKeyNote() {
			// Note maps to GetSubjectAltNames.
			return client.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetClientKeyAddress() {
			// Address maps to GetSubjectKeyHash.
			return client.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetClientKeyPrefix() {
			// Prefix maps to GetSubjectText.
			return client.GetServerCertificate().GetSubjectText();
		}

		public string GetClientKeySuffix() {
			// Suffix maps to GetIssuerHash.
			return client.GetServerCertificate().GetIssuerHash();
		}

		public string GetClientKeyTitle() {
			// Title maps to GetKeyUsageName and SetKeyUsageName.
			return client.GetServerCertificate().GetKeyUsageName();
		}

		public void SetClientKeyTitle(string value) {
			try {
				client.GetServerCertificate().SetKeyUsageName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetClientKeyLength() {
			// Length maps to the integer GetKeyUsageFlags and SetKeyUsageFlags.
			int value = client.GetServerCertificate().GetKeyUsageFlags();
			return value;
		}

		public void SetClientKeyLength(int value) {
			try {
				client.GetServerCertificate().SetKeyUsageFlags(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetClientKeyLabel() {
			// Label maps to GetSignatureAlgorithm and has no setter.
			return client.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The host-key members below repeat the client-key members, with GetTrustedCertificate in
		/// place of GetServerCertificate. The same field pairing and cloning rules apply.
		/// </summary>
		public void ClearHostKeyStore() {
			try {
				client.SetTrustedCertificate(null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ResetHostKeyStore() {
			try {
				// Installs an empty CertificateManager2 as the trusted certificate.
				client.SetTrustedCertificate(new CertificateManager2());
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyStoreFile(string path) {
			try {
				client.SetTrustedCertificate(new CertificateManager2(path));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyStoreBlob(byte[] data) {
			try {
				// Clones the blob before building the manager; null is passed on as null.
				client.SetTrustedCertificate(new CertificateManager2((data == null) ? null : (byte[]) (data.Clone())));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyStore(int storeType, string store, string password, string subject) {
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyStore(int storeType, string store, string password, string subject, string extra) {
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, extra));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyStore(int storeType, string store, string password, byte[] data) {
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, (data == null) ? null : (byte[]) (data.Clone())));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyStore(int storeType, byte[] store, string password, string subject) {
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[]) (store.Clone()), password, subject));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyStore(int storeType, byte[] store, string password, string subject, string extra) {
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[]) (store.Clone()), password, subject, extra));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyStore(int storeType, byte[] store, string password, byte[] data) {
			try {
				// Both arrays are cloned before reaching the CertificateManager2 constructor.
				client.SetTrustedCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[]) (store.Clone()), password, (data == null) ? null : (byte[]) (data.Clone())));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeyString() {
			// HostKey getters read from the object GetTrustedCertificate returns at each call;
			// String maps to GetNotAfter.
			return client.GetTrustedCertificate().GetNotAfter();
		}

		public byte[] GetHostKeyBytes() {
			// Reads GetPublicBytes, not the SetKeyData member the HostKeyBytes setters write.
			return client.GetTrustedCertificate().GetPublicBytes();
		}

		public void SetHostKeyBytes(byte[] data) {
			try {
				client.GetTrustedCertificate().SetKeyData((data == null) ? null : (byte[]) (data.Clone()));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyBytes(byte[] data, int offset, int length) {
			try {
				// Range form through StringHelper.SubArray, as for the client key.
				client.GetTrustedCertificate().SetKeyData(StringHelper.SubArray(data, offset, length));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyString(string text) {
			try {
				client.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(text));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeyPath() {
			return client.GetTrustedCertificate().GetNotBefore();
		}

		public string GetHostKeyPassword() {
			return client.GetTrustedCertificate().GetExtKeyUsage();
		}

		public void SetHostKeyPassword(string value) {
			try {
				client.GetTrustedCertificate().SetExtKeyUsage(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeySubject() {
			return client.GetTrustedCertificate().GetMd5Fingerprint();
		}

		public string GetHostKeyIssuer() {
			return client.GetTrustedCertificate().GetCommonName();
		}

		public string GetHostKeyThumbprint() {
			return client.GetTrustedCertificate().GetPrivateKeyExport();
		}

		public bool IsHostKeyLoaded() {
			// Loaded reports HasPrivateKey of the trusted certificate.
			return client.GetTrustedCertificate().HasPrivateKey();
		}

		public string GetHostKeyAlgorithm() {
			return client.GetTrustedCertificate().GetPrivateKeyInfo();
		}

		public string GetHostKeyFingerprint() {
			return client.GetTrustedCertificate().GetPrivateKeyExportXml();
		}

		public string GetHostKeyEncoding() {
			// Reads GetKeyAlgorithmName, while the setter writes through SetStorePasswordIfOpen.
			return client.GetTrustedCertificate().GetKeyAlgorithmName();
		}

		public void SetHostKeyEncoding(string value) {
			try {
				client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetHostKeySize() {
			return client.GetTrustedCertificate().GetVersion();
		}

		public string GetHostKeyComment() {
			return client.GetTrustedCertificate().GetSerialNumber();
		}

		public string GetHostKeyOwner() {
			return client.GetTrustedCertificate().GetSignature();
		}

		public byte[] GetHostKeyData() {
			return client.GetTrustedCertificate().GetCertData();
		}

		public void SetHostKeyData(byte[] data) {
			try {
				client.GetTrustedCertificate().SetCertData((data == null) ? null : (byte[]) (data.Clone()));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyData(byte[] data, int offset, int length) {
			try {
				client.GetTrustedCertificate().SetCertData(StringHelper.SubArray(data, offset, length));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyData(string text) {
			try {
				client.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(text));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeyName() {
			return client.GetTrustedCertificate().GetStorePassword();
		}

		public void SetHostKeyName(string value) {
			try {
				client.GetTrustedCertificate().SetStorePassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetHostKeyFormat() {
			// Raw store-type code of the trusted certificate.
			return client.GetTrustedCertificate().GetStoreType();
		}

		public string GetHostKeyFormatName() {
			try {
				int value = GetHostKeyFormat();
				// Same table as GetClientKeyFormatName: 0 to 22 in order plus 99 "AUTO"; for
				// example 21 gives "BCFKSFILE".
				switch (value) {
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
				  default:
				     throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyFormat(int value) {
			try {
				client.GetTrustedCertificate().SetStoreType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyFormatName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				// Case-insensitive inverse: "jwkblob" stores 19.
				switch (name.ToUpper()) {
				  case "USER":
				     SetHostKeyFormat(0);
				     break;
				  case "MACHINE":
				     SetHostKeyFormat(1);
				     break;
				  case "PFXFILE":
				     SetHostKeyFormat(2);
				     break;
				  case "PFXBLOB":
				     SetHostKeyFormat(3);
				     break;
				  case "JKSFILE":
				     SetHostKeyFormat(4);
				     break;
				  case "JKSBLOB":
				     SetHostKeyFormat(5);
				     break;
				  case "PEMKEY_FILE":
				     SetHostKeyFormat(6);
				     break;
				  case "PEMKEY_BLOB":
				     SetHostKeyFormat(7);
				     break;
				  case "PUBLIC_KEY_FILE":
				     SetHostKeyFormat(8);
				     break;
				  case "PUBLIC_KEY_BLOB":
				     SetHostKeyFormat(9);
				     break;
				  case "SSHPUBLIC_KEY_BLOB":
				     SetHostKeyFormat(10);
				     break;
				  case "P7BFILE":
				     SetHostKeyFormat(11);
				     break;
				  case "P7BBLOB":
				     SetHostKeyFormat(12);
				     break;
				  case "SSHPUBLIC_KEY_FILE":
				     SetHostKeyFormat(13);
				     break;
				  case "PPKFILE":
				     SetHostKeyFormat(14);
				     break;
				  case "PPKBLOB":
				     SetHostKeyFormat(15);
				     break;
				  case "XMLFILE":
				     SetHostKeyFormat(16);
				     break;
				  case "XMLBLOB":
				     SetHostKeyFormat(17);
				     break;
				  case "JWKFILE":
				     SetHostKeyFormat(18);
				     break;
				  case "JWKBLOB":
				     SetHostKeyFormat(19);
				     break;
				  case "SECURITY_KEY":
				     SetHostKeyFormat(20);
				     break;
				  case "BCFKSFILE":
				     SetHostKeyFormat(21);
				     break;
				  case "BCFKSBLOB":
				     SetHostKeyFormat(22);
				     break;
				  case "AUTO":
				     SetHostKeyFormat(99);
				     break;
				  default:
				     throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeyUsage() {
			// Reads GetSubjectNameText, while SetHostKeyUsage writes through SetKeyAlias.
			return client.GetTrustedCertificate().GetSubjectNameText();
		}

		public void SetHostKeyUsage(string value) {
			try {
				client.GetTrustedCertificate().SetKeyAlias(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeyNote() {
			return client.GetTrustedCertificate().GetSubjectAltNames();
		}

		public string GetHostKeyAddress() {
			return client.GetTrustedCertificate().GetSubjectKeyHash();
		}

		public string GetHostKeyPrefix() {
			return client.GetTrustedCertificate().GetSubjectText();
		}

		public string GetHostKeySuffix() {
			return client.GetTrustedCertificate().GetIssuerHash();
		}

		public string GetHostKeyTitle() {
			return client.GetTrustedCertificate().GetKeyUsageName();
		}

		public void SetHostKeyTitle(string value) {
			try {
				client.GetTrustedCertificate().SetKeyUsageName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetHostKeyLength() {
			// Length maps to GetKeyUsageFlags and SetKeyUsageFlags.
			return client.GetTrustedCertificate().GetKeyUsageFlags();
		}

		public void SetHostKeyLength(int value) {
			try {
				client.GetTrustedCertificate().SetKeyUsageFlags(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeyLabel() {
			// Label maps to GetSignatureAlgorithm and has no setter.
			return client.GetTrustedCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// User-key members have no store setters here. They only change the certificate the client
		/// already holds in GetPeerCertificate.
		/// </summary>
		public string GetUserKeyString() {
			// Reads GetNotAfter of the object client.GetRemoteCertificate() returns; every UserKey
			// member fetches that object afresh at each call.
			return client.GetRemoteCertificate().GetNotAfter();
		}

		public byte[] GetUserKeyBytes() {
			// Reads GetPublicBytes, not the SetKeyData member the UserKeyBytes setters write.
			return client.GetRemoteCertificate().GetPublicBytes();
		}

		public void SetUserKeyBytes(byte[] data) {
			try {
				// Cloned so the caller's buffer stays independent of the stored key data.
				client.GetRemoteCertificate().SetKeyData((data == null) ? null : (byte[]) (data.Clone()));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetUserKeyBytes(byte[] data, int offset, int length) {
			try {
				// Range form through StringHelper.SubArray.
				client.GetRemoteCertificate().SetKeyData(StringHelper.SubArray(data, offset, length));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetUserKeyString(string text) {
			try {
				// Text form through StringHelper.ToBytes.
				client.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(text));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetUserKeyPath() {
			return client.GetRemoteCertificate().GetNotBefore();
		}

		public string GetUserKeyPassword() {
			return client.GetRemoteCertificate().GetExtKeyUsage();
		}

		public void SetUserKeyPassword(string value) {
			try {
				client.GetRemoteCertificate().SetExtKeyUsage(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetUserKeySubject() {
			return client.GetRemoteCertificate().GetMd5Fingerprint();
		}

		public string GetUserKeyIssuer() {
			return client.GetRemoteCertificate().GetCommonName();
		}

		public string GetUserKeyThumbprint() {
			return client.GetRemoteCertificate().GetPrivateKeyExport();
		}

		public bool IsUserKeyLoaded() {
			// Loaded reports HasPrivateKey of the remote certificate.
			return client.GetRemoteCertificate().HasPrivateKey();
		}

		public string GetUserKeyAlgorithm() {
			return client.GetRemoteCertificate().GetPrivateKeyInfo();
		}

		public string GetUserKeyFingerprint() {
			return client.GetRemoteCertificate().GetPrivateKeyExportXml();
		}

		public string GetUserKeyEncoding() {
			// Reads GetKeyAlgorithmName, while SetUserKeyEncoding writes through
			// SetStorePasswordIfOpen.
			return client.GetRemoteCertificate().GetKeyAlgorithmName();
		}

		public void SetUserKeyEncoding(string value) {
			try {
				client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetUserKeySize() {
			return client.GetRemoteCertificate().GetVersion();
		}

		public string GetUserKeyComment() {
			return client.GetRemoteCertificate().GetSerialNumber();
		}

		public string GetUserKeyOwner() {
			return client.GetRemoteCertificate().GetSignature();
		}

		public byte[] GetUserKeyData() {
			// Reads GetCertData, the member every UserKeyData setter writes.
			return client.GetRemoteCertificate().GetCertData();
		}

		public void SetUserKeyData(byte[] data) {
			try {
				client.GetRemoteCertificate().SetCertData((data == null) ? null : (byte[]) (data.Clone()));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetUserKeyData(byte[] data, int offset, int length) {
			try {
				client.GetRemoteCertificate().SetCertData(StringHelper.SubArray(data, offset, length));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetUserKeyData(string text) {
			try {
				client.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(text));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetUserKeyName() {
			return client.GetRemoteCertificate().GetStorePassword();
		}

		public void SetUserKeyName(string value) {
			try {
				client.GetRemoteCertificate().SetStorePassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetUserKeyFormat() {
			// Raw store-type code of the remote certificate.
			return client.GetRemoteCertificate().GetStoreType();
		}

		public string GetUserKeyFormatName() {
			try {
				int value = GetUserKeyFormat();
				// Same table as the client and host forms: 0 to 22 plus 99; for example 7 gives
				// "PEMKEY_BLOB".
				switch (value) {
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
				  default:
				     throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetUserKeyFormat(int value) {
			try {
				client.GetRemoteCertificate().SetStoreType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetUserKeyFormatName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}

				// Case-insensitive inverse: "ppkfile" stores 14.
				switch (name.ToUpper()) {
				  case "USER":
				     SetUserKeyFormat(0);
				     break;
				  case "MACHINE":
				     SetUserKeyFormat(1);
				     break;
				  case "PFXFILE":
				     SetUserKeyFormat(2);
				     break;
				  case "PFXBLOB":
				     SetUserKeyFormat(3);
				     break;
				  case "JKSFILE":
				     SetUserKeyFormat(4);
				     break;
				  case "JKSBLOB":
				     SetUserKeyFormat(5);
				     break;
				  case "PEMKEY_FILE":
				     SetUserKeyFormat(6);
				     break;
				  case "PEMKEY_BLOB":
				     SetUserKeyFormat(7);
				     break;
				  case "PUBLIC_KEY_FILE":
				     SetUserKeyFormat(8);
				     break;
				  case "PUBLIC_KEY_BLOB":
				     SetUserKeyFormat(9);
				     break;
				  case "SSHPUBLIC_KEY_BLOB":
				     SetUserKeyFormat(10);
				     break;
				  case "P7BFILE":
				     SetUserKeyFormat(11);
				     break;
				  case "P7BBLOB":
				     SetUserKeyFormat(12);
				     break;
				  case "SSHPUBLIC_KEY_FILE":
				     SetUserKeyFormat(13);
				     break;
				  case "PPKFILE":
				     SetUserKeyFormat(14);
				     break;
				  case "PPKBLOB":
				     SetUserKeyFormat(15);
				     break;
				  case "XMLFILE":
				     SetUserKeyFormat(16);
				     break;
				  case "XMLBLOB":
				     SetUserKeyFormat(17);
				     break;
				  case "JWKFILE":
				     SetUserKeyFormat(18);
				     break;
				  case "JWKBLOB":
				     SetUserKeyFormat(19);
				     break;
				  case "SECURITY_KEY":
				     SetUserKeyFormat(20);
				     break;
				  case "BCFKSFILE":
				     SetUserKeyFormat(21);
				     break;
				  case "BCFKSBLOB":
				     SetUserKeyFormat(22);
				     break;
				  case "AUTO":
				     SetUserKeyFormat(99);
				     break;
				  default:
				     throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetUserKeyUsage() {
			// Reads GetSubjectNameText, while SetUserKeyUsage writes through SetKeyAlias.
			return client.GetRemoteCertificate().GetSubjectNameText();
		}

		public void SetUserKeyUsage(string value) {
			try {
				client.GetRemoteCertificate().SetKeyAlias(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetUserKeyNote() {
			return client.GetRemoteCertificate().GetSubjectAltNames();
		}

		public string GetUserKeyAddress() {
			return client.GetRemoteCertificate().GetSubjectKeyHash();
		}

		public string GetUserKeyPrefix() {
			return client.GetRemoteCertificate().GetSubjectText();
		}

		public string GetUserKeySuffix() {
			return client.GetRemoteCertificate().GetIssuerHash();
		}

		public string GetUserKeyTitle() {
			return client.GetRemoteCertificate().GetKeyUsageName();
		}

		public void SetUserKeyTitle(string value) {
			try {
				client.GetRemoteCertificate().SetKeyUsageName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetUserKeyLength() {
			// Length maps to GetKeyUsageFlags and SetKeyUsageFlags.
			return client.GetRemoteCertificate().GetKeyUsageFlags();
		}

		public void SetUserKeyLength(int value) {
			try {
				client.GetRemoteCertificate().SetKeyUsageFlags(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetUserKeyLabel() {
			// Label maps to GetSignatureAlgorithm and has no setter.
			return client.GetRemoteCertificate().GetSignatureAlgorithm();
		}

		public int GetTimeout() {
			// Seconds, started at 60 by the constructor.
			return client.GetTimeoutSeconds();
		}

		public void SetTimeout(int seconds) {
			try {
				// Passed unchecked to SetTimeoutSeconds; the client decides what zero or negative
				// values mean.
				client.SetTimeoutSeconds(seconds);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetBaseName() {
			// Reads GetSyncLock through the SharePointClient2 cast, while SetBaseName writes
			// through HasChildPath.
			string value = ((SharePointClient2) client).GetSyncLock();
			return value;
		}

		public void SetBaseName(string value) {
			try {
				client.HasChildPath(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetBaseLabel() {
			// Uses the string that IsReady returns as the getter, while SetBaseLabel writes
			// through SetUserName2.
			string value = ((SharePointClient2) client).IsReady();
			return value;
		}

		public void SetBaseLabel(string value) {
			try {
				client.SetUserName2(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string InvokeWithResult(string first, string second) {
			try {
				// Returns CreateContentType's string; a PgpException becomes a CryptoException.
				return client.CreateContentType(first, second);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke(string first, string second) {
			try {
				// Forwards both strings to ApplyContentTypeToList.
				client.ApplyContentTypeToList(first, second);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke(string name, int value) {
			try {
				// Forwards the name and integer to AddList.
				client.AddList(name, value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke(string first, string second, int length) {
			try {
				// Forwards to CompareOrdinalLength; any value it returns is dropped.
				client.CompareOrdinalLength(first, second, length);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string InvokeWithResult(string value) {
			try {
				// The cast binds the call to ApplyConfig as SecurityProvider declares it, and its
				// result is returned; Execute2 calls client.ApplyConfig without the cast and drops
				// the result.
				string result = ((SecurityProvider) (client)).ApplyConfig(value);
				return result;
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke2(string value) {
			try {
				// Forwards to SetAuthorizationString.
				client.SetAuthorizationString(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke3(string name, string value) {
			try {
				// Forwards to AddHeader, a different client member from the AddRequestHeader that
				// Invoke2(name, value) calls.
				client.AddHeader(name, value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke4(string value) {
			try {
				// Calls SetSoapAction on client directly, without the SharePointClient2 cast that
				// SetBaseText uses.
				client.SetSoapAction(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke(string value) {
			try {
				// Forwards to SetMethodName.
				client.SetMethodName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke3(string value) {
			try {
				// Forwards to SetEncoding.
				client.SetEncoding(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke2(string name, string value) {
			try {
				// Forwards to AddRequestHeader.
				client.AddRequestHeader(name, value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute4() {
			try {
				// Forwards to PauseBriefly.
				client.PauseBriefly();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string ExecuteWithResult(string value) {
			try {
				// Returns GetSoapResponseValue for the given string.
				return client.GetSoapResponseValue(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute2() {
			try {
				// Forwards to Interrupt.
				client.Interrupt();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute3() {
			try {
				// IsWindowsPlatform's result is dropped; only its side effects and any converted
				// PgpException reach the caller.
				client.IsWindowsPlatform();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute5() {
			try {
				// GetState's result is dropped in the same way.
				client.GetState();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute() {
			try {
				// GetSyncLock's result is dropped; GetBaseName returns the same call's value.
				client.GetSyncLock();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute3(string value) {
			try {
				// Forwards to GetListContentTypes and drops any result.
				client.GetListContentTypes(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute10() {
			try {
				// Forwards to CleanSession.
				client.CleanSession();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute6() {
			try {
				// IsPlatformSecurityEnabled's result is dropped.
				client.IsPlatformSecurityEnabled();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute9() {
			try {
				// GetConfiguration's result is dropped; GetBaseText returns it instead.
				client.GetConfiguration();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute7() {
			try {
				// Forwards to Reset.
				client.Reset();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string ExecuteWithResult(string first, string second, string third) {
			try {
				// Returns SendRequest's string for the three arguments.
				return client.SendRequest(first, second, third);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute8() {
			try {
				// IsReady's result is dropped; GetBaseLabel returns it instead.
				client.IsReady();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute(string value) {
			try {
				// GetLength's result is dropped.
				client.GetLength(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke(string first, string second, string third) {
			try {
				// Forwards all three strings to SendFormatted.
				client.SendFormatted(first, second, third);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Execute2(string value) {
			try {
				// Calls ApplyConfig without the SecurityProvider cast and drops its result.
				client.ApplyConfig(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Invoke(string first, string second, bool flag) {
			try {
				// Forwards to UpdateListContentType with the flag.
				client.UpdateListContentType(first, second, flag);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Virtual, so a subclass can handle the event itself; this version forwards to
		/// WriteHashEntry when a sink is set and drops the event otherwise.
		/// </summary>
		public virtual void OnCredentialsRequested(string name, string value, string detail, bool flag, string extra) {
			if (eventSink != null) {
				// ToString on a string returns that same string, so each null check only keeps a
				// null argument from throwing; name, value and flag pass straight through.
				eventSink.WriteHashEntry(name, value, (detail == null) ? null : (detail.ToString()), flag, (extra == null) ? null : (extra.ToString()));
			}
		}

		public virtual void OnCertificateRequested(string name, string value, string detail, string info, string extra) {
			if (eventSink != null) {
				// Forwards to WriteHashPair with the same null-tolerant string handling.
				eventSink.WriteHashPair(name, value, (detail == null) ? null : (detail.ToString()), (info == null) ? null : (info.ToString()), (extra == null) ? null : (extra.ToString()));
			}
		}

		public virtual void OnTransferProgress(string name, string value, string detail, string info, int count) {
			if (eventSink != null) {
				// Forwards to WriteHashNumber; count passes through unchanged.
				eventSink.WriteHashNumber(name, value, (detail == null) ? null : (detail.ToString()), (info == null) ? null : (info.ToString()), count);
			}
		}

		public virtual void OnMessage(int code, string message) {
			if (eventSink != null) {
				// Forwards the code and message to WriteHashCode.
				eventSink.WriteHashCode(code, (message == null) ? null : (message.ToString()));
			}
		}

		public virtual void OnFileInfo(string name, int start, int count, string field1, string field2, string field3, string field4, int code, string extra) {
			if (eventSink != null) {
				// Forwards all nine arguments, in order, to WriteHashRecord; the integers pass
				// unchanged.
				eventSink.WriteHashRecord(name, start, count, (field1 == null) ? null : (field1.ToString()), (field2 == null) ? null : (field2.ToString()), (field3 == null) ? null : (field3.ToString()), (field4 == null) ? null : (field4.ToString()), code, (extra == null) ? null : (extra.ToString()));
			}
		}

		public virtual void ForwardBlob(byte[] data, string name, string value, string detail, bool[] flags) {
			if (eventSink != null) {
				// data and flags are passed by reference, not copied, so the sink sees the
				// caller's arrays and any change it makes to flags is visible to whoever raised
				// the event.
				eventSink.WriteHashBlock(data, (name == null) ? null : (name.ToString()), (value == null) ? null : (value.ToString()), (detail == null) ? null : (detail.ToString()), flags);
			}
		}

		public virtual void ForwardMessage(string message) {
			if (eventSink != null) {
				// Forwards a single message to WriteHashName.
				eventSink.WriteHashName((message == null) ? null : (message.ToString()));
			}
		}

		public virtual void OnChallenge(string name, string value) {
			if (eventSink != null) {
				// Forwards to WriteHashValue; name passes unchanged.
				eventSink.WriteHashValue(name, (value == null) ? null : (value.ToString()));
			}
		}

		public virtual void OnAuthenticationRequested(string name, string value, string detail, string info) {
			if (eventSink != null) {
				// Forwards to WriteHashField with the same null handling for the last three
				// strings.
				eventSink.WriteHashField(name, (value == null) ? null : (value.ToString()), (detail == null) ? null : (detail.ToString()), (info == null) ? null : (info.ToString()));
			}
		}
	}
}
