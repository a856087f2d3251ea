using System;
using System.IO;

namespace Ixvazo
{

	/// <summary>
	/// An entry of a zip archive with its sizes, times, attributes and encryption settings.
	/// </summary>
	internal sealed class ZipEntry
	{

		/// <summary>
		/// uncompressed
		/// </summary>
		public const int MethodStored = 0;
		public const int MethodShrunk = 1;
		public const int MethodReduced = 2;
		public const int MethodImploded = 3;
		public const int AesNone = 0;
		public const int MethodDeflate = 8;
		public const int MethodDeflate64 = 9;
		public const int MethodPpmd = 98;
		public const int MethodBzip2 = 12;
		public const int MethodAes = 99;
		/// <summary>
		/// FlagAttributes and FlagExtra share the value 32, so they cannot be told apart as bits.
		/// </summary>
		public const int FlagModified = 1;
		public const int FlagAccessed = 2;
		public const int FlagCreated = 4;
		public const int FlagLocal = 16;
		public const int FlagAttributes = 32;
		public const int FlagExtra = 32;
		/// <summary>
		/// Sentinel for fields that have not been set.
		/// </summary>
		public const int NoValue = -1;
		public const int Version10 = 10;
		public const int Version20 = 20;
		/// <summary>
		/// version needed to extract
		/// </summary>
		public const int Version45 = 45;
		public const int ModeRead = 1;
		public const int ModeWrite = 2;
		public const int ModeUpdate = 3;
		public const int ModeNone = 0;
		public const int ModeUse = 1;
		public const int ModeSave = 2;
		public const int StatusPending = 1;
		public const int StatusDone = 2;
		private string passwordEncoding = "";
		private string fileName;
		private string encodedPassword = "";
		private int encryptionStrength;
		private int attributes;
		/// <summary>
		/// Defaults to Deflate, method 8.
		/// </summary>
		private int compressionMethod = 8;
		private int compressionLevel = 4;
		private int encryptionMode;
		private int versionMadeBy;
		/// <summary>
		/// Stays -1 until it is set.
		/// </summary>
		private long uncompressedSize = -1;
		public long ArchiveLength = -1;
		private long compressedSize = -1;
		private long headerOffset = -1;
		private int crc = -1;
		private bool utf8Name;
		private bool included;
		private bool directory;
		private bool temporary;
		private long lastModified;
		private int dosTime;
		private int versionNeeded = 20;
		private bool zip64;
		private byte[] extraData = new byte[0];
		private byte[] passwordVerifier;
		private string comment = "";
		private int diskNumber = -1;
		private int aesVersion;
		/// <summary>
		/// Clone shares this array with the copy.
		/// </summary>
		private byte[] defaultBytes = PlatformInfo.EmptyBytes;


		public ZipEntry()
		{
		}

		/// <param name="name"> name of the entry </param>
		public ZipEntry(string name)
		{
			fileName = name;
		}

		/// <summary>
		/// GetVersionNeeded reports Version45 whenever this is true.
		/// </summary>
		public bool UsesZip64()
		{
			return zip64;
		}

		/// <param name="value"> if <code>true</code>, a ZIP64 structure should be generated for the file </param>
		public void SetZip64(bool value)
		{
			zip64 = value;
		}


		public string GetFileName()
		{
			return fileName;
		}
		/// <param name="name"> the filename to set. </param>
		public void SetFileName(string name)
		{
			fileName = name;
		}

		/// <returns> the compression method. </returns>
		public int GetCompressionMethod()
		{
			return compressionMethod;
		}
		/// <param name="method"> the compression method to set. </param>
		public void SetCompressionMethod(int method)
		{
			compressionMethod = method;
		}

		/// <returns> the compression level. </returns>
		public int GetCompressionLevel()
		{
			return compressionLevel;
		}

		/// <param name="level"> the compression level to set. </param>
		public void SetCompressionLevel(int level)
		{
			compressionLevel = level;
		}

		/// <returns> the compression method, or the AES method if the entry is AES encrypted </returns>
		public int GetEffectiveMethod()
		{
			if (!this.IsAesEncrypted())
			{
				return compressionMethod;
			}
			return MethodAes;
		}

		public byte[] GetDefaultBytes()
		{
			return defaultBytes;
		}

		public void SetDefaultBytes(byte[] value)
		{
			defaultBytes = value;
		}

