/*
 * Models the acknowledgement record for one virtual file, written as an "E" command by WriteTo or
 * as an "N" command with creator, reason code and reason text by WriteReasonTo, and read back by
 * ReadFromBytes and ReadExtended. CopyFromHeader fills it from a FileHeader, including that
 * header's digest as data. At level 3 both writers append data and a signature, each behind a
 * two-byte big-endian length, and the signature is made with SmimeMessage over the unsigned layout
 * from ToBytes. Below level 3, or at level 3 with neither stored values nor a certificate, the
 * writers clear data and extraData.
 */
namespace Ixvazo
{
    using System;

    internal sealed class FileRecord
    {
        private string virtualFileName;
        private string fileDate;
        private string fileTime;
        private string userData;
        private string destination;
        private string originator;
        /// <summary>
        /// Digest bytes carried in the level 3 trailer.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Signature bytes that follow the digest at level 3; a writer that signs replaces this
        /// with the new signature.
        /// </summary>
        private byte[] extraData;
        private string creator;
        private string reasonText;
        private int reasonCode;
        /// <summary>
        /// When false, ToBytes leaves out the creator even for a record with a reason code, which
        /// changes the bytes that get signed.
        /// </summary>
        private bool includeCreator;

        public FileRecord() => Clear();

        private void Clear()
        {
            virtualFileName = "";
            fileDate = "";
            fileTime = "";
            userData = "";
            destination = "";
            originator = "";
            data = new byte[0];
            extraData = new byte[0];
            creator = "";
            reasonText = "";
            reasonCode = 0;
            includeCreator = true;
        }

        public string GetVirtualFileName() => virtualFileName;

        /// <summary>
        /// Delegates to FileHeader.FormatDate, so twelve-character stamps are widened the same way
        /// and a bad stamp throws PgpException 680.
        /// </summary>
        public string GetFormattedDate(string format) => FileHeader.FormatDate(fileDate, fileTime, format);

        public string GetUserData() => userData;

        public string GetDestination() => destination;

        public string GetOriginator() => originator;

        public byte[] GetData() => data;

        public string GetDataText() => (data.Length == 0) ? "" : StringHelper.ToBase64(data);

        public byte[] GetExtraData() => extraData;

        public string GetExtraDataText() => (extraData.Length == 0) ? "" : StringHelper.ToBase64(extraData);

        public string GetCreator() => creator;

        public string GetReasonTextValue() => reasonText;

        public int GetReasonCodeValue() => reasonCode;

        public bool GetIncludeCreator() => includeCreator;

        public void SetVirtualFileName(string value) => virtualFileName = value;

        /// <summary>
        /// value is normalized by FileHeader.ParseHeaderDate, then split at 8 characters for level
        /// 2 and up or at 6 below.
        /// </summary>
        public void ParseDate(string value, int level)
        {
            string stamp = FileHeader.ParseHeaderDate(value, level);
            if (level >= 2)
            {
                fileDate = StringHelper.Substring(stamp, 0, 8);
                fileTime = StringHelper.Substring(stamp, 8);
            }
            else
            {
                fileDate = StringHelper.Substring(stamp, 0, 6);
                fileTime = StringHelper.Substring(stamp, 6);
            }
        }

        public void SetUserData(string value) => userData = value;

        public void SetDestination(string value) => destination = value;

        public void SetOriginator(string value) => originator = value;

        public void SetData(byte[] value) => data = value;

        public void SetDataFromText(string value)
        {
            if (value == null || value.Length == 0)
            {
                data = new byte[0];
            }
            data = StringHelper.DecodeBase64(value);
        }

        public void SetExtraData(byte[] value) => extraData = value;

        public void SetExtraDataFromText(string value)
        {
            if (value == null || value.Length == 0)
            {
                extraData = new byte[0];
            }
            extraData = StringHelper.DecodeBase64(value);
        }

        public void SetCreator(string value) => creator = value;

        /// <summary>
        /// Fills reasonText only when it is null or empty; an existing text is kept.
        /// </summary>
        public void SetCreatorIfEmpty(string value)
        {
            if (reasonText == null || reasonText.Length == 0)
            {
                reasonText = value;
            }
        }

        public void SetReasonText(string value) => reasonText = value;

