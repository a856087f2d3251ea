/*
 * Runs an SFTP client on top of an SSH connection, with every operation funnelled through Execute
 * as a numbered action: 1 connects, 3 downloads, 4 and 5 upload, 8 lists a directory, and other
 * numbers cover deletes, renames, directories, attributes, hashing and space queries. Requests are
 * built with ReN helpers and written by SendPacket, which stamps the length and a fresh requestId.
 * Replies are matched by p, which takes packets from incomingPackets after Vk has rebuilt them
 * from channel data. Shared state is guarded by locking ((RHH)this).r, and only one action may run
 * at a time. When useSessionChannel is set, most public calls go to a separate session-channel
 * object instead, and its callbacks are re-raised here as the events sent to the RUe owner.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace talvoria
{
	/// <summary>
	/// The channel callbacks near the end of the class take events from the session channel, which
	/// receives this object through eq in EnsureSessionChannel, and pass them on through this
	/// object's own event methods.
	/// </summary>
	internal sealed class ROC : Rel, ReT
	{
		public const int r = 1;

		public const int i = 2;

		public const int jsx = 3;

		/// <summary>
		/// Same text as the algorithm list CheckFileHash sends when RHH.lak is false; jsy below,
		/// without md5, matches the list sent when RHH.lak is true.
		/// </summary>
		public const string k = "sha256,sha224,sha384,sha512,sha1,md5";

		public const string jsy = "sha256,sha224,sha384,sha512,sha1";

		public const int E = 1;

		/// <summary>
		/// Names for the per-transfer state numbers passed to jve.p and compared with jve.f() in
		/// DownloadAsync and UploadAsync, which use the bare numbers: 0 sends a stat, 2 awaits it,
		/// 3 sends the open, 4 awaits the handle, 5 moves data, 6 sends the close, 7 awaits it, 8
		/// and 9 set remote times, and 10 ends the transfer; 1 is set on transfers whose q() is
		/// already true.
		/// </summary>
		private const int StateQueryAttributes = 0;

		private const int StateRemoved = 1;

		private const int StateAwaitAttributes = 2;

		private const int StateOpen = 3;

		private const int StateAwaitOpen = 4;

		private const int StateTransfer = 5;

		private const int StateClose = 6;

		private const int StateAwaitClose = 7;

		private const int StateSetAttributes = 8;

		private const int StateAwaitSetAttributes = 9;

		private const int StateDone = 10;

		/// <summary>
		/// The code tests m &gt;= 4 with the literal wherever a packet gains version-4 fields, such
		/// as the attribute flags word on stat requests.
		/// </summary>
		private const int ExtendedProtocolVersion = 4;

		/// <summary>
		/// Negotiated protocol version, the lower of protocolVersion and the server's reply to the
		/// init packet; it stays 0 until action 1 completes and selects packet layouts throughout.
		/// </summary>
		public int m;

		/// <summary>
		/// 0 or 1, enforced by K; with 1, line endings are converted between localEol and serverEol
		/// as data moves.
		/// </summary>
		private int transferMode;

		/// <summary>
		/// Set while SendPacket owns the channel, so concurrent senders wait; both flags are
		/// changed only under the shared lock.
		/// </summary>
		private bool sending;

		private bool waitingForResponse;

		/// <summary>
		/// Set once by tk and cleared when Execute starts an action; CheckInterrupted turns it into
		/// error 301, and the async transfer loops use it to wind transfers down.
		/// </summary>
		private bool interrupted;

		/// <summary>
		/// Status code of the most recent status reply read by p; callers that accept a non-zero
		/// status (1, 2 or 5) read it after SendAndReceive to tell that case apart.
		/// </summary>
		private int lastStatusCode;

		private int lastResponseId;

		/// <summary>
		/// 0 means idle; Execute refuses a new action while this is non-zero, and OpenTransfer and
		/// ReN.g also use it as the open mode.
		/// </summary>
		private int currentAction;

		/// <summary>
		/// The channel every SendPacket write goes to; it is opened only by action 1.
		/// </summary>
		private ReU sftpChannel;

		private RCD downloadTarget;

		private RCD uploadSource;

		/// <summary>
		/// Resume offset for the next single transfer; transfer setup resets it to 0 so it applies
		/// once.
		/// </summary>
		private long startByte;

		/// <summary>
		/// Byte cap copied into each transfer's S field; downloads trim the chunk that would pass
		/// it, and a value of 0 or less disables the cap.
		/// </summary>
		private long transferredDataLimit;

		/// <summary>
		/// Chunk size for reads and writes, kept in the 4096 to 131072 range by w(int).
		/// </summary>
		private int maxFileData;

		/// <summary>
		/// Reassembly state for Vk: the 4-byte length prefix, the announced body length, the body
		/// buffer and how much of each has arrived, with readState 0 while collecting the prefix
		/// and 1 while collecting the body.
		/// </summary>
		private byte[] lengthBuffer;

		private int lengthBytesRead;

		private int packetLength;

		private byte[] packetBuffer;

		private int packetBytesRead;

		private int readState;

		/// <summary>
		/// Incremented by SendPacket for every packet except type 1, so after a send it holds the
		/// id that the matching reply must carry.
		/// </summary>
		private int requestId;

		/// <summary>
		/// Cached attributes of remoteFile; cleared whenever remoteFile or the GetSymLinkAttrs
		/// choice changes so CB fetches them again.
		/// </summary>
		private ReV fileAttributes;

		private bool overwrite;

		private bool allowBackslashInName;

		private bool preserveFileTime;

		private RUe eventSink;

		/// <summary>
		/// When true, an upload that reads no data keeps waiting instead of closing until the timer
		/// built from realTimeUploadAgeLimit runs out; the timer restarts after each acknowledged
		/// write.
		/// </summary>
		private bool realTimeUpload;

		/// <summary>
		/// Filled by QuerySpaceInfo or from the session channel, and read back through the
		/// FreeSpace and TotalSpace settings.
		/// </summary>
		private long freeSpace;

		private long totalSpace;

		/// <summary>
		/// Created lazily by EnsureSessionChannel; action 1 drops the reference, and Qr replaces it
		/// in session-channel mode.
		/// </summary>
		private Rei sessionChannel;

		/// <summary>
		/// When true, Execute records an action's error in lastError and raises the error event but
		/// does not throw.
		/// </summary>
		private bool ignoreErrors;

		/// <summary>
		/// Selects the link-level stat (packet type 7) over the plain stat (type 17) when
		/// attributes are fetched.
		/// </summary>
		private bool getSymLinkAttrs;

		/// <summary>
		/// Routes most public operations to sessionChannel instead of the packet code in this
		/// class.
		/// </summary>
		private bool useSessionChannel;

		private RBi lastError;

		private bool openingChannel;

		private bool useServerFileTime;

		/// <summary>
		/// Attributes of the directory entry being reported; ListDirectory sets it just before
		/// raising the entry event and clears it afterwards, so the Attr settings return values
		/// only while that event is being handled.
		/// </summary>
		private ReV currentEntryAttributes;

		/// <summary>
		/// Version offered in the init packet; the one actually used is in m.
		/// </summary>
		private int protocolVersion = 3;

		/// <summary>
		/// When true, remote directory paths are sent through the realpath request and stored in
		/// absolute form with a trailing separator.
		/// </summary>
		private bool resolveRealPath = true;

		/// <summary>
		/// Base directory that relative names are joined onto with ReN.h.
		/// </summary>
		private string remotePath = "";

		/// <summary>
		/// File name for single-file operations; ListDirectory also uses it as the file mask to
		/// filter entries.
		/// </summary>
		private string remoteFile = "";

		/// <summary>
		/// Argument of the running action; Execute clears it afterwards unless the action was 1.
		/// </summary>
		private string operationPath = "";

		private string localFile = "";

		private bool ignoreFileMaskCasing = true;

		private RCi incomingPackets = new RCi();

		/// <summary>
		/// RHH.kzw serves as the no-handle value; CloseHandle skips it and LA restores it after
		/// closing.
		/// </summary>
		private byte[] directoryHandle = RHH.kzw;

		private string fileTimeFormat = "";

		private RCi directoryEntries = new RCi();

		private bool asyncTransfer = true;

		/// <summary>
		/// Passed to each async transfer through jve.v before its first request.
		/// </summary>
		private int maxOutstandingPackets = 8;

		/// <summary>
		/// Both are byte forms of line endings; SetLocalEol and SetServerEol convert from text with
		/// RHz.Hf, and action 1 may replace serverEol with the server's newline extension.
		/// </summary>
		private byte[] serverEol = RHH.laf;

		private byte[] localEol = RHH.w;

		/// <summary>
		/// When false, CheckInterrupted returns immediately and never throws 301.
		/// </summary>
		private bool checkInterrupt = true;

		private int realTimeUploadAgeLimit = 1;

		/// <summary>
		/// Flat list of alternating entries, remote name then local name, added by I(string,
		/// string); transfers consume two entries at a time.
		/// </summary>
		private RCi transferQueue = new RCi();

		/// <summary>
		/// Upper bound on transfers opened at once from transferQueue.
		/// </summary>
		private int simultaneousTransferLimit = 5;

		/// <summary>
		/// Only the values 2 and 3 are appended as a control byte to realpath requests; any other
		/// value sends the path alone.
		/// </summary>
		private int realPathControlFlag = 1;

		private int channelInterval = 2000;

		/// <summary>
		/// Names compared in et against entry.U(), after lowering each configured name with the
		/// invariant culture; matching entries are not listed.
		/// </summary>
		private string[] ignoredEntries = new string[0];

		/// <summary>
		/// When non-empty, remoteFile and excludeFileMask are each split on it into several masks
		/// in ListDirectory.
		/// </summary>
		private string fileMaskDelimiter = "";

		private string excludeFileMask = "";

		/// <summary>
		/// When non-empty, action 1 sends an exec request with this text instead of asking for the
		/// sftp subsystem.
		/// </summary>
		private string sftpServerExec = "";

		/// <summary>
		/// When true, Execute runs action 1 first if an action needs a connection and Ay() is
		/// false; otherwise it throws.
		/// </summary>
		private bool autoRtorlelix = true;

		/// <summary>
		/// When false, EnsureTrailingSlash leaves paths unchanged.
		/// </summary>
		private bool normalizeRemotePath = true;

		/// <summary>
		/// Chooses stat requests over a directory scan in GetRemoteAttributes, and makes async
		/// downloads start by fetching attributes (state 0) rather than opening at once (state 3).
		/// </summary>
		private bool useFxpStat = true;

		/// <summary>
		/// The owner becomes the event sink only when it is an RUe; any other owner leaves events
		/// unsent.
		/// </summary>
		public ROC(object owner, object listener) : base(owner, listener)
		{
			if (owner is RUe)
			{
				eventSink = (RUe)owner;
			}
			ResetState();
			iN(false);
		}

		/// <summary>
		/// Restores default settings and clears protocol and reassembly state; excludeFileMask,
		/// sftpServerExec, useFxpStat, normalizeRemotePath, useSessionChannel, sessionChannel and
		/// ignoreErrors are among the fields it leaves as they are.
		/// </summary>
		private void ResetState()
		{
			m = 0;
			protocolVersion = 3;
			transferMode = 0;
			sending = false;
			waitingForResponse = false;
			interrupted = false;
			lastStatusCode = 0;
			lastResponseId = 0;
			currentAction = 0;
			sftpChannel = null;
			resolveRealPath = true;
			remotePath = "";
			remoteFile = "";
			operationPath = "";
			localFile = "";
			ignoreFileMaskCasing = true;
			startByte = 0L;
			transferredDataLimit = 0L;
			maxFileData = 0;
			freeSpace = 0L;
			totalSpace = 0L;
			lengthBuffer = null;
			lengthBytesRead = 0;
			packetLength = 0;
			packetBuffer = null;
			packetBytesRead = 0;
			incomingPackets = new RCi();
			readState = 0;
			requestId = 0;
			directoryHandle = RHH.kzw;
			fileAttributes = null;
			fileTimeFormat = "";
			directoryEntries = new RCi();
			overwrite = false;
			allowBackslashInName = false;
			asyncTransfer = true;
			preserveFileTime = false;
			maxOutstandingPackets = 8;
			serverEol = RHH.laf;
			localEol = RHH.w;
			realTimeUpload = false;
			checkInterrupt = true;
			realTimeUploadAgeLimit = 1;
			transferQueue = new RCi();
			simultaneousTransferLimit = 5;
			realPathControlFlag = 1;
			ignoredEntries = new string[0];
			fileMaskDelimiter = "";
			// Streams handed in by sl and sV are closed here; an IOException on close is ignored
			// so the reset always completes.
			if (downloadTarget != null)
			{
				try
				{
					downloadTarget.tG();
				}
				catch (IOException)
				{
				}
				downloadTarget = null;
			}
			if (uploadSource != null)
			{
				try
				{
					uploadSource.tG();
				}
				catch (IOException)
				{
				}
				uploadSource = null;
			}
			// Allocated after the earlier null so a reset instance can take the next 4-byte length
			// prefix at once.
			lengthBuffer = new byte[4];
			((iGH)this).D(true);
			M(true);
			// Sets maxFileData to 32768 and allocates a 33024-byte reassembly buffer (32768 +
			// 256).
			w(32768);
			D("UTF-8");
		}

		/// <summary>
		/// A new owner that is not an RUe leaves the previous eventSink in place.
		/// </summary>
		public override void kV(object owner)
		{
			if (owner is RUe)
			{
				eventSink = (RUe)owner;
			}
			base.kV(owner);
		}

		public void s(int action)
		{
			Execute(action);
		}

		public int M()
		{
			return currentAction;
		}

		public void e(string path)
		{
			operationPath = path;
		}

		public string I()
		{
			return operationPath;
		}

		public RCi g()
		{
			return directoryEntries;
		}

		/// <summary>
		/// True when no action is running.
		/// </summary>
		public bool R()
		{
			return currentAction == 0;
		}

		public void f(bool value)
		{
			ignoreFileMaskCasing = value;
		}

		public bool B()
		{
			return ignoreFileMaskCasing;
		}

		/// <summary>
		/// Clamps the chunk size and replaces the reassembly buffer, keeping room for packet
		/// headers; for example 1000 becomes 4096 with a 32768-byte buffer, and 65536 stays 65536
		/// with a 65792-byte buffer.
		/// </summary>
		public void w(int size)
		{
			maxFileData = Math.Max(4096, Math.Min(size, 131072));
			int bufferSize = Math.Max(maxFileData + 256, 32768);
			packetBuffer = new byte[bufferSize];
		}

		public int J()
		{
			return maxFileData;
		}

		private string GetLocalEol()
		{
			return RHz.HB(localEol);
		}

		private void SetLocalEol(string value)
		{
			localEol = RHz.Hf(value);
		}

		private string GetServerEol()
		{
			return RHz.HB(serverEol);
		}

		private void SetServerEol(string value)
		{
			serverEol = RHz.Hf(value);
		}

		/// <summary>
		/// Only 0 and 1 are accepted; anything else throws code 202.
		/// </summary>
		public void K(int mode)
		{
			if (mode != 0 && mode != 1)
			{
				throw new RBi(202, "TransferMode must be either tmBinary or tmASCII.");
			}
			transferMode = mode;
		}

		public int o()
		{
			return transferMode;
		}

		/// <summary>
		/// Also forwards the value to an existing session channel so its next transfer sees it.
		/// </summary>
		public void Y(bool value)
		{
			overwrite = value;
			if (sessionChannel != null)
			{
				sessionChannel.a(value);
			}
		}

		public bool f()
		{
			return overwrite;
		}

		public void o(string path)
		{
			localFile = path;
		}

		public string p()
		{
			return localFile;
		}

		/// <summary>
		/// Clearing fileAttributes makes the next CB call fetch the new file's attributes.
		/// </summary>
		public void J(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.te(path);
			}
			else
			{
				remoteFile = path;
			}
			fileAttributes = null;
		}

		public string s()
		{
			if (useSessionChannel)
			{
				return sessionChannel.n();
			}
			return remoteFile;
		}

		public long T()
		{
			return startByte;
		}

		public void z(long value)
		{
			startByte = value;
		}

		public long z()
		{
			return transferredDataLimit;
		}

		public void sG(long value)
		{
			transferredDataLimit = value;
		}

		public bool Lu()
		{
			return ignoreErrors;
		}

		public void ss(bool value)
		{
			ignoreErrors = value;
		}

		public bool LL()
		{
			return autoRtorlelix;
		}

		public void se(bool value)
		{
			autoRtorlelix = value;
		}

		public bool LC()
		{
			return useSessionChannel;
		}

		public void sQ(bool value)
		{
			useSessionChannel = value;
		}

		/// <summary>
		/// Sets the base directory directly, resolving it on the server first when resolveRealPath
		/// is on, which needs a live connection; sw instead changes directory relative to the
		/// current one.
		/// </summary>
		public void sf(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.aF(path);
				return;
			}
			lock (((RHH)this).r)
			{
				if (resolveRealPath)
				{
					path = ResolveRealPath(path);
				}
				remotePath = path;
			}
		}

		/// <summary>
		/// Runs action 11 under the shared lock; relative paths are joined onto remotePath there.
		/// </summary>
		public void sw(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.aF(path);
				return;
			}
			lock (((RHH)this).r)
			{
				e(path);
				Execute(11);
			}
		}

		public string LV()
		{
			if (useSessionChannel)
			{
				return sessionChannel.T();
			}
			lock (((RHH)this).r)
			{
				return remotePath;
			}
		}

		public void sI(bool value)
		{
			resolveRealPath = value;
		}

		public bool LM()
		{
			return resolveRealPath;
		}

		public void st(RBi error)
		{
			lastError = error;
		}

		public RBi LI()
		{
			return lastError;
		}

		public void sm(int value)
		{
			channelInterval = value;
		}

		public int Lk()
		{
			return channelInterval;
		}

		public long Lg()
		{
			if (sessionChannel != null)
			{
				return sessionChannel.e();
			}
			return 0L;
		}

		/// <summary>
		/// In packet mode this holds a value only while a directory entry event is being raised.
		/// </summary>
		public ReV LR()
		{
			if (useSessionChannel)
			{
				return sessionChannel.sx();
			}
			return currentEntryAttributes;
		}

		/// <summary>
		/// Reinitialize this instance data in a manner consistent with
		/// a call to a constructor.
		/// </summary>
		public override void tC()
		{
			// The base reset runs first, then this class's fields go back to their defaults.
			base.tC();
			ResetState();
		}

		public void LH()
		{
			Execute(2);
		}

		public void LB()
		{
			// Action 5 opens the remote file after a stat and, when the file exists, starts
			// writing at its current size.
			Execute(5);
		}

		public void sp(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.te(path);
				sessionChannel.am(false);
				return;
			}
			e(path);
			// Action 14 opens the path with 14 as the open mode given to ReN.g and closes the
			// handle straight away.
			Execute(14);
		}

		public void sd(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.te(path);
				sessionChannel.ax(false);
				return;
			}
			e(path);
			// Action 6 sends a remove request (type 13) for the path.
			Execute(6);
		}

		public void LQ()
		{
			// Action 3 downloads remoteFile, or every queued pair, into local files.
			Execute(3);
		}

		public int s(string path, string name, long offset, int length, byte[] data)
		{
			// Always goes through the session channel, creating it first or waiting for one that
			// another thread is still opening.
			if (sessionChannel == null || openingChannel)
			{
				EnsureSessionChannel();
			}
			return sessionChannel.o(path, name, offset, length, data);
		}

		public void sx(string value)
		{
			if (sessionChannel != null)
			{
				sessionChannel.aL(value);
			}
		}

		public override void tQ()
		{
			// Action 0 is not queued: Execute hands it straight to tk, even while another action
			// is busy.
			Execute(0);
		}

		public void LJ()
		{
			if (useSessionChannel)
			{
				sessionChannel.de(false);
				return;
			}
			// Action 8 lists remotePath, filtered by remoteFile and excludeFileMask.
			Execute(8);
		}

		protected internal override void Qr()
		{
			// In session-channel mode, rtorlelixing replaces the channel and resets its path to
			// empty.
			if (useSessionChannel)
			{
				base.Qr();
				tE();
				sessionChannel = null;
				EnsureSessionChannel();
				sessionChannel.aF("");
			}
			else
			{
				Execute(1);
			}
		}

		public override void QO()
		{
			// Action 26 is one of the few Execute allows without a connection.
			Execute(26);
		}

		public void sA(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.n(path, false);
				return;
			}
			e(path);
			// Action 9 creates every missing directory along the path, one level at a time.
			Execute(9);
		}

		public void sK(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.R(path, false);
				return;
			}
			e(path);
			// Action 10 sends a remove-directory request (type 15).
			Execute(10);
		}

		public void sY(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.B(path, false);
				return;
			}
			e(path);
			// Action 7 renames remoteFile to the given path.
			Execute(7);
		}

		public void sl(RCD target)
		{
			downloadTarget = target;
		}

		public void LN()
		{
			// Action 4 uploads localFile or uploadSource, starting at startByte.
			Execute(4);
		}

		public void h(string path, string name, long offset, int length, byte[] data)
		{
			if (sessionChannel == null || openingChannel)
			{
				EnsureSessionChannel();
			}
			sessionChannel.f(path, name, offset, length, data);
		}

		public void sV(RCD source)
		{
			uploadSource = source;
		}

		public void LD()
		{
			if (useSessionChannel)
			{
				sessionChannel.T(fileAttributes, false);
			}
			else
			{
				// Action 12 writes fileAttributes to the remote file and then reads them back.
				s(12);
			}
		}

		/// <summary>
		/// Pairs are stored flat, remote name first, so consumers always remove two entries at
		/// once.
		/// </summary>
		public void I(string remoteName, string localName)
		{
			lock (((RHH)this).r)
			{
				transferQueue.Add(remoteName);
				transferQueue.Add(localName);
			}
		}

		public void Ly()
		{
			lock (((RHH)this).r)
			{
				transferQueue.Clear();
			}
		}

		public void Lw()
		{
			if (sessionChannel != null)
			{
				sessionChannel.Qk();
			}
		}

		/// <summary>
		/// Each branch serves one named setting: when setting.T() is true it returns the current
		/// value, otherwise it stores the value and the method returns "". Names used only for
		/// reading, such as NegotiatedProtocolVersion or FreeSpace, fall through to base.QZ when
		/// written, and ReadLink and SendSFTPPacket act only when setting.T() is false.
		/// </summary>
		protected internal override string QZ(RHB setting)
		{
			if (setting.w("FileTimeFormat"))
			{
				if (setting.T())
				{
					return fileTimeFormat;
				}
				fileTimeFormat = setting.w();
			}
			else if (setting.w("TransferMode"))
			{
				if (setting.T())
				{
					return o().ToString() ?? "";
				}
				K(setting.D());
			}
			else if (setting.w("DisableRealPath"))
			{
				// The setting is the inverse of resolveRealPath, so reading it negates LM() and
				// writing it negates the value.
				if (setting.T())
				{
					return (!LM()).ToString() ?? "";
				}
				sI(!setting.U());
			}
			else if (setting.w("MaxFileData"))
			{
				if (setting.T())
				{
					return J().ToString() ?? "";
				}
				w(setting.D());
			}
			else if (setting.w("ProtocolVersion"))
			{
				if (setting.T())
				{
					return protocolVersion.ToString() ?? "";
				}
				protocolVersion = setting.D();
			}
			else if (setting.w("IgnoreFileMaskCasing"))
			{
				if (setting.T())
				{
					return B().ToString() ?? "";
				}
				f(setting.U());
			}
			else if (setting.w("StartByte"))
			{
				if (setting.T())
				{
					return T().ToString() ?? "";
				}
				z(setting.Y());
			}
			else if (setting.w("TransferredDataLimit"))
			{
				if (setting.T())
				{
					return z().ToString() ?? "";
				}
				sG(setting.Y());
			}
			else if (setting.w("ResetRemotePath"))
			{
				if (setting.T())
				{
					return remotePath;
				}
				// Stores the path as given, without the realpath lookup that sf would do.
				SetRemotePathRaw(setting.w());
			}
			else if (setting.w("LocalEOL"))
			{
				if (setting.T())
				{
					return GetLocalEol() ?? "";
				}
				SetLocalEol(setting.w());
			}
			else if (setting.w("ServerEOL"))
			{
				if (setting.T())
				{
					return GetServerEol() ?? "";
				}
				SetServerEol(setting.w());
			}
			else if (setting.w("RealTimeUpload"))
			{
				if (setting.T())
				{
					return realTimeUpload.ToString() ?? "";
				}
				realTimeUpload = setting.U();
			}
			else if (setting.w("CheckInterrupt"))
			{
				if (setting.T())
				{
					return checkInterrupt.ToString() ?? "";
				}
				checkInterrupt = setting.U();
			}
			else if (setting.w("RealTimeUploadAgeLimit"))
			{
				if (setting.T())
				{
					return realTimeUploadAgeLimit.ToString() ?? "";
				}
				realTimeUploadAgeLimit = setting.D();
			}
			else if (setting.w("IgnoreEntries"))
			{
				if (setting.T())
				{
					return RHz.wP(ignoredEntries, ",");
				}
				// Split on commas with RHz.w; et compares entries against these names.
				ignoredEntries = RHz.w(setting.w(), ",", true, false);
			}
			else if (setting.w("SimultaneousTransferLimit"))
			{
				if (setting.T())
				{
					return simultaneousTransferLimit.ToString() ?? "";
				}
				simultaneousTransferLimit = setting.D();
			}
			else
			{
				// Read-only: the version agreed during connect, which is 0 before action 1.
				if (setting.w("NegotiatedProtocolVersion") && setting.T())
				{
					return m.ToString() ?? "";
				}
				if (setting.w("RealPathControlFlag"))
				{
					if (setting.T())
					{
						return realPathControlFlag.ToString() ?? "";
					}
					realPathControlFlag = setting.D();
				}
				else if (setting.w("AllowBackslashInName"))
				{
					if (setting.T())
					{
						return allowBackslashInName.ToString() ?? "";
					}
					allowBackslashInName = setting.U();
				}
				else
				{
					// Both act only when setting.T() is false, using the setting's text as input
					// and returning the result as the setting's value.
					if (setting.w("ReadLink") && !setting.T())
					{
						return ReadLink(setting.w());
					}
					if (setting.w("SendSFTPPacket") && !setting.T())
					{
						return SendRawPacket(setting.w());
					}
					if (setting.w("AsyncTransfer"))
					{
						if (setting.T())
						{
							return asyncTransfer.ToString() ?? "";
						}
						asyncTransfer = setting.U();
					}
					else if (setting.w("PreserveFileTime"))
					{
						if (setting.T())
						{
							return preserveFileTime.ToString() ?? "";
						}
						preserveFileTime = setting.U();
					}
					else if (setting.w("MaxOutstandingPackets"))
					{
						if (setting.T())
						{
							return maxOutstandingPackets.ToString() ?? "";
						}
						maxOutstandingPackets = setting.D();
					}
					else if (setting.w("FileMaskDelimiter"))
					{
						if (setting.T())
						{
							return fileMaskDelimiter;
						}
						fileMaskDelimiter = setting.e();
					}
					else if (setting.w("ExcludeFileMask"))
					{
						if (setting.T())
						{
							return excludeFileMask;
						}
						excludeFileMask = setting.e();
					}
					else
					{
						// Runs action 15; a hash mismatch surfaces as the exception Execute
						// rethrows, and with ignoreErrors set it is only recorded in lastError.
						if (setting.w("CheckFileHash") && setting.T())
						{
							Execute(15);
							return "True";
						}
						if (setting.w("FreeSpace") && setting.T())
						{
							return freeSpace.ToString() ?? "";
						}
						if (setting.w("TotalSpace") && setting.T())
						{
							return totalSpace.ToString() ?? "";
						}
						// In packet mode action 16 fills freeSpace and totalSpace; the caller
						// reads them through FreeSpace and TotalSpace afterwards.
						if (setting.w("GetSpaceInfo") && setting.T())
						{
							if (useSessionChannel)
							{
								sessionChannel.dR(false);
								freeSpace = sessionChannel.sM();
								totalSpace = sessionChannel.sd();
							}
							else
							{
								Execute(16);
							}
						}
						else if (setting.w("GetSymLinkAttrs"))
						{
							if (setting.T())
							{
								return getSymLinkAttrs.ToString() ?? "";
							}
							// The cache is cleared only when the value actually changes, because
							// it was fetched with the other stat type.
							if (getSymLinkAttrs != setting.U())
							{
								getSymLinkAttrs = setting.U();
								fileAttributes = null;
							}
						}
						else if (setting.w("NormalizeRemotePath"))
						{
							if (setting.T())
							{
								return normalizeRemotePath.ToString() ?? "";
							}
							normalizeRemotePath = setting.U();
						}
						else
						{
							// The Attr settings read currentEntryAttributes, which is set only
							// while a listed entry is being reported; numeric ones give "-1" and
							// text ones give "" at other times.
							if (setting.w("AttrAccessTime") && setting.T())
							{
								if (currentEntryAttributes != null)
								{
									return eI(currentEntryAttributes.l);
								}
								return "";
							}
							if (setting.w("AttrCreationTime") && setting.T())
							{
								if (currentEntryAttributes != null)
								{
									return eI(currentEntryAttributes.E);
								}
								return "";
							}
							if (setting.w("AttrFileType") && setting.T())
							{
								string fileType;
								if (currentEntryAttributes != null)
								{
									fileType = currentEntryAttributes.BV.ToString();
									if (fileType == null)
									{
										return "";
									}
								}
								else
								{
									fileType = "-1";
								}
								return fileType;
							}
							if (setting.w("AttrGroupId") && setting.T())
							{
								if (currentEntryAttributes != null)
								{
									return currentEntryAttributes.jyn;
								}
								return "";
							}
							if (setting.w("AttrLinkCount") && setting.T())
							{
								string linkCount;
								if (currentEntryAttributes != null)
								{
									linkCount = currentEntryAttributes.Bj.ToString();
									if (linkCount == null)
									{
										return "";
									}
								}
								else
								{
									linkCount = "-1";
								}
								return linkCount;
							}
							if (setting.w("AttrOwnerId") && setting.T())
							{
								if (currentEntryAttributes != null)
								{
									return currentEntryAttributes.jym;
								}
								return "";
							}
							if (setting.w("AttrPermission") && setting.T())
							{
								string permission;
								if (currentEntryAttributes != null)
								{
									permission = currentEntryAttributes.Bu.ToString();
									if (permission == null)
									{
										return "";
									}
								}
								else
								{
									permission = "-1";
								}
								return permission;
							}
							if (setting.w("SftpServerExec"))
							{
								if (setting.T())
								{
									return sftpServerExec;
								}
								sftpServerExec = setting.w();
							}
							else if (setting.w("UseFxpStat"))
							{
								if (setting.T())
								{
									return useFxpStat.ToString() ?? "";
								}
								useFxpStat = setting.U();
							}
							else if (setting.w("UseServerFileTime"))
							{
								if (setting.T())
								{
									return useServerFileTime.ToString() ?? "";
								}
								useServerFileTime = setting.U();
							}
							else
							{
								// Any name not matched above is handed to the base class.
								return base.QZ(setting);
							}
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Builds a one-line log text for a packet. Outgoing packets still carry their 4-byte
		/// length prefix, so the type byte is at offset 4; incoming packets start with it at 0.
		/// </summary>
		public static string v(iTz packet, bool outgoing, bool dumpData, bool dumpTransferData)
		{
			RCU text = new RCU();
			text.bO("[SFTP] ");
			text.bO(outgoing ? "Outgoing" : "Incoming");
			text.bO(" packet type ");
			int offset = (outgoing ? 4 : 0);
			string typeName = "------";
			int type = packet.p(offset) & 0xFF;
			text.bO("(" + type + ")");
			// Pads so the separator lines up: type 5 gives "(5)  : ", type 16 gives "(16) : " and
			// type 101 gives "(101): ".
			text.bO((type >= 100) ? ": " : ((type >= 10) ? " : " : "  : "));
			switch ((byte)type)
			{
			case 1:
				typeName = "SSH_FXP_INIT";
				break;
			case 2:
				typeName = "SSH_FXP_VERSION";
				break;
			case 3:
				typeName = "SSH_FXP_OPEN";
				break;
			case 4:
				typeName = "SSH_FXP_CLOSE";
				break;
			case 5:
				typeName = "SSH_FXP_READ";
				break;
			case 6:
				typeName = "SSH_FXP_WRITE";
				break;
			case 7:
				typeName = "SSH_FXP_LSTAT";
				break;
			case 8:
				typeName = "SSH_FXP_FSTAT";
				break;
			case 9:
				typeName = "SSH_FXP_SETSTAT";
				break;
			case 10:
				typeName = "SSH_FXP_FSETSTAT";
				break;
			case 11:
				typeName = "SSH_FXP_OPENDIR";
				break;
			case 12:
				typeName = "SSH_FXP_READDIR";
				break;
			case 13:
				typeName = "SSH_FXP_REMOVE";
				break;
			case 14:
				typeName = "SSH_FXP_MKDIR";
				break;
			case 15:
				typeName = "SSH_FXP_RMDIR";
				break;
			case 16:
				typeName = "SSH_FXP_REALPATH";
				break;
			case 17:
				typeName = "SSH_FXP_STAT";
				break;
			case 18:
				typeName = "SSH_FXP_RENAME";
				break;
			case 19:
				typeName = "SSH_FXP_READLINK";
				break;
			case 20:
				typeName = "SSH_FXP_SYMLINK";
				break;
			case 101:
				typeName = "SSH_FXP_STATUS";
				break;
			case 102:
				typeName = "SSH_FXP_HANDLE";
				break;
			case 103:
				typeName = "SSH_FXP_DATA";
				break;
			case 104:
				typeName = "SSH_FXP_NAME";
				break;
			case 105:
				typeName = "SSH_FXP_ATTRS";
				break;
			case 200:
				typeName = "SSH_FXP_EXTENDED";
				break;
			case 201:
				typeName = "SSH_FXP_EXTENDED_REPLY";
				break;
			}
			text.bO(typeName);
			iTz copy = new iTz(packet.K());
			copy.SV(offset);
			// Types 1 and 2 carry a version number where other packets carry the request id, so no
			// id is printed for them.
			if (packet.p(offset) != 1 && packet.p(offset) != 2)
			{
				text.bO(", RequestId: " + packet.L(offset + 1));
			}
			// The size excludes the length prefix of outgoing packets.
			text.bO(", Size: " + (packet.B() - offset));
			long length = 0L;
			long fileOffset = 0L;
			byte[] handle = RHH.kzw;
			switch (packet.p(offset))
			{
			// Details are decoded from a separate iTz built from packet.K(), leaving the logged
			// packet itself untouched.
			case 5:
				copy.p();
				copy.a();
				handle = copy.Jh();
				fileOffset = copy.JB();
				length = (long)copy.a() & 0xFFFFFFFFL;
				text.bO(" (Offset=" + fileOffset + " Len=" + length + " Handle=" + RHz.Hg(handle) + ")");
				break;
			case 6:
				copy.p();
				copy.a();
				handle = copy.Jh();
				fileOffset = copy.JB();
				length = (long)copy.a() & 0xFFFFFFFFL;
				text.bO(" (Offset=" + fileOffset + " Len=" + length + " Handle=" + RHz.Hg(handle) + ")");
				// Write and data packets carry file contents, so their dump is shown only when
				// dumpTransferData is set.
				if (!dumpTransferData)
				{
					dumpData = false;
				}
				break;
			case 17:
				copy.p();
				copy.a();
				text.bO(" (Path=" + copy.Sn("UTF-8") + ")");
				break;
			case 7:
				copy.p();
				copy.a();
				text.bO(" (Path=" + copy.Sn("UTF-8") + ")");
				break;
			case 103:
				copy.p();
				copy.a();
				text.bO(" (Len=" + copy.a() + ")");
				if (!dumpTransferData)
				{
					dumpData = false;
				}
				break;
			case 102:
				copy.p();
				copy.a();
				handle = copy.Jh();
				text.bO(" (Handle=" + RHz.Hg(handle) + ")");
				break;
			case 3:
				copy.p();
				copy.a();
				text.bO(" (Path=" + copy.Sn("UTF-8") + ")");
				break;
			}
			if (dumpData)
			{
				RBx dump = new RBx();
				dump.f(RHH.d);
				dump.GJ(packet.c(offset, packet.B() - offset));
				text.bO(dump.f());
			}
			return text.p();
		}

		public void w(iTz packet, bool outgoing)
		{
			// Logs only when ty() is above 1, adds the data dump when it is above 2, and passes
			// ((ReO)this).T() as the dumpTransferData choice.
			if (ty() > 1)
			{
				this.H(ty(), v(packet, outgoing, ty() > 2, ((ReO)this).T()), "Info");
			}
		}

		private void SetRemotePathRaw(string path)
		{
			remotePath = path;
		}

		private bool IsCommunicating()
		{
			lock (((RHH)this).r)
			{
				return sending || waitingForResponse;
			}
		}

		private bool IsTransferAction()
		{
			lock (((RHH)this).r)
			{
				// These three actions are the ones whose loops tk waits on instead of tearing the
				// connection down.
				return currentAction == 3 || currentAction == 4 || currentAction == 8;
			}
		}

		private bool IsIdle()
		{
			lock (((RHH)this).r)
			{
				return currentAction == 0;
			}
		}

		/// <summary>
		/// Interrupts the running action, at most once per action since a second call sees
		/// interrupted already set. Non-transfer actions are stopped through base.tk and L(false,
		/// false); for transfers, a caller whose RBR.X() differs from I() waits until currentAction
		/// changes, while the transfer loop notices the flag and closes its files.
		/// </summary>
		internal override void tk()
		{
			if (!Ay())
			{
				return;
			}
			// Read before taking the lock so the choice reflects the action running at the moment
			// of the call.
			bool notTransferring = !IsTransferAction();
			lock (((RHH)this).r)
			{
				if (interrupted)
				{
					return;
				}
				interrupted = true;
				RBR.s(((RHH)this).r);
			}
			if (notTransferring)
			{
				base.tk();
				L(false, false);
			}
			else if ((object)RBR.X() != (object)((iGH)this).I())
			{
				// The loop ends when Execute's finally block restores the previous action.
				int action = currentAction;
				while (currentAction == action)
				{
					((iGH)this).p();
				}
			}
		}

		/// <summary>
		/// Opens the session channel once. Other callers wait while an open is in progress and then
		/// reuse the result; openingChannel is cleared in the finally block even when the open
		/// throws.
		/// </summary>
		private void EnsureSessionChannel()
		{
			lock (((RHH)this).r)
			{
				while (openingChannel)
				{
					((iGH)this).p();
				}
				if (sessionChannel != null)
				{
					return;
				}
				openingChannel = true;
				try
				{
					// Searches for a free channel id starting at Me, wrapping modulo aE(); for
					// example with Me = 3, aE() = 5 and ids 3 and 4 in use, id 0 is chosen. Coming
					// back to Me means every id is taken and error 1020 is thrown.
					int channelId = Me;
					while (RBR.K((IDictionary)((ReO)this).H, (object)(channelId.ToString() ?? "")) != null)
					{
						channelId = (channelId + 1) % aE();
						if (channelId == Me)
						{
							throw new RBi(1020, "No channels available.");
						}
					}
					Me = channelId;
					HW("Attempting to open \"session\" channel [" + channelId + "].");
					sessionChannel = new Rei((ReO)this, "session", channelId.ToString() ?? "");
					sessionChannel.D(channelId, Qn(), QJ());
					RBR.D(((ReO)this).H, channelId.ToString() ?? "", sessionChannel);
					// Copies the current settings into the new channel, since later setter calls
					// here forward only some of them.
					sessionChannel.a(overwrite);
					sessionChannel.v(transferMode);
					sessionChannel.e(allowBackslashInName);
					sessionChannel.q(maxFileData);
					sessionChannel.B(localEol);
					sessionChannel.L(protocolVersion);
					sessionChannel.ae(channelInterval);
					sessionChannel.tv(sftpServerExec);
					sessionChannel.eq(this);
				}
				finally
				{
					openingChannel = false;
				}
			}
		}

		/// <summary>
		/// Runs one numbered action: checks that nothing else is running, connects first when
		/// needed, performs the action, reports any RBi through FG and lastError, and always
		/// restores currentAction. Exceptions that are not RBi skip the event and propagate
		/// unchanged.
		/// </summary>
		private void Execute(int action)
		{
			// previousAction is restored in the finally block. This lets nested calls, such as the
			// rtorlelix via s(1) below, return to the outer action.
			int previousAction = currentAction;
			lock (((RHH)this).r)
			{
				// Interrupt requests bypass the busy check so they can reach a running action.
				if (action == 0)
				{
					tk();
					return;
				}
				if (currentAction != 0)
				{
					throw new RBi(143, "Busy performing current action.");
				}
				// (uint)(action - 1) > 1 is false only for actions 1 and 2. Those, plus 11 and 26,
				// may run while disconnected. All others rtorlelix first, or throw if
				// autoRtorlelix is off.
				if ((uint)(action - 1) > 1u && action != 11 && action != 26 && !Ay())
				{
					// The nested s(1) runs while currentAction is still 0 and restores 0 when
					// done, so the outer action proceeds as if it had been idle.
					if (autoRtorlelix)
					{
						s(1);
					}
					else
					{
						throw new RBi(Ou, "Connection disconnected.");
					}
				}
				// Claimed inside the lock so a second caller sees the busy state and gets error
				// 143.
				currentAction = action;
				interrupted = false;
			}
			tE();
			// Cleared so the finally block only rethrows errors from this action.
			lastError = null;
			try
			{
				iTz request = null;
				iTz response = null;
				string path = null;
				switch (action)
				{
				case 1:
				{
					// Drops any session channel, since after a reconnect it belongs to the old
					// connection.
					base.Qr();
					tE();
					sessionChannel = null;
					sftpChannel = bV("session");
					try
					{
						// A configured server command replaces the sftp subsystem request; if
						// either request fails with an RBi, a shell request is tried instead.
						if (!RHz.Lx(sftpServerExec))
						{
							e(sftpChannel, "exec", sftpServerExec);
						}
						else
						{
							e(sftpChannel, "subsystem", "sftp");
						}
					}
					catch (RBi)
					{
						HW("Request for sftp subsystem failed; attempting fallback.");
						e(sftpChannel, "shell", (string)null);
					}
					// The init packet (type 1) carries the offered version and is answered by type
					// 2; SendPacket leaves its id field alone.
					request = ReN.D(1);
					request.SF(protocolVersion);
					response = SendAndReceive(request, 2, 0, "FXP initialization");
					int serverVersion = response.a();
					// For example offering 4 to a server that answers 3 gives m = 3, and the
					// extension list is then not read.
					m = Math.Min(protocolVersion, serverVersion);
					// From version 4 the reply carries name and data string pairs; only "newline"
					// is used, it replaces serverEol, and reading stops there.
					if (m > 3)
					{
						while (response.J() < response.B())
						{
							string extensionName = response.JJ();
							string extensionData = response.JJ();
							if (extensionName.Equals("newline"))
							{
								serverEol = RHz.Hf(extensionData);
								break;
							}
						}
					}
					HW("Negotiated SFTP protocol draft version: " + m);
					// The initial directory is resolved with a trailing separator added; a failure
					// keeps its code and gains a message naming the path.
					if (resolveRealPath)
					{
						try
						{
							remotePath = ResolveRealPath(EnsureTrailingSlash(remotePath));
						}
						catch (RBi error)
						{
							string message = "Could not resolve initial remote path \"" + remotePath + "\": " + error.T();
							throw new RBi(error.U(), message);
						}
					}
					break;
				}
				case 26:
					base.QO();
					break;
				case 3:
					if (asyncTransfer)
					{
						DownloadAsync();
						break;
					}
					DownloadSync();
					break;
				case 4:
				case 5:
					if (asyncTransfer)
					{
						UploadAsync();
						break;
					}
					UploadSync();
					break;
				case 14:
				{
					string fullPath = "";
					// Paths that start with the prefix returned by ReN.a are used as given; others
					// are joined onto remotePath with ReN.h. The same test appears in several
					// actions below.
					fullPath = ((!operationPath.StartsWith(ReN.a(allowBackslashInName, RHH.lai), StringComparison.Ordinal)) ? ReN.h(allowBackslashInName, remotePath, operationPath) : operationPath);
					Res transfer = null;
					try
					{
						// The handle is closed in the finally block, so one is never left open
						// even if later code throws.
						transfer = OpenTransfer(fullPath, 0L);
					}
					finally
					{
						if (transfer != null)
						{
							sJ(transfer.D());
						}
					}
					break;
				}
				case 6:
				{
					string fullPath = "";
					fullPath = ((!operationPath.StartsWith(ReN.a(allowBackslashInName, RHH.lai), StringComparison.Ordinal)) ? ReN.h(allowBackslashInName, remotePath, operationPath) : operationPath);
					request = ReN.D(13);
					request.n(fullPath, Ad());
					SendAndReceive(request, 101, 0, "File delete");
					break;
				}
				case 7:
				{
					string newPath = operationPath;
					if (!operationPath.StartsWith(ReN.a(allowBackslashInName, RHH.lai), StringComparison.Ordinal))
					{
						newPath = ReN.h(allowBackslashInName, remotePath, newPath);
					}
					// Version 1 servers are refused with error 1104 before any request is sent.
					if (m == 1)
					{
						string message = "Server does not support renaming (version " + m + ").";
						throw new RBi(1104, message);
					}
					// The source is always remoteFile joined onto remotePath, while the new name
					// may be absolute.
					path = ReN.h(allowBackslashInName, remotePath, remoteFile);
					request = ReN.D(18);
					request.n(path, Ad());
					request.n(newPath, Ad());
					SendAndReceive(request, 101, 0, "File rename");
					break;
				}
				case 8:
					ListDirectory();
					break;
				case 9:
				{
					string directory;
					// Absolute paths start building from the root, relative ones from remotePath.
					// For operationPath "a/b" this checks remotePath joined with "a", then that
					// joined with "b", and sends a make-directory request only for levels ef
					// reports missing.
					if (operationPath.StartsWith(ReQ.khg, StringComparison.Ordinal))
					{
						directory = "/";
					}
					else
					{
						directory = remotePath;
					}
					string[] parts = RHz.IJ(operationPath, ReQ.khg);
					for (int index = 0; index < parts.Length; index++)
					{
						directory = ReN.h(allowBackslashInName, directory, parts[index]);
						if (!ef(directory))
						{
							request = ReN.D(14);
							request.n(directory, Ad());
							request.SF(0);
							// Version 4 and later add an extra value after the attribute flags.
							if (m >= 4)
							{
								request.Sd(2);
							}
							SendAndReceive(request, 101, 0, "Make directory");
						}
					}
					break;
				}
				case 10:
				{
					string directory = "";
					// This action tests for an absolute path with ReQ.khg, not the ReN.a prefix
					// used by the others.
					directory = ((!operationPath.StartsWith(ReQ.khg, StringComparison.Ordinal)) ? ReN.h(allowBackslashInName, remotePath, operationPath) : operationPath);
					request = ReN.D(15);
					request.n(directory, Ad());
					SendAndReceive(request, 101, 0, "Remove directory");
					break;
				}
				case 11:
				{
					path = operationPath;
					// An empty path means the current directory; "." is kept as given, and
					// anything else is joined onto a non-empty remotePath.
					if (path == null || path.Length == 0)
					{
						path = ".";
					}
					if (remotePath != null && remotePath.Length != 0 && !path.Equals("."))
					{
						path = ReN.h(allowBackslashInName, remotePath, path);
					}
					// Action 11 may run while disconnected; the server lookup is done only when
					// Ay() is true.
					if (Ay() && resolveRealPath)
					{
						path = ResolveRealPath(EnsureTrailingSlash(path));
					}
					remotePath = path;
					// The listing from the old directory no longer applies.
					directoryEntries.Clear();
					break;
				}
				case 12:
				{
					if (fileAttributes == null)
					{
						string message = "FileAttributes must be set to a valid value before attempting to update remote file properties.";
						throw new RBi(1100, message);
					}
					Res transfer = null;
					try
					{
						if (sessionChannel != null)
						{
							sessionChannel.L(remotePath, remoteFile);
						}
						// Version 4 and later set attributes through an open handle (type 10);
						// older versions, or a failed open that leaves transfer null, use the
						// path-based request (type 9).
						if (m >= 4)
						{
							transfer = OpenTransfer(remoteFile, startByte);
						}
						if (transfer != null)
						{
							request = ReN.D(10);
							request.SQ(transfer.D());
						}
						else
						{
							path = ReN.h(allowBackslashInName, remotePath, remoteFile);
							request = ReN.D(9);
							request.n(path, Ad());
						}
						fileAttributes.n(request, m);
						SendAndReceive(request, 101, 0, "Set file properties");
					}
					finally
					{
						if (m >= 4 && Ay() && transfer != null)
						{
							sJ(transfer.D());
						}
					}
					// Reads the attributes back so fileAttributes reflects what the server stored.
					fileAttributes = GetRemoteAttributes(remoteFile, getSymLinkAttrs);
					break;
				}
				case 13:
					fileAttributes = GetRemoteAttributes(remoteFile, getSymLinkAttrs);
					break;
				case 15:
					CheckFileHash();
					break;
				case 16:
					QuerySpaceInfo();
					break;
				}
			}
			catch (RBi error)
			{
				FG(error.U(), error.T());
				lastError = error;
			}
			finally
			{
				// Runs whether or not the action failed, so the busy state always clears.
				tr();
				lock (((RHH)this).r)
				{
					// currentAction still names the running action here; a connect keeps
					// operationPath.
					if (currentAction != 1)
					{
						operationPath = "";
					}
					currentAction = previousAction;
					// Thrown inside the lock after currentAction is restored, so the instance is
					// idle again when the caller sees the error.
					if (lastError != null && !ignoreErrors)
					{
						throw lastError;
					}
					((RHH)this).c();
				}
				if (sessionChannel != null)
				{
					sessionChannel.Qk();
				}
			}
		}

		/// <summary>
		/// Returns attributes for a path, either from a stat request or by scanning the remotePath
		/// listing.
		/// </summary>
		private ReV GetRemoteAttributes(string path, bool linkAttributes)
		{
			if (!path.StartsWith(ReN.a(allowBackslashInName, RHH.lai), StringComparison.Ordinal))
			{
				path = ReN.h(allowBackslashInName, remotePath, path);
			}
			if (useFxpStat)
			{
				// getSymLinkAttrs chooses type 7 over type 17; version 4 and later also send the
				// flags value 65535.
				iTz request = ReN.D(linkAttributes ? ((byte)7) : ((byte)17));
				request.n(path, Ad());
				if (m >= 4)
				{
					request.SF(65535);
				}
				return new ReV(SendAndReceive(request, 105, 0, "Get file properties"), m);
			}
			// The scan opens remotePath and walks its entries until a name matches remoteFile or
			// the server answers with a status; that status (accepted code 1) ends the loop and
			// the method returns null.
			sr(remotePath);
			try
			{
				bool done = false;
				do
				{
					CheckInterrupted();
					iTz request = ReN.D(12);
					request.SQ(directoryHandle);
					iTz response = SendAndReceive(request, 104, 1, "Read remote directory");
					if (ReO.bH(response) == 104)
					{
						int count = response.a();
						for (int index = 0; index < count; index++)
						{
							string name = response.Sn(Ad());
							// Versions 3 and below send an extra long-name string after each name,
							// which is read and dropped here.
							if (m <= 3)
							{
								response.Sn(Ad());
							}
							ReV attributes = new ReV(response, m);
							if (name.Equals(remoteFile))
							{
								return attributes;
							}
						}
					}
					else if (ReO.bH(response) == 101)
					{
						done = true;
					}
				}
				while (!done);
			}
			finally
			{
				// The directory handle is closed in the finally block, including when a match
				// returns early.
				LA();
			}
			return null;
		}

		/// <summary>
		/// Compares a server-side hash of remoteFile with a local hash of localFile, and throws
		/// 1109 unless both have the same length and bytes.
		/// </summary>
		private void CheckFileHash()
		{
			Res transfer = null;
			try
			{
				transfer = OpenTransfer(remoteFile, startByte);
				// An extended request (type 200) named check-file-handle; the offset, length and
				// block size are sent as zero, and the handle is closed in the finally block.
				iTz request = ReN.D(200);
				request.Sw("check-file-handle");
				request.SQ(transfer.D());
				// The algorithm list drops md5 when RHH.lak is true.
				request.Sw(RHH.lak ? "sha256,sha224,sha384,sha512,sha1" : "sha256,sha224,sha384,sha512,sha1,md5");
				request.SE(0L);
				request.SE(0L);
				request.SF(0);
				iTz response = SendAndReceive(request, 201, 0, "Check file hash");
				// The server names the algorithm it used, and the local hash is computed with that
				// same one.
				string algorithm = response.JJ();
				byte[] remoteHash = response.SV(response.X());
				RBV localHash = new RBV();
				// Failures while hashing the local file are swallowed, so the comparison then runs
				// on whatever localHash holds.
				try
				{
					long length = new RBz(localFile).t;
					localHash.U(ReN.I(localFile, 0L, length, algorithm));
				}
				catch (Exception)
				{
				}
				if (localHash.T() == remoteHash.Length)
				{
					bool equal = true;
					for (int index = 0; index < remoteHash.Length; index++)
					{
						if (localHash.fB(index) != remoteHash[index])
						{
							equal = false;
							break;
						}
					}
					if (equal)
					{
						return;
					}
				}
				throw new RBi(1109, "Hashes do not match. The remote file is different from the localfile.");
			}
			finally
			{
				if (transfer != null)
				{
					sJ(transfer.D());
				}
			}
		}

		private void QuerySpaceInfo()
		{
			iTz request = ReN.D(200);
			request.Sw("statvfs@openssh.com");
			request.Sw(remotePath);
			iTz response = new iTz();
			try
			{
				response = SendAndReceive(request, 201, 0, "Statvfs");
				// The reply holds eleven 64-bit fields; only the first (block size), third (total
				// blocks) and fourth (free blocks) are used. For example 4096-byte blocks, 1000
				// total and 250 free give 4096000 total and 1024000 free bytes.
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
				freeSpace = freeBlocks * blockSize;
				totalSpace = totalBlocks * blockSize;
				return;
			}
			catch (Exception error)
			{
				freeSpace = (totalSpace = 0L);
				FG(error.GetHashCode(), RBi.U(error));
			}
			request = ReN.D(200);
			request.Sw("space-available");
			request.Sw(remotePath);
			response = new iTz();
			try
			{
				response = SendAndReceive(request, 201, 0, "Query avaliable space");
			}
			catch (Exception error)
			{
				freeSpace = (totalSpace = 0L);
				FG(error.GetHashCode(), RBi.U(error));
				return;
			}
			try
			{
				// The device-wide figures are preferred and the per-user ones are used only when
				// the device figure is 0 or less; the trailing 32-bit value is read and ignored.
				long bytesOnDevice = response.JB();
				long unusedBytesOnDevice = response.JB();
				long bytesAvailableToUser = response.JB();
				long unusedBytesAvailableToUser = response.JB();
				response.a();
				freeSpace = ((unusedBytesOnDevice > 0) ? unusedBytesOnDevice : unusedBytesAvailableToUser);
				totalSpace = ((bytesOnDevice > 0) ? bytesOnDevice : bytesAvailableToUser);
			}
			catch (Exception)
			{
				freeSpace = (totalSpace = 0L);
			}
		}

		/// <summary>
		/// Sends a request and waits for the reply whose id is the requestId that SendPacket just
		/// assigned. acceptedStatus is the one non-zero status let through without an exception,
		/// and -1 disables the type and status checks in p.
		/// </summary>
		private iTz SendAndReceive(iTz request, byte expectedType, int acceptedStatus, string operation)
		{
			try
			{
				lock (((RHH)this).r)
				{
					waitingForResponse = true;
					lastStatusCode = 0;
				}
				SendPacket(request);
				return p((int)expectedType, acceptedStatus, requestId, operation);
			}
			finally
			{
				// Cleared even when the send or wait throws, so IsCommunicating does not report a
				// stale wait.
				lock (((RHH)this).r)
				{
					waitingForResponse = false;
					RBR.s(((RHH)this).r);
				}
			}
		}

		/// <summary>
		/// Sends caller-supplied bytes, taken from the setting's text through bF, as a packet, and
		/// returns the reply through bC.
		/// </summary>
		private string SendRawPacket(string hex)
		{
			byte[] payload = bF(hex);
			iTz request = new iTz();
			// Four placeholder bytes that SendPacket fills with the length; if the payload's type
			// byte is not 1, its request id is also replaced.
			request.SF(0);
			request.Sa(payload);
			// Type and status checks are disabled, but p still requires the reply id to match.
			iTz response = SendAndReceive(request, 0, -1, "");
			return bC(response.K());
		}

		/// <summary>
		/// <para>Indicates whether or not the connection is open.</para>
		/// </summary>
		protected internal override bool QE()
		{
			// Open only when the base connection is open and kdl is false.
			if (base.QE())
			{
				return !kdl;
			}
			return false;
		}

		/// <summary>
		/// Writes one packet; senders are serialised by the sending flag and wait until QE()
		/// reports the connection open.
		/// </summary>
		private void SendPacket(iTz packet)
		{
			lock (((RHH)this).r)
			{
				while (sending)
				{
					((iGH)this).p();
				}
				if (!sending)
				{
					while (!QE())
					{
						((iGH)this).p();
					}
				}
				sending = true;
			}
			try
			{
				// Offset 0 gets B() - 4, the size after the prefix, and every packet but type 1
				// gets the next requestId at offset 5, just after the type byte.
				packet.g(0, packet.B() - 4);
				if (packet.p(4) != 1)
				{
					requestId++;
					packet.g(5, requestId);
				}
				sftpChannel.c(packet.q(), 0, packet.B());
			}
			finally
			{
				// Logging and clearing the flag happen even if the write throws, so the next
				// sender is not blocked.
				w(packet, true);
				lock (((RHH)this).r)
				{
					sending = false;
					RBR.s(((RHH)this).r);
				}
			}
		}

		/// <summary>
		/// Waits for the oldest reassembled packet and checks it against the request: the id must
		/// equal expectedId (type 2 excepted), and unless acceptedStatus is -1 a status reply must
		/// be 0 or acceptedStatus while any other reply must have expectedType.
		/// </summary>
		protected internal iTz p(int expectedType, int acceptedStatus, int expectedId, string operation)
		{
			lock (((RHH)this).r)
			{
				waitingForResponse = true;
				try
				{
					// Throws 1001 if Ay() turns false while waiting, instead of waiting forever.
					while (incomingPackets.T() == 0)
					{
						((iGH)this).p();
						if (!Ay())
						{
							string message = "Encountered error while waiting for packet: server disconnected.";
							throw new RBi(1001, message);
						}
					}
				}
				finally
				{
					waitingForResponse = false;
					RBR.s(((RHH)this).r);
				}
			}
			// Replies are taken in arrival order; the async loops pick which transfer a reply
			// belongs to before calling this.
			iTz packet = (iTz)incomingPackets.v(0);
			incomingPackets.ky(0);
			int type = ReO.bH(packet);
			try
			{
				if (type != 2)
				{
					lastResponseId = packet.a();
					if (lastResponseId != expectedId)
					{
						string message = operation + " failed: received invalid response from server (expected response id " + expectedId + "; received " + lastResponseId + ").";
						throw new RBi(1105, message);
					}
				}
				if (acceptedStatus != -1)
				{
					if (type == 101)
					{
						lastStatusCode = packet.a();
						// For example status 3 during "File delete" with acceptedStatus 0 gives
						// "File delete failed [3]: " plus the text, ending in a period; servers at
						// version 2 or lower send no text, so ReN.U supplies one from the code.
						if (lastStatusCode != 0 && lastStatusCode != acceptedStatus)
						{
							string statusText = null;
							statusText = ((m <= 2) ? ReN.U(lastStatusCode) : packet.Sn(Ad()));
							string message = operation + " failed [" + lastStatusCode + "]";
							if (statusText != null && statusText.Length > 0)
							{
								message = message + ": " + statusText;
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
						// Only checked when the reply is not a status, so callers still see status
						// replies such as end of file when acceptedStatus allows them.
						string message = operation + " failed: received invalid response from server (expected response type " + expectedType + "; received " + type + ").";
						throw new RBi(1105, message);
					}
				}
				// Loops until sftpChannel.mb() is above 0 before returning.
				while (sftpChannel.mb() <= 0)
				{
					((iGH)this).p();
				}
			}
			finally
			{
				// Logged in the finally block, so rejected replies also appear in the log.
				w(packet, false);
			}
			return packet;
		}

		private void CloseHandle(byte[] handle)
		{
			// Nothing is sent while disconnected or for the RHH.kzw no-handle value.
			if (Ay() && !RBV.w(handle, RHH.kzw))
			{
				iTz request = ReN.D(4);
				request.SQ(handle);
				SendAndReceive(request, 101, 0, "Close file handle");
			}
		}

		/// <summary>
		/// Cleanup used by the transfer finally blocks: calls DO() on each transfer whose q() is
		/// false and closes any remote handle it still holds while connected.
		/// </summary>
		private void CloseTransfers(RCi transfers)
		{
			for (int index = 0; index < transfers.T(); index++)
			{
				Res transfer = (Res)transfers.s(index);
				if (!transfer.q())
				{
					transfer.DO();
				}
				if (transfer.D() != null && transfer.D().Length != 0 && Ay())
				{
					sJ(transfer.D());
				}
			}
		}

		public void sr(string path)
		{
			if (useSessionChannel)
			{
				sessionChannel.dq(path);
				return;
			}
			iTz request = ReN.D(11);
			request.n(path, Ad());
			iTz response = SendAndReceive(request, 102, 0, "Open remote directory");
			// Kept so the read loops and LA can use and later close it.
			directoryHandle = response.Jh();
		}

		public void LA()
		{
			if (useSessionChannel)
			{
				sessionChannel.Bs();
				return;
			}
			CloseHandle(directoryHandle);
			// Reset so a second close is skipped by CloseHandle.
			directoryHandle = RHH.kzw;
		}

		/// <summary>
		/// Lists remotePath, raising an entry event for each name that passes the masks, bracketed
		/// by start and end events for the listing.
		/// </summary>
		private void ListDirectory()
		{
			directoryEntries.Clear();
			// Error 1106 is thrown before anything is sent when no directory is set.
			if (remotePath == null || remotePath.Length == 0)
			{
				string message = "You must set RemotePath before attempting to list the directory.";
				throw new RBi(1106, message);
			}
			sr(remotePath);
			try
			{
				g(1, "", remotePath);
				bool done = false;
				do
				{
					CheckInterrupted();
					iTz request = ReN.D(12);
					request.SQ(directoryHandle);
					// Accepting status 1 lets the end-of-listing status through, which sets done
					// and ends the loop.
					iTz response = SendAndReceive(request, 104, 1, "Read remote directory");
					if (ReO.bH(response) == 104)
					{
						int count = response.a();
						for (int index = 0; index < count; index++)
						{
							string name = response.Sn(Ad());
							string longName = name;
							// Versions 3 and below send a long listing line after the name; later
							// versions reuse the name.
							if (m <= 3)
							{
								longName = response.Sn(Ad());
							}
							// Set so the Attr settings can be read from inside the entry event,
							// and cleared once the entry is handled.
							ReV attributes = (currentEntryAttributes = new ReV(response, m));
							imk entry = new imk(longName, name, attributes.v, attributes.jyk, attributes.m, eI(attributes.b));
							// Every entry is included when RHz.Lx is true for both remoteFile and
							// excludeFileMask.
							bool include = RHz.Lx(remoteFile) && RHz.Lx(excludeFileMask);
							if (!include)
							{
								// With a delimiter, a name is kept when any include mask matches
								// and dropped when any exclude mask matches. For example with ","
								// as delimiter, remoteFile "a.txt,b.txt" and excludeFileMask
								// "b.txt", a.txt is listed and both b.txt and c.txt are not.
								if (!RHz.Lx(fileMaskDelimiter))
								{
									if (!RHz.Lx(remoteFile))
									{
										string[] masks = RHz.NB(remoteFile, fileMaskDelimiter, true);
										for (int maskIndex = 0; maskIndex < masks.Length && !include; maskIndex++)
										{
											include = RBU.f(name, masks[maskIndex], ignoreFileMaskCasing);
										}
									}
									else
									{
										include = true;
									}
									if (!RHz.Lx(excludeFileMask))
									{
										string[] masks = RHz.NB(excludeFileMask, fileMaskDelimiter, true);
										bool excluded = false;
										for (int maskIndex = 0; maskIndex < masks.Length && !excluded; maskIndex++)
										{
											excluded = RBU.f(name, masks[maskIndex], ignoreFileMaskCasing);
										}
										if (excluded)
										{
											include = false;
										}
									}
								}
								else
								{
									// Without a delimiter each setting is used as a single mask.
									if (!RHz.Lx(remoteFile))
									{
										include = RBU.f(name, remoteFile, ignoreFileMaskCasing);
									}
									else
									{
										include = true;
									}
									if (!RHz.Lx(excludeFileMask) && RBU.f(name, excludeFileMask, ignoreFileMaskCasing))
									{
										include = false;
									}
								}
							}
							if (include)
							{
								et(entry);
							}
							currentEntryAttributes = null;
						}
					}
					else if (ReO.bH(response) == 101)
					{
						done = true;
					}
				}
				while (!done);
			}
			finally
			{
				LA();
			}
			// Raised after the directory handle is closed.
			I(1, "", remotePath);
		}

		/// <summary>
		/// Opens a file and returns its handle, passing the action numbers 3 or 4 as the open mode.
		/// </summary>
		public byte[] a(string directory, string name, bool forWriting)
		{
			if (useSessionChannel)
			{
				return sessionChannel.J(directory, name, forWriting);
			}
			iTz request = ReN.g(directory, name, forWriting ? 4 : 3, 0L, m, transferMode, overwrite, allowBackslashInName, RHH.lai, Ad());
			return SendAndReceive(request, 102, 0, "Open remote file").Jh();
		}

		/// <summary>
		/// Opens path for the running action and wraps the handle in a Res with its starting
		/// offset, byte cap and, when known, the remote size and times.
		/// </summary>
		private Res OpenTransfer(string path, long offset)
		{
			// An empty path throws 1107 before any request is sent.
			if (path.Length == 0)
			{
				string message = "You must set RemoteFile before attempting a download or upload.";
				throw new RBi(1107, message);
			}
			ReV attributes = null;
			// Attributes are fetched for downloads and for action 5 uploads to a file that exists,
			// at the cost of one or two extra round trips.
			if (currentAction == 3 || (currentAction == 5 && ef(path)))
			{
				attributes = GetRemoteAttributes(path, false);
			}
			iTz request = ReN.g(remotePath, path, currentAction, offset, m, transferMode, overwrite, allowBackslashInName, RHH.lai, Ad());
			iTz response = SendAndReceive(request, 102, 0, "Open remote file");
			Res transfer = new Res(path, response.Jh());
			// Action 5 starts writing at the remote file's size; every other case starts at the
			// given offset.
			if (currentAction == 5 && attributes != null)
			{
				transfer.g(attributes.m);
			}
			else
			{
				transfer.g(offset);
			}
			transfer.S = transferredDataLimit;
			if (attributes != null)
			{
				transfer.K(attributes.m);
				transfer.I(attributes.b);
				transfer.U(attributes.l);
				transfer.M(attributes.E);
			}
			return transfer;
		}

		public void sJ(byte[] handle)
		{
			if (useSessionChannel)
			{
				sessionChannel.dg(handle);
			}
			else
			{
				CloseHandle(handle);
			}
		}

		/// <summary>
		/// Opens transfers from the queue until it holds fewer than two entries or
		/// simultaneousTransferLimit transfers are open. A pair that fails is reported through h
		/// and skipped; a dropped connection throws.
		/// </summary>
		private void StartQueuedTransfers(RCi transfers)
		{
			lock (((RHH)this).r)
			{
				while (transferQueue.T() >= 2 && transfers.T() < simultaneousTransferLimit)
				{
					if (!Ay())
					{
						string message = "Connection closed unexpectedly.";
						throw new RBi(Ou, message);
					}
					// Both entries are removed before opening, so a failing pair is not retried.
					string remoteName = (string)transferQueue.s(0);
					string localName = (string)transferQueue.s(1);
					transferQueue.ky(0);
					transferQueue.ky(0);
					try
					{
						Res transfer = null;
						// Action 3 opens the remote file and a local output file; any other action
						// opens the local input first and records its size from Res.D.
						if (currentAction == 3)
						{
							transfer = OpenTransfer(remoteName, 0L);
							transfer.B(localName, overwrite);
							g(1, transfer.DP(), transfer.DC());
						}
						else
						{
							long[] size = new long[1];
							RCD input = null;
							try
							{
								input = Res.D(localName, size, 0L);
								transfer = OpenTransfer(remoteName, 0L);
								transfer.L(localName, input, true);
								transfer.K(size[0]);
								g(0, transfer.DP(), transfer.DC());
							}
							catch (RBi error)
							{
								// The local input is closed before the error is passed on to the
								// outer handler.
								if (input != null)
								{
									try
									{
										input.tG();
									}
									catch (IOException)
									{
									}
								}
								throw error;
							}
						}
						if (transfer != null)
						{
							transfers.Add(transfer);
						}
					}
					catch (RBi error)
					{
						h(error.U(), error.T(), localName, remoteName);
					}
				}
			}
		}

		/// <summary>
		/// Returns the target of a symbolic link; versions below 3 are refused with 1103.
		/// </summary>
		private string ReadLink(string path)
		{
			if (m < 3)
			{
				throw new RBi(1103, "Not supported for SFTP version " + m);
			}
			iTz request = ReN.D(19);
			request.n(path, Ad());
			// Status 5 is accepted here and turned into error 1106 with a message naming the path.
			iTz response = SendAndReceive(request, 104, 5, "Read link.");
			if (lastStatusCode == 5)
			{
				string message = "Cannot resolve symbol link \"" + path + "\": link target does not exist.";
				throw new RBi(1106, message);
			}
			// The name count is read and skipped; the first returned name is the result.
			response.a();
			path = response.Sn(Ad());
			return path;
		}

		/// <summary>
		/// Pipelined download: each transfer moves through numbered states, requests are sent
		/// without waiting, and replies are matched back by request id. Transfers come either from
		/// remoteFile alone (single mode, where errors are thrown) or from the queue (errors are
		/// reported per file and the rest continue).
		/// </summary>
		private void DownloadAsync()
		{
			RCi transfers = new RCi();
			bool single = false;
			lock (((RHH)this).r)
			{
				// Single mode needs an empty queue; the transfer starts without a handle and gets
				// one in state 4.
				if (transferQueue.T() <= 0)
				{
					single = true;
					Res transfer = new Res(remoteFile, null);
					transfer.S = transferredDataLimit;
					transfer.g(startByte);
					transfer.fH(localFile);
					transfer.z(remoteFile);
					transfer.jve.v(maxOutstandingPackets);
					// With useFxpStat the size and times are fetched first (state 0); otherwise
					// the file is opened at once (state 3).
					if (useFxpStat)
					{
						transfer.jve.p(0);
					}
					else
					{
						transfer.jve.p(3);
					}
					try
					{
						// A failure to set up the local output calls DO() on the transfer before
						// rethrowing.
						if (downloadTarget != null)
						{
							transfer.L(downloadTarget, det);
						}
						else
						{
							transfer.B(localFile, overwrite);
						}
					}
					catch (RBi error)
					{
						try
						{
							transfer.DO();
						}
						catch (RBi)
						{
						}
						throw error;
					}
					transfers.Add(transfer);
					g(1, transfer.DP(), transfer.DC());
					// Cleared so a later transfer does not resume at the same offset.
					startByte = 0L;
				}
			}
			if (!Ay())
			{
				string message = "Connection closed unexpectedly.";
				throw new RBi(Ou, message);
			}
			lock (((RHH)this).r)
			{
				try
				{
					while (transferQueue.T() > 0 || transfers.T() > 0)
					{
						if (transferQueue.T() > 0)
						{
							// After an interrupt no new pairs are taken, and the method returns
							// once no transfers remain open.
							if (interrupted && transfers.T() == 0)
							{
								return;
							}
							while (!interrupted && transferQueue.T() >= 2 && transfers.T() < simultaneousTransferLimit)
							{
								if (!Ay())
								{
									string message = "Connection closed unexpectedly.";
									throw new RBi(Ou, message);
								}
								string remoteName = (string)transferQueue.s(0);
								string localName = (string)transferQueue.s(1);
								transferQueue.ky(0);
								transferQueue.ky(0);
								try
								{
									Res queued = new Res(remoteName, null);
									queued.fH(localName);
									queued.z(remoteName);
									queued.jve.v(maxOutstandingPackets);
									if (useFxpStat)
									{
										queued.jve.p(0);
									}
									else
									{
										queued.jve.p(3);
									}
									queued.B(localName, overwrite);
									g(1, queued.DP(), queued.DC());
									if (queued != null)
									{
										transfers.Add(queued);
									}
								}
								catch (RBi error)
								{
									h(error.U(), error.T(), localName, remoteName);
								}
							}
						}
						// Each pass over the transfers sends at most one request per transfer,
						// waits one step, then handles at most one reply.
						for (int index = 0; index < transfers.T(); index++)
						{
							if (!Ay())
							{
								string message = "Connection closed unexpectedly.";
								throw new RBi(Ou, message);
							}
							Res transfer = (Res)transfers.s(index);
							// Transfers already closed are marked state 1 so the cleanup loop
							// removes them.
							if (transfer.q())
							{
								transfer.jve.p(1);
								continue;
							}
							// On interrupt, transfers holding a handle (states 4 and 5) go to
							// close, and those without one (state 3 or lower) end directly.
							if (interrupted && !transfer.jve.R())
							{
								if (3 < transfer.jve.f() && transfer.jve.f() < 6)
								{
									transfer.jve.p(6);
								}
								else if (transfer.jve.f() <= 3)
								{
									transfer.jve.p(10);
								}
							}
							// Every send is gated on jve.R() being false.
							if (transfer.jve.f() == 0 && !transfer.jve.R())
							{
								if (transfer.DC().Length == 0)
								{
									string message = "You must set RemoteFile before attempting a download or upload.";
									throw new RBi(1107, message);
								}
								string path = transfer.DC();
								if (!path.StartsWith(ReN.a(allowBackslashInName, RHH.lai), StringComparison.Ordinal))
								{
									path = ReN.h(allowBackslashInName, remotePath, transfer.DC());
								}
								iTz statRequest = ReN.D(17);
								statRequest.n(path, Ad());
								if (m >= 4)
								{
									statRequest.SF(65535);
								}
								SendPacket(statRequest);
								// The id is recorded so the reply can be matched to this transfer
								// later.
								transfer.jve.U(requestId);
								transfer.jve.p(2);
							}
							else if (transfer.jve.f() == 3 && !transfer.jve.R())
							{
								iTz openRequest = ReN.g(remotePath, transfer.DC(), currentAction, startByte, m, transferMode, overwrite, allowBackslashInName, RHH.lai, Ad());
								SendPacket(openRequest);
								transfer.jve.U(requestId);
								transfer.jve.p(4);
							}
							else if (transfer.jve.f() == 5 && !transfer.jve.R())
							{
								// Requests the next unrequested chunk: the confirmed position plus
								// one chunk per outstanding read. For example position 65536 with
								// two reads outstanding and 32768-byte chunks gives 131072.
								long offset = transfer.f() + (long)(transfer.jve.T() * maxFileData);
								// Reads are sent while within the known size; past it, or when the
								// size is 0, only one read at a time is allowed until the server
								// signals the end.
								if (((transfer.v() == 0L || offset > transfer.v()) && transfer.jve.T() == 0) || offset <= transfer.v())
								{
									iTz readRequest = ReN.D(5);
									readRequest.SQ(transfer.D());
									readRequest.SE(offset);
									readRequest.SF(maxFileData);
									SendPacket(readRequest);
									transfer.jve.U(requestId);
								}
							}
							else if (transfer.jve.f() == 6 && !transfer.jve.R())
							{
								iTz closeRequest = ReN.D(4);
								closeRequest.SQ(transfer.D());
								SendPacket(closeRequest);
								transfer.jve.U(requestId);
								transfer.jve.p(7);
							}
							((iGH)this).p();
							// Errors are collected rather than thrown so one failing file does not
							// stop the others.
							RBi error = null;
							try
							{
								if (incomingPackets.T() > 0)
								{
									// Finds the transfer with the oldest outstanding request; the
									// reply is handled for that transfer, which may differ from
									// the one this pass started with.
									int lowestId = requestId;
									for (int other = 0; other < transfers.T(); other++)
									{
										Res candidate = (Res)transfers.s(other);
										if (candidate.jve.T() > 0 && candidate.jve.s() < lowestId)
										{
											transfer = candidate;
											lowestId = candidate.jve.s();
										}
									}
									// If the first queued reply carries a later id than the oldest
									// outstanding request, it is left for a later pass.
									if (((iTz)incomingPackets.s(0)).L(1) > lowestId)
									{
										continue;
									}
									// The attributes are kept in jux and applied once the handle
									// arrives in state 4.
									if (transfer.jve.f() == 2)
									{
										iTz attributesResponse = p(105, 0, lowestId, "Get file properties");
										transfer.jve.jux = new ReV(attributesResponse, m);
										transfer.jve.T(lowestId);
										transfer.jve.p(3);
									}
									else if (transfer.jve.f() == 4)
									{
										iTz handleResponse = p(102, 0, lowestId, "Open remote file");
										transfer.f(handleResponse.Jh());
										if (transfer.jve.jux != null)
										{
											transfer.K(transfer.jve.jux.m);
											transfer.I(transfer.jve.jux.b);
											transfer.U(transfer.jve.jux.l);
											transfer.M(transfer.jve.jux.E);
										}
										transfer.jve.T(lowestId);
										transfer.jve.p(5);
									}
									else if (transfer.jve.f() == 5)
									{
										// Status 1 is accepted so end of file arrives as a status
										// reply rather than an exception.
										iTz dataResponse = p(103, 1, lowestId, "Read remote file");
										transfer.jve.T(lowestId);
										if (ReO.bH(dataResponse) == 103)
										{
											bool limitReached = false;
											byte[] chunk = dataResponse.Jh();
											// Trims the chunk that would pass the byte cap and
											// then closes; for example with S = 100000 and 98304
											// already counted, a 32768-byte chunk is cut to 1696
											// bytes.
											if (transfer.S > 0 && (long)chunk.Length + transfer.DD() > transfer.S)
											{
												chunk = RHz.D(chunk, 0, (int)(transfer.S - transfer.DD()));
												limitReached = true;
											}
											transfer.g(transfer.f() + chunk.Length);
											transfer.R((long)chunk.Length);
											RCD output = transfer.w();
											if (output != null)
											{
												// Line endings are converted only in mode 1 and only
												// when ReN.q(localEol, serverEol) is true.
												if (transferMode == 1 && ReN.q(localEol, serverEol))
												{
													ReN.D(output, chunk, serverEol, localEol);
												}
												else
												{
													output.PC(chunk);
												}
											}
											// Progress in percent: 50000 of 200000 gives 25, and
											// an unknown size of 0 gives -1.
											int percent = ((transfer.v() != 0L) ? ((int)((double)transfer.f() / (double)transfer.v() * 100.0)) : (-1));
											// The cancel flag starts as limitReached, so a reached
											// cap closes the file even if the handler leaves it
											// alone; the handler can also set it to stop early.
											bool[] cancel = new bool[1] { limitReached };
											a(1, transfer.DP(), transfer.DC(), transfer.f(), percent, chunk, cancel);
											if (cancel[0])
											{
												transfer.jve.p(6);
											}
										}
										else if (ReO.bH(dataResponse) == 101 && lastStatusCode == 1)
										{
											transfer.jve.p(6);
										}
									}
									else if (transfer.jve.f() == 7)
									{
										// Status 1 is accepted for the close reply; the transfer
										// ends once it has no outstanding requests.
										iTz closeResponse = p(103, 1, lowestId, "Close file handle");
										transfer.jve.T(lowestId);
										if (ReO.bH(closeResponse) == 101 && transfer.jve.T() == 0)
										{
											transfer.jve.p(10);
										}
									}
								}
							}
							catch (RBi ex)
							{
								error = ex;
							}
							catch (IOException ex)
							{
								string message = "Cannot write LocalFile: " + RBi.U(ex);
								error = new RBi(304, message);
							}
							bool finished = false;
							if (transfer.jve.f() == 10 || error != null)
							{
								transfer.DO();
								// For error 1103, q() is called on an RBz for the local file path.
								if (error != null && error.U() == 1103)
								{
									new RBz(transfer.DP()).q();
								}
								finished = true;
							}
							if (error != null)
							{
								// Single mode throws the first error; queued mode reports it
								// against that pair and goes on.
								if (single)
								{
									throw error;
								}
								h(error.U(), error.T(), transfer.DP(), transfer.DC());
							}
							else if (finished)
							{
								I(1, transfer.DP(), transfer.DC());
								if (preserveFileTime)
								{
									SetLocalFileTimes(transfer.DP(), transfer.a(), transfer.R(), transfer.K());
								}
							}
						}
						// Removes transfers that are closed, finished (state 10) or marked state
						// 1, without skipping the entry after a removal.
						int position = 0;
						while (position < transfers.T())
						{
							Res entry = (Res)transfers.s(position);
							if (!entry.q() && entry.jve.f() != 10 && entry.jve.f() != 1)
							{
								position++;
							}
							else
							{
								transfers.ky(position);
							}
						}
					}
				}
				finally
				{
					// Runs before the cleanup, so an interrupt raises 301 after the loop has
					// stopped.
					CheckInterrupted();
					CloseTransfers(transfers);
				}
			}
		}

		/// <summary>
		/// One-request-at-a-time download: each pass sends one read per open transfer and waits for
		/// its reply, so transfers take turns chunk by chunk.
		/// </summary>
		private void DownloadSync()
		{
			RCi transfers = new RCi();
			bool single = false;
			bool startedSingle = false;
			lock (((RHH)this).r)
			{
				// Queue mode opens the first batch here and refills after each pass; single mode
				// opens remoteFile at startByte.
				if (transferQueue.T() > 0)
				{
					StartQueuedTransfers(transfers);
				}
				else
				{
					startedSingle = true;
					single = true;
					Res transfer = OpenTransfer(remoteFile, startByte);
					transfer.S = transferredDataLimit;
					try
					{
						if (downloadTarget != null)
						{
							transfer.L(downloadTarget, det);
						}
						else
						{
							transfer.B(localFile, overwrite);
						}
					}
					catch (RBi error)
					{
						try
						{
							transfer.DO();
							sJ(transfer.D());
						}
						catch (RBi)
						{
						}
						throw error;
					}
					transfers.Add(transfer);
					g(1, transfer.DP(), transfer.DC());
					startByte = 0L;
				}
			}
			if (!Ay())
			{
				string message = "Connection closed unexpectedly.";
				throw new RBi(Ou, message);
			}
			lock (((RHH)this).r)
			{
				try
				{
					while (true)
					{
						bool anyFinished = false;
						for (int index = 0; index < transfers.T(); index++)
						{
							if (!Ay())
							{
								string message = "Connection closed unexpectedly.";
								throw new RBi(Ou, message);
							}
							// Checked once per transfer per pass, so an interrupt stops the
							// download within one chunk.
							CheckInterrupted();
							((RHH)this).c();
							Res transfer = (Res)transfers.s(index);
							if (transfer.q())
							{
								anyFinished = true;
								continue;
							}
							RBi error = null;
							bool finished = false;
							try
							{
								// Each read starts at the transfer's current position and asks for
								// one full chunk.
								iTz request = ReN.D(5);
								request.SQ(transfer.D());
								request.SE(transfer.f());
								request.SF(maxFileData);
								iTz response = SendAndReceive(request, 103, 1, "Read remote file");
								if (ReO.bH(response) == 103)
								{
									bool limitReached = false;
									byte[] chunk = response.Jh();
									if (transfer.S > 0 && (long)chunk.Length + transfer.DD() > transfer.S)
									{
										chunk = RHz.D(chunk, 0, (int)(transfer.S - transfer.DD()));
										limitReached = true;
									}
									transfer.g(transfer.f() + chunk.Length);
									transfer.R((long)chunk.Length);
									RCD output = transfer.w();
									if (output != null)
									{
										if (transferMode == 1 && ReN.q(localEol, serverEol))
										{
											ReN.D(output, chunk, serverEol, localEol);
										}
										else
										{
											output.PC(chunk);
										}
									}
									int percent = ((transfer.v() != 0L) ? ((int)((double)transfer.f() / (double)transfer.v() * 100.0)) : (-1));
									bool[] cancel = new bool[1] { limitReached };
									a(1, transfer.DP(), transfer.DC(), transfer.f(), percent, chunk, cancel);
									finished = cancel[0];
								}
								else if (ReO.bH(response) == 101)
								{
									// Status 1 (end of file) finishes the transfer; other accepted
									// statuses leave it for another pass.
									finished = lastStatusCode == 1;
								}
							}
							catch (RBi ex)
							{
								error = ex;
							}
							catch (IOException ex)
							{
								string message = "Cannot write LocalFile: " + RBi.U(ex);
								error = new RBi(304, message);
							}
							if (finished || error != null)
							{
								anyFinished = true;
								transfer.DO();
								// After error 201 the remote handle is not closed here; close
								// failures become the transfer's error or, if one is already set,
								// an extra report.
								if (error == null || error.U() != 201)
								{
									try
									{
										sJ(transfer.D());
									}
									catch (RBi closeError)
									{
										if (error == null)
										{
											error = closeError;
										}
										else
										{
											h(closeError.U(), "Failed to close remote file: " + closeError.T(), transfer.DP(), transfer.DC());
										}
									}
								}
							}
							if (error != null)
							{
								if (single)
								{
									throw error;
								}
								h(error.U(), error.T(), transfer.DP(), transfer.DC());
							}
							else if (finished)
							{
								I(1, transfer.DP(), transfer.DC());
								if (preserveFileTime)
								{
									SetLocalFileTimes(transfer.DP(), transfer.a(), transfer.R(), transfer.K());
								}
							}
						}
						int position = 0;
						// Only runs when this pass saw a closed or finished transfer.
						while (anyFinished && position < transfers.T())
						{
							if (((Res)transfers.s(position)).q())
							{
								transfers.ky(position);
							}
							else
							{
								position++;
							}
						}
						// Queue mode takes new pairs after each pass to keep up to the limit open.
						if (!startedSingle)
						{
							kk(0);
							StartQueuedTransfers(transfers);
						}
						if (transfers.T() <= 0)
						{
							return;
						}
						// Single mode throws errors only while one transfer remains.
						single = single && !(transfers.T() > 1);
					}
				}
				finally
				{
					// Whatever is still open is closed even when the loop throws.
					CloseTransfers(transfers);
				}
			}
		}

		/// <summary>
		/// Pipelined upload using the same state numbers as DownloadAsync, plus states 8 and 9 to
		/// set the remote times after closing when preserveFileTime is on.
		/// </summary>
		private void UploadAsync()
		{
			RCi transfers = new RCi();
			bool single = false;
			bool startedSingle = false;
			// Reused for every chunk; lastChunk keeps a copy of the most recent data for the
			// progress event raised when a write is acknowledged.
			byte[] buffer = new byte[maxFileData];
			byte[] lastChunk = null;
			RBi transferError = null;
			lock (((RHH)this).r)
			{
				tE();
				if (transferQueue.T() <= 0)
				{
					single = true;
					startedSingle = true;
					long[] size = new long[1];
					RCD input = null;
					try
					{
						// Only a local file is opened here, positioned at startByte; an
						// uploadSource stream is used as given.
						if (uploadSource == null)
						{
							input = Res.D(localFile, size, startByte);
						}
					}
					catch (RBi error)
					{
						if (input != null)
						{
							try
							{
								input.tG();
							}
							catch (IOException)
							{
							}
						}
						throw error;
					}
					Res transfer = new Res(remoteFile, null);
					transfer.S = transferredDataLimit;
					transfer.g(startByte);
					transfer.fH(localFile);
					transfer.z(remoteFile);
					transfer.jve.v(maxOutstandingPackets);
					// Action 4 opens at once (state 3); action 5 stats first (state 0) so writing
					// can start at the remote size.
					if (currentAction == 4)
					{
						transfer.jve.p(3);
					}
					else if (currentAction == 5)
					{
						transfer.jve.p(0);
					}
					try
					{
						if (uploadSource != null)
						{
							try
							{
								// A stream that cannot skip startByte bytes only raises an error
								// event, and the upload goes on from the stream's position.
								if (startByte > 0)
								{
									uploadSource.dP(startByte);
								}
							}
							catch (IOException)
							{
								FG(RHH.X, "Failed to skip '" + startByte + "' bytes for upload stream.");
							}
							transfer.L("", uploadSource, det);
							try
							{
								// A size that cannot be read is ignored, leaving the total
								// unknown.
								transfer.K(uploadSource.tS() + ((currentAction == 4) ? startByte : 0));
							}
							catch (Exception)
							{
							}
						}
						else
						{
							transfer.L(localFile, input, true);
							// Action 4 counts the whole file as the total, action 5 the part after
							// startByte.
							transfer.K(size[0] - ((currentAction == 4) ? 0 : startByte));
						}
						// For action 4, startByte is passed to o() before any data is written, so
						// progress starts from that offset.
						if (currentAction == 4)
						{
							transfer.o(startByte);
						}
					}
					catch (RBi error)
					{
						try
						{
							transfer.DO();
							sJ(transfer.D());
						}
						catch (RBi)
						{
						}
						throw error;
					}
					transfers.Add(transfer);
					g(0, transfer.DP(), transfer.DC());
				}
			}
			if (!Ay())
			{
				string message = "Connection closed unexpectedly.";
				throw new RBi(Ou, message);
			}
			lock (((RHH)this).r)
			{
				try
				{
					while (transferQueue.T() > 0 || transfers.T() > 0)
					{
						if (transferQueue.T() > 0)
						{
							if (interrupted && transfers.T() == 0)
							{
								return;
							}
							while (!interrupted && transferQueue.T() >= 2 && transfers.T() < simultaneousTransferLimit)
							{
								if (!Ay())
								{
									string message = "Connection closed unexpectedly.";
									throw new RBi(Ou, message);
								}
								string remoteName = (string)transferQueue.s(0);
								string localName = (string)transferQueue.s(1);
								transferQueue.ky(0);
								transferQueue.ky(0);
								try
								{
									Res queued = new Res(remoteName, null);
									queued.fH(localName);
									queued.z(remoteName);
									queued.jve.v(maxOutstandingPackets);
									if (currentAction == 4)
									{
										queued.jve.p(3);
									}
									else if (currentAction == 5)
									{
										queued.jve.p(0);
									}
									long[] size = new long[1];
									RCD input = null;
									try
									{
										input = Res.D(localName, size, 0L);
										queued.L(localName, input, true);
										queued.K(size[0]);
										g(0, queued.DP(), queued.DC());
									}
									catch (RBi error)
									{
										if (input != null)
										{
											try
											{
												input.tG();
											}
											catch (IOException)
											{
											}
										}
										throw error;
									}
									if (queued != null)
									{
										transfers.Add(queued);
									}
								}
								catch (RBi error)
								{
									h(error.U(), error.T(), localName, remoteName);
								}
							}
						}
						for (int index = 0; index < transfers.T(); index++)
						{
							if (!Ay())
							{
								string message = "Connection closed unexpectedly.";
								throw new RBi(Ou, message);
							}
							Res transfer = (Res)transfers.s(index);
							if (transfer.q())
							{
								transfer.jve.p(1);
								continue;
							}
							if (interrupted && !transfer.jve.R())
							{
								if (3 < transfer.jve.f() && transfer.jve.f() < 6)
								{
									transfer.jve.p(6);
								}
								else if (transfer.jve.f() <= 3)
								{
									transfer.jve.p(10);
								}
							}
							if (transfer.jve.f() == 0 && !transfer.jve.R())
							{
								// Only action 5 sends a stat; action 4 moves straight to opening.
								if (currentAction == 5)
								{
									if (transfer.DC().Length == 0)
									{
										string message = "You must set RemoteFile before attempting a download or upload.";
										throw new RBi(1107, message);
									}
									string path = transfer.DC();
									if (!path.StartsWith(ReN.a(allowBackslashInName, RHH.lai), StringComparison.Ordinal))
									{
										path = ReN.h(allowBackslashInName, remotePath, transfer.DC());
									}
									iTz statRequest = ReN.D(17);
									statRequest.n(path, Ad());
									if (m >= 4)
									{
										statRequest.SF(65535);
									}
									SendPacket(statRequest);
									transfer.jve.U(requestId);
									transfer.jve.p(2);
								}
								else
								{
									// The continue skips this pass's wait and reply handling for
									// that transfer.
									transfer.jve.p(3);
									continue;
								}
							}
							else if (transfer.jve.f() == 3 && !transfer.jve.R())
							{
								if (transfer.DC().Length == 0)
								{
									string message = "You must set RemoteFile before attempting a download or upload.";
									throw new RBi(1107, message);
								}
								iTz openRequest = ReN.g(remotePath, transfer.DC(), currentAction, startByte, m, transferMode, overwrite, allowBackslashInName, RHH.lai, Ad());
								SendPacket(openRequest);
								transfer.jve.U(requestId);
								transfer.jve.p(4);
							}
							else if (transfer.jve.f() == 5 && !transfer.jve.R())
							{
								// In real-time mode the wait timer is created on the first read.
								if (realTimeUpload && transfer.z() == null)
								{
									transfer.c(new iGj().sQ(realTimeUploadAgeLimit));
								}
								try
								{
									// No data read either waits for more (real-time mode while
									// z().sw(iGj.f()) is positive) or, once no writes are
									// outstanding, moves to close.
									int read = transfer.s().EF(buffer, 0, buffer.Length);
									if (read <= 0)
									{
										if (realTimeUpload && transfer.z().sw(iGj.f()) > 0)
										{
											continue;
										}
										if (transfer.jve.T() == 0)
										{
											transfer.jve.p(6);
										}
									}
									else
									{
										iTz writeRequest = ReN.D(6);
										writeRequest.SQ(transfer.D());
										writeRequest.SE(transfer.f());
										// Conversion can change the chunk's length, so the
										// expected total is adjusted by the difference unless
										// uploading in real-time mode.
										if (transferMode == 1 && ReN.q(localEol, serverEol))
										{
											int originalLength = read;
											lastChunk = ReN.X(buffer, localEol, serverEol, read);
											read = lastChunk.Length;
											writeRequest.R(lastChunk, 0, read);
											if (!realTimeUpload)
											{
												transfer.K(transfer.v() + (read - originalLength));
											}
										}
										else
										{
											writeRequest.R(buffer, 0, read);
											lastChunk = new byte[read];
											RBH.Y(buffer, 0, lastChunk, 0, read);
										}
										SendPacket(writeRequest);
										transfer.jve.U(requestId);
										// The position moves forward when the write is sent, so
										// the next chunk goes to the following offset before this
										// one is acknowledged.
										transfer.g(transfer.f() + read);
										transfer.o(read);
									}
								}
								catch (RBi ex)
								{
									transferError = ex;
								}
								catch (IOException ex)
								{
									string message = "Cannot read LocalFile: " + RBi.U(ex);
									transferError = new RBi(RHH.X, message);
								}
							}
							else if (transfer.jve.f() == 6 && !transfer.jve.R())
							{
								iTz closeRequest = ReN.D(4);
								closeRequest.SQ(transfer.D());
								SendPacket(closeRequest);
								transfer.jve.U(requestId);
								transfer.jve.p(7);
							}
							else if (transfer.jve.f() == 8 && !transfer.jve.R())
							{
								iTz setTimesRequest = BuildSetTimesPacket(transfer);
								SendPacket(setTimesRequest);
								transfer.jve.U(requestId);
								transfer.jve.p(9);
							}
							((iGH)this).p();
							try
							{
								if (incomingPackets.T() > 0)
								{
									int lowestId = requestId;
									for (int other = 0; other < transfers.T(); other++)
									{
										Res candidate = (Res)transfers.s(other);
										if (candidate.jve.T() > 0 && candidate.jve.s() < lowestId)
										{
											transfer = candidate;
											lowestId = candidate.jve.s();
										}
									}
									if (((iTz)incomingPackets.s(0)).L(1) > lowestId)
									{
										continue;
									}
									// A failed stat is ignored, since for action 5 a missing
									// remote file just means writing starts at its normal offset.
									if (transfer.jve.f() == 2)
									{
										try
										{
											iTz attributesResponse = p(105, 0, lowestId, "Get file properties");
											transfer.jve.jux = new ReV(attributesResponse, m);
										}
										catch (RBi)
										{
										}
										transfer.jve.T(lowestId);
										transfer.jve.p(3);
									}
									else if (transfer.jve.f() == 4)
									{
										iTz handleResponse = null;
										// Single mode lets an open failure propagate; queued mode
										// closes the local input, ends that transfer, reports the
										// error and goes on.
										if (startedSingle)
										{
											handleResponse = p(102, 0, lowestId, "Open remote file");
										}
										else
										{
											try
											{
												handleResponse = p(102, 0, lowestId, "Open remote file");
											}
											catch (RBi openError)
											{
												if (transfer.s() != null)
												{
													try
													{
														transfer.s().tG();
													}
													catch (IOException)
													{
													}
												}
												transfer.jve.T(lowestId);
												transfer.jve.p(10);
												h(openError.U(), openError.T(), transfer.DP(), transfer.DC());
												continue;
											}
										}
										if (transferError == null)
										{
											transfer.f(handleResponse.Jh());
											// Action 5 continues at the remote file's size taken
											// from the stat reply.
											if (currentAction == 5 && transfer.jve.jux != null)
											{
												transfer.g(transfer.jve.jux.m);
											}
											transfer.jve.p(5);
										}
										// Cleared once the first open is answered so queued files
										// start at 0.
										startByte = 0L;
										transfer.jve.T(lowestId);
									}
									else if (transfer.jve.f() == 5)
									{
										try
										{
											p(101, 0, lowestId, "Write remote file");
										}
										catch (RBi writeError)
										{
											// A 1103 failure while other writes of the same
											// transfer are still outstanding calls jve.v(jve.T())
											// and skips the rest of this pass; any other write
											// error becomes the transfer's error.
											if (writeError.U() == 1103)
											{
												transfer.jve.T(lowestId);
												if (transfer.jve.T() > 0)
												{
													transfer.jve.v(transfer.jve.T());
													continue;
												}
											}
											throw writeError;
										}
										transfer.jve.T(lowestId);
										// Progress in percent of DN() against v(); real-time
										// uploads and an unknown size of 0 report -1.
										int percent = ((transfer.v() != 0L && !realTimeUpload) ? ((int)((double)transfer.DN() / (double)transfer.v() * 100.0)) : (-1));
										bool[] cancel = new bool[1];
										a(0, transfer.DP(), transfer.DC(), transfer.DN(), percent, lastChunk, cancel);
										if (cancel[0])
										{
											transfer.jve.p(6);
										}
										// Each acknowledged write restarts the real-time wait.
										if (realTimeUpload)
										{
											transfer.c(new iGj().sQ(realTimeUploadAgeLimit));
										}
									}
									else if (transfer.jve.f() == 7)
									{
										iTz closeResponse = p(103, 1, lowestId, "Close file handle");
										transfer.jve.T(lowestId);
										if (ReO.bH(closeResponse) == 101 && transfer.jve.T() == 0)
										{
											// Times are set only for uploads that were not
											// interrupted.
											if (preserveFileTime && !interrupted)
											{
												transfer.jve.p(8);
											}
											else
											{
												transfer.jve.p(10);
											}
										}
									}
									else if (transfer.jve.f() == 9)
									{
										iTz setTimesResponse = p(101, 0, lowestId, "Set file properties");
										transfer.jve.T(lowestId);
										if (ReO.bH(setTimesResponse) == 101 && transfer.jve.T() == 0)
										{
											transfer.jve.p(10);
										}
									}
								}
							}
							catch (RBi ex)
							{
								transferError = ex;
							}
							bool finished = false;
							if (transfer.jve.f() == 10 || transferError != null)
							{
								transfer.DO();
								finished = true;
							}
							if (transferError != null)
							{
								// Single mode throws; queued mode reports the error and clears it
								// so it does not carry over to the next transfer.
								if (single)
								{
									throw transferError;
								}
								h(transferError.U(), transferError.T(), transfer.DP(), transfer.DC());
								transferError = null;
							}
							else if (finished)
							{
								I(1, transfer.DP(), transfer.DC());
							}
						}
						int position = 0;
						while (position < transfers.T())
						{
							Res entry = (Res)transfers.s(position);
							if (!entry.q() && entry.jve.f() != 10 && entry.jve.f() != 1)
							{
								position++;
							}
							else
							{
								transfers.ky(position);
							}
						}
					}
				}
				finally
				{
					CheckInterrupted();
					CloseTransfers(transfers);
				}
			}
		}

		/// <summary>
		/// Upload that, for a single file, sends writes without waiting and collects the
		/// acknowledgements as they arrive; queued files send one write at a time and wait for each
		/// answer.
		/// </summary>
		private void UploadSync()
		{
			RCi transfers = new RCi();
			bool single = false;
			// Created only in single mode; being null also marks queue mode, which triggers
			// refills after each pass.
			RCi pendingWrites = null;
			lock (((RHH)this).r)
			{
				tE();
				if (transferQueue.T() > 0)
				{
					StartQueuedTransfers(transfers);
				}
				else
				{
					pendingWrites = new RCi();
					single = true;
					long[] size = new long[1];
					RCD input = null;
					try
					{
						if (uploadSource == null)
						{
							input = Res.D(localFile, size, startByte);
						}
					}
					catch (RBi error)
					{
						if (input != null)
						{
							try
							{
								input.tG();
							}
							catch (IOException)
							{
							}
						}
						throw error;
					}
					Res transfer = null;
					try
					{
						// If opening the remote file fails, the local input, and an uploadSource
						// when det is true, are closed before rethrowing.
						transfer = OpenTransfer(remoteFile, startByte);
					}
					catch (RBi error)
					{
						if (input != null)
						{
							try
							{
								input.tG();
							}
							catch (IOException)
							{
							}
						}
						if (uploadSource != null && det)
						{
							try
							{
								uploadSource.tG();
							}
							catch (IOException)
							{
							}
						}
						throw error;
					}
					try
					{
						if (uploadSource != null)
						{
							try
							{
								if (startByte > 0)
								{
									uploadSource.dP(startByte);
								}
							}
							catch (IOException)
							{
								FG(RHH.X, "Failed to skip '" + startByte + "' bytes for upload stream.");
							}
							transfer.L("", uploadSource, det);
							try
							{
								transfer.K(uploadSource.tS() + ((currentAction == 4) ? startByte : 0));
							}
							catch (IOException)
							{
							}
						}
						else
						{
							transfer.L(localFile, input, true);
							transfer.K(size[0] - ((currentAction == 4) ? 0 : startByte));
						}
						if (currentAction == 4)
						{
							transfer.o(startByte);
						}
					}
					catch (RBi error)
					{
						try
						{
							transfer.DO();
							sJ(transfer.D());
						}
						catch (RBi)
						{
						}
						throw error;
					}
					transfers.Add(transfer);
					g(0, transfer.DP(), transfer.DC());
					startByte = 0L;
				}
			}
			if (!Ay())
			{
				string message = "Connection closed unexpectedly.";
				throw new RBi(Ou, message);
			}
			lock (((RHH)this).r)
			{
				try
				{
					byte[] buffer = new byte[maxFileData];
					while (true)
					{
						bool anyFinished = false;
						for (int index = 0; index < transfers.T(); index++)
						{
							if (!Ay())
							{
								string message = "Connection closed unexpectedly.";
								throw new RBi(Ou, message);
							}
							CheckInterrupted();
							((RHH)this).c();
							Res transfer = (Res)transfers.s(index);
							if (transfer.q())
							{
								anyFinished = true;
								continue;
							}
							// The real-time wait timer is created on the first read of each
							// transfer.
							if (realTimeUpload && transfer.z() == null)
							{
								transfer.c(new iGj().sQ(realTimeUploadAgeLimit));
							}
							RBi error = null;
							bool finished = false;
							byte[] chunk = null;
							try
							{
								int read = transfer.s().EF(buffer, 0, buffer.Length);
								// Reading nothing finishes the upload unless real-time mode is
								// still waiting for more data.
								if (read <= 0)
								{
									if (realTimeUpload && transfer.z().sw(iGj.f()) > 0)
									{
										continue;
									}
									finished = true;
								}
								if (!finished)
								{
									iTz writeRequest = ReN.D(6);
									writeRequest.SQ(transfer.D());
									writeRequest.SE(transfer.f());
									if (transferMode == 1 && ReN.q(localEol, serverEol))
									{
										int originalLength = read;
										chunk = ReN.X(buffer, localEol, serverEol, read);
										read = chunk.Length;
										writeRequest.R(chunk, 0, read);
										if (!realTimeUpload)
										{
											transfer.K(transfer.v() + (read - originalLength));
										}
									}
									else
									{
										writeRequest.R(buffer, 0, read);
										chunk = new byte[read];
										RBH.Y(buffer, 0, chunk, 0, read);
									}
									// Reset so a stale status does not carry into this write.
									lastStatusCode = 0;
									if (pendingWrites != null)
									{
										SendPacket(writeRequest);
										pendingWrites.T((object)requestId);
										// kk(0) is called whenever more than 200 writes are
										// awaiting acknowledgement.
										if (pendingWrites.T() > 200)
										{
											kk(0);
										}
										// Drains replies that have already arrived, matched in
										// order to the oldest pending ids; the first failure
										// becomes the transfer's error.
										while (incomingPackets.T() > 0)
										{
											try
											{
												p(101, 0, (int)pendingWrites.v(0), "Write remote file");
											}
											catch (RBi writeError)
											{
												if (error == null)
												{
													error = writeError;
												}
											}
											finally
											{
												pendingWrites.ky(0);
											}
										}
									}
									else
									{
										SendAndReceive(writeRequest, 101, 0, "Write remote file");
									}
									transfer.g(transfer.f() + read);
									transfer.o(read);
									int percent = ((transfer.v() != 0L && !realTimeUpload) ? ((int)((double)transfer.DN() / (double)transfer.v() * 100.0)) : (-1));
									bool[] cancel = new bool[1];
									a(0, transfer.DP(), transfer.DC(), transfer.DN(), percent, chunk, cancel);
									finished = cancel[0];
									if (realTimeUpload)
									{
										transfer.c(new iGj().sQ(realTimeUploadAgeLimit));
									}
								}
							}
							catch (RBi ex)
							{
								error = ex;
							}
							catch (IOException ex)
							{
								string message = "Cannot read LocalFile: " + RBi.U(ex);
								error = new RBi(RHH.X, message);
							}
							iTz setTimesRequest = null;
							if (finished || error != null)
							{
								anyFinished = true;
								// Built before the close and sent after it succeeds; a failure to
								// send it only raises event 1100.
								if (error == null & finished && preserveFileTime)
								{
									setTimesRequest = BuildSetTimesPacket(transfer);
								}
								transfer.DO();
								try
								{
									// All outstanding acknowledgements are collected before the
									// handle is closed, so late write errors still surface.
									while (pendingWrites != null && pendingWrites.T() > 0)
									{
										try
										{
											p(101, 0, (int)pendingWrites.v(0), "Write remote file");
										}
										catch (RBi writeError)
										{
											if (error == null)
											{
												error = writeError;
											}
										}
										finally
										{
											pendingWrites.ky(0);
										}
									}
									pendingWrites = null;
									sJ(transfer.D());
								}
								catch (RBi closeError)
								{
									error = closeError;
								}
							}
							if (error != null)
							{
								if (single)
								{
									throw error;
								}
								h(error.U(), error.T(), transfer.DP(), transfer.DC());
							}
							else if (finished)
							{
								if (setTimesRequest != null)
								{
									try
									{
										SendAndReceive(setTimesRequest, 101, 0, "Set file properties");
									}
									catch (Exception ex)
									{
										FG(1100, "Failed to set remote file times. (" + RBi.U(ex) + ")");
									}
								}
								I(1, transfer.DP(), transfer.DC());
							}
						}
						int position = 0;
						while (anyFinished && position < transfers.T())
						{
							if (((Res)transfers.s(position)).q())
							{
								transfers.ky(position);
							}
							else
							{
								position++;
							}
						}
						// Queue mode refills from the pairs after each pass; single mode returns
						// once its transfer is gone.
						if (pendingWrites == null)
						{
							kk(0);
							StartQueuedTransfers(transfers);
						}
						if (transfers.T() <= 0)
						{
							break;
						}
						single = single && !(transfers.T() > 1);
					}
				}
				finally
				{
					CloseTransfers(transfers);
				}
			}
		}

		/// <summary>
		/// Builds a request carrying the local file's times: by handle (type 10) from version 4,
		/// otherwise by path (type 9). A failure raises event 1100 and returns whatever request was
		/// built.
		/// </summary>
		private iTz BuildSetTimesPacket(Res transfer)
		{
			iTz request = null;
			try
			{
				if (m >= 4)
				{
					request = ReN.D(10);
					request.SQ(transfer.D());
				}
				else
				{
					string path = ReN.h(allowBackslashInName, remotePath, transfer.DC());
					request = ReN.D(9);
					request.n(path, Ad());
				}
				ReV attributes = new ReV();
				RBz file = new RBz(transfer.DP());
				attributes.I(56);
				attributes.QJ(file.v());
				attributes.g(file.c());
				attributes.n(file.o());
				attributes.n(request, m);
			}
			catch (Exception error)
			{
				FG(1100, "Failed to set remote file times. (" + RBi.U(error) + ")");
			}
			return request;
		}

		/// <summary>
		/// Throws 301 when an interrupt is pending; RBR.f(r, 0) is called on the shared lock just
		/// before the check.
		/// </summary>
		private void CheckInterrupted()
		{
			if (!checkInterrupt)
			{
				return;
			}
			lock (((RHH)this).r)
			{
				RBR.f(((RHH)this).r, 0);
				if (interrupted)
				{
					throw new RBi(301, "Interrupted.");
				}
			}
		}

		private string EnsureTrailingSlash(string path)
		{
			// Appends "/" only when RHz.Lx is false and normalization is on: "/home/u" becomes
			// "/home/u/", while "/home/u/", "." and ".." are left as they are.
			if (!RHz.Lx(path) && normalizeRemotePath && !path.EndsWith("/", StringComparison.Ordinal) && !path.EndsWith(".", StringComparison.Ordinal) && !path.EndsWith("..", StringComparison.Ordinal))
			{
				return path + "/";
			}
			return path;
		}

		/// <summary>
		/// <para>Converts a relative server-side file path to an absolute server-side file path.</para>
		/// </summary>
		private string ResolveRealPath(string path)
		{
			// Sends a realpath request (type 16); status 2 is accepted and turned into error 1106.
			iTz request = ReN.D(16);
			request.n(path, Ad());
			// The control byte is sent only for the values 2 and 3.
			if (realPathControlFlag == 2 || realPathControlFlag == 3)
			{
				request.Sp((byte)realPathControlFlag);
			}
			iTz response = SendAndReceive(request, 104, 2, "Canonicalize path");
			if (lastStatusCode == 2)
			{
				string message = "Cannot resolve path \"" + path + "\": path does not exist.";
				throw new RBi(1106, message);
			}
			// The name count is skipped and the first name is taken; a trailing ReQ.khg is added
			// so the result can serve as a directory base.
			response.a();
			path = response.Sn(Ad());
			if (!path.EndsWith(ReQ.khg, StringComparison.Ordinal))
			{
				path += ReQ.khg;
			}
			return path;
		}

		public bool CR()
		{
			return ef(remoteFile);
		}

		/// <summary>
		/// Reports whether a path exists with a stat request; always false when Ay() is false.
		/// </summary>
		public bool ef(string path)
		{
			if (!Ay())
			{
				return false;
			}
			if (!path.StartsWith(ReN.a(allowBackslashInName, RHH.lai), StringComparison.Ordinal))
			{
				path = ReN.h(allowBackslashInName, remotePath, path);
			}
			iTz request = ReN.D(17);
			request.n(path, Ad());
			// Version 4 and later send an empty flags value since only existence matters.
			if (m >= 4)
			{
				request.SF(0);
			}
			iTz response = SendAndReceive(request, 105, 2, "Get file properties");
			// Status 2 means missing; status 0 counts as present, and any other status has already
			// thrown in p.
			if (ReO.bH(response) == 101)
			{
				return lastStatusCode != 2;
			}
			return ReO.bH(response) == 105;
		}

		/// <summary>
		/// Fetches attributes on first use and caches them until remoteFile changes or ew replaces
		/// them.
		/// </summary>
		public ReV CB()
		{
			if (fileAttributes == null)
			{
				if (useSessionChannel)
				{
					fileAttributes = sessionChannel.aH(false);
				}
				else
				{
					s(13);
				}
			}
			return fileAttributes;
		}

		public void ew(ReV attributes)
		{
			fileAttributes = attributes;
		}

		/// <summary>
		/// Passes fileTimeFormat, the pattern "MM/dd/yyyy HH:mm:ss" and useServerFileTime to ReN.Y.
		/// </summary>
		public string eI(long time)
		{
			return ReN.Y(time, fileTimeFormat, "MM/dd/yyyy HH:mm:ss", useServerFileTime);
		}

		/// <summary>
		/// Applies each time that is above 0; each failure raises event 1100 on its own and does
		/// not stop the rest.
		/// </summary>
		private void SetLocalFileTimes(string path, long modified, long accessed, long created)
		{
			RBz file = new RBz(path);
			if (modified > 0)
			{
				try
				{
					file.p(modified);
				}
				catch (Exception)
				{
					FG(1100, "Failed to set last modified time. (file: " + path + ")");
				}
			}
			if (accessed > 0)
			{
				try
				{
					file.K(accessed);
				}
				catch (Exception)
				{
					FG(1100, "Failed to set last accessed time. (file: " + path + ")");
				}
			}
			if (created > 0)
			{
				try
				{
					file.h(created);
				}
				catch (Exception)
				{
					FG(1100, "Failed to set creation time. (file: " + path + ")");
				}
			}
		}

		public override void mj(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.Ex(code, message);
			}
		}

		/// <summary>
		/// Rebuilds SFTP packets from channel data that can split or join them at any byte. For
		/// example 10 bytes made of a length prefix of 6 and 6 body bytes queue one packet and
		/// leave the state ready for the next prefix.
		/// </summary>
		protected internal override void Vk(ReU channel, iTz data)
		{
			int remaining = data.a();
			int count = 0;
			while (remaining > 0)
			{
				// The prefix may arrive over several calls; lengthBytesRead tracks how much has
				// come so far.
				if (readState == 0)
				{
					count = Math.Min(remaining, 4 - lengthBytesRead);
					data.p(lengthBuffer, lengthBytesRead, count);
					lengthBytesRead += count;
					remaining -= count;
					if (lengthBytesRead >= 4)
					{
						packetLength = RHz.IK(lengthBuffer, 0);
						// A negative length resets the prefix count and throws 1105.
						if (packetLength < 0)
						{
							lengthBytesRead = 0;
							throw new RBi(1105, "Received invalid packet length from server: " + packetLength + ".");
						}
						packetBytesRead = 0;
						readState = 1;
					}
				}
				else
				{
					// Takes no more than the current packet still needs, so bytes of the next
					// packet stay for the next round of the loop.
					count = Math.Min(remaining, packetLength - packetBytesRead);
					EnsurePacketCapacity(packetBytesRead + count);
					data.p(packetBuffer, packetBytesRead, count);
					packetBytesRead += count;
					remaining -= count;
					// A packet whose prefix says 0 is queued only when more data arrives, since
					// the loop stops when no bytes remain.
					if (packetBytesRead == packetLength)
					{
						iTz packet = new iTz(packetBuffer, 0, packetLength);
						packet.p();
						ReN.U(packet, incomingPackets);
						lengthBytesRead = 0;
						readState = 0;
						RBR.s(((RHH)this).r);
					}
				}
			}
		}

		/// <summary>
		/// Grows the buffer to the larger of double its size and the need, but never past the
		/// announced packet length: with 33024 bytes, length 100000 and 40000 needed, it becomes
		/// 66048.
		/// </summary>
		private void EnsurePacketCapacity(int required)
		{
			if (required > packetBuffer.Length)
			{
				int size = (int)Math.Min((long)packetLength, Math.Max((long)packetBuffer.Length * 2L, (long)required));
				Array.Resize(ref packetBuffer, size);
			}
		}

		public override void yH(string source, int code, string message, string detail)
		{
			if (eventSink != null)
			{
				eventSink.NA(source, code, message);
			}
		}

		protected internal override void xO(ReU channel)
		{
			base.xO(channel);
			if (!kfz)
			{
				L(false, false);
			}
		}

		public void et(imk entry)
		{
			for (int index = 0; index < ignoredEntries.Length; index++)
			{
				// The configured names are lowered but entry.U() is compared as it is.
				if (entry.U().Equals(ignoredEntries[index].ToLower(CultureInfo.InvariantCulture)))
				{
					return;
				}
			}
			directoryEntries.T(entry);
			if (eventSink != null)
			{
				eventSink.Cb(entry.I(), entry.U(), entry.Y(), entry.p(), entry.n(), entry.q());
			}
		}

		public override void mZ(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.Ei(code, message);
			}
		}

		public void I(int direction, string localName, string remoteName)
		{
			if (eventSink != null)
			{
				eventSink.NN(direction, localName, remoteName);
			}
		}

		/// <summary>
		/// Errors without file names are reported with empty local and remote names.
		/// </summary>
		public override void FG(int code, string message)
		{
			h(code, message, "", "");
		}

		public void h(int code, string message, string localName, string remoteName)
		{
			if (eventSink != null)
			{
				eventSink.Wj(code, message, localName, remoteName);
			}
		}

		public void g(int direction, string localName, string remoteName)
		{
			if (eventSink != null)
			{
				eventSink.Ny(direction, localName, remoteName);
			}
		}

		public void a(int direction, string localName, string remoteName, long bytesTransferred, int percentDone, byte[] data, bool[] cancel)
		{
			if (eventSink != null)
			{
				eventSink.CA(direction, localName, remoteName, bytesTransferred, percentDone, data, cancel);
			}
		}

		public string QQ()
		{
			return "";
		}

		/// <summary>
		/// The channel id is dropped and the event is raised as this object's own.
		/// </summary>
		public void Ad(string channelId, int code, string message, string localName, string remoteName)
		{
			h(code, message, localName, remoteName);
		}

		public void V(string channelId, int direction, string localName, string remoteName, string path, long bytesTransferred, int percentDone, byte[] data, bool[] cancel)
		{
			a(direction, localName, remoteName, bytesTransferred, percentDone, data, cancel);
		}

		public void Fi(string channelId, int direction, string localName, string remoteName, string path, string[] extra)
		{
			g(direction, localName, remoteName);
		}

		public void AS(string channelId, int direction, string localName, string remoteName, string path)
		{
			I(direction, localName, remoteName);
		}

		public void VP(string channelId, imk entry)
		{
			et(entry);
		}

		/// <summary>
		/// These callbacks from the session channel are accepted and ignored.
		/// </summary>
		public void Fb(string channelId, int code, string first, string second, string third, string fourth)
		{
		}

		public void FH(string channelId, int code, string first, string second, string third, string fourth)
		{
		}

		public void Fj(string channelId, int code, string first, string second, string third, string fourth)
		{
		}

		public void Am(string channelId, int code, string first, string second, string third)
		{
		}

		public void AG(string channelId, int code, string first, string second, string third)
		{
		}

		public void rG(string channelId, int code, string first, string second)
		{
		}

		public void rV(string channelId, int code, string first, string second)
		{
		}

		public void AV(string channelId, int code, string first, string second, string third)
		{
		}

		public void FZ(string channelId, int code, string first, string second, string third, string fourth)
		{
		}

		public void Au(string channelId, int code, string first, string second, string third)
		{
		}
	}
}
