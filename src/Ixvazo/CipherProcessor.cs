/*
 * Wraps one symmetric cipher chosen by a numeric algorithm code and encrypts or decrypts either
 * byte arrays fed in pieces or a whole input stream or file. Setters and ApplyConfigProperty only
 * store settings in fields. The first Transform call after a reset runs InitializeCipher, which
 * turns those settings into a key, an IV and a live ICryptoTransform, deriving key and IV from a
 * password when one is set. Transform keeps untransformed bytes in pendingInput and holds back the
 * last block, or the trailing auth tag, until the final call. ProcessStream opens the source and
 * sink, pushes each read chunk through Transform, then makes one final Transform call and closes
 * the streams. processingState links the calls: setters that change key, IV or input reset it, so
 * the next Transform rebuilds the cipher.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// InitializeCipher may replace the cipher object (for GCM, ChaCha20-Poly1305 or platform AES),
	/// so the casts on cipher in later methods rely on the type that the current settings produced.
	/// </summary>
	internal class CipherProcessor : SecurityProvider
	{
		/// <summary>
		/// Algorithm codes kept in algorithm and switched on by SelectAlgorithm; code 7 picks a
		/// TEA-family cipher through cipherVariant rather than by itself.
		/// </summary>
		public const int Aes = 0;

		public const int Blowfish = 1;

		public const int Cast5 = 2;

		public const int Des = 3;

		public const int Idea = 4;

		public const int Rc2 = 5;

		public const int Rc4 = 6;

		public const int Xtea = 7;

		public const int TripleDes = 8;

		public const int Twofish = 9;

		public const int Rijndael = 10;

		public const int ChaCha20 = 11;

		public const int Salsa20 = 12;

		/// <summary>
		/// Padding codes; ApplyPaddingMode maps each one to a
		/// System.Security.Cryptography.PaddingMode value, and code 2 is the one that means no
		/// padding.
		/// </summary>
		public const int PaddingPkcs7 = 0;

		public const int PaddingZeros = 1;

		public const int PaddingNone2 = 2;

		public const int PaddingAnsiX923 = 3;

		public const int PaddingIso10126 = 4;

		/// <summary>
		/// Cipher mode codes, mapped by ApplyCipherMode; GCM (6) and XTS (9) count only when the
		/// algorithm is AES, as IsGcmMode and IsXtsMode check.
		/// </summary>
		public const int ModeCbc = 0;

		public const int ModeEcb = 1;

		public const int ModeOfb = 2;

		public const int ModeCfb = 3;

		public const int ModeCts = 4;

		public const int ModeOfbAlt = 5;

		public const int ModeGcm = 6;

		public const int ModeCfbAlt = 7;

		public const int ModeCtr = 8;

		public const int ModeXts = 9;

		private const int OptionDisabled = 0;

		private const int OptionEnabled = 1;

		protected internal const int StatusPending = 0;

		protected internal const int StatusRunning = 1;

		protected internal const int StatusDone = 2;

		/// <summary>
		/// Values of processingState: 0 means the transform must be rebuilt, 1 means a decrypt is
		/// still collecting a leading IV from the input, 2 and 3 mean an encrypt or a decrypt
		/// transform is live.
		/// </summary>
		private const int StateIdle = 0;

		private const int StateReadingIv = 1;

		private const int StateEncrypting = 2;

		private const int StateDecrypting = 3;

		/// <summary>
		/// InitializeCipher uses the same values, 10 and 10000, as literals when choosing password
		/// iterations.
		/// </summary>
		private const int DefaultIterations = 10;

		private const int HmacIterations = 10000;

		protected internal const int KeyPreferenceFirst = 0;

		protected internal const int KeyPreferenceSecond = 1;

		private int algorithm;

		/// <summary>
		/// Current algorithm object; SelectAlgorithm creates it, and InitializeCipher may swap it
		/// for a GCM, ChaCha20-Poly1305 or platform AES instance.
		/// </summary>
		protected internal SymmetricAlgorithm cipher;

		/// <summary>
		/// IV as given by the caller, derived from the password, or read from the front of the
		/// ciphertext; ivActual is the copy last loaded into the cipher.
		/// </summary>
		protected internal TextBuffer ivSource = new TextBuffer();

		/// <summary>
		/// Kept from the previous initialization, which lets the GCM reuse check compare a new IV
		/// against the one used last time.
		/// </summary>
		protected internal TextBuffer ivActual = new TextBuffer();

		private TextBuffer key = new TextBuffer();

		/// <summary>
		/// In-memory input that OpenStreams reads when neither an input stream nor an input file
		/// name is set.
		/// </summary>
		private TextBuffer inputData = new TextBuffer();

		/// <summary>
		/// Filled by CloseStreams from the memory sink when output was not sent to a file or caller
		/// stream.
		/// </summary>
		private TextBuffer outputData = new TextBuffer();

		private TextBuffer inputFileName = new TextBuffer();

		private TextBuffer outputFileName = new TextBuffer();

		private TextBuffer keyPassword = new TextBuffer();

		/// <summary>
		/// Output of a single Transform call; cleared at the start of each call.
		/// </summary>
		private ByteBuffer3 outputBuffer = new ByteBuffer3();

		/// <summary>
		/// Bytes received but not yet transformed, carried from one Transform call to the next.
		/// </summary>
		private ByteBuffer3 pendingInput = new ByteBuffer3();

		private int paddingMode;

		private int cipherMode;

		private int processingState;

		/// <summary>
		/// Input size used for progress percentages; -1 when it could not be found.
		/// </summary>
		private long totalBytes;

		private long processedBytes;

		private bool overwriteOutput;

		private bool useArmor;

		private long initialCounter;

		private int cipherVariant;

		private int teaRounds;

		private int xteaAlgorithm;

		private ByteStream2 inputSource;

		private ByteStream2 outputSink;

		private ICryptoTransform transform;

		private TextBuffer additionalAuthData = new TextBuffer();

		private TextBuffer authTag = new TextBuffer();

		private TextBuffer additionalAuthDataHex = new TextBuffer();

		private TextBuffer authTagHex = new TextBuffer();

		/// <summary>
		/// Key of the last GCM encryption, so that encrypting again with the same key and IV is
		/// refused.
		/// </summary>
		private TextBuffer lastGcmKey = new TextBuffer();

		private TextBuffer keyPasswordAlgorithm = new TextBuffer();

		private TextBuffer keyPasswordSalt = new TextBuffer();

		/// <summary>
		/// Tag length in bits; Transform divides it by 8 to count tag bytes.
		/// </summary>
		private int authTagLength;

		private bool chaChaAead;

		private int salsaAlgorithm;

		private int salsaRounds;

		private int xtsDataUnitLength;

		private long xtsInitialTweak;

		private IDateReader listener;

		/// <summary>
		/// Whether CloseStreams closes the streams; OpenStreams sets these to true for streams it
		/// opened itself and to the CloseInput/OutputAfter flags for streams the caller supplied.
		/// </summary>
		private bool closeInputWhenDone;

		private bool closeOutputWhenDone;

		private bool closeInputAfter;

		private bool closeOutputAfter;

		private int blockSize;

		private int keySize;

		/// <summary>
		/// -1 means InitializeCipher chooses the iteration count from the password hash name.
		/// </summary>
		private int digestIterations;

		/// <summary>
		/// Nonce length used only for algorithm 11 (ChaCha20); the default is 12 bytes.
		/// </summary>
		private int ivLength;

		private bool includeIv;

		private bool includeAuthTag;

		private bool preserveState;

		private bool usePlatformAes;

		/// <summary>
		/// The listener is kept only when sink implements IDateReader; otherwise progress and token
		/// calls go nowhere.
		/// </summary>
		public CipherProcessor(object sink, object owner, int algorithmId) : base(owner)
		{
			if (sink is IDateReader)
			{
				listener = (IDateReader)sink;
			}
			algorithm = algorithmId;
			includeIv = false;
			includeAuthTag = false;
			preserveState = false;
			usePlatformAes = false;
			chaChaAead = false;
			closeInputAfter = true;
			closeOutputAfter = true;
			blockSize = 0;
			keySize = 0;
			ivLength = 12;
			salsaRounds = 20;
			xtsDataUnitLength = 512;
			xtsInitialTweak = 0L;
			// Order matters: SelectAlgorithm needs algorithm set to build cipher, and
			// ResetDefaults then clears buffers and restores per-run defaults, which include
			// cipherVariant 0.
			SetKeyPasswordAlgorithm("MD5");
			SelectAlgorithm();
			ResetDefaults();
			SetPaddingMode(0);
		}

		/// <summary>
		/// A configured or derived IV wins; otherwise the IV actually used by the last
		/// initialization is returned.
		/// </summary>
		public byte[] GetIv()
		{
			if (ivSource.GetLength() > 0)
			{
				return ivSource.GetBytes();
			}
			return ivActual.GetBytes();
		}

		public void SetIv(byte[] c)
		{
			// Changing the IV invalidates any live transform, so the next Transform call runs
			// InitializeCipher again.
			ClearProcessingState();
			ivSource.SetBytes(c);
		}

		/// <summary>
		/// Returns the raw key bytes held in key.
		/// </summary>
		public byte[] GetLastError()
		{
			return key.GetBytes();
		}

		public void SetKey(byte[] c)
		{
			ClearProcessingState();
			key.SetBytes(c);
		}

		/// <summary>
		/// Returns digestIterations, the password iteration count, where -1 means the automatic
		/// default.
		/// </summary>
		public int ThrowPendingErrors()
		{
			return digestIterations;
		}

		public void SetDigestIterations(int c)
		{
			digestIterations = c;
		}

		public bool GetPreserveState()
		{
			return preserveState;
		}

		public void SetPreserveState(bool c)
		{
			preserveState = c;
		}

		/// <summary>
		/// Returns the cipher mode code stored in cipherMode.
		/// </summary>
		public int IsReady()
		{
			return cipherMode;
		}

		public void SetCipherMode(int c)
		{
			cipherMode = c;
		}

		/// <summary>
		/// Returns the padding code stored in paddingMode.
		/// </summary>
		public int IsWindowsPlatform()
		{
			return paddingMode;
		}

		public void SetPaddingMode(int c)
		{
			paddingMode = c;
		}

		/// <summary>
		/// A non-zero override wins; otherwise the block size in bits is read from the cipher
		/// object.
		/// </summary>
		public int GetBlockSize()
		{
			if (blockSize != 0)
			{
				return blockSize;
			}
			return GetActualBlockSize();
		}

		public void SetBlockSize(int c)
		{
			blockSize = c;
		}

		/// <summary>
		/// Writes straight to the current cipher; a later InitializeCipher that swaps the cipher
		/// object drops this value unless ApplyFeedbackSize sets it again.
		/// </summary>
		public void SetFeedbackSize(int c)
		{
			cipher.FeedbackSize = c;
		}

		/// <summary>
		/// Key size in bits: the override when non-zero, otherwise the size the cipher reports.
		/// </summary>
		public int GetSyncLock()
		{
			if (keySize != 0)
			{
				return keySize;
			}
			return ReadActualKeySize();
		}

		public void SetKeySize(int c)
		{
			keySize = c;
		}

		/// <summary>
		/// Wraps the utility's error in PgpException code 108 so callers see one error type for a
		/// bad key size.
		/// </summary>
		public int ReadActualKeySize()
		{
			try
			{
				return CryptoUtilities.GetKeySize(cipher);
			}
			catch (CryptoException2 n)
			{
				throw new PgpException(108, "Key size is not valid for this algorithm.");
			}
		}

		public void ApplyKeySize(int c)
		{
			try
			{
				cipher.KeySize = c;
			}
			catch (CryptoException2 n)
			{
				throw new PgpException(108, "Key size is not valid for this algorithm.");
			}
		}

		/// <summary>
		/// Returns the in-memory input buffer, which is what SetSalt fills.
		/// </summary>
		public byte[] GetSalt()
		{
			return inputData.GetBytes();
		}

		public void SetSalt(byte[] c)
		{
			ClearProcessingState();
			inputData.SetBytes(c);
		}

		public byte[] GetCipherOutput()
		{
			return outputData.GetBytes();
		}

		public string GetInputFileName()
		{
			return inputFileName.GetText();
		}

		public void SetInputFileName(string c)
		{
			ClearProcessingState();
			inputFileName.SetText(c);
		}

		public string GetOutputFileName()
		{
			return outputFileName.GetText();
		}

		public void SetOutputFileName(string c)
		{
			ClearProcessingState();
			outputFileName.SetText(c);
		}

		public void SetAlgorithm(int c)
		{
			algorithm = c;
		}

		public int GetAlgorithm()
		{
			return algorithm;
		}

		public bool GetUseArmor()
		{
			return useArmor;
		}

		public void SetUseArmor(bool c)
		{
			useArmor = c;
		}

		public bool GetOverwriteOutput()
		{
			return overwriteOutput;
		}

		public void SetOverwriteOutput(bool c)
		{
			overwriteOutput = c;
		}

		public bool GetIncludeIv()
		{
			return includeIv;
		}

		public void SetIncludeIv(bool c)
		{
			includeIv = c;
		}

		public bool GetIncludeAuthTag()
		{
			return includeAuthTag;
		}

		public void SetIncludeAuthTag(bool c)
		{
			includeAuthTag = c;
		}

		public void SetAuthTagLength(int c)
		{
			authTagLength = c;
		}

		public int GetAuthTagLength()
		{
			return authTagLength;
		}

		public void SetKeyPasswordString(string c)
		{
			keyPassword.SetText(c);
		}

		public string GetKeyPasswordString()
		{
			return keyPassword.GetText();
		}

		/// <summary>
		/// Code 0 makes an xxtea cipher, 1 xtea and 2 tea; any other value is stored but leaves the
		/// current cipher in place.
		/// </summary>
		public void SetCipherVariant(int c)
		{
			cipherVariant = c;
			try
			{
				if (cipherVariant == 0)
				{
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("xxtea");
				}
				else if (cipherVariant == 1)
				{
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("xtea");
				}
				else if (cipherVariant == 2)
				{
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("tea");
				}
			}
			catch (CryptoException2 n)
			{
				throw new PgpException(101, n.Message);
			}
		}

		public int GetCipherVariant()
		{
			return cipherVariant;
		}

		/// <summary>
		/// Rounds reach the cipher only for variant 2 (through SetFeedbackBits) and variant 1
		/// (through SetRounds); variant 0 only stores the count.
		/// </summary>
		public void SetTeaRounds(int c)
		{
			teaRounds = c;
			if (cipherVariant == 2)
			{
				((Block64Cipher)cipher).SetFeedbackBits(teaRounds);
			}
			else if (cipherVariant == 1)
			{
				((XteaTransform)cipher).SetRounds(teaRounds);
			}
		}

		public void SetSalsaAlgorithm(int c)
		{
			salsaAlgorithm = c;
		}

		public int GetSalsaAlgorithm()
		{
			return salsaAlgorithm;
		}

		public void SetSalsaRounds(int c)
		{
			salsaRounds = c;
		}

		public void SetInitialCounter(long c)
		{
			initialCounter = c;
		}

		public long GetInitialCounter()
		{
			return initialCounter;
		}

		public void SetKeyPasswordAlgorithm(string c)
		{
			keyPasswordAlgorithm.SetText(c);
		}

		public virtual void SetAuthTagBytes(byte[] c)
		{
			authTag.SetBytes(c);
		}

		public virtual byte[] GetAuthTagBytes()
		{
			return authTag.GetBytes();
		}

		/// <summary>
		/// The old tag is cleared first so the hex decode writes into an empty buffer.
		/// </summary>
		public void SetAuthTagString(string c)
		{
			authTag.Clear();
			XmlSignatureHelper.DecodeHex(c, authTag);
		}

		/// <summary>
		/// The hex form is built from the binary tag only once and cached in authTagHex while that
		/// is empty.
		/// </summary>
		public string GetAuthTagString()
		{
			if (authTagHex.GetLength() <= 0 && authTag.GetLength() > 0)
			{
				XmlSignatureHelper.EncodeHashBytes(authTag.GetBytes(), authTag.GetLength(), authTagHex);
			}
			return authTagHex.GetText();
		}

		public void SetAdditionalAuthDataString(string c)
		{
			additionalAuthDataHex.SetText(c);
		}

		/// <summary>
		/// Same caching as GetAuthTagString: hex text is built from the binary data only when no
		/// hex text is held yet.
		/// </summary>
		public string GetAdditionalAuthDataString()
		{
			if (additionalAuthDataHex.GetLength() <= 0 && additionalAuthData.GetLength() > 0)
			{
				XmlSignatureHelper.EncodeHashBytes(additionalAuthData.GetBytes(), additionalAuthData.GetLength(), additionalAuthDataHex);
			}
			return additionalAuthDataHex.GetText();
		}

		public void SetAdditionalAuthData(byte[] c)
		{
			additionalAuthData.SetBytes(c);
		}

		public byte[] GetAdditionalAuthData()
		{
			return additionalAuthData.GetBytes();
		}

		public bool GetChaChaAead()
		{
			return chaChaAead;
		}

		public void SetChaChaAead(bool c)
		{
			chaChaAead = c;
		}

		public bool GetCloseInputAfter()
		{
			return closeInputAfter;
		}

		public void SetCloseInputAfter(bool c)
		{
			closeInputAfter = c;
		}

		public bool GetCloseOutputAfter()
		{
			return closeOutputAfter;
		}

		public void SetCloseOutputAfter(bool c)
		{
			closeOutputAfter = c;
		}

		public void EncryptStream()
		{
			ProcessStream(true);
		}

		public void DecryptStream()
		{
			ProcessStream(false);
		}

		/// <summary>
		/// n is the final-chunk flag: with false, output holds only the complete blocks so far and
		/// the rest waits in pendingInput for the next call.
		/// </summary>
		public byte[] EncryptBytes(byte[] c, bool n)
		{
			return Transform(true, c, c.Length, n);
		}

		public byte[] DecryptBytes(byte[] c, bool n)
		{
			return Transform(false, c, c.Length, n);
		}

		public virtual void ResetState()
		{
			ResetDefaults();
		}

		public void SetInputSource(ByteStream2 c)
		{
			inputSource = c;
		}

		public void SetOutputSink(ByteStream2 c)
		{
			outputSink = c;
		}

		/// <summary>
		/// For each known name, a property without a value returns the current setting as text, and
		/// one with a value stores it and returns "". A name that matches no branch, including
		/// BlockSize on a stream cipher and IncludeIV on RC4, falls through to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty c)
		{
			if (c.IsNamed("CloseInputStreamAfterProcessing"))
			{
				if (c.IsValueless())
				{
					return closeInputAfter + "";
				}
				closeInputAfter = c.GetBooleanValue();
			}
			else if (c.IsNamed("CloseOutputStreamAfterProcessing"))
			{
				if (c.IsValueless())
				{
					return closeOutputAfter + "";
				}
				closeOutputAfter = c.GetBooleanValue();
			}
			else if (c.IsNamed("BlockSize") && !IsStreamCipher())
			{
				if (c.IsValueless())
				{
					return GetBlockSize() + "";
				}
				SetBlockSize(c.GetIntValue());
			}
			else if (c.IsNamed("KeySize"))
			{
				if (c.IsValueless())
				{
					return GetSyncLock() + "";
				}
				SetKeySize(c.GetIntValue());
			}
			else if (c.IsNamed("IncludeIV") && algorithm != 6)
			{
				if (c.IsValueless())
				{
					return GetIncludeIv() + "";
				}
				SetIncludeIv(c.GetBooleanValue());
			}
			else if (c.IsNamed("IncludeAuthTag"))
			{
				if (c.IsValueless())
				{
					return GetIncludeAuthTag() + "";
				}
				SetIncludeAuthTag(c.GetBooleanValue());
			}
			else if (c.IsNamed("TeaRounds"))
			{
				if (c.IsValueless())
				{
					return teaRounds + "";
				}
				SetTeaRounds(c.GetIntValue());
			}
			else if (c.IsNamed("XTEAAlgorithm"))
			{
				if (c.IsValueless())
				{
					return xteaAlgorithm + "";
				}
				xteaAlgorithm = c.GetIntValue();
			}
			else if (c.IsNamed("KeyPasswordAlgorithm"))
			{
				if (c.IsValueless())
				{
					return keyPasswordAlgorithm.GetText();
				}
				SetKeyPasswordAlgorithm(c.GetRawValue());
			}
			else if (c.IsNamed("UseFIPSCompliantAPI"))
			{
				if (c.IsValueless())
				{
					return base.ApplyConfigProperty(c);
				}
				// The cipher is rebuilt only when the FIPS setting really changes, since
				// SelectAlgorithm replaces the current cipher object.
				if (SecurityProvider.FipsMode != c.GetBooleanValue())
				{
					base.ApplyConfigProperty(c);
					SelectAlgorithm();
				}
			}
			else if (c.IsNamed("CipherMode"))
			{
				if (c.IsValueless())
				{
					return IsReady() + "";
				}
				SetCipherMode(c.GetIntValue());
			}
			else if (c.IsNamed("KeyPasswordSalt"))
			{
				if (c.IsValueless())
				{
					return keyPasswordSalt.GetText();
				}
				keyPasswordSalt.SetText(c.GetRawValue());
			}
			else if (c.IsNamed("DigestPasswordIterations") || c.IsNamed("KeyPasswordIterations"))
			{
				if (c.IsValueless())
				{
					return digestIterations + "";
				}
				digestIterations = c.GetIntValue();
			}
			else if (c.IsNamed("AdditionalAuthData"))
			{
				if (c.IsValueless())
				{
					return GetAdditionalAuthDataString();
				}
				SetAdditionalAuthDataString(c.GetRawValue());
			}
			else if (c.IsNamed("AuthTag"))
			{
				if (c.IsValueless())
				{
					return GetAuthTagString();
				}
				SetAuthTagString(c.GetRawValue());
			}
			else if (c.IsNamed("AuthTagLength"))
			{
				if (c.IsValueless())
				{
					return authTagLength + "";
				}
				authTagLength = c.GetIntValue();
			}
			else if (c.IsNamed("InitialCounter"))
			{
				if (c.IsValueless())
				{
					return GetInitialCounter() + "";
				}
				SetInitialCounter(c.GetLongValue());
			}
			else if (c.IsNamed("IVLength"))
			{
				if (c.IsValueless())
				{
					return ivLength + "";
				}
				ivLength = c.GetIntValue();
			}
			else if (c.IsNamed("ChaChaAEAD"))
			{
				if (c.IsValueless())
				{
					return chaChaAead + "";
				}
				chaChaAead = c.GetBooleanValue();
			}
			else if (c.IsNamed("Salsa20Algorithm"))
			{
				if (c.IsValueless())
				{
					return GetSalsaAlgorithm() + "";
				}
				SetSalsaAlgorithm(c.GetIntValue());
			}
			else if (c.IsNamed("SalsaRounds"))
			{
				if (c.IsValueless())
				{
					return salsaRounds + "";
				}
				SetSalsaRounds(c.GetIntValue());
			}
			else if (c.IsNamed("UsePlatformAES"))
			{
				if (c.IsValueless())
				{
					return usePlatformAes + "";
				}
				usePlatformAes = c.GetBooleanValue();
			}
			else if (c.IsNamed("XTSDataUnitLength"))
			{
				if (c.IsValueless())
				{
					return xtsDataUnitLength + "";
				}
				xtsDataUnitLength = c.GetIntValue();
			}
			else
			{
				// XTSInitialTweak is the last name handled here; anything else is passed to the
				// base class.
				if (!c.IsNamed("XTSInitialTweak"))
				{
					return base.ApplyConfigProperty(c);
				}
				if (c.IsValueless())
				{
					return xtsInitialTweak + "";
				}
				xtsInitialTweak = c.GetLongValue();
			}
			return "";
		}

		/// <summary>
		/// Restores per-run state: buffers, key, IV, tag data and stream handles, with 128-bit
		/// tags, 64 TEA rounds and automatic iterations. includeIv, includeAuthTag, the close flags
		/// and the algorithm code are left as they are.
		/// </summary>
		protected internal virtual void ResetDefaults()
		{
			ClearProcessingState();
			inputData.Clear();
			outputData.Clear();
			inputFileName.Clear();
			outputFileName.Clear();
			outputBuffer.Clear();
			pendingInput.Clear();
			key.Clear();
			ivSource.Clear();
			ivActual.Clear();
			lastGcmKey.Clear();
			keyPassword.Clear();
			keyPasswordSalt.Clear();
			additionalAuthData.Clear();
			authTag.Clear();
			additionalAuthDataHex.Clear();
			authTagHex.Clear();
			CloseStreams();
			totalBytes = 0L;
			processedBytes = 0L;
			authTagLength = 128;
			overwriteOutput = false;
			useArmor = false;
			paddingMode = 0;
			cipherMode = 0;
			initialCounter = 0L;
			xteaAlgorithm = 0;
			teaRounds = 64;
			cipherVariant = 0;
			// -1 tells InitializeCipher to choose 10 or 10000 iterations from the hash name.
			digestIterations = -1;
			// Salsa variant 1 gives a 24-byte nonce in ComputeIvLength.
			salsaAlgorithm = 1;
		}

		/// <summary>
		/// Creates the cipher object for the current algorithm code; any other code, or a TEA
		/// variant other than 0 to 2, throws PgpException 101.
		/// </summary>
		protected internal virtual void SelectAlgorithm()
		{
			try
			{
				switch (algorithm)
				{
				case 0:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("aes");
					break;
				case 3:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("des");
					break;
				case 4:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("idea");
					break;
				case 5:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("rc2");
					break;
				case 6:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("rc4");
					break;
				case 11:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("chacha20");
					break;
				case 8:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("3des");
					break;
				case 1:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("blowfish");
					break;
				case 9:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("twofish");
					break;
				case 2:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("cast5");
					break;
				// Algorithm 7 has no single cipher and defers to SetCipherVariant, which builds
				// xxtea, xtea or tea.
				case 7:
					if (cipherVariant == 0 || cipherVariant == 1 || cipherVariant == 2)
					{
						SetCipherVariant(cipherVariant);
						break;
					}
					throw new PgpException(101, "Unsupported algorithm");
				case 10:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("Rijndael");
					break;
				case 12:
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("salsa20");
					break;
				default:
					throw new PgpException(101, "Unsupported algorithm");
				}
			}
			catch (CryptoException2 n)
			{
				throw new PgpException(101, n.Message);
			}
		}

		/// <summary>
		/// Applies algorithm-specific tuning before modes and keys are set: TEA rounds and XTEA
		/// variant for algorithm 7, block step and rounds for Salsa20.
		/// </summary>
		protected internal virtual void ConfigureCipherParameters(bool c)
		{
			if (algorithm == 7)
			{
				// xxtea with a block size over 2048 bits is refused when the padding code is 0, 3
				// or 4, the padding modes that add bytes.
				if (cipherVariant == 0 && GetBlockSize() > 2048 && (IsWindowsPlatform() == 0 || IsWindowsPlatform() == 3 || IsWindowsPlatform() == 4))
				{
					throw new PgpException(119, "Invalid PaddingMode.");
				}
				SetTeaRounds(teaRounds);
				if (cipherVariant == 1)
				{
					((XteaTransform)cipher).SetVariant(xteaAlgorithm);
				}
			}
			else if (algorithm == 12)
			{
				((RoundedStreamCipher)cipher).SetBlockStep(GetSalsaAlgorithm());
				try
				{
					((RoundedStreamCipher)cipher).SetRounds(salsaRounds);
					return;
				}
				catch (CryptoException2 n)
				{
					throw new PgpException(130, "The number of rounds must be 8, 12, or 20.");
				}
			}
		}

		/// <summary>
		/// Chooses source and sink in order of preference: a caller stream, then a file name, then
		/// the in-memory buffers.
		/// </summary>
		private void OpenStreams()
		{
			totalBytes = (processedBytes = 0L);
			// Throws 111 when ParseBoolean on the output file name returns true and overwrite is
			// off; this check runs only when output goes to a file name.
			if (outputSink == null && outputFileName.GetLength() > 0 && !overwriteOutput && XmlSignatureHelper.ParseBoolean(outputFileName.GetText()))
			{
				throw new PgpException(111, "OutputFile already exists and Overwrite is False.");
			}
			// Both flags start false so a failure while opening does not close streams left over
			// from an earlier run.
			closeInputWhenDone = (closeOutputWhenDone = false);
			bool fromInputFile = false;
			if (inputSource == null)
			{
				closeInputWhenDone = true;
				if (inputFileName.GetLength() > 0)
				{
					fromInputFile = true;
					try
					{
						inputSource = new FileInputStream(inputFileName.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
					}
				}
				else
				{
					inputSource = new ByteArrayDataSource(inputData.GetBytes());
				}
			}
			else
			{
				closeInputWhenDone = closeInputAfter;
			}
			try
			{
				if (fromInputFile)
				{
					// For file input the total is ParseLongValue applied to the file name; for
					// other sources it comes from the stream's op call.
					totalBytes = XmlSignatureHelper.ParseLongValue(inputFileName.GetText());
				}
				else
				{
					totalBytes = inputSource.op();
				}
			}
			catch (Exception)
			{
				// Any failure to find the size leaves it at -1, which turns percentage reporting
				// off in ReportProgress.
				totalBytes = -1L;
			}
			if (outputSink == null)
			{
				closeOutputWhenDone = true;
				if (outputFileName.GetLength() > 0)
				{
					try
					{
						outputSink = new FileOutputStream(outputFileName.GetText());
						return;
					}
					catch (FileNotFoundException ex2)
					{
						throw new PgpException(306, "An I/O exception has occurred: " + PgpException.GetMessage(ex2));
					}
				}
				// With no caller stream and no output file, output is collected in memory and
				// copied to outputData when CloseStreams runs.
				outputSink = new MemoryOutputStream();
			}
			else
			{
				closeOutputWhenDone = closeOutputAfter;
			}
		}

		/// <summary>
		/// Clears only the streams it closes, so a caller stream with its close flag off stays set
		/// for the next run.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (closeInputWhenDone && inputSource != null)
				{
					inputSource.ou();
					inputSource = null;
				}
				if (closeOutputWhenDone && outputSink != null)
				{
					if (outputSink is MemoryOutputStream)
					{
						// The memory sink's bytes are copied out before closing, which is how
						// GetCipherOutput gets its result.
						outputData.SetBytes(((MemoryOutputStream)outputSink).ToArray());
					}
					outputSink.ou();
					outputSink = null;
				}
			}
			catch (IOException)
			{
				throw new PgpException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Builds the transform for one run: checks FIPS rules, tunes the algorithm, picks the AEAD
		/// or platform cipher, sets mode, padding and sizes, then the key and IV, then AEAD data,
		/// and finally creates the encryptor or decryptor. c is true for encryption.
		/// </summary>
		private void InitializeCipher(bool c)
		{
			ValidateFipsMode();
			ConfigureCipherParameters(c);
			bool isGcm = IsGcmMode();
			bool isAead = GetAeadKind() != 2;
			// GetAeadKind returns 2 for non-AEAD, so this is true for AES-GCM and for ChaCha20
			// with chaChaAead on.
			if (isAead)
			{
				if (isGcm)
				{
					try
					{
						// Platform GCM is used only outside FIPS mode and is forced to a 256-bit
						// key. A failed creation is swallowed, leaving the previous cipher object
						// in place.
						if (!SecurityProvider.FipsMode && usePlatformAes)
						{
							cipher = CryptoUtilities.CreateSymmetricAlgorithmOfBits("aes-gcm", 4);
							ApplyKeySize(256);
						}
						else
						{
							cipher = CryptoUtilities.CreateSymmetricAlgorithm("aes-gcm");
						}
					}
					catch (CryptoException2)
					{
					}
				}
				else
				{
					try
					{
						cipher = CryptoUtilities.CreateSymmetricAlgorithm("chacha20-poly1305");
					}
					catch (CryptoException2)
					{
					}
				}
			}
			else if (algorithm == 0)
			{
				// In FIPS mode, AES with CFB, or CFB with 8-bit feedback and no padding, uses
				// AesCngAlgorithm; otherwise the cipher is swapped only when its type disagrees
				// with usePlatformAes.
				if (SecurityProvider.FipsMode && (3 == cipherMode || (7 == cipherMode && 2 == paddingMode)))
				{
					cipher = new AesCngAlgorithm();
				}
				else if (usePlatformAes && !(cipher is AesCngAlgorithm))
				{
					cipher = CryptoUtilities.CreateSymmetricAlgorithmOfBits("aes", 4);
				}
				else if (!usePlatformAes && cipher is AesCngAlgorithm)
				{
					cipher = CryptoUtilities.CreateSymmetricAlgorithm("aes");
				}
			}
			ApplyCipherMode(cipherMode);
			ApplyPaddingMode(paddingMode);
			// Sizes are written to the cipher only when they differ from what it already reports,
			// which avoids needless setter calls and their exceptions.
			if (IsKeySizeOverridden())
			{
				ApplyKeySize(keySize);
			}
			if (IsBlockSizeOverridden())
			{
				ApplyBlockSize(blockSize);
			}
			try
			{
				// Example: a 256-bit key gives 32 bytes of derived key, and a 128-bit block gives
				// a 16-byte derived IV (12 in GCM).
				int derivedKeyLength = GetSyncLock() / 8;
				int derivedIvLength = ComputeIvLength(GetBlockSize());
				if (keyPassword.GetLength() > 0)
				{
					byte[] derivedKey = new byte[derivedKeyLength];
					byte[] derivedIv = new byte[derivedIvLength];
					ValidateKeyPasswordAlgorithm();
					TextBuffer fVk = new TextBuffer();
					fVk.SetText(keyPasswordAlgorithm.GetText());
					fVk.Replace("-", "");
					fVk.Replace("_", "");
					fVk.ToUpperCase();
					int iterations = 0;
					// The name is stripped of '-' and '_' and upper-cased first, so "hmac-sha256"
					// becomes "HMACSHA256" and gets 10000 iterations, while "MD5" gets 10.
					if (digestIterations == -1)
					{
						iterations = 10;
						if (fVk.IndexOf("HMAC") >= 0)
						{
							iterations = 10000;
						}
					}
					else
					{
						iterations = digestIterations;
					}
					TextBuffer fVk2 = new TextBuffer();
					// The salt is decoded and used only when its first two characters pass
					// IsAlphanumeric; otherwise derivation runs without a salt.
					if (keyPasswordSalt.GetLength() >= 2 && XmlSignatureHelper.IsAlphanumeric(keyPasswordSalt.GetCharAt(0)) && XmlSignatureHelper.IsAlphanumeric(keyPasswordSalt.GetCharAt(1)))
					{
						fVk2.SetBytes(StringHelper.DecodeText(8, keyPasswordSalt.GetBytes()));
					}
					Pbkdf1Deriver lE = new Pbkdf1Deriver();
					if (fVk2.GetLength() > 0)
					{
						lE.SetSalt(fVk2.GetBytes());
					}
					lE.SetHashName(fVk.GetText());
					lE.SetPassword(keyPassword.GetText());
					// One derivation fills both key and IV, and these then replace any key and IV
					// set directly.
					lE.DeriveIterated(iterations, derivedKey, derivedIv);
					ivSource.Assign(derivedIv, derivedIvLength);
					key.Assign(derivedKey, derivedKeyLength);
				}
				// ivActual still holds the previous run's IV here, so encrypting under GCM with
				// the same key and IV as last time throws 129.
				if (isGcm && c && ivActual.Equal(ivSource.GetBytes(), ivSource.GetLength()) && lastGcmKey.Equal(key.GetBytes(), key.GetLength()))
				{
					throw new PgpException(129, "Cannot reuse IV for AES GCM encryption.");
				}
				if (key.GetLength() <= 0)
				{
					throw new PgpException(102, "No Key specified.");
				}
				CryptoUtilities.SetKey(cipher, key.GetBytes());
				ivActual.Assign(ivSource);
				// An IV is optional only for RC4, ECB and XTS. Decryption without one throws 103,
				// while encryption fills ivActual through AppendInt with the IV length.
				if (algorithm != 6 && IsReady() != 1 && IsReady() != 9 && ivActual.GetLength() <= 0)
				{
					if (!c)
					{
						throw new PgpException(103, "IV must be specified.");
					}
					// The generated IV stays in ivActual, where GetIv and the IncludeIV prefix in
					// Transform can read it.
					XmlSignatureHelper.AppendInt(ivActual, derivedIvLength);
				}
				if (ivActual.GetLength() > 0)
				{
					if (isAead)
					{
						// AEAD ciphers take the IV through TrySetIv, and a false result becomes
						// error 123.
						if (!((AeadAlgorithm)cipher).TrySetIv(ivActual.GetBytes()))
						{
							throw new PgpException(123, "Specified IV is not a valid size for this algorithm.");
						}
					}
					else
					{
						cipher.IV = ivActual.GetBytes();
					}
				}
				ApplyFeedbackSize();
				if (isAead)
				{
					// Hex text, when present, takes priority and is decoded into the binary AAD
					// buffer before being passed to the cipher.
					if (additionalAuthDataHex.GetLength() > 0)
					{
						if (!XmlSignatureHelper.IsHexString(additionalAuthDataHex.GetText()))
						{
							throw new PgpException(127, "AdditionalAuthData must be hex encoded.");
						}
						additionalAuthData.Clear();
						XmlSignatureHelper.DecodeHex(additionalAuthDataHex.GetText(), additionalAuthData);
					}
					((AeadAlgorithm)cipher).SetAssociatedData(additionalAuthData.GetBytes());
					if (!c)
					{
						// For decryption the tag must come from AuthTag, or from the end of the
						// data when includeAuthTag is on. Without either, and with a positive tag
						// length, 126 is thrown.
						if (authTag.GetLength() > 0)
						{
							try
							{
								((AeadAlgorithm)cipher).SetTag(authTag.GetBytes());
							}
							catch (CryptoException2 ex2)
							{
								throw new PgpException(125, PgpException.GetMessage(ex2));
							}
						}
						else if (!includeAuthTag && authTagLength > 0)
						{
							throw new PgpException(126, "AuthTag must be specified.");
						}
					}
					else if (isGcm)
					{
						// Recorded only on GCM encryption, for the reuse check on the next run.
						lastGcmKey.SetText(key.GetText());
					}
					if (authTagLength >= 0)
					{
						try
						{
							((AeadAlgorithm)cipher).SetTagLength(authTagLength);
						}
						catch (CryptoException2 ex3)
						{
							throw new PgpException(125, PgpException.GetMessage(ex3));
						}
					}
				}
				if (!isAead)
				{
					// For plain ChaCha20 the initial block counter is passed through SetTweak.
					if (algorithm == 11)
					{
						((WideBlockCipher)cipher).SetTweak(GetInitialCounter());
					}
					transform = ((!c) ? cipher.CreateDecryptor() : cipher.CreateEncryptor());
					// XTS settings go on the transform itself, with the data unit length and
					// starting tweak set through whichever of the two transform types was
					// returned.
					if (IsXtsMode())
					{
						if (transform is StreamingCipherTransform)
						{
							StreamingCipherTransform xwL = (StreamingCipherTransform)transform;
							xwL.SetFeedbackSize(xtsDataUnitLength);
							xwL.SetStreamPosition(xtsInitialTweak);
						}
						else
						{
							OcbTransform uj = (OcbTransform)transform;
							uj.SetRefreshInterval(xtsDataUnitLength);
							uj.SetNonce(xtsInitialTweak);
						}
					}
				}
				else
				{
					// For ChaCha20-Poly1305 the initial counter is handed over through SetTagSize.
					if (chaChaAead)
					{
						((GcmCipher)cipher).SetTagSize(GetInitialCounter());
					}
					transform = ((!c) ? ((AeadAlgorithm)cipher).CreateDecryptor() : ((AeadAlgorithm)cipher).CreateEncryptor());
				}
			}
			catch (CryptoException2 ex4)
			{
				throw new PgpException(ex4);
			}
		}

		/// <summary>
		/// Processes one piece of input and returns the bytes ready so far. When isFinal is true it
		/// also flushes the held-back tail, finishes padding or tag handling, and resets the state
		/// so the next call starts a new run.
		/// </summary>
		private byte[] Transform(bool encrypt, byte[] data, int length, bool isFinal)
		{
			int ivBytesRead = 0;
			int chunkLength = 0;
			int tagLength = authTagLength / 8;
			int bytesWritten = 0;
			bool isGcm = IsGcmMode();
			bool isStreamCipher = IsStreamCipher();
			bool isAead = GetAeadKind() != 2;
			outputBuffer.Clear();
			// A change of direction, say a decrypt call while an encrypt is live, drops the old
			// transform so it is rebuilt.
			if (processingState == 2 || processingState == 3)
			{
				if (processingState != ((!encrypt) ? 3 : 2))
				{
					processingState = 0;
				}
			}
			// State 1 only makes sense while decrypting, so an encrypt call in that state starts
			// over.
			if (encrypt && processingState == 1)
			{
				processingState = 0;
			}
			int unitLength = GetBlockSize() / 8;
			// In XTS the holdback unit is the data unit length in bytes instead of the block size;
			// for example 512 instead of 16.
			if (IsReady() == 9)
			{
				unitLength = xtsDataUnitLength;
			}
			int ivSize = ComputeIvLength(GetBlockSize());
			if (processingState == 0 || processingState == 1)
			{
				// With IncludeIV, decryption takes the IV from the front of the data, possibly
				// across several calls. Example: with a 16-byte IV, a 10-byte first call returns
				// empty output, and a 20-byte second call uses 6 more IV bytes and passes the
				// other 14 on.
				if (includeIv && !encrypt)
				{
					if (processingState == 0)
					{
						ivSource.Clear();
						processingState = 1;
					}
					while (ivSource.GetLength() < ivSize && ivBytesRead < length)
					{
						ivSource.Append(data[ivBytesRead++]);
					}
					if (ivSource.GetLength() < ivSize)
					{
						return SecurityProvider.EmptyBytes2;
					}
					length -= ivBytesRead;
					byte[] payload = new byte[length];
					DictionaryHelper.Copy(data, ivBytesRead, payload, 0, length);
					data = payload;
				}
				// The transform is built only after the IV is complete, because InitializeCipher
				// loads ivSource into the cipher.
				InitializeCipher(encrypt);
				pendingInput.Clear();
				// On encryption the IV used goes first in the output, matching what the decrypt
				// path strips off.
				if (includeIv & encrypt)
				{
					outputBuffer.AppendBytes(ivActual.GetBytes(), ivActual.GetLength());
				}
				processingState = ((!encrypt) ? 3 : 2);
			}
			pendingInput.AppendBytes(data, length);
			// The final full unit plus the tag is held back for the final call. Example: 60
			// pending bytes with a 16-byte tag and 16-byte unit gives ((60-16)/16-1)*16 = 16 bytes
			// transformed now.
			if (isGcm && !encrypt && includeAuthTag)
			{
				chunkLength = ((pendingInput.GetLength() - tagLength) / unitLength - 1) * unitLength;
			}
			else if (isAead && !encrypt && includeAuthTag)
			{
				chunkLength = ((pendingInput.GetLength() - authTagLength / 8) / unitLength - 1) * unitLength;
			}
			else if (isStreamCipher || (IsReady() == 8 && IsWindowsPlatform() == 2))
			{
				// Stream ciphers pass every buffered byte through; there is no block to hold back.
				chunkLength = pendingInput.GetLength();
			}
			else
			{
				// One whole block is always held back for TransformFinalBlock padding. Example: 40
				// pending bytes with 16-byte blocks gives (2-1)*16 = 16 transformed now and 24
				// kept; 10 bytes gives -16, so nothing runs.
				chunkLength = (pendingInput.GetLength() / unitLength - 1) * unitLength;
			}
			if (chunkLength > 0)
			{
				try
				{
					byte[] transformed = new byte[chunkLength];
					bytesWritten = transform.TransformBlock(pendingInput.GetBytes(), 0, chunkLength, transformed, 0);
					outputBuffer.AppendBytes(transformed, bytesWritten);
				}
				catch (Exception ex)
				{
					throw new PgpException(105, PgpException.GetMessage(ex));
				}
				// Called with the count just transformed, so the remaining pendingInput bytes are
				// the ones still to process.
				pendingInput.SetCurrent(chunkLength);
			}
			if (isFinal)
			{
				chunkLength = pendingInput.GetLength();
				// The last tagLength bytes are the tag. Example: 40 pending bytes with a 16-byte
				// tag leave 24 bytes of ciphertext, and fewer than 16 bytes throws 128.
				if (isAead && !encrypt && includeAuthTag)
				{
					if (chunkLength < tagLength)
					{
						throw new PgpException(128, "No AuthTag found!");
					}
					chunkLength -= tagLength;
					((ICryptoStream)transform).SetAdditionalData(pendingInput.GetFirstBytes(chunkLength));
				}
				try
				{
					byte[] transformed = transform.TransformFinalBlock(pendingInput.GetBytes(), 0, chunkLength);
					outputBuffer.AppendBytes(transformed, transformed.Length);
				}
				catch (Exception ex2)
				{
					int errorCode = PgpException.GetExceptionCode(ex2);
					// Code 2001 from the final block is reported as invalid ciphertext (128);
					// other codes pass through unchanged.
					if (errorCode == 2001)
					{
						throw new PgpException(128, "Invalid cipher text.");
					}
					throw new PgpException(errorCode, PgpException.GetMessage(ex2));
				}
				// Reset after finishing so the next call rebuilds the cipher and cannot continue a
				// finished run.
				ClearProcessingState();
				// The produced tag is always stored in authTag and is also appended to the output
				// when includeAuthTag is on.
				if (isAead & encrypt)
				{
					authTag.Clear();
					byte[] tag = ((ICryptoStream)transform).GetTag();
					if (includeAuthTag)
					{
						outputBuffer.AddBytes(tag);
					}
					authTag.Assign(tag, tag.Length);
				}
			}
			return outputBuffer.GetBytes();
		}

		/// <summary>
		/// c is true to encrypt. Each read chunk goes through Transform without finishing, then an
		/// empty final call flushes the held-back tail; CloseStreams runs even when an error is
		/// thrown.
		/// </summary>
		private void ProcessStream(bool c)
		{
			byte[] buffer = new byte[SecurityProvider.BufferSize];
			int bytesRead = 0;
			TextBuffer fVk = new TextBuffer();
			OpenStreams();
			try
			{
				while (true)
				{
					bytesRead = inputSource.qk(buffer);
					if (bytesRead > 0)
					{
						// With armor, encrypted output is encoded by EncodeHashBytes before
						// writing, and input read for decryption is passed through
						// EncodeBase64Range before Transform.
						if (useArmor)
						{
							fVk.Clear();
							if (c)
							{
								byte[] encrypted = Transform(c, buffer, bytesRead, false);
								XmlSignatureHelper.EncodeHashBytes(encrypted, encrypted.Length, fVk);
								outputSink.bJ(fVk.GetBytes(), 0, fVk.GetLength());
							}
							else
							{
								XmlSignatureHelper.EncodeBase64Range(buffer, 0, bytesRead, fVk);
								outputSink.kG(Transform(c, fVk.GetBytes(), fVk.GetLength(), false));
							}
						}
						else
						{
							outputSink.kG(Transform(c, buffer, bytesRead, false));
						}
					}
					// Called on every loop pass, including the last read of zero or less, which
					// ReportProgress ignores.
					ReportProgress(bytesRead);
					if (bytesRead <= 0)
					{
						break;
					}
				}
				// Decrypting input that never started a transform (state not 3) throws 112, except
				// for RC4.
				if (bytesRead <= 0 && !c && processingState != 3 && algorithm != 6)
				{
					throw new PgpException(112, "Input cannot be empty.");
				}
				// The final call flushes held-back bytes, padding and any tag; with armor on
				// encryption that tail is encoded like the earlier chunks.
				buffer = Transform(c, SecurityProvider.EmptyBytes2, 0, true);
				if (useArmor & c)
				{
					fVk.Clear();
					XmlSignatureHelper.EncodeHashBytes(buffer, buffer.Length, fVk);
				}
				else
				{
					fVk.SetBytes(buffer);
				}
				outputSink.bJ(fVk.GetBytes(), 0, fVk.GetLength());
			}
			catch (IOException ex)
			{
				throw new PgpException(104, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
			}
			finally
			{
				CloseStreams();
			}
		}

		private void ClearProcessingState()
		{
			processingState = 0;
		}

		/// <summary>
		/// Maps 0 to PKCS7, 1 to Zeros, 2 to None, 3 to ANSIX923 and 4 to ISO10126 in the
		/// framework's PaddingMode.
		/// </summary>
		private void ApplyPaddingMode(int c)
		{
			ClearProcessingState();
			int platformPadding = -1;
			if (c == 0)
			{
				platformPadding = 2;
			}
			else if (c == 1)
			{
				platformPadding = 3;
			}
			else if (c == 2)
			{
				platformPadding = 1;
			}
			else if (c == 3)
			{
				platformPadding = 4;
			}
			else if (c == 4)
			{
				platformPadding = 5;
			}
			CryptoUtilities.SetPaddingMode(cipher, (PaddingMode)platformPadding);
		}

		/// <summary>
		/// Maps CBC, ECB, OFB, CFB and CTS to the framework CipherMode values 1 to 5. The two
		/// alternate codes share OFB and CFB, since ApplyFeedbackSize only changes their feedback
		/// width.
		/// </summary>
		private void ApplyCipherMode(int c)
		{
			ClearProcessingState();
			int platformMode = 0;
			switch (c)
			{
			case 0:
				platformMode = 1;
				break;
			case 1:
				platformMode = 2;
				break;
			case 2:
			case 5:
				platformMode = 3;
				break;
			case 3:
			case 7:
				platformMode = 4;
				break;
			case 4:
				platformMode = 5;
				break;
			default:
				switch (c)
				{
				// GCM leaves the mode untouched because InitializeCipher has already chosen a GCM
				// cipher object; CTR and XTS are passed on as values 6 and 7, and unknown codes
				// throw 101.
				case 6:
					return;
				case 8:
					platformMode = 6;
					break;
				case 9:
					platformMode = 7;
					break;
				default:
					throw new PgpException(101, "Invalid CipherMode.");
				}
				break;
			}
			CryptoUtilities.SetCipherMode(cipher, (CipherMode)platformMode);
		}

		/// <summary>
		/// Accepts a name that begins with "hmac" (after trimming and lower-casing) and contains
		/// one of the listed digests, or exactly sha1, md5 or md2; anything else throws 101.
		/// </summary>
		private void ValidateKeyPasswordAlgorithm()
		{
			TextBuffer fVk = new TextBuffer();
			fVk.SetText(keyPasswordAlgorithm.GetText());
			fVk.TrimStart();
			fVk.ToLower();
			if (fVk.IndexOf("hmac") == 0 && (fVk.IndexOf("ripemd160") >= 0 || fVk.IndexOf("sha1") >= 0 || fVk.IndexOf("md5") >= 0 || fVk.IndexOf("sha224") >= 0 || fVk.IndexOf("sha256") >= 0 || fVk.IndexOf("sha384") >= 0 || fVk.IndexOf("sha512") >= 0))
			{
				return;
			}
			if (!fVk.Equal("sha1") && !fVk.Equal("md5") && !fVk.Equal("md2"))
			{
				throw new PgpException(101, "Invalid KeyPasswordAlgorithm.");
			}
		}

		/// <summary>
		/// Returns an IV length in bytes. Examples: GCM gives 12, ChaCha20 gives ivLength, Salsa20
		/// gives 8 or 24 by variant, and any other algorithm gives the block bits over 8, so 128
		/// gives 16.
		/// </summary>
		internal int ComputeIvLength(int c)
		{
			if (IsGcmMode())
			{
				return 12;
			}
			if (algorithm == 11)
			{
				return ivLength;
			}
			if (algorithm == 12)
			{
				if (salsaAlgorithm == 0)
				{
					return 8;
				}
				if (salsaAlgorithm == 1)
				{
					return 24;
				}
			}
			return c / 8;
		}

		private bool IsGcmMode()
		{
			return cipherMode == 6 && algorithm == 0;
		}

		private bool IsXtsMode()
		{
			return cipherMode == 9 && algorithm == 0;
		}

		/// <summary>
		/// Returns 0 for AES-GCM, 1 for ChaCha20 with AEAD on and 2 for no AEAD; callers only test
		/// for 2.
		/// </summary>
		private int GetAeadKind()
		{
			if (IsGcmMode())
			{
				return 0;
			}
			if (algorithm == 11 && chaChaAead)
			{
				return 1;
			}
			return 2;
		}

		private bool IsStreamCipher()
		{
			return algorithm == 6 || algorithm == 11 || algorithm == 12;
		}

		/// <summary>
		/// True only for a positive override that differs from the cipher's current block size.
		/// </summary>
		private bool IsBlockSizeOverridden()
		{
			return blockSize > 0 && blockSize != GetActualBlockSize();
		}

		private bool IsKeySizeOverridden()
		{
			return keySize > 0 && keySize != ReadActualKeySize();
		}

		private int GetActualBlockSize()
		{
			return CryptoUtilities.GetBlockSize(cipher);
		}

		/// <summary>
		/// After a size change, both IV buffers are resized to the matching IV length and the
		/// feedback size follows the new block size.
		/// </summary>
		private void ApplyBlockSize(int c)
		{
			try
			{
				cipher.BlockSize = c;
			}
			catch (CryptoException2 n)
			{
				throw new PgpException(107, "Block size is not valid for this algorithm.");
			}
			int c2 = ComputeIvLength(c);
			ivSource.SetLength(c2);
			ivActual.SetLength(c2);
			SetFeedbackSize(c);
		}

		/// <summary>
		/// The alternate OFB/CFB codes use 8-bit feedback; plain OFB/CFB use a full block. Other
		/// modes keep whatever feedback the cipher has.
		/// </summary>
		private void ApplyFeedbackSize()
		{
			if (cipherMode == 5 || cipherMode == 7)
			{
				SetFeedbackSize(8);
			}
			else if (cipherMode == 2 || cipherMode == 3)
			{
				SetFeedbackSize(GetBlockSize());
			}
		}

		/// <summary>
		/// In FIPS mode, throws 501 for any algorithm but AES, for CTS or OFB, and for a password
		/// hash outside SHA1 and the HMAC-SHA set.
		/// </summary>
		internal void ValidateFipsMode()
		{
			if (SecurityProvider.FipsMode)
			{
				if (algorithm != 0)
				{
					throw new PgpException(501, "This algorithm is not FIPS compliant.");
				}
				if (cipherMode == 4 || cipherMode == 2)
				{
					throw new PgpException(501, "CTS and OFB are not supported in FIPS compliant mode.");
				}
				if (keyPassword.GetLength() > 0 && !keyPasswordAlgorithm.EqualsIgnoreCase("HMAC-SHA1") && !keyPasswordAlgorithm.EqualsIgnoreCase("HMAC-SHA256") && !keyPasswordAlgorithm.EqualsIgnoreCase("HMAC-SHA384") && !keyPasswordAlgorithm.EqualsIgnoreCase("HMAC-SHA512") && !keyPasswordAlgorithm.EqualsIgnoreCase("SHA1"))
				{
					TextBuffer fVk = new TextBuffer();
					fVk.AppendFormat("The KeyPasswordAlgorithm %s is not supported in FIPS compliant mode. The supported KeyPasswordAlgorithm values are: ", keyPasswordAlgorithm.GetText());
					fVk.Add("SHA1, ");
					fVk.Add("HMAC-SHA1, HMAC-SHA256, HMAC-SHA384, and HMAC-SHA512.");
					throw new PgpException(501, fVk.GetText());
				}
			}
		}

		/// <summary>
		/// Percent is processed*100/total, capped at 100; for example 5000 of 20000 gives 25. It is
		/// -1 when the total is unknown, and counts of zero or less are ignored.
		/// </summary>
		public virtual void ReportProgress(long c)
		{
			if (c > 0)
			{
				processedBytes += c;
				int n = -1;
				if (totalBytes > 0)
				{
					n = (int)(processedBytes * 100 / totalBytes);
					if (n > 100)
					{
						n = 100;
					}
				}
				NotifyProgress(processedBytes, n);
			}
		}

		/// <summary>
		/// Forwards to the listener only when the constructor's sink implemented IDateReader.
		/// </summary>
		public override void WriteTokenCode(int c, string n)
		{
			if (listener != null)
			{
				listener.ReadDateText(c, n);
			}
		}

		public virtual void NotifyProgress(long c, int n)
		{
			if (listener != null)
			{
				listener.ReadDateValue(c, n);
			}
		}
	}
}
