/*
 * Runs OpenPGP-style message tasks (encrypt, sign, sign-and-encrypt, decrypt, verify,
 * decrypt-and-verify, recipient listing) over streams or whole in-memory buffers. Every public
 * task method goes through RunTask. RunTask rejects a second task while one is running, opens the
 * input and output streams, and picks the streaming or in-memory path from useMemoryMode. In a
 * finally block it closes the streams and clears currentTask. Decoding is a state machine driven
 * by the first packet type, and it descends into compressed, encrypted and, optionally, literal
 * packets. Encoding wraps literal data in signature, compression, encryption and armor layers.
 * Settings are read and written by name through QZ, and errors, passphrase requests, key info,
 * progress and log lines are forwarded to an optional listener.
 */
using System;
using System.Security.Cryptography;

namespace talvoria
{
	internal sealed class Rfx : Rfl, Rfw, RfP
	{
		/// <summary>
		/// Task codes held in currentTask. TaskNone means the instance is idle, and RunTask puts it
		/// back in its finally block whatever happened.
		/// </summary>
		private const int TaskNone = 0;
		private const int TaskReset = 1;
		private const int TaskEncrypt = 2;
		private const int TaskSign = 3;
		private const int TaskSignAndEncrypt = 4;
		private const int TaskDecrypt = 5;
		private const int TaskVerify = 6;
		private const int TaskDecryptAndVerify = 7;
		private const int TaskGetRecipientInfo = 8;
		/// <summary>
		/// Packet-reading states for ReadPackets and DecodePackets. A state is picked from the type
		/// of a packet read while in StateNone.
		/// </summary>
		private const int StateNone = 0;
		private const int StateEncrypted = 1;
		private const int StateSigned = 2;
		private const int StateCompressed = 3;
		private const int StateLiteral = 4;
		private const int StateOnePassSignature = 5;
		/// <summary>
		/// Verification outcomes passed to J and on to the listener. Only VerifySucceeded sets
		/// signatureVerified, so VerifySucceededIgnored does not satisfy RequireSignature.
		/// </summary>
		private const int VerifySucceeded = 0;
		private const int VerifyFailed = 1;
		private const int VerifyKeyNotFound = 2;
		private const int VerifySucceededIgnored = 3;
		/// <summary>
		/// Values of recursiveDecryptMode. On and Off force recursiveDecrypt in RunTask. Auto
		/// leaves the choice to the decoders, which look for a special Version armor header.
		/// </summary>
		private const int RecursiveDecryptAuto = 0;
		private const int RecursiveDecryptOn = 1;
		private const int RecursiveDecryptOff = 2;
		/// <summary>
		/// Bit flags decoded by ApplyAutoSelectFlags. For example, a value of 5 turns on
		/// compression and hash auto-selection but not encryption.
		/// </summary>
		private const int AutoSelectCompression = 1;
		private const int AutoSelectEncryption = 2;
		private const int AutoSelectHash = 4;

		/// <summary>
		/// OpenPGP packet tag numbers, compared with packet.K() throughout decoding and signing.
		/// </summary>
		private const int PacketPublicKeySessionKey = 1;
		private const int PacketSignature = 2;
		private const int PacketSymmetricSessionKey = 3;
		private const int PacketOnePassSignature = 4;
		private const int PacketCompressed = 8;
		private const int PacketSymmetricData = 9;
		private const int PacketMarker = 10;
		private const int PacketLiteral = 11;
		private const int PacketIntegrityProtectedData = 18;

		/// <summary>
		/// Armor block kinds given to and read back from RfT. ArmorNone is used when writing
		/// unarmored output, and the decoders compare against it to decide whether input was
		/// armored.
		/// </summary>
		private const int ArmorMessage = 0;
		private const int ArmorSignature = 5;
		private const int ArmorClearSigned = 6;
		private const int ArmorNone = 99;

		private bool detachedSignature;
		private bool clearSignature;
		private bool asciiArmor;
		private bool overwrite;

		/// <summary>
		/// Decide, for one run, whether CloseStreams closes each stream. OpenStreams sets them to
		/// true for streams it created itself, and copies the close-after-process settings for
		/// streams the caller supplied.
		/// </summary>
		private bool closeInput;
		private bool closeOutput;
		/// <summary>
		/// A caller-supplied stream stays referenced across runs unless it was closed. A stream
		/// created by OpenStreams is closed and nulled, so the next run opens a fresh one.
		/// </summary>
		private RCD inputStream;
		private RCD outputStream;
		private bool closeInputStreamAfterProcess;
		private bool closeOutputStreamAfterProcess;
		private int logLevel;
		private bool requireValidSignature;
		private bool requireEncryption;
		private bool requireSignature;
		/// <summary>
		/// Cleared at the start of each decode and checked by CheckRequirements afterwards.
		/// messageDecrypted is set only when a session key was found and the data packets were
		/// processed.
		/// </summary>
		private bool signatureVerified;
		private bool messageDecrypted;
		private int currentTask;
		private int compressionLevel;
		private bool useMemoryMode;
		/// <summary>
		/// Progress counters. totalInputLength becomes -1 when the input length can't be obtained,
		/// and UpdateProgress then reports -1 percent.
		/// </summary>
		private long totalInputLength;
		private long bytesProcessed;
		private int progressThreshold;
		private long bytesSinceProgress;
		/// <summary>
		/// Defaults to true in Reset. So even with autoSelectFlags at 0, SelectAlgorithms runs the
		/// hash choice through RwY.o for each usable signing key.
		/// </summary>
		private bool autoSelectDsaHash;
		private int autoSelectFlags;
		private bool autoSelectCompression;
		private bool autoSelectEncryption;
		private bool autoSelectHash;
		/// <summary>
		/// Used only when a PGPZip directory is set. OpenStreams packs the directory into the input
		/// before encoding, and CloseStreams unpacks the output after decoding.
		/// </summary>
		private RfD zipArchive;
		private bool readFromProgressEvent;
		private bool writeToProgressEvent;
		private bool readAborted;
		private bool allowEmptyInput;
		private bool splitHeaders;
		/// <summary>
		/// recursiveDecrypt is the effective per-run flag. recursiveDecryptMode is the user setting
		/// it is derived from.
		/// </summary>
		private bool recursiveDecrypt;
		private int recursiveDecryptMode;
		private bool allowOldPacketType;
		private bool forceV3Signature;
		/// <summary>
		/// Reset sets this to true. SelectAlgorithms clears it when allowOldPacketType is on and a
		/// recipient key's yv() is 0, and only Reset sets it back. The encoders use it to choose
		/// the integrity-protected RwQ packet or the plain RwA packet.
		/// </summary>
		private bool useIntegrityProtection;
		private bool requireIntegrityProtectedPacket;
		private bool deleteOutputFileOnError;
		/// <summary>
		/// Passed unchanged to key methods that build one-pass, signature and session-key packets.
		/// The constructor sets it to 2 and Reset does not touch it.
		/// </summary>
		private int keySelectionMethod;
		/// <summary>
		/// May be null. In that case every forwarding method at the end of the class does nothing.
		/// </summary>
		private RfN listener;

		/// <summary>
		/// keys serves as signing keys when encoding and as decryption keys when decoding.
		/// recipientKeys is used for encryption, and signerKeys for looking up verification keys.
		/// </summary>
		private RCi keys = new RCi();
		private RCi recipientKeys = new RCi();
		private RCi signerKeys = new RCi();
		private RCi headers = new RCi();
		private RBx hashAlgorithm = new RBx();
		private RBx passphrase = new RBx();
		private RBx encryptionAlgorithm = new RBx();
		private RBx compressionMethod = new RBx();
		private RBx inputMessage = new RBx();
		private RBx outputMessage = new RBx();
		private RBx inputFile = new RBx();
		private RBx outputFile = new RBx();
		private RBx detachedSignatureData = new RBx();
		private RBx publicKeyringFile = new RBx();
		private RBx secretKeyringFile = new RBx();
		/// <summary>
		/// Hold the algorithms chosen by SelectAlgorithms for the current encode. The p, R and bw
		/// getters prefer these and fall back to the configured values when they are empty.
		/// </summary>
		private RBx usedHashAlgorithm = new RBx();
		private RBx usedEncryptionAlgorithm = new RBx();
		private RBx usedCompressionMethod = new RBx();
		private RBx zipDirectory = new RBx();
		private RBx filename = new RBx();

		/// <summary>
		/// Any object may be passed as the listener. A value that is not an RfN leaves listener
		/// null, so events are dropped. Most values set here are not touched by Reset, so they
		/// survive a reset task.
		/// </summary>
		public Rfx(object listener, object owner)
			: base(owner)
		{
			if (listener is RfN)
			{
				this.listener = (RfN)listener;
			}

			// zipArchive must exist before Reset runs, because Reset calls its QC.
			zipArchive = new RfD(listener, owner);
			useMemoryMode = false;
			allowOldPacketType = false;
			forceV3Signature = false;
			recursiveDecrypt = false;
			requireEncryption = false;
			requireSignature = false;
			requireIntegrityProtectedPacket = false;
			deleteOutputFileOnError = false;
			keySelectionMethod = 2;
			closeInputStreamAfterProcess = true;
			closeOutputStreamAfterProcess = true;
			recursiveDecryptMode = RecursiveDecryptAuto;
			progressThreshold = 0;
			bytesSinceProgress = 0L;

			Reset();
		}

		public bool I()
		{
			return asciiArmor;
		}

		public void h(bool value)
		{
			asciiArmor = value;
		}

		public bool g()
		{
			return clearSignature;
		}

		public void e(bool value)
		{
			clearSignature = value;
		}

		/// <summary>
		/// Reports the compression actually chosen by the last SelectAlgorithms when one is
		/// recorded, otherwise the configured method. Both encoders read compression through this
		/// getter.
		/// </summary>
		public string p()
		{
			if (usedCompressionMethod.n() > 0)
			{
				return usedCompressionMethod.f();
			}
			return this.Y();
		}

		public string Y()
		{
			return compressionMethod.f();
		}

		public void v(string value)
		{
			compressionMethod.q(value);
		}

		public bool w()
		{
			return this.detachedSignature;
		}

		public void D(bool value)
		{
			this.detachedSignature = value;
		}

		public string q()
		{
			return passphrase.f();
		}

		public void a(string value)
		{
			passphrase.q(value);
		}

		/// <summary>
		/// Same fallback as p: the recorded cipher first, then the configured one.
		/// </summary>
		public string R()
		{
			if (usedEncryptionAlgorithm.n() > 0)
			{
				return usedEncryptionAlgorithm.f();
			}
			return v();
		}

		public string v()
		{
			return encryptionAlgorithm.f();
		}

		public void M(string value)
		{
			encryptionAlgorithm.q(value);
		}

		public bool c()
		{
			return overwrite;
		}

		public void T(bool value)
		{
			overwrite = value;
		}

		/// <summary>
		/// Storing the flags also recomputes the three auto-select booleans. Reset clears both the
		/// flags and the booleans.
		/// </summary>
		public void n(int value)
		{
			autoSelectFlags = value;
			ApplyAutoSelectFlags(autoSelectFlags);
		}

		public int o()
		{
			return autoSelectFlags;
		}

		public bool L()
		{
			return allowOldPacketType;
		}

		public void J(bool value)
		{
			allowOldPacketType = value;
		}

		public bool T()
		{
			return forceV3Signature;
		}

		public void U(bool value)
		{
			forceV3Signature = value;
		}

		public bool K()
		{
			return requireIntegrityProtectedPacket;
		}

		public void p(bool value)
		{
			requireIntegrityProtectedPacket = value;
		}

		public bool z()
		{
			return requireEncryption;
		}

		public void q(bool value)
		{
			requireEncryption = value;
		}

		public bool bI()
		{
			return requireSignature;
		}

		public void f(bool value)
		{
			requireSignature = value;
		}

		public int bb()
		{
			return keySelectionMethod;
		}

		public void R(int value)
		{
			keySelectionMethod = value;
		}

		public RCi bF()
		{
			return this.keys;
		}

		public RCi bg()
		{
			return headers;
		}

		public RCi bp()
		{
			return recipientKeys;
		}

		public RCi bj()
		{
			return signerKeys;
		}

		public byte[] bm()
		{
			return inputMessage.X();
		}

		public void Gh(byte[] value)
		{
			inputMessage.h(value);
		}

		public byte[] bd()
		{
			return outputMessage.X();
		}

		public void Ge(byte[] value)
		{
			outputMessage.h(value);
		}

		public string bY()
		{
			return inputFile.f();
		}

		public void Gv(string value)
		{
			inputFile.q(value);
		}

		public string bS()
		{
			return outputFile.f();
		}

		public void GD(string value)
		{
			outputFile.q(value);
		}

		public string bA()
		{
			return hashAlgorithm.f();
		}

		public void Ga(string value)
		{
			hashAlgorithm.q(value);
		}

		/// <summary>
		/// The effective hash name used by the signing code: the auto-selected value if one was
		/// recorded, otherwise the configured one.
		/// </summary>
		public string bw()
		{
			if (this.usedHashAlgorithm.n() > 0)
			{
				return this.usedHashAlgorithm.f();
			}
			return bA();
		}

		/// <summary>
		/// The raw value is stored first. If its first two characters pass RwY.Is and the whole
		/// value does not pass RwY.IA, the buffer is cleared and refilled by RwY.Ix from the
		/// original string. A value that passes RwY.IA is kept as given, because the decoders later
		/// load such values through RwY.s.
		/// </summary>
		public void GM(string value)
		{
			detachedSignatureData.q(value);

			if (detachedSignatureData.n() >= 2 && RwY.Is(detachedSignatureData.Az(0)) && RwY.Is(detachedSignatureData.Az(1))
				&& !RwY.IA(detachedSignatureData.f()))
			{
				detachedSignatureData.w();
				RwY.Ix(value, detachedSignatureData);
			}
		}

		public int bq()
		{
			return logLevel;
		}

		public void GT(int value)
		{
			logLevel = value;
		}

		/// <summary>
		/// Each public task method only chooses a task code. All stream handling, error reporting
		/// and cleanup happen in RunTask.
		/// </summary>
		public void bE()
		{
			RunTask(TaskDecrypt);
		}

		public void bx()
		{
			RunTask(TaskDecryptAndVerify);
		}

