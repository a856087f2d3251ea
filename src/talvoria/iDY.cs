/*
 * Provides a UDP datagram socket component by default; GetSocketType and GetProtocolType can be
 * overridden for other socket kinds. While inactive, the settings are kept in fields, and they are
 * pushed onto a System.Net.Sockets.Socket when activated. Sx(true) calls Open. Open creates or
 * adopts a socket, binds it to an address worked out from LocalHost and LocalPort, applies
 * options, optionally connects, switches to non-blocking and posts the first asynchronous receive.
 * Each completed receive copies the bytes out, hands them to the overridable EW hook and re-posts
 * through StartReceiveFrom. SendTo uses asyncCoreIsActive as a gate, and a would-block send starts
 * a background poll that reopens the gate and calls ry. State changes are mostly serialized by
 * locking ((RHH)this).r, and QZ maps named string properties onto the setters and getters.
 */
namespace talvoria
{
#region Using directives

using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

#endregion

/// <summary>
/// Settings such as buffers, TTL, type of service, reuse and don't-fragment can be set at any time
/// but only reach the socket when Open creates it or, for some of them, through a live setter while
/// active.
/// </summary>
internal class iDY : iGH
{
    #region Constructor/Destructor

    /// <summary>
    /// Error codes passed to RBi when a guard fails; each trailing comment gives the matching
    /// message. AdjustRemoteEndPoint and mh throw the literal 102, which equals ewn.
    /// </summary>
    public const int
    t = 104,   //The Control specified is already Active.
    f = 106,   //Cannot change the LocalPort at this time.  A connection is in progress.
    ewj = 107,  //Cannot change the LocalHost while control is Active.
    ewk = 109,  //Control must be Active for this operation.
    I = 112,  //Cannot change the MaxPacketSize while control is Active.
    j = 117,  //Cannot change the property while control is Active.
    c = 118,  //Could not find a valid IPv6 link local address.
    S = 307,

    k = 308,

    ewl = 100,  //Cannot change the RemotePort at this time.  A connection is in progress.
    ewm = 101,  //Cannot change the RemoteHost at this time.  A connection is in progress.
    ewn = 102,  //Invalid RemoteHost address
    d = 116,  //RemotePort can't be zero. Please specify a valid service port number.
    ewo = 135; //Operation would block.

    /// <summary>
    /// Remote port used to build remoteEP; AdjustRemoteEndPoint rejects zero when it has to build
    /// an endpoint.
    /// </summary>
    private int port;
    /// <summary>
    /// Local port bound in Open; GetLocalPort reports the port actually bound while active, which
    /// differs when this is 0 and the system picks one.
    /// </summary>
    private int localPort;
    /// <summary>
    /// Set by Sx only after Open returns without throwing, and read by most setters to refuse or to
    /// apply changes live.
    /// </summary>
    private bool isActive;
    /// <summary>
    /// Connect mode: when true, Open connects the socket to remoteEP, and mh and SetRemotePort
    /// refuse changes while active.
    /// </summary>
    private bool isConnected;
    private bool dontRouteSetting;

    protected bool useIPv6;
    /// <summary>
    /// 0 for IPv4, 1 for IPv6, 2 when the family follows whichever literal address is next passed
    /// to SetLocalHost or mh.
    /// </summary>
    protected int useIPvNSetting;
    /// <summary>
    /// Send gate: cleared while a send runs and after a would-block error, and set again by Open or
    /// by WaitUntilWritable once the socket polls writable.
    /// </summary>
    private bool asyncCoreIsActive;
    protected int ttlSetting;
    private bool reuseSetting;
    protected bool noFragmentSetting;
    protected int qosFlagsSetting;
    protected short qOSTrafficTypeSetting;
    protected int requestedInfoFlags;
    protected int eventsPerCycle;
    protected bool fastSetting;
    /// <summary>
    /// Reused for every receive on one socket; its UserToken holds the socket it was made for, so
    /// completions from a replaced socket can be recognised.
    /// </summary>
    private SocketAsyncEventArgs receiveAsyncEventArgs;
    /// <summary>
    /// Incremented whenever SetLocalHost or mh changes an address.
    /// </summary>
    private int changeCount;

    protected Socket socket;
    protected IPAddress tcpLocalAddress;
    protected EndPoint tcpLocalEP;
    protected IPAddress remoteAddress;
    protected EndPoint remoteEP;
    /// <summary>
    /// Endpoint handed to each receive; Open clears it so pv falls back to remoteHost until a
    /// receive is posted.
    /// </summary>
    protected EndPoint remoteAddressFrom;
    private IPAddress destinationAddress;
    private bool capturePacket;
    private int maxMessageSize = 4096;
    /// <summary>
    /// Receive buffer; Open reallocates it at maxMessageSize, so a size set while inactive takes
    /// effect on the next activation.
    /// </summary>
    private byte[] message = new Byte[4096];
    private string remoteHost = "";
    private string requestedRemoteHost = "";
    private string localHost = "";
    /// <summary>
    /// 65536 when RHC.g() returns less than 6, otherwise 0. Buffer sizes of 2048 or less are never
    /// written to the socket, so 0 leaves the system default in place.
    /// </summary>
    private int inBuffer = (RHC.g() < 6) ? 65536 : 0;
    private int outBuffer = (RHC.g() < 6) ? 65536 : 0;
    /// <summary>
    /// While false, completed receives wait before their data is delivered to EW.
    /// </summary>
    private bool enforceRemote = true;
    protected IntPtr threadHandle = IntPtr.Zero;
    protected int logLevel = 1;
    /// <summary>
    /// Unknown (-1) makes GetAddressFamily choose from useIPv6; any non-negative value set through
    /// the AddressFamily property is used as given.
    /// </summary>
    private System.Net.Sockets.AddressFamily addressFamily = System.Net.Sockets.AddressFamily.Unknown;
    private IntPtr destHandle = IntPtr.Zero;

    internal iDY(object inC) : base(inC)
    {
    }
    #endregion

    #region IControl Methods

    /// <summary>
    /// Resets the component to its default state.
    /// </summary>
    public virtual void tH()
    {
        // Resets only this component's fields; see ResetState for what is cleared.
        ResetState();
    }

