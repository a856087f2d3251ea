/*
 * Holds the properties of a single group together with a dirty flag. Every constructor marks the
 * item dirty and sets the same defaults: creation on AD enabled, and all other flags false or 0.
 * The constructors differ only in which of id, name, owner login and domain flag they fill. Nearly
 * every setter marks the item dirty again, and Clone returns a shallow copy.
 */
using System;
using IdentityManager;

namespace DataAccess {

    internal sealed class AccessGroupItem : System.ICloneable {
        /// <summary>
        /// ownerType starts at 0 in every constructor, the same number as GROUP_TYPE_USER.
        /// </summary>
        public const int GROUP_TYPE_USER = 0;
        public const int GROUP_TYPE_GROUP = 1;
        public const int GROUP_TYPE_SYSTEM = 2;
        /// <summary>
        /// Set to true by every constructor and every setter except SyncMaster, which computes it
        /// from its argument.
        /// </summary>
        private bool dirtyBit;
        /// <summary>
        /// The has-flags record whether a value was supplied explicitly. The constructors that take
        /// dG set domainGroupFlag but leave hasDomainGroupFlag false.
        /// </summary>
        private bool hasDomainGroupFlag;
        private bool domainGroupFlag;
        private bool adminGroupFlag;
        private bool createOnADFlag;
        private bool autoADP;
        private bool hasAutoADPFlag;
        private int ownerType;
        private int syncFlag;
        private IdmStrings ownerName = new IdmStrings();
        private IdmStrings ownerLogin = new IdmStrings();
        private IdmStrings groupName = new IdmStrings();
        private IdmStrings id = new IdmStrings();
        private IdmStrings description = new IdmStrings();
        private IdmStrings syncMasterSource = new IdmStrings();
        private IdmStrings notes = new IdmStrings();
        /// <summary>
        /// Stored as siteName and siteContact but exposed through the authentication provider name
        /// and contact accessors.
        /// </summary>
        private IdmStrings siteName = new IdmStrings();
        private IdmStrings siteContact = new IdmStrings();
        public AccessGroupItem() {
            dirtyBit = true;
            hasDomainGroupFlag = false;
            ownerType = 0;
            domainGroupFlag = false;
            adminGroupFlag = false;
            this.createOnADFlag = true;
            autoADP = false;
            syncFlag = 0;
            hasAutoADPFlag = false;
        }

        public AccessGroupItem(string g, string l) {
            dirtyBit = true;
            id.SetString(g);
            groupName.SetString(l);
            hasDomainGroupFlag = false;
            ownerType = 0;
            domainGroupFlag = false;
            adminGroupFlag = false;
            this.createOnADFlag = true;
            autoADP = false;
            syncFlag = 0;
            hasAutoADPFlag = false;
        }

        public AccessGroupItem(string g, string l, string oA) {
            dirtyBit = true;
            id.SetString(g);
            groupName.SetString(l);
            ownerLogin.SetString(oA);
            hasDomainGroupFlag = false;
            ownerType = 0;
            domainGroupFlag = false;
            adminGroupFlag = false;
            this.createOnADFlag = true;
            autoADP = false;
            syncFlag = 0;
            hasAutoADPFlag = false;
        }

        /// <summary>
        /// The domain flag is taken from dG while the matching has-flag stays false.
        /// </summary>
        public AccessGroupItem(string g, string l, bool dG) {
            dirtyBit = true;
            id.SetString(g);
            groupName.SetString(l);
            domainGroupFlag = dG;
            hasDomainGroupFlag = false;
            ownerType = 0;
            adminGroupFlag = false;
            this.createOnADFlag = true;
            autoADP = false;
            syncFlag = 0;
            hasAutoADPFlag = false;
        }

        public AccessGroupItem(string g, string l, string oA, bool dG) {
            dirtyBit = true;
            id.SetString(g);
            groupName.SetString(l);
            ownerLogin.SetString(oA);
            domainGroupFlag = dG;
            hasDomainGroupFlag = false;
            ownerType = 0;
            adminGroupFlag = false;
            this.createOnADFlag = true;
            autoADP = false;
            syncFlag = 0;
            hasAutoADPFlag = false;
        }

