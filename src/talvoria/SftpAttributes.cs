/*
 * Holds the attribute block of an SFTP file and converts it between wire form and fields, taking
 * the protocol version into account. The buffer constructor reads a block field by field and Write
 * emits one. Each field depends on a bit in attributeFlags and, for many fields, on the version.
 * Both walk the fields in the same relative order, so a field added to one must go in the other at
 * the same position. Times are kept in milliseconds and travel as whole seconds. The remaining
 * methods are accessors and permission formatting helpers.
 */
namespace talvoria
{
    using System;

    internal sealed class SftpAttributes
    {

        /// <summary>
        /// File type codes carried as a separate value in version 4 and later blocks; earlier
        /// versions infer directory and link from the permission type bits instead.
        /// </summary>
        public const int TypeRegular = 1;
        public const int TypeDirectory = 2;
        public const int TypeSymlink = 3;
        public const int TypeSpecial = 4;
        public const int TypeUnknown = 5;
        public const int TypeSocket = 6;
        public const int TypeCharDevice = 7;
        public const int TypeBlockDevice = 8;
        public const int TypeFifo = 9;
        /// <summary>
        /// Flag bits of attributeFlags; each marks that the matching field is present in the block,
        /// and each is tested as (flags &amp; X) == X.
        /// </summary>
        public const int AttrSize = 1;
        public const int AttrUidGid = 2;
        public const int AttrPermissions = 4;
        public const int AttrAccessTime = 8;
        public const int AttrCreateTime = 16;
        public const int AttrModifyTime = 32;
        public const int AttrAcl = 64;
        public const int AttrOwnerGroup = 128;
        public const int AttrSubsecondTimes = 256;
        public const int AttrBits = 512;
        public const int AttrAllocationSize = 1024;
        public const int AttrTextHint = 2048;
        public const int AttrMimeType = 4096;
        public const int AttrLinkCount = 8192;
        public const int AttrUntranslatedName = 16384;
        public const int AttrCtime = 32768;
        /// <summary>
        /// Per-version masks used by Write. MaskVersion3 (15) is size, uid/gid, permissions and the
        /// access bit 8. MaskVersion4 (509) keeps 1, 4 and 8, drops uid/gid (2) and adds 16 through
        /// 256. MaskVersion5 (1021) adds bits (512). MaskVersion6 (31741) adds 2048 through 16384
        /// but not allocation size (1024). No mask holds AttrCtime or ExtendedFlag, so Write never
        /// emits those.
        /// </summary>
        public const int MaskVersion3 = 15;
        public const int MaskVersion4 = 509;
        public const int MaskVersion5 = 1021;
        public const int MaskVersion6 = 31741;
        public const int MaskSupported = 4799;
        public const int MaskAll = 65535;
        /// <summary>
        /// Unix-style mode bits as held in permissions: the low nine bits are owner, group and
        /// other read/write/execute, and above them sit set-uid, set-gid and sticky.
        /// </summary>
        public const int ModeSetUid = 2048;
        public const int ModeSetGid = 1024;
        public const int ModeSticky = 512;
        public const int ModeOwnerAll = 448;
        public const int ModeOwnerRead = 256;
        public const int ModeOwnerWrite = 128;
        public const int ModeOwnerExecute = 64;
        public const int ModeGroupAll = 56;
        public const int ModeGroupRead = 32;
        public const int ModeGroupWrite = 16;
        public const int ModeGroupExecute = 8;
        public const int ModeOtherAll = 7;
        public const int ModeOtherRead = 4;
        public const int ModeOtherWrite = 2;
        public const int ModeOtherExecute = 1;
        /// <summary>
        /// The file type sits in the top four bits of the mode; mask with ModeTypeMask (61440) and
        /// compare with one of the values below, e.g. 16877 &amp; 61440 = 16384, a directory.
        /// </summary>
        public const int ModeTypeMask = 61440;
        public const int ModeFifo = 4096;
        public const int ModeCharDevice = 8192;
        public const int ModeDirectory = 16384;
        public const int ModeBlockDevice = 24576;
        public const int ModeRegular = 32768;
        public const int ModeSymlink = 40960;
        public const int ModeSocket = 49152;
        public const int ModeSaveText = 512;
        public const int ModeDefaultFile = 33279;

