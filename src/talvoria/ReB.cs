/*
 * Routes terminal work to one of four SSH session channels (shell, exec, SCP, SFTP), chosen by a
 * stored channel type. The constructor opens one long-lived channel of each kind, and property
 * requests, commands and file transfers are sent to whichever channel the type selects. Every
 * command and transfer passes through RunOperation under the lock on r. Synchronous calls reuse
 * the long-lived channel. Asynchronous calls either open a fresh channel tied to that long-lived
 * one or use the shared SFTP channel, and record the returned operation id in pendingOperations.
 * Completion callbacks remove that id and forward the event to the owner, and kt cancels every
 * pending id, then pumps td until the table is empty.
 */
#pragma warning disable 1591

using System;
using System.Security.Cryptography;

using System.Linq;

namespace talvoria
{

	/// <summary>
	/// This class provides storage for information required to open new terminal
	/// channel.
	/// </summary>
	internal sealed class ReB : Rel, ReT
	{
		/// <summary>
		/// Operation codes understood by RunOperation. Values 9 through 31 (OpSftpFirst to
		/// OpSftpLast) are treated as SFTP work that needs the SFTP channel opened. Set-remote-path
		/// shares the value 9 with OpSftpFirst, and RunOperation tests for that value to skip the
		/// connect step. Query-status and get-attributes have no asynchronous partner.
		/// </summary>
		private const int OpReserved = 0, OpShellExecute = 1, OpShellExecuteAsync = 2,
				OpExecExecute = 3, OpExecExecuteAsync = 4, OpScpDownload = 5,
				OpScpDownloadAsync = 6, OpScpUpload = 7, OpScpUploadAsync = 8,
				OpSftpSetRemotePath = 9, OpSftpFirst = 9, OpSftpCreateFile = 10,
				OpSftpCreateFileAsync = 11, OpSftpDeleteFile = 12, OpSftpDeleteFileAsync = 13,
				OpSftpRename = 14, OpSftpRenameAsync = 15, OpSftpQueryStatus = 16,
				OpSftpGetAttributes = 17, OpSftpUpdateAttributes = 18, OpSftpUpdateAttributesAsync = 19,
				OpSftpMakeDirectory = 20, OpSftpMakeDirectoryAsync = 21, OpSftpRemoveDirectory = 22,
				OpSftpRemoveDirectoryAsync = 23, OpSftpListDirectory = 24, OpSftpListDirectoryAsync = 25,
				OpSftpDownload = 26, OpSftpDownloadAsync = 27, OpSftpUpload = 28,
				OpSftpUploadAsync = 29, OpSftpAppend = 30, OpSftpAppendAsync = 31, OpSftpLast = 31;

		/// <summary>
		/// Values for channelType. They are also passed to OpenSessionChannel to pick which channel
		/// class to build, and to ChannelTypeName for error text.
		/// </summary>
		private const int ShellChannelType = 0, ExecChannelType = 1, ScpChannelType = 2, SftpChannelType = 3;

		/// <summary>
		/// Codes passed to RBi exceptions or to FG error events when a channel or a transfer
		/// precondition is missing.
		/// </summary>
		private const int ErrorNoChannelsAvailable = 1020, ErrorFileAttributesRequired = 1100,
				ErrorTransferSettingsMissing = 1101, ErrorRemotePathRequired = 1106,
				ErrorRemoteFileRequired = 1107;

		/// <summary>
		/// QC is the code of the exception thrown by RequireChannelTypes when the selected channel
		/// type does not match.
		/// </summary>
		public const int QC = 1039;
		/// <summary>
		/// QW is the code sent to a non-SFTP pending channel when IE cancels its operation.
		/// </summary>
		public const int QW = 1040;

		/// <summary>
		/// Read synchronization.
		/// </summary>
		private bool readStarted = false;

		/// <summary>
		/// Write synchronization.
		/// </summary>
		private bool writeStarted = false;

		/// <summary>
		/// Type of current terminal channel.
		/// </summary>
		private int channelType;

		/// <summary>
		/// Counter used to build transfer session identifiers.
		/// </summary>
		private int sessionCounter = 0;

		/// <summary>
		/// Shell channel instance.
		/// </summary>
		private RUs shellChannel;

		/// <summary>
		/// Exec channel instance.
		/// </summary>
		private RUi execChannel;

		/// <summary>
		/// SCP channel instance.
		/// </summary>
		private RUG scpChannel;

		/// <summary>
		/// Sftp channel instance.
		/// </summary>
		private Rei sftpChannel;

		/// <summary>
		/// Opaque value stored by U(string) and returned by f(); nothing else in this class reads
		/// it.
		/// </summary>
		private string userData = "";

		/// <summary>
		/// Filled by the OpSftpQueryStatus case of RunOperation and read by M() right after that
		/// call returns.
		/// </summary>
		private bool queryResult = false;

		/// <summary>
		/// Its h() result is returned by s().
		/// </summary>
		private RBV secondaryBuffer = new RBV();

		/// <summary>
		/// Its h() result is returned by e().
		/// </summary>
		private RBV primaryBuffer = new RBV();
		/**
		 * Temporary table of all incomplete operations on this terminal channel.
		 */
		private System.Collections.Hashtable pendingOperations = new System.Collections.Hashtable();

		/// <summary>
		/// Remote file attributes.
		/// </summary>
		private ReV fileAttributes;

		/// <summary>
		/// Set only when the constructor's owner argument is an RUj. Every event method checks this
		/// for null, so with any other owner type all events are dropped silently.
		/// </summary>
		private RUj owner;

		/// <summary>
		/// Attribute list obtained from last call to Dir or Stat.
		/// </summary>
		private RCi lastAttributes = new RCi();

		/// <summary>
		/// Ignore entry list for ReceiveFiles operation.
		/// </summary>
		private string[] ignoreEntries = new string[0];

		/// <summary>
		/// Opens the four long-lived channels in the order shell, exec, SCP, SFTP. Each one takes
		/// the next free channel id from OpenSessionChannel, so the constructor throws with
		/// ErrorNoChannelsAvailable if the id space is full.
		/// </summary>
		public ReB(object owner, object context) : base(owner, context)
		{
			if (owner is RUj)
			{
				this.owner = (RUj)owner;
			}
			this.shellChannel = (RUs)this.OpenSessionChannel(ShellChannelType);
			this.execChannel = (RUi)this.OpenSessionChannel(ExecChannelType);
			this.scpChannel = (RUG)this.OpenSessionChannel(ScpChannelType);
			this.sftpChannel = (Rei)this.OpenSessionChannel(SftpChannelType);
		}
		/// <summary>
		/// Sets the channel type.
		/// </summary>
		public void I(int type)
		{
			// The value is not validated. A value outside 0 to 3 makes every getter here return ""
			// or 0, makes the setters do nothing, and makes every operation fail in
			// RequireChannelTypes.
			this.channelType = type;
		}

		public void U(string value)
		{
			this.userData = value;
		}

		/// <summary>
		/// Writes to the SCP channel whatever channelType is currently selected.
		/// </summary>
		public void Y(string value)
		{
			this.scpChannel.B(value);
		}

		/// <summary>
		/// Writes to the SFTP channel whatever channelType is currently selected.
		/// </summary>
		public void q(long value)
		{
			this.sftpChannel.R(value);
		}

		/// <summary>
		/// Reports the flag that tQ sets the first time it runs for an SCP channel; no code in this
		/// class clears it.
		/// </summary>
		public bool n()
		{
			return this.readStarted;
		}

		/// <summary>
		/// Gets the channel type.
		/// </summary>
		public int h()
		{
			return this.channelType;
		}

		/// <summary>
		/// Creates a new transfer session identifier.
		/// </summary>
		public string QQ()
		{
			// The counter is incremented before it is formatted, so ids start at ".1". For
			// example, with a hash code of 123, the third call returns "123.3".
			this.sessionCounter++;
			return GetHashCode().ToString() + "." + this.sessionCounter.ToString();
		}

