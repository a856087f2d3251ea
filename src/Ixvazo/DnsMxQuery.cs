using System;


namespace Ixvazo
{

	/// <summary> Queries a DNS server for the mail exchange (MX) records of a domain.</summary>
	internal class DnsMxQuery : CallbackSession
	{
        public const int BusyErrorCode = 530;
        private const int DnsPort = 53;

		/// <summary> Identifier of the request awaiting a reply; 0 when idle.</summary>
		private int pendingRequestId = 0;
		private IOverloadedSink eventSink = null;
        private string mailExchanger = "";
		private string lastQuery = "";
		protected internal int RequestId = 1;
		private string errorText = "";

		/// <summary> Class Constructor.</summary>
		/// <param name="sink">Object receiving the results.
		/// </param>
		/// <param name="syncObject">Lock object.
		/// </param>
		public DnsMxQuery(System.Object sink, System.Object syncObject):base(sink, syncObject)
		{
			// The sink receives callbacks only when it implements IOverloadedSink; otherwise
			// results are kept only in fields.
			if (sink is IOverloadedSink)
				eventSink = (IOverloadedSink) sink;
			Initialize();
		}

		public override void  Reset()
		{
			Initialize();
		}

		private void  Initialize()
		{
			mailExchanger = "";
			lastQuery = "";
			RequestId = 1;
			pendingRequestId = 0;
			errorText = "";
			try
			{
				// The remote port is set to 53; any failure is ignored so that construction and
				// Reset still finish.
				this.SetDelay(DnsPort);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary> Queries the DNS server for the MX records of the specified domain
		/// and waits for the reply or the timeout. An empty query disconnects.
		/// </summary>
		/// <param name="query">Domain name to resolve.
		/// </param>
		public void ApplyConfig(string query)
		{
            byte[] queryBytes;
			int start, count, dot;
			byte[] request;
			int length;
            object syncLock = SyncLock;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(syncLock, ref lockTaken);
                // A null or empty query resets the state and closes the connection; RaiseInterrupt
                // uses this to stop waiting.
                if (query == null || query.Length == 0)
                {
                    mailExchanger = "";
                    errorText = "";
                    pendingRequestId = 0; // Success
                    try
                    {
                        SetActive(false); // Disconnecting
                        return;
                    }
                    catch (PgpException)
                    {
                        return; // Socket can't be disconnected, ignore
                    }
                }
                // Only one query can run at a time; a second call while one is pending fails with
                // 530.
                if (pendingRequestId != 0)
                    throw new PgpException(BusyErrorCode, "Busy performing current action.");
                // With no timeout, the id is not marked pending, so the call sends and returns
                // without waiting for a reply.
                if (TimeoutSeconds > 0)
                {
                    pendingRequestId = RequestId;
                }
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(syncLock);
            }

			mailExchanger = "";
			errorText = "";
			lastQuery = query; // save last query
			queryBytes = StringHelper.GetBytes(query);
			start = query.LastIndexOf('@') + 1;
			// 12-byte header, name labels plus their length bytes and a terminating zero, then 4
			// bytes for type and class. For "example.com": 12 + 13 + 4 = 29 = 13 + 11 + 5.
			request = new byte[13 + query.Length - start + 5];
			length = 0;
			request[length++] = (byte) ((RequestId >> 8));
			request[length++] = (byte) (RequestId & 0xff);
			// 0x01 in the third header byte sets recursion desired.
			request[length++] = 0x01; // RD
			request[length++] = 0x00;
			request[length++] = 0x00;
			request[length++] = 0x01; // QDCOUNT
			request[length++] = 0x00;
			request[length++] = 0x00; // ANCOUNT
			request[length++] = 0x00;
			request[length++] = 0x00; // NSCOUNT
			request[length++] = 0x00;
			request[length++] = 0x00; // ARCOUNT
            // QNAME
            do
            {
                // Each dot-separated label is written as a length byte followed by its bytes;
                // "example.com" gives 7 "example" 3 "com".
                dot = query.IndexOf('.', start);
                if (dot == -1)
                    count = query.Length - start;
                else
                    count = dot - start;
                request[length++] = (byte)(count);

                SystemUtils.CopyElements(queryBytes, start, request, length, count);
                length += count;
                start = dot + 1;
            } while (dot != -1);
            request[length++] = 0x00;
			request[length++] = 0x00;
			request[length++] = 15; // QTYPE: MX
			request[length++] = 0x00;
			request[length++] = 1; // QCLASS: IN
			RequestId++;
			// The id wraps within 1..32767 and skips 0, because 0 marks no pending request.
			RequestId &= 0x7fff; // Only 15 bits
			if (RequestId == 0)
				RequestId++;
			long startTime = SystemUtils.GetUnixTimeMillis();
            try
            {
                if (!IsActive())
                    SetActive(true);
                SendData(request); //- Send Query
                lock (SyncLock)
                {
                    // -- Wait for Server Response or Request Age Timeout.
                    while (IsActive() && pendingRequestId != 0)
                    {
                        // The wait is limited by the total time since the send, so wakeups that do
                        // not clear the request do not extend the deadline.
                        int remaining = (int)(startTime + TimeoutSeconds * TimeoutInMilliseconds -
                                SystemUtils.GetUnixTimeMillis());
                        if (remaining <= 0)
                        {
                            throw new PgpException(201, "Timeout.");
                        }
                        WaitForTimeout(remaining);
                    }
                }
            }
            finally
			{
                lock (SyncLock)
                {
                    // Cleared even on timeout or error, so the next query is not rejected as busy.
                    pendingRequestId = 0; // Done
			    }
			}
        }

		internal override void  RaiseInterrupt()
		{
			ApplyConfig(null);
		}

		public int GetReplyTimeout()
		{
			return GetRemotePort();
		}

		/// <summary> Sets the DNS server port.</summary>
		public void  SetDelay(int port)
		{
			SetRemotePort(port);
		}

		public string StartTimeoutClock()
		{
			return GetRemoteHostInput();
		}

        /// <summary>Sets DNS server's address.
		/// </summary>
		/// <param name="host">DNS server address.
		/// </param>
		public virtual void  SetReplyName(string host)
		{
			SetRemoteHost(host);
		}

		/// <summary> Returns query which was sent last time.</summary>
		/// <returns> Last query.
		/// </returns>
		public string GetRecordFile()
		{
			return lastQuery;
		}

		/// <summary> Returns 'true' if no query is currently waiting for a reply.</summary>
		public bool IsReady()
		{
			return pendingRequestId == 0;
		}

		/// <summary> Returns the mail exchange server with the lowest preference; empty if the query was not successful.</summary>
		/// <returns> Mail Exchange server.
		/// </returns>
		public string GetCharsetModeValue()
		{
			return mailExchanger;
		}

        public int AttachCurrentThread()
        {
            lock (SyncLock)
            {
                return RequestId;
            }
        }

        public void SetRequestId(int id)
        {
            lock (SyncLock)
            {
                if (id < 1 || id > 32767)
                    throw new PgpException(202, "RequestId out of range.");
                RequestId = id;
            }
        }

		/// <summary> Returns error description if any error has occurred.</summary>
		public virtual string GetErrorText()
		{
			return errorText;
		}

		/// <summary> Parses a DNS name.</summary>
		/// <param name="packet">Buffer
		/// </param>
		/// <param name="index">Start index
		/// </param>
		/// <param name="name">Receives the name
		/// </param>
		/// <returns> First index past DNS name
		/// </returns>
		private int ParseName(byte[] packet, int index, TextBuffer2 name)
		{
			if (index >= packet.Length)
				return packet.Length;
			int next = 0;
			int jumps = 0;
			while (index < packet.Length && packet[index] != 0)
			{
				// Either of the two top bits marks a two-byte compression pointer whose low 14
				// bits are an offset into the packet.
				if ((packet[index] & 0xc0) > 0)
				{
					// compression pointer
					if (index + 1 >= packet.Length || ++jumps > packet.Length / 2)
						return packet.Length;
					// Only the first pointer sets the return position, which is just past that
					// pointer and not past the name it refers to.
					if (next == 0)
						next = index + 2;
					index = StringHelper.ToInt32(packet, index, 2) & 0x3fff;
				}
				else
				{
					int labelLength = packet[index];
					if (index + 1 + labelLength > packet.Length)
						return packet.Length;
					if (name.Length > 0)
						name.AppendChar('.');
					name.AppendText(StringHelper.ToText(packet, index + 1, labelLength));
					index += labelLength + 1;
				}
			}
			// A name that runs off the end returns the packet length, and callers then stop
			// parsing.
			if (index >= packet.Length)
				return packet.Length;
			if (next > 0)
				return next;
			else
				return index + 1;
		}

		/// <summary> Processes the DNS server's response.</summary>
		public override void OnDataReceived(byte[] packet, string host, int port)
		{
			TextBuffer2 queryName = new TextBuffer2();
			if (packet.Length < 12)
				return;
			// Only the configured DNS server's replies are taken.
			if (remoteAddress == null || !remoteAddress.ToString().Equals(host) || port != GetRemotePort())
				return;
			int id = StringHelper.ToInt32(packet, 0, 2);
			// The low four bits of the fourth byte carry the DNS response code.
			int responseCode = packet[3] & 0x0f;
			int offset = 12;
			bool flag = false;
			switch (responseCode)
			{
				
				case 0: 
					break; // No error
				
				case 1: 
					errorText = "Format error"; 
					break;
				
				case 2: 
					errorText = "Server failure"; 
					break;
				
				case 3: 
					errorText = "Name error"; 
					break;
				
				case 4: 
					errorText = "Not implemented"; 
					break;
				
				case 5: 
					errorText = "Refused"; 
					break;
				
				default: 
					errorText = "Unknown Error"; 
					break;
				
			}
			if (responseCode != 0)
			{
				ParseName(packet, offset, queryName);
				// Any error reply is still passed on, which clears the pending id and wakes the
				// waiting caller.
				OnResponse(id, queryName.ToText(), "", 0, 0, responseCode, errorText, flag);
				return ;
			}
			{
				int questionCount = StringHelper.ToInt32(packet, 4, 2);
				int answerCount = StringHelper.ToInt32(packet, 6, 2);
				int authorityCount = StringHelper.ToInt32(packet, 8, 2);
				int additionalCount = StringHelper.ToInt32(packet, 10, 2);
				if (answerCount == 0)
				{
					errorText = "No mail servers were found.";
					// No answers is reported with code 0x64, apart from the DNS codes 0 to 5.
					OnResponse(id, queryName.ToText(), "", 0, 0, 0x64, errorText, flag);
					return ;
				}
				int i;
				for (i = 0; i < questionCount; i++)
					offset = ParseName(packet, offset, queryName) + 4;
				// Processing responses
				string best = "";
				int bestPreference = 65535;
				bool found = false;
				for (i = 0; i < answerCount; i++)
				{
					TextBuffer2 answerName = new TextBuffer2();
					offset = ParseName(packet, offset, answerName);
					// The fixed record fields take 10 bytes: type, class, TTL and data length. A
					// short packet ends the loop.
					if (offset + 10 > packet.Length)
						break;
					int type = StringHelper.ToInt32(packet, offset, 2);
					offset += 2;
					int recordClass = StringHelper.ToInt32(packet, offset, 2);
					offset += 2;
					int ttl = StringHelper.ToInt32(packet, offset, 4);
					offset += 4;
					int dataLength = StringHelper.ToInt32(packet, offset, 2);
					offset += 2;
					if (offset + dataLength > packet.Length)
						break;
					// Only IN-class MX records are used; other records are skipped using their
					// data length.
					if (type == 15 && recordClass == 1 && dataLength >= 2)
					{
						int preference = StringHelper.ToInt32(packet, offset, 2);
						answerName = new TextBuffer2();
						ParseName(packet, offset + 2, answerName);
						// A lower preference is better; on a tie the first record wins.
						if (preference < bestPreference)
						{
							bestPreference = preference;
							best = answerName.ToText();
						}
						found = true;
						OnResponse(id, queryName.ToText(), answerName.ToText(), preference, ttl, responseCode, "OK", flag);
					}
					offset += dataLength;
				}
				mailExchanger = best;
				if (!found)
				{
					errorText = "No mail servers were found.";
					OnResponse(id, queryName.ToText(), "", 0, 0, 0x64, errorText, flag);
					return ;
				}
				errorText = "OK";
				return ;
			}
		}

		public virtual int GetRetryCount()
		{
			return 0;
		}

		/// <summary> Passes a result to the event sink.</summary>
		/// <param name="command">Request id
		/// </param>
		/// <param name="query">Query
		/// </param>
		/// <param name="result">Result
		/// </param>
		/// <param name="preference">MX Priority
		/// </param>
		/// <param name="ttl">Record time to live
		/// </param>
		/// <param name="errorNumber">Error number
		/// </param>
		/// <param name="description">Error description
		/// </param>
        public virtual void OnResponse(int command, string query, string result, int preference, int ttl, int errorNumber, string description, bool flag)
		{
			// Only a reply whose id matches the pending request ends the wait; the lock object is
			// then signalled. Other replies still reach the sink.
			if (command == pendingRequestId)
			{
				pendingRequestId = 0; // return to idle state
				DictionaryHelper.Commit(SyncLock);
			}
			if (eventSink != null)
				eventSink.Notify(command, query, result, preference, ttl, errorNumber, description, flag);
		}

        public override void WriteTokenCode(int command, string message)
		{
			pendingRequestId = 0; // return to idle state
            if (eventSink != null)
                eventSink.Notify(command, message);
		}
	}
}
