/*
 * Defines integer-backed enums of named constants for link kinds, states, log levels, cache modes,
 * size limits and error codes. Most carry EditorBrowsable(Never), which hides them from editor
 * completion lists; SessionState and ErrorCode do not. Many use explicit values with gaps, so a
 * cast from an arbitrary int can give a value with no named member, and Enum.IsDefined tells the
 * two cases apart.
 */
using System.ComponentModel;

namespace Ixvazo
{
	/// <summary>
	/// There is no member with value 0, so default(ResultCode) is an unnamed value. The named
	/// values jump, for example from 9 to 15.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum ResultCode
	{
		Other = 1,
		Ethernet = 6,
		TokenRing = 9,
		Fddi = 15,
		Ppp = 23,
		Loopback = 24,
		Slip = 28
	}

	/// <summary>
	/// Also has no zero member, and its values run from 1 up to 144 with gaps.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum StatusCode
	{
		Other = 1,
		Ethernet = 6,
		TokenRing = 9,
		Ppp = 23,
		Loopback = 24,
		Atm = 37,
		Wireless80211 = 71,
		Tunnel = 131,
		Firewire = 144
	}

	/// <summary>
	/// Several names share a value: 128 appears four times and 256 twice. Enum.ToString on 128 can
	/// therefore return any of those names, and parsing a name back does not tell them apart.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum FlagSet
	{
		DescriptionLength = 128,
		NameLength = 256,
		AddressLength = 8,
		KeyLength = 32,
		HostNameLength = 128,
		DomainNameLength = 128,
		ScopeIdLength = 256,
		DnsSuffixLength = 128
	}

	/// <summary>
	/// Values run 0, 1, 2, then jump to 11 and 13.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum ErrorKind
	{
		None,
		NotPermitted,
		NotFound,
		TryAgain = 11,
		AccessDenied = 13,
		/// <summary>
		/// Has no initializer, so it takes AccessDenied's value plus one: 13 + 1 = 14.
		/// </summary>
		BadAddress
	}

	/// <summary>
	/// None through Verbose run from 0 to 5, then All jumps to 16. A test such as level &gt;=
	/// LogLevel.Verbose is therefore also true for All.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum LogLevel
	{
		None,
		Error,
		Warning,
		Info,
		Debug,
		Verbose,
		All = 16
	}

	/// <summary>
	/// Starts at 1, so Disconnected, Testing and Unknown become 2, 3 and 4, and the default value 0
	/// has no name.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum ConnectionState
	{
		Connected = 1,
		Disconnected,
		Testing,
		Unknown
	}

	/// <summary>
	/// Binary through Error take 2 through 5 implicitly. 6 and 7 are unnamed, and Extended at 14
	/// leaves a further gap.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum MessageKind
	{
		Text = 1,
		Binary,
		Control,
		Status,
		Error,
		Notification = 8,
		Extended = 14
	}

	/// <summary>
	/// Idle is 0, so a freshly defaulted SessionState reads as Idle. The rest follow in order up to
	/// Failed at 7.
	/// </summary>
	internal enum SessionState
	{
		Idle,
		Connecting,
		Connected,
		Authenticating,
		Authenticated,
		Closing,
		Closed,
		Failed
	}

	/// <summary>
	/// Up is 1, and the rest count upward to LowerLayerDown at 7. As with ConnectionState, 0 has no
	/// name.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum AuthMode
	{
		Up = 1,
		Down,
		Testing,
		Unknown,
		Dormant,
		NotPresent,
		LowerLayerDown
	}

	/// <summary>
	/// ReadWrite is 3, which equals Read | Write numerically (1 | 2). Bypass sits apart at 16.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum CacheMode
	{
		None,
		Read,
		Write,
		ReadWrite,
		Refresh,
		Bypass = 16
	}

	/// <summary>
	/// Invalid is 0, so a defaulted DisplayMode reads as Invalid. Preferred is 4.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum DisplayMode
	{
		Invalid,
		Tentative,
		Duplicate,
		Deprecated,
		Preferred
	}

	/// <summary>
	/// Success is the implicit 0, and every other member has an explicit negative value. A check
	/// such as code &lt; 0 therefore separates failures from Success.
	/// </summary>
	internal enum ErrorCode
	{
		Success,
		Unimplemented = -4,
		InvalidParameter = -50,
		AllocationFailed = -108,
		NotAvailable = -25291,
		ReadOnly = -25292,
		AuthFailed = -25293,
		NoSuchKeychain = -25294,
		InvalidKeychain = -25295,
		DuplicateKeychain = -25296,
		DuplicateItem = -25299,
		ItemNotFound = -25300,
		InteractionNotAllowed = -25308,
		DecodeFailed = -26275
	}
}
