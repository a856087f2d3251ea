/*
 * Performs finite-field Diffie-Hellman key agreement, holding the group (prime and generator), the
 * local private exponent, the local and peer public values and the derived shared secret.
 * InitializeGroup picks a prime from the hex tables, fixes the generator at 2 and then calls
 * GenerateKeyPair, which draws a random exponent and stores Generator^x mod Prime through the
 * subclass. Peer bytes come in through ReceivePeerValue, and GetSharedSecret computes the shared
 * secret on first request after a range check on the peer value. The two nested subclasses differ
 * only in which field holds the local public value and which holds the peer's. The group must be
 * set before the key pair is made, and the peer value must be set before the secret is read.
 */
namespace Ixvazo
{
    /// <summary>
    /// 交换密钥的添加类
    /// </summary>
    internal abstract class DhAgreement
    {
        /// <summary>
        /// 1024
        /// </summary>
        public const int DefaultPrimeBits = 1024;

        /// <summary>
        /// 2048
        /// </summary>
        public const int LargePrimeBits = 2048;

        /// <summary>
        /// 选用2048位素数
        /// </summary>
        public const string Prime2048Hex = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF";

        /// <summary>
        /// 512位素数
        /// </summary>
        public const string Prime512Hex = "ADFD5C434D5AD94D0A7A5C58678D02AE6B1FE7887373951C5AD5C061B28B673E9B61883E77E148D214F2ACB0F753FDE39B33419D82B073F3E7A04D341A269C5B";

        /// <summary>
        /// 1536位
        /// </summary>
        public const string Prime1536Hex = "DF09936D6567325CD4EDE975CB3B9BFFB26C5EC31A71ABA0931BE89AEEB81A531708540B7EA03875E5DF4935ED021F3955D5C941BB682DBDA5425F4EF84DD1F42C6DCC5E313D64DE5B658682A51785102358771DDB6C2B86079C3D0A4EB0DA149E7B2CAC0AC254FFBCD82DF11D74A4E0BBE3FA0AD0675B8A3C6E794E943B7F3799BA8C0F80D602F85D3032D206A96EB16DAFD2C036F8D4F3DA1CCDB2178F08BD851D7BB1C2E964F48F91B2546916E76A80D8E16F700E1FC194308DD6AF5B1533";

        /// <summary>
        /// 3072位
        /// </summary>
        public const string Prime3072Hex = "D3230D237572ECE9F92358715EBAC3A4D89F2D6B4DC39F056450263BEF1665FBD7B93916ABC867B7064802159D273C7EB01C5F9281A3D6DCCB7CF997D385998EC0E1FA3319AFE771A90ADBACEB414A020630D7C7F161FAFEC6C9FC06D3205C712AAE8848A1B2C21DFF301C7FFC0B75D13F060A313C32AFEEAF1493F641760EBEF38829B3371699D2A3264D0ECEB4E5C19581ED8C57699F559B9828BBFE147952E289F0E171C9C60335DD2F492CB409A4DB97BDF86E2DBA605064DB040A3DF5678E24F66718CA115C95C892FF7AEDFAABC2E6414716298CEC1A604270FEADF191B7C8A59C238C395A65442C0B963BF83025BED3951A271B7440EC7687C31DE63355DA7FEAC15DC962C7BF7614EB59B077B9889AD8703DFE98AC99615B722A0ABE89956D1058E025C7733420CB51D7E1608EFF2C0A30C9A5EB77CCA02C6B00CE781B172001C6C458630890062E27CE307D513A7686A69D1D548DE8334B13136D9E842A5E17FD67522C93823E03F08AEE8024AF5D88B2EE01D4D9980084F01CBFBB";

        /// <summary>
        /// 4096位
        /// </summary>
        public const string Prime4096Hex = "DA110847314B537539F2A20681212A0B2ED264BF1F2595B817CC516D5AA4211585948B248F77277B11AB206738C71B5FB2FCC4041927B40B985282795A89EF66BDB111E1D07D790AC487DA5841B66FC407ED5DD8612703136422C442139C12040CE776FEB6C8B59B95408F31FB50073AD54B03F97113E61BE577E76D13AA971BA82CEE621C31C4770A7E076245A16689A9FE3E9190FB617FB330AA70AAC623B447D1858C24993D486C2B9A3C63FFCB3F230E7185F163C1EED434C24EE11EAC5B2369FEAF790523BD8BF7E8F9C87467ED6C89E5596974DCA6960E537259EA3AA587BF5198B26CE37638BC57012851903BB4CC0E2A28EC741EECB6220556EC5C118AE0142E5374AE2A3D1CEF165C09C0988A37877BCA6BBCAE28D52DA6701BF077307195C3618D4CAC58DDF64B6A8C2BF8E2FDCC0840973A8ED1F8413689BE05EA54AB6CD30464F94DD926D8CEC6B56704F534C6D8329A27ECAD9836721BC0C283E63CDA54FCEA851C0203E747BB02B75C92036928EFC201FFCBB747A2E093CCED157C3C3F74258D5607B6B8AA330DECCF42A73A6F81D300BAFCA921BAFF635DFC90824938F7454B258C1967FF90C1D828E028F9FA86AA7B287A87EC750EDCECEEEC223EAEA78511CB3C0130043950478737FDF6D56EA2B705D5E4C57701E955A9C862DBCAF36D0624D2F2C20616AA3E0478A4A722BBA577BC02578EE58DD7278B";

