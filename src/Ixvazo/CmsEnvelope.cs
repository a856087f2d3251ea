/*
 * Exposes one CmsMessageProcessor through a flat set of forwarding methods. The constructor builds
 * the processor with fixed defaults. Scalar getters and setters pass single values to and from it.
 * Three parallel groups edit the processor's recipient, certificate and signer-info lists by
 * position, and each list holds CertificateManager2 entries. Callers fill these settings and
 * lists, attach streams if needed, then call a ProcessStage method to run one operation. Setters,
 * text decoders and processing calls turn a PgpException into a CryptoException; list edits and
 * plain getters let exceptions through unchanged, and processor events are relayed to the current
 * IErrorSink.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <remarks>Generic <b>CMS</b> envelope class.</remarks>
	internal class CmsEnvelope : IFieldWriter2, IDisposable
	{
		/// <summary>Possible value for the mode code: do not include the signer's
		/// certificates, nor the certificates to chain the signer's certificate up to the root trust
		/// anchor.</summary>
		public const int ModeNone = 0;

		/// <summary>Possible value for the mode code: include only the signer's
		/// certificates, but not the other certificates on the chain of trust up to the root trust anchor.</summary>
		public const int ModeSignerCerts = 1;

		/// <summary>Possible value for the mode code: include the signer's certificates, and
		/// the remaining certificates on the chain of trust up to the root trust anchor.</summary>
		public const int ModeSignerCertsAndChain = 2;

		/// <summary>
		/// The one processor that every member forwards to. It is null after Dispose, so any later
		/// call other than Dispose throws NullReferenceException.
		/// </summary>
		private CmsMessageProcessor processor;

		/// <summary>
		/// Receiver of relayed processor events. Null is allowed and makes every Raise method a
		/// no-op.
		/// </summary>
		private IErrorSink listener;

		/// <summary>
		/// Builds an envelope with no listener; the null owner passed on makes this instance the
		/// processor's owner.
		/// </summary>
		public CmsEnvelope() : this((IErrorSink)null)
		{
		}

		public CmsEnvelope(IErrorSink listener) : this(listener, (object)null)
		{
		}

		/// <summary>
		/// The processor gets this instance as its first argument and, unless an owner is given, as
		/// its owner too, so the Raise methods below are reachable from it.
		/// </summary>
		public CmsEnvelope(IErrorSink listener, object owner)
		{
			// Assigned before the processor is built, so an event raised while the defaults below
			// are applied already finds the listener.
			this.listener = listener;
			// A PgpException from any of these setters is swallowed. Construction still succeeds,
			// but the setters after the failing one are not applied.
			try
			{
				// A null owner falls back to this instance, so the processor always receives a
				// non-null owner argument.
				processor = new CmsMessageProcessor(this, owner == null ? this : owner);
				processor.SetDetached(false);
				processor.SetRandomKeyBytes(new byte[0]);
				processor.SetUseBase64(false);
				processor.SetSymmetricAlgorithm("3DES");
				// 1 equals ModeSignerCerts, so GetModeName on a fresh envelope returns
				// "SIGNER_CERTS".
				processor.SetEncapsulationMode(1);
				processor.SetInputFileName("");
				processor.SetKeyBytes(new byte[0]);
				processor.SetOutputFileName("");
				processor.SetOutputFormat("PEM");
				// SetHashName uses the same call, so the default digest name and any later one go
				// through the same path; GetHashName reads it back through GetDigestAlgorithm.
				processor.ParseLong("SHA256");
				processor.SetOmitCertificates(false);
				processor.SetIncludeSignerCerts(false);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Disposes the processor at most once, because the field is cleared afterwards and a
		/// repeat call finds it null.
		/// </summary>
		public void Dispose()
		{
			if (processor != null)
			{
				processor.Dispose();
				processor = null;
			}
		}

		/// <summary>
		/// Can replace or clear the listener at any time. Each Raise method reads the field at call
		/// time, so the next event already uses the new value.
		/// </summary>
		public void SetListener(IErrorSink listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// Recipient list edits use the list directly and have no try block, so their exceptions
		/// reach the caller unwrapped.
		/// </summary>
		public void RemoveCertAt(int index)
		{
			processor.GetRecipients().RemoveAt(index);
		}

		public void ClearCerts()
		{
			processor.GetRecipients().Clear();
		}

		/// <summary>
		/// Adds a CertificateManager2 built with no arguments; its fields can be filled afterwards
		/// with the index-based Set methods.
		/// </summary>
		public void AddEmptyCert()
		{
			processor.GetRecipients().Add((object)new CertificateManager2());
		}

		public void AddCertFromText(string text)
		{
			processor.GetRecipients().Add((object)new CertificateManager2(text));
		}

		/// <summary>
		/// Clone gives the entry its own copy of the array, so later changes to the caller's array
		/// do not reach the stored entry. Null is passed on as null.
		/// </summary>
		public void AddCertFromBytes(byte[] data)
		{
			processor.GetRecipients().Add((object)new CertificateManager2(data != null ? (byte[])data.Clone() : null));
		}

		/// <summary>
		/// In the store-based overloads the string arguments are passed as given; only byte-array
		/// arguments are cloned.
		/// </summary>
		public void AddCertEntry(int storeType, string store, string storePassword, string subject)
		{
			processor.GetRecipients().Add((object)new CertificateManager2(storeType, store, storePassword, subject));
		}

		public void AddCertEntryFull(int storeType, string store, string storePassword, string subject, string extra)
		{
			processor.GetRecipients().Add((object)new CertificateManager2(storeType, store, storePassword, subject, extra));
		}

		public void AddCertEntryWithBytes(int storeType, string store, string storePassword, byte[] data)
		{
			processor.GetRecipients().Add((object)new CertificateManager2(storeType, store, storePassword, data != null ? (byte[])data.Clone() : null));
		}

		public void AddCertEntryLeadingBytes(int storeType, byte[] store, string storePassword, string subject)
		{
			processor.GetRecipients().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
		}

		public void AddCertEntryMidBytes(int storeType, byte[] store, string storePassword, string subject, string extra)
		{
			processor.GetRecipients().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, extra));
		}

		public void AddCertEntryDualBytes(int storeType, byte[] store, string storePassword, byte[] data)
		{
			processor.GetRecipients().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, data != null ? (byte[])data.Clone() : null));
		}

		/// <summary>
		/// Valid indexes for the per-entry methods below run from 0 to this count minus one.
		/// </summary>
		public int CertCount()
		{
			return processor.GetRecipients().Count;
		}

		/// <summary>
		/// Each per-entry getter casts the item at index to CertificateManager2, so an item of
		/// another type would throw InvalidCastException. This one returns GetNotAfter.
		/// </summary>
		public string GetCertText(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetNotAfter();
		}

		public byte[] GetCertBytes(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetPublicBytes();
		}

		/// <summary>
		/// Decodes with the processor's encoding name as it stands at call time, so the same bytes
		/// can give different text after the encoding changes.
		/// </summary>
		public string GetCertDecodedText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)processor.GetRecipients()[index]).GetPublicBytes(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The clone keeps the stored key data independent of the caller's array.
		/// </summary>
		public void SetCertBytes(int index, byte[] data)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetKeyData(data != null ? (byte[])data.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Only the part of data picked out by offset and length through StringHelper.CopyRange is
		/// stored.
		/// </summary>
		public void SetCertSegment(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Text is turned into bytes by StringHelper.GetBytes, not by TextEncoder, so the
		/// processor's encoding name plays no part here.
		/// </summary>
		public void SetCertFromText(int index, string text)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Getter and setter letters do not line up. GetCertFieldA reads GetNotBefore, while
		/// SetCertFieldA calls SetExtKeyUsage, the setter matching the GetExtKeyUsage call in
		/// GetCertFieldB.
		/// </summary>
		public string GetCertFieldA(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetNotBefore();
		}

		public string GetCertFieldB(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetExtKeyUsage();
		}

		public void SetCertFieldA(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertFieldC(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetMd5Fingerprint();
		}

		public string GetCertFieldD(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetCommonName();
		}

		public string GetCertFieldE(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns the entry's HasPrivateKey result.
		/// </summary>
		public bool IsCertFlagged(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).HasPrivateKey();
		}

		public string GetCertFieldF(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetPrivateKeyInfo();
		}

		public string GetCertFieldG(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetPrivateKeyExportXml();
		}

		public string GetCertFieldH(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetKeyAlgorithmName();
		}

		/// <summary>
		/// SetCertFieldB goes through SetStorePasswordIfOpen. SetCertFieldC calls SetStorePassword
		/// directly, and GetCertFieldK reads GetStorePassword.
		/// </summary>
		public void SetCertFieldB(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's GetVersion value.
		/// </summary>
		public int GetCertCode(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetVersion();
		}

		public string GetCertFieldI(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetSerialNumber();
		}

		public string GetCertFieldJ(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetSignature();
		}

		/// <summary>
		/// The raw group works on GetCertData and SetCertData. This is a separate pair from the
		/// GetPublicBytes and SetKeyData calls used by GetCertBytes and SetCertBytes.
		/// </summary>
		public byte[] GetCertRawBytes(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetCertData();
		}

		/// <summary>
		/// Same decoding as GetCertDecodedText, but applied to the GetCertData bytes.
		/// </summary>
		public string GetCertDecodedRawText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)processor.GetRecipients()[index]).GetCertData(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertRawBytes(int index, byte[] data)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetCertData(data != null ? (byte[])data.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the selected slice through SetCertData, leaving the key data untouched.
		/// </summary>
		public void SetCertRawSegment(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Uses StringHelper.GetBytes like SetCertFromText, so the encoding setting is ignored here
		/// as well.
		/// </summary>
		public void SetCertRawText(int index, string text)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertFieldK(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetStorePassword();
		}

		public void SetCertFieldC(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's store type through GetStoreType; SetCertLength writes it through
		/// SetStoreType.
		/// </summary>
		public int GetCertLength(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetStoreType();
		}

		public void SetCertLength(int index, int value)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertFieldL(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetSubjectNameText();
		}

		/// <summary>
		/// Writes through SetKeyAlias.
		/// </summary>
		public void SetCertFieldD(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertFieldM(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetSubjectAltNames();
		}

		public string GetCertFieldN(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetSubjectKeyHash();
		}

		public string GetCertFieldO(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetSubjectText();
		}

		public string GetCertFieldP(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetIssuerHash();
		}

		public string GetCertFieldQ(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetKeyUsageName();
		}

		public void SetCertFieldE(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's key usage flags; SetCertIndex writes them through SetKeyUsageFlags.
		/// </summary>
		public int GetCertIndex(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetKeyUsageFlags();
		}

		public void SetCertIndex(int index, int value)
		{
			try
			{
				((CertificateManager2)processor.GetRecipients()[index]).SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertFieldR(int index)
		{
			return ((CertificateManager2)processor.GetRecipients()[index]).GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reads the processor's detached flag, which SetOptionA writes; the constructor sets it to
		/// false.
		/// </summary>
		public bool IsReady()
		{
			return processor.IsDetached();
		}

		public void SetOptionA(bool value)
		{
			try
			{
				processor.SetDetached(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetOutputBytes and the three SetInput methods share the processor's random-key-bytes
		/// value, which the constructor starts as an empty array.
		/// </summary>
		public byte[] GetOutputBytes()
		{
			return processor.GetRandomKeyBytes();
		}

		public void SetInputBytes(byte[] data)
		{
			try
			{
				processor.SetRandomKeyBytes(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores only the slice of data picked by offset and length through
		/// StringHelper.CopyRange.
		/// </summary>
		public void SetInputSegment(byte[] data, int offset, int length)
		{
			try
			{
				processor.SetRandomKeyBytes(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Unlike the per-entry text setters, this encodes with the processor's encoding name, so
		/// the same text can give different bytes under another encoding.
		/// </summary>
		public void SetInputText(string text)
		{
			try
			{
				processor.SetRandomKeyBytes(TextEncoder.GetBytes(text, processor.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// IsValidated and SetStrictMode read and write the processor's base64 flag, which starts
		/// false.
		/// </summary>
		public bool IsValidated()
		{
			return processor.GetUseBase64();
		}

		public void SetStrictMode(bool value)
		{
			try
			{
				processor.SetUseBase64(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the symmetric algorithm name, "3DES" unless SetCipherName changed it.
		/// </summary>
		public string GetOptionText()
		{
			return processor.GetSymmetricAlgorithm();
		}

		public void SetCipherName(string name)
		{
			try
			{
				processor.SetSymmetricAlgorithm(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the raw mode number; values 0 to 2 match the ModeNone, ModeSignerCerts and
		/// ModeSignerCertsAndChain constants.
		/// </summary>
		public int GetModeCode()
		{
			return processor.GetEncapsulationMode();
		}

		/// <summary>
		/// Maps the mode number to its name. For example, mode 2 gives "SIGNER_CERTS_AND_CHAIN",
		/// and any value outside 0 to 2 raises an error.
		/// </summary>
		public string GetModeName()
		{
			try
			{
				int mode = this.GetModeCode();
				switch (mode)
				{
				case 0:
				{
					return "NONE";
				}

				case 1:
				{
					return "SIGNER_CERTS";
				}

				case 2:
				{
					return "SIGNER_CERTS_AND_CHAIN";
				}

				default:
				{
					// For example, mode 5 gives "The Enum value '5' is invalid.", which the catch
					// below rethrows as a CryptoException.
					throw new PgpException("The Enum value '" + mode.ToString() + "' is invalid.");
				}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// This method does no range check of its own; the number goes straight to the processor.
		/// </summary>
		public void SetModeCode(int mode)
		{
			try
			{
				processor.SetEncapsulationMode(mode);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matching is case-insensitive because of ToUpper. For example, "signer_certs" becomes
		/// "SIGNER_CERTS" and selects mode 1.
		/// </summary>
		public void SetModeName(string name)
		{
			try
			{
				// Checked before ToUpper, so a null name raises a PgpException that ends as a
				// CryptoException instead of a NullReferenceException.
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
				{
				case "NONE":
				{
					// SetModeCode already turns a processor PgpException into a CryptoException.
					// The catch below does not match that type, so the exception reaches the
					// caller wrapped once.
					SetModeCode(0);
					break;
				}

				case "SIGNER_CERTS":
				{
					SetModeCode(1);
					break;
				}

				case "SIGNER_CERTS_AND_CHAIN":
				{
					SetModeCode(2);
					break;
				}

				default:
				{
					// An unknown name such as "ALL" leaves the mode unchanged and ends as a
					// CryptoException.
					throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetPasswordText and SetPasswordText read and write the processor's input file name,
		/// which starts as an empty string.
		/// </summary>
		public string GetPasswordText()
		{
			return processor.GetInputFileName();
		}

		public void SetPasswordText(string text)
		{
			try
			{
				processor.SetInputFileName(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the processor's key bytes, which the constructor starts as an empty array.
		/// </summary>
		public byte[] GetKeyBytes()
		{
			return processor.GetKeyBytes();
		}

		public void SetKeyBytes(byte[] data)
		{
			try
			{
				processor.SetKeyBytes(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes only the slice of data picked by offset and length to SetKeyBytes.
		/// </summary>
		public void SetKeySegment(byte[] data, int offset, int length)
		{
			try
			{
				processor.SetKeyBytes(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Encodes with the processor's current encoding name, the same way as SetInputText.
		/// </summary>
		public void SetKeyText(string text)
		{
			try
			{
				processor.SetKeyBytes(TextEncoder.GetBytes(text, processor.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetIdentifier and SetIdentifier map to the processor's output file name, which starts as
		/// an empty string.
		/// </summary>
		public string GetIdentifier()
		{
			return processor.GetOutputFileName();
		}

		public void SetIdentifier(string value)
		{
			try
			{
				processor.SetOutputFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the output format name, "PEM" unless SetFormatName changed it.
		/// </summary>
		public string GetFormatName()
		{
			return processor.GetOutputFormat();
		}

		public void SetFormatName(string name)
		{
			try
			{
				processor.SetOutputFormat(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the processor's session key data; nothing in this class sets that value.
		/// </summary>
		public byte[] GetDigestBytes()
		{
			return processor.GetSessionKeyData();
		}

		/// <summary>
		/// The Crl group repeats the recipient group method for method, but on the processor's
		/// GetCertificates list. Its entries are CertificateManager2 as well, and the same field
		/// mapping applies.
		/// </summary>
		public void RemoveCrlAt(int index)
		{
			processor.GetCertificates().RemoveAt(index);
		}

		public void ClearCrls()
		{
			processor.GetCertificates().Clear();
		}

		public void AddEmptyCrl()
		{
			processor.GetCertificates().Add((object)new CertificateManager2());
		}

		public void AddCrlFromText(string text)
		{
			processor.GetCertificates().Add((object)new CertificateManager2(text));
		}

		public void AddCrlFromBytes(byte[] data)
		{
			// The clone keeps the stored entry independent of the caller's array; null stays null.
			processor.GetCertificates().Add((object)new CertificateManager2(data != null ? (byte[])data.Clone() : null));
		}

		public void AddCrlEntry(int storeType, string store, string storePassword, string subject)
		{
			processor.GetCertificates().Add((object)new CertificateManager2(storeType, store, storePassword, subject));
		}

		public void AddCrlEntryFull(int storeType, string store, string storePassword, string subject, string extra)
		{
			processor.GetCertificates().Add((object)new CertificateManager2(storeType, store, storePassword, subject, extra));
		}

		public void AddCrlEntryWithBytes(int storeType, string store, string storePassword, byte[] data)
		{
			processor.GetCertificates().Add((object)new CertificateManager2(storeType, store, storePassword, data != null ? (byte[])data.Clone() : null));
		}

		public void AddCrlEntryLeadingBytes(int storeType, byte[] store, string storePassword, string subject)
		{
			processor.GetCertificates().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
		}

		public void AddCrlEntryMidBytes(int storeType, byte[] store, string storePassword, string subject, string extra)
		{
			processor.GetCertificates().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, extra));
		}

		public void AddCrlEntryDualBytes(int storeType, byte[] store, string storePassword, byte[] data)
		{
			processor.GetCertificates().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, data != null ? (byte[])data.Clone() : null));
		}

		public int CrlCount()
		{
			return processor.GetCertificates().Count;
		}

		public string GetCrlText(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetNotAfter();
		}

		public byte[] GetCrlBytes(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetPublicBytes();
		}

		/// <summary>
		/// Decodes GetPublicBytes with the processor's encoding name at call time.
		/// </summary>
		public string GetCrlDecodedText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)processor.GetCertificates()[index]).GetPublicBytes(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCrlBytes(int index, byte[] data)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetKeyData(data != null ? (byte[])data.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCrlSegment(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Uses StringHelper.GetBytes, so the processor's encoding name does not affect the stored
		/// bytes.
		/// </summary>
		public void SetCrlFromText(int index, string text)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCrlFieldA(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetNotBefore();
		}

		public string GetCrlFieldB(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetExtKeyUsage();
		}

		/// <summary>
		/// As in the recipient group, this writes through SetExtKeyUsage, which GetCrlFieldB reads,
		/// not the GetNotBefore value that GetCrlFieldA returns.
		/// </summary>
		public void SetCrlFieldA(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCrlFieldC(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetMd5Fingerprint();
		}

		public string GetCrlFieldD(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetCommonName();
		}

		public string GetCrlFieldE(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetPrivateKeyExport();
		}

		public bool IsCrlFlagged(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).HasPrivateKey();
		}

		public string GetCrlFieldF(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetPrivateKeyInfo();
		}

		public string GetCrlFieldG(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetPrivateKeyExportXml();
		}

		public string GetCrlFieldH(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetKeyAlgorithmName();
		}

		/// <summary>
		/// Goes through SetStorePasswordIfOpen, while SetCrlFieldC calls SetStorePassword.
		/// </summary>
		public void SetCrlFieldB(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetCrlCode(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetVersion();
		}

		public string GetCrlFieldI(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetSerialNumber();
		}

		public string GetCrlFieldJ(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetSignature();
		}

		public byte[] GetCrlRawBytes(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetCertData();
		}

		public string GetCrlDecodedRawText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)processor.GetCertificates()[index]).GetCertData(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCrlRawBytes(int index, byte[] data)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetCertData(data != null ? (byte[])data.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCrlRawSegment(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCrlRawText(int index, string text)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCrlFieldK(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetStorePassword();
		}

		public void SetCrlFieldC(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's store type through GetStoreType.
		/// </summary>
		public int GetCrlLength(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetStoreType();
		}

		public void SetCrlLength(int index, int value)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCrlFieldL(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetSubjectNameText();
		}

		public void SetCrlFieldD(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCrlFieldM(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetSubjectAltNames();
		}

		public string GetCrlFieldN(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetSubjectKeyHash();
		}

		public string GetCrlFieldO(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetSubjectText();
		}

		public string GetCrlFieldP(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetIssuerHash();
		}

		public string GetCrlFieldQ(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetKeyUsageName();
		}

		public void SetCrlFieldE(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetCrlIndex(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetKeyUsageFlags();
		}

		/// <summary>
		/// Writes the entry's key usage flags through SetKeyUsageFlags.
		/// </summary>
		public void SetCrlIndex(int index, int value)
		{
			try
			{
				((CertificateManager2)processor.GetCertificates()[index]).SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCrlFieldR(int index)
		{
			return ((CertificateManager2)processor.GetCertificates()[index]).GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reads GetDigestAlgorithm, while SetHashName writes through ParseLong, the call the
		/// constructor uses to set "SHA256".
		/// </summary>
		public string GetHashName()
		{
			return processor.GetDigestAlgorithm();
		}

		public void SetHashName(string name)
		{
			try
			{
				processor.ParseLong(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Attachment group repeats the same per-entry pattern on the processor's
		/// GetSignerInfos list, with the same field mapping and cloning.
		/// </summary>
		public void RemoveAttachmentAt(int index)
		{
			processor.GetSignerInfos().RemoveAt(index);
		}

		public void ClearAttachments()
		{
			processor.GetSignerInfos().Clear();
		}

		public void AddEmptyAttachment()
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2());
		}

		public void AddAttachmentFromText(string text)
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2(text));
		}

		/// <summary>
		/// Clones the bytes before building the entry, as the other list groups do.
		/// </summary>
		public void AddAttachmentFromBytes(byte[] data)
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2(data != null ? (byte[])data.Clone() : null));
		}

		public void AddAttachmentEntry(int storeType, string store, string storePassword, string subject)
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2(storeType, store, storePassword, subject));
		}

		public void AddAttachmentEntryFull(int storeType, string store, string storePassword, string subject, string extra)
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2(storeType, store, storePassword, subject, extra));
		}

		public void AddAttachmentEntryWithBytes(int storeType, string store, string storePassword, byte[] data)
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2(storeType, store, storePassword, data != null ? (byte[])data.Clone() : null));
		}

		public void AddAttachmentEntryLeadingBytes(int storeType, byte[] store, string storePassword, string subject)
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
		}

		public void AddAttachmentEntryMidBytes(int storeType, byte[] store, string storePassword, string subject, string extra)
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, extra));
		}

		public void AddAttachmentEntryDualBytes(int storeType, byte[] store, string storePassword, byte[] data)
		{
			processor.GetSignerInfos().Add((object)new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, data != null ? (byte[])data.Clone() : null));
		}

		public int AttachmentCount()
		{
			return processor.GetSignerInfos().Count;
		}

		public string GetAttachmentText(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetNotAfter();
		}

		public byte[] GetAttachmentBytes(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetPublicBytes();
		}

		/// <summary>
		/// Decodes with the processor's encoding name, like the matching Cert and Crl methods.
		/// </summary>
		public string GetAttachmentDecodedText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)processor.GetSignerInfos()[index]).GetPublicBytes(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAttachmentBytes(int index, byte[] data)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetKeyData(data != null ? (byte[])data.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAttachmentSegment(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// StringHelper.GetBytes does the conversion here, not the processor's encoding.
		/// </summary>
		public void SetAttachmentFromText(int index, string text)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAttachmentFieldA(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetNotBefore();
		}

		public string GetAttachmentFieldB(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetExtKeyUsage();
		}

		/// <summary>
		/// Writes through SetExtKeyUsage, the value GetAttachmentFieldB reads.
		/// </summary>
		public void SetAttachmentFieldA(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAttachmentFieldC(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetMd5Fingerprint();
		}

		public string GetAttachmentFieldD(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetCommonName();
		}

		public string GetAttachmentFieldE(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetPrivateKeyExport();
		}

		public bool IsAttachmentFlagged(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).HasPrivateKey();
		}

		public string GetAttachmentFieldF(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetPrivateKeyInfo();
		}

		public string GetAttachmentFieldG(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetPrivateKeyExportXml();
		}

		public string GetAttachmentFieldH(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetKeyAlgorithmName();
		}

		public void SetAttachmentFieldB(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetAttachmentCode(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetVersion();
		}

		public string GetAttachmentFieldI(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetSerialNumber();
		}

		public string GetAttachmentFieldJ(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetSignature();
		}

		public byte[] GetAttachmentRawBytes(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetCertData();
		}

		public string GetAttachmentDecodedRawText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)processor.GetSignerInfos()[index]).GetCertData(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAttachmentRawBytes(int index, byte[] data)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetCertData(data != null ? (byte[])data.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAttachmentRawSegment(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAttachmentRawText(int index, string text)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAttachmentFieldK(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetStorePassword();
		}

		public void SetAttachmentFieldC(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's store type through GetStoreType; SetAttachmentLength writes it.
		/// </summary>
		public int GetAttachmentLength(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetStoreType();
		}

		public void SetAttachmentLength(int index, int value)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAttachmentFieldL(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetSubjectNameText();
		}

		public void SetAttachmentFieldD(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAttachmentFieldM(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetSubjectAltNames();
		}

		public string GetAttachmentFieldN(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetSubjectKeyHash();
		}

		public string GetAttachmentFieldO(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetSubjectText();
		}

		public string GetAttachmentFieldP(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetIssuerHash();
		}

		public string GetAttachmentFieldQ(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetKeyUsageName();
		}

		public void SetAttachmentFieldE(int index, string value)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetAttachmentIndex(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetKeyUsageFlags();
		}

		public void SetAttachmentIndex(int index, int value)
		{
			try
			{
				((CertificateManager2)processor.GetSignerInfos()[index]).SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAttachmentFieldR(int index)
		{
			return ((CertificateManager2)processor.GetSignerInfos()[index]).GetSignatureAlgorithm();
		}

		/// <summary>
		/// IsSealed and SetFlagT read and write the processor's omit-certificates flag, which
		/// starts false.
		/// </summary>
		public bool IsSealed()
		{
			return processor.GetOmitCertificates();
		}

		public void SetFlagT(bool value)
		{
			try
			{
				processor.SetOmitCertificates(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// IsWz and SetFlagV read and write the processor's include-signer-certificates flag, which
		/// starts false.
		/// </summary>
		public bool IsWz()
		{
			return processor.GetIncludeSignerCerts();
		}

		public void SetFlagV(bool value)
		{
			try
			{
				processor.SetIncludeSignerCerts(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Hands the four values to the processor's own AddRecipient, unlike AddCertEntry, which
		/// builds a CertificateManager2 here and appends it to the recipient list.
		/// </summary>
		public void AddRecipient(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				processor.AddRecipient(storeType, store, storePassword, subject);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the caller's array straight to AddSignerCertificate without the Clone the list
		/// groups use.
		/// </summary>
		public void SetContentBytes(byte[] data)
		{
			try
			{
				processor.AddSignerCertificate(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls ApplyConfig through the processor's SecurityProvider type and returns its text.
		/// </summary>
		public string ComputeText(string text)
		{
			try
			{
				return ((SecurityProvider)processor).ApplyConfig(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each ProcessStage method runs one processor operation on the settings, lists and streams
		/// set beforehand. This one calls Decrypt.
		/// </summary>
		public void ProcessStageA()
		{
			try
			{
				processor.Decrypt();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls DecryptAndVerify.
		/// </summary>
		public void ProcessStageB()
		{
			try
			{
				processor.DecryptAndVerify();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls Encrypt.
		/// </summary>
		public void ProcessStageC()
		{
			try
			{
				processor.Encrypt();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls ReadSignerInfo.
		/// </summary>
		public void ProcessStageD()
		{
			try
			{
				processor.ReadSignerInfo();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls ExtractContent.
		/// </summary>
		public void ProcessStageE()
		{
			try
			{
				processor.ExtractContent();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls Reset.
		/// </summary>
		public void ProcessStageF()
		{
			try
			{
				processor.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream must be a ByteStream2. Any other Stream type throws InvalidCastException,
		/// which is not a PgpException and passes through unwrapped; null is passed on as null.
		/// </summary>
		public void ProcessInputStream(Stream stream)
		{
			try
			{
				processor.SetInputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same cast rule as ProcessInputStream, applied to the output stream.
		/// </summary>
		public void ProcessOutputStream(Stream stream)
		{
			try
			{
				processor.SetOutputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls Sign.
		/// </summary>
		public void ProcessStageG()
		{
			try
			{
				processor.Sign();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls EncryptAndSign.
		/// </summary>
		public void ProcessStageH()
		{
			try
			{
				processor.EncryptAndSign();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls Verify.
		/// </summary>
		public void ProcessStageI()
		{
			try
			{
				processor.Verify();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The four Raise methods are the processor's route back to the caller: each forwards its
		/// arguments to one IErrorSink method and drops the event when no listener is set. This one
		/// calls ReportError.
		/// </summary>
		public virtual void RaiseStatusEvent(int index, string label)
		{
			if (listener != null)
			{
				listener.ReportError(index, label);
			}
		}

		/// <summary>
		/// Forwards to ReportWarning.
		/// </summary>
		public virtual void RaiseDetailEvent(int index, string oid, string label)
		{
			if (listener != null)
			{
				listener.ReportWarning(index, oid, label);
			}
		}

		/// <summary>
		/// Forwards to ReportDetail, with the hash as a string.
		/// </summary>
		public virtual void RaiseRecordEvent(string algorithm, string oid, string label, string hash)
		{
			if (listener != null)
			{
				listener.ReportDetail(algorithm, oid, label, hash);
			}
		}

		/// <summary>
		/// Forwards to ReportPayload, passing the same byte array without a copy.
		/// </summary>
		public virtual void RaiseRecordBytesEvent(string algorithm, string oid, string label, byte[] hash)
		{
			if (listener != null)
			{
				listener.ReportPayload(algorithm, oid, label, hash);
			}
		}
	}
}
