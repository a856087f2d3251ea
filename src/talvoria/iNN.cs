/*
 * Carries syslog traffic over TCP for an iNf by pairing an outbound client connection with a
 * listening server that share one sync root. Outgoing text goes through q, which frames the bytes
 * in sendBuffer. D(byte[],int) then writes them to an inbound server connection from the iNf's
 * remote host and port if one exists, and otherwise connects or re-points the client. Bytes
 * received on either side reach ProcessReceived, which buffers them per host:port, cuts out
 * complete frames and hands each to iNf.EW. Connection, error and certificate callbacks are passed
 * on to the owner's iPA sink when the owner implements it.
 */
using System;
using System.Collections;

namespace talvoria
{
	internal sealed class iNN : iwC, iPP, iwB, iPD
	{
		/// <summary>
		/// Owning iNf: supplies local and remote host and port settings and receives every parsed
		/// frame through EW.
		/// </summary>
		private iNf syslog;
		
		// Fields
		private iVV server = null;
		
		/// <summary>
		/// Outbound connection, reused across sends and reconnected when the target host or port
		/// changes.
		/// </summary>
		private iVw client = null;
		
		/// <summary>
		/// Written only by D(bool); while true, I(bool) refuses any change to the value that T
		/// reports.
		/// </summary>
		private bool active = false;
		
		/// <summary>
		/// Stays null when the owner is not an iPA; every forwarder checks it before calling.
		/// </summary>
		private iPA eventSink = null;
		
		/// <summary>
		/// Unconsumed received bytes keyed by "host:port", so streams from different peers are
		/// framed separately; replaced by an empty table on each D(bool) call.
		/// </summary>
		private Hashtable receiveBuffers = new Hashtable();
		
		/// <summary>
		/// Scratch buffer shared by every q call and cleared at the start of each one.
		/// </summary>
		private RBV sendBuffer = new RBV();
		
		// Constructors
		public iNN(Object owner, Object syncRoot, iNf syslogControl)
		{
			this.syslog = syslogControl;
			if (owner is iPA) {
				this.eventSink = (iPA)owner;
			}
			
			this.client = new iVw(this, syncRoot);
			this.server = new iVV(this, syncRoot);
			server.M("ShareLocalPort=true");
			server.M("UseBackgroundThread=true");
			client.M("ShareLocalPort=true");
		}
		
		// Methods
		public void a(bool value)
		{
			this.client.kt(value);
			this.server.kt(value);
		}
		
		public bool T()
		{
			return this.client.sK();
		}
		
		public void I(bool enabled)
		{
			// Setting the current value again is a no-op even while active; a different value
			// while active throws code 104.
			if (this.T() == enabled) {
				return;
			}
			if (this.o()) {
				throw new RBi(104, "Control is already Active.");
			}
			
			this.client.Jo(enabled);
			this.server.Jo(enabled);
		}
		
		public iTs M()
		{
			return this.server.Al();
		}
		
		public void g(iTs certificate)
		{
			this.client.Pj(certificate);
			this.server.Pj(certificate);
		}
		
		public iTs J()
		{
			return this.server.BL();
		}
		
		public bool Y()
		{
			return this.server.tu();
		}
		
		public void s(bool enabled)
		{
			this.server.kd(enabled);
		}
		
		public iTs D()
		{
			return this.client.sH();
		}
		
		public void X(iTs certificate)
		{
			this.client.Jy(certificate);
		}
		
		public bool o()
		{
			return active;
		}
		
		public void D(bool activate)
		{
			// Activating twice throws 104. Deactivating always stops the server and drops the
			// client connection, whatever the current state.
			if (this.o() & activate) {
				throw new RBi(104, "Control is already Active.");
			}

			if (activate) {
				// The server takes iNf's local host and port. After it starts, a port of 0 is
				// replaced in iNf by the port the server reports, and the host is written back
				// when RHz.Lx returns true for it.
				this.server.dt(this.syslog.pN());
				this.server.dW(this.syslog.pR());
				
				this.server.kj(true);
				
				if (this.syslog.pR() == 0) {
					this.syslog.mY(this.server.AN());
				}
				
				if (RHz.Lx(this.syslog.pN())) {
					this.syslog.mq(this.server.AA());
				}
			} else {
				this.server.kj(false);
				this.SetConnected(false);
			}
			active = activate;
			// A fresh table ensures no partial frame from before the switch is joined to later
			// data.
			receiveBuffers = new Hashtable();
		}
		
