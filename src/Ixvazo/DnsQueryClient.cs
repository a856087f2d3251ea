/*
 * Sends DNS questions and collects the reply's records into three lists: answer, authority and
 * additional. Query calls SendQuery, which builds the wire packet under SyncLock and sends it
 * through one of three routes: the base UDP control, a QueryTransport for TCP or HTTPS, or the
 * framed TCP path of TcpFrameHandler. Replies come back through OnDataReceived, which parses them,
 * fills responseSet and raises the result to the event sink. SendQuery and OnDataReceived share
 * responseText and dispatchingResponse. With a timeout set, SendQuery waits until OnDataReceived
 * has set responseText and finished dispatching. Settings such as ConnectionMode, DoHMethod and
 * logging go through ApplyConfigProperty.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Ixvazo
{
	/// <summary>
	/// The transport helpers fall back on DnsMxQuery for UDP sending, the sync lock, timeouts and
	/// remote host settings whenever no QueryTransport is set.
	/// </summary>
	internal sealed class DnsQueryClient : DnsMxQuery
	{
		// Record sources
		public const int SourceAnswer = 0;

		public const int SourceAuthority = 1;

		public const int SourceAdditional = 2;

		/// <summary>
		/// SourceCount matches the length of responseSet.
		/// </summary>
		public const int SourceCount = 3;

		// Connection modes
		public const int ModePlain = 0;

		public const int ModeTcp = 1;

		public const int ModeDoh = 2;

		// Command exceptions
		protected internal const int ErrorNone = 0;

		/// <summary>
		/// Codes carried by the PgpException instances this class throws.
		/// </summary>
		protected internal const int ErrorRecordIndex = 220;

		protected internal const int ErrorBusy = 221;

		protected internal const int ErrorRecordSource = 222;

		protected internal const int ErrorProtocol = 223;

		protected internal const int ErrorDnsServer = 224;

		protected internal const int ErrorAddress = 225;

		// IDs
		public const int RecordTypeNone = 0;

		public const int RecordTypeOne = 1;

		public const int RecordTypeTwo = 2;

		/// <summary>
		/// Index into responseSet chosen by SetRecordSource; AttachCurrentThread and GetRecordValue
		/// read from that list.
		/// </summary>
		private int currentRecordSource;

		// Data members
		private int responseStatus;
		/// <summary>
		/// Set from the truncation bit of the last binary reply and reported through the
		/// ResponseTruncated setting.
		/// </summary>
		private bool responseTruncated;
		/// <summary>
		/// True while OnDataReceived raises the result, so SendQuery waits before clearing results
		/// or returning.
		/// </summary>
		private bool dispatchingResponse;
		/// <summary>
		/// Turns on protocol logging into ourDebugTracker; set through DNSProtocolLog.
		/// </summary>
		private bool m_eDebug;
		private IRowWriter ourEventSink;              // This object's event sink.
		private SecureTcpClient ourTcpClient;         // This object's TCP client.
		private TcpFrameHandler ourTCPControl;        // This object's TCP control.
		/// <summary>
		/// Chosen per query by Query and, in mode 0, by the truncation bit of a reply; selects the
		/// framed TCP path in SendRequest.
		/// </summary>
		private bool useTcp;
		/// <summary>
		/// 0 means no QueryTransport, so the base UDP control is used; 3 builds an HTTPS transport;
		/// other values build a TCP transport.
		/// </summary>
		private int ourTransportKind;
		private QueryTransport ourTransport;
		/// <summary>
		/// 0 POSTs the packet, 1 GETs it in a dns parameter, 2 asks for JSON; only read by the
		/// HTTPS transport.
		/// </summary>
		private int ourDoHMethod;
		private bool useIDNs;
		private string queryName = "";
		private int queryType = 1;
		private bool dnsRecurse = true;
		/// <summary>
		/// Returned by GetState and set by SetRequestId; the ID written into packets comes from
		/// RequestId instead.
		/// </summary>
		private int xid = 1;
		private string responseText = "";
		/// <summary>
		/// Holds the whole reply so dnsReadName can follow compression pointers to earlier offsets.
		/// </summary>
		private ByteBuffer2 message = new ByteBuffer2();
		/// <summary>
		/// Three record lists indexed 0 answer, 1 authority, 2 additional.
		/// </summary>
		private ObjectList[] responseSet = new ObjectList[3];
		private TextBuffer2 ourDebugTracker = new TextBuffer2();
		/// <summary>
		/// 0 lets a truncated reply switch to TCP and resend, 2 forces TCP in Query, other values
		/// stay on UDP or the configured transport.
		/// </summary>
		private int ourConnectionMode = 1;
		private string dnsDoHServer = "";

		// Constructor
		public DnsQueryClient(Object listener, Object owner) : base(listener, owner)
		{
			// Only an IRowWriter listener gets results and status; any other listener leaves
			// ourEventSink null, so those events are dropped.
			if (listener is IRowWriter)
				ourEventSink = (IRowWriter)listener;
			Initialize();
		}

		// Public methods

		/* Reset all member variables. */
		public override void Reset()
		{
			Initialize();
		}

		/// <summary>
		/// Rebuilds all state, including a fresh TCP client wired to a new TcpFrameHandler, so it
		/// can serve both the constructor and Reset.
		/// </summary>
		private void Initialize()
		{
			queryName = "";
			queryType = 1;
			dnsRecurse = true;
			xid = 1;
			currentRecordSource = 0;
			responseStatus = 0;
			responseText = "";
			message = new ByteBuffer2();
			responseSet = new ObjectList[3];
			dispatchingResponse = false;
			m_eDebug = false;
			ourDebugTracker = new TextBuffer2();
			ourTcpClient = null;
			ourTCPControl = null;
			useTcp = false;
			ourConnectionMode = 1;
			// Kind 0 drops any QueryTransport, so sends go through the base UDP control.
			SetInBufferSize(0);
			dnsDoHServer = "";
			ourDoHMethod = 0;
			useIDNs = false;
			ourTcpClient = new SecureTcpClient(null, SyncLock);
			ourTCPControl = new TcpFrameHandler(this, ourTcpClient);
			// The frame handler receives the TCP client's data and passes replies back to
			// OnDataReceived.
			ourTcpClient.AttachSink(ourTCPControl);
			// ClearResults below calls Clear on every entry, so each slot must be filled first.
			for (int i = 0; i < responseSet.Length; i++)
			{
				responseSet[i] = new ObjectList();
			}
			// This sets dnsRecurse, so queries ask for recursion by default.
			SetShareLocalPort(true);
			ClearResults();
			// A PgpException from the base setter is ignored so construction and Reset do not fail
			// on it.
			try
			{
				base.SetConnectToRemote(true);
			}
			catch (PgpException)
			{
			}
		}

		/* Reset the results of the previous query. */
		private void ClearResults()
		{
			responseStatus = 0;
			responseText = "";
			xid = 1;
			responseTruncated = false;
			for (int i = 0; i < responseSet.Length; i++)
			{
				responseSet[i].Clear();
			}
			// The log is cleared here only while logging is on, so a log read after a query covers
			// that query.
			if (m_eDebug)
				ourDebugTracker.SetLength(0);
		}

		public override void SetReplyName(string StringAddress)
		{
			// If already connected, disconnect.
			if (IsActive())
			{
				SetActive(false);
			}

			// Store the specified address.
			if (!StringHelper.IsEmpty(StringAddress) && StringAddress.ToLower(CultureInfo.InvariantCulture).StartsWith("https://", System.StringComparison.Ordinal))
			{
				dnsDoHServer = StringAddress;
				return;
			}

			base.SetReplyName(StringAddress);

		}

		/*
		 * ==============================================================
		 *	Public methods
		 * ==============================================================
		 */

		/* Returns the records of the current record source. */
		public ObjectList AttachCurrentThread()
		{
			// Returns the live list object, which later queries clear and refill.
			return responseSet[currentRecordSource];
		}

		/* Returns the named field of the indicated record. */
		public String GetRecordValue(int vIndex, String vKey)
		{
			ObjectList rs = AttachCurrentThread();
			// The index is checked against the current source list; out of range throws
			// ErrorRecordIndex.
			if (vIndex < 0 || vIndex >= rs.GetCount())
			{
				String errStr = "Invalid record index (out of range).";
				throw new PgpException(ErrorRecordIndex, errStr);
			}
			return StringHelper.GetString(((DnsRecord)rs.Get(vIndex)).GetFieldDataByName(vKey));
		}

		public void SetQueryType(int type)
		{
			queryType = type;
		}

		/// <summary>
		/// Returns the query type, which QueryTransport puts into the JSON type parameter.
		/// </summary>
		public int GetReplyTimeout()
		{
			return queryType;
		}

		public string GetQueryName()
		{
			return queryName;
		}

		/// <summary>
		/// Sets the recursion-desired flag written into the next query header.
		/// </summary>
		public void SetShareLocalPort(bool recurse)
		{
			dnsRecurse = recurse;
		}

		/* Returns status of recurse flag */
		public bool StartTimeoutClock()
		{
			return dnsRecurse;
		}

		public override int GetRetryCount()
		{
			return responseStatus;
		}

		public override String GetErrorText()
		{
			return responseText;
		}

		public int GetState()
		{
			return xid;
		}

		public void SetRequestId(int id)
		{
			xid = id;
		}

		/// <summary>
		/// Kind 0 removes the transport; any other kind creates a new QueryTransport, whose
		/// constructor reads GetTransportKind, so ourTransportKind must be stored first.
		/// </summary>
		public void SetInBufferSize(int kind)
		{
			ourTransportKind = kind;
			ourTransport = ourTransportKind == 0 ? null : new QueryTransport(ourEventSink, SyncLock, this);
		}

		public int GetTransportKind()
		{
			return ourTransportKind;
		}

		/// <summary>
		/// Returns the DoH URL stored by SetReplyName.
		/// </summary>
		public string IsReady()
		{
			return dnsDoHServer;
		}

		public int GetDelay()
		{
			return ourDoHMethod;
		}

		public int GetAbsoluteTimeout()
		{
			return currentRecordSource;
		}

		public void SetRecordSource(int source)
		{
			// Negative values and values above 3 raise ErrorRecordSource.
			if (source < 0 || source > 3)
			{
				string errStr = "Invalid record source.";
				throw new PgpException(ErrorRecordSource, errStr);
			}
			currentRecordSource = source;
		}

		/// <summary>
		/// Stops the transport in use and, when the query runs over framed TCP with a live
		/// connection, that TCP client as well.
		/// </summary>
		public override void Interrupt()
		{
			InterruptTransport();
			if (useTcp && ourTcpClient.IsConnected())
			{
				ourTcpClient.Interrupt();
			}
		}

		internal override void WaitForTimeout(int timeout)
		{
			// Applies the wait to both the base control and the TCP client used for framed
			// queries.
			base.WaitForTimeout(timeout);
			ourTcpClient.WaitForTimeout(timeout);
		}

		/*
		 * ==============================================================
		 *	Transport methods
		 * ==============================================================
		 */

		private bool IsTransportActive()
		{
			// These helpers route to the QueryTransport when one exists and otherwise to the base
			// UDP control, so SendQuery works the same way for every transport kind.
			if (ourTransport != null)
				return ourTransport.IsActive();
			return IsActive();
		}

		private void SetTransportActive(bool active)
		{
			if (ourTransport != null)
			{
				ourTransport.SetActive(active);
				return;
			}
			SetActive(active);
		}

		private void SendPacket(byte[] packet)
		{
			if (ourTransport != null)
			{
				ourTransport.SendBytes(packet, packet.Length);
				return;
			}
			((UdpControl)this).SendData(packet);
		}

		private void WaitTransport()
		{
			if (ourTransport != null)
			{
				ourTransport.WaitReady();
				return;
			}
			((ExpectSession)this).GetSyncLock();
		}

		private void StartTransportClock()
		{
			if (ourTransport != null)
			{
				ourTransport.ResumeTransport();
				return;
			}
			((ExpectSession)this).StartTimeoutClock();
		}

		private void InterruptTransport()
		{
			if (ourTransport != null)
			{
				ourTransport.ResetChannel();
				return;
			}
			this.RaiseInterrupt();
		}

		private void OpenConnection()
		{
			// Clears any earlier TCP error before this query.
			ourTcpClient.SetLastException(null);
			if (useTcp)
			{
				// Framed TCP connects only when not yet connected, copying timeout, host and port
				// from the base settings; an open connection is reused.
				if (!ourTcpClient.IsConnected())
				{
					ourTcpClient.SetTimeoutSeconds(GetTimeoutSeconds());
					ourTcpClient.SetRemoteHost(GetRemoteHostInput());
					ourTcpClient.SetRemotePort(GetRemotePort());
					ourTcpClient.SetConnected(true, true);
					return;
				}
			}
			else if (!IsTransportActive())
			{
				// Other paths activate the transport only if it is not already active.
				SetTransportActive(true);
			}
		}

		private void ClostorleLixion()
		{
			// Deactivates the transport and disconnects the framed TCP client; used after a reply
			// and when the query name is empty.
			SetTransportActive(false);
			ourTcpClient.SetConnected(false, true);
		}

		/* Builds the query packet for the given name and sends it. */
		private void SendQuery(string name)
		{
			// The whole build, send and wait run inside SyncLock.
			lock (SyncLock)
			{
				// Results of a reply still being dispatched must not be cleared under it.
				while (dispatchingResponse)
				{
					WaitTransport();
				}
				ClearResults();
				queryName = StringHelper.NormalizePath(name);
				// An empty name sends nothing and only closes the connection.
				if (queryName.Length == 0)
				{
					ClostorleLixion();
					return;
				}
				if (base.StartTimeoutClock().Length == 0)
				{
					string errStr = "Could not determine DNS Server address. Please supply in DNSServer property.";
					throw new PgpException(ErrorDnsServer, errStr);
				}
				OpenConnection();
				int queryCode = queryType;
				// Type 100 means a reverse lookup: the address becomes its in-addr.arpa or
				// ip6.arpa name and a PTR (12) question is sent.
				if (queryCode == 100)
				{
					queryName = ReverseLookupName(queryName);
					queryCode = 12;
				}
				if (ourTransportKind == 3)
				{
					// The HTTPS transport always sends ID 0.
					RequestId = 0;
				}
				ByteBuffer2 packet = new ByteBuffer2();
				// The 12-byte header has these fields in order: the ID's high and low bytes, a
				// flags byte carrying only the recursion-desired bit, a zero flags byte, question
				// count 1, and zero answer, authority and additional counts.
				packet.Append((byte)((RequestId & 65280) >> 8));
				packet.Append((byte)(RequestId & 255));
				packet.Append((byte)(dnsRecurse ? 1 : 0));
				packet.Append(0);
				packet.Append(0);
				packet.Append(1);
				packet.Append(0);
				packet.Append(0);
				packet.Append(0);
				packet.Append(0);
				packet.Append(0);
				packet.Append(0);
				// The position is an int, so long names do not wrap it. Each label
				// length is written as a single byte.
				int pos = 0;
				byte[] nameBytes = StringHelper.GetBytes(queryName);
				// With UseIDNs on, a non-ASCII name is converted to its ASCII host form before
				// encoding.
				if (useIDNs && !StringHelper.IsAscii(queryName))
				{
					nameBytes = StringHelper.GetBytes(StringHelper.ToAsciiHostName(queryName));
				}
				while (pos < nameBytes.Length)
				{
					int start = pos;
					for (; pos < nameBytes.Length && nameBytes[pos] != 46; pos++)
					{
					}
					packet.Append((byte)(pos - start));
					packet.Append(nameBytes, start, pos);
					// Skips the dot; a trailing dot just ends the loop without adding an empty
					// label.
					if (pos < nameBytes.Length)
					{
						pos++;
					}
				}
				// Root byte, then the type as a zero high byte plus the code byte, then class 1.
				packet.Append(0);
				packet.Append(0);
				packet.Append((byte)queryCode);
				packet.Append(0);
				packet.Append(1);
				// The ID advances after being written and stays in 0..32767, so the packet carries
				// the value before the increment.
				RequestId++;
				RequestId &= 32767;
				// The transport clock and the TCP client's clock both start before the send.
				StartTransportClock();
				((ExpectSession)ourTcpClient).StartTimeoutClock();
				SendRequest(packet.ToByteArray());
				// With a positive timeout the call is synchronous and waits until OnDataReceived
				// sets responseText and finishes dispatching; with zero it returns at once and
				// results arrive only through the event sink.
				if (GetTimeoutSeconds() > 0)
				{
					while (responseText.Length == 0 || dispatchingResponse)
					{
						WaitTransport();
					}
				}
			}
		}

		public void AddRecord(string name, int type, int ttl, int size, string section, string className, string text, ArrayList fields)
		{
			// An unknown section name falls back to the additional list.
			int source = 2;
			if (StringHelper.EqualsIgnoreCase("additional", section))
			{
				source = 2;
			}
			else if (StringHelper.EqualsIgnoreCase("authority", section))
			{
				source = 1;
			}
			else if (StringHelper.EqualsIgnoreCase("answer", section))
			{
				source = 0;
			}
			responseSet[source].Add(new DnsRecord(fields, size, name, ttl, type));
		}

		private void SendRequest(byte[] packet)
		{
			// useTcp sends a length-prefixed frame through TcpFrameHandler; otherwise the packet
			// goes through the transport helper.
			if (useTcp)
			{
				ourTCPControl.SendFramed(packet);
				return;
			}
			SendPacket(packet);
		}

		public void Query(string name)
		{
			// Mode 2 forces TCP; otherwise the query starts on UDP or the configured transport,
			// and mode 0 may switch to TCP when a reply is truncated.
			useTcp = false;
			if (ourConnectionMode == 2)
			{
				useTcp = true;
			}
			SendQuery(name);
		}

		/* Builds the reverse lookup name for an IPv4 or IPv6 address. */
		private string ReverseLookupName(string address)
		{
			// IPv4 is tried first: the first four dot tokens go through wI and are each prepended,
			// which reverses their order, and in-addr.arpa is added; any exception clears the
			// result so IPv6 is tried.
			PathQuery parts = new PathQuery(address, ".");
			string result = "";
			try
			{
				for (int i = 0; i < 4; i++)
				{
					result = StringHelper.wI(parts.NextToken()).ToString() + "." + result;
				}
				result += "in-addr.arpa";
			}
			catch (Exception)
			{
				result = "";
			}
			if (result.Length == 0)
			{
				// For IPv6, groups are split on colons and filled counts the non-empty ones so the
				// gap can be sized.
				string[] groups = StringHelper.Split(address, ":", true, true);
				try
				{
					int filled = 0;
					for (int i = 0; i < groups.Length; i++)
					{
						if (groups[i].Length > 0)
						{
							filled++;
						}
					}
					for (int i = 0; i < groups.Length; i++)
					{
						string group = groups[i];
						if (group.Length == 0)
						{
							// An empty group that is neither first nor last stands for the :: gap
							// and expands to 8 - filled groups of four zero nibbles.
							if (i != 0 && i < groups.Length - 1)
							{
								for (int k = 0; k < 8 - filled; k++)
								{
									result = "0.0.0.0." + result;
								}
							}
						}
						else
						{
							for (int k = 4 - group.Length; k > 0; k--)
							{
								result = "0." + result;
							}
							for (int k = 0; k < group.Length; k++)
							{
								result = string.Concat(group[k].ToString(), ".", result);
							}
						}
					}
					result += "ip6.arpa";
				}
				catch (Exception)
				{
					result = "";
				}
			}
			if (result.Length == 0)
			{
				// Neither form parsed, so the address is rejected with ErrorAddress.
				throw new PgpException(ErrorAddress, "Could not parse address <" + address + ">.");
			}
			return result;
		}

		/// <summary>
		/// These accessors hold no state: the getters return null and the setters discard the
		/// value.
		/// </summary>
		public CertificateManager2 GetProxyInfo()
		{
			return null;
		}

		public void SetProxyInfo(CertificateManager2 value)
		{
		}

		public CertificateManager2 GetAuthInfo()
		{
			return null;
		}

		public void SetAuthInfo(CertificateManager2 value)
		{
		}

		public CertificateManager2 GetCertificate()
		{
			return null;
		}

		/*
		 * ==============================================================
		 *	JSON helpers
		 * ==============================================================
		 */

		private bool IsJsonTrue(JsonWriter parser, string path)
		{
			// True only when the path exists and the value text read through GetErrorMessage is
			// exactly true.
			return parser.IsKnownName(path) && parser.GetErrorMessage().Equals("true");
		}

		private JsonNode GetJsonNode(JsonWriter parser, string path)
		{
			// A missing path gives an empty node, so its child count is zero and the loops over it
			// do nothing.
			if (parser.IsKnownName(path))
				return parser.GetDocumentTree();
			return new JsonNode();
		}

		private void AddJsonRecords(JsonNode nodes, string section)
		{
			// Empty sections log nothing, not even their heading.
			if (nodes.CountChildren() <= 0)
				return;
			LogText("\t" + section + ":").LogText("\r\n");
			for (int i = 0; i < nodes.CountChildren(); i++)
			{
				JsonNode item = nodes.GetChildAt(i);
				// TTL and type are parsed from the JSON fields and names lose trailing dots; the
				// section label picks the list, so callers must pass one of the three labels
				// tested below.
				int ttl = (int)StringHelper.ParseLong(item.FindFirstByName("TTL").GetKey());
				int type = (int)StringHelper.ParseLong(item.FindFirstByName("type").GetKey());
				DnsRecord record = new DnsRecord(StringHelper.TrimTrailing(item.FindFirstByName("name").GetKey(), new char[] { '.' }), type, ttl, item.FindFirstByName("data").GetKey());
				if (section.Equals("ANSWERS"))
					responseSet[0].Add(record);
				else if (section.Equals("AUTHORITY RECORDS"))
					responseSet[1].Add(record);
				else if (section.Equals("ADDITIONAL RECORDS"))
					responseSet[2].Add(record);
				if (m_eDebug)
					LogRecord(record);
			}
		}

		// Other methods

		/* Called back with data returned from the server. */
		public override void OnDataReceived(Byte[] bytesRec, String ipAddress, int port)
		{

			// The JSON DoH reply is handled here and returns before the try block, so the
			// connection cleanup, TCP resend and Commit in the finally block do not run for it.
			if (ourTransportKind == 3 && ourDoHMethod == 2) // JSON
			{

				// Setting responseText marks that a reply arrived, which ends SendQuery's wait
				// once dispatching finishes.
				responseText = "OK";
				JsonWriter parser = new JsonWriter(this, SyncLock);
				parser.SetInputText(StringHelper.GetString(bytesRec));
				parser.SetUseMasterThread(true);
				parser.SetStringProcessingOptions(1);
				parser.ProcessInput();
				parser.SetFilterPath("/json/Status");
				// Status is the DNS response code; text that is not a number makes int.Parse
				// throw.
				responseStatus = int.Parse(parser.GetErrorMessage());
				LogText("Go answer:").LogText("\r\n");
				LogText("\tHEADER:").LogText("\r\n");
				LogText("rcode = ").LogText(ResponseCodeName(responseStatus)).LogText("\r\n");
				LogText("\t\theader flags: ").LogText("response");
				if (IsJsonTrue(parser, "/json/AD"))
					LogText(", answer was verified with DNSSEC");
				if (IsJsonTrue(parser, "/json/TC"))
					LogText(", response truncated");
				if (IsJsonTrue(parser, "/json/RD"))
					LogText(", recursion desired");
				if (IsJsonTrue(parser, "/json/RA"))
					LogText(", recursion available");
				LogText(".").LogText("\r\n");
				JsonNode Questions = GetJsonNode(parser, "/json/Question");
				JsonNode Answers = GetJsonNode(parser, "/json/Answer");
				JsonNode Additional = GetJsonNode(parser, "/json/Additional");
				// The "Authority" path matches the case of the other JSON keys.
				JsonNode Authority = GetJsonNode(parser, "/json/Authority");
				LogText("\t\tquestions = ").LogText((Questions.CountChildren().ToString() ?? ""));
				LogText(", answers = ").LogText((Answers.CountChildren().ToString() ?? ""));
				LogText(", authority records = ").LogText((Authority.CountChildren().ToString() ?? ""));
				LogText(", additional = ").LogText((Additional.CountChildren().ToString() ?? ""));
				String _name = "";
				for (int i = 0; i < Questions.CountChildren(); i++)
				{
					if (i == 0)
						LogText("\tQUESTIONS:").LogText("\r\n");
					JsonNode question = Questions.GetChildAt(i);
					// _name keeps the last question name, which is the name passed to RaiseResult.
					_name = StringHelper.TrimTrailing(question.FindFirstByName("name").GetKey(), new char[] { '.' });

					LogText("\t\t").LogText(_name).LogText(", type = ").LogText(question.FindFirstByName("type").GetKey()).LogText("\r\n");
				}

				if (responseStatus != 0)
					responseText = ResponseCodeName(responseStatus);

				// Here no records means no answer and no additional entries; status 100 and its
				// text then replace any response code text.
				if (((Answers.CountChildren() + Additional.CountChildren()) == 0))
				{
					responseStatus = 100;
					responseText = "No records were found.";
				}
				this.AddJsonRecords(Answers, "ANSWERS");
				this.AddJsonRecords(Authority, "AUTHORITY RECORDS");
				this.AddJsonRecords(Additional, "ADDITIONAL RECORDS");

				if (parser.IsKnownName("/json/Comment"))
				{
					LogText("\tComment: " + parser.GetErrorMessage()).LogText("\r\n");
				}

				// Flag to tell us that responses are being dispatched...
				dispatchingResponse = true;
				// Raised with RequestId and a truncation argument of false.
				RaiseResult(RequestId, _name, responseStatus, responseText, false);
				dispatchingResponse = false;
				return;
			}

			// responseText is set to OK before parsing, so even a reply dropped as too short lets
			// the finally block close the connection and ends a waiting SendQuery.
			try
			{
				/* Update... hold off on callback until we decide it's a valid
				 * message. */
				responseText = "OK";

				int p;
				ByteBuffer2 name = new ByteBuffer2();
				int code;
				int recordcnt;
				int resptype;

				int flags;

				// p walks the packet; header fields are read as big-endian 16-bit pairs.
				p = 0;

				// Check for minimum packet size
				if (bytesRec.Length < 12)
				{
					// Shorter than a header: nothing is parsed, but the finally block still runs.
					return;
				}

				LogText("Got answer:").LogText("\r\n");
				LogText("\tHEADER:").LogText("\r\n");

				/* Get response ID. */
				int responseId = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));

				/* Get response flags. */
				flags = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));

				// Bit 1024 is the bit FlagsText calls authoritative, and it reaches RaiseResult as
				// the last argument; the low four bits are the response code and bit 512 marks
				// truncation.
				int tl = (flags & 1024) >> 10;
				responseStatus = (flags & ResponseCodeMask);
				responseTruncated = ((flags & 512) == 512);

				// In mode 0 the truncation bit decides whether the finally block resends the query
				// over TCP.
				if (ourConnectionMode == 0)
				{
					if ((flags & 512) != 0)
						useTcp = true;
					else
						useTcp = false;
				}

				// Bits 11 to 14 hold the opcode.
				LogText("\t\topcode = ").LogText(OpcodeName((flags & 30720) >> 11));
				LogText(", id = ").LogText((responseId.ToString() ?? ""));
				LogText(", rcode = ").LogText(ResponseCodeName(responseStatus)).LogText("\r\n");
				LogText("\t\theader flags: ").LogText(FlagsText(flags)).LogText("\r\n");

				/* Get record counts. */
				int qdcount = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));
				// Answers
				int ancount = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));
				// Authority
				int nscount = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));
				// Aditional
				int arcount = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));

				LogText("\t\tquestions = ").LogText((qdcount.ToString() ?? ""));
				LogText(", answers = ").LogText((ancount.ToString() ?? ""));
				LogText(", authority records = ").LogText((nscount.ToString() ?? ""));
				LogText(", additional = ").LogText((arcount.ToString() ?? "")).LogText("\r\n").LogText("\r\n");

				// The whole reply is loaded so names can follow pointers to earlier offsets.
				message.Load(bytesRec);
				int i = 0;
				while (i < qdcount)
				{
					// Question names go into name, which ends up holding the last question's name
					// for RaiseResult.
					p = dnsReadName(message, p, name);

					// Stops if the type and class would run past the end.
					if (p + 4 > bytesRec.Length)
					{
						break;
					}

					/* Get type and class codes. */
					resptype = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));
					code = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));

					if (i == 0)
						LogText("\tQUESTIONS:").LogText("\r\n");
					LogText("\t\t").LogText((name.ToText())).LogText(", type = ").LogText(RecordTypeName(resptype));
					LogText(", class = ").LogText(ClassName(code)).LogText("\r\n");
					i++;
				}

				if (responseStatus != 0)
					responseText = ResponseCodeName(responseStatus);

				// Binary replies count answer plus authority records here, while the JSON branch
				// counts answer plus additional.
				if (((ancount + nscount) == 0))
				{
					responseStatus = 100;
					responseText = "No records were found.";
				}

				int k = 0;
				recordcnt = 0;
				// Records are read in wire order, at most 256: the first ancount go to answers,
				// the next nscount to authority, the rest to additional.
				while ((k < (ancount + nscount + arcount)) && (k < 256))
				{
					ByteBuffer2 resNameStr = new ByteBuffer2();
					p = dnsReadName(message, p, resNameStr);

					// Type, class, TTL and length need 10 bytes; a short record ends parsing and
					// keeps the records read so far.
					if (p + 10 > bytesRec.Length)
					{
						break;
					}

					/* Get type and class codes. */
					resptype = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));

					// Skip class, we don't need it.
					byte dc1 = bytesRec[p++];
					byte dc2 = bytesRec[p++];

					/* Get duh ttl. */
					int ttl = (((((((bytesRec[p++] & 255) * 256) * 256) * 256) + ((bytesRec[p++] & 255) * 256) * 256) + ((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255)));

					// A data length running past the end of the packet stops the loop.
					int rdlength = (((bytesRec[p++] & 255) * 256) + (bytesRec[p++] & 255));

					if (p + rdlength > bytesRec.Length)
					{
						break;
					}

					if ((k < (ancount)))
						recordcnt = 0;
					else if ((k < (ancount + nscount)))
						recordcnt = 1;
					else if ((k < (ancount + nscount + arcount)))
						recordcnt = 2;

					// The record receives the full packet plus the data offset and length.
					responseSet[recordcnt].Add(new DnsRecord(bytesRec, p, rdlength, resNameStr.ToText(), ttl, resptype));

					// Update pointer so if we don't know the CODE, at least
					// step past it.
					p += rdlength;
					k++;
				}

				// Logging runs after all records are stored, one section at a time.
				for (k = 0; ((k < 3) && m_eDebug); k++)
				{
					if (responseSet[k].GetCount() > 0)
					{

						if (k == 0)
							LogText("\tANSWERS:").LogText("\r\n");
						else if (k == 1)
							LogText("\tAUTHORITY RECORDS:").LogText("\r\n");
						else if (k == 2)
							LogText("\tADDITIONAL RECORDS:").LogText("\r\n");

						for (int j = 0; (j < responseSet[k].GetCount()); j++)
						{
							LogRecord((DnsRecord)responseSet[k].Get(j));
						}
					}
				}

				// Flag to tell us that responses are being dispatched...
				dispatchingResponse = true;
				// The ID taken from the reply, not RequestId, is reported.
				RaiseResult(responseId, name.ToText(), responseStatus, responseText, (tl != 0));
			}
			finally
			{
				// With a timeout, each reply closes the connection once handled; a PgpException
				// from closing is ignored.
				if (base.TimeoutSeconds > 0 && responseText.Length > 0)
				{
					// Clean up after an I/O operation.
					try
					{
						ClostorleLixion();
					}
					catch (PgpException)
					{
						// ignore...
					}
				}

				dispatchingResponse = false;
				// Mode 0 with a truncated reply resends the same name over TCP; a failure is
				// stored with SetLastException, not thrown.
				if (ourConnectionMode == 0 && useTcp)
				{
					try
					{
						SendQuery(queryName);
					}
					catch (PgpException ex)
					{
						SetLastException(ex);
					}
				}

				// Runs for every binary reply, whichever way the try block ended.
				DictionaryHelper.Commit(SyncLock);
			}
		}


		/*
				 * ==============================================================
				 *	Other methods
				 * ==============================================================
				 */

		private int dnsReadName(ByteBuffer2 packet, int p, ByteBuffer2 rbuf)
		{
			// The output buffer is cleared so each name starts empty.
			rbuf.Clear();
			return (_dnsReadName(packet, p, rbuf));
		}

		/// <summary>
		/// Returns the offset just after the name as written: after the first pointer if one was
		/// followed, after its zero byte otherwise, or the buffer length if the name runs off the
		/// end.
		/// </summary>
		private int _dnsReadName(ByteBuffer2 packet, int p, ByteBuffer2 rbuf)
		{
			byte[] pd = packet.ToByteArray();
			int length = Math.Min(packet.GetLength(), pd.Length);
			int nameStart = p;
			int next = -1;

			while (p < length && pd[p] != 0)
			{
				// Either top bit set marks a two-byte pointer whose low 14 bits give an offset.
				if ((pd[p] & 192) != 0)
				{
					if (p + 1 >= length)
					{
						p = length;
						break;
					}
					int ptr = (256 * (pd[p] & 63) + (pd[p + 1] & 255));
					// Only the first pointer sets the return position; later jumps leave it as is.
					if (next < 0)
					{
						next = p + 2;
					}
					// A compression pointer refers to an earlier occurrence of a name.
					if (ptr >= nameStart)
					{
						return next;
					}
					// Each jump must go strictly backward, which rules out pointer loops; a name
					// at offset 40 holding C0 0C reads on from offset 12 and returns 42.
					nameStart = ptr;
					p = ptr;
					continue;
				}

				// A label is a length byte followed by that many bytes; labels are joined with
				// dots.
				int end = p + 1 + (pd[p] & 255);
				if (end > length)
				{
					p = length;
					break;
				}
				if (rbuf.GetLength() > 0)
				{
					rbuf.Append(46);
				}
				rbuf.Append(pd, p + 1, end);
				p = end;
			}

			if (next >= 0)
			{
				return next;
			}
			if (p >= length)
			{
				return length;
			}
			return (p + 1);
		}

		/* Notify event sink of the query result. */
		public void RaiseResult(int responseId, String name, int response, String text, bool tc)
		{
			// Without an IRowWriter sink the result is dropped.
			if (ourEventSink != null)
				ourEventSink.OnMessage(responseId, name, response, text, tc);
		}

		/*
		 * ==============================================================
		 *	Protected methods
		 * ==============================================================
		 */

		/* Notify event sink of status. */
		public override void WriteTokenCode(int code, String text)
		{
			if (ourEventSink != null)
				ourEventSink.OnStatus(code, text);
		}

		/*
		 * ==============================================================
		 *	Other methods
		 * ==============================================================
		 */

		protected internal override String ApplyConfigProperty(ConfigProperty property)
		{
			// Each setting works as get or set: with no value the current value is returned as
			// text, otherwise it is stored and an empty string is returned; unknown names go to
			// the base class.
			if (property.IsNamed("DNSProtocolLog"))
			{
				// Reading DNSProtocolLog returns the log text gathered while logging was on.
				if (property.IsValueless())
					return ourDebugTracker.ToText();
				else
					m_eDebug = property.GetBooleanValue();
			}
			else if (property.IsNamed("ConnectionMode"))
			{
				if (property.IsValueless())
					return ourConnectionMode.ToString();
				ourConnectionMode = property.GetIntValue();
			}
			else if (property.IsNamed("DoHMethod"))
			{
				if (property.IsValueless())
					return ourDoHMethod.ToString() ?? "";
				ourDoHMethod = property.GetIntValue();
			}
			else if (property.IsNamed("ResponseTruncated") && property.IsValueless())
			{
				// Read-only: a ResponseTruncated property with a value fails the check above and
				// goes to the later branches, then to the base.
				return responseTruncated.ToString() ?? "";
			}
			else if (property.IsNamed("UseIDNs"))
			{
				if (property.IsValueless())
					return useIDNs.ToString() ?? "";
				useIDNs = property.GetBooleanValue();
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		/*
		 * ==============================================================
		 *	Logging methods
		 * ==============================================================
		 */

		private DnsQueryClient LogText(String text)
		{
			// Returns this so calls can chain; text is kept only while logging is on.
			if (m_eDebug)
				ourDebugTracker.AppendText(text);
			return this;
		}

		private DnsQueryClient LogRecord(DnsRecord xr)
		{
			LogText("\t->\t").LogText(xr.GetOwnerName()).LogText("\r\n");
			LogText("\t\ttype\t= ").LogText(xr.GetRecordTypeName() ?? "").LogText("\r\n");
			LogText("\t\tttl\t= ").LogText((xr.GetTimeToLive().ToString() ?? "")).LogText("\r\n");
			for (int i = 0; i < xr.GetFieldCount(); i++)
			{
				// The record's field cursor is moved to each index before its name and text are
				// read.
				xr.SetFieldIndex(i);
				LogText("\t\t").LogText(xr.GetFieldName()).LogText("\t= ");
				LogText(xr.GetFieldText()).LogText("\r\n");
			}
			return this;
		}

		private static String OpcodeName(int qr)
		{
			switch (qr)
			{
				case 0:
					return "QUERY";
				case 1:
					return "IQUERY";
				case 2:
					return "STATUS";
				default:
					return "UNKNOWN";
			}
		}

		private static String ResponseCodeName(int rc)
		{
			switch (rc)
			{
				case 0:
					return "No error";
				case 1:
					return "Format error";
				case 2:
					return "Server failure";
				case 3:
					return "Name error";
				case 4:
					return "Not implemented";
				case 5:
					return "Refused";
				default:
					return "Unknown Error";
			}
		}

		private static String FlagsText(int fl)
		{
			// QueryFlag set prints query and clear prints response; the other bits each add their
			// text.
			String s = (fl & QueryFlag) != 0 ? "query" : "response";
			if ((fl & AuthoritativeFlag) != 0)
				s += ", authoritative answer";
			if ((fl & 512) != 0)
				s += ", response truncated";
			if ((fl & 256) != 0)
				s += ", recursion desired";
			if ((fl & 128) != 0)
				s += ", recursion available";
			return s + ".";
		}

		private static String RecordTypeName(int ty)
		{
			/* Record types. */
			switch (ty)
			{
				case 1:
					return "A";
				case 2:
					return "NS";
				case 3:
					return "MD";
				case 4:
					return "MF";
				case 5:
					return "CNAME";
				case 6:
					return "SOA";
				case 7:
					return "MB";
				case 8:
					return "MG";
				case 9:
					return "MR";
				case 10:
					return "NULL";
				case 11:
					return "WKS";
				case 12:
					return "PTR";
				case 13:
					return "HINFO";
				case 14:
					return "MINFO";
				case 15:
					return "MX";
				case 16:
					return "TXT";
				case 17:
					return "RP";
				case 18:
					return "AFSDB";
				case 19:
					return "X25";
				case 20:
					return "ISDN";
				case 21:
					return "RT";
				case 28:
					return "AAAA";
				case 33:
					return "SRV";
				case 35:
					return "NAPTR";
				case 37:
					return "CERT";
				case 38:
					return "A6";
				case 39:
					return "DNAME";
				case 252:
					return "AXFR";
				case 253:
					return "MAILB";
				case 254:
					return "MAILA";
				case 255:
					return "*";
				default:
					return "UNKNOWN";
			}
		}

		/* Codes are described in RFC 1035 3.2.4. */

		private static String ClassName(int cl)
		{
			switch (cl)
			{
				case 1:
					return "IN";
				case 2:
					return "CS";
				case 3:
					return "CH";
				case 4:
					return "HS";
				case 255:
					return "*";
				default:
					return "UNKNOWN";
			}
		}

		/// <summary>
		/// The low four flag bits hold the response code.
		/// </summary>
		private static int ResponseCodeMask = 15;

		// Response flags.
		private static int QueryFlag = 32768;

		// Authoritative answer
		private static int AuthoritativeFlag = 1024;
	}
}
