using System;
using System.Collections;


namespace talvoria
{
    /// <summary>
    /// A
    /// <see cref="ixA">transport</see>
    /// to handle the DNS protocol.
    /// </summary>
    /// <remarks>
    /// A
    /// <see cref="ixA">transport</see>
    /// to handle the DNS protocol.
    /// </remarks>
    internal sealed class DnsTransport : ixA
    {
        public const int ProtocolUdp = 0;

        public const int ProtocolTcp = 1;

        public const int ProtocolTls = 2;

        public const int ProtocolHttps = 3;

        public const int SourceAnswer = 0;

        public const int SourceAuthority = 1;

        public const int SourceAdditional = 2;

        protected internal const int ErrorNone = 0;

        protected internal const int ErrorRecordIndex = 220;

        protected internal const int ErrorInvalidRequest = 221;

        protected internal const int ErrorRecordSource = 222;

        protected internal const int ErrorNoResponse = 223;

        protected internal const int ErrorNoServer = 224;

        protected internal const int ErrorBadAddress = 225;

        public const int ConnectionAutomatic = 0;

        public const int ConnectionDirect = 1;

        public const int ConnectionAlternate = 2;

        private int recordSource;

        private int resultCode;

        private bool responseTruncated;

        private bool delivering;

        private bool protocolLogEnabled;

        private iwl owner;

        private iVw alternattorleLixion;

        private imx alternateWriter;

        private bool useAlternate;

        private int protocol;

        private imf protocolHandler;

        private int dohMethod;

        private bool useIdns;

        private string domain = "";

        private int queryType = 1;

        private bool recursionDesired = true;

        private int requestType = 1;

        private string resultMessage = "";

        private RBV responseBuffer = new RBV();

        private RCi[] records = new RCi[3];

        private RCU protocolLog = new RCU();

        private int connectionMode = 1;

        private string endpointUrl = "";

        public DnsTransport(object source, object context) : base(source, context)
        {
            if (source is iwl)
            {
                owner = (iwl)source;
            }
            this.Initialize();
        }

        /// <summary>Resets the transport.</summary>
        public override void tH()
        {
            this.Initialize();
        }

        /// <summary>Setup the instance and clear the vars.</summary>
        /// <remarks>Setup the instance and clear the vars.</remarks>
        private void Initialize()
        {
            domain = "";
            queryType = 1;
            recursionDesired = true;
            requestType = 1;
            recordSource = 0;
            resultCode = 0;
            resultMessage = "";
            responseBuffer = new RBV();
            records = new RCi[3];
            delivering = false;
            protocolLogEnabled = false;
            protocolLog = new RCU();
            alternattorleLixion = null;
            this.alternateWriter = null;
            useAlternate = false;
            connectionMode = 1;
            SetProtocol(0);
            endpointUrl = "";
            dohMethod = 0;
            useIdns = false;
            // Init things needed by parent impl.
            alternattorleLixion = new iVw((object)null, r);
            this.alternateWriter = new imx(this, alternattorleLixion);
            alternattorleLixion.kV(this.alternateWriter);
            for (int index = 0; index < records.Length; index++)
            {
                records[index] = new RCi();
            }
            SetRecursionDesired(true);
            // Wipe everything.
            ClearQuery();
            try
            {
                this.s(true);
            }
            catch (RBi)
            {
            }
        }

        /// <summary>Wipe out the old query structure.</summary>
        /// <remarks>Wipe out the old query structure.</remarks>
        private void ClearQuery()
        {
            resultCode = 0;
            resultMessage = "";
            requestType = 1;
            responseTruncated = false;
            for (int index = 0; index < records.Length; index++)
            {
                records[index].Clear();
            }
            if (protocolLogEnabled)
            {
                protocolLog.c(0);
            }
        }

        /// <summary>Sets the DNS server; an https URL is kept as the endpoint instead.</summary>
        public override void km(string server)
        {
            // If DNS has changed, disconect.
            if (this.NP())
            {
                Sx(false);
            }
            if (!RHz.Lx(server) && server.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("https://", System.StringComparison.Ordinal))
            {
                endpointUrl = server;
                return;
            }
            base.km(server);
        }

