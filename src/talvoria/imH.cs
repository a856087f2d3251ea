namespace talvoria{using System;using System.IO;
// Use this class to receive the file sent by the client.
internal sealed class imH:RCD{
#region Internal Variable
//the FTP connection that uses the stream
imQ connection;
//the storage that holds the received data
RCQ data;
#endregion Internal Variable
#region Constructor
public imH(imQ owner, bool append) {
connection=owner;
data=new RCQ();
if (append){
//Start with the data already held by the connection
byte[] existing=owner.Sy();
if(existing!=null && existing.Length!=0){
data.EN(existing,0,existing.Length);
}
}
}
#endregion Constructor
#region Public Method
//Write the specified byte to this file output stream.
public override void PC(int value) {
// Only the low 8 bits are kept, so 0x1FF writes 0xFF.
EN(new byte[]{(byte)(value&0XFF)},0,1);
}
//Write the specified byte array and Length to this file output stream.
public override void EN(byte[] buffer, int offset, int count) {
if(data==null){
throw new IOException("The stream is closed.");
}
data.EN(buffer,offset,count);
}
//Closes this file output stream and releases any system resources.
public override void tG() {
if(data!=null){
//must to flush data
data.AV();
connection.f(data.X());
data.tG();
data=null;
}
}
//Returns the length of the file
public long X() {
if(data==null){
throw new IOException("The file is closed.");
}
return data.c();
}
//Sets the length of the file.
public void I(long length) {
if(data==null){
throw new IOException("The file is closed.");
}
// This always throws, even on an open stream.
throw new IOException("It is not supported for the stream.");
}
//Returns the current position of the file.
public long I() {
if(data==null){
throw new IOException("The file is closed.");
}
// Writes only append, so the position always equals the length.
return data.c();
}
//Checks if the file is closed or not.
public bool M() {
return (data==null);
}
#endregion Public Method
}}
