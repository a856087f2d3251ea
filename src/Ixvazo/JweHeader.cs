/*
 * Keeps the state of a JWE header: the key-management and content-encryption algorithms as integer
 * indexes that map to and from their names, plus the optional compression, party info (apu/apv),
 * ephemeral EC key, PBES2 salt and iteration count. The constructor calls Reset, which clears
 * every field and then the base header. WriteAlgorithmFields emits "alg" first and then each
 * optional JWE parameter only when it holds a value, so unset fields never appear in the output.
 * The static WriteEcKey, ReadEcKey and ParseEcKeyJson turn an EcKeyPair into JSON key text and
 * back, and the header uses them for the "epk" value.
 */
namespace Ixvazo {
internal sealed class JweHeader:JwsHeader2 {
public const int AlgUnknown = -1;
public const int AlgRsa1_5 = 0;
public const int AlgRsaOaep = 1;
public const int AlgRsaOaep256 = 2;
public const int AlgA128Kw = 3;
public const int AlgA192Kw = 4;
public const int AlgA256Kw = 5;
public const int AlgDirect = 6;
public const int AlgEcdhEs = 7;
public const int AlgEcdhEsA128Kw = 8;
public const int AlgEcdhEsA192Kw = 9;
public const int AlgEcdhEsA256Kw = 10;
public const int AlgA128GcmKw = 11;
public const int AlgA192GcmKw = 12;
public const int AlgA256GcmKw = 13;
public const int AlgPbes2Hs256A128Kw = 14;
public const int AlgPbes2Hs384A192Kw = 15;
public const int AlgPbes2Hs512A256Kw = 16;
public const string AlgRsa1_5Name = "RSA1_5";
public const string AlgRsaOaepName = "RSA-OAEP";
public const string AlgRsaOaep256Name = "RSA-OAEP-256";
public const string AlgA128KwName = "A128KW";
public const string AlgA192KwName = "A192KW";
public const string AlgA256KwName = "A256KW";
public const string AlgDirectName = "dir";
public const string AlgEcdhEsName = "ECDH-ES";
public const string AlgEcdhEsA128KwName = "ECDH-ES+A128KW";
public const string AlgEcdhEsA192KwName = "ECDH-ES+A192KW";
public const string AlgEcdhEsA256KwName = "ECDH-ES+A256KW";
public const string AlgA128GcmKwName = "A128GCMKW";
public const string AlgA192GcmKwName = "A192GCMKW";
public const string AlgA256GcmKwName = "A256GCMKW";
public const string AlgPbes2Hs256A128KwName = "PBES2-HS256+A128KW";
public const string AlgPbes2Hs384A192KwName = "PBES2-HS384+A192KW";
public const string AlgPbes2Hs512A256KwName = "PBES2-HS512+A256KW";
public const int EncUnknown =  - 1;
public const int EncA128CbcHs256 = 0;
public const int EncA192CbcHs384 = 1;
public const int EncA256CbcHs512 = 2;
public const int EncA128Gcm = 3;
public const int EncA192Gcm = 4;
public const int EncA256Gcm = 5;
public const string EncA128CbcHs256Name = "A128CBC-HS256";
public const string EncA192CbcHs384Name = "A192CBC-HS384";
public const string EncA256CbcHs512Name = "A256CBC-HS512";
public const string EncA128GcmName = "A128GCM";
public const string EncA192GcmName = "A192GCM";
public const string EncA256GcmName = "A256GCM";
/// <summary>
/// Holds one of the Alg* constants, or -1 when ParseKeyAlg matched nothing; Reset sets it to 0, not
/// AlgUnknown.
/// </summary>
private int keyAlgIndex;
private int encAlgIndex;
private int pbes2Count;
/// <summary>
/// A value of zero or below means "not set", and GetKeyLength then falls back to
/// GetDefaultKeyLength.
/// </summary>
private int keyLength;
private TextBuffer compression = new TextBuffer();
private TextBuffer partyUInfo = new TextBuffer();
private TextBuffer partyVInfo = new TextBuffer();
private EcKeyPair ephemeralKey = new EcKeyPair();
private ByteBuffer3 salt = new ByteBuffer3();
public JweHeader() {
Reset();
}
public int GetKeyId() {
return keyAlgIndex;
}
public string GetKeyAlgName() {
return FormatKeyAlg(keyAlgIndex);
}
/// <summary>
/// There is no range check here; an index outside 0–16 is written as an empty "alg" value by
/// FormatKeyAlg.
/// </summary>
public void SetKeyAlgIndex(int c) {
keyAlgIndex = c;
}
public void SetKeyAlgName(string c) {
keyAlgIndex = ParseKeyAlg(c);
}
public void SetContentType(string c) {
compression.SetText(c);
}
public string GetX5c() {
return compression.GetText();
}
/// <summary>
/// Text starting with "[b64]" or "[B64]" is converted to bytes by LoadPartyInfo; any other text is
/// stored as it is.
/// </summary>
public void SetApu(string c) {
LoadPartyInfo(c, partyUInfo);
}
public void SetApuBytes(byte[] c) {
partyUInfo.SetBytes(c);
}
public byte[] GetApuBytes() {
return partyUInfo.GetBytes();
}
public string GetIv() {
return partyUInfo.GetText();
}
public void SetApv(string c) {
LoadPartyInfo(c, partyVInfo);
}
public void SetApvBytes(byte[] c) {
partyVInfo.SetBytes(c);
}
public byte[] GetApvBytes() {
return partyVInfo.GetBytes();
}
public string GetApv() {
return partyVInfo.GetText();
}
public void ReadEphemeralKey(JsonWriter c) {
ReadEcKey(c, ephemeralKey);
}
public void SetEphemeralKey(EcKeyPair c) {
ephemeralKey.CopyPublicPartFrom(c);
}
public void WriteEphemeralKey(TextBuffer c) {
WriteEcKey(ephemeralKey, c);
}
/// <summary>
/// Returns the header's own instance, so changes made by the caller show up in the next "epk"
/// written.
/// </summary>
public EcKeyPair GetEphemeralKey() {
return ephemeralKey;
}
public void SetSalt(byte[] c) {
salt.SetData(c);
}
public byte[] GetSalt() {
return salt.GetBytes();
}
public void SetPbes2Count(int c) {
this.pbes2Count = c;
}
public int GetContentType() {
return this.pbes2Count;
}
public void SetEncAlgName(string c) {
SetEncAlgIndex(ParseEncAlg(c));
}
public void SetEncAlgIndex(int c) {
encAlgIndex = c;
}
public int GetEncAlgIndex() {
return encAlgIndex;
}
public string GetX5u() {
return FormatEncAlg(encAlgIndex);
}
/// <summary>
/// Both algorithm indexes return to 0 (RSA1_5 and A128CBC-HS256), not to -1, so a reset header
/// reports known algorithms.
/// </summary>
public override void Reset() {
base.Reset();
compression.Clear();
partyUInfo.Clear();
partyVInfo.Clear();
ephemeralKey.ResetKey();
salt.Clear();
this.pbes2Count = 0;
keyAlgIndex = 0;
encAlgIndex = 0;
keyLength = 0;
}
/// <summary>
/// Example: with keyLength 0 and encAlgIndex 2, the result comes from the default table and is 64.
/// </summary>
public int GetKeyLength() {
if (keyLength <= 0) {
return this.GetDefaultKeyLength();
}
return keyLength;
}
/// <summary>
/// The CBC-HS composite algorithms get twice the AES key size, because their key holds both the MAC
/// key and the encryption key (A128CBC-HS256 gives 32 bytes), while GCM gets 16/24/32. Any other
/// index, including -1, gets 16.
/// </summary>
public int GetDefaultKeyLength() {
switch (encAlgIndex) {
case 0:
return 32;
case 1:
return 48;
case 2:
return 64;
case 3:
return 16;
case 4:
return 24;
case 5:
return 32;
default:
return 16;
}
}
public void SetKeyLength(int c) {
keyLength = c;
}
public bool IsPbes2Alg() {
return keyAlgIndex == 14 || keyAlgIndex == 15 || keyAlgIndex == 16;
}
/// <summary>
/// True only for index 6, AlgDirect ("dir").
/// </summary>
public bool GetTag() {
return keyAlgIndex == 6;
}
public bool IsRsaAlg() {
return keyAlgIndex == 0 || keyAlgIndex == 1 || keyAlgIndex == 2;
}
public bool IsEcdhEsAlg() {
return keyAlgIndex == 7 || keyAlgIndex == 8 || keyAlgIndex == 9 || keyAlgIndex == 10;
}
public bool IsAesKwAlg() {
return keyAlgIndex == 3 || keyAlgIndex == 4 || keyAlgIndex == 5;
}
public bool IsAesGcmKwAlg() {
return keyAlgIndex == 11 || keyAlgIndex == 12 || keyAlgIndex == 13;
}
public bool IsUnknownKeyAlg() {
return keyAlgIndex ==  - 1;
}
public bool IsGcmEnc() {
return encAlgIndex == 3 || encAlgIndex == 4 || encAlgIndex == 5;
}
public bool IsCbcEnc() {
return encAlgIndex == 0 || encAlgIndex == 1 || encAlgIndex == 2;
}
public bool IsUnknownEnc() {
return encAlgIndex ==  - 1;
}
/// <summary>
/// Parameters are added in a fixed order: alg, enc, zip, epk, apu, apv, p2c, p2s. "enc" is skipped
/// when encAlgIndex has no name in FormatEncAlg (for example -1), and "p2c" is written only for a
/// positive count.
/// </summary>
protected internal override void WriteAlgorithmFields(ObjectList c) {
// One scratch buffer is reused for every value, which is why each branch clears it first; without
// that, values would run together.
TextBuffer d = new TextBuffer();
JwsHeader2.AddHeader(c, "alg", GetKeyAlgName(), 2);
string i = this.GetX5u();
if (!StringHelper.IsEmpty(i)) {
JwsHeader2.AddHeader(c, "enc", i, 2);
}
if (compression.GetLength() > 0) {
JwsHeader2.AddHeader(c, "zip", compression.GetText(), 2);
}
if (! ephemeralKey.IsKeyEmpty()) {
d.Clear();
this.WriteEphemeralKey(d);
// The ephemeral key goes in as the JSON text built by WriteEphemeralKey.
JwsHeader2.AddHeader(c, "epk", d.GetText(), 0);
}
if (partyUInfo.GetLength() > 0) {
d.Clear();
XmlSignatureHelper.DecompressBytes(partyUInfo.GetBytes(), 0, partyUInfo.GetLength(), d);
JwsHeader2.AddHeader(c, "apu", d.GetText(), 2);
}
if (partyVInfo.GetLength() > 0) {
d.Clear();
XmlSignatureHelper.DecompressBytes(partyVInfo.GetBytes(), 0, partyVInfo.GetLength(), d);
JwsHeader2.AddHeader(c, "apv", d.GetText(), 2);
}
if (this.pbes2Count > 0) {
d.Clear();
d.Append(this.pbes2Count);
JwsHeader2.AddHeader(c, "p2c", d.GetText(), 3);
}
if (salt.GetLength() > 0) {
d.Clear();
XmlSignatureHelper.DecompressBytes(salt.GetBytes(), 0, salt.GetLength(), d);
JwsHeader2.AddHeader(c, "p2s", d.GetText(), 2);
}
}
/// <summary>
/// MemberwiseClone is shallow: the clone shares the TextBuffer, EcKeyPair and ByteBuffer3 instances
/// with the original, so changing one header's buffers changes the other's.
/// </summary>
public override object Clone() {
return MemberwiseClone();
}
/// <summary>
/// Maps the key's version to a curve name (0→P-256, 1→P-384, 2→P-521, 10→secp256k1). Any other
/// version throws PgpException 101 before any output is made. It then writes kty, crv, x and y,
/// adds "d" only when IsPublicKeyMissing returns false, and appends the finished JSON text to d.
/// </summary>
public static void WriteEcKey(EcKeyPair c, TextBuffer d) {
int i = c.GetVersion();
string n;
if (i == 0) {
n = "P-256";
}
else 	if (i == 1) {
n = "P-384";
}
else 	if (i == 2) {
n = "P-521";
}
else 	if (i == 10) {
n = "secp256k1";
}
else {
throw new PgpException(101, "Invalid EC curve.");
}
JsonWriter o = new JsonWriter(null, new object());
o.WriteStartObject();
o.WritePropertyWithValue("kty", "EC", 2);
o.WritePropertyWithValue("crv", n, 2);
TextBuffer s = new TextBuffer();
byte[] z = c.GetPublicX();
XmlSignatureHelper.DecompressBytes(z, 0, z.Length, s);
o.WritePropertyWithValue("x", s.GetText(), 2);
byte[] aa = c.GetPublicY();
// The buffer s still holds the encoded x, so it must be cleared before y is written into it.
s.Clear();
XmlSignatureHelper.DecompressBytes(aa, 0, aa.Length, s);
o.WritePropertyWithValue("y", s.GetText(), 2);
if (!c.IsPublicKeyMissing()) {
byte[] ab = c.GetPrivateD();
s.Clear();
XmlSignatureHelper.DecompressBytes(ab, 0, ab.Length, s);
o.WritePropertyWithValue("d", s.GetText(), 2);
}
o.WriteEndObject();
d.Add(o.GetOutputText());
}
/// <summary>
/// Loads the JSON text into a fresh JsonWriter, processes it, points the filter at the root "$",
/// and lets ReadEcKey walk the root object's members.
/// </summary>
public static void ParseEcKeyJson(string c, EcKeyPair d) {
JsonWriter i = new JsonWriter(null, new object());
i.SetStringProcessingOptions(3);
i.SetInputText(c);
i.SetUseMasterThread(true);
i.ProcessInput();
i.SetFilterPath("$");
ReadEcKey(i, d);
}
/// <summary>
/// Walks the members under the current filter path one by one, using "[1]" for the first and
/// "../[2]", "../[3]" and so on for the next, until IsKnownName reports no such member. The name
/// comes from GetAbsoluteTimeout and the value from GetErrorMessage. The caller's filter path is
/// saved first and restored at the end, so the reader's position does not change.
/// </summary>
public static void ReadEcKey(JsonWriter c, EcKeyPair d) {
TextBuffer i = new TextBuffer();
i.SetText(c.GetFilterPath());
bool n;
TextBuffer o = new TextBuffer();
TextBuffer s = new TextBuffer();
int z = 1;
TextBuffer aa = new TextBuffer();
TextBuffer ab = new TextBuffer();
s.SetText("[1]");
n = c.IsKnownName(s.GetText());
while (n) {
// z is raised before the next path is built. Example: after "[1]" is read, z is 2 and the next
// lookup is "../[2]".
z ++ ;
aa.SetText(c.GetAbsoluteTimeout());
ab.SetText(c.GetErrorMessage());
if (aa.Equal("kty")) {
if (ab.Equal("EC")) {
}
else {
// A kty other than "EC" stops reading the remaining members; fields already set on d stay set, and
// the filter path is still restored.
break;
}
}
else 	if (aa.Equal("crv")) {
if (ab.Equal("P-256")) {
d.SetVersion(0);
}
else 	if (ab.Equal("P-384")) {
d.SetVersion(1);
}
else 	if (ab.Equal("P-521")) {
d.SetVersion(2);
}
else 	if (ab.Equal("secp256k1")) {
d.SetVersion(10);
}
}
else 	if (aa.Equal("x")) {
o.Clear();
XmlSignatureHelper.CompressString(ab.GetText(), o);
d.SetPublicXRange(o.GetBytes(), 0, o.GetLength());
}
else 	if (aa.Equal("y")) {
o.Clear();
XmlSignatureHelper.CompressString(ab.GetText(), o);
d.SetPublicYRange(o.GetBytes(), 0, o.GetLength());
}
else 	if (aa.Equal("d")) {
o.Clear();
XmlSignatureHelper.CompressString(ab.GetText(), o);
d.SetPrivateDRange(o.GetBytes(), 0, o.GetLength());
}

s.SetText("../[");
s.Append(z);
s.Append(']');
n = c.IsKnownName(s.GetText());
}
c.SetFilterPath(i.GetText());
ab.Clear();
o.Clear();
}
/// <summary>
/// Matching is exact through TextBuffer.Equal; the RSA, AES key wrap, dir, ECDH-ES and AES-GCM key
/// wrap names give indexes 0–13, and -1 is returned when no check matches.
/// </summary>
private static int ParseKeyAlg(string c) {
TextBuffer d = new TextBuffer();
d.SetText(c);
if (d.Equal("RSA1_5")) {
return 0;
}
if (d.Equal("RSA-OAEP")) {
return 1;
}
if (d.Equal("RSA-OAEP-256")) {
return 2;
}
if (d.Equal("A128KW")) {
return 3;
}
if (d.Equal("A192KW")) {
return 4;
}
if (d.Equal("A256KW")) {
return 5;
}
if (d.Equal("dir")) {
return 6;
}
if (d.Equal("ECDH-ES")) {
return 7;
}
if (d.Equal("ECDH-ES+A128KW")) {
return 8;
}
if (d.Equal("ECDH-ES+A192KW")) {
return 9;
}
if (d.Equal("ECDH-ES+A256KW")) {
return 10;
}
if (d.Equal("A128GCMKW")) {
return 11;
}
if (d.Equal("A192GCMKW")) {
return 12;
}
if (d.Equal("A256GCMKW")) {
return 13;
}
if (d.Equal("")) {
return 14;
}
if (d.Equal("")) {
return 15;
}
if (d.Equal("")) {
return 16;
}
return  - 1;
}
/// <summary>
/// This is the reverse of the index constants for 0–16; any other index gives an empty string.
/// </summary>
private static string FormatKeyAlg(int c) {
switch (c) {
case 0:
return "RSA1_5";
case 1:
return "RSA-OAEP";
case 2:
return "RSA-OAEP-256";
case 3:
return "A128KW";
case 4:
return "A192KW";
case 5:
return "A256KW";
case 6:
return "dir";
case 7:
return "ECDH-ES";
case 8:
return "ECDH-ES+A128KW";
case 9:
return "ECDH-ES+A192KW";
case 10:
return "ECDH-ES+A256KW";
case 11:
return "A128GCMKW";
case 12:
return "A192GCMKW";
case 13:
return "A256GCMKW";
case 14:
return "PBES2-HS256+A128KW";
case 15:
return "PBES2-HS384+A192KW";
case 16:
return "PBES2-HS512+A256KW";
default:
return "";
}
}
/// <summary>
/// Only the six listed enc names are recognised; anything else gives -1, which IsUnknownEnc
/// reports.
/// </summary>
private static int ParseEncAlg(string c) {
TextBuffer d = new TextBuffer();
d.SetText(c);
if (d.Equal("A128CBC-HS256")) {
return 0;
}
if (d.Equal("A192CBC-HS384")) {
return 1;
}
if (d.Equal("A256CBC-HS512")) {
return 2;
}
if (d.Equal("A128GCM")) {
return 3;
}
if (d.Equal("A192GCM")) {
return 4;
}
if (d.Equal("A256GCM")) {
return 5;
}
return  - 1;
}
/// <summary>
/// Indexes outside 0–5 give an empty string, which makes WriteAlgorithmFields leave out "enc".
/// </summary>
private static string FormatEncAlg(int c) {
switch (c) {
case 0:
return "A128CBC-HS256";
case 1:
return "A192CBC-HS384";
case 2:
return "A256CBC-HS512";
case 3:
return "A128GCM";
case 4:
return "A192GCM";
case 5:
return "A256GCM";
default:
return "";
}
}
/// <summary>
/// Example: "[b64]abc" drops its five-character prefix, and "abc" is converted into bytes in d.
/// </summary>
private static void LoadPartyInfo(string c, TextBuffer d) {
d.SetText(c);
if (d.StartsWith("[b64]") || d.StartsWith("[B64]")) {
// The rest of the text is copied out first because d is also the output buffer and is cleared
// before CompressString writes into it.
TextBuffer i = new TextBuffer();
i.SetText(d.Substring(5));
d.Clear();
XmlSignatureHelper.CompressString(i.GetText(), d);
}
}
}

}
