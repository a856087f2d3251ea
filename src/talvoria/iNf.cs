/*
 * Sends and receives syslog messages in the BSD form or the version 1 form, through the base class
 * by default or through an iNN transport created by X(true). Eu builds one packet from priority,
 * timestamp, hostname and, for version 1, app name, process id, message id and structured data. It
 * activates the control if needed, sends the packet, then clears the outgoing fields. Incoming
 * frames reach EW, which detects their format, parses them into the received* fields, reports them
 * through V to the owner's sink, and clears those fields. QZ exposes both field sets as named
 * settings.
 */
using System;

namespace talvoria
{
	//https://datatracker.ietf.org/doc/html/rfc5424 (The Syslog protocol)
	//https://datatracker.ietf.org/doc/html/rfc3164 (The BSD syslog Protocol)
	/// <summary> Syslog client that supports standard compliant Syslog servers.</summary>
	internal sealed class iNf : iDz
	{
		
		#region Constants and Members
		
		private const String BsdSyslogPattern =
			"<(\\d{1,3})>((?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) ([ \\d]?\\d)( \\d{4})? \\d{2}:\\d{2}:\\d{2}(:\\d{2,3})?)? ([^ ]+)? (.*)";
		
		public const int eio = 0;

		public const int eip = 1;

		public const int eiq = 2;

		public const int F = 3;

		public const int T = 4;

		//facility names for codes from 0 to 23
		private static String[] facilityNames = {
			                         "Kernel",
			                         "User-level",
			                         "Mail System",
			                         "System Daemons",
			                         "Security/authorization",
			                         "Internal",
			                         "Line Printer Subsystem",
			                         "Network News Subsystem",
			                         "UUCP Subsystem",
			                         "Clock Daemon",
			                         "Security/Authorization",
			                         "FTP",
			                         "NTP Subsystem",
			                         "Log Audit",
			                         "Log Alert",
			                         "Clock Daemon",
			                         "Local Use 0",
			                         "Local Use 1",
			                         "Local Use 2",
			                         "Local Use 3",
			                         "Local Use 4",
			                         "Local Use 5",
			                         "Local Use 6",
			                         "Local Use 7"
		                         };
		
		//severity names for codes from 0 to 7
		private static String[] severityNames = {
			                         "Emergency: System Is Unusable",
			                         "Alert: Action Must Be Taken Immediately",
			                         "Critical Condition",
			                         "Error Condition",
			                         "Warning Condition",
			                         "Notice: Normal But Significant Condition",
			                         "Informational Message",
			                         "Debug-level Messages"
		                         };

		public const int eir = 0;
		
		public const int u = 1;
		
		private iPA eventSink = null;
		
		/// <summary>
		/// Groups: 1 priority digits, 2 whole timestamp, 3 day, 4 optional space-prefixed year, 5
		/// optional ':'-prefixed two- or three-digit suffix after the seconds, 6 hostname, 7
		/// message.
		/// </summary>
		private static readonly RBT bsdSyslogRegex = new RBT(
			"<(\\d{1,3})>((?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) ([ \\d]?\\d)( \\d{4})? \\d{2}:\\d{2}:\\d{2}(:\\d{2,3})?)? ([^ ]+)? (.*)", 5);
		
		private bool useHostname = true;
		
		private bool useLocalTime;
		
		/// <summary>
		/// Framing mode passed to iNN.q on each TCP send: 1 to 4 pick a delimiter, and any other
		/// value selects octet counting. It starts at 0 and Reset does not change it.
		/// </summary>
		private int tcpMessageDelimiter;
		
		/// <summary>
		/// 1 selects the version 1 format for sending; any other value sends the BSD form.
		/// </summary>
		private int version;
		
		/// <summary>
		/// Picks the sdElements entry that the SDElementId and SDParam* settings act on.
		/// </summary>
		private int sdElementIndex;
		
		private String appName;
		
		private String procId;
		
		private String msgId;
		
		/// <summary>
		/// When non-empty, sent as is in place of the text built from sdElements.
		/// </summary>
		private String structData;
		