        public bool GetIsDirty() {
            return dirtyBit;
        }

        public string GetOwnerName() {
            return ownerName.GetString();
        }

        public string GetOwnerLogin() {
            return ownerLogin.GetString();
        }

        public string GetGroupName() {
            return groupName.GetString();
        }

        public bool GetHasDomainGroup() {
            return hasDomainGroupFlag == true;
        }

        public int GetOwnerType() {
            return ownerType;
        }

        public string GetId() {
            return id.GetString();
        }

        public bool GetIsDomainGroup() {
            return domainGroupFlag;
        }

        public string SyncMasterSource() {
            return syncMasterSource.GetString();
        }

        public bool GetIsAdminGroup() {
            return adminGroupFlag;
        }

        public bool IsCreateOnAD() {
            return this.createOnADFlag;
        }

        public bool IsAutoADP() {
            return autoADP;
        }

        public int GetSynchronizationFlag() {
            return syncFlag;
        }

        public string GetNotes() {
            return notes.GetString();
        }

        public bool GetHasAutoADP() {
            return hasAutoADPFlag == true;
        }

        public string GetAuthenticationProviderName() {
            return siteName.GetString();
        }

        public string GetAuthenticationProviderContact() {
            return siteContact.GetString();
        }

        public void SetOwnerName(string o) {
            dirtyBit = true;
            ownerName.SetString(o);
        }

        public void SetOwnerLogin(string o) {
            dirtyBit = true;
            ownerLogin.SetString(o);
        }

        public void SetGroupName(string a) {
            dirtyBit = true;
            groupName.SetString(a);
        }

        /// <summary>
        /// Only the has-flag changes here; the domain flag itself is set through
        /// SetDomainGroupFlag.
        /// </summary>
        public void SetHasDomainGroup(bool a) {
            dirtyBit = true;
            hasDomainGroupFlag = a;
        }

        public void SetOwnerType(int a) {
            dirtyBit = true;
            ownerType = a;
        }

        public void SetId(string a) {
            dirtyBit = true;
            id.SetString(a);
        }

        public void SetDomainGroupFlag(bool a) {
            dirtyBit = true;
            domainGroupFlag = a;
        }

        public void SyncMaster(string a) {
            // The dirty flag follows the argument: an empty string sets it, any other string
            // clears it. The argument must not be null, since GetMinimumLength reads its Length.
            dirtyBit = GetMinimumLength(a) == 0;
            syncMasterSource.SetString(a);
        }

        public void SetAdminGroupFlag(bool a) {
            dirtyBit = true;
            adminGroupFlag = a;
        }

        public void SetAutoADP(bool a) {
            dirtyBit = true;
            autoADP = a;
        }

        public void SetHasAutoADP(bool a) {
            // The has-flag becomes true whatever a is; SetAutoADP then stores a and marks the item
            // dirty.
            hasAutoADPFlag = true;
            this.SetAutoADP(a);
        }

        public void SetCreateOnADFlag(bool a) {
            dirtyBit = true;
            this.createOnADFlag = a;
        }

        public void SetDescription(string a) {
            dirtyBit = true;
            description.SetString(a);
        }

        public void SetSynchronizationFlag(int a) {
            dirtyBit = true;
            syncFlag = a;
        }

        public void SetNotes(string a) {
            dirtyBit = true;
            notes.SetString(a);
        }

        public void SetAuthenticationProviderName(string a) {
            dirtyBit = true;
            siteName.SetString(a);
        }

        public void SetAuthenticationProviderContact(string a) {
            dirtyBit = true;
            siteContact.SetString(a);
        }

        public int GetMinimumLength(string a) {
            // Throws NullReferenceException for a null string.
            return a.Length;
        }

        public object Clone() {
            // MemberwiseClone makes a shallow copy, so objects referenced by fields are shared
            // with the original rather than duplicated.
            return MemberwiseClone();
        }
    }
}
