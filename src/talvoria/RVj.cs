/*
 * Wraps a symmetric cipher object (inn) chosen by the algorithm number. Settings come from setters
 * or from named string requests in QZ. Data goes either through Process in chunks (o/B), or
 * through ProcessStreams, which pulls from a caller stream, a file or inputData and writes to a
 * caller stream, a file or an in-memory stream. Process runs a small state machine: the first
 * chunk triggers InitializeCipher, which applies mode, padding, sizes, password-derived key and
 * IV, AEAD data, and builds the transform. Later chunks are transformed while the tail is held
 * back, and the final call flushes it and handles the auth tag. Setters for key, IV, data or files
 * call ResetState, so the next Process call rebuilds the transform with the new values.
 */
using System;
using System.IO;
using System.Security.Cryptography;
namespace talvoria
{
	/// <summary>
	/// Progress and messages go to an optional RVe listener through p and FG. The state field
	/// records whether the next Process call must initialize, is still collecting an IV, or
	/// continues an encryption or decryption.
	/// </summary>
	internal class RVj : RHH
	{
		/// <summary>
		/// Three public numbered sets, each restarting at zero. The range 0–12 matches the
		/// algorithm numbers handled by nT, 0–4 the padding numbers mapped by ApplyPaddingMode, and
		/// 0–9 the cipher-mode numbers mapped by ApplyCipherMode.
		/// </summary>
		public const int imb = 0;
		public const int imc = 1;
		public const int d = 2;
		public const int imd = 3;
		public const int img = 4;
		public const int x = 5;
		public const int O = 6;
		public const int G = 7;
		public const int A = 8;
		public const int imh = 9;
		public const int E = 10;
		public const int k = 11;
		public const int u = 12;
		public const int imn = 0;
		public const int imo = 1;
		public const int P = 2;
		public const int r = 3;
		public const int imp = 4;
		public const int i = 0;
		public const int imq = 1;
		public const int F = 2;
		public const int Q = 3;
		public const int b = 4;
		public const int imr = 5;
		public const int imt = 6;
		public const int Z = 7;
		public const int imu = 8;
		public const int imv = 9;
		protected internal const int imy = 0;
		protected internal const int ina = 1;
		protected internal const int inb = 2;
		private const int FlagCleared = 0;
		private const int FlagSet = 1;
		protected internal const int ine = 0;
		protected internal const int inf = 1;
		/// <summary>
		/// state takes these four values. Process sets 1 while gathering a prepended IV on
		/// decryption, and 2 or 3 once the transform exists for encryption or decryption. Any other
		/// direction or a ResetState call returns it to 0.
		/// </summary>
		private const int StateIdle = 0;
		private const int StateReadingIV = 1;
		private const int StateEncrypting = 2;
		private const int StateDecrypting = 3;
		/// <summary>
		/// Default derivation iteration counts used when passwordIterations is -1: 10 in general,
		/// and 10000 when the normalized KeyPasswordAlgorithm name contains HMAC.
		/// </summary>
		private const int DefaultIterations = 10;
		private const int DefaultHmacIterations = 10000;
		/// <summary>
		/// ino holds the IV given by the caller or derived from the key password. inp holds the IV
		/// applied in the last initialization, copied from ino or produced for encryption. During
		/// initialization inp still carries the previous run's IV until it is replaced, which the
		/// GCM reuse check depends on.
		/// </summary>
		protected internal RBx ino = new RBx();
		protected internal RBx inp = new RBx();
		private RBx key = new RBx();
		private RBx inputData = new RBx();
		private RBx outputData = new RBx();
		private RBx inputFile = new RBx();
		private RBx outputFile = new RBx();
		private RBx keyPassword = new RBx();
		private int algorithm;
		/// <summary>
		/// Replaced by nT, by JL, and by InitializeCipher when switching to the GCM,
		/// ChaCha20-Poly1305 or isP objects. Mode, padding and sizes are therefore reapplied after
		/// any swap.
		/// </summary>
		protected internal SymmetricAlgorithm inn;
		private int paddingMode;
		private int cipherMode;
		private RCD inputStream;
		private RCD outputStream;
		/// <summary>
		/// Built once per run by InitializeCipher and reused by every Process call until the final
		/// block.
		/// </summary>
		private ICryptoTransform transform;
		private int state;
		/// <summary>
		/// Input size for percentage reporting; -1 when it could not be determined, which makes ds
		/// report -1 percent.
		/// </summary>
		private long totalBytes;
		private long processedBytes;
		private bool overwrite;
		private bool useHex;
		/// <summary>
		/// Passed to the ChaCha20 object, either as jz or as jC in AEAD mode, just before the
		/// transform is created.
		/// </summary>
		private long initialCounter;
		private int teaAlgorithm;
		private int teaRounds;
		private int xteaAlgorithm;
		/// <summary>
		/// outputBuffer is emptied at the start of each Process call and holds only that call's
		/// output. inputBuffer keeps unprocessed bytes between calls.
		/// </summary>
		private RBf outputBuffer = new RBf();
		private RBf inputBuffer = new RBf();
		private int authTagLength;
		private bool chaChaAead;
		private int salsa20Algorithm;
		private int salsaRounds;
		private int xtsDataUnitLength;
		private long xtsInitialTweak;
		private RVe listener;
		private bool closeInput;
		private bool closeOutput;
		/// <summary>
		/// Apply only to streams supplied by the caller. Streams that OpenStreams creates itself
		/// are always closed.
		/// </summary>
		private bool closeInputAfterProcessing;
		private bool closeOutputAfterProcessing;
		private int blockSize;
		private int keySize;
		private RBx additionalAuthData = new RBx();
		private RBx authTag = new RBx();
		private RBx additionalAuthDataHex = new RBx();
		private RBx authTagHex = new RBx();
		/// <summary>
		/// Key of the last GCM encryption, compared with the current key to refuse encrypting twice
		/// with the same key and IV.
		/// </summary>
		private RBx lastGcmKey = new RBx();
		private bool includeIV;
		private bool includeAuthTag;
		/// <summary>
		/// -1 selects the default counts above; any other value is used as given.
		/// </summary>
		private int passwordIterations;
		private bool optionFlag;
		private bool usePlatformAes;
		private RBx keyPasswordAlgorithm = new RBx();
		private RBx keyPasswordSalt = new RBx();
		/// <summary>
		/// IV length that dY returns for algorithm 11; defaults to 12.
		/// </summary>
		private int ivLength;
		/// <summary>
		/// Order matters. nT runs before nB, so for algorithm 7 it sees teaAlgorithm at its field
		/// default 0. nB then restores every resettable field. The listener is kept only when the
		/// object is an RVe; anything else is ignored.
		/// </summary>
		public RVj(object listener, object owner, int algorithm) : base(owner)
		{
			if (listener is RVe)
			{
				this.listener = (RVe)listener;
			}
			this.algorithm = algorithm;
			this.includeIV = false;
			this.includeAuthTag = false;
			this.optionFlag = false;
			this.usePlatformAes = false;
			this.chaChaAead = false;
			this.closeInputAfterProcessing = true;
			this.closeOutputAfterProcessing = true;
			this.blockSize = 0;
			this.keySize = 0;
			this.ivLength = 12;
			this.salsaRounds = 20;
			this.xtsDataUnitLength = 512;
			this.xtsInitialTweak = 0L;
			this.Jn("MD5");
			this.nT();
			this.nB();
			this.s(0);
		}

