/*
 * Lookup tables and small helpers for a file-transfer session protocol. They cover integer
 * command, abort and file-refusal codes, functions that turn those codes into two-digit strings or
 * readable text, a mapping between certificate-request names and kinds, and a few file and buffer
 * utilities. Every method is static and keeps no state, except that GenerateTempPath holds the
 * lock object its caller passes. Several code families share values (abort codes 1 to 12 against 3
 * to 99, file codes with and without 21 to 23), so callers must use the formatter or text method
 * for the family the code came from.
 */
using System;

namespace Ixvazo
{

	/// <summary>
	/// The constructor sets nothing and the class has no instance fields, so every member is used
	/// through the type.
	/// </summary>
	internal sealed class OdetteMessages
	{
		public OdetteMessages()
		{
		}

		/// <summary>
		/// Command codes; these values are the cases that GetCommandDescription turns into names,
		/// e.g. 88 becomes SSID.
		/// </summary>
		private const int CommandSfpa = 50;

		private const int CommandSfna = 51;

		private const int CommandEfpa = 52;

		private const int CommandEfna = 53;

		private const int CommandAuch = 65;

		private const int CommandCdt = 67;

		private const int CommandData = 68;

		private const int CommandEerp = 69;

		private const int CommandEsid = 70;

		private const int CommandSfid = 72;

		private const int CommandSsrm = 73;

		private const int CommandSecd = 74;

		private const int CommandNerp = 78;

		private const int CommandRtr = 80;

		private const int CommandCd = 82;

		private const int CommandAurp = 83;

		private const int CommandEfid = 84;

		private const int CommandSsid = 88;

		/// <summary>
		/// Month comes first and the clock is 24-hour, so the two-digit hour runs from 00 to 23.
		/// </summary>
		public const string DateTimeFormat = "MM/dd/yyyy HH:mm:ss";

		public const string OdetteTslUrl = "http://www.odette.org/TSL/TSL_OFTP2.XML";

		/// <summary>
		/// Certificate request kinds; ParseCertificateRequestKind and GetCertificateRequestName
		/// convert between these values and their text names.
		/// </summary>
		public const int CertificateRequestCode = 0;

		public const int CertificateReplaceCode = 1;

		public const int CertificateDeliverCode = 2;

		/// <summary>
		/// File refusal reasons as FormatCodeSafely and GetFileReasonMessage accept them; 7 to 9
		/// have no entry in this set.
		/// </summary>
		public const int FileReasonInvalidFilename = 1;

		public const int FileReasonInvalidDestination = 2;

		public const int FileReasonInvalidOrigin = 3;

		public const int FileReasonRecordFormatUnsupported = 4;

		public const int FileReasonMaxRecordLength = 5;

		public const int FileReasonFileSizeTooBig = 6;

		public const int FileReasonInvalidRecordCount = 10;

		public const int FileReasonInvalidByteCount = 11;

		public const int FileReasonAccessMethodFailure = 12;

		public const int FileReasonDuplicateFile = 13;

		public const int FileReasonDirectionRefused = 14;

		public const int FileReasonCipherSuiteUnsupported = 15;

		public const int FileReasonEncryptedNotAllowed = 16;

		public const int FileReasonUnencryptedNotAllowed = 17;

		public const int FileReasonCompressionNotAllowed = 18;

		public const int FileReasonSignedNotAllowed = 19;

		public const int FileReasonUnsignedNotAllowed = 20;

		public const int FileReasonUnspecified = 99;

		/// <summary>
		/// Abort reasons read by GetAbortReasonText; unlike the second abort family further down,
		/// 1, 2 and 5 to 8 have no entry here.
		/// </summary>
		public const int AbortUserCodeUnknown = 3;

		public const int AbortInvalidPassword = 4;

		public const int AbortUnspecifiedReason = 9;

		public const int AbortInvalidFileName = 11;

		public const int AbortInvalidDestination = 12;

		public const int AbortInvalidOrigin = 13;

		public const int AbortInvalidStorageFormat = 14;

		public const int AbortRecordLengthUnsupported = 15;

		public const int AbortFileSizeTooBig = 16;

		public const int AbortInvalidRecordCountNotice = 20;

		public const int AbortInvalidByteCountNotice = 21;

