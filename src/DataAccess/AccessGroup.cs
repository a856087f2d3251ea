/*
 * Runs group, role, user and site operations against a directory service through the
 * AccessController base class. Each operation follows the same sequence: Init, then
 * PopulateCommand with an operation name, then AddCommandParameter calls, then SendCommand with
 * the directory or site command text, and for batch or list work a final Cleanup. Add and Modify
 * methods take their input from the three shared collections. List and Get methods clear a
 * collection, parse the response into it and also forward each parsed item to the
 * AccessCommunication given at construction. Group and role names captured by ReceiveData narrow
 * what ListUsers asks for.
 */
using System;
using System.Security;
using IdentityManager;
using DataAccess;

namespace DataAccess {

    internal sealed class AccessGroup : AccessController {
        private const string METHOD_NAME_GET_USER_COLLECTION_FROM_GROUP = "GetUserCollectionFromGroup";
        private const string METHOD_NAME_GET_USER_COLLECTION_FROM_ROLE = "GetUserCollectionFromRole";
        private const string METHOD_NAME_GET_USER_COLLECTION_FROM_SITE = "GetUserCollectionFromSite";
        private const string METHOD_NAME_GET_USER_COLLECTION_FROM_WEB = "GetUserCollectionFromWeb";
        /// <summary>
        /// Error code attached to every IdmException this class throws, including wrapped per-entry
        /// send failures.
        /// </summary>
        private const int INVALID_PROPERTY = 909;
        /// <summary>
        /// Site description read by AddSite; SetSite must supply it before AddSite is called.
        /// </summary>
        private Adapter extSys;
        /// <summary>
        /// 0 selects the site-scoped service methods in RemoveUserFromSite, ListGroups and
        /// ListUsers; any other value selects the web-scoped ones.
        /// </summary>
        private int adapterType;
        /// <summary>
        /// Receiver of parsed items and output messages; it stays null unless the constructor's
        /// first argument is an AccessCommunication, and while null all forwarding is skipped.
        /// </summary>
        internal AccessCommunication _access;
        /// <summary>
        /// These collections serve as both input and output: Add and Modify methods read the
        /// entries placed here, while the List and Get methods clear the matching collection and
        /// refill it from the response.
        /// </summary>
        private IdmObjectCollection currentGroupCollection = new IdmObjectCollection();
        private IdmObjectCollection currentRoleCollection = new IdmObjectCollection();
        private IdmObjectCollection currentUserCollection = new IdmObjectCollection();
        /// <summary>
        /// Template name sent when AddSite receives template number 12; it must be non-empty in
        /// that case.
        /// </summary>
        private IdmStrings currentCustomWebTemplate = new IdmStrings();
        /// <summary>
        /// Both are set through ReceiveData; a non-empty group name takes precedence over the role
        /// name when ListUsers chooses its service method.
        /// </summary>
        private IdmStrings currentGroupNameOptional = new IdmStrings();
        private IdmStrings currentRoleNameOptional = new IdmStrings();
        public AccessGroup(object a, object o)
            : base(a, o) {
            if (a is AccessCommunication) 
                _access = (AccessCommunication)a;
            try {
                // An IdmException from Initialize is swallowed, so the object is still constructed
                // when initialization fails.
                Initialize();
            } catch (IdmException) {
            }
        }

        public int GetAdapterType() {
            return adapterType;
        }

        public void SetAdapterType(int t) {
            adapterType = t;
        }

        public IdmObjectCollection GetGroupCollection() {
            return currentGroupCollection;
        }

        public IdmObjectCollection GetRoleCollection() {
            return currentRoleCollection;
        }

        public IdmObjectCollection GetUserCollection() {
            return currentUserCollection;
        }

        public Adapter GetSite() {
            return extSys;
        }

        public void SetSite(Adapter e) {
            extSys = e;
        }

