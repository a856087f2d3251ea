namespace talvoria{using System;using System.Collections;using System.IO;using System.Threading;using System.Net;using System.Net.Sockets;
// A FtpDataItem that holds all necessary data members and methods that is running on the FTP server side.
internal sealed class imY:ixx{
#region Constant
public const int U=0X0;//NONE
public const int m=0X1;//CONNECTING
public const int csr=0X2;//WAITINGTOSEND
public const int l=0X3;//WAITINGTORECEIVE
public const int E=0X4;//SENDING_DATA
public const int b=0X5;//SENDING
public const int k=0X6;//RECEIVING_DATA
public const int j=0X7;//RECEIVING
public const int css=0X8;//WAITINGTODISCONNECT
#endregion Constant
#region Internal Variable
imQ connection;//the FTP connection that the DI belongs to
byte[] sendData=null;
RCD sendStream=null;//the stream to read data for sending
RCD receiveStream=null;//the stream to write received data for receiving
bool modeZ=false;	//ModeZ
RDN compressor=null; //For ModeZ
Thread worker=null;//the thread that makes the DI work.
int state=U;//the data item process stage
bool establishConnection=true; //Whether establish connection in the thread
long position=0;//the number of bytes transferred so far
long startPosition=0;  //the position to start counting from
int errorCode=0; //the error code
string errorMessage="";//the error message
int modeZLevel=0X7;//For ModeZ default level,compression level
#endregion Internal Variable
#region Constructor
//Constructor
public imY(imQ owner, object context):base(context){
connection=owner;
Jq(false);
hs(RHH.kzw);
hp(0X10000);
a(100,1);
ded.GF(true);
}
#endregion Constructor
#region Public Property
//ModeZ
public bool p() {
return modeZ;
}
//ModeZ
public void B(bool enabled){
modeZ=enabled;
if(enabled){
compressor=new RDN();
// The cast truncates. The default level 7 gives 7/9.0*6 = 4.67, so 4; level 9 gives 6 and level 0
// gives 0.
compressor.h((int)(modeZLevel/9.0*6));//scale the level to the compressor's range
Jq(false);
hs(RHH.kzw);
}else{
if(compressor!=null){
compressor.c();
compressor=null;
}
}
}
//For ModeZ compress Level
public int R() {
return modeZLevel;
}
//For ModeZ compress Level
public void L(int level){
modeZLevel=level;
if(compressor!=null){
compressor.h((int)(modeZLevel/9.0*6));//scale the level to the compressor's range
}
}
//For Push data or file - the start position
public long T() {
return startPosition;
}
//For Push data or file - the start position
public void Y(long value){
startPosition = value;
}
#endregion Public Property
#region Public Method
public void v( bool connect) {
establishConnection = connect;
//make sure DI in the initializing stage
state=m;
//create thread
try{
worker=new Thread(new ThreadStart(this.Run));
// This is a foreground thread, so the process stays alive until the transfer ends.
worker.IsBackground=false;
if(establishConnection){
dA(false);
//set connection mode
kj(true);
}else{
dA(false);
L(true, false);
}
worker.Start();
}catch(RBi exc){
worker=null;
throw exc;
}
}
public override void PF(byte[] data) {
sendData=data;
// A send requested before the data connection is up is parked in SENDING_DATA, and mj moves it to
// SENDING once connected. Only an item already waiting to receive goes straight to SENDING.
state=(state==l)?b:E;
}
//Begin receiving data
public void q() {
// The same rule as PF applies. Only a connected item in WAITINGTORECEIVE starts receiving now;
// otherwise mj starts it after the connection succeeds.
state=(state==l)?j:k;
//Start receiving
if(state==j){
BeginReceiving();
}
}
//Close the data item
public void v() {
// This runs once. The connection is nulled first, so a second call does nothing and every later
// report or event from this item is dropped.
if(connection!=null){
Debug("Destroying the DI immediately. Closing input and output stream.");
if(base.p()){
kj(false);
Debug("Destroying the DI immediately. Stop listening for DI.");
}
connection=null;
// WAITINGTODISCONNECT is the state that ends the Run loop.
state=css;
kH(false);
if(sendStream!=null){
try{
sendStream.tG();
}catch(Exception){
}finally{
sendStream = null;
}
}
if(receiveStream!=null){
try{
receiveStream.tG();
}catch(Exception){
}finally{
receiveStream = null;
}
}
}
}//DestroyDataItem() end
//Check whether it is idle
public bool e() {
return (state==U);
}
//Check whether DI waitting to send or receive
public bool n() {
return (state==l || state==csr);
}
//Check whether DI is sending
public bool M() {
return (state==b);
}
//Check whether DI is receive
public bool Y() {
return (state==j);
}
//Return the error code
public int f(){
return errorCode;
}
//Return the error message
public string a() {
return errorMessage;
}
//the FileStream to read data for sending
public void K(RCD stream){
sendStream=stream;
}
//the FileStream to write data for receiving
public void h(RCD stream){
receiveStream=stream;
}
#endregion Public Method
#region Event From iGH
public override void Pt(RBi error) {
base.Pt(error);
if(error==null){
lock(((RHH)this).r){
RBR.s(((RHH)this).r);
RBR.f(((RHH)this).r,1);
}
}
}
//Reports an error occur
public override void kZ(Exception error) {
if(error!=null && connection!=null){
connection.kZ(error);
}
}
#endregion Event From iGH
#region Event From ixx
protected internal override bool WC() {
return !Ay();
}
protected internal override bool Pl(Socket socket) {
Debug("Begin registerSocket");
string remoteAddress = RBR.sG(socket);
//Only the client of the control connection may connect to the data port.
if(!remoteAddress.Equals(connection.Bn())){
return false;
}
//When use IPV6 and IPV4, different type of socket will have different remote address
if(!remoteAddress.Equals(connection.Bu()) && connection.SS()){
ku(connection.Bu());
}else{
ku(remoteAddress);
}
hK(RBR.ss(socket));
//set blocking to false
base.v(false);
hh(socket);
L(true,false);
Debug("End registerSocket");
return true;
}
protected internal override void PW(object context) {
state=csr;
}
//Handle event of connection
public override void mj(int code, string message) {
if(code==0){
if(state==k){
//a receive request was made before the connection
state=j;
}else if(state==E){
//a send request was made before the connection
state=b;
}else{
state=l;
}
Verbose("DI connected.");
if(state==j){
BeginReceiving();
}
lock(((RHH)this).r){
RBR.s(((RHH)this).r);
}
}else{
Verbose("DI failed to connect. " + message);
// A failed connect goes straight to WAITINGTODISCONNECT, which ends the Run loop.
state=css;//hy_WAITING_TODISCONNECT
}
}
//Handle event of disconnion
public override void mZ(int code, string message) {
// The compressor is released on every disconnect, not only after a receive.
if(compressor!=null){
compressor.c();
compressor=null;
}
if(state==j){
try{
//Close the file stream for write,if it is open
if(receiveStream!=null){
receiveStream.tG();
}
}catch(IOException){
FG(RHH.X,"Filed to close receiving file stream.");
}
receiveStream=null;
// Completion must be reported before v(), which nulls the connection and would silence the report.
D(0,errorCode,errorMessage);
}
state=css;//hy_WAITING_TODISCONNECT
Verbose("DI disconnected.");
v();
lock(((RHH)this).r){
RBR.s(((RHH)this).r);
}
}
//Data is coming,write data to the specified file
public override void GW(byte[] data, bool last) {
if(state==j){
//ModeZ
if(compressor!=null){
data=compressor.B(data,0,data.Length);
}
//Get the total length received.
position+=data.Length;
try{
receiveStream.EN(data,0,data.Length);
//Only update progress
q(0,position,data);
}catch(IOException io){
string reason="Can't write to LocalFile: "+RBi.U((Exception)io);
errorCode=206;
errorMessage="Error on receiving data: "+reason;
FG(errorCode,errorMessage);
}finally{
if(errorCode!=0){
//Close the remote file
try{
receiveStream.tG();
}catch(IOException){
FG(RHH.X,"Filed to close receiving file stream.");
}
receiveStream=null;
D(0,errorCode,errorMessage);
// v() leaves the state at WAITINGTODISCONNECT, so later GW calls skip the write to the now null
// stream.
v();
}
}
}
}
//Throw error to FTPManage and FTPServer Completed
public override void FG(int code, string message){
//the connection has been canceled.
if(code==10053){
Info(message);
return;
}
if(connection!=null){
connection.g(this,code,message);
}
}
//Report timeout event
public override void kQ(int timeout){
base.kQ(timeout);
if(connection!=null){
connection.e(this,timeout);
}
}
//Output Tracking Info
public override void t(string text){
if(connection!=null){
connection.n(this,text);
}
}
//Output LogMsg
public override void H(int level,string message,string logType){
if(connection!=null){
connection.a(this,level,message,logType);
}
}
#endregion Event From ixx
#region Event Propagation
public void s(int direction){
if(connection!=null){
connection.pq(direction);
}
}
//report current progress in the processing data (sending or receiving)
public void q(int direction, long bytes, byte[] data){
if(connection!=null){
connection.s(direction,bytes,data);
}
}
//report when the data item completes a request.
public void D(int direction, int code, string message){
if(connection!=null){
connection.X(direction,code,message);
}
}
#endregion Event Propagation
#region Private Method
//fire the event "Info"
private void Info(string message){
this.H(1,message,"Info");
}
//fire the event "Verb"
private void Verbose(string message){
this.H(2,message,"Verb");
}
//fire the event "Debug"
private void Debug(string message){
this.H(3,message,"Debug");
}
//Start receiving data
private void BeginReceiving() {
Verbose("DI starting to receive data.");
if(compressor!=null){
Debug("DI ModeZ enabled for receiving file. ModeZLevel = "+this.R().ToString());
}
this.s(0);
dA(true);
}
//Work in the thread,on socket and local file  level
private void Run() {
//for data transport and get error-handling
lock(((RHH)this).r){
Debug("DI starting connection...");
// To resume, progress counts from the pushed start position. A value of zero or less starts at 0.
if(startPosition>0){
position = startPosition;
}
//Quit the loop once the DI waits to disconnect
do{
switch(state){
case b:
//Sending memory data
if(sendData!=null){
try{
Verbose("DI starting to send data. data is "+sendData.Length.ToString()+" bytes");
Debug("DI send data:\r\n"+RHz.HN(sendData));
if(compressor!=null){
Debug("DI ModeZ enabled for sending data. ModeZLevel = "+this.R().ToString());
byte[] packed=compressor.f(sendData,0,sendData.Length);
I(packed,0,packed.Length,3);
}else{
I(sendData,0,sendData.Length,3);
}
Debug("DI finished sending data.");
// The finally block runs first, and its v() moves the state to WAITINGTODISCONNECT, so the loop
// condition then ends the thread.
continue;
}catch(Exception ex){
errorCode=204;
errorMessage = "Error on sending data: "+RBi.U(ex);
FG(errorCode,errorMessage);
continue;
}finally{
sendData=null;
//close connection
v();
}
}
//Sending file
if(sendStream!=null){
errorCode=0;
errorMessage="";
try{
// An FB() of 0 means the 64 KiB default (65536 bytes).
byte[] buffer=new byte[(FB()==0)?0X10000:FB()];
int read=0;
this.s(1);
Verbose("DI starting to send file.");
if(compressor!=null){
Debug("DI ModeZ enabled for sending file. ModeZLevel = "+this.R().ToString());
}
while(sendStream!=null){
if((read=sendStream.EF(buffer,0,buffer.Length))>0){
// Once Ay() turns false, the loop stops. The finally block still closes the stream and reports
// completion.
if(Ay()){
//ModeZ
if(compressor!=null){
byte[] compressed=compressor.f(buffer,0,read);
I(compressed,0,compressed.Length,3);
}else{
I(buffer,0,read,3);
}
//Get the total length sended.
position+=read;
//Fire PI Progress event
q(1,position,RHH.kzw);
}else{
break;
}
}else{//no data
break;
}
}
}catch(RBi exc){
// An error code that is already set is kept in place of the exception's.
if(errorCode==0){
errorCode=exc.U();
errorMessage=exc.T();
}
}catch(IOException io){
errorCode=303;
errorMessage = "Could not read LocalFile: "+RBi.U((Exception)io);
}catch(Exception exe){
errorCode=204;
errorMessage="Could not read LocalFile: "+RBi.U(exe);
}finally{
//Show error
if(errorCode!=0){
FG(errorCode,errorMessage);
}
Verbose("DI finished sending file." + ((errorCode==0)? "" : ("Error: "+errorMessage)));
//Close file read stream anyway
try{
if(sendStream!=null){
sendStream.tG();
}
}catch(IOException){
FG(RHH.X,"Failed to close sending file stream.");
}
sendStream=null;
// Report completion before v(), which nulls the connection.
D(1,errorCode,errorMessage);
//close connection
v();
}
continue;
}
((iGH)this).p();
break;
case j:
// The thread stays here until mZ or a write error in GW moves the state away from RECEIVING.
while(state==j){
((iGH)this).p();
}
break;
case css://End thread
break;
default:
((iGH)this).p();
break;
}
}while((state!=css) && (connection!=null && connection.Ay()));//not DestroyDataItem yet
//Report exception in thread if DestryData is called
if(state!=css){
errorCode=211;
errorMessage="PI disconnected";
}
Verbose("DI exit.");
//end of thread
v();
worker=null;
// The state returns to NONE so e() reports the item idle. The start position must be set again
// before the next push.
state=U;
//reset for feature push
startPosition=0;
}
}//thread end
#endregion Private Method
}}