		/// <summary>
		/// Reads from the SFTP channel regardless of the selected type.
		/// </summary>
		public long B()
		{
			return this.sftpChannel.B();
		}

		public string f()
		{
			return this.userData;
		}

		/// <summary>
		/// Reads from the SCP channel regardless of the selected type.
		/// </summary>
		public string U()
		{
			return this.scpChannel.te();
		}
		/**
		* Gets the shell command terminal type.
		*
		* @return Command terminal type.
		*/
		public string g()
		{
			return ((Rez)this.shellChannel).L();
		}

		public byte[] e()
		{
			return this.primaryBuffer.h();
		}

		public byte[] s()
		{
			return this.secondaryBuffer.h();
		}
		/**
		 * Executes a command on remote host.
		 *
		 * @param exec Command to execute.
		 */
		public void p(string command)
		{
			// Delegates to Ip, so it gets the same channel-type check and the same silent skip of
			// an empty command.
			this.Ip(command);
		}

		/**
		 * Sets a SCP or Sftp property.
		 *
		 * @param value Property value.
		 */
		public void n(bool value)
		{
			// The two checks are exclusive. For shell or exec types neither matches and the value
			// is discarded.
			if (this.channelType == ScpChannelType)
			{
				this.scpChannel.s(value);
			}
			if (this.channelType == SftpChannelType)
			{
				this.sftpChannel.a(value);
			}
		}
		/**
		 * Sets a SCP or Sftp property.
		 *
		 * @param value Property value.
		 */
		public void M(string value)
		{
			if (this.channelType == ScpChannelType)
			{
				this.scpChannel.Y(value);
			}
			if (this.channelType == SftpChannelType)
			{
				this.sftpChannel.tL(value);
			}
		}

		/// <summary>
		/// Sets the remote path.
		/// 
		/// @param value Remote path.
		/// </summary>
		public void L(string value)
		{
			// SCP stores the path directly. SFTP goes through RunOperation, so the change happens
			// under the lock, opens the SFTP channel if needed, and clears lastAttributes.
			if (this.channelType == ScpChannelType)
			{
				this.scpChannel.U(value);
			}
			if (this.channelType == SftpChannelType)
			{
				this.RunOperation(OpSftpSetRemotePath, value);
			}
		}

		/// <summary>
		/// Sets a SCP or Sftp property.
		/// 
		/// @param value Property value.
		/// </summary>
		public void K(string value)
		{
			// For SFTP this is the same setter that RunOperation uses to store the path for create
			// and delete.
			if (this.channelType == ScpChannelType)
			{
				this.scpChannel.D(value);
			}
			if (this.channelType == SftpChannelType)
			{
				this.sftpChannel.te(value);
			}
		}

		/// <summary>
		/// Gets a boolean property of the SCP or Sftp channel.
		/// </summary>
		public bool p()
		{
			if (this.channelType == ScpChannelType)
			{
				return this.scpChannel.a();
			}
			// Returns false for shell, exec and unknown channel types.
			return ((this.channelType == SftpChannelType) && this.sftpChannel.L());
		}

		/// <summary>
		/// Get the local file.
		/// 
		/// @return the local file.
		/// </summary>
		public string K()
		{
			if (this.channelType == ScpChannelType)
			{
				return this.scpChannel.ta();
			}
			else if (this.channelType == SftpChannelType)
			{
				return this.sftpChannel.R();
			}
			return "";
		}

		/// <summary>
		/// Gets the remote path.
		/// 
		/// @return The remote path.
		/// </summary>
		public string v()
		{
			// Returns "" for shell and exec types.
			if (this.channelType == ScpChannelType)
			{
				return this.scpChannel.n();
			}
			else if (this.channelType == SftpChannelType)
			{
				// When Ay() is true and the SFTP channel is not yet open, the channel is opened
				// first so the path read is the one set up by the open. When Ay() is false, the
				// stored value is returned without opening anything.
				if (this.Ay() && !((ReC)this.sftpChannel).e())
					this.sftpChannel.xd(this);
				return this.sftpChannel.T();
			}
			return "";
		}

		/// <summary>
		/// Gets the remote file.
		/// </summary>
		public string I()
		{
			if (this.channelType == ScpChannelType)
			{
				return this.scpChannel.R();
			}
			else if (this.channelType == SftpChannelType)
			{
				return this.sftpChannel.n();
			}
			return "";
		}

		/// <summary>
		/// Only shell and exec channels supply this value; SCP and SFTP yield 0.
		/// </summary>
		public int J()
		{
			if (this.channelType == ShellChannelType)
			{
				return ((Rez)this.shellChannel).e();
			}
			else if (this.channelType == ExecChannelType)
			{
				return this.execChannel.e();
			}
			return 0;
		}

		/// <summary>
		/// Sends stream data to shell or exec command.
		/// 
		/// @param data Stream data for command.
		/// </summary>
		public void c(byte[] data)
		{
			// Only the shell channel is opened on demand here. For an exec type the exec channel
			// must already be open, or the data goes to its n path instead.
			if (this.channelType == ShellChannelType && !((ReC)this.shellChannel).e())
				this.shellChannel.xd(this);
			Rez channel;
			// Every type other than shell, including SCP and SFTP, sends to the exec channel.
			if (this.channelType != ShellChannelType)
				channel = this.execChannel;
			else
				channel = this.shellChannel;
			// An open channel receives the whole array through e(data, 0, length); a channel that
			// is not open gets it through n(data).
			if (((ReC)channel).e())
				channel.e(data, 0, data.Length);
			else
				channel.n(data);
		}


		/**
		 * Gets a table of current incomplete operations on channel.
		 *
		 * @return Hash table of operations.
		 */
		public System.Collections.Hashtable c()
		{
			// Returns the live table rather than a copy, so callers see and affect the same
			// entries that RunOperation adds and the callbacks remove.
			return this.pendingOperations;
		}

		/// <summary>
		/// Sets the remote file attributes.
		/// </summary>
		public void B(ReV attributes)
		{
			this.fileAttributes = attributes;
		}

		/// <summary>
		/// Gets the remote file attributes.
		/// </summary>
		public ReV T()
		{
			// Fetches the attributes again on every call, which overwrites any value stored
			// earlier by B(ReV).
			this.RequireChannelType(SftpChannelType);
			this.RunOperation(OpSftpGetAttributes, null);
			return this.fileAttributes;
		}


		public bool M()
		{
			this.RequireChannelType(SftpChannelType);
			// When Ay() is false the query is not run and no connection is attempted, so the
			// result is false.
			if (! this.Ay())
				return false;
			this.RunOperation(OpSftpQueryStatus, null);
			return this.queryResult;
		}

		/// <summary>
		/// Gets the attribute list obtained from the last directory listing.
		/// </summary>
		public RCi hn()
		{
			return this.lastAttributes;
		}

		/// <summary>
		/// This method is used to clear cached data.
		/// </summary>
		public override void tC()
		{
			// Clears the base state first, then all four long-lived channels regardless of which
			// type is selected.
			base.tC();
			this.shellChannel.Qx();
			this.execChannel.Qx();
			this.scpChannel.Qx();
			this.sftpChannel.Qx();
		}