		public const int AbortAccessMethodFailureNotice = 22;

		public const int AbortDuplicateFileNotice = 23;

		public const int AbortDirectionRefused = 24;

		public const int AbortCipherSuiteUnsupported = 25;

		public const int AbortEncryptedNotAllowed = 26;

		public const int AbortUnencryptedNotAllowed = 27;

		public const int AbortCompressionNotAllowed = 28;

		public const int AbortSignedNotAllowed = 29;

		public const int AbortUnsignedNotAllowed = 30;

		public const int AbortSignatureInvalid = 31;

		public const int AbortDecompressionFailed = 32;

		public const int AbortDecryptionFailed = 33;

		public const int AbortProcessingFailed = 34;

		public const int AbortNotDelivered = 35;

		public const int AbortNotAcknowledged = 36;

		public const int AbortTransmissionStopped = 50;

		public const int AbortSizeIncompatible = 90;

		public const int AbortUnspecifiedCode = 99;

		public const int Digit0 = 0;

		public const int Digit1 = 1;

		public const int Digit2 = 2;

		public const int Digit3 = 3;

		public const int Digit4 = 4;

		public const int Digit5 = 5;

		public const int Digit6 = 6;

		public const int Digit7 = 7;

		public const int Digit8 = 8;

		public const int Digit9 = 9;

		/// <summary>
		/// Second abort family, numbered 1 to 12 plus 99, which matches the cases in FormatCode and
		/// GetAbortText.
		/// </summary>
		public const int AbortCommandNotRecognised = 1;

		public const int AbortProtocolViolation = 2;

		public const int AbortUserCodeNotKnown = 3;

		public const int AbortInvalidPasswordCode = 4;

		public const int AbortLocalEmergency = 5;

		public const int AbortInvalidData = 6;

		public const int AbortBufferSizeError = 7;

		public const int AbortResourcesUnavailable = 8;

		public const int AbortTimeOut = 9;

		public const int AbortModeIncompatible = 10;

		public const int AbortInvalidChallenge = 11;

		public const int AbortSecureAuthIncompatible = 12;

		public const int AbortDefaultCode = 99;

		/// <summary>
		/// Same values as the FileReason set plus 21 to 23, which only GetExtendedFileReasonMessage
		/// maps to text.
		/// </summary>
		public const int FileCodeInvalidFilename = 1;

		public const int FileCodeInvalidDestination = 2;

		public const int FileCodeInvalidOrigin = 3;

		public const int FileCodeRecordFormatUnsupported = 4;

		public const int FileCodeMaxRecordLength = 5;

		public const int FileCodeFileSizeTooBig = 6;

		public const int FileCodeInvalidRecordCount = 10;

		public const int FileCodeInvalidByteCount = 11;

		public const int FileCodeAccessMethodFailure = 12;

		public const int FileCodeDuplicateFile = 13;

		public const int FileCodeDirectionRefused = 14;

		public const int FileCodeCipherSuiteUnsupported = 15;

		public const int FileCodeEncryptedNotAllowed = 16;

		public const int FileCodeUnencryptedNotAllowed = 17;

		public const int FileCodeCompressionNotAllowed = 18;

		public const int FileCodeSignedNotAllowed = 19;

		public const int FileCodeUnsignedNotAllowed = 20;

		public const int FileCodeInvalidSignature = 21;

		public const int FileCodeDecryptionFailure = 22;

		public const int FileCodeDecompressionFailure = 23;

		public const int FileCodeUnspecified = 99;

		public const int ProtocolNone = 0;

		public const int ProtocolOne = 1;

		public const int ModeZero = 0;

		public const int ModeOne = 1;

		public const int ModeTwo = 2;

		/// <summary>
		/// Pads 1 to 9 with a leading zero and passes 10 to 12 through unchanged, so 5 gives "05"
		/// and 11 gives "11". Every other value, including 0, negatives and 13, collapses to "99".
		/// </summary>
		public static string FormatCode(int code)
		{
			if (code >= 1 && code <= 9)
			{
				return "0" + code;
			}
			if (code >= 10 && code <= 12)
			{
				return code + "";
			}
			return "99";
		}

