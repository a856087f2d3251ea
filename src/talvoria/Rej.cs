/*
 * Holds the configuration of a server that accepts SSH connections: algorithm lists, a host
 * certificate plus alternates, the version string, auth methods, limits and logging. QZ reads or
 * writes these by name. GA turns each accepted socket into an ReA and copies this configuration
 * into it. kF narrows the public key algorithms to those the configured certificates support, and
 * GA refuses the connection when none remain. The channels table is keyed by channel id, and
 * connection events are forwarded to an RUl owner when one is present.
 */
using System;
using System.Collections;

namespace talvoria{
	internal class Rej : iVV{
		public const int kie = 1300;

		public const int O = 1301;

		public const int kif = 0;

		public const int H = 1;

		public const int W = 2;

		public const int kig = 3;

		public const int f = 1;

		public const string I = "Info";

		private iTs certificate;

		private bool shutdownOnEof;

		private int gssapiMechanisms;

		private bool logDebug;

		/// <summary>
		/// Null unless the owner is an RUl; every forwarding method checks it before calling.
		/// </summary>
		private RUl events;

		private int keepAliveInterval;

		string[] keyExchangeAlgorithms = ReQ.khx;

		string[] publicKeyAlgorithms = ReQ.kib;

		string[] encryptionAlgorithms = ReQ.khy;

		string[] macAlgorithms = ReQ.kia;

		string[] compressionAlgorithms = ReQ.khz;

		/// <summary>
		/// Maps channel id to ReU. T, B and D add entries; Vx removes one channel and EO removes
		/// all channels of a closed connection.
		/// </summary>
		private Hashtable channels = new Hashtable();

		private string serverVersion = "";

		private string authMethods = "password,publickey";

		private long renegotiationThreshold = 1073741824;

		private RCi customList = new RCi();

		private string tag = "";

		private string kerberosSpn = "";

		private int maxAuthAttempts = 3;

		private int maxPacketSize = 16384;

		private bool utf8Auth = true;

		private int keepAliveCountMax = 5;

		/// <summary>
		/// J drops messages whose level is above this. a, e and L log at levels 1, 2 and 3.
		/// </summary>
		private int logLevel = 1;

		/// <summary>
		/// Comma-separated patterns that q checks each server version string against through ReO.Y.
		/// </summary>
		private string versionPattern = "*SSH-1.99-*,*SSH-2.0-*";

		private string pubKeyAuthSigAlgorithms = "ssh-rsa,rsa-sha2-256,rsa-sha2-512,x509v3-sign-rsa,ssh-dss,x509v3-sign-dss,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,ssh-ed25519";

		private bool sendExtInfo = true;

		/// <summary>
		/// Extra certificates offered beside certificate. The list only grows through
		/// AltSSHCertCount, and its entries are filled by index.
		/// </summary>
		private RCi altCertificates = new RCi();

		public Rej(object owner, object context)
			: base(owner, context){
			if (owner is RUl){
				events = (RUl) owner;
			}
			Reset();
		}

		/// <summary>
		/// keepAliveInterval, keepAliveCountMax, maxPacketSize, versionPattern,
		/// pubKeyAuthSigAlgorithms, sendExtInfo, logDebug and altCertificates are not touched here,
		/// so they keep their values through tC.
		/// </summary>
		private void Reset(){
			channels = new Hashtable();
			keyExchangeAlgorithms = ReQ.khx;
			publicKeyAlgorithms = ReQ.kib;
			encryptionAlgorithms = ReQ.khy;
			macAlgorithms = ReQ.kia;
			compressionAlgorithms = ReQ.khz;
			certificate = null;
			serverVersion = "";
			authMethods = "password,publickey";
			shutdownOnEof = false;
			renegotiationThreshold = 1073741824;
			customList = new RCi();
			tag = "";
			gssapiMechanisms = 0;
			kerberosSpn = "";
			maxAuthAttempts = 3;
			utf8Auth = true;
			logLevel = 1;
			dW(22);
			PA(60);
			// q validates the string against versionPattern, which Reset leaves as it is.
			q("SSH-2.0-IPWorks SSH Daemon 2020");
		}