		/// <summary>
		/// Handles one named property or action. When request.T() is true, a property branch
		/// returns its value; otherwise it applies request's value and returns "" at the end. Some
		/// names are paired with one mode only (for example StdInFile is set-only). A name whose
		/// mode test fails keeps being compared against later names and ends up in base.QZ.
		/// </summary>
		protected internal override string QZ(RHB request)
		{
			if (request.w("ShellPrompt"))
			{
				// This value is passed through RHz.HB when read and RHz.Hf when written, and the
				// same holds for the other values converted this way below.
				if (request.T())
					return RHz.HB((this.shellChannel.K()));
				this.shellChannel.a(RHz.Hf(request.w()));
			}
			else if (request.w("ShellPromptExpression"))
			{
				if (request.T())
					return (this.shellChannel.z());
				this.shellChannel.z(request.w());
			}
			else if (request.w("UseTerminal"))
			{
				if (request.T())
					return (this.shellChannel.L().ToString() ?? "");
				this.shellChannel.T(request.U());
			}
			else if (request.w("TerminalType"))
			{
				if (request.T())
					return (this.shellChannel.Y());
				this.shellChannel.M(request.e());
			}
			else if (request.w("ExtraUserPrompt"))
			{
				if (request.T())
					return RHz.HB(this.shellChannel.R());
				this.shellChannel.c(RHz.Hf(request.w()));
			}
			else if (request.w("ExtraUser"))
			{
				if (request.T())
					return RHz.HB(this.shellChannel.e());
				this.shellChannel.s(RHz.Hf(request.w()));
			}
			else if (request.w("ExtraPasswordPrompt"))
			{
				if (request.T())
					return RHz.HB(this.shellChannel.M());
				this.shellChannel.f(RHz.Hf(request.w()));
			}
			else if (request.w("ExtraPassword"))
			{
				if (request.T())
					return (RHz.HB(this.shellChannel.c()));
				this.shellChannel.o(RHz.Hf(request.w()));
			}
			else if (request.w("UpdateTerminalSize") && request.T())
			{
				// Acts only in get mode and only when UseTerminal is on. It opens the shell
				// channel if needed, then sends its width, height and pixel flag through q.
				if (this.shellChannel.L())
				{
					if (!((ReC)this.shellChannel).e())
						this.shellChannel.xd(this);
					this.q((ReU)this.shellChannel, this.shellChannel.B(), this.shellChannel.T(), this.shellChannel.s());
				}
			}
			else if (request.w("StripANSI"))
			{
				if (request.T())
				{
					// Reports "True" only when a filter object is installed. Writing true installs
					// a new ReP, and writing false removes it.
					if (this.shellChannel.ss() == null)
						return "False";
					else
						return "True";
				}
				else
				{
					if (request.U())
						this.shellChannel.TE(new ReP());
					else
						this.shellChannel.TE(null);
				}
			}
			else if (request.w("CommandEOL"))
			{
				Rez selected;
				// Same routing as in c(byte[]): exec for every type except shell.
				if (this.channelType != ShellChannelType)
					selected = this.execChannel;
				else
					selected = this.shellChannel;
				Rez channel = selected;

				if (request.T())
					return channel.v();
				channel.h(request.w());
			}
			else if (request.w("TerminalModes"))
			{
				if (request.T())
				{
					// Reads opcode and value pairs until a zero opcode, rendering each as
					// "op=value" joined by commas. For example, encoded opcode 1 with value 3
					// followed by 0 gives "1=3".
					iTz modes = new iTz(this.shellChannel.n());
					byte opcode = 0;

					RCU builder = new RCU();
					while ((opcode = modes.p()) != ((byte)0))
					{
						if (builder.U > 0)
							builder.bO(",");
						builder.bO(opcode.ToString() + "=" + modes.a().ToString());
					}
					return builder.p();
				}
				else
				{
					// Each comma-separated entry is split on "=" into a byte opcode and an int
					// value. A text that does not parse throws from byte.Parse or int.Parse, for
					// example "300=1" overflows a byte. An entry with opcode 0 ends the loop early
					// and drops the entries after it.
					string[] pairs = RHz.NB(request.w(), ",", true);
					iTz encoded = new iTz();
					for (int i = 0; i < pairs.Length; i++)
					{
						string[] pair = RHz.NB(pairs[i], "=", true);
						byte pairOpcode = byte.Parse(pair[0]);
						if (pairOpcode == 0)
							break;
						encoded.Sp(pairOpcode);
						encoded.SF(int.Parse(pair[1]));
					}
					// Writes the zero terminator that the get loop above stops on.
					encoded.Sd(0);
					this.shellChannel.K(encoded.K());
				}
			}
			else if (request.w("EncodedTerminalModes"))
			{
				if (request.T())
					return RHz.HB((this.shellChannel.n()));
				this.shellChannel.K(RHz.Hf(request.w()));
			}
			else if (request.w("TerminalWidth"))
			{
				if (request.T())
					return (this.shellChannel.B().ToString() ?? "");
				this.shellChannel.n(request.D());
			}
			else if (request.w("TerminalHeight"))
			{
				if (request.T())
					return (this.shellChannel.T().ToString() ?? "");
				this.shellChannel.g(request.D());
			}
			else if (request.w("TerminalUsePixel"))
			{
				if (request.T())
					return (this.shellChannel.s().ToString() ?? "");
				this.shellChannel.h(request.U());
			}
			else if (request.w("StdInFile") && !request.T())
			{
				// Set-only. It is routed like CommandEOL, to exec unless shell is selected.
				Rez target;
				if (this.channelType != ShellChannelType)
					target = this.execChannel;
				else
					target = this.shellChannel;

				target.I(request.w());
			}
			else if (request.w("CommandHasExited") && request.T())
			{
				// Always reads the exec channel, even when another type is selected.
				return (this.execChannel.a().ToString() ?? "");
			}
			else if (request.w("CloseStdIn"))
			{
				// Runs in either mode; tr() runs even if closing the exec channel's input throws.
				try
				{
					this.execChannel.T();
				}
				finally
				{
					this.tr();
				}
			}
			else if (request.w("RecursiveMode"))
			{
				if (request.T())
					return (this.scpChannel.e().ToString() ?? "");
				this.scpChannel.R(request.U());
			}
			else if (request.w("DirectoryPermissions"))
			{
				if (request.T())
					return this.scpChannel.tL();
				this.scpChannel.z(request.w());
			}
			else if (request.w("IgnoreWarning"))
			{
				if (request.T())
					return (this.scpChannel.L().ToString() ?? "");
				this.scpChannel.T(request.U());
			}
			else if (request.w("ServerResponseWindow"))
			{
				if (request.T())
					return (this.scpChannel.q().ToString() ?? "");
				this.scpChannel.w(request.D());
			}
			else if (request.w("LastModifiedTime") && request.T())
			{
				return this.scpChannel.J();
			}
			else if (request.w("LastAccessedTime") && request.T())
			{
				return this.scpChannel.g();
			}
			else if (request.w("PreserveFileTime"))
			{
				if (request.T())
				{
					// In get mode, shell and exec types match neither branch and fall through to
					// the final "".
					if (this.channelType == ScpChannelType)
						return (this.scpChannel.v().ToString() ?? "");
					else if (this.channelType == SftpChannelType)
						return (this.sftpChannel.c().ToString() ?? "");
				}
				else
				{
					if (this.channelType == ScpChannelType)
						this.scpChannel.f(request.U());
					if (this.channelType == SftpChannelType)
						this.sftpChannel.tB(request.U());
				}
			}
			else if (request.w("FileTimeFormat"))
			{
				if (request.T())
					return this.sftpChannel.sF();
				this.sftpChannel.aP(request.e());
			}
			else if (request.w("TransferMode"))
			{
				if (request.T())
					return (this.sftpChannel.sn().ToString() ?? "");
				this.sftpChannel.v(request.D());
			}
			else if (request.w("DisableRealPath"))
			{
				// The channel stores the opposite flag. Writing "True" stores false through tg,
				// and reads invert Y() back again.
				if (request.T())
					return ((!this.sftpChannel.Y()).ToString() ?? "");
				this.sftpChannel.tg(!request.U());
			}
			else if (request.w("MaxFileData"))
			{
				if (request.T())
					return (this.sftpChannel.sj().ToString() ?? "");
				this.sftpChannel.q(request.D());
			}
			else if (request.w("ProtocolVersion"))
			{
				if (request.T())
					return (this.sftpChannel.sO().ToString() ?? "");
				this.sftpChannel.L(request.D());
			}
			else if (request.w("IgnoreFileMaskCasing"))
			{
				if (request.T())
					return (this.sftpChannel.z().ToString() ?? "");
				this.sftpChannel.tn(request.U());
			}
			else if (request.w("TransferredDataLimit"))
			{
				if (request.T())
					return (this.sftpChannel.se().ToString() ?? "");
				this.sftpChannel.aS(request.Y());
			}
			else if (request.w("ResetRemotePath"))
			{
				if (request.T())
					return this.sftpChannel.T();
				this.sftpChannel.ta(request.w());
			}
			else if (request.w("LocalEOL"))
			{
				if (request.T())
					return this.sftpChannel.sL() ?? "";
				this.sftpChannel.J(request.e());
			}
			else if (request.w("ServerEOL"))
			{
				if (request.T())
					return this.sftpChannel.ss() ?? "";
				this.sftpChannel.n(request.e());
			}
			else if (request.w("RealTimeUpload"))
			{
				if (request.T())
					return (this.sftpChannel.M().ToString() ?? "");
				this.sftpChannel.tq(request.U());
			}
			else if (request.w("RealTimeUploadAgeLimit"))
			{
				if (request.T())
					return (this.sftpChannel.sA().ToString() ?? "");
				this.sftpChannel.ak(request.D());
			}
			else if (request.w("IgnoreEntries"))
			{
				if (request.T())
					return RHz.wP(this.ignoreEntries, ",");
				// Split on commas and later compared, in lowercase, against listing entries in VP.
				this.ignoreEntries = RHz.w(request.w(), ",", true, false);
			}
			else if (request.w("NegotiatedProtocolVersion") && request.T())
			{
				return (this.sftpChannel.sc().ToString() ?? "");
			}
			else if (request.w("AllowBackslashInName"))
			{
				if (request.T())
					return (this.sftpChannel.s().ToString() ?? "");
				this.sftpChannel.e(request.U());
			}
			else if (request.w("ReadLink") && !request.T())
			{
				// Set-mode call that still returns a value: the request value is passed to
				// e(value, false) and its result returned.
				return this.sftpChannel.e(request.w(), false);
			}
			else if (request.w("MaxOutstandingPackets"))
			{
				if (request.T())
					return (this.sftpChannel.sR().ToString() ?? "");
				this.sftpChannel.ad(request.D());
			}
			else if (request.w("FileMaskDelimiter"))
			{
				if (request.T())
					return this.sftpChannel.sB();
				this.sftpChannel.tR(request.e());
			}
			else if (request.w("GetSymLinkAttrs"))
			{
				if (request.T())
					return (this.sftpChannel.K().ToString() ?? "");
				// Updates the channel and calls si() only when the flag actually changes, so
				// writing the same value again does nothing.
				if (this.sftpChannel.K() != request.U())
				{
					this.sftpChannel.tJ(request.U());
					this.sftpChannel.si();
				}
			}
			else if (request.w("AttrAccessTime") && request.T())
			{
				// The attribute branches read sx(). Times are formatted using the FileTimeFormat
				// value; numeric fields yield "-1" and text fields yield "" when no attributes are
				// present.
				if (this.sftpChannel.sx() != null)
					return (ReN.J(this.sftpChannel.sx().l, this.sftpChannel.sF(), "MM/dd/yyyy HH:mm:ss"));
				else
					return "";
			}
			else if (request.w("AttrCreationTime") && request.T())
			{
				if (this.sftpChannel.sx() != null)
					return (ReN.J(this.sftpChannel.sx().E, this.sftpChannel.sF(), "MM/dd/yyyy HH:mm:ss"));
				else
					return "";
			}
			else if (request.w("AttrFileType") && request.T())
			{
				return (this.sftpChannel.sx() != null ? this.sftpChannel.sx().BV.ToString() ?? "" : "-1");
			}
			else if (request.w("AttrGroupId") && request.T())
			{
				if (this.sftpChannel.sx() != null)
					return (this.sftpChannel.sx().jyn);
				else
					return "";
			}
			else if (request.w("AttrLinkCount") && request.T())
			{
				return (this.sftpChannel.sx() != null ? this.sftpChannel.sx().Bj.ToString() ?? "" : "-1");
			}
			else if (request.w("AttrOwnerId") && request.T())
			{
				if (this.sftpChannel.sx() != null)
					return (this.sftpChannel.sx().jym);
				else
					return "";
			}
			else if (request.w("AttrPermission") && request.T())
			{
				return (this.sftpChannel.sx() != null ? this.sftpChannel.sx().Bu.ToString() ?? "" : "-1");
			}
			else if (request.w("SftpServerExec"))
			{
				if (request.T())
					return this.sftpChannel.sT();
				this.sftpChannel.tv(request.e());
			}
			else if (request.w("Append") && request.T())
			{
				// These action names call the operations below. The get-mode ones take no
				// argument, and the set-mode ones pass the request value. All of them return "".
				this.hB();
			}
			else if (request.w("CreateFile") && !request.T())
			{
				this.g(request.w());
			}
			else if (request.w("DeleteFile") && !request.T())
			{
				this.f(request.w());
			}
			else if (request.w("Download") && request.T())
			{
				this.hf();
			}
			else if (request.w("Execute") && !request.T())
			{
				this.Ip(request.w());
			}
			else if (request.w("ListDirectory") && request.T())
			{
				this.hU();
			}
			else if (request.w("MakeDirectory") && !request.T())
			{
				this.IV(request.w());
			}
			else if (request.w("RemoveDirectory") && !request.T())
			{
				this.IU(request.w());
			}
			else if (request.w("RenameFile") && !request.T())
			{
				this.IY(request.w());
			}
			else if (request.w("UpdateFileAttributes") && request.T())
			{
				this.hd();
			}
			else if (request.w("Upload") && request.T())
			{
				this.hs();
			}
			else
			{
				// Any name not matched above, or matched with the wrong mode, goes to the base
				// class.
				return base.QZ(request);
			}
			return "";
		}

