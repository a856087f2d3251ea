/*
 * Wraps a ConnectionServer in a flat set of get and set members and passes server callbacks on to
 * a listener that can be swapped. KeyStoreWrapper builds the server in its constructor, giving it
 * this wrapper and an owner, then applies default settings. After that, each accessor reaches one
 * of three things: the server itself, one connection found by id in OpenRecordFile(), or the
 * certificate returned by GetServerCertificate(). Setters and actions rewrap PgpException as
 * CryptoException, while getters have no try block and let exceptions through unchanged. The two
 * abstract sink classes supply empty virtual handlers, so a subclass overrides only the events it
 * needs.
 */
using System;
namespace Ixvazo {
/// <summary>
/// Implements IRecordBatch with empty virtual handlers. A listener built from it ignores every
/// event it does not override, and KeyStoreWrapper can call any handler without checking which ones
/// exist.
/// </summary>
abstract class NotificationSinkBase:IRecordBatch {
public virtual void OnTextInt(string name,int code,string text) {}
public virtual void OnBoolArray(string name,int code,bool[] flags) {}
public virtual void OnBytesBool(string name,byte[] data,bool flag) {}
public virtual void OnIntText(string name,int code,string text) {}
public virtual void OnIntTextAlt(string name,int code,string text) {}
public virtual void OnString(string name) {}
public virtual void OnBlob(string name,byte[] data,string first,string second,string third,bool[] flags) {}
public virtual void OnStrings(string name,string first,string second,int[] numbers,string[] firstValues,string[] secondValues,string[] thirdValues) {}
public virtual void OnPair(string name,string value) {}
}
/// <summary>
/// Holds one ConnectionServer and exposes its settings, its per-connection state and its server
/// certificate as separate methods. The Notify methods are the path back from the server to the
/// listener.
/// </summary>
class KeyStoreWrapper:IRecordNotifier,IPayloadEncoder,System.IDisposable {
/// <summary>
/// The four constants cover 0 to 3, the same range that GetPaddingName and SetPaddingName
/// translate.
/// </summary>
public const int First=0;
public const int Second=1;
public const int Third=2;
public const int Fourth=3;
/// <summary>
/// Assigned once in the constructor and set to null only by Dispose. Every accessor dereferences it
/// without a null check, so it must be set whenever they are called.
/// </summary>
ConnectionServer server;
/// <summary>
/// Can be null; each Notify method checks it before forwarding, so a null listener silently drops
/// events.
/// </summary>
IRecordBatch listener;
/// <summary>
/// The shorter constructors chain down to the three-argument one, passing null for whatever they
/// omit.
/// </summary>
public KeyStoreWrapper():this((IRecordBatch)null) {}
public KeyStoreWrapper(IRecordBatch listener):this(listener, (object)null) {}
public KeyStoreWrapper(IRecordBatch listener,object owner) {
this.listener=listener;
// Any PgpException thrown here is swallowed. If the ConnectionServer constructor throws, server
// stays null and later accessors fail. If one of the default setters throws, the defaults after it
// are never applied.
try {
// A null owner is replaced by this wrapper, so the server always gets a non-null owner object.
server=new ConnectionServer(this,owner==null?(object)this:owner);
// The defaults below are applied in order: an empty payload, port 0, a line length of 2048, the
// secondary option off, keep-alive level 0, TCP keep-alive off, linger on, and connection
// mode 3.
server.SetPayload(new byte[0 ]);
server.SetLocalPort(0 );
server.SetLineLength(2048 );
server.SetSecondaryEnabled(false );
server.SetKeepAliveLevel(0 );
server.SetTcpKeepAlive(false );
server.SetLinger(true );
((SecureTcpClient)server).SetLocalPort(0 );
server.SetActive(false );
// Mode 3 is the value GetPaddingName reports as "NONE", so a new wrapper starts in that mode.
server.SetConnectionMode(3 );
}
catch(PgpException) {}
}
/// <summary>
/// Disposes the server and sets the field to null, so a second Dispose does nothing. Any other
/// accessor called afterwards dereferences null and throws NullReferenceException.
/// </summary>
public void Dispose() {
if(server!=null) {
server.Dispose();
server=null;
}
}
/// <summary>
/// Takes effect for the next Notify call; passing null turns notifications off.
/// </summary>
public void SetListener(IRecordBatch listener) {
this.listener=listener;
}
/// <summary>
/// Casts the server to ListenerBase and returns its Address() result.
/// </summary>
public int GetCount() {
return((ListenerBase)server).Address();
}
/// <summary>
/// The value goes straight to the server's SetBacklog, with no range check here.
/// </summary>
public void SetMode(int mode) {
try {
server.SetBacklog(mode);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Copies the connection keys into a new array sized from Keys.Count. The caller gets a snapshot it
/// can iterate while the server's collection changes.
/// </summary>
public object[]GetKeys() {
object[]keys=new object[server.OpenRecordFile().Keys.Count];
server.OpenRecordFile().Keys.CopyTo(keys,0 );
return keys;
}
/// <summary>
/// The key is boxed to object, the same way the per-connection accessors pass their ids to the
/// indexer. Calling this first confirms an id exists before using those accessors.
/// </summary>
public bool ContainsKey2(string key) {
return server.OpenRecordFile().ContainsKey((object)key);
}
/// <summary>
/// Shows the pattern every per-connection accessor follows. It looks up the id in OpenRecordFile(),
/// casts the entry to SocketConnection, and reads or writes one property. An entry of another type
/// throws InvalidCastException, which the setters do not catch.
/// </summary>
public bool GetFlag(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetSendEnabled();
}
public void SetFlag(object connectionId,bool value) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetSendEnabled(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetNumber(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetPendingCount();
}
public bool GetBoolean(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).IsConnected();
}
public void SetBoolean(object connectionId,bool value) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).ConnectInternal(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetString(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetLocalPath();
}
/// <summary>
/// Clones the caller's array before sending, so later changes the caller makes to it cannot affect
/// the data handed over. A null array is passed on as null.
/// </summary>
public void SetBytes(object connectionId,byte[]data) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SendBytesChecked(data!=null?(byte[])data.Clone():null);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Copies only the slice starting at offset with the given length, through StringHelper.CopyRange.
/// </summary>
public void SetBytesRange(object connectionId,byte[]data,int offset,int length) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SendBytesChecked(StringHelper.CopyRange(data,offset,length));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Converts the text with StringHelper.ToBytes, not with the server's encoding name that
/// SetDataText uses.
/// </summary>
public void SetString(object connectionId,string text) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SendBytesChecked(StringHelper.ToBytes(text));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public byte[]GetBytes(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetRawSocketData();
}
/// <summary>
/// Takes the same three input forms as SetBytes (cloned array, range, text). This group stores the
/// bytes through SetRawSocketData instead of sending them through SendBytesChecked.
/// </summary>
public void SetBinary(object connectionId,byte[]data) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetRawSocketData(data!=null?(byte[])data.Clone():null);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetBinaryRange(object connectionId,byte[]data,int offset,int length) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetRawSocketData(StringHelper.CopyRange(data,offset,length));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetTextBinary(object connectionId,string text) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetRawSocketData(StringHelper.ToBytes(text));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// The connection is cast to SocketConnection and then to ExpectSession, so the stored entry must
/// be valid as both types.
/// </summary>
public int GetInt32(object connectionId) {
return((ExpectSession)(SocketConnection)server.OpenRecordFile()[connectionId]).GetDelay();
}
public void SetInt(object connectionId,int value) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetDelay(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetText(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetLocalAddress();
}
public int GetLength(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetMaxLineLength();
}
public void SetLength(object connectionId,int value) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetMaxLineLength(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public bool HasValue(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).IsSecurelyConnected();
}
public int GetSize(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetReceiveChunkSize();
}
public void SetSize(object connectionId,int value) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetReceiveChunkSize(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetName(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetRemoteHost();
}
public int GetOffset(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetRemotePort();
}
public bool IsLocked(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetSingleLineMode();
}
public void SetLocked(object connectionId,bool value) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetSingleLineMode(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetPriority(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetTimeoutSeconds();
}
public void SetPriority(object connectionId,int value) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetTimeoutSeconds(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// The Stream is cast to ByteStream2. Any other Stream type raises InvalidCastException, which
/// escapes unwrapped because only PgpException is caught.
/// </summary>
public void SetStream(object connectionId,System.IO.Stream stream) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetStream((ByteStream2)stream);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public byte[]GetRaw(object connectionId) {
return((SocketConnection)server.OpenRecordFile()[connectionId]).GetData();
}
/// <summary>
/// Same clone, range and text variants as SetBytes, but the bytes go to the connection's SetData.
/// </summary>
public void SetRaw(object connectionId,byte[]data) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetData(data!=null?(byte[])data.Clone():null);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetRawRange(object connectionId,byte[]data,int offset,int length) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetData(StringHelper.CopyRange(data,offset,length));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetTextRaw(object connectionId,string text) {
try {
((SocketConnection)server.OpenRecordFile()[connectionId]).SetData(StringHelper.ToBytes(text));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Returns the server's GetRecordFile() bytes, the getter side of the SetData group below.
/// </summary>
public byte[]GetDataBytes() {
return server.GetRecordFile();
}
/// <summary>
/// Unlike the per-connection byte setters, this passes the array to SetPayload without a Clone.
/// </summary>
public void SetData(byte[]data) {
try {
server.SetPayload(data);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetDataRange(byte[]data,int offset,int length) {
try {
server.SetPayload(StringHelper.CopyRange(data,offset,length));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Encodes the text with the encoding named by the server's GetEncodingName(), so the resulting
/// bytes depend on that server setting.
/// </summary>
public void SetDataText(string text) {
try {
server.SetPayload(TextEncoder.GetBytes(text, server.GetEncodingName()));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetDataLength() {
return server.GetAbsoluteTimeout();
}
/// <summary>
/// Uses the uncast server.SetLocalPort, the same call the constructor makes first when it sets the
/// port to 0.
/// </summary>
public void SetDataInt(int value) {
try {
server.SetLocalPort(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetPosition() {
return server.GetConfiguration();
}
public void SetPosition(int value) {
try {
server.SetLineLength(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public bool IsReady() {
return server.IsPlatformSecurityEnabled();
}
public void SetReady(bool value) {
try {
server.SetSecondaryEnabled(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetCapacity() {
return server.IsWindowsPlatform();
}
public void SetCapacity(int value) {
try {
server.SetKeepAliveLevel(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public bool GetEnabled() {
return server.IsTcpKeepAlive();
}
public void SetEnabled(bool value) {
try {
server.SetTcpKeepAlive(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public bool IsFinal() {
return server.GetLinger();
}
public void SetFinal(bool value) {
try {
server.SetLinger(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public bool IsActive() {
return server.GetDataStream();
}
/// <summary>
/// The names do not match the calls: SetActive calls SetListening, while SetOpen below calls the
/// server's SetActive.
/// </summary>
public void SetActive(bool value) {
try {
server.SetListening(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetTag() {
return server.GetLocalHost();
}
public void SetTag(string value) {
try {
server.SetLocalHost(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Returns the uncast server.GetLocalPort(), even though SetOption writes through the
/// SecureTcpClient cast.
/// </summary>
public int GetOption() {
return server.GetLocalPort();
}
public void SetOption(int value) {
try {
((SecureTcpClient)server).SetLocalPort(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public bool IsOpen() {
return server.IsActive();
}
public void SetOpen(bool value) {
try {
server.SetActive(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Sets the server certificate to null. ResetAttributes instead installs an empty
/// CertificateManager2.
/// </summary>
public void ClearAttributes() {
try {
((SecureTcpClient)server).SetServerCertificate(null);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// The certificate getters and setters below work on whatever object this group last installed.
/// </summary>
public void ResetAttributes() {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2());
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Each SetAttribute method builds a new CertificateManager2 from its arguments and replaces the
/// current certificate, rather than changing the existing one.
/// </summary>
public void SetAttributeName(string value) {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(value));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// The encoded bytes are cloned before the CertificateManager2 is built, so the caller can reuse
/// the array afterwards.
/// </summary>
public void SetAttributeBytes(byte[]data) {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(data!=null?(byte[])data.Clone():null));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetAttributeFull(int storeType,string store,string password,string subject) {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType,store,password,subject));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetAttributeFields(int storeType,string store,string password,string subject,string extra) {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType,store,password,subject,extra));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetAttributeBlob(int storeType,string store,string password,byte[]encoded) {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType,store,password,encoded!=null?(byte[])encoded.Clone():null));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Here the store is a byte array instead of a name. It is cloned, and null is passed on as null.
/// </summary>
public void SetAttributeBlobFirst(int storeType,byte[]store,string password,string subject) {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetAttributeBlobExt(int storeType,byte[]store,string password,string subject,string extra) {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject,extra));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Clones both arrays independently; either one may be null.
/// </summary>
public void SetAttributeBlobPair(int storeType,byte[]store,string password,byte[]encoded) {
try {
((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,encoded!=null?(byte[])encoded.Clone():null));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetHeader() {
return server.GetServerCertificate().GetNotAfter();
}
public byte[]GetHeaderBytes() {
return server.GetServerCertificate().GetPublicBytes();
}
/// <summary>
/// Changes the certificate object already installed instead of replacing it. It clones, copies a
/// range or converts text, following the same pattern as the per-connection setters.
/// </summary>
public void SetHeaderBytes(byte[]data) {
try {
server.GetServerCertificate().SetKeyData(data!=null?(byte[])data.Clone():null);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetHeaderRange(byte[]data,int offset,int length) {
try {
server.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data,offset,length));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetHeaderText(string text) {
try {
server.GetServerCertificate().SetKeyData(StringHelper.ToBytes(text));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetHeaderText() {
return server.GetServerCertificate().GetNotBefore();
}
public string GetHeaderName() {
return server.GetServerCertificate().GetExtKeyUsage();
}
public void SetHeaderName(string value) {
try {
server.GetServerCertificate().SetExtKeyUsage(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetFingerprint() {
return server.GetServerCertificate().GetMd5Fingerprint();
}
public string GetComment() {
return server.GetServerCertificate().GetCommonName();
}
public string GetKeyType() {
return server.GetServerCertificate().GetPrivateKeyExport();
}
public bool HasComment() {
return server.GetServerCertificate().HasPrivateKey();
}
public string GetPublicData() {
return server.GetServerCertificate().GetPrivateKeyInfo();
}
public string GetPrivateData() {
return server.GetServerCertificate().GetPrivateKeyExportXml();
}
public string GetPassphrase() {
return server.GetServerCertificate().GetKeyAlgorithmName();
}
/// <summary>
/// Forwards to SetStorePasswordIfOpen, so any condition on the store being open is decided inside
/// the certificate object.
/// </summary>
public void SetPassphrase(string value) {
try {
server.GetServerCertificate().SetStorePasswordIfOpen(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetBits() {
return server.GetServerCertificate().GetVersion();
}
public string GetAlgorithm() {
return server.GetServerCertificate().GetSerialNumber();
}
public string GetCurve() {
return server.GetServerCertificate().GetSignature();
}
public byte[]GetSignature() {
return server.GetServerCertificate().GetCertData();
}
public void SetSignature(byte[]data) {
try {
server.GetServerCertificate().SetCertData(data!=null?(byte[])data.Clone():null);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetSignatureRange(byte[]data,int offset,int length) {
try {
server.GetServerCertificate().SetCertData(StringHelper.CopyRange(data,offset,length));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetSignatureText(string text) {
try {
server.GetServerCertificate().SetCertData(StringHelper.ToBytes(text));
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetEncoding() {
return server.GetServerCertificate().GetStorePassword();
}
public void SetEncoding(string value) {
try {
server.GetServerCertificate().SetStorePassword(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetFormat() {
return server.GetServerCertificate().GetStoreType();
}
/// <summary>
/// Maps store types 0 to 22 and 99 to names. For example, 3 gives "PFXBLOB" and 99 gives "AUTO".
/// Any other value, such as 23, throws PgpException inside the try, which is then rethrown as
/// CryptoException.
/// </summary>
public string GetFormatName() {
try {
int format=GetFormat();
switch(format) {
case 0:return "USER";case 1:return "MACHINE";case 2:return "PFXFILE";case 3:return "PFXBLOB";case 4:return "JKSFILE";case 5:return "JKSBLOB";case 6:return "PEMKEY_FILE";case 7:return "PEMKEY_BLOB";case 8:return "PUBLIC_KEY_FILE";case 9:return "PUBLIC_KEY_BLOB";case 10:return "SSHPUBLIC_KEY_BLOB";case 11:return "P7BFILE";case 12:return "P7BBLOB";case 13:return "SSHPUBLIC_KEY_FILE";case 14:return "PPKFILE";case 15:return "PPKBLOB";case 16:return "XMLFILE";case 17:return "XMLBLOB";case 18:return "JWKFILE";case 19:return "JWKBLOB";case 20:return "SECURITY_KEY";case 21:return "BCFKSFILE";case 22:return "BCFKSBLOB";case 99:return "AUTO";}throw new PgpException("The Enum value '"+format.ToString()+"' is invalid.");
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetFormat(int format) {
try {
server.GetServerCertificate().SetStoreType(format);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Null is rejected by a PgpException that becomes a CryptoException. The name is upper-cased
/// before matching, so "pfxfile" selects 2 just as "PFXFILE" does. Unknown names fail the same way
/// as null.
/// </summary>
public void SetFormatName(string name) {
try {
if(name==null){
throw new PgpException("The Enum string value can't be null.");}switch(name.ToUpper()) {
case "USER":SetFormat(0 );break;case "MACHINE":SetFormat(1 );break;case "PFXFILE":SetFormat(2 );
break;case "PFXBLOB":SetFormat(3 );break;case "JKSFILE":SetFormat(4 );break;case "JKSBLOB":SetFormat(5 );
break;case "PEMKEY_FILE":SetFormat(6 );break;case "PEMKEY_BLOB":SetFormat(7 );break;case "PUBLIC_KEY_FILE":
SetFormat(8 );break;case "PUBLIC_KEY_BLOB":SetFormat(9 );break;case "SSHPUBLIC_KEY_BLOB":
SetFormat(10 );break;case "P7BFILE":SetFormat(11 );break;case "P7BBLOB":SetFormat(12 );break;case "SSHPUBLIC_KEY_FILE":
SetFormat(13 );break;case "PPKFILE":SetFormat(14 );break;case "PPKBLOB":SetFormat(15 );break;case "XMLFILE":
SetFormat(16 );break;case "XMLBLOB":SetFormat(17 );break;case "JWKFILE":SetFormat(18 );break;case "JWKBLOB":
SetFormat(19 );break;case "SECURITY_KEY":SetFormat(20 );break;case "BCFKSFILE":SetFormat(21 );break;
case "BCFKSBLOB":SetFormat(22 );break;case "AUTO":SetFormat(99 );break;default:throw new PgpException("The Enum string value '"+name+"' is invalid.");
}
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetSubject() {
return server.GetServerCertificate().GetSubjectNameText();
}
public void SetSubject(string value) {
try {
server.GetServerCertificate().SetKeyAlias(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetIssuer() {
return server.GetServerCertificate().GetSubjectAltNames();
}
public string GetUsage() {
return server.GetServerCertificate().GetSubjectKeyHash();
}
public string GetVersion() {
return server.GetServerCertificate().GetSubjectText();
}
public string GetSerial() {
return server.GetServerCertificate().GetIssuerHash();
}
public string GetThumbprint() {
return server.GetServerCertificate().GetKeyUsageName();
}
public void SetThumbprint(string value) {
try {
server.GetServerCertificate().SetKeyUsageName(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetKeyLength() {
return server.GetServerCertificate().GetKeyUsageFlags();
}
public void SetKeyLength(int value) {
try {
server.GetServerCertificate().SetKeyUsageFlags(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public string GetPath() {
return server.GetServerCertificate().GetSignatureAlgorithm();
}
/// <summary>
/// Reads the server's IsConnectionModeSet flag, which is separate from the numeric mode returned by
/// GetPadding.
/// </summary>
public bool IsExportable() {
return server.IsConnectionModeSet();
}
public void SetExportable(bool value) {
try {
server.SetConnectionModeEnabled(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public int GetPadding() {
return server.GetConnectionMode();
}
/// <summary>
/// Translates 0 to 3 into AUTOMATIC, IMPLICIT, EXPLICIT and NONE. A value outside that range ends
/// as a CryptoException carrying the number.
/// </summary>
public string GetPaddingName() {
try {
int mode=GetPadding();
switch(mode) {
case 0:return "AUTOMATIC";case 1:return "IMPLICIT";case 2:return "EXPLICIT";
case 3:return "NONE";}throw new PgpException("The Enum value '"+mode.ToString()+"' is invalid.");
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetPadding(int mode) {
try {
server.SetConnectionMode(mode);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Reverses GetPaddingName, matching case-insensitively through ToUpper. For example, "explicit"
/// calls SetPadding(2).
/// </summary>
public void SetPaddingName(string name) {
try {
if(name==null){
throw new PgpException("The Enum string value can't be null.");}switch(name.ToUpper()) {
case "AUTOMATIC":SetPadding(0 );break;case "IMPLICIT":SetPadding(1 );break;case "EXPLICIT":
SetPadding(2 );break;case "NONE":SetPadding(3 );break;default:throw new PgpException("The Enum string value '"+name+"' is invalid.");
}
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Returns whatever string the server's ApplyConfig produces for the key, wrapping a PgpException
/// as CryptoException.
/// </summary>
public string LookupValue(string key) {
try {
return server.ApplyConfig(key);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetDirectory(string value) {
try {
server.SetSyncLock(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void Rewind() {
try {
server.PauseBriefly();
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void AppendText(string value) {
try {
server.CloseClient(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void Commit() {
try {
server.Reset();
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// The string id is boxed to object to match the key form used by OpenRecordFile lookups. The array
/// goes to SendBytes without a Clone.
/// </summary>
public void PutBytes(string connectionId,byte[]data) {
try {
server.SendBytes((object)connectionId,data);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void PutString(string connectionId,string value) {
try {
server.SetIdentifier((object)connectionId,value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void PutText(string connectionId,string text) {
try {
server.SendLine((object)connectionId,text);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void Release() {
try {
server.GetSyncLock();
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
public void SetAttributesText(string value) {
try {
server.RestartTransfer(value);
}
catch(PgpException ex) {
throw new CryptoException(ex);
}
}
/// <summary>
/// Each Notify method forwards its arguments unchanged to the matching listener handler when a
/// listener is set. They are virtual, so a subclass can intercept events before or instead of the
/// listener.
/// </summary>
public virtual void NotifyTextInt(string name,int code,string text) {
if(listener!=null) {
listener.OnTextInt(name,code,text);
}
}
public virtual void NotifyBoolArray(string name,int code,bool[] flags) {
if(listener!=null) {
listener.OnBoolArray(name,code,flags);
}
}
public virtual void NotifyBytesBool(string name,byte[] data,bool flag) {
if(listener!=null) {
listener.OnBytesBool(name,data,flag);
}
}
public virtual void NotifyIntText(string name,int code,string text) {
if(listener!=null) {
listener.OnIntText(name,code,text);
}
}
public virtual void NotifyIntTextAlt(string name,int code,string text) {
if(listener!=null) {
listener.OnIntTextAlt(name,code,text);
}
}
public virtual void NotifyString(string name) {
if(listener!=null) {
listener.OnString(name);
}
}
public virtual void NotifyBlob(string name,byte[] data,string first,string second,string third,bool[] flags) {
if(listener!=null) {
listener.OnBlob(name,data,first,second,third,flags);
}
}
public virtual void NotifyStrings(string name,string first,string second,int[] numbers,string[] firstValues,string[] secondValues,string[] thirdValues) {
if(listener!=null) {
listener.OnStrings(name,first,second,numbers,firstValues,secondValues,thirdValues);
}
}
public virtual void NotifyPair(string name,string value) {
if(listener!=null) {
listener.OnPair(name,value);
}
}
}
/// <summary>
/// Implements IResetWriter with empty virtual handlers, like NotificationSinkBase, so a subclass
/// overrides only the callbacks it needs.
/// </summary>
abstract class ProgressSinkBase:IResetWriter {
public virtual void OnIdText(int id,string text) {}
public virtual void OnTextIdNum(string text,int id,string value) {}
public virtual void OnBytesFlag(byte[] data,bool flag) {}
public virtual void OnIdTextB(int id,string text) {}
public virtual void OnIdTextC(int id,string text) {}
public virtual void OnReset() {}
public virtual void OnBlobPack(byte[] data,string first,string second,string third,bool[] flags) {}
public virtual void OnName(string name) {}
}
}
