/*
 * Wraps one certificate taken from a store of a kind chosen by an integer store type, and exposes
 * its fields, extensions, keys, fingerprints and chain. Constructors record the store bytes,
 * password and key alias, apply newline-separated config text, and then LoadCertificate opens an
 * IMessageSession through CreateStore and finds the certificate by thumbprint or by subject. For
 * store types other than 0 and 1, a CertificateStore2 over the same bytes is also loaded; PFX
 * export and chain building use it. Once a certificate is loaded the store setters refuse changes,
 * and the extension setters depend on the writable flag, which only the parameterless constructor
 * and SetWritable turn on. Dispose closes the store, after which the getters guarded on the store
 * return empty values.
 */
using System;
using System.Text;
using System.Collections;

namespace Ixvazo
{
    internal sealed class CertificateManager2:AtomBase,IStringSource,IDisposable
    {
		/// <summary>
		/// Composite format with six arguments: argument 0 is padded to two digits, argument 1 is
		/// inserted as is, argument 2 is padded to four digits, and arguments 3 to 5 are padded to
		/// two digits each.
		/// </summary>
		public const String DateTimeFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";
		/// <summary>
		/// Builds a new four-element array on every call, so a caller that edits the result does
		/// not change what later calls return.
		/// </summary>
		string[] IStringSource.GetStrings() {
			String[] W = {"StoreType","Store","StorePassword","Subject"};
			return W;
		}

		bool IStringSource.HasStrings() {
			return true;
		}
		/// <summary>
		/// KeyUsageBits and KeyUsageNames are parallel eight-entry arrays, highest bit first, so
		/// index i of one names the bit at index i of the other: 128 pairs with "Digital
		/// Signatures" and 1 with "Encryption Only".
		/// </summary>
		protected internal static int[] KeyUsageBits = { 128, 64, 32, 16, 8, 4, 2, 1};
		protected internal static String[] KeyUsageNames = { "Digital Signatures", "Key Authentication",
								      "Key Encryption", "Data Encryption",
								      "Key Agreement", "Certificate Signing",
								      "Key Signing",
								      "Encryption Only"};

		/// <summary>
		/// GetKeyAlgorithmId compares GetKeyAlgorithmName against these four strings to derive the
		/// ids 1 to 4.
		/// </summary>
		public const String RsaKeyType = "RSA_RSA";
		public const String DsaKeyType = "X957_DSA";
		public const String EcKeyType = "IdEcPublicKey";
		public const String EdDsaKeyType = "EdDSA";
		/// <summary>
		/// Setting store to null makes a second Dispose do nothing. Methods that check for a null
		/// store then return empty strings, false, null or 0 instead of failing.
		/// </summary>
		public void Dispose() {
			if (store!=null) {
				store.CloseStore();
				store.Dispose();
				store = null;
			}
		}
		public const int KeyTypeDefault = 0;
		public const int KeyTypeFirst = 1;
		public const int KeyTypeSecond = 2;
		private int storeType;
		/// <summary>
		/// Used together with keyAlias for store lookups; GetKeyBytes may later fill it with the
		/// certificate's own bytes, and the later lookups in GetPrivateKeyRaw and GetPublicKey then
		/// receive those bytes.
		/// </summary>
		private byte[] keyData = PlatformInfo.EmptyBytes;
		public const int PersistOff = 0;
		public const int PersistOn = 1;
		/// <summary>
		/// Holds the bytes of the text "MY" until a constructor or SetCertData replaces it;
		/// CreateStore passes it to OpenStore.
		/// </summary>
		private byte[] certData = StringHelper.GetBytes("MY");
		private String alias="";
		/// <summary>
		/// Current certificate record; its GetPort value is the handle passed to most store calls,
		/// so those calls need it to be non-null.
		/// </summary>
		private SessionSettings certificate;
		/// <summary>
		/// Extension list filled lazily by LoadExtensions; it stays null while there is no
		/// certificate.
		/// </summary>
		private ObjectList extensions;
		private IMessageSession store;
		private CertificateStore2 exportStore;
		private String keyPassword="";
		/// <summary>
		/// Gates SetExtension and the setters built on it; it is unrelated to the loaded flag that
		/// guards the store setters.
		/// </summary>
		private bool writable = false;
		/// <summary>
		/// Set by LoadCertificate, SetKeyAlias and SetKeyData; after that every store setter throws
		/// error 290.
		/// </summary>
		private bool loaded;
		private String storePassword = "";
		private String keyAlias = "";
		private int dnFormat;
		private bool useInternalApi = !SecurityProvider.PlatformSecurityApiEnabled;
		private bool loadAnyPfxKey;
		private bool persistPfxKey=true;
		/// <summary>
		/// -1 marks "not yet computed" for GetKeyAlgorithmId, which caches any other value on first
		/// use.
		/// </summary>
		private int keyAlgorithmId = -1;
		private String thumbprint = "";
		private String configText = "";
		private bool initMyCertStore = true;

		/// <summary>
		/// Only this constructor leaves the object writable; it starts with an empty
		/// SessionSettings and no store.
		/// </summary>
		public CertificateManager2() : base() {
			
			writable = true;
			certificate = new SessionSettings();
		}

		/// <summary>
		/// Wraps an existing record read-only. No store is created, so the store-based getters
		/// return empty values.
		/// </summary>
		public CertificateManager2(SessionSettings c) : base() {
			certificate = c;
			writable = false;
		}

