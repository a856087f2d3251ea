using System;
using System.IO;
using System.Security.Cryptography;

namespace talvoria
{
    /// <summary>
    /// TransferBase
    /// </summary>
    abstract class iAD : ikk
    {
        public const int P = 0;
        public const int t = 1;
        public const int fno = 2;
        public const int d = 3;
        public const int S = 4;
        public const int k = 5;
        public const string F = "/";
        public const string r = "\\";
        public const string fnp = "application/json";
        public const string j = "application/octet-stream";
        public const string fnq = "application/xml";
        public const int fnr = 10485760;
        public const int y = 1;
        public const int L = int.MaxValue;
        public const string fns = "Content-Length";
        public const string fnt = "Content-MD5";
        public const string fnu = "ETag";
        public const string fnv = "If-Match";
        public const string fnw = "Last-Modified";
        public const string Y = "Location";
        public const string fnx = "Range";
        public const string Q = "x-ms-range";
        public const int fny = 7;
        public const int C = 8;
        public const string fnz = "<#[|]#>";
        public const int foa = 600;
        public const int W = 601;
        public const int fob = 602;
        public const int B = 603;
        public const int m = 604;
        public const int foc = 605;
        public const int x = 606;
        public const int fod = 607;
        public const int O = 608;
        public const int i = 609;
        public const int foe = 610;
        public const int fof = 611;
        public const int fog = 612;
        public const string foh = "comp";
        public const string foi = "delimiter";
        public const string E = "description";
        public const string foj = "fields";
        public const string fok = "file";
        public const string fol = "folder";
        public const string fom = "id";
        public const string fon = "limit";
        public const string foo = "marker";
        public const string fop = "maxresults";
        public const string foq = "name";
        public const string fos = "offset";
        public const string rF = "op";
        public const string rr = "path";
        public const string rg = "prefix";
        public const string rj = "query";
        public const string rs = "recursive";
        public const string rt = "restype";
        public const string rh = "type";
        private const int DirectionSend = 0;
        private const int DirectionReceive = 1;
        private const int UnknownValue = -1;
        private const int ProgressNoChange = -1;
        private const int ProgressFinished = -2;
        private const int ProgressIdle = 0;
        private const int ProgressSendStart = 1;
        private const int ProgressSending = 2;
        private const int ProgressReceiveStart = 3;
        private const int ProgressReceiving = 4;
        public const int tL = 0;
        public const int tv = 1;
        public const int fot = 2;
        public const long fou = -1;
        public const string rw = "/json/id";
        public static byte[] fov = new byte[] { 239, 187, 191 };
        protected internal RBx foy = new RBx();
        protected internal bool fow;
        protected internal RBx fpa = new RBx();

        protected internal RBx fpb = new RBx();

        protected internal RBx fpc = new RBx();

        protected internal RBO fpd = new RBO();

        private bool allowTransferEventOnly = false;

        protected internal long foz;

        protected internal RBx fpg = new RBx();

        protected internal int tq;

        protected internal int tW;

        protected internal bool fpe;

        protected internal bool fpf;

        protected internal int tF;

        protected internal long fpi;

        protected internal bool V;

        protected internal bool fpk;

        protected internal RBx l = new RBx();
        protected internal RBx fph = new RBx();
        protected internal RBx fpj = new RBx();
        protected internal RCi fpo = new RCi();
        protected internal RCi fpp = new RCi();
        protected internal RBx fpt = new RBx();

        private iYD eventSink;

        protected internal RCD fpm;

        protected internal RCD fpn;

        protected internal bool fpq;

        private int totalFragments;

        private int currentFragment;

        private bool interrupted;

        protected internal bool fps;

        private int progressState;

        private long progressBase;

        private int lastPercent;

        private long progressDelta;

        private int progressDepth;

        private long progressTotal;

        public iAD(object aa, object ab) : base(aa, ab)
        {
            if (aa is iYD)
            {
                eventSink = (iYD)aa;
            }

            Initialize();
        }

        protected internal abstract void AO(string aa, int ab, byte[] ac, int ad, bool ae);

        protected internal abstract void Gd(RBx aa);

        protected internal abstract void Gm(RBx aa);

        /// <summary>
        /// Initialize
        /// </summary>
        private void Initialize()
        {
            fow = true;
            fpq = false;
            fpm = null;
            foz = 0;
            tq = 0;
            totalFragments = 0;
            currentFragment = 0;
            tW = 10485760;
            interrupted = false;
            fpe = false;
            fpf = true;
            progressDepth = 0;
            tF = 1;
            fps = false;
            fpi = 0;
            fpn = null;
            V = true;
            fpk = false;
            EO();
            Et();
            // Sets the buffer size for transfers to 1 MB; separate from FragmentSize, which
            // defaults to 10 MB.
            kb(1048576);
            foy.w();
            fpa.w();
            fpb.w();
            fpc.w();
            fpd.h();
            fpo.Clear();
            fpp.Clear();
            fpg.w();
            fpt.w();
            fpj.w();
            M("AlwaysFireStartTransfer=True");
            allowTransferEventOnly = false;
            ((RHH)this).u.R("utf-8");
            ((RHH)this).u.L("utf-8");
        }

        /// <summary>
        /// Gets encryption algorithm
        /// </summary>
        /// <returns>encryption algorithm index (0 to 12)</returns>
        public int c()
        {
            return tq;
        }

        /// <summary>
        /// Sets encryption algorithm
        /// </summary>
        /// <param name="aa">encryption algorithm index (0 to 12)</param>
        public void I(int aa)
        {
            if (aa < 0 || aa > 12)
            {
                throw new RBi(202, "Invalid encryption algorithm.");
            }
            else
            {
                tq = aa;
            }
        }

        /// <summary>
        /// Gets initialization vector to be used for encryption/decryption
        /// </summary>
        /// <returns>initilization vector</returns>
        public string M()
        {
            return fpa.f();
        }

        /// <summary>
        /// Sets initialization vector to be used for encryption/decryption
        /// </summary>
        /// <param name="aa">initilization vector</param>
        public void w(string aa)
        {
            fpa.q(aa);
        }

        /// <summary>
        /// Gets key to be used for encryption/decryption
        /// </summary>
        /// <returns>key</returns>
        public string J()
        {
            return fpb.f();
        }

        /// <summary>
        /// Sets key to be used for encryption/decryption
        /// </summary>
        /// <param name="aa">key</param>
        public void c(string aa)
        {
            fpb.q(aa);
        }

        /// <summary>
        /// Gets password to be used for deriving a key for encryption/decryption
        /// </summary>
        /// <returns>password</returns>
        public string I()
        {
            return fpc.f();
        }

        /// <summary>
        /// Sets password to be used for deriving a key for encryption/decryption
        /// </summary>
        /// <param name="aa">password</param>
        public void J(string aa)
        {
            fpc.q(aa);
        }

        /// <summary>
        /// Gets fragment size for uploading file parts (used when streaming data to the URL; use 0 for infinity)
        /// </summary>
        /// <returns>fragment size</returns>
        public int p()
        {
            return tW;
        }

