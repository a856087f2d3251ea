/*
 * Declares Remote Access Service functions for dialing, hanging up, enumerating connections,
 * devices and phonebook entries, reading status, statistics and credentials, and editing entries.
 * Every function except RasDialDlg is imported twice: an NT variant from rasapi32.dll and a CF
 * variant from coredll.dll. The two variants have identical signatures except RasDial, whose
 * notifier is a Delegate on NT and an IntPtr on CF. No method here chooses between a pair, so
 * callers must pick the variant for their platform. Most structures travel as IntPtr, so callers
 * allocate and fill unmanaged buffers laid out for the native structs.
 */
using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class RasApi
	{
		internal const string RASDLL = "rasapi32.dll";
		internal const string COREDLL = "coredll.dll";

		/// <summary>
		/// With CharSet.Auto and no ExactSpelling, the marshaller looks up the A or W suffixed
		/// export and marshals strings as Unicode on NT. The delegate is marshalled as a function
		/// pointer, so it must stay referenced for as long as RAS may call it. lphRasConn must be
		/// IntPtr.Zero on entry so that RasDial creates a new connection.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasDial", CharSet=CharSet.Auto)]
		internal static extern int RasDialNT(
			IntPtr lpRasDialExtensions,
			string lpszPhonebook,
			IntPtr lpRasDialParams,
			int dwNotifierType,
			Delegate lpvNotifier,
			ref IntPtr lphRasConn
		);

		/// <summary>
		/// The CF variant takes the notifier as a raw IntPtr instead of a delegate.
		/// </summary>
		[DllImport(COREDLL, EntryPoint="RasDial", CharSet=CharSet.Auto)]
		internal static extern int RasDialCF(
			IntPtr lpRasDialExtensions,
			string lpszPhonebook,
			IntPtr lpRasDialParams,
			int dwNotifierType,
			IntPtr lpvNotifier,
			ref IntPtr lphRasConn
		);

		[DllImport(RASDLL, EntryPoint="RasHangUp", CharSet=CharSet.Auto)]
		internal static extern int RasHangUpNT(
			IntPtr hrasconn
		);

		[DllImport(COREDLL, EntryPoint="RasHangUp",CharSet=CharSet.Auto)]
		internal static extern int RasHangUpCF(
			IntPtr hrasconn
		);

		/// <summary>
		/// cBufSize is the buffer length in characters, so it should equal lpszErrorString.Length.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetErrorString", CharSet=CharSet.Auto)]
		internal static extern int RasGetErrorStringNT(
			int uErrorValue,
			char[] lpszErrorString,
			[In] int cBufSize
		);

		[DllImport(COREDLL, EntryPoint="RasGetErrorString", CharSet=CharSet.Auto)]
		internal static extern int RasGetErrorStringCF(
			int uErrorValue,
			char[] lpszErrorString,
			[In] int cBufSize
		);

		/// <summary>
		/// The byte count in lpcb is passed both ways: if the buffer is too small, the call fails
		/// with ERROR_BUFFER_TOO_SMALL and writes the required size back, so callers retry with a
		/// larger buffer.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasEnumConnections", CharSet=CharSet.Auto)]
		internal static extern int RasEnumConnectionsNT(
			IntPtr lprasconn,
			ref int lpcb,
			out int lpcConnections
		);

		[DllImport(COREDLL, EntryPoint="RasEnumConnections", CharSet=CharSet.Auto)]
		internal static extern int RasEnumConnectionsCF(
			IntPtr lprasconn,
			ref int lpcb,
			out int lpcConnections
		);

		[DllImport(RASDLL, EntryPoint="RasEnumDevices", CharSet=CharSet.Auto)]
		internal static extern int RasEnumDevicesNT(
			IntPtr lpRasDevInfo,
			ref int lpcb,
			out int lpcDevices
		);

		[DllImport(COREDLL, EntryPoint="RasEnumDevices", CharSet=CharSet.Auto)]
		internal static extern int RasEnumDevicesCF(
			IntPtr lpRasDevInfo,
			ref int lpcb,
			out int lpcDevices
		);

		[DllImport(RASDLL, EntryPoint="RasGetConnectStatus", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectStatusNT(
			IntPtr hrasconn,
			IntPtr lpRasConnStatus
		);

		[DllImport(COREDLL, EntryPoint="RasGetConnectStatus", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectStatusCF(
			IntPtr hrasconn,
			IntPtr lpRasConnStatus
		);

		[DllImport(RASDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationNT(
			IntPtr hrasconn,
			IntPtr hEvent,
			int dwFlags
		);

		[DllImport(COREDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationCF(
			IntPtr hrasconn,
			IntPtr hEvent,
			int dwFlags
		);

		/// <summary>
		/// Binds the same entry point as the int overload but lets callers pass RASNOTIFICATION
		/// flags directly.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationNT(
			IntPtr hrasconn,
			IntPtr hEvent,
			RASNOTIFICATION dwFlags
		);

		[DllImport(COREDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationCF(
			IntPtr hrasconn,
			IntPtr hEvent,
			RASNOTIFICATION dwFlags
		);

		[DllImport(RASDLL, EntryPoint="RasGetCredentials", CharSet=CharSet.Auto)]
		internal static extern int RasGetCredentialsNT(
			string lpszPhonebook,
			string lpszEntry,
			IntPtr lpCredentials
		);

		[DllImport(COREDLL, EntryPoint="RasGetCredentials", CharSet=CharSet.Auto)]
		internal static extern int RasGetCredentialsCF(
			string lpszPhonebook,
			string lpszEntry,
			IntPtr lpCredentials
		);

		/// <summary>
		/// Uses the same two-call sizing pattern as the enumerations: lpdwcbAutoDialEntries carries
		/// the byte size in and the required size out.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetAutodialAddress", CharSet=CharSet.Auto)]
		internal static extern int RasGetAutodialAddressNT(
			string lpszAddress,
			int lpdwReserved,
			IntPtr lpAutoDialEntries,
			ref int lpdwcbAutoDialEntries,
			out int lpdwcAutoDialEntries
		);

		[DllImport(COREDLL, EntryPoint="RasGetAutodialAddress", CharSet=CharSet.Auto)]
		internal static extern int RasGetAutodialAddressCF(
			string lpszAddress,
			int lpdwReserved,
			IntPtr lpAutoDialEntries,
			ref int lpdwcbAutoDialEntries,
			out int lpdwcAutoDialEntries
		);

		/// <summary>
		/// lpfPassword uses default bool marshalling as a 4-byte BOOL; the native call sets it to
		/// report whether a password was returned.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryDialParamsNT(
			string lpszPhonebook,
			IntPtr lprasdialparams,
			ref bool lpfPassword
		);

		[DllImport(COREDLL, EntryPoint="RasGetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryDialParamsCF(
			string lpszPhonebook,
			IntPtr lprasdialparams,
			ref bool lpfPassword
		);

		[DllImport(RASDLL, EntryPoint="RasSetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryDialParamsNT(
			string lpszPhoneBook,
			IntPtr lpRasDialParams,
			[In, MarshalAs(UnmanagedType.Bool)] bool fRemovePassword
		);

		[DllImport(COREDLL, EntryPoint="RasSetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryDialParamsCF(
			string lpszPhoneBook,
			IntPtr lpRasDialParams,
			[In, MarshalAs(UnmanagedType.Bool)] bool fRemovePassword
		);

		/// <summary>
		/// The native call expects the size field of the RasStats structure to be set before it
		/// fills the statistics in place.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetConnectionStatistics", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectionStatisticsNT(
			IntPtr hRasConn,
			ref RasStats lpStatistics
		);

		[DllImport(COREDLL, EntryPoint="RasGetConnectionStatistics", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectionStatisticsCF(
			IntPtr hRasConn,
			ref RasStats lpStatistics
		);

		/// <summary>
		/// Follows the same lpcb sizing pattern as RasEnumConnections; lpcEntries receives the
		/// number of entries written.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasEnumEntries", CharSet=CharSet.Auto)]
		internal static extern int RasEnumEntriesNT(
			string reserved,
			string lpszPhonebook,
			IntPtr lprasentryname,
			ref int lpcb,
			out int lpcEntries
		);

		[DllImport(COREDLL, EntryPoint="RasEnumEntries", CharSet=CharSet.Auto)]
		internal static extern int RasEnumEntriesCF(
			string reserved,
			string lpszPhonebook,
			IntPtr lprasentryname,
			ref int lpcb,
			out int lpcEntries
		);

		[DllImport(RASDLL, EntryPoint="RasGetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryPropertiesNT(
			string lpszPhonebook,
			string lpszEntry,
			IntPtr lpRasEntry,
			ref int lpdwEntryInfoSize,
			int lpbDeviceInfo,
			int lpdwDeviceInfoSize
		);

		[DllImport(COREDLL, EntryPoint="RasGetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryPropertiesCF(
			string lpszPhonebook,
			string lpszEntry,
			IntPtr lpRasEntry,
			ref int lpdwEntryInfoSize,
			int lpbDeviceInfo,
			int lpdwDeviceInfoSize
		);

		[DllImport(RASDLL, EntryPoint="RasSetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryPropertiesNT(
			string lpszPhonebook,
			string lpszEntry,
			IntPtr lpRasEntry,
			int dwEntryInfoSize,
			IntPtr lpbDeviceInfo,
			int dwDeviceInfoSize
		);

		[DllImport(COREDLL, EntryPoint="RasSetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryPropertiesCF(
			string lpszPhonebook,
			string lpszEntry,
			IntPtr lpRasEntry,
			int dwEntryInfoSize,
			IntPtr lpbDeviceInfo,
			int dwDeviceInfoSize
		);

		[DllImport(RASDLL, EntryPoint="RasValidateEntryName", CharSet=CharSet.Auto)]
		internal static extern int RasValidateEntryNameNT(
			string lpszPhonebook,
			string lpszEntry
		);

		[DllImport(COREDLL, EntryPoint="RasValidateEntryName", CharSet=CharSet.Auto)]
		internal static extern int RasValidateEntryNameCF(
			string lpszPhonebook,
			string lpszEntry
		);

		[DllImport(RASDLL, EntryPoint="RasDeleteEntry", CharSet=CharSet.Auto)]
		internal static extern int RasDeleteEntryNT(
			string lpszPhonebook,
			string lpszEntry
		);

		[DllImport(COREDLL, EntryPoint="RasDeleteEntry", CharSet=CharSet.Auto)]
		internal static extern int RasDeleteEntryCF(
			string lpszPhonebook,
			string lpszEntry
		);

		/// <summary>
		/// Imported from rasdlg.dll for NT only; this is the one function with no coredll.dll
		/// counterpart.
		/// </summary>
		[DllImport("rasdlg.dll", EntryPoint="RasDialDlg", CharSet=CharSet.Auto)]
		internal static extern int RasDialDlgNT(
			string lpszPhonebook,
			string lpszEntry,
			string lpszPhoneNumber,
			ref MY_RASDIALDLG lpInfo
		);


		/// <summary>
		/// Casting to Delegate throws InvalidCastException for any non-delegate object; null passes
		/// through as a null delegate.
		/// </summary>
		internal static int RasDialHelperNT(
			IntPtr lpRasDialExtensions,
			string lpszPhonebook,
			IntPtr lpRasDialParams,
			int dwNotifierType,
			object lpvNotifier,   // Delegates also work
			ref IntPtr lphRasConn
		)
		{
			return RasDialNT(
				lpRasDialExtensions,
				lpszPhonebook,
				lpRasDialParams,
				dwNotifierType,
				(Delegate)lpvNotifier,
				ref lphRasConn );
		}


		/// <summary>
		/// Unboxing object to IntPtr requires a boxed IntPtr: null throws NullReferenceException,
		/// and any other type throws InvalidCastException.
		/// </summary>
		internal static int RasDialHelperCF(
			IntPtr lpRasDialExtensions,
			string lpszPhonebook,
			IntPtr lpRasDialParams,
			int dwNotifierType,
			object lpvNotifier,
			ref IntPtr lphRasConn
		)
		{
			return RasDialCF(
				lpRasDialExtensions,
				lpszPhonebook,
				lpRasDialParams,
				dwNotifierType,
				(IntPtr)lpvNotifier,
				ref lphRasConn );
		}
	}
}
