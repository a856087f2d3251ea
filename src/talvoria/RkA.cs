/*
 * Drives XML encryption and decryption by handing shared state to helper passes. J runs
 * EncryptElements (an RkD pass over the buffered text) and then InsertEncryptedKeys (an Rkl pass).
 * U runs DecryptElements (RkN) and then RestoreDecryptedXml (Rke). The passes communicate through
 * this object's fields: RkD reads the cipher, key name, key XPath and OAEP flag back through the
 * owner accessors and adds EncryptedKey texts and target paths to the lists that Rkl then reads,
 * while RkN fills the EncryptedData and EncryptedKey lists that DecryptElements turns into Rkf
 * items for Rke. NS restores defaults between runs, and the four event overrides pass progress and
 * messages on to a parent that implements RVD.
 */
namespace talvoria
{
    /// <summary>
    /// Encrypts and decrypts XML documents.
    /// </summary> 
    internal sealed class RkA : Rkw, RVD, RVk
    {
        /// <summary>
        /// Filled by RkN.o in DecryptElements; if this list is empty after that call, decryption
        /// stops with error 609.
        /// </summary>
        private RBP encryptedDataList = new RBP();
        /// <summary>
        /// Filled alongside encryptedDataList; this list may stay empty, and then the key loop in
        /// DecryptElements does nothing.
        /// </summary>
        private RBP encryptedKeyList = new RBP();
        /// <summary>
        /// Key bytes set through a(byte[]) and read through D(). RkD uses them when w() on this
        /// holder is positive; otherwise it generates a fresh key for each element, but only if
        /// recipientCert is set.
        /// </summary>
        private RBf symmetricKey = new RBf();
        private RBx keyName = new RBx();
        /// <summary>
        /// When set, RkD queues each EncryptedKey for insertion at this path instead of embedding
        /// it in the EncryptedData.
        /// </summary>
        private RBx encryptedKeyXPath = new RBx();
        /// <summary>
        /// Paired by index with encryptedKeys: entry i is the path where Rkl inserts key text i.
        /// RkD calls e() on both lists before adding to them.
        /// </summary>
        private RBP encryptedKeyXPaths = new RBP();
        private RBP encryptedKeys = new RBP();
        /// <summary>
        /// Working text for one encryption run. Its text goes to RkD and Rkl, and the finally block
        /// in J hands it to mq and then calls w() on it.
        /// </summary>
        private RBx xmlBuffer = new RBx();
        private RBx encryptionMethod = new RBx();
        private RBx rsaHashAlgorithm = new RBx();
        private RBx mgf1HashAlgorithm = new RBx();
        private RBx oaepParams = new RBx();
        /// <summary>
        /// Returned by v(). The encryption pass takes its targets from encryptElements instead.
        /// </summary>
        private RCi xmlElements = new RCi();
        private RCi encryptElements = new RCi();
        /// <summary>
        /// One Rkf per EncryptedData entry, built in DecryptElements and handed to Rke together
        /// with encryptedKeyItems.
        /// </summary>
        private RCi encryptedDataItems = new RCi();
        private RCi encryptedKeyItems = new RCi();
        /// <summary>
        /// Read by RkD through EV(). It turns on OAEP in the RSA encryptor and selects cj rather
        /// than cS as the EncryptedKey method. NS resets it to false.
        /// </summary>
        private bool useOaep;
        /// <summary>
        /// Passed to Rke for decryption; NS resets it to null.
        /// </summary>
        private iTs decryptionCert = null;
        /// <summary>
        /// When set, RkD RSA-encrypts the symmetric key with it and writes an EncryptedKey. When
        /// null, a non-empty symmetricKey is required.
        /// </summary>
        private iTs recipientCert = null;
        /// <summary>
        /// Parent that receives forwarded events. It stays null when the parent does not implement
        /// RVD, and those events are then dropped.
        /// </summary>
        private RVD listener = null;

        public RkA(object parent, object locker) : base(parent, locker)
        {
            // Only a parent implementing RVD becomes the listener; any other parent is still
            // passed to the base constructor.
            if (parent is RVD)
            {
                this.listener = (RVD)parent;
            }

            // An RBi thrown while NS sets the defaults is swallowed, so construction still
            // completes.
            try
            {
                NS();
            }
            catch (RBi)
            {
            }
        }


