/*
 * Calls macOS CoreFoundation, Security and CFNetwork functions through P/Invoke to evaluate
 * certificate chains and to look up the system proxy for a URL. The static constructor probes
 * CoreFoundation with dlopen and caches the address of kCFTypeArrayCallBacks, which CreateCFArray
 * passes to CFArrayCreate. VerifyCertificateChain turns each DER byte array into a SecCertificate
 * via CreateCFData, gathers them with CreateCFArray, builds an SSL policy with CreateSecPolicy and
 * evaluates a SecTrust. GetSystemProxy resolves the proxy host and port through CFNetwork and
 * loads its dictionary keys on first use. Objects made under the Create or Copy rule are released
 * in finally blocks through SafeRelease.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
    internal sealed class DarwinNative
    {
        private const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

        private const string SecurityLibrary = "/System/Library/Frameworks/Security.framework/Security";

        private const string SystemLibrary = "/usr/lib/libSystem.dylib";

        private const string FoundationLibrary = "/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation";

        /// <summary>
        /// Set only by the static constructor; true once dlopen has returned a handle for
        /// CoreFoundation.
        /// </summary>
        private static readonly bool cfAvailable = false;

        /// <summary>
        /// Address of the kCFTypeArrayCallBacks structure, which makes arrays built by
        /// CreateCFArray retain and release their elements; stays zero if the probe failed.
        /// </summary>
        private static readonly IntPtr arrayCallBacks = IntPtr.Zero;

        /// <summary>
        /// These hold the addresses of the exported CFString key constants, not the strings
        /// themselves. GetSystemProxy fills them on first use and reads them through
        /// Marshal.ReadIntPtr. They are static, so every caller shares them.
        /// </summary>
        private static IntPtr proxyPortNumberKey = IntPtr.Zero;
        private static IntPtr proxyHostNameKey = IntPtr.Zero;
        private static IntPtr proxyTypeKey = IntPtr.Zero;

        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlclose")]
        public static extern int DlClose(IntPtr p0);

        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlopen")]
        public static extern IntPtr DlOpen(string p0, int p1);

        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlsym")]
        public static extern IntPtr DlSym(IntPtr p0, string p1);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataCreate")]
        internal static extern IntPtr CFDataCreate(IntPtr p0, IntPtr p1, IntPtr p2);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        internal static extern void CFRelease(IntPtr p0);

        [DllImport("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecCertificateCreateWithData")]
        private static extern IntPtr SecCertificateCreateWithData(IntPtr p0, IntPtr p1);
        
        [DllImport("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecPolicyCreateSSL")]
        private static extern IntPtr SecPolicyCreateSSL(bool p0, IntPtr p1);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringCreateWithCharacters", CharSet = CharSet.Unicode)]
        private static extern IntPtr CFStringCreateWithCharacters(IntPtr p0, string p1, int p2);

        [DllImport("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustCreateWithCertificates")]
        private static extern ErrorCode SecTrustCreateWithCertificates(IntPtr p0, IntPtr p1, out IntPtr p2);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayCreate")]
        private static extern IntPtr CFArrayCreate(IntPtr p0, IntPtr p1, int p2, IntPtr p3);

        [DllImport("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecTrustEvaluate")]
        private static extern ErrorCode SecTrustEvaluate(IntPtr p0, out SessionState p1);

        [DllImport("/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation", EntryPoint = "CFURLCreateWithBytes")]
        private static extern IntPtr CFURLCreateWithBytes(IntPtr p0, string p1, int p2, int p3, IntPtr p4);

        [DllImport("/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation", EntryPoint = "CFNetworkCopySystemProxySettings")]
        private static extern IntPtr CFNetworkCopySystemProxySettings();

        [DllImport("/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation", EntryPoint = "CFNetworkCopyProxiesForURL")]
        private static extern IntPtr CFNetworkCopyProxiesForURL(IntPtr p0, IntPtr p1);

        [DllImport("/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation", EntryPoint = "CFArrayGetValueAtIndex")]
        private static extern IntPtr CFArrayGetValueAtIndex(IntPtr p0, int p1);

        [DllImport("/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation", EntryPoint = "CFDictionaryGetValue")]
        private static extern IntPtr CFDictionaryGetValue(IntPtr p0, IntPtr p1);

        [DllImport("/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation", EntryPoint = "CFNumberGetValue")]
        private static extern bool CFNumberGetValue(IntPtr p0, int p1, out int p2);

        [DllImport("/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation", EntryPoint = "CFStringGetLength")]
        private static extern int CFStringGetLength(IntPtr p0);

        [DllImport("/System/Library/Frameworks/Foundation.framework/Versions/C/Foundation", EntryPoint = "CFStringGetCString")]
        private static extern bool CFStringGetCString(IntPtr p0, IntPtr p1, int p2, int p3);
        
        static DarwinNative()
        {
            // Any failure, such as the library not loading on another platform, is swallowed and
            // leaves cfAvailable false and arrayCallBacks zero.
            try
            {
                IntPtr intPtr = DlOpen("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", 0);
                if (intPtr != IntPtr.Zero)
                {
                    try
                    {
                        cfAvailable = true;
                        arrayCallBacks = DlSym(intPtr, "kCFTypeArrayCallBacks");
                    }
                    finally
                    {
                        DlClose(intPtr);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// b and c go to SecPolicyCreateSSL as its server flag and host name (c may be null). e
        /// holds DER certificates, and the first one is the certificate evaluated. Returns the
        /// SecTrustEvaluate result as a raw int, so the caller must still check it for a trusted
        /// outcome. API failures and unreadable certificates throw instead.
        /// </summary>
        internal static int VerifyCertificateChain(bool b, string c, params byte[][] e)
        {
            if (e == null)
            {
                throw new NSSystemException("Certificates should not be null.");
            }
            IntPtr[] certificateData = new IntPtr[e.Length];
            IntPtr intPtr = IntPtr.Zero;
            IntPtr intPtr2 = IntPtr.Zero;
            IntPtr intPtr3 = IntPtr.Zero;
            try
            {
                ErrorCode errorCode;
                SessionState sessionState;
                // Entries after a failed index stay zero, and SafeRelease skips zeros, so the
                // finally block can walk the whole array whichever index failed. With three
                // certificates and a bad second one, the first is released and the exception names
                // index 1.
                for (int i = 0; i < e.Length; i++)
                {
                    certificateData[i] = CreateCFData(e[i]);
                    if (certificateData[i] == IntPtr.Zero)
                    {
                        throw new NSSystemException("Create certificate failed at index " + i.ToString() + ".");
                    }
                }
                // With the type callbacks the array retains each certificate, so releasing both
                // the array and the individual certificates in finally keeps the counts balanced.
                intPtr = CreateCFArray(certificateData);
                intPtr2 = CreateSecPolicy(b, c);
                errorCode = SecTrustCreateWithCertificates(intPtr, intPtr2, out intPtr3);
                // A success code that comes back with no trust object is treated as a failure too.
                if (errorCode != ErrorCode.Success || intPtr3 == IntPtr.Zero)
                {
                    throw new NSSystemException("Create SecTrust with certificates failed: " + errorCode.ToString() + ".");
                }
                errorCode = SecTrustEvaluate(intPtr3, out sessionState);
                if (errorCode != ErrorCode.Success)
                {
                    throw new NSSystemException("Evaluate trust failed: " + errorCode.ToString() + ".");
                }
                return (int)sessionState;
            }
            finally
            {
                for (int j = 0; j < e.Length; j++)
                {
                    SafeRelease(certificateData[j]);
                }

                SafeRelease(intPtr);
                SafeRelease(intPtr2);
                SafeRelease(intPtr3);
            }
        }

        internal static unsafe IntPtr CreateCFArray(params IntPtr[] b)
        {
            if (b == null)
            {
                throw new NSSystemException("Items should not be null.");
            }
            // The managed array is pinned only for the call; CFArrayCreate copies the pointer
            // values, so b is not needed afterwards. An empty b gives a null pointer with a count
            // of zero.
            fixed (IntPtr* ptr = b)
            {
                return CFArrayCreate(IntPtr.Zero, (IntPtr)ptr, b.Length, DarwinNative.arrayCallBacks);
            }
        }

        internal static bool IsCfAvailable()
        {
            return DarwinNative.cfAvailable;
        }

        /// <summary>
        /// Returns a SecCertificate, not the CFData. The bytes are wrapped in a temporary CFData, a
        /// certificate is created from it, and the CFData is released in finally under the Create
        /// rule. Zero comes back for a null array, a failed CFDataCreate or bytes that
        /// SecCertificateCreateWithData rejects. The caller owns any other result and must
        /// CFRelease it.
        /// </summary>
        internal static unsafe IntPtr CreateCFData(byte[] b)
        {
            if (b == null)
            {
                return IntPtr.Zero;
            }
            IntPtr result = IntPtr.Zero;
            try
            {
                fixed (void* ptr = b)
                {
                    result = CFDataCreate(IntPtr.Zero, (IntPtr)ptr, new IntPtr(b.Length));
                }
                return (!(result == IntPtr.Zero)) ? DarwinNative.SecCertificateCreateWithData(IntPtr.Zero, result) : IntPtr.Zero;
            }
            finally
            {
                DarwinNative.SafeRelease(result);
            }
        }

        internal static IntPtr CreateCFString(string b)
        {
            if (b == null)
            {
                throw new NSSystemException("String should not be null.");
            }
            // CharSet.Unicode marshals b as UTF-16, so b.Length is the matching character count;
            // the caller owns the returned CFString.
            return CFStringCreateWithCharacters(IntPtr.Zero, b, b.Length);
        }

        internal static IntPtr CreateSecPolicy(bool b, string c)
        {
            // A null c gives a policy with no host name. The temporary CFString is released
            // whether or not policy creation succeeds, and the caller owns the returned policy.
            IntPtr intPtr = (c != null) ? CreateCFString(c) : IntPtr.Zero;
            IntPtr result;
            try
            {
                result = SecPolicyCreateSSL(b, intPtr);
            }
            finally
            {
                SafeRelease(intPtr);
            }
            return result;
        }
        
        // get proxy information
        internal static void GetSystemProxy(string b, ref string c, ref int e)
        {
            IntPtr intPtr = IntPtr.Zero;
            IntPtr intPtr2 = IntPtr.Zero;
            IntPtr intPtr3 = IntPtr.Zero;
            IntPtr intPtr4 = IntPtr.Zero;
            IntPtr intPtr5 = IntPtr.Zero;
            IntPtr intPtr6 = IntPtr.Zero;
            IntPtr intPtr7 = IntPtr.Zero;
            IntPtr intPtr8 = IntPtr.Zero;
            IntPtr intPtr9 = IntPtr.Zero;
            try
            {
                intPtr = CFURLCreateWithBytes(IntPtr.Zero, b, b.Length, 1536, IntPtr.Zero);
                if (intPtr == IntPtr.Zero)
                {
                    throw new NSSystemException("CFURLCreateWithBytes failed.");
                }
                intPtr2 = CFNetworkCopySystemProxySettings();
                if (intPtr2 == IntPtr.Zero)
                {
                    throw new NSSystemException("CFNetworkCopySystemProxySettings failed.");
                }
                intPtr3 = CFNetworkCopyProxiesForURL(intPtr, intPtr2);
                if (intPtr3 == IntPtr.Zero)
                {
                    throw new NSSystemException("CFNetworkCopyProxiesForURL failed.");
                }
                // Only the first proxy entry is used. This dictionary and the values read from it
                // come from Get calls and are not owned here, so the finally block releases only
                // the URL, the settings and the list.
                intPtr4 = CFArrayGetValueAtIndex(intPtr3, 0);
                if (intPtr4 == IntPtr.Zero)
                {
                    throw new NSSystemException("CFArrayGetValueAtIndex failed.");
                }
                int value;
                // The key addresses are loaded once from CFNetwork and then reused. If a symbol is
                // not found, its lookup below is skipped and the matching value stays zero, which
                // then throws.
                if (proxyPortNumberKey == IntPtr.Zero || proxyHostNameKey == IntPtr.Zero || proxyTypeKey == IntPtr.Zero)
                {
                    IntPtr intPtr10 =
                        DlOpen("/System/Library/Frameworks/CoreServices.framework/Frameworks/CFNetwork.framework/CFNetwork", 0);
                    if (intPtr10 != IntPtr.Zero)
                    {
                        try
                        {
                            proxyPortNumberKey = DlSym(intPtr10, "kCFProxyPortNumberKey");
                            proxyHostNameKey = DlSym(intPtr10, "kCFProxyHostNameKey");
                            proxyTypeKey = DlSym(intPtr10, "kCFProxyTypeKey");
                        }
                        finally
                        {
                            DlClose(intPtr10);
                        }
                    }
                }
                if (proxyPortNumberKey != IntPtr.Zero)
                {
                    // DlSym returned the address of the exported constant, so that address is
                    // dereferenced to get the CFString used as the key.
                    intPtr6 = CFDictionaryGetValue(intPtr4, Marshal.ReadIntPtr(proxyPortNumberKey));
                }
                if (intPtr6 == IntPtr.Zero)
                {
                    throw new NSSystemException("CFDictionaryGetValue get porNumber failed.");
                }
                if (proxyHostNameKey != IntPtr.Zero)
                {
                    intPtr5 = CFDictionaryGetValue(intPtr4, Marshal.ReadIntPtr(proxyHostNameKey));
                }
                if (intPtr5 == IntPtr.Zero)
                {
                    throw new NSSystemException("CFDictionaryGetValue get hostName failed.");
                }
                if (proxyTypeKey != IntPtr.Zero)
                {
                    intPtr7 = CFDictionaryGetValue(intPtr4, Marshal.ReadIntPtr(proxyTypeKey));
                }
                if (intPtr7 == IntPtr.Zero)
                {
                    throw new NSSystemException("CFDictionaryGetValue tet typeName failed.");
                }
                value = 0;
                if (!CFNumberGetValue(intPtr6, 3, out value))
                {
                    throw new NSSystemException("CFNumberGetValue failed.");
                }
                // One byte beyond the string length leaves room for the terminating NUL that
                // CFStringGetCString writes; a 15-character host gets a 16-byte buffer.
                int hostBufferLength = CFStringGetLength(intPtr5) + 1;
                intPtr8 = Marshal.AllocHGlobal(hostBufferLength);
                if (!CFStringGetCString(intPtr5, intPtr8, hostBufferLength, 1536))
                {
                    throw new NSSystemException("CFStringGetCString failed.");
                }
                int typeBufferLength = CFStringGetLength(intPtr7) + 1;
                intPtr9 = Marshal.AllocHGlobal(typeBufferLength);
                if (!CFStringGetCString(intPtr7, intPtr9, typeBufferLength, 1536))
                {
                    throw new NSSystemException("CFStringGetCString failed.");
                }
                string text = Marshal.PtrToStringAuto(intPtr9).ToLower();
                // The lowercased type string is matched by suffix against the lowercased URL's
                // prefix, and a mismatch returns without setting c or e. Because "https" also
                // starts with "http", a type ending in "http" is accepted for an https URL. A type
                // ending in "https" is rejected for a plain http URL. A type ending in none of the
                // three passes straight through.
                if (text.EndsWith("socks", StringComparison.Ordinal) &&
                    !b.ToLower().StartsWith("socks", StringComparison.Ordinal))
                {
                    return;
                }
                if (text.EndsWith("https", StringComparison.Ordinal) &&
                    !b.ToLower().StartsWith("https", StringComparison.Ordinal))
                {
                    return;
                }
                if (text.EndsWith("http", StringComparison.Ordinal) &&
                    !b.ToLower().StartsWith("http", StringComparison.Ordinal))
                {
                    return;
                }
                c = Marshal.PtrToStringAuto(intPtr8);
                e = value;
            }
            finally
            {
                // The unmanaged buffers are freed first, then the owned CF objects. Each release
                // is guarded by a zero check, so a partly built state left by an early throw still
                // unwinds.
                if (intPtr8 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(intPtr8);
                }

                if (intPtr9 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(intPtr9);
                }

                SafeRelease(intPtr);
                SafeRelease(intPtr2);
                SafeRelease(intPtr3);
            }
        }

        /// <summary>
        /// CFRelease on a null reference crashes, so zero is skipped. Exceptions are swallowed so
        /// one failed release cannot stop the rest of a finally block or replace the exception
        /// already in flight.
        /// </summary>
        private static void SafeRelease(IntPtr b)
        {
            if (b != IntPtr.Zero)
            {
                try
                {
                    CFRelease(b);
                }
                catch
                {
                }
            }
        }
    }
}