        public void AddGroup() {
            IdmStrings output = new IdmStrings();
            IdmStrings check = new IdmStrings();
            // Validation happens per entry inside the loop, so entries before an invalid one have
            // already been sent when the exception is thrown.
            for (int i = 0; i < currentGroupCollection.GetCount(); i++) {
                AccessGroupEntry item = (AccessGroupEntry)currentGroupCollection.GetObject(i);
                check.SetString(item.GetOwnerLogin());
                // Owner login, default login and group name must all be non-empty; the first empty
                // one aborts with INVALID_PROPERTY.
                if (check.GetLength() == 0) {
                    throw new IdmException(INVALID_PROPERTY, "The OwnerLogin provided is invalid.");
                }
                check.SetString(item.GetDefaultLogin());
                if (check.GetLength() == 0) {
                    throw new IdmException(INVALID_PROPERTY, "The DefaultLogin provided is invalid.");
                }
                check.SetString(item.GetGroupName());
                if (check.GetLength() == 0) {
                    throw new IdmException(INVALID_PROPERTY, "The group name provided is invalid.");
                }
                // Each entry gets its own Init and PopulateCommand cycle and is sent as a separate
                // command.
                Init();
                PopulateCommand("AddGroup", "directory/", output);
                AddCommandParameter("groupName", item.GetGroupName());
                AddCommandParameter("ownerIdentifier", item.GetOwnerLogin());
                // Owner type 0 is sent as "User" and any other value as "Group".
                AddCommandParameter("ownerType", item.GetOwnerType() == 0 ? "User" : "Group");
                AddCommandParameter("defaultUserLoginName", item.GetDefaultLogin());
                AddCommandParameter("description", item.GetDescription());
                try {
                    SendCommand(directoryCommand.GetString());
                } catch (IdmException e) {
                    IdmStrings temp = new IdmStrings();
                    temp.Append("Index: ");
                    temp.Append(i);
                    temp.Append(", Error: ");
                    temp.Append(e.Message);
                    throw new IdmException(INVALID_PROPERTY, temp.GetString());
                }
            }
            Cleanup();
        }

        public void AddGroupToRole(string r) {
            IdmStrings output = new IdmStrings();
            // Each group in the collection is added to role r with its own command; no field is
            // validated first, and an empty collection sends nothing.
            for (int i = 0; i < currentGroupCollection.GetCount(); i++) {
                AccessGroupEntry item = (AccessGroupEntry)currentGroupCollection.GetObject(i);
                Init();
                PopulateCommand("AddGroupToRole", "directory/", output);
                AddCommandParameter("roleName", r);
                AddCommandParameter("groupName", item.GetGroupName());
                try {
                    SendCommand(directoryCommand.GetString());
                } catch (IdmException e) {
                    IdmStrings temp = new IdmStrings();
                    temp.Append("Index: ");
                    temp.Append(i);
                    temp.Append(", Error: ");
                    temp.Append(e.GetMessage());
                    throw new IdmException(INVALID_PROPERTY, temp.GetString());
                }
            }
            Cleanup();
        }

        public void AddRoleDef() {
            IdmStrings output = new IdmStrings();
            for (int i = 0; i < currentRoleCollection.GetCount(); i++) {
                AccessRoleItem item = (AccessRoleItem)currentRoleCollection.GetObject(i);
                Init();
                PopulateCommand("AddRoleDef", "directory/", output);
                AddCommandParameter("roleName", item.GetRoleName());
                AddCommandParameter("description", item.GetDescription());
                IdmStrings temp = new IdmStrings();
                // The numeric access mask is converted to text through SetDouble before being sent
                // as permissionMask.
                temp.SetDouble(item.GetAccessMask());
                AddCommandParameter("permissionMask", temp.GetString());
                try {
                    SendCommand(directoryCommand.GetString());
                } catch (IdmException e) {
                    IdmStrings tmp = new IdmStrings();
                    tmp.Append("Index: ");
                    tmp.Append(i);
                    tmp.Append(", Error: ");
                    tmp.Append(e.Message);
                    throw new IdmException(INVALID_PROPERTY, tmp.GetString());
                }
            }
            Cleanup();
        }

