/*
 * Sends and receives syslog messages in either the older BSD-style layout or the version 1 (RFC
 * 5424) layout. Traffic goes over the inherited datagram session or, when TCP is switched on,
 * through a TcpTransport that also receives the activation, timeout and unknown
 * ApplyConfigProperty calls. Outgoing header fields and structured-data elements are set through
 * ApplyConfigProperty, consumed by SendMessage and then cleared, so they apply to one message
 * only. Incoming bytes reach OnDataReceived, which parses them, fills the received fields, reports
 * the result to the listener through NotifyMessage and then clears those fields. TCP and SSL
 * settings can only be changed while the session is inactive.
 */
using System;
using System.Collections.Generic;
namespace Ixvazo {
	internal sealed class SyslogClient : CallbackSession {
		public SyslogClient( object parent, object sk) : base( parent, sk ) {
			
			// The listener is set only when the parent implements IRecordWriter3. Without it,
			// every notification method below does nothing.
			if ( parent is IRecordWriter3 )
			{
				listener = (IRecordWriter3)parent;
			}
			
			Initialize();
		}
		
		/// <summary>
		/// With TCP on, the transport's client and server are disposed along with the base session.
		/// </summary>
		public override void DisposeManaged(bool value) {
			
			if ( useTcp )
			{
				tcpTransport.SetActive( value );
			}

			base.DisposeManaged( value );
		}

		public override void Reset() {
			Initialize();
		}

		/// <summary>
		/// Defaults are the host name in the header, UTC timestamps, the BSD layout (version 0),
		/// port 514 both ways and the IPv4 broadcast address as target. A PgpException from any
		/// setter is swallowed, so once one throws, the setters after it in the block are skipped.
		/// </summary>
		private void Initialize()
		{
			
			useHostname = true;

			useLocalTime = false;
			version = 0;
			
			ResetOutgoingParams();
			ResetReceivedParams();

			try
			{
				SetTimeoutSeconds( 0 );
				SetLocalPort ( 514 );
				SetRemotePort ( 514 );
				SetRemoteHost ( "255.255.255.255" );
			}
			catch ( PgpException )
			{}
		}

		/// <summary>
		/// With TCP on, activity is the transport's own flag set by SetConnected rather than the
		/// base session's state.
		/// </summary>
		public override bool IsActive()
		{
			
			if ( ! useTcp )
			{
				return base.IsActive();
			}
			
			return tcpTransport.IsActive();
		}

		public override void SetActive(bool value) {
			
			if ( useTcp )
			{
				tcpTransport.SetConnected( value );
			}
			else
			{
				base.SetActive( value );
			}
		}

		/// <summary>
		/// The base session always gets the timeout; with TCP on, it is also passed to the
		/// transport's client.
		/// </summary>
		internal override void WaitForTimeout(int value)
		{

			if ( useTcp )
			{
				base.WaitForTimeout( value );
				tcpTransport.SetTimeout( value );
				
				return;
			}
			
			base.WaitForTimeout( value );
		}
		
