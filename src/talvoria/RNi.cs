/*
 * Keeps a keyring: an ordered list of Rfm keys built from key packets read from files or memory,
 * merged with imports and written back out. Loading clears the list, unwraps input whose first
 * byte RwY.Iu accepts through RfT, splits the bytes into packets with RNs.o, and CombineKeys
 * groups the packets into keys by the id each packet reports. Lookups by id go through Y(string),
 * which also backs deletion, combining and merging. An optional RfU listener gets info and debug
 * text, packet errors and a notice for each key touched; with no listener all of these are
 * skipped.
 */
namespace talvoria
{
    internal sealed class RNi : RBk
    {
        // Fields
        private bool decodeFlag;
        private RfU listener;
        private RCi keys = new RCi();
        private RBx textBuffer = new RBx();
        private const int PublicKeys = 1;
        private const int SecretKeys = 2;

        // Methods
        internal RNi()
        {
            this.listener = null;
            this.decodeFlag = false;
            this.I();
        }

        ///<summary>
        ///  Load keys from disk.
        ///</summary>
        public void v(string path, string pubFileName, string secFileName)
        {
            RBx fileName = new RBx();
            RBx data = new RBx();
            RBx message = new RBx();
            message.q("Starting to load keys from \"");
            message.f(path);
            message.f("\", secret key file name \"");
            message.f(secFileName);
            message.f("\", public key file name \"");
            message.f(pubFileName);
            message.f("\"");
            this.LogInfo(message.f());
            // Loading replaces the keyring: the existing keys are cleared first.
            this.I();
            // When RwY.L holds, the public and secret files are resolved under path and each is
            // loaded only if RwY.IA is true and RwY.Iy false, a failing one only being logged;
            // otherwise path itself is read as a single file.
            if (RwY.L(path, pubFileName, secFileName))
            {
                RwY.X(path, pubFileName, fileName);
                if (RwY.IA(fileName.f()) && !RwY.Iy(fileName.f()))
                {
                    message.q("Starting to load all public keys from \"");
                    message.f(fileName.f());
                    message.f("\"");
                    this.LogInfo(message.f());
                    RwY.s(fileName.f(), data);
                    this.LoadKeyData(data);
                }
                else
                {
                    message.q("Public keys file \"");
                    message.f(fileName.f());
                    message.f("\" not existed");
                    this.LogInfo(message.f());
                }

                RwY.X(path, secFileName, fileName);
                if (RwY.IA(fileName.f()) && !RwY.Iy(fileName.f()))
                {
                    message.q("Starting to load all secret keys from \"");
                    message.f(fileName.f());
                    message.f("\"");
                    this.LogInfo(message.f());
                    RwY.s(fileName.f(), data);
                    this.LoadKeyData(data);
                }
                else
                {
                    message.q("Secret keys file \"");
                    message.f(fileName.f());
                    message.f("\" not existed");
                    this.LogInfo(message.f());
                }
            }
            else
            {
                RwY.s(path, data);
                this.LoadKeyData(data);
            }

            // An empty keyring after loading is only logged, not raised as an error.
            if (this.keys.T() <= 0)
            {
                this.LogDebug("No key found in keyring");
            }
        }

        ///<summary>
        ///  Load keys from memory data.
        ///</summary>
        public void U(byte[] pubKeyData, int pubKeyDataLen, byte[] secKeyData, int secKeyDataLen)
        {
            RBx data = new RBx();
            this.LogInfo("Starting to load keys from pubKeyData and secKeyData");
            this.I();
            // Secret data is loaded before public data; CombineKeys then attaches the public
            // packets to keys already created for the same id.
            data.K(secKeyData, secKeyDataLen);
            this.LoadKeyData(data);
            data.K(pubKeyData, pubKeyDataLen);
            this.LoadKeyData(data);
        }

        public void U(byte[] data, int dataLen)
        {
            RBx buffer = new RBx();
            this.LogInfo("Starting to load keys from data");
            this.I();
            buffer.K(data, dataLen);
            this.LoadKeyData(buffer);
        }

