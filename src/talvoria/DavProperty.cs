namespace talvoria
{
    /// <summary>A WebDAV property with its namespace, name and associated values.</summary>
    internal sealed class DavProperty : RBk
    {
        /// <summary>The default namespace.</summary>
        private const string DefaultNamespace = "DAV:";

        /// <summary>The property name.</summary>
        private string name;

        /// <summary>The numeric value of the property.</summary>
        private int kind;

        /// <summary>The property value.</summary>
        private string value;

        /// <summary>The property status.</summary>
        private string status;

        /// <summary>The property attributes.</summary>
        private string attributes;

        /// <summary>The property namespace.</summary>
        private string namespaceUri;

        /// <summary>Constructs a new property in the default namespace with an empty name.</summary>
        public DavProperty() : this(DefaultNamespace, "", 0, "", "", "")
        {
        }

        /// <summary>Constructs a new property in the default namespace with the given name.</summary>
        public DavProperty(string propertyName) : this(DefaultNamespace, propertyName, 0, "", "", "")
        {
        }

        /// <summary>Constructs a new property with the given namespace and name.</summary>
        public DavProperty(string propertyNamespace, string propertyName) : this(propertyNamespace, propertyName, 0, "", "", "")
        {
        }

        /// <summary>Constructs a new property with all of its values.</summary>
        public DavProperty(string propertyNamespace, string propertyName, int propertyKind, string propertyValue, string propertyStatus, string propertyAttributes)
        {
            namespaceUri = propertyNamespace;
            this.name = propertyName;
            kind = propertyKind;
            value = propertyValue;
            this.status = propertyStatus;
            attributes = propertyAttributes;
        }

        /// <summary>Gets the attributes of the property.</summary>
        public string GetAttributes()
        {
            return attributes;
        }

        /// <summary>Gets the name of the property.</summary>
        public string GetName()
        {
            return this.name;
        }

        /// <summary>Gets the namespace of the property.</summary>
        public string GetNamespace()
        {
            return namespaceUri;
        }

        /// <summary>Gets the numeric value of the property.</summary>
        public int GetKind()
        {
            return kind;
        }

        /// <summary>Gets the value of the property.</summary>
        public string GetValue()
        {
            return value;
        }

        /// <summary>Gets the status of the property.</summary>
        public string GetStatus()
        {
            return this.status;
        }

        /// <summary>Sets the attributes of the property.</summary>
        public void SetAttributes(string newAttributes)
        {
            attributes = newAttributes;
        }

        /// <summary>Sets the name of the property.</summary>
        public void SetName(string newName)
        {
            this.name = newName;
        }

        /// <summary>Sets the namespace of the property.</summary>
        public void SetNamespace(string newNamespace)
        {
            namespaceUri = newNamespace;
        }

        /// <summary>Sets the numeric value of the property.</summary>
        public void SetKind(int newKind)
        {
            kind = newKind;
        }

        /// <summary>Sets the value of the property.</summary>
        public void SetValue(string newValue)
        {
            value = newValue;
        }

        /// <summary>Sets the status of the property.</summary>
        public void SetStatus(string newStatus)
        {
            this.status = newStatus;
        }

        /// <summary>Clones this object.</summary>
        /// <remarks>Clones this object.</remarks>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