		/// <summary>
		/// A known property with no value is read and returns its current value as text; with a
		/// value it is written and returns an empty string. Unknown names go to the base session
		/// for UDP or to the TCP client's settings for TCP.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty uri) {
			if (uri.IsNamed("UseHostname")) {
				if (uri.IsValueless()) {
					return useHostname.ToString() ?? "";
				}
				else {
					useHostname = uri.GetBooleanValue();
				}
			}
			else if (uri.IsNamed("UseLocalTime")) {
				if (uri.IsValueless()) {
					return useLocalTime.ToString() ?? "";
				}
				else {
					useLocalTime = uri.GetBooleanValue();
				}
			}
			else if (uri.IsNamed("Version")) {
				if (uri.IsValueless()) {
					return version.ToString() ?? "";
				}
				else {
					version = uri.GetIntValue();
				}
			}
			else if (uri.IsNamed( "AppName" ))
			{
				if (uri.IsValueless()) {
					return appName;
				}
				else {
					appName = uri.GetRawValue();
				}
			}
			else if (uri.IsNamed( "ProcId" ))
			{
				if (uri.IsValueless()) {
					return procId;
				}
				else {
					procId = uri.GetRawValue();
				}
			}
			else if (uri.IsNamed( "MsgId" ))
			{
				if (uri.IsValueless()) {
					return msgId;
				}
				else {
					msgId = uri.GetRawValue();
				}
			}
			else if (uri.IsNamed( "StructData" ))
			{
				if (uri.IsValueless()) {
					return structData;
				}
				else {
					structData = uri.GetRawValue();
				}
			}
			else if (uri.IsNamed("SDElementCount"))
			{
				if (uri.IsValueless()) {
					return sdElements.Count.ToString() ?? "";
				}
				else {
					// Growing appends empty elements and shrinking drops elements from the end. A
					// negative count clears the list.
					ResizeList( sdElements, uri.GetIntValue() );
				}
			}
			else if (uri.IsNamed("SDElementIndex"))
			{
			
				if (uri.IsValueless()) {
					return sdElementIndex.ToString() ?? "";
				}
			
				// The index is stored before the range check, so an index past the end is reset to
				// 0 before the exception. With no elements, every index is rejected.
				sdElementIndex = uri.GetIntValue();
				if ( sdElementIndex >= sdElements.Count )
				{
					sdElementIndex = 0;
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}

			}
			else if (uri.IsNamed("SDElementId"))
			{
				// Element-level properties act on the element chosen by SDElementIndex, so that
				// index must be set first. The check is repeated here because the list may have
				// been shrunk since the index was set.
				if ( sdElementIndex >= sdElements.Count )
				{
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}			
				
				if (uri.IsValueless()) {
					return sdElements[sdElementIndex].GetId();
				}
				else {
					sdElements[sdElementIndex].SetId(uri.GetRawValue());
				}
			}
			else if (uri.IsNamed("SDParamCount"))
			{
				if ( sdElementIndex >= sdElements.Count )
				{
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}
			
				if (uri.IsValueless()) {
					return sdElements[sdElementIndex].GetParamCount().ToString() ?? "";
				}
				else {
					// The count resizes both the name and value lists of this element; new slots
					// are then set through SDParamName and SDParamValue.
					sdElements[sdElementIndex].SetParamCount(uri.GetIntValue());
				}
			}
			else if (uri.IsNamed("SDParamName"))
			{
				if ( sdElementIndex >= sdElements.Count )
				{
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}
				
				StructuredDataElement element = sdElements[sdElementIndex];
				
				// The parameter index comes from the property itself, while the element comes from
				// the stored SDElementIndex.
				int paramIndex = uri.GetIndex();
				
				if ( paramIndex >= element.GetParamCount() )
				{
					throw new PgpException( 202, "Invalid Index (SDParamIndex)." );
				}
			
				if (uri.IsValueless()) {
					return element.GetParamName(paramIndex);
				}
				else {
					sdElements[sdElementIndex].SetParamName( uri.GetRawValue(), paramIndex );
				}
			}
			else if (uri.IsNamed("SDParamValue"))
			{
				if ( sdElementIndex >= sdElements.Count )
				{
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}
				
				StructuredDataElement element = sdElements[sdElementIndex];
				
				int paramIndex = uri.GetIndex();
				
				if ( paramIndex >= element.GetParamCount() )
				{
					throw new PgpException( 202, "Invalid Index (SDParamIndex)." );
				}
			
				if (uri.IsValueless()) {
					return element.GetParamValue(paramIndex);
				}
				else {
					sdElements[sdElementIndex].SetParamValue( uri.GetRawValue(), paramIndex );
				}
			}
			else if (uri.IsNamed("ReceivedAppName"))
			{
				// The Received* properties read, and can overwrite, the fields that OnDataReceived
				// fills. That method clears them before returning, so afterwards they read as
				// empty unless set again.
				if (uri.IsValueless()) {
					return receivedAppName;
				}
				else {
					receivedAppName = uri.GetRawValue();
				}
			}
			else if (uri.IsNamed("ReceivedProcId"))
			{
				if (uri.IsValueless()) {
					return receivedProcId;
				}
				else {
					receivedProcId = uri.GetRawValue();
				}
			}
			else if (uri.IsNamed("ReceivedMsgId"))
			{
				if (uri.IsValueless()) {
					return receivedMsgId;
				}
				else {
					receivedMsgId = uri.GetRawValue();
				}
			}
			else if (uri.IsNamed("ReceivedStructData"))
			{
				if (uri.IsValueless()) {
					return receivedStructData;
				}
				else {
					receivedStructData = uri.GetRawValue();
				}
			}
			else if (uri.IsNamed("ReceivedSDElementCount"))
			{
				if (uri.IsValueless()) {
					return receivedSdElements.Count.ToString() ?? "";
				}
				else {
					ResizeList( receivedSdElements, uri.GetIntValue() );
				}
			}
			else if (uri.IsNamed("ReceivedSDElementIndex"))
			{
			
				if (uri.IsValueless()) {
					return receivedSdElementIndex.ToString() ?? "";
				}
			
				receivedSdElementIndex = uri.GetIntValue();
				if ( receivedSdElementIndex >= receivedSdElements.Count )
				{
					receivedSdElementIndex = 0;
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}

			}
			else if (uri.IsNamed("ReceivedSDElementId"))
			{
				if ( receivedSdElementIndex >= receivedSdElements.Count )
				{
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}			
				
				if (uri.IsValueless()) {
					return receivedSdElements[receivedSdElementIndex].GetId();
				}
				else {
					receivedSdElements[receivedSdElementIndex].SetId(uri.GetRawValue());
				}
			}
			else if (uri.IsNamed("ReceivedSDParamCount"))
			{
				if ( receivedSdElementIndex >= receivedSdElements.Count )
				{
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}
			
				if (uri.IsValueless()) {
					return receivedSdElements[receivedSdElementIndex].GetParamCount().ToString() ?? "";
				}
				else {
					receivedSdElements[receivedSdElementIndex].SetParamCount(uri.GetIntValue());
				}
			}
			else if (uri.IsNamed("ReceivedSDParamName"))
			{
				if ( receivedSdElementIndex >= receivedSdElements.Count )
				{
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}
				
				StructuredDataElement element = receivedSdElements[receivedSdElementIndex];
				
				int paramIndex = uri.GetIndex();
				
				if ( paramIndex >= element.GetParamCount() )
				{
					throw new PgpException( 202, "Invalid Index (SDParamIndex)." );
				}
			
				if (uri.IsValueless()) {
					return element.GetParamName(paramIndex);
				}
				else {
					receivedSdElements[receivedSdElementIndex].SetParamName( uri.GetRawValue(), paramIndex );
				}
			}
			else if (uri.IsNamed("ReceivedSDParamValue"))
			{
				if ( receivedSdElementIndex >= receivedSdElements.Count )
				{
					throw new PgpException( 202, "Invalid Index (SDElementIndex)." );
				}
				
				StructuredDataElement element = receivedSdElements[receivedSdElementIndex];
				
				int paramIndex = uri.GetIndex();
				
				if ( paramIndex >= element.GetParamCount() )
				{
					throw new PgpException( 202, "Invalid Index (SDParamIndex)." );
				}
			
				if (uri.IsValueless()) {
					return element.GetParamValue(paramIndex);
				}
				else {
					receivedSdElements[receivedSdElementIndex].SetParamValue( uri.GetRawValue(), paramIndex );
				}
			}
			else if (uri.IsNamed("TCPMessageDelimiter")) {
				if ( uri.IsValueless() ) {
					return messageDelimiter.ToString() ?? "";
				} else {
					messageDelimiter = uri.GetIntValue();
				}
			} else {
				if (!useTcp) {
					return base.ApplyConfigProperty(uri);
				}
				
				return tcpTransport.ReadSetting( uri );
			}
			
