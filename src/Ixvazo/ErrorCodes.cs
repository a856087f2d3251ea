using System;

namespace Ixvazo
{
	/// <summary>
	/// Error codes; the shiftable ones move up by Offset while the offset mode is on.
	/// </summary>
	internal sealed class ErrorCodes
	{
		public const int Offset = 10000;
		public static int ErrorCode143 = 143;
		public static int ErrorCode191 = 191;
		public static int ErrorCode192 = 192;
		public static int ErrorCode193 = 193;
		public static int ErrorCode194 = 194;
		public static int ErrorCode195 = 195;
		public static int ErrorCode196 = 196;
		public static int ErrorCode197 = 197;
		public static int ErrorCode198 = 198;
		public static int ErrorCode199 = 199;
		public static int ErrorCode201 = 201;
		public static int ErrorCode202 = 202;
		public static int ErrorCode202Alt = 202;
		public static int ErrorCode203 = 203;
		public static int ErrorCode204 = 204;
		public static int ErrorCode220 = 220;
		public static int ErrorCode221 = 221;
		public static int ErrorCode222 = 222;
		public static int ErrorCode223 = 223;
		public static int ErrorCode228 = 228;
		public static int ErrorCode432 = 432;
		public static int ErrorCode501 = 501;
		public static int ErrorCode614 = 614;

		public static bool offsetApplied = false;

		public const int ErrorCode10273 = 10273;
		public const int ErrorCode10274 = 10274;
		public const int ErrorCode10275 = 10275;
		public const int ErrorCode10276 = 10276;
		public const int ErrorCode10283 = 10283;
		public const int ErrorCode10284 = 10284;
		public const int ErrorCode10279 = 10279;
		public const int ErrorCode10280 = 10280;
		public const int ErrorCode10281 = 10281;
		public const int ErrorCode10280Alt = 10280;
		public const int ErrorCode10281Alt = 10281;
		public const int ErrorCode10282 = 10282;
		public const int ErrorCode10282Alt = 10282;
		public const int ErrorCode10285 = 10285;
		public const int ErrorCode10286 = 10286;
		public const int ErrorCode10287 = 10287;
		public const int ErrorCode10288 = 10288;
		public const int ErrorCode10289 = 10289;

		/// <summary>
		/// Whether the offset mode is on.
		/// </summary>
		public static bool IsOffsetApplied()
		{
			return offsetApplied;
		}

		/// <summary>
		/// Turns the offset mode on or off, shifting every shiftable code by Offset.
		/// </summary>
		public static void SetOffsetApplied(bool value)
		{
			// Repeating the current setting returns early, so the codes are never shifted twice.
			if (value == offsetApplied)
			{
				return;
			}
			// The flag is updated before the shift, so IsOffsetApplied reports the new mode even while
			// the codes are being changed.
			offsetApplied = value;
			// Turning the flag on adds Offset to every code, e.g. 143 becomes 10143. Turning it off
			// subtracts Offset, restoring 143.
			if (offsetApplied)
			{
				ErrorCode143 += Offset;
				ErrorCode191 += Offset;
				ErrorCode192 += Offset;
				ErrorCode193 += Offset;
				ErrorCode194 += Offset;
				ErrorCode195 += Offset;
				ErrorCode196 += Offset;
				ErrorCode197 += Offset;
				ErrorCode198 += Offset;
				ErrorCode199 += Offset;
				ErrorCode201 += Offset;
				ErrorCode202 += Offset;
				ErrorCode202Alt += Offset;
				ErrorCode203 += Offset;
				ErrorCode204 += Offset;
				ErrorCode220 += Offset;
				ErrorCode221 += Offset;
				ErrorCode222 += Offset;
				ErrorCode223 += Offset;
				ErrorCode228 += Offset;
				ErrorCode432 += Offset;
				ErrorCode501 += Offset;
				ErrorCode614 += Offset;
			}
			else
			{
				ErrorCode143 -= Offset;
				ErrorCode191 -= Offset;
				ErrorCode192 -= Offset;
				ErrorCode193 -= Offset;
				ErrorCode194 -= Offset;
				ErrorCode195 -= Offset;
				ErrorCode196 -= Offset;
				ErrorCode197 -= Offset;
				ErrorCode198 -= Offset;
				ErrorCode199 -= Offset;
				ErrorCode201 -= Offset;
				ErrorCode202 -= Offset;
				ErrorCode202Alt -= Offset;
				ErrorCode203 -= Offset;
				ErrorCode204 -= Offset;
				ErrorCode220 -= Offset;
				ErrorCode221 -= Offset;
				ErrorCode222 -= Offset;
				ErrorCode223 -= Offset;
				ErrorCode228 -= Offset;
				ErrorCode432 -= Offset;
				ErrorCode501 -= Offset;
				ErrorCode614 -= Offset;
			}
		}
	}
}
