/*
 * Computes SHA-1, the SHA-2 family (224 and 256 on 32-bit words; 384, 512, 512/224 and 512/256 on
 * 64-bit words), Keccak or SHA-3 fixed-length digests, and SHAKE output as HashAlgorithm
 * subclasses. Each one gathers input in HashCore until a full block is present, then compresses or
 * absorbs that block into a state array. HashFinal pads the tail and writes the state out into
 * HashValue. Fixed-size variants differ only in initial state, output size or rate, which they set
 * in constructors and Initialize overrides. Clone copies buffered state into a fresh instance.
 * SHA-1 refuses both hashing and finishing unless SecurityProvider.WeakAlgorithmsAllowed is set.
 */
using System;
namespace Ixvazo{internal sealed class Sha1Hasher:System.Security.Cryptography.HashAlgorithm{const int DigestLength=20;int bufferCount;uint bitCountHigh;uint bitCountLow;bool finalized=false;
/// <summary>
/// Only the first five state words are read or written by the hashing code. The 80-word schedule is
/// rebuilt from the buffer for every block.
/// </summary>
uint[]state=new uint[DigestLength];byte[]buffer=new byte[64];uint[]schedule=new uint[80];public Sha1Hasher(){this.HashSizeValue=160;this.Initialize();}
/// <summary>
/// Builds a fresh instance and copies every field into it, so the copy can go on hashing from the
/// same point without affecting this one.
/// </summary>
public object Clone(){Sha1Hasher copy;int i;copy=new Sha1Hasher();
for(i=0;i<DigestLength;i++)copy.state[i]=this.state[i];copy.bufferCount=this.bufferCount;
for(i=0;i<this.buffer.Length;i++)copy.buffer[i]=this.buffer[i];copy.bitCountHigh=this.bitCountHigh;copy.bitCountLow=this.bitCountLow;
copy.finalized=this.finalized;for(i=0;i<this.schedule.Length;i++)copy.schedule[i]=this.schedule[i];return copy;}
/// <summary>
/// Clears the bit count and buffer fill and loads the five standard SHA-1 initial hash values. The
/// buffer bytes are not cleared because later writes overwrite them.
/// </summary>
public override void Initialize(){this.bitCountLow=this.bitCountHigh=0U;this.bufferCount=0;this.state[0]=0x67452301;this.state[1]=0xEFCDAB89;this.state[2]=0x98BADCFE;this.state[3]=0x10325476;
// The weak-algorithm gate is checked here as well as in HashCore, so even an empty message cannot
// produce a digest while SHA-1 is disallowed.
this.state[4]=0xC3D2E1F0;this.finalized=false;}protected override byte[]HashFinal(){int i;if(!SecurityProvider.WeakAlgorithmsAllowed)throw new PgpException(702,"SHA1 is deprecated.");
// After padding, the buffer and length are wiped and finalized is set. A second call then skips
// padding and re-emits the same state.
if(!this.finalized){this.PadMessage();
for(i=0;i<64;++i)this.buffer[i]=0;this.bitCountLow=0U;this.bitCountHigh=0U;this.finalized=true;}
// Writes the words out big-endian. i>>2 picks the word and 8*(3-(i&3)) picks the byte, so byte 5
// is state[1]>>16.
this.HashValue=new byte[DigestLength];for(i=0;i<DigestLength;++i)this.HashValue[i]=(byte)(this.state[i>>2]>>8*(3-(i&0x3)));return this.HashValue;}
/// <summary>
/// The null check runs after the weak-algorithm gate, so a disallowed SHA-1 reports the policy
/// error first.
/// </summary>
protected override void HashCore(byte[]array,int offset,int count){int chunk;if(!SecurityProvider.WeakAlgorithmsAllowed)throw new PgpException(702,"SHA1 is deprecated.");if(array==null)throw new ArgumentNullException ("data");
// Each chunk is the smaller of the remaining input and the free room in the block. If the low bit
// count wraps, the carry goes into the high half; for example 0xFFFFFFF8 plus 16 gives 8 and bumps
// high. Input stops being consumed once the high half wraps as well.
while(count>0){chunk=Math.Min(count,64-this.bufferCount);DictionaryHelper.Copy(array,offset,this.buffer,this.bufferCount,chunk);offset+=chunk;count-=chunk;this.bufferCount+=chunk;uint low=this.bitCountLow+(uint)(chunk*8);if(low<this.bitCountLow){this.bitCountHigh++;if(this.bitCountHigh==0U)break;}
// A full buffer is compressed at once, so bufferCount stays below 64 between calls.
this.bitCountLow=low;if(this.bufferCount==64)ProcessBlock();}}
/// <summary>
/// Loads the 64-byte block as sixteen big-endian 32-bit words.
/// </summary>
private void ProcessBlock(){int i;uint temp;for(i=0;i<16;++i){this.schedule[i]=(uint)(((this.buffer[i*4]<<24)&0xFF000000)|
((this.buffer[i*4+1]<<16)&0x00FF0000)|((this.buffer[i*4+2]<<8)&0x0000FF00)|(this.buffer[i*4+3]&0x000000FF));}
// Expands to 80 words, each being the XOR of four earlier words rotated left by one.
for(i=16;i<80;++i){temp=this.schedule[i-3]^this.schedule[i-8]^this.schedule[i-14]^this.schedule[i-16];this.schedule[i]=(temp<<1)|(temp>>31);}
uint a=this.state[0];uint b=this.state[1];uint c=this.state[2];uint d=this.state[3];uint e=this.state[4];
// The four 20-round stages use choose, parity, majority and parity functions in turn, each with
// its own constant. Every round rotates a left by 5 and b left by 30.
for(i=0;i<20;++i){temp=((a<<5)|(a>>27))+(b&c|~b&d)+e+this.schedule[i]+RoundConstants[0];e=d;d=c;c=(b<<30)|(b>>2);b=a;a=temp;}
for(i=20;i<40;++i){temp=((a<<5)|(a>>27))+(b^c^d)+e+this.schedule[i]+RoundConstants[1];e=d;d=c;c=(b<<30)|(b>>2);b=a;a=temp;}
for(i=40;i<60;++i){temp=((a<<5)|(a>>27))+(b&c|b&d|c&d)+e+this.schedule[i]+RoundConstants[2];e=d;d=c;c=(b<<30)|(b>>2);b=a;a=temp;}
for(i=60;i<80;++i){temp=((a<<5)|(a>>27))+(b^c^d)+e+this.schedule[i]+RoundConstants[3];e=d;d=c;c=(b<<30)|(b>>2);b=a;a=temp;}
// Adds the working variables back into the chaining state. It resets bufferCount so both HashCore
// and PadMessage start the next block at offset 0.
this.state[0]+=a;this.state[1]+=b;this.state[2]+=c;this.state[3]+=d;this.state[4]+=e;this.bufferCount=0;}
/// <summary>
/// Past 55 bytes there is no room for the 0x80 marker plus the 8-byte length. For example, with 60
/// bytes buffered, 0x80 goes at 60, zeros fill 61 to 63, and the block is compressed. Zeros then
/// fill 0 to 55 of a new block.
/// </summary>
private void PadMessage(){if(this.bufferCount>55){this.buffer[this.bufferCount++]=0x80;while(this.bufferCount<64)this.buffer[this.bufferCount++]=0x00;this.ProcessBlock();
while(this.bufferCount<56)this.buffer[this.bufferCount++]=0x00;}else{this.buffer[this.bufferCount++]=0x80;while(this.bufferCount<56)this.buffer[this.bufferCount++]=0x00;}
// The 64-bit message length in bits goes big-endian into bytes 56 to 63, high half first, and that
// final block is compressed.
this.buffer[56]=(byte)(this.bitCountHigh>>24);this.buffer[57]=(byte)(this.bitCountHigh>>16);this.buffer[58]=(byte)(this.bitCountHigh>>8);this.buffer[59]=(byte)this.bitCountHigh;this.buffer[60]=(byte)(this.bitCountLow>>24);
this.buffer[61]=(byte)(this.bitCountLow>>16);this.buffer[62]=(byte)(this.bitCountLow>>8);this.buffer[63]=(byte)this.bitCountLow;this.ProcessBlock();}
/// <summary>
/// One additive constant per 20-round stage, indexed 0 to 3 by the stages above.
/// </summary>
static uint[]RoundConstants={0x5A827999,0x6ED9EBA1,0x8F1BBCDC,0xCA62C1D6};}}
namespace Ixvazo{internal sealed class Sha224Hasher:Sha256Base{public Sha224Hasher(){this.HashSizeValue=224;this.Initialize();}public override object Clone(){Sha224Hasher copy=new Sha224Hasher();this.CopyStateTo(copy);return copy;}
/// <summary>
/// base.Initialize resets the counters first; the eight state words are then replaced with the
/// SHA-224 starting values.
/// </summary>
public override void Initialize(){base.Initialize();HashState[0]=0xC1059ED8;HashState[1]=0x367CD507;HashState[2]=0x3070DD17;HashState[3]=0xF70E5939;HashState[4]=0xFFC00B31;HashState[5]=0x68581511;HashState[6]=0x64F98FA7;HashState[7]=0xBEFA4FA4;}}}
namespace Ixvazo{internal class Sha256Base:System.Security.Cryptography.HashAlgorithm{int bufferCount;const int BlockSize=64;uint bitCountHigh;uint bitCountLow;bool finalized=false;bool overflow=false;protected uint[]HashState=new uint[8];byte[]buffer=new byte[BlockSize];
/// <summary>
/// Copies chaining state, buffered bytes, length and flags, so a subclass Clone only has to
/// construct its own type and call this.
/// </summary>
public Sha256Base(){this.HashSizeValue=256;this.Initialize();}protected void CopyStateTo(Sha256Base target){int i;for(i=0;i<this.HashState.Length;i++)target.HashState[i]=this.HashState[i];
target.bufferCount=this.bufferCount;for(i=0;i<this.buffer.Length;i++)target.buffer[i]=this.buffer[i];target.bitCountHigh=this.bitCountHigh;target.bitCountLow=this.bitCountLow;target.finalized=this.finalized;target.overflow=this.overflow;}
/// <summary>
/// Builds a plain Sha256Base, so subclasses override this to return their own type.
/// </summary>
public virtual object Clone(){Sha256Base copy=new Sha256Base();this.CopyStateTo(copy);return copy;}
/// <summary>
/// Loads the eight SHA-256 initial hash values and clears both the finalized and overflow flags for
/// a new message.
/// </summary>
public override void Initialize(){this.bitCountLow=this.bitCountHigh=0U;this.bufferCount=0;this.HashState[0]=0x6A09E667;this.HashState[1]=0xBB67AE85;this.HashState[2]=0x3C6EF372;this.HashState[3]=0xA54FF53A;this.HashState[4]=0x510E527F;this.HashState[5]=0x9B05688C;this.HashState[6]=0x1f83d9ab;
// As in SHA-1, padding runs once, and later calls re-emit the finished state.
this.HashState[7]=0x5be0cd19;this.finalized=false;this.overflow=false;}protected override byte[]HashFinal(){int i;if(!this.finalized){this.PadMessage();
for(i=0;i<this.buffer.Length;i++)this.buffer[i]=0;this.bitCountLow=this.bitCountHigh=0U;this.finalized=true;}this.HashValue=new byte[this.HashSizeValue/8];
// Output length follows HashSizeValue, which lets SHA-224 cut the eight big-endian words down to
// 28 bytes.
for(i=0;i<this.HashValue.Length;i++)this.HashValue[i]=(byte)(this.HashState[i>>2]>>((3-(i&0x3))*8));return this.HashValue;}
/// <summary>
/// Consumes one byte at a time and stops silently once overflow is set.
/// </summary>
protected override void HashCore(byte[]array,int offset,int count){if(array==null)throw new ArgumentNullException ("data");while(count-->0&&!this.overflow){this.buffer[this.bufferCount++]=array[offset++];
// The high count is bumped only when the low count wraps to exactly zero; that works because it
// always grows by 8 from a multiple of 8. RotateRight expects bits between 1 and 31, which every
// caller here uses.
this.bitCountLow+=8U;if(this.bitCountLow==0U){this.bitCountHigh++;if(this.bitCountHigh==0U)this.overflow=true;}if(this.bufferCount==BlockSize)this.ProcessBlock();}}private uint RotateRight(uint value,int bits){return((value>>bits)|(value<<(32-bits)));}
/// <summary>
/// BlockSize also serves as the schedule length and the round count, because SHA-256 has 64 of
/// each.
/// </summary>
private void ProcessBlock(){uint[]schedule=new uint[BlockSize];uint a,b,c,d,e,f,g,h,s0,s1,maj,ch,temp1,temp2;int t;
for(t=0;t<16;++t){schedule[t]=(uint)((this.buffer[t*4]<<24)&0xFF000000)|
((uint)(this.buffer[t*4+1]<<16)&0x00FF0000)|((uint)(this.buffer[t*4+2]<<8)&0x0000FF00)|(uint)(this.buffer[t*4+3]&0x000000FF);
}for(t=16;t<BlockSize;++t){s0=RotateRight(schedule[t-15],7)^RotateRight(schedule[t-15],18)^(schedule[t-15]>>3);s1=RotateRight(schedule[t-2],17)^RotateRight(schedule[t-2],19)^(schedule[t-2]>>10);
// Each schedule word past 15 mixes words t-16, t-15, t-7 and t-2 through the two sigma functions.
// The working variables then start from the chaining state.
schedule[t]=schedule[t-16]+s0+schedule[t-7]+s1;}a=this.HashState[0];b=this.HashState[1];c=this.HashState[2];d=this.HashState[3];e=this.HashState[4];f=this.HashState[5];g=this.HashState[6];h=this.HashState[7];
// Each of the 64 rounds combines the big-sigma of a with majority, and the big-sigma of e with
// choose, the round constant and the schedule word.
for(t=0;t<BlockSize;++t){s0=RotateRight(a,2)^RotateRight(a,13)^RotateRight(a,22);maj=(a&b)^(a&c)^(b&c);temp2=s0+maj;s1=RotateRight(e,6)^RotateRight(e,11)^RotateRight(e,25);ch=(e&f)^(~e&g);
temp1=h+s1+ch+RoundConstants[t]+schedule[t];h=g;g=f;f=e;e=d+temp1;d=c;c=b;b=a;a=temp1+temp2;}this.HashState[0]+=a;this.HashState[1]+=b;this.HashState[2]+=c;this.HashState[3]+=d;this.HashState[4]+=e;
// The same 55-byte threshold as SHA-1 applies, since this block is also 64 bytes with an 8-byte
// length field.
this.HashState[5]+=f;this.HashState[6]+=g;this.HashState[7]+=h;this.bufferCount=0;}private void PadMessage(){if(this.bufferCount>55){
this.buffer[this.bufferCount++]=0x80;while(this.bufferCount<BlockSize)this.buffer[this.bufferCount++]=0x00;this.ProcessBlock();while(this.bufferCount<(BlockSize-8))this.buffer[this.bufferCount++]=0x00;
}else{this.buffer[this.bufferCount++]=0x80;while(this.bufferCount<(BlockSize-8))this.buffer[this.bufferCount++]=0x00;}
// Writes the bit length big-endian into the last eight bytes, high half first.
this.buffer[BlockSize-8]=(byte)(this.bitCountHigh>>24);this.buffer[BlockSize-7]=(byte)(this.bitCountHigh>>16);this.buffer[BlockSize-6]=(byte)(this.bitCountHigh>>8);
this.buffer[BlockSize-5]=(byte)this.bitCountHigh;this.buffer[BlockSize-4]=(byte)(this.bitCountLow>>24);this.buffer[BlockSize-3]=(byte)(this.bitCountLow>>16);this.buffer[BlockSize-2]=(byte)(this.bitCountLow>>8);
// Sixty-four round constants, one per round, indexed by t in ProcessBlock.
this.buffer[BlockSize-1]=(byte)this.bitCountLow;this.ProcessBlock();}public static uint[]RoundConstants={0x428A2F98,0x71374491,0xB5C0FBCF,0xE9B5DBA5,0x3956C25B,
0x59F111F1,0x923F82A4,0xAB1C5ED5,0xD807AA98,0x12835B01,0x243185BE,0x550C7DC3,0x72BE5D74,0x80DEB1FE,0x9BDC06A7,0xC19BF174,
0xE49B69C1,0xEFBE4786,0x0FC19DC6,0x240CA1CC,0x2DE92C6F,0x4A7484AA,0x5CB0A9DC,0x76F988DA,0x983E5152,0xA831C66D,0xB00327C8,
0xBF597FC7,0xC6E00BF3,0xD5A79147,0x06CA6351,0x14292967,0x27B70A85,0x2E1B2138,0x4D2C6DFC,0x53380D13,0x650A7354,0x766A0ABB,
0x81C2C92E,0x92722C85,0xA2BFE8A1,0xA81A664B,0xC24B8B70,0xC76C51A3,0xD192E819,0xD6990624,0xF40E3585,0x106AA070,0x19A4C116,
0x1E376C08,0x2748774C,0x34B0BCB5,0x391C0CB3,0x4ED8AA4A,0x5B9CCA4F,0x682E6FF3,0x748F82EE,0x78A5636F,0x84C87814,0x8CC70208,
0x90BEFFFA,0xA4506CEB,0xBEF9A3F7,0xC67178F2};}}
namespace Ixvazo{internal sealed class Sha384Hasher:Sha512Base{public Sha384Hasher(){this.HashSizeValue=384;this.Initialize();}public override object Clone(){Sha384Hasher copy=new Sha384Hasher();this.CopyStateTo(copy);
// SHA-384 runs the SHA-512 engine with its own initial values and keeps the first 48 bytes, which
// are six state words.
return copy;}public override void Initialize(){base.Initialize();HashState[0]=0xCBBB9D5DC1059ED8;HashState[1]=0x629A292A367CD507;HashState[2]=0x9159015A3070DD17;HashState[3]=0x152FECD8F70E5939;
HashState[4]=0x67332667FFC00B31;HashState[5]=0x8EB44A8768581511;HashState[6]=0xDB0C2E0D64F98FA7;HashState[7]=0x47B5481DBEFA4FA4;}}}
namespace Ixvazo{internal sealed class Keccak224Hasher:KeccakBase{public Keccak224Hasher(){this.HashSizeValue=224;this.Rate=144;this.Initialize();}
/// <summary>
/// 200 minus twice 32 gives 136.
/// </summary>
public override object Clone(){Keccak224Hasher copy;copy=new Keccak224Hasher();this.CopyStateTo(copy);return copy;}}}namespace Ixvazo{internal sealed class Keccak256Hasher:KeccakBase{public Keccak256Hasher(){this.HashSizeValue=256;this.Rate=136;this.Initialize();}
/// <summary>
/// 200 minus twice 48 gives 104.
/// </summary>
public override object Clone(){Keccak256Hasher copy;copy=new Keccak256Hasher();this.CopyStateTo(copy);return copy;}}}namespace Ixvazo{internal sealed class Keccak384Hasher:KeccakBase{public Keccak384Hasher(){this.HashSizeValue=384;this.Rate=104;this.Initialize();}
public override object Clone(){Keccak384Hasher copy;copy=new Keccak384Hasher();this.CopyStateTo(copy);return copy;}}}
namespace Ixvazo{internal class KeccakBase:System.Security.Cryptography.HashAlgorithm{protected const int VersionOne=1;
/// <summary>
/// The new State hides the base class's integer State, so every State reference in this hierarchy
/// means the lane grid, indexed as State[x][y].
/// </summary>
protected const int VersionTwo=2;public const int LaneBits=64;protected new ulong[][]State;protected byte[]Buffer;protected int BufferLength;
/// <summary>
/// The defaults give a 512-bit digest with a 72-byte rate, using the original Keccak padding until
/// SetVersion(VersionTwo) is called.
/// </summary>
protected int Rate;protected int Version;public KeccakBase(){this.HashSizeValue=512;this.Rate=72;this.Version=VersionOne;this.Initialize();}
/// <summary>
/// Any value other than the two version constants throws. CopyStateTo also copies the rate, size
/// and version, so a copy keeps its configuration.
/// </summary>
public void SetVersion(int version){if(version!=VersionOne&&version!=VersionTwo)throw new PgpException("Invalid version.");this.Version=version;}protected void CopyStateTo(KeccakBase target){int row,col;for(row=0;row<5;row++)
for(col=0;col<5;col++)target.State[row][col]=this.State[row][col];Array.Copy((Array)this.Buffer,0,(Array)target.Buffer,0,this.Buffer.Length);target.BufferLength=this.BufferLength;target.Rate=this.Rate;
// Creates a KeccakBase, so each sized subclass overrides this to keep its own type.
target.HashSizeValue=this.HashSizeValue;target.Version=this.Version;}public virtual object Clone(){KeccakBase copy=new KeccakBase();this.CopyStateTo(copy);return copy;}
/// <summary>
/// Pads whatever is buffered into one full block and absorbs it before reading out the digest.
/// </summary>
protected override byte[]HashFinal(){byte[]block;int index,row,col;block=this.PadFinalBlock(this.Buffer,this.BufferLength);this.Absorb(block,this.Rate);
this.HashValue=new byte[this.HashSizeValue/8];index=0;
// Reads lanes with x varying fastest, limited to the Rate/8 lanes of the rate part. Each lane
// gives its bytes least-significant first until HashSizeValue/8 bytes are written.
for(row=0;row<5;row++){for(col=0;col<5;col++)if(col+5*row<(this.Rate/8)){ulong lane=this.State[col][row];
for(int i=0;i<8;i++)if(index<(this.HashSizeValue/8)){this.HashValue[index]=(byte)lane;index++;lane>>=8;}}}return this.HashValue;}
/// <summary>
/// BufferLength stays below Rate between calls, and only the first BufferLength bytes of Buffer are
/// pending.
/// </summary>
protected override void HashCore(byte[]array,int offset,int count){int fill;if(array==null)throw new ArgumentNullException ("data");
// Input that cannot complete the pending block is only appended.
if(count<(this.Rate-this.BufferLength)){Array.Copy((Array)array,offset,(Array)this.Buffer,this.BufferLength,count);this.BufferLength+=count;return;}fill=0;
// Tops the pending block up to exactly Rate bytes and absorbs it. When nothing is pending, fill
// stays 0.
if(this.BufferLength>0){fill=this.Rate-this.BufferLength;Array.Copy((Array)array,offset,(Array)this.Buffer,this.BufferLength,fill);this.Absorb(this.Buffer,this.Rate);}
// Copies out the largest multiple of Rate that remains and absorbs it in one call.
if((count-fill)>=this.Rate){byte[]blocks;blocks=new byte[count-fill-((count-fill)%this.Rate)];Array.Copy((Array)array,offset+fill,(Array)blocks,0,blocks.Length);
// Keeps the leftover bytes from the end of the input. For example, with Rate 136, 100 bytes
// pending and 300 arriving, 36 bytes fill the block, 136 are absorbed, and the last 128 bytes are
// kept.
this.Absorb(blocks,blocks.Length);}this.BufferLength=(count-fill)%this.Rate;if(this.BufferLength>0)Array.Copy((Array)array,offset+count-this.BufferLength,(Array)this.Buffer,0,this.BufferLength);}
/// <summary>
/// Allocates a zero lane grid and a 168-byte buffer, which is the largest rate set in this
/// hierarchy (SHAKE128).
/// </summary>
public override void Initialize(){this.BufferLength=0;this.State=new ulong[5][];
for(int i=0;i<this.State.Length;i++)this.State[i]=new ulong[5];this.Buffer=new byte[168];}
/// <summary>
/// Rounds the length up to the next multiple of Rate; with length below Rate, this is exactly one
/// block.
/// </summary>
private byte[]PadFinalBlock(byte[]data,int length){int size=length+this.Rate-(length%this.Rate);byte[]block=new byte[size];Array.Copy((Array)data,0,(Array)block,0,length);
// When only the last byte is free, the domain byte and the final 0x80 bit share that byte.
// Otherwise the domain byte follows the data and 0x80 ends the block. Version two uses the SHA-3
// suffix 0x06 and version one uses 0x01.
if((length%this.Rate)>(this.Rate-2))block[length]=(byte)((this.Version==VersionTwo?Sha3Padding:KeccakPadding)|0x80);else{if(this.Version==VersionTwo)block[length]=Sha3Padding;else block[length]=KeccakPadding;block[size-1]=0x80;}return block;}
/// <summary>
/// Throws unless length is a whole number of blocks, so callers must pad or split first.
/// </summary>
protected void Absorb(byte[]data,int length){if((length%this.Rate)!=0)throw new PgpException("The message size must be an integral multiple of the block size.");
// For block b, lane x+5y sits at byte (x + b*laneCount + 5y)*8 and is read little-endian by
// ReadLane. Only lanes in the rate part are XORed, and each block is followed by the full 24-round
// permutation.
int laneCount=this.Rate/8;for(int block=0;block<(length/this.Rate);++block){for(int y=0;y<5;y++)for(int x=0;x<5;x++)if(x+5*y<laneCount)this.State[x][y]^=
ReadLane(data,((x+block*laneCount+5*y)*8));Permute(this.State);}}private static ulong ReadLane(byte[]data,int index){return(ulong)(data[index+7]&0xFF)<<56|
(ulong)(data[index+6]&0xFF)<<48|(ulong)(data[index+5]&0xFF)<<40|(ulong)(data[index+4]&0xFF)<<32|(ulong)(data[index+3]&0xFF)<<24|
(ulong)(data[index+2]&0xFF)<<16|(ulong)(data[index+1]&0xFF)<<8|(ulong)(data[index]&0xFF);}private static void Permute(ulong[][]state){for(int i=0;i<24;++i)Round(state,RoundConstants[i]);}
/// <summary>
/// One round of theta, rho and pi, chi, and iota. The temporaries are reallocated on each call.
/// </summary>
private static void Round(ulong[][]state,ulong roundConstant){ulong[]parity=new ulong[5];ulong[]theta=new ulong[5];ulong[][]rotated=new ulong[5][];
// parity[x] is the XOR of column x over all five rows.
int x,i,y;for(i=0;i<5;i++)rotated[i]=new ulong[5];for(x=0;x<5;x++)parity[x]=state[x][0]^state[x][1]^state[x][2]^state[x][3]^state[x][4];
// Theta XORs each column with the parity of the column to its left and the parity of the column to
// its right rotated left by one.
for(x=0;x<5;x++)theta[x]=parity[(x+4)%5]^((parity[(x+1)%5]<<1)|(parity[(x+1)%5]>>63));for(x=0;x<5;x++)for(y=0;y<5;y++)state[x][y]=(state[x][y]^theta[x]);
// Rotates each lane by its offset and moves lane (x,y) to (y, 2x+3y mod 5). C# masks a ulong shift
// count to six bits, so for offset 0 the right shift by 64 acts as a shift by 0 and the lane
// passes through unchanged.
for(x=0;x<5;x++)for(y=0;y<5;y++)rotated[y][Mod(2*x+3*y,5)]=(state[x][y]<<(int)RotationOffsets[x][y])|(state[x][y]>>(LaneBits-(int)RotationOffsets[x][y]));
// Chi makes each lane depend nonlinearly on the next two lanes in its row.
for(x=0;x<5;x++)for(y=0;y<5;y++)state[x][y]=rotated[x][y]^(~rotated[Mod(x+1,5)][y]&rotated[Mod(x+2,5)][y]);
// Iota XORs the round constant into lane (0,0) only. Mod returns a result in 0 to modulus-1 even
// for negative values.
state[0][0]=state[0][0]^roundConstant;}private static int Mod(int value,int modulus){if(modulus<0)return(Mod(-value,-modulus));int result=value%modulus;
// Domain-separation bytes; the fixed-length padding reads only KeccakPadding and Sha3Padding.
if(result<0)result+=modulus;return result;}protected static byte KeccakPadding=0x01;protected static byte PaddingTwo=0x02;
protected static byte PaddingFour=0x04;protected static byte PaddingFive=0x05;protected static byte Sha3Padding=0x06;
protected static byte PaddingSeven=0x07;
/// <summary>
/// Twenty-four constants, one for each round of the permutation.
/// </summary>
public static ulong[]RoundConstants={0x0000000000000001,0x0000000000008082,0x800000000000808A,0x8000000080008000,0x000000000000808B,0x0000000080000001,
0x8000000080008081,0x8000000000008009,0x000000000000008A,0x0000000000000088,0x0000000080008009,0x000000008000000A,
0x000000008000808B,0x800000000000008B,0x8000000000008089,0x8000000000008003,0x8000000000008002,0x8000000000000080,
0x000000000000800A,0x800000008000000A,0x8000000080008081,0x8000000000008080,0x0000000080000001,0x8000000080008008};
/// <summary>
/// Rotation offsets indexed as [x][y], matching how the round reads them.
/// </summary>
public static ulong[][]RotationOffsets={new ulong[]{0UL,36UL,3UL,41UL,18UL},new ulong[]{1UL,44UL,10UL,45UL,2UL},new ulong[]{62UL,6UL,43UL,15UL,61UL},
new ulong[]{28UL,55UL,25UL,21UL,56UL},new ulong[]{27UL,20UL,39UL,8UL,14UL}};}internal class Sha512Base:System.Security.Cryptography.HashAlgorithm{int bufferCount;const int BlockSize=128;ulong bitCountHigh;ulong bitCountLow;
/// <summary>
/// SHA-512 engine with 128-byte blocks and a 128-bit length, held as two 64-bit halves.
/// </summary>
bool finalized=false;bool overflow=false;protected ulong[]HashState=new ulong[8];byte[]buffer=new byte[BlockSize];public Sha512Base(){this.HashSizeValue=512;
// Copies everything that influences later output, for use by subclass Clone methods.
this.Initialize();}protected void CopyStateTo(Sha512Base target){int i;for(i=0;i<this.HashState.Length;i++)target.HashState[i]=this.HashState[i];
target.bufferCount=this.bufferCount;for(i=0;i<this.buffer.Length;i++)target.buffer[i]=this.buffer[i];target.bitCountHigh=this.bitCountHigh;target.bitCountLow=this.bitCountLow;
target.finalized=this.finalized;target.overflow=this.overflow;}public virtual object Clone(){Sha512Base copy=new Sha512Base();this.CopyStateTo(copy);return copy;}
/// <summary>
/// Loads the eight SHA-512 initial hash values; subclasses overwrite them after calling this.
/// </summary>
public override void Initialize(){this.bitCountLow=this.bitCountHigh=0UL;this.bufferCount=0;this.HashState[0]=0x6a09e667f3bcc908;this.HashState[1]=0xbb67ae8584caa73b;
this.HashState[2]=0x3c6ef372fe94f82b;this.HashState[3]=0xa54ff53a5f1d36f1;this.HashState[4]=0x510e527fade682d1;this.HashState[5]=0x9b05688c2b3e6c1f;
this.HashState[6]=0x1f83d9abfb41bd6b;this.HashState[7]=0x5be0cd19137e2179;this.finalized=false;this.overflow=false;}
/// <summary>
/// RotateRight expects bits between 1 and 63.
/// </summary>
private ulong RotateRight(ulong value,int bits){return((value>>bits)|(value<<(64-bits)));}protected override byte[]HashFinal(){int i;
if(!this.finalized){this.PadMessage();
// Writes 64-bit words big-endian: i>>3 picks the word and (7-(i&7))*8 picks the byte.
for(i=0;i<this.buffer.Length;i++)this.buffer[i]=0;this.bitCountLow=this.bitCountHigh=0UL;this.finalized=true;}this.HashValue=new byte[this.HashSizeValue/8];
for(i=0;i<this.HashValue.Length;i++)this.HashValue[i]=(byte)(this.HashState[i>>3]>>((7-(i&0x7))*8));return this.HashValue;}
protected override void HashCore(byte[]array,int offset,int count){if(array==null)throw new ArgumentNullException ("data");
// Same byte-at-a-time counting as the 256-bit engine, with 64-bit halves and 8 added per byte.
while(count-->0&&!this.overflow){this.buffer[this.bufferCount++]=array[offset++];this.bitCountLow+=8UL;if(this.bitCountLow==0UL){this.bitCountHigh++;if(this.bitCountHigh==0UL)this.overflow=true;}if(this.bufferCount==BlockSize)this.ProcessBlock();}}
/// <summary>
/// Eighty rounds over eighty schedule words.
/// </summary>
private void ProcessBlock(){ulong[]schedule=new ulong[80];ulong a,b,c,d,e,f,g,h,s0,s1,maj,ch,temp1,temp2;int t;
for(t=0;t<16;++t){schedule[t]=(ulong)this.buffer[t*8]<<56&0xff00000000000000UL;schedule[t]|=(ulong)this.buffer[t*8+1]<<48&0x00ff000000000000UL;
schedule[t]|=(ulong)this.buffer[t*8+2]<<40&0x0000ff0000000000UL;schedule[t]|=(ulong)this.buffer[t*8+3]<<32&0x000000ff00000000UL;
// These bytes are shifted as int before the cast, so a byte at or above 0x80 shifted by 24 goes
// negative and sign-extends. The mask keeps only the intended byte.
schedule[t]|=(ulong)(this.buffer[t*8+4]<<24)&0x00000000ff000000UL;schedule[t]|=(ulong)(this.buffer[t*8+5]<<16)&0x0000000000ff0000UL;
schedule[t]|=(ulong)(this.buffer[t*8+6]<<8)&0x000000000000ff00UL;schedule[t]|=this.buffer[t*8+7]&0x00000000000000ffUL;
}for(t=16;t<80;++t){s0=this.RotateRight(schedule[t-15],1)^this.RotateRight(schedule[t-15],8)^(schedule[t-15]>>7);s1=this.RotateRight(schedule[t-2],19)^this.RotateRight(schedule[t-2],61)^(schedule[t-2]>>6);
// Schedule expansion uses the SHA-512 sigma rotations and shifts (1, 8, 7 and 19, 61, 6).
schedule[t]=schedule[t-16]+s0+schedule[t-7]+s1;}a=this.HashState[0];b=this.HashState[1];c=this.HashState[2];d=this.HashState[3];e=this.HashState[4];
// The same round shape as SHA-256, with 64-bit big-sigma rotations of 28, 34, 39 and 14, 18, 41.
f=this.HashState[5];g=this.HashState[6];h=this.HashState[7];for(t=0;t<80;++t){s0=this.RotateRight(a,28)^this.RotateRight(a,34)^this.RotateRight(a,39);maj=(a&b)^(a&c)^(b&c);temp2=s0+maj;s1=this.RotateRight(e,14)^this.RotateRight(e,18)^this.RotateRight(e,41);
ch=(e&f)^(~e&g);temp1=h+s1+ch+RoundConstants[t]+schedule[t];h=g;g=f;f=e;e=d+temp1;d=c;c=b;b=a;a=temp1+temp2;}
// Adds into the chaining state and resets the fill for the next block.
this.HashState[0]+=a;this.HashState[1]+=b;this.HashState[2]+=c;this.HashState[3]+=d;this.HashState[4]+=e;this.HashState[5]+=f;this.HashState[6]+=g;this.HashState[7]+=h;this.bufferCount=0;}
/// <summary>
/// Past 111 bytes the 0x80 marker and the 16-byte length cannot both fit, so a second block is
/// used.
/// </summary>
private void PadMessage(){if(this.bufferCount>111){
this.buffer[this.bufferCount++]=0x80;while(this.bufferCount<BlockSize)this.buffer[this.bufferCount++]=0x00;this.ProcessBlock();while(this.bufferCount<(BlockSize-16))this.buffer[this.bufferCount++]=
0x00;}else{this.buffer[this.bufferCount++]=0x80;
while(this.bufferCount<(BlockSize-16))this.buffer[this.bufferCount++]=0x00;}this.buffer[BlockSize-16]=(byte)(this.bitCountHigh>>56);
// The 128-bit length fills the last 16 bytes big-endian, high half first.
this.buffer[BlockSize-15]=(byte)(this.bitCountHigh>>48);this.buffer[BlockSize-14]=(byte)(this.bitCountHigh>>40);this.buffer[BlockSize-13]=(byte)(this.bitCountHigh>>32);
this.buffer[BlockSize-12]=(byte)(this.bitCountHigh>>24);this.buffer[BlockSize-11]=(byte)(this.bitCountHigh>>16);this.buffer[BlockSize-10]=(byte)(this.bitCountHigh>>8);this.buffer[BlockSize-9]=(byte)this.bitCountHigh;
this.buffer[BlockSize-8]=(byte)(this.bitCountLow>>56);this.buffer[BlockSize-7]=(byte)(this.bitCountLow>>48);this.buffer[BlockSize-6]=(byte)(this.bitCountLow>>40);this.buffer[BlockSize-5]=(byte)(this.bitCountLow>>32);
this.buffer[BlockSize-4]=(byte)(this.bitCountLow>>24);this.buffer[BlockSize-3]=(byte)(this.bitCountLow>>16);this.buffer[BlockSize-2]=(byte)(this.bitCountLow>>8);this.buffer[BlockSize-1]=(byte)this.bitCountLow;this.ProcessBlock();}
/// <summary>
/// Eighty 64-bit round constants, one per round.
/// </summary>
public static ulong[]RoundConstants={0x428a2f98d728ae22,0x7137449123ef65cd,0xb5c0fbcfec4d3b2f,0xe9b5dba58189dbbc,0x3956c25bf348b538,
0x59f111f1b605d019,0x923f82a4af194f9b,0xab1c5ed5da6d8118,0xd807aa98a3030242,0x12835b0145706fbe,0x243185be4ee4b28c,0x550c7dc3d5ffb4e2,
0x72be5d74f27b896f,0x80deb1fe3b1696b1,0x9bdc06a725c71235,0xc19bf174cf692694,0xe49b69c19ef14ad2,0xefbe4786384f25e3,0x0fc19dc68b8cd5b5,
0x240ca1cc77ac9c65,0x2de92c6f592b0275,0x4a7484aa6ea6e483,0x5cb0a9dcbd41fbd4,0x76f988da831153b5,0x983e5152ee66dfab,0xa831c66d2db43210,
0xb00327c898fb213f,0xbf597fc7beef0ee4,0xc6e00bf33da88fc2,0xd5a79147930aa725,0x06ca6351e003826f,0x142929670a0e6e70,0x27b70a8546d22ffc,
0x2e1b21385c26c926,0x4d2c6dfc5ac42aed,0x53380d139d95b3df,0x650a73548baf63de,0x766a0abb3c77b2a8,0x81c2c92e47edaee6,0x92722c851482353b,
0xa2bfe8a14cf10364,0xa81a664bbc423001,0xc24b8b70d0f89791,0xc76c51a30654be30,0xd192e819d6ef5218,0xd69906245565a910,0xf40e35855771202a,
0x106aa07032bbd1b8,0x19a4c116b8d2d0c8,0x1e376c085141ab53,0x2748774cdf8eeb99,0x34b0bcb5e19b48a8,0x391c0cb3c5c95a63,0x4ed8aa4ae3418acb,
0x5b9cca4f7763e373,0x682e6ff3d6b2b8a3,0x748f82ee5defb2fc,0x78a5636f43172f60,0x84c87814a1f0ab72,0x8cc702081a6439ec,0x90befffa23631e28,
0xa4506cebde82bde9,0xbef9a3f7b2c67915,0xc67178f2e372532b,0xca273eceea26619c,0xd186b8c721c0c207,0xeada7dd6cde0eb1e,0xf57d4f7fee6ed178,
0x06f067aa72176fba,0x0a637dc5a2c898a6,0x113f9804bef90dae,0x1b710b35131c471b,0x28db77f523047d84,0x32caab7b40c72493,0x3c9ebe0a15c9bebc,
0x431d67c49c100d4c,0x4cc5d4becb3e42b6,0x597f299cfc657e2a,0x5fcb6fab3ad6faec,0x6c44198c4a475817};}}
namespace Ixvazo{internal sealed class Sha512Truncated224Hasher:Sha512Base{public Sha512Truncated224Hasher(){this.HashSizeValue=224;this.Initialize();}public override object Clone(){Sha512Truncated224Hasher copy=new Sha512Truncated224Hasher();this.CopyStateTo(copy);return copy;}
/// <summary>
/// Truncation falls out of HashFinal: 28 output bytes take words 0 to 2 whole and only the top four
/// bytes of word 3.
/// </summary>
public override void Initialize(){base.Initialize();HashState[0]=0x8C3D37C819544DA2;HashState[1]=0x73E1996689DCD4D6;HashState[2]=0x1DFAB7AE32FF9C82;HashState[3]=0x679DD514582F9FCF;
HashState[4]=0x0F6D2B697BD44DA8;HashState[5]=0x77E36F7304C48942;HashState[6]=0x3F9D85A86A1D36C8;HashState[7]=0x1112E6AD91D692A1;}}}
namespace Ixvazo{internal sealed class Sha512Truncated256Hasher:Sha512Base{public Sha512Truncated256Hasher(){this.HashSizeValue=256;this.Initialize();}public override object Clone(){Sha512Truncated256Hasher copy=new Sha512Truncated256Hasher();this.CopyStateTo(copy);
// Same truncation with 32 bytes, which is the first four words whole.
return copy;}public override void Initialize(){base.Initialize();HashState[0]=0x22312194FC2BF72C;HashState[1]=0x9F555FA3C84C64C2;HashState[2]=0x2393B86B6F53B151;
HashState[3]=0x963877195940EABD;HashState[4]=0x96283EE9113E8719;HashState[5]=0xBE5E1E2553863992;HashState[6]=0x2B0199FC2C85B8AA;HashState[7]=0x0EB72DDC81C52CA2;}}}
namespace Ixvazo{internal sealed class Shake128Hasher:ShakeBase{public Shake128Hasher(){this.HashSizeValue=256;this.Rate=168;this.OutputBits=128;}}}
namespace Ixvazo{internal class ShakeBase:KeccakBase{protected int OutputBits=256;public ShakeBase(){this.HashSizeValue=512;this.Rate=136;}
/// <summary>
/// SetOutputLength sets the number of output bits; HashFinal emits HashSizeValue/8 bytes.
/// </summary>
public void SetOutputLength(int bits){this.HashSizeValue=bits;}protected override byte[]HashFinal(){byte[]block=this.PadShake(this.Buffer,this.BufferLength);
// Each pass absorbs a block and then copies up to Rate bytes of lanes out. For example, Rate 168
// with 2048 bits gives 168 bytes on the first pass and 88 on the second.
this.HashValue=new byte[this.HashSizeValue/8];int index=0;while(index<(this.HashSizeValue/8)){this.Absorb(block,this.Rate);for(int y=0;y<5;y++){for(int x=0;x<5;x++){
if(x+5*y<(this.Rate/8)){ulong lane=this.State[x][y];for(int i=0;i<8;i++){if(index<(this.HashSizeValue/8)){this.HashValue[index]=(byte)lane;index++;lane>>=8;}}}}}
// Later passes absorb an all-zero block, so they amount to one bare permutation between output
// blocks.
block=new byte[this.Rate];}return this.HashValue;}private byte[]PadShake(byte[]data,int length){byte[]block=new byte[length+this.Rate-(length%this.Rate)];
// Puts the 0x1F domain byte right after the buffered data.
Array.Copy((Array)data,0,(Array)block,0,length);block[length]=0x1F;
// XOR rather than assignment, so when the data ends one byte before the block end this final bit
// joins the 0x1F byte.
block[this.Rate-1]^=0x80;return block;}}}
namespace Ixvazo{internal sealed class Shake256Hasher:ShakeBase{public Shake256Hasher(){this.HashSizeValue=512;this.Rate=136;this.OutputBits=256;}}}
