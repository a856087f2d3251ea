/*
 * Named integer codes sorted into ranges: 100 to 106 for states, 111 to 135 for errors, 150 to 156
 * for warnings, and 199, 250, 300 and 301 outside those ranges.
 */
namespace Ixvazo
{

	/// <summary>
	/// Status, error and warning codes.
	/// </summary>
	internal sealed class StatusCodes
	{
		/// <summary>
		/// Each value is a const, so it is copied into the code that uses it, and changing a number
		/// requires rebuilding those callers too.
		/// </summary>
		internal const int StatusReady = 100;
		internal const int StatusBusy = 101;
		internal const int StatusWaiting = 102;
		internal const int StatusRunning = 103;
		internal const int StatusPaused = 104;
		internal const int StatusStopped = 105;
		internal const int StatusFinished = 106;
		/// <summary>
		/// The error range skips 123, so a check that walks every number from 111 to 135 meets one
		/// value with no name.
		/// </summary>
		internal const int ErrorRead = 111;
		internal const int ErrorWrite = 112;
		internal const int ErrorSeek = 113;
		internal const int ErrorOpen = 114;
		internal const int ErrorClose = 115;
		internal const int ErrorTimeout = 116;
		internal const int ErrorCancel = 117;
		internal const int ErrorInvalid = 118;
		internal const int ErrorCorrupt = 119;
		internal const int ErrorFormat = 120;
		internal const int ErrorVersion = 121;
		internal const int ErrorChecksum = 122;
		internal const int ErrorMemory = 124;
		internal const int ErrorLimit = 125;
		internal const int ErrorSize = 126;
		internal const int ErrorEncrypt = 127;
		internal const int ErrorPassword = 128;
		internal const int ErrorAuth = 129;
		internal const int ErrorKey = 130;
		internal const int ErrorDevice = 131;
		internal const int ErrorNetwork = 132;
		internal const int ErrorProtocol = 133;
		internal const int ErrorPermission = 134;
		internal const int ErrorUnsupported = 135;
		internal const int WarnRetry = 150;
		internal const int WarnSkip = 151;
		internal const int WarnPartial = 152;
		internal const int WarnDeprecated = 153;
		internal const int WarnTruncated = 154;
		internal const int WarnDuplicate = 155;
		internal const int WarnIgnored = 156;
		internal const int InfoDefault = 199;
		internal const int InfoMarker = 250;
		internal const int ExtraFirst = 300;
		internal const int ExtraSecond = 301;

		/// <summary>
		/// The class holds only constants, so an instance carries no state.
		/// </summary>
		public StatusCodes()
		{
		}
	}

}