		/// <summary>
		/// Runs this() first, then turns writable off again. Store type 99 triggers a probe of the
		/// data to replace the type with the detected one; on any probe failure the exception is
		/// discarded and 99 reaches CreateStore, where values of 6 and up select PrivateKeyStore.
		/// </summary>
		public CertificateManager2(int c, byte[] f, String n, String o, byte[] s, String t) : this() {
			writable = false;
			if (c==99) {
				try {
					CertificateStore2 z = new CertificateStore2();
					z.LoadWithPassword(f,n);
					c = z.GetDetectedFormat();
					if (z.HasPkcs12Entry()) {
						// An Ed or EC key found in the probed data forces the internal API; an
						// explicit UseInternalSecurityAPI line in the config still overrides this,
						// because ApplyConfig runs afterwards.
						if (z.GetActiveKey().IsEd() || z.GetActiveKey().IsEc())
							useInternalApi = true;
					}
				} catch (Exception) {}
			}
			// Config must be applied before loading, because Thumbprint, LoadAnyPFXKey and
			// InitMyCertStore all change how LoadCertificate behaves.
			ApplyConfig(t,false);
			LoadCertificate(c,f,n,o,s);
		}

		public CertificateManager2(int c, byte[] f, String n, String o, byte[] s) :
			    this(c,f,n,o,s,"") {
		}

		public CertificateManager2(int c, byte[] f, String n, String o) :
			    this(c,f,n,o,PlatformInfo.EmptyBytes) {
		}

		public CertificateManager2(int c, byte[] f, String n, String o, String s) :
			    this(c,f,n,o,PlatformInfo.EmptyBytes,s) {
		}

		public CertificateManager2(int c, String f, String n, String o) :
			    this(c,StringHelper.ToByteArray(f),n,o,PlatformInfo.EmptyBytes) {
		}

		public CertificateManager2(int c, String f, String n, String o, String s) :
			    this(c,StringHelper.ToByteArray(f),n,o,PlatformInfo.EmptyBytes,s) {
		}

		public CertificateManager2(int c, String f, String n, byte[] o) :
			    this(c,StringHelper.ToByteArray(f),n,"",o) {
		}

		public CertificateManager2(int c, byte[] f, String n, byte[] o) :
			    this(c,f,n,"",o) {
		}

		/// <summary>
		/// Shorthand for store type 9 with no password and key alias "*"; the String overload below
		/// uses type 8 with the same alias.
		/// </summary>
		public CertificateManager2(byte[] c) :
			    this(9,c,"","*",PlatformInfo.EmptyBytes) {
		}

		public CertificateManager2(String c) :
			    this(8,StringHelper.ToByteArray(c),"","*",PlatformInfo.EmptyBytes) {
		}

		/// <summary>
		/// Processes one property per line, stripping a trailing carriage return so CRLF text
		/// works. An unknown name throws error 202, and properties on earlier lines stay applied.
		/// With f set, the certificate is reloaded from the stored fields so the new settings take
		/// effect.
		/// </summary>
		private void ApplyConfig(String c, bool f) {
			configText = c;
			if (StringHelper.IsEmpty(c))  return;
			String[] z = StringHelper.Split(c,"\n",true,false);
			for (int n=0; n < z.Length; n++) {
				String s = z[n];
				if (s.EndsWith("\r",StringComparison.Ordinal))
					s = StringHelper.Substring(s,0,s.Length-1);
				ConfigProperty t = new ConfigProperty(s);
				if (t.IsNamed("PersistPFXKey"))
					persistPfxKey = t.GetBooleanValue();
				else if (t.IsNamed("UseInternalSecurityAPI"))
					useInternalApi = t.GetBooleanValue();
				else if (t.IsNamed("DNFormat"))
					dnFormat = t.GetIntValue();
				else if (t.IsNamed("InitMyCertStore"))
					initMyCertStore = t.GetBooleanValue();
				else if (t.IsNamed("Thumbprint"))
					thumbprint = t.GetRawValue();
				else if (t.IsNamed("LoadAnyPFXKey"))
					loadAnyPfxKey = t.GetBooleanValue();
				else
					throw new PgpException(202,"Unknown config property name \"" +
					    t.GetName()+"\".");
			}
			// This reload also resets loaded to true, so config can be changed after a load even
			// though the store setters are then locked.
			if (f)
				LoadCertificate(storeType,certData,storePassword,keyAlias,keyData);
		}

		/// <summary>
		/// Copies both arrays so later changes by the caller do not affect this object. The key
		/// password is taken from the key alias argument o, and the alias starts as the store
		/// password.
		/// </summary>
		private void LoadCertificate(int c, byte[] f, String n, String o, byte[] s) {
			storeType = c;
			certData = StringHelper.Copy(f);
			storePassword = n;
			keyAlias = o;
			keyData = StringHelper.Copy(s);
			alias = n;
			CreateStore();
			// A configured thumbprint takes precedence; only without one is the certificate looked
			// up by key alias and key data.
			if (thumbprint != null && thumbprint.Length > 0)
				certificate = store.FindByThumbprint(thumbprint);
			else
				certificate = store.FindBySubjectKey(o,s);
			// Types 0 and 1 use CertificateStore, which ExportPfxBuilder can export from on
			// demand, so no second copy is loaded for them.
			if (initMyCertStore && c != 0 && c != 1)
			{
				exportStore = new CertificateStore2();
				exportStore.LoadWithPassword(f,n);
				exportStore.SelectBySubject(o);
				if (loadAnyPfxKey) exportStore.FinalizeEntry();
			}
			keyPassword = o;
			loaded = true;
		}