        /// <summary>
        /// 6144位
        /// </summary>
        public const string Prime6144Hex = "E95A4131F86234D27EE1E51791599559EEDB618912E4FE36B81B80CDA4D497959DBFAEE929317A66BE64A328BAB6183EA5A5CBB3581490B4B613B225ADD00EFD38540356E0F4716229CDDB260283AF044FDAF1EF9248BB0CE9031C117CF15D3259B3E7B0301CA1AAC91AFA7A57CCDEED2DA4EFC2DBC7A9FC53BB4D3CB2D57D209D5DDEF25DE14F8226404296BD504EC14F6340F0AA2A1A943B9552C4B91D3EB48C08A13671C36EE5042857625DD2CB58965C0975EB775057FF82BC2B8B69D0BF26E2F80115B3E1A984D1D73D9D02AD69C3A1AF90EC915DE6FC9F574BD755B2EF6BBE62F3717E128DC797A06FE35C1C28CED57A0F64F61A4439ACFE7A7B95A1A948417A5B8B69916A32989B00E2C3FB7C74139A4DA9E533C439E59FC7C4F90780D2BBCDF012C499C15A1E0B5C318F84FB17DF97AB3EC356FD0072CFA3884EFBED319009DE6DBF2A5C7C87A93DEB04CCD9147EF8C9BEC2FD713793E4F0BF8C4EFCEBFBF95D555E523AB5D742808C4E425979A1C216C8CB2B42C7715B8CA5907E84E6FBC35DA7BFBFC892870B659C882C6E3697E0DCC6C24771F26D51A890786DA516DBC2D161680B134F1715B32F734E667650398EC2241AF78877BB3D61D83D0158DDE894862EE6E1BEE278724EA7B34C74F0A5D6B7F79F1322E20AD5757E11D9AC31BFE27C56ABB23A275130533433DC41DDBA1081E3A018E0D0B55DF33ECAE104909DC74F1CA2256CFD423A859B0AC2112A0AE684396C0029AD07D0D30AC84FFD2C2E80B74DE29310FCAFE7D0CB8864729B6FD1F86052D7DD9A9CB085A186259A67C175B3F81C5DA19AFED1BF9C5C07F40A29ED47ED4F1C7DE878B8411E3239ED15AC0E4CCC1D7F8842E9FD9C989F301E2689F800C3D14A38810906A36EEA34207014E99C843C599D56FCFBC14278A2A009C13B6E4AC7460B54D2C7EF38D72AC450540097D2AF609D3FFF874D14582FA8FF21027DEC92844BD22A9A7EC14C66BCC8DB1E058B95AF87ACB60A5725767A76C9185744E483BCCD9278ED9FF15A04061D0F6E32D98B6853A39AA498673C7DD012982B1913B3C3CE2C7080E809C413";