        /// <summary>
        /// Sets fragment size for uploading file parts (used when streaming data to the URL; use 0 for infinity)
        /// </summary>
        /// <param name="aa">fragment size</param>
        public void g(int aa)
        {
            // The upper check can never fail for an int, so only values below 1 are rejected; 0 is
            // refused despite the doc text.
            if (aa < 1 || aa > int.MaxValue)
            {
                throw new RBi(202,
                              "Valid values for FragmentSize are 1 to 2147483647, " +
                              "inclusive.");
            }
            else
            {
                tW = aa;
            }
        }

        /// <summary>
        /// Gets local file path (cannot both specify local file and local stream)
        /// </summary>
        /// <returns>local file name</returns>
        public string n()
        {
            return f();
        }

        /// <summary>
        /// Sets local file path (cannot both specify local file and local stream)
        /// </summary>
        /// <param name="aa">local file name</param>
        public void v(string aa)
        {
            // A non-empty local file clears both streams, and setting a stream clears the file, so
            // only one source or target exists at a time.
            fpd.M(aa);
            if (fpd.s() != 0)
            {
                o(null);
                R(null);
            }
        }

        /// <summary>
        /// Gets local file path (cannot both specify local file and local stream)
        /// </summary>
        /// <returns>local file name</returns>
        public string f()
        {
            return fpd.p();
        }

        /// <summary>
        /// Gets local file info
        /// </summary>
        /// <returns>local file info</returns>
        public RBO q()
        {
            return fpd;
        }

        /// <summary>
        /// Sets local file info
        /// </summary>
        /// <param name="aa">local file info</param>
        public void M(RBO aa)
        {
            fpd.T(aa);
            if (fpd.s() != 0)
            {
                o(null);
                R(null);
            }
        }

        protected internal virtual void GS(RBO aa)
        {
        }

        /// <summary>
        /// Gets whether to replace local file if it already exists
        /// </summary>
        /// <returns>true if to replace local file</returns>
        public bool h()
        {
            return fpe;
        }

        /// <summary>
        /// Sets whether to replace local file if it already exists
        /// </summary>
        /// <param name="aa">true if to replace local file</param>
        public void e(bool aa)
        {
            fpe = aa;
        }

        /// <summary>
        /// Gets progress step percentage
        /// </summary>
        /// <returns>percentage of file to be transferred until OnProgressStart is fired</returns>
        public int Eu()
        {
            return tF;
        }

        /// <summary>
        /// Sets progress step percentage
        /// </summary>
        /// <param name="aa">percentage of file to be transferred until OnProgressStart is fired</param>
        public void s(int aa)
        {
            if (aa < 0 || aa > 99)
            {
                throw new RBi(202,
                              "Valid values for ProgressStep are 0 to 99, " +
                              "inclusive.");
            }
            else
            {
                tF = aa;
            }
        }

        /// <summary>
        /// Gets position at which to start writing/reading data to/from a file
        /// </summary>
        /// <returns>position at which to start file transfer</returns>
        public long EE()
        {
            return fpi;
        }

        /// <summary>
        /// Sets position at which to start writing/reading data to/from a file
        /// </summary>
        /// <param name="aa">position at which to start file transfer</param>
        public void h(long aa)
        {
            // Negative positions become 0, which means no resume.
            fpi = (aa < 0 ? 0 : aa);
        }

        /// <summary>
        /// Gets whether to append to an existing local file
        /// </summary>
        /// <returns>true if to append to an existing local file</returns>
        public bool EV()
        {
            return fpk;
        }

        /// <summary>
        /// Sets whether to append to an existing local file
        /// </summary>
        /// <param name="aa">true if to append to an existing local file</param>
        public void K(bool aa)
        {
            fpk = aa;
        }

        /// <summary>
        /// Calls EX(0) to clear the data limit before everything is set back to defaults.
        /// </summary>
        public override void tC()
        {
            base.tC();

            EX(0);
            Initialize();
        }

        protected internal override string QZ(RHB aa)
        {
            if (aa.w("AccumulatePages"))
            {
                if (aa.T())
                {
                    return (!fow ? "False" : "True");
                }
                else
                {
                    fow = aa.U();
                }
            }
            else if (aa.w("AllowTransferEventOnly"))
            {
                if (aa.T())
                {
                    return (!allowTransferEventOnly ? "False" : "True");
                }
                else
                {
                    allowTransferEventOnly = aa.U();
                }
            }
            else if (aa.w("DownloadTempFile"))
            {
                if (aa.T())
                {
                    return foy.f();
                }
                else
                {
                    foy.q(aa.w());
                }
            }
            else if (aa.w("EncryptionIV"))
            {
                if (aa.T())
                {
                    return M();
                }
                else
                {
                    w(aa.w());
                }
            }
            else if (aa.w("EncryptionKey"))
            {
                if (aa.T())
                {
                    return J();
                }
                else
                {
                    c(aa.w());
                }
            }
            else if (aa.w("FragmentSize"))
            {
                if (aa.T())
                {
                    return (p() + "");
                }
                else
                {
                    g(aa.D());
                }
            }
            else if (aa.w("Interrupt"))
            {
                if (aa.T())
                {
                    base.tQ();
                }
            }
            else if (aa.w("ProgressAbsolute"))
            {
                if (aa.T())
                {
                    return (!fpf ? "False" : "True");
                }
                else
                {
                    fpf = aa.U();
                }
            }
            else if (aa.w("ProgressStep"))
            {
                if (aa.T())
                {
                    return (Eu() + "");
                }
                else
                {
                    s(aa.D());
                }
            }
            else if (aa.w("RawRequest") || aa.w("FullRequest"))
            {
                // Raw request and response settings can be read only while TransferredRequest is
                // on; setting them has no effect.
                if (!Kw())
                {
                    throw new RBi(602, "You must set " +
                                     "TransferredRequest to On first.");
                }
                else if (aa.T())
                {
                    return l.f();
                }
            }
            else if (aa.w("RawResponse") || aa.w("FullResponse"))
            {
                if (!Kw())
                {
                    throw new RBi(602, "You must set " +
                                     "TransferredRequest to On first.");
                }
                else if (aa.T())
                {
                    return fph.f();
                }
            }
            else if (aa.w("TempPath"))
            {
                if (aa.T())
                {
                    return fpj.f();
                }
                else
                {
                    fpj.q(aa.w());
                }
            }
            else if (aa.w("TransferredDataLimit"))
            {
                if (aa.T())
                {
                    return foz + "";
                }
                else
                {
                    foz = aa.Y();
                }
            }
            else if (aa.w("UsePlatformHash"))
            {
                if (aa.T())
                {
                    return (!V ? "False" : "True");
                }
                else
                {
                    V = aa.U();
                }
            }
            else
            {
                return base.QZ(aa);
            }
            return "";
        }

        public override void tQ()
        {
            interrupted = true;
            base.tQ();
        }