		/// <summary>
		/// The order of the checks matters: 11 and 12 are tested before the catch-all "6 and up".
		/// So 11 gives Pkcs7CertificateStore, 7 gives PrivateKeyStore, and 4, 5 or a negative value
		/// throws error 271.
		/// </summary>
		private void CreateStore() {
			if (storeType == 11 || storeType == 12)
				store = new Pkcs7CertificateStore();
			else if (storeType == 0 || storeType == 1)
				store = new CertificateStore();
			else if (storeType >= 6)
				store = new PrivateKeyStore();
			else if (storeType == 3 || storeType == 2)
				store = new Pkcs12Store(loadAnyPfxKey);
			else
				throw new PgpException(271,"Store type not supported.");
			// Opens with whatever storeType, certData and storePassword hold right now, so those
			// fields must be set before this is called.
			store.OpenStore(storeType,certData,storePassword);
		}

		/// <summary>
		/// Replaces the current certificate with the result of the store's lookup by issuer and
		/// serial; a store must already exist.
		/// </summary>
		public void ImportStore(String c, String f) {
			certificate = store.FindByIssuerSerial(c,f);
		}

		public String GetConfigText() {
			return configText;
		}

		public SessionSettings GetCertificate() {
			return certificate;
		}

		/// <summary>
		/// Passes the current certificate's handle to RemoveCertificate on the store; does nothing
		/// when no certificate is set.
		/// </summary>
		public void SaveToStore() {
			if (certificate!=null)
				store.RemoveCertificate(certificate.GetPort());
		}

		public IMessageSession GetStore() {
			return store;
		}

		public Hashtable GetAttributes() {
			if (store!=null)
				return store.CreateAttributeTable();
			return new Hashtable();
		}

		public bool IsWritable() {
			return writable;
		}

		public void SetWritable(bool c) {
			writable = c;
		}

		public byte[] GetCertData() {
			return certData;
		}

		public String GetStorePassword() {
			return storePassword;
		}

		public int GetStoreType() {
			return storeType;
		}

		public String GetSubject() {
		 return this.GetSubjectText();
		}

		/// <summary>
		/// Each store setter below throws error 290 once a certificate has been loaded, so they
		/// must be called before any load.
		/// </summary>
		public void SetStoreType(int c) {
			if (loaded)
				throw new PgpException(290,"This field cannot be set if a "+
				    "certificate is already loaded.");
			storeType = c;
		}

		public void SetCertData(byte[] c) {
			if (loaded)
				throw new PgpException(290,"This field cannot be set if a "+
				    "certificate is already loaded.");
			certData = StringHelper.Copy(c);
		}

		public void SetCertDataRange(byte[] c, int f, int n) {
			if (loaded)
				throw new PgpException(290,"This field cannot be set if a "+
				    "certificate is already loaded.");
			certData = StringHelper.CopyRange(c,f,n);
		}

		/// <summary>
		/// Recreates the store right away with the current type and data, so SetStoreType and
		/// SetCertData must come first.
		/// </summary>
		public void SetStorePassword(String c) { 
			if (loaded)
				throw new PgpException(290,"This field cannot be set if a "+
				    "certificate is already loaded.");
			storePassword = c; 
			alias = c;
			CreateStore();
		}

		/// <summary>
		/// Creates a store only if none exists, then loads by alias and the current key data and
		/// locks the object.
		/// </summary>
		public void SetKeyAlias(String c) {
			if (loaded)
				throw new PgpException(290,"This field cannot be set if a "+
				    "certificate is already loaded.");
			keyAlias = c;
			if (store==null)
				CreateStore();
			certificate = store.FindBySubjectKey(c,keyData);
			loaded = true;
		}

		/// <summary>
		/// Needs a store to exist already (SetStorePassword creates one). Calling SetKeyAlias first
		/// would lock the object, and this call would then throw.
		/// </summary>
		public void SetKeyData(byte[] c) {
			if (loaded)
				throw new PgpException(290,"This field cannot be set if a "+
				    "certificate is already loaded.");
			keyData = StringHelper.Copy(c);
			certificate = store.FindBySubjectKey(keyAlias,c);
			loaded = true;
		}

		public void SetKeyDataRange(byte[] c, int f, int n) {
			if (loaded)
				throw new PgpException(290,"This field cannot be set if a "+
				    "certificate is already loaded.");
			keyData = StringHelper.CopyRange(c,f,n);
			certificate = store.FindBySubjectKey(keyAlias,c);
			loaded = true;
		}

		/// <summary>
		/// Applies the config and reloads from the fields recorded so far.
		/// </summary>
		public void LoadConfig(String c) {
			ApplyConfig(c,true);
		}

		/// <summary>
		/// Returns the cached export store when present. Otherwise only a CertificateStore (types 0
		/// and 1) can be exported: its PFX bytes are reloaded under the store password and the key
		/// alias is selected. Every other path throws error 288.
		/// </summary>
		public CertificateStore2 ExportPfxBuilder() {
			if (exportStore == null) {
				exportStore = new CertificateStore2();
				if (store is CertificateStore) {
					CertificateStore d = (CertificateStore)store;
					try {
						byte[] z = d.ExportPfx(storePassword);
						exportStore.LoadWithPassword(z,storePassword);
						exportStore.SelectBySubject(keyAlias);
						return exportStore;
					} catch (Exception) {}
				}
				throw new PgpException(288, "Cannot export certificate.");
			} else
				return exportStore;
		}

