/*
 * Holds SSH algorithm names, key-exchange group primes and GSSAPI mechanism OIDs, and turns
 * requested algorithm lists into the subset this process can use. The static constructor builds
 * the Diffie-Hellman and GSS names from group and hash parts, then the default lists and the
 * aligned GroupSizes and GroupPrimes tables, so these fields are ready before any member is used.
 * Each string parse method splits a comma-separated list and hands it to a Filter method, which
 * pairs it with a supported list; the cipher, MAC and public-key lists are rebuilt on every call
 * from CryptoProvider.GetProvider(). FilterSupported does the matching through
 * StringHelper.EqualsIgnoreCase, keeps the request order and throws PgpException with code
 * FailureCode when nothing matches. The GSSAPI helpers read mechanism OIDs through BerCodec and
 * pick Kerberos or NTLM under a bit mask.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Every member that does work is static, and instances carry no state of their own.
	/// </summary>
	internal sealed class KeyExchangeAlgorithms
	{
		public const int C = 0;
		public const int kgh = 1;
		public const int W = 2;
		/// <summary>
		/// FailureCode is the code used by every PgpException thrown in this class.
		/// </summary>
		public const int d = 1000;
		public const int kgi = 1001;
		public const int Code1002 = 1002;
		public const int kgj = 1003;
		public const int M = 1004;
		/// <summary>
		/// Value 1005. Each of the three throws in this class passes it: an unknown mechanism in v,
		/// no agreed mechanism in s, and no known algorithm in FilterSupported.
		/// </summary>
		public const int FailureCode = 1005;
		public const int kgk = 1006;
		public const int kgl = 1010;
		public const int A = 1011;
		public const int Code1012 = 1012;
		public const int L = 1013;
		public const int t = 1014;
		public const int K = 1015;
		public const int i = 1016;
		public const int F = 1020;
		public const int kgm = 1021;
		public const int kgn = 1022;
		public const int u = 1023;
		public const int o = 1024;
		public const int kgo = 1025;
		public const int Q = 1026;
		public const int kgp = 1027;
		public const int Code1034 = 1034;
		public const int pC = 1039;
		public const int pp = 1098;
		public const int pW = 1130;
		public const int pd = 1131;
		public const int pJ = 1132;
		public const int pN = 1133;
		public const int pR = 1141;
		public const int pM = 1200;
		public const byte a = 1;
		public const byte S = 2;
		public const byte y = 3;
		public const byte kgq = 4;
		public const byte kgr = 5;
		public const byte kgs = 6;
		public const byte kgt = 7;
		public const int pg = 1;
		public const int pv = 2;
		public const int pY = 3;
		public const int pA = 4;
		public const int pE = 5;
		public const int pL = 6;
		public const int pt = 7;
		public const int pK = 8;
		public const int pi = 9;
		public const int pF = 10;
		public const int pX = 11;
		public const int pB = 12;
		public const int pu = 13;
		public const int po = 14;
		public const int ps = 15;
		public const byte kgu = 20;
		public const byte kgv = 21;
		/// <summary>
		/// Several byte constants here share a value: kgw, kgx, kgy and khc are 30; G, w, kgz and c
		/// are 31; kha and x are 32; V and khd are 33; khb and Byte34 are 34; Sd, Sp, ST and SL are
		/// 60; SJ and Su are 61. A comparison by value cannot tell those names apart.
		/// </summary>
		public const byte kgw = 30;
		public const byte G = 31;
		public const byte kgx = 30;
		public const byte w = 31;
		public const byte kgy = 30;
		public const byte kgz = 31;
		public const byte kha = 32;
		public const byte V = 33;
		public const byte khb = 34;
		public const byte n = 40;
		public const byte m = 41;
		public const byte khc = 30;
		public const byte Byte34 = 34;
		public const byte c = 31;
		public const byte x = 32;
		public const byte khd = 33;
		public const byte khe = 50;
		public const byte Sa = 51;
		public const byte SS = 52;
		public const byte Sy = 53;
		public const byte Sd = 60;
		public const byte Sp = 60;
		public const byte ST = 60;
		public const byte SJ = 61;
		public const byte SL = 60;
		public const byte Su = 61;
		public const byte SF = 63;
		public const byte SG = 64;
		public const byte SE = 65;
		public const byte Sw = 66;
		public const byte SQ = 80;
		public const byte Sh = 81;
		public const byte SK = 82;
		public const byte SV = 90;
		public const byte SR = 91;
		public const byte Sn = 92;
		public const byte Sm = 93;
		public const byte Si = 94;
		public const byte SO = 95;
		public const byte Sc = 96;
		public const byte Sx = 97;
		public const byte SB = 98;
		public const byte SZ = 99;
		public const byte ya = 100;
		public const int pQ = 1;
		public const int ph = 1;
		public const int pZ = 2;
		public const int WC = 3;
		public const int Wp = 4;
		/// <summary>
		/// The group and hash labels below hold the same text that the static constructor passes as
		/// literals to GetDiffieHellmanName and GetGssName. Changing one of these constants does
		/// not change the built names.
		/// </summary>
		public const string khh = "group1";
		public const int WW = 1024;
		/// <summary>
		/// Stored as hex text. It becomes GroupPrimes[0] and is paired with GroupSizes[0], which is
		/// 1024.
		/// </summary>
		public const string Group1Prime = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF";
		public const string khj = "group14";
		public const int Wd = 2048;
		/// <summary>
		/// Becomes GroupPrimes[2] and is paired with GroupSizes[2], which is 2048.
		/// </summary>
		public const string Group14Prime = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF";
		public const string khl = "group16";
		public const int WJ = 4096;
		public const string k = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A92108011A723C12A787E6D788719A10BDBA5B2699C327186AF4E23C1A946834B6150BDA2583E9CA2AD44CE8DBBBC2DB04DE8EF92E8EFC141FBECAA6287C59474E6BC05D99B2964FA090C3A2233BA186515BE7ED1F612970CEE2D7AFB81BDD762170481CD0069127D5B05AA993B4EA988D8FDDC186FFB7DC90A6C08F4DF435C934063199FFFFFFFFFFFFFFFF";
		public const string khm = "group18";
		public const int WN = 8192;
		/// <summary>
		/// Not placed in GroupPrimes. That table is filled only from Group1Prime, Group14Prime and
		/// the five GexPrime constants.
		/// </summary>
		public const string khn = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A92108011A723C12A787E6D788719A10BDBA5B2699C327186AF4E23C1A946834B6150BDA2583E9CA2AD44CE8DBBBC2DB04DE8EF92E8EFC141FBECAA6287C59474E6BC05D99B2964FA090C3A2233BA186515BE7ED1F612970CEE2D7AFB81BDD762170481CD0069127D5B05AA993B4EA988D8FDDC186FFB7DC90A6C08F4DF435C93402849236C3FAB4D27C7026C1D4DCB2602646DEC9751E763DBA37BDF8FF9406AD9E530EE5DB382F413001AEB06A53ED9027D831179727B0865A8918DA3EDBEBCF9B14ED44CE6CBACED4BB1BDB7F1447E6CC254B332051512BD7AF426FB8F401378CD2BF5983CA01C64B92ECF032EA15D1721D03F482D7CE6E74FEF6D55E702F46980C82B5A84031900B1C9E59E7C97FBEC7E8F323A97A7E36CC88BE0F1D45B7FF585AC54BD407B22B4154AACC8F6D7EBF48E1D814CC5ED20F8037E0A79715EEF29BE32806A1D58BB7C5DA76F550AA3D8A1FBFF0EB19CCB1A313D55CDA56C9EC2EF29632387FE8D76E3C0468043E8F663F4860EE12BF2D5B0B7474D6E694F91E6DBE115974A3926F12FEE5E438777CB6A932DF8CD8BEC4D073B931BA3BC832B68D9DD300741FA7BF8AFC47ED2576F6936BA424663AAB639C5AE4F5683423B4742BF1C978238F16CBE39D652DE3FDB8BEFC848AD922222E04A4037C0713EB57A81A23F0C73473FC646CEA306B4BCBC8862F8385DDFA9D4B7FA2C087E879683303ED5BDD3A062B3CF5B3A278A66D2A13F83F44F82DDF310EE074AB6A364597E899A0255DC164F31CC50846851DF9AB48195DED7EA1B1D510BD7EE74D73FAF36BC31ECFA268359046F4EB879F924009438B481C6CD7889A002ED5EE382BC9190DA6FC026E479558E4475677E9AA9E3050E2765694DFC81F56E880B96E7160C980DD98EDD3DFFFFFFFFFFFFFFFFF";
		public const string GroupExchange = "group-exchange";
		public const string kho = "sha1";
		public const string khp = "sha256";
		public const string P = "sha512";
		public const string khq = "md5";
		/// <summary>
		/// Both GSS key-exchange names are built from this OID and none from NtlmMechanismOid. p, v
		/// and s also compare mechanism OIDs against this text.
		/// </summary>
		public const string KerberosMechanismOid = "1.2.840.113554.1.2.2";
		public const string NtlmMechanismOid = "1.3.6.1.4.1.311.2.2.10";
		public const string KexEcdhNistp256 = "ecdh-sha2-nistp256";
		public const string KexEcdhNistp384 = "ecdh-sha2-nistp384";
		public const string KexEcdhNistp521 = "ecdh-sha2-nistp521";
		public const string KexCurve25519Sha256 = "curve25519-sha256";
		public const string KexCurve25519Sha256Libssh = "curve25519-sha256@libssh.org";
		/// <summary>
		/// Heads the cipher, MAC and compression lists. FilterSupported answers an empty request
		/// with this name only when it is the first entry of the supported list.
		/// </summary>
		public const string NoneAlgorithm = "none";
		public const string CipherAes256Cbc = "aes256-cbc";
		public const string CipherAes192Cbc = "aes192-cbc";
		public const string CipherAes128Cbc = "aes128-cbc";
		public const string Cipher3DesCbc = "3des-cbc";
		public const string CipherAes256Ctr = "aes256-ctr";
		public const string CipherAes192Ctr = "aes192-ctr";
		public const string CipherAes128Ctr = "aes128-ctr";
		public const string Cipher3DesCtr = "3des-ctr";
		public const string CipherCast128Cbc = "cast128-cbc";
		public const string CipherBlowfishCbc = "blowfish-cbc";
		public const string CipherArcfour = "arcfour";
		public const string CipherArcfour128 = "arcfour128";
		public const string CipherArcfour256 = "arcfour256";
		public const string CipherAes128Gcm = "aes128-gcm@openssh.com";
		public const string CipherAes256Gcm = "aes256-gcm@openssh.com";
		public const string CipherChaCha20Poly1305 = "chacha20-poly1305@openssh.com";
		public const string CompressionZlib = "zlib";
		public const string CompressionZlibOpenSsh = "zlib@openssh.com";
		public const string MacHmacSha1 = "hmac-sha1";
		public const string MacHmacSha1Truncated = "hmac-sha1-96";
		public const string MacHmacMd5 = "hmac-md5";
		public const string MacHmacMd5Truncated = "hmac-md5-96";
		public const string MacHmacSha256 = "hmac-sha2-256";
		public const string MacHmacSha256Truncated = "hmac-sha2-256-96";
		public const string MacHmacSha512 = "hmac-sha2-512";
		public const string MacHmacSha512Truncated = "hmac-sha2-512-96";
		public const string MacHmacRipemd160 = "hmac-ripemd160";
		public const string MacHmacRipemd160Truncated = "hmac-ripemd160-96";
		public const string MacHmacSha256Etm = "hmac-sha2-256-etm@openssh.com";
		public const string MacHmacSha512Etm = "hmac-sha2-512-etm@openssh.com";
		public const string HostKeySshRsa = "ssh-rsa";
		public const string HostKeySshDss = "ssh-dss";
		public const string HostKeySshRsaCert = "ssh-rsa-cert-v01@openssh.com";
		public const string HostKeyRsaSha256 = "rsa-sha2-256";
		public const string HostKeyRsaSha512 = "rsa-sha2-512";
		/// <summary>
		/// Re, RU and Rl appear in no supported list built here, so FilterPublicKeyAlgorithms
		/// rejects each of them.
		/// </summary>
		public const string Re = "rsa-sha2-256-cert-v01@openssh.com";
		public const string RU = "rsa-sha2-512-cert-v01@openssh.com";
		public const string HostKeySshEd25519 = "ssh-ed25519";
		public const string Rl = "ssh-ed448";
		public const string HostKeyX509Rsa = "x509v3-sign-rsa";
		public const string HostKeyX509Dss = "x509v3-sign-dss";
		public const string HostKeyEcdsaNistp256 = "ecdsa-sha2-nistp256";
		public const string HostKeyEcdsaNistp384 = "ecdsa-sha2-nistp384";
		public const string HostKeyEcdsaNistp521 = "ecdsa-sha2-nistp521";
		public const string RB = "keepalive@openssh.com";
		/// <summary>
		/// WR and WM are the same bounds that NormalizeGroupSize enforces.
		/// </summary>
		public const int WR = 1024;
		public const int WM = 8192;
		public const int Wg = 1024;
		/// <summary>
		/// Comma-joined host-key names in the form the parse overloads split. Passed through mU,
		/// only the names the provider list also holds survive; for example, ssh-ed25519 drops out
		/// when EdDSA is unsupported.
		/// </summary>
		public const string RC = "ssh-rsa,rsa-sha2-256,rsa-sha2-512,ssh-dss,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,ssh-ed25519";
		/// <summary>
		/// Kept together with the group primes in GroupPrimes, in the order set in the static constructor.
		/// </summary>
		public const string GexPrime1536 = "DF09936D6567325CD4EDE975CB3B9BFFB26C5EC31A71ABA0931BE89AEEB81A531708540B7EA03875E5DF4935ED021F3955D5C941BB682DBDA5425F4EF84DD1F42C6DCC5E313D64DE5B658682A51785102358771DDB6C2B86079C3D0A4EB0DA149E7B2CAC0AC254FFBCD82DF11D74A4E0BBE3FA0AD0675B8A3C6E794E943B7F3799BA8C0F80D602F85D3032D206A96EB16DAFD2C036F8D4F3DA1CCDB2178F08BD851D7BB1C2E964F48F91B2546916E76A80D8E16F700E1FC194308DD6AF5B1533";
		/// <summary>
		/// GexPrime3072, GexPrime4096, GexPrime6144 and GexPrime8192 fill GroupPrimes slots 3 to 6,
		/// paired with sizes 3072, 4096, 6144 and 8192.
		/// </summary>
		public const string GexPrime3072 = "D3230D237572ECE9F92358715EBAC3A4D89F2D6B4DC39F056450263BEF1665FBD7B93916ABC867B7064802159D273C7EB01C5F9281A3D6DCCB7CF997D385998EC0E1FA3319AFE771A90ADBACEB414A020630D7C7F161FAFEC6C9FC06D3205C712AAE8848A1B2C21DFF301C7FFC0B75D13F060A313C32AFEEAF1493F641760EBEF38829B3371699D2A3264D0ECEB4E5C19581ED8C57699F559B9828BBFE147952E289F0E171C9C60335DD2F492CB409A4DB97BDF86E2DBA605064DB040A3DF5678E24F66718CA115C95C892FF7AEDFAABC2E6414716298CEC1A604270FEADF191B7C8A59C238C395A65442C0B963BF83025BED3951A271B7440EC7687C31DE63355DA7FEAC15DC962C7BF7614EB59B077B9889AD8703DFE98AC99615B722A0ABE89956D1058E025C7733420CB51D7E1608EFF2C0A30C9A5EB77CCA02C6B00CE781B172001C6C458630890062E27CE307D513A7686A69D1D548DE8334B13136D9E842A5E17FD67522C93823E03F08AEE8024AF5D88B2EE01D4D9980084F01CBFBB";
		public const string GexPrime4096 = "DA110847314B537539F2A20681212A0B2ED264BF1F2595B817CC516D5AA4211585948B248F77277B11AB206738C71B5FB2FCC4041927B40B985282795A89EF66BDB111E1D07D790AC487DA5841B66FC407ED5DD8612703136422C442139C12040CE776FEB6C8B59B95408F31FB50073AD54B03F97113E61BE577E76D13AA971BA82CEE621C31C4770A7E076245A16689A9FE3E9190FB617FB330AA70AAC623B447D1858C24993D486C2B9A3C63FFCB3F230E7185F163C1EED434C24EE11EAC5B2369FEAF790523BD8BF7E8F9C87467ED6C89E5596974DCA6960E537259EA3AA587BF5198B26CE37638BC57012851903BB4CC0E2A28EC741EECB6220556EC5C118AE0142E5374AE2A3D1CEF165C09C0988A37877BCA6BBCAE28D52DA6701BF077307195C3618D4CAC58DDF64B6A8C2BF8E2FDCC0840973A8ED1F8413689BE05EA54AB6CD30464F94DD926D8CEC6B56704F534C6D8329A27ECAD9836721BC0C283E63CDA54FCEA851C0203E747BB02B75C92036928EFC201FFCBB747A2E093CCED157C3C3F74258D5607B6B8AA330DECCF42A73A6F81D300BAFCA921BAFF635DFC90824938F7454B258C1967FF90C1D828E028F9FA86AA7B287A87EC750EDCECEEEC223EAEA78511CB3C0130043950478737FDF6D56EA2B705D5E4C57701E955A9C862DBCAF36D0624D2F2C20616AA3E0478A4A722BBA577BC02578EE58DD7278B";
		public const string GexPrime6144 = "E95A4131F86234D27EE1E51791599559EEDB618912E4FE36B81B80CDA4D497959DBFAEE929317A66BE64A328BAB6183EA5A5CBB3581490B4B613B225ADD00EFD38540356E0F4716229CDDB260283AF044FDAF1EF9248BB0CE9031C117CF15D3259B3E7B0301CA1AAC91AFA7A57CCDEED2DA4EFC2DBC7A9FC53BB4D3CB2D57D209D5DDEF25DE14F8226404296BD504EC14F6340F0AA2A1A943B9552C4B91D3EB48C08A13671C36EE5042857625DD2CB58965C0975EB775057FF82BC2B8B69D0BF26E2F80115B3E1A984D1D73D9D02AD69C3A1AF90EC915DE6FC9F574BD755B2EF6BBE62F3717E128DC797A06FE35C1C28CED57A0F64F61A4439ACFE7A7B95A1A948417A5B8B69916A32989B00E2C3FB7C74139A4DA9E533C439E59FC7C4F90780D2BBCDF012C499C15A1E0B5C318F84FB17DF97AB3EC356FD0072CFA3884EFBED319009DE6DBF2A5C7C87A93DEB04CCD9147EF8C9BEC2FD713793E4F0BF8C4EFCEBFBF95D555E523AB5D742808C4E425979A1C216C8CB2B42C7715B8CA5907E84E6FBC35DA7BFBFC892870B659C882C6E3697E0DCC6C24771F26D51A890786DA516DBC2D161680B134F1715B32F734E667650398EC2241AF78877BB3D61D83D0158DDE894862EE6E1BEE278724EA7B34C74F0A5D6B7F79F1322E20AD5757E11D9AC31BFE27C56ABB23A275130533433DC41DDBA1081E3A018E0D0B55DF33ECAE104909DC74F1CA2256CFD423A859B0AC2112A0AE684396C0029AD07D0D30AC84FFD2C2E80B74DE29310FCAFE7D0CB8864729B6FD1F86052D7DD9A9CB085A186259A67C175B3F81C5DA19AFED1BF9C5C07F40A29ED47ED4F1C7DE878B8411E3239ED15AC0E4CCC1D7F8842E9FD9C989F301E2689F800C3D14A38810906A36EEA34207014E99C843C599D56FCFBC14278A2A009C13B6E4AC7460B54D2C7EF38D72AC450540097D2AF609D3FFF874D14582FA8FF21027DEC92844BD22A9A7EC14C66BCC8DB1E058B95AF87ACB60A5725767A76C9185744E483BCCD9278ED9FF15A04061D0F6E32D98B6853A39AA498673C7DD012982B1913B3C3CE2C7080E809C413";
		public const string GexPrime8192 = "D2D64D8CC6FDFA9897C8AE805EA7CB972D7A10F5A268EB5B33B0CCE2C75E480365A49070185D8B316872BAF0F3AAF94498A8E0007A13D574C905441F19D4B0D55A83E2A70C09F7B3E353DEA76F5FEB4191E31F4A52D0BC643B9FD1959BDF8B99C13F245B5D9E8589D6C18A844814486F25A8E189B964A9E72675DDE4D759C901C09F7C24CB3E939B54D2009AE9331446C1EDE5FA9D0A33B36F6A6C9B55E956A94169FBE9C1A24EC9A3E497371F4131F2B1E4FB25A1BB27B23A6661155F37C6EC913E5CB207AD894C2319852C556CA040C6B72DE6E913BCF419E5914507119F771206FAB25B1D6BAD57AFEAF74D807CC576549CD979B0AAC13F5D2B637CCF4A54D2D903A4B29C16B9E8BEE8AD6200D24E4E3E97EB25B2DD13C31AE2A4F27D6EFBFA113F9334F92204FCFFCAA5EBDCCBA986C5B6E665FE71D6654ACA3C8051424133597FD65A18BB2AA24FFDD8B09A8758D984E09BE1F55B16A37B36B058295B1E9942A89D386D4B4DB58C516429248052D97DE42BFC32AB14F13D7F963E86867B8B7245062061C9F315EA94C38FCC0E118373BEFC41D1004CF0FA6D951E20BAC5D2C15F5796163469B88A75FE5F5D2C69C949DA47DAC75D22869F37FAB2490791FA5A5854360EAA13701CEE40EC371797272A12746ABA9CB303224B82F8CCE3F62C0D3EA0D62BF3B2C387E015B1A96A4C4A2A73ADA521B0536B81A536A5119EC559D524BA7F2B25A094A164A4EEBB8ADA886DCBA9647FC4D2D4A91BA0DB32805EDA75B61E09F44BC49862D70B8F28C8E630CD6F0DF245535D79DCD75ECBDE51B29AA6DD3F59736E5028E3AB1E75CFCDA1FF9E6F8D52027A4BC218FC9A9E660BF7EB14D300F4199C04B24725405AFA6535DF0837FEF33C0F8B57B9BDFFB1D956E7B40E822FF40603FB5417523B115FE5864094001CEF2526395C19532F153C4630B95E9835FAC985E1C9DF62188DBA12D5B8BEEB414FFD90AFEDF8F986DF33EF5BC7F7C16ACDC4D40A00822CE17A9724066EED89127195BB9D037CB7FB74AA7178A1A4CBECC5D9F67747AA74156C70E54BABA8641A55B93637385A0D1D56E5220867B5A11ED44CFC405AC238DC39690A966A2DE238FFA1E3B3C859D988DE14916C32AB2A2CB35C57F3609C34F1E8E4B5FAC2F446E0EB78CFD64DD7A3570677D373E8FEC6FF47D5471577D92F22B115D03F302C8CD1A43FCDCEBBA823EE942D7733FF7F78672BEAACCEA279744CC14D60E3912E81A14421989CF5B2C10FD1CDB6CA95E2CA8C574AA6C4F3856602A0D32A9978697752878C0DCB50EF5463EE61C83F776AB9D8098755AF00D2972D3E5E502C39A9CE52C8588472C1D3242CA658290F472D48CB0876752643C2F63CFEB66DF6E93C8BE2404DFA10AB3D8EEF214C371DC0EC29755C086574B1AA92A892B517F6E01056DD5EFEB2437E23100E4A4C3B0B";

		public static char PathSeparatorChar;
		public static string PathSeparator;
		/// <summary>
		/// These name fields are public, static and assignable. IsGroupExchange, IsEcdh and the Get
		/// methods read them at call time, so reassigning one changes what those methods accept.
		/// </summary>
		public static string DhGroup1Sha1Name;
		public static string DhGroup14Sha1Name;
		public static string DhGroup14Sha256Name;
		public static string DhGroup16Sha512Name;
		public static string DhGroup18Sha512Name;
		public static string DhGexSha1Name;
		public static string DhGexSha256Name;
		public static string GssGroup1Sha1Name;
		public static string GssGroup14Sha1Name;
		/// <summary>
		/// Built once in the static constructor from the name fields. Later changes to those fields
		/// are not reflected here, whereas GetKexAlgorithms reads the fields again on every call.
		/// </summary>
		public static string[] DefaultKexAlgorithms;
		public static string[] DefaultEncryptionAlgorithms;
		public static string[] DefaultCompressionAlgorithms;
		public static string[] DefaultMacAlgorithms;
		public static string[] DefaultHostKeyAlgorithms;
		public static int[] GroupSizes;
		/// <summary>
		/// Hex strings looked up by the same index as GroupSizes. Nothing in this class parses
		/// them.
		/// </summary>
		public static string[] GroupPrimes;

		/// <summary>
		/// Returns PathSeparator, which the static constructor sets to "/".
		/// </summary>
		public static string lgq
		{
			get { return PathSeparator; }
		}

		/// <summary>
		/// Gives "diffie-hellman-group-exchange-sha256" unless DhGexSha256Name has been reassigned.
		/// </summary>
		public static string GexSha256Name
		{
			get { return DhGexSha256Name; }
		}

		/// <summary>
		/// Returns the GroupSizes array itself, so a write through it changes the table for every
		/// caller and can break its alignment with GroupPrimes.
		/// </summary>
		public static int[] lhv
		{
			get { return GroupSizes; }
		}

		/// <summary>
		/// Returns the GroupPrimes array itself, so the same alignment rule applies to any write
		/// through it.
		/// </summary>
		public static string[] lhw
		{
			get { return GroupPrimes; }
		}

		/// <summary>
		/// Sets nothing. The static constructor has already run by the time an instance exists.
		/// </summary>
		public KeyExchangeAlgorithms()
		{
		}
		/// <summary>
		/// Statements run in order. The name fields must be built before DefaultKexAlgorithms, Y()
		/// and B() read them, or those lists would hold nulls.
		/// </summary>
		static KeyExchangeAlgorithms()
		{
			KeyExchangeAlgorithms.PathSeparatorChar = '/';
			// PathSeparator becomes the one-character string "/".
			KeyExchangeAlgorithms.PathSeparator = KeyExchangeAlgorithms.PathSeparatorChar.ToString() ?? "";
			// Worked example: ("group1", "sha1") gives "diffie-hellman-group1-sha1", and
			// ("group-exchange", "sha256") gives "diffie-hellman-group-exchange-sha256".
			KeyExchangeAlgorithms.DhGroup1Sha1Name = KeyExchangeAlgorithms.GetDiffieHellmanName("group1", "sha1");
			KeyExchangeAlgorithms.DhGroup14Sha1Name = KeyExchangeAlgorithms.GetDiffieHellmanName("group14", "sha1");
			KeyExchangeAlgorithms.DhGroup14Sha256Name = KeyExchangeAlgorithms.GetDiffieHellmanName("group14", "sha256");
			KeyExchangeAlgorithms.DhGroup16Sha512Name = KeyExchangeAlgorithms.GetDiffieHellmanName("group16", "sha512");
			KeyExchangeAlgorithms.DhGroup18Sha512Name = KeyExchangeAlgorithms.GetDiffieHellmanName("group18", "sha512");
			KeyExchangeAlgorithms.DhGexSha1Name = KeyExchangeAlgorithms.GetDiffieHellmanName("group-exchange", "sha1");
			KeyExchangeAlgorithms.DhGexSha256Name = KeyExchangeAlgorithms.GetDiffieHellmanName("group-exchange", "sha256");
			// Both GSS names use the Kerberos OID. They begin "gss-group1-sha1-" and
			// "gss-group14-sha1-" and end in a suffix that GetGssName computes from the encoded
			// OID.
			KeyExchangeAlgorithms.GssGroup1Sha1Name = KeyExchangeAlgorithms.GetGssName("group1", "sha1", "1.2.840.113554.1.2.2");
			KeyExchangeAlgorithms.GssGroup14Sha1Name = KeyExchangeAlgorithms.GetGssName("group14", "sha1", "1.2.840.113554.1.2.2");
			// A preference list with both curve25519 names first and the three NIST ECDH names
			// last. It is not passed through FilterKexAlgorithms, so it is not checked against
			// anything here.
			KeyExchangeAlgorithms.DefaultKexAlgorithms = new string[] { "curve25519-sha256", "curve25519-sha256@libssh.org", KeyExchangeAlgorithms.DhGroup14Sha1Name, KeyExchangeAlgorithms.DhGroup1Sha1Name, KeyExchangeAlgorithms.DhGroup14Sha256Name, KeyExchangeAlgorithms.DhGexSha256Name, KeyExchangeAlgorithms.DhGexSha1Name, KeyExchangeAlgorithms.DhGroup16Sha512Name, KeyExchangeAlgorithms.DhGroup18Sha512Name, "ecdh-sha2-nistp256", "ecdh-sha2-nistp384", "ecdh-sha2-nistp521" };
			// Lists aes256-gcm before aes128-gcm and leaves out "none". Names the provider does
			// not support are not removed from this list.
			KeyExchangeAlgorithms.DefaultEncryptionAlgorithms = new string[] { "aes256-ctr", "aes192-ctr", "aes128-ctr", "aes256-cbc", "aes192-cbc", "aes128-cbc", "3des-ctr", "3des-cbc", "blowfish-cbc", "arcfour256", "arcfour128", "arcfour", "cast128-cbc", "aes256-gcm@openssh.com", "aes128-gcm@openssh.com", "chacha20-poly1305@openssh.com" };
			KeyExchangeAlgorithms.DefaultCompressionAlgorithms = new string[] { "none", "zlib" };
			KeyExchangeAlgorithms.DefaultMacAlgorithms = new string[] { "hmac-sha2-256", "hmac-sha2-512", "hmac-sha1", "hmac-md5", "hmac-ripemd160", "hmac-sha1-96", "hmac-md5-96", "hmac-sha2-256-96", "hmac-sha2-512-96", "hmac-ripemd160-96", "hmac-sha2-256-etm@openssh.com", "hmac-sha2-512-etm@openssh.com" };
			// Includes both X.509 names but not the ssh-rsa certificate name, which
			// GetSupportedPublicKeyAlgorithms can still supply.
			KeyExchangeAlgorithms.DefaultHostKeyAlgorithms = new string[] { "ssh-ed25519", "ecdsa-sha2-nistp256", "ecdsa-sha2-nistp384", "ecdsa-sha2-nistp521", "rsa-sha2-256", "rsa-sha2-512", "ssh-rsa", "ssh-dss", "x509v3-sign-rsa", "x509v3-sign-dss" };
			// Seven sizes in ascending order, and GroupPrimes holds seven values in the same order. Change
			// both together so entries at the same index stay aligned.
			KeyExchangeAlgorithms.GroupSizes = new int[] { 1024, 1536, 2048, 3072, 4096, 6144, 8192 };
			KeyExchangeAlgorithms.GroupPrimes = new string[] { KeyExchangeAlgorithms.Group1Prime, KeyExchangeAlgorithms.GexPrime1536, KeyExchangeAlgorithms.Group14Prime, KeyExchangeAlgorithms.GexPrime3072, KeyExchangeAlgorithms.GexPrime4096, KeyExchangeAlgorithms.GexPrime6144, KeyExchangeAlgorithms.GexPrime8192 };
		}
		/// <summary>
		/// The full key-exchange set used by Z. The order here only affects the error text,
		/// because the result follows the request order.
		/// </summary>
		public static string[] GetKexAlgorithms()
		{
			// ObjectList gathers the names and ToArray(typeof(string)) yields the array that the
			// cast expects. Because curve25519-sha256 comes first rather than "none", an empty
			// request through FilterKexAlgorithms always throws.
			return (string[])new ObjectList { KeyExchangeAlgorithms.KexCurve25519Sha256, KeyExchangeAlgorithms.KexCurve25519Sha256Libssh, KeyExchangeAlgorithms.DhGroup14Sha1Name, KeyExchangeAlgorithms.DhGroup14Sha256Name, KeyExchangeAlgorithms.DhGroup1Sha1Name, KeyExchangeAlgorithms.DhGexSha1Name, KeyExchangeAlgorithms.DhGexSha256Name, KeyExchangeAlgorithms.DhGroup16Sha512Name, KeyExchangeAlgorithms.DhGroup18Sha512Name, KeyExchangeAlgorithms.KexEcdhNistp256, KeyExchangeAlgorithms.KexEcdhNistp384, KeyExchangeAlgorithms.KexEcdhNistp521 }.ToArray(typeof(string));
		}
		/// <summary>
		/// A smaller set used by FilterFipsKexAlgorithms. It leaves out the sha512 groups and both
		/// curve25519 names.
		/// </summary>
		public static string[] GetFipsKexAlgorithms()
		{
			// Also leaves out DhGroup14Sha256Name, so diffie-hellman-group14-sha256 is rejected
			// here while FilterKexAlgorithms accepts it. An empty request throws as well, since
			// the first entry is not "none".
			return (string[])new ObjectList { KeyExchangeAlgorithms.DhGroup14Sha1Name, KeyExchangeAlgorithms.DhGroup1Sha1Name, KeyExchangeAlgorithms.DhGexSha1Name, KeyExchangeAlgorithms.DhGexSha256Name, KeyExchangeAlgorithms.KexEcdhNistp256, KeyExchangeAlgorithms.KexEcdhNistp384, KeyExchangeAlgorithms.KexEcdhNistp521 }.ToArray(typeof(string));
		}
		/// <summary>
		/// True only for the two group-exchange names, which use DhGexSha1Name and DhGexSha256Name.
		/// </summary>
		public static bool IsGroupExchange(string name)
		{
			// Only these two fields are compared. Fixed-group names such as
			// diffie-hellman-group14-sha1 return false.
			return StringHelper.EqualsIgnoreCase(name, KeyExchangeAlgorithms.DhGexSha1Name) || StringHelper.EqualsIgnoreCase(name, KeyExchangeAlgorithms.DhGexSha256Name);
		}
		/// <summary>
		/// Returns true for the three NIST ECDH names and also for both curve25519 names, so
		/// callers that branch on this test treat curve25519 as part of the same family.
		/// </summary>
		public static bool IsEcdh(string name)
		{
			return StringHelper.EqualsIgnoreCase(name, KeyExchangeAlgorithms.KexEcdhNistp256) || StringHelper.EqualsIgnoreCase(name, KeyExchangeAlgorithms.KexEcdhNistp384) || StringHelper.EqualsIgnoreCase(name, KeyExchangeAlgorithms.KexEcdhNistp521) || StringHelper.EqualsIgnoreCase(name, KeyExchangeAlgorithms.KexCurve25519Sha256) || StringHelper.EqualsIgnoreCase(name, KeyExchangeAlgorithms.KexCurve25519Sha256Libssh);
		}
		/// <summary>
		/// Gives the same answer as IsEcdh for every input.
		/// </summary>
		public static bool N(string name)
		{
			return IsEcdh(name);
		}
		/// <summary>
		/// Gives the same answer as IsGroupExchange for every input.
		/// </summary>
		public static bool E(string name)
		{
			return IsGroupExchange(name);
		}
		/// <summary>
		/// Built per call from what CryptoProvider.GetProvider() reports. "none" is always first, and the rest depends on
		/// provider support.
		/// </summary>
		public static string[] GetSupportedCiphers()
		{
			// The provider is fetched on every call rather than cached here, so each call reflects
			// the provider returned at that moment.
			CryptoProvider provider = CryptoProvider.GetProvider();
			ObjectList list = new ObjectList();
			// Added before any provider check. That lets FilterSupported answer an empty cipher
			// request with just "none".
			list.Add(KeyExchangeAlgorithms.NoneAlgorithm);
			// Worked example: a provider that reports only AES gives nine entries, "none" followed
			// by the six CTR and CBC names and the two GCM names.
			if (provider.SupportsSymmetricAlgorithm("AES"))
			{
				list.Add(KeyExchangeAlgorithms.CipherAes256Ctr);
				list.Add(KeyExchangeAlgorithms.CipherAes256Cbc);
				list.Add(KeyExchangeAlgorithms.CipherAes192Ctr);
				list.Add(KeyExchangeAlgorithms.CipherAes192Cbc);
				list.Add(KeyExchangeAlgorithms.CipherAes128Ctr);
				list.Add(KeyExchangeAlgorithms.CipherAes128Cbc);
				list.Add(KeyExchangeAlgorithms.CipherAes128Gcm);
				list.Add(KeyExchangeAlgorithms.CipherAes256Gcm);
			}
			if (provider.SupportsSymmetricAlgorithm("3DES"))
			{
				list.Add(KeyExchangeAlgorithms.Cipher3DesCtr);
				list.Add(KeyExchangeAlgorithms.Cipher3DesCbc);
			}
			// Either provider name enables cast128-cbc, and it is added only once.
			if (provider.SupportsSymmetricAlgorithm("CAST5") || provider.SupportsSymmetricAlgorithm("CAST128"))
			{
				list.Add(KeyExchangeAlgorithms.CipherCast128Cbc);
			}
			if (provider.SupportsSymmetricAlgorithm("BLOWFISH"))
			{
				list.Add(KeyExchangeAlgorithms.CipherBlowfishCbc);
			}
			if (provider.SupportsSymmetricAlgorithm("ARCFOUR"))
			{
				list.Add(KeyExchangeAlgorithms.CipherArcfour);
				list.Add(KeyExchangeAlgorithms.CipherArcfour128);
				list.Add(KeyExchangeAlgorithms.CipherArcfour256);
			}
			if (provider.SupportsSymmetricAlgorithm("CHACHA20-POLY1305"))
			{
				list.Add(KeyExchangeAlgorithms.CipherChaCha20Poly1305);
			}
			return (string[])list.ToArray(typeof(string));
		}
		/// <summary>
		/// Unlike the other lists this can be empty when the provider reports no key types. Passing
		/// an empty result to X as supported would fail at index 0.
		/// </summary>
		public static string[] GetSupportedPublicKeyAlgorithms()
		{
			CryptoProvider provider = CryptoProvider.GetProvider();
			ObjectList list = new ObjectList();
			// RSA support brings five names, including the ssh-rsa certificate form and the X.509
			// form. With rsa-sha2-256 first rather than "none", an empty request through
			// FilterPublicKeyAlgorithms throws.
			if (provider.SupportsAsymmetricAlgorithm("RSA"))
			{
				list.Add(KeyExchangeAlgorithms.HostKeyRsaSha256);
				list.Add(KeyExchangeAlgorithms.HostKeyRsaSha512);
				list.Add(KeyExchangeAlgorithms.HostKeySshRsa);
				list.Add(KeyExchangeAlgorithms.HostKeySshRsaCert);
				list.Add(KeyExchangeAlgorithms.HostKeyX509Rsa);
			}
			if (provider.SupportsAsymmetricAlgorithm("DSA"))
			{
				list.Add(KeyExchangeAlgorithms.HostKeySshDss);
				list.Add(KeyExchangeAlgorithms.HostKeyX509Dss);
			}
			if (provider.SupportsAsymmetricAlgorithm("ECDSA"))
			{
				list.Add(KeyExchangeAlgorithms.HostKeyEcdsaNistp256);
				list.Add(KeyExchangeAlgorithms.HostKeyEcdsaNistp384);
				list.Add(KeyExchangeAlgorithms.HostKeyEcdsaNistp521);
			}
			if (provider.SupportsAsymmetricAlgorithm("EdDSA"))
			{
				list.Add(KeyExchangeAlgorithms.HostKeySshEd25519);
			}
			return (string[])list.ToArray(typeof(string));
		}
		/// <summary>
		/// A fixed list that does not query the provider. "none" comes first, so an empty
		/// compression request yields just "none".
		/// </summary>
		public static string[] GetCompressionAlgorithms()
		{
			return (string[])new ObjectList { KeyExchangeAlgorithms.NoneAlgorithm, KeyExchangeAlgorithms.CompressionZlib, KeyExchangeAlgorithms.CompressionZlibOpenSsh }.ToArray(typeof(string));
		}
		public static string[] GetSupportedMacAlgorithms()
		{
			CryptoProvider provider = CryptoProvider.GetProvider();
			ObjectList list = new ObjectList();
			// Added before the provider checks, as in GetSupportedCiphers, so an empty MAC request
			// yields just "none".
			list.Add(KeyExchangeAlgorithms.NoneAlgorithm);
			// For SHA-1 the truncated name is added before the full one, unlike the other hash
			// groups. This order shows only in error text, because FilterSupported follows the
			// request order.
			if (provider.SupportsKeyedHashAlgorithm("HMACSHA1"))
			{
				list.Add(KeyExchangeAlgorithms.MacHmacSha1Truncated);
				list.Add(KeyExchangeAlgorithms.MacHmacSha1);
			}
			if (provider.SupportsKeyedHashAlgorithm("HMACMD5"))
			{
				list.Add(KeyExchangeAlgorithms.MacHmacMd5);
				list.Add(KeyExchangeAlgorithms.MacHmacMd5Truncated);
			}
			if (provider.SupportsKeyedHashAlgorithm("HMACSHA256"))
			{
				list.Add(KeyExchangeAlgorithms.MacHmacSha256);
				list.Add(KeyExchangeAlgorithms.MacHmacSha256Truncated);
				list.Add(KeyExchangeAlgorithms.MacHmacSha256Etm);
			}
			if (provider.SupportsKeyedHashAlgorithm("HMACSHA512"))
			{
				list.Add(KeyExchangeAlgorithms.MacHmacSha512);
				list.Add(KeyExchangeAlgorithms.MacHmacSha512Truncated);
				list.Add(KeyExchangeAlgorithms.MacHmacSha512Etm);
			}
			if (provider.SupportsKeyedHashAlgorithm("HMACRIPEMD160"))
			{
				list.Add(KeyExchangeAlgorithms.MacHmacRipemd160);
				list.Add(KeyExchangeAlgorithms.MacHmacRipemd160Truncated);
			}
			return (string[])list.ToArray(typeof(string));
		}
		/// <summary>
		/// Bit 1 adds the OID held in KerberosMechanismOid and bit 2 the one in NtlmMechanismOid.
		/// Other bits are ignored. Zero selects all of them, so 0 and 3 both give both OIDs, and 2
		/// gives only NtlmMechanismOid.
		/// </summary>
		public static string[] p(int mechanisms)
		{
			ObjectList list = new ObjectList();
			if (mechanisms == 0)
			{
				// 255 sets every low bit, so both tests below pass.
				mechanisms = 255;
			}
			if ((mechanisms & 1) != 0)
			{
				list.Add(KeyExchangeAlgorithms.KerberosMechanismOid);
			}
			if ((mechanisms & 2) != 0)
			{
				list.Add(KeyExchangeAlgorithms.NtlmMechanismOid);
			}
			// A nonzero mask without bit 1 or bit 2, such as 4, returns an empty array.
			return (string[])list.ToArray(typeof(string));
		}
		/// <summary>
		/// Maps one encoded OID to its mechanism label. Any other OID throws PgpException with code FailureCode rather
		/// than returning null.
		/// </summary>
		public static string v(byte[] data)
		{
			BerCodec reader = new BerCodec(data);
			// Both checks use string.Equals with the constant as receiver, so only an exact,
			// case-sensitive text match returns a label.
			string oid = reader.ReadObjectIdString();
			if (KeyExchangeAlgorithms.KerberosMechanismOid.Equals(oid))
			{
				return "Kerberos";
			}
			if (KeyExchangeAlgorithms.NtlmMechanismOid.Equals(oid))
			{
				return "NTLM";
			}
			throw new PgpException(KeyExchangeAlgorithms.FailureCode, string.Concat("Unknown GSSAPI Mechanism: ", oid));
		}
		/// <summary>
		/// Reads a count and then that many length-prefixed, BER-encoded OIDs, and returns the
		/// label of the first one the mask allows, in the order the reader supplies them. A count
		/// of zero or less skips the loop and goes straight to the throw.
		/// </summary>
		public static string s(ByteBuffer4 reader, int mechanisms)
		{
			int count = reader.ReadInt32();
			if (mechanisms == 0)
			{
				// Same zero-means-all rule as p, so both bits are allowed.
				mechanisms = 255;
			}
			for (int index = 0; index < count; index++)
			{
				BerCodec oidReader = new BerCodec(reader.ReadLengthPrefixed());
				string oid = oidReader.ReadObjectIdString();
				// Returning at the first match leaves any later length-prefixed OIDs unread in the
				// reader.
				if ((mechanisms & 1) != 0 && oid.Equals(KeyExchangeAlgorithms.KerberosMechanismOid))
				{
					return "Kerberos";
				}
				if ((mechanisms & 2) != 0 && oid.Equals(KeyExchangeAlgorithms.NtlmMechanismOid))
				{
					return "NTLM";
				}
			}
			throw new PgpException(KeyExchangeAlgorithms.FailureCode, "Could not agree on GSSAPI Mechanism.");
		}
		private static string GetDiffieHellmanName(string group, string hash)
		{
			// string.Concat treats a null part as empty, and no check is made on the parts. For
			// example, ("group16", "sha512") gives "diffie-hellman-group16-sha512".
			return string.Concat("diffie-hellman-", group, "-", hash);
		}
		/// <summary>
		/// The suffix is StringHelper.GetLatin1String applied to the
		/// StringHelper.EncodeByCode(1, ...) digest of the encoded mechanism OID, so the name
		/// depends on the exact encoding written by BerCodec.WriteObjectId.
		/// </summary>
		private static string GetGssName(string group, string hash, string mechanismOid)
		{
			// The OID is BER-encoded first, so two dotted texts that encode to the same bytes
			// produce the same name.
			BerCodec writer = new BerCodec();
			writer.WriteObjectId(mechanismOid);
			// StringHelper.Encode is called with 1 on the encoded bytes. StringHelper.GetString
			// turns its output into the text placed after the last hyphen.
			byte[] digest = StringHelper.Encode(1, writer.GetEncodedBytes());
			return string.Concat("gss-", group, "-", hash, "-", StringHelper.GetString(digest));
		}
		/// <summary>
		/// Splits a comma-separated list through StringHelper.Tokenize with true, then filters it as compression
		/// names. The four overloads below do the same for ciphers, key exchange, MACs and public
		/// keys.
		/// </summary>
		public static string[] s(string list)
		{
			return KeyExchangeAlgorithms.FilterCompressionAlgorithms(StringHelper.Tokenize(list, ",", true));
		}
		public static string[] q(string list)
		{
			return KeyExchangeAlgorithms.FilterCiphers(StringHelper.Tokenize(list, ",", true));
		}
		public static string[] Y(string list)
		{
			return KeyExchangeAlgorithms.FilterKexAlgorithms(StringHelper.Tokenize(list, ",", true));
		}
		public static string[] h(string list)
		{
			return KeyExchangeAlgorithms.FilterMacAlgorithms(StringHelper.Tokenize(list, ",", true));
		}
		public static string[] mU(string list)
		{
			return KeyExchangeAlgorithms.FilterPublicKeyAlgorithms(StringHelper.Tokenize(list, ",", true));
		}
		/// <summary>
		/// The kind text feeds only the error message, for example "There were no known compression
		/// algorithms in algorithm list ...".
		/// </summary>
		public static string[] FilterCompressionAlgorithms(string[] names)
		{
			return KeyExchangeAlgorithms.FilterSupported(names, "compression", KeyExchangeAlgorithms.GetCompressionAlgorithms());
		}
		public static string[] FilterCiphers(string[] names)
		{
			return KeyExchangeAlgorithms.FilterSupported(names, "cipher", KeyExchangeAlgorithms.GetSupportedCiphers());
		}
		/// <summary>
		/// Checks against the full list from GetKexAlgorithms. FilterFipsKexAlgorithms uses the
		/// smaller list instead.
		/// </summary>
		public static string[] FilterKexAlgorithms(string[] names)
		{
			return KeyExchangeAlgorithms.FilterSupported(names, "key exchange", KeyExchangeAlgorithms.GetKexAlgorithms());
		}
		public static string[] FilterFipsKexAlgorithms(string[] names)
		{
			return KeyExchangeAlgorithms.FilterSupported(names, "FIPS compliant key exchange", KeyExchangeAlgorithms.GetFipsKexAlgorithms());
		}
		public static string[] FilterMacAlgorithms(string[] names)
		{
			return KeyExchangeAlgorithms.FilterSupported(names, "message authentication code", KeyExchangeAlgorithms.GetSupportedMacAlgorithms());
		}
		public static string[] FilterPublicKeyAlgorithms(string[] names)
		{
			return KeyExchangeAlgorithms.FilterSupported(names, "public key", KeyExchangeAlgorithms.GetSupportedPublicKeyAlgorithms());
		}
		/// <summary>
		/// For each requested name in order, scans the supported list from its start, adds the
		/// entry at the first match and moves on to the next requested name. Unknown names are
		/// dropped silently as long as at least one name matches, and duplicates in the request
		/// stay duplicated. Example: {"aes128-ctr", "foo", "aes128-ctr"} against an AES-capable
		/// cipher list gives {"aes128-ctr", "aes128-ctr"}.
		/// </summary>
		public static string[] FilterSupported(string[] requested, string kind, string[] supported)
		{
			ObjectList result = new ObjectList();
			// A null or empty request can yield only "none", and only when "none" is the first
			// supported entry. For the key-exchange and public-key lists it leads to the throw
			// below.
			if (requested == null || requested.Length == 0)
			{
				if (StringHelper.EqualsIgnoreCase(KeyExchangeAlgorithms.NoneAlgorithm, supported[0]))
				{
					result.Add(KeyExchangeAlgorithms.NoneAlgorithm);
				}
			}
			else
			{
				for (int index = 0; index < requested.Length; index++)
				{
					string name = requested[index];
					// The scan starts again from zero for each requested name, so the order of the
					// supported list never changes the order of the result.
					int candidate = 0;
					while (candidate < supported.Length)
					{
						if (StringHelper.EqualsIgnoreCase(name, supported[candidate]))
						{
							// The supported list's own string is stored rather than the caller's,
							// so the output spelling always matches the supported list.
							result.Add(supported[candidate]);
							break;
						}
						else
						{
							candidate++;
						}
					}
				}
			}
			// Every caller goes through here, so a list with no usable names fails with PgpException
			// carrying code FailureCode. It never returns an empty array.
			if (result.Count == 0)
			{
				// The message gives the caller's list and the whole supported list, each joined
				// with commas in its own order, so the user can see which names would have been
				// accepted.
				string message = string.Concat("There were no known ", kind, " algorithms in algorithm list \"", StringHelper.Join(requested, ","), "\". Please use one of the following algorithms: \"", StringHelper.Join(supported, ","), "\".");
				throw new PgpException(KeyExchangeAlgorithms.FailureCode, message);
			}
			return (string[])result.ToArray(typeof(string));
		}
		/// <summary>
		/// Sizes outside 1024 to 8192 fall back to 1024, not to the nearest bound: 512 and 9000
		/// both give 1024. Sizes inside the range come back unchanged even when they are not in
		/// GroupSizes, so 2000 returns 2000. Both bounds are inclusive, so 1024 and 8192 pass as
		/// they are.
		/// </summary>
		public static int NormalizeGroupSize(int size)
		{
			if (size < 1024 || size > 8192)
			{
				size = 1024;
			}
			return size;
		}
	}
}
