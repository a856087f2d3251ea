/*
 * Models the "H" header record for one virtual file: its name, date and time, routing fields and
 * record format, plus sizes, security, compression and enveloping codes and a description at level
 * 3. ReadFromBytes and WriteTo share one fixed-width layout, so an offset change must be made in
 * both. A digest is built by calling InitCrypto, then ProcessCipherInput for each chunk, then
 * FinishCipher, whose result GetCipherData exposes. ExpandTemplate turns a name template into text
 * from the header fields, and a lock shared by all instances keeps its %CurrentTime% values
 * distinct.
 */
namespace Ixvazo
{
    using System;
    using System.Text;

    internal sealed class FileHeader
    {
        /// <summary>
        /// Protocol levels compared by the read and write methods: below 2 the date and time are
        /// six characters each, from 2 they are eight and ten, and level 3 adds the extended size
        /// and security fields.
        /// </summary>
        public const int LevelZero = 0;
        public const int LevelOne = 1;
        public const int LevelTwo = 2;
        public const int LevelThree = 3;
        /// <summary>
        /// Numeric format codes that GetFileFormatCode and SetFileFormatCode map to the letters U,
        /// T, F and V.
        /// </summary>
        public const int FormatUnspecified = 0;
        public const int FormatText = 1;
        public const int FormatFixed = 2;
        public const int FormatVariable = 3;

        private string virtualFileName;
        private string fileDate;
        private string fileTime;
        /// <summary>
        /// Cache for GetFormattedDate, valid only for defaultDateFormat; SetFileDate and
        /// SetFileTime clear it.
        /// </summary>
        private string formattedDate;
        private string defaultDateFormat;
        private string userData;
        private string originator;
        private string destination;
        private string fileFormat;
        private string description;
        /// <summary>
        /// Digest output from FinishCipher; an empty array until then.
        /// </summary>
        private byte[] cipherData;
        private string signedEerpRequest;
        private int maxRecordSize;
        private int fileSize;
        private int originalFileSize;
        private int restartPosition;
        private int securityLevel;
        private int digestCode;
        private int compressionAlgorithm;
        private int envelopingFormat;
        /// <summary>
        /// Incremental digest state; null after Reset until InitCrypto runs.
        /// </summary>
        private HashComputer hash;
        /// <summary>
        /// Shared by every instance, so ExpandTemplate never hands out the same %CurrentTime% value
        /// twice in a row within the process.
        /// </summary>
        private static object timeLock = new object();
        private static string lastTime = "";

        public FileHeader() => Reset();

        /// <summary>
        /// Clears the text fields, cipher data, digest state and digestCode; maxRecordSize, the
        /// sizes, restart position, security, compression and enveloping codes and description keep
        /// their previous values.
        /// </summary>
        public void Reset()
        {
            virtualFileName = "";
            fileDate = "";
            fileTime = "";
            formattedDate = "";
            defaultDateFormat = "MM/dd/yyyy HH:mm:ss";
            userData = "";
            originator = "";
            destination = "";
            fileFormat = "U";
            cipherData = new byte[0];
            hash = null;
            signedEerpRequest = "";
            digestCode = 0;
        }

        public string GetVirtualFileName() => virtualFileName;

        public string GetFileDate() => fileDate;

        public string GetFileTime() => fileTime;

        public string GetUserData() => userData;

        public string GetOriginator() => originator;

        public string GetDestination() => destination;

        public string GetFileFormat() => fileFormat;

        public string GetDescription() => description;

        public string GetSignedEerpRequest() => signedEerpRequest;

        public byte[] GetCipherData() => cipherData;

        /// <summary>
        /// Base64 of the digest, or an empty string while no digest exists.
        /// </summary>
        public string GetCipherDataText() => (cipherData.Length == 0) ? "" : StringHelper.ToBase64(cipherData);

        /// <summary>
        /// Matches the letter exactly and with case; an unknown or lowercase letter yields 0, the
        /// same as U.
        /// </summary>
        public int GetFileFormatCode()
        {
            if (fileFormat.Equals("U"))
            {
                return 0;
            }
            if (fileFormat.Equals("T"))
            {
                return 1;
            }
            if (fileFormat.Equals("V"))
            {
                return 3;
            }
            if (fileFormat.Equals("F"))
            {
                return 2;
            }
            return 0;
        }

        public int GetMaxRecordSize() => maxRecordSize;