        /// <summary>
        /// 8192位
        /// </summary>
        public const string Prime8192Hex = "D2D64D8CC6FDFA9897C8AE805EA7CB972D7A10F5A268EB5B33B0CCE2C75E480365A49070185D8B316872BAF0F3AAF94498A8E0007A13D574C905441F19D4B0D55A83E2A70C09F7B3E353DEA76F5FEB4191E31F4A52D0BC643B9FD1959BDF8B99C13F245B5D9E8589D6C18A844814486F25A8E189B964A9E72675DDE4D759C901C09F7C24CB3E939B54D2009AE9331446C1EDE5FA9D0A33B36F6A6C9B55E956A94169FBE9C1A24EC9A3E497371F4131F2B1E4FB25A1BB27B23A6661155F37C6EC913E5CB207AD894C2319852C556CA040C6B72DE6E913BCF419E5914507119F771206FAB25B1D6BAD57AFEAF74D807CC576549CD979B0AAC13F5D2B637CCF4A54D2D903A4B29C16B9E8BEE8AD6200D24E4E3E97EB25B2DD13C31AE2A4F27D6EFBFA113F9334F92204FCFFCAA5EBDCCBA986C5B6E665FE71D6654ACA3C8051424133597FD65A18BB2AA24FFDD8B09A8758D984E09BE1F55B16A37B36B058295B1E9942A89D386D4B4DB58C516429248052D97DE42BFC32AB14F13D7F963E86867B8B7245062061C9F315EA94C38FCC0E118373BEFC41D1004CF0FA6D951E20BAC5D2C15F5796163469B88A75FE5F5D2C69C949DA47DAC75D22869F37FAB2490791FA5A5854360EAA13701CEE40EC371797272A12746ABA9CB303224B82F8CCE3F62C0D3EA0D62BF3B2C387E015B1A96A4C4A2A73ADA521B0536B81A536A5119EC559D524BA7F2B25A094A164A4EEBB8ADA886DCBA9647FC4D2D4A91BA0DB32805EDA75B61E09F44BC49862D70B8F28C8E630CD6F0DF245535D79DCD75ECBDE51B29AA6DD3F59736E5028E3AB1E75CFCDA1FF9E6F8D52027A4BC218FC9A9E660BF7EB14D300F4199C04B24725405AFA6535DF0837FEF33C0F8B57B9BDFFB1D956E7B40E822FF40603FB5417523B115FE5864094001CEF2526395C19532F153C4630B95E9835FAC985E1C9DF62188DBA12D5B8BEEB414FFD90AFEDF8F986DF33EF5BC7F7C16ACDC4D40A00822CE17A9724066EED89127195BB9D037CB7FB74AA7178A1A4CBECC5D9F67747AA74156C70E54BABA8641A55B93637385A0D1D56E5220867B5A11ED44CFC405AC238DC39690A966A2DE238FFA1E3B3C859D988DE14916C32AB2A2CB35C57F3609C34F1E8E4B5FAC2F446E0EB78CFD64DD7A3570677D373E8FEC6FF47D5471577D92F22B115D03F302C8CD1A43FCDCEBBA823EE942D7733FF7F78672BEAACCEA279744CC14D60E3912E81A14421989CF5B2C10FD1CDB6CA95E2CA8C574AA6C4F3856602A0D32A9978697752878C0DCB50EF5463EE61C83F776AB9D8098755AF00D2972D3E5E502C39A9CE52C8588472C1D3242CA658290F472D48CB0876752643C2F63CFEB66DF6E93C8BE2404DFA10AB3D8EEF214C371DC0EC29755C086574B1AA92A892B517F6E01056DD5EFEB2437E23100E4A4C3B0B";

        /// <summary>
        /// 素数P
        /// </summary>
        protected internal BigIntegerValue Prime;

        /// <summary>
        /// 生成元，基数
        /// </summary>
        protected internal BigIntegerValue Generator;

        /// <summary>
        /// 本地私有指数
        /// </summary>
        protected internal BigIntegerValue PrivateExponent;

        /// <summary>
        /// Result === K
        /// </summary>
        protected internal BigIntegerValue SharedSecret;

        /// <summary>
        /// In DirectAgreement this holds the local public value, but in SwappedAgreement it holds
        /// the peer's value, so code that reads it directly must know which subclass it has.
        /// </summary>
        protected internal BigIntegerValue PublicValue;

        /// <summary>
        /// The opposite of PublicValue: DirectAgreement stores the peer's value here, while
        /// SwappedAgreement stores the local public value here.
        /// </summary>
        protected internal BigIntegerValue PeerValue;

        protected internal BigIntegerValue Workspace;

        /// <summary>
        /// 素数位数
        /// </summary>
        protected internal int PrimeBitLength;

        /// <summary>
        /// Set only when InitializeGroup is called with its third argument true; otherwise it keeps
        /// the default 0, which GetRequestedSize then returns.
        /// </summary>
        protected internal int RequestedSize;

        #region 抽象方法

        /// <summary>
        /// The subclass decides which field backs the local public value; GetPaddedPublicValue goes
        /// through this method as well.
        /// </summary>
        public abstract byte[] GetPublicBytes();

        /// <summary>
        /// Called by ApplyPrivateExponent with Generator^x mod Prime; the subclass chooses the
        /// field that stores the value.
        /// </summary>
        public abstract void SetOwnPublicValue(BigIntegerValue value);

        /// <summary>
        /// ReceivePeerValue routes here, and nothing is validated at this point; the range check
        /// runs later in ComputeSharedSecret.
        /// </summary>
        public abstract void SetPeerValue(BigIntegerValue value);

        /// <summary>
        /// Needs PrivateExponent, Prime and the peer value already set; both subclasses check the
        /// peer value against the prime before raising it to the private exponent and storing the
        /// result in SharedSecret.
        /// </summary>
        public abstract void ComputeSharedSecret();

        #endregion

        #region 基础工作

