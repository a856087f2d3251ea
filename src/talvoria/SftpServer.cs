/*
 * Configures an SSH server for the SFTP subsystem and relays its events to the owning RUU
 * container. The constructor and tC apply defaults, and QZ reads or writes named settings,
 * server-wide or per connection. GA builds a Rem session for each accepted socket from the current
 * settings. Protocol callbacks accept the ssh-userauth service, session channels and the sftp
 * subsystem. The Fire methods pass file operation events to the container and get results back
 * through one-element arrays. When no container is set, each relay to it is skipped.
 */
namespace talvoria
{
	using System.Net.Sockets;
	using vclsys;

	/// <summary>
	/// Server for SSH subsystems.
	/// </summary>
	internal sealed class SftpServer : Rej
	{
		/// <summary>
		/// Error codes carried by RBi exceptions raised by this server.
		/// </summary>
		public const int ErrorPortNotConfigured = 2000;

		/// <summary>
        /// The root directory path does not exist.
        /// </summary>
		public const int ErrorInvalidRootDirectory = 2001;

		public const int ErrorHostKeysMissing = 2002;

		public const int ErrorPrivateKeyDecode = 2003;

		/// <summary>
		/// Handling the application container object. 
		/// </summary>
		private RUU container;

	    /// <summary>
	    /// Version handed to each new session in GA; SetProtocolVersion keeps it between 1 and 6.
	    /// </summary>
	    private int protocolVersion = SftpVersion.Version3;

		/// <summary>
		/// An empty value means kj skips the root directory check.
		/// </summary>
		private string rootDirectory = "";

        /// <summary>
        /// Server end of line.
        /// </summary>
		private string serverEol = "\r\n";

		/// <summary>
		/// Create an instance of SFTP server.
		/// </summary>
		public SftpServer(object owner, object settings)
            : base(owner, settings)
		{
			if (owner is RUU)
			{
				container = (RUU)owner;
			}

            // Defaults run after the base constructor and after container is captured.
            this.SetDefaults();
        }

		/// <summary>
        /// SFTP default configurations.
		/// </summary>
		private void SetDefaults()
		{
            // Also called from tC after the base reset, so these values are restored there.
            this.protocolVersion = SftpVersion.Version3;
			this.rootDirectory = "";
			this.serverEol = RHH.d;
            this.ki(RHH.W);
			this.kb(RHH.W);
		}

		/// <summary>
		/// Returns early when value matches p(). Turning on with a non-empty rootDirectory first
		/// checks it with ReN.T and throws RBi 2001 when that is false, before base.kj runs.
		/// </summary>
		public override void kj(bool value)
		{
			if (value == this.p())
			{
				return;
			}
            if (value && this.rootDirectory != null && this.rootDirectory.Length > 0 && !ReN.T(this.rootDirectory))
            {
                throw new RBi(SftpServer.ErrorInvalidRootDirectory, "The path specified by RootDirectory is not valid: ("+rootDirectory+ ").");
            }
			base.kj(value);
		}

		public override void kV(object owner)
		{
			if (owner is RUU)
			{
                this.container = (RUU)owner;
			}
		}

		/// <summary>
        /// Gets the session of a connection.
		/// </summary>
		/// <param name="connectionId">The connection id.</param>
		/// <returns>The session if found, null otherwise.</returns>
		public Rem GetSession(string connectionId)
		{
			return (Rem)this.o(connectionId);
		}

		/// <summary>
		/// The active ssh protocol version.
		/// </summary>
		/// <returns>The SSH protocol version.</returns>
		public int GetProtocolVersion()
		{
			return this.protocolVersion;
		}

        /// <summary>
        /// Set the ssh protocol version.
        /// </summary>
        /// <param name="version">The new value.</param>
		public void SetProtocolVersion(int version)
		{
			// Clamps to 1..6: 0 or -3 become 1, 9 becomes 6, and 4 is kept.
			if (version <= 0)
			{
				version = 1;
			}
			else if (version > SftpVersion.Version6) {
				version = SftpVersion.Version6;
			}
			this.protocolVersion = version;
		}