        public void AddSite() {
            IdmStrings output = new IdmStrings();
            Init();
            // Site operations use the two-argument PopulateCommand and are sent as siteCommand
            // rather than directoryCommand.
            PopulateCommand("CreateSite", output);
            AddCommandParameter("Url", extSys.GetUrl());
            AddCommandParameter("Title", extSys.GetTitle());
            AddCommandParameter("Description", extSys.GetDescription());
            AddCommandParameter("Lcid", "1033");
            // Template numbers 0 to 11 map to fixed template names, and 12 uses the configured
            // custom template. Any other number sends no WebTemplate parameter at all.
            switch (extSys.GetSiteTemplate()) {
                case 0:
                    AddCommandParameter("WebTemplate", "STS#0");
                    break;
                case 1:
                    AddCommandParameter("WebTemplate", "STS#1");
                    break;
                case 2:
                    AddCommandParameter("WebTemplate", "STS#2");
                    break;
                case 3:
                    AddCommandParameter("WebTemplate", "MPS#0");
                    break;
                case 4:
                    AddCommandParameter("WebTemplate", "MPS#1");
                    break;
                case 5:
                    AddCommandParameter("WebTemplate", "MPS#2");
                    break;
                case 6:
                    AddCommandParameter("WebTemplate", "MPS#3");
                    break;
                case 7:
                    AddCommandParameter("WebTemplate", "MPS#4");
                    break;
                case 8:
                    AddCommandParameter("WebTemplate", "BLOG#0");
                    break;
                case 9:
                    AddCommandParameter("WebTemplate", "WIKI#0");
                    break;
                case 10:
                    AddCommandParameter("WebTemplate", "SGS#0");
                    break;
                case 11:
                    AddCommandParameter("WebTemplate", "SGS#1");
                    break;
                case 12:
                    // Choosing 12 without a custom template throws before anything is sent.
                    if (currentCustomWebTemplate.GetLength() <= 0) {
                        throw new IdmException(INVALID_PROPERTY, "If CustomSite is specified, the custom site template must be set using the CustomWebTemplate configuration");
                    }
                    AddCommandParameter("WebTemplate", currentCustomWebTemplate.GetString());
                    break;
            }
            AddCommandParameter("OwnerLogin", extSys.GetOwnerLogin());
            AddCommandParameter("OwnerName", extSys.GetOwnerName());
            AddCommandParameter("OwnerEmail", extSys.GetOwnerEmail());
            // Portal fields are always sent, as empty strings.
            AddCommandParameter("PortalUrl", "");
            AddCommandParameter("PortalName", "");
            SendCommand(siteCommand.GetString());
        }

        public void AddUserCollectionToGroup(string g) {
            IdmStrings output = new IdmStrings();
            IdmStrings xml = new IdmStrings();
            // One command carries the whole collection as an XML list, unlike the per-entry loops;
            // an empty collection still sends an empty Users element.
            xml.Append("<Users xmlns=''>");
            for (int i = 0; i < currentUserCollection.GetCount(); i++) {
                AccessUserItem user = (AccessUserItem)currentUserCollection.GetObject(i);
                xml.Append("<User Name='");
                // SecurityElement.Escape turns XML special characters into entities, so a value
                // such as a'b becomes a&apos;b and cannot end the single-quoted attribute early.
                xml.Append(SecurityElement.Escape(user.GetUsername()));
                xml.Append("'  LoginName='");
                xml.Append(SecurityElement.Escape(user.GetLoginName()));
                xml.Append("'  Email='");
                xml.Append(SecurityElement.Escape(user.GetEmail()));
                xml.Append("'  Notes='");
                xml.Append(SecurityElement.Escape(user.GetNotes()));
                xml.Append("'/>");
            }
            xml.Append("</Users>");
            Init();
            PopulateCommand("AddUserCollectionToGroup", "directory/", output);
            AddCommandParameter("groupName", g);
            AddCommandXmlParameter("usersInfoXml", xml.GetString());
            SendCommand(directoryCommand.GetString());
        }