		/// <summary>
		/// A non-empty caller text always wins over the built-in table; null or empty text falls
		/// through to the lookup by code.
		/// </summary>
		public static string GetAbortText(int code, string text)
		{
			if (text != null && text.Length > 0)
			{
				return text;
			}
			switch (code)
			{
			// Codes outside 1 to 12 get the same text as 99, so an unknown code is reported as
			// unspecified rather than failing.
			default:
				return "Unspecified Abort code.";
			case 1:
				return "Command not recognised.";
			case 2:
				return "Protocol violation.";
			case 3:
				return "User code not known.";
			case 4:
				return "Invalid password.";
			case 5:
				return "Local site emergency close down.";
			case 6:
				return "Command contained invalid data.";
			case 7:
				return "Exchange Buffer size error.";
			case 8:
				return "Resources not available.";
			case 9:
				return "Time out.";
			case 10:
				return "Mode or capabilities incompatible.";
			case 11:
				return "Invalid challenge response.";
			case 12:
				return "Secure authentication requirements incompatible.";
			case 99:
				return "Unspecified Abort code.";
			}
		}

		/// <summary>
		/// Two-digit form for the file refusal range: 1 to 6 become "01" to "06" and 10 to 20 pass
		/// through. Anything else, such as 7 or 21, becomes "99".
		/// </summary>
		public static string FormatCodeSafely(int code)
		{
			try
			{
				if (code >= 1 && code <= 6)
				{
					return "0" + code;
				}
				if (code >= 10 && code <= 20)
				{
					return code + "";
				}
				return "99";
			}
			catch (Exception)
			{
				return "99";
			}
		}

		/// <summary>
		/// Takes the code as text, and null or empty text is treated as "99". A numeric string is
		/// looked up, so "13" gives "Duplicate file.", while text that int.Parse rejects, such as
		/// "A1", comes back unchanged. A number with no table entry, such as "7", yields an empty
		/// string.
		/// </summary>
		public static string ParseFileReason(string code)
		{
			if (code == null || code.Length == 0)
			{
				code = "99";
			}
			try
			{
				return GetFileReasonMessage(int.Parse(code));
			}
			catch (Exception)
			{
				return code;
			}
		}

		/// <summary>
		/// Covers 1 to 6, 10 to 20 and 99. Codes 21 to 23 and other unmapped codes fall to the
		/// empty default, so use GetExtendedFileReasonMessage where those can occur.
		/// </summary>
		public static string GetFileReasonMessage(int code)
		{
			switch (code)
			{
			case 1:
				return "Invalid filename.";
			case 2:
				return "Invalid destination.";
			case 3:
				return "Invalid origin.";
			case 4:
				return "Storage record format not supported.";
			case 5:
				return "Maximum record length not supported.";
			case 6:
				return "File size is too big.";
			case 10:
				return "Invalid record count.";
			case 11:
				return "Invalid byte count.";
			case 12:
				return "Access method failure.";
			case 13:
				return "Duplicate file.";
			case 14:
				return "File direction refused.";
			case 15:
				return "Cipher suite not supported.";
			case 16:
				return "Encrypted file not allowed.";
			case 17:
				return "Unencrypted file not allowed.";
			case 18:
				return "Compression not allowed.";
			case 19:
				return "Signed file not allowed.";
			case 20:
				return "Unsigned file not allowed.";
			case 99:
				return "Unspecified reason.";
			default:
				return "";
			}
		}

		/// <summary>
		/// Same table as GetFileReasonMessage plus three entries for signature, decryption and
		/// decompression failures (21 to 23); unmapped codes give an empty string.
		/// </summary>
		public static string GetExtendedFileReasonMessage(int code)
		{
			switch (code)
			{
			case 1:
				return "Invalid filename.";
			case 2:
				return "Invalid destination.";
			case 3:
				return "Invalid origin.";
			case 4:
				return "Storage record format not supported.";
			case 5:
				return "Maximum record length not supported.";
			case 6:
				return "File size is too big.";
			case 10:
				return "Invalid record count.";
			case 11:
				return "Invalid byte count.";
			case 12:
				return "Access method failure.";
			case 13:
				return "Duplicate file.";
			case 14:
				return "File direction refused.";
			case 15:
				return "Cipher suite not supported.";
			case 16:
				return "Encrypted file not allowed.";
			case 17:
				return "Unencrypted file not allowed.";
			case 18:
				return "Compression not allowed.";
			case 19:
				return "Signed file not allowed.";
			case 20:
				return "Unsigned file not allowed.";
			case 21:
				return "Invalid file signature.";
			case 22:
				return "File decryption failure.";
			case 23:
				return "File decompression failure.";
			case 99:
				return "Unspecified reason.";
			default:
				return "";
			}
		}

