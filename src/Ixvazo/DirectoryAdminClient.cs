/*
 * Provides directory and site administration over SOAP-style calls, plus a helper client that
 * passes its logging and recorded traffic to an owning client. Every DirectoryAdminClient request
 * follows the same order: base.IsPlatformSecurityEnabled, then BuildSoapAction (or
 * BuildSoapHeaders for site calls) with a fresh response buffer, then
 * SetXmlResponse/AddXmlParameter for the parameters, then base.ParseLong with the text of
 * UserGroupServicePath or AdminServicePath. Batch methods walk the shared groups, roles or users
 * lists and send one request per entry. Loading methods clear one of those lists, read the reply
 * through SelectPath, GetNodeIndex and SetServerCaKey, refill the list and report each entry to an
 * optional listener. SiteRequestOptions is a settable option record with a clone that copies its
 * text buffers, and StringPairList keeps two parallel value stacks as indexed pairs.
 */
using System;

namespace Ixvazo {
    /// <summary>
    /// An HTTP client that takes its settings from an owning SharePointClient2. It sends its log
    /// calls and recorded traffic back to that owner, so the owner's log and recording also cover
    /// the requests made here.
    /// </summary>
    internal sealed class OutputRedirector : HttpRequestClient {
        /// <summary>
        /// The owner is set once in the constructor and used by every forwarding override.
        /// ForwardLimit and ForwardCount check it for null, but the other overrides do not.
        /// </summary>
        private SharePointClient2 client;
        //Initializing class instance
        public OutputRedirector(SharePointClient2 owner, object output) : base(null, output) {
            client = owner;
            // The HTTP proxy (shared object) and the firewall settings (cloned) are both copied.
            SetProxySettings(client.GetProxySettings2());
            SetProxySettings(client.GetProxySettings());
            // The record file is read through a cast to ExpectSession, so an owner that is not an
            // ExpectSession makes this constructor throw InvalidCastException.
            SetRecordFile(((ExpectSession)client).GetRecordFile());
            SetFollowRedirects(client.GetFollowRedirects());
            // Only whether a recording buffer exists is mirrored: a non-null owner buffer gives
            // this client a new, empty ByteBuffer2 and not the owner's contents.
            RecordingBuffer = client.RecordingBuffer != null ? new ByteBuffer2() : null;
            SetUserAgent(client.GetUserAgent());
            SetLogLevel(client.GetLogLevel());
            SetTimeoutSeconds(client.GetTimeoutSeconds());
            // The owner's current GuiAvailable value is read and fed back as a "name=value"
            // setting. For example, an owner returning "true" produces "GuiAvailable=true" here.
            ApplyConfig("GuiAvailable=" + client.ApplyConfig("GuiAvailable"));
        }
        /// <summary>
        /// Write log entry.
        /// </summary>
        /// <param name = "message">Log message.</param>
        public override void ForwardMessage(string message) {
            // Log text is not written locally; it goes to the owner unchanged, so both clients
            // share one log.
            client.ForwardMessage(message);
        }
        /// <summary>
        /// Write log entry.
        /// </summary>
        public override void ForwardBlob(byte[] data, string first, string second, string third, bool[] options) {
            // All five arguments are passed through unchanged, so the owner decides how the blob
            // is logged.
            client.ForwardBlob(data, first, second, third, options);
        }
        /// <summary>
        /// The traffic of this client goes into the owner's memory recording (RecordToString), so
        /// it is logged only while the owner records.
        /// </summary>
        public override void ForwardLimit(int mode) {
            if (client == null || client.RecordingBuffer == null) {
                return;
            }

            // The separator is a CRLF, a row of equals signs and another CRLF. It is turned into
            // bytes once per call, before the mode check.
            string msg = "\r\n==============================================================\r\n";
            byte[] bytes = StringHelper.GetBytes(msg);

            // At the start of the request (mode 0) or of the response (mode 1), a separator is
            // written when the recording already holds something. Other modes write nothing.
            if ((mode == 0 || mode == 1) && client.RecordingBuffer.GetLength() > 0) {
                client.WriteRecordedData(bytes);
            }
        }
        /// <summary>
        /// Writes the bytes of a finished message into the owner's recording, and does nothing
        /// while the owner has no recording buffer. Mode 0 stands for the request; any other value
        /// is treated as the response.
        /// </summary>
        public override void ForwardCount(int mode) {
            if (client == null || client.RecordingBuffer == null) {
                return;
            }

            switch (mode) {
                // At the end of the request its header text is recorded; any other mode records
                // the response bytes.
                case 0: {
                    // SentHeaderBytes holds the request header text of this client, so only
                    // headers, not a request body, are recorded for mode 0.
                    client.WriteRecordedData(SentHeaderBytes);
                    break;
                }
                default: {
                    // GetResponseBytes supplies the response as bytes; any mode other than 0 ends
                    // up here.
                    client.WriteRecordedData(GetResponseBytes());
                    break;
                }
            }
        }

        /// <summary>
        /// Only the message is recorded (when the owner records), followed by CRLF. The index and
        /// data are not used.
        /// </summary>
        public override void ForwardTriple(int index, string message, string data) {
            // The message is converted with the same StringHelper.GetBytes used for the separator,
            // so both share one encoding in the recording.
            client.WriteRecordedData(StringHelper.GetBytes(message + "\r\n"));
        }

        protected internal override void ResetTransferState() {
            // The proxy host and user are saved before the base reset and written back
            // afterwards, so a reset clears the transfer state but keeps these two proxy settings.
            ProxySettings proxy = GetProxySettings2();
            string first = proxy.GetHost();
            string second = proxy.GetUserName();
            base.ResetTransferState();
            proxy.SetHost(first);
            proxy.SetUserName(second);
        }
    }
    /// <summary>
    /// A client for user, group, role and site administration. It keeps three entity lists that are
    /// filled by the loading methods and read by the batch methods. Because this class declares its
    /// own IsPlatformSecurityEnabled, ParseLong, ThrowPendingErrors and GetLength, each inherited
    /// call is written with base. so that it reaches the inherited member and not the member
    /// declared here.
    /// </summary>
    internal sealed class DirectoryAdminClient : SharePointClient2 {