		private System.Collections.Generic.List<iNw> sdElements = new System.Collections.Generic.List<iNw>();
		
		/// <summary>
		/// Received* fields are filled by EW and cleared after V returns, so they hold one
		/// message's values while the sink handles it.
		/// </summary>
		private int receivedSdElementIndex;
		
		private String receivedAppName;
		
		private String receivedProcId;
		
		private String receivedMsgId;
		
		private String receivedStructData;
		
		private System.Collections.Generic.List<iNw> receivedSdElements = new System.Collections.Generic.List<iNw>();
		
		private bool useTcp;
		
		/// <summary>
		/// Non-null exactly when useTcp is true; X(bool) sets both together.
		/// </summary>
		private iNN tcpTransport;
		
		private int port;
		
		#endregion
		
		#region Constructor and Destructor
		
		/// <summary> Creates a new Syslog client.</summary>
		public iNf(Object owner, Object syncRoot)
			: base(owner, syncRoot)
		{
			if (owner is iPA) {
				eventSink = (iPA)owner;
			}

			this.Reset();
		}
		#endregion
		
		public override void kt(bool value)
		{
			// With TCP on, the value also goes to the transport's client and server.
			if (this.useTcp) {
				tcpTransport.a(value);
			}
			base.kt(value);
		}
		
		public override void tH()
		{
			this.Reset();
		}
		
		private void Reset()
		{
			useHostname = true;
			useLocalTime = false;
			version = 0;
			ResetOutgoing();
			ResetReceived();
			try {
				kO(0);
				mY(514);
				TU(514);
				mh("255.255.255.255");
			} catch (RBi) {
			}
		}
		
		public override bool NP()
		{
			// With TCP on, the active state is the transport's own flag, not the base class state;
			// Sx follows the same split.
			if (!useTcp) {
				return base.NP();
			}
			return tcpTransport.o();
		}
		
		public override void Sx(bool value)
		{
			if (useTcp) {
				tcpTransport.D(value);
			} else {
				base.Sx(value);
			}
		}
		
		internal override void kk(int value)
		{
			if (useTcp) {
				base.kk(value);
				tcpTransport.J(value);
			} else {
				base.kk(value);
			}
		}
		
