/*
 * An LDAP client built on a FileTransfer connection. Public calls store their parameters in fields
 * and go through BeginAction to PerformAction, which allows one action at a time under SyncLock,
 * binds first when needed and passes the action to SendAction. BuildAndSendRequest encodes a BER
 * message with the next message ID and any controls, sends it, and waits for its wait state.
 * OnDataReceived decodes responses into resultCode, errorMessage, matchedDn, attributes, referrals
 * and controls, fires events on the IItemRelay sink and releases that wait. Because attributes and
 * dn serve as both input and output, each call sees what the previous one left.
 */
namespace Ixvazo
{
	using System;
	using System.Text;

	/// <summary>
	/// Connection handling, timeouts, LastError, State2 and SyncLock are inherited. This class adds
	/// the LDAP message encoding, response parsing and directory listing helpers.
	/// </summary>
	internal sealed class LdapConnection: FileTransfer
	{
		public const int SearchSizeLimitDefault = 7000;
		/// <summary>
		/// Of these public values, 334 is used as the PgpException code for the busy error in
		/// PerformAction. 336, the same number as SslFailedCode, is used for protocol and StartTLS
		/// failures.
		/// </summary>
		public const int BindRequestTag = 331;
		public const int UnbindRequestTag = 332;
		public const int SearchRequestTag = 333;
		public const int ModifyRequestTag = 334;
		public const int AddRequestTag = 335;
		public const int SslFailedCode = 336;
		public const int DefaultTimeoutMs = 7301;
		/// <summary>
		/// BER identifier values of the LDAP protocol operations. Requests are written with the
		/// request tags, and OnDataReceived switches on the response tags, mostly written there as
		/// literals.
		/// </summary>
		private const int TagBindRequest = 96;
		private const int TagUnbindRequest = 66;
		private const int TagSearchRequest = 99;
		private const int TagModifyRequest = 102;
		private const int TagAddRequest = 104;
		private const int TagDelRequest = 74;
		private const int TagModifyDnRequest = 108;
		private const int TagCompareRequest = 110;
		private const int TagAbandonRequest = 80;
		private const int TagExtendedRequest = 119;
		private const int TagBindResponse = 97;
		private const int TagSearchEntry = 100;
		private const int TagSearchDone = 101;
		private const int TagModifyResponse = 103;
		private const int TagAddResponse = 105;
		private const int TagDelResponse = 107;
		private const int TagModifyDnResponse = 109;
		private const int TagCompareResponse = 111;
		private const int TagSearchReference = 115;
		private const int TagExtendedResponse = 120;
		/// <summary>
		/// ResultSaslBindInProgress is the code that keeps PerformAction's bind loop sending
		/// further SASL rounds.
		/// </summary>
		private const int ResultAuthMethodNotSupported = 7;
		private const int ResultSaslBindInProgress = 14;
		private const int ResultSuccess = 0;
		private const int NoFlags = 0;
		/// <summary>
		/// ContextTag0 marks the simple-bind password, newSuperior, the extended request name and a
		/// sort key's matching rule. ContextTag1 marks the extended value and a sort key's reverse
		/// flag. ContextConstructedTag3 wraps the SASL mechanism and token.
		/// </summary>
		private const int ContextTag0 = 128;
		private const int ByteMask = 255;
		private const int ContextTag1 = 129;
		private const int ContextTag2 = 130;
		private const int ContextConstructedTag3 = 163;
		/// <summary>
		/// Values accepted by SetState2 are 0 to AuthMechanismCount - 1 plus AuthKerberos; anything
		/// else falls back to AuthSimple.
		/// </summary>
		public const int AuthSimple = 0;
		public const int AuthDigestMd5 = 1;
		public const int AuthNtlm = 2;
		public const int AuthNegotiate = 3;
		public const int AuthMechanismCount = 4;
		public const int AuthKerberos = 6;
		/// <summary>
		/// Codes held in currentAction. The three listing actions go out as searches and
		/// ActionChangePassword goes out as a modify. They differ only in how OnDataReceived routes
		/// entries and how the outgoing trace is masked.
		/// </summary>
		private const int ActionNone = 0;
		private const int ActionBind = 1;
		private const int ActionUnbind = 2;
		private const int ActionSearch = 3;
		private const int ActionModify = 4;
		private const int ActionModifyRdn = 5;
		private const int ActionAdd = 6;
		private const int ActionDelete = 7;
		private const int ActionCompare = 8;
		private const int ActionAbandon = 9;
		private const int ActionExtended = 10;
		private const int ActionListGroups = 11;
		private const int ActionListGroupMembers = 12;
		private const int ActionListComputers = 13;
		private const int ActionChangePassword = 14;
		/// <summary>
		/// Operation codes written before each attribute group of a modify request; ModifyPassword
		/// passes the same numbers as literals.
		/// </summary>
		private const int ModAdd = 0;
		private const int ModDelete = 1;
		private const int ModReplace = 2;
		private const int DerefNever = 0;
		private const int DerefInSearching = 1;
		private const int DerefFindingBase = 2;
		private const int DerefAlways = 3;
		/// <summary>
		/// Written as the scope of a search request; ResetState sets ScopeSubtree.
		/// </summary>
		public const int ScopeBase = 0;
		public const int ScopeOneLevel = 1;
		public const int ScopeSubtree = 2;
		private const int DefaultPort = 389;
		private const int DefaultSslPort = 636;
		/// <summary>
		/// sslState is assigned these values as literals: 1 while a StartTLS exchange is pending, 2
		/// once the extended response has succeeded and TLS was started.
		/// </summary>
		private const int SslStateNone = 0;
		private const int SslStatePending = 1;
		private const int SslStateActive = 2;

		private int sslState;
		/// <summary>
		/// Between SASL bind rounds this holds the server's challenge, stored by OnDataReceived,
		/// and then the outgoing token built from it by PrepareSaslToken. Null means there is no
		/// token.
		/// </summary>
		private byte[] saslToken;
		/// <summary>
		/// Kept across rounds so that the second DIGEST-MD5 round can process the server's reply
		/// with the state left by the first.
		/// </summary>
		private DigestAuthHeaderBuilder digestBuilder;
		/// <summary>
		/// Non-zero while PerformAction runs an operation. PerformAction refuses to start another,
		/// and OnDataReceived uses the value to route search entries.
		/// </summary>
		private int currentAction;
		private int abandonMessageId;
		/// <summary>
		/// When set, each search reference URL is also reported as a search entry.
		/// </summary>
		private bool fireReferenceEntries;
		/// <summary>
		/// True only while OnDataReceived sends the next page of a paged search, so that
		/// BuildAndSendRequest reuses pagedAttributeNames.
		/// </summary>
		private bool pagingContinuation;
		private int resultCode;
		private int derefAliases;
		private int sizeLimit;
		private int timeLimit;
		/// <summary>
		/// A page size of 0 turns paging off; see BuildPagingControl.
		/// </summary>
		private int pageSize;
		/// <summary>
		/// When set, OnDataReceived stops on a message whose ID differs from the pending wait
		/// state, or that arrives after the wait was released.
		/// </summary>
		private bool ignoreUnidentifiedPackets;
		private bool friendlyGuid;
		private bool friendlySid;
		/// <summary>
		/// Suppresses FireSearchEntry while SearchUserGroups runs its internal searches.
		/// </summary>
		private bool listingUserGroups;
		private IItemRelay eventSink;
		private bool reservedFlag;
		/// <summary>
		/// Version 3 or higher selects UTF-8 text; lower versions use ByteEncoding.
		/// </summary>
		private int protocolVersion = 3;
		/// <summary>
		/// ID for the next request. BuildAndSendRequest writes it and then increments it.
		/// </summary>
		private int messageId = 1;
		/// <summary>
		/// -1 means no cap on the number of attribute entries ParseAttributes keeps per search
		/// entry.
		/// </summary>
		private int maxAttributes = -1;
		/// <summary>
		/// Shared in both directions: requests read names and values from it, and each search entry
		/// replaces it with the returned attributes.
		/// </summary>
		private ObjectList attributes = new ObjectList ();
		/// <summary>
		/// Attribute names saved on the first page of a paged search, reused for the later page
		/// requests.
		/// </summary>
		private ObjectList pagedAttributeNames = new ObjectList ();
		private ObjectList referrals = new ObjectList ();
		/// <summary>
		/// Serves as the bind name, the search base, and the entry targeted by modify, add, delete,
		/// compare and rename.
		/// </summary>
		private string dn = "";
		private string newRdn = "";
		private bool deleteOldRdn = true;
		private string newSuperior = "";
		private string password = "";
		private string errorMessage = "";
		private string matchedDn = "";
		private string searchFilter = "";
		private bool returnValues = true;
		private int searchScope = ScopeSubtree;
		/// <summary>
		/// Accumulates incoming bytes until whole BER messages can be read from it.
		/// </summary>
		private BerCodec receiveBuffer = new BerCodec (SecurityProvider.EmptyBytes);
		private string sortAttributes = "";
		private BerCodec sortControl = new BerCodec ();
		/// <summary>
		/// Cookie from the last paged-results response control; an empty cookie asks for the first
		/// page.
		/// </summary>
		private byte[] pageCookie = SecurityProvider.EmptyBytes;
		private BerCodec pagingControl = new BerCodec ();
		/// <summary>
		/// Set for an outgoing extended request, and overwritten with the name and value of the
		/// extended response.
		/// </summary>
		private byte[] extendedName = SecurityProvider.EmptyBytes;
		private byte[] extendedValue = SecurityProvider.EmptyBytes;
		/// <summary>
		/// Controls from the last response, kept as parallel OID and value lists. Both lists are
		/// cleared whenever a request is built.
		/// </summary>
		private ObjectList responseControlOids = new ObjectList ();
		private ObjectList responseControlValues = new ObjectList ();
		/// <summary>
		/// Extra controls sent with every request, set through the RequestControls setting.
		/// </summary>
		private ObjectList requestControlOids = new ObjectList ();
		private ObjectList requestControlValues = new ObjectList ();
		/// <summary>
		/// Filters used by the listing helpers. They can be set with or without surrounding
		/// parentheses.
		/// </summary>
		private string groupsFilter = "objectclass=group";
		private string groupMembersFilter = "objectclass=user";
		private string computersFilter = "objectclass=computer";
		/// <summary>
		/// Empty values trigger discovery through EnsureDns.
		/// </summary>
		private string usersDn = "";
		private string computersDn = "";