        public void AddUserCollectionToRole(string r) {
            IdmStrings output = new IdmStrings();
            IdmStrings xml = new IdmStrings();
            // Builds the same XML as AddUserCollectionToGroup, but the list is sent for role r
            // instead of a group.
            xml.Append("<Users xmlns=''>");
            for (int i = 0; i < currentUserCollection.GetCount(); i++) {
                AccessUserItem user = (AccessUserItem)currentUserCollection.GetObject(i);
                xml.Append("<User Name='");
                xml.Append(SecurityElement.Escape(user.GetUsername()));
                xml.Append("'  LoginName='");
                xml.Append(SecurityElement.Escape(user.GetLoginName()));
                xml.Append("'  Email='");
                xml.Append(SecurityElement.Escape(user.GetEmail()));
                xml.Append("'  Notes='");
                xml.Append(SecurityElement.Escape(user.GetNotes()));
                xml.Append("'/>");
            }
            xml.Append("</Users>");
            Init();
            PopulateCommand("AddUserCollectionToRole", "directory/", output);
            AddCommandParameter("roleName", r);
            AddCommandXmlParameter("usersInfoXml", xml.GetString());
            SendCommand(directoryCommand.GetString());
        }

        public void RemoveGroup(string g) {
            IdmStrings output = new IdmStrings();
            Init();
            PopulateCommand("RemoveGroup", "directory/", output);
            AddCommandParameter("groupName", g);
            SendCommand(directoryCommand.GetString());
        }

        public void RemoveGroupFromRole(string r, string g) {
            IdmStrings output = new IdmStrings();
            Init();
            PopulateCommand("RemoveGroupFromRole", "directory/", output);
            AddCommandParameter("roleName", r);
            AddCommandParameter("groupName", g);
            SendCommand(directoryCommand.GetString());
        }

        public void RemoveRole(string r) {
            IdmStrings output = new IdmStrings();
            Init();
            PopulateCommand("RemoveRole", "directory/", output);
            AddCommandParameter("roleName", r);
            SendCommand(directoryCommand.GetString());
        }

        public void RemoveSite(string u) {
            IdmStrings output = new IdmStrings();
            Init();
            // Deleting a site goes through the site command, like AddSite, with the URL as the
            // only parameter.
            PopulateCommand("DeleteSite", output);
            AddCommandParameter("Url", u);
            SendCommand(siteCommand.GetString());
        }

        public void RemoveUserFromSite(string u) {
            IdmStrings output = new IdmStrings();
            // Uses site scope for adapter type 0 and web scope otherwise; the login name is the
            // only parameter.
            string methodname = (adapterType == 0) ? "RemoveUserFromSite" : "RemoveUserFromWeb";
            Init();
            PopulateCommand(methodname, "directory/", output);
            AddCommandParameter("userLoginName", u);
            SendCommand(directoryCommand.GetString());
        }

        public void RemoveUserFromGroup(string g, string u) {
            IdmStrings output = new IdmStrings();
            Init();
            PopulateCommand("RemoveUserFromGroup", "directory/", output);
            AddCommandParameter("groupName", g);
            AddCommandParameter("userLoginName", u);
            SendCommand(directoryCommand.GetString());
        }

        public void RemoveUserFromRole(string r, string u) {
            IdmStrings output = new IdmStrings();
            Init();
            PopulateCommand("RemoveUserFromRole", "directory/", output);
            AddCommandParameter("roleName", r);
            AddCommandParameter("userLoginName", u);
            SendCommand(directoryCommand.GetString());
        }

        public void ListGroups() {
            IdmStrings output = new IdmStrings();
            IdmStrings prefix = new IdmStrings();
            string methodname = ((adapterType == 0) ? "GetGroupCollectionFromSite" : "GetGroupCollectionFromWeb");
            Init();
            // Clearing first makes the collection hold only the groups from this response.
            currentGroupCollection.Clear();
            PopulateCommand(methodname, "directory/", output);
            SendCommand(directoryCommand.GetString());
            // The text PopulateCommand left in output is the root of every element path read from
            // the response.
            prefix.SetString(output.GetString());
            prefix.Append("/");
            prefix.Append(methodname);
            prefix.Append("/Groups");
            GetElementKey(prefix.GetString());
            // LocateArray gives the number of elements under the key just set, and each element is
            // then addressed by a 1-based index. For example, the first group at site scope is
            // read from root + "/GetGroupCollectionFromSite/Groups/[1]".
            for (int size = LocateArray(), k = 0; (k < size); k++) {
                prefix.SetString(output.GetString());
                prefix.Append("/");
                prefix.Append(methodname);
                prefix.Append("/Groups/[");
                prefix.Append(k + 1);
                prefix.Append("]");
                GetElementKey(prefix.GetString());
                AccessGroupEntry group = new AccessGroupEntry();
                currentGroupCollection.Add(group);
                // The entry is filled through GetActiveItem right after it is added. Its ID, name
                // and description are also passed to AddItem with two empty strings.
                AccessGroupEntry activeGroup = (AccessGroupEntry)currentGroupCollection.GetActiveItem();
                activeGroup.SetId(GetElementString("ID"));
                activeGroup.SetGroupName(GetElementString("Name"));
                activeGroup.SetDescription(GetElementString("Description"));
                AddItem(GetElementString("Description"), GetElementString("ID"), GetElementString("Name"), "", "");
            }
            Cleanup();
        }

