/*
 * Builds a bearer-token header: the token gets a "Bearer " prefix unless it already has one, user
 * and token are joined with 0x01 separators ending in two, and the result is re-encoded when a
 * version is set.
 */
using System;
namespace Ixvazo{
internal sealed class BearerAuthHeaderBuilder:AuthHeaderBuilder{
public override string BuildHeader(string user,string password,string token){
if(!token.StartsWith("Bearer ",StringComparison.Ordinal)){
token="Bearer " + token;
}
string header="user=" + user + "\u0001auth=" + token + "\u0001\u0001";
if(this.version != -1){
header=StringHelper.ToText(StringHelper.EncodeBase64(StringHelper.FromHexString(header),false));
}
return header;
}
public BearerAuthHeaderBuilder(){
}
}
}
