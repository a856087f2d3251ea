/*
 * Wraps an X509Store from the Windows certificate store. The constructor refuses other platforms,
 * and OpenStore opens a named store read-only. Lookups then scan objStore's certificates:
 * FindCertificate records its subject name and certificate bytes in CertName and CertBytes and
 * caches its result in X509Cert, and ExportPfx and CreateSignedCertificate read that cached state,
 * so a FindCertificate call (directly or through a FindBy wrapper) has to come first. The
 * name-based helpers match either FriendlyName or Subject and keep the last match in enumeration
 * order. Keys are returned either as PEM text or as AsymmetricKey objects, and each write
 * operation opens the store read-write, makes its change and closes it again.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#pragma warning disable IDE0060, RCS1163
namespace Ixvazo
{
    /// <summary>
    /// Windows Certificate Store
    /// </summary>
    internal sealed class CertificateStore : SecurityProvider, IMessageSession, IDisposable
    {
        /// <summary>
        /// Result of the latest FindCertificate call. CreateSignedCertificate takes the issuer name
        /// from its resource field, which holds the reversed subject, and takes the private key
        /// entry name from its port field, which holds the display name.
        /// </summary>
        private SessionSettings? X509Cert;
        /// <summary>
        /// Null until OpenStore runs and again after CloseStore. Most methods dereference it with
        /// the null-forgiving operator, so OpenStore must be called before any lookup or write.
        /// </summary>
        private X509Store? objStore;
        /// <summary>
        /// Subject name passed to the last FindCertificate. ExportPfx matches certificates against
        /// it, where "*" accepts the first certificate, and CreateSignedCertificate uses it to find
        /// the public key.
        /// </summary>
        private string CertName = "";
        /// <summary>
        /// Password captured by OpenStore. AddCertificate and AddGeneratedCertificate pass it to
        /// CreateKeyBytes, and when it is non-empty they also use it to load the generated blob.
        /// </summary>
        private string CertPass = "";
        /// <summary>
        /// Copy of the certificate bytes passed to the last FindCertificate;
        /// CreateSignedCertificate reuses it as the raw public-key match when it looks up the
        /// public key.
        /// </summary>
        private byte[] CertBytes = SecurityProvider.EmptyBytes;
        /// <summary>
        /// Windows Certificate Store class defult constructor
        /// </summary>
        protected internal CertificateStore() : base(new ()) 
        {
            // Construction throws PlatformUnavailableError when not on Windows, so an instance can
            // only exist on Windows.
            if (!SecurityProvider.IsWindowsPlatform()) throw new PgpException(PlatformUnavailableError, "Windows certificate store is not supported in Linux or Mac");
        }
        /// <summary>
        /// Close cypto store if open
        /// </summary>
        /// <param name="disposing">bool</param>
        public override void DisposeManaged(bool disposing)
        {
            // The store is closed only on explicit disposal, not during finalization; base cleanup
            // runs in both cases.
            if (disposing) this.CloseStore();
            base.DisposeManaged(disposing);
        }
        /// <summary>
        /// Set store search parameters
        /// </summary>
        /// <param name="location">int</param>
        /// <param name="storeBytes">byte[]</param>
        /// <param name="password">string</param>
        public void OpenStore(int location, byte[] storeBytes, string password)
        {
            CertPass = password;
            // The store name arrives as UTF-8 bytes. A location of 0 selects CurrentUser, and any
            // other value selects LocalMachine.
            string storeName = StringHelper.DecodeUtf8(storeBytes);
            objStore = new X509Store(storeName, location == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
            // Opened read-only; every method that changes the store reopens it read-write on its
            // own.
            objStore.Open(OpenFlags.ReadOnly);
        }
        /// <summary>
        /// Close the store if open
        /// </summary>
        public void CloseStore()
        {
            // The null check makes CloseStore safe to call twice. Clearing the field means any
            // later lookup throws NullReferenceException until OpenStore is called again.
            if (objStore != null)
            {
                objStore.Close();
                objStore = null;
            }
        }
        /// <summary>
        /// find a certificate using a thumprint
        /// </summary>
        /// <param name="thumbprint"></param>
        /// <returns></returns>
        public SessionSettings FindByThumbprint(string thumbprint)
        {
            // Because the thumbprint is non-empty, every candidate certificate is judged only by
            // the thumbprint branch of FindCertificate.
            return this.FindCertificate("", "", "", null, thumbprint);
        }
        public SessionSettings FindBySubjectKey(string subjectName, byte[] certificate)
        {
            // Matches on the exact subject first, then on distinguished-name containment, and
            // finally on byte equality with the given certificate.
            return this.FindCertificate("", "", subjectName, certificate, null);
        }

        /// <summary>
        /// find a certificate using search criteria
        /// </summary>
        /// <param name="subjectname"></param>
        /// <param name="serial"></param>
        /// <returns></returns>
        public SessionSettings FindByIssuerSerial(string subjectname, string serial)
        {
            // The subjectname argument lands in the issuer slot and is compared with cert.Issuer.
            // This branch only applies when both it and serial are non-empty.
            return this.FindCertificate(subjectname, serial, "", null, null);
        }
        /// <summary>
        /// Find a certificate using combined search criteria
        /// </summary>
        /// <param name="issuer"></param>
        /// <param name="serialNumber"></param>
        /// <param name="subjectname"></param>
        /// <param name="certificate"></param>
        /// <param name="thumbprint"></param>
        /// <returns></returns>
        public SessionSettings FindCertificate(string issuer, string serialNumber, string subjectname, byte[]? certificate, string? thumbprint)
        {
            X509Certificate2? foundCert = null;
            CertName = subjectname;
            CertBytes = StringHelper.Copy(certificate);
            // The hash algorithm is chosen by the hex length of the thumbprint. For example, 40
            // hex characters are 20 bytes and select SHA1, 32 characters select MD5 and 64 select
            // SHA256. Any other non-empty length throws error 272 before the store is scanned.
            string hash = null;
            if (!(thumbprint is null) && thumbprint.Length > 0)
            {
                // Lowercased so that it compares equal with the lowercased cert.Thumbprint and
                // with the computed hash text.
                thumbprint = thumbprint.ToLower();
                if (thumbprint.Length == 32)
                {
                    hash = "MD5";
                }
                else if (thumbprint.Length == 40)
                {
                    hash = "SHA1";
                }
                else if (thumbprint.Length == 64)
                {
                    hash = "SHA256";
                }
                else
                {
                    throw new PgpException(272, "Unsupported thumbprint hash algorithm.");
                }
            }
            // The loop never breaks, so a later match overwrites an earlier one and the last
            // matching certificate wins. The distinguished-name containment branch is the
            // exception: it only fills an empty result.
            X509Certificate2Enumerator enumInstance = objStore!.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                // The branches are else-if, so each certificate is judged by the first criterion
                // that applies. The order is thumbprint when one is given, then issuer plus serial
                // when both are set, then exact subject, then subject containment, then byte
                // comparison.
                if (!(thumbprint is null) && thumbprint.Length > 0)
                {
                    // For SHA1 the store's own Thumbprint property is tried first. If it differs,
                    // the hex hash computed over RawData is compared as well.
                    if (hash.Equals("SHA1") && cert.Thumbprint.ToLower().Equals(thumbprint))
                    {
                        foundCert = cert;
                    }
                    else if (CertificateEncoding.ComputeHashHex(hash, cert.RawData).Equals(thumbprint))
                    {
                        foundCert = cert;
                    }
                }
                else if (issuer.Length > 0 && serialNumber.Length > 0)
                {
                    if (issuer.Equals(cert.Issuer) && serialNumber.Equals(cert.SerialNumber))
                    {
                        foundCert = cert;
                    }
                }
                else if (subjectname.Length > 0 && subjectname.Equals(cert.Subject))
                {
                    foundCert = cert;
                }
                else if (foundCert == null && subjectname.Length > 0 && CertificateEncoding.ContainsDistinguishedName(subjectname, cert.Subject))
                {
                    foundCert = cert;
                }
                else if (StringHelper.BytesEqual(CertificateEncoding.NormalizePrivateKeyBytes(certificate), cert.Export(X509ContentType.Cert)))
                {
                    foundCert = cert;
                }
            }
            // A fresh SessionSettings replaces X509Cert even when nothing matched. A failed lookup
            // therefore clears the earlier cached result and returns an empty object, not null.
            X509Cert = new SessionSettings();
            if (foundCert == null)
            {
                return X509Cert;
            }
            // Certificate properties are stored in SessionSettings fields whose names do not
            // describe them. UserName and Password hold the validity dates, CertificateStore holds
            // the extensions, Host and Resource hold the reversed issuer and subject, AuthData and
            // AuthMechanism hold the issuer and subject names decoded from raw bytes, Port holds
            // the display name, Realm the key algorithm, RetryCount the key size in bits,
            // ServerName the serial, Language the signature algorithm, Nonce, Token and Cookie the
            // MD5, SHA1 and SHA256 hex, SessionId the version label, and Version the friendly
            // name.
            X509Cert.SetPayload(StringHelper.Copy(foundCert.RawData));
            X509Cert.SetUserName(FormatNotBefore(foundCert));
            X509Cert.SetPassword(FormatNotAfter(foundCert));
            X509Cert.SetCertificateStore(GetExtensions(foundCert));
            X509Cert.SetHost(ReverseDistinguishedName(foundCert.Issuer));
            X509Cert.SetAuthData(CertificateEncoding.ToDistinguishedNameFromBytes(foundCert.IssuerName.RawData, true));
            X509Cert.SetPort(GetDisplayName(foundCert));
            X509Cert.SetRealm(GetKeyAlgorithmName(foundCert));
            X509Cert.SetRetryCount(GetKeySize(foundCert));
            X509Cert.SetServerName(foundCert.SerialNumber);
            X509Cert.SetLanguage(GetSignatureAlgorithmName(foundCert));
            X509Cert.SetResource(ReverseDistinguishedName(foundCert.Subject));
            X509Cert.SetAuthMechanism(CertificateEncoding.ToDistinguishedNameFromBytes(foundCert.SubjectName.RawData, true));
            X509Cert.SetNonce(CertificateEncoding.ComputeHashHex("MD5", foundCert.RawData));
            X509Cert.SetToken(CertificateEncoding.ComputeHashHex("SHA1", foundCert.RawData));
            X509Cert.SetCookie(CertificateEncoding.ComputeHashHex("SHA256", foundCert.RawData));
            X509Cert.SetSessionId(GetVersionLabel(foundCert));
            X509Cert.SetVersion(foundCert.FriendlyName);
            return X509Cert;
        }

        /// <summary>
        /// Reverses the order of the RDN parts. For example, "CN=a, O=b, C=c" splits into three
        /// parts and the loop prepends each one: "CN=a", then "O=b, CN=a", and finally "C=c, O=b,
        /// CN=a". A trailing comma on any part is trimmed.
        /// </summary>
        private string ReverseDistinguishedName(string name)
        {
            string[] parts = name.Split(new string[1] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            name = "";
            for (int i = 0; i < parts.Length; i++)
            {
                name = ((name.Length <= 0) ? parts[i].Trim(',') : (parts[i].Trim(',') + ", ")) + name;
            }
            return name;
        }

        /// <summary>
        /// Remove a certificte from the store
        /// </summary>
        /// <param name="name"></param>
        public void RemoveCertificate(string name)
        {
            // Every certificate whose FriendlyName or Subject equals name is removed, not only the
            // first one found. The store is left closed afterwards.
            objStore!.Open(OpenFlags.ReadWrite);
            X509Certificate2Enumerator enumerator = objStore.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 current = enumerator.Current;
                if (name.Equals(current.FriendlyName) || name.Equals(current.Subject))
                {
                    objStore.Remove(current);
                }
            }
            objStore.Close();
        }


        /// <summary>
        /// Get valid from data from certificate
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        protected internal string FormatNotBefore(X509Certificate2 objCert)
        {
            // FormatNotBefore and FormatNotAfter share this pattern, so the two validity strings
            // are formatted the same way.
            return SyndicationDate.FormatDate(objCert.NotBefore, "dd-MMM-yyyy HH:mm:ss");
        }
        /// <summary>
        /// Get valid to date from certificate
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        protected internal string FormatNotAfter(X509Certificate2 objCert)
        {
            return SyndicationDate.FormatDate(objCert.NotAfter, "dd-MMM-yyyy HH:mm:ss");
        }
        /// <summary>
        /// Build extensions list
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        protected internal ObjectList GetExtensions(X509Certificate2 objCert)
        {
            // Each extension becomes a RecordedData holding its OID string, raw DER value and
            // critical flag, kept in the certificate's order.
            ObjectList extensions = new ();
            X509ExtensionEnumerator enumerator = objCert.Extensions.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Extension current = enumerator.Current;
                extensions.Add(new RecordedData(current!.Oid!.Value, current.RawData, current.Critical));
            }
            return extensions;
        }
        /// <summary>
        /// Return the friendly name or the subject if there is no friendly name
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        protected internal string GetDisplayName(X509Certificate2 objCert)
        {
            // An empty FriendlyName falls back to Subject. FindCertificate stores this value, and
            // CreateSignedCertificate later passes it to lookups that match either FriendlyName or
            // Subject, so either form finds the same entry.
            if (objCert.FriendlyName.Length <= 0)
            {
                return objCert.Subject;
            }
            return objCert.FriendlyName;
        }
        /// <summary>
        /// Get certificate private key
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetPrivateKeyXml(string name)
        {
            // Returns PEM text labelled "PRIVATE KEY" and built from a PrivateKeyInfo structure.
            // The last certificate matching by FriendlyName or Subject is used, and the result is
            // an empty string when nothing matches or the key is neither RSA nor DSA.
            X509Certificate2? foundCert = null;
            X509Certificate2Enumerator enumInstance = objStore!.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                if (name.Equals(cert.FriendlyName) || name.Equals(cert.Subject))
                {
                    foundCert = cert;
                }
            }
            if (foundCert != null)
            {
                if (foundCert.PrivateKey is RSA)
                {
                    // Exporting the private parameters requires a key that allows export. Each
                    // value is wrapped in a BigIntegerValue with sign 1, so its big-endian
                    // magnitude is read as positive even when its top bit is set.
                    RSAParameters rSAParameters = ((RSA)foundCert.PrivateKey).ExportParameters(includePrivateParameters: true);
                    RsaPrivateKey rsaKey = new ();
                    // Version 0 with OtherPrimeInfos left out of the encoding describes a
                    // two-prime key. Its encoding becomes the octet-string content of a
                    // PrivateKeyInfo carrying the OID that GetKeyAlgorithmName maps to RSA.
                    rsaKey.Version!.Value = 0;
                    rsaKey.Modulus!.content = new BigIntegerValue(1, rSAParameters.Modulus).ToByteArray();
                    rsaKey.PublicExponent!.content = new BigIntegerValue(1, rSAParameters.Exponent).ToByteArray();
                    rsaKey.PrivateExponent!.content = new BigIntegerValue(1, rSAParameters.D).ToByteArray();
                    rsaKey.Prime1!.content = new BigIntegerValue(1, rSAParameters.P).ToByteArray();
                    rsaKey.Prime2!.content = new BigIntegerValue(1, rSAParameters.Q).ToByteArray();
                    rsaKey.Exponent1!.content = new BigIntegerValue(1, rSAParameters.DP).ToByteArray();
                    rsaKey.Exponent2!.content = new BigIntegerValue(1, rSAParameters.DQ).ToByteArray();
                    rsaKey.Coefficient!.content = new BigIntegerValue(1, rSAParameters.InverseQ).ToByteArray();
                    rsaKey.OtherPrimeInfos!.includeHeader = false;
                    PrivateKeyInfo keyInfo = new ();
                    keyInfo.Version!.Value = 0;
                    keyInfo.PrivateKeyAlgorithm!.Algorithm!.Value = "1.2.840.113549.1.1.1";
                    keyInfo.PrivateKey!.content = rsaKey.GetEncoded();
                    keyInfo.Attributes!.includeHeader = false;
                    return StringHelper.GetString(StringHelper.PemEncode(keyInfo.GetEncoded(), "PRIVATE KEY"));
                }
                if (foundCert.PrivateKey is DSA)
                {
                    // P, Q and G become the algorithm parameters, and only X goes into the
                    // private-key octet string as a single integer.
                    DSAParameters dSAParameters = ((DSACryptoServiceProvider)foundCert.PrivateKey).ExportParameters(includePrivateParameters: true);
                    IntegerTriple dsaParams = new ();
                    dsaParams.First!.content = new BigIntegerValue(1, dSAParameters.P).ToByteArray();
                    dsaParams.Second!.content = new BigIntegerValue(1, dSAParameters.Q).ToByteArray();
                    dsaParams.Third!.content = new BigIntegerValue(1, dSAParameters.G).ToByteArray();
                    IntegerValue privateValue = new ();
                    privateValue.content = new BigIntegerValue(1, dSAParameters.X).ToByteArray();
                    PrivateKeyInfo dsaKeyInfo = new () { Version = { Value = 0 }, PrivateKeyAlgorithm = { Algorithm = { Value = "1.2.840.10040.4.1" } } };
                    dsaKeyInfo.PrivateKeyAlgorithm!.Parameters!.SetIncludeHeader(true);
                    dsaKeyInfo.PrivateKeyAlgorithm!.Parameters = dsaParams;
                    dsaKeyInfo.PrivateKey!.content = privateValue.GetEncoded();
                    dsaKeyInfo.Attributes!.includeHeader = false;
                    return StringHelper.GetString(StringHelper.PemEncode(dsaKeyInfo.GetEncoded(), "PRIVATE KEY"));
                }
            }
            return "";
        }
        /// <summary>
        /// Determine if a store entry has a private key
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasPrivateKeyFor(string name)
        {
            // Returns false both when no entry matches and when the last matching entry has no
            // private key.
            X509Certificate2? foundCert = null;
            X509Certificate2Enumerator enumInstance = objStore!.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                if (name.Equals(cert.FriendlyName) || name.Equals(cert.Subject))
                {
                    foundCert = cert;
                }
            }
            if (foundCert != null)
            {
                return foundCert.HasPrivateKey;
            }
            return false;
        }
        /// <summary>
        /// Get the key container name of the certificate public key
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetKeyContainerName(string name)
        {
            X509Certificate2? foundCert = null;
            X509Certificate2Enumerator enumInstance = objStore!.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                if (name.Equals(cert.FriendlyName) || name.Equals(cert.Subject))
                {
                    foundCert = cert;
                }
            }
            if (foundCert != null)
            {
                // The cast requires a CSP-backed public key object; any other key type throws
                // InvalidCastException here.
                return ((ICspAsymmetricAlgorithm)foundCert.PublicKey.Key).CspKeyContainerInfo.KeyContainerName;
            }
            return "";
        }
        /// <summary>
        /// Find and return a certificate public key
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public string GetPublicKeyPem(string subject, byte[] certificate)
        {
            // The last exact-subject match wins. Containment only fills an empty result, and
            // equality of certificate with the raw encoded key value also selects a certificate.
            X509Certificate2? foundCert = null;
            X509Certificate2Enumerator enumInstance = objStore!.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                if (subject.Equals(cert.Subject))
                {
                    foundCert = cert;
                }
                else if (foundCert == null && CertificateEncoding.ContainsDistinguishedName(subject, cert.Subject))
                {
                    foundCert = cert;
                }
                else if (StringHelper.BytesEqual(certificate, cert.PublicKey.EncodedKeyValue.RawData))
                {
                    foundCert = cert;
                }
            }
            if (foundCert != null)
            {
                if (foundCert.PublicKey.Oid.Value.Equals("1.2.840.113549.1.1.1"))
                {
                    byte[] publicKey = foundCert.GetPublicKey();
                    // A leading zero byte is prepended as the BIT STRING unused-bits count. For
                    // example, a 270-byte key becomes 271 bytes with byte 0 equal to 0.
                    byte[] bitString = new byte[publicKey.Length + 1];
                    Array.Copy(publicKey, 0, bitString, 1, publicKey.Length);
                    SubjectPublicKeyInfo rsaKeyInfo = new () { Algorithm = { Algorithm = { Value = "1.2.840.113549.1.1.1" } }, PublicKeyBits = { content = bitString } };
                    return StringHelper.GetString(StringHelper.PemEncode(rsaKeyInfo.GetEncoded(), "PUBLIC KEY"));
                }
                if (foundCert.PublicKey.Oid.Value.Equals("1.2.840.10040.4.1"))
                {
                    Asn1Sequence dsaParameters = new ();
                    dsaParameters.SetExpectedTag(48);
                    // The DSA domain parameters are decoded from the certificate as a SEQUENCE
                    // (tag 48, 0x30) and attached to the algorithm identifier. The key bits get
                    // the same leading zero byte as in the RSA branch.
                    dsaParameters.DecodeComplete(foundCert.PublicKey.EncodedParameters.RawData);
                    byte[] dsaPublicKey = foundCert.GetPublicKey();
                    byte[] dsaBitString = new byte[dsaPublicKey.Length + 1];
                    Array.Copy(dsaPublicKey, 0, dsaBitString, 1, dsaPublicKey.Length);
                    SubjectPublicKeyInfo dsaKeyInfo = new () { Algorithm = { Algorithm = { Value = "1.2.840.10040.4.1" }, Parameters = { includeHeader = true, expectedTag = 48 } }, PublicKeyBits = { content = dsaBitString } };
                    dsaKeyInfo.Algorithm!.Parameters = dsaParameters;
                    return StringHelper.GetString(StringHelper.PemEncode(dsaKeyInfo.GetEncoded(), "PUBLIC KEY"));
                }
            }
            return "";
        }
        /// <summary>
        /// Get certificate public key algorithm
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        protected internal string GetKeyAlgorithmName(X509Certificate2 objCert)
        {
            // Only the two OIDs handled in the PEM and key methods are named; any other algorithm
            // yields an empty string.
            string keyAlgorithm = objCert.GetKeyAlgorithm();
            if (keyAlgorithm.Equals("1.2.840.113549.1.1.1"))
            {
                return "RSA_RSA";
            }
            if (keyAlgorithm.Equals("1.2.840.10040.4.1"))
            {
                return "X957_DSA";
            }
            return "";
        }
        /// <summary>
        /// Attempt to get key size from cert
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        protected internal int GetKeySize(X509Certificate2 objCert)
        {
            try
            {
                CertificateWrapper wrapper = new (objCert.RawData);
                // GetKeySize is multiplied by 8 to give bits, so a value of 256 is reported as
                // 2048. Any exception while parsing yields 0 instead of failing the whole lookup.
                return wrapper.KeyStore!.GetKeySize() * 8;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Get certificate signagure algorithm
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        protected internal string GetSignatureAlgorithmName(X509Certificate2 objCert)
        {
            return CertificateEncoding.GetSignatureAlgorithmName(objCert.SignatureAlgorithm!.Value);
        }
        /// <summary>
        /// Get version number from X509 cetificate version field
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        protected internal string GetVersionLabel(X509Certificate2 objCert)
        {
            // Versions 1 to 3 map to "V1" to "V3"; any other value maps to an empty string.
            switch (objCert.Version)
            {
                case 1: return "V1";
                case 2: return "V2";
                case 3: return "V3";
                default: return "";
            }
        }
        /// <summary>
        /// Write an entry for each cert in the store
        /// </summary>
        /// <param name="manager"></param>
        public void ReadCertificates(CertificateManager manager)
        {
            int i = 0;
            for (int count = objStore!.Certificates.Count; i < count; i++)
            {
                // Each certificate is re-encoded as PEM and parsed by CertificateManager2, so the
                // subject, common name, serial and private-key flag written to the manager come
                // from that parser. Entries are written in store index order.
                byte[] pem = StringHelper.PemEncode(objStore.Certificates[i].RawData, "CERTIFICATE");
                CertificateManager2 entry = new (pem);
                manager.WriteExtendedEntry(pem, entry.GetSubjectNameText(), entry.GetCommonName(), entry.GetSerialNumber(), entry.HasPrivateKey());
            }
        }
        /// <summary>
        /// Load the private key of a certificate in the store
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public AsymmetricKey GetPrivateKeyAlgorithm(string name)
        {
            X509Certificate2? foundCert = null;
            X509Certificate2Enumerator enumInstance = objStore!.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                if (name.Equals(cert.FriendlyName) || name.Equals(cert.Subject))
                {
                    foundCert = cert;
                }
            }
            // RSA keys become a CRT private-key spec built from all eight exported values, and DSA
            // keys become a spec built from X, P, Q and G. The method returns null when there is
            // no match or the key is of another type, and CreateSignedCertificate checks for that
            // null.
            if (foundCert != null)
            {
                if (foundCert.PrivateKey is RSA)
                {
                    RSAParameters rSAParameters = (foundCert.PrivateKey as RSA)!.ExportParameters(includePrivateParameters: true);
                    AsymmetricKeyParameters rsaSpec = new RsaCrtPrivateKeySpec(new BigIntegerValue(1, rSAParameters.Modulus), new BigIntegerValue(1, rSAParameters.Exponent), new BigIntegerValue(1, rSAParameters.D), new BigIntegerValue(1, rSAParameters.P), new BigIntegerValue(1, rSAParameters.Q), new BigIntegerValue(1, rSAParameters.DP), new BigIntegerValue(1, rSAParameters.DQ), new BigIntegerValue(1, rSAParameters.InverseQ));
                    return AsymmetricKeyFactory.CreateForAlgorithm("RSA").CreatePrivateKey(rsaSpec);
                }
                if (foundCert.PrivateKey is DSA)
                {
                    DSAParameters dSAParameters = (foundCert.PrivateKey as DSA)!.ExportParameters(includePrivateParameters: true);
                    AsymmetricKeyParameters dsaSpec = new DsaPrivateKeySpec(new BigIntegerValue(1, dSAParameters.X), new BigIntegerValue(1, dSAParameters.P), new BigIntegerValue(1, dSAParameters.Q), new BigIntegerValue(1, dSAParameters.G));
                    return AsymmetricKeyFactory.CreateForAlgorithm("DSA").CreatePrivateKey(dsaSpec);
                }
            }
            return null!;
        }

        /// <summary>
        /// Load a public key from a certificate in the store
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public Certificate GetPublicKeyAlgorithm(string subject, byte[] certificate)
        {
            X509Certificate2? foundCert = null;
            X509Certificate2Enumerator enumInstance = objStore!.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                if (subject.Equals(cert.Subject))
                {
                    foundCert = cert;
                }
                else if (foundCert == null && CertificateEncoding.ContainsDistinguishedName(subject, cert.Subject))
                {
                    foundCert = cert;
                }
                else if (StringHelper.BytesEqual(certificate, cert.PublicKey.EncodedKeyValue.RawData))
                {
                    foundCert = cert;
                }
            }
            // Matching follows the same rules as GetPublicKeyPem. Only public parameters are
            // exported, and the method returns null when nothing matches or the key is neither RSA
            // nor DSA.
            if (foundCert != null)
            {
                if (foundCert.PublicKey.Key is RSA)
                {
                    RSAParameters rSAParameters = (foundCert.PublicKey.Key as RSA)!.ExportParameters(includePrivateParameters: false);
                    BigIntegerValue n = new (1, rSAParameters.Modulus);
                    BigIntegerValue e = new (1, rSAParameters.Exponent);
                    AsymmetricKeyParameters rsaSpec = new RsaPublicKeySpec(n, e);
                    return AsymmetricKeyFactory.CreateForAlgorithm("RSA").CreatePublicKey(rsaSpec);
                }
                if (foundCert.PublicKey.Key is DSA)
                {
                    DSAParameters dSAParameters = (foundCert.PublicKey.Key as DSA)!.ExportParameters(includePrivateParameters: false);
                    BigIntegerValue y = new (1, dSAParameters.Y);
                    BigIntegerValue p = new (1, dSAParameters.P);
                    BigIntegerValue q = new (1, dSAParameters.Q);
                    BigIntegerValue g = new (1, dSAParameters.G);
                    AsymmetricKeyParameters dsaSpec = new DsaPublicKeySpec(y, p, q, g);
                    return AsymmetricKeyFactory.CreateForAlgorithm("DSA").CreatePublicKey(dsaSpec);
                }
            }
            return null!;
        }
        /// <summary>
        /// Not available for this store
        /// </summary>
        /// <returns></returns>
        public IntPtr GetHandle()
        {           
            // Handle access always throws for this store type, and SetHandle below behaves the
            // same way.
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
        }
        /// <summary>
        /// Not available for this store
        /// </summary>
        /// <param name="ptrHandle"></param>
        public void SetHandle(IntPtr ptrHandle)
        {
            throw new PgpException(PlatformUnavailableError, "Functionality not available");
       }
        /// <summary>
        /// Return -1
        /// </summary>
        /// <returns></returns>
        public int GetSlotIndex()
        {
            // -1 is returned whatever state the store is in.
            return -1;
        }
        /// <summary>
        /// Find the certificate and load the entire certificate chain
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public CertificateManager2[] GetChain(string name)
        {
            // The first element is the named certificate, using the last FriendlyName or Subject
            // match, followed by the issuers found by AddIssuerChain. The array is empty when the
            // name does not match.
            ObjectList chain = new ();
            X509Certificate2? foundCert = null;
            X509Certificate2Enumerator enumInstance = objStore!.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                if (name.Equals(cert.FriendlyName) || name.Equals(cert.Subject))
                {
                    foundCert = cert;
                }
            }
            if (foundCert != null)
            {
                byte[] pem = StringHelper.PemEncode(foundCert.RawData, "CERTIFICATE");
                CertificateManager2 value = new (pem);
                chain.Add(value);
                AddIssuerChain(foundCert, chain);
            }
            return (CertificateManager2[])chain.ToArray(typeof(CertificateManager2));
        }
        /// <summary>
        /// Recursive call to load the chain
        /// </summary>
        /// <param name="objCert"></param>
        /// <param name="objNodes"></param>
        /// <returns></returns>
        private void AddIssuerChain(X509Certificate2 objCert, ObjectList objNodes)
        {
            // The recursion stops at a self-issued certificate, where subject equals issuer. For
            // example, leaf (issuer CA1), then CA1 (issuer Root), then Root (issuer Root) gives a
            // chain of three entries and then returns.
            string subject = objCert.Subject;
            string issuer = objCert.Issuer;
            if (subject.Equals(issuer))
            {
                return;
            }
            CertificateManager manager = new CertificateManager((object)null, new object());
            // CurrentUser stores are searched first, using the store names that
            // manager.ThrowUnsupportedList returns separated by CRLF. The LocalMachine list is
            // searched only if none of these stores produced a verified issuer.
            string[] storeNames = StringHelper.Split(manager.ThrowUnsupportedList(), "\r\n", true, false);
            foreach (string storeName in storeNames)
            {
                X509Store x509Store = new (storeName, StoreLocation.CurrentUser);
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Enumerator enumInstance = x509Store.Certificates.GetEnumerator();
                while (enumInstance.MoveNext())
                {
                    X509Certificate2 cert = enumInstance.Current;
                    if (issuer.Equals(cert.Subject))
                    {
                        byte[] issuerPem = StringHelper.PemEncode(cert.RawData, "CERTIFICATE");
                        x509Store.Close();
                        // A candidate with the matching subject is accepted only if the child's
                        // signature verifies against it. On success it is appended and the search
                        // continues from it, so the chain grows one issuer per recursion level.
                        if (CertificateEncoding.VerifyCertificateSignature(objCert.RawData, issuerPem))
                        {
                            objNodes.Add(new CertificateManager2(issuerPem));
                            AddIssuerChain(cert, objNodes);
                            return;
                        }
                    }
                }
                x509Store.Close();
            }
            storeNames = StringHelper.Split(manager.ThrowUnsupportedDelete(), "\r\n", true, false);
            foreach (string machineStoreName in storeNames)
            {
                X509Store x509Store2 = new (machineStoreName, StoreLocation.LocalMachine);
                x509Store2.Open(OpenFlags.ReadOnly);
                X509Certificate2Enumerator enumInstance2 = x509Store2.Certificates.GetEnumerator();
                while (enumInstance2.MoveNext())
                {
                    X509Certificate2 cert2 = enumInstance2.Current;
                    if (issuer.Equals(cert2.Subject))
                    {
                        byte[] issuerPem2 = StringHelper.PemEncode(cert2.RawData, "CERTIFICATE");
                        x509Store2.Close();
                        if (CertificateEncoding.VerifyCertificateSignature(objCert.RawData, issuerPem2))
                        {
                            objNodes.Add(new CertificateManager2(issuerPem2));
                            AddIssuerChain(cert2, objNodes);
                            return;
                        }
                    }
                }
                x509Store2.Close();
            }
        }
        /// <summary>
        /// Create a certificate and add it to the store
        /// </summary>
        /// <param name="pfx"></param>
        /// <param name="number"></param>
        /// <param name="keylabel"></param>
        /// <param name="actkind"></param>
        /// <param name="radical"></param>
        /// <param name="initx"></param>
        /// <param name="history"></param>
        /// <param name="sigAlg"></param>
        /// <param name="keySize"></param>
        /// <param name="keyKind"></param>
        /// <param name="exepurpose"></param>
        public void AddGeneratedCertificate(string pfx, int number, int keylabel, int actkind, CertificateManager2 radical, SessionSettings initx, ObjectList history, string sigAlg, int keySize, string keyKind, string exepurpose)
        {
            // CreateKeyBytes builds a protected blob using CertPass. Loading it with Exportable
            // and PersistKeySet, plus the user or machine key set that matches the store location,
            // keeps the private key with the stored entry.
            byte[] value = CertificateEncoding.CreateKeyBytes(pfx, number, CertPass, keylabel, actkind, radical, initx, history, keySize, keyKind, exepurpose);
            X509Certificate2 x509Certificate = null!;
            // When CertPass is empty, the blob is loaded with a null password instead of an empty
            // one.
            x509Certificate = CertPass.Length > 0 ? new X509Certificate2(value, CertPass, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | (objStore!.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet)) : new X509Certificate2(value, (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | (objStore!.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet));
            objStore!.Open(OpenFlags.ReadWrite);
            objStore.Add(x509Certificate);
            objStore.Close();
        }
        /// <summary>
        /// Export the certificate to PFX Format
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public byte[] ExportPfx(string password)
        {
            byte[] result = SecurityProvider.EmptyBytes;
            objStore!.Open(OpenFlags.ReadWrite);
            X509Certificate2Enumerator enumInstance = objStore.Certificates.GetEnumerator();
            while (enumInstance.MoveNext())
            {
                X509Certificate2 cert = enumInstance.Current;
                // CertName comes from the last FindCertificate call. Only the first certificate
                // that matches is exported, with an empty password passed as null. The method
                // returns empty bytes when nothing matches.
                if (CertName.Equals("*") || CertificateEncoding.ContainsDistinguishedName(CertName, cert.Subject))
                {
                    result = cert.Export(X509ContentType.Pfx, (password.Length == 0) ? null : password);
                    break;
                }
            }
            objStore.Close();
            return result;
        }
        /// <summary>
        /// Load the PFX into the store
        /// </summary>
        /// <param name="blob"></param>
        /// <param name="password"></param>
        /// <param name="certName"></param>
        public void ImportCertificate(byte[] blob, string password, string certName)
        {
            objStore!.Open(OpenFlags.ReadWrite);
            // The blob is loaded with the same exportable, persisted key flags as in
            // AddCertificate, and an empty password becomes null.
            X509Certificate2 x509Certificate = new (blob, (password.Length == 0) ? null : password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | (objStore.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet));
            objStore.Add(x509Certificate);
            objStore.Close();
        }
        /// <summary>
        /// Create a new certificate using thte store provider
        /// </summary>
        /// <param name="pfx"></param>
        /// <param name="number"></param>
        /// <param name="keylabel"></param>
        /// <param name="actkind"></param>
        /// <param name="radical"></param>
        /// <param name="initx"></param>
        /// <param name="history"></param>
        /// <param name="sigAlg"></param>
        /// <param name="keySize"></param>
        /// <param name="keyKind"></param>
        public void AddCertificate(string pfx, int number, int keylabel, int actkind, CertificateManager2 radical, SessionSettings initx, ObjectList history, string sigAlg, int keySize, string keyKind)
        {
            // Builds the blob the same way as AddGeneratedCertificate but passes an empty string
            // as the last CreateKeyBytes argument.
            byte[] value = CertificateEncoding.CreateKeyBytes(pfx, number, CertPass, keylabel, actkind, radical, initx, history, keySize, keyKind, "");
            X509Certificate2 x509Certificate = null!;
            x509Certificate = CertPass.Length > 0 ? new X509Certificate2(value, CertPass, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | (objStore!.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet)) : new X509Certificate2(value, (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | (objStore!.Location == StoreLocation.CurrentUser ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet));
            objStore!.Open(OpenFlags.ReadWrite);
            objStore.Add(x509Certificate);
            objStore.Close();
        }
        /// <summary>
        /// Create a new certificate from a PKCS#10 using the store private key handler
        /// </summary>
        /// <param name="request"></param>
        /// <param name="serialNumber"></param>
        /// <param name="startDays"></param>
        /// <param name="validDays"></param>
        /// <param name="signatureAlgorithm"></param>
        /// <returns></returns>
        public string CreateSignedCertificate(byte[] request, int serialNumber, int startDays, int validDays, string signatureAlgorithm)
        {
            // The request PEM is decoded and parsed first. Its subject, public key bits and
            // attributes are copied into a new certificate body signed on behalf of the
            // certificate cached in X509Cert.
            byte[] requestBytes = StringHelper.DecodePem(request, "NEW CERTIFICATE REQUEST");
            CertificateRequestAsn csr = new ();
            csr.DecodeComplete(requestBytes);
            Asn1Integer version = new ();
            // The version value 2 is the zero-based encoding of an X.509 v3 certificate.
            version.Value = 2;
            SignedCertificateBody certBody = new ();
            certBody.TbsCertificate!.Version!.Value = version;
            // Sign 1 keeps the serial positive when its top bit is set.
            certBody.TbsCertificate.SerialNumber!.content = new BigIntegerValue(1, StringHelper.ToBigEndian32(serialNumber)).ToByteArray();
            certBody.TbsCertificate.Signature!.Algorithm!.Value = CertificateEncoding.GetSignatureOid(signatureAlgorithm);
            // The issuer comes from the reversed subject cached by FindCertificate, so
            // FindCertificate must already have located the issuing certificate.
            certBody.TbsCertificate.Issuer!.Rdns = CertificateEncoding.ParseDistinguishedName(X509Cert!.GetResource());
            // The one-element array serves as an output slot: FormatUtcTime writes the chosen time
            // tag into element 0, and that value is copied into expectedTag for each validity
            // bound.
            int[] timeTag = new int[1];
            Asn1Time notBefore = certBody.TbsCertificate.Validity!.First!;
            // Both bounds are measured from the current UTC time. For example, startDays -1 and
            // validDays 365 give a start of yesterday and an end 364 days from today.
            notBefore.time = CertificateEncoding.FormatUtcTime(DateTime.UtcNow.AddDays(startDays), timeTag);
            certBody.TbsCertificate.Validity.First.expectedTag = timeTag[0];
            Asn1Time notAfter = certBody.TbsCertificate.Validity.Second!;
            notAfter.time = CertificateEncoding.FormatUtcTime(DateTime.UtcNow.AddDays(startDays).AddDays(validDays), timeTag);
            certBody.TbsCertificate.Validity.Second.expectedTag = timeTag[0];
            certBody.TbsCertificate.Subject = csr.RequestInfo.Subject;
            certBody.TbsCertificate.SubjectPublicKeyInfo!.Algorithm!.Algorithm!.Value = "1.2.840.113549.1.1.1";
            certBody.TbsCertificate.SubjectPublicKeyInfo.PublicKeyBits = csr.RequestInfo.SubjectPublicKeyInfo!.PublicKeyBits;
            certBody.SignatureAlgorithm!.Algorithm!.Value = certBody.TbsCertificate.Signature.Algorithm.Value;
            AttributeSet attributes = csr.RequestInfo.Attributes!;
            // Request attributes, when present, are converted to an extension list and encoded
            // with a header; otherwise the extensions field is left as it was.
            if (attributes != null && attributes.r() > 0)
            {
                certBody.TbsCertificate.Extensions!.includeHeader = true;
                ExtensionList extensions = CertificateEncoding.ParseCertificateExtensions(attributes);
                certBody.TbsCertificate.Extensions.content = extensions.GetEncoded();
            }
            // The private key is looked up by the cached display name, and the public key by
            // CertName and CertBytes. The method returns null only when both lookups fail.
            IValueProvider privateKey = (IValueProvider)GetPrivateKeyAlgorithm(X509Cert!.GetPort());
            IItemProvider publicKey = (IItemProvider)GetPublicKeyAlgorithm(CertName, CertBytes);
            if (privateKey == null && publicKey == null)
            {
                return null!;
            }
            RSAParameters rSAParameters = default;
            // Key values are taken from the public key when one is found, and then the modulus is
            // overwritten from the private key whenever the named entry has one.
            if (GetPublicKeyPem(CertName, CertBytes).Length > 0)
            {
                rSAParameters.Modulus = ToUnsignedBytes(publicKey.Modulus());
                rSAParameters.Exponent = ToUnsignedBytes(publicKey.PublicExponent());
            }
            if (HasPrivateKeyFor(X509Cert.GetPort()))
            {
                rSAParameters.Modulus = ToUnsignedBytes(privateKey.Modulus());
                rSAParameters.D = ToUnsignedBytes(privateKey.PublicExponent());
                // The remaining private values are filled in only when the private key implements
                // IFullProvider.
                if (privateKey is IFullProvider)
                {
                    IFullProvider fullKey = (IFullProvider)privateKey;
                    rSAParameters.Exponent = ToUnsignedBytes(fullKey.PrivateExponent());
                    rSAParameters.P = ToUnsignedBytes(fullKey.Prime1());
                    rSAParameters.Q = ToUnsignedBytes(fullKey.Prime2());
                    rSAParameters.DP = ToUnsignedBytes(fullKey.Exponent1());
                    rSAParameters.DQ = ToUnsignedBytes(fullKey.Exponent2());
                    rSAParameters.InverseQ = ToUnsignedBytes(fullKey.Coefficient());
                }
            }
            RsaProvider rsaProvider = new ();
            rsaProvider.ImportKeyParameters(rSAParameters);
            // The DER-encoded TBS part is signed with a hash algorithm created from the
            // signatureAlgorithm name.
            byte[] signature = rsaProvider.SignData(certBody.TbsCertificate.GetEncoded(), CryptoProvider.GetProvider().CreateHashAlgorithm(signatureAlgorithm));
            if (signature == null || signature.Length == 0)
            {
                certBody.SignatureValue!.content = signature!;
            }
            else
            {
                // A non-empty signature gets a leading zero byte as the BIT STRING unused-bits
                // count, so a 256-byte signature is stored as 257 bytes.
                byte[] paddedSignature = new byte[signature.Length + 1];
                SystemUtils.CopyElements(signature, 0, paddedSignature, 1, signature.Length);
                certBody.SignatureValue!.content = paddedSignature;
            }
            return StringHelper.GetString(StringHelper.PemEncode(certBody.GetEncoded(), "CERTIFICATE"));
        }
        /// <summary>
        /// Create a new certificate entry in the store from a certificate blob and private key name
        /// </summary>
        /// <param name="objCert"></param>
        /// <param name="keyProv"></param>
        /// <param name="keyName"></param>
        /// <param name="keyNum"></param>
        public void ImportPrivateKey(byte[] objCert, string keyProv, string keyName, int keyNum)
        {
            // keyName is passed by reference, so a suffix such as ":24" is stripped from it and
            // returned as the provider type.
            uint cspType = GetProviderType(ref keyName);
            CspKeyContainerInfo cspKeyContainerInfo = new (new CspParameters((int)cspType, keyName, keyProv));
            // Error 221 is thrown before any key object is created when the named container cannot
            // be accessed.
            if (!cspKeyContainerInfo.Accessible)
            {
                string text = "Could not find key: a key with that name does not exist.";
                throw new PgpException(221, text);
            }
            // The key is opened in the requested container with the caller's KeyNumber.
            RSACryptoServiceProvider rSACryptoServiceProvider = new (new CspParameters((int)cspType, keyName, keyProv)
            {
                KeyNumber = keyNum
            });
            X509Certificate2 x509Certificate = new (StringHelper.DecodePem(objCert, "CERTIFICATE"));
            // The public key check is skipped when keyProv fails the StringHelper.IsEmptyOrNull
            // test.
            if (!StringHelper.IsEmpty(keyProv) && !StringHelper.BytesEqual((x509Certificate.PublicKey.Key as RSACryptoServiceProvider)!.ExportCspBlob(includePrivateParameters: false), rSACryptoServiceProvider.ExportCspBlob(includePrivateParameters: false)))
            {
                throw new PgpException(282, "The public key doesn't match!");
            }
            // The CSP key is attached to the certificate, and the pair is added to the store in
            // read-write mode.
            x509Certificate.PrivateKey = rSACryptoServiceProvider;
            objStore!.Open(OpenFlags.ReadWrite);
            objStore.Add(x509Certificate);
            objStore.Close();
        }

        private static byte[]? ToUnsignedBytes(BigIntegerValue value)
        {
            // A null input yields null through the null-conditional operator; otherwise the
            // value's byte array is returned.
            return value?.ToByteArray();
        }
        /// <summary>
        /// Return an empty attribute table
        /// </summary>
        /// <returns></returns>
        public Hashtable CreateAttributeTable()
        {
            // A new empty table is returned on every call.
            return new Hashtable();
        }
        public static uint GetProviderType(ref string providerName)
        {
            if (string.IsNullOrEmpty(providerName))
            {
                return 1u;
            }
            // The suffix is parsed only when a colon follows at least one character. For example,
            // "Name:24" returns 24 and rewrites providerName to "Name". If the suffix does not
            // parse, the exception is swallowed, the name is left whole and it falls through to
            // the name comparisons.
            int separator = providerName.IndexOf(':');
            if (separator > 0)
            {
                try
                {
                    uint result = uint.Parse(providerName.Substring(separator + 1));
                    providerName = providerName.Substring(0, separator);
                    return result;
                }
                catch (Exception)
                {
                }
            }
            // The comparisons ignore case and culture. Two different names map to 13, and any
            // unmatched name, like an empty one, returns 1.
            if (string.Compare(providerName, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true, CultureInfo.InvariantCulture) == 0)
            {
                return 13u;
            }
            if (string.Compare(providerName, "Microsoft Base DSS Cryptographic Provider", true, CultureInfo.InvariantCulture) == 0)
            {
                return 3u;
            }
            if (string.Compare(providerName, "Microsoft DH SChannel Cryptographic Provider", true, CultureInfo.InvariantCulture) == 0)
            {
                return 18u;
            }
            if (string.Compare(providerName, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true, CultureInfo.InvariantCulture) == 0)
            {
                return 13u;
            }
            if (string.Compare(providerName, "Microsoft Enhanced RSA and AES Cryptographic Provider", true, CultureInfo.InvariantCulture) == 0)
            {
                return 24u;
            }
            if (string.Compare(providerName, "Microsoft RSA SChannel Cryptographic Provider", true, CultureInfo.InvariantCulture) == 0)
            {
                return 12u;
            }
            return 1u;
        }
    }
}