		/// <returns> the uncompressed size </returns>
		public long GetUncompressedSize()
		{
			return uncompressedSize;
		}

		/// <param name="size"> the uncompressed size to set. </param>
		public void SetUncompressedSize(long size)
		{
			uncompressedSize = size;
		}

		public bool IsTemporary()
		{
			return this.temporary;
		}

		public void SetTemporary(bool value)
		{
			this.temporary = value;
		}

		/// <returns> the compressed size. </returns>
		public long GetCompressedSize()
		{
			return compressedSize;
		}

		/// <param name="size"> the compressed size to set. </param>
		public void SetCompressedSize(long size)
		{
			compressedSize = size;
		}

		/// <returns> the offset of the local header. </returns>
		public long GetHeaderOffset()
		{
			return headerOffset;
		}

		/// <param name="offset"> the offset of the local header to set. </param>
		public void SetHeaderOffset(long offset)
		{
			headerOffset = offset;
		}

		public bool IsIncluded()
		{
			return included;
		}

		public void SetIncluded(bool value)
		{
			included = value;
		}

		/// <summary>
		/// Mode 2 is AES, 1 is the vendor-field form set by ReadAeVendorField, and 0 is none.
		/// </summary>
		public bool IsAesEncrypted()
		{
			return encryptionMode == 2;
		}

		public bool IsAesVersion2()
		{
			return encryptionMode == 2 && aesVersion == 2;
		}

		/// <summary>
		/// True only for an included entry with no encryption mode at all.
		/// </summary>
		public bool IsIncludedUnencrypted()
		{
			return included && encryptionMode == 0;
		}

		/// <param name="value"> AES encryption is used if <code>true</code> </param>
		public void SetAesEncryption(bool value)
		{
			encryptionMode = value ? 2 : 0;
		}

		public bool IsEncrypted()
		{
			return this.IsAesEncrypted() || IsAesLegacy();
		}

		/// <summary>
		/// Mode 1 counts as encrypted only with a strength of 1 to 3.
		/// </summary>
		public bool IsAesLegacy()
		{
			return encryptionMode == 1 && (encryptionStrength == 1 || encryptionStrength == 2 || encryptionStrength == 3);
		}

		/// <param name="strength"> the AES strength to set. </param>
		public void SetAesStrength(int strength)
		{
			encryptionMode = 2;
			if (strength == 1)
			{
				encryptionStrength = 1;
			}
			else if (strength == 2)
			{
				encryptionStrength = 2;
			}
			else if (strength == 3)
			{
				encryptionStrength = 3;
			}
		}

		/// <returns> the encryption strength. </returns>
		public int GetEncryptionStrength()
		{
			return encryptionStrength;
		}

		/// <param name="strength"> the encryption strength to set. </param>
		public void SetEncryptionStrength(int strength)
		{
			encryptionStrength = strength;
		}

		public bool IsUtf8Name()
		{
			return utf8Name;
		}

		public void SetUtf8Name(bool value)
		{
			utf8Name = value;
		}

		/// <returns> the password verifier </returns>
		public byte[] GetPasswordVerifier()
		{
			return passwordVerifier;
		}

		/// <param name="value"> the password verifier to set </param>
		public void SetPasswordVerifierBytes(byte[] value)
		{
			passwordVerifier = value;
		}


		/// <param name="encoding"> the encoding of the password </param>
		public void SetPasswordEncoding(string encoding)
		{
			passwordEncoding = encoding;
		}

		/// <param name="password"> the password </param>
		public void SetEncodedPassword(string password)
		{
			encodedPassword = password;
		}

		/// <summary>
		/// An empty password gives an empty array; with no encoding named the default conversion is
		/// used.
		/// </summary>
		public byte[] GetPassword()
		{
			if (encodedPassword.Equals(""))
			{
				return new byte[0];
			}
			if (passwordEncoding.Equals(""))
			{
				return StringHelper.GetBytes(encodedPassword);
			}
			return StringHelper.GetBytes(encodedPassword, passwordEncoding);
		}

		/// <param name="value"> the crc value </param>
		public void SetCrc(int value)
		{
			crc = value;
		}

		/// <returns> the crc value </returns>
		public int GetCrc()
		{
			return crc;
		}

		/// <returns> the extraData </returns>
		public byte[] GetExtraData()
		{
			return extraData;
		}

		/// <param name="data"> the extraData to set </param>
		public void SetExtraData(byte[] data)
		{
			extraData = data;
		}


