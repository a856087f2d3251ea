using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Ixvazo
{
	internal sealed class LicenseCodec
	{
		public const int ResultSuccess = 0;
		public const int ResultKeyMissing = 1;
		public const int ResultKeyMismatch = 2;
		public const int ResultDataMismatch = 3;
		public const int ResultBadChecksum = 4;
		public const int ResultInvalidFormat = 5;
		public const int ResultUnsupportedEdition = 6;
		public const int ResultDigitMismatch = 7;
		public const int ResultUnknownType = 8;
		public const int ResultExpired = 9;
		public const int ResultTooLate = 12;
		public const int ResultTrialExpired = 13;
		public const int ResultEvalExpired = 14;
		public const int ResultUnknownEdition = 10;
		public const int ResultDateMismatch = 11;
		public const int ResultNullLicense = 17;
		public const int ResultTooShort = 18;
		public const int ResultNotSupported = 19;
		public const int ResultAccessDenied = 20;
		public const int ResultWrongProduct = 21;
		public const int ResultWrongDevice = 22;
		public const int ByteShiftBits = 24;
		public const int ResultReserved25 = 25;

		public const string LicenseNotActivatedMessage = "This system contains a license for {0} that has been installed but not activated.  You must run setup in order to activate the license on this system [code: {3} nodeid: {4}].";
		public const string TrialExpiredMessage = "This system contains a trial license for {0} that has expired.  Please visit {1} or email {2} for information on purchasing a license or extending your trial [code: {3} nodeid: {4}].";
		public const string NoValidLicenseMessage = "Could not find a valid license for using {0} on this system.  To obtain a trial license, please visit {1} or email {2} [code: {3} nodeid: {4}].";
		public const string BetaExpiredMessage = "The beta version of {0} used by this application has expired.\nPlease visit {1} for an updated version.";
		public const string RegistryErrorMessage = "Error reading registry: {0}";
		public const string NoLicenseFoundPathsMessage = "Could not find a valid license for using {0} on this system.  To obtain a trial license, please visit {1} or email {2} [code: {3} nodeid: {4}].If you believe you already have a license, please check the following path(s):{5}, {6}.";
		public const string ProductKeyRequiredMessage = "You must enter a valid Product Key in order to continue.";
		public const string InvalidProductKeyMessage = "Invalid product key [code: {0} nodeid: {1}].";
		public const string UserInputErrorMessage = "Error validating user input: {0}";
		public const string ContactSupportMessage = "Contact {0} for further help.";
		public const string LicenseDownloadErrorMessage = "Error downloading license: {0}";
		public const string LicenseWriteErrorMessage = "Error writing license: {0}";
		public const string LicenseWriteWarningMessage = "Warning writing license: {0}";
		public const string ManualActivationHintMessage = "\r\nPlease try to activate manually by going to:";
		public const string VerificationFailedMessage = "License verification failed [code: {0}]. Please try again.";
		public const string JdbcDriverNotFoundMessage = "Could not find {0}.jdbc.{1}.jar.";
		public const string LicenseCheckFailedMessage = "The license check failed for the following reason: {0}, code: {1}";
		public const string VersionInfoErrorMessage = "Failed to get system version information. [code: {0} nodeid: {1}]";
		public const string EvaluationNoticeMessage = "This application uses an evaluation version of the {0}. You may test it for a period of 30 days as specified in the Licensing Agreement. Further use requires a license. For more information, please visit {2}.";
		public const string ServerOsNotAllowedMessage = "This license can not be used in a Server Operating System [code: {1} nodeid: {2}]";

		public const string InstallSucceededMessage = "License installation succeeded.";

	    internal static bool ShouldUseClusterId()
	    {
	        return false;
	    }
		
		internal static byte[] Base32Alphabet;
		
		public static System.String DecodeHexString(System.String hex)
		{
			System.String result = "";
			if (hex == null || hex.Length == 0)
				return result;
			byte[] bytes = StringToUtf8Bytes(hex);
			byte[] decoded = HexDecode(bytes, bytes.Length);
			return BytesToUtf8String(decoded, 0, decoded.Length);
		}

		public static System.String BytesToUtf8String(byte[] bytes, int offset, int count)
		{
			return System.Text.Encoding.UTF8.GetString(bytes, offset, count);
		}

		public static byte[] StringToUtf8Bytes(System.String text)
		{
			return System.Text.Encoding.UTF8.GetBytes(text);
		}

		public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
		{
			System.Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		public static System.String CleanKeyString(System.String key)
		{
			byte[] bytes = StringToUtf8Bytes((key + "\x0000"));
			int length = CleanBase32Input(bytes, 0);
			return BytesToUtf8String(bytes, 0, length);
		}

		public static bool IsValidKeyChar(byte value)
		{
			switch (((char) value))
			{
				
				case 'A':
					return true;
				
				case 'C':
					return true;

				case 'D':
					return true;

				case 'E':
					return true;

				case 'V':
					return true;

				case 'X':
					return true;

				case 'Z':
					return true;

				case 'S':
					return true;

				case 'T':
					return true;
				
				case 'P':
					return true;

				case 'M':
					return true;

				default: 
					return false;
				
			}
		}

		public static bool IsXOrZ(byte value)
		{
			return value == 'X' || value == 'Z';
		}

		public static bool IsP(byte value)
		{
			return value == 'P';
		}

		public static bool IsDOrE(byte value)
		{
			return value == 'D' || value == 'E';
		}

		public static bool IsValidTypeChar(byte value)
		{
			switch (((char) value))
			{
				
				case 'A':
					return true;

				case 'B':
					return true;

				case 'C':
					return true;

				case 'D':
					return true;

				case 'V':
					return true;

				case 'Z':
					return true;

				default: 
					return false;
				
			}
		}

		public static bool IsCOrT(byte value)
		{
			return value == 'C' || value == 'T';
		}

		public static bool IsBOrZ(byte value)
		{
			return value == 'B' || value == 'Z';
		}
		
		internal static void TeaEncipher(uint[] block, uint[] key)
		{
			uint v0 = block[0];
			uint v1 = block[1];
			uint sum = 0U;
			uint delta = 2654435769;
			uint rounds = 32;
			while (rounds-- > 0)
			{
				sum += delta;
				v0 += (v1 << 4) + key[0] ^ v1 + sum ^ (v1 >> 5) + key[1];
				v1 += (v0 << 4) + key[2] ^ v0 + sum ^ (v0 >> 5) + key[3];
			}
			block[0] = v0;
			block[1] = v1;
		}
		
		internal static void TeaDecipher(uint[] block, uint[] key)
		{
			uint v0 = block[0];
			uint v1 = block[1];
			uint sum = 0U;
			uint delta = 2654435769;
			uint rounds = 32;
			sum = (uint) (delta << 5);
			while (rounds-- > 0)
			{
				v1 -= (v0 << 4) + key[2] ^ v0 + sum ^ (v0 >> 5) + key[3];
				v0 -= (v1 << 4) + key[0] ^ v1 + sum ^ (v1 >> 5) + key[1];
				sum -= delta;
			}
			block[0] = v0;
			block[1] = v1;
		}
		
		internal static uint ReadUInt32LE(byte[] buffer, int offset)
		{
			return (((((((uint) buffer[offset + 3] & 0xFF) * 256) + ((uint) buffer[offset + 2] & 0xFF)) * 256) + ((uint) buffer[offset + 1] & 0xFF)) * 256) + ((uint) buffer[offset] & 0xFF);
		}
		
		internal static void WriteUInt32LE(uint value, byte[] buffer, int offset)
		{
			buffer[offset++] = (byte) value;
			buffer[offset++] = (byte) (value >> 8 & 0xFF);
			buffer[offset++] = (byte) (value >> 16 & 0xFF);
			buffer[offset++] = (byte) (value >> 24 & 0xFF);
		}
		
		internal static void DecryptBlock(byte[] data, int offset, byte[] key)
		{
			uint[] block = new uint[2];
			uint[] keyWords = new uint[4];
			for (int i = 0; i < 2; i++)
				block[i] = ReadUInt32LE(data, offset + i * 4);
			for (int i = 0; i < 4; i++)
				keyWords[i] = ReadUInt32LE(key, i * 4);
			TeaDecipher(block, keyWords);
			for (int i = 0; i < 2; i++)
				WriteUInt32LE(block[i], data, offset + i * 4);
		}
		
		internal static void EncryptBlock(byte[] data, int offset, byte[] key)
		{
			uint[] block = new uint[2];
			uint[] keyWords = new uint[4];
			for (int i = 0; i < 2; i++)
				block[i] = ReadUInt32LE(data, offset + i * 4);
			for (int i = 0; i < 4; i++)
				keyWords[i] = ReadUInt32LE(key, i * 4);
			TeaEncipher(block, keyWords);
			for (int i = 0; i < 2; i++)
				WriteUInt32LE(block[i], data, offset + i * 4);
		}
		
		internal static void PackBits(byte[] data, int bitCount)
		{
			for (int bit = bitCount - 1; bit >= 0; --bit)
			{
				if ((data[bit / 8] & 1 << (bit % 8)) > 0)
					data[bit / 5] |= (byte) (1 << (bit % 5));
				else
					data[bit / 5] &= (byte) ~ (1 << (bit % 5));
				if (bit % 5 == 0)
					data[bit / 5] &= 0x1F;
			}
		}
		
		internal static void UnpackBits(byte[] data, int bitCount)
		{
			for (int bit = 0; bit < bitCount; ++bit)
			{
				if ((data[bit / 5] & 1 << (bit % 5)) > 0)
					data[bit / 8] |= (byte) (1 << (bit % 8));
				else
					data[bit / 8] &= (byte) ~ (1 << (bit % 8));
			}
		}
		
		static LicenseCodec()
		{
			Base32Alphabet = new byte[32] { 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, (byte) 'A', (byte) 'B', (byte) 'C', (byte) 'D', (byte) 'E', (byte) 'F', (byte) 'G', (byte) 'H', (byte) 'J', (byte) 'K', (byte) 'M', (byte) 'N', (byte) 'P', (byte) 'R', (byte) 'S', (byte) 'T', (byte) 'U', (byte) 'V', (byte) 'W', (byte) 'X', (byte) 'Y', (byte) 'Z' };
		}
		
		internal static byte ToAlphabetChar(byte value)
		{
			byte index = (byte) value;
			return Base32Alphabet[index % 32];
		}
		
		internal static sbyte FromAlphabetChar(byte value)
		{
			if (value >= (byte) 'a' && value <= (byte) 'z')
				value -= (byte) ' ';
			if (value == (byte) 'I')
				value = (byte) '1';
			if (value == (byte) 'L')
				value = (byte) '1';
			if (value == (byte) 'O')
				value = (byte) '0';
			if (value == (byte) 'Q')
				value = (byte) '0';
			for (sbyte index = 0; index < 32; ++index)
				if (value == Base32Alphabet[index])
					return index;
			return -1;
		}
		
		internal static byte ToUpperAscii(byte value)
		{
			if (value >= (byte) 'a' && value <= (byte) 'z')
				value -= (byte) ' ';
			return value;
		}
		
		protected internal static int CleanBase32Input(byte[] buffer, int start)
		{
			int read, write;
			read = write = start;
			while (buffer[read] != (byte) '\x0000')
			{
				sbyte digit = FromAlphabetChar(buffer[read]);
				if (- 1 != digit)
					buffer[write++] = ToAlphabetChar((byte) digit);
				else
					buffer[read] = (byte) '\x0000';
				++read;
			}
			for (int index = write; index < read; index++)
				buffer[index] = (byte) '\x0000';
			return write - start;
		}
		
		internal static byte[] EncodeBase32(byte[] data, int length)
		{
			while (length % 5 != 0)
				data[length++] = (byte) '\x0000';
			data[length] = (byte) '\x0000';
			int outputLength = length / 5 * 8;
			byte[] output = new byte[outputLength + 1];
			for (int i = 0; i < length; i++)
				output[i] = data[i];
			PackBits(output, length * 8);
			for (int i = 0; i < outputLength; i++)
				output[i] = ToAlphabetChar(output[i]);
			output[outputLength] = (byte) '\x0000';
			return output;
		}
		
		internal static int DecodeBase32(byte[] data)
		{
			int index;
			int length = CleanBase32Input(data, 0);
			while (length % 8 != 0)
				data[length++] = (byte) '0';
			for (index = 0; index < length; index++)
				data[index] = (byte) FromAlphabetChar(data[index]);
			int decodedLength = length / 8 * 5;
			UnpackBits(data, length * 5);
			return decodedLength;
		}
		
		protected internal static void AdjustChecksum(byte[] data, byte first, byte second)
		{
			for (int i = 0; i < 16; ++i)
				data[i] = (byte) (data[i] + (first - '0') + (second - '0'));
		}
		
		internal static byte[] ComputeChecksumBlock(byte[] data, byte[] suffix, byte[] key)
		{
			byte[] buffer = new byte[301];
			byte[] checksum = new byte[14];
			CopyBytes(data, 0, buffer, 0, data.Length);
			int length = CleanBase32Input(buffer, 0);
			if (length == 0)
				return checksum;
			if (suffix != null && suffix.Length > 0)
			{
				buffer[length++] = (byte) '*';
				int position = 0;
				position = length;
				while (position < buffer.Length - 1 && (position - length < suffix.Length && suffix[position - length] != (byte) '\x0000'))
				{
					buffer[position] = suffix[position - length];
					++position;
				}
				buffer[position] = (byte) '\x0000';
				length += CleanBase32Input(buffer, length);
			}
			while (length % 8 != 0)
				buffer[length++] = (byte) '\x0000';
			for (int block = 0; block < length / 8; ++block)
			{
				for (int i = 0; i < 8; ++i)
					checksum[i] ^= buffer[8 * block + i];
				EncryptBlock(checksum, 0, key);
			}
			return checksum;
		}
		
		internal static byte[] ComputeKeyHash(byte[] data, byte[] suffix, byte[] key)
		{
			byte[] hash = EncodeBase32(ComputeChecksumBlock(data, suffix, key), 8);
			hash[12] = (byte) '\x0000';
			return hash;
		}
		
		internal static System.String FormatProductKey(byte[] data, byte[] suffix, byte[] key)
		{
			byte[] hash = ComputeKeyHash(data, suffix, key);
			hash[13] = hash[11];
			hash[12] = hash[10];
			hash[11] = hash[9];
			hash[10] = hash[8];
			hash[9] = (byte) '-';
			hash[8] = hash[7];
			hash[7] = hash[6];
			hash[6] = hash[5];
			hash[5] = hash[4];
			hash[4] = (byte) '-';
			return BytesToUtf8String(hash, 0, 14);
		}

		public static int ValidateKeyHash(byte[] data, byte[] nodeId, byte[] checksum, byte[] key)
		{
			byte[] cleaned = new byte[31];
			int index = 0;
			while (index < cleaned.Length - 1 && checksum[index] != (byte) '\x0000')
			{
				cleaned[index] = checksum[index];
				++index;
			}
			cleaned[index] = (byte) '\x0000';
			CleanBase32Input(cleaned, 0);
			byte[] expected = ComputeKeyHash(data, nodeId, key);
			int allZero = 1;
			index = 0;
			while (index < (cleaned[6] == 0?6:12))
			{
				if (cleaned[index] != 0)
					allZero = 0;
				if (cleaned[index] == 0)
					return LicenseCodec.ResultKeyMissing;
				if (cleaned[index] != expected[index])
					return LicenseCodec.ResultKeyMismatch;
				++index;
			}
			if (cleaned[12] != 0)
				return LicenseCodec.ResultDataMismatch;
			if (allZero != 0)
				return LicenseCodec.ResultBadChecksum;
			return LicenseCodec.ResultSuccess;
		}

		public static System.String GetMachineName()
		{
			System.String name = System.Environment.MachineName;
			return name;
		}

		public static System.String GetMachineCode()
		{
			System.String name = "00000000";
            System.String platform = Ixvazo.PlatformDetector.GetPlatformName();
			if ("Mac".Equals(platform))
				return "11111111";
			try
			{
				name = GetMachineName();
			}
			catch (System.Exception)
			{
			}
			
			return ComputeNodeId(name);
		}

		public static System.String GetClusterId()
		{
		    return System.Environment.GetEnvironmentVariable("SSIS_CLUSTERID");
		}

		public static System.String GetClusterCode()
		{
			return ComputeNodeId(GetClusterId());
		}

		public static System.String ComputeNodeId(System.String name)
		{
			byte[] buffer = new byte[100]; byte[] nameBytes = StringToUtf8Bytes(name); CopyBytes(nameBytes, 0, buffer, 1, nameBytes.Length); buffer[0] = (byte) 'A';
			byte[] key = new byte[16]
			{
			    (byte) 'P', (byte) 'L', (byte) 'A', (byte) 'C', (byte) 'E', (byte) 'H', (byte) 'O', (byte) 'L',
			    (byte) 'D', (byte) 'E', (byte) 'R', (byte) '_', (byte) 'K', (byte) 'E', (byte) 'Y', (byte) '_'
			};

			return BytesToUtf8String(ComputeKeyHash(buffer, new byte[0], key), 0, 8);
		}
		
		public static byte[] HexEncode(byte[] data, int length)
		{
			byte[] digits = new byte[16] { 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, (byte) 'A', (byte) 'B', (byte) 'C', (byte) 'D', (byte) 'E', (byte) 'F' };
			for (int index = length - 1; index >= 0; --index)
			{
				byte value = data[index];
				data[2 * index + 1] = digits[value & 0x0F];
				value >>= 4;
				data[2 * index] = digits[value];
			}
			return data;
		}
		
		public static byte[] HexDecode(byte[] data, int length)
		{
			for (int index = 0; index < length / 2; index++)
			{
				byte digit = (byte) data[2 * index];
				if (digit >= (byte) '0' && digit <= (byte) '9')
					data[index] = (byte) ((digit - '0') << 4);
				else if (digit >= (byte) 'A' && digit <= (byte) 'F')
					data[index] = (byte) ((digit - 'A' + 10) << 4);
				else
				{
					index = 0;
					while (index < length)
						data[index++] = 0;
					return data;
				}
				digit = (byte) data[2 * index + 1];
				if (digit >= (byte) '0' && digit <= (byte) '9')
					data[index] += (byte) (digit - '0');
				else if (digit >= (byte) 'A' && digit <= (byte) 'F')
					data[index] += (byte) ((digit - 'A' + 10));
				else
				{
					index = 0;
					while (index < length)
						data[index++] = 0;
					return data;
				}
			}
			return data;
		}
		
		public static byte[] BuildLicenseBlock(byte[] output, byte[] data, byte[] nodeId, byte[] key)
		{
			if (output != null)
				output[0] = 0;
			CleanBase32Input(data, 0);
			if (data[0] == 0)
				return output;
			byte[] hash = ComputeKeyHash(data, nodeId, key);
			int index = 0;
			index = 0;
			while (index < 40)
			{
				output[index] = data[index];
				++index;
			}
			index = 40;
			while (index < 48)
			{
				output[index] = nodeId[index - 40];
				++index;
			}
			index = 50;
			while (index < 62)
			{
				output[index] = hash[index - 50];
				++index;
			}
			output = HexEncode(output, 64);
			output[128] = 0;
			return output;
		}

		public static byte[] BuildHostLicenseBlock(byte[] output, byte[] data, byte[] key)
		{
			byte[] nodeId = null;

            if (LicenseCodec.ShouldUseClusterId())
                nodeId = StringToUtf8Bytes(GetClusterCode());
            else
                nodeId = StringToUtf8Bytes(GetMachineCode());
			return BuildLicenseBlock(output, data, nodeId, key);
		}

		public static int ValidateLicense(byte[] license, byte[] key, int expectedVersion)
		{
			if (license == null)
				return LicenseCodec.ResultNullLicense;
			if (license.Length - 1 < 128)
				return LicenseCodec.ResultNullLicense;
			license = HexDecode(license, 128);
			license[64] = 0;
			if (license[0] == 0)
				return LicenseCodec.ResultTooShort;
			byte[] payload = new byte[40];
			byte[] nodeId = new byte[9];
			byte[] checksum = new byte[16];
			int index = 0;
			index = 0;
			while (index < 40)
			{
				payload[index] = license[index];
				++index;
			}
			index = 40;
			while (index < 49)
			{
				nodeId[index - 40] = license[index];
				++index;
			}
			index = 50;
			while (index < 62)
			{
				checksum[index - 50] = license[index];
				++index;
			}
			int result = ValidateKeyHash(payload, nodeId, checksum, key);
			if (result != 0)
				return result;
			char type = (char) ToUpperAscii(license[5]);
			switch (type)
			{
				
				case 'A':
				case 'B':
				case 'D':
				case 'V':
				{
					byte[] deviceData = new byte[41];
					CopyBytes(license, 0, deviceData, 0, 40);
					deviceData[40] = 0;
					CleanBase32Input(deviceData, 0);
					if (BytesToUtf8String(deviceData, 0, deviceData.Length-1).Equals("N1RN1R"))
						return 24;
					return result;
				}
				
				case 'X':
				{
					byte[] machineCode = StringToUtf8Bytes(GetMachineCode());
					index = 0;
					while (index < 8)
					{
						if (machineCode[index] != license[40 + index])
							return LicenseCodec.ResultAccessDenied;
						++index;
					}
					return CheckExpiryDate(license);
				}
				
				case 'Z':
					return CheckExpiryDate(license);
				
				case 'C':
					if (expectedVersion == 0)
						return result;
					if (expectedVersion != 10 * (license[6] - '0') + license[7] - '0')
						return LicenseCodec.ResultDateMismatch;
					return LicenseCodec.ResultSuccess;
				
				default: 
					return LicenseCodec.ResultUnknownEdition;
				
			}
		}

		public static int CheckProductLetter(byte[] license, char product)
		{
			if (ToUpperAscii(license[5]) == (byte) 'V')
				return LicenseCodec.ResultSuccess;
			if (ToUpperAscii(license[3]) != product)
				return LicenseCodec.ResultWrongProduct;
			return LicenseCodec.ResultSuccess;
		}

		public static int CheckDeploymentLetter(byte[] license, char deployment)
		{
			if (ToUpperAscii(license[5]) == (byte) 'V')
				return LicenseCodec.ResultSuccess;
			if (ToUpperAscii(license[3]) != deployment)
				return LicenseCodec.ResultWrongProduct;
			return LicenseCodec.ResultSuccess;
		}

		public static int CheckTrialPeriod(byte[] license, int today)
		{
			if (!IsDOrE(ToUpperAscii(license[5])))
				return LicenseCodec.ResultSuccess;
			int expiry = GetExpiryDayNumber(license);
			if (today > expiry)
				return LicenseCodec.ResultTrialExpired;
			return LicenseCodec.ResultSuccess;
		}

		public static int CheckEvaluationPeriod(byte[] license, int today)
		{
			if (!IsDOrE(ToUpperAscii(license[5])))
				return LicenseCodec.ResultSuccess;
			int expiry = GetExpiryDayNumber(license);
			if (today > expiry)
				return LicenseCodec.ResultEvalExpired;
			return LicenseCodec.ResultSuccess;
		}

		public static int CheckExpiryDate(byte[] license)
		{
			license[license.Length - 1] = (byte) '\x0000';
			CleanBase32Input(license, 0);
			if (IsXOrZ(license[5]))
			{
				int term = 10 * (license[12] - '0') + (license[13] - '0');
				System.DateTime now = System.DateTime.Now;
				int today = DaysSince2000(now.Year, now.Month, now.Day);
				int year = 10 * (license[10] - '0') + (license[11] - '0') + 2000;
				int month = 10 * (license[6] - '0') + (license[7] - '0');
				int day = 10 * (license[8] - '0') + (license[9] - '0');
				int start = DaysSince2000(year, month, day);
				if (today >= start + term)
					return LicenseCodec.ResultExpired;
				if (today < start - term)
					return LicenseCodec.ResultTooLate;
			}
			return LicenseCodec.ResultSuccess;
		}

		public static int GetDaysRemaining(byte[] license)
		{
			license[license.Length - 1] = (byte) '\x0000';
			CleanBase32Input(license, 0);
			if (IsXOrZ(license[5]))
			{
				int term = 10 * (license[12] - '0') + (license[13] - '0');
				System.DateTime now = System.DateTime.Now;
				int today = DaysSince2000(now.Year, now.Month, now.Day);
				int year = 10 * (license[10] - '0') + (license[11] - '0') + 2000;
				int month = 10 * (license[6] - '0') + (license[7] - '0');
				int day = 10 * (license[8] - '0') + (license[9] - '0');
				int start = DaysSince2000(year, month, day);
				if (today >= start + term)
					return 0;
				if (today < start)
					return 0;
				return start + term - today;
			}
			return 0;
		}

		public static int GetTermMonths(byte[] license)
		{
			license[license.Length - 1] = (byte) '\x0000';
			CleanBase32Input(license, 0);
			if (IsXOrZ(license[5]))
				return 10 * (license[12] - '0') + (license[13] - '0');
			return 0;
		}

		public static int GetExpiryDayNumber(byte[] license)
		{
			if (license[0] == 0 || !IsDOrE(ToUpperAscii(license[5])))
				return -1;
			int offset = 10;
			int year = 1000 * (license[offset] - '0') + 100 * (license[offset + 1] - '0') + 10 * (license[offset + 2] - '0') + (license[offset + 3] - '0');
			int month = 10 * (license[offset + 4] - '0') + (license[offset + 5] - '0');
			int day = 10 * (license[offset + 6] - '0') + (license[offset + 7] - '0');
			System.DateTime expiry = new System.DateTime(year, month, day, 0, 0, 0, System.DateTimeKind.Utc);
			System.DateTime epoch = new System.DateTime(2000, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return (expiry - epoch).Days;
		}

		public static bool IsServerEdition(System.String key)
		{
			System.String edition = GetEditionCode(key);
			if (edition.Equals("SRRF"))
				return true;
			if (edition.Equals("1SRV"))
				return true;
			return false;
		}

		public static bool IsDeveloperEdition(System.String key)
		{
			System.String edition = GetEditionCode(key);
			return edition.Equals("1DEV");
		}

		public static System.String GetEditionCode(System.String key)
		{
			System.String edition = "";
			int start = 6;
			int length = key.Length;
			if (length > 6)
				if (key[6] == 'S' || key[6] == 'Z')
					if (key[7] == 'U')
						start = 12;
			if (length >= start + 4)
				edition = key.Substring(start, 4);
			if (edition.Contains("ENT"))
				return "ENT";
			if (edition.Contains("STD"))
				return "STD";
			if (edition.Contains("PRO") || edition.Contains("PR0"))
				return "PRO";
			if (edition.Equals("S1TE"))
				return "SITE";
			return edition;
		}

		private static int DaysSince2000(int year, int month, int day)
		{
			int[] monthDays = new int[12] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
			int days = 0;
			bool leap = (year - 2000) % 4 == 0;
			for (int m = 0; m < month - 1; ++m)
			{
				if (m == 1 & leap)
					days += 29;
				else
					days += monthDays[m];
			}
			return 365 * (year - 2000) + days + day;
		}
	}

	class PlatformDetector
	{
		public const System.String WindowsName = "Windows";
		public const System.String UnixName = "Unix";
		public const System.String MacName = "Mac";
		public const System.String EmptyName = "";
		
		public static System.String GetPlatformName()
		{
		    if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
		        System.Runtime.InteropServices.OSPlatform.Windows))
		    {
		        return WindowsName;
		    }
		    if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
		        System.Runtime.InteropServices.OSPlatform.Linux))
		    {
		        return UnixName;
		    }
		    if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
		        System.Runtime.InteropServices.OSPlatform.OSX))
		    {
		        return MacName;
		    }
		    return System.String.Empty;
		}
	}

	internal sealed class ObjectList2 : System.Collections.Generic.List<System.Object>
	{
		public ObjectList2()
		{
		}

		public ObjectList2(System.Collections.ICollection items)
		{
			foreach (System.Object item in items)
				Add(item);
		}
		
		public ObjectList2(int capacity) : base(capacity)
		{
		}
		
		public new void Clear()
		{
			base.Clear();
		}
		
		public new System.Int32 Add(System.Object item)
		{
			base.Add(item);
			return Count - 1;
		}
		
		public void AddRange(System.Collections.ICollection items)
		{
			foreach (System.Object item in items)
				Add(item);
		}
		
		public System.Object Duplicate()
		{
			ObjectList2 copy = new ObjectList2();
			foreach (System.Object item in this)
				copy.Add(item);
			return copy;
		}
		
		public System.Array ToTypedArray(System.Type elementType)
		{
			System.Object[] items = new System.Object[Count];
			for (int i = 0; i < Count; i++)
				items[i] = base[i];
			System.Array result = System.Array.CreateInstance(elementType, Count);
			System.Array.Copy(items, result, items.Length);
			return result;
		}
	}
	
	internal sealed class ObjectDictionary : System.Collections.Generic.Dictionary<System.Object, System.Object>, System.ICloneable
	{
		public System.Object Clone()
		{
			ObjectDictionary copy = new ObjectDictionary();
			foreach (System.Collections.Generic.KeyValuePair<System.Object, System.Object> entry in this)
				copy.Add(entry.Key, entry.Value);
			return copy;
		}
		
		public new System.Object this[System.Object key]
		{
			get
			{
				try
				{
					return base[key];
				}
				catch (System.Exception)
				{
					return null;
				}
			}
			set
			{
			    base[key] = value;
			}
		}

		public bool HasKey(System.Object key)
		{
			return ContainsKey(key);
		}
	}
	
	internal sealed class Clock
	{
		internal static long GetUnixTimeMilliseconds()
		{
			return (System.DateTime.UtcNow.Ticks - 621355968000000000L) / 10000;
		}
		
		internal static void CopyArray(System.Array source, int sourceIndex, System.Array destination, int destinationIndex, int length)
		{
			System.Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}
	}

	internal sealed class UnixTimeConverter
	{
		static UnixTimeConverter()
		{
			System.DateTime unixEpoch = new System.DateTime(1970, 1, 1);
			System.DateTime start = new System.DateTime(1, 1, 1);
			epochOffsetMs = (unixEpoch - start).Ticks / 10000;
		}
		
		public static long ToUtcUnixMs(long ticks)
		{
			System.DateTime time = new System.DateTime(ticks);
			time = time.ToUniversalTime();
			return time.Ticks / 10000 - epochOffsetMs;
		}
		
		public static long UnixMsToLocalTicks(long milliseconds)
		{
			System.DateTime time = new System.DateTime((milliseconds + epochOffsetMs) * 10000);
			time = time.ToLocalTime();
			return time.Ticks;
		}

		private static long epochOffsetMs;
	}
}