	    public string GetServerEol()
	    {
	        return this.serverEol;
	    }

	    public void SetServerEol(string value)
	    {
	        this.serverEol = value;
	    }

	    public string GetRootDirectory()
	    {
	        return this.rootDirectory;
	    }

	    public void SetRootDirectory(string value)
	    {
            // Null is stored as empty, which keeps the length test in kj valid.
            if (value == null)
            {
                value = "";
            }
            this.rootDirectory = value;
        }

		/// <summary>
		/// Does nothing for an unknown connection id.
		/// </summary>
		public void UpdateSession(string connectionId, string[] values)
		{
			Rem session = (Rem)this.o(connectionId);
			if (session != null)
			{
                session.T(values);
			}
		}

		public override void tC()
		{
			base.tC();
			this.SetDefaults();
		}

        /// <summary>
        /// Handles named settings. For each name, a true setting.T() returns the current value as a
        /// string; otherwise the new value is applied and "" is returned. Per-connection names look
        /// up the session from setting.R(), and an unknown connection returns "" with no change.
        /// Names not listed here go to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB setting)
		{
			if (setting.w("ProtocolVersion"))
			{
				if (setting.T())
				{
					return this.GetProtocolVersion().ToString() ?? "";
				}
				// Goes through SetProtocolVersion so the value is clamped.
				this.SetProtocolVersion(setting.D());
			}
			else if (setting.w("ServerEOL"))
			{
				if (setting.T())
				{
					return this.GetServerEol() ?? "";
				}
				this.SetServerEol(setting.w());
			}
			else if (setting.w("LongName"))
			{
				string connectionId = setting.R();
				Rem session = this.GetSession(connectionId);
                if (session != null)
				{
					if (setting.T())
					{
						return session.sQ();
					}
					session.f(setting.w());
				}
			}
			else if (setting.w("DirListBufferSize"))
			{
				string connectionId = setting.R();
				Rem session = this.GetSession(connectionId);
                if (session != null)
				{
					if (setting.T())
					{
						return session.sf().ToString() ?? "";
					}
					session.R(setting.D());
				}
			}
			else if (setting.w("SFTPErrorMessage") || setting.w("StatusDescription"))
			{
				string connectionId = setting.R();
				Rem session = this.GetSession(connectionId);
                if (session != null)
				{
					if (setting.T())
					{
						return session.sw();
					}
					session.Gh(setting.w());
				}
			}
			else if (setting.w("RestrictUserToHomeDir"))
			{
				string connectionId = setting.R();
				Rem session = this.GetSession(connectionId);
                if (session != null)
				{
					if (setting.T())
					{
						return session.J().ToString() ?? "";
					}
					session.J(setting.U());
				}
			}
			else if (setting.w("RootDirectory") || setting.w("UserRootDirectory"))
			{
				string connectionId = setting.R();
				Rem session = this.GetSession(connectionId);
                if (session != null)
				{
					if (setting.T())
					{
						return session.Y();
					}
					session.n(setting.w());
				}
			}
			else if (setting.w("ResolveOwnerAndGroup"))
			{
				string connectionId = setting.R();
				Rem session = this.GetSession(connectionId);
                if (session != null)
				{
					if (setting.T())
					{
						return session.z().ToString() ?? "";
					}
					session.U(setting.U());
				}
			}
			else
			{
				return base.QZ(setting);
			}
			return "";
		}

