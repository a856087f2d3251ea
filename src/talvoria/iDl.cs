/*
 * Manages one current certificate and the store it is read from or written to, and sends log text
 * and listing rows to an optional listener. Configuration arrives as named settings through QZ,
 * which either returns a field as a string or stores a new value. Those fields then drive the
 * create (I), issue (g), import (J), export (Y, iV), certificate-request (w, q, R) and listing
 * (ie, iD) operations. The current certificate lives in `certificate`, and R refreshes
 * `extensions` from it; when no certificate is set, the usage and alternative-name settings are
 * kept in `customExtensions` instead. The listing methods reset `output` and gather the lines
 * written by the f, M and ie(string) callbacks, so those callbacks need `output` to have been
 * created first.
 */
using System;
using System.Collections;
using System.IO;

namespace talvoria
{
    /// <summary>
    /// Derives from RHH: the constructor passes parent to the RHH constructor, and QZ hands any
    /// setting name it does not recognise to RHH's QZ.
    /// </summary>
    internal sealed class iDl : RHH
    {
        /// <summary>
        /// Category string that iU attaches to every message it logs.
        /// </summary>
        public const string G = "Info";
        /// <summary>
        /// Same number as the default that keyLength starts with.
        /// </summary>
        public const int etj = 2048;
        private int keyType;
        private int keyFlags;
        /// <summary>
        /// Selects the store path. 0 and 1 go to the Windows store (1 is logged as machine, 0 as
        /// user), 2 writes to a file whose name is held in storeData, 3 keeps the data in
        /// storeData, and 20 is read through iDH by ie. OpenStore maps the remaining values.
        /// </summary>
        private int storeType;
        /// <summary>
        /// Passed together with validityTime to every create, issue and request-signing call.
        /// </summary>
        private int validityOffset;
        /// <summary>
        /// Only stored and returned by QZ; nothing else in this class reads it.
        /// </summary>
        private bool replaceKey;
        private bool encodeExportedCert;
        /// <summary>
        /// Replaced with a fresh writer by ie and iD. The f, M and ie(string) callbacks write to it
        /// without a null check, so it must exist before any of them runs.
        /// </summary>
        private StringWriter output;
        /// <summary>
        /// Set only when the constructor's owner is an iwe. When it is null, the callbacks only
        /// write to output and the logging calls go nowhere.
        /// </summary>
        private iwe listener;
        private int requestUsageFlags;
        public bool ety;
        private bool exportX5c;

