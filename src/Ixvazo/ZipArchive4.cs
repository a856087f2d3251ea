/*
 * Wraps one PgpProcessor behind a flat method surface: scalar settings map to single processor
 * properties, four processor lists are managed by index, and parameterless methods start the
 * processor's encrypt, decrypt, sign, verify and reset routines. The File methods work on
 * GetSigningKeys, Directory on GetRecipientKeys, Link on GetVerificationKeys and Attribute on
 * GetHeaders. Key entries are PgpKeyManager objects and headers are TextAccumulator objects;
 * key-list methods taking a whole byte array clone it first. Setters and operations rethrow
 * PgpException as CryptoException, getters and list edits do not, and processor callbacks are
 * relayed to an optional ArchiveListener.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class ZipArchive4 : IRecordWriter2, IDisposable
	{
		/// <summary>
		/// Built in the constructor, null after Dispose; everything except SetListener and the
		/// relay methods dereferences it.
		/// </summary>
		private PgpProcessor processor;

		/// <summary>
		/// Optional; when null every relay method returns without effect.
		/// </summary>
		private ArchiveListener listener;

		public ZipArchive4()
			: this((ArchiveListener)null)
		{
		}

		public ZipArchive4(ArchiveListener listener)
			: this(listener, (object)null)
		{
		}

		/// <summary>
		/// A null owner makes this instance both arguments of PgpProcessor. Defaults follow:
		/// armoring, clear signing, detachment and overwrite off, flags 0, compression "zip",
		/// encryption "AES128", hash "SHA256", empty paths and empty input and output messages. A
		/// PgpException at any point silently skips the rest, and if the PgpProcessor constructor
		/// throws, processor stays null.
		/// </summary>
		public ZipArchive4(ArchiveListener listener, object owner)
		{
			this.listener = listener;
			try
			{
				processor = new PgpProcessor(this, ((owner == null) ? ((object)this) : owner));
				processor.SetArmored(false);
				processor.SetFlags(0);
				processor.SetClearSigned(false);
				processor.SetDefaultCompressionAlgorithm("zip");
				processor.SetDetached(false);
				processor.SetDefaultEncryptionAlgorithm("AES128");
				processor.SetTempFilePath("");
				processor.SetInputMessage(new byte[0]);
				processor.SetOutputFilePath("");
				processor.SetOutputMessage(new byte[0]);
				processor.SetOverwrite(false);
				processor.SetDefaultHashAlgorithm("SHA256");
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Null-checked, so calling it twice does nothing; afterwards any member other than
		/// SetListener or a relay meets a null processor.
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
		/// The listener can be swapped or cleared at any time; relays read the field on each call.
		/// </summary>
		public void SetListener(ArchiveListener value)
		{
			listener = value;
		}

		public bool IsEncrypted()
		{
			return processor.IsArmored();
		}

		public void SetEncrypted(bool value)
		{
			try
			{
				processor.SetArmored(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetLevel()
		{
			return processor.GetConfiguration();
		}

		public void SetLevel(int value)
		{
			try
			{
				processor.SetFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsStrict()
		{
			return processor.GetSyncLock();
		}

		public void SetStrict(bool value)
		{
			try
			{
				processor.SetClearSigned(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetTag()
		{
			return processor.GetDefaultCompressionAlgorithm();
		}

		/// <summary>
		/// Tag maps to the default compression algorithm name, "zip" after construction.
		/// </summary>
		public void SetTag(string value)
		{
			try
			{
				processor.SetDefaultCompressionAlgorithm(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsHidden()
		{
			return processor.IsPlatformSecurityEnabled();
		}

		public void SetHidden(bool value)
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

		public string GetAlgorithm()
		{
			return processor.GetDefaultEncryptionAlgorithm();
		}

		/// <summary>
		/// Encryption algorithm name as a string; the constructor default is "AES128".
		/// </summary>
		public void SetAlgorithm(string value)
		{
			try
			{
				processor.SetDefaultEncryptionAlgorithm(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPassword()
		{
			return processor.GetTempFilePath();
		}

		public void SetPassword(string value)
		{
			try
			{
				processor.SetTempFilePath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetKey()
		{
			return processor.GetInputMessage();
		}

		/// <summary>
		/// Stores the given array through SetInputMessage; unlike the key-list byte setters it
		/// makes no clone here.
		/// </summary>
		public void SetKey(byte[] value)
		{
			try
			{
				processor.SetInputMessage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// StringHelper.CopyRange picks the offset/length slice that reaches SetInputMessage.
		/// </summary>
		public void SetKeyRange(byte[] value, int offset, int length)
		{
			try
			{
				processor.SetInputMessage(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Text becomes bytes with the processor's own encoding name, then goes to SetInputMessage.
		/// </summary>
		public void SetKeyText(string value)
		{
			try
			{
				processor.SetInputMessage(TextEncoder.GetBytes(value, processor.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The index goes straight to the signing-key list; list edits sit outside try blocks, so
		/// their exceptions reach the caller unchanged.
		/// </summary>
		public void RemoveFileAt(int index)
		{
			processor.GetSigningKeys().RemoveAt(index);
		}

		/// <summary>
		/// Empties the signing-key list only; the recipient and verification lists are separate.
		/// </summary>
		public void ClearFiles()
		{
			processor.GetSigningKeys().Clear();
		}

		/// <summary>
		/// Wraps the string in a new PgpKeyManager; what the string must contain is up to that
		/// constructor.
		/// </summary>
		public void AddFile(string value)
		{
			processor.GetSigningKeys().Add((object)new PgpKeyManager(value));
		}

		/// <summary>
		/// Clones the array so later changes the caller makes to it do not reach the stored entry;
		/// null is passed on as null.
		/// </summary>
		public void AddFileBytes(byte[] value)
		{
			processor.GetSigningKeys().Add((object)new PgpKeyManager((value == null) ? null : ((byte[])value.Clone())));
		}

		/// <summary>
		/// Same as AddFile but uses the two-argument PgpKeyManager constructor with name.
		/// </summary>
		public void AddNamedFile(string value, string name)
		{
			processor.GetSigningKeys().Add((object)new PgpKeyManager(value, name));
		}

		/// <summary>
		/// Passes all four strings in order to the four-argument PgpKeyManager constructor.
		/// </summary>
		public void AddFileFull(string first, string second, string third, string fourth)
		{
			processor.GetSigningKeys().Add((object)new PgpKeyManager(first, second, third, fourth));
		}

		/// <summary>
		/// Clones the bytes as AddFileBytes does, then pairs them with name.
		/// </summary>
		public void AddFileBytesNamed(byte[] value, string name)
		{
			processor.GetSigningKeys().Add((object)new PgpKeyManager((value == null) ? null : ((byte[])value.Clone()), name));
		}

		/// <summary>
		/// Valid indexes for the per-entry File accessors run from 0 to this count minus 1; with 3
		/// entries, index 3 is out of range.
		/// </summary>
		public int FileCount()
		{
			return processor.GetSigningKeys().Count;
		}

		/// <summary>
		/// Each File getter indexes the signing-key list and casts the entry to PgpKeyManager; a
		/// wrong entry type fails the cast, and neither that nor an index error is wrapped.
		/// </summary>
		public string GetFileName(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetArmoredPublicKey();
		}

		public string GetFileTitle(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetPublicKeyText();
		}

		/// <summary>
		/// Returns the array from GetKeyBytes directly, with no clone made on this side.
		/// </summary>
		public byte[] GetFileBytes(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetKeyBytes();
		}

		/// <summary>
		/// Decodes the entry's key bytes with the processor's encoding name, so the text depends on
		/// that setting.
		/// </summary>
		public string GetFileText(int index)
		{
			try
			{
				return TextEncoder.GetString(((PgpKeyManager)processor.GetSigningKeys()[index]).GetKeyBytes(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the array before AddKeyBytes receives it; a null array stays null.
		/// </summary>
		public void SetFileBytes(int index, byte[] value)
		{
			try
			{
				((PgpKeyManager)processor.GetSigningKeys()[index]).AddKeyBytes((value == null) ? null : ((byte[])value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// CopyRange selects the slice; unlike SetFileBytes no Clone call is made here.
		/// </summary>
		public void SetFileBytesRange(int index, byte[] value, int offset, int length)
		{
			try
			{
				((PgpKeyManager)processor.GetSigningKeys()[index]).AddKeyBytes(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.ToBytes, not with the processor's encoding name that
		/// GetFileText uses to decode.
		/// </summary>
		public void SetFileText(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetSigningKeys()[index]).AddKeyBytes(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// These per-entry getters each read one PgpKeyManager text or flag for the signing key at
		/// index; none wraps exceptions.
		/// </summary>
		public string GetFileSize(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetSubkeyText();
		}

		public string GetFileDate(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetPrimaryText();
		}

		public string GetFileCrc(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetSecretKeyText();
		}

		public string GetFileFlag(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetSignatureText();
		}

		public string GetFileSource(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetKeyIdText();
		}

		/// <summary>
		/// Sets the entry's key id; only a PgpException is rewrapped, so index or cast errors pass
		/// through as they are.
		/// </summary>
		public void SetFileSource(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetSigningKeys()[index]).SetKeyId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetFileKey(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetSignerText();
		}

		public string GetFileLabel(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetUserIdsText();
		}

		public int GetFileIndex(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetUserIdCount();
		}

		public bool IsFileLocked(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).IsEncryptionCapable();
		}

		public string GetFileMode(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetRevokerText();
		}

		public bool IsFileReadOnly(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).HasSecretKey();
		}

		public string GetFileOwner(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetTrustText();
		}

		/// <summary>
		/// Returns the int from GetCreationTime as is; no conversion to a date happens here.
		/// </summary>
		public int GetFileLength(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetCreationTime();
		}

		public string GetFileType(int index)
		{
			return ((PgpKeyManager)processor.GetSigningKeys()[index]).GetFingerprintText();
		}

		public void SetFileType(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetSigningKeys()[index]).AddUserId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Header list methods: entries are TextAccumulator objects, indexed like the key lists and
		/// likewise unwrapped for list and cast errors.
		/// </summary>
		public void RemoveAttributeAt(int index)
		{
			processor.GetHeaders().RemoveAt(index);
		}

		/// <summary>
		/// Removes every header at once; the key lists stay as they are.
		/// </summary>
		public void ClearAttributes()
		{
			processor.GetHeaders().Clear();
		}

		/// <summary>
		/// Adds a header built with the parameterless TextAccumulator constructor; fill it later
		/// with SetAttributeName and SetAttributeValue.
		/// </summary>
		public void AddAttribute()
		{
			processor.GetHeaders().Add(new TextAccumulator());
		}

		/// <summary>
		/// Creates the header from name and value in one step.
		/// </summary>
		public void AddNamedAttribute(string name, string value)
		{
			processor.GetHeaders().Add(new TextAccumulator(name, value));
		}

		public int AttributeCount()
		{
			return processor.GetHeaders().Count;
		}

		/// <summary>
		/// A header's name is its prefix, and its value, read by GetAttributeValue, is its content.
		/// </summary>
		public string GetAttributeName(int index)
		{
			return ((TextAccumulator)processor.GetHeaders()[index]).GetPrefix();
		}

		public void SetAttributeName(int index, string value)
		{
			try
			{
				((TextAccumulator)processor.GetHeaders()[index]).SetPrefix(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAttributeValue(int index)
		{
			return ((TextAccumulator)processor.GetHeaders()[index]).GetContent();
		}

		/// <summary>
		/// Writes the header's content, the part GetAttributeValue reads.
		/// </summary>
		public void SetAttributeValue(int index, string value)
		{
			try
			{
				((TextAccumulator)processor.GetHeaders()[index]).SetContent(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetNonce()
		{
			return processor.GetOutputFilePath();
		}

		public void SetNonce(string value)
		{
			try
			{
				processor.SetOutputFilePath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetIv()
		{
			return processor.GetOutputMessage();
		}

		/// <summary>
		/// Passes the array as given, without the clone the key-list byte setters make.
		/// </summary>
		public void SetIv(byte[] value)
		{
			try
			{
				processor.SetOutputMessage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetIvRange(byte[] value, int offset, int length)
		{
			try
			{
				processor.SetOutputMessage(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Encodes with the processor's encoding name before SetOutputMessage.
		/// </summary>
		public void SetIvText(string value)
		{
			try
			{
				processor.SetOutputMessage(TextEncoder.GetBytes(value, processor.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsVerified()
		{
			return processor.IsOverwrite();
		}

		public void SetVerified(bool value)
		{
			try
			{
				processor.SetOverwrite(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Recipient-key list methods mirror the File methods on the signing-key list, with the
		/// same cloning, casting and wrapping rules.
		/// </summary>
		public void RemoveDirectoryAt(int index)
		{
			processor.GetRecipientKeys().RemoveAt(index);
		}

		public void ClearDirectories()
		{
			processor.GetRecipientKeys().Clear();
		}

		/// <summary>
		/// Adds a recipient entry built from the string by the one-argument PgpKeyManager
		/// constructor.
		/// </summary>
		public void AddDirectory(string value)
		{
			processor.GetRecipientKeys().Add((object)new PgpKeyManager(value));
		}

		/// <summary>
		/// Clones the array so the caller's later edits don't affect the stored recipient entry.
		/// </summary>
		public void AddDirectoryBytes(byte[] value)
		{
			processor.GetRecipientKeys().Add((object)new PgpKeyManager((value == null) ? null : ((byte[])value.Clone())));
		}

		public void AddNamedDirectory(string value, string name)
		{
			processor.GetRecipientKeys().Add((object)new PgpKeyManager(value, name));
		}

		public void AddDirectoryFull(string first, string second, string third, string fourth)
		{
			processor.GetRecipientKeys().Add((object)new PgpKeyManager(first, second, third, fourth));
		}

		public void AddDirectoryBytesNamed(byte[] value, string name)
		{
			processor.GetRecipientKeys().Add((object)new PgpKeyManager((value == null) ? null : ((byte[])value.Clone()), name));
		}

		/// <summary>
		/// Upper bound for Directory indexes: valid values run from 0 to this count minus 1.
		/// </summary>
		public int DirectoryCount()
		{
			return processor.GetRecipientKeys().Count;
		}

		public string GetDirectoryName(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetArmoredPublicKey();
		}

		public string GetDirectoryTitle(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetPublicKeyText();
		}

		public byte[] GetDirectoryBytes(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetKeyBytes();
		}

		/// <summary>
		/// Decodes with the processor's encoding name, like GetFileText.
		/// </summary>
		public string GetDirectoryText(int index)
		{
			try
			{
				return TextEncoder.GetString(((PgpKeyManager)processor.GetRecipientKeys()[index]).GetKeyBytes(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones non-null bytes before AddKeyBytes, as SetFileBytes does.
		/// </summary>
		public void SetDirectoryBytes(int index, byte[] value)
		{
			try
			{
				((PgpKeyManager)processor.GetRecipientKeys()[index]).AddKeyBytes((value == null) ? null : ((byte[])value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetDirectoryBytesRange(int index, byte[] value, int offset, int length)
		{
			try
			{
				((PgpKeyManager)processor.GetRecipientKeys()[index]).AddKeyBytes(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Uses StringHelper.ToBytes, unlike GetDirectoryText, which decodes with the processor's
		/// encoding name.
		/// </summary>
		public void SetDirectoryText(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetRecipientKeys()[index]).AddKeyBytes(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetDirectorySize(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetSubkeyText();
		}

		public string GetDirectoryDate(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetPrimaryText();
		}

		public string GetDirectoryCrc(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetSecretKeyText();
		}

		public string GetDirectoryFlag(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetSignatureText();
		}

		public string GetDirectorySource(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetKeyIdText();
		}

		/// <summary>
		/// Sets the recipient entry's key id; a failed cast or bad index is not wrapped.
		/// </summary>
		public void SetDirectorySource(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetRecipientKeys()[index]).SetKeyId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetDirectoryKey(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetSignerText();
		}

		public string GetDirectoryLabel(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetUserIdsText();
		}

		public int GetDirectoryIndex(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetUserIdCount();
		}

		public bool IsDirectoryLocked(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).IsEncryptionCapable();
		}

		public string GetDirectoryMode(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetRevokerText();
		}

		public bool IsDirectoryReadOnly(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).HasSecretKey();
		}

		public string GetDirectoryOwner(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetTrustText();
		}

		public int GetDirectoryLength(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetCreationTime();
		}

		public string GetDirectoryType(int index)
		{
			return ((PgpKeyManager)processor.GetRecipientKeys()[index]).GetFingerprintText();
		}

		public void SetDirectoryType(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetRecipientKeys()[index]).AddUserId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Verification-key list methods, again mirroring the File methods: same cloning, casting
		/// and PgpException wrapping.
		/// </summary>
		public void RemoveLinkAt(int index)
		{
			processor.GetVerificationKeys().RemoveAt(index);
		}

		public void ClearLinks()
		{
			processor.GetVerificationKeys().Clear();
		}

		/// <summary>
		/// Adds a verification entry from the string via the one-argument PgpKeyManager
		/// constructor.
		/// </summary>
		public void AddLink(string value)
		{
			processor.GetVerificationKeys().Add((object)new PgpKeyManager(value));
		}

		/// <summary>
		/// Clones a non-null array before storing it in a new PgpKeyManager.
		/// </summary>
		public void AddLinkBytes(byte[] value)
		{
			processor.GetVerificationKeys().Add((object)new PgpKeyManager((value == null) ? null : ((byte[])value.Clone())));
		}

		public void AddNamedLink(string value, string name)
		{
			processor.GetVerificationKeys().Add((object)new PgpKeyManager(value, name));
		}

		public void AddLinkFull(string first, string second, string third, string fourth)
		{
			processor.GetVerificationKeys().Add((object)new PgpKeyManager(first, second, third, fourth));
		}

		public void AddLinkBytesNamed(byte[] value, string name)
		{
			processor.GetVerificationKeys().Add((object)new PgpKeyManager((value == null) ? null : ((byte[])value.Clone()), name));
		}

		/// <summary>
		/// Count bounding valid Link indexes, from 0 to count minus 1.
		/// </summary>
		public int LinkCount()
		{
			return processor.GetVerificationKeys().Count;
		}

		public string GetLinkName(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetArmoredPublicKey();
		}

		public string GetLinkTitle(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetPublicKeyText();
		}

		public byte[] GetLinkBytes(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetKeyBytes();
		}

		/// <summary>
		/// Decodes with the processor's encoding name, like GetFileText.
		/// </summary>
		public string GetLinkText(int index)
		{
			try
			{
				return TextEncoder.GetString(((PgpKeyManager)processor.GetVerificationKeys()[index]).GetKeyBytes(), processor.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones non-null bytes before AddKeyBytes.
		/// </summary>
		public void SetLinkBytes(int index, byte[] value)
		{
			try
			{
				((PgpKeyManager)processor.GetVerificationKeys()[index]).AddKeyBytes((value == null) ? null : ((byte[])value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetLinkBytesRange(int index, byte[] value, int offset, int length)
		{
			try
			{
				((PgpKeyManager)processor.GetVerificationKeys()[index]).AddKeyBytes(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Uses StringHelper.ToBytes rather than the processor's encoding name.
		/// </summary>
		public void SetLinkText(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetVerificationKeys()[index]).AddKeyBytes(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetLinkSize(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetSubkeyText();
		}

		public string GetLinkDate(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetPrimaryText();
		}

		public string GetLinkCrc(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetSecretKeyText();
		}

		public string GetLinkFlag(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetSignatureText();
		}

		public string GetLinkSource(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetKeyIdText();
		}

		public void SetLinkSource(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetVerificationKeys()[index]).SetKeyId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetLinkKey(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetSignerText();
		}

		public string GetLinkLabel(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetUserIdsText();
		}

		public int GetLinkIndex(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetUserIdCount();
		}

		public bool IsLinkLocked(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).IsEncryptionCapable();
		}

		public string GetLinkMode(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetRevokerText();
		}

		public bool IsLinkReadOnly(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).HasSecretKey();
		}

		public string GetLinkOwner(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetTrustText();
		}

		public int GetLinkLength(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetCreationTime();
		}

		public string GetLinkType(int index)
		{
			return ((PgpKeyManager)processor.GetVerificationKeys()[index]).GetFingerprintText();
		}

		public void SetLinkType(int index, string value)
		{
			try
			{
				((PgpKeyManager)processor.GetVerificationKeys()[index]).AddUserId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetHashName()
		{
			return processor.GetDefaultHashAlgorithm();
		}

		/// <summary>
		/// The hash name string goes to SetDefaultHashAlgorithm as given; the constructor default
		/// is "SHA256".
		/// </summary>
		public void SetHashName(string value)
		{
			try
			{
				processor.SetDefaultHashAlgorithm(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the processor's ApplyConfig result for the given text; PgpException comes back
		/// as CryptoException.
		/// </summary>
		public string ComputeHash(string value)
		{
			try
			{
				return processor.ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The operation methods each call one processor routine: Commit runs Decrypt. None checks
		/// here that keys, streams or messages were set first.
		/// </summary>
		public void Commit()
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
		/// Refresh runs DecryptAndVerify and Rewind runs DecryptSkipVerify, so on this side the two
		/// differ only in that processor call.
		/// </summary>
		public void Refresh()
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
		/// Validate starts encryption through Encrypt; Compact below adds signing via
		/// EncryptAndSign.
		/// </summary>
		public void Validate()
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

		public void Rewind()
		{
			try
			{
				processor.DecryptSkipVerify();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Check calls Reset on the processor; this wrapper's listener field is kept.
		/// </summary>
		public void Check()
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
		/// The stream must convert to ByteStream2; a failed cast throws InvalidCastException, which
		/// the PgpException catch does not take.
		/// </summary>
		public void LoadFrom(Stream stream)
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
		/// Same cast rule as LoadFrom, for the processor's output stream.
		/// </summary>
		public void SaveTo(Stream stream)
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

		public void Compact()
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
		/// Expand runs SignDetached and Seal runs DecryptDetached; the SetHidden flag goes to
		/// SetDetached on the processor.
		/// </summary>
		public void Expand()
		{
			try
			{
				processor.SignDetached();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Seal()
		{
			try
			{
				processor.DecryptDetached();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Relay methods: the processor received this instance at construction, and each relay
		/// forwards its arguments to the matching listener method when a listener is set, or drops
		/// them otherwise.
		/// </summary>
		public virtual void WriteTokenCode(int code, string message)
		{
			if (listener != null)
			{
				listener.ReportStatus(code, message);
			}
		}

		/// <summary>
		/// Forwards name, path and files unchanged; the files array is handed over, not copied.
		/// </summary>
		public virtual void RaiseFiles(string name, string path, string[] files)
		{
			if (listener != null)
			{
				listener.ReportFiles(name, path, files);
			}
		}

		/// <summary>
		/// Arrays are reference objects, so a value a listener writes into cancel is visible to
		/// whoever raised the event.
		/// </summary>
		public virtual void RaiseBytes(long bytes, int percent, int total, bool[] cancel)
		{
			if (listener != null)
			{
				listener.ReportBytes(bytes, percent, total, cancel);
			}
		}

		public virtual void RaiseEntry(string name, string value)
		{
			if (listener != null)
			{
				listener.ReportEntry(name, value);
			}
		}

		public virtual void RaiseItem(string name, string value, string detail)
		{
			if (listener != null)
			{
				listener.ReportItem(name, value, detail);
			}
		}

		/// <summary>
		/// Error and warning reports reach ReportError and ReportWarning only when a listener is
		/// set.
		/// </summary>
		public virtual void RaiseError(string message)
		{
			if (listener != null)
			{
				listener.ReportError(message);
			}
		}

		public virtual void RaiseWarning(string message, int code)
		{
			if (listener != null)
			{
				listener.ReportWarning(message, code);
			}
		}
	}
}
