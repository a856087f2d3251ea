/*
 * Named numeric values for ZIP record layout: signatures, record sizes, field offsets in local
 * headers, central headers and end records, one flag bit, and size and count limits. Several match
 * literals ZipArchive3 writes directly, such as the record signatures; LoadZip64Directory takes
 * the 46-byte central header size from here.
 */
namespace Ixvazo
{
    internal sealed class ZipConstants
    {
        //==========================================================================================
        // Constants
        //==========================================================================================
        //------------------------------------------------------------------------------------------
        // Local File Header
        //------------------------------------------------------------------------------------------
        public const int LocalHeaderSize = 30;
        /// <summary>
        /// ValidateLocalHeader and FindLocalHeader compare this value with a little-endian 32-bit
        /// read.
        /// </summary>
        public const int LocalHeaderSignature = 67324752;
        /// <summary>
        /// Every record starts with a signature this long; after matching the end record,
        /// ReadCentralDirectory backs up by this amount.
        /// </summary>
        public const int SignatureSize = 4;
        public const int VersionOffset = 6;
        /// <summary>
        /// ValidateLocalHeader seeks here and reads the CRC and then both 32-bit sizes in sequence.
        /// </summary>
        public const int CrcOffset = 14;
        /// <summary>
        /// Entry data begins at LocalHeaderSize plus the name and extra lengths stored at these two
        /// offsets.
        /// </summary>
        public const int NameLengthOffset = 26;
        public const int ExtraLengthOffset = 28;
        //------------------------------------------------------------------------------------------
        // Extra Field
        //------------------------------------------------------------------------------------------
        public const int Zip64ExtraId = 1;
        /// <summary>
        /// Extra record ID looked up for AES entries.
        /// </summary>
        public const int AesExtraId = 39169;
        public const int ExtraFieldMinSize = 23;
        //------------------------------------------------------------------------------------------
        // Data Descriptor
        //------------------------------------------------------------------------------------------
        public const int DataDescriptorSignature = 134695760;
        /// <summary>
        /// Room for a signature followed by the CRC and two 32-bit sizes.
        /// </summary>
        public const int DataDescriptorSize = 16;
        //------------------------------------------------------------------------------------------
        // Zip64 End of Central Directory
        //------------------------------------------------------------------------------------------
        public const int Zip64EndRecordSignature = 101075792;
        public const int Zip64LocatorSignature = 117853008;
        /// <summary>
        /// The locator ends where the end record starts, so LoadZip64Directory first probes this
        /// many bytes before the end record.
        /// </summary>
        public const int Zip64LocatorSize = 20;
        //------------------------------------------------------------------------------------------
        // Central File Header
        //------------------------------------------------------------------------------------------
        public const int CentralHeaderSignature = 33639248;
        /// <summary>
        /// Fixed part of a central header; LoadZip64Directory divides the file length by it to
        /// bound the entry count.
        /// </summary>
        public const int CentralHeaderSize = 46;
        public const int GeneralFlagOffset = 6;
        public const int MethodOffset = 8;
        public const int TimeOffset = 10;
        public const int CentralNameLengthOffset = 28;
        public const int CentralExtraLengthOffset = 30;
        public const int CentralCommentLengthOffset = 32;
        /// <summary>
        /// UpdateEntries seeks to this offset when stepping over an old header.
        /// </summary>
        public const int CentralLocalOffsetOffset = 42;
        //------------------------------------------------------------------------------------------
        // End of Central Directory
        //------------------------------------------------------------------------------------------
        public const int EndRecordSignature = 101010256;
        /// <summary>
        /// Size of an end record with no comment; the search for it begins this far from the file
        /// end.
        /// </summary>
        public const int EndRecordSize = 22;
        public const int EndEntriesOffset = 10;
        public const int EndCentralOffset = 16;
        public const int Zip64LocatorOffset = 20;
        //------------------------------------------------------------------------------------------
        // General purpose bit flag
        //------------------------------------------------------------------------------------------
        public const int Utf8Flag = 2048;
        //------------------------------------------------------------------------------------------
        // Max
        //------------------------------------------------------------------------------------------
        public const int MaxCommentScan = 65557;
        //------------------------------------------------------------------------------------------
        // Thresholds and other stuff
        //------------------------------------------------------------------------------------------
        public const long Zip64Threshold = 4200000000;
        /// <summary>
        /// One below the saturated marker 0xFFFFFFFF; any value above it needs a Zip64 record.
        /// </summary>
        public const long Zip64SizeLimit = 4294967294;
        /// <summary>
        /// UpdateEntries turns on auto flush at this many entries, and end-record counts above it
        /// are written as 65535.
        /// </summary>
        public const int MaxEntriesDos = 65534;
    }
}