        /// <summary>
        /// FG, QW, ur and rQ relay their arguments unchanged to the listener and do nothing when
        /// there is none.
        /// </summary>
        public override void FG(int size, string text)
        {
            if (this.listener != null)
            {
                this.listener.FG(size, text);
            }
        }

        public override void QW(string currentXPath, int index, string text)
        {
            if (this.listener != null)
            {
                listener.QW(currentXPath, index, text);
            }
        }

        public override void ur(string text)
        {
            if (this.listener != null)
            {
                listener.ur(text);
            }
        }
        
        public override void rQ(long progress, int loadFileSize, int totalInPercent, bool[] usePercent)
        {
            if (this.listener != null)
            {
                this.listener.rQ(progress, loadFileSize, totalInPercent, usePercent);
            }
        }

        public iTs h()
        {
            return this.recipientCert;
        }

        public void B(iTs value)
        {
            this.recipientCert = value;
        }

        public iTs e()
        {
            return this.decryptionCert;
        }

        public void J(iTs value)
        {
            this.decryptionCert = value;
        }

        public RCi v()
        {
            return this.xmlElements;
        }

        /// <summary>
        /// Reads and writes go through the h() and o() methods of symmetricKey, so RkD sees a key
        /// set here on the next encryption.
        /// </summary>
        public byte[] D()
        {
            return this.symmetricKey.h();
        }

        public RCi a()
        {
            return this.encryptElements;
        }

        public void a(byte[] value)
        {
            this.symmetricKey.o(value);
        }

        /// <summary>
        /// RkD reads this cipher back through EG() to pick the generated key size and to write the
        /// algorithm; NS resets it to cW.
        /// </summary>
        public override string EG()
        {
            return this.encryptionMethod.f();
        }

        public override void um(string value)
        {
            this.encryptionMethod.q(value);
        }

        public override void uG(bool value)
        {
            useOaep = value;
        }

        public override bool EV()
        {
            return useOaep;
        }

        public override void uV(string value)
        {
            this.keyName.q(value);
        }

        /// <summary>
        /// Key name.
        /// </summary>
        public override string Eu()
        {
            return this.keyName.f();
        }

        public override void uu(string value)
        {
            this.encryptedKeyXPath.q(value);
        }

        public override string Ex()
        {
            return this.encryptedKeyXPath.f();
        }

        /// <summary>
        /// RSA hash algorithm used when encrypting the key.
        /// </summary>
        public void q(string value)
        {
            this.rsaHashAlgorithm.q(value);
        }

        /// <summary>
        /// RSA hash algorithm used when encrypting the key.
        /// </summary>
        public string M()
        {
            return this.rsaHashAlgorithm.f();
        }

        /// <summary>
        /// MGF1 hash algorithm used when encrypting the key.
        /// </summary>
        public string T()
        {
            return this.mgf1HashAlgorithm.f();
        }

        /// <summary>
        /// MGF1 hash algorithm used when encrypting the key.
        /// </summary>
        public void n(string value)
        {
            this.mgf1HashAlgorithm.q(value);
        }

        /// <summary>
        /// OAEP parameters used when encrypting the key.
        /// </summary>
        public string n()
        {
            return this.oaepParams.f();
        }

        /// <summary>
        /// OAEP parameters used when encrypting the key.
        /// </summary>
        public void K(string value)
        {
            this.oaepParams.q(value);
        }

        /// <summary>
        /// Encrypt an XML document.
        /// </summary>
        public void J()
        {
            Y("Starting to encrypt XML.");
            this.s();
            try
            {
                // xmlBuffer goes to ms before either pass, and both passes then receive its text
                // through f().
                ms(this.xmlBuffer);
                
                p(0, 100, 0, 0);
                // Fixed order: EncryptElements must run first, because RkD produces the
                // EncryptedKey texts and paths that InsertEncryptedKeys passes to Rkl.
                EncryptElements();
                InsertEncryptedKeys();
                p(0, 100, 100, 0);
            }
            finally
            {
                // The finally block also runs on failure, so mq still receives whatever the buffer
                // holds, and w() is called on the buffer before the next run.
                Y("Finished encrypting XML.");
                mq(this.xmlBuffer.f());
                this.xmlBuffer.w();
            }
        }