        /// <summary>
        /// Returns the f that InitializeGroup received when k was true, before
        /// TlsUtilities.GroupKeySize replaced it; this is 0 if that path never ran.
        /// </summary>
        public int GetRequestedSize()
        {
            return RequestedSize;
        }

        /// <summary>
        /// 获取G
        /// </summary>
        public byte[] GetGeneratorBytes()
        {
            return this.Generator.ToByteArray();
        }

        /// <summary>
        /// 设置生成元
        /// </summary>
        public void SetGenerator(byte[] e)
        {
            // Only replaces the base; the existing key pair is not recomputed, so
            // ApplyPrivateExponent or GenerateKeyPair must run again for the new generator to take
            // effect.
            this.Generator = new BigIntegerValue(1, e);
        }

        /// <summary>
        /// 获取素数模
        /// </summary>
        public byte[] GetPrimeBytes()
        {
            return Prime.ToByteArray();
        }

        /// <summary>
        /// 设置素数模
        /// </summary>
        public void SetPrime(byte[] e)
        {
            // The bit length counts every byte of the array, leading zero bytes included: a
            // 129-byte array whose first byte is zero gives 1032. That figure then sizes the
            // exponent in GenerateKeyPair and the padding in the padded getters.
            PrimeBitLength = e.Length * 8;
            Prime = new BigIntegerValue(1, e);
        }

        /// <summary>
        /// 按素数位数生成密钥对
        /// </summary>
        public void GenerateKeyPair()
        {
            // Requires Prime and Generator to be set already, because ApplyPrivateExponent uses
            // both; the exponent size follows the prime's bit length.
            GenerateExponent(PrimeBitLength);
        }

        public virtual void GenerateExponent(int e)
        {
            // Draws e / 8 random bytes, so e = 1024 gives 128 bytes, and a count not divisible by
            // 8 is truncated: 1020 gives 127 bytes.
            ApplyPrivateExponent(new BigIntegerValue(CryptoUtilities.GenerateRandomBytes(e / 8)));
        }

        /// <summary>
        /// 设置私有指数并计算本地公钥
        /// </summary>
        public void ApplyPrivateExponent(BigIntegerValue e)
        {
            PrivateExponent = e;
            // Hands Generator^PrivateExponent mod Prime to the subclass; for example, generator 2,
            // exponent 5 and prime 23 give 32 mod 23 = 9. A null Generator or Prime fails here, so
            // the group must be set first.
            this.SetOwnPublicValue(this.Generator.ModPow(PrivateExponent, Prime));
        }

        /// <summary>
        /// 对方公钥 Remote Public Key
        /// </summary>
        public virtual void ReceivePeerValue(byte[] e)
        {
            // Builds the value with sign argument 1 from the received bytes. The value is not
            // checked here, so an out-of-range peer value is rejected only when
            // ComputeSharedSecret runs.
            BigIntegerValue f = new BigIntegerValue(1, e);
            SetPeerValue(f);
        }

        /// <summary>
        /// 校验对方公钥满足 1 &lt; y &lt; p-1
        /// </summary>
        private static void CheckPeerValue(BigIntegerValue y, BigIntegerValue p)
        {
            // Both values go through the same byte conversion into System.Numerics.BigInteger so
            // that its comparison operators can be used.
            System.Numerics.BigInteger v = ToUnsignedInteger(y.ToByteArray());
            System.Numerics.BigInteger m = ToUnsignedInteger(p.ToByteArray());
            // Accepts only 2 through p - 2. With p = 23, the values 0, 1, 22 and anything larger
            // are rejected; an empty byte array converts to 0 and is rejected too.
            if (v <= System.Numerics.BigInteger.One || v >= m - System.Numerics.BigInteger.One)
            {
                // Thrown before SharedSecret is assigned, so a rejected peer value leaves
                // SharedSecret null and a later GetSharedSecret call tries again.
                throw new System.Security.Cryptography.CryptographicException("Invalid Diffie-Hellman public value.");
            }
        }

        private static System.Numerics.BigInteger ToUnsignedInteger(byte[] b)
        {
            // One extra byte is allocated and left zero. After the reversal it is the most
            // significant byte, so System.Numerics.BigInteger, which reads little-endian two's
            // complement, never sees a set sign bit: {0x80} becomes {0x80, 0x00} = 128 instead of
            // -128.
            byte[] le = new byte[b.Length + 1];
            for (int i = 0; i < b.Length; i++)
            {
                // Reverses the order so the first input byte becomes the most significant, which
                // treats b as big-endian.
                le[i] = b[b.Length - 1 - i];
            }
            return new System.Numerics.BigInteger(le);
        }