        /// <summary>
        /// Zero means unset, so a code already set is kept.
        /// </summary>
        public void SetReasonCodeIfEmpty(int value)
        {
            if (reasonCode == 0)
            {
                reasonCode = value;
            }
        }

        public void SetReasonCode(int value) => reasonCode = value;

        public void SetIncludeCreator(bool value) => includeCreator = value;

        /// <summary>
        /// Builds the unsigned form used as signing input: name, date, time, destination and
        /// originator padded to width, the creator only when the reason code is nonzero and
        /// includeCreator is set, then the digest bytes. No command letter, reserved fields, user
        /// data or length bytes are included, so changing this layout changes every signature.
        /// </summary>
        public byte[] ToBytes(int level)
        {
            PacketBuffer buffer = new(false);
            buffer.WriteFixedString(virtualFileName, 26, "Virtual File Name");
            if (level >= 2)
            {
                buffer.WriteFixedString(fileDate, 8, "Virtual File Date");
                buffer.WriteFixedString(fileTime, 10, "Virtual File Time");
            }
            else
            {
                buffer.WriteFixedString(fileDate, 6, "Virtual File Date");
                buffer.WriteFixedString(fileTime, 6, "Virtual File Time");
            }
            buffer.WriteFixedString(destination, 25, "Destination");
            buffer.WriteFixedString(originator, 25, "Originator");
            if (reasonCode != 0 && includeCreator)
            {
                buffer.WriteFixedString(creator, 25, "Creator");
            }
            buffer.WriteBytes(data);
            return buffer.ToArray();
        }

        /// <summary>
        /// Reads the "E" layout WriteTo produces; offset points at the command letter, and date
        /// positions depend on level as in FileHeader.ReadFromBytes.
        /// </summary>
        public void ReadFromBytes(byte[] bytes, int offset, int level)
        {
            Clear();
            virtualFileName = StringHelper.ToText(bytes, offset + 1, 26).Trim();
            if (level < 2)
            {
                fileDate = StringHelper.ToText(bytes, offset + 36, 6);
                fileTime = StringHelper.ToText(bytes, offset + 42, 6);
            }
            else
            {
                fileDate = StringHelper.ToText(bytes, offset + 30, 8);
                fileTime = StringHelper.ToText(bytes, offset + 38, 10);
            }
            userData = StringHelper.ToText(bytes, offset + 48, 8).Trim();
            destination = StringHelper.ToText(bytes, offset + 56, 25).Trim();
            originator = StringHelper.ToText(bytes, offset + 81, 25).Trim();
            // The trailer is read only at level 3, and only when the low byte of the digest length
            // at offset 107 is nonzero.
            if (level == 3 && bytes[offset + 107] != 0)
            {
                // Example: bytes 1 and 44 at offsets 106 and 107 give a digest length of 300.
                int dataLength = PacketBuffer.JoinBytes(bytes[offset + 106], bytes[offset + 107]);
                // Checks that the digest and the two length bytes after it are present before the
                // signature length is read.
                CheckRange(bytes, offset + 108, dataLength + 2);
                data = StringHelper.CopyRange(bytes, offset + 108, dataLength);
                int index = offset + 108 + dataLength;
                int extraLength = PacketBuffer.JoinBytes(bytes[index], bytes[index + 1]);
                CheckRange(bytes, index + 2, extraLength);
                extraData = StringHelper.CopyRange(bytes, index + 2, extraLength);
            }
        }

        private static void CheckRange(byte[] bytes, int start, int count)
        {
            if (start < 0 || count < 0 || start > bytes.Length - count)
            {
                throw new PgpException(0, "Packet too short.");
            }
        }

