/*
 * Builds a plain credentials header as authorization id, user and password separated by NUL
 * characters, optionally encoded by version, with CR and LF removed for version 1.
 */
namespace Ixvazo{
internal sealed class PlainAuthHeaderBuilder:AuthHeaderBuilder{
public override string BuildHeader(string user,string password,string authorizationId){
string header=authorizationId + "\0" + user + "\0" + password;
if(this.version != -1){
header=StringHelper.EncodeTextByCode(this.version,header);
if(this.version == 1){
header=header.Replace("\r","").Replace("\n","");
}
}
return header;
}
public PlainAuthHeaderBuilder(){
}
}
}
