/*
 * Runs the SFTP protocol over an SSH channel. It acts as a client, and when its owner is an RUO it
 * also answers requests as a server. xP cuts incoming bytes into length-prefixed packets and
 * queues them. On the client, Qk matches each queued response to a pending ReG task by request id
 * and then advances each task's step machine. On the server, DispatchRequests passes each request
 * to a handler that replies. Public operations copy the current settings into a task through eL
 * and eC, then either return its id at once or block in ev, which calls Qk until the task reaches
 * StateDone.
 */
#pragma warning disable
using System;
using System.Collections;
using System.IO;

namespace talvoria
{
	/// <summary>
	/// Client end of the SFTP protocol, run as a subsystem of an SSH channel.
	/// Operations are queued as tasks and advanced step by step by <see cref="Qk"/>.
	/// </summary>
	internal sealed class SFtpChannel : ReC
	{
		/// <summary>
		/// Step values kept in task.s. Handlers start at 0 and most of them end by setting
		/// StateComplete (11). The shared tail of each handler then turns that into StateDone (99)
		/// and removes the task. The blocking callers f, o and ev loop until they see StateDone.
		/// </summary>
		public const int StateStart = 0;
		public const int StateDone = 99;
		/// <summary>
		/// Version values are compared against activeVersion, which eq negotiates. Several requests
		/// add version-dependent fields from version 4 on, such as the flags word in stat requests.
		/// </summary>
		public const int Version1 = 1;
		public const int Version2 = 2;
		public const int Version3 = 3;
		public const int DefaultVersion = 3;
		public const int Version4 = 4;
		public const int MaxSupportedVersion = 4;
		public const int ModeText = 1;
		public const int ModeBinary = 2;
		public const int FileTypeRegular = 1;
		public const int FileTypeDirectory = 2;
		public const int FileTypeSymlink = 3;
		public const int FileTypeSpecial = 4;
		/// <summary>
		/// These numbers match the codes carried in SFTP status replies. CheckResponse and the
		/// server handlers use the numeric values directly, for instance 2 as the accepted
		/// missing-file status in HandleExists and 8 for unsupported request types.
		/// </summary>
		public const int StatusEof = 1;
		public const int StatusNoSuchFile = 2;
		public const int StatusPermissionDenied = 3;
		public const int StatusFailure = 4;
		public const int StatusBadMessage = 5;
		public const int Version5 = 5;
		public const int FileTypeUnknown = 5;
		public const int Version6 = 6;
		public const int StatusNoConnection = 6;
		public const int LatestVersion = 6;
		public const int StatusConnectionLost = 7;
		public const int StatusOpUnsupported = 8;
		public const int StateSetStat = 9;
		public const int StateSetStatSent = 10;
		public const int StateComplete = 11;
		public const int MaxRetries = 5;
		/// <summary>
		/// CollectExpiredHandles scans as soon as handleTable holds this many entries, whatever the
		/// timer says, and it keeps widening its cutoff until no more than this many remain.
		/// </summary>
		public const int MaxHandleTableSize = 500;
		public const int DefaultExpiryInterval = 2000;

		private bool overwrite;
		private bool backslashPaths;

		/// <summary>
		/// Active version of the SFTP protocol in use. </summary>
		private int activeVersion;

		/// <summary>
		/// Transfer mode (text or binary). </summary>
		private int transferMode;

		/// <summary>
		/// Maximum number of bytes sent or requested per packet. </summary>
		private int packetSize;

		/// <summary>
		/// Set while one call to Qk is advancing tasks. A second call checks it under syncRoot and
		/// returns without processing, so two threads never step the same task at once.
		/// </summary>
		private bool processingTasks;
		/// <summary>
		/// Last id handed out by SendPacket. It is incremented before use, so the first numbered
		/// request gets 1. The init packet never consumes an id.
		/// </summary>
		private int lastRequestId;
		/// <summary>
		/// Lock taken from the owner in the constructor or from the session in xd. It guards the
		/// task and response lists and the processing flags.
		/// </summary>
		private object syncRoot;
		/// <summary>
		/// Clock value before which CollectExpiredHandles skips its scan unless the table is full.
		/// It starts at 0, so the first check scans at once.
		/// </summary>
		private long nextExpiryCheck;
		/// <summary>
		/// Holds 0 while the four length bytes of a packet are being gathered and 1 while its body
		/// is being gathered. lengthBytesRead, packetLength and packetBytesRead keep the position
		/// across calls to xP.
		/// </summary>
		private int readState;
		private byte[] lengthBuffer;
		private int lengthBytesRead;
		private int packetLength;
		private byte[] packetBuffer;
		private int packetBytesRead;
		/// <summary>
		/// Set while DispatchRequests is draining the request queue. A nested or concurrent call
		/// returns at once and leaves the new request to the running loop.
		/// </summary>
		private bool dispatchingRequests;
		/// <summary>
		/// Version agreed in HandleInit on the server side. The request handlers use it to decide
		/// which optional fields a request carries, such as stat flags or the open access mask.
		/// </summary>
		private int serverVersion;
		private RUO server;
		private ReT listener;
		private bool streamInput;
		private bool preserveTimes;
		private bool useLinkStat;
		private long startByte;
		private long maxBytes;
		private long availableSpace;
		private long totalSpace;
		/// <summary>
		/// aH returns this value when it is set. te and si clear it.
		/// </summary>
		private ReV cachedAttributes;
		private RCD localOutput;
		private RCD localInput;
		private ReV lastListedAttributes;
		/// <summary>
		/// Handle kept by dq from HandleOpenDirectory until Bs closes it. It is kept outside any
		/// task so it outlives the task that opened it.
		/// </summary>
		private byte[] directoryHandle;
		/// <summary>
		/// Decides whether SendPacket numbers outgoing requests and whether xP waits for Qk or
		/// dispatches each request at once. The second constructor sets it to false when the owner
		/// is an RUO.
		/// </summary>
		private bool isClient = true;

		/// <summary>
		/// Highest version of the SFTP protocol to request. </summary>
		private int maxVersion = 3;

		/// <summary>
		/// New-line sequence of the local file system. </summary>
		private byte[] localNewLine = RHH.w;

		/// <summary>
		/// New-line sequence of the remote file system. </summary>
		private byte[] remoteNewLine = RHH.laf;

		/// <summary>
		/// Pending tasks. </summary>
		private RCi tasks = new RCi();

		/// <summary>
		/// Queued packets received from the server. </summary>
		private RCi responses = new RCi();

		/// <summary>
		/// Time in ms an open handle stays stored without being used. </summary>
		private int handleTimeout = 5000;

		/// <summary>
		/// Open remote handles, keyed by path and direction. </summary>
		private Hashtable handleTable = new Hashtable();

		/// <summary>
		/// Language tag appended to every status reply built by SendStatus.
		/// </summary>
		private string statusLanguage = "";
		private bool resolvePaths = true;
		private bool caseSensitive = true;
		/// <summary>
		/// Copied into task.m. HandleRealPath appends it as a control byte only when it is 2 or 3,
		/// so the default 1 sends a plain realpath request.
		/// </summary>
		private int realPathControl = 1;
		private int streamTimeout = 1;

		/// <summary>
		/// Maximum number of concurrent read or write requests during a transfer. </summary>
		private int maxRequests = 8;

		private string remoteDirectory = "";
		private string remoteFile = "";
		private string localFile = "";
		private string patternSeparator = "";
		private string listingTimeZone = "";
		/// <summary>
		/// eq sends this text in an exec request instead of requesting the sftp subsystem, unless
		/// RHz.Lx(execCommand) is true.
		/// </summary>
		private string execCommand = "";

		/// <summary>
		/// Interval in ms between checks for expired handles. </summary>
		private int expiryInterval = 2000;

		/// <summary>
		/// Used without an owner. It starts as a client with a 32,768-byte packet size from q and
		/// "." as the working directory. syncRoot stays null until xd takes it from the session.
		/// </summary>
		internal SFtpChannel(string name) : base(name)
		{
			tasks.Clear();
			responses.Clear();
			handleTable.Clear();
			kep = true;
			lengthBuffer = new byte[4];
			q(32768);
			isClient = true;
			remoteDirectory = ".";
		}

		/// <summary>
		/// Built for an owner. It shares the owner's lock, becomes a server when the owner is an
		/// RUO, and keeps the owner as listener when it is a ReT. packetBuffer is only allocated by
		/// q, which sQ also calls.
		/// </summary>
		internal SFtpChannel(ReO owner, string type, string name) : base(owner, type, name)
		{
			tasks.Clear();
			responses.Clear();
			handleTable.Clear();
			kep = true;
			lengthBuffer = new byte[4];
			syncRoot = ((RHH)owner).r;
			isClient = !(owner is RUO);
			if (owner is ReT)
			{
				listener = (ReT)(object)owner;
			}
			if (owner is RUO)
			{
				server = (RUO)(object)owner;
			}
		}

		/// <summary>
		/// Sets whether existing files may be overwritten. </summary>
		public void a(bool value)
		{
			overwrite = value;
		}

		/// <summary>
		/// Sets whether remote paths use backslash separators. </summary>
		public void e(bool value)
		{
			backslashPaths = value;
		}

		/// <summary>
		/// Sets the highest SFTP protocol version to request. </summary>
		public void L(int value)
		{
			maxVersion = value;
		}

		/// <summary>
		/// Sets the file transfer mode. </summary>
		public void v(int value)
		{
			transferMode = value;
		}

		/// <summary>
		/// Sets the packet size, limited to 4,096 - 131,072 bytes, and resizes the receive buffer.
		/// </summary>
		public void q(int size)
		{
			// Clamps the size to 4,096..131,072. A value of 1,000 becomes 4,096 and a value of
			// 200,000 becomes 131,072.
			packetSize = System.Math.Max(4096, System.Math.Min(size, 131072));
			// The receive buffer is the packet size plus 256 and never less than 32,768 bytes. A
			// 131,072-byte packet size gives 131,328, while 4,096 gives 32,768.
			// EnsurePacketCapacity grows it later if a packet is larger.
			int bufferSize = System.Math.Max(packetSize + 256, 32768);
			packetBuffer = new byte[bufferSize];
		}

		/// <summary>
		/// Sets the new-line sequence of the local file system. </summary>
		public void B(byte[] value)
		{
			localNewLine = value;
		}

		/// <summary>
		/// Sets the new-line sequence of the local file system. </summary>
		public void J(string value)
		{
			localNewLine = RHz.Hf(value);
		}

		/// <summary>
		/// Sets the new-line sequence of the remote file system. </summary>
		public void g(byte[] value)
		{
			remoteNewLine = value;
		}

		/// <summary>
		/// Sets the new-line sequence of the remote file system. </summary>
		public void n(string value)
		{
			remoteNewLine = RHz.Hf(value);
		}

		/// <summary>
		/// Sets the byte position in the remote file where the transfer starts. </summary>
		public void R(long value)
		{
			startByte = value;
		}

		/// <summary>
		/// Sets the remote working directory. </summary>
		public void ta(string value)
		{
			remoteDirectory = value;
		}

		/// <summary>
		/// Sets the remote file and clears the cached attributes. </summary>
		public void te(string value)
		{
			remoteFile = value;
			cachedAttributes = null;
		}

		/// <summary>
		/// Sets the local file. </summary>
		public void tL(string value)
		{
			localFile = value;
		}

		public void tv(string value)
		{
			execCommand = value;
		}

		public void tq(bool value)
		{
			streamInput = value;
		}

		/// <summary>
		/// Sets whether file times are preserved after a transfer. </summary>
		public void tB(bool value)
		{
			preserveTimes = value;
		}

		public void tJ(bool value)
		{
			useLinkStat = value;
		}

		/// <summary>
		/// Sets whether remote paths are canonicalized by the server. </summary>
		public void tg(bool value)
		{
			resolvePaths = value;
		}

		/// <summary>
		/// Sets whether file name patterns are matched case-sensitively. </summary>
		public void tn(bool value)
		{
			caseSensitive = value;
		}

		public void tR(string value)
		{
			patternSeparator = value;
		}

		public void aP(string value)
		{
			listingTimeZone = value;
		}

		/// <summary>
		/// Sets the local stream that downloaded data is written to. </summary>
		public void at(RCD value)
		{
			localOutput = value;
		}

		/// <summary>
		/// Sets the local stream that uploaded data is read from. </summary>
		public void aa(RCD value)
		{
			localInput = value;
		}