		/// <returns> the disk number </returns>
		public int GetDiskNumber()
		{
			return diskNumber;
		}

		/// <param name="number"> the disk number to set </param>
		public void SetDiskNumber(int number)
		{
			diskNumber = number;
		}

		/// <returns> the archive length </returns>
		public long GetArchiveLength()
		{
			return ArchiveLength;
		}

		/// <param name="length"> the archive length to set </param>
		public void SetArchiveLength(long length)
		{
			ArchiveLength = length;
			// 0xFFFFFFFE and above no longer fit the 32-bit fields, so the entry switches to
			// ZIP64; it never switches back.
			if (ArchiveLength > 4294967294L)
			{
				SetZip64(true);
			}
		}

		/// <returns> the attributes </returns>
		public int GetAttributes()
		{
			return attributes;
		}

		/// <param name="value"> the attributes to set </param>
		public void SetAttributes(int value)
		{
			attributes = value;
		}

		/// <param name="value"> the attributes to add </param>
		public void AddAttributes(int value)
		{
			attributes |= value;
		}

		/// <returns> the isDirectory </returns>
		public bool IsDirectory()
		{
			return directory;
		}

		/// <param name="value"> the isDirectory to set </param>
		public void SetDirectory(bool value)
		{
			directory = value;
		}

		public string GetComment()
		{
			return comment;
		}

		public void SetComment(string value)
		{
			comment = value;
		}

		/// <returns> the minVersionRequired </returns>
		public int GetVersionNeeded()
		{
			if (zip64)
			{
				return Version45;
			}
			return versionNeeded;
		}

		/// <param name="version"> the minVersionRequired to set </param>
		public void SetVersionNeeded(int version)
		{
			versionNeeded = version;
		}


		/// <returns> the version made by </returns>
		public int GetVersionMadeBy()
		{
			return versionMadeBy;
		}

		/// <param name="version"> the version made by to set </param>
		public void SetVersionMadeBy(int version)
		{
			versionMadeBy = version;
		}



		/// <summary>
		/// Reads the AES settings from the extra data </summary>
		/// <param name="data"> the 7 bytes of the AES extra data field </param>
		/// <exception cref="IOException"> if the data is not recognized </exception>
		public void ReadAesExtraField(byte[] data)
		{
			if (data.Length != 7)
			{
				throw new IOException("AES: Unrecognized format for extra data.");
			}

			// Only versions 1 and 2 are accepted; anything else throws.
			aesVersion = ZipArchive3.ReadInt16(data, 0);
			if (aesVersion != 1 && aesVersion != 2)
			{
				throw new IOException("AES: Unknown specification. [" + aesVersion.ToString() + "]");
			}
			// The vendor id is read but not checked.
			ZipArchive3.ReadInt16(data, 2); // extras

			encryptionStrength = data[4];

			// Replaces the method with the real one the AES data names.
			this.SetCompressionMethod(ZipArchive3.ReadInt16(data, 5));
		}

		/// <summary>
		/// Reads the encryption settings from the extra data </summary>
		/// <param name="data"> the extra data </param>
		public void ReadAeVendorField(byte[] data)
		{
			int version = ZipArchive3.ReadInt16(data, 0);
			int algorithm = ZipArchive3.ReadInt16(data, 2);
			ZipArchive3.ReadInt16(data, 4);
			ZipArchive3.ReadInt16(data, 6);

			if (version == 2)
			{
				encryptionMode = 1;

				if (algorithm == 26126)
				{
					encryptionStrength = 1;
				}
				else if (algorithm == 26127)
				{
					encryptionStrength = 2;
				}
				else if (algorithm == 26128)
				{
					encryptionStrength = 3;
				}
			}
		}

		/// <summary>
		/// Appends the AES extra data field (11 bytes) to the extra data </summary>
		public void AppendAesExtraField()
		{
			byte[] field = new byte[] {0x01, 0x99, 0x07, 0x00,
			0x02, 0x00, (byte) 'A', (byte)'E', (byte)encryptionStrength, (byte)(compressionMethod & 0xff), (byte)((compressionMethod >> 8) & 0xff)};

			byte[] combined = new byte[extraData.Length + 11];
			SystemUtils.CopyElements(extraData, 0, combined, 0, extraData.Length);

			SystemUtils.CopyElements(field, 0, combined, extraData.Length, 11);

			extraData = combined;
		}