        /// <summary>
        /// The four user-loading operation names. GetSynchronizeEvents picks one of them and also
        /// uses it as a segment of the reply path, so each must match the element name in the
        /// reply.
        /// </summary>
        private const string UsersFromGroupMethod = "GetUserCollectionFromGroup";
        private const string UsersFromRoleMethod = "GetUserCollectionFromRole";
        private const string UsersFromSiteMethod = "GetUserCollectionFromSite";
        private const string UsersFromWebMethod = "GetUserCollectionFromWeb";

        /// <summary>
        /// Holds the fields of the site to create, as read by GetLastError. It stays null until
        /// SetSiteInfo is called, and GetLastError reads it without a null check.
        /// </summary>
        private ColumnDefinition site;
        /// <summary>
        /// A value of 0 selects the "Site" variants of remove-user, load-groups and load-users; any
        /// other value selects the "Web" variants.
        /// </summary>
        private int siteType;
        /// <summary>
        /// Set only when the owner passed to the constructor implements IProgressNotifier. While it
        /// is null, the Notify methods and WriteTokenCode drop their events.
        /// </summary>
        internal IProgressNotifier listener;

        /// <summary>
        /// Holds RequestContext entries. GetSyncLock, HasChildPath and GetResponseLogLength send
        /// one request per entry; ThrowPendingErrors and HasPath clear the list and refill it.
        /// </summary>
        private ObjectList groups = new ObjectList();
        /// <summary>
        /// Holds PermissionMask entries. GetCharsetModeValue and OpenRecordFile send them;
        /// GetPostDataAfterNegotiate, GetLength(string) and LoadRolesForGroup clear the list and
        /// refill it.
        /// </summary>
        private ObjectList roles = new ObjectList();
        /// <summary>
        /// Holds ListSnapshot entries. SetTerminalModes, SetUserName2 and EnsureSpOnlineCookies
        /// send them; GetSynchronizeEvents clears the list and refills it.
        /// </summary>
        private ObjectList users = new ObjectList();
        /// <summary>
        /// Used as the WebTemplate only when the site position is 12. While it is empty,
        /// GetLastError throws for that position.
        /// </summary>
        private TextBuffer customWebTemplate = new TextBuffer();
        /// <summary>
        /// Filters set through the UserGroup and UserRole config properties in ApplyConfigProperty.
        /// When both are set, the group filter wins in GetSynchronizeEvents.
        /// </summary>
        private TextBuffer groupFilter = new TextBuffer();
        private TextBuffer roleFilter = new TextBuffer();

        /// <summary>
        /// The administration constructor
        /// </summary>
        public DirectoryAdminClient(object owner, object output)
            : base(owner, output) {
            // The listener is taken from the owner only through this type test; it is never taken
            // from the output argument.
            if (owner is IProgressNotifier) {
                listener = (IProgressNotifier)owner;
            }

            // A PgpException from Reset is swallowed, so construction succeeds even when the reset
            // fails. Any other exception type still propagates.
            try {
                Reset();
            } catch (PgpException) {
            }
        }

        /// <summary>
        /// Return the site type
        /// </summary>
        public int IsPlatformSecurityEnabled() {
            // Despite its name, this returns the stored siteType integer. Calls made with base.
            // inside this class reach the inherited method instead.
            return siteType;
        }

        /// <summary>
        /// Set the site type
        /// </summary>
        /// <param name = "type">The site type</param>
        public void SetSiteMode(int type) {
            siteType = type;
        }

        /// <summary>
        /// Returns the live groups list, not a copy, so entries a caller adds or edits here are
        /// what the batch methods later send.
        /// </summary>
        public ObjectList IsLegacyPlatformSecurity() {
            return groups;
        }

        /// <summary>
        /// Returns the live roles list used by GetCharsetModeValue and OpenRecordFile.
        /// </summary>
        public ObjectList IsWindowsPlatform() {
            return roles;
        }

        /// <summary>
        /// Returns the live users list used by the user batch methods and by the user XML builders.
        /// </summary>
        public ObjectList IsReady() {
            return users;
        }

        public ColumnDefinition GetConfiguration() {
            return site;
        }

        public void SetSiteInfo(ColumnDefinition info) {
            site = info;
        }

