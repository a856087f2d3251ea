/*
 * Wraps a DirectoryAdminClient behind integer, string and index-based accessors, a set of
 * forwarding actions, and callback relays to an optional IDocumentSink2. The constructor creates
 * the client with this object as its first argument and then sets defaults: auth mode 4, an empty
 * SOAP action, site mode 0, a 60-second timeout and two empty strings. Setters, name-based
 * accessors and actions catch PgpException and rethrow it inside CryptoException, while plain
 * getters and the list helpers let every exception pass out unchanged. Each enum-like property has
 * an integer form and a name form, translated through fixed switch tables, and names are
 * upper-cased before matching. The client field is set only by the constructor and cleared by
 * Dispose, after which any call that reaches the client dereferences null.
 */
namespace Ixvazo
{
    using System;

    internal class SharePointClient : IProgressNotifier, IBaseWriter2, IDisposable
    {
        // Auth constants
        public const int BasicAuth = 0;
        public const int DigestAuth = 1;
        public const int ProprietaryAuth = 2;
        public const int NoAuth = 3;
        public const int NtlmAuth = 4;
        public const int NegotiateAuth = 5;
        public const int FormBasedAuth = 6;
        public const int SharePointOnlineAuth = 7;

        /// <summary>
        /// Scope codes matching SetSiteScope and the scope name tables, where 0 is SITE_COLLECTION
        /// and 1 is SITE. The constructor selects 0 by calling SetSiteMode directly.
        /// </summary>
        public const int DefaultScope = 0;
        public const int AlternateScope = 1;

        /// <summary>
        /// Created by the constructor and set to null by Dispose. Almost every member below reaches
        /// it. Some calls first cast it to SharePointClient2, and that cast selects a different
        /// member from the uncast call of the same name, for example IsReady returns a string
        /// through the cast but a list without it.
        /// </summary>
        private DirectoryAdminClient client;
        /// <summary>
        /// Receives forwarded callbacks. It may be null, and then each relay method at the end
        /// drops the event without error. SetCallbacks can replace it at any time.
        /// </summary>
        private IDocumentSink2 sink;

        /// <summary>
        /// Chains to the single-argument constructor with a null sink. The owner then also ends up
        /// null, so the client receives this object in both roles.
        /// </summary>
        public SharePointClient() : this((IDocumentSink2)null)
        {
        }

        /// <summary>
        /// Supplies a null owner, which the full constructor replaces with this.
        /// </summary>
        public SharePointClient(IDocumentSink2 sink) : this(sink, (object)null)
        {
        }

        /// <summary>
        /// The sink is stored before the try block, so it is kept even if creating or configuring
        /// the client fails.
        /// </summary>
        public SharePointClient(IDocumentSink2 sink, object owner)
        {
            this.sink = sink;
            // Any PgpException raised while creating or configuring the client is swallowed, so
            // this constructor never fails with it. The steps after the failing one are skipped
            // and their defaults are not applied. If the DirectoryAdminClient constructor itself
            // threw, client stays null.
            try
            {
                // The first argument is always this wrapper. The second is the supplied owner, or
                // this wrapper again when the owner is null, so the client never gets a null
                // second argument from here.
                this.client = new DirectoryAdminClient(this, (owner == null) ? this : owner);
                // 4 is the NtlmAuth code, the entry NTLM in the authentication name tables.
                // Callers change it later through SetAuthenticationType or SetAuthenticationName,
                // which call the same SetAuthMode.
                this.client.SetAuthMode(4);
                // The empty SOAP action is the value ApplyAuthenticationName later replaces.
                this.client.SetSoapAction("");
                // 0 is DefaultScope, the SITE_COLLECTION entry in the scope tables. SetSiteScope
                // later calls the same SetSiteMode.
                this.client.SetSiteMode(0);
                // 60 seconds is the starting value that GetChangeCount reads back and
                // SetRetryInterval replaces. The two cast calls that follow pass empty strings to
                // the same members that SetConfigName and SetConfigValue use.
                this.client.SetTimeoutSeconds(60);
                ((SharePointClient2)this.client).HasChildPath("");
                ((SharePointClient2)this.client).SetUserName2("");
            }
            catch (PgpException)
            {
            }
        }

        // IDisposable implementation
        public void Dispose()
        {
            // The null check lets Dispose run more than once, and later calls do nothing. Clearing
            // the field means later accessors that touch the client fail with
            // NullReferenceException instead of reaching a disposed client.
            if (this.client != null)
            {
                // The client is disposed before the reference is dropped, so its own cleanup runs
                // while the field still points at it.
                this.client.Dispose();
                this.client = null;
            }
        }

        // Event handling
        public void SetCallbacks(IDocumentSink2 sink)
        {
            // Only the relay target changes. The client still holds this wrapper, so events raised
            // from now on go to the new sink. Passing null turns forwarding off, and events raised
            // while no sink is set are lost.
            this.sink = sink;
        }

        // Property wrappers
        public int GetAuthenticationType()
        {
            // Reads through the SharePointClient2 cast of the client, while SetAuthenticationType
            // writes through the uncast SetAuthMode. There is no try block, so a PgpException
            // reaches the caller unwrapped.
            return ((SharePointClient2)this.client).GetCharsetModeValue();
        }