        /// <summary>
        /// Bit set saying which fields below are meaningful; Write intersects it with the version
        /// mask before use.
        /// </summary>
        internal int attributeFlags;
        internal bool isDirectory;
        internal bool isLink;
        internal long size;
        internal long allocationSize;
        internal int permissions;
        /// <summary>
        /// The times are milliseconds: wire seconds are multiplied by MillisPerSecond on read and
        /// divided by it on write.
        /// </summary>
        internal long accessTime;
        /// <summary>
        /// Sub-second parts travel only in version 4 and later blocks whose flags carry
        /// AttrSubsecondTimes.
        /// </summary>
        internal int accessTimeNanos;
        internal long createTime;
        internal int createTimeNanos;
        internal long modifyTime;
        internal int modifyTimeNanos;
        internal int attribBits;
        internal int attribBitsValid;
        internal int textHint;
        internal int linkCount;

        /// <summary>
        /// In version 3 and earlier one flag, bit 8, covers both access and modify time, so the
        /// modify time is selected through AttrAccessTime; later versions have the separate bit 32.
        /// </summary>
        public static int GetModifyTimeFlag(int version)
        {
            if (version <= 3)
            {
                return AttrAccessTime;
            }
            return AttrModifyTime;
        }

        /// <summary>
        /// Stays TypeRegular for blocks read with a version below 4, because those carry no type
        /// value; isDirectory and isLink are then derived from permissions.
        /// </summary>
        internal int type = TypeRegular;
        /// <summary>
        /// Strings start empty rather than null, so Write can take their Length and send them
        /// without a null check.
        /// </summary>
        internal string owner = "";
        internal string group = "";
        internal string acl = "";
        internal string mimeType = "";
        internal string untranslatedName = "";

        /// <summary>
        /// Creates an empty block: no flag bits set, type regular, strings empty, numbers zero.
        /// </summary>
        internal SftpAttributes()
        {
        }