		/// <summary>
		/// Reads or writes one named setting. When setting.T() is true the current value is
		/// returned as text; otherwise the value from the setting is stored and "" is returned.
		/// Unknown names go to the TCP client when TCP is on, or else to the base class.
		/// </summary>
		protected internal override String QZ(RHB setting)
		{
			if (setting.w("UseHostname")) {
				if ((setting.T())) {
					return useHostname.ToString() ?? "";
				}
				useHostname = setting.U();
				return "";
			}

			if (setting.w("UseLocalTime")) {
				if ((setting.T())) {
					return useLocalTime.ToString() ?? "";
				}
				useLocalTime = setting.U();
				return "";
			}
			
			if (setting.w("Version")) {
				if ((setting.T())) {
					return version.ToString() ?? "";
				}
				version = setting.D();
				return "";
			}

			if (setting.w("AppName")) {
				if ((setting.T())) {
					return appName;
				}
				appName = setting.e();
				return "";
			}

			if (setting.w("ProcId")) {
				if ((setting.T())) {
					return procId;
				}
				procId = setting.e();
				return "";
			}
			
			if (setting.w("MsgId")) {
				if ((setting.T())) {
					return msgId;
				}
				msgId = setting.e();
				return "";
			}
			
			if (setting.w("StructData")) {
				if ((setting.T())) {
					return structData;
				}
				structData = setting.e();
				return "";
			}
			
			if (setting.w("SDElementCount")) {
				if ((setting.T())) {
					return sdElements.Count.ToString() ?? "";
				}
				ResizeElements(sdElements, setting.D());
				return "";
			}
			
			if (setting.w("SDElementIndex")) {
				if ((setting.T())) {
					return sdElementIndex.ToString() ?? "";
				}
				// An index at or past the element count is reset to 0 and rejected with 202.
				this.sdElementIndex = setting.D();
				if (this.sdElementIndex >= sdElements.Count) {
					this.sdElementIndex = 0;
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}
				return "";
			}
			
			if (setting.w("SDElementId")) {
				// The index is checked again because SDElementCount may have shrunk the list after
				// the index was set.
				if (this.sdElementIndex >= sdElements.Count) {
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}

				if ((setting.T())) {
					return sdElements[sdElementIndex].U();
				}
				sdElements[sdElementIndex].v(setting.e());
				return "";
			}
			
			if (setting.w("SDParamCount")) {
				if (this.sdElementIndex >= sdElements.Count) {
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}
				if ((setting.T())) {
					return sdElements[sdElementIndex].T().ToString() ?? "";
				}
				sdElements[sdElementIndex].s(setting.D());
				return "";
			}
			
			if (setting.w("SDParamName")) {
				if (this.sdElementIndex >= sdElements.Count) {
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}
				
				iNw element = sdElements[sdElementIndex];
				
				// setting.s() supplies the parameter index; an index at or past the element's
				// parameter count throws 202.
				int paramIndex = setting.s();
				if (paramIndex >= element.T()) {
					throw new RBi(202, "Invalid Index (SDParamIndex).");
				}
				
				if ((setting.T())) {
					return element.T(paramIndex);
				}
				sdElements[sdElementIndex].s(setting.e(), paramIndex);
				return "";
			}
			
			if (setting.w("SDParamValue")) {
				if (this.sdElementIndex >= sdElements.Count) {
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}
				
				iNw element2 = sdElements[sdElementIndex];
				
				int paramIndex = setting.s();
				if (paramIndex >= element2.T()) {
					throw new RBi(202, "Invalid Index (SDParamIndex).");
				}
				
				if ((setting.T())) {
					return element2.p(paramIndex);
				}
				sdElements[sdElementIndex].R(setting.e(), paramIndex);
				return "";
			}


			// The Received* settings mirror the outgoing ones but act on the fields parsed from
			// the last received message.
			if (setting.w("ReceivedAppName")) {
				if ((setting.T())) {
					return receivedAppName;
				}
				receivedAppName = setting.e();
				return "";
			}
			
			if (setting.w("ReceivedProcId")) {
				if ((setting.T())) {
					return receivedProcId;
				}
				receivedProcId = setting.e();
				return "";
			}
			
			if (setting.w("ReceivedMsgId")) {
				if ((setting.T())) {
					return receivedMsgId;
				}
				receivedMsgId = setting.e();
				return "";
			}
			
			if (setting.w("ReceivedStructData")) {
				if ((setting.T())) {
					return receivedStructData;
				}
				this.receivedStructData = setting.e();
				return "";
			}
			
			if (setting.w("ReceivedSDElementCount")) {
				if ((setting.T())) {
					return receivedSdElements.Count.ToString() ?? "";
				}
				ResizeElements(receivedSdElements, setting.D());
				return "";
			}
			
			if (setting.w("ReceivedSDElementIndex")) {
				if ((setting.T())) {
					return receivedSdElementIndex.ToString() ?? "";
				}
				this.receivedSdElementIndex = setting.D();
				if (this.receivedSdElementIndex >= receivedSdElements.Count) {
					this.receivedSdElementIndex = 0;
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}
				return "";
			}
			
			if (setting.w("ReceivedSDElementId")) {
				if (receivedSdElementIndex >= receivedSdElements.Count) {
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}
				if ((setting.T())) {
					return receivedSdElements[receivedSdElementIndex].U();
				}
				receivedSdElements[receivedSdElementIndex].v(setting.e());
				return "";
			}
			
			if (setting.w("ReceivedSDParamCount")) {
				if (receivedSdElementIndex >= receivedSdElements.Count) {
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}
				if ((setting.T())) {
					return receivedSdElements[receivedSdElementIndex].T().ToString() ?? "";
				}
				receivedSdElements[receivedSdElementIndex].s(setting.D());
				return "";
			}
			
			if (setting.w("ReceivedSDParamName")) {
				if (receivedSdElementIndex >= receivedSdElements.Count) {
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}

				iNw element = receivedSdElements[receivedSdElementIndex];
				int paramIndex = setting.s();
				if (paramIndex >= element.T()) {
					throw new RBi(202, "Invalid Index (SDParamIndex).");
				}
				
				if ((setting.T())) {
					return element.T(paramIndex);
				}
				receivedSdElements[receivedSdElementIndex].s(setting.e(), paramIndex);
				return "";
			}
			
			if (setting.w("ReceivedSDParamValue")) {
				if (receivedSdElementIndex >= receivedSdElements.Count) {
					throw new RBi(202, "Invalid Index (SDElementIndex).");
				}
				
				iNw element2 = receivedSdElements[receivedSdElementIndex];
				int paramIndex = setting.s();
				if (paramIndex >= element2.T()) {
					throw new RBi(202, "Invalid Index (SDParamIndex).");
				}
				
				if ((setting.T())) {
					return element2.p(paramIndex);
				}
				receivedSdElements[receivedSdElementIndex].R(setting.e(), paramIndex);
				return "";
			}

			if (setting.w("TCPMessageDelimiter")) {
				if ((setting.T())) {
					return tcpMessageDelimiter.ToString() ?? "";
				}
				this.tcpMessageDelimiter = setting.D();
				return "";
			}
			
			if (useTcp) {
				return tcpTransport.T(setting);
			}
			return base.QZ(setting);
		}
		
