/*
 * Buffers written bytes and encrypts them through an ICryptoTransform into another ByteStream2. A
 * full buffer is passed to TransformBlock only when more data arrives, so the last chunk is always
 * left for TransformFinalBlock. hA runs that final transform and then calls hA on the output, and
 * ou does the same before calling ou on the output. Transform errors surface as PgpException 2801.
 */
using System.Security.Cryptography;
namespace Ixvazo{
internal sealed class EncryptingStream2:ByteStream2{
public EncryptingStream2(ByteStream2 output,ICryptoTransform transform){
this.output=output;
this.transform=transform;
// Sized as 10000 input blocks, so TransformBlock always receives whole blocks; the result array in
// FlushBlock is sized to match in output blocks.
buffer=new byte[CryptoUtilities.GetInputBlockSize(transform)*10000];
}
private ByteStream2 output;
private ICryptoTransform transform;
private byte[] buffer;
private int count;
public override void hA(){
this.FlushBlock(true);
output.hA();
}
public override void kG(int value){
if(count >= buffer.Length){
this.FlushBlock(false);
}
buffer[count++]=(byte)value;
}
public override void kG(byte[] data){
bJ(data,0,data.Length);
}
public override void bJ(byte[] data,int offset,int length){
int written=0;
while(written < length){
if(count >= buffer.Length){
this.FlushBlock(false);
}
// Copies as much as fits, so a large array is split across several buffer fills.
int chunk=System.Math.Min(length - written,buffer.Length - count);
SystemUtils.CopyElements(data,offset+written,buffer,count,chunk);
written+=chunk;
count+=chunk;
}
}
public void FlushBlock(bool isFinal){
if(count == 0){
return;
}
try{
if(count == buffer.Length && !isFinal){
byte[] result=new byte[CryptoUtilities.GetOutputBlockSize(transform)*10000];
int produced=transform.TransformBlock(buffer,0,count,result,0);
output.bJ(result,0,produced);
}else{
output.kG(transform.TransformFinalBlock(buffer,0,count));
}
}catch(System.Exception ex){
throw new PgpException(2801,"Error Encrypting data: " + PgpException.GetMessage(ex));
}
count=0;
}
public override void ou(){
this.hA();
output.ou();
}
}
}
