/*
 * Holds an OpenPGP public-key packet: the version, creation time, expiry days, algorithm id and
 * that algorithm's key numbers, each number kept in its own RBx buffer. QA parses the packet body
 * from the input stream and xA writes it back, both switching on the algorithm byte. sM and xN
 * move values between those buffers and RSAParameters, DSAParameters, Hj or YY objects. T computes
 * and caches the fingerprint, and D(RBx) takes the key id from the fingerprint or from the
 * modulus. The value getters call D() first, and the setters call base.n() when they store a
 * value.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;
using talvoria;
namespace talvoria
{
    internal class RNO : RNT
    {
        /// <summary>
        /// Packet version, limited by CheckVersion to 2, 3 or 4; it selects the fingerprint input,
        /// the key-id source and whether expireDays is read or written.
        /// </summary>
        private int version;
        private long createdTime;
        /// <summary>
        /// Validity period in days, read from the stream for versions 2 and 3 and written by xA for
        /// version 3; the constructor starts it at 0.
        /// </summary>
        private int expireDays;
        /// <summary>
        /// Public-key algorithm id: 1 to 3 use the RSA buffers, 17 the DSA buffers, 16 the Hj
        /// buffers, and 18, 19 and 22 the curve fields l, H and m.
        /// </summary>
        protected internal byte           jhi;
        /// <summary>
        /// Curve id, derived from the curve OID in QA or set through X; -1 means none, which makes
        /// n() measure jhj or P instead.
        /// </summary>
        protected internal int            H;
        /// <summary>
        /// Cache filled by T(RBx); it is recomputed only when empty or when YO() returns true.
        /// </summary>
        private            RBx            fingerprint=new RBx();
        /// <summary>
        /// jhj holds the RSA modulus and C the exponent; version 2 and 3 fingerprints and key ids
        /// are built from them.
        /// </summary>
        protected internal RBx            jhj=new RBx();
        protected internal RBx            C=new RBx();
        /// <summary>
        /// P, jhk, i and jhl hold p, q, g and y for DSA; ElGamal uses only P, i and jhl.
        /// </summary>
        protected internal RBx            P=new RBx();
        protected internal RBx            jhk=new RBx();
        protected internal RBx            i=new RBx();
        protected internal RBx            jhl=new RBx();
        /// <summary>
        /// l holds the encoded EC point; m holds the algorithm 18 KDF field with its length byte
        /// first.
        /// </summary>
        protected internal RBx            l=new RBx();
        protected internal RBx            m=new RBx();
        /// <summary>
        /// Starts as a version 4 key with algorithm 1, a creation time from RwY.U() and no curve; 6
        /// goes to the base U, and the subclass RNe passes 14 after this constructor runs.
        /// </summary>
        public RNO()
        {
            U(6);
            this.version = 4;
            this.createdTime = RwY.U();
            this.jhi = 1;
            this.expireDays = 0;
            this.H = -1;
        }
        public int             L()
        {
            D();
            return this.version;
        }
        public void            a(int value)
        {
            if (this.version != value)
            {
                // CheckVersion throws before the field changes, so an unsupported value leaves the
                // stored version as it was.
                CheckVersion(value);
                this.version = value;
                // Only versions 2 and 3 reach the base T(false) call.
                if (this.version <= 3)
                {
                    T(false);
                }
                base.n();
            }
        }
        public long            s()
        {
            D();
            return this.createdTime;
        }
        public void            I(long value)
        {
            if (this.createdTime != value)
            {
                this.createdTime = value;
                base.n();
            }
        }
        public int             B()
        {
            D();
            return this.expireDays;
        }
        public void            g(int value)
        {
            if (this.expireDays != value)
            {
                this.expireDays = value;
                base.n();
            }
        }
        public byte          T()
        {
            D();
            return this.jhi;
        }
        public void            s(byte value)
        {
            if (this.jhi != value)
            {
                this.jhi = value;
                base.n();
            }
        }
        /// <summary>
        /// Returns the key size in bits. With a curve id it is YY.w(H) times 8. Otherwise it
        /// measures the RSA modulus, or the prime P if no modulus is stored, skipping leading zero
        /// bytes. Example: a 257-byte modulus starting with one 0x00 gives (257 - 1) * 8 = 2048.
        /// Counting is in whole bytes, so a first non-zero byte of 0x01 still adds 8 bits.
        /// </summary>
        public int             n()
        {
            D();
            if (this.H != -1)
            {
                return YY.w(this.H)*8;
            }
            // If neither buffer holds bytes, the size is reported as 0.
            if (this.jhj.n() <= 0 && this.P.n() <= 0)
            {
                return 0;
            }
            RBx source = this.jhj.n() > 0 ? this.jhj : this.P;
            int offset = 0;
            while (source.X()[offset] == 0)
            {
                offset++;
            }
            return (source.n() - offset)*8;
        }
        public byte[]          R()
        {
            D();
            return this.jhj.X();
        }
        public int             e()
        {
            D();
            return this.jhj.n();
        }
        /// <summary>
        /// Like the other byte-array setters, this passes data and length to K and then calls
        /// base.n() without comparing against the old content.
        /// </summary>
        public void            s(byte[] data, int length)
        {
            this.jhj.K(data, length);
            base.n();
        }
        public byte[]          M()
        {
            D();
            return this.C.X();
        }
        public int             c()
        {
            D();
            return this.C.n();
        }
        public void            R(byte[] data, int length)
        {
            this.C.K(data, length);
            base.n();
        }
        public byte[]          K()
        {
            D();
            return this.P.X();
        }
        public int             Y()
        {
            D();
            return this.P.n();
        }
        public void            T(byte[] data, int length)
        {
            this.P.K(data, length);
            base.n();
        }
        public byte[]          z()
        {
            D();
            return this.jhk.X();
        }
        public int             sL()
        {
            D();
            return this.jhk.n();
        }
        public void            f(byte[] data, int length)
        {
            this.jhk.K(data, length);
            base.n();
        }
        public byte[]          ss()
        {
            D();
            return this.i.X();
        }
        public int             sB()
        {
            D();
            return this.i.n();
        }
        public void            w(byte[] data, int length)
        {
            this.i.K(data, length);
            base.n();
        }
        public byte[]          sF()
        {
            D();
            return this.jhl.X();
        }
        public int             sT()
        {
            D();
            return this.jhl.n();
        }
        public void            e(byte[] data, int length)
        {
            this.jhl.K(data, length);
            base.n();
        }
        public int             sV()
        {
            D();
            return this.H;
        }
        /// <summary>
        /// Unlike the scalar setters, this calls base.n() even if the curve id is unchanged.
        /// </summary>
        public void            X(int value)
        {
            this.H = value;
            base.n();
        }
        public byte[]          su()
        {
            D();
            return this.l.X();
        }
        public int             sn()
        {
            D();
            return this.l.n();
        }
        public void            U(byte[] data, int length)
        {
            this.l.K(data, length);
            base.n();
        }
        public byte[]          sR()
        {
            D();
            return this.m.X();
        }
        public int             se()
        {
            D();
            return this.m.n();
        }
        /// <summary>
        /// Length of the body that T hashes for version 4. It is used both as the 2-byte length
        /// prefix and as the count of bytes taken from base.Y(). It returns base g() unless a
        /// subclass overrides it.
        /// </summary>
        public virtual int Qy()
        {
            return g();
        }
        /// <summary>
        /// 从公钥包中返回公钥参数结构体
        /// </summary>
        /// <exception cref="RBi"></exception>
        public Object           sM()
        {
            // Rejects versions outside 2 to 4 before the algorithm byte chooses which stored
            // buffers fill the returned object.
            CheckVersion(L());
            switch (T())
            {
                case 1:
                case 2:
                case 3:
                    {
                        return new RSAParameters { Modulus = R(), Exponent = M() };
                    }
                case 17:
                    {
                        return new DSAParameters() { Y = sF(), P = K(), G = ss(), Q = z() };
                    }
                case 16:
                    {
                        return new Hj() { U = K(), m = ss(), T = sF() };
                    }
                case 18:
                case 19:
                case 22:
                    {
                        // The curve id is set before R() is tested. When R() is true, the point
                        // bytes are decoded by RwY.R into H; otherwise the raw point bytes are
                        // handed to L.
                        YY ecKey=new YY();
                        ecKey.vt = sV();
                        if (ecKey.R())
                        {
                            ecKey.H = RwY.R(su());
                        }
                        else
                        {
                            ecKey.L(su());
                        }

                        return ecKey;
                    }
                default:
                    {
                        // Uses the same code, 109, and message as xN and xA for unsupported
                        // algorithm ids.
                        RBx message = new RBx();
                        message.q("Unsupport public-key algorithms: ");
                        message.f(RwY.wJ(T()));
                        throw new RBi(109, message.f());
                    }
            }
        }
        /// <summary>
        /// 将公钥的各个参数打包进公钥数据包
        /// </summary>
        /// <exception cref="RBi"></exception>
        public virtual void       xN(Object parameters)
        {
            if (parameters is RSAParameters)
            {
                // RSAParameters is a struct, so replacing Modulus below changes only this local
                // copy, not the caller's value.
                RSAParameters rsa = (RSAParameters) parameters;
                // Strips leading zero bytes one per pass so jhj starts with a non-zero byte;
                // example: {0x00, 0x00, 0xC1, ...} loses two bytes over two passes.
                while (rsa.Modulus[0] == 0)
                {
                    byte[] trimmed = new byte[rsa.Modulus.Length - 1];
                    RBR.B(rsa.Modulus, 1, trimmed, 0, trimmed.Length);
                    rsa.Modulus = (trimmed);
                }
                s(rsa.Modulus, rsa.Modulus.Length);
                R(rsa.Exponent, rsa.Exponent.Length);
                // Any RSA input sets algorithm 1, replacing whatever algorithm byte the packet
                // held; the DSA and Hj branches set 17 and 16 the same way.
                s((byte) 1);
            } 
            else if (parameters is DSAParameters)
            {
                DSAParameters dsa = (DSAParameters) parameters;
                e(dsa.Y, dsa.Y.Length);
                T(dsa.P, dsa.P.Length);
                w(dsa.G, dsa.G.Length);
                f(dsa.Q, dsa.Q.Length);
                s((byte) 17);
            } 
            else if (parameters is Hj)
            {
                Hj elGamal = (Hj) parameters;
                T(elGamal.U, elGamal.U.Length);
                w(elGamal.m, elGamal.m.Length);
                e(elGamal.T, elGamal.T.Length);
                s((byte) 16);
            } 
            else if (parameters is YY)
            {
                YY ecKey = (YY) parameters;
                // When T() or n() is true, the point comes from H through RwY.IP, with algorithm
                // 18 if n() holds and 22 otherwise; other keys store g(false) bytes as algorithm
                // 19.
                if (ecKey.T() || ecKey.n())
                {
                    X(ecKey.vt);
                    byte[] point = RwY.IP(ecKey.H);
                    U(point, point.Length);
                    s(ecKey.n() ? (byte) 18 : (byte) 22);
                }
                else
                {
                    // Every branch stores the curve id from ecKey.vt.
                    X(ecKey.vt);
                    byte[] encoded = ecKey.g(false);
                    U(encoded, encoded.Length);
                    s((byte) 19);
                }
            }
            else
            {
                // The message names the algorithm already stored in this packet, not the type of
                // the rejected object.
                RBx message = new RBx();
                message.q("Unsupport public-key algorithms: ");
                message.f(RwY.wJ(T()));
                throw new RBi(109, message.f());
            }
        }
        /// <summary>
        /// 默认从密钥ID最低8字节开始读取
        /// </summary>
        /// <exception cref="RBi"></exception>
        public void             D(RBx keyId)
        {
            // Version 4 key ids come from the tail of the fingerprint computed by T: GX receives
            // the fingerprint length minus 8, then 8 bytes from the buffer go to keyId through J.
            CheckVersion(L());
            RBx buffer = new RBx();
            if (L() == 4)
            {
                T(buffer);
                buffer.GX(buffer.n() - 8);
                keyId.J(buffer.X(), 8);
                
            }
            else
            {
                // Versions 2 and 3 read the last 8 bytes of the modulus jhj instead, so at least 8
                // modulus bytes must be stored.
                D();
                keyId.J(this.jhj.AM(this.jhj.n() - 8), 8);
            }
        }
        /// <summary>
        /// 获取公钥密钥指纹
        /// </summary>
        /// <exception cref="RBi"></exception>
        public void           T(RBx target)
        {
            CheckVersion(L());
            if (this.fingerprint.n() <= 0 || this.YO())
            {
                RBx data = new RBx();
                if (L() == 4)
                {
                    // Version 4 hashes byte 153, then Qy() as a 2-byte length, then the body
                    // itself; RwY.e gets hash id 2 for version 4 and 1 otherwise.
                    data.Y((byte) 153);
                    RNT.f(data, this.Qy(), 2);
                }
                HashAlgorithm hash = RwY.e(L() == 4 ? 2 : 1);
                try
                {
                    if (L() == 4)
                    {
                        data.J(base.Y(), Qy());
                    }
                    else
                    {
                        // Versions 2 and 3 hash only the modulus bytes followed by the exponent
                        // bytes, with no prefix or length.
                        if (this.L() == 2 || this.L() == 3)
                        {
                            data.J(this.R(), e());
                            data.J(this.M(), c());
                        }
                    }
                    // RwY.B feeds the collected bytes and RwY.J writes the digest into the cache;
                    // a YV from either step is rethrown as RBi.
                    RwY.B(hash, data.X(), data.n());
                    RwY.J(hash, this.fingerprint);
                }
                catch (YV error)
                {
                    throw new RBi((Exception)error);
                }
            }
            // Each call copies the cached digest into target through K, whether or not it was just
            // recomputed.
            target.K(fingerprint.X(), fingerprint.n());
        }
        /// <summary>
        /// Throws RBi code 108 naming the value for any version other than 2, 3 or 4; a(), sM, D,
        /// T, xA and QA call it before relying on the version.
        /// </summary>
        private void               CheckVersion(int value)
        {
            if (value != 2 && value != 3 && value != 4)
            {
                RBx message = new RBx();
                message.q("Do not support version ");
                message.o(value);
                message.f(" public key or public-subkey packet");
                throw new RBi(108, message.f());
            }
        }
        /// <summary>
        /// 把自己的数据写入主输出流，失败可能抛出异常RBi 
        /// </summary>
        /// <exception cref="RBi"></exception>
        protected internal override void xA(RBx output)
        {
            // Writes the version byte, the creation time through g, a 2-byte expiry only for
            // version 3, and the algorithm byte, then that algorithm's numbers through o.
            CheckVersion(this.version);
            f(output, this.version, 1);
            g(output, this.createdTime);
            if (this.version == 3)
            {
                f(output, this.expireDays, 2);
            }
            f(output, this.jhi, 1);
            var type = this.jhi;
            switch (type)
            {
                case 1:
                case 2:
                case 3:
                    // RSA writes n then e, DSA writes p, q, g, y, and ElGamal writes p, g, y, in
                    // the same order QA reads them.
                    o(output, this.jhj.X(), this.jhj.n());
                    o(output, this.C.X(), this.C.n());
                    break;
                case 17:
                    o(output, this.P.X(), this.P.n());
                    o(output, this.jhk.X(), this.jhk.n());
                    o(output, this.i.X(), this.i.n());
                    o(output, this.jhl.X(), this.jhl.n());
                    break;
                case 16:
                    o(output, this.P.X(), this.P.n());
                    o(output, this.i.X(), this.i.n());
                    o(output, this.jhl.X(), this.jhl.n());
                    break;
                case 18:
                case 19:
                case 22:
                {
                    // The stored curve id H is turned back into OID bytes and written by s before
                    // the point.
                    byte[] curveOid = RwY.IN(sV());
                    s(output, curveOid);
                    o(output, this.l.X(), this.l.n());
                    // Algorithm 18 is followed by a 4-byte KDF field. QA rejects anything whose
                    // length is not 4, so a field that was read always round-trips; otherwise
                    // default values are written.
                    if (this.jhi == 18)
                    {
                        if (this.m.n() == 4)
                        {
                            // m holds the length byte plus the three bytes it announces, as QA
                            // stores them, so all 4 bytes go out unchanged.
                            output.J(this.m.X(), 4);
                        }
                        else
                        {
                            byte[] kdfParameters = new byte[4]; kdfParameters[0]=0x03;kdfParameters[1]=0x01;kdfParameters[2]=0x08;kdfParameters[3]=0x09;
                            output.J(kdfParameters, 4);
                        }
                    }
                    break;
                }
                default:
                {
                    RBx message = new RBx();
                    message.f("Unsupport public-key algorithms: ");
                    message.f(RwY.wJ(this.jhi));
                    throw new RBi(109, message.f());
                }
            }
        }
        /// <summary>
        /// 从主输入流里读取相关数据，失败则抛出异常
        /// </summary>
        /// <exception cref="RBi"></exception>
        protected internal override void  QA()
        {
            // The version is checked right after its byte is read, so an unsupported version stops
            // parsing before the creation time.
            this.version = p(1);
            this.CheckVersion(this.version);
            this.createdTime = this.YU();
            if (this.version == 2 || this.version == 3)
            {
                this.expireDays = this.p(2);
            }
            this.jhi = (byte) this.p(1);
            // Algorithm values outside the listed cases read no key numbers here.
            switch (jhi)
            {
                case 1:
                case 2:
                case 3:
                    this.jhj.w();
                    this.C.w();
                    this.s(this.jhj);
                    this.s(this.C);
                    break;
                case 17:
                    this.P.w();
                    this.jhk.w();
                    this.i.w();
                    this.jhl.w();
                    this.s(this.P);
                    this.s(this.jhk);
                    this.s(this.i);
                    this.s(this.jhl);
                    break;
                case 16:
                    this.P.w();
                    this.i.w();
                    this.jhl.w();
                    this.s(this.P);
                    this.s(this.i);
                    this.s(this.jhl);
                    break;
                case 18:
                case 19:
                case 22:
                {
                    // The curve OID is read into a temporary buffer and the point into l. H is
                    // then derived from the OID bytes through RwY.Ih, so xA later rebuilds the OID
                    // from H.
                    RBx curveOid = new RBx();
                    this.l.w();
                    this.v(curveOid);
                    this.s(this.l);
                    this.H = RwY.Ih(curveOid.X());
                    if (this.jhi == 18)
                    {
                        // m keeps the length byte followed by the bytes it announces; example: a
                        // length of 3 gives 1 + 3 = 4 bytes and passes, while any other length
                        // throws RBi 145.
                        int kdfLength = this.p(1);
                        this.m.w();
                        this.m.w((char) kdfLength);
                        this.D(this.m, kdfLength);
                        if (this.m.n() != 4)
                        {
                            throw new RBi(145, "Invalid KDF parameters.");
                        }
                    }
                    break;
                }
            }
        }
        public override String ToString()
        {
            // The return value is unused; the text is built by appending to jgs and returned by
            // jgs.f().
            base.ToString();
            this.jgs.f("\r\n\tKeyId: ");
            RBx buffer = new RBx();
            // Key id and fingerprint come from D and T, so this throws RBi for an unsupported
            // version.
            D(buffer);
            RwY.NX(buffer.X(), buffer.n(), this.jgs);
            jgs.f("\r\n\tFingerPrint: ");
            buffer.w();
            T(buffer);
            RwY.NX(buffer.X(), buffer.n(), this.jgs);
            this.jgs.f("\r\n\tVersion: ");
            this.jgs.o(this.L());
            this.jgs.f("\r\n\tCreated Time: ");
            // RwY.NL formats the creation time with the given day-month-year pattern.
            RwY.NL(this.s(), "dd-MMM-yyyy HH:mm:ss", this.jgs);
            // Expiry days are shown only for versions 2 and 3.
            if (this.L() == 2 || this.L() == 3)
            {
                this.jgs.f("\r\n\tExpire Days: ");
                this.jgs.o(this.B());
            }
            this.jgs.f("\r\n\tAlgorithm: ");
            this.jgs.f(RwY.wJ(this.T()));
            var type = this.T();
            switch (type)
            {
                case 1:
                case 2:
                case 3:
                    this.jgs.f("\r\n\tn: ");
                    RwY.NX(this.R(), this.e(), this.jgs);
                    this.jgs.f("\r\n\te: ");
                    RwY.NX(this.M(), this.c(), this.jgs);
                    break;
                case 17:
                    this.jgs.f("\r\n\tp: ");
                    RwY.NX(this.K(), this.Y(), this.jgs);
                    this.jgs.f("\r\n\tq: ");
                    RwY.NX(this.z(), this.sL(), this.jgs);
                    this.jgs.f("\r\n\tg: ");
                    RwY.NX(this.ss(), this.sB(), this.jgs);
                    this.jgs.f("\r\n\ty: ");
                    RwY.NX(this.sF(), this.sT(), this.jgs);
                    break;
                case 16:
                    this.jgs.f("\r\n\tp: ");
                    RwY.NX(this.K(), this.Y(), this.jgs);
                    this.jgs.f("\r\n\tg: ");
                    RwY.NX(this.ss(), this.sB(), this.jgs);
                    this.jgs.f("\r\n\ty: ");
                    RwY.NX(this.sF(), this.sT(), this.jgs);
                    break;
                case 18:
                case 19:
                case 22:
                    this.jgs.f("\r\n\tCurve name: ");
                    this.jgs.f(RwY.wI(this.sV()));
                    this.jgs.f("\r\n\tEC point: ");
                    RwY.NX(this.su(), this.sn(), this.jgs);
                    break;
                // An unknown algorithm id is reported in the text rather than thrown, unlike sM
                // and xA.
                default:
                    this.jgs.f("\r\n\tUnsupported public-key algorithm!!!");
                    break;
            }

            return this.jgs.f();
        }
    }
}
