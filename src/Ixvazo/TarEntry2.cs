/*
 * Holds the metadata of one tar entry: names, owner, group, times, sizes, type, link name, an
 * 8-byte mode field and a data source that may be a file path, a stream or bytes in memory. Every
 * constructor sets permissions "644". GetDataStream serves non-empty dataBytes before dataSource.
 */
using System;

namespace Ixvazo
{
	internal class TarEntry2 : AtomBase
	{
		/// <summary>
		/// Codes for entryType; SetEntryType also updates isDirectory for codes 1 to 3.
		/// </summary>
		public const int TypeRegularFile = 0;
		public const int TypeHardLink = 1;
		public const int TypeSymbolicLink = 2;
		public const int TypeDirectory = 3;

		public static byte[] EncodeMode(byte[] c)
		{
			byte[] encoded = new byte[8];
			EncodeModeInto(c, encoded);
			return encoded;
		}

		/// <summary>
		/// Writes the ASCII digits '0','1','0','0', then the three permission bytes from c, then a
		/// zero byte. For example "644" gives "0100644\0". d needs at least 8 bytes and c at least
		/// 3.
		/// </summary>
		public static void EncodeModeInto(byte[] c, byte[] d)
		{
			d[0] = 0x30;
			d[1] = 0x31;
			d[2] = 0x30;
			d[3] = 0x30;
			d[4] = c[0];
			d[5] = c[1];
			d[6] = c[2];
			d[7] = 0;
		}

		private int groupId = -1;

		private string userName = "";
		private string entryName = "";

		private bool isDirectory;
		private bool extendedFormat;
		private string filePath = "";
		private string linkName = "";
		private string groupName = "";
		private string magic = "";
		/// <summary>
		/// -1 means unset. GetSize treats any other value as a sign to return fileLength.
		/// </summary>
		private long declaredSize = -1;

		private long fileLength = -1;
		private int userId;
		private int entryType;

		private long lastModifiedTime;
		private long startPosition;
		private byte[] dataBytes = PlatformInfo.EmptyBytes;

		private byte[] modeBytes;
		private bool enabled = true;
		private byte[] paxHeader;
		private ByteStream2 dataSource;
		private ByteStream2 dataStream;
		private bool decoded;
		private byte[] checksumBytes = PlatformInfo.EmptyBytes;

		public TarEntry2(string c, string d)
		{
			entryName = c;
			filePath = d;
			SetPermissions("644");
		}

		public TarEntry2(string c, ByteStream2 d)
		{
			entryName = c;
			dataSource = d;
			SetPermissions("644");
		}

		public TarEntry2(string c)
		{
			filePath = c;
			entryName = GetBaseName(c);
			SetPermissions("644");
		}

		public TarEntry2()
		{
			SetPermissions("644");
		}

		public bool IsEnabled()
		{
			return enabled;
		}

		public bool IsDecoded()
		{
			return decoded;
		}

		public bool IsDirectory()
		{
			return isDirectory;
		}

		public int GetUserId()
		{
			return userId;
		}

		public string GetUserName()
		{
			return userName;
		}

		public long GetLastModifiedTime()
		{
			return lastModifiedTime;
		}

		public string GetEntryName()
		{
			return entryName;
		}

		public long GetDeclaredSize()
		{
			return declaredSize;
		}

		public int GetGroupId()
		{
			return groupId;
		}

		public long GetStartPosition()
		{
			return startPosition;
		}

		public string GetFilePath()
		{
			return filePath;
		}

		/// <summary>
		/// Example: after SetDeclaredSize(10) and SetFileLength(10) it returns 10. Without a
		/// declared size it returns the size of an existing file at filePath, else -1.
		/// </summary>
		public long GetSize()
		{
			if (declaredSize != -1)
			{
				return fileLength;
			}
			if ((new FilePath(filePath)).Exists())
			{
				return (new FilePath(filePath)).SizeInBytes;
			}
			return -1;
		}

		public int GetEntryType()
		{
			return entryType;
		}

		public string GetLinkName()
		{
			return linkName;
		}

		public ByteStream2 GetDataSource()
		{
			return dataSource;
		}

		public string GetGroupName()
		{
			return groupName;
		}

		public bool IsExtendedFormat()
		{
			return extendedFormat;
		}

		/// <summary>
		/// Reads the three permission digits at offset 4 of the field EncodeModeInto built, for
		/// example "644".
		/// </summary>
		public string GetModeString()
		{
			return StringHelper.GetUtf8String(modeBytes, 4, 3);
		}