        public int GetFileSize() => fileSize;

        public int GetOriginalFileSize() => originalFileSize;

        public int GetRestartPosition() => restartPosition;

        public int GetSecurityLevel() => securityLevel;

        public int GetDigestCode() => digestCode;

        /// <summary>
        /// Each algorithm covers two adjacent codes, so 3 and 4 both give sha256; any other code,
        /// including 0, gives an empty name.
        /// </summary>
        public string GetDigestAlgorithm()
        {
            if (digestCode == 1 || digestCode == 2)
            {
                return "sha1";
            }
            if (digestCode == 3 || digestCode == 4)
            {
                return "sha256";
            }
            if (digestCode == 5 || digestCode == 6)
            {
                return "sha512";
            }
            return "";
        }

        public int GetCompressionAlgorithm() => compressionAlgorithm;

        public int GetEnvelopingFormat() => envelopingFormat;

        public void SetVirtualFileName(string value) => virtualFileName = value;

        public void SetFileDate(string value)
        {
            fileDate = value;
            formattedDate = "";
        }

        public void SetFileTime(string value)
        {
            fileTime = value;
            formattedDate = "";
        }

        public void SetUserData(string value) => userData = value;

        public void SetOriginator(string value) => originator = value;

        public void SetDestination(string value) => destination = value;

        public void SetFileFormat(string value) => fileFormat = value;

        public void SetDescription(string value) => description = value;

        public void SetSignedEerpRequest(string value) => signedEerpRequest = value;

        /// <summary>
        /// A code outside 0 to 3 leaves fileFormat unchanged.
        /// </summary>
        public void SetFileFormatCode(int value)
        {
            switch (value)
            {
                case 0:
                    fileFormat = "U";
                    break;

                case 1:
                    fileFormat = "T";
                    break;

                case 2:
                    fileFormat = "F";
                    break;

                case 3:
                    fileFormat = "V";
                    break;
            }
        }

        public void SetMaxRecordSize(int value) => maxRecordSize = value;

        public void SetFileSize(int value) => fileSize = value;

        public void SetOriginalFileSize(int value) => originalFileSize = value;

        public void SetRestartPosition(int value) => restartPosition = value;

        public void SetSecurityLevel(int value) => securityLevel = value;

        public void SetDigestCode(int value) => digestCode = value;

        public void SetCompressionAlgorithm(int value) => compressionAlgorithm = value;

        public void SetEnvelopingFormat(int value) => envelopingFormat = value;

        /// <summary>
        /// Only the default format is cached; any other format is reformatted on every call. An
        /// empty cached value counts as not cached, so it is recomputed next time.
        /// </summary>
        public string GetFormattedDate(string format)
        {
            if (!format.Equals(defaultDateFormat))
            {
                return FormatDate(fileDate, fileTime, format);
            }
            if (formattedDate.Length == 0)
            {
                formattedDate = FormatDate(fileDate, fileTime, format);
            }
            return formattedDate;
        }

