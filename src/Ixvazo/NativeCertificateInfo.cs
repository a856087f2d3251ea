/*
 * Views one node of a native linked list, laid out by the static offsets, and reads its fields on
 * demand. The parameterless constructor fills its own buffer through
 * IpHelperMethods.GetAdaptersInfo. If the first attempt returns 111, it grows the buffer once to
 * the size the call reports and retries; any other nonzero status throws CSystemException. The
 * other constructor wraps an existing address without owning it, and NextInfo follows the pointer
 * at offset 0.
 */
using System;
using nsoftware.Sys.Internal.Public;
namespace Ixvazo
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class NativeCertificateInfo : ListFileVersions
    {
        /// <summary>
        /// Each offset builds on the previous one. With PTR_SIZE of 8 and a 48-byte ReadCreatedId
        /// block they come to Version 8, Subject 12, Issuer 272, Serial 404, PublicKey 432,
        /// IssuerBlob 440, NotBefore 688 and a StructSize of 704.
        /// </summary>
        internal static int NextOffset = 0;

        internal static int VersionOffset = NextOffset + StructBase.PTR_SIZE;

        internal static int SubjectOffset = VersionOffset + 4;

        internal static int IssuerOffset = SubjectOffset + 256 + 4;

        internal static int SerialOffset = IssuerOffset + 128 + 4;

        internal static int SerialDataOffset = SerialOffset + 4;

        internal static int KeyUsageOffset = SerialDataOffset + 8;

        internal static int ExtensionCountOffset = KeyUsageOffset + 4;

        internal static int SelfSignedOffset = ExtensionCountOffset + 4;

        internal static int PublicKeyOffset = SelfSignedOffset + StructBase.PTR_SIZE;

        internal static int IssuerBlobOffset = PublicKeyOffset + StructBase.PTR_SIZE;

        internal static int SubjectBlobOffset = IssuerBlobOffset + ReadCreatedId.BlockSize;

        internal static int SerialBlobOffset = SubjectBlobOffset + ReadCreatedId.BlockSize;

        internal static int FlagsOffset = SerialBlobOffset + ReadCreatedId.BlockSize;

        internal static int SignatureBlobOffset = FlagsOffset + StructBase.PTR_SIZE;

        internal static int ValidityBlobOffset = SignatureBlobOffset + ReadCreatedId.BlockSize;

        internal static int NotBeforeOffset = ValidityBlobOffset + ReadCreatedId.BlockSize;

        internal static int NotAfterOffset = NotBeforeOffset + StructBase.PTR_SIZE;

        internal static int StructSize = NotAfterOffset + StructBase.PTR_SIZE;

        internal const long FileTimeEpochTicks = 621355968000000000L;

        protected override int Size => NativeCertificateInfo.StructSize;
		
		internal NativeCertificateInfo()
        {
            int bufferSize = NativeCertificateInfo.StructSize;
            int status = IpHelperMethods.GetAdaptersInfo(p, ref bufferSize);
            if (status == 111)
            {
                ReAlloc(bufferSize);
                status = IpHelperMethods.GetAdaptersInfo(p, ref bufferSize);
            }
            if (status != 0)
            {
                throw new CSystemException(status);
            }
        }

        internal NativeCertificateInfo(bool c, IntPtr f)
            : base(false, f)
        {
        }

        internal NativeCertificateInfo NextInfo => WrapCertificateInfo(ReadIntPtr(NativeCertificateInfo.NextOffset));

        internal int Version => ReadInt32(NativeCertificateInfo.VersionOffset);

        /// <summary>
        /// The subject read spans 260 bytes and the issuer read 132, since each bound runs to the
        /// next field's offset.
        /// </summary>
        internal string SubjectName => ReadCString(NativeCertificateInfo.SubjectOffset, NativeCertificateInfo.IssuerOffset - NativeCertificateInfo.SubjectOffset);

        internal string IssuerName => ReadCString(NativeCertificateInfo.IssuerOffset, NativeCertificateInfo.SerialOffset - NativeCertificateInfo.IssuerOffset);

        /// <summary>
        /// Capped at the 8 bytes reserved at SerialDataOffset; a stored count of 20 reads as 8.
        /// </summary>
        internal int SerialLength => Math.Min(8, ReadInt32(NativeCertificateInfo.SerialOffset));

        internal byte[] SerialNumber { get; }

        internal int SignatureBits => ReadInt32(NativeCertificateInfo.KeyUsageOffset);

        internal int ExtensionCount => ReadInt32(NativeCertificateInfo.ExtensionCountOffset);

        internal bool IsSelfSigned => ReadInt32(NativeCertificateInfo.SelfSignedOffset) != 0;

        internal ReadCreatedId PublicKeyInfo => WrapBlob(ReadIntPtr(NativeCertificateInfo.PublicKeyOffset));

        internal ReadCreatedId IssuerBlob => ReadBlob(NativeCertificateInfo.IssuerBlobOffset);

        internal ReadCreatedId SubjectBlob => ReadBlob(NativeCertificateInfo.SubjectBlobOffset);

        internal ReadCreatedId SerialBlob => ReadBlob(NativeCertificateInfo.SerialBlobOffset);

        internal bool Flags => ReadInt32(NativeCertificateInfo.FlagsOffset) != 0;

        internal ReadCreatedId SignatureAlgorithmBlob => ReadBlob(NativeCertificateInfo.SignatureBlobOffset);

        internal ReadCreatedId ValidityBlob => ReadBlob(NativeCertificateInfo.ValidityBlobOffset);

        /// <summary>
        /// Only an int32 is read from the field. That count of seconds, times 10,000,000 ticks, is
        /// added to a fixed tick base, and ToLocalTime treats the Unspecified-kind result as UTC. A
        /// stored 60 lands one minute after the base.
        /// </summary>
        internal DateTime NotBefore => new DateTime(621355968000000000L + (long)ReadInt32(NativeCertificateInfo.NotBeforeOffset) * 10000000L).ToLocalTime();

        internal DateTime NotAfter => new DateTime(621355968000000000L + (long)ReadInt32(NativeCertificateInfo.NotAfterOffset) * 10000000L).ToLocalTime();
    }
}