		public void bH()
		{
			RunTask(TaskEncrypt);
		}

		public void bR()
		{
			RunTask(TaskGetRecipientInfo);
		}

		public void bu()
		{
			RunTask(TaskReset);
		}

		/// <summary>
		/// Setting a stream here overrides the file and in-memory sources in OpenStreams until
		/// CloseStreams closes and nulls it.
		/// </summary>
		public void Gn(RCD stream)
		{
			inputStream = stream;
		}

		public void GJ(RCD stream)
		{
			outputStream = stream;
		}

		public void bv()
		{
			RunTask(TaskSign);
		}

		public void bN()
		{
			RunTask(TaskSignAndEncrypt);
		}

		public void bc()
		{
			RunTask(TaskVerify);
		}

		public string GU(RHB setting)
		{
			return QZ(setting);
		}

		/// <summary>
		/// Dispatches a named setting. When setting.T() is true the current value is returned as
		/// text; otherwise the value carried by setting is stored and "" is returned. Unknown names
		/// go to the base class. Some names are aliases, such as the AfterProcess and
		/// AfterProcessing pair. A read of DetachedSignatureData does not match this first branch
		/// and is tested against the remaining names.
		/// </summary>
		protected internal override string QZ(RHB setting)
		{
			if (setting.w("DetachedSignatureData") && !setting.T())
			{
				GM(setting.w());
			}
			else if (setting.w("VersionHeader"))
			{
				// VersionHeader, KeyIdLength, UseFipsCompliantAlgorithms and UsePlatformAES are
				// stored through static RwY members, so a change affects every instance rather
				// than only this one.
				if (setting.T())
				{
					return RwY.h();
				}

				RwY.I(setting.w());
			}
			else if (setting.w("KeyIdLength"))
			{
				if (setting.T())
				{
					return RwY.jid.ToString() ?? "";
				}

				// Any value other than 8 is stored as 4.
				RwY.jid = (setting.D() == 8) ? 8 : 4;
			}
			else if (setting.w("CloseInputStreamAfterProcess") || setting.w("CloseInputStreamAfterProcessing"))
			{
				if (setting.T())
				{
					return closeInputStreamAfterProcess.ToString() ?? "";
				}

				closeInputStreamAfterProcess = setting.U();
			}
			else if (setting.w("CloseOutputStreamAfterProcess") || setting.w("CloseOutputStreamAfterProcessing"))
			{
				if (setting.T())
				{
					return closeOutputStreamAfterProcess.ToString() ?? "";
				}

				closeOutputStreamAfterProcess = setting.U();
			}
			else if (setting.w("RequireValidSignature"))
			{
				if (setting.T())
				{
					return requireValidSignature.ToString() ?? "";
				}

				requireValidSignature = setting.U();
			}
			else if (setting.w(""))
			{
				if (setting.T())
				{
					return q();
				}

				a(setting.w());
			}
			else if (setting.w("LogLevel"))
			{
				if (setting.T())
				{
					return logLevel.ToString() ?? "";
				}

				logLevel = setting.D();
			}
			else if (setting.w("CompressionLevel"))
			{
				if (setting.T())
				{
					return this.compressionLevel.ToString() ?? "";
				}

				this.compressionLevel = setting.D();
			}
			else if (setting.w("UseMemoryMode"))
			{
				if (setting.T())
				{
					return useMemoryMode.ToString() ?? "";
				}

				useMemoryMode = setting.U();
			}
			else if (setting.w("PublicKeyringFile"))
			{
				if (setting.T())
				{
					return publicKeyringFile.f();
				}

				publicKeyringFile.q(setting.w());
			}
			else if (setting.w("SecretKeyringFile"))
			{
				if (setting.T())
				{
					return this.secretKeyringFile.f();
				}

				this.secretKeyringFile.q(setting.w());
			}
			else if (setting.w("AutoSelectDSASignatureHashAlgorithm")
				|| setting.w("EnsureValidDSASignatureHashAlgorithm"))
			{
				if (setting.T())
				{
					return autoSelectDsaHash.ToString() ?? "";
				}

				autoSelectDsaHash = setting.U();
			}
			else if (setting.w("PGPZipDir"))
			{
				if (setting.T())
				{
					return zipDirectory.f();
				}

				zipDirectory.q(setting.w());
			}
			else if (setting.w("ReadFromProgressEvent"))
			{
				if (setting.T())
				{
					return readFromProgressEvent.ToString() ?? "";
				}

				readFromProgressEvent = setting.U();
			}
			else if (setting.w("WriteToProgressEvent"))
			{
				if (setting.T())
				{
					return writeToProgressEvent.ToString() ?? "";
				}

				writeToProgressEvent = setting.U();
			}
			else if (setting.w("ProgressEventThreshold"))
			{
				if (setting.T())
				{
					return progressThreshold.ToString() ?? "";
				}

				progressThreshold = setting.D();
			}
			else if (setting.w("AllowEmptyInput"))
			{
				if (setting.T())
				{
					return allowEmptyInput.ToString() ?? "";
				}

				allowEmptyInput = setting.U();
			}
			else if (setting.w("UseFipsCompliantAlgorithms"))
			{
				if (setting.T())
				{
					return RwY.n().ToString() ?? "";
				}

				// Static like VersionHeader: the FIPS flag is read and written through RwY, not
				// through a field of this instance.
				RwY.w(setting.U());
			}
			else if (setting.w("RecursiveDecryptMode"))
			{
				if (setting.T())
				{
					return recursiveDecryptMode.ToString() ?? "";
				}

				// Values outside 0..2 are stored as given. RunTask then leaves recursiveDecrypt
				// alone, and the decoders only re-derive it when the mode is Auto.
				recursiveDecryptMode = setting.D();
			}
			else if (setting.w("SplitHeaders"))
			{
				if (setting.T())
				{
					return splitHeaders.ToString() ?? "";
				}

				splitHeaders = setting.U();
			}
			else if (setting.w("AllowOldPacketType"))
			{
				if (setting.T())
				{
					return this.L().ToString() ?? "";
				}

				J(setting.U());
			}
			else if (setting.w("ForceV3Signature"))
			{
				if (setting.T())
				{
					return T().ToString() ?? "";
				}

				U(setting.U());
			}
			else if (setting.w("RequireIntegrityProtectedPacket"))
			{
				if (setting.T())
				{
					return K().ToString() ?? "";
				}

				this.p(setting.U());
			}
			else if (setting.w("DeleteOutputFileOnError"))
			{
				if (setting.T())
				{
					return deleteOutputFileOnError.ToString() ?? "";
				}

				deleteOutputFileOnError = setting.U();
			}
			else if (setting.w("RequireEncryption"))
			{
				if (setting.T())
				{
					return this.z().ToString() ?? "";
				}

				q(setting.U());
			}
			else if (setting.w("RequireSignature"))
			{
				if (setting.T())
				{
					return bI().ToString() ?? "";
				}

				f(setting.U());
			}
			else if (setting.w("Filename"))
			{
				if (setting.T())
				{
					return filename.f() ?? "";
				}

				filename.q(setting.w());
			}
			else if (setting.w("KeySelectionMethod"))
			{
				if (setting.T())
				{
					return bb().ToString() ?? "";
				}

				this.R(setting.D());
			}
			else if (setting.w("UsePlatformAES"))
			{
				if (setting.T())
				{
					return RwY.J().ToString() ?? "";
				}

				RwY.c(setting.U());
			}
			else
			{
				return base.QZ(setting);
			}

			return "";
		}

		/// <summary>
		/// Runs one task end to end. A task already in progress gives error 129. Any RBi raised
		/// during the work is reported through z before the streams are closed with failed set, and
		/// is rethrown after currentTask is cleared. Other exception types still pass through the
		/// finally block, but they are not reported through z and CloseStreams gets failed as
		/// false.
		/// </summary>
		private void RunTask(int task)
		{
			if (this.currentTask != TaskNone)
			{
				throw new RBi(129, RwY.It(129));
			}

			RBi error = null;

			try
			{
				this.currentTask = task;

				if (this.currentTask != TaskNone && this.currentTask != TaskReset)
				{
					// Reset needs no streams, so only real work tasks open them.
					this.OpenStreams();
				}

				switch (this.currentTask)
				{
					case TaskNone:
					case TaskReset:
						this.Reset();
						break;
					case TaskEncrypt:
					case TaskSign:
					case TaskSignAndEncrypt:
						this.LogInfo("Starting PGP message encoding");
						// SelectAlgorithms must run before either encoder, because the encoders
						// read the used* values through p, R and bw.
						this.SelectAlgorithms();

						if (useMemoryMode)
						{
							this.EncodeInMemory();
						}
						else
						{
							this.EncodeStream();
						}

						this.LogInfo("Finished PGP message encoding");
						break;
					case TaskDecrypt:
					case TaskVerify:
					case TaskDecryptAndVerify:
					case TaskGetRecipientInfo:
						this.LogInfo("Starting PGP message decoding");

						// In Auto mode recursiveDecrypt is left as it is here; DecodeStream or
						// DecodeInMemory sets it from the armor headers.
						if (recursiveDecryptMode == RecursiveDecryptOff)
						{
							recursiveDecrypt = false;
						}
						else if (recursiveDecryptMode == RecursiveDecryptOn)
						{
							recursiveDecrypt = true;
						}

						this.signatureVerified = false;
						this.messageDecrypted = false;

						if (this.useMemoryMode)
						{
							this.DecodeInMemory();
						}
						else
						{
							this.DecodeStream();
						}

						// Requirements are checked only after a decode that did not throw, so an
						// earlier failure surfaces with its own code rather than 142 or 143.
						this.CheckRequirements(this.currentTask);
						this.LogInfo("Finished PGP message decoding");
						break;
				}
			}
			catch (RBi ex)
			{
				error = ex;
			}
			finally
			{
				if (error != null)
				{
					// The error is reported before the streams close, so the listener hears about
					// it before CloseStreams may delete the output file.
					this.z(error.U(), error.T());
				}

				if (this.currentTask != TaskNone && this.currentTask != TaskReset)
				{
					this.CloseStreams(error != null);
				}

				// Cleared even on failure, so the instance can run another task afterwards.
				this.currentTask = TaskNone;
			}

			if (error != null)
			{
				throw error;
			}
		}

		/// <summary>
		/// Restores per-run defaults: SHA256, AES128, zip, the default keyring names, log level 1,
		/// compression level 4, and signature and integrity requirements switched on. It clears all
		/// key collections, headers, buffers and recorded algorithms. Settings made only in the
		/// constructor, such as useMemoryMode, keySelectionMethod and the close-after-process
		/// flags, are not changed here.
		/// </summary>
		private void Reset()
		{
			currentTask = TaskNone;
			this.detachedSignature = false;
			this.clearSignature = false;
			this.hashAlgorithm.q("SHA256");
			this.passphrase.w();
			this.encryptionAlgorithm.q("AES128");
			this.compressionMethod.q("zip");
			this.inputMessage.w();
			this.outputMessage.w();
			this.inputFile.w();
			this.outputFile.w();
			this.publicKeyringFile.q("pubring.gpg");
			this.secretKeyringFile.q("secring.gpg");
			this.usedHashAlgorithm.w();
			this.usedEncryptionAlgorithm.w();
			this.usedCompressionMethod.w();
			this.zipDirectory.w();
			this.zipArchive.QC();
			this.filename.w();
			this.asciiArmor = false;
			this.overwrite = false;
			this.recipientKeys.Clear();
			this.keys.Clear();
			this.signerKeys.Clear();
			this.headers.Clear();
			this.closeInput = false;
			this.closeOutput = false;
			this.logLevel = 1;
			this.requireValidSignature = true;
			this.compressionLevel = 4;
			this.totalInputLength = 0L;
			this.bytesProcessed = 0L;
			this.bytesSinceProgress = 0L;
			this.autoSelectDsaHash = true;
			this.autoSelectFlags = 0;
			this.autoSelectCompression = false;
			this.autoSelectEncryption = false;
			this.autoSelectHash = false;
			this.readFromProgressEvent = false;
			this.writeToProgressEvent = false;
			this.readAborted = false;
			this.allowEmptyInput = false;
			this.splitHeaders = true;
			this.useIntegrityProtection = true;
			this.signatureVerified = false;
			this.messageDecrypted = false;
		}