		public byte[] GetHeaderBytes()
		{
			return modeBytes;
		}

		public byte[] GetPaxHeader()
		{
			return paxHeader;
		}

		public string GetMagic()
		{
			return magic;
		}

		public byte[] GetDataBytes()
		{
			return dataBytes;
		}

		public byte[] GetChecksumBytes()
		{
			return checksumBytes;
		}

		public void SetEnabled(bool c)
		{
			enabled = c;
		}

		public void SetDecoded(bool c)
		{
			decoded = c;
		}

		public void SetDirectory(bool c)
		{
			isDirectory = c;
		}

		public void SetUserId(int c)
		{
			userId = c;
		}

		public void SetUserName(string c)
		{
			userName = c;
		}

		public void SetLastModifiedTime(long c)
		{
			lastModifiedTime = c;
		}

		public void SetEntryName(string c)
		{
			entryName = c;
		}

		public void SetDeclaredSize(long c)
		{
			declaredSize = c;
		}

		public void SetGroupId(int c)
		{
			groupId = c;
		}

		public void SetStartPosition(long c)
		{
			startPosition = c;
		}

		public void SetFilePath(string c)
		{
			filePath = c;
		}

		public void SetFileLength(long c)
		{
			fileLength = c;
		}

		/// <summary>
		/// Code 1 clears isDirectory, codes 2 and 3 set it, and code 0 leaves it as it was.
		/// </summary>
		public void SetEntryType(int c)
		{
			entryType = c;
			if (c == 1)
			{
				isDirectory = false;
			}
			if (c == 2)
			{
				isDirectory = true;
			}
			if (c == 3)
			{
				isDirectory = true;
			}
		}

		public void SetLinkName(string c)
		{
			linkName = c;
		}

		public void SetDataSource(ByteStream2 c)
		{
			dataSource = c;
		}

		/// <summary>
		/// null is stored as "".
		/// </summary>
		public void SetGroupName(string c)
		{
			groupName = c == null ? "" : c;
		}

		public void SetExtendedFormat(bool c)
		{
			extendedFormat = c;
		}

		public void SetHeaderBytes(byte[] c)
		{
			modeBytes = c;
		}

		/// <summary>
		/// The text must encode to exactly three bytes, each '0' to '7': "755" is accepted, while
		/// "8" or "7555" throw error 129.
		/// </summary>
		public void SetPermissions(string c)
		{
			byte[] b = StringHelper.GetBytes(c);
			if (b.Length != 3)
			{
				throw new PgpException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
			}
			for (int i = 0; i < 3; i++)
			{
				if (b[i] < '0' || b[i] > '7')
				{
					throw new PgpException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
				}
			}
			modeBytes = EncodeMode(b);
		}

		public void SetPaxHeader(byte[] c)
		{
			paxHeader = c;
		}

		public void SetMagic(string c)
		{
			magic = c;
		}

		public void SetDataBytes(byte[] c)
		{
			dataBytes = c;
		}

		public void SetDataRange(byte[] c, int d, int f)
		{
			dataBytes = new byte[f];
			SystemUtils.CopyElements(c, d, dataBytes, 0, f);
		}

		/// <summary>
		/// null is ignored and the previous checksum kept.
		/// </summary>
		public void SetChecksumBytes(byte[] c)
		{
			if (c != null)
			{
				checksumBytes = c;
			}
		}

		/// <summary>
		/// Either separator counts: "a/b\\c.txt" gives "c.txt".
		/// </summary>
		public static string GetBaseName(string c)
		{
			int separatorIndex = FindSeparatorIndex(c);
			if (separatorIndex == -1)
			{
				return c;
			}
			return StringHelper.Substring(c, separatorIndex + 1);
		}

		protected internal static int FindSeparatorIndex(string c)
		{
			int backslashIndex = c.LastIndexOf('\\');
			return Math.Max(c.LastIndexOf('/'), backslashIndex);
		}

		public string GetChecksum()
		{
			return StringHelper.ToText(StringHelper.Encode(8, checksumBytes));
		}

		/// <summary>
		/// MemberwiseClone is shallow, so clones share the arrays and streams.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// The stream over dataBytes is created on first use and the same instance is returned
		/// afterwards; empty or null dataBytes fall back to dataSource.
		/// </summary>
		internal ByteStream2 GetDataStream()
		{
			if (dataBytes != null && dataBytes.Length != 0)
			{
				if (dataStream == null)
				{
					dataStream = new ByteArrayDataSource(dataBytes);
				}
				return dataStream;
			}
			return GetDataSource();
		}
	}
}
