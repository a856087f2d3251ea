/*
 * Keeps the state of a JWS header: a signature-algorithm index with name parsing and formatting, a
 * flags word that chooses which certificate fields to include, and a text value passed on when the
 * issuer chain is built. WriteAlgorithmFields writes "alg". Then, when flags are set and the
 * algorithm is an RSA or EC one, it rebuilds the x5c chain from the base class's certificate
 * reference. After that it derives the certificate fields selected by the flag bits from that
 * chain.
 */
namespace Ixvazo {
internal sealed class JwsHeader:JwsHeader2 {
public const int AlgUnknown = -1;
public const int AlgHs256 = 0;
public const int AlgHs384 = 1;
public const int AlgHs512 = 2;
public const int AlgRs256 = 3;
public const int AlgRs384 = 4;
public const int AlgRs512 = 5;
public const int AlgEs256 = 6;
public const int AlgEs384 = 7;
public const int AlgEs512 = 8;
public const int AlgPs256 = 9;
public const int AlgPs384 = 10;
public const int AlgPs512 = 11;
public const int AlgNone = 12;
public const int AlgEs256K = 13;
public const string AlgHs256Name = "HS256";
public const string AlgHs384Name = "HS384";
public const string AlgHs512Name = "HS512";
public const string AlgRs256Name = "RS256";
public const string AlgRs384Name = "RS384";
public const string AlgRs512Name = "RS512";
public const string AlgEs256Name = "ES256";
public const string AlgEs384Name = "ES384";
public const string AlgEs512Name = "ES512";
public const string AlgPs256Name = "PS256";
public const string AlgPs384Name = "PS384";
public const string AlgPs512Name = "PS512";
public const string AlgNoneName = "none";
public const string AlgEs256KName = "ES256K";
/// <summary>
/// Holds one of the Alg* constants, or -1 when ParseAlg matched nothing; Reset sets it to 0
/// (HS256).
/// </summary>
private int algorithm;
/// <summary>
/// Bits 1, 2, 4 and 8 are read by the four Includes*Flag methods below; other bits are stored but
/// never checked.
/// </summary>
private int flags;
private TextBuffer certificateChainPath = new TextBuffer();
public JwsHeader() {
Reset();
}
public int GetX5u() {
return algorithm;
}
public void SetAlgIndex(int f) {
algorithm = f;
}
public string GetAlgName() {
return FormatAlg(algorithm);
}
public void SetAlgName(string f) {
algorithm = ParseAlg(f);
}
public override void Reset() {
base.Reset();
algorithm = 0;
flags = 0;
certificateChainPath.Clear();
}
/// <summary>
/// True for the HMAC indexes 0–2.
/// </summary>
public bool GetJku() {
return algorithm == 0 || algorithm == 1 || algorithm == 2;
}
/// <summary>
/// Covers both the RS (3–5) and PS (9–11) indexes.
/// </summary>
public bool IsRsaFamily() {
return algorithm == 3 || algorithm == 4 || algorithm == 5 || algorithm == 9 || algorithm == 10 || algorithm == AlgPs512;
}
/// <summary>
/// True for ES256, ES384, ES512 and ES256K.
/// </summary>
public bool GetKeyId() {
return algorithm == 6 || algorithm == 7 || algorithm == 8 || algorithm == AlgEs256K;
}
public bool GetHeaderType() {
return algorithm == 12;
}
public bool GetX5c() {
return algorithm ==  - 1;
}
public void SetContentType(string f) {
certificateChainPath.SetText(f);
}
public string GetCertificateThumbprint() {
return certificateChainPath.GetText();
}
public void SetFlags(int f) {
flags = f;
}
public int GetX5t() {
return flags;
}
public bool IncludesThumbprintFlag() {
return (flags & 1) != 0;
}
public bool IncludesX5cFlag() {
return (flags & 2) != 0;
}
public bool IncludesX5cChainFlag() {
return (flags & 4) != 0;
}
public bool IncludesJwkFlag() {
return (flags & 8) != 0;
}
/// <summary>
/// When bit 1, 2 or 4 is set for an RSA or EC algorithm, the certificate must not be self-signed
/// and must have a common name, or PgpException 205 is thrown. When flags are zero or the algorithm
/// is HMAC or none, the chain is not rebuilt and the current chain is used. Bit 8 throws
/// PgpException 206 only after the other fields have already been set.
/// </summary>
protected internal override void WriteAlgorithmFields(ObjectList f) {
JwsHeader2.AddHeader(f, "alg", this.GetAlgName(), 2);
if (this.GetX5t() != 0) {
if (this.GetKeyId() || IsRsaFamily()) {
if (this.IncludesThumbprintFlag() || IncludesX5cFlag() || this.IncludesX5cChainFlag()) {
if (base.certificateReference.IsSelfSigned() || StringHelper.IsEmpty(base.certificateReference.GetCommonName())) {
throw new PgpException(205, "Certificate must be set to an X.509 certificate for the specified IncludeCertificateFormat.");
}
}
// The chain is emptied before the issuer certificates are appended, so writing twice does not
// duplicate entries.
ClearX5cChain();
ObjectList n = new ObjectList();
CertificateEncoding.AppendIssuerChain(base.certificateReference, certificateChainPath.GetText(), n);
for (int o = 0; o < n.GetCount(); o ++ ) {
this.AddX5cEntry(StringHelper.GetString(((CertificateManager2)n.Get(o)).GetKeyBytes()));
}
}
}
ValueStack i = GetX5cChain();
if (this.IncludesThumbprintFlag()) {
if (IsRsaFamily() || this.GetKeyId()) {
TextBuffer u = new TextBuffer();
JwsHeader2.WriteCertificateArray(i, u);
base.SetX5c(u.GetText());
}
}
if (IncludesX5cFlag()) {
// Bits 2 and 4 read the first chain entry no matter which algorithm is set.
CertificateManager2 v = new CertificateManager2(7, i.ItemAsText(0), "", "*");
SetX5tAndCopy(v.GetSubjectText());
}
if (this.IncludesX5cChainFlag()) {
CertificateManager2 z = new CertificateManager2(7, i.ItemAsText(0), "", "*");
SetX5tS256AndCopy(z.GetIssuerHash());
}
if (IncludesJwkFlag()) {
throw new PgpException(206, "JWK is not yet implemented for IncludeCertificateFormat.");
}
}
/// <summary>
/// This is a shallow copy, so the clone shares certificateChainPath with the original.
/// </summary>
public override object Clone() {
return MemberwiseClone();
}
/// <summary>
/// Matching is exact; for example "PS512" gives 11 and "ps512" gives -1.
/// </summary>
private static int ParseAlg(string f) {
TextBuffer i = new TextBuffer();
i.SetText(f);
if (i.Equal("HS256")) {
return 0;
}
if (i.Equal(AlgHs384Name)) {
return 1;
}
if (i.Equal("HS512")) {
return 2;
}
if (i.Equal("RS256")) {
return 3;
}
if (i.Equal("RS384")) {
return 4;
}
if (i.Equal("RS512")) {
return 5;
}
if (i.Equal(AlgEs256Name)) {
return 6;
}
if (i.Equal("ES384")) {
return 7;
}
if (i.Equal(AlgEs512Name)) {
return 8;
}
if (i.Equal("PS256")) {
return 9;
}
if (i.Equal("PS384")) {
return 10;
}
if (i.Equal("PS512")) {
return AlgPs512;
}
if (i.Equal("none")) {
return 12;
}
if (i.Equal("ES256K")) {
return AlgEs256K;
}
return  - 1;
}
/// <summary>
/// Indexes outside 0–13 give an empty "alg" name.
/// </summary>
private static string FormatAlg(int f) {
switch (f) {
case 0:
return "HS256";
case 1:
return AlgHs384Name;
case 2:
return "HS512";
case 3:
return "RS256";
case 4:
return "RS384";
case 5:
return "RS512";
case 6:
return AlgEs256Name;
case 7:
return "ES384";
case 8:
return AlgEs512Name;
case 9:
return "PS256";
case 10:
return "PS384";
case 11:
return "PS512";
case 12:
return "none";
case 13:
return "ES256K";
default:
return "";
}
}
}

}