		/// <summary>
		/// Appends to the remote file asynchronously.
		/// </summary>
		public string hh()
		{
			// Returns the id RunOperation generated; it is also the key under which the pending
			// entry is stored.
			this.RequireChannelType(SftpChannelType);
			return RunOperation(OpSftpAppendAsync, null);
		}

		/**
		 * Appends the local file to the remote file.
		 */
		public void hB()
		{
			this.RequireChannelType(SftpChannelType);
			this.RunOperation(OpSftpAppend, null);
		}

		/**
		 * Creates the remote file.
		 *
		 * @param file Remote file path.
		 */
		public void g(string path)
		{
			this.RequireChannelType(SftpChannelType);
			// An empty path is rejected before any channel work starts. A null path throws on
			// Length instead.
			if (path.Length == 0)
			{
				string message = "You must set RemoteFile before attempting a download or upload.";
				throw new RBi(ErrorRemoteFileRequired, message);
			}
			// RunOperation stores the path on the SFTP channel (te) before creating the file.
			this.RunOperation(OpSftpCreateFile, path);
		}
		/**
		 * Performs the actual creation of the remote file.
		 *
		 * @param toFile The path to the file to create
		 *
		 * @return Status of control operation.
		 */
		public string T(string path)
		{
			this.RequireChannelType(SftpChannelType);
			if (path.Length == 0)
			{
				string message = "You must set RemoteFile before attempting a download or upload.";
				throw new RBi(ErrorRemoteFileRequired, message);
			}
			return this.RunOperation(OpSftpCreateFileAsync, path);
		}

		/**
		 * Deletes the remote file.
		 *
		 * @param file Remote file path.
		 */
		public void f(string path)
		{
			this.RequireChannelType(SftpChannelType);
			// Unlike g, no empty-path check is made here; the path goes straight to the channel.
			this.RunOperation(OpSftpDeleteFile, path);
		}

		/**
		 * Performs the actual deletion of the remote file.
		 *
		 * @param fromFile The path to the file to delete
		 *
		 * @return Status of control operation.
		 */
		public string h(string path)
		{
			this.RequireChannelType(SftpChannelType);
			return RunOperation(OpSftpDeleteFileAsync, path);
		}