        /// <summary>
        /// Returns the live list, so changes through it affect this keyring.
        /// </summary>
        public RCi X() => this.keys;

        ///<summary>
        ///  Check that the keyring files exist.
        ///</summary>
        public void e(string path, string pubFileName, string secFileName)
        {
            RBx fileName = new RBx();
            RBx message = new RBx();
            bool pubMissing = false;
            bool secMissing = false;
            message.q("Starting to check keyring file \"");
            message.f(path);
            message.f("\", secret key file name \"");
            message.f(secFileName);
            message.f("\", public key file name \"");
            message.f(pubFileName);
            message.f("\"");
            this.LogInfo(message.f());
            // With split files each file is tested and logged separately; with a single path only
            // RwY.IA(path) is tested.
            if (RwY.L(path, pubFileName, secFileName))
            {
                RwY.X(path, pubFileName, fileName);
                if (!RwY.IA(fileName.f()) || RwY.Iy(fileName.f()))
                {
                    pubMissing = true;
                }
                message.q("Public keys file \"");
                message.f(fileName.f());
                message.f("\" ");
                message.f(pubMissing ? "not existed" : "OK");
                this.LogDebug(message.f());
                RwY.X(path, secFileName, fileName);
                message.q("Secret keys file \"");
                message.f(fileName.f());
                if (!RwY.IA(fileName.f()) || RwY.Iy(fileName.f()))
                {
                    secMissing = true;
                }
                message.q("Secret keys file \"");
                message.f(fileName.f());
                message.f("\" ");
                message.f(secMissing ? "not existed" : "OK");
                this.LogDebug(message.f());
            }
            else if (!RwY.IA(path))
            {
                secMissing = true;
                pubMissing = true;
            }

            // Raised only when both sides are missing, so one present file is enough to pass.
            if (pubMissing & secMissing)
            {
                throw new RBi(0x73, "Invalid Keyring file path");
            }
        }

        ///<summary>
        ///  Save to disk.
        ///</summary>
        public void w(string path, string pubFileName, string secFileName)
        {
            RBx message = new RBx();
            message.q("Starting to save current keyring to \"");
            message.f(path);
            message.f("\"");
            this.LogInfo(message.f());
            try
            {
                // Split files get public packets (type 1) and secret packets (type 2) separately;
                // a single path gets type 3, which CollectKeyPackets reads as both bits.
                if (RwY.L(path, pubFileName, secFileName))
                {
                    RBx fileName = new RBx();
                    RwY.X(path, pubFileName, fileName);
                    this.SaveKeys(fileName.f(), 1);
                    RwY.X(path, secFileName, fileName);
                    this.SaveKeys(fileName.f(), 2);
                }
                else
                {
                    this.SaveKeys(path, 3);
                }

                this.LogInfo("Finished saving current keyring");
            }
            catch (System.IO.IOException exception)
            {
                throw new RBi(0x74, "Save keyring error: " + RBi.U(exception));
            }
        }

        ///<summary>
        ///  Import keys from a file.
        ///</summary>
        public void v(string path, string pubFileName, string secFileName, RBx userId, bool isAll)
        {
            RBx message = new RBx();
            RCi importedKeys;
            int i;
            Rfm key;
            message.q("Starting to import key \"");
            message.f(userId.f());
            message.f("\" from file \"");
            message.f(path);
            message.f("\", secret key file name \"");
            message.f(secFileName);
            message.f("\", public key file name \"");
            message.f(pubFileName);
            message.f("\"");
            this.LogInfo(message.f());
            // The whole-keyring import runs only when isAll is set and userId is empty or "*";
            // every other case imports one key via Rfm.f.
            if (isAll)
            {
                if ((userId.n() == 0) || userId.v("*"))
                {
                    // The temporary keyring has no listener and decodeFlag false; e throws RBi
                    // 0x73 before loading if both files are missing.
                    RNi keyring = new RNi();
                    keyring.e(path, pubFileName, secFileName);
                    keyring.v(path, pubFileName, secFileName);
                    importedKeys = keyring.X();
                    for (i = 0; i < importedKeys.T(); i++)
                    {
                        key = (Rfm)importedKeys.s(i);
                        // userId is refilled by key.v only while it is still empty or "*", and the
                        // current value goes to MergeKey.
                        if ((userId.n() == 0) || userId.v("*"))
                        {
                            userId.w();
                            key.v(userId);
                        }
                        this.MergeKey(key, userId);
                    }
                    this.LogInfo("Finished key importing");
                    return;
                }
            }
            Rfm singleKey = new Rfm();
            // Rfm.f receives the same paths and the user id string, and the resulting key is
            // merged like any other import.
            singleKey.f(path, pubFileName, secFileName, userId.f());
            this.MergeKey(singleKey, userId);
            this.LogInfo("Finished key importing");
        }

