namespace Ixvazo
{
/// <summary>
/// Record for a WebDAV lock: scope, type, token, root, owner, holder, and whether it covers
/// descendants.
/// </summary>
internal sealed class DavLockInfo : AtomBase
{
    // lock scope
    private string scope;
    // lock type
    private string lockType;
    // lock token
    private string token;
    // root of the locked resource
    private string root;
    // owner of the lock
    private string owner;
    // principal holding the lock
    private string principal;
    // whether the lock is deep
    private bool deep;

    /**
     * @brief Constructor to set the variables to the values passed in
     */
    public DavLockInfo(string principal, string root, string scope, string lockType, string token, string owner, bool deep)
    {
        // The parameter order differs from the field order; callers must pass principal and root
        // first.
        this.scope = scope;
        this.lockType = lockType;
        this.token = token;
        this.root = root;
        this.owner = owner;
        this.principal = principal;
        this.deep = deep;
    }

    /// <summary>
    /// Without the last argument, the lock is shallow.
    /// </summary>
    public DavLockInfo(string principal, string root, string scope, string lockType, string token, string owner) : this(principal, root, scope, lockType, token, owner, false)
    {
    }

    /**
     * @brief Constructor to initialize an empty object.
     */
    public DavLockInfo()
    {
        // Every string starts as empty rather than null.
        scope = "";
        lockType="";
        token="";
        root="";
        owner="";
        principal="";
        deep=false;
    }

    /** @brief will return the scope */
    public string GetScope()
    {
        return scope;
    }

    /** @brief will return the lock type */
    public string GetLockType()
    {
        return lockType;
    }

    /** @brief will return the token */
    public string GetToken()
    {
        return token;
    }

    /** @brief will return the root */
    public string GetRoot()
    {
        return root;
    }

    /** @brief will return the owner */
    public string GetOwner()
    {
        return owner;
    }

    /** @brief will return the principal */
    public string GetPrincipal()
    {
        return principal;
    }

    /** @brief provide access to the deep flag */
    public bool IsDeep()
    {
        return deep;
    }

    /**
     *  Override'ed to use the built-in mechanism.
     * @return clone of this object
     */
    public override object Clone()
    {
        // Shallow copy; it is enough because every field is a string or a bool.
        return MemberwiseClone();
    }

}
}
