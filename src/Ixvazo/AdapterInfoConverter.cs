/*
 * Turns native adapter records into AdapterInfo objects by choosing a converter from the record's
 * runtime type. It also maps DadState and operational-status enum values to display names, giving
 * "" for any value outside the listed cases.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo 
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed partial class AdapterInfoConverter
	{
		/// <summary>
		/// LegacyAdapterInfo and AdapterAddresses each go to their own converter. Any other object,
		/// null included, fails both type tests and gets a newly constructed AdapterInfo instead of
		/// an exception.
		/// </summary>
		internal static AdapterInfo GetAdapterInfo(Object o)
		{
			if (o is LegacyAdapterInfo)
				return ConvertLegacy((LegacyAdapterInfo)o);
			if (o is AdapterAddresses)
				return ConvertAddresses((AdapterAddresses)o);
			return new AdapterInfo();
		}
		/// <summary>
		/// An unlisted numeric value cast to DisplayMode falls to the default case and yields "",
		/// not the number.
		/// </summary>
		private static string DadStateName(DisplayMode state)
		{
			switch (state)
			{
				case DisplayMode.Invalid:
					return "Invalid";
				case DisplayMode.Tentative:
					return "Tentative";
				case DisplayMode.Duplicate:
					return "Duplicate";
				case DisplayMode.Deprecated:
					return "Deprecated";
				case DisplayMode.Preferred:
					return "Preferred";
				default:
					return "";
			}
		}
		private static string OperStatusName(AuthMode status)
		{
			switch (status)
			{
				case AuthMode.Up:
					return "Up";
				case AuthMode.Down:
					return "Down";
				case AuthMode.Testing:
					return "Testing";
				case AuthMode.Unknown:
					return "Unknown";
				case AuthMode.Dormant:
					return "Dormant";
				case AuthMode.NotPresent:
					return "NotPresent";
				case AuthMode.LowerLayerDown:
					return "LowerLayerDown";
				default:
					return "";
			}
		}
	}
}