		/**
		 * Performs the file download operation.
		 */
		public void hf()
		{
			// For SCP, a missing setting is reported to the owner as an error event through FG and
			// the method returns normally. For SFTP, a missing remote file throws RBi instead.
			this.RequireChannelTypes(ScpChannelType, SftpChannelType);

			if (this.channelType == ScpChannelType)
			{
				// SCP download needs a local target (stream tv() or local file ta()) and a remote
				// source (remote file R() or remote path n()). They are checked in that order, so
				// only the first missing one is reported.
				if (this.scpChannel.tv() == null && RHz.Lx(this.scpChannel.ta()))
				{
					this.FG(ErrorTransferSettingsMissing, "You must set LocalFile or DownloadStream before attempting to download.");
					return;
				}
				if (RHz.Lx(this.scpChannel.R()) && RHz.Lx(this.scpChannel.n()))
				{
					this.FG(ErrorTransferSettingsMissing, "You must set RemoteFile or RemotePath before attempting a download or upload.");
					return;
				}
				this.RunOperation(OpScpDownload, null);
			}
			else if (this.channelType == SftpChannelType)
			{
				// SFTP download checks only the remote file name, not any local target.
				if (RHz.Lx(this.sftpChannel.n()))
				{
					string message = "You must set RemoteFile before attempting a download or upload.";
					throw new RBi(ErrorRemoteFileRequired, message);
				}
				this.RunOperation(OpSftpDownload, null);
			}
		}

		/**
		 * Performs the file download operation asynchronously.
		 *
		 * @return Transfer session identifier.
		 */
		public string hy()
		{
			// Mirrors hf, but returns "" after an SCP error event instead of just returning.
			this.RequireChannelTypes(ScpChannelType, SftpChannelType);

			if (this.channelType == ScpChannelType)
			{
				if (this.scpChannel.tv() == null && RHz.Lx(this.scpChannel.ta()))
				{
					this.FG(ErrorTransferSettingsMissing, "You must set LocalFile or DownloadStream before attempting to download.");
					return "";
				}
				if (RHz.Lx(this.scpChannel.R()) && RHz.Lx(this.scpChannel.n()))
				{
					this.FG(ErrorTransferSettingsMissing, "You must set RemoteFile or RemotePath before attempting a download or upload.");
					return "";
				}
				return RunOperation(OpScpDownloadAsync, null);
			}
			else if (this.channelType == SftpChannelType)
			{
				if (RHz.Lx(this.sftpChannel.n()))
				{
					string message = "You must set RemoteFile before attempting a download or upload.";
					throw new RBi(ErrorRemoteFileRequired, message);
				}
				return RunOperation(OpSftpDownloadAsync, null);
			}

			return "";
		}

		/**
		 * Performs a directory listing on the remote host.
		 */
		public void hU()
		{
			this.RequireChannelType(SftpChannelType);
			// An empty remote path is rejected only when the SFTP channel is already open.
			// Otherwise RunOperation opens it first and the listing proceeds.
			if (((ReC)this.sftpChannel).e() && this.sftpChannel.T().Length == 0)
			{
				throw new RBi(ErrorRemotePathRequired, "You must set RemotePath before attempting to list the directory.");
			}
			this.RunOperation(OpSftpListDirectory, null);
		}

		/**
		 * Performs a directory listing on the remote host.
		 *
		 * @return Status of control operation.
		 */
		public string hg()
		{
			this.RequireChannelType(SftpChannelType);
			if (((ReC)this.sftpChannel).e() && this.sftpChannel.T().Length == 0)
			{
				throw new RBi(ErrorRemotePathRequired, "You must set RemotePath before attempting to list the directory.");
			}
			return this.RunOperation(OpSftpListDirectoryAsync, null);
		}

		/**
		 * Creates a remote directory.
		 *
		 * @param dir Remote directory name to create.
		 */
		public void IV(string directory)
		{
			this.RequireChannelType(SftpChannelType);
			this.RunOperation(OpSftpMakeDirectory, directory);
		}

		/**
		 * Performs the actual directory creation operation.
		 *
		 * @param dir Remote directory name to create.
		 *
		 * @return Status of control operation.
		 */
		public string II(string directory)
		{
			this.RequireChannelType(SftpChannelType);
			return this.RunOperation(OpSftpMakeDirectoryAsync, directory);
		}

		/**
		 * Removes a remote directory.
		 *
		 * @param dir Remote directory name to delete.
		 */
		public void IU(string directory)
		{
			this.RequireChannelType(SftpChannelType);
			this.RunOperation(OpSftpRemoveDirectory, directory);
		}

		/**
		 * Performs the actual directory deletion operation.
		 *
		 * @param dir Remote directory to delete.
		 *
		 * @return Status of control operation.
		 */
		public string IA(string directory)
		{
			this.RequireChannelType(SftpChannelType);
			return RunOperation(OpSftpRemoveDirectoryAsync, directory);
		}

		/**
		 * Renames the remote file.
		 *
		 * @param targetFile Remote target file name.
		 */
		public void IY(string targetFile)
		{
			this.RequireChannelType(SftpChannelType);
			this.RunOperation(OpSftpRename, targetFile);
		}

		/**
		 * Performs the actual rename operation.
		 *
		 * @return Status of control operation.
		 */
		public string Id(string targetFile)
		{
			this.RequireChannelType(SftpChannelType);
			return this.RunOperation(OpSftpRenameAsync, targetFile);
		}

		public void IO(RCD stream)
		{
			// Stores the stream on the SCP or SFTP channel; for other types it is ignored.
			if (this.channelType == ScpChannelType)
			{
				this.scpChannel.@is(stream);
				return;
			}

			if (this.channelType == SftpChannelType)
			{
				this.sftpChannel.at(stream);
			}
		}

		/**
		 * Updates the file attributes of a remote file.
		 */
		public void hd()
		{
			this.RequireChannelType(SftpChannelType);
			// The attributes must have been supplied by B(ReV) or fetched by T() before this call.
			if (this.fileAttributes == null)
			{
				string message = "FileAttributes must be set to a valid value before attempting to update remote file properties.";
				throw new RBi(ErrorFileAttributesRequired, message);
			}
			this.RunOperation(OpSftpUpdateAttributes, null);
		}

		/**
		 * Updates the file attributes of a remote file.
		 *
		 * @return Status of control operation.
		 */
		public string he()
		{
			this.RequireChannelType(SftpChannelType);
			if (this.fileAttributes == null)
			{
				string message = "FileAttributes must be set to a valid value before attempting to update remote file properties.";
				throw new RBi(ErrorFileAttributesRequired, message);
			}
			return this.RunOperation(OpSftpUpdateAttributesAsync, null);
		}

		/// <summary>
		/// Performs the file upload operation.
		/// </summary>
		public void hs()
		{
			this.RequireChannelTypes(ScpChannelType, SftpChannelType);

			if (this.channelType == ScpChannelType)
			{
				// Upload checks the remote target first and the local source second, the reverse
				// of the download order.
				if (RHz.Lx(this.scpChannel.R()) && RHz.Lx(this.scpChannel.n()))
				{
					this.FG(ErrorTransferSettingsMissing, "You must set RemoteFile or RemotePath before attempting a download or upload.");
					return;
				}
				// The local source may be the stream from tq() or the local file ta().
				if (this.scpChannel.tq() == null && RHz.Lx(this.scpChannel.ta()))
				{
					this.FG(ErrorTransferSettingsMissing, "You must set LocalFile or DownloadStream before attempting to download.");
					return;
				}
				this.RunOperation(OpScpUpload, null);
			}
			else if (this.channelType == SftpChannelType)
			{
				if (RHz.Lx(this.sftpChannel.n()))
				{
					string message = "You must set RemoteFile before attempting a download or upload.";
					throw new RBi(ErrorRemoteFileRequired, message);
				}
				this.RunOperation(OpSftpUpload, null);
			}
		}