        /// <summary>
        /// Sets an output stream to which downloaded data is to be written
        /// </summary>
        /// <param name="aa">a stream to write downloaded data to</param>
        public void o(RCD aa)
        {
            fpm = aa;

            if (fpm != null)
            {
                fpd.h();
            }
        }

        /// <summary>
        /// Sets an input stream from which to read uploaded data
        /// </summary>
        /// <param name="aa">a stream to read data from for uploading</param>
        public void R(RCD aa)
        {
            fpn = aa;

            if (fpn != null)
            {
                fpd.h();
            }
        }

        /// <summary>
        /// Reports an Interrupt once: the flag is cleared before the throw, so the next check
        /// passes.
        /// </summary>
        protected internal void Ex()
        {
            if (interrupted)
            {
                interrupted = false;
                throw new RBi(301, "Interrupted.");
            }
        }

        /// <summary>
        /// Matches the verb name through K and returns its action code; 4 is never produced, and an
        /// unknown name gives the caller's default.
        /// </summary>
        protected internal int a(string aa, int ab)
        {
            if (K("GET", aa) == 0)
            {
                return 1;
            }
            else if (K("POST", aa) == 0)
            {
                return 2;
            }
            else if (K("HEAD", aa) == 0)
            {
                return 3;
            }
            else if (K("PUT", aa) == 0)
            {
                return 5;
            }
            else if (K("DELETE", aa) == 0)
            {
                return 6;
            }
            else if (K("PATCH", aa) == 0)
            {
                return 7;
            }
            else if (K("MOVE", aa) == 0)
            {
                return 8;
            }
            else
            {
                return ab;
            }
        }

        protected internal void I(int aa, RBx ab)
        {
            switch (aa)
            {
                case 1: ab.q("GET"); break;

                case 2: ab.q("POST"); break;

                case 3: ab.q("HEAD"); break;

                case 5: ab.q("PUT"); break;

                case 6: ab.q("DELETE"); break;

                case 7: ab.q("PATCH"); break;

                case 8: ab.q("MOVE"); break;

                default: throw new RBi(202, "Invalid HTTP action.");
            }
        }

        /// <summary>
        /// Determines whether progress tracking is active
        /// </summary>
        /// <returns>true if progress is being tracked</returns>
        protected internal bool Ew()
        {
            return (progressState != 0);
        }

        /// <summary>
        /// Seeks an arbitrary position on the stream 
        /// </summary>
        /// <param name="aa">position in the stream to be sought</param>
        protected internal void IP(long aa)
        {
            // A negative position or no upload stream is ignored. Only IOException is wrapped as a
            // stream error (612).
            if (fpn == null || aa < 0)
            {
                return;
            }
            else
            {
                try
                {
                    fpn.A.Seek(aa, System.IO.SeekOrigin.Begin);
                }
                catch (System.IO.IOException e)
                {
                    throw new RBi(612, RBi.U(e));
                }
            }
        }

        /// <summary>
        ///Gets current position in the stream
        /// </summary>
        /// <returns>current position in the stream</returns>
        protected internal long Ec()
        {
            if (fpn == null)
            {
                return -1;
            }
            else if (!fpn.Au())
            {
                throw new RBi(612,
                                "Upload stream must support seeking.");
            }
            else
            {
                return fpn.A.Position;
            }
        }

        protected internal void II(bool aa)
        {
            EX((aa ? foz : 0));
        }

        /// <summary>
        /// Determines whether there are encryption properties specified
        /// </summary>
        /// <returns>true, if there are encryption properties specified</returns>
        protected internal bool Eb()
        {
            return (fpc.n() > 0 || fpa.n() > 0 || fpb.n() > 0);
        }

        /// <summary>
        /// Implements encryption/decryption
        /// </summary>
        /// <param name="aa">path to destination file</param>
        /// <param name="ab">whether we are encrypting or decrypting</param>
        /// <param name="ac">variable to receive output data</param>
        /// <param name="ad">variable to receive output stream</param>
        protected internal void h(string aa, bool ab, RBf ac, RCD ad)
        {
            // Needs either a data buffer or a local file name.
            if (ac == null && T(f()) == 0)
            {
                throw new RBi(RHH.A,
                              "Must provide either a file or data to encrypt/decrypt.");
            }

            Rmi crypto = new Rmi(null, ((RHH)this).r);

            // Encrypting: the output goes to aa (with overwrite on) and the input is a stream, the
            // buffer or the local file, in that order. Decrypting: aa is the input, and output
            // goes to the local file if one is set, else to memory (read back below).
            if (ab)
            {
                crypto.JY(true);
                crypto.JJ(aa);

                if (ad != null)
                {
                    crypto.JF(Wb());
                    crypto.Jb(ad);
                }
                else if (ac != null && ac.w() > 0)
                {
                    crypto.c(ac.h());
                }
                else
                {
                    crypto.JT(f());
                }
            }
            else
            {
                crypto.JT(aa);

                if (T(f()) > 0)
                {
                    crypto.JY(h());
                    crypto.JJ(f());
                }
            }

            crypto.s(tq);

            // A password takes priority over an explicit key and IV; key and IV are each passed
            // through s before use.
            if (fpc.n() > 0)
            {
                crypto.JA(fpc.f());
            }
            else
            {
                RBx key = new RBx();
                RBx iv = new RBx();

                s(fpa.X(), key);
                s(fpb.X(), iv);

                crypto.T(key.X());
                crypto.J(iv.X());
            }

            if (ab)
            {
                crypto.nu();
            }
            else
            {
                crypto.nI();
                // With no local file, the decrypted bytes are put into the caller's buffer.
                if (T(f()) == 0)
                {
                    ac.o(crypto.M());
                }
            }
        }

        /// <summary>
        /// Only wrappers built by this class (ifN) are finalized, and only when Wb() is false.
        /// Errors become decryption errors.
        /// </summary>
        private void CloseDecryptingStream(RCD aa)
        {
            if (aa != null && (aa is ifN) && !Wb())
            {
                try
                {
                    aa.AV();
                }
                catch (Exception e)
                {
                    throw new RBi(e, 2801, "Error during decryption.");
                }
            }
        }