        /// <summary>
        /// True only when RHH.laj is set and ety is false. ImportToStore refuses to import whenever
        /// this returns true.
        /// </summary>
        internal bool s()
        {
            return RHH.laj && !ety;
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Defaults useInternalSecurityApi to false, so Initialize runs and ety starts false.
        /// </summary>
        internal iDl(object owner, object parent) : this(owner, parent, false)
        {
        }

        /// <summary>
        /// Replaced through R, ik, Reset or iN(string). Most operations throw error 272 when it is
        /// null.
        /// </summary>
        private iTs certificate = new iTs();
        private RCi extensions = new RCi();
        private RCi customExtensions = new RCi();
        private int keyLength = 2048;
        /// <summary>
        /// Default 3, which ImportActionName logs as the replace-existing action.
        /// </summary>
        private int importAction = 3;
        /// <summary>
        /// 99 means "no check": J calls CheckStoreType only when this holds another value.
        /// </summary>
        private int importStoreType = 99;
        /// <summary>
        /// Used together with validityOffset as the validity window when creating, issuing and
        /// signing.
        /// </summary>
        private int validityTime = 365;
        private string comment = "";
        private string tag = "";
        private string encodedId = "";
        private string signatureAlgorithm = "SHA256";
        private string publicKeyAlgorithm = "";
        private string storePassword = "";
        /// <summary>
        /// Used by ix(string) and w: any name containing "DSS" makes the generated key DSA,
        /// whatever publicKeyAlgorithm says.
        /// </summary>
        private string cspName = "Microsoft Base Cryptographic Provider v1.0";
        /// <summary>
        /// Same initial value that Reset restores.
        /// </summary>
        private byte[] storeData = RHz.Hf("MY");
        /// <summary>
        /// Holds the result of the last export. The ExportedCert and SavedCert settings return it
        /// after conversion through RHz.
        /// </summary>
        private byte[] exportedCert = RHH.kzw;
        /// <summary>
        /// Semicolon-separated list of file paths, exposed through iG and the CACertFilePaths
        /// setting.
        /// </summary>
        private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
        private string requestSubjectAltNames = "";
        private string requestExtendedKeyUsage = "";
        private string exportFormat = "PFX";
        private string outputFormat = "PEM";
        private bool exportPrivateKey = true;
        /// <summary>
        /// Holds keys made by ix(string) and the key given through the CSRKey setting. w looks a
        /// key up by the name "CSRKey".
        /// </summary>
        private iTR createdKeys = new iTR();
        /// <summary>
        /// K drops any message whose level is above this. With the default of 1, iU messages pass
        /// but v output, which is level 3, needs a value of at least 3.
        /// </summary>
        private int logLevel = 1;

        /// <summary>
        /// Reset runs last, so the certificate, store type, store data, password, tag and encodedId
        /// always start from their reset values, whatever the field initialisers say.
        /// </summary>
        internal iDl(object owner, object parent, bool useInternalSecurityApi) : base(parent)
        {
            if (owner is iwe)
            {
                listener = (iwe)owner;
            }
            ety = useInternalSecurityApi;
            if (!useInternalSecurityApi)
            {
                this.Initialize();
            }
            Reset();
        }

        internal RCi T() { return extensions; }

        internal iTs f() { return certificate; }

        /// <summary>
        /// Replacing the certificate also replaces extensions with value.xw(). Passing null clears
        /// the certificate but leaves extensions as it was.
        /// </summary>
        internal void R(iTs value)
        {
            certificate = value;
            if (value != null)
            {
                extensions = value.xw();
            }
        }

        internal void T(int value) { storeType = value; }

        internal int w() { return storeType; }

        /// <summary>
        /// Passes the whole array to B, which stores a copy made through RHz.D.
        /// </summary>
        internal void f(byte[] value) { B(value, 0, value.Length); }

        internal void B(byte[] value, int offset, int length) { storeData = RHz.D(value, offset, length); }

        internal byte[] e() { return storeData; }

        internal void w(string value) { storePassword = value; }

        internal string U() { return storePassword; }

        internal int D() { return validityTime; }

        internal void e(int value) { validityTime = value; }

        internal int Y() { return keyLength; }

        internal void U(int value) { keyLength = value; }

        internal int B() { return keyType; }

        internal void D(int value) { keyType = value; }

        internal string z() { return cspName; }

        internal void Y(string value) { cspName = value; }

        internal int @is() { return keyFlags; }

        internal void B(int value) { keyFlags = value; }

        /// <summary>
        /// A null value is stored as an empty string.
        /// </summary>
        internal void z(string value) { tag = value != null ? value : ""; }

        /// <summary>
        /// A null value is treated as empty before RHz.v(8, ...) encodes it into encodedId.
        /// </summary>
        internal void @is(string value)
        {
            if (value == null)
            {
                value = "";
            }
            encodedId = RHz.v(8, value);
        }

        /// <summary>
        /// A null value is stored as an empty string; the same holds for iR below.
        /// </summary>
        internal void ii(string value) { signatureAlgorithm = value != null ? value : ""; }

        internal string ii() { return signatureAlgorithm; }

        internal void iR(string value) { publicKeyAlgorithm = value != null ? value : ""; }

        internal string iR() { return publicKeyAlgorithm; }

        internal string iG() { return caCertFilePaths; }

        internal void iG(string value) { caCertFilePaths = value; }

        internal string iT() { return exportFormat; }

        internal void iT(string value) { exportFormat = value; }

        internal bool im() { return exportPrivateKey; }

        internal void im(bool value) { exportPrivateKey = value; }

        internal byte[] ik() { return exportedCert; }

        /// <summary>
        /// Returns "OpenSSH" when outputFormat matches "OpenSSHPublicKey" through RHz.It; any other
        /// value is returned unchanged. iV(string) uses this result as its export format.
        /// </summary>
        internal string iV()
        {
            if (RHz.It(outputFormat, "OpenSSHPublicKey"))
            {
                return "OpenSSH";
            }
            return outputFormat;
        }

        /// <summary>
        /// One branch per setting name. When setting.T() is true the current value is returned as a
        /// string. Otherwise the value from setting is stored and control falls through to the
        /// final return of "". Any name not matched here goes to RHH's QZ.
        /// </summary>
        protected internal override string QZ(RHB setting)
        {
            if (setting.w("CertValidityTime"))
            {
                if (setting.T())
                {
                    return this.D().ToString() ?? "";
                }
                this.e(setting.D());
            }
            else if (setting.w("CertValidityOffset"))
            {
                if (setting.T())
                {
                    return validityOffset.ToString() ?? "";
                }
                validityOffset = setting.D();
            }
            else if (setting.w("CertKeyLength"))
            {
                if (setting.T())
                {
                    return Y().ToString() ?? "";
                }
                U(setting.D());
            }
            else if (setting.w("CSP"))
            {
                if (setting.T())
                {
                    return this.z();
                }
                Y(setting.w());
            }
            else if (setting.w("CertKeyType"))
            {
                if (setting.T())
                {
                    return this.B().ToString() ?? "";
                }
                this.D(setting.D());
            }
            else if (setting.w("CertFriendlyName"))
            {
                // Only reading is handled. A write, or a read with no certificate, ends with "".
                if (setting.T() && certificate != null)
                {
                    return certificate.xD();
                }
            }
            else if (setting.w("CertificateOutputFormat"))
            {
                if (setting.T())
                {
                    return outputFormat;
                }
                outputFormat = setting.e();
            }
            else if (setting.w("ExportFormat"))
            {
                if (setting.T())
                {
                    return exportFormat;
                }
                exportFormat = setting.e();
                // Setting an export format also turns exportPrivateKey back on, undoing an earlier
                // im(false).
                exportPrivateKey = true;
            }
            else if (setting.w("CertComment"))
            {
                if (setting.T())
                {
                    return comment;
                }
                comment = setting.w();
            }
            else if (setting.w("ImportCertAction"))
            {
                if (setting.T())
                {
                    return importAction.ToString() ?? "";
                }
                importAction = setting.D();
            }
            else if (setting.w("CertSignatureAlgorithm"))
            {
                if (setting.T())
                {
                    return this.ii();
                }
                this.ii(setting.w());
            }
            else if (setting.w("CertPublicKeyAlgorithm"))
            {
                if (setting.T())
                {
                    return this.iR();
                }
                this.iR(setting.w());
            }
            else if (setting.w("ReplaceKey"))
            {
                if (setting.T())
                {
                    return replaceKey.ToString() ?? "";
                }
                replaceKey = setting.U();
            }
            else if (setting.w("KeyFormat"))
            {
                if (setting.T())
                {
                    return iTi.DK.ToString() ?? "";
                }
                // iTi.DK is accessed through the type name, so this setting reads and changes a
                // value shared by every instance, not a field of this one.
                iTi.DK = setting.D();
            }
            else if (setting.w("RequestSubjectAltNames"))
            {
                if (setting.T())
                {
                    return requestSubjectAltNames;
                }
                requestSubjectAltNames = setting.e();
            }
            else if (setting.w("RequestUsageFlags"))
            {
                if (setting.T())
                {
                    return requestUsageFlags.ToString() ?? "";
                }
                requestUsageFlags = setting.D();
            }
            else if (setting.w("RequestExtendedKeyUsage"))
            {
                if (setting.T())
                {
                    return requestExtendedKeyUsage;
                }
                requestExtendedKeyUsage = setting.e();
            }
            else if (setting.w("CertUsageFlags"))
            {
                if (setting.T())
                {
                    return iTi.wx(certificate != null ? certificate.QI("2.5.29.15") : this.GetCustomExtension("2.5.29.15")).ToString() ?? "";
                }
                if (certificate != null)
                {
                    // The certificate's writable state is saved, forced on for the change, and
                    // restored in finally, even when QD throws.
                    bool wasWritable = certificate.D();
                    try
                    {
                        certificate.a(true);
                        certificate.QD(setting.D());
                    }
                    finally
                    {
                        certificate.a(wasWritable);
                    }
                }
                else
                {
                    byte[] encoded = null;
                    // A value of 0 leaves encoded null, which makes SetCustomExtension remove any
                    // existing key-usage entry instead of storing one.
                    if (setting.D() != 0)
                    {
                        encoded = new iGP() { i = RHz.K(setting.D(), 2) }.v();
                    }
                    SetCustomExtension("2.5.29.15", encoded);
                }
            }
            else if (setting.w("CertUsage"))
            {
                if (setting.T())
                {
                    // Same lookup as CertUsageFlags, but the flags are turned into text through
                    // iTi.wJ.
                    return iTi.wJ(iTi.wx(certificate != null ? certificate.QI("2.5.29.15") : this.GetCustomExtension("2.5.29.15")));
                }
                if (certificate != null)
                {
                    bool wasWritable = certificate.D();
                    try
                    {
                        certificate.a(true);
                        certificate.QX(setting.w());
                    }
                    finally
                    {
                        certificate.a(wasWritable);
                    }
                }
                else
                {
                    // With no certificate, this branch reads setting.D() and encodes it exactly as
                    // CertUsageFlags does.
                    byte[] encoded = null;
                    if (setting.D() != 0)
                    {
                        encoded = new iGP() { i = RHz.K(setting.D(), 2) }.v();
                    }
                    SetCustomExtension("2.5.29.15", encoded);
                }
            }
            else if (setting.w("SubjectAltNames") || setting.w("CertSubjectAltNames"))
            {
                if (setting.T())
                {
                    byte[] altNames = certificate != null ? certificate.QI("2.5.29.17") : this.GetCustomExtension("2.5.29.17");
                    if (altNames != null)
                    {
                        return iTi.IN(altNames);
                    }
                    return "";
                }
                if (certificate != null)
                {
                    bool wasWritable = certificate.D();
                    try
                    {
                        certificate.a(true);
                        certificate.Qa(setting.w());
                    }
                    finally
                    {
                        certificate.a(wasWritable);
                    }
                }
                else
                {
                    // An empty value becomes null, so SetCustomExtension removes the entry.
                    // Otherwise the names are parsed by iTi.Ih and encoded.
                    byte[] encoded = RHz.Lx(setting.w()) ? null : iTi.Ih(setting.w()).v();
                    SetCustomExtension("2.5.29.17", encoded);
                }
            }
            else if (setting.w("CertExtendedKeyUsage"))
            {
                if (setting.T())
                {
                    return iTi.ww(certificate != null ? certificate.QI("2.5.29.37") : this.GetCustomExtension("2.5.29.37"));
                }
                if (certificate != null)
                {
                    bool wasWritable = certificate.D();
                    try
                    {
                        certificate.a(true);
                        certificate.Qg(setting.w());
                    }
                    finally
                    {
                        certificate.a(wasWritable);
                    }
                }
                else
                {
                    byte[] encoded = RHz.Lx(setting.w()) ? null : iTi.wc(setting.w());
                    SetCustomExtension("2.5.29.37", encoded);
                }
            }
            else if (setting.w("CertIsGenerated") && setting.T())
            {
                // False when no certificate is set; otherwise the result of certificate.qp().
                return (certificate != null && certificate.qp()).ToString() ?? "";
            }
            else if (setting.w("ExportedCert"))
            {
                // There is no T() check here, so both reading and writing this name return the
                // last exported data.
                return RHz.HD(RHz.HH(exportedCert) ? RHz.h(8, exportedCert) : exportedCert);
            }
            else if (setting.w("SavedCert") && setting.T())
            {
                return RHz.HD(RHz.HH(exportedCert) ? RHz.h(8, exportedCert) : exportedCert);
            }
            else if (setting.w("JWKAlgorithm"))
            {
                if (setting.T())
                {
                    if (certificate != null)
                    {
                        // The JWK settings read and write entries in the dictionary returned by
                        // certificate.J(). The key's text after its first six characters is the
                        // JWK member name, which Y logs.
                        return (string)RBR.K((IDictionary)certificate.J(), "JWK_2_alg");
                    }
                    return "";
                }
                if (certificate == null)
                {
                    // Writing any JWK attribute needs a certificate, because the value is stored
                    // on that certificate's dictionary.
                    throw new RBi(202, "Cert must be set before attempting to set this configuration setting.");
                }
                RBR.D(certificate.J(), "JWK_2_alg", setting.e());
            }
            else if (setting.w("JWKKeyId"))
            {
                if (setting.T())
                {
                    if (certificate != null)
                    {
                        return (string)RBR.K((IDictionary)certificate.J(), "JWK_2_kid");
                    }
                    return "";
                }
                if (certificate == null)
                {
                    throw new RBi(202, "Cert must be set before attempting to set this configuration setting.");
                }
                RBR.D(certificate.J(), "JWK_2_kid", setting.e());
            }
            else if (setting.w("JWKKeyOps"))
            {
                if (setting.T())
                {
                    if (certificate != null)
                    {
                        return (string)RBR.K((IDictionary)certificate.J(), "JWK_1_key_ops");
                    }
                    return "";
                }
                if (certificate == null)
                {
                    throw new RBi(202, "Cert must be set before attempting to set this configuration setting.");
                }
                RBR.D(certificate.J(), "JWK_1_key_ops", setting.e());
            }
            else if (setting.w("JWKUse"))
            {
                if (setting.T())
                {
                    if (certificate != null)
                    {
                        return (string)RBR.K((IDictionary)certificate.J(), "JWK_2_use");
                    }
                    return "";
                }
                if (certificate == null)
                {
                    throw new RBi(202, "Cert must be set before attempting to set this configuration setting.");
                }
                RBR.D(certificate.J(), "JWK_2_use", setting.e());
            }
            else if (setting.w("JWKExportX5C"))
            {
                if (setting.T())
                {
                    return exportX5c.ToString() ?? "";
                }
                // When true, Y adds an x5c entry built from the certificate chain before a JWK
                // export.
                exportX5c = setting.U();
            }
            else if (setting.w("CACertFilePaths"))
            {
                if (setting.T())
                {
                    return caCertFilePaths;
                }
                caCertFilePaths = setting.e();
            }
            else if (setting.w("ImportCertFormat") && setting.T())
            {
                // Reading always gives ""; a write is not handled and also returns "".
                return "";
            }
            else if (setting.w("CSRKey"))
            {
                if (setting.T())
                {
                    // Returns the stored CSRKey through iTi.we, or "" when none has been set.
                    iTH existing = createdKeys.Y("CSRKey");
                    if (existing != null)
                    {
                        return iTi.we(existing);
                    }
                    return "";
                }
                // The key is parsed into a new object first, so an invalid value throws before
                // createdKeys is touched. A parse failure and a key without a private part both
                // raise error 202.
                iTH key = new iTH();
                try
                {
                    iTi.IR(key, setting.e());
                }
                catch (Exception ex)
                {
                    throw new RBi(202, "Invalid key: " + RBi.U(ex));
                }
                if (!key.s())
                {
                    throw new RBi(202, "Invalid key. Private key is required.");
                }
                // g is called with the key's name before the new key, also named "CSRKey", is
                // added. w looks the key up by this same name.
                createdKeys.g("CSRKey");
                key.v("CSRKey");
                createdKeys.D(key);
            }
            else if (setting.w("CreatedKey") && setting.T())
            {
                // Returns "" when YK reports nothing; otherwise the two renderings of Yj(), joined
                // by RHH.d.
                if (!createdKeys.YK())
                {
                    return "";
                }
                return iTi.Il(createdKeys.Yj(), "") + RHH.d + iTi.ws(createdKeys.Yj());
            }
            else if (setting.w("LogLevel"))
            {
                if (setting.T())
                {
                    return logLevel.ToString() ?? "";
                }
                logLevel = setting.D();
            }
            else if (setting.w("EncodeExportedCert"))
            {
                if (setting.T())
                {
                    return encodeExportedCert.ToString() ?? "";
                }
                encodeExportedCert = setting.U();
            }
            else if (setting.w("ImportCertStoreType"))
            {
                if (setting.T())
                {
                    return importStoreType.ToString() ?? "";
                }
                importStoreType = setting.D();
            }
            else if (setting.w("CertCustomExtensionCount"))
            {
                if (setting.T())
                {
                    return this.customExtensions.T().ToString() ?? "";
                }
                // Setting a count discards every existing custom extension and adds that many new
                // empty iGz entries. For example, 2 leaves two blank entries to be filled through
                // the Critical, OID and Value settings.
                this.customExtensions.Clear();
                for (int i = 0; i < setting.D(); i++)
                {
                    this.customExtensions.Add(new iGz());
                }
            }
            else if (setting.w("CertCustomExtensionCritical"))
            {
                // The index comes from setting.s(). An index equal to or beyond the current count
                // raises error 202; for example, index 2 fails when the count is 2.
                if (setting.s() >= this.customExtensions.T())
                {
                    throw new RBi(202, "Index out of Extensions boundary");
                }
                iGz extension = (iGz)this.customExtensions.s(setting.s());
                if (setting.T())
                {
                    return extension.w().ToString() ?? "";
                }
                extension.J(setting.U());
            }
            else if (setting.w("CertCustomExtensionOID"))
            {
                if (setting.s() >= this.customExtensions.T())
                {
                    throw new RBi(202, "Index out of Extensions boundary");
                }
                iGz extension = (iGz)this.customExtensions.s(setting.s());
                if (setting.T())
                {
                    return extension.v();
                }
                extension.M(setting.e());
            }
            else if (setting.w("CertCustomExtensionValue"))
            {
                if (setting.s() >= this.customExtensions.T())
                {
                    throw new RBi(202, "Index out of Extensions boundary");
                }
                iGz extension = (iGz)this.customExtensions.s(setting.s());
                if (setting.T())
                {
                    return RHz.Hg(extension.e());
                }
                extension.T(RHz.HC(setting.e()));
            }
            else if (setting.w("X509Algorithm") && setting.T())
            {
                // Read only. With no certificate the method falls through to "".
                if (certificate != null)
                {
                    return certificate.qn();
                }
            }
            else if (setting.w("X509SignatureAlgorithm") && setting.T())
            {
                if (certificate != null)
                {
                    return certificate.qY();
                }
            }
            else
            {
                // Any name not handled above goes to the base class, whose result is returned as
                // is.
                return base.QZ(setting);
            }
            return "";
        }

        /// <summary>
        /// Builds a certificate from the string and installs it through R, so extensions is
        /// refreshed as well.
        /// </summary>
        internal void ik(string value)
        {
            this.R(new iTs(value));
        }

        /// <summary>
        /// Exports the current certificate in the format chosen by iV(). The result is kept in
        /// exportedCert and written to fileName when one is given. An empty name skips writing and
        /// only updates exportedCert.
        /// </summary>
        internal void iV(string fileName)
        {
            string format;
            Hashtable options;
            RCB file;
            if (certificate == null)
            {
                string message = "A certificate must be specified prior to this operation.";
                throw new RBi(272, message);
            }
            format = iV();
            options = new Hashtable();
            // JWK output needs the certificate's attribute dictionary, so it is passed in the
            // options under "CertAttrs".
            if (RHz.It("JWK", format))
            {
                RBR.D(options, "CertAttrs", certificate.J());
            }
            if (comment.Length > 0)
            {
                RBR.D(options, "Comment", comment);
            }
            try
            {
                // P7B is taken straight from certificate.xv(). Every other format goes through
                // iTi.Y with no private key and an empty password.
                if (RHz.It("P7B", format))
                {
                    exportedCert = certificate.xv();
                }
                else
                {
                    exportedCert = iTi.Y(certificate.n(), format, false, "", options);
                }
            }
            catch (RBi ex)
            {
                // Error 292 from the encoder becomes error 202, naming the configured
                // outputFormat. All other errors pass through unchanged.
                if (ex.U() == 292)
                {
                    string message = string.Format("CertificateOutputFormat \"{0}\" not supported.", outputFormat);
                    throw new RBi(202, message);
                }
                throw;
            }
            if (RHz.Lx(fileName))
            {
                return;
            }
            file = null;
            try
            {
                file = new RCB(fileName);
                file.PC(exportedCert);
                return;
            }
            catch (RBi)
            {
                // A null file means the RCB constructor failed, which is reported as 303. A
                // failure after opening is reported with RHH.X. The file is closed in finally in
                // both cases.
                if (file == null)
                {
                    throw new RBi(303, "Cannot open certificate file.");
                }
                throw new RBi(RHH.X, "Cannot read from certificate file.");
            }
            finally
            {
                if (file != null)
                {
                    file.tG();
                }
            }
        }

        /// <summary>
        /// Creates a self-signed certificate for subject and serialNumber, stores it according to
        /// storeType, and makes it the current certificate. ety is saved first because it may be
        /// forced on below, and finally restores it.
        /// </summary>
        internal void I(string subject, int serialNumber)
        {
            bool previousInternalApi = ety;
            string algorithm = publicKeyAlgorithm.ToUpper();
            // publicKeyAlgorithm is upper-cased before the test. For example, "ecdsa_p256" becomes
            // "ECDSA_P256", which matches the ordinal "ECDSA_" prefix and sets ety to true.
            if (algorithm.Equals("ED25519") || algorithm.Equals("ED448") || algorithm.StartsWith("ECDSA_", StringComparison.Ordinal))
            {
                ety = true;
            }
            try
            {
                iU("Creating certificate:\n\tSubject: " + subject + "\n\tSerial Number: " + serialNumber.ToString() + "\n\tValidity Offset: " + validityOffset.ToString() + "\n\tValidity Time: " + validityTime.ToString() + "\n\tIssuer: null\n\tCSP: " + cspName + "\n\tKey Length: " + keyLength.ToString() + "\n\tSignature Algorithm: " + signatureAlgorithm + "\n\tPublic Key Algorithm: " + publicKeyAlgorithm);
                string options;
                // Only store types 0 to 3 are supported here. Any other value raises error 702
                // before anything is created.
                if (storeType == 0 || storeType == 1 || storeType == 2 || storeType == 3)
                {
                    iU("Creating PFX certificate and setting it to the Certificate property.");
                    // Passes null as the issuer, together with the existing certificate's e() when
                    // there is one. customExtensions wins when it holds any entry; otherwise the
                    // current certificate's extensions are used.
                    byte[] created = iTi.i(subject, serialNumber, storePassword, validityOffset, validityTime, null, certificate == null ? null : certificate.e(), this.customExtensions.T() > 0 ? this.customExtensions : T(), keyLength, signatureAlgorithm, publicKeyAlgorithm);
                    if (storeType == 1 || storeType == 0)
                    {
                        iU("Adding newly created certificate into Windows " + (storeType == 1 ? "machine" : "user") + " store.");
                        iTR source = new iTR();
                        source.B(created, storePassword);
                        ImportToStore(source, storePassword, subject);
                    }
                    else if (storeType == 2)
                    {
                        // For type 2, storeData holds a file name; the created bytes are written
                        // there and the file is closed.
                        RCB file = new RCB(RHz.HN(storeData));
                        file.PC(created);
                        file.tG();
                    }
                    else
                    {
                        // For type 3, the created bytes replace storeData, so the new iTs below is
                        // built from the data itself.
                        storeData = RHz.B(created);
                    }
                }
                else
                {
                    throw new RBi(702, "Functionality not available");
                }
                iU("Successfully created certificate, setting it to the Certificate property.");
                v(storeData, "Created certificate content");
                // The options string records the ety value in force during creation, for example
                // "UseInternalSecurityAPI=True" for an ED25519 key.
                options = "UseInternalSecurityAPI=" + ety.ToString();
                this.R(new iTs(storeType, storeData, storePassword, subject, options));
            }
            finally
            {
                ety = previousInternalApi;
            }
        }

        /// <summary>
        /// Issues a certificate signed by the current certificate, so certificate must be set. Only
        /// store types 0 and 1 are accepted; the result is imported into the store and then loaded
        /// as the new current certificate, without an options string.
        /// </summary>
        internal void g(string subject, int serialNumber)
        {
            iU("Issuing a certificate:\n\tSubject: " + subject + "\n\tSerial Number: " + serialNumber.ToString() + "\n\tValidity Offset: " + validityOffset.ToString() + "\n\tValidity Time: " + validityTime.ToString() + "\n\tIssuer Subject: " + certificate.xC() + "\n\tCSP: " + cspName + "\n\tKey Length: " + keyLength.ToString() + "\n\tSignature Algorithm: " + signatureAlgorithm);
            if (storeType == 0 || storeType == 1)
            {
                iU("Issuing certificate and setting it to the Certificate property.");
                // The current certificate is passed as the issuer. Extension selection follows the
                // same rule as in I.
                byte[] issued = iTi.i(subject, serialNumber, storePassword, validityOffset, validityTime, certificate, certificate.e(), this.customExtensions.T() > 0 ? this.customExtensions : T(), keyLength, signatureAlgorithm, publicKeyAlgorithm);
                iU("Adding newly issued certificate into Windows " + (storeType == 1 ? "machine" : "user") + " store.");
                iTR source = new iTR();
                source.B(issued, storePassword);
                ImportToStore(source, storePassword, subject);
            }
            else
            {
                throw new RBi(702, "Functionality not available");
            }
            iU("Issued the certificate successfully, setting it to the Certificate property.");
            this.R(new iTs(storeType, storeData, storePassword, subject));
        }

        /// <summary>
        /// Calls M on the current certificate and then clears it through R. Error 272 is raised
        /// when there is no certificate.
        /// </summary>
        internal void ix()
        {
            if (certificate == null)
            {
                string message = "A certificate must be specified prior to this operation.";
                throw new RBi(272, message);
            }
            certificate.M();
            this.R((iTs)null);
        }

        /// <summary>
        /// Parses data with password into a new iTR, lets it process subject, checks the store type
        /// when one is configured, and imports it into the current store.
        /// </summary>
        internal void J(string data, string password, string subject)
        {
            iU("Parsing the input certificate. (data: " + data + ", subject: " + subject + ")");
            v(RHz.Hr(data), "Input certificate");
            iTR source = new iTR();
            try
            {
                source.B(RHz.Hr(data), password);
                source.o(subject);
            }
            finally
            {
                // The parser's log text is written even when parsing or the subject step throws.
                iU(source.Yc());
            }
            if (importStoreType != 99)
            {
                CheckStoreType(importStoreType, source.c());
            }
            ImportToStore(source, password, subject);
        }

        /// <summary>
        /// Passes when the actual store type belongs to the same group as the expected one. An
        /// expected 0 or 1, or any value not listed, always passes.
        /// </summary>
        private void CheckStoreType(int expected, int actual)
        {
            if (expected == 0 || expected == 1)
            {
                return;
            }
            // The error is built before the switch but thrown only on a mismatch.
            RBi error = new RBi(271, "Cannot open certificate store: invalid CertStoreType(expected: " + iTi.cg(expected) + ", actual: " + iTi.cg(actual) + ")");
            switch (expected)
            {
                case 2:
                    if (actual == 2) { return; }
                    throw error;
                case 3:
                    if (actual == 3) { return; }
                    throw error;
                case 6:
                case 8:
                case 13:
                    // Types 6, 8 and 13 form one group, and 7, 9 and 10 another. For example,
                    // expected 6 with actual 13 passes, while expected 6 with actual 7 throws
                    // error 271.
                    if (actual == 8 || actual == 6 || actual == 13) { return; }
                    throw error;
                case 7:
                case 9:
                case 10:
                    if (actual == 9 || actual == 7 || actual == 10) { return; }
                    throw error;
                case 11:
                    if (actual == 11) { return; }
                    throw error;
                case 12:
                    if (actual == 12) { return; }
                    throw error;
                case 14:
                    if (actual == 14) { return; }
                    throw error;
                case 15:
                    if (actual == 15) { return; }
                    throw error;
                case 16:
                    if (actual == 16) { return; }
                    throw error;
                case 17:
                    if (actual == 17) { return; }
                    throw error;
                case 18:
                    if (actual == 18) { return; }
                    throw error;
                case 19:
                    if (actual == 19) { return; }
                    throw error;
                default:
                    return;
            }
        }

        /// <summary>
        /// Imports source into the Windows store. It is allowed only for store types 0 and 1 and
        /// only while s() is false; both refusals raise error 282.
        /// </summary>
        private void ImportToStore(iTR source, string password, string subject)
        {
            if (storeType != 1 && storeType != 0)
            {
                string message = "Cannot import certificates into a " + iTi.cg(storeType) + " store.";
                throw new RBi(282, message);
            }
            iU("Importing the certificate into Windows " + (storeType == 1 ? "machine" : "user") + " store.");
            iU("Import Certificate Action: " + importAction.ToString() + " (" + ImportActionName(importAction) + ")");
            if (!this.s())
            {
                iDC windowsStore = new iDC();
                windowsStore.EV(storeType, storeData, storePassword);
                try
                {
                    // If source.n() is true, the B() form is imported. Otherwise the K() form is
                    // imported when YE or YY holds, and any other source type raises error 271.
                    // The store is closed in finally either way.
                    if (source.n())
                    {
                        windowsStore.c(source.B(), password, subject);
                    }
                    else if (source.YE() || source.YY())
                    {
                        windowsStore.c(source.K(), password, subject);
                    }
                    else
                    {
                        throw new RBi(271, "Cannot import certificate of type (" + iTi.cg(source.c()) + ") to the Windows certificate store.");
                    }
                }
                finally
                {
                    windowsStore.NO();
                }
            }
            else
            {
                throw new RBi(282, "Cannot import certificate to System Certificate Store: IPWSSL_UNMANAGED is not defined.");
            }
        }

        /// <summary>
        /// Exports the current certificate in exportFormat into exportedCert, optionally encodes
        /// it, and writes it to fileName when one is given. Error 272 is raised when no certificate
        /// is set.
        /// </summary>
        internal void Y(string fileName, string password)
        {
            string format;
            bool includePrivateKey;
            iTR source;
            string message;
            if (certificate == null)
            {
                message = "A certificate must be specified prior to this operation.";
                throw new RBi(272, message);
            }
            format = exportFormat;
            includePrivateKey = exportPrivateKey;
            source = certificate.n();
            iU("Exporting certificate: " + "\n\tExport Format: " + format + "\n\tExport Private Key: " + includePrivateKey.ToString() + "\n\tPFXFile: " + fileName + "\n\tCurrent Certificate Type: " + iTi.cg(source.c()));
            // The Windows PFX export path is taken only when source.n() and exportPrivateKey are
            // both true and the format is PFX or PKCS12. Every other case goes to iTi.Y with an
            // options table.
            if ((source.n() & includePrivateKey) && (RHz.It("PFX", format) || RHz.It("PKCS12", format)))
            {
                exportedCert = ExportPfx(password);
            }
            else
            {
                Hashtable options = new Hashtable();
                if (RHz.It("JWK", format))
                {
                    string attributes;
                    IEnumerator attributeNames;
                    if (exportX5c)
                    {
                        iTs[] chain = certificate.Y();
                        if (chain != null && chain.Length != 0)
                        {
                            // The chain is written as a JSON-style array of quoted encodings. For
                            // example, two chain entries A and B give ["A", "B"], stored under
                            // "JWK_6_x5c".
                            string x5c = "[";
                            for (int i = 0; i < chain.Length; i++)
                            {
                                if (i > 0)
                                {
                                    x5c += ", ";
                                }
                                string encoded = RHz.HD(RHz.w(chain[i].xb(), false));
                                x5c = x5c + "\"" + encoded + "\"";
                            }
                            x5c += "]";
                            RBR.D(certificate.J(), "JWK_6_x5c", x5c);
                        }
                    }
                    attributes = "";
                    attributeNames = RBR.K((IDictionary)certificate.J());
                    while (attributeNames.MoveNext())
                    {
                        // Each key drops its first six characters for the log. "JWK_2_alg" is
                        // logged as "alg", and "JWK_1_key_ops" as "key_ops".
                        string attributeName = ((string)attributeNames.Current).Substring(6);
                        attributes = attributes + "\n\t" + attributeName + ": " + RBR.K((IDictionary)certificate.J(), attributeNames.Current)?.ToString();
                    }
                    if (attributes.Length > 0)
                    {
                        iU(attributes);
                    }
                    RBR.D(options, "CertAttrs", certificate.J());
                }
                if (comment.Length > 0)
                {
                    iU("\n\tComment: " + comment);
                    RBR.D(options, "Comment", comment);
                }
                if (RHz.It("PFX", format) || RHz.It("PKCS12", format))
                {
                    // PFX and PKCS12 exports that reach this branch receive the certificate's xC()
                    // under "FakeCertSubject".
                    RBR.D(options, "FakeCertSubject", certificate.xC());
                }
                exportedCert = iTi.Y(source, format, includePrivateKey, password, options);
            }
            iU("Successfully exported certificate.");
            v(exportedCert, "Exported certificate content");
            // P7B is wrapped through RHz.R with the "PKCS7" label, and PFX or PKCS12 goes through
            // RHz.xe. Other formats are left as they are even when encoding is on.
            if (encodeExportedCert)
            {
                if (RHz.It(format, "P7B") || RHz.It(format, "PKCS12") || RHz.It(format, "PFX"))
                {
                    iU("Encoding the exported certificate data in Base64 format.");
                }
                if (RHz.It(format, "P7B"))
                {
                    exportedCert = RHz.R(exportedCert, "PKCS7");
                }
                else if (RHz.It(format, "PFX") || RHz.It(format, "PKCS12"))
                {
                    exportedCert = RHz.xe(exportedCert);
                }
            }
            try
            {
                if (!RHz.Lx(fileName))
                {
                    iU("Writing exported certificate data to file: " + fileName + ".");
                    File.WriteAllBytes(fileName, exportedCert);
                }
            }
            catch (Exception ex)
            {
                // Any failure while writing the file, including one from File.WriteAllBytes, is
                // turned into error 288 carrying the original message.
                string error = "Cannot export certificate: " + RBi.U(ex);
                throw new RBi(288, error);
            }
        }

        /// <summary>
        /// Generates a key, names it keyName, and adds it to createdKeys after YP has run on the
        /// collection. Any failure raises error 202.
        /// </summary>
        internal void ix(string keyName)
        {
            createdKeys.YP();
            try
            {
                // An empty publicKeyAlgorithm means "RSA". A cspName containing "DSS" overrides
                // the choice with "DSA", so with the default provider name and no algorithm set, a
                // 2048-bit RSA key is requested.
                string algorithm = RHz.Lx(publicKeyAlgorithm) ? "RSA" : publicKeyAlgorithm;
                iTH key = iTi.wu(cspName.Contains("DSS") ? "DSA" : algorithm, keyLength);
                key.v(keyName);
                createdKeys.D(key);
            }
            catch (Exception ex)
            {
                throw new RBi(202, "Key creation failed: " + RBi.U(ex));
            }
        }

        /// <summary>
        /// Always raises error 702, with RHC.U() in the message.
        /// </summary>
        internal void @if(string value)
        {
            throw new RBi(702, "Functionality not available on " + RHC.U() + ".");
        }

        internal string T(iTH key, string subject, string options)
        {
            return "";
        }

        /// <summary>
        /// Builds a certificate signing request for subject and returns it as text wrapped with the
        /// "CERTIFICATE REQUEST" label. Any exception is rethrown as RBi with V and the original
        /// message.
        /// </summary>
        internal string w(string subject, string options)
        {
            try
            {
                RCi attributes = new RCi();
                iGe extensionList = null;
                iTH key;
                // Each extension of the current certificate becomes an OID/value entry. The list
                // is created lazily, so it stays null when there is nothing to request.
                for (int i = 0; i < extensions.T(); i++)
                {
                    iGz extension = (iGz)extensions[i];
                    iGe entry = new iGe();
                    entry.Jv();
                    entry.Sh(extension.v());
                    entry.SJ(extension.e());
                    if (extensionList == null)
                    {
                        extensionList = new iGe();
                        extensionList.Jv();
                    }
                    extensionList.SR(entry);
                }
                if (!RHz.Lx(requestSubjectAltNames))
                {
                    iUB altNames = iTi.Ih(requestSubjectAltNames);
                    iGe entry = new iGe();
                    entry.Jv();
                    entry.Sh("2.5.29.17");
                    entry.SJ(altNames.v());
                    if (extensionList == null)
                    {
                        extensionList = new iGe();
                        extensionList.Jv();
                    }
                    extensionList.SR(entry);
                }
                // Only positive values add key usage; 0 or a negative value adds nothing.
                if (requestUsageFlags > 0)
                {
                    iGP usage = new iGP();
                    usage.i = RHz.K(requestUsageFlags, 2);
                    iGe entry = new iGe();
                    entry.Jv();
                    entry.Sh("2.5.29.15");
                    entry.SJ(usage.v());
                    if (extensionList == null)
                    {
                        extensionList = new iGe();
                        extensionList.Jv();
                    }
                    extensionList.SR(entry);
                }
                if (!RHz.Lx(requestExtendedKeyUsage))
                {
                    iGe entry = new iGe();
                    entry.Jv();
                    entry.Sh("2.5.29.37");
                    entry.SJ(iTi.wc(requestExtendedKeyUsage));
                    if (extensionList == null)
                    {
                        extensionList = new iGe();
                        extensionList.Jv();
                    }
                    extensionList.SR(entry);
                }
                // When any extension was collected, the list is wrapped in one PKCS#9
                // extensionRequest attribute (1.2.840.113549.1.9.14).
                if (extensionList != null)
                {
                    iOj attribute = new iOj();
                    iGi value = new iGi();
                    value.T(extensionList.Jm());
                    attribute.t.L = "1.2.840.113549.1.9.14";
                    attribute.r.B(value);
                    attributes.Add(attribute);
                }
                // A key set through the CSRKey setting is preferred. Without one, a fresh key is
                // made by the same rules as ix(string), but it is not kept in createdKeys.
                key = createdKeys.Y("CSRKey");
                if (key != null)
                {
                    iU("Using private key specified by the CSRKey setting.");
                }
                if (key == null)
                {
                    string algorithm = RHz.Lx(publicKeyAlgorithm) ? "RSA" : publicKeyAlgorithm;
                    key = iTi.wu(cspName.Contains("DSS") ? "DSA" : algorithm, keyLength);
                }
                return RHz.HD(RHz.R(iTi.f(key, subject, signatureAlgorithm, attributes).v(), "CERTIFICATE REQUEST"));
            }
            catch (Exception ex)
            {
                throw new RBi(ex, V, ex.Message);
            }
        }

        /// <summary>
        /// Signs the request bytes with the current certificate, which must be set. The store
        /// method Ay is tried first and its result returned when non-empty; a failure there is only
        /// logged. The iTi.q fallback raises error 202 if it also fails.
        /// </summary>
        internal string q(byte[] request, int serialNumber)
        {
            string signed = "";
            iPl store = certificate.w();
            try
            {
                signed = store.Ay(request, serialNumber, validityOffset, validityTime, signatureAlgorithm);
                if (!RHz.Lx(signed))
                {
                    return signed;
                }
            }
            catch (Exception ex)
            {
                iU("CSR signing via Windows API failed: " + RBi.U(ex));
            }
            try
            {
                signed = iTi.q(request, serialNumber, validityOffset, validityTime, certificate, signatureAlgorithm);
            }
            catch (Exception ex)
            {
                throw new RBi(202, "CSR signing failed: " + RBi.U(ex));
            }
            return signed;
        }

        /// <summary>
        /// Parses value through iTi.IQ, which also fills result[0]; that string is returned. The
        /// field is assigned directly rather than through R, so extensions is not refreshed here.
        /// </summary>
        internal string iN(string value)
        {
            string[] result = new string[1];
            certificate = iTi.IQ(value, result);
            return result[0];
        }

        /// <summary>
        /// Imports a signed request into the store opened from storeType, using cspName and
        /// keyType. The store is closed in finally.
        /// </summary>
        internal void R(byte[] signedRequest, string password)
        {
            iPl store = OpenStore();
            // Data matched against the "-----BEGIN PKCS7-----" header is first loaded into an iNT
            // as type 12, and its B() output is imported instead.
            if (RBV.B(signedRequest, RHz.Ho("-----BEGIN PKCS7-----")))
            {
                iU("Decoding signed CSR from PKCS#7 format.");
                iNT pkcs7 = new iNT();
                pkcs7.EV(12, signedRequest, "");
                signedRequest = pkcs7.B();
            }
            try
            {
                iU("Importing signed CSR into current certificate store.");
                store.rl(signedRequest, password, cspName, keyType);
            }
            finally
            {
                store.NO();
            }
            iU("Successfully imported signed CSR into current certificate store.");
        }

        internal string @if()
        {
            throw new RBi(702, "Functionality not available on " + RHC.U() + ".");
        }

        /// <summary>
        /// Public entry to Reset.
        /// </summary>
        internal void iN()
        {
            Reset();
        }

        /// <summary>
        /// Clears the current certificate and returns store type, store data, password and tag to
        /// their defaults. encodedId is set from the current tick count, so each reset gets a new
        /// value.
        /// </summary>
        private void Reset()
        {
            this.R((iTs)null);
            storeType = 0;
            storeData = RHz.Hf("MY");
            storePassword = "";
            tag = "";
            this.@is(DateTime.Now.Ticks.ToString() ?? "");
        }

        internal string iP()
        {
            throw new RBi(702, "Functionality not available on " + RHC.U() + ".");
        }

        internal string iO()
        {
            throw new RBi(702, "Functionality not available on " + RHC.U() + ".");
        }

        /// <summary>
        /// Lists the certificates in the configured store and returns the rows written to output,
        /// one per line.
        /// </summary>
        internal string ie()
        {
            output = new StringWriter();
            // Type 20 is read through iDH using the file name held in storeData. Each certificate
            // found is reported through the five-argument f, and the reader is released in
            // finally.
            if (storeType == 20)
            {
                iDH reader = new iDH(null, new object());
                try
                {
                    reader.D(RHz.HN(storeData), storePassword);
                    RCi certificates = reader.s();
                    for (int i = 0; i < certificates.T(); i++)
                    {
                        iTs entry = (iTs)certificates.s(i);
                        f(entry.s(), entry.xC(), entry.xO(), entry.qb(), entry.xl());
                    }
                }
                finally
                {
                    reader.w();
                }
                return output.ToString();
            }
            // Every other type goes through OpenStore. SG receives this instance, and output
            // collects whatever rows are written during that call.
            iPl store = OpenStore();
            try
            {
                store.SG(this);
            }
            finally
            {
                store.NO();
            }
            return output.ToString();
        }

        /// <summary>
        /// Picks the store class for storeType, opens it with storeData and storePassword, and
        /// returns it; the caller must close it. 11 and 12 map to iNT, 0 and 1 to iDC, 6 or higher
        /// to iNm, and 2 and 3 to iNV.
        /// </summary>
        private iPl OpenStore()
        {
            iU("Opening certificate store: \nStore Type: " + iTi.cg(storeType));
            v(storeData, "Store content");
            iPl store = null;
            if (storeType == 11 || storeType == 12)
            {
                store = new iNT();
            }
            else if (storeType == 0 || storeType == 1)
            {
                store = new iDC();
            }
            else if (storeType >= 6)
            {
                store = new iNm();
            }
            else if (storeType == 3 || storeType == 2)
            {
                store = new iNV();
            }
            else
            {
                throw new RBi(271, "Store type not supported.");
            }
            store.EV(storeType, storeData, storePassword);
            iU("Successfully opened certificate store.");
            return store;
        }

        /// <summary>
        /// Reports each certificate returned by certificate.Y() through the six-argument f, with
        /// usage and flags fixed at 0, and returns the collected rows. Error 272 is raised when no
        /// certificate is set.
        /// </summary>
        internal string iD()
        {
            int usage, flags;
            if (certificate == null)
            {
                string message = "A certificate must be specified prior to this operation.";
                throw new RBi(272, message);
            }
            output = new StringWriter();
            usage = 0;
            flags = 0;
            foreach (iTs entry in certificate.Y())
            {
                f(entry.xq(), entry.xC(), entry.xO(), entry.qb(), usage, flags);
            }
            return output.ToString();
        }

        /// <summary>
        /// PFX export is possible only when the certificate's store is an iDC; any other store
        /// raises error 288.
        /// </summary>
        private byte[] ExportPfx(string password)
        {
            iPl store = certificate.w();
            if (store is iDC)
            {
                return store.SV(password);
            }
            throw new RBi(288, "Cannot export certificate to PFX.");
        }

        /// <summary>
        /// Forwards the row to the listener when there is one, then writes it tab-separated with
        /// keyUsage and flags in hex. For example, keyUsage 160 prints as "a0".
        /// </summary>
        internal void f(byte[] encoded, string subject, string issuer, string serialNumber, int keyUsage, int flags)
        {
            if (listener != null)
            {
                listener.Q(encoded, subject, issuer, serialNumber, keyUsage, flags);
            }
            output.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[] { subject, issuer, serialNumber, keyUsage, flags });
        }