		public bool Qi(){
			return utf8Auth;
		}

		public void U(bool value){
			utf8Auth = value;
		}

		public iTs Qb(){
			return certificate;
		}

		public RCi QH(){
			return altCertificates;
		}

		public string[] Qj(){
			return compressionAlgorithms;
		}

		public string[] QZ(){
			return encryptionAlgorithms;
		}

		public string[] kl(){
			return keyExchangeAlgorithms;
		}

		public string[] kC(){
			return macAlgorithms;
		}

		/// <summary>
		/// Index 0 is the main certificate and later indexes are the alternates. Their algorithm
		/// names are merged in order without duplicates. Example: an RSA certificate whose qp() is
		/// false plus an ed25519 alternate gives rsa-sha2-256, rsa-sha2-512, ssh-rsa,
		/// x509v3-sign-rsa, ssh-ed25519.
		/// </summary>
		public string[] kF(){
			RCi algorithms = new RCi();
			for (int i = 0; i < altCertificates.T() + 1; i++){
				string[] keyAlgorithms = GetKeyAlgorithms((i == 0)? certificate : ((iTs) altCertificates.s(i - 1)));
				if (keyAlgorithms != null){
					for (int j = 0; j < keyAlgorithms.Length; j++){
						if (!algorithms.Contains(keyAlgorithms[j])){
							algorithms.Add(keyAlgorithms[j]);
						}
					}
				}
			}
			// With no recognised certificate the configured list is returned unchanged.
			if (algorithms.T() == 0){
				return publicKeyAlgorithms;
			}
			try{
				return ReQ.T(publicKeyAlgorithms, "public key", (string[]) algorithms.ToArray(typeof (string)));
			} catch (RBi){
				return new string[0];
			}
		}

		public string kt(){
			return RHz.Iu(",", Qj());
		}

		public string kW(){
			return RHz.Iu(",", QZ());
		}

		public string kA(){
			return RHz.Iu(",", kl());
		}

		public string kN(){
			return RHz.Iu(",", kC());
		}

		public string ky(){
			return RHz.Iu(",", kF());
		}

		public string kr(){
			return pubKeyAuthSigAlgorithms;
		}

		public bool kO(){
			return sendExtInfo;
		}

		public int kE(){
			return keepAliveInterval;
		}

		public int kQ(){
			return keepAliveCountMax;
		}

		public int kk(){
			return maxPacketSize;
		}

		public string kP(){
			return tag;
		}

		/// <summary>
		/// Null is stored as "", so kP never returns null.
		/// </summary>
		public void T(string value){
			tag = (value != null)? value : "";
		}

		public RCi kd(){
			return customList;
		}

		public int kS(){
			return gssapiMechanisms;
		}

		public void p(int value){
			gssapiMechanisms = value;
		}

		public override string WH(){
			return kerberosSpn;
		}

		public void v(string value){
			kerberosSpn = value;
		}

		public override int ty(){
			return logLevel;
		}

		public override void kr(int value){
			logLevel = value;
		}

		public bool km(){
			return logDebug;
		}

		public void s(long value){
			renegotiationThreshold = value;
		}

		public long kG(){
			return renegotiationThreshold;
		}

		public override void tC(){
			base.tC();
			Reset();
		}