		/// <summary>
		/// Prepares streams for one run, in a fixed order. It zeroes the counters and refuses to
		/// replace an existing output file. For encode tasks it packs a PGPZip directory into the
		/// input. It then picks the input (progress event, caller stream, input file, or
		/// inputMessage bytes), measures it, and picks the output in the same priority order,
		/// ending with an in-memory RCQ.
		/// </summary>
		private void OpenStreams()
		{
			RBx text = new RBx();

			this.totalInputLength = this.bytesProcessed = 0;
			this.bytesSinceProgress = 0L;
			this.readAborted = false;

			// The existing-file check applies only when a file will actually be created, so it is
			// skipped for progress-event or caller-stream output.
			if (!this.writeToProgressEvent && this.outputStream == null
				&& this.outputFile.n() > 0
				&& !this.overwrite && RwY.IA(this.outputFile.f()))
			{
				throw new RBi(135, "OutputFile already exists and Overwrite is False.");
			}

			if (this.zipDirectory.n() > 0)
			{
				// Only encode tasks pack the directory. Decode tasks unpack in CloseStreams after
				// the output is complete.
				if (this.currentTask == TaskEncrypt || this.currentTask == TaskSign || this.currentTask == TaskSignAndEncrypt)
				{
					if (this.inputFile.n() > 0 && !this.overwrite
						&& RwY.IA(this.inputFile.f()))
					{
						throw new RBi(135, "PGPZip temp file already exists and Overwrite is False.");
					}

					this.zipArchive.QC();
					this.zipArchive.w(this.overwrite);
					text.q("Starting to compress PGPZip files \"");
					text.f(this.zipDirectory.f());
					text.f("\" to ");

					if (this.inputFile.n() > 0)
					{
						this.zipArchive.iy(this.inputFile.f());
						text.f("\"");
						text.f(this.inputFile.f());
						text.f("\"");
					}
					else
					{
						// inputMessage is emptied before the archive writes into it, so the
						// encoder later reads only the packed archive.
						this.inputMessage.w();
						this.zipArchive.X(this.inputMessage);
						text.f("memory");
					}

					this.LogInfo(text.f());
					this.zipArchive.z(this.zipDirectory.f());
					this.zipArchive.kC();
					this.LogInfo("Finished compressing PGPZip files");
				}
			}

			this.closeInput = this.closeOutput = false;

			if (this.readFromProgressEvent)
			{
				this.LogVerbose("Starting to read data from Progress event");
				this.inputStream = new RwH(this);
				// Streams built here belong to this class, so they are always closed, whatever the
				// close-after-process settings say.
				this.closeInput = true;
			}
			else if (this.inputStream == null)
			{
				if (this.inputFile.n() > 0)
				{
					try
					{
						this.LogInfo("Starting to read data from \"" + this.inputFile.f() + "\"");
						this.inputStream = new RCH(this.inputFile.f());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						throw new RBi(115, "An I/O exception has occurred: " + RBi.U(ex));
					}
				}
				else
				{
					this.LogVerbose("Starting to read data from InputMessage property");
					this.inputStream = new RCj(this.inputMessage.X());
				}

				this.closeInput = true;
			}
			else
			{
				this.LogVerbose("Starting to read data from InputStream property");
				// A caller's input stream is closed only if CloseInputStreamAfterProcess allows
				// it.
				this.closeInput = closeInputStreamAfterProcess;
			}

			try
			{
				this.totalInputLength = this.inputStream.tS();
			}
			catch (System.Exception)
			{
				// An unknown length is not an error; it only turns off percentage reporting in
				// UpdateProgress.
				totalInputLength = -1;
			}

			if (this.writeToProgressEvent)
			{
				this.LogVerbose("Starting to write data to Progress event");
				this.outputStream = new RwC(this);
				this.closeOutput = true;
				return;
			}
			else if (this.outputStream == null)
			{
				if (this.outputFile.n() > 0)
				{
					try
					{
						this.LogInfo("Starting to write data to \"" + outputFile.f() + "\"");
						this.outputStream = new RCB(outputFile.f());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						throw new RBi(116, "An I/O exception has occurred: " + RBi.U(ex));
					}
				}
				else
				{
					this.LogVerbose("Starting to write data to OutputMessage property");
					// RCQ collects the output in memory. CloseStreams copies its contents into
					// outputMessage before closing it.
					this.outputStream = new RCQ();
				}

				this.closeOutput = true;
			}
			else
			{
				this.LogVerbose("Starting to write data to OutputStream property");
				this.closeOutput = this.closeOutputStreamAfterProcess;
			}
		}

		/// <summary>
		/// failed is true when RunTask caught an RBi. Input is closed before output. When
		/// DeleteOutputFileOnError is set, only a file output opened here is deleted after a
		/// failure, and errors from that deletion are ignored. An IOException while closing becomes
		/// error 116. For decode tasks with a PGPZip directory, the finished output is then
		/// unpacked into the directory.
		/// </summary>
		private void CloseStreams(bool failed)
		{
			RBx text = new RBx();

			if (this.inputFile.n() > 0)
			{
				text.q("Finished reading data from file \"");
				text.f(this.inputFile.f());
				text.f("\"");
				this.LogInfo(text.f());
			}
			else
			{
				this.LogVerbose("Finished reading data");
			}

			if (this.outputFile.n() > 0)
			{
				text.q("Finished writing data to file \"");
				text.f(this.outputFile.f());
				text.f("\"");
				this.LogInfo(text.f());
			}
			else
			{
				this.LogVerbose("Finished writing data");
			}

			try
			{
				if (this.closeInput && this.inputStream != null)
				{
					this.LogDebug("Closing input stream");
					this.inputStream.tG();
					this.inputStream = null;
				}

				if (this.closeOutput && this.outputStream != null)
				{
					this.LogDebug("Closing output stream");

					// The bytes must be copied out before tG closes the in-memory stream.
					if ((object)this.outputStream is RCQ)
					{
						this.outputMessage.h(((RCQ)(object)this.outputStream).X());
					}

					this.outputStream.tG();

					try
					{
						if (this.deleteOutputFileOnError && failed && !this.writeToProgressEvent && (this.outputStream is RCB)
							&& this.outputFile.n() > 0)
						{
							RwY.Iv(this.outputFile.f());
						}
					}
					catch (System.Exception)
					{ }

					this.outputStream = null;
				}
			}
			catch (System.IO.IOException)
			{
				throw new RBi(116, "Error writing data.");
			}

			if (this.zipDirectory.n() > 0)
			{
				// Unpacking reads from the output file when one was named, otherwise from
				// outputMessage, which was filled from RCQ just above.
				if (this.currentTask == TaskDecrypt || this.currentTask == TaskVerify || this.currentTask == TaskDecryptAndVerify)
				{
					this.zipArchive.QC();
					this.zipArchive.w(this.overwrite);
					this.zipArchive.U(zipDirectory.f());
					text.q("Starting to extract PGPZip files from ");

					if (outputFile.n() > 0)
					{
						zipArchive.iy(outputFile.f());
						text.f("\"");
						text.f(outputFile.f());
						text.f("\"");
					}
					else
					{
						zipArchive.TY(outputMessage.X());
						text.f("memory");
					}

					text.f(" to \"");
					text.f(zipDirectory.f());
					text.f("\"");

					// If kF throws an RBi, unpacking is skipped and no error is raised, so output
					// that is not an archive is left as it is.
					bool opened = false;

					try
					{
						this.zipArchive.kF();
						opened = true;
					}
					catch (RBi)
					{
					}

					if (opened)
					{
						this.LogInfo(text.f());
						this.zipArchive.kA();
						this.LogInfo("Finished extracting PGPZip files");
					}
				}
			}
		}

		/// <summary>
		/// Copies the configured algorithms into the used* buffers, then may override them from key
		/// preferences. Each qualifying key overwrites the current choice, so the last qualifying
		/// key wins. For example, with flag 4 and two usable signing keys, the hash comes from the
		/// second key's JM byte. Compression follows signing keys only when not encrypting; when
		/// encrypting it follows recipient keys.
		/// </summary>
		private void SelectAlgorithms()
		{
			this.usedHashAlgorithm.Aq(this.hashAlgorithm);
			this.usedCompressionMethod.Aq(this.compressionMethod);
			this.usedEncryptionAlgorithm.Aq(this.encryptionAlgorithm);

			RBx text = new RBx();
			// Starts from the configured method's id, so auto-selection with no qualifying key
			// maps the configured method back through RwY.wy.
			byte compression = RwY.wg(this.Y());

			bool sign = (this.currentTask == TaskSign || this.currentTask == TaskSignAndEncrypt);
			bool encrypt = (this.currentTask == TaskEncrypt || this.currentTask == TaskSignAndEncrypt);

			// Cipher id 0 turns encryption off, the same rule both encoders apply.
			if (encrypt && RwY.ww(this.v()) == 0)
			{
				encrypt = false;
			}

			if (sign)
			{
				if (autoSelectDsaHash || autoSelectHash || autoSelectCompression)
				{
					byte hash = 0;
					bool hasSigningKey = false;

					RCi signingKeys = this.keys;

					for (int index = 0; index < signingKeys.T(); ++index)
					{
						Rfm key = (Rfm)signingKeys.s(index);

						if (key.yo())
						{
							hasSigningKey = true;

							if (autoSelectHash)
							{
								text.w();
								key.JM(text);
								hash = (byte)text.Az(0);
							}

							if (!encrypt && autoSelectCompression)
							{
								text.w();
								key.JY(text);
								compression = (byte)text.Az(0);
							}

							if (autoSelectDsaHash)
							{
								// When no preferred hash was taken from the key, the configured
								// hash name seeds the adjustment.
								if (hash == 0)
								{
									hash = RwY.Io(bA());
								}

								// The DSA adjustment runs after the preference lookup, so with
								// both flags set RwY.o has the final say for each key.
								hash = RwY.o(key.L(), key.z(), hash);
							}
						}
					}

					// The configured hash is kept unless at least one key passed yo().
					if ((autoSelectDsaHash || autoSelectHash) & hasSigningKey)
					{
						usedHashAlgorithm.q(RwY.wu(hash));
						text.q("Automatically selected signature hash algorithm: \"");
						text.f(usedHashAlgorithm.f());
						text.f("\"");
						this.LogInfo(text.f());
					}
				}
			}

			if (encrypt)
			{
				byte cipher = 0;

				RCi encryptionKeys = this.recipientKeys;

				for (int index = 0; index < encryptionKeys.T(); ++index)
				{
					Rfm key = (Rfm)encryptionKeys.s(index);

					if (key.yB() || key.yo())
					{
						if (autoSelectEncryption)
						{
							text.w();
							key.Jd(text);
							cipher = (byte)text.Az(0);
						}

						if (autoSelectCompression)
						{
							text.w();
							key.JY(text);
							compression = (byte)text.Az(0);
						}

						// The integrity-protection downgrade persists until the next Reset,
						// because nothing else sets the field back to true.
						if (allowOldPacketType && key.yv() == 0)
						{
							useIntegrityProtection = false;
						}
					}
				}

				// With no qualifying recipient key, cipher stays 0 and RwY.wA(0) is what gets
				// recorded.
				if (autoSelectEncryption)
				{
					usedEncryptionAlgorithm.q(RwY.wA(cipher));
					text.q("Automatically selected encryption algorithm: \"");
					text.f(usedEncryptionAlgorithm.f());
					text.f("\"");
					this.LogInfo(text.f());
				}
			}

			// Compression auto-selection applies whether or not signing or encryption took place.
			if (autoSelectCompression)
			{
				this.usedCompressionMethod.q(RwY.wy(compression));
				text.q("Automatically selected compression method: \"");
				text.f(this.usedCompressionMethod.f());
				text.f("\"");
				this.LogInfo(text.f());
			}
		}

		/// <summary>
		/// Streaming decoder. For verify tasks with detached signature data, the signature comes
		/// from that data, loaded through RwY.s when RwY.IA accepts it. inputStream then holds the
		/// signed content, which is hashed and copied to the output. Otherwise RfT reads armored or
		/// binary input from inputStream. Headers are collected, clear-signed text goes to
		/// VerifyClearSignedStream, and anything else goes through ReadPackets.
		/// </summary>
		private void DecodeStream()
		{
			bool detached = false;
			bool clearSigned = false;

			RfT armor = new RfT();
			headers.Clear();

			if (detachedSignatureData != null && detachedSignatureData.n() > 0
				&& (currentTask == TaskVerify || currentTask == TaskDecryptAndVerify))
			{
				detached = true;
				this.LogInfo("Detached signature specified.");

				if (RwY.IA(detachedSignatureData.f()))
				{
					RBx text = new RBx();
					text.q("Read deatched signature data from: \"");
					text.B(detachedSignatureData.f(), detachedSignatureData.n());
					text.f("\"");
					LogInfo(text.f());
					text.w();
					RwY.s(detachedSignatureData.f(), text);
					detachedSignatureData.Aq(text);
				}

				this.LogVerbose("Checking if detached signature is ASCII armored or not");

				// The first byte, tested by RwY.Iu, decides whether the detached signature needs
				// de-armoring.
				if (RwY.Iu(detachedSignatureData.X()[0]))
				{
					this.LogVerbose("Detached signature is ASCII armored, starting to decode");
					armor.J(detachedSignatureData, false);
					this.LogVerbose("ASCII armored decoding complete");

					// An armored detached signature must be of the signature armor kind; any other
					// kind gives error 119.
					if (armor.o() != ArmorSignature)
					{
						throw new RBi(119, "Not a signature message.");
					}

					this.VerifyDetachedSignature(armor.n(), armor.X());
				}
				else
				{
					this.LogVerbose("Detached signature is not ASCII armored");
					this.VerifyDetachedSignature(detachedSignatureData.X(), detachedSignatureData.n());
				}
				// Cleared after use, so a later run does not reuse the same detached signature.
				detachedSignatureData.w();
			}
			else
			{
				armor.z(this);
				// allowEmptyInput is forwarded so the armor reader can accept empty input.
				armor.B(inputStream, allowEmptyInput);
			}

			if (armor.o() != ArmorNone)
			{
				this.LogVerbose("Starting to read message headers");

				for (int index = 0; index < armor.I(); ++index)
				{
					headers.Add(new iks(armor.I(index), armor.g(index)));
				}

				this.LogVerbose("Finished reading message headers");
			}

			// In Auto mode, recursion is turned on only when some armor header value contains "PGP
			// Command Line"; otherwise it is forced off for this run.
			if (recursiveDecryptMode == RecursiveDecryptAuto)
			{
				recursiveDecrypt = false;

				for (int count = armor.I(), index = 0; index < count; ++index)
				{
					RBx header = new RBx();
					header.q(armor.g(index));

					if (header.Ac("PGP Command Line") >= 0)
					{
						recursiveDecrypt = true;
						this.LogVerbose("Found special version header, will recursive decode the message.");
						break;
					}
				}
			}

			if (!detached && armor.o() != ArmorNone)
			{
				this.LogVerbose("Message is ASCII armored, starting to decode");

				if (armor.o() == ArmorClearSigned)
				{
					clearSigned = true;
					this.VerifyClearSignedStream(armor);
				}
				else if (armor.o() == ArmorSignature)
				{
					LogInfo("Warning: Not a signed message.");
				}
			}
			// Detached and clear-signed messages are fully handled above, so packets are read only
			// for other messages.
			if (!detached && !clearSigned)
			{
				RfV hashes = new RfV();
				this.LogInfo("Starting to read packets");
				// The task code is turned into three flags: list recipients only, decrypt, and
				// verify. Decrypt-and-verify sets both of the last two.
				this.ReadPackets((RfO)armor, currentTask == TaskGetRecipientInfo, currentTask == TaskDecrypt || currentTask == TaskDecryptAndVerify, currentTask == TaskVerify || currentTask == TaskDecryptAndVerify, hashes);
				this.LogInfo("Finished reading packets");
			}
		}