		/// <summary>
		/// The listener doubles as the event sink when it implements IItemRelay; otherwise events
		/// are dropped until AttachSink supplies one.
		/// </summary>
		public LdapConnection (object listener, object owner): base(listener, owner)
		{
			if (listener is IItemRelay) {
				eventSink = (IItemRelay)listener;
			}
			ResetState ();
		}
		public override void Reset ()
		{
			ResetState ();
		}
		/// <summary>
		/// Returns every request and response field to its default, empties the lists and restarts
		/// message IDs at 1, then applies port 389 and a 60-second timeout. The listing filters,
		/// discovered DNs and sink are kept.
		/// </summary>
		private void ResetState ()
		{
			sslState = 0;
			saslToken = null;
			digestBuilder = null;
			protocolVersion = 3;
			currentAction = 0;
			abandonMessageId = 0;
			messageId = 1;
			maxAttributes = -1;
			attributes = new ObjectList ();
			pagedAttributeNames = new ObjectList ();
			referrals = new ObjectList ();
			fireReferenceEntries = false;
			pagingContinuation = false;
			dn = "";
			newRdn = "";
			deleteOldRdn = true;
			newSuperior = "";
			password = "";
			resultCode = 0;
			errorMessage = "";
			matchedDn = "";
			derefAliases = 0;
			searchFilter = "";
			returnValues = true;
			searchScope = ScopeSubtree;
			sizeLimit = 0;
			timeLimit = 0;
			receiveBuffer = new BerCodec (SecurityProvider.EmptyBytes);
			sortAttributes = "";
			sortControl = new BerCodec ();
			pageSize = 0;
			pageCookie = SecurityProvider.EmptyBytes;
			pagingControl = new BerCodec ();
			extendedName = SecurityProvider.EmptyBytes;
			extendedValue = SecurityProvider.EmptyBytes;
			ignoreUnidentifiedPackets = false;
			responseControlOids = new ObjectList ();
			responseControlValues = new ObjectList ();
			requestControlOids = new ObjectList ();
			requestControlValues = new ObjectList ();
			friendlyGuid = false;
			friendlySid = false;
			reservedFlag = false;
			// A PgpException from SetRemotePort is ignored so that the remaining defaults are
			// still applied.
			try {
				SetRemotePort (DefaultPort);
			} catch (PgpException) {
			}
			SetTimeoutSeconds (60);
			base.Mode = DefaultPort;
		}
		public override void AttachSink (object sink)
		{
			if (sink is IItemRelay) {
				eventSink = (IItemRelay)sink;
			}
			base.AttachSink (sink);
		}
		/// <summary>
		/// Returns the first value of the first attribute whose name matches exactly, decoded as
		/// text. Further values sit in the following unnamed entries and are not read. Returns an
		/// empty string when no attribute matches.
		/// </summary>
		public string GetAttributeValue (string attributeName)
		{
			for (int ab = 0; ab < attributes.GetCount(); ab++) {
				if (((DirectoryAttribute)attributes.Get (ab)).GetName ().Equals (attributeName)) {
					return DecodeText (GetAttributeBytes ((DirectoryAttribute)attributes.Get (ab), false));
				}
			}
			return "";
		}
		/// <summary>
		/// Stores the ID to abandon, which ActionAbandon encodes as the request body.
		/// </summary>
		public void Abandon (int targetMessageId)
		{
			abandonMessageId = targetMessageId;
			BeginAction (ActionAbandon);
		}
		public void Add ()
		{
			BeginAction (ActionAdd);
		}
		public void BeginBindRequest ()
		{
			BeginAction (ActionBind);
		}
		public void Compare ()
		{
			BeginAction (ActionCompare);
		}
		public void SendDelete ()
		{
			BeginAction (ActionDelete);
		}
		public void Modify ()
		{
			BeginAction (ActionModify);
		}
		/// <summary>
		/// Renames the entry in dn in place. newSuperior is cleared so no new parent is sent, and
		/// the old RDN value is removed.
		/// </summary>
		public void ModifyRdn (string rdn)
		{
			newRdn = rdn;
			newSuperior = "";
			deleteOldRdn = true;
			BeginAction (ActionModifyRdn);
		}
		/// <summary>
		/// Keeps the entry's current RDN and moves it under parentDn. For dn "CN=a,OU=x" and
		/// parentDn "OU=y", the request carries newRdn "CN=a" and newSuperior "OU=y". newSuperior
		/// is cleared even on failure, so later renames stay in place.
		/// </summary>
		public void MoveEntry (string parentDn)
		{
			newSuperior = parentDn;
			newRdn = FirstRdn (dn);
			deleteOldRdn = true;
			try {
				BeginAction (ActionModifyRdn);
			} finally {
				newSuperior = "";
			}
		}
		/// <summary>
		/// Wraps the filter in parentheses unless it already starts with "(" and ends with ")".
		/// "cn=a" becomes "(cn=a)", "(cn=a)" is unchanged, and null becomes empty. The search uses
		/// dn as base and the names in the attributes list as the requested attributes.
		/// </summary>
		public void Search (string filter)
		{
			if (filter == null) {
				searchFilter = "";
			} else if (!filter.StartsWith ("(", StringComparison.Ordinal) || !filter.EndsWith (")", StringComparison.Ordinal)) {
				searchFilter = "(" + filter + ")";
			} else {
				searchFilter = filter;
			}
			BeginAction (ActionSearch);
		}
		public void Unbind ()
		{
			BeginAction (ActionUnbind);
		}
		/// <summary>
		/// The request name is converted with StringHelper.FromHexString, as the OID constants
		/// below are, before ActionExtended sends it.
		/// </summary>
		public void SendExtended (string requestName, byte[] requestValue)
		{
			extendedName = StringHelper.FromHexString (requestName);
			extendedValue = requestValue;
			BeginAction (ActionExtended);
		}
		/// <summary>
		/// Applies Search's parenthesis rule to groupsFilter. ActionListGroups makes OnDataReceived
		/// fire a group event for each entry.
		/// </summary>
		private void SearchGroups ()
		{
			if (!groupsFilter.StartsWith ("(", StringComparison.Ordinal) || !groupsFilter.EndsWith (")", StringComparison.Ordinal)) {
				searchFilter = "(" + groupsFilter + ")";
			} else {
				searchFilter = groupsFilter;
			}
			BeginAction (ActionListGroups);
		}
		/// <summary>
		/// Binds and unbinds around the search only when no connection existed on entry. EnsureDns
		/// runs first and may open its own connection to discover usersDn. dn stays set to usersDn
		/// afterwards.
		/// </summary>
		public void ListGroups ()
		{
			bool aa = !IsConnected ();
			EnsureDns (false, true);
			if (aa) {
				BeginBindRequest ();
			}
			try {
				SetBaseDn (usersDn);
				SearchGroups ();
			} finally {
				if (aa) {
					Unbind ();
				}
			}
		}
		/// <summary>
		/// Escapes filter special characters as a backslash plus two hex digits, so "a*(b)" becomes
		/// "a\2a\28b\29". A null value gives an empty string.
		/// </summary>
		private static string EscapeFilterValue (string value)
		{
			if (value == null) {
				return "";
			}
			StringBuilder sb = new StringBuilder ();
			foreach (char c in value) {
				switch (c) {
				case '\\':
					sb.Append ("\\5c");
					break;
				case '*':
					sb.Append ("\\2a");
					break;
				case '(':
					sb.Append ("\\28");
					break;
				case ')':
					sb.Append ("\\29");
					break;
				case '\0':
					sb.Append ("\\00");
					break;
				default:
					sb.Append (c);
					break;
				}
			}
			return sb.ToString ();
		}
		/// <summary>
		/// Escapes a value for use inside one RDN, so that DN special characters stay part of the
		/// value. A null value yields an empty string.
		/// </summary>
		private static string EscapeDnValue (string value)
		{
			if (value == null) {
				return "";
			}
			StringBuilder sb = new StringBuilder ();
			for (int i = 0; i < value.Length; i++) {
				char c = value [i];
				// Escaped with a backslash: DN separators and quotes anywhere, '#' only as the
				// first character, and a space only as the first or last character. For " x," the
				// result is "\ x\,".
				if (c == ',' || c == '+' || c == '"' || c == '\\' || c == '<' || c == '>' || c == ';' || c == '='
					|| (c == '#' && i == 0) || (c == ' ' && (i == 0 || i == value.Length - 1))) {
					sb.Append ('\\');
					sb.Append (c);
				} else if (c == '\0') {
					sb.Append ("\\00");
				} else {
					sb.Append (c);
				}
			}
			return sb.ToString ();
		}
		/// <summary>
		/// Builds an AND of groupMembersFilter and a membership term, adding parentheses when the
		/// filter lacks them. "Domain Users" is matched by primaryGroupID=513 rather than memberOf.
		/// With filter "objectclass=user", name "Ops" and dn "CN=Users,DC=a", the result is
		/// "(&amp;(objectclass=user)(memberOf=CN=Ops,CN=Users,DC=a))". Only the group name is
		/// escaped; dn is inserted as it is.
		/// </summary>
		private void SearchGroupMembers (string groupName)
		{
			if (!groupMembersFilter.StartsWith ("(", StringComparison.Ordinal) || !groupMembersFilter.EndsWith (")", StringComparison.Ordinal)) {
				if (groupName.Equals ("Domain Users")) {
					searchFilter = "(&(" + groupMembersFilter + ")(primaryGroupID=513))";
				} else {
					searchFilter = "(&(" + groupMembersFilter + ")(memberOf=CN=" + EscapeFilterValue (groupName) + "," + dn + "))";
				}
			} else {
				if (groupName.Equals ("Domain Users")) {
					searchFilter = "(&" + groupMembersFilter + "(primaryGroupID=513))";
				} else {
					searchFilter = "(&" + groupMembersFilter + "(memberOf=CN=" + EscapeFilterValue (groupName) + "," + dn + "))";
				}
			}
			BeginAction (ActionListGroupMembers);
		}
		/// <summary>
		/// Follows the ListGroups pattern: discover, bind only if not yet connected, search under
		/// usersDn, then unbind only if this call bound.
		/// </summary>
		public void ListGroupMembers (string groupName)
		{
			bool ab = !IsConnected ();
			EnsureDns (false, true);
			if (ab) {
				BeginBindRequest ();
			}
			try {
				SetBaseDn (usersDn);
				SearchGroupMembers (groupName);
			} finally {
				if (ab) {
					Unbind ();
				}
			}
		}
		/// <summary>
		/// Looks up the user under dn, collects its memberOf values, then searches each group by
		/// distinguishedName and fires one group event for each. listingUserGroups keeps these
		/// internal searches from raising search-entry events. Both the flag and dn are restored in
		/// the finally block.
		/// </summary>
		private void SearchUserGroups (string userName)
		{
			listingUserGroups = true;
			string ab = dn;
			try {
				Search ("(&(objectClass=user)(distinguishedName=CN=" + EscapeFilterValue (userName) + "," + dn + "))");
				BeginAction (ActionSearch);
				ObjectList ac = new ObjectList ();
				// Read now because the group searches below replace the attributes list.
				string ad = GetAttributeValue ("primaryGroupID");
				for (int ae = 0; ae < attributes.GetCount(); ae++) {
					// Multi-valued attributes arrive as the named first value followed by unnamed
					// entries, so the unnamed entries right after memberOf are collected as well.
					if (((DirectoryAttribute)attributes.Get (ae)).GetName ().Equals ("memberOf")) {
						ac.Add ((object)DecodeText (GetAttributeBytes ((DirectoryAttribute)attributes.Get (ae), false)));
						ae++;
						for (; ae < attributes.GetCount() && ((DirectoryAttribute)attributes.Get (ae)).GetName ().Equals (""); ae++) {
							ac.Add ((object)DecodeText (GetAttributeBytes ((DirectoryAttribute)attributes.Get (ae), false)));
						}
						break;
					}
				}
				for (int af = 0; af < ac.GetCount(); af++) {
					// Cleared so that a group search returning no entry yields empty strings
					// rather than the previous group's values.
					attributes.Clear ();
					// dn becomes the group's parent: "CN=G1,CN=Users,DC=a" gives "CN=Users,DC=a".
					// A value without a comma gives IndexOf -1 + 1 = 0, and so the whole string.
					dn = StringHelper.Substring ((string)ac.Get (af), ((string)ac.Get (af)).IndexOf ("," , StringComparison.Ordinal) + 1);
					searchFilter = "(&(objectclass=group)(distinguishedName=" + EscapeFilterValue ((string)ac.Get (af)) + "))";
					BeginAction (ActionSearch);
					FireGroupListed (GetAttributeValue ("name"), GetAttributeValue ("description"), GetAttributeValue ("distinguishedName"));
				}
				// A user whose primaryGroupID is 513 also gets CN=Domain Users looked up under the
				// original dn, matching the special case in SearchGroupMembers.
				if (ad.Equals ("513")) {
					attributes.Clear ();
					dn = ab;
					searchFilter = "(&(objectclass=group)(distinguishedName=CN=Domain Users," + dn + "))";
					BeginAction (ActionSearch);
					FireGroupListed (GetAttributeValue ("name"), GetAttributeValue ("description"), GetAttributeValue ("distinguishedName"));
				}
			} finally {
				listingUserGroups = false;
				dn = ab;
			}
		}
		public void ListUserGroups (string userName)
		{
			bool ab = !IsConnected ();
			EnsureDns (false, true);
			if (ab) {
				BeginBindRequest ();
			}
			try {
				SetBaseDn (usersDn);
				SearchUserGroups (userName);
			} finally {
				if (ab) {
					Unbind ();
				}
			}
		}
		private void SearchComputers ()
		{
			if (!computersFilter.StartsWith ("(", StringComparison.Ordinal) || !computersFilter.EndsWith (")", StringComparison.Ordinal)) {
				searchFilter = "(" + computersFilter + ")";
			} else {
				searchFilter = computersFilter;
			}
			BeginAction (ActionListComputers);
		}
		/// <summary>
		/// Needs only the computers DN, so EnsureDns is asked for that one, without copying SSL
		/// settings to the discovery connection.
		/// </summary>
		public void ListComputers ()
		{
			bool aa = !IsConnected ();
			EnsureDns (false, false);
			if (aa) {
				BeginBindRequest ();
			}
			try {
				SetBaseDn (computersDn);
				SearchComputers ();
			} finally {
				if (aa) {
					Unbind ();
				}
			}
		}
		/// <summary>
		/// Targets CN=&lt;escaped user&gt;,&lt;dn&gt; for this call only. Password values are
		/// wrapped in double quotes and encoded as UTF-16LE. With an old password it sends a delete
		/// of the old value and then an add of the new one; without one, a single replace. The
		/// attributes list is replaced by these modifications and is not restored.
		/// </summary>
		private void ModifyPassword (string userName, string oldPassword, string newPassword)
		{
			string ad = dn;
			try {
				dn = "CN=" + EscapeDnValue (userName) + "," + ad;
				attributes.Clear ();
				if (!StringHelper.IsEmpty (oldPassword)) {
					DirectoryAttribute ag = new DirectoryAttribute ("unicodePwd");
					string ah = "\"" + oldPassword + "\"";
					ag.SetBytes (Encoding.Unicode.GetBytes (ah));
					ag.SetModOp (1);
					attributes.Add ((object)ag);
				}
				DirectoryAttribute ae = new DirectoryAttribute ("unicodePwd");
				string af = "\"" + newPassword + "\"";
				ae.SetBytes (Encoding.Unicode.GetBytes (af));
				ae.SetModOp (StringHelper.IsEmpty (oldPassword) ? 2 : 0);
				attributes.Add ((object)ae);
				BeginAction (ActionChangePassword);
			} finally {
				dn = ad;
			}
		}
		/// <summary>
		/// Unlike the listing calls, this lets EnsureDns copy the connection mode and port to the
		/// discovery connection.
		/// </summary>
		public void ChangePassword (string userName, string oldPassword, string newPassword)
		{
			bool ad = !IsConnected ();
			EnsureDns (true, true);
			if (ad) {
				BeginBindRequest ();
			}
			try {
				SetBaseDn (usersDn);
				ModifyPassword (userName, oldPassword, newPassword);
			} finally {
				if (ad) {
					Unbind ();
				}
			}
		}
		public int GetProtocolVersion ()
		{
			return protocolVersion;
		}
		public void SetProtocolVersion (int version)
		{
			protocolVersion = version;
		}
		/// <summary>
		/// A known setting is read when the property has no value, returning its current text, and
		/// written otherwise, returning an empty string. AuthMechanism and AuthScheme both go
		/// through the SetState2 clamp. Unknown names are passed to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty (ConfigProperty property)
		{
			if (property.IsNamed ("IgnoreUnidentifiedPackets")) {
				if (!property.IsValueless ()) {
					ignoreUnidentifiedPackets = property.GetBooleanValue ();
				} else {
					return ignoreUnidentifiedPackets.ToString () ?? "";
				}
			} else if (property.IsNamed ("RequestControls")) {
				if (!property.IsValueless ()) {
					// Replaces the whole list; ParseControls describes the text format.
					ParseControls (property.GetRawValue (), requestControlOids, requestControlValues);
				} else {
					return FormatControls (requestControlOids, requestControlValues);
				}
			} else if (property.IsNamed ("ResponseControls")) {
				if (!property.IsValueless ()) {
					ParseControls (property.GetRawValue (), responseControlOids, responseControlValues);
				} else {
					return FormatControls (responseControlOids, responseControlValues);
				}
			} else if (property.IsNamed ("MaxAttributes")) {
				if (!property.IsValueless ()) {
					maxAttributes = property.GetIntValue ();
				} else {
					return maxAttributes.ToString () ?? "";
				}
			} else if (property.IsNamed ("AuthMechanism") || property.IsNamed ("AuthScheme")) {
				if (!property.IsValueless ()) {
					SetState2 (property.GetIntValue ());
				} else {
					return GetState ().ToString () ?? "";
				}
			} else if (property.IsNamed ("FriendlyGUID")) {
				if (property.IsValueless ()) {
					return IsFriendlyGuid ().ToString () ?? "";
				} else {
					SetFriendlyGuid (property.GetBooleanValue ());
				}
			} else if (property.IsNamed ("FriendlySID")) {
				if (property.IsValueless ()) {
					return IsFriendlySid ().ToString () ?? "";
				} else {
					SetFriendlySid (property.GetBooleanValue ());
				}
			} else if (property.IsNamed ("ListGroupsFilter")) {
				if (property.IsValueless ()) {
					return groupsFilter;
				} else {
					groupsFilter = property.GetRawValue ();
				}
			} else if (property.IsNamed ("ListGroupMembersFilter")) {
				if (property.IsValueless ()) {
					return groupMembersFilter;
				} else {
					groupMembersFilter = property.GetRawValue ();
				}
			} else if (property.IsNamed ("ListComputersFilter")) {
				if (property.IsValueless ()) {
					return computersFilter;
				} else {
					computersFilter = property.GetRawValue ();
				}
			} else if (property.IsNamed ("UsersDN")) {
				if (property.IsValueless ()) {
					return usersDn;
				} else {
					usersDn = property.GetRawValue ();
				}
			} else if (property.IsNamed ("ComputersDN")) {
				if (property.IsValueless ()) {
					return computersDn;
				} else {
					computersDn = property.GetRawValue ();
				}
			} else {
				return base.ApplyConfigProperty (property);
			}
			return "";
		}
		/// <summary>
		/// Re-enabling runs OnDataReceived with no new bytes, so messages left in receiveBuffer
		/// while sending was disabled get processed.
		/// </summary>
		public override void SetSendEnabled (bool enabled)
		{
			base.SetSendEnabled (enabled);
			if (GetSendEnabled ()) {
				OnDataReceived (SecurityProvider.EmptyBytes, false);
			}
		}
		public bool IsIdle ()
		{
			return currentAction == 0;
		}
		/// <summary>
		/// After the base connect, connection mode 2 starts StartTLS. The extended request is sent
		/// directly through SendAction, because PerformAction's bind path calls here with
		/// currentAction already set and BeginAction would report busy. The loop then waits until
		/// the extended-response handler moves sslState off 1. A dropped connection ends the wait
		/// with error 336.
		/// </summary>
		internal override void EndReceive ()
		{
			base.EndReceive ();
			if (GetConnectionMode () == 2) {
				extendedName = StartTlsOid;
				extendedValue = SecurityProvider.EmptyBytes;
				sslState = 1;
				SetSendEnabled (true);
				try {
					SendAction (ActionExtended);
				} catch (PgpException aa) {
					// Error 336 from the send is rethrown with a fixed message; any other error
					// passes through unchanged.
					if (aa.GetErrorCode () == 336) {
						throw new PgpException (336, "Explicit SSL Failed. Protocol Error.");
					} else {
						throw aa;
					}
				}
				while (sslState == 1) {
					if (!IsConnected ()) {
						throw new PgpException (336, "Explicit SSL Failed. Protocol Error.");
					}
					((ExpectSession)this).GetSyncLock();
				}
			}
		}
		internal override void ResetSession ()
		{
			base.ResetSession ();
			base.sslState = 0;
		}
		public int GetCurrentAction ()
		{
			return currentAction;
		}
		public void BeginAction (int action)
		{
			PerformAction (action);
		}
		/// <summary>
		/// Opens a second LdapConnection, created with this SyncLock as owner, copying host,
		/// timeout, dn as the bind name, and the password. It binds, then reads
		/// defaultNamingContext from a base-scope search of the empty DN. With "DC=a,DC=b" it sets
		/// usersDn to "CN=Users,DC=a,DC=b" and computersDn to "CN=Computers,DC=a,DC=b".
		/// </summary>
		private void DiscoverDefaultDns (bool copySslSettings)
		{
			LdapConnection ab = new LdapConnection (null, SyncLock);
			ab.SetTimeoutSeconds (GetTimeoutSeconds ());
			ab.SetServerName (GetServerName ());
			ab.SetBaseDn (GetBaseDn ());
			ab.SetPassword (GetPassword ());
			// Connection mode and port are copied only on request, so the discovery bind can use
			// the same secure setup.
			if (copySslSettings) {
				ab.SetConnectionModeEnabled (true);
				ab.SetServerPort (GetServerPort ());
			}
			ab.BeginBindRequest ();
			try {
				// The bind has already used the copied dn; the base is then emptied so the search
				// reads the root entry.
				ab.SetBaseDn ("");
				ab.SetSearchScope (0);
				ab.Search ("objectClass=*");
				usersDn = "CN=Users," + ab.GetAttributeValue ("defaultNamingContext");
				computersDn = "CN=Computers," + ab.GetAttributeValue ("defaultNamingContext");
			} finally {
				ab.Unbind ();
			}
		}
		/// <summary>
		/// needUsersDn selects which DN is required: true means the users DN, false means the computers DN.
		/// Discovery runs only when that DN is empty, and it fails if discovery still leaves it
		/// empty.
		/// </summary>
		private void EnsureDns (bool copySslSettings, bool needUsersDn)
		{
			// Discovery fills both DNs at once, so a later call needing the other DN skips
			// discovery.
			if (usersDn.Length == 0 & needUsersDn) {
				DiscoverDefaultDns (copySslSettings);
				if (usersDn.Length == 0) {
					throw new PgpException (-1, "Failed to find Users DN, please set the 'UsersDN' configuration setting.");
				}
			}
			if (computersDn.Length == 0 && !needUsersDn) {
				DiscoverDefaultDns (copySslSettings);
				if (computersDn.Length == 0) {
					throw new PgpException (-1, "Failed to find Computers DN, please set the 'ComputersDN' configuration setting.");
				}
			}
		}
		/// <summary>
		/// Works like MoveEntry but sends deleteOldRdn as false, so the old RDN value stays as an
		/// attribute of the moved entry.
		/// </summary>
		private void MoveEntryKeepingOldRdn (string parentDn)
		{
			newSuperior = parentDn;
			newRdn = FirstRdn (dn);
			deleteOldRdn = false;
			try {
				BeginAction (ActionModifyRdn);
			} finally {
				newSuperior = "";
			}
		}
		/// <summary>
		/// ActionNone interrupts instead of starting anything. Any other action claims
		/// currentAction under SyncLock, so a second call while one runs fails with error 334. A
		/// missing connection is first bound through a nested BeginAction, which completes and
		/// resets currentAction before this action claims it. The finally block raises any pending
		/// LastError and always returns currentAction to 0.
		/// </summary>
		private void PerformAction (int action)
		{
			if (action == ActionNone) {
				RaiseInterrupt ();
			} else {
				lock (SyncLock) {
					if (currentAction != 0) {
						throw new PgpException (ModifyRequestTag, "Busy performing current action.");
					}
					ResetSession ();
					if (TimeoutStart == 0) {
						RestorePreviousThread ();
					}
					if (!IsConnected () && action != ActionBind && action != ActionUnbind) {
						BeginAction (ActionBind);
					}
					currentAction = action;
				}
				// Result fields and the page cookie are cleared so values from the previous
				// operation are not reported for this one.
				matchedDn = "";
				errorMessage = "";
				resultCode = 0;
				pageCookie = SecurityProvider.EmptyBytes;
				try {
					switch (action) {
					case ActionBind:
						// Sending is forced on for the bind and set back to its earlier state
						// afterwards.
						bool ad = GetSendEnabled ();
						try {
							if (!IsConnected ()) {
								EndReceive ();
							}
							SetSendEnabled (true);
							saslToken = null;
							// Each response with saslBindInProgress leaves the server's token in
							// saslToken. The loop keeps sending the next token until a different
							// result arrives or the connection drops. For simple authentication
							// PrepareSaslToken yields null and only one round is sent.
							do {
								PrepareSaslToken ();
								SendAction (action);
								if (!IsConnected ()) {
									break;
								}
							} while (resultCode == ResultSaslBindInProgress);
							break;
						} finally {
							SetSendEnabled (ad);
						}
					case ActionUnbind:
						// Unbind is sent only on a live connection, and the connection is then
						// closed without waiting for a reply.
						if (IsConnected ()) {
							SendAction (action);
							ConnectInternal (false);
						} else {
							break;
						}
						break;
					case ActionSearch:
					case ActionModify:
					case ActionModifyRdn:
					case ActionAdd:
					case ActionDelete:
					case ActionCompare:
					case ActionAbandon:
					case ActionExtended:
						SendAction (action);
						break;
					// Listing actions go out as plain searches, while currentAction keeps the
					// listing code so OnDataReceived fires listing events.
					case ActionListGroups:
					case ActionListGroupMembers:
					case ActionListComputers:
						SendAction (ActionSearch);
						break;
					case ActionChangePassword:
						SendAction (ActionModify);
						break;
					}
				} finally {
					lock (SyncLock) {
						try {
							if (LastError != null) {
								// A pending error with code 201 also marks the connection as
								// disconnected; a failure there is ignored so the original error
								// is still thrown.
								if (LastError.GetErrorCode () == 201) {
									try {
										SetConnected (false, true);
									} catch (PgpException) {
									}
								}
								ThrowPendingErrors ();
							}
						} finally {
							currentAction = 0;
							if (TimeoutStart != 0) {
								RestorePreviousThread ();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Turns the current saslToken (the server challenge, or empty on the first round) into the
		/// next client token, using the mechanism from GetState. DIGEST-MD5 answers the first
		/// challenge with a header built from dn as user name, the password and "u:"+dn. A later
		/// round yields the rspauth value of the server's reply. NTLM, Negotiate and Kerberos go
		/// through BuildAuthToken with the Kerberos SPN, or "LDAP/"+host when none is set.
		/// </summary>
		private void PrepareSaslToken ()
		{
			string aa = StringHelper.ToBase64 (saslToken == null ? SecurityProvider.EmptyBytes : saslToken);
			string ab = "u:" + GetBaseDn ();
			string ac = null;
			switch (GetState ()) {
			case AuthDigestMd5:
				if (saslToken == null) {
					digestBuilder = new DigestAuthHeaderBuilder ();
					digestBuilder.SetVersion (1);
					digestBuilder.ProcessChallenge (aa);
					ac = digestBuilder.BuildHeader (GetBaseDn (), GetPassword (), ab);
				} else {
					digestBuilder.ProcessChallenge (aa);
					ac = digestBuilder.GetRspAuth ();
				}
				break;
			case AuthNtlm:
			case AuthNegotiate:
			case AuthKerberos:
				string ad = GetKerberosSpn ();
				if (ad == null || ad.Length == 0) {
					ad = "LDAP/" + GetRemoteHost();
				}
				ac = BuildAuthToken (GetState () == AuthNtlm ? "NTLM" : "Kerberos", GetBaseDn (), GetPassword (), ad, aa);
				break;
			}
			// The builder's output passes through StringHelper.FromHexString and then base64
			// decoding to become raw token bytes. A null result leaves saslToken null, so the bind
			// carries no token.
			if (ac != null) {
				saslToken = StringHelper.DecodeBase64Bytes (StringHelper.FromHexString (ac));
			} else {
				saslToken = null;
			}
		}
		/// <summary>
		/// A wait state is created only when TimeoutStart is non-zero, and it is keyed to messageId
		/// before BuildAndSendRequest increments it. With messageId 5, the state waits for 5, the
		/// request is written with 5, and messageId becomes 6. OnDataReceived releases the state
		/// through State2.
		/// </summary>
		private void SendAction (int action)
		{
			State2 = (TimeoutStart != 0) ? new ReadState (messageId) : null;
			BuildAndSendRequest (action, State2);
		}
		/// <summary>
		/// Builds the LDAPMessage as a sequence of message ID, one protocol operation and optional
		/// controls, and builds a text trace alongside. It sends the message and fires the packet
		/// trace. Unbind, and calls without a wait state, return at once; otherwise the call blocks
		/// until OnDataReceived enables the state, failing with 336 if the connection drops.
		/// </summary>
		private void BuildAndSendRequest (int action, ReadState waitState)
		{
			TextBuffer ac = new TextBuffer ();
			responseControlOids.SetCount (0);
			responseControlValues.SetCount (0);
			BerCodec ad = new BerCodec ();
			BerCodec ae = new BerCodec ();
			BerCodec af = new BerCodec ();
			// Trace entries below use messageId - 1 because the ID was consumed here.
			ad.WriteInteger (messageId++);
			switch (action) {
			case ActionBind:
				TraceOperation ("bindRequest", messageId - 1, ac);
				TraceField (null, dn, ac);
				ae.WriteInteger (protocolVersion);
				ae.WriteOctetString (EncodeText (dn));
				// State 0 is a simple bind, so the password goes as a context-tagged value. Other
				// states send a SASL sequence with the mechanism name and, after the first step,
				// the token.
				if (GetState () == 0) {
					TraceField ("simple", null, ac);
					ae.WriteTaggedBytes (EncodeText (password), ContextTag0);
				} else {
					BerCodec ag = new BerCodec ();
					string ah = null;
					switch (GetState ()) {
					case AuthDigestMd5:
						ah = "DIGEST-MD5";
						TraceField ("sasl DIGEST-MD5", null, ac);
						break;
					case AuthNtlm:
					case AuthNegotiate:
					case AuthKerberos:
						ah = "GSS-SPNEGO";
						TraceField ("sasl GSS-SPNEGO", null, ac);
						break;
					}
					ag.WriteOctetString (EncodeText (ah));
					if (saslToken != null) {
						ag.WriteOctetString (saslToken);
						TraceField ("saslToken", FormatBytes (saslToken), ac);
					}
					ae.WriteBytesWithTag (ag.GetEncodedBytes (), ContextConstructedTag3);
				}
				ae.SetPendingTag (TagBindRequest);
				break;
			case ActionUnbind:
				TraceOperation ("unbindRequest", messageId - 1, ac);
				ae.WriteEmptyWithTag (TagUnbindRequest);
				break;
			case ActionSearch:
				TraceOperation ("searchRequest", messageId - 1, ac);
				TraceField (null, dn, ac);
				ae.WriteOctetString (EncodeText (dn));
				ae.WriteEnumerated (searchScope); // Scope
				ae.WriteEnumerated (derefAliases); // DerefAliases
				ae.WriteInteger (sizeLimit); // SizeLimit
				ae.WriteInteger (timeLimit); // TimeLimit
				// TypesOnly is the inverse of returnValues.
				ae.WriteBool (!returnValues); //TypesOnly
				// FilterParser turns the filter text into its BER form; searchFilter is expected
				// to be a parenthesised filter.
				FilterParser aj = new FilterParser (EncodeText (searchFilter), 0);
				ae.WriteBuffer (aj.GetFilter ());
				TraceField ("filter", searchFilter, ac);
				// A continuation page reuses the names saved on the first page, because search
				// entries have since replaced the attributes list.
				if (pagingContinuation) {
					TraceField ("size", pageSize.ToString () ?? "", ac);
					TraceField ("pageCookie", FormatBytes (pageCookie), ac);
					for (int ai = 0; ai < pagedAttributeNames.GetCount(); ai++) {
						af.WriteOctetString (EncodeText ((string)pagedAttributeNames.Get (ai)));
					}
				} else {
					for (int ai = 0; ai < GetAttributeCount(); ai++) {
						af.WriteOctetString (EncodeText (GetAttribute (ai).GetName ()));
					}

					// For a paged search, the requested names are saved for the continuation
					// pages.
					if (pageSize > 0) {
						TraceField ("size", pageSize.ToString () ?? "", ac);
						pagedAttributeNames.Clear ();
						for (int ai = 0; ai < GetAttributeCount(); ai++) {
							pagedAttributeNames.Add ((object)GetAttribute (ai).GetName ());
						}
					}
				}
				af.SetSequenceTag ();
				ae.WriteBuffer (af);
				ae.SetPendingTag (TagSearchRequest);
				break;
			case ActionModify:
				TraceOperation ("modifyRequest", messageId - 1, ac);
				TraceField (null, dn, ac);
				ae.WriteOctetString (EncodeText (dn));
				// Modify and add share BuildModifications; only modify writes an operation code
				// for each attribute group.
				ae.WriteBuffer (BuildModifications (true));
				ae.SetPendingTag (TagModifyRequest);
				break;
			case ActionModifyRdn:
				TraceOperation ("modifyRDNRequest", messageId - 1, ac);
				TraceField (null, dn, ac);
				TraceField ("newRDN", newRdn, ac);
				ae.WriteOctetString (EncodeText (dn));
				ae.WriteOctetString (EncodeText (newRdn));
				ae.WriteBool (deleteOldRdn); // DeleteOldRDN
				if (newSuperior.Length != 0) {
					ae.WriteTaggedBytes (EncodeText (newSuperior), ContextTag0);
				}
				ae.SetPendingTag (TagModifyDnRequest);
				break;
			case ActionAdd:
				TraceOperation ("addRequest", messageId - 1, ac);
				TraceField (null, dn, ac);
				ae.WriteOctetString (EncodeText (dn));
				ae.WriteBuffer (BuildModifications (false));
				ae.SetPendingTag (TagAddRequest);
				break;
			case ActionDelete:
				TraceOperation ("delRequest", messageId - 1, ac);
				TraceField (null, dn, ac);
				// Delete carries the DN itself as the tagged request body, with no sequence around
				// it.
				ae.WriteTaggedBytes (EncodeText (dn), TagDelRequest);
				break;
			case ActionCompare:
				TraceOperation ("compareDNRequest", messageId - 1, ac);
				TraceField (null, dn, ac);
				// The first attribute's name and raw value form the assertion; an empty attribute
				// list makes GetAttribute throw error 202.
				af.WriteOctetString (EncodeText (GetAttribute (0).GetName()));
				af.WriteOctetString (GetAttributeBytes (GetAttribute (0), true));
				af.SetSequenceTag ();
				ae.WriteOctetString (EncodeText (dn));
				ae.WriteBuffer (af);
				ae.SetPendingTag (TagCompareRequest);
				break;
			case ActionAbandon:
				TraceOperation ("abandonRequest", messageId - 1, ac);
				TraceField ("abandonMessageId", abandonMessageId.ToString() ?? "", ac);
				ae.WriteIntegerValue (abandonMessageId, TagAbandonRequest);
				break;
			case ActionExtended:
				TraceOperation ("extendedReq", messageId - 1, ac);
				ae.SetPendingTag (TagExtendedRequest);
				// The request name is always written, while the value is written only when
				// non-empty.
				ae.WriteTaggedBytes (extendedName, ContextTag0);
				if (extendedValue != null && extendedValue.Length != 0) {
					ae.WriteTaggedBytes (extendedValue, ContextTag1);
				}
				break;
			}
			ad.WriteBuffer (ae);
			BerCodec ak = null;
			// Sort and paging controls are attached only to searches. A control codec with pending
			// tag 0 is treated as absent.
			if (action == ActionSearch) {
				if (pagingControl.GetPendingTag () != 0 || sortControl.GetPendingTag () != 0) {
					ak = new BerCodec ();
					ak.WriteBuffer (pagingControl);
					ak.WriteBuffer (sortControl);
				}
			}
			if (requestControlOids.GetCount() > 0) {
				if (ak == null) {
					ak = new BerCodec ();
				}
				// Each configured control is sent as its OID, criticality false and, if non-empty,
				// its value.
				for (int am = 0; am < requestControlOids.GetCount(); am++) {
					BerCodec an = new BerCodec ();
					an.WriteOctetString ((byte[])requestControlOids.Get (am));
					an.WriteBool (false);
					byte[] ao = (byte[])requestControlValues.Get (am);
					if (ao.Length != 0) {
						an.WriteOctetString (ao);
					}
					an.SetSequenceTag ();
					ak.WriteBuffer (an);
				}
			}
			if (ak != null) {
				ak.SetPendingTag (160);
				ad.WriteBuffer (ak);
			}
			ad.SetSequenceTag ();
			byte[] al = ad.GetEncodedBytes ();
			SendRaw (al);
			// Bind and password-change packets are traced without their bytes, so passwords do not
			// appear in the dump.
			bool carriesCredentials = action == ActionBind || currentAction == ActionChangePassword;
			FirePacketTrace (0, ac.GetText (), carriesCredentials ? "[credentials hidden]" : HexDump (al));
			// Unbind has no response in LDAP, so it never waits.
			if (action == ActionUnbind || waitState == null) {
				return;
			}
			while (!waitState.IsEnabled ()) {
				if (!IsConnected ()) {
					throw new PgpException (336, "Protocol error.");
				}
				((ExpectSession)this).GetSyncLock();
			}
		}
		/// <summary>
		/// Formats bytes 16 per row: an offset, the hex bytes, then the printable characters, with
		/// a dot for bytes outside 32 to 126. The length is rounded up to a multiple of 16 so the
		/// last row is padded with blanks. 20 bytes give 32 slots in two rows, the second showing 4
		/// bytes and 12 empty slots. Empty data gives an empty string.
		/// </summary>
		private string HexDump (byte[] data)
		{
			TextBuffer2 ab = new TextBuffer2 ();
			TextBuffer2 ac = new TextBuffer2 ();
			int ad = data.Length;
			int ae = ad % 16 == 0 ? ad : ad + (16 - ad % 16);
			int af = 0;
			while (af < ae) {
				if (af > 0) {
					ab.AppendText ("\r\n");
				}
				ab.AppendText (StringHelper.FormatHex (af, 4, true));
				ab.AppendText ("  ");
				ac.SetLength (0);
				int ag = 0;
				while (ag < 16) {
					char ah;
					if (af < ad) {
						ab.AppendText (StringHelper.FormatHex (data [af], 1, true));
						int aj;
						if (data [af] >= 32 && data [af] <= 126) {
							aj = data [af];
						} else {
							aj = 46;
						}
						ah = (char)aj;
					} else {
						ab.AppendText ("  ");
						ah = ' ';
					}
					ab.AppendChar (' ');
					ac.AppendChar (ah);
					ag++;
					af++;
				}
				ab.AppendText ("  ").AppendText (ac.ToText ());
			}
			return ab.ToText ();
		}
		/// <summary>
		/// Names an LDAP result code for the trace with the number appended, so 49 gives
		/// "invalidCredentials(49)". Unlisted codes, such as 9, give "unknown(9)".
		/// </summary>
		private string ResultCodeName (int code)
		{
			switch (code) {
			case 0:
				return "success(" + code.ToString () + ")";
			case 1:
				return "operationsError(" + code.ToString () + ")";
			case 2:
				return "protocolError(" + code.ToString () + ")";
			case 3:
				return "timeLimitExceeded(" + code.ToString () + ")";
			case 4:
				return "sizeLimitExceeded(" + code.ToString () + ")";
			case 5:
				return "compareFalse(" + code.ToString () + ")";
			case 6:
				return "compareTrue(" + code.ToString () + ")";
			case 7:
				return "authMethodNotSupported(" + code.ToString () + ")";
			case 8:
				return "strongerAuthRequired(" + code.ToString () + ")";
			case 10:
				return "referral(" + code.ToString () + ")";
			case 11:
				return "adminLimitExceeded(" + code.ToString () + ")";
			case 12:
				return "unavailableCriticalExtension(" + code.ToString () + ")";
			case 13:
				return "confidentialityRequired(" + code.ToString () + ")";
			case 14:
				return "saslBindInProgress(" + code.ToString () + ")";
			case 16:
				return "noSuchAttribute(" + code.ToString () + ")";
			case 17:
				return "undefinedAttributeType(" + code.ToString () + ")";
			case 18:
				return "inappropriateMatching(" + code.ToString () + ")";
			case 19:
				return "constraintViolation(" + code.ToString () + ")";
			case 20:
				return "attributeOrValueExists(" + code.ToString () + ")";
			case 21:
				return "invalidAttributeSyntax(" + code.ToString () + ")";
			case 32:
				return "noSuchObject(" + code.ToString () + ")";
			case 33:
				return "aliasProblem(" + code.ToString () + ")";
			case 34:
				return "invalidDNSyntax(" + code.ToString () + ")";
			case 36:
				return "aliasDereferencingProblem(" + code.ToString () + ")";
			case 48:
				return "inappropriateAuthentication(" + code.ToString () + ")";
			case 49:
				return "invalidCredentials(" + code.ToString () + ")";
			case 50:
				return "insufficientAccessRights(" + code.ToString () + ")";
			case 51:
				return "busy(" + code.ToString () + ")";
			case 52:
				return "unavailable(" + code.ToString () + ")";
			case 53:
				return "unwillingToPerform(" + code.ToString () + ")";
			case 54:
				return "loopDetect(" + code.ToString () + ")";
			case 64:
				return "namingViolation(" + code.ToString () + ")";
			case 65:
				return "objectClassViolation(" + code.ToString () + ")";
			case 66:
				return "notAllowedOnNonLeaf(" + code.ToString () + ")";
			case 67:
				return "notAllowedOnRDN(" + code.ToString () + ")";
			case 68:
				return "entryAlreadyExists(" + code.ToString () + ")";
			case 69:
				return "objectClassModsProhibited(" + code.ToString () + ")";
			case 71:
				return "affectsMultipleDSAs(" + code.ToString () + ")";
			case 80:
				return "other(" + code.ToString () + ")";
			}
			return "unknown(" + code.ToString () + ")";
		}
		/// <summary>
		/// Encodes token or cookie bytes as text for the trace, using the same AuthEncodingStream
		/// mode as ParseControls and FormatControls.
		/// </summary>
		private string FormatBytes (byte[] data)
		{
			AuthEncodingStream ab = new AuthEncodingStream (null, new object());
			ab.SetInput (data);
			ab.SetMode (8);
			ab.EncodeAll ();
			return StringHelper.ToText (ab.GetEncoded ());
		}
		private void TraceOperation (string operationName, int id, TextBuffer trace)
		{
			trace.Add (operationName + "(" + id.ToString () + ")");
		}
		/// <summary>
		/// Adds nothing when both are empty, a quoted value alone, a bare name alone, or
		/// name="value". ("filter", "(cn=a)") adds " filter="(cn=a)"".
		/// </summary>
		private void TraceField (string fieldName, string value, TextBuffer trace)
		{
			if (StringHelper.IsEmpty (fieldName) && StringHelper.IsEmpty (value)) {
				return;
			} else if (StringHelper.IsEmpty (fieldName) && !StringHelper.IsEmpty (value)) {
				trace.Add (" \"" + value + "\"");
			} else if (!StringHelper.IsEmpty (fieldName) && StringHelper.IsEmpty (value)) {
				trace.Add (" " + fieldName);
			} else {
				trace.Add (" " + fieldName + "=\"" + value + "\"");
			}
		}
		/// <summary>
		/// Groups the attributes list into one group per named attribute; the unnamed entries after
		/// it become extra values. The loop runs one step past the end so the last group is
		/// flushed. For modify, each group is wrapped with its operation code; for add, it is just
		/// the name and value set. Entries mail (op 2, "a"), unnamed "b" and cn (op 0, "c") give a
		/// replace of mail {a, b} and an add of cn {c}.
		/// </summary>
		private BerCodec BuildModifications (bool isModify)
		{
			BerCodec ab = new BerCodec ();
			BerCodec ac = null;
			BerCodec ae = null;
			int af = -1;
			for (int ag = 0; ag <= GetAttributeCount(); ag++) {
				if (ag == GetAttributeCount() || GetAttribute (ag).GetName ().Length > 0) {
					if (ae != null) {
						ae.SetSetTag ();
						ac.WriteBuffer (ae);
						ac.SetSequenceTag ();
						if (af != -1) {
							BerCodec ad = new BerCodec ();
							ad.WriteIntegerValue (af, 10);
							ad.WriteBuffer (ac);
							ad.SetSequenceTag ();
							ab.WriteBuffer (ad);
						} else {
							ab.WriteBuffer (ac);
						}
					}
					ac = new BerCodec ();
					ae = new BerCodec ();
					if (ag < GetAttributeCount()) {	// The modSet has attributes
						ac.WriteOctetString (EncodeText (GetAttribute (ag).GetName ()));
						af = isModify ? GetAttribute (ag).GetModOp () : -1;
					}
				}
				if (ag < GetAttributeCount()) {
					byte[] ah = GetAttributeBytes (GetAttribute (ag), true);
					// A value is left out only when the current action is ActionModify, the
					// group's code is 1, and the value is null or empty; such a group is sent with
					// an empty value set.
					if (currentAction != ActionModify || af != 1 || ah != null && ah.Length != 0) {
						ae.WriteOctetString (ah);
					}
				}
			}
			ab.SetSequenceTag ();
			return ab;
		}
		/// <summary>
		/// Returns the first RDN of a DN, treating commas inside double quotes as part of the
		/// value. For example, "CN=\"a,b\",DC=x" gives "CN=\"a,b\"". A backslash-escaped comma
		/// is kept in the value too.
		/// </summary>
		private string FirstRdn (string entryDn)
		{
			string ab = "";
			bool ac = true;
			bool ad = false;
			for (int ae = 0; ae < entryDn.Length; ae++) {
				char af = entryDn[ae];
				// Until the first '=', the attribute type is copied without checking for commas or
				// quotes.
				if (ac) {
					if (af == '=') {
						ac = false;
					}
					ab += af.ToString ();
				} else if (ad) {
					if (af == '"') {
						ad = false;
					}
					ab += af.ToString ();
				} else if (af == '\\' && ae + 1 < entryDn.Length) {
					ab += af.ToString () + entryDn[++ae].ToString ();
				} else if (af == '"') {
					ad = true;
					ab += af.ToString ();
				} else {
					// An unescaped, unquoted comma ends the RDN; without one, the whole DN is
					// returned.
					if (af == ',') {
						ac = true;
						break;
					}
					ab += af.ToString ();
				}
			}
			return ab;
		}
		/// <summary>
		/// Replaces the attributes list with one entry's attributes. Each attribute's first value
		/// is stored under its name and further values as unnamed entries. maxAttributes caps the
		/// total kept: with a cap of 2 and cn values x, y, z, it keeps cn=x and unnamed y and drops
		/// z. An attribute with no values is kept with empty bytes.
		/// </summary>
		private void ParseAttributes (BerCodec attributeSequence)
		{
			attributes = new ObjectList ();
			int ad = 0;
			while (true) {
				BerCodec ab = attributeSequence.TryReadNestedAt (ad, 447);
				if (ab == null) {
					return;
				}
				BerCodec ac = ab.ReadNestedAt (1);
				byte[] ae = SecurityProvider.EmptyBytes;
				try {
					ae = ac.ReadBytesAt (0);
				} catch (PgpException) {
				}
				if (maxAttributes == -1 || attributes.GetCount() < maxAttributes) {
					attributes.Add ((object)new DirectoryAttribute (this, DecodeText (ab.ReadBytesAt (0)), ae, 0));
				}
				int af = 1;
				while (true) {
					byte[] ag = ac.TryReadBytesAt (af++, 447);
					if (ag == null) {
						break;
					}
					if (maxAttributes != -1) {
						if (attributes.GetCount() >= maxAttributes) {
							continue;
						}
					}
					attributes.Add ((object)new DirectoryAttribute (this, "", ag, 0));
				}
				ad++;
			}
		}
		public DirectoryAttribute GetAttribute (int index)
		{
			CheckAttributeIndex (index);
			return (DirectoryAttribute)attributes.Get (index);
		}
		internal void CheckAttributeIndex (int index)
		{
			// Out-of-range indexes fail with error 202.
			if (index < 0 || index >= attributes.GetCount()) {
				throw new PgpException (202, "Invalid LDAPAttributeIndex.");
			}
		}
		public ObjectList GetAttributes ()
		{
			return attributes;
		}
		public int GetAttributeCount ()
		{
			return attributes.GetCount();
		}
		private void SetAttributeCount (int count)
		{
			// A negative count fails with error 202; other counts go straight to
			// ObjectList.SetCount.
			if (count < 0) {
				throw new PgpException (202, "Invalid LDAPAttributeCount.");
			}
			attributes.SetCount (count);
		}
		public void AddAttribute (DirectoryAttribute attribute)
		{
			attribute.SetContext (this);
			attributes.Add ((object)attribute);
		}
		public void RemoveAttribute (int index)
		{
			attributes.RemoveIndex (index);
		}
		public TextValue GetReferral (int index)
		{
			CheckReferralIndex (index);
			return (TextValue)referrals.Get (index);
		}
		/// <summary>
		/// A null slot is filled with an empty TextValue, so GetReferral never returns null for a
		/// valid index.
		/// </summary>
		internal void CheckReferralIndex (int index)
		{
			if (index < 0 || index >= referrals.GetCount()) {
				throw new PgpException (202, "Invalid LDAPReferenceIndex.");
			}
			if (referrals.Get (index) == null) {
				referrals.Set (new TextValue (), index);
			}
		}
		public ObjectList GetReferrals ()
		{
			return referrals;
		}
		public int GetReferralCount ()
		{
			return referrals.GetCount();
		}
		public string GetBaseDn ()
		{
			return dn;
		}
		public void SetBaseDn (string baseDn)
		{
			dn = (baseDn != null ? baseDn : "");
		}
		public bool GetDeleteOldRdn ()
		{
			return deleteOldRdn;
		}
		public void SetDeleteOldRdn (bool deleteOld)
		{
			deleteOldRdn = deleteOld;
		}
		public int GetMessageId ()
		{
			return messageId;
		}
		/// <summary>
		/// Sets the ID for the next request; later IDs continue upward from it.
		/// </summary>
		public void SetMessageId (int nextMessageId)
		{
			messageId = nextMessageId;
		}
		public string GetNewRdn ()
		{
			return newRdn;
		}
		public void SetNewRdn (string rdn)
		{
			newRdn = (rdn != null ? rdn : "");
		}
		public string GetPassword ()
		{
			return password;
		}
		public void SetPassword (string value)
		{
			password = (value != null ? value : "");
		}
		/// <summary>
		/// Values outside 0 to 3, other than 6, become 0: 5 gives simple authentication, while 6
		/// stays Kerberos.
		/// </summary>
		public override void SetState2 (int value)
		{
			if (value != AuthKerberos && (value < 0 || value >= AuthMechanismCount)) {
				value = 0;
			}
			base.SetState2 (value);
		}
		/// <summary>
		/// Follows the same version switch as EncodeText and DecodeText.
		/// </summary>
		public override string GetEncodingName ()
		{
			if (protocolVersion >= 3) {
				return "UTF-8";
			}
			return ByteEncoding.GetCharset ();
		}
		public int GetResultCode ()
		{
			return resultCode;
		}
		public string GetErrorMessage ()
		{
			return errorMessage;
		}
		public string GetMatchedDn ()
		{
			return matchedDn;
		}
		public int GetDerefAliases ()
		{
			return derefAliases;
		}
		public void SetDerefAliases (int value)
		{
			derefAliases = value;
		}
		public bool GetReturnValues ()
		{
			return returnValues;
		}
		public void SetReturnValues (bool value)
		{
			returnValues = value;
		}
		public int GetSearchScope ()
		{
			return searchScope;
		}
		public void SetSearchScope (int scope)
		{
			searchScope = scope;
		}
		public int GetSearchSizeLimit ()
		{
			return sizeLimit;
		}
		public void SetSearchSizeLimit (int limit)
		{
			sizeLimit = limit;
		}
		public int GetTimeLimit ()
		{
			return timeLimit;
		}
		public void SetTimeLimit (int limit)
		{
			timeLimit = limit;
		}
		public string GetServerName ()
		{
			return GetRemoteHost ();
		}
		public void SetServerName (string host)
		{
			SetRemoteHost (host);
		}
		public int GetServerPort ()
		{
			return GetRemotePort ();
		}
		public void SetServerPort (int port)
		{
			SetRemotePort (port);
		}
		/// <summary>
		/// Reads tokens in pairs: an OID text, converted with StringHelper.FromHexString, followed
		/// by an encoded value decoded through AuthEncodingStream. A final OID without a value gets
		/// empty bytes. Both lists are emptied first, so the text replaces any earlier controls.
		/// </summary>
		public void ParseControls (string text, ObjectList oids, ObjectList values)
		{
			PathQuery ad = new PathQuery (text);
			AuthEncodingStream ae = new AuthEncodingStream (null, SyncLock);
			ae.SetMode (8);
			oids.SetCount (0);
			values.SetCount (0);
			while (ad.HasMoreTokens ()) {
				string af = ad.NextToken ();
				byte[] ag = SecurityProvider.EmptyBytes;
				if (ad.HasMoreTokens ()) {
					ae.LoadEncoded (StringHelper.FromHexString (ad.NextToken ()));
					ae.Encode (1);
					ag = ae.GetDecoded ();
				}
				oids.AddItem ((object)StringHelper.FromHexString (af));
				values.AddItem ((object)ag);
			}
		}
		/// <summary>
		/// Writes each control as its OID text, a space, and its encoded value, or "-" for an empty
		/// value.
		/// </summary>
		public string FormatControls (ObjectList oids, ObjectList values)
		{
			TextBuffer2 ac = new TextBuffer2 ();
			AuthEncodingStream ad = new AuthEncodingStream (null, SyncLock);
			ad.SetMode (8);
			for (int ae = 0; ae < oids.GetCount(); ae++) {
				ad.SetInput ((byte[])values.Get (ae));
				ad.Encode (2);
				ac.AppendText (StringHelper.ToText ((byte[])oids.Get (ae)));
				ac.AppendChar (' ');
				byte[] af = ad.GetEncoded ();
				string ag = ((af.Length != 0)) ? StringHelper.ToText (af) : "-";
				ac.AppendText (ag);
			}
			return ac.ToText ();
		}
		public string GetSortControls ()
		{
			return sortAttributes;
		}
		/// <summary>
		/// Builds the sort control from keys split by PathQuery. A leading '-' requests reverse
		/// order and "/rule" names a matching rule, so "-cn/rule1" gives attribute cn, rule rule1,
		/// reverse true. An empty key string leaves the control empty, so no sort control is sent.
		/// </summary>
		public void SetSortAttributes (string sortKeys)
		{
			sortControl = new BerCodec ();
			sortAttributes = StringHelper.NormalizePath (sortKeys);
			if (sortAttributes.Length == 0) {
				return;
			}
			PathQuery ab = new PathQuery (StringHelper.NormalizePath (sortAttributes));
			BerCodec ac = new BerCodec ();
			while (ab.HasMoreTokens ()) {
				string ad = null;
				string ae = ab.NextToken ();
				bool af = ae.StartsWith ("-", StringComparison.Ordinal);
				if (af) {
					ae = StringHelper.Substring (ae, 1);
				}
				int ag = ae.IndexOf ("/", StringComparison.Ordinal);
				if (ag != -1) {
					ad = StringHelper.Substring (ae, ag + 1);
					ae = StringHelper.Substring (ae, 0, ag);
				}
				BerCodec ah = new BerCodec ();
				ah.WriteOctetString (ByteEncoding.GetBytes (ae));
				if (ad != null) {
					ah.WriteTaggedBytes (ByteEncoding.GetBytes (ad), ContextTag0);
				}
				ah.WriteBoolWithTag (af, ContextTag1);
				ah.SetSequenceTag ();
				ac.WriteBuffer (ah);
			}
			ac.SetSequenceTag ();
			sortControl.WriteOctetString (SortRequestOid);
			sortControl.WriteBool (false);
			sortControl.WriteOctetString (ac.GetEncodedBytes ());
			sortControl.SetSequenceTag ();
		}
		/// <summary>
		/// Rebuilds the paging control from pageSize and the current pageCookie; a page size of 0
		/// leaves it empty, which turns paging off.
		/// </summary>
		internal void BuildPagingControl ()
		{
			pagingControl = new BerCodec ();
			if (pageSize == 0) {
				return;
			}
			BerCodec aa = new BerCodec ();
			aa.WriteInteger (pageSize);
			aa.WriteOctetString (pageCookie);
			aa.SetSequenceTag ();
			pagingControl.WriteOctetString (PagedResultsOid);
			pagingControl.WriteBool (false);
			pagingControl.WriteOctetString (aa.GetEncodedBytes ());
			pagingControl.SetSequenceTag ();
		}
		public int GetPageSize ()
		{
			return pageSize;
		}
		/// <summary>
		/// Also clears the cookie, so the next search starts at the first page.
		/// </summary>
		public void SetPageSize (int size)
		{
			pageSize = size;
			pageCookie = SecurityProvider.EmptyBytes;
			BuildPagingControl ();
		}
		/// <summary>
		/// Fallback text used when a response has no diagnostic message; unlisted codes give an
		/// empty string. Its list differs from ResultCodeName's: it has 35 but not 10 to 14 or 71.
		/// </summary>
		internal static string ResultMessageText (int code)
		{
			switch (code) {
			case 0:
				return "[ok]";
			case 1:
				return "[operations error]";
			case 2:
				return "[protocol error]";
			case 3:
				return "[time limit exceeded]";
			case 4:
				return "[size limit exceeded]";
			case 5:
				return "[false]";
			case 6:
				return "[true]";
			case 7:
				return "[auth method not supported]";
			case 8:
				return "[strong auth required]";
			case 16:
				return "[no such attribute]";
			case 17:
				return "[undefined attribute type]";
			case 18:
				return "[inappropriate matching]";
			case 19:
				return "[constraint violation]";
			case 20:
				return "[attribute or value exists]";
			case 21:
				return "[invalid attribute syntax]";
			case 32:
				return "[no such object]";
			case 33:
				return "[alias problem]";
			case 34:
				return "[invalid dn syntax]";
			case 35:
				return "[is leaf]";
			case 36:
				return "[alias dereferencing problem]";
			case 48:
				return "[inappropriate authentication]";
			case 49:
				return "[invalid credentials]";
			case 50:
				return "[insufficient access rights]";
			case 51:
				return "[busy]";
			case 52:
				return "[unavailable]";
			case 53:
				return "[unwilling to perform]";
			case 54:
				return "[loop detect]";
			case 64:
				return "[naming violation]";
			case 65:
				return "[object class violation]";
			case 66:
				return "[not allowed on non leaf]";
			case 67:
				return "[not allowed on rdn]";
			case 68:
				return "[entry already exists]";
			case 69:
				return "[object class mods prohibited]";
			case 80:
				return "[other]";
			}
			return "";
		}
		/// <summary>
		/// Reads controls in order until ReadNestedAt fails. For each, index 0 is the OID. An
		/// element with pending tag 1 at index 1 is passed over, so the value comes from the next
		/// index, and a missing value gives empty bytes. The paged-results control stores its
		/// cookie in pageCookie and, while paging is on, is kept out of the response lists.
		/// </summary>
		internal void ParseResponseControls (BerCodec controls)
		{
			BerCodec ab;
			BerCodec ac = null;
			byte[] ad, ae;
			int af = 0;
			while(true) {
				try {
					ab = controls.ReadNestedAt (af);
					ad = ab.ReadBytesAt (0);
					int ag = 1;
					try {
						ac = ab.ReadNestedAt (ag);
					} catch (PgpException) {
					}
					if (ac != null && ac.GetPendingTag () == 1) {
						try {
							ac = ab.ReadNestedAt (ag=ag+1);
						} catch (PgpException) {
						}
					}
					ae = ac != null ? ab.ReadBytesAt (ag) : SecurityProvider.EmptyBytes;
				} catch (PgpException) {
					break;
				}
				try {
					if (ByteBuffer2.AreEqual (ad, PagedResultsOid)) {
						ac.KeepContentOnly ();
						pageCookie = ac.ReadBytesAt (1);
						if (pagingControl.GetPendingTag () != 0) {
							af++;
							continue;
						}
					}
					responseControlOids.AddItem ((object)ad);
					responseControlValues.AddItem ((object)ae);
				} catch (PgpException) {
				}
				af++;
			}
		}
		/// <summary>
		/// Replaces referrals with the URLs read in order until ReadBytesAt fails. For a search
		/// reference, each URL also fires a reference event, plus a search-entry event when
		/// fireReferenceEntries is set.
		/// </summary>
		private void ParseReferrals (int tag, BerCodec urls, int id)
		{
			try {
				referrals.Clear ();
				int ad = 0;
				while (true) {
					string ae = DecodeText (urls.ReadBytesAt (ad));
					referrals.Add ((object)new TextValue (ae));
					if (tag == TagSearchReference) {
						FireSearchReference (id, ae);
						if (fireReferenceEntries) {
							FireSearchEntry (id, ae);
						}
					}
					ad++;
				}
			} catch (PgpException) {
			}
		}
		/// <summary>
		/// An attribute with a text source is first encoded with this connection's text encoding
		/// and stored as its raw bytes. raw true returns those raw bytes; false returns
		/// GetValueBytes.
		/// </summary>
		public byte[] GetAttributeBytes (DirectoryAttribute attribute, bool raw)
		{
			if (attribute.GetStringSource () != null) {
				byte[] ac = EncodeText (attribute.GetStringSource ());
				attribute.SetRawBytes (ac);
				attribute.SetContext (this);
			}
			if (!raw) {
				return attribute.GetValueBytes ();
			} else {
				return attribute.GetRawBytes ();
			}
		}
		public string DecodeText (byte[] data)
		{
			if (protocolVersion >= 3) {
				return StringHelper.DecodeUtf8 (data);
			} else {
				return StringHelper.GetString (data);
			}
		}
		public byte[] EncodeText (string text)
		{
			if (protocolVersion >= 3) {
				return StringHelper.ToByteArray (text);
			} else {
				return StringHelper.GetBytes (text);
			}
		}
		public bool IsFriendlyGuid ()
		{
			return friendlyGuid;
		}
		public void SetFriendlyGuid (bool value)
		{
			friendlyGuid = value;
		}
		public bool IsFriendlySid ()
		{
			return friendlySid;
		}
		public void SetFriendlySid (bool value)
		{
			friendlySid = value;
		}
		/// <summary>
		/// Appends incoming bytes and handles each complete message: it labels the trace, parses
		/// the response into the result fields, fires events, and enables State2 to release the
		/// waiting sender. Parsing stops while sending is disabled, leaving the rest buffered for
		/// SetSendEnabled. A PgpException ends the pass and is reported, and consumed bytes are
		/// then trimmed.
		/// </summary>
		public override void OnDataReceived (byte[] bytes, bool endOfLine)
		{
			receiveBuffer.AppendData (bytes);
			try {
				while (receiveBuffer.HasMoreElements ()) {
					if (!GetSendEnabled ()) {
						return;
					}
					BerCodec ac = receiveBuffer.ReadNextChild ();
					int af = ac.ReadIntegerAt (0);
					if (ignoreUnidentifiedPackets && State2 != null) {
						if (State2.GetIndex () != af || State2.IsEnabled ()) {
							return;
						}
					}
					BerCodec ae = ac.ReadNestedAt (1);
					int ag = ae.GetPendingTag ();
					TextBuffer ah = new TextBuffer ();
					// This first switch only names the response in the trace; request tags get no
					// label.
					switch (ag) {
					case 97:
						TraceOperation ("bindResponse", af, ah);
						break;
					case 103:
						TraceOperation ("modifyResponse", af, ah);
						break;
					case 105:
						TraceOperation ("addResponse", af, ah);
						break;
					case 107:
						TraceOperation ("delResponse", af, ah);
						break;
					case 109:
						TraceOperation ("modifyRDNResponse", af, ah);
						break;
					case 111:
						TraceOperation ("compareDNResponse", af, ah);
						break;
					case LdapConnection.TagSearchDone:
						TraceOperation ("searchResDone", af, ah);
						break;
					case 115:
						TraceOperation ("searchResRef", af, ah);
						break;
					case 100:
						TraceOperation ("searchResEntry", af, ah);
						break;
					case 120:
						TraceOperation ("extendedResp", af, ah);
						break;
					case 98:
					case 99:
					case 102:
					case 104:
					case 106:
					case 108:
					case 110:
						break;
					}
					string ai, aj;
					byte[] al;
					switch (ag) {
					case 97:
					case LdapConnection.TagSearchDone:
					case 103:
					case 105:
					case 107:
					case 109:
					case 111:
						// LDAPResult fields are read in order: code, matched DN, diagnostic text.
						// An empty diagnostic is replaced by ResultMessageText.
						resultCode = ae.ReadIntegerAt (0);
						TraceField (ResultCodeName (resultCode), null, ah);
						matchedDn = DecodeText (ae.ReadBytesAt (1));
						TraceField (null, matchedDn, ah);
						errorMessage = DecodeText (ae.ReadBytesAt (2));
						if (errorMessage.Length == 0) {
							errorMessage = ResultMessageText (resultCode);
						} else {
							TraceField ("desc", errorMessage, ah);
						}
						// saslBindInProgress keeps the server's token for PrepareSaslToken and
						// releases the waiter, so PerformAction's bind loop can send the next
						// round.
						if (resultCode == ResultSaslBindInProgress) { // saslBindInProgress
							saslToken = ae.ReadBytesAt (3);
							TraceField ("saslToken", FormatBytes (saslToken), ah);
							if (State2 != null) {
								State2.SetEnabled (true);
							}
						} else {
							// A missing referral element is ignored.
							try {
								ParseReferrals (TagSearchDone, ae.ReadNestedAt (3), af);
							} catch (Exception) {
							}
							// Search done is finished in the third switch, because whether it
							// releases the waiter depends on paging.
							if (ag != TagSearchDone) {
								FireOperationResult (af, matchedDn, resultCode, errorMessage);
								referrals = new ObjectList ();
								if (State2 != null) {
									State2.SetEnabled (true);
								}
							}
						}
						break;
					case 115:
						ParseReferrals (TagSearchReference, ae, af);
						break;
					// A search entry replaces attributes and is routed by currentAction. Listing
					// actions fire their own events; a plain search fires FireSearchEntry unless
					// SearchUserGroups is running.
					case 100:
						matchedDn = DecodeText (ae.ReadBytesAt (0));
						TraceField (null, matchedDn, ah);
						BerCodec ad = ae.ReadNestedAt (1);
						ParseAttributes (ad);
						if (currentAction == ActionListGroups) {
							FireGroupListed (GetAttributeValue ("name"), GetAttributeValue ("description"), GetAttributeValue ("distinguishedName"));
						} else if (currentAction == ActionListGroupMembers) {
							FireUserListed (GetAttributeValue ("name"), GetAttributeValue ("description"), GetAttributeValue ("lastLogon"), GetAttributeValue ("memberOf"), GetAttributeValue ("distinguishedName"));
						} else if (currentAction == ActionListComputers) {
							ai = GetAttributeValue ("logonCount");
							// An absent logonCount counts as 0.
							aj = ((ai.Length == 0)) ? "0" : ai;
							int ak = int.Parse (aj);
							FireComputerListed (GetAttributeValue ("name"), GetAttributeValue ("operatingSystem"), GetAttributeValue ("lastLogon"), ak, GetAttributeValue ("distinguishedName"));
						} else if (!listingUserGroups) {
							FireSearchEntry (af, matchedDn);
						}
						break;
					case 120:
						resultCode = ae.ReadIntegerAt (0);
						TraceField (ResultCodeName (resultCode), null, ah);
						matchedDn = DecodeText (ae.ReadBytesAt (1));
						TraceField (null, matchedDn, ah);
						errorMessage = DecodeText (ae.ReadBytesAt (2));
						if (errorMessage.Length == 0) {
							errorMessage = ResultMessageText (resultCode);
						} else {
							TraceField ("desc", errorMessage, ah);
						}
						try {
							extendedName = ae.ReadBytesAt (3);
						} catch (PgpException) {
							extendedName = SecurityProvider.EmptyBytes;
						}
						try {
							extendedValue = ae.ReadBytesAt (4);
						} catch (PgpException) {
							extendedValue = SecurityProvider.EmptyBytes;
						}
						// During StartTLS, a response naming another OID, or one carrying a
						// non-zero code, sets the last error. Success starts TLS and moves
						// sslState to 2, which ends the wait in EndReceive. The extended fields
						// are then cleared so the exchange is not reported as an extended
						// response.
						if (sslState == 1) {
							if (extendedName.Length != 0 && !ByteBuffer2.AreEqual (extendedName, StartTlsOid)) {
								SetLastException (new PgpException (336, "Protocol error."));
							} else if (resultCode != 0) {
								aj = "Cannot establish secure connection. Server error code [" + resultCode.ToString () + "]";
								SetLastException (new PgpException (336, aj));
							} else {
								StartSslDefault ();
								sslState = 2;
							}
							al = SecurityProvider.EmptyBytes;
							extendedValue = al;
							extendedName = al;
						} else {
							FireExtendedResponse (af, matchedDn, resultCode, errorMessage, ByteEncoding.Decode (extendedName), extendedValue);
						}
						if (State2 != null) {
							State2.SetEnabled (true);
						}
						break;
					// Any other tag sets resultCode to 336 and reports a protocol error.
					default:
						resultCode = 336;
						errorMessage = "unknown response type: " + ae.GetPendingTag ().ToString () + ".";
						TraceField (errorMessage, null, ah);
						SetLastException (new PgpException (336, "LDAP protocol error. " + errorMessage));
						ReportError (LastError);
						break;
					}
					switch (ag) {
					case 97:
					case 103:
					case 105:
					case 107:
					case 109:
					case 111:
						try {
							ParseResponseControls (ac.ReadNestedAt (2));
						} catch (PgpException) {
						}
						break;
					case LdapConnection.TagSearchDone:
						// Cleared before the controls are read, so a response without a
						// paged-results control ends the search.
						pageCookie = SecurityProvider.EmptyBytes;
						try {
							ParseResponseControls (ac.ReadNestedAt (2));
						} catch (PgpException) {
						}
						// A cookie means more pages, and the sink may cancel through the flag
						// array. If paging is on and not cancelled, the next page is requested
						// with the new cookie and no wait state, so the original waiter stays
						// blocked. With three pages, this runs three times and releases only after
						// the third.
						if (pageCookie.Length != 0) {
							TraceField ("pageCookie", FormatBytes (pageCookie), ah);
							bool[] an = new bool[1];
							FireSearchPage (af, matchedDn, resultCode, errorMessage, an);
							if (pagingControl.GetPendingTag () != 0 && !an [0]) {
								BuildPagingControl ();
								try {
									pagingContinuation = true;
									BuildAndSendRequest (ActionSearch, null);
								} finally {
									pagingContinuation = false;
								}
							} else {
								if (State2 != null) {
									State2.SetEnabled (true);
								}
							}
						} else {
							// With no cookie, the handler reports completion, resets the paging
							// control to request a first page again, clears referrals and releases
							// the waiter.
							FireSearchComplete (af, matchedDn, resultCode, errorMessage);
							BuildPagingControl ();
							referrals = new ObjectList ();
							if (State2 != null) {
								State2.SetEnabled (true);
							}
						}
						break;
					case 102:
					case 104:
					case 106:
					case 108:
					case 110:
						break;
					}
					// Incoming packets are always traced with their full hex dump.
					FirePacketTrace (1, ah.GetText (), HexDump (ac.data));
				}
			} catch (PgpException ao) {
				ReportError (ao);
			}
			receiveBuffer.TrimConsumed ();
		}
		/// <summary>
		/// This and the following event methods forward to the IItemRelay sink when one is set, and
		/// do nothing otherwise.
		/// </summary>
		public override void OnConnectionStateChanged (int code, string description)
		{
			if (eventSink != null) {
				eventSink.OnError (code, description);
			}
		}
		public override void OnConnectionMessage (string message, int code, string description, string extra)
		{
			if (eventSink != null) {
				eventSink.OnWarning (message, code, description);
			}
		}
		public override void OnDisconnectionComplete (int code, string description)
		{
			if (eventSink != null) {
				eventSink.OnInfo (code, description);
			}
		}
		public override void WriteTokenCode (int code, string message)
		{
			if (eventSink != null) {
				eventSink.OnDebug (code, message);
			}
		}
		public void FireOperationResult (int id, string matched, int code, string description)
		{
			if (eventSink != null) {
				eventSink.OnWarningDetail (id, matched, code, description);
			}
		}
		/// <summary>
		/// Search entries go to the sink's OnBind, and search references, below, go to OnUnbind.
		/// </summary>
		public void FireSearchEntry (int id, string entryDn)
		{
			if (eventSink != null) {
				eventSink.OnBind (id, entryDn);
			}
		}
		public void FireSearchReference (int id, string referral)
		{
			if (eventSink != null) {
				eventSink.OnUnbind (id, referral);
			}
		}
		public void FireSearchComplete (int id, string matched, int code, string description)
		{
			if (eventSink != null) {
				eventSink.OnMessageDetail (id, matched, code, description);
			}
		}
		/// <summary>
		/// The sink sets cancel[0] to stop requesting further pages.
		/// </summary>
		public void FireSearchPage (int id, string matched, int code, string description, bool[] cancel)
		{
			if (eventSink != null) {
				eventSink.OnResult (id, matched, code, description, cancel);
			}
		}
		public void FireExtendedResponse (int id, string matched, int code, string description, string responseName, byte[] responseValue)
		{
			if (eventSink != null) {
				eventSink.OnBinaryResponse (id, matched, code, description, responseName, responseValue);
			}
		}
		public void FirePacketTrace (int direction, string summary, string dump)
		{
			if (eventSink != null) {
				eventSink.OnResponse (direction, summary, dump);
			}
		}
		public void FireGroupListed (string groupName, string description, string groupDn)
		{
			if (eventSink != null) {
				eventSink.OnMessage (groupName, description, groupDn);
			}
		}
		public void FireUserListed (string userName, string description, string lastLogon, string memberOf, string userDn)
		{
			if (eventSink != null) {
				eventSink.OnCertificate (userName, description, lastLogon, memberOf, userDn);
			}
		}
		public void FireComputerListed (string computerName, string operatingSystem, string lastLogon, int logonCount, string computerDn)
		{
			if (eventSink != null) {
				eventSink.OnSearchEntry (computerName, operatingSystem, lastLogon, logonCount, computerDn);
			}
		}
		/// <summary>
		/// OIDs of the paged-results control, the server-side sort control and the StartTLS
		/// extended operation, each converted once with StringHelper.FromHexString.
		/// </summary>
		private static byte[] PagedResultsOid = StringHelper.FromHexString ("1.2.840.113556.1.4.319");
		private static byte[] SortRequestOid = StringHelper.FromHexString ("1.2.840.113556.1.4.473");
		private static byte[] StartTlsOid = StringHelper.FromHexString ("1.3.6.1.4.1.1466.20037");
		}
}