        ///<summary>
        ///  Import keys from memory data.
        ///</summary>
        public void T(byte[] data, int len, RBx userId, bool isAll)
        {
            RBx message = new RBx();
            message.q("Starting to import key \"");
            message.f(userId.f());
            message.f("\" from data (length = ");
            message.o(len);
            message.f(")");
            this.LogInfo(message.f());
            if (isAll)
            {
                if ((userId.n() == 0) || userId.v("*"))
                {
                    // Same whole-keyring import as the file version, loaded from memory, without
                    // the file existence check.
                    RNi keyring = new RNi();
                    keyring.U(data, len);
                    RCi importedKeys = keyring.X();
                    for (int i = 0; i < importedKeys.T(); i++)
                    {
                        Rfm key = (Rfm)importedKeys.s(i);
                        if ((userId.n() == 0) || userId.v("*"))
                        {
                            userId.w();
                            key.v(userId);
                        }
                        this.MergeKey(key, userId);
                    }
                    this.LogInfo("Finished key importing");
                    return;
                }
            }
            Rfm singleKey = new Rfm();
            singleKey.s(data, len, userId.f());
            this.MergeKey(singleKey, userId);
            this.LogInfo("Finished key importing");
        }

        ///<summary>
        ///  Delete a key by user id.
        ///</summary>
        public void T(string userId)
        {
            RBx message = new RBx();
            message.q("Starting to delete key \"");
            message.f(userId);
            message.f("\"");
            this.LogInfo(message.f());
            // Y maps a userId for which RwY.IM is true to "*" and returns the first key, so such
            // an id deletes the first key of a non-empty keyring; no match throws RBi 0x72.
            Rfm key = this.Y(userId);
            if (key == null)
            {
                throw new RBi(0x72, RwY.It(0x72));
            }
            // The listener is told before removal, with both public and secret flags set.
            this.NotifyKeyChanged(key, true, true);
            this.keys.Remove(key);
            this.LogInfo("The key is deleted");
        }