        /// <summary>
        /// Sends one AddGroup request per entry in groups. The view name, list name and folder path
        /// of each entry act as owner login, default login and group name. The first failing entry
        /// stops the loop, and requests already sent for earlier entries are not undone.
        /// </summary>
        public void GetSyncLock() {
            TextBuffer response = new TextBuffer();
            TextBuffer check = new TextBuffer();
            int index;

            for (index = 0; index < groups.GetCount(); index++) {
                RequestContext group = (RequestContext)groups.Get(index);
                check.SetText(group.GetViewName());
                // Each required value is checked for zero length before any request is built for
                // that entry, so an invalid entry fails before anything is sent for it.
                if (check.GetLength() == 0) {
                    throw new PgpException(909, "The OwnerLogin provided is invalid.");
                }

                check.SetText(group.GetListName());
                if (check.GetLength() == 0) {
                    throw new PgpException(909, "The DefaultLogin provided is invalid.");
                }

                check.SetText(group.GetFolderPath());
                if (check.GetLength() == 0) {
                    throw new PgpException(909, "The group name provided is invalid.");
                }

                // Every request-building method in this class makes this inherited call before
                // BuildSoapAction or BuildSoapHeaders. Keep that order when adding a new request.
                base.IsPlatformSecurityEnabled();
                BuildSoapAction("AddGroup", "directory/", response);
                SetXmlResponse("groupName", group.GetFolderPath());
                SetXmlResponse("ownerIdentifier", group.GetViewName());
                // A sequence of 0 marks the owner as a user; any other value, negative ones
                // included, marks it as a group.
                SetXmlResponse("ownerType", group.GetSequence() == 0 ? "User" : "Group");
                SetXmlResponse("defaultUserLoginName", group.GetListName());
                SetXmlResponse("description", group.GetListItemId());

                try {
                    // A failure is rethrown with code 909 and the zero-based entry index. For
                    // example, a failure on the third group gives "Index: 2, Error: " followed by
                    // the original message.
                    base.ParseLong(UserGroupServicePath.GetText());
                } catch (PgpException se) {
                    TextBuffer message = new TextBuffer();
                    message.Add("Index: ");
                    message.Append(index);
                    message.Add(", Error: ");
                    message.Add(se.Message);
                    throw new PgpException(909, message.GetText());
                }
            }

            // This is reached only when every entry succeeded, including when the list is empty
            // and no request was sent.
            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Adds every group in groups to the one role named by roleName, with one AddGroupToRole
        /// request per group. Unlike the other batch methods, the wrapped error text comes from
        /// GetErrorMessage rather than Message.
        /// </summary>
        public void HasChildPath(string roleName) {
            TextBuffer response = new TextBuffer();
            int index;

            for (index = 0; index < groups.GetCount(); index++) {
                RequestContext group = (RequestContext)groups.Get(index);
                base.IsPlatformSecurityEnabled();
                BuildSoapAction("AddGroupToRole", "directory/", response);
                SetXmlResponse("roleName", roleName);
                SetXmlResponse("groupName", group.GetFolderPath());

                try {
                    base.ParseLong(UserGroupServicePath.GetText());
                } catch (PgpException se) {
                    TextBuffer message = new TextBuffer();
                    message.Add("Index: ");
                    message.Append(index);
                    message.Add(", Error: ");
                    message.Add(se.GetErrorMessage());
                    throw new PgpException(909, message.GetText());
                }
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Creates one role definition per entry in roles, sending its group name as the role name
        /// and its title as the description.
        /// </summary>
        public void GetCharsetModeValue() {
            TextBuffer response = new TextBuffer();
            int index;

            for (index = 0; index < roles.GetCount(); index++) {
                PermissionMask role = (PermissionMask)roles.Get(index);
                base.IsPlatformSecurityEnabled();
                BuildSoapAction("AddRoleDef", "directory/", response);
                SetXmlResponse("roleName", role.GetGroupName());
                SetXmlResponse("description", role.GetTitle());
                TextBuffer mask = new TextBuffer();
                // The long mask is appended to a TextBuffer and sent as that buffer's text. A mask
                // stored as -1L, as the loaders set it for "FullMask", is therefore sent in that
                // numeric form.
                mask.Append(role.GetMask());
                SetXmlResponse("permissionMask", mask.GetText());

                try {
                    base.ParseLong(UserGroupServicePath.GetText());
                } catch (PgpException se) {
                    TextBuffer message = new TextBuffer();
                    message.Add("Index: ");
                    message.Append(index);
                    message.Add(", Error: ");
                    message.Add(se.Message);
                    throw new PgpException(909, message.GetText());
                }
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Creates the site described by site through the admin service. The request is built with
        /// BuildSoapHeaders rather than BuildSoapAction, and no inherited ThrowPendingErrors call
        /// follows, unlike the batch methods.
        /// </summary>
        public void GetLastError() {
            TextBuffer response = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            BuildSoapHeaders("CreateSite", response);
            // The site fields map to parameters as follows: DefaultValue to Url, Description to
            // Title, and Id to Description; the owner fields follow after the template.
            SetXmlResponse("Url", site.GetDefaultValue());
            SetXmlResponse("Title", site.GetDescription());
            SetXmlResponse("Description", site.GetId());
            // The locale id is fixed, so no caller setting can change it.
            SetXmlResponse("Lcid", "1033");

            // Positions 0 through 11 each choose a fixed template string, and 12 uses
            // customWebTemplate. Any other position adds no WebTemplate parameter at all and the
            // request still proceeds.
            switch (site.GetPosition()) {
                case 0: {
                    SetXmlResponse("WebTemplate", "STS#0");
                    break;
                }

                case 1: {
                    SetXmlResponse("WebTemplate", "STS#1");
                    break;
                }

                case 2: {
                    SetXmlResponse("WebTemplate", "STS#2");
                    break;
                }

                case 3: {
                    SetXmlResponse("WebTemplate", "MPS#0");
                    break;
                }

                case 4: {
                    SetXmlResponse("WebTemplate", "MPS#1");
                    break;
                }

                case 5: {
                    SetXmlResponse("WebTemplate", "MPS#2");
                    break;
                }

                case 6: {
                    SetXmlResponse("WebTemplate", "MPS#3");
                    break;
                }

                case 7: {
                    SetXmlResponse("WebTemplate", "MPS#4");
                    break;
                }

                case 8: {
                    SetXmlResponse("WebTemplate", "BLOG#0");
                    break;
                }

                case 9: {
                    SetXmlResponse("WebTemplate", "WIKI#0");
                    break;
                }

                case 10: {
                    SetXmlResponse("WebTemplate", "SGS#0");
                    break;
                }

                case 11: {
                    SetXmlResponse("WebTemplate", "SGS#1");
                    break;
                }

                case 12: {
                    // The check runs before any WebTemplate is set, so an empty custom template
                    // aborts the request with code 909 and sends nothing.
                    if (customWebTemplate.GetLength() <= 0) {
                        throw new PgpException(909, "If CustomSite is specified, the custom site template must be set using the CustomWebTemplate configuration");
                    }

                    SetXmlResponse("WebTemplate", customWebTemplate.GetText());
                    break;
                }
            }

            // The owner parameters come from FieldType (login), GroupName (name) and DisplayName
            // (email); the portal parameters are always sent empty.
            SetXmlResponse("OwnerLogin", site.GetFieldType());
            SetXmlResponse("OwnerName", site.GetGroupName());
            SetXmlResponse("OwnerEmail", site.GetDisplayName());
            SetXmlResponse("PortalUrl", "");
            SetXmlResponse("PortalName", "");
            base.ParseLong(AdminServicePath.GetText());
        }

        /// <summary>
        /// Adds every entry in users to groupName in a single request. An empty users list still
        /// sends the request, with an empty Users element.
        /// </summary>
        public void SetTerminalModes(string groupName) {
            TextBuffer response = new TextBuffer();
            TextBuffer usersXml = new TextBuffer();
            int index;

            // The user XML is built by plain concatenation inside single-quoted attributes. Values
            // are XML-escaped before they are written.
            usersXml.Add("<Users xmlns=''>");

            for (index = 0; index < users.GetCount(); index++) {
                ListSnapshot user = (ListSnapshot)users.Get(index);
                usersXml.Add("<User Name='");
                // SecurityElement.Escape also replaces the apostrophe, which matters because each
                // attribute here is single-quoted. For example, O'Neil is written as O&apos;Neil.
                usersXml.Add(System.Security.SecurityElement.Escape(user.GetListCreated()));
                usersXml.Add("'  LoginName='");
                usersXml.Add(System.Security.SecurityElement.Escape(user.GetListDescription()));
                usersXml.Add("'  Email='");
                usersXml.Add(System.Security.SecurityElement.Escape(user.GetListName()));
                usersXml.Add("'  Notes='");
                usersXml.Add(System.Security.SecurityElement.Escape(user.GetListModified()));
                usersXml.Add("'/>");
            }

            usersXml.Add("</Users>");

            base.IsPlatformSecurityEnabled();
            BuildSoapAction("AddUserCollectionToGroup", "directory/", response);
            SetXmlResponse("groupName", groupName);
            // The user collection is passed through AddXmlParameter rather than SetXmlResponse,
            // which suggests this parameter is sent as raw XML markup and not as plain text.
            AddXmlParameter("usersInfoXml", usersXml.GetText());
            base.ParseLong(UserGroupServicePath.GetText());
        }

        /// <summary>
        /// Works like SetTerminalModes but targets a role. It builds the same Users markup from the
        /// same four ListSnapshot fields and sends it as AddUserCollectionToRole.
        /// </summary>
        public void SetUserName2(string roleName) {
            TextBuffer response = new TextBuffer();
            TextBuffer usersXml = new TextBuffer();
            int index;

            usersXml.Add("<Users xmlns=''>");

            for (index = 0; index < users.GetCount(); index++) {
                ListSnapshot user = (ListSnapshot)users.Get(index);

                usersXml.Add("<User Name='");
                usersXml.Add(System.Security.SecurityElement.Escape(user.GetListCreated()));
                usersXml.Add("'  LoginName='");
                usersXml.Add(System.Security.SecurityElement.Escape(user.GetListDescription()));
                usersXml.Add("'  Email='");
                usersXml.Add(System.Security.SecurityElement.Escape(user.GetListName()));
                usersXml.Add("'  Notes='");
                usersXml.Add(System.Security.SecurityElement.Escape(user.GetListModified()));
                usersXml.Add("'/>");
            }

            usersXml.Add("</Users>");

            base.IsPlatformSecurityEnabled();
            BuildSoapAction("AddUserCollectionToRole", "directory/", response);
            SetXmlResponse("roleName", roleName);
            AddXmlParameter("usersInfoXml", usersXml.GetText());
            base.ParseLong(UserGroupServicePath.GetText());
        }

        /// <summary>
        /// Removes the named group with one RemoveGroup request; the groups list is not changed.
        /// </summary>
        public void Head(string groupName) {
            TextBuffer response = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            BuildSoapAction("RemoveGroup", "directory/", response);
            SetXmlResponse("groupName", groupName);
            base.ParseLong(UserGroupServicePath.GetText());
        }

        /// <summary>
        /// Removes the named group from the named role; both names are sent as given.
        /// </summary>
        public void AddParameter(string roleName, string groupName) {
            TextBuffer response = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            BuildSoapAction("RemoveGroupFromRole", "directory/", response);
            SetXmlResponse("roleName", roleName);
            SetXmlResponse("groupName", groupName);
            base.ParseLong(UserGroupServicePath.GetText());
        }

        /// <summary>
        /// Removes the named role definition; the roles list is not updated.
        /// </summary>
        public void ParseIntLenient(string roleName) {
            TextBuffer response = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            BuildSoapAction("RemoveRole", "directory/", response);
            SetXmlResponse("roleName", roleName);
            base.ParseLong(UserGroupServicePath.GetText());
        }

        /// <summary>
        /// Deletes the site at url through the admin service, built with BuildSoapHeaders like site
        /// creation.
        /// </summary>
        public void SetMethodName(string url) {
            TextBuffer response = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            BuildSoapHeaders("DeleteSite", response);
            SetXmlResponse("Url", url);
            base.ParseLong(AdminServicePath.GetText());
        }

        /// <summary>
        /// Removes a user by login name. This method hides the inherited ParseLong(string), which
        /// is why every request in this class is sent with base.ParseLong; a call written without
        /// base. would recurse into this method.
        /// </summary>
        public void ParseLong(string userLoginName) {
            TextBuffer response = new TextBuffer();
            // siteType 0 chooses removal from the site; any other value chooses removal from the
            // web.
            String methodName = siteType == 0 ? "RemoveUserFromSite" : "RemoveUserFromWeb";

            base.IsPlatformSecurityEnabled();
            BuildSoapAction(methodName, "directory/", response);
            SetXmlResponse("userLoginName", userLoginName);
            base.ParseLong(UserGroupServicePath.GetText());
        }

        /// <summary>
        /// Removes one user from one group; only the two given names are sent.
        /// </summary>
        public void AddHeader(string groupName, string userLoginName) {
            TextBuffer response = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            BuildSoapAction("RemoveUserFromGroup", "directory/", response);
            SetXmlResponse("groupName", groupName);
            SetXmlResponse("userLoginName", userLoginName);
            base.ParseLong(UserGroupServicePath.GetText());
        }

        /// <summary>
        /// Removes one user from one role; only the two given names are sent.
        /// </summary>
        public void RemoveUserFromRole(string roleName, string userLoginName) {
            TextBuffer response = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            BuildSoapAction("RemoveUserFromRole", "directory/", response);
            SetXmlResponse("roleName", roleName);
            SetXmlResponse("userLoginName", userLoginName);
            base.ParseLong(UserGroupServicePath.GetText());
        }

        /// <summary>
        /// Reloads groups from the site or web group collection and reports each one to the
        /// listener. The list is cleared before the request, so a failed call leaves it empty.
        /// </summary>
        public void ThrowPendingErrors() {
            TextBuffer response = new TextBuffer();
            TextBuffer path = new TextBuffer();
            string methodName = siteType == 0 ? "GetGroupCollectionFromSite" : "GetGroupCollectionFromWeb";
            int index;

            base.IsPlatformSecurityEnabled();
            groups.Clear();
            BuildSoapAction(methodName, "directory/", response);
            base.ParseLong(UserGroupServicePath.GetText());
            // The count path is the response text followed by "/", the method name and "/Groups".
            // For siteType 0 the second entry is later selected as
            // ".../GetGroupCollectionFromSite/Groups/[2]".
            path.SetText(response.GetText());
            path.Add("/");
            path.Add(methodName);
            path.Add("/Groups");
            SelectPath(path.GetText());
            int count = GetNodeIndex();

            for (index = 0; index < count; index++) {
                path.SetText(response.GetText());
                path.Add("/");
                path.Add(methodName);
                path.Add("/Groups/[");
                // The path index is 1-based, so entry 0 of the list is read from "[1]".
                path.Append(index + 1);
                path.Add("]");
                SelectPath(path.GetText());
                RequestContext entry = new RequestContext();
                groups.Add(entry);
                // The new entry is fetched back with GetLast right after being added, so the
                // fields are set on the item that is actually stored in groups.
                RequestContext group = (RequestContext)groups.GetLast();
                group.SetWebUrl(SetServerCaKey("ID"));
                group.SetFolderPath(SetServerCaKey("Name"));
                group.SetListItemId(SetServerCaKey("Description"));
                // The same three values are read again for the listener, which receives
                // description, ID and name in that order plus two empty strings.
                NotifyGroup(SetServerCaKey("Description"), SetServerCaKey("ID"), SetServerCaKey("Name"), "", "");
            }

            // This method is itself named ThrowPendingErrors, so the base. prefix is what keeps
            // the call from recursing.
            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Reloads roles with the site-wide roles and permissions, and reports each role to the
        /// listener. The list is cleared before the request is made.
        /// </summary>
        public void GetPostDataAfterNegotiate() {
            TextBuffer response = new TextBuffer();
            TextBuffer path = new TextBuffer();
            int index;

            base.IsPlatformSecurityEnabled();
            roles.Clear();
            BuildSoapAction("GetRolesAndPermissionsForSite", "directory/", response);
            base.ParseLong(UserGroupServicePath.GetText());
            path.SetText(response.GetText());
            // Unlike the group and user loaders, the role path has no method-name segment. The
            // count path ends in "/Roles/", and each entry is selected as ".../Roles/[n]".
            path.Add("/Roles/");
            SelectPath(path.GetText());
            int count = GetNodeIndex();

            for (index = 0; index < count; index++) {
                path.SetText(response.GetText());
                path.Add("/Roles/[");
                path.Append(index + 1);
                path.Add("]");
                SelectPath(path.GetText());
                PermissionMask entry = new PermissionMask();
                roles.Add(entry);
                PermissionMask role = (PermissionMask)roles.GetLast();
                TextBuffer permissions = new TextBuffer();
                role.SetDescription(SetServerCaKey("ID"));
                role.SetGroupName(SetServerCaKey("Name"));
                role.SetTitle(SetServerCaKey("Description"));
                // The Hidden value is compared without regard to case, so "TRUE" or "true" sets
                // the flag and any other text, including an empty one, clears it.
                role.SetFullControl(CompareIgnoreCase("True", SetServerCaKey("Hidden")) == 0);
                // The Type value is stored as OwnerName, which OpenRecordFile later sends as the
                // new role name whenever it is non-empty.
                role.SetOwnerName(SetServerCaKey("Type"));
                permissions.SetText(SetServerCaKey("BasePermissions"));
                // A BasePermissions value of "FullMask" is stored as -1L; any other text goes
                // through ToLong.
                role.SetMask(permissions.Equal("FullMask") ? -1L : permissions.ToLong());
                NotifyRole(role.GetTitle(), role.IsFullControl(), role.GetDescription(), role.GetGroupName(), role.GetMask(), role.GetUserLogin());
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Reloads users from the method chosen by the filters: a non-empty groupFilter uses the
        /// group method, otherwise a non-empty roleFilter uses the role method, and otherwise
        /// siteType chooses between site and web.
        /// </summary>
        public void GetSynchronizeEvents() {
            TextBuffer response = new TextBuffer();
            TextBuffer path = new TextBuffer();
            string methodName = null;
            int index;

            base.IsPlatformSecurityEnabled();
            users.Clear();

            if (groupFilter.GetLength() > 0) {
                methodName = UsersFromGroupMethod;
                // The filter parameter is set before BuildSoapAction for this request, which is
                // the reverse of the order used by every other method here.
                SetXmlResponse("groupName", groupFilter.GetText());
            } else if (roleFilter.GetLength() > 0) {
                methodName = UsersFromRoleMethod;
                SetXmlResponse("roleName", roleFilter.GetText());
            } else {
                methodName = siteType == 0 ? UsersFromSiteMethod : UsersFromWebMethod;
            }

            BuildSoapAction(methodName, "directory/", response);
            base.ParseLong(UserGroupServicePath.GetText());
            path.SetText(response.GetText());
            path.Add("/");
            path.Add(methodName);
            // The chosen method name is also a segment of the reply path, for example
            // ".../GetUserCollectionFromGroup/Users/[1]" for the first user under a group filter.
            path.Add("/Users");
            SelectPath(path.GetText());
            int count = GetNodeIndex();

            for (index = 0; index < count; index++) {
                path.SetText(response.GetText());
                path.Add("/");
                path.Add(methodName);
                path.Add("/Users/[");
                path.Append(index + 1);
                path.Add("]");
                SelectPath(path.GetText());
                ListSnapshot entry = new ListSnapshot();
                users.Add(entry);
                ListSnapshot user = (ListSnapshot)users.GetLast();
                user.SetListTitle(SetServerCaKey("ID"));
                user.SetListViewUrl(SetServerCaKey("Sid"));
                // The reply fields map to ListSnapshot as follows: Name to ListCreated, LoginName
                // to ListDescription, Email to ListName, Notes to ListModified. The user XML
                // builders and EnsureSpOnlineCookies read the same mapping back.
                user.SetListCreated(SetServerCaKey("Name"));
                user.SetListDescription(SetServerCaKey("LoginName"));
                user.SetListName(SetServerCaKey("Email"));
                user.SetListModified(SetServerCaKey("Notes"));
                // IsSiteAdmin and IsDomainGroup are matched against "True" ignoring case, and are
                // stored through SetPrimaryKey and SetReadOnly.
                user.SetPrimaryKey(CompareIgnoreCase("True", SetServerCaKey("IsSiteAdmin")) == 0);
                user.SetReadOnly(CompareIgnoreCase("True", SetServerCaKey("IsDomainGroup")) == 0);
                NotifyUser(user.GetListName(), user.GetListTitle(), user.IsReadOnly(), user.IsPrimaryKey(), user.GetListDescription(), user.GetListCreated(), user.GetListModified(), user.GetListViewUrl());
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Sends one UpdateGroupInfo request per entry in groups, using the current folder path as
        /// the old name.
        /// </summary>
        public void GetResponseLogLength() {
            TextBuffer response = new TextBuffer();
            int index;

            for (index = 0; index < groups.GetCount(); index++) {
                RequestContext group = (RequestContext)groups.Get(index);
                base.IsPlatformSecurityEnabled();
                BuildSoapAction("UpdateGroupInfo", "directory/", response);
                SetXmlResponse("oldGroupName", group.GetFolderPath());
                // base.GetLength is needed because this class declares its own void
                // GetLength(string). For example, folder path "A" with an empty query text sends
                // "A" as the new name, so only the owner and description change.
                SetXmlResponse("groupName", base.GetLength(group.GetQueryText()) == 0 ? group.GetFolderPath() : group.GetQueryText());
                SetXmlResponse("ownerIdentifier", group.GetViewName());
                SetXmlResponse("ownerType", group.GetSequence() == 0 ? "User" : "Group");
                SetXmlResponse("description", group.GetListItemId());

                try {
                    base.ParseLong(UserGroupServicePath.GetText());
                } catch (PgpException se) {
                    TextBuffer message = new TextBuffer();
                    message.Add("Index: ");
                    message.Append(index);
                    message.Add(", Error: ");
                    message.Add(se.Message);
                    throw new PgpException(909, message.GetText());
                }
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Sends one UpdateRoleDefInfo request per entry in roles. OwnerName, when non-empty,
        /// becomes the new role name; otherwise the name stays the same.
        /// </summary>
        public void OpenRecordFile() {
            TextBuffer response = new TextBuffer();
            int index;

            for (index = 0; index < roles.GetCount(); index++) {
                PermissionMask role = (PermissionMask)roles.Get(index);
                base.IsPlatformSecurityEnabled();
                BuildSoapAction("UpdateRoleDefInfo", "directory/", response);
                SetXmlResponse("oldRoleName", role.GetGroupName());
                SetXmlResponse("roleName", base.GetLength(role.GetOwnerName()) == 0 ? role.GetGroupName() : role.GetOwnerName());
                SetXmlResponse("description", role.GetTitle());
                TextBuffer mask = new TextBuffer();
                mask.Append(role.GetMask());
                SetXmlResponse("permissionMask", mask.GetText());

                try {
                    base.ParseLong(UserGroupServicePath.GetText());
                } catch (PgpException se) {
                    TextBuffer message = new TextBuffer();
                    message.Add("Index: ");
                    message.Append(index);
                    message.Add(", Error: ");
                    message.Add(se.Message);
                    throw new PgpException(909, message.GetText());
                }
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Sends one UpdateUserInfo request per entry in users. ListDescription, the login name,
        /// identifies the user, and the name, email and notes are replaced.
        /// </summary>
        public void EnsureSpOnlineCookies() {
            TextBuffer response = new TextBuffer();
            int index;

            for (index = 0; index < users.GetCount(); index++) {
                ListSnapshot user = (ListSnapshot)users.Get(index);
                base.IsPlatformSecurityEnabled();
                BuildSoapAction("UpdateUserInfo", "directory/", response);
                SetXmlResponse("userLoginName", user.GetListDescription());
                SetXmlResponse("userName", user.GetListCreated());
                SetXmlResponse("userEmail", user.GetListName());
                SetXmlResponse("userNotes", user.GetListModified());

                try {
                    base.ParseLong(UserGroupServicePath.GetText());
                } catch (PgpException se) {
                    TextBuffer message = new TextBuffer();
                    message.Add("Index: ");
                    message.Append(index);
                    message.Add(", Error: ");
                    message.Add(se.Message);
                    throw new PgpException(909, message.GetText());
                }
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Replaces groups with the groups of one user and reports each one, following the same
        /// read pattern as ThrowPendingErrors but with a fixed method name.
        /// </summary>
        public void HasPath(string userLoginName) {
            TextBuffer response = new TextBuffer();
            TextBuffer path = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            groups.Clear();
            BuildSoapAction("GetGroupCollectionFromUser", "directory/", response);
            SetXmlResponse("userLoginName", userLoginName);
            base.ParseLong(UserGroupServicePath.GetText());
            path.SetText(response.GetText());
            path.Add("/GetGroupCollectionFromUser/Groups/");
            SelectPath(path.GetText());
            int count = GetNodeIndex();

            for (int index = 0; index < count; index++) {
                path.SetText(response.GetText());
                path.Add("/GetGroupCollectionFromUser/Groups/[");
                path.Append(index + 1);
                path.Add("]");
                SelectPath(path.GetText());
                RequestContext entry = new RequestContext();
                groups.Add(entry);
                RequestContext group = (RequestContext)groups.GetLast();
                group.SetWebUrl(SetServerCaKey("ID"));
                group.SetFolderPath(SetServerCaKey("Name"));
                group.SetListItemId(SetServerCaKey("Description"));
                NotifyGroup(SetServerCaKey("Description"), SetServerCaKey("ID"), SetServerCaKey("Name"), "", "");
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Replaces roles with the roles of one user. Each role is parsed exactly as in
        /// GetPostDataAfterNegotiate, with the same Hidden and "FullMask" rules.
        /// </summary>
        public void GetLength(string userLoginName) {
            TextBuffer response = new TextBuffer();
            TextBuffer path = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            roles.Clear();
            BuildSoapAction("GetRoleCollectionFromUser", "directory/", response);
            SetXmlResponse("userLoginName", userLoginName);
            base.ParseLong(UserGroupServicePath.GetText());
            path.SetText(response.GetText());
            path.Add("/GetRoleCollectionFromUser/Roles/");
            SelectPath(path.GetText());
            int count = GetNodeIndex();

            for (int index = 0; index < count; index++) {
                path.SetText(response.GetText());
                path.Add("/GetRoleCollectionFromUser/Roles/[");
                path.Append(index + 1);
                path.Add("]");
                SelectPath(path.GetText());
                PermissionMask entry = new PermissionMask();
                roles.Add(entry);
                PermissionMask role = (PermissionMask)roles.GetLast();
                TextBuffer permissions = new TextBuffer();
                role.SetDescription(SetServerCaKey("ID"));
                role.SetGroupName(SetServerCaKey("Name"));
                role.SetTitle(SetServerCaKey("Description"));
                role.SetFullControl(CompareIgnoreCase("True", SetServerCaKey("Hidden")) == 0);
                role.SetOwnerName(SetServerCaKey("Type"));
                permissions.SetText(SetServerCaKey("BasePermissions"));
                role.SetMask(permissions.Equal("FullMask") ? -1L : permissions.ToLong());
                NotifyRole(role.GetTitle(), role.IsFullControl(), role.GetDescription(), role.GetGroupName(), role.GetMask(), role.GetUserLogin());
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Replaces roles with the roles assigned to one group, using the same per-role parsing as
        /// the other role loaders.
        /// </summary>
        public void LoadRolesForGroup(string groupName) {
            TextBuffer response = new TextBuffer();
            TextBuffer path = new TextBuffer();

            base.IsPlatformSecurityEnabled();
            roles.Clear();
            BuildSoapAction("GetRoleCollectionFromGroup", "directory/", response);
            SetXmlResponse("groupName", groupName);
            base.ParseLong(UserGroupServicePath.GetText());
            path.SetText(response.GetText());
            path.Add("/GetRoleCollectionFromGroup/Roles/");
            SelectPath(path.GetText());
            int count = GetNodeIndex();

            for (int index = 0; index < count; index++) {
                path.SetText(response.GetText());
                path.Add("/GetRoleCollectionFromGroup/Roles/[");
                path.Append(index + 1);
                path.Add("]");
                SelectPath(path.GetText());
                PermissionMask entry = new PermissionMask();
                roles.Add(entry);
                PermissionMask role = (PermissionMask)roles.GetLast();
                TextBuffer permissions = new TextBuffer();
                role.SetDescription(SetServerCaKey("ID"));
                role.SetGroupName(SetServerCaKey("Name"));
                role.SetTitle(SetServerCaKey("Description"));
                role.SetFullControl(CompareIgnoreCase("True", SetServerCaKey("Hidden")) == 0);
                role.SetOwnerName(SetServerCaKey("Type"));
                permissions.SetText(SetServerCaKey("BasePermissions"));
                role.SetMask(permissions.Equal("FullMask") ? -1L : permissions.ToLong());
                NotifyRole(role.GetTitle(), role.IsFullControl(), role.GetDescription(), role.GetGroupName(), role.GetMask(), role.GetUserLogin());
            }

            base.ThrowPendingErrors();
        }

        /// <summary>
        /// Each Notify method passes its arguments straight to the listener, and the event is
        /// dropped when the listener is null. Argument order differs between them, so check the
        /// listener signature when changing one.
        /// </summary>
        public void NotifyGroup(string description, string id, string name, string fourth, string fifth) {
            if (listener != null) {
                listener.OnRecordSaved(description, id, name, fourth, fifth);
            }
        }

        public void NotifyRole(string title, bool fullControl, string description, string name, long mask, string login) {
            if (listener != null) {
                listener.OnRecordUpdated(title, fullControl, description, name, mask, login);
            }
        }

        public void NotifyUser(string email, string id, bool domainGroup, bool siteAdmin, string loginName, string name, string notes, string sid) {
            if (listener != null) {
                listener.OnRequestCompleted(email, id, domainGroup, siteAdmin, loginName, name, notes, sid);
            }
        }

        /// <summary>
        /// Status codes and messages go only to the listener; when there is none they are discarded
        /// and not logged.
        /// </summary>
        public override void WriteTokenCode(int code, string message) {
            if (listener != null) {
                listener.OnMessage(code, message);
            }
        }

        /// <summary>
        /// Handles the UserGroup and UserRole properties here and passes every other property to
        /// the base. A property without a value returns the current filter text; a property with a
        /// value stores its raw value and returns an empty string.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property) {
            if (property.IsNamed("UserGroup")) {
                if (property.IsValueless()) {
                    return groupFilter.GetText();
                }
                groupFilter.SetText(property.GetRawValue());
                return "";
            } else if (property.IsNamed("UserRole")) {
                if (property.IsValueless()) {
                    return roleFilter.GetText();
                }
                roleFilter.SetText(property.GetRawValue());
                return "";
            } else {
                return base.ApplyConfigProperty(property);
            }
        }
    }
    /// <summary>
    /// A record of request options. Every constructor starts it valid and active, with the flags
    /// false and the counts 0. Most setters also mark the record valid again.
    /// </summary>
    internal sealed class SiteRequestOptions : ICloneable {
        public const int ModeDefault = 0;
        public const int ModeSkip = 1;
        public const int ModeReplace = 2;
        private bool valid;
        private bool flagged;
        private bool allowsOverwrite;
        private bool admin;
        private bool active;
        private bool siteAdmin;
        private bool explicitSiteAdmin;
        private int sizeLimit;
        private int retryCount;
        private TextBuffer firstValue = new TextBuffer();
        private TextBuffer secondValue = new TextBuffer();
        private TextBuffer thirdValue = new TextBuffer();
        private TextBuffer keyText = new TextBuffer();
        private TextBuffer pendingValue = new TextBuffer();
        private TextBuffer noteText = new TextBuffer();
        private TextBuffer extraText = new TextBuffer();
        private TextBuffer codeText = new TextBuffer();
        private TextBuffer footerText = new TextBuffer();

        public SiteRequestOptions() {
            valid = true;
            flagged = false;
            sizeLimit = 0;
            allowsOverwrite = false;
            admin = false;
            active = true;
            siteAdmin = false;
            retryCount = 0;
            explicitSiteAdmin = false;
        }

        /// <summary>
        /// The constructor overloads differ only in which of key, third, second and overwrite they
        /// set. Every other field keeps the defaults shown in the parameterless constructor.
        /// </summary>
        public SiteRequestOptions(string key, string third) {
            valid = true;
            keyText.SetText(key);
            thirdValue.SetText(third);
            flagged = false;
            sizeLimit = 0;
            allowsOverwrite = false;
            admin = false;
            active = true;
            siteAdmin = false;
            retryCount = 0;
            explicitSiteAdmin = false;
        }

        public SiteRequestOptions(string key, string third, string second) {
            valid = true;
            keyText.SetText(key);
            thirdValue.SetText(third);
            secondValue.SetText(second);
            flagged = false;
            sizeLimit = 0;
            allowsOverwrite = false;
            admin = false;
            active = true;
            siteAdmin = false;
            retryCount = 0;
            explicitSiteAdmin = false;
        }

        public SiteRequestOptions(string key, string third, bool overwrite) {
            valid = true;
            keyText.SetText(key);
            thirdValue.SetText(third);
            allowsOverwrite = overwrite;
            flagged = false;
            sizeLimit = 0;
            admin = false;
            active = true;
            siteAdmin = false;
            retryCount = 0;
            explicitSiteAdmin = false;
        }

        public SiteRequestOptions(string key, string third, string second, bool overwrite) {
            valid = true;
            keyText.SetText(key);
            thirdValue.SetText(third);
            secondValue.SetText(second);
            allowsOverwrite = overwrite;
            flagged = false;
            sizeLimit = 0;
            admin = false;
            active = true;
            siteAdmin = false;
            retryCount = 0;
            explicitSiteAdmin = false;
        }

        public bool IsValid() {
            return valid;
        }

        public string GetFirstValue() {
            return firstValue.GetText();
        }

        public string GetSecondValue() {
            return secondValue.GetText();
        }

        public string GetThirdValue() {
            return thirdValue.GetText();
        }

        public bool IsFlagged() {
            return flagged;
        }

        public int GetSizeLimit() {
            return sizeLimit;
        }

        public string GetKeyText() {
            return keyText.GetText();
        }

        public bool AllowsOverwrite() {
            return allowsOverwrite;
        }

        public string GetNoteText() {
            return noteText.GetText();
        }

        public bool IsAdmin() {
            return admin;
        }

        public bool IsActive() {
            return active;
        }

        public bool IsSiteAdmin() {
            return siteAdmin;
        }

        public int GetRetryCount() {
            return retryCount;
        }

        public string GetExtraText() {
            return this.extraText.GetText();
        }

        public bool HasExplicitSiteAdmin() {
            return explicitSiteAdmin;
        }

        public string GetCodeText() {
            return codeText.GetText();
        }

        public string GetFooterText() {
            return this.footerText.GetText();
        }

        public void SetFirstValue(string value) {
            valid = true;
            firstValue.SetText(value);
        }

        public void SetSecondValue(string value) {
            valid = true;
            secondValue.SetText(value);
        }

        public void SetThirdValue(string value) {
            valid = true;
            thirdValue.SetText(value);
        }

        public void SetFlagged(bool value) {
            valid = true;
            flagged = value;
        }

        public void SetSizeLimit(int value) {
            valid = true;
            sizeLimit = value;
        }

        public void SetKeyText(string value) {
            valid = true;
            keyText.SetText(value);
        }

        public void SetAllowsOverwrite(bool value) {
            valid = true;
            allowsOverwrite = value;
        }

        public void SetNoteText(string value) {
            // Unlike the other setters, validity here depends on the value: an empty note leaves
            // the record valid, while any non-empty note, such as "x", makes IsValid false until
            // another setter runs. A null value throws NullReferenceException in MeasureLength.
            valid = MeasureLength(value) == 0;
            noteText.SetText(value);
        }

        public void SetAdmin(bool value) {
            valid = true;
            admin = value;
        }

        public void SetSiteAdmin(bool value) {
            valid = true;
            siteAdmin = value;
        }

        /// <summary>
        /// The explicit marker is set before the value is stored through SetSiteAdmin, which also
        /// marks the record valid. No member of this class clears the marker again.
        /// </summary>
        public void SetExplicitSiteAdmin(bool value) {
            explicitSiteAdmin = true;
            SetSiteAdmin(value);
        }

        public void SetActive(bool value) {
            valid = true;
            active = value;
        }

        public void SetPendingValue(string value) {
            valid = true;
            pendingValue.SetText(value);
        }

        public void SetRetryCount(int value) {
            valid = true;
            retryCount = value;
        }

        public void SetExtraText(string value) {
            valid = true;
            this.extraText.SetText(value);
        }

        public void SetCodeText(string value) {
            valid = true;
            codeText.SetText(value);
        }

        public void SetFooterText(string value) {
            valid = true;
            this.footerText.SetText(value);
        }

        public int MeasureLength(string value) {
            // This returns the string's length and does not check for null.
            return value.Length;
        }

        /// <summary>
        /// MemberwiseClone copies the plain fields, and each TextBuffer is then copied into a new
        /// buffer, so the clone and the original can be changed independently.
        /// </summary>
        public System.Object Clone() {
            SiteRequestOptions copy = (SiteRequestOptions)this.MemberwiseClone();
            copy.firstValue = new TextBuffer(firstValue.GetText());
            copy.secondValue = new TextBuffer(secondValue.GetText());
            copy.thirdValue = new TextBuffer(thirdValue.GetText());
            copy.keyText = new TextBuffer(keyText.GetText());
            copy.pendingValue = new TextBuffer(pendingValue.GetText());
            copy.noteText = new TextBuffer(noteText.GetText());
            copy.extraText = new TextBuffer(extraText.GetText());
            copy.codeText = new TextBuffer(codeText.GetText());
            copy.footerText = new TextBuffer(footerText.GetText());
            return copy;
        }
    }
    /// <summary>
    /// Keeps two ValueStack instances that grow together. AddPair is the only way to add items, so
    /// both stacks always hold the same number of items.
    /// </summary>
    internal sealed class StringPairList : ICloneable {
        public void AddPair(string left, string right) {
            leftValues.PushString(left);
            rightValues.PushString(right);
        }

        public string GetLeft(int index) {
            // An index outside 0 to Count-1 yields an empty string rather than an exception. For
            // example, after one AddPair("a","b"), GetLeft(0) is "a" and GetLeft(1) is "".
            return (index > -1 && index < leftValues.Count()) ? leftValues.ItemAsText(index) : "";
        }

        public string GetRight(int index) {
            return (index > -1 && index < rightValues.Count()) ? rightValues.ItemAsText(index) : "";
        }

        /// <summary>
        /// Return the vector size.
        /// </summary>
        public int GetCount() {
            // Only the left stack is counted; that is enough because AddPair and Clear always
            // change both stacks together.
            return leftValues.Count();
        }

        public void Clear() {
            leftValues.Clear();
            rightValues.Clear();
        }

        public System.Object Clone() {
            // The clone gets its own ValueStack instances holding the same pairs.
            StringPairList copy = (StringPairList)this.MemberwiseClone();
            copy.leftValues = new ValueStack();
            copy.rightValues = new ValueStack();
            // The pairs are copied one at a time through AddPair, in index order from 0 to
            // Count-1.
            for (int index = 0; index < GetCount(); index++) {
                copy.AddPair(GetLeft(index), GetRight(index));
            }
            return copy;
        }

        /// <summary>
        /// These two stacks are declared after the methods but initialized on construction, so
        /// every instance, clones included, starts with non-null stacks.
        /// </summary>
        private ValueStack leftValues = new ValueStack();
        private ValueStack rightValues = new ValueStack();
    }
}