		/// <summary>
		/// Empty data sends nothing. Delimiter 1 to 3 appends one of the RHH byte constants and 4
		/// appends a single zero byte. Any other value, negative included, uses octet counting: 5
		/// bytes with delimiter 0 become "5 " followed by the 5 bytes.
		/// </summary>
		public void q(byte[] data, int delimiter)
		{
			if (data.Length == 0) {
				return;
			}
			if (delimiter > 0 && delimiter <= 4) {
				this.sendBuffer.J();
				
				sendBuffer.U(data);
				
				if (delimiter == 1) {
					sendBuffer.U(RHH.lad);
				} else if (delimiter == 2) {
					sendBuffer.U(RHH.lae);
				} else if (delimiter == 3) {
					sendBuffer.U(RHH.laf);
				} else if (delimiter == 4) {
					sendBuffer.U(new byte[1]);
				}
			} else {
				this.sendBuffer.J();
				
				sendBuffer.U(RHz.Ho(data.Length + " "));
				sendBuffer.U(data);
			}
			// Passes the buffer's array and its count, so unused capacity at the end of the array
			// is not sent.
			this.D(this.sendBuffer.X(), this.sendBuffer.T());
		}
		
		public void D(byte[] data, int length)
		{
			// A null array or zero length returns without connecting or sending.
			if (data == null || length == 0) {
				return;
			}

			String remoteHost = this.syslog.pM();
			
			int remotePort = this.syslog.pY();

			// First looks for an inbound server connection whose remote port and host (Bu) equal
			// iNf's remote settings; a match receives the data and the client is left untouched.
			Hashtable connections = this.server.ml();
			
			IEnumerator enumerator = RBR.K(connections);
			while (enumerator.MoveNext()) {
				Object key = enumerator.Current;
				
				iVw connection = (iVw)RBR.K(connections, key);
				if (connection != null && connection.Be() == remotePort && connection.Bu().Equals(remoteHost)) {
					connection.Ek(data, 0, length);
					return;
				}
			}
			
			// If client.Ay() is true and the target differs, the client is disconnected,
			// retargeted and reconnected. If Ay() is false, it also takes iNf's local host and
			// port before connecting.
			if (this.client.Ay()) {
				if (!this.client.Bu().Equals(remoteHost) || this.client.Be() != remotePort) {
					this.SetConnected(false);
					this.client.ku(remoteHost);
					this.client.hK(remotePort);
					this.SetConnected(true);
				}
			} else {
				this.client.dt(this.syslog.pN());
				this.client.dW(this.syslog.pR());
				this.client.ku(remoteHost);
				this.client.hK(remotePort);
				this.SetConnected(true);
			}

			this.client.Ek(data, 0, length);
		}
		
		public String T(RHB setting)
		{
			return this.client.QZ(setting);
		}
		
		public void J(int value)
		{
			this.client.kk(value);
		}
		
		/// <summary>
		/// kO is set to 60 around the connect or disconnect and then restored to iNf's tO value.
		/// </summary>
		private void SetConnected(bool connected)
		{
			this.client.kO(60);
			this.client.kH(connected);
			this.client.kO(this.syslog.tO());
		}
		
		/// <summary>
		/// Appends data to the buffer for host:port and delivers every complete frame. A frame
		/// whose first byte is a digit 1 to 9 is octet-counted: "12 " announces 12 bytes after the
		/// space. Any other first byte starts a frame ending at LF, CR or a zero byte, and empty
		/// frames are skipped. The delivered prefix is handed to buffer.L, and an unfinished frame
		/// is left for the next call.
		/// </summary>
		private void ProcessReceived(byte[] data, string host, int port)
		{
			String key = (host + (":" + port));
			RBV buffer = null;
			if (!receiveBuffers.ContainsKey(key)) {
				buffer = new RBV();
				RBR.D(receiveBuffers, key, buffer);
			} else {
				buffer = (RBV)RBR.K(receiveBuffers, key);
			}
			buffer.U(data);
			byte[] bytes = buffer.X();
			int count = buffer.T();
			int offset = 0;
			while (offset < count) {
				// A leading '0' is not taken as a length, so such a frame goes to the delimiter
				// branch.
				if (bytes[offset] >= 49 && bytes[offset] <= 57) {
					int frameLength = 0;
					int pos;
					for (pos = offset; pos < count; pos++) {
						if (bytes[pos] >= 48 && bytes[pos] <= 57) {
							frameLength = (frameLength * 10) + (bytes[pos] - 48);
						} else {
							// Any byte other than a digit or space inside the length prefix is
							// reported through f with code -1. buffer.B() is then called and the
							// call returns, so nothing after that point is delivered.
							if (bytes[pos] == 32) {
								pos++;
								break;
							}
							f(-1, ("Received invalid log message '" +
                                   RHz.NX(bytes, 0, count) + "', ignore it."));
							buffer.B();
							return;
						}
					}
					// Covers two waiting cases: the loop ran out before the space arrived (pos ==
					// count), or fewer than frameLength bytes follow the space.
					if (pos < count && (count - pos) >= frameLength) {
						syslog.EW(RHz.D(bytes, pos, frameLength), host, port);
						offset = pos + frameLength;
					} else {
						if (offset > 0) {
							buffer.L(0, offset);
						}
						return;
					}
				} else {
					int pos;
                    for (pos = offset; pos < count && bytes[pos] != 10 && bytes[pos] != 13 && bytes[pos] != 0; pos++) {
						;
					}
					if (pos < count) {
						if ((pos - offset) > 0) {
							syslog.EW(RHz.D(bytes, offset, pos - offset), host, port);
						}
						// CR followed by LF is consumed as one terminator.
						if (bytes[pos] == 13 && (pos + 1) < count && bytes[pos + 1] == 10) {
							pos++;
						}
						offset = pos + 1;
					} else {
						if (offset > 0) {
							buffer.L(0, offset);
						}
						return;
					}
				}
			}
			if (offset > 0) {
				buffer.L(0, offset);
			}
		}
		
