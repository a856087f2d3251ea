/*
 * Runs one streaming pass over the XML text and replaces each target element, or only its content,
 * with an EncryptedData element. AP handles one node event per call. A matched start event begins
 * an element through StartEncryptedData, which picks or generates the symmetric key, optionally
 * RSA-encrypts it into an EncryptedKey, and writes the EncryptedData opening. Events inside the
 * element go to dataEncryptor instead of the output, and the completing end event closes the
 * element through WriteEncryptedData. The three hash and parameter setters must be called before
 * h, since h starts the pass, and EN rejects the run if any listed target was never completed.
 */
namespace talvoria
{
    /// <summary>
    /// Generates the EncryptedData content for the XML elements to be encrypted.
    /// </summary>
    internal sealed class RkD : Rkw
    {
        /// <summary>
        /// The RkA that started the pass. The cipher, key name, key XPath and OAEP flag are read
        /// from it at each element start.
        /// </summary>
        private Rkw owner;
        private RCi xmlElements = null;
        private RBf symmetricKey = null;
        private iTs recipientCert = null;
        private RBP encryptedKeys = null;
        private RBP encryptedKeyXPaths = null;
        /// <summary>
        /// Index into xmlElements of the element being encrypted, or -1. The value -1 also occurs
        /// for a matched path that no list entry names.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// True from a matched start event until the end event that completes it. A start event for
        /// a different target during this time is rejected.
        /// </summary>
        private bool isEncrypting = false;
        /// <summary>
        /// Type 0 sends the element's own start and end events into the encrypted data; type 1
        /// keeps them in the output and encrypts only what lies between them.
        /// </summary>
        private int currentEncryptType = 0;
        /// <summary>
        /// One flag per target, 0 until that target's EncryptedData has been written; EN requires
        /// every flag to be 1.
        /// </summary>
        private RBP elementStates = new RBP();
        /// <summary>
        /// Comma-joined paths matched at end events since the current element started;
        /// IsElementComplete compares them with the element's path list.
        /// </summary>
        private RBx matchedXPaths = new RBx();
        private RkU dataEncryptor = new RkU();
        private Rkf encryptedData = new Rkf();
        /// <summary>
        /// Copy of everything written through Vy at level 3; LogEncryptedXml passes it to mU and
        /// resets it.
        /// </summary>
        private RBx outputLog = new RBx();
        private RBx rsaHashAlgorithm = new RBx();
        private RBx mgf1HashAlgorithm = new RBx();
        private RBx oaepParams = new RBx();
        public RkD() : base(null, new object())
        {
        }
        /// <summary>
        /// Sets encrypt parameter.
        /// </summary>
        public void h(Rkw parent, RCi xmlElements, RBf symmetricKey, iTs recipientCert, RBP encryptedKeys, RBP encryptedKeyXPaths)
        {
            ((Rmz)this).h("Starting to generate EncryptedData content.");
            ((Rmz)this).h(jx("Output file path: {0}.", h()));
            this.owner = parent;
            this.xmlElements = xmlElements;
            this.symmetricKey = symmetricKey;
            this.recipientCert = recipientCert;
            this.encryptedKeyXPaths = encryptedKeyXPaths;
            this.encryptedKeys = encryptedKeys;

            // State is reset for each run so that no element is left open from a previous pass.
            this.currentIndex = -1;
            this.isEncrypting = false;
            this.currentEncryptType = -1;

            int n = this.xmlElements.T();
            this.elementStates.e();
            // e() is applied to the caller's key lists here, before any element adds to them.
            encryptedKeyXPaths.e();
            encryptedKeys.e();

            // Init xml elements states with false.
            this.elementStates.B(n);
            this.matchedXPaths.w();
            this.outputLog.w();
            
            for (int i = 0; i < this.elementStates.s(); i++)
            {
                this.elementStates.q(i, 0);
            }

            RBx strXPaths = new RBx();

            // All target paths are joined with commas for h; with no targets, "/" is passed
            // instead.
            for (int i = 0; i < this.xmlElements.T(); i++)
            {
                RkQ xmlElement = (RkQ)this.xmlElements.s(i);
                if (strXPaths.n() > 0)
                {
                    strXPaths.f(",");
                }
                strXPaths.f(xmlElement.c());
            }
            if (this.xmlElements.T() == 0)
            {
                strXPaths.f("/");
            }
            h(strXPaths.f());

            this.e(2);
            this.je(0, 0);

            this.z();
            
            this.je(100, 0);
            ((Rmz)this).h("EncryptedData content generated.");

            LogEncryptedXml();
        }

        private void LogEncryptedXml()
        {
            mU("EncryptedData XML:");
            mU(outputLog.f());
            outputLog.w();
        }