		/// <summary>
		/// A name is read when setting.T() is true and written otherwise. Writes return "". Names
		/// not listed fall through to base.QZ.
		/// </summary>
		protected internal override string QZ(RHB setting){
			if (setting.w("ServerSSHVersion") || setting.w("ServerSSHVersionString")){
				if (setting.T()){
					return kV();
				} else{
					q(setting.w());
				}
			} else if ((setting.w("ClientSSHVersion") || setting.w("ClientSSHVersionString")) && setting.T()){
				// Read-only and per connection. The connection id comes from setting.R(), and an
				// unknown id gives "".
				string connectionId = setting.R();
				ReA connection = (ReA) (object) o(connectionId);
				if (connection != null){
					return connection.Qd();
				}
				return "";
			} else if (setting.w("ShutdownChannelOutputOnEOF") || setting.w("ShutdownChannelOnEOF")){
				if (setting.T()){
					return shutdownOnEof.ToString() ?? "";
				} else{
					shutdownOnEof = setting.U();
				}
			} else if (setting.w("SSHEncryptionAlgorithms")){
				if (setting.T()){
					return kW();
				} else{
					mT(setting.w());
				}
			} else if (setting.w("SSHMacAlgorithms")){
				if (setting.T()){
					return kN();
				} else{
					mv(setting.w());
				}
			} else if (setting.w("SSHCompressionAlgorithms")){
				if (setting.T()){
					return kt();
				} else{
					mU(setting.w());
				}
			} else if (setting.w("SSHKeyExchangeAlgorithms")){
				if (setting.T()){
					return kA();
				} else{
					mp(setting.w());
				}
			} else if (setting.w("SSHPublicKeyAlgorithms")){
				if (setting.T()){
					return ky();
				} else{
					ms(setting.w());
				}
			} else if (setting.w("GSSAPIMechanisms")){
				if (setting.T()){
					return kS().ToString() ?? "";
				} else{
					p(setting.D());
				}
			} else if (setting.w("KerberosSPN")){
				if (setting.T()){
					return WH();
				} else{
					v(setting.w());
				}
			} else if (setting.w("LogDebug")){
				if (setting.T()){
					return logDebug.ToString() ?? "";
				} else{
					logDebug = setting.U();
				}
			} else if (setting.w("LogSSHPackets")){
				// Reading reports true when logLevel is above 1. Writing true raises the level to
				// 3, and writing false caps it at 1. Example: at level 3, LogSSHPackets=false
				// gives 1, while LogSSHPacketsBytes=false gives 2.
				if (setting.T()){
					return (logLevel > 1).ToString() ?? "";
				} else if (setting.U()){
					logLevel = 3;
				} else{
					logLevel = (logLevel < 1)? logLevel : 1;
				}
			} else if (setting.w("LogSSHPacketsBytes")){
				if (setting.T()){
					return (logLevel > 2).ToString() ?? "";
				} else if (setting.U()){
					logLevel = 3;
				} else{
					logLevel = (logLevel < 2)? logLevel : 2;
				}
			} else if (setting.w("KeyRenegotiationThreshold")){
				if (setting.T()){
					return kG().ToString() ?? "";
				} else{
					s(setting.Y());
				}
			} else if (setting.w("MaxAuthAttempts")){
				if (setting.T()){
					return maxAuthAttempts.ToString();
				} else{
					maxAuthAttempts = setting.D();
				}
			} else if (setting.w("UserAuthBanner")){
				// Per connection. An unknown connection id skips both read and write and gives "".
				string connectionId = setting.R();
				ReA connection = (ReA) (object) o(connectionId);
				if (connection != null){
					if (setting.T()){
						return connection.n();
					} else{
						connection.c(setting.w());
					}
				}
			} else if (setting.w("KeyboardInteractivePrompts")){
				string connectionId = setting.R();
				ReA connection = (ReA) (object) o(connectionId);
				if (connection != null){
					if (setting.T()){
						return connection.K();
					} else{
						connection.h(setting.w());
					}
				}
			} else if (setting.w("AcceptData") && !RHz.Lx(setting.R())){
				if (setting.T()){
					return TT(setting.R()).mW().ToString() ?? "";
				} else{
					TT(setting.R()).q(setting.U());
				}
			} else if (setting.w("Utf8Auth")){
				if (setting.T()){
					return utf8Auth.ToString() ?? "";
				} else{
					utf8Auth = setting.U();
				}
			} else if (setting.w("SSHKeepAliveInterval")){
				if (setting.T()){
					return keepAliveInterval.ToString() ?? "";
				} else{
					keepAliveInterval = setting.D();
				}
			} else if (setting.w("SSHKeepAliveCountMax")){
				if (setting.T()){
					return keepAliveCountMax.ToString() ?? "";
				} else{
					keepAliveCountMax = setting.D();
				}
			} else if (setting.w("LogLevel")){
				if (setting.T()){
					return logLevel.ToString() ?? "";
				} else{
					logLevel = setting.D();
				}
			} else if (setting.w("SSHVersionPattern")){
				if (setting.T()){
					return versionPattern;
				} else{
					versionPattern = setting.e();
				}
			} else if (setting.w("UseFIPSCompliantAPI")){
				// base.QZ is given the write first. If RHH.lak is then set, four lists are
				// refiltered, and the compression list is left alone.
				if (setting.T()){
					return RHH.lak.ToString();
				}
				base.QZ(setting);
				if (RHH.lak){
					keyExchangeAlgorithms = ReQ.ms(keyExchangeAlgorithms);
					publicKeyAlgorithms = ReQ.mY(publicKeyAlgorithms);
					encryptionAlgorithms = ReQ.mp(encryptionAlgorithms);
					macAlgorithms = ReQ.mq(macAlgorithms);
				}
			} else if (setting.w("SSHPubKeyAuthSigAlgorithms")){
				if (setting.T()){
					return pubKeyAuthSigAlgorithms ?? "";
				} else{
					pubKeyAuthSigAlgorithms = setting.e();
				}
			} else if (setting.w("SendExtInfoCReply")){
				if (setting.T()){
					return sendExtInfo.ToString() ?? "";
				} else{
					sendExtInfo = setting.U();
				}
			} else if (setting.w("AltSSHCertCount")){
				if (setting.T()){
					return altCertificates.T().ToString();
				} else{
					// Only adds entries. Example: a count of 2 with none present adds two empty
					// iTs, while a count lower than the current size changes nothing.
					int count = setting.D();
					for (; count > 0 && altCertificates.T() < count; ){
						altCertificates.Add(new iTs());
					}
				}
			} else if (setting.w("AltSSHCertStoreType")){
				// An index at or past the current count is ignored for both read and write and
				// gives "". The same holds for the three settings that follow.
				int index = setting.s();
				if (index >= altCertificates.T()){
					return "";
				} else if (setting.T()){
					return ((iTs) altCertificates.s(index)).K().ToString() ?? "";
				} else{
					((iTs) altCertificates.s(index)).I(setting.D());
				}
			} else if (setting.w("AltSSHCertStore")){
				int index = setting.s();
				if (index >= altCertificates.T()){
					return "";
				} else if (setting.T()){
					return RHz.HD(((iTs) altCertificates.s(index)).s());
				} else{
					((iTs) altCertificates.s(index)).g(RHz.Ho(setting.e()));
				}
			} else if (setting.w("AltSSHCertStorePassword")){
				int index = setting.s();
				if (index >= altCertificates.T()){
					return "";
				} else if (setting.T()){
					return ((iTs) altCertificates.s(index)).U();
				} else{
					((iTs) altCertificates.s(index)).s(setting.e());
				}
			} else if (setting.w("AltSSHCertSubject")){
				int index = setting.s();
				if (index >= altCertificates.T()){
					return "";
				} else if (setting.T()){
					return ((iTs) altCertificates.s(index)).xC();
				} else{
					((iTs) altCertificates.s(index)).X(setting.e());
				}
			} else if (setting.w("MaxPacketSize")){
				if (setting.T()){
					return maxPacketSize.ToString() ?? "";
				} else{
					maxPacketSize = setting.D();
				}
			} else{
				return base.QZ(setting);
			}
			return "";
		}