		/// <summary>
		/// Returns the time in the 32 bit dos format. </summary>
		/// <returns> the dos time </returns>
		public int GetDosTime()
		{
			// An explicitly set dos time wins over lastModified until a SetLastModified call
			// clears it.
			if (dosTime != 0)
			{
				return dosTime;
			}
			System.DateTime time = new System.DateTime(TimeConverter.FromUnixMillis(lastModified));
			// dos time cannot represent times before 1980, translate this to the minimum possible
			// time, which is 1980-01-01 00:00
			if (time.Year < 1980)
			{
				return 0;
			}
			// The year has 7 bits, which gives 1980 to 2107; seconds keep 2-second steps. Example:
			// 2000-03-04 05:06:08 gives 20<<25 | 3<<21 | 4<<16 | 5<<11 | 6<<5 | 4.
			return (((time.Year - 1980) & 0x7f) << 25) |
			((time.Month << 21)) |
			((time.Day << 16)) |
			((time.Hour << 11)) |
			((time.Minute << 5)) |
			((time.Second >> 1));
		}

		/// <summary>
		/// Sets time to the current time. Resets the dos time. 
		/// </summary>
		public void SetLastModifiedNow()
		{
			// reset if set explicitly
			dosTime = 0;
			lastModified = TimeConverter.ToUnixMillis(System.DateTime.Now.Ticks);
		}

		/// <summary>
		/// Sets the time in milliseconds. Resets the dos time. </summary>
		/// <param name="time"> the time in milliseconds. </param>
		public void SetLastModified(long time)
		{
			// reset if set explicitly
			dosTime = 0;
			lastModified = time;
		}

		/// <summary>
		/// Sets the dos time. </summary>
		/// <param name="value"> the time in the dos format. </param>
		public void SetDosTime(int value)
		{
			dosTime = value;
		}

		/// <returns> the time in milliseconds. </returns>
		public long GetLastModified()
		{
			if (dosTime != 0)
			{
				return ConvertDosTime(dosTime);
			}
			return lastModified;
		}

		/// <returns> the dos time converted to milliseconds. </returns>
		public long ConvertDosTime(int value)
		{
			// Stored seconds count in 2-second steps; a raw field value of 30 or more is wrapped
			// by % 60.
			int seconds = 2 * (value & 0x1f);
			int minutes = (value >> 5) & 0x3f;
			int hours = (value >> 11) & 0x1f;
			int day = (value >> 16) & 0x1f;
			int month = (value >> 21) & 0xf;
			int year = ((value >> 25) & 0x7f) + 1980;

			try
			{
				seconds = seconds % 60;
				System.DateTime t = new System.DateTime(year, month, day, hours, minutes, seconds);
				return TimeConverter.ToUnixMillis(t.Ticks);
			}
			catch
			{
				// illegal arguments: could be thrown if fields are out of bounds
				return lastModified;
			}
		}



		public object Clone()
		{
			try
			{
				ZipEntry copy = (ZipEntry)System.Activator.CreateInstance(GetType());
				copy.passwordEncoding = passwordEncoding;
				copy.fileName = fileName;
				copy.encodedPassword = encodedPassword;
				copy.encryptionStrength = encryptionStrength;
				copy.attributes = attributes;
				copy.encryptionMode = encryptionMode;
				copy.compressionMethod = compressionMethod;
				copy.compressionLevel = compressionLevel;
				copy.versionMadeBy = versionMadeBy;
				copy.uncompressedSize = uncompressedSize;
				copy.compressedSize = compressedSize;
				copy.headerOffset = headerOffset;
				copy.utf8Name = utf8Name;
				copy.included = included;
				copy.directory = directory;
				copy.temporary = this.temporary;
				copy.lastModified = lastModified;
				copy.dosTime = dosTime;
				copy.crc = crc;
				copy.versionNeeded = versionNeeded;
				copy.zip64 = zip64;
				// The extra data, verifier and default bytes arrays are shared with the copy, not
				// copied.
				copy.extraData = extraData;
				copy.passwordVerifier = passwordVerifier;
				copy.comment = comment;
				copy.ArchiveLength = ArchiveLength;
				copy.diskNumber = diskNumber;
				copy.aesVersion = aesVersion;
				copy.defaultBytes = defaultBytes;

				return copy;
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex);
			}
		}


	}
}
