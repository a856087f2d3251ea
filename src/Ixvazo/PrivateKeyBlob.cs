namespace Ixvazo {
    /// <summary>
    /// A certificate revocation list (RFC 5280 CertificateList): the signed TBSCertList, its
    /// signature algorithm and signature, the issuer name and the revoked entries.
    /// </summary>
    internal sealed class PrivateKeyBlob {
        /// <summary>Issuer name, as NormalizeDistinguishedName gives it.</summary>
        public string Subject = "";

        /// <summary>BIT STRING content of the signature, unused-bits octet first.</summary>
        public byte[] Signature = SecurityProvider.EmptyBytes;

        /// <summary>Whole DER encoding of the TBSCertList, the data the signature covers.</summary>
        public byte[] PublicData = SecurityProvider.EmptyBytes;

        /// <summary>Object identifier of the signature algorithm.</summary>
        public string AlgorithmId = "";

        /// <summary>Serial numbers (INTEGER content octets) of the revoked certificates.</summary>
        public ObjectList Chain = new ObjectList();

        /// <summary>Revocation dates, at the same index as the serial numbers in Chain.</summary>
        public ObjectList Names = new ObjectList();

        public void Parse(byte[] data) {
            BerCodec root = new BerCodec(data);
            root.ParseChildren();
            BerCodec tbs = root.GetChild(0);
            PublicData = tbs.GetData();
            AlgorithmIdentifier2 algorithm = new AlgorithmIdentifier2();
            algorithm.DecodeComplete(root.GetChild(1).GetData());
            AlgorithmId = algorithm.Oid.objectId;
            Asn1BitString signature = new Asn1BitString();
            signature.DecodeComplete(root.GetChild(2).GetData());
            Signature = signature.content;

            // TBSCertList: version (optional INTEGER), signature, issuer, thisUpdate, nextUpdate
            // (optional time), revokedCertificates (optional SEQUENCE), [0] crlExtensions.
            tbs.ParseChildren();
            int index = 0;
            if (tbs.GetChild(index).GetTagByte() == BerCodec.TagInteger) {
                index++;
            }
            index++;
            RdnSequence issuer = new RdnSequence();
            issuer.X(tbs.GetChild(index++).GetData());
            Subject = CertificateEncoding.NormalizeDistinguishedName(CertificateEncoding.ToDistinguishedName(issuer));
            index++;
            if (index < tbs.GetChildCount() && (tbs.GetChild(index).GetTagByte() == BerCodec.TagUtcTime || tbs.GetChild(index).GetTagByte() == BerCodec.TagGeneralizedTime)) {
                index++;
            }
            Chain = new ObjectList();
            Names = new ObjectList();
            if (index < tbs.GetChildCount() && tbs.GetChild(index).GetTagByte() == (BerCodec.TagSequence | BerCodec.ConstructedFlag)) {
                BerCodec revoked = tbs.GetChild(index);
                revoked.ParseChildren();
                for (int i = 0; i < revoked.GetChildCount(); i++) {
                    BerCodec entry = revoked.GetChild(i);
                    entry.ParseChildren();
                    Chain.Add(entry.GetChild(0).ReadRawValue());
                    Asn1Time date = new Asn1Time();
                    date.DecodeComplete(entry.GetChild(1).GetData());
                    Names.Add(SyndicationDate.FormatDate(CertificateEncoding.ParseTimeValue(date.expectedTag, date.time), "dd-MMM-yyyy HH:mm:ss"));
                }
            }
        }
    }
}