    /// <summary>
    /// Sets fields back to the same values as their initializers. The socket reference is set to
    /// null without shutting it down or closing it. useIPvNSetting, noFragmentSetting, fastSetting,
    /// logLevel and requestedRemoteHost keep their values.
    /// </summary>
    protected internal virtual void ResetState()
    {
        // return to init values
        maxMessageSize = 4096;
        message = new Byte[4096];
        // clear out any current values
        remoteHost = "";
        port = 0;
        localHost = "";
        localPort = 0;
        isActive = false;
        inBuffer = (RHC.g() < 6) ? 65536 : 0;
        outBuffer = (RHC.g() < 6) ? 65536 : 0;
        enforceRemote = true;
        isConnected = false;
        dontRouteSetting = false;
        useIPv6 = false;
        asyncCoreIsActive = false;
        ttlSetting = 0;
        reuseSetting = false;
        qosFlagsSetting = 0;
        qOSTrafficTypeSetting = 0;
        requestedInfoFlags = 0;
        threadHandle = IntPtr.Zero;
        eventsPerCycle = 0;
        changeCount = 0;
        socket = null;
        tcpLocalAddress = null;
        tcpLocalEP = null;
        remoteAddress = null;
        remoteEP = null;
        remoteAddressFrom = null;
        destinationAddress = null;
        addressFamily = System.Net.Sockets.AddressFamily.Unknown;
        capturePacket = false;
    }

    /// <summary>
    /// Handles changes to the LogLevel property.
    /// </summary>
    /// <param name="newValue">New log level</param>
    public override void kt(bool newValue)
    {
        // Nothing is added here; the base class handles the change.
        base.kt(newValue);
    }

    /// <summary>
    /// Handles getting/setting properties
    /// </summary>
    protected internal override string QZ(RHB prop)
    {
        // these properties are specific to this component and as such
        // are handled here prior to fwd processing in the base class
        if (prop.w("MaxPacketSize") || prop.w("MaxMessageSize"))
        {
            // Both MaxPacketSize and MaxMessageSize address maxMessageSize. When T() is false, the
            // value goes through SetMaxMessageSize, which throws while active, and an empty string
            // is returned. Otherwise the current value is returned as text. The branches below
            // follow the same get/set pattern.
            if (!prop.T())
            {
                SetMaxMessageSize(prop.D());
                return "";
            }
            else
            {
                return GetMaxMessageSize().ToString();
            }
        }
        // The value is always stored, but it is written to a live socket only when active and
        // above 2048.
        if (prop.w("InBufferSize"))
        {
            if (!prop.T())
            {
                SetInBuffer(prop.D());
                return "";
            }
            else
            {
                return GetInBuffer().ToString();
            }
        }
        if (prop.w("OutBufferSize"))
        {
            if (!prop.T())
            {
                SetOutBuffer(prop.D());
                return "";
            }
            else
            {
                return GetOutBuffer().ToString();
            }
        }
        // AbsoluteTimeout is kept elsewhere and is reached through v and a.
        if (prop.w("AbsoluteTimeout"))
        {
            if (!prop.T())
            {
                v(prop.U());
                return "";
            }
            else
            {
                return a().ToString();
            }
        }
        // The setter path does not return here; it falls through to the empty-string return at the
        // end of the method.
        if (prop.w("TimeToLive"))
        {
            if (prop.T())
                return GetTimeToLive().ToString();
            else
                SetTimeToLive(prop.D());
        }
        else if (prop.w("QOSFlags"))
        {
            if (!prop.T())
            {
                SetQOSFlags(prop.D());
                return "";
            }
            else
            {
                return GetQOSFlags().ToString();
            }
        }
        else if (prop.w("ShareLocalPort"))
        {
            // Stored only; ReuseAddress is applied in Open, before Bind, and only when Open
            // creates a new socket.
            if (!prop.T())
            {
                mT(prop.U());
                return "";
            }
            else
            {
                return pW().ToString();
            }
        }
        else if (prop.w("SocketHandle"))
        {
            // Setting closes any active socket and adopts the given object cast to Socket. Reading
            // gives an empty string when there is no socket.
            if (!prop.T())
            {
                SetSocketHandle(prop.w());
                return "";
            }
            else
            {
                return GetSocketHandle()?.ToString() ?? "";
            }
        }
        else if (prop.w("UseIPv6"))
        {
            if (prop.T())
                return useIPv6.ToString();
            else
            {
                if (prop.w().Trim().Equals(((int)2).ToString()))
                {
                    // Both IPv4 and IPv6, decided by the address
                    // passed to LocalHost or RemoteHost.
                    useIPv6 = true;
                    useIPvNSetting = 2;
                }
                else
                {
                    useIPv6 = prop.U();
                    useIPvNSetting = useIPv6 ? 1 : 0;
                }
            }
        }
        else if (prop.w("QOSTrafficType"))
        {
            if (prop.T())
            {
                return qOSTrafficTypeSetting.ToString();
            }
            else
            {
                // Names map to 0 through 5, matched through RHz.It; any other text is read as a
                // number through D() and cast to short, so out-of-range numbers wrap.
                if (RHz.It(prop.w(), "BestEffort"))
                    qOSTrafficTypeSetting = 0;
                else if (RHz.It(prop.w(), "Background"))
                    qOSTrafficTypeSetting = 1;
                else if (RHz.It(prop.w(), "ExcellentEffort"))
                    qOSTrafficTypeSetting = 2;
                else if (RHz.It(prop.w(), "AudioVideo"))
                    qOSTrafficTypeSetting = 3;
                else if (RHz.It(prop.w(), "Voice"))
                    qOSTrafficTypeSetting = 4;
                else if (RHz.It(prop.w(), "Control"))
                    qOSTrafficTypeSetting = 5;
                else qOSTrafficTypeSetting = (short)prop.D();
            }
        }
        else if (prop.w("CaptureIPPacketInfo"))
        {
            // When true, StartReceiveFrom uses ReceiveMessageFromAsync, and each completion
            // records the packet's destination address for the DestinationAddress property.
            if (prop.T())
            {
                if (!capturePacket)
                {
                    return "False";
                }
                return "True";
            }
            else
            {
                capturePacket = prop.U();
            }
        }
        else if (prop.w("DestinationAddress"))
        {
            // Read-only: a set request falls through and returns an empty string. The value is
            // empty until a packet has been received with capture enabled.
            if (prop.T())
            {
                if (destinationAddress != null)
                    return destinationAddress.ToString();
                else return "";
            }
        }
        else if (prop.w("CreatePacketError"))
        {
            // Only stored in requestedInfoFlags; no socket call is made here.
            if (prop.T())
            {
                return requestedInfoFlags.ToString();
            }
            else
            {
                requestedInfoFlags = prop.D();
            }
        }
        else if (prop.w("LocalHost"))
        {
            // Returns the bound address while active. Otherwise it returns GetHostName rather than
            // the configured localHost, which is empty in IPv6 mode.
            if (prop.T())
            {
                return GetActualLocalHost();
            }
            else
            {
                SetLocalHost(prop.w());
            }
        }
        else if (prop.w("LocalPort"))
        {
            // While active, the port comes from the socket, so a configured 0 reads back as the
            // port the system assigned.
            if (prop.T())
            {
                return GetLocalPort().ToString();
            }
            else
            {
                SetLocalPort(prop.D());
            }
        }
        else if (prop.w("LogLevel"))
        {
            if (prop.T())
            {
                return ty().ToString();
            }
            else
            {
                kr(prop.D());
            }
        }
        else if (prop.w("AddressFamily"))
        {
            // The raw integer is cast to AddressFamily without checks; for example 23 selects
            // InterNetworkV6 for the next socket Open creates.
            if (prop.T())
                return ((int)addressFamily).ToString();
            else
                addressFamily = (System.Net.Sockets.AddressFamily)prop.D();
        }
        else if (prop.w("DontFragment"))
        {
            // Applied only when Open creates a new socket, as DontFragment at IP level.
            if (prop.T())
            {
                if (!noFragmentSetting)
                {
                    return "False";
                }
                return "True";
            }
            else
            {
                noFragmentSetting = prop.U();
            }
        }
        else
        {
            // Names not handled here are forwarded to the base class.
            return base.QZ(prop);
        }

        // Setters that did not return earlier all end here with an empty result.
        return "";
    }