		public void Eu(int facility, int severity, String message)
		{
			// Facility fills the upper five bits and severity the low three: facility 4 and
			// severity 2 give (32 & 0xf8) | 2 = 34, written as <34>. Bits of facility above the
			// fifth are dropped.
			int priority = ((facility<<3)&0xf8)|(severity&7);

			iGj now = new iGj();
			
			String format = "";
			if (version == 1) {
				format = "yyyy-MM-ddTHH:mm:ss.fffZ";
			} else {
				// When now.w() is below 10 the BSD format has two spaces and an unpadded day;
				// otherwise it has one space and a two-digit day.
				if (now.w() < 10) {
					format = "MMM  d HH:mm:ss";
				} else {
					format = "MMM dd HH:mm:ss";
				}
			}

			String timestamp = "";
			if (useLocalTime) {
				timestamp = now.Y(format);
			} else {
				timestamp = now.o(format);
			}
			
			String hostname = "";
			try {
				if (useHostname) {
					hostname = RBR.c();
				} else {
					hostname = pN();
					if (hostname.Length == 0 || "0.0.0.0".Equals(hostname)) {
						hostname = RBR.o();
					}
				}
			} catch (Exception) {
				hostname = "";
			}
			
			String packet;
			if (version == 1) {
				// Empty fields become the nil value "-". With nothing set and message "hi", the
				// part after the hostname is "- - - - hi". These writes change the outgoing
				// fields, which are cleared after sending anyway.
				if ((appName).Length == 0) {
					appName = "-";
				}
				if ((procId).Length == 0) {
					procId = "-";
				}
				if ((msgId).Length == 0) {
					msgId = "-";
				}
				if ((structData).Length == 0) {
					structData = BuildStructData();
				}
				packet = "<" + priority + ">1" + " " + timestamp + " " + hostname + " " + appName + " " + procId +
				    " " + msgId + " " + structData;
				// An empty message adds no trailing space.
				if ((message).Length > 0) {
					packet += " " + message;
				}
			} else {
				packet = "<" + priority + ">" + timestamp + " " + hostname + " " + message;
			}

			// Under the lock r, the first send activates the control. The packet is encoded with
			// base.u.I() and goes to iNN.q with the delimiter mode, or to the base h when TCP is
			// off.
			lock (r) {
				if (!NP()) {
					Sx(true);
				}
				
				if (useTcp) {
					tcpTransport.q(RHz.Id(packet, base.u.I()), tcpMessageDelimiter);
				} else {
					h(RHz.Id(packet, base.u.I()));
				}
			}

			// Outgoing fields apply to one message only.
			ResetOutgoing();
		}
		