        public void ListRoleDefs() {
            IdmStrings output = new IdmStrings();
            IdmStrings prefix = new IdmStrings();
            Init();
            currentRoleCollection.Clear();
            PopulateCommand("GetRolesAndPermissionsForSite", "directory/", output);
            SendCommand(directoryCommand.GetString());
            prefix.SetString(output.GetString());
            // Unlike the group and user lists, the role path has no method-name segment between
            // the root and Roles.
            prefix.Append("/Roles/");
            GetElementKey(prefix.GetString());
            for (int size = LocateArray(), k = 0; (k < size); k++) {
                prefix.SetString(output.GetString());
                prefix.Append("/Roles/[");
                prefix.Append(k + 1);
                prefix.Append("]");
                GetElementKey(prefix.GetString());
                AccessRoleItem role = new AccessRoleItem();
                currentRoleCollection.Add(role);
                AccessRoleItem activerole = (AccessRoleItem)currentRoleCollection.GetActiveItem();
                IdmStrings tmpAccessMask = new IdmStrings();
                activerole.SetRoleId(GetElementString("ID"));
                activerole.SetRoleName(GetElementString("Name"));
                activerole.SetDescription(GetElementString("Description"));
                // A role counts as hidden when GetInputs returns 0 for its Hidden element compared
                // with "True".
                activerole.SetAsHiddenRole(GetInputs("True", GetElementString("Hidden")) == 0);
                activerole.SetRoleType(GetElementString("Type"));
                tmpAccessMask.SetString(GetElementString("BasePermissions"));
                // A BasePermissions text containing FullMask becomes -1, a long with every bit
                // set; otherwise the low longword taken from the text is used.
                activerole.SetAccessMask(tmpAccessMask.HasSubstring("FullMask") == true ? -1 : tmpAccessMask.GetLoLongword());
                AddRole(activerole.GetDescription(), activerole.GetAsHiddenRole(), activerole.GetRoleId(), activerole.GetRoleName(), activerole.GetAccessMask(), activerole.GetRoleType());
            }
            Cleanup();
        }

