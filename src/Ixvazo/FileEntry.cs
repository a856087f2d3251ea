namespace Ixvazo {
    /// <summary>
    /// Stores the names and permission flags of an entry. Another thread can
    /// change the values.
    /// </summary>
    internal sealed class FileEntry {
        /// <summary>
        /// The option bit flag to support reading files.</summary>
        public const int ReadableFlag = 1;

        /// <summary>
        /// The option bit flag to support writing data to files.</summary>
        public const int WritableFlag = 2;

        /// <summary>
        /// The option bit flag to support appending data to the end of files.
        /// </summary>
        public const int ReadOnlyFlag = 0x00000100;

        /// <summary>
        /// The option bit flag to support assigning unique name to files.</summary>
        public const int LockedFlag = 0x00000200;

        /// <summary>
        /// The option bit flag to support renaming and deleting files.</summary>
        public const int ProtectedFlag = 0x00000400;

        /// <summary>
        /// All permission bits set.</summary>
        public const int AllFlags = 0xFFFF;

        /// <summary>
        /// The file system this entry belongs to.</summary>
        private ServerHost fileSystem;

        /// <summary>
        /// The full path.</summary>
        private string fullPath = "";

        /// <summary>
        /// The owner name.</summary>
        private string ownerName = "";

        /// <summary>
        /// The group name.</summary>
        private string groupName = "";

        /// <summary>
        /// The link target.</summary>
        private string linkTarget = "";

        /// <summary>
        /// The display name.</summary>
        private string displayName = "";

        /// <summary>
        /// The permission flags.</summary>
        private int permissionFlags = AllFlags;

        /// <summary>
        /// The public constructor without parameters.</summary>
        public FileEntry() {
        }

        /// <summary>
        /// The public constructor with all 5 parameters.</summary>
        /// <param name="fullPath">
        /// The full path.</param>
        /// <param name="ownerName">
        /// The owner name.</param>
        /// <param name="groupName">
        /// The group name.</param>
        /// <param name="linkTarget">
        /// The link target.</param>
        /// <param name="priv">
        ///     The permission flags.</param>
        public FileEntry(string fullPath, string ownerName,
                      string groupName, string linkTarget, int priv) {
            this.fullPath = fullPath;
            this.ownerName = ownerName;
            this.groupName = groupName;
            this.linkTarget = linkTarget;
            permissionFlags = priv;
            displayName = "";
        }

        /// <summary>
        /// Refetches the full path.</summary>
        /// <returns>
        /// The full path.</returns>
        public string GetFullPath() {
            return fullPath;
        }

        /// <summary>
        /// Refetches the owner name.</summary>
        /// <returns>
        /// The owner name.</returns>
        public string GetOwnerName() {
            return ownerName;
        }

        /// <summary>
        /// Refetches the group name.</summary>
        /// <returns>
        /// The group name.</returns>
        public string GetGroupName() {
            return groupName;
        }

        /// <summary>
        /// Refetches the link target, or "/" if it is empty.
        /// </summary>
        /// <returns>
        /// The link target.</returns>
        public string GetLinkTarget() {
            if (!(StringHelper.IsEmpty(linkTarget))) {
                return linkTarget;
            }
            else
                return "/";
        }

        /// <summary>
        /// Refetches the display name.</summary>
        /// <returns>
        /// The display name.</returns>
        public string GetDisplayName() {
            return displayName;
        }

        /// <summary>
        /// Refetches the permission flags.</summary>
        /// <returns>
        /// The permission flags.</returns>
        public int GetPermissionFlags() {
            return permissionFlags;
        }

        /// <summary>
        /// Refetches the name of this entry.</summary>
        /// <returns>
        /// The name of this entry.</returns>
        public string GetName() {
            return fullPath;
        }

        /// <summary>
        /// Checks if this entry is known to its file system.</summary>
        /// <returns>
        /// True if the file system holds this entry.</returns>
        public bool HasFileSystemEntry() {
            return (fileSystem != null) && (fileSystem.FindSessionByUser(this) != null);
        }

        /// <summary>
        /// Sets the full path.</summary>
        /// <param name="value">
        /// The full path.</param>
        public void SetFullPath(string value) {
            fullPath = value;
        }

        /// <summary>
        /// Sets the owner name.</summary>
        /// <param name="value">
        /// The owner name.</param>
        public void SetOwnerName(string value) {
            ownerName = value;
        }

        /// <summary>
        /// Sets the group name.</summary>
        /// <param name="value">
        /// The group name.</param>
        public void SetGroupName(string value) {
            groupName = value;
        }

        /// <summary>
        /// Sets the link target.</summary>
        /// <param name="value">
        /// The link target.</param>
        public void SetLinkTarget(string value) {
            linkTarget = value;
        }

        /// <summary>
        /// Sets the display name.</summary>
        /// <param name="value">
        /// The display name.</param>
        public void SetDisplayName(string value) {
            displayName = value;
        }

        /// <summary>
        /// Sets the permission flags.</summary>
        /// <param name="privilege">
        /// The permission flags.</param>
        public void SetPermissionFlags(int privilege) {
            permissionFlags = privilege;
        }

        /// <summary>
        /// Clones this entry.</summary>
        /// <returns>
        /// The clone of this entry.</returns>
        public FileEntry Duplicate() {
            var ret = new FileEntry(fullPath, ownerName, groupName, linkTarget, permissionFlags);
            ret.displayName = displayName;
            ret.fileSystem = fileSystem;
            return ret;
        }

        /// <summary>
        /// Returns if this entry support reading files.</summary>
        /// <returns>
        /// True, if this entry support reading files.</returns>
        public bool HasReadableFlag() {
            return ((permissionFlags & ReadableFlag) == ReadableFlag);
        }

        /// <summary>
        /// Returns if this entry support writing data to files.
        /// </summary>
        /// <returns>
        /// True, if this entry support writing data to files.</returns>
        public bool HasWritableFlag() {
            return ((permissionFlags & WritableFlag) == WritableFlag);
        }

        /// <summary>
        /// Returns if this entry support appending data to the end
        /// of files.</summary>
        /// <returns>
        /// True, if it is enable.</returns>
        public bool HasReadOnlyFlag() {
            return ((permissionFlags & ReadOnlyFlag) == ReadOnlyFlag);
        }

        /// <summary>
        /// Returns if this entry support assigning unique name
        /// to files.</summary>
        /// <returns>
        /// True, if it is enable.</returns>
        public bool HasLockedFlag() {
            return ((permissionFlags & LockedFlag) == LockedFlag);
        }

        /// <summary>
        /// Returns if this entry support renaming and deleting files.
        /// </summary>
        /// <returns>
        /// True, if it is enable.</returns>
        public bool HasProtectedFlag() {
            return ((permissionFlags & ProtectedFlag) == ProtectedFlag);
        }

        /// <summary>
        /// Refetches the permission string of a file. If appending data,
        /// assigning unique names and renaming are all not supported, returns
        /// "-r--r--r--"; otherwise "-rw-r--r--".</summary>
        /// <returns>
        /// The permission string.</returns>
        public string GetFilePermissions() {
            if (HasReadOnlyFlag() || HasProtectedFlag() || HasLockedFlag()) {
                return "-rw-r--r--";
            }

            return "-r--r--r--";
        }

        /// <summary>
        /// Refetches the permission string of a directory. If neither reading
        /// nor writing is supported, returns "dr-xr-xr-x"; otherwise
        /// "drwxr-xr-x".</summary>
        /// <returns>
        /// The permission string.</returns>
        public string GetDirectoryPermissions() {
            if (HasReadableFlag() || HasWritableFlag()) {
                return "drwxr-xr-x";
            }

            return "dr-xr-xr-x";
        }

        /// <summary>
        /// Refetches the file system.</summary>
        /// <returns>
        /// The file system.</returns>
        public ServerHost GetFileSystem() {
            return fileSystem;
        }

        /// <summary>
        /// Sets the file system.</summary>
        /// <param name="fileInstance">
        /// The file system.</param>
        public void SetFileSystem(ServerHost fileInstance) {
            fileSystem = fileInstance;
        }
    }
}
