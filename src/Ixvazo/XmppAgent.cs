/*
 * Wraps an XmppAgent2 engine behind a flat set of getters, setters and action methods, and relays
 * the engine-facing On* and Forward* callbacks to an optional IReplySender. The constructor builds
 * the engine with this instance as its first argument and seeds default values. After that, most
 * public members delegate to the one engine field, often to an engine member with a different
 * name, so a getter and setter that look paired may touch different engine state. Most setters and
 * actions turn a PgpException into a CryptoException, while most plain getters let engine
 * exceptions through unchanged. Integer settings with named forms get Name accessors that map
 * fixed codes to upper-case strings and back, and reject anything outside the table.
 */
using System;
using System.IO;

namespace Ixvazo {
/// <summary>
/// The engine reference and the event receiver are the only instance state. The engine holds every
/// setting, so this class has no storage of its own to keep in sync.
/// </summary>
internal class XmppAgent : IQueryHandler, IBaseWriter2, System.IDisposable
{
    /// <summary>
    /// Message type codes. GetMessageTypeName and SetMessageTypeName map 0 through 4 to NORMAL,
    /// CHAT, GROUP_CHAT, HEADLINE and ERROR, in the same order as these constants.
    /// </summary>
    public const int MessageNormal = 0;
    public const int MessageChat = 1;
    public const int MessageGroupChat = 2;
    public const int MessageHeadline = 3;
    public const int MessageError = 4;
    /// <summary>
    /// Presence codes. The presence name accessors map 0 through 4 to OFFLINE, CHAT, AWAY, XA and
    /// DND, matching these constants one for one.
    /// </summary>
    public const int PresenceOffline = 0;
    public const int PresenceChat = 1;
    public const int PresenceAway = 2;
    public const int PresenceXa = 3;
    public const int PresenceDnd = 4;
    /// <summary>
    /// Proxy type codes 0 to 3. The proxy name accessors also accept SOCKS4A as code 10, which has
    /// no constant here.
    /// </summary>
    public const int ProxyNone = 0;
    public const int ProxyTunnel = 1;
    public const int ProxySocks4 = 2;
    public const int ProxySocks5 = 3;
    /// <summary>
    /// Engine that does all the work and stores all settings. It is assigned once in the
    /// constructor and cleared by Dispose. Every delegating member dereferences it without a null
    /// check.
    /// </summary>
    private XmppAgent2 agent;
    /// <summary>
    /// Receiver for the event forwarders at the end of the class. It may be null, in which case
    /// each forwarder returns without doing anything. SetEventListener replaces it at any time.
    /// </summary>
    private IReplySender sink;

    /// <summary>
    /// Builds an agent with no event receiver. It chains through the one-argument constructor to
    /// the three-argument one with a null owner, so the engine ends up receiving this instance in
    /// both of its constructor slots.
    /// </summary>
    public XmppAgent()
        : this((IReplySender)null)
    {
    }

    public XmppAgent(IReplySender replySender)
        : this(replySender, (object)null)
    {
    }

    /// <summary>
    /// Stores the receiver before the engine is built, so it is already in place while construction
    /// runs. When owner is null, this instance is passed as the engine's second argument as well as
    /// its first.
    /// </summary>
    public XmppAgent(IReplySender replySender, object owner)
    {
        sink = replySender;
        // The seeding calls run in order inside one try. A PgpException from any of them is caught
        // here, and the calls after it are skipped, so the agent keeps whatever had been set so
        // far. If the XmppAgent2 constructor itself throws a PgpException, the engine field stays
        // null.
        try
        {
            agent = new XmppAgent2(this, owner == null ? this : owner);
            // Seeds the engine member that SetJid writes. GetJid reads a different engine member.
            agent.SetUserDomain("");
            // Seeds the member that SetLocalHost writes and GetLocalHost reads, giving it "*".
            agent.SetAuthMethods("*");
            // Default port. GetLocalPort reads it back and SetLocalPort changes it.
            agent.SetServerPort(5222);
            // Empty password. The same engine call is made by both SetPassword and SetMessageBody,
            // and it is read back by both GetPassword and GetMessageBody.
            agent.SetPassword("");
            agent.SetServerName("");
            // Seeds the member that GetResource reads and SetDomain writes.
            agent.SetFileName("");
            // Seeds the member that SetResource writes and GetAuthMechanism reads.
            agent.SetMessageOtherData("");
            agent.SetPassword("");
            // Fixed text for the engine's SetResource. The public SetPresenceText makes this same
            // engine call, so it overwrites the value.
            agent.SetResource("IPWorks XMPP Agent");
            // SetLanguage later passes its value to this same ApplyConfig call.
            agent.ApplyConfig("");
            // Connection mode 3, which GetSslStartModeName reports as "NONE". SetSslStartMode and
            // SetSslStartModeName change it.
            agent.SetConnectionMode(3);
            // Timeout value that GetTimeout reads back and SetTimeout replaces.
            agent.SetTimeoutSeconds(60);
            // Seeds the member that SetStatusMessage writes.
            agent.SetUserName("");
            // Seeds the member that SetStatus writes.
            agent.SetThreadCulture("");
        }
        catch (PgpException)
        {
        }
    }

    /// <summary>
    /// Disposes the engine at most once and then clears the field, so a second Dispose call does
    /// nothing. Any delegating member called afterwards dereferences the null field and throws
    /// NullReferenceException.
    /// </summary>
    public void Dispose()
    {
        if (agent != null)
        {
            agent.Dispose();
            agent = null;
        }
    }

    /// <summary>
    /// Replaces the receiver used by every forwarder. Passing null turns all of them into no-ops.
    /// </summary>
    public void SetEventListener(IReplySender value)
    {
        sink = value;
    }

    /// <summary>
    /// Returns the engine's AttachCurrentThread result. SetJid writes through SetUserDomain
    /// instead, so the value set is not necessarily the value returned here.
    /// </summary>
    public string GetJid()
    {
        return agent.AttachCurrentThread();
    }