        /// <summary>
        /// Reads the "N" layout at fixed positions matching WriteReasonTo at level 2 and up,
        /// whatever the level argument: six reserved characters put the date at 33 and the time at
        /// 41, followed by destination, originator, creator, a two-digit reason code and a
        /// three-digit text length.
        /// </summary>
        public void ReadExtended(byte[] bytes, int offset, int level)
        {
            Clear();
            virtualFileName = StringHelper.ToText(bytes, offset + 1, 26).Trim();
            fileDate = StringHelper.ToText(bytes, offset + 33, 8);
            fileTime = StringHelper.ToText(bytes, offset + 41, 10);
            destination = StringHelper.ToText(bytes, offset + 51, 25).Trim();
            originator = StringHelper.ToText(bytes, offset + 76, 25).Trim();
            creator = StringHelper.ToText(bytes, offset + 101, 25).Trim();
            reasonCode = int.Parse(StringHelper.ToText(bytes, offset + 126, 2));
            int textLength = int.Parse(StringHelper.ToText(bytes, offset + 128, 3));
            CheckRange(bytes, offset + 131, textLength);
            reasonText = StringHelper.ToText(bytes, offset + 131, textLength);
            // The trailer is read at level 3 only when the low byte of the digest length is
            // nonzero; index then points at the high byte.
            if (level == 3 && bytes[offset + 131 + textLength + 1] != 0)
            {
                int index = offset + 131 + textLength;
                int dataLength = PacketBuffer.JoinBytes(bytes[index], bytes[index + 1]);
                CheckRange(bytes, index + 2, dataLength + 2);
                data = StringHelper.CopyRange(bytes, index + 2, dataLength);
                index = index + 2 + dataLength;
                int extraLength = PacketBuffer.JoinBytes(bytes[index], bytes[index + 1]);
                CheckRange(bytes, index + 2, extraLength);
                extraData = StringHelper.CopyRange(bytes, index + 2, extraLength);
            }
        }

        /// <summary>
        /// Routing is copied into the opposite roles: destination takes the header's originator and
        /// originator takes its destination. data refers to the header's digest array itself rather
        /// than a copy.
        /// </summary>
        public void CopyFromHeader(FileHeader header)
        {
            virtualFileName = header.GetVirtualFileName();
            fileDate = header.GetFileDate();
            fileTime = header.GetFileTime();
            userData = header.GetUserData();
            destination = header.GetOriginator();
            originator = header.GetDestination();
            data = header.GetCipherData();
        }

        /// <summary>
        /// useExisting resends the stored digest and signature unchanged; otherwise a certificate
        /// causes a fresh signature over ToBytes, kept in extraData; with neither, four zero bytes
        /// stand for two empty lengths. The user data field is always sent blank.
        /// </summary>
        public void WriteTo(PacketBuffer buffer, int level, CertificateManager2 certificate, object owner, bool useExisting)
        {
            buffer.WriteString("E");
            buffer.WriteFixedString(virtualFileName, 26, "Virtual File Name");
            if (level >= 2)
            {
                buffer.WriteFixedString("", 3, "Reserved");
                buffer.WriteFixedString(fileDate, 8, "Virtual File Date");
                buffer.WriteFixedString(fileTime, 10, "Virtual File Time");
            }
            else
            {
                buffer.WriteFixedString("", 9, "Reserved");
                buffer.WriteFixedString(fileDate, 6, "Virtual File Date");
                buffer.WriteFixedString(fileTime, 6, "Virtual File Time");
            }
            buffer.WriteFixedString("", 8, "User Data");
            buffer.WriteFixedString(destination, 25, "Destination");
            buffer.WriteFixedString(originator, 25, "Originator");
            if (level == 3)
            {
                if (useExisting)
                {
                    byte[] hashBytes = data;
                    byte[] signature = extraData;
                    // Lengths go out as two big-endian bytes, so 300 becomes 1 then 44; only the
                    // low sixteen bits of a length are kept.
                    buffer.WriteUnsignedByte(hashBytes.Length >> 8 & 255);
                    buffer.WriteUnsignedByte(hashBytes.Length & 255);
                    buffer.WriteBytes(hashBytes);
                    buffer.WriteUnsignedByte(signature.Length >> 8 & 255);
                    buffer.WriteUnsignedByte(signature.Length & 255);
                    buffer.WriteBytes(signature);
                }
                else if (certificate != null)
                {
                    byte[] hashBytes = data;
                    // Base64 output and both header options are turned off before signing, so the
                    // record carries the raw bytes returned by GetOutputBytes.
                    SmimeMessage smime = new(null, owner);
                    smime.SetApplyBase64Encoding(false);
                    smime.ApplyConfig("IncludeHeaders=false");
                    smime.ApplyConfig("IncludeInternalHeaders=false");
                    smime.SetSigningIdentity(certificate);
                    smime.SetInputBytes(ToBytes(level));
                    smime.BoolToBit(false);
                    smime.SignMessage();
                    byte[] signature = smime.GetOutputBytes();
                    buffer.WriteUnsignedByte(hashBytes.Length >> 8 & 255);
                    buffer.WriteUnsignedByte(hashBytes.Length & 255);
                    buffer.WriteBytes(hashBytes);
                    buffer.WriteUnsignedByte(signature.Length >> 8 & 255);
                    buffer.WriteUnsignedByte(signature.Length & 255);
                    buffer.WriteBytes(signature);
                    extraData = signature;
                }
                else
                {
                    // Two zero length pairs; data and extraData are cleared so the object matches
                    // what was written.
                    buffer.WriteBytes(new byte[4]);
                    data = new byte[0];
                    extraData = new byte[0];
                }
            }
            else
            {
                // Below level 3 no trailer is written and both arrays are cleared.
                data = new byte[0];
                extraData = new byte[0];
            }
        }

