/*
 * Holds the cipher suites this TLS code can negotiate. Each instance carries a suite's id, key
 * exchange code, MAC code, cipher name, key length, PRF code, verify-data length and minimum
 * protocol version. The static constructor builds one shared instance per suite, files them all in
 * suitesById, and keeps the non-anonymous ones, in preference order, in defaultSuites. v(string,
 * ...) filters that list into ids to offer, and Y picks a suite from a peer's offered ids. Only
 * copies made by h(bool) or v(int, bool) get a live cipher, MAC and transforms; key, IV and MAC
 * key must then be loaded before p, n or I.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace talvoria {
    /// <summary>
    /// Instances fall into two groups: the shared suite objects made in the static constructor,
    /// which carry only descriptive data and are only read, and the copies made by h(bool), which
    /// own their cipher, MAC, key and transform fields.
    /// </summary>
    internal sealed class ifQ {
        /// <summary>
        /// u, E and V equal the ids given to eaz, Q and a, and Y() returns 12 for exactly these
        /// three; x and dzw have no suite object here.
        /// </summary>
        internal const int u = 4865;
        internal const int E = 4866;
        internal const int V = 4867;
        internal const int x = 4868;
        internal const int dzw = 4869;
        /// <summary>
        /// dzx and b equal the ids given to ebo (47) and ebk (53) in the static constructor.
        /// </summary>
        internal const int dzx = 47;
        internal const int b = 53;

        /// <summary>
        /// Every suite from the static constructor, anonymous ones included, is put in through
        /// RBR.D with its id; v(int, bool) and Y() read it through RBR.K, so Y can return anonymous
        /// suites even though defaultSuites leaves them out.
        /// </summary>
        private static readonly Hashtable suitesById = new Hashtable();

        /// <summary>
        /// Non-anonymous suites in the static constructor's array order; v(string, ...) offers them
        /// in this order when allowed contains "*", and FindByName and e(string, bool) search only
        /// here.
        /// </summary>
        private static readonly RCi defaultSuites = new RCi();
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// this label table and the recommended names exist before any suite is built; w(int) is
        /// the only reader of suiteNames.
        /// </summary>
        private static readonly Hashtable suiteNames = R();
        /// <summary>
        /// e(string, bool) checks an upper-cased caller name against this list, while v(string,
        /// ...) checks suiteName exactly as stored.
        /// </summary>
        private static readonly RCi recommendedSuiteNames = s();
        private string suiteName;

        /// <summary>
        /// keyExchange holds one of the codes O through Ex, which z() names and the predicates near
        /// the end group; macAlgorithm holds one of eau through ES.
        /// </summary>
        private int suiteId;
        private int keyExchange;
        private int macAlgorithm;

        /// <summary>
        /// prfAlgorithm is only handed out by q(int), and only for the versions it accepts;
        /// verifyDataLength is stored here and returned unchanged by iH().
        /// </summary>
        private int prfAlgorithm;
        private int verifyDataLength;
        /// <summary>
        /// Passed to CreateCipher in c(); D() also compares it with "DES".
        /// </summary>
        private string cipherName;

        /// <summary>
        /// Bytes, computed as keyBits / 8 in the constructor; h(bool) multiplies by 8 again, which
        /// gives back the original bits because every key size used here is a multiple of 8.
        /// </summary>
        private int keyLength;
        /// <summary>
        /// Built by c() through iB() and keyed by M(); it stays null on the shared suite objects,
        /// so w() and I() need a prepared copy.
        /// </summary>
        private KeyedHashAlgorithm hmac;
        /// <summary>
        /// The very array given to M(), not a copy, returned by iG().
        /// </summary>
        private byte[] macKey;

        private SymmetricAlgorithm algorithm;
        /// <summary>
        /// Created on first use by ik() and iV() and reused for the instance's lifetime, so each
        /// reflects the cipher's state at the moment it was made.
        /// </summary>
        private ICryptoTransform encryptor;
        private ICryptoTransform decryptor;
        /// <summary>
        /// Written by J and returned by ii as the caller's array; nothing else in this class reads
        /// it.
        /// </summary>
        private byte[] fixedIv;

        /// <summary>
        /// Lowest protocol version value the suite needs: 768 through the short constructor,
        /// otherwise 769, 771 or 772 as passed; v(string, ...) and Y compare it numerically with
        /// maxVersion.
        /// </summary>
        private int minVersion;

        public static byte[] eak = Enumerable.Repeat((byte)54, 48).ToArray();
        public static byte[] eal = Enumerable.Repeat((byte)54, 40).ToArray();
        public static byte[] eam = Enumerable.Repeat((byte)92, 48).ToArray();
        public static byte[] o = Enumerable.Repeat((byte)92, 40).ToArray();

        /// <summary>
        /// Key exchange codes stored in keyExchange. O (0) is used only by the three suites with
        /// minimum version 772 and belongs to none of the groups tested by iU, iD, il, iA, iQ, ij
        /// or iY.
        /// </summary>
        public const int O = 0;
        public const int ean = 1;
        public const int eao = 2;
        public const int eap = 3;
        public const int eaq = 4;
        public const int A = 5;
        public const int d = 6;
        public const int r = 7;
        public const int ear = 8;
        public const int eas = 9;
        public const int eat = 10;
        public const int Z = 11;
        public const int Eu = 12;
        public const int EE = 13;
        public const int EV = 14;
        public const int Ex = 15;
        /// <summary>
        /// MAC codes stored in macAlgorithm and named by iN(); CreateMac maps only eav, Eb, eaw and
        /// EG to an HMAC name.
        /// </summary>
        public const int eau = 0;
        public const int eav = 1;
        public const int Eb = 2;
        public const int eaw = 3;
        public const int EG = 4;
        public const int ES = 5;
        public const int eax = 12;
        /// <summary>
        /// Powers of two; Ek is the only one read in this class, as the 16 that D() returns for
        /// non-DES export suites and iR() returns for jO ciphers.
        /// </summary>
        public const int eay = 1;
        public const int Ey = 2;
        public const int El = 4;
        public const int EO = 8;
        public const int Ek = 16;

        /// <summary>
        /// Assigned once in the static constructor and afterwards only read; they have no cipher,
        /// MAC or transforms of their own.
        /// </summary>
        internal static ifQ eaz;
        internal static ifQ Q;
        internal static ifQ a;
        internal static ifQ H;
        internal static ifQ eba;
        internal static ifQ ebb;
        internal static ifQ ebc;
        internal static ifQ ebd;
        internal static ifQ C;
        internal static ifQ W;
        internal static ifQ g;
        internal static ifQ ebe;
        internal static ifQ ebf;
        internal static ifQ m;
        internal static ifQ ebg;
        internal static ifQ ebh;
        internal static ifQ P;
        internal static ifQ ebi;
        internal static ifQ ebj;
        internal static ifQ ebk;
        internal static ifQ ebl;
        internal static ifQ ebm;
        internal static ifQ ebn;
        internal static ifQ ebo;
        internal static ifQ F;
        internal static ifQ ebp;
        internal static ifQ QE;
        internal static ifQ QQ;
        internal static ifQ Qa;
        internal static ifQ QH;
        internal static ifQ Ql;
        internal static ifQ Qb;
        internal static ifQ QI;
        internal static ifQ Qu;
        internal static ifQ QC;
        internal static ifQ QW;
        internal static ifQ Qg;
        internal static ifQ Qs;
        internal static ifQ QX;
        internal static ifQ Qm;
        internal static ifQ QD;
        internal static ifQ QO;
        internal static ifQ QP;
        internal static ifQ QT;
        internal static ifQ Qk;
        internal static ifQ QJ;
        internal static ifQ Qn;
        internal static ifQ QV;
        internal static ifQ QR;
        internal static ifQ Qy;
        internal static ifQ QF;
        internal static ifQ Qz;
        internal static ifQ aE;
        internal static ifQ aQ;
        internal static ifQ aa;
        internal static ifQ aH;
        internal static ifQ al;
        internal static ifQ ab;
        internal static ifQ aI;
        internal static ifQ au;
        internal static ifQ aC;
        internal static ifQ aW;
        internal static ifQ ag;
        internal static ifQ @as;
        internal static ifQ aX;
        internal static ifQ am;
        internal static ifQ aD;
        internal static ifQ aO;
        internal static ifQ aP;
        internal static ifQ aT;
        internal static ifQ ak;
        internal static ifQ aJ;
        internal static ifQ an;
        internal static ifQ aV;
        internal static ifQ aR;
        internal static ifQ ay;
        internal static ifQ aF;

        /// <summary>
        /// Builds every suite object, then fills suitesById and defaultSuites from one array whose
        /// order is the preference order.
        /// </summary>
        static ifQ() {
            // Arguments are name, id, key exchange code, MAC code, cipher name, key bits, PRF
            // code, verify-data length and minimum version; for Q that gives MAC code 4 (EG, named
            // "SHA384"), PRF code 2 and keyLength 256 / 8 = 32 bytes. These three pass key
            // exchange 0 and verify length 0.
            eaz = new ifQ("TLS_AES_128_GCM_SHA256", 4865, 0, 3, "AES-GCM", 128, 1, 0, 772);
            Q = new ifQ("TLS_AES_256_GCM_SHA384", 4866, 0, 4, "AES-GCM", 256, 2, 0, 772);
            a = new ifQ("TLS_CHACHA20_POLY1305_SHA256", 4867, 0, 3, "CHACHA20-POLY1305", 256, 1, 0, 772);
            H = new ifQ("TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 107, 7, 3, "AES", 256, 1, 12, 771);
            eba = new ifQ("TLS_DHE_DSS_WITH_AES_256_CBC_SHA256", 106, 5, 3, "AES", 256, 1, 12, 771);
            // Suites built without a version go through the eight-argument constructor and get
            // minVersion 768.
            ebb = new ifQ("TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, 7, 2, "AES", 256, 1, 12);
            ebc = new ifQ("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, 5, 2, "AES", 256, 1, 12);
            ebd = new ifQ("TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 103, 7, 3, "AES", 128, 1, 12, 771);
            C = new ifQ("TLS_DHE_DSS_WITH_AES_128_CBC_SHA256", 64, 5, 3, "AES", 128, 1, 12, 771);
            W = new ifQ("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, 7, 2, "AES", 128, 1, 12);
            g = new ifQ("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, 5, 2, "AES", 128, 1, 12);
            ebe = new ifQ("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, 7, 2, "3DES", 192, 1, 12);
            ebf = new ifQ("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, 5, 2, "3DES", 192, 1, 12);
            m = new ifQ("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, 7, 2, "DES", 64, 1, 12);
            ebg = new ifQ("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, 5, 2, "DES", 64, 1, 12);
            // Export suites use key exchange codes 6, 8, 2 and 10 and pass 40 key bits, so
            // keyLength is 5, yet D() reports 8 for them because their cipher is "DES".
            ebh = new ifQ("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, 6, 2, "DES", 40, 1, 12);
            P = new ifQ("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, 8, 2, "DES", 40, 1, 12);
            ebi = new ifQ("TLS_RSA_WITH_AES_256_CBC_SHA256", 61, 1, 3, "AES", 256, 1, 12, 771);
            ebj = new ifQ("TLS_DH_ANON_WITH_AES_256_CBC_SHA256", 109, 9, 3, "AES", 256, 1, 12, 771);
            ebk = new ifQ("TLS_RSA_WITH_AES_256_CBC_SHA", 53, 1, 2, "AES", 256, 1, 12);
            ebl = new ifQ("TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, 9, 2, "AES", 256, 1, 12);
            ebm = new ifQ("TLS_RSA_WITH_AES_128_CBC_SHA256", 60, 1, 3, "AES", 128, 1, 12, 771);
            ebn = new ifQ("TLS_DH_ANON_WITH_AES_128_CBC_SHA256", 108, 9, 3, "AES", 128, 1, 12, 771);
            ebo = new ifQ("TLS_RSA_WITH_AES_128_CBC_SHA", 47, 1, 2, "AES", 128, 1, 12);
            F = new ifQ("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, 9, 2, "AES", 128, 1, 12);
            ebp = new ifQ("TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, 1, 2, "3DES", 192, 1, 12);
            QE = new ifQ("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, 9, 2, "3DES", 192, 1, 12);
            QQ = new ifQ("TLS_RSA_WITH_DES_CBC_SHA", 9, 1, 2, "DES", 64, 1, 12);
            Qa = new ifQ("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, 9, 2, "DES", 64, 1, 12);
            QH = new ifQ("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, 2, 2, "DES", 40, 1, 12);
            Ql = new ifQ("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, 2, "DES", 40, 1, 12);
            Qb = new ifQ("TLS_RSA_WITH_RC4_128_MD5", 4, 1, 1, "RC4", 128, 1, 12);
            QI = new ifQ("TLS_RSA_WITH_RC4_128_SHA", 5, 1, 2, "RC4", 128, 1, 12);
            Qu = new ifQ("TLS_DH_anon_WITH_RC4_128_MD5", 24, 9, 1, "RC4", 128, 1, 12);
            QC = new ifQ("TLS_RSA_WITH_AES_128_GCM_SHA256", 156, 1, 3, "AES-GCM", 128, 1, 12, 771);
            QW = new ifQ("TLS_RSA_WITH_AES_256_GCM_SHA384", 157, 1, 4, "AES-GCM", 256, 2, 12, 771);
            Qg = new ifQ("TLS_DHE_RSA_WITH_AES_128_GCM_SHA256", 158, 7, 3, "AES-GCM", 128, 1, 12, 771);
            Qs = new ifQ("TLS_DHE_RSA_WITH_AES_256_GCM_SHA384", 159, 7, 4, "AES-GCM", 256, 2, 12, 771);
            QX = new ifQ("TLS_DH_RSA_WITH_AES_128_GCM_SHA256", 160, 4, 3, "AES-GCM", 128, 1, 12, 771);
            Qm = new ifQ("TLS_DH_RSA_WITH_AES_256_GCM_SHA384", 161, 4, 4, "AES-GCM", 256, 2, 12, 771);
            QD = new ifQ("TLS_DHE_DSS_WITH_AES_128_GCM_SHA256", 162, 5, 3, "AES-GCM", 128, 1, 12, 771);
            QO = new ifQ("TLS_DHE_DSS_WITH_AES_256_GCM_SHA384", 163, 5, 4, "AES-GCM", 256, 2, 12, 771);
            QP = new ifQ("TLS_DH_DSS_WITH_AES_128_GCM_SHA256", 164, 3, 3, "AES-GCM", 128, 1, 12, 771);
            QT = new ifQ("TLS_DH_DSS_WITH_AES_256_GCM_SHA384", 165, 3, 4, "AES-GCM", 256, 2, 12, 771);
            Qk = new ifQ("TLS_DH_anon_WITH_AES_128_GCM_SHA256", 166, 9, 3, "AES-GCM", 128, 1, 12, 771);
            QJ = new ifQ("TLS_DH_anon_WITH_AES_256_GCM_SHA384", 167, 9, 4, "AES-GCM", 256, 2, 12, 771);
            // Elliptic-curve suites pass the named constants EE, Z, EV, Eu and Ex, which are the
            // codes 13, 11, 14, 12 and 15 that z() names.
            Qn = new ifQ("TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA", 49155, EE, 2, "3DES", 192, 1, 12, 769);
            QV = new ifQ("TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA", 49156, EE, 2, "AES", 128, 1, 12, 769);
            QR = new ifQ("TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA", 49157, EE, 2, "AES", 256, 1, 12, 769);
            Qy = new ifQ("TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA", 49160, Z, 2, "3DES", 192, 1, 12, 769);
            QF = new ifQ("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", 49161, Z, 2, "AES", 128, 1, 12, 769);
            Qz = new ifQ("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", 49162, Z, 2, "AES", 256, 1, 12, 769);
            aE = new ifQ("TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA", 49165, EV, 2, "3DES", 192, 1, 12, 769);
            aQ = new ifQ("TLS_ECDH_RSA_WITH_AES_128_CBC_SHA", 49166, EV, 2, "AES", 128, 1, 12, 769);
            aa = new ifQ("TLS_ECDH_RSA_WITH_AES_256_CBC_SHA", 49167, EV, 2, "AES", 256, 1, 12, 769);
            aH = new ifQ("TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", 49170, Eu, 2, "3DES", 192, 1, 12, 769);
            al = new ifQ("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", 49171, Eu, 2, "AES", 128, 1, 12, 769);
            ab = new ifQ("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", 49172, Eu, 2, "AES", 256, 1, 12, 769);
            aI = new ifQ("TLS_ECDH_ANON_WITH_3DES_EDE_CBC_SHA", 49175, Ex, 2, "3DES", 192, 1, 12, 769);
            au = new ifQ("TLS_ECDH_ANON_WITH_AES_128_CBC_SHA", 49176, Ex, 2, "AES", 128, 1, 12, 769);
            aC = new ifQ("TLS_ECDH_ANON_WITH_AES_256_CBC_SHA", 49177, Ex, 2, "AES", 256, 1, 12, 769);
            aW = new ifQ("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", 49187, Z, 3, "AES", 128, 1, 12, 771);
            ag = new ifQ("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", 49188, Z, 4, "AES", 256, 2, 12, 771);
            @as = new ifQ("TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256", 49189, EE, 3, "AES", 128, 1, 12, 771);
            aX = new ifQ("TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384", 49190, EE, 4, "AES", 256, 2, 12, 771);
            am = new ifQ("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", 49191, Eu, 3, "AES", 128, 1, 12, 771);
            aD = new ifQ("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384", 49192, Eu, 4, "AES", 256, 2, 12, 771);
            aO = new ifQ("TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256", 49193, EV, 3, "AES", 128, 1, 12, 771);
            aP = new ifQ("TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384", 49194, EV, 4, "AES", 256, 2, 12, 771);
            aT = new ifQ("TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", 49195, Z, 3, "AES-GCM", 128, 1, 12, 771);
            ak = new ifQ("TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", 49196, Z, 4, "AES-GCM", 256, 2, 12, 771);
            aJ = new ifQ("TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256", 49197, EE, 3, "AES-GCM", 128, 1, 12, 771);
            an = new ifQ("TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384", 49198, EE, 4, "AES-GCM", 256, 2, 12, 771);
            aV = new ifQ("TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", 49199, Eu, 3, "AES-GCM", 128, 1, 12, 771);
            aR = new ifQ("TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", 49200, Eu, 4, "AES-GCM", 256, 2, 12, 771);
            ay = new ifQ("TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256", 49201, EV, 3, "AES-GCM", 128, 1, 12, 771);
            aF = new ifQ("TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384", 49202, EV, 4, "AES-GCM", 256, 2, 12, 771);

            // Broadly ordered as: the three 772 suites, then the other GCM suites, the AES CBC
            // suites, 3DES, DES and RC4 suites, the export suites, and finally the anonymous
            // suites.
            var suites = new[] {
                Q, a, eaz, ak, aT, aV, aR, an, QW, QC, aJ, QO, Qs, aF, ay, Qg, QD, QX, Qm, QP, QT, ag, aW, aX, eba, ebi, aD, aP, H, ebd, am, ebm, @as, aO, C, ebk, Qz, ab, QR, ebb, aa, ebc, ebo, al, QF, QV, aQ, W, g, Qy, aH, Qn, aE, ebe, ebf, ebp, QQ, m, ebg, Qb, QI, ebh, P, QH, QJ, Qk, ebj, aC, ebl, ebn, au, F, aI, QE, Qa, Ql, Qu
            };

            defaultSuites.Clear();
            suitesById.Clear();
            foreach (var suite in suites) {
                // All ids in the array are distinct, so each suite gets its own entry.
                RBR.D(suitesById, suite.ie(), suite);
                // The mask tests bits 16 to 23 of the id; every id in the array has them clear, so
                // in effect only anonymous suites (iU) are kept out of defaultSuites, though they
                // remain reachable by id through suitesById.
                if ((suite.ie() & 16711680) == 0 && !suite.iU()) {
                    defaultSuites.Add(suite);
                }
            }
        }

        /// <summary>
        /// Label for any id: R()'s entry, e.g. "TLS_RSA_WITH_AES_128_CBC_SHA (0x002f)" for 47, or
        /// "Unknown (" + id + ")" when RHz.Lx holds for the looked-up value.
        /// </summary>
        internal static string w(int id) {
            var name = (string)RBR.K(suiteNames, id);
            if (RHz.Lx(name)) {
                name = "Unknown (" + id + ")";
            }

            return name;
        }

        /// <summary>
        /// Eighteen upper-case names. With recommendedOnly set, e(string, bool) and v(string, ...)
        /// drop any suite not named here, and since none of the three 772 suite names is listed,
        /// those suites are then always dropped.
        /// </summary>
        internal static RCi s() => [
            "TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA", "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", "TLS_RSA_WITH_3DES_EDE_CBC_SHA", "TLS_RSA_WITH_AES_128_CBC_SHA256", "TLS_RSA_WITH_AES_128_GCM_SHA256", "TLS_RSA_WITH_AES_256_CBC_SHA", "TLS_RSA_WITH_AES_256_CBC_SHA256", "TLS_RSA_WITH_AES_256_GCM_SHA384"
        ];

        /// <summary>
        /// Display labels keyed by numeric id, each the suite name followed by its id in hex. The
        /// table covers many ids that have no suite object in this class, including values above
        /// 0xFFFF, so w(int) can label ids that Y and v(int, bool) cannot resolve.
        /// </summary>
        internal static Hashtable R() {
            var table = new Hashtable();

            RBR.D(table, 1, "TLS_RSA_WITH_NULL_MD5 (0x0001)");
            RBR.D(table, 2, "TLS_RSA_WITH_NULL_SHA (0x0002)");
            RBR.D(table, 3, "TLS_RSA_EXPORT_WITH_RC4_40_MD5 (0x0003)");
            RBR.D(table, 4, "TLS_RSA_WITH_RC4_128_MD5 (0x0004)");
            RBR.D(table, 5, "TLS_RSA_WITH_RC4_128_SHA (0x0005)");
            RBR.D(table, 6, "TLS_RSA_EXPORT_WITH_RC2_CBC_40_MD5 (0x0006)");
            RBR.D(table, 7, "TLS_RSA_WITH_IDEA_CBC_SHA (0x0007)");
            RBR.D(table, 8, "TLS_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0008)");
            RBR.D(table, 9, "TLS_RSA_WITH_DES_CBC_SHA (0x0009)");
            RBR.D(table, 10, "TLS_RSA_WITH_3DES_EDE_CBC_SHA (0x000a)");
            RBR.D(table, 11, "TLS_DH_DSS_EXPORT_WITH_DES40_CBC_SHA (0x000b)");
            RBR.D(table, 12, "TLS_DH_DSS_WITH_DES_CBC_SHA (0x000c)");
            RBR.D(table, 13, "TLS_DH_DSS_WITH_3DES_EDE_CBC_SHA (0x000d)");
            RBR.D(table, 14, "TLS_DH_RSA_EXPORT_WITH_DES40_CBC_SHA (0x000e)");
            RBR.D(table, 15, "TLS_DH_RSA_WITH_DES_CBC_SHA (0x000f)");
            RBR.D(table, 16, "TLS_DH_RSA_WITH_3DES_EDE_CBC_SHA (0x0010)");
            RBR.D(table, 17, "TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA (0x0011)");
            RBR.D(table, 18, "TLS_DHE_DSS_WITH_DES_CBC_SHA (0x0012)");
            RBR.D(table, 19, "TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA (0x0013)");
            RBR.D(table, 20, "TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0014)");
            RBR.D(table, 21, "TLS_DHE_RSA_WITH_DES_CBC_SHA (0x0015)");
            RBR.D(table, 22, "TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA (0x0016)");
            RBR.D(table, 23, "TLS_DH_anon_EXPORT_WITH_RC4_40_MD5 (0x0017)");
            RBR.D(table, 24, "TLS_DH_anon_WITH_RC4_128_MD5 (0x0018)");
            RBR.D(table, 25, "TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA (0x0019)");
            RBR.D(table, 26, "TLS_DH_anon_WITH_DES_CBC_SHA (0x001a)");
            RBR.D(table, 27, "TLS_DH_anon_WITH_3DES_EDE_CBC_SHA (0x001b)");
            RBR.D(table, 28, "SSL_FORTEZZA_KEA_WITH_NULL_SHA (0x001c)");
            RBR.D(table, 29, "SSL_FORTEZZA_KEA_WITH_FORTEZZA_CBC_SHA (0x001d)");
            RBR.D(table, 30, "TLS_KRB5_WITH_DES_CBC_SHA (0x001e)");
            RBR.D(table, 31, "TLS_KRB5_WITH_3DES_EDE_CBC_SHA (0x001f)");
            RBR.D(table, 32, "TLS_KRB5_WITH_RC4_128_SHA (0x0020)");
            RBR.D(table, 33, "TLS_KRB5_WITH_IDEA_CBC_SHA (0x0021)");
            RBR.D(table, 34, "TLS_KRB5_WITH_DES_CBC_MD5 (0x0022)");
            RBR.D(table, 35, "TLS_KRB5_WITH_3DES_EDE_CBC_MD5 (0x0023)");
            RBR.D(table, 36, "TLS_KRB5_WITH_RC4_128_MD5 (0x0024)");
            RBR.D(table, 37, "TLS_KRB5_WITH_IDEA_CBC_MD5 (0x0025)");
            RBR.D(table, 38, "TLS_KRB5_EXPORT_WITH_DES_CBC_40_SHA (0x0026)");
            RBR.D(table, 39, "TLS_KRB5_EXPORT_WITH_RC2_CBC_40_SHA (0x0027)");
            RBR.D(table, 40, "TLS_KRB5_EXPORT_WITH_RC4_40_SHA (0x0028)");
            RBR.D(table, 41, "TLS_KRB5_EXPORT_WITH_DES_CBC_40_MD5 (0x0029)");
            RBR.D(table, 42, "TLS_KRB5_EXPORT_WITH_RC2_CBC_40_MD5 (0x002a)");
            RBR.D(table, 43, "TLS_KRB5_EXPORT_WITH_RC4_40_MD5 (0x002b)");
            RBR.D(table, 44, "TLS_PSK_WITH_NULL_SHA (0x002c)");
            RBR.D(table, 45, "TLS_DHE_PSK_WITH_NULL_SHA (0x002d)");
            RBR.D(table, 46, "TLS_RSA_PSK_WITH_NULL_SHA (0x002e)");
            RBR.D(table, 47, "TLS_RSA_WITH_AES_128_CBC_SHA (0x002f)");
            RBR.D(table, 48, "TLS_DH_DSS_WITH_AES_128_CBC_SHA (0x0030)");
            RBR.D(table, 49, "TLS_DH_RSA_WITH_AES_128_CBC_SHA (0x0031)");
            RBR.D(table, 50, "TLS_DHE_DSS_WITH_AES_128_CBC_SHA (0x0032)");
            RBR.D(table, 51, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA (0x0033)");
            RBR.D(table, 52, "TLS_DH_anon_WITH_AES_128_CBC_SHA (0x0034)");
            RBR.D(table, 53, "TLS_RSA_WITH_AES_256_CBC_SHA (0x0035)");
            RBR.D(table, 54, "TLS_DH_DSS_WITH_AES_256_CBC_SHA (0x0036)");
            RBR.D(table, 55, "TLS_DH_RSA_WITH_AES_256_CBC_SHA (0x0037)");
            RBR.D(table, 56, "TLS_DHE_DSS_WITH_AES_256_CBC_SHA (0x0038)");
            RBR.D(table, 57, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA (0x0039)");
            RBR.D(table, 58, "TLS_DH_anon_WITH_AES_256_CBC_SHA (0x003a)");
            RBR.D(table, 59, "TLS_RSA_WITH_NULL_SHA256 (0x003b)");
            RBR.D(table, 60, "TLS_RSA_WITH_AES_128_CBC_SHA256 (0x003c)");
            RBR.D(table, 61, "TLS_RSA_WITH_AES_256_CBC_SHA256 (0x003d)");
            RBR.D(table, 62, "TLS_DH_DSS_WITH_AES_128_CBC_SHA256 (0x003e)");
            RBR.D(table, 63, "TLS_DH_RSA_WITH_AES_128_CBC_SHA256 (0x003f)");
            RBR.D(table, 64, "TLS_DHE_DSS_WITH_AES_128_CBC_SHA256 (0x0040)");
            RBR.D(table, 65, "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0041)");
            RBR.D(table, 66, "TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0042)");
            RBR.D(table, 67, "TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0043)");
            RBR.D(table, 68, "TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0044)");
            RBR.D(table, 69, "TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0045)");
            RBR.D(table, 70, "TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA (0x0046)");
            RBR.D(table, 96, "TLS_RSA_EXPORT1024_WITH_RC4_56_MD5 (0x0060)");
            RBR.D(table, 97, "TLS_RSA_EXPORT1024_WITH_RC2_CBC_56_MD5 (0x0061)");
            RBR.D(table, 98, "TLS_RSA_EXPORT1024_WITH_DES_CBC_SHA (0x0062)");
            RBR.D(table, 99, "TLS_DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA (0x0063)");
            RBR.D(table, 100, "TLS_RSA_EXPORT1024_WITH_RC4_56_SHA (0x0064)");
            RBR.D(table, 101, "TLS_DHE_DSS_EXPORT1024_WITH_RC4_56_SHA (0x0065)");
            RBR.D(table, 102, "TLS_DHE_DSS_WITH_RC4_128_SHA (0x0066)");
            RBR.D(table, 103, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA256 (0x0067)");
            RBR.D(table, 104, "TLS_DH_DSS_WITH_AES_256_CBC_SHA256 (0x0068)");
            RBR.D(table, 105, "TLS_DH_RSA_WITH_AES_256_CBC_SHA256 (0x0069)");
            RBR.D(table, 106, "TLS_DHE_DSS_WITH_AES_256_CBC_SHA256 (0x006a)");
            RBR.D(table, 107, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA256 (0x006b)");
            RBR.D(table, 108, "TLS_DH_anon_WITH_AES_128_CBC_SHA256 (0x006c)");
            RBR.D(table, 109, "TLS_DH_anon_WITH_AES_256_CBC_SHA256 (0x006d)");
            RBR.D(table, 128, "TLS_GOSTR341094_WITH_28147_CNT_IMIT (0x0080)");
            RBR.D(table, 129, "TLS_GOSTR341001_WITH_28147_CNT_IMIT (0x0081)");
            RBR.D(table, 130, "TLS_GOSTR341094_WITH_NULL_GOSTR3411 (0x0082)");
            RBR.D(table, 131, "TLS_GOSTR341001_WITH_NULL_GOSTR3411 (0x0083)");
            RBR.D(table, 132, "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0084)");
            RBR.D(table, 133, "TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0085)");
            RBR.D(table, 134, "TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0086)");
            RBR.D(table, 135, "TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0087)");
            RBR.D(table, 136, "TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0088)");
            RBR.D(table, 137, "TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA (0x0089)");
            RBR.D(table, 138, "TLS_PSK_WITH_RC4_128_SHA (0x008a)");
            RBR.D(table, 139, "TLS_PSK_WITH_3DES_EDE_CBC_SHA (0x008b)");
            RBR.D(table, 140, "TLS_PSK_WITH_AES_128_CBC_SHA (0x008c)");
            RBR.D(table, 141, "TLS_PSK_WITH_AES_256_CBC_SHA (0x008d)");
            RBR.D(table, 142, "TLS_DHE_PSK_WITH_RC4_128_SHA (0x008e)");
            RBR.D(table, 143, "TLS_DHE_PSK_WITH_3DES_EDE_CBC_SHA (0x008f)");
            RBR.D(table, 144, "TLS_DHE_PSK_WITH_AES_128_CBC_SHA (0x0090)");
            RBR.D(table, 145, "TLS_DHE_PSK_WITH_AES_256_CBC_SHA (0x0091)");
            RBR.D(table, 146, "TLS_RSA_PSK_WITH_RC4_128_SHA (0x0092)");
            RBR.D(table, 147, "TLS_RSA_PSK_WITH_3DES_EDE_CBC_SHA (0x0093)");
            RBR.D(table, 148, "TLS_RSA_PSK_WITH_AES_128_CBC_SHA (0x0094)");
            RBR.D(table, 149, "TLS_RSA_PSK_WITH_AES_256_CBC_SHA (0x0095)");
            RBR.D(table, 150, "TLS_RSA_WITH_SEED_CBC_SHA (0x0096)");
            RBR.D(table, 151, "TLS_DH_DSS_WITH_SEED_CBC_SHA (0x0097)");
            RBR.D(table, 152, "TLS_DH_RSA_WITH_SEED_CBC_SHA (0x0098)");
            RBR.D(table, 153, "TLS_DHE_DSS_WITH_SEED_CBC_SHA (0x0099)");
            RBR.D(table, 154, "TLS_DHE_RSA_WITH_SEED_CBC_SHA (0x009a)");
            RBR.D(table, 155, "TLS_DH_anon_WITH_SEED_CBC_SHA (0x009b)");
            RBR.D(table, 156, "TLS_RSA_WITH_AES_128_GCM_SHA256 (0x009c)");
            RBR.D(table, 157, "TLS_RSA_WITH_AES_256_GCM_SHA384 (0x009d)");
            RBR.D(table, 158, "TLS_DHE_RSA_WITH_AES_128_GCM_SHA256 (0x009e)");
            RBR.D(table, 159, "TLS_DHE_RSA_WITH_AES_256_GCM_SHA384 (0x009f)");
            RBR.D(table, 160, "TLS_DH_RSA_WITH_AES_128_GCM_SHA256 (0x00a0)");
            RBR.D(table, 161, "TLS_DH_RSA_WITH_AES_256_GCM_SHA384 (0x00a1)");
            RBR.D(table, 162, "TLS_DHE_DSS_WITH_AES_128_GCM_SHA256 (0x00a2)");
            RBR.D(table, 163, "TLS_DHE_DSS_WITH_AES_256_GCM_SHA384 (0x00a3)");
            RBR.D(table, 164, "TLS_DH_DSS_WITH_AES_128_GCM_SHA256 (0x00a4)");
            RBR.D(table, 165, "TLS_DH_DSS_WITH_AES_256_GCM_SHA384 (0x00a5)");
            RBR.D(table, 166, "TLS_DH_anon_WITH_AES_128_GCM_SHA256 (0x00a6)");
            RBR.D(table, 167, "TLS_DH_anon_WITH_AES_256_GCM_SHA384 (0x00a7)");
            RBR.D(table, 168, "TLS_PSK_WITH_AES_128_GCM_SHA256 (0x00a8)");
            RBR.D(table, 169, "TLS_PSK_WITH_AES_256_GCM_SHA384 (0x00a9)");
            RBR.D(table, 170, "TLS_DHE_PSK_WITH_AES_128_GCM_SHA256 (0x00aa)");
            RBR.D(table, 171, "TLS_DHE_PSK_WITH_AES_256_GCM_SHA384 (0x00ab)");
            RBR.D(table, 172, "TLS_RSA_PSK_WITH_AES_128_GCM_SHA256 (0x00ac)");
            RBR.D(table, 173, "TLS_RSA_PSK_WITH_AES_256_GCM_SHA384 (0x00ad)");
            RBR.D(table, 174, "TLS_PSK_WITH_AES_128_CBC_SHA256 (0x00ae)");
            RBR.D(table, 175, "TLS_PSK_WITH_AES_256_CBC_SHA384 (0x00af)");
            RBR.D(table, 176, "TLS_PSK_WITH_NULL_SHA256 (0x00b0)");
            RBR.D(table, 177, "TLS_PSK_WITH_NULL_SHA384 (0x00b1)");
            RBR.D(table, 178, "TLS_DHE_PSK_WITH_AES_128_CBC_SHA256 (0x00b2)");
            RBR.D(table, 179, "TLS_DHE_PSK_WITH_AES_256_CBC_SHA384 (0x00b3)");
            RBR.D(table, 180, "TLS_DHE_PSK_WITH_NULL_SHA256 (0x00b4)");
            RBR.D(table, 181, "TLS_DHE_PSK_WITH_NULL_SHA384 (0x00b5)");
            RBR.D(table, 182, "TLS_RSA_PSK_WITH_AES_128_CBC_SHA256 (0x00b6)");
            RBR.D(table, 183, "TLS_RSA_PSK_WITH_AES_256_CBC_SHA384 (0x00b7)");
            RBR.D(table, 184, "TLS_RSA_PSK_WITH_NULL_SHA256 (0x00b8)");
            RBR.D(table, 185, "TLS_RSA_PSK_WITH_NULL_SHA384 (0x00b9)");
            RBR.D(table, 186, "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00ba)");
            RBR.D(table, 187, "TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bb)");
            RBR.D(table, 188, "TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00bc)");
            RBR.D(table, 189, "TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bd)");
            RBR.D(table, 190, "TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00be)");
            RBR.D(table, 191, "TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA256 (0x00bf)");
            RBR.D(table, 192, "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c0)");
            RBR.D(table, 193, "TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c1)");
            RBR.D(table, 194, "TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c2)");
            RBR.D(table, 195, "TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c3)");
            RBR.D(table, 196, "TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c4)");
            RBR.D(table, 197, "TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA256 (0x00c5)");
            RBR.D(table, 49153, "TLS_ECDH_ECDSA_WITH_NULL_SHA (0xc001)");
            RBR.D(table, 49154, "TLS_ECDH_ECDSA_WITH_RC4_128_SHA (0xc002)");
            RBR.D(table, 49155, "TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc003)");
            RBR.D(table, 49156, "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA (0xc004)");
            RBR.D(table, 49157, "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA (0xc005)");
            RBR.D(table, 49158, "TLS_ECDHE_ECDSA_WITH_NULL_SHA (0xc006)");
            RBR.D(table, 49159, "TLS_ECDHE_ECDSA_WITH_RC4_128_SHA (0xc007)");
            RBR.D(table, 49160, "TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc008)");
            RBR.D(table, 49161, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA (0xc009)");
            RBR.D(table, 49162, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA (0xc00a)");
            RBR.D(table, 49163, "TLS_ECDH_RSA_WITH_NULL_SHA (0xc00b)");
            RBR.D(table, 49164, "TLS_ECDH_RSA_WITH_RC4_128_SHA (0xc00c)");
            RBR.D(table, 49165, "TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA (0xc00d)");
            RBR.D(table, 49166, "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA (0xc00e)");
            RBR.D(table, 49167, "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA (0xc00f)");
            RBR.D(table, 49168, "TLS_ECDHE_RSA_WITH_NULL_SHA (0xc010)");
            RBR.D(table, 49169, "TLS_ECDHE_RSA_WITH_RC4_128_SHA (0xc011)");
            RBR.D(table, 49170, "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA (0xc012)");
            RBR.D(table, 49171, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA (0xc013)");
            RBR.D(table, 49172, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA (0xc014)");
            RBR.D(table, 49173, "TLS_ECDH_anon_WITH_NULL_SHA (0xc015)");
            RBR.D(table, 49174, "TLS_ECDH_anon_WITH_RC4_128_SHA (0xc016)");
            RBR.D(table, 49175, "TLS_ECDH_anon_WITH_3DES_EDE_CBC_SHA (0xc017)");
            RBR.D(table, 49176, "TLS_ECDH_anon_WITH_AES_128_CBC_SHA (0xc018)");
            RBR.D(table, 49177, "TLS_ECDH_anon_WITH_AES_256_CBC_SHA (0xc019)");
            RBR.D(table, 49178, "TLS_SRP_SHA_WITH_3DES_EDE_CBC_SHA (0xc01a)");
            RBR.D(table, 49179, "TLS_SRP_SHA_RSA_WITH_3DES_EDE_CBC_SHA (0xc01b)");
            RBR.D(table, 49180, "TLS_SRP_SHA_DSS_WITH_3DES_EDE_CBC_SHA (0xc01c)");
            RBR.D(table, 49181, "TLS_SRP_SHA_WITH_AES_128_CBC_SHA (0xc01d)");
            RBR.D(table, 49182, "TLS_SRP_SHA_RSA_WITH_AES_128_CBC_SHA (0xc01e)");
            RBR.D(table, 49183, "TLS_SRP_SHA_DSS_WITH_AES_128_CBC_SHA (0xc01f)");
            RBR.D(table, 49184, "TLS_SRP_SHA_WITH_AES_256_CBC_SHA (0xc020)");
            RBR.D(table, 49185, "TLS_SRP_SHA_RSA_WITH_AES_256_CBC_SHA (0xc021)");
            RBR.D(table, 49186, "TLS_SRP_SHA_DSS_WITH_AES_256_CBC_SHA (0xc022)");
            RBR.D(table, 49187, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 (0xc023)");
            RBR.D(table, 49188, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 (0xc024)");
            RBR.D(table, 49189, "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256 (0xc025)");
            RBR.D(table, 49190, "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384 (0xc026)");
            RBR.D(table, 49191, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 (0xc027)");
            RBR.D(table, 49192, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384 (0xc028)");
            RBR.D(table, 49193, "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256 (0xc029)");
            RBR.D(table, 49194, "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384 (0xc02a)");
            RBR.D(table, 49195, "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02b)");
            RBR.D(table, 49196, "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02c)");
            RBR.D(table, 49197, "TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02d)");
            RBR.D(table, 49198, "TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02e)");
            RBR.D(table, 49199, "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 (0xc02f)");
            RBR.D(table, 49200, "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 (0xc030)");
            RBR.D(table, 49201, "TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256 (0xc031)");
            RBR.D(table, 49202, "TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384 (0xc032)");
            RBR.D(table, 49203, "TLS_ECDHE_PSK_WITH_RC4_128_SHA (0xc033)");
            RBR.D(table, 49204, "TLS_ECDHE_PSK_WITH_3DES_EDE_CBC_SHA (0xc034)");
            RBR.D(table, 49205, "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA (0xc035)");
            RBR.D(table, 49206, "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA (0xc036)");
            RBR.D(table, 49207, "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA256 (0xc037)");
            RBR.D(table, 49208, "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA384 (0xc038)");
            RBR.D(table, 49209, "TLS_ECDHE_PSK_WITH_NULL_SHA (0xc039)");
            RBR.D(table, 49210, "TLS_ECDHE_PSK_WITH_NULL_SHA256 (0xc03a)");
            RBR.D(table, 49211, "TLS_ECDHE_PSK_WITH_NULL_SHA384 (0xc03b)");
            RBR.D(table, 49212, "TLS_RSA_WITH_ARIA_128_CBC_SHA256 (0xc03c)");
            RBR.D(table, 49213, "TLS_RSA_WITH_ARIA_256_CBC_SHA384 (0xc03d)");
            RBR.D(table, 49214, "TLS_DH_DSS_WITH_ARIA_128_CBC_SHA256 (0xc03e)");
            RBR.D(table, 49215, "TLS_DH_DSS_WITH_ARIA_256_CBC_SHA384 (0xc03f)");
            RBR.D(table, 49216, "TLS_DH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc040)");
            RBR.D(table, 49217, "TLS_DH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc041)");
            RBR.D(table, 49218, "TLS_DHE_DSS_WITH_ARIA_128_CBC_SHA256 (0xc042)");
            RBR.D(table, 49219, "TLS_DHE_DSS_WITH_ARIA_256_CBC_SHA384 (0xc043)");
            RBR.D(table, 49220, "TLS_DHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc044)");
            RBR.D(table, 49221, "TLS_DHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc045)");
            RBR.D(table, 49222, "TLS_DH_anon_WITH_ARIA_128_CBC_SHA256 (0xc046)");
            RBR.D(table, 49223, "TLS_DH_anon_WITH_ARIA_256_CBC_SHA384 (0xc047)");
            RBR.D(table, 49224, "TLS_ECDHE_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc048)");
            RBR.D(table, 49225, "TLS_ECDHE_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc049)");
            RBR.D(table, 49226, "TLS_ECDH_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc04a)");
            RBR.D(table, 49227, "TLS_ECDH_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc04b)");
            RBR.D(table, 49228, "TLS_ECDHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04c)");
            RBR.D(table, 49229, "TLS_ECDHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04d)");
            RBR.D(table, 49230, "TLS_ECDH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04e)");
            RBR.D(table, 49231, "TLS_ECDH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04f)");
            RBR.D(table, 49232, "TLS_RSA_WITH_ARIA_128_GCM_SHA256 (0xc050)");
            RBR.D(table, 49233, "TLS_RSA_WITH_ARIA_256_GCM_SHA384 (0xc051)");
            RBR.D(table, 49234, "TLS_DHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc052)");
            RBR.D(table, 49235, "TLS_DHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc053)");
            RBR.D(table, 49236, "TLS_DH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc054)");
            RBR.D(table, 49237, "TLS_DH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc055)");
            RBR.D(table, 49238, "TLS_DHE_DSS_WITH_ARIA_128_GCM_SHA256 (0xc056)");
            RBR.D(table, 49239, "TLS_DHE_DSS_WITH_ARIA_256_GCM_SHA384 (0xc057)");
            RBR.D(table, 49240, "TLS_DH_DSS_WITH_ARIA_128_GCM_SHA256 (0xc058)");
            RBR.D(table, 49241, "TLS_DH_DSS_WITH_ARIA_256_GCM_SHA384 (0xc059)");
            RBR.D(table, 49242, "TLS_DH_anon_WITH_ARIA_128_GCM_SHA256 (0xc05a)");
            RBR.D(table, 49243, "TLS_DH_anon_WITH_ARIA_256_GCM_SHA384 (0xc05b)");
            RBR.D(table, 49244, "TLS_ECDHE_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05c)");
            RBR.D(table, 49245, "TLS_ECDHE_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05d)");
            RBR.D(table, 49246, "TLS_ECDH_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05e)");
            RBR.D(table, 49247, "TLS_ECDH_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05f)");
            RBR.D(table, 49248, "TLS_ECDHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc060)");
            RBR.D(table, 49249, "TLS_ECDHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc061)");
            RBR.D(table, 49250, "TLS_ECDH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc062)");
            RBR.D(table, 49251, "TLS_ECDH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc063)");
            RBR.D(table, 49252, "TLS_PSK_WITH_ARIA_128_CBC_SHA256 (0xc064)");
            RBR.D(table, 49253, "TLS_PSK_WITH_ARIA_256_CBC_SHA384 (0xc065)");
            RBR.D(table, 49254, "TLS_DHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc066)");
            RBR.D(table, 49255, "TLS_DHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc067)");
            RBR.D(table, 49256, "TLS_RSA_PSK_WITH_ARIA_128_CBC_SHA256 (0xc068)");
            RBR.D(table, 49257, "TLS_RSA_PSK_WITH_ARIA_256_CBC_SHA384 (0xc069)");
            RBR.D(table, 49258, "TLS_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06a)");
            RBR.D(table, 49259, "TLS_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06b)");
            RBR.D(table, 49260, "TLS_DHE_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06c)");
            RBR.D(table, 49261, "TLS_DHE_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06d)");
            RBR.D(table, 49262, "TLS_RSA_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06e)");
            RBR.D(table, 49263, "TLS_RSA_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06f)");
            RBR.D(table, 49264, "TLS_ECDHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc070)");
            RBR.D(table, 49265, "TLS_ECDHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc071)");
            RBR.D(table, 49266, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc072)");
            RBR.D(table, 49267, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc073)");
            RBR.D(table, 49268, "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc074)");
            RBR.D(table, 49269, "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc075)");
            RBR.D(table, 49270, "TLS_ECDHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc076)");
            RBR.D(table, 49271, "TLS_ECDHE_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc077)");
            RBR.D(table, 49272, "TLS_ECDH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc078)");
            RBR.D(table, 49273, "TLS_ECDH_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc079)");
            RBR.D(table, 49274, "TLS_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07a)");
            RBR.D(table, 49275, "TLS_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07b)");
            RBR.D(table, 49276, "TLS_DHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07c)");
            RBR.D(table, 49277, "TLS_DHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07d)");
            RBR.D(table, 49278, "TLS_DH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07e)");
            RBR.D(table, 49279, "TLS_DH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07f)");
            RBR.D(table, 49280, "TLS_DHE_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc080)");
            RBR.D(table, 49281, "TLS_DHE_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc081)");
            RBR.D(table, 49282, "TLS_DH_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc082)");
            RBR.D(table, 49283, "TLS_DH_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc083)");
            RBR.D(table, 49284, "TLS_DH_anon_WITH_CAMELLIA_128_GCM_SHA256 (0xc084)");
            RBR.D(table, 49285, "TLS_DH_anon_WITH_CAMELLIA_256_GCM_SHA384 (0xc085)");
            RBR.D(table, 49286, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc086)");
            RBR.D(table, 49287, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc087)");
            RBR.D(table, 49288, "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc088)");
            RBR.D(table, 49289, "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc089)");
            RBR.D(table, 49290, "TLS_ECDHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08a)");
            RBR.D(table, 49291, "TLS_ECDHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08b)");
            RBR.D(table, 49292, "TLS_ECDH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08c)");
            RBR.D(table, 49293, "TLS_ECDH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08d)");
            RBR.D(table, 49294, "TLS_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc08e)");
            RBR.D(table, 49295, "TLS_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc08f)");
            RBR.D(table, 49296, "TLS_DHE_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc090)");
            RBR.D(table, 49297, "TLS_DHE_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc091)");
            RBR.D(table, 49298, "TLS_RSA_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc092)");
            RBR.D(table, 49299, "TLS_RSA_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc093)");
            RBR.D(table, 49300, "TLS_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc094)");
            RBR.D(table, 49301, "TLS_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc095)");
            RBR.D(table, 49302, "TLS_DHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc096)");
            RBR.D(table, 49303, "TLS_DHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc097)");
            RBR.D(table, 49304, "TLS_RSA_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc098)");
            RBR.D(table, 49305, "TLS_RSA_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc099)");
            RBR.D(table, 49306, "TLS_ECDHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc09a)");
            RBR.D(table, 49307, "TLS_ECDHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc09b)");
            RBR.D(table, 49308, "TLS_RSA_WITH_AES_128_CCM (0xc09c)");
            RBR.D(table, 49309, "TLS_RSA_WITH_AES_256_CCM (0xc09d)");
            RBR.D(table, 49310, "TLS_DHE_RSA_WITH_AES_128_CCM (0xc09e)");
            RBR.D(table, 49311, "TLS_DHE_RSA_WITH_AES_256_CCM (0xc09f)");
            RBR.D(table, 49312, "TLS_RSA_WITH_AES_128_CCM_8 (0xc0a0)");
            RBR.D(table, 49313, "TLS_RSA_WITH_AES_256_CCM_8 (0xc0a1)");
            RBR.D(table, 49314, "TLS_DHE_RSA_WITH_AES_128_CCM_8 (0xc0a2)");
            RBR.D(table, 49315, "TLS_DHE_RSA_WITH_AES_256_CCM_8 (0xc0a3)");
            RBR.D(table, 49316, "TLS_PSK_WITH_AES_128_CCM (0xc0a4)");
            RBR.D(table, 49317, "TLS_PSK_WITH_AES_256_CCM (0xc0a5)");
            RBR.D(table, 49318, "TLS_DHE_PSK_WITH_AES_128_CCM (0xc0a6)");
            RBR.D(table, 49319, "TLS_DHE_PSK_WITH_AES_256_CCM (0xc0a7)");
            RBR.D(table, 49320, "TLS_PSK_WITH_AES_128_CCM_8 (0xc0a8)");
            RBR.D(table, 49321, "TLS_PSK_WITH_AES_256_CCM_8 (0xc0a9)");
            RBR.D(table, 49322, "TLS_PSK_DHE_WITH_AES_128_CCM_8 (0xc0aa)");
            RBR.D(table, 49323, "TLS_PSK_DHE_WITH_AES_256_CCM_8 (0xc0ab)");
            RBR.D(table, 49324, "TLS_ECDHE_ECDSA_WITH_AES_128_CCM (0xc0ac)");
            RBR.D(table, 49325, "TLS_ECDHE_ECDSA_WITH_AES_256_CCM (0xc0ad)");
            RBR.D(table, 49326, "TLS_ECDHE_ECDSA_WITH_AES_128_CCM_8 (0xc0ae)");
            RBR.D(table, 49327, "TLS_ECDHE_ECDSA_WITH_AES_256_CCM_8 (0xc0af)");
            RBR.D(table, 52243, "TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc13)");
            RBR.D(table, 52244, "TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc14)");
            RBR.D(table, 52245, "TLS_DHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc15)");
            RBR.D(table, 65278, "SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xfefe)");
            RBR.D(table, 65279, "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xfeff)");
            RBR.D(table, 65504, "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xffe0)");
            RBR.D(table, 65505, "SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xffe1)");
            // These keys are above 0xFFFF, so they can never collide with the two-byte ids above
            // them.
            RBR.D(table, 65664, "SSL2_RC4_128_WITH_MD5 (0x010080)");
            RBR.D(table, 131200, "SSL2_RC4_128_EXPORT40_WITH_MD5 (0x020080)");
            RBR.D(table, 196736, "SSL2_RC2_128_CBC_WITH_MD5 (0x030080)");
            RBR.D(table, 262272, "SSL2_RC2_128_CBC_EXPORT40_WITH_MD5 (0x040080)");
            RBR.D(table, 327808, "SSL2_IDEA_128_CBC_WITH_MD5 (0x050080)");
            RBR.D(table, 393280, "SSL2_DES_64_CBC_WITH_MD5 (0x060040)");
            RBR.D(table, 458944, "SSL2_DES_192_EDE3_CBC_WITH_MD5 (0x0700c0)");
            RBR.D(table, 4865, "TLS_AES_128_GCM_SHA256 (0x1301)");
            RBR.D(table, 4866, "TLS_AES_256_GCM_SHA384 (0x1302)");
            RBR.D(table, 4867, "TLS_CHACHA20_POLY1305_SHA256 (0x1303)");
            RBR.D(table, 4868, "TLS_AES_256_GCM_SHA384 (0x1304)");
            RBR.D(table, 4869, "TLS_AES_128_GCM_SHA256 (0x1305)");

            return table;
        }

        /// <summary>
        /// Short form for suites without a stated version; it forwards 768 as minVersion.
        /// </summary>
        public ifQ(string name, int id, int exchange, int mac, string cipher, int keyBits, int prf, int verifyLength) : this(name, id, exchange, mac, cipher, keyBits, prf, verifyLength, 768) { }

        /// <summary>
        /// Stores descriptive data only; no cipher, MAC or transform exists until c() runs, which
        /// is why the shared suite objects cannot encrypt.
        /// </summary>
        public ifQ(string name, int id, int exchange, int mac, string cipher, int keyBits, int prf, int verifyLength, int version) {
            suiteName = name;
            suiteId = id;
            keyExchange = exchange;
            macAlgorithm = mac;
            prfAlgorithm = prf;
            verifyDataLength = verifyLength;
            cipherName = cipher;
            // Bits become bytes by integer division, e.g. 192 for 3DES gives 24 and the 40 of the
            // export suites gives 5.
            keyLength = keyBits / 8;

            minVersion = version;
        }

        /// <summary>
        /// Prepares an instance for use: builds the cipher from cipherName, configures it for one
        /// of two paths, then builds the MAC. A null cipher raises YV naming the cipher, so a suite
        /// whose cipher cannot be created fails here rather than on first encryption.
        /// </summary>
        public void c(bool useNative) {
            algorithm = CreateCipher(cipherName, useNative);
            if (algorithm == null) {
                throw new YV("Cipher Algorithm '" + cipherName + "' not supported");
            }

            // Ciphers that are not jO are set to CBC with PaddingMode.None, so callers of p and n
            // must hand over whole, already padded blocks; a jO cipher that is also isw receives
            // I(true) instead.
            if (!im()) {
                Yx.X(algorithm, CipherMode.CBC);
                Yx.w(algorithm, PaddingMode.None);
            } else if (algorithm is isw) {
                ((isw)(object)algorithm).I(true);
            }

            // The MAC comes from the same code-to-name mapping that the static helpers use.
            hmac = iB();
        }

        /// <summary>
        /// f() returns the live cipher object, so changes made through it affect later calls to p,
        /// n and the transforms created after them.
        /// </summary>
        public string T() => cipherName;
        public SymmetricAlgorithm f() => algorithm;

        /// <summary>
        /// A byte count from dividing Yx.D's value for the MAC by 8; it needs hmac, so only
        /// prepared instances can answer.
        /// </summary>
        public int w() => Yx.D(hmac) / 8;
        /// <summary>
        /// SymmetricAlgorithm.BlockSize is in bits; Y() divides it by 8 to get bytes.
        /// </summary>
        public int e() => algorithm.BlockSize;
        public int U() => keyLength;

        /// <summary>
        /// Export suites (iA) report 16, or 8 when the cipher is "DES", and all others report
        /// keyLength. For example, TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA has keyLength 5 but
        /// returns 8, while TLS_RSA_WITH_AES_256_CBC_SHA returns 32.
        /// </summary>
        public int D() {
            if (iA()) {
                if (!cipherName.Equals("DES")) {
                    return Ek;
                }

                return 8;
            }

            return U();
        }

        /// <summary>
        /// Returns 12 for the ids u, E and V; otherwise the block size in bytes, e.g. 16 when
        /// BlockSize is 128 and 8 when it is 64. The fallback needs the cipher built by c().
        /// </summary>
        public int Y() {
            if (suiteId == u || suiteId == E || suiteId == V) {
                return Eu;
            }

            return e() / 8;
        }

        public int B() => keyExchange;

        /// <summary>
        /// Display name for the key exchange code; codes outside these cases, such as 0 for the
        /// three 772 suites, give null.
        /// </summary>
        public string z() => keyExchange switch {
            1 or 2       => "RSA",
            3 or 4       => "DH",
            13 or 14     => "ECDH",
            5 or 6 or 7 or 8 => "DH Ephemeral",
            11                => "ECDH Ephemeral ECDSA",
            12                => "ECDH Ephemeral RSA",
            9 or 10           => "DH Anonymous",
            15                => "ECDH Anonymous",
            _                 => null
        };

        /// <summary>
        /// Loads the key, and the IV only when iv is non-null and non-empty; an empty or null iv
        /// leaves whatever IV the cipher already has. Call this before the first ik() or iV(),
        /// because those transforms are created once and then reused.
        /// </summary>
        public void h(byte[] key, byte[] iv) {
            if (iv != null && iv.Length != 0) {
                Yx.n(algorithm, iv);
            }

            Yx.Y(algorithm, key);
        }

        public byte[] @is() => Yx.g(algorithm);

        /// <summary>
        /// Keys hmac through Yx.ii and keeps the same array in macKey, so later writes to the
        /// caller's array show through iG().
        /// </summary>
        public void M(byte[] key) {
            Yx.ii(hmac, key);
            macKey = key;
        }

        /// <summary>
        /// The caller's array is kept as is, with no copy.
        /// </summary>
        public void J(byte[] iv) => fixedIv = iv;
        public byte[] ii() => fixedIv;

        /// <summary>
        /// 16 for jO ciphers and 0 for all others.
        /// </summary>
        public int iR() {
            if (!im()) {
                return 0;
            }

            return Ek;
        }

        public byte[] iG() => macKey;
        /// <summary>
        /// im() chooses between the two cipher paths: jO ciphers go through K and
        /// TransformFinalBlock, all others through raw CBC TransformBlock.
        /// </summary>
        public bool iT() => algorithm is Ck;
        public bool im() => algorithm is jO;

        /// <summary>
        /// Built from the cipher's current state on the first call and cached; p and K use the same
        /// object on every later call.
        /// </summary>
        public ICryptoTransform ik() {
            encryptor ??= algorithm.CreateEncryptor();

            return encryptor;
        }

        /// <summary>
        /// Cached the same way as ik(); n and K share this decryptor.
        /// </summary>
        public ICryptoTransform iV() {
            decryptor ??= algorithm.CreateDecryptor();

            return decryptor;
        }

        /// <summary>
        /// 48 bytes for MD5 (eav) and 40 for every other MAC code, the two pad lengths of the SSL
        /// 3.0 MAC.
        /// </summary>
        public byte[] ix() {
            if (macAlgorithm == eav) {
                return eak;
            }

            return eal;
        }

        /// <summary>
        /// Same length rule as ix(), filled with 0x5C instead of 0x36.
        /// </summary>
        public byte[] @if() {
            if (macAlgorithm == eav) {
                return eam;
            }

            return o;
        }

        public string iO() => suiteName;
        public int ie() => suiteId;
        /// <summary>
        /// Digest name for the MAC code; codes outside the five cases give null.
        /// </summary>
        public string iN() => macAlgorithm switch {
            eav => "MD5",
            Eb  => "SHA1",
            eaw => "SHA256",
            EG  => "SHA384",
            ES  => "SHA512",
            _   => null
        };

        public int iw() => minVersion;
        public int iP() => macAlgorithm;
        /// <summary>
        /// One MAC over data with the key loaded by M; it fails on the shared suite objects because
        /// their hmac is null.
        /// </summary>
        public byte[] I(byte[] data) => hmac.ComputeHash(data);

        /// <summary>
        /// Sets up the authenticated cipher for one operation and does nothing for non-jO ciphers.
        /// With a non-empty tag, the cached decryptor, cast to Ym, receives nonce, associated data,
        /// tag and 128; otherwise the cached encryptor, cast to YT, receives nonce, associated data
        /// and 128. The tag's presence therefore picks the direction, so an encrypting caller must
        /// pass null or an empty tag.
        /// </summary>
        public void K(byte[] nonce, byte[] associatedData, byte[] tag) {
            if (!im()) {
                return;
            }

            if (tag != null && tag.Length != 0) {
                ((Ym)iV()).yb(nonce, associatedData, tag, 128);
            } else {
                ((YT)ik()).Oj(nonce, associatedData, 128);
            }
        }

        /// <summary>
        /// Encrypts with the cached encryptor. For jO ciphers the whole input goes through
        /// TransformFinalBlock, and ifj.p combines that output with the transform's Ci() into a new
        /// array. For other ciphers the output is written back into data, so the caller's buffer is
        /// overwritten and that same array is returned; its length must suit the unpadded CBC setup
        /// from c().
        /// </summary>
        public byte[] p(byte[] data) {
            var transform = ik();
            var result = data;
            if (im()) {
                result = ifj.p(transform.TransformFinalBlock(data, 0, data.Length), ((Bm)transform).Ci());
            } else {
                transform.TransformBlock(data, 0, data.Length, result, 0);
            }

            return result;
        }

        /// <summary>
        /// Decrypting counterpart of p: jO ciphers return TransformFinalBlock's output as a new
        /// array, with no ifj step, and other ciphers decrypt in place into data.
        /// </summary>
        public byte[] n(byte[] data) {
            var transform = iV();
            var result = data;
            if (im()) {
                result = transform.TransformFinalBlock(data, 0, data.Length);
            } else {
                transform.TransformBlock(data, 0, data.Length, result, 0);
            }

            return result;
        }

        /// <summary>
        /// Groups by key exchange code: iU is anonymous (9, 10, 15); iD holds the codes Y accepts
        /// for certificate kind 1 (1, 2, 4, 7, 8, 12); il those for kind 2 (3, 5, 6); iA is export
        /// (2, 6, 8, 10). Code 12 is in both iD and iQ, so such suites match kind 1 and kinds 3 and
        /// 4.
        /// </summary>
        public bool iU() => keyExchange is eas or eat or Ex;
        public bool iD() => keyExchange is ean or eao or eaq or r or ear or Eu;
        public bool il() => keyExchange is eap or A or d;
        public bool iA() => keyExchange is eao or ear or d or eat;
        /// <summary>
        /// iQ covers all elliptic-curve codes 11 to 15, ij the static and anonymous ones (13, 14,
        /// 15) and iY the ephemeral ones (11, 12).
        /// </summary>
        public bool iQ() => iY() || ij();
        public bool ij() => keyExchange is EE or EV or Ex;
        public bool iY() => keyExchange is Z or Eu;
        /// <summary>
        /// Ordinal substring search for the upper-cased suite name inside names. names itself is
        /// not upper-cased, so lower-case entries never match, and a name inside a longer one also
        /// matches: allowing "TLS_RSA_WITH_AES_128_CBC_SHA256" also admits
        /// "TLS_RSA_WITH_AES_128_CBC_SHA".
        /// </summary>
        public bool f(string names) => names.IndexOf(suiteName.ToUpper(CultureInfo.InvariantCulture), StringComparison.Ordinal) >= 0;

        /// <summary>
        /// Returns the PRF code for version 771, or for any version that ifY.T accepts once cut to
        /// its low 16 bits, and 0 otherwise; a suite built with PRF 2 answers 2 for 771.
        /// </summary>
        public int q(int version) {
            if (version == 771 || ifY.T((short)(version & 65535))) {
                return prfAlgorithm;
            }

            return 0;
        }

        public int iH() => verifyDataLength;

        /// <summary>
        /// Returns the id of a non-anonymous suite whose name RHz.It matches, or -1. With
        /// recommendedOnly, a name whose upper-cased form is not in s()'s list is rejected before
        /// the search. Anonymous suite names always give -1 because defaultSuites leaves them out.
        /// </summary>
        public static int e(string name, bool recommendedOnly) {
            if (recommendedOnly && !recommendedSuiteNames.Contains(name.ToUpper(CultureInfo.InvariantCulture))) {
                return -1;
            }

            for (var i = 0; i < defaultSuites.T(); i++) {
                if (RHz.It(((ifQ)defaultSuites.s(i)).suiteName, name)) {
                    return ((ifQ)defaultSuites.s(i)).suiteId;
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds the ids to offer. It starts from defaultSuites, or from the names listed in
        /// allowed when it has no "*". It then drops export suites unless allowExport, suites whose
        /// minVersion exceeds maxVersion and, when protocols is exactly 12288, suites below 772,
        /// and finally applies the recommended list. Order follows the starting list, and the
        /// result may be empty.
        /// </summary>
        public static int[] v(string allowed, int maxVersion, bool allowExport, int protocols, bool recommendedOnly) {
            // A fresh copy, so the filters below never change defaultSuites.
            var suites = new RCi();
            for (var i = 0; i < defaultSuites.T(); i++) {
                suites.Add(defaultSuites.s(i));
            }

            // Without "*", the entries that RHz.NB yields from allowed with ";" replace the
            // default list. FindByName matches each one exactly and case-sensitively, so unknown
            // or anonymous names vanish silently and a repeated name appears twice.
            if (allowed.IndexOf("*", StringComparison.Ordinal) == -1) {
                var names = RHz.NB(allowed, ";", true);
                suites = [];
                foreach (var name in names) {
                    var suite = FindByName(name);
                    if (suite != null) {
                        suites.Add(suite);
                    }
                }
            }

            // Export suites are rebuilt out of a new list rather than removed in place.
            if (!allowExport) {
                var all = suites;
                suites = [];
                for (var i = 0; i < all.T(); i++) {
                    var suite = (ifQ)all.s(i);
                    if (!suite.iA()) {
                        suites.Add(suite);
                    }
                }
            }

            // Walks from the last index down, so dropping entry i through ky leaves the indices
            // still to visit valid. With maxVersion 771 the three 772 suites go; with protocols
            // 12288 only 772 suites can remain.
            for (var i = suites.T() - 1; i >= 0; i--) {
                var suite = (ifQ)suites.s(i);
                if (suite.minVersion > maxVersion) {
                    suites.ky(i);
                } else if (protocols == 12288 && suite.minVersion < 772) {
                    suites.ky(i);
                }
            }

            // With recommendedOnly set, this pass always removes the 772 suites, since s() does
            // not list them.
            if (recommendedOnly) {
                for (var i = suites.T() - 1; i >= 0; i--) {
                    var suite = (ifQ)suites.s(i);
                    if (!recommendedSuiteNames.Contains(suite.suiteName)) {
                        suites.ky(i);
                    }
                }
            }

            var ids = new int[suites.T()];
            for (var i = 0; i < ids.Length; i++) {
                ids[i] = ((ifQ)suites.s(i)).suiteId;
            }

            return ids;
        }

        /// <summary>
        /// Returns a fresh, prepared copy of the suite registered under id, or null if the lookup
        /// yields nothing. Each call builds a new cipher and MAC, so copies share no cipher state,
        /// and errors from c(), such as YV for an unavailable cipher, reach the caller.
        /// </summary>
        public static ifQ v(int id, bool useNative) {
            var suite = (ifQ)RBR.K(suitesById, id);

            return suite?.h(useNative);
        }

        /// <summary>
        /// Chooses a suite from a peer's offered ids. Candidates keep the offered order. The first
        /// candidate with minVersion 772 wins when preferTls13 is set; otherwise, or if there is
        /// none, the first with minVersion at or below maxVersion wins, and null means no match.
        /// The result is the shared instance, not a prepared copy, so v(int, bool) is needed before
        /// it can encrypt.
        /// </summary>
        public static ifQ Y(int[] offered, iTs certificate, RCi curves, string allowed, bool allowAnonymous, bool allowExport, bool preferTls13, int maxVersion) {
            var allowAll = allowed.IndexOf("*", StringComparison.Ordinal) >= 0;
            var candidates = new RCi();
            // Stays -1 unless the certificate kind from qv() is 3 or 4, in which case ifB.J turns
            // the vt value from iTi.e or iTi.s into a curve value to compare against the list.
            var certificateCurve = -1;
            switch (certificate?.qv()) {
                case 3:
                    certificateCurve = ifB.J(((YY)iTi.e(certificate)).vt); break;
                case 4:
                    certificateCurve = ifB.J(((YY)iTi.s(certificate)).vt); break;
            }

            // curveSupported is set if any listed curve passes ifz.pK, and
            // certificateCurveSupported if the list contains certificateCurve. A null curves list
            // leaves both false, which rules out every elliptic-curve suite below.
            var curveSupported = false;
            var certificateCurveSupported = false;
            for (var i = 0; curves != null && i < curves.T(); i++) {
                var curve = (int)curves.s(i);
                if (ifz.pK(curve)) {
                    curveSupported = true;
                }

                if (curve == certificateCurve) {
                    certificateCurveSupported = true;
                }
            }

            for (var i = 0; i < offered.Length; i++) {
                // Ids with no registered suite, including the many that only R() labels, are
                // skipped.
                var suite = (ifQ)RBR.K(suitesById, offered[i]);
                if (suite != null) {
                    // Export suites need allowExport; the name filter is f(allowed), an upper-case
                    // substring test, unless allowed contains "*".
                    if (!(!allowExport && suite.iA())) {
                        if (allowAll || suite.f(allowed)) {
                            // Anonymous suites depend only on allowAnonymous and never need a
                            // certificate; this also catches the anonymous elliptic-curve code 15
                            // before the curve checks.
                            if (suite.iU()) {
                                if (allowAnonymous) {
                                    candidates.Add(suite);
                                }
                            } else if (certificate != null) {
                                // With preferTls13, a 772 suite is accepted for any non-null
                                // certificate. Without it those suites have key exchange 0, which
                                // no kind check below matches, so they never become candidates.
                                if (preferTls13 && suite.minVersion == 772) {
                                    candidates.Add(suite);
                                } else if (certificate.qv() == 1 && suite.iD()) {
                                    candidates.Add(suite);
                                } else if (certificate.qv() == 2 && suite.il()) {
                                    candidates.Add(suite);
                                } else if ((certificate.qv() is 3 or 4) && suite.iQ() && curveSupported && (!suite.ij() || certificateCurveSupported)) {
                                    candidates.Add(suite);
                                }
                            }
                        }
                    }
                }
            }

            if (candidates.T() > 0) {
                if (preferTls13) {
                    for (var i = 0; i < candidates.T(); i++) {
                        var suite = (ifQ)candidates.s(i);
                        if (suite.minVersion == 772) {
                            return suite;
                        }
                    }
                }

                // With offered [49199, 47], a kind-1 certificate and maxVersion 769, both are
                // candidates, but 49199 is skipped because its minVersion is 771, so the suite
                // with id 47 is returned.
                for (var i = 0; i < candidates.T(); i++) {
                    var suite = (ifQ)candidates.s(i);
                    if (suite.minVersion <= maxVersion) {
                        return suite;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Suite name, then " (0x", the id formatted by RHz.NR with 2 and false, and ")".
        /// </summary>
        public override string ToString() => suiteName + " (0x" + RHz.NR(suiteId, 2, false) + ")";

        /// <summary>
        /// Rebuilds a suite from this one's descriptive fields and prepares it with c(useNative);
        /// the copy owns its cipher, MAC and transforms, and this instance is left unchanged.
        /// </summary>
        public ifQ h(bool useNative) {
            var copy = new ifQ(suiteName, suiteId, keyExchange, macAlgorithm, cipherName, keyLength * 8, prfAlgorithm, verifyDataLength, minVersion);
            copy.c(useNative);

            return copy;
        }

        /// <summary>
        /// Returns a new MAC object on each call, with no key loaded.
        /// </summary>
        public KeyedHashAlgorithm iB() => CreateMac(macAlgorithm);

        /// <summary>
        /// Maps eav, Eb, eaw and EG to HMAC algorithm names; any other code leaves name at its
        /// initial value and reaches the RHz.Lx check instead of CreateKeyedHash.
        /// </summary>
        private static KeyedHashAlgorithm CreateMac(int mac) {
            string name = string.Empty;
            switch (mac) {
                case eav:
                    name = "HMACMD5";
                    break;
                case Eb:
                    name = "HMACSHA1";
                    break;
                case eaw:
                    name = "HMACSHA256";
                    break;
                case EG:
                    name = "HMACSHA384";
                    break;
            }

            if (RHz.Lx(name)) {
                return null;
            }

            return CreateKeyedHash(name);
        }

        /// <summary>
        /// When RHH.B() holds, Yx.iw(name, true) is tried and its result returned even if null; any
        /// exception from that attempt is swallowed. Yx.jg(name) is used only when RHH.B() is false
        /// or the first attempt threw.
        /// </summary>
        private static KeyedHashAlgorithm CreateKeyedHash(string name) {
            try {
                if (RHH.B()) {
                    return Yx.iw(name, true);
                }
            } catch {
            }

            return Yx.jg(name);
        }

        /// <summary>
        /// With useNative, Yx.@if(name, 2) is tried and any exception is swallowed. Whenever that
        /// was skipped or gave null, Yx.jY(name) is used, and a null from both makes c() throw YV.
        /// </summary>
        private static SymmetricAlgorithm CreateCipher(string name, bool useNative) {
            SymmetricAlgorithm cipher = null;
            if (useNative) {
                try {
                    cipher = Yx.@if(name, 2);
                } catch (Exception) {
                }
            }

            cipher ??= Yx.jY(name);

            return cipher;
        }

        /// <summary>
        /// Exact, case-sensitive match against defaultSuites only; the first match wins and null
        /// means not found.
        /// </summary>
        private static ifQ FindByName(string name) {
            for (var i = 0; i < defaultSuites.T(); i++) {
                var suite = (ifQ)defaultSuites.s(i);
                if (name.Equals(suite.suiteName)) {
                    return suite;
                }
            }

            return null;
        }

        /// <summary>
        /// One keyed MAC over data using a fresh object from CreateMac; unlike I(), it needs no
        /// prepared instance.
        /// </summary>
        public static byte[] X(int mac, byte[] key, byte[] data) {
            var hash = CreateMac(mac);
            Yx.ii(hash, key);

            return hash.ComputeHash(data);
        }

        /// <summary>
        /// Expands key into length bytes through chained MAC rounds. Starting at counter 1 with an
        /// empty previous digest, each round keys a fresh MAC with key and feeds it the previous
        /// digest, info and the counter's low byte. Digests are appended until at least length
        /// bytes exist, and the first length bytes are returned. Any exception is wrapped in RBi.
        /// </summary>
        public static byte[] c(int mac, byte[] key, byte[] info, int length) {
            try {
                var hash = CreateMac(mac);
                // rounds is the larger of length and Yx.D / 8 for the MAC, but it is only an upper
                // bound because the loop leaves once enough bytes exist; with 32-byte digests and
                // length 48 it stops after round 2 with 64 bytes and returns 48.
                var rounds = length;
                if (Yx.D(hash) / 8 > rounds) {
                    rounds = Yx.D(hash) / 8;
                }

                // A length of 0 or below is replaced by rounds, which by then is Yx.D / 8 for the
                // MAC, because a non-positive length never exceeds that value.
                if (length <= 0) {
                    length = rounds;
                }

                var output = new RBV();
                var previous = new byte[0];
                for (var counter = 1; counter <= rounds; counter++) {
                    hash = CreateMac(mac);
                    Yx.ii(hash, key);
                    var block = new RBV(previous);
                    block.U(info);
                    // Only the counter's low byte is used, so counts past 255 would repeat byte
                    // values.
                    block.p((byte)(counter & 255));
                    var digest = hash.ComputeHash(block.h());
                    output.U(digest);
                    if (output.T() >= length) {
                        break;
                    }

                    previous = digest;
                }

                return output.f(0, length);
            } catch (Exception ex) {
                throw new RBi(ex);
            }
        }

        /// <summary>
        /// Lays out the expansion info in this order: length, the combined byte count of prefix and
        /// label, prefix, label, context's byte count, then context, all through iTz. This matches
        /// the HkdfLabel layout of TLS 1.3, with prefix in the place of its fixed label prefix;
        /// prefix, label and context must be non-null because their Length is read.
        /// </summary>
        public static byte[] X(byte[] label, int length, byte[] context, byte[] prefix) {
            var writer = new iTz();
            writer.ST(length);
            writer.Sd(prefix.Length + label.Length);
            writer.Sa(prefix);
            writer.Sa(label);
            writer.Sd(context.Length);
            writer.Sa(context);

            return writer.K();
        }

        /// <summary>
        /// Builds the info with X and expands secret with c; the same length goes into the info and
        /// into the expansion, so both sides of the derivation agree.
        /// </summary>
        public static byte[] L(int mac, byte[] secret, byte[] label, byte[] context, int length, byte[] prefix) {
            var info = X(label, length, context, prefix);

            return c(mac, secret, info, length);
        }

        /// <summary>
        /// Same as L, with length set to Yx.D of a fresh MAC for this code divided by 8.
        /// </summary>
        public static byte[] M(int mac, byte[] secret, byte[] label, byte[] context, byte[] prefix) => L(mac, secret, label, context, Yx.D(CreateMac(mac)) / 8, prefix);

        /// <summary>
        /// True for ids 0xC001 to 0xC019 and 0xC023 to 0xC032, which R() labels as ECDH, ECDHE and
        /// ECDH_anon suites; the SRP ids 0xC01A to 0xC022 between them are excluded.
        /// </summary>
        public static bool EJ(int id) {
            return id is >= 49153 and <= 49177 or >= 49187 and <= 49202;
        }

        /// <summary>
        /// True as soon as one id passes EJ; an empty array gives false.
        /// </summary>
        public static bool EI(int[] ids) {
            foreach (var id in ids) {
                if (EJ(id)) {
                    return true;
                }
            }

            return false;
        }
    }
}
