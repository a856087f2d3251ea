/*
 * Runs the server side of SFTP over one SSH channel. Incoming channel data is cut into
 * length-prefixed packets, which are handed one at a time to a dispatcher keyed on the SFTP
 * message type. Each request handler parses its fields and calls an operation method that maps the
 * virtual path onto the physical root and calls the owner's Ref hooks before and after the file
 * system work. Results come back through one-element status arrays and are sent as reply packets.
 * Open files and directories live in a handle table keyed by generated ids, which is guarded by
 * the lock object r.
 */
using System;
namespace talvoria{internal sealed class Rem:ReA,RUO
{
static string[]NoStrings=new string[0];
public const int jyb=1;public const int jyc=2;public const int jyd=3;
private const int DefaultPacketBufferSize=4096;
private Ref handler;
private int maxVersion;
private int protocolVersion;
/// <summary>
/// Set while a packet is being written, so only one SendPacket call sends at a time; it is read and
/// written under the lock object r.
/// </summary>
private bool sending;
private int headerBytesRead;
private int packetLength;
private int packetBytesRead;
/// <summary>
/// Frame reader state: StateReadLength (0) while collecting the four-byte length, StateReadBody (1)
/// while collecting that many body bytes.
/// </summary>
private int readState;
/// <summary>
/// Set while GJ is dispatching a packet, so a second GJ call loops until the first has finished.
/// </summary>
private bool processing;
/// <summary>
/// Name of the channel that carries SFTP. sm sends on it, Vk routes its data into the frame reader,
/// and xO empties it when that channel closes.
/// </summary>
protected internal string y="";
private byte[]headerBuffer=new byte[4];
/// <summary>
/// Starts at 4096 bytes and is replaced by a larger array when a packet needs more room; it never
/// shrinks.
/// </summary>
private byte[]packetBuffer=new byte[4096];
private const int StateReadLength=0;
private const int StateReadBody=1;
private const int LengthFieldSize=4;
private string languageTag="";
private string errorMessage="";
private string longName="";
private int handleCounter;
/// <summary>
/// Data of the current read or write. Ab and ri set it before calling the hooks so a hook can
/// inspect it, and Ab uses a replacement array from a hook as the reply.
/// </summary>
private byte[]transferData=RHH.kzw;
private string physicalRoot="";
/// <summary>
/// Set by T(string[]). QO clears it before its after-hook so it can tell whether the hook supplied
/// a listing.
/// </summary>
private bool listingReplaced;
/// <summary>
/// Open file and directory handles, keyed by the id returned to the client.
/// </summary>
private System.Collections.Hashtable handles=new System.Collections.Hashtable();
private string[]customListing=NoStrings;
private string homeDirectory="";
private string userName="";
private bool chrooted;
private string statusMessage="";
private bool resolveLinks=true;
private bool listHidden=true;
/// <summary>
/// Upper limit on the number of entries GR packs into one reply.
/// </summary>
private int maxListEntries=200;
private bool closeHandlesOnDelete;
internal Rem(Object owner,System.Net.Sockets.Socket socket,string name):base(owner,socket,name)
{if(owner!=null&&(owner is Ref))this.handler=((Ref)owner);a(100,1);}
public int s(){return maxVersion;}
public void h(int version){maxVersion=version;}
public int e(){return protocolVersion;}
public void e(int version){protocolVersion=version;}
public string f(){return y;}
public void v(string channel){y=channel;}
public string w(){return languageTag;}
public void D(string language){languageTag=language;}
public string I(){return this.errorMessage;}
public void a(string message){this.errorMessage=message;}
public byte[]p(){return transferData;}
public void M(byte[]data){M(data,0,data!=null?data.Length:0);}
/// <summary>
/// A null array or a zero length resets the data to RHH.kzw; otherwise a copy of the given range is
/// stored.
/// </summary>
public void M(byte[]data,int offset,int length)
{if(data==null||length==0){transferData=RHH.kzw;return;}
transferData=RHz.D(data,offset,length);}
public string[]K(){return customListing;}
/// <summary>
/// A null listing is stored as the shared empty array, so K never returns null.
/// </summary>
public void T(string[]listing){listingReplaced=true;customListing=listing!=null?listing:NoStrings;}
public string Y(){return this.physicalRoot;}
/// <summary>
/// An empty string clears the physical root, and o() then turns false. Otherwise the path is
/// normalised through RBz and one trailing slash or backslash is dropped unless the path is a
/// single character, so "/" stays as it is. IOException is rethrown as RBi.
/// </summary>
public void n(string directory)
{if(directory.Length>0){RBz file=new RBz(directory);try{
directory=file.bb();if(directory.EndsWith("\\",StringComparison.Ordinal)||directory.EndsWith("/",StringComparison.Ordinal)){
if(directory.Length>1)directory=RHz.Nv(directory,0,directory.Length-1);}
}catch(System.IO.IOException error){throw new RBi(error);}}this.physicalRoot=directory;}
public bool o(){return this.physicalRoot.Length>0;}
public bool J(){return chrooted;}
public void J(bool value){chrooted=value;}
public bool z(){return resolveLinks;}
public void U(bool value){resolveLinks=value;}
public string sG(){return homeDirectory;}
public void p(string directory){homeDirectory=ReN.B("/",directory,true);}
/// <summary>
/// Ids are the decimal string of a counter bumped under the lock: "1", "2" and so on for the life
/// of the session.
/// </summary>
private string NextHandleId(){lock((((RHH)this).r)){return(++handleCounter).ToString();}}
public string se(){return userName;}
public void q(string user){userName=user;}
public string sQ(){return longName;}
public void f(string value){longName=value;}
public int sf(){return maxListEntries;}
public void R(int count){maxListEntries=count;}
public string sw(){return statusMessage;}
public void Gh(string message){statusMessage=message;}
public bool sI(){return listHidden;}
public void Ge(bool value){listHidden=value;}
public bool st(){return closeHandlesOnDelete;}
public void Gv(bool value){closeHandlesOnDelete=value;}
public override bool Wi(){return this.handler.Wi();}
/// <summary>
/// The first lock section loops while another send is running and then until QE() holds, and only
/// then claims the sending flag. The finally block always clears the flag, even when the write
/// throws, so later senders are not blocked.
/// </summary>
private void SendPacket(iTz packet)
{Object sync=((RHH)this).r;bool locked=false;try{System.Threading.Monitor.Enter(sync,ref locked);while(sending)base.p();
if(!sending)while(!QE())base.p();sending=true;}finally{if(locked)System.Threading.Monitor.Exit(sync);}
// SFTP frames each packet with a four-byte length that excludes itself, so the placeholder written
// by CreatePacket is patched with the size minus 4 before the packet goes out on the SFTP channel.
try{packet.g(0,packet.B()-4);this.Ol(sm(),packet.q(),0,packet.B());}finally{Vd(packet,true);
sync=((RHH)this).r;locked=false;try{System.Threading.Monitor.Enter(sync,ref locked);sending=false;RBR.s(((RHH)this).r);}finally{if(locked)System.Threading.Monitor.Exit(sync);}}}
/// <summary>
/// Returns null while no SFTP channel name is stored.
/// </summary>
protected internal ReU sm(){if(y==null||y.Length==0)return null;return this.handler.TT(y);}
protected internal byte Ga(iTz packet){return packet.p(0);}
/// <summary>
/// Writes a zero length placeholder, which SendPacket patches later, followed by the message type
/// byte.
/// </summary>
private iTz CreatePacket(byte type){iTz packet=new iTz();packet.SF(0);packet.Sp(type);return packet;}
/// <summary>
/// First pass: reads four-byte length prefixes from the current position without consuming them
/// until the data ends or a negative length shows up. Second pass: reads that many UTF-8 strings.
/// For example, remaining data of [len 3]"a/b"[len 1]"c" counts two strings.
/// </summary>
private string[]ReadStringList(iTz packet)
{int count=0;int position=packet.J();while(position<packet.B()){int length=packet.L(position);if(length<0)break;position+=4+length;count++;}
string[]list=new string[count];for(int index=0;index<count;index++){list[index]=packet.Sn("UTF-8");}return list;}
/// <summary>
/// The status text falls back to ReN.U(code) when no hook or handler set one, and it is cleared
/// after use so it cannot leak into the next reply.
/// </summary>
private void SendStatus(int requestId,int code)
{if(statusMessage.Length==0)statusMessage=ReN.U(code);iTz packet=CreatePacket(101);packet.SF(requestId);packet.SF(code);packet.n(statusMessage,"UTF-8");statusMessage="";packet.Sw(languageTag);this.SendPacket(packet);}
/// <summary>
/// Protocol versions 3 and below add a long name after the file name: the one a hook set if it is
/// not empty, otherwise a line built from the attributes.
/// </summary>
private void WriteNameEntry(iTz packet,ReV attributes,string entryLongName,string name)
{packet.n(name,"UTF-8");if(protocolVersion<=3){if(entryLongName.Length>0){packet.n(entryLongName,"UTF-8");}
else{string line=name;if(attributes!=null){
// Builds a listing-style line: permission text, a link count of 1, owner and group, where an empty
// value becomes "0", then the size, the modification time as "MMM d HH:mm", and the name.
line=attributes.a()+" 1";line=line+" "+(attributes.QD().Length>0?attributes.QD():"0");line=line+" "+(attributes.QH().Length>0?attributes.QH():"0");
line=line+" "+attributes.z();line=line+" "+iGj.B(new DateTime(RBB.B(attributes.QX())),"MMM d HH:mm");line=line+" "+name;}packet.n(line,"UTF-8");}}
// A missing attribute set is sent as an empty ReV so the reply keeps the layout the client
// expects.
if(attributes==null)attributes=new ReV();attributes.n(packet,protocolVersion);}
/// <summary>
/// For versions 3 and below the POSIX file-type bits that match the type code (1, 2 or 3) are ORed
/// into the permissions, since older clients read the file type from there.
/// </summary>
private void AdjustPermissions(ReV attributes){attributes.I(4799);if(protocolVersion<=3){
if(attributes.Qa()==2)attributes.Qz(attributes.QP()|RHH.i);
if(attributes.Qa()==1)attributes.Qz(attributes.QP()|32768);if(attributes.Qa()==3)attributes.Qz(attributes.QP()|40960);}}
public void Vd(iTz ac,bool ad){if(ty()>1)this.H(ty(),ROC.v(ac,ad,(ty()>2),((ReO)this).T()),"Info");}
/// <summary>
/// Only one packet is processed at a time: the loop takes the processing flag under the lock,
/// calling base.p() between tries, and the finally block releases the flag even when a handler
/// throws.
/// </summary>
protected internal void GJ(iTz packet)
{Object sync;bool locked;while(true){sync=((RHH)this).r;locked=false;try{System.Threading.Monitor.Enter(sync,ref locked);
if(!processing){processing=true;break;}}finally{if(locked)System.Threading.Monitor.Exit(sync);}
{base.p();}}this.errorMessage="";
// errorMessage is cleared for each request so a failure text cannot carry over from an earlier
// packet.
try{Vd(packet,false);byte type=Ga(packet);
// Dispatch on SFTP message types: 1 init, 16 realpath, 11 opendir, 12 readdir, 4 close, 7/8/17
// lstat/fstat/stat, 13 remove, 18 rename, 15 rmdir, 14 mkdir, 9/10 setstat/fsetstat, 3 open, 5
// read, 6 write, 200 extended.
switch(type){
case 1:this.GU(packet);
break;
case 16:this.Gp(packet);break;
case 11:this.Gq(packet);break;
case 12:this.GR(packet);break;
case 4:this.Gf(packet);break;
case 7:case 8:
case 17:
this.eh(packet);break;
case 13:this.el(packet);break;
case 18:this.eS(packet);break;
case 15:this.eO(packet);break;
case 14:this.ee(packet);break;
case 9:case 10:this.eG(packet);break;
case 3:this.ev(packet);break;
case 5:this.ex(packet);break;
case 6:this.eD(packet);break;
case 200:this.ea(packet);break;
// Unknown types are logged and answered with status 8 under the request id read from the packet.
default:HW("Received unsupported SFTP packet type: "+Ga(packet).ToString()+".");
SendStatus(packet.a(),8);break;}}finally{sync=((RHH)this).r;locked=false;
try{System.Threading.Monitor.Enter(sync,ref locked);processing=false;}finally{if(locked)System.Threading.Monitor.Exit(sync);}}}
/// <summary>
/// The version is the lower of the client's and maxVersion, and a client value of zero or less
/// counts as 1. For example, client 6 with maxVersion 4 gives 4.
/// </summary>
protected internal void GU(iTz packet)
{int clientVersion=packet.a();if(clientVersion<=0)clientVersion=1;protocolVersion=System.Math.Min(clientVersion,maxVersion);HW("Negotiated SFTP protocol draft version: "+protocolVersion.ToString());
packet=CreatePacket(2);packet.SF(protocolVersion);
// Above version 3 the version reply also carries a "newline" extension whose value comes from the
// handler.
if(this.handler!=null&&protocolVersion>3){packet.Sw("newline");packet.Sw(this.handler.o());}this.SendPacket(packet);}
/// <summary>
/// control defaults to 1 and composePaths to none when the optional fields are missing. The
/// resolved path is then looked up with Ai so the reply can carry attributes.
/// </summary>
protected internal void Gp(iTz packet)
{int requestId=packet.a();string path=packet.Sn("UTF-8");int control=1;string[]composePaths=NoStrings;string[]resolved=new string[]{""};int[]status=new int[1];ReV attributes=new ReV();
if(packet.X()>0)control=packet.p();if(packet.X()>0)composePaths=this.ReadStringList(packet);this.Ax(path,control,composePaths,resolved,status);
// With control 3 the resolved path must exist, so a failed lookup is reported as status 2 instead
// of returning a name.
if(status[0]==0){this.Ai(resolved[0],false,0,attributes,status);if(control==3&&status[0]!=0){SendStatus(requestId,2);return;}
iTz reply=CreatePacket(104);reply.SF(requestId);reply.SF(1);WriteNameEntry(reply,attributes,longName,resolved[0]);this.SendPacket(reply);}else{SendStatus(requestId,status[0]);}}
protected internal void Gq(iTz packet)
{int requestId=packet.a();string path=packet.Sn("UTF-8");string[]handleId=new string[]{""};int[]status=new int[1];
this.QO(path,handleId,status);if(status[0]==0){iTz reply=CreatePacket(102);reply.SF(requestId);reply.Sw(handleId[0]);this.SendPacket(reply);}else{SendStatus(requestId,status[0]);}}
protected internal void Gf(iTz packet)
{int requestId=packet.a();string handleId=packet.JJ();int[]status=new int[1];this.Vm(handleId,status);SendStatus(requestId,status[0]);}
/// <summary>
/// Fills the reply by calling rx up to maxListEntries times. A status of 1 (end of listing) or 9
/// (bad handle) stops the loop and leaves that entry out.
/// </summary>
protected internal void GR(iTz packet)
{int requestId=packet.a();string handleId=packet.JJ();int[]status=new int[1];
string[]name=new string[]{""};ReV[]attributes=new ReV[maxListEntries];string[]longNames=new string[maxListEntries];
string[]names=new string[maxListEntries];int count=maxListEntries;
for(int index=0;index<maxListEntries;index++){attributes[index]=new ReV();rx(handleId,name,attributes[index],status);longNames[index]=longName;names[index]=name[0];
if(status[0]==1||status[0]==9){count=index;break;}}
// When the first rx call already fails, its status is sent instead of an empty name reply. With
// maxListEntries of zero no entry is read and status 0 is sent.
if(count>0){iTz reply=CreatePacket(104);reply.SF(requestId);reply.SF(count);for(int entry=0;entry<count;entry++){WriteNameEntry(reply,attributes[entry],longNames[entry],names[entry]);}this.SendPacket(reply);}else{SendStatus(requestId,status[0]);}}
/// <summary>
/// Versions 3 and below carry no flags field, so all flags (65535) are requested. Only type 8
/// treats the path as a handle, so stat and lstat share the path lookup.
/// </summary>
protected internal void eh(iTz packet)
{int requestId=packet.a();string path=packet.Sn("UTF-8");int flags=65535;if(protocolVersion>3)flags=packet.a();bool byHandle=Ga(packet)==8;
int[]status=new int[1];ReV attributes=new ReV();
this.Ai(path,byHandle,flags,attributes,status);if(status[0]==0){iTz reply=CreatePacket(105);reply.SF(requestId);attributes.n(reply,protocolVersion);this.SendPacket(reply);}else{SendStatus(requestId,status[0]);}}
/// <summary>
/// Type 10 carries a handle and type 9 a path; the attributes to set follow in the packet.
/// </summary>
protected internal void eG(iTz packet)
{int requestId=packet.a();string path=packet.Sn("UTF-8");bool byHandle=Ga(packet)==10;ReV attributes=new ReV(packet,protocolVersion);int[]status=new int[1];ru(path,byHandle,attributes,status);SendStatus(requestId,status[0]);}
protected internal void ee(iTz packet)
{int requestId=packet.a();string path=packet.Sn("UTF-8");ReV attributes=new ReV(packet,protocolVersion);int[]status=new int[1];Qr(path,attributes,status);SendStatus(requestId,status[0]);}
/// <summary>
/// The rename flags field exists only from version 4 on and defaults to 0 otherwise.
/// </summary>
protected internal void eS(iTz packet)
{int requestId=packet.a();string oldPath=packet.Sn("UTF-8");string newPath=packet.Sn("UTF-8");int flags=0;if(protocolVersion>3)flags=packet.a();
int[]status=new int[1];rb(oldPath,newPath,flags,status);SendStatus(requestId,status[0]);}
protected internal void el(iTz packet)
{int requestId=packet.a();string path=packet.Sn("UTF-8");int[]status=new int[1];this.VG(path,status);SendStatus(requestId,status[0]);}
protected internal void eO(iTz packet)
{int requestId=packet.a();string path=packet.Sn("UTF-8");int[]status=new int[1];VS(path,status);SendStatus(requestId,status[0]);}
/// <summary>
/// The desired-access field is read only from version 5 on; older packets go straight to the open
/// flags.
/// </summary>
protected internal void ev(iTz packet)
{int requestId=packet.a();string path=packet.Sn("UTF-8");int access=0;if(protocolVersion>=5)access=packet.a();int flags=packet.a();ReV attributes=new ReV(packet,protocolVersion);
int[]status=new int[1];string[]handleId=new string[]{""};tl(path,access,flags,attributes,handleId,status);if(status[0]==0){iTz reply=CreatePacket(102);reply.SF(requestId);reply.Sw(handleId[0]);this.SendPacket(reply);}else{SendStatus(requestId,status[0]);}}
/// <summary>
/// A requested length above 131072 is capped. A negative length stays negative through Math.Min and
/// is answered with status 4 before any buffer is allocated.
/// </summary>
protected internal void ex(iTz packet)
{int requestId=packet.a();string handleId=packet.JJ();long offset=packet.JB();int length=System.Math.Min(packet.a(),131072);int[]status=new int[1];if(length<0){SendStatus(requestId,4);return;}byte[]buffer=new byte[length];
int read=Ab(handleId,offset,length,buffer,status);if(status[0]==0){iTz reply=CreatePacket(103);reply.SF(requestId);reply.R(buffer,0,read);this.SendPacket(reply);}else{SendStatus(requestId,status[0]);}}
protected internal void eD(iTz packet)
{int requestId=packet.a();string handleId=packet.JJ();long offset=packet.JB();byte[]data=packet.Jh();int[]status=new int[1];ri(handleId,data,offset,status);SendStatus(requestId,status[0]);}
/// <summary>
/// Serves the hash extensions. The two "-handle" forms take an open handle and the others a path;
/// the md5 forms use the md5-hash reply, and the check-file forms take the first offered algorithm
/// the server supports. Any other extension gets status 8.
/// </summary>
protected internal void ea(iTz packet)
{int requestId=packet.a();string extension=packet.JJ();iTz reply=null;
if(extension.Equals("check-file-handle")||extension.Equals("check-file-name")||extension.Equals("md5-hash-handle")||extension.Equals("md5-hash"))
{
string algorithm="";string target=packet.JJ();string path="";bool isMd5=extension.Equals("md5-hash-handle")||extension.Equals("md5-hash");
bool byHandle=extension.Equals("check-file-handle")||extension.Equals("md5-hash-handle");long fileSize=0;
Rex handle=null;
// An unknown handle gives 9, a handle for which handle.e() holds gives 24, and an empty handle
// path gives 8. The file size is read from the handle's path.
if(byHandle){handle=this.eT(target);if(handle==null){SendStatus(requestId,9);return;}if(handle.e()){SendStatus(requestId,24);return;}
path=handle.J();if(RHz.Lx(path)){SendStatus(requestId,8);return;}fileSize=new RBz(path).t;}
else{path=eJ(target);RBz file=new RBz(path);if(file.bp()){SendStatus(requestId,24);return;}
if(!file.w()){SendStatus(requestId,10);return;}fileSize=file.t;}
// The client's comma-separated list is tried in its own order, and the first name found in the
// supported list wins.
if(isMd5)algorithm="md5";else{string[]proposed=RHz.IJ(packet.JJ(),",");for(int index=0;index<proposed.Length;index++){
if("sha256,sha224,sha384,sha512,sha1,md5".IndexOf(proposed[index],System.StringComparison.Ordinal)>=0){algorithm=proposed[index];break;}}}
if(algorithm.Length==0){statusMessage="Unsupported hash algorithms proposed. Supported hash algorithms: sha256,sha224,sha384,sha512,sha1,md5";SendStatus(requestId,4);return;}
// A length of 0 means up to the end of the file: size 1000 with start 200 gives 800. A range past
// the end is refused with status 4.
long start=packet.JB();long length=packet.JB();if(length==0)length=fileSize-start;if(start+length>fileSize){statusMessage="Hash data more than file size.";SendStatus(requestId,4);return;}
RBV hashes=new RBV();
if(isMd5){
// The client's quick-check hash is compared with the hash of the first min(size, 2048) bytes; only
// on a match is the requested range hashed. A failed hash call is swallowed rather than reported.
string quickCheckHash=packet.JJ();if(fileSize==0){SendStatus(requestId,8);return;}int quickCheckLength=fileSize<2048?(int)fileSize:2048;
try{hashes.U(ReN.I(path,0,quickCheckLength,algorithm));}catch(Exception){}
if(quickCheckHash.Equals(hashes.q())){try{hashes.I(ReN.I(path,start,length,algorithm));}catch(Exception){}}else{hashes.B();}
reply=CreatePacket(201);reply.SF(requestId);reply.Sw("md5-hash");reply.Sw(hashes.q());}
else{
// The range is split into blocks of blockSize, with the last one shorter, and each block's hash is
// added in order. For example, length 800 with block 300 gives (800+299)/300 = 3 blocks of 300,
// 300 and 200. A block size of 0 hashes the whole range as one block.
int blockSize=packet.a();try{int blockCount=blockSize==0?1:(int)((length+blockSize-1)/blockSize);
for(int block=0;block<blockCount;block++){if(block==blockCount-1){hashes.U(ReN.I(path,start+(long)block*blockSize,length-(long)block*blockSize,algorithm));}else{hashes.U(ReN.I(path,start+(long)block*blockSize,blockSize,algorithm));}}}catch(Exception){}
reply=CreatePacket(201);reply.SF(requestId);reply.Sw(algorithm);reply.Sa(hashes.h());}}
else{SendStatus(requestId,8);return;}this.SendPacket(reply);}
/// <summary>
/// When RHz.Lx(y) holds, channel creation goes to the base class. Otherwise a Rei channel is built
/// from maxVersion and the handler's RHz.Ho-processed value.
/// </summary>
protected internal override ReU Qy(ReO session,string type,string name)
{if(RHz.Lx(y))return base.Qy(session,type,name);Rei channel=new Rei(session,type,name);channel.q(4096);channel.L(maxVersion);channel.g(RHz.Ho(this.handler.o()));return channel;}
/// <summary>
/// Closing the SFTP channel clears its name, so sm returns null from then on.
/// </summary>
protected internal override void xO(ReU channel){if(RHz.It(y,channel.h())){y="";}base.xO(channel);}
/// <summary>
/// Data for any other channel goes to the base class; data for the SFTP channel goes into the frame
/// reader.
/// </summary>
protected internal override void Vk(ReU channel,iTz packet){if(!y.Equals(channel.h())){base.Vk(channel,packet);return;}
this.ek(packet.Jh());}
/// <summary>
/// The count is reduced to the bytes left in the source, and the bytes actually copied are returned
/// so callers can advance their offset.
/// </summary>
private int CopyBytes(byte[]source,int sourceOffset,byte[]target,int targetOffset,int count)
{count=System.Math.Min(source.Length-sourceOffset,count);RBH.Y(source,sourceOffset,target,targetOffset,count);return count;}
protected internal void ek(byte[]data){eb(data);}
/// <summary>
/// Packets may be split across calls or several may arrive in one call, so state survives between
/// calls. For example, 10 bytes holding a length of 5 fill the header with 4 bytes, pass 5 body
/// bytes on as one packet, and keep the last byte as the start of the next header.
/// </summary>
protected internal void eb(byte[]data)
{int remaining=data.Length;int offset=0;int chunk=0;while(remaining>0){
// When the header is complete, the length is checked against 0..262144 and an RBi error is thrown
// outside that range. The buffer is grown if needed, and the reader moves to the body state. A
// full body is wrapped, passed to GJ, and the reader goes back to reading a length.
if(readState==0)
{chunk=System.Math.Min(remaining,4-headerBytesRead);offset+=CopyBytes(data,offset,headerBuffer,headerBytesRead,chunk);headerBytesRead+=chunk;remaining-=chunk;if(headerBytesRead>=4){this.packetLength=RHz.IK(headerBuffer,0);if(this.packetLength<0||this.packetLength>262144)throw new RBi(1105,"Received invalid SFTP packet length "+this.packetLength.ToString()+".");if(this.packetLength>packetBuffer.Length){packetBuffer=new byte[this.packetLength];}packetBytesRead=0;readState=1;}}
else
{chunk=System.Math.Min(remaining,this.packetLength-packetBytesRead);offset+=CopyBytes(data,offset,packetBuffer,packetBytesRead,chunk);packetBytesRead+=chunk;remaining-=chunk;if(packetBytesRead==this.packetLength){iTz packet=new iTz(packetBuffer,0,this.packetLength);packet.p();headerBytesRead=0;readState=0;GJ(packet);}}}}
/// <summary>
/// The id is assigned and the handle stored under the same lock, so two opens cannot get the same
/// id.
/// </summary>
private void AddHandle(Rex handle)
{lock((((RHH)this).r)){handle.o(NextHandleId());RBR.D(handles,handle.w(),handle);}}
private void AddHandle(Rex handle,string handleId){lock((((RHH)this).r)){handle.o(handleId);RBR.D(handles,handle.w(),handle);}}
protected internal Rex eT(string handleId){return(Rex)RBR.K(handles,handleId);}
/// <summary>
/// Closes the first handle whose path equals the given path and returns true. A close that throws
/// ends the search and returns false.
/// </summary>
public bool en(string path)
{System.Collections.IEnumerator keys=RBR.K(handles);while(keys.MoveNext())
{Object key=keys.Current;Rex handle=(Rex)RBR.K(handles,key);
if(handle.J().Equals(path)){try{handle.o();return true;}catch(Exception){break;}}}return false;}
private void RemoveHandle(Rex handle){handles.Remove(handle.w());}
/// <summary>
/// Errors while closing are swallowed so that the table is cleared in any case.
/// </summary>
private void CloseAllHandles(){lock((((RHH)this).r)){System.Collections.IEnumerator keys=RBR.K(handles);
try{while(keys.MoveNext()){string key=(string)keys.Current;((Rex)RBR.K(handles,key)).o();}}catch(Exception){}handles.Clear();}}
/// <summary>
/// Relative paths are joined to the home directory. In a chrooted session a path for which
/// ReN.B(path, home) holds is replaced by the home directory. The result is the virtual path passed
/// to hooks.
/// </summary>
protected internal string ey(string path)
{if(!ReN.R(path))path=ReN.B(sG(),path,true);if(chrooted&&ReN.B(path,sG()))path=sG();return ReN.f(path);}
/// <summary>
/// Same mapping as ey, but the result is joined with the physical root, giving the path the file
/// system calls use.
/// </summary>
protected internal string eJ(string path)
{if(!ReN.R(path))path=ReN.B(sG(),path,true);if(chrooted&&ReN.B(path,sG()))path=sG();return ReN.f(Y(),path);}
public override void GP(RBi error){if(this.handler!=null){this.handler.EE(this.L(),error.U(),error.T());}}
/// <summary>
/// Open handles are closed before the base class handles the code and message.
/// </summary>
public override void mZ(int code,string message){CloseAllHandles();base.mZ(code,message);}
/// <summary>
/// The handler decides acceptance and may return a home directory; only an accepted login stores
/// the home directory and user name.
/// </summary>
protected internal override void Z(string user,string password,string key,string method,bool[]accepted,bool[]partial,string[]methods,string address)
{string[]home=new string[]{""};if(this.handler!=null)this.handler.L(this.L(),user,password,key,method,accepted,partial,methods,home,address);
if(accepted[0]){p(home[0]);q(user);}}
/// <summary>
/// composePaths are combined with the path before mapping, and the handler may overwrite both the
/// resolved path and the status.
/// </summary>
public void Ax(string path,int control,string[]composePaths,string[]resolved,int[] status)
{path=ey(ReN.o(path,composePaths));resolved[0]=path;I(this.L(),se(),path,control,resolved,status);}
/// <summary>
/// By-handle lookups use the handle's stored virtual path, and an unknown handle gives status 9
/// before any hook runs.
/// </summary>
public void Ai(string path,bool byHandle,int flags,ReV attributes,int[]status)
{string virtualPath=null;if(byHandle){
Rex handle=this.eT(path);
if(handle==null){status[0]=9;return;}virtualPath=handle.c();}
else{virtualPath=ey(path);}
// The file system is consulted only when a physical root is set. Without one, the handler hook
// alone supplies the attributes.
if(o()){
try{if(!ReN.a(eJ(virtualPath),attributes,protocolVersion,resolveLinks))status[0]=2;}
catch(RBi error){status[0]=2;this.GP(error);}}
// longName is cleared so a value from an earlier lookup is not sent; the hook may set a new one.
longName="";this.w(this.L(),se(),virtualPath,flags,attributes,status);AdjustPermissions(attributes);}
/// <summary>
/// Setting attributes follows the pattern used by most operations: before-hook, early return on a
/// non-zero status, file system work, then after-hook.
/// </summary>
public void ru(string path,bool byHandle,ReV attributes,int[] status)
{string virtualPath=null;if(byHandle){
Rex handle=this.eT(path);if(handle==null){status[0]=9;return;}
// When handle.K() is false the attributes are only stored on the handle and nothing else happens
// now; Vm applies whatever handle.g() returns when the handle closes.
if(!handle.K()){handle.I(attributes);return;}virtualPath=handle.c();}
else{virtualPath=ey(path);}
c(this.L(),se(),virtualPath,attributes,true,status);if(status[0]!=0){return;}
this.ApplyAttributes(attributes,status,virtualPath);
c(this.L(),se(),virtualPath,attributes,false,status);}
private void ApplyAttributes(ReV attributes,int[] status,string virtualPath)
{if(o()){try{ReN.c(eJ(virtualPath),attributes);}
catch(RBi error){status[0]=2;this.GP(error);}catch(Exception error){status[0]=4;string message=error.Message;this.GP(new RBi(2003,message));}}}
/// <summary>
/// The directory is created, and then ru applies the requested attributes to it. A failure becomes
/// status 2 and is reported through FG with code 2002.
/// </summary>
public void Qr(string path,ReV attributes,int[] status)
{path=ey(path);J(this.L(),se(),path,attributes,true,status);if(status[0]!=0){return;}
if(o()){
try{RBz directory=new RBz(eJ(path));directory.Y(true);ru(path,false,attributes,status);}
catch(Exception error){string message="Could not create directory \""+path+"\": "+RBi.U(error);status[0]=2;FG(2002,message);}}
J(this.L(),se(),path,attributes,false,status);}
/// <summary>
/// A directory that RBz.q() cannot remove gives status 22. Errors from RBz give status 2 and are
/// reported through GP.
/// </summary>
public void VS(string path,int[] status)
{path=ey(path);this.R(this.L(),se(),path,true,status);if(status[0]!=0){return;}
if(o()){
try{RBz directory=new RBz(eJ(path));if(!directory.q()){status[0]=22;}}
catch(RBi error){status[0]=2;this.GP(error);}}
this.R(this.L(),se(),path,false,status);}
/// <summary>
/// The custom listing is reset before the hooks run. When the after-hook supplies one through
/// T(string[]), it replaces what the handle read from disk. Without a physical root the handle
/// starts with no file system source.
/// </summary>
public void QO(string path,string[]handleId,int[]status)
{try{path=ey(path);T(NoStrings);T(this.L(),se(),path,true,status);if(status[0]!=0){return;}
Rex handle=new Rex(path,true);if(o()){string physicalPath=eJ(path);handle.h(physicalPath);
status[0]=handle.D(0,!listHidden?1:0,null,protocolVersion);}else{handle.M();}
listingReplaced=false;T(this.L(),se(),path,false,status);
if(status[0]==0){if(listingReplaced){handle.v(K());handle.M();}
AddHandle(handle);T(NoStrings);handleId[0]=handle.w();}}
catch(RBi error){status[0]=4;a(error.T());FG(error.U(),error.T());}catch(Exception error){string message="Could not get directory listing: "+RBi.U(error);status[0]=4;a(message);FG(-1,message);}}
/// <summary>
/// Runs under the lock so reads cannot race with close. A missing handle, or one for which
/// handle.e() is false, gives 9; when no next entry is available the status is 1 (end of listing).
/// Each entry's attributes are refreshed through Ai on its full virtual path.
/// </summary>
public void rx(string handleId,string[]name,ReV attributes,int[]status)
{lock((((RHH)this).r)){Rex handle=this.eT(handleId);
if(handle==null||!handle.e()){status[0]=9;return;}
if(handle.I(name,attributes,resolveLinks)){
string path=ReN.B(handle.c(),name[0],true);this.Ai(path,false,0,attributes,status);AdjustPermissions(attributes);
}else{status[0]=1;}}}
/// <summary>
/// existed records whether the file was there before the open, so the finally block can delete a
/// file that a failed open created.
/// </summary>
public void tl(string path,int access,int flags,ReV attributes,string[]handleId,int[]status)
{Rex handle=null;bool existed=true;try{path=ey(path);a(this.L(),se(),path,access,flags,attributes,handleId,true,status);if(status[0]!=0){return;}
handle=new Rex(path,false);if(o()){string physicalPath=eJ(path);handle.h(physicalPath);existed=new RBz(physicalPath).w();
status[0]=handle.D(access,flags,attributes,protocolVersion);if(status[0]==0){
// A handle id set by the before-hook is kept; otherwise a fresh one is generated. After the
// after-hook, an empty id falls back to AddHandle's generated one.
if(RHz.Lx(handleId[0]))handleId[0]=NextHandleId();handle.o(handleId[0]);}}else{handle.M();}
a(this.L(),se(),path,access,flags,attributes,handleId,false,status);if(status[0]==0){if(!RHz.Lx(handleId[0])){AddHandle(handle,handleId[0]);}
else{AddHandle(handle);handleId[0]=handle.w();}}}
catch(RBi error){status[0]=4;a(error.T());FG(error.U(),error.T());}catch(Exception error){string message="Could not open file: "+RBi.U(error);a(message);status[0]=4;FG(-1,message);}finally{if(status[0]!=0){
// On any non-zero status the handle is closed and a newly created file is removed. Errors during
// this cleanup are ignored so the original status is kept.
if(handle!=null){try{handle.o();RBz file=new RBz(handle.J());if(!existed&&file.w()){file.q();}}catch(System.Exception){}}}}}
/// <summary>
/// Attributes deferred by ru are applied before the handle leaves the table, and the after-hook
/// still runs even when applying them fails.
/// </summary>
public void Vm(string handleId,int[]status)
{lock((((RHH)this).r)){Rex handle=this.eT(handleId);
if(handle==null){status[0]=9;return;}handle.o();ReV attributes=handle.g();
if(attributes!=null){this.ApplyAttributes(attributes,status,handle.c());}RemoveHandle(handle);
q(this.L(),se(),handle.c(),handle.w(),status);}}
/// <summary>
/// transferData is reset first so the reference check after the hook can tell whether the hook
/// supplied its own data. A read of 0 bytes is reported as status 1 (end of file).
/// </summary>
public int Ab(string handleId,long offset,int length,byte[]buffer,int[] status)
{lock((((RHH)this).r)){transferData=RHH.kzw;Rex handle=this.eT(handleId);
if(handle==null||handle.e()){status[0]=9;return 0;}int read=0;
if(!handle.v()){if(!handle.s()){status[0]=9;return 0;}
try{read=handle.q(buffer,offset);if(read==0){status[0]=1;}else{transferData=read==buffer.Length?buffer:RHz.D(buffer,0,read);}}
catch(System.IO.IOException error){string message="Can't read from file \""+handle.c()+"\": "+RBi.U(error);FG(RHH.X,message);status[0]=4;a(message);}}
// If the hook replaced transferData, its bytes are copied into the reply buffer and the read count
// is taken from their length.
byte[]before=transferData;g(this.L(),se(),handleId,offset,length,status);if(before!=transferData){read=transferData.Length;RBH.Y(transferData,0,buffer,0,read);}return read;}}
/// <summary>
/// The incoming bytes are exposed through transferData so the before- and after-hooks can see what
/// is being written.
/// </summary>
public void ri(string handleId,byte[]data,long offset,int[]status)
{lock((((RHH)this).r)){transferData=data;Rex handle=this.eT(handleId);
if(handle==null||handle.e()){status[0]=9;return;}
if(!handle.v()){if(!handle.h()){status[0]=9;return;}
v(this.L(),se(),handleId,offset,true,status);if(status[0]!=0){return;}
try{handle.D(data,offset);}catch(System.IO.IOException error){string message="Can't write to file \""+handle.c()+"\": "+RBi.U(error);FG(304,message);status[0]=4;a(message);}}
v(this.L(),se(),handleId,offset,false,status);}}
/// <summary>
/// Both paths are mapped before the hooks see them. A rename that RBz.n reports as failed gives
/// status 4 with a message naming both virtual paths.
/// </summary>
public void rb(string oldPath,string newPath,int flags,int[]status)
{oldPath=ey(oldPath);newPath=ey(newPath);this.D(this.L(),se(),oldPath,newPath,flags,true,status);if(status[0]!=0){return;}if(o()){
try{string oldPhysical=eJ(oldPath);string newPhysical=eJ(newPath);
RBz file=new RBz(oldPhysical);if(!file.n(new RBz(newPhysical))){status[0]=4;a("Cannot rename file \""+oldPath+"\" to \""+newPath+"\".");}}
catch(RBi error){status[0]=2;this.GP(error);}}
this.D(this.L(),se(),oldPath,newPath,flags,false,status);}
/// <summary>
/// If the delete fails and closeHandlesOnDelete is set, one open handle on the physical path is
/// closed and the delete is tried again; a success then resets the status to 0.
/// </summary>
public void VG(string path,int[]status)
{path=ey(path);v(this.L(),se(),path,true,status);if(status[0]!=0){return;}
if(o()){
try{string physicalPath=eJ(path);RBz file=new RBz(physicalPath);
if(!file.q()){if(closeHandlesOnDelete&&en(physicalPath)&&file.q()){status[0]=0;}else{status[0]=4;}}}
catch(RBi error){status[0]=4;a(error.T());this.GP(error);}}
v(this.L(),se(),path,false,status);}
/// <summary>
/// The methods from here to the end forward to the owner's Ref handler. With no handler the status
/// stays as it was, so operations go ahead on the file system alone.
/// </summary>
protected internal void I(string sessionId,string user,string path,int control,string[]resolved,int[]status)
{if(this.handler!=null){this.handler.c(sessionId,user,path,control,resolved,status);}}
protected internal void w(string sessionId,string user,string path,int flags,ReV attributes,int[]status)
{if(this.handler!=null){this.handler.M(sessionId,user,path,flags,attributes,status);}}
protected internal void c(string sessionId,string user,string path,ReV attributes,bool before,int[] status)
{if(this.handler!=null){this.handler.o(sessionId,user,path,attributes,before,status);}}
protected internal void J(string sessionId,string user,string path,ReV attributes,bool before,int[]status)
{if(this.handler!=null){this.handler.X(sessionId,user,path,attributes,before,status);}}
protected internal void R(string sessionId,string user,string path,bool before,int[]status)
{if(this.handler!=null){this.handler.c(sessionId,user,path,before,status);}}
protected internal void T(string sessionId,string user,string path,bool before,int[]status)
{if(this.handler!=null){this.handler.q(sessionId,user,path,before,status);}}
protected internal void a(string sessionId,string user,string path,int access,int flags,ReV attributes,string[]handleId,bool before,int[]status)
{if(this.handler!=null){this.handler.x(sessionId,user,path,access,flags,attributes,handleId,before,status);}}
protected internal void q(string sessionId,string user,string path,string handleId,int[]status)
{if(this.handler!=null){this.handler.B(sessionId,user,path,handleId,status);}}
protected internal void g(string sessionId,string user,string handleId,long offset,int length,int[]status)
{if(this.handler!=null){this.handler.I(sessionId,user,handleId,offset,length,status);}}
protected internal void v(string sessionId,string user,string handleId,long offset,bool before,int[]status)
{if(this.handler!=null){this.handler.B(sessionId,user,handleId,offset,before,status);}}
protected internal void D(string sessionId,string user,string oldPath,string newPath,int flags,bool before,int[]status)
{if(this.handler!=null){this.handler.a(sessionId,user,oldPath,newPath,flags,before,status);}}
protected internal void v(string sessionId,string user,string path,bool before,int[]status)
{if(this.handler!=null){this.handler.e(sessionId,user,path,before,status);}}}}
