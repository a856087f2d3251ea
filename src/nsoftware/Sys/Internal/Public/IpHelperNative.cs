/*
 * Binds the IP Helper ICMP echo functions for IPv4 and IPv6 and wraps them behind
 * platform-dispatching methods. Every native function is imported twice, as NT and CE variants
 * that name the same library and entry point. Each wrapper picks a variant by reading
 * Environment.OSVersion.Platform on every call. Win32NT and WinCE are the only platforms accepted;
 * any other throws SystemException naming the OS version. Callers create a handle with
 * IcmpCreateFile or Icmp6CreateFile, send echoes through it into a reply buffer they allocate, and
 * release it with IcmpCloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
  // IPHLPDLL.dll P/Invokes
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class IpHelperNative {
    /// <summary>
    /// No extension is given; on Windows, DllImport appends .dll when it resolves the library, so
    /// both variants load iphlpapi.dll.
    /// </summary>
    private const string IPHLPAPI = "iphlpapi";

    // IcmpCreateFile
    [DllImport(IPHLPAPI, EntryPoint="IcmpCreateFile")]
    public static extern IntPtr IcmpCreateFileNT();

    /// <summary>
    /// Same library and entry point as the NT import, so on either platform the call reaches the
    /// same native function; only the managed name differs.
    /// </summary>
    [DllImport(IPHLPAPI, EntryPoint="IcmpCreateFile")]
    public static extern IntPtr IcmpCreateFileCE();

    // IcmpCloseHandle
    [DllImport(IPHLPAPI, EntryPoint="IcmpCloseHandle")]
    public static extern bool IcmpCloseHandleNT(IntPtr handle);

    /// <summary>
    /// The bool return uses default marshalling as a 4-byte Win32 BOOL, so false means the handle
    /// could not be closed.
    /// </summary>
    [DllImport(IPHLPAPI, EntryPoint="IcmpCloseHandle")]
    public static extern bool IcmpCloseHandleCE(IntPtr handle);

    // IcmpSendEcho
    [DllImport(IPHLPAPI, EntryPoint="IcmpSendEcho")]
    public static extern int IcmpSendEchoNT(
      IntPtr handle,
      int destAddress, //IPAddr
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3)]
      byte[] requestData,
      short requestSize,
      ref ip_option_information options, //ip_option_information *
      IntPtr /*VOID * */ replyBuffer,
      int replySize, //DWORD
      int timeout );

    /// <summary>
    /// SizeParamIndex=3 counts from zero over handle, destAddress and requestData, so it names
    /// requestSize. destAddress is an IPv4 address packed into 32 bits. The reply buffer is raw
    /// memory that the caller must allocate with at least replySize bytes and parse afterwards; the
    /// int result is the count of replies written there.
    /// </summary>
    [DllImport(IPHLPAPI, EntryPoint="IcmpSendEcho")]
    public static extern int IcmpSendEchoCE(
      IntPtr handle,
      int destAddress, //IPAddr
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3)]
      byte[] requestData,
      short requestSize,
      ref ip_option_information options, //ip_option_information *
      IntPtr /*VOID * */ replyBuffer,
      int replySize, //DWORD
      int timeout );

    // Icmp6CreateFile
    [DllImport(IPHLPAPI, EntryPoint="Icmp6CreateFile")]
    public static extern IntPtr Icmp6CreateFileNT();

    /// <summary>
    /// IPv6 echoes need a handle from this function rather than from IcmpCreateFile;
    /// IcmpCloseHandle still releases it.
    /// </summary>
    [DllImport(IPHLPAPI, EntryPoint="Icmp6CreateFile")]
    public static extern IntPtr Icmp6CreateFileCE();

    // Icmp6SendEcho2
    [DllImport(IPHLPAPI, EntryPoint="Icmp6SendEcho2")]
    public static extern int Icmp6SendEcho2NT(
      IntPtr handle,
      IntPtr evt,
      IntPtr apcRoutine,
      IntPtr apcContext,
      ref sockaddr_in6 sourceAddress,
      ref sockaddr_in6 destinationAddress,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex= 7)]
      byte[] requestData,
      short requestSize,
      ref ip_option_information options,
      IntPtr replyBuffer,
      int replySize,
      int timeout );

    /// <summary>
    /// Source and destination are passed by ref as sockaddr_in6 structures. When evt and apcRoutine
    /// are IntPtr.Zero, the native call runs synchronously and returns only after replies arrive or
    /// the timeout expires.
    /// </summary>
    [DllImport(IPHLPAPI, EntryPoint="Icmp6SendEcho2")]
    public static extern int Icmp6SendEcho2CE(
      IntPtr handle,
      IntPtr evt,
      IntPtr apcRoutine,
      IntPtr apcContext,
      ref sockaddr_in6 sourceAddress,
      ref sockaddr_in6 destinationAddress,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex= 7)]
      byte[] requestData,
      short requestSize,
      ref ip_option_information options,
      IntPtr replyBuffer,
      int replySize,
      int timeout );

    // the Wrappers
    public static IntPtr IcmpCreateFile() {
      // Win32NT and WinCE reach the same native function; any other platform, such as
      // Win32Windows, falls through to the exception.
      switch( System.Environment.OSVersion.Platform ) {
        case PlatformID.Win32NT:
          return IpHelperNative.IcmpCreateFileNT();
        case PlatformID.WinCE:
          return IpHelperNative.IcmpCreateFileCE();
        default:
          // The message includes the full OSVersion string, so a log shows which platform was
          // rejected.
          throw new SystemException(String.Format("IcmpCreateFile not supported on current operating system ({0}).", System.Environment.OSVersion.ToString()));
      }
    }

    /// <summary>
    /// Returns the native result unchanged. Handles from either IcmpCreateFile or Icmp6CreateFile
    /// are closed here, and each handle should be closed exactly once.
    /// </summary>
    public static bool IcmpCloseHandle( IntPtr handle ) {
      switch( System.Environment.OSVersion.Platform ) {
        case PlatformID.Win32NT:
          return IpHelperNative.IcmpCloseHandleNT( handle );
        case PlatformID.WinCE:
          return IpHelperNative.IcmpCloseHandleCE( handle );
        default:
          throw new SystemException(String.Format("IcmpCloseHandle not supported on current operating system ({0}).", System.Environment.OSVersion.ToString()));
      }
    }

    /// <summary>
    /// Forwards every argument unchanged. options is passed by ref, so any change the native call
    /// makes to it is visible to the caller afterwards.
    /// </summary>
    public static int IcmpSendEcho(
      IntPtr handle,
      int destAddress,
      byte[] requestData,
      short requestSize,
      ref ip_option_information options,
      IntPtr replyBuffer,
      int replySize,
      int timeout ) {

      // The platform is read again on each call rather than cached, following the same dispatch as
      // the other wrappers.
      switch( System.Environment.OSVersion.Platform ) {
        case PlatformID.Win32NT:
          return IpHelperNative.IcmpSendEchoNT(
            handle,
            destAddress,
            requestData,
            requestSize,
            ref options,
            replyBuffer,
            replySize,
            timeout );
        case PlatformID.WinCE:
          return IpHelperNative.IcmpSendEchoCE(
            handle,
            destAddress,
            requestData,
            requestSize,
            ref options,
            replyBuffer,
            replySize,
            timeout );          
        default:
          throw new SystemException(String.Format("IcmpSendEcho not supported on current operating system ({0}).", System.Environment.OSVersion.ToString()));
      }
    }

    /// <summary>
    /// Uses the same dispatch as IcmpCreateFile; the returned handle is used only with
    /// Icmp6SendEcho2.
    /// </summary>
    public static IntPtr Icmp6CreateFile() {
      switch( System.Environment.OSVersion.Platform ) {
        case PlatformID.Win32NT:
          return IpHelperNative.Icmp6CreateFileNT();
        case PlatformID.WinCE:
          return IpHelperNative.Icmp6CreateFileCE();
        default:
          throw new SystemException(String.Format("Icmp6CreateFile not supported on current operating system ({0}).", System.Environment.OSVersion.ToString()));
      }
    }

    /// <summary>
    /// For the array size, SizeParamIndex=7 refers to requestSize in the native signature. It
    /// counts from zero over handle, evt, apcRoutine, apcContext, sourceAddress,
    /// destinationAddress and requestData.
    /// </summary>
    public static int Icmp6SendEcho2(
      IntPtr handle,
      IntPtr evt,
      IntPtr apcRoutine,
      IntPtr apcContext,
      ref sockaddr_in6 sourceAddress,
      ref sockaddr_in6 destinationAddress,
      byte[] requestData,
      short requestSize,
      ref ip_option_information options,
      IntPtr replyBuffer,
      int replySize,
      int timeout ) {

      // Both sockaddr_in6 arguments and options are forwarded by ref, so the native call and the
      // caller share the same structures.
      switch( System.Environment.OSVersion.Platform ) {
        case PlatformID.Win32NT:
          return IpHelperNative.Icmp6SendEcho2NT(
            handle,
            evt,
            apcRoutine,
            apcContext,
            ref sourceAddress,
            ref destinationAddress,
            requestData,
            requestSize,
            ref options,
            replyBuffer,
            replySize,
            timeout );
        case PlatformID.WinCE:
          return IpHelperNative.Icmp6SendEcho2CE(
            handle,
            evt,
            apcRoutine,
            apcContext,
            ref sourceAddress,
            ref destinationAddress,
            requestData,
            requestSize,
            ref options,
            replyBuffer,
            replySize,
            timeout );          
        default:
          throw new SystemException(String.Format("Icmp6SendEcho2 not supported on current operating system ({0}).", System.Environment.OSVersion.ToString()));
      }
    }
  }

}
