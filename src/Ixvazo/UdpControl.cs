/*
 * Wraps a datagram socket (UDP by default; subclasses can override the family, socket type and
 * protocol) behind a property-style control. Settings are kept in fields while inactive and, where
 * possible, pushed onto the live socket when set while active; ApplyConfigProperty exposes the
 * same settings by name. SetActive(true) runs OpenSocket, which resolves and binds the local
 * endpoint, applies options, optionally connects, and arms an asynchronous receive whose
 * completion handler delivers each datagram to OnDataReceived and then re-arms itself. Sends go
 * through SendBytes, which gates on the writable flag and hands would-block recovery to a
 * background poll. Shared state is guarded by SyncLock, and completions or waiters tied to a
 * replaced socket are ignored.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading.Tasks;

namespace Ixvazo
{
	class UdpControl : ExpectSession
	{
		/// <summary>
		/// Error codes passed to PgpException by the state and argument checks in this class.
		/// </summary>
		public	const int ErrorNotActive = 109;
		public	const int ErrorLocalHostChange = 107;
		public	const int ErrorInvalidState = 307;
		public	const int ErrorInvalidRemotePort = 116;
		public	const int ErrorPropertyChangeWhileActive = 117;
		public	const int ErrorAlreadyActive = 104;
		public	const int ErrorLocalPortChange = 106;
		public	const int ErrorMaxPacketSizeChange = 112;
		public	const int ErrorLinkLocalNotFound = 118;
		public	const int ErrorInvalidArgument = 308;
		public	const int ErrorWouldBlock = 135;
		public	const int ErrorRemotePortChange = 100;
		public	const int ErrorRemoteHostChange = 101;
		public	const int ErrorInvalidRemoteHost = 102;
		private int remotePort;
		private int localPort;
		private bool active;
		private bool connectToRemote;
		private bool dontRoute;
		protected bool useIPv6;
		/// <summary>
		/// 0 or 1 mirror a plain boolean UseIPv6 setting; 2, set by the UseIPv6 value "2", lets
		/// SetLocalHost and SetRemoteHost switch useIPv6 to match the family of a literal address
		/// they parse.
		/// </summary>
		protected int ipVersionSetting;
		/// <summary>
		/// False while a send is in progress, after a would-block until WaitUntilWritable sees the
		/// socket writable, and whenever CloseSocket has run; SendBytes refuses to send while it is
		/// false.
		/// </summary>
		private bool writable;
		protected int timeToLive;
		private bool shareLocalPort;
		protected bool dontFragment;
		protected int qosFlags;
		protected short qosTrafficType;
		protected int extraOption;
		protected int flagsValue;
		protected bool acceptConnections;
		/// <summary>
		/// Reused across receives on one socket; its UserToken records which socket it belongs to,
		/// see EnsureReceiveArgs.
		/// </summary>
		private System.Net.Sockets.SocketAsyncEventArgs receiveArgs;
		/// <summary>
		/// Incremented by every SetLocalHost and SetRemoteHost call and zeroed by ResetFields.
		/// </summary>
		private int hostChangeCount;
		protected System.Net.Sockets.Socket socket;
		protected System.Net.IPAddress localAddress;
		protected System.Net.EndPoint localEndPoint;
		protected System.Net.IPAddress remoteAddress;
		protected System.Net.EndPoint remoteEndPoint;
		/// <summary>
		/// Set to a wildcard endpoint before each receive by StartReceive and cleared by
		/// OpenSocket; GetRemoteHost prefers it over remoteHost when it is non-null.
		/// </summary>
		protected System.Net.EndPoint lastSenderEndPoint;
		private System.Net.IPAddress destinationAddress;
		private bool captureIPPacketInfo;
		/// <summary>
		/// Size of each receive; OpenSocket reallocates receiveBuffer to this size, and
		/// SetMaxPacketSize only accepts changes while inactive.
		/// </summary>
		private int maxPacketSize = 4096;
		private byte[] receiveBuffer = new byte[4096];
		private string remoteHost = "";
		private string remoteHostOriginal = "";
		private string localHost = "";
		/// <summary>
		/// 65536 when PlatformInfo.GetVersion() is below 6, otherwise 0; ApplySocketOptions only
		/// applies values above 2048, so 0 leaves the operating system default in place.
		/// </summary>
		private int inBufferSize = (PlatformInfo.GetVersion() < 6) ? 65536 : 0;
		private int outBufferSize = (PlatformInfo.GetVersion() < 6) ? 65536 : 0;
		private bool receiveEnabled = true;
		protected System.IntPtr handleValue = System.IntPtr.Zero;
		protected int logLevel = 1;
		/// <summary>
		/// Unknown is numerically -1, which GetAddressFamily treats as no explicit family and then
		/// falls back to useIPv6.
		/// </summary>
		private System.Net.Sockets.AddressFamily addressFamily = System.Net.Sockets.AddressFamily.Unknown;
		internal UdpControl(object t) : base(t) {}
		public virtual void Reset()
		{
			this.ResetFields();
		}
		/// <summary>
		/// Returns settings to their defaults and drops the socket and endpoint references;
		/// ipVersionSetting, dontFragment, acceptConnections, logLevel and remoteHostOriginal are
		/// not touched here.
		/// </summary>
		protected internal virtual void ResetFields()
		{
			maxPacketSize = 4096;
			receiveBuffer = new byte[4096];
			remoteHost = "";
			remotePort = 0;
			localHost = "";
			this.localPort = 0;
			active = false;
			this.connectToRemote = false;
			inBufferSize = (PlatformInfo.GetVersion() < 6) ? FlagWide : 0;
			outBufferSize = (PlatformInfo.GetVersion() < 6) ? FlagWide : 0;
			dontRoute = false;
			useIPv6 = false;
			writable = false;
			timeToLive = 0;
			shareLocalPort = false;
			qosFlags = 0;
			qosTrafficType = 0;
			extraOption = 0;
			handleValue = System.IntPtr.Zero;
			flagsValue = 0;
			receiveEnabled = true;
			this.hostChangeCount = 0;
			socket = null;
			localAddress = null;
			localEndPoint = null;
			remoteAddress = null;
			remoteEndPoint = null;
			lastSenderEndPoint = null;
			destinationAddress = null;
			addressFamily = System.Net.Sockets.AddressFamily.Unknown;
			captureIPPacketInfo = false;
		}
		public override void DisposeManaged(bool t)
		{
			base.DisposeManaged(t);
		}
		/// <summary>
		/// Handles one named setting: a property without a value is a read and returns the current
		/// value as text, a property with a value is a write and returns an empty string. Names not
		/// matched here go to the base class. For example MaxPacketSize with value 8192 calls
		/// SetMaxPacketSize(8192) and returns "", while MaxPacketSize with no value returns "4096"
		/// by default.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty t)
		{
			if (t.IsNamed("MaxPacketSize") || t.IsNamed("MaxMessageSize"))
			{
				if (!t.IsValueless())
				{
					SetMaxPacketSize(t.GetIntValue());
					return "";
				}
				return GetMaxPacketSize().ToString() ?? "";
			}
			else if (t.IsNamed("InBufferSize"))
			{
				if (!t.IsValueless())
				{
					SetInBufferSize(t.GetIntValue());
					return "";
				}
				return GetInBufferSize().ToString() ?? "";
			}
			else if (t.IsNamed("OutBufferSize"))
			{
				if (!t.IsValueless())
				{
					SetOutBufferSize(t.GetIntValue());
					return "";
				}
				return GetOutBufferSize().ToString() ?? "";
			}
			else if (t.IsNamed("AbsoluteTimeout"))
			{
				if (!t.IsValueless())
				{
					BoolToBit(t.GetBooleanValue());
					return "";
				}
				return GetAbsoluteTimeout().ToString() ?? "";
			}
			else if (t.IsNamed("TimeToLive"))
			{
				if (t.IsValueless())
				{
					return GetTimeToLive().ToString() ?? "";
				}
				// After the write this branch falls through to the final return of an empty
				// string, as do the other branches that have no return of their own.
				SetTimeToLive(t.GetIntValue());
			}
			else if (t.IsNamed("QOSFlags"))
			{
				if (!t.IsValueless())
				{
					SetQosFlags(t.GetIntValue());
					return "";
				}
				return GetQosFlags().ToString() ?? "";
			}
			else if (t.IsNamed("ShareLocalPort"))
			{
				if (!t.IsValueless()){ SetShareLocalPort(t.GetBooleanValue()); return ""; } return GetShareLocalPort().ToString() ?? "";
			}
			else if (t.IsNamed("SocketHandle"))
			{
				if (!t.IsValueless())
				{
					SetSocket(t.GetRawValue());
					return "";
				}
				return GetSocket()?.ToString() ?? "";
			}
			else if (t.IsNamed("UseIPv6"))
			{	if (t.IsValueless()) { return useIPv6.ToString() ?? ""; }
				// The literal value 2 selects automatic family selection (ipVersionSetting 2) with
				// useIPv6 initially true; any other value is read as a boolean, so "true" gives
				// ipVersionSetting 1 and "false" gives 0.
				if (t.GetRawValue().Trim().Equals(2.ToString() ?? ""))
				{
					useIPv6 = true;
					ipVersionSetting = 2;
				}
				else
				{
					useIPv6 = t.GetBooleanValue();
					ipVersionSetting = useIPv6 ? 1 : 0;
				}
			}
			else if (t.IsNamed("QOSTrafficType"))
			{
				if (t.IsValueless())
				{
					return qosTrafficType.ToString() ?? "";
				}
				// Known names map to codes 0 to 5 in the order listed and anything else is parsed
				// as a number, so "Voice" and "4" store the same value.
				if (StringHelper.EqualsIgnoreCase(t.GetRawValue(), "BestEffort"))
				{
					qosTrafficType = 0;
				}
				else if (StringHelper.EqualsIgnoreCase(t.GetRawValue(), "Background"))
				{
					qosTrafficType = 1;
				}
				else if (StringHelper.EqualsIgnoreCase(t.GetRawValue(), "ExcellentEffort"))
				{
					qosTrafficType = 2;
				}
				else if (StringHelper.EqualsIgnoreCase(t.GetRawValue(), "AudioVideo"))
				{
					qosTrafficType = 3;
				}
				else if (StringHelper.EqualsIgnoreCase(t.GetRawValue(), "Voice"))
				{
					qosTrafficType = 4;
				}
				else if (StringHelper.EqualsIgnoreCase(t.GetRawValue(), "Control"))
				{
					qosTrafficType = 5;
				}
				else
				{
					qosTrafficType = (short)t.GetIntValue();
				}
			}
			else if (t.IsNamed("CaptureIPPacketInfo"))
			{
				if (t.IsValueless()) { if (!captureIPPacketInfo) { return "False"; } return "True";}
				captureIPPacketInfo = t.GetBooleanValue();
			}
			else if (t.IsNamed("DestinationAddress"))
			{
				// Reports the destination address of the last datagram, which receiveDelegate
				// fills only while CaptureIPPacketInfo is on.
				if (t.IsValueless()) { if (this.destinationAddress != null) { return this.destinationAddress.ToString();}return "";	}
			}
			else if (t.IsNamed(FVx.D))
			{
				if (t.IsValueless()) { return extraOption.ToString() ?? ""; } extraOption = t.GetIntValue();
			}
			else if (t.IsNamed("LocalHost"))
			{
				if (t.IsValueless())
				{	return GetLocalHost();
				}
				SetLocalHost(t.GetRawValue());
			}
			else if (t.IsNamed("LocalPort"))
			{
				if (t.IsValueless()) { return GetLocalPort().ToString() ?? ""; } SetLocalPort(t.GetIntValue());
			}
			else if (t.IsNamed("LogLevel"))
			{
				if (t.IsValueless()) { return GetLogLevel().ToString() ?? ""; } this.SetLogLevel(t.GetIntValue());
			}
			else if (t.IsNamed("AddressFamily"))
			{
				// Reads and writes the raw enum number, so a value such as 23 selects
				// InterNetworkV6 whatever UseIPv6 says.
				if (t.IsValueless()) { return ((int)(this.addressFamily)).ToString() ?? ""; } this.addressFamily = (System.Net.Sockets.AddressFamily) t.GetIntValue();
			}
			else if(t.IsNamed("DontFragment"))
			{
				if (t.IsValueless()) { if (!this.dontFragment) { return "False";} return "True"; } this.dontFragment = t.GetBooleanValue();
			}
			else {
				return base.ApplyConfigProperty(t);
			}
			return "";
		}
		/// <summary>
		/// Adopts a socket supplied from outside, closing the current one first if active. Because
		/// socket is then non-null, the next OpenSocket skips creation and binding and takes both
		/// endpoints from this socket.
		/// </summary>
		internal void SetSocket(object t)
		{
			lock (SyncLock)
			{
				if (active)
				{
					CloseSocket();
				}
				socket = (System.Net.Sockets.Socket)t;
			}
		}
		internal object GetSocket()
		{
			return socket;
		}
		internal void WriteRecordedData(byte[] t)
		{
			this.SendBytes(t, 0, t.Length);
		}
		/// <summary>
		/// While active the live option value refreshes the cached field, with the IPv6 or IP
		/// option level chosen from the socket's family; a failed read leaves the cached value in
		/// place.
		/// </summary>
		internal virtual int GetTimeToLive()
		{
			if (active)
			{
				try
				{
					this.timeToLive = (int)socket.GetSocketOption((this.socket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive);
				}
				catch { }
			}
			return timeToLive;
		}
		internal virtual void SetTimeToLive(int t)
		{
			// Out-of-range input is stored as 255, so 300 and -1 both become 255. A value of 0 is
			// only cached and never pushed to the socket.
			timeToLive = (t >= 0 && t <= 255) ? t : 255;
			if(active && t != 0)
			{
				try
				{
					socket.SetSocketOption((socket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, t);
				}
				catch (Exception except)
				{
					string desc = "Could not set TimetoLive: " + PgpException.GetMessage(except);
					throw new PgpException(700, desc);
				}
			}
		}
		/// <summary>
		/// Same read-through caching as GetTimeToLive, applied to the type-of-service option.
		/// </summary>
		internal int GetQosFlags()
		{
			if (active)
			{
				try
				{	qosFlags = (int)socket.GetSocketOption((socket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService);
				}
				catch { }
			}

			return qosFlags;
		}
		internal void SetQosFlags(int t)
		{
			qosFlags = t;
			if (active)
			{
				try
				{
					socket.SetSocketOption((socket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService, t);
				}
				catch (Exception except)
				{
					string desc = "Could not set QOSFlags: " + PgpException.GetMessage(except);
					throw new PgpException(700, desc);
				}
			}
		}
		/// <summary>
		/// Closes the socket under the lock after the base interrupt, so a pending receive
		/// completion finds a different socket and returns without delivering.
		/// </summary>
		internal override void RaiseInterrupt()
		{
			lock (SyncLock)
			{
				base.RaiseInterrupt();
				CloseSocket();
			}
		}
		/// <summary>
		/// active is assigned only after OpenSocket returns, so a failed open leaves it false, and
		/// OpenSocket's own calls to SetLocalHost pass that method's not-active check. Deactivating
		/// an inactive control only stores false.
		/// </summary>
		public virtual void SetActive(bool t)
		{
			lock (SyncLock)
			{
				if (t)
				{
					if (IsActive())
					{
						string desc = "Control is already Active.";
						throw new PgpException(ErrorAlreadyActive, desc);
					}
					OpenSocket();
				}
				else
				{
					if (IsActive())
					{
						CloseSocket();
					}
				}
				active = t;
			}
		}
		public virtual bool IsActive()
		{
			lock (SyncLock)
			{
				return active;
			}
		}
		/// <summary>
		/// Pushes each cached option onto a freshly bound socket. Every option is tried on its own:
		/// when the socket rejects a value, the cached field is replaced by what the socket
		/// reports, so later getters show the effective setting.
		/// </summary>
		protected virtual void ApplySocketOptions()
		{
			try
			{
				if (inBufferSize > 2048)
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, inBufferSize);
				}
			}
			catch
			{
				try
				{
					inBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
				}
				catch { }
			}
			try
			{
				if (outBufferSize > 2048)
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, outBufferSize);
				}
			}
			catch
			{
				try
				{
					outBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
				}
				catch { }
			}
			try
			{
				if(dontRoute)
				{
					socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.DontRoute, dontRoute);
				}
			}
			catch
			{
				try
				{
					dontRoute = (bool)socket.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.DontRoute);
				}
				catch { }
			}
			try
			{
				socket.SetSocketOption((socket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService, qosFlags);
			}
			catch
			{
				try
				{
					qosFlags = (int)socket.GetSocketOption((useIPv6)?SocketOptionLevel.IPv6:SocketOptionLevel.IP ,SocketOptionName.TypeOfService);
				}
				catch { }
			}
			try
			{
				SetTimeToLive(timeToLive);
			}
			catch
			{
				timeToLive = GetTimeToLive();
			}
			// Broadcast ends up on exactly when the remote address is the broadcast instance and
			// off otherwise; the option is only written when it differs.
			if ((((int)socket.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast)) != 0) != IsBroadcast())
			{
				socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, IsBroadcast() ? 1 : 0);
			}
		}
		protected virtual bool RequiresLinkLocalScope()
		{
			return false;
		}
		/// <summary>
		/// With a scoped remote address, returns the local address whose ScopeId matches, so a
		/// remote fe80::1%4 picks the local address with scope 4. Without a scope it takes the
		/// first local address whose text starts with "f", skipping forms ending in ::1 or
		/// containing ::1% and those starting fe80::5efe. Throws ErrorLinkLocalNotFound when
		/// nothing qualifies.
		/// </summary>
		protected System.Net.IPAddress FindLinkLocalAddress()
		{
			long lli = (remoteAddress == null)? 0L : remoteAddress.ScopeId;
			ArrayList aal = NetworkAddressHelper.GetLocalAddresses(true);
			if (lli > 0)
			{
				for (int i=0; i < aal.Count; i++)
				{
					System.Net.IPAddress ipaddr = (System.Net.IPAddress)aal[i];
					if (lli == ipaddr.ScopeId)
					{
						return ipaddr;
					}
				}
			}
			else
			{
				for (int i=0; i < aal.Count; i++)
				{
					System.Net.IPAddress ipaddr = (System.Net.IPAddress)aal[i];
					string sip = ipaddr.ToString();
					if (sip.StartsWith("f", System.StringComparison.Ordinal) && !sip.EndsWith("::1", System.StringComparison.Ordinal) && sip.IndexOf("::1%", System.StringComparison.Ordinal) <= -1 && !sip.StartsWith("fe80::5efe", System.StringComparison.Ordinal))
					{
						return ipaddr;
					}
				}
			}
			string desc = "Could not find a valid IPv6 link local address.";
			throw new PgpException(ErrorLinkLocalNotFound, desc);
		}
		protected virtual bool AllowsRemoteBinding()
		{
			return true;
		}
		protected bool IsBroadcast()
		{
			return remoteAddress == System.Net.IPAddress.Broadcast;
		}
		/// <summary>
		/// Builds remoteEndPoint lazily from remoteAddress and remotePort; SetRemoteHost and
		/// SetRemotePort null it so the next send or connect rebuilds it, and a missing address or
		/// zero port throws.
		/// </summary>
		protected virtual void ValidateRemoteEndPoint()
		{
			if(remoteEndPoint == null)
			{
				if (remoteAddress == null)
				{
					string desc = "The RemoteHost address is invalid.";
					throw new PgpException(ErrorInvalidRemoteHost, desc);
				}
				else if (remotePort == 0)
				{
					string desc = "RemotePort can't be zero. Please specify a valid service port number.";
					throw new PgpException(ErrorInvalidRemotePort, desc);
				}
				remoteEndPoint = new IPEndPoint(remoteAddress, remotePort);
			}
		}
		/// <summary>
		/// An empty result for IPv6 makes OpenSocket's SetLocalHost call leave localAddress null,
		/// so binding falls back to the IPv6 wildcard or a link-local address.
		/// </summary>
		protected virtual string GetLocalHostName()
		{
			if (useIPv6) { return ""; }
			return System.Net.Dns.GetHostName();
		}
		/// <summary>
		/// Example: with addressFamily left Unknown and useIPv6 true, the result is InterNetworkV6.
		/// </summary>
		protected virtual System.Net.Sockets.AddressFamily GetAddressFamily()
		{
			if (((int)this.addressFamily) >= 0) { return this.addressFamily; }
			if(useIPv6){ return System.Net.Sockets.AddressFamily.InterNetworkV6; }
			return System.Net.Sockets.AddressFamily.InterNetwork;
		}
		protected virtual System.Net.Sockets.SocketType GetSocketType()
		{
			return SocketType.Dgram;
		}
		protected virtual System.Net.Sockets.ProtocolType GetProtocolType()
		{
			return System.Net.Sockets.ProtocolType.Udp;
		}
		/// <summary>
		/// Creates, configures and binds a socket, or adopts one given to SetSocket, then switches
		/// to non-blocking mode and arms the first receive. Any failure closes the socket and is
		/// rethrown wrapped in a PgpException.
		/// </summary>
		protected virtual void OpenSocket()
		{
			try
			{
				if (socket == null)
				{
					socket = new Socket(GetAddressFamily(), GetSocketType(), GetProtocolType());
					if(GetAddressFamily() == System.Net.Sockets.AddressFamily.InterNetworkV6 && GetProtocolType() == System.Net.Sockets.ProtocolType.IcmpV6 && acceptConnections)
					{
						// workaround the ipv6 icmp protocol constant issue
						socket = new Socket(GetAddressFamily(), GetSocketType(), System.Net.Sockets.ProtocolType.IP);
					}
					if(shareLocalPort)
					{
						socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, 1);
					}
					if(dontFragment)
					{
						socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.DontFragment, 1);
					}
					if (acceptConnections)
					{
						socket.SetSocketOption((this.GetAddressFamily() == System.Net.Sockets.AddressFamily.InterNetworkV6) ? System.Net.Sockets.SocketOptionLevel.IPv6 : System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.AcceptConnection, 1);
					}
					// When no local host was given, a loopback remote host binds to the matching
					// loopback address; otherwise the machine's own host name is resolved through
					// SetLocalHost.
					if(localAddress == null && localHost.Length == 0)
					{
						if(remoteHost.Equals("127.0.0.1")|| remoteHost.Equals("localhost"))
						{
							SetLocalHost("127.0.0.1");
						}
						else if(useIPv6 && (remoteHost.Equals("::1") || remoteHost.Equals("0:0:0:0:0:0:0:1")))
						{
							SetLocalHost("::1");
						}
						else
						{
							SetLocalHost(GetLocalHostName());
						}
					}
					// A local host that did not yield an address falls back to the wildcard
					// address, or to a link-local address when the subclass requires scope.
					if(localAddress == null)
					{
						if(useIPv6)
						{
							if(RequiresLinkLocalScope())
							{
								localAddress = FindLinkLocalAddress();
							}
							else
							{
								localAddress = System.Net.IPAddress.IPv6Any;
							}
						}
						else
						{
							localAddress = System.Net.IPAddress.Any;
						}
					}
					localEndPoint = new System.Net.IPEndPoint(localAddress, this.localPort);
					socket.Bind(localEndPoint);
					ApplySocketOptions();
					// The remote endpoint is validated here, so a missing host or zero port fails
					// activation; the socket is connected except on macOS, and sends still go
					// through SendTo with remoteEndPoint either way.
					if (this.connectToRemote)
					{
						ValidateRemoteEndPoint();
						if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
						{
							socket.Connect(remoteEndPoint);
						}
					}
				}
				else
				{
					localEndPoint = (System.Net.IPEndPoint)socket.LocalEndPoint;
					remoteEndPoint = (System.Net.IPEndPoint)socket.RemoteEndPoint;
				}
				socket.Blocking = false;
				lastSenderEndPoint = null;
				// Reallocated here so a MaxPacketSize changed while inactive takes effect on the
				// next activation.
				receiveBuffer = new byte[maxPacketSize];
				StartReceive();
				writable = true;
			}
			catch (Exception except) {
				CloseSocket();
				throw new PgpException(except);
			}
		}
		/// <summary>
		/// Shutdown and close errors are ignored so that socket and writable are always cleared;
		/// pending receive completions then see a different socket and return.
		/// </summary>
		protected virtual void CloseSocket()
		{
			if (socket != null)
			{
				try
				{
					socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
				}
				catch { }
				try
				{
					socket.Close();
				}
				catch { }
			}
			socket = null;
			writable = false;
		}
		internal void SetConnectToRemote(bool t)
		{
			lock (SyncLock)
			{
				if (active)
				{
					string desc = "Cannot change the property while control is Active.";
					throw new PgpException(ErrorPropertyChangeWhileActive, desc);
				}
				this.connectToRemote = t;
			}
		}
		internal bool GetConnectToRemote()
		{
			return this.connectToRemote;
		}
		internal void SetMaxPacketSize(int t)
		{
			lock (SyncLock)
			{
				if (active)
				{
					string desc = "Cannot change the MaxPacketSize while control is Active.";
					throw new PgpException(ErrorMaxPacketSizeChange, desc);
				}
				maxPacketSize = t;
			}
		}
		internal int GetMaxPacketSize()
		{
			return maxPacketSize;
		}
		/// <summary>
		/// Sends count bytes from offset to remoteEndPoint; a null array or zero count is a silent
		/// no-op. writable is cleared for the duration of the send, so a send arriving while it is
		/// false gets ErrorWouldBlock; any other failure restores writable and is rethrown wrapped.
		/// </summary>
		internal virtual void SendBytes(byte[] data, int offset, int count)
		{
			if (data == null || count == 0) { return; }
			lock (SyncLock)
			{
				if (!writable)
				{
					string desc = "Operation would block.";
					throw new PgpException(ErrorWouldBlock, desc);
				}
				if (!active)
				{
					string desc = "Control must be Active for this operation.";
					throw new PgpException(ErrorNotActive, desc);
				}
				try
				{
					writable = false;
					ValidateRemoteEndPoint();
					socket.SendTo(data, offset, count, System.Net.Sockets.SocketFlags.None, remoteEndPoint);
					this.OnDataReceived(count);
					writable = true;
				}
				catch (Exception except)
				{
					// On a would-block socket error writable stays false, and a background task
					// polls the socket, restoring writable and calling OnWritable once it can
					// send.
					if (except is SocketException && 10035 == PgpException.GetExceptionCode(except))
					{
						Task.Run(()=> { this.WaitUntilWritable(socket); });
						string desc = "Operation would block.";
						throw new PgpException(ErrorWouldBlock, desc);
					}
					writable = true;
					throw new PgpException(except);
				}
			}
		}
		/// <summary>
		/// Runs off the calling thread for the socket it is given. It polls in 10 ms steps (Poll
		/// takes microseconds) until the socket is writable, and stops early if the socket was
		/// closed or replaced. The final check under the lock keeps a stale waiter from marking a
		/// newer socket writable.
		/// </summary>
		void WaitUntilWritable(object t)
		{
			if (socket == null || t != socket) { return; }
			while(socket != null && t == socket && !writable)
			{
				try
				{
					writable = socket.Poll(10000, System.Net.Sockets.SelectMode.SelectWrite);
					this.WaitForTimeout(1);
				}
				catch (Exception)
				{
				}
			}
			lock (SyncLock)
			{
				if (t != socket) { return; }
				writable = true;
				try
				{
					OnWritable();
				}
				catch{ }
				DictionaryHelper.Commit(SyncLock);
			}
		}
		/// <summary>
		/// Sends the whole array through SendBytes, returning early for a null or empty one.
		/// </summary>
		internal virtual void SendData(byte[] t)
		{
			if(t == null || t.Length == 0)
			{
				return;
			}
			this.SendBytes(t, 0, t.Length);
		}
		/// <summary>
		/// While active the live socket is updated first; if that fails the cached value is left
		/// unchanged and error 700 is thrown.
		/// </summary>
		internal void SetDontRoute(bool t)
		{
			lock (SyncLock)
			{
				if (active)
				{
					try
					{
						socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.DontRoute, t);
					}
					catch (Exception except)
					{
						String desc = "Could not set DontRoute: " + PgpException.GetMessage(except);
						throw new PgpException(700, desc);
					}
				}
				dontRoute = t;
			}
		}
		internal bool GetDontRoute()
		{
			if(active)
			{
				try
				{
					dontRoute = (bool)socket.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.DontRoute);
				}
				catch { }
			}

			return dontRoute;
		}
		public bool GetShareLocalPort()
		{
			return shareLocalPort;
		}
		public void SetShareLocalPort(bool t)
		{
			shareLocalPort = t;
		}
		public override int GetLogLevel()
		{
			return logLevel;
		}
		public override void SetLogLevel(int t)
		{
			logLevel = t;
		}
		/// <summary>
		/// While active, sizes of 2048 or less are cached but not applied, matching
		/// ApplySocketOptions; a rejected size throws error 700 without updating the cache.
		/// </summary>
		internal void SetInBufferSize(int t)
		{
			lock (SyncLock)
			{
				if (active)
				{
					try
					{
						if (t > 2048)
						{
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, t);
						}
					}
					catch (Exception except)
					{
						String desc = "Could not set InBufferSize: " + PgpException.GetMessage(except);
						throw new PgpException(700, desc);
					}
				}
				inBufferSize = t;
			}
		}
		internal int GetInBufferSize()
		{
			return inBufferSize;
		}
		/// <summary>
		/// Same rules as SetInBufferSize, for the send buffer.
		/// </summary>
		internal void SetOutBufferSize(int t)
		{
			lock (SyncLock)
			{
				if (active)
				{
					try
					{

						if (t > 2048)
						{ socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, t);
						}
					}
					catch (Exception except)
					{
						string desc = "Could not set OutBufferSize: " + PgpException.GetMessage(except);
						throw new PgpException(700, desc);
					}
				}
				outBufferSize = t;
			}
		}
		internal int GetOutBufferSize()
		{
			return outBufferSize;
		}

		/// <summary>
		/// Blocks the caller with repeated WaitForTimeout(1) calls until the asynchronous DNS
		/// lookup finishes; a failed lookup surfaces from task.Result as an AggregateException.
		/// </summary>
		internal System.Net.IPHostEntry ResolveHost(string t)
		{
			Task<System.Net.IPHostEntry> task;
			task = System.Net.Dns.GetHostEntryAsync(t);
			while (!task.IsCompleted) { this.WaitForTimeout(1); }
			return task.Result;
		}
		/// <summary>
		/// Clears the local address and endpoint, then stores the host, with empty meaning no
		/// address. A literal address is used directly and, in automatic mode (ipVersionSetting 2),
		/// sets useIPv6 from its family. A name is resolved and the first address of the wanted
		/// family is taken, else the first address returned.
		/// </summary>
		internal void SetLocalHost(string t)
		{
			lock (SyncLock)
			{
				if (active)
				{
					string desc = "Cannot change the LocalHost while control is Active.";
					throw new PgpException(ErrorLocalHostChange, desc);
				}
				this.hostChangeCount++;
				localAddress = null;
				localEndPoint = null;
				localHost = (t == null) ? "" : t;
				if (localHost.Length == 0) { return; }
				if (System.Net.IPAddress.TryParse(t, out localAddress))
				{
					useIPv6 = ipVersionSetting == (2) ? localAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 : useIPv6;
					return;
				}
				ResetSession();
				var re = ResolveHost(t);
				localAddress = re.AddressList[0];
				for (int i = 0; i < re.AddressList.Length; i++)
				{
					// 23 and 2 are the numeric values of AddressFamily.InterNetworkV6 and
					// InterNetwork.
					if ((int)re.AddressList[i].AddressFamily == (useIPv6 ? 23 : 2))
					{
						localAddress = re.AddressList[i];
						break;
					}
				}
			}
		}
		/// <summary>
		/// While active reports the bound address of the live socket; otherwise the result of
		/// GetLocalHostName, not the value given to SetLocalHost.
		/// </summary>
		internal string GetLocalHost()
		{
			lock (SyncLock)
			{
				if (active && socket != null)
				{
					return ((System.Net.IPEndPoint)socket.LocalEndPoint).Address.ToString();
				}
				else
				{
					return GetLocalHostName();
				}
			}
		}
		internal void SetLocalPort(int t)
		{
			lock (SyncLock)
			{
				if (active)
				{
					string desc = "Cannot change the LocalPort at this time. A connection is in progress.";
					throw new PgpException(ErrorLocalPortChange, desc);
				}
				localEndPoint = null;
				this.localPort = t;
			}
		}
		/// <summary>
		/// While active returns the port actually bound, which differs from the stored value when 0
		/// let the system pick one.
		/// </summary>
		internal int GetLocalPort()
		{
			lock (SyncLock)
			{
				if (active)
				{
					return ((System.Net.IPEndPoint)socket.LocalEndPoint).Port;
				}
				return this.localPort;
			}
		}
		
		public virtual void SetRemoteHost(string t)
		{
			lock (SyncLock)
			{
				if (active && this.connectToRemote)
				{
					string desc = "Cannot change the RemoteHost at this time. A connection is in progress.";
					throw new PgpException(ErrorRemoteHostChange, desc);
				}
				this.hostChangeCount++;
				remoteAddress = null;
				remoteEndPoint = null;
				remoteHost = (t == null) ? "" : t;
				remoteHostOriginal = this.remoteHost;
				if (remoteHost.Length == 0) { return; }
				// Broadcast is switched off first so that any host other than the broadcast
				// literal leaves it disabled.
				if (socket != null && (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) != 0)
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 0);
				}
				if (t.Equals("255.255.255.255"))
				{
					remoteAddress = System.Net.IPAddress.Broadcast;
					if (socket != null && (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) != 1)
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
					}
					return;
				}
				if(System.Net.IPAddress.TryParse(remoteHost, out remoteAddress))
				{
					// In automatic mode the family follows the remote literal, and a local address
					// of the other family is dropped so OpenSocket picks a matching one.
					if (ipVersionSetting == 2)
					{
						useIPv6 = remoteAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
						if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
						{
							localAddress = null;
						}
					}
					return;
				}
				LastError = null;
				var re = ResolveHost(t);
				for (int i = 0; i < re.AddressList.Length; i++)
				{
					if((int)re.AddressList[i].AddressFamily == (useIPv6?23:2))
					{
						remoteAddress = re.AddressList[i];
						break;
					}
				}
				if(remoteAddress == null)
				{
					string desc = (useIPv6? "IPv6 address" : "Address") + " not found for specified host.";
					throw new PgpException(ErrorInvalidRemoteHost, desc);
				}
			}
		}
		internal string GetRemoteHostInput()
		{
			return remoteHost;
		}
		internal string GetRemoteHostOriginal()
		{
			return remoteHostOriginal;
		}
		/// <summary>
		/// Once receiving has started, returns the address held in lastSenderEndPoint instead of
		/// the configured host.
		/// </summary>
		public string GetRemoteHost()
		{
			if (lastSenderEndPoint == null)
			{
				return remoteHost;
			}
			return ((System.Net.IPEndPoint)lastSenderEndPoint).Address.ToString();
		}
		internal void SetRemotePort(int t)
		{
			lock (SyncLock)
			{
				if (active && this.connectToRemote)
				{
					string desc = "Cannot change the RemotePort at this time. A connection is in progress.";
					throw new PgpException(ErrorRemotePortChange, desc);
				}
				remoteEndPoint = null;
				remotePort = t;
			}
		}
		internal int GetRemotePort()
		{
			return remotePort;
		}
		
		/// <summary>
		/// While this is false, receiveDelegate holds each completed datagram in a wait loop until
		/// it is set true again.
		/// </summary>
		public virtual void SetReceiveEnabled(bool t)
		{
			lock (SyncLock)
			{
				receiveEnabled = t;
				DictionaryHelper.Commit(SyncLock);
			}
		}
		public virtual bool GetReceiveEnabled()
		{
			return receiveEnabled;
		}
		
		/// <summary>
		/// Arms one asynchronous receive on the current socket, using ReceiveMessageFromAsync when
		/// packet info is captured. If the call completes synchronously, receiveDelegate runs
		/// directly and itself calls StartReceive again. Exceptions are reported through
		/// WriteTokenCode and the attempt repeats until it succeeds or the socket becomes null.
		/// </summary>
		internal void StartReceive()
		{
			bool cf = false;
			while (socket != null && !cf)
			{
				try
				{
					if (useIPv6)
					{
						lastSenderEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, 0);
					}
					else
					{
						lastSenderEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
					}
					EnsureReceiveArgs(socket);
					receiveArgs.SetBuffer(receiveBuffer, 0, maxPacketSize);
					receiveArgs.RemoteEndPoint = lastSenderEndPoint;
					if (captureIPPacketInfo)
					{
						if (!socket.ReceiveMessageFromAsync(receiveArgs))
						{
							receiveDelegate(socket, receiveArgs);
						}
					}
					else
					{
						if (!socket.ReceiveFromAsync(receiveArgs))
						{
							receiveDelegate(socket, receiveArgs);
						}
					}
					cf = true;
				}
				catch (System.Exception except)
				{
					PgpException fue = new PgpException(except);
					WriteTokenCode(fue.GetErrorCode(), fue.GetErrorMessage());
				}
			}
		}

		/// <summary>
		/// Keeps one SocketAsyncEventArgs per socket: reuses it when its UserToken matches,
		/// otherwise unhooks and disposes the old one and creates a new one tagged with the socket.
		/// </summary>
		private void EnsureReceiveArgs(object t)
		{
			if (receiveArgs != null && receiveArgs.UserToken == t)
			{
				return;
			}
			if (receiveArgs != null)
			{
				receiveArgs.Completed -= receiveDelegate;
				receiveArgs.Dispose();
				receiveArgs = null;
			}
			if (t != null)
			{
				receiveArgs = new System.Net.Sockets.SocketAsyncEventArgs();
				receiveArgs.SocketFlags = System.Net.Sockets.SocketFlags.None;
				receiveArgs.Completed += receiveDelegate;
				receiveArgs.UserToken = t;
			}
		}
		/// <summary>
		/// Completion handler for every receive. Completions for a socket that has since been
		/// closed or replaced are ignored. Error codes 10035 and 10038 pass silently, 10054 is
		/// reported with its own message and others with a generic one; the data is then delivered
		/// with the sender's address and port, and the next receive is armed.
		/// </summary>
		private void receiveDelegate(object s, System.Net.Sockets.SocketAsyncEventArgs e)
		{
			lock (SyncLock)
			{
				if (e.UserToken != socket) { return; } 
				System.Net.Sockets.SocketException sex = null;
				if (e.SocketError != System.Net.Sockets.SocketError.Success)
				{
					sex = new System.Net.Sockets.SocketException((int)e.SocketError);
					if (sex != null)
					{
						int swe = PgpException.GetExceptionCode(sex);
						switch (swe)
						{
							case 10035:
							case 10038:
								break;

							case 10054:
								ReportError(swe, "Destination unreachable (service unavailable?).");
								break;

							default:
								ReportError(swe, "Winsock error in recv()");
								break;
						}
					}
				}
				try
				{
					if (captureIPPacketInfo)
					{
						this.destinationAddress = e.ReceiveMessageFromPacketInfo.Address;
					}
					int bw = e.BytesTransferred;
					var tmp_buf = e.Buffer;
					// The copy is needed because receiveBuffer is reused by the next receive armed
					// below.
					byte[] _data = new byte[bw];
					Array.Copy(tmp_buf, _data, bw);
					while (!receiveEnabled)
					{
						DictionaryHelper.Wait(SyncLock, 100);
						if (s != socket) { return; } // Since the lock has been released for a moment test if the control is still active
					}
					this.OnDataReceived(bw);
					System.Net.IPEndPoint ip = (System.Net.IPEndPoint)e.RemoteEndPoint;
					string _ipStr = ip.Address.ToString();
					int _port = ip.Port;
					OnDataReceived(_data,_ipStr,_port);
					if (s != socket) { return; }
				}
				catch (Exception except)
				{
					ReportError(new PgpException(except, "DatagramSocket error in HandleReceive()"));
				}
				StartReceive();
			}
		}

		/// <summary>
		/// Default error sink; WriteTokenCode is empty in this class, so errors are dropped unless
		/// a subclass overrides either method.
		/// </summary>
		public virtual void ReportError(int i, string s)
		{
			WriteTokenCode(i, s);
		}
		/// <summary>
		/// Hook for each received datagram with the sender's address text and port; empty in this
		/// class.
		/// </summary>
		public virtual void OnDataReceived(byte[] a, string s, int i)
		{
		}
		/// <summary>
		/// Hook called by WaitUntilWritable once a blocked socket can send again; empty in this
		/// class.
		/// </summary>
		public virtual void OnWritable()
		{
		}
		public override void WriteTokenCode(int a, string s)
		{
		}
	}
}