		/**
		 * Performs the file upload operation asynchronously.
		 *
		 * @return Transfer session identifier.
		 */
		public string hp()
		{
			this.RequireChannelTypes(ScpChannelType, SftpChannelType);

			if (this.channelType == ScpChannelType)
			{
				if (RHz.Lx(this.scpChannel.R()) && RHz.Lx(this.scpChannel.n()))
				{
					this.FG(ErrorTransferSettingsMissing, "You must set RemoteFile or RemotePath before attempting a download or upload.");
					return "";
				}
				if (this.scpChannel.tq() == null && RHz.Lx(this.scpChannel.ta()))
				{
					this.FG(ErrorTransferSettingsMissing, "You must set LocalFile or DownloadStream before attempting to download.");
					return "";
				}
				return this.RunOperation(OpScpUploadAsync, null);
			}
			else if (this.channelType == SftpChannelType)
			{
				if (RHz.Lx(this.sftpChannel.n()))
				{
					string message = "You must set RemoteFile before attempting a download or upload.";
					throw new RBi(ErrorRemoteFileRequired, message);
				}
				return this.RunOperation(OpSftpUploadAsync, null);
			}

			return "";
		}

		/// <summary>
		/// Stores the stream on the SCP or SFTP channel; for other types it is ignored.
		/// </summary>
		public void Iq(RCD stream)
		{
			if (this.channelType == ScpChannelType)
			{
				this.scpChannel.ii(stream);
				return;
			}
			else if (this.channelType == SftpChannelType)
			{
				this.sftpChannel.aa(stream);
			}
		}

		/// <summary>
		/// Executes a command on the shell or exec channel.
		/// </summary>
		public void Ip(string command)
		{
			// The type check comes before the empty-command check, so an empty command with the
			// wrong channel type still throws.
			this.RequireChannelTypes(ShellChannelType, ExecChannelType);

			if (RHz.Lx(command))
				return;

			if (this.channelType == ShellChannelType)
			{
				this.RunOperation(OpShellExecute, command);
			}

			if (this.channelType == ExecChannelType)
			{
				this.RunOperation(OpExecExecute, command);
			}
		}

		/// <summary>
		/// Executes a command asynchronously on the shell or exec channel.
		/// </summary>
		public string In(string command)
		{
			this.RequireChannelTypes(ShellChannelType, ExecChannelType);

			if (RHz.Lx(command))
				return "";

			if (this.channelType == ShellChannelType)
			{
				return RunOperation(OpShellExecuteAsync, command);
			}
			else if (this.channelType == ExecChannelType)
			{
				// After starting the async exec, clears two settings on the long-lived exec
				// channel, so they do not carry into the next command; the shell path does not do
				// this.
				string result = this.RunOperation(OpExecExecuteAsync, command);
				this.execChannel.I("");
				this.execChannel.n(null);
				return result;
			}

			return "";
		}

		/// <summary>
		/// Runs one operation code against its channel while holding the lock on r, so operations
		/// never interleave. It connects and opens the channel as needed, and it records any
		/// asynchronous id together with its channel in pendingOperations. It returns that id, or
		/// "" for work that yields none.
		/// </summary>
		private string RunOperation(int operation, object argument)
		{
			lock (((RHH)this).r)
			{
				RUs shell = null;
				RUi exec = null;
				RUG scp = null;
				Rei sftp = null;
				string result = "";
				ReC pending = null;
				// Every operation except set-remote-path (value 9) calls kH(true) when Ay() is
				// false.
				if (operation != OpSftpFirst && !this.Ay())
					this.kH(true);
				// SFTP operations open the shared SFTP channel lazily, only when Ay() is true and
				// the channel is not open yet.
				if (operation >= OpSftpFirst && operation <= OpSftpLast)
				{
					if (!((ReC)this.sftpChannel).e() && this.Ay())
						this.sftpChannel.xd(this);
				}

				switch (operation)
				{
					case OpShellExecute:
						// The synchronous shell path reuses the long-lived channel. The command is
						// set, the channel opened if needed, and sB's return value discarded.
						shell = this.shellChannel;
						((Rez)shell).f((string)argument);

						if (!((ReC)shell).e())
							shell.xd(this);

						shell.sB(); // expected data direction is "from_channel"
						break;
					case OpShellExecuteAsync:
						// The asynchronous shell path opens a fresh channel with its own id,
						// passes the long-lived shell channel to it through Gx, marks it with
						// T(true), and keeps sB's id as the pending key. The async exec and SCP
						// cases below follow the same pattern.
						shell = (RUs)this.OpenSessionChannel(ShellChannelType);
						shell.Gx(this.shellChannel);
						((Rez)shell).f((string)argument);

						((ReC)shell).T(true);
						if (!((ReC)shell).e())
							shell.xd(this);

						result = shell.sB(); // expected data direction is "from_channel"
						pending = shell;
						break;
					case OpExecExecute:
						exec = this.execChannel;
						exec.f((string)argument);
						if (!((ReC)exec).e())
							exec.xd(this);
						exec.U(); // expected data direction is "from_host"
						break;
					case OpExecExecuteAsync:
						exec = (RUi)this.OpenSessionChannel(ExecChannelType);
						exec.Gx(this.execChannel);
						exec.f((string)argument);

						exec.T(true);
						if (!((ReC)exec).e())
							exec.xd(this);

						result = exec.U(); // expected data direction is "from_host"
						pending = exec;
						break;
					case OpScpDownload:
						scp = this.scpChannel;
						// iR(true) selects download; the upload cases pass false.
						scp.iR(true);
						if (!((ReC)scp).e())
							scp.xd(this);
						scp.tB(); // expected data direction is "from_host"
						break;
					case OpScpDownloadAsync:
						scp = (RUG)this.OpenSessionChannel(ScpChannelType);
						scp.Gx(this.scpChannel);
						scp.iR(true);

						((ReC)scp).T(true);
						if (!((ReC)scp).e())
							scp.xd(this);

						result = scp.tB(); // expected data direction is "from_host"
						pending = scp;
						break;
					case OpScpUpload:
						scp = this.scpChannel;
						scp.iR(false);
						if (!((ReC)scp).e())
							scp.xd(this);
						scp.tJ(); // expected data direction is "from_channel"
						break;
					case OpScpUploadAsync:
						scp = (RUG)this.OpenSessionChannel(ScpChannelType);
						scp.Gx(this.scpChannel);
						scp.iR(false);

						((ReC)scp).T(true);
						if (!((ReC)scp).e())
							scp.xd(this);

						result = scp.tJ(); // expected data direction is "from_channel"
						pending = scp;
						break;
					case OpSftpSetRemotePath:
						sftp = this.sftpChannel;
						sftp.aF((string)argument);
						// Cached listing results are cleared because they belong to the previous
						// path.
						this.lastAttributes.Clear();
						break;
					case OpSftpCreateFile:
					case OpSftpCreateFileAsync:
						sftp = this.sftpChannel;
						sftp.te((string)argument);
						// Synchronous and asynchronous variants share one case, and the flag
						// passed tells the SFTP channel which one is meant. Both set pending, but
						// an entry is stored only if the call returns a non-empty id.
						result = sftp.am(operation == OpSftpCreateFileAsync);
						pending = sftp;
						break;
					case OpSftpDeleteFile:
					case OpSftpDeleteFileAsync:
						sftp = this.sftpChannel;
						sftp.te((string)argument);
						result = sftp.ax(operation == OpSftpDeleteFileAsync);
						pending = sftp;
						break;
					case OpSftpRename:
					case OpSftpRenameAsync:
						sftp = this.sftpChannel;
						result = sftp.B((string)argument, operation == OpSftpRenameAsync);
						pending = sftp;
						break;
					case OpSftpQueryStatus:
						sftp = this.sftpChannel;
						// Status and attribute queries store their answer in fields and leave
						// pending null, so nothing is recorded.
						this.queryResult = sftp.ai(false);
						break;
					case OpSftpGetAttributes:
						sftp = this.sftpChannel;
						this.fileAttributes = sftp.aH(false);
						break;
					case OpSftpUpdateAttributes:
					case OpSftpUpdateAttributesAsync:
						sftp = this.sftpChannel;
						result = sftp.T(this.fileAttributes, operation == OpSftpUpdateAttributesAsync);
						pending = sftp;
						break;
					case OpSftpMakeDirectory:
					case OpSftpMakeDirectoryAsync:
						sftp = this.sftpChannel;
						result = sftp.n((string)argument, operation == OpSftpMakeDirectoryAsync);
						pending = sftp;
						break;
					case OpSftpRemoveDirectory:
					case OpSftpRemoveDirectoryAsync:
						sftp = this.sftpChannel;
						result = sftp.R((string)argument, operation == OpSftpRemoveDirectoryAsync);
						pending = sftp;
						break;
					case OpSftpListDirectory:
					case OpSftpListDirectoryAsync:
						sftp = this.sftpChannel;
						// Previous entries are cleared before listing, because VP adds each entry
						// again as it arrives.
						this.lastAttributes.Clear();
						result = sftp.de(operation == OpSftpListDirectoryAsync);
						pending = sftp;
						break;
					case OpSftpDownload:
					case OpSftpDownloadAsync:
						sftp = this.sftpChannel;
						result = sftp.Se(operation == OpSftpDownloadAsync);
						pending = sftp;
						break;
					case OpSftpUpload:
					case OpSftpUploadAsync:
					case OpSftpAppend:
					case OpSftpAppendAsync:
						sftp = this.sftpChannel;
						// The first flag is true for upload and false for append, and the second
						// is true for the async forms. For example, OpSftpAppendAsync calls
						// M(false, true) and OpSftpUpload calls M(true, false).
						result = sftp.M(operation == OpSftpUpload || operation == OpSftpUploadAsync, operation == OpSftpAppendAsync || operation == OpSftpUploadAsync);
						pending = sftp;
						break;
				}

				// The entry is keyed by the returned id. Completion callbacks such as U and Fb
				// remove it later, and IE and kt look it up.
				if (pending != null && !RHz.Lx(result))
				{
					RUT entry = new RUT(result, pending);
					RBR.D(this.pendingOperations, result, entry);
				}

				return result;
			}
		}