        public void ListUsers() {
            IdmStrings output = new IdmStrings();
            IdmStrings prefix = new IdmStrings();
            string methodname = null;
            Init();
            currentUserCollection.Clear();
            // Filter precedence: a stored group name wins, then a stored role name. With neither,
            // the whole site or web is listed according to adapterType.
            if (currentGroupNameOptional.GetLength() > 0) {
                methodname = "GetUserCollectionFromGroup";
                AddCommandParameter("groupName", currentGroupNameOptional.GetString());
            } else if (currentRoleNameOptional.GetLength() > 0) {
                methodname = METHOD_NAME_GET_USER_COLLECTION_FROM_ROLE;
                AddCommandParameter("roleName", currentRoleNameOptional.GetString());
            } else
                methodname = ((adapterType == 0) ? METHOD_NAME_GET_USER_COLLECTION_FROM_SITE : METHOD_NAME_GET_USER_COLLECTION_FROM_WEB);
            PopulateCommand(methodname, "directory/", output);
            SendCommand(directoryCommand.GetString());
            // The response path includes the chosen method name, so it changes with the filter:
            // with a role filter the first user is read from root +
            // "/GetUserCollectionFromRole/Users/[1]".
            prefix.SetString(output.GetString());
            prefix.Append("/");
            prefix.Append(methodname);
            prefix.Append("/Users");
            GetElementKey(prefix.GetString());
            for (int size = LocateArray(), k = 0; (k < size); k++) {
                prefix.SetString(output.GetString());
                prefix.Append("/");
                prefix.Append(methodname);
                prefix.Append("/Users/[");
                prefix.Append(k + 1);
                prefix.Append("]");
                GetElementKey(prefix.GetString());
                AccessUserItem user = new AccessUserItem();
                currentUserCollection.Add(user);
                AccessUserItem activeuser = (AccessUserItem)currentUserCollection.GetActiveItem();
                activeuser.SetId(GetElementString("ID"));
                activeuser.SetSid(GetElementString("Sid"));
                activeuser.SetUsername(GetElementString("Name"));
                activeuser.SetLoginName(GetElementString("LoginName"));
                activeuser.SetEmail(GetElementString("Email"));
                activeuser.SetNotes(GetElementString("Notes"));
                // The admin and domain flags are true only when GetInputs returns 0 for the
                // element compared with "True".
                activeuser.SetAsSiteAdmin(GetInputs("True", GetElementString("IsSiteAdmin")) == 0);
                activeuser.SetAsDomainUser(GetInputs("True", GetElementString("IsDomainGroup")) == 0);
                // AddUser receives the values already stored on the item, so the forwarded data
                // matches the collection.
                AddUser(activeuser.GetEmail(), activeuser.GetId(), activeuser.GetAsSiteAdmin(), activeuser.GetAsDomainUser(), activeuser.GetLoginName(), activeuser.GetUsername(), activeuser.GetNotes(), activeuser.GetSid());
            }
            Cleanup();
        }

        public void ModifyGroup() {
            IdmStrings output = new IdmStrings();
            for (int i = 0; i < currentGroupCollection.GetCount(); i++) {
                AccessGroupEntry item = (AccessGroupEntry)currentGroupCollection.GetObject(i);
                Init();
                PopulateCommand("UpdateGroupInfo", "directory/", output);
                AddCommandParameter("oldGroupName", item.GetGroupName());
                // oldGroupName identifies the group. The new name is used only when
                // GetStringLength reports it non-empty; otherwise the current name is sent again
                // and the group keeps its name.
                AddCommandParameter("groupName", GetStringLength(item.GetNewGroupName()) == 0 ? item.GetGroupName() : item.GetNewGroupName());
                AddCommandParameter("ownerIdentifier", item.GetOwnerLogin());
                AddCommandParameter("ownerType", item.GetOwnerType() == 0 ? "User" : "Group");
                AddCommandParameter("description", item.GetDescription());
                try {
                    SendCommand(directoryCommand.GetString());
                } catch (IdmException e) {
                    IdmStrings tmp = new IdmStrings();
                    tmp.Append("Index: ");
                    tmp.Append(i);
                    tmp.Append(", Error: ");
                    tmp.Append(e.Message);
                    throw new IdmException(INVALID_PROPERTY, tmp.GetString());
                }
            }
            Cleanup();
        }

        public void ModifyRoleDef() {
            IdmStrings output = new IdmStrings();
            for (int i = 0; i < currentRoleCollection.GetCount(); i++) {
                AccessRoleItem item = (AccessRoleItem)currentRoleCollection.GetObject(i);
                Init();
                PopulateCommand("UpdateRoleDefInfo", "directory/", output);
                AddCommandParameter("oldRoleName", item.GetRoleName());
                // Same rename rule as ModifyGroup: an empty new role name keeps the existing name.
                AddCommandParameter("roleName", GetStringLength(item.GetNewRoleName()) == 0 ? item.GetRoleName() : item.GetNewRoleName());
                AddCommandParameter("description", item.GetDescription());
                IdmStrings temp = new IdmStrings();
                temp.SetDouble(item.GetAccessMask());
                AddCommandParameter("permissionMask", temp.GetString());
                try {
                    SendCommand(directoryCommand.GetString());
                } catch (IdmException e) {
                    IdmStrings tmp = new IdmStrings();
                    tmp.Append("Index: ");
                    tmp.Append(i);
                    tmp.Append(", Error: ");
                    tmp.Append(e.Message);
                    throw new IdmException(INVALID_PROPERTY, tmp.GetString());
                }
            }
            Cleanup();
        }