		/// <summary>
		/// Streaming packet state machine. RNw.f appends the next packet from source to packets,
		/// and the loop ends when nothing was appended. The first packet fixes the state. Encrypted
		/// data, compressed data and, optionally, literal bodies are read by a recursive call on
		/// the decrypted, decompressed or literal source, with the same hashes passed down. At the
		/// end, a one-pass count or queued signatures left over give error 134.
		/// </summary>
		private void ReadPackets(RfO source, bool recipientInfoOnly, bool decrypt, bool verify, RfV hashes)
		{
			int state = StateNone;
			RCi packets = new RCi();
			RCi pendingSignatures = new RCi();
			// 131072 bytes (128 KiB) per read; the same buffer is reused for every chunk of the
			// literal body.
			byte[] buffer = new byte[131072];
			int count = 0;

			while (true)
			{
				count = packets.T();
				this.LogVerbose("Reading next packet");
				RNw.f(source, packets);

				// packets keeps every packet read at this level, so count is the index of the new
				// packet. DecryptStreamPacket later searches this list for session-key packets.
				if (packets.T() <= count)
				{
					this.LogVerbose("No more packets");
					break;
				}

				RNT packet = (RNT)packets.s(count);
				this.LogPacket(packet);

				// Only one-pass packets return to StateNone. Once an encrypted, signed, literal or
				// compressed state is chosen, later packets of kinds that state ignores are read
				// and skipped.
				if (state == StateNone)
				{
					if (packet.K() == PacketPublicKeySessionKey
						|| packet.K() == PacketSymmetricSessionKey
						|| packet.K() == PacketSymmetricData
						|| packet.K() == PacketIntegrityProtectedData)
					{
						state = StateEncrypted;
						this.LogInfo("Found encrypted packet");
					}
					else if (packet.K() == PacketSignature)
					{
						state = StateSigned;
						this.LogInfo("Found signed packet");
					}
					else if (packet.K() == PacketOnePassSignature)
					{
						state = StateOnePassSignature;
						this.LogInfo("Found one-pass signature packet");
					}
					else if (packet.K() == PacketCompressed)
					{
						state = StateCompressed;
						this.LogInfo("Found compressed packet");
					}
					else if (packet.K() == PacketLiteral)
					{
						state = StateLiteral;
						this.LogInfo("Found literal packet");
					}
					else if (packet.K() == PacketMarker)
					{
						this.LogInfo("Skip marker packet");
					}
					else
					{
						throw new RBi(123, "Unknown PGP message type");
					}
				}

				switch (state)
				{
					case StateEncrypted:
						RBx keyId = new RBx();

						// Each public-key session-key packet is reported to the listener as it
						// arrives. Symmetric session-key packets are only collected in packets,
						// for DecryptStreamPacket to use.
						if (packet.K() == PacketPublicKeySessionKey)
						{
							RNP sessionKey = (RNP)packet;
							keyId.w();
							RwY.NX(sessionKey.M(), 8, keyId);
							this.o(keyId.f(), RwY.wJ(sessionKey.X()));
						}
						else if (packet.K() == PacketSymmetricData || packet.K() == PacketIntegrityProtectedData)
						{
							// In recipient-listing mode reading stops at the first data packet,
							// after all session-key packets before it have been reported.
							if (recipientInfoOnly)
							{
								return;
							}

							this.DecryptStreamPacket(packet, packets, recipientInfoOnly, decrypt, verify, hashes);
						}
						break;
					case StateSigned:
					case StateLiteral:
						if (packet.K() == PacketLiteral)
						{
							this.LogInfo("Starting to output message");
							RNR literal = (RNR)packet;

							// recursive decode.
							if (recursiveDecrypt)
							{
								try
								{
									this.LogInfo("trying to recursive decode.");
									RfV nestedHashes = new RfV();
									this.ReadPackets((RfO)literal, recipientInfoOnly, decrypt, verify, nestedHashes);
								}
								catch (Exception)
								{
									this.LogInfo("Recursive decode fail, rolling back.");
									literal.I();
								}
							}

							try
							{
								int read = 0;

								// VE returns a negative count at the end. A zero count loops again
								// without writing.
								do
								{
									read = literal.VE(buffer, 131072);

									if (read > 0)
									{
										if (verify)
										{
											// If neither one-pass nor a leading signature set up
											// hashes, all 7 algorithms in RfY.U are started, so
											// any signature found later can be checked.
											if (hashes.D.T() <= 0)
											{
												for (int index = 0; index < 7; ++index)
												{
													hashes.u.Y(RfY.U[index]);
													HashAlgorithm hash = RwY.e((int)RfY.U[index]);
													hashes.D.Add(hash);
												}
											}

											try
											{
												for (int index = 0; index < hashes.D.T(); ++index)
												{
													RwY.s((HashAlgorithm)hashes.D.s(index), buffer, 0, read);
												}
											}
											catch (YV ex)
											{
												throw new RBi(ex);
											}
										}

										outputStream.EN(buffer, 0, read);
									}
								} while (read >= 0);
							}
							catch (System.IO.IOException ex)
							{
								throw new RBi(ex, 116, "Error writing data.");
							}

							filename.q(literal.R());
							this.LogInfo("Finished outputting message");

							// Signatures queued before the literal are checked against the
							// completed hashes, and the queue is emptied so the final structure
							// check does not count them.
							for (int index = 0; index < pendingSignatures.T(); ++index)
							{
								this.LogInfo("Starting to verify message");
								RNl pending = (RNl)pendingSignatures.s(index);
								this.VerifyWithHashes(pending, hashes.u, hashes.D);
								this.LogInfo("Finished verifying message");
								pendingSignatures.Clear();
							}
						}
						else if (packet.K() == PacketSignature)
						{
							if (verify)
							{
								int hashId;
								HashAlgorithm pendingHash;

								// hashes.n counts one-pass packets not yet matched. At zero, this
								// signature came before the literal and is queued with a new hash.
								// Otherwise it closes a one-pass and is verified now, against the
								// hash whose id matches.
								if (hashes.n <= 0)
								{
									hashId = ((RNl)packet).T();
									pendingSignatures.Add(packet);
									hashes.u.Y((byte)(hashId & 0xff));
									pendingHash = RwY.e(hashId);
									hashes.D.Add(pendingHash);
								}
								else
								{
									this.LogInfo("Starting to verify message");
									hashes.n--;
									RNl signature = (RNl)packet;
									this.VerifyWithHashes(signature, hashes.u, hashes.D);
									this.LogInfo("Finished verifying message");
								}
							}
							else
							{
								// Without verification, a signature is reported through z as error
								// 119 but decoding continues.
								this.z(119, "A signature was detected, but not verified.");
							}
						}
						break;
					case StateCompressed:
						if (packet.K() == PacketCompressed)
						{
							this.LogInfo("Starting to decompress message");
							this.ReadPackets((RfA)packet, recipientInfoOnly, decrypt, verify, hashes);
							this.LogInfo("Finished decompressing message");
						}
						break;
					case StateOnePassSignature:
						this.LogInfo("Found One-pass signature, starting to compute hash");

						if (verify)
						{
							++hashes.n;
							RNG onePass = (RNG)packet;
							hashes.u.Y((byte)(onePass.q() & 0xff));

							HashAlgorithm onePassHash = RwY.e(onePass.q());
							hashes.D.Add(onePassHash);
						}
						// Going back to StateNone lets the next packet, such as another one-pass,
						// the literal or a compressed packet, choose its own state.
						state = StateNone;
						break;
				}
			}

			// A one-pass with no closing signature, or a leading signature never followed by a
			// literal, is rejected here.
			if (hashes.n > 0 || pendingSignatures.T() > 0)
			{
				throw new RBi(134, "Unsupported signature structure.");
			}
		}

		/// <summary>
		/// Finds the session key for a streamed encrypted data packet among the session-key packets
		/// read so far at this level. The first pass tries exact key-id matches, and symmetric
		/// packets when a passphrase is set; it stops at the first session key found and records
		/// the cipher. The second pass allows wildcard key lookup for public-key packets only. The
		/// packet is then set up with the key and read recursively.
		/// </summary>
		private void DecryptStreamPacket(RNT dataPacket, RCi packets, bool recipientInfoOnly, bool decrypt, bool verify, RfV hashes)
		{
			RBx keyId = new RBx();
			RBx sessionKey = new RBx();
			byte cipher = 0;
			RBx text;

			// The loop condition stops both passes as soon as a session key has been obtained.
			for (int index = 0; sessionKey.n() <= 0 && index < packets.T(); ++index)
			{
				RNT packet = (RNT)packets.s(index);

				if (packet.K() == PacketPublicKeySessionKey)
				{
					RNP encryptedKey = (RNP)packet;
					keyId.w();
					RwY.NX(encryptedKey.M(), 8, keyId);
					Rfm key = null;

					key = this.FindDecryptionKey(keyId.f(), false);

					if (key != null)
					{
						key.Jr(this);
						key.JA(encryptedKey);
						sessionKey.K(encryptedKey.w(), encryptedKey.D());
						cipher = encryptedKey.U();
					}
				}
				else if (packet.K() == PacketSymmetricSessionKey && !RwY.IM(this.q()))
				{
					Rwj symmetricKey = (Rwj)packet;
					symmetricKey.a(this.q(), sessionKey);
					cipher = symmetricKey.X();
				}
			}

			text = new RBx();
			text.q("Symmetric algorithm is: ");
			text.f(RwY.wA(cipher));
			LogInfo(text.f());

			for (int index = 0; sessionKey.n() <= 0 && index < packets.T(); ++index)
			{
				RNT packet = (RNT)packets.s(index);

				if (packet.K() == PacketPublicKeySessionKey)
				{
					RNP encryptedKey = (RNP)packet;
					keyId.w();
					RwY.NX(encryptedKey.M(), 8, keyId);
					Rfm key = null;

					key = this.FindDecryptionKey(keyId.f(), true);

					if (key != null)
					{
						key.Jr(this);
						key.JA(encryptedKey);
						sessionKey.K(encryptedKey.w(), encryptedKey.D());
					}
				}
			}

			if (sessionKey.n() <= 0)
			{
				throw new RBi(130, "The required decryption key was not specified.");
			}

			// RfY.T lists the 8 supported symmetric ids. An unsupported cipher is rejected even
			// when a key was found.
			if (!RwY.Nh(RfY.T, 8, cipher))
			{
				RBx message = new RBx();
				message.q("Unsupported symmetric algorithm: ");
				message.f(RwY.wA(cipher));
				message.f(".");
				throw new RBi(125, message.f());
			}

			this.LogVerbose("Decrypted packets:");

			if (dataPacket.K() == PacketSymmetricData)
			{
				// With RequireIntegrityProtectedPacket set, a plain symmetric data packet gives
				// error 146 before anything is decrypted.
				if (requireIntegrityProtectedPacket)
				{
					throw new RBi(146, "Found data that is not encrypted with Symmetrically Encrypted Integrity Protected Data packet.");
				}

				RwA data = (RwA)dataPacket;
				data.e(sessionKey.X(), sessionKey.n(), cipher);
				this.ReadPackets((RfO)data, recipientInfoOnly, decrypt, verify, hashes);
			}
			else if (dataPacket.K() == PacketIntegrityProtectedData)
			{
				RwQ protectedData = (RwQ)dataPacket;
				protectedData.f(sessionKey.X(), sessionKey.n(), cipher);
				this.ReadPackets((RfO)protectedData, recipientInfoOnly, decrypt, verify, hashes);
				// M() runs on the integrity-protected packet only after the nested ReadPackets has
				// consumed all of its content.
				protectedData.M();
			}
			this.messageDecrypted = true;
		}