    /// <summary>
    /// The lock keeps closing and replacing from interleaving with receive completions. isActive is
    /// left as it was. A null value clears the socket, so the next Open creates one; a Socket makes
    /// Open take the endpoints from it instead of binding.
    /// </summary>
    internal void SetSocketHandle(object newSocketHandle)
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                ClostorleLixion();
            }
            socket = (Socket)newSocketHandle;
        }
    }

    internal object GetSocketHandle()
    {
        return socket;
    }

    /// <summary>
    /// Sends the whole buffer to the current remote endpoint.
    /// </summary>
    internal void SendTo(byte[] buf)
    {
        SendTo(buf, 0, buf.Length);
    }

    /// <summary>
    /// When active, the cached value is refreshed from the socket at IPv6 level for InterNetworkV6
    /// sockets and at IP level otherwise. Read failures are ignored, and the last cached value is
    /// returned.
    /// </summary>
    internal virtual int GetTimeToLive()
    {
        if (isActive)
        {
            try
            {
                ttlSetting = (int)socket.GetSocketOption(
                    (socket.AddressFamily == AddressFamily.InterNetworkV6) ?
                        SocketOptionLevel.IPv6 : SocketOptionLevel.IP,
                    SocketOptionName.IpTimeToLive
                    );
            }
            catch { }
        }
        return ttlSetting;
    }

    /// <summary>
    /// Values outside 0..255 are stored as 255; for example, 300 and -1 both become 255.
    /// </summary>
    internal virtual void SetTimeToLive(int newValue)
    {
        // set rules check by setting inner always
        ttlSetting = newValue >= 0 && newValue <= 255 ? newValue : 255;

        // A value of 0 is only stored, so the socket keeps its current TTL. A failed socket call
        // is wrapped as RBi 700.
        if (isActive && newValue != 0)
        {
            try
            {
                socket.SetSocketOption(
                    (socket.AddressFamily == AddressFamily.InterNetworkV6) ?
                        SocketOptionLevel.IPv6 : SocketOptionLevel.IP,
                    SocketOptionName.IpTimeToLive,
                    newValue
                    );
            }
            catch (Exception e)
            {
                string msg = "Could not set TimetoLive: " + RBi.U(e);
                throw new RBi(700, msg);
            }
        }
    }

    /// <summary>
    /// Works like GetTimeToLive but for the TypeOfService option; failures leave the cached value
    /// unchanged.
    /// </summary>
    internal int GetQOSFlags()
    {
        if (isActive)
        {
            try
            {
                qosFlagsSetting = (int)socket.GetSocketOption(
                    (socket.AddressFamily == AddressFamily.InterNetworkV6) ?
                        SocketOptionLevel.IPv6 : SocketOptionLevel.IP,
                    SocketOptionName.TypeOfService
                    );
            }
            catch { }
        }
        return qosFlagsSetting;
    }

    internal void SetQOSFlags(int newValue)
    {
        // The field is updated before the socket call, so it keeps the new value even when the
        // call fails with RBi 700.
        qosFlagsSetting = newValue;

        if (isActive)
        {
            try
            {
                socket.SetSocketOption(
                    (socket.AddressFamily == AddressFamily.InterNetworkV6) ?
                        SocketOptionLevel.IPv6 : SocketOptionLevel.IP,
                    SocketOptionName.TypeOfService,
                    newValue
                );
            }
            catch (Exception e)
            {
                string msg = "Could not set QOSFlags: " + RBi.U(e);
                throw new RBi(700, msg);
            }
        }
    }

    internal override void tk()
    {
        // The base class runs first; then the socket is closed under the same lock. isActive is
        // not changed here.
        lock (((RHH)this).r)
        {
            base.tk();
            ClostorleLixion();
        }
    }

    /// <summary>
    /// true opens and throws t if already active. Open rethrows on failure, so isActive is then
    /// left false. false closes only when currently active and then clears isActive.
    /// </summary>
    public virtual void Sx(bool newValue)
    {
        lock (((RHH)this).r)
        {
            //Guard
            if (newValue)
            {
                if (NP())
                {
                    throw new RBi(t, "Control is already Active.");
                }
                Open();
            }
            else if (NP())
            {
                ClostorleLixion();
            }
            isActive = newValue;
        }
    }

    /// <summary>
    /// The read is locked so it sees a value consistent with Sx and the other locked setters.
    /// </summary>
    public virtual bool NP()
    {
        lock (((RHH)this).r)
        {
            return isActive;
        }
    }

    /// <summary>
    /// Called from Open after Bind. Each option is tried on its own; when one fails, its cached
    /// field is refreshed from the socket instead, so the getters report what the socket really
    /// uses.
    /// </summary>
    protected virtual void SetSocketOptions()
    {
        try
        {
            // Sizes of 2048 or less are skipped so the system default stays.
            if (inBuffer > 2048)
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, inBuffer);
            }
        }
        catch
        {
            try
            {
                inBuffer = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
            }
            catch { }
        }
        try
        {
            if (outBuffer > 2048)
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, outBuffer);
            }
        }
        catch
        {
            try
            {
                outBuffer = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
            }
            catch { }
        }

        try
        {
            if (dontRouteSetting)
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, dontRouteSetting);
            }
        }
        catch
        {
            try
            {
                dontRouteSetting = (bool)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute);
            }
            catch { }
        }

        // The type-of-service value is written every time, including 0.
        try
        {
            socket.SetSocketOption(
                (socket.AddressFamily == AddressFamily.InterNetworkV6) ?
                    SocketOptionLevel.IPv6 : SocketOptionLevel.IP,
                SocketOptionName.TypeOfService,
                qosFlagsSetting
                );
        }
        catch
        {
            try
            {
                qosFlagsSetting = (int)socket.GetSocketOption(
                    (useIPv6 == true) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP,
                    SocketOptionName.TypeOfService);
            }
            catch { }
        }

        // A failure here replaces ttlSetting with whatever GetTimeToLive reports.
        try
        {
            SetTimeToLive(ttlSetting);
        }
        catch
        {
            ttlSetting = GetTimeToLive();
        }

        // Broadcast Option
        if ((((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast)) != 0) !=
            IsBroadcast())
        {
            // The broadcast flag is written only when it differs from IsBroadcast. These calls are
            // not wrapped, so a failure propagates to Open, which closes the socket and rethrows.
            socket.SetSocketOption(
                SocketOptionLevel.Socket, SocketOptionName.Broadcast,
                (IsBroadcast() == true) ? 1 : 0
                );
        }
    }

    /// <summary>
    /// Subclasses return true to make Open bind an IPv6 socket to a link-local address instead of
    /// IPv6Any.
    /// </summary>
    protected virtual bool UseLinkLocal()
    {
        return false;
    }

    /// <summary>
    /// When the remote address carries a scope id, returns the address list entry
    /// with the same scope id. Otherwise returns the first entry starting with f
    /// that is neither loopback nor an ISATAP address.
    /// </summary>
    /// <returns>First matching link local address</returns>
    protected System.Net.IPAddress GetLinkLocal()
    {
        // A remote address such as fe80::1%4 has ScopeId 4, so the first local address with
        // ScopeId 4 is returned. With no remote address or a zero scope, the text filter below is
        // used instead.
        long desiredScopeId = (remoteAddress == null) ? 0 : remoteAddress.ScopeId;
        ArrayList ips = RCf.K(true);

        if (desiredScopeId > 0)
        {
            for (int i = 0; i < ips.Count; i++)
            {
                IPAddress ip = (IPAddress)ips[i];
                if (desiredScopeId == ip.ScopeId)
                {
                    return ip;
                }
            }
        }
        else
        {
            string candidateAddress;
            for (int i = 0; i < ips.Count; i++)
            {
                IPAddress ip = (IPAddress)ips[i];
                candidateAddress = ip.ToString();
                // Keeps addresses whose text starts with "f", rejects loopback forms ending in
                // "::1" or containing "::1%", and rejects the fe80::5efe prefix. If nothing
                // matches, RBi c is thrown.
                if (candidateAddress.StartsWith("f", StringComparison.Ordinal)
                    && !candidateAddress.EndsWith("::1", StringComparison.Ordinal)
                    && candidateAddress.IndexOf("::1%", StringComparison.Ordinal) <= -1
                    && !candidateAddress.StartsWith("fe80::5efe", StringComparison.Ordinal))
                {
                    return ip;
                }
            }
        }
        string msg = "Could not find a valid IPv6 link local address.";
        throw new RBi(c, msg);
    }

    /// <summary>
    /// Subclasses can override this.
    /// </summary>
    protected virtual bool UsesBind()
    {
        return true;
    }

    /// <summary>
    /// IPAddress does not overload ==, so this compares references: it is true only when mh stored
    /// the IPAddress.Broadcast instance for the exact text 255.255.255.255.
    /// </summary>
    protected bool IsBroadcast()
    {
        return remoteAddress == IPAddress.Broadcast;
    }

    /// <summary>
    /// remoteEP is built lazily and cached until mh or SetRemotePort clear it. An endpoint adopted
    /// from a handed-in socket is used as is.
    /// </summary>
    protected virtual void AdjustRemoteEndPoint()
    {
        if (remoteEP == null)
        {
            if (remoteAddress == null)
            {
                throw new RBi(102, "The RemoteHost address is invalid.");
            }
            else if (port == 0)
            {
                string msg = "RemotePort can't be zero. Please specify a valid service port number.";
                throw new RBi(d, msg);
            }
            remoteEP = new IPEndPoint(remoteAddress, port);
        }
    }

    /// <summary>
    /// In IPv6 mode the empty result makes SetLocalHost treat the local host as blank, so Open
    /// falls back to IPv6Any or a link-local address.
    /// </summary>
    protected virtual string GetHostName()
    {
        if (useIPv6)
        {
            return "";
        }
        return Dns.GetHostName();
    }

    protected virtual System.Net.Sockets.AddressFamily GetAddressFamily()
    {
        // Unknown is -1, so only an explicitly set non-negative family bypasses the useIPv6
        // choice.
        if (addressFamily >= ((System.Net.Sockets.AddressFamily)0)) return addressFamily;

        if (useIPv6)
            return System.Net.Sockets.AddressFamily.InterNetworkV6;

        return System.Net.Sockets.AddressFamily.InterNetwork;
    }

    protected virtual System.Net.Sockets.SocketType GetSocketType()
    {
        // Datagram socket by default; subclasses can override this for other socket kinds.
        return System.Net.Sockets.SocketType.Dgram;
    }

    protected virtual System.Net.Sockets.ProtocolType GetProtocolType()
    {
        return System.Net.Sockets.ProtocolType.Udp;
    }

    /// <summary>
    /// Prepares the Open. 
    /// </summary>
    protected virtual void Open()
    {
        try
        {
            // A new socket is created and configured only when none was handed in through
            // SetSocketHandle; an adopted socket skips binding and option setup.
            if (socket == null)
            {
                socket = new Socket(
                GetAddressFamily(), GetSocketType(), GetProtocolType()
                );
                // An IPv6 ICMP socket with fastSetting enabled is recreated with ProtocolType.IP.
                if (GetAddressFamily() == AddressFamily.InterNetworkV6 && GetProtocolType() == ProtocolType.IcmpV6 && fastSetting == true)
                {
                    socket = new Socket(
                    GetAddressFamily(), GetSocketType(), ProtocolType.IP
                    );
                }
                // ReuseAddress has to be set before Bind to have any effect on it.
                if (reuseSetting)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                }
                if (noFragmentSetting)
                {
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DontFragment, 1);
                }

                if ((fastSetting == true))
                {
                    // With fastSetting enabled, HeaderIncluded means the data passed to SendTo
                    // carries its own IP header.
                    socket.SetSocketOption((GetAddressFamily().Equals(AddressFamily.InterNetworkV6) ?
                        SocketOptionLevel.IPv6 : SocketOptionLevel.IP),
                        SocketOptionName.HeaderIncluded, 1);
                }

                if (tcpLocalAddress == null && localHost.Length == 0)
                {
                    if ((remoteHost.Equals("127.0.0.1")) || (remoteHost.Equals("localhost")))
                    {
                        SetLocalHost("127.0.0.1");
                    }
                    else if (
                        (useIPv6 &&
                        (remoteHost.Equals("::1") || remoteHost.Equals("0:0:0:0:0:0:0:1"))
                        )
                    )
                    {
                        SetLocalHost("::1");
                    }
                    else
                    {
                        SetLocalHost(GetHostName());
                    }
                }

                // Still unresolved, for example after a blank IPv6 host name, so the wildcard or a
                // link-local address is used.
                if (tcpLocalAddress == null)
                {
                    if (useIPv6)
                    {
                        if (UseLinkLocal())
                        {
                            tcpLocalAddress = GetLinkLocal();
                        }
                        else
                        {
                            tcpLocalAddress = IPAddress.IPv6Any;
                        }
                    }
                    else
                    {
                        tcpLocalAddress = IPAddress.Any;
                    }
                }

                tcpLocalEP = new IPEndPoint(tcpLocalAddress, localPort);

                // set local bind
                socket.Bind(tcpLocalEP);

                // set up the rest before going async!
                SetSocketOptions();

                // Connecting fixes the peer for the socket. remoteEP is still built when the
                // platform is macOS, but the Connect call is skipped there.
                if (isConnected)
                {
                    AdjustRemoteEndPoint();
                    // There are special considerations for Mac OS
                    if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        socket.Connect(remoteEP);
                    }
                }
            }
            else
            {
                // take these from the socket that was handed in
                tcpLocalEP = socket.LocalEndPoint;
                remoteEP = socket.RemoteEndPoint;
            }

            socket.Blocking = false; // always go async

            remoteAddressFrom = null;
            // Reallocated so a MaxMessageSize change made while inactive applies to the receive
            // buffer.
            message = new Byte[maxMessageSize];
            // The receive is posted before the send gate opens, so SendTo reports would-block
            // until setup has fully finished.
            StartReceiveFrom();
            asyncCoreIsActive = true;
        }
        catch (System.Exception e)
        {
            // Any failure closes whatever was created and rethrows wrapped, so Sx does not mark
            // the component active.
            ClostorleLixion();
            throw new RBi(e);
        }
    }

    /// <summary>
    /// Shutdown and Close errors are ignored so closing always completes. Clearing socket makes
    /// pending receive completions and writable polls for the old socket drop out at their socket
    /// checks.
    /// </summary>
    protected virtual void ClostorleLixion()
    {
        if (socket != null)
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch { }
            try
            {
                socket.Close();
            }
            catch { }
        }
        socket = null;
        asyncCoreIsActive = false;
    }

    /// <summary>
    /// Connect mode can only change while inactive, because Open reads it once to decide whether to
    /// connect.
    /// </summary>
    internal void SetConnectMode(bool newValue)
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                throw new RBi(j, "Cannot change the property while control is Active.");
            }
            isConnected = newValue;
        }
    }

    internal bool GetConnectMode()
    {
        return isConnected;
    }

    /// <summary>
    /// Not validated here. The new size is used for the buffer only at the next Open, which is why
    /// changes are refused while active.
    /// </summary>
    internal void SetMaxMessageSize(int newValue)
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                throw new RBi(I, "Cannot change the MaxPacketSize while control is Active.");
            }
            maxMessageSize = newValue;
        }
    }

    internal int GetMaxMessageSize()
    {
        return maxMessageSize;
    }

    /// <summary>
    /// Null data or a zero count returns silently without checking state.
    /// </summary>
    internal virtual void SendTo(byte[] data, int offset, int count)
    {
        if (data == null || count == 0)
        {
            return; // ignore this
        }
        lock (((RHH)this).r)
        {
            // This check comes before the isActive check, so after a close, which clears the gate,
            // callers get ewo rather than ewk.
            if (!asyncCoreIsActive)
            {
                // return by exception, to avoid blocking
                throw new RBi(ewo, "Operation would block.");
            }
            // make sure that we are ready to send
            if (!isActive)
            {
                throw new RBi(ewk, "Control must be Active for this operation.");
            }

            try
            {
                // The gate is closed for the duration of the send so other senders get would-block
                // instead of overlapping.
                asyncCoreIsActive = false;
                AdjustRemoteEndPoint();
                // The destination is always remoteEP, built on demand from remoteAddress and port,
                // even for a connected socket.
                socket.SendTo(data, offset, count, SocketFlags.None, remoteEP);
                kQ(count);
                asyncCoreIsActive = true;
            }
            catch (Exception bsde)
            {
                // 10035 means the non-blocking socket would block. The gate stays closed, and a
                // background task polls until the socket is writable and then reopens it.
                if (bsde is SocketException && RBi.T(bsde) == 10035)
                {
                    //we are nonblocking, wait for the socket to become writable
                    System.Threading.Tasks.Task.Run(new Action(SocketIsWritable));
                    throw new RBi(ewo, "Operation would block.");
                }
                // Other errors reopen the gate so later sends can still be tried.
                asyncCoreIsActive = true;
                throw new RBi(bsde);
            }
        }
    }

    /// <summary>
    /// Run on a task to poll the socket until it is writable,
    /// then calls ry.
    /// </summary>
    /// <param name="sender"></param>
    private void WaitUntilWritable(object sender)
    {
        // A task started for a socket that has since been replaced or closed does nothing.
        if (socket != null && sender == socket)
        {
            while (!asyncCoreIsActive)
            {
                try
                {
                    // Polls in 10 ms steps (the timeout is in microseconds). Exceptions are
                    // swallowed, and the loop runs until a poll reports writable.
                    asyncCoreIsActive = socket.Poll(10000, SelectMode.SelectWrite);
                    kk(1);
                }
                catch (System.Exception)
                {
                    // ignore it! We want Poll to end, while allowing user code work.
                }
            }

            lock (((RHH)this).r)
            {
                // Checked again under the lock because the socket may have been replaced while
                // polling.
                if (sender != socket)
                {
                    return;
                }
                asyncCoreIsActive = true;
                try
                {
                    // Exceptions from the ry hook are swallowed so the lock is released normally.
                    ry();
                }
                catch
                {
                }
                RBR.s(((RHH)this).r);
            }
        }
    }

    /// <summary>
    /// Empty input is ignored; anything else is sent exactly like SendTo.
    /// </summary>
    internal virtual void InjectData(byte[] buf)
    {
        if (buf == null || buf.Length == 0)
        {
            return; // ignore this
        }

        SendTo(buf, 0, buf.Length);
    }

    /// <summary>
    /// While active, the socket is changed first; if that fails, RBi 700 is thrown and the stored
    /// setting is left unchanged.
    /// </summary>
    internal void SetDontRoute(bool newValue)
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                try
                {
                    socket.SetSocketOption(
                        SocketOptionLevel.Socket, SocketOptionName.DontRoute, newValue
                        );
                }
                catch (Exception e)
                {
                    string msg = "Could not set DontRoute: " + RBi.U(e);
                    throw new RBi(700, msg);
                }
            }
            dontRouteSetting = newValue;
        }
    }

    /// <summary>
    /// While active, the setting is read back from the socket; read failures keep the cached value.
    /// </summary>
    internal bool GetDontRoute()
    {
        if (isActive)
        {
            try
            {
                dontRouteSetting = (bool)socket.GetSocketOption(
                    SocketOptionLevel.Socket, SocketOptionName.DontRoute
                    );
            }
            catch { }
        }
        return dontRouteSetting;
    }

    /// <summary>
    /// Reports the stored reuse flag, not the socket's current option.
    /// </summary>
    public bool pW()
    {
        return reuseSetting;
    }

    public void mT(bool newValue)
    {
        // Only stored; it affects the next socket Open creates.
        reuseSetting = newValue;
    }

    public override int ty()
    {
        return logLevel;
    }

    public override void kr(int newValue)
    {
        logLevel = newValue;
    }

    /// <summary>
    /// For example, 1024 is stored but never written to the socket, since only sizes above 2048 are
    /// applied. A failed write throws RBi 700 and keeps the old size.
    /// </summary>
    internal void SetInBuffer(int newValue)
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                try
                {
                    if (newValue > 2048)
                    {
                        socket.SetSocketOption(
                            SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, newValue
                        );
                    }
                }
                catch (Exception e)
                {
                    string msg = "Could not set InBufferSize: " + RBi.U(e);
                    throw new RBi(700, msg);
                }
            }
            inBuffer = newValue;
        }
    }

    internal int GetInBuffer()
    {
        return inBuffer;
    }

    /// <summary>
    /// Same rules as SetInBuffer for the send buffer.
    /// </summary>
    internal void SetOutBuffer(int newValue)
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                try
                {
                    if (newValue > 2048)
                    {
                        socket.SetSocketOption(
                            SocketOptionLevel.Udp, SocketOptionName.SendBuffer, newValue
                        );
                    }
                }
                catch (Exception e)
                {
                    string msg = "Could not set OutBufferSize: " + RBi.U(e);
                    throw new RBi(700, msg);
                }
            }
            outBuffer = newValue;
        }
    }

    internal int GetOutBuffer()
    {
        return outBuffer;
    }

    internal IPHostEntry NeedHostEntry(string host)
    {
        // The asynchronous lookup is waited on by calling kk(1) until it completes. Result
        // rethrows a failed lookup wrapped in an AggregateException.
        Task<IPHostEntry> entry = Dns.GetHostEntryAsync(host);
        while (!entry.IsCompleted)
        {
            kk(1);
        }
        return entry.Result;
    }

    /// <summary>
    /// Refused while active because the address is used only at bind time. The cached address and
    /// endpoint are cleared so Open recomputes them.
    /// </summary>
    internal void SetLocalHost(string newValue)
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                throw new RBi(ewj, "Cannot change the LocalHost while control is Active.");
            }
            changeCount++;// let the sync threads know that we changed
            tcpLocalAddress = null;
            tcpLocalEP = null;

            // allow blank for dynamic assignment
            localHost = (newValue != null) ? newValue : "";

            // A blank host leaves tcpLocalAddress null, so Open later picks a wildcard, loopback
            // or host-name address.
            if (localHost.Length == 0)
            {
                return;
            }

            // maybe it's literal?
            if (IPAddress.TryParse(newValue, out tcpLocalAddress))
            {
                // In dual mode a literal address decides the family; for example, "::1" switches
                // useIPv6 on.
                if (useIPvNSetting == 2)
                {
                    useIPv6 = tcpLocalAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
                }
                return;
            }

            tE();
            // a host name, so look it up
            IPHostEntry entry = NeedHostEntry(newValue);
            // The first DNS result is the fallback when no address of the wanted family exists. An
            // empty address list throws here.
            tcpLocalAddress = entry.AddressList[0];  // Pick off whatever is there
            for (int i = 0; i < entry.AddressList.Length; i++)
            {
                if ((int)entry.AddressList[i].AddressFamily ==
                    (useIPv6 ? ((int)System.Net.Sockets.AddressFamily.InterNetworkV6) :
                    ((int)System.Net.Sockets.AddressFamily.InterNetwork)))
                {
                    // we found a compliant address
                    tcpLocalAddress = entry.AddressList[i];
                    break;
                }
            }
        }
    }

    internal string GetActualLocalHost()
    {
        lock (((RHH)this).r)
        {
            if ((isActive) && (socket != null))
            {
                return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
            }
            return GetHostName();
        }
    }

    internal void SetLocalPort(int newValue)
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                // Refused while active because the port only takes effect at Bind in Open.
                throw new RBi(f, "Cannot change the LocalPort at this time. A connection is in progress.");
            }
            tcpLocalEP = null;
            localPort = newValue;
        }
    }

    internal int GetLocalPort()
    {
        lock (((RHH)this).r)
        {
            if (isActive)
            {
                // The actual bound port, useful when localPort was 0.
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
            return localPort;
        }
    }

    /// <summary>
    /// Sets the destination. It is refused only when active and in connect mode, so in unconnected
    /// mode the target can change between sends. Cached address and endpoint are cleared so the
    /// next send rebuilds remoteEP.
    /// </summary>
    public virtual void mh(string newValue)
    {
        lock (((RHH)this).r)
        {
            //Guard
            if (isActive && isConnected)
            {
                throw new RBi(ewm, "Cannot change the RemoteHost at this time. A connection is in progress.");
            }
            changeCount++;// let the sync threads know that we changed
            remoteAddress = null;
            remoteEP = null;

            // allow blank for apps not using the "Connect concept"
            remoteHost = (newValue != null) ? newValue : "";
            requestedRemoteHost = remoteHost;

            // A blank host leaves remoteAddress null, and the next send fails in
            // AdjustRemoteEndPoint.
            if (remoteHost.Length == 0)
            {
                return;
            }

            // Broadcast is switched off on a live socket before the new host is looked at, then
            // turned back on only for the limited broadcast address.
            if ((socket != null) &&
                ((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) != 0))
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 0);
            }
            // perform a frequent check
            if (newValue.Equals("255.255.255.255"))
            {
                remoteAddress = IPAddress.Broadcast;
                if ((socket != null) &&
                    (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) != 1)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                }
                return;
            }

            // a literal address?
            if (IPAddress.TryParse(remoteHost, out remoteAddress))
            {
                // In dual mode a literal remote address decides the family, and a local address of
                // the other family is dropped so Open can choose a matching one.
                if (useIPvNSetting == 2)
                {
                    useIPv6 = remoteAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
                    if (tcpLocalAddress != null && tcpLocalAddress.AddressFamily != remoteAddress.AddressFamily)
                    {
                        tcpLocalAddress = null; // can't match a new IPvN with old IPvN 
                    }
                }
                return;
            }
            // a host name, so look it up
            lan = null;
            // A failed TryParse leaves remoteAddress null, so the null check below shows whether
            // DNS returned an address of the wanted family.
            IPHostEntry entry = NeedHostEntry(newValue);
            for (int i = 0; i < entry.AddressList.Length; i++)
            {
                if ((int)entry.AddressList[i].AddressFamily ==
                   (useIPv6 ? ((int)System.Net.Sockets.AddressFamily.InterNetworkV6) :
                   ((int)System.Net.Sockets.AddressFamily.InterNetwork)))
                {
                    // we found a compliant address
                    remoteAddress = entry.AddressList[i];
                    break;
                }
            }
            if (remoteAddress == null)
            {
                throw new RBi(102, (useIPv6 ? "IPv6 address" : "Address") +
                   " not found for specified host.");
            }
        }
    }

    internal string GetRemoteHost()
    {
        return remoteHost;
    }

    internal string GetRequestedHost()
    {
        return this.requestedRemoteHost;
    }

    /// <summary>
    /// Gets the address of the host that sent this packet. Valid values in OnMessageArrive only.
    /// </summary>
    public string pv()
    {
        // With no receive posted yet, the configured remoteHost is returned. Otherwise the address
        // held in remoteAddressFrom is formatted.
        if (remoteAddressFrom == null)
        {
            return remoteHost;
        }
        return ((IPEndPoint)remoteAddressFrom).Address.ToString();
    }

    internal void SetRemotePort(int newValue)
    {
        lock (((RHH)this).r)
        {
            // Same rule as for the remote host: only a connected, active component refuses the
            // change.
            if ((isActive) && isConnected)
            {
                throw new RBi(ewl, "Cannot change the RemotePort at this time. A connection is in progress.");
            }
            remoteEP = null;

            port = newValue;
        }
    }

    internal int GetRemotePort()
    {
        return port;
    }

    public virtual void Tm(bool newValue)
    {
        lock (((RHH)this).r)
        {
            // Receive completions wait in a loop while this is false, checking every 100 ms
            // whether the socket was replaced.
            enforceRemote = newValue;
            RBR.s(((RHH)this).r);
        }
    }

    public virtual bool pA()
    {
        return enforceRemote;
    }

    /// <summary>
    /// Loops until a receive is posted or the socket becomes null. A failure is reported through FG
    /// and then retried straight away.
    /// </summary>
    internal void StartReceiveFrom()
    {
        bool tryThis = false;
        while (socket != null && !tryThis)
        {
            try
            {
                // The wildcard endpoint must match the socket's family, otherwise the asynchronous
                // receive rejects it.
                if (useIPv6)
                    remoteAddressFrom = new IPEndPoint(IPAddress.IPv6Any, 0);
                else
                    remoteAddressFrom = new IPEndPoint(IPAddress.Any, 0);

                CreateOrResetSocketAsyncEventArgs(socket);
                receiveAsyncEventArgs.SetBuffer(message, 0, maxMessageSize);
                receiveAsyncEventArgs.RemoteEndPoint = remoteAddressFrom;

                if (capturePacket)
                {
                    // A false return means the receive completed synchronously and Completed will
                    // not fire, so the handler is called directly. The lock is reentrant, so this
                    // nested call works.
                    if (!socket.ReceiveMessageFromAsync(receiveAsyncEventArgs))
                    {
                        ReceiveFromOperationCompleted(socket, receiveAsyncEventArgs);
                    }
                }
                else
                {
                    if (!socket.ReceiveFromAsync(receiveAsyncEventArgs))
                    {
                        ReceiveFromOperationCompleted(socket, receiveAsyncEventArgs);
                    }
                }
                tryThis = true;
            }
            catch (Exception e)
            {
                RBi exc = new RBi(e);
                FG(exc.U(), exc.T());
            }
        }
    }

    /// <summary>
    /// Reuses the event args while they belong to the same socket; otherwise the old ones are
    /// unhooked and disposed so a late completion cannot reach the handler, and new ones are tagged
    /// with the socket.
    /// </summary>
    private void CreateOrResetSocketAsyncEventArgs(object sender)
    {
        if (receiveAsyncEventArgs != null && receiveAsyncEventArgs.UserToken == sender)
        {
            // We are already initialized for this socket.
            return;
        }
        if (receiveAsyncEventArgs != null)
        {
            receiveAsyncEventArgs.Completed -= ReceiveFromOperationCompleted;
            receiveAsyncEventArgs.Dispose();
            receiveAsyncEventArgs = null;
        }
        if (sender != null)
        {
            receiveAsyncEventArgs = new SocketAsyncEventArgs();
            receiveAsyncEventArgs.SocketFlags = SocketFlags.None;
            receiveAsyncEventArgs.Completed +=
                new EventHandler<SocketAsyncEventArgs>(ReceiveFromOperationCompleted);
            receiveAsyncEventArgs.UserToken = sender;
        }
    }

    /// <summary>
    /// Runs under the lock for every completed receive, whether it completed synchronously or
    /// through the Completed event.
    /// </summary>
    private void ReceiveFromOperationCompleted(object sender, SocketAsyncEventArgs e)
    {
        lock (((RHH)this).r)
        {
            // shut off if this is a spurious call.

            if (e.UserToken != socket)
            {
                // Completions from a closed or replaced socket are dropped without posting another
                // receive.
                return;
            }

            SocketException se = null;
            if (e.SocketError != SocketError.Success)
            {
                if ((se = new SocketException((int)(e.SocketError))) != null)
                {
                    int iError = RBi.T(se);

                    // Ignore these since our poll is checking this.
                    if (iError != 10035 && // WSAEWOULDBLOCK
                        iError != 10038)    // WSAENOTSOCK
                    {
                        // report the error.
                        if (iError == 10054)
                        {
                            s(iError, "Destination unreachable (service unavailable?).");
                        }
                        else
                        {
                            s(iError, "Winsock error in recv()");
                        }
                    }
                }
            }

            try
            {
                if (capturePacket)
                {
                    this.destinationAddress = e.ReceiveMessageFromPacketInfo.Address;
                }

                int iRx = e.BytesTransferred;
                byte[] iBuf = e.Buffer;

                // The data is copied because message is reused by the next receive.
                byte[] buf = new byte[iRx];
                System.Array.Copy(iBuf, buf, iRx);

                // Delivery is held while enforceRemote is false. If the socket is replaced while
                // waiting, the receive loop ends here.
                while (enforceRemote == false)
                {
                    RBR.f(((RHH)this).r, 100);
                    if (sender != socket)
                    {
                        return;
                    }
                }

                kQ(iRx);
                IPEndPoint pep = (IPEndPoint)(e.RemoteEndPoint);
                string ad = pep.Address.ToString();
                int po = pep.Port;
                // EW gets the copied bytes with the sender's address and port from the completed
                // receive.
                EW(buf, ad, po);

                // If EW closed or replaced the socket, no new receive is posted for the old one.
                if (sender != socket)
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                // Errors in processing are reported through GP, and the loop still goes on to the
                // next receive.
                GP(new RBi(ex, "DatagramSocket error in HandleReceive()"));
            }
            // Start the next receive
            StartReceiveFrom();
        }
    }

    /// <summary>
    /// Socket errors from receives arrive here and are forwarded to FG.
    /// </summary>
    public virtual void s(int code, string description)
    {
        FG(code, description);
    }

    /// <summary>
    /// Handled by subclasses in order to
    /// raise an event for data received.
    /// </summary>
    /// <param name="data">Data bytes from the packet.</param>
    /// <param name="host">Where the packet came from, numerically</param>
    /// <param name="port">The port we got the packet from.</param>
    public virtual void EW(byte[] data, string host, int port)
    {
    }

    /// <summary>
    /// Hook called by WaitUntilWritable after a would-block send once the socket is writable again,
    /// under the lock.
    /// </summary>
    public virtual void ry()
    {
    }

    /// <summary>
    /// Error sink for receive failures; it does nothing at this level.
    /// </summary>
    public override void FG(int code, string description)
    {
        // derived classes do what they want with this
    }

    #region Utility Functions

    private void SocketIsWritable()
    {
        // The current socket is captured when the task starts, so WaitUntilWritable can tell if it
        // was replaced in the meantime.
        WaitUntilWritable(socket);
    }
    #endregion // Private Member Functions

    #endregion
}
}
