/*
 * Reads the Windows DNS resolver cache and runs DNS queries through the native dnsapi library,
 * then turns the native record lists into text reports or per-record callback calls.
 * DnsGetCacheDataTable walks the linked list of cache entries and, for each cached name and type,
 * runs a local-only query to get the records. The public GetDNSRecords runs a normal query for one
 * name and type and hands each record's fields to a callback. Both paths go through the private
 * GetDNSRecords. It copies each native record header into a DNSRecordWithData object, which also
 * reads the type-specific data that follows the header, and frees the native list before
 * returning. The class holds no static state; GetTypeText and GetSectionText are shared by the
 * report builder and the nested record class.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Permissions;

namespace nsoftware.Sys.Internal.Public {
    /// <summary>
    /// Groups the dnsapi imports with the private structs that mirror the native record layouts.
    /// Every public member is static, and the nested record and struct types are private.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class CDNSAPIDLL
    {

        /// <summary>
        /// Receives one record per call. The cache reader fills recordValue with the joined fields
        /// and recordInfo with a CRLF-wrapped text block, and leaves recordFieldList null. The
        /// query method passes null for both strings and supplies the raw field list instead.
        /// recordType is the numeric type, for example 28 for AAAA, and section is the text from
        /// GetSectionText.
        /// </summary>
        public delegate void DNSEntryCallback(
            string recordName,
            int recordType,
            int timeToLive,
            int dataLength,
            string section,
            string recordValue,
            string recordInfo,
            ArrayList recordFieldList
            );

        //--------------------------------------------------------------------------------------------------------

        private const string DNSAPI = "dnsapi";

        /// <summary>
        /// Clears the resolver cache that DnsGetCacheDataTable enumerates; the native boolean is
        /// returned unchanged.
        /// </summary>
        [DllImport(DNSAPI)]
        public static extern bool DnsFlushResolverCache();

        /// <summary>
        /// Sets pEntry to the head of a linked list of DNS_CACHE_ENTRY blocks. The caller does not
        /// inspect the int status; it decides only by whether the pointer came back non-zero.
        /// </summary>
        [DllImport(DNSAPI, EntryPoint = "DnsGetCacheDataTable")]
        private static extern int _DnsGetCacheDataTable(ref IntPtr pEntry);

        /// <summary>
        /// Text-only form: the same walk and output with no per-record callback.
        /// </summary>
        public static string DnsGetCacheDataTable()
        {
            return DnsGetCacheDataTable(null);
        }

        /// <summary>
        /// Builds a report of the cache. For each cached name with a non-zero type, it re-queries
        /// that name and type with DNS_QUERY_NO_WIRE_QUERY so the answer comes from local sources,
        /// then appends a name header and one ToString block per record. The cache list is freed at
        /// the end with free type 0; the per-name query lists are freed inside GetDNSRecords.
        /// </summary>
        public static string DnsGetCacheDataTable(DNSEntryCallback callBack)
        {
            // Starts at zero, so if the native call leaves the pointer unset the walk is skipped
            // and an empty string is returned.
            IntPtr entryPointer = IntPtr.Zero;
            StringBuilder sb = new StringBuilder();
            _DnsGetCacheDataTable(ref entryPointer);

            if (entryPointer != IntPtr.Zero)
            {
                // Walks with a separate pointer because the head in entryPointer is still needed
                // to free the whole list afterwards.
                IntPtr currentPointer = entryPointer;
                do
                {
                    // PtrToStructure copies the entry into a managed struct and turns pszName into
                    // a new string; pNext stays a raw pointer used only for stepping.
                    DNS_CACHE_ENTRY dnsCacheEntry = (DNS_CACHE_ENTRY)Marshal.PtrToStructure(currentPointer, typeof(DNS_CACHE_ENTRY));

                    //
                    // Ignoring the negative cache entries 
                    //
                    if (dnsCacheEntry.wType != 0)
                    {
                        DNSRecordWithData dnsRecordWdata = null;
                        DNSRecordWithData[] dnsRecordWdataArray = null;
                        try
                        {
                            dnsRecordWdataArray = GetDNSRecords(dnsCacheEntry.pszName, (DNSTypes)dnsCacheEntry.wType, QueryOptions.DNS_QUERY_NO_WIRE_QUERY);
                        }
                        catch (Win32Exception)
                        {
                            //This is a work around for dnsapi bug. Some of the negitive entries .
                            //are stored positively.
                        }

                        // Null only when the query threw, because a successful query always
                        // returns an array, possibly empty. A name whose query threw is left out
                        // of the report entirely.
                        if (dnsRecordWdataArray != null)
                        {
                            // Record lines end in a literal CRLF while separator follows the
                            // platform newline; on Windows both are "\r\n", so consecutive name
                            // blocks are parted by one blank line.
                            const string enter = "\r\n";
                            string separator = Environment.NewLine;

                            //For the seperation of the two entries
                            if (sb.Length > 0)
                            {
                                sb.Append(separator);
                            }
                            // Each name block starts with the queried name and a dashed rule,
                            // whether or not records follow.
                            sb.Append(dnsCacheEntry.pszName).Append(enter);
                            sb.Append("----------------------------------------").Append(enter);

                            if (dnsRecordWdataArray.Length != 0)
                            {
                                for (var i = 0; i < dnsRecordWdataArray.Length; i++)
                                {
                                    // On Windows, ToString's trailing newline, the CRLF appended
                                    // after it and this separator together leave two empty lines
                                    // between consecutive records of one name.
                                    if (i > 0)
                                    {
                                        sb.Append(separator);
                                    }
                                    dnsRecordWdata = dnsRecordWdataArray[i];
                                    sb.Append(dnsRecordWdata.ToString()).Append(enter);

                                    if (callBack != null)
                                    {
                                        // recordInfo is the same block that goes into the report,
                                        // wrapped in CRLF on both sides. dwTtl is cast from uint
                                        // to int, so in an unchecked context a value above
                                        // int.MaxValue arrives as a negative number.
                                        callBack(dnsRecordWdata.Record.pName, dnsRecordWdata.Record.wType, (int)dnsRecordWdata.Record.dwTtl, dnsRecordWdata.Record.wDataLength, GetSectionText(dnsRecordWdata.Record.flags), dnsRecordWdata.GetFieldsString(), enter + dnsRecordWdata.ToString() + enter, null);
                                    }
                                }
                            }
                            else
                            {
                                // Reached when the local query succeeded but returned nothing. The
                                // type is shown by its short name, so a wType of 5 gives "No
                                // records of type CNAME".
                                sb.Append("No records of type " + GetTypeText((DNSTypes)dnsCacheEntry.wType)).Append(enter);
                            }
                        }//dnsRecordWdataArray != null
                    }//wType != 0
                    //
                    // Pointing the the next element: 
                    //
                    currentPointer = dnsCacheEntry.pNext;
                }
                while (currentPointer != IntPtr.Zero);
                //
                // Cleaning up this list
                //
                DnsRecordListFree(entryPointer, 0);
            }
            // Empty when the cache head was zero or every entry was skipped or failed its query.
            return sb.ToString();
        }

        //----------------------------------------------------- DNS Records From an Address ------------------------------------------


        public static void GetDNSRecords(string domain, int dType, DNSEntryCallback callBack)
        {
            // The int type is cast to DNSTypes without range checks, so any value is passed
            // through, for example 15 queries MX. The query uses DNS_QUERY_STANDARD and so is not
            // limited to local sources as the cache reader is.
            DNSRecordWithData[] dnsRecords = null;

            try
            {
                dnsRecords = GetDNSRecords(domain, (DNSTypes)dType, QueryOptions.DNS_QUERY_STANDARD);
            }
            catch (Win32Exception e)
            {
                // Turns a native failure into a plain Exception whose message starts with the
                // bracketed code, for example "[5] " followed by the system text. A
                // NotSupportedException from the private query is not caught and reaches the
                // caller unchanged.
                string msg = "[" + e.NativeErrorCode.ToString() + "] ";
                msg += e.Message;
                if ((e.Message == null) || (e.Message.Length <= 0))
                {
                    // When the exception text is empty, the value of
                    // Ixvazo.QosInterop.GetLastErrorCode() is appended so the message is more than
                    // the bracketed code.
                    msg += Ixvazo.QosInterop.GetLastErrorCode().ToString();
                }
                throw new Exception(msg);
            }
            // With a null callback nothing is delivered, but the query still runs and its native
            // list is still freed.
            if (dnsRecords != null && dnsRecords.Length != 0 && callBack != null)
            {
                for (var i = 0; i < dnsRecords.Length; i++)
                {
                    DNSRecordWithData dnsRecord = dnsRecords[i];
                    if (callBack != null)
                    {
                        // Unlike the cache path, the fields arrive as a raw list of strings,
                        // numbers or bytes depending on the type, and both text arguments are
                        // null.
                        callBack(dnsRecord.Record.pName, dnsRecord.Record.wType, (int)dnsRecord.Record.dwTtl, dnsRecord.Record.wDataLength, GetSectionText(dnsRecord.Record.flags), null, null, dnsRecord.GetFields());
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------

        private static string GetTypeText(DNSTypes dType)
        {
            // Strips the enum prefix up to the last underscore, so DNS_TYPE_CNAME becomes "CNAME".
            // A type value with no enum member gives its number as text.
            var s = Enum.GetName(typeof(DNSTypes), dType) ?? ((int)dType).ToString();
            // When there is no underscore the index is -1 and the text is returned as is, so a
            // numeric fallback such as "300" survives. The ordinal search keeps culture rules out
            // of the match.
            int index = s.LastIndexOf("_", StringComparison.Ordinal);
            if (index >= 0)
            {
                s = s.Substring(index + 1);
            }
            return s;
        }

        //--------------------------------------------------------------------------------------------------------

        private static string GetSectionText(uint flags)
        {
            // The combined value 3 is tested first because it also passes the single-bit tests for
            // 2 and 1. Only the low two bits decide the result, so flags 0x2009 has low bits 01
            // and gives "Answer".
            if ((flags & 0x3) == 0x3)
            {
                return "Additional";
            }

            if ((flags & 0x2) == 0x2)
            {
                return "Authority";
            }

            if ((flags & 0x1) == 0x1)
            {
                return "Answer";
            }

            if ((flags & 0x0) == 0x0)
            {
                return "Question";
            }
            return "UNKNOWN";
        }

        //--------------------------------------------------------------------------------------------------------

        [DllImport(DNSAPI, CharSet = CharSet.Unicode, EntryPoint = "DnsQuery_W")]
        private static extern int DnsQuery(string pszName,
                                          DNSTypes wType,
                                          QueryOptions options,
                                          int aipServers,
                                          ref IntPtr ppQueryResults,
                                          int pReserved);

        /// <summary>
        /// Frees a list returned by dnsapi; this class passes free type 1 for query results and 0
        /// for the cache list.
        /// </summary>
        [DllImport(DNSAPI, CharSet = CharSet.Auto)]
        private static extern void DnsRecordListFree(IntPtr pRecordList, int freeType);

        /// <summary>
        /// Runs DnsQuery_W with no server list and copies each record in the returned chain, in
        /// native order, into a DNSRecordWithData, then frees the chain. A non-zero status throws
        /// Win32Exception with that code. A success with a zero head pointer yields an empty array,
        /// not null.
        /// </summary>
        private static DNSRecordWithData[] GetDNSRecords(string domain, DNSTypes dType, QueryOptions options)
        {
            IntPtr ptr1 = IntPtr.Zero;
            IntPtr ptr2 = IntPtr.Zero;
            DNSRecord rec;
            ArrayList results = new ArrayList();
            int num = 0;

            // This function is only supported on Windows NT 4.0 and later operating systems.        
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Any platform that is not Win32NT fails here before the native call, including
                // Unix under .NET Core, where Platform reports Unix.
                throw new NotSupportedException();
            }
            num = DnsQuery(domain, dType, options, 0, ref ptr1, 0);
            if (num != 0)
            {
                // Win32Exception(int) takes its message from the system text for that code, and
                // the public wrapper then prefixes that message with the bracketed code.
                throw new Win32Exception(num);
            }
            if (ptr1 != IntPtr.Zero)
            {
                ptr2 = ptr1;
                while (!(ptr2 == IntPtr.Zero))
                {
                    // Both the header copy and the constructor's payload read happen while the
                    // native list is still allocated, so every object is fully built before
                    // DnsRecordListFree runs below.
                    rec = (DNSRecord)Marshal.PtrToStructure(ptr2, typeof(DNSRecord));
                    results.Add(new DNSRecordWithData(rec, ptr2));
                    // The last record's pNext is zero, which ends the loop.
                    ptr2 = rec.pNext;
                }
                DnsRecordListFree(ptr1, 1);
            }
            // ToArray(Type) returns a typed DNSRecordWithData array; with no records it is empty.
            return (DNSRecordWithData[])results.ToArray(typeof(DNSRecordWithData));
        }

        #region Internal classes

        /// <summary>
        /// Pairs a copied record header with its type-specific payload, read once in the
        /// constructor so it stays usable after the native list is freed. ToString, GetFieldsString
        /// and GetFields work only from these managed copies.
        /// </summary>
        private sealed class DNSRecordWithData
        {
            public DNSRecord Record;
            /// <summary>
            /// A boxed payload struct chosen by record type, or null for unmapped types. GetFields
            /// casts it back to the same struct, so the two switches must name the same struct for
            /// every type they both handle.
            /// </summary>
            public object Data;

            public DNSRecordWithData(DNSRecord record, IntPtr pRecord)
            {
                Record = record;
                // Marshal.SizeOf of DNSRecord is 32 bytes in a 64-bit process (two 8-byte
                // pointers, two ushorts and three uints) and 24 bytes in a 32-bit one, so the
                // payload is read that far past the header.
                pRecord = new IntPtr(pRecord.ToInt64() + Marshal.SizeOf(record)); //The record data follows the fixed record header.
                // Types that share one native layout share a case; for example NS, CNAME and PTR
                // each carry a single host name and are read through DNS_PTR_DATA.
                switch ((DNSTypes)record.wType)
                {
                    case DNSTypes.DNS_TYPE_A:
                        Data = (DNS_A_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_A_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_NS:
                    case DNSTypes.DNS_TYPE_MD:
                    case DNSTypes.DNS_TYPE_MF:
                    case DNSTypes.DNS_TYPE_CNAME:
                    case DNSTypes.DNS_TYPE_MB:
                    case DNSTypes.DNS_TYPE_MG:
                    case DNSTypes.DNS_TYPE_MR:
                    case DNSTypes.DNS_TYPE_PTR:
                        Data = (DNS_PTR_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_PTR_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_HINFO:
                    case DNSTypes.DNS_TYPE_X25:
                    case DNSTypes.DNS_TYPE_ISDN:
                        Data = (DNS_TXT_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TXT_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_MINFO:
                    case DNSTypes.DNS_TYPE_RP:
                        Data = (DNS_MINFO_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_MINFO_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_MX:
                    case DNSTypes.DNS_TYPE_AFSDB:
                    case DNSTypes.DNS_TYPE_RT:
                        Data = (DNS_MX_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_MX_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_NULL:
                        Data = (DNS_NULL_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_NULL_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_SOA:
                        Data = (DNS_SOA_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_SOA_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_WKS:
                        Data = (DNS_WKS_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WKS_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_AAAA:
                        Data = (DNS_AAAA_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_AAAA_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_ATMA:
                        Data = (DNS_ATMA_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_ATMA_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_WINSR:
                        Data = (DNS_WINSR_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WINSR_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_SRV:
                        Data = (DNS_SRV_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_SRV_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_TKEY:
                        Data = (DNS_TKEY_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TKEY_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_TSIG:
                        Data = (DNS_TSIG_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TSIG_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_WINS:
                        Data = (DNS_WINS_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WINS_DATA));
                        break;
                    case DNSTypes.DNS_TYPE_LOC:
                        Data = (DNS_LOC_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_LOC_DATA));
                        break;
                    // Any other type, such as TEXT or NAPTR, leaves Data null, and GetFields then
                    // adds nothing for it.
                    default:
                        Data = null;
                        break;
                }//switch
            }

            //------------------------------------------------------

            public override string ToString()
            {
                // Builds the block used by the cache report: five labelled header lines ending in
                // CRLF, then one value line ending in Environment.NewLine. Each label is 22
                // characters before ": " so the values line up in one column.
                var sb = new StringBuilder();

                var typeText = CDNSAPIDLL.GetTypeText((DNSTypes)Record.wType);
                sb.Append("Record Name . . . . . : " + Record.pName).Append("\r\n");
                sb.Append("Record Type . . . . . : " + Record.wType.ToString() + "(" + typeText + ")").Append("\r\n");
                sb.Append("Time To Live  . . . . : " + Record.dwTtl.ToString()).Append("\r\n");
                sb.Append("Data Length . . . . . : " + Record.wDataLength.ToString()).Append("\r\n");
                sb.Append("Section . . . . . . . : " + CDNSAPIDLL.GetSectionText(Record.flags)).Append("\r\n");

                //Padding the text so that all of the records values line up for nicer format
                String typeKey = typeText + " Record ";
                // typeKey grows inside the loop, so a shorter key is padded to exactly 22
                // characters, with "." on even and " " on odd positions to match the dotted labels
                // above. For example "MX Record " (10 characters) gains ". . . . . . ". A key of
                // 22 characters or more is left as is.
                for (var i = 0; i < 22; i++)
                {
                    if (i >= typeKey.Length)
                    {
                        typeKey += ((i % 2) == 0) ? "." : " ";
                    }
                }
                typeKey += ": ";
                sb.Append(typeKey);

                sb.Append(GetFieldsString());
                sb.Append(Environment.NewLine);
                return sb.ToString();
            }

            //------------------------------------------------------

            public string GetFieldsString()
            {
                // Joins the GetFields values with ", " using each value's default ToString, so an
                // SRV record gives something like "host, 10, 5, 443, 0". An empty field list gives
                // an empty string.
                var sb = new StringBuilder();
                var fieldList = GetFields();

                for (var i = 0; i < fieldList.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(fieldList[i]);
                }
                return sb.ToString();
            }

            //------------------------------------------------------

            // Returns the fields of a given DNS record
            public ArrayList GetFields()
            {
                // Each case casts Data back to the struct the constructor stored for that type.
                // The list holds strings, ushorts, uints, bytes or chars exactly as they come from
                // the struct.
                ArrayList fields = new ArrayList();

                switch ((DNSTypes)this.Record.wType)
                {
                    case DNSTypes.DNS_TYPE_A:
                        fields.Add(new IPAddress(((DNS_A_DATA)this.Data).IpAddress).ToString());
                        break;
                    case DNSTypes.DNS_TYPE_NS:
                    case DNSTypes.DNS_TYPE_MD:
                    case DNSTypes.DNS_TYPE_MF:
                    case DNSTypes.DNS_TYPE_CNAME:
                    case DNSTypes.DNS_TYPE_MB:
                    case DNSTypes.DNS_TYPE_MG:
                    case DNSTypes.DNS_TYPE_MR:
                    case DNSTypes.DNS_TYPE_PTR:
                        fields.Add(((DNS_PTR_DATA)this.Data).pNameHost);
                        break;
                    case DNSTypes.DNS_TYPE_HINFO:
                    case DNSTypes.DNS_TYPE_X25:
                    case DNSTypes.DNS_TYPE_ISDN:
                        // Only the one string held in pStringArray is reported, whatever
                        // dwStringCount says.
                        fields.Add(((DNS_TXT_DATA)this.Data).pStringArray);
                        break;
                    case DNSTypes.DNS_TYPE_MINFO:
                    case DNSTypes.DNS_TYPE_RP:
                        fields.Add(((DNS_MINFO_DATA)this.Data).pNameMailbox);
                        fields.Add(((DNS_MINFO_DATA)this.Data).pNameErrorsMailbox);
                        break;
                    case DNSTypes.DNS_TYPE_AFSDB:
                    case DNSTypes.DNS_TYPE_MX:
                    case DNSTypes.DNS_TYPE_RT:
                        // Only the exchange host name is listed for these three types.
                        fields.Add(((DNS_MX_DATA)this.Data).pNameExchange);
                        break;
                    case DNSTypes.DNS_TYPE_NULL:
                        fields.Add(((DNS_NULL_DATA)this.Data).pData);
                        break;
                    case DNSTypes.DNS_TYPE_SOA:
                        // Only the primary server name is listed for SOA.
                        fields.Add(((DNS_SOA_DATA)this.Data).pNamePrimaryServer);
                        break;
                    case DNSTypes.DNS_TYPE_WKS:
                        fields.Add(new IPAddress(((DNS_WKS_DATA)this.Data).IpAddress).ToString());
                        // Adds the converted address, then the protocol and bitmask as raw struct
                        // values.
                        fields.Add(((DNS_WKS_DATA)this.Data).chProtocol);
                        fields.Add(((DNS_WKS_DATA)this.Data).BitMask);
                        break;
                    case DNSTypes.DNS_TYPE_AAAA:
                        {
                            // Each 16-bit word is split high byte first. Stored bytes 0x20,0x01
                            // are read as 0x0120 on little-endian, giving [0x01,0x20], which the
                            // swap below turns back into 0x20,0x01.
                            byte[] IP6Char = new byte[16];
                            DNS_IP6_ADDRESS ip6 = ((DNS_AAAA_DATA)this.Data).Ip6Address;
                            IP6Char[0] = (byte)((ip6.IP6Word1 >> 8) & 0xff);
                            IP6Char[1] = (byte)((ip6.IP6Word1) & 0xff);
                            IP6Char[2] = (byte)((ip6.IP6Word2 >> 8) & 0xff);
                            IP6Char[3] = (byte)((ip6.IP6Word2) & 0xff);
                            IP6Char[4] = (byte)((ip6.IP6Word3 >> 8) & 0xff);
                            IP6Char[5] = (byte)((ip6.IP6Word3) & 0xff);
                            IP6Char[6] = (byte)((ip6.IP6Word4 >> 8) & 0xff);
                            IP6Char[7] = (byte)((ip6.IP6Word4) & 0xff);
                            IP6Char[8] = (byte)((ip6.IP6Word5 >> 8) & 0xff);
                            IP6Char[9] = (byte)((ip6.IP6Word5) & 0xff);
                            IP6Char[10] = (byte)((ip6.IP6Word6 >> 8) & 0xff);
                            IP6Char[11] = (byte)((ip6.IP6Word6) & 0xff);
                            IP6Char[12] = (byte)((ip6.IP6Word7 >> 8) & 0xff);
                            IP6Char[13] = (byte)((ip6.IP6Word7) & 0xff);
                            IP6Char[14] = (byte)((ip6.IP6Word8 >> 8) & 0xff);
                            IP6Char[15] = (byte)((ip6.IP6Word8) & 0xff);
                            // The words hold network-order bytes read in host order, so each byte
                            // pair is swapped back on a little-endian machine.
                            if (BitConverter.IsLittleEndian)
                            {
                                for (var b = 0; b < 16; b += 2)
                                {
                                    byte t = IP6Char[b];
                                    IP6Char[b] = IP6Char[b + 1];
                                    IP6Char[b + 1] = t;
                                }
                            }
                            // A 16-byte array gives an IPv6 address, printed in the usual
                            // compressed text form.
                            fields.Add(new IPAddress(IP6Char).ToString());
                        }
                        break;
                    case DNSTypes.DNS_TYPE_ATMA:
                        fields.Add(((DNS_ATMA_DATA)this.Data).AddressType);
                        fields.Add(((DNS_ATMA_DATA)this.Data).Address);
                        break;
                    case DNSTypes.DNS_TYPE_WINSR:
                        {
                            DNS_WINSR_DATA data = (DNS_WINSR_DATA)this.Data;
                            // WINSR fields are listed in struct order: mapping flag, lookup
                            // timeout, cache timeout, then result domain.
                            fields.Add(data.dwMappingFlag);
                            fields.Add(data.dwLookupTimeout);
                            fields.Add(data.dwCacheTimeout);
                            fields.Add(data.pNameResultDomain);
                        }
                        break;
                    case DNSTypes.DNS_TYPE_SRV:
                        {
                            DNS_SRV_DATA data = (DNS_SRV_DATA)this.Data;
                            // SRV fields are listed as target, priority, weight and port, followed
                            // by the padding word.
                            fields.Add(data.pNameNext);
                            fields.Add(data.wPriority);
                            fields.Add(data.wWeight);
                            fields.Add(data.wPort);
                            fields.Add(data.Pad);
                        }
                        break;
                    // These listed types add nothing, like the default branch, so their field list
                    // and field string are empty.
                    case DNSTypes.DNS_TYPE_TEXT:
                        break;
                    case DNSTypes.DNS_TYPE_NSAP:
                        break;
                    case DNSTypes.DNS_TYPE_NSAPPTR:
                        break;
                    case DNSTypes.DNS_TYPE_SIG:
                        break;
                    case DNSTypes.DNS_TYPE_KEY:
                        break;
                    case DNSTypes.DNS_TYPE_PX:
                        break;
                    case DNSTypes.DNS_TYPE_GPOS:
                        break;
                    case DNSTypes.DNS_TYPE_LOC:
                        break;
                    case DNSTypes.DNS_TYPE_NXT:
                        break;
                    case DNSTypes.DNS_TYPE_EID:
                        break;
                    case DNSTypes.DNS_TYPE_NIMLOC:
                        break;
                    default:
                        break;
                }
                return fields;
            }//DNSRecordWithData.GetFields


        }

        #endregion Internal classes

        [DllImport(DNSAPI, EntryPoint = "DnsFree", CharSet = CharSet.Auto)]
        private static extern void DnsFree(IntPtr pVoid, int freeType);

        /// <summary>
        /// Managed mirror of the fixed native record header. Member order and sizes must not
        /// change, because the payload offset is computed from Marshal.SizeOf of this struct. pName
        /// becomes a managed string when the struct is copied.
        /// </summary>
        private struct DNSRecord
        {
            public IntPtr pNext; // ^Record
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pName; // PWSTR
            public ushort wType; // WORD
            public ushort wDataLength; // WORD
            /// <summary>
            /// Only the low two bits, the section, are read, by GetSectionText.
            /// </summary>
            public uint flags; // DWORD
            /// <summary>
            /// Passed to callbacks after a cast to int.
            /// </summary>
            public uint dwTtl; // DWORD
            public uint dwReserved; // DWORD
        }

        #region Enums

        /// <summary>
        /// Option values for the options argument of DnsQuery_W. This class uses only
        /// DNS_QUERY_STANDARD for live lookups and DNS_QUERY_NO_WIRE_QUERY for the cache report.
        /// </summary>
        private enum QueryOptions
        {
            /// <summary>
            /// <para>0</para> 
            /// <para>Represses known query behavior options when set.</para> 
            /// </summary> 
            DNS_QUERY_STANDARD = 0x0,

            /// <summary>
            /// <para>0x00000001</para> 
            /// <para>Enables accepting a truncated response (but no TCP retry).</para> 
            /// </summary> 
            DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 0x00000001,

            /// <summary>
            /// <para>0x00000002</para> 
            /// <para>Uses TCP only query.</para> 
            /// </summary> 
            DNS_QUERY_USE_TCP_ONLY = 0x00000002,

            /// <summary>
            /// <para>0x00000004</para> 
            /// <para>Represses recursion.</para> 
            /// </summary> 
            DNS_QUERY_NO_RECURSION = 0x00000004,

            /// <summary>
            /// <para>0x00000008</para> 
            /// <para>Bypasses the resolver cache on the lookup.</para> 
            /// </summary> 
            DNS_QUERY_BYPASS_CACHE = 0x00000008,

            /// <summary>
            /// <para>0x00000010</para> 
            /// <para>No wire queries</para> 
            /// <para>On a cache miss, only the local sources of name resolution (e.g., DNS cache, HOSTS file, LLMNR cache are used to try to resolve the specified name. If the query would have otherwise been sent on the wire, return DNS_ERROR_RECORD_NOT_FOUND.</para> 
            /// </summary> 
            DNS_QUERY_NO_WIRE_QUERY = 0x00000010,

            /// <summary>
            /// <para>0x00000020</para> 
            /// <para>In addition to DNS servers, also use local LLMNR servers to resolve this name, if possible.</para> 
            /// </summary> 
            /// <remarks>
            /// <para>By default, the local LLMNR servers are not queried for single-label names that are neither Fully Qualified Domain Names nor existent DNS host (A or AAAA) records. Setting this flag forces the local LLMNR client to always query for unique single labeled names.</para> 
            /// <para>Once set, this flag cannot be removed until the cache is flushed.</para> 
            /// <para>Not currently supported on all platforms.</para> 
            /// </remarks>
            DNS_QUERY_NO_LOCAL_NAME = 0x00000020,

            /// <summary>
            /// <para>0x00000040</para> 
            /// <para>Ignores the hosts file for this query.</para> 
            /// <para>DNS_QUERY_NO_HOSTS_FILE Flag</para> 
            /// </summary> 
            /// <remarks>
            /// <para>This flag prevents DNS from treating hosts files entries as negitive responses</para> 
            /// <para>Not currently supported on all platforms.</para> 
            /// </remarks>
            DNS_QUERY_NO_HOSTS_FILE = 0x00000040,

            /// <summary>
            /// <para>0x00000080</para> 
            /// <para>Repress NetBT lookup</para> 
            /// <para>This flag prevents DnsQuery from resolving a single-label name to an IPv4 address by using NetBT queries</para> 
            /// </summary> 
            /// <remarks>
            /// <para>Not currently supported on all platforms.</para> 
            /// </remarks>
            DNS_QUERY_NO_NETBT = 0x00000080,

            /// <summary>
            /// <para>0x00000100</para> 
            /// <para>Performs only a wire query</para> 
            /// </summary> 
            DNS_QUERY_WIRE_ONLY = 0x00000100,

            /// <summary>
            /// <para>0x00000200</para> 
            /// <para>Returns message</para> 
            /// </summary> 
            DNS_QUERY_RETURN_MESSAGE = 0x00000200,

            /// <summary>
            /// <para>0x00001000</para> 
            /// <para>Don't append suffixes</para> 
            /// <para>This flag prevents the DNS client from treating short DNS names as relative names.The DNS client doesn't append any suffixes (such as the primary and the connection domain suffixes or the search list suffixes) to the submitted name for name resolution queries.</para>
            /// </summary> 
            DNS_QUERY_TREAT_AS_FQDN = 0x00001000,

            DNS_QUERY_DONT_RESET_TTL_VALUES = 0x00100000,

            DNS_QUERY_RESERVED = -0x1000000,
        }

        /// <summary>
        /// Section codes held in the low two bits of DNSRecord.flags; GetSectionText compares
        /// against the same numbers as literals.
        /// </summary>
        private enum DNSRecordFlags
        {
            DNSREC_QUESTION = 0x0000,
            DNSREC_ANSWER = 0x0001,
            DNSREC_AUTHORITY = 0x0002,
            DNSREC_ADDITIONAL = 0x0003,
        }

        /// <summary>
        /// Numeric record types as passed to DnsQuery_W and stored in wType. GetTypeText prints the
        /// member names, so renaming a member changes the report text.
        /// </summary>
        private enum DNSTypes
        {
            DNS_TYPE_A = 0x0001,
            DNS_TYPE_NS = 0x0002,
            DNS_TYPE_MD = 0x0003,
            DNS_TYPE_MF = 0x0004,
            DNS_TYPE_CNAME = 0x0005,
            DNS_TYPE_SOA = 0x0006,
            DNS_TYPE_MB = 0x0007,
            DNS_TYPE_MG = 0x0008,
            DNS_TYPE_MR = 0x0009,
            DNS_TYPE_NULL = 0x000a,
            DNS_TYPE_WKS = 0x000b,
            DNS_TYPE_PTR = 0x000c,
            DNS_TYPE_HINFO = 0x000d,
            DNS_TYPE_MINFO = 0x000e,
            DNS_TYPE_MX = 0x000f,
            DNS_TYPE_TEXT = 0x0010,
            DNS_TYPE_RP = 0x0011,
            DNS_TYPE_AFSDB = 0x0012,
            DNS_TYPE_X25 = 0x0013,
            DNS_TYPE_ISDN = 0x0014,
            DNS_TYPE_RT = 0x0015,
            DNS_TYPE_NSAP = 0x0016,
            DNS_TYPE_NSAPPTR = 0x0017,
            DNS_TYPE_SIG = 0x0018,
            DNS_TYPE_KEY = 0x0019,
            DNS_TYPE_PX = 0x001a,
            DNS_TYPE_GPOS = 0x001b,
            DNS_TYPE_AAAA = 0x001c,
            DNS_TYPE_LOC = 0x001d,
            DNS_TYPE_NXT = 0x001e,
            DNS_TYPE_EID = 0x001f,
            DNS_TYPE_NIMLOC = 0x0020,
            DNS_TYPE_SRV = 0x0021,
            DNS_TYPE_ATMA = 0x0022,
            DNS_TYPE_NAPTR = 0x0023,
            DNS_TYPE_KX = 0x0024,
            DNS_TYPE_CERT = 0x0025,
            DNS_TYPE_A6 = 0x0026,
            DNS_TYPE_DNAME = 0x0027,
            DNS_TYPE_SINK = 0x0028,
            DNS_TYPE_OPT = 0x0029,
            DNS_TYPE_DS = 0x002B,
            DNS_TYPE_RRSIG = 0x002E,
            DNS_TYPE_NSEC = 0x002F,
            DNS_TYPE_DNSKEY = 0x0030,
            DNS_TYPE_DHCID = 0x0031,
            DNS_TYPE_UINFO = 0x0064,
            DNS_TYPE_UID = 0x0065,
            DNS_TYPE_GID = 0x0066,
            DNS_TYPE_UNSPEC = 0x0067,
            /// <summary>
            /// Evaluates to 248 (0xF8).
            /// </summary>
            DNS_TYPE_ADDRS = 241 + 7,
            DNS_TYPE_TKEY = 0x00F9,
            DNS_TYPE_TSIG = 0x00FA,
            DNS_TYPE_IXFR = 0x00FB,
            DNS_TYPE_AXFR = 0x00FC,
            DNS_TYPE_MAILB = 0x00FD,
            DNS_TYPE_MAILA = 0x00FE,
            DNS_TYPE_ALL = 0x00FF,
            /// <summary>
            /// ALL and ANY share 0xFF, so GetTypeText may print either name for that value.
            /// </summary>
            DNS_TYPE_ANY = 0x00FF,
            /// <summary>
            /// Values above 0xFF still fit the ushort wType field; 0xFF01 is 65281.
            /// </summary>
            DNS_TYPE_WINS = 0xFF01,
            DNS_TYPE_WINSR = 0xFF02,
        }

        #endregion Enums

        #region Structs

        private struct DNS_AAAA_DATA
        {
            /// <summary>
            /// Sixteen bytes held as eight host-order words; GetFields rebuilds the byte order
            /// before formatting.
            /// </summary>
            public DNS_IP6_ADDRESS Ip6Address;
        }

        private struct DNS_ATMA_DATA
        {
            public byte AddressType;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Address;
        }

        private struct DNS_A_DATA
        {
            /// <summary>
            /// The four address bytes as stored, read as one uint in host byte order.
            /// </summary>
            public uint IpAddress;
        }

        /// <summary>
        /// A node of the list returned by DnsGetCacheDataTable. Only pNext, pszName and wType are
        /// read, and a wType of 0 makes the walker skip the entry.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private struct DNS_CACHE_ENTRY
        {
            public IntPtr pNext;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszName;
            public ushort wType;
            public ushort wDataLength;
            public uint dwFlags;
        }


        /// <summary>
        /// Eight 16-bit words, 16 bytes in total, in the same order as the address bytes.
        /// </summary>
        private struct DNS_IP6_ADDRESS
        {
            public ushort IP6Word1;
            public ushort IP6Word2;
            public ushort IP6Word3;
            public ushort IP6Word4;
            public ushort IP6Word5;
            public ushort IP6Word6;
            public ushort IP6Word7;
            public ushort IP6Word8;
        }

        private struct DNS_KEY_DATA
        {
            public ushort wFlags;
            public byte chProtocol;
            public byte chAlgorithm;
            public byte Key;
        }
        
        private struct DNS_LOC_DATA
        {
            public ushort wVersion;
            public ushort wSize;
            public ushort wHorPrec;
            public uint dwLatitude;
            public uint dwLongitude;
            public uint dwAltitude;
        }

        /// <summary>
        /// Used for MINFO and RP; GetFields reports both mailbox names in this order.
        /// </summary>
        private struct DNS_MINFO_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameMailbox;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameErrorsMailbox;
        }

        /// <summary>
        /// Shared by MX, AFSDB and RT.
        /// </summary>
        private struct DNS_MX_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameExchange;
            public ushort wPreference;
            public ushort wPad;
        }

        private struct DNS_NULL_DATA
        {
            public uint dwByteCount;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pData;
        }

        private struct DNS_NXT_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameNext;
            public byte bTypeBitMap;

        }

        /// <summary>
        /// The single-name layout shared by the eight name-only types in the constructor's switch.
        /// </summary>
        private struct DNS_PTR_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameHost;
        }

        private struct DNS_SIG_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameSigner;
            public ushort wTypeCovered;
            public byte chAlgorithm;
            public byte chLabelCount;
            public uint dwOriginalTtl;
            public uint dwExpiration;
            public uint dwTimeSigned;
            public ushort wKeyTag;
            public ushort Pad;
            public byte Signature;
        }


        private struct DNS_SOA_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNamePrimaryServer;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameAdministrator;
            public uint dwSerialNo;
            public uint dwRefresh;
            public uint dwRetry;
            public uint dwExpire;
            public uint dwDefaultTtl;
        }

        /// <summary>
        /// GetFields reports all five members in declaration order.
        /// </summary>
        private struct DNS_SRV_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameNext;
            public ushort wPriority;
            public ushort wWeight;
            public ushort wPort;
            public ushort Pad;
        }

        private struct DNS_TKEY_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameAlgorithm;
            public IntPtr pAlgorithmPacket;
            public IntPtr pKey;
            public IntPtr pOtherData;
            public uint dwCreateTime;
            public uint ExpireTime;
            public ushort wMode;
            public ushort wError;
            public ushort wKeyLength;
            public ushort wOtherLength;
            public char cAlgNameLength;
            public bool bPacketPointers;
        }

        private struct DNS_TSIG_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameAlgorithm;
            public IntPtr pAlgorithmPacket;
            public IntPtr pKey;
            public IntPtr pOtherData;
            public ulong i64CreateTime;
            public ushort wFudgeTime;
            public ushort wOriginalXid;
            public ushort wError;
            public ushort wKeyLength;
            public ushort wOtherLength;
            public char cAlgNameLength;
            public bool bPacketPointers;
        }

        /// <summary>
        /// Shared by HINFO, X25 and ISDN; pStringArray is marshaled as one wide string.
        /// </summary>
        private struct DNS_TXT_DATA
        {
            public uint dwStringCount;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pStringArray;
        }
                
        /// <summary>
        /// GetFields reports all four members in declaration order.
        /// </summary>
        private struct DNS_WINSR_DATA
        {
            public uint dwMappingFlag;
            public uint dwLookupTimeout;
            public uint dwCacheTimeout;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pNameResultDomain;
        }
                
        private struct DNS_WINS_DATA
        {
            public uint dwMappingFlag;
            public uint dwLookupTimeout;
            public uint dwCacheTimeout;
            public uint cWinsServerCount;
            public uint WinsServers;
        }


        /// <summary>
        /// IpAddress is converted the same way as an A record; chProtocol and BitMask are reported
        /// raw.
        /// </summary>
        private struct DNS_WKS_DATA
        {
            public uint IpAddress;
            public char chProtocol;
            public byte BitMask;
        }

        #endregion Structs

    }

}