		public string kV(){
			return serverVersion;
		}

		/// <summary>
		/// Throws RBi 1002 and keeps the previous version when the string matches no pattern in
		/// versionPattern.
		/// </summary>
		public void q(string version){
			if (!ReO.Y(version, versionPattern)){
				string message = "Unrecognized remote SSH version string format: " + version;
				throw new RBi(1002, message);
			}
			serverVersion = version;
		}

		public string ku(){
			return authMethods;
		}

		public void Y(string methods){
			authMethods = methods;
		}

		/// <summary>
		/// Negative timeouts throw 202, and zero is accepted.
		/// </summary>
		public override void PA(int timeout){
			if (timeout < 0){
				throw new RBi(202, "DefaultTimeout must be a positive value.");
			}
			base.PA(timeout);
		}

		public void h(iTs value){
			certificate = value;
		}

		/// <summary>
		/// Each list setter splits on commas with RHz.NB and then passes the parts through the
		/// matching ReQ filter before storing them.
		/// </summary>
		public void mU(string list){
			mq(RHz.NB(list, ",", true));
		}

		public void mT(string list){
			mY(RHz.NB(list, ",", true));
		}

		public void mp(string list){
			mh(RHz.NB(list, ",", true));
		}

		public void mv(string list){
			TU(RHz.NB(list, ",", true));
		}