		/// <summary>
		/// An unknown id does nothing. SFTP operations share one channel, so they are canceled by
		/// id through that channel. Other operations own their channel and are signaled with QW.
		/// The entry stays in the table until a completion callback removes it.
		/// </summary>
		public void IE(string operationId)
		{
			RUT entry = (RUT)RBR.K(this.pendingOperations, operationId);
			if (entry != null)
			{
				if (entry.L is Rei)
				{
					this.sftpChannel.aB(operationId);
				}
				else
				{
					entry.L.T(QW, "Operation has been canceled.");
				}
			}
		}

		/// <summary>
		/// Produces the type names used only in RequireChannelTypes' error text.
		/// </summary>
		private string ChannelTypeName(int type)
		{
			switch (type)
			{
				case ExecChannelType:
					return "SExec";
				case ShellChannelType:
					return "SShell";
				case ScpChannelType:
					return "SCP";
				case SftpChannelType:
					return "Sftp";
				default:
					return "Unknown";
			}
		}

		private void RequireChannelType(int type)
		{
			// -1 never equals a channel type, so only the given type is accepted.
			this.RequireChannelTypes(type, -1);
		}

		private void RequireChannelTypes(int type, int alternativeType)
		{
			if (type == this.channelType || alternativeType == this.channelType)
				return;

			// For example, requiring SFTP while shell is selected gives "...A channel of type
			// 'Sftp' is required but does not exist..." and is thrown with code QC.
			string message = "This operation cannot be completed with the selected ChannelType. A channel of type '";
			message += ChannelTypeName(type);
			if (alternativeType != -1)
			{
				message += "' or '";
				message += ChannelTypeName(alternativeType);
			}
			message += "' is required but does not exist. Set ChannelType and try again.";
			throw new RBi(ReB.QC, message);
		}

		public void h(iTz packet, bool incoming)
		{
			// Packets are logged only when ty() is above 1, and ty() above 2 is passed on as a
			// flag to ROC.v.
			if (this.ty() > 1)
				this.H(ty(), ROC.v(packet, incoming, (ty() > 2), ((ReO)this).T()), "Info");
		}

		protected internal override void Qr()
		{
			// After the base step, the four long-lived channels are registered again in H under
			// their own ids. Channels opened for asynchronous work are not included.
			base.Qr();

			RBR.D(((ReO)this).H, ((ReU)this.shellChannel).h(), this.shellChannel);
			RBR.D(((ReO)this).H, ((ReU)this.execChannel).h(), this.execChannel);
			RBR.D(((ReO)this).H, ((ReU)this.scpChannel).h(), this.scpChannel);
			RBR.D(((ReO)this).H, ((ReU)this.sftpChannel).h(), this.sftpChannel);
		}

		public override void tQ()
		{
			// For SCP, the start runs only once, guarded by readStarted under the lock. r is
			// signaled through RBR.s inside the lock, and iGH.p() then runs outside it.
			if (this.channelType == ScpChannelType)
			{
				lock (((RHH)this).r)
				{
					if (this.readStarted)
						return;

					readStarted = true;

					RBR.s(((RHH)this).r);
				}

				((iGH)this).p();
			}
			else if (this.channelType == SftpChannelType)
			{
				// For SFTP, nothing happens until Ay() is true. After that it runs once, guarded
				// by writeStarted, then calls base.tk(). Shell and exec call tk() on every call.
				if (!this.Ay()) return;

				lock (((RHH)this).r)
				{
					if (this.writeStarted)
						return;

					writeStarted = true;

					RBR.s(((RHH)this).r);
				}

				base.tk();
			}
			else
			{
				this.tk();
			}
		}

		public override void td()
		{
			// A failure from kk(0) is caught so that every channel still gets processed; the
			// failure is then passed to each channel through T(code, message).
			RBi failure = null;
			try
			{
				kk(0);
			}
			catch (RBi error)
			{
				failure = error;
			}

			System.Collections.Hashtable channels = QT();
			RCi finished = new RCi();
			// Channels are looked up in the QT() table using the ids registered in H.
			System.Collections.IEnumerator keys = RBR.K(((ReO)this).H);

			while (keys.MoveNext())
			{
				string key = (string)keys.Current;
				ReC channel = (ReC)RBR.K(channels, key);
				if (failure != null)
					channel.T(failure.U(), failure.T());

				if (channel is RUi)
				{
					// Exec channels are processed only when h() is true and v() is non-zero, shell
					// channels whenever h() is true, and SFTP channels whenever mx() is false.
					if (channel != null && channel.h() && ((RUi)channel).v() != 0)
						((Rez)channel).Qk();
				}
				else if (channel is RUs)
				{
					if (channel != null && channel.h())
						((Rez)channel).Qk();
				}
				else if (channel is RUG)
				{
					if (channel != null && channel.h())
					{
						((RUG)channel).Qk();

						// An SCP channel for which mx() is true and that is no longer open is
						// collected so its id can be removed from H.
						if (((RUG)channel).mx() && ! channel.e())
							finished.Add(((ReU)channel).h());
					}
				}
				else if (channel is Rei)
				{
					if (channel != null && !((Rei)channel).mx())
						((Rei)channel).Qk();
				}
			}

			// Removal is done after the enumeration ends, since removing from H while enumerating
			// it would break the enumerator; the list is walked from its last index down.
			for (int i = finished.T() - 1; i >= 0; i--)
				((ReO)this).H.Remove(finished.s(i));
		}

		public override void kt(bool force)
		{
			// Every pending id is canceled first. Then td is pumped until the completion callbacks
			// have removed every entry, and only then does the base close run.
			if (RBR.o(this.pendingOperations) > 0)
			{
				System.Collections.IEnumerator keys = RBR.K(this.pendingOperations);
				while (keys.MoveNext())
				{
					string operationId = (string)keys.Current;
					this.IE(operationId);
				}
				while (RBR.o(this.pendingOperations) > 0)
					this.td();
			}

			base.kt(force);
		}