			return "";
		}

		/// <summary>
		/// Builds the whole message text, activates the session if needed, sends the text under
		/// SyncLock and then clears the per-message fields.
		/// </summary>
		public void SendMessage(int facility, int severity, string message) {
			// Priority is facility times 8 plus severity, each masked to its range. Facility 1 and
			// severity 5 give (8 & 248) | 5 = 13, and facility 32 wraps to 0.
			int id = facility << 3 & 248 | severity & 7;
			SyndicationDate localDateTime = new SyndicationDate();
			
			string format = "";
			
			if (version == 1) {
				format = "yyyy-MM-ddTHH:mm:ss.fffZ";
			}
			else if ( localDateTime.GetDay() < 10 )
			{
				format = "MMM  d HH:mm:ss";
			}
			else
			{
				format = "MMM dd HH:mm:ss";
			}

			string ltimeDateStr = "";
			if (useLocalTime) {
				ltimeDateStr = localDateTime.Format( format );
			}
			else {
				ltimeDateStr = localDateTime.FormatUtc( format );
			}

			string localIP = "";
			
			try
			{
				if (useHostname) {
					localIP = DictionaryHelper.GetLocalHostName();
				} else
				{
					localIP = GetLocalHost();
					if ( localIP.Length == 0 || localIP.Equals( "0.0.0.0" ) )
					{            
						localIP = DictionaryHelper.GetLocalAddress();
					}
				}
			}
			catch ( System.Exception )
			{
				localIP = "";
			}

			string syslog;
			
			// Empty version 1 fields are written as the nil value "-", and empty structured data
			// is built from the SD elements.
			if (version == 1) {
				if (appName.Length == 0) {
					appName = "-";
				}
				
				if (procId.Length == 0) {
					procId = "-";
				}

				if (msgId.Length == 0) {
					msgId = "-";
				}
				
				if (structData.Length == 0) {
					structData = BuildStructData();
				}

				// For example, facility 1, severity 5 and only an app name of "app" give "<13>1
				// <timestamp> <host> app - - - message". The message and its space are left out
				// when the message is empty.
				syslog = "<" + id.ToString() + ">1 " + ltimeDateStr + " " + localIP + " " + appName + " " + procId + " " + msgId + " "
				+ structData;

				if ( message.Length > 0 )
				{
					syslog += " " + message;
				}
			}
			else {
				// The BSD layout has no version digit and no RFC 5424 fields, for example "<13>Mar
				// 5 10:00:00 host message".
				syslog = "<" + id.ToString() + ">" + ltimeDateStr + " " + localIP + " " + message;
			}

			// Activation and sending share SyncLock, so concurrent senders cannot both activate
			// the session or interleave their writes.
			lock (SyncLock) {
				if (!IsActive()) {
					SetActive(true);
				}

				if (useTcp) {
					tcpTransport.SendBytes( StringHelper.GetBytes(syslog, ByteEncoding.GetCharset()), messageDelimiter );
				}
				else {
					SendData(StringHelper.GetBytes(syslog, ByteEncoding.GetCharset()));
				}
			}
			
			ResetOutgoingParams();
		}

