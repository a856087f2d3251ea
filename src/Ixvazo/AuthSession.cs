using System;
using System.Buffers;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Authentication.ExtendedProtection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Ixvazo {
	/// <summary>
	/// Client side of an NTLM, Negotiate or Kerberos login, handed on to .NET's
	/// NegotiateAuthentication. One session carries one exchange: an empty challenge starts a new
	/// one, a later challenge continues it. .NET's NTLM always answers with NTLMv2 and no LM
	/// response, so the NTLMv2 and LM settings are kept but cannot ask for NTLMv1 or an LM answer;
	/// likewise the workstation name is kept and logged, while .NET sends the machine's own.
	/// </summary>
	internal sealed class AuthSession {
		private bool useSystemCredentials;
		private bool extendedProtection;
		private string workstation = "";
		private bool useNtlmV2 = true;
		private bool noLmResponse;
		private CertificateManager2 peerCertificate;
		private NegotiateAuthentication context;
		private readonly TextBuffer log = new TextBuffer();

		/// <summary>
		/// The first argument is false for every caller (client side). With useSystemCredentials an
		/// empty user logs in as the current Windows or Kerberos user.
		/// </summary>
		public AuthSession(bool server, bool useSystemCredentials, bool extendedProtection) {
			this.useSystemCredentials = useSystemCredentials;
			this.extendedProtection = extendedProtection;
		}

		public AuthSession(bool server) : this(server, false, false) {
		}

		public void SetUseNtlmV2(bool value) {
			this.useNtlmV2 = value;
		}

		public bool GetUseNtlmV2() {
			return this.useNtlmV2;
		}

		public void SetNoLmResponse(bool value) {
			this.noLmResponse = value;
		}

		public bool GetNoLmResponse() {
			return this.noLmResponse;
		}

		/// <summary>
		/// Use the platform login: an empty user then logs in as the current Windows or Kerberos user.
		/// </summary>
		public void SetUseSystemCredentials(bool value) {
			this.useSystemCredentials = value;
		}

		public string GetWorkstation() {
			return this.workstation;
		}

		public void SetWorkstation(string value) {
			this.workstation = value ?? "";
		}

		/// <summary>
		/// Extended protection: bind the certificate set by m into the login.
		/// </summary>
		public void SetExtendedProtection(bool value) {
			this.extendedProtection = value;
		}

		/// <summary>
		/// The server certificate, bound into the login as tls-server-end-point when extended
		/// protection is on.
		/// </summary>
		public void SetPeerCertificate(CertificateManager2 certificate) {
			this.peerCertificate = certificate;
		}

		public CertificateManager2 GetPeerCertificate() {
			return this.peerCertificate;
		}

		public string GetLog() {
			return this.log.GetText();
		}

		/// <summary>
		/// host is a host name (the SPN becomes HTTP/host) or a whole SPN such as XMPP/host.
		/// </summary>
		public byte[] GetLoginToken(string scheme, string user, string domain, string password, string host, byte[] challenge, object binding) {
			if (this.context == null || challenge == null || challenge.Length == 0) {
				if (this.context != null) {
					this.context.Dispose();
				}
				NegotiateAuthenticationClientOptions options = new NegotiateAuthenticationClientOptions();
				options.Package = "NTLM".Equals(scheme, StringComparison.OrdinalIgnoreCase) ? "NTLM" : ("Kerberos".Equals(scheme, StringComparison.OrdinalIgnoreCase) ? "Kerberos" : "Negotiate");
				options.Credential = (string.IsNullOrEmpty(user) && this.useSystemCredentials) ? CredentialCache.DefaultNetworkCredentials : new NetworkCredential(user ?? "", password ?? "", domain ?? "");
				if (!string.IsNullOrEmpty(host)) {
					options.TargetName = (host.IndexOf('/') >= 0) ? host : "HTTP/" + host;
				}
				options.Binding = (binding as ChannelBinding) ?? ((this.extendedProtection && this.peerCertificate != null) ? new EndPointBinding(this.peerCertificate.GetRawCertBytes()) : null);
				this.context = new NegotiateAuthentication(options);
				this.log.Add("Package: " + options.Package + ", target: " + options.TargetName + ", NTLMv2: " + this.useNtlmV2 + ", no LM response: " + this.noLmResponse + ", workstation: " + this.workstation + "\r\n");
			}
			bool[] completed = new bool[1];
			return this.AnswerChallenge(challenge, 0, completed);
		}

		/// <summary>
		/// Answers the next server token; completed[0] is set once the login is done. flags is 0 for
		/// every caller.
		/// </summary>
		public byte[] AnswerChallenge(byte[] challenge, int flags, bool[] completed) {
			NegotiateAuthenticationStatusCode status;
			byte[] token = this.context.GetOutgoingBlob(challenge ?? new byte[0], out status);
			this.log.Add("Status: " + status + "\r\n");
			if (status != NegotiateAuthenticationStatusCode.Completed && status != NegotiateAuthenticationStatusCode.ContinueNeeded) {
				throw new PgpException(0, this.context.Package + " authentication failed: " + status);
			}
			completed[0] = (status == NegotiateAuthenticationStatusCode.Completed);
			return token;
		}

		/// <summary>
		/// Wraps data in the finished security context, encrypted when encrypt is set. flags is 0 for
		/// every caller.
		/// </summary>
		public byte[] Wrap(byte[] data, int flags, bool encrypt) {
			ArrayBufferWriter<byte> output = new ArrayBufferWriter<byte>();
			bool encrypted;
			NegotiateAuthenticationStatusCode status = this.context.Wrap(data, output, encrypt, out encrypted);
			if (status != NegotiateAuthenticationStatusCode.Completed) {
				throw new PgpException(0, "Cannot wrap data: " + status);
			}
			return output.WrittenSpan.ToArray();
		}

		/// <summary>
		/// RFC 5929 tls-server-end-point in the SEC_CHANNEL_BINDINGS layout: a 32-byte header of
		/// which only the application data length (offset 24) and offset (28) are set. The
		/// certificate hash follows its signature hash; MD5 and SHA-1 become SHA-256.
		/// </summary>
		private sealed class EndPointBinding : ChannelBinding {
			private readonly int size;

			public EndPointBinding(byte[] certificate) : base(true) {
				string signature = (X509CertificateLoader.LoadCertificate(certificate).SignatureAlgorithm.FriendlyName ?? "").ToLowerInvariant();
				byte[] hash = signature.Contains("sha384") ? SHA384.HashData(certificate) : (signature.Contains("sha512") ? SHA512.HashData(certificate) : SHA256.HashData(certificate));
				byte[] prefix = System.Text.Encoding.ASCII.GetBytes("tls-server-end-point:");
				byte[] data = new byte[32 + prefix.Length + hash.Length];
				BitConverter.TryWriteBytes(new Span<byte>(data, 24, 4), prefix.Length + hash.Length);
				BitConverter.TryWriteBytes(new Span<byte>(data, 28, 4), 32);
				Array.Copy(prefix, 0, data, 32, prefix.Length);
				Array.Copy(hash, 0, data, 32 + prefix.Length, hash.Length);
				this.size = data.Length;
				this.SetHandle(Marshal.AllocHGlobal(data.Length));
				Marshal.Copy(data, 0, this.handle, data.Length);
			}

			public override int Size {
				get { return this.size; }
			}

			protected override bool ReleaseHandle() {
				Marshal.FreeHGlobal(this.handle);
				return true;
			}
		}
	}
}
