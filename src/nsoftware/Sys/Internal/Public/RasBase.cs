/*
 * Base for RAS struct layouts, passing true and a flag that is set only on Win32Windows to
 * StructBase. The RAS length limits are byte counts, formed by multiplying a character count by
 * CHAR_WIDTH, so each buffer size follows the character width in use.
 */
namespace nsoftware.Sys.Internal.Public
{
	using System;

	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal class RasBase : StructBase
	{
		/// <summary>
		/// The second argument is true only when osPlatform is Win32Windows; it is false on NT and
		/// CE.
		/// </summary>
		internal RasBase() : base(true, StructBase.osPlatform == PlatformID.Win32Windows)
		{
		}

		// RAS constants
		protected static int RAS_MaxDeviceType = 16 * CHAR_WIDTH;
		protected static int RAS_MaxPhoneNumber = 128 * CHAR_WIDTH;
		protected static int RAS_MaxIpAddress = 15 * CHAR_WIDTH;
		protected static int RAS_MaxIpxAddress = 21 * CHAR_WIDTH;
		protected static int RAS_MaxEntryName = 256 * CHAR_WIDTH;
		protected static int RAS_MaxDeviceName = 128 * CHAR_WIDTH;
		protected static int RAS_MaxCallbackNumber = 128 * CHAR_WIDTH;
		protected static int RAS_MaxAreaCode = 10 * CHAR_WIDTH;
		protected static int RAS_MaxPadType = 32 * CHAR_WIDTH;
		protected static int RAS_MaxPath = 260 * CHAR_WIDTH;
		protected static int RAS_MaxX25Address = 200 * CHAR_WIDTH;
		protected static int RAS_MaxFacilities = 200 * CHAR_WIDTH;
		protected static int RAS_MaxUserData = 200 * CHAR_WIDTH;
		protected static int RAS_MaxReplyMessage = 1024 * CHAR_WIDTH;
		protected static int RAS_MaxDnsSuffix = 256 * CHAR_WIDTH;
		protected static int UNLEN = 256 * CHAR_WIDTH;
		protected static int PWLEN = 256 * CHAR_WIDTH;
		protected static int DNLEN = 15 * CHAR_WIDTH;
		/// <summary>
		/// TERM is one character's width, which leaves room for a terminating null after a maximum
		/// length: RAS_MaxEntryName + TERM spans 257 characters.
		/// </summary>
		protected static int TERM = CHAR_WIDTH;

	}

}  // namespace
