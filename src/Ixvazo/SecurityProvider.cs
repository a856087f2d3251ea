/*
 * Base for components that share process-wide security settings and keep a per-instance error and
 * disposal state. Static fields hold settings common to every instance, such as whether weak
 * algorithms are allowed and which RNG algorithm is used. ApplyConfig turns "name=value" text into
 * a ConfigProperty, and ApplyConfigProperty either reports or changes one setting. Errors are
 * recorded with SetLastException or SetPendingError and raised later by ThrowPendingErrors under
 * the lock passed to the constructor. Dispose and the finalizer both run the virtual
 * DisposeManaged and then mark the object disposed.
 */
namespace Ixvazo
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;

    internal class SecurityProvider : IDisposable
    {
        /// <summary>
        /// Read by IsPlatformSecurityEnabled and IsLegacyPlatformSecurity; nothing in this class
        /// sets it.
        /// </summary>
        protected static bool PlatformSecurityEnabled = false;
        public const int NoError = 0;
        public const int ConfigurationError = 0xc9;
        public const int ArgumentError = 0xca;
        public const int UnsupportedError = 0x11d;
        public const int ProcessingError = 0x12d;
        public const int StateError = 0x12f;
        public const int CancelledError = 0x130;
        public const int TimeoutError = 0x131;
        public const int ResourceError = 0x132;
        public const int InternalError = 0x2bb;
        public const int FatalError = 700;
        public const int PlatformUnavailableError = 0x2be;
        public const int InvalidArgumentError = 0x1fc;
        public const int UnknownError = -1;
        protected internal const int FlagWide = 0x10000;
        protected internal const int FlagLarge = 0x100000;
        protected internal const int FlagMedium = 0x40000;
        protected internal const int FlagSmall = 0x10000;
        protected internal const int FlagSmallest = 0x4000;
        public static byte[] EmptyBytes = new byte[0];
        /// <summary>
        /// 0x40000, that is 262144.
        /// </summary>
        protected internal const int BufferSize = FlagMedium;
        public static char[] EmptyChars = new char[0];
        public const string EmptyString = "";
        public const int CarriageReturnCode = 13;
        public const int LineFeedCode = 10;
        public const string CarriageReturn = "\r";
        public const string LineFeed = "\n";
        public const string NewLine = "\r\n";
        public const string Colon = ":";
        public const int ModeSingle = 1;
        public const int ModeDouble = 2;
        public const int ModeTriple = 3;
        public const int ModeNone = 0;
        public const int ModeSimple = 1;
        public const int ModeTwoPart = 2;
        public const int ModeFull = 3;
        public const int KindNone = 0;
        public const int KindFirst = 1;
        public const int KindSecond = 2;
        public const int KindThird = 3;
        public const int StageNone = 0;
        public const int StageStart = 0;
        public const int StageMiddle = 1;
        public const int StageEnd = 2;
        public const int StageFinal = 3;
        public const int PaddingNone = 1;
        public const int PaddingOne = 1;
        public const int PaddingTwo = 2;
        public const int PaddingFour = 4;
        public const int MaxBufferSize = 0x40000000;
        public const int SpanOne = 1;
        public const int SpanTwo = 2;
        public static byte[] CarriageReturnBytes;
        public static byte[] LineFeedBytes;
        public static byte[] CrLfBytes;
        public static byte[] DoubleCrLfBytes;
        public static string NewLineString;
        public static byte[] NewLineBytes;
        public static string BackslashString;
        /// <summary>
        /// Static, so a change made through any instance applies to all of them.
        /// </summary>
        public static bool PlatformSecurityApiEnabled;
        public static bool FipsCompliantEnabled = false;

        public static byte[] EmptyBytes2 => EmptyBytes;

        public static bool FipsMode => FipsCompliantEnabled;

        /// <summary>
        /// These three settings are static and shared by every instance; ApplyConfigProperty
        /// reports and changes them.
        /// </summary>
        protected internal static bool WeakAlgorithmsAllowed = true;
        protected internal static bool DefaultSecurityFlag = true;
        protected internal static int RngAlgorithm = 1;
        public bool Enabled;
        /// <summary>
        /// ThrowPendingErrors raises LastError before PendingError; SetLastException keeps only the
        /// first error until it is cleared.
        /// </summary>
        protected internal PgpException LastError;
        protected internal PgpException PendingError;
        protected internal bool IsDisposed;
        protected internal object SyncLock;
        /// <summary>
        /// SetFlagBit sets and clears bit 0; IsReady treats any non-zero value as ready.
        /// </summary>
        protected internal int State;
        /// <summary>
        /// ByteEncoding returns this same object.
        /// </summary>
        protected internal ParseResult Configuration = new ParseResult(false);
        protected internal ParseResult ByteEncoding { get { return Configuration; } }

        static SecurityProvider()
        {
            // Built in the static constructor, which runs before the class is first used.
            CarriageReturnBytes = new byte[] { CarriageReturnCode };
            LineFeedBytes = new byte[] { LineFeedCode };
            CrLfBytes = new byte[] { CarriageReturnCode, LineFeedCode };
            DoubleCrLfBytes = new byte[] { CarriageReturnCode, LineFeedCode, CarriageReturnCode, LineFeedCode };
            // A fixed CR LF, not the system line ending.
            NewLineString = "\r\n";
            NewLineBytes = StringHelper.GetBytes(NewLineString);
            BackslashString = "\\";
        }

        protected internal SecurityProvider(object syncLock)
        {
            // The lock is checked first because ThrowPendingErrors and SetLastException lock on
            // it. Both calls on the next line are virtual, so a derived class's overrides run
            // before that class's constructor body.
            this.SetSyncLock(syncLock);
            this.SetCharsetMode(this.GetCharsetMode());
        }

        ~SecurityProvider()
        {
            try
            {
                // Exceptions from disposal during finalization are swallowed.
                this.Dispose();
            }
            catch
            {
            }
        }

        public virtual void SetEncoding(string encoding)
        {
            this.Configuration.SetCharset(encoding);
        }

        public object GetSyncLock()
        {
            return this.SyncLock;
        }

        public virtual int GetCharsetModeValue()
        {
            return this.Configuration.GetCharsetMode();
        }

        public void Dispose()
        {
            try
            {
                // Passes true on the first call and false on later ones. The finally marks the
                // object disposed and suppresses finalization even if DisposeManaged throws.
                this.DisposeManaged(!this.IsDisposed);
            }
            finally
            {
                this.IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        protected internal virtual int GetCharsetMode()
        {
            // Returns 1 only when the default encoding's code page is 0x3a4, otherwise 0.
            if (StringHelper.GetDefaultEncoding().CodePage == 0x3a4)
            {
                return 1;
            }
            return 0;
        }

        public void SetFlagBit(bool enabled)
        {
            if (enabled)
            {
                this.State |= 1;
            }
            else
            {
                // -2 has every bit set except bit 0, so only that bit is cleared.
                this.State &= -2;
            }
        }

        public static bool IsWindowsPlatform() => 
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public static void SetPlatformSecurityApi(bool enabled)
        {
            // Enabling always throws with code 0x2be, so this method only ever stores false.
            if (enabled)
            {
                throw new PgpException(PlatformUnavailableError, "The 'UsePlatformSecurityAPI' functionality is unavailable in current platform.");
            }
            PlatformSecurityApiEnabled = enabled;
        }

        protected internal void ThrowPendingErrors()
        {
            lock (this.SyncLock)
            {
                // The finally clears the field as the exception leaves, so each error is raised
                // once. When LastError is raised, PendingError stays for a later call, and the
                // lock is released as the exception propagates.
                if (this.LastError != null)
                {
                    try
                    {
                        throw this.LastError;
                    }
                    finally
                    {
                        this.LastError = null;
                    }
                }
                if (this.PendingError != null)
                {
                    try
                    {
                        throw this.PendingError;
                    }
                    finally
                    {
                        this.PendingError = null;
                    }
                }
            }
        }

        public void SetPendingError(PgpException error)
        {
            this.PendingError = error;
        }

        /// <summary>
        /// True when any state bit is set or the platform API is off.
        /// </summary>
        public bool IsReady() => 
            ((this.State != 0) || !PlatformSecurityApiEnabled);

        public virtual bool HasPendingWork() => 
            false;

        public static bool IsPlatformSecurityEnabled() => 
            PlatformSecurityEnabled;

        public virtual int CompareOrdinal(string first, string second) => 
            string.Compare(first, second, StringComparison.Ordinal);

        public void SetState(int state)
        {
            this.State = state;
        }

        protected internal PgpException GetLastError()
        {
            return this.LastError;
        }

        public static bool IsLegacyPlatformSecurity() => 
            (PlatformSecurityEnabled && !IsWindowsPlatform());

        public virtual void SetCharsetMode(int mode)
        {
            this.Configuration.SetCharsetMode(mode);
        }

        public virtual void SetSyncLock(object syncLock)
        {
            if (syncLock == null)
            {
                throw new PgpException(0xca, "Synchronization object cannot be null.");
            }
            this.SyncLock = syncLock;
        }

        public int ParseIntLenient(string text)
        {
            if ((text == null) || (text.Length == 0))
            {
                return 0;
            }
            int start = 0;
            int end = 0;
            // One leading sign is skipped, then digits are scanned up to the first non-digit.
            // Examples: "42abc" gives 42, "+5" gives 5 and "-7x" gives -7. For "abc", "-" or a
            // value too large for int, int.Parse throws and 0 is returned.
            if ('-' == text[0])
            {
                start++;
            }
            else if ('+' == text[0])
            {
                start++;
            }
            for (end = start; end < text.Length; end++)
            {
                if ((text[end] < '0') || (text[end] > '9'))
                {
                    break;
                }
            }
            try
            {
                // A minus sign is put back into the slice by stepping start back; a plus sign
                // stays left out.
                if ('-' == text[0])
                {
                    start--;
                }
                return int.Parse(StringHelper.Substring(text, start, end));
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public int ParseInt(string text) => 
            this.ParseIntLenient(text);

        public virtual void SetDisposeFlag(bool value)
        {
        }

        public virtual void DisposeManaged(bool disposing)
        {
        }

        public virtual void SetLastException(Exception exception)
        {
            lock (this.SyncLock)
            {
                // Null clears the stored error. Otherwise the first error wins and later ones are
                // dropped until it is raised or cleared; exceptions of other types are wrapped in
                // a PgpException.
                if (exception == null)
                {
                    this.LastError = null;
                }
                else if (this.LastError == null)
                {
                    this.LastError = (exception as PgpException) ?? new PgpException(exception);
                }
            }
        }

        /// <summary>
        /// Both strings are lowercased with the invariant culture and then compared ordinally, so
        /// the sign of the result follows character codes.
        /// </summary>
        public virtual int CompareIgnoreCase(string first, string second) => 
            this.CompareOrdinal(first.ToLower(CultureInfo.InvariantCulture), second.ToLower(CultureInfo.InvariantCulture));

        public virtual string GetEncodingName() => 
            this.Configuration.GetCharset();

        /// <summary>
        /// Same slicing rules as ParseIntLenient, but with the range of long.
        /// </summary>
        public long ParseLong(string text)
        {
            if ((text == null) || (text.Length == 0))
            {
                return 0L;
            }
            int start = 0;
            int end = 0;
            if ('-' == text[0])
            {
                start++;
            }
            else if ('+' == text[0])
            {
                start++;
            }
            for (end = start; end < text.Length; end++)
            {
                if ((text[end] < '0') || (text[end] > '9'))
                {
                    break;
                }
            }
            try
            {
                if ('-' == text[0])
                {
                    start--;
                }
                return long.Parse(StringHelper.Substring(text, start, end));
            }
            catch (Exception)
            {
            }
            return 0L;
        }

        public virtual int CompareIgnoreCaseLength(string first, string second, int maxLength)
        {
            // Each string is cut to at most maxLength characters before comparing, so "ABCdef" and
            // "abcxyz" with maxLength 3 compare equal; a shorter string is compared at its full
            // length.
            int length = Math.Min(first.Length, maxLength);
            int otherLength = Math.Min(second.Length, maxLength);
            return this.CompareOrdinal(StringHelper.Substring(first.ToLower(CultureInfo.InvariantCulture), 0, length), StringHelper.Substring(second.ToLower(CultureInfo.InvariantCulture), 0, otherLength));
        }

        public virtual int CompareOrdinalLength(string first, string second, int maxLength)
        {
            int length = Math.Min(first.Length, maxLength);
            int otherLength = Math.Min(second.Length, maxLength);
            return this.CompareOrdinal(StringHelper.Substring(first, 0, length), StringHelper.Substring(second, 0, otherLength));
        }

        public virtual void ReportError(PgpException error)
        {
            // Null is reported as code 0 with "OK"; WriteTokenCode does nothing in this class.
            if (error == null)
            {
                this.WriteTokenCode(0, "OK");
            }
            else
            {
                this.WriteTokenCode(error.GetErrorCode(), error.GetErrorMessage());
            }
        }

        public int GetLength(string text) => 
            text.Length;

        public ParseResult GetConfiguration() => 
            this.Configuration;

        /// <summary>
        /// Each known name works in two ways. Without '=', it returns the current value as text,
        /// such as "True" from bool.ToString. With a value, it changes the setting and returns an
        /// empty string. Names match ignoring case, and unknown names throw code 0xca. Example:
        /// "AllowWeakAlgorithms=no" sets WeakAlgorithmsAllowed to false.
        /// </summary>
        protected internal virtual string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("UsePlatformSecurityAPI"))
            {
                if (property.IsValueless())
                {
                    return PlatformSecurityApiEnabled.ToString();
                }
                SetPlatformSecurityApi(property.GetBooleanValue());
            }
            else if (property.IsNamed("UseInternalSecurityAPI") || property.IsNamed("UseManagedSecurityAPI"))
            {
                if (property.IsValueless())
                {
                    // These names are the inverse of UsePlatformSecurityAPI: a query returns the
                    // negated flag, and setting true stores false.
                    return (!PlatformSecurityApiEnabled).ToString();
                }
                SetPlatformSecurityApi(!property.GetBooleanValue());
            }
            else if (property.IsNamed("UseFIPSCompliantAPI"))
            {
                if (property.IsValueless())
                {
                    return FipsCompliantEnabled.ToString();
                }
                // Stored here and passed to CryptoProvider, so both hold the same mode.
                FipsCompliantEnabled = property.GetBooleanValue();
                CryptoProvider.SetFipsMode(FipsCompliantEnabled);
            }
            else if (property.IsNamed("CryptoProvider"))
            {
                if (property.IsValueless())
                {
                    return CryptoProvider.GetProvider().ProviderName();
                }
                CryptoProvider.SetProvider(property.GetRawValue());
            }
            else if (property.IsNamed("charset") || property.IsNamed("encoding"))
            {
                if (property.IsValueless())
                {
                    return this.GetEncodingName();
                }
                this.SetEncoding(property.GetRawValue());
            }
            else if (property.IsNamed("charsetmode"))
            {
                if (property.IsValueless())
                {
                    return this.GetCharsetModeValue().ToString();
                }
                // GetIntValue accepts yes/no words and "0x" hex, so "charsetmode=yes" sets 1.
                this.SetCharsetMode(property.GetIntValue());
            }
            else if (property.IsNamed("AllowWeakAlgorithms"))
            {
                if (property.IsValueless())
                {
                    return WeakAlgorithmsAllowed.ToString();
                }
                WeakAlgorithmsAllowed = property.GetBooleanValue();
            }
            else if (property.IsNamed(""))
            {
                if (property.IsValueless())
                {
                    return DefaultSecurityFlag.ToString();
                }
                DefaultSecurityFlag = property.GetBooleanValue();
            }
            else if (property.IsNamed("RNGAlgorithm"))
            {
                if (property.IsValueless())
                {
                    return RngAlgorithm.ToString();
                }
                RngAlgorithm = property.GetIntValue();
            }
            else
            {
                throw new PgpException(0xca, "Unknown config property name \"" + property.GetName() + "\".");
            }
            return "";
        }

        public string ApplyConfig(string setting)
        {
            // The property is built without unescaping, so a quoted value only loses its quotes
            // and backslashes stay as written.
            return this.ApplyConfigProperty(new ConfigProperty(setting));
        }

        public virtual void WriteTokenCode(int code, string message)
        {
        }

        public static string BoolToBit(bool value)
        {
            if (!value)
            {
                return "0";
            }
            return "1";
        }

        public static string IntToString(int value)
        {
            return value.ToString();
        }

        public static string PassThrough(string value)
        {
            return value;
        }
    }
}