		/// <summary>
		/// Verifies a clear-signed armored message while streaming. Hashes come from the armor's
		/// hash header, or all 7 supported ones if it is absent. The text is written to output
		/// exactly as read, while a canonical form from RwY.J is fed to every hash. pending carries
		/// a partial line from one chunk to the next and is flushed at the end. Then the signature
		/// block is read and each signature is matched to a hash by id.
		/// </summary>
		private void VerifyClearSignedStream(RfT armor)
		{
			RBx text = new RBx();
			RBx hashNames = new RBx();
			hashNames.q(armor.s());
			RCi hashAlgorithms = new RCi();
			RBx hashIds = new RBx();
			byte[] buffer;
			RBx canonical, pending;
			int read;
			RBx signatureData;
			RCi signaturePackets;

			if (hashNames.n() > 0)
			{
				int end = 0;
				int start = 0;
				RBx name = new RBx();

				// For example, with "SHA256,SHA1" (length 11) and R reporting the comma at 6: the
				// slice is [0,6), end becomes 7. R then reports -1, so end becomes 11 and the
				// slice is [7,11). end becomes 12, which is greater than 11, and the loop stops.
				do
				{
					start = end;
					end = hashNames.R(",", start);
					end = end < 0 ? hashNames.n() : end;
					name.X(hashNames.Av(start), end - start);
					name.Y();
					hashIds.Y(RwY.Io(name.f()));
					HashAlgorithm hash = RwY.e(RwY.Io(name.f()));
					hashAlgorithms.Add(hash);
					++end;
				} while (end <= hashNames.n());
			}
			else
			{
				for (int index = 0; index < 7; ++index)
				{
					hashIds.Y(RfY.U[index]);
					HashAlgorithm hash = RwY.e((int)RfY.U[index]);
					hashAlgorithms.Add(hash);
				}
			}

			buffer = new byte[131072];
			canonical = new RBx();
			pending = new RBx();
			read = 0;

			do
			{
				try
				{
					// true reads the signed-text section of the armor; the later call with false
					// reads the signature section.
					read = armor.s(buffer, 131072, true);

					if (read > 0)
					{
						canonical.w();

						RwY.J(buffer, read, false, canonical, pending);

						for (int index = 0; index < hashAlgorithms.T(); ++index)
						{
							RwY.s((HashAlgorithm)hashAlgorithms.s(index), canonical.X(), 0, canonical.n());
						}

						outputStream.EN(buffer, 0, read);
					}
					else
					{
						RBx rest = new RBx();

						RwY.h(pending, rest);

						if (rest.n() > 0)
						{
							for (int index = 0; index < hashAlgorithms.T(); ++index)
							{
								RwY.D((HashAlgorithm)hashAlgorithms.s(index), rest.X(), rest.n());
							}
						}
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new RBi(ex, 116, "Error writing data.");
				}
				catch (YV ex)
				{
					throw new RBi(ex);
				}
			} while (read >= 0);

			signatureData = new RBx();

			do
			{
				read = armor.s(buffer, 131072, false);

				if (read > 0)
				{
					signatureData.J(buffer, read);
				}
			} while (read >= 0);

			signaturePackets = new RCi();
			RNw.T(signaturePackets, signatureData.X(), signatureData.n());

			text.q("Packets in clear signature: count = ");
			text.o(signaturePackets.T());
			this.LogVerbose(text.f());
			this.LogPackets(signaturePackets);

			for (int index = 0; index < signaturePackets.T(); ++index)
			{
				RNT packet = (RNT)signaturePackets.s(index);

				if (packet.K() == PacketSignature)
				{
					RNl signature = (RNl)packet;
					this.VerifyWithHashes(signature, hashIds, hashAlgorithms);
				}
			}
		}

		/// <summary>
		/// Reports the signature's key id and algorithms first, then looks up the signer. The
		/// result is key not found (2), failed (1), succeeded (0), or 3 when valid and
		/// key.oh().I(keyId) holds. With RequireValidSignature (true after Reset), results 2 and 1
		/// throw 114 and 119; otherwise every result is only reported through J.
		/// </summary>
		private void VerifySignature(RNl signature, HashAlgorithm hash)
		{
			RBx keyId = new RBx();
			RwY.NX(signature.ss(), 8, keyId);
			this.M(keyId.f(), RwY.wu(signature.T()), RwY.wJ(signature.B()));
			int result = VerifyKeyNotFound;
			Rfm key = null;
			key = this.FindSignerKey(keyId.f());

			if (key != null)
			{
				bool valid = key.w(signature, keyId.f(), hash);
				result = !valid ? VerifyFailed : VerifySucceeded;

				if (valid && key.oh().I(keyId.f()))
				{
					result = VerifySucceededIgnored;
				}
			}
			if (requireValidSignature)
			{
				if (result == VerifyKeyNotFound)
				{
					throw new RBi(114, "The required signer key could not be found.");
				}

				if (result == VerifyFailed)
				{
					throw new RBi(119, "The signature could not be verified.");
				}
			}

			this.J(keyId.f(), result);
		}

		/// <summary>
		/// Parses the signature packets and starts one hash per signature. It hashes all of
		/// inputStream while copying it to the output and reporting progress, then verifies each
		/// signature against its own hash. Empty input gives 141 unless AllowEmptyInput is set.
		/// </summary>
		private void VerifyDetachedSignature(byte[] signatureBytes, int length)
		{
			RCi packets = new RCi();
			RBx text = new RBx();
			RNw.T(packets, signatureBytes, length);
			text.q("Packets in detached signature: count = ");
			text.o(packets.T());
			this.LogVerbose(text.f());
			this.LogPackets(packets);
			RCi hashAlgorithms = new RCi();
			int hashIndex;

			for (int index = 0; index < packets.T(); ++index)
			{
				RNT packet = (RNT)packets.s(index);

				if (packet.K() == PacketSignature)
				{
					HashAlgorithm hash = RwY.e(((RNl)packet).T());
					hashAlgorithms.Add(hash);
				}
			}

			try
			{
				byte[] buffer = new byte[131072];
				bool gotData = false;
				int read = 0;
				while ((read = inputStream.kP(buffer)) > 0)
				{
					if (!gotData)
					{
						gotData = true;
					}

					for (int index = 0; index < hashAlgorithms.T(); ++index)
					{
						RwY.s((HashAlgorithm)hashAlgorithms.s(index), buffer, 0, read);
					}

					outputStream.EN(buffer, 0, read);
					this.xW(read);
				}

				if (!this.allowEmptyInput && !gotData)
				{
					throw new RBi(141, RwY.It(141));
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi(115, "An I/O exception has occurred: " + RBi.U(ex));
			}
			catch (YV ex)
			{
				throw new RBi(ex);
			}

			hashIndex = 0;

			for (int index = 0; index < packets.T(); ++index)
			{
				RNT packet = (RNT)packets.s(index);

				if (packet.K() == PacketSignature)
				{
					RNl signature = (RNl)packet;
					// hashIndex walks hashAlgorithms in the order the hashes were added, pairing
					// each signature with its own hash.
					HashAlgorithm hash = (HashAlgorithm)hashAlgorithms.s(hashIndex++);
					this.VerifySignature(signature, hash);
				}
			}
		}

		/// <summary>
		/// In-memory decoder. For detached verification the buffer holds the signature and the
		/// signed content is read later from inputStream; otherwise the whole input is read into
		/// data. Armored data is decoded and its headers kept. Clear-signed and detached cases end
		/// in their verifiers; everything else is parsed into packets for DecodePackets.
		/// </summary>
		private void DecodeInMemory()
		{
			RBx data = new RBx();
			bool detached = false;

			if (detachedSignatureData != null && detachedSignatureData.n() > 0
				&& (currentTask == TaskVerify || currentTask == TaskDecryptAndVerify))
			{
				detached = true;
				this.LogInfo("Detached signature specified, starting to verify detached signature");

				if (RwY.IA(detachedSignatureData.f()))
				{
					RBx text = new RBx();
					text.q("Read deatched signature data from: \"");
					text.B(detachedSignatureData.f(), detachedSignatureData.n());
					text.f("\"");
					this.LogInfo(text.f());
					text.w();
					RwY.s(detachedSignatureData.f(), text);
					detachedSignatureData.Aq(text);
				}

				data.Aq(detachedSignatureData);
				detachedSignatureData.w();
			}
			else
			{
				ReadAll(inputStream, data);

				if (!allowEmptyInput && data.n() <= 0)
				{
					throw new RBi(141, RwY.It(141));
				}
			}

			// With AllowEmptyInput and no data, nothing is written and no packets are parsed.
			if (data.n() <= 0)
			{
				return;
			}

			headers.Clear();

			if (RwY.Iu(data.X()[0]))
			{
				RfT armor = new RfT();
				LogInfo("Message is ASCII armored, starting to decode ASCII armor");
				armor.J(data, false);
				// data is replaced by the de-armored bytes, so the packet parse below reads binary
				// packets.
				data.K(armor.n(), armor.X());

				for (int index = 0; index < armor.I(); ++index)
				{
					headers.Add(new iks(armor.I(index), armor.g(index)));
				}

				if (armor.o() == ArmorClearSigned)
				{
					this.VerifyClearSignedText(armor.p(), armor.n(), armor.X());
					return;
				}
				else if (armor.o() == ArmorSignature)
				{
					if (detached)
					{
						this.VerifyDetachedSignature(armor.n(), armor.X());
						return;
					}

					// A signature armor block without a detached task only logs a warning and is
					// then parsed as packets like any other message.
					LogInfo("Warning: Not a signed message.");
				}

				if (recursiveDecryptMode == RecursiveDecryptAuto)
				{
					recursiveDecrypt = false;

					for (int count = armor.I(), index = 0; index < count; ++index)
					{
						RBx header = new RBx();
						header.q(armor.g(index));

						if (header.Ac("PGP Command Line") >= 0)
						{
							recursiveDecrypt = true;
							this.LogVerbose("Found special Version header, will recursive decode the message.");
							break;
						}
					}
				}
			}
			else if (detached)
			{
				this.VerifyDetachedSignature(data.X(), data.n());
				return;
			}

			RCi packets = new RCi();
			RNw.T(packets, data.X(), data.n());
			this.LogInfo("Starting to decode packets");
			this.LogPackets(packets);
			this.DecodePackets(packets, currentTask == TaskGetRecipientInfo, currentTask == TaskDecrypt || currentTask == TaskDecryptAndVerify, currentTask == TaskVerify || currentTask == TaskDecryptAndVerify);
			this.LogInfo("Finished decoding packets");
		}

		/// <summary>
		/// In-memory packet state machine over a list that is changed as it is walked. Decrypted or
		/// decompressed packets are spliced in place of the ones they came from. The index then
		/// steps back so the spliced packets are processed next. Verified signature packets are
		/// removed, so the literal they covered is handled later by StateLiteral.
		/// </summary>
		private void DecodePackets(RCi packets, bool recipientInfoOnly, bool decrypt, bool verify)
		{
			if (packets == null || packets.T() <= 0)
			{
				return;
			}

			int state = StateNone;
			int start = 0;
			RBx text = new RBx();

			// The loop runs once past the end with a null packet, so an encrypted run at the very
			// end of the list still gets closed and decrypted.
			for (int index = 0; index <= packets.T(); ++index)
			{
				RNT packet = index < packets.T() ? (RNT)packets.s(index) : null;

				// state switch
				switch (state)
				{
					case StateNone:
						if (packet == null)
						{
							return;
						}

						if (packet.K() == PacketPublicKeySessionKey || packet.K() == PacketSymmetricSessionKey
							|| packet.K() == PacketSymmetricData || packet.K() == PacketIntegrityProtectedData)
						{
							state = StateEncrypted;
							this.LogInfo("Found encrypted packet");
						}
						else if (packet.K() == PacketSignature || packet.K() == PacketOnePassSignature)
						{
							state = StateSigned;
							this.LogInfo("Found signed packet");
						}
						else if (packet.K() == PacketCompressed)
						{
							state = StateCompressed;
							this.LogInfo("Found compressed packet");
						}
						else if (packet.K() == PacketLiteral)
						{
							state = StateLiteral;
							this.LogInfo("Found literal packet");
						}
						else if (packet.K() == PacketMarker)
						{
							this.LogInfo("Skip marker packet");
						}
						else
						{
							throw new RBi(123, "Unknown PGP message type");
						}

						// start records where the run began, and --index makes the loop revisit
						// this packet under its new state.
						if (state != StateNone)
						{
							start = index;
							--index;
						}
						break;
					case StateEncrypted:
						if (packet != null
							&& (packet.K() == PacketPublicKeySessionKey || packet.K() == PacketSymmetricSessionKey
							|| packet.K() == PacketSymmetricData || packet.K() == PacketIntegrityProtectedData))
						{
							// An encrypted run goes on while packets are session-key or data
							// packets; the first other packet, or the end of the list, closes it.
							continue;
						}

						if (recipientInfoOnly | decrypt)
						{
							RCi decrypted = new RCi();
							this.LogInfo("Starting to decrypt message");
							this.DecryptPackets(packets, start, index, recipientInfoOnly, decrypted);

							// Removes packets start through index-1, leaving index equal to start,
							// and inserts the decrypted packets there. For example, [PKESK, SEIPD,
							// X] with start 0 and index 2 becomes [decrypted..., X]. The --index
							// below makes the loop resume at 0.
							for (; index > start; --index)
							{
								packets.ky(start);
							}

							for (int offset = 0; offset < decrypted.T(); ++offset)
							{
								packets.Gt(decrypted.s(offset), index + offset);
							}

							this.LogInfo("Finished decrypting message");
						}
						state = StateNone;
						--index;
						break;
					case StateSigned:
						if (packet == null)
						{
							continue;
						}

						this.LogInfo("Starting to verify message");

						if (packet.K() == PacketOnePassSignature)
						{
							if (verify)
							{
								RNR foundLiteral = null;
								int nesting = 0;
								int end = index;

								// Matches nested one-pass packets to their signatures by counting.
								// For example, in [OPS1, OPS2, LIT, SIG2, SIG1] the count goes 1,
								// 2, 1, 0, so SIG1 at index 4 is verified against LIT. Then it and
								// OPS1 are removed and OPS2 is processed next.
								for (end = index; end < packets.T(); ++end)
								{
									RNT current = (RNT)packets.s(end);

									if (current.K() == PacketOnePassSignature)
									{
										++nesting;
									}
									else if (current.K() == PacketLiteral)
									{
										foundLiteral = (RNR)current;
									}
									else if (current.K() == PacketSignature)
									{
										--nesting;

										if (nesting == 0)
										{
											break;
										}
									}
								}

								if (foundLiteral == null || end >= packets.T())
								{
									throw new RBi(134, "Unsupported signature structure.");
								}

								this.VerifyLiteral((RNl)packets.s(end), foundLiteral);
								// The later index is removed first, so the earlier index still
								// points at the same packet.
								packets.ky(end);
								packets.ky(index);
								state = StateNone;
								--index;
							}
							else
							{
								state = StateNone;
							}
						}
						else if (packet.K() == PacketSignature)
						{
							if (verify)
							{
								// A signature directly followed by a literal is verified and
								// removed. Otherwise the state stays Signed and the next packet is
								// examined.
								if (index + 1 < packets.T())
								{
									RNT next = (RNT)packets.s(index + 1);

									if (next.K() == PacketLiteral)
									{
										RNR nextLiteral = (RNR)next;
										this.VerifyLiteral((RNl)packet, nextLiteral);
										packets.ky(index);
										state = StateNone;
										--index;
									}
								}
							}
							else
							{
								this.z(119, "A signature was detected, but not verified.");
								state = StateNone;
							}
						}

						this.LogInfo("Finished verifying message");
						break;
					case StateCompressed:
						if (packet == null || packet.K() != PacketCompressed)
						{
							continue;
						}

						RCi decompressed = new RCi();
						RBx plain = new RBx();
						this.LogInfo("Starting to decompress message");
						((RfA)packet).p(plain);

						RNw.T(decompressed, plain.X(), plain.n());

						text.q("Decompressed packets: count = ");
						text.o(decompressed.T());
						this.LogVerbose(text.f());
						this.LogPackets(decompressed);
						packets.ky(index);

						for (int offset = 0; offset < decompressed.T(); ++offset)
						{
							packets.Gt(decompressed.s(offset), index + offset);
						}

						state = StateNone;
						--index;
						this.LogInfo("Finished decompressing message");
						break;
					case StateLiteral:
						if (packet != null && packet.K() == PacketLiteral)
						{
							this.LogInfo("Starting to output message");
							RNR literal = (RNR)packet;

							// When the nested decode succeeds, break skips writing this literal
							// and updating filename; only the nested result is output. When it
							// throws, the literal body is written as ordinary data.
							if (recursiveDecrypt)
							{
								bool nestedDecoded = true;

								try
								{
									this.LogInfo("trying to recursive decode.");
									RCi nested = new RCi();
									RNw.T(nested, literal.f(), literal.w());
									this.LogInfo("Starting to decode packets");
									this.LogPackets(packets);
									this.DecodePackets(nested, recipientInfoOnly, decrypt, verify);
								}
								catch (Exception)
								{
									this.LogInfo("Recursive decode finished.");
									nestedDecoded = false;
								}

								if (nestedDecoded)
								{
									break;
								}
							}

							try
							{
								outputStream.EN(literal.f(), 0, literal.w());
							}
							catch (System.IO.IOException ex)
							{
								throw new RBi(ex, 116, "Error writing data.");
							}

							// The name from the literal packet is kept so the caller can read it
							// back through the Filename setting.
							filename.q(literal.R());
							this.LogInfo("Finished outputing message");
						}
						break;
				}
			}
		}

		/// <summary>
		/// Looks up the first position whose id byte equals the signature's hash id and verifies
		/// with the hash at the same position, after passing it through RwY.s. The loop runs one
		/// step past the last id, so a missing id gives error 119.
		/// </summary>
		private void VerifyWithHashes(RNl signature, RBx hashIds, RCi hashAlgorithms)
		{
			for (int index = 0; index <= hashIds.n(); ++index)
			{
				if (index >= hashIds.n())
				{
					throw new RBi(119, "Cannot find hash value.");
				}

				if (signature.T() == (hashIds.Az(index) & 0xff))
				{
					HashAlgorithm hash = RwY.s((HashAlgorithm)hashAlgorithms.s(index));
					this.VerifySignature(signature, hash);
					return;
				}
			}
		}

		/// <summary>
		/// Hashes the whole literal body with the signature's algorithm, then runs the usual key
		/// lookup and check.
		/// </summary>
		private void VerifyLiteral(RNl signature, RNR literal)
		{
			HashAlgorithm hash = RwY.e(signature.T());

			try
			{
				RwY.D(hash, literal.f(), literal.w());
			}
			catch (YV ex)
			{
				throw new RBi(ex);
			}

			this.VerifySignature(signature, hash);
		}

		/// <summary>
		/// Writes the clear-signed text, converted by RwY.o, to the output. It builds a literal
		/// packet from the form produced by RwY.h and marks it with format 116. Each signature is
		/// then verified against that literal through VerifyLiteral.
		/// </summary>
		private void VerifyClearSignedText(string signedText, byte[] signatureBytes, int length)
		{
			RBx text = new RBx();
			RBx message = new RBx();

			RwY.o(text, signedText);
			try
			{
				outputStream.EN(text.X(), 0, text.n());
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi(ex, 116, "Error writing data.");
			}

			RCi packets = new RCi();
			RNw.T(packets, signatureBytes, length);

			message.q("Packets in clear signature: count = ");
			message.o(packets.T());
			this.LogVerbose(message.f());
			LogPackets(packets);

			RBx canonical = new RBx();
			RNR literal = new RNR();
			RwY.h(text, canonical);
			literal.f(canonical.X(), canonical.n());
			literal.o(116);

			for (int index = 0; index < packets.T(); ++index)
			{
				RNT packet = (RNT)packets.s(index);

				if (packet.K() == PacketSignature)
				{
					RNl signature = (RNl)packet;
					this.VerifyLiteral(signature, literal);
				}
			}
		}

		/// <summary>
		/// In-memory counterpart of DecryptStreamPacket over packets[start, end). It reports every
		/// public-key recipient first and stops there for recipient listing. It then searches for a
		/// session key in the same two passes, decrypts each data packet in the range, and appends
		/// the packets parsed from each plaintext to decrypted, in order.
		/// </summary>
		private void DecryptPackets(RCi packets, int start, int end, bool recipientInfoOnly, RCi decrypted)
		{
			RBx keyId = new RBx();

			for (int index = start; index < end; ++index)
			{
				RNT packet = (RNT)packets.s(index);

				if (packet.K() == PacketPublicKeySessionKey)
				{
					RNP encryptedKey = (RNP)packet;
					keyId.w();
					RwY.NX(encryptedKey.M(), 8, keyId);
					this.o(keyId.f(), RwY.wJ(encryptedKey.X()));
				}
			}

			if (recipientInfoOnly)
			{
				return;
			}

			RBx sessionKey = new RBx();
			byte cipher = 0;

			for (int index = start; sessionKey.n() <= 0 && index < end; ++index)
			{
				RNT packet = (RNT)packets.s(index);

				if (packet.K() == PacketPublicKeySessionKey)
				{
					RNP encryptedKey = (RNP)packet;
					keyId.w();
					RwY.NX(encryptedKey.M(), 8, keyId);
					Rfm key = null;

					key = this.FindDecryptionKey(keyId.f(), false);

					if (key != null)
					{
						key.Jr(this);
						key.JA(encryptedKey);
						sessionKey.K(encryptedKey.w(), encryptedKey.D());
						cipher = encryptedKey.U();
					}
				}
				else if (packet.K() == PacketSymmetricSessionKey && !RwY.IM(this.q()))
				{
					Rwj symmetricKey = (Rwj)packet;
					symmetricKey.a(this.q(), sessionKey);
					cipher = symmetricKey.X();
				}
			}

			RBx text = new RBx();
			text.q("Symmetric algorithm is: ");
			text.f(RwY.wA(cipher));
			this.LogInfo(text.f());

			for (int index = start; sessionKey.n() <= 0 && index < end; ++index)
			{
				RNT packet = (RNT)packets.s(index);

				if (packet.K() == PacketPublicKeySessionKey)
				{
					RNP encryptedKey = (RNP)packet;
					keyId.w();
					RwY.NX(encryptedKey.M(), 8, keyId);
					Rfm key = null;

					key = this.FindDecryptionKey(keyId.f(), true);

					if (key != null)
					{
						key.Jr(this);
						key.JA(encryptedKey);
						sessionKey.K(encryptedKey.w(), encryptedKey.D());
					}
				}
			}

			if (sessionKey.n() <= 0)
			{
				throw new RBi(130, "The required decryption key was not specified.");
			}

			if (!RwY.Nh(RfY.T, 8, cipher))
			{
				RBx message = new RBx();
				message.q("Unsupported symmetric algorithm: ");
				message.f(RwY.wA(cipher));
				message.f(".");
				throw new RBi(125, message.f());
			}

			this.LogVerbose("Decrypted packets:");
			RBx plain = new RBx();

			for (int index = start; index < end; ++index)
			{
				RNT packet = (RNT)packets.s(index);
				plain.w();

				if (packet.K() == PacketSymmetricData)
				{
					if (requireIntegrityProtectedPacket)
					{
						throw new RBi(146, "Found data that is not encrypted with Symmetrically Encrypted Integrity Protected Data packet.");
					}

					((RwA)packet).I(sessionKey.X(), sessionKey.n(), cipher, plain);
				}
				else if (packet.K() == PacketIntegrityProtectedData)
				{
					RwQ protectedData = (RwQ)packet;
					protectedData.h(sessionKey.X(), sessionKey.n(), cipher, plain);
					protectedData.M();
				}

				// Session-key packets leave plain empty, so only data packets contribute parsed
				// packets.
				if (plain.n() > 0)
				{
					RNw.T(decrypted, plain.X(), plain.n());
				}
			}
			messageDecrypted = true;
			LogPackets(decrypted);
		}

		/// <summary>
		/// Streaming encoder. Each layer writes into the one opened before it: armor or raw output,
		/// then the encrypted data packet (preceded by its session keys), then the compressed
		/// packet, then one-pass packets, the literal body and trailing signatures. output.ux(true)
		/// closes the whole chain. Clear signing uses its own path, and detached signing uses the
		/// in-memory encoder.
		/// </summary>
		private void EncodeStream()
		{
			bool sign = (currentTask == TaskSign || currentTask == TaskSignAndEncrypt);

			if (sign && clearSignature)
			{
				LogInfo("Clear signature selected, encryption and compression will be ignored");
				ClearSignStream();
				return;
			}
			else if (sign && this.detachedSignature)
			{
				EncodeInMemory();
				return;
			}

			RfT armor = new RfT();
			this.CopyHeaders(armor);
			armor.D(splitHeaders);
			armor.s(I() ? ArmorMessage : ArmorNone);
			armor.QI(outputStream);

			// Reads compression through p(), so an auto-selected method is used. An id of 0 means
			// no compression layer.
			bool compress = RwY.wg(p()) != 0;
			bool encrypt = (currentTask == TaskEncrypt || currentTask == TaskSignAndEncrypt);

			if (encrypt && RwY.ww(v()) == 0)
			{
				encrypt = false;
			}

			Rfe output = armor;
			RBx text = new RBx();
			RwA encryptedData = new RwA();
			RwQ protectedData = new RwQ();
			RfA compressedData = new RfA();

			if (encrypt)
			{
				text.q("Starting to encrypt, encryption algorithm is ");
				text.f(R());
				this.LogInfo(text.f());

				// The session-key packets are written to the outer layer before the data packet
				// becomes the output, so they come before it in the stream.
				if (useIntegrityProtection)
				{
					protectedData.J(output);
					this.WriteSessionKeys(output, protectedData);
					output = protectedData;
				}
				else
				{
					encryptedData.J(output);
					this.WriteSessionKeys(output, encryptedData);
					output = encryptedData;
				}
			}

			if (compress)
			{
				text.q("Starting to compress, compression algorithm is ");
				text.f(this.p());
				LogInfo(text.f());
				compressedData.J(output);
				compressedData.T(this.compressionLevel);
				compressedData.U(RwY.wg(p()));
				this.LogPacket(compressedData);
				output = compressedData;
			}

			RCi signingKeys = this.keys;
			HashAlgorithm hash = null;

			if (sign)
			{
				text.q("Starting one pass signature, signing algorithm is ");
				text.f(bw());
				LogInfo(text.f());
				byte hashId = RwY.Io(bw());

				// RfY.U lists the 7 supported hash ids. Any other hash gives error 126 before
				// anything is signed.
				if (!RwY.Nh(RfY.U, 7, hashId))
				{
					RBx message = new RBx();
					message.q("Unsupported signing algorithm: ");
					message.f(bw());
					message.f(".");
					throw new RBi(126, message.f());
				}

				RBx onePassData = new RBx();
				RCi onePassPackets = new RCi();
				hash = RwY.e((int)hashId);
				// One-pass packets must come before the literal, and the matching signatures
				// follow it, all computed from the single hash fed with the raw input bytes.
				this.CreateSignaturePackets(hash, signingKeys, onePassPackets, true, false);
				LogPackets(onePassPackets);
				RNw.X(onePassPackets, onePassData);
				output.VQ(onePassData.X(), onePassData.n());
			}

			LogInfo("Starting to write PGPLiteralDataPacket");
			RNR literal = new RNR();

			// An explicit Filename wins. Otherwise RwY.R fills filename from the input file path,
			// and that value is used.
			if (filename.n() > 0)
			{
				literal.I(filename.f());
			}
			else if (inputFile.n() > 0)
			{
				RwY.R(inputFile.f(), filename);
				literal.I(filename.f());
			}

			((RNm)literal).J(output);
			this.LogPacket(literal);

			int read = 0;
			byte[] buffer = new byte[131072];
			bool gotData = false;

			do
			{
				try
				{
					read = inputStream.EF(buffer, 0, 131072);
				}
				catch (System.IO.IOException ex)
				{
					throw new RBi(115, "An I/O exception has occurred: " + RBi.U(ex));
				}

				if (read > 0)
				{
					if (!gotData)
					{
						gotData = true;
					}

					// Every non-empty chunk goes to the literal and, when signing, to the hash,
					// keeping the signed content identical to the written content.
					literal.VQ(buffer, read);

					if (sign)
					{
						try
						{
							RwY.D(hash, buffer, read);
						}
						catch (YV ex)
						{
							throw new RBi(ex);
						}
					}
				}
				// xW ignores zero and negative counts, so the final -1 does not move progress.
				this.xW(read);
			} while (read >= 0);

			if (!allowEmptyInput && !gotData)
			{
				throw new RBi(141, RwY.It(141));
			}

			// Ends only the literal packet. The signature packets still have to go into the same
			// output before the chain is closed.
			literal.ux(false);
			LogInfo("Finished writing PGPLiteralDataPacket");

			if (sign)
			{
				text.q("Starting signing, signing algorithm is ");
				text.f(bw());
				LogInfo(text.f());
				RBx signatureData = new RBx();
				RCi signaturePackets = new RCi();
				this.CreateSignaturePackets(hash, signingKeys, signaturePackets, false, true);
				LogPackets(signaturePackets);
				RNw.X(signaturePackets, signatureData);
				output.VQ(signatureData.X(), signatureData.n());
				LogInfo("Finished signing");
			}

			output.ux(true);

			if (compress)
			{
				LogInfo("Finished compressing data");
			}

			if (encrypt)
			{
				LogInfo("Finished encrypting data");
			}
		}

		/// <summary>
		/// Checks the cipher against the 8 supported symmetric ids and builds the session-key
		/// packets, which also produces sessionKey. It writes those packets to the outer layer,
		/// then keys the data packet. A cipher of 0 writes nothing.
		/// </summary>
		private void WriteSessionKeys(Rfe output, RNm dataPacket)
		{
			byte cipher = RwY.ww(R());

			if (cipher != 0)
			{
				if (!RwY.Nh(RfY.T, 8, cipher))
				{
					RBx message = new RBx();
					message.q("Unsupported symmetric algorithm: ");
					message.f(this.R());
					message.f(".");
					throw new RBi(125, message.f());
				}

				RBx sessionKey = new RBx();
				RCi keyPackets = new RCi();
				this.CreateSessionKeyPackets(keyPackets, sessionKey);
				LogPackets(keyPackets);
				RBx keyData = new RBx();
				RNw.X(keyPackets, keyData);
				output.VQ(keyData.X(), keyData.n());

				// The cast matches the packet EncodeStream chose for the same
				// useIntegrityProtection value.
				if (useIntegrityProtection)
				{
					((RwQ)(object)dataPacket).X(sessionKey.X(), sessionKey.n(), cipher);
				}
				else
				{
					((RwA)(object)dataPacket).L(sessionKey.X(), sessionKey.n(), cipher);
				}
			}
		}

		/// <summary>
		/// Clear-signs while streaming. The armor is put in clear-signed mode with the hash name,
		/// and each chunk is written as text through armor.R. A canonical form from RwY.ND and
		/// RwY.J is hashed, with pending holding an incomplete line until the next chunk or the
		/// final flush. Signatures over the finished hash are then appended and the armor closed.
		/// Empty input gives 141 unless allowed.
		/// </summary>
		private void ClearSignStream()
		{
			byte hashId = RwY.Io(bw());

			if (!RwY.Nh(RfY.U, 7, hashId))
			{
				RBx message = new RBx();

				message.q("Unsupported signing algorithm: ");
				message.f(bw());
				message.f(".");
				throw new RBi(126, message.f());
			}

			RfT armor = new RfT();
			this.CopyHeaders(armor);
			armor.s(ArmorClearSigned);
			armor.J(bw());

			HashAlgorithm hash = RwY.e((int)hashId);
			armor.QI(outputStream);

			LogInfo("Starting to write message");

			int read = 0;
			byte[] buffer = new byte[131072];
			bool gotData = false;
			RBx canonical = new RBx();
			RBx lines = new RBx();
			RBx pending = new RBx();

			do
			{
				try
				{
					read = inputStream.EF(buffer, 0, 131072);
				}
				catch (System.IO.IOException ex)
				{
					throw new RBi(115, "An I/O exception has occurred: " + RBi.U(ex));
				}

				if (read > 0)
				{
					if (!gotData)
					{
						gotData = true;
					}

					armor.R(buffer, read, true);

					try
					{
						canonical.w();
						lines.w();
						RwY.ND(buffer, read, lines);
						RwY.J(lines.X(), lines.n(), false, canonical, pending);

						RwY.D(hash, canonical.X(), canonical.n());
					}
					catch (YV ex)
					{
						throw new RBi(ex);
					}
				}
				else
				{
					RBx rest = new RBx();

					lines.w();
					RwY.ND(pending.X(), pending.n(), lines);
					RwY.h(lines, rest);

					if (rest.n() > 0)
					{
						try
						{
							RwY.D(hash, rest.X(), rest.n());
						}
						catch (YV ex)
						{
							throw new RBi(ex);
						}
					}
				}

				xW(read);
			} while (read >= 0);

			if (!allowEmptyInput && !gotData)
			{
				throw new RBi(141, RwY.It(141));
			}

			LogInfo("Finished writing message");

			RBx text = new RBx();
			text.q("Starting signing, signing algorithm is ");
			text.f(bw());
			LogInfo(text.f());
			RCi signingKeys = this.keys;
			RCi signaturePackets = new RCi();
			this.CreateSignaturePackets(hash, signingKeys, signaturePackets, false, true);
			LogInfo("Finished signing");
			RBx signatureData = new RBx();
			RNw.X(signaturePackets, signatureData);
			armor.VQ(signatureData.X(), signatureData.n());
			armor.ux(true);
		}

		/// <summary>
		/// Exactly one of onePass or signature must be set. For each key passing yo(), one-pass
		/// mode first calls v(true) on every one-pass packet already in output, then adds a new
		/// one. Signature mode signs with the given hash after passing it through RwY.s. The hash
		/// id comes from bw(), not from the hash object. Without a usable key, error 120.
		/// </summary>
		private void CreateSignaturePackets(HashAlgorithm hash, RCi signingKeys, RCi output, bool onePass, bool signature)
		{
			if (!onePass && !signature)
			{
				return;
			}

			if (onePass & signature)
			{
				throw new RBi(RHH.A, "Should not happen!");
			}

			byte hashId = RwY.Io(bw());
			int signerCount = 0;

			for (int index = 0; index < signingKeys.T(); ++index)
			{
				Rfm key = (Rfm)signingKeys.s(index);

				if (key.yo())
				{
					++signerCount;

					if (onePass)
					{
						for (int previous = 0; previous < output.T(); ++previous)
						{
							RNT packet = (RNT)output.s(previous);

							if (packet.K() == PacketOnePassSignature)
							{
								((RNG)packet).v(true);
							}
						}

						RNG onePassPacket = new RNG();
						key.f(hashId, onePassPacket, keySelectionMethod);
						output.Add(onePassPacket);
					}

					if (signature)
					{
						RNl signaturePacket = new RNl();
						HashAlgorithm keyHash = RwY.s(hash);
						key.Jr(this);
						key.g(keyHash, hashId, signaturePacket, keySelectionMethod, forceV3Signature);
						output.Add(signaturePacket);
					}
				}
			}

			if (signerCount == 0)
			{
				throw new RBi(120, "A signing key was not specified.");
			}
		}

		/// <summary>
		/// In-memory encoder, built inside out. The literal holds the whole input; signing
		/// surrounds it with one-pass and signature packets; compression wraps the list into one
		/// packet; encryption replaces it with session-key packets and a data packet. The result is
		/// serialized and optionally armored. Detached signing outputs only signature packets.
		/// </summary>
		private void EncodeInMemory()
		{
			bool sign = (currentTask == TaskSign || currentTask == TaskSignAndEncrypt);

			if (sign && clearSignature)
			{
				LogInfo("Clear signature selected, encryption and compression will be ignored");
				ClearSignInMemory();
				return;
			}

			RCi packets = new RCi();

			if (sign && this.detachedSignature)
			{
				LogInfo("Detached signature selected, encryption and compression will be ignored");
				CreateDetachedSignatures(packets);
			}
			else
			{
				bool compress = RwY.wg(p()) != 0;
				bool encrypt = (currentTask == TaskEncrypt || currentTask == TaskSignAndEncrypt);

				if (encrypt && RwY.ww(v()) == 0)
				{
					encrypt = false;
				}

				RNR literal = new RNR();
				RBx data = new RBx();
				LogInfo("Starting to build PGPLiteralDataPacket");
				ReadAll(inputStream, data);

				if (!allowEmptyInput && data.n() <= 0)
				{
					throw new RBi(141, RwY.It(141));
				}

				if (filename.n() > 0)
				{
					literal.I(filename.f());
				}
				else if (inputFile.n() > 0)
				{
					RwY.R(inputFile.f(), filename);
					literal.I(filename.f());
				}

				literal.f(data.X(), data.n());
				this.LogPacket(literal);
				LogInfo("Finished building PGPLiteralDataPacket");

				RBx text = new RBx();

				if (sign)
				{
					text.q("Starting signing, signing algorithm is ");
					text.f(bw());
					LogInfo(text.f());
					// packets is cleared before signing, and SignLiteral adds the literal itself
					// along with its surrounding one-pass and signature packets.
					packets.Clear();
					this.SignLiteral(literal, packets);
					LogPackets(packets);
					LogInfo("Finished signing");
				}
				else
				{
					packets.Add(literal);
				}

				if (compress)
				{
					text.q("Starting to compress, compression algorithm is ");
					text.f(p());
					LogInfo(text.f());
					RfA compressed = new RfA();
					RBx plain = new RBx();
					compressed.T(compressionLevel);
					compressed.U(RwY.wg(p()));
					RNw.X(packets, plain);
					compressed.e(plain.X(), plain.n());
					packets.Clear();
					packets.Add(compressed);
					LogPackets(packets);
					LogInfo("Finished compressing data");
				}

				if (encrypt)
				{
					text.q("Starting to encrypt, encryption algorithm is ");
					text.f(R());
					LogInfo(text.f());
					this.EncryptPackets(packets);
					LogPackets(packets);
					LogInfo("Finished encrypting data");
				}
			}

			LogInfo("Starting to write output");
			LogPackets(packets);
			RBx result = new RBx();
			RNw.X(packets, result);
			packets.Clear();

			if (I())
			{
				RfT armor = new RfT();
				this.CopyHeaders(armor);
				armor.D(splitHeaders);
				// A detached result is armored as a signature block, anything else as a message
				// block.
				armor.s(sign && this.detachedSignature ? ArmorSignature : ArmorMessage);
				armor.M(result.X(), result.n());
				result.w();
				armor.n(result);
			}

			try
			{
				outputStream.EN(result.X(), 0, result.n());
			}
			catch (System.IO.IOException ex)
			{
				RBx message = new RBx();
				message.q("An I/O exception has occurred: ");
				message.f(RBi.U(ex));
				throw new RBi(116, message.f());
			}

			LogInfo("Finished writing output");
		}

		/// <summary>
		/// Adds each user header whose name the armor does not already have, growing the header
		/// count by one each time. For a name already present, the armor's existing value is kept.
		/// </summary>
		private void CopyHeaders(RfT armor)
		{
			for (int index = 0; index < headers.T(); ++index)
			{
				string name = null;
				string value = null;
				iks header = (iks)headers.s(index);

				name = header.U();
				value = header.T();

				if (armor.R(name) < 0)
				{
					int count = armor.I();
					armor.a(count + 1);
					armor.o(count, name);
					armor.I(count, value);
				}
			}
		}

		/// <summary>
		/// Builds lists parallel to signingKeys: a new hash and flag 1 for each key passing yo(),
		/// or null and flag 0, so positions line up. The whole input is hashed but not copied to
		/// the output. Each usable key then signs with its own hash. For keys [A usable, B not, C
		/// usable], the hashes are [hA, null, hC] and the signatures come from A then C.
		/// </summary>
		private void CreateDetachedSignatures(RCi output)
		{
			byte hashId = RwY.Io(bw());

			if (!RwY.Nh(RfY.U, 7, hashId))
			{
				RBx message = new RBx();
				message.q("Unsupported signing algorithm: ");
				message.f(bw());
				message.f(".");
				throw new RBi(126, message.f());
			}

			RCi signingKeys = this.keys;
			int signerCount = 0;
			RCi hashAlgorithms = new RCi();
			RBx usable = new RBx();

			for (int index = 0; index < signingKeys.T(); ++index)
			{
				if (((Rfm)signingKeys.s(index)).yo())
				{
					HashAlgorithm hash = RwY.e((int)hashId);
					usable.Y(1);
					hashAlgorithms.Add(hash);
					++signerCount;
				}
				else
				{
					hashAlgorithms.Add(null);
					usable.Y(0);
				}
			}

			if (signerCount == 0)
			{
				throw new RBi(120, "A signing key was not specified.");
			}

			try
			{
				byte[] buffer = new byte[131072];
				bool gotData = false;
				int read = 0;

				while ((read = inputStream.kP(buffer)) > 0)
				{
					if (!gotData)
					{
						gotData = true;
					}

					for (int index = 0; index < hashAlgorithms.T(); ++index)
					{
						if (usable.Az(index) != 0 && hashAlgorithms.s(index) != null)
						{
							RwY.s((HashAlgorithm)hashAlgorithms.s(index), buffer, 0, read);
						}

					}
					xW(read);
				}

				if (!allowEmptyInput && !gotData)
				{
					throw new RBi(141, RwY.It(141));
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi(115, "An I/O exception has occurred: " + RBi.U(ex));
			}
			catch (YV ex)
			{
				throw new RBi(ex);
			}

			for (int index = 0; index < signingKeys.T(); ++index)
			{
				Rfm key = (Rfm)signingKeys.s(index);

				if (key.yo())
				{
					RNl signature = new RNl();
					key.Jr(this);
					key.g((HashAlgorithm)hashAlgorithms.s(index), hashId, signature, keySelectionMethod, forceV3Signature);
					output.Add(signature);
				}
			}
		}

		/// <summary>
		/// Reads the whole input and canonicalizes it with RwY.ND then RwY.h; empty canonical text
		/// gives 141 unless allowed. It signs a literal built from that text through SignLiteral
		/// but keeps only the signature packets. The armor carries the original text, converted by
		/// RwY.e, plus the hash name and the signatures.
		/// </summary>
		private void ClearSignInMemory()
		{
			RBx data = new RBx();
			RBx canonical = new RBx();
			RBx lines = new RBx();
			RNR literal = new RNR();

			ReadAll(inputStream, data);

			RwY.ND(data.X(), data.n(), lines);
			RwY.h(lines, canonical);

			if (!allowEmptyInput && canonical.n() <= 0)
			{
				throw new RBi(141, RwY.It(141));
			}

			literal.f(canonical.X(), canonical.n());
			literal.o(116);

			RCi signatures = new RCi();
			RCi signedPackets = new RCi();
			this.SignLiteral(literal, signedPackets);

			for (int index = 0; index < signedPackets.T(); ++index)
			{
				RNT packet = (RNT)signedPackets.s(index);

				if (packet.K() == PacketSignature)
				{
					signatures.Add(packet);
				}
			}

			RfT armor = new RfT();
			RBx text = new RBx();
			RBx result = new RBx();
			this.CopyHeaders(armor);
			armor.s(ArmorClearSigned);

			RwY.e(text, data.X(), 0, data.n());

			armor.T(text.f());
			armor.J(bw());

			lines.w();

			RNw.X(signatures, lines);
			armor.M(lines.X(), lines.n());
			armor.n(result);

			try
			{
				outputStream.EN(result.X(), 0, result.n());
			}
			catch (System.IO.IOException ex)
			{
				RBx message = new RBx();
				message.q("An I/O exception has occurred: ");
				message.f(RBi.U(ex));
				throw new RBi(ex, 116, message.f());
			}
		}

		/// <summary>
		/// Starts the list with the literal and, for each key passing yo(), hashes the whole body
		/// with a new hash. The new signature goes right after the literal and the new one-pass
		/// right before it, and earlier one-pass packets get v(true). For keys A then B, the list
		/// goes [L], then [OpsA, L, SigA], then [OpsA, OpsB, L, SigB, SigA].
		/// </summary>
		private void SignLiteral(RNR literal, RCi packets)
		{
			byte hashId = RwY.Io(bw());

			if (!RwY.Nh(RfY.U, 7, hashId))
			{
				RBx message = new RBx();
				message.q("Unsupported signing algorithm: ");
				message.f(bw());
				message.f(".");
				throw new RBi(126, message.f());
			}

			RCi signingKeys = this.keys;
			int signerCount = 0;
			packets.Add(literal);

			for (int index = 0; index < signingKeys.T(); ++index)
			{
				Rfm key = (Rfm)signingKeys.s(index);

				if (key.yo())
				{
					RNG onePass = new RNG();
					key.f(hashId, onePass, keySelectionMethod);
					HashAlgorithm hash = RwY.e((int)hashId);

					try
					{
						RwY.D(hash, literal.f(), literal.w());
					}
					catch (YV ex)
					{
						throw new RBi(ex);
					}

					RNl signature = new RNl();
					key.Jr(this);
					key.g(hash, hashId, signature, keySelectionMethod, forceV3Signature);
					++signerCount;

					for (int position = 0; position < packets.T(); ++position)
					{
						RNT packet = (RNT)packets.s(position);

						if (packet.K() == PacketOnePassSignature)
						{
							((RNG)packet).v(true);
						}
						else if (packet.K() == PacketLiteral)
						{
							packets.Gt(signature, position + 1);
							packets.Gt(onePass, position);
							break;
						}
					}
				}
			}

			if (signerCount == 0)
			{
				throw new RBi(120, "A signing key was not specified.");
			}
		}

		/// <summary>
		/// Cipher 0 leaves the packets unencrypted. Otherwise the list is serialized, cleared,
		/// refilled with session-key packets, and closed with one data packet holding the
		/// serialized plaintext.
		/// </summary>
		private void EncryptPackets(RCi packets)
		{
			byte cipher = RwY.ww(R());

			if (cipher != 0)
			{
				if (!RwY.Nh(RfY.T, 8, cipher))
				{
					RBx message = new RBx();
					message.q("Unsupported symmetric algorithm: ");
					message.f(R());
					message.f(".");
					throw new RBi(125, message.f());
				}

				RBx plain = new RBx();
				RNw.X(packets, plain);
				packets.Clear();
				RBx sessionKey = new RBx();
				CreateSessionKeyPackets(packets, sessionKey);

				if (useIntegrityProtection)
				{
					RwQ protectedData = new RwQ();
					protectedData.T(sessionKey.X(), sessionKey.n(), cipher, plain.X(), plain.n());
					packets.Add(protectedData);
				}
				else
				{
					RwA encryptedData = new RwA();
					encryptedData.D(sessionKey.X(), sessionKey.n(), cipher, plain.X(), plain.n());
					packets.Add(encryptedData);
				}
			}
		}

		/// <summary>
		/// With a passphrase set, only one symmetric session-key packet is written, which also
		/// yields the session key, and recipient keys are not used. Otherwise sessionKey is filled
		/// by RwY.M with RwY.Ie(cipher)/8 bytes (a value of 256 gives 32). Each recipient passing
		/// yB() or yo() gets its own packet carrying that same key. No recipients gives error 123.
		/// </summary>
		private void CreateSessionKeyPackets(RCi packets, RBx sessionKey)
		{
			byte cipher = RwY.ww(R());

			if (!RwY.IM(q()))
			{
				Rwj symmetricKey = new Rwj();
				symmetricKey.n(cipher);
				symmetricKey.a(q(), sessionKey);
				packets.Add(symmetricKey);
				return;
			}

			int keyLength = RwY.Ie(cipher) / 8;
			sessionKey.w();
			RwY.M(sessionKey, keyLength);

			RCi encryptionKeys = this.recipientKeys;
			int recipientCount = 0;

			for (int index = 0; index < encryptionKeys.T(); ++index)
			{
				Rfm key = (Rfm)encryptionKeys.s(index);

				if (key.yB() || key.yo())
				{
					++recipientCount;
					RNP encryptedKey = new RNP();
					encryptedKey.e(cipher);
					encryptedKey.M(sessionKey.X(), sessionKey.n());
					key.q(encryptedKey, keySelectionMethod);
					packets.Add(encryptedKey);
				}
			}

			if (recipientCount == 0)
			{
				throw new RBi(123, "An encryption key was not specified.");
			}
		}

		/// <summary>
		/// The first pass returns the first key for which Ji(keyId) holds and oh() is non-null. The
		/// second pass tries only keys whose o() string passes the "*" test, and returns what JG
		/// gives for keyId if its oh() is non-null.
		/// </summary>
		private Rfm FindSignerKey(string keyId)
		{
			RCi candidates = this.signerKeys;
			RBx pattern;

			for (int index = 0; index < candidates.T(); ++index)
			{
				Rfm key = (Rfm)candidates.s(index);

				if (key.Ji(keyId) && key.oh() != null)
				{
					return key;
				}
			}

			pattern = new RBx();

			for (int index = 0; index < candidates.T(); ++index)
			{
				Rfm key = (Rfm)candidates.s(index);
				pattern.q(key.o());

				if (pattern.v("*"))
				{
					key = key.JG(keyId);

					if (key != null && key.oh() != null)
					{
						return key;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Same two passes as FindSignerKey but over keys, requiring yo(). The second, "*" pass
		/// runs only when allowWildcard is true, which the decrypt paths use only after the
		/// exact-match pass found nothing.
		/// </summary>
		private Rfm FindDecryptionKey(string keyId, bool allowWildcard)
		{
			RCi candidates = this.keys;
			RBx pattern;

			for (int index = 0; index < candidates.T(); ++index)
			{
				Rfm key = (Rfm)candidates.s(index);

				if (key.Ji(keyId) && key.yo())
				{
					return key;
				}
			}

			if (!allowWildcard)
			{
				return null;
			}

			pattern = new RBx();

			for (int index = 0; index < candidates.T(); ++index)
			{
				Rfm key = (Rfm)candidates.s(index);
				pattern.q(key.o());

				if (pattern.v("*"))
				{
					key = key.JG(keyId);

					if (key != null && key.yo())
					{
						return key;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Log thresholds: level 1 gives info, 2 adds verbose lines and packet summaries, 3 adds
		/// debug lines and full packet text. Reset sets level 1.
		/// </summary>
		private void LogInfo(string message)
		{
			if (logLevel >= 1)
			{
				eb(message);
			}
		}

		private void LogVerbose(string message)
		{
			if (logLevel >= 2)
			{
				eb(message);
			}
		}

		private void LogDebug(string message)
		{
			if (logLevel >= 3)
			{
				eb(message);
			}
		}

		private void LogPackets(RCi packets)
		{
			if (logLevel >= 2)
			{
				RBx text = new RBx();
				RNT.c(text, packets, (logLevel >= 3));
				eb(text.f());
			}
		}

		private void LogPacket(RNT packet)
		{
			if (logLevel >= 2)
			{
				eb((logLevel >= 3) ? packet.ToString() : packet.YW());
			}
		}

		/// <summary>
		/// Adds count to the running total and returns a percentage capped at 100. For example, 150
		/// of 1000 bytes gives 15. When the length is 0 or unknown (-1) it returns -1.
		/// </summary>
		private int UpdateProgress(long count)
		{
			bytesProcessed += count;
			int percent = -1;

			if (totalInputLength > 0L)
			{
				percent = (int)(bytesProcessed * 100L / totalInputLength);

				if (percent > 100)
				{
					percent = 100;
				}
			}

			return percent;
		}

		private void ApplyAutoSelectFlags(int flags)
		{
			autoSelectCompression = (flags & AutoSelectCompression) == AutoSelectCompression;
			autoSelectEncryption = (flags & AutoSelectEncryption) == AutoSelectEncryption;
			autoSelectHash = (flags & AutoSelectHash) == AutoSelectHash;
		}

		/// <summary>
		/// Only decrypting tasks check RequireEncryption and only verifying tasks check
		/// RequireSignature; decrypt-and-verify checks both.
		/// </summary>
		private void CheckRequirements(int task)
		{
			if (task == TaskDecrypt || task == TaskDecryptAndVerify)
			{
				if (requireEncryption && !messageDecrypted)
				{
					throw new RBi(143, "The message is not encrypted.");
				}
			}

			if (task == TaskVerify || task == TaskDecryptAndVerify)
			{
				if (requireSignature && !signatureVerified)
				{
					throw new RBi(142, "The message is not signed.");
				}
			}
		}

		public override void QA(string user, string keyId, string[] passphrase)
		{
			n(user, keyId, passphrase);
		}

		/// <summary>
		/// Input callback for the progress-event reader built in OpenStreams. After an abort it
		/// returns without filling buffer. Otherwise it raises a mode-1 progress event with zero
		/// new bytes, then moves the current inputMessage contents into buffer and empties
		/// inputMessage for the next call.
		/// </summary>
		public void xF(RBx buffer)
		{
			if (readAborted)
			{
				return;
			}

			if (!readFromProgressEvent)
			{
				throw new RBi(RHH.A, "ReadFromProgressEvent is false, should not happen");
			}

			bool[] aborted = { readAborted };

			int percent = this.UpdateProgress(0);
			this.T(bytesProcessed, percent, 1, aborted);

			buffer.Aq(inputMessage);
			inputMessage.w();
		}

		/// <summary>
		/// Output callback for the progress-event writer. Data accumulates in outputMessage until
		/// ReportProgress fires a mode-2 event, and then the buffer is emptied. An empty data block
		/// sets the aborted flag, which forces that event so the last bytes are delivered.
		/// </summary>
		public void xt(RBx data)
		{
			if (!writeToProgressEvent)
			{
				throw new RBi(RHH.A, "WriteToProgressEvent is false, should not happen");
			}

			outputMessage.J(data.X(), data.n());

			bool[] aborted = { data.n() <= 0 };
			int percent = this.UpdateProgress(0);
			if (this.ReportProgress(outputMessage.n(), bytesProcessed, percent, 2, aborted))
			{
				outputMessage.w();
			}
		}

		private static void ReadAll(RCD stream, RBx output)
		{
			int read = 0;
			byte[] buffer = new byte[131072];

			try
			{
				// Reads until kP returns zero or less, appending every chunk to output.
				while ((read = stream.kP(buffer)) > 0)
				{
					output.J(buffer, read);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi(115, "An I/O exception has occurred: " + RBi.U(ex));
			}
		}

		public void n(string user, string keyId, string[] passphrase)
		{
			RBx shortId = new RBx();
			RBx text = new RBx();
			text.q("Trying passphrase for key(");
			text.f(user);
			text.f(", id=");
			text.f(keyId);
			text.f(")");
			this.LogVerbose(text.f());

			shortId.q(keyId);
			// The listener receives the id after RwY.g has processed it, while the log line shows
			// the id as received. The same applies in o, M and J.
			RwY.g(shortId);
			this.D(user, shortId.f(), passphrase);
		}

		public void o(string keyId, string publicKeyAlgorithm)
		{
			RBx shortId = new RBx();
			RBx text = new RBx();
			text.q("Found recipient info. Key id is \"");
			text.f(keyId);
			text.f("\", public key algorithm is \"");
			text.f(publicKeyAlgorithm);
			text.f("\"");
			this.LogVerbose(text.f());

			shortId.q(keyId);
			RwY.g(shortId);
			this.sG(shortId.f(), publicKeyAlgorithm);
		}

		public void M(string keyId, string hashAlgorithm, string publicKeyAlgorithm)
		{
			RBx shortId = new RBx();
			RBx text = new RBx();
			text.q("Found signature info. Key id is \"");
			text.f(keyId);
			text.f("\", signing algorithm is \"");
			text.f(hashAlgorithm);
			text.f("\", public key algorithm is \"");
			text.f(publicKeyAlgorithm);
			text.f("\"");
			this.LogVerbose(text.f());

			shortId.q(keyId);
			RwY.g(shortId);
			this.q(shortId.f(), hashAlgorithm, publicKeyAlgorithm);
		}

		public void J(string keyId, int result)
		{
			RBx shortId = new RBx();
			RBx text = new RBx();
			text.q("The signature of key(id=");
			text.f(keyId);
			text.f(") ");

			// Only VerifySucceeded sets signatureVerified. VerifySucceededIgnored adds no outcome
			// text to the log line but is still forwarded.
			switch (result)
			{
				case VerifySucceeded:
					text.f("verification succeeded");
					this.signatureVerified = true;
					break;
				case VerifyFailed:
					text.f("verification failed");
					break;
				case VerifyKeyNotFound:
					text.f("required key could not be found");
					break;
			}

			this.LogVerbose(text.f());

			shortId.q(keyId);
			RwY.g(shortId);
			this.ss(shortId.f(), result);
		}

		/// <summary>
		/// Errors are logged at info level and then passed to the listener, both for reported
		/// non-fatal conditions and by RunTask for thrown ones.
		/// </summary>
		public void z(int code, string description)
		{
			RBx text = new RBx();
			text.q("Error[");
			text.o(code);
			text.f("]: ");
			text.f(description);
			LogInfo(text.f());
			this.FG(code, description);
		}

		/// <summary>
		/// Fires an event when the bytes since the last event reach progressThreshold, when percent
		/// reaches 100, or when aborted is set, and then restarts the byte count. With the default
		/// threshold 0, every call fires; with 65536 and 131072-byte chunks, every chunk fires.
		/// </summary>
		private bool ReportProgress(long count, long total, int percent, int mode, bool[] aborted)
		{
			bytesSinceProgress += count;

			if (bytesSinceProgress >= progressThreshold || percent >= 100 || aborted[0])
			{
				T(total, percent, mode, aborted);
				bytesSinceProgress = 0;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Non-positive counts, such as end-of-stream -1 or empty reads, are ignored so they never
		/// fire an event.
		/// </summary>
		public void xW(long count)
		{
			if (count <= 0)
			{
				return;
			}

			bool[] aborted = new bool[1];
			int percent = this.UpdateProgress(count);
			this.ReportProgress(count, bytesProcessed, percent, 0, aborted);
		}

		/// <summary>
		/// Every forwarder below does nothing when no listener was given, so events are silently
		/// dropped.
		/// </summary>
		public override void FG(int code, string description)
		{
			if (listener != null)
			{
				listener.FG(code, description);
			}
		}

		public void D(string user, string keyId, string[] passphrase)
		{
			if (this.listener != null)
			{
				this.listener.AO(user, keyId, passphrase);
			}
		}

		public void sG(string keyId, string publicKeyAlgorithm)
		{
			if (this.listener != null)
			{
				this.listener.rm(keyId, publicKeyAlgorithm);
			}
		}

		public void q(string keyId, string hashAlgorithm, string publicKeyAlgorithm)
		{
			if (this.listener != null)
			{
				this.listener.AE(keyId, hashAlgorithm, publicKeyAlgorithm);
			}
		}

		public void ss(string keyId, int result)
		{
			if (listener != null)
			{
				this.listener.rG(keyId, result);
			}
		}

		public void eb(string message)
		{
			if (this.listener != null)
			{
				this.listener.WH(message);
			}
		}

		public void T(long bytes, int percent, int mode, bool[] aborted)
		{
			if (listener != null)
			{
				this.listener.Wy(bytes, percent, mode, aborted);
			}
		}
	}
}
