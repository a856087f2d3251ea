/*
 * Holds TLS settings in fields and pushes them into a TlsConnection when StartSsl runs. Later
 * setter changes reach the connection only on the next StartSsl call. Sending requires StartSsl
 * first. Connection callbacks such as data, status, session start and stop, and blobs are relayed
 * to the optional IChunkSender given to the constructor, and dropped silently when there is none.
 * ApplyConfigProperty reads or writes extra named options as strings.
 */
namespace Ixvazo;
sealed class SslConfiguration:ExpectSession,IStreamCodec,IBaseWriter2{
TlsConnection connection;
bool enabled;
bool requireClientCertificate;
string trustedHosts;
string signatureAlgorithms;
string namedCurves;
string keyShareGroups;
string tls13SignatureAlgorithms;
string tls13NamedGroups;
int protocolFlags;
CertificateManager2 certificate;
bool sessionActive;
IChunkSender sender;
bool allowPlatformAes=true;
bool allowWeakDhKeys;
bool reuseSession;
bool includeCertChain;
bool logPackets;
bool debugEnabled;
bool enableRenegotiation=true;
int securityFlags;
int preferredDhGroupBits=1024;
string alpnExtension="";
string caCertFilePaths="";
string serverCaCerts="";
string caCerts="";
string hostName="";
/// <summary>
/// f is kept as the sender only if it implements IChunkSender; otherwise every callback below does
/// nothing.
/// </summary>
public SslConfiguration(object f,object n):base(n){if(f is IChunkSender)sender=(IChunkSender)f;
ResetDefaults();
}

public bool GetConfiguration(){return enabled;}
public void SetEnabled(bool f){enabled=f;}

public bool UpdateDelayClock(){return reuseSession;}
public void SetReuseSession(bool f){reuseSession=f;}

public bool GetRecordFile(){return requireClientCertificate;}
public void SetServerSide(bool f){requireClientCertificate=f;}

public string GetTrustedHosts(){return trustedHosts;}
public void SetTrustedHosts(string f){trustedHosts=f;}

public string IsPlatformSecurityEnabled(){return signatureAlgorithms;}
public void ParseInt(string f){signatureAlgorithms=f;}

public string GetNamedCurves(){return namedCurves;}
public void SetNamedCurves(string f){namedCurves=f;}

public string IsWindowsPlatform(){return keyShareGroups;}
public void SetKeyExchangeGroups(string f){keyShareGroups=f;}

public string GetCharsetModeValue(){return tls13SignatureAlgorithms;}
public void SetSignatureSchemes(string f){tls13SignatureAlgorithms=f;}

public string GetSupportedGroups(){return tls13NamedGroups;}
public void ParseIntLenient(string f){tls13NamedGroups=f;}

public int IsLegacyPlatformSecurity(){return protocolFlags;}
public void SetReceiveWindow(int f){protocolFlags=f;}

public CertificateManager2 IsReady(){return certificate;}
public void SetCertificateChain(CertificateManager2 f){certificate=f;}
public bool IsRunning(){return sessionActive;}


/// <summary>
/// Resets only the enabled flag, the algorithm and group lists, protocolFlags, session state and
/// certificate. Options from ApplyConfigProperty keep their current values. protocolFlags 65535
/// sets all 16 low bits.
/// </summary>
public void ResetDefaults(){enabled=true;
requireClientCertificate=false;
trustedHosts="*";
signatureAlgorithms="sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
namedCurves="ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
keyShareGroups="ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
tls13SignatureAlgorithms="rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
tls13NamedGroups="ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
protocolFlags=65535;
sessionActive=false;
certificate=null;
}

/// <summary>
/// The connection is configured before this object is attached as its handler, so the handler sees
/// the settings already in place.
/// </summary>
public void StartSsl(){ConfigurtorleLixion();
connection.AttachHandler(this);
}

public void StopSsl(){if(connection!=null)connection.Close();
}

/// <summary>
/// Outgoing application data goes through connection.SendData, while SendData below feeds incoming
/// bytes through ReceiveRecordBytes.
/// </summary>
public void SendRecord(byte[] buffer,int offset,int count,int mode){EnsurtorleLixion();
connection.SendData(buffer,offset,count,mode);
}

public void SendData(byte[] f,int n,int t){EnsurtorleLixion();
connection.ReceiveRecordBytes(f,n,t);
}

/// <summary>
/// A valueless property is a read: it returns the current value as text, and bools give "True" or
/// "False". A property with a value is a write that returns "". Names not matched here go to the
/// base class.
/// </summary>
protected internal override string ApplyConfigProperty(ConfigProperty f){if(f.IsNamed("AllowPlatformAES")){if(f.IsValueless())return allowPlatformAes.ToString()??"";
allowPlatformAes=f.GetBooleanValue();
}
else if(f.IsNamed("AllowWeakDHKeys")){if(f.IsValueless())return allowWeakDhKeys.ToString()??"";
allowWeakDhKeys=f.GetBooleanValue();
}
else if(f.IsNamed("ReuseSSLSession")){if(f.IsValueless())return reuseSession.ToString()??"";
reuseSession=f.GetBooleanValue();
}
else if(f.IsNamed("SSLIncludeCertChain")){if(f.IsValueless())return includeCertChain.ToString()??"";
includeCertChain=f.GetBooleanValue();
}
else if(f.IsNamed("LogSSLPackets")){if(f.IsValueless())return logPackets.ToString()??"";
logPackets=f.GetBooleanValue();
}
else if(f.IsNamed("DebugEnabled")){if(f.IsValueless())return debugEnabled.ToString()??"";
debugEnabled=f.GetBooleanValue();
}
else if(f.IsNamed("EnableRenegotiation")){if(f.IsValueless())return enableRenegotiation.ToString()??"";
enableRenegotiation=f.GetBooleanValue();
}
else if(f.IsNamed("PreferredDHGroupBits")){if(f.IsValueless())return preferredDhGroupBits.ToString()??"";
preferredDhGroupBits=f.GetIntValue();
}
else if(f.IsNamed("SSLSecurityFlags")){if(f.IsValueless())return securityFlags.ToString()??"";
securityFlags=f.GetIntValue();
}
else if(f.IsNamed("ALPNExtension")){if(f.IsValueless())return alpnExtension;
alpnExtension=f.GetRawValue();
}
else if(f.IsNamed("RecvALPNExtension")&&f.IsValueless()){if(connection!=null)return connection.GetNegotiatedProtocol();
return "";
}
else if(f.IsNamed("CACertFilePaths")){if(f.IsValueless())return caCertFilePaths;
caCertFilePaths=f.GetRawValue();
}
else if(f.IsNamed("SSLServerCACerts")){if(f.IsValueless())return serverCaCerts;
serverCaCerts=f.GetRawValue();
}
else if(f.IsNamed("SSLCACerts")){if(f.IsValueless())return caCerts;
caCerts=f.GetRawValue();
}
else if(f.IsNamed("HostName")){if(f.IsValueless())return hostName;
hostName=f.GetRawValue();
}
else return base.ApplyConfigProperty(f);
return "";
}

/// <summary>
/// Guards every send path against use before StartSsl has created the connection.
/// </summary>
private void EnsurtorleLixion(){if(connection==null)throw new PgpException("SSLPortFilter is not Initialized. Please call StartSSL first.");
}

/// <summary>
/// enabled and securityFlags are used only when the connection is first built. Changing them after
/// the first StartSsl has no effect, while every setting below is reapplied on each call.
/// </summary>
void ConfigurtorleLixion(){if(connection==null){connection=new TlsConnection(enabled,securityFlags);
connection.SetCallbacks(this);
}
connection.SetRequireClientCertificate(requireClientCertificate);
connection.SetPeerHostPattern(trustedHosts);
connection.SetDefaultCipherSuites(signatureAlgorithms);
connection.SetSupportedGroups(namedCurves);
connection.SetKeyShareGroups(keyShareGroups);
connection.SetTls13SignatureAlgorithms(tls13SignatureAlgorithms);
connection.SetTls13NamedGroups(tls13NamedGroups);
connection.SetProtocolFlags(protocolFlags);
connection.SetLocalCertificate(certificate);
connection.SetUseExtendedMasterSecret(allowPlatformAes);
connection.SetAllowWeakKeys(allowWeakDhKeys);
connection.SetAllowSessionResumption(reuseSession);
connection.SetKeepReadingCertificates(includeCertChain);
connection.SetLogPackets(logPackets);
connection.SetVerboseLogging(debugEnabled);
connection.SetAllowRenegotiation(enableRenegotiation);
connection.SetDhKeySize(preferredDhGroupBits);
connection.SetApplicationProtocols(alpnExtension);
connection.SetCertificateStore(caCertFilePaths);
connection.SetCrlPath(serverCaCerts);
connection.SetLocalCertificateSubject(caCerts);
connection.SetServerName(hostName);
}

public override void WriteTokenCode(int f,string n){if(sender!=null)sender.ReportStatus(f,n);
}

public void OnDataReceived(byte[] f,int n,int t){if(sender!=null)sender.ReceiveChunk(f,n,t);
}

public void OnDataWritten(byte[] f,int n,int t){if(sender!=null)sender.SendChunk(f,n,t);
}

public void StartSession(){sessionActive=true;
if(sender!=null)sender.Begin();
}

public void StopSession(){sessionActive=false;
if(sender!=null)sender.End();
}

/// <summary>
/// Enabled sessions forward through the IBaseWriter2 interface, disabled ones through ReportEnvelope.
/// </summary>
public void ForwardBlob(byte[] f,string n,string t,string source,bool[] accept){if(sender!=null){if(enabled)((IBaseWriter2)sender).ForwardBlob(f,n,t,source,accept);
else sender.ReportEnvelope(f,n,t,source,accept);
}
}

/// <summary>
/// Always casts, whatever enabled says, so a sender without IBaseWriter2 throws here.
/// </summary>
public void ForwardMessage(string f){
if(sender!=null)((IBaseWriter2)sender).ForwardMessage(f);
}

/// <summary>
/// Reports the whole count t as consumed after relaying the bytes to the sender.
/// </summary>
public int WriteCount(byte[] f,int n,int t){OnDataReceived(f,n,t);
return t;
}

/// <summary>
/// tag and flags are ignored; only the byte range is relayed.
/// </summary>
public void SendTagged(byte[] f,int n,int t,int tag,int flags){OnDataWritten(f,n,t);
}

public void SendTag(byte[] f){}

/// <summary>
/// A timeout is reported to the sender as a status code and message, not rethrown.
/// </summary>
public void OnTimeout(PgpException f){
WriteTokenCode(f.GetErrorCode(),f.GetErrorMessage());
}

/// <summary>
/// A completed flush marks the session active and signals Begin to the sender.
/// </summary>
public void OnFlushComplete(){StartSession();
}

/// <summary>
/// The argument is ignored; any detach ends the session and signals End.
/// </summary>
public void SetFilterDetach(bool f){StopSession();
}

public void PumpLoop(){GetSyncLock();
}
}
