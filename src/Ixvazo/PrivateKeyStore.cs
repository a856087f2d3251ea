/*
 * Loads keys and certificates from one of several store encodings into in-memory lists, answers
 * lookups and exports against them, and writes keys in the OpenSSH private key format. OpenStore
 * records the type and password and runs LoadStore. LoadStore fills certificates, privateKey,
 * publicKeyBytes and attributes, and for types 21 and 22 also keyStore. The find methods, key
 * getters, GetChain and ReadCertificates only read that shared state, so OpenStore must run first.
 * FindCertificate also writes state back: currentSubject, resultBytes and, when keyStore is
 * present, the active privateKey and attributes.
 */
using Ixvazo;
using System;
using System.Collections;
using System.Security.Cryptography;
namespace Ixvazo
{
    /// <summary>
    /// Holds one current key (privateKey) beside a list of certificate bags. Queries differ in
    /// which of the two they prefer, so check each method before assuming key-first or
    /// certificate-first behaviour.
    /// </summary>
    internal class PrivateKeyStore : SecurityProvider, IMessageSession, IDisposable
    {
        /// <summary>
        /// Same literal that EncodeOpenSshWithCipher writes at the start of its output.
        /// </summary>
        public const string OpenSshKeyMagic = "openssh-key-v1";
        /// <summary>
        /// The last key LoadStore decoded, since every PEM key block overwrites it, or the key
        /// FindCertificate selected from keyStore. It stays null when only certificates were
        /// loaded.
        /// </summary>
        protected internal AsymmetricKeyBase privateKey = null;
        /// <summary>
        /// Type passed to OpenStore; GetPrivateKeyXml and HasPrivateKeyFor treat type 20 specially.
        /// </summary>
        protected internal int storeType = 0;
        /// <summary>
        /// Set only by the type 21/22 branch and kept so FindCertificate can switch the active key
        /// to the matched certificate's subject.
        /// </summary>
        private CertificateStore2 keyStore = null;
        /// <summary>
        /// Passed to every CreateKeyObject call; SetAlias turns "*" into the empty alias.
        /// </summary>
        protected internal string alias = "";
        /// <summary>
        /// CertificateBag entries. LoadStore only appends and nothing here clears the list, so a
        /// second OpenStore adds to the certificates of the first.
        /// </summary>
        protected internal ObjectList certificates = new ObjectList();
        /// <summary>
        /// Subject DN of the certificate most recently matched by FindCertificate.
        /// </summary>
        protected internal string currentSubject = "";
        /// <summary>
        /// Copy of the bytes given to OpenStore; parsing itself works on the caller's array.
        /// </summary>
        protected internal byte[] storeBytes = SecurityProvider.EmptyBytes;
        protected internal string password = "";
        /// <summary>
        /// When non-empty, FindCertificate describes this key instead of any matched certificate.
        /// It holds the whole matched PEM block for PUBLIC key blocks, the decoded blob for SSH
        /// public keys, or the export of a JWK whose IsComplete was false.
        /// </summary>
        protected internal byte[] publicKeyBytes = SecurityProvider.EmptyBytes;
        /// <summary>
        /// Payload of the last FindCertificate result.
        /// </summary>
        protected internal byte[] resultBytes = SecurityProvider.EmptyBytes;
        /// <summary>
        /// Replaced as a whole by the property table of a JWK, PKCS#11 or key-store key;
        /// CreateAttributeTable returns this same instance.
        /// </summary>
        protected internal Hashtable attributes = new Hashtable();
        /// <summary>
        /// Passes a fresh object to the SecurityProvider base; the store stays empty until
        /// OpenStore.
        /// </summary>
        protected internal PrivateKeyStore() :
            base(new object())
        {

        }
        /// <summary>
        /// Affects only keys created after the call, because the alias is read when CreateKeyObject
        /// runs.
        /// </summary>
        public void SetAlias(string value)
        {
            this.alias = StringHelper.NormalizePath(value);
            if (this.alias.Equals("*"))
            {
                this.alias = "";
            }
        }
        /// <summary>
        /// The password is stored before LoadStore runs because parsing reads this.password rather
        /// than a parameter.
        /// </summary>
        public virtual void OpenStore(int type, byte[] data, string storePassword)
        {
            this.password = storePassword;
            this.storeType = type;
            this.storeBytes = StringHelper.Copy(data);
            this.LoadStore(type, data);
        }
        /// <summary>
        /// Does nothing: loaded keys, certificates and keyStore stay in memory after this call.
        /// </summary>
        public virtual void CloseStore()
        {
        }
        /// <summary>
        /// Parses in two stages. First a PEM pass handles every block the PEM regex finds; if
        /// nothing matches, one per-type branch runs. Types share branches in pairs (6/7, 8/9,
        /// 10/13, 14/15, 16/17, 18/19, 21/22), 20 stands alone, and any other type without a PEM
        /// match throws 271. At the end, if this call added no certificate but a private key
        /// exists, a generated certificate is added so certificate lookups still reach the key.
        /// </summary>
        private void LoadStore(int type, byte[] data)
        {
            // The bytes are first read as UTF-8 text; for file-backed types this text becomes the
            // argument to ReadFileBytes.
            string text = StringHelper.DecodeUtf8(data);
            // Types 6, 8, 13, 14, 16, 18 and 21 pass the decoded text to ReadFileBytes and replace
            // both data and text with the result. Their partners 7, 9, 10, 15, 17, 19 and 22 parse
            // the given bytes directly.
            if (type == 6 || type == 8 || type == 13 || type == 14 || type == 16 || type == 18 || type == 21)
            {
                data = CertificateEncoding.ReadFileBytes(text);
                text = StringHelper.GetString(data);
            }
            // Empty input returns silently with nothing loaded. A later FindCertificate on a fresh
            // store then throws 272, because it has neither a key nor a match.
            if (StringHelper.IsEmpty(text)) {
                return;
            }
            // Types 14 to 19, 21 and 22 never go through the PEM regex, so their branches below
            // always handle them.
            bool raw = type == 18 || type == 19 || type == 16 || type == 17 || type == 14 || type == 15 || type == 21 || type == 22;
            // Single-line text is first tried as a wrapped PEM block. A non-empty UnwrapPemBlock
            // result replaces the text, and if ParsePemBlocks then rejects it the data is treated
            // as raw. Multi-line text goes straight to the regex. The three lists are filled only
            // for this check and are then dropped.
            if (!raw && !text.Contains("\n"))
            {
                string unwrapped = CertificateEncoding.UnwrapPemBlock(text);
                if (unwrapped.Length > 0)
                {
                    text = unwrapped;
                }
                ObjectList blocks = new ObjectList();
                ObjectList headers = new ObjectList();
                ObjectList bodies = new ObjectList();
                if (!CertificateEncoding.ParsePemBlocks(text, blocks, headers, bodies))
                {
                    raw = true;
                }
            }
            // Taken before parsing and compared at the end to tell whether this call added any
            // certificate, since the list may already hold entries from earlier calls.
            int initialCount = this.certificates.GetCount();
            // Raw data skips the regex and gets an empty MatchResult, so control reaches the
            // per-type branches.
            MatchResult match = raw ? new MatchResult("", (string[])null) : CertificateEncoding.PemRegex.Match(text);
            if (match.HasMatch())
            {
                // Each match is one PEM block. Certificates accumulate, but every key block
                // overwrites privateKey, so with several keys the last one wins.
                do
                {
                    string block = match.GetGroup(0);
                    string label = match.GetGroup(3);
                    string keyFormat = match.GetGroup(5);
                    string keyKind = match.GetGroup(7);
                    string keyHeaders = match.GetGroup(8);
                    string body = match.GetGroup(9);
                    // A block without a label takes its format from the store type: types 6 to 9
                    // reject it, while 10 and 13 read it as an SSH2 block of the captured kind.
                    // The kind is then decided by the password alone. Example: type 13, captured
                    // kind ENCRYPTED PRIVATE and password "x" give format "SSH2 ENCRYPTED PRIVATE"
                    // and kind PRIVATE.
                    if (label == null || label.Length == 0)
                    {
                        switch (type)
                        {
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                                throw new PgpException(271, "Cannot open certificate store: public key encoding method is unknown.");
                            case 10:
                            case 13:
                                keyFormat = "SSH2 " + keyKind;
                                break;
                        }
                        if (this.password != null && this.password.Length > 0) {
                            keyKind = "PRIVATE";
                        } else {
                            keyKind = "PUBLIC";
                        }
                    }
                    // The label is compared case-insensitively. The body goes through
                    // EnsureLeadingZero before DER decoding, and the bag's LocalKeyId is the
                    // subject DN.
                    if (label != null && StringHelper.EqualsIgnoreCase(label, "CERTIFICATE")) {
                        CertificateBag certificateBag = new CertificateBag();
                        certificateBag.Certificate = PrivateKeyStore.ParseCertificate(CertificateEncoding.EnsureLeadingZero(StringHelper.GetBytes(body)));
                        certificateBag.LocalKeyId = PrivateKeyStore.GetDisplayName(certificateBag.Certificate);
                        this.certificates.Add(certificateBag);
                    }
                    else
                    {
                        // For public keys the whole matched block is kept, not just the body, so
                        // FindCertificate later sees PEM text and hashes it through
                        // NormalizePrivateKeyBytes.
                        if (StringHelper.EqualsIgnoreCase(keyKind, "PUBLIC")) {
                            this.publicKeyBytes = StringHelper.GetBytes(block);
                        }
                        this.privateKey = PrivateKeyStore.DecodeKeyText(body, this.password, keyHeaders, keyKind, keyFormat, this.alias);
                    }
                } while (match.FindNext());
            }
                else if (type == 8 || type == 9)
                {
                    try
                    {
                        CertificateBag certificateBag = new CertificateBag();
                        certificateBag.Certificate = PrivateKeyStore.ParseCertificate(CertificateEncoding.EnsureLeadingZero(data));
                        certificateBag.LocalKeyId = PrivateKeyStore.GetDisplayName(certificateBag.Certificate);
                        this.certificates.Add(certificateBag);
                    }
                    catch (PgpException ex)
                    {
                        throw new PgpException(ex, 271, "Invalid certificate.");
                    }
                }
                else if (type == 13 || type == 10)
                {
                    // If SshRegex matches the one-line form, group 6 goes through ToByteArray and
                    // becomes the key blob; otherwise the bytes are used as given. The blob is
                    // also kept in publicKeyBytes. It is not PEM, so FindCertificate hashes it
                    // through EnsureLeadingZero.
                    match = CertificateEncoding.SshRegex.Match(text);
                    if (match.HasMatch())
                    {
                        text = match.GetGroup(6);
                        data = StringHelper.ToByteArray(text);
                    }
                    this.publicKeyBytes = data;
                    this.privateKey = PrivateKeyStore.DecodeKey(data, "", "", "PUBLIC", "SSH2 PUBLIC", this.alias);
                }
                else if (type == 14 || type == 15)
                {
                    // LoadPuttyKeyFile fills the container using the store password, then a key
                    // object is built from it. No certificate is read in this branch.
                    KeyContainer puttyKey = new KeyContainer();
                    CertificateEncoding.LoadPuttyKeyFile(puttyKey, text, this.password);
                    this.privateKey = CertificateEncoding.CreateKeyObject(puttyKey, this.alias);
                }
                else if (type == 16 || type == 17) {
                    // The text is accepted only if it contains at least one of the three element
                    // names. It is parsed into a DOM and walked by ReadXmlKeys. Certificates found
                    // go straight into the list; of the keys, only the first becomes privateKey.
                    // Finding neither throws 271.
                    if (text.IndexOf("DSAKeyValue", StringComparison.Ordinal) >= 0 || text.IndexOf("RSAKeyValue", StringComparison.Ordinal) >= 0 || text.IndexOf("X509Data", StringComparison.Ordinal) >= 0) {
                        XmlStreamParser parser = new XmlStreamParser(null, new object());
                        parser.SetBuildDom(true);
                        parser.WriteRaw(text);
                        ObjectList keys = new ObjectList();
                        PrivateKeyStore.ReadXmlKeys(parser.rootNode, this.alias, this.certificates, keys);
                        if (this.certificates.GetCount() <= 0 && keys.GetCount() <= 0) {
                            throw new PgpException(271, "Cannot open certificate store: XML encoding method is unknown.");
                        }
                        if (keys.GetCount() > 0) {
                            this.privateKey = (AsymmetricKeyBase)keys.Get(0);
                        }
                    } else {
                        throw new PgpException(271, "Cannot open certificate store: XML encoding method is unknown.");
                    }
                }
                else if (type == 19 || type == 18)
                {
                    // The JWK's property table replaces attributes. When IsComplete is false,
                    // publicKeyBytes is filled from the exported key, so FindCertificate reports
                    // on the key itself.
                    KeyContainer jsonKey = new KeyContainer();
                    CertificateEncoding.LoadJsonWebKey(jsonKey, text);
                    this.attributes = jsonKey.Properties;
                    if (!jsonKey.IsComplete())
                    {
                        this.publicKeyBytes = StringHelper.DecodePem(StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(jsonKey)), "PUBLIC KEY");
                    }
                    this.privateKey = CertificateEncoding.CreateKeyObject(jsonKey, this.alias);
                }
                else if (type == 7 || type == 6)
                {
                    // Types 6 and 7 hold one DER certificate. Any PgpException from parsing
                    // becomes a generic 271 read error, without the inner exception.
                    try {
                        CertificateBag certificateBag = new CertificateBag();
                        certificateBag.Certificate = PrivateKeyStore.ParseCertificate(CertificateEncoding.EnsureLeadingZero(data));
                        certificateBag.LocalKeyId = PrivateKeyStore.GetDisplayName(certificateBag.Certificate);
                        this.certificates.Add(certificateBag);
                    } catch (PgpException) {
                        string message = "Cannot open certificate store: could not read store data.";
                        throw new PgpException(271, message);
                    }
                } else if (type == 20) {
                    // The store needs an active key, otherwise the inner throw is caught by the
                    // same handler and reported as 271. Its certificate is optional. The key's
                    // property table becomes attributes, which HasPrivateKeyFor later reads for
                    // the handle.
                    try {
                        CertificateStore2 tokenStore = new CertificateStore2();
                        tokenStore.LoadWithPassword(data, this.password);
                        if (tokenStore.GetActiveKey() == null) {
                            throw new PgpException("Invalid PKCS#11 certificate data");
                        }
                        if (tokenStore.GetCertificate() != null) {
                            CertificateBag certificateBag = new CertificateBag();
                            certificateBag.Certificate = tokenStore.GetCertificate().Structure;
                            certificateBag.LocalKeyId = PrivateKeyStore.GetDisplayName(certificateBag.Certificate);
                            this.certificates.Add(certificateBag);
                        }
                        if (tokenStore.GetActiveKey() != null) {
                            this.privateKey = CertificateEncoding.CreateKeyObject(tokenStore.GetActiveKey(), this.alias);
                            this.attributes = tokenStore.GetActiveKey().Properties;
                        }
                    } catch (PgpException) {
                        string message = "Cannot open certificate store: Invalid PKCS#11 certificate data.";
                        throw new PgpException(271, message);
                    }
                }
                else if (type == 22 || type == 21)
                {
                    // The loaded CertificateStore2 is kept in keyStore and each certificate it
                    // holds is added. privateKey is not set here, because FindCertificate picks
                    // the key by subject later. On a fresh store privateKey therefore stays null
                    // and the generated-certificate step below does not run.
                    try
                    {
                        this.keyStore = new CertificateStore2();
                        this.keyStore.LoadWithPassword(data, this.password);
                        if (this.keyStore.GetActiveKey() == null)
                        {
                            throw new PgpException("Invalid BCFKS certificate data");
                        }
                        ObjectList wrappers = this.keyStore.GetAllCertificates();
                        for (int i = 0; i < wrappers.GetCount(); i++)
                        {
                            CertificateWrapper wrapper = (CertificateWrapper)wrappers.Get(i);
                            CertificateBag certificateBag = new CertificateBag();
                            certificateBag.Certificate = wrapper.Structure;
                            certificateBag.LocalKeyId = PrivateKeyStore.GetDisplayName(wrapper.Structure);
                            this.certificates.Add(certificateBag);
                        }
                    }
                    catch (PgpException)
                    {
                        string message = "Cannot open certificate store: Invalid BCFKS certificate data.";
                        throw new PgpException(271, message);
                    }
                }
                    else
                    {
                        string message = "Cannot open certificate store: could not read store data.";
                        throw new PgpException(271, message);
                    }
            // Runs only when this call added no certificate and the key has a private part.
            // Example: a PEM input holding just an RSA PRIVATE KEY block adds nothing to the list,
            // so a generated certificate with HasPrivateKey true is added. FindCertificate can
            // then match it by "*" or by its CN=pem_key_ subject.
            if (this.certificates.GetCount() == initialCount && this.privateKey != null && this.privateKey.GetPrivateKey() != null)
            {
                CertificateBag keyBag = new CertificateBag();
                keyBag.Certificate = PrivateKeyStore.CreateKeyCertificate(this.privateKey);
                keyBag.LocalKeyId = PrivateKeyStore.GetDisplayName(keyBag.Certificate);
                keyBag.HasPrivateKey = true;
                this.certificates.Add(keyBag);
            }
        }
        /// <summary>
        /// Wraps a key in a generated certificate with no issuer manager. Its subject is
        /// CN=pem_key_ plus a new unique id, so each call yields a different subject. The numeric
        /// arguments and SHA1 are passed to CreateCertificate as they are, and CryptoException2 is
        /// converted to PgpException.
        /// </summary>
        private static CertificateChoice CreateKeyCertificate(AsymmetricKeyBase key)
        {
            CertificateChoice choice = new CertificateChoice();
            KeyContainer container = new KeyContainer();
            CertificateEncoding.LoadFromAsn1Key(container, key);
            try
            {
                choice.Certificate = CertificateEncoding.CreateCertificate(container, "CN=pem_key_" + StringHelper.NewUniqueId(), 1, 0, 365, (CertificateManager2)null, (ObjectList)null, "SHA1");
            }
            catch (CryptoException2 ex)
            {
                throw new PgpException(ex);
            }
            return choice;
        }
        /// <summary>
        /// Errors from DecodeComplete propagate; some LoadStore branches wrap them into 271.
        /// </summary>
        private static CertificateChoice ParseCertificate(byte[] data)
        {
            CertificateChoice choice = new CertificateChoice();
            choice.DecodeComplete(data);
            return choice;
        }
        /// <summary>
        /// Depth-first walk of the XML tree. X509Data, RSAKeyValue and DSAKeyValue nodes are
        /// handled without descending further; every other node recurses into all its children in
        /// order. Keys therefore keep document order, and keys.Get(0) is the first key element.
        /// Recognised children are base64-decoded into the matching field; unknown children are
        /// ignored and missing ones stay unset.
        /// </summary>
        private static void ReadXmlKeys(XmlNode node, string keyAlias, ObjectList certificateList, ObjectList keys)
        {
            if (node == null) {
                return;
            }
            // Only the first X509Certificate child of each X509Data is read; an X509Data without
            // one adds nothing.
            if (node.MatchesName("X509Data"))
            {
                XmlNode certificateNode = node.FindChild("X509Certificate");
                if (certificateNode != null)
                {
                    CertificateBag certificateBag = new CertificateBag();
                    certificateBag.Certificate = PrivateKeyStore.ParseCertificate(StringHelper.DecodeBase64(certificateNode.GetAnnotation()));
                    certificateBag.LocalKeyId = PrivateKeyStore.GetDisplayName(certificateBag.Certificate);
                    certificateList.Add(certificateBag);
                }
                return;
            }
            if (node.MatchesName("RSAKeyValue")) {
                KeyContainer rsaKey = new KeyContainer();
                // Key type 1, the same code EncodeOpenSshWithCipher casts to RsaKey.
                rsaKey.KeyType = 1;
                for (int i = 0; i < node.CountChildren(); i++) {
                    XmlNode child = node.ChildAt(i);
                    if (child.MatchesName("Modulus")) {
                        rsaKey.RsaParameters.Modulus = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("Exponent")) {
                        rsaKey.RsaParameters.Exponent = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("D")) {
                        rsaKey.RsaParameters.D = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("P")) {
                        rsaKey.RsaParameters.P = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("Q")) {
                        rsaKey.RsaParameters.Q = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("InverseQ")) {
                        rsaKey.RsaParameters.InverseQ = StringHelper.DecodeBase64(child.GetAnnotation());
                    }
                }
                keys.Add(CertificateEncoding.CreateKeyObject(rsaKey, keyAlias));
                return;
            }
            if (node.MatchesName("DSAKeyValue")) {
                KeyContainer dsaKey = new KeyContainer();
                // Key type 2, the same code EncodeOpenSshWithCipher casts to DsaKey.
                dsaKey.KeyType = 2;
                for (int i = 0; i < node.CountChildren(); i++) {
                    XmlNode child = node.ChildAt(i);
                    if (child.MatchesName("P"))
                    {
                        dsaKey.DsaParameters.P = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("Q")) {
                        dsaKey.DsaParameters.Q = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("G")) {
                        dsaKey.DsaParameters.G = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("Y")) {
                        dsaKey.DsaParameters.Y = StringHelper.DecodeBase64(child.GetAnnotation());
                    } else if (child.MatchesName("X")) {
                        dsaKey.DsaParameters.X = StringHelper.DecodeBase64(child.GetAnnotation());
                    }
                }
                keys.Add(CertificateEncoding.CreateKeyObject(dsaKey, keyAlias));
                return;
            }
            for (int i = 0; i < node.CountChildren(); i++) {
                PrivateKeyStore.ReadXmlKeys(node.ChildAt(i), keyAlias, certificateList, keys);
            }
        }
        /// <summary>
        /// Converts the PEM body text with StringHelper.GetBytes and passes every other argument to
        /// DecodeKey unchanged.
        /// </summary>
        private static AsymmetricKeyBase DecodeKeyText(string body, string keyPassword, string headers, string kind, string format, string keyAlias)
        {
            return PrivateKeyStore.DecodeKey(StringHelper.GetBytes(body), keyPassword, headers, kind, format, keyAlias);
        }
        /// <summary>
        /// Picks a parser by format first and by kind second. SSH2 ENCRYPTED PRIVATE and SSH2
        /// PUBLIC take precedence. A PRIVATE kind then uses PKCS#8, OpenSSH or traditional
        /// decoding, and anything else is decoded as a public key. Headers are scanned first only
        /// to capture DEK-Info, whose cipher name and IV drive traditional decryption. A null key
        /// at the end becomes error 271.
        /// </summary>
        private static AsymmetricKeyBase DecodeKey(byte[] data, string keyPassword, string headers, string kind, string format, string keyAlias)
        {
            byte[] iv = null;
            string cipherName = null;
            bool isPrivate = kind != null && StringHelper.EqualsIgnoreCase(kind, "PRIVATE");
            AsymmetricKeyBase key = null;
            KeyContainer container = new KeyContainer();
            // Headers are read as "name: value" lines, and only DEK-Info is kept. Example:
            // "DEK-Info: AES-128-CBC,<iv>" sets cipherName to AES-128-CBC and takes the IV from
            // the second comma token.
            if (headers != null && headers.Length > 0) {
                int pos = 0;
                while (headers.IndexOf(':', pos) > 0)
                {
                    string name = "";
                    string value = "";
                    while (headers[pos] != ':')
                    {
                        name += headers[pos].ToString();
                        pos++;
                    }
                    // Skips the colon and any spaces before the value.
                    while (headers[pos] == ':' || headers[pos] == ' ')
                    {
                        pos++;
                    }
                    while (headers[pos] != '\r' && headers[pos] != '\n')
                    {
                        // A backslash followed by CR or LF skips to just past the next LF, so the
                        // value continues with the following line.
                        if (headers[pos] == '\\' && headers.Length > pos + 1)
                        {
                            if (headers[pos + 1] == '\n' || headers[pos + 1] == '\r')
                            {
                                while (headers[pos] != '\n')
                                {
                                    pos++;
                                }
                                pos++;
                            }
                        }
                        value += headers[pos].ToString();
                        pos++;
                    }
                    while (headers[pos] == ' ' || (headers[pos] == '\r' || headers[pos] != '\n'))
                    {
                        pos++;
                    }
                    pos++;
                    name = name.Trim();
                    value = value.Trim();
                    if (StringHelper.EqualsIgnoreCase(name, "DEK-Info")) {
                        string[] parts = StringHelper.Tokenize(value, ",", true);
                        cipherName = parts[0];
                        iv = StringHelper.DecodeText(8, StringHelper.GetBytes(parts[1]));
                    }
                }
            }
            // SSH formats are tested before kind. An SSH2 PUBLIC block therefore decodes as public
            // even when a non-empty password made LoadStore set kind to PRIVATE.
            if (StringHelper.EqualsIgnoreCase(format, "SSH2 ENCRYPTED PRIVATE")) {
                CertificateEncoding.LoadSshEncryptedKey(container, data, keyPassword);
                key = CertificateEncoding.CreateKeyObject(container, keyAlias);
            } else if (StringHelper.EqualsIgnoreCase(format, "SSH2 PUBLIC"))
            {
                CertificateEncoding.LoadSshPublicKeyBlob(container, data);
                key = CertificateEncoding.CreateKeyObject(container, keyAlias);
            }
            else if (isPrivate)
            {
                // Private key bytes always go through EnsureLeadingZero before any of the three
                // private decoders.
                data = CertificateEncoding.EnsureLeadingZero(data);
                // PKCS#8 is used only when no DEK-Info header was seen. Format ENCRYPTED PRIVATE
                // asks DecodePkcs8PrivateKey to decrypt with the password; plain PRIVATE does not.
                if (cipherName == null && iv == null && (StringHelper.EqualsIgnoreCase(format, "ENCRYPTED PRIVATE") || StringHelper.EqualsIgnoreCase(format, "PRIVATE")))
                {
                    CertificateEncoding.DecodePkcs8PrivateKey(container, data, false, StringHelper.EqualsIgnoreCase(format, "ENCRYPTED PRIVATE"), keyPassword);
                    key = CertificateEncoding.CreateKeyObject(container, keyAlias);
                }
                else if (StringHelper.EqualsIgnoreCase(format, "OPENSSH PRIVATE"))
                {
                    key = PrivateKeyStore.LoadOpenSshKey(data, keyPassword, keyAlias);
                }
                else {
                    // Traditional key blocks: DecryptPemBlock receives the DEK-Info cipher and IV,
                    // both null when the header was absent. The format selects the type passed to
                    // LoadKeyWithType: RSA 1, DSA 2, EC 3, anything else 0. A decoding failure is
                    // reported as an incorrect password (280).
                    data = CertificateEncoding.DecryptPemBlock(data, keyPassword, cipherName, iv, false);
                    int keyType = 0;
                    if (StringHelper.EqualsIgnoreCase(format, "RSA PRIVATE"))
                    {
                        keyType = 1;
                    }
                    else if (StringHelper.EqualsIgnoreCase(format, "DSA PRIVATE"))
                    {
                        keyType = 2;
                    }
                    else if (StringHelper.EqualsIgnoreCase(format, "EC PRIVATE"))
                    {
                        keyType = 3;
                    }
                    try
                    {
                        CertificateEncoding.LoadKeyWithType(container, keyType, data);
                    }
                    catch (PgpException)
                    {
                        throw new PgpException(280, "Error decoding key: Password was incorrect.");
                    }
                    key = CertificateEncoding.CreateKeyObject(container, keyAlias);
                }
            }
            else
            {
                // Public keys: the DER bytes are re-wrapped as PEM under a label chosen by format
                // and reparsed by LoadPublicPem. A format outside the four listed leaves pem
                // empty.
                data = CertificateEncoding.EnsureLeadingZero(data);
                string pem = "";
                if (StringHelper.EqualsIgnoreCase(format, "RSA PUBLIC"))
                {
                    pem = StringHelper.GetString(StringHelper.PemEncode(data, "RSA PUBLIC KEY"));
                }
                else if (StringHelper.EqualsIgnoreCase(format, "DSA PUBLIC"))
                {
                    pem = StringHelper.GetString(StringHelper.PemEncode(data, "DSA PUBLIC KEY"));
                }
                else if (StringHelper.EqualsIgnoreCase(format, "EC PUBLIC"))
                {
                    pem = StringHelper.GetString(StringHelper.PemEncode(data, "EC PUBLIC KEY"));
                }
                else if (StringHelper.EqualsIgnoreCase(format, "PUBLIC"))
                {
                    pem = StringHelper.GetString(StringHelper.PemEncode(data, "PUBLIC KEY"));
                }
                CertificateEncoding.LoadPublicPem(container, pem);
                key = CertificateEncoding.CreateKeyObject(container, keyAlias);
            }
            if (key == null)
            {
                string message = "Cannot open certificate store: the private key format is unknown.";
                throw new PgpException(271, message);
            }
            return key;
        }
        /// <summary>
        /// Returns the live attributes table, so callers' changes to it show up in this store.
        /// </summary>
        public Hashtable CreateAttributeTable()
        {
            return this.attributes;
        }
        /// <summary>
        /// Derives 48 bytes with the bcrypt-based scheme OpenSSH uses for its keys: the first 32 go
        /// to key and the rest from offset 32 to iv. key may be at most 32 bytes and iv at most 16.
        /// It throws CryptoException2 in FIPS mode. For any kdfName other than bcrypt it returns
        /// without writing key or iv.
        /// </summary>
        internal static void DeriveBcryptKeys(string passphrase, string kdfName, byte[] salt, int rounds, byte[] key, byte[] iv)
        {
            if (SecurityProvider.FipsCompliantEnabled)
            {
                throw new CryptoException2("OpenSSH formatted keys are not supported in FIPS compliance mode.");
            }
            if (StringHelper.EqualsIgnoreCase(kdfName, "bcrypt"))
            {
                // 48 bytes cover a 32-byte AES-256 key plus a 16-byte CBC IV.
                byte[] output = new byte[48];
                byte[] result = new byte[32];
                byte[] temp = new byte[32];
                int remaining = 48;
                // stride = ceil(48/32) = 2 blocks, and amount = ceil(48/2) = 24 bytes taken from
                // each block's 32-byte result.
                int stride = (remaining + 32 - 1) / 32;
                int amount = (remaining + stride - 1) / stride;
                int outputLength = remaining;
                HashAlgorithm sha512 = CryptoUtilities.CreateHashAlgorithm("sha512");
                sha512.Initialize();
                // The passphrase is hashed once with SHA-512, and that hash is reused for every
                // block and round.
                byte[] passBytes = StringHelper.GetBytes(passphrase);
                sha512.TransformFinalBlock(passBytes, 0, passBytes.Length);
                byte[] passHash = CryptoUtilities.GetHashValue(sha512);
                // Salt followed by a 4-byte big-endian block counter that starts at 1.
                byte[] countSalt = new byte[salt.Length + 4];
                DictionaryHelper.Copy(salt, 0, countSalt, 0, salt.Length);
                int count = 1;
                while (remaining > 0)
                {
                    countSalt[salt.Length] = (byte)((count & -16777216) >> 24);
                    countSalt[salt.Length + 1] = (byte)((count & 16711680) >> 16);
                    countSalt[salt.Length + 2] = (byte)((count & 65280) >> 8);
                    countSalt[salt.Length + 3] = (byte)(count & 255);
                    sha512.Initialize();
                    sha512.TransformFinalBlock(countSalt, 0, countSalt.Length);
                    byte[] saltHash = CryptoUtilities.GetHashValue(sha512);
                    // The first round hashes salt plus counter. Each later round hashes the
                    // previous round's output and XORs the new bcrypt result into result. So
                    // rounds = 16 gives one initial and 15 chained hashes, and rounds of 1 or less
                    // gives only the first.
                    BlowfishAlgorithm.BcryptHash(passHash, saltHash, result);
                    System.Array.Copy(result, 0, temp, 0, temp.Length);
                    for (int round = 1; round < rounds; round++)
                    {
                        sha512.Initialize();
                        sha512.TransformFinalBlock(temp, 0, temp.Length);
                        saltHash = CryptoUtilities.GetHashValue(sha512);
                        BlowfishAlgorithm.BcryptHash(passHash, saltHash, temp);
                        for (int j = 0; j < 32; j++)
                        {
                            result[j] ^= temp[j];
                        }
                    }
                    // Output bytes are interleaved: byte i of block count goes to offset i*stride
                    // + count-1. With stride 2, block 1 fills even offsets 0..46 and block 2 fills
                    // odd offsets 1..47, 24 bytes each, after which remaining reaches 0.
                    int copied = amount;
                    amount = ((amount > remaining) ? remaining : amount);
                    for (int i = 0; i < amount; i++)
                    {
                        int dest = i * stride + (count - 1);
                        if (dest >= outputLength)
                        {
                            copied = i;
                            break;
                        }
                        output[dest] = result[i];
                    }
                    remaining -= copied;
                    count++;
                }
                System.Array.Copy(output, 0, key, 0, key.Length);
                System.Array.Copy(output, 32, iv, 0, iv.Length);
            }
        }
        /// <summary>
        /// The password is passed to LoadOpenSshPrivateKeyV1 as given; the result gets the store
        /// alias.
        /// </summary>
        private static AsymmetricKeyBase LoadOpenSshKey(byte[] data, string keyPassword, string keyAlias)
        {
            KeyContainer container = new KeyContainer();
            CertificateEncoding.LoadOpenSshPrivateKeyV1(container, data, keyPassword);
            return CertificateEncoding.CreateKeyObject(container, keyAlias);
        }
        /// <summary>
        /// Uses aes256-cbc and 16 bcrypt rounds; an empty passphrase still switches to no
        /// encryption.
        /// </summary>
        public static byte[] EncodeOpenSsh(AsymmetricKeyBase key, string passphrase, string comment)
        {
            return PrivateKeyStore.EncodeOpenSshWithCipher(key, passphrase, comment, "aes256-cbc", 16);
        }
        /// <summary>
        /// Builds an OpenSSH private key blob: magic, cipher name, KDF name, KDF options, key count
        /// 1, the public key blob and the padded private section. The private section is encrypted
        /// with AES-256-CBC when a passphrase is given. Only aes256-cbc or no cipher is accepted.
        /// Key types 1 to 4 are written; any other type throws.
        /// </summary>
        public static byte[] EncodeOpenSshWithCipher(AsymmetricKeyBase key, string passphrase, string comment, string cipherName, int rounds)
        {
            string kdfName = "bcrypt";
            // Zero or negative rounds fall back to 16.
            if (rounds <= 0)
            {
                rounds = 16;
            }
            // An empty passphrase overrides any cipher: both names become none and no key
            // derivation happens. A passphrase with an empty cipher means aes256-cbc, and any
            // other cipher name throws 283.
            if (StringHelper.IsEmpty(passphrase))
            {
                cipherName = "none";
                kdfName = "none";
            }
            else if (StringHelper.IsEmpty(cipherName))
            {
                cipherName = "aes256-cbc";
            }
            else if (!StringHelper.EqualsIgnoreCase(cipherName, "aes256-cbc")) {
                throw new PgpException(283, "Cannot encode certificate: unsupported encryption algorithm " + cipherName);
            }
            // Sized for AES-256-CBC and filled only on the bcrypt path.
            byte[] aesKey = new byte[32];
            byte[] aesIv = new byte[16];
            int blockSize = 16;
            ByteBuffer4 output = new ByteBuffer4();
            output.AppendCString("openssh-key-v1");
            output.AppendString(cipherName);
            output.AppendString(kdfName);
            try {
                // KDF options hold a fresh 16-byte random salt and the round count; without a KDF
                // an empty string is written in their place.
                if (StringHelper.EqualsIgnoreCase(kdfName, "bcrypt")) {
                    byte[] salt = new byte[16];
                    CryptoUtilities.FillRandomBytes(salt);
                    PrivateKeyStore.DeriveBcryptKeys(passphrase, kdfName, salt, rounds, aesKey, aesIv);
                    ByteBuffer4 kdfOptions = new ByteBuffer4();
                    kdfOptions.AppendPrefixed(salt);
                    kdfOptions.AppendInt32(rounds);
                    output.AppendPrefixed(kdfOptions.ToArray());
                } else if (StringHelper.EqualsIgnoreCase(kdfName, "none")) {
                    output.AppendString("");
                }
                // Key count: exactly one key is written.
                output.AppendInt32(1);
                // Two copies of one random check value open the private section, so a reader can
                // compare them after decryption to detect a wrong passphrase.
                byte[] checkBytes = new byte[4];
                CryptoUtilities.FillRandomBytes(checkBytes);
                int checkInt = BitConverter.ToInt32(checkBytes, 0);
                ByteBuffer4 publicBlob = new ByteBuffer4();
                ByteBuffer4 privateBlob = new ByteBuffer4();
                privateBlob.AppendInt32(checkInt);
                privateBlob.AppendInt32(checkInt);
                int keyType = key.GetKeyType();
                // The public blob holds e then n. The private section repeats the type name and
                // stores n, e, d, the coefficient, then the two primes.
                if (keyType == 1) {
                    RsaKey rsa = (RsaKey)key;
                    publicBlob.AppendString("ssh-rsa");
                    publicBlob.AppendPrefixed(rsa.PublicExponent.ToByteArray());
                    publicBlob.AppendPrefixed(rsa.Modulus.ToByteArray());
                    output.AppendPrefixed(publicBlob.ToArray());
                    privateBlob.AppendString("ssh-rsa");
                    privateBlob.AppendPrefixed(rsa.Modulus.ToByteArray());
                    privateBlob.AppendPrefixed(rsa.PublicExponent.ToByteArray());
                    privateBlob.AppendPrefixed(rsa.PrivateExponent.ToByteArray());
                    privateBlob.AppendPrefixed(rsa.Coefficient.ToByteArray());
                    privateBlob.AppendPrefixed(rsa.Prime1.ToByteArray());
                    privateBlob.AppendPrefixed(rsa.Prime2.ToByteArray());
                }
                else if (keyType == 2) {
                    publicBlob.AppendString("");
                    DsaKey dsa = (DsaKey)key;
                    publicBlob.AppendPrefixed(dsa.Prime.ToByteArray());
                    publicBlob.AppendPrefixed(dsa.Subprime.ToByteArray());
                    publicBlob.AppendPrefixed(dsa.Generator.ToByteArray());
                    publicBlob.AppendPrefixed(dsa.PublicValue.ToByteArray());
                    output.AppendPrefixed(publicBlob.ToArray());
                    privateBlob.AppendString("");
                    privateBlob.AppendPrefixed(dsa.Prime.ToByteArray());
                    privateBlob.AppendPrefixed(dsa.Subprime.ToByteArray());
                    privateBlob.AppendPrefixed(dsa.Generator.ToByteArray());
                    privateBlob.AppendPrefixed(dsa.PublicValue.ToByteArray());
                    privateBlob.AppendPrefixed(dsa.PrivateValue.ToByteArray());
                } else if (keyType == 3) {
                    EcKey ec = (EcKey)key;
                    int curveId = ec.CurveId;
                    string curveName;
                    if (curveId == 0) {
                        publicBlob.AppendString("ecdsa-sha2-nistp256");
                        privateBlob.AppendString("ecdsa-sha2-nistp256");
                        curveName = "nistp256";
                    } else if (curveId == 1) {
                        publicBlob.AppendString("ecdsa-sha2-nistp384");
                        privateBlob.AppendString("ecdsa-sha2-nistp384");
                        curveName = "nistp384";
                    } else {
                        if (curveId != 2) {
                            throw new PgpException(283, "Unsupported algorithm.");
                        }
                        publicBlob.AppendString("ecdsa-sha2-nistp521");
                        privateBlob.AppendString("ecdsa-sha2-nistp521");
                        curveName = "nistp521";
                    }
                    CertificateKey point = new CertificateKey();
                    point.curveId = curveId;
                    point.publicX = CertificateKey.PadLeft(ec.PublicX.ToByteArray(), point.GetKeySize());
                    point.publicY = CertificateKey.PadLeft(ec.PublicY.ToByteArray(), point.GetKeySize());
                    byte[] encodedPoint = point.EncodePoint(false);
                    publicBlob.AppendString(curveName);
                    publicBlob.AppendPrefixed(encodedPoint);
                    output.AppendPrefixed(publicBlob.ToArray());
                    privateBlob.AppendString(curveName);
                    privateBlob.AppendPrefixed(encodedPoint);
                    privateBlob.AppendPrefixed(ec.PrivateValue.ToByteArray());
                } else if (keyType == 4) {
                    EdDsaKey ed = (EdDsaKey)key;
                    byte[] publicData = ((EdPublicKey)ed.GetPublicKey()).GetData();
                    string algorithmName = (ed.Curve == 3) ? "ssh-ed25519" : "ssh-ed448";
                    publicBlob.AppendString(algorithmName);
                    publicBlob.AppendPrefixed(publicData);
                    output.AppendPrefixed(publicBlob.ToArray());
                    byte[] privateData = ((EdPrivateKey)ed.GetPrivateKey()).GetPublicData();
                    ByteBuffer4 edBlob = new ByteBuffer4();
                    edBlob.AppendString(algorithmName);
                    edBlob.AppendPrefixed(publicData);
                    byte[] combined = new byte[privateData.Length + publicData.Length];
                    SystemUtils.CopyElements(privateData, 0, combined, 0, privateData.Length);
                    SystemUtils.CopyElements(publicData, 0, combined, privateData.Length, publicData.Length);
                    edBlob.AppendPrefixed(combined);
                    privateBlob.AppendBytes(edBlob.ToArray());
                } else
                {
                    throw new PgpException("Unsupported key algorithm.");
                }
                // The comment closes the private section before padding.
                privateBlob.AppendString(comment);
                // Padding bytes run 1, 2, 3, ... up to the next multiple of 16, and a full block
                // is added when the length is already aligned. Example: 100 bytes gives 100 % 16 =
                // 4, so 12 bytes valued 1..12 bring the section to 112. A 112-byte section would
                // get 16 more.
                int padLength = blockSize - privateBlob.GetLength() % blockSize;
                byte[] padding = new byte[padLength];
                for (int i = 0; i < padLength; i++)
                {
                    padding[i] = (byte)(i + 1);
                }
                privateBlob.AppendBytes(padding);
                byte[] encrypted = privateBlob.ToArray();
                // The section is already block-aligned, so AES runs with PaddingMode.None. With
                // cipher none the padded section is stored unencrypted. Encryption errors become
                // 283.
                if (StringHelper.EqualsIgnoreCase(cipherName, "aes256-cbc"))
                {
                    SymmetricAlgorithm aes = CryptoUtilities.CreateSymmetricAlgorithm("aes");
                    CryptoUtilities.SetCipherMode(aes, CipherMode.CBC);
                    CryptoUtilities.SetPaddingMode(aes, PaddingMode.None);
                    ICryptoTransform encryptor = aes.CreateEncryptor(aesKey, aesIv);
                    try
                    {
                        encrypted = encryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
                    }
                    catch (Exception ex)
                    {
                        throw new PgpException(283, PgpException.GetMessage(ex));
                    }
                }
                output.AppendPrefixed(encrypted);
            }
            catch (CryptoException2 ex)
            {
                throw new PgpException(271, "Failed to encode OpenSSH private key: " + PgpException.GetMessage(ex));
            }
            return output.ToArray();
        }
        /// <summary>
        /// Issuer and serial are empty, so only the thumbprint, or the subject tests if the
        /// thumbprint is empty, can match.
        /// </summary>
        public virtual SessionSettings FindByThumbprint(string thumbprint) {
            return this.FindCertificate("", "", "", null, thumbprint);
        }
        /// <summary>
        /// Both values must be non-empty for the issuer/serial test to run. Otherwise matching
        /// falls through to the subject tests with an empty subject, where the substring check
        /// picks the first bag.
        /// </summary>
        public virtual SessionSettings FindByIssuerSerial(string issuer, string serial) {
            return this.FindCertificate(issuer, serial, "", null, null);
        }
        /// <summary>
        /// Subject and key-id lookup, with no thumbprint and no issuer/serial test.
        /// </summary>
        public virtual SessionSettings FindBySubjectKey(string subject, byte[] keyId)
        {
            return this.FindCertificate("", "", subject, keyId, null);
        }
        /// <summary>
        /// Scans every bag and applies the first criterion that is set: thumbprint, then issuer
        /// with serial, then subject and key id. It then builds a SessionSettings. A loaded public
        /// key is described first, ignoring any match. Otherwise the matched certificate is
        /// described. With neither, it throws 272 unless privateKey is set, in which case an empty
        /// result is returned.
        /// </summary>
        protected internal virtual SessionSettings FindCertificate(string issuer, string serial, string subject, byte[] keyId, string thumbprint)
        {
            CertificateBag match = null;
            if (thumbprint != null)
            {
                thumbprint = thumbprint.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            }
            for (int i = 0; i < this.certificates.GetCount(); i++) {
                CertificateBag bag = (CertificateBag)this.certificates.Get(i);
                // The hash is chosen by hex length: 32 uses MD5, 40 SHA-1 and 64 SHA-256, and any
                // other length throws 272. The first bag whose lower-case hash matches ends the
                // scan. Non-matching bags skip all the other tests.
                if (thumbprint != null && thumbprint.Length > 0)
                {
                    string hash = "";
                    if (thumbprint.Length == 32)
                    {
                        hash = bag.ComputeMd5Thumbprint();
                    }
                    else if (thumbprint.Length == 40)
                    {
                        hash = bag.ComputeSha1Thumbprint();
                    }
                    else
                    {
                        if (thumbprint.Length != 64)
                        {
                            throw new PgpException(272, "Unsupported thumbprint hash algorithm.");
                        }
                        hash = bag.ComputeSha256Thumbprint();
                    }
                    if (!hash.Equals(thumbprint))
                    {
                        continue;
                    }
                    match = bag;
                    break;
                }

                // Issuer must match exactly; the serial is compared case-insensitively with
                // GetFingerprint's hex. There is no break, so the last matching bag wins, and the
                // subject tests are never reached.
                if (issuer.Length > 0 && serial.Length > 0)
                {
                    string issuerName = this.GetIssuerName(bag.Certificate);
                    string serialNumber = this.GetFingerprint(bag.Certificate);
                    if (issuerName.Equals(issuer) && serialNumber.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals(serial.ToUpper(System.Globalization.CultureInfo.InvariantCulture)))
                    {
                        match = bag;
                    }
                    continue;
                }


                // Subject tests in priority order. "*" takes the first bag. An exact or
                // normalized-DN case-insensitive match ends the scan. A substring match counts
                // only if nothing matched yet. A key id equal to the bag's raw bytes overrides any
                // earlier pick. Example: subject "alpha" with bags CN=alpha one and CN=alpha two
                // keeps the first as a substring match.
                string displayName = PrivateKeyStore.GetDisplayName(bag.Certificate);
                if (subject.Equals("*"))
                {
                    match = bag;
                    break;
                }

                if (StringHelper.EqualsIgnoreCase(displayName, subject) || StringHelper.EqualsIgnoreCase(CertificateEncoding.NormalizeDistinguishedName(displayName), CertificateEncoding.NormalizeDistinguishedName(subject)))
                {
                    match = bag;
                    break;
                }

                if (match == null && (displayName.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(subject.ToLower(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal) > -1 || CertificateEncoding.NormalizeDistinguishedName(displayName).ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(CertificateEncoding.NormalizeDistinguishedName(subject.ToLower(System.Globalization.CultureInfo.InvariantCulture)), StringComparison.Ordinal) > -1))
                {
                    match = bag;
                }

                if (StringHelper.BytesEqual(keyId, this.GetRawBytes(bag.Certificate)))
                {
                    match = bag;
                }
            }
            SessionSettings info = new SessionSettings();
            // Realm is named from key types 1 to 4. The hash input is the bytes after
            // EnsureLeadingZero when they are not PEM, or after NormalizePrivateKeyBytes when they
            // are. The MD5, SHA-1 and SHA-256 hex digests go to nonce, token and cookie.
            if (this.publicKeyBytes != null && this.publicKeyBytes.Length != 0)
            {
                info.SetPayload(this.publicKeyBytes);
                if (this.privateKey.GetKeyType() == 1)
                {
                    info.SetRealm("RSA_RSA");
                }
                else if (this.privateKey.GetKeyType() == 2)
                {
                    info.SetRealm("X957_DSA");
                }
                else if (this.privateKey.GetKeyType() == 3)
                {
                    info.SetRealm("IdEcPublicKey");
                }
                else if (this.privateKey.GetKeyType() == 4)
                {
                    info.SetRealm("EdDSA");
                }
                byte[] keyData = SecurityProvider.EmptyBytes;
                if (!CertificateEncoding.PemRegex.Match(StringHelper.ToText(this.publicKeyBytes)).HasMatch())
                {
                    keyData = CertificateEncoding.EnsureLeadingZero(this.publicKeyBytes);
                }
                else
                {
                    keyData = CertificateEncoding.NormalizePrivateKeyBytes(this.publicKeyBytes);
                }
                info.SetNonce(CertificateEncoding.ComputeHashHex("MD5", keyData));
                info.SetToken(CertificateEncoding.ComputeHashHex("SHA1", keyData));
                info.SetCookie(CertificateEncoding.ComputeHashHex("SHA256", keyData));
                if (this.privateKey != null)
                {
                    info.SetRetryCount(this.privateKey.GetKeySize());
                }
            }
            else if (match != null)
            {
                this.currentSubject = PrivateKeyStore.GetDisplayName(match.Certificate);
                // Key-store backed stores switch the current key to the one for the matched
                // subject, replacing both privateKey and attributes.
                if (this.keyStore != null)
                {
                    this.keyStore.SelectBySubject(this.currentSubject);
                    this.privateKey = CertificateEncoding.CreateKeyObject(this.keyStore.GetActiveKey(), this.alias);
                    this.attributes = this.keyStore.GetActiveKey().Properties;
                }
                // Fields come from the certificate getters below. The three digests are over the
                // raw certificate bytes and use the same nonce, token and cookie slots as the key
                // case.
                byte[] rawBytes = this.GetRawBytes(match.Certificate);
                info.SetPayload(rawBytes);
                info.SetUserName(this.GetNotBefore(match.Certificate));
                info.SetPassword(this.GetNotAfter(match.Certificate));
                info.SetCertificateStore(this.GetExtensions(match.Certificate));
                info.SetHost(this.GetIssuerName(match.Certificate));
                info.SetAuthData(this.GetSubjectName(match.Certificate));
                info.SetPort(match.LocalKeyId);
                info.SetRealm(this.GetSignatureName(match.Certificate));
                info.SetRetryCount(this.GetVersionNumber(match.Certificate));
                info.SetServerName(this.GetFingerprint(match.Certificate));
                info.SetLanguage(this.GetSubjectKeyId(match.Certificate));
                info.SetResource(this.currentSubject);
                info.SetAuthMechanism(PrivateKeyStore.GetDisplayNameHex(match.Certificate));
                info.SetNonce(CertificateEncoding.ComputeHashHex("MD5", rawBytes));
                info.SetToken(CertificateEncoding.ComputeHashHex("SHA1", rawBytes));
                info.SetCookie(CertificateEncoding.ComputeHashHex("SHA256", rawBytes));
                info.SetSessionId(this.GetCertificateVersion(match.Certificate));
                info.SetVersion(match.FriendlyName);
                info.SetSecure(match.HasPrivateKey);
            }
            else if (this.privateKey == null)
            {
                throw new PgpException(272, "Cannot find specified certificate.");
            }
            // Updated on every successful call, including the empty-result case.
            this.resultBytes = info.GetPayload();
            return info;
        }
        /// <summary>
        /// Always throws; certificates cannot be removed from this store.
        /// </summary>
        public virtual void RemoveCertificate(string subject)
        {
            throw new PgpException(PlatformUnavailableError, "Not implemented.");
        }
        /// <summary>
        /// These encoded bytes are what PEM export, hashing and key-id comparison all use.
        /// </summary>
        protected internal byte[] GetRawBytes(CertificateChoice cert)
        {
            return StringHelper.Copy(cert.IsIncludeHeader());
        }
        /// <summary>
        /// First validity time, parsed according to its tag and formatted as dd-MMM-yyyy HH:mm:ss.
        /// </summary>
        protected internal string GetNotBefore(CertificateChoice cert)
        {
            return SyndicationDate.FormatDate(CertificateEncoding.ParseTimeValue(cert.Certificate.TbsCertificate.Validity.First.expectedTag, cert.Certificate.TbsCertificate.Validity.First.time), "dd-MMM-yyyy HH:mm:ss");
        }
        /// <summary>
        /// Second validity time, in the same format.
        /// </summary>
        protected internal string GetNotAfter(CertificateChoice cert)
        {
            return SyndicationDate.FormatDate(CertificateEncoding.ParseTimeValue(cert.Certificate.TbsCertificate.Validity.Second.expectedTag, cert.Certificate.TbsCertificate.Validity.Second.time), "dd-MMM-yyyy HH:mm:ss");
        }
        /// <summary>
        /// Decodes extensions only when their includeHeader flag is set; otherwise it returns an
        /// empty list, never null.
        /// </summary>
        protected internal ObjectList GetExtensions(CertificateChoice cert)
        {
            if (cert.Certificate.TbsCertificate.Extensions.includeHeader)
            {
                ExtensionList extensions = new ExtensionList();
                extensions.DecodeComplete(cert.Certificate.TbsCertificate.Extensions.content);
                return CertificateEncoding.ToExtensionList(extensions);
            }
            return new ObjectList();
        }
        /// <summary>
        /// Compared against GetDisplayName strings for chain building and issuer matching, so both
        /// must keep using ToDistinguishedName.
        /// </summary>
        protected internal string GetIssuerName(CertificateChoice cert)
        {
            return CertificateEncoding.ToDistinguishedName(cert.Certificate.TbsCertificate.Issuer.Rdns);
        }
        protected internal string GetSubjectName(CertificateChoice cert)
        {
            return CertificateEncoding.FormatDistinguishedName(cert.Certificate.TbsCertificate.Issuer.Rdns, true);
        }
        protected internal static string GetSerialNumber(CertificateChoice cert)
        {
            return CertificateEncoding.PublicKeyPem(cert.Certificate.TbsCertificate.SubjectPublicKeyInfo);
        }
        /// <summary>
        /// Algorithm name of the subject public key info; FindCertificate stores it as the realm.
        /// </summary>
        protected internal string GetSignatureName(CertificateChoice cert)
        {
            return CertificateEncoding.KeyAlgorithmName(cert.Certificate.TbsCertificate.SubjectPublicKeyInfo);
        }
        /// <summary>
        /// Key size from the subject public key info; FindCertificate stores it as the retry count.
        /// </summary>
        protected internal int GetVersionNumber(CertificateChoice cert)
        {
            return CertificateEncoding.KeySizeBits(cert.Certificate.TbsCertificate.SubjectPublicKeyInfo);
        }
        /// <summary>
        /// Serial read as a positive integer, written in upper-case hex and left-padded to two
        /// digits per byte. Example: serial bytes 00 0A give 10, then "A", padded to "000A".
        /// </summary>
        protected internal string GetFingerprint(CertificateChoice cert)
        {
            byte[] serial = cert.Certificate.TbsCertificate.SerialNumber.content;
            string hex = new BigIntegerValue(1, serial).ToString(16).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            for (int i = hex.Length; i < serial.Length * 2; i++)
            {
                hex = "0" + hex;
            }
            return hex;
        }
        /// <summary>
        /// Name of the outer signature algorithm, looked up from its OID value.
        /// </summary>
        protected internal string GetSubjectKeyId(CertificateChoice cert)
        {
            return CertificateEncoding.GetSignatureAlgorithmName(cert.Certificate.SignatureAlgorithm.Algorithm.Value);
        }
        /// <summary>
        /// Subject DN; it is also the LocalKeyId of every bag LoadStore creates, which GetChain
        /// matches on.
        /// </summary>
        protected internal static string GetDisplayName(CertificateChoice cert)
        {
            return CertificateEncoding.ToDistinguishedName(cert.Certificate.TbsCertificate.Subject.Rdns);
        }
        /// <summary>
        /// Subject RDNs through FormatDistinguishedName with true; FindCertificate stores the
        /// result as the auth mechanism.
        /// </summary>
        protected internal static string GetDisplayNameHex(CertificateChoice cert)
        {
            return CertificateEncoding.FormatDistinguishedName(cert.Certificate.TbsCertificate.Subject.Rdns, true);
        }
        /// <summary>
        /// X.509 stores the version zero-based, so 0, 1 and 2 map to V1, V2 and V3; any other value
        /// gives an empty string.
        /// </summary>
        protected internal string GetCertificateVersion(CertificateChoice cert)
        {
            switch (((VersionNumber)cert.Certificate.TbsCertificate.Version.Value).Value)
            {
                case 0:
                    {
                        return "V1";
                    }
                case 1:
                    {
                        return "V2";
                    }
                case 2:
                    {
                        return "V3";
                    }
            }
            return "";
        }
        /// <summary>
        /// Ignores subject and returns the store's one current key, or null.
        /// </summary>
        public virtual AsymmetricKey GetPrivateKeyAlgorithm(string subject)
        {
            if (this.privateKey != null)
            {
                return this.privateKey.GetPrivateKey();
            }
            return null;
        }
        /// <summary>
        /// privateKey wins whenever it is set. Otherwise the scan differs from FindCertificate: "*"
        /// keeps overwriting so the last bag wins, an exact case-sensitive subject also overwrites,
        /// a substring counts only before any match, and a key-id match overrides. With no match
        /// the result is null.
        /// </summary>
        public virtual Certificate GetPublicKeyAlgorithm(string subject, byte[] keyId)
        {
            if (this.privateKey != null)
            {
                return this.privateKey.GetPublicKey();
            }
            CertificateBag match = null;
            for (int i = 0; i < this.certificates.GetCount(); i++) {
                CertificateBag bag = (CertificateBag)this.certificates.Get(i);
                if (subject.Equals("*"))
                {
                    match = bag;
                }
                else if (PrivateKeyStore.GetDisplayName(bag.Certificate).Equals(subject))
                {
                    match = bag;
                }
                else if (match == null && PrivateKeyStore.GetDisplayName(bag.Certificate).IndexOf(subject, StringComparison.Ordinal) > -1)
                {
                    match = bag;
                }
                if (StringHelper.BytesEqual(keyId, this.GetRawBytes(bag.Certificate)))
                {
                    match = bag;
                }
            }
            return this.GetKeyFromCertificate(match != null ? match.Certificate : null);
        }
        protected internal Certificate GetKeyFromCertificate(CertificateChoice cert)
        {
            if (cert != null)
            {
                return CertificateEncoding.ToAsymmetricKeyParameter(cert.Certificate.TbsCertificate.SubjectPublicKeyInfo);
            }
            return null;
        }
        /// <summary>
        /// Uses the same scan as GetPublicKeyAlgorithm, but here a matched certificate's key is
        /// preferred over privateKey. With neither, empty bytes are PEM-encoded under PUBLIC KEY.
        /// </summary>
        public virtual string GetPublicKeyPem(string subject, byte[] keyId)
        {
            CertificateBag match = null;
            for (int i = 0; i < this.certificates.GetCount(); i++) {
                CertificateBag bag = (CertificateBag)this.certificates.Get(i);
                if (subject.Equals("*"))
                {
                    match = bag;
                }
                else if (PrivateKeyStore.GetDisplayName(bag.Certificate).Equals(subject))
                {
                    match = bag;
                }
                else if (match == null && PrivateKeyStore.GetDisplayName(bag.Certificate).IndexOf(subject, StringComparison.Ordinal) > -1)
                {
                    match = bag;
                }
                if (StringHelper.BytesEqual(keyId, this.GetRawBytes(bag.Certificate)))
                {
                    match = bag;
                }
            }
            byte[] encoded = SecurityProvider.EmptyBytes;
            Certificate publicKey = null;
            if (match != null && match.Certificate != null)
            {
                publicKey = this.GetKeyFromCertificate(match.Certificate);
            }
            else if (this.privateKey != null) {
                publicKey = this.privateKey.GetPublicKey();
            }
            if (publicKey != null)
            {
                encoded = publicKey.Encode();
            }
            return StringHelper.GetString(StringHelper.PemEncode(encoded, "PUBLIC KEY"));
        }
        /// <summary>
        /// Returns the private key as PEM text labelled PRIVATE KEY and ignores subject. Type 20
        /// throws 288. It returns null when there is no key, and any exception during encoding is
        /// caught and also gives null. A key object without a private part yields PEM of empty
        /// bytes.
        /// </summary>
        public virtual string GetPrivateKeyXml(string subject)
        {
            if (this.storeType == 20) {
                throw new PgpException(288, "PKCS#11 private key cannot be exported");
            }
            try
            {
                if (this.privateKey == null) {
                    return null;
                }
                AsymmetricKey key = this.privateKey.GetPrivateKey();
                byte[] encoded = SecurityProvider.EmptyBytes;
                if (key != null)
                {
                    encoded = key.Encode();
                }
                return StringHelper.GetString(StringHelper.PemEncode(encoded, "PRIVATE KEY"));
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Type 20 reads the handle from attributes. A missing entry makes the unboxing throw,
        /// which is caught, so the answer is false. Other types need privateKey with a private
        /// part.
        /// </summary>
        public virtual bool HasPrivateKeyFor(string subject)
        {
            try
            {
                if (this.storeType == 20)
                {
                    return (ulong)DictionaryHelper.Get(this.attributes, "PKCS11_PRIVATE_KEY_HANDLE") != 0UL;
                }
                return this.privateKey != null && this.privateKey.GetPrivateKey() != null;
            }
            catch (Exception)
            {
            }
            return false;
        }
        public virtual string GetKeyContainerName(string subject) {
            return "";
        }
        /// <summary>
        /// Returns -1 for certificates without a key, 0 for an empty store, and otherwise the key's
        /// type code.
        /// </summary>
        public virtual int GetSlotIndex()
        {
            if (this.privateKey == null)
            {
                if (this.certificates.GetCount() > 0)
                {
                    return -1;
                }
                return 0;
            }
            else
            {
                return this.privateKey.GetKeyType();
            }
        }
        /// <summary>
        /// The starting certificate is the last bag whose LocalKeyId equals subject, otherwise the
        /// first bag. It is added as PEM, and BuildChain then appends issuers upward. An empty
        /// store gives an empty array.
        /// </summary>
        public virtual CertificateManager2[] GetChain(string subject)
        {
            ObjectList chain = new ObjectList();
            CertificateChoice found = null;
            for (int i = 0; i < this.certificates.GetCount(); i++) {
                CertificateBag bag = (CertificateBag)this.certificates.Get(i);
                if (bag.LocalKeyId.Equals(subject))
                {
                    found = bag.Certificate;
                }
            }
            if (found == null && this.certificates.GetCount() > 0)
            {
                found = ((CertificateBag)this.certificates.Get(0)).Certificate;
            }
            if (found != null)
            {
                chain.Add(new CertificateManager2(StringHelper.PemEncode(this.GetRawBytes(found), "CERTIFICATE")));
                this.BuildChain(found, chain);
            }
            return (CertificateManager2[])chain.ToArray(typeof(CertificateManager2));
        }
        /// <summary>
        /// Stops at a self-issued certificate, where subject equals issuer. Otherwise it tries each
        /// bag whose subject equals the issuer name, adding and recursing into the first that
        /// verifies cert's signature. Candidates that fail or throw CryptoException2 are skipped,
        /// and if none verify the chain ends here.
        /// </summary>
        private void BuildChain(CertificateChoice cert, ObjectList chain)
        {
            string subject = PrivateKeyStore.GetDisplayName(cert);
            string issuer = this.GetIssuerName(cert);
            if (subject.Equals(issuer))
            {
                return;
            }
            for (int i = 0; i < this.certificates.GetCount(); i++)
            {
                CertificateBag bag = (CertificateBag)this.certificates.Get(i);
                string candidate = PrivateKeyStore.GetDisplayName(bag.Certificate);
                if (issuer.Equals(candidate))
                {
                    CertificateManager2 issuerCertificate = new CertificateManager2(StringHelper.PemEncode(this.GetRawBytes(bag.Certificate), "CERTIFICATE"));
                    try
                    {
                        if (CertificateEncoding.VerifyCertificate(cert.Certificate, issuerCertificate))
                        {
                            chain.Add(issuerCertificate);
                            this.BuildChain(bag.Certificate, chain);
                            return;
                        }
                    }
                    catch (CryptoException2)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Writes every bag to manager, including a generated certificate, as PEM with its subject,
        /// issuer and serial hex, and false as the last argument.
        /// </summary>
        public virtual void ReadCertificates(CertificateManager manager)
        {
            for (int i = 0; i < this.certificates.GetCount(); i++)
            {
                CertificateChoice cert = ((CertificateBag)this.certificates.Get(i)).Certificate;
                manager.WriteExtendedEntry(StringHelper.PemEncode(this.GetRawBytes(cert), "CERTIFICATE"), PrivateKeyStore.GetDisplayName(cert), this.GetIssuerName(cert), this.GetFingerprint(cert), false);
            }
        }
        /// <summary>
        /// This member and each one below it through SetHandle always throws PgpException with
        /// PlatformUnavailableError.
        /// </summary>
        public virtual void AddGeneratedCertificate(string subject, int keyType, int serialNumber, int validityDays, CertificateManager2 issuer, SessionSettings settings, ObjectList extensions, string algorithm, int flags, string keyPassword, string keyAlias)
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
        public virtual byte[] ExportPfx(string subject)
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
        public virtual void ImportPrivateKey(string fileName, string keyPassword, string subject, int flags)
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
        public virtual void ImportPrivateKey(byte[] data, string keyPassword, string subject, int flags)
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
        public virtual void AddCertificate(string subject, int keyType, int serialNumber, int validityDays, CertificateManager2 issuer, SessionSettings settings, ObjectList extensions, string algorithm, int flags, string keyPassword)
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
        public virtual string CreateSignedCertificate(byte[] request, int serialNumber, int validityDays, int flags, string algorithm)
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
        public virtual nint GetHandle()
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
        public virtual void SetHandle(nint handle)
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
    }
}