		/// <summary>
		/// Creates the session for an accepted socket and copies the current server settings onto
		/// it. Throws RBi 1005 when kF() returns no entries; the setters before that point have
		/// already run by then.
		/// </summary>
		protected internal override iVw GA(Socket socket, string connectionId)
		{
			Rem session = new Rem(this, socket, connectionId);
			session.ib(this.Qb());
			session.iH(this.QH());
			session.iS(this.Qj());
			session.im(this.QZ());
			session.iG(this.kl());
			session.iV(this.kC());
			string[] algorithms = this.kF();
			if (algorithms.Length == 0)
			{
				throw new RBi(1005, "The specified certificate does not support any configured SSHPublicKeyAlgorithms.");
			}
			session.iu(algorithms);
			session.ix(this.kr());
			session.ii(this.kO());
			session.ij(this.kV());
			// The server's current version and root directory are handed to the session here;
			// per-connection changes afterwards go through QZ.
			session.h(this.GetProtocolVersion());
			session.n(this.GetRootDirectory());
			((RHH)session).M("LogDebug=" + (this.km()).ToString());
			session.kr(this.ty());
			session.I(this.ku());
			session.bk(this.kG());
			session.iF(this.kE());
			session.it(this.kQ());
			session.iC(this.kk());
			return session;
		}

        protected internal override void Ey(string connectionId, int code, bool[] accept)
        {
            if (container != null)
            {
                container.NP(connectionId, code, accept);
            }
        }

        protected internal override void EE(string connectionId, int code, string description)
        {
            if (container != null)
            {
                container.NS(connectionId, code, description);
            }
        }

        public override void VV(string connectionId, string value)
		{
			base.VV(connectionId, value);
			this.Tl(value);
		}

		/// <summary>
		/// Lets the container decide on an authentication request. homeDir is a one-slot array the
		/// container may fill. When accept[0] comes back true, the session receives that value
		/// through p and the user name through q.
		/// </summary>
		public override void u(string connectionId, string user, string service, string authMethod, string authParam, bool[] accept, bool[] partialSuccess, string[] availableMethods, string keyAlgorithm)
		{
			Rem session = (Rem)this.ml()[connectionId];
			string[] homeDir = new string[]{""};
			this.FireUserAuthRequest(connectionId, user, service, authMethod, authParam, accept, partialSuccess, availableMethods, homeDir, keyAlgorithm);
			if (accept[0])
			{
				session.p(homeDir[0]);
				session.q(user);
			}
		}

		public void FireUserAuthRequest(string connectionId, string user, string service, string authMethod, string authParam, bool[] accept, bool[] partialSuccess, string[] availableMethods, string[] homeDir, string keyAlgorithm)
		{
			if (container != null)
			{
			    container.G(connectionId, user, service, authMethod, authParam, accept, partialSuccess, availableMethods, homeDir, keyAlgorithm);
            }
		}

        public override void AH(string connectionId, string channelId, string service, byte[] parameters, bool[] accept)
		{
			LogInfo(connectionId, "Received open channel request for " + service + " service.");
			// Only "session" channels, as compared by RHz.It, are accepted; every other type is
			// refused.
			if (RHz.It(service, "session"))
			{
				accept[0] = true;
				return;
			}
			accept[0] = false;
		}

        public override void QE(string connectionId, string channelId, byte[] data)
        {
            base.QE(connectionId, channelId, data);
        }

        public override void Aj(string connectionId, string channelId, string requestType, byte[] packet, bool[] success)
		{
			if(RHz.It(requestType, "subsystem"))
			{
				// Reads past four leading fields of the packet to reach the subsystem name string;
				// these reads must match the packet layout exactly.
				iTz reader = new iTz(packet);
				reader.p();
				reader.a();
				reader.JJ();
				reader.f();
				string subsystem = reader.JJ();
				Rem session = this.GetSession(connectionId);
				LogInfo(connectionId, "Received channel request for subsystem " + subsystem + ".");
				if (RHz.It(subsystem, "sftp"))
				{
					// The channel is recorded only while session.f() is still empty, so the first
					// sftp channel is kept and a later one is accepted without replacing it.
					if (session.f().Length == 0)
					{
						session.v(channelId);
					}
					success[0] = true;
					return;
				}
			}
			// Reached for non-subsystem requests and for subsystems other than sftp, both of which
			// are refused.
			LogInfo(connectionId, "Received channel request for " + requestType + " .");
			success[0] = false;
		}

