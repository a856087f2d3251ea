/*
 * Parses a message disposition notification (MDN) into its parts. The constructor first undoes any
 * Content-Encoding on the body and then MIME-parses it. For multipart/signed it records the
 * protocol parameter and then parses only the first part, which holds the signed content. From the
 * resulting parts it keeps the first text part and the first message/disposition-notification
 * part, then reads Received-Content-MIC and Original-Message-ID from the notification's header
 * lines. To read the header pairs, set the index with SetHeaderIndex and then call
 * GetCurrentHeaderName and GetCurrentHeaderValue.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Ixvazo
{
    internal sealed class DispositionReceipt : AtomBase
    {
        private bool isMultipartSigned;
        /// <summary>
        /// Cursor into headers, read by GetCurrentHeaderName and GetCurrentHeaderValue; any value
        /// may be stored.
        /// </summary>
        private int headerIndex;
        private string dispositionNotification = "";
        private string textPart = "";
        private string receivedMic = "";
        private string originalMessageId = "";
        private string content = "";
        private byte[] data = PlatformInfo.EmptyBytes;
        private string sourceLabel = "";
        private string protocolName = "";
        /// <summary>
        /// Holds TextAccumulator entries, taken from the parsed MIME document or from the content
        /// string in LoadHeaders.
        /// </summary>
        private ObjectList headers = new ObjectList();

        public DispositionReceipt()
        {
        }

        /// <summary>
        /// Public callers always get Content-Encoding decoding.
        /// </summary>
        public DispositionReceipt(string contentType, byte[] body) : this(contentType, body, true)
        {
        }

        internal DispositionReceipt(string contentType, byte[] body, bool decode)
        {
            // Decoding needs both the flag and a non-empty header string; otherwise the body is
            // parsed as given.
            if (decode && !StringHelper.IsEmpty(contentType))
            {
                ObjectList headerList = new ObjectList();
                HeaderBlock.ParseInto(headerList, contentType);
                TextAccumulator header = HeaderBlock.FindHeader(headerList, "Content-Encoding");
                if (header != null)
                {
                    MemoryOutputStream decoded = new MemoryOutputStream();
                    // If decompression fails, the body and headers stay unchanged and the encoded
                    // bytes are parsed as they are.
                    if (As2Sender.DecompressInto(body, header.GetContent(), decoded))
                    {
                        body = decoded.ToArray();
                        // The encoding header is removed so the header string no longer describes
                        // the body as compressed.
                        headerList.RemoveFirstMatch(header);
                        header = HeaderBlock.FindHeader(headerList, "Content-Length");
                        if (header != null)
                            header.SetContent(body.Length.ToString());
                        contentType = HeaderBlock.Serialize(headerList);
                    }
                }
            }

            content = contentType;
            data = body;

            MimeDocument mp = new MimeDocument(null, new object());
            mp.SetCurrentName(content);
            mp.SetBody(data);
            mp.IsLegacyPlatformSecurity();
            content = mp.GetCurrentName();
            // Cleared first so the list holds only this document's headers.
            headers.Clear();
            headers.AddAll((ICollection)mp.GetCurrentHeaders());

            // Case-insensitive substring test, so "Multipart/Signed; protocol=..." also matches.
            isMultipartSigned = content.ToLower(CultureInfo.InvariantCulture).IndexOf("multipart/signed", StringComparison.Ordinal) != -1;
            if (isMultipartSigned)
            {
                protocolName = "";
                ObjectList contentHeaders = new ObjectList();
                HeaderBlock.ParseInto(contentHeaders, content);
                string type = SmimeMessage.FormatHeaderCollection(contentHeaders, "Content-Type");
                // When the type has no ";", IndexOf returns -1, so the start index is 0 and the
                // whole value is parsed as parameters.
                ObjectList parameters = MimeParameter.ParseParameters(StringHelper.Substring(type, type.IndexOf(";", StringComparison.Ordinal) + 1));
                for (int i = 0; i < parameters.GetCount(); i++)
                {
                    MimeParameter parameter = (MimeParameter)parameters.Get(i);
                    // The loop does not break, so if "protocol" occurs more than once, the last
                    // value wins.
                    if (parameter.MatchesName("protocol"))
                        protocolName = parameter.GetValue();
                }
                // From here on mp holds only the first part, so the searches below skip the
                // signature part.
                MimePart2 signedPart = mp.GetPart(0);
                mp.SetCurrentName(signedPart.GetHeaderString());
                mp.SetBody(signedPart.GetData());
                mp.IsLegacyPlatformSecurity();
            }

            // Get the disposition and receipt
            for (int i = 0; i < mp.GetParts().GetCount(); i++)
            {
                // Takes the first part whose media type begins with "text/"; if there is none,
                // textPart stays "".
                if (mp.GetPart(i).GetMediaType().ToLower(CultureInfo.InvariantCulture).StartsWith("text/", StringComparison.Ordinal))
                {
                    textPart = StringHelper.GetString(mp.GetPart(i).GetData());
                    break;
                }
            }
            for (int i = 0; i < mp.GetParts().GetCount(); i++)
            {
                // Needs an exact match after lowercasing; only the first such part is used.
                if (mp.GetPart(i).GetMediaType().ToLower(CultureInfo.InvariantCulture).Equals("message/disposition-notification"))
                {
                    dispositionNotification = StringHelper.GetString(mp.GetPart(i).GetData());
                    break;
                }
            }

            ObjectList hlist = new ObjectList();
            // The notification body is itself a block of header lines, so the MIC and message ID
            // are read as header values.
            HeaderBlock.ParseInto(hlist, dispositionNotification);

            // extract the contents of the disposition notification
            receivedMic = SmimeMessage.FormatHeaderCollection(hlist, "Received-Content-MIC");

            string orig = SmimeMessage.FormatHeaderCollection(hlist, "Original-Message-ID");

            int origStart = 0;
            int origEnd = orig.Length;
            if (orig.StartsWith("<", StringComparison.Ordinal))
                origStart++;
            if (orig.StartsWith("<", StringComparison.Ordinal))
                origEnd--;

            originalMessageId = StringHelper.Substring(orig, origStart, origEnd);
        }

        /// <summary>
        /// Takes parts that are already separated. originalMessageId, protocolName and
        /// isMultipartSigned keep their defaults, and headers come from contentType alone.
        /// </summary>
        public DispositionReceipt(string contentType, byte[] body, string notification, string text, string mic)
        {
            content = contentType;
            data = body;
            dispositionNotification = notification;
            textPart = text;
            receivedMic = mic;
            LoadHeaders();
        }

        public string GetContent()
        {
            return content;
        }

        public void SetContent(string value)
        {
            content = value;
        }

        public byte[] GetData()
        {
            return data;
        }

        public void SetData(byte[] value)
        {
            data = value;
        }

        public void SetDataRange(byte[] buffer, int offset, int length)
        {
            data = StringHelper.CopyRange(buffer, offset, length);
        }

        public string GetDispositionNotification()
        {
            return dispositionNotification;
        }

        public string GetTextPart()
        {
            return textPart;
        }

        public string GetOriginalMessageId()
        {
            return originalMessageId;
        }

        public string GetReceivedMic()
        {
            return receivedMic;
        }

        public bool IsMultipartSigned()
        {
            return isMultipartSigned;
        }

        public string GetProtocolName()
        {
            return protocolName;
        }

        public void SetSourceLabel(string value)
        {
            sourceLabel = value;
        }

        public string GetSourceLabel()
        {
            return sourceLabel;
        }

        public int GetHeaderCount()
        {
            return headers.GetCount();
        }

        public int GetHeaderIndex()
        {
            return headerIndex;
        }

        public void SetHeaderIndex(int value)
        {
            headerIndex = value;
        }

        public string GetCurrentHeaderName()
        {
            // An index out of range gives "" and does not throw.
            if (headerIndex >= 0 && headerIndex < headers.GetCount())
                return ((TextAccumulator)headers.Get(headerIndex)).GetPrefix();
            return "";
        }

        public string GetCurrentHeaderValue()
        {
            if (headerIndex >= 0 && headerIndex < headers.GetCount())
                return ((TextAccumulator)headers.Get(headerIndex)).GetContent();
            return "";
        }

        private void LoadHeaders()
        {
            // Cleared first so repeated loads do not pile up; empty content leaves the list empty.
            headers.Clear();
            if (StringHelper.IsEmpty(content))
                return;
            HeaderBlock.ParseInto(headers, content);
        }
    }
}