		public void ms(string list){
			Tm(RHz.NB(list, ",", true));
		}

		public void mq(string[] algorithms){
			compressionAlgorithms = ReQ.mT(algorithms);
		}

		public void mY(string[] algorithms){
			encryptionAlgorithms = ReQ.mp(algorithms);
		}

		public void mh(string[] algorithms){
			keyExchangeAlgorithms = ReQ.mv(algorithms);
		}

		public void TU(string[] algorithms){
			macAlgorithms = ReQ.mq(algorithms);
		}

		public void Tm(string[] algorithms){
			publicKeyAlgorithms = ReQ.mY(algorithms);
		}

		public Hashtable kx(){
			return channels;
		}

		/// <summary>
		/// Does nothing if the state is already the one asked for. Starting to listen requires a
		/// certificate for which xl() is true.
		/// </summary>
		public override void kj(bool listening){
			if (listening == ((ixx) this).p()){
				return;
			}
			if (listening){
				if (certificate == null || !certificate.xl()){
					throw new RBi(1301, "No server certificate specified or no private key found.");
				}
			}
			base.kj(listening);
		}

		/// <summary>
		/// Throws RBi 1021 for unknown ids instead of returning null.
		/// </summary>
		public ReU TT(string channelId){
			if (!channels.ContainsKey(channelId)){
				throw new RBi(1021, "Invalid channel id.");
			}
			return (ReU) RBR.K(channels, channelId);
		}

		/// <summary>
		/// Calls mN and then mq on the channel; VV does this for every EOF when shutdownOnEof is
		/// set.
		/// </summary>
		public void Tl(string channelId){
			ReU channel = TT(channelId);
			channel.mN();
			channel.mq();
		}

		/// <summary>
		/// Opens a forwarded-tcpip channel on the connection, registers it in channels and returns
		/// its id. An unknown connection throws 1021.
		/// </summary>
		public string B(string connectionId, string host, int port, string originatorHost, int originatorPort){
			ReA connection = (ReA) (object) o(connectionId);
			if (connection != null){
				ReU channel = connection.xb("forwarded-tcpip");
				connection.T(channel, host, port, originatorHost, originatorPort);
				RBR.D(channels, channel.h(), channel);
				return channel.h();
			}
			throw new RBi(1021, "Invalid connection id.");
		}

		/// <summary>
		/// Channel ids contain a dot, and RHz.Nv is given the part before the first one. Example:
		/// for "5.2" the dot is at index 1, so Nv(id, 0, 1) is returned.
		/// </summary>
		public string TE(string channelId){
			int dot = channelId.IndexOf('.');
			if (!channels.ContainsKey(channelId) || dot == -1){
				throw new RBi(1021, "Invalid channel id.");
			}
			return RHz.Nv(channelId, 0, dot);
		}

		public byte[] h(byte[] data, string format){
			return ReH.h(data, format);
		}

		public string e(byte[] data, string format){
			return ReH.e(data, format);
		}

		public byte[] M(byte[] data, string format, string option){
			return ReH.L(data, format, option);
		}

		public void v(string channelId, byte[] data){
			TT(channelId).h(data);
		}

		/// <summary>
		/// An id without a dot is treated as a connection id, and one with a dot as a channel id.
		/// The channel case also calls SF on the packet with mE() before adding the payload.
		/// </summary>
		public void D(string id, int packetType, byte[] payload){
			iTz packet = ReO.bt((byte) packetType);
			if (id.IndexOf('.') == -1){
				ReA connection = (ReA) (object) o(id);
				packet.Sa(payload);
				connection.g(packet, false, tO() == 0);
				return;
			}
			ReU channel = TT(id);
			packet.SF(channel.mE());
			packet.Sa(payload);
			channel.w(packet, false, tO() == 0);
		}

