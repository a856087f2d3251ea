namespace Ixvazo
{
/** @brief Class used to represent a named property in a WebDAV namespace */

internal sealed class DavNamedProperty : AtomBase
{
    /// <summary>
    /// Used as the namespace when none is given, though the constructors pass the literal directly.
    /// </summary>
    private const string DavNamespace = "DAV:";
    /** @brief name of the property */
    private string name;
    /** @brief level of the property */
    private int level;
    /** @brief href of the property */
    private string href;
    /** @brief owner of the property */
    private string owner;
    /** @brief namespace URI of the property */
    private string namespaceUri;
    /** @brief token of the property */
    private string token;

    /** @brief default constructor in the WebDAV namespace */
    public DavNamedProperty() : this("DAV:", "", 0, "", "", "")
    {
    }

    /** @brief constructor in default namespace of webDAV */
    public DavNamedProperty(string name) : this("DAV:", name, 0, "", "", "")
    {
    } // default to dav namespace

    /** @brief constructor for a given namespace */
    public DavNamedProperty(string namespaceUri, string name) : this(namespaceUri, name, 0, "", "", "")
    {
    }

    /** @brief constructor for any namespace */
    public DavNamedProperty(string namespaceUri, string name, int level, string href, string owner, string token)
    {
        // Stores values as given; null is not checked, while the shorter constructors pass empty
        // strings and level 0 instead.
        this.namespaceUri = namespaceUri;
	this.name = name;
        this.level = level;
        this.href = href;
        this.owner = owner;
        this.token = token;
    }

    /** @brief get the token */
    public string GetToken()
    {
        return token;
    }

    /** @brief get the name */
    public string GetName()
    {
        return name;
    }

    /** @brief get the name space */
    public string GetNamespaceUri()
    {
        return namespaceUri;
    }

    /** @brief get the level */
    public int GetLevel()
    {
        return level;
    }

    /** @brief get the href */
    public string GetHref()
    {
        return href;
    }

    /** @brief get the owner */
    public string GetOwner()
    {
        return owner;
    }

    /** @brief set the token */
    public void SetToken(string token)
    {
        this.token = token;
    }

    /** @brief set the name */
    public void SetName(string name)
    {
        this.name = name;
    }

    /** @brief set the name space */
    public void SetNamespaceUri(string namespaceUri)
    {
        this.namespaceUri = namespaceUri;
    }

    /** @brief set the level */
    public void SetLevel(int level)
    {
        this.level = level;
    }

    /** @brief set the href */
    public void SetHref(string href)
    {
        this.href = href;
    }

    /** @brief set the owner */
    public void SetOwner(string owner)
    {
        this.owner = owner;
    }

    /**
     *  Override'ed to use the built-in mechanism.
     * @return clone of this object
     */
    public override object Clone()
    {
        // Shallow copy; it is enough because every field is a string or an int.
        return MemberwiseClone();
    }
}
}