		private bool IsValidTimestamp(String text)
		{
			// Accepts the nil value "-", or text that iGj.D parses with one of the listed formats;
			// an RBi from the parse means invalid.
			if ("-".Equals(text)) {
				return true;
			}

			String[] formats = {
				             "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.ffZ", "yyyy-MM-ddTHH:mm:ss.fffZ",
				             "yyyy-MM-ddTHH:mm:ss.ffffffZ", "yyyy-MM-ddTHH:mm:ss.fffffffffZ", "yyyy-MM-ddTHH:mm:ss zzz"
			             };

			try {
				iGj.D(text, formats, false);
				return true;
			} catch (RBi) {
				return false;
			}
		}
		
		private void ResetOutgoing()
		{
			appName = "";
			procId = "";
			msgId = "";
			structData = "";
			sdElements.Clear();
			sdElementIndex = 0;
		}
		
		private void ResetReceived()
		{
			receivedAppName = "";
			receivedProcId = "";
			receivedMsgId = "";
			receivedStructData = "";
			receivedSdElements.Clear();
			this.receivedSdElementIndex = 0;
		}
		
		private void ParseReceivedStructData()
		{
			// Splits on ']' and parses every piece longer than one character without its first
			// character. For "[a x=\"1\"][b]" the pieces parsed are "a x=\"1\"" and "b".
			String[] parts = receivedStructData.Split(']');
			for (int index = 0; index < parts.Length; index++) {
				if (parts[index].Length > 1) {
					iNw element = new iNw();
					element.U(parts[index].Substring(1));
					receivedSdElements.Add(element);
				}
			}
		}
		
		private String BuildStructData()
		{
			// Elements are joined with no separator, as in "[a][b]"; with no elements the nil
			// value "-" is used.
			if (sdElements.Count == 0) {
				return "-";
			}
			
			String result = "";
			for (int index = 0; index < sdElements.Count; index++) {
				result += sdElements[index].ToString();
			}
			return result;
		}
		
		private void ResizeElements(System.Collections.Generic.List<iNw> elements, int count)
		{
			int current = elements.Count;
			// Growing appends empty iNw instances and shrinking removes from the end; the elements
			// that remain keep their content.
			if (count >= current) {
				elements.Capacity = count;
				for (int index = current; index < count; index++) {
					elements.Add(new iNw());
				}
				
				return;
			}
			elements.RemoveRange(count, current - count);
		}
		