		public void Tb(string connectionId){
			ReA connection = (ReA) (object) o(connectionId);
			if (connection != null){
				connection.aD();
			}
		}

		public string D(string connectionId, string channelType){
			ReA connection = (ReA) (object) o(connectionId);
			if (connection != null){
				ReU channel = connection.xb(channelType);
				connection.YN(channel, null);
				RBR.D(channels, channel.h(), channel);
				return channel.h();
			}
			throw new RBi(1021, "Invalid connection id.");
		}

		/// <summary>
		/// Copies the current settings into each new connection, so changes made later do not reach
		/// connections that already exist.
		/// </summary>
		protected internal override iVw GA(System.Net.Sockets.Socket socket, string connectionId){
			ReA connection = new ReA(this, socket, connectionId);
			connection.ib(certificate);
			connection.iH(altCertificates);
			connection.iS(Qj());
			connection.im(QZ());
			connection.iG(kl());
			connection.iV(kC());
			string[] algorithms = kF();
			if (algorithms.Length == 0){
				throw new RBi(1005,
					"The specified certificate does not support any configured SSHPublicKeyAlgorithms.");
			}
			connection.iu(algorithms);
			connection.ix(kr());
			connection.ii(kO());
			connection.ij(serverVersion);
			connection.X(kS());
			connection.M(WH());
			((RHH) connection).M("LogDebug=" + km());
			connection.kr(ty());
			connection.I(ku());
			connection.bk(kG());
			connection.R(maxAuthAttempts);
			connection.iC(kk());
			connection.iF(kE());
			connection.it(kQ());
			// When q() is non-empty the connection gets it plus "_" and its id. Example: "log" and
			// id "7" give "log_7".
			if (((iGH) this).q().Length > 0){
				((iGH) connection).R(((iGH) this).q() + "_" + connectionId);
			}
			return connection;
		}

		/// <summary>
		/// Iterates a clone of base.L so the table can change while keep-alive ticks run. Only
		/// connections whose I() is positive are ticked, and none are when keepAliveInterval is 0.
		/// </summary>
		internal override void kk(int elapsed){
			base.kk(elapsed);
			if (keepAliveInterval > 0){
				Hashtable connections = (Hashtable) base.L.Clone();
				IEnumerator enumerator = RBR.K(connections);
				while (enumerator.MoveNext()){
					System.Object key = (System.Object) enumerator.Current;
					ReA connection = (ReA) RBR.K(connections, key);
					if (connection != null && connection.I() > 0){
						connection.kk(elapsed);
					}
				}
			}
		}

		public void a(string connectionId, string message){
			J(connectionId, 1, message, "Info");
		}

		public void L(string connectionId, string message, string category){
			J(connectionId, 3, message, category);
		}

		public void e(string connectionId, string message, string category){
			J(connectionId, 2, message, category);
		}

		public void J(string connectionId, int level, string message, string category){
			if (level > logLevel){
				return;
			}
			rj(connectionId, level, message, category);
		}

		protected internal override void Px(object connection){
			((ReA) connection).Qr();
		}

		/// <summary>
		/// qv() 1 gives the RSA names, 3 the ECDSA name for the curve in vt, 4 the Edwards name,
		/// and any other value the DSS names. When qp() is true the x509v3 variant is left out. An
		/// unrecognised vt gives null.
		/// </summary>
		private string[] GetKeyAlgorithms(iTs key){
			if (key == null){
				return null;
			}
			if (key.qv() == 1){
				if (key.qp()){
					return new[]{"rsa-sha2-256", "rsa-sha2-512", "ssh-rsa"};
				} else{
					return new[]{"rsa-sha2-256", "rsa-sha2-512", "ssh-rsa", "x509v3-sign-rsa"};
				}
			}
			if (key.qv() == 3){
				YY curveKey = (YY) ReO.h(key, false);
				if (curveKey.vt == 0){
					return new[]{"ecdsa-sha2-nistp256"};
				} else if (curveKey.vt == 1){
					return new[]{"ecdsa-sha2-nistp384"};
				} else if (curveKey.vt == 2){
					return new[]{"ecdsa-sha2-nistp521"};
				}
			} else if (key.qv() == 4){
				YY edwardsKey = (YY) ReO.h(key, false);
				if (edwardsKey.vt == 3){
					return new[]{"ssh-ed25519"};
				} else if (edwardsKey.vt == 4){
					return new[]{"ssh-ed448"};
				}
			} else{
				if (key.qp()){
					return new[]{"ssh-dss"};
				} else{
					return new[]{"ssh-dss", "x509v3-sign-dss"};
				}
			}
			return null;
		}

