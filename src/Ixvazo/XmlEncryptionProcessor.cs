/*
 * Front end for XML encryption and decryption that holds all settings and runs the work in passes.
 * To encrypt, PopDepth has EncryptedDataEncryptor write the document with EncryptedData blocks to
 * a temporary file. EncryptedKeyInserter then reads that file back, inserts the EncryptedKey
 * elements queued in encryptedKeys and encryptedKeyPaths, and writes the result through this
 * object. To decrypt, GetIgnoreBadAttributePrefixes collects the EncryptedData and EncryptedKey
 * elements, parses them into EncryptedDataInfo lists and hands them with the keys to
 * EncryptedDataDecryptor. Settings come from setters or ApplyConfigProperty and are reset by
 * CloseTagNode.
 */
using System;

namespace Ixvazo
{
	internal sealed class XmlEncryptionProcessor : DefaultEncryptionHandler, IRangeReader, IKeyReader
	{
		private bool useOaep;
		private bool initialized;
		private CertificateManager2 decryptionKey;
		private CertificateManager2 recipientCertificate;
		private IRangeReader rangeReader;
		private ValueStack encryptedDataXml = new ValueStack();
		private ValueStack encryptedKeyXml = new ValueStack();
		private ByteBuffer3 symmetricKey = new ByteBuffer3();
		private TextBuffer recipient = new TextBuffer();
		private TextBuffer keyName = new TextBuffer();
		private ValueStack encryptedKeyPaths = new ValueStack();
		private ValueStack encryptedKeys = new ValueStack();
		private TextBuffer tempFile = new TextBuffer();
		private TextBuffer algorithm = new TextBuffer();
		private TextBuffer rsaHashAlgorithm = new TextBuffer();
		private TextBuffer mgfHashAlgorithm = new TextBuffer();
		private TextBuffer oaepParams = new TextBuffer();
		private ObjectList dataElements = new ObjectList();
		private ObjectList elements = new ObjectList();
		private ObjectList encryptedDataList = new ObjectList();
		private ObjectList encryptedKeyList = new ObjectList();
		/// <summary>
		/// An owner implementing IRangeReader receives the forwarded callbacks below; without one,
		/// they are dropped. A PgpException from the initial reset is swallowed, so construction
		/// still completes.
		/// </summary>
		public XmlEncryptionProcessor(object owner, object syncLock) : base(owner, syncLock)
		{
			if (owner is IRangeReader)
			{
				this.rangeReader = (IRangeReader)owner;
			}
			try
			{
				this.initialized = false;
				this.CloseTagNode();
			}
			catch (PgpException)
			{
			}
		}
		public override void WriteTokenCode(int code, string text)
		{
			if (this.rangeReader != null)
			{
				this.rangeReader.WriteTokenCode(code, text);
			}
		}
		public override void ReadKeyEntry(string name, int index, string value)
		{
			if (this.rangeReader != null)
			{
				this.rangeReader.ReadKeyEntry(name, index, value);
			}
		}
		public override void ReadRangeName(string name)
		{
			if (this.rangeReader != null)
			{
				this.rangeReader.ReadRangeName(name);
			}
		}
		public override void ReadRangeFlags(long position, int start, int count, bool[] flags)
		{
			if (this.rangeReader != null)
			{
				this.rangeReader.ReadRangeFlags(position, start, count, flags);
			}
		}
		/// <summary>
		/// GetSyncLock returns the recipient certificate and GetContext the decryption key. Calls
		/// written as ((XmlCryptoUtilities)this).GetContext() reach the inherited context instead.
		/// </summary>
		public CertificateManager2 GetSyncLock()
		{
			return this.recipientCertificate;
		}
		public void SetRecipientCertificate(CertificateManager2 certificate)
		{
			this.recipientCertificate = certificate;
		}
		public CertificateManager2 GetContext()
		{
			return this.decryptionKey;
		}
		public void SetDecryptionKey(CertificateManager2 certificate)
		{
			this.decryptionKey = certificate;
		}
		public ObjectList GetDataElementList()
		{
			return this.dataElements;
		}
		/// <summary>
		/// GetLastError returns the symmetric key bytes. IsLegacyPlatformSecurity returns the
		/// EncryptedElementInfo list to encrypt; an empty list encrypts the document root as one
		/// unit.
		/// </summary>
		public byte[] GetLastError()
		{
			return this.symmetricKey.GetBytes();
		}
		public ObjectList IsLegacyPlatformSecurity()
		{
			return this.elements;
		}
		public void SetSymmetricKeyBytes(byte[] key)
		{
			this.symmetricKey.SetBytes(key);
		}
		/// <summary>
		/// The default namespace value is the content encryption algorithm name, TripleDesName
		/// after a reset. IsEncrypted selects OAEP for key transport.
		/// </summary>
		public override string GetDefaultNamespace()
		{
			return this.algorithm.GetText();
		}
		public override void SetDefaultNamespace(string value)
		{
			this.algorithm.SetText(value);
		}
		public override void SetIsEncrypted(bool value)
		{
			this.useOaep = value;
		}
		public override bool IsEncrypted()
		{
			return this.useOaep;
		}
		/// <summary>
		/// The recipient is written as KeyName. keyName is the XPath where a separate EncryptedKey
		/// is placed; when it is empty, the key stays inside EncryptedData.
		/// </summary>
		public override void SetRecipient(string value)
		{
			this.recipient.SetText(value);
		}
		public override string GetRecipient()
		{
			return this.recipient.GetText();
		}
		public override void SetKeyName(string value)
		{
			this.keyName.SetText(value);
		}
		public override string GetKeyName()
		{
			return this.keyName.GetText();
		}
		public void CipherUriToAlgorithmName(string value)
		{
			this.rsaHashAlgorithm.SetText(value);
		}
		public string GetTreatEntityAsText()
		{
			return this.rsaHashAlgorithm.GetText();
		}
		public string Mgf1HashAlgorithm()
		{
			return this.mgfHashAlgorithm.GetText();
		}
		public void ParseInt(string value)
		{
			this.mgfHashAlgorithm.SetText(value);
		}
		public string GetCharCount()
		{
			return this.oaepParams.GetText();
		}
		public void ElementTypeToIndex(string value)
		{
			this.oaepParams.SetText(value);
		}
		/// <summary>
		/// Encrypts in two passes with progress reported at 0 and 100 around them. The temporary
		/// file is deleted in finally, even when a pass throws.
		/// </summary>
		public void PopDepth()
		{
			base.NotifyInfo("Starting to encrypt XML.");
			this.GetOutputText();
			try
			{
				this.CreateTempFileName(this.tempFile);
				this.ProcessRange(0, 100, 0, 0);
				this.RunEncryptor();
				this.InsertEncryptedKeys();
				this.ProcessRange(0, 100, 100, 0);
			}
			finally
			{
				base.NotifyInfo("Finished encrypting XML.");
				this.DeleteFileQuietly(this.tempFile.GetText());
				this.tempFile.Clear();
			}
		}
		/// <summary>
		/// When input comes from a stream or readProgressEvent is set, a temporary input path is
		/// set first. Afterwards that file is deleted and the input path is cleared.
		/// </summary>
		public void GetIgnoreBadAttributePrefixes()
		{
			base.NotifyInfo("Starting to decrypt XML.");
			this.GetOutputText();
			TextBuffer inputFile = null;
			try
			{
				if (this.InputStream != null || this.readProgressEvent)
				{
					inputFile = new TextBuffer();
					this.CreateTempFileName(inputFile);
					this.SetInputPath(inputFile.GetText());
				}
				this.ProcessRange(0, 100, 0, 0);
				this.LoadEncryptedData();
				this.RunDecryptor();
				this.ProcessRange(0, 100, 100, 0);
			}
			finally
			{
				base.NotifyInfo("Finished decrypting XML.");
				if (inputFile != null)
				{
					this.DeleteFileQuietly(((XmlOutputWriter)this).IsPlatformSecurityEnabled());
					this.SetInputPath("");
				}
			}
		}
		/// <summary>
		/// Recreates any missing collection, then resets every setting. The algorithm becomes
		/// TripleDesName, the RSA and MGF1 hashes become SHA1, and OAEP is off. The decryption key,
		/// symmetric key, recipient, key paths and lists are cleared, while the recipient
		/// certificate and range reader are kept.
		/// </summary>
		public override void CloseTagNode()
		{
			base.CloseTagNode();
			if (this.encryptedKeyXml == null)
			{
				this.encryptedKeyXml = new ValueStack();
			}
			if (this.encryptedDataXml == null)
			{
				this.encryptedDataXml = new ValueStack();
			}
			if (this.dataElements == null)
			{
				this.dataElements = new ObjectList();
			}
			if (this.elements == null)
			{
				this.elements = new ObjectList();
			}
			if (this.encryptedDataList == null)
			{
				this.encryptedDataList = new ObjectList();
			}
			if (this.encryptedKeyList == null)
			{
				this.encryptedKeyList = new ObjectList();
			}
			if (this.symmetricKey == null)
			{
				this.symmetricKey = new ByteBuffer3();
			}
			if (this.recipient == null)
			{
				this.recipient = new TextBuffer();
			}
			if (this.encryptedKeyPaths == null)
			{
				this.encryptedKeyPaths = new ValueStack();
			}
			if (this.encryptedKeys == null)
			{
				this.encryptedKeys = new ValueStack();
			}
			if (this.keyName == null)
			{
				this.keyName = new TextBuffer();
			}
			if (this.tempFile == null)
			{
				this.tempFile = new TextBuffer();
			}
			if (this.algorithm == null)
			{
				this.algorithm = new TextBuffer();
			}
			if (this.rsaHashAlgorithm == null)
			{
				this.rsaHashAlgorithm = new TextBuffer();
			}
			if (this.mgfHashAlgorithm == null)
			{
				this.mgfHashAlgorithm = new TextBuffer();
			}
			if (this.oaepParams == null)
			{
				this.oaepParams = new TextBuffer();
			}
			this.decryptionKey = null;
			this.useOaep = false;
			this.algorithm.SetText(TripleDesName);
			this.encryptedKeyXml.Clear();
			this.encryptedDataXml.Clear();
			this.encryptedKeyPaths.Clear();
			this.encryptedKeys.Clear();
			this.rsaHashAlgorithm.SetText("SHA1");
			this.mgfHashAlgorithm.SetText("SHA1");
			this.oaepParams.Clear();
			this.dataElements.Clear();
			this.elements.Clear();
			this.encryptedDataList.Clear();
			this.encryptedKeyList.Clear();
			this.symmetricKey.Reset();
			this.recipient.Clear();
			this.keyName.Clear();
			this.tempFile.Clear();
			((NamespaceWriter)this).SetMode(2);
		}
		/// <summary>
		/// Collects EncryptedData and EncryptedKey XML with EncryptedElementFinder and throws 609
		/// when no EncryptedData exists. Each collected item is parsed into a new
		/// EncryptedDataInfo, and the second argument of LoadFromXml marks key elements.
		/// </summary>
		private void LoadEncryptedData()
		{
			EncryptedElementFinder finder = new EncryptedElementFinder();
			this.ReadAhead(5);
			this.WriteBits(20);
			finder.SetContext(((XmlCryptoUtilities)this).GetContext());
			finder.CopySettingsFrom(this);
			finder.FindEncryptedElements(this.encryptedDataXml, this.encryptedKeyXml);
			if (this.encryptedDataXml.Count() == 0)
			{
				throw new PgpException(609, "Required element \"<EncryptedData>\" is missing.");
			}
			this.encryptedDataList.Clear();
			this.encryptedKeyList.Clear();
			this.ReadAhead(25);
			this.WriteBits(40);
			for (int i = 0; i < this.encryptedDataXml.Count(); i++)
			{
				EncryptedDataInfo info = new EncryptedDataInfo();
				this.encryptedDataList.Add((object)info);
				EncryptedDataInfo added = (EncryptedDataInfo)this.encryptedDataList.GetItem(this.encryptedDataList.GetCount() - 1);
				// Each item gets an equal slice of 15 (10 for keys) using integer division, so
				// with 4 items item 1 spans 3 to 7. The count is non-zero whenever the loop runs.
				int start = 15 * i / this.encryptedDataXml.Count();
				int end = 15 * (i + 1) / this.encryptedDataXml.Count();
				base.ProcessWithFlag(start, 0);
				added.LoadFromXml(this.encryptedDataXml.ItemAsText(i), false);
				base.ProcessWithFlag(end, 0);
			}
			this.ReadAhead(45);
			this.WriteBits(55);
			for (int i = 0; i < this.encryptedKeyXml.Count(); i++)
			{
				EncryptedDataInfo info = new EncryptedDataInfo();
				this.encryptedKeyList.Add((object)info);
				EncryptedDataInfo added = (EncryptedDataInfo)this.encryptedKeyList.GetItem(this.encryptedKeyList.GetCount() - 1);
				int start = 10 * i / this.encryptedKeyXml.Count();
				int end = 10 * (i + 1) / this.encryptedKeyXml.Count();
				base.ProcessWithFlag(start, 0);
				added.LoadFromXml(this.encryptedKeyXml.ItemAsText(i), true);
				base.ProcessWithFlag(end, 0);
			}
		}
		/// <summary>
		/// The encryptor writes to the temporary file set through its XmlOutputWriter ApplyConfig,
		/// which differs from the encryptor's own ApplyConfig used for OAEP parameters. Run
		/// replaces the contents of both key stacks.
		/// </summary>
		private void RunEncryptor()
		{
			EncryptedDataEncryptor encryptor = new EncryptedDataEncryptor();
			this.SetStartProgress(5);
			this.SetEndProgress(70);
			encryptor.SetContext(((XmlCryptoUtilities)this).GetContext());
			encryptor.CopySettingsFrom(this);
			((XmlOutputWriter)encryptor).ApplyConfig(this.tempFile.GetText());
			encryptor.DigestNameToIndex(this.mgfHashAlgorithm.GetText());
			encryptor.SetKeyEncryptionMethod(this.rsaHashAlgorithm.GetText());
			encryptor.ApplyConfig(this.oaepParams.GetText());
			encryptor.Run((DefaultEncryptionHandler)this, this.elements, this.symmetricKey, this.recipientCertificate, this.encryptedKeys, this.encryptedKeyPaths);
		}
		/// <summary>
		/// Runs after RunEncryptor, because it reads the temporary file and the key stacks that the
		/// encryptor filled.
		/// </summary>
		private void InsertEncryptedKeys()
		{
			EncryptedKeyInserter inserter = new EncryptedKeyInserter();
			this.SetStartProgress(75);
			this.SetEndProgress(95);
			this.SetValidateInput(true);
			inserter.SetContext(((XmlCryptoUtilities)this).GetContext());
			inserter.DigestNameToIndex(this.tempFile.GetText());
			inserter.InsertKeys(this, this.encryptedKeys, this.encryptedKeyPaths);
		}
		/// <summary>
		/// Decrypts using the parsed lists, the symmetric key and the decryption key, with this
		/// object as the owning handler.
		/// </summary>
		private void RunDecryptor()
		{
			EncryptedDataDecryptor decryptor = new EncryptedDataDecryptor();
			this.ReadAhead(60);
			this.WriteBits(95);
			this.SetValidateInput(true);
			decryptor.SetContext(((XmlCryptoUtilities)this).GetContext());
			decryptor.CopySettingsFrom(this);
			decryptor.Decrypt((DefaultEncryptionHandler)this, this.encryptedDataList, this.encryptedKeyList, this.symmetricKey, this.decryptionKey);
		}
		/// <summary>
		/// Handles the encryption-specific properties. A property without a value returns the
		/// current setting, and one with a value stores it and returns an empty string. KeyName
		/// sets the recipient, EncryptedKeyXPath sets the key placement path, and the OAEP-prefixed
		/// names are aliases. Any other property goes to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("KeyName"))
			{
				if (property.IsValueless())
				{
					return this.GetRecipient();
				}
				this.SetRecipient(property.GetRawValue());
			}
			else if (property.IsNamed("EncryptedKeyXPath"))
			{
				if (property.IsValueless())
				{
					return this.keyName.GetText();
				}
				this.keyName.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("RSAHashAlgorithm") || property.IsNamed("OAEPRSAHashAlgorithm"))
			{
				if (property.IsValueless())
				{
					return this.GetTreatEntityAsText() != null ? this.GetTreatEntityAsText() : "";
				}
				this.CipherUriToAlgorithmName(property.GetRawValue());
			}
			else if (property.IsNamed("MGF1HashAlgorithm") || property.IsNamed("OAEPMGF1HashAlgorithm"))
			{
				if (property.IsValueless())
				{
					return this.Mgf1HashAlgorithm() != null ? this.Mgf1HashAlgorithm() : "";
				}
				this.ParseInt(property.GetRawValue());
			}
			else if (property.IsNamed("OAEPParams"))
			{
				if (property.IsValueless())
				{
					return this.GetCharCount() != null ? this.GetCharCount() : "";
				}
				this.ElementTypeToIndex(property.GetRawValue());
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}
	}
}