		/// <summary>
		/// Without an export store, the chain comes straight from the store. Otherwise every
		/// certificate in the export store, followed by any certificates parsed from c, is
		/// PEM-encoded into one text, and AppendIssuerChain builds the result from it. Any failure
		/// becomes error 274.
		/// </summary>
		public CertificateManager2[] GetChain(String c) {
			if (exportStore == null) return GetChainFromStore();
			try {
				String pem = "";
				ObjectList chain = new ObjectList();
				ObjectList own = exportStore.GetAllCertificates();
				for (int s = 0; s < own.GetCount(); s++) {
					byte[] der = ((CertificateWrapper)own.Get(s)).Structure.Certificate.GetEncoded();
					pem += StringHelper.ToText(StringHelper.PemEncode(der, "CERTIFICATE"));
				}
				if (!StringHelper.IsEmpty(c)) {
					CertificateStore2 extra = new CertificateStore2();
					extra.LoadFromString(c);
					ObjectList more = extra.GetAllCertificates();
					for (int z = 0; z < more.GetCount(); z++) {
						byte[] der = ((CertificateWrapper)more.Get(z)).Structure.Certificate.GetEncoded();
						pem += StringHelper.ToText(StringHelper.PemEncode(der, "CERTIFICATE"));
					}
				}
				CertificateEncoding.AppendIssuerChain(this, pem, chain);
				return (CertificateManager2[])chain.ToArray(typeof(CertificateManager2));
			} catch (Exception e) {
				throw new PgpException(274,"Unable to retrieve certificate chain: "+
				    PgpException.GetMessage(e));
			}
		}

		/// <summary>
		/// Returns null when there is no store. A null certificate makes GetPort fail inside the
		/// try block, so it surfaces as error 274.
		/// </summary>
		public CertificateManager2[] GetChainFromStore() {
			if (store == null) return null;
			try {
				return store.GetChain(certificate.GetPort());
			} catch (Exception c) {
				throw new PgpException(274,"Unable to retrieve certificate chain: "+
				    PgpException.GetMessage(c));
			}
		}

		public void SetAlias(String c) {
			alias = c;
		}

		public String GetAlias() {
			if (alias == null)
				return "";
			return alias;
		}

		/// <summary>
		/// A ConversionCount of 1 selects the XML form; any other value selects the key or
		/// certificate bytes.
		/// </summary>
		public byte[] GetPublicBytes() {
			if (CertificateEncoding.ConversionCount == 1)
				return GetXmlCertificate();
			return GetKeyBytes();
		}

		/// <summary>
		/// Fills keyData lazily and caches it. Types 13 and 10 keep the raw bytes, while other
		/// types wrap non-empty bytes as a PEM CERTIFICATE block. Empty bytes are not cached, so
		/// the next call tries again.
		/// </summary>
		public byte[] GetKeyBytes() {
			if (keyData == null || keyData.Length == 0) {
				byte[] c = GetRawCertBytes();
				if (storeType == 13 || storeType == 10)
					keyData = c;
				else if (c.Length != 0)
					keyData = StringHelper.PemEncode(c, "CERTIFICATE");
			}
			return keyData;
		}

		/// <summary>
		/// Builds a PKCS#7 signed-data structure holding the raw bytes of each chain member, in
		/// chain order.
		/// </summary>
		public byte[] GetChainBlob() {
			CertificateManager2[] c = GetChainFromStore();
			ContentInfo f = Pkcs7CertificateStore.CreateSignedData();
			for (int z = 0; z < c.Length; z++) {
				byte[] n = c[z].GetRawCertBytes();
				Pkcs7CertificateStore.AddCertificate(f,n);
			}
			return f.GetEncoded();
		}

		public byte[] GetXmlCertificate() {
			return BuildXmlCertificate(true);
		}

		/// <summary>
		/// When IsSecure reports true, or the certificate has no raw bytes, key text is returned
		/// instead: PEM text is tried first only if c is set, and XML text is used when that is
		/// empty. Otherwise the raw bytes are Base64-encoded with a width argument of 72 inside
		/// X509Data and X509Certificate elements.
		/// </summary>
		public byte[] BuildXmlCertificate(bool c) {

			if (certificate == null)
				return PlatformInfo.EmptyBytes;

			byte[] f = GetRawCertBytes();
			String n = "";
			if (certificate.IsSecure()||f == null || f.Length == 0) {
				if (c)
				n = GetPrivateKeyPemText();
				if (StringHelper.IsEmpty(n))
					n = GetPrivateKeyXmlText();
			}
			else {
				n = "<X509Data><X509Certificate>";
				n += StringHelper.GetString(StringHelper.EncodeBase64(f,0,f.Length,true,72));
				n += "</X509Certificate></X509Data>";
			}
			return StringHelper.GetBytes(n);
		}

		/// <summary>
		/// c chooses between GetPrivateKeyPem and GetPrivateKeyRaw. The text is loaded into a
		/// KeyContainer along with the attribute table, and the output of ExportJwk is turned into
		/// bytes with FromHexString.
		/// </summary>
		public byte[] GetPemExport(bool c) {
			String f = c ? GetPrivateKeyPem() : GetPrivateKeyRaw();
			KeyContainer n = new KeyContainer();
			CertificateEncoding.LoadPemKey(n,f);
			n.Properties = GetAttributes();
			return StringHelper.FromHexString(CertificateEncoding.ExportJwk(n,c));
		}