    /// <summary>
    /// Shows the pattern every wrapped setter follows: the engine call runs in a try, and a
    /// PgpException is rethrown as a new CryptoException built from the original. Other exception
    /// types pass through untouched.
    /// </summary>
    public void SetJid(string value)
    {
        try
        {
            agent.SetUserDomain(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's GetAuthMethods. That is the member SetLocalHost writes and the
    /// constructor seeds with "*".
    /// </summary>
    public string GetLocalHost()
    {
        return agent.GetAuthMethods();
    }

    public void SetLocalHost(string value)
    {
        try
        {
            agent.SetAuthMethods(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the count from the engine's buddy list on every call. Nothing is cached here, so the
    /// count reflects the engine's list at the moment of the call.
    /// </summary>
    public int GetRosterCount()
    {
        return agent.GetBuddies().Count;
    }

    /// <summary>
    /// Each roster accessor indexes the engine's buddy list directly and casts the entry to
    /// ContactInfo. The index must therefore lie below GetRosterCount, and a non-ContactInfo entry
    /// fails the cast. This one returns GetStatusText, which SetRosterItemJid writes.
    /// </summary>
    public string GetRosterItemJid(int index)
    {
        return ((ContactInfo)agent.GetBuddies()[index]).GetStatusText();
    }

    /// <summary>
    /// Changes the ContactInfo in place through SetStatusText. A bad index or a failed cast is not
    /// a PgpException, so it escapes the catch without being wrapped.
    /// </summary>
    public void SetRosterItemJid(int index, string value)
    {
        try
        {
            ((ContactInfo)agent.GetBuddies()[index]).SetStatusText(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the entry's GetFullAddress. No setter in this class writes that member.
    /// </summary>
    public string GetRosterItemName(int index)
    {
        return ((ContactInfo)agent.GetBuddies()[index]).GetFullAddress();
    }

    /// <summary>
    /// Reads GetGroup, which SetRosterItemGroup writes on the same ContactInfo.
    /// </summary>
    public string GetRosterItemGroup(int index)
    {
        return ((ContactInfo)agent.GetBuddies()[index]).GetGroup();
    }

    public void SetRosterItemGroup(int index, string value)
    {
        try
        {
            ((ContactInfo)agent.GetBuddies()[index]).SetGroup(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetDisplayName, which is read-only from this class.
    /// </summary>
    public string GetRosterItemNickname(int index)
    {
        return ((ContactInfo)agent.GetBuddies()[index]).GetDisplayName();
    }

    /// <summary>
    /// Returns the entry's GetPriority as an int. This class has no name mapping for it.
    /// </summary>
    public int GetRosterItemState(int index)
    {
        return ((ContactInfo)agent.GetBuddies()[index]).GetPriority();
    }

    public bool IsConnected()
    {
        return agent.IsConnected();
    }

    /// <summary>
    /// Passes the flag straight to the engine's ConnectInternal call.
    /// </summary>
    public void SetEnableTls(bool value)
    {
        try
        {
            agent.ConnectInternal(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes null to the engine's SetProxySettings. SetEmptyCertificateChain installs a new
    /// FirewallSettings through the same call.
    /// </summary>
    public void ClearCertificateChain()
    {
        try
        {
            agent.SetProxySettings(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Installs a newly constructed FirewallSettings. The proxy accessors that follow read and
    /// write whichever settings object GetProxySettings returns at the time of each call.
    /// </summary>
    public void SetEmptyCertificateChain()
    {
        try
        {
            agent.SetProxySettings(new FirewallSettings());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads IsAutoDetect on the current settings object. SetProxyEnabled writes SetAutoDetect on
    /// the same object.
    /// </summary>
    public bool IsProxyEnabled()
    {
        return agent.GetProxySettings().IsAutoDetect();
    }

    public void SetProxyEnabled(bool value)
    {
        try
        {
            agent.GetProxySettings().SetAutoDetect(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the raw firewall type code with no mapping. SetProxyTypeName can pass 10 to the
    /// setter, in addition to the four proxy constants.
    /// </summary>
    public int GetProxyType()
    {
        return agent.GetProxySettings().GetFirewallType();
    }

    /// <summary>
    /// Maps the code from GetProxyType to a name: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5, 10 SOCKS4A.
    /// Any other code, for example 4, throws a PgpException that the catch below turns into a
    /// CryptoException, so callers see an unmapped code as a CryptoException.
    /// </summary>
    public string GetProxyTypeName()
    {
        try
        {
            int type = GetProxyType();
            switch (type)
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
                    throw (new PgpException("The Enum value '" + type.ToString() + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// This wrapper does no range check of its own. Only the name getter rejects codes outside its
    /// table.
    /// </summary>
    public void SetProxyType(int value)
    {
        try
        {
            agent.GetProxySettings().SetFirewallType(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Inverse of GetProxyTypeName. A null value throws before ToUpper is reached. Otherwise the
    /// text is upper-cased, so "socks4a" becomes "SOCKS4A" and stores 10 through SetProxyType.
    /// Unknown text such as "HTTP" throws a PgpException that becomes a CryptoException.
    /// </summary>
    public void SetProxyTypeName(string value)
    {
        try
        {
            if (value is null) {
                throw (new PgpException("The Enum string value can't be null."));
            }
            switch (value.ToUpper())
            {
                case "NONE":
                    // SetProxyType does its own PgpException wrapping, so an engine rejection of
                    // the code reaches this method already converted.
                    SetProxyType(0);
                    break;
                case "TUNNEL":
                    SetProxyType(1);
                    break;
                case "SOCKS4":
                    SetProxyType(2);
                    break;
                case "SOCKS5":
                    SetProxyType(3);
                    break;
                case "SOCKS4A":
                    SetProxyType(10);
                    break;
                default:
                    throw (new PgpException("The Enum string value '" + value + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetHost on the current settings object. SetProxyServer writes SetHost on the same
    /// object.
    /// </summary>
    public string GetProxyServer()
    {
        return agent.GetProxySettings().GetHost();
    }

    public void SetProxyServer(string value)
    {
        try
        {
            agent.GetProxySettings().SetHost(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the settings object's GetPassword. That is the member SetProxyUser writes, so the
    /// user pair round-trips through it.
    /// </summary>
    public string GetProxyUser()
    {
        return agent.GetProxySettings().GetPassword();
    }

    public void SetProxyUser(string value)
    {
        try
        {
            agent.GetProxySettings().SetPassword(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetPort on the current settings object, the member SetProxyPort writes.
    /// </summary>
    public int GetProxyPort()
    {
        return agent.GetProxySettings().GetPort();
    }

    public void SetProxyPort(int value)
    {
        try
        {
            agent.GetProxySettings().SetPort(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the settings object's GetUser. That is the member SetProxyPassword writes, so this
    /// pair also round-trips.
    /// </summary>
    public string GetProxyPassword()
    {
        return agent.GetProxySettings().GetUser();
    }

    public void SetProxyPassword(string value)
    {
        try
        {
            agent.GetProxySettings().SetUser(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's server port, which the constructor seeds and SetLocalPort writes.
    /// </summary>
    public int GetLocalPort()
    {
        return agent.GetServerPort();
    }

    public void SetLocalPort(int value)
    {
        try
        {
            agent.SetServerPort(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the engine's IsLegacyPlatformSecurity string, the same engine member GetMessageBody
    /// returns.
    /// </summary>
    public string GetPassword()
    {
        return agent.IsLegacyPlatformSecurity();
    }

    /// <summary>
    /// Makes exactly the same engine SetPassword call as SetMessageBody. Whichever of the two runs
    /// later determines what both GetPassword and GetMessageBody then see.
    /// </summary>
    public void SetPassword(string value)
    {
        try
        {
            agent.SetPassword(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's GetServerName, which SetServerName writes and the constructor seeds with
    /// an empty string.
    /// </summary>
    public string GetServerName()
    {
        return agent.GetServerName();
    }

    public void SetServerName(string value)
    {
        try
        {
            agent.SetServerName(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's GetFileName. SetDomain writes that member, and the constructor seeds it
    /// empty.
    /// </summary>
    public string GetResource()
    {
        return agent.GetFileName();
    }

    /// <summary>
    /// GetDomain does not read this value back. It reads the engine's GetLocalHost, which
    /// SetCertificatePath writes.
    /// </summary>
    public void SetDomain(string value)
    {
        try
        {
            agent.SetFileName(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetDomain()
    {
        return agent.GetLocalHost();
    }

    /// <summary>
    /// Writes the engine's SetLocalHost. GetDomain is the accessor that reads that member back.
    /// </summary>
    public void SetCertificatePath(string value)
    {
        try
        {
            agent.SetLocalHost(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetMessageHtml, which SetAuthMechanism writes.
    /// </summary>
    public string GetCertificatePath()
    {
        return agent.GetMessageHtml();
    }

    public void SetAuthMechanism(string value)
    {
        try
        {
            agent.SetMessageHtml(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetMessageOtherData. SetResource writes that member and the constructor seeds it
    /// empty.
    /// </summary>
    public string GetAuthMechanism()
    {
        return agent.GetMessageOtherData();
    }

    /// <summary>
    /// Writes the engine's SetMessageOtherData. GetResource reads a different field, so this value is
    /// not what GetResource returns.
    /// </summary>
    public void SetResource(string value)
    {
        try
        {
            agent.SetMessageOtherData(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's message subject. SetStreamId writes the same member.
    /// </summary>
    public string GetStreamId()
    {
        return agent.GetMessageSubject();
    }

    public void SetStreamId(string value)
    {
        try
        {
            agent.SetMessageSubject(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's message text, which SetOrigin writes.
    /// </summary>
    public string GetOrigin()
    {
        return agent.GetMessageText();
    }

    public void SetOrigin(string value)
    {
        try
        {
            agent.SetMessageText(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's message thread, which SetBindAddress writes.
    /// </summary>
    public string GetBindAddress()
    {
        return agent.GetMessageThread();
    }

    public void SetBindAddress(string value)
    {
        try
        {
            agent.SetMessageThread(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public int GetMessageType()
    {
        return agent.GetMessageType();
    }

    /// <summary>
    /// Same shape as GetProxyTypeName over the codes 0 to 4. For example, 2 gives "GROUP_CHAT",
    /// while 5 throws and surfaces as a CryptoException.
    /// </summary>
    public string GetMessageTypeName()
    {
        try
        {
            int type = GetMessageType();
            switch (type)
            {
                case 0:
                    return "NORMAL";
                case 1:
                    return "CHAT";
                case 2:
                    return "GROUP_CHAT";
                case 3:
                    return "HEADLINE";
                case 4:
                    return "ERROR";
                default:
                    throw (new PgpException("The Enum value '" + type.ToString() + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Forwards the raw int to the engine's SetMessageType. Only the name accessors restrict it to
    /// the five message codes.
    /// </summary>
    public void SetMessageType(int value)
    {
        try
        {
            agent.SetMessageType(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Null is rejected up front. "group_chat" upper-cases to "GROUP_CHAT" and stores 2. The
    /// underscore is required, so "GROUPCHAT" is rejected.
    /// </summary>
    public void SetMessageTypeName(string value)
    {
        try
        {
            if (value is null) {
                throw (new PgpException("The Enum string value can't be null."));
            }
            switch (value.ToUpper())
            {
                case "NORMAL":
                    SetMessageType(0);
                    break;
                case "CHAT":
                    SetMessageType(1);
                    break;
                case "GROUP_CHAT":
                    SetMessageType(2);
                    break;
                case "HEADLINE":
                    SetMessageType(3);
                    break;
                case "ERROR":
                    SetMessageType(4);
                    break;
                default:
                    throw (new PgpException("The Enum string value '" + value + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's IsLegacyPlatformSecurity value (the password), which SetMessageBody writes
    /// through the engine's SetPassword.
    /// </summary>
    public string GetMessageBody()
    {
        return agent.IsLegacyPlatformSecurity();
    }

    /// <summary>
    /// Makes the same engine call as SetPassword, so GetPassword and GetMessageBody, which read the
    /// same engine member, are affected alike.
    /// </summary>
    public void SetMessageBody(string value)
    {
        try
        {
            agent.SetPassword(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's GetPresence code. SetPresenceStatus writes it through SetPresence.
    /// </summary>
    public int GetPresenceStatus()
    {
        return agent.GetPresence();
    }

    /// <summary>
    /// Maps 0 OFFLINE through 4 DND, in the order of the presence constants. For example, 3 gives
    /// "XA", and any code outside 0 to 4 becomes a CryptoException.
    /// </summary>
    public string GetPresenceStatusName()
    {
        try
        {
            int status = GetPresenceStatus();
            switch (status)
            {
                case 0:
                    return "OFFLINE";
                case 1:
                    return "CHAT";
                case 2:
                    return "AWAY";
                case 3:
                    return "XA";
                case 4:
                    return "DND";
                default:
                    throw (new PgpException("The Enum value '" + status.ToString() + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetPresenceStatus(int value)
    {
        try
        {
            agent.SetPresence(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// "away" becomes "AWAY" and stores 2 through SetPresenceStatus, which wraps the engine's
    /// SetPresence. Unknown or null text is rejected before any engine call.
    /// </summary>
    public void SetPresenceStatusName(string value)
    {
        try
        {
            if (value is null) {
                throw (new PgpException("The Enum string value can't be null."));
            }
            switch (value.ToUpper())
            {
                case "OFFLINE":
                    SetPresenceStatus(0);
                    break;
                case "CHAT":
                    SetPresenceStatus(1);
                    break;
                case "AWAY":
                    SetPresenceStatus(2);
                    break;
                case "XA":
                    SetPresenceStatus(3);
                    break;
                case "DND":
                    SetPresenceStatus(4);
                    break;
                default:
                    throw (new PgpException("The Enum string value '" + value + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the engine's GetAbsoluteTimeout. SetPresenceText writes the engine's SetResource
    /// instead, the member the constructor seeds with fixed text.
    /// </summary>
    public string GetPresenceText()
    {
        return agent.GetAbsoluteTimeout();
    }

    public void SetPresenceText(string value)
    {
        try
        {
            agent.SetResource(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);

        }
    }

    /// <summary>
    /// Returns the engine's GetCharsetModeValue. No setter in this class writes it.
    /// </summary>
    public string GetUserAgent()
    {
        return agent.GetCharsetModeValue();
    }

    /// <summary>
    /// Passes the value to the engine's ApplyConfig, the same call the constructor makes with an
    /// empty string.
    /// </summary>
    public void SetLanguage(string value)
    {
        try
        {
            agent.ApplyConfig(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes null to the engine's SetClientCertificate. Every client key accessor below calls
    /// GetClientCertificate and invokes a method on whatever it returns.
    /// </summary>
    public void ClearClientCertificate()
    {
        try
        {
            agent.SetClientCertificate(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Installs a CertificateManager2 created by its parameterless constructor.
    /// </summary>
    public void CreateClientCertificate()
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Each client loader builds a new CertificateManager2 from its arguments and installs it with
    /// SetClientCertificate, taking the place of the previous object. This one passes only the
    /// subject string.
    /// </summary>
    public void SetClientCertificateSubject(string subject)
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2(subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The array is cloned first, so later changes to the caller's buffer do not reach the
    /// certificate object. Null stays null.
    /// </summary>
    public void SetClientCertificateBlob(byte[] data)
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2(data != null ? (byte[])data.Clone() : null));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// All four arguments are strings or ints and are forwarded unchanged to the four-argument
    /// constructor.
    /// </summary>
    public void SetClientCertificateStore(int storeType, string store, string storePassword, string subject)
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Identical to SetClientCertificateStore except for the extra options string, which goes to
    /// the five-argument constructor.
    /// </summary>
    public void SetClientCertificateStoreFull(int storeType, string store, string storePassword, string subject, string options)
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, subject, options));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The store arrives as a string and the encoded bytes are cloned before construction.
    /// </summary>
    public void SetClientCertificateStoreBlob(int storeType, string store, string storePassword, byte[] encoded)
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The store arrives as bytes and is cloned. The password and subject strings are forwarded as
    /// given.
    /// </summary>
    public void SetClientCertificateBlobStore(int storeType, byte[] store, string storePassword, string subject)
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The store bytes are cloned as in SetClientCertificateBlobStore, and the options string is
    /// also passed.
    /// </summary>
    public void SetClientCertificateBlobStoreFull(int storeType, byte[] store, string storePassword, string subject, string options)
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, options));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Both arrays are cloned, each with its own null check, so either one may be null
    /// independently.
    /// </summary>
    public void SetClientCertificateBlobPair(int storeType, byte[] store, string storePassword, byte[] encoded)
    {
        try
        {
            agent.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the installed certificate's GetNotAfter. Like every getter in this group, it has no
    /// try, so engine exceptions pass through unwrapped.
    /// </summary>
    public string GetClientKeyText()
    {
        return agent.GetClientCertificate().GetNotAfter();
    }

    public byte[] GetClientKeyBytes()
    {
        return agent.GetClientCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Clones the array before SetKeyData, so the caller keeps sole ownership of its own buffer.
    /// </summary>
    public void SetClientKeyBytes(byte[] data)
    {
        try
        {
            agent.GetClientCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Hands data, offset and length to StringHelper.CopyRange and stores the result with
    /// SetKeyData. How an out-of-range slice is handled is up to CopyRange.
    /// </summary>
    public void SetClientKeyBytesRange(byte[] data, int offset, int length)
    {
        try
        {
            agent.GetClientCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Converts the text with StringHelper.ToBytes and stores it through SetKeyData, the member the
    /// two byte setters also write. GetClientKeyBytes reads GetPublicBytes instead.
    /// </summary>
    public void SetClientKeyText(string value)
    {
        try
        {
            agent.GetClientCertificate().SetKeyData(StringHelper.ToBytes(value));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the certificate's GetNotBefore. This class has no setter for it.
    /// </summary>
    public string GetClientKeyPassword()
    {
        return agent.GetClientCertificate().GetNotBefore();
    }

    public string GetClientKeySubject()
    {
        return agent.GetClientCertificate().GetExtKeyUsage();
    }

    /// <summary>
    /// Writes SetExtKeyUsage, the member GetClientKeySubject reads.
    /// </summary>
    public void SetClientKeySubject(string value)
    {
        try
        {
            agent.GetClientCertificate().SetExtKeyUsage(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetClientKeyPath()
    {
        return agent.GetClientCertificate().GetMd5Fingerprint();
    }

    public string GetClientKeyThumbprint()
    {
        return agent.GetClientCertificate().GetCommonName();
    }

    public string GetClientKeyAlias()
    {
        return agent.GetClientCertificate().GetPrivateKeyExport();
    }

    /// <summary>
    /// Returns HasPrivateKey on the installed certificate object.
    /// </summary>
    public bool IsClientKeyEnabled()
    {
        return agent.GetClientCertificate().HasPrivateKey();
    }

    public string GetClientKeyIssuer()
    {
        return agent.GetClientCertificate().GetPrivateKeyInfo();
    }

    public string GetClientKeyStore()
    {
        return agent.GetClientCertificate().GetPrivateKeyExportXml();
    }

    public string GetClientKeyFormat()
    {
        return agent.GetClientCertificate().GetKeyAlgorithmName();
    }

    /// <summary>
    /// Writes SetStorePasswordIfOpen, while GetClientKeyFormat reads GetKeyAlgorithmName.
    /// </summary>
    public void SetClientKeyFormat(string value)
    {
        try
        {
            agent.GetClientCertificate().SetStorePasswordIfOpen(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the certificate's GetVersion as an int.
    /// </summary>
    public int GetClientKeyLength()
    {
        return agent.GetClientCertificate().GetVersion();
    }

    public string GetClientKeyUsage()
    {
        return agent.GetClientCertificate().GetSerialNumber();
    }

    public string GetClientKeyProvider()
    {
        return agent.GetClientCertificate().GetSignature();
    }

    /// <summary>
    /// Returns the certificate's GetCertData. The three CertData setters below differ only in how
    /// they build the bytes: a clone, a CopyRange slice, or StringHelper.ToBytes of a string.
    /// </summary>
    public byte[] GetClientKeyData()
    {
        return agent.GetClientCertificate().GetCertData();
    }

    public void SetClientKeyDataBytes(byte[] data)
    {
        try
        {
            agent.GetClientCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetClientKeyDataRange(byte[] data, int offset, int length)
    {
        try
        {
            agent.GetClientCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetClientKeyDataText(string value)
    {
        try
        {
            agent.GetClientCertificate().SetCertData(StringHelper.ToBytes(value));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetStorePassword, which SetClientKeyHex writes.
    /// </summary>
    public string GetClientKeyHex()
    {
        return agent.GetClientCertificate().GetStorePassword();
    }

    public void SetClientKeyHex(string value)
    {
        try
        {
            agent.GetClientCertificate().SetStorePassword(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the raw store type code from the installed certificate object.
    /// </summary>
    public int GetClientKeyStoreType()
    {
        return agent.GetClientCertificate().GetStoreType();
    }

    /// <summary>
    /// Maps 0 to 22 and 99 to names. The codes 23 to 98 and any negative code are rejected. For
    /// example, 7 gives "PEMKEY_BLOB" and 99 gives "AUTO". The same table is repeated for the
    /// server and remote certificates.
    /// </summary>
    public string GetClientKeyStoreTypeName()
    {
        try
        {
            int type = GetClientKeyStoreType();
            switch (type)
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
                    throw (new PgpException("The Enum value '" + type.ToString() + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Forwards any int to SetStoreType. Only the name accessors limit it to the table's codes.
    /// </summary>
    public void SetClientKeyStoreType(int value)
    {
        try
        {
            agent.GetClientCertificate().SetStoreType(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Inverse of the table above. "jwkblob" becomes "JWKBLOB" and stores 19, and "auto" stores 99.
    /// Null or unlisted text becomes a CryptoException.
    /// </summary>
    public void SetClientKeyStoreTypeName(string value)
    {
        try
        {
            if (value is null) {
                throw (new PgpException("The Enum string value can't be null."));
            }
            switch (value.ToUpper())
            {
                case "USER":
                    SetClientKeyStoreType(0);
                    break;
                case "MACHINE":
                    SetClientKeyStoreType(1);
                    break;
                case "PFXFILE":
                    SetClientKeyStoreType(2);
                    break;
                case "PFXBLOB":
                    SetClientKeyStoreType(3);
                    break;
                case "JKSFILE":
                    SetClientKeyStoreType(4);
                    break;
                case "JKSBLOB":
                    SetClientKeyStoreType(5);
                    break;
                case "PEMKEY_FILE":
                    SetClientKeyStoreType(6);
                    break;
                case "PEMKEY_BLOB":
                    SetClientKeyStoreType(7);
                    break;
                case "PUBLIC_KEY_FILE":
                    SetClientKeyStoreType(8);
                    break;
                case "PUBLIC_KEY_BLOB":
                    SetClientKeyStoreType(9);
                    break;
                case "SSHPUBLIC_KEY_BLOB":
                    SetClientKeyStoreType(10);
                    break;
                case "P7BFILE":
                    SetClientKeyStoreType(11);
                    break;
                case "P7BBLOB":
                    SetClientKeyStoreType(12);
                    break;
                case "SSHPUBLIC_KEY_FILE":
                    SetClientKeyStoreType(13);
                    break;
                case "PPKFILE":
                    SetClientKeyStoreType(14);
                    break;
                case "PPKBLOB":
                    SetClientKeyStoreType(15);
                    break;
                case "XMLFILE":
                    SetClientKeyStoreType(16);
                    break;
                case "XMLBLOB":
                    SetClientKeyStoreType(17);
                    break;
                case "JWKFILE":
                    SetClientKeyStoreType(18);
                    break;
                case "JWKBLOB":
                    SetClientKeyStoreType(19);
                    break;
                case "SECURITY_KEY":
                    SetClientKeyStoreType(20);
                    break;
                case "BCFKSFILE":
                    SetClientKeyStoreType(21);
                    break;
                case "BCFKSBLOB":
                    SetClientKeyStoreType(22);
                    break;
                case "AUTO":
                    SetClientKeyStoreType(99);
                    break;
                default:
                    throw (new PgpException("The Enum string value '" + value + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetSubjectNameText, while SetClientKeyPassphrase writes SetKeyAlias.
    /// </summary>
    public string GetClientKeyPassphrase()
    {
        return agent.GetClientCertificate().GetSubjectNameText();
    }

    public void SetClientKeyPassphrase(string value)
    {
        try
        {
            agent.GetClientCertificate().SetKeyAlias(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Read-only view of GetSubjectAltNames. The next three getters are likewise read-only views of
    /// GetSubjectKeyHash, GetSubjectText and GetIssuerHash.
    /// </summary>
    public string GetClientKeyAuthor()
    {
        return agent.GetClientCertificate().GetSubjectAltNames();
    }

    public string GetClientKeyComment()
    {
        return agent.GetClientCertificate().GetSubjectKeyHash();
    }

    public string GetClientKeyEncoding()
    {
        return agent.GetClientCertificate().GetSubjectText();
    }

    public string GetClientKeyCurve()
    {
        return agent.GetClientCertificate().GetIssuerHash();
    }

    /// <summary>
    /// Reads GetKeyUsageName, which SetClientKeyAlgorithm writes.
    /// </summary>
    public string GetClientKeyAlgorithm()
    {
        return agent.GetClientCertificate().GetKeyUsageName();
    }

    public void SetClientKeyAlgorithm(string value)
    {
        try
        {
            agent.GetClientCertificate().SetKeyUsageName(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the int from GetKeyUsageFlags. SetClientKeySize writes the same member.
    /// </summary>
    public int GetClientKeySize()
    {
        return agent.GetClientCertificate().GetKeyUsageFlags();
    }

    public void SetClientKeySize(int value)
    {
        try
        {
            agent.GetClientCertificate().SetKeyUsageFlags(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the certificate's GetSignatureAlgorithm. This class has no setter for it.
    /// </summary>
    public string GetClientKeyExpiry()
    {
        return agent.GetClientCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Mirrors ClearClientCertificate for the engine's server certificate slot. Each Server
    /// accessor that follows has the same shape as its client twin, with GetServerCertificate in
    /// place of GetClientCertificate.
    /// </summary>
    public void ClearServerCertificate()
    {
        try
        {
            agent.SetServerCertificate(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void CreateServerCertificate()
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerCertificateSubject(string subject)
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2(subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Cloning keeps the caller's array separate from the installed server certificate. Null passes
    /// through as null.
    /// </summary>
    public void SetServerCertificateBlob(byte[] data)
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2(data != null ? (byte[])data.Clone() : null));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerCertificateStore(int storeType, string store, string storePassword, string subject)
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerCertificateStoreFull(int storeType, string store, string storePassword, string subject, string options)
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, options));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerCertificateStoreBlob(int storeType, string store, string storePassword, byte[] encoded)
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerCertificateBlobStore(int storeType, byte[] store, string storePassword, string subject)
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerCertificateBlobStoreFull(int storeType, byte[] store, string storePassword, string subject, string options)
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, options));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Clones both arrays separately before building the server certificate object.
    /// </summary>
    public void SetServerCertificateBlobPair(int storeType, byte[] store, string storePassword, byte[] encoded)
    {
        try
        {
            agent.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Unwrapped getter reading GetNotAfter on the server certificate object.
    /// </summary>
    public string GetServerKeyText()
    {
        return agent.GetServerCertificate().GetNotAfter();
    }

    public byte[] GetServerKeyBytes()
    {
        return agent.GetServerCertificate().GetPublicBytes();
    }

    public void SetServerKeyBytes(byte[] data)
    {
        try
        {
            // Clones before storing through SetKeyData on the server certificate.
            agent.GetServerCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerKeyBytesRange(byte[] data, int offset, int length)
    {
        try
        {
            // The slice is taken by StringHelper.CopyRange, exactly as in the client variant.
            agent.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerKeyText(string value)
    {
        try
        {
            agent.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetServerKeyPassword()
    {
        return agent.GetServerCertificate().GetNotBefore();
    }

    public string GetServerKeySubject()
    {
        return agent.GetServerCertificate().GetExtKeyUsage();
    }

    public void SetServerKeySubject(string value)
    {
        try
        {
            agent.GetServerCertificate().SetExtKeyUsage(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetServerKeyPath()
    {
        return agent.GetServerCertificate().GetMd5Fingerprint();
    }

    public string GetServerKeyThumbprint()
    {
        return agent.GetServerCertificate().GetCommonName();
    }

    public string GetServerKeyAlias()
    {
        return agent.GetServerCertificate().GetPrivateKeyExport();
    }

    public bool IsServerKeyEnabled()
    {
        return agent.GetServerCertificate().HasPrivateKey();
    }

    public string GetServerKeyIssuer()
    {
        return agent.GetServerCertificate().GetPrivateKeyInfo();
    }

    public string GetServerKeyStore()
    {
        return agent.GetServerCertificate().GetPrivateKeyExportXml();
    }

    public string GetServerKeyFormat()
    {
        return agent.GetServerCertificate().GetKeyAlgorithmName();
    }

    /// <summary>
    /// Writes SetStorePasswordIfOpen, while GetServerKeyFormat reads GetKeyAlgorithmName.
    /// </summary>
    public void SetServerKeyFormat(string value)
    {
        try
        {
            agent.GetServerCertificate().SetStorePasswordIfOpen(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public int GetServerKeyLength()
    {
        return agent.GetServerCertificate().GetVersion();
    }

    public string GetServerKeyUsage()
    {
        return agent.GetServerCertificate().GetSerialNumber();
    }

    public string GetServerKeyProvider()
    {
        return agent.GetServerCertificate().GetSignature();
    }

    /// <summary>
    /// Returns GetCertData. The three setters that follow write SetCertData from a clone, a slice
    /// or a converted string.
    /// </summary>
    public byte[] GetServerKeyData()
    {
        return agent.GetServerCertificate().GetCertData();
    }

    public void SetServerKeyDataBytes(byte[] data)
    {
        try
        {
            agent.GetServerCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerKeyDataRange(byte[] data, int offset, int length)
    {
        try
        {
            agent.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerKeyDataText(string value)
    {
        try
        {
            agent.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetServerKeyHex()
    {
        return agent.GetServerCertificate().GetStorePassword();
    }

    public void SetServerKeyHex(string value)
    {
        try
        {
            agent.GetServerCertificate().SetStorePassword(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public int GetServerKeyStoreType()
    {
        return agent.GetServerCertificate().GetStoreType();
    }

    /// <summary>
    /// Same 0 to 22 plus 99 table as the client store type. For example, 12 gives "P7BBLOB" and 50
    /// becomes a CryptoException.
    /// </summary>
    public string GetServerKeyStoreTypeName()
    {
        try
        {
            int type = GetServerKeyStoreType();
            switch (type)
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
                    throw (new PgpException("The Enum value '" + type.ToString() + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetServerKeyStoreType(int value)
    {
        try
        {
            agent.GetServerCertificate().SetStoreType(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// "bcfksfile" upper-cases to "BCFKSFILE" and stores 21 through SetServerKeyStoreType.
    /// </summary>
    public void SetServerKeyStoreTypeName(string value)
    {
        try
        {
            if (value is null) {
                throw (new PgpException("The Enum string value can't be null."));
            }
            switch (value.ToUpper())
            {
                case "USER":
                    SetServerKeyStoreType(0);
                    break;
                case "MACHINE":
                    SetServerKeyStoreType(1);
                    break;
                case "PFXFILE":
                    SetServerKeyStoreType(2);
                    break;
                case "PFXBLOB":
                    SetServerKeyStoreType(3);
                    break;
                case "JKSFILE":
                    SetServerKeyStoreType(4);
                    break;
                case "JKSBLOB":
                    SetServerKeyStoreType(5);
                    break;
                case "PEMKEY_FILE":
                    SetServerKeyStoreType(6);
                    break;
                case "PEMKEY_BLOB":
                    SetServerKeyStoreType(7);
                    break;
                case "PUBLIC_KEY_FILE":
                    SetServerKeyStoreType(8);
                    break;
                case "PUBLIC_KEY_BLOB":
                    SetServerKeyStoreType(9);
                    break;
                case "SSHPUBLIC_KEY_BLOB":
                    SetServerKeyStoreType(10);
                    break;
                case "P7BFILE":
                    SetServerKeyStoreType(11);
                    break;
                case "P7BBLOB":
                    SetServerKeyStoreType(12);
                    break;
                case "SSHPUBLIC_KEY_FILE":
                    SetServerKeyStoreType(13);
                    break;
                case "PPKFILE":
                    SetServerKeyStoreType(14);
                    break;
                case "PPKBLOB":
                    SetServerKeyStoreType(15);
                    break;
                case "XMLFILE":
                    SetServerKeyStoreType(16);
                    break;
                case "XMLBLOB":
                    SetServerKeyStoreType(17);
                    break;
                case "JWKFILE":
                    SetServerKeyStoreType(18);
                    break;
                case "JWKBLOB":
                    SetServerKeyStoreType(19);
                    break;
                case "SECURITY_KEY":
                    SetServerKeyStoreType(20);
                    break;
                case "BCFKSFILE":
                    SetServerKeyStoreType(21);
                    break;
                case "BCFKSBLOB":
                    SetServerKeyStoreType(22);
                    break;
                case "AUTO":
                    SetServerKeyStoreType(99);
                    break;
                default:
                    throw (new PgpException("The Enum string value '" + value + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetSubjectNameText. SetServerKeyPassphrase writes SetKeyAlias.
    /// </summary>
    public string GetServerKeyPassphrase()
    {
        return agent.GetServerCertificate().GetSubjectNameText();
    }

    public void SetServerKeyPassphrase(string value)
    {
        try
        {
            agent.GetServerCertificate().SetKeyAlias(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetServerKeyAuthor()
    {
        return agent.GetServerCertificate().GetSubjectAltNames();
    }

    public string GetServerKeyComment()
    {
        return agent.GetServerCertificate().GetSubjectKeyHash();
    }

    public string GetServerKeyEncoding()
    {
        return agent.GetServerCertificate().GetSubjectText();
    }

    public string GetServerKeyCurve()
    {
        return agent.GetServerCertificate().GetIssuerHash();
    }

    public string GetServerKeyAlgorithm()
    {
        return agent.GetServerCertificate().GetKeyUsageName();
    }

    public void SetServerKeyAlgorithm(string value)
    {
        try
        {
            agent.GetServerCertificate().SetKeyUsageName(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public int GetServerKeySize()
    {
        return agent.GetServerCertificate().GetKeyUsageFlags();
    }

    /// <summary>
    /// Writes SetKeyUsageFlags, the member GetServerKeySize reads.
    /// </summary>
    public void SetServerKeySize(int value)
    {
        try
        {
            agent.GetServerCertificate().SetKeyUsageFlags(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetServerKeyExpiry()
    {
        return agent.GetServerCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Reads the engine's IsConnectionModeSet value. SetSigningKeyUsable writes through the
    /// engine's SetConnectionModeEnabled.
    /// </summary>
    public bool IsSigningKeyUsable()
    {
        return agent.IsConnectionModeSet();
    }

    public void SetSigningKeyUsable(bool value)
    {
        try
        {
            agent.SetConnectionModeEnabled(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// There is no Clear/Create pair for the signing certificate in this class, so these accessors
    /// use whatever object the engine's GetPeerCertificate returns.
    /// </summary>
    public string GetSigningKeyText()
    {
        return agent.GetRemoteCertificate().GetNotAfter();
    }

    /// <summary>
    /// Each Signing accessor has the same shape as its client twin but acts on the result of the
    /// engine's GetRemoteCertificate, fetched again on every call.
    /// </summary>
    public byte[] GetSigningKeyBytes()
    {
        return agent.GetRemoteCertificate().GetPublicBytes();
    }

    public void SetSigningKeyBytes(byte[] data)
    {
        try
        {
            // Clones the array before SetKeyData, as in the client and server variants.
            agent.GetRemoteCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetSigningKeyBytesRange(byte[] data, int offset, int length)
    {
        try
        {
            agent.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetSigningKeyText(string value)
    {
        try
        {
            agent.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetSigningKeyPassword()
    {
        return agent.GetRemoteCertificate().GetNotBefore();
    }

    public string GetSigningKeySubject()
    {
        return agent.GetRemoteCertificate().GetExtKeyUsage();
    }

    public void SetSigningKeySubject(string value)
    {
        try
        {
            agent.GetRemoteCertificate().SetExtKeyUsage(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetSigningKeyPath()
    {
        return agent.GetRemoteCertificate().GetMd5Fingerprint();
    }

    public string GetSigningKeyThumbprint()
    {
        return agent.GetRemoteCertificate().GetCommonName();
    }

    public string GetSigningKeyAlias()
    {
        return agent.GetRemoteCertificate().GetPrivateKeyExport();
    }

    public bool IsSigningKeyEnabled()
    {
        return agent.GetRemoteCertificate().HasPrivateKey();
    }

    public string GetSigningKeyIssuer()
    {
        return agent.GetRemoteCertificate().GetPrivateKeyInfo();
    }

    public string GetSigningKeyStore()
    {
        return agent.GetRemoteCertificate().GetPrivateKeyExportXml();
    }

    public string GetSigningKeyFormat()
    {
        return agent.GetRemoteCertificate().GetKeyAlgorithmName();
    }

    public void SetSigningKeyFormat(string value)
    {
        try
        {
            // Writes SetStorePasswordIfOpen, while GetSigningKeyFormat reads GetKeyAlgorithmName.
            agent.GetRemoteCertificate().SetStorePasswordIfOpen(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public int GetSigningKeyLength()
    {
        return agent.GetRemoteCertificate().GetVersion();
    }

    public string GetSigningKeyUsage()
    {
        return agent.GetRemoteCertificate().GetSerialNumber();
    }

    public string GetSigningKeyProvider()
    {
        return agent.GetRemoteCertificate().GetSignature();
    }

    public byte[] GetSigningKeyData()
    {
        return agent.GetRemoteCertificate().GetCertData();
    }

    public void SetSigningKeyDataBytes(byte[] data)
    {
        try
        {
            // Clones before storing through SetCertData on the remote certificate object.
            agent.GetRemoteCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetSigningKeyDataRange(byte[] data, int offset, int length)
    {
        try
        {
            agent.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetSigningKeyDataText(string value)
    {
        try
        {
            agent.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetSigningKeyHex()
    {
        return agent.GetRemoteCertificate().GetStorePassword();
    }

    public void SetSigningKeyHex(string value)
    {
        try
        {
            agent.GetRemoteCertificate().SetStorePassword(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public int GetSigningKeyStoreType()
    {
        return agent.GetRemoteCertificate().GetStoreType();
    }

    /// <summary>
    /// The same store type table a third time. For example, 16 gives "XMLFILE".
    /// </summary>
    public string GetSigningKeyStoreTypeName()
    {
        try
        {
            int type = GetSigningKeyStoreType();
            switch (type)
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
                    throw (new PgpException("The Enum value '" + type.ToString() + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetSigningKeyStoreType(int value)
    {
        try
        {
            agent.GetRemoteCertificate().SetStoreType(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// "ppkfile" upper-cases to "PPKFILE" and stores 14. The this. prefix binds exactly like the
    /// unprefixed calls in the sibling methods.
    /// </summary>
    public void SetSigningKeyStoreTypeName(string value)
    {
        try
        {
            if (value is null) {
                throw (new PgpException("The Enum string value can't be null."));
            }
            switch (value.ToUpper())
            {
                case "USER":
                    this.SetSigningKeyStoreType(0);
                    break;
                case "MACHINE":
                    this.SetSigningKeyStoreType(1);
                    break;
                case "PFXFILE":
                    this.SetSigningKeyStoreType(2);
                    break;
                case "PFXBLOB":
                    this.SetSigningKeyStoreType(3);
                    break;
                case "JKSFILE":
                    this.SetSigningKeyStoreType(4);
                    break;
                case "JKSBLOB":
                    this.SetSigningKeyStoreType(5);
                    break;
                case "PEMKEY_FILE":
                    this.SetSigningKeyStoreType(6);
                    break;
                case "PEMKEY_BLOB":
                    this.SetSigningKeyStoreType(7);
                    break;
                case "PUBLIC_KEY_FILE":
                    this.SetSigningKeyStoreType(8);
                    break;
                case "PUBLIC_KEY_BLOB":
                    this.SetSigningKeyStoreType(9);
                    break;
                case "SSHPUBLIC_KEY_BLOB":
                    this.SetSigningKeyStoreType(10);
                    break;
                case "P7BFILE":
                    this.SetSigningKeyStoreType(11);
                    break;
                case "P7BBLOB":
                    this.SetSigningKeyStoreType(12);
                    break;
                case "SSHPUBLIC_KEY_FILE":
                    this.SetSigningKeyStoreType(13);
                    break;
                case "PPKFILE":
                    this.SetSigningKeyStoreType(14);
                    break;
                case "PPKBLOB":
                    this.SetSigningKeyStoreType(15);
                    break;
                case "XMLFILE":
                    this.SetSigningKeyStoreType(16);
                    break;
                case "XMLBLOB":
                    this.SetSigningKeyStoreType(17);
                    break;
                case "JWKFILE":
                    this.SetSigningKeyStoreType(18);
                    break;
                case "JWKBLOB":
                    this.SetSigningKeyStoreType(19);
                    break;
                case "SECURITY_KEY":
                    this.SetSigningKeyStoreType(20);
                    break;
                case "BCFKSFILE":
                    this.SetSigningKeyStoreType(21);
                    break;
                case "BCFKSBLOB":
                    this.SetSigningKeyStoreType(22);
                    break;
                case "AUTO":
                    this.SetSigningKeyStoreType(99);
                    break;
                default:
                    throw (new PgpException("The Enum string value '" + value + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetSigningKeyPassphrase()
    {
        return agent.GetRemoteCertificate().GetSubjectNameText();
    }

    public void SetSigningKeyPassphrase(string value)
    {
        try
        {
            agent.GetRemoteCertificate().SetKeyAlias(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetSigningKeyAuthor()
    {
        return agent.GetRemoteCertificate().GetSubjectAltNames();
    }

    public string GetSigningKeyComment()
    {
        return agent.GetRemoteCertificate().GetSubjectKeyHash();
    }

    public string GetSigningKeyEncoding()
    {
        return agent.GetRemoteCertificate().GetSubjectText();
    }

    public string GetSigningKeyCurve()
    {
        return agent.GetRemoteCertificate().GetIssuerHash();
    }

    public string GetSigningKeyAlgorithm()
    {
        return agent.GetRemoteCertificate().GetKeyUsageName();
    }

    public void SetSigningKeyAlgorithm(string value)
    {
        try
        {
            agent.GetRemoteCertificate().SetKeyUsageName(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public int GetSigningKeySize()
    {
        return agent.GetRemoteCertificate().GetKeyUsageFlags();
    }

    public void SetSigningKeySize(int value)
    {
        try
        {
            agent.GetRemoteCertificate().SetKeyUsageFlags(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetSigningKeyExpiry()
    {
        return agent.GetRemoteCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Returns the engine's connection mode, which the constructor seeds with 3.
    /// </summary>
    public int GetSslStartMode()
    {
        return agent.GetConnectionMode();
    }

    /// <summary>
    /// Maps 0 AUTOMATIC, 1 IMPLICIT, 2 EXPLICIT, 3 NONE. The constructor's value 3 therefore reads
    /// as "NONE", and any code above 3 becomes a CryptoException.
    /// </summary>
    public string GetSslStartModeName()
    {
        try
        {
            int mode = GetSslStartMode();
            switch (mode)
            {
                case 0:
                    return "AUTOMATIC";
                case 1:
                    return "IMPLICIT";
                case 2:
                    return "EXPLICIT";
                case 3:
                    return "NONE";
                default:
                    throw (new PgpException("The Enum value '" + mode.ToString() + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void SetSslStartMode(int value)
    {
        try
        {
            agent.SetConnectionMode(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// "explicit" stores 2 through SetSslStartMode, which wraps the engine's SetConnectionMode.
    /// </summary>
    public void SetSslStartModeName(string value)
    {
        try
        {
            if (value is null) {
                throw (new PgpException("The Enum string value can't be null."));
            }
            switch (value.ToUpper())
            {
                case "AUTOMATIC":
                    SetSslStartMode(0);
                    break;
                case "IMPLICIT":
                    SetSslStartMode(1);
                    break;
                case "EXPLICIT":
                    SetSslStartMode(2);
                    break;
                case "NONE":
                    SetSslStartMode(3);
                    break;
                default:
                    throw (new PgpException("The Enum string value '" + value + "' is invalid."));
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetSecurityLevel()
    {
        return agent.GetStatus();
    }

    /// <summary>
    /// Forwards the text unchanged to the engine's PassThrough call. GetSecurityLevel reads it back
    /// through the engine's GetStatus.
    /// </summary>
    public void SetSecurityLevel(string value)
    {
        try
        {
            agent.PassThrough(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads the engine's timeout, which the constructor seeds with 60 and SetTimeout writes.
    /// </summary>
    public int GetTimeout()
    {
        return agent.GetTimeoutSeconds();
    }

    public void SetTimeout(int value)
    {
        try
        {
            agent.SetTimeoutSeconds(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the engine's GetRecordFile. SetStatus writes SetThreadCulture and SetStatusMessage
    /// writes SetUserName, and neither is this member.
    /// </summary>
    public string GetStatus()
    {
        return agent.GetRecordFile();
    }

    public void SetStatusMessage(string value)
    {
        try
        {
            agent.SetUserName(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the engine's IsReady result, which is a string here.
    /// </summary>
    public string GetStatusMessage()
    {
        return agent.IsReady();
    }

    public void SetStatus(string value)
    {
        try
        {
            agent.SetThreadCulture(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The attribute members work on the keyed collection the engine's GetSyncLock returns, whose
    /// values are NameValuePair2 entries. Only the two in-place setters wrap PgpException. The
    /// others, including this Remove, let every exception through.
    /// </summary>
    public void RemoveAttribute(object key)
    {
        agent.GetSyncLock().Remove(key);
    }

    public void ClearAttributes()
    {
        agent.GetSyncLock().Clear();
    }

    /// <summary>
    /// Stores an empty NameValuePair2 under the key by assigning through the indexer rather than
    /// calling Add.
    /// </summary>
    public void AddAttribute(object key)
    {
        agent.GetSyncLock()[key] = new NameValuePair2();
    }

    /// <summary>
    /// Assigns a new NameValuePair2 built from name and value under the key, again through the
    /// indexer.
    /// </summary>
    public void SetAttribute(object key, string name, string value)
    {
        agent.GetSyncLock()[key] = new NameValuePair2(name, value);
    }

    /// <summary>
    /// Copies the keys into a new array sized from Keys.Count. The result is a snapshot that later
    /// Add or Remove calls do not change, and an empty collection gives an empty array.
    /// </summary>
    public object[] GetAttributeNames()
    {
        object[] names = new object[agent.GetSyncLock().Keys.Count];
        agent.GetSyncLock().Keys.CopyTo(names, 0);
        return names;
    }

    /// <summary>
    /// Takes a string key, where the other attribute members take object, and answers with the
    /// collection's ContainsKey.
    /// </summary>
    public bool HasAttribute(string key)
    {
        return agent.GetSyncLock().ContainsKey(key);
    }

    /// <summary>
    /// Casts the stored entry to NameValuePair2 and returns its GetKey. SetAttributeValue writes
    /// that same part, while the Description pair uses GetValue and SetValue.
    /// </summary>
    public string GetAttributeValue(object key)
    {
        return ((NameValuePair2)agent.GetSyncLock()[key]).GetKey();
    }

    /// <summary>
    /// Changes the stored entry in place, so the key must already be present. The entry is fetched
    /// and cast before SetKey runs.
    /// </summary>
    public void SetAttributeValue(object key, string value)
    {
        try
        {
            ((NameValuePair2)agent.GetSyncLock()[key]).SetKey(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public string GetAttributeDescription(object key)
    {
        return ((NameValuePair2)agent.GetSyncLock()[key]).GetValue();
    }

    public void SetAttributeDescription(object key, string value)
    {
        try
        {
            ((NameValuePair2)agent.GetSyncLock()[key]).SetValue(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Forwards target, kind and content, in that order, to the engine's AddRosterItem.
    /// </summary>
    public void SendIq(string target, string kind, string content)
    {
        try
        {
            agent.AddRosterItem(target, kind, content);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the value to the engine's DenySubscription.
    /// </summary>
    public void LeaveRoom(string value)
    {
        try
        {
            agent.DenySubscription(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the value to the engine's ChangePassword.
    /// </summary>
    public void JoinRoom(string value)
    {
        try
        {
            agent.ChangePassword(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Sends code and text to the engine's two-argument SetPresenceStatus, not the SetPresence call
    /// used by the presence setters above.
    /// </summary>
    public void SendNamedMessage(int code, string text)
    {
        try
        {
            agent.SetPresenceStatus(code, text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The cast makes this bind to SecurityProvider's string-returning ApplyConfig, instead of the
    /// XmppAgent2 call that SetLanguage uses. The result is returned to the caller.
    /// </summary>
    public string GetConfigurationValue(string setting)
    {
        try
        {
            return ((SecurityProvider)agent)
            .ApplyConfig(setting);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Forwards name and value to the engine's Login call.
    /// </summary>
    public void SetConfigurationValue(string name, string value)
    {
        try
        {
            agent.Login(name, value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Calls the engine's Disconnect. The Disconnect method below calls PauseBriefly, and Reset
    /// calls Interrupt.
    /// </summary>
    public void Connect()
    {
        try
        {
            agent.Disconnect();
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
            agent.PauseBriefly();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    public void Reset()
    {
        try
        {
            agent.Interrupt();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the value to the engine's ProbePresence.
    /// </summary>
    public void Subscribe(string value)
    {
        try
        {
            agent.ProbePresence(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the value to the engine's Register.
    /// </summary>
    public void Unsubscribe(string value)
    {
        try
        {
            agent.Register(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the value to the engine's SubmitRegistration.
    /// </summary>
    public void RemoveRosterItem(string value)
    {
        try
        {
            agent.SubmitRegistration(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Forwards its three strings in order to the engine's RemoveRosterItem.
    /// </summary>
    public void SendMessage(string target, string kind, string content)
    {
        try
        {
            agent.RemoveRosterItem(target, kind, content);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Calls the engine's Reset with no arguments.
    /// </summary>
    public void ClearRoster()
    {
        try
        {
            agent.Reset();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Calls the engine's RetrieveRosterList.
    /// </summary>
    public void Register()
    {
        try
        {
            agent.RetrieveRosterList();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Sends the value through the engine's SendXml.
    /// </summary>
    public void AddRosterItem(string value)
    {
        try
        {
            agent.SendXml(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the value to the engine's ConnectFromFile.
    /// </summary>
    public void DeleteContact(string value)
    {
        try
        {
            agent.ConnectFromFile(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns whatever the engine's SendMessage returns for the value.
    /// </summary>
    public string DiscoverService(string value)
    {
        try
        {
            return agent.SendMessage(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The stream is cast to ByteStream2 before the engine sees it. A failed cast is not a
    /// PgpException, so it reaches the caller unwrapped.
    /// </summary>
    public void SendStream(System.IO.Stream stream)
    {
        try
        {
            agent.SetMessageSink((ByteStream2)stream);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Same cast as SendStream, with the name forwarded alongside to the engine's SetSendStream.
    /// </summary>
    public void SendStreamWithName(System.IO.Stream stream, string name)
    {
        try
        {
            agent.SetSendStream((ByteStream2)stream, name);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Forwards target and content to the engine's SetRegistrationField.
    /// </summary>
    public void SendRaw(string target, string content)
    {
        try
        {
            agent.SetRegistrationField(target, content);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the value to the engine's Subscribe.
    /// </summary>
    public void ExecuteCommand(string value)
    {
        try
        {
            agent.Subscribe(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Calls the engine's Unregister with no arguments.
    /// </summary>
    public void Ping()
    {
        try
        {
            agent.Unregister();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the value to the engine's Unsubscribe.
    /// </summary>
    public void RequestStatus(string value)
    {
        try
        {
            agent.Unsubscribe(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Each forwarder relays its arguments unchanged, in the same order, to one sink method, and
    /// does nothing when no sink is set. This one maps to OnStart. All forwarders are virtual, so a
    /// subclass can intercept an event and call base to keep the relay.
    /// </summary>
    public virtual void OnConnected(int code)
    {
        if (sink != null)
        {
            sink.OnStart(code);
        }
    }

    /// <summary>
    /// Relays code and description to the sink's OnNamedValue.
    /// </summary>
    public virtual void OnError(int code, string description)
    {
        if (sink != null)
        {
            sink.OnNamedValue(code, description);
        }
    }

    /// <summary>
    /// Relays source, kind and text to OnSizedText.
    /// </summary>
    public virtual void OnMessage(string source, int kind, string text)
    {
        if (sink != null)
        {
            sink.OnSizedText(source, kind, text);
        }
    }

    /// <summary>
    /// Relays code and text to OnTagged.
    /// </summary>
    public virtual void OnPresence(int code, string text)
    {
        if (sink != null)
        {
            sink.OnTagged(code, text);
        }
    }

    /// <summary>
    /// Relays all four values to OnFlaggedPair.
    /// </summary>
    public virtual void OnRosterUpdate(int index, string name, string value, bool flag)
    {
        if (sink != null)
        {
            sink.OnFlaggedPair(index, name, value, flag);
        }
    }

    /// <summary>
    /// Relays code and text to OnOptionalText.
    /// </summary>
    public virtual void OnSubscriptionRequest(int code, string text)
    {
        if (sink != null)
        {
            sink.OnOptionalText(code, text);
        }
    }

    /// <summary>
    /// The flags array is passed by reference, so anything the sink writes into it is visible to
    /// whoever raised the event.
    /// </summary>
    public virtual void OnIqReceived(string first, string second, string third, string fourth, bool[] flags)
    {
        if (sink != null)
        {
            sink.OnFlaggedRecord(first, second, third, fourth, flags);
        }
    }

    /// <summary>
    /// Relays all ten values, in order, to OnExtendedRecord.
    /// </summary>
    public virtual void OnVCardReceived(string first, string second, string third, string fourth, int number, string fifth, string sixth, string seventh, string eighth, string ninth)
    {
        if (sink != null)
        {
            sink.OnExtendedRecord(first, second, third, fourth, number, fifth, sixth, seventh, eighth, ninth);
        }
    }

    /// <summary>
    /// Relays code and text to OnKeyedValue.
    /// </summary>
    public virtual void OnRegistered(int code, string text)
    {
        if (sink != null)
        {
            sink.OnKeyedValue(code, text);
        }
    }

    /// <summary>
    /// Relays the five values to OnLabeledEntry.
    /// </summary>
    public virtual void OnStreamError(string first, string second, string third, int code, string text)
    {
        if (sink != null)
        {
            sink.OnLabeledEntry(first, second, third, code, text);
        }
    }

    /// <summary>
    /// Relays to the sink's OnReset with no arguments.
    /// </summary>
    public virtual void OnReady()
    {
        if (sink != null)
        {
            sink.OnReset();
        }
    }

    /// <summary>
    /// The data and flags arrays go to OnBinaryRecord uncloned, unlike the byte arrays the
    /// certificate setters copy.
    /// </summary>
    public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
    {
        if (sink != null)
        {
            sink.OnBinaryRecord(data, first, second, third, flags);
        }
    }

    /// <summary>
    /// Relays the text to OnText.
    /// </summary>
    public virtual void ForwardMessage(string text)
    {
        if (sink != null)
        {
            sink.OnText(text);
        }
    }

    /// <summary>
    /// The items and flags arrays are shared with the sink, not copied, when relayed to
    /// OnDetailedRecord.
    /// </summary>
    public virtual void OnFileTransferred(int index, string first, string second, string third, string fourth, string[] items, string fifth, long size, bool[] flags)
    {
        if (sink != null)
        {
            sink.OnDetailedRecord(index, first, second, third, fourth, items, fifth, size, flags);
        }
    }

    /// <summary>
    /// Relays both strings and the shared flags array to OnFlagList.
    /// </summary>
    public virtual void OnServiceDiscovered(string first, string second, bool[] flags)
    {
        if (sink != null)
        {
            sink.OnFlagList(first, second, flags);
        }
    }

    /// <summary>
    /// Relays to the sink's OnFinish with no arguments.
    /// </summary>
    public virtual void OnStreamEnd()
    {
        if (sink != null)
        {
            sink.OnFinish();
        }
    }

    /// <summary>
    /// Relays index, the two strings, position, count, the data array and the flags array, in that
    /// order, to OnSizedBinaryRecord. Both arrays are shared with the sink rather than copied.
    /// </summary>
    public virtual void OnDataReceived(int index, string first, string second, long position, int count, byte[] data, bool[] flags)
    {
        if (sink != null)
        {
            sink.OnSizedBinaryRecord(index, first, second, position, count, data, flags);
        }
    }
}

}