		public void tW(string connectionId, int code, string description)
		{
			iVw connection = server.o(connectionId);
			if (connection != null) {
				a(connection.Bn(), connection.Be(), code, description);
			}
		}
		
		public void tA(string connectionId, int code, bool[] flags)
		{
		}
		
		/// <summary>
		/// Server-side data is buffered under the connection's Bu host and remote port.
		/// </summary>
		public void tN(string connectionId, byte[] data, bool endOfLine)
		{
			iVw connection = server.o(connectionId);
			ProcessReceived(data, connection.Bu(), connection.Be());
		}
		
		public void ty(string connectionId, int code, string description)
		{
			iVw connection = server.o(connectionId);
			if (connection != null) {
				I(connection.Bn(), connection.Be(), code, description);
			}
		}
		
		public void tr(string connectionId, int code, string description)
		{
			// Connection-level errors go to the sink with the connection id in front of the
			// description.
			f(code, ("Connection[" + connectionId + "]: " + description));
		}
		
		public void tk(string connectionId)
		{
		}
		
		public void NC(int code, string description)
		{
			a(client.Bn(), client.Be(), code, description);
		}
		
		public void tE(string host, int port, string text)
		{
			L(host, port, text);
		}
		
		public void NF(byte[] data, bool endOfLine)
		{
			// Client-side data is buffered under the client's Bu host and port, the same key a
			// server connection from that peer would use.
			this.ProcessReceived(data, client.Bu(), client.Be());
		}
		
		public void Nt(int code, string description)
		{
			I(client.Bn(), client.Be(), code, description);
		}
		
		public void NW(int code, string message)
		{
			f(code, message);
		}
		
		public void k()
		{
		}
		
		public void t(string text)
		{
			Y(client.Bn(), client.Be(), text);
		}
		
		public void P(string first, string second, string third, int[] numbers, string[] names, string[] values, string[] extras)
		{
		}
		
		public void t(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			L(client.Bu(), client.Be(), certEncoded, subject, issuer, status, accept);
		}
		
		public void i(string connectionId, byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			iVw connection = server.o(connectionId);
			if (connection != null) {
				this.e(connection.Bn(), connection.Be(), certEncoded, subject, issuer, status, accept);
			}
		}
		
		public void Wy(string connectionId, string text)
		{
			iVw connection = server.o(connectionId);
			if (connection != null) {
				Y(connection.Bn(), connection.Be(), text);
			}
		}
		
		/// <summary>
		/// This and the forwarders below each hand their arguments to the matching iPA method and
		/// do nothing when there is no sink.
		/// </summary>
		public void a(string host, int port, int code, string description)
		{
			if (eventSink != null) {
				eventSink.Nt(host, port, code, description);
			}
		}
		
		public void I(string host, int port, int code, string description)
		{
			if (eventSink != null) {
				eventSink.NW(host, port, code, description);
			}
		}
		
		public void L(string host, int port, string text)
		{
			if (eventSink != null) {
				eventSink.rV(host, port, text);
			}
		}
		
		public void e(string host, int port, byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			if (eventSink != null) {
				eventSink.CS(host, port, certEncoded, subject, issuer, status, accept);
			}
		}
		
		public void L(string host, int port, byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			if (eventSink != null) {
				eventSink.Cm(host, port, certEncoded, subject, issuer, status, accept);
			}
		}
		
		public void Y(string host, int port, string text)
		{
			if (eventSink != null) {
				eventSink.ru(host, port, text);
			}
		}
		
		public void f(int code, string message)
		{
			if (eventSink != null) {
				eventSink.dW(code, message);
			}
		}
	}
}