        public override void rH(string connectionId, string channelId, string requestType, byte[] packet)
		{
			base.rH(connectionId, channelId, requestType, packet);
		}

        public override void QQ(string connectionId, string service, bool[] accept)
		{
			LogInfo(connectionId, "Received request for service " + service + ".");

			// Only "ssh-userauth" is accepted.
			if (RHz.It(service, "ssh-userauth"))
			{
				accept[0] = true;
				return;
			}
			accept[0] = false;
		}

		/// <summary>
		/// Sends the message to both Vu and rj, the latter at level 1 with type "Info".
		/// </summary>
		public void LogInfo(string connectionId, string message)
		{
			Vu(connectionId, message);
			rj(connectionId, 1, message, "Info");
		}

		public override void Vu(string connectionId, string message)
		{
			if (container != null)
			{
				container.EH(connectionId, message);
			}
		}

		public override void rj(string connectionId, int level, string message, string logType)
		{
			if (container != null)
			{
				container.Al(connectionId, level, message, logType);
			}
		}

		public override void Vx(string connectionId, ReU error)
		{
			base.Vx(connectionId, error);
			L(false, false);
		}

		protected internal override void Er(string connectionId, int code, string description)
		{
			base.Er(connectionId, code, description);
			if (container != null)
			{
				container.Nk(connectionId, code, description);
			}
		}

		protected internal override void EO(string connectionId, int code, string description)
		{
			base.EO(connectionId, code, description);
			if (container != null)
			{
                container.Nd(connectionId, code, description);
			}
		}

        public void FireResolvePath(string connectionId, string user, string originalPath, int controlCode, string[] realPath, int[] statusCode)
		{
			if (container != null)
			{
				container.FF(connectionId, user, originalPath, controlCode, realPath, statusCode);
			}
		}

        public void FireDirList(string connectionId, string user, string path, bool beforeExec, int[] statusCode)
		{
			if (container != null)
			{
				container.tt(connectionId, user, path, beforeExec, statusCode);
			}
		}

		public void FireFileClose(string connectionId, string user, string path, string handle, int[] statusCode)
		{
			if (container != null)
			{
				container.tA(connectionId, user, path, handle, statusCode);
			}
		}

        /// <summary>
        /// Each value is wrapped in a one-element array so the container can replace it, and the
        /// rest of the attributes are serialised by ReN.e into extra. Values are copied back, extra
        /// through ReN.X, only when statusCode[0] is 0 after the call; any other status leaves
        /// attributes unchanged.
        /// </summary>
        public void FireGetAttributes(string connectionId, string user, string path, int flags, SftpAttributes attributes, int[] statusCode)
		{
			if (container != null)
			{
				int[] fileType = new int[]{attributes.GetFileType()};
                long[] size = new long[]{attributes.GetSize()};
				string[] owner = new string[]{attributes.GetOwner()};
				string[] group = new string[]{attributes.GetGroup()};
				int[] permissions = new int[]{attributes.GetPermissions()};
                long[] accessTime = new long[]{attributes.GetAccessTime()};
                long[] createTime = new long[]{attributes.GetCreateTime()};
                long[] modifyTime = new long[]{attributes.GetModifyTime()};
                int[] attribBits = new int[]{attributes.GetAttribBits()};
				int[] attribBitsValid = new int[]{attributes.GetAttribBitsValid()};
                string[] extra = new string[]{ReN.e(attributes)};
                

				container.W(connectionId, user, path, flags, fileType, size, owner, group, permissions, accessTime, createTime, modifyTime, attribBits, attribBitsValid, extra, statusCode);
				if (statusCode[0] == 0)
				{
                    attributes.SetFileType(fileType[0]);
					attributes.SetSize(size[0]);
					attributes.SetOwner(owner[0]);
					attributes.SetGroup(group[0]);
					attributes.SetPermissions(permissions[0]);
					attributes.SetAccessTime(accessTime[0]);
                    attributes.SetCreateTime(createTime[0]);
					attributes.SetModifyTime(modifyTime[0]);
					attributes.SetAttribBits(attribBits[0]);
					attributes.SetAttribBitsValid(attribBitsValid[0]);
					ReN.X(attributes, extra[0]);
				}
			}
		}