        ///<summary>
        ///  Create new RSA or ECC keyPairs by specified parameters.
        ///</summary>
        public Rfm t(string userId, string comment, int keyLength, int subKeyLength, int keyFlags, string signatureAlgorithm, string symmetricAlgorithm, string publicKeyAlgorithm, string eccAlgorithm, string subKeyAlgorithm, string subKeyCurve, int version, uint validityTime, bool isDummy2, bool isLegacy)
        {
            bool legacyRsa = false;
            RBx message = new RBx();
            message.q("UserId: ");
            message.f(userId);
            message.f(", KeyLength: ");
            message.o(keyLength);
            message.f(", SubKeyLength: ");
            message.o(subKeyLength);
            message.f(", KeyFlags: ");
            message.o(keyFlags);
            message.f(", Signature algorithm: ");
            message.f(signatureAlgorithm);
            message.f(", Symmetric algorithm: ");
            message.f(symmetricAlgorithm);
            message.f(", Public Key algorithm: ");
            message.f(publicKeyAlgorithm);
            message.o(keyLength);
            message.f(", ECC algorithm: ");
            message.f(eccAlgorithm);
            message.f(", SubKey algorithm: ");
            message.f(subKeyAlgorithm);
            message.f(", SubKey curve: ");
            message.f(subKeyCurve);
            message.f(", Validity Time: ");
            message.U(validityTime);
            message.f(" sec");
            this.LogDebug(message.f());
            // Checks run in order: user id through RwY.II (0x79), a comment unless isLegacy (0x7a
            // when RwY.IM holds), the signing bit 0x02 in keyFlags (0x7c), then hash, symmetric
            // and public-key names through RwY.Nh against RfY.U, RfY.T and RfY.m (0x7e, 0x7d,
            // 0x6d). Nothing is created unless all pass.
            if (!RwY.II(userId))
            {
                throw new RBi(0x79, RwY.It(0x79));
            }
            if (!isLegacy)
            {
                if (RwY.IM(comment))
                {
                    throw new RBi(0x7a, RwY.It(0x7a));
                }
            }

            if ((keyFlags & 2) == 0)
            {
                throw new RBi(0x7c, "Key must support signing. KeyUsage flag must include 0x02.");
            }
            if (!RwY.Nh(RfY.U, 7, RwY.Io(signatureAlgorithm)))
            {
                message.q("Unsupported hash: ");
                message.f(signatureAlgorithm);
                message.f(".");
                throw new RBi(0x7e, message.f());
            }
            if (!RwY.Nh(RfY.T, 8, RwY.ww(symmetricAlgorithm)))
            {
                message.q("Unsupported symmetric algorithm: ");
                message.f(symmetricAlgorithm);
                message.f(".");
                throw new RBi(0x7d, message.f());
            }
            message.q(publicKeyAlgorithm);
            message.z();
            // The name is compared after message.z(); "RSA-LEGACY" continues as "RSA" with
            // legacyRsa set, which is passed on to Rfm.s.
            if (message.v("RSA-LEGACY"))
            {
                publicKeyAlgorithm = "RSA";
                legacyRsa = true;
            }
            if (!RwY.Nh(RfY.m, 5, RwY.IZ(publicKeyAlgorithm)))
            {
                message.q("Unsupported public key algorithm: ");
                message.f(publicKeyAlgorithm);
                message.f(".");
                throw new RBi(0x6d, message.f());
            }
            byte algo = RwY.IZ(publicKeyAlgorithm);
            byte subKeyAlgo = RwY.Nv(algo, subKeyAlgorithm, version);
            int param = 0;
            int subKeyParam = -1;
            // param stays 0 unless algo is 0x13 or 0x16, when RwY.Ic derives it from eccAlgorithm;
            // subKeyParam stays -1 unless subKeyAlgo, from RwY.Nv, is 0x12, 0x13 or 0x16.
            if ((algo == 0x13) || (algo == 0x16))
            {
                param = RwY.Ic(algo, eccAlgorithm);
            }
            switch (subKeyAlgo)
            {
                case 0x13:
                case 0x16:
                case 0x12:
                    subKeyParam = RwY.w(algo, eccAlgorithm, subKeyAlgorithm, subKeyCurve);
                    break;
            }
            try
            {
                Rfm key = Rfm.s(userId, comment, keyFlags, RwY.Io(signatureAlgorithm), RwY.ww(symmetricAlgorithm), algo, param, subKeyAlgo, subKeyParam, keyLength, subKeyLength, validityTime, legacyRsa, isDummy2);
                this.LogInfo("The key is created");
                // The listener is notified before the key joins the list; a YV from creation
                // becomes RBi 124 and nothing is added.
                this.NotifyKeyChanged(key, true, true);
                this.keys.Add(key);
                return key;
            }
            catch (YV yv)
            {
                throw new RBi(yv, 124, "Cannot create key.");
            }
        }

        ///<summary>
        ///  Clear all keys.
        ///</summary>
        public void I()
        {
            this.keys.Clear();
        }

        public bool K() => this.decodeFlag;