		public byte[] ExportPem() {
			return GetPemExport(true);
		}

		public byte[] GetRawCertBytes() {
			if (certificate == null)
				return PlatformInfo.EmptyBytes;
			return certificate.GetPayload();
		}

		public String GetSubjectAltNames() {
			String c = "";
			byte[] f = GetExtension("2.5.29.17");
			if (f != null && f.Length != 0) {
				GeneralNameList n = new GeneralNameList();
				n.DecodeComplete(f);
				for (int z =0; z < n.ChildCount(); z++) {
					GeneralName s = (GeneralName)n.GetChild(z);
					if (s.Value != null) {
						if (c.Length > 0)
							c += ", ";
						c += s.Value;
					}
				}
			}
			return c;
		}

		public byte[] GetSubjectKeyId() {
			byte[] c = GetExtension("2.5.29.14");
			if (c != null && c.Length != 0) {
				if (c.Length > 1) {
					Asn1OctetString f = new Asn1OctetString();
					f.DecodeComplete(c);
					return f.content;
				}
				else
					throw new PgpException("Unrecognized subject key identifier");
			}
			return c;
		}

		public String GetSubjectAltNamesText() {
			byte[] c = GetExtension("2.5.29.17");
			if (c != null && c.Length != 0) {
				return CertificateEncoding.FormatSubjectAltNames(c);
			}
			return "";
		}

		public void SetSubjectAltNames(String c) {
			GeneralNameList f = CertificateEncoding.ParseSubjectAltNames(c);
			SetExtension("2.5.29.17",f.GetEncoded());
		}

		/// <summary>
		/// Loads the extension list on first use and returns the data of the first entry whose OID
		/// text matches. It returns an empty array when there is no match or no certificate.
		/// </summary>
		public byte[] GetExtension(String c) {
			byte[] f = PlatformInfo.EmptyBytes;
			if (extensions == null)
				LoadExtensions();
			if (extensions != null) {
				for (int n = 0; n < extensions.GetCount(); n++) {
					RecordedData z = (RecordedData)extensions.Get(n);
					if (c.Equals(z.GetText())) {
						f = z.GetData();
						break;
					}
				}
			}
			return f;
		}

		/// <summary>
		/// Replaces the data of a matching entry or appends a new, non-critical entry. With no
		/// certificate the list stays null and nothing is stored.
		/// </summary>
		public void SetExtension(String c, byte[] f) {
			if (!writable)
			throw new PgpException(202, "This property may not be " +
			    	"set when a certificate is loaded.");
			if (extensions == null)
				LoadExtensions();
			if (extensions != null) {
				for (int n = 0; n < extensions.GetCount(); n++) {
					RecordedData z = (RecordedData)extensions.Get(n);
					if (c.Equals(z.GetText())) {
						z.SetData(f);
						return;
					}
				}
				extensions.Add(new RecordedData(c,StringHelper.Copy(f),false));
			}
		}

		public ObjectList LoadExtensions() {
			if (extensions == null && certificate != null)
				extensions = certificate.GetCertificateStore();
			return extensions;
		}
		
		public ObjectList GetCrlDistributionPoints() {
			ObjectList c = new ObjectList();
			byte[] f = GetExtension("2.5.29.31");
			if (f.Length == 0)
				return c;
			BerCodec n = new BerCodec(f);
			n.ParseRecursively();
			for (int z = 0; z < n.GetChildCount(); z++) {
				BerCodec d = n.GetChild(z);
				for (int p = 0; p < d.GetChildCount(); p++) {
					BerCodec k = d.GetChild(p);
					if (k.GetTagByte() == 160) {
					    BerCodec y = k.GetChild(0);
					    if (y.GetTagByte() == 160) {
						BerCodec v = y;
						for (int u = 0; u < v.GetChildCount();
						    					u++)
				c.Add(StringHelper.GetString(v.GetChild(u).ReadBytesAt(0)));
					    }
					}
				}
			}
			return c;
		}

		public String GetExtKeyUsage() {
			return CertificateEncoding.FormatKeyUsage(GetExtension("2.5.29.37"));
		}

		public void SetExtKeyUsage(String c) {
			if (!writable)
				throw new PgpException(202, "This property may not be " +
				    "set when a certificate is loaded.");
			SetExtension("2.5.29.37",CertificateEncoding.ParseKeyUsage(c));
		}

		public String GetIssuerName() {
			if (certificate == null) return "";
			return certificate.GetVersion();
		}

		public String GetNotAfter() {
			if (certificate == null) return "";
			return certificate.GetUserName();
		}
		
		public String GetNotBefore() {
			if (certificate == null) return "";
			return certificate.GetPassword();
		}

		/// <summary>
		/// The current time is formatted and parsed again by the same parser as the stored values,
		/// so all three are compared at one-second precision. Returns -1 when now is earlier than
		/// GetNotAfter's value, 1 when it is later than GetNotBefore's value, and 0 otherwise.
		/// </summary>
		public int CompareValidity() {
			DateTime c = SyndicationDate.ParseDate(SyndicationDate.FormatNow("dd-MMM-yyyy HH:mm:ss"));
			DateTime f = SyndicationDate.ParseDate(GetNotAfter());
			DateTime n = SyndicationDate.ParseDate(GetNotBefore());
			if (c.CompareTo(f) < 0)
				return -1;
			if (c.CompareTo(n) > 0)
				return 1;
			return 0;
		}

