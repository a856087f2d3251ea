namespace talvoria{using System;using System.Collections;using System.Net;using System.Net.Sockets;
// The FtpServer component is used for developing FTP servers that listen for connections on a TCP/IP port.
internal sealed class imB:iVV{
#region Constant
//Default FTP control port.
public const int ctb=0X15;//21
//Default FTP data port.
public const int u=0X14;
//Default implicit SSL port.
public const int N=0X3DE;
//The user already exists
public const int ctc=0XC8;//200
//The user does not exist
public const int t=0XC9;//201
//The connection does not exist or a value is invalid
public const int F=0XCA;//202
public const int Q=0XCB;//203
public const int l=0XCC;//204
public const int ctd=0XCD;//205
//FTP Error while writing a local file
public const int cte=0XCE;//206
public const int S=0XCF;//207
public const int P=0XD0;//208
public const int ctf=0XD1;//209
public const int A=0XD2;//210
//The client disconnected
public const int ctg=0XD3;//211
#endregion Constant
#region Internal Variable
//timeout in seconds for client idle time
int idleTimeout=0;
//the instance of FTPServer Adapter
iwQ adapter=null;
//carriage return line feed
string crlf="\r\n";
//DataItem idle time
string dataItemIdleTime="";
string welcomeMessage="IPWorks! FTPServer 2020";//The welcome message displayed when clients connect to the FTP server.
string localRootDir="";//the default root directory of the users
string remoteRootDir="/";//The root directory on the remote host in which FTP transfers take place. The default is "/".
bool allowOverwrite=true;  //Determines if the component overwrites existing remote files.
bool allowCompression=true;  //Determines if the component stor and retr operations use compression.
bool allowActiveMode=true;
/// <summary>
/// 0X100000 is 1,048,576 bytes, and 0X40000 below is 262,144 bytes.
/// </summary>
int inBufferSize=0X100000;//1Mb the default incoming buffer size of the data items.
int outBufferSize=0X40000;//256 the default outgoing buffer size of the data items.
string portRange="";//Specifies the port dynamic range for passive mode data connections
int connectionTimeout=-1;//The number of minutes the server will remain connected to an FTP client before timing out. (-1 is INFINITE)
RCi users=new RCi();
string passiveAddress="";//used for Passive mode
int filetimeAge=30;
#endregion Internal Variable
#region Constructor
//constructor
public imB(object owner, object context):base(owner,context){
if(owner is iwQ){
adapter=(iwQ)owner;
}
// 0X15 is 21, the default control port ctb.
base.dW(0X15);
//for ietf ftp which use passive mode on IPV6 but data connction passive acceptconnection return IPV4 address
qx=2;
}
#endregion Constructor
#region Public Property
//The welcome message displayed when clients connect to the FTP server.
public string D() {
return welcomeMessage;
}
public string Y() {
return localRootDir;
}
//The root directory on the remote host in which FTP transfers take place. The default is "/".
public string o() {
return remoteRootDir;
}
//Determines if the component overwrites existing remote files.
public bool I() {
return allowOverwrite;
}
//Determines if the component stor and retr operations use compression.
public bool e() {
return allowCompression;
}
//Determines if the server will accept active mode connections from clients. The default value is true.
public bool c() {
return allowActiveMode;
}
//A collection of user accounts that can connect to the server..
public RCi g() {
return users;
}
//Specifies the port dynamic range for passive mode data connections.
public string w() {
return portRange;
}
//The number of minutes the server will remain connected to an FTP client before timing out.
public int v() {
return connectionTimeout;
}
//Specify an IP address to be used in passive mode connections.
public string X() {
return passiveAddress;
}
public int M() {
return this.idleTimeout;
}
public void f(string message) {
welcomeMessage=message;
}
public void g(string directory) {
localRootDir=directory;
}
//Determines if the component overwrites existing remote files.
public void K(bool enabled) {
allowOverwrite=enabled;
}
//Determines if the component stor and retr operations use compression.
public void U(bool enabled) {
allowCompression=enabled;
}
//Determines if the server will accept active mode connections from clients.
public void M(bool enabled) {
allowActiveMode=enabled;
}
//Specifies the port dynamic range for passive mode data connections.
public void I(string range) {
portRange=range;
}
//The number of minutes the server will remain connected to an FTP client before timing out.
public void c(int timeout) {
lock(((RHH)this).r){
connectionTimeout=timeout;
}
}
//Specify an IP address to be used in passive mode connections.
public void J(string address) {
passiveAddress=address;
}
public void o(int timeout) {
idleTimeout=timeout;
}
public string K(){
return dataItemIdleTime;
}
public void Y(string value) {dataItemIdleTime=value;}
public int L(){
return filetimeAge;
}
public void R(int value){
filetimeAge=value;
}
#endregion Public Property
#region Public Method
public override void PA(int  timeout){
if(timeout <= 0){
// Zero is rejected as well as negative values. The error code is 202.
throw new RBi(F, "DefaultTimeout must be a positive value.");
}
base.PA(timeout);
}
//add a user to the server's user list
public void f(string user, string password, string rootDir, string info, int flags) {
//search existed users first
imz account=fg(user);
if(account!=null){
// 0XC8 equals ctc (200) and 0XC9 equals t (201).
throw new RBi(0XC8, "The user \""+user+"\" already exists.");
}
//builds a new account with the indicated attributes
account=new imz(user,password,rootDir,info,flags);
account.v(this);
//and adds it to the component's user list.
users.Add(account);
}
//remove a user account from the server's user list
public void z(string user) {
imz account=fg(user);
if(account==null){
throw new RBi(0XC9, "The user \""+user+"\" does not exist.");
}
users.Remove(account);
//Remove delegate
account.v((imB)null);
}
//send the response to the client
public void c(string connectionId, string command, long size, string text, bool flag, int code, string reply) {
imQ connection=this.GetConnection(connectionId);
if(connection==null){
throw new RBi(F, "The FTP connection \""+connectionId+"\" does not exist.");
}
connection.a(command,size,text,flag,code,reply);
}
public void L(string connectionId, RCD stream) {
imQ connection=this.GetConnection(connectionId);
if(connection==null){
throw new RBi(F, "The FTP connection \""+connectionId+"\" does not exist.");
}
connection.L(stream);
}
public void J(string connectionId, RCD stream) {
imQ connection=this.GetConnection(connectionId);
if(connection==null){
throw new RBi(F, "The FTP connection \""+connectionId+"\" does not exist.");
}
connection.U(stream);
}
//drop an existing connection to a client.
public void fH(string connectionId) {
imQ connection=this.GetConnection(connectionId);
if(connection==null){
throw new RBi(F, "The FTP connection \""+connectionId+"\" does not exist.");
}
//Shut down TCP connection with client
connection.SJ();
}
//set idle time out and timeout all connection
public override void td() {
if(idleTimeout>0){
//variable for temporary storage collection keys
IEnumerator keys=RBR.K((Hashtable)base.L.Clone());
long now=RBH.B();
// idleTimeout is in seconds and is compared in milliseconds, so 30 becomes 30000. A value of 0 or
// less disables the idle check.
long limit=idleTimeout*1000;
RCi idle=new RCi();
while(keys.MoveNext()){
string name=keys.Current.ToString();
imQ connection=this.GetConnection(name);
// A connection counts as idle only when strictly more than the limit has passed since ST().
if((connection!=null) && (now-connection.ST()>limit)){
idle.Add(name);
}
}
for(int index=0;index<idle.T();index++){
string name=(string)idle.s(index);
FireInfo(name, "The FTP connection '"+name+"' has been idle for '"+idleTimeout+"' seconds and will be disconnected.");
//drop current connection
this.fH(name);
}
}
base.td();
}
//Authenticates a client
public bool Y(imQ client, string user, string password) {
// The one-element arrays act as out parameters for the Cl event. accepted starts false, so an
// unknown user is rejected unless the event handler accepts it.
bool[] accepted=new bool[1];
imz account=null;
imz existing=fg(user);
if(existing!=null){
//user with same name found
account=existing.J();
//do the password match?
accepted[0]=existing.X().Equals(password);
}else{
// An unknown name gets a fresh account with the server's local root and flags 0xFFFF.
account=new imz(user,password,localRootDir,"",0XFFFF);
}
// Empty root directories fall back to the server-wide defaults.
if(RHz.Lx(account.c())){
account.Y(localRootDir);
}
if(RHz.Lx(account.I())){
account.L(remoteRootDir);
}
//Delegate this connection to user
account.v(this);
client.I(account);
string[] rootDir=new string[]{account.c()};
string[] userInfo=new string[]{account.o()};
// The handler may replace rootDir[0] and userInfo[0]; empty replacements are ignored below. With
// no adapter, the initial values stand.
this.Cl(client.a(),client.h(),client.K(),user,password,rootDir,userInfo,accepted);
if(accepted[0]){
if(!RHz.Lx(rootDir[0])){
account.Y(rootDir[0]);
}
if(!RHz.Lx(userInfo[0])){
account.o(userInfo[0]);
}
FireInfo(client.a(), "Set the root directory to \""+account.c()+"\".");
FireInfo(client.a(),"User "+account.f()+" logged on from IP address "+client.Bn()+".");
}else{
//Password and user name not match any account in FTP Server's user list
client.I((imz)null);
}
return accepted[0];
}
#endregion Public Method
#region Event From iVV
//when a new connection is made.
protected internal override iVw GA(Socket socket, string name) {
imQ connection=new imQ(this,socket,((RHH)this).r,name);
connection.kO(base.Y());
connection.W=crlf;
connection.T(RBR.sG(socket));
connection.q(RBR.ss(socket));
connection.dt(this.AA());
connection.M(inBufferSize);
connection.Y(this.outBufferSize);
connection.PH(Wx());
connection.JK(Wi());
connection.p(name);
connection.hJ(dcl);
return connection;
}
protected internal override void Ey(string address, int port, bool[] accept) {
this.D(address,port,accept);
}
protected internal override void Er(string connectionId, int code, string message) {
imQ connection=this.GetConnection(connectionId);
this.fx(connection.a());
// The welcome is sent only on a successful connect and only when connection.B() is false.
if(code==0 && !connection.B()){
//send the welcome message
if(welcomeMessage.Contains("\r") || welcomeMessage.Contains("\n")){
string[] lines=RHz.w(welcomeMessage.Replace(RHH.d,"\n").Replace('\r','\n'),"\n",false,true);
string reply="";
for(int index=0;index<lines.Length-1;index++){
reply=reply+"220-"+lines[index]+crlf;
}
reply=reply+"220 "+lines[lines.Length-1];
connection.p(-1,reply);
}else{
// 0XDC is reply code 220.
connection.p(0XDC, welcomeMessage);
}
}
}
protected internal override void EO(string connectionId, int code, string message) {
imQ connection=this.GetConnection(connectionId);
//not every Client has been authenticated
FireInfo(connection.a(), (connection.Sp()==null ? "TCP client disconnected. IP address " : "User " +connection.Sp().f()+ " logged off. IP address ")+connection.Bn()+".");
fd(connection.a());
}
protected internal override string QZ(RHB setting) {
// setting.T() marks a query that returns the current value. Otherwise the value is stored and ""
// is returned.
if(setting.w("DefaultDIInBufferSize")){
if(setting.T()){
return inBufferSize.ToString()??"";
}
inBufferSize=setting.D();
}else if(setting.w("DefaultDIOutBufferSize")){
if(setting.T()){
return outBufferSize.ToString()??"";
}
outBufferSize=setting.D();
}else if(setting.w("DefaultRemoteRootDir")){
if(setting.T()){
return o();
}
remoteRootDir=setting.w();
}else if(setting.w("RemoteRootDir")){
//the setting names the connection
string connectionId=setting.R();
imQ connection=this.GetConnection(connectionId);
if(connection!=null && connection.Sp()!=null){
if(setting.T()){
return connection.Sp().I();
}
connection.Sp().L(setting.w());
}
}
else if(setting.w("AllowActiveMode")){
if(setting.T()){
if(!c()){
return "False";
}
return "True";
}
M(setting.U());
}else if(setting.w("AllowOverwrite")){
if(setting.T()){
if(!I()){
return "False";
}
return "True";
}
K(setting.U());
}else if(setting.w("AllowCompression")){
if(setting.T()){
if(!this.e()){
return "False";
}
return "True";
}
U(setting.U());
}else if(setting.w("WelcomeMessage")){
if(setting.T()){
return this.D();
}
this.f(setting.w());
}else if(setting.w("ConnectionBacklog")){
if(setting.T()){
return base.c().ToString()??"";
}
Y(setting.D());
}else if(setting.w("DefaultConnectionTimeout")){
if(setting.T()){
return Wx().ToString()??"";
}
this.PH(setting.D());
}else if(setting.w("IncludeFiletimeAge")){
if(setting.T()){
return this.L().ToString()??"";
}
this.R(setting.D());
}else if(setting.w("DIPortRange") || setting.w("PassiveModePortRange")){
if(setting.T()){
return this.w();
}
I(setting.w());
}else if(setting.w("PassiveModeAddress")){
if(setting.T()){
return X();
}
J(setting.w());
}else {
// Names not handled here go to the base class.
return base.QZ(setting);
}
return "";
}
#endregion Event From iVV
#region Private Method
//Return the FTPOpr object with name that is same as the given
private imQ GetConnection(string connectionId) {
return (imQ)base.o(connectionId);
}
//Return the connection of the given user or null
public imQ fP(imz user) {
IEnumerator keys=RBR.K((Hashtable)base.L.Clone());
while(keys.MoveNext()){
object key=keys.Current;
imQ connection=this.GetConnection((string)key);
// A connection matches only when both the user name and the password are equal.
if(connection!=null && connection.Sp()!=null && connection.Sp().f().Equals(user.f()) && connection.Sp().X().Equals(user.X())){
return connection;
}
}
return null;
}
//Return the model user with given name or null
public imz fg(string user) {
for(int index=0;index<users.T();index++){
imz account=(imz)users.s(index);
// The name match is case-sensitive, and the first account in list order wins.
if(account.f().Equals(user)){
return account;
}
}
return null;
}
private void FireInfo(string connectionId, string message) {
// Info events fire only when ty() is at least 1.
if(ty()>=1){
M(connectionId,1,message,"Info");//Info event object
}
}
#endregion Private Method
#region Event Propagation
//send a response to the client
protected internal override void EE(string connectionId, int code, string text) {
// With no adapter, events are dropped and the out arrays keep their initial values.
if(adapter!=null){
adapter.Fr(connectionId,code,text);
}
}
public void M(string connectionId, int level, string message, string logType) {
if(adapter!=null){
adapter.tl(connectionId,level,message,logType);
}
}
public void X(string connectionId, int code, string description) {
if(adapter!=null){
adapter.FO(connectionId,code,description);
}
}
public void D(string connectionId, string name, string value, string[] result) {
if(adapter!=null){
adapter.FZ(connectionId,name,value,result);
}
}
public void B(string connectionId, string user, string path, bool flag, int[] codes, string[] texts) {
if(adapter!=null){
adapter.G(connectionId,user,path,flag,codes,texts);
}
}
public void B(string connectionId, string path, bool flag, int[] codes, string[] texts) {
if(adapter!=null){
adapter.CQ(connectionId,path,flag,codes,texts);
}
}
public void Z(string connectionId, string user, string path, bool flag, string[] paths, string[] values, int[] codes, string[] texts) {
if(adapter!=null){
adapter.y(connectionId,user,path,flag,paths,values,codes,texts);
}
}
public void o(string connectionId, string path, bool flag, int[] codes, string[] texts) {
if(adapter!=null){
adapter.Ck(connectionId,path,flag,codes,texts);
}
}
public void I(string connectionId, string path, bool flag, int[] codes, string[] texts) {
if(adapter!=null){
adapter.Cd(connectionId,path,flag,codes,texts);
}
}
public void f(string connectionId, string path, long size, bool flag, string[] paths, int[] codes, string[] texts) {
if(adapter!=null){
adapter.k(connectionId,path,size,flag,paths,codes,texts);
}
}
public void J(string connectionId, string path, bool flag, string[] paths, int[] codes, string[] texts) {
if(adapter!=null){
adapter.u(connectionId,path,flag,paths,codes,texts);
}
}
public void h(string connectionId, string path, bool flag, string[] paths, int[] codes, string[] texts) {
if(adapter!=null){
adapter.V(connectionId,path,flag,paths,codes,texts);
}
}
public void T(string connectionId, string user, string path, bool flag, int[] codes, string[] texts) {
if(adapter!=null){
adapter.x(connectionId,user,path,flag,codes,texts);
}
}
public void X(string connectionId, string path, long size, bool flag1, bool flag2, bool flag3, string[] paths, int[] codes, string[] texts) {
if(adapter!=null){
adapter.C(connectionId,path,size,flag1,flag2,flag3,paths,codes,texts);
}
}
public void Cl(string connectionId, string remoteHost, int remotePort, string user, string password, string[] rootDir, string[] userInfo, bool[] accepted) {
if(adapter!=null){
adapter.r(connectionId,remoteHost,remotePort,user,password,rootDir,userInfo,accepted);
}
}
public void fx(string connectionId) {
if(adapter!=null){
adapter.FS(connectionId);
}
}
public void fd(string connectionId) {
if(adapter!=null){
adapter.Fm(connectionId);
}
}
public void D(string address, int port, bool[] accept) {
if(adapter!=null){
adapter.Fy(address,port,accept);
}
}
public void s(string connectionId, string path, int direction) {
//DataItem begin connection
if(adapter!=null){
adapter.FE(connectionId,path,direction);
}
}
public void c(string connectionId, string path, int direction, long bytes, byte[] data) {
if(adapter!=null){
adapter.CS(connectionId,path,direction,bytes,data);
}
}
public void X(string connectionId, string path, int direction, int code, string description) {
if(adapter!=null){
adapter.CP(connectionId,path,direction,code,description);
}
}
#endregion Event Propagation
}}