        public void ModifyUser() {
            IdmStrings output = new IdmStrings();
            for (int i = 0; i < currentUserCollection.GetCount(); i++) {
                AccessUserItem item = (AccessUserItem)currentUserCollection.GetObject(i);

                Init();
                PopulateCommand("UpdateUserInfo", "directory/", output);
                // Users are matched by login name; their name, email and notes are replaced with
                // the entry's values, one command per user.
                AddCommandParameter("userLoginName", item.GetLoginName());
                AddCommandParameter("userName", item.GetUsername());
                AddCommandParameter("userEmail", item.GetEmail());
                AddCommandParameter("userNotes", item.GetNotes());
                try {
                    SendCommand(directoryCommand.GetString());
                } catch (IdmException e) {
                    IdmStrings temp = new IdmStrings();
                    temp.Append("Index: ");
                    temp.Append(i);
                    temp.Append(", Error: ");
                    temp.Append(e.Message);
                    throw new IdmException(INVALID_PROPERTY, temp.GetString());
                }
            }
            Cleanup();
        }

        public void GetGroupCollectionFromUserLogin(string u) {
            IdmStrings output = new IdmStrings();
            IdmStrings prefix = new IdmStrings();
            Init();
            // Replaces the group collection with the groups of user u.
            currentGroupCollection.Clear();
            PopulateCommand("GetGroupCollectionFromUser", "directory/", output);
            AddCommandParameter("userLoginName", u);
            SendCommand(directoryCommand.GetString());
            prefix.SetString(output.GetString());
            // The array key for this list ends in a slash, while element paths append the
            // bracketed 1-based index directly after Groups/.
            prefix.Append("/GetGroupCollectionFromUser/Groups/");
            GetElementKey(prefix.GetString());
            for (int size = LocateArray(), k = 0; (k < size); k++) {
                prefix.SetString(output.GetString());
                prefix.Append("/GetGroupCollectionFromUser/Groups/[");
                prefix.Append(k + 1);
                prefix.Append("]");
                GetElementKey(prefix.GetString());
                AccessGroupEntry group = new AccessGroupEntry();
                currentGroupCollection.Add(group);
                AccessGroupEntry activeGroup = (AccessGroupEntry)currentGroupCollection.GetActiveItem();
                activeGroup.SetId(GetElementString("ID"));
                activeGroup.SetGroupName(GetElementString("Name"));
                activeGroup.SetDescription(GetElementString("Description"));
                AddItem(GetElementString("Description"), GetElementString("ID"), GetElementString("Name"), "", "");
            }
            Cleanup();
        }

        public void GetRoleCollectionFromUserLogin(string u) {
            IdmStrings output = new IdmStrings();
            IdmStrings prefix = new IdmStrings();
            Init();
            // Replaces the role collection with the roles of user u, parsed with the same hidden
            // and FullMask rules as ListRoleDefs.
            currentRoleCollection.Clear();
            PopulateCommand("GetRoleCollectionFromUser", "directory/", output);
            AddCommandParameter("userLoginName", u);
            SendCommand(directoryCommand.GetString());
            prefix.SetString(output.GetString());
            prefix.Append("/GetRoleCollectionFromUser/Roles/");
            GetElementKey(prefix.GetString());
            for (int size = LocateArray(), k = 0; (k < size); k++) {
                prefix.SetString(output.GetString());
                prefix.Append("/GetRoleCollectionFromUser/Roles/[");
                prefix.Append(k + 1);
                prefix.Append("]");
                GetElementKey(prefix.GetString());
                AccessRoleItem role = new AccessRoleItem();
                currentRoleCollection.Add(role);
                AccessRoleItem activerole = (AccessRoleItem)currentRoleCollection.GetActiveItem();
                IdmStrings tmpAccessMask = new IdmStrings();
                activerole.SetRoleId(GetElementString("ID"));
                activerole.SetRoleName(GetElementString("Name"));
                activerole.SetDescription(GetElementString("Description"));
                activerole.SetAsHiddenRole(GetInputs("True", GetElementString("Hidden")) == 0);
                activerole.SetRoleType(GetElementString("Type"));
                tmpAccessMask.SetString(GetElementString("BasePermissions"));
                activerole.SetAccessMask(tmpAccessMask.HasSubstring("FullMask") == true ? -1 : tmpAccessMask.GetLoLongword());
                AddRole(activerole.GetDescription(), activerole.GetAsHiddenRole(), activerole.GetRoleId(), activerole.GetRoleName(), activerole.GetAccessMask(), activerole.GetRoleType());
            }
            Cleanup();
        }