		/// <summary>
		/// dnFormat 1, set by the DNFormat config line, switches both this method and GetCommonName
		/// to their alternate accessors; without a certificate the key alias is returned.
		/// </summary>
		public String GetSubjectNameText() {
			if (certificate == null) return keyAlias;
			if (dnFormat == 1)
				return certificate.GetAuthMechanism();
			else
				return certificate.GetResource();
		}

		public String GetKeyPassword() {
			return keyPassword;
		}

		public String GetCommonName() {
			if (certificate == null) return "";
			if (dnFormat == 1)
				return certificate.GetAuthData();
			return certificate.GetHost();
		}

		/// <summary>
		/// Splits the text at commas outside double quotes, trims each part and writes the parts in
		/// reverse order, renaming S= to ST= and E= to emailAddress=. For example, CN=a, O="b,c",
		/// S=x becomes ST=x,O="b,c",CN=a. Text without a comma is returned unchanged, and a
		/// certificate is required.
		/// </summary>
		public String FormatDistinguishedName() {
			String z = certificate.GetAuthData();
			if (StringHelper.IsEmpty(z) || !z.Contains(","))
				return z;
			bool c = false;
			StringBuilder n = new StringBuilder();
			ObjectList f = new ObjectList();
			for (int s = 0; s < z.Length; s++) {
				char k = z[s];
				if (c) {
					if (k == '"') {
						c = false;
						n.Append(k);
					}
					else
						n.Append(k);
				} else {
					if (k == '"') {
						c = true;
						n.Append(k);
					} else if (k == ',') {
						if (n.Length > 0) {
							f.Add(n.ToString());
							n = new StringBuilder();
						}
					} else n.Append(k);
				}
			}
			if (n.Length > 0)
				f.Add(n.ToString());
			StringBuilder t  = new StringBuilder();
			for (int u = f.GetCount()-1; u >= 0; u--) {
				String v = f.Get(u).ToString().Trim();
				if (!StringHelper.IsEmpty(v)) {
					if (v.StartsWith("S=",StringComparison.Ordinal))
						v = "ST="+StringHelper.Substring(v,2);
					else if (v.StartsWith("E=",StringComparison.Ordinal))
						v = "emailAddress="+StringHelper.Substring(v,2);
					t.Append(v);
					if (u > 0)
						t.Append(",");
				}
			}
			return t.ToString();
		}

		public String GetPrivateKeyInfo() {
			if (store == null) return "";
			return store.GetKeyContainerName(certificate.GetPort());
		}

		public bool HasPrivateKey() {
			if (store == null) return false;
			return store.HasPrivateKeyFor(certificate.GetPort());
		}

		/// <summary>
		/// A ConversionCount of 1 picks the text exporters here and in GetPrivateKeyExportXml; any
		/// other value picks the store's own output.
		/// </summary>
		public String GetPrivateKeyExport() {
			if (CertificateEncoding.ConversionCount == 1)
				return GetPrivateKeyPemText();
			return GetPrivateKeyPem();
		}

		public String GetPrivateKeyExportXml() {
			if (CertificateEncoding.ConversionCount == 1)
				return GetPrivateKeyXmlText();
			return GetPrivateKeyRaw();
		}

		public String GetPrivateKeyPem() {
			if (store == null) return "";
			return store.GetPrivateKeyXml(certificate.GetPort());
		}

		public String GetPrivateKeyRaw() {
			if (store == null) return "";
			return store.GetPublicKeyPem(keyAlias,keyData);
		}

		public String GetPrivateKeyPemText() {
			if (store == null || !HasPrivateKey()) return "";
			return CertificateEncoding.ExportKeyXml(this,true);
		}
		
		public String GetPrivateKeyXmlText() {
			if (store == null) return "";
			return CertificateEncoding.ExportKeyXml(this,false);
		}

		/// <summary>
		/// Asks the store for an index first; only when that also gives -1 is the id mapped from
		/// the algorithm name: empty gives 0, the four key type constants give 1 to 4, and any
		/// other name gives 255. Without a store it returns 0 and caches nothing.
		/// </summary>
		public int GetKeyAlgorithmId() {
			if (store == null) return 0;
			if (keyAlgorithmId == -1) {
				keyAlgorithmId = store.GetSlotIndex();
				if (keyAlgorithmId == -1) {
					String c = GetKeyAlgorithmName();
					if (c == null || c.Length==0)
						keyAlgorithmId = 0;
					else if (c.Equals(RsaKeyType))
						keyAlgorithmId = 1;
					else if (c.Equals(DsaKeyType))
						keyAlgorithmId = 2;
					else if (c.Equals(EcKeyType))
						keyAlgorithmId = 3;
					else if (c.Equals(EdDsaKeyType))
						keyAlgorithmId = 4;
					else
						keyAlgorithmId = 255;
				}
			}
			return keyAlgorithmId;
		}

		public String GetKeyAlgorithmName() {
			if (certificate == null) return "";
			return certificate.GetRealm();
		}

		/// <summary>
		/// Writes the same realm value that GetKeyAlgorithmName reads. An id already cached by
		/// GetKeyAlgorithmId is not recomputed.
		/// </summary>
		public void SetStorePasswordIfOpen(String c) {
			if (!writable)
				throw new PgpException(202, "This property may not be " +
				    "set when a certificate is loaded.");
			if (certificate != null)
				certificate.SetRealm(c);
		}