		/// <summary>
		/// Returns the caller-set IV when ino is non-empty. Otherwise it returns inp, so an IV
		/// produced during encryption can still be read back afterwards.
		/// </summary>
		public byte[] n()
		{
			if (this.ino.n() > 0)
			{
				return this.ino.X();
			}
			return this.inp.X();
		}

		/// <summary>
		/// ResetState makes the next Process call reinitialize with this IV instead of continuing
		/// the current transform.
		/// </summary>
		public void T(byte[] iv)
		{
			this.ResetState();
			this.ino.h(iv);
		}

		public byte[] s()
		{
			return this.key.X();
		}

		public void J(byte[] value)
		{
			this.ResetState();
			this.key.h(value);
		}

		public int q()
		{
			return this.passwordIterations;
		}

		public void M(int value)
		{
			this.passwordIterations = value;
		}

		public bool L()
		{
			return this.optionFlag;
		}

		public void Y(bool value)
		{
			this.optionFlag = value;
		}

		public int R()
		{
			return this.cipherMode;
		}

		public void L(int value)
		{
			this.cipherMode = value;
		}

		public int J()
		{
			return this.paddingMode;
		}

		public void s(int value)
		{
			this.paddingMode = value;
		}

		/// <summary>
		/// A stored blockSize of 0 means "use the cipher object's default", read through
		/// DefaultBlockSize.
		/// </summary>
		public int w()
		{
			if (this.blockSize != 0)
			{
				return this.blockSize;
			}
			return this.DefaultBlockSize();
		}

		public void n(int value)
		{
			this.blockSize = value;
		}

		/// <summary>
		/// Writes straight to the cipher object. ApplyBlockSize and ApplyFeedbackSize call it after
		/// the mode is applied.
		/// </summary>
		public void v(int value)
		{
			this.inn.FeedbackSize = value;
		}

		/// <summary>
		/// A stored keySize of 0 means "use the cipher object's current key size" from B.
		/// </summary>
		public int I()
		{
			if (this.keySize != 0)
			{
				return this.keySize;
			}
			return this.B();
		}

		public void w(int value)
		{
			this.keySize = value;
		}

		/// <summary>
		/// Any YV from Yx.e becomes RBi error 108.
		/// </summary>
		public int B()
		{
			try
			{
				return Yx.e(this.inn);
			}
			catch (YV)
			{
				throw new RBi(108, "Key size is not valid for this algorithm.");
			}
		}

		/// <summary>
		/// Sets the key size on the current inn. A later swap of inn in InitializeCipher discards
		/// it, which is why InitializeCipher reapplies keySize.
		/// </summary>
		public void h(int value)
		{
			try
			{
				this.inn.KeySize = value;
			}
			catch (YV)
			{
				throw new RBi(108, "Key size is not valid for this algorithm.");
			}
		}

		public byte[] T()
		{
			return this.inputData.X();
		}

		public void c(byte[] value)
		{
			this.ResetState();
			this.inputData.h(value);
		}

		/// <summary>
		/// Filled by CloseStreams from the in-memory output stream after ProcessStreams, when no
		/// caller stream or output file was set.
		/// </summary>
		public byte[] M()
		{
			return this.outputData.X();
		}

		public string a()
		{
			return this.inputFile.f();
		}

		public void JT(string value)
		{
			this.ResetState();
			this.inputFile.q(value);
		}

		public string c()
		{
			return this.outputFile.f();
		}

		public void JJ(string value)
		{
			this.ResetState();
			this.outputFile.q(value);
		}

		/// <summary>
		/// Only stores the number. inn keeps its current object until nT runs, as it does when
		/// UseFIPSCompliantAPI changes.
		/// </summary>
		public void Jd(int value)
		{
			this.algorithm = value;
		}

		public int z()
		{
			return this.algorithm;
		}

		public bool nx()
		{
			return this.useHex;
		}

		public void JM(bool value)
		{
			this.useHex = value;
		}

		public bool nn()
		{
			return this.overwrite;
		}

		public void JY(bool value)
		{
			this.overwrite = value;
		}

		public bool nk()
		{
			return this.includeIV;
		}

		public void Jx(bool value)
		{
			this.includeIV = value;
		}

		public bool nd()
		{
			return this.includeAuthTag;
		}

		public void JO(bool value)
		{
			this.includeAuthTag = value;
		}

		public void JG(int value)
		{
			this.authTagLength = value;
		}

		public int nH()
		{
			return this.authTagLength;
		}

		/// <summary>
		/// When non-empty, InitializeCipher derives both the key and the IV from this password and
		/// overwrites key and ino.
		/// </summary>
		public void JA(string value)
		{
			this.keyPassword.q(value);
		}

		public string nG()
		{
			return this.keyPassword.f();
		}

		/// <summary>
		/// Values 0, 1 and 2 each pick a different object for inn. Any other value is stored but
		/// leaves inn unchanged. YV failures become RBi error 101.
		/// </summary>
		public void JL(int value)
		{
			this.teaAlgorithm = value;
			try
			{
				if (this.teaAlgorithm == 0)
				{
					this.inn = Yx.jY("xxtea");
				}
				else
				{
					if (this.teaAlgorithm == 1)
					{
						this.inn = Yx.jY("xtea");
					}
					else
					{
						if (this.teaAlgorithm == 2)
						{
							this.inn = Yx.jY("tea");
						}
					}
				}
			}
			catch (YV ex)
			{
				throw new RBi(101, ex.Message);
			}
		}

		public int ns()
		{
			return this.teaAlgorithm;
		}

		/// <summary>
		/// The round count is pushed into the object only for teaAlgorithm 2 (as zw) and 1 (as zz).
		/// For 0 it is only stored. Jc calls this again before each run.
		/// </summary>
		public void JE(int value)
		{
			this.teaRounds = value;
			if (this.teaAlgorithm == 2)
			{
				((zw)this.inn).f(this.teaRounds);
				return;
			}
			if (this.teaAlgorithm == 1)
			{
				((zz)this.inn).Y(this.teaRounds);
			}
		}

		public void Jk(int value)
		{
			this.salsa20Algorithm = value;
		}

		public int nE()
		{
			return this.salsa20Algorithm;
		}

		public void Ju(int value)
		{
			this.salsaRounds = value;
		}