        /// <summary>
        /// Parses one attribute block from buffer. Each read consumes the next value, so the steps
        /// must stay in wire order: flags, type (v4+), size, allocation size (v6), owner/group,
        /// permissions, times, ACL (v4+), bits (v5+), the v6 text hint, MIME type, link count and
        /// untranslated name, then extended pairs. Skipping a read for a field the peer sent would
        /// shift every later field.
        /// </summary>
        internal SftpAttributes(iTz buffer, int version)
        {
            int count;

            attributeFlags = buffer.a();
            if (version >= 4)
            {
                // read sftp version 4 stat attributes
                type = buffer.p();
                isDirectory = (type == TypeDirectory);
                isLink = (type == TypeSymlink);
            }

            if ((attributeFlags & AttrSize) == AttrSize)
            {
                size = buffer.JB();
            }

            if (version >= 6)
            {
                if ((attributeFlags & AttrAllocationSize) == AttrAllocationSize)
                {
                    // Read allocation size.
                    allocationSize = buffer.JB();
                }
            }


            // Version 3 sends numeric uid and gid under AttrUidGid, stored here as decimal
            // strings; version 4 and later send names under AttrOwnerGroup.
            if (version < 4)
            {
                if ((attributeFlags & AttrUidGid) == AttrUidGid)
                {
                    owner = buffer.a().ToString() ?? "";
                    group = buffer.a().ToString() ?? "";
                }
            }
            else
            {
                if ((attributeFlags & AttrOwnerGroup) == AttrOwnerGroup)
                {
                    owner = buffer.JJ();
                    group = buffer.JJ();
                }
            }

            if ((attributeFlags & AttrPermissions) == AttrPermissions)
            {

                permissions = buffer.a();
                // Only pre-4 blocks derive directory and link from the mode, since for version 4
                // and later they were already set from type above.
                if (version < 4)
                {
                    isDirectory = (permissions & ModeTypeMask) == ModeDirectory;
                    isLink = (permissions & ModeTypeMask) == ModeSymlink;
                }
            }


            if (version < 4)
            {
                if ((attributeFlags & AttrAccessTime) == AttrAccessTime)
                {
                    // In version 3 the access bit brings both times, access then modify, as
                    // seconds; each is scaled to milliseconds.
                    accessTime = buffer.a() * MillisPerSecond;
                    modifyTime = buffer.a() * MillisPerSecond;
                }
            }
            else
            {
                if ((attributeFlags & AttrAccessTime) == AttrAccessTime)
                {

                    accessTime = buffer.JB() * MillisPerSecond;
                    if ((attributeFlags & AttrSubsecondTimes) == AttrSubsecondTimes)
                    {
                        accessTimeNanos = buffer.a();
                    }
                }
                if ((attributeFlags & AttrCreateTime) == AttrCreateTime)
                {

                    createTime = buffer.JB() * MillisPerSecond;
                    if ((attributeFlags & AttrSubsecondTimes) == AttrSubsecondTimes)
                    {

                        createTimeNanos = buffer.a();
                    }
                }
                if ((attributeFlags & AttrModifyTime) == AttrModifyTime)
                {

                    modifyTime = buffer.JB() * MillisPerSecond;
                    if ((attributeFlags & AttrSubsecondTimes) == AttrSubsecondTimes)
                    {

                        buffer.a();
                    }
                }
                // The change-time value and its sub-second part are consumed to keep the buffer
                // aligned but are not stored.
                if ((attributeFlags & AttrCtime) == AttrCtime)
                {

                    buffer.JB();
                    if ((attributeFlags & AttrSubsecondTimes) == AttrSubsecondTimes)
                    {

                        buffer.a();
                    }
                }
            }

            if (version >= 4)
            {
                if ((attributeFlags & AttrAcl) == AttrAcl)
                {
                    acl = buffer.JJ();
                }
            }

            if (version >= 5)
            {
                if ((attributeFlags & AttrBits) == AttrBits)
                {
                    // Version 6 follows the bits with a second value kept in attribBitsValid;
                    // version 5 sends only the first.
                    attribBits = buffer.a();
                    if (version >= 6)
                    {
                        attribBitsValid = buffer.a();
                    }
                }
            }

            if (version >= 6)
            {

                if ((attributeFlags & AttrTextHint) == AttrTextHint)
                {
                    textHint = buffer.p();       
                }
                if ((attributeFlags & AttrMimeType) == AttrMimeType)
                {
                    mimeType = buffer.JJ();                     
                }
                if ((attributeFlags & AttrLinkCount) == AttrLinkCount)
                {
                    linkCount = buffer.a();
                }
                if ((attributeFlags & AttrUntranslatedName) == AttrUntranslatedName)
                {
                    untranslatedName = buffer.JJ();                     
                }
            }

            // Extended attributes arrive as a count followed by that many name/value string pairs;
            // they are read and dropped, and a count of 0 reads nothing more.
            if ((attributeFlags & ExtendedFlag) == ExtendedFlag)
            {
                count = buffer.a();
                for (int k = 0; k < count; k++)
                {
                    buffer.JJ();
                    buffer.JJ();
                }
            }
        }

        /// <summary>
        /// The top bit of the 32-bit flags. Testing the int attributeFlags against this uint
        /// promotes both to long; a negative attributeFlags sign-extends, so the test still finds
        /// the bit.
        /// </summary>
        public static uint ExtendedFlag = 2147483648U;
        /// <summary>
        /// Conversion factor between wire seconds and the millisecond fields.
        /// </summary>
        public static long MillisPerSecond = 1000L;