		public override void EW(byte[] data, String remoteAddress, int remotePort)
		{
			// Decodes the bytes with base.u.o() before parsing.
			String text = RHz.IN(data, base.u.o());
			// The received packet's format is kept apart from the version this client sends.
			int receivedVersion;
			
			// Version 1 is recognised by '>' followed by '1' at byte offset 2, 3 or 4, which fits
			// a priority of one to three digits: in "<34>1" the '>' is at 3 and the '1' at 4.
			// Frames of five bytes or fewer are parsed as BSD.
			if ((data).Length > 5) {
				if ((data[2 + 0] == '>') && (data[3 + 0] == '1') ||
				    (data[3 + 0] == '>') && (data[4 + 0] == '1') ||
				    (data[4 + 0] == '>') && (data[5 + 0] == '1')) {
					receivedVersion = 1;
				} else {
					receivedVersion = 0;
				}
			} else {
				receivedVersion = 0;
			}
			
			if (receivedVersion == 1) {
				// Splits into at most seven fields: header, timestamp, host, app name, proc id,
				// msg id, and the rest, which holds structured data and the message. Fewer than
				// seven fields gives a non-conforming event with only the raw data.
				String[] fields = text.Split(new[] {' '}, 7);
				if ((fields).Length < 7) {
					V(0, 0, "", "", "", false, data, remoteAddress, remotePort);
				} else {
					int priority = 0;
					bool valid = false;
					String header = fields[0];
					// Only a header of the form "<N>1" sets valid; otherwise priority stays 0.
					if ((header[0] == '<') && header.EndsWith(">1", StringComparison.Ordinal)) {
						priority = n(RHz.IM(header, 1));
						valid = true;
					}

					int facility = ((priority >> 3) & 31);
					int severity = (priority & 7);
					
					String timestamp = fields[1];
					// The nil value "-" becomes an empty string for hostname, app name, proc id
					// and msg id.
					String hostname = fields[2].Equals("-") ? "" : fields[2];
					receivedAppName = fields[3].Equals("-") ? "" : fields[3];
					receivedProcId = fields[4].Equals("-") ? "" : fields[4];
					receivedMsgId = fields[5].Equals("-") ? "" : fields[5];
					String message = "";

					// A rest starting with "- " has no structured data, and the message follows
					// the space. "- " with nothing after it is invalid.
					if (fields[6].StartsWith("- ", StringComparison.Ordinal)) {
						receivedStructData = "";
						if ((fields[6]).Length < 3) {
							valid = false;
						} else {
							message = fields[6].Substring(2);
						}
					} else {
						// Otherwise structured data ends at the first "] " and the message follows
						// it, so "[a x=\"1\"] hello" gives message "hello". A rest ending in "]"
						// with no "] " is all structured data with an empty message; anything else
						// is invalid.
						int endIndex = fields[6].IndexOf("] ", StringComparison.Ordinal);
						if (endIndex > 0) {
							receivedStructData = fields[6].Substring(0, endIndex + 1);
							ParseReceivedStructData();
							if ((fields[6]).Length > 2) {
								message = fields[6].Substring(endIndex + 2);
							}
						} else {
							if (fields[6].EndsWith("]", StringComparison.Ordinal)) {
								receivedStructData = fields[6];
								ParseReceivedStructData();
							} else {
								receivedStructData = "";
								valid = false;
							}
						}
					}

					// Only a valid header and structure plus an accepted timestamp report the
					// parsed values. Otherwise facility, severity, timestamp, host and message are
					// sent as zeros and empty strings.
					if (valid && IsValidTimestamp(fields[1])) {
						V(
						  facility, severity, timestamp, hostname, message, true, data,
						  remoteAddress, remotePort);
					} else {
						V(0, 0, "", "", "", false, data, remoteAddress, remotePort);
					}
				}
			} else {
				// BSD text that does not match the pattern is reported as non-conforming with
				// facility and severity 0.
				RBm match = bsdSyslogRegex.s(text);
				if (match.s()) {
					int priority = int.Parse(match.f(1));
					int facility = ((priority >> 3) & 31);
					int severity = (priority & 7);
					String timestamp = match.f(2);
					bool conforms = !match.D(3) && match.D(4) && match.D(5);
					String hostname = match.f(6);
					String message = match.f(7);
					
					if (timestamp == null) {
						timestamp = "";
					}
					if (hostname == null) {
						hostname = "";
					}
					if (message == null) {
						message = "";
					}
					V(facility, severity, timestamp, hostname, message, conforms, data, remoteAddress, remotePort);
				} else {
					V(0, 0, "", "", "", false, data, remoteAddress, remotePort);
				}
			}

			// Received fields are cleared only after the event has been raised.
			this.ResetReceived();
		}
		
		public void V(int facility, int severity, String timestamp, String hostname, String message, bool conforms, byte[] data, String remoteAddress, int remotePort)
		{

			// Nothing happens without a sink. BSD priority 999 gives facility (999 >> 3) & 31 =
			// 28, beyond the 24 names, so "<unknown facility>" is sent with severity 7.
			if (this.eventSink != null) {
				String facilityName = "<unknown facility>";
				if ((facility > -1) && (facility < facilityNames.Length)) {
					facilityName = facilityNames[facility];
				}
				
				String severityName = "<unknown severity>";
				if ((severity > -1) && (severity < severityNames.Length)) {
					severityName = severityNames[severity];
				}
				
				eventSink.y(facility, facilityName, severity, severityName, timestamp, hostname, message, conforms, data, remoteAddress, remotePort);
			}
		}
		