        /// <summary>
        /// Takes effect at the next load, when LoadKeyData passes the flag to RNs.o.
        /// </summary>
        public void R(bool enabled)
        {
            this.decodeFlag = enabled;
        }

        public void s(RfU func)
        {
            // Passing null turns off all logging and notifications.
            this.listener = func;
        }

        private void SaveKeys(string path, int type)
        {
            RBx data = new RBx();
            RBx message = new RBx();
            message.q("Starting to save all ");
            switch (type)
            {
                case 2:
                    message.f("secret");
                    break;

                case 1:
                    message.f("public");
                    break;

                default:
                    message.f("public and secret");
                    break;
            }
            message.f(" keys to \"");
            message.f(path);
            message.f("\"");
            this.LogInfo(message.f());
            // Packets for all keys are collected before the file is opened.
            this.CollectKeyPackets(type, data);
            RCB file = null;
            try
            {
                file = new RCB(path);
                file.PC(data.X());
            }
            finally
            {
                // file.tG() runs in finally whenever the RCB was constructed; an IOException from
                // it is discarded, while failures from the constructor or PC propagate to w.
                if (file != null)
                {
                    try
                    {
                        file.tG();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        private void CollectKeyPackets(int type, RBx allKeyData)
        {
            RCi packets = new RCi();
            RBx message = new RBx();
            for (int i = 0; i < this.keys.T(); i++)
            {
                Rfm key = (Rfm)this.keys.s(i);
                message.q("Saving key: ");
                key.v(message);
                this.LogInfo(message.f());
                // type is a bit mask: bit 1 adds key.oh() when key.yB() holds and bit 2 adds
                // key.oE() when key.yo() holds, so type 3 writes both, key by key in list order.
                if ((type & 1) != 0)
                {
                    // The notice goes out for every key on this side, whether or not a packet is
                    // added.
                    this.NotifyKeyChanged(key, true, false);
                    if (key.yB())
                    {
                        packets.Add(key.oh());
                    }
                }
                if ((type & 2) != 0)
                {
                    this.NotifyKeyChanged(key, false, true);
                    if (key.yo())
                    {
                        packets.Add(key.oE());
                    }
                }
            }
            // All collected packets go to RNs.L in one call, together with allKeyData.
            RNs.L(packets, allKeyData);
        }

        private void LoadKeyData(RBx allKeyBody)
        {
            // Null or empty input returns at once, leaving the keyring as it is.
            if ((allKeyBody == null) || (allKeyBody.n() <= 0))
            {
                return;
            }
            // RfT.J runs repeatedly until allKeyBody.n() reaches 0, collecting each block into
            // keyData, which then replaces allKeyBody through Aq.
            if (RwY.Iu(allKeyBody.X()[0]))
            {
                this.LogDebug("Key file is ASCII armored, starting to decode");
                RfT radix = new RfT();
                RBx keyData = new RBx();
                while (allKeyBody.n() > 0)
                {
                    radix.J(allKeyBody, true);
                    keyData.J(radix.n(), radix.X());
                }
                allKeyBody.Aq(keyData);
            }
            RCi decodedPackets = new RCi();
            this.LogDebug("Starting to decode PGP keys");
            RBP errorPackets = new RBP();
            RNs.o(allKeyBody.X(), allKeyBody.n(), decodedPackets, this.decodeFlag, errorPackets);
            // Each failed packet goes to the listener with code 0x75, and the packets that did
            // decode are still combined.
            if (errorPackets.s() > 0)
            {
                for (int intIndex = 0; intIndex < errorPackets.s(); intIndex++)
                {
                    if (this.listener != null)
                    {
                        this.listener.FG(0x75, errorPackets.L(intIndex));
                    }
                }
            }
            this.LogDebug("Starting to combine public and secret keys");
            this.CombineKeys(decodedPackets);
        }

        private void CombineKeys(RCi decodedPackets)
        {
            if ((decodedPackets == null) || (decodedPackets.T() <= 0))
            {
                return;
            }
            RBx keyId = new RBx();
            for (int intIndex = 0; intIndex < decodedPackets.T(); intIndex++)
            {
                RNs packet = (RNs)decodedPackets.s(intIndex);
                Rfm key = null;
                // A packet for which packet.o() holds gets its own new Rfm without any id lookup;
                // this branch is logged as a revocation certification.
                if (packet.o())
                {
                    this.LogDebug("Found a revocation certification");
                    key = new Rfm();
                    this.keys.Add(key);
                    key.Js(packet);
                }
                else
                {
                    keyId.w();
                    packet.q(keyId);
                    // Other packets are grouped by id: the first packet with an id creates the Rfm
                    // and later ones join it. packet.T() selects Jn with a secret-side notice;
                    // otherwise Js with a public-side notice.
                    key = this.Y(keyId.f());
                    if (key == null)
                    {
                        key = new Rfm();
                        this.keys.Add(key);
                    }
                    if (packet.T())
                    {
                        key.Jn(packet);
                        this.NotifyKeyChanged(key, false, true);
                    }
                    else
                    {
                        key.Js(packet);
                        this.NotifyKeyChanged(key, true, false);
                    }
                }
            }
        }

        private void MergeKey(Rfm authKey, RBx userId)
        {
            RBx keyId = new RBx();
            authKey.M(keyId);
            Rfm key = this.Y(keyId.f());
            // The existing key is found by the id from authKey.M. A yp() import is applied through
            // JE; otherwise the public part (yB, oh) goes to Js and the secret part (yo, oE) to
            // Jn, and flags 0x1 and 0x2 for the parts present go to Jw.
            if (key != null)
            {
                if (authKey.yp())
                {
                    key.JE(authKey);
                }
                else
                {
                    int flags = 0;
                    if (authKey.yB())
                    {
                        flags |= 0x1;
                        key.Js(authKey.oh());
                    }
                    if (authKey.yo())
                    {
                        flags |= 0x2;
                        key.Jn(authKey.oE());
                    }
                    key.Jw(flags);
                }
            }
            else if (authKey.yp())
            {
                // A yp() import with no matching key throws RBi 0x72; any other new key is
                // appended as it is.
                throw new RBi(0x72, "Cannot find the key to revoke.");
            }
            else
            {
                this.keys.Add(authKey);
            }
        }

        internal Rfm Y(string userId)
        {
            RBx message = new RBx();
            message.q("Trying find key \"");
            message.f(userId);
            message.f("\"");
            this.LogInfo(message.f());
            // An empty keyring returns null before any pattern handling.
            if ((this.keys == null) || (this.keys.T() <= 0))
            {
                return null;
            }
            if (RwY.IM(userId))
            {
                userId = "*";
            }
            RBx pattern = new RBx();
            pattern.q(userId);
            // A "*" pattern returns the first key in list order.
            if (pattern.v("*"))
            {
                return (Rfm)this.keys.s(0);
            }
            for (int i = 0; i < this.keys.T(); i++)
            {
                Rfm key = (Rfm)this.keys.s(i);
                // The first key in list order for which Ji or Jv accepts userId is returned; later
                // matches are never reached.
                if (key.Ji(userId) || key.Jv(userId))
                {
                    this.LogDebug("Key is found");
                    return key;
                }
            }
            this.LogDebug("Cannot find specified key");
            return null;
        }

        private void NotifyKeyChanged(Rfm key, bool isPublic, bool isSecret)
        {
            if (this.listener != null)
            {
                this.listener.QN(key, isPublic, isSecret);
            }
        }

        private void LogInfo(string str)
        {
            if (this.listener != null)
            {
                this.listener.uj(str);
            }
        }

        private void LogDebug(string str)
        {
            if (this.listener != null)
            {
                this.listener.uZ(str);
            }
        }

        public override string ToString()
        {
            this.textBuffer.w();
            for (int i = 0; i < this.keys.T(); i++)
            {
                Rfm key = (Rfm)this.keys.s(i);
                this.textBuffer.f(key.ToString());
            }
            return this.textBuffer.f();
        }
    }
}