		public void Js(long value)
		{
			this.initialCounter = value;
		}

		public long nq()
		{
			return this.initialCounter;
		}

		public void Jn(string value)
		{
			this.keyPasswordAlgorithm.q(value);
		}

		/// <summary>
		/// Clears the hex form so that nL regenerates it from these bytes on the next read.
		/// </summary>
		public virtual void JP(byte[] value)
		{
			this.authTagHex.w();
			this.authTag.h(value);
		}

		public virtual byte[] nO()
		{
			return this.authTag.X();
		}

		/// <summary>
		/// Both forms are cleared first; authTag is then rebuilt from the string through RVi.T.
		/// </summary>
		public void Jr(string value)
		{
			this.authTag.w();
			this.authTagHex.w();
			RVi.T(value, this.authTag);
		}

		/// <summary>
		/// The hex form is computed lazily and cached. It is regenerated only when it is empty and
		/// tag bytes exist.
		/// </summary>
		public string nL()
		{
			if (this.authTagHex.n() <= 0 && this.authTag.n() > 0)
			{
				RVi.T(this.authTag.X(), this.authTag.n(), this.authTagHex);
			}
			return this.authTagHex.f();
		}

		/// <summary>
		/// Only the hex form is stored. When it is non-empty, InitializeCipher converts it and it
		/// replaces any bytes set through Ji.
		/// </summary>
		public void Jv(string value)
		{
			this.additionalAuthDataHex.q(value);
		}

		public string nP()
		{
			if (this.additionalAuthDataHex.n() <= 0 && this.additionalAuthData.n() > 0)
			{
				RVi.T(this.additionalAuthData.X(), this.additionalAuthData.n(), this.additionalAuthDataHex);
			}
			return this.additionalAuthDataHex.f();
		}

		public void Ji(byte[] value)
		{
			this.additionalAuthData.h(value);
		}

		public byte[] nR()
		{
			return this.additionalAuthData.X();
		}

		public bool nJ()
		{
			return this.chaChaAead;
		}

		public void Jw(bool value)
		{
			this.chaChaAead = value;
		}

		public bool nF()
		{
			return this.closeInputAfterProcessing;
		}

		public void JF(bool value)
		{
			this.closeInputAfterProcessing = value;
		}

		public bool nw()
		{
			return this.closeOutputAfterProcessing;
		}

		public void JQ(bool value)
		{
			this.closeOutputAfterProcessing = value;
		}

		/// <summary>
		/// Encrypts from the configured input source to the configured output; nI below decrypts
		/// the same way.
		/// </summary>
		public void nu()
		{
			this.ProcessStreams(true);
		}

		public void nI()
		{
			this.ProcessStreams(false);
		}

		/// <summary>
		/// Uses the whole array. A null array fails on data.Length with NullReferenceException
		/// before any state changes.
		/// </summary>
		public byte[] o(byte[] data, bool final)
		{
			return this.Process(true, data, data.Length, final);
		}

		public byte[] B(byte[] data, bool final)
		{
			return this.Process(false, data, data.Length, final);
		}

		/// <summary>
		/// Full reset of keys, IVs, data, files, auth values and the defaults set in nB.
		/// </summary>
		public virtual void nV()
		{
			this.nB();
		}

		/// <summary>
		/// A caller stream takes precedence over inputFile and inputData. Whether it is closed
		/// afterwards follows closeInputAfterProcessing.
		/// </summary>
		public void Jb(RCD stream)
		{
			this.inputStream = stream;
		}

		public void Jh(RCD stream)
		{
			this.outputStream = stream;
		}

