/*
 * Numeric SFTP protocol versions 1 to 6, used in version comparisons such as the clamp in
 * SftpServer.
 */
namespace talvoria
{
    internal sealed class SftpVersion
    {

        public const int Version6 = 6;
        public const int Version5 = 5;
        public const int Version4 = 4;
        public const int Version3 = 3;
        public const int Version2 = 2;
        public const int Version1 = 1;

    }

}
