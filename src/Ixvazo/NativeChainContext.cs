/*
 * Views a native record of two int32 flags, a pointer to an outside ReadCreatedId block and an
 * embedded one. The constructor fills its own buffer from IpHelperMethods.GetPerAdapterInfo for c.
 * It retries once at the reported size when the first call returns 111 and throws CSystemException
 * on any other nonzero status.
 */
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
    internal sealed class NativeChainContext : ListFileVersions
    {
        internal static int FlagOffset = 0;

        internal static int EnabledOffset = FlagOffset + 4;

        internal static int PrimaryPointerOffset = EnabledOffset + 4;

        internal static int SecondaryBlobOffset = PrimaryPointerOffset + StructBase.PTR_SIZE;

        /// <summary>
        /// With PTR_SIZE of 8 this is 4 + 4 + 8 + 48 = 64 bytes.
        /// </summary>
        internal static int TotalSize = SecondaryBlobOffset + ReadCreatedId.BlockSize;

        protected override int Size => TotalSize;

        internal NativeChainContext(int c)
        {
            int size = TotalSize;
            int i;
            i = IpHelperMethods.GetPerAdapterInfo(c, p, ref size);
            if (i == 111)
            {
                ReAlloc(size);
                i = IpHelperMethods.GetPerAdapterInfo(c, p, ref size);
            }
            if (i != 0)
            {
                throw new CSystemException(i);
            }
        }

        internal bool HasFlag => ReadInt32(NativeChainContext.FlagOffset) != 0;

        internal bool IsEnabled => ReadInt32(NativeChainContext.EnabledOffset) != 0;

        internal ReadCreatedId PrimaryBlob => WrapBlob(ReadIntPtr(NativeChainContext.PrimaryPointerOffset));

        internal ReadCreatedId SecondaryBlob => ReadBlob(NativeChainContext.SecondaryBlobOffset);
    }
}