        /// <summary>
        /// 设置模
        /// </summary>
        public void InitializeGroup(bool e, int f, bool k)
        {
            // With k true, the incoming f is kept in RequestedSize and f is replaced by what
            // TlsUtilities.GroupKeySize returns for it; the table lookup below uses the replaced
            // value.
            if (k)
            {
                RequestedSize = f;
                f = TlsUtilities.GroupKeySize(RequestedSize);
            }

            // The generator is 2 whichever prime is chosen below.
            this.Generator = new BigIntegerValue("2", 10);
            // e takes priority: the 512-bit prime is used even when f asks for more, although
            // RequestedSize was already recorded above.
            if (e)
            {
                Prime = new BigIntegerValue(Prime512Hex, 16);
                PrimeBitLength = 512;
            }
            else
            {
                // Starts from the first entry of the chosen table, LargePrime2048Hex when k is
                // true and Prime1024Hex otherwise, and moves to a larger prime only if f asks for
                // more bits.
                Prime = new BigIntegerValue(k ? LargePrime2048Hex : Prime1024Hex, 16);
                PrimeBitLength = k ? LargePrimeBits : DefaultPrimeBits;
                if (f > PrimeBitLength)
                {
                    int[] n = k ? LargePrimeBitLengths : PrimeBitLengths;
                    string[] p = k ? LargePrimeHexValues : PrimeHexValues;
                    // Index 0 is skipped because it equals the default just loaded, and only an
                    // exact match moves to a larger prime. With k false and f = 3072 the scan
                    // stops at index 3 and loads Prime3072Hex; with f = 2500 nothing matches and
                    // the 1024-bit prime stays.
                    for (int r = 1; r < n.Length; r++)
                    {
                        if (f == n[r])
                        {
                            Prime = new BigIntegerValue(p[r], 16);
                            PrimeBitLength = n[r];
                            break;
                        }
                    }
                }
            }
            // Runs last so the key pair uses the final Prime and PrimeBitLength; calling
            // InitializeGroup again replaces both the exponent and the public value.
            GenerateKeyPair();
        }

        public virtual byte[] GetSharedSecret()
        {
            // The secret is computed on first request and then cached. Setting a new peer value
            // alone does not clear SharedSecret, so later calls keep returning the stored bytes.
            if (SharedSecret == null)
            {
                ComputeSharedSecret();
            }
            return SharedSecret.ToByteArray();
        }

        public virtual byte[] GetPaddedSharedSecret()
        {
            // Passes the prime's byte length along with the secret, for example 2048 / 8 = 256
            // bytes, or 64 bytes with the 512-bit prime.
            return CryptoUtilities.PadToLength(PrimeBitLength / 8, GetSharedSecret());
        }

        /// <summary>
        /// 素数位数
        /// </summary>
        public int GetPrimeBitLength()
        {
            return PrimeBitLength;
        }

        public virtual byte[] GetPaddedPublicValue()
        {
            // Uses the same length as GetPaddedSharedSecret, so both padded outputs match the
            // prime's byte size.
            return CryptoUtilities.PadToLength(PrimeBitLength / 8, GetPublicBytes());
        }

        public static DhAgreement CreateDirect()
        {
            // Returns the variant that keeps the local public value in PublicValue.
            return new DirectAgreement();
        }

        public static DhAgreement CreateSwapped()
        {
            // Returns the variant that keeps the local public value in PeerValue.
            return new SwappedAgreement();
        }

        public static DhAgreement CreateGeneric()
        {
            // Returns an EcdhKeyExchange typed as DhAgreement, rather than one of the two nested
            // classes.
            return new EcdhKeyExchange();
        }

        /// <summary>
        /// Only subclasses and the factory methods create instances. No field is set here, so Prime
        /// and Generator stay null until InitializeGroup or the setters run.
        /// </summary>
        protected DhAgreement()
        {
        }

        #endregion

        /// <summary>
        /// These are static fields rather than constants, and static initializers run in textual
        /// order. They must therefore stay above PrimeHexValues and LargePrimeHexValues, or those
        /// arrays would capture null.
        /// </summary>
        public static string Prime1024Hex = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF";

        public static string LargePrime2048Hex = "FFFFFFFFFFFFFFFFADF85458A2BB4A9AAFDC5620273D3CF1D8B9C583CE2D3695A9E13641146433FBCC939DCE249B3EF97D2FE363630C75D8F681B202AEC4617AD3DF1ED5D5FD65612433F51F5F066ED0856365553DED1AF3B557135E7F57C935984F0C70E0E68B77E2A689DAF3EFE8721DF158A136ADE73530ACCA4F483A797ABC0AB182B324FB61D108A94BB2C8E3FBB96ADAB760D7F4681D4F42A3DE394DF4AE56EDE76372BB190B07A7C8EE0A6D709E02FCE1CDF7E2ECC03404CD28342F619172FE9CE98583FF8E4F1232EEF28183C3FE3B1B4C6FAD733BB5FCBC2EC22005C58EF1837D1683B2C6F34A26C1B2EFFA886B423861285C97FFFFFFFFFFFFFFFF";