        public string GetAuthenticationName()
        {
            // An out-of-range code and any PgpException from the read both leave as
            // CryptoException. For example, a stored 8 raises the message The Enum value '8' is
            // invalid. inside the wrapper.
            try
            {
                int value = this.GetAuthenticationType();
                switch (value)
                {
                    // Codes 0 to 7 line up one-to-one with the BasicAuth to SharePointOnlineAuth
                    // constants, so 7 yields SPONLINE.
                    case 0:
                        return "BASIC";
                    case 1:
                        return "DIGEST";
                    case 2:
                        return "PROPRIETARY";
                    case 3:
                        return "NONE";
                    case 4:
                        return "NTLM";
                    case 5:
                        return "NEGOTIATE";
                    case 6:
                        return "FORM_BASED";
                    case 7:
                        return "SPONLINE";
                    default:
                        // Reached by any value outside 0 to 7, including negatives. The throw is
                        // caught by this method's own catch and rewrapped.
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Any integer is passed on without a range check here. Rejecting a bad code is left to
        /// SetAuthMode, and its PgpException is converted to CryptoException.
        /// </summary>
        public void SetAuthenticationType(int value)
        {
            try
            {
                this.client.SetAuthMode(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Matching ignores case because the name is upper-cased first. For example, nTlm becomes
        /// NTLM and calls SetAuthenticationType(4).
        /// </summary>
        public void SetAuthenticationName(string name)
        {
            try
            {
                // A null name goes through the same throw-and-wrap path as an unknown name, so
                // callers see one exception type for both.
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Each case delegates to SetAuthenticationType, so a failure from SetAuthMode
                // arrives here already converted by that method.
                switch (name.ToUpper())
                {
                    case "BASIC":
                        this.SetAuthenticationType(0);
                        break;
                    case "DIGEST":
                        this.SetAuthenticationType(1);
                        break;
                    case "PROPRIETARY":
                        this.SetAuthenticationType(2);
                        break;
                    case "NONE":
                        this.SetAuthenticationType(3);
                        break;
                    case "NTLM":
                        this.SetAuthenticationType(4);
                        break;
                    case "NEGOTIATE":
                        this.SetAuthenticationType(5);
                        break;
                    case "FORM_BASED":
                        this.SetAuthenticationType(6);
                        break;
                    case "SPONLINE":
                        this.SetAuthenticationType(7);
                        break;
                    // Any other text, including an empty string or a name with surrounding spaces,
                    // ends here and is wrapped as CryptoException.
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The cast on null decides which SetProxySettings target receives it: here the
        /// FirewallSettings one. ClearEndpoint does the same with a ProxySettings cast.
        /// </summary>
        public void ClearCredentials()
        {
            try
            {
                // Passing null removes the firewall settings instead of resetting them.
                // SetEmptyCredentials is the variant that installs a new object.
                this.client.SetProxySettings((FirewallSettings)null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Replaces the firewall settings with a newly constructed FirewallSettings instead of
        /// null. The proxy getters and setters below then act on whatever GetProxySettings returns.
        /// </summary>
        public void SetEmptyCredentials()
        {
            try
            {
                this.client.SetProxySettings(new FirewallSettings());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Like the other plain getters, this has no try block, so a PgpException from the client
        /// reaches the caller unconverted, unlike the matching setter.
        /// </summary>
        public bool IsProxyEnabled()
        {
            return this.client.GetProxySettings().IsAutoDetect();
        }

        /// <summary>
        /// Calls SetAutoDetect on the object GetProxySettings returns instead of handing the client
        /// new settings. The change therefore lands on whatever settings are installed at the time
        /// of the call.
        /// </summary>
        public void SetProxyEnabled(bool value)
        {
            try
            {
                this.client.GetProxySettings().SetAutoDetect(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the raw code, which may be one that GetProxyTypeName rejects, since SetProxyType
        /// stores any integer.
        /// </summary>
        public int GetProxyType()
        {
            return this.client.GetProxySettings().GetFirewallType();
        }

        /// <summary>
        /// Proxy codes are not contiguous: 0 to 3, then 10 for SOCKS4A. Codes 4 to 9 and anything
        /// above 10 fall to the invalid-value throw and leave as CryptoException.
        /// </summary>
        public string GetProxyTypeName()
        {
            try
            {
                int value = this.GetProxyType();
                switch (value)
                {
                    case 0:
                        return "NONE";
                    case 1:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                    case 10:
                        return "SOCKS4A";
                    default:
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores any integer through SetFirewallType. Only SetProxyTypeName limits input to the
        /// five known codes.
        /// </summary>
        public void SetProxyType(int value)
        {
            try
            {
                this.client.GetProxySettings().SetFirewallType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// For example, socks4a is upper-cased to SOCKS4A and stores code 10, not 4. A null or
        /// unknown name is wrapped as CryptoException before anything is stored.
        /// </summary>
        public void SetProxyTypeName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (name.ToUpper())
                {
                    case "NONE":
                        this.SetProxyType(0);
                        break;
                    case "TUNNEL":
                        this.SetProxyType(1);
                        break;
                    case "SOCKS4":
                        this.SetProxyType(2);
                        break;
                    case "SOCKS5":
                        this.SetProxyType(3);
                        break;
                    case "SOCKS4A":
                        this.SetProxyType(10);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each call asks the client for its proxy settings again, so it reflects the settings
        /// installed by the most recent ClearCredentials, SetEmptyCredentials or setter.
        /// </summary>
        public string GetProxyHost()
        {
            return this.client.GetProxySettings().GetHost();
        }

        /// <summary>
        /// Writes through SetHost on the current proxy settings. GetProxyHost reads the same slot
        /// back.
        /// </summary>
        public void SetProxyHost(string value)
        {
            try
            {
                this.client.GetProxySettings().SetHost(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the slot filled by GetPassword on the proxy settings. SetProxyUser writes that
        /// same slot through SetPassword, so the pair round-trips.
        /// </summary>
        public string GetProxyUser()
        {
            return this.client.GetProxySettings().GetPassword();
        }

        /// <summary>
        /// Pairs with GetProxyUser through the settings' SetPassword member.
        /// </summary>
        public void SetProxyUser(string value)
        {
            try
            {
                this.client.GetProxySettings().SetPassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the port as the settings hold it, with no default applied here.
        /// </summary>
        public int GetProxyPort()
        {
            return this.client.GetProxySettings().GetPort();
        }

        /// <summary>
        /// No range check is applied here, so values such as 0 or 70000 are passed to SetPort
        /// unchanged. Any rejection comes from that call as a wrapped PgpException.
        /// </summary>
        public void SetProxyPort(int value)
        {
            try
            {
                this.client.GetProxySettings().SetPort(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the slot filled by GetUser on the proxy settings. SetProxyPassword writes it
        /// through SetUser, so the pair round-trips.
        /// </summary>
        public string GetProxyPassword()
        {
            return this.client.GetProxySettings().GetUser();
        }

        /// <summary>
        /// Pairs with GetProxyPassword through the settings' SetUser member.
        /// </summary>
        public void SetProxyPassword(string value)
        {
            try
            {
                this.client.GetProxySettings().SetUser(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// These entries live in the collection returned by IsLegacyPlatformSecurity. The list
        /// helpers have no try block, so an index error from RemoveAt reaches the caller in its
        /// original type.
        /// </summary>
        public void RemoveEntry(int index)
        {
            this.client.IsLegacyPlatformSecurity().RemoveAt(index);
        }

        /// <summary>
        /// Empties the collection. GetEntryCount then returns 0 and every index-based accessor
        /// fails until AddEntry is called.
        /// </summary>
        public void ClearEntries()
        {
            this.client.IsLegacyPlatformSecurity().Clear();
        }

        /// <summary>
        /// Appends a RequestContext built with its parameterless constructor. Its fields are then
        /// set through the index-based setters, usually at index GetEntryCount() - 1.
        /// </summary>
        public void AddEntry()
        {
            this.client.IsLegacyPlatformSecurity().Add(new RequestContext());
        }

        /// <summary>
        /// Counts the items in the same collection the index-based accessors read. Valid indexes
        /// run from 0 to this count minus one.
        /// </summary>
        public int GetEntryCount()
        {
            return this.client.IsLegacyPlatformSecurity().Count;
        }

        /// <summary>
        /// Each index-based accessor casts the stored item to RequestContext. Title maps to the
        /// item's list name.
        /// </summary>
        public string GetEntryTitle(int index)
        {
            return ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).GetListName();
        }

        /// <summary>
        /// The catch converts only PgpException raised by the item. Other exceptions, such as one
        /// for an index out of range, pass out unchanged.
        /// </summary>
        public void SetEntryTitle(int index, string value)
        {
            try
            {
                ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).SetListName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Url maps to the item's list item id.
        /// </summary>
        public string GetEntryUrl(int index)
        {
            return ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).GetListItemId();
        }

        /// <summary>
        /// Writes the list item id of the entry at the given index.
        /// </summary>
        public void SetEntryUrl(int index, string value)
        {
            try
            {
                ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).SetListItemId(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Description maps to the item's web URL and is only read through this class.
        /// </summary>
        public string GetEntryDescription(int index)
        {
            return ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).GetWebUrl();
        }

        /// <summary>
        /// Owner maps to the item's folder path.
        /// </summary>
        public string GetEntryOwner(int index)
        {
            return ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).GetFolderPath();
        }

        /// <summary>
        /// Writes the folder path of the entry at the given index.
        /// </summary>
        public void SetEntryOwner(int index, string value)
        {
            try
            {
                ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).SetFolderPath(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Kind maps to the item's query text.
        /// </summary>
        public string GetEntryKind(int index)
        {
            return ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).GetQueryText();
        }

        /// <summary>
        /// Writes the query text. Exceptions are handled the same way as in SetEntryTitle.
        /// </summary>
        public void SetEntryKind(int index, string value)
        {
            try
            {
                ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).SetQueryText(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Label maps to the item's view name.
        /// </summary>
        public string GetEntryLabel(int index)
        {
            return ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).GetViewName();
        }

        /// <summary>
        /// Writes the view name of the entry at the given index.
        /// </summary>
        public void SetEntryLabel(int index, string value)
        {
            try
            {
                ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).SetViewName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Priority maps to the item's integer sequence value.
        /// </summary>
        public int GetEntryPriority(int index)
        {
            return ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).GetSequence();
        }

        /// <summary>
        /// Stores the integer as given through SetSequence, with no range check here.
        /// </summary>
        public void SetEntryPriority(int index, int value)
        {
            try
            {
                ((RequestContext)this.client.IsLegacyPlatformSecurity()[index]).SetSequence(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the client's IsIdle result unchanged.
        /// </summary>
        public bool HasPendingChanges()
        {
            return this.client.IsIdle();
        }

        /// <summary>
        /// The cast matters here. GetConfiguration on the SharePointClient2 view yields a string,
        /// while the uncast call used by GetSiteTitle and its neighbours yields an object with Get
        /// and Set pairs.
        /// </summary>
        public string GetDisplayName()
        {
            return ((SharePointClient2)this.client).GetConfiguration();
        }

        /// <summary>
        /// Replaces the SOAP action the constructor set to an empty string.
        /// </summary>
        public void ApplyAuthenticationName(string value)
        {
            try
            {
                this.client.SetSoapAction(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The ProxySettings cast on null selects the target that SetEndpoint later fills, which is
        /// separate from the FirewallSettings one that ClearCredentials clears.
        /// </summary>
        public void ClearEndpoint()
        {
            try
            {
                this.client.SetProxySettings((ProxySettings)null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a ProxySettings built with its parameterless constructor instead of null.
        /// </summary>
        public void ResetEndpoint()
        {
            try
            {
                this.client.SetProxySettings(new ProxySettings());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Builds the settings in one step, so host and port are replaced together and any
        /// credentials from an earlier SetEndpointWithCredentials are dropped with the old object.
        /// </summary>
        public void SetEndpoint(string host, int port)
        {
            try
            {
                this.client.SetProxySettings(new ProxySettings(host, port));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Arguments reach the ProxySettings constructor in the same order: host, port, user,
        /// password.
        /// </summary>
        public void SetEndpointWithCredentials(string host, int port, string user, string password)
        {
            try
            {
                this.client.SetProxySettings(new ProxySettings(host, port, user, password));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        // ProxySettings
        public int GetHttpAuthType()
        {
            // Reads the scheme index through GetProxySettings2, a different accessor from the
            // GetProxySettings used by the Proxy methods above.
            return this.client.GetProxySettings2().GetSchemeIndex();
        }

        /// <summary>
        /// This table stops at 5. FORM_BASED and SPONLINE, codes 6 and 7 in the authentication
        /// table, count as invalid here and raise the wrapped invalid-value error.
        /// </summary>
        public string GetHttpAuthTypeName()
        {
            try
            {
                int value = this.GetHttpAuthType();
                switch (value)
                {
                    case 0:
                        return "BASIC";
                    case 1:
                        return "DIGEST";
                    case 2:
                        return "PROPRIETARY";
                    case 3:
                        return "NONE";
                    case 4:
                        return "NTLM";
                    case 5:
                        return "NEGOTIATE";
                    default:
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores any integer through SetSchemeIndex, including 6 or 7, which GetHttpAuthTypeName
        /// would later reject.
        /// </summary>
        public void SetHttpAuthType(int value)
        {
            try
            {
                this.client.GetProxySettings2().SetSchemeIndex(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Accepts the authentication names except FORM_BASED and SPONLINE. For example, Negotiate
        /// is upper-cased and stores 5.
        /// </summary>
        public void SetHttpAuthTypeName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (name.ToUpper())
                {
                    case "BASIC":
                        this.SetHttpAuthType(0);
                        break;
                    case "DIGEST":
                        this.SetHttpAuthType(1);
                        break;
                    case "PROPRIETARY":
                        this.SetHttpAuthType(2);
                        break;
                    case "NONE":
                        this.SetHttpAuthType(3);
                        break;
                    case "NTLM":
                        this.SetHttpAuthType(4);
                        break;
                    case "NEGOTIATE":
                        this.SetHttpAuthType(5);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the auto-detect flag from GetProxySettings2, independent of IsProxyEnabled, which
        /// reads it through GetProxySettings.
        /// </summary>
        public bool IsHttpEnabled()
        {
            return this.client.GetProxySettings2().IsAutoDetect();
        }

        /// <summary>
        /// Calls SetAutoDetect on the object GetProxySettings2 returns, not on the proxy settings.
        /// </summary>
        public void SetHttpEnabled(bool value)
        {
            try
            {
                this.client.GetProxySettings2().SetAutoDetect(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Realm maps to the GetPassword slot of the second settings object. SetHttpRealm writes
        /// the same slot.
        /// </summary>
        public string GetHttpRealm()
        {
            return this.client.GetProxySettings2().GetPassword();
        }

        /// <summary>
        /// Pairs with GetHttpRealm through SetPassword.
        /// </summary>
        public void SetHttpRealm(string value)
        {
            try
            {
                this.client.GetProxySettings2().SetPassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the port from GetProxySettings2, separately from GetProxyPort.
        /// </summary>
        public int GetHttpPort()
        {
            return this.client.GetProxySettings2().GetPort();
        }

        /// <summary>
        /// No range check is applied here, and any rejection comes from SetPort as a wrapped
        /// PgpException.
        /// </summary>
        public void SetHttpPort(int value)
        {
            try
            {
                this.client.GetProxySettings2().SetPort(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Domain maps to the host slot of the second settings object.
        /// </summary>
        public string GetHttpDomain()
        {
            return this.client.GetProxySettings2().GetHost();
        }

        /// <summary>
        /// Pairs with GetHttpDomain through SetHost.
        /// </summary>
        public void SetHttpDomain(string value)
        {
            try
            {
                this.client.GetProxySettings2().SetHost(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The cache policy is stored in the AuthType slot of GetProxySettings2. Its codes run from
        /// 0 to 3.
        /// </summary>
        public int GetHttpCachePolicy()
        {
            return this.client.GetProxySettings2().GetAuthType();
        }

        /// <summary>
        /// TUNNEL here is code 3, while in the proxy-type table it is code 1. The two tables are
        /// independent and must not be merged.
        /// </summary>
        public string GetHttpCachePolicyName()
        {
            try
            {
                int value = this.GetHttpCachePolicy();
                switch (value)
                {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "NEVER";
                    case 3:
                        return "TUNNEL";
                    default:
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores any integer through SetAuthType. Only the name setter limits input to 0 to 3.
        /// </summary>
        public void SetHttpCachePolicy(int value)
        {
            try
            {
                this.client.GetProxySettings2().SetAuthType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// For example, always becomes ALWAYS and stores 1. A null name is wrapped as
        /// CryptoException without changing the stored value.
        /// </summary>
        public void SetHttpCachePolicyName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (name.ToUpper())
                {
                    case "AUTOMATIC":
                        this.SetHttpCachePolicy(0);
                        break;
                    case "ALWAYS":
                        this.SetHttpCachePolicy(1);
                        break;
                    case "NEVER":
                        this.SetHttpCachePolicy(2);
                        break;
                    case "TUNNEL":
                        this.SetHttpCachePolicy(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the user name from GetProxySettings2.
        /// </summary>
        public string GetHttpUserName()
        {
            return this.client.GetProxySettings2().GetUserName();
        }

        /// <summary>
        /// Writes the user name that GetHttpUserName reads back.
        /// </summary>
        public void SetHttpUserName(string value)
        {
            try
            {
                this.client.GetProxySettings2().SetUserName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// These entries live in the collection returned by IsWindowsPlatform, separate from the
        /// IsLegacyPlatformSecurity list. There is no try block, so index errors pass out
        /// unchanged.
        /// </summary>
        public void RemoveHttpEntry(int index)
        {
            this.client.IsWindowsPlatform().RemoveAt(index);
        }

        /// <summary>
        /// Empties the collection, so GetHttpEntryCount returns 0 afterwards.
        /// </summary>
        public void ClearHttpEntries()
        {
            this.client.IsWindowsPlatform().Clear();
        }

        /// <summary>
        /// Appends a PermissionMask built with its parameterless constructor. Its fields are then
        /// set by index.
        /// </summary>
        public void AddHttpEntry()
        {
            this.client.IsWindowsPlatform().Add(new PermissionMask());
        }

        /// <summary>
        /// Valid indexes for the HttpEntry accessors run from 0 to this count minus one.
        /// </summary>
        public int GetHttpEntryCount()
        {
            return this.client.IsWindowsPlatform().Count;
        }

        /// <summary>
        /// Each accessor casts the stored item to PermissionMask. Title maps to its title.
        /// </summary>
        public string GetHttpEntryTitle(int index)
        {
            return ((PermissionMask)this.client.IsWindowsPlatform()[index]).GetTitle();
        }

        /// <summary>
        /// Only PgpException from the item is converted. An index error keeps its own type.
        /// </summary>
        public void SetHttpEntryTitle(int index, string value)
        {
            try
            {
                ((PermissionMask)this.client.IsWindowsPlatform()[index]).SetTitle(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Enabled is read from the item's IsFullControl result.
        /// </summary>
        public bool IsHttpEntryEnabled(int index)
        {
            return ((PermissionMask)this.client.IsWindowsPlatform()[index]).IsFullControl();
        }

        /// <summary>
        /// Url is read from the item's description.
        /// </summary>
        public string GetHttpEntryUrl(int index)
        {
            return ((PermissionMask)this.client.IsWindowsPlatform()[index]).GetDescription();
        }

        /// <summary>
        /// Owner maps to the item's group name.
        /// </summary>
        public string GetHttpEntryOwner(int index)
        {
            return ((PermissionMask)this.client.IsWindowsPlatform()[index]).GetGroupName();
        }

        /// <summary>
        /// Writes the group name of the entry at the given index.
        /// </summary>
        public void SetHttpEntryOwner(int index, string value)
        {
            try
            {
                ((PermissionMask)this.client.IsWindowsPlatform()[index]).SetGroupName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Kind maps to the item's owner name.
        /// </summary>
        public string GetHttpEntryKind(int index)
        {
            return ((PermissionMask)this.client.IsWindowsPlatform()[index]).GetOwnerName();
        }

        /// <summary>
        /// Writes the owner name read back by GetHttpEntryKind.
        /// </summary>
        public void SetHttpEntryKind(int index, string value)
        {
            try
            {
                ((PermissionMask)this.client.IsWindowsPlatform()[index]).SetOwnerName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Size is the item's mask, returned as the long that GetMask yields.
        /// </summary>
        public long GetHttpEntrySize(int index)
        {
            return ((PermissionMask)this.client.IsWindowsPlatform()[index]).GetMask();
        }

        /// <summary>
        /// Stores the full 64-bit value through SetMask, with no range check here.
        /// </summary>
        public void SetHttpEntrySize(int index, long value)
        {
            try
            {
                ((PermissionMask)this.client.IsWindowsPlatform()[index]).SetMask(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Label maps to the item's user login.
        /// </summary>
        public string GetHttpEntryLabel(int index)
        {
            return ((PermissionMask)this.client.IsWindowsPlatform()[index]).GetUserLogin();
        }

        /// <summary>
        /// Passes null to SetSiteInfo. ResetHttpFilter is the variant that installs a new object.
        /// </summary>
        public void ClearHttpFilter()
        {
            try
            {
                this.client.SetSiteInfo(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a ColumnDefinition built with its parameterless constructor instead of null.
        /// </summary>
        public void ResetHttpFilter()
        {
            try
            {
                this.client.SetSiteInfo(new ColumnDefinition());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The Site accessors act on the object returned by the uncast GetConfiguration. Title maps
        /// to its Id.
        /// </summary>
        public string GetSiteTitle()
        {
            return this.client.GetConfiguration().GetId();
        }

        /// <summary>
        /// Writes the Id that GetSiteTitle reads back.
        /// </summary>
        public void SetSiteTitle(string value)
        {
            try
            {
                this.client.GetConfiguration().SetId(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// URL maps to the configuration object's display name.
        /// </summary>
        public string GetSiteUrl()
        {
            return this.client.GetConfiguration().GetDisplayName();
        }

        /// <summary>
        /// Writes the display name read back by GetSiteUrl.
        /// </summary>
        public void SetSiteUrl(string value)
        {
            try
            {
                this.client.GetConfiguration().SetDisplayName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Description maps to the configuration object's field type.
        /// </summary>
        public string GetSiteDescription()
        {
            return this.client.GetConfiguration().GetFieldType();
        }

        /// <summary>
        /// Writes the field type read back by GetSiteDescription.
        /// </summary>
        public void SetSiteDescription(string value)
        {
            try
            {
                this.client.GetConfiguration().SetFieldType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Owner maps to the configuration object's group name.
        /// </summary>
        public string GetSiteOwner()
        {
            return this.client.GetConfiguration().GetGroupName();
        }

        /// <summary>
        /// Writes the group name read back by GetSiteOwner.
        /// </summary>
        public void SetSiteOwner(string value)
        {
            try
            {
                this.client.GetConfiguration().SetGroupName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Label maps to the configuration object's description.
        /// </summary>
        public string GetSiteLabel()
        {
            return this.client.GetConfiguration().GetDescription();
        }

        /// <summary>
        /// Writes the description read back by GetSiteLabel.
        /// </summary>
        public void SetSiteLabel(string value)
        {
            try
            {
                this.client.GetConfiguration().SetDescription(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Kind maps to the configuration object's default value.
        /// </summary>
        public string GetSiteKind()
        {
            return this.client.GetConfiguration().GetDefaultValue();
        }

        /// <summary>
        /// Writes the default value read back by GetSiteKind.
        /// </summary>
        public void SetSiteKind(string value)
        {
            try
            {
                this.client.GetConfiguration().SetDefaultValue(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The template code is stored in the configuration object's Position slot.
        /// </summary>
        public int GetSiteTemplate()
        {
            return this.client.GetConfiguration().GetPosition();
        }

        /// <summary>
        /// Thirteen codes, 0 to 12, with no gaps. For example, 9 yields WIKI_SITE and 13 raises the
        /// wrapped invalid-value error.
        /// </summary>
        public string GetSiteTemplateName()
        {
            try
            {
                int value = this.GetSiteTemplate();
                switch (value)
                {
                    case 0:
                        return "TEAM_SITE";
                    case 1:
                        return "BLANK_SITE";
                    case 2:
                        return "DOCUMENT_WORKSPACE";
                    case 3:
                        return "BASIC_MEETING_WORKSPACE";
                    case 4:
                        return "BLANK_MEETING_WORKSPACE";
                    case 5:
                        return "DECISION_MEETING_WORKSPACE";
                    case 6:
                        return "SOCIAL_MEETING_WORKSPACE";
                    case 7:
                        return "MULTIPAGE_MEETING_WORKSPACE";
                    case 8:
                        return "BLOG_SITE";
                    case 9:
                        return "WIKI_SITE";
                    case 10:
                        return "BASIC_GROUP_WORK_SITE";
                    case 11:
                        return "BLANK_GROUP_WORK_SITE";
                    case 12:
                        return "CUSTOM_SITE";
                    default:
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores any integer through SetPosition. Only the name setter limits input to 0 to 12.
        /// </summary>
        public void SetSiteTemplate(int value)
        {
            try
            {
                this.client.GetConfiguration().SetPosition(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// For example, wiki_site is upper-cased and stores 9 through SetSiteTemplate.
        /// </summary>
        public void SetSiteTemplateName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (name.ToUpper())
                {
                    case "TEAM_SITE":
                        this.SetSiteTemplate(0);
                        break;
                    case "BLANK_SITE":
                        this.SetSiteTemplate(1);
                        break;
                    case "DOCUMENT_WORKSPACE":
                        this.SetSiteTemplate(2);
                        break;
                    case "BASIC_MEETING_WORKSPACE":
                        this.SetSiteTemplate(3);
                        break;
                    case "BLANK_MEETING_WORKSPACE":
                        this.SetSiteTemplate(4);
                        break;
                    case "DECISION_MEETING_WORKSPACE":
                        this.SetSiteTemplate(5);
                        break;
                    case "SOCIAL_MEETING_WORKSPACE":
                        this.SetSiteTemplate(6);
                        break;
                    case "MULTIPAGE_MEETING_WORKSPACE":
                        this.SetSiteTemplate(7);
                        break;
                    case "BLOG_SITE":
                        this.SetSiteTemplate(8);
                        break;
                    case "WIKI_SITE":
                        this.SetSiteTemplate(9);
                        break;
                    case "BASIC_GROUP_WORK_SITE":
                        this.SetSiteTemplate(10);
                        break;
                    case "BLANK_GROUP_WORK_SITE":
                        this.SetSiteTemplate(11);
                        break;
                    case "CUSTOM_SITE":
                        this.SetSiteTemplate(12);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The scope code comes from the client's IsPlatformSecurityEnabled, which returns an int
        /// rather than a bool.
        /// </summary>
        public int GetSiteScope()
        {
            return this.client.IsPlatformSecurityEnabled();
        }

        /// <summary>
        /// Only the two codes of DefaultScope and AlternateScope are valid. Anything else leaves as
        /// CryptoException.
        /// </summary>
        public string GetSiteScopeName()
        {
            try
            {
                int value = this.GetSiteScope();
                switch (value)
                {
                    case 0:
                        return "SITE_COLLECTION";
                    case 1:
                        return "SITE";
                    default:
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Uses the same SetSiteMode call the constructor makes with 0.
        /// </summary>
        public void SetSiteScope(int value)
        {
            try
            {
                this.client.SetSiteMode(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// For example, site stores 1 and site_collection stores 0. Other text, including
        /// SITECOLLECTION without the underscore, is rejected.
        /// </summary>
        public void SetSiteScopeName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (name.ToUpper())
                {
                    case "SITE_COLLECTION":
                        this.SetSiteScope(0);
                        break;
                    case "SITE":
                        this.SetSiteScope(1);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The client has three certificate slots. SetServerCertificate backs the ClientKey
        /// accessors, SetTrustedCertificate backs the ServerKey accessors, and GetRemoteCertificate
        /// backs the SigningKey accessors. Here the first slot is set to null.
        /// </summary>
        public void ClearCertificate()
        {
            try
            {
                this.client.SetServerCertificate(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a CertificateManager2 built with no arguments instead of null.
        /// </summary>
        public void ResetCertificate()
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the path through unchanged. Reading the file, and any failure doing so, belongs
        /// to the CertificateManager2 constructor.
        /// </summary>
        public void SetCertificateFile(string path)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(path));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The array is cloned before it reaches CertificateManager2, so later changes to the
        /// caller's array cannot alter what was handed over. A null array is passed as null instead
        /// of failing on Clone.
        /// </summary>
        public void SetCertificateBytes(byte[] data)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(data != null ? (byte[])data.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Store type, store, password and subject go to the four-argument CertificateManager2
        /// constructor in that order.
        /// </summary>
        public void SetCertificateStore(int storeType, string store, string storePassword, string subject)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Adds a fifth string argument to the store form. Which constructor runs depends only on
        /// the number and types of the arguments.
        /// </summary>
        public void SetCertificateStoreWithKey(int storeType, string store, string storePassword, string subject, string configuration)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store is a string here and only the encoded bytes are cloned.
        /// </summary>
        public void SetCertificateStoreBytes(int storeType, string store, string storePassword, byte[] encoded)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store is given as bytes and is cloned. The password and subject are passed as they
        /// are.
        /// </summary>
        public void SetCertificateStoreBytesName(int storeType, byte[] store, string storePassword, string subject)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Same as the byte-store form with a fifth string argument. Only the store array is
        /// cloned.
        /// </summary>
        public void SetCertificateStoreBytesWithKey(int storeType, byte[] store, string storePassword, string subject, string configuration)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Both arrays are cloned independently, and either may be null without an exception from
        /// this wrapper.
        /// </summary>
        public void SetCertificateStoreBytePair(int storeType, byte[] store, string storePassword, byte[] encoded)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The ClientKey accessors act on the object GetServerCertificate returns, the slot the
        /// SetCertificate methods fill. Path maps to its GetNotAfter value.
        /// </summary>
        public string GetClientKeyPath()
        {
            return this.client.GetServerCertificate().GetNotAfter();
        }

        /// <summary>
        /// Returns the array that GetPublicBytes gives, without adding a clone here, unlike the
        /// setters, which clone their input.
        /// </summary>
        public byte[] GetClientKeyBlob()
        {
            return this.client.GetServerCertificate().GetPublicBytes();
        }

        /// <summary>
        /// The clone keeps the caller's array separate from the one handed to SetKeyData. Null
        /// passes through as null.
        /// </summary>
        public void SetClientKeyBlob(byte[] data)
        {
            try
            {
                this.client.GetServerCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the array that StringHelper.CopyOfRange produces from offset and length. Any
        /// bounds error is converted only if it is a PgpException.
        /// </summary>
        public void SetClientKeyBlobSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.client.GetServerCertificate().SetKeyData(StringHelper.CopyOfRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text through StringHelper.ToBytes before SetKeyData, so the byte encoding
        /// is whatever that helper applies.
        /// </summary>
        public void SetClientKeyText(string text)
        {
            try
            {
                this.client.GetServerCertificate().SetKeyData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Password maps to the certificate object's GetNotBefore value.
        /// </summary>
        public string GetClientKeyPassword()
        {
            return this.client.GetServerCertificate().GetNotBefore();
        }

        /// <summary>
        /// Alias maps to the certificate object's extended key usage text.
        /// </summary>
        public string GetClientKeyAlias()
        {
            return this.client.GetServerCertificate().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes the extended key usage that GetClientKeyAlias reads back.
        /// </summary>
        public void SetClientKeyAlias(string value)
        {
            try
            {
                this.client.GetServerCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Issuer maps to the certificate object's GetMd5Fingerprint value.
        /// </summary>
        public string GetClientKeyIssuer()
        {
            return this.client.GetServerCertificate().GetMd5Fingerprint();
        }

        /// <summary>
        /// Thumbprint maps to the certificate object's GetCommonName value.
        /// </summary>
        public string GetClientKeyThumbprint()
        {
            return this.client.GetServerCertificate().GetCommonName();
        }

        /// <summary>
        /// Serial maps to the certificate object's GetPrivateKeyExport value.
        /// </summary>
        public string GetClientKeySerial()
        {
            return this.client.GetServerCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// Validity is whatever HasPrivateKey reports for the installed certificate object.
        /// </summary>
        public bool IsClientKeyValid()
        {
            return this.client.GetServerCertificate().HasPrivateKey();
        }

        /// <summary>
        /// Expiry maps to the certificate object's GetPrivateKeyInfo value.
        /// </summary>
        public string GetClientKeyExpiry()
        {
            return this.client.GetServerCertificate().GetPrivateKeyInfo();
        }

        /// <summary>
        /// Hash maps to the certificate object's GetPrivateKeyExportXml value.
        /// </summary>
        public string GetClientKeyHash()
        {
            return this.client.GetServerCertificate().GetPrivateKeyExportXml();
        }

        /// <summary>
        /// Friendly name maps to the certificate object's GetKeyAlgorithmName value.
        /// </summary>
        public string GetClientKeyFriendlyName()
        {
            return this.client.GetServerCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Writes through SetStorePasswordIfOpen. What that member does when nothing is open is
        /// decided by the certificate object, not here.
        /// </summary>
        public void SetClientKeyPath(string value)
        {
            try
            {
                this.client.GetServerCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Length maps to the certificate object's GetVersion value.
        /// </summary>
        public int GetClientKeyLength()
        {
            return this.client.GetServerCertificate().GetVersion();
        }

        /// <summary>
        /// Algorithm maps to the certificate object's GetSerialNumber value.
        /// </summary>
        public string GetClientKeyAlgorithm()
        {
            return this.client.GetServerCertificate().GetSerialNumber();
        }

        /// <summary>
        /// Signature maps to the certificate object's GetSignature value.
        /// </summary>
        public string GetClientKeySignature()
        {
            return this.client.GetServerCertificate().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData as given, with no clone added by this wrapper.
        /// </summary>
        public byte[] GetClientKeyPublicBlob()
        {
            return this.client.GetServerCertificate().GetCertData();
        }

        /// <summary>
        /// The input is cloned before SetCertData, so the caller can reuse its array.
        /// </summary>
        public void SetClientKeyPublicBlob(byte[] data)
        {
            try
            {
                this.client.GetServerCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Slices the input through StringHelper.CopyOfRange before SetCertData.
        /// </summary>
        public void SetClientKeyPublicBlobSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.client.GetServerCertificate().SetCertData(StringHelper.CopyOfRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text through StringHelper.ToBytes before SetCertData.
        /// </summary>
        public void SetClientKeyPublicText(string text)
        {
            try
            {
                this.client.GetServerCertificate().SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Store name maps to the certificate object's GetStorePassword value, and
        /// SetClientKeyStoreName writes the same slot.
        /// </summary>
        public string GetClientKeyStoreName()
        {
            return this.client.GetServerCertificate().GetStorePassword();
        }

        /// <summary>
        /// Pairs with GetClientKeyStoreName through SetStorePassword.
        /// </summary>
        public void SetClientKeyStoreName(string value)
        {
            try
            {
                this.client.GetServerCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the raw store-type code, which may be one the name table rejects.
        /// </summary>
        public int GetClientKeyFormat()
        {
            return this.client.GetServerCertificate().GetStoreType();
        }

        /// <summary>
        /// Codes 0 to 22 are contiguous and 99 stands alone for AUTO. Codes 23 to 98 and negatives
        /// raise the wrapped invalid-value error. For example, 14 yields PPKFILE.
        /// </summary>
        public string GetClientKeyFormatName()
        {
            try
            {
                int value = this.GetClientKeyFormat();
                switch (value)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    case 18:
                        return "JWKFILE";
                    case 19:
                        return "JWKBLOB";
                    case 20:
                        return "SECURITY_KEY";
                    case 21:
                        return "BCFKSFILE";
                    case 22:
                        return "BCFKSBLOB";
                    case 99:
                        return "AUTO";
                    default:
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores any integer through SetStoreType. Only the name setter limits input to the 24
        /// known codes.
        /// </summary>
        public void SetClientKeyFormat(int value)
        {
            try
            {
                this.client.GetServerCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// For example, auto stores 99, not 23, and pfxblob stores 3.
        /// </summary>
        public void SetClientKeyFormatName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (name.ToUpper())
                {
                    case "USER":
                        this.SetClientKeyFormat(0);
                        break;
                    case "MACHINE":
                        this.SetClientKeyFormat(1);
                        break;
                    case "PFXFILE":
                        this.SetClientKeyFormat(2);
                        break;
                    case "PFXBLOB":
                        this.SetClientKeyFormat(3);
                        break;
                    case "JKSFILE":
                        this.SetClientKeyFormat(4);
                        break;
                    case "JKSBLOB":
                        this.SetClientKeyFormat(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetClientKeyFormat(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetClientKeyFormat(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetClientKeyFormat(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetClientKeyFormat(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetClientKeyFormat(10);
                        break;
                    case "P7BFILE":
                        this.SetClientKeyFormat(11);
                        break;
                    case "P7BBLOB":
                        this.SetClientKeyFormat(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetClientKeyFormat(13);
                        break;
                    case "PPKFILE":
                        this.SetClientKeyFormat(14);
                        break;
                    case "PPKBLOB":
                        this.SetClientKeyFormat(15);
                        break;
                    case "XMLFILE":
                        this.SetClientKeyFormat(16);
                        break;
                    case "XMLBLOB":
                        this.SetClientKeyFormat(17);
                        break;
                    case "JWKFILE":
                        this.SetClientKeyFormat(18);
                        break;
                    case "JWKBLOB":
                        this.SetClientKeyFormat(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetClientKeyFormat(20);
                        break;
                    case "BCFKSFILE":
                        this.SetClientKeyFormat(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetClientKeyFormat(22);
                        break;
                    case "AUTO":
                        this.SetClientKeyFormat(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reading and writing go to different members: GetSubjectNameText for the getter and
        /// SetKeyAlias for SetClientKeyProvider.
        /// </summary>
        public string GetClientKeyProvider()
        {
            return this.client.GetServerCertificate().GetSubjectNameText();
        }

        public void SetClientKeyProvider(string value)
        {
            try
            {
                this.client.GetServerCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Issuer name maps to the certificate object's subject alternative names.
        /// </summary>
        public string GetClientKeyIssuerName()
        {
            return this.client.GetServerCertificate().GetSubjectAltNames();
        }

        /// <summary>
        /// Subject name maps to the certificate object's subject key hash.
        /// </summary>
        public string GetClientKeySubjectName()
        {
            return this.client.GetServerCertificate().GetSubjectKeyHash();
        }

        /// <summary>
        /// Container maps to the certificate object's subject text.
        /// </summary>
        public string GetClientKeyContainer()
        {
            return this.client.GetServerCertificate().GetSubjectText();
        }

        /// <summary>
        /// Context maps to the certificate object's issuer hash.
        /// </summary>
        public string GetClientKeyContext()
        {
            return this.client.GetServerCertificate().GetIssuerHash();
        }

        /// <summary>
        /// Profile maps to the certificate object's key usage name, and SetClientKeyProfile writes
        /// the same slot.
        /// </summary>
        public string GetClientKeyProfile()
        {
            return this.client.GetServerCertificate().GetKeyUsageName();
        }

        public void SetClientKeyProfile(string value)
        {
            try
            {
                this.client.GetServerCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Version maps to the integer key usage flags, and SetClientKeyVersion writes the same
        /// slot.
        /// </summary>
        public int GetClientKeyVersion()
        {
            return this.client.GetServerCertificate().GetKeyUsageFlags();
        }

        /// <summary>
        /// Stores the flags as given, with no masking or range check here.
        /// </summary>
        public void SetClientKeyVersion(int value)
        {
            try
            {
                this.client.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Source maps to the certificate object's signature algorithm.
        /// </summary>
        public string GetClientKeySource()
        {
            return this.client.GetServerCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Targets the trusted-certificate slot that the ServerKey accessors read through
        /// GetTrustedCertificate, leaving the ClientKey slot untouched.
        /// </summary>
        public void ClearServerCertificate()
        {
            try
            {
                this.client.SetTrustedCertificate(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a CertificateManager2 built with no arguments in the trusted slot.
        /// </summary>
        public void ResetServerCertificate()
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the path unchanged to the CertificateManager2 constructor, and its PgpException
        /// is converted.
        /// </summary>
        public void SetServerCertificateFile(string path)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(path));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Cloned before construction, as in SetCertificateBytes. Null passes as null.
        /// </summary>
        public void SetServerCertificateBytes(byte[] data)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(data != null ? (byte[])data.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Same argument order as SetCertificateStore, but the result goes to the trusted slot.
        /// </summary>
        public void SetServerCertificateStore(int storeType, string store, string storePassword, string subject)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Five-argument store form for the trusted slot.
        /// </summary>
        public void SetServerCertificateStoreWithKey(int storeType, string store, string storePassword, string subject, string configuration)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Only the encoded bytes are cloned. The store stays a string.
        /// </summary>
        public void SetServerCertificateStoreBytes(int storeType, string store, string storePassword, byte[] encoded)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store bytes are cloned. The password and subject are passed unchanged.
        /// </summary>
        public void SetServerCertificateStoreBytesName(int storeType, byte[] store, string storePassword, string subject)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Byte-store form with a fifth string argument, with only the store array cloned.
        /// </summary>
        public void SetServerCertificateStoreBytesWithKey(int storeType, byte[] store, string storePassword, string subject, string configuration)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Both arrays are cloned independently, and either may be null.
        /// </summary>
        public void SetServerCertificateStoreBytePair(int storeType, byte[] store, string storePassword, byte[] encoded)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The ServerKey accessors mirror the ClientKey ones member for member, but act on the
        /// object GetTrustedCertificate returns.
        /// </summary>
        public string GetServerKeyPath()
        {
            return this.client.GetTrustedCertificate().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes of the trusted certificate, with no clone added here.
        /// </summary>
        public byte[] GetServerKeyBlob()
        {
            return this.client.GetTrustedCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones the input before SetKeyData on the trusted certificate.
        /// </summary>
        public void SetServerKeyBlob(byte[] data)
        {
            try
            {
                this.client.GetTrustedCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Slices the input through StringHelper.CopyOfRange before SetKeyData.
        /// </summary>
        public void SetServerKeyBlobSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.client.GetTrustedCertificate().SetKeyData(StringHelper.CopyOfRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text through StringHelper.ToBytes before SetKeyData.
        /// </summary>
        public void SetServerKeyText(string text)
        {
            try
            {
                this.client.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Same member mapping as GetClientKeyPassword, applied to the trusted slot.
        /// </summary>
        public string GetServerKeyPassword()
        {
            return this.client.GetTrustedCertificate().GetNotBefore();
        }

        public string GetServerKeyAlias()
        {
            return this.client.GetTrustedCertificate().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes the extended key usage of the trusted certificate.
        /// </summary>
        public void SetServerKeyAlias(string value)
        {
            try
            {
                this.client.GetTrustedCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeyIssuer()
        {
            return this.client.GetTrustedCertificate().GetMd5Fingerprint();
        }

        public string GetServerKeyThumbprint()
        {
            return this.client.GetTrustedCertificate().GetCommonName();
        }

        public string GetServerKeySerial()
        {
            return this.client.GetTrustedCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// Reports HasPrivateKey for the trusted certificate.
        /// </summary>
        public bool IsServerKeyValid()
        {
            return this.client.GetTrustedCertificate().HasPrivateKey();
        }

        public string GetServerKeyExpiry()
        {
            return this.client.GetTrustedCertificate().GetPrivateKeyInfo();
        }

        public string GetServerKeyHash()
        {
            return this.client.GetTrustedCertificate().GetPrivateKeyExportXml();
        }

        public string GetServerKeyFriendlyName()
        {
            return this.client.GetTrustedCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Writes through SetStorePasswordIfOpen on the trusted certificate.
        /// </summary>
        public void SetServerKeyPath(string value)
        {
            try
            {
                this.client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetServerKeyLength()
        {
            return this.client.GetTrustedCertificate().GetVersion();
        }

        public string GetServerKeyAlgorithm()
        {
            return this.client.GetTrustedCertificate().GetSerialNumber();
        }

        public string GetServerKeySignature()
        {
            return this.client.GetTrustedCertificate().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData of the trusted certificate as given.
        /// </summary>
        public byte[] GetServerKeyPublicBlob()
        {
            return this.client.GetTrustedCertificate().GetCertData();
        }

        /// <summary>
        /// Clones the input before SetCertData on the trusted certificate.
        /// </summary>
        public void SetServerKeyPublicBlob(byte[] data)
        {
            try
            {
                this.client.GetTrustedCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Slices the input through StringHelper.CopyOfRange before SetCertData.
        /// </summary>
        public void SetServerKeyPublicBlobSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.client.GetTrustedCertificate().SetCertData(StringHelper.CopyOfRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text through StringHelper.ToBytes before SetCertData.
        /// </summary>
        public void SetServerKeyPublicText(string text)
        {
            try
            {
                this.client.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeyStoreName()
        {
            return this.client.GetTrustedCertificate().GetStorePassword();
        }

        /// <summary>
        /// Writes the trusted certificate's store password slot.
        /// </summary>
        public void SetServerKeyStoreName(string value)
        {
            try
            {
                this.client.GetTrustedCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetServerKeyFormat()
        {
            return this.client.GetTrustedCertificate().GetStoreType();
        }

        /// <summary>
        /// Same code table as GetClientKeyFormatName. The table is copied in three getters and
        /// three setters, so a change to one has to be repeated in all six.
        /// </summary>
        public string GetServerKeyFormatName()
        {
            try
            {
                int value = this.GetServerKeyFormat();
                switch (value)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    case 18:
                        return "JWKFILE";
                    case 19:
                        return "JWKBLOB";
                    case 20:
                        return "SECURITY_KEY";
                    case 21:
                        return "BCFKSFILE";
                    case 22:
                        return "BCFKSBLOB";
                    case 99:
                        return "AUTO";
                    default:
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores any integer through SetStoreType on the trusted certificate.
        /// </summary>
        public void SetServerKeyFormat(int value)
        {
            try
            {
                this.client.GetTrustedCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// For example, jwkfile stores 18 in the trusted slot.
        /// </summary>
        public void SetServerKeyFormatName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (name.ToUpper())
                {
                    case "USER":
                        this.SetServerKeyFormat(0);
                        break;
                    case "MACHINE":
                        this.SetServerKeyFormat(1);
                        break;
                    case "PFXFILE":
                        this.SetServerKeyFormat(2);
                        break;
                    case "PFXBLOB":
                        this.SetServerKeyFormat(3);
                        break;
                    case "JKSFILE":
                        this.SetServerKeyFormat(4);
                        break;
                    case "JKSBLOB":
                        this.SetServerKeyFormat(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetServerKeyFormat(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetServerKeyFormat(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetServerKeyFormat(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetServerKeyFormat(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetServerKeyFormat(10);
                        break;
                    case "P7BFILE":
                        this.SetServerKeyFormat(11);
                        break;
                    case "P7BBLOB":
                        this.SetServerKeyFormat(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetServerKeyFormat(13);
                        break;
                    case "PPKFILE":
                        this.SetServerKeyFormat(14);
                        break;
                    case "PPKBLOB":
                        this.SetServerKeyFormat(15);
                        break;
                    case "XMLFILE":
                        this.SetServerKeyFormat(16);
                        break;
                    case "XMLBLOB":
                        this.SetServerKeyFormat(17);
                        break;
                    case "JWKFILE":
                        this.SetServerKeyFormat(18);
                        break;
                    case "JWKBLOB":
                        this.SetServerKeyFormat(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetServerKeyFormat(20);
                        break;
                    case "BCFKSFILE":
                        this.SetServerKeyFormat(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetServerKeyFormat(22);
                        break;
                    case "AUTO":
                        this.SetServerKeyFormat(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeyProvider()
        {
            return this.client.GetTrustedCertificate().GetSubjectNameText();
        }

        /// <summary>
        /// As in the ClientKey block, the setter writes SetKeyAlias while the getter reads
        /// GetSubjectNameText.
        /// </summary>
        public void SetServerKeyProvider(string value)
        {
            try
            {
                this.client.GetTrustedCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeyIssuerName()
        {
            return this.client.GetTrustedCertificate().GetSubjectAltNames();
        }

        public string GetServerKeySubjectName()
        {
            return this.client.GetTrustedCertificate().GetSubjectKeyHash();
        }

        public string GetServerKeyContainer()
        {
            return this.client.GetTrustedCertificate().GetSubjectText();
        }

        public string GetServerKeyContext()
        {
            return this.client.GetTrustedCertificate().GetIssuerHash();
        }

        public string GetServerKeyProfile()
        {
            return this.client.GetTrustedCertificate().GetKeyUsageName();
        }

        public void SetServerKeyProfile(string value)
        {
            try
            {
                this.client.GetTrustedCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetServerKeyVersion()
        {
            return this.client.GetTrustedCertificate().GetKeyUsageFlags();
        }

        /// <summary>
        /// Stores the key usage flags on the trusted certificate as given.
        /// </summary>
        public void SetServerKeyVersion(int value)
        {
            try
            {
                this.client.GetTrustedCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeySource()
        {
            return this.client.GetTrustedCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// The SigningKey accessors act on the object GetRemoteCertificate returns. No method here
        /// replaces that object, so they only read or edit what the client holds.
        /// </summary>
        public string GetSigningKeyPath()
        {
            return this.client.GetRemoteCertificate().GetNotAfter();
        }

        public byte[] GetSigningKeyBlob()
        {
            return this.client.GetRemoteCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones the input before SetKeyData on the remote certificate. Null passes as null.
        /// </summary>
        public void SetSigningKeyBlob(byte[] data)
        {
            try
            {
                this.client.GetRemoteCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Slices the input through StringHelper.CopyOfRange before SetKeyData.
        /// </summary>
        public void SetSigningKeyBlobSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.client.GetRemoteCertificate().SetKeyData(StringHelper.CopyOfRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text through StringHelper.ToBytes before SetKeyData.
        /// </summary>
        public void SetSigningKeyText(string text)
        {
            try
            {
                this.client.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetSigningKeyPassword()
        {
            return this.client.GetRemoteCertificate().GetNotBefore();
        }

        public string GetSigningKeyAlias()
        {
            return this.client.GetRemoteCertificate().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes the extended key usage of the remote certificate.
        /// </summary>
        public void SetSigningKeyAlias(string value)
        {
            try
            {
                this.client.GetRemoteCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetSigningKeyIssuer()
        {
            return this.client.GetRemoteCertificate().GetMd5Fingerprint();
        }

        public string GetSigningKeyThumbprint()
        {
            return this.client.GetRemoteCertificate().GetCommonName();
        }

        public string GetSigningKeySerial()
        {
            return this.client.GetRemoteCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// Reports HasPrivateKey for the remote certificate.
        /// </summary>
        public bool IsSigningKeyValid()
        {
            return this.client.GetRemoteCertificate().HasPrivateKey();
        }

        public string GetSigningKeyExpiry()
        {
            return this.client.GetRemoteCertificate().GetPrivateKeyInfo();
        }

        public string GetSigningKeyHash()
        {
            return this.client.GetRemoteCertificate().GetPrivateKeyExportXml();
        }

        public string GetSigningKeyFriendlyName()
        {
            return this.client.GetRemoteCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Writes through SetStorePasswordIfOpen on the remote certificate.
        /// </summary>
        public void SetSigningKeyPath(string value)
        {
            try
            {
                this.client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetSigningKeyLength()
        {
            return this.client.GetRemoteCertificate().GetVersion();
        }

        public string GetSigningKeyAlgorithm()
        {
            return this.client.GetRemoteCertificate().GetSerialNumber();
        }

        public string GetSigningKeySignature()
        {
            return this.client.GetRemoteCertificate().GetSignature();
        }

        public byte[] GetSigningKeyPublicBlob()
        {
            return this.client.GetRemoteCertificate().GetCertData();
        }

        /// <summary>
        /// Clones the input before SetCertData on the remote certificate.
        /// </summary>
        public void SetSigningKeyPublicBlob(byte[] data)
        {
            try
            {
                this.client.GetRemoteCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Slices the input through StringHelper.CopyOfRange before SetCertData.
        /// </summary>
        public void SetSigningKeyPublicBlobSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.client.GetRemoteCertificate().SetCertData(StringHelper.CopyOfRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text through StringHelper.ToBytes before SetCertData.
        /// </summary>
        public void SetSigningKeyPublicText(string text)
        {
            try
            {
                this.client.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetSigningKeyStoreName()
        {
            return this.client.GetRemoteCertificate().GetStorePassword();
        }

        /// <summary>
        /// Writes the remote certificate's store password slot.
        /// </summary>
        public void SetSigningKeyStoreName(string value)
        {
            try
            {
                this.client.GetRemoteCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetSigningKeyFormat()
        {
            return this.client.GetRemoteCertificate().GetStoreType();
        }

        /// <summary>
        /// This is the third copy of the store-type table. For example, 21 yields BCFKSFILE here as
        /// in the other two.
        /// </summary>
        public string GetSigningKeyFormatName()
        {
            try
            {
                int value = this.GetSigningKeyFormat();
                switch (value)
                {
                    case 0:
                        return "USER";
                    case 1:
                        return "MACHINE";
                    case 2:
                        return "PFXFILE";
                    case 3:
                        return "PFXBLOB";
                    case 4:
                        return "JKSFILE";
                    case 5:
                        return "JKSBLOB";
                    case 6:
                        return "PEMKEY_FILE";
                    case 7:
                        return "PEMKEY_BLOB";
                    case 8:
                        return "PUBLIC_KEY_FILE";
                    case 9:
                        return "PUBLIC_KEY_BLOB";
                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";
                    case 11:
                        return "P7BFILE";
                    case 12:
                        return "P7BBLOB";
                    case 13:
                        return "SSHPUBLIC_KEY_FILE";
                    case 14:
                        return "PPKFILE";
                    case 15:
                        return "PPKBLOB";
                    case 16:
                        return "XMLFILE";
                    case 17:
                        return "XMLBLOB";
                    case 18:
                        return "JWKFILE";
                    case 19:
                        return "JWKBLOB";
                    case 20:
                        return "SECURITY_KEY";
                    case 21:
                        return "BCFKSFILE";
                    case 22:
                        return "BCFKSBLOB";
                    case 99:
                        return "AUTO";
                    default:
                        throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores any integer through SetStoreType on the remote certificate.
        /// </summary>
        public void SetSigningKeyFormat(int value)
        {
            try
            {
                this.client.GetRemoteCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// For example, security_key stores 20 in the remote slot.
        /// </summary>
        public void SetSigningKeyFormatName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (name.ToUpper())
                {
                    case "USER":
                        this.SetSigningKeyFormat(0);
                        break;
                    case "MACHINE":
                        this.SetSigningKeyFormat(1);
                        break;
                    case "PFXFILE":
                        this.SetSigningKeyFormat(2);
                        break;
                    case "PFXBLOB":
                        this.SetSigningKeyFormat(3);
                        break;
                    case "JKSFILE":
                        this.SetSigningKeyFormat(4);
                        break;
                    case "JKSBLOB":
                        this.SetSigningKeyFormat(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetSigningKeyFormat(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetSigningKeyFormat(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetSigningKeyFormat(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetSigningKeyFormat(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetSigningKeyFormat(10);
                        break;
                    case "P7BFILE":
                        this.SetSigningKeyFormat(11);
                        break;
                    case "P7BBLOB":
                        this.SetSigningKeyFormat(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetSigningKeyFormat(13);
                        break;
                    case "PPKFILE":
                        this.SetSigningKeyFormat(14);
                        break;
                    case "PPKBLOB":
                        this.SetSigningKeyFormat(15);
                        break;
                    case "XMLFILE":
                        this.SetSigningKeyFormat(16);
                        break;
                    case "XMLBLOB":
                        this.SetSigningKeyFormat(17);
                        break;
                    case "JWKFILE":
                        this.SetSigningKeyFormat(18);
                        break;
                    case "JWKBLOB":
                        this.SetSigningKeyFormat(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetSigningKeyFormat(20);
                        break;
                    case "BCFKSFILE":
                        this.SetSigningKeyFormat(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetSigningKeyFormat(22);
                        break;
                    case "AUTO":
                        this.SetSigningKeyFormat(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetSigningKeyProvider()
        {
            return this.client.GetRemoteCertificate().GetSubjectNameText();
        }

        /// <summary>
        /// The setter writes SetKeyAlias while GetSigningKeyProvider reads GetSubjectNameText.
        /// </summary>
        public void SetSigningKeyProvider(string value)
        {
            try
            {
                this.client.GetRemoteCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetSigningKeyIssuerName()
        {
            return this.client.GetRemoteCertificate().GetSubjectAltNames();
        }

        public string GetSigningKeySubjectName()
        {
            return this.client.GetRemoteCertificate().GetSubjectKeyHash();
        }

        public string GetSigningKeyContainer()
        {
            return this.client.GetRemoteCertificate().GetSubjectText();
        }

        public string GetSigningKeyContext()
        {
            return this.client.GetRemoteCertificate().GetIssuerHash();
        }

        public string GetSigningKeyProfile()
        {
            return this.client.GetRemoteCertificate().GetKeyUsageName();
        }

        public void SetSigningKeyProfile(string value)
        {
            try
            {
                this.client.GetRemoteCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetSigningKeyVersion()
        {
            return this.client.GetRemoteCertificate().GetKeyUsageFlags();
        }

        /// <summary>
        /// Stores the key usage flags on the remote certificate as given.
        /// </summary>
        public void SetSigningKeyVersion(int value)
        {
            try
            {
                this.client.GetRemoteCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetSigningKeySource()
        {
            return this.client.GetRemoteCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Returns the client's timeout in seconds, 60 unless changed since construction.
        /// </summary>
        public int GetChangeCount()
        {
            return this.client.GetTimeoutSeconds();
        }

        /// <summary>
        /// Replaces the 60-second default through the same SetTimeoutSeconds the constructor calls.
        /// </summary>
        public void SetRetryInterval(int value)
        {
            try
            {
                this.client.SetTimeoutSeconds(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads through the SharePointClient2 cast. OpenSession calls the uncast GetSyncLock and
        /// discards its result.
        /// </summary>
        public string GetConfigName()
        {
            return ((SharePointClient2)this.client).GetSyncLock();
        }

        /// <summary>
        /// Uses the cast HasChildPath, the one the constructor calls with an empty string. OpenPath
        /// calls the uncast HasChildPath instead.
        /// </summary>
        public void SetConfigName(string value)
        {
            try
            {
                ((SharePointClient2)this.client).HasChildPath(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Through the cast, IsReady yields a string. The attribute helpers below call the uncast
        /// IsReady, which yields a list.
        /// </summary>
        public string GetConfigValue()
        {
            return ((SharePointClient2)this.client).IsReady();
        }

        /// <summary>
        /// Uses the cast SetUserName2, the one the constructor calls with an empty string. SaveItem
        /// calls the uncast SetUserName2.
        /// </summary>
        public void SetConfigValue(string value)
        {
            try
            {
                ((SharePointClient2)this.client).SetUserName2(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Attributes live in the list the uncast IsReady returns. There is no try block, so index
        /// errors pass out unchanged.
        /// </summary>
        public void RemoveAttribute(int index)
        {
            this.client.IsReady().RemoveAt(index);
        }

        /// <summary>
        /// Empties the attribute list, so GetAttributeCount returns 0 afterwards.
        /// </summary>
        public void ClearAttributes()
        {
            this.client.IsReady().Clear();
        }

        /// <summary>
        /// Appends a ListSnapshot built with its parameterless constructor, usually addressed
        /// afterwards at index GetAttributeCount() - 1.
        /// </summary>
        public void AddAttribute()
        {
            this.client.IsReady().Add(new ListSnapshot());
        }

        /// <summary>
        /// Valid attribute indexes run from 0 to this count minus one.
        /// </summary>
        public int GetAttributeCount()
        {
            return this.client.IsReady().Count;
        }

        /// <summary>
        /// Each accessor casts the stored item to ListSnapshot. Name maps to its list name.
        /// </summary>
        public string GetAttributeName(int index)
        {
            return ((ListSnapshot)this.client.IsReady()[index]).GetListName();
        }

        /// <summary>
        /// Only PgpException from the item is converted. Index errors keep their own type.
        /// </summary>
        public void SetAttributeName(int index, string value)
        {
            try
            {
                ((ListSnapshot)this.client.IsReady()[index]).SetListName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Value maps to the item's list title.
        /// </summary>
        public string GetAttributeValue(int index)
        {
            return ((ListSnapshot)this.client.IsReady()[index]).GetListTitle();
        }

        /// <summary>
        /// Enabled is read from the item's IsReadOnly result.
        /// </summary>
        public bool IsAttributeEnabled(int index)
        {
            return ((ListSnapshot)this.client.IsReady()[index]).IsReadOnly();
        }

        /// <summary>
        /// Required is read from the item's IsPrimaryKey result.
        /// </summary>
        public bool IsAttributeRequired(int index)
        {
            return ((ListSnapshot)this.client.IsReady()[index]).IsPrimaryKey();
        }

        /// <summary>
        /// Kind maps to the item's list description.
        /// </summary>
        public string GetAttributeKind(int index)
        {
            return ((ListSnapshot)this.client.IsReady()[index]).GetListDescription();
        }

        /// <summary>
        /// Writes the list description read back by GetAttributeKind.
        /// </summary>
        public void SetAttributeKind(int index, string value)
        {
            try
            {
                ((ListSnapshot)this.client.IsReady()[index]).SetListDescription(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Label maps to the item's list-created value.
        /// </summary>
        public string GetAttributeLabel(int index)
        {
            return ((ListSnapshot)this.client.IsReady()[index]).GetListCreated();
        }

        /// <summary>
        /// Writes the list-created value read back by GetAttributeLabel.
        /// </summary>
        public void SetAttributeLabel(int index, string value)
        {
            try
            {
                ((ListSnapshot)this.client.IsReady()[index]).SetListCreated(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Owner maps to the item's list-modified value.
        /// </summary>
        public string GetAttributeOwner(int index)
        {
            return ((ListSnapshot)this.client.IsReady()[index]).GetListModified();
        }

        /// <summary>
        /// Writes the list-modified value read back by GetAttributeOwner.
        /// </summary>
        public void SetAttributeOwner(int index, string value)
        {
            try
            {
                ((ListSnapshot)this.client.IsReady()[index]).SetListModified(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Url maps to the item's list view URL.
        /// </summary>
        public string GetAttributeUrl(int index)
        {
            return ((ListSnapshot)this.client.IsReady()[index]).GetListViewUrl();
        }

        // Utility
        public void OpenSession()
        {
            // Each action forwards to one client member and discards any return value, except
            // ReadItem. Only a PgpException from that call reaches the caller, converted to
            // CryptoException.
            try
            {
                this.client.GetSyncLock();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void OpenPath(string path)
        {
            try
            {
                // Uses the uncast HasChildPath, unlike SetConfigName.
                this.client.HasChildPath(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void CloseSession()
        {
            try
            {
                // Calls the uncast GetCharsetModeValue. GetAuthenticationType reads the cast one
                // instead.
                this.client.GetCharsetModeValue();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void RefreshSession()
        {
            try
            {
                // The GetLastError result is discarded, so this call matters only for what the
                // client does during it and for any PgpException it raises.
                this.client.GetLastError();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void DeleteItem(string path)
        {
            try
            {
                // The path is handed to SetTerminalModes unchanged.
                this.client.SetTerminalModes(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SaveItem(string path)
        {
            try
            {
                // Uses the uncast SetUserName2, unlike SetConfigValue.
                this.client.SetUserName2(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The only action that returns the client's result, here the string from ApplyConfig. A
        /// failure still leaves as CryptoException.
        /// </summary>
        public string ReadItem(string path)
        {
            try
            {
                return this.client.ApplyConfig(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void RenameItem(string path)
        {
            try
            {
                // Forwards the path to Head and ignores any result.
                this.client.Head(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Arguments keep their order: source goes first to AddParameter and destination second.
        /// </summary>
        public void MoveItem(string source, string destination)
        {
            try
            {
                this.client.AddParameter(source, destination);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void CopyItem(string path)
        {
            try
            {
                // Forwards the path to ParseIntLenient and discards any parsed value.
                this.client.ParseIntLenient(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void LockItem(string path)
        {
            try
            {
                // Forwards the path to SetMethodName.
                this.client.SetMethodName(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void UnlockItem(string path)
        {
            try
            {
                // Forwards the path to ParseLong and discards any result.
                this.client.ParseLong(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// First and second go to AddHeader in the order given.
        /// </summary>
        public void MergeItems(string first, string second)
        {
            try
            {
                this.client.AddHeader(first, second);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// First and second go to RemoveUserFromRole in the order given.
        /// </summary>
        public void SplitItem(string first, string second)
        {
            try
            {
                this.client.RemoveUserFromRole(first, second);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Takes no input and forwards to PauseBriefly.
        /// </summary>
        public void FlushSession()
        {
            try
            {
                this.client.PauseBriefly();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Forwards to Interrupt with no arguments.
        /// </summary>
        public void CommitSession()
        {
            try
            {
                this.client.Interrupt();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Forwards to ThrowPendingErrors. A PgpException raised by it is converted like any other.
        /// </summary>
        public void RollbackSession()
        {
            try
            {
                this.client.ThrowPendingErrors();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ConnectTo(string path)
        {
            try
            {
                // Forwards the path to HasPath and ignores any result.
                this.client.HasPath(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Disconnect()
        {
            try
            {
                // Forwards to GetPostDataAfterNegotiate and discards its result.
                this.client.GetPostDataAfterNegotiate();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void UploadItem(string path)
        {
            try
            {
                // Forwards the path to LoadRolesForGroup.
                this.client.LoadRolesForGroup(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void DownloadItem(string path)
        {
            try
            {
                // Forwards the path to GetLength and discards the value.
                this.client.GetLength(path);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetSession()
        {
            try
            {
                // Forwards to GetSynchronizeEvents and discards its result.
                this.client.GetSynchronizeEvents();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SyncSession()
        {
            try
            {
                // Forwards to the client's Reset, not to ResetSession or any reset of this
                // wrapper's sink.
                this.client.Reset();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ValidateSession()
        {
            try
            {
                // Forwards to GetResponseLogLength and discards the length.
                this.client.GetResponseLogLength();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void VerifySession()
        {
            try
            {
                // Forwards to OpenRecordFile with no arguments.
                this.client.OpenRecordFile();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AuthenticateSession()
        {
            try
            {
                // Forwards to EnsureSpOnlineCookies. Its PgpException is converted like the
                // others.
                this.client.EnsureSpOnlineCookies();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        // Event handling
        public virtual void OnMessage(int code, string message)
        {
            // Events raised while no sink is set are dropped, not queued. Being virtual, a
            // subclass override replaces this check and the forwarding unless it calls the base
            // method.
            if (this.sink != null)
            {
                // Forwards to the sink's OnCodeReceived with code and message unchanged.
                this.sink.OnCodeReceived(code, message);
            }
        }

        /// <summary>
        /// Forwards to the sink's OnRecordUpdated, not to a sink method named after this one. The
        /// five strings keep their order.
        /// </summary>
        public virtual void OnRecordSaved(string first, string second, string third, string fourth, string fifth)
        {
            if (this.sink != null)
            {
                this.sink.OnRecordUpdated(first, second, third, fourth, fifth);
            }
        }

        /// <summary>
        /// Forwards to the sink's OnSessionChanged with all six arguments in the same order.
        /// </summary>
        public virtual void OnRecordUpdated(string path, bool flag, string first, string second, long size, string third)
        {
            if (this.sink != null)
            {
                this.sink.OnSessionChanged(path, flag, first, second, size, third);
            }
        }

        /// <summary>
        /// The data and flags arrays reach the sink as the same instances, with no clone here. Any
        /// element the sink sets in flags is therefore visible to whoever called ForwardBlob.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (this.sink != null)
            {
                this.sink.OnDataReceived(data, first, second, third, flags);
            }
        }

        /// <summary>
        /// Forwards the text to the sink's OnWarning.
        /// </summary>
        public virtual void ForwardMessage(string message)
        {
            if (this.sink != null)
            {
                this.sink.OnWarning(message);
            }
        }

        /// <summary>
        /// The only relay whose sink method has the same name. All eight arguments are passed in
        /// order.
        /// </summary>
        public virtual void OnRequestCompleted(string first, string second, bool firstFlag, bool secondFlag, string third, string fourth, string fifth, string sixth)
        {
            if (this.sink != null)
            {
                this.sink.OnRequestCompleted(first, second, firstFlag, secondFlag, third, fourth, fifth, sixth);
            }
        }
    }
}
