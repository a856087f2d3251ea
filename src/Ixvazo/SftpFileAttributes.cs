/*
 * Holds one file's attribute record and converts it to and from the wire form. The ByteBuffer4
 * constructor reads a flags word and then only the fields whose bits are set, with the field set
 * and widths depending on the protocol version; WriteAttributes masks the flags to that version's
 * allowed bits and emits fields in the same order. Times are kept as seconds multiplied by
 * TimeScale, so reading multiplies and writing divides. The remaining methods are accessors plus
 * octal and textual views of the permission bits.
 */
using System;

namespace Ixvazo
{
	internal sealed class SftpFileAttributes
	{
		/// <summary>
		/// Returns 8 for versions up to three and 32 for all later ones, including any value above
		/// six.
		/// </summary>
		public static int ChooseBufferSize(int protocolVersion)
		{
			if (protocolVersion <= 3)
			{
				return 8;
			}
			return 32;
		}

		public const int ValueOne = 1;
		public const int AttrUidGid = 2;
		public const int ValueThree = 3;
		public const int AttrPermissions = 4;
		public const int ValueFive = 5;
		public const int ValueSix = 6;
		public const int ValueSeven = 7;
		public const int ValueEight = 8;
		public const int ValueNine = 9;
		public const int FxfRead = 1;
		public const int FxfWrite = 2;
		public const int FxfAppend = 4;
		public const int FxfCreate = 8;
		public const int FxfTruncate = 16;
		public const int FxfExclusive = 32;
		public const int FlagBit64 = 64;
		public const int FlagBit128 = 128;
		public const int FlagBit256 = 256;
		public const int FlagBit512 = 512;
		public const int FlagBit1024 = 1024;
		public const int FlagBit2048 = 2048;
		public const int FlagBit4096 = 4096;
		public const int FlagBit8192 = 8192;
		public const int FlagBit16384 = 16384;
		public const int FlagBit32768 = 32768;
		/// <summary>
		/// These masks pick the flag bits each version may write: 15 keeps bits 1 to 8, 509 keeps
		/// 1, 4 and 8 but drops 2 and adds 16 through 256, 1021 adds 512, and 31741 adds 2048
		/// through 16384 but leaves out 1024 and 32768.
		/// </summary>
		public const int MaskLevelThree = 15;
		public const int MaskLevelFour = 509;
		public const int MaskLevelFive = 1021;
		public const int MaskLevelSix = 31741;
		public const int MaskBits4799 = 4799;
		public const int MaskAll16 = 65535;
		public const int MaskExtendedFlags = 2048;
		public const int MaskBit1024 = 1024;
		public const int MaskBit512 = 512;
		public const int MaskBits448 = 448;
		public const int MaskBit256 = 256;
		public const int MaskBit128 = 128;
		public const int MaskBit64 = 64;
		public const int MaskBits56 = 56;
		public const int MaskBit32 = 32;
		public const int MaskBit16 = 16;
		public const int MaskBit8 = 8;
		public const int MaskBits7 = 7;
		public const int MaskBit4 = 4;
		public const int MaskBit2 = 2;
		public const int MaskBit1 = 1;
		public const int MaskTypeBits = 61440;
		public const int MaskHasComment = 4096;
		public const int MaskBit8192Set = 8192;
		public const int MaskBit16384Set = 16384;
		public const int MaskBits24576 = 24576;
		public const int MaskBit32768Set = 32768;
		public const int MaskBits40960 = 40960;
		public const int MaskBits49152 = 49152;
		public const int MaskBit512Alt = 512;
		public const int MaskBits33279 = 33279;
		/// <summary>
		/// Compared against the signed flags word after both widen to long; a negative flags value
		/// sign-extends, so its top bit still matches.
		/// </summary>
		public static uint ExtendedBit = 2147483648u;
		/// <summary>
		/// Multiplier between wire seconds and stored times: 5 seconds read becomes 5000, and 5999
		/// stored writes back as 5.
		/// </summary>
		public static long TimeScale = 1000;
		internal int flags = 0;
		internal bool isVersion2 = false;
		internal bool isVersion3 = false;
		internal long size;
		internal long extendedSize;
		/// <summary>
		/// Read from the type byte for version four and later, and the source of the d and l
		/// markers in GetPermissionString.
		/// </summary>
		internal int version = 1;
		internal int permissionBits;
		internal long accessTime;
		internal int accessTimeNanos;
		internal long modifyTime;
		internal int modifyTimeNanos;
		internal long createTime;
		internal int createTimeNanos;
		internal int uid;
		internal int gid;
		internal int extensionFlags;
		internal int extraNumber;
		internal string ownerName = "";
		internal string groupName = "";
		internal string comment = "";
		internal string extraLabel = "";
		internal string extraValue = "";
		internal SftpFileAttributes()
		{ }
		internal SftpFileAttributes(ByteBuffer4 buffer, int protocolVersion)
		{
			this.flags = buffer.ReadInt32();
			if (protocolVersion >= ProtocolLevels.VersionFour)
			{
				// From version four on, a type byte follows the flags and the two booleans are set
				// from it; earlier versions derive them from permission bits further down.
				this.version = buffer.ReadByte();
				this.isVersion2 = this.version == 2;
				this.isVersion3 = this.version == 3;
			}
			if ((this.flags & 1) == 1)
			{
				this.size = buffer.ReadInt64();
			}
			if (protocolVersion >= ProtocolLevels.VersionSix)
			{
				if ((this.flags & 1024) == 1024)
				{
					this.extendedSize = buffer.ReadInt64();
				}
			}
			// Before version four, bit 2 carries numeric user and group ids, kept here as decimal
			// text so both layouts share the name fields; from four on, bit 128 carries them as
			// strings.
			if (protocolVersion < ProtocolLevels.VersionFour)
			{
				if ((this.flags & 2) == 2)
				{
					int ownerId = buffer.ReadInt32();
					this.ownerName = (ownerId) + "";
					int groupId = buffer.ReadInt32();
					this.groupName = (groupId) + "";
				}
			}
			else
			{
				if ((this.flags & 128) == 128)
				{
					this.ownerName = buffer.ReadString();
					this.groupName = buffer.ReadString();
				}
			}
			if ((this.flags & 4) == 4)
			{
				this.permissionBits = buffer.ReadInt32();
				if (protocolVersion < ProtocolLevels.VersionFour)
				{
					// The masked type bits of the permissions take the place of the type byte that
					// older versions lack.
					this.isVersion2 = (this.permissionBits & MaskTypeBits) == 16384;
					this.isVersion3 = (this.permissionBits & MaskTypeBits) == 40960;
				}
			}
			// Older versions pack two 32-bit second counts under bit 8, the second going into
			// createTime; later versions give each time its own bit and 64-bit seconds, each
			// followed by a 32-bit nanosecond value when bit 256 is set.
			if (protocolVersion < ProtocolLevels.VersionFour)
			{
				if ((this.flags & 8) == 8)
				{
					long accessSeconds = buffer.ReadInt32();
					this.accessTime = accessSeconds * TimeScale;
					long createSeconds = buffer.ReadInt32();
					this.createTime = createSeconds * TimeScale;
				}
			}
			else
			{
				if ((this.flags & 8) == 8)
				{
					this.accessTime = (buffer.ReadInt64() * TimeScale);
					if ((this.flags & 256) == 256)
					{
						this.accessTimeNanos = buffer.ReadInt32();
					}
				}
				if ((this.flags & 16) == 16)
				{
					this.modifyTime = (buffer.ReadInt64() * TimeScale);
					if ((this.flags & 256) == 256)
					{
						this.modifyTimeNanos = buffer.ReadInt32();
					}
				}
				if ((this.flags & 32) == 32)
				{
					this.createTime = (buffer.ReadInt64() * TimeScale);
					if ((this.flags & 256) == 256)
					{
						int createNanos = buffer.ReadInt32();
					}
				}
				if ((this.flags & 32768) == 32768)
				{
					long changeTime = buffer.ReadInt64();
					if ((this.flags & 256) == 256)
					{
						int changeNanos = buffer.ReadInt32();
					}
				}
			}
			if (protocolVersion >= ProtocolLevels.VersionFour)
			{
				if ((this.flags & 64) == 64)
				{
					this.comment = buffer.ReadString();
				}
			}
			// Bit 512 brings a numeric uid from version five, and a gid as well from version six.
			if (protocolVersion >= ProtocolLevels.VersionFive)
			{
				if ((this.flags & 512) == 512)
				{
					this.uid = buffer.ReadInt32();
					if (protocolVersion >= ProtocolLevels.VersionSix)
					{
						this.gid = buffer.ReadInt32();
					}
				}
			}
			if (protocolVersion >= ProtocolLevels.VersionSix)
			{
				if ((this.flags & 2048) == 2048)
				{
					this.extensionFlags = buffer.ReadByte();
				}
				if ((this.flags & 4096) == 4096)
				{
					this.extraLabel = buffer.ReadString();
				}
				if ((this.flags & 8192) == 8192)
				{
					this.extraNumber = buffer.ReadInt32();
				}
				if ((this.flags & 16384) == 16384)
				{
					this.extraValue = buffer.ReadString();
				}
			}
			// An extension block ends the record: a count followed by that many pairs of strings,
			// consumed without being kept.
			if ((this.flags & ExtendedBit) == ExtendedBit)
			{
				int count = buffer.ReadInt32();
				for (int index = 0; index < count; index++)
				{
					buffer.ReadString();
					buffer.ReadString();
				}
			}
		}
		public void WriteAttributes(ByteBuffer4 buffer, int protocolVersion)
		{
			// Only bits allowed for the given version are written, so other flags set on this
			// object never reach the wire; the masked value, not flags itself, decides every field
			// below.
			int mask = 0;
			if (protocolVersion >= ProtocolLevels.VersionSix)
			{
				mask = this.flags & MaskLevelSix;
			}
			else if (protocolVersion >= ProtocolLevels.VersionFive)
			{
				mask = this.flags & MaskLevelFive;
			}
			else if (protocolVersion >= ProtocolLevels.VersionFour)
			{
				mask = this.flags & MaskLevelFour;
			}
			else
			{
				mask = this.flags & MaskLevelThree;
			}
			buffer.AppendInt32(mask);
			if (protocolVersion >= ProtocolLevels.VersionFour)
			{
				// The version field is written back as the type byte, so for version four and
				// later it must hold the type value.
				buffer.AppendByteInt(this.version);
			}
			if ((mask & 1) == 1)
			{
				buffer.AppendInt64(this.size);
			}
			if (protocolVersion < ProtocolLevels.VersionFour)
			{
				if ((mask & 2) == 2)
				{
					// Empty names are replaced by "0" on this object itself, and text that
					// int.Parse rejects, such as "abc", is written as 0.
					if (this.ownerName.Length == 0)
					{
						this.ownerName = "0";
					}
					if (this.groupName.Length == 0)
					{
						this.groupName = "0";
					}
					try
					{
						buffer.AppendInt32(int.Parse(this.ownerName));
					}
					catch (System.Exception)
					{
						buffer.AppendInt32(0);
					}
					try
					{
						buffer.AppendInt32(int.Parse(this.groupName));
					}
					catch (System.Exception)
					{
						buffer.AppendInt32(0);
					}
				}
			}
			else
			{
				if ((mask & 128) == 128)
				{
					buffer.AppendString(this.ownerName);
					buffer.AppendString(this.groupName);
				}
			}
			if ((mask & 4) == 4)
			{
				buffer.AppendInt32(this.permissionBits);
			}
			if (protocolVersion < ProtocolLevels.VersionFour)
			{
				if ((mask & 8) == 8)
				{
					// Milliseconds are divided back to seconds and narrowed to 32 bits for the
					// older layout.
					buffer.AppendInt32((int)(this.accessTime / TimeScale));
					buffer.AppendInt32((int)(this.createTime / TimeScale));
				}
			}
			else
			{
				if ((mask & 8) == 8)
				{
					buffer.AppendInt64(this.accessTime / TimeScale);
					// Nanoseconds follow each time only when bit 256 is in the mask, matching how
					// the constructor reads them.
					if ((mask & MaskBit256) == MaskBit256)
					{
						buffer.AppendInt32(this.accessTimeNanos);
					}
				}
				if ((mask & 16) == 16)
				{
					buffer.AppendInt64(this.modifyTime / TimeScale);
					if ((mask & MaskBit256) == MaskBit256)
					{
						buffer.AppendInt32(this.modifyTimeNanos);
					}
				}
				if ((mask & 32) == 32)
				{
					buffer.AppendInt64(this.createTime / TimeScale);
					if ((mask & MaskBit256) == MaskBit256)
					{
						buffer.AppendInt32(this.createTimeNanos);
					}
				}
			}
			if (protocolVersion >= ProtocolLevels.VersionFour)
			{
				if ((mask & 64) == 64)
				{
					buffer.AppendString(this.comment);
				}
			}
			if (protocolVersion >= ProtocolLevels.VersionFive)
			{
				if ((mask & 512) == 512)
				{
					buffer.AppendInt32(this.uid);
					if (protocolVersion >= ProtocolLevels.VersionSix)
					{
						buffer.AppendInt32(this.gid);
					}
				}
			}
			if (protocolVersion >= ProtocolLevels.VersionSix)
			{
				// Bits 2048 to 16384 exist only at version six, and the mask for six admits them
				// all.
				if ((mask & MaskExtendedFlags) == MaskExtendedFlags)
				{
					buffer.AppendByteInt(this.extensionFlags);
				}
				if ((mask & MaskHasComment) == MaskHasComment)
				{
					buffer.AppendString(this.extraLabel);
				}
				if ((mask & 8192) == 8192)
				{
					buffer.AppendInt32(this.extraNumber);
				}
				if ((mask & 16384) == 16384)
				{
					buffer.AppendString(this.extraValue);
				}
			}
		}
		public string GetPermissionString()
		{
			// The template is then edited in place: position 0 gets the type marker and positions
			// 1 through 9 map to bits 256 down to 1.
			byte[] text = StringHelper.FromHexString("-rwxrwxrwx");
			if (this.isVersion2 || this.GetVersion() == 2)
			{
				text[0] = (byte)'d';
			}
			// Checked after the directory case, so when both hold the marker ends as 'l'.
			if (this.isVersion3 || this.GetVersion() == 3)
			{
				text[0] = (byte)'l';
			}
			int bit = MaskBit256;
			int position = 1;
			// Each bit whose permission is clear blanks its position; for 420 (octal 644) bits 64,
			// 16, 8, 2 and 1 are clear, so positions 3, 5, 6, 8 and 9 become '-'.
			while (bit > 0)
			{
				if ((bit & this.permissionBits) != bit)
				{
					text[position] = (byte)'-';
				}
				bit /= 2;
				position++;
			}
			return StringHelper.ToText(text);
		}
		public int GetFlags()
		{
			return this.flags;
		}
		public void SetFlags(int value)
		{
			this.flags = value;
		}
		public long GetSize()
		{
			return this.accessTime;
		}
		public void SetSize(long value)
		{
			this.accessTime = value;
		}
		public int GetAccessNanos()
		{
			return this.accessTimeNanos;
		}
		public void SetAccessNanos(int value)
		{
			this.accessTimeNanos = value;
		}
		public string GetComment()
		{
			return this.comment;
		}
		public void SetComment(string value)
		{
			this.comment = value;
		}
		public long GetExtendedSize()
		{
			return this.extendedSize;
		}
		public void SetExtendedSize(long value)
		{
			this.extendedSize = value;
		}
		public int GetUid()
		{
			return this.uid;
		}
		public void SetUid(int value)
		{
			this.uid = value;
		}
		public int GetGid()
		{
			return this.gid;
		}
		public void SetGid(int value)
		{
			this.gid = value;
		}
		public long GetModifyTime()
		{
			return this.modifyTime;
		}
		public void SetModifyTime(long value)
		{
			this.modifyTime = value;
		}
		public int GetModifyNanos()
		{
			return this.modifyTimeNanos;
		}
		public void SetModifyNanos(int value)
		{
			this.modifyTimeNanos = value;
		}
		public long GetAccessTime()
		{
			return this.size;
		}
		public void SetAccessTime(long value)
		{
			this.size = value;
		}
		public int GetVersion()
		{
			return this.version;
		}
		public void SetVersion(int value)
		{
			this.version = value;
		}
		public string GetGroupName()
		{
			return this.groupName;
		}
		public void SetGroupName(string value)
		{
			this.groupName = value;
		}
		public bool IsVersion2()
		{
			return this.isVersion2;
		}
		public void SetIsVersion2(bool value)
		{
			this.isVersion2 = value;
		}
		public bool IsVersion3()
		{
			return this.isVersion3;
		}
		public void SetIsVersion3(bool value)
		{
			this.isVersion3 = value;
		}
		public int GetExtraNumber()
		{
			return this.extraNumber;
		}
		public void SetExtraNumber(int value)
		{
			this.extraNumber = value;
		}
		public string GetExtraValue()
		{
			return this.extraValue;
		}
		public void SetExtraValue(string value)
		{
			this.extraValue = value;
		}
		public string GetExtraLabel()
		{
			return this.extraLabel;
		}
		public void SetExtraLabel(string value)
		{
			this.extraLabel = value;
		}
		public long GetCreateTime()
		{
			return this.createTime;
		}
		public void SetCreateTime(long value)
		{
			this.createTime = value;
		}
		public int GetCreateNanos()
		{
			return this.createTimeNanos;
		}
		public void SetCreateNanos(int value)
		{
			this.createTimeNanos = value;
		}
		public string GetOwnerName()
		{
			return this.ownerName;
		}
		public void SetOwnerName(string value)
		{
			this.ownerName = value;
		}
		public int GetPermissions()
		{
			return this.permissionBits;
		}
		public void SetPermissions(int value)
		{
			this.permissionBits = value;
		}
		public string GetPermissionsOctal()
		{
			// Renders octal digits, so 420 gives "644" and 0 gives "0".
			return System.Convert.ToString(this.permissionBits, 8);
		}
		public void SetPermissionsOctal(string value)
		{
			// Empty input clears all permission bits; otherwise the text is read as octal, so
			// "755" gives 493 and a non-octal digit makes Convert throw.
			if (StringHelper.IsEmpty(value))
			{
				this.permissionBits = 0;
				return;
			}
			this.permissionBits = System.Convert.ToInt32(value, 8);
		}
		public int GetExtensionFlags()
		{
			return this.extensionFlags;
		}
		public void SetExtensionFlags(int value)
		{
			this.extensionFlags = value;
		}
		public object Clone()
		{
			// Every field is a value type or a string, so the shallow copy shares no mutable state
			// with the original.
			return this.MemberwiseClone();
		}
	}
}
