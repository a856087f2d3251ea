using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace talvoria{
    /**
     * LDAP client: encodes protocol requests, decodes the server responses
     * and forwards the results to a controlling handler.
     */
    internal sealed class ixT : iVf{

        public const int dlu=7000;
        public const int m=331;
        public const int dlv=332;
        public const int l=333;
        public const int E=334;
        public const int b=335;
        public const int k=336;
        public const int j=7301;
        
        // Protocol operation tags of requests.
        private const int BindRequestTag=0x60;
        private const int UnbindRequestTag=0x42;
        private const int SearchRequestTag=0x63;
        private const int ModifyRequestTag=0x66;
        private const int AddRequestTag=0x68;
        private const int DelRequestTag=0x4a;
        private const int ModifyDnRequestTag=0x6c;
        private const int CompareRequestTag=0x6e;
        private const int AbandonRequestTag=0x50;
        private const int ExtendedRequestTag=0x77;
        
        // Protocol operation tags of responses.
        private const int BindResponseTag=0x61;
        private const int SearchResEntryTag=0x64;
        private const int SearchResDoneTag=0x65;
        private const int ModifyResponseTag=0x67;
        private const int AddResponseTag=0x69;
        private const int DelResponseTag=0x6b;
        private const int ModifyDnResponseTag=0x6d;
        private const int CompareResponseTag=0x6f;
        private const int SearchResRefTag=0x73;
        private const int ExtendedResponseTag=0x78;
        
        // Result codes.
        private const int ResultAuthMethodNotSupported=0x07;
        private const int ResultSaslBindInProgress=0x0E;
        private const int ResultSuccess=0x00;
        private const int TagNone=0x00;
        
        // Context specific tags.
        private const int ContextTag0=0x80;
        private const int BooleanTrue=0xff;
        private const int ContextTag1=0x81;
        private const int ContextTag2=0x82;
        
        // Tag of the SASL credentials in a bind request.
        private const int SaslCredentialsTag=0xa3;
        
        /** Scope constant specifing scope limited to the searched entry*/
        public const int mr=0;
        
        /** Scope constant specifying one level scope in searches*/
        public const int ms=1;
        
        /** Scope constant specifying subtree scope in searches*/
        public const int mx=2;
        
        /** Scope constant specifying the scope of subordinate entries of the named entry */
        public const int mq=3;
        
        public const int mA=4;

        public const int mN=6;
        
        // Actions constants
        private const int ActionNone=0;
        private const int ActionBind=1;
        private const int ActionUnbind=2;
        private const int ActionSearch=3;
        private const int ActionModify=4;
        private const int ActionModifyRdn=5;
        private const int ActionAdd=6;
        private const int ActionDelete=7;
        private const int ActionCompare=8;
        private const int ActionAbandon=9;
        private const int ActionExtended=10;
        private const int ActionListGroups=11;
        private const int ActionListGroupMembers=12;
        private const int ActionListComputers=13;
        private const int ActionChangePassword=14;
        
        // SSL start modes
        private const int SslAutomatic=0;
        private const int SslImplicit=1;
        private const int SslExplicit=2;
        
        // Protocol version constants
        private const int LdapVersionNone=0;
        private const int LdapVersion1=1;
        private const int LdapVersion2=2;
        private const int LdapVersion3=3;
        
        public const int Tx=0;
        public const int Tq=1;
        public const int TA=2;
        
        private const int DefaultPort=389;
        private const int SslPort=636;
        
        // StartTLS negotiation states
        private const int TlsIdle=0;
        private const int TlsNegotiating=1;
        private const int TlsEstablished=2;
        
        // SASL authentication mechanisms
        private const int AuthSimple=0;
        private const int AuthDigestMd5=1;
        private const int AuthNtlm=2;
        private const int AuthKerberos=3;
        private const int AuthLimit=4;
        private const int AuthNegotiate=6;
        
        private int tlsState=0;
        private byte[] authToken=null;
        private ife digestAuth;        
        private int ldapVersion=3; // v3 (RCF 2251)
        private int currentAction=0; // No outstanding action.
        private int abandonMessageId=0;
        private bool reportReferenceEntries=false;
        private bool continuingPagedSearch=false;
        private int resultCode=0x00;
        private int dereference=0;
        private int sizeLimit=0;
        private int timeLimit=0;
        private int nextMessageId=1;
        private int pageSize=0;
        private int maxAttributes=-1;
        private bool ignoreUnidentifiedPackets=false;
        private RCi attributes=new RCi();
        private RCi pagedAttributeNames=new RCi();
        private RCi references=new RCi();
        private bool friendlyGuid=false;
        private bool friendlySid=false;
        private bool listingUserGroups=false;
        private iPR handler=null;
        private string distinguishedName="";
        private string newSuperior="";
        private string password="";
        private string newRdn="";
        private bool deleteOldRdn=true;
        private string resultDescription="";
        private string matchedDn="";
        private string searchFilter="";
        private int searchScope=2;
        private bool returnValues=true;
        private iGe responseParser=new iGe(RHH.kzw);
        private byte[] pageCookie=RHH.kzw;
        private iGe sortControl=new iGe();
        private string sortAttributes="";
        private bool reservedFlag=false;
        private iGe pagedResultsControl=new iGe();
        private byte[] extendedName=RHH.kzw;
        private byte[] extendedValue=RHH.kzw;
        private RCi responseControlTypes=new RCi();
        private RCi responseControlValues=new RCi();
        private RCi requestControlTypes=new RCi();
        private RCi requestControlValues=new RCi();
        private string listGroupsFilter="objectclass=group";
        private string listGroupMembersFilter="objectclass=user";
        private string listComputersFilter="objectclass=computer";
        private string usersDn="";
        private string computersDn="";

        private static byte[] PagedResultsOid=RHz.Ho("1.2.840.113556.1.4.319");
        private static byte[] SortControlOid=RHz.Ho("1.2.840.113556.1.4.473");
        private static byte[] StartTlsOid=RHz.Ho("1.3.6.1.4.1.1466.20037");
        
        /**
         * Creates the component.
         *
         * @param context Runtime object.
         * @param config Configuration object.
         */
        public ixT(object context, object config) : base(context, config) {
            if(context is iPR){
                handler=(iPR)context;
            }
            // The defaults set up in Reset include port 389 and 60 passed to kO.
            Reset();
        }
        
        /**
         * Resets the state of the object to the values specified by the
         * constructor.
         */
        public override void tC(){
            Reset();
        }
        
        // Resets the state of the object to its default values.
        private void Reset(){
            tlsState=TlsIdle;
            authToken=null;
            digestAuth=null;
            ldapVersion=3; // v3 (RCF 2251)
            currentAction=0; // No outstanding action.
            abandonMessageId=0;
            nextMessageId=1;
            maxAttributes=-1;
            attributes=new RCi();
            pagedAttributeNames=new RCi();
            references=new RCi();
            reportReferenceEntries=false;
            continuingPagedSearch=false;
            distinguishedName="";
            newRdn="";
            deleteOldRdn=true;
            newSuperior="";
            password="";
            resultCode=0x00;
            resultDescription="";
            matchedDn="";
            dereference=0;
            searchFilter="";
            returnValues=true;
            searchScope=2;
            sizeLimit=0;
            timeLimit=0;
            responseParser=new iGe(RHH.kzw);
            sortAttributes="";
            sortControl=new iGe();
            pageSize=0;
            pageCookie=RHH.kzw;
            pagedResultsControl=new iGe();
            extendedName=RHH.kzw;
            extendedValue=RHH.kzw;
            ignoreUnidentifiedPackets=false;
            responseControlTypes=new RCi();
            responseControlValues=new RCi();
            requestControlTypes=new RCi();
            requestControlValues=new RCi();
            friendlyGuid=false;
            friendlySid=false;
            reservedFlag=false;
            try{
                // The default connection port for LDAP is 389.
                hK(DefaultPort);
            } catch(RBi){}
            kO(60);
            ddb=DefaultPort;
        }
        
        public override void kV(object context){
            if(context is iPR){
                handler=(iPR)context;
            }
            base.kV(context);
        }
        
        /** Gets the value of a named LDAPAttribute if it has been returned by a
         * previous search operation. 
         * The first value of the named attribute is returned.
         *
         * @param name The name of the attribute to get.
         * @return The value, or an empty string.
         */
        public string a(string name){
            for (int index=0;index<attributes.T();index++){
                // Only the first value is returned. Further values are stored under empty names
                // and do not match.
                if(((ixk)attributes.v(index)).T().Equals(name)){
                    return aR(D((ixk)attributes.v(index),false));
                }
            }
            return "";
        }
        
        /** Actions */
        /**
         * Abandons an operation.
         *
         * @param messageId Message ID of the operation to abandon.
         */
        public void I(int messageId){
            abandonMessageId=messageId;
            z(ActionAbandon);
        }

        /**
         * Performs an LDAP add request.
         */
        public void D(){
            z(ActionAdd);
        }
        
        /**
         * Performs an LDAP bind request.
         */
        public void f(){
            z(ActionBind);
        }

        /**
         * Performs an LDAP compare request.
         */
        public void n(){
            z(ActionCompare);
        }
        
        /**
         * Performs an LDAP delete request on the server.
         */
        public void c(){
            z(ActionDelete);
        }
        
        /**
         * Performs an LDAP modify request on the server.
         */
        public void a(){
            z(ActionModify);
        }

        /**
         * Performs an LDAP modifyDN request that renames the entry.
         *
         * @param rdn The new relative distinguished name for the entry.
         */
        public void g(string rdn){
            newRdn=rdn;
            newSuperior="";
            deleteOldRdn=true;
            z(ActionModifyRdn);
        }

        /**
         * Performs an LDAP modifyDN request that moves the entry under a new superior.
         *
         * @param superior The distinguished name of the new superior entry.
         */
        public void s(string superior){
            // The moved entry keeps its RDN. newSuperior is cleared afterwards so later renames do
            // not move the entry.
            newSuperior=superior;
            newRdn=GetRelativeDn(distinguishedName);
            deleteOldRdn=true;
            try{
                z(ActionModifyRdn);
            } finally {
                newSuperior="";
            }
        }

        /**
         * Performs an LDAP search request on the LDAP server.
         * @param filter The search filter.
         */
        public void X(string filter){
            if(filter==null){
                searchFilter="";
            } else if (!filter.StartsWith("(",System.StringComparison.Ordinal) || !filter.EndsWith(")",System.StringComparison.Ordinal)) {
                searchFilter="("+filter+")";
            } else {
                searchFilter=filter;
            }
            z(ActionSearch);
        }

        /**
         * Performs an LDAP unbind request.
         */
        public void e(){
            z(ActionUnbind);
        }

        /**
         * Performs an LDAP extended request on the LDAP server.
         *
         * @param oid The identifier of the extended operation.
         * @param value The encoded extended operation request data.
         */
        public void Y(string oid,byte[] value){
            extendedName=RHz.D(oid);
            extendedValue=value;
            z(ActionExtended);
        }

        private void ListGroupsInternal(){
            if(!listGroupsFilter.StartsWith("(",System.StringComparison.Ordinal) || !listGroupsFilter.EndsWith(")",System.StringComparison.Ordinal)) {
                searchFilter="("+listGroupsFilter+")";
            } else {
                searchFilter=listGroupsFilter;
            }
            z(ActionListGroups);
        }
        
        /// <summary>
        /// List the groups of the domain.
        /// </summary>
        public void Y(){            
            // The component binds and unbinds only when no session was open on entry, and the
            // finally leaves a session the caller already had.
            bool bindSession=!Ay();
            EnsureContainerDns(false,true);
            if(bindSession){f();}
            try{
                aI(usersDn);
                ListGroupsInternal();
            } finally {
                if(bindSession){e();}
            }
        }
        
        private void ListGroupMembersInternal(string groupName){
            if(!listGroupMembersFilter.StartsWith("(",System.StringComparison.Ordinal) || !listGroupMembersFilter.EndsWith(")",System.StringComparison.Ordinal)) {
                // "Domain Users" is found by primary group ID instead of memberOf, as in
                // ListUserGroupsInternal.
                if (groupName.Equals("Domain Users")) {
                    searchFilter="(&("+listGroupMembersFilter+")(primaryGroupID=513))";
                } else {
                    // The group name is escaped first for the DN and then for the filter, in that
                    // order. Reversing the order would leave DN escape backslashes unescaped
                    // inside the filter.
                    searchFilter="(&("+listGroupMembersFilter+")(memberOf="+EscapeFilterValue("CN="+EscapeDnValue(groupName)+","+distinguishedName)+"))";
                }
            } else {
                // Members
                if (groupName.Equals("Domain Users")) {
                    searchFilter="(&"+listGroupMembersFilter+"(primaryGroupID=513))";
                } else {
                    searchFilter="(&"+listGroupMembersFilter+"(memberOf="+EscapeFilterValue("CN="+EscapeDnValue(groupName)+","+distinguishedName)+"))";
                }
            }
            z(ActionListGroupMembers);
        }
        
        /// <summary>
        /// Lists the members of a group.
        /// </summary>
        /// <param name="groupName">Group's name.</param>
        public void T(string groupName){            
            bool bindSession=!Ay();
            EnsureContainerDns(false,true);
            if(bindSession){f();}
            try{
                aI(usersDn);
                ListGroupMembersInternal(groupName);
            } finally {
                if(bindSession){e();}
            }
        }
        
        private void ListUserGroupsInternal(string userName){
            listingUserGroups=true;
            string confDN = distinguishedName;
            try{
                // X already runs the search. The next line runs it a second time with the same
                // filter and replaces the attributes of the first run.
                X("(&(objectClass=user)(distinguishedName="+EscapeFilterValue("CN="+EscapeDnValue(userName)+","+distinguishedName)+"))");
                z(ActionSearch);
                RCi groups=new RCi();
                string groupId=a("primaryGroupID");
                // Append User's groups
                for(int i=0;i<attributes.T();i++){
                    if(((ixk)attributes.v(i)).T().Equals("memberOf")){
                        groups.Add(aR(D((ixk)attributes.v(i),false)));
                        i++;
                        for(;i<attributes.T() && ((ixk)attributes.v(i)).T().Equals("");i++){
                            groups.Add(aR(D((ixk)attributes.v(i),false)));
                        }
                        break;
                    }
                }
                for(int i=0;i<groups.T();i++){
                    attributes.Clear();
                    // Each group search is based at the group's parent DN. For example,
                    // "CN=G,OU=X,DC=d" gives base "OU=X,DC=d".
                    distinguishedName=RHz.IM((string)groups.s(i),((string)groups.s(i)).IndexOf(",",System.StringComparison.Ordinal)+1);
                    searchFilter="(&(objectclass=group)(distinguishedName="+EscapeFilterValue((string)groups.s(i))+"))";
                    z(ActionSearch);
                    xx(a("name"),a("description"),a("distinguishedName"));
                }
                // 513 is matched as the primary group ID used by the "Domain Users" branch. That
                // membership is not listed in memberOf, so it is looked up on its own.
                if(groupId.Equals("513")){
                    attributes.Clear();
                    distinguishedName=confDN;
                    searchFilter="(&(objectclass=group)(distinguishedName="+EscapeFilterValue("CN=Domain Users,"+distinguishedName)+"))";
                    z(ActionSearch);
                    xx(a("name"),a("description"),a("distinguishedName"));
                }
            } finally {
                listingUserGroups=false;
                distinguishedName=confDN;
            }
        }
        
        /// <summary>
        /// Lists a user's groups.
        /// </summary>
        /// <param name="username">User's name.</param>
        public void n(string username){
            bool bindSession=!Ay();
            EnsureContainerDns(false,true);
            if(bindSession){f();}
            try{
                aI(usersDn);
                ListUserGroupsInternal(username);
            } finally {
                if(bindSession){e();}
            }
        }
        
        private void ListComputersInternal(){
            if(!listComputersFilter.StartsWith("(",System.StringComparison.Ordinal) || !listComputersFilter.EndsWith(")",System.StringComparison.Ordinal)) {
                searchFilter="("+listComputersFilter+")";
            } else {
                searchFilter=listComputersFilter;
            }
            z(ActionListComputers);
        }
        
        /// <summary>
        /// List the computers of the domain.
        /// </summary>
        public void p(){            
            bool bindSession=!Ay();
            EnsureContainerDns(false,false);
            if(bindSession){f();}
            try{
                aI(computersDn);
                ListComputersInternal();
            } finally {
                if(bindSession){e();}
            }
        }
        
        private void ChangePasswordInternal(string userName,string userPassword,string newPassword){
            string confDN=distinguishedName;
            try{
                distinguishedName="CN="+EscapeDnValue(userName)+","+confDN;
                attributes.Clear();
                if(!RHz.Lx(userPassword)){
                    ixk userPassRem=new ixk("unicodePwd");
                    // The password value is sent quoted and encoded as UTF-16LE in unicodePwd.
                    string oldPass="\""+userPassword+"\"";
                    userPassRem.g(System.Text.Encoding.Unicode.GetBytes(oldPass));
                    // A known old password is sent as a delete of the old value (1) followed by an
                    // add of the new one (0). With no old password a single replace (2) is sent.
                    userPassRem.Y(1);
                    attributes.Add(userPassRem);
                }
                ixk userPass=new ixk("unicodePwd");
                string newPass="\""+newPassword+"\"";
                userPass.g(System.Text.Encoding.Unicode.GetBytes(newPass));
                // 2 is a replace when no old password was given, 0 an add paired with the delete
                // above.
                userPass.Y(RHz.Lx(userPassword)?2:0);
                attributes.Add(userPass);
                z(ActionChangePassword);
            } finally {
                distinguishedName=confDN;
            }
        }

        /// <summary>
        /// Changes a user's password.
        /// </summary>
        /// <param name="userName">The user's name.</param>
        /// <param name="userPassword">The current password of the user.</param>
        /// <param name="newPassword">The new password of the user.</param>
        public void B(string userName,string userPassword,string newPassword){            
            bool bindSession=!Ay();
            EnsureContainerDns(true,true);
            if(bindSession){f();}
            try{
                aI(usersDn);
                ChangePasswordInternal(userName,userPassword,newPassword);
            } finally {
                if(bindSession){e();}
            }
        }
        
        /** Gets the LDAP Version.
         *
         * @return The version of LDAP.
         */
        public int J(){
            return ldapVersion;
        }

        /** Sets the LDAP Version.
         * @param version The version of LDAP.
         */
        public void R(int version){
            ldapVersion=version;
        }

        protected internal override string QZ(RHB setting){
            if (setting.w("IgnoreUnidentifiedPackets")){
                if(!setting.T()){
                    ignoreUnidentifiedPackets=setting.U();
                } else {
                    // Every setting returns "" after it is set, and unknown names go to the base
                    // class.
                    return ignoreUnidentifiedPackets.ToString()??"";
                }
            } else if (setting.w("RequestControls")){
                if(!setting.T()){
                    L(setting.e(),requestControlTypes,requestControlValues);
                } else {
                    return T(requestControlTypes,requestControlValues);
                }
            } else if (setting.w("ResponseControls")){
                if(!setting.T()){
                    L(setting.e(),responseControlTypes,responseControlValues);
                } else {
                    return T(responseControlTypes,responseControlValues);
                }
            } else if (setting.w("MaxAttributes")){
                if(!setting.T()){
                    maxAttributes=setting.D();
                } else {
                    return maxAttributes.ToString()??"";
                }
            } else if (setting.w("AuthMechanism") || setting.w("AuthScheme")) {
                if(!setting.T()){
                    PV(setting.D());
                } else {
                    return X().ToString()??"";
                }
            } else if (setting.w("FriendlyGUID")) {
                if(setting.T()){
                    return Ox().ToString()??"";
                } else {
                    aF(setting.U());
                }
            } else if (setting.w("FriendlySID")) {
                if(setting.T()){
                    return OI().ToString()??"";
                } else {
                    az(setting.U());
                }
            } else if (setting.w("ListGroupsFilter")) {
                if(setting.T()){
                    return listGroupsFilter;
                } else {
                    listGroupsFilter=setting.w();
                }
            } else if (setting.w("ListGroupMembersFilter")) {
                if(setting.T()){
                    return listGroupMembersFilter;
                } else {
                    listGroupMembersFilter=setting.w();
                }
            } else if (setting.w("ListComputersFilter")) {
                if(setting.T()){
                    return listComputersFilter;
                } else {
                    listComputersFilter=setting.w();
                }
            } else if (setting.w("UsersDN")) {
                if(setting.T()){
                    return usersDn;
                } else {
                    usersDn=setting.e();
                }
            } else if (setting.w("ComputersDN")) {
                if(setting.T()){
                    return computersDn;
                } else {
                    computersDn=setting.e();
                }
            } else {
                return base.QZ(setting);
            }
            return "";
        }
        
        public override void dA(bool flag){
            base.dA(flag);
            // A connected state triggers an empty receive pass.
            if(Bx()){
                GW(RHH.kzw,false);
            }
        }
        
        /**
         * Gets whether no action is currently in progress.
         */
        public bool I(){
            return currentAction==ActionNone;
        }
        
        internal override void WG(){
            base.WG();
            // StartTLS runs right after connecting and before any LDAP request, because the
            // extended request must be the first exchange on the connection.
            if(Hc==SslExplicit){
                // attempt the StartTLS negotiation.
                extendedName=StartTlsOid;
                extendedValue=RHH.kzw;
                tlsState=TlsNegotiating;
                dA(true);
                try{
                    SendRequest(ActionExtended);
                } catch(RBi ex){
                    // Protocol errors from the extended request are rethrown with a StartTLS
                    // message. Other errors pass through unchanged.
                    if(ex.U()==k){
                        throw new RBi(k,"Explicit SSL Failed. Protocol Error.");
                    } else {
                        throw ex;
                    }
                }
                // Responses are read until the extended response handler moves the state from
                // negotiating. Losing the session ends the wait with an error.
                while (tlsState==TlsNegotiating){
                    // wait for the response sent from the server.
                    if(!Ay()){
                        throw new RBi(k,"Explicit SSL Failed. Protocol Error.");
                    }
                    ((iGH)this).p();
                }
            }
        }
        
        internal override void tE(){
            base.tE();
            Ht=0;
        }
        
        // ************************* Action states *****************************
        /**
         * @return The current action.
         */
        public int z(){
            return currentAction;
        }
        
        /** Performs an action.
         * 
         * @param action An action as declared in the action constant
         * list.
         */
        public void z(int action){
            StartAction(action);
        }
        
        // Discovers the Users and Computers containers from the default naming context.
        private void DiscoverNamingContexts(bool secure){
            // A separate instance is used so the rootDSE search (empty base, base scope) does not
            // change this object's base DN, scope or attributes.
            ixT rootNC=new ixT(null,((RHH)this).r);
            rootNC.kO(tO());
            rootNC.aP(OB());
            rootNC.aI(OD());
            rootNC.ag(Oc());
            // Secure connection is required
            if(secure){
                rootNC.Jo(true);
                rootNC.aT(Op());
                rootNC.JZ(true);
            }
            rootNC.f();
            try{
                rootNC.aI("");
                rootNC.am(0);
                rootNC.X("objectClass=*");
                // If the rootDSE has no defaultNamingContext, these become "CN=Users," and
                // "CN=Computers,", which are not empty, so EnsureContainerDns does not raise its
                // error.
                usersDn="CN=Users,"+rootNC.a("defaultNamingContext");
                computersDn="CN=Computers,"+rootNC.a("defaultNamingContext");
            } finally {
                rootNC.e();
            }
        }
        
        private void EnsureContainerDns(bool secure, bool users){
            // Discovery runs only when no container DN is set; a value already configured is never
            // replaced.
            if(usersDn.Length==0 & users){
                DiscoverNamingContexts(secure);
                if(usersDn.Length==0){
                    throw new RBi(-1,"Failed to find Users DN, please set the 'UsersDN' configuration setting.");
                }
            }
            if(computersDn.Length==0 && !users){
                DiscoverNamingContexts(secure);
                if(computersDn.Length==0){
                    throw new RBi(-1,"Failed to find Computers DN, please set the 'ComputersDN' configuration setting.");
                }
            }
        }
        
        private void MoveEntry(string superior){
            newSuperior=superior;
            newRdn=GetRelativeDn(distinguishedName);
            deleteOldRdn=false;
            try{
                z(ActionModifyRdn);
            } finally {
                newSuperior="";
            }
        }
        
        // Runs the specified action.
        private void StartAction(int action){
            if(action==ActionNone){
                tk();
                // ActionNone calls tk and returns without taking the lock or touching the result
                // fields.
                return;
            }
            // Wait for exclusive access to object
            object throttle=((RHH)this).r;
            bool throttleLocked=false;
            try{
                Monitor.Enter(throttle,ref throttleLocked);
                // Only one action runs at a time. A second caller gets error E instead of waiting,
                // and the check is made under the lock of r.
                if (currentAction!=ActionNone){
                    throw new RBi(E,"Busy performing current action.");
                }
                tE();
                /*
                 * If there is no connection, open it.
                 */
                if(((iGH)this).t==0L){
                    tr();
                }
                // Every request except bind and unbind binds first. The nested call runs and
                // clears the current action before this action is recorded.
                if(!Ay() && action!=ActionBind && action!=ActionUnbind){
                    // we are not bound, so bind first.
                    StartAction(ActionBind);
                }
                // The action is recorded before the lock is released, so concurrent callers see
                // the object as busy.
                currentAction=action;
            } finally {
                if (throttleLocked){
                    // Release the lock.
                    Monitor.Exit(throttle);
                }
            }
            // clear last response.
            matchedDn="";
            resultDescription="";
            resultCode=0x00;
            pageCookie=RHH.kzw;
            try{
                switch(action){
                    case ActionBind:
                        // The connected flag is raised for the bind exchange and then restored to
                        // its value on entry.
                        bool wasConnected=Bx();
                        try{
                            if(!Ay()){
                                WG();
                            }
                            dA(true);
                            // Initialise authToken.
                            authToken=null;
                            // This repeats while the server answers saslBindInProgress. A dropped
                            // session ends the bind without an error.
                            do{
                                PrepareAuthToken();
                                SendRequest(action);
                                if(!Ay()){
                                    return;
                                }
                            } while (resultCode==ResultSaslBindInProgress);
                            return;
                        } finally {
                            dA(wasConnected);
                        }
                    case ActionUnbind:
                        if(Ay()){
                            SendRequest(action);
                            // The session is marked unbound after the unbind request is sent,
                            // because no response is awaited.
                            kH(false);
                            return;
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
                        SendRequest(action);
                        return;
                    case ActionListGroups:
                    case ActionListGroupMembers:
                    case ActionListComputers:
                        SendRequest(ActionSearch);
                        return;
                    case ActionChangePassword:
                        // A password change is sent as a modify. It uses break rather than return,
                        // which has the same effect here.
                        SendRequest(ActionModify);
                        break;
                    default:
                        return;
                }
            }
            finally{
                // The lock is taken again so the cleanup does not interleave with another action's
                // start.
                throttle=((RHH)this).r;
                throttleLocked=false;
                try{
                    Monitor.Enter(throttle,ref throttleLocked);
                    try{
                        if(lan!=null){
                            // 201 is left as it stands. Errors from L in that case are swallowed
                            // before c is called.
                            if(lan.U()==201){
                                try{
                                    L(false,true);
                                } catch(RBi){
                                }
                            }
                            ((RHH)this).c();
                        }
                    } finally {
                        // The busy state is always cleared, also after a failure, so the next
                        // action can start.
                        currentAction=ActionNone;
                        if(((iGH)this).t!=0L){
                            tr();
                        }
                    }
                } finally {
                    if (throttleLocked){
                        // Release the lock.
                        Monitor.Exit(throttle);
                    }
                }
            }
        }
        // ************************* Action states *****************************
        
        // Obtain an authentication token for the connection.
        private void PrepareAuthToken(){
            // The first round sends an empty server token. Later rounds pass on the challenge
            // stored from the last bind response.
            string serverToken=RHz.xL(authToken==null?RHH.kzw:authToken);
            string identity="u:"+OD();
            string tokenText=null;
            switch(X()){
                case AuthDigestMd5:
                    if (authToken==null){
                        digestAuth=new ife();
                        digestAuth.L(1);
                        digestAuth.e(serverToken);
                        tokenText=digestAuth.Ed(OD(),Oc(),identity);
                    } else {
                        digestAuth.e(serverToken);
                        tokenText=digestAuth.v();
                    }
                    break;
                case AuthNtlm:
                case AuthKerberos:
                case AuthNegotiate:
                    string hostname=WH();
                    if (hostname==null || hostname.Length==0){
                        // Without an explicit SPN the service name is built from the host, for
                        // example "LDAP/dc1".
                        hostname="LDAP/"+Bu();
                    }
                    tokenText=v((X()==AuthNtlm)?"NTLM":"Kerberos",OD(),Oc(),hostname,serverToken);
                    break;
            }
            if(tokenText!=null){
                // With no token text (simple bind) authToken becomes null, so no SASL credentials
                // are attached.
                authToken=RHz.K(RHz.Ho(tokenText));
            } else { // simple authentication
                authToken=null;
            }
        }
        
        // Send an LDAP request message over the active connection.
        private void SendRequest(int action){
            ((iGH)this).E=((iGH)this).t!=0L?new iGB(nextMessageId):null;
            WriteRequest(action,((iGH)this).E);
        }
        
        // Send an LDAP request message.
        private void WriteRequest(int action,iGB pending){
            /*
             * <pre>
             * LDAPMessage ::=  SEQUENCE {
             * messageID       MessageID,
             * protocolOp      CHOICE { ... },
             * controls        [0] Controls OPTIONAL }
             *
             * MessageID ::=   INTEGER (0 .. maxInt)
             * </pre>
             */
            RBx dbg=new RBx();
            // Response controls from the previous exchange are dropped before a new request goes
            // out.
            responseControlTypes.U(0);
            responseControlValues.U(0);
            
            // Build the LDAPMessage
            iGe messageBlock=new iGe();
            iGe protocolOp=new iGe();
            iGe attributeList=new iGe();
            // The message id increases after every message built, including unbind and automatic
            // next-page requests, and is never wrapped.
            messageBlock.SL(nextMessageId++);
            
            switch(action){
                case ActionBind:
                    /*
                     * <pre>
                     * BindRequest ::= [APPLICATION 0] SEQUENCE {
                     *        version                 INTEGER (1 ..  127),
                     *        name                    LDAPDN,
                     *        authentication          AuthenticationChoice }
                     *
                     * AuthenticationChoice ::= CHOICE {
                     *        simple                  [0] OCTET STRING,
                     *        sasl                    [3] SaslCredentials }
                     *
                     * SaslCredentials  ::= SEQUENCE {
                     *        mechanism               LDAPString,
                     *        credentials             OCTET STRING OPTIONAL }
                     * </pre>
                     */
                    TraceOperation("bindRequest",nextMessageId-1,dbg);
                    TraceField(null,distinguishedName,dbg);
                    protocolOp.SL(ldapVersion);
                    protocolOp.SJ(ay(distinguishedName));
                    
                    if (X()==AuthSimple){
                        // Simple authentication.
                        TraceField("simple",null,dbg);
                        protocolOp.z(ay(password),ContextTag0);
                    } else {
                        // Sasl authentication.
                        iGe saslContents=new iGe();
                        string securityMechanism=null;
                        switch(X()){
                            case AuthDigestMd5:
                                securityMechanism="DIGEST-MD5";
                                TraceField("sasl DIGEST-MD5",null,dbg);
                                break;
                            case AuthNtlm:
                            case AuthKerberos:
                            case AuthNegotiate:
                                securityMechanism="GSS-SPNEGO";
                                TraceField("sasl GSS-SPNEGO",null,dbg);
                                break;
                        }
                        saslContents.SJ(ay(securityMechanism));
                        
                        // Attach authtoken.
                        if(authToken!=null){
                            saslContents.SJ(authToken);
                            TraceField("saslToken",FormatOctets(authToken),dbg);
                        }
                        protocolOp.v(saslContents.Jm(),SaslCredentialsTag);
                    }
                    protocolOp.Sd(BindRequestTag); // Tag the protocol operation
                    break;
                case ActionUnbind:
                    TraceOperation("unbindRequest",nextMessageId-1,dbg);
                    protocolOp.SV(UnbindRequestTag);
                    break;
                case ActionSearch:
                    TraceOperation("searchRequest",nextMessageId-1,dbg);
                    TraceField(null,distinguishedName,dbg);
                    protocolOp.SJ(ay(distinguishedName)); // Add an LDAPDN      
                    protocolOp.SE(searchScope); // Add an enumerated scope value     
                    protocolOp.SE(dereference); // Add an enumerated dereference value      
                    protocolOp.SL(sizeLimit); // Add an (integer) size limit value     
                    protocolOp.SL(timeLimit); // Add an (integer) time limit value     
                    // The protocol field is typesOnly, so it is the negation of returnValues.
                    protocolOp.SG(!returnValues); // Attributes only
                    ixm filterNode=new ixm(ay(searchFilter),0);     
                    protocolOp.SR(filterNode.s()); // Add a filter value
                    TraceField("filter",searchFilter,dbg);
                    if(continuingPagedSearch){
                        TraceField("size",pageSize.ToString()??"",dbg);
                        TraceField("pageCookie",FormatOctets(pageCookie),dbg);
                        for(int index=0;index<pagedAttributeNames.T();index++){
                            attributeList.SJ(ay((string)pagedAttributeNames.s(index)));
                        }
                    } else {
                        // Add a string to the list of requested attributes   
                        for(int index=0;index<Oq();index++){
                            attributeList.SJ(ay(Qz(index).T()));         
                        }
                        if(pageSize>0){
                            TraceField("size",pageSize.ToString()??"",dbg);
                            // clone the atttributes for the page resuls requests
                            pagedAttributeNames.Clear();
                            for(int index=0;index<Oq();index++){
                                pagedAttributeNames.Add(Qz(index).T());         
                            }
                        }
                    }
                    attributeList.Jv(); // Terminate the SEQUENCE OF value      
                    protocolOp.SR(attributeList);
                    protocolOp.Sd(SearchRequestTag); // Tag it as a searchRequest 
                    break;
                case ActionModify:
                    /*
                     * <pre>
                     * ModifyRequest ::= [APPLICATION 6] SEQUENCE {
                     *        object                  LDAPDN,
                     *        modification            SEQUENCE OF SEQUENCE {
                     *        operation               ENUMERATED {
                     *        add (0),
                     *        delete (1),
                     *        replace (2) },
                     *        modification    AttributeTypeAndValues } }
                     * </pre>
                     */
                    TraceOperation("modifyRequest",nextMessageId-1,dbg);
                    TraceField(null,distinguishedName,dbg);
                    protocolOp.SJ(ay(distinguishedName));
                    protocolOp.SR(BuildModifications(true)); // Add list of modifications.
                    protocolOp.Sd(ModifyRequestTag); // Tag it as modifyRequest
                    break;
                case ActionModifyRdn:
                    TraceOperation("modifyRDNRequest",nextMessageId-1,dbg);
                    TraceField(null,distinguishedName,dbg);
                    TraceField("newRDN",newRdn,dbg);
                    protocolOp.SJ(ay(distinguishedName));
                    protocolOp.SJ(ay(newRdn));
                    protocolOp.SG(deleteOldRdn);
                    if(newSuperior.Length!=0){
                        protocolOp.z(ay(newSuperior),ContextTag0);
                    }
                    protocolOp.Sd(ModifyDnRequestTag); // Tag it as modifyRDNRequest.
                    break;
                case ActionAdd:
                    /*
                     * <pre>
                     * AddRequest ::= [APPLICATION 8] SEQUENCE {
                     *     entry LDAPDN,
                     *     attributes AttributeList }
                     * </pre>
                     */
                    TraceOperation("addRequest",nextMessageId-1,dbg);
                    TraceField(null,distinguishedName,dbg);
                    protocolOp.SJ(ay(distinguishedName));
                    protocolOp.SR(BuildModifications(false)); // Add attributes.
                    protocolOp.Sd(AddRequestTag); // Tag it as an addRequest
                    break;
                case ActionDelete:
                    TraceOperation("delRequest",nextMessageId-1,dbg);
                    TraceField(null,distinguishedName,dbg);
                    protocolOp.z(ay(distinguishedName),DelRequestTag); // Tag it as a deleteRequest.
                    break;
                case ActionCompare:
                    TraceOperation("compareDNRequest",nextMessageId-1,dbg);
                    TraceField(null,distinguishedName,dbg);
                    /*
                     * <pre>
                     * AttributeValueAssertion ::= SEQUENCE {
                     *     attributeDesc    AttributeDescription,
                     *     assertionValue   AssertionValue }
                     * </pre>
                     */
                    attributeList.SJ(ay(Qz(0).T())); // Add the attribute name
                    attributeList.SJ(D(Qz(0),true)); // Add the attribute value
                    attributeList.Jv();
                    protocolOp.SJ(ay(distinguishedName));
                    protocolOp.SR(attributeList);
                    protocolOp.Sd(CompareRequestTag); /* Tag it as compareRequest */
                    break;
                case ActionAbandon:
                    TraceOperation("abandonRequest",nextMessageId-1,dbg);
                    TraceField("abandonMessageId",abandonMessageId.ToString()??"",dbg);
                    protocolOp.B(abandonMessageId,AbandonRequestTag);
                    break;
                case ActionExtended:
                    TraceOperation("extendedReq",nextMessageId-1,dbg);           
                    protocolOp.Sd(ExtendedRequestTag); // Tag it as an extended request.
                    protocolOp.z(extendedName,ContextTag0); // Attach the object identifier.
                    // When the value is present it is tagged [1], after the request name tagged
                    // [0].
                    if(extendedValue!=null && extendedValue.Length!=0){
                        protocolOp.z(extendedValue,ContextTag1); // Attach the optional extended data.
                    }
                    break;
            }
            messageBlock.SR(protocolOp);
            iGe controls=null;      
            // Paged and sort controls go only on searches. Both are appended, and an inactive one
            // is an empty node.
            if(action==ActionSearch){            
                if(pagedResultsControl.h()!=0 || sortControl.h()!=0){            
                    // Attach the controls parameter if at least one control is active.
                    controls=new iGe();              
                    controls.SR(pagedResultsControl);
                    controls.SR(sortControl);                
                }
            }            
            if(requestControlTypes.T()>0){            
                // add generic controls to the ldap request
                if(controls==null){                
                    controls=new iGe();              
                }
                for(int index=0;index<requestControlTypes.T();index++){
                    iGe control=new iGe();
                    control.SJ((byte[])requestControlTypes.v(index));
                    // Generic request controls are always sent as non-critical. An empty value
                    // leaves the optional controlValue out.
                    control.SG(false);
                    byte[] value=(byte[])requestControlValues.v(index);
                    if(value.Length!=0){
                        control.SJ(value);
                    }
                    control.Jv();
                    controls.SR(control);
                }
            }
            if(controls!=null){
                // Tag the controls parameter with [0]
                controls.Sd(0xa0);
                messageBlock.SR(controls);
            }
            // Terminate the PDU LDAP message
            messageBlock.Jv();
            byte[] out2=messageBlock.Jm();
            D(out2);
            
            xy(0,dbg.f(),HexDump(out2));
            // No response is awaited for unbind, or when pending is null (no connection, or a
            // continued page).
            if(action!=ActionUnbind && pending!=null){
                // Process responses until the pending request is complete.
                while(!pending.f()){
                    if(!Ay()){
                        throw new RBi(k,"Protocol error.");
                    }
                    ((iGH)this).p();
                }
            }
        }
        
        private string HexDump(byte[] data){
            RCU hex=new RCU();
            RCU xd=new RCU();
            int endIndex=data.Length;
            // The length is rounded up to a full 16-byte row. For example, 20 bytes give 32, and
            // the last 12 cells are padded.
            int fullEnd=endIndex%16==0?endIndex:endIndex+(16-(endIndex%16));
            int i=0;
            while(i<fullEnd){
                if(i>0){
                    hex.bO(RHH.d);
                }
                // Offset of the line.
                hex.bO(RHz.NR(i,4,true));
                hex.bO("  ");
                xd.c(0);
                for(int j=0;j<16;j++){
                    char c;
                    if(i<endIndex){
                        hex.bO(RHz.NR(data[i],1,true));
                        // Bytes outside printable ASCII 32..126 appear as '.' (46) in the text
                        // column.
                        c=(char)((data[i]>=32 && data[i]<=126)?data[i]:46);
                    } else {
                        hex.bO("  ");
                        c=' ';
                    }
                    hex.bO(' ');
                    xd.bO(c);
                    i++;
                }
                hex.bO("  ").bO(xd.p());
            }
            return hex.p();
        }
        
        // Matches a result code to its name.
        private string ResultCodeName(int code){
            switch(code){
                case 0: return "success("+code.ToString()+")";
                case 1: return "operationsError("+code.ToString()+")";
                case 2: return "protocolError("+code.ToString()+")";
                case 3: return "timeLimitExceeded("+code.ToString()+")";
                case 4: return "sizeLimitExceeded("+code.ToString()+")";
                case 5: return "compareFalse("+code.ToString()+")";
                case 6: return "compareTrue("+code.ToString()+")";
                case 7: return "authMethodNotSupported("+code.ToString()+")";
                case 8: return "strongerAuthRequired("+code.ToString()+")";
                case 10: return "referral("+code.ToString()+")";
                case 11: return "adminLimitExceeded("+code.ToString()+")";
                case 12: return "unavailableCriticalExtension("+code.ToString()+")";
                case 13: return "confidentialityRequired("+code.ToString()+")";
                case 14: return "saslBindInProgress("+code.ToString()+")";
                case 16: return "noSuchAttribute("+code.ToString()+")";
                case 17: return "undefinedAttributeType("+code.ToString()+")";
                case 18: return "inappropriateMatching("+code.ToString()+")";
                case 19: return "constraintViolation("+code.ToString()+")";
                case 20: return "attributeOrValueExists("+code.ToString()+")";
                case 21: return "invalidAttributeSyntax("+code.ToString()+")";
                case 32: return "noSuchObject("+code.ToString()+")";
                case 33: return "aliasProblem("+code.ToString()+")";
                case 34: return "invalidDNSyntax("+code.ToString()+")";
                case 36: return "aliasDereferencingProblem("+code.ToString()+")";
                case 48: return "inappropriateAuthentication("+code.ToString()+")";
                case 49: return "invalidCredentials("+code.ToString()+")";
                case 50: return "insufficientAccessRights("+code.ToString()+")";
                case 51: return "busy("+code.ToString()+")";
                case 52: return "unavailable("+code.ToString()+")";
                case 53: return "unwillingToPerform("+code.ToString()+")";
                case 54: return "loopDetect("+code.ToString()+")";
                case 64: return "namingViolation("+code.ToString()+")";
                case 65: return "objectClassViolation("+code.ToString()+")";
                case 66: return "notAllowedOnNonLeaf("+code.ToString()+")";
                case 67: return "notAllowedOnRDN("+code.ToString()+")";
                case 68: return "entryAlreadyExists("+code.ToString()+")";
                case 69: return "objectClassModsProhibited("+code.ToString()+")";
                case 71: return "affectsMultipleDSAs("+code.ToString()+")";
                case 80: return "other("+code.ToString()+")";
            }
            return "unknown("+code.ToString()+")";
        }
        
        private string FormatOctets(byte[] data){
            ixQ hex=new ixQ(null,new object());
            hex.B(data);
            // Octet strings in LDAP are represented in hex.
            hex.c(8);
            hex.h();
            return RHz.HD(hex.z());
        }
        
        private void TraceOperation(string name,int messageId,RBx trace){
            trace.f(name+"("+messageId.ToString()+")");
        }
        
        private void TraceField(string name,string value,RBx trace){
            if(RHz.Lx(name) && RHz.Lx(value)){
                return;
            }
            if (RHz.Lx(name) && !RHz.Lx(value)){
                trace.f(" \""+value+"\"");
                return;
            }
            if (!RHz.Lx(name) && RHz.Lx(value)){
                trace.f(" "+name);
                return;
            }
            trace.f(" "+name+"=\""+value+"\"");
        }
        
        // Generate modification list from the attributes.
        private iGe BuildModifications(bool withOperation){
            /*
             * AttributeTypeAndValues ::=SEQUENCE {
             *        type    AttributeType,
             *        vals    SET OF AttributeValue }
             */
            iGe operation=new iGe();
            iGe attCodeGroup=null;
            iGe byAttCode;
            iGe valueList=null;
            int attCode=-1;            
            // The loop runs one step past the last attribute so the group still open is closed and
            // written out.
            for(int index=0;index <= Oq();index++){                
                // A named attribute starts a new group. Unnamed attributes after it are further
                // values of the same group, as ParseAttributes stores them. For example, "cn","",
                // "" gives cn with three values.
                if(index==Oq() || Qz(index).T().Length > 0){                    
                    if(valueList!=null){                        
                        valueList.Jf();                        
                        attCodeGroup.SR(valueList);
                        attCodeGroup.Jv();                        
                        // attCode -1 marks an add request. Groups are then written as plain
                        // type-and-values, without the enclosing operation sequence.
                        if(attCode!=-1){                            
                            byAttCode=new iGe();                            
                            // 10 is the universal ENUMERATED tag. It wraps the operation code (0
                            // add, 1 delete, 2 replace) taken from the attribute.
                            byAttCode.B(attCode,10);                            
                            byAttCode.SR(attCodeGroup);
                            byAttCode.Jv();                            
                            operation.SR(byAttCode);                            
                        } else {                            
                            operation.SR(attCodeGroup);                            
                        }                    
                    }                    
                    attCodeGroup=new iGe();                    
                    valueList=new iGe();                    
                    if(index<Oq()){                        
                        // Add an LDAPString for the attribute type
                        attCodeGroup.SJ(ay(Qz(index).T()));                        
                        attCode=withOperation?Qz(index).J():-1;                          
                    }                    
                }                
                if(index<Oq()){             
                    byte[] item=D(Qz(index),true);                    
                    // Empty values are left out of delete operations of a modify request.
                    if(currentAction!=ActionModify || attCode!=1 || (item!=null && item.Length!=0)){                        
                        valueList.SJ(item);                        
                    }                        
                }
            }            
            operation.Jv();
            return operation;            
        }
        
        // Escapes an attribute value for use in a distinguished name (RFC 4514).
        private static string EscapeDnValue(string value){
            if(value==null){
                return "";
            }
            StringBuilder sb=new StringBuilder();
            for(int i=0;i<value.Length;i++){
                char c=value[i];
                if(c=='\0'){
                    sb.Append("\\00");
                } else if(",+\"\\<>;=".IndexOf(c)>=0 || (i==0 && (c=='#' || c==' ')) || (i==value.Length-1 && c==' ')){
                    sb.Append('\\').Append(c);
                } else {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        
        // Escapes an assertion value for use in a search filter (RFC 4515).
        private static string EscapeFilterValue(string value){
            if(value==null){
                return "";
            }
            StringBuilder sb=new StringBuilder();
            foreach(char c in value){
                switch(c){
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\\': sb.Append("\\5c"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
        
        // Extracts the relative distinguished name from a distinguished name.
        private string GetRelativeDn(string fullDn){
            string relativeDN="";
            bool deduceDN=true;
            bool startsInQuote=false;
            // The scan copies up to the first ',' after '=' that is not inside quotes and not
            // escaped with a backslash. For example, CN="a,b",OU=x gives CN="a,b".
            for(int i=0;i<fullDn.Length;i++){
                char key=fullDn[i];
                if(deduceDN){
                    if(key=='='){
                        deduceDN=false;
                    }
                    relativeDN+=key.ToString();
                } else if(startsInQuote){
                    if(key=='"'){
                        startsInQuote=false;
                    }
                    relativeDN+=key.ToString();
                } else if(key=='\\' && i+1<fullDn.Length){
                    relativeDN+=key.ToString()+fullDn[++i].ToString();
                } else if(key=='"'){
                    startsInQuote=true;
                    relativeDN+=key.ToString();
                } else {
                    if(key==','){
                        deduceDN=true;
                        break;
                    }
                    relativeDN+=key.ToString();
                }
            }
            return relativeDN;
        }
        
        // Generate the attribute list of a search entry.
        private void ParseAttributes(iGe sequence){
            attributes=new RCi();
            for(int index=0;;index++){
                // Each LDAPAttribute sequence (repeated element).
                iGe set=sequence.Y(index,447);
                if(set==null){
                    return;
                }
                iGe valueSet=set.T(1);
                byte[] firstValue=RHH.kzw;
                // An attribute with an empty value set keeps the empty first value.
                try{
                    firstValue=valueSet.R(0);
                } catch(RBi){}
                // maxAttributes of -1 means no limit. Otherwise the limit counts stored values
                // (first values and extra ones), not distinct attributes.
                if(maxAttributes==-1 || attributes.T()<maxAttributes){
                    attributes.Add(new ixk(this,aR(set.R(0)),firstValue,0));
                }
                for(int j=1;;j++){
                    byte[] value=valueSet.h(j,447);
                    if(value==null){
                        break;
                    }
                    if(maxAttributes!=-1){
                        if(attributes.T()>=maxAttributes){
                            continue;
                        }
                    }
                    // Extra values are stored with an empty name. The a() lookup and
                    // ListUserGroupsInternal rely on this to find an attribute's further values.
                    attributes.Add(new ixk(this,"",value,0));
                }
            }
        }
        
        /**
         * Obtains an LDAP attribute with the specified index.
         *
         * @param index The index position of the attribute to retrieve.
         * @return An object that describes the attribute.
         */
        public ixk Qz(int index){
            aE(index);
            return (ixk)attributes.v(index);
        }
        
        // Check attribute index.
        internal void aE(int index){
            if(index<0 || index>=attributes.T()){
                throw new RBi(202,"Invalid LDAPAttributeIndex.");
            }
        }
        
        /**
         * Gets the attributes.
         * @return The attributes of this entry.
         */
        public RCi OO(){
            return attributes;
        }
        
        /**
         * Gets the attribute count.
         * @return The count of attributes in this entry.
         */
        public int Oq(){
            return attributes.T();
        }
        
        private void SetAttributeCount(int count){
            if(count<0){
                throw new RBi(202,"Invalid LDAPAttributeCount.");
            }
            attributes.U(count);
        }
        
        /**
         * Adds an LDAPAttribute to this object.
         *
         * @param attr The attribute to add to this object.
         */
        public void aa(ixk attr){
            attr.e(this);
            attributes.Add(attr);
        }
        
        /**
         * Removes the LDAPAttribute at the specified index.
         *
         * @param index The index of the attribute to remove from this object.
         */
        public void aH(int index){
            attributes.ky(index);
        }
        
        /**
         * Obtains an LDAP reference with the specified index.
         *
         * @param index The index position of the reference to retrieve.
         * @return An object that describes the reference.
         */
        public ixV al(int index){
            ab(index);
            return (ixV)references.v(index);
        }
        
        // Check reference index and create a reference.
        internal void ab(int index){
            if(index<0 || index>=references.T()){
                throw new RBi(202,"Invalid LDAPReferenceIndex.");
            }
            // Empty reference slots are filled with an empty reference on first access.
            if(references.v(index)==null){
                references.Y(new ixV(),index);
            }
        }
        
        /**
         * Gets the references.
         * @return The references of this entry.
         */
        public RCi OH(){
            return references;
        }
        
        /**
         * Gets the reference count.
         * @return The count of references.
         */
        public int OW(){
            return references.T();
        }
        
        /**
         * Gets the distinguished name of the active entry.
         * @return The distinguishedName.
         */
        public string OD(){
            return distinguishedName;
        }
        
        
        /**
         * Sets the distinguished name of the active entry.
         *
         * @param dn The distinguishedName for the entry.
         */
        public void aI(string dn){
            distinguishedName=dn!=null?dn:"";
        }
        
        /**
         * Gets whether the old relative distinguished name is deleted on a modifyDN request.
         */
        public bool Of(){
            return deleteOldRdn;
        }
        
        
        /**
         * Sets whether the old relative distinguished name is deleted on a modifyDN request.
         */
        public void au(bool flag){
            deleteOldRdn=flag;
        }
        
        /**
         * Gets the messageID for the next request.
         * @return The next message identifier.
         */
        public int Ot(){
            return nextMessageId;
        }
        
        /**
         * Specifies the next message id.
         * @param id The next message id.
         */
        public void aC(int id){
            nextMessageId=id;
        }
        
        /**
         * Gets the new relative distinguished name for a modifyDN request.
         */
        public string On(){
            return newRdn;
        }
        
        /**
         * Sets the new relative distinguished name for a modifyDN request.
         */
        public void aW(string rdn){
            newRdn=rdn!=null?rdn:"";
        }
        
        /**
         * Gets the password the client uses when binding to the server.
         *
         * @return The password.
         */
        public string Oc(){
            return password;
        }
        
        /**
         * Sets the password that will be used if a bind request is generated.
         *
         * @param value The password.
         */
        public void ag(string value){
            password=value!=null?value:"";
        }
        
        /**
         * Sets the authentication mechanism; an unknown mechanism selects
         * simple authentication.
         * @param method The authentication method to request.
         */
        public override void PV(int method){
            // Negotiate (6) lies above AuthLimit and is allowed on its own. Any other value
            // outside 0..3 falls back to simple.
            if(method!=AuthNegotiate){
                if(method<0 || method>=AuthLimit){
                    method=AuthSimple;
                }
            }
            base.PV(method);
        }
        
        /**
         * Gets the character set encoding used by this message.
         */
        public override string Ad(){
            if(ldapVersion>=LdapVersion3){
                // UTF-8 if V3 or above
                return "UTF-8";
            } else { // Else return local system encoding.
                return ((RHH)this).u.c();
            }
        }
        
        /**
         * Gets the result code of the last operation.
         */
        public int OV(){
            return resultCode;
        }

        /**
         * Gets the result description of the last operation.
         */
        public string Oa(){
            return resultDescription;
        }
        
        /**
         * Gets the matched distinguished name of the last response.
         */
        public string Ok(){
            return matchedDn;
        }
        
        /**
         * Returns the constraint on alias dereferencing during a LDAP search.
         */
        public int Oe(){
            return dereference;
        }

        /**
         * Sets the constraint on alias dereferencing during a LDAP search.
         */
        public void @as(int value){
            dereference=value;
        }

        /**
         * Retrieves the flag that determines if attribute values will be returned with a search.
         */
        public bool OG(){
            return returnValues;
        }

        /**
         * Sets the flag that determines if attribute values will be returned with the search.
         */
        public void aX(bool flag){
            returnValues=flag;
        }

        /**
         * Gets the scope of the search performed.
         */
        public int Os(){
            return searchScope;
        }

        /**
         * Sets the scope of the search performed.
         */
        public void am(int scope){
            searchScope=scope;
        }

        /**
         * Gets the size limit for the search result.
         */
        public int Or(){
            return sizeLimit;
        }
        
        /**
         * Sets the size limit for the search result.
         */
        public void aD(int limit){
            sizeLimit=limit;
        }

        /**
         * Gets the time limit for the search.
         */
        public int OY(){
            return timeLimit;
        }
    
        /**
         * Sets the time limit for the search.
         */
        public void aO(int limit){
            timeLimit=limit;
        }
        
        /**
         * Gets the server host.
         */
        public string OB(){
            return Bu();
        }

        /**
         * Sets the server host.
         */
        public void aP(string host){
            ku(host);
        }

        /**
         * Gets the server port.
         */
        public int Op(){
            return Be();
        }

        /**
         * Sets the server port.
         */
        public void aT(int port){
            hK(port);
        }
    
        // Utilities.
        /**
         * Parses a list of controls and their values.
         */
        public void L(string text,RCi types,RCi values){
            RCk token=new RCk(text);
            ixQ bcode=new ixQ(null,((RHH)this).r);
            bcode.c(8);
            types.U(0);
            values.U(0);
            while(token.e()){
                string name=token.v(); // oid
                byte[] binParams=RHH.kzw;
                if(token.e()){
                    bcode.L(RHz.Ho(token.v()));
                    bcode.ve(1);
                    binParams=bcode.X();
                }
                types.T(RHz.Ho(name));
                values.T(binParams);
            }
        }
        
        /**
         * Formats a list of controls and their values.
         */
        public string T(RCi types,RCi values){
            RCU line=new RCU();
            ixQ sDEROctetString=new ixQ(null,((RHH)this).r);
            sDEROctetString.c(8);
            for(int index=0;index<types.T();index++){
                sDEROctetString.B((byte[])values.v(index));
                sDEROctetString.ve(2);
                line.bO(RHz.HD((byte[])types.v(index)));
                line.bO(' ');
                byte[] hv=sDEROctetString.z();
                string sval=hv.Length!=0?RHz.HD(hv):"-";
                line.bO(sval);
            }
            return line.p();
        }
        
        /**
         * Gets the sort attributes.
         */
        public string Ol(){
            return sortAttributes;
        }
        
        /**
         * Sets the sort attributes and builds the sort control.
         */
        public void ak(string value){
            /*
             * <pre>
             * SortKeyList ::= SEQUENCE OF SEQUENCE {
             *     attributeType   AttributeDescription,
             *     orderingRule    [0] MatchingRuleId OPTIONAL,
             *     reverseOrder    [1] BOOLEAN DEFAULT FALSE }
             * </pre>
             */ 
            sortControl=new iGe();
            sortAttributes=RHz.L(value);
            if(sortAttributes.Length==0){
                return;
            }
            RCk st=new RCk(RHz.L(sortAttributes));
            iGe sortKeyComponent=new iGe();
            while (st.e()){
                string reverseOrder=null;
                string matchingRule=st.v();
                bool reverse=matchingRule.StartsWith("-",System.StringComparison.Ordinal);
                if(reverse){
                    matchingRule=RHz.IM(matchingRule,1);
                }
                int delim=matchingRule.IndexOf("/",System.StringComparison.Ordinal);
                if(delim!=-1){
                    reverseOrder=RHz.IM(matchingRule,delim+1);
                    matchingRule=RHz.Nv(matchingRule,0,delim);
                }
                iGe keyAttrDesc=new iGe();
                keyAttrDesc.SJ(((RHH)this).u.c(matchingRule));
                // orderingRule
                if(reverseOrder!=null){
                    keyAttrDesc.z(((RHH)this).u.c(reverseOrder),ContextTag0);
                }
                // reverse order
                keyAttrDesc.g(reverse,ContextTag1);
                keyAttrDesc.Jv();
                sortKeyComponent.SR(keyAttrDesc);
            }
            sortKeyComponent.Jv();            
            // Create the control sequence OID
            sortControl.SJ(SortControlOid);
            // Give it a default criticality value.
            sortControl.SG(false);
            // Create a sequence for the object attached.                
            sortControl.SJ(sortKeyComponent.Jm());
            sortControl.Jv();
        }
        
        // Builds the paged results control.
        internal void OJ(){
            pagedResultsControl=new iGe();            
            if(pageSize==0){  
                // No paged requests are being made.
                return;                 
            }            
            iGe pageControls=new iGe(); 
            pageControls.SL(pageSize);                    
            pageControls.SJ(pageCookie);
            // Terminate this control sequence
            pageControls.Jv();
            // Create the control sequence OID
            pagedResultsControl.SJ(PagedResultsOid);
            // Give it a default criticality value.
            pagedResultsControl.SG(false);
            // Create a sequence for the object attached.                
            pagedResultsControl.SJ(pageControls.Jm());
            pagedResultsControl.Jv();
        }

        /**
         * Gets the size of the pages that are being queried.
         * @return The page size being used or 0 if no page range is in use.
         */
        public int Om(){
            return pageSize;
        }

        /**
         * Specifies the number of entries per page that are to be returned from the server.
         * If a page size of 0 then page controlled searches are disabled.
         * @param size The page size to use.
         */
        public void aJ(int size){
            pageSize=size;
            // A new page size restarts paging from the first page.
            pageCookie=RHH.kzw; // Reset the cookie to be empty.
            OJ(); // Update the paged results control
        }
        
        internal static string an(int code){
            switch(code){
                case 0: return "[ok]";
                case 1: return "[operations error]";
                case 2: return "[protocol error]";
                case 3: return "[time limit exceeded]";
                case 4: return "[size limit exceeded]";
                case 5: return "[false]";
                case 6: return "[true]";
                case 7: return "[auth method not supported]";
                case 8: return "[strong auth required]";
                case 16: return "[no such attribute]";
                case 17: return "[undefined attribute type]";
                case 18: return "[inappropriate matching]";
                case 19: return "[constraint violation]";
                case 20: return "[attribute or value exists]";
                case 21: return "[invalid attribute syntax]";
                case 32: return "[no such object]";
                case 33: return "[alias problem]";
                case 34: return "[invalid dn syntax]";
                case 35: return "[is leaf]";
                case 36: return "[alias dereferencing problem]";
                case 48: return "[inappropriate authentication]";
                case 49: return "[invalid credentials]";
                case 50: return "[insufficient access rights]";
                case 51: return "[busy]";
                case 52: return "[unavailable]";
                case 53: return "[unwilling to perform]";
                case 54: return "[loop detect]";
                case 64: return "[naming violation]";
                case 65: return "[object class violation]";
                case 66: return "[not allowed on non leaf]";
                case 67: return "[not allowed on rdn]";
                case 68: return "[entry already exists]";
                case 69: return "[object class mods prohibited]";
                case 80: return "[other]";
            }
            return "";
        }
        
        // Reads the controls of a response.
        internal void aV(iGe sequence){
            /*
             * <pre>
             * Control ::= 
             *       SEQUENCE {
             *               controlType             LDAPOID,
             *               criticality             BOOLEAN DEFAULT FALSE,
             *               controlValue            OCTET STRING OPTIONAL }
             * </pre>
             */
            iGe control=null;
            iGe valueSet=null;
            byte[] effectedControlType;
            byte[] effectedControlValue;
            for(int index=0;;index++){
                try{
                    // Each control sequence (repeated element).
                    control=sequence.T(index);
                    // Retrieve the mandatory control type
                    effectedControlType=control.R(0);
                    int objIndex=1;
                    
                    try{
                        valueSet=control.T(objIndex);
                    } catch(RBi){} // Ignore if the control does not have the optional value.
                    
                    // If this was the criticality, the next index has to be investigated.
                    if(valueSet!=null && valueSet.h()==1){
                        try{
                            valueSet=control.T(++objIndex);
                        } catch(RBi){} // Ignore if the control does not have the optional value.
                    }
                    effectedControlValue=valueSet!=null?control.R(objIndex):RHH.kzw;
                } catch(RBi){
                    // reached end of set.
                    break;
                }
                try{
                    // A paged control's cookie is stored for the next page. While paging is active
                    // it is not passed on as a response control.
                    if (RBV.w(effectedControlType,PagedResultsOid)){
                        valueSet.v();
                        pageCookie=valueSet.R(1); // cookie from the Control Value   
                        if(pagedResultsControl.h()!=0){
                            continue;
                        }
                    }
                    responseControlTypes.T(effectedControlType);
                    responseControlValues.T(effectedControlValue);
                } catch(RBi){
                }
            }
        }
        
    // ************************** Communication functions ***************************
        // Read the references of a response.
        private void ParseReferences(int responseTag,iGe sequence,int messageId){
            try{
                references.Clear();
                // Reading stops with the exception thrown past the last element. For searchResRef
                // each URL is forwarded, and with reportReferenceEntries it is also reported as an
                // entry.
                for(int index=0;true;index++){
                    string reference=aR(sequence.R(index));
                    references.Add(new ixV(reference));
                    if(responseTag==SearchResRefTag){
                        g(messageId,reference);
                        if(reportReferenceEntries){
                            X(messageId,reference);
                        }
                    }
                }
            } catch(RBi) { // end of the sequence.
            }
        }
        
        // Creates a BER byte array encoded attribute.
        public byte[] D(ixk attr,bool withValues){
            // A pending string value is encoded with the current version's encoding before it is
            // read.
            if(attr.B()!=null){
                byte[] encoded=ay(attr.B());
                attr.U(encoded);
                attr.e(this);
            }
            if(!withValues){
                return attr.c();
            }
            return attr.a(); // Attributes types and values
        }
        
        /**
         * Decodes a string.
         * @param data The encoded string.
         * @return The string.
         */
        public string aR(byte[] data){
            // From version 3 on, strings are UTF-8; earlier versions use the local encoding, as in
            // ay.
            if(ldapVersion>=LdapVersion3){
                // UTF-8 encoding of LDAPv3 strings. 
                return RHz.HN(data); //UTF-8
            } else {// V2
                return RHz.HB(data); //LOCAL MACHINE Encoding 
            }
        }
        /**
         * Encodes a string.
         * @param source A string to be encoded.
         */
        public byte[] ay(string source){
            if(ldapVersion>=LdapVersion3){
                return RHz.Hr(source); //UTF-8.
            } else {
                return RHz.Hf(source); //LOCAL MACHINE Encoding 
            }
        }
            
        /** Should this create friendly guids.
         * @return True if guids are to be converted to friendly guids.
         */
        public bool Ox(){
            return friendlyGuid;
        }
        
        /** Should this object create friendly guids.
         *
         * @param flag True to create friendly guids.
         */
        public void aF(bool flag){
            friendlyGuid=flag;
        }
        
        /** Should this create friendly sids.
         * @return True if sids are to be converted to friendly sids.
         */
        public bool OI(){
            return friendlySid;
        }
        
        /** Should this object create friendly sids.
         *
         * @param flag True to create friendly sids.
         */
        public void az(bool flag){
            friendlySid=flag;
        }
          
        /**
         * Processes received data.
         *
         * @param data The received octets.
         * @param flag Unused.
         */
        public override void GW(byte[] data,bool flag){
            // feed the response octets to the response decoder
            responseParser.a(data);
            try{
                // eat out all the sequences from this response
                while(responseParser.q()){
                    if(!Bx()){
                        return;
                    }
                    // Each pass decodes one complete LDAPMessage; several can arrive in one read,
                    // so the loop drains every one the parser holds before it resets.
                    iGe dNode = responseParser.p();
                    int msgid=dNode.L(0); // Always at position 0       
                    // With IgnoreUnidentifiedPackets set, a message whose id differs from the
                    // pending request, or that arrives after it completed, ends processing of the
                    // whole buffer, not just that one message.
                    if(ignoreUnidentifiedPackets && ((iGH)this).E!=null){
                        if(((iGH)this).E.c()!=msgid || ((iGH)this).E.f()){
                            // not the expected message; discard it.
                            return;
                        }
                    }
                    iGe tempnode=dNode.T(1); // the protocol operation.

                    // The tag decides the decoding below. The trace switch, the result switch and
                    // the controls switch all key on this same value, so a new response type must
                    // be added to each of them.
                    int iNtemp=tempnode.h();          
                    RBx dbg=new RBx();
                    switch(iNtemp){
                        case BindResponseTag:
                            TraceOperation("bindResponse",msgid,dbg);
                            break;
                        case ModifyResponseTag:
                            TraceOperation("modifyResponse",msgid,dbg);
                            break;
                        case AddResponseTag:
                            TraceOperation("addResponse",msgid,dbg);
                            break;
                        case DelResponseTag:
                            TraceOperation("delResponse",msgid,dbg);
                            break;
                        case ModifyDnResponseTag:
                            TraceOperation("modifyRDNResponse",msgid,dbg);
                            break;
                        case CompareResponseTag:
                            TraceOperation("compareDNResponse",msgid,dbg);
                            break;
                        case SearchResDoneTag:
                            TraceOperation("searchResDone",msgid,dbg);
                            break;
                        case SearchResRefTag:
                            TraceOperation("searchResRef",msgid,dbg);
                            break;
                        case SearchResEntryTag:
                            TraceOperation("searchResEntry",msgid,dbg);
                            break;
                        case ExtendedResponseTag:
                            TraceOperation("extendedResp",msgid,dbg);
                            break;
                    }
                    
                    switch(iNtemp){
                        /*
                         * LDAPResult ::= SEQUENCE {
                         * resultCode (ENUMERATED) ..0
                         * matchedDN (STRING)      ..1
                         * errorMessage (STRING)   ..2
                         * referral (SEQUENCE)     ..3   OPTIONAL
                         * }
                         */             
                        case BindResponseTag:     
                        case SearchResDoneTag:     
                        case ModifyResponseTag:     
                        case AddResponseTag:     
                        case DelResponseTag:     
                        case ModifyDnResponseTag:     
                        case CompareResponseTag:         
                            resultCode=tempnode.L(0); // get the ldap resultCode      
                            TraceField(ResultCodeName(resultCode),null,dbg);
                            matchedDn=aR(tempnode.R(1)); // get LDAP matchedDN      
                            TraceField(null,matchedDn,dbg);        
                            resultDescription=aR(tempnode.R(2)); // get LDAP errorMessage      
                            if(resultDescription.Length==0){          
                                resultDescription=an(resultCode);      
                            } else {        
                                TraceField("desc",resultDescription,dbg);
                            }       
                            // SASL multi-step binds keep the server challenge in authToken. The
                            // bind loop in StartAction resends while the result code stays
                            // saslBindInProgress (14), and PrepareAuthToken consumes the token on
                            // the next round.
                            if(resultCode==ResultSaslBindInProgress){          
                                authToken=tempnode.R(3); // get server authtoken          
                                TraceField("saslToken",FormatOctets(authToken),dbg);
                                if(((iGH)this).E!=null){                   
                                    ((iGH)this).E.q(true);
                                }
                            } else {               
                                // Referrals are optional in an LDAPResult, so any failure to read
                                // element 3 leaves the current references list as it is.
                                try{
                                    // Read the referrals.
                                    ParseReferences(SearchResDoneTag,tempnode.T(3),msgid);
                                } catch(Exception){
                                }
                                // searchResDone is held back here because its completion is
                                // reported after the response controls are read. That is where the
                                // paging cookie decides whether another page follows.
                                if(iNtemp!=SearchResDoneTag){                  
                                    U(msgid,matchedDn,resultCode,resultDescription);                   
                                    // The list is replaced rather than cleared, because the
                                    // handler may still hold the list it was given.
                                    references=new RCi();                  
                                    if(((iGH)this).E!=null){                     
                                        ((iGH)this).E.q(true);                 
                                    }            
                                }            
                            }            
                            break;
                        case SearchResRefTag:     
                            ParseReferences(SearchResRefTag,tempnode,msgid);      
                            break;
                        case SearchResEntryTag:       
                            matchedDn=aR(tempnode.R(0)); // get LDAP ObjectName        
                            TraceField(null,matchedDn,dbg);
                            iGe sequence=tempnode.T(1);
                            ParseAttributes(sequence);                 
                            // The list actions share the search wire format. The current action
                            // picks which handler event receives each entry.
                            if(currentAction==ActionListGroups){ /* the list groups action */      
                                xx(a("name"),a("description"),a("distinguishedName"));
                            } else if (currentAction==ActionListGroupMembers){ /* the list group members action */
                                 g(a("name"),a("description"),a("lastLogon"),a("memberOf"),a("distinguishedName"));
                            } else if (currentAction==ActionListComputers){ /* the list computers action */
                                string countLogon=a("logonCount");
                                // An absent logonCount counts as 0. A non-numeric value makes
                                // int.Parse throw FormatException, which the RBi catch below does
                                // not handle.
                                int count=countLogon.Length==0?0:int.Parse(countLogon);
                                U(a("name"),a("operatingSystem"),a("lastLogon"),count,a("distinguishedName"));
                            } else {
                                // While user groups are being listed, the inner searches report
                                // only through the group event, so plain entry events are
                                // suppressed.
                                if (!listingUserGroups){
                                    // Write the search entry result
                                    X(msgid,matchedDn);
                                }
                            }
                            break;
                        case ExtendedResponseTag:       
                            resultCode=tempnode.L(0); // get the ldap resultCode       
                            TraceField(ResultCodeName(resultCode),null,dbg);      
                            matchedDn=aR(tempnode.R(1));// get LDAP matchedDN       
                            TraceField(null,matchedDn,dbg);        
                            resultDescription=aR(tempnode.R(2));// get LDAP errorMessage        			
                            if(resultDescription.Length==0){          
                                resultDescription=an(resultCode);      
                            } else {        
                                TraceField("desc",resultDescription,dbg);
                            }        
                            
                            try{
                                // Get the optional responseName
                                extendedName=tempnode.R(3);
                            } catch(RBi){
                                extendedName=RHH.kzw;
                            }
                            try{
                                // Get the optional responseValue
                                extendedValue=tempnode.R(4);
                            } catch(RBi){
                                extendedValue=RHH.kzw;
                            }
                            
                            // During StartTLS the extended response is consumed internally and
                            // never reaches the handler. On success the secure layer is started
                            // before the state becomes established, and that state change ends the
                            // wait loop in WG.
                            if(tlsState==TlsNegotiating){
                                // An empty responseName is accepted; only a name other than the
                                // StartTLS OID is treated as a protocol error.
                                if(extendedName.Length!=0 && !RBV.w(extendedName,StartTlsOid)){
                                    kZ(new RBi(k,"Protocol error."));
                                } else if(resultCode!=ResultSuccess){                 
                                    string fbd="Cannot establish secure connection. Server error code ["+resultCode.ToString()+"]";
                                    kZ(new RBi(k,fbd));
                                } else {   /* Explicit SSL Success */                 
                                    sP();                 
                                    tlsState=TlsEstablished;                           
                                }
                                // The exchanged name and value are cleared so a later extended
                                // request does not reuse the StartTLS OID.
                                extendedValue=extendedName=RHH.kzw;            
                            } else {
                                q(msgid,matchedDn,resultCode,resultDescription,((RHH)this).u.X(extendedName),extendedValue);            
                            } 
                            if(((iGH)this).E!=null){             
                                ((iGH)this).E.q(true);            
                            }
                            break;
                        default:            
                            /* Set variables for a bad response */            
                            resultCode=k;            
                            // An unknown tag sets result code k, reports the error and passes lan
                            // to GP. Processing of the buffer then continues with the next switch,
                            // which ignores the unknown tag.
                            resultDescription="unknown response type: "+tempnode.h().ToString()+".";            
                            TraceField(resultDescription,null,dbg);
                            kZ(new RBi(k,"LDAP protocol error. "+resultDescription));            
                            GP(lan);            
                            break;      
                    }
                    switch(iNtemp){     
                        case BindResponseTag:         
                        case ModifyResponseTag:         
                        case AddResponseTag:         
                        case DelResponseTag:         
                        case ModifyDnResponseTag:         
                        case CompareResponseTag:         
                            try{            
                                aV(dNode.T(2));         
                            } catch(RBi){            
                                // no controls present.        
                            }     
                            break;                 
                        case SearchResDoneTag:            
                            // The cookie is reset first so that a searchResDone without a paged
                            // control reads as the last page, even when an earlier page left a
                            // cookie.
                            pageCookie=RHH.kzw;            
                            try{
                                aV(dNode.T(2));
                            } catch(RBi){}            
                            // A non-empty cookie means the server holds more pages. The handler
                            // may set fbe[0] to stop, and paging goes on only while a paged
                            // control is active.
                            if(pageCookie.Length!=0){ // i.e. there are more pages to come              
                                TraceField("pageCookie",FormatOctets(pageCookie),dbg);
                                bool[] fbe=new bool[1];  
                                Y(msgid,matchedDn,resultCode,resultDescription,fbe);
                                if(pagedResultsControl.h()!=0 && !fbe[0]){                 
                                    // The control is rebuilt so it carries the cookie just
                                    // received. The next request reuses pagedAttributeNames,
                                    // because attributes now holds entry data and no longer the
                                    // requested names.
                                    OJ(); // create the paged search controls                 
                                    try{                    
                                        continuingPagedSearch=true;                    
                                        // A null pending object means this nested write does not
                                        // wait. Its responses are handled by the same receive loop
                                        // that is already running.
                                        WriteRequest(ActionSearch,null); // Request the next page                 
                                    } finally {                    
                                        continuingPagedSearch=false; // Revert the settings                
                                    }               
                                }else {               
                                    if(((iGH)this).E!=null){                    
                                        ((iGH)this).E.q(true);                 
                                    }              
                                }            
                            } else {               
                                T(msgid,matchedDn,resultCode,resultDescription);                
                                // pageCookie is empty here, so OJ gives a control that carries no
                                // cookie (or no control when pageSize is 0). The next search then
                                // starts from the first page.
                                OJ(); // Cannot have the paged results control remain active                 
                                references=new RCi();                
                                if(((iGH)this).E!=null){                    
                                    ((iGH)this).E.q(true);                 
                                }             
                            }             
                            break; 
                    }
                    xy(1,dbg.f(),HexDump(dNode.cgu));
                }
            } catch(RBi fbe){
                GP(fbe);
            }
            // The parser is reset after every buffer, also after an error or an early return. Any
            // bytes of a partial message still held are dropped with it.
            responseParser.s(); // resets the parser.
        }
        
        /**
         * Notify handler of an error.
         * @param errorCode The error number.
         * @param errorMessage The error message.
         */
        public override void mj(int errorCode,string errorMessage){
            if(handler!=null){
                handler.yl(errorCode,errorMessage);
            }
        }
        
        public override void yH(string message,int code,string text,string detail){
            if(handler!=null){
                handler.tb(message,code,text);
            }
        }
        
        public override void mZ(int code,string text){
            if(handler!=null){
                handler.yC(code,text);
            }
        }
        
        public override void FG(int errorCode,string errorMessage){
            if(handler!=null){
                handler.yF(errorCode,errorMessage);
            }
        }
        
        /** Forward a result to a controlling handler.
         * @param messageId The message identification number.
         * @param dn The matched distinguished name.
         * @param errorCode The server resulting error number.
         * @param errorMessage The server resulting error message.
         */
        public void U(int messageId,string dn,int errorCode,string errorMessage){
            if(handler!=null){
                handler.tb(messageId,dn,errorCode,errorMessage);
            }
        }
        
        /** Forward a search entry to a controlling handler.
         * @param messageId The message identification number.
         * @param dn The distinguished name.
         */
        public void X(int messageId,string dn){
            if(handler!=null){
                handler.yt(messageId,dn);
            }
        }
        
        /** Forward a search reference to a controlling handler.
         * @param messageId The message identification number.
         * @param reference The reference.
         */                                                                                                                                                 
        public void g(int messageId,string reference){
            if(handler!=null){
                handler.yW(messageId,reference);
            }
        }
        
        /** Forward a search completion to a controlling handler.
         * @param messageId The message identification number.
         * @param dn The matched distinguished name.
         * @param errorCode The server resulting error number.
         * @param errorMessage The server resulting error message.
         */
        public void T(int messageId,string dn,int errorCode,string errorMessage){
            if(handler!=null){
                handler.tH(messageId,dn,errorCode,errorMessage);
            }
        }
        
        /** Forward a search page to a controlling handler.
         * @param messageId The message identification number.
         * @param dn The matched distinguished name.
         * @param errorCode The server resulting error number.
         * @param errorMessage The server resulting error message.
         * @param cancel Out parameter telling whether to stop paging.
         */
        public void Y(int messageId,string dn,int errorCode,string errorMessage,bool[] cancel){
            if(handler!=null){
                handler.FW(messageId,dn,errorCode,errorMessage,cancel);
            }
        }
        
        /** Forward an extended response to a controlling handler.
         * @param messageId The message identification number.
         * @param dn The matched distinguished name.
         * @param errorCode The server resulting error number.
         * @param errorMessage The server resulting error message.
         * @param responseName The name of the response.
         * @param responseValue The response value.
         */
        public void q(int messageId,string dn,int errorCode,string errorMessage,string responseName,byte[] responseValue){
            if(handler!=null){
                handler.CN(messageId,dn,errorCode,errorMessage,responseName,responseValue);
            }
        }
        
        /** Forward a protocol trace to a controlling handler.
         * @param direction 0 for sent data, 1 for received data.
         * @param description The decoded message.
         * @param dump The hex dump of the message.
         */
        public void xy(int direction,string description,string dump){
            if(handler!=null){
                handler.tj(direction,description,dump);
            }
        }
        
        /** Forward a group to a controlling handler.
         * @param name The name of the group.
         * @param description The description.
         * @param dn The distinguished name.
         */
        public void xx(string name,string description,string dn){
            if(handler!=null){
                handler.tH(name,description,dn);
            }
        }
        
        /** Forward a user to a controlling handler.
         * @param name The common name of the user.
         * @param description The user's description.
         * @param lastLogon The last logon time of the user.
         * @param memberOf The groups this user is a member of.
         * @param dn The user's distinguished name.
         */
        public void g(string name,string description,string lastLogon,string memberOf,string dn){
            if(handler!=null){
                handler.FA(name,description,lastLogon,memberOf,dn);
            }
        }
        
        /** Forward a computer to a controlling handler.
         * @param name The common name of the computer.
         * @param operatingSystem The operating system of the machine.
         * @param lastLogon The last logon time.
         * @param logonCount Total number of logons.
         * @param dn The computer's distinguished name.
         */
        public void U(string name,string operatingSystem,string lastLogon,int logonCount,string dn){
            if(handler!=null){
                handler.Ft(name,operatingSystem,lastLogon,logonCount,dn);
            }
        }
    }
}
