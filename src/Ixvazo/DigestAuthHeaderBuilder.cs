/*
 * Computes a digest challenge-response authentication header. ProcessChallenge is fed each server
 * message: the first call (step 1) reads charset, qop, algorithm, realm, nonce and opaque and
 * creates a client nonce, the second keeps rspauth. BuildHeader then hashes user, realm, password,
 * nonce, cnonce, nonce count and the command/URI pair into a response value and assembles the
 * header fields. Every byte transform goes through one static AuthEncodingStream selected by a
 * numeric mode. A version other than -1 adds a decode of incoming challenges and an encode of the
 * outgoing header.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
namespace Ixvazo{
internal sealed class DigestAuthHeaderBuilder:AuthHeaderBuilder{
static DigestAuthHeaderBuilder(){
Separator=new byte[1]{58};
encoder=null;
encoder=new AuthEncodingStream(null,new object());
encoder.SetUpperHex(false);
}
private static string DecodeString(int mode,string value,string charset){
byte[] bytes=StringHelper.GetBytes(value,charset);
return DecodeToString(mode,bytes,charset);
}
private static string DecodeToString(int mode,byte[] data,string charset){
data=Decode(mode,data);
return StringHelper.Decode(data,charset);
}
private static byte[] Decode(int mode,byte[] data){
// The single static encoder serves every instance and is set up and drained over several calls, so
// the lock stops concurrent callers from interleaving one caller's mode and data with another's.
lock(encoder){
encoder.SetMode(mode);
encoder.LoadEncoded(data);
encoder.DecodeAll();
return encoder.GetDecoded();
}
}
private static string EncodeToString(int mode,byte[] data,string charset){
data=Digest(mode,data);
return StringHelper.Decode(data,charset);
}
private static byte[] Encode(int mode,byte[] data){
lock(encoder){
encoder.SetMode(mode);
encoder.SetInput(data);
encoder.EncodeAll();
return encoder.GetEncoded();
}
}
private static byte[] ToHex(byte[] data){
return Digest(8,data);
}
/// <summary>
/// Digest only forwards to Encode; which transform runs depends solely on the mode value.
/// </summary>
private static byte[] Digest(int mode,byte[] data){
return Encode(mode,data);
}
private static byte[] Separator;
/// <summary>
/// A cnonce starting with this prefix counts as preset: ProcessChallenge will not replace it, and
/// BuildHeader sends it without the prefix.
/// </summary>
private const string PresetCnoncePrefix="*";
private static AuthEncodingStream encoder=null;
public const int ChallengeStep=1;
public const int RspAuthStep=2;
public string GetAlgorithm(){
return algorithm;
}
public string GetEntityHash(){
return entityHash;
}
public string GetCnonce(){
return cnonce;
}
public string GetDigestUri(){
return digestUri;
}
public string GetAuthCommand(){
return authCommand;
}
public string GetRspAuth(){
return rspAuth;
}
public void SetAlgorithm(string value){
algorithm=value;
}
public void SetEntityHash(string value){
entityHash=value;
}
/// <summary>
/// Any new cnonce restarts the nonce count at 1.
/// </summary>
public void SetCnonce(string value){
cnonce=value;
this.nonceCount=1;
}
public void SetDigestUri(string value){
digestUri=value;
}
public void SetAuthCommand(string value){
authCommand=value;
}
public void SetRspAuth(string value){
rspAuth=value;
}
public void ProcessChallenge(string challenge){
// An empty challenge returns without advancing step.
if(challenge.Length == 0){
return;
}
if(base.version != -1){
// Decoded with the charset currently held, which is the utf-8 default until a first challenge
// supplies one.
challenge=DecodeString(base.version,challenge,charset);
}
ObjectList parameters=MimeParameter.SplitParameters(challenge,',');
if(this.step == 1){
charset=MimeParameter.GetParameterValue(parameters,"charset");
qop=MimeParameter.GetParameterValue(parameters,"qop");
algorithm=MimeParameter.GetParameterValue(parameters,"algorithm");
if(algorithm.Length == 0){
algorithm="MD5";
}
realm=MimeParameter.GetParameterValue(parameters,"realm");
nonce=MimeParameter.GetParameterValue(parameters,"nonce");
opaque=MimeParameter.GetParameterValue(parameters,"opaque");
// Keeps only the first offered auth or auth-int option; if neither is listed, qop ends up empty,
// e.g. an offer of just "auth-conf" yields "".
if(qop.Length > 0){
string[] options=StringHelper.Tokenize(qop,",",true);
qop="";
for(int i=0; i < options.Length; i++){
if(options[i].Equals("auth") || options[i].Equals("auth-int")){
qop=options[i];
break;
}
}
}
// With no usable qop, an algorithm beginning with md5 in any case falls back to auth; a missing
// algorithm was already set to MD5, so that case falls back too.
if(qop.Length == 0 && algorithm.ToLower(CultureInfo.InvariantCulture).StartsWith("md5",StringComparison.Ordinal)){
qop="auth";
}
if(qop.Length > 0 && !cnonce.StartsWith(PresetCnoncePrefix,StringComparison.Ordinal)){
// The fresh cnonce is built from the challenge fields, the current time in milliseconds and 16
// random bytes, passed through mode 6 and then mode 1, and decoded as text in the challenge
// charset.
ByteBuffer2 seed=new ByteBuffer2();
seed.SetCharset(charset);
seed.Append(qop);
seed.Append(algorithm);
seed.Append(realm);
seed.Append(nonce);
seed.Append(opaque);
seed.AppendNumber(SystemUtils.GetUnixTimeMillis());
byte[] salt=new byte[16];
using(RandomNumberGenerator rng=RandomNumberGenerator.Create()){
rng.GetBytes(salt);
}
seed.Append(salt);
this.SetCnonce(EncodeToString(1,Digest(6,seed.ToByteArray()),charset));
}
}else if(this.step == 2){
// Second call: the server's rspauth value is kept and exposed through GetRspAuth.
rspAuth=MimeParameter.GetParameterValue(parameters,"rspauth");
}
// Step advances on every non-empty challenge; calls after the second only advance it.
this.step++;
}
public override string BuildHeader(string user,string password,string authorizationId){
string clientNonce=cnonce;
if(clientNonce.StartsWith(PresetCnoncePrefix,StringComparison.Ordinal)){
clientNonce=StringHelper.Substring(clientNonce,1);
}
// nonceCount is written as 4 big-endian bytes and post-incremented, so the first header uses 1 (00
// 00 00 01) and each later call uses the next value.
byte[] nc=Digest(8,StringHelper.ToBigEndian(this.nonceCount++,4));
// hashMode stays -1 unless the algorithm name begins with MD5 in any case.
int hashMode=-1;
if(algorithm.ToUpper(CultureInfo.InvariantCulture).StartsWith("MD5",StringComparison.Ordinal)){
hashMode=6;
}
ByteBuffer2 buffer=new ByteBuffer2();
buffer.SetCharset(charset);
buffer.Append(user);
buffer.Append(Separator);
buffer.Append(realm);
buffer.Append(Separator);
buffer.Append(password);
// For md5-sess the user:realm:password bytes are replaced by their digest, then nonce, cnonce and,
// if given, the authorization id are appended, each after Separator.
if(StringHelper.EqualsIgnoreCase(algorithm,"md5-sess")){
buffer.Load(Digest(hashMode,buffer.ToByteArray()));
buffer.Append(Separator);
buffer.Append(nonce);
buffer.Append(Separator);
buffer.Append(clientNonce);
if(authorizationId != null && authorizationId.Length > 0){
buffer.Append(Separator);
buffer.Append(authorizationId);
}
}
byte[] a1=buffer.ToByteArray();
// A2 is command:digest-uri, with the entity hash appended only for auth-int or auth-conf.
buffer.SetContent(authCommand);
buffer.Append(Separator);
buffer.Append(digestUri);
if(StringHelper.EqualsIgnoreCase(qop,"auth-int") || StringHelper.EqualsIgnoreCase(qop,"auth-conf")){
buffer.Append(Separator);
buffer.Append(entityHash);
}
byte[] a2=buffer.ToByteArray();
// Response input: ToHex of Digest(A1), nonce, nc, cnonce, qop and ToHex of Digest(A2), joined by
// Separator, then digested once more.
buffer.Load(ToHex(Digest(hashMode,a1)));
buffer.Append(Separator);
buffer.Append(nonce);
buffer.Append(Separator);
buffer.Append(nc);
buffer.Append(Separator);
buffer.Append(clientNonce);
buffer.Append(Separator);
buffer.Append(qop);
buffer.Append(Separator);
buffer.Append(ToHex(Digest(hashMode,a2)));
byte[] response=ToHex(Digest(hashMode,buffer.ToByteArray()));
// The buffer is reused for the header; nc and response are appended as bytes without quotes, while
// qop and digest-uri appear only when non-empty.
buffer.SetContent("username=\"" + user + "\"");
buffer.Append(",realm=\"" + realm + "\"");
buffer.Append(",nonce=\"" + nonce + "\"");
buffer.Append(",cnonce=\"" + clientNonce + "\"");
buffer.Append(",nc=").Append(nc);
if(qop.Length > 0){
buffer.Append(",qop=" + qop);
}
if(digestUri.Length > 0){
buffer.Append(",digest-uri=\"" + digestUri + "\"");
}
buffer.Append(",response=").Append(response);
buffer.Append(",charset=" + charset);
// With a version set, the whole header goes through the same mode that ProcessChallenge used to
// decode challenges.
if(base.version != -1){
buffer.Load(Digest(base.version,buffer.ToByteArray()));
}
return buffer.ToText();
}
private int step=1;
private string authCommand="AUTHENTICATE";
private string digestUri="";
private string realm="";
private string nonce="";
private string opaque="";
private string algorithm="MD5";
private string qop="";
private string cnonce="";
private string charset="utf-8";
private int nonceCount=1;
private string entityHash="00000000000000000000000000000000";
private string rspAuth="";
public DigestAuthHeaderBuilder(){
}
}
}