        /// <summary>Gets the records of the current record source.</summary>
        public RCi GetRecords()
        {
            return records[recordSource];
        }

        /// <summary>Returns the named field of the record at the given index.</summary>
        public string GetRecordField(int index, string field)
        {
            RCi list = GetRecords();
            if (index < 0 || index >= list.T())
            {
                string message = "Invalid record index (out of range).";
                throw new RBi(ErrorRecordIndex, message);
            }
            return RHz.HB(((imw)list.v(index)).f(field));
        }

        /// <summary>Sets the record type to query for.</summary>
        public void SetQueryType(int value)
        {
            queryType = value;
        }

        /// <summary>Gets the record type to query for.</summary>
        public int GetQueryType()
        {
            return queryType;
        }

        /// <summary>Gets the domain name to query for.</summary>
        /// <remarks>Gets the domain name to query for.</remarks>
        public string GetDomain()
        {
            return domain;
        }

        /// <summary>Toggles the recursion desired flag of the request.</summary>
        public void SetRecursionDesired(bool value)
        {
            recursionDesired = value;
        }

        /// <summary>Returns true if the recursion desired flag is set.</summary>
        public bool GetRecursionDesired()
        {
            return recursionDesired;
        }

        /// <summary>Gets the result code of the DNS lookup.</summary>
        /// <remarks>Gets the result code of the DNS lookup.</remarks>
        public override int tj()
        {
            return resultCode;
        }

        /// <summary>Gets the message of the result.</summary>
        public override string tZ()
        {
            return resultMessage;
        }

        /// <summary>Gets the request type.</summary>
        public int GetRequestType()
        {
            return requestType;
        }

        /// <summary>Sets the request type.</summary>
        public void SetRequestType(int value)
        {
            requestType = value;
        }

        /// <summary>Sets the protocol used to reach the DNS server.</summary>
        /// <remarks>
        /// Sets the protocol used to reach the DNS server. Any protocol other than
        /// UDP is handled by a separate protocol handler.
        /// </remarks>
        public void SetProtocol(int value)
        {
            this.protocol = value;
            protocolHandler = this.protocol == 0 ? null : new imf(owner, r, this);
        }

        /// <summary>Gets the protocol used to reach the DNS server.</summary>
        public int GetProtocol()
        {
            return this.protocol;
        }

        /// <summary>Returns the URL endpoint set for HTTPS lookups.</summary>
        public string GetEndpointUrl()
        {
            return endpointUrl;
        }

        /// <summary>Gets the DoH method.</summary>
        public int GetDohMethod()
        {
            return dohMethod;
        }

        /// <summary>Returns the kind of record source to return.</summary>
        /// <remarks>Returns the kind of record source to return.</remarks>
        public int GetRecordSource()
        {
            return recordSource;
        }

        /// <summary>Sets the kind of record source to return.</summary>
        /// <remarks>Sets the kind of record source to return.</remarks>
        public void SetRecordSource(int value)
        {
            if (value < 0 || value > 3)
            {
                string message = "Invalid record source.";
                throw new RBi(ErrorRecordSource, message);
            }
            recordSource = value;
        }

        /// <summary>Call this before shutting down.</summary>
        /// <remarks>Call this before shutting down.</remarks>
        public override void tQ()
        {
            this.FlushQueue();
            if (useAlternate && alternattorleLixion.Ay())
            {
                alternattorleLixion.tQ();
            }
        }

        /// <summary>Passes the disconnect on to the alternate connection.</summary>
        internal override void kk(int code)
        {
            base.kk(code);
            alternattorleLixion.kk(code);
        }

        /// <summary>
        /// Returns true if the underlying socket is connected according to our
        /// own flags.
        /// </summary>
        /// <remarks>
        /// Returns true if the underlying socket is connected according to our
        /// own flags.
        /// </remarks>
        private bool IsConnected()
        {
            if (protocolHandler != null)
            {
                return protocolHandler.n();
            }
            return this.NP();
        }

        /// <summary>Connects or disconnects the underlying socket.</summary>
        private void SetConnected(bool connected)
        {
            if (protocolHandler != null)
            {
                protocolHandler.B(connected);
                return;
            }
            Sx(connected);
        }