		// valid timestamps and 'syslog't
		private bool IsValidTimestamp(string timestamp) {
			// The nil timestamp "-" is accepted. Any other text must match one of the listed
			// layouts, and a PgpException from the parse counts as invalid.
			if ("-".Equals(timestamp)) {
				return true;
			}

			string[] formats = new[] {
				"yyyy-MM-ddTHH:mm:ssZ",
				"yyyy-MM-ddTHH:mm:ss.ffZ",
				"yyyy-MM-ddTHH:mm:ss.fffZ",
				"yyyy-MM-ddTHH:mm:ss.ffffffZ",
				"yyyy-MM-ddTHH:mm:ss.fffffffffZ",
				"yyyy-MM-ddTHH:mm:ss zzz"
			};

			try {
				SyndicationDate.ParseDateWithFormats(timestamp, formats, false); // tz is not always present, so just ignore it
				
				return true;
			}
			catch ( PgpException )
			{
				return false;
			}
		}

		// reset RFC 5424 variables
		private void ResetOutgoingParams() {
			appName = "";
			procId = "";
			msgId = "";
			structData = "";
			
			sdElements.Clear();

			sdElementIndex = 0;
		}

		// just reset the received params
		private void ResetReceivedParams() {
			receivedAppName = "";
			receivedProcId = "";
			receivedMsgId = "";
			receivedStructData = "";
			
			receivedSdElements.Clear();

			receivedSdElementIndex = 0;
		}