        /// <summary>
        /// Serialises the block for the given version. Flags are first cut down to that version's
        /// mask, so fields whose bits the version lacks are skipped. For example, flags 1|2|128
        /// written for version 4 go out as 129 (1|128), and for version 3 as 3 (1|2). The output
        /// order mirrors the reading constructor.
        /// </summary>
        public void Write(iTz buffer, int version)
        {

            int flags = 0;

            if (version >= 6)
            {
                flags = attributeFlags & MaskVersion6;
            }
            else if (version >= 5)
            {
                flags = attributeFlags & MaskVersion5;
            }
            else if (version >= 4)
            {
                flags = attributeFlags & MaskVersion4;
            }
            else
            {
                flags = attributeFlags & MaskVersion3;
            }

            // The masked value, not attributeFlags, is sent, so the receiver expects exactly the
            // fields emitted below.
            buffer.SF(flags);

            if (version >= 4)
            {
                buffer.Sd(type);
            }

            if ((flags & AttrSize) == AttrSize)
            {

                buffer.SE(size);
            }
            if (version < 4)
            {
                if ((flags & AttrUidGid) == AttrUidGid)
                {
                    // An empty owner or group is replaced by "0" in the fields themselves, so
                    // writing a v3 block changes this object.
                    if (owner.Length == 0)
                    {
                        owner = "0";
                    }
                    if (group.Length == 0)
                    {
                        group = "0";
                    }

                    // A value that is not a decimal int, such as a user name, makes int.Parse
                    // throw and is sent as 0.
                    try
                    {
                        buffer.SF(int.Parse(owner));
                    }
                    catch (System.Exception)
                    {
                        buffer.SF(0);
                    }
                    try
                    {

                        buffer.SF(int.Parse(group));
                    }
                    catch (System.Exception)
                    {
                        buffer.SF(0);
                    }
                }
            }
            else
            {
                if ((flags & AttrOwnerGroup) == AttrOwnerGroup)
                {
                    buffer.Sw(owner);
                    buffer.Sw(group);
                }
            }

            if ((flags & AttrPermissions) == AttrPermissions)
            {
                buffer.SF(permissions);
            }

            if (version < 4)
            {
                if ((flags & AttrAccessTime) == AttrAccessTime)
                {
                    // Seconds are truncated, so 1999 ms goes out as 1; the v3 form casts to int
                    // and the v4+ form to long.
                    buffer.SF((int)(accessTime / MillisPerSecond));
                    buffer.SF((int)(modifyTime / MillisPerSecond));
                }
            }
            else
            {
                if ((flags & AttrAccessTime) == AttrAccessTime)
                {
                    buffer.SE((long)(accessTime / MillisPerSecond));
                    if ((flags & AttrSubsecondTimes) == AttrSubsecondTimes)
                    {
                        buffer.SF(accessTimeNanos);
                    }

                }
                if ((flags & AttrCreateTime) == AttrCreateTime)
                {
                    buffer.SE((long)(createTime / MillisPerSecond));
                    if ((flags & AttrSubsecondTimes) == AttrSubsecondTimes)
                    {

                        buffer.SF(createTimeNanos);
                    }
                }
                if ((flags & AttrModifyTime) == AttrModifyTime)
                {
                    buffer.SE((long)(modifyTime / MillisPerSecond));
                    if ((flags & AttrSubsecondTimes) == AttrSubsecondTimes)
                    {

                        buffer.SF(modifyTimeNanos);
                    }
                }
            }

            if (version >= 4)
            {
                if ((flags & AttrAcl) == AttrAcl)
                {
                    buffer.Sw(acl);
                }
            }

            if (version >= 5)
            {
                if ((flags & AttrBits) == AttrBits)
                {
                    buffer.SF(attribBits);
                    if (version >= 6)
                    {
                        buffer.SF(attribBitsValid);
                    }
                }
            }

            if (version >= 6)
            {
                if ((flags & AttrTextHint) == AttrTextHint)
                {
                    buffer.Sd(textHint);
                }
                if ((flags & AttrMimeType) == AttrMimeType)
                {
                    buffer.Sw(mimeType);                    
                }
                if ((flags & AttrLinkCount) == AttrLinkCount)
                {
                    buffer.SF(linkCount);
                }
                if ((flags & AttrUntranslatedName) == AttrUntranslatedName)
                {
                    buffer.Sw(untranslatedName);
                }
            }

        }


        /// <summary>
        /// Fills a byte buffer from RHz.Ho and converts it back with RHz.HD. Position 0 becomes 'd'
        /// or 'l'. Positions 1 to 9 become '-' for each clear permission bit, and positions whose
        /// bit is set keep what the buffer already held.
        /// </summary>
        public string GetPermissionString()
        {
            var text = RHz.Ho("");

            // Both the flag and the type are checked because blocks read with v3 set only the
            // flag; the link test runs afterwards, so a value that is both ends up as 'l'.
            if (isDirectory || GetFileType() == TypeDirectory)
            {
                text[0] = (byte)'d';
            }

            if (isLink || GetFileType() == TypeSymlink)
            {
                text[0] = (byte)'l';
            }

            // Walks bits 256 down to 1 in nine steps, indices 1 to 9. E.g. permissions 420 (octal
            // 644) has bits 64, 16, 8, 2 and 1 clear, putting '-' at indices 3, 5, 6, 8 and 9.
            int bit = 256;
            int index = 1;
            while (bit > 0)
            {
                if ((permissions & bit) != bit)
                {
                    text[index] = (byte)'-';
                }
                bit /= 2;
                index++;
            }

            return RHz.HD(text);
        }

