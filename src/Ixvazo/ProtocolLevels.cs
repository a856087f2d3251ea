/*
 * Names the protocol version numbers one through six that the other classes compare against.
 */
namespace Ixvazo
{
	internal sealed class ProtocolLevels
	{
		public const int VersionSix = 6;
		public const int VersionFive = 5;
		public const int VersionFour = 4;
		public const int VersionThree = 3;
		public const int VersionTwo = 2;
		public const int VersionOne = 1;
	}
}
