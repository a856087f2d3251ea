/*
 * Wraps one TCP client socket: it keeps the remote and local addressing, socket options,
 * connection setup, asynchronous receives into a ring buffer and polled sends. The setters for
 * host and port are meant to be called before connecting, because they throw once a socket object
 * exists. BeginConnect creates or adopts a socket and hands it to ConnectWorker on a background
 * thread, which binds and connects. ComplettorleLix then applies the stored options and opens the
 * state. After that, OnReadable posts receives whose completions land in OnReceiveCompleted.
 * Shared fields are guarded by SyncLock, and the socket object doubles as a token so that work
 * begun on an older socket can recognise itself and stop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvazo
{
    /// <summary>
    /// Background work (connect worker, receive completion, send waiter) captures the socket it
    /// started on. It compares that capture with the current socket field under SyncLock and
    /// returns without touching shared state when they differ.
    /// </summary>
    internal sealed class TcpSocketClient : BufferedSocketBase, IPropertyBag
    {
        // Receive related variables.
        public int YieldCount = -1; // Timeout in ms of a blocking operation.  A -1 value means use the default.

        // Addressing variables.
        private string remoteHost = ""; // RemoteHost
        /// <summary>
        /// Null means no usable remote address, which makes BeginConnect throw code 102. It is
        /// filled directly for a literal IP or by ResolveRemoteHost for a host name.
        /// </summary>
        private IPAddress remoteAddress = null; // Assigned when the remoteHost changes. Used in connection.
        private int remotePort = 0; // RemotePort
        /// <summary>
        /// Chooses which family is preferred among DNS results and which wildcard local address
        /// BeginConnect uses. In dual mode it follows the family of the remote address once one is
        /// known.
        /// </summary>
        private bool useIPv6 = false; // Defaults to false. Overwritten if ipVersion == 2. true == IPv6, false == IPv4.
        /// <summary>
        /// Holds 0, 1 or 2 as validated by SetIPVersion; only the value 2 changes how SetRemoteHost
        /// and ResolveRemoteHost treat address families.
        /// </summary>
        private int ipVersion = 0; // IPVersion
        /// <summary>
        /// A fresh object per SetRemoteHost call. ResolveRemoteHost compares its argument against
        /// it, so a resolver started for an earlier request writes nothing.
        /// </summary>
        private object remoteResolveToken; // Identifies the pending resolution of the remote host.

        private string localHost = ""; // LocalHost
        /// <summary>
        /// BeginConnect replaces null with the IPv4 or IPv6 wildcard, so null here means "any local
        /// interface".
        /// </summary>
        private IPAddress localAddress = null; // Assigned when the localHost or the address family changes. Used in connection.
        private int localPort = 0; // LocalPort
        /// <summary>
        /// Same token scheme as remoteResolveToken, checked by ResolveLocalHost.
        /// </summary>
        private object localResolveToken; // Identifies the pending resolution of the local host.

        // Sending related variables.
        private int lingerTime = 0; // Linger time.
        private bool debug = false; // Debug - Defaults to false. Socket documentation suggests FALSE for release code.
        /// <summary>
        /// ApplyKeepAlive stores whatever flag it is given, even when applying it to the socket
        /// fails.
        /// </summary>
        private bool keepAlive = false; // KeepAlive - Will be changed to true if keepAliveTime or keepAliveInterval are assigned a value > 0.
        /// <summary>
        /// Zero means the default of 7200000 ms (two hours) is written into the IOControl keepalive
        /// structure when custom timing is used.
        /// </summary>
        private int keepAliveTime = 0; // keepalive idle time
        /// <summary>
        /// Zero means a 1000 ms interval is written into the keepalive structure when custom timing
        /// is used.
        /// </summary>
        private int keepAliveInterval = 0; // keepalive interval
        /// <summary>
        /// True with lingerTime 0 gives LingerOption(false, 0), the default close. False gives
        /// LingerOption(true, 0), which makes Close reset the connection and discard unsent data.
        /// </summary>
        private bool linger = true; // Linger

        /// <summary>
        /// Starts at 65536 when the platform version is below 6, otherwise 1048576. It is applied
        /// to the socket at connect only when greater than 2048.
        /// </summary>
        private int receiveBufferSize = (PlatformInfo.GetVersion() < 6 ? 0x10000: 0x100000); // How much to set the receiving buffer to (SO_RECVBUF).
        /// <summary>
        /// Starts at 65536 when the platform version is below 6, otherwise 262144, with the same
        /// 2048 threshold at connect.
        /// </summary>
        private int sendBufferSize = (PlatformInfo.GetVersion() < 6 ? 0x10000: 0x40000); // How much to set the sending size to (SO_SNDBUF).
        /// <summary>
        /// Used as the Socket.Poll timeout in OnWrite's loop that waits for the socket to become
        /// writable.
        /// </summary>
        public int PollInterval = 1000; // Time in ms between checks for blocking.
        /// <summary>
        /// ConnectWorker sets it and ComplettorleLix clears it. While it is set and the socket is
        /// still unconnected, OnDisconnect skips the shutdown steps and only closes.
        /// </summary>
        private bool isSettingUp = false; // Set whilst the socket is setting itself up during a connection attempt. Used by OnDisconnect to prevent a possible deadlock.
        /// <summary>
        /// One instance is kept per socket; PrepareReceiveArgs replaces it when the socket changes,
        /// and its UserToken holds the socket it belongs to.
        /// </summary>
        private SocketAsyncEventArgs receiveArgs; // Used as the e argument for Socket.ReceiveAsync(SocketAsyncEventArgs).
        /*--------------*/
        /* Construction */
        /*--------------*/

        internal TcpSocketClient(SecureTcpClient client, Socket acceptedSocket, object context) : base(client, acceptedSocket, context) { }
        /*---------*/
        /* Dispose */
        /*---------*/
        public override void DisposeManaged(bool disposing)
        {
            // The receive args are disposed and cleared before base disposal, so a later
            // PrepareReceiveArgs call would build a new instance rather than reuse a disposed one.
            if (receiveArgs != null)
            {
                receiveArgs.Dispose(); receiveArgs = null;
            }
            base.DisposeManaged(disposing);
        }


        /*---------------*/
        /* RemoteAddress */
        /*---------------*/
        // e.g. 203.0.113.2 | none | <connected endpoint address> [readonly]
        // If connected, returns the address of Socket.RemoteEndPoint as a string.
        // If not connected, and the end point has not been set manually, returns an empty string.
        // If not connected, returns the RemoteHost value that was set.
        public string GetRemoteHost()
        {
            // The null check and the endpoint read happen under the same lock, so both see the
            // same socket object.
            lock (SyncLock)
            {
                if (socket != null && socket.RemoteEndPoint != null)
                {
                    // Any failure of the cast or of the disposed socket's endpoint read is
                    // rethrown wrapped in PgpException.
                    try { return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString(); }
                    catch (Exception err) { throw new PgpException(err); }
                }
                // Returns the stored text as given, which is "" when never set or set to null.
                return remoteHost;
            }
        }


        /*-------------------*/
        /* RemoteAddress set */
        /*-------------------*/
        // Throws Exception
        // e.g. 203.0.113.2 | <none> | e.g. www.example.com | 2001:DB8::2 | 2001:DB8:92B5:2:2844:C3AF:371C:F712
        // Accepts and resolves both references to IPv6 and IPv4 hostnames. Whichever it resolves to depends on useIPv6 priority.
        public void SetRemoteHost(string host)
        {
            lock (SyncLock)
            {
                // Throws code 101 whenever a socket object exists, which covers both connecting
                // and connected states.
                if (socket != null)
                {
                    throw new PgpException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
                }
                // Null is normalised to "", so remoteHost is never null afterwards.
                remoteHost = host != null ? host : "";
                // Cleared first so that an empty or failing value leaves no stale address;
                // BeginConnect then throws code 102.
                remoteAddress = null;

                // An empty host stops here with remoteAddress null.
                if (remoteHost.Length == 0) return;
                // Literal IPv4 or IPv6 text is parsed without DNS; for example "2001:DB8::2" sets
                // remoteAddress directly and returns.
                if (IPAddress.TryParse(remoteHost, out remoteAddress))
                {
                    if (ipVersion == 2) // IPVersion.DualMode
                    {
                        useIPv6 = remoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
                        // A local address of the other family is dropped, so BeginConnect later
                        // picks the wildcard matching the remote family.
                        if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
                        {
                            localAddress = null;
                        }
                    }
                    return;
                }
                // The wait loop below ends when remoteAddress becomes non-null, so resolution must
                // start from null.
                remoteAddress = null;
                // We were given a host name ("www.example.com"). Try to resolve it in the background.
                remoteResolveToken = new Object();
                // The resolver thread runs StartResolveRemote and then ResolveRemoteHost with the
                // current token. This thread keeps calling GetSyncLock until remoteAddress is
                // filled or the channel's LastError is set.
                try
                {
                    channel.ResetSession();
                    (new Thread(StartResolveRemote)).Start();
                    while (remoteAddress == null && ((SecurityProvider)channel).LastError == null) ((ExpectSession)channel).GetSyncLock();
                }
                finally
                {
                    // Clearing the token in finally means a resolver that has not yet checked its
                    // token returns without writing. This holds both after a normal exit and after
                    // an exception from the wait.
                    remoteResolveToken = null;
                }
            }
        }


        /*--------------,---*/
        /* RemotePort    */
        /*---------------*/
        // e.g. 23
        public int GetRemotePort()
        {
            // Reads the live endpoint under the lock, as GetRemoteHost does.
            lock (SyncLock)
            {
                if (socket != null && socket.RemoteEndPoint != null)
                {
                    try { return ((IPEndPoint)socket.RemoteEndPoint).Port; }
                    catch (Exception err) { throw new PgpException(err); }
                }
                // Returns the stored port, 0 when never set.
                return remotePort;
            }
        }


        /*--------------*/
        /* LocalAddress */
        /*--------------*/
        // e.g. 203.0.113.2 | none | <connected endpoint address> [readonly]
        // If connected, returns the address of Socket.LocalEndPoint as a string.
        // If not connected, and the end point has not been set manually, returns the host name of the machine.
        // If not connected, returns the LocalHost value that was set.
        public string GetLocalHost()
        {
            lock (SyncLock)
            {
                // A live local endpoint takes precedence over both the stored text and the machine
                // name.
                if (socket != null && socket.LocalEndPoint != null)
                {
                    try { return ((IPEndPoint)socket.LocalEndPoint).Address.ToString(); }
                    catch (Exception err) { throw new PgpException(err); }
                }
                // A LocalHost that was set explicitly wins over the machine name.
                if (localHost.Length > 0)
                {
                    return localHost;
                }
                // With no LocalHost set and no socket, the machine's host name is returned, so
                // this getter does not return "" in that case.
                return Dns.GetHostName();
            }
        }


        /*------------------*/
        /* LocalAddress set */
        /*------------------*/
        // Throws Exception
        // e.g. 203.0.113.2 | <none> | e.g. www.example.com | 2001:DB8::2 | 2001:DB8:92B5:2:2844:C3AF:371C:F712
        // Accepts and resolves both references to IPv6 and IPv4 hostnames. Whichever it resolves to depends on useIPv6 priority.
        public void SetLocalHost(string host)
        {
            lock (SyncLock)
            {
                // Throws code 1119 whenever a socket object exists.
                if (socket != null)
                {
                    string err = "Cannot change the LocalHost at this time. A connection is in progress.";
                    throw new PgpException(1119, err);
                }
                if (host == null) host = "";
                localHost = host;
                // Cleared so that a failed resolution leaves null, which BeginConnect turns into a
                // wildcard address.
                localAddress = null;

                if (localHost.Length == 0) return;
                // Unlike SetRemoteHost, a literal here does not adjust useIPv6 or check the remote
                // family. BeginConnect only swaps the wildcard addresses, so a literal of the
                // other family is kept as given.
                if (IPAddress.TryParse(localHost, out localAddress))
                {
                    return;
                }
                // We were given a host name (www.example.com). We need to resolve it.
                localResolveToken = new Object();
                // The token lets ResolveLocalHost recognise that it belongs to this request.
                try
                {
                    channel.ResetSession();
                    // Runs on the thread pool rather than a dedicated thread; the loop below waits
                    // until localAddress is filled or LastError is set.
                    Task.Run(StartResolveLocal);
                    while (localAddress == null && ((SecurityProvider)channel).LastError == null) ((ExpectSession)channel).GetSyncLock();
                }
                finally
                {
                    // Same role as clearing remoteResolveToken in SetRemoteHost.
                    localResolveToken = null;
                }
            }
        }


        /*--------------,---*/
        /* LocalPort    */
        /*---------------*/
        // e.g. 23
        public int GetLocalPort()
        {
            lock (SyncLock)
            {
                if (socket != null && socket.LocalEndPoint != null)
                {
                    try { return ((IPEndPoint)socket.LocalEndPoint).Port; }
                    catch (Exception err) { throw new PgpException(err); }
                }
                // Returns the stored port; 0 makes ConnectWorker either scan for a port or bind to
                // whatever port the system assigns.
                return localPort;
            }
        }


        /*----------------*/
        /* RemotePort set */
        /*----------------*/
        // e.g. 185
        // May not be in the connecting or connected state.
        public void SetRemotePort(int port)
        {
            lock (SyncLock)
            {
                // Throws code 100 whenever a socket object exists.
                if (socket != null)
                {
                    string err = "Cannot change the RemotePort at this time. A connection is in progress.";
                    throw new PgpException(100, err);
                }
                // No range check happens here. A value outside 0 to 65535 makes the IPEndPoint
                // constructor throw inside ConnectWorker, which records it as code 700 "Connection
                // failed".
                remotePort = port;
            }
        }

        /*---------------*/
        /* LocalPort set */
        /*---------------*/
        // e.g. 23
        // May not be in the connecting or connected state.
        public void SetLocalPort(int port)
        {
            lock (SyncLock)
            {
                // Throws code 106 whenever a socket object exists.
                if (socket != null)
                {
                    string err = "Cannot change the LocalPort at this time. A connection is in progress.";
                    throw new PgpException(106, err);
                }
                // Zero selects automatic local port handling in ConnectWorker.
                localPort = port;
            }
        }

        /*---------------*/
        /* UseIPv6 set   */
        /*---------------*/
        // 89.64.355.644:23 or [2001:4860:4860::8888]:23
        public void SetIPv6Enabled(bool enabled)
        {
            // Takes no lock. True maps to ipVersion 1 and false to 0, so calling it leaves dual
            // mode.
            useIPv6 = enabled;
            ipVersion = enabled ? 1 : 0; // IPVersion.IPv4 = 0, IPVersion.IPv6 = 1
        }


        /*---------------*/
        /* UseIPv6       */
        /*---------------*/
        // 89.64.355.644:23 or [2001:4860:4860::8888]:23
        public bool GetIPv6Enabled()
        {
            return useIPv6;
        }


        /*---------------*/
        /* IPVersion set */
        /*---------------*/
        // 89.64.355.644:23 or [2001:4860:4860::8888]:23
        public void SetIPVersion(int version)
        {
            // Check this is a valid value. Out of scope to support these other values.
            if (version != 0 && version != 1 && version != 2)
            {
                // Any value other than 0, 1 or 2 throws a plain Exception and leaves both fields
                // unchanged.
                throw new Exception("Invalid IPVersion value.");
            }

            // IPVersion.IPv4 = 0, IPVersion.IPv6 = 1, IPVersion.DualMode = 2
            ipVersion = version;
            // Dual mode starts out preferring IPv6, and SetRemoteHost or ResolveRemoteHost may
            // change that once a remote address is known.
            useIPv6 = version == 1 || version == 2;
        }


        /*---------------*/
        /* IPVersion     */
        /*---------------*/
        // 89.64.355.644:23 or [2001:4860:4860::8888]:23
        public int GetIPVersion()
        {
            return ipVersion;
        }


        /*------------------*/
        /* RecvBufferSize   */
        /*------------------*/
        // e.g. 65536
        public int IsPlatformSecurityEnabled()
        {
            // Returns the length of the ring buffer, which SetReceiveBufferSize keeps equal to the
            // size it was given; e.g. after SetReceiveBufferSize(65536) this returns 65536.
            lock (SyncLock)
            {
                return ringBuffer.Length;
            }
        }


        /*------------------*/
        /* RecvBufferSize set */
        /*------------------*/
        // e.g. 65536
        public void SetReceiveBufferSize(int size)
        {
            lock (SyncLock)
            {
                // Refuses with code 0 only while connected; an existing unconnected socket still
                // accepts the new size.
                if (socket != null && socket.Connected)
                {
                    throw new PgpException(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
                }
                if (socket != null)
                {
                    // Unlike ApplyReceiveBufferSize, there is no 2048 threshold and no catch here.
                    // A value the socket rejects therefore throws before any field changes.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, size);
                }
                receiveBufferSize = size;
                // Both arrays are replaced, so any bytes still held in the old ring are not
                // carried over. filterBuffer must match because OnReadable receives
                // filterBuffer.Length bytes into it.
                ringBuffer = new Byte[size];
                filterBuffer = new Byte[size];
            }
        }


        /*------------------*/
        /* RecvBufferSize set */
        /*------------------*/
        // e.g. 65536
        // If the connection is already established, this calls setsockopt to make the change immediately.
        // Otherwise, the next time the socket is connected, it will take the value.
        // If the socket object is not created, the value is stored until the next connection is made.
        public void ApplyReceiveBufferSize(int size)
        {
            lock (SyncLock)
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        // Values of 2048 or less are stored but not pushed to the socket, and
                        // errors are ignored. The stored value can therefore differ from what the
                        // socket actually uses.
                        if (size > 2048) socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, size);
                    }
                    catch (Exception ) { }
                }
                // Only the setting changes; the ring and filter buffers keep their current length.
                receiveBufferSize = size;
            }
        }


        /*------------------*/
        /* RecvBufferSize   */
        /*------------------*/
        // e.g. 65536
        public int GetReceiveBufferSetting()
        {
            lock (SyncLock)
            {
                return receiveBufferSize;
            }
        }



        /*------------------*/
        /* SendBufferSize set */
        /*------------------*/
        // e.g. 65536
        // If the connection is already established, this calls setsockopt to make the change immediately.
        // Otherwise, the next time the socket is connected, it will take the value.
        // If the socket object is not created, the value is stored until the next connection is made.
        public void SetSendBufferSize(int size)
        {
            lock (SyncLock)
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        // Same rule as for the receive size: sizes of 2048 or less are only
                        // stored, and failures are ignored.
                        if (size > 2048) socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, size);
                    }
                    catch (Exception ) { }
                }
                // ApplySocketOptions pushes this value at the next connect if it is greater than
                // 2048.
                sendBufferSize = size;
            }
        }


        /*------------------*/
        /* SendBufferSize   */
        /*------------------*/
        // e.g. 65536
        public int GetSendBufferSize()
        {
            lock (SyncLock)
            {
                return sendBufferSize;
            }
        }


        /*------------------*/
        /* OutOfBandInline set */
        /*------------------*/
        // True | false
        public void SetOutOfBandInline(bool enabled)
        {
            lock (SyncLock)
            {
                // Nothing is stored; when not connected the call has no effect, and the value is
                // not reapplied at the next connect.
                if (IsConnectedState())
                {
                    try
                    {
                        // With OutOfBandInline on, urgent data arrives in the normal receive
                        // stream instead of separately.
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, enabled ? 1 : 0);
                    }
                    catch (Exception err)
                    {
                        string msg = "Could not set OutOfBand: " + err.Message;
                        // A failure to set the option is rethrown as code 202 with the socket
                        // error text.
                        throw new PgpException(202, msg);
                    }
                }
            }
        }


        /*------------------*/
        /* OutOfBandInline */
        /*------------------*/
        // True | false
        public bool GetOutOfBandInline()
        {
            lock (SyncLock)
            {
                if (IsConnectedState())
                {
                    // GetSocketOption returns a boxed integer; any nonzero value counts as
                    // enabled.
                    return (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
                }
                // When not connected this returns false, regardless of any earlier call to
                // SetOutOfBandInline.
                return false;
            }
        }


        /*------------*/
        /* Linger set */
        /*------------*/
        public void SetLinger(bool enabled)
        {
            lock (SyncLock)
            {
                // Only a connected socket is changed now; otherwise the flag waits for
                // ApplySocketOptions at the next connect.
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        LingerOption option = null;
                        if (enabled)
                        {
                            // With lingerTime 5, enabling produces LingerOption(true, 5), so Close
                            // waits up to 5 seconds for unsent data. With lingerTime 0 lingering
                            // is turned off.
                            if (lingerTime == 0)
                            {
                                option = new LingerOption(false, 0);
                            }
                            else
                            {
                                option = new LingerOption(true, lingerTime);
                            }
                        }
                        else
                        {
                            // Disabling uses a zero-second linger, which makes Close reset the
                            // connection.
                            option = new LingerOption(true, 0);
                        }
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, option);
                    }
                    catch (Exception) { }
                }
                // Stored even when setting the option failed, since errors are swallowed above.
                linger = enabled;
            }
        }


        /*------------*/
        /* Linger     */
        /*------------*/
        public bool GetLinger()
        {
            lock (SyncLock)
            {
                return linger;
            }
        }


        /*----------------*/
        /* LingerTime set */
        /*----------------*/
        public void SetLingerTime(int time)
        {
            // Written without the lock. SetLinger is then called with the current flag, so a
            // connected socket picks up the new time immediately.
            lingerTime = time;
            // Cause the linger option to be set.
            SetLinger(linger);
        }


        /*------------*/
        /* LingerTime */
        /*------------*/
        public int GetLingerTime()
        {
            lock (SyncLock)
            {
                return lingerTime;
            }
        }



        /*------------*/
        /* KeepAlive set */
        /*------------*/
        public void ApplyKeepAlive(bool enabled)
        {
            lock (SyncLock)
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        // Custom timing is used only when enabling and at least one of the two
                        // timings is positive; otherwise the plain on/off option is used.
                        if (enabled && (keepAliveTime > 0 || keepAliveInterval > 0))
                        {
                            // Enable KeepAlive with special settings.
                            Byte[] arr = new Byte[12];
                            // The 12-byte buffer holds three UInt32 values at offsets 0, 4 and 8:
                            // on/off, idle time in ms and interval in ms. The first is always 1 in
                            // this branch because it requires enabled.
                            BitConverter.GetBytes((UInt32)(enabled ? 1 : 0)).CopyTo(arr, 0);
                            // For example, keepAliveTime 30000 and keepAliveInterval 0 write 1,
                            // 30000 and 1000.
                            BitConverter.GetBytes((UInt32)(keepAliveTime > 0 ? keepAliveTime : 7200000)).CopyTo(arr, 4);
                            BitConverter.GetBytes((UInt32)(keepAliveInterval > 0 ? keepAliveInterval : 1000)).CopyTo(arr, 8);
                            socket.IOControl(IOControlCode.KeepAliveValues, arr, null);
                        }
                        else
                        {
                            // Used when disabling, or when enabling with neither timing set.
                            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, enabled ? 1 : 0);
                        }
                    }
                    catch (Exception) { }
                }
                // Stored even when applying failed; ApplySocketOptions reapplies it at the next
                // connect.
                keepAlive = enabled;
            }
        }


        /*------------*/
        /* KeepAlive  */
        /*------------*/
        public bool GetKeepAlive()
        {
            lock (SyncLock)
            {
                return keepAlive;
            }
        }


        /*------------------------*/
        /* KeepAliveTime set  */
        /*------------------------*/
        public void SetKeepAliveTime(int time)
        {
            lock (SyncLock)
            {
                keepAliveTime = time;
                // Keepalive stays on if any timing is positive or it was already on. For example,
                // with keepAlive false and the interval at 0, SetKeepAliveTime(0) applies false.
                // The nested lock in ApplyKeepAlive is re-entered by the same thread.
                ApplyKeepAlive(time > 0 || keepAliveInterval > 0 || keepAlive);
            }
        }


        /*------------------------*/
        /* KeepAliveTime  */
        /*------------------------*/
        public int GetKeepAliveTime()
        {
            lock (SyncLock)
            {
                return keepAliveTime;
            }
        }



        /*------------------------*/
        /* KeepAliveInterval set  */
        /*------------------------*/
        public void SetKeepAliveInterval(int interval)
        {
            lock (SyncLock)
            {
                keepAliveInterval = interval;
                // Same rule as SetKeepAliveTime, with the new interval taking part in the check.
                ApplyKeepAlive(keepAliveTime > 0 || interval > 0 || keepAlive);
            }
        }


        /*------------------------*/
        /* KeepAliveInterval  */
        /*------------------------*/
        public int GetKeepAliveInterval()
        {
            lock (SyncLock)
            {
                return keepAliveInterval;
            }
        }


        /*------------*/
        /* Debug set  */
        /*------------*/
        public void SetDebug(bool enabled)
        {
            lock (SyncLock)
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        // Sets the option at TCP level with a bool; errors are ignored and the
                        // flag is still stored.
                        socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, enabled);
                    }
                    catch (Exception) { }
                }
                debug = enabled;
            }
        }


        /*------------*/
        /* Debug      */
        /*------------*/
        public bool GetDebug()
        {
            lock (SyncLock)
            {
                return debug;
            }
        }


        /*-------------------------*/
        /* UseBlockingCalls set    */
        /*-------------------------*/
        public void SetBlocking(bool enabled)
        {
            lock (SyncLock)
            {
                // The live socket is changed only in the connected state, while blockingMode is
                // what ApplySocketOptions uses at connect.
                if (IsConnectedState()) socket.Blocking = enabled;
                blockingMode = enabled;
            }
        }


        /*-------------------------*/
        /* UseBlockingCalls        */
        /*-------------------------*/
        public bool GetBlocking()
        {
            lock (SyncLock)
            {
                // A live socket's actual mode is reported over the stored flag.
                if (socket != null) return socket.Blocking;
                return blockingMode;
            }
        }


        public bool IsConnected()
        {
            return GetCharsetModeValue();
        }



        /// <summary>
        /// Posts at most one receive per call, and only while dataAvailable is set. The result is
        /// handled in OnReceiveCompleted, either through the Completed event or on a new thread
        /// when ReceiveAsync finishes synchronously.
        /// </summary>
        public override void OnReadable()
        {
            // OnReadable and OnDisconnect both clear this flag, so repeated calls return here
            // until something sets it again; ComplettorleLix and the filter path below set it.
            if (!dataAvailable) return;

            int count = IsWindowsPlatform();
            // A count of zero or less posts nothing and leaves dataAvailable set.
            if (count > 0)
            {
                dataAvailable = false;
                // By default the receive writes straight into the ring buffer at writePosition.
                Byte[] buffer = ringBuffer;
                int offset = writePosition;
                if (filter != null)
                {
                    if (filter.HasPendingInput())
                    {
                        // TLS has been established.
                        int len = filter.ReadBufferedInput(buffer, offset, count);
                        // Filter output already waiting is delivered without a socket read: it is
                        // passed to channel.SendRange and writePosition is moved with AdvanceRing.
                        // dataAvailable is then set again so that the next call can read more.
                        channel.SendRange(1, buffer, offset, len);
                        writePosition = AdvanceRing(writePosition, len);
                        dataAvailable = true;
                        Flush();
                        return;
                    }
                    // The TLS has not been established. We must use our own buffer of the same length to receive the
                    // decrypted data.
                    buffer = filterBuffer;
                    offset = 0;
                    count = filterBuffer.Length;
                }

                try
                {
                    // Passing the socket as the token reuses receiveArgs for the same socket and
                    // replaces it after a reconnect.
                    PrepareReceiveArgs(socket);
                    ReceiveCallback callback = new ReceiveCallback();
                    callback.Owner = this;
                    callback.ReceiveArgs = receiveArgs;
                    callback.ReceiveArgs.SetBuffer(buffer, offset, count);
                    // ReceiveAsync returns false when it completed synchronously, and then the
                    // Completed event is not raised. A new thread runs the completion handler
                    // instead.
                    if (!socket.ReceiveAsync(callback.ReceiveArgs))
                    {
                        (new Thread(callback.RunReceive)).Start();
                    }
                }
                catch (Exception err)
                {
                    // Errors from posting the receive are reported first. If a connect is pending
                    // and the socket counts as connected, only clearPending is set; otherwise the
                    // connection is torn down, and errors from that are ignored.
                    ReportError(new PgpException(err));
                    try
                    {
                        if (isConnectPending && IsConnected())
                        {
                            clearPending = true;
                        }
                        else
                        {
                            ConnectOrDisconnect(false, false);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }



        public void SendUrgentData(Byte[] data)
        {
            // Null, empty or not-connected input returns silently without sending.
            if (data == null || data.Length == 0 || !IsConnectedState())
            {
                return;
            }
            try
            {
                // The OutOfBand flag sends the bytes as TCP urgent data.
                socket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
            }
            catch (Exception err)
            {
                string msg = "Error sending TCP urgent data: " + err.Message;
                // A failure to send is rethrown as code 0 with the socket's message.
                throw new PgpException(0, msg);
            }
        }

        // Block determines if the sending operation should block in a loop or if it should
        // return immediately.
        public override void OnWrite(Byte[] buffer, int offset, int count, int flags, bool block)
        {
            // messageTag counts the bytes sent during this call and starts from zero each time.
            messageTag = 0;
            try
            {
                // isClosing and workerThread mark this thread as an active sender; OnDisconnect
                // uses them to decide whether to wait. The finally block resets both on every
                // exit.
                isClosing = true;
                workerThread = DictionaryHelper.CurrentThread();

                // The socket is captured once so every iteration can detect whether the connection
                // was replaced.
                Socket current = socket;

                // Loops until every byte is sent. In non-blocking mode it stops after the first
                // successful send, even a partial one.
                while (count > 0)
                {
                    object syncLock = SyncLock;
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(syncLock, ref lockTaken);
                        // Waits only in blocking mode, and only while no error is recorded and the
                        // socket is unchanged. Each unsuccessful poll yields through
                        // WaitForTimeout or GetSyncLock.
                        while (lastError == null & block && socket != null && current == socket)
                        {
                            if (socket.Poll(PollInterval, SelectMode.SelectWrite))
                            {
                                break;
                            }

                            if (YieldCount > 0)
                            {
                                channel.WaitForTimeout(YieldCount);
                            }
                            else
                            {
                                ((ExpectSession)channel).GetSyncLock();
                            }
                        }

                        // An error recorded by the receive path aborts the send here.
                        if (lastError != null)
                        {
                            throw lastError;
                        }

                        WaitForIdle();

                        // The captured socket is compared with the current one so a send that
                        // began on one connection cannot continue on a rtorlelixed socket.
                        if (current != socket || socket == null)
                        {
                            throw new PgpException(1117, "Action impossible while not connected.");
                        }
                    }
                    finally
                    {
                        if (lockTaken == true)
                        {
                            Monitor.Exit(syncLock);
                        }
                    }

                    try
                    {
                        // This is guaranteed to be initialized if we're connected.
                        int sent = socket.Send(buffer, offset, count, SocketFlags.None);

                        channel.OnDataReceived(sent);
                        // A flags value of 1 suppresses NotifyMessage for this chunk.
                        if (flags != 1)
                        {
                            Byte[] data;
                            // When sent is below the whole array length, a copy of sent bytes from
                            // offset is made. For example, a 100-byte buffer at offset 60 with
                            // sent 40 copies bytes 60 to 99. Otherwise the array itself is passed.
                            if (sent < buffer.Length)
                            {
                                data = StringHelper.CopyRange(buffer, offset, sent);
                            }
                            else
                            {
                                data = buffer;
                            }
                            NotifyMessage(sent, data);
                        }

                        // For example, count 100 with sent 40 leaves offset 40, count 60 and
                        // messageTag 40, and the next iteration sends the rest.
                        messageTag += sent;
                        offset += sent;
                        count -= sent;

                        syncLock = SyncLock;
                        lockTaken = false;
                        try
                        {
                            Monitor.Enter(syncLock, ref lockTaken);
                            // bytesPerWindow is the counter that Connect(reset) reads and
                            // optionally zeroes.
                            lastTick = SystemUtils.GetUnixTimeMillis();
                            bytesPerWindow += sent;
                        }
                        finally
                        {
                            if (lockTaken == true)
                            {
                                Monitor.Exit(syncLock);
                            }
                        }

                        // A non-blocking caller returns after one send, even when count is still
                        // positive.
                        if (!block) break;
                    }
                    catch (Exception exception)
                    {
                        // Starts a SendWaiter thread that polls the same socket until it is
                        // writable and then sets operationInProgress.
                        if (exception is SocketException && PgpException.GetExceptionCode(exception) == 10035)
                        {
                            // WOULDBLOCK
                            syncLock = SyncLock;
                            lockTaken = false;
                            try
                            {
                                Monitor.Enter(syncLock, ref lockTaken);

                                // Prevent a deadlock situation. Has to be done manually because we come in outside the regular data
                                // sending procedure.
                                SendWaiter waiter = new SendWaiter();
                                waiter.Owner = this;
                                waiter.Context = new AsyncContext(socket, block);
                                (new Thread(waiter.RunWait)).Start();
                                // A non-blocking caller is notified and gets code 135. The waiter
                                // started above later calls NotifyConnected when the socket
                                // becomes writable, because its context is non-blocking.
                                if (!block)
                                {
                                    NotifyWouldBlock();
                                    throw new PgpException(135, "Operation would block.");
                                }

                                // A blocking caller waits for the waiter to set
                                // operationInProgress, consumes it by setting it back to false,
                                // and then loops to retry the send.
                                while (!operationInProgress)
                                {
                                    try
                                    {
                                        ((ExpectSession)channel).GetSyncLock();
                                    }
                                    catch (Exception err)
                                    {
                                        // If waiting fails, the waiter is switched to non-blocking
                                        // behaviour, so it calls NotifyConnected once writable
                                        // instead of leaving the signal for this thread.
                                        waiter.Context.Blocking = false;
                                        throw err;
                                    }
                                }
                                operationInProgress = false;
                            }
                            finally
                            {
                                if (lockTaken == true)
                                {
                                    Monitor.Exit(syncLock);
                                }
                            }
                        }
                        else
                        {
                            // Any other error tears the connection down if it is still connected
                            // and reports it closed with the same error, then rethrows it.
                            // isClosing is cleared first so that OnDisconnect does not wait on
                            // this sender.
                            PgpException err = new PgpException(exception);
                            syncLock = SyncLock;
                            lockTaken = false;
                            try
                            {
                                Monitor.Enter(syncLock, ref lockTaken);
                                isClosing = false;
                                if (socket != null && socket.Connected)
                                {
                                    OnDisconnect();
                                    NotifyClosed(err);
                                }
                            }
                            finally
                            {
                                if (lockTaken == true)
                                {
                                    Monitor.Exit(syncLock);
                                }
                            }
                            throw err;
                        }
                    }
                }
                // Set after the loop finishes so that later waits on operationInProgress see the
                // socket as writable.
                operationInProgress = true;
            }
            finally
            {
                isClosing = false;
                workerThread = null;
            }
        }


        /**
         * Acquires the bytes transferred by the transport layer (Total - TCP/IP - WinSock2).
         */
        public long Connect(bool reset)
        {
            // Without reset this only reads the counter; with reset it returns the value and
            // zeroes it. For example, 500 returns 500 and leaves 0. It takes no lock, unlike
            // OnWrite's update.
            if (!reset)
            {
                return bytesPerWindow;
            }

            long result = bytesPerWindow;
            bytesPerWindow = 0;
            return result;
        }



        /**
         * Acquires the bytes transferred by the application layer.
         */
        public long SetFlagBit(bool reset)
        {
            // Same read-or-reset pattern as Connect, applied to totalBytesRead.
            if (!reset)
            {
                return totalBytesRead;
            }

            long result = totalBytesRead;
            totalBytesRead = 0;
            return result;
        }



        protected override void BeginConnect()
        {
            ((SecurityProvider)channel).LastError = null;
            // The ring positions and state are reset so the new connection starts with an empty
            // buffer.
            readStart = scanPosition = writePosition = 0;
            state = 0;
            // The message depends on whether the channel uses a firewall HTTP proxy, but both
            // cases throw code 102.
            if (remoteAddress == null)
            {
                if (channel.IsFirewallHttpProxy())
                {
                    throw new PgpException(102, "The FirewallHost address is invalid.");
                }
                else
                {
                    throw new PgpException(102, "The RemoteHost address is invalid.");
                }
            }
            if (localAddress == null)
            {
                // With no local address, the wildcard of the preferred family is used.
                localAddress = useIPv6 ? IPAddress.IPv6Any : IPAddress.Any;
            }

            // These lines force the local socket to always be the same kind as the remote.
            if (localAddress == IPAddress.IPv6Any && !useIPv6)
            {
                localAddress = IPAddress.Any;
            }
            else if (localAddress == IPAddress.Any && useIPv6)
            {
                localAddress = IPAddress.IPv6Any;
            }

            if (pendingSocket != null)
            {
                // A socket handed over by an accept is adopted instead of creating a new one.
                socket = pendingSocket;
                pendingSocket = null;
            }
            else
            {
                // InterNetwork = IPv4    InterNetworkV6 = IPv6
                socket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                GetPaused();
            }

            // An unconnected socket is bound and connected on a background thread, so BeginConnect
            // returns at once. An already connected socket goes straight to ComplettorleLix on
            // this thread.
            if (!socket.Connected)
            {
                (new Thread(StartConnect)).Start();
                return;
            }
            ComplettorleLix(socket);
        }



        private void ConnectWorker(object token)
        {
            // A worker whose socket was replaced before it ran returns immediately. isSettingUp is
            // set under the lock so that OnDisconnect sees it consistently.
            lock (SyncLock) { if (token != socket) return; isSettingUp = true; }
            // Setup the socket in a background thread using synchronous operations.
            // This allows the background thread to block without preventing the
            // main thread from returning normally.
            try
            {
                if (!socket.Connected)
                {
                    // Scan for an open port starting at about 512 until 1000.
                    if (localPort == 0 && GetReadBlocked())
                    {
                        bool bound = false;
                        // The start port is 512 plus the current millisecond count modulo 300, so
                        // it falls between 512 and 811. For example, a clock ending in 1234 gives
                        // 34, so ports 546 to 999 are tried, with channel.OnDataReceived(0) called
                        // after each failed bind.
                        for (int port = 512 + (int)(SystemUtils.GetUnixTimeMillis()%300); !bound && port < 1000; port++)
                        {
                            try
                            {
                                socket.Bind(new IPEndPoint(localAddress, port));
                                bound = true;
                            }
                            catch (SocketException)
                            {
                                channel.OnDataReceived(0);
                            }
                        }
                        if (!bound)
                        {
                            // When no port up to 999 could be bound, code 5001 is recorded and the
                            // connect below is skipped.
                            lastError = new PgpException(5001, "All addresses are in use at this moment.");
                        }
                    }
                    else
                    {
                        try
                        {
                            socket.Bind(new IPEndPoint(localAddress, localPort));
                        }
                        catch (Exception ex)
                        {
                            // A bind failure is ignored only when
                            // SecurityProvider.IsPlatformSecurityEnabled() is true and no local
                            // port was requested; the connect then proceeds without an explicit
                            // bind.
                            if (!SecurityProvider.IsPlatformSecurityEnabled() || localPort != 0)
                            {
                                if (localPort == 0)
                                {
                                    lastError = new PgpException(ex, 5001, "Could not bind to LocalAddress (" + localAddress + "). Error: " + ex.Message);
                                }
                                else
                                {
                                    lastError = new PgpException(ex, 5001, "Could not bind to LocalAddress or LocalPort (" + localAddress + ":" + localPort + "). Error: " + ex.Message);
                                }
                            }
                        }
                    }

                    // Connect is attempted only when binding succeeded; otherwise ComplettorleLix
                    // sees an unconnected socket and reports lastError.
                    if (lastError == null)
                    {
                        try
                        {
                            // A blocking connect on this background thread; any failure, including
                            // an out-of-range port, becomes code 700.
                            socket.Connect(new IPEndPoint(remoteAddress, remotePort));
                        }
                        catch (Exception ex)
                        {
                            lastError = new PgpException(ex, 700, "Connection failed: " + ex.Message);
                        }
                    }
                }

                // userBuffer is sized to the ring when the channel asks for reduced memory
                // allocation, and set to null otherwise.
                userBuffer = channel.ReduceMemoryAllocation ? new Byte[ringBuffer.Length] : null;
                // Called on both success and failure; ComplettorleLix checks socket.Connected to
                // decide which path to take.
                ComplettorleLix(socket);
            }
            catch
            {
                // Nothing to do. Object was probably disposed or the user closed prematurely.
            }
        }


        /// <summary>
        /// Each option is tried on its own. When setting one fails, the socket's actual value is
        /// read back into the field so the getters reflect the socket.
        /// </summary>
        private void ApplySocketOptions()
        {
            // Blocking mode is applied first and without a catch, so a failure here reaches
            // ComplettorleLix's outer catch.
            socket.Blocking = blockingMode;
            try { socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debug ? 1 : 0); }
            catch
            {
                try { debug = ((int)socket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug)) == 1; }
                catch { }
            }
            try { ApplyKeepAlive(keepAlive); }
            catch
            {
                try { keepAlive = ((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive)) == 1; }
                catch { }
            }
            // The 2048 threshold matches the setters; smaller stored sizes leave the socket's
            // default in place.
            try { if (receiveBufferSize > 2048) socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize); }
            catch
            {
                try { receiveBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer); }
                catch { }
            }
            try { if (sendBufferSize > 2048) socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize); }
            catch
            {
                try { sendBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer); }
                catch { }
            }
            // Same mapping as SetLinger: linger with time 0 turns lingering off, and no linger
            // gives an abortive close.
            LingerOption option = null;
            try
            {
                if (linger)
                {
                    if (lingerTime == 0)
                    {
                        option = new LingerOption(false, 0);
                    }
                    else
                    {
                        option = new LingerOption(true, lingerTime);
                    }
                }
                else
                {
                    option = new LingerOption(true, 0);
                }
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, option);
            }
            catch { }
        }

        protected override void OnDisconnect()
        {
            // Releases the socket resources.
            dataAvailable = autoProcess = false;

            // Later calls with a null socket only reset the ring positions and state.
            if (socket != null)
            {
                // The graceful shutdown steps run unless setup is still in progress on an
                // unconnected socket; in that case only Close runs.
                if (!isSettingUp || socket.Connected)
                {
                    // Disable receiving.
                    try
                    {
                        socket.Shutdown(SocketShutdown.Receive);
                    }
                    catch (Exception err)
                    {
                        ReportError(new PgpException(err));
                    }

                    // Complete receiving.
                    while (isClosing && state != 0 && state != BufferedSocketBase.StateClosing)
                    {
                        // The wait above lasts while a send is active and state is neither 0 nor
                        // StateClosing. The sending thread itself breaks out, because OnWrite
                        // calls OnDisconnect from within its own send.
                        if (workerThread == DictionaryHelper.CurrentThread())
                            break;
                        ((ExpectSession)channel).GetSyncLock();
                    }

                    // Disable Sending.
                    try
                    {
                        // Sending is shut down only after the receive side and the wait above.
                        socket.Shutdown(SocketShutdown.Send);
                    }
                    catch (Exception err)
                    {
                        ReportError(new PgpException(err));
                    }
                }

                try
                {
                    socket.Close();
                }
                catch (Exception err)
                {
                    ReportError(new PgpException(err));
                }
                // Clearing the field makes pending workers, receive completions and send waiters
                // see a token mismatch and stop.
                socket = null;
            }
            // The ring positions and state are reset even when there was no socket, matching
            // BeginConnect's starting state.
            readStart = scanPosition = writePosition = 0;
            state = 0;
        }



        private void ResolveLocalHost(object token)
        {
            lock (SyncLock)
            {
                // A resolver for an older or abandoned request returns without writing.
                if (token != localResolveToken) return;
                try
                {
                    // The asynchronous lookup is polled with WaitForTimeout(1) while SyncLock is
                    // held.
                    Task<IPHostEntry> lookup = Dns.GetHostEntryAsync(localHost);
                    while (!lookup.IsCompleted)
                    {
                        channel.WaitForTimeout(1);
                    }
                    IPHostEntry entry = lookup.Result; // Throws Exception, caught below.
                    // The first address is the fallback, and the loop then prefers the wanted
                    // family. For example, with results [IPv6, IPv4] and useIPv6 false, the IPv4
                    // address is picked. An empty list throws, and the catch records it as
                    // LastError.
                    localAddress = entry.AddressList[0];
                    for (int i = 0; i < entry.AddressList.Length; i++)
                    {
                        if ((int)entry.AddressList[i].AddressFamily == (useIPv6 ? 23 : 2)) // InterNetworkV6 : InterNetwork
                        {
                            localAddress = entry.AddressList[i];
                            break;
                        }
                    }
                }
                catch (Exception ex) { ((SecurityProvider)channel).LastError = new PgpException(ex); }
                // Clearing the token stops any further resolver for this request from writing.
                localResolveToken = null;
                DictionaryHelper.Commit(SyncLock);
            }
        }



        private void ResolveRemoteHost(object token)
        {
            lock (SyncLock)
            {
                if (token != remoteResolveToken) return;
                try
                {
                    // Unlike the local lookup, this one is synchronous.
                    IPHostEntry entry = Dns.GetHostEntry(remoteHost);

                    // Same pick as ResolveLocalHost: the first address unless one of the preferred
                    // family exists.
                    remoteAddress = entry.AddressList[0];
                    for (int i = 0; i < entry.AddressList.Length; i++)
                    {
                        if ((int)entry.AddressList[i].AddressFamily == (useIPv6 ? 23 : 2)) // InterNetworkV6 : InterNetwork
                        {
                            remoteAddress = entry.AddressList[i];
                            break;
                        }
                    }

                    // In dual mode the chosen remote address decides the family, and a local
                    // address of the other family is dropped.
                    if (ipVersion == 2) // IPVersion.DualMode
                    {
                        useIPv6 = remoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
                        if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
                        {
                            localAddress = null;
                        }
                    }
                }
                catch (Exception ex) { ((SecurityProvider)channel).LastError = new PgpException(ex); }
                // The token is not cleared here; SetRemoteHost clears it in its finally block.
                DictionaryHelper.Commit(SyncLock);
            }
        }

        private void PrepareReceiveArgs(object token)
        {
            // Dispose the SAEA and cease listening if the socket is different.
            if (receiveArgs != null)
            {
                // The same socket keeps its existing args, so repeated receives do not allocate.
                if (receiveArgs.UserToken == token)
                    return;
                // The handler is detached before disposal, so the old instance no longer calls
                // OnReceiveCompleted.
                receiveArgs.Completed -= OnReceiveCompleted;
                receiveArgs.Dispose();
                receiveArgs = null;
            }

            // Do not continue if there is nothing new to listen to.
            if (token == null) return;
            {
                // The new args carry the socket as UserToken, which OnReceiveCompleted compares
                // against the current socket.
                receiveArgs = new SocketAsyncEventArgs();
                receiveArgs.SocketFlags = SocketFlags.None;
                receiveArgs.Completed += OnReceiveCompleted;
                receiveArgs.UserToken = token;
            }
        }

        private void OnReceiveCompleted(object sender, SocketAsyncEventArgs args)
        {
            lock (SyncLock)
            {
                // Completions from a previous socket can still arrive after rtorlelixing; they are
                // dropped so they cannot corrupt the current ring buffer state.
                if (args.UserToken != socket) return;
                // BytesTransferred is passed on even when an error was recorded; zero means the
                // peer closed or the receive failed.
                int transferred = args.BytesTransferred;
                SocketException exception = null;

                // Errors are examined only when GetKeepAlive2() returns true; otherwise the
                // transfer is handled without recording one.
                if (args.SocketError != SocketError.Success && GetKeepAlive2())
                {
                    exception = new SocketException((int)args.SocketError);
                    /* Ignore errors after the connection has closed */
                    switch (args.SocketError)
                    {
                        // Abort and reset errors are dropped unless a send is active (isClosing
                        // set). Any other socket error is always recorded.
                        case SocketError.OperationAborted:
                        case SocketError.NetworkReset:
                        case SocketError.ConnectionAborted:
                        case SocketError.ConnectionReset:
                            if (!isClosing)
                            {
                                exception = null;
                            }
                            break;
                    }
                    // A recorded error is rethrown by the next OnWrite.
                    if (exception != null) lastError = new PgpException(exception);
                }

                IntToString(transferred); // Continue to handle the transfer.
            }
        }

        /// <summary>
        /// Runs on the SendWaiter thread started by OnWrite after a would-block result, and polls
        /// until the socket it was given becomes writable.
        /// </summary>
        private void WaitForWritable(object arg)
        {
            AsyncContext context = (AsyncContext)arg;
            object target = context.Socket;
            lock (SyncLock)
            {
                while (!operationInProgress)
                {
                    // The wait stops quietly if the connection was closed or replaced.
                    if (socket == null || target != socket)
                    {
                        return;
                    }

                    try
                    {
                        // Socket.Poll takes microseconds, so each check waits up to 1 ms before
                        // DictionaryHelper.Wait is called with 10.
                        operationInProgress = socket.Poll(1000, SelectMode.SelectWrite);
                        DictionaryHelper.Wait(SyncLock, 10);
                        if (!context.Blocking) channel.WaitForTimeout(1);
                    }
                    catch (Exception) { /** Normal case. target should no longer be the correct socket. */ }
                }
                // When the socket was replaced after the loop ended, operationInProgress is not
                // set again.
                if (target != socket) return;
                operationInProgress = true;
                // A non-blocking context means the caller already returned, so it is told through
                // NotifyConnected rather than through the blocking wait in OnWrite.
                if (!context.Blocking)
                {
                    NotifyConnected();
                }
                DictionaryHelper.Commit(SyncLock);
            }
        }
        /// <summary>
        /// Completes a connect attempt in both outcomes, using socket.Connected to choose the path.
        /// The token makes sure an old attempt does not flush the current connection.
        /// </summary>
        private void ComplettorleLix(object token)
        {
            try
            {
                lock (SyncLock)
                {
                    // Cleared before anything else so that OnDisconnect, if called from the steps
                    // below, runs its full shutdown.
                    isSettingUp = false;
                    if (socket != null && socket.Connected)
                    {
                        ApplySocketOptions();
                        // State 1 marks the connection open, and dataAvailable lets the first
                        // OnReadable post a receive.
                        state = 1; // Open
                        operationInProgress = dataAvailable = true;
                        try
                        {
                            IsReady();
                        }
                        catch (PgpException err)
                        {
                            // Error 303 with a record file path that is set but does not exist
                            // closes the connection and reports the error, then returns without
                            // flushing. Other errors from IsReady are reported and the flush still
                            // happens.
                            if (err.GetErrorCode() == 303 && ((ExpectSession)channel).GetRecordFile().Length > 0 && !System.IO.File.Exists(((ExpectSession)channel).GetRecordFile()))
                            {
                                // We can't handle this locally. It's up to the user to fix the path.
                                // The file was explicitly provided but cannot be used.
                                // Close the socket and pass the exception up to the user.
                                try { IsLegacyPlatformSecurity(); } catch (Exception) { }
                                OnError(err);
                                return;
                            }
                            OnError(err);
                        }

                        // IsReady may run user code that disconnects or rtorlelixs; if the socket
                        // changed meanwhile, this completion belongs to an old connection and must
                        // not flush.
                        if (token != socket) return;
                        Flush();
                    }
                    else
                    {
                        // On failure the error saved by ConnectWorker is reported and cleared, so
                        // the next attempt starts without it.
                        IsLegacyPlatformSecurity();
                        OnError(lastError);
                        lastError = null;
                    }
                    // DictionaryHelper.Commit is called with SyncLock at the end of both paths.
                    DictionaryHelper.Commit(SyncLock);
                }
            }
            catch { }
        }

        private void StartResolveRemote()
        {
            // Thread entry point; it reads the token when it starts running, not when the thread
            // was created.
            ResolveRemoteHost(remoteResolveToken);
        }

        private void StartResolveLocal()
        {
            ResolveLocalHost(localResolveToken);
        }

        private void StartConnect()
        {
            // Passes whatever socket is current when the thread runs, and ConnectWorker checks
            // that against the field under the lock.
            ConnectWorker(socket);
        }

        /// <summary>
        /// Carries the socket and blocking mode from OnWrite to WaitForWritable; OnWrite may clear
        /// Blocking while the waiter is still running.
        /// </summary>
        private sealed class AsyncContext
        {
            public object Socket;
            public bool Blocking;
            public AsyncContext(object socket, bool blocking)
            {
                Socket = socket;
                Blocking = blocking;
            }
        }

        /// <summary>
        /// Used only when ReceiveAsync finishes synchronously, so that the completion still runs on
        /// a separate thread.
        /// </summary>
        private sealed class ReceiveCallback
        {
            public TcpSocketClient Owner;
            public SocketAsyncEventArgs ReceiveArgs;

            internal void RunReceive()
            {
                Owner.OnReceiveCompleted(Owner, ReceiveArgs);
            }
        }

        /// <summary>
        /// Thread entry for WaitForWritable, started by OnWrite after a would-block send error.
        /// </summary>
        private sealed class SendWaiter
        {
            public AsyncContext Context;
            public TcpSocketClient Owner;

            internal void RunWait()
            {
                Owner.WaitForWritable(Context);
            }
        }
    }
}