        public void GetRoleCollectionFromGroupName(string g) {
            IdmStrings output = new IdmStrings();
            IdmStrings prefix = new IdmStrings();
            Init();
            // Replaces the role collection with the roles of group g, parsed with the same rules
            // as ListRoleDefs.
            currentRoleCollection.Clear();
            PopulateCommand("GetRoleCollectionFromGroup", "directory/", output);
            AddCommandParameter("groupName", g);
            SendCommand(directoryCommand.GetString());
            prefix.SetString(output.GetString());
            prefix.Append("/GetRoleCollectionFromGroup/Roles/");
            GetElementKey(prefix.GetString());
            for (int size = LocateArray(), k = 0; (k < size); k++) {
                prefix.SetString(output.GetString());
                prefix.Append("/GetRoleCollectionFromGroup/Roles/[");
                prefix.Append(k + 1);
                prefix.Append("]");
                GetElementKey(prefix.GetString());
                AccessRoleItem role = new AccessRoleItem();
                currentRoleCollection.Add(role);
                AccessRoleItem activerole = (AccessRoleItem)currentRoleCollection.GetActiveItem();
                IdmStrings tmpAccessMask = new IdmStrings();
                activerole.SetRoleId(GetElementString("ID"));
                activerole.SetRoleName(GetElementString("Name"));
                activerole.SetDescription(GetElementString("Description"));
                activerole.SetAsHiddenRole(GetInputs("True", GetElementString("Hidden")) == 0);
                activerole.SetRoleType(GetElementString("Type"));
                tmpAccessMask.SetString(GetElementString("BasePermissions"));
                activerole.SetAccessMask(tmpAccessMask.HasSubstring("FullMask") == true ? -1 : tmpAccessMask.GetLoLongword());
                AddRole(activerole.GetDescription(), activerole.GetAsHiddenRole(), activerole.GetRoleId(), activerole.GetRoleName(), activerole.GetAccessMask(), activerole.GetRoleType());
            }
            Cleanup();
        }

        public void AddItem(string c, string o, string f, string i, string r) {
            // Forwarding needs an AccessCommunication from the constructor; without one the item
            // is dropped silently, and AddRole and AddUser behave the same way.
            if (_access != null) {
                _access.AddGroupItem(c, o, f, i, r);
            }
        }

        public void AddRole(string c, bool h, string i, string n, long a, string t) {
            if (_access != null) {
                _access.AddRoleItem(c, h, i, n, a, t);
            }
        }

        public void AddUser(string e, string i, bool r, bool c, string f, string u, string n, string s) {
            if (_access != null) {
                _access.AddUserItem(e, i, r, c, f, u, n, s);
            }
        }

        /// <summary>
        /// Output messages are dispatched only when an AccessCommunication was given; otherwise
        /// they are discarded.
        /// </summary>
        public override void Issue(int v, string value) {
            if (_access != null) {
                _access.DispatchOutputMessage(v, value);
            }
        }

        protected internal override string ReceiveData(DirectoryHandler i) {
            // UserGroup and UserRole are handled here rather than in the base. While the input is
            // incomplete, its content is stored and an empty string is returned; once it is
            // completed, the stored name is returned.
            if (i.Is("UserGroup")) {
                if (i.IsCompleted()) {
                    return currentGroupNameOptional.GetString();
                }
                currentGroupNameOptional.SetString(i.GetSubstance());
                return "";
            }
            if (i.Is("UserRole")) {
                if (i.IsCompleted())
                    return currentRoleNameOptional.GetString();
                currentRoleNameOptional.SetString(i.GetSubstance());
                return "";
            }
            // Every other input is handled by the base class.
            return base.ReceiveData(i);
        }
    }
}