		/// <summary>
		/// Texts for the abort family that starts at AbortUserCodeUnknown; the default keeps the
		/// number visible, so 7 gives "Unknown reason(7)".
		/// </summary>
		public static string GetAbortReasonText(int code)
		{
			switch (code)
			{
			case 3:
				return "User code not known";
			case 4:
				return "Invalid password";
			case 9:
				return "Unspecified reason";
			case 11:
				return "Invalid file name";
			case 12:
				return "Invalid destination";
			case 13:
				return "Invalid origin";
			case 14:
				return "Invalid storage record format.";
			case 15:
				return "Maximum record length not supported.";
			case 16:
				return "File size too big.";
			case 20:
				return "Invalid record count.";
			case 21:
				return "Invalid byte count.";
			case 22:
				return "Access method failure.";
			case 23:
				return "Duplicate file.";
			case 24:
				return "File direction refused.";
			case 25:
				return "Cipher suite not supported.";
			case 26:
				return "Encrypted file not allowed.";
			case 27:
				return "Unencrypted file not allowed.";
			case 28:
				return "Compression not allowed.";
			case 29:
				return "Signed file not allowed.";
			case 30:
				return "Unsigned file not allowed";
			case 31:
				return "File signature not valid.";
			case 32:
				return "File decompression failed.";
			case 33:
				return "File decryption failed.";
			case 34:
				return "File processing failed.";
			case 35:
				return "Not delivered to recipient.";
			case 36:
				return "Not acknowledged by recipient.";
			case 50:
				return "Transmission stopped by the operator.";
			case 90:
				return "File size incompatible with recipient's protocol version.";
			case 99:
				return "Unspecified reason.";
			default:
				return "Unknown reason(" + code + ")";
			}
		}

		/// <summary>
		/// Exact, case-sensitive match against the three names, and any other string gives -1. A
		/// null name throws NullReferenceException because Equals is called on it.
		/// </summary>
		public static int ParseCertificateRequestKind(string name)
		{
			if (name.Equals("ODETTE_CERTIFICATE_REQUEST"))
			{
				return 0;
			}
			if (name.Equals("ODETTE_CERTIFICATE_REPLACE"))
			{
				return 1;
			}
			if (name.Equals("ODETTE_CERTIFICATE_DELIVER"))
			{
				return 2;
			}
			return -1;
		}

		/// <summary>
		/// Inverse of ParseCertificateRequestKind; unknown kinds, including -1, give an empty
		/// string.
		/// </summary>
		public static string GetCertificateRequestName(int kind)
		{
			switch (kind)
			{
			case 0:
				return "ODETTE_CERTIFICATE_REQUEST";
			case 1:
				return "ODETTE_CERTIFICATE_REPLACE";
			case 2:
				return "ODETTE_CERTIFICATE_DELIVER";
			default:
				return "";
			}
		}

		/// <summary>
		/// Starts from the number as text and replaces it only for the 18 known commands. So 68
		/// gives "DATA (Data Exchange Buffer)", while an unlisted value like 66 or 100 comes back
		/// as "66" or "100".
		/// </summary>
		public static string GetCommandDescription(int command)
		{
			string result = command + "";
			switch (command)
			{
			case 73:
				result = "SSRM (Start Session Ready Message)";
				break;
			case 88:
				result = "SSID (Start Session)";
				break;
			case 72:
				result = "SFID (Start File)";
				break;
			case 50:
				result = "SFPA (Start File Positive Answer)";
				break;
			case 51:
				result = "SFNA (Start File Negative Answer)";
				break;
			case 68:
				result = "DATA (Data Exchange Buffer)";
				break;
			case 67:
				result = "CDT (Set Credit)";
				break;
			case 84:
				result = "EFID (End File)";
				break;
			case 52:
				result = "EFPA (End File Positive Answer)";
				break;
			case 53:
				result = "EFNA (End File Negative Answer)";
				break;
			case 70:
				result = "ESID (End Session)";
				break;
			case 82:
				result = "CD (Change Direction)";
				break;
			case 69:
				result = "EERP (End to End Response)";
				break;
			case 78:
				result = "NERP (Negative End Response)";
				break;
			case 80:
				result = "RTR (Ready To Receive)";
				break;
			case 74:
				result = "SECD (Security Change Direction)";
				break;
			case 65:
				result = "AUCH (Authentication Challenge)";
				break;
			case 83:
				result = "AURP (Authentication Response)";
				break;
			// These codes are listed on their own but leave result as the plain number, the same
			// as the default case.
			case 66:
			case 71:
			case 75:
			case 76:
			case 77:
			case 79:
			case 81:
			case 85:
			case 86:
			case 87:
				break;
			}
			return result;
		}