		// see https://www.ietf.org/rfc/rfc5424.txt, p.9
		private void ParseReceivedStructData() {
			// Splits on ']' and drops the first character of each piece, which is the '['. For
			// example, [a x="1"][b] gives a x="1" and b, and the empty tail is skipped. The result
			// of Parse is not checked, so a malformed element is still added with whatever it
			// parsed.
			string[] elements = receivedStructData.Split( new char [] {']'} );
			for (int i = 0; i < elements.Length; i++)
			{
				if (elements[i].Length > 1)
				{
					StructuredDataElement newItem = new StructuredDataElement();
					newItem.Parse(elements[i].Substring(1));
					receivedSdElements.Add( newItem );
				}
			}
		}

		// return proper sd representation
		private string BuildStructData() {
			// With no elements, the nil value "-" is returned; otherwise the ToString results of
			// the elements are joined with no separator.
			if ( sdElements.Count == 0 )
			{
				return "-";
			}

			string result = "";
			for (int i=0; i < sdElements.Count; i++)
			{
				result += sdElements[i];
			}

			return result;
		}

		// resize list to m_sdElements to count
		private void ResizeList(List<StructuredDataElement> sdList, int count) {
			int oldCount = sdList.Count;
			if (count >= oldCount) {
				sdList.Capacity = count;
				for (int i = oldCount; i < count; i++) {
					sdList.Add(new StructuredDataElement());
				}
			} else {
				// Shrinking keeps the first count elements. A negative count is clamped to 0 and
				// removes them all.
				sdList.RemoveRange(Math.Max(count, 0), oldCount - Math.Max(count, 0));
			}
		}