        public void p(string value)
        {
            rsaHashAlgorithm.q(value);
        }

        public string R()
        {
            return rsaHashAlgorithm.f();
        }

        public string X()
        {
            return mgf1HashAlgorithm.f();
        }

        public void Y(string value)
        {
            mgf1HashAlgorithm.q(value);
        }

        public string D()
        {
            return oaepParams.f();
        }

        public void w(string value)
        {
            oaepParams.q(value);
        }

        /// <summary>
        /// Returns the first target whose comma-separated path list has an entry for which K
        /// returns 0 against value, or -1 if there is none; when lists overlap, the earlier target
        /// wins.
        /// </summary>
        private int FindElementIndex(string value)
        {
            for (int i = 0; i < this.xmlElements.T(); i++)
            {
                RkQ xmlElement = (RkQ)this.xmlElements.s(i);

                RBP xpaths = new RBP();
                this.s(xmlElement.c(), ",", xpaths);
                for (int j = 0; j < xpaths.s(); j++)
                {
                    if (K(xpaths.L(j), value) == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        protected internal override void AP(int eventType, string text, string url, string local, string qname)
        {
            jy(RHz.Hr(text).Length, 0);

            Rmj xmlPath = this.L();
            int index = -1;
            int encryptType = 0;
            string curXPath = null;
            // A node counts as matched only when L() is non-null and its a() holds; only then is
            // the current path looked up.
            bool isMatched = (xmlPath != null && xmlPath.a());
            if (isMatched)
            {
                curXPath = M();
                index = FindElementIndex(curXPath);
            }

            if (index != -1)
            {
                // The encryption type comes from the matched target; a matched path with no list
                // entry keeps type 0.
                encryptType = ((RkQ)this.xmlElements.s(index)).X();
            }

            bool done = false;
            if (eventType == 1)
            {
                if (isMatched)
                {
                    // The first matched start event opens an element. Later matched start events
                    // are allowed only for the same target; any other target raises error 610.
                    if (!this.isEncrypting)
                    {
                        this.isEncrypting = true;

                        this.currentIndex = index;
                        this.currentEncryptType = encryptType;
                        // For type 1 the start tag is written before StartEncryptedData, so the
                        // EncryptedData ends up inside the element; done stops the tag from being
                        // written a second time below.
                        if (this.currentEncryptType == 1)
                        {
                            base.AP(eventType, text, url, local, qname);
                            done = true;
                        }
                        ((Rmz)this).h(jx("Current XML element matches encrypted data, XML element: {0}.", curXPath));
                        this.StartEncryptedData();
                    }
                    else
                    {
                        if (this.currentIndex != index)
                        {
                            throw new RBi(610, "Invalid encrypted data.");
                        }
                    }
                }
            }

            bool rmText = false;
            if (this.isEncrypting)
            {
                // rmText decides whether an event goes to the encryptor instead of the output.
                // Type 0 diverts every event, tags included. Type 1 diverts all but the matched
                // start and end events, so a text node inside a type-1 target is encrypted while
                // the target's end tag is kept.
                if (this.currentEncryptType == 0)
                {
                    rmText = true;
                }
                else if (this.currentEncryptType == 1)
                {
                    rmText = !isMatched || (eventType != 1 && eventType != 2);
                }

                if (rmText)
                {
                    this.AddDataToEncrypt(text);
                }
            }            
                        
            // On each matched end event the path is added to matchedXPaths. Once IsElementComplete
            // holds, the target is marked done and its EncryptedData is closed.
            if (eventType == 2)
            {
                if (isMatched)
                {
                    if (this.matchedXPaths.n() > 0)
                    {
                        this.matchedXPaths.f(",");
                    }

                    this.matchedXPaths.f(curXPath);
                    if (this.IsElementComplete())
                    {
                        this.matchedXPaths.w();

                        if (this.currentIndex != -1)
                        {
                            this.elementStates.q(this.currentIndex, 1);
                        }
                        
                        // For type 1, the closing of EncryptedData is written here, before the
                        // element's end tag is passed on at the bottom of this method.
                        this.WriteEncryptedData();
                        ((Rmz)this).h(jx("XML element \"{0}\" encrypted data generated.", curXPath));
                        this.currentIndex = -1;
                        this.isEncrypting = false;
                    }
                }
            }
            // Events that were neither diverted nor already written pass through unchanged; this
            // covers everything outside a target.
            if (!rmText && !done)
            {
                base.AP(eventType, text, url, local, qname);
            }
        }

        /// <summary>
        /// Key size in bits follows the cipher: 128 for cW or cm, 64 for co, 192 for cG, and 256
        /// otherwise. Divided by 8 this gives 16, 8, 24 or 32 bytes; for example, co asks RVi.B for
        /// 8 bytes.
        /// </summary>
        private void GenerateRandomKey(string cipher, RBf key)
        {
            int n = 0;
            if (Rmz.jM(cipher, cW) || Rmz.jM(cipher, cm))
            {
                n = 128;
            }
            else if (Rmz.jM(cipher, co))
            {
                n = 64;
            }
            else if (Rmz.jM(cipher, cG))
            {
                n = 192;
            }
            else
            {
                n = 256;
            }
            
            n = n / 8;

            RBx strKey = new RBx();
            key.a();
            RVi.B(strKey, n);
            key.q(strKey.X(), strKey.n());
        }
        private void StartEncryptedData()
        {            
            RkQ xmlElement = null;
            if (currentIndex != -1)
            {
                xmlElement = (RkQ)this.xmlElements.s(this.currentIndex);
            }

            // The cipher is read from the owner at each element, so all targets in one pass share
            // the owner's current value.
            string strCipher = this.owner.EG();

            RBx buff = new RBx();
            this.encryptedData.Nd();
            // Without a target index the EncryptedData gets an empty u; otherwise it takes the
            // target's o() and I() values.
            if (this.currentIndex == -1)
            {
                this.encryptedData.u.q("");
            }
            else
            {
                this.encryptedData.u.q(xmlElement.o());
                this.encryptedData.igo.q(xmlElement.I());
            }

            RBf useKey = null;
            RBf generatedKey = new RBf();
            // A symmetricKey that is already set is used as it is. Without one, but with
            // recipientCert set, each element gets its own freshly generated key.
            if (symmetricKey.w() > 0)
            {
                useKey = symmetricKey;
            }
            else if (recipientCert != null)
            {
                ((Rmz)this).h("SymmetricKey is empty, generating SymmetricKey using random bytes.");
                GenerateRandomKey(strCipher, generatedKey);
                useKey = generatedKey;
            }

            if (recipientCert != null)
            {
                ((Rmz)this).h("Starting to encrypt SymmetricKey using RecipientCert.");
                ((Rmz)this).h(jx("Algorithm: RSA. Using OAEP: ", owner.EV() ? "True" : "False"));

                RBx strEncSymmetricKey = new RBx();

                RmU rsaEncryptor = new RmU(null, new object());
                rsaEncryptor.WX(this.recipientCert);
                rsaEncryptor.s(owner.EV());
                rsaEncryptor.v(useKey.h());

                // Empty hash settings fall back to SHA1 for the encryptor, but the EncryptedKey
                // below names a hash algorithm only when one was explicitly set.
                if (this.mgf1HashAlgorithm.n() > 0)
                {
                    rsaEncryptor.e(this.mgf1HashAlgorithm.f());
                }
                else
                {
                    rsaEncryptor.e("SHA1");
                }

                if (rsaHashAlgorithm.n() > 0)
                {
                    rsaEncryptor.D(((Rmz)this).v(rsaHashAlgorithm.f()));
                }
                else
                {
                    rsaEncryptor.D(((Rmz)this).v("SHA1"));
                }

                if (oaepParams.n() > 0)
                {
                    rsaEncryptor.M(oaepParams.f());
                }

                rsaEncryptor.Wh();
                RBf strByEncodedSYmmetricKey = new RBf();

                strByEncodedSYmmetricKey.o(rsaEncryptor.p());
                strEncSymmetricKey.q(RHz.HD(RHz.w(strByEncodedSYmmetricKey.h(), false)));

                ((Rmz)this).h("SymmetricKey encrypted.");
                mU(jx("Cipher value: ", strEncSymmetricKey.f()));

                Rkf encKeyConfig = new Rkf();

                encKeyConfig.I = true;

                // With a recipient, the key name goes on the EncryptedKey; without one, it goes on
                // the EncryptedData.
                if (((RHH)this).T(owner.Eu()) > 0)
                {
                    encKeyConfig.k.J.q(owner.Eu());
                }

                if (currentIndex != -1 && ((RHH)this).T(xmlElement.o()) > 0)
                {
                    encKeyConfig.V.p(xmlElement.o());
                }

                // OAEP on selects cj as the key method; OAEP off selects cS.
                encKeyConfig.q.q(owner.EV() ? cj : cS);

                if (rsaHashAlgorithm.n() > 0)
                {
                    RBx buffRsaKeyHash = new RBx();
                    this.R(rsaHashAlgorithm.f(), buffRsaKeyHash);
                    encKeyConfig.O.q(buffRsaKeyHash.f());
                }
                if (mgf1HashAlgorithm.n() > 0)
                {
                    RBx buffMgf1 = new RBx();
                    Rmz.f(mgf1HashAlgorithm.f(), buffMgf1);
                    encKeyConfig.igp.q(buffMgf1.f());
                }

                if (oaepParams.n() > 0)
                {                  
                    RBx strByOaepParam = new RBx();
                    RVi.T(oaepParams.f(), strByOaepParam);
                    encKeyConfig.t.w();
                    encKeyConfig.t.JK(strByOaepParam.X(), strByOaepParam.n());
                }                
                encKeyConfig.W.q(strEncSymmetricKey.f());
                                 
                encKeyConfig.o(buff);
                ((Rmz)this).h("EncryptedKey element generated.");
                mU(jx("EncryptedKey element: ", buff.f()));

                // With no key XPath, the EncryptedKey is embedded inside this EncryptedData.
                // Otherwise its text and the path are queued at matching indexes for Rkl to insert
                // after the pass.
                if (((RHH)this).T(this.owner.Ex()) == 0)
                {
                    this.encryptedData.k.K.q(buff.f());
                }
                else
                {
                    this.encryptedKeys.p(buff.f());
                    this.encryptedKeyXPaths.p(this.owner.Ex());
                }
            }
            else
            {
                // It is an error when neither key source is set.
                if (this.symmetricKey.w() == 0)
                {
                    throw new RBi(Rmz.P, "SymmetricKey or RecipientCert must be set.");
                }

                useKey = this.symmetricKey;
                if (((RHH)this).T(this.owner.Eu()) > 0)
                {
                    this.encryptedData.k.J.q(this.owner.Eu());
                }
            }
         
            // Cipher and encryption type are written into the EncryptedData before its opening
            // text is built and sent out.
            this.w(strCipher, this.encryptedData.q);
            this.z(this.currentEncryptType, this.encryptedData.H);
            this.encryptedData.I = false;

            RBx encryptedDataStart = new RBx();
            
            this.encryptedData.D(encryptedDataStart);
            Vy(0, encryptedDataStart.f());

            // The encryptor is set up last, with useKey and the cipher, and then receives text
            // through AddDataToEncrypt until WriteEncryptedData.
            this.dataEncryptor.U(this, useKey, strCipher);
        }
        private void AddDataToEncrypt(string text)
        {
            this.dataEncryptor.q(text);
        }
        private void WriteEncryptedData()
        {
            RBx strEncryptedData = new RBx();

            // dataEncryptor.n() runs before encryptedData.B builds the closing text.
            this.dataEncryptor.n();
            
            this.encryptedData.B(strEncryptedData);
            Vy(0, strEncryptedData.f());
        }
        private bool IsElementComplete()
        {
            // Checks whether all paths of a multi-path target have ended. For example, target
            // "/a/b,/a/c" is incomplete after "/a/b" (1 of 2 paths) and complete after
            // "/a/b,/a/c". A matched "/" or a target index of -1 completes at once.
            if (this.matchedXPaths.v("/") || this.currentIndex == -1)
            {
                return true;                
            }
            RBP xpaths = new RBP();
            RBP xpaths2 = new RBP();
            RBP loadNodeType = new RBP();

            RkQ xmlElement = (RkQ)this.xmlElements.s(this.currentIndex);

            this.s(this.matchedXPaths.f(), ",", xpaths);
            this.s(xmlElement.c(), ",", xpaths2);


            // Different counts mean the element is not complete. With equal counts, every target
            // path must appear among the matched ones.
            if (xpaths2.s() != xpaths.s())
            {
                return false;
            }

            loadNodeType.B(xpaths2.s());
            for (int i = 0; i < loadNodeType.s(); i++)
            {
                loadNodeType.q(i, 0);
            }

            for (int i = 0; i < xpaths.s(); i++)
            {
                int index = xpaths2.J(xpaths.L(i));
                if (index != -1)
                {
                    loadNodeType.q(index, 1);
                }
            }

            for (int i = 0; i < loadNodeType.s(); i++)
            {
                if (loadNodeType.D(i) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        protected internal override void EN()
        {
            // Raised after the pass if any target never completed; it names the first such path,
            // and base.EN does not run.
            for (int i = 0; i < this.elementStates.s(); i++)
            {
                if (this.elementStates.D(i) == 0)
                {
                    RkQ xmlElement = (RkQ)this.xmlElements.s(i);
                    throw new RBi(610, jx("Failed to encrypt data: Cannot find XMLElement: \"{0}\".", xmlElement.c()));
                }
            }
            base.EN();
        }

        protected internal override void Vy(int type, string text)
        {
            // At level 3, as reported by q().Ek(), written text is also kept in outputLog; the
            // text is passed on to base.Vy in every case.
            if (q() != null && q().Ek() == 3)
            {
                this.outputLog.f(text);
            }

            base.Vy(type, text);
        }
    }
}