		/// <summary>
		/// Sets the maximum number of concurrent requests during a transfer. </summary>
		public void ad(int value)
		{
			maxRequests = value;
		}

		/// <summary>
		/// Sets the maximum number of bytes to download. </summary>
		public void aS(long value)
		{
			maxBytes = value;
		}

		public void ak(int value)
		{
			streamTimeout = value;
		}

		public void ae(int value)
		{
			expiryInterval = value;
		}

		public bool L()
		{
			return overwrite;
		}

		public bool s()
		{
			return backslashPaths;
		}

		public long B()
		{
			return startByte;
		}

		public string T()
		{
			return remoteDirectory;
		}

		public string n()
		{
			return remoteFile;
		}

		public string R()
		{
			return localFile;
		}

		public long e()
		{
			return nextExpiryCheck;
		}

		public bool M()
		{
			return streamInput;
		}

		public bool c()
		{
			return preserveTimes;
		}

		public bool K()
		{
			return useLinkStat;
		}

		public bool Y()
		{
			return resolvePaths;
		}

		public bool z()
		{
			return caseSensitive;
		}

		public string sL()
		{
			return RHz.HB(localNewLine);
		}

		public string ss()
		{
			return RHz.HB(remoteNewLine);
		}

		public string sB()
		{
			return patternSeparator;
		}

		public string sF()
		{
			return listingTimeZone;
		}

		public string sT()
		{
			return execCommand;
		}

		public RCD sV()
		{
			return localOutput;
		}

		public RCD su()
		{
			return localInput;
		}

		public int sn()
		{
			return transferMode;
		}

		public int sR()
		{
			return maxRequests;
		}

		public long se()
		{
			return maxBytes;
		}

		/// <summary>
		/// Gets the free space found by the last space query. </summary>
		public long sM()
		{
			return availableSpace;
		}

		/// <summary>
		/// Gets the total space found by the last space query. </summary>
		public long sd()
		{
			return totalSpace;
		}

		public int sA()
		{
			return streamTimeout;
		}

		public int sj()
		{
			return packetSize;
		}

		public int sO()
		{
			return maxVersion;
		}

		/// <summary>
		/// Gets the active version of the SFTP protocol. </summary>
		public int sc()
		{
			return activeVersion;
		}

		/// <summary>
		/// Gets the attributes of the directory entry being listed. </summary>
		public ReV sx()
		{
			return lastListedAttributes;
		}

		public int sK()
		{
			return expiryInterval;
		}

		/// <summary>
		/// Resets the packet reader for another transaction.
		/// </summary>
		public void sQ()
		{
			// Dropping a half-read length or body means the next bytes are taken as a fresh length
			// prefix, so call this before reusing the channel for another transaction.
			readState = 0;
			lengthBuffer = new byte[4];
			lengthBytesRead = 0;
			packetLength = 0;
			// packetBuffer is cleared and then rebuilt by q with the 32,768 default, which also
			// resets packetSize to 32,768.
			packetBuffer = null;
			q(32768);
		}

		/// <summary>
		/// Clears the cached file attributes.
		/// </summary>
		public void si()
		{
			cachedAttributes = null;
		}

		/// <summary>
		/// Queues a packet received from the server.
		/// </summary>
		public void ay(iTz packet)
		{
			// xP calls this for every complete packet. The lock keeps it from racing with
			// RemoveFirstResponse in Qk or DispatchRequests.
			lock (syncRoot)
			{
				responses.T((object)packet);
			}
		}

		/// <summary>
		/// Closes and forgets the stored handle of the given path.
		/// </summary>
		public void aL(string path)
		{
			// Keys are the path with the direction appended, so the read form "True" is tried
			// before the write form "False". For "/d/f" the first lookup uses "/d/fTrue".
			if (handleTable.Count == 0)
			{
				return;
			}
			bool forReading = true;
			byte[] handle = FindHandle(path, forReading);
			if (handle == null)
			{
				forReading = false;
				handle = FindHandle(path, forReading);
			}
			if (handle == null)
			{
				return;
			}
			// The key removed uses whichever direction matched, so a handle stored for writing is
			// also dropped even though reading was tried first.
			handleTable.Remove((object)(path + forReading.ToString()));
			lock (syncRoot)
			{
				CloseHandle(handle);
			}
		}

		/// <summary>
		/// Closes and forgets the stored handle of the file in the given directory.
		/// </summary>
		public void L(string directory, string file)
		{
			// A file name that already starts with the prefix from ReN.a is used as it is. Any
			// other name is joined to directory before aL looks up its handle.
			string path = file;
			if (!path.StartsWith(ReN.a(backslashPaths, "\\"), System.StringComparison.Ordinal))
			{
				path = ReN.h(backslashPaths, directory, file);
			}
			aL(path);
		}

		private void RemoveFirstResponse()
		{
			lock (syncRoot)
			{
				responses.ky(0);
			}
		}

		/// <summary>
		/// Reads index 0 without locking. Callers always pair it with RemoveFirstResponse, and the
		/// processingTasks and dispatchingRequests flags keep each draining loop to one caller at a
		/// time.
		/// </summary>
		private iTz PeekResponse()
		{
			return (iTz)responses.v(0);
		}

		private int ResponseCount()
		{
			return responses.T();
		}

		/// <summary>
		/// Wraps the handle with a deadline of RBH.B() plus handleTimeout. The key is the path plus
		/// "True" or "False", so one file may hold a read handle and a write handle at once.
		/// </summary>
		private void StoreHandle(string path, bool forReading, byte[] handle)
		{
			ReR entry = new ReR(handle);
			entry.f = RBH.B() + handleTimeout;
			RBR.D(handleTable, path + forReading.ToString(), entry);
		}

		/// <summary>
		/// A hit pushes the deadline forward by handleTimeout, so a handle that keeps being used
		/// does not expire. A miss returns null, and the block tasks then open the file themselves.
		/// </summary>
		private byte[] FindHandle(string path, bool forReading)
		{
			ReR entry = (ReR)RBR.K((System.Collections.IDictionary)handleTable, (object)(path + forReading.ToString()));
			if (entry == null)
			{
				return null;
			}
			entry.f = RBH.B() + handleTimeout;
			return entry.u;
		}

		/// <summary>
		/// Removes stored handles that were not used in time and returns them.
		/// </summary>
		private RCi CollectExpiredHandles()
		{
			// Returns null, meaning there is nothing to close, until the next check time has come,
			// unless the table has reached MaxHandleTableSize.
			if (RBH.B() < nextExpiryCheck && handleTable.Count < MaxHandleTableSize)
			{
				return null;
			}
			// grace widens the cutoff by 500 on each pass. The first pass drops only entries past
			// their deadline; while more than 500 remain, later passes also drop entries that are
			// closer to it. With handleTimeout 5,000, an entry last used 4,200 ago survives the
			// passes at grace 0 and 500 and goes at 1,000.
			long grace = 0L;
			RCi expired = new RCi();
			do
			{
				System.Collections.IEnumerator keys = RBR.K((System.Collections.IDictionary)handleTable);
				while (keys.MoveNext())
				{
					string key = (string)keys.Current;
					ReR entry = (ReR)RBR.K((System.Collections.IDictionary)handleTable, (object)key);
					if (RBH.B() + grace > entry.f)
					{
						handleTable.Remove((object)key);
						expired.Add((object)entry.u);
					}
				}
				grace += 500L;
			} while (handleTable.Count > MaxHandleTableSize);
			// The next timed scan is due expiryInterval after this one. CloseExpiredHandles sends
			// the returned handles their close requests.
			nextExpiryCheck = RBH.B() + expiryInterval;
			return expired;
		}

		private void AddTask(ReG task)
		{
			lock (syncRoot)
			{
				tasks.GF(0, task);
			}
		}

		private ReG GetTask(int index)
		{
			return (ReG)tasks.v(index);
		}

		private void RemoveTask(ReG task)
		{
			lock (syncRoot)
			{
				tasks.kN(task);
			}
		}

		private int TaskCount()
		{
			return tasks.T();
		}

		/// <summary>
		/// Runs at the end of every Qk pass under syncRoot. Each expired handle gets its own close
		/// request, and ReleaseCloseTask consumes the reply.
		/// </summary>
		private void CloseExpiredHandles()
		{
			RCi expired = CollectExpiredHandles();
			for (int index = 0; expired != null && index < expired.T(); index++)
			{
				CloseHandle((byte[])expired.s(index));
			}
		}

		/// <summary>
		/// Sends a close request for the handle and queues a task for the response.
		/// </summary>
		private void CloseHandle(byte[] handle)
		{
			ReG task = new ReG();
			// Type 19 has no case in Qk's step switch. Qk instead hands such a task to
			// ReleaseCloseTask as soon as its reply arrives. The task starts at step 2 because the
			// request has already been sent here.
			task.G = 19;
			iTz packet = ReN.D((byte)4);
			packet.SQ(handle);
			int requestId = SendPacket(packet);
			task.p(requestId);
			task.s = 2;
			AddTask(task);
		}

		/// <summary>
		/// Splits incoming data into length-prefixed packets and queues them.
		/// </summary>
		protected internal override void xP(iTz data)
		{
			// Data may split or join packets anywhere, so the length and the body are each
			// gathered across calls. For example, a chunk of 3 bytes followed by one of 7
			// completes the length on the fourth byte and adds 6 bytes of body.
			int remaining = data.a();
			int count = 0;
			while (remaining > 0)
			{
				if (readState == 0)
				{
					count = System.Math.Min(remaining, 4 - lengthBytesRead);
					data.p(lengthBuffer, lengthBytesRead, count);
					lengthBytesRead += count;
					remaining -= count;
					if (lengthBytesRead >= 4)
					{
						// The length counts only the bytes after the four-byte prefix. A negative
						// value stops reading with error 1105 before any buffer is sized from it.
						packetLength = RHz.IK(lengthBuffer, 0);
						if (packetLength < 0)
						{
							throw new RBi(1105, "Received invalid SFTP packet length: " + packetLength.ToString() + ".");
						}
						packetBytesRead = 0;
						readState = 1;
					}
				}
				else
				{
					count = System.Math.Min(remaining, packetLength - packetBytesRead);
					EnsurePacketCapacity(packetBytesRead + count);
					data.p(packetBuffer, packetBytesRead, count);
					packetBytesRead += count;
					remaining -= count;
					if (packetBytesRead == packetLength)
					{
						iTz packet = new iTz(packetBuffer, 0, packetLength);
						packet.p();
						ay(packet);
						// On the server side each complete request is answered at once. The client
						// leaves responses queued until Qk runs.
						if (!isClient)
						{
							DispatchRequests();
						}
						lengthBytesRead = 0;
						readState = 0;
					}
				}
			}
		}

		/// <summary>
		/// Grows the receive buffer as packet data arrives, never beyond the current packet length.
		/// </summary>
		private void EnsurePacketCapacity(int required)
		{
			if (required <= packetBuffer.Length)
			{
				return;
			}
			// Growth doubles but never passes packetLength. With a 32,768-byte buffer and a
			// 100,000-byte packet, needing 40,000 gives 65,536; needing 70,000 next gives
			// min(131,072, 100,000) = 100,000. Only the bytes already read are copied.
			long grown = System.Math.Max((long)required, (long)packetBuffer.Length * 2L);
			byte[] buffer = new byte[(int)System.Math.Min(grown, (long)packetLength)];
			System.Buffer.BlockCopy(packetBuffer, 0, buffer, 0, packetBytesRead);
			packetBuffer = buffer;
		}

