/*
 * Buffers bytes received on a socket in a ring array and cuts them into messages for the owning
 * SecureTcpClient: by CR/LF line when echo mode is on, then by a delimiter, then in fixed-size
 * blocks. Raw bytes enter through IntToString, or through WriteToBuffer/WriteCount when an
 * attached IConnectionState filter hands back decoded data. Each path then runs ProcessBuffer,
 * which extracts as many messages as it can and reports each through NotifyLine. Outgoing data
 * passes through SendInternal to the filter or to the subclass's OnWrite. Socket I/O, connecting
 * and disconnecting are left to subclass overrides of BeginConnect, OnDisconnect, OnReadable and
 * OnWrite, whose base versions throw; SyncLock guards settings and state.
 */
using System;
using System.Threading;
using System.Collections;
using System.Net.Sockets;
namespace Ixvazo
{
internal abstract class BufferedSocketBase : SecurityProvider,IStreamCodec
{
/// <summary>
/// Codes carried by PgpExceptions; 104, AlreadyConnectingCode, NotConnectedCode,
/// ConnectionDroppedCode and WouldBlockCode are the ones this class raises itself.
/// </summary>
public const int
ErrorCode100=100,
ErrorCode101=101,
ErrorCode102=102,
AlreadyConnectedCode=104,
ErrorCode106=106,
WouldBlockCode=135,
ErrorCode5001=5001,
ErrorCode5002=5002,

AlreadyConnectingCode=1105,
NotConnectedCode=1117,
ErrorCode1119=1119,
ConnectionDroppedCode=1120,
ErrorCode15=15;
private const int ErrorCode1000=1000;
public const long InactivityTimeoutMs=60000L;
protected SecureTcpClient channel;
protected Socket socket,pendingSocket;
/// <summary>
/// operationInProgress is a one-shot permit for a non-blocking send: SendInternal clears it on
/// every call and throws WouldBlockCode if it was false and the send was non-blocking.
/// </summary>
protected bool operationInProgress,blockingMode=true,autoProcess=true;
protected int messageTag;
protected const int
ConnectModeWait=0,
ConnectModeAsync=1;
/// <summary>
/// userBuffer, when non-null, receives every extracted message in place of a new array, and the
/// message length is then stored in channel.ReceivedLength.
/// </summary>
protected byte[] ringBuffer,userBuffer;
/// <summary>
/// Ring indices: readStart is the first unconsumed byte, scanPosition is how far the parsers have
/// looked, and writePosition is the next free slot; readStart equal to writePosition means empty.
/// </summary>
protected int
readStart,
scanPosition,
writePosition;
protected const int
StateDisconnected=0,
StattorleLixed=1,
StateClosing=2;
protected int state;
protected bool dataAvailable,isClosing;
protected Thread workerThread;
protected PgpException lastError;
protected bool isConnectPending,isKeepAlive=true,clearPending,isPaused;
public BufferedSocketBase(SecureTcpClient c,Socket e,object f):
base(f)
{
channel=c;
pendingSocket=e;

// 65537 slots hold at most 65536 bytes, because IsWindowsPlatform always keeps one slot free so
// that a full ring never looks empty.
ringBuffer=new byte[65537];
}
/**
 * Signals the end of processing and this object is no longer used.
 */
public override void DisposeManaged(bool c)
{
channel=null;
pendingSocket=null;
base.DisposeManaged(c);
}
/**
 * Disconnects and replaces the pending socket.
 */
public void ReplaceSocket(object c)
{
ConnectOrDisconnect(false,false);//disconnect
socket=null;
pendingSocket=(Socket)c;
}
/**
 * Sets the connect socket.
 */
public void SetPendingSocket(object c)
{
socket=(Socket)c;
}
/**
 * Returns the connect socket.
 */
public object GetSocket()
{
return socket;
}
/**
 * Returns true if there is no connect socket.
 */
public bool GetConfiguration()
{
return socket==null;
}
/**
 * Returns true if received data is processed automatically.
 */
public bool GetAutoProcess()
{
lock(SyncLock)
{
return autoProcess;
}
}
/**
 * Sets whether received data is processed automatically.
 * Enabling it processes the buffered data.
 */
public void SetAutoProcess(bool c)
{
lock(SyncLock)
{
autoProcess=c;
if(c)
Flush();
}
}
private bool readBlocked;
public bool GetReadBlocked()
{
return readBlocked;
}
public void SetReadBlocked(bool c)
{
readBlocked=c;
}
private bool writeBlocked;
public bool GetWriteBlocked()
{
return writeBlocked;
}
public void SetWriteBlocked(bool c)
{
writeBlocked=c;
}
private bool echoEnabled;
/**
 * Returns true if received data is split into lines.
 */
public bool GetEchoEnabled()
{
return echoEnabled;
}
/**
 * Sets to true to split received data into lines.
 */
public void SetEchoEnabled(bool c)
{
lock(SyncLock)
{
echoEnabled=c;
if(autoProcess)
Flush();
}
}
/**
 * Returns the message delimiter.
 */
public byte[] GetDelimiter()
{
lock(SyncLock)
{
return delimiter;
}
}
/**
 * Sets the message delimiter. Set to a zero-length
 * byte array for fixed-length protocol.
 */
public void SetDelimiter(byte[] c)
{
lock(SyncLock)
{
delimiter=c;
if(autoProcess)
Flush();
}
}
private int bufferLimit=2048;
/**
 * Returns the fixed-length read request size (default 2048).
 */
public int GetBufferLimit()
{
lock(SyncLock)
{
return bufferLimit;
}
}
/**
 * Sets the fixed-length read request size in bytes.
 * @param The size in bytes.
 */
public void SetBufferLimit(int c)
{
lock(SyncLock)
{
// Growing copies the unread bytes to index 0 of the new array; e.g. with 65537 slots, readStart
// 65000 and writePosition 100, p is 100-65000+65537=637, so writePosition becomes 637 and
// readStart becomes 0.
if(c>=ringBuffer.Length)
{
byte[] n=new byte[c+1];
int p=AdvanceRing(writePosition,-readStart);
int s=AdvanceRing(scanPosition,-readStart);
CopyFromRing(n,p);
ringBuffer=n;
readStart=0;
scanPosition=s;
writePosition=p;
}
bufferLimit=c;
if(autoProcess)
Flush();
}
}
private int receiveLimit;
/**
 * Returns the maximum size of a fixed-length read
 * (0 means no limit).
 */
public int GetReceiveLimit()
{
lock(SyncLock)
{
return receiveLimit;
}
}
/**
 * Sets the maximum size of a fixed-length read
 * (0 means no limit).
 */
public void SetReceiveLimit(int c)
{
lock(SyncLock)
{
receiveLimit=c;
if(autoProcess)
Flush();
}
}
public bool GetConnectPending()
{
return isConnectPending;
}
public void SetConnectPending(bool c)
{
clearPending=false;
isConnectPending=c;
}
public bool GetPaused()
{
return isPaused;
}
public void SetPaused(bool c)
{
isPaused=c;
}
public int GetMessageTag()
{
return messageTag;
}
public bool GetSending()
{
return sending;
}
public void SetSending(bool c)
{
sending=c;
}
private long rateLimit;
/**
 * Returns the limit in bytes/second (0 means no limit).
 */
public long GetIdleTimeoutTicks()
{
return rateLimit;
}
/**
 * Sets the limit in bytes/second (0 means no limit).
 */
public void SetIdleTimeoutTicks(long c)
{
rateLimit=c;
}
public bool GetKeepAlive2()
{
return isKeepAlive;
}
public void SetKeepAlive(bool c)
{
isKeepAlive=c;
}
/// <summary>
/// Refreshes the saved state from a live filter; once the filter is detached, the last saved copy
/// is returned.
/// </summary>
public System.Collections.Hashtable GetSavedFilterState()
{
if(filter!=null)
savedFilterState=filter.GetConnectionInfo();
return savedFilterState;
}
private bool sending;

/**
 * Sets the delimiter, the read request size and automatic processing.
 */
public void SetBufferAndFlag(byte[] c,int e,bool f)
{
// Unlike the single setters, this takes no lock and does not run Flush.
delimiter=c;
bufferLimit=e;
autoProcess=f;
}
/// <summary>
/// Copies only as much as fits in the contiguous free space at writePosition and returns that
/// count, so the caller must resubmit the remainder; FlushNoWait parses without the
/// end-of-connection handling.
/// </summary>
public int WriteToBuffer(byte[] c,int e,int f)
{
int n=Math.Min(f,IsWindowsPlatform());
Array.Copy(c,e,ringBuffer,writePosition,n);
channel.SendRange(1,c,e,n);
writePosition=AdvanceRing(writePosition,n);
FlushNoWait();
return n;
}
protected long bytesPerWindow;
private int connectMode;
public void FlushNoWait()
{
ProcessBuffer(false);
}
protected long totalBytesRead;
public void Flush()
{
ProcessBuffer(true);
}
private long windowStart;
protected long lastTick;
/**
 * Starts connect.
 */
public void Connect(bool c)
{
lock(SyncLock)
{
// Connecting twice throws: code 104 when the socket is already connected, AlreadyConnectingCode
// while a connect is still under way.
if(c&&socket!=null)
{
if(socket.Connected)
throw new PgpException(104,"Already connected. If you"+
" want to rtorlelix, close the current connection first.");
throw new PgpException(AlreadyConnectingCode,"Already connecting. If you want"+
" to rtorlelix, close the current connection first.");
}
// A non-zero channel timeout selects wait mode, where ConnectOrDisconnect blocks until the
// connection is up.
ConnectOrDisconnect(c,((ExpectSession)channel).TimeoutSeconds!=0);
}
}
public void ConnectOrDisconnect(bool c,bool e)
{
if(c)
{
connectMode=(e?ConnectModeWait:ConnectModeAsync);
operationInProgress=false;
try
{
BeginConnect();

// Wait mode pumps the channel until the state becomes StattorleLixed; a socket cleared meanwhile
// means the peer dropped the connection.
if(connectMode==0)
while(!IsConnectedState())
{
if(socket==null)
throw new PgpException(ConnectionDroppedCode,"Connection dropped by remote host.");
((ExpectSession)channel).GetSyncLock();
}
}
catch(PgpException p)
{
// Taken before the teardown: a close is reported only if the connection was already closing with
// unread bytes still buffered.
bool t=(state==StateClosing)&&GetCharsetModeValue();
IsLegacyPlatformSecurity();
if(t)
NotifyClosed(lastError);
throw p;
}
}
else
{
// Disconnecting with no socket does nothing, so no close notification is sent twice.
if(socket==null)
return;
IsLegacyPlatformSecurity();
NotifyClosed(lastError);
}
}
public void SendBytes(byte[] c)
{
SendRange(c,0,c.Length);
}
/**
 * Sends a range of bytes.
 */
public void SendRange(byte[] c,int e,int f)
{
lock(SyncLock)
{
if(socket==null)
throw new PgpException(NotConnectedCode,"Action impossible while not connected.");
}
SendInternal(c,e,f,1,blockingMode);
}
public void SendWithFlags(byte[] c,int e,int f,int n)
{
SendInternal(c,e,f,n,true);
}
private bool processing;
public void SendInternal(byte[] c,int e,int f,int n,bool p)
{
lock(SyncLock)
{
// A non-blocking send without a pending permit is refused after NotifyWouldBlock.
if(!operationInProgress&&!p)
{
NotifyWouldBlock();
throw new PgpException(WouldBlockCode,"Operation would block.");
}
operationInProgress=false;

}
// The outgoing bytes are passed to channel.SendRange (kind 0) before the filter or OnWrite sees
// them.
channel.SendRange(0,c,e,f);
if(filter!=null)
{
filter.SendData(c,e,f,n);
return;
}
OnWrite(c,e,f,n,p);
}
/// <summary>
/// Copies e bytes starting at readStart into c, splitting at the array end when the data wraps;
/// e.g. with 10 slots, readStart 8 and e 4, bytes 8-9 then 0-1 are copied.
/// </summary>
protected void CopyFromRing(byte[] c,int e)
{
if(writePosition>readStart)
Array.Copy(ringBuffer,readStart,c,0,e);
else if(readStart+e<=ringBuffer.Length)
Array.Copy(ringBuffer,readStart,c,0,e);
else
{
Array.Copy(ringBuffer,readStart,c,0,ringBuffer.Length-readStart);
int f=e-(ringBuffer.Length-readStart);
Array.Copy(ringBuffer,0,c,ringBuffer.Length-readStart,f);
}
}
/// <summary>
/// Scans forward from scanPosition for delimiter c and sets e to true when one is found; it returns
/// null when more data is needed, leaving scanPosition where the next call resumes.
/// </summary>
protected byte[] ReadDelimited(byte[] c,ref bool e)
{
int f=scanPosition;
int n=0;
int p=c.Length;
byte[] t=null;
int aa=GetBufferLimit();
if(GetReceiveLimit()>0)
aa=Math.Min(GetReceiveLimit(),aa);
// The first pass tests scanPosition itself (n is 0), later passes step one byte, and each pass
// needs p bytes available from that position.
while((f=FindRingPosition(scanPosition,n,p))!=-1)
{
scanPosition=f;
// When the limit is reached before a delimiter, exactly aa bytes are returned and e stays false.
if(aa>0&&AdvanceRing(scanPosition,-readStart)==aa)
{
if(userBuffer!=null)
{
t=userBuffer;
channel.ReceivedLength=aa;
}
else
t=new byte[aa];
CopyFromRing(t,aa);
break;
}
int ab=scanPosition;
int ac=0;
while(ac<p&&ringBuffer[ab]==c[ac])
{
ab=AdvanceRing(ab,1);
++ac;
}
if(ac==p)
{
// Payload length excludes the delimiter; e.g. "ab\r\n" from readStart 0 gives ab=4 and ad=4-2=2,
// and scanPosition moves past the delimiter.
int ad=AdvanceRing(ab,-readStart)-p;
if(userBuffer!=null)
{
t=userBuffer;
channel.ReceivedLength=ad;
}
else
t=new byte[ad];
CopyFromRing(t,ad);
scanPosition=ab;
e=true;
break;
}
n=1;
}
return t;
}
protected byte[] filterBuffer;
private Hashtable savedFilterState;
/// <summary>
/// Returns c advanced by e, or -1 when fewer than f bytes lie between that position and
/// writePosition; with f 0 it always returns the advanced position.
/// </summary>
protected int FindRingPosition(int c,int e,int f)
{
int n=AdvanceRing(c,e);
if(AdvanceRing(writePosition,-n)<f)
return -1;//fewer than f bytes available
return n;
}
/// <summary>
/// Wraps only once, so e must lie within one ring length either way.
/// </summary>
protected int AdvanceRing(int c,int e)
{
int f=c+e;
if(f<0)
f+=ringBuffer.Length;
else if(f>=ringBuffer.Length)
f-=ringBuffer.Length;
return f;
}
/// <summary>
/// Line mode: returns the bytes before the first CR or LF and records which one ended the line;
/// e.g. "ab\n" from readStart 0 leaves scanPosition at 3 and returns 2 bytes.
/// </summary>
protected byte[] IsPlatformSecurityEnabled()
{
int c=scanPosition,
e=0;
byte[] f=null;
while((c=FindRingPosition(scanPosition,e,1))!=-1)
{
scanPosition=c;
int n=ringBuffer[scanPosition];
if(n==10||n==13)
{
scanPosition=AdvanceRing(scanPosition,1);
int p=AdvanceRing(scanPosition,-readStart)-1;
if(userBuffer!=null)
{
f=userBuffer;
channel.ReceivedLength=p;
}
else
f=new byte[p];
CopyFromRing(f,p);
pendingTerminator=n;
break;
}
e=1;
}
return f;
}
private bool flushRequested,discarding;
protected bool useOwnBuffer,isFilterDetached;
protected IConnectionState filter;
private int pendingTerminator=-1;
/// <summary>
/// Returns a block of the limit size once that many bytes are buffered; with no delimiter set, it
/// returns whatever is buffered.
/// </summary>
protected byte[] ReadAvailable()
{
byte[] c;
int e=GetBufferLimit();
if(GetReceiveLimit()>0)
e=Math.Min(GetReceiveLimit(),e);
if(AdvanceRing(writePosition,-readStart)>=e)
{
if(userBuffer!=null)
{
c=userBuffer;
channel.ReceivedLength=e;
}
else
c=new byte[e];
CopyFromRing(c,e);
scanPosition=AdvanceRing(readStart,e);
return c;
}
//without a delimiter, return what is buffered
if(delimiter.Length==0)
{
int f=AdvanceRing(writePosition,-readStart);
if(userBuffer!=null)
{
c=userBuffer;
channel.ReceivedLength=f;
}
else
c=new byte[f];
CopyFromRing(c,f);
scanPosition=writePosition;
return c;
}
return null;
}
/// <summary>
/// Contiguous free space at writePosition; e.g. with 10 slots, readStart 0 and writePosition 4, it
/// returns 5, keeping the last slot free.
/// </summary>
protected int IsWindowsPlatform()
{
int c;
if(writePosition>=readStart)
{
c=ringBuffer.Length-writePosition;
if(readStart==0)
--c;//leave at least one byte so there is 
//always a start
}
else
c=readStart-writePosition-1;
return c;
}
protected bool GetCharsetModeValue()
{
return readStart!=writePosition;
}
/**
 * Returns true if connected.
 */
protected bool IsConnectedState()
{
lock(SyncLock)
{
return state==StattorleLixed;
}
}
/**
 * Detaches any filter and closes the connection.
 */
protected void IsLegacyPlatformSecurity()
{
lock(SyncLock)
{
if(filter!=null)
{
if(state!=StateDisconnected&&state!=StateClosing)
filter.Close();
savedFilterState=filter.GetConnectionInfo();
filter=null;
filterBuffer=null;
isFilterDetached=useOwnBuffer=false;
}
OnDisconnect();
}
}
protected void IsReady()
{
// connectMode 0 is wait mode (ConnectModeWait and StateDisconnected are both 0).
if(connectMode==StateDisconnected)
DictionaryHelper.Commit(SyncLock);
channel.OnDataReceived(0);
NotifyError(null);
if(socket!=null)
NotifyConnected();
}
protected void OnError(PgpException c)
{
// Only the first error in wait mode is kept on the channel's LastError.
if(connectMode==StateDisconnected&&((SecurityProvider)channel).LastError==null)
((SecurityProvider)channel).LastError=c;
NotifyError(c);
DictionaryHelper.Commit(SyncLock);
}
/// <summary>
/// With a rate limit set, pumps the channel until the measured rate falls to the limit or below.
/// </summary>
protected void WaitForIdle()
{
long c=GetCurrentRate();
if(c<0)
return;
while(c>rateLimit)
{
((ExpectSession)channel).GetSyncLock();
c=GetCurrentRate();
}
}
/// <summary>
/// Handles c freshly received bytes: a positive count is passed to the filter or committed to the
/// ring, and zero or less marks the connection as closing. ProcessBuffer then runs, and any
/// exception is swallowed.
/// </summary>
protected void IntToString(int c)
{
try
{
if(c>0)
{
totalBytesRead+=c;
if(filter!=null)
{
if(useOwnBuffer)
{
filter.ReceiveRecordBytes(ringBuffer,readStart,c);
useOwnBuffer=false;
}
else
filter.ReceiveRecordBytes(filterBuffer,0,c);
// Filtered bytes are not committed here; decoded data comes back through WriteToBuffer or
// WriteCount.
c=0;
}
// After a detach, the raw bytes left in filterBuffer are copied into the ring as plain data, and
// the filter fields are cleared.
if(isFilterDetached)
{
if(filterBuffer!=null)
Array.Copy(filterBuffer,0,ringBuffer,writePosition,c);
else
c=0;
isFilterDetached=false;
savedFilterState=null;
filter=null;
filterBuffer=null;
}
if(filter==null) 
channel.SendRange(1,ringBuffer,writePosition,c);
writePosition=AdvanceRing(writePosition,c);
dataAvailable=true;//indicate need recv
}
else if(state!=StateDisconnected)
state=StateClosing;//signal to stop

Flush();
}
catch{}
}
/// <summary>
/// c true (Flush) also handles closing: leftover bytes are dropped and NotifyClosed fires, and
/// OnReadable is called while connected; c false only extracts messages.
/// </summary>
private void ProcessBuffer(bool c)
{
if(c&&state==StateDisconnected)
return;
// Reentrant calls, and calls from a thread other than the channel's active thread, only signal
// SyncLock and return.
if(processing||(channel.ActiveThread!=null
&&Thread.CurrentThread!=channel.ActiveThread))
{
DictionaryHelper.Commit(SyncLock);
return;
}
processing=true;
try{
object e=socket;
// Stops if a callback replaced or cleared the socket.
while(e==socket)
{
if(pendingTerminator!=-1)
{
if(!GetCharsetModeValue())//if there is nothing
break;
// A CR line end followed by LF consumes that LF too; it waits while the ring is empty, so a split
// CRLF pair still works.
if(pendingTerminator==13&&ringBuffer[scanPosition]==10)//if '\r' and '\n'
readStart=scanPosition=FindRingPosition(scanPosition,1,0);
pendingTerminator=-1;
}
if(!autoProcess)
break;
byte[] f;
// Line mode is tried first, then the delimiter, then fixed-size or whole-buffer reads; each hit
// consumes up to scanPosition and loops again.
if(GetCharsetModeValue())
{
if(GetEchoEnabled())
{
f=IsPlatformSecurityEnabled();
if(f!=null)
{
readStart=scanPosition;
channel.OnDataReceived(f==userBuffer?channel.ReceivedLength:f.Length);
NotifyLine(f,true);
continue;
}
}
if(delimiter.Length!=0)
{
bool p=false;
f=ReadDelimited(delimiter,ref p);
if(f!=null)
{
readStart=scanPosition;
channel.OnDataReceived(f==userBuffer?channel.ReceivedLength:f.Length);
NotifyLine(f,p);
continue;
}
}
f=ReadAvailable();
if(f!=null)
{
readStart=scanPosition;
channel.OnDataReceived(f==userBuffer?channel.ReceivedLength:f.Length);
NotifyLine(f,false);
continue;
}
}
// A final pass on a closing connection discards bytes that form no message, so the close can be
// reported.
if(!c||state!=StateClosing)
break;
readStart=scanPosition=writePosition;
break;
}
}finally{
processing=false;
if(isConnectPending&&clearPending&&!GetCharsetModeValue())
{
clearPending=false;
ConnectOrDisconnect(false,false);
}
}
// Closing with an empty ring tears down the connection, reports lastError once and clears it.
if(c&&state==StateClosing&&!GetCharsetModeValue())
{
IsLegacyPlatformSecurity();
NotifyClosed(lastError);
lastError=null;
}
if(c&&state==StattorleLixed)
OnReadable();
}
/// <summary>
/// Bytes per second in the current window, or -1 when unlimited; e.g. 5000 bytes over 2000 ms gives
/// 2500. A gap of over 60000 ms since lastTick starts a new window.
/// </summary>
private long GetCurrentRate()
{
lock(SyncLock)
{
long c=SystemUtils.GetUnixTimeMillis();
if(c-lastTick>60000)
{
windowStart=lastTick=c;
bytesPerWindow=0;
}
if(rateLimit<=0)
return -1;

if(c-windowStart<=0)
return 0;
if(bytesPerWindow<0)
bytesPerWindow=0;
return (long)(bytesPerWindow/((c-windowStart)/1000.0));
}
}
/// <summary>
/// Subclasses must override these hooks; the base versions throw.
/// </summary>
protected virtual bool CanRead()
{
throw new System.NotSupportedException();
}
protected virtual void BeginConnect()
{
throw new System.NotSupportedException();
}
protected virtual void OnDisconnect()
{
throw new System.NotSupportedException();
}
public virtual void OnReadable()
{
throw new System.NotSupportedException();
}
public virtual void OnWrite(byte[] c,int e,int f,int n,bool p)
{
throw new System.NotSupportedException();
}
public virtual void NotifyError(PgpException c)
{
channel.OnRemoteHostDisconnected(c);
}
public virtual void NotifyClosed(PgpException c)
{
if(channel!=null)
channel.OnSocketClosed(c);
}
public virtual void NotifyLine(byte[] c,bool e)
{
channel.OnSocketData(c,e);
}
public virtual void ReportError(PgpException c)
{
channel.OnSocketError(c);
}
public virtual void NotifyConnected()
{
channel.OnReadyToSend();
}
public virtual void NotifyWouldBlock()
{
channel.ClearSecureFlag();
}
public virtual void NotifyMessage(int c,byte[] e)
{
channel.OnBytesWritten(c,e);
}
private byte[] delimiter=SecurityProvider.EmptyBytes;
/// <summary>
/// Same as WriteToBuffer, but runs the full Flush, including close handling.
/// </summary>
public int WriteCount(byte[] c,int e,int f)
{
int n=Math.Min(f,IsWindowsPlatform());
Array.Copy(c,e,ringBuffer,writePosition,n);
channel.SendRange(1,c,e,n);
writePosition=AdvanceRing(writePosition,n);
Flush();
return n;
}
/// <summary>
/// The tag is stored after the blocking write, and SendTag later reports it with NotifyMessage.
/// </summary>
public void SendTagged(byte[] c,int e,int f,int n,int p)
{
OnWrite(c,e,f,n,true);
messageTag=p;
}
public void SendTag(byte[] c)
{
NotifyMessage(messageTag,c);
}
public void OnTimeout(PgpException c)
{
}
public void OnFlushComplete()
{
}
/// <summary>
/// The next IntToString copies filterBuffer into the ring as raw data; with c set and a flush
/// requested, the connection is also marked closing.
/// </summary>
public void SetFilterDetach(bool c)
{
lock(SyncLock)
{
isFilterDetached=true;
useOwnBuffer=false;
if(filter!=null)
{
savedFilterState=filter.GetConnectionInfo();
filter=null;
}
DictionaryHelper.Commit(SyncLock);
}
if(c&&flushRequested)
state=StateClosing;
}
public void PumpLoop()
{
((ExpectSession)channel).GetSyncLock();
}
public IConnectionState GetFilter()
{
return filter;
}
public void SetFlushRequested(bool c)
{
flushRequested=c;
}
public bool GetFlushRequested()
{
return flushRequested;
}
public void SetDiscarding(bool c)
{
discarding=c;
}
public bool GetDiscarding()
{
return discarding;
}
/// <summary>
/// The filter runs on a blocking socket with its own 20480-byte buffer; bytes already buffered are
/// handed over at once through OnReadable.
/// </summary>
public void AttachFilter(IConnectionState c)
{
socket.Blocking=true;
filterBuffer=new byte[20480];
useOwnBuffer=!dataAvailable;
isFilterDetached=false;
filter=c;
filter.AttachHandler(this);
if(dataAvailable)
{
processing=false;
OnReadable();
}
}
public void DetachFilter()
{
lock(SyncLock)
{
if(filter!=null)
{
if(discarding)
filter.Close();
else
{
savedFilterState=filter.GetConnectionInfo();
filter=null;
isFilterDetached=true;
useOwnBuffer=false;
}
}
// Pumps until IntToString clears the filter after moving its buffered bytes into the ring; the
// socket's blocking mode is then restored.
while(filter!=null)
((ExpectSession)channel).GetSyncLock();//try and copy data to buffer
}
if(socket!=null)
socket.Blocking=blockingMode;
}
public bool GetDataAvailable()
{
return dataAvailable;
}
public void SetDataAvailable(bool c)
{
dataAvailable=c;
}
}
}