        public static string LargePrime3072Hex = "FFFFFFFFFFFFFFFFADF85458A2BB4A9AAFDC5620273D3CF1D8B9C583CE2D3695A9E13641146433FBCC939DCE249B3EF97D2FE363630C75D8F681B202AEC4617AD3DF1ED5D5FD65612433F51F5F066ED0856365553DED1AF3B557135E7F57C935984F0C70E0E68B77E2A689DAF3EFE8721DF158A136ADE73530ACCA4F483A797ABC0AB182B324FB61D108A94BB2C8E3FBB96ADAB760D7F4681D4F42A3DE394DF4AE56EDE76372BB190B07A7C8EE0A6D709E02FCE1CDF7E2ECC03404CD28342F619172FE9CE98583FF8E4F1232EEF28183C3FE3B1B4C6FAD733BB5FCBC2EC22005C58EF1837D1683B2C6F34A26C1B2EFFA886B4238611FCFDCDE355B3B6519035BBC34F4DEF99C023861B46FC9D6E6C9077AD91D2691F7F7EE598CB0FAC186D91CAEFE130985139270B4130C93BC437944F4FD4452E2D74DD364F2E21E71F54BFF5CAE82AB9C9DF69EE86D2BC522363A0DABC521979B0DEADA1DBF9A42D5C4484E0ABCD06BFA53DDEF3C1B20EE3FD59D7C25E41D2B66C62E37FFFFFFFFFFFFFFFF";

        public static string LargePrime4096Hex = "FFFFFFFFFFFFFFFFADF85458A2BB4A9AAFDC5620273D3CF1D8B9C583CE2D3695A9E13641146433FBCC939DCE249B3EF97D2FE363630C75D8F681B202AEC4617AD3DF1ED5D5FD65612433F51F5F066ED0856365553DED1AF3B557135E7F57C935984F0C70E0E68B77E2A689DAF3EFE8721DF158A136ADE73530ACCA4F483A797ABC0AB182B324FB61D108A94BB2C8E3FBB96ADAB760D7F4681D4F42A3DE394DF4AE56EDE76372BB190B07A7C8EE0A6D709E02FCE1CDF7E2ECC03404CD28342F619172FE9CE98583FF8E4F1232EEF28183C3FE3B1B4C6FAD733BB5FCBC2EC22005C58EF1837D1683B2C6F34A26C1B2EFFA886B4238611FCFDCDE355B3B6519035BBC34F4DEF99C023861B46FC9D6E6C9077AD91D2691F7F7EE598CB0FAC186D91CAEFE130985139270B4130C93BC437944F4FD4452E2D74DD364F2E21E71F54BFF5CAE82AB9C9DF69EE86D2BC522363A0DABC521979B0DEADA1DBF9A42D5C4484E0ABCD06BFA53DDEF3C1B20EE3FD59D7C25E41D2B669E1EF16E6F52C3164DF4FB7930E9E4E58857B6AC7D5F42D69F6D187763CF1D5503400487F55BA57E31CC7A7135C886EFB4318AED6A1E012D9E6832A907600A918130C46DC778F971AD0038092999A333CB8B7A1A1DB93D7140003C2A4ECEA9F98D0ACC0A8291CDCEC97DCF8EC9B55A7F88A46B4DB5A851F44182E1C68A007E5E655F6AFFFFFFFFFFFFFFFF";

