/*
 * Streams an XML document and replaces chosen elements, or their content, with XML Encryption
 * EncryptedData markup. Run takes the element list, key material and two output stacks from the
 * owning handler. It gives the base writer the comma-joined XPaths to match and drives the stream,
 * and each event then comes back through DispatchDefault. A matched opening event calls
 * BeginEncryptedData, which prepares the key, optionally wraps it in an EncryptedKey and writes
 * the EncryptedData opening tag. Events inside go to the encryptor, FinishEncryptedData closes the
 * markup once every XPath of that element has closed, and FinishWrite rejects the run if any
 * listed element was never finished.
 */
using System;

namespace Ixvazo
{
	internal sealed class EncryptedDataEncryptor : DefaultEncryptionHandler
	{
		private DefaultEncryptionHandler handler;
		private ObjectList elements;
		private ByteBuffer3 symmetricKey;
		private CertificateManager2 recipientCertificate;
		/// <summary>
		/// These two stacks are filled in parallel by BeginEncryptedData: entry i of encryptedKeys
		/// is EncryptedKey XML to be placed at the XPath in entry i of encryptedKeyPaths. Run
		/// clears both, so earlier contents of the caller's stacks are lost.
		/// </summary>
		private ValueStack encryptedKeys;
		private ValueStack encryptedKeyPaths;
		/// <summary>
		/// Index into elements of the element whose EncryptedData is open. It is -1 when none is
		/// open, and also when the match came from the "/" path used for an empty list.
		/// </summary>
		private int currentIndex;
		private bool insideEncryptedElement;
		/// <summary>
		/// Content type of the open element: 0 encrypts the whole element including its own tags,
		/// and 1 keeps the matched tags in clear and encrypts only what lies between them. Outside
		/// any element it is -1.
		/// </summary>
		private int contentType;
		/// <summary>
		/// Holds one int per entry in elements, set to 1 when that element's EncryptedData is
		/// finished. FinishWrite throws for any entry still 0.
		/// </summary>
		private ValueStack foundElements = new ValueStack();
		private TextBuffer closedElements = new TextBuffer();
		private DataEncryptor encryptor = new DataEncryptor();
		private EncryptedDataInfo encryptedData = new EncryptedDataInfo();
		private TextBuffer outputLog = new TextBuffer();
		/// <summary>
		/// The RSA digest name, the MGF1 digest name and the OAEP parameters as hex text. They are
		/// set through the public setters at the end of the class and must be set before Run,
		/// because BeginEncryptedData reads them.
		/// </summary>
		private TextBuffer rsaHashAlgorithm = new TextBuffer();
		private TextBuffer mgfHashAlgorithm = new TextBuffer();
		private TextBuffer oaepParams = new TextBuffer();
		public EncryptedDataEncryptor() : base(null, new object())
		{
		}
		/// <summary>
		/// key is used as the content key when it is non-empty. When certificate is given, the
		/// content key is also RSA-wrapped into an EncryptedKey.
		/// </summary>
		public void Run(DefaultEncryptionHandler parent, ObjectList elementList, ByteBuffer3 key, CertificateManager2 certificate, ValueStack keys, ValueStack keyPaths)
		{
			this.ParseLong("Starting to generate EncryptedData content.");
			this.ParseLong(this.FormatOne("Output file path: {0}.", ((XmlOutputWriter)this).GetSyncLock()));
			this.handler = parent;
			this.elements = elementList;
			this.symmetricKey = key;
			this.recipientCertificate = certificate;
			this.encryptedKeyPaths = keyPaths;
			this.encryptedKeys = keys;
			this.currentIndex = -1;
			this.insideEncryptedElement = false;
			this.contentType = -1;
			// foundElements is rebuilt with one zero flag per element, so a repeated Run starts
			// with nothing marked as found.
			int elementCount = this.elements.GetCount();
			this.foundElements.Clear();
			keyPaths.Clear();
			keys.Clear();
			this.foundElements.RemoveItem(elementCount);
			this.closedElements.Clear();
			this.outputLog.Clear();
			TextBuffer paths;
			for (int i = 0; i < this.foundElements.Count(); i++)
			{
				this.foundElements.InsertInt(i, 0);
			}
			// Builds the match list. Elements with XPaths "/a" and "/b,/c" give "/a,/b,/c". With
			// no elements "/" is used, so the whole document becomes one EncryptedData with an
			// empty Id.
			paths = new TextBuffer();
			for (int i = 0; i < this.elements.GetCount(); i++)
			{
				EncryptedElementInfo element = (EncryptedElementInfo)this.elements.GetItem(i);
				if (paths.Length() > 0)
				{
					paths.Append(",");
				}
				paths.Append(element.GetXPath());
			}
			if (this.elements.GetCount() == 0)
			{
				paths.Append("/");
			}
			// base.ApplyConfig is called explicitly because this class's own public ApplyConfig
			// stores the OAEP parameters instead.
			base.ApplyConfig(paths.GetText());
			((NamespaceWriter)this).SetMode(2);
			base.ProcessWithFlag(0, 0);
			this.WriteFromSources();
			base.ProcessWithFlag(100, 0);
			this.ParseLong("EncryptedData content generated.");
			this.LogEncryptedXml();
		}
		private void LogEncryptedXml()
		{
			base.NotifyError("EncryptedData XML:");
			base.NotifyError(this.outputLog.GetText());
			this.outputLog.Clear();
		}
		/// <summary>
		/// Returns the index of the first element whose comma-separated XPath list contains xPath
		/// by exact ordinal match, or -1. For elements "/a" and "/b,/c", "/c" yields 1 and "/d"
		/// yields -1.
		/// </summary>
		private int FindElementIndex(string xPath)
		{
			for (int i = 0; i < this.elements.GetCount(); i++)
			{
				EncryptedElementInfo element = (EncryptedElementInfo)this.elements.GetItem(i);
				ValueStack parts = new ValueStack();
				base.WriteNonEmptyTokens(element.GetXPath(), ",", parts);
				for (int j = 0; j < parts.Count(); j++)
				{
					if (((SecurityProvider)this).CompareOrdinal(parts.ItemAsText(j), xPath) == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}
		protected internal override void DispatchDefault(int kind, string content, string name, string prefix, string namespaceUri)
		{
			this.SeekAndProcess(StringHelper.GetBytes(content).Length, 0);
			NameMap nameMap = base.IsPlatformSecurityEnabled();
			int index = -1;
			int type = 0;
			string xPath = null;
			// Only events that the base writer reports as matching a configured XPath are looked
			// up. A "/" match with an empty element list leaves index at -1 and type at 0.
			bool matched = nameMap != null && nameMap.GetMatched();
			if (matched)
			{
				xPath = ((NamespaceWriter)this).GetSyncLock();
				index = this.FindElementIndex(xPath);
			}
			if (index != -1)
			{
				type = ((EncryptedElementInfo)this.elements.GetItem(index)).GetContentType();
			}
			bool dispatched = false;
			// An opening event on a match starts an EncryptedData block unless one is already
			// open. For content type 1, the element's own opening tag is written in clear first,
			// so the EncryptedData ends up inside it. A match that belongs to a different element
			// while a block is open throws 610.
			if (kind == 1)
			{
				if (matched)
				{
					if (!this.insideEncryptedElement)
					{
						this.insideEncryptedElement = true;
						this.currentIndex = index;
						this.contentType = type;
						if (this.contentType == 1)
						{
							base.DispatchDefault(kind, content, name, prefix, namespaceUri);
							dispatched = true;
						}
						this.ParseLong(this.FormatOne("Current XML element matches encrypted data, XML element: {0}.", xPath));
						this.BeginEncryptedData();
					}
					else if (this.currentIndex != index)
					{
						throw new PgpException(610, "Invalid encrypted data.");
					}
				}
			}
			// For type 0, every event while the block is open is encrypted, including the
			// element's closing tag, so that tag goes into the ciphertext before the block closes
			// below. For type 1, matched opening and closing events stay out of the ciphertext.
			bool encrypted = false;
			if (this.insideEncryptedElement)
			{
				if (this.contentType == 0)
				{
					encrypted = true;
				}
				else if (this.contentType == 1)
				{
					encrypted = !matched || kind != 1 && !(kind == 2);
				}
				if (encrypted)
				{
					this.EncryptContent(content);
				}
			}
			// On a matched closing event the XPath is recorded. When AllElementsClosed reports the
			// element complete, the found flag is set for a real index, the closing markup is
			// written and the state returns to idle. For type 1, the element's closing tag is then
			// written in clear by the final dispatch, after the EncryptedData closing tags.
			if (kind == 2)
			{
				if (matched)
				{
					if (this.closedElements.Length() > 0)
					{
						this.closedElements.Append(",");
					}
					this.closedElements.Append(xPath);
					if (this.AllElementsClosed())
					{
						this.closedElements.Clear();
						if (this.currentIndex != -1)
						{
							this.foundElements.InsertInt(this.currentIndex, 1);
						}
						this.FinishEncryptedData();
						this.ParseLong(this.FormatOne("XML element \"{0}\" encrypted data generated.", xPath));
						this.currentIndex = -1;
						this.insideEncryptedElement = false;
					}
				}
			}
			// Events that were neither encrypted nor already written pass to the base writer
			// unchanged.
			if (!encrypted && !dispatched)
			{
				base.DispatchDefault(kind, content, name, prefix, namespaceUri);
			}
		}
		/// <summary>
		/// Picks a length from the algorithm name: TripleDesName and Aes128Name give 128 bits (16
		/// bytes), DesName 64 (8), Aes192Name 192 (24), and any other name 256 (32). The key buffer
		/// is reset and refilled with whatever XmlSignatureHelper.AppendInt leaves in a fresh
		/// buffer for that byte count.
		/// </summary>
		private void GenerateRandomKey(string algorithm, ByteBuffer3 key)
		{
			int keySize = 0;
			if (XmlCryptoUtilities.CompareOrdinal(algorithm, TripleDesName) || XmlCryptoUtilities.CompareOrdinal(algorithm, Aes128Name))
			{
				keySize = 128;
			}
			else if (XmlCryptoUtilities.CompareOrdinal(algorithm, DesName))
			{
				keySize = 64;
			}
			else if (XmlCryptoUtilities.CompareOrdinal(algorithm, Aes192Name))
			{
				keySize = 192;
			}
			else
			{
				keySize = 256;
			}
			keySize /= 8;
			TextBuffer randomBytes = new TextBuffer();
			key.Reset();
			XmlSignatureHelper.AppendInt(randomBytes, keySize);
			key.AppendBytes(randomBytes.GetBytes(), randomBytes.Length());
		}
		/// <summary>
		/// Runs once per element, on its opening event. Key order: a non-empty symmetricKey first,
		/// otherwise a generated key when a recipient certificate exists. Without a certificate, an
		/// empty symmetricKey throws 612.
		/// </summary>
		private void BeginEncryptedData()
		{
			EncryptedElementInfo element = null;
			if (this.currentIndex != -1)
			{
				element = (EncryptedElementInfo)this.elements.GetItem(this.currentIndex);
			}
			// The handler's default namespace value holds the content encryption algorithm name.
			// It drives the key size, the Algorithm URI and the encryptor.
			string algorithm = this.handler.GetDefaultNamespace();
			TextBuffer keyXml = new TextBuffer();
			// encryptedData is reused for every element, so it is reset before its Id and MimeType
			// are set. With no element index, the Id is cleared.
			this.encryptedData.CloseOpenElement();
			if (this.currentIndex == -1)
			{
				this.encryptedData.Id.SetText("");
			}
			else
			{
				this.encryptedData.Id.SetText(element.GetNamespace());
				this.encryptedData.MimeType.SetText(element.GetEncryptionDetail());
			}
			ByteBuffer3 key = null;
			ByteBuffer3 generatedKey = new ByteBuffer3();
			if (this.symmetricKey.GetLength() > 0)
			{
				key = this.symmetricKey;
			}
			else if (this.recipientCertificate != null)
			{
				this.ParseLong("SymmetricKey is empty, generating SymmetricKey using random bytes.");
				this.GenerateRandomKey(algorithm, generatedKey);
				key = generatedKey;
			}
			TextBuffer dataXml;
			// With a certificate, the content key goes through RsaOperation with OAEP on or off
			// per the handler. MGF1 and the digest default to SHA1 when unset, and the result is
			// base64-encoded as the cipher value.
			if (this.recipientCertificate != null)
			{
				this.ParseLong("Starting to encrypt SymmetricKey using RecipientCert.");
				this.ParseLong(this.FormatOne("Algorithm: RSA. Using OAEP: {0}", this.handler.IsEncrypted() ? "True" : "False"));
				TextBuffer cipherValue = new TextBuffer();
				RsaOperation rsa = new RsaOperation(null, new object());
				rsa.SetRecipientCertificate(this.recipientCertificate);
				rsa.SetUseOaep(this.handler.IsEncrypted());
				rsa.SetDataBuffer(key.GetBytes());
				if (this.mgfHashAlgorithm.Length() > 0)
				{
					rsa.SetMgf1HashAlgorithm(this.mgfHashAlgorithm.GetText());
				}
				else
				{
					rsa.SetMgf1HashAlgorithm("SHA1");
				}
				if (this.rsaHashAlgorithm.Length() > 0)
				{
					rsa.SetHashAlgorithmId(((XmlCryptoUtilities)this).DigestNameToIndex(this.rsaHashAlgorithm.GetText()));
				}
				else
				{
					rsa.SetHashAlgorithmId(((XmlCryptoUtilities)this).DigestNameToIndex("SHA1"));
				}
				if (this.oaepParams.Length() > 0)
				{
					rsa.SetOaepLabel(this.oaepParams.GetText());
				}
				rsa.DecryptData();
				ByteBuffer3 result = new ByteBuffer3();
				result.SetBytes(rsa.GetResultData());
				cipherValue.SetText(StringHelper.BytesToString(StringHelper.EncodeBase64(result.GetBytes(), false)));
				this.ParseLong("SymmetricKey encrypted.");
				this.NotifyError(this.FormatOne("Cipher value: {0}", cipherValue.GetText()));
				// The EncryptedKey names the recipient when one is set and references the
				// element's namespace value, which is also the EncryptedData Id. DigestMethod and
				// MgfAlgorithm appear only when set explicitly, although SHA1 is used above when
				// they are not.
				EncryptedDataInfo encryptedKey = new EncryptedDataInfo();
				encryptedKey.IsEncryptedKey = true;
				if (this.GetLength(this.handler.GetRecipient()) > 0)
				{
					encryptedKey.KeyInfo.KeyName.SetText(this.handler.GetRecipient());
				}
				if (this.currentIndex != -1 && this.GetLength(element.GetNamespace()) > 0)
				{
					encryptedKey.ReferenceUris.PushString(element.GetNamespace());
				}
				encryptedKey.Algorithm.SetText(this.handler.IsEncrypted() ? RsaOaepMgf1pUri : RsaPkcs1Uri);
				if (this.rsaHashAlgorithm.Length() > 0)
				{
					TextBuffer digestUri = new TextBuffer();
					this.MapDigestNameToUri(this.rsaHashAlgorithm.GetText(), digestUri);
					encryptedKey.DigestMethod.SetText(digestUri.GetText());
				}
				if (this.mgfHashAlgorithm.Length() > 0)
				{
					TextBuffer mgfUri = new TextBuffer();
					XmlCryptoUtilities.MapDigestNameToMgfUri(this.mgfHashAlgorithm.GetText(), mgfUri);
					encryptedKey.MgfAlgorithm.SetText(mgfUri.GetText());
				}
				// The OAEP parameters are kept as hex text. The element receives the decoded
				// bytes, while the RSA operation received the text as given.
				if (this.oaepParams.Length() > 0)
				{
					TextBuffer label = new TextBuffer();
					XmlSignatureHelper.DecodeHex(this.oaepParams.GetText(), label);
					encryptedKey.OaepParams.Clear();
					encryptedKey.OaepParams.AppendData(label.GetBytes(), label.Length());
				}
				encryptedKey.CipherValue.SetText(cipherValue.GetText());
				encryptedKey.WriteTo(keyXml);
				this.ParseLong("EncryptedKey element generated.");
				this.NotifyError(this.FormatOne("EncryptedKey element: {0}", keyXml.GetText()));
				// With no key XPath on the handler, the EncryptedKey is embedded in the
				// EncryptedData KeyInfo. Otherwise it is queued with that XPath for
				// EncryptedKeyInserter to place in a second pass. On XmlEncryptionProcessor, that
				// XPath is the EncryptedKeyXPath property.
				if (this.GetLength(this.handler.GetKeyName()) == 0)
				{
					this.encryptedData.KeyInfo.ExtraXml.SetText(keyXml.GetText());
				}
				else
				{
					this.encryptedKeys.PushString(keyXml.GetText());
					this.encryptedKeyPaths.PushString(this.handler.GetKeyName());
				}
			}
			else
			{
				// Without a certificate only a preset key works, and the recipient name, if any,
				// goes straight into KeyInfo as KeyName.
				if (this.symmetricKey.GetLength() == 0)
				{
					throw new PgpException(612, "SymmetricKey or RecipientCert must be set.");
				}
				key = this.symmetricKey;
				if (this.GetLength(this.handler.GetRecipient()) > 0)
				{
					this.encryptedData.KeyInfo.KeyName.SetText(this.handler.GetRecipient());
				}
			}
			// The opening tag is written through WriteDefault so it is also captured for the log.
			// Only after that is the encryptor initialized with the chosen key and algorithm.
			this.CipherNameToUri(algorithm, this.encryptedData.Algorithm);
			this.ElementIndexToUri(this.contentType, this.encryptedData.EncryptionType);
			this.encryptedData.IsEncryptedKey = false;
			dataXml = new TextBuffer();
			this.encryptedData.WriteOpeningTag(dataXml);
			this.WriteDefault(0, dataXml.GetText());
			this.encryptor.Initialize((NamespaceWriter)this, key, algorithm);
		}
		private void EncryptContent(string content)
		{
			this.encryptor.GetLength(content);
		}
		private void FinishEncryptedData()
		{
			TextBuffer closingXml = new TextBuffer();
			this.encryptor.GetConfiguration();
			this.encryptedData.WriteClosingTags(closingXml);
			this.WriteDefault(0, closingXml.GetText());
		}
		/// <summary>
		/// Reports whether every XPath of the open element has closed; "/" or a -1 index completes
		/// on the first matched close. Otherwise both lists are split, the counts must match, and
		/// each expected XPath must appear among the closed ones. For expected "/a,/b": after "/a"
		/// the counts are 1 and 2, so it returns false. After "/a,/b" both flags are 1 and it
		/// returns true. "/a,/a" matches the count but leaves "/b" at 0, so it returns false.
		/// </summary>
		private bool AllElementsClosed()
		{
			if (this.closedElements.IsEqualTo("/") || this.currentIndex == -1)
			{
				return true;
			}
			ValueStack closed = new ValueStack();
			ValueStack expected = new ValueStack();
			ValueStack flags = new ValueStack();
			EncryptedElementInfo element = (EncryptedElementInfo)this.elements.GetItem(this.currentIndex);
			this.WriteNonEmptyTokens(this.closedElements.GetText(), ",", closed);
			this.WriteNonEmptyTokens(element.GetXPath(), ",", expected);
			if (expected.Count() != closed.Count())
			{
				return false;
			}
			flags.RemoveItem(expected.Count());
			for (int i = 0; i < flags.Count(); i++)
			{
				flags.InsertInt(i, 0);
			}
			for (int i = 0; i < closed.Count(); i++)
			{
				int position = expected.IndexOf(closed.ItemAsText(i));
				if (position != -1)
				{
					flags.InsertInt(position, 1);
				}
			}
			for (int i = 0; i < flags.Count(); i++)
			{
				if (flags.ItemAsInt(i) == 0)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Runs at the end of the stream. Any listed element whose EncryptedData was never finished
		/// raises 610 naming its XPath, before the base writer finishes.
		/// </summary>
		protected internal override void FinishWrite()
		{
			for (int i = 0; i < this.foundElements.Count(); i++)
			{
				if (this.foundElements.ItemAsInt(i) == 0)
				{
					EncryptedElementInfo element = (EncryptedElementInfo)this.elements.GetItem(i);
					throw new PgpException(610, this.FormatOne("Failed to encrypt data: Cannot find XMLElement: \"{0}\".", element.GetXPath()));
				}
			}
			base.FinishWrite();
		}
		/// <summary>
		/// Each written fragment is copied into outputLog when the context log level is 3, so that
		/// LogEncryptedXml can emit it after Run.
		/// </summary>
		protected internal override void WriteDefault(int kind, string text)
		{
			if (((XmlCryptoUtilities)this).GetContext() != null && ((XmlCryptoUtilities)this).GetContext().GetLogLevel() == 3)
			{
				this.outputLog.Append(text);
			}
			base.WriteDefault(kind, text);
		}
		/// <summary>
		/// The accessors pair up on three settings: SetKeyEncryptionMethod and GetCharCount on the
		/// RSA digest name, DigestNameToIndex and IsReady on the MGF1 digest name, and ApplyConfig
		/// and GetResultBytes on the hex OAEP parameters.
		/// </summary>
		public void SetKeyEncryptionMethod(string value)
		{
			this.rsaHashAlgorithm.SetText(value);
		}
		public string GetCharCount()
		{
			return this.rsaHashAlgorithm.GetText();
		}
		public string IsReady()
		{
			return this.mgfHashAlgorithm.GetText();
		}
		public void DigestNameToIndex(string value)
		{
			this.mgfHashAlgorithm.SetText(value);
		}
		public string GetResultBytes()
		{
			return this.oaepParams.GetText();
		}
		public void ApplyConfig(string value)
		{
			this.oaepParams.SetText(value);
		}
	}
}