		public int GetVersion() {
			if (certificate == null) return 0;
			return certificate.GetRetryCount();
		}

		public String GetSerialNumber() {
			if (certificate == null) return "";
			return certificate.GetServerName();
		}

		public String GetSignature() {
			if (certificate == null) return "";
			return certificate.GetLanguage();
		}
		
		/// <summary>
		/// These three getters use the certificate without a null check, so one must be set.
		/// </summary>
		public String GetSubjectKeyHash() {
		 return certificate.GetNonce();
		}
		
		public String GetSubjectText() {
		 return certificate.GetToken();
		}
		
		public String GetIssuerHash() {
		 return certificate.GetCookie();
		}

		public String GetKeyUsageName() {
			return CertificateEncoding.FormatPurposes(GetKeyUsageFlags());
		}

		public void SetKeyUsageName(String c) {
			if (!writable)
				throw new PgpException(202, "This property may not be " +
				    "set when a certificate is loaded.");
			SetKeyUsageFlags(CertificateEncoding.ParsePurposes(c));
		}

		public int GetKeyUsageFlags() {
			byte[] c = GetExtension("2.5.29.15");
			if (c == null || c.Length == 0)
				return 0;
			Asn1BitString n = new Asn1BitString();
			n.DecodeComplete(c);
			return StringHelper.ToInt32(n.content,0,n.content.Length)&255;
		}

		/// <summary>
		/// A positive value is encoded into two big-endian bytes; zero or a negative value removes
		/// the keyUsage entry if it is present.
		/// </summary>
		public void SetKeyUsageFlags(int c) {
			if (!writable)
				throw new PgpException(202, "This property may not be " +
				    "set when a certificate is loaded.");
			if (c > 0) {
				Asn1BitString n = new Asn1BitString();
				n.content = StringHelper.ToBigEndian(c,2);
				SetExtension("2.5.29.15",n.GetEncoded());
			} else {
                if (extensions == null)
                    LoadExtensions();
				if (extensions != null) {
					for (int z = 0; z < extensions.GetCount(); z++) {
						RecordedData f = (RecordedData)extensions.Get(z);
						if ("2.5.29.15".Equals(f.GetText())) {
							extensions.RemoveIndex(z);
							return;
						}
					}
				}
			}
		}

		public String GetSignatureAlgorithm() {
			if (certificate == null)
				return "";
			return certificate.GetLanguage();
		}

		public AsymmetricKey GetPrivateKey() {
			if (store == null)
				return null;
			return store.GetPrivateKeyAlgorithm(certificate.GetPort());
		}

		public Certificate GetPublicKey() {
			if (store == null)
				return null;
			return store.GetPublicKeyAlgorithm(keyAlias,keyData);
		}

		/// <summary>
		/// Any key that is not an IValueProvider, including a missing one, throws error 0.
		/// </summary>
		private IValueProvider GetRsaPrivateKey() {
			AsymmetricKey c = GetPrivateKey();
			if (!(c is IValueProvider))
throw new PgpException(0,"Private key found with algorithm other than RSA.");
			return (IValueProvider)c;
		}

		public byte[] GetRsaModulus() {
			return GetRsaPrivateKey().Modulus().ToByteArray();
		}

		public byte[] GetRsaExponent() {
			return GetRsaPrivateKey().PublicExponent().ToByteArray();
		}
		
		public IntPtr GetNativeHandle() {
			if (store == null) return IntPtr.Zero;
			return store.GetHandle();
		}
		
		public void SetNativeHandle(IntPtr c) {}

		public String GetMd5Fingerprint() {
			return GetFingerprint("MD5");
		}