        public static string LargePrime6144Hex = "FFFFFFFFFFFFFFFFADF85458A2BB4A9AAFDC5620273D3CF1D8B9C583CE2D3695A9E13641146433FBCC939DCE249B3EF97D2FE363630C75D8F681B202AEC4617AD3DF1ED5D5FD65612433F51F5F066ED0856365553DED1AF3B557135E7F57C935984F0C70E0E68B77E2A689DAF3EFE8721DF158A136ADE73530ACCA4F483A797ABC0AB182B324FB61D108A94BB2C8E3FBB96ADAB760D7F4681D4F42A3DE394DF4AE56EDE76372BB190B07A7C8EE0A6D709E02FCE1CDF7E2ECC03404CD28342F619172FE9CE98583FF8E4F1232EEF28183C3FE3B1B4C6FAD733BB5FCBC2EC22005C58EF1837D1683B2C6F34A26C1B2EFFA886B4238611FCFDCDE355B3B6519035BBC34F4DEF99C023861B46FC9D6E6C9077AD91D2691F7F7EE598CB0FAC186D91CAEFE130985139270B4130C93BC437944F4FD4452E2D74DD364F2E21E71F54BFF5CAE82AB9C9DF69EE86D2BC522363A0DABC521979B0DEADA1DBF9A42D5C4484E0ABCD06BFA53DDEF3C1B20EE3FD59D7C25E41D2B669E1EF16E6F52C3164DF4FB7930E9E4E58857B6AC7D5F42D69F6D187763CF1D5503400487F55BA57E31CC7A7135C886EFB4318AED6A1E012D9E6832A907600A918130C46DC778F971AD0038092999A333CB8B7A1A1DB93D7140003C2A4ECEA9F98D0ACC0A8291CDCEC97DCF8EC9B55A7F88A46B4DB5A851F44182E1C68A007E5E0DD9020BFD64B645036C7A4E677D2C38532A3A23BA4442CAF53EA63BB454329B7624C8917BDD64B1C0FD4CB38E8C334C701C3ACDAD0657FCCFEC719B1F5C3E4E46041F388147FB4CFDB477A52471F7A9A96910B855322EDB6340D8A00EF092350511E30ABEC1FFF9E3A26E7FB29F8C183023C3587E38DA0077D9B4763E4E4B94B2BBC194C6651E77CAF992EEAAC0232A281BF6B3A739C1226116820AE8DB5847A67CBEF9C9091B462D538CD72B03746AE77F5E62292C311562A846505DC82DB854338AE49F5235C95B91178CCF2DD5CACEF403EC9D1810C6272B045B3B71F9DC6B80D63FDD4A8E9ADB1E6962A69526D43161C1A41D570D7938DAD4A40E329CD0E40E65FFFFFFFFFFFFFFFF";

        public static string LargePrime8192Hex = "FFFFFFFFFFFFFFFFADF85458A2BB4A9AAFDC5620273D3CF1D8B9C583CE2D3695A9E13641146433FBCC939DCE249B3EF97D2FE363630C75D8F681B202AEC4617AD3DF1ED5D5FD65612433F51F5F066ED0856365553DED1AF3B557135E7F57C935984F0C70E0E68B77E2A689DAF3EFE8721DF158A136ADE73530ACCA4F483A797ABC0AB182B324FB61D108A94BB2C8E3FBB96ADAB760D7F4681D4F42A3DE394DF4AE56EDE76372BB190B07A7C8EE0A6D709E02FCE1CDF7E2ECC03404CD28342F619172FE9CE98583FF8E4F1232EEF28183C3FE3B1B4C6FAD733BB5FCBC2EC22005C58EF1837D1683B2C6F34A26C1B2EFFA886B4238611FCFDCDE355B3B6519035BBC34F4DEF99C023861B46FC9D6E6C9077AD91D2691F7F7EE598CB0FAC186D91CAEFE130985139270B4130C93BC437944F4FD4452E2D74DD364F2E21E71F54BFF5CAE82AB9C9DF69EE86D2BC522363A0DABC521979B0DEADA1DBF9A42D5C4484E0ABCD06BFA53DDEF3C1B20EE3FD59D7C25E41D2B669E1EF16E6F52C3164DF4FB7930E9E4E58857B6AC7D5F42D69F6D187763CF1D5503400487F55BA57E31CC7A7135C886EFB4318AED6A1E012D9E6832A907600A918130C46DC778F971AD0038092999A333CB8B7A1A1DB93D7140003C2A4ECEA9F98D0ACC0A8291CDCEC97DCF8EC9B55A7F88A46B4DB5A851F44182E1C68A007E5E0DD9020BFD64B645036C7A4E677D2C38532A3A23BA4442CAF53EA63BB454329B7624C8917BDD64B1C0FD4CB38E8C334C701C3ACDAD0657FCCFEC719B1F5C3E4E46041F388147FB4CFDB477A52471F7A9A96910B855322EDB6340D8A00EF092350511E30ABEC1FFF9E3A26E7FB29F8C183023C3587E38DA0077D9B4763E4E4B94B2BBC194C6651E77CAF992EEAAC0232A281BF6B3A739C1226116820AE8DB5847A67CBEF9C9091B462D538CD72B03746AE77F5E62292C311562A846505DC82DB854338AE49F5235C95B91178CCF2DD5CACEF403EC9D1810C6272B045B3B71F9DC6B80D63FDD4A8E9ADB1E6962A69526D43161C1A41D570D7938DAD4A40E329CCFF46AAA36AD004CF600C8381E425A31D951AE64FDB23FCEC9509D43687FEB69EDD1CC5E0B8CC3BDF64B10EF86B63142A3AB8829555B2F747C932665CB2C0F1CC01BD70229388839D2AF05E454504AC78B7582822846C0BA35C35F5C59160CC046FD8251541FC68C9C86B022BB7099876A460E7451A8A93109703FEE1C217E6C3826E52C51AA691E0E423CFC99E9E31650C1217B624816CDAD9A95F9D5B8019488D9C0A0A1FE3075A577E23183F81D4A3F2FA4571EFC8CE0BA8A4FE8B6855DFE72B0A66EDED2FBABFBE58A30FAFABE1C5D71A87E2F741EF8C1FE86FEA6BBFDE530677F0D97D11D49F7A8443D0822E506A9F4614E011E2A94838FF88CD68C8BB7C5C6424CFFFFFFFFFFFFFFFF";