        /// <summary>
        /// Creates a decryption object
        /// </summary>
        /// <returns>decryption object</returns>
        protected internal ICryptoTransform EM()
        {
            RBx key = new RBx();
            RBx iv = new RBx();

            g(key, iv);

            // In the RHH.lak mode only indexes 0 and 8 are allowed, built on platform algorithms;
            // any other index fails.
            if (RHH.lak)
            {
                try
                {
                    if (tq == 0)
                    {
                        SymmetricAlgorithm a = Yx.jY("AES");
                        Yx.X(a, CipherMode.CBC);
                        Yx.w(a, PaddingMode.PKCS7);
                        a.FeedbackSize = 128;
                        return a.CreateDecryptor(key.X(), iv.X());
                    }
                    else if (tq == 8)
                    {
                        SymmetricAlgorithm a = Yx.jY("tripledes");
                        Yx.X(a, CipherMode.CBC);
                        Yx.w(a, PaddingMode.PKCS7);
                        a.FeedbackSize = 64;
                        return a.CreateDecryptor(key.X(), iv.X());
                    }
                    else
                    {
                        throw new RBi("FIPS does not support this algorithm.");
                    }
                }
                catch (Exception e)
                {
                    throw new RBi(e.Message);
                }
            }
            else
            {
                if (tq == 0)
                {
                    return new jT(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 128);
                }
                else if (tq == 1)
                {
                    return new jl(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (tq == 2)
                {
                    return new jY(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (tq == 3)
                {
                    return new Yl(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (tq == 4)
                {
                    return new Bx(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (tq == 5)
                {
                    return new CT(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (tq == 6)
                {
                    return new ap(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7);
                }
                else if (tq == 7)
                {
                    return new ism(key.X(), iv.X(), CipherMode.CBC,
                                   PaddingMode.PKCS7, 64);
                }
                else if (tq == 8)
                {
                    return new zQ(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (tq == 9)
                {
                    return new zB(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 128);
                }
                else if (tq == 10)
                {
                    return new CO(key.X(), iv.X(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 16, 128);
                }
                else if (tq == 11)
                {
                    return new Yi(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 0);
                }
                else if (tq == 12)
                {
                    try
                    {
                        return new CY(key.X(), iv.X(), CipherMode.CBC,
                                      PaddingMode.PKCS7, 0, 20, 1);
                    }
                    catch (YV e)
                    {
                        throw new RBi(2801, RBi.U(e));
                    }
                }
                else
                {
                    throw new RBi(2801, "Error when creating decryptor.");
                }
            }
        }

        /// <summary>
        /// Generates a Key and IV using a key derivation algorithm
        /// </summary>
        /// <param name="key">returns key</param>
        /// <param name="iv">returns iv</param>
        protected internal void g(RBx key, RBx iv)
        {
            Ci x = new Ci();
            byte[] keyBytes = null;
            byte[] ivBytes = null;

            // When both key and IV are given no password derivation runs. Otherwise key and IV
            // lengths come from the selected algorithm and both are derived from the password.
            if (fpb.n() > 0 && fpa.n() > 0)
            {
                s(fpb.X(), key);
                s(fpa.X(), iv);

                return;
            }

            Rmi crypto = new Rmi(null, ((RHH)this).r);

            crypto.s(tq);

            keyBytes = new byte[crypto.I() / 8];
            ivBytes = new byte[crypto.dY(crypto.w())];

            x.I(fpc.f());

            try
            {
                x.U(10, keyBytes, ivBytes, false);

                key.h(keyBytes);
                iv.h(ivBytes);
            }
            catch (Exception)
            {
                throw new RBi(2801, "Error when generating Key and IV.");
            }
        }

        /// <summary>
        /// Derives key from password bytes using kdfa algorithm
        /// </summary>
        /// <param name="aa">password bytes</param>
        /// <param name="ab">returns key</param>
        protected internal void s(byte[] aa, RBx ab)
        {
            ixQ kdfa = new ixQ(null, ((RHH)this).r);

            kdfa.M(false);
            kdfa.L(aa);
            kdfa.c(8);

            // If derivation fails, RHH.kzw is written first and then overwritten by kdfa.X().
            try
            {
                kdfa.R();
            }
            catch (RBi)
            {
                ab.h(RHH.kzw);
            }

            ab.h(kdfa.X());
        }

        /// <summary>
        /// Checks whether the destination file is such that it must be deleted prior to starting a download 
        /// (mainly due to irreversible encryption/decryption)
        /// </summary>
        protected internal void EG()
        {
            // A local file is removed when the response length (dda[1].n) is zero.
            if (dda[1].n == 0)
            {
                try
                {
                    new RBz(f()).bI();
                }
                catch (IOException e)
                {
                    throw new RBi(611, RBi.U(e));
                }
            }
        }

        /// <summary>
        /// Attempts to delete a local file
        /// </summary>
        /// <param name="aa">file path of local file</param>
        protected internal void Ic(string aa)
        {
            if (aa == null || aa.Length == 0)
            {
                return;
            }

            try
            {
                RBz f = new RBz(aa);
                f.q();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Generates a unique file path to temporarily store a downloaded file prior to encryption/decryption
        /// </summary>
        protected internal void Ix(RBx aa)
        {
            string f;

            f = RBz.c(fpj.f()).bg();

            aa.q(f);
        }

        /// <summary>
        /// Determines the size of the local file upon upload
        /// </summary>
        /// <returns>file size</returns>
        protected internal long Iu(string aa)
        {
            if (T(aa) > 0)
            {
                return new RBz(aa).t;
            }

            return 0;
        }

        /// <summary>
        /// Order of precedence: the remaining part of the upload stream, then the local file size,
        /// then the buffer length, then 0.
        /// </summary>
        protected internal long IJ(RBf aa)
        {
            if (fpn != null)
            {
                // Measured from the current position, so a stream already moved forward counts
                // only what is left.
                return fpn.A.Length - fpn.A.Position;
            }
            else if (fpd.s() != 0)
            {
                return new RBz(f()).t;
            }
            else if (aa.w() != 0)
            {
                return aa.w();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Checks whether a local file to upload exists
        /// </summary>
        protected internal void ES()
        {
            if (fpd.s() > 0 && !new RBz(f()).w())
            {
                throw new RBi(611,
                              "Cannot open file \"" + f() + "\" for reading.");
            }
        }

        /// <summary>
        /// Checks whether a local file exists and the local file should not be overwritten
        /// </summary>
        protected internal void EJ()
        {
            if (fpd.s() > 0)
            {
                bool fileExists = new RBz(f()).w();

                // Overwrite is refused only for a fresh download of the whole file: no StartByte
                // and no Range, or a Range starting at "0-", or fps set. Resumed or partial
                // downloads may write into an existing file.
                if (!fpe & fileExists && fpi == 0 && ((fps ||
                                                       (fpg.n() == 0 ||
                                                        fpg.Af("0-")))))
                {
                    throw new RBi(608,
                                  "LocalFile exists and Overwrite is " +
                                  "set to False.");
                }
            }
        }

        /// <summary>
        /// Constructs a range header value to specify a range of data to download
        /// </summary>
        /// <param name="aa">returns the range header value</param>
        protected internal void Ig(RBx aa)
        {
            // The result is cleared first, so it stays empty when neither StartByte nor Range is
            // set.
            aa.w();

            if (fpi <= 0 && fpg.n() > 0)
            {
                aa.q("bytes=");
                aa.f(fpg.f());
            }
            else if (fpi > 0)
            {
                // With StartByte set, the start of Range is shifted by StartByte and its end is
                // kept. Example: Range "100-500" and StartByte 50 give "bytes=150-500".
                long startOffset = fpi;
                long endOffset = -1;

                if (fpg.n() > 0)
                {
                    int dash = fpg.Ao('-');

                    // A dash at index 0 (a suffix range such as "-500") cannot be combined with
                    // StartByte and is rejected like a missing dash.
                    if (dash <= 0)
                    {
                        throw new RBi(202,
                                      "The Range property's value is not " +
                                      "formatted correctly.");
                    }
                    else
                    {
                        aa.Aq(fpg);
                        aa.p(0, dash);
                        startOffset += aa.ic();

                        if (fpg.n() > (dash + 1))
                        {
                            aa.q(fpg.Av(dash + 1));
                            endOffset = aa.ic();

                            if (startOffset >= endOffset)
                            {
                                throw new RBi(202,
                                              "The StartByte property must be " +
                                              "less than the size of the byte range " +
                                              "specified by the Range property.");
                            }
                        }
                    }
                }

                aa.q("bytes=");
                aa.J(startOffset);
                aa.w('-');

                if (endOffset > -1)
                {
                    aa.J(endOffset);
                }
            }
        }

        /// <summary>
        /// Optionally renames files that already exist with new names and makes way for a new download
        /// </summary>
        /// <param name="aa">is it.IsDownload?</param>
        protected internal void Iy(bool aa)
        {
            // Resume is assumed when StartByte is set or a Range not starting at "0-" is set
            // (unless fps). Only then is the existing file opened for continued writing via
            // base.h(true).
            if (fpi > 0 || (!fps && fpg.n() > 0 && !fpg.Af("0-")))
            {
                // Encrypted downloads resume into the temporary file instead of the destination,
                // since decryption can only run over the whole ciphertext.
                if (!aa || !Eb())
                {
                    if (fpd.s() > 0)
                    {
                        base.h(true);
                    }
                }
                else
                {
                    if (fpm != null)
                    {
                        throw new RBi(609,
                                      "Resuming a download of an encrypted file to a stream is not supported.");
                    }
                    else
                    {
                        if (foy.n() > 0)
                        {
                            base.h(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes decryptor and input buffer
        /// </summary>
        /// <param name="aa">is it.IsDownload?</param>
        protected internal void IA(bool aa)
        {
            X(aa, -1);
        }

        protected internal void X(bool aa, long ab)
        {
            a(aa, ab, true);
        }

        /// <summary>
        /// Initializes decryptor and input buffer
        /// </summary>
        /// <param name="aa">is it.IsDownload?</param>
        /// <param name="ab">length for updating progress (StartTransfer)</param>
        /// <param name="ac">whether to fire StartTransfer event</param>
        protected internal void a(bool aa, long ab, bool ac)
        {
            // The overwrite check runs only when writing to a local file, not to an output stream.
            if (fpm == null && fpd.s() > 0)
            {
                EJ();
            }

            // Arms the TransferredDataLimit for this transfer; EI clears it again.
            II(true);

            // An encrypted download to a stream is decrypted on the fly by wrapping the stream. To
            // a file it goes to a temporary file first and is decrypted in D.
            if (aa && Eb())
            {
                if (fpm != null)
                {
                    PE(new ifN(fpm, EM()));
                }
                else
                {
                    // Any resume form needs a caller-given temp file, since a generated name would
                    // not contain the earlier bytes.
                    if (foy.n() == 0)
                    {
                        if (fpi > 0 || (!fps && fpg.n() > 0 && !fpg.Af("0-")))
                        {
                            throw new RBi(610,
                                          "DownloadTempFile must be specified when " +
                                          "resuming download of an encrypted file.");
                        }

                        Ix(foy);
                    }

                    kx(foy.f());
                }
            }
            else
            {
                if (fpm != null)
                {
                    PE(fpm);
                }
                else if (fpd.s() > 0)
                {
                    kx(n());
                }
            }

            if (ac)
            {
                IF(ab);
            }
        }

        /// <summary>
        /// Initializes token counting, stream disposal, progress bar disposal, and temp path
        /// </summary>
        protected internal void EI()
        {
            // Ends any open progress level, releases the resume mode and data limit, then detaches
            // the streams through rd.
            EO();
            base.h(false);
            II(false);
            rd();
        }

        /// <summary>
        /// Handles postprocessing of a download
        /// </summary>
        protected internal void D(RBf aa, bool ab)
        {
            // When nothing needs decrypting, the data goes to the result buffer unless a file or
            // stream received it. EG handles the local file case.
            if (!ab || foy.n() == 0)
            {
                if (fpm == null)
                {
                    // return file data
                    if (fpd.s() == 0)
                    {
                        Is(aa);
                    }
                    else
                    {
                        EG();
                    }
                }
            }

            // The temporary ciphertext is decrypted into the destination and then deleted, and its
            // name is cleared so a later download generates a new one.
            if (ab && foy.n() > 0)
            {
                h(foy.f(), false, aa, null);
                Ic(foy.f());
                foy.w();
            }
        }

        /// <summary>
        /// Checks whether a complete file upload
        /// </summary>
        /// <param name="aa">local file path</param>
        /// <returns>whether complete file upload</returns>
        protected internal bool Iv(string aa)
        {
            // Returns true only when no file or stream was set up as the upload source, meaning
            // the data comes from memory.
            if (T(aa) > 0)
            {
                I(aa);
            }
            else if (fpn != null)
            {
                PO(fpn);
            }
            else if (fpd.s() > 0)
            {
                I(f());
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The fragment size is whatever remains, capped at FragmentSize. Example: 25 MB total,
        /// StartByte 20 MB, fragment 10 MB gives 5 MB. The int cast depends on tW fitting in an
        /// int.
        /// </summary>
        private void ReadFragment(RCD aa, RBf ab, bool ac, long ad, RBf ae)
        {
            int size = (int)((ad - fpi) > tW ? tW : (ad - fpi));

            if (fpn != null | ac)
            {
                ae.bL(size);

                int remaining = size;

                // The reader may return fewer bytes than asked, so the loop keeps reading at the
                // advancing offset until the fragment is full.
                while (remaining > 0)
                {
                    try
                    {
                        remaining -= aa.EF(ae.q(), (int)(size - remaining), remaining);
                    }
                    catch (IOException e)
                    {
                        ae.a();
                        if (ac)
                        {
                            throw new RBi(611, "Error when reading file: " + RBi.U(e));
                        }

                        throw new RBi(612,
                                        "Error when reading stream: " + RBi.U(e));
                    }
                }
            }
            else
            {
                // With no stream and no file, the fragment is taken from the in-memory buffer
                // starting at StartByte.
                ae.q(ab.bv((int)fpi), size);
            }
        }

        protected internal void I(long aa, RBf ab, string ac)
        {
            // A zero-length upload reads nothing but still fires start and 100% progress events;
            // errors from those handlers are swallowed.
            if (aa == 0)
            {
                // zero bytes, no need to attempt reading anything
                try
                {
                    CW(0, 0, 0, 0);
                }
                catch (Exception)
                {
                }
                try
                {
                    CW(0, 0, 0, 100);
                }
                catch (Exception)
                {
                }

                return;
            }

            bool isFile = false;
            RCH file = null;

            if (T(ac) > 0 || (fpn == null && fpd.s() > 0))
            {
                //read from file
                string fileName = T(ac) > 0 ? ac : f();

                try
                {
                    file = new RCH(fileName);

                    if (fpi > 0)
                    {
                        file.dP(fpi);
                    }
                }
                catch (Exception)
                {
                    if (file != null)
                    {
                        try
                        {
                            file.tG();
                        }
                        catch (IOException)
                        {
                        }
                    }

                    throw new RBi(611,
                                    "Cannot open file \"" + fileName +
                                    "\" for reading.");
                }

                isFile = true;
            }
            else
            {
                if (fpn != null && fpi > 0)
                {
                    try
                    {
                        fpn.dP(fpi);
                    }
                    catch (Exception)
                    {
                        throw new RBi(612,
                                        "Could not seek upload stream to StartByte.");
                    }
                }
            }

            // Rounds up so a partial last fragment is counted. Example: 25 MB with 10 MB fragments
            // gives 3. currentFragment starts at the fragment that holds StartByte.
            totalFragments = ((int)(aa / tW + ((aa % tW != 0) ? 1 : 0)));
            currentFragment = ((int)(fpi / tW));

            // fpi is advanced elsewhere as fragments are sent (GZ is expected to do this); the
            // loop relies on it reaching aa or it would not end.
            if (fpi < aa)
            {
                //force progress
                IQ(aa);

                try
                {
                    RBf u = new RBf();

                    while (fpi < aa)
                    {
                        ReadFragment((!isFile ? fpn : file), ab, isFile, aa, u);

                        GZ(u, aa);

                        currentFragment++;

                        bool[] cancel = new bool[1];

                        b(currentFragment, totalFragments, cancel);

                        if (cancel[0])
                        {
                            throw new RBi(606, "Upload was aborted by user.");
                        }
                    }
                }
                catch (RBi)
                {
                    //Don't need to wrap this
                    if (isFile)
                    {
                        try
                        {
                            file.tG();
                        }
                        catch (IOException)
                        {
                        }
                    }

                    throw;
                }
                finally
                {
                    EO();
                }
            }

            // StartByte and fragment counters are cleared after every upload, so a resume offset
            // applies to one call only.
            fpi = 0;
            currentFragment = totalFragments = 0;

            // The upload stream is closed here only when Wb() is true.
            if (fpn != null && Wb())
            {
                try
                {
                    fpn.tG();
                }
                catch (Exception e)
                {
                    throw new RBi(612,
                                    "Error when closing stream: " + RBi.U(e));
                }
            }

            if (isFile)
            {
                // File is no longer needed, so close it
                try
                {
                    file.tG();
                }
                catch (System.IO.IOException e)
                {
                    throw new RBi(611,
                                    "Error when closing file: " + RBi.U(e));
                }
            }
        }

        protected internal virtual void GZ(RBf aa, long ab)
        {
        }

        /// <summary>
        /// Returns -1 when the total is unknown. A zero-byte transfer counts as 100% only once
        /// sending or receiving has begun, otherwise as 0%.
        /// </summary>
        private int GetPercentDone()
        {
            long transferred = progressBase + progressDelta;

            if (progressTotal == -1)
            {
                // uncertain length
                return -1;
            }
            else if (transferred == 0)
            {
                if (progressTotal == 0 && (progressState == 2 || progressState == 4))
                {
                    return 100;
                }
                else
                {
                    return 0;
                }
            }
            else if (transferred == progressTotal)
            {
                return 100;
            }
            else
            {
                // Truncates, so 100 is only returned by the equality branch above. Example: 2999
                // of 3000 bytes gives 99.
                return (((int)(transferred / (double)progressTotal * 100)));
            }
        }

        protected internal void El()
        {
            IF(-1);
        }

        /// <summary>
        /// Unlike IQ, this always resets first and enters the receive-start state. A negative aa
        /// leaves the total at -1 so that state 3 can fill it in later from the response.
        /// </summary>
        protected internal void IF(long aa)
        {
            // prepare progress info
            EO();

            progressBase = (fpf ? fpi : 0);
            progressDelta = 0;

            if (aa >= 0)
            {
                progressTotal = aa;

                if (!fpf)
                {
                    progressTotal -= fpi;
                }
            }

            progressState = 3;
        }

        /// <summary>
        /// Nested calls only raise the depth, so the outermost upload keeps its base and total
        /// while inner calls leave them alone.
        /// </summary>
        protected internal void IQ(long aa)
        {
            if (progressDepth == 0)
            {
                // prepare progress info
                EO();
                progressDepth++;

                // With ProgressAbsolute on, counts start at StartByte and the total is the full
                // size. With it off, both are relative to StartByte. Example: size 1000, StartByte
                // 400 gives 400/1000 or 0/600.
                progressBase = (fpf ? fpi : 0);
                progressDelta = 0;

                progressTotal = aa;

                if (!fpf)
                {
                    progressTotal -= fpi;
                }

                progressState = 1;
            }
            else
            {
                progressDepth++;
            }
        }

        /// <summary>
        /// Fires on every unknown-length update, on completion, and otherwise only when the
        /// percentage has moved by at least ProgressStep since the last event. With ProgressStep 0
        /// every update fires.
        /// </summary>
        private void FireProgress(int aa)
        {
            int percent = GetPercentDone();

            if (percent == -1 || percent == 100 || percent - lastPercent >= tF)
            {
                lastPercent = percent;
                CW(aa, (progressBase + progressDelta), progressTotal, lastPercent);
            }
        }

        protected internal void EO()
        {
            ResetProgress(false);
        }

        /// <summary>
        /// Every call lowers the nesting depth; state is cleared only when the outermost level ends
        /// or aa forces it. All counters become -1 so a later IF or IQ must set them again.
        /// </summary>
        private void ResetProgress(bool aa)
        {
            progressDepth--;

            if (aa || progressDepth <= 0)
            {
                progressDepth = 0;
                progressState = 0;

                progressBase = progressDelta = progressTotal = -1;
                lastPercent = -1;
            }
        }

        /// <summary>
        /// Progress is a small state machine: 0 idle, 1 send started, 2 sending, 3 receive started,
        /// 4 receiving. Direction 0 events are only honoured in states 1 and 2, direction 1 events
        /// only in states 3 and 4; everything else is dropped here.
        /// </summary>
        private void UpdateProgress(int aa, long ab)
        {
            if ((progressState == 0) ||
                (progressState <= 2 && aa != 0) ||
                (progressState >= 3 && aa != 1))
            {
                return;
            }

            switch (progressState)
            {
                case 1:
                    try
                    {
                        FireProgress(aa);
                    }
                    finally
                    {
                        progressState = 2;
                    }
                    break;

                // In the sending state, ab of -1 means no byte count (ignored), -2 means a
                // transfer ended, and any other value is the byte count of the current pass added
                // on top of progressBase.
                case 2:
                    if (ab != -1)
                    {
                        // On -2, if the total has not yet been reached the finished pass is folded
                        // into progressBase so the next fragment counts from there. Example: total
                        // 30, base 0, delta 10 gives base 10 and delta 0.
                        if (ab == -2)
                        {
                            if ((progressBase + progressDelta) == progressTotal)
                            {
                                ab = 0;
                            }
                            else
                            {
                                progressBase += progressDelta;
                                progressDelta = 0;
                                return;
                            }
                        }
                        else if ((progressBase + ab) > progressTotal)
                        {
                            ab = progressTotal - progressBase;
                        }

                        if (ab >= 0)
                        {
                            progressDelta = ab;
                        }

                        try
                        {
                            FireProgress(aa);
                        }
                        finally
                        {
                            // Reaching the total exactly ends tracking even if progressDepth is
                            // above zero, so a later fragment starts afresh.
                            if ((progressBase + progressDelta) == progressTotal)
                            {
                                ResetProgress(true);
                            }
                        }
                    }
                    break;

                case 3:
                    // A negative total in the receive-start state means no length was passed to
                    // IF, so it is filled in here from dda[1].n, shifted by StartByte when
                    // progress is absolute.
                    if (progressTotal < 0)
                    {
                        if (B() == 2 && z() == 2)
                        {
                            progressTotal = -1;
                        }
                        else
                        {
                            progressTotal = dda[1].n;

                            if (fpf)
                            {
                                progressTotal += fpi;
                            }
                        }
                    }

                    try
                    {
                        FireProgress(aa);
                    }
                    finally
                    {
                        progressState = 4;
                    }
                    break;

                case 4:
                    // In the receiving state, -2 counts as complete when the total was reached;
                    // with an unknown total (-1) tracking simply stops without a final event.
                    if (ab == -2)
                    {
                        if ((progressBase + progressDelta) == progressTotal)
                        {
                            ab = 0;
                        }
                        else if (progressTotal == -1)
                        {
                            ResetProgress(true);
                            return;
                        }
                    }

                    if (ab >= 0)
                    {
                        progressDelta = ab;
                    }

                    try
                    {
                        FireProgress(aa);
                    }
                    finally
                    {
                        if ((progressBase + progressDelta) == progressTotal)
                        {
                            ResetProgress(true);
                        }
                    }
                    break;

                default:
                    return;
            }
        }

        protected internal void g(string aa, int ab, string ac)
        {
            this.e(aa, ab, ac, true);
        }

        protected internal void e(string aa, int ab, string ac, bool ad)
        {
            AO(aa, ab, ((RHH)this).u.c(ac), -1, ad);
        }

        protected internal virtual void rd()
        {
            fpo.Clear();
            fpp.Clear();
            kx("");
            I("");

            RCD s = base.M();
            PE(null);
            PO(null);
            CloseDecryptingStream(s);
        }

        /// <summary>
        /// A leading UTF-8 byte order mark (fov) is skipped before decoding the response body.
        /// </summary>
        protected internal void Ie(RBx aa)
        {
            byte[] data = dC();
            if (RBV.B(data, fov))
            {
                aa.q(((RHH)this).u.J(data, fov.Length, data.Length - fov.Length));
            }
            else
            {
                aa.q(((RHH)this).u.X(data));
            }
        }

        protected internal virtual void rS()
        {
        }

        protected internal void Is(RBf aa)
        {
            aa.o(dC());
        }

        /// <summary>
        /// PATCH and MOVE are sent as action 5 with the verb overridden by Kc; the override is
        /// always cleared afterwards, even on failure.
        /// </summary>
        protected internal void J(int aa, bool ab)
        {
            RBi e = null;

            try
            {
                if (aa == 7)
                {
                    Kc("PATCH");
                    aa = 5;
                }
                else if (aa == 8)
                {
                    Kc("MOVE");
                    aa = 5;
                }

                Pk(aa);
            }
            catch (RBi ex)
            {
                e = ex;
            }
            finally
            {
                Kc("");
            }

            RBx error = new RBx();
            if (e != null)
            {
                Ie(error);
                // A failure with a response body is passed to Gd, except for codes 301 and 201
                // (301 is what Ex throws). HEAD failures also call rS. The original exception is
                // always rethrown.
                if (error.n() > 0 && e.U() != 301 && e.U() != 201)
                {
                    Gd(error);
                    throw e;
                }
                else
                {
                    if (aa == 3)
                    {
                        rS();
                    }

                    throw e;
                }
            }

            // On success, ab controls whether the response body is decoded and handed to Gm.
            if (ab)
            {
                Ie(error);
                Gm(error);
            }
        }

        private void AppendRawRequest(RBx aa)
        {
            if (!Kw())
            {
                throw new RBi(602, "You must set TransferredRequest to ON first.");
            }
            aa.f((cwx != null ? RHz.HB(cwx) : "") + RHz.HB(cwy.h()));
        }

        private void AppendRawResponse(RBx aa)
        {
            if (!Kw())
            {
                throw new RBi(602, "You must set TransferredRequest to ON first.");
            }
            aa.f(dv() + RHH.d + dw() + RHH.d + RHz.HD(dC()));
        }

        protected internal string Il(string aa)
        {
            RCi cookies = dO();
            for (int z = 0; z < cookies.T(); z++)
            {
                iks ck = (iks)(cookies.s(z));
                if (ck.f(aa))
                {
                    return ck.T();
                }
            }

            return "";
        }

        /// <summary>
        /// Raw request and response text accumulate across calls until Et clears them. Formatting
        /// errors are swallowed so logging never fails a transfer.
        /// </summary>
        protected internal void Ek()
        {
            if (!Kw())
            {
                return;
            }

            try
            {
                if (fpq)
                {
                    l.f("*********BEGIN REQUEST*********\r\n");
                }

                AppendRawRequest(l);

                if (fpq)
                {
                    l.f("\r\n*********END REQUEST*********\r\n");
                    fph.f("*********BEGIN RESPONSE*********\r\n");
                }

                AppendRawResponse(fph);

                if (fpq)
                {
                    fph.f("\r\n*********END RESPONSE*********\r\n");
                }
            }
            catch (Exception)
            {
                //return nothing on error
            }
        }

        protected internal void Et()
        {
            // Clear the RawTransferRequest, RawTransferResponse
            l.w();
            fph.w();
        }

        protected internal void n(string aa, string ab)
        {
            v(fpo, aa, ab, true);
        }

        protected internal void R(string aa, int ab)
        {
            ijH temp = new ijH();
            temp.a(aa);
            temp.L(ab);
            SetParameter(fpo, temp, true);
        }

        protected internal void z(string aa, long ab)
        {
            ijH temp = new ijH();
            temp.a(aa);
            temp.v(ab);
            SetParameter(fpo, temp, true);
        }

        protected internal void Qa(string aa, string ab)
        {
            if (ab != null && T(ab) > 0)
            {
                n(aa, ab);
            }
        }

        protected internal void QI(string aa, int ab)
        {
            ijH temp = new ijH();
            temp.a(aa);
            temp.L(ab);
            SetParameter(fpp, temp, false);
        }

        protected internal void Qg(string aa, long ab)
        {
            ijH temp = new ijH();
            temp.a(aa);
            temp.v(ab);
            SetParameter(fpp, temp, false);
        }

        protected internal void Qs(string aa, string ab)
        {
            v(fpp, aa, ab, false);
        }

        protected internal void v(RCi aa, string ab, string ac, bool ad)
        {
            ijH temp = new ijH();
            temp.a(ab);
            temp.e(ac);
            SetParameter(aa, temp, ad);
        }

        /// <summary>
        /// Parameters with an empty name are dropped. When ac is true duplicates are appended;
        /// otherwise a parameter with the same name (compared via q) has its value replaced.
        /// </summary>
        private void SetParameter(RCi aa, ijH ab, bool ac)
        {
            if (T(ab.L()) == 0)
            {
                return;
            }

            int z = (ac ? -1 : QT(aa, ab.L()));
            if (z >= 0)
            {
                ((ijH)(aa.s(z))).e(ab.J());
            }
            else
            {
                aa.Add(ab);
            }
        }

        protected internal void X(bool aa, string ab, int ac)
        {
            if (aa)
            {
                QI(ab, ac);
            }
        }

        protected internal void D(bool aa, string ab, long ac)
        {
            if (aa)
            {
                Qg(ab, ac);
            }
        }

        protected internal void T(bool aa, string ab, string ac)
        {
            if (aa)
            {
                Qs(ab, ac);
            }
        }

        protected internal void QX(string aa, string ab)
        {
            T((ab != null && T(ab) > 0), aa, ab);
        }

        protected internal bool QD(RCi aa, string ab)
        {
            return (QT(aa, ab) >= 0);
        }

        protected internal int QT(RCi aa, string ab)
        {
            for (int z = 0; z < aa.T(); z++)
            {
                ijH temp = (ijH)(aa.s(z));
                if (q(ab, temp.L()) == 0)
                {
                    return z;
                }
            }

            return -1;
        }

        protected internal void QJ(RCi aa, string ab)
        {
            int z = QT(aa, ab);
            if (z >= 0)
            {
                aa.ky(z);
            }
        }

        protected internal bool Qn(int aa, int ab)
        {
            return ((aa & ab) == ab);
        }

        protected internal void Id(RBx aa)
        {
            aa.q(RHz.I());
        }

        protected internal void J(RBP aa, string ab, RBx ac)
        {
            ac.w();

            if (aa.s() == 0)
            {
                return;
            }

            for (int z = 0; z < aa.s(); z++)
            {
                if (z > 0)
                {
                    ac.f(ab);
                }

                ac.f(aa.L(z));
            }
        }

        protected internal void n(string aa, string ab, RBP ac)
        {
            p(aa, ab, ac, true, false, false);
        }

        /// <summary>
        /// Splits aa on ab into ac, which is emptied first. ad trims each item; empty items are
        /// skipped unless ae keeps them; af allows duplicates.
        /// </summary>
        protected internal void p(string aa, string ab, RBP ac, bool ad, bool ae, bool af)
        {
            if (T(aa) == 0)
            {
                return;
            }

            RBD st = new RBD(aa, ab, false);

            st.L(!ae);
            ac.e();

            RBx list = new RBx();
            while (st.n())
            {
                list.q(st.f());
                if (ad)
                {
                    list.s();
                    if (!ae && list.n() == 0)
                        continue;
                }

                if (af || ac.J(list.f()) < 0)
                {
                    ac.p(list.f());
                }
            }
        }

        protected internal void R(string aa, string ab, RBx ac)
        {
            if (T(aa) == 0)
            {
                return;
            }

            RBP list = new RBP();
            n(aa, ab, list);
            J(list, ab, ac);
        }

        /// <summary>
        /// Splits a remote file path into a parent path and the file's local name
        /// </summary>
        /// <param name="aa">file path (required)</param>
        /// <param name="ab">returns parent path</param>
        /// <param name="ac">returns local file name</param>
        /// <param name="ad">if true, omits a leading slash</param>
        public static void D(string aa, RBx ab, RBx ac, bool ad)
        {
            // With ad set, a leading slash is dropped and the last slash found by Ac splits the
            // path; otherwise AU is used and a path with no slash is taken as a bare file name.
            ab.q(aa);

            if (ad && ab.Af("/"))
            {
                ab.R(1);
            }

            int z = (ad ? ab.Ac("/") : (int)ab.AU("/"));

            if (z > -1)
            {
                // A trailing slash leaves the name output untouched.
                if (z < ab.n() - 1)
                {
                    ac.q(ab.Av(z + 1));
                }

                ab.p(0, z);
            }
            else if (!ad)
            {
                ac.q(ab.f());
                ab.q("");
            }
        }

        protected internal void QR(string aa, string ab)
        {
            z(aa, ab, false);
        }

        /// <summary>
        /// An empty value raises 604 when ac is set, otherwise 202, with ab as the message.
        /// </summary>
        protected internal void z(string aa, string ab, bool ac)
        {
            if (aa == null || T(aa) == 0)
            {
                throw new RBi((ac ? 604 : 202), ab);
            }
        }

        /// <summary>
        /// End of a transfer direction: UpdateProgress gets -2 so it can finalize or carry the
        /// count into the next fragment.
        /// </summary>
        public override void Cr(int aa)
        {
            if (eventSink != null)
            {
                eventSink.Cr(aa);
            }

            UpdateProgress(aa, -2);

        }

        public override void FG(int aa, string ab)
        {
            if (eventSink != null)
            {
                eventSink.FG(aa, ab);
            }
        }

        public virtual void b(int aa, int ab, bool[] ac)
        {
            // nothing
        }

        public override void FV(string aa, string ab)
        {
            if (eventSink != null)
            {
                eventSink.FV(aa, ab);
            }
        }

        public override void H(int aa, string ab, string ac)
        {
            if (eventSink != null)
            {
                eventSink.H(aa, ab, ac);
            }
        }

        public void CW(int aa, long ab, long ac, int ad)
        {
            if (eventSink != null)
            {
                eventSink.CW(aa, ab, ac, ad);
            }
        }

        /// <summary>
        /// Start of a transfer direction: -1 means no byte count, so only the start states advance.
        /// </summary>
        public override void CE(int aa)
        {
            if (eventSink != null)
            {
                eventSink.CE(aa);
            }

            UpdateProgress(aa, -1);
        }

        /// <summary>
        /// CA counts cumulative bytes; base.q() is passed so progress gets the size of the arriving
        /// fragment, per the note below.
        /// </summary>
        public override void CA(int aa, long ab, int ac, byte[] ad)
        {
            if (allowTransferEventOnly)
            {
                dy();
            }

            if (eventSink != null)
            {
                eventSink.CA(aa, ab, ac, ad);
            }

            // Number of bytes transferred is cumulative and is returned from
            // BytesTransferred; this number should be incremental, so we
            // get the number of bytes of the just arrived fragment here:
            UpdateProgress(aa, base.q());
        }
    }
}