		public override void OnDataReceived(byte[] data, string remoteHost, int remotePort) {
			string text = StringHelper.Decode(data, ByteEncoding.GetCharset());
			// The received packet's format is kept apart from the version this client sends.
			int receivedVersion;

			// Version 1 is recognised by the bytes ">1" right after a priority of one to three
			// digits. In "<13>1 ..." byte 3 is '>' and byte 4 is '1'. Anything else, including
			// packets of six bytes or fewer, goes to the legacy parser.
			if (data.Length > 5 && (data[2] == 62 && data[3] == 49 || data[3] == 62 && data[4] == 49 || data[4] == 62 && data[5] == 49)) {
				receivedVersion = 1;
			}
			else {
				receivedVersion = 0;
			}

			if (receivedVersion == 1) {
				// The split stops at seven parts, so the last part keeps the structured data and
				// the message with their spaces. The parts are the priority and version,
				// timestamp, host, app name, process id, message id, and the rest.
				string[] parts = text.Split(new char[] {' '}, 7);

				if (parts.Length < 7) {
					// With too few fields, the message is reported as non-conforming and only the
					// raw packet is passed on.
					NotifyMessage(0, 0, "", "", "", false, data, remoteHost, remotePort);
				}
				else {
					int priority = 0;
					bool conforms = false;
					string header = parts[0];

					if (header[0] == '<' && header.EndsWith(">1", StringComparison.Ordinal)) {
						// The priority is parsed from the header text after '<'. A header without
						// the trailing ">1" leaves the priority at 0 and the message
						// non-conforming.
						priority = ((SecurityProvider)this).ParseIntLenient(StringHelper.Substring(header, 1));
						conforms = true;
					}

					// A priority of 13 gives facility 1 and severity 5.
					int facility = priority >> 3 & 31;
					int severity = priority & 7;
					string timestamp = parts[1];
					// Nil "-" fields are reported as empty strings.
					string hostname = parts[2].Equals("-") ? "" : parts[2];
					receivedAppName = parts[3].Equals("-") ? "" : parts[3];
					receivedProcId = parts[4].Equals("-") ? "" : parts[4];
					receivedMsgId = parts[5].Equals("-") ? "" : parts[5];
					string message = "";

					// A leading "- " means there is no structured data, and the message is
					// everything after it. A bare "- " with nothing after it is non-conforming.
					if (parts[6].StartsWith("- ", StringComparison.Ordinal)) {
						receivedStructData = "";

						if (parts[6].Length < 3) {
							conforms = false;
						}
						else {
							message = parts[6].Substring(2);
						}
					}
					else {
						// Otherwise the structured data runs up to and including the first "] ",
						// and the message follows it. When there is no "] ", the whole rest must
						// end in ']' to count as structured data with no message.
						int end = parts[6].IndexOf("] ", StringComparison.Ordinal);

						if (end <= 0) {
							if (parts[6].EndsWith("]", StringComparison.Ordinal)) {
								receivedStructData = parts[6];
								ParseReceivedStructData();
							}
							else {
								receivedStructData = "";
								conforms = false;
							}
						}
						else {
							receivedStructData = parts[6].Substring(0, end + 1);
							ParseReceivedStructData();

							if (parts[6].Length > 2) {
								message = parts[6].Substring(end + 2);
							}
						}
					}

					// Only a conforming message with a valid timestamp is reported with its parsed
					// fields. Anything else is reported with zeros and empty strings, and the
					// listener still gets the raw packet.
					if (conforms && IsValidTimestamp(parts[1])) {
						NotifyMessage(facility, severity, timestamp, hostname, message, true, data, remoteHost, remotePort);
					}
					else {
						NotifyMessage(0, 0, "", "", "", false, data, remoteHost, remotePort);
					}
				}
			}
			else {
				// The legacy groups are: 1 priority, 2 whole timestamp, 3 day, 4 optional year, 5
				// optional colon-prefixed part after the seconds, 6 host, and 7 message.
				MatchResult match = legacyPattern.Match(text);

				if (match.HasMatch()) {
					// The priority has at most three digits, so it is at most 999. Masking keeps
					// the facility in 0 to 31; for example, 255 gives facility 31, which has no
					// name in the table.
					int priority = int.Parse(match.GetGroup(1));
					int facility = priority >> 3 & 31;
					int severity = priority & 7;
					string timestamp = match.GetGroup(2);
					// The message conforms when the timestamp has a day but neither a year nor the
					// extra part after the seconds.
					bool conforms = !match.IsGroupEmpty(3) && match.IsGroupEmpty(4) && match.IsGroupEmpty(5);
					string hostname = match.GetGroup(6);
					string message = match.GetGroup(7);

					// A null group is turned into an empty string before the listener sees it.
					if (timestamp == null) {
						timestamp = "";
					}

					if (hostname == null) {
						hostname = "";
					}

					if (message == null) {
						message = "";
					}

					NotifyMessage(facility, severity, timestamp, hostname, message, conforms, data, remoteHost, remotePort);
				}
				else {
					NotifyMessage(0, 0, "", "", "", false, data, remoteHost, remotePort);
				}
			}

			// The received fields are cleared after every notification, including after a failed
			// parse.
			ResetReceivedParams();
		}

		static private PatternMatcher legacyPattern = new PatternMatcher("<(\\d{1,3})>((?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) ([ \\d]?\\d)( \\d{4})? \\d{2}:\\d{2}:\\d{2}(:\\d{2,3})?)? ([^ ]+)? (.*)", 5);