		protected internal override void Ey(string connectionId, int value, bool[] accept){
			if (events != null){
				events.r(connectionId, value, accept);
			}
		}

		/// <summary>
		/// With shutdownOnEof set the channel is shut down through Tl before the owner is told.
		/// </summary>
		public virtual void VV(string connectionId, string channelId){
			if (shutdownOnEof){
				Tl(channelId);
			}
			if (events != null){
				events.x(connectionId, channelId);
			}
		}

		public virtual void u(string connectionId, string user, string service, string authMethod, string password,
			bool[] accept, bool[] partialSuccess, string[] availableMethods, string keyAlgorithm){
			if (events != null){
				events.X(connectionId, user, service, authMethod, password, accept, partialSuccess, availableMethods,
					keyAlgorithm);
			}
		}

		public virtual void AH(string connectionId, string channelId, string service, byte[] parameters, bool[] accept){
			if (events != null){
				events.C(connectionId, channelId, service, parameters, accept);
			}
		}

		public virtual void QE(string connectionId, string channelId, byte[] data){
			if (events != null){
				events.f(connectionId, channelId, data);
			}
		}

		public virtual void Aj(string connectionId, string channelId, string requestType, byte[] packet, bool[] success){
			if (events != null){
				events.p(connectionId, channelId, requestType, packet, success);
			}
		}

		public virtual void rH(string connectionId, string channelId, string requestType, byte[] packet){
			if (events != null){
				events.W(connectionId, channelId, requestType, packet);
			}
		}

		public virtual void QQ(string connectionId, string channelId, bool[] accept){
			if (events != null){
				events.X(connectionId, channelId, accept);
			}
		}

		public virtual void M(string connectionId, string channelId){
			if (events != null){
				events.t(connectionId, channelId);
			}
		}

		public virtual void Vu(string connectionId, string channelId){
			if (events != null){
				events.C(connectionId, channelId);
			}
		}

		public virtual void rj(string connectionId, int level, string message, string category){
			if (events != null){
				events.p(connectionId, level, message, category);
			}
		}

		/// <summary>
		/// Unregisters the channel before the owner hears of it, so TT fails for that id from then
		/// on.
		/// </summary>
		public virtual void Vx(string connectionId, ReU channel){
			RBR.U(channels, channel.h());
			if (events != null){
				events.M(connectionId, channel.h());
			}
		}

		public virtual void T(string connectionId, ReU channel){
			RBR.D(channels, channel.h(), channel);
			if (events != null){
				events.j(connectionId, channel.h());
			}
		}

		protected internal override void Er(string connectionId, int code, string description){
			if (events != null){
				events.i(connectionId, code, description);
			}
		}

		/// <summary>
		/// Removes every channel of the closing connection from channels before raising the event.
		/// o(connectionId) must still resolve at this point.
		/// </summary>
		protected internal override void EO(string connectionId, int code, string description){
			IEnumerator enumerator = RBR.Y(((ReA) (object) o(connectionId)).QT().Values);
			while (enumerator.MoveNext()){
				ReU channel = (ReU) enumerator.Current;
				if (channel != null){
					RBR.U(channels, channel.h());
				}
			}
			if (events != null){
				events.c(connectionId, code, description);
			}
		}

		public virtual void p(string connectionId, string channelId, int[] values, bool[] accept){
		}

		public virtual void B(string connectionId, string channelId, int value){
		}
	}
}
