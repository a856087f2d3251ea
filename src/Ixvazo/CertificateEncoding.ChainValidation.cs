/*
 * Holds certificate chain checks for CertificateEncoding. The CRL check downloads each HTTP or
 * HTTPS distribution point of a certificate and finds the list's issuer among chain or CA
 * certificates. It verifies the list's signature and then looks for the certificate's serial
 * number among the revoked entries. MatchesAlgorithmPolicy tests a digest and signature pair
 * against a comma-separated policy, and BuildChainStatusMessage turns status bits into text. The
 * two ordering routines sort certificates, or the bags that hold them, into issuer-first order by
 * matching issuer and subject names, working in place on the caller's ObjectList.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Ixvazo {
    internal sealed partial class CertificateEncoding {

        /// <summary>
        /// Prüft die Signatur der CRLs des Zertifikats und ob das Zertifikat gesperrt wurde.
        /// </summary>
        /// <param name="certificate">zu prüfendes Zertifikat</param>
        /// <param name="chainStart">erster Index in der Zertifikatskette</param>
        /// <param name="chainSource">Zertifikat, das die Kette liefert</param>
        /// <param name="chain">Zertifikatskette</param>
        /// <param name="caCertificates">CA-Zertifikate</param>
        private static void CheckCrlSignatureAndRevocation(CertificateManager2 certificate, int chainStart, CertificateManager2 chainSource, ObjectList chain, string caCertificates) {
            ObjectList crlUrls = certificate.GetCrlDistributionPoints();
            for (int urlIndex = 0; urlIndex < crlUrls.GetCount(); urlIndex++) {
                string url = ((System.String)crlUrls.Get(urlIndex)).Trim();
                // The comparison is ordinal and done after Trim; points with any other scheme, for
                // example ldap, are skipped.
                if (url.StartsWith("http://", StringComparison.Ordinal) || url.StartsWith("https://", StringComparison.Ordinal)) {
                    PrivateKeyBlob crl = new PrivateKeyBlob();
                    crl.Parse(DownloadBytes(url));
                    /*Nach Zertifikaten mit einem entsprechenden Betreff suchen.*/
                    CertificateManager2 issuer = null;
                    /*Werden CA-Zertifikate verwendet?*/
                    if (chain.GetCount() > 1) {
                        CertificateManager2[] chainCertificates = chainSource.GetChainFromStore();
                        // The search starts at chainStart, so earlier chain members are never
                        // taken as issuer; the first certificate whose normalized subject equals
                        // the list's issuer wins.
                        for (int chainIndex  = chainStart; chainIndex< chainCertificates.Length; chainIndex++) {
                            CertificateManager2 candidate = chainCertificates[chainIndex];
                            System.String candidateSubject = NormalizeDistinguishedName(candidate.GetSubjectNameText());
                            if (crl.Subject.Equals(candidateSubject)) {
                                issuer = candidate;
                                break;
                            }
                        }
                    }
                    /* nach Zertifikaten fragen */
                    if (issuer == null && !StringHelper.IsEmpty(caCertificates)) {
                        // Each piece from SplitCertificates is loaded on its own, and the first
                        // whose normalized subject equals the list's issuer is used.
                        System.String[] caList = SplitCertificates(caCertificates);
                        for (int caIndex  = 0; caIndex< caList.Length; caIndex++) {
                            CertificateManager2 caCertificate = new CertificateManager2(7, caList[caIndex], "", "*");
                            System.String caSubject = NormalizeDistinguishedName(caCertificate.GetSubjectNameText());
                            if (crl.Subject.Equals(caSubject)) {
                                issuer = caCertificate;
                                break;
                            }
                        }
                    }
                    /* Überprüfen Sie die CRL-Signatur. */
                    if (issuer == null) {
                        throw new PgpException(280, "Server CRL issuer certificate not found.");
                    }
                    // Revocation entries are read only after the list's signature checks out
                    // against the issuer's key with the list's own algorithm.
                    if (!VerifyHash(crl.Signature, crl.PublicData, crl.AlgorithmId, issuer)) {
                        throw new PgpException(280, "Server CRL cert signature mismatched.");
                    }
                    /*Die Sperrliste oder die delta lise prüfen*/
                    if (crl.Chain.GetCount() != 0) {
                        // The hex serial number is turned into bytes once. Each revoked entry is
                        // compared with AreIntegerBytesEqual, and crl.Names at the same index
                        // supplies the revocation date for the message.
                        byte[] serialNumber = StringHelper.HexToBytes(certificate.GetSerialNumber());
                        for (int revokedIndex  = 0; revokedIndex < crl.Chain.GetCount(); revokedIndex++) {
                            if (AreIntegerBytesEqual((byte[])crl.Chain.Get(revokedIndex), serialNumber)) {
                                throw new PgpException(280, "The certificate was revoked. The revocation date is: " + crl.Names.Get(revokedIndex));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Algorithmus-Prüffunktion
        /// </summary>
        /// <param name="algorithms">erlaubte Algorithmen</param>
        /// <param name="digestAlgorithm">digest Algorithmus</param>
        /// <param name="signatureAlgorithm">signature-Algorithmus</param>
        /// <returns></returns>
        private static bool MatchesAlgorithmPolicy(System.String algorithms, System.String digestAlgorithm, System.String signatureAlgorithm) {
            System.String[] entries = StringHelper.Split(algorithms, ",", true, true);
            bool digestMatched = false;
            bool signatureMatched = false;
            for (int entryIndex = 0; entryIndex < entries.Length; entryIndex++) {
                System.String[] parts = StringHelper.Split(entries[entryIndex], "-", true, true);
                if (parts.Length == 2) {
                    // Digest and signature must both match within the same entry.
                    digestMatched = false;
                    signatureMatched = false;
                    System.String digest = parts[0].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    System.String signature = parts[1].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    /*Überprüfen Digest-Algorithmus*/
                    if (!digestMatched) {
                        if ("none".Equals(digest) && digest.Equals(digestAlgorithm)) {
                            digestMatched = true;
                        }
                        else if ("md5".Equals(digest) && digest.Equals(digestAlgorithm)) {
                            digestMatched = true;
                        }
                        else if ("sha1".Equals(digest) && digest.Equals(digestAlgorithm)) {
                            digestMatched = true;
                        }
                        else if ("sha224".Equals(digest) && digest.Equals(digestAlgorithm)) {
                            digestMatched = true;
                        }
                        else if ("sha256".Equals(digest) && digest.Equals(digestAlgorithm)) {
                            digestMatched = true;
                        }
                        else if ("sha384".Equals(digest) && digest.Equals(digestAlgorithm)) {
                            digestMatched = true;
                        }
                        else if ("sha512".Equals(digest) && digest.Equals(digestAlgorithm)) {
                            digestMatched = true;
                        }
                        else if ("all".Equals(digest)) {
                            digestMatched = true;
                        }
                    }
                    /*Überprüfen Signaturalgorithmus*/
                    if (!signatureMatched) {
                        if ("anonymous".Equals(signature) && signature.Equals(signatureAlgorithm)) {
                            signatureMatched = true;
                        }
                        else if ("rsa".Equals(signature) && signature.Equals(signatureAlgorithm)) {
                            signatureMatched = true;
                        }
                        else if ("dsa".Equals(signature) && signature.Equals(signatureAlgorithm)) {
                            signatureMatched = true;
                        }
                        else if ("ecdsa".Equals(signature) && signature.Equals(signatureAlgorithm)) {
                            signatureMatched = true;
                        }
                        else if ("all".Equals(signature)) {
                            signatureMatched = true;
                        }
                    }
                    // The loop stops at the first entry that matches both parts. Otherwise the
                    // flags reflect only the last two-part entry, so a half match in an earlier
                    // entry counts for nothing.
                    if (digestMatched & signatureMatched) {
                        break;
                    }
                }
            }
            return digestMatched & signatureMatched;
        }
        /// <summary>
        /// Only bit 1 (expired) and bit 32 (untrusted root) produce text, and other bits are
        /// ignored. Example: 33 gives both sentences joined by CRLF, while 0 or 2 gives "".
        /// </summary>
        public static System.String BuildChainStatusMessage(int status) {
            System.String message = "";
            if ((status & 1) == 1) {
                message += "The certificate or one of the certificates in the certificate chain has expired.";
            }
            if ((status & 32) == 32) {
                if (message.Length > 0) {
                    message += "\r\n";
                }
                message += "The certificate or certificate chain is based on an untrusted root.";
            }
            return message;
        }
        /// <summary>
        /// Reorders the bags to match ChainCertificatesInOrder. Their certificates are copied out
        /// and sorted, then each bag is written at the position its certificate reached, so the
        /// number of bags stays the same.
        /// </summary>
        public static void OrderCertificateChain(ObjectList bags) {
            ObjectList originalBags = new ObjectList();
            ObjectList certificates = new ObjectList();
            for (int index = 0; index < bags.GetCount(); index++) {
                certificates.Add((System.Object)((CertificateBag)bags.Get(index)).Certificate);
                originalBags.Add(bags.Get(index));
            }
            ChainCertificatesInOrder(certificates);
            for (int bagIndex = 0; bagIndex < bags.GetCount(); bagIndex++) {
                int position = certificates.IndexOf((System.Object)((CertificateBag)originalBags.Get(bagIndex)).Certificate);
                // originalBags keeps the order from before the sort, so no bag is lost when its
                // slot is overwritten.
                bags.Set(originalBags.Get(bagIndex), position);
            }
        }
        /// <summary>
        /// Builds the order from the list's first certificate. It first walks up through issuers,
        /// putting each one in front, then walks down through the certificates they issued,
        /// appending each. Certificates linked to neither end follow in their old order, and lists
        /// of 0 or 1 stay as they are. Example: [B, C, A], where A issued B and B issued C, becomes
        /// [A, B] on the way up and [A, B, C] on the way down.
        /// </summary>
        public static void ChainCertificatesInOrder(ObjectList certificates) {
            if (certificates.GetCount() <= 1) {
                return;
            }
            ObjectList ordered = new ObjectList();
            CertificateChoice current = (CertificateChoice)certificates.Get(0);
            certificates.RemoveIndex(0);
            ordered.Add(current);
            while (true) {
                // A self-signed root ends the walk up, because it was already taken out of the
                // candidates when it was found as an issuer.
                CertificateChoice issuer = FindLinkedCertificate(current, certificates, true);
                if (issuer == null) {
                    break;
                }
                current = issuer;
                ordered.InsertAt(current, 0);
                certificates.Remove(issuer);
            }
            // The walk down starts from the last entry, which is still the list's original first
            // certificate because issuers were only inserted at the front.
            current = (CertificateChoice)ordered.Get(ordered.GetCount() - 1);
            while (true) {
                CertificateChoice subject = FindLinkedCertificate(current, certificates, false);
                if (subject == null) {
                    break;
                }
                current = subject;
                ordered.Add(current);
                certificates.Remove(subject);
            }
            // Certificates left over, such as a second branch under the same issuer, keep their
            // relative order at the end.
            for (int restIndex = 0; restIndex < certificates.GetCount(); restIndex++) {
                ordered.Add(certificates.Get(restIndex));
            }
            certificates.Clear();
            for (int orderedIndex = 0; orderedIndex < ordered.GetCount(); orderedIndex++) {
                certificates.Add(ordered.Get(orderedIndex));
            }
        }

        /// <summary>
        /// Names are compared as strings built by ToDistinguishedName. With findIssuer true it
        /// returns the first candidate whose subject equals the certificate's issuer; with false,
        /// the first whose issuer equals the certificate's subject. The match is removed from
        /// candidates before it is returned, and null means no match.
        /// </summary>
        private static CertificateChoice FindLinkedCertificate(CertificateChoice certificate, ObjectList candidates, bool findIssuer) {
            System.String subjectName = ToDistinguishedName(certificate.Certificate.TbsCertificate.Subject.Rdns);
            System.String issuerName = ToDistinguishedName(certificate.Certificate.TbsCertificate.Issuer.Rdns);
            if (findIssuer) {
                for (int index = 0; index < candidates.GetCount(); index++) {
                    CertificateChoice candidate = (CertificateChoice)candidates.Get(index);
                    System.String candidateSubject = ToDistinguishedName(candidate.Certificate.TbsCertificate.Subject.Rdns);
                    if (issuerName.Equals(candidateSubject)) {
                        candidates.RemoveIndex(index);
                        return candidate;
                    }
                }
            }
            else {
                for (int index = 0; index < candidates.GetCount(); index++) {
                    CertificateChoice candidate = (CertificateChoice)candidates.Get(index);
                    System.String candidateIssuer = ToDistinguishedName(candidate.Certificate.TbsCertificate.Issuer.Rdns);
                    if (subjectName.Equals(candidateIssuer)) {
                        candidates.RemoveIndex(index);
                        return candidate;
                    }
                }
            }
            return null;
        }
    }
}