		/// <summary>
		/// Indexed by facility code 0 to 23. Codes 24 to 31 fall outside the table and are reported
		/// as unknown by NotifyMessage.
		/// </summary>
		static private string[] facilityNames = new [] {"Kernel", "User-level", "Mail System", "System Daemons"
		, "Security/authorization", "Internal", "Line Printer Subsystem", "Network News Subsystem", "UUCP Subsystem"
		, "Clock Daemon", "Security/Authorization", "FTP", "NTP Subsystem", "Log Audit", "Log Alert", "Clock Daemon"
		, "Local Use 0", "Local Use 1", "Local Use 2", "Local Use 3", "Local Use 4", "Local Use 5", "Local Use 6"
		, "Local Use 7"};
		
		/// <summary>
		/// Indexed by severity code 0 to 7.
		/// </summary>
		static private string[] severityNames = new [] {"Emergency: System Is Unusable", "Alert: Action Must Be Taken Immediately"
		, "Critical Condition", "Error Condition", "Warning Condition"
		, "Notice: Normal But Significant Condition", "Informational Message", "Debug-level Messages"};

		private bool useLocalTime;
		private int messageDelimiter;
		private IRecordWriter3 listener;
		/// <summary>
		/// 0 selects the BSD layout and 1 the version 1 layout for sending. Received packets are
		/// classified on their own bytes.
		/// </summary>
		private int version;
		private int sdElementIndex;
		private string appName;
		private string procId;
		private string msgId;
		private string structData;
		private int receivedSdElementIndex;
		private string receivedAppName;

		private string receivedProcId;
		private string receivedMsgId;
		private string receivedStructData;

		private bool useHostname = true;

		private List<StructuredDataElement> sdElements = new List<StructuredDataElement>();
		private List<StructuredDataElement> receivedSdElements = new List<StructuredDataElement>();
		
		/// <summary>
		/// Set by SetSynchronizeEvents; tcpTransport is non-null exactly when this is true.
		/// </summary>
		private bool useTcp;
		private TcpTransport tcpTransport;
		private int queueLimit;

		public const int FramingNone = 0;
		public const int FramingLineFeed = 1;
		public const int FramingOctetCounted = 2;
		public const int ProtocolTls = 3;
		public const int ProtocolDtls = 4;
		public const int StatusOk = 0;
		public const int StatusError = 1;

		/// <summary>
		/// Codes outside the name tables, including negative ones, become "&lt;unknown
		/// facility&gt;" or "&lt;unknown severity&gt;". Nothing happens without a listener.
		/// </summary>
		public void NotifyMessage(int facility, int severity, string timestamp, string hostname, string message, bool conforms, byte[] packet, string sourceAddress, int sourcePort) {
			if (listener != null) {
				string facilityName = "<unknown facility>";

				if ((facility > -1) && (facility < facilityNames.Length)) {
					facilityName = facilityNames[facility];
				}

				string severityName = "<unknown severity>";

				if ((severity > -1) && (severity < severityNames.Length)) {
					severityName = severityNames[severity];
				}

				listener.RelayMessageDetails(facility,
					facilityName,
					severity,
					severityName,
					timestamp,
					hostname,
					message,
					conforms,
					packet,
					sourceAddress,
					sourcePort);
			}
		}

		public bool IsTcpEnabled() {
			return useTcp;
		}

		/// <summary>
		/// Each switch to true creates a new TcpTransport, so SSL settings made earlier are lost.
		/// Switching to false discards the transport. The switch is allowed only while inactive.
		/// </summary>
		public void SetSynchronizeEvents(bool value) {
			if (IsActive()) {
				throw new PgpException(117, "You cannot change the enable TCP when control is Active.");
			}

			useTcp = value;

			if (useTcp) {
				tcpTransport = new TcpTransport(listener, SyncLock, this);
			}
			else {
				tcpTransport = null;
			}
		}