        /// <summary>Sends a packet to the server.</summary>
        /// <remarks>Sends a packet to the server.</remarks>
        private void SendPacket(byte[] packet)
        {
            if (protocolHandler != null)
            {
                protocolHandler.g(packet, packet.Length);
                return;
            }
            h(packet);
        }

        /// <summary>Polls for a packet from the server.</summary>
        /// <remarks>Polls for a packet from the server.</remarks>
        private void Poll()
        {
            if (protocolHandler != null)
            {
                protocolHandler.h();
                return;
            }
            ((iGH)this).p();
        }

        /// <summary>Accept pending packets from the server.</summary>
        /// <remarks>Accept pending packets from the server.</remarks>
        private void AcceptPending()
        {
            if (protocolHandler != null)
            {
                protocolHandler.f();
                return;
            }
            ((iGH)this).e();
        }

        /// <summary>Finish sending packets in the queue to the server.</summary>
        /// <remarks>Finish sending packets in the queue to the server.</remarks>
        private void FlushQueue()
        {
            if (protocolHandler != null)
            {
                protocolHandler.B();
                return;
            }
            tk();
        }

        /// <summary>Connects to the DNS server.</summary>
        private void Connect()
        {
            alternattorleLixion.kZ(null);
            if (useAlternate)
            {
                if (!alternattorleLixion.Ay())
                {
                    alternattorleLixion.kO(tO());
                    alternattorleLixion.ku(pM());
                    alternattorleLixion.hK(pY());
                    alternattorleLixion.L(true, true);
                }
            }
            else
            {
                if (!IsConnected())
                {
                    SetConnected(true);
                }
            }
        }

        /// <summary>Disconnects from the DNS server.</summary>
        private void Disconnect()
        {
            SetConnected(false);
            alternattorleLixion.L(false, true);
        }

        /// <summary>
        /// Generates a dns request packet for the given domain name and type of
        /// request.
        /// </summary>
        /// <remarks>
        /// Generates a dns request packet for the given domain name and type of
        /// request.
        /// </remarks>
        private void Query(string name)
        {
            lock (r)
            {
                while (delivering)
                {
                    this.Poll();
                }
                // Clear the results of the previous query.
                ClearQuery();
                domain = RHz.L(name);
                if (domain.Length == 0)
                {
                    Disconnect();
                    return;
                }
                // Submit the dns request.
                int type;
                RBV packet;
                byte pos;
                byte[] nameBytes;
                if (this.e().Length == 0)
                {
                    string message = "Could not determine DNS Server address. Please supply in DNSServer property.";
                    throw new RBi(ErrorNoServer, message);
                }
                Connect();
                type = queryType;
                if (type == 100)
                {
                    domain = this.ToReverseName(domain);
                    type = 12;
                }
                if (this.protocol == 3)
                {
                    // Take transaction ID out when using JSON on Cloudflare.
                    V = 0;
                }
                // Build the request packet.
                packet = new RBV();
                packet.p((byte)((V & 0xFF00) >> 8));
                packet.p((byte)(V & 0xFF));
                packet.p((byte)(recursionDesired != false ? 1 : 0));
                packet.p((byte)0);
                packet.p((byte)0);
                packet.p((byte)1);
                packet.p((byte)0);
                packet.p((byte)0);
                packet.p((byte)0);
                packet.p((byte)0);
                packet.p((byte)0);
                packet.p((byte)0);
                // Now write the requested name.
                pos = 0;
                nameBytes = RHz.Hf(domain);
                if (useIdns && !RHz.Lt(domain))
                {
                    nameBytes = RHz.Hf(RHz.xD(domain));
                }
                while (pos < nameBytes.Length)
                {
                    byte start = pos;
                    for (; pos < nameBytes.Length && nameBytes[pos] != (byte)'.'; pos++)
                    {
                    }
                    packet.p((byte)(pos - start));
                    packet.X(nameBytes, (int)start, (int)pos);
                    if (pos < nameBytes.Length)
                    {
                        pos++;
                    }
                }
                // Zero terminated
                packet.p((byte)0);
                packet.p((byte)0);
                packet.p((byte)type);
                packet.p((byte)0);
                packet.p((byte)1);
                V++;
                V &= 0x7FFF;
                // write it.
                AcceptPending();
                ((iGH)alternattorleLixion).e();
                WritePacket(packet.h());
                // Before returning, wait for an answer.
                if (tO() > 0)
                {
                    while (resultMessage.Length == 0 || delivering)
                    {
                        this.Poll();
                    }
                }
            }
        }