		#region TCP
		
		public bool v()
		{
			return useTcp;
		}
		
		public void X(bool enabled)
		{
			// Changing TCP mode while active throws 117. Enabling always creates a new iNN that
			// shares the sink, the lock r and this instance, replacing any earlier transport and
			// its settings.
			if (NP()) {
				throw new RBi(117, "You cannot change the enable TCP when control is Active.");
			}
			useTcp = enabled;
			if (useTcp) {
				tcpTransport = new iNN(eventSink, r, this);
			} else {
				tcpTransport = null;
			}
		}
		
		public bool Y()
		{
			// Getters in this region return false or null when TCP is off. Each setter throws 117
			// while active and 702 when TCP is off.
			return tcpTransport != null && tcpTransport.T();
		}
		
		public void e(bool enabled)
		{
			if (NP()) {
				throw new RBi(117, "You cannot change the SSLEnabled when control is Active.");
			}
			if (tcpTransport == null) {
				throw new RBi(702, "Please set UseTCP to true before using the feature.");
			}
			tcpTransport.I(enabled);
		}
		
		public iTs L()
		{
			return tcpTransport != null ? tcpTransport.D() : null;
		}
		
		public void s(iTs certificate)
		{
			if (NP()) {
				throw new RBi(117, "You cannot change the SSLAcceptServerCert when control is Active.");
			}
			if (tcpTransport == null) {
				throw new RBi(702, "Please set UseTCP to true before using the feature.");
			}
			tcpTransport.X(certificate);
		}
		
		public bool K()
		{
			return tcpTransport != null && tcpTransport.Y();
		}
		
		public void D(bool enabled)
		{
			if (NP()) {
				throw new RBi(117, "You cannot change the SSLAuthenticateClients when control is Active.");
			}
			if (tcpTransport == null) {
				throw new RBi(702, "Please set UseTCP to true before using the feature.");
			}
			tcpTransport.s(enabled);
		}
		
		public iTs X()
		{
			return tcpTransport != null ? tcpTransport.M() : null;
		}
		
		public void g(iTs certificate)
		{
			if (NP()) {
				throw new RBi(117, "You cannot change the SSLCert when control is Active.");
			}
			if (tcpTransport == null) {
				throw new RBi(702, "Please set UseTCP to true before using the feature.");
			}
			tcpTransport.g(certificate);
		}
		
		public iTs B()
		{
			return tcpTransport != null ? tcpTransport.J() : null;
		}
		
		#endregion
		#region Event Dispatcher
		
		public int o()
		{
			return this.port;
		}
		
		public void Y(int value)
		{
			this.port = value;
		}

		/// <summary>
		/// Forwarders to the sink, each skipped when there is none.
		/// </summary>
		public void s(String host, int remotePort, int code, String description)
		{
			if (eventSink != null) {
				eventSink.Nt(host, remotePort, code, description);
			}
		}
		
		public void h(String host, int remotePort, int code, String description)
		{
			if (eventSink != null) {
				eventSink.NW(host, remotePort, code, description);
			}
		}
		
		public void Ex(String host, int remotePort, String text)
		{
			if (eventSink != null) {
				eventSink.rV(host, remotePort, text);
			}
		}
		
		public void h(String host, int remotePort, byte[] certEncoded, String subject, String issuer, String status, bool[] accept)
		{
			if (eventSink != null) {
				eventSink.CS(host, remotePort, certEncoded, subject, issuer, status, accept);
			}
		}
		
		public void J(String host, int remotePort, byte[] certEncoded, String subject, String issuer, String status, bool[] accept)
		{
			if (eventSink != null) {
				eventSink.Cm(host, remotePort, certEncoded, subject, issuer, status, accept);
			}
		}
		
		public void Ei(String host, int remotePort, String text)
		{
			if (eventSink != null) {
				eventSink.ru(host, remotePort, text);
			}
		}
		#endregion
	}
}