        /// <summary>
        /// Decrypt an XML document.
        /// </summary>
        public void U()
        {
            Y("Starting to decrypt XML.");
            this.s();
            try
            {
                // A fresh buffer is passed to ms, and its text to f, only when C is set or base.t
                // holds.
                if (C != null || base.t)
                {
                    RBx buff = new RBx();
                    ms(buff);
            
                    f(buff.f());
                }

                p(0, 100, 0, 0);
                // DecryptElements builds encryptedDataItems and encryptedKeyItems, which
                // RestoreDecryptedXml then passes to Rke, so these two calls cannot be swapped.
                DecryptElements();
                RestoreDecryptedXml();
                p(0, 100, 100, 0);
            }
            finally
            {
                Y("Finished decrypting XML.");
                // mq receives K() even when a pass throws, and only then is f given an empty
                // string.
                mq(K());
                f("");
            }
        }

        public override void NS()
        {
            // Base defaults are set first. Each field is then recreated if it is null, so every
            // reset below has an object to act on.
            base.NS();
            if (this.encryptedKeyList == null)
            {
                this.encryptedKeyList = new RBP();
            }

            if (this.encryptedDataList == null)
            {
                this.encryptedDataList = new RBP();
            }

            if (this.xmlElements == null)
            {
                this.xmlElements = new RCi();
            }

            if (this.encryptElements == null)
            {
                this.encryptElements = new RCi();
            }

            if (this.encryptedDataItems == null)
            {
                this.encryptedDataItems = new RCi();
            }

            if (this.encryptedKeyItems == null)
            {
                this.encryptedKeyItems = new RCi();
            }

            if (this.symmetricKey == null)
            {
                this.symmetricKey = new RBf();
            }

            if (this.keyName == null)
            {
                this.keyName = new RBx();
            }

            if (this.encryptedKeyXPaths == null)
            {
                this.encryptedKeyXPaths = new RBP();
            }

            if (this.encryptedKeys == null)
            {
                this.encryptedKeys = new RBP();
            }

            if (this.encryptedKeyXPath == null)
            {
                this.encryptedKeyXPath = new RBx();
            }

            if (this.xmlBuffer == null)
            {
                this.xmlBuffer = new RBx();
            }

            if (this.encryptionMethod == null)
            {
                this.encryptionMethod = new RBx();
            }

            if (this.rsaHashAlgorithm == null)
            {
                this.rsaHashAlgorithm = new RBx();
            }

            if (this.mgf1HashAlgorithm == null)
            {
                this.mgf1HashAlgorithm = new RBx();
            }

            if (this.oaepParams == null)
            {
                this.oaepParams = new RBx();
            }
            // Only decryptionCert is cleared here; recipientCert keeps its value across resets.
            decryptionCert = null;
            useOaep = false;
            encryptionMethod.q(cW);
            encryptedKeyList.e();
            this.encryptedDataList.e();
            encryptedKeyXPaths.e();
            encryptedKeys.e();
            // Both OAEP hash names default to SHA1, the same value RkD falls back to when they are
            // empty. oaepParams starts blank, so RkD writes no OAEP parameters.
            rsaHashAlgorithm.q("SHA1");
            mgf1HashAlgorithm.q("SHA1");
            oaepParams.w();            
            xmlElements.Clear();
            encryptElements.Clear();
            encryptedDataItems.Clear();
            encryptedKeyItems.Clear();
            symmetricKey.a();
            keyName.w();
            encryptedKeyXPath.w();
            xmlBuffer.w();
            this.e(2);
        }