        public int GetFlags()
        {
            return attributeFlags;
        }

        public void SetFlags(int value)
        {
            attributeFlags = value;
        }

        public long GetAccessTime()
        {
            return accessTime;
        }

        public void SetAccessTime(long value)
        {
            accessTime = value;
        }

        public int GetAccessTimeNanos()
        {
            return accessTimeNanos;
        }

        public void SetAccessTimeNanos(int value)
        {
            accessTimeNanos = value;
        }

        public string GetAcl()
        {
            return acl;
        }

        public void SetAcl(string value)
        {
            acl = value;
        }

        public long GetAllocationSize()
        {
            return allocationSize;
        }

        public void SetAllocationSize(long value)
        {
            allocationSize = value;
        }

        public int GetAttribBits()
        {
            return attribBits;
        }

        public void SetAttribBits(int value)
        {
            attribBits = value;
        }

        public int GetAttribBitsValid()
        {
            return attribBitsValid;
        }

        public void SetAttribBitsValid(int value)
        {
            attribBitsValid = value;
        }

        public long GetCreateTime()
        {
            return createTime;
        }

        public void SetCreateTime(long value)
        {
            createTime = value;
        }

        public int GetCreateTimeNanos()
        {
            return createTimeNanos;
        }

        public void SetCreateTimeNanos(int value)
        {
            createTimeNanos = value;
        }

        public long GetSize()
        {
            return size;
        }

        public void SetSize(long value)
        {
            size = value;
        }

        public int GetFileType()
        {
            return type;
        }

        public void SetFileType(int value)
        {
            type = value;
        }

        public string GetGroup()
        {
            return group;
        }

        public void SetGroup(string value)
        {
            group = value;
        }

        public bool IsDirectory()
        {
            return isDirectory;
        }

        public void SetDirectory(bool value)
        {
            isDirectory = value;
        }

        public bool IsLink()
        {
            return isLink;
        }

        public void SetLink(bool value)
        {
            isLink = value;
        }

        public int GetLinkCount()
        {
            return linkCount;
        }

        public void SetLinkCount(int value)
        {
            linkCount = value;
        }

        public string GetUntranslatedName()
        {
            return untranslatedName;
        }

        public void SetUntranslatedName(string value)
        {
            untranslatedName = value;
        }

        public string GetMimeType()
        {
            return mimeType;
        }

        public void SetMimeType(string value)
        {
            mimeType = value;
        }

        public long GetModifyTime()
        {
            return modifyTime;
        }

        public void SetModifyTime(long value)
        {
            modifyTime = value;
        }

        public int GetModifyTimeNanos()
        {
            return modifyTimeNanos;
        }

        public void SetModifyTimeNanos(int value)
        {
            modifyTimeNanos = value;
        }

        public string GetOwner()
        {
            return owner;
        }

        public void SetOwner(string value)
        {
            owner = value;
        }

        public int GetPermissions()
        {
            return permissions;
        }

        public void SetPermissions(int value)
        {
            permissions = value;
        }

        /// <summary>
        /// Octal text of the whole value, type bits included: 33188 gives "100644", 420 gives
        /// "644".
        /// </summary>
        public string GetPermissionsOctal()
        {
            return Convert.ToString(permissions, 8);
        }

        /// <summary>
        /// When RHz.Lx(value) is true, permissions becomes 0. Otherwise value is parsed as base 8,
        /// so "755" gives 493, and Convert.ToInt32 throws FormatException on a digit such as 8 or
        /// 9.
        /// </summary>
        public void SetPermissionsOctal(string value)
        {
            if (RHz.Lx(value))
            {
                permissions = 0;
                return;
            }
            permissions = Convert.ToInt32(value, 8);
        }


        public int GetTextHint()
        {
            return textHint;
        }

        public void SetTextHint(int value)
        {
            textHint = value;
        }

        /// <summary>
        /// Shallow copy via MemberwiseClone; every field is a value type or a string, so the copy
        /// shares no mutable object with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

}
