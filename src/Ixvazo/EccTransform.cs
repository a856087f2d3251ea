/*
 * Elliptic-curve provider that signs and verifies hashes or whole messages, derives ECDH shared
 * secrets and runs ECIES encryption through one EccKeyAdapter, which holds the current curve and
 * key. Settings arrive through setters or through named properties in ApplyConfigProperty. The key
 * material sits in three EcKeyPair fields, or in certificates, and LoadKey or LoadVerificationKey
 * copies it into the adapter at the start of each operation. Input comes from a caller stream, a
 * file or a byte buffer, opened by OpenStreams; output goes to a caller stream, a file or
 * memoryOutput, and CloseStreams closes only what the closing flags allow. Progress and codes go
 * to an optional listener.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class EccTransform : SecurityProvider
	{
		/// <summary>
		/// Curve identifiers passed to the adapter; GetCurveId and GetCurveName also use 10 for
		/// secp256k1, which has no constant here.
		/// </summary>
		public const int	P256Id = 0,
							P384Id = 1,
							P521Id = 2,
							Ed25519Id = 3,
							Ed448Id = 4,
							X25519Id = 5,
							X448Id = 6,
							Secp160k1Id = 7,
							Secp192k1Id = 8,
							Secp224k1Id = 9;

		/// <summary>
		/// GetCurveId and GetKdfIndex compare these names case-insensitively; GetCurveName reports
		/// the 25519 and 448 curves by their curve25519 and curve448 names.
		/// </summary>
		public const string	Kdf1Name =				"KDF1",
							Kdf2Name =				"KDF2",
							P256CurveName =			"secp256r1",
							P384CurveName =			"secp384r1",
							P521CurveName =			"secp521r1",
							Secp256k1CurveName =	"secp256k1",
							Secp224k1CurveName =	"secp224k1",
							Secp192k1CurveName =	"secp192k1",
							Secp160k1CurveName =	"secp160k1",
							Ed25519CurveName =		"ed25519",
							Ed448CurveName =		"ed448",
							X25519CurveName =		"x25519",
							X448CurveName =			"x448",
							Curve25519Name =		"curve25519",
							Curve448Name =			"curve448";

		/// <summary>
		/// The adapter carries the curve and key between calls; it is replaced when the FIPS
		/// setting changes, which drops any key loaded into it.
		/// </summary>
		private EccKeyAdapter	adapter;

		/// <summary>
		/// hashAlgorithmId is an index for GetHashAlgorithmName; derivationMode 2 selects one-shot
		/// ECIES in ProcessEcies; operationMode 12 and 13 choose the secret inputs in
		/// ComputeKeyEncryption.
		/// </summary>
		private int			hashAlgorithmId, operationMode, derivationMode, kdfCounterSize, pointFormat, encryptionKeySize, hmacKeySize, signatureFormat;

		/// <summary>
		/// closeInput and closeOutput are decided afresh by each OpenStreams; the two
		/// AfterProcessing flags only matter for streams the caller supplied.
		/// </summary>
		private bool		outputEncoded, overwrite, closeOutputAfterProcessing, closeInput, closeOutput, oldKeyDerivation, closeInputAfterProcessing;

		private INumberReader	listener;

		private ByteStream2	inputStream, outputStream;

		/// <summary>
		/// totalBytes is -1 when the input length could not be found, which suppresses the
		/// percentage in AdvanceProgress.
		/// </summary>
		private long		totalBytes, processedBytes;

		private CertificateManager2	keyCertificate, signerCertificate;

		/// <summary>
		/// key is this side's key and may hold a private part; signerKey is used for verification
		/// and recipientKey is the peer's public key.
		/// </summary>
		private EcKeyPair	key = new EcKeyPair(), signerKey = new EcKeyPair(), recipientKey = new EcKeyPair();

		/// <summary>
		/// When outputEncoded is set, several of these buffers hold the encoded text form instead
		/// of raw bytes.
		/// </summary>
		private TextBuffer	signatureValue = new TextBuffer(), hashValue = new TextBuffer(), outputData = new TextBuffer(), derivedSecret = new TextBuffer(),
							kdfName = new TextBuffer(), memoryOutput = new TextBuffer(), outputFile = new TextBuffer(), inputFile = new TextBuffer(), inputData = new TextBuffer(), prependSecret = new TextBuffer(),
							appendSecret = new TextBuffer(), hmacKey = new TextBuffer(), tlsLabel = new TextBuffer(), tlsSeed = new TextBuffer(), keyBlob = new TextBuffer(),
							concatAlgorithmId = new TextBuffer(), concatPartyUInfo = new TextBuffer(), concatPartyVInfo = new TextBuffer(), concatSuppPubInfo = new TextBuffer(), concatSuppPrivInfo = new TextBuffer(),
							concatHashAlgorithm = new TextBuffer(), kdfOptionalInfo = new TextBuffer(), hmacOptionalInfo = new TextBuffer();

		/// <summary>
		/// The listener is kept only when callback implements INumberReader; otherwise progress and
		/// codes are dropped.
		/// </summary>
		public EccTransform(object callback, object owner) : base(owner)
		{
			if (callback is INumberReader)
			{
				listener = (INumberReader)callback;
			}

			// ResetAll does not touch these secret and concatenation buffers, so only the
			// constructor clears them.
			appendSecret.Clear();
			prependSecret.Clear();
			hmacKey.Clear();
			tlsSeed.Clear();
			tlsLabel.Clear();
			concatAlgorithmId.Clear();
			concatPartyUInfo.Clear();
			concatPartyVInfo.Clear();
			concatSuppPubInfo.Clear();
			concatSuppPrivInfo.Clear();
			concatHashAlgorithm.Clear();

			signatureFormat = 0;
			encryptionKeySize = 256;
			hmacKeySize = 0;
			closeInputAfterProcessing = true;
			closeOutputAfterProcessing = true;
			oldKeyDerivation = false;

			adapter = new EccKeyAdapter(XmlSignatureHelper.LoadAsymmetricKey("ecdsa"));

			// Passes true to SetFlagBit and false to the adapter, before ResetAll sets the
			// remaining per-operation defaults.
			ApplyInternalSecurityApi(false);
			ResetAll();
		}

		public byte[] GetHashValue()
		{
			return hashValue.GetBytes();
		}

		/// <summary>
		/// Clearing every input source makes PrepareHash sign or verify this hash as given, instead
		/// of hashing input.
		/// </summary>
		public void SetHashValue(byte[] value)
		{
			inputStream = null;
			inputData.Clear();
			inputFile.Clear();
			hashValue.SetBytes(value);
		}

		public byte[] GetSignatureValue()
		{
			return signatureValue.GetBytes();
		}

		public void SetSignatureValue(byte[] value)
		{
			signatureValue.SetBytes(value);
		}

		public byte[] GetOutputData()
		{
			return outputData.GetBytes();
		}

		public void SetOutputData(byte[] value)
		{
			outputData.SetBytes(value);
		}

		public int GetHashAlgorithmId()
		{
			return hashAlgorithmId;
		}

		public void SetHashAlgorithmId(int value)
		{
			hashAlgorithmId = value;
		}

		public int GetDerivationMode()
		{
			return derivationMode;
		}

		public void SetDerivationMode(int value)
		{
			derivationMode = value;
		}

		public string GetKdfName()
		{
			return kdfName.GetText();
		}

		/// <summary>
		/// Stores the argument as the KDF name; GetKdfIndex later accepts only KDF1 or KDF2.
		/// </summary>
		public void ParseInt(string value)
		{
			kdfName.SetText(value);
		}

		public int GetPointFormat()
		{
			return pointFormat;
		}

		/// <summary>
		/// Stores the point format that ProcessEcies passes to the adapter.
		/// </summary>
		public void IntToString(int value)
		{
			pointFormat = value;
		}

		public int GetKdfCounterSize()
		{
			return kdfCounterSize;
		}

		public void SetKdfCounterSize(int value)
		{
			kdfCounterSize = value;
		}

		/// <summary>
		/// Returns the input data bytes.
		/// </summary>
		public byte[] IsReady()
		{
			return inputData.GetBytes();
		}

		/// <summary>
		/// Clearing hashValue makes the next signature hash these bytes; the input setters and
		/// SetHashValue exclude each other in this way.
		/// </summary>
		public void SetInputData(byte[] value)
		{
			hashValue.Clear();
			inputData.SetBytes(value);
		}

		public byte[] GetMemoryOutput()
		{
			return memoryOutput.GetBytes();
		}

		public string GetInputFilePath()
		{
			return inputFile.GetText();
		}

		public void SetInputFilePath(string value)
		{
			hashValue.Clear();
			inputFile.SetText(value);
		}

		/// <summary>
		/// Returns the output file path.
		/// </summary>
		public string GetCharsetModeValue()
		{
			return outputFile.GetText();
		}

		public void SetOutputFilePath(string value)
		{
			outputFile.SetText(value);
		}

		/// <summary>
		/// Returns the overwrite flag that OpenStreams checks.
		/// </summary>
		public bool GetSyncLock()
		{
			return overwrite;
		}

		public void SetOverwriteAllowed(bool value)
		{
			overwrite = value;
		}

		public void SetDerivedSecret(byte[] value)
		{
			derivedSecret.SetBytes(value);
		}

		public byte[] GetDerivedSecret()
		{
			return derivedSecret.GetBytes();
		}

		/// <summary>
		/// The argument is a curve identifier, not a bit count.
		/// </summary>
		public void ApplyKeySize(int value)
		{
			adapter.SetKeySize(value);
		}

		public int GetKeySize()
		{
			return adapter.GetKeySize();
		}

		public bool IsOutputEncoded()
		{
			return outputEncoded;
		}

		public void SetOutputEncoded(bool value)
		{
			outputEncoded = value;
		}

		public void SetOperationMode(int value)
		{
			operationMode = value;
		}

		public int GetOperationMode()
		{
			return operationMode;
		}

		/// <summary>
		/// Uses the DecodeText rule: the text is decoded with DecodeHex only when its first two
		/// characters pass IsAlphanumeric.
		/// </summary>
		public void SetHmacKey(string value)
		{
			DecodeText(value, hmacKey);
		}

		/// <summary>
		/// Encodes into a fresh buffer, so the stored key bytes stay raw.
		/// </summary>
		public string GetHmacKey()
		{
			TextBuffer encoded = new TextBuffer();

			XmlSignatureHelper.EncodeHashBytes(hmacKey.GetBytes(), hmacKey.GetLength(), encoded);
			
			return encoded.GetText();
		}

		/// <summary>
		/// The blob is decoded and imported only when its first two characters pass IsAlphanumeric;
		/// otherwise the adapter keeps its current key, and that key is what gets exported below.
		/// One import fills all three key holders: key only when a private scalar is present,
		/// signerKey and recipientKey always with the public part.
		/// </summary>
		public void ImportKeyBlob(string value)
		{
			TextBuffer blob = new TextBuffer();
			blob.SetText(value);
			if (blob.GetLength() >= 2 && XmlSignatureHelper.IsAlphanumeric(blob.GetCharAt(0)) && XmlSignatureHelper.IsAlphanumeric(blob.GetCharAt(1)))
			{
				blob.Clear();
				XmlSignatureHelper.DecodeHex(value, blob);

				adapter.ResetKey();
				adapter.ImportKey(blob.GetBytes());
			}

			try
			{
				CertificateKey parameters = adapter.ExportParameters(true);

				if (parameters.privateScalar != null && parameters.privateScalar.Length > 0)
				{
					key.LoadKeyParams(parameters, true);
				}

				signerKey.LoadKeyParams(parameters, false);
				recipientKey.LoadKeyParams(parameters, false);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// The raw blob is encoded in place inside keyBlob before its text is returned;
		/// keyAgreement is true only for the CNGECDHKey property.
		/// </summary>
		public string ExportKeyBlob(bool privateKey, bool keyAgreement)
		{
			keyBlob.SetBytes(adapter.ExportKeyBlob(privateKey, keyAgreement));
			XmlSignatureHelper.EncodeHashBytes(keyBlob.GetBytes(), keyBlob.GetLength(), keyBlob);
			return keyBlob.GetText();
		}

		public void SetTlsSeed(string value)
		{
			DecodeText(value, tlsSeed);
		}

		/// <summary>
		/// Converts the field size in bytes to bits, so a field of 32 bytes gives 256; P-521
		/// returns 521 directly, because 521 is not a multiple of 8.
		/// </summary>
		public int GetKeySizeBits()
		{
			int bytes = CertificateKey.GetFieldSize(GetKeySize());
			if (GetKeySize() == P521Id)
			{
				return 521;
			}

			return bytes * 8;
		}

		public void SetConcatAlgorithmId(byte[] value)
		{
			concatAlgorithmId.SetBytes(value);
		}

		public void SetConcatAlgorithmIdText(string value)
		{
			DecodeText(value, concatAlgorithmId);
		}

		public byte[] GetConcatAlgorithmId()
		{
			return concatAlgorithmId.GetBytes();
		}

		public void SetConcatPartyUInfo(byte[] value)
		{
			concatPartyUInfo.SetBytes(value);
		}

		public void SetConcatPartyUInfoText(string value)
		{
			DecodeText(value, concatPartyUInfo);
		}

		public byte[] GetConcatPartyUInfo()
		{
			return concatPartyUInfo.GetBytes();
		}

		public void SetConcatPartyVInfo(byte[] value)
		{
			concatPartyVInfo.SetBytes(value);
		}

		public void SetConcatPartyVInfoText(string value)
		{
			DecodeText(value, concatPartyVInfo);
		}

		public byte[] GetConcatPartyVInfo()
		{
			return concatPartyVInfo.GetBytes();
		}

		public void SetConcatSuppPubInfo(byte[] value)
		{
			concatSuppPubInfo.SetBytes(value);
		}

		public void SetConcatSuppPubInfoText(string value)
		{
			DecodeText(value, concatSuppPubInfo);
		}

		public byte[] GetConcatSuppPubInfo()
		{
			return concatSuppPubInfo.GetBytes();
		}

		public void SetConcatSuppPrivInfo(byte[] value)
		{
			concatSuppPrivInfo.SetBytes(value);
		}

		public void SetConcatSuppPrivInfoText(string value)
		{
			DecodeText(value, concatSuppPrivInfo);
		}

		public byte[] GetConcatSuppPrivInfo()
		{
			return concatSuppPrivInfo.GetBytes();
		}

		public void SetKdfOptionalInfoText(string value)
		{
			DecodeText(value, kdfOptionalInfo);
		}

		public void SetHmacOptionalInfoText(string value)
		{
			DecodeText(value, hmacOptionalInfo);
		}

		/// <summary>
		/// The decoded context is handed to the adapter and not kept here.
		/// </summary>
		public void SetEdDsaContext(string value)
		{
			TextBuffer context = new TextBuffer();
			DecodeText(value, context);
			adapter.SetEdDsaContext(context.GetBytes());
		}

		/// <summary>
		/// Stored in the adapter's pure-EdDSA flag; IsPrehashed reads it back, and IsPureEdDsa
		/// treats Ed25519 and Ed448 as pure only while it is false.
		/// </summary>
		public void SetPrehashed(bool value)
		{
			adapter.SetPrehashed(value);
		}

		public bool IsPrehashed()
		{
			return adapter.HasKeyData();
		}

		public EcKeyPair GetKeyParams()
		{
			return key;
		}

		/// <summary>
		/// The caller's instance is stored, not copied, so a later ResetAll resets the caller's
		/// object as well.
		/// </summary>
		public void SetKeyParams(EcKeyPair value)
		{
			key = value;
		}

		public EcKeyPair GetSignerKeyParams()
		{
			return signerKey;
		}

		public void SetSignerKeyParams(EcKeyPair value)
		{
			signerKey = value;
		}

		public EcKeyPair GetRecipientKeyParams()
		{
			return recipientKey;
		}

		public void SetRecipientKeyParams(EcKeyPair value)
		{
			recipientKey = value;
		}

		/// <summary>
		/// The base flag bit always gets the opposite of the adapter's mode.
		/// </summary>
		public void ApplyInternalSecurityApi(bool value)
		{
			SetFlagBit(!value);
			adapter.SetInternalSecurityApi(value);
		}

		public bool UsesInternalSecurityApi()
		{
			return adapter.UsesInternalSecurityApi();
		}

		public void SetStrictKeyValidation(bool value)
		{
			adapter.SetStrictKeyValidation(value);
		}

		public bool IsStrictKeyValidation()
		{
			return adapter.IsStrictKeyValidation();
		}

		public bool GetCloseInputAfterProcessing()
		{
			return closeInputAfterProcessing;
		}

		public void SetCloseInputAfterProcessing(bool value)
		{
			closeInputAfterProcessing = value;
		}

		public void SetKeyCertificate(CertificateManager2 value)
		{
			keyCertificate = value;
		}

		public CertificateManager2 GetKeyCertificate()
		{
			return keyCertificate;
		}

		public void SetSignerCertificate(CertificateManager2 value)
		{
			signerCertificate = value;
		}

		public CertificateManager2 GetSignerCertificate()
		{
			return signerCertificate;
		}

		/// <summary>
		/// Each property name is tested in turn. A property without a value reads the setting back
		/// as text; one with a value writes it and returns an empty string; unmatched names go to
		/// the base class. Curve and KeySize are matched only without a value, so they are
		/// read-only here. TLSSeed, the Concat fields, KDFOptionalInfo, HMACOptionalInfo and
		/// EdDSAContext are matched only with a value, so reading them falls through to the base.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (!(property.IsNamed("CloseInputStreamAfterProcessing")))
			{
				if (!(property.IsNamed("CloseOutputStreamAfterProcessing")))
				{
					if (!(property.IsValueless() && property.IsNamed("Curve")))
					{
						if (!(property.IsValueless() && property.IsNamed("KeySize")))
						{
							if (!(property.IsNamed("PrependSecret")))
							{
								if (!(property.IsNamed("AppendSecret")))
								{
									if (!(property.IsNamed("TLSLabel")))
									{
										if (!(property.IsNamed("HMACKey")))
										{
											if (!(property.IsNamed("TLSSeed") && !(property.IsValueless())))
											{
												if (!(property.IsNamed("CNGECDSAKey")))
												{
													if (!(property.IsNamed("CNGECDHKey")))
													{
														if (!(property.IsNamed("UseFIPSCompliantAPI")))
														{
															if (!(property.IsNamed("ConcatAlgorithmId") && !(property.IsValueless())))
															{
																if (!(property.IsNamed("ConcatPartyUInfo") && !(property.IsValueless())))
																{
																	if (!(property.IsNamed("ConcatPartyVInfo") && !(property.IsValueless())))
																	{
																		if (!(property.IsNamed("ConcatSuppPubInfo") && !(property.IsValueless())))
																		{
																			if (!(property.IsNamed("ConcatSuppPrivInfo") && !(property.IsValueless())))
																			{
																				if (!(property.IsNamed("ConcatHashAlgorithm")))
																				{
																					if (!(property.IsNamed("UseInternalSecurityAPI")))
																					{
																						if (!(property.IsNamed("ECDSASignatureFormat")))
																						{
																							if (!(!(property.IsValueless()) && property.IsNamed("KDFOptionalInfo")))
																							{
																								if (!(!(property.IsValueless()) && property.IsNamed("HMACOptionalInfo")))
																								{
																									if (!(property.IsNamed("StrictKeyValidation")))
																									{
																										if (!(property.IsNamed("EncryptionKeySize")))
																										{
																											if (!(property.IsNamed("HMACKeySize")))
																											{
																												if (!(!(property.IsValueless()) && property.IsNamed("EdDSAContext")))
																												{
																													if (!(property.IsNamed("useECIESOldKeyDerivation")))
																													{
																														return base.ApplyConfigProperty(property);
																													}

																													if (property.IsValueless())
																													{
																														return oldKeyDerivation.ToString() ?? System.String.Empty;
																													}

																													oldKeyDerivation = property.GetBooleanValue();
																													return System.String.Empty;
																												}

																												SetEdDsaContext(property.GetRawValue());
																												return System.String.Empty;
																											}

																											if (property.IsValueless())
																											{
																												return hmacKeySize.ToString() ?? System.String.Empty;
																											}

																											hmacKeySize = property.GetIntValue();
																											return System.String.Empty;
																										}

																										if (property.IsValueless())
																										{
																											return encryptionKeySize.ToString() ?? System.String.Empty;
																										}

																										encryptionKeySize = property.GetIntValue();
																										return System.String.Empty;
																									}

																									if (property.IsValueless())
																									{
																										return IsStrictKeyValidation().ToString() ?? System.String.Empty;
																									}

																									SetStrictKeyValidation(property.GetBooleanValue());
																									return System.String.Empty;
																								}

																								SetHmacOptionalInfoText(property.GetRawValue());
																								return System.String.Empty;
																							}

																							SetKdfOptionalInfoText(property.GetRawValue());
																							return System.String.Empty;
																						}

																						if (property.IsValueless())
																						{
																							return signatureFormat.ToString() ?? System.String.Empty;
																						}

																						signatureFormat = property.GetIntValue();
																						return System.String.Empty;
																					}

																					if (property.IsValueless())
																					{
																						// Reading this property returns State from the base
																						// class, not the adapter's mode.
																						return State.ToString() ?? System.String.Empty;
																					}

																					// The value is negated before it is applied, so true
																					// ends with SetFlagBit(true) and the adapter mode
																					// false; the base class then sees the property as
																					// well.
																					ApplyInternalSecurityApi(!(property.GetBooleanValue()));
																					base.ApplyConfigProperty(property);
																					return System.String.Empty;
																				}

																				if (property.IsValueless())
																				{
																					return concatHashAlgorithm.GetText();
																				}

																				concatHashAlgorithm.SetText(property.GetRawValue());
																				return System.String.Empty;
																			}

																			SetConcatSuppPrivInfoText(property.GetRawValue());
																			return System.String.Empty;
																		}

																		SetConcatSuppPubInfoText(property.GetRawValue());
																		return System.String.Empty;
																	}

																	SetConcatPartyVInfoText(property.GetRawValue());
																	return System.String.Empty;
																}

																SetConcatPartyUInfoText(property.GetRawValue());
																return System.String.Empty;
															}

															SetConcatAlgorithmIdText(property.GetRawValue());
															return System.String.Empty;
														}

														if (property.IsValueless())
														{
															return base.ApplyConfigProperty(property);
														}

														// Nothing changes when the requested value equals
														// the current FIPS setting. Otherwise the base
														// applies it, a new adapter is built, and the
														// internal API is enabled when FIPS is now on or
														// State is 0.
														if (SecurityProvider.FipsCompliantEnabled != property.GetBooleanValue())
														{
															base.ApplyConfigProperty(property);
															adapter = new EccKeyAdapter(XmlSignatureHelper.LoadAsymmetricKey("ecdsa"));
															ApplyInternalSecurityApi(SecurityProvider.FipsCompliantEnabled || State == 0);
														}

														return System.String.Empty;
													}

													if (property.IsValueless())
													{
														// CNGECDHKey exports with keyAgreement true, while
														// CNGECDSAKey exports with false; both imports run
														// the same ImportKeyBlob.
														return ExportKeyBlob(false, true) ?? System.String.Empty;
													}

													ImportKeyBlob(property.GetRawValue());
													return System.String.Empty;
												}

												if (property.IsValueless())
												{
													return ExportKeyBlob(false, false) ?? System.String.Empty;
												}

												ImportKeyBlob(property.GetRawValue());
												return System.String.Empty;
											}

											SetTlsSeed(property.GetRawValue());
											return System.String.Empty;
										}

										if (property.IsValueless())
										{
											return GetHmacKey() ?? System.String.Empty;
										}

										SetHmacKey(property.GetRawValue());
										return System.String.Empty;
									}

									if (property.IsValueless())
									{
										return tlsLabel.GetText() ?? System.String.Empty;
									}

									tlsLabel.SetText(property.GetRawValue());
									return System.String.Empty;
								}

								if (property.IsValueless())
								{
									return appendSecret.GetText() ?? System.String.Empty;
								}

								appendSecret.SetText(property.GetRawValue());
								return System.String.Empty;
							}

							if (property.IsValueless())
							{
								return prependSecret.GetText() ?? System.String.Empty;
							}

							prependSecret.SetText(property.GetRawValue());
							return System.String.Empty;
						}

						// Reports bits through GetKeySizeBits, not the curve identifier.
						return GetKeySizeBits().ToString() ?? System.String.Empty;
					}

					return GetCurveName() ?? System.String.Empty;
				}

				if (property.IsValueless())
				{
					return closeOutputAfterProcessing.ToString() ?? System.String.Empty;
				}

				closeOutputAfterProcessing = property.GetBooleanValue();
				return System.String.Empty;
			}

			if (property.IsValueless())
			{
				return closeInputAfterProcessing.ToString() ?? System.String.Empty;
			}

			closeInputAfterProcessing = property.GetBooleanValue();
			return System.String.Empty;
		}

		/// <summary>
		/// An unknown curve name throws code 101 before the adapter is touched.
		/// </summary>
		public void GenerateKeyByName(string value)
		{
			int curve;
			curve = GetCurveId(value);
			GenerateKeyForCurve(curve);
		}

		/// <summary>
		/// The adapter is reset and given the curve, and the parameters it then exports, private
		/// part included, are loaded into key; signerKey and recipientKey are left unchanged.
		/// </summary>
		public void GenerateKeyForCurve(int curve)
		{
			adapter.ResetKey();
			adapter.SetKeySize(curve);

			try
			{
				CertificateKey parameters = adapter.ExportParameters(true);
				key.LoadKeyParams(parameters, true);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
		}

		public void ResetState()
		{
			ResetAll();
		}

		/// <summary>
		/// LoadKey must come first, because IsPureEdDsa reads the curve that LoadKey sets. Pure
		/// EdDSA signs the whole input; every other curve signs a hash, computed from the input or
		/// taken from hashValue.
		/// </summary>
		public void ComputeSignature()
		{
			LoadKey();

			if (IsPureEdDsa())
			{
				SignInputData();
			}
			else
			{
				PrepareHash();
				SignHashValue();
			}
		}

		/// <summary>
		/// Pure EdDSA verification calls LoadVerificationKey a second time inside VerifyInputData.
		/// </summary>
		public bool VerifySignature()
		{
			LoadVerificationKey(false);

			if (IsPureEdDsa())
			{
				return VerifyInputData();
			}

			PrepareHash();
			return VerifyHashValue();
		}

		public void EncryptForRecipient()
		{
			Encrypt();
		}

		public void DecryptWithKey()
		{
			Decrypt();
		}

		/// <summary>
		/// Derives an ECDH shared secret from this side's key and the recipient's public key; FIPS
		/// mode rejects it. The result goes to outputData, not derivedSecret, and is encoded when
		/// outputEncoded is set.
		/// </summary>
		public void ComputeKeyEncryption()
		{
			CheckFipsMode(false);
			CertificateKey parameters = new CertificateKey();
			LoadKey();

			if (recipientKey.IsKeyEmpty())
			{
				throw new PgpException(102, "No recipientKey specified.");
			}

			recipientKey.ExportKeyParams(ref parameters, false);
			byte[] result = null;
			try
			{
				// Mode 13 uses the concatenation KDF fields. Other modes pass their mode number
				// with prepend and append inputs, and mode 12 puts tlsLabel and tlsSeed into those
				// two slots.
				if (operationMode == 13)
				{
					result = adapter.EncryptWithParams(parameters, concatHashAlgorithm.GetText(), concatAlgorithmId.GetBytes(), concatPartyUInfo.GetBytes(), concatPartyVInfo.GetBytes(), concatSuppPubInfo.GetBytes(), concatSuppPrivInfo.GetBytes());
				}
				else
				{
					result = adapter.EncryptWithKeyMode(parameters, operationMode, ((operationMode == 12) ? tlsLabel.GetBytes() : prependSecret.GetBytes()), ((operationMode == 12) ? tlsSeed.GetBytes() : appendSecret.GetBytes()), hmacKey.GetBytes());
				}
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}

			outputData.SetBytes(result);

			if (outputEncoded)
			{
				XmlSignatureHelper.EncodeHashBytes(outputData.GetBytes(), outputData.GetLength(), outputData);
			}
		}

		public void SetInputStream(ByteStream2 value)
		{
			hashValue.Clear();
			inputStream = value;
		}

		public void SetOutputStream(ByteStream2 value)
		{
			outputStream = value;
		}

		/// <summary>
		/// Any failure during conversion becomes code 121, whatever its cause.
		/// </summary>
		public static CertificateKey LoadKeyFromCertificate(CertificateManager2 certificate)
		{
			try
			{
				return (CertificateKey)CertificateEncoding.ToEcParametersObject(certificate);
			}
			catch (System.Exception)
			{
				throw new PgpException(121, "The specified certificate is not suitable for this operation.");
			}
		}

		/// <summary>
		/// Clears the keys and the per-operation buffers and restores defaults: KDF2 with a 2-byte
		/// counter, point format 2, operation mode 1, and hash index 2, which GetHashAlgorithmName
		/// maps to SHA256. Secrets, concatenation fields, key sizes and certificates are kept.
		/// </summary>
		protected internal void ResetAll()
		{
			adapter.ResetKey();
			key.ResetKey();
			signerKey.ResetKey();
			recipientKey.ResetKey();

			hashValue.Clear();
			signatureValue.Clear();
			outputData.Clear();
			inputData.Clear();
			inputFile.Clear();
			outputFile.Clear();
			derivedSecret.Clear();

			SetPrehashed(false);

			// Closes only what the last OpenStreams marked for closing; a caller stream that was
			// left open stays set.
			CloseStreams();

			derivationMode = 0;
			kdfCounterSize = 2;
			kdfName.SetText(Kdf2Name);
			pointFormat = 2;
			operationMode = 1;
			hashAlgorithmId = 2;

			totalBytes = 0L;
			processedBytes = 0L;
			outputEncoded = false;
			overwrite = false;
		}

		/// <summary>
		/// The certificate is used only when key is empty, so a filled key wins over a set
		/// certificate. Without a certificate, key must hold a public part or code 102 is thrown.
		/// The curve comes from the certificate's curveId or from key.GetVersion().
		/// </summary>
		private void LoadKey()
		{
			bool useCertificate;
			useCertificate = keyCertificate != null;

			if (!(useCertificate))
			{
				if (key.IsPublicKeyMissing())
				{
					throw new PgpException(102, "No Key specified.");
				}
			}

			CertificateKey parameters = new CertificateKey();

			if (useCertificate && key.IsKeyEmpty())
			{
				parameters = LoadKeyFromCertificate(keyCertificate);
				ApplyKeySize(parameters.curveId);
			}
			else
			{
				key.ExportKeyParams(ref parameters, true);
				ApplyKeySize(key.GetVersion());
			}

			try
			{
				adapter.SetKeyParams(parameters);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// With forRecipient set, only recipientKey is used and no certificate is consulted;
		/// otherwise signerKey is used, with signerCertificate as the fallback when signerKey is
		/// empty.
		/// </summary>
		private void LoadVerificationKey(bool forRecipient)
		{
			bool useCertificate;
			useCertificate = signerCertificate != null;

			if (forRecipient)
			{
				if (recipientKey.IsKeyEmpty())
				{
					throw new PgpException(102, "No RecipientKey specified.");
				}
			}
			else
			{
				if (!(useCertificate))
				{
					if (signerKey.IsKeyEmpty())
					{
						throw new PgpException(102, "No SignerKey specified.");
					}
				}
			}

			CertificateKey parameters = new CertificateKey();

			if (forRecipient)
			{
				recipientKey.ExportKeyParams(ref parameters, false);
				ApplyKeySize(recipientKey.GetVersion());
			}
			else
			{
				if (useCertificate && signerKey.IsKeyEmpty())
				{
					parameters = LoadKeyFromCertificate(signerCertificate);
					ApplyKeySize(parameters.curveId);
				}
				else
				{
					signerKey.ExportKeyParams(ref parameters, false);
					ApplyKeySize(signerKey.GetVersion());
				}
			}

			try
			{
				adapter.SetKeyParams(parameters);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// Any input source makes the hash get recomputed, replacing hashValue; with no input, a
		/// hashValue set earlier must be non-empty or code 113 is thrown.
		/// </summary>
		private void PrepareHash()
		{
			if ((inputFile.GetLength() > 0 || inputData.GetLength() > 0 || inputStream != null))
			{
				HashInput(hashValue);

				// The stored hash is encoded, so SignHashValue and VerifyHashValue decode it again
				// under the same flag.
				if (outputEncoded)
				{
					XmlSignatureHelper.EncodeHashBytes(hashValue.GetBytes(), hashValue.GetLength(), hashValue);
				}
			}
			else if (hashValue.GetLength() <= 0)
			{
				throw new PgpException(113, "Input data or HashValue must be specified.");
			}
		}

		/// <summary>
		/// Sets up the input and output for one operation and decides which of them CloseStreams
		/// may close.
		/// </summary>
		private void OpenStreams()
		{
			totalBytes = 0L;
			processedBytes = 0L;

			// An existing output file is refused only when no output stream was given, Overwrite
			// is false and ParseBoolean returns true for the path.
			if ((outputStream == null && outputFile.GetLength() > 0 && !(overwrite) && XmlSignatureHelper.ParseBoolean(outputFile.GetText())))
			{
				throw new PgpException(111, "OutputFile already exists and Overwrite is False.");
			}

			closeInput = false;
			closeOutput = false;

			bool fromFile = false;

			// Sources opened here from the file or inputData are always closed afterwards; a
			// caller's stream is closed only when closeInputAfterProcessing is set.
			if (inputStream == null)
			{
				closeInput = true;

				if (inputFile.GetLength() > 0)
				{
					fromFile = true;
					try
					{
						inputStream = new FileInputStream(inputFile.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
					}
				}
				else
				{
					inputStream = new ByteArrayDataSource(inputData.GetBytes());
				}
			}
			else
			{
				closeInput = closeInputAfterProcessing;
			}

			try
			{
				if (fromFile)
				{
					totalBytes = XmlSignatureHelper.ParseLongValue(inputFile.GetText());
				}
				else
				{
					totalBytes = inputStream.op();
				}
			}
			catch (System.Exception)
			{
				// Any failure to get the length leaves -1, so progress is then reported without a
				// percentage.
				totalBytes = -1L;
			}

			if (outputStream == null)
			{
				closeOutput = true;

				if (outputFile.GetLength() > 0)
				{
					try
					{
						outputStream = new FileOutputStream(outputFile.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new PgpException(306, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
					}
				}
				else
				{
					// With no file or stream, output collects in memory, and CloseStreams copies
					// it into memoryOutput.
					outputStream = new MemoryOutputStream();
				}
			}
			else
			{
				closeOutput = closeOutputAfterProcessing;
			}
		}

		/// <summary>
		/// References that are closed are set to null, so the next OpenStreams rebuilds them from
		/// the file or buffer settings.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if ((closeInput && inputStream != null))
				{
					inputStream.ou();
					inputStream = null;
				}

				if ((closeOutput && outputStream != null))
				{
					if (outputStream is MemoryOutputStream)
					{
						// Captured before closing, so memoryOutput holds the bytes the operation
						// just wrote.
						memoryOutput.SetBytes(((MemoryOutputStream)outputStream).ToArray());
					}

					outputStream.ou();
					outputStream = null;
				}
			}
			catch (IOException)
			{
				throw new PgpException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Reads the input in FlagMedium-sized chunks until a read returns no bytes, feeding each
		/// chunk to the hash and reporting progress. A last call with an empty block and the final
		/// flag writes the digest into target. The streams are closed in finally, even after an
		/// error.
		/// </summary>
		private void HashInput(TextBuffer target)
		{
			string algorithmName;
			algorithmName = GetHashAlgorithmName(hashAlgorithmId);

			byte[] buffer = new byte[FlagMedium];

			int count = 0;

			OpenStreams();

			try
			{
				HashAlgorithm hash;
				hash = CryptoUtilities.CreateHashAlgorithm(algorithmName);

				do
				{
					count = inputStream.qk(buffer);

					if (count > 0)
					{
						XmlSignatureHelper.HashBlock(hash, buffer, count, false, target);
					}

					AdvanceProgress(count);
				}
				while (count > 0);

				XmlSignatureHelper.HashBlock(hash, EmptyBytes, 0, true, target);
			}
			catch (IOException ex)
			{
				throw new PgpException(104, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(106, PgpException.GetMessage(ex));
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// The adapter gets signatureFormat just before signing. When outputEncoded is set,
		/// hashValue is decoded first, so a hash supplied by the caller must then be in encoded
		/// form.
		/// </summary>
		private void SignHashValue()
		{
			TextBuffer hash;
			hash = new TextBuffer();
			signatureValue.Clear();
			adapter.SetCofactorMode(signatureFormat);

			if (outputEncoded)
			{
				XmlSignatureHelper.DecodeHex(hashValue.GetText(), hash);
			}
			else
			{
				hash.Assign(hashValue.GetBytes(), hashValue.GetLength());
			}

			try
			{
				signatureValue.SetBytes(adapter.SignHash(hash.GetBytes()));
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}

			if (outputEncoded)
			{
				XmlSignatureHelper.EncodeHashBytes(signatureValue.GetBytes(), signatureValue.GetLength(), signatureValue);
			}
		}

		private bool VerifyHashValue()
		{
			TextBuffer hash, signature;
			hash = new TextBuffer();
			signature = new TextBuffer();

			// An empty signature throws code 124 before anything is decoded.
			if (signatureValue.GetLength() <= 0)
			{
				throw new PgpException(124, "HashSignature must be specified.");
			}

			if (outputEncoded)
			{
				XmlSignatureHelper.DecodeHex(hashValue.GetText(), hash);
				XmlSignatureHelper.DecodeHex(signatureValue.GetText(), signature);
			}
			else
			{
				hash.Assign(hashValue.GetBytes(), hashValue.GetLength());
				signature.Assign(signatureValue.GetBytes(), signatureValue.GetLength());
			}

			try
			{
				return adapter.VerifyHash(hash.GetBytes(), signature.GetBytes());
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// The whole input is read into memory, because pure EdDSA signs the message itself and not
		/// a hash.
		/// </summary>
		private void SignInputData()
		{
			signatureValue.Clear();

			TextBuffer data = new TextBuffer();

			OpenStreams();
			XmlSignatureHelper.ReadStreamInto(inputStream, data);

			try
			{
				signatureValue.SetBytes(adapter.SignData(data.GetBytes()));

				if (outputEncoded)
				{
					XmlSignatureHelper.EncodeHashBytes(signatureValue.GetBytes(), signatureValue.GetLength(), signatureValue);
				}
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
			finally
			{
				CloseStreams();
			}
		}

		private bool VerifyInputData()
		{
			TextBuffer data, signature;
			data = new TextBuffer();
			signature = new TextBuffer();
			LoadVerificationKey(false);

			// The signature is checked before OpenStreams, so this error leaves no stream open.
			if (signatureValue.GetLength() <= 0)
			{
				throw new PgpException(124, "HashSignature must be specified.");
			}

			if (outputEncoded)
			{
				XmlSignatureHelper.DecodeHex(signatureValue.GetText(), signature);
			}
			else
			{
				signature.Assign(signatureValue.GetBytes(), signatureValue.GetLength());
			}

			try
			{
				OpenStreams();
				XmlSignatureHelper.ReadStreamInto(inputStream, data);
				return adapter.VerifyData(data.GetBytes(), signature.GetBytes());
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// KDF2 maps to 1 and KDF1 to 0; any other name throws code 101, and ProcessEcies calls
		/// this only after its streams are open.
		/// </summary>
		private int GetKdfIndex()
		{
			if (kdfName.EqualsIgnoreCase(Kdf2Name))
			{
				return 1;
			}

			if (kdfName.EqualsIgnoreCase(Kdf1Name))
			{
				return 0;
			}

			throw new PgpException(101, "Unsupported KDF.");
		}

		/// <summary>
		/// Configures the adapter's ECIES with derivedSecret and the stored settings, then writes
		/// the transformed input to the output stream. The streams are closed in finally.
		/// </summary>
		private void ProcessEcies(bool encrypt)
		{
			TextBuffer decoded, block;
			decoded = new TextBuffer();
			block = new TextBuffer();

			try
			{
				OpenStreams();

				int kdf;
				kdf = GetKdfIndex();

				adapter.ProcessTransform(derivedSecret.GetBytes(), encryptionKeySize, hmacKeySize, derivationMode, pointFormat, kdfCounterSize, hmacOptionalInfo.GetBytes(), kdf, kdfOptionalInfo.GetBytes(), false, encrypt, oldKeyDerivation);
				byte[] result, buffer, chunk;
				int count;

				// With derivation mode 2 the whole input is processed in one call. When decrypting
				// with outputEncoded, the text is decoded before decryption, and the plaintext is
				// always written raw.
				if (derivationMode == 2)
				{
					XmlSignatureHelper.ReadStreamInto(inputStream, block);

					if (encrypt)
					{
						result = adapter.EncryptFinalWithData(block.GetBytes());
						WriteOutput(result, outputEncoded, outputStream);
					}
					else
					{
						if (outputEncoded)
						{
							decoded.Assign(block);
							block.Clear();
							XmlSignatureHelper.DecodeHex(decoded.GetText(), block);
						}

						result = adapter.DecryptFinalWithData(block.GetBytes());
						WriteOutput(result, false, outputStream);
					}
				}
				else
				{
					// Other modes stream the input through the update calls in FlagMedium-sized
					// chunks, reusing block's bytes as the read buffer.
					block.SetLength(FlagMedium);
					buffer = block.GetBytes();

					do
					{
						count = inputStream.qk(buffer);
						if (count > 0)
						{
							if (encrypt)
							{
								result = adapter.EncryptUpdate(buffer, 0, count);
								WriteOutput(result, outputEncoded, outputStream);
							}
							else
							{
								// With outputEncoded set, each chunk is run through
								// EncodeBase64Range, and the resulting bytes and their length are
								// what DecryptUpdate receives.
								if (outputEncoded)
								{
									decoded.Clear();
									XmlSignatureHelper.EncodeBase64Range(buffer, 0, count, decoded);
									chunk = decoded.GetBytes();
									count = decoded.GetLength();
								}
								else
								{
									chunk = buffer;
								}

								result = adapter.DecryptUpdate(chunk, 0, count);
								WriteOutput(result, false, outputStream);
							}
						}
					}
					while (count > 0);

					if (encrypt)
					{
						result = adapter.EncryptFinal();
					}
					else
					{
						result = adapter.DecryptFinal();
					}

					// The final block is encoded only when encrypting with outputEncoded set.
					WriteOutput(result, encrypt && outputEncoded, outputStream);
				}
			}
			catch (IOException ex)
			{
				throw new PgpException(104, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Encoding is done per call, so every chunk written during streaming is encoded on its
		/// own.
		/// </summary>
		private void WriteOutput(byte[] data, bool encode, ByteStream2 stream)
		{
			if (encode)
			{
				TextBuffer encoded = new TextBuffer();
				XmlSignatureHelper.EncodeHashBytes(data, data.Length, encoded);

				stream.bJ(encoded.GetBytes(), 0, encoded.GetLength());
			}
			else
			{
				stream.bJ(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Encryption needs only the recipient's public key, which is loaded into the adapter; FIPS
		/// mode rejects it.
		/// </summary>
		private void Encrypt()
		{
			CheckFipsMode(false);

			if (recipientKey.IsKeyEmpty())
			{
				throw new PgpException(102, "No recipientKey specified.");
			}

			CertificateKey parameters = new CertificateKey();
			recipientKey.ExportKeyParams(ref parameters, false);

			try
			{
				adapter.SetKeyParams(parameters);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}

			ProcessEcies(true);
		}

		/// <summary>
		/// Decryption uses this side's own key, loaded through LoadKey.
		/// </summary>
		private void Decrypt()
		{
			CheckFipsMode(false);
			LoadKey();
			ProcessEcies(false);
		}

		/// <summary>
		/// Prehashed Ed25519 always gives SHA512 and prehashed Ed448 gives SHAKE256, whatever the
		/// index. Otherwise indexes 0 to 9 map to names, for example 2 gives SHA256; any other
		/// index gives an empty string.
		/// </summary>
		private string GetHashAlgorithmName(int algorithm)
		{
			int curve;
			curve = GetKeySize();

			if (curve == Ed25519Id && IsPrehashed())
			{
				return System.Security.Cryptography.HashAlgorithmName.SHA512.Name;
			}

			if (curve == Ed448Id && IsPrehashed())
			{
				return "SHAKE256";
			}

			switch (algorithm)
			{
				case 0:
					{
						return System.Security.Cryptography.HashAlgorithmName.SHA1.Name;
					}
				case 1:
					{
						return "SHA224";
					}
				case 2:
					{
						return System.Security.Cryptography.HashAlgorithmName.SHA256.Name;
					}
				case 3:
					{
						return System.Security.Cryptography.HashAlgorithmName.SHA384.Name;
					}
				case 4:
					{
						return System.Security.Cryptography.HashAlgorithmName.SHA512.Name;
					}
				case 5:
					{
						return "MD2";
					}
				case 6:
					{
						return "MD4";
					}
				case 7:
					{
						return "MD5";
					}
				case 8:
					{
						return "MD5SHA1";
					}
				case 9:
					{
						return "RIPEMD160";
					}
			}

			return System.String.Empty;
		}

		/// <summary>
		/// Names are matched case-insensitively; secp256k1 maps to 10, and an unknown name throws
		/// code 101.
		/// </summary>
		private int GetCurveId(string name)
		{
			TextBuffer curveName = new TextBuffer();
			curveName.SetText(name);

			if (curveName.EqualsIgnoreCase(P256CurveName))
			{
				return 0;
			}

			if (curveName.EqualsIgnoreCase(P384CurveName))
			{
				return 1;
			}

			if (curveName.EqualsIgnoreCase(P521CurveName))
			{
				return 2;
			}

			if (curveName.EqualsIgnoreCase(Ed25519CurveName))
			{
				return Ed25519Id;
			}

			if (curveName.EqualsIgnoreCase(Ed448CurveName))
			{
				return Ed448Id;
			}

			if (curveName.EqualsIgnoreCase(X25519CurveName))
			{
				return X25519Id;
			}

			if (curveName.EqualsIgnoreCase(X448CurveName))
			{
				return 6;
			}

			if (curveName.EqualsIgnoreCase(Secp256k1CurveName))
			{
				return 10;
			}

			if (curveName.EqualsIgnoreCase(Secp224k1CurveName))
			{
				return Secp224k1Id;
			}

			if (curveName.EqualsIgnoreCase(Secp192k1CurveName))
			{
				return 8;
			}

			if (curveName.EqualsIgnoreCase(Secp160k1CurveName))
			{
				return Secp160k1Id;
			}

			throw new PgpException(101, "Invalid key algorithm.");
		}

		/// <summary>
		/// Ed25519 and X25519 both give curve25519, and Ed448 and X448 give curve448, names that
		/// GetCurveId does not accept; an unknown identifier gives an empty string.
		/// </summary>
		private string GetCurveName()
		{
			int curve;
			curve = GetKeySize();

			if (curve == 0)
			{
				return P256CurveName;
			}

			if (curve == 1)
			{
				return P384CurveName;
			}

			if (curve == P521Id)
			{
				return P521CurveName;
			}

			if (curve == Ed25519Id || curve == X25519Id)
			{
				return Curve25519Name;
			}

			if (curve == Ed448Id || curve == 6)
			{
				return Curve448Name;
			}

			if (curve == 10)
			{
				return Secp256k1CurveName;
			}

			if (curve == Secp224k1Id)
			{
				return Secp224k1CurveName;
			}

			if (curve == 8)
			{
				return Secp192k1CurveName;
			}

			if (curve == Secp160k1Id)
			{
				return Secp160k1CurveName;
			}

			return System.String.Empty;
		}

		/// <summary>
		/// Text shorter than two characters, or whose first two characters fail IsAlphanumeric, is
		/// kept as text; otherwise the whole value is decoded with DecodeHex.
		/// </summary>
		private void DecodeText(string value, TextBuffer target)
		{
			target.SetText(value);

			if (target.GetLength() >= 2 && XmlSignatureHelper.IsAlphanumeric(target.GetCharAt(0)) && XmlSignatureHelper.IsAlphanumeric(target.GetCharAt(1)))
			{
				target.Clear();
				XmlSignatureHelper.DecodeHex(value, target);
			}
		}

		private bool IsPureEdDsa()
		{
			int curve;
			curve = GetKeySize();

			return (curve == Ed25519Id || curve == Ed448Id) && !IsPrehashed();
		}

		/// <summary>
		/// Every call here passes false, so each checked operation throws code 101 while FIPS mode
		/// is on.
		/// </summary>
		private void CheckFipsMode(bool allowed)
		{
			if (FipsCompliantEnabled && !allowed)
			{
				throw new PgpException(101, "This operation is not supported in FIPS compliance mode.");
			}
		}

		public void AdvanceProgress(long count)
		{
			int percent;

			// The last read of a loop returns zero and is ignored here.
			if (count <= 0L)
			{
				return;
			}

			processedBytes += count;
			percent = -1;

			if (totalBytes > 0L)
			{
				// Integer percentage capped at 100; for example 4096 of 10000 bytes gives 409600 /
				// 10000 = 40.
				percent = System.Convert.ToInt32((processedBytes * 100L) / totalBytes);

				if (percent > 100)
				{
					percent = 100;
				}
			}

			NotifyProgress(processedBytes, percent);
		}

		/// <summary>
		/// Codes are dropped when no listener was given to the constructor.
		/// </summary>
		public override void WriteTokenCode(int code, string message)
		{
			if (listener != null)
			{
				listener.ReadNumberText(code, message);
			}
		}

		public void NotifyProgress(long bytes, int percent)
		{
			if (listener != null)
			{
				listener.ReadNumberValue(bytes, percent);
			}
		}
	}
}