		/// <summary>
		/// Handles named settings. When request.T() is true, the current value is returned as a
		/// string. Otherwise the request value is stored and "" is returned. BlockSize is ignored
		/// for stream ciphers and IncludeIV for algorithm 6, so those names fall through to base.QZ
		/// like unknown names.
		/// </summary>
		protected internal override string QZ(RHB request)
		{
			if (request.w("CloseInputStreamAfterProcessing"))
			{
				if (request.T())
				{
					return this.closeInputAfterProcessing.ToString() ?? "";
				}
				this.closeInputAfterProcessing = request.U();
			}
			else
			{
				if (request.w("CloseOutputStreamAfterProcessing"))
				{
					if (request.T())
					{
						return this.closeOutputAfterProcessing.ToString() ?? "";
					}
					this.closeOutputAfterProcessing = request.U();
				}
				else
				{
					if (request.w("BlockSize") && !this.IsStreamCipher())
					{
						if (request.T())
						{
							return this.w().ToString() ?? "";
						}
						this.n(request.D());
					}
					else
					{
						if (request.w("KeySize"))
						{
							if (request.T())
							{
								return this.I().ToString() ?? "";
							}
							this.w(request.D());
						}
						else
						{
							if (request.w("IncludeIV") && this.algorithm != 6)
							{
								if (request.T())
								{
									return this.nk().ToString() ?? "";
								}
								this.Jx(request.U());
							}
							else
							{
								if (request.w("IncludeAuthTag"))
								{
									if (request.T())
									{
										return this.nd().ToString() ?? "";
									}
									this.JO(request.U());
								}
								else
								{
									// Routes through JE so the round count reaches the current
									// object at once. XTEAAlgorithm below is only stored and is
									// applied later in Jc.
									if (request.w("TeaRounds"))
									{
										if (request.T())
										{
											return this.teaRounds.ToString() ?? "";
										}
										this.JE(request.D());
									}
									else
									{
										if (request.w("XTEAAlgorithm"))
										{
											if (request.T())
											{
												return this.xteaAlgorithm.ToString() ?? "";
											}
											this.xteaAlgorithm = request.D();
										}
										else
										{
											if (request.w("KeyPasswordAlgorithm"))
											{
												if (request.T())
												{
													return this.keyPasswordAlgorithm.f() ?? "";
												}
												this.Jn(request.w());
											}
											else
											{
												if (request.w("UseFIPSCompliantAPI"))
												{
													if (request.T())
													{
														return base.QZ(request);
													}
													// base.QZ is applied and inn rebuilt through nT only
													// when the requested value differs from RHH.lak, so
													// repeating the current value keeps the existing
													// object.
													if (RHH.lak != request.U())
													{
														base.QZ(request);
														this.nT();
													}
												}
												else
												{
													if (request.w("CipherMode"))
													{
														if (request.T())
														{
															return this.R().ToString() ?? "";
														}
														this.L(request.D());
													}
													else
													{
														if (request.w("KeyPasswordSalt"))
														{
															if (request.T())
															{
																return this.keyPasswordSalt.f() ?? "";
															}
															this.keyPasswordSalt.q(request.w());
														}
														else
														{
															// Both names address the same passwordIterations
															// field.
															if (request.w("DigestPasswordIterations") || request.w("KeyPasswordIterations"))
															{
																if (request.T())
																{
																	return this.passwordIterations.ToString() ?? "";
																}
																this.passwordIterations = request.D();
															}
															else
															{
																if (request.w("AdditionalAuthData"))
																{
																	if (request.T())
																	{
																		return this.nP();
																	}
																	this.Jv(request.w());
																}
																else
																{
																	if (request.w("AuthTag"))
																	{
																		if (request.T())
																		{
																			return this.nL();
																		}
																		this.Jr(request.w());
																	}
																	else
																	{
																		if (request.w("AuthTagLength"))
																		{
																			if (request.T())
																			{
																				return this.authTagLength.ToString() ?? "";
																			}
																			this.authTagLength = request.D();
																		}
																		else
																		{
																			if (request.w("InitialCounter"))
																			{
																				if (request.T())
																				{
																					return this.nq().ToString() ?? "";
																				}
																				this.Js(request.Y());
																			}
																			else
																			{
																				if (request.w("IVLength"))
																				{
																					if (request.T())
																					{
																						return this.ivLength.ToString() ?? "";
																					}
																					this.ivLength = request.D();
																				}
																				else
																				{
																					if (request.w("ChaChaAEAD"))
																					{
																						if (request.T())
																						{
																							return this.chaChaAead.ToString() ?? "";
																						}
																						this.chaChaAead = request.U();
																					}
																					else
																					{
																						if (request.w("Salsa20Algorithm"))
																						{
																							if (request.T())
																							{
																								return this.nE().ToString() ?? "";
																							}
																							this.Jk(request.D());
																						}
																						else
																						{
																							if (request.w("SalsaRounds"))
																							{
																								if (request.T())
																								{
																									return this.salsaRounds.ToString() ?? "";
																								}
																								this.Ju(request.D());
																							}
																							else
																							{
																								if (request.w("UsePlatformAES"))
																								{
																									if (request.T())
																									{
																										return this.usePlatformAes.ToString() ?? "";
																									}
																									this.usePlatformAes = request.U();
																								}
																								else
																								{
																									if (request.w("XTSDataUnitLength"))
																									{
																										if (request.T())
																										{
																											return this.xtsDataUnitLength.ToString() ?? "";
																										}
																										this.xtsDataUnitLength = request.D();
																									}
																									else
																									{
																										if (request.w("XTSInitialTweak"))
																										{
																											if (request.T())
																											{
																												return this.xtsInitialTweak.ToString() ?? "";
																											}
																											this.xtsInitialTweak = request.Y();
																										}
																										else
																										{
																											return base.QZ(request);
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Clears all buffers and resets defaults: auth tag length 128, TEA rounds 64, password
		/// iterations -1 (automatic), Salsa20 variant 1. It leaves algorithm, blockSize, keySize,
		/// includeIV, includeAuthTag, chaChaAead, ivLength, salsaRounds and the XTS settings
		/// untouched. CloseStreams runs with the current closeInput and closeOutput flags.
		/// </summary>
		protected internal virtual void nB()
		{
			this.ResetState();
			this.inputData.w();
			this.outputData.w();
			this.inputFile.w();
			this.outputFile.w();
			this.outputBuffer.a();
			this.inputBuffer.a();
			this.key.w();
			this.ino.w();
			this.inp.w();
			this.lastGcmKey.w();
			this.keyPassword.w();
			this.keyPasswordSalt.w();
			this.additionalAuthData.w();
			this.authTag.w();
			this.additionalAuthDataHex.w();
			this.authTagHex.w();
			this.CloseStreams();
			this.totalBytes = 0L;
			this.processedBytes = 0L;
			this.authTagLength = 128;
			this.overwrite = false;
			this.useHex = false;
			this.paddingMode = 0;
			this.cipherMode = 0;
			this.initialCounter = 0L;
			this.xteaAlgorithm = 0;
			this.teaRounds = 64;
			this.teaAlgorithm = 0;
			this.passwordIterations = -1;
			this.salsa20Algorithm = 1;
		}

		/// <summary>
		/// Maps each algorithm number to a name passed to Yx.jY; algorithm 7 delegates to JL using
		/// teaAlgorithm. Unknown numbers and YV failures both become RBi error 101.
		/// </summary>
		protected internal virtual void nT()
		{
			try
			{
				switch (this.algorithm)
				{
				case 0:
					this.inn = Yx.jY("aes");
					break;
				case 3:
					this.inn = Yx.jY("des");
					break;
				case 4:
					this.inn = Yx.jY("idea");
					break;
				case 5:
					this.inn = Yx.jY("rc2");
					break;
				case 6:
					this.inn = Yx.jY("rc4");
					break;
				case 11:
					this.inn = Yx.jY("chacha20");
					break;
				case 8:
					this.inn = Yx.jY("3des");
					break;
				case 1:
					this.inn = Yx.jY("blowfish");
					break;
				case 9:
					this.inn = Yx.jY("twofish");
					break;
				case 2:
					this.inn = Yx.jY("cast5");
					break;
				case 7:
					if (this.teaAlgorithm == 0 || this.teaAlgorithm == 1 || this.teaAlgorithm == 2)
					{
						this.JL(this.teaAlgorithm);
					}
					else
					{
						throw new RBi(101, "Unsupported algorithm");
					}
					break;
				case 10:
					this.inn = Yx.jY("Rijndael");
					break;
				case 12:
					this.inn = Yx.jY("salsa20");
					break;
				default:
					throw new RBi(101, "Unsupported algorithm");
				}
			}
			catch (YV ex)
			{
				throw new RBi(101, ex.Message);
			}
		}

		/// <summary>
		/// Applies per-algorithm settings before each run. With teaAlgorithm 0 and a block size
		/// above 2048, padding values 0, 3 and 4 are refused with error 119. For algorithm 12 the
		/// variant and the round count are pushed in, and a YV from the round count becomes error
		/// 130.
		/// </summary>
		protected internal virtual void Jc(bool encrypt)
		{
			if (this.algorithm == 7)
			{
				if (this.teaAlgorithm == 0 && this.w() > 2048)
				{
					if (this.J() == 0 || this.J() == 3 || this.J() == 4)
					{
						throw new RBi(119, "Invalid PaddingMode.");
					}
				}
				this.JE(this.teaRounds);
				if (this.teaAlgorithm == 1)
				{
					((zz)this.inn).h(this.xteaAlgorithm);
					return;
				}
			}
			else
			{
				if (this.algorithm == 12)
				{
					((CQ)this.inn).p(this.nE());
					try
					{
						((CQ)this.inn).g(this.salsaRounds);
					}
					catch (YV)
					{
						throw new RBi(130, "The number of rounds must be 8, 12, or 20.");
					}
				}
			}
		}

		/// <summary>
		/// Resolves sources. Input is taken from the caller stream, else from inputFile, else from
		/// inputData. Output goes to the caller stream, else to outputFile, else to an RCQ whose
		/// contents CloseStreams later copies to outputData. The Overwrite check happens only when
		/// output will go to outputFile.
		/// </summary>
		private void OpenStreams()
		{
			this.totalBytes = this.processedBytes = 0L;
			if (this.outputStream == null && this.outputFile.n() > 0 && !this.overwrite && RVi.h(this.outputFile.f()))
			{
				throw new RBi(111, "OutputFile already exists and Overwrite is False.");
			}
			this.closeInput = (this.closeOutput = false);
			bool fromFile = false;
			if (this.inputStream == null)
			{
				this.closeInput = true;
				if (this.inputFile.n() > 0)
				{
					fromFile = true;
					try
					{
						this.inputStream = new RCH(this.inputFile.f());
					}
					catch (FileNotFoundException ex)
					{
						throw new RBi(RHH.X, "An I/O exception has occurred: " + RBi.U(ex));
					}
				}
				else
				{
					this.inputStream = new RCj(this.inputData.X());
				}
			}
			else
			{
				this.closeInput = this.closeInputAfterProcessing;
			}
			// The size comes from the file when one was opened, otherwise from the stream. Any
			// failure leaves -1 so progress reports an unknown percentage instead of aborting.
			try
			{
				if (fromFile)
				{
					this.totalBytes = RVi.a(this.inputFile.f());
				}
				else
				{
					this.totalBytes = this.inputStream.tS();
				}
			}
			catch (Exception)
			{
				this.totalBytes = -1L;
			}
			if (this.outputStream == null)
			{
				this.closeOutput = true;
				if (this.outputFile.n() > 0)
				{
					try
					{
						this.outputStream = new RCB(this.outputFile.f());
					}
					catch (FileNotFoundException ex2)
					{
						throw new RBi(RHH.O, "An I/O exception has occurred: " + RBi.U(ex2));
					}
					return;
				}
				this.outputStream = new RCQ();
				return;
			}
			else
			{
				this.closeOutput = this.closeOutputAfterProcessing;
			}
		}

		/// <summary>
		/// Clears each stream reference after closing it so the next OpenStreams reopens from the
		/// configured sources. An IOException becomes error 304.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (this.closeInput && this.inputStream != null)
				{
					this.inputStream.tG();
					this.inputStream = null;
				}
				if (this.closeOutput && this.outputStream != null)
				{
					if (this.outputStream is RCQ)
					{
						this.outputData.h(((RCQ)this.outputStream).X());
					}
					this.outputStream.tG();
					this.outputStream = null;
				}
			}
			catch (IOException)
			{
				throw new RBi(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Runs the steps in a fixed order. The FIPS checks and per-algorithm tweaks come first.
		/// Any replacement of inn follows, then mode, padding and sizes, which must come after the
		/// replacement to land on the final object. Then come key and IV derivation, the GCM reuse
		/// check, key and IV loading, AEAD data, and finally the transform.
		/// </summary>
		private void InitializeCipher(bool encrypt)
		{
			this.kE();
			this.Jc(encrypt);
			bool isGcm = this.IsGcm();
			bool isAead = this.AeadKind() != 2;
			if (isAead)
			{
				if (isGcm)
				{
					try
					{
						if (!RHH.lak && this.usePlatformAes)
						{
							this.inn = Yx.@if("aes-gcm", 4);
							this.h(256);
						}
						else
						{
							this.inn = Yx.jY("aes-gcm");
						}
					}
					catch (YV)
					{
					}
				}
				else
				{
					try
					{
						this.inn = Yx.jY("chacha20-poly1305");
					}
					catch (YV)
					{
					}
				}
			}
			else
			{
				if (this.algorithm == 0)
				{
					// In FIPS mode, AES with cipherMode 3 or 7 and paddingMode 2 uses isP.
					// Otherwise inn is switched between the Yx.@if variant and the Yx.jY one to
					// follow usePlatformAes.
					if (RHH.lak && (3 == this.cipherMode || 7 == this.cipherMode) && 2 == this.paddingMode)
					{
						this.inn = new isP();
					}
					else
					{
						if (this.usePlatformAes && !(this.inn is isP))
						{
							this.inn = Yx.@if("aes", 4);
						}
						else
						{
							if (!this.usePlatformAes && this.inn is isP)
							{
								this.inn = Yx.jY("aes");
							}
						}
					}
				}
			}
			this.ApplyCipherMode(this.cipherMode);
			this.ApplyPaddingMode(this.paddingMode);
			// Custom sizes are applied only when they differ from the object's default, so an
			// explicit default value is never written back.
			if (this.HasCustomKeySize())
			{
				this.h(this.keySize);
			}
			if (this.HasCustomBlockSize())
			{
				this.ApplyBlockSize(this.blockSize);
			}
			try
			{
				// Example: a 256-bit key gives keyLength 32. A 128-bit block gives ivSize 16 in
				// CBC, but dY returns 12 for GCM.
				int keyLength = this.I() / 8;
				int ivSize = this.dY(this.w());
				if (this.keyPassword.n() > 0)
				{
					byte[] derivedKey = new byte[keyLength];
					byte[] derivedIV = new byte[ivSize];
					this.ValidateKeyPasswordAlgorithm();
					RBx algorithmName = new RBx();
					algorithmName.q(this.keyPasswordAlgorithm.f());
					algorithmName.Jl("-", "");
					algorithmName.Jl("_", "");
					algorithmName.z();
					int iterations = 0;
					// Example: with passwordIterations -1 and algorithm "HMAC-SHA256", the count
					// is 10000; with "MD5" it is 10.
					if (this.passwordIterations == -1)
					{
						iterations = 10;
						if (algorithmName.Ac("HMAC") >= 0)
						{
							iterations = 10000;
						}
					}
					else
					{
						iterations = this.passwordIterations;
					}
					RBx salt = new RBx();
					// A salt is used only when keyPasswordSalt.n() is at least 2 and RVi.g accepts
					// its first two entries. It is then passed through RHZ.g(8, …); otherwise the
					// deriver gets no salt.
					if (this.keyPasswordSalt.n() >= 2 && RVi.g(this.keyPasswordSalt.Az(0)) && RVi.g(this.keyPasswordSalt.Az(1)))
					{
						salt.h(RHz.g(8, this.keyPasswordSalt.X()));
					}
					Ci deriver = new Ci();
					if (salt.n() > 0)
					{
						deriver.g(salt.X());
					}
					deriver.a(algorithmName.f());
					deriver.I(this.keyPassword.f());
					// The derived bytes are cut to keyLength and ivSize and replace any key or IV
					// set earlier.
					deriver.a(iterations, derivedKey, derivedIV);
					this.ino.K(derivedIV, ivSize);
					this.key.K(derivedKey, keyLength);
				}
				// Must run before inp.Aq(ino) below, while inp still holds the previous run's IV
				// and lastGcmKey the previous GCM key. If both match on a GCM encryption, error
				// 129 is thrown.
				if (isGcm && encrypt && this.inp.o(this.ino.X(), this.ino.n()) && this.lastGcmKey.o(this.key.X(), this.key.n()))
				{
					throw new RBi(129, "Cannot reuse IV for AES GCM encryption.");
				}
				if (this.key.n() <= 0)
				{
					throw new RBi(102, "No Key specified.");
				}
				Yx.Y(this.inn, this.key.X());
				this.inp.Aq(this.ino);
				// An IV is required except for algorithm 6 and cipher modes 1 and 9. Decryption
				// without one fails with error 103. For encryption, RVi.B is called with inp and
				// ivSize, and n() later exposes the resulting IV.
				if (this.algorithm != 6 && this.R() != 1 && this.R() != 9 && this.inp.n() <= 0)
				{
					if (!encrypt)
					{
						throw new RBi(103, "IV must be specified.");
					}
					RVi.B(this.inp, ivSize);
				}
				if (this.inp.n() > 0)
				{
					// AEAD objects check the IV through jO.q and refuse a wrong size with error
					// 123. Other ciphers take it through the IV property.
					if (isAead)
					{
						if (!((jO)this.inn).q(this.inp.X()))
						{
							throw new RBi(123, "Specified IV is not a valid size for this algorithm.");
						}
					}
					else
					{
						this.inn.IV = this.inp.X();
					}
				}
				this.ApplyFeedbackSize();
				if (isAead)
				{
					// A hex AAD value, when present, must pass RVi.K (otherwise error 127) and
					// replaces the AAD bytes before they are handed to the object.
					if (this.additionalAuthDataHex.n() > 0)
					{
						if (!RVi.K(this.additionalAuthDataHex.f()))
						{
							throw new RBi(127, "AdditionalAuthData must be hex encoded.");
						}
						this.additionalAuthData.w();
						RVi.T(this.additionalAuthDataHex.f(), this.additionalAuthData);
					}
					((jO)this.inn).o(this.additionalAuthData.X());
					if (encrypt)
					{
						if (isGcm)
						{
							this.lastGcmKey.q(this.key.f());
						}
					}
					else
					{
						// On decryption, an explicit tag is handed over here. Without one, error
						// 126 is raised unless the tag is expected at the end of the data
						// (includeAuthTag) or authTagLength is 0 or less.
						if (this.authTag.n() > 0)
						{
							try
							{
								((jO)this.inn).B(this.authTag.X());
							}
							catch (YV ex)
							{
								throw new RBi(125, RBi.U(ex));
							}
						}
						else
						{
							if (!this.includeAuthTag && this.authTagLength > 0)
							{
								throw new RBi(126, "AuthTag must be specified.");
							}
						}
					}
					if (this.authTagLength >= 0)
					{
						try
						{
							((jO)this.inn).p(this.authTagLength);
						}
						catch (YV ex2)
						{
							throw new RBi(125, RBi.U(ex2));
						}
					}
				}
				if (!isAead)
				{
					// For algorithm 11 without AEAD, the initial counter is set on the jz object
					// before the transform is created.
					if (this.algorithm == 11)
					{
						((jz)this.inn).X(this.nq());
					}
					if (encrypt)
					{
						this.transform = this.inn.CreateEncryptor();
					}
					else
					{
						this.transform = this.inn.CreateDecryptor();
					}
					// XTS transforms come as either isO or jw. Both receive the data-unit length
					// and the starting tweak.
					if (this.IsXts())
					{
						if (this.transform is isO)
						{
							isO xtsTransform = (isO)this.transform;
							xtsTransform.a(this.xtsDataUnitLength);
							xtsTransform.p(this.xtsInitialTweak);
						}
						else
						{
							jw xtsTransform2 = (jw)this.transform;
							xtsTransform2.R(this.xtsDataUnitLength);
							xtsTransform2.s(this.xtsInitialTweak);
						}
					}
				}
				else
				{
					if (this.chaChaAead)
					{
						((jC)this.inn).v(this.nq());
					}
					if (encrypt)
					{
						this.transform = ((jO)this.inn).CreateEncryptor();
					}
					else
					{
						this.transform = ((jO)this.inn).CreateDecryptor();
					}
				}
			}
			catch (YV ex3)
			{
				// Any YV during setup is wrapped in RBi.
				throw new RBi(ex3);
			}
		}

		/// <summary>
		/// State handling comes first. A direction change from state 2 or 3, or encrypting while
		/// state is 1, forces reinitialization. The incoming length may be shorter than
		/// data.Length, which lets ProcessStreams pass a partly filled buffer.
		/// </summary>
		private byte[] Process(bool encrypt, byte[] data, int length, bool final)
		{
			int blockLength;
			int ivSize;
			int consumed = 0;
			int count = 0;
			int tagLength = this.authTagLength / 8;
			int written = 0;
			bool isGcm = this.IsGcm();
			bool isStream = this.IsStreamCipher();
			bool isAead = this.AeadKind() != 2;
			this.outputBuffer.a();
			if (this.state == 2 || this.state == 3)
			{
				if (this.state != (encrypt ? 2 : 3))
				{
					this.state = 0;
				}
			}
			if (encrypt && this.state == 1)
			{
				this.state = 0;
			}
			// XTS processes in data units, so its granularity is xtsDataUnitLength rather than the
			// cipher block.
			blockLength = this.w() / 8;
			if (this.R() == 9)
			{
				blockLength = this.xtsDataUnitLength;
			}
			ivSize = this.dY(this.w());
			if (this.state == 0 || this.state == 1)
			{
				// With includeIV on decryption, the first ivSize bytes are the IV. They may arrive
				// over several calls: while fewer than ivSize bytes have arrived, state stays 1
				// and RHH.kzw is returned. Once complete, the rest of the chunk is moved into a
				// new array.
				if (this.includeIV && !encrypt)
				{
					if (this.state == 0)
					{
						this.ino.w();
						this.state = 1;
					}
					consumed = 0;
					while (this.ino.n() < ivSize && consumed < length)
					{
						this.ino.Y(data[consumed++]);
					}
					if (this.ino.n() < ivSize)
					{
						return RHH.kzw;
					}
					length -= consumed;
					byte[] rest = new byte[length];
					RBR.B(data, consumed, rest, 0, length);
					data = rest;
				}
				this.InitializeCipher(encrypt);
				this.inputBuffer.a();
				// On encryption with includeIV, the IV is written ahead of the ciphertext in this
				// call's output.
				if (this.includeIV & encrypt)
				{
					this.outputBuffer.q(this.inp.X(), this.inp.n());
				}
				this.state = (encrypt ? 2 : 3);
			}
			this.inputBuffer.U(data, length);
			// Holds back the last block, and the tag when it trails the data, for
			// TransformFinalBlock. Example: GCM decryption, 16-byte tag and block, 100 bytes
			// buffered: ((100−16)/16−1)·16 = 64 processed, 36 kept. Plain block cipher, 40 bytes:
			// (40/16−1)·16 = 16 processed, 24 kept. Stream ciphers, and mode 8 with padding 2,
			// pass everything.
			if (isGcm && !encrypt && this.includeAuthTag)
			{
				count = ((this.inputBuffer.w() - tagLength) / blockLength - 1) * blockLength;
			}
			else
			{
				if (isAead && !encrypt && this.includeAuthTag)
				{
					count = ((this.inputBuffer.w() - this.authTagLength / 8) / blockLength - 1) * blockLength;
				}
				else
				{
					if (isStream || (8 == this.R() && 2 == this.J()))
					{
						count = this.inputBuffer.w();
					}
					else
					{
						count = (this.inputBuffer.w() / blockLength - 1) * blockLength;
					}
				}
			}
			// With less than two blocks buffered, count is 0 or negative and nothing is
			// transformed this call.
			if (count > 0)
			{
				try
				{
					byte[] block = new byte[count];
					written = this.transform.TransformBlock(this.inputBuffer.h(), 0, count, block, 0);
					this.outputBuffer.U(block, written);
				}
				catch (Exception ex)
				{
					throw new RBi(105, RBi.U(ex));
				}
				this.inputBuffer.bT(count);
			}
			if (final)
			{
				count = this.inputBuffer.w();
				// With the tag appended to the data, a buffer shorter than tagLength means no tag,
				// giving error 128. Otherwise the buffer is passed to Ql as inputBuffer.bv(count)
				// before the final block.
				if (isAead && !encrypt && this.includeAuthTag)
				{
					if (count < tagLength)
					{
						throw new RBi(128, "No AuthTag found!");
					}
					count -= tagLength;
					((Bm)this.transform).Ql(this.inputBuffer.bv(count));
				}
				try
				{
					byte[] lastBlock = this.transform.TransformFinalBlock(this.inputBuffer.h(), 0, count);
					this.outputBuffer.U(lastBlock, lastBlock.Length);
				}
				catch (Exception ex2)
				{
					// Error code 2001 from the final transform is reported as error 128 "Invalid
					// cipher text"; other codes pass through with their message.
					int code = RBi.T(ex2);
					if (code == 2001)
					{
						throw new RBi(128, "Invalid cipher text.");
					}
					throw new RBi(code, RBi.U(ex2));
				}
				// After the final block the next call starts a fresh initialization, which also
				// brings the GCM IV reuse check into play.
				this.ResetState();
				// On AEAD encryption the tag from the transform replaces authTag and, with
				// includeAuthTag, is appended to the output.
				if (isAead && encrypt)
				{
					this.authTag.w();
					this.authTagHex.w();
					byte[] tag = ((Bm)this.transform).Ci();
					if (this.includeAuthTag)
					{
						this.outputBuffer.g(tag);
					}
					this.authTag.K(tag, tag.Length);
				}
			}
			return this.outputBuffer.h();
		}

		/// <summary>
		/// Reads chunks of RHH.W bytes. For hex, encryption writes the hex form of each chunk's
		/// ciphertext, and decryption converts each hex chunk through RVi.J before decrypting.
		/// Every read count goes to ds, which ignores the final 0. The streams are closed in
		/// finally even on failure.
		/// </summary>
		private void ProcessStreams(bool encrypt)
		{
			byte[] buffer = new byte[RHH.W];
			int read = 0;
			RBx hex = new RBx();
			this.OpenStreams();
			try
			{
				while (true)
				{
					read = this.inputStream.kP(buffer);
					if (read > 0)
					{
						if (this.useHex)
						{
							hex.w();
							if (encrypt)
							{
								byte[] encrypted = this.Process(encrypt, buffer, read, false);
								RVi.T(encrypted, encrypted.Length, hex);
								this.outputStream.EN(hex.X(), 0, hex.n());
							}
							else
							{
								RVi.J(buffer, 0, read, hex);
								this.outputStream.PC(this.Process(encrypt, hex.X(), hex.n(), false));
							}
						}
						else
						{
							this.outputStream.PC(this.Process(encrypt, buffer, read, false));
						}
					}
					this.ds(read);
					if (read <= 0)
					{
						break;
					}
				}
				// Decryption ending in any state other than 3 means the transform was never built,
				// for example with empty input. For every algorithm except 6, error 112 is then
				// raised instead of attempting a final block.
				if (read <= 0 && !encrypt && this.state != 3 && this.algorithm != 6)
				{
					throw new RBi(112, "Input cannot be empty.");
				}
				// The final call with empty data flushes held-back bytes and, for AEAD encryption,
				// appends or records the tag.
				buffer = this.Process(encrypt, RHH.kzw, 0, true);
				if (this.useHex && encrypt)
				{
					hex.w();
					RVi.T(buffer, buffer.Length, hex);
				}
				else
				{
					hex.h(buffer);
				}
				this.outputStream.EN(hex.X(), 0, hex.n());
			}
			catch (IOException ex)
			{
				throw new RBi(104, "An I/O exception has occurred: " + RBi.U(ex));
			}
			finally
			{
				this.CloseStreams();
			}
		}

		private void ResetState()
		{
			this.state = 0;
		}

		/// <summary>
		/// Values 0–4 map to framework padding modes. Any other value passes (PaddingMode)(-1) to
		/// Yx.w.
		/// </summary>
		private void ApplyPaddingMode(int value)
		{
			this.ResetState();
			PaddingMode mode = (PaddingMode)(-1);
			if (value == 0)
			{
				mode = PaddingMode.PKCS7;
			}
			else
			{
				if (value == 1)
				{
					mode = PaddingMode.Zeros;
				}
				else
				{
					if (value == 2)
					{
						mode = PaddingMode.None;
					}
					else
					{
						if (value == 3)
						{
							mode = PaddingMode.ANSIX923;
						}
						else
						{
							if (value == 4)
							{
								mode = PaddingMode.ISO10126;
							}
						}
					}
				}
			}
			Yx.w(this.inn, mode);
		}

		/// <summary>
		/// Modes 2 and 5 both map to OFB, and 3 and 7 both to CFB. They differ only in feedback
		/// size: ApplyFeedbackSize uses 8 bits for 5 and 7 and the block size for 2 and 3. Mode 6
		/// sets nothing here because the GCM object is selected in InitializeCipher. Unknown values
		/// raise error 101.
		/// </summary>
		private void ApplyCipherMode(int value)
		{
			this.ResetState();
			System.Security.Cryptography.CipherMode mode;
			switch (value)
			{
			case 0:
				mode = System.Security.Cryptography.CipherMode.CBC;
				break;
			case 1:
				mode = System.Security.Cryptography.CipherMode.ECB;
				break;
			case 2:
			case 5:
				mode = System.Security.Cryptography.CipherMode.OFB;
				break;
			case 3:
			case 7:
				mode = System.Security.Cryptography.CipherMode.CFB;
				break;
			case 4:
				mode = System.Security.Cryptography.CipherMode.CTS;
				break;
			case 6:
				return;
			case 8:
				mode = (System.Security.Cryptography.CipherMode)6;
				break;
			case 9:
				mode = (System.Security.Cryptography.CipherMode)7;
				break;
			default:
				throw new RBi(101, "Invalid CipherMode.");
			}
			Yx.X(this.inn, mode);
		}

		/// <summary>
		/// Runs before any derivation, so an unaccepted KeyPasswordAlgorithm fails with error 101
		/// before a key is derived.
		/// </summary>
		private void ValidateKeyPasswordAlgorithm()
		{
			RBx name = new RBx();
			name.q(this.keyPasswordAlgorithm.f());
			name.ir();
			if (name.Ac("hmac") == 0)
			{
				if (name.Ac("ripemd160") >= 0 || name.Ac("sha1") >= 0 || name.Ac("md5") >= 0 || name.Ac("sha224") >= 0 || name.Ac("sha256") >= 0 || name.Ac("sha384") >= 0 || name.Ac("sha512") >= 0)
				{
					return;
				}
			}
			if (name.v("sha1") || name.v("md5") || name.v("md2"))
			{
				return;
			}
			throw new RBi(101, "Invalid KeyPasswordAlgorithm.");
		}

		/// <summary>
		/// Examples: GCM gives 12 regardless of size. Algorithm 11 gives ivLength (default 12).
		/// Algorithm 12 gives 8 for variant 0 and 24 for variant 1, and falls back to size/8 for
		/// other variants. A 64-bit block gives 8.
		/// </summary>
		internal int dY(int size)
		{
			if (this.IsGcm())
			{
				return 12;
			}
			if (this.algorithm == 11)
			{
				return this.ivLength;
			}
			if (this.algorithm == 12)
			{
				if (this.salsa20Algorithm == 0)
				{
					return 8;
				}
				if (this.salsa20Algorithm == 1)
				{
					return 24;
				}
			}
			return size / 8;
		}

		private bool IsGcm()
		{
			return this.cipherMode == 6 && this.algorithm == 0;
		}

		private bool IsXts()
		{
			return this.cipherMode == 9 && this.algorithm == 0;
		}

		/// <summary>
		/// Returns 0 for GCM, 1 for ChaCha20 with chaChaAead, and 2 otherwise. Callers treat
		/// anything but 2 as AEAD.
		/// </summary>
		private int AeadKind()
		{
			if (this.IsGcm())
			{
				return 0;
			}
			if (this.algorithm == 11 && this.chaChaAead)
			{
				return 1;
			}
			return 2;
		}

		/// <summary>
		/// These algorithms transform every buffered byte at once, and QZ hides BlockSize for them.
		/// </summary>
		private bool IsStreamCipher()
		{
			return this.algorithm == 6 || this.algorithm == 11 || this.algorithm == 12;
		}

		private bool HasCustomBlockSize()
		{
			return this.blockSize > 0 && this.blockSize != this.DefaultBlockSize();
		}

		private bool HasCustomKeySize()
		{
			return this.keySize > 0 && this.keySize != this.B();
		}

		private int DefaultBlockSize()
		{
			return Yx.a(this.inn);
		}

		/// <summary>
		/// Changing the block size also resizes both IV buffers through Gf to dY(size) and sets the
		/// feedback size to the new block size. A YV becomes error 107.
		/// </summary>
		private void ApplyBlockSize(int size)
		{
			try
			{
				this.inn.BlockSize = size;
			}
			catch (YV)
			{
				throw new RBi(107, "Block size is not valid for this algorithm.");
			}
			int ivSize = this.dY(size);
			this.ino.Gf(ivSize);
			this.inp.Gf(ivSize);
			this.v(size);
		}

		/// <summary>
		/// Runs after the IV is loaded. Example: mode 5 or 7 gives 8-bit feedback; mode 2 or 3 with
		/// a 128-bit block gives 128-bit feedback; other modes leave it unchanged.
		/// </summary>
		private void ApplyFeedbackSize()
		{
			if (this.cipherMode == 5 || this.cipherMode == 7)
			{
				this.v(8);
				return;
			}
			if (this.cipherMode == 2 || this.cipherMode == 3)
			{
				this.v(this.w());
			}
		}

		/// <summary>
		/// Only when RHH.lak is set: anything but algorithm 0 is refused, cipher modes 4 and 2 are
		/// refused, and a key password must use one of the five listed algorithms, otherwise error
		/// 501 with the list.
		/// </summary>
		internal void kE()
		{
			if (RHH.lak)
			{
				if (this.algorithm != 0)
				{
					throw new RBi(501, "This algorithm is not FIPS compliant.");
				}
				if (this.cipherMode == 4 || this.cipherMode == 2)
				{
					throw new RBi(501, "CTS and OFB are not supported in FIPS compliant mode.");
				}
				if (this.keyPassword.n() > 0 && !this.keyPasswordAlgorithm.M("HMAC-SHA1") && !this.keyPasswordAlgorithm.M("HMAC-SHA256") && !this.keyPasswordAlgorithm.M("HMAC-SHA384") && !this.keyPasswordAlgorithm.M("HMAC-SHA512") && !this.keyPasswordAlgorithm.M("SHA1"))
				{
					RBx message = new RBx();
					message.T("The KeyPasswordAlgorithm %s is not supported in FIPS compliant mode. The supported KeyPasswordAlgorithm values are: ", new object[]
					{
						this.keyPasswordAlgorithm.f()
					});
					message.f("SHA1, ");
					message.f("HMAC-SHA1, HMAC-SHA256, HMAC-SHA384, and HMAC-SHA512.");
					throw new RBi(501, message.f());
				}
			}
		}

		/// <summary>
		/// Example: 750 of 1000 bytes processed gives 75. The value is capped at 100 and stays -1
		/// when the total is unknown. Counts of 0 or less, such as the end-of-stream read, are
		/// ignored.
		/// </summary>
		public virtual void ds(long count)
		{
			if (count <= 0L)
			{
				return;
			}
			this.processedBytes += count;
			int percent = -1;
			if (this.totalBytes > 0L)
			{
				percent = (int)(this.processedBytes * 100L / this.totalBytes);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			this.p(this.processedBytes, percent);
		}

		/// <summary>
		/// Messages are dropped when no RVe listener was given.
		/// </summary>
		public override void FG(int code, string message)
		{
			if (this.listener != null)
			{
				this.listener.t(code, message);
			}
		}

		public virtual void p(long bytes, int percent)
		{
			if (this.listener != null)
			{
				this.listener.W(bytes, percent);
			}
		}
	}
}