		/// <summary>
		/// Handles queued requests when running on the server side.
		/// </summary>
		private void DispatchRequests()
		{
			lock (syncRoot)
			{
				// A nested call, for instance from xP while a handler is sending, returns here at
				// once. The outer loop then picks up the newly queued request.
				if (dispatchingRequests)
				{
					return;
				}
				dispatchingRequests = true;
			}
			try
			{
				while (ResponseCount() > 0)
				{
					iTz request = PeekResponse();
					RemoveFirstResponse();
					if (server != null)
					{
						server.Vd(request, false);
					}
					// Dispatches on the SFTP request type in the first byte. Stat types 7, 8 and
					// 17 share one handler, and setstat types 9 and 10 share another; these
					// handlers check the type byte again to tell the forms apart.
					byte type = Sq(request);
					switch (type)
					{
						case 1:
							HandleInit(request);
							break;
						case 16:
							HandleRealPathRequest(request);
							break;
						case 11:
							HandleOpenDirRequest(request);
							break;
						case 12:
							HandleReadDirRequest(request);
							break;
						case 4:
							HandleCloseRequest(request);
							break;
						case 7:
						case 8:
						case 17:
							HandleStatRequest(request);
							break;
						case 13:
							HandleRemoveRequest(request);
							break;
						case 18:
							HandleRenameRequest(request);
							break;
						case 15:
							HandleRmDirRequest(request);
							break;
						case 14:
							HandleMkDirRequest(request);
							break;
						case 9:
						case 10:
							HandleSetStatRequest(request);
							break;
						case 3:
							HandleOpenRequest(request);
							break;
						case 5:
							HandleReadRequest(request);
							break;
						case 6:
							HandleWriteRequest(request);
							break;
						case 200:
							HandleExtendedRequest(request);
							break;
						default:
							mF().HW("Received unsupported SFTP packet type: " + Sq(request).ToString() + ".");
							// Unknown request types are logged and answered with status 8,
							// StatusOpUnsupported.
							SendStatus(request.a(), 8);
							break;
					}
				}
			}
			finally
			{
				// Reset in finally so that an exception from a handler does not leave dispatching
				// blocked for good.
				lock (syncRoot)
				{
					dispatchingRequests = false;
				}
			}
		}

		/// <summary>
		/// Hands received responses to their tasks and advances every pending task.
		/// Waits briefly when a block transfer still awaits responses.
		/// </summary>
		public override void Qk()
		{
			// Returns while mF() is null, so no task is touched and no request is sent before
			// then.
			if (mF() == null)
			{
				return;
			}
			bool finished;
			lock (syncRoot)
			{
				// When another caller is already inside, this call returns after RBR.f(syncRoot,
				// 20) without doing work. The waiting caller's own ev, f or o loop then calls Qk
				// again.
				if (processingTasks)
				{
					RBR.f(syncRoot, 20);
					return;
				}
				processingTasks = true;
			}
			finished = true;
			try
			{
				// Stage one: each queued response goes to the first task whose o accepts the id
				// read at offset 1. A response that no task claims is dropped.
				while (ResponseCount() > 0)
				{
					iTz response = PeekResponse();
					RemoveFirstResponse();
					int requestId = response.L(1);
					for (int index = 0; index < TaskCount(); index++)
					{
						ReG task = GetTask(index);
						if (task.o(requestId))
						{
							task.B(response);
							if (task.G == 19)
							{
								ReleaseCloseTask(task);
							}
							break;
						}
					}
				}
				// Stage two runs under syncRoot, so other threads cannot change the list while it
				// is walked. Walking from the last index down means that, when a handler removes
				// its own task, the indices still to visit stay valid.
				lock (syncRoot)
				{
					for (int index = TaskCount() - 1; index >= 0; index--)
					{
						ReG task = GetTask(index);
						// An error waiting in base.i is copied into every task and then cleared.
						// Handlers that start by checking task.D throw it and report it through
						// their failure path.
						if (base.i != null)
						{
							task.D = base.i;
						}
						switch (task.G)
						{
							// Block tasks return false while replies are still outstanding. Any
							// false makes Qk pause with RBR.f after the pass instead of spinning.
							case 18:
								if (!ProcessWriteBlock(task))
								{
									finished = false;
								}
								break;
							case 17:
								if (!ProcessReadBlock(task))
								{
									finished = false;
								}
								break;
							case 4:
							case 5:
								HandleUpload(task);
								break;
							case 3:
								HandleDownload(task);
								break;
							case 14:
								HandleCreateFile(task);
								break;
							case 6:
								HandleDeleteFile(task);
								break;
							case 8:
								HandleListDirectory(task);
								break;
							case 9:
								HandleMakeDirectory(task);
								break;
							case 10:
								HandleRemoveDirectory(task);
								break;
							case 7:
								HandleRename(task);
								break;
							case 12:
								HandleSetAttributes(task);
								break;
							case 20:
								HandleExists(task);
								break;
							case 13:
								HandleGetAttributes(task);
								break;
							case 21:
								HandleReadLink(task);
								break;
							case 22:
								HandleRealPath(task);
								break;
							case 16:
								HandleQuerySpace(task);
								break;
							case 23:
								HandleOpenDirectory(task);
								break;
							case 24:
								HandleOpenFile(task);
								break;
							case 25:
								HandleCloseHandle(task);
								break;
						}
					}
					base.i = null;
					CloseExpiredHandles();
				}
			}
			finally
			{
				processingTasks = false;
			}
			if (!finished)
			{
				lock (syncRoot)
				{
					RBR.f(syncRoot, 20);
				}
			}
		}

		/// <summary>
		/// Writes a block of data to a remote file and waits until it is done.
		/// </summary>
		public void f(string directory, string file, long offset, int length, byte[] data)
		{
			// Blocking form of B. It calls Qk until the task reaches StateDone. If the channel
			// closes or the connection drops, it removes the task before rethrowing.
			ReG task = B(directory, file, offset, length, data);
			try
			{
				while (task.s != StateDone)
				{
					if (mx())
					{
						throw new RBi("Channel is closed.");
					}
					if (!mF().Ay())
					{
						throw new RBi("Connection disconnected.");
					}
					Qk();
				}
			}
			catch (RBi ex)
			{
				RemoveTask(task);
				throw ex;
			}
		}

		/// <summary>
		/// Queues a task that writes a block of data to a remote file, reusing a stored handle.
		/// </summary>
		/// <param name="directory"> the remote directory </param>
		/// <param name="file"> the remote file name </param>
		/// <param name="offset"> the position in the file where to write </param>
		/// <param name="length"> the number of bytes to write </param>
		/// <param name="data"> the data to write </param>
		/// <returns> the queued task </returns>
		public ReG B(string directory, string file, long offset, int length, byte[] data)
		{
			ReG task = new ReG();
			task.G = 18;
			task.i = directory;
			task.Y = file;
			// task.P keeps the starting offset while ProcessWriteBlock advances task.t with each
			// request and counts bytes taken from data in task.d.
			task.P = task.t = offset;
			task.f = length;
			task.A = data;
			// The lookup key is directory + file with no separator, the same key ProcessWriteBlock
			// stores after opening. This lets later blocks of the same file reuse the write
			// handle.
			task.J = FindHandle(directory + file, false);
			task.s = 0;
			AddTask(task);
			return task;
		}

		/// <summary>
		/// Reads a block of data from a remote file and waits until it is done.
		/// </summary>
		/// <returns> the number of bytes read </returns>
		public int o(string directory, string file, long offset, int length, byte[] data)
		{
			ReG task = I(directory, file, offset, length, data);
			try
			{
				while (task.s != StateDone)
				{
					if (mx())
					{
						throw new RBi("Channel is closed.");
					}
					if (!mF().Ay())
					{
						throw new RBi("Connection disconnected.");
					}
					Qk();
				}
			}
			catch (RBi ex)
			{
				RemoveTask(task);
				throw ex;
			}
			// task.Q counts the bytes copied into data. It can be lower than length when an
			// end-of-file status comes back in place of data.
			return task.Q;
		}

		/// <summary>
		/// Queues a task that reads a block of data from a remote file, reusing a stored handle.
		/// </summary>
		/// <param name="directory"> the remote directory </param>
		/// <param name="file"> the remote file name </param>
		/// <param name="offset"> the position in the file where to read </param>
		/// <param name="length"> the number of bytes to read </param>
		/// <param name="data"> the buffer to read into </param>
		/// <returns> the queued task </returns>
		public ReG I(string directory, string file, long offset, int length, byte[] data)
		{
			ReG task = new ReG();
			task.G = 17;
			task.i = directory;
			task.Y = file;
			// Setting task.t and task.P to the same offset lets ProcessReadBlock measure progress
			// as task.t - task.P.
			task.P = task.t = offset;
			task.f = length;
			task.A = data;
			task.J = FindHandle(directory + file, true);
			task.s = 0;
			AddTask(task);
			return task;
		}

		/// <summary>
		/// Changes the remote working directory, relative to the current one.
		/// </summary>
		public void aF(string path)
		{
			// A null or empty path means ".", so aF(null) re-resolves the current directory.
			if (path == null || path.Length == 0)
			{
				path = ".";
			}
			// The given path is joined onto the current directory unless RHz.Lx(remoteDirectory)
			// is true.
			if (!RHz.Lx(remoteDirectory))
			{
				path = ReN.h(backslashPaths, remoteDirectory, path);
			}
			// The server resolves the joined path only while connected and with resolvePaths set.
			// AppendSlash, together with HandleRealPath's trailing separator, keeps the stored
			// directory ending in a separator. When offline, the joined path is stored as it is.
			if (mF() != null && mF().Ay() && resolvePaths)
			{
				path = CanonicalizePath(AppendSlash(path));
			}
			ta(path);
		}

		/// <summary>
		/// Cancels the pending task with the given statement id.
		/// </summary>
		public void aB(string statementId)
		{
			// Only the first task with the given statement id is marked, with error 1040. It stops
			// on the next Qk pass in handlers that check task.D first.
			lock (syncRoot)
			{
				for (int index = TaskCount() - 1; index >= 0; index--)
				{
					ReG task = GetTask(index);
					if (statementId.Equals(task.U))
					{
						task.D = new RBi(1040, "Operation has been canceled.");
						return;
					}
				}
			}
		}