        /// <summary>
        /// An empty creator is filled from originator and a null reason text becomes empty before
        /// writing; both changes stay on the object.
        /// </summary>
        public void WriteReasonTo(PacketBuffer buffer, int level, CertificateManager2 certificate, object owner, bool useExisting)
        {
            if (creator.Length == 0)
            {
                creator = originator;
            }
            if (reasonText == null)
            {
                reasonText = "";
            }
            // The length prefix counts encoded bytes and must fit in three digits.
            byte[] reasonBytes = StringHelper.ToByteArray(reasonText);
            buffer.WriteString("N");
            buffer.WriteFixedString(virtualFileName, 26, "Virtual File Name");
            if (level >= 2)
            {
                // Six reserved characters here against three in WriteTo, which puts the date at 33
                // in this layout.
                buffer.WriteFixedString("", 6, "Reserved");
                buffer.WriteFixedString(fileDate, 8, "Virtual File Date");
                buffer.WriteFixedString(fileTime, 10, "Virtual File Time");
            }
            else
            {
                buffer.WriteFixedString("", 9, "Reserved");
                buffer.WriteFixedString(fileDate, 6, "Virtual File Date");
                buffer.WriteFixedString(fileTime, 6, "Virtual File Time");
            }
            buffer.WriteFixedString(destination, 25, "Destination");
            buffer.WriteFixedString(originator, 25, "Originator");
            buffer.WriteFixedString(creator, 25, "Creator");
            buffer.WriteFixedNumber(reasonCode, 2, "Reason code");
            buffer.WriteFixedNumber(reasonBytes.Length, 3, "Reason text length");
            buffer.WriteBytes(reasonBytes);
            if (level == 3)
            {
                // The trailer follows the same three cases as WriteTo.
                if (useExisting)
                {
                    byte[] hashBytes = data;
                    byte[] signature = extraData;
                    buffer.WriteUnsignedByte(hashBytes.Length >> 8 & 255);
                    buffer.WriteUnsignedByte(hashBytes.Length & 255);
                    buffer.WriteBytes(hashBytes);
                    buffer.WriteUnsignedByte(signature.Length >> 8 & 255);
                    buffer.WriteUnsignedByte(signature.Length & 255);
                    buffer.WriteBytes(signature);
                }
                else if (certificate != null)
                {
                    byte[] hashBytes = data;
                    SmimeMessage smime = new(null, owner);
                    smime.SetApplyBase64Encoding(false);
                    smime.ApplyConfig("IncludeHeaders=false");
                    smime.ApplyConfig("IncludeInternalHeaders=false");
                    smime.SetSigningIdentity(certificate);
                    smime.SetInputBytes(ToBytes(level));
                    smime.BoolToBit(false);
                    smime.SignMessage();
                    byte[] signature = smime.GetOutputBytes();
                    buffer.WriteUnsignedByte(hashBytes.Length >> 8 & 255);
                    buffer.WriteUnsignedByte(hashBytes.Length & 255);
                    buffer.WriteBytes(hashBytes);
                    buffer.WriteUnsignedByte(signature.Length >> 8 & 255);
                    buffer.WriteUnsignedByte(signature.Length & 255);
                    buffer.WriteBytes(signature);
                    extraData = signature;
                }
                else
                {
                    buffer.WriteBytes(new byte[4]);
                    data = new byte[0];
                    extraData = new byte[0];
                }
            }
            else
            {
                data = new byte[0];
                extraData = new byte[0];
            }
        }
    }
}