        /// <summary>
        /// Parallel to PrimeHexValues: the length at index i must describe the prime at the same
        /// index, because InitializeGroup reads both arrays with one index.
        /// </summary>
        public static int[] PrimeBitLengths = new int[]
        {
            1024,
            1536,
            2048,
            3072,
            4096,
            6144,
            8192
        };

        /// <summary>
        /// Index 0 holds Prime1024Hex, the same default InitializeGroup loads when k is false,
        /// which is why its search starts at index 1.
        /// </summary>
        public static string[] PrimeHexValues = new string[]
        {
            Prime1024Hex,
            Prime1536Hex,
            Prime2048Hex,
            Prime3072Hex,
            Prime4096Hex,
            Prime6144Hex,
            Prime8192Hex
        };

        /// <summary>
        /// Parallel to LargePrimeHexValues and used only when InitializeGroup's k is true; the
        /// length and the prime must share each index.
        /// </summary>
        public static int[] LargePrimeBitLengths = new int[]
        {
            2048,
            3072,
            4096,
            6144,
            8192
        };

        /// <summary>
        /// Index 0 is LargePrime2048Hex, the default that InitializeGroup loads before searching,
        /// so that entry is never reached by the loop.
        /// </summary>
        public static string[] LargePrimeHexValues = new string[]
        {
            LargePrime2048Hex,
            LargePrime3072Hex,
            LargePrime4096Hex,
            LargePrime6144Hex,
            LargePrime8192Hex
        };

        /// <summary>
        /// 本地公钥存于PublicValue的D-H实现
        /// </summary>
        internal sealed class DirectAgreement : DhAgreement
        {
            /// <summary>
            /// 返回本地公钥
            /// </summary>
            public override byte[] GetPublicBytes()
            {
                // Reads the local value from PublicValue, which stays null until a key pair has
                // been generated.
                return this.PublicValue.ToByteArray();
            }

            /// <summary>
            /// 设置本地公钥
            /// </summary>
            public override void SetOwnPublicValue(BigIntegerValue e)
            {
                this.PublicValue = e;
            }

            /// <summary>
            /// D-H远程公钥 表示为Remote public key notation
            /// </summary>
            public override void SetPeerValue(BigIntegerValue e)
            {
                // The peer's value is kept in PeerValue, the field that ComputeSharedSecret below
                // validates and raises.
                PeerValue = e;
            }

            /// <summary>
            /// 生成本地共享密钥 K 的重写
            /// </summary>
            public override void ComputeSharedSecret()
            {
                // Validates the peer value before exponentiation; on failure the exception leaves
                // SharedSecret untouched.
                CheckPeerValue(PeerValue, Prime);
                // K = peer^x mod p. With p = 23 and g = 2, the local x = 5 gives public 9 and the
                // peer's 7 gives 13; 13^5 mod 23 = 4, and the peer's side, 9^7 mod 23, is also 4.
                SharedSecret = PeerValue.ModPow(PrivateExponent, Prime);
            }
        }

        /// <summary>
        /// 本地公钥存于PeerValue的D-H实现
        /// </summary>
        internal sealed class SwappedAgreement : DhAgreement
        {
            /// <summary>
            /// 返回本地公钥
            /// </summary>
            public override byte[] GetPublicBytes()
            {
                // In this variant the local public value lives in PeerValue, so this reads
                // PeerValue.
                return PeerValue.ToByteArray();
            }

            /// <summary>
            /// 设置本地公钥
            /// </summary>
            public override void SetOwnPublicValue(BigIntegerValue e)
            {
                // Stores the local public value in PeerValue, the reverse of DirectAgreement.
                PeerValue = e;
            }

            /// <summary>
            /// 设置远程公钥
            /// </summary>
            public override void SetPeerValue(BigIntegerValue e)
            {
                // The peer's value goes into PublicValue, so reading that field here yields the
                // remote side.
                this.PublicValue = e;
            }

            /// <summary>
            /// 重写D-H密钥算法 数据交换
            /// </summary>
            public override void ComputeSharedSecret()
            {
                // Checks PublicValue because that field holds the peer's value in this subclass;
                // the arithmetic then matches DirectAgreement.
                CheckPeerValue(this.PublicValue, Prime);
                SharedSecret = this.PublicValue.ModPow(PrivateExponent, Prime);
            }
        }
    }
}