		/// <summary>
		/// Creates the remote file by opening and closing it.
		/// </summary>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string am(bool queueOnly)
		{
			// eL queues the task before queueOnly is checked, so a queued task advances on later
			// Qk calls. The returned id is the one listener.QQ() supplied in eC. A waiting caller
			// gets an empty string back.
			ReG task = eL(14);
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleCreateFile(ReG task)
		{
			try
			{
				// A cancel or session error already in task.D is thrown before any request is
				// sent, so the shared catch block reports it.
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				// Steps that only send a request set advance and fall through to the next step in
				// the same call. Waiting steps call mF().p() and return while task.p() is zero,
				// and they resume on a later Qk pass. The other handlers follow the same pattern.
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							string path = task.Y;
							if (!task.Y.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								path = ReN.h(task.jwr, task.i, task.Y);
							}
							// task.G (14) is passed to ReN.g where HandleOpenFile passes 3 or 4,
							// with offset 0 and the task's mode, overwrite and separator settings.
							iTz packet = ReN.g(task.i, path, task.G, 0L, activeVersion, task.jwu, task.S, task.jwr, "\\", mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							// Only a handle reply (102) is accepted. Any status reply with a
							// non-zero code becomes error 1103 in CheckResponse.
							CheckResponse(response, 102, 0, responseId, "Open remote file");
							task.J = response.Jh();
							task.h();
							task.B();
							task.s = 7;
							advance = true;
							break;
						}
						case 7:
						{
							iTz packet = ReN.D((byte)4);
							packet.SQ(task.J);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 8;
							advance = true;
							break;
						}
						case 8:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "Close file handle");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Non-RBi exceptions are wrapped so that the listener always receives a code and a
				// message.
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			// The per-operation finish event fires only when RHz.Lx(task.U) is false. ev clears
			// task.U, so blocking callers learn the outcome from the thrown error instead.
			if (task.s == StateComplete)
			{
				if (!RHz.Lx(task.U))
				{
					int code = task.D == null ? 0 : task.D.U();
					string message = task.D == null ? "" : task.D.T();
					listener.Am(task.U, code, message, task.Y, task.i);
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Deletes the remote file.
		/// </summary>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string ax(bool queueOnly)
		{
			ReG task = eL(6);
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleDeleteFile(ReG task)
		{
			try
			{
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							string path = task.Y;
							// A name that starts with the separator prefix is treated as absolute.
							// Any other name is joined to the task's directory.
							if (!task.Y.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								path = ReN.h(task.jwr, task.i, task.Y);
							}
							iTz packet = ReN.D((byte)13);
							packet.n(path, mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "File delete");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				int code = task.D == null ? 0 : task.D.U();
				string message = task.D == null ? "" : task.D.T();
				if (!RHz.Lx(task.U))
				{
					listener.AG(task.U, code, message, task.Y, task.i);
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Renames the remote file.
		/// </summary>
		/// <param name="newName"> the new file name or path. </param>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string B(string newName, bool queueOnly)
		{
			ReG task = eL(7);
			task.jwy = newName;
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleRename(ReG task)
		{
			try
			{
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							// The new name and the old name are each resolved against the same
							// task directory unless they already start with the separator prefix.
							string target = task.jwy;
							if (!task.jwy.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								target = ReN.h(task.jwr, task.i, task.jwy);
							}
							string source = task.Y;
							if (!task.Y.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								source = ReN.h(task.jwr, task.i, task.Y);
							}
							iTz packet = ReN.D((byte)18);
							packet.n(source, mF().Ad());
							packet.n(target, mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "File rename");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				int code = task.D == null ? 0 : task.D.U();
				string message = task.D == null ? "" : task.D.T();
				if (!RHz.Lx(task.U))
				{
					listener.FZ(task.U, code, message, task.Y, task.i, task.jwy);
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Checks whether the remote file exists.
		/// </summary>
		/// <param name="queueOnly"> true to queue the check without waiting. </param>
		/// <returns> true if the file exists; false otherwise. </returns>
		public bool ai(bool queueOnly)
		{
			// With queueOnly the result is always false, because the answer only becomes available
			// once the task has run.
			ReG task = eL(20);
			if (queueOnly)
			{
				return false;
			}
			ev(task);
			return task.jwp;
		}

		private void HandleExists(ReG task)
		{
			try
			{
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							string path = task.Y;
							if (!path.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								path = ReN.h(task.jwr, task.i, path);
							}
							// Sends a stat (17) request. From version 4 on it adds a flags word of
							// 0, because those versions expect one.
							iTz packet = ReN.D((byte)17);
							packet.n(path, mF().Ad());
							if (activeVersion >= 4)
							{
								packet.SF(0);
							}
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								// Status 2 is accepted so that a missing file does not raise an
								// error. Any other failing status still throws.
								CheckResponse(response, 105, 2, responseId, "Get file properties");
								if (Sq(response) == 101)
								{
									// Offset 5 holds the status code after the type byte and
									// request id. Status 2 counts as absent; an attribute reply
									// (105) counts as present.
									task.jwp = !(response.L(5) == 2);
								}
								else
								{
									task.jwp = Sq(response) == 105;
								}
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			// No completion event is raised here. ai reads task.jwp after ev returns.
			if (task.s == StateComplete)
			{
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Gets the attributes of the remote file.
		/// </summary>
		/// <param name="queueOnly"> true to queue the request without waiting. </param>
		public ReV aH(bool queueOnly)
		{
			// A cached value is returned without sending a request. te and si clear it.
			if (cachedAttributes != null)
			{
				return cachedAttributes;
			}
			ReG task = eL(13);
			if (queueOnly)
			{
				return null;
			}
			ev(task);
			return task.jxd;
		}

		private void HandleGetAttributes(ReG task)
		{
			try
			{
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							string path = task.Y;
							if (!path.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								path = ReN.h(task.jwr, task.i, path);
							}
							// task.y, copied from useLinkStat, selects lstat (7) over stat (17),
							// so a symbolic link reports its own attributes rather than its
							// target's.
							iTz packet = ReN.D(task.y ? (byte)7 : (byte)17);
							packet.n(path, mF().Ad());
							if (activeVersion >= 4)
							{
								// From version 4 on, the flags word 65535 is sent.
								packet.SF(65535);
							}
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 105, 0, responseId, "Get file properties");
								task.jxd = new ReV(response, activeVersion);
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Sets the attributes of the remote file.
		/// </summary>
		/// <param name="attributes"> the attributes to set. </param>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string T(ReV attributes, bool queueOnly)
		{
			ReG task = eL(12);
			task.jxd = attributes;
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleSetAttributes(ReG task)
		{
			try
			{
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							// From version 4 on, the file is opened first so that the handle form,
							// fsetstat (10), can be used. Older versions go straight to the path
							// form, setstat (9).
							if (activeVersion >= 4)
							{
								task.s = 3;
							}
							else
							{
								task.s = 9;
							}
							advance = true;
							break;
						}
						case 3:
						{
							// This open takes the channel's current remoteDirectory, remoteFile,
							// startByte, mode and overwrite fields, not the copies held in the
							// task.
							iTz packet = ReN.g(remoteDirectory, remoteFile, 14, startByte, activeVersion, transferMode, overwrite, backslashPaths, "\\", mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 4;
							advance = true;
							break;
						}
						case 4:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 102, 0, responseId, "Open remote file");
							task.J = response.Jh();
							task.h();
							task.B();
							task.s = 9;
							advance = true;
							break;
						}
						case 9:
						{
							iTz packet = null;
							// task.J is only set when the open step ran, and in that case the
							// handle form is sent.
							if (task.J != null)
							{
								packet = ReN.D((byte)10);
								packet.SQ(task.J);
							}
							else
							{
								string path = ReN.h(backslashPaths, remoteDirectory, remoteFile);
								packet = ReN.D((byte)9);
								packet.n(path, AS());
							}
							// The caller's attributes are encoded in the layout of the active
							// version.
							task.jxd.n(packet, activeVersion);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = StateSetStatSent;
							advance = true;
							break;
						}
						case StateSetStatSent:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 101, 0, responseId, "Set file properties");
							task.h();
							task.B();
							// A handle opened here is closed in steps 7 and 8 before completion.
							// The path form has nothing to close.
							if (task.J != null)
							{
								task.s = 7;
								advance = true;
							}
							else
							{
								task.s = StateComplete;
							}
							break;
						}
						case 7:
						{
							iTz packet = ReN.D((byte)4);
							packet.SQ(task.J);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 8;
							advance = true;
							break;
						}
						case 8:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "Close file handle");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				int code = task.D == null ? 0 : task.D.U();
				string message = task.D == null ? "" : task.D.T();
				if (!RHz.Lx(task.U))
				{
					listener.Au(task.U, code, message, task.Y, task.i);
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Creates a remote directory, including missing parent directories.
		/// </summary>
		/// <param name="path"> the directory to create. </param>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string n(string path, bool queueOnly)
		{
			ReG task = eL(9);
			task.r = path;
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleMakeDirectory(ReG task)
		{
			try
			{
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							// An absolute path starts from "/" and a relative one from the task's
							// directory. Each part is then appended and checked in turn, so for
							// "a/b" the level "a" is checked, and created if missing, before
							// "a/b".
							string start = "";
							if (task.r.StartsWith(ReQ.khg, StringComparison.Ordinal))
							{
								start = "/";
							}
							else
							{
								start = task.i;
							}
							string[] parts = RHz.IJ(task.r, ReQ.khg);
							task.r = start;
							for (int index = 0; index < parts.Length; index++)
							{
								task.jxe.Add((object)parts[index]);
							}
							task.s = 1;
							advance = true;
							break;
						}
						case 1:
						{
							// When no parts remain, every level exists and the task completes.
							if (task.jxe.T() == 0)
							{
								task.s = StateComplete;
								break;
							}
							task.r = ReN.h(task.jwr, task.r, (string)task.jxe.s(0));
							task.jxe.ky(0);
							if (!task.r.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								task.r = ReN.h(task.jwr, task.i, task.r);
							}
							iTz packet = ReN.D((byte)17);
							packet.n(task.r, mF().Ad());
							if (activeVersion >= 4)
							{
								packet.SF(0);
							}
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 105, 2, responseId, "Get file properties");
							task.h();
							task.B();
							// An attribute reply, or a status other than 2, means this level
							// exists and the walk moves on. Status 2 leads to step 5, which
							// creates the level.
							if (Sq(response) == 101)
							{
								if (response.L(5) != 2)
								{
									task.s = 1;
								}
								else
								{
									task.s = 5;
								}
							}
							else
							{
								if (Sq(response) == 105)
								{
									task.s = 1;
								}
								else
								{
									task.s = 5;
								}
							}
							advance = true;
							break;
						}
						case 5:
						{
							iTz packet = ReN.D((byte)14);
							packet.n(task.r, mF().Ad());
							// Sends an empty attribute part, adding Sd(2) when maxVersion is 4 or
							// more.
							packet.SF(0);
							if (maxVersion >= 4)
							{
								packet.Sd(2);
							}
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 6;
							advance = true;
							break;
						}
						case 6:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 101, 0, responseId, "Make directory");
							task.h();
							task.B();
							// After a level is created, the walk continues with the next part
							// through step 1.
							task.s = 1;
							advance = true;
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				int code = task.D == null ? 0 : task.D.U();
				string message = task.D == null ? "" : task.D.T();
				if (!RHz.Lx(task.U))
				{
					listener.rV(task.U, code, message, task.i);
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Removes a remote directory.
		/// </summary>
		/// <param name="path"> the directory to remove. </param>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string R(string path, bool queueOnly)
		{
			ReG task = eL(10);
			task.r = path;
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleRemoveDirectory(ReG task)
		{
			try
			{
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							string path = "";
							// Only paths that start with ReQ.khg are used as they are. Any other
							// path is joined to the task directory.
							if (task.r.StartsWith(ReQ.khg, StringComparison.Ordinal))
							{
								path = task.r;
							}
							else
							{
								path = ReN.h(task.jwr, task.i, task.r);
							}
							iTz packet = ReN.D((byte)15);
							packet.n(path, mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "Remove directory");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				int code = task.D == null ? 0 : task.D.U();
				string message = task.D == null ? "" : task.D.T();
				if (!RHz.Lx(task.U))
				{
					listener.AV(task.U, code, message, task.r, task.i);
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Lists the remote working directory, reporting entries that match the remote file pattern.
		/// </summary>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string de(bool queueOnly)
		{
			ReG task = eL(8);
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleListDirectory(ReG task)
		{
			try
			{
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							// Step 0 just forwards to step 3. The directory opened is task.i,
							// which eC copied from the working directory.
							task.s = 3;
							advance = true;
							break;
						}
						case 3:
						{
							iTz packet = ReN.D((byte)11);
							packet.n(task.i, mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 4;
							advance = true;
							break;
						}
						case 4:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 102, 0, responseId, "Open remote directory");
							task.J = response.Jh();
							task.h();
							task.B();
							string[] names = new string[] {""};
							// After the handle arrives, the listener gets a start event through Fi
							// before any entries.
							listener.Fi(task.U, 1, "", task.Y, task.i, names);
							task.s = 1;
							advance = true;
							break;
						}
						case 1:
						{
							iTz packet = ReN.D((byte)12);
							packet.SQ(task.J);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							// Status 1, end of file, is accepted because that is how the server
							// ends a listing. Readdir requests repeat until it arrives.
							CheckResponse(response, 104, 1, responseId, "Read remote directory");
							task.h();
							task.B();
							if (Sq(response) == 104)
							{
								// Each name reply holds a count followed by that many entries. Up
								// to version 3 a long name follows each file name; later versions
								// reuse the short name for both.
								int count = response.a();
								for (int index = 0; index < count; index++)
								{
									string fileName = response.Sn(mF().Ad());
									string longName = fileName;
									if (activeVersion <= 3)
									{
										longName = response.Sn(mF().Ad());
									}
									ReV attributes = new ReV(response, activeVersion);
									// lastListedAttributes is set only while the listener handles
									// this entry, so sx() called from inside VP returns the
									// current entry's attributes.
									lastListedAttributes = attributes;
									imk entry = new imk(longName, fileName, attributes.v, attributes.jyk, attributes.m, ReN.J(attributes.b, task.l, "MM/dd/yyyy HH:mm:ss"));
									// With no remote file pattern every entry matches. When
									// task.jwx is set, RHz.NB splits task.Y by it into several
									// patterns and a match with any one of them is enough.
									// Matching honours task.jwq, copied from caseSensitive.
									bool matches = task.Y == null || task.Y.Length == 0;
									if (!matches)
									{
										if (!RHz.Lx(task.jwx))
										{
											string[] patterns = RHz.NB(task.Y, task.jwx, true);
											for (int patternIndex = 0; patternIndex < patterns.Length && !matches; patternIndex++)
											{
												matches = RBU.f(fileName, patterns[patternIndex], task.jwq);
											}
										}
										else
										{
											matches = RBU.f(fileName, task.Y, task.jwq);
										}
									}
									if (matches)
									{
										listener.VP(task.U, entry);
									}
									lastListedAttributes = null;
								}
							}
							else if (Sq(response) == 101)
							{
								task.s = 7;
								advance = true;
								break;
							}
							// After a batch of names has been passed on, the next readdir is sent
							// through step 1.
							task.s = 1;
							advance = true;
							break;
						}
						case 7:
						{
							iTz packet = ReN.D((byte)4);
							packet.SQ(task.J);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 8;
							advance = true;
							break;
						}
						case 8:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "Close file handle");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				int code = task.D == null ? 0 : task.D.U();
				string message = task.D == null ? "" : task.D.T();
				// The end event AS is sent on every completion, including failures. The finish
				// event rG follows only when RHz.Lx(task.U) is false.
				listener.AS(task.U, 1, "", task.Y, task.i);
				if (!RHz.Lx(task.U))
				{
					listener.rG(task.U, code, message, task.i);
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Resolves the target of a remote symbolic link.
		/// </summary>
		/// <param name="path"> the link to resolve. </param>
		/// <param name="queueOnly"> true to queue the request without waiting. </param>
		/// <returns> the link target. </returns>
		public string e(string path, bool queueOnly)
		{
			// The link path travels in task.i, not task.Y, and HandleReadLink returns the target
			// in task.r.
			ReG task = eL(21);
			task.i = path;
			if (queueOnly)
			{
				return "";
			}
			ev(task);
			return task.r;
		}

		private void HandleReadLink(ReG task)
		{
			try
			{
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							// Readlink needs protocol version 3 or later. Earlier versions fail
							// with error 1103 without sending anything.
							if (activeVersion < 3)
							{
								throw new RBi(1103, "Not supported for SFTP version " + activeVersion.ToString());
							}
							iTz packet = ReN.D((byte)19);
							packet.n(task.i, AS());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								// Status 5 is accepted so that it can be turned into the clearer
								// error 1106 just below.
								CheckResponse(response, 104, 5, responseId, "Read link.");
								if (response.L(5) == 5)
								{
									string message = "Cannot resolve symbol link \"" + task.i + "\": link target does not exist.";
									throw new RBi(1106, message);
								}
								// Skips the name count and reads only the first name, which is the
								// link target.
								response.a();
								task.r = response.Sn(AS());
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Opens a remote directory and keeps its handle until <see cref="Bs"/> is called.
		/// </summary>
		public void dq(string path)
		{
			ReG task = eL(23);
			task.i = path;
			ev(task);
		}

		private void HandleOpenDirectory(ReG task)
		{
			try
			{
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							iTz packet = ReN.D((byte)11);
							packet.n(task.i, AS());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 102, 0, responseId, "Open remote directory");
								// The handle is stored in directoryHandle, not in the task, so it
								// stays open after the task is removed until Bs closes it.
								directoryHandle = response.Jh();
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Opens a remote file for reading or writing and returns its handle.
		/// </summary>
		/// <param name="directory"> the remote directory. </param>
		/// <param name="file"> the remote file name. </param>
		/// <param name="forWriting"> true to open the file for writing. </param>
		public byte[] J(string directory, string file, bool forWriting)
		{
			// Returns the handle from the server without storing it in handleTable, so only dg
			// closes it.
			ReG task = eL(24);
			task.i = directory;
			task.Y = file;
			task.L = forWriting;
			ev(task);
			return task.jxc;
		}

		private void HandleOpenFile(ReG task)
		{
			try
			{
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							// task.L selects open argument 4 for writing and 3 for reading, always
							// at offset 0.
							iTz packet = ReN.g(task.i, task.Y, task.L ? 4 : 3, 0L, activeVersion, task.jwu, task.S, task.jwr, "\\", mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 102, 0, responseId, "Open remote file");
								task.jxc = response.Jh();
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Closes the directory handle opened by <see cref="dq"/>.
		/// </summary>
		public void Bs()
		{
			ReG task = eL(25);
			task.jxc = directoryHandle;
			ev(task);
			// Cleared only after ev returns normally. If closing throws, the handle stays stored.
			directoryHandle = null;
		}

		/// <summary>
		/// Closes the given remote handle.
		/// </summary>
		public void dg(byte[] handle)
		{
			ReG task = eL(25);
			task.jxc = handle;
			ev(task);
		}

		private void HandleCloseHandle(ReG task)
		{
			try
			{
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							iTz packet = ReN.D((byte)4);
							packet.SQ(task.jxc);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "Close Handle");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Queries the free and total space of the remote working directory, see <see cref="sM"/> and <see cref="sd"/>.
		/// </summary>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string dR(bool queueOnly)
		{
			ReG task = eL(16);
			task.i = remoteDirectory;
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleQuerySpace(ReG task)
		{
			try
			{
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							iTz packet = ReN.D((byte)200);
							packet.Sw("statvfs@openssh.com");
							packet.n(task.i, AS());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							try
							{
								CheckResponse(response, 201, 0, responseId, "Statvfs");
								long blockSize = response.JB();
								response.JB();
								long totalBlocks = response.JB();
								long freeBlocks = response.JB();
								response.JB();
								response.JB();
								response.JB();
								response.JB();
								response.JB();
								response.JB();
								response.JB();
								// With a 4,096-byte block size, 1,000,000 total blocks and 250,000
								// free blocks, the result is 4,096,000,000 bytes total and
								// 1,024,000,000 bytes free.
								availableSpace = freeBlocks * blockSize;
								totalSpace = totalBlocks * blockSize;
								task.s = StateComplete;
								advance = true;
								break;
							}
							catch (RBi ex)
							{
								// A failing statvfs is reported through listener.FG and keeps its
								// error in task.D. That sends the task on to step 3 to try the
								// space-available extension.
								availableSpace = totalSpace = 0L;
								listener.FG(ex.GetHashCode(), ex.T());
								task.D = ex;
							}
							task.h();
							task.B();
							if (task.D != null)
							{
								task.s = 3;
							}
							else
							{
								task.s = StateComplete;
							}
							advance = true;
							break;
						}
						case 3:
						{
							iTz packet = ReN.D((byte)200);
							// The fallback query sends the extension name "space-available" with
							// the same directory.
							packet.Sw("space-available");
							packet.n(task.i, AS());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 4;
							advance = true;
							break;
						}
						case 4:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							try
							{
								CheckResponse(response, 201, 0, responseId, "Query avaliable space");
								long bytesOnDevice = response.JB();
								long unusedBytesOnDevice = response.JB();
								long bytesAvailable = response.JB();
								long unusedBytesAvailable = response.JB();
								response.a();
								// A zero device figure falls back to the per-user one. For
								// example, unused-bytes-on-device 0 with unused-bytes-available
								// 5,000 gives availableSpace 5,000.
								availableSpace = unusedBytesOnDevice > 0L ? unusedBytesOnDevice : unusedBytesAvailable;
								totalSpace = bytesOnDevice > 0L ? bytesOnDevice : bytesAvailable;
								// Success clears the error left by the failed statvfs, so the task
								// completes normally.
								task.D = null;
							}
							catch (RBi ex)
							{
								availableSpace = totalSpace = 0L;
								task.D = ex;
							}
							task.h();
							task.B();
							task.s = StateComplete;
							advance = true;
							break;
						}
						case StateComplete:
						{
							// Both query paths reach this step through advance. An error still in
							// task.D means both queries failed, and throwing it sends the task
							// through the shared failure report.
							if (task.D != null)
							{
								throw task.D;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Downloads the remote file to the local file or output stream.
		/// </summary>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string Se(bool queueOnly)
		{
			ReG task = eL(3);
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		/// <summary>
		/// Uploads the local file or input stream to the remote file.
		/// </summary>
		/// <param name="fromStartByte"> true to write from the start byte; false to append to the remote file. </param>
		/// <param name="queueOnly"> true to return the statement id without waiting. </param>
		public string M(bool fromStartByte, bool queueOnly)
		{
			// fromStartByte selects task type 4, which opens at the start byte, instead of type 5,
			// which stats the remote file and writes after the value it reports.
			ReG task = eL(fromStartByte ? 4 : 5);
			if (queueOnly)
			{
				return task.U;
			}
			ev(task);
			return "";
		}

		private void HandleDownload(ReG task)
		{
			try
			{
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							try
							{
								// task.t is the next offset to request, starting at the start
								// byte.
								task.t = task.jww;
								// An output stream, when one is set, takes the place of the local
								// file. Only when there is none and task.q is not empty is a local
								// file checked and opened.
								if (task.u != null)
								{
									task.jwn = listener.Wb();
								}
								else if (task.q.Length > 0)
								{
									RBz local = new RBz(task.q);
									// Refuses to replace an existing local file when overwrite is
									// off and no start byte is given (1108). Refuses to resume
									// into a missing file (1107).
									if (!task.S && local.w() && task.jww == 0L)
									{
										string message = "Cannot download file: LocalFile exists and Overwrite is set to false.";
										throw new RBi(1108, message);
									}
									if (task.jww > 0L && !local.w())
									{
										string message = "Cannot download file: LocalFile does not exist and StartByte > 0";
										throw new RBi(1107, message);
									}
									try
									{
										task.u = new RCB(task.q, !task.S || task.jww > 0L);
									}
									catch (System.IO.IOException ioException)
									{
										string message = "Cannot create file: " + RBi.U(ioException);
										throw new RBi(306, message);
									}
								}
							}
							catch (RBi ex)
							{
								// On any setup error task.n() is called and its own RBi is
								// ignored, so the original error is the one reported.
								try
								{
									task.n();
								}
								catch (RBi)
								{
								}
								throw ex;
							}
							string[] names = new string[] {""};
							listener.Fi(task.U, 1, task.q, task.Y, task.i, names);
							// The shared startByte field is reset once it has been copied, so the
							// next transfer starts from 0 unless it is set again.
							startByte = 0L;
							task.s = 1;
							advance = true;
							break;
						}
						case 1:
						{
							string path = task.Y;
							if (!path.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								path = ReN.h(task.jwr, task.i, path);
							}
							iTz packet = ReN.D(task.y ? (byte)7 : (byte)17);
							packet.n(path, mF().Ad());
							if (activeVersion >= 4)
							{
								packet.SF(65535);
							}
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							// task.a takes jxd.m from the attribute reply and bounds the read
							// offsets in step 5.
							CheckResponse(response, 105, 0, responseId, "Get file properties");
							task.jxd = new ReV(response, activeVersion);
							if (task.jxd != null)
							{
								task.a = task.jxd.m;
							}
							task.h();
							task.B();
							task.s = 3;
							advance = true;
							break;
						}
						case 3:
						{
							// Opened with argument 3 at the start byte, the same argument
							// HandleOpenFile uses for reading.
							iTz packet = ReN.g(task.i, task.Y, 3, task.jww, activeVersion, task.jwu, task.S, task.jwr, "\\", mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 4;
							advance = true;
							break;
						}
						case 4:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 102, 0, responseId, "Open remote file");
							task.J = response.Jh();
							task.h();
							task.B();
							task.s = 5;
							advance = true;
							break;
						}
						case 5:
						{
							// Reads are issued while task.c() is below task.jws (maxRequests).
							// With task.I 32,768, task.a 100,000 and a start of 0, one pass sends
							// reads at 0, 32,768, 65,536 and 98,304, the last for 1,696 bytes, and
							// stops when task.t reaches 100,000. When task.a is zero, each pass
							// sends a single request.
							while (task.c() < task.jws && task.t < task.a || task.a == 0L)
							{
								int length = (int)(task.I < task.a - task.t ? task.I : task.a - task.t);
								iTz packet = ReN.T(task.J, task.t, length);
								int requestId = SendPacket(packet);
								task.t += length;
								task.p(requestId);
								if (task.a == 0L)
								{
									break;
								}
							}
							task.s = 6;
							advance = true;
							break;
						}
						case 6:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							// Status 1, end of file, is accepted and leads to closing the file in
							// step 7.
							CheckResponse(response, 103, 1, responseId, "Read remote file");
							task.h();
							task.B();
							bool[] stop = null;
							if (response.p(0) == 103)
							{
								bool limitReached = false;
								int length = response.a();
								byte[] data = response.SV(length);
								// maxBytes trims the last chunk. With a limit of 1,000 and 900
								// bytes already received, a 500-byte chunk is cut to 100 and
								// limitReached ends the transfer.
								if (task.jwv > 0L && data.Length + task.Q > task.jwv)
								{
									data = RHz.D(data, 0, (int)(task.jwv - task.Q));
									limitReached = true;
								}
								task.Q += data.Length;
								RCD output = task.u;
								if (output != null)
								{
									try
									{
										// In text mode (1), when ReN.q accepts the two new-line
										// sequences, the chunk goes through ReN.D with both of
										// them instead of being written as it is.
										if (task.jwu == 1 && ReN.q(task.jxa, task.jxb))
										{
											ReN.D(output, data, task.jxb, task.jxa);
										}
										else
										{
											output.PC(data);
										}
									}
									catch (System.IO.IOException ioException)
									{
										throw new RBi(ioException);
									}
								}
								// Progress is Q over a as a percentage, for instance 25 for 50,000
								// of 200,000, or -1 when task.a is zero. stop[0] is read back
								// after the listener call.
								int percent = task.a != 0L ? (int)((double)task.Q / (double)task.a * 100d) : -1;
								stop = new bool[] {limitReached};
								listener.V(task.U, 1, task.q, task.Y, task.i, task.Q, percent, data, stop);
							}
							else if (Sq(response) == 101 && response.L(5) == 1)
							{
								task.s = 7;
								advance = true;
								break;
							}
							// While other reads are still outstanding, this step only collects
							// replies. Once none remain, it either closes the file or starts the
							// next round in step 5.
							if (task.c() != 0)
							{
								break;
							}
							if (stop[0] || task.t == task.a)
							{
								task.s = 7;
							}
							else
							{
								task.s = 5;
							}
							advance = true;
							break;
						}
						case 7:
						{
							iTz packet = ReN.D((byte)4);
							packet.SQ(task.J);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 8;
							advance = true;
							break;
						}
						case 8:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "Close file handle");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				// task.n() runs on every completion, whether the transfer succeeded or failed.
				task.n();
				// With error 1103, the code CheckResponse uses for a failing status reply,
				// local.q() is called for the local file path.
				if (task.D != null && task.D.U() == 1103)
				{
					RBz local = new RBz(task.q);
					local.q();
				}
				listener.AS(task.U, 1, task.q, task.Y, task.i);
				// task.k, copied from preserveTimes, copies the remote times onto the local file.
				// This happens whenever attributes were read, even if the transfer later failed.
				if (task.k && task.jxd != null)
				{
					SetLocalFileTimes(task.q, task.jxd.b, task.jxd.l, task.jxd.E);
				}
				if (!RHz.Lx(task.U))
				{
					int code = task.D == null ? 0 : task.D.U();
					string message = task.D == null ? "" : task.D.T();
					listener.Fb(task.U, code, message, task.q, task.Y, task.i);
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Uploads a local file or stream, either from the start byte or appended to the remote file.
		/// </summary>
		private void HandleUpload(ReG task)
		{
			try
			{
				if (task.D != null)
				{
					throw task.D;
				}
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							long[] size = new long[1];
							RCD input = null;
							try
							{
								// Without an input stream, Res.D is given the local file, the size
								// array and the start byte. Its result becomes the input, and
								// size[0] feeds the total.
								if (task.jwz == null)
								{
									input = Res.D(task.q, size, task.jww);
								}
							}
							catch (RBi ex)
							{
								if (input != null)
								{
									try
									{
										input.tG();
									}
									catch (System.IO.IOException)
									{
									}
								}
								throw ex;
							}
							task.t = task.jww;
							// Type 4 opens at once. Type 5 first stats the remote file so the
							// write can start after the value it reports.
							if (task.G == 4)
							{
								task.s = 3;
							}
							else if (task.G == 5)
							{
								task.s = 1;
							}
							try
							{
								if (task.jwz != null)
								{
									try
									{
										if (task.jww > 0L)
										{
											task.jwz.dP(task.jww);
										}
									}
									catch (System.IO.IOException)
									{
										listener.FG(305, "Failed to skip '" + task.jww.ToString() + "' bytes for upload stream.");
									}
									task.jwn = listener.Wb();
									try
									{
										// For a caller's stream, the total is tS() plus the start
										// byte for type 4, in line with task.d, which also starts
										// at the start byte. For example, 1,000 remaining bytes
										// with start 200 gives 1,200. A failure leaves task.a as
										// it was.
										task.a = task.jwz.tS() + (task.G == 4 ? task.jww : 0L);
									}
									catch (System.Exception)
									{
									}
								}
								else
								{
									task.jwz = input;
									task.jwn = true;
									// For a local file, type 5 subtracts the start byte from
									// size[0], while type 4 keeps the full value.
									task.a = size[0] - (task.G == 4 ? 0L : task.jww);
								}
								if (task.G == 4)
								{
									task.d = task.jww;
								}
							}
							catch (RBi ex)
							{
								try
								{
									task.n();
								}
								catch (RBi)
								{
								}
								throw ex;
							}
							string[] names = new string[] {""};
							listener.Fi(task.U, 0, task.q, task.Y, task.i, names);
							// This step does not set advance, so the stat or open request waits
							// for the next Qk pass.
							break;
						}
						case 1:
						{
							string path = task.Y;
							if (!path.StartsWith(ReN.a(task.jwr, "\\"), StringComparison.Ordinal))
							{
								path = ReN.h(task.jwr, task.i, task.Y);
							}
							iTz packet = ReN.D((byte)17);
							packet.n(path, mF().Ad());
							if (activeVersion >= 4)
							{
								packet.SF(65535);
							}
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							try
							{
								CheckResponse(response, 105, 0, responseId, "Get file properties");
								task.jxd = new ReV(response, activeVersion);
							}
							catch (RBi)
							{
							}
							task.h();
							task.B();
							task.s = 3;
							advance = true;
							break;
						}
						case 3:
						{
							iTz packet = ReN.g(task.i, task.Y, task.G, task.jww, activeVersion, task.jwu, task.S, task.jwr, "\\", mF().Ad());
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 4;
							advance = true;
							break;
						}
						case 4:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 102, 0, responseId, "Open remote file");
							task.J = response.Jh();
							// For append, the write offset becomes jxd.m from the stat reply, so a
							// reply of 4,000 means writing from offset 4,000.
							if (task.G == 5 && task.jxd != null)
							{
								task.t = task.jxd.m;
							}
							startByte = 0L;
							task.h();
							task.B();
							task.s = 5;
							advance = true;
							break;
						}
						case 5:
						{
							// Step 6 is preset, so replies are collected next. The exception is an
							// input that ran dry with no writes outstanding, which moves straight
							// to closing the file.
							task.s = 6;
							while (task.c() < task.jws)
							{
								// In stream mode task.W is built from the stream timeout. An empty
								// read retries while task.W.sw(iGj.f()) is positive, so a pause in
								// the stream does not end the upload until that check fails.
								if (task.jwo && task.W == null)
								{
									task.W = new iGj().sQ(task.jwt);
								}
								task.A = new byte[task.I];
								try
								{
									int read = task.jwz.EF(task.A, 0, task.A.Length);
									if (read <= 0)
									{
										if (task.jwo && task.W.sw(iGj.f()) > 0)
										{
											continue;
										}
										if (task.c() == 0)
										{
											task.s = 7;
										}
										break;
									}
									// Each write carries the file offset task.t. The transfer mode
									// and the two new-line sequences are passed to ReN.h.
									iTz packet = ReN.h(task.J, task.t, task.A, 0, read, task.jwu, task.jxa, task.jxb);
									int requestId = SendPacket(packet);
									task.p(requestId);
									task.t += read;
									task.d += read;
								}
								catch (System.IO.IOException ioException)
								{
									throw new RBi(ioException);
								}
							}
							advance = true;
							break;
						}
						case 6:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 101, 0, responseId, "Write remote file");
							task.h();
							task.B();
							// Percent is bytes sent over the total; for example, 700 of 1,200
							// gives 58. Stream mode and a zero total report -1.
							int percent = task.a != 0L && !task.jwo ? (int)((double)task.d / (double)task.a * 100d) : -1;
							bool[] stop = new bool[1];
							listener.V(task.U, 0, task.q, task.Y, task.i, task.d, percent, task.A, stop);
							if (task.jwo)
							{
								task.W = new iGj().sQ(task.jwt);
							}
							if (task.c() != 0)
							{
								break;
							}
							// The upload ends when the listener sets stop or, outside stream mode,
							// once task.d reaches the total. In stream mode it ends only through
							// an empty read in step 5.
							if (stop[0] || task.d == task.a && !task.jwo)
							{
								task.s = 7;
							}
							else
							{
								task.s = 5;
							}
							advance = true;
							break;
						}
						case 7:
						{
							iTz packet = ReN.D((byte)4);
							packet.SQ(task.J);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 8;
							advance = true;
							break;
						}
						case 8:
						{
							if (task.p() == 0)
							{
								mF().p();
								break;
							}
							int responseId = task.K();
							iTz response = task.v();
							CheckResponse(response, 101, 0, responseId, "Close file handle");
							task.h();
							task.B();
							if (Sq(response) != 101)
							{
								break;
							}
							// With preserveTimes set, the local file's times are sent to the
							// remote file in steps 9 and 10, after the close.
							if (task.k)
							{
								task.s = 9;
								advance = true;
							}
							else
							{
								task.s = StateComplete;
							}
							break;
						}
						case 9:
						{
							iTz packet = CreateSetTimesPacket(task);
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = StateSetStatSent;
							advance = true;
							break;
						}
						case StateSetStatSent:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								CheckResponse(response, 101, 0, responseId, "Set file properties");
								task.h();
								task.B();
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				task.n();
				listener.AS(task.U, 1, task.q, task.Y, task.i);
				if (!RHz.Lx(task.U))
				{
					int code = task.D == null ? 0 : task.D.U();
					string message = task.D == null ? "" : task.D.T();
					// The finish event depends on the type: Fj for append (5) and FH for writing
					// at the start byte (4).
					if (task.G == 5)
					{
						listener.Fj(task.U, code, message, task.q, task.Y, task.i);
					}
					if (task.G == 4)
					{
						listener.FH(task.U, code, message, task.q, task.Y, task.i);
					}
				}
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		protected internal byte Sq(iTz packet)
		{
			return packet.p(0);
		}

		/// <summary>
		/// Sends a status reply.
		/// </summary>
		private void SendStatus(int requestId, int status)
		{
			// The reply carries the request id at offset 5, the status, its text from ReN.U as
			// UTF-8, and statusLanguage. On the server side SendPacket leaves that id in place.
			string message = ReN.U(status);
			iTz packet = ReN.D((byte)101);
			packet.g(5, requestId);
			packet.SF(status);
			packet.n(message, "UTF-8");
			packet.Sw(statusLanguage);
			SendPacket(packet);
		}

		/// <summary>
		/// Handles an init request and replies with the negotiated version.
		/// </summary>
		private void HandleInit(iTz request)
		{
			// A client version of zero or less is treated as 1. The answer is the smaller of the
			// client's version and maxVersion; a client offering 6 with maxVersion 3 gets 3.
			int version = request.a();
			if (version <= 0)
			{
				version = 1;
			}
			serverVersion = System.Math.Min(version, maxVersion);
			mF().HW("Negotiated SFTP protocol draft version: " + serverVersion.ToString());
			iTz reply = ReN.D((byte)2);
			reply.SF(serverVersion);
			// Only above version 3 does the reply announce the remote new-line sequence as a
			// "newline" extension.
			if (serverVersion > 3)
			{
				reply.Sw("newline");
				reply.Sw(RHz.HD(remoteNewLine));
			}
			SendPacket(reply);
		}

		private void HandleRealPathRequest(iTz request)
		{
		}

		/// <summary>
		/// Handles an open-directory request and replies with a handle or a status.
		/// </summary>
		private void HandleOpenDirRequest(iTz request)
		{
			// Each server handler reads the request id and then its arguments, and asks the server
			// object to fill the out arrays. status[0] stays 0 when no server is attached.
			int requestId = request.a();
			string path = request.Sn("UTF-8");
			string[] handle = new string[] {""};
			int[] status = new int[1];
			if (server != null)
			{
				server.QO(path, handle, status);
			}
			// Status 0 sends a handle reply (102) containing the handle string. Any other status
			// sends a status reply.
			if (status[0] == 0)
			{
				iTz reply = ReN.D((byte)102);
				reply.g(5, requestId);
				reply.Sw(handle[0]);
				SendPacket(reply);
				return;
			}
			SendStatus(requestId, status[0]);
		}

		private void HandleReadDirRequest(iTz request)
		{
		}

		/// <summary>
		/// Handles a close request.
		/// </summary>
		private void HandleCloseRequest(iTz request)
		{
			int requestId = request.a();
			string handle = request.JJ();
			int[] status = new int[1];
			if (server != null)
			{
				server.Vm(handle, status);
			}
			// The status is sent back as a status reply in every case, including 0 for success.
			SendStatus(requestId, status[0]);
		}

		private void HandleStatRequest(iTz request)
		{
			int requestId = request.a();
			string path = request.Sn("UTF-8");
			// Before version 4 stat requests carry no flags word, so 65535 is passed on.
			int flags = 65535;
			if (serverVersion > 3)
			{
				flags = request.a();
			}
			// Type 8 is the fstat form, whose string argument is a handle rather than a path.
			bool byHandle = Sq(request) == 8;
			int[] status = new int[1];
			ReV attributes = new ReV();
			if (server != null)
			{
				server.Ai(path, byHandle, flags, attributes, status);
			}
			if (status[0] == 0)
			{
				iTz reply = ReN.D((byte)105);
				reply.g(5, requestId);
				attributes.n(reply, serverVersion);
				SendPacket(reply);
				return;
			}
			SendStatus(requestId, status[0]);
		}

		private void HandleRemoveRequest(iTz request)
		{
			int requestId = request.a();
			string path = request.Sn("UTF-8");
			int[] status = new int[1];
			if (server != null)
			{
				server.VG(path, status);
			}
			SendStatus(requestId, status[0]);
		}

		private void HandleRenameRequest(iTz request)
		{
			int requestId = request.a();
			string source = request.Sn("UTF-8");
			string target = request.Sn("UTF-8");
			int flags = 0;
			// A flags word follows the two paths only above version 3.
			if (serverVersion > 3)
			{
				flags = request.a();
			}
			int[] status = new int[1];
			if (server != null)
			{
				server.rb(source, target, flags, status);
			}
			SendStatus(requestId, status[0]);
		}

		private void HandleRmDirRequest(iTz request)
		{
			int requestId = request.a();
			string path = request.Sn("UTF-8");
			int[] status = new int[1];
			if (server != null)
			{
				server.VS(path, status);
			}
			SendStatus(requestId, status[0]);
		}

		private void HandleMkDirRequest(iTz request)
		{
			int requestId = request.a();
			string path = request.Sn("UTF-8");
			ReV attributes = new ReV(request, serverVersion);
			int[] status = new int[1];
			if (server != null)
			{
				server.Qr(path, attributes, status);
			}
			SendStatus(requestId, status[0]);
		}

		private void HandleSetStatRequest(iTz request)
		{
			int requestId = request.a();
			string path = request.Sn("UTF-8");
			// Type 10 is the handle form. The string is passed as path in both forms, and byHandle
			// tells them apart.
			bool byHandle = Sq(request) == 10;
			ReV attributes = new ReV(request, serverVersion);
			int[] status = new int[1];
			if (server != null)
			{
				server.ru(path, byHandle, attributes, status);
			}
			SendStatus(requestId, status[0]);
		}

		/// <summary>
		/// Handles an open-file request and replies with a handle or a status.
		/// </summary>
		private void HandleOpenRequest(iTz request)
		{
			int requestId = request.a();
			string path = request.Sn("UTF-8");
			int access = 0;
			// From version 5 on, an access value comes before the flags.
			if (serverVersion >= 5)
			{
				access = request.a();
			}
			int flags = request.a();
			ReV attributes = new ReV(request, serverVersion);
			int[] status = new int[1];
			string[] handle = new string[] {""};
			if (server != null)
			{
				server.tl(path, access, flags, attributes, handle, status);
			}
			if (status[0] == 0)
			{
				iTz reply = ReN.D((byte)102);
				reply.g(5, requestId);
				reply.Sw(handle[0]);
				SendPacket(reply);
				return;
			}
			SendStatus(requestId, status[0]);
		}

		private void HandleReadRequest(iTz request)
		{
			int requestId = request.a();
			string handle = request.JJ();
			long offset = request.JB();
			// The length is capped at 131,072 bytes, the largest packet size q allows, so a
			// request for 1,000,000 bytes gets a 131,072-byte buffer. Only count bytes are
			// returned.
			int length = System.Math.Min(request.a(), 131072);
			int[] status = new int[1];
			byte[] data = new byte[length];
			int count = server == null ? 0 : server.Ab(handle, offset, length, data, status);
			if (status[0] == 0)
			{
				iTz reply = ReN.D((byte)103);
				reply.g(5, requestId);
				reply.R(data, 0, count);
				SendPacket(reply);
				return;
			}
			SendStatus(requestId, status[0]);
		}

		/// <summary>
		/// Handles a write request on a previously opened file.
		/// </summary>
		private void HandleWriteRequest(iTz request)
		{
			int requestId = request.a();
			string handle = request.JJ();
			long offset = request.JB();
			byte[] data = request.Jh();
			int[] status = new int[1];
			if (server != null)
			{
				server.ri(handle, data, offset, status);
			}
			SendStatus(requestId, status[0]);
		}

		private void HandleExtendedRequest(iTz request)
		{
		}

		/// <summary>
		/// Opens the remote file if needed and writes the block in up to five concurrent requests.
		/// </summary>
		/// <returns> false while responses are still awaited; true otherwise. </returns>
		private bool ProcessWriteBlock(ReG task)
		{
			bool result = true;
			if (task.s == 0)
			{
				// A handle found in handleTable skips the open and starts at step 3. Without one,
				// steps 1 and 2 open the file first.
				task.s = task.J == null ? 1 : 3;
			}
			switch (task.s)
			{
				case 1:
				{
					// Opened through ReN.s with the channel's transfer mode and argument 2, not
					// through ReN.g with the task's settings.
					iTz packet = ReN.s(task.i, task.Y, task.G, task.t, activeVersion, transferMode, 2, backslashPaths, "\\", mF().Ad());
					int requestId = SendPacket(packet);
					task.p(requestId);
					task.s = 2;
					break;
				}
				case 2:
				{
					if (task.p() == 0)
					{
						result = false;
						break;
					}
					int responseId = task.K();
					bool opened = true;
					iTz response = task.v();
					try
					{
						CheckResponse(response, 102, 0, responseId, "Open remote file");
					}
					catch (RBi ex)
					{
						// When an open fails, any stored handle for the path is closed and the
						// open is retried. The sixth failure, when task.e goes above 5, rethrows.
						opened = false;
						task.e++;
						L(task.i, task.Y);
						if (task.e > 5)
						{
							throw ex;
						}
					}
					if (opened)
					{
						task.e = 0;
						task.J = response.Jh();
					}
					task.h();
					task.B();
					if (opened)
					{
						task.s = 3;
						// The handle is stored under directory + file for writing, so the next B
						// call for this file finds it.
						StoreHandle(task.i + task.Y, false, task.J);
					}
					else
					{
						task.s = 1;
					}
					break;
				}
				case 3:
				{
					// Up to five writes are outstanding, each at most packetSize. A 100,000-byte
					// block with 32,768-byte packets takes four writes, the last one 1,696 bytes.
					while (task.c() < 5 && task.d < task.f)
					{
						try
						{
							int length = task.f - (int)task.d > packetSize ? packetSize : task.f - (int)task.d;
							iTz packet = ReN.h(task.J, task.t, task.A, (int)task.d, length, transferMode, localNewLine, remoteNewLine);
							int requestId = SendPacket(packet);
							task.t += length;
							task.d += length;
							task.p(requestId);
						}
						catch (System.IO.IOException)
						{
						}
					}
					task.s = 4;
					break;
				}
				case 4:
				{
					if (task.p() == 0)
					{
						result = false;
					}
					else
					{
						int responseId = task.K();
						// When the id from task.K() is lower than the id at offset 1 of task.v(),
						// the field Qk matches on, the step waits instead of checking the reply.
						if (responseId < task.v().L(1))
						{
							result = false;
						}
						else
						{
							iTz response = task.v();
							CheckResponse(response, 101, 0, responseId, "Write remote file");
							task.h();
							task.B();
							// The block finishes, or sends its next round, only when no writes are
							// outstanding. Removing the task at StateDone ends the wait in f.
							if (task.c() == 0)
							{
								if (task.d == task.f)
								{
									task.s = StateDone;
									RemoveTask(task);
								}
								else
								{
									task.s = 3;
								}
							}
						}
					}
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Opens the remote file if needed and reads the block in up to five concurrent requests.
		/// </summary>
		/// <returns> false while responses are still awaited; true otherwise. </returns>
		private bool ProcessReadBlock(ReG task)
		{
			bool result = true;
			if (task.s == 0)
			{
				task.s = task.J == null ? 1 : 3;
			}
			switch (task.s)
			{
				case 1:
				{
					// Opened through ReN.g with the task's offset and the channel's mode and
					// overwrite settings. Retries follow the same rule as ProcessWriteBlock.
					iTz packet = ReN.g(task.i, task.Y, task.G, task.t, activeVersion, transferMode, overwrite, backslashPaths, "\\", mF().Ad());
					int requestId = SendPacket(packet);
					task.p(requestId);
					task.s = 2;
					break;
				}
				case 2:
				{
					if (task.p() == 0)
					{
						result = false;
						break;
					}
					int responseId = task.K();
					bool opened = true;
					iTz response = task.v();
					try
					{
						CheckResponse(response, 102, 0, responseId, "Open remote file");
					}
					catch (RBi ex)
					{
						opened = false;
						L(task.i, task.Y);
						task.e++;
						if (task.e > 5)
						{
							throw ex;
						}
					}
					if (opened)
					{
						task.e = 0;
						task.J = response.Jh();
					}
					task.h();
					task.B();
					if (opened)
					{
						task.s = 3;
						StoreHandle(task.i + task.Y, true, task.J);
					}
					else
					{
						task.s = 1;
					}
					break;
				}
				case 3:
				{
					// Progress is task.t - task.P. For offset 1,000, length 50,000 and packet size
					// 32,768, reads go to 1,000 for 32,768 bytes and to 33,768 for 17,232 bytes.
					while (task.c() < 5 && task.t - task.P < task.f)
					{
						int length = (int)(packetSize < task.f + task.P - task.t ? packetSize : task.f + task.P - task.t);
						iTz packet = ReN.T(task.J, task.t, length);
						int requestId = SendPacket(packet);
						task.t += length;
						task.p(requestId);
					}
					task.s = 4;
					break;
				}
				case 4:
				{
					if (task.p() == 0)
					{
						result = false;
					}
					else
					{
						int responseId = task.K();
						if (responseId < task.v().L(1))
						{
							result = false;
						}
						else
						{
							iTz response = task.v();
							CheckResponse(response, 103, 1, responseId, "Read remote file");
							// Data is copied into the caller's buffer at task.Q, so chunks land in
							// the order in which their replies are handled.
							if (response.p(0) == 103)
							{
								int length = response.a();
								response.p(task.A, task.Q, length);
								task.Q += length;
							}
							task.B();
							task.h();
							if (task.c() == 0)
							{
								// An end-of-file status adds no data, so the requests issued also
								// count toward completion: t - P == f ends the task even when Q is
								// short.
								if (task.Q == task.f || task.t - task.P == task.f)
								{
									task.s = StateDone;
									RemoveTask(task);
								}
								else
								{
									task.s = 3;
								}
							}
						}
					}
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Adds a "/" at the end of the path if there is none.
		/// </summary>
		private string AppendSlash(string path)
		{
			// "/home/u" becomes "/home/u/". A path that already ends in "/", or for which RHz.Lx
			// is true, is returned as it is.
			if (!RHz.Lx(path) && !path.EndsWith("/", StringComparison.Ordinal))
			{
				return path + "/";
			}
			return path;
		}

		/// <summary>
		/// Lets the server normalize a path.
		/// </summary>
		/// <returns> the normalized path </returns>
		private string CanonicalizePath(string path)
		{
			// Runs a realpath task to completion through ev. HandleRealPath writes the resolved
			// path back into task.i, which is returned.
			ReG task = eL(22);
			task.i = path;
			ev(task);
			return task.i;
		}

		private void HandleRealPath(ReG task)
		{
			try
			{
				bool advance = true;
				while (advance)
				{
					advance = false;
					switch (task.s)
					{
						case 0:
						{
							iTz packet = ReN.D((byte)16);
							packet.n(task.i, mF().Ad());
							// The control byte is added only for the values 2 or 3. Any other
							// value sends the bare request.
							if (task.m == 2 || task.m == 3)
							{
								packet.Sp((byte)task.m);
							}
							int requestId = SendPacket(packet);
							task.p(requestId);
							task.s = 2;
							advance = true;
							break;
						}
						case 2:
						{
							if (task.p() == 0)
							{
								mF().p();
							}
							else
							{
								int responseId = task.K();
								iTz response = task.v();
								// Status 2 is accepted so that a missing path produces the clearer
								// error 1106 just below.
								CheckResponse(response, 104, 2, responseId, "Canonicalize path");
								task.h();
								task.B();
								if (response.L(5) == 2)
								{
									string message = "Cannot resolve path \"" + task.i + "\": path does not exist.";
									throw new RBi(1106, message);
								}
								response.a();
								task.i = response.Sn(mF().Ad());
								// The resolved path always ends with ReQ.khg, so directories
								// stored by aF and xd end in a separator.
								if (!task.i.EndsWith(ReQ.khg, StringComparison.Ordinal))
								{
									task.i += ReQ.khg;
								}
								task.s = StateComplete;
							}
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (ex is RBi)
				{
					task.D = (RBi)ex;
				}
				else
				{
					task.D = new RBi(ex);
				}
				listener.Ad(task.U, task.D.U(), task.D.T(), task.q, task.Y);
				task.s = StateComplete;
			}
			if (task.s == StateComplete)
			{
				task.s = StateDone;
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Finishes a task that closed an expired handle once its response has arrived.
		/// </summary>
		private void ReleaseCloseTask(ReG task)
		{
			// Qk calls this right after handing over the reply. When the task is at step 2 and
			// task.p() is not zero, the reply is checked and the task removed, and a failing
			// status throws from Qk.
			if (task.s == 2 && task.p() != 0)
			{
				iTz response = task.v();
				CheckResponse(response, 101, 0, task.K(), "Close file handle");
				task.h();
				task.B();
				RemoveTask(task);
			}
		}

		/// <summary>
		/// Builds a request that sets the remote file times from the local file.
		/// </summary>
		private iTz CreateSetTimesPacket(ReG task)
		{
			iTz packet = null;
			try
			{
				// From version 4 on, the handle form (10) is used with task.J. Older versions
				// address the file by path under the channel's remoteDirectory.
				if (activeVersion >= 4)
				{
					packet = ReN.D((byte)10);
					packet.SQ(task.J);
				}
				else
				{
					string path = ReN.h(backslashPaths, remoteDirectory, task.Y);
					packet = ReN.D((byte)9);
					packet.n(path, mF().Ad());
				}
				ReV attributes = new ReV();
				RBz local = new RBz(task.q);
				// The attribute block gets flag value 56 and three times read from the local file.
				// Any failure is reported through listener.FG with code 1100, and the packet as
				// built so far is returned.
				attributes.I(56);
				attributes.QJ(local.v());
				attributes.g(local.c());
				attributes.n(local.o());
				attributes.n(packet, activeVersion);
			}
			catch (System.Exception ex)
			{
				listener.FG(1100, "Failed to set remote file times. (" + RBi.U(ex) + ")");
			}
			return packet;
		}

		/// <summary>
		/// Sets the times of a local file.
		/// </summary>
		private void SetLocalFileTimes(string path, long modified, long accessed, long created)
		{
			RBz local = new RBz(path);
			// Each time is applied only when it is positive. Each failure is reported separately
			// with code 1100 and does not stop the others.
			if (modified > 0L)
			{
				try
				{
					local.p(modified);
				}
				catch (System.Exception)
				{
					listener.FG(1100, "Failed to set last modified time. (file: " + path + ")");
				}
			}
			if (accessed > 0L)
			{
				try
				{
					local.K(accessed);
				}
				catch (System.Exception)
				{
					listener.FG(1100, "Failed to set last accessed time. (file: " + path + ")");
				}
			}
			if (created > 0L)
			{
				try
				{
					local.h(created);
				}
				catch (System.Exception)
				{
					listener.FG(1100, "Failed to set creation time. (file: " + path + ")");
				}
			}
		}

		/// <summary>
		/// Sends a packet, assigning a new request id on the client side.
		/// </summary>
		/// <returns> the request id </returns>
		private int SendPacket(iTz packet)
		{
			lock (syncRoot)
			{
				// Keeps calling mF().p() until mF().QE() holds, before anything is written.
				while (!mF().QE())
				{
					if (mF() != null)
					{
						mF().p();
					}
				}
			}
			int requestId = 0;
			try
			{
				// The length prefix does not count its own four bytes, so a 13-byte packet gets a
				// length of 9.
				packet.g(0, packet.B() - 4);
				// The client numbers every packet except init (type byte 1 at offset 4), whose
				// offset 5 holds the version instead of an id. Ids start at 1 and go up by one.
				if (isClient && packet.p(4) != 1)
				{
					requestId = ++lastRequestId;
					packet.g(5, requestId);
				}
				c(packet.q(), 0, packet.B());
			}
			finally
			{
				// In finally, the packet goes to mF() or to the server with true, even when
				// sending threw, and RBR.s is then called on syncRoot.
				if (isClient)
				{
					if (mF() is ReB)
					{
						((ReB)mF()).h(packet, true);
					}
					else
					{
						((ROC)mF()).w(packet, true);
					}
				}
				else if (server != null)
				{
					server.Vd(packet, true);
				}
				lock (syncRoot)
				{
					RBR.s(syncRoot);
				}
			}
			// Server-side sends and init return 0. For server-side replies, the caller has already
			// written the id.
			return requestId;
		}

		/// <summary>
		/// Checks the id, type and status of a response and throws if it is not the expected one.
		/// </summary>
		/// <param name="acceptedStatus"> an error status that is accepted, or -1 to skip the type and status check. </param>
		private void CheckResponse(iTz response, int expectedType, int acceptedStatus, int expectedId, string operation)
		{
			response.T();
			int type = response.p();
			try
			{
				// A version reply (2) has no request id, so the id check is skipped for it.
				if (type != 2)
				{
					int responseId = response.a();
					if (responseId != expectedId)
					{
						string message = operation + " failed: received invalid response from server (expected response id " + expectedId.ToString() + "; received " + responseId.ToString() + ").";
						throw new RBi(1105, message);
					}
				}
				if (acceptedStatus != -1)
				{
					if (type == 101)
					{
						int status = response.a();
						// Status 0 always passes, and one other status may be accepted. A rejected
						// status becomes error 1103 with a message such as "File delete failed
						// [3]: " followed by the server's text, ending in a full stop.
						if (status != 0 && status != acceptedStatus)
						{
							string text = null;
							// Above version 2 the message text is read from the status reply. For
							// older versions it comes from ReN.U.
							if (activeVersion > 2)
							{
								text = response.Sn(mF().Ad());
							}
							else
							{
								text = ReN.U(status);
							}
							string message = operation + " failed [" + status.ToString() + "]";
							if (text != null && text.Length > 0)
							{
								message = message + ": " + text;
							}
							if (!message.EndsWith(".", StringComparison.Ordinal))
							{
								message += ".";
							}
							throw new RBi(1103, message);
						}
					}
					else if (type != expectedType)
					{
						string message = operation + " failed: received invalid response from server (expected response type " + expectedType.ToString() + "; received " + type.ToString() + ").";
						throw new RBi(1105, message);
					}
				}
				while (mb() <= 0L)
				{
					if (mF() != null)
					{
						mF().p();
					}
				}
			}
			finally
			{
				// The response is passed on in finally whether or not a check failed.
				if (isClient)
				{
					if (mF() is ReB)
					{
						((ReB)mF()).h(response, false);
					}
					else
					{
						((ROC)mF()).w(response, false);
					}
				}
				else if (server != null)
				{
					server.Vd(response, false);
				}
			}
		}

		/// <summary>
		/// Starts the SFTP subsystem on the session and resolves the initial remote directory.
		/// </summary>
		public override void xd(ReB session)
		{
			base.xd(session);
			// From here on, the session is the listener and its lock becomes syncRoot. Tasks,
			// responses and handles left from earlier are dropped.
			listener = session;
			syncRoot = ((RHH)session).r;
			session.D("UTF-8");
			tasks.Clear();
			responses.Clear();
			handleTable.Clear();
			eq(session);
			// When the start directory cannot be resolved, the error keeps its code but its
			// message names the directory.
			if (resolvePaths)
			{
				try
				{
					remoteDirectory = CanonicalizePath(AppendSlash(remoteDirectory));
				}
				catch (RBi ex)
				{
					string message = "Could not resolve initial remote path \"" + remoteDirectory + "\": " + ex.T();
					throw new RBi(ex.U(), message);
				}
			}
		}

		/// <summary>
		/// Creates and queues a task of the given type with the current settings.
		/// </summary>
		public ReG eL(int type)
		{
			// The task is queued at once, before any caller decides whether to wait, so it starts
			// moving on the next Qk call from any thread.
			ReG task = new ReG();
			task.G = type;
			eC(task);
			AddTask(task);
			return task;
		}

		/// <summary>
		/// Processes tasks until the given task is done; throws its error if it failed.
		/// </summary>
		public void ev(ReG task)
		{
			// Clearing the id keeps the handlers' finish events, which are guarded by
			// RHz.Lx(task.U), from firing for blocking calls.
			task.U = "";
			try
			{
				while (task.s != StateDone)
				{
					if (mx())
					{
						throw new RBi("Channel is closed.");
					}
					if (!mF().Ay())
					{
						throw new RBi("Connection disconnected.");
					}
					Qk();
				}
			}
			catch (RBi ex)
			{
				RemoveTask(task);
				throw ex;
			}
			// A task that ended with an error in task.D is rethrown here. RemoveTask runs again
			// first.
			if (task.D != null)
			{
				RemoveTask(task);
				throw task.D;
			}
		}

		/// <summary>
		/// Copies the current settings into a task.
		/// </summary>
		public void eC(ReG task)
		{
			// Settings are copied so that later setter calls do not change a queued task.
			// localOutput and localInput are shared as references, not copied.
			task.jwo = streamInput;
			task.jwq = caseSensitive;
			task.S = overwrite;
			task.k = preserveTimes;
			task.jwr = backslashPaths;
			task.y = useLinkStat;
			task.w = maxVersion;
			task.I = packetSize;
			task.jws = maxRequests;
			task.jwt = streamTimeout;
			task.jwu = transferMode;
			task.jwv = maxBytes;
			task.jwx = patternSeparator;
			task.l = listingTimeZone;
			task.q = localFile;
			task.jww = startByte;
			task.m = realPathControl;
			task.i = remoteDirectory;
			task.Y = remoteFile;
			task.u = localOutput;
			task.jwz = localInput;
			task.jxa = localNewLine;
			task.jxb = remoteNewLine;
			task.s = 0;
			task.U = listener.QQ();
		}

		/// <summary>
		/// Requests the sftp subsystem (or the configured command) and negotiates the protocol version.
		/// </summary>
		protected internal void eq(Rel session)
		{
			session.YN(this, null);
			try
			{
				// An exec command takes the place of the sftp subsystem request. If the request
				// throws, a shell request is tried instead.
				if (!RHz.Lx(execCommand))
				{
					session.e((ReU)this, "exec", execCommand);
				}
				else
				{
					session.e((ReU)this, "subsystem", "sftp");
				}
			}
			catch (RBi)
			{
				session.HW("Request for sftp subsystem failed; attempting fallback.");
				session.e((ReU)this, "shell", (string)null);
			}
			// The init packet carries maxVersion and no request id, so SendPacket returns 0 for
			// it.
			iTz packet = ReN.D((byte)1);
			packet.SF(maxVersion);
			int requestId = SendPacket(packet);
			// The reply is read straight off the response queue, before Qk handles any task.
			while (ResponseCount() == 0)
			{
				((iGH)session).p();
			}
			iTz response = PeekResponse();
			RemoveFirstResponse();
			CheckResponse(response, 2, 0, requestId, "FXP initialization");
			// The active version is the lower of the server's version and maxVersion. A server
			// offering 6 with maxVersion 3 gives 3.
			activeVersion = response.a();
			activeVersion = System.Math.Min(maxVersion, activeVersion);
			if (activeVersion > 3)
			{
				// Above version 3 the remaining name/value pairs are scanned, and a "newline"
				// extension sets remoteNewLine.
				while (response.J() < response.B())
				{
					string name = response.JJ();
					string value = response.JJ();
					if (name.Equals("newline"))
					{
						remoteNewLine = RHz.Hf(value);
						break;
					}
				}
			}
			session.HW("Negotiated SFTP protocol draft version: " + activeVersion.ToString());
			base.A = true;
		}
	}
}
#pragma warning restore