        /// <summary>
        /// Keeps letters, digits and the listed punctuation and drops everything else, so A/B:C.txt
        /// becomes ABC.txt; the result can be empty.
        /// </summary>
        public string GetSafeVirtualFileName()
        {
            string result = "";
            for (int index = 0; index < virtualFileName.Length; index++)
            {
                char ch = virtualFileName[index];
                switch (ch)
                {
                    case '.':
                    case '_':
                    case '-':
                    case '%':
                    case '$':
                    case '#':
                    case '@':
                    case ',':
                    case ';':
                    case ' ':
                    case '!':
                    case '^':
                    case '&':
                    case '(':
                    case ')':
                    case '+':
                    case '=':
                    case '`':
                    case '~':
                    case '[':
                    case ']':
                    case '{':
                    case '}':
                    case '\'':
                        result += ch;
                        break;

                    default:
                        if (char.IsLetterOrDigit(ch))
                        {
                            result += ch;
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Tokens are matched without regard to case and replaced in a fixed order, name first, so
        /// text inserted by an earlier step can itself be matched by a later token.
        /// </summary>
        public string ExpandTemplate(string template)
        {
            string result = ReplaceIgnoreCase(template, "%VirtualFileName%", GetSafeVirtualFileName());
            result = ReplaceIgnoreCase(result, "%VirtualFileDate%", fileDate + fileTime);
            result = ReplaceIgnoreCase(result, "%Originator%", originator);
            result = ReplaceIgnoreCase(result, "%Destination%", destination);
            result = ReplaceIgnoreCase(result, "%UserData%", userData);
            // The timestamp is computed only when the token is present, which keeps the wait loop
            // below out of the common path.
            if (ContainsIgnoreCase(result, "%CurrentTime%"))
            {
                string timestamp = "";
                // Spins until the clock yields a value different from the last one issued by any
                // instance, so two expansions within the same clock tick still get different
                // timestamps.
                lock (timeLock)
                {
                    timestamp = CurrentTimestamp();
                    while (timestamp.Equals(lastTime))
                    {
                        timestamp = CurrentTimestamp();
                    }
                    lastTime = timestamp;
                }
                result = ReplaceIgnoreCase(result, "%CurrentTime%", timestamp);
            }
            if (ContainsIgnoreCase(result, "%GUID%"))
            {
                // Hyphens are removed and the text upper-cased with the invariant culture.
                result = ReplaceIgnoreCase(result, "%GUID%", StringHelper.NewUniqueId().Replace("-", "").ToUpper(System.Globalization.CultureInfo.InvariantCulture));
            }
            // Only the first %VirtualFileDate:format% token is expanded; the format runs to the
            // next % and must be non-empty, otherwise the text is left as it is.
            string prefix = "%VirtualFileDate:";
            if (ContainsIgnoreCase(result, prefix))
            {
                // The position is found in lower-cased text but applied to the original, which
                // works because invariant lower-casing maps each character to exactly one
                // character.
                int start = result.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(prefix.ToLower(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal);
                int valueStart = start + prefix.Length;
                int valueEnd = result.IndexOf("%", valueStart, StringComparison.Ordinal);
                if (valueEnd > valueStart && start >= 0)
                {
                    string format = StringHelper.Substring(result, valueStart, valueEnd);
                    string formatted = FormatDate(fileDate, fileTime, format);
                    // Example: in X%VirtualFileDate:yyyy%Y the format is yyyy, and the whole token
                    // with both % signs is replaced by the formatted year between X and Y.
                    result = StringHelper.Substring(result, 0, start) + formatted + StringHelper.Substring(result, valueEnd + 1);
                }
            }
            return result;
        }

        private static string CurrentTimestamp() => new SyndicationDate().Format(SyndicationDate.CompactFormat);

        /// <summary>
        /// A null argument gives false rather than an exception.
        /// </summary>
        private static bool ContainsIgnoreCase(string text, string part)
        {
            if (text == null || part == null)
            {
                return false;
            }
            return text.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains(part.ToLower(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns the text unchanged for null or empty text, a null or empty token, or a null
        /// replacement; an empty replacement deletes each match.
        /// </summary>
        private static string ReplaceIgnoreCase(string text, string token, string replacement)
        {
            if (text == null || text.Length == 0 || token == null || token.Length == 0 || replacement == null)
            {
                return text;
            }
            string lowerText = text.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            string lowerToken = token.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            // Positions come from the lower-cased copy, while the copied pieces come from the
            // original, so their case is kept.
            int found = lowerText.IndexOf(lowerToken, StringComparison.Ordinal);
            if (found < 0)
            {
                return text;
            }
            StringBuilder builder = new StringBuilder();
            int next = 0;
            // Example: replacing %a% in x%A%y%a% appends x, the replacement, y, the replacement;
            // the final match leaves next equal to the length, so nothing more is appended.
            while (found >= 0)
            {
                if (found > next)
                {
                    _ = builder.Append(StringHelper.Substring(text, next, found));
                }
                _ = builder.Append(replacement);
                next = found + token.Length;
                found = lowerText.IndexOf(lowerToken, next, StringComparison.Ordinal);
            }
            // After any match next is at least the token length, so this test only skips an empty
            // tail.
            if (next > 0 && next < text.Length)
            {
                _ = builder.Append(StringHelper.Substring(text, next));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Level 2 and up stores the first eight characters of the compact form as date and the
        /// rest as time; lower levels split yyMMddHHmmss into six and six.
        /// </summary>
        public void ParseDateFromReader(SyndicationDate date, int level)
        {
            if (level >= 2)
            {
                string text = null;
                text = date.Format(SyndicationDate.CompactFormat);
                fileDate = StringHelper.Substring(text, 0, 8);
                fileTime = StringHelper.Substring(text, 8);
                return;
            }
            string shortText = date.Format("yyMMddHHmmss");
            fileDate = StringHelper.Substring(shortText, 0, 6);
            fileTime = StringHelper.Substring(shortText, 6);
        }

        /// <summary>
        /// Splits an already formatted stamp without checking it: the first 8 characters at level 2
        /// and up, otherwise the first 6, become the date.
        /// </summary>
        public void ParseDateString(string value, int level)
        {
            if (level >= 2)
            {
                fileDate = StringHelper.Substring(value, 0, 8);
                fileTime = StringHelper.Substring(value, 8);
                return;
            }
            fileDate = StringHelper.Substring(value, 0, 6);
            fileTime = StringHelper.Substring(value, 6);
        }

        /// <summary>
        /// Must run before ProcessCipherInput and FinishCipher, which use the hash object directly;
        /// any failure while creating or initializing it is rethrown as a PgpException carrying
        /// ErrorCode220.
        /// </summary>
        public void InitCrypto()
        {
            try
            {
                hash = new HashComputer(GetDigestAlgorithm());
                hash.InitializeHash();
            }
            catch (Exception ex)
            {
                throw new PgpException(ErrorCodes.ErrorCode220, "Unknown crypto error: " + PgpException.GetMessage(ex));
            }
        }

        public void ProcessCipherInput(byte[] input) => hash.AppendBytes(input);

        public void FinishCipher()
        {
            // A null digest is stored as an empty array, so GetCipherData and GetCipherDataText
            // never return or read null.
            cipherData = hash.FinishHash();
            if (cipherData == null)
            {
                cipherData = new byte[0];
            }
        }

        public bool HasValidFileDate() => OdetteMessages.ParseCertificateRequestKind(virtualFileName) != -1;

        public int GetJulianDay() => OdetteMessages.ParseCertificateRequestKind(virtualFileName);

        /// <summary>
        /// A level 1 stamp is twelve characters, six for the date and six for the time; it gets a
        /// leading 20 and four trailing zeros, giving the same eighteen characters as a level 2
        /// date plus time, before a lenient parse. Any failure surfaces as PgpException 680.
        /// </summary>
        public static string FormatDate(string date, string time, string format)
        {
            try
            {
                string stamp = date + time;
                if (stamp.Length == 12)
                {
                    stamp = "20" + stamp + "0000";
                }
                SyndicationDate parsed = new SyndicationDate(SyndicationDate.ParseDateLenient(stamp, false));
                return parsed.Format(format);
            }
            catch (Exception)
            {
                throw new PgpException(680, "Invalid date timestamp.");
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input; otherwise parses leniently and re-emits
        /// the compact form at level 2 and up, or yyMMddHHmmss below.
        /// </summary>
        public static string ParseHeaderDate(string value, int level)
        {
            if (value == null || value.Length == 0)
            {
                return "";
            }
            SyndicationDate parsed = new SyndicationDate(SyndicationDate.ParseDateLenient(value, false));
            if (level >= 2)
            {
                return parsed.Format(SyndicationDate.CompactFormat);
            }
            return parsed.Format("yyMMddHHmmss");
        }

        /// <summary>
        /// offset points at the command letter, so fields start at offset + 1. Below level 2 the
        /// date sits after nine reserved characters at 36 and the time at 42; from level 2 after
        /// three, at 30 and 38. Fields from user data on share positions at both levels because 9 +
        /// 6 + 6 equals 3 + 8 + 10.
        /// </summary>
        public void ReadFromBytes(byte[] data, int offset, int level)
        {
            Reset();
            virtualFileName = StringHelper.ToText(data, offset + 1, 26).Trim();
            if (level < 2)
            {
                fileDate = StringHelper.ToText(data, offset + 36, 6);
                fileTime = StringHelper.ToText(data, offset + 42, 6);
            }
            else
            {
                fileDate = StringHelper.ToText(data, offset + 30, 8);
                fileTime = StringHelper.ToText(data, offset + 38, 10);
            }
            userData = StringHelper.ToText(data, offset + 48, 8).Trim();
            destination = StringHelper.ToText(data, offset + 56, 25).Trim();
            originator = StringHelper.ToText(data, offset + 81, 25).Trim();
            fileFormat = StringHelper.ToText(data, offset + 106, 1);
            // int.Parse throws on a non-numeric field, and nothing here catches it.
            maxRecordSize = int.Parse(StringHelper.ToText(data, offset + 107, 5));
            // Only level 3 reads the extended fields; other levels read a seven-digit size and a
            // nine-digit restart position, leaving the security codes as Reset left them.
            if (level == 3)
            {
                fileSize = int.Parse(StringHelper.ToText(data, offset + 112, 13));
                originalFileSize = int.Parse(StringHelper.ToText(data, offset + 125, 13));
                restartPosition = int.Parse(StringHelper.ToText(data, offset + 138, 17));
                securityLevel = int.Parse(StringHelper.ToText(data, offset + 155, 2));
                digestCode = int.Parse(StringHelper.ToText(data, offset + 157, 2));
                compressionAlgorithm = int.Parse(StringHelper.ToText(data, offset + 159, 1));
                envelopingFormat = int.Parse(StringHelper.ToText(data, offset + 160, 1));
                signedEerpRequest = StringHelper.ToText(data, offset + 161, 1);
                int descriptionLength = int.Parse(StringHelper.ToText(data, offset + 162, 3));
                // Checks that the description lies inside the array before reading it, arranged so
                // that the bound cannot overflow past data.Length.
                if (descriptionLength < 0 || offset + 165 < 0 || offset + 165 > data.Length - descriptionLength)
                {
                    throw new PgpException(0, "Packet too short.");
                }
                description = (descriptionLength > 0) ? StringHelper.kj(data, offset + 165, descriptionLength) : "";
            }
            else
            {
                fileSize = int.Parse(StringHelper.ToText(data, offset + 112, 7));
                restartPosition = int.Parse(StringHelper.ToText(data, offset + 119, 9));
            }
        }

        /// <summary>
        /// Mirrors ReadFromBytes field by field; WriteFixedString pads with spaces and throws when
        /// a value is wider than its field, so an oversize value fails here instead of being cut.
        /// </summary>
        public void WriteTo(PacketBuffer buffer, int level)
        {
            buffer.WriteString("H");
            buffer.WriteFixedString(virtualFileName, 26, "Virtual Filename");
            if (level >= 2)
            {
                buffer.WriteFixedString("", 3, "Reserved");
                buffer.WriteFixedString(fileDate, 8, "Viatual File Date");
                buffer.WriteFixedString(fileTime, 10, "Viatual File Time");
            }
            else
            {
                buffer.WriteFixedString("", 9, "Reserved");
                buffer.WriteFixedString(fileDate, 6, "Viatual File Date");
                buffer.WriteFixedString(fileTime, 6, "Viatual File Time");
            }
            buffer.WriteFixedString(userData, 8, "User Data");
            buffer.WriteFixedString(destination, 25, "Destination");
            buffer.WriteFixedString(originator, 25, "Originator");
            buffer.WriteFixedString(fileFormat, 1, "File Format");
            buffer.WriteFixedNumber(maxRecordSize, 5, "Maximum Record Size");
            // Any level of 3 or more writes the extended fields, while ReadFromBytes reads them
            // only at exactly 3.
            if (level >= 3)
            {
                buffer.WriteFixedNumber(fileSize, 13, "File Size, 1K blocks");
                buffer.WriteFixedNumber(originalFileSize, 13, "Original File Size, 1K blocks");
                buffer.WriteFixedNumber(restartPosition, 17, "Restart Position");
                buffer.WriteFixedNumber(securityLevel, 2, "Security Level");
                buffer.WriteFixedNumber(digestCode, 2, "Cipher Suite Selection");
                buffer.WriteFixedNumber(compressionAlgorithm, 1, "File compression algorithm");
                buffer.WriteFixedNumber(envelopingFormat, 1, "File enveloping format.");
                buffer.WriteFixedString(signedEerpRequest, 1, "Signed EERP request.");
                // The length prefix counts encoded bytes, not characters, and must fit in three
                // digits, so a description above 999 bytes throws.
                byte[] descriptionBytes = StringHelper.ToByteArray(description);
                buffer.WriteFixedNumber(descriptionBytes.Length, 3, "Virtual File Description Length");
                buffer.WriteBytes(descriptionBytes);
            }
            else
            {
                buffer.WriteFixedNumber(fileSize, 7, "File Size, 1K blocks");
                buffer.WriteFixedNumber(restartPosition, 9, "Restart Position");
            }
        }
    }
}