        private void DecryptElements()
        {
            RkN config = new RkN();
            mT(5);
            mp(20);
            // RkN shares the base q() and receives this object through Th. It is then given both
            // lists, and the data list must come back non-empty.
            config.q(base.q());

            config.Th(this); 

            config.o(encryptedDataList, encryptedKeyList);

            if (this.encryptedDataList.s() == 0)
            {
                throw new RBi(609, "Required element \"<EncryptedData>\" is missing.");
            }

            encryptedDataItems.Clear();
            encryptedKeyItems.Clear();

            // The mT/mp pairs advance through 5–20, 25–40 and 45–55 in this method, and
            // RestoreDecryptedXml continues with 60–95.
            mT(25);
            mp(40);

            for (int i = 0; i < encryptedDataList.s(); i++)
            {
                Rkf item = new Rkf();
                encryptedDataItems.Add(item);
                // The new item is fetched back by its last index and configured in place, so the
                // list holds the configured item.
                Rkf encryptedData = (Rkf)encryptedDataItems.s(encryptedDataItems.T() - 1);

                // Integer scaling spreads the range 0 to 15 across the entries. With 4 entries, i
                // = 1 gives 15*1/4 = 3 and 15*2/4 = 7. The count cannot be zero here because of
                // the 609 check.
                int progressStart = 15 * i / encryptedDataList.s();
                int progressEnd = 15 * (i + 1) / encryptedDataList.s();


                je(progressStart, 0);
                // false is passed for EncryptedData entries; the key loop below passes true.
                encryptedData.f(encryptedDataList.L(i), false);
                je(progressEnd, 0);
            }

            mT(45);
            mp(55);

            for (int i = 0; i < encryptedKeyList.s(); i++)
            {
                Rkf item = new Rkf();
                encryptedKeyItems.Add(item);
                Rkf encryptedKey = (Rkf)encryptedKeyItems.s(encryptedKeyItems.T() - 1);

                // Same scaling over 0 to 10. With an empty key list the loop never runs, so there
                // is no division by zero.
                int progressStart = 10 * i / this.encryptedKeyList.s();
                int progressEnd = 10 * (i + 1) / this.encryptedKeyList.s();


                je(progressStart, 0);
                encryptedKey.f(encryptedKeyList.L(i), true);
                je(progressEnd, 0);
            }
        }

        private void EncryptElements()
        {
            // Setup order matters: the buffer text and all three OAEP settings must reach RkD
            // before h starts the pass that uses them.
            RkD config = new RkD();
            uk(5);
            uP(70);
            config.q(base.q());

            config.Th(this);

           
            config.K(this.xmlBuffer.f());
                   

            config.Y(this.mgf1HashAlgorithm.f());
                   

            config.p(this.rsaHashAlgorithm.f());
                   
            config.w(this.oaepParams.f());
                     

            // encryptElements is the target list. The same encryptedKeys and encryptedKeyXPaths
            // objects are later handed to Rkl.
            config.h(this, this.encryptElements, this.symmetricKey, this.recipientCert, this.encryptedKeys, this.encryptedKeyXPaths);
        }

        private void InsertEncryptedKeys()
        {
            Rkl config = new Rkl();
            uk(75);
            uP(95);
            // uE(true) is set only for the last stage of each operation, here and in
            // RestoreDecryptedXml.
            uE(true);
            config.q(base.q());

            // Rkl receives the same buffer text that RkD was given.
            config.g(this.xmlBuffer.f());

            config.T(this, this.encryptedKeys, this.encryptedKeyXPaths);
        }

        private void RestoreDecryptedXml()
        {

            Rke config = new Rke();
            mT(60);
            mp(95);
            uE(true);

            config.q(base.q());

            config.Th(this);

            // decryptionCert and symmetricKey go to Rke together with the parsed items.
            config.I(this, encryptedDataItems, encryptedKeyItems, this.symmetricKey, this.decryptionCert);
        }



        /// <summary>
        /// Named-property access: T() on the property chooses between read and write, and every
        /// write falls through to return an empty string.
        /// </summary>
        protected internal override string QZ(RHB property)
		{
			if(property.w("KeyName"))
			{
				if(property.T())
				{
					//Get
					return this.Eu();
				}
				else
				{
					//set
					uV(property.w());
				}
            }else if (property.w("EncryptedKeyXPath"))
            {
                if (property.T())
                {
                    return this.encryptedKeyXPath.f();
                }
                else
                {
                    this.encryptedKeyXPath.q(property.w());
                }
            }
            else if (property.w("RSAHashAlgorithm") || property.w("OAEPRSAHashAlgorithm"))
            {
                if (property.T())
                {
                    // Getters in this method return "" rather than null.
                    return this.M() == null ? "" : this.M();
                }
                else
                {
                    this.q(property.e());
                }

            }
            else if (property.w("MGF1HashAlgorithm") || property.w("OAEPMGF1HashAlgorithm"))
            {
                if (property.T())
                {
                    return this.T() == null ? "" : this.T();
                }
                else
                {
                    this.n(property.e());
                }
            }
            else if (property.w("OAEPParams"))
            {
                if (property.T())
                {
                    return this.n() == null ? "" : this.n();

                }
                else
                {
                    this.K(property.e());
                }
            }
            else
            {
                // Any other property name is handled by the base class.
                return base.QZ(property);
            }

			return "";
		}
    }
}
