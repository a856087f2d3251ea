namespace Ixvazo
{
    /// <summary>
    /// One stored access policy of an Azure Blob container (a SignedIdentifier element): its id,
    /// and the start, expiry and permission of its AccessPolicy.
    /// </summary>
    internal sealed class SignedIdentifierEntry
    {
        private string expiry = "";
        private string id = "";
        private string permission = "";
        private string start = "";

        public SignedIdentifierEntry()
        {
        }

        public SignedIdentifierEntry(string expiry, string id, string permission, string start)
        {
            this.expiry = expiry ?? "";
            this.id = id ?? "";
            this.permission = permission ?? "";
            this.start = start ?? "";
        }

        public string GetExpiry() { return expiry; }
        public void SetExpiry(string value) { expiry = value ?? ""; }

        public string GetId() { return id; }
        public void SetId(string value) { id = value ?? ""; }

        public string GetPermission() { return permission; }
        public void SetPermission(string value) { permission = value ?? ""; }

        public string GetStart() { return start; }
        public void SetStart(string value) { start = value ?? ""; }
    }
}
