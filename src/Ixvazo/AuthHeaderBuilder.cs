/*
 * Base for authentication header builders; version defaults to -1, which each shown subclass
 * treats as no extra encoding.
 */
namespace Ixvazo{
internal abstract class AuthHeaderBuilder{
public abstract string BuildHeader(string user,string password,string authorizationId);
protected internal int version=-1;
protected AuthHeaderBuilder(){
}
public int GetVersion(){
return this.version;
}
public void SetVersion(int value){
this.version=value;
}
}
}