        /// <summary>
        /// Same as the row above but ends with the private-key flag as True or False, forwarded
        /// through listener.j.
        /// </summary>
        internal void f(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey)
        {
            if (listener != null)
            {
                listener.j(encoded, subject, issuer, serialNumber, hasPrivateKey);
            }
            output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { subject, issuer, serialNumber, hasPrivateKey });
        }

        internal void M(string name, int type, string provider, int flags)
        {
            if (listener != null)
            {
                listener.CS(name, type, provider, flags);
            }
            output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { name, type, provider, flags });
        }

        /// <summary>
        /// Forwarded only to the listener; nothing is written to output.
        /// </summary>
        public override void FG(int code, string description)
        {
            if (listener != null)
            {
                listener.tF(code, description);
            }
        }

        /// <summary>
        /// Writes the store name on a line of its own after passing it to the listener.
        /// </summary>
        internal void ie(string storeName)
        {
            if (listener != null)
            {
                listener.Cx(storeName);
            }
            output.WriteLine(storeName);
        }

        /// <summary>
        /// Log sink used by K. Without a listener the message is dropped.
        /// </summary>
        internal void X(int level, string message, string category)
        {
            if (listener != null)
            {
                listener.Ct(level, message, category);
            }
        }

        /// <summary>
        /// Logs data at level 3 and does nothing when logLevel is below 3. When the data, read as a
        /// string, names an existing file, the file's contents are logged instead.
        /// </summary>
        public void v(byte[] data, string label)
        {
            if (logLevel < 3)
            {
                return;
            }
            if (File.Exists(RHz.HN(data)))
            {
                data = iTi.wg(RHz.HN(data));
            }
            if (RHz.HH(data))
            {
                data = RHz.h(1, data);
            }
            K(3, label + ": \n" + RHz.HD(data), "Certificate Store");
        }

        /// <summary>
        /// Logs message at level 1 under the category held in G.
        /// </summary>
        public void iU(string message)
        {
            K(1, message, iDl.G);
        }

        /// <summary>
        /// Messages above logLevel are dropped. A message ending with RHH.d has its last two
        /// characters removed before being passed to X.
        /// </summary>
        public void K(int level, string message, string category)
        {
            if (level > logLevel)
            {
                return;
            }
            if (message.EndsWith(RHH.d, StringComparison.Ordinal))
            {
                message = message.Substring(0, message.Length - 2);
            }
            X(level, message, category);
        }

        /// <summary>
        /// Maps importAction to the name used in the import log line. Values outside 1 to 7 give a
        /// fixed "Unknown" text.
        /// </summary>
        private string ImportActionName(int action)
        {
            switch (action)
            {
                case 1:
                    return "CERT_STORE_ADD_NEW";
                case 2:
                    return "CERT_STORE_ADD_USE_EXISTING ";
                case 3:
                    return "CERT_STORE_ADD_REPLACE_EXISTING";
                case 4:
                    return "CERT_STORE_ADD_ALWAYS";
                case 5:
                    return "CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES";
                case 6:
                    return "CERT_STORE_ADD_NEWER";
                case 7:
                    return "CERT_STORE_ADD_NEWER_INHERIT_PROPERTIES";
                default:
                    return "Unknown import certificate action value.";
            }
        }

        /// <summary>
        /// Updates the first custom extension whose OID matches: a null or empty value removes it,
        /// and anything else replaces its value. When no entry matches, a new one is appended with
        /// false as its third constructor argument.
        /// </summary>
        private void SetCustomExtension(string oid, byte[] value)
        {
            for (int i = 0; i < this.customExtensions.T(); i++)
            {
                iGz extension = (iGz)this.customExtensions.v(i);
                if (oid.Equals(extension.v()))
                {
                    if (value == null || value.Length == 0)
                    {
                        this.customExtensions.ky(i);
                        return;
                    }
                    ((iGz)this.customExtensions.s(i)).T(value);
                    return;
                }
            }
            this.customExtensions.Add(new iGz(oid, value, false));
        }

        /// <summary>
        /// Returns the value of the first custom extension whose OID matches, or null when none
        /// does.
        /// </summary>
        private byte[] GetCustomExtension(string oid)
        {
            for (int i = 0; i < this.customExtensions.T(); i++)
            {
                iGz extension = (iGz)this.customExtensions.s(i);
                if (oid.Equals(extension.v()))
                {
                    return extension.e();
                }
            }
            return null;
        }
    }
}