		/// <summary>
		/// Builds a key blob in SSH layout for the key algorithm id (1 RSA, 2 DSA, 3 EC, 4 EdDSA),
		/// hashes it with the scheme chosen by c, and formats the result. Only PgpException is
		/// caught; the result is then an empty string, as it is when there is no key.
		/// </summary>
		public String GetFingerprint(String c) {
			String f = "";
			try {
				ByteBuffer4 n = new ByteBuffer4();
				Certificate o = GetPublicKey();
				// With no public key from the store, a second manager is built from the decoded
				// raw key text, and its public key is used.
				if (o == null && GetPrivateKeyRaw().Length>0) {
				    CertificateManager2 other = new CertificateManager2(StringHelper.FromHexString(GetPrivateKeyRaw()));
				    o = other.GetPublicKey();
				}
				if (o != null) {
					if (GetKeyAlgorithmId() == 1) {
						IItemProvider p = (IItemProvider)o;
						if (p == null && GetPrivateKeyRaw().Length>0) {
						    CertificateManager2 other = new 
						    CertificateManager2(StringHelper.FromHexString(GetPrivateKeyRaw()));
						    p = (IItemProvider)other.GetPublicKey();
						 }
						if (p != null) {
							n.AppendString("ssh-rsa");
							n.AppendPrefixed(p.PublicExponent().ToByteArray());
							n.AppendPrefixed(p.Modulus().ToByteArray());
						}
					} else if (GetKeyAlgorithmId() == 2) {
						IContainer p = (IContainer)o;
						if (p != null) {
							n.AppendString("");
							n.AppendPrefixed(p.Parameters().Prime().ToByteArray());
							n.AppendPrefixed(p.Parameters().Subprime().ToByteArray());
							n.AppendPrefixed(p.Parameters().Generator().ToByteArray());
							n.AppendPrefixed(p.PublicValue().ToByteArray());
						}
					} else if (GetKeyAlgorithmId() == 3) {
						IExtendedSource p = (IExtendedSource)o;
						if (p != null) {
							CertificateKey z = new CertificateKey();
							z.curveId = EcKey.CurveIdFromParameters(
								p.GetCurveParameters());
							z.publicX = CertificateKey.PadLeft(EcKey.ToByteArray(
						    p.GetPoint().AffineX()), z.GetKeySize());
							z.publicY = CertificateKey.PadLeft(EcKey.ToByteArray(
						    p.GetPoint().AffineY()), z.GetKeySize());
							String aa = EcKey.CurveNameFromId(
							    z.curveId);
							n.AppendString("ecdsa-sha2-"+aa);
							n.AppendString(aa);
							n.AppendPrefixed(z.EncodePoint(false));
						}
					} else if (GetKeyAlgorithmId() == 4) {
						EdPublicKey p = (EdPublicKey)o;
						if (p != null) {
							CertificateKey z = new CertificateKey();
							z.curveId = p.GetAlgorithm().GetAlgorithm();
							z.rawPublicKey = p.GetData();
							// Curve id 3 gives the ssh-ed25519 type name; every other id gives
							// ssh-ed448.
							if (z.curveId == 3)
								n.AppendString(
								   "ssh-ed25519");
							else
								n.AppendString("ssh-ed448");
							n.AppendPrefixed(z.rawPublicKey);
						}
					}
				}
				if (n.GetLength() > 0 ) {
					byte[] z = n.ToArray();
					int d;
					// "SHA1" selects code 7 and "SHA256" selects code 15, matched without regard
					// to case; any other name, "MD5" included, selects 6.
					if (StringHelper.EqualsIgnoreCase(c,"SHA1"))
						d = 7;
					else if (StringHelper.EqualsIgnoreCase(c,"SHA256"))
						d = 15;
					else
						d = 6;
				    byte[] s = StringHelper.Encode(8,StringHelper.Encode(d,z));
				    int y = 0;
				    // Takes two characters per step and puts a colon between pairs but not after
				    // the last, so abcdef becomes ab:cd:ef.
				    while (y < s.Length) {
				    	f +=((char)s[y++]).ToString();
				    	f +=((char)s[y++]).ToString();
				    	if (y < s.Length)
				    		f +=":";
				    }
				}
			} catch (PgpException) {}
			return f;
		}

		/// <summary>
		/// Reports the same IsSecure flag that makes BuildXmlCertificate emit key text instead of
		/// certificate bytes.
		/// </summary>
		public bool IsSelfSigned() {
			return certificate!=null && certificate.IsSecure();
		}

		public String GetEdCurveName() {
			if (GetKeyAlgorithmId() == 4) {
				EdPrivateKey c = (EdPrivateKey)GetPrivateKey();
				if (c != null)
					return c.GetAlgorithmName();
			}
			return "";
		}

		/// <summary>
		/// Parses certData again under the store password on every call and selects by key alias.
		/// It returns the OID of the subject public key algorithm, while GetIssuerOrganization
		/// returns the OID of the signature algorithm field.
		/// </summary>
		public String GetSubjectOrganization() {
			CertificateStore2 c = new CertificateStore2();
			c.LoadWithPassword(certData,storePassword);
			c.SelectBySubject(keyAlias);
			if (c.GetCertificate()!=null) {
				return c.GetCertificate().Structure.Certificate.TbsCertificate.SubjectPublicKeyInfo.Algorithm.Algorithm.Value;
			}
			return "";
		}
		
		public String GetIssuerOrganization() {
			CertificateStore2 c = new CertificateStore2();
			c.LoadWithPassword(certData,storePassword);
			c.SelectBySubject(keyAlias);
			if (c.GetCertificate()!=null) {
				return c.GetCertificate().Structure.Certificate.TbsCertificate.Signature.Algorithm.Value;
			}
			return "";
		}

		/// <summary>
		/// Scans at most the first 5000 bytes. Any byte below 43 other than space, tab, CR or LF,
		/// or any byte above 122, means the input is returned unchanged. Otherwise the whole input
		/// is treated as Base64 text and decoded.
		/// </summary>
		internal static byte[] LooksLikeText(byte[] c) {
			int f = 5000;
			if (c.Length < 5000)
				f = c.Length;
			for (int n = 0; n < f; n++) {
				if (c[n]<43 && c[n] != ' ' && c[n] != 13 &&
				    				c[n] != 10 && c[n] != 9 ||
				    c[n] > 122)
				    return c;
			}
			return StringHelper.DecodeBase64Bytes(c);
		}
		
		public void SetUseInternalApi(bool c) {
			useInternalApi = c;
		}
		
		/// <summary>
		/// True when the flag is set or the platform security API is disabled; the field's initial
		/// value follows the same rule.
		/// </summary>
		public bool UseInternalApi() {
			return useInternalApi || !SecurityProvider.PlatformSecurityApiEnabled;
		}
		
		public bool IsSpecialStore() {
			return storeType == 20;
		}

		/// <summary>
		/// The shallow copy shares the store, the certificate, the extension list and the byte
		/// arrays, so disposing one copy closes the store for both.
		/// </summary>
		public override Object Clone() {
			return MemberwiseClone();
	    }
	}
}