        /// <summary>
        /// Attribute values are passed by value, so the container can answer only through
        /// statusCode; beforeExec is passed through unchanged.
        /// </summary>
        public void FireDirCreate(string connectionId, string user, string path, SftpAttributes attributes, bool beforeExec, int[] statusCode)
		{
			if (container != null)
			{
				container.t(connectionId, user, path, attributes.GetFileType(), attributes.GetSize(), attributes.GetOwner(), attributes.GetGroup(), attributes.GetPermissions(), attributes.GetAccessTime(), attributes.GetCreateTime(), attributes.GetModifyTime(), attributes.GetAttribBits(), attributes.GetAttribBitsValid(), ReN.e(attributes), beforeExec, statusCode);
			}
		}

		public void FireDirRemove(string connectionId, string user, string path, bool beforeExec, int[] statusCode)
		{
			if (container != null)
			{
				container.tW(connectionId, user, path, beforeExec, statusCode);
            }
		}

		public void FireSetAttributes(string connectionId, string user, string path, SftpAttributes attributes, bool beforeExec, int[] statusCode)
		{
			if (container != null)
			{
				container.A(connectionId, user, path, attributes.GetFileType(), attributes.GetSize(), attributes.GetOwner(), attributes.GetGroup(), attributes.GetPermissions(), attributes.GetAccessTime(), attributes.GetCreateTime(), attributes.GetModifyTime(), attributes.GetAttribBits(), attributes.GetAttribBitsValid(), ReN.e(attributes), beforeExec, statusCode);
			}
		}

		/// <summary>
		/// The handle array lets the container supply the handle string for this open.
		/// </summary>
		public void FireFileOpen(string connectionId, string user, string path, int desiredAccess, int flags, SftpAttributes attributes, string[] handle, bool beforeExec, int[] statusCode)
		{
			if (container != null)
			{
				container.C(connectionId, user, path, desiredAccess, flags, attributes.GetFileType(), attributes.GetSize(), attributes.GetOwner(), attributes.GetGroup(), attributes.GetPermissions(), attributes.GetAccessTime(), attributes.GetCreateTime(), attributes.GetModifyTime(), attributes.GetAttribBits(), attributes.GetAttribBitsValid(), ReN.e(attributes), handle, beforeExec, statusCode);
			}
		}

		public void FireFileRead(string connectionId, string user, string handle, long offset, int length, int[] statusCode)
		{
			if (container != null)
			{
				container.Fl(connectionId, user, handle, offset, length, statusCode);
			}
		}

		public void FireFileWrite(string connectionId, string user, string handle, long offset, bool beforeExec, int[] statusCode)
		{
			if (container != null)
			{
				container.FC(connectionId, user, handle, offset, beforeExec, statusCode);
			}
		}

		public void FireFileRename(string connectionId, string user, string path, string newPath, int flags, bool beforeExec, int[] statusCode)
		{
			if (container != null)
			{
				container.Cy(connectionId, user, path, newPath, flags, beforeExec, statusCode);
			}
		}

        public void FireFileRemove(string connectionId, string user, string path, bool beforeExec, int[] statusCode)
        {
            if (container != null)
            {
                container.tN(connectionId, user, path, beforeExec, statusCode);
            }
        }
	}

}