		public bool IsTcpActive() {
			return tcpTransport != null && tcpTransport.IsClientReady();
		}

		/// <summary>
		/// The SSL setters require TCP to be switched on first and the session to be inactive, and
		/// they forward to the transport.
		/// </summary>
		public void SetSslEnabled(bool value) {
			if (IsActive()) {
				throw new PgpException(117, "You cannot change the SSLEnabled when control is Active.");
			}

			if (tcpTransport == null) {
				throw new PgpException(PlatformUnavailableError, "Please set UseTCP to true before using the feature.");
			}

			tcpTransport.SetSslEnabled(value);
		}

		/// <summary>
		/// The SSL getters return null or false instead of throwing when TCP is off.
		/// </summary>
		public CertificateManager2 GetSslAcceptServerCert() {
			if (tcpTransport != null) {
				return tcpTransport.GetServerCertificate();
			}
			else {
				return null;
			}
		}

		public void SetSslAcceptServerCert(CertificateManager2 certificate) {
			if (IsActive()) {
				throw new PgpException(117, "You cannot change the SSLAcceptServerCert when control is Active.");
			}

			if (tcpTransport == null) {
				throw new PgpException(PlatformUnavailableError, "Please set UseTCP to true before using the feature.");
			}

			tcpTransport.SetServerCertificate(certificate);
		}

		public bool IsSslAuthenticateClients() {
			return tcpTransport != null && tcpTransport.IsAuthenticationRequired();
		}

		public void SetSslAuthenticateClients(bool value) {
			if (IsActive()) {
				throw new PgpException(117, "You cannot change the SSLAuthenticateClients when control is Active.");
			}

			if (tcpTransport == null) {
				throw new PgpException(PlatformUnavailableError, "Please set UseTCP to true before using the feature.");
			}

			tcpTransport.SetAuthenticateClients(value);
		}

		public CertificateManager2 GetSslCertificate() {
			if (tcpTransport != null) {
				return tcpTransport.GetCertificate();
			}
			else {
				return null;
			}
		}

		public void SetSslCertificate(CertificateManager2 certificate) {
			if (IsActive()) {
				throw new PgpException(117, "You cannot change the SSLCert when control is Active.");
			}

			if (tcpTransport == null) {
				throw new PgpException(PlatformUnavailableError, "Please set UseTCP to true before using the feature.");
			}

			tcpTransport.SetCertificate(certificate);
		}

		public CertificateManager2 GetSslTrustedCert() {
			if (tcpTransport != null) {
				return tcpTransport.GetCaCertificate();
			}
			else {
				return null;
			}
		}

		public int GetQueueLimit() {
			return queueLimit;
		}

		public void SetQueueLimit(int value) {
			queueLimit = value;
		}
		
		/// <summary>
		/// These methods relay transport events to the listener and do nothing when there is no
		/// listener.
		/// </summary>
		public void LogInfo(string address, int port, int code, string description) {
			if ( listener != null ) {
				listener.RelayPacketReceived( address, port, code, description );
			}
		}

		public void LogError(string address, int port, int code, string description) {
			if ( listener != null ) {
				listener.RelayPacketDropped( address, port, code, description );
			}
		}

		public void LogDebug(string address, int port, string message) {
			if ( listener != null ) {
				listener.RelayNotify( address, port, message );
			}
		}

		public void NotifyFileData(string address, int port, byte[] data, string name, string type, string value, bool[] flags) {
			if ( listener != null ) {
				listener.RelayRecordBatch( address, port, data, name, type, value, flags );
			}
		}

		public void NotifyRawData(string address, int port, byte[] data, string name, string type, string value, bool[] flags) {
			if ( listener != null ) {
				listener.RelayRecordBatchAlt( address, port, data, name, type, value, flags );
			}
		}

		public void LogTrace(string address, int port, string message) {
			if ( listener != null ) {
				listener.RelayTextEvent( address, port, message );
			}
		}
	}
}
