/*
 * Builds and checks X.509 material: password-protected PKCS#12 files, certificates, certificate
 * requests and signatures, plus helpers for distinguished-name strings. CreatePkcs12 encrypts a
 * private key and a certificate chain with EncryptPkcs12Data and protects the whole file with
 * ComputeHmacSha1, which both derive their keys from the password through Pkcs12KeyGenerator.
 * CreateSelfSigned and SignCertificateRequest both end in CreateCertificate, which fills the
 * to-be-signed body, encodes it and signs it with the issuer's key or the subject's own key.
 * VerifyCertificate and VerifyHash undo that signature layout. The mapping helpers turn hash names
 * into signature OIDs and back, so signing and verifying share one table.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed partial class CertificateEncoding
    {
        /// <summary>
        /// Returns the DER bytes of a PFX whose authenticated safe holds two content infos: the
        /// private key as a shrouded key bag inside plain data, then the certificates inside
        /// encrypted data. An HMAC over that safe is appended as MAC data. The certificate is tied
        /// to the key by sharing one local key id attribute object, and when chainSource is given,
        /// each certificate from its store chain is added after it with no attribute.
        /// </summary>
        public static byte[] CreatePkcs12(SignedCertificateBody certificate, string password, KeyContainer keyPair, CertificateManager2 chainSource)
        {
            // The key is wrapped in PrivateKeyInfo form; EC and Ed keys share the EC builder, only
            // the exported parameters differ.
            PrivateKeyInfo privateKeyInfo = null;
            if (keyPair.IsRsa())
            {
                privateKeyInfo = BuildRsaAlgorithmId(keyPair.ExportRsaPrivate());
            }
            else if (keyPair.IsDsa())
            {
                privateKeyInfo = BuildDsaAlgorithmId(keyPair.ExportDsaPrivate());
            }
            else if (keyPair.IsEc() || keyPair.IsEd())
            {
                privateKeyInfo = BuildEcAlgorithmId(keyPair.IsEc() ? keyPair.ExportEcPrivate() : keyPair.ExportEdPrivate());
            }

            //////////////////////////////////////////////////////////////////
            ///////////////// key bag
            // create encryptedData 
            KeyEncryptionInfo encryptionInfo = new KeyEncryptionInfo();
            // An 8-byte salt is produced and then refilled with fresh random bytes before use.
            byte[] salt = CryptoUtilities.GenerateRandomBytes(8);
            CryptoUtilities.FillRandomBytes(salt);
            // The same encryptionInfo object, salt and the iteration count of 2000 serve as the
            // parameters of both the key bag and the certificate encryption below.
            encryptionInfo.Identifier.content = salt;
            encryptionInfo.Payload.Value = 2000;
            ShroudedKeyBag keyBag = new ShroudedKeyBag();
            // The key is always shrouded with the OID that EncryptPkcs12Data maps to triple-DES
            // with a 192-bit key, whatever the FIPS setting.
            keyBag.Algorithm.Algorithm.Value = "1.2.840.113549.1.12.1.3";
            keyBag.Algorithm.Parameters = encryptionInfo;
            keyBag.Parameters.content = EncryptPkcs12Data(privateKeyInfo.GetEncoded(), "1.2.840.113549.1.12.1.3", encryptionInfo.Identifier.content, encryptionInfo.Payload.Value, password);
            PkcsAttribute localKeyId = new PkcsAttribute();
            localKeyId.AttributeType.Value = "1.2.840.113549.1.9.21";
            Asn1OctetString keyId = new Asn1OctetString();
            // The local key id value is a fixed 32-bit number converted to 4 big-endian bytes, so
            // the key bag and the certificate bag carry identical ids.
            keyId.content = StringHelper.ToBigEndian32(16777216);
            localKeyId.Values.AddChild(keyId);
            PkcsAttribute friendlyName = new PkcsAttribute();
            friendlyName.AttributeType.Value = "1.2.840.113549.1.9.20";

            // Construct key friendly name
            var text = "";
            // The friendly name is 18 random decimal characters; System.Random.Next has an
            // exclusive upper bound, so each digit is 0 through 8.
            var random = new System.Random();
            for (var i = 0; i < 18; i++)
            {
                text += random.Next(0, 9).ToString();
            }

            var nameValue = new Asn1Sequence();
            // Tag 30 is the ASN.1 BMPString tag, which matches the UTF-16BE bytes written as the
            // content.
            nameValue.SetExpectedTag(30);
            nameValue.content = StringHelper.GetBytes(text, "UTF-16BE");
            friendlyName.Values.AddChild(nameValue);
            ContentInfo3 keySafeBag = new ContentInfo3();
            // The key bag is wrapped in a safe bag whose attributes carry the local key id first
            // and the friendly name second.
            keySafeBag.ContentTypeId.Value = "1.2.840.113549.1.12.10.1.2";
            keySafeBag.Content.Value = keyBag;
            keySafeBag.Attributes.AddChild(localKeyId);
            keySafeBag.Attributes.AddChild(friendlyName);
            SafeContentsList keyContents = new SafeContentsList();
            keyContents.AddChild(keySafeBag);
            BerOctetString keyData = new BerOctetString();
            // The key safe contents are turned into bytes here, before the salt array is refilled
            // for the certificates, so the key bag's encoded parameters keep the first salt.
            keyData.content = keyContents.GetEncoded();
            ContentInfo keyContentInfo = new ContentInfo();
            // The key contents are stored unencrypted at this level because the key bag itself is
            // already shrouded.
            keyContentInfo.ContentType.Value = "1.2.840.113549.1.7.1";
            keyContentInfo.Body.Value = keyData;

            //////////////////////////////////////////////////////////////////
            ///////////////// cert bag
            X509Certificate certificateData = new X509Certificate();
            certificateData.content = certificate.GetEncoded();
            SafeContentsList certContents = new SafeContentsList();
            // The end-entity certificate gets the same localKeyId attribute object as the key bag,
            // which is what pairs the two inside the file.
            AddCertificateBag(certContents, localKeyId, certificateData);

            if (chainSource != null)
            {
                // Chain certificates are taken as raw bytes from the store and added in the order
                // the store returns them, each without attributes.
                CertificateManager2[] chain = chainSource.GetChainFromStore();
                for (int i = 0; i < chain.Length; i++)
                {
                    CertificateManager2 chainCertificate = chain[i];
                    X509Certificate chainData = new X509Certificate();
                    chainData.content = chainCertificate.GetRawCertBytes();
                    AddCertificateBag(certContents, null, chainData);
                }
            }

            /////////////////////////////////////////////////////////////////
            ///////////////// cert bag
            VersionAndKey encryptedCerts = new VersionAndKey();

            // create encryptedData
            CryptoUtilities.FillRandomBytes(salt);
            // Refilling the same salt array gives the certificate encryption a new salt, and
            // encryptionInfo now carries that salt into the encrypted-data parameters.
            encryptionInfo.Identifier.content = salt;
            encryptedCerts.Version.Value = 0;
            encryptedCerts.Key.ContentType.Value = "1.2.840.113549.1.7.1";
            encryptedCerts.Key.EncryptionAlgorithm.Parameters = encryptionInfo;
            // In FIPS mode the certificates use the triple-DES OID, since EncryptPkcs12Data
            // refuses the RC2 OID there; otherwise they use the OID that it maps to RC2 with a
            // 40-bit key.
            if (SecurityProvider.FipsCompliantEnabled)
            {
                encryptedCerts.Key.EncryptionAlgorithm.Algorithm.Value = "1.2.840.113549.1.12.1.3";
                encryptedCerts.Key.EncryptedData.content = EncryptPkcs12Data(certContents.GetEncoded(), "1.2.840.113549.1.12.1.3", encryptionInfo.Identifier.content, encryptionInfo.Payload.Value, password);
            }
            else
            {
                encryptedCerts.Key.EncryptionAlgorithm.Algorithm.Value = "1.2.840.113549.1.12.1.6";
                encryptedCerts.Key.EncryptedData.content = EncryptPkcs12Data(certContents.GetEncoded(), "1.2.840.113549.1.12.1.6", encryptionInfo.Identifier.content, encryptionInfo.Payload.Value, password);
            }

            ContentInfo certContentInfo = new ContentInfo();
            certContentInfo.ContentType.Value = "1.2.840.113549.1.7.6";
            certContentInfo.Body.Value = encryptedCerts;
            ContentInfoList authenticatedSafe = new ContentInfoList();
            authenticatedSafe.AddChild(keyContentInfo);
            authenticatedSafe.AddChild(certContentInfo);

            /////////////////////////////////////////////////////////////////
            ///////////////// mac data
            EncryptedContentInfo2 macData = new EncryptedContentInfo2();
            // The MAC digest OID is the SHA-1 OID, and leaving out the parameters header omits the
            // algorithm parameters from the encoding.
            macData.ContentTypeId.DigestAlgorithm.Algorithm.Value = "1.3.14.3.2.26";
            macData.ContentTypeId.DigestAlgorithm.Parameters.SetIncludeHeader(false);
            // The MAC salt is a new array of IvBlockBytes length, separate from the encryption
            // salt.
            salt = new byte[IvBlockBytes];
            CryptoUtilities.FillRandomBytes(salt);
            macData.Algorithm.content = salt;
            // The HMAC covers the encoded authenticated safe, so the safe must be complete before
            // this call; adding bags after it would leave the MAC stale.
            macData.ContentTypeId.NullParameter.content = ComputeHmacSha1(authenticatedSafe.GetEncoded(), salt, password);
            macData.Iv.SetIncludeHeader(false);

            ////////////////////////////////////////////////////////////////
            ///////////////// final pfx
            EncryptedContentWithParams pfx = new EncryptedContentWithParams();
            // The PFX is version 3, with the authenticated safe stored again as an octet string
            // inside a data content info, followed by the MAC data.
            pfx.Version.Value = 3;
            pfx.ContentType.ContentType.Value = "1.2.840.113549.1.7.1";
            pfx.ContentType.Body.Value = new Asn1OctetString(authenticatedSafe.GetEncoded());
            pfx.Parameters = macData;
            return pfx.GetEncoded();
        }

        /// <summary>
        /// Makes a self-signed certificate with serial number 1, valid from now for 365 days,
        /// signed with SHA-1. Any exception from CreateCertificate is swallowed, and an incomplete
        /// key pair also falls through, so both cases end in PgpException code 291.
        /// </summary>
        public static SignedCertificateBody CreateSelfSigned(KeyContainer keyPair, string distinguishedName)
        {

            try
            {
                if (keyPair.IsComplete())
                {
                    return CreateCertificate(keyPair, distinguishedName, 1, 0, 365, null, null, "SHA1");
                }
            }
            catch (Exception)
            {
            }

            throw new PgpException(291, "Cannot create certficate.");
        }

        /// <param name="issuer">
        ///     'null' for a self signed certificate. If issuer is not null the
        ///     returned Certificate will be signed using the Private Key of the
        ///     issuer Certificate.
        /// </param>
        public static SignedCertificateBody CreateCertificate(KeyContainer subject, string distinguishedName, int serialNumber, int startDays, int validDays, CertificateManager2 issuer, ObjectList extensions, string hashAlgorithm)
		{
			string signatureOid = "";
			int keyType = (issuer == null) ? subject.KeyType : issuer.GetKeyAlgorithmId();
			if (keyType == 1)
			{
				signatureOid = GetSignatureOid(hashAlgorithm);
			}
			else if (keyType == 2)
			{
				signatureOid = "1.2.840.10040.4.3";
			}
			else if (keyType == 3)
			{
				signatureOid = GetEcdsaSignatureOid(subject.EcParameters.curveId);
			}
			else if (keyType == 4)
			{
				signatureOid = subject.EdParameters.GetAlgorithmOid();
			}

			// ordinary common cert
			VersionNumber version = new VersionNumber();
			// Version value 2 is the zero-based encoding of an X.509 version 3 certificate.
			version.Value = 2;
			SignedCertificateBody certificate = new SignedCertificateBody();
			certificate.TbsCertificate.Version.Value = version;

			int[] timeTag;
            // The serial is made from the 4 big-endian bytes of the int with a positive sign, so
            // its encoded integer is never negative.
            certificate.TbsCertificate.SerialNumber.content = new BigIntegerValue(1, StringHelper.ToBigEndian32(serialNumber)).ToByteArray();

			if (issuer == null)
			{
				// Without an issuer the issuer name is the subject name, making the certificate
				// self-issued; with an issuer it is copied from the subject name of the decoded
				// issuer certificate.
				certificate.TbsCertificate.Issuer.Rdns = ParseDistinguishedName(distinguishedName);
			}
			else
			{
				SignedCertificateBody issuerCertificate = new SignedCertificateBody();
				issuerCertificate.DecodeComplete(issuer.GetRawCertBytes());
				certificate.TbsCertificate.Issuer.Rdns = issuerCertificate.TbsCertificate.Subject.Rdns;
			}

			timeTag = new int[1];
			Asn1Time notBefore = certificate.TbsCertificate.Validity.First;
			var dateTime = DateTime.UtcNow;
			// FormatUtcTime writes the time text and reports through timeTag[0] the tag each time
			// must be encoded with, so the tag is read back right after each call.
			notBefore.time = FormatUtcTime(dateTime.AddDays(startDays), timeTag);
			certificate.TbsCertificate.Validity.First.expectedTag = timeTag[0];
			Asn1Time notAfter = certificate.TbsCertificate.Validity.Second;
			dateTime = DateTime.UtcNow;
			dateTime = dateTime.AddDays(startDays);
			// notAfter is now plus startDays plus validDays; for example startDays 0 and validDays
			// 365 give a window of 365 days from now. Each bound reads the clock separately.
			notAfter.time = FormatUtcTime(dateTime.AddDays(validDays), timeTag);
			certificate.TbsCertificate.Validity.Second.expectedTag = timeTag[0];
			certificate.TbsCertificate.Subject.Rdns = ParseDistinguishedName(distinguishedName);

			var signature = (byte[])null;
			certificate.TbsCertificate.SubjectPublicKeyInfo = ToPublicKey(subject);
			certificate.TbsCertificate.Signature.Algorithm.Value = signatureOid;
			// Extensions are added only when the list is non-empty; otherwise the extensions field
			// stays without its header.
			if (extensions != null && extensions.GetCount() > 0)
			{
				certificate.TbsCertificate.Extensions.includeHeader = true;
				ExtensionList extensionList = new ExtensionList();
				for (int i = 0; i < extensions.GetCount(); i++)
				{
					// Each list item supplies the extension OID as its text, the encoded value as
					// its data, and its enabled flag as the critical flag.
					var data = (RecordedData)extensions.Get(i);

					string extensionId = data.GetText();
					Extension extension = new Extension();
					extension.ExtensionId.Value = extensionId;
					extension.ExtensionValue.content = data.GetData();
					if (data.GetEnabled())
					{
						// A critical extension writes a one-byte Boolean; a non-critical one drops
						// the field from the encoding.
						extension.Critical.includeHeader = true;
						extension.Critical.content = new byte[]
						{
							AllOnesByte
						};
					}
					else
					{
						extension.Critical.includeHeader = false;
					}
					extensionList.AddChild(extension);
				}
				// The extensions must be set before the body is encoded for signing below, because
				// the signature covers them.
				certificate.TbsCertificate.Extensions.content = extensionList.GetEncoded();
			}

			if (issuer != null)
			{
				if (issuer.GetKeyAlgorithmId() == 1)
				{
					certificate.SignatureAlgorithm.Algorithm.Value = signatureOid;
					// With an issuer, the body is signed with the issuer's private key, so the
					// subject key pair only supplies the public key.
					signature = CryptoUtilities.SignData((RSAParameters)ToRsaOrDsaParameters(issuer), certificate.TbsCertificate.GetEncoded(), GetHashNameFromOid(signatureOid));
				}
				else if (issuer.GetKeyAlgorithmId() == 2)
				{
					certificate.SignatureAlgorithm.Algorithm.Value = signatureOid;
					// The issuer DSA signature is split into two halves of IvBlockBytes each, and
					// each half is prefixed with a zero byte when its top bit is set so it encodes
					// as a positive INTEGER in the pair.
					var rawSignature = CryptoUtilities.SignData((DSAParameters)ToDsaParametersObject(issuer), certificate.TbsCertificate.GetEncoded(), "SHA1");
					IntegerPair pair = new IntegerPair();
					pair.First.content = ZeroPadIfHighBit(StringHelper.CopyRange(rawSignature, 0, IvBlockBytes));
					pair.Second.content = ZeroPadIfHighBit(StringHelper.CopyRange(rawSignature, IvBlockBytes, IvBlockBytes));

					signature = pair.GetEncoded();
				}
				else if (issuer.GetKeyAlgorithmId() == 3)
				{
					throw new PgpException("ECDSA issuing certificates are not supported.");
				}
				else if (issuer.GetKeyAlgorithmId() == 4)
				{
					throw new PgpException("EdDSA issuing certificates are not supported.");
				}
			}
			else if (subject.IsRsa())
			{
				certificate.SignatureAlgorithm.Algorithm.Value = signatureOid;
				signature = CryptoUtilities.SignData(subject.ExportRsaPrivate(), certificate.TbsCertificate.GetEncoded(), GetHashNameFromOid(signatureOid));
			}
			else if (subject.IsDsa())
			{
				certificate.SignatureAlgorithm.Algorithm.Value = signatureOid;
				// For a subject DSA key the raw signature is split at its midpoint into r and s;
				// for example a 40-byte signature gives two 20-byte integers.
				var rawSignature = CryptoUtilities.SignData(subject.ExportDsaPrivate(), certificate.TbsCertificate.GetEncoded(), "SHA1");
				IntegerPair pair = new IntegerPair();
				pair.First.content = ZeroPadIfHighBit(StringHelper.CopyRange(rawSignature, 0, rawSignature.Length / 2));
				pair.Second.content = ZeroPadIfHighBit(StringHelper.CopyRange(rawSignature, rawSignature.Length / 2, rawSignature.Length / 2));
				signature = pair.GetEncoded();
			}
			else if (subject.IsEc())
			{
				certificate.SignatureAlgorithm.Algorithm.Value = signatureOid;
				var rawSignature = CryptoUtilities.SignData(subject.ExportEcPrivate(), certificate.TbsCertificate.GetEncoded(), GetEcdsaHashNameFromOid(signatureOid));
				IntegerPair ecdsaSignature = new IntegerPair();
				// EC signatures use the same midpoint split, but each half is normalized by
				// NormalizeSignedInteger before being placed in the pair.
				ecdsaSignature.First.content = CryptoUtilities.NormalizeSignedInteger(StringHelper.CopyRange(rawSignature, 0, rawSignature.Length / 2));
				ecdsaSignature.Second.content = CryptoUtilities.NormalizeSignedInteger(StringHelper.CopyRange(rawSignature, rawSignature.Length / 2, rawSignature.Length / 2));
				signature = ecdsaSignature.GetEncoded();
			}
			else if (subject.IsEd())
			{
				certificate.SignatureAlgorithm.Algorithm.Value = signatureOid;
				// Ed signatures are used as returned, with no hash name and no algorithm
				// parameters.
				certificate.SignatureAlgorithm.Parameters.SetIncludeHeader(false);
				signature = CryptoUtilities.SignData(subject.ExportEdPrivate(), certificate.TbsCertificate.GetEncoded(), null);
			}
			// The signature is stored as a BIT STRING, whose first content byte counts unused
			// bits, so a zero byte is placed before the signature bytes.
			var signatureBits = new byte[signature.Length + 1];
			SystemUtils.CopyElements(signature, 0, signatureBits, 1, signature.Length);
			certificate.SignatureValue.content = signatureBits;

			return certificate;
		}

		/// <summary>
		/// Builds a version 0 certification request for the key pair's public key and signs its
		/// request info with the pair's own key. The signature OID starts from the hash name and is
		/// replaced for DSA, EC and Ed keys, whose OIDs also omit algorithm parameters. Attributes
		/// are included only when the list is non-empty.
		/// </summary>
		public static CertificateRequestAsn CreateCertificateRequest(KeyContainer keyPair, string distinguishedName, string hashAlgorithm, ObjectList attributes)
		{
			var request = new CertificateRequestAsn();
			request.RequestInfo.Version.Value = 0;
			request.RequestInfo.Subject.Rdns = ParseDistinguishedName(distinguishedName);
			request.RequestInfo.SubjectPublicKeyInfo = ToPublicKey(keyPair);
			request.SignatureAlgorithm.Algorithm.Value = GetSignatureOid(hashAlgorithm);
			if (attributes != null && attributes.GetCount() > 0)
			{
				request.RequestInfo.Attributes.includeHeader = true;
				request.RequestInfo.Attributes.children = attributes;
			}
			if (keyPair.IsDsa())
			{
				request.SignatureAlgorithm.Algorithm.Value = "1.2.840.10040.4.3";
				request.SignatureAlgorithm.Parameters.SetIncludeHeader(false);
			}

			if (keyPair.IsEc())
			{
				request.SignatureAlgorithm.Algorithm.Value = GetEcdsaSignatureOid(keyPair.EcParameters.curveId);
				request.SignatureAlgorithm.Parameters.SetIncludeHeader(false);
			}
			else if (keyPair.IsEd())
			{
				request.SignatureAlgorithm.Algorithm.Value = keyPair.EdParameters.GetAlgorithmOid();
				request.SignatureAlgorithm.Parameters.SetIncludeHeader(false);
			}

			var signature = (byte[])null;
			byte[] rawSignature;
			if (keyPair.IsRsa())
			{
				// The RSA hash name is read back from the OID chosen above, so an unrecognized
				// hash name that GetSignatureOid returns unchanged makes GetHashNameFromOid throw
				// here.
				signature = CryptoUtilities.SignData(keyPair.RsaParameters, request.RequestInfo.GetEncoded(), GetHashNameFromOid(request.SignatureAlgorithm.Algorithm.Value));
			}
			else if (keyPair.IsDsa())
			{
				rawSignature = CryptoUtilities.SignData(keyPair.DsaParameters, request.RequestInfo.GetEncoded(), "SHA1");
				var pair = new IntegerPair();
				// The DSA request signature is split at its midpoint into the two pair integers,
				// without the sign padding used in CreateCertificate.
				pair.First.content = StringHelper.CopyRange(rawSignature, 0, rawSignature.Length / 2);
				pair.Second.content = StringHelper.CopyRange(rawSignature, rawSignature.Length / 2, rawSignature.Length / 2);
				signature = pair.GetEncoded();
			}
			else if (keyPair.IsEc())
			{
				rawSignature = CryptoUtilities.SignData(keyPair.EcParameters, request.RequestInfo.GetEncoded(), GetEcdsaHashNameFromOid(request.SignatureAlgorithm.Algorithm.Value));
				var ecdsaSignature = new IntegerPair();
				ecdsaSignature.First.content = CryptoUtilities.NormalizeSignedInteger(StringHelper.CopyRange(rawSignature, 0, rawSignature.Length / 2));
				ecdsaSignature.Second.content = CryptoUtilities.NormalizeSignedInteger(StringHelper.CopyRange(rawSignature, rawSignature.Length / 2, rawSignature.Length / 2));
				signature = ecdsaSignature.GetEncoded();
			}
			else if (keyPair.IsEd())
			{
				signature = CryptoUtilities.SignData(keyPair.EdParameters, request.RequestInfo.GetEncoded(), null);
			}

			// As with certificates, a leading zero byte marks no unused bits in the BIT STRING.
			rawSignature = new byte[signature.Length + 1];
			SystemUtils.CopyElements(signature, 0, rawSignature, 1, signature.Length);
			request.Signature.content = rawSignature;
			return request;
		}

        /// <summary>
        /// Accepts the request as PEM text with either request header, or as raw DER when neither
        /// PEM block is found. The request's public key, subject and extension attributes are fed
        /// into CreateCertificate with the given issuer, and the result is returned as PEM text
        /// with the CERTIFICATE label. Decode errors become code 271, and any failure while
        /// building or signing becomes code 288.
        /// </summary>
        public static string SignCertificateRequest(byte[] csr, int serialNumber, int startDays, int validDays, CertificateManager2 issuer, string hashAlgorithm)
        {
            string text = StringHelper.ToText(csr);
            var der = ReadPemPayload(text, "NEW CERTIFICATE REQUEST");
            if (der == null)
            {
                der = ReadPemPayload(text, "CERTIFICATE REQUEST");
            }
            if (der == null)
            {
                der = csr;
            }
            var request = new CertificateRequestAsn();
            try
            {
                request.DecodeComplete(der);
            }
            catch (PgpException ex)
            {
                throw new PgpException(271, "Invalid CSR. " + PgpException.GetMessage(ex));
            }

            var keyPair = new KeyContainer();
            // The key container receives only the request's public key, so the certificate can
            // carry that key while the signature comes from the issuer.
            SetPublicKeyPem(keyPair, request.RequestInfo.SubjectPublicKeyInfo);
            var subject = ToDistinguishedName(request.RequestInfo.Subject.Rdns);
            var extensions = ToExtensionList(ParseCertificateExtensions(request.RequestInfo.Attributes));
            try
            {
                return StringHelper.ToText(StringHelper.PemEncode(CreateCertificate(keyPair, subject, serialNumber, startDays, validDays, issuer, extensions, hashAlgorithm).GetEncoded(), "CERTIFICATE"));
            }
            catch (Exception ex2)
            {
                throw new PgpException(288, "Sign CSR failed. " + PgpException.GetMessage(ex2));
            }
        }

        /// <summary>
        /// Decodes the certificate bytes and checks its signature against the public key of the
        /// certificate built from issuerCertificate.
        /// </summary>
        public static bool VerifyCertificateSignature(byte[] certificate, byte[] issuerCertificate)
        {
            var choice = new CertificateChoice();
            choice.DecodeComplete(certificate);
            return VerifyCertificate(choice.Certificate, new CertificateManager2(issuerCertificate));
        }

        public static bool VerifyCertificate(SignedCertificateBody certificate, CertificateManager2 issuerCert)
        {
            // The check covers the re-encoded to-be-signed body, so it depends on the decoder
            // keeping that body's bytes as received.
            return VerifyHash(certificate.SignatureValue.content, certificate.TbsCertificate.GetEncoded(), certificate.SignatureAlgorithm.Algorithm.Value, issuerCert);
        }

		/// <summary>
		/// rawSig is the BIT STRING content, so its first byte, the unused-bits count, is skipped
		/// in every branch. Issuer key types 1 to 4 are checked as RSA, DSA, EC and Ed, and any
		/// other type returns false.
		/// </summary>
		public static bool VerifyHash(byte[] rawSig, byte[] rawData, string signatureAlgorithm, CertificateManager2 issuerCert)
		{
			if (issuerCert.GetKeyAlgorithmId() == 1)
			{
				return CryptoUtilities.VerifyData(ToRsaOrDsaParameters(issuerCert), new ByteBuffer2(rawSig, 1, rawSig.Length - 1).ToByteArray(), rawData, GetHashNameFromOid(signatureAlgorithm));
			}
			if (issuerCert.GetKeyAlgorithmId() == 2)
			{
				var dsaParameters = (DSAParameters)ToDsaParametersObject(issuerCert);
				var pair = new IntegerPair();
				// The DSA signature is a DER pair of integers, which is converted to the
				// fixed-width r followed by s that the verifier takes.
				pair.DecodeFrom(rawSig, 1);
				var size = dsaParameters.Q.Length;
				// Q may carry a sign byte; each signature half is as long as Q without it.
				if (dsaParameters.Q[0] == 0)
				{
					size--;
				}
				// Each half is left-padded to the length of Q; for example a 21-byte Q with a
				// leading zero gives size 20 and a 40-byte signature.
				var signature = new byte[size * 2];
				SystemUtils.CopyElements(CertificateKey.PadLeft(pair.First.content, size), 0, signature, 0, size);
				SystemUtils.CopyElements(CertificateKey.PadLeft(pair.Second.content, size), 0, signature, size, size);
				return CryptoUtilities.VerifyData(dsaParameters, signature, rawData, "SHA1");
			}
			if (issuerCert.GetKeyAlgorithmId() == 3)
			{
				var ecKey = (CertificateKey)ToEcParametersObject(issuerCert);
				var buffer = new ByteBuffer2(rawSig, 1, rawSig.Length - 1);
				// The EC signature bytes are passed to the verifier as stored, without splitting
				// the pair.
				return CryptoUtilities.VerifyData(ecKey, buffer.ToByteArray(), rawData, GetEcdsaHashNameFromOid(signatureAlgorithm));
			}
			if (issuerCert.GetKeyAlgorithmId() != 4)
				return false;
			var edKey = (CertificateKey)ToEdParametersObject(issuerCert);
			var buffer2 = new ByteBuffer2(rawSig, 1, rawSig.Length - 1);
			return CryptoUtilities.VerifyData(edKey, buffer2.ToByteArray(), rawData, null);
		}

		/// <summary>
		/// Maps the RSA signature OIDs, plus one older SHA-1 RSA OID, to hash names; any other OID
		/// throws CryptoException2.
		/// </summary>
		private static string GetHashNameFromOid(string oid)
        {
            if (oid.Equals("1.2.840.113549.1.1.2"))
            {
                return "MD2";
            }
            if (oid.Equals("1.2.840.113549.1.1.4"))
            {
                return "MD5";
            }
            if (oid.Equals("1.2.840.113549.1.1.5") || oid.Equals("1.3.14.3.2.29"))
            {
                return "SHA1";
            }
            if (oid.Equals("1.2.840.113549.1.1.11"))
            {
                return "SHA256";
            }
            if (oid.Equals("1.2.840.113549.1.1.12"))
            {
                return "SHA384";
            }
            if (oid.Equals("1.2.840.113549.1.1.13"))
            {
                return "SHA512";
            }
            if (oid.Equals("1.2.840.113549.1.1.14"))
            {
                return "SHA224";
            }
            throw new CryptoException2("Unsupported hash.");
        }

        /// <summary>
        /// Maps the ECDSA signature OIDs to hash names and throws CryptoException2 for any other
        /// OID.
        /// </summary>
        private static string GetEcdsaHashNameFromOid(string oid)
        {
            if (oid.Equals("1.2.840.10045.4.1"))
            {
                return "SHA1";
            }
            if (oid.Equals("1.2.840.10045.4.3.2"))
            {
                return "SHA256";
            }
            if (oid.Equals("1.2.840.10045.4.3.3"))
            {
                return "SHA384";
            }
            if (oid.Equals("1.2.840.10045.4.3.4"))
            {
                return "SHA512";
            }
            if (oid.Equals("1.2.840.10045.4.3.1"))
            {
                return "SHA224";
            }
            throw new CryptoException2("Unsupported hash.");
        }

        /// <summary>
        /// Curve ids 0 and 7 to 10 sign with the SHA-256 ECDSA OID, 1 with SHA-384 and 2 with
        /// SHA-512; any other curve throws.
        /// </summary>
        private static string GetEcdsaSignatureOid(int curve)
        {
            if (curve == 0 || curve == 10 || curve == 9 || curve == 8 || curve == 7)
            {
                return "1.2.840.10045.4.3.2";
            }
            if (curve == 1)
            {
                return "1.2.840.10045.4.3.3";
            }
            if (curve == 2)
            {
                return "1.2.840.10045.4.3.4";
            }
            throw new CryptoException2("Unsupported algorithm.");
        }

        /// <summary>
        /// Null or empty input defaults to the SHA-1 RSA OID. Otherwise the uppercased name is
        /// searched for each hash name, with or without a hyphen, and the first match wins; for
        /// example "sha256WithRSA" becomes "SHA256WITHRSA" and yields the SHA-256 RSA OID. Input
        /// matching none is returned unchanged, so an OID can be passed through directly.
        /// </summary>
        public static string GetSignatureOid(string hashAlgorithm)
        {
            if (hashAlgorithm == null || hashAlgorithm.Length <= 0)
            {
                return "1.2.840.113549.1.1.5";
            }

            var upper = hashAlgorithm.ToUpper(CultureInfo.InvariantCulture);
            if (upper.IndexOf("MD2", StringComparison.Ordinal) >= 0)
            {
                return "1.2.840.113549.1.1.2";
            }
            if (upper.IndexOf("MD5", StringComparison.Ordinal) >= 0)
            {
                return "1.2.840.113549.1.1.4";
            }
            if (upper.IndexOf("SHA1", StringComparison.Ordinal) >= 0 ||
                upper.IndexOf("SHA-1", StringComparison.Ordinal) >= 0)
            {
                return "1.2.840.113549.1.1.5";
            }
            if (upper.IndexOf("SHA256", StringComparison.Ordinal) >= 0 ||
                upper.IndexOf("SHA-256", StringComparison.Ordinal) >= 0)
            {
                return "1.2.840.113549.1.1.11";
            }
            if (upper.IndexOf("SHA384", StringComparison.Ordinal) >= 0 ||
                upper.IndexOf("SHA-384", StringComparison.Ordinal) >= 0)
            {
                return "1.2.840.113549.1.1.12";
            }
            if (upper.IndexOf("SHA512", StringComparison.Ordinal) >= 0 ||
                upper.IndexOf("SHA-512", StringComparison.Ordinal) >= 0)
            {
                return "1.2.840.113549.1.1.13";
            }
            if (upper.IndexOf("SHA224", StringComparison.Ordinal) >= 0 ||
                upper.IndexOf("SHA-224", StringComparison.Ordinal) >= 0)
            {
                return "1.2.840.113549.1.1.14";
            }

            return hashAlgorithm;
        }

        /// <summary>
        /// Encrypts with the PKCS#12 password scheme selected by the OID: key length comes from the
        /// table below, defaulting to 40 bits, and key and 8-byte IV are derived with SHA-1 over
        /// the given salt and iteration count. For example the triple-DES OID gives 192 bits, so a
        /// 24-byte key.
        /// </summary>
        private static byte[] EncryptPkcs12Data(byte[] data, string oid, byte[] salt, int iterations, string password)
        {
            var keyBits = 40;
            if (oid.Equals("1.2.840.113549.1.12.1.1"))
            {
                keyBits = 128;
            }
            else if (oid.Equals("1.2.840.113549.1.12.1.2"))
            {
                keyBits = 40;
            }
            else if (oid.Equals("1.2.840.113549.1.12.1.3"))
            {
                keyBits = 192;
            }
            else if (oid.Equals("1.2.840.113549.1.12.1.4"))
            {
                keyBits = 128;
            }
            else if (oid.Equals("1.2.840.113549.1.12.1.5"))
            {
                keyBits = 128;
            }
            else if (oid.Equals("1.2.840.113549.1.12.1.6"))
            {
                keyBits = 40;
            }

            var generator = new Pkcs12KeyGenerator();
            generator.SetSalt(salt);
            generator.SetHashName("SHA1");
            generator.SetPassword(password);
            try
            {
                var key = generator.DeriveKey(iterations, keyBits / 8);
                var iv = generator.DeriveIv(iterations, 8);
                // The first two OIDs use RC4 with only the key; FIPS mode rejects them before any
                // encryption.
                if (oid.Equals("1.2.840.113549.1.12.1.1") || oid.Equals("1.2.840.113549.1.12.1.2"))
                {
                    if (SecurityProvider.FipsCompliantEnabled)
                    {
                        throw new PgpException(271,
                            "Cannot open certificate store: RC4 is not supported in FIPS compliance mode.");
                    }
                    return Rc4Cipher2.Encrypt(data, key);
                }
                if (oid.Equals("1.2.840.113549.1.12.1.3") || oid.Equals("1.2.840.113549.1.12.1.4"))
                {
                    var symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm("tripledes");
                    CryptoUtilities.SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
                    CryptoUtilities.SetPaddingMode(symmetricAlgorithm, PaddingMode.PKCS7);
                    // Triple-DES runs in CBC mode with PKCS7 padding, so the output length is the
                    // input rounded up to the next multiple of 8 bytes.
                    return symmetricAlgorithm.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
                }
                if (oid.Equals("1.2.840.113549.1.12.1.5") || oid.Equals("1.2.840.113549.1.12.1.6"))
                {
                    if (SecurityProvider.FipsCompliantEnabled)
                    {
                        throw new PgpException(271,
                            "Cannot open certificate store: RC2 is not supported in FIPS compliance mode.");
                    }
                    // RC2 also receives the effective key bit count, 128 or 40 depending on the
                    // OID.
                    return Rc2Cipher.Encrypt(data, key, iv, keyBits);
                }
            }
            catch (PgpException ex)
            {
                // PgpExceptions, such as the FIPS refusals, are rethrown with code 271 and their
                // own message, while any other failure is reported as a wrong password.
                throw new PgpException(271, ex.GetErrorMessage());
            }
            catch (Exception)
            {
                PgpException passwordError = new PgpException(271, "Cannot open certificate store: The specified password is not correct.");
                throw passwordError;
            }
            // An OID that matches none of the cipher branches yields an empty array rather than an
            // error.
            return SecurityProvider.EmptyBytes;
        }

		/// <summary>
		/// An ASN.1 INTEGER is two's complement, so bytes whose top bit is set would read as
		/// negative; one zero byte is prepended, turning 0x80 0x01 into 0x00 0x80 0x01. Other input
		/// is returned as the same array, and empty input fails on the index.
		/// </summary>
		private static byte[] ZeroPadIfHighBit(byte[] data)
		{
			if (data[0] >= 128)
            {
				var padded = new byte[data.Length + 1];
				SystemUtils.CopyElements(data, 0, padded, 1, data.Length);
				return padded;
			}
			return data;
		}

		/// <summary>
		/// Wraps the certificate in a certificate bag and a safe bag, adding the attribute only
		/// when one is given, and appends it to the contents.
		/// </summary>
		private static void AddCertificateBag(SafeContentsList contents, PkcsAttribute attribute, X509Certificate certificate)
        {
            var certBag = new CertBag();
            certBag.ContentTypeId.Value = "1.2.840.113549.1.9.22.1";
            certBag.Content.Value = certificate;
            var safeBag = new ContentInfo3();
            safeBag.ContentTypeId.Value = "1.2.840.113549.1.12.10.1.3";
            safeBag.Content.Value = certBag;
            if (attribute != null)
            {
                safeBag.Attributes.AddChild(attribute);
            }

            contents.AddChild(safeBag);
        }

        /// <summary>
        /// Derives an IvBlockBytes-long MAC key from the password and salt with a single iteration
        /// and returns the HMAC-SHA1 of the data. Any failure is reported as a wrong password with
        /// code 222.
        /// </summary>
        private static byte[] ComputeHmacSha1(byte[] data, byte[] salt, string password)
        {
            var generator = new Pkcs12KeyGenerator();
            generator.SetSalt(salt);
            generator.SetHashName("SHA1");
            generator.SetPassword(password);
            try
            {
                var macKey = generator.DeriveMac(1, IvBlockBytes);
                var keyedHashAlgorithm = CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA1");
                CryptoUtilities.SetHmacKey(keyedHashAlgorithm, macKey);
                return keyedHashAlgorithm.ComputeHash(data);
            }
            catch (Exception)
            {
                PgpException ex = new PgpException(222, "The specified password is not correct.");
                throw ex;
            }
        }

        /// <summary>
        /// Removes and returns the next token of a distinguished-name string: "=" or "," alone, a
        /// quoted value including its quotes, or text up to the next unescaped "=" or ",", which
        /// stays in the source. A backslash skips the character after it. Null is returned when
        /// nothing is left or a quote never closes; for example "CN=Bob,O=X" gives "CN", "=",
        /// "Bob", ",", and so on.
        /// </summary>
        private static string ReadDnToken(TextBuffer source)
        {
            var token = new TextBuffer();
            source.Trim();
            if (source.GetLength() == 0)
            {
                return null;
            }

            if (source.GetCharAt(0) == '=' || source.GetCharAt(0) == ',')
            {
                token.Assign(source);
                token.KeepRange(0, 1);
                source.RemoveStart(1);

                return token.GetText();
            }

            if (source.GetCharAt(0) == '"')
            {
                for (var i = 1; i < source.GetLength(); i++)
                {
                    if (source.GetCharAt(i) == '\\')
                    {
                        i++;
                    }
                    else if (source.GetCharAt(i) == '"')
                    {
                        token.Assign(source);
                        token.KeepRange(0, i + 1);
                        source.RemoveStart(i + 1);

                        return token.GetText();
                    }
                }

                return null;
            }

            // The delimiter is not consumed, so the next call returns it as its own token.
            for (var j = 0; j < source.GetLength(); j++)
            {
                if (source.GetCharAt(j) == '\\')
                {
                    j++;
                }
                else if (source.GetCharAt(j) == ',' || source.GetCharAt(j) == '=')
                {
                    token.Assign(source);
                    token.KeepRange(0, j);
                    source.RemoveStart(j);

                    return token.GetText();
                }
            }

            // With no delimiter left, the whole remainder is the token and the source is emptied,
            // which ends the caller's loop.
            token.Assign(source);
            source.Clear();

            return token.GetText();
        }

        /// <summary>
        /// Produces a canonical form so two names can be compared as strings: attribute names are
        /// uppercased and aliased, hex values are decoded, pairs are sorted by name then value, and
        /// joined with commas and no spaces. For example "O=Acme, CN=Bob" becomes "CN=Bob,O=Acme".
        /// Any parse error or exception returns the input unchanged.
        /// </summary>
        public static string NormalizeDistinguishedName(string distinguishedName)
        {
            var result = "";
            try
            {
                var names = new ObjectList();
                var values = new ObjectList();
                var buffer = new TextBuffer();
                buffer.SetText(distinguishedName);
                while (buffer.GetLength() > 0)
                {
                    var name = ReadDnToken(buffer);
                    var value = ReadDnToken(buffer);
                    // Each component must be a name, "=" and a value; anything else is not parsed
                    // further and the original string is returned.
                    if (value == null || !value.Equals("="))
                    {
                        return distinguishedName;
                    }

                    value = ReadDnToken(buffer);
                    // An "OID." prefix is removed only when the rest is a dotted numeric OID, and
                    // a known numeric OID is then replaced by its short name.
                    if (name.ToUpper(CultureInfo.InvariantCulture).StartsWith("OID.", StringComparison.Ordinal) && IsDottedNumericOid(StringHelper.Substring(name, 4)))
                    {
                        name = StringHelper.Substring(name, 4);
                    }

                    if (IsDottedNumericOid(name) && DistinguishedNameOids.ContainsKey(name))
                    {
                        name = GetOidName(name);
                    }

                    names.Add(name.ToUpper(CultureInfo.InvariantCulture));
                    values.Add(value);
                    var separator = ReadDnToken(buffer);
                    // The loop ends cleanly only when no separator follows and the buffer is
                    // empty; any separator other than a comma returns the input.
                    if (separator == null && buffer.GetLength() == 0)
                    {
                        break;
                    }
                    if (!separator.Equals(","))
                    {
                        return distinguishedName;
                    }
                }

                for (var i = 0; i < names.GetCount(); i++)
                {
                    // These aliases make S and ST, EMAIL, EMAILADDRESS and E, and TITLE and T
                    // compare equal after normalization.
                    if (((string)names.Get(i)).Equals("S"))
                    {
                        names.Set("ST", i);
                    }

                    if (((string)names.Get(i)).Equals("EMAIL"))
                    {
                        names.Set("E", i);
                    }

                    if (((string)names.Get(i)).Equals("EMAILADDRESS"))
                    {
                        names.Set("E", i);
                    }

                    if (((string)names.Get(i)).Equals("TITLE"))
                    {
                        names.Set("T", i);
                    }

                    // A value starting with "#" is hex-encoded DER; it is decoded without tag
                    // checking and replaced by its formatted text form.
                    if (((string)values.Get(i)).StartsWith("#", StringComparison.Ordinal))
                    {
                        var hexValue = StringHelper.Substring((string)values.Get(i), 1);
                        var element = new Asn1Sequence();
                        element.SetCheckTag(false);
                        element.DecodeComplete(StringHelper.HexToBytes(hexValue));
                        hexValue = FormatAttributeValue(element);
                        values.Set(hexValue, i);
                    }
                }

                // A bubble sort by ordinal comparison of name, then value, keeps names and values
                // paired by swapping both lists together, so component order in the input does not
                // matter.
                for (var j = 0; j < names.GetCount(); j++)
                {
                    for (var k = names.GetCount() - 1; k > j; k--)
                    {
                        var leftName = (string)names.Get(k - 1);
                        string rightName = (string)names.Get(k);
                        var leftValue = (string)values.Get(k - 1);
                        var rightValue = (string)values.Get(k);
                        if (StringHelper.CompareOrdinal(leftName, rightName) > 0 || (StringHelper.CompareOrdinal(leftName, rightName) == 0 && StringHelper.CompareOrdinal(leftValue, rightValue) > 0))
                        {
                            names.Set(rightName, k - 1);
                            values.Set(rightValue, k - 1);
                            names.Set(leftName, k);
                            values.Set(leftValue, k);
                        }
                    }
                }

                for (var l = 0; l < names.GetCount(); l++)
                {
                    if (result.Length > 0)
                    {
                        result += ",";
                    }

                    result = result + names.Get(l) + "=" + values.Get(l);
                }
            }
            catch (Exception)
            {
                result = distinguishedName;
            }

            return result;
        }

        /// <summary>
        /// First tries a plain ordinal substring search; only if that fails are both names
        /// normalized and searched again, so differences in spacing, order and aliases do not hide
        /// a match.
        /// </summary>
        public static bool ContainsDistinguishedName(string subName, string distinguishedName)
        {
            if (distinguishedName.IndexOf(subName, StringComparison.Ordinal) >= 0)
            {
                return true;
            }

            subName = NormalizeDistinguishedName(subName);
            distinguishedName = NormalizeDistinguishedName(distinguishedName);

            return distinguishedName.IndexOf(subName, StringComparison.Ordinal) >= 0;
        }

        public static bool IsDottedNumericOid(string oid)
        {
            var digits = 0;
            var dots = 0;
            for (var i = 0; i < oid.Length; i++)
            {
                var ch = oid[i];
                var isDigit = ch >= '0' && ch <= '9';
                if (isDigit)
                {
                    digits++;
                }
                else
                {
                    var isDot = ch == '.';
                    if (!isDot)
                    {
                        return false;
                    }

                    if (digits == 0)
                    {
                        return false;
                    }

                    digits = 0;
                    dots++;
                }
            }

            return dots > 0 && digits > 0;
        }

        /// <summary>
        /// Maps known signature OIDs, including the two EdDSA OIDs and RSASSA-PSS, to display
        /// names, and falls back to OidToName for any other OID.
        /// </summary>
        public static string GetSignatureAlgorithmName(string oid)
        {
            if (oid.Equals("1.3.14.3.2.29"))
            {
                return "sha1RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.5"))
            {
                return "RSA_SHA1RSA";
            }
            if (oid.Equals("1.2.840.10040.4.3"))
            {
                return "DATA_STRUCTURE";
            }
            if (oid.Equals("1.2.840.113549.1.1.4"))
            {
                return "RSA_MD5";
            }
            if (oid.Equals("1.2.840.10045.4.1"))
            {
                return "ECDSA_SHA1";
            }
            if (oid.Equals("1.2.840.10045.4.3.1"))
            {
                return "ECDSA_SHA224";
            }
            if (oid.Equals("1.2.840.10045.4.3.2"))
            {
                return "ECDSA_SHA256";
            }
            if (oid.Equals("1.2.840.10045.4.3.3"))
            {
                return "ECDSA_SHA384";
            }
            if (oid.Equals("1.2.840.10045.4.3.4"))
            {
                return "ECDSA_SHA512";
            }
            if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113"))
            {
                return "EdDSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.10"))
            {
                return "RSASSA_PSS";
            }

            return OidToName(oid);
        }
    }
}
