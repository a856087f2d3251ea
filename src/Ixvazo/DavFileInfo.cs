namespace Ixvazo
{
/** @brief Class used to represent a WebDAV resource entry */
internal sealed class DavFileInfo : AtomBase
{
    /** @brief name of the resource */
    protected internal string Name;
    /** @brief content type of the resource */
    protected internal string ContentType;
    /** @brief whether the resource is a collection */
    protected internal bool IsCollection2;
    /** @brief whether the resource is locked */
    protected internal bool IsLocked;
    /** @brief size of the resource */
    protected internal long Size;
    /** @brief entity tag of the resource */
    protected internal string Etag;

	/** @brief Default ctor; all set to empty */
	public DavFileInfo()
	{
		// Every string starts as empty rather than null, and the size starts at zero.
		Name = "";
		ContentType = "";
		IsCollection2 = false;
		IsLocked = false;
		Size = 0L;
		Etag = "";
	}

	/** @brief Ctor to set the values */
	public DavFileInfo(string name, string contentType, bool isCollection, bool isLocked, long size, string etag)
	{
		// The fields are protected internal and can also be changed directly without these
		// setters.
		this.Name = name;
		this.ContentType = contentType;
		this.IsCollection2 = isCollection;
		this.IsLocked = isLocked;
		this.Size = size;
		this.Etag = etag;
	}

    /** @brief get the name */
    public string GetName()
    {
        return Name;
    }

    /** @brief get the content type */
    public string GetContentType()
    {
        return ContentType;
    }

    /** @brief whether the resource is a collection */
    public bool IsCollection()
    {
        // The field and method names are swapped between the collection and locked flags; this
        // method returns the collection flag.
        return IsCollection2;
    }

    /** @brief whether the resource is locked */
    public bool IsLocked2()
    {
        return IsLocked;
    }

    /** @brief get the size */
    public long GetSize()
    {
        return Size;
    }

    /** @brief get the entity tag */
    public string GetEtag()
    {
        return Etag;
    }

    /**
          * Override'ed to use the built-in mechanism.
          * @return clone of this object
          */
    public override object Clone()
    {
        // Shallow copy; it is enough because every field is a string, bool or long.
        return MemberwiseClone();
    }
}

}