        /// <summary>Adds a parsed record to the section it belongs to.</summary>
        /// <remarks>This is called by the login stream and the datagram wrap stream.</remarks>
        public void a(string name, int ttl, int type, int length, string section, string unused1, string unused2, ArrayList data)
        {
            // Find out to which queue to add the
            // last record
            int target = 2;
            if (RHz.It("additional", section))
            {
                target = 2;
            }
            else if (RHz.It("authority", section))
            {
                target = 1;
            }
            else if (RHz.It("answer", section))
            {
                target = 0;
            }
            records[target].Add(new imw(data, length, name, type, ttl));
        }

        /// <summary>Write a DNS packet.</summary>
        /// <remarks>Write a DNS packet.</remarks>
        private void WritePacket(byte[] packet)
        {
            if (useAlternate)
            {
                this.alternateWriter.L(packet);
                return;
            }
            SendPacket(packet);
        }

        /// <summary>Looks up the given name, blocking until an answer arrives when a timeout is set.</summary>
        public void Lookup(string name)
        {
            useAlternate = false;
            if (connectionMode == 2)
            {
                useAlternate = true;
            }
            Query(name);
        }

        /// <summary>
        /// Converts the given address into an address that can be used in a PTR
        /// request.
        /// </summary>
        /// <remarks>
        /// Converts the given address into an address that can be used in a PTR
        /// request, under in-addr.arpa for IPv4 and ip6.arpa for IPv6.
        /// </remarks>
        private string ToReverseName(string address)
        {
            RCk tokens = new RCk(address, ".");
            string result = "";
            try
            {
                for (int index = 0; index < 4; index++)
                {
                    result = RHz.xo(tokens.v()).ToString() + '.' + result;
                }
                result += "in-addr.arpa";
            }
            catch (Exception)
            {
                result = "";
            }
            if (result.Length == 0)
            {
                string[] groups = RHz.w(address, ":", true, true);
                try
                {
                    // Supports the full form of IPv6 addresses as well as a single "::",
                    // which is expanded to the zero groups that are missing out of eight.
                    int filled = 0;
                    for (int index = 0; index < groups.Length; index++)
                    {
                        if (groups[index].Length > 0)
                        {
                            filled++;
                        }
                    }
                    for (int index = 0; index < groups.Length; index++)
                    {
                        string group = groups[index];
                        if (group.Length == 0)
                        {
                            if (index != 0 && index < groups.Length - 1)
                            {
                                for (int count = 0; count < 8 - filled; count++)
                                {
                                    result = "0.0.0.0." + result;
                                }
                            }
                        }
                        else
                        {
                            for (int count = 4 - group.Length; count > 0; count--)
                            {
                                result = "0." + result;
                            }
                            for (int digit = 0; digit < group.Length; digit++)
                            {
                                result = group[digit] + "." + result;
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
                throw new RBi(ErrorBadAddress, "Could not parse address <" + address + ">.");
            }
            return result;
        }

        /// <summary>Not used,</summary>
        /// <remarks>Not used,</remarks>
        public iTs LC()
        {
            return null;
        }

        /// <summary>Not used,</summary>
        /// <remarks>Not used,</remarks>
        public void BB(iTs value)
        {
        }

        /// <summary>Not used,</summary>
        /// <remarks>Not used,</remarks>
        public iTs LV()
        {
            return null;
        }

        /// <summary>Not used,</summary>
        /// <remarks>Not used,</remarks>
        public void BT(iTs value)
        {
        }

        /// <summary>Not used,</summary>
        /// <remarks>Not used,</remarks>
        public iTs LM()
        {
            return null;
        }

        private bool IsTrue(iVe json, string path)
        {
            return json.jT(path) && json.MM().Equals("true");
        }

        private iVl GetList(iVe json, string path)
        {
            if (json.jT(path))
            {
                return json.p();
            }
            return new iVl();
        }

        /// <summary>Utility to parse out each set of records.</summary>
        /// <remarks>Utility to parse out each set of records.</remarks>
        private void ParseRecords(iVl list, string section)
        {
            if (list.f() <= 0)
            {
                return;
            }
            Log("\t" + section + ":").Log(RHH.d);
            for (int index = 0; index < list.f(); index++)
            {
                iVl item = list.xu(index);
                int ttl = (int)RHz.Hw(item.xL("TTL").GG());
                int type = (int)RHz.Hw(item.xL("type").GG());
                imw record = new imw(RHz.Ic(item.xL("name").GG(), new char[] { '.' }), type, ttl, item.xL("data").GG());
                if (section.Equals("ANSWERS"))
                {
                    records[0].Add(record);
                }
                else if (section.Equals("AUTHORITY RECORDS"))
                {
                    records[1].Add(record);
                }
                else if (section.Equals("ADDITIONAL RECORDS"))
                {
                    records[2].Add(record);
                }
                if (protocolLogEnabled)
                {
                    LogRecord(record);
                }
            }
        }

        /// <summary>
        /// This is called by the packet stream wrap stream when a complete buffer
        /// is read.
        /// </summary>
        /// <remarks>
        /// This is called by the packet stream wrap stream when a complete buffer
        /// is read.
        /// </remarks>
        public override void EW(byte[] data, string source, int length)
        {
            if (this.protocol == 3 && dohMethod == 2)
            {
                resultMessage = "OK";
                iVe json = new iVe(this, r);
                json.K(RHz.HB(data));
                json.c(true);
                json.D(1);
                // fill up the variables which we need
                json.MD();
                json.X("/json/Status");
                resultCode = System.Int32.Parse(json.MM());
                Log("Go answer:").Log(RHH.d);
                Log("\tHEADER:").Log(RHH.d);
                Log("rcode = ").Log(ResponseCodeName(resultCode)).Log(RHH.d);
                Log("\t\theader flags: ").Log("response");
                if (IsTrue(json, "/json/AD"))
                {
                    Log(", answer was verified with DNSSEC");
                }
                if (IsTrue(json, "/json/TC"))
                {
                    Log(", response truncated");
                }
                if (IsTrue(json, "/json/RD"))
                {
                    Log(", recursion desired");
                }
                if (IsTrue(json, "/json/RA"))
                {
                    Log(", recursion available");
                }
                Log(".").Log(RHH.d);
                iVl questions = GetList(json, "/json/Question");
                iVl answers = GetList(json, "/json/Answer");
                iVl additional = GetList(json, "/json/Additional");
                iVl authority = GetList(json, "/json/authority");
                Log("\t\tquestions = ").Log(questions.f().ToString() ?? "");
                Log(", answers = ").Log(answers.f().ToString() ?? "");
                Log(", authority records = ").Log(authority.f().ToString() ?? "");
                Log(", additional = ").Log(additional.f().ToString() ?? "");
                string questionName = "";
                for (int index = 0; index < questions.f(); index++)
                {
                    if (index == 0)
                    {
                        Log("\tQUESTIONS:").Log(RHH.d);
                    }
                    iVl question = questions.xu(index);
                    questionName = RHz.Ic(question.xL("name").GG(), new char[] { '.' });
                    Log("\t\t").Log(questionName).Log(", type = ").Log(question.xL("type").GG()).Log(RHH.d);
                }
                if (resultCode != 0)
                {
                    resultMessage = ResponseCodeName(resultCode);
                }
                if (answers.f() + additional.f() == 0)
                {
                    resultCode = 100;
                    resultMessage = "No records were found.";
                }
                ParseRecords(answers, "ANSWERS");
                ParseRecords(authority, "AUTHORITY RECORDS");
                ParseRecords(additional, "ADDITIONAL RECORDS");
                if (json.jT("/json/Comment"))
                {
                    Log("\tComment: " + json.MM()).Log(RHH.d);
                }
                delivering = true;
                L(V, questionName, resultCode, resultMessage, false);
                delivering = false;
            }
            else
            {
                try
                {
                    // Complete, successful response.
                    resultMessage = "OK";
                    // Hold some state about the parsing.
                    int index;
                    int section;
                    RBV questionName = new RBV();
                    int offset = 0;
                    if (data.Length < 12)
                    {
                        return;
                    }
                    Log("Got answer:").Log(RHH.d);
                    Log("\tHEADER:").Log(RHH.d);
                    int id = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                    int flags = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                    int authoritative = (flags & 0x0400) >> 10;
                    resultCode = flags & 0x000F;
                    responseTruncated = (flags & 0x0200) == 0x0200;
                    // Check response target.
                    if (connectionMode == 0)
                    {
                        if ((flags & 0x0200) != 0)
                        {
                            useAlternate = true;
                        }
                        else
                        {
                            useAlternate = false;
                        }
                    }
                    Log("\t\topcode = ").Log(OpcodeName((flags & 0x7800) >> 16));
                    Log(", id = ").Log(id.ToString() ?? "");
                    Log(", rcode = ").Log(ResponseCodeName(resultCode)).Log(RHH.d);
                    Log("\t\theader flags: ").Log(FlagsDescription(flags)).Log(RHH.d);
                    int questionCount = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                    int answerCount = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                    int authorityCount = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                    int additionalCount = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                    Log("\t\tquestions = ").Log(questionCount.ToString() ?? "");
                    Log(", answers = ").Log(answerCount.ToString() ?? "");
                    Log(", authority records = ").Log(authorityCount.ToString() ?? "");
                    Log(", additional = ").Log(additionalCount.ToString() ?? "").Log(RHH.d).Log(RHH.d);
                    // Store all questions. Presumably, there should be just one.
                    responseBuffer.M(data, data.Length);
                    index = 0;
                    for (; index < questionCount; index++)
                    {
                        offset = ReadName(responseBuffer, offset, questionName);
                        int questionType = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                        int questionClass = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                        if (index == 0)
                        {
                            Log("\tQUESTIONS:").Log(RHH.d);
                        }
                        Log("\t\t").Log(questionName.K()).Log(", type = ").Log(TypeName(questionType));
                        Log(", class = ").Log(ClassName(questionClass)).Log(RHH.d);
                    }
                    if (resultCode != 0)
                    {
                        resultMessage = ResponseCodeName(resultCode);
                    }
                    if (answerCount + authorityCount == 0)
                    {
                        resultCode = 100;
                        resultMessage = "No records were found.";
                    }
                    index = section = 0;
                    for (; index < answerCount + authorityCount + additionalCount; index++)
                    {
                        if (index >= 256)
                        {
                            break;
                        }
                        RBV recordName = new RBV();
                        offset = ReadName(responseBuffer, offset, recordName);
                        int recordType = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                        // Skip the record class.
                        offset += 2;
                        int ttl = (data[offset++] & 0xFF) * 0x1000000 + (data[offset++] & 0xFF) * 0x10000 + (data[offset++] & 0xFF) * 0x100 + (data[offset++] & 0xFF);
                        int recordLength = (data[offset++] & 0xFF) * 256 + (data[offset++] & 0xFF);
                        if (index < answerCount)
                        {
                            section = 0;
                        }
                        else if (index < answerCount + authorityCount)
                        {
                            section = 1;
                        }
                        else if (index < answerCount + authorityCount + additionalCount)
                        {
                            section = 2;
                        }
                        records[section].Add(new imw(data, offset, recordLength, recordName.K(), ttl, recordType));
                        offset += recordLength;
                    }
                    index = 0;
                    for (; index < 3 && protocolLogEnabled; index++)
                    {
                        if (records[index].T() > 0)
                        {
                            if (index == 0)
                            {
                                Log("\tANSWERS:").Log(RHH.d);
                            }
                            else if (index == 1)
                            {
                                Log("\tAUTHORITY RECORDS:").Log(RHH.d);
                            }
                            else if (index == 2)
                            {
                                Log("\tADDITIONAL RECORDS:").Log(RHH.d);
                            }
                            section = 0;
                            for (; section < records[index].T(); section++)
                            {
                                LogRecord((imw)records[index].s(section));
                            }
                        }
                    }
                    // indicate that the result is available
                    delivering = true;
                    L(id, questionName.K(), resultCode, resultMessage, authoritative != 0);
                }
                finally
                {
                    if (base.C > 0 && resultMessage.Length > 0)
                    {
                        try
                        {
                            Disconnect();
                        }
                        catch (RBi)
                        {
                        }
                    }
                    delivering = false;
                    // Time to bounce to DoH.
                    if (connectionMode == 0 && useAlternate)
                    {
                        try
                        {
                            Query(domain);
                        }
                        catch (RBi error)
                        {
                            kZ(error);
                        }
                    }
                    RBR.s(r);
                }
            }
        }

        /// <summary>
        /// Recursively this extracts names from a DNS packet that
        /// may be represented in chunks.
        /// </summary>
        /// <remarks>
        /// Recursively this extracts names from a DNS packet that
        /// may be represented in chunks.
        /// </remarks>
        private int ReadName(RBV packet, int offset, RBV name)
        {
            name.B();
            return AppendName(packet, offset, name);
        }

        private int AppendName(RBV packet, int offset, RBV name)
        {
            if (offset >= packet.T())
            {
                return packet.T();
            }
            byte[] bytes = packet.h();
            // Offset to return once a pointer has been followed.
            int next = -1;
            // Pointers must refer to data before the start of the part being read.
            int limit = offset;
            while (offset < packet.T())
            {
                if (bytes[offset] == 0)
                {
                    return next < 0 ? offset + 1 : next;
                }
                if ((bytes[offset] & 0xC0) != 0)
                {
                    int pointer = 256 * (bytes[offset] & 0x3F) + (bytes[offset + 1] & 0xFF);
                    if (pointer >= limit)
                    {
                        throw new RBi(0, "Invalid name pointer.");
                    }
                    if (next < 0)
                    {
                        next = offset + 2;
                    }
                    limit = pointer;
                    offset = pointer;
                    continue;
                }
                if (name.T() > 0)
                {
                    name.p((byte)'.');
                }
                name.X(bytes, offset + 1, offset + 1 + bytes[offset]);
                offset = offset + 1 + (bytes[offset] & 0xFF);
            }
            return next < 0 ? packet.T() : next;
        }

        /// <summary>Send the results of a TXT/NS/MX query.</summary>
        /// <remarks>Send the results of a TXT/NS/MX query.</remarks>
        public void L(int id, string name, int code, string message, bool authoritative)
        {
            if (owner != null)
            {
                owner.CC(id, name, code, message, authoritative);
            }
        }

        /// <summary>Results of an exchange or zone query.</summary>
        /// <remarks>Results of an exchange or zone query.</remarks>
        public override void FG(int code, string message)
        {
            if (owner != null)
            {
                owner.tO(code, message);
            }
        }

        /// <summary>Gets or sets a configuration setting.</summary>
        protected internal override string QZ(RHB setting)
        {
            if (setting.w("DNSProtocolLog"))
            {
                if (setting.T())
                {
                    return protocolLog.p();
                }
                protocolLogEnabled = setting.U();
            }
            else if (setting.w("ConnectionMode"))
            {
                if (setting.T())
                {
                    return connectionMode.ToString() ?? "";
                }
                connectionMode = setting.D();
            }
            else if (setting.w("DoHMethod"))
            {
                if (setting.T())
                {
                    return dohMethod.ToString() ?? "";
                }
                dohMethod = setting.D();
            }
            else if (setting.w("ResponseTruncated") && setting.T())
            {
                return responseTruncated.ToString() ?? "";
            }
            else if (setting.w("UseIDNs"))
            {
                if (setting.T())
                {
                    return useIdns.ToString() ?? "";
                }
                useIdns = setting.U();
            }
            else
            {
                return base.QZ(setting);
            }
            return "";
        }

        private DnsTransport Log(string text)
        {
            if (protocolLogEnabled)
            {
                protocolLog.bO(text);
            }
            return this;
        }

        private DnsTransport LogRecord(imw record)
        {
            Log("\t->\t").Log(record.w()).Log(RHH.d);
            Log("\t\ttype\t= ").Log(record.s() ?? "").Log(RHH.d);
            Log("").Log(record.M().ToString() ?? "").Log(RHH.d);
            for (int index = 0; index < record.J(); index++)
            {
                record.D(index);
                Log("\t\t").Log(record.v()).Log("\t= ");
                Log(record.K()).Log(RHH.d);
            }
            return this;
        }

        /// <summary>Returns a string representation of the DNS opcode given.</summary>
        private static string OpcodeName(int opcode)
        {
            switch (opcode)
            {
                case 0:
                {
                    return "QUERY";
                }

                case 1:
                {
                    return "IQUERY";
                }

                case 2:
                {
                    return "STATUS";
                }

                default:
                {
                    return "UNKNOWN";
                }
            }
        }

        /// <summary>Returns a string representation of the DNS response code.</summary>
        private static string ResponseCodeName(int code)
        {
            switch (code)
            {
                case 0:
                {
                    return "No error";
                }

                case 1:
                {
                    return "Format error";
                }

                case 2:
                {
                    return "Server failure";
                }

                case 3:
                {
                    return "Name error";
                }

                case 4:
                {
                    return "Not implemented";
                }

                case 5:
                {
                    return "Refused";
                }

                default:
                {
                    return "Unknown Error";
                }
            }
        }

        /// <summary>Returns a string representation of the DNS header flags.</summary>
        private static string FlagsDescription(int flags)
        {
            string result = (flags & 0x8000) != 0 ? "response" : "query";
            if ((flags & 0x0400) != 0)
            {
                result += ", authoritative answer";
            }
            if ((flags & 0x0200) != 0)
            {
                result += ", response truncated";
            }
            if ((flags & 0x0100) != 0)
            {
                result += ", recursion desired";
            }
            if ((flags & 0x0080) != 0)
            {
                result += ", recursion available";
            }
            return result + ".";
        }

        /// <summary>Returns the query type for the given int</summary>
        /// <remarks>Returns the query type for the given int</remarks>
        private static string TypeName(int type)
        {
            switch (type)
            {
                case 1:
                {
                    return "A";
                }

                case 2:
                {
                    return "NS";
                }

                case 3:
                {
                    return "MD";
                }

                case 4:
                {
                    return "MF";
                }

                case 5:
                {
                    return "CNAME";
                }

                case 6:
                {
                    return "SOA";
                }

                case 7:
                {
                    return "MB";
                }

                case 8:
                {
                    return "MG";
                }

                case 9:
                {
                    return "MR";
                }

                case 10:
                {
                    return "NULL";
                }

                case 11:
                {
                    return "WKS";
                }

                case 12:
                {
                    return "PTR";
                }

                case 13:
                {
                    return "HINFO";
                }

                case 14:
                {
                    return "MINFO";
                }

                case 15:
                {
                    return "MX";
                }

                case 16:
                {
                    return "TXT";
                }

                case 17:
                {
                    return "RP";
                }

                case 18:
                {
                    return "AFSDB";
                }

                case 19:
                {
                    return "X25";
                }

                case 20:
                {
                    return "ISDN";
                }

                case 21:
                {
                    return "RT";
                }

                case 28:
                {
                    return "AAAA";
                }

                case 33:
                {
                    return "SRV";
                }

                case 35:
                {
                    return "NAPTR";
                }

                case 37:
                {
                    return "CERT";
                }

                case 38:
                {
                    return "A6";
                }

                case 39:
                {
                    return "DNAME";
                }

                case 252:
                {
                    return "AXFR";
                }

                case 253:
                {
                    return "MAILB";
                }

                case 254:
                {
                    return "MAILA";
                }

                case 255:
                {
                    return "*";
                }

                default:
                {
                    return "UNKNOWN";
                }
            }
        }

        /// <summary>Returns the class for the given int</summary>
        /// <remarks>Returns the class for the given int</remarks>
        private static string ClassName(int recordClass)
        {
            switch (recordClass)
            {
                case 1:
                {
                    return "IN";
                }

                case 2:
                {
                    return "CS";
                }

                case 3:
                {
                    return "CH";
                }

                case 4:
                {
                    return "HS";
                }

                case 255:
                {
                    return "*";
                }

                default:
                {
                    return "UNKNOWN";
                }
            }
        }
    }
}