		protected internal override void xO(ReU channel)
		{
			// Only SCP channels are added to the QT() table when they open, and every channel then
			// gets Qi().
			if (channel is RUG)
			{
				RBR.D(this.QT(), channel.h(), channel);
			}
			((ReC)channel).Qi();
		}

		/// <summary>
		/// Forwards an incoming packet to the channel it belongs to, unchanged.
		/// </summary>
		protected internal override void Vk(ReU channel, iTz packet)
		{
			((ReC)channel).iC(packet);
		}

		protected internal override void Vi(ReU channel, iTz packet)
		{
			((ReC)channel).iF(packet);
		}

		protected internal override void rZ(ReU channel, string requestType, iTz packet, bool[] handled)
		{
			((ReC)channel).QP(requestType, packet, handled);
		}

		/// <summary>
		/// Searches for a free id starting at Me and stepping by one modulo aE(). For example, with
		/// Me = 3, aE() = 5 and ids 3 and 4 in use, it tries 3, then 4, then uses 0. A full wrap
		/// back to Me throws ErrorNoChannelsAvailable.
		/// </summary>
		private ReC OpenSessionChannel(int type)
		{
			int channelId = this.Me;

			while (RBR.K(((ReO)this).H, channelId.ToString() ?? "") != null)
			{
				channelId = (channelId + 1) % this.aE();
				if (channelId == this.Me)
					throw new RBi(ErrorNoChannelsAvailable, "No channels available.");
			}

			// Me moves to the chosen id, so the next search starts there, finds it taken and moves
			// on.
			this.Me = channelId;
			this.HW("Attempting to open \"session\" channel [" + channelId.ToString() + "].");

			ReC channel = null;
			switch (type)
			{
				case ShellChannelType:
					channel = new RUs(channelId.ToString() ?? "");
					break;
				case ExecChannelType:
					channel = new RUi(channelId.ToString() ?? "");
					break;
				case ScpChannelType:
					channel = new RUG(channelId.ToString() ?? "");
					break;
				case SftpChannelType:
					channel = new Rei(channelId.ToString() ?? "");
					break;
			}

			channel.D(channelId, Qn(), QJ());
			// The channel is registered in H under its id string, which is what makes the id count
			// as taken in later searches.
			RBR.D(((ReO)this).H, channelId.ToString() ?? "", channel);
			return channel;
		}

		public override void mj(int code, string message)
		{
			if (this.owner != null)
				this.owner.E(code, message);
		}

		/// <summary>
		/// The detail argument is not passed on to the owner.
		/// </summary>
		public override void yH(string operationId, int code, string message, string detail)
		{
			if (this.owner != null)
				this.owner.d(operationId, code, message);
		}

		public override void mZ(int code, string message)
		{
			// For SFTP, the channel is reset through sQ and D before the owner is told.
			if (this.channelType == SftpChannelType)
			{
				this.sftpChannel.sQ();
				this.sftpChannel.D();
			}

			if (this.owner != null)
				this.owner.T(code, message);
		}

		public override void FG(int code, string message)
		{
			// Reports an error with an empty operation id and empty extra arguments; the SCP
			// transfer checks use this instead of throwing.
			if (this.owner != null)
				this.owner.x("", code, message, "", "");
		}

		public void L(string operationId, int code, string message)
		{
			if (this.owner != null)
				this.owner.x(operationId, code, message, "", "");
		}

		public void Ad(string operationId, int code, string message, string arg1, string arg2)
		{
			if (this.owner != null)
				this.owner.x(operationId, code, message, arg1, arg2);
		}

		public void J(string channelId, ReU channel, byte[] data)
		{
			if (this.owner != null)
				this.owner.c(channelId, data);
		}

		public void K(string channelId, ReU channel, byte[] data)
		{
			if (this.owner != null)
				this.owner.b(channelId, data);
		}

		public void VP(string operationId, imk entry)
		{
			// Each ignore name is lowercased before an exact comparison with the entry name. For
			// example, an ignore of "Temp" drops an entry named "temp" but not one named "Temp". A
			// dropped entry is neither cached nor reported.
			for (int i = 0; i < this.ignoreEntries.Length; i++)
			{
				if (entry.U().Equals(this.ignoreEntries[i].ToLower(System.Globalization.CultureInfo.InvariantCulture)))
					return;
			}

			// Accepted entries are cached so hn() can return them after the listing.
			this.lastAttributes.T(entry);

			if (this.owner != null)
				this.owner.l(operationId, entry.I(), entry.U(), entry.Y(), entry.p(), entry.n(), entry.q());
		}

		public void AS(string operationId, int code, string message, string arg1, string arg2)
		{
			if (this.owner != null)
				this.owner.A(operationId, code, message, arg1, arg2);
		}
		public void Fi(string operationId, int code, string message, string arg1, string arg2, string[] values)
		{
			if (this.owner != null)
				this.owner.E(operationId, code, message, arg1, arg2, values);
		}

		public void T(string operationId, int code, string message, string arg1, string arg2, long position, int length, byte[] data)
		{
			if (this.owner != null)
			{
				// A fresh cancel flag is passed and then discarded, so the owner cannot cancel
				// this transfer; V passes the caller's array instead.
				bool[] cancel = new bool[] { false };
				this.owner.E(operationId, code, message, arg1, arg2, position, length, data, cancel);
			}
		}

		public void V(string operationId, int code, string message, string arg1, string arg2, long position, int length, byte[] data, bool[] cancel)
		{
			if (this.owner != null)
				this.owner.E(operationId, code, message, arg1, arg2, position, length, data, cancel);
		}

		public void U(string operationId, int code, string message, int status)
		{
			// A completion event. The id leaves the pending table before the owner is notified,
			// and that removal is what lets kt's pumping loop finish.
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.V(operationId, code, message, status);
		}
		/// <summary>
		/// Like U, a completion callback: removes the id from the pending table, then notifies the
		/// owner.
		/// </summary>
		public void Fb(string operationId, int code, string message, string arg1, string arg2, string arg3)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.Q(operationId, code, message, arg1, arg2, arg3);
		}
		public void FH(string operationId, int code, string message, string arg1, string arg2, string arg3)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.a(operationId, code, message, arg1, arg2, arg3);
		}

		public void Fj(string operationId, int code, string message, string arg1, string arg2, string arg3)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.H(operationId, code, message, arg1, arg2, arg3);
		}
		/// <summary>
		/// Completion callback: removes the id from the pending table, then notifies the owner
		/// through P.
		/// </summary>
		public void Am(string operationId, int code, string message, string arg1, string arg2)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.P(operationId, code, message, arg1, arg2);
		}

		public void AG(string operationId, int code, string message, string arg1, string arg2)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.n(operationId, code, message, arg1, arg2);
		}

		/// <summary>
		/// Completion callback with one extra argument: removes the id, then notifies the owner
		/// through I.
		/// </summary>
		public void rG(string operationId, int code, string message, string arg1)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.I(operationId, code, message, arg1);
		}

		public void rV(string operationId, int code, string message, string arg1)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.U(operationId, code, message, arg1);
		}

		public void AV(string operationId, int code, string message, string arg1, string arg2)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.V(operationId, code, message, arg1, arg2);
		}

		/// <summary>
		/// Completion callback: removes the id from the pending table, then notifies the owner
		/// through l.
		/// </summary>
		public void FZ(string operationId, int code, string message, string arg1, string arg2, string arg3)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.l(operationId, code, message, arg1, arg2, arg3);
		}

		/// <summary>
		/// Completion callback: removes the id from the pending table, then notifies the owner
		/// through J.
		/// </summary>
		public void Au(string operationId, int code, string message, string arg1, string arg2)
		{
			this.pendingOperations.Remove(operationId);

			if (this.owner != null)
				this.owner.J(operationId, code, message, arg1, arg2);
		}
	}
}
