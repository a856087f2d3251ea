namespace Ixvazo {
    /// <summary>
    /// Identitätszertifikat-Speicher
    /// </summary>
    internal sealed class CertificateStore2 {
        /// <summary>
        /// Each entry is one store or one single identity; selectedIndex points into this list.
        /// </summary>
        private ObjectList entries = new ObjectList();
        private System.String subjectFilter = "";
        private byte[] loadedData = SecurityProvider.EmptyBytes;
        private System.String encodedText = "";
        private TextBuffer descriptionBuffer = new TextBuffer();
        /// <summary>
        /// -1 means no explicit selection, and the first entry is used instead.
        /// </summary>
        private int selectedIndex = -1;
        private int detectedFormat = -1;
        /// <summary>
        /// An out of range selectedIndex falls back to entry 0, and null is returned only for an
        /// empty store.
        /// </summary>
        private StoreEntry2 GetSelectedEntry() {
            if (selectedIndex >= 0 && selectedIndex < entries.GetCount()) {
                return (StoreEntry2)entries.Get(selectedIndex);
            }
            return entries.GetCount() > 0 ? (StoreEntry2)entries.Get(0) : null;
        }

        /// <summary>
        /// nach dem aktuell ausgewählten Zertifikat abfragen
        /// </summary>
        public CertificateWrapper GetCertificate() {
            // Entry kinds are checked in a fixed order, and the first non-null one supplies the
            // certificate; a plain key entry with nothing else gives null.
            StoreEntry2 entry = GetSelectedEntry();
            if (entry == null) {
                return null;
            }
            if (entry.Pkcs12Entry != null) {
                return entry.Pkcs12Entry.PrimaryCertificate;
            }
            if (entry.CertificateChainEntry != null) {
                return entry.CertificateChainEntry.Certificate;
            }
            if (entry.SecretKeyEntry != null) {
                return entry.SecretKeyEntry.Certificate;
            }
            if (entry.BcfksEntry != null) {
                return entry.BcfksEntry.FirstCertificate;
            }
            return entry.CertificateEntry;
        }

        /// <summary>
        /// Das zu verwendende Zertifikat gemäß dem angegebenen Betreff auswählen
        /// </summary>
        /// <param name="subject">Betreff</param>
        public void SelectBySubject(System.String subject) {

            // The selection is cleared before any checks, so a call with "*", an empty subject or
            // an empty store resets to the first entry.
            selectedIndex = -1;
            subjectFilter = subject;
            if (subject == null || subject.Length == 0 || subject.Equals("*") || entries.GetCount() == 0) {
                return;
            }
            // A single entry is treated as a store holding several certificates, and the match is
            // made inside it; with several entries, whole entries are matched instead.
            if (entries.GetCount() == 1) {
                /* Mit nur einem Eintrag wird das Zertifikat innerhalb dieses Speichers ausgewählt */

                if (((StoreEntry2)entries.Get(0)).Pkcs12Entry != null) {
                    /* PKCS12-Speicher: Zertifikate und private Schlüssel */
                    Pkcs12Reader pkcs12 = ((StoreEntry2)entries.Get(0)).Pkcs12Entry;
                    System.Int32 pkcs12Index = CertificateEncoding.FindMatchingCertIndex(pkcs12.Certificates, subject);
                    if (pkcs12Index >= 0) {
                        pkcs12.PrimaryCertificate = new CertificateWrapper((CertificateChoice)pkcs12.Certificates.Get(pkcs12Index));
                        // The private key is reloaded only when the matched certificate has a
                        // local key id; otherwise PrivateKey keeps whatever key was loaded before.
                        if (!StringHelper.IsEmpty((System.String)pkcs12.CertificateLocalKeyIds.Get(pkcs12Index))) {
                            CertificateEncoding.LoadPemKey(pkcs12.PrivateKey, pkcs12.GetAttributeValue((System.String)pkcs12.CertificateLocalKeyIds.Get(pkcs12Index)));
                        }
                    }
                    else {
                        throw new PgpException(271, "No certificate in the store matches the given subject.");
                    }
                }
                if (((StoreEntry2)entries.Get(0)).CertificateChainEntry != null) {
                    /* PKCS7-Speicher: Zertifikatskette */
                    Pkcs7Container pkcs7 = ((StoreEntry2)entries.Get(0)).CertificateChainEntry;
                    System.Int32 pkcs7Index = CertificateEncoding.FindMatchingCertIndex(pkcs7.Entries, subject);
                    if (pkcs7Index >= 0) {
                        pkcs7.Certificate = new CertificateWrapper((CertificateChoice)pkcs7.Entries.Get(pkcs7Index));
                    }
                    else {
                        throw new PgpException(271, "No certificate in the store matches the given subject.");
                    }
                }
                // Unlike PKCS12 and PKCS7, a BCFKS store without a match does not throw and keeps
                // its previous certificate.
                if (((StoreEntry2)entries.Get(0)).BcfksEntry != null) {
                    /* BCFKS-Speicher: Zertifikate und private Schlüssel */
                    BcfksKeyStoreReader bcfks = ((StoreEntry2)entries.Get(0)).BcfksEntry;
                    System.Int32 bcfksIndex = CertificateEncoding.FindMatchingCertIndex(bcfks.Certificates, subject);
                    if (bcfksIndex >= 0) {
                        bcfks.FirstCertificate = new CertificateWrapper((CertificateChoice)bcfks.Certificates.Get(bcfksIndex));
                        // A BCFKS entry holding a chain adds several certificates but only one
                        // key, so the key is found by the certificate's key index. A certificate
                        // without a key keeps whatever key was loaded before.
                        System.Int32 keyIndex = (System.Int32)bcfks.CertificateKeyIndexes.Get(bcfksIndex);
                        if (keyIndex >= 0) {
                            CertificateEncoding.LoadPemKey(bcfks.PrimaryKey, (System.String)bcfks.PrivateKeys.Get(keyIndex));
                        }
                    }
                }
            }
            else {
                /* Bei mehreren Einträgen enthält jeder Eintrag genau ein Element; 
                   der passende Eintrag wird ausgewählt */
                ObjectList candidates = new ObjectList();
                // Exactly one candidate is added per entry, so the candidate index equals the
                // entry index and can be stored directly in selectedIndex.
                for (int index = 0; index < entries.GetCount(); index++) {
                    StoreEntry2 entry = (StoreEntry2)entries.Get(index);
                    if (entry.Pkcs12Entry != null) {
                        candidates.Add(entry.Pkcs12Entry.PrimaryCertificate.Structure);
                    }
                    if (entry.CertificateChainEntry != null) {
                        candidates.Add(entry.CertificateChainEntry.Certificate.Structure);
                    }
                    if (entry.CertificateEntry != null) {
                        candidates.Add(entry.CertificateEntry.Structure);
                    }
                    if (entry.Key != null) {
                        // A plain key entry has no certificate, so a null placeholder keeps the
                        // indexes aligned.
                        candidates.Add(null);
                    }
                    if (entry.SecretKeyEntry != null) {
                        candidates.Add(entry.SecretKeyEntry.Certificate?.Structure);
                    }
                    if (entry.BcfksEntry != null) {
                        candidates.Add(entry.BcfksEntry.FirstCertificate?.Structure);
                    }
                }
                // FindMatchingCertIndex must skip null candidates, or a plain key entry could be
                // selected.
                selectedIndex = CertificateEncoding.FindMatchingCertIndex(candidates, subject);
                if (selectedIndex < 0) {
                    throw new PgpException(271, "No certificate in the store matches the given subject.");
                }
            }
        }

        /// <summary>
        /// Binärwert des PKCS12-Speichers
        /// </summary>
        public byte[] GetKeyBytes() {
            // Throws if the store is empty, because GetSelectedEntry then returns null.
            if (GetSelectedEntry().Pkcs12Entry != null) {
                return GetSelectedEntry().Pkcs12Entry.RawData;
            }
            return SecurityProvider.EmptyBytes;
        }
        public byte[] GetCertificateBytes() {
            /* Gibt die Daten des ausgewählten Zertifikats zurück */
            if (GetCertificate() != null) {
                return GetCertificate().ToBytes();
            }
            return SecurityProvider.EmptyBytes;
        }

        /// <summary>
        /// gibt die geladenen Binärdaten zurück
        /// </summary>
        public byte[] GetData() {
            return loadedData;
        }

        /// <summary>
        /// gibt die Textkodierung der geladenen Daten zurück.
        /// </summary>
        public System.String GetEncodedText() {
            return this.encodedText;
        }
        /// <summary>
        /// Gibt den erkannten Typ der geladenen Daten zurück
        /// </summary>
        public System.Int32 GetDetectedFormat() {
            return detectedFormat;
        }

        /// <summary>
        /// Bestimmen Sie, ob der Speicher leer ist
        /// </summary>
        public bool IsEmpty() {
            return entries.GetCount() == 0;
        }
        /// <summary>
        /// Ob der ausgewählte Eintrag ein PKCS12-Speicher ist
        /// </summary>
        public bool HasPkcs12Entry() {
            // Every Has... check first tests for an empty store, so all return false when nothing
            // has been loaded.
            return GetSelectedEntry() != null && GetSelectedEntry().Pkcs12Entry != null;
        }
        /// <summary>
        /// Ob der ausgewählte Eintrag ein PKCS7-Speicher ist
        /// </summary>
        public bool HasCertificateChainEntry() {
            return GetSelectedEntry() != null && GetSelectedEntry().CertificateChainEntry != null;
        }
        /// <summary>
        /// Ob der ausgewählte Eintrag ein einzelnes Zertifikat ist
        /// </summary>
        public bool HasTrustedEntry() {
            return GetSelectedEntry() != null && GetSelectedEntry().CertificateEntry != null;
        }
        /// <summary>
        /// Ob der ausgewählte Eintrag ein einzelner Schlüssel ist
        /// </summary>
        public bool HasPlainKeyEntry() {
            return GetSelectedEntry() != null && GetSelectedEntry().Key != null;
        }
        /// <summary>
        /// Ob der ausgewählte Eintrag ein PKCS11-Speicher ist
        /// </summary>
        public bool HasSecretEntry() {
            return GetSelectedEntry() != null && GetSelectedEntry().SecretKeyEntry != null;
        }
        /// <summary>
        /// Ob der ausgewählte Eintrag ein BCFKS-Speicher ist
        /// </summary>
        public bool HasBcfksEntry() {
            return GetSelectedEntry() != null && GetSelectedEntry().BcfksEntry != null;
        }
        /// <summary>
        /// Bestimmen Sie, ob der Schlüsseltyp des X.509-Zertifikats ein RSA-Typ ist
        /// </summary>
        public bool HasRsaKey() {
            // The key type checks all use GetActiveKey, so they reflect the selected entry, not
            // every entry in the store.
            return GetActiveKey() != null && GetActiveKey().IsRsa();
        }
        /// <summary>
        /// Bestimmen Sie, ob der Schlüsseltyp des X.509-Zertifikats ein DSA-Typ ist
        /// </summary>
        public bool HasDsaKey() {
            return GetActiveKey() != null && GetActiveKey().IsDsa();
        }
        /// <summary>
        /// Bestimmen Sie, ob der Schlüsseltyp des X.509-Zertifikats ein ECDSA-Typ ist
        /// </summary>
        public bool HasEcdsaKey() {
            return GetActiveKey() != null && GetActiveKey().IsEc();
        }
        /// <summary>
        /// Bestimmen Sie, ob der Schlüsseltyp des X.509-Zertifikats ein EdDSA-Typ ist
        /// </summary>
        public bool HasEdDsaKey() {
            return GetActiveKey() != null && GetActiveKey().IsEd();
        }
        /// <summary>
        /// Bestimmen Sie, ob ein vollständiger Schlüssel vorhanden ist
        /// </summary>
        public bool HasSecretKey() {
            return GetActiveKey() != null && GetActiveKey().IsComplete();
        }
        /// <summary>
        /// Gibt den öffentlichen RSA-Schlüssel des X.509-Zertifikats zurück
        /// </summary>
        public System.Security.Cryptography.RSAParameters ExportRsaParameters() {
            // Each export checks the key type first and throws code 288 rather than returning
            // empty parameters for the wrong key type.
            if (!HasRsaKey()) {
                throw new PgpException(288, "Cannot export RSA key.");
            }
            return GetActiveKey().ExportRsaPublic();
        }
        /// <summary>
        /// Gibt den geheimen RSA-Schlüssel des X.509-Zertifikats zurück
        /// </summary>
        public System.Security.Cryptography.RSAParameters ExportRsaPrivateParameters() {
            if (!HasRsaKey()) {
                throw new PgpException(288, "Cannot export RSA key.");
            }
            return GetActiveKey().ExportRsaPrivate();
        }
        /// <summary>
        /// gibt den öffentlichen DSA-Schlüssel des X.509-Zertifikats zurück
        /// </summary>
        public System.Security.Cryptography.DSAParameters ExportDsaParameters() {
            if (!HasDsaKey()) {
                throw new PgpException(288, "Cannot export DSA key.");
            }
            return GetActiveKey().ExportDsaPublic();
        }
        /// <summary>
        /// gibt den geheimen DSA-Schlüssel des X.509-Zertifikats zurück
        /// </summary>
        public System.Security.Cryptography.DSAParameters ExportDsaPrivateParameters() {
            if (!HasDsaKey()) {
                throw new PgpException(288, "Cannot export DSA key.");
            }
            return GetActiveKey().ExportDsaPrivate();
        }
        /// <summary>
        /// gibt den öffentlichen ECDSA-Schlüssel des X.509-Zertifikats zurück
        /// </summary>
        public CertificateKey ExportEcdsaKey() {
            if (!HasEcdsaKey()) {
                throw new PgpException(288, "Cannot export ECDSA key.");
            }
            return GetActiveKey().ExportEcPublic();
        }
        /// <summary>
        /// gibt den geheimen ECDSA-Schlüssel des X.509-Zertifikats zurück
        /// </summary>
        public CertificateKey ExportEcdsaPrivateKey() {
            if (!HasEcdsaKey()) {
                throw new PgpException(288, "Cannot export ECDSA key.");
            }
            return GetActiveKey().ExportEcPrivate();
        }
        /// <summary>
        /// gibt den öffentlichen EdDSA-Schlüssel des X.509-Zertifikats zurück
        /// </summary>
        public CertificateKey ExportEdDsaKey() {
            if (!HasEdDsaKey()) {
                throw new PgpException(288, "Cannot export EdDSA key.");
            }
            return GetActiveKey().ExportEdPublic();
        }
        /// <summary>
        /// gibt den geheimen EdDSA-Schlüssel des X.509-Zertifikats zurück
        /// </summary>
        /// <returns>Geheimer Schlüssel</returns>
        public CertificateKey ExportEdDsaPrivateKey() {
            if (!HasEdDsaKey()) {
                throw new PgpException(288, "Cannot export EdDSA key.");
            }
            return GetActiveKey().ExportEdPrivate();
        }
        /// <summary>
        /// Holt den Schlüssel des ausgewählten Eintrags
        /// </summary>
        public KeyContainer GetActiveKey() {
            // The precedence matters: a plain key entry is returned before any certificate-derived
            // key of the same entry.
            if (HasPlainKeyEntry()) {
                return GetSelectedEntry().Key;
            }
            if (HasPkcs12Entry()) {
                return GetSelectedEntry().Pkcs12Entry.PrivateKey;
            }
            if (HasCertificateChainEntry()) {
                return GetSelectedEntry().CertificateChainEntry.Certificate.KeyStore;
            }
            if (HasTrustedEntry()) {
                return GetSelectedEntry().CertificateEntry.KeyStore;
            }
            if (HasSecretEntry()) {
                return GetSelectedEntry().SecretKeyEntry.Store;
            }
            if (HasBcfksEntry()) {
                return GetSelectedEntry().BcfksEntry.PrimaryKey;
            }
            return null;
        }

        /// <summary>
        /// alles zurücksetzen
        /// </summary>
        public void Reset() {

            // detectedFormat is not cleared here, so it still reports the last loaded format.
            entries.Clear();
            subjectFilter = "";
            loadedData = SecurityProvider.EmptyBytes;
            encodedText = "";
            descriptionBuffer.Clear();
            selectedIndex = -1;
        }
        public void LoadFromString(System.String text) {
            Load(StringHelper.ToByteArray(text));
        }

        /// <summary>
        /// Lädt die Identität aus Binärdaten
        /// </summary>
        /// <param name="data"></param>
        public void Load(byte[] data) {
            LoadWithPassword(data, "");
        }

        public void LoadWithPassword(byte[] data, System.String password) {
            System.Int32[] format = new System.Int32[1];
            bool[] isText = new bool[1];
            // ImportKeyMaterial fills entries through AddEntry and reports the format and whether
            // the input was text, through one-element arrays used as out values.
            CertificateEncoding.ImportKeyMaterial(this, data, password, descriptionBuffer, isText, format);
            detectedFormat = format[0];
            if (isText[0]) {
                // For text input the original text is kept, and loadedData holds the bytes decoded
                // from it rather than the raw input.
                encodedText = StringHelper.DecodeUtf8(data);
                loadedData = CertificateEncoding.ReadFileBytes2(encodedText);
            }
            else {
                loadedData = data;
            }
        }
        /// <summary>
        /// Hinzufügen eines Zertifikatspeichers oder einer einzelnen Identität
        /// </summary>
        /// <param name="entry"></param>
        public void AddEntry(StoreEntry2 entry) {
            entries.Add(entry);
        }

        /// <summary>
        /// Fügt einen einzelnen Schlüssel hinzu.
        /// </summary>
        /// <param name="key"></param>
        public void AddKeyEntry(KeyContainer key) {
            StoreEntry2 entry = new StoreEntry2();
            entry.Key = key;
            entries.Add(entry);
        }

        /// <summary>
        /// Entfernen Sie den Schlüssel anhand seines Namens.
        /// </summary>
        /// <param name="alias"></param>
        public void RemoveByAlias(System.String alias) {
            // Only plain key entries have an alias; only the first entry with that name is
            // removed.
            for (System.Int32 index = 0; index < entries.GetCount(); index++) {
                StoreEntry2 entry = (StoreEntry2)entries.Get(index);
                if (entry.Key != null && entry.Key.GetKeyName().Equals(alias)) {
                    entries.RemoveIndex(index);
                    return;
                }
            }
        }
        /// <summary>
        /// Den Schlüssel anhand seines Namens abrufen.
        /// </summary>
        /// <param name="alias"></param>
        /// <returns></returns>
        public KeyContainer GetKeyByAlias(System.String alias) {
            for (System.Int32 index = 0; index < entries.GetCount(); index++) {
                StoreEntry2 entry = (StoreEntry2)entries.Get(index);
                if (entry.Key != null && entry.Key.GetKeyName().Equals(alias)) {
                    return entry.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Holen Sie sich alle Zertifikate des Zertifikatspeichers.
        /// </summary>
        public ObjectList GetAllCertificates() {
            ObjectList certificates = new ObjectList();
            for (System.Int32 index  = 0; index < entries.GetCount(); index++) {
                StoreEntry2 entry = (StoreEntry2)entries.Get(index);
                // The else-if chain takes one kind per entry; a PKCS11 entry without a certificate
                // contributes nothing.
                if (entry.Pkcs12Entry != null) {
                    /*PKCS12*/
                    for (System.Int32 pkcs12Index  = 0; pkcs12Index < entry.Pkcs12Entry.Certificates.GetCount(); pkcs12Index++) {
                        certificates.Add(new CertificateWrapper((CertificateChoice)entry.Pkcs12Entry.Certificates.Get(pkcs12Index)));
                    }
                }
                else if (entry.CertificateChainEntry != null) {
                    /*PKCS7*/
                    for (System.Int32 pkcs7Index  = 0; pkcs7Index < entry.CertificateChainEntry.Entries.GetCount(); pkcs7Index++) {
                        certificates.Add(new CertificateWrapper((CertificateChoice)entry.CertificateChainEntry.Entries.Get(pkcs7Index)));
                    }
                }
                else if (entry.CertificateEntry != null) {
                    /*Einzelnes Zertifikat*/
                    certificates.Add(entry.CertificateEntry);
                }
                else if (entry.SecretKeyEntry != null && entry.SecretKeyEntry.Certificate != null) {
                    /*PKCS11*/
                    certificates.Add(entry.SecretKeyEntry.Certificate);
                }
                else if (entry.BcfksEntry != null) {
                    /*BCFKS*/
                    for (System.Int32 bcfksIndex  = 0; bcfksIndex < entry.BcfksEntry.Certificates.GetCount(); bcfksIndex++) {
                        certificates.Add(new CertificateWrapper((CertificateChoice)entry.BcfksEntry.Certificates.Get(bcfksIndex)));
                    }
                }
            }
            return certificates;
        }

        /// <summary>
        /// Gibt die Beschreibung der geladenen Daten zurück
        /// </summary>
        public System.String GetDescription() {
            return descriptionBuffer.GetText();
        }
        /// <summary>
        /// A PKCS12 store with no certificate key match may still have private keys; this loads the
        /// first one so a key is available.
        /// </summary>
        public void FinalizeEntry() {
            if (HasPkcs12Entry()) {
                GetSelectedEntry().Pkcs12Entry.EnsureKey();
            }
        }
    }
}