		/// <summary>
		/// Produces a fresh, unused path: a temporary file is created, optionally moved into
		/// directory and renamed to fileName, then deleted, and its path is returned. The whole
		/// sequence runs under syncLock, so callers sharing that object cannot interleave the
		/// create, move and delete steps.
		/// </summary>
		public static string GenerateTempPath(string directory, string fileName, object syncLock)
		{
			lock (syncLock)
			{
				FilePath tempFile = FilePath.CreateTempFile("ipw", "tmp");
				// A non-empty directory relocates the temp file there under its generated name; if
				// the move fails, the temp file is deleted and code 304 is thrown.
				if (directory.Length > 0)
				{
					FilePath movedFile = new FilePath(System.IO.Path.Combine(directory, tempFile.GetName()));
					if (!DictionaryHelper.MoveFile(tempFile, movedFile))
					{
						tempFile.Delete();
						throw new PgpException(304, "Failed to create the temporary file \"" + movedFile.GetName() + "\" in the directory \"" + directory + "\".");
					}
					tempFile = movedFile;
				}
				if (fileName.Length > 0)
				{
					// Only the name part of fileName is kept, so a full path given as fileName
					// still lands beside the temp file.
					fileName = new FilePath(fileName).GetName();
					FilePath namedFile = new FilePath(System.IO.Path.Combine(tempFile.GetParent(), fileName));
					// An existing file of that name is removed only when no directory was given;
					// errors from the delete are ignored and the following move decides success.
					if (directory.Length == 0 && namedFile.Exists())
					{
						try
						{
							namedFile.Delete();
						}
						catch (Exception)
						{
						}
					}
					// A failed rename deletes the temp file and throws code 304, with the target
					// name and the directory in the message.
					if (!DictionaryHelper.MoveFile(tempFile, namedFile))
					{
						tempFile.Delete();
						throw new PgpException(304, "Failed to create the temporary file \"" + namedFile.GetName() + "\" in the directory \"" + directory + "\".");
					}
					tempFile = namedFile;
				}
				// The file itself is deleted, so the caller receives a path at which nothing
				// exists yet.
				string path = tempFile.GetPath();
				tempFile.Delete();
				// Without a fileName, the current Unix time in milliseconds is appended to the
				// generated path, so the returned name differs from that of the file just deleted.
				return (fileName.Length <= 0) ? (path + SystemUtils.GetUnixTimeMillis()) : path;
			}
		}

		/// <summary>
		/// Returns 0 for modes 0 and 1 or when disabled is true, and for modes 2 and 3 a size of 0
		/// becomes 4096. Every other case returns size unchanged. For example, (2, false, 0) gives
		/// 4096, (2, false, 512) gives 512 and (4, false, 0) gives 0.
		/// </summary>
		public static int ResolveBufferSize(int mode, bool disabled, int size)
		{
			if (mode == 0 || mode == 1)
			{
				return 0;
			}
			if (disabled)
			{
				return 0;
			}
			if (mode == 2 || mode == 3)
			{
				if (size == 0)
				{
					return 4096;
				}
			}
			return size;
		}

		/// <summary>
		/// Deletes the file at path and swallows any exception, so a missing file or an access
		/// error is ignored.
		/// </summary>
		public static void DeleteFileQuietly(string path)
		{
			try
			{
				new FilePath(path).Delete();
			}
			catch (Exception)
			{
			}
		}
	}
}
