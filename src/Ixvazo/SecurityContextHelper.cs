/*
 * Base of the SSPI helpers. It acquires and releases credential and context handles, drives the
 * token exchange on either side, and seals or unseals messages once a context exists. Handles
 * travel by ref, so each step replaces the caller's fields in place. AcquirePackageCredentials
 * must run before the step methods; NegotiateToken and the authenticator's ProcessToken call it
 * when a handle is missing. NegotiateToken is a client-only path with optional TLS channel
 * binding. AdvanceContext serves both sides and reports completion, after which EncryptMessageData
 * and DecryptMessageData use the same context.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Runtime.InteropServices;
namespace Ixvazo
{
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	internal partial class SecurityContextHelper : SecurityBase
	{

		public const uint ReplayDetectFlag = 65536u;

		public const uint MutualAuthFlag = 1u;

		public const uint ConnectionFlag = 2048u;

		public const uint IntegrityFlag = 2u;

		public const uint ConfidentialityFlag = 16u;

		public const uint CredentialValidationFlag = 4194304u;

		public const uint DecryptedFlag = 2147483649u;

		/// <summary>
		/// Unlike ReleaseHandles, this leaves both refs as fresh empty handles rather than null,
		/// ready for a first step.
		/// </summary>
		internal static void ResetHandles(ref SecHandle credentials, ref SecHandle context)
		{
			if (context != null)
			{
				SecurityBase.DeleteSecurityContext(context);
			}
			context = new SecHandle();
			if (credentials != null)
			{
				SecurityBase.FreeCredentialsHandle(credentials);
			}
			credentials = new SecHandle();
		}

		/// <summary>
		/// Nulls each ref after freeing it, so a repeated call frees nothing twice and later null
		/// checks see the handles as gone.
		/// </summary>
		internal static void ReleaseHandles(ref SecHandle credentials, ref SecHandle context)
		{
			if (context != null)
			{
				SecurityBase.DeleteSecurityContext(context);
				context = null;
			}
			if (credentials != null)
			{
				SecurityBase.FreeCredentialsHandle(credentials);
				credentials = null;
			}
		}

		/// <summary>
		/// Returns an empty string for a null context or any non-zero status instead of throwing,
		/// unlike the authenticator's user-name methods.
		/// </summary>
		internal static unsafe string GetContextUserName(SecHandle context)
		{
			if (context == null)
			{
				return string.Empty;
			}
			AnsiNameAttributes names;
			int status = SecurityBase.QueryContextAttributes(context, 1u, &names);
			if (status != 0)
			{
				return string.Empty;
			}
			return Marshal.PtrToStringAnsi(names.w);
		}

		/// <summary>
		/// Same lookup against a credential handle, with the same empty-string results.
		/// </summary>
		internal static unsafe string GetCredentialUserName(SecHandle credentials)
		{
			if (credentials == null)
			{
				return string.Empty;
			}
			AnsiNameAttributes names;
			int status = SecurityBase.QueryCredentialsAttributes(credentials, 1u, &names);
			if (status != 0)
			{
				return string.Empty;
			}
			return Marshal.PtrToStringAnsi(names.w);
		}

		/// <summary>
		/// Credentials are acquired outbound, with the target passed only when withTarget is set.
		/// An empty input builds the first token, and a non-empty input continues the exchange.
		/// input must not be null, since its Length is read. requirements is reinterpreted bit for
		/// bit, so a negative int keeps bit 31.
		/// </summary>
		internal static byte[] NegotiateToken(string package, string target, string user, string domainName, string pass, byte[] input, bool withTarget, ref SecHandle credentials, ref SecHandle context, ref SecHandle tlsContext, bool useChannelBinding, int requirements)
		{
			if ((credentials == null) || (context == null))
			{
				AcquirePackageCredentials(withTarget ? target : null, package, user, domainName, pass, false, ref credentials, ref context);
			}
			if (input.Length > 0)
			{
				return InitializeClientContext(target, input, withTarget, ref credentials, ref context, ref tlsContext, useChannelBinding, unchecked((uint)requirements));
			}
			return InitializeFirstToken(target, ref credentials, ref context, ref tlsContext, useChannelBinding, unchecked((uint)requirements));
		}

		/// <summary>
		/// Always passes a null current context, so the package starts over. The new context goes
		/// into context and the token into a 16384-byte buffer. With channel binding, the TLS
		/// context's bindings are the only input buffer.
		/// </summary>
		private static unsafe byte[] InitializeFirstToken(string target, ref SecHandle credentials, ref SecHandle context, ref SecHandle tlsContext, bool useChannelBinding, uint requirements)
		{
			SecBufferDesc outputDesc = default(SecBufferDesc);
			SecBufferDesc bindingDesc = default(SecBufferDesc);
			SecBuffer outputBuffer = default(SecBuffer);
			SecBuffer bindingBuffer = default(SecBuffer);
			uint contextAttributes = 0u;
			ulong expiry = 0ul;
			byte[] token = null;
			byte[] buffer = new byte[16384];
			int status = 0;
			// Locking on target serializes calls that share the same string instance. A null
			// target throws here, since lock rejects null.
			lock (target)
			{
				fixed (byte* bufferPtr = buffer)
				{
					outputBuffer.pvBuffer = bufferPtr;
					outputBuffer.BufferType = 2u;
					outputBuffer.cbBuffer = buffer.Length;
					outputDesc.cBuffers = 1u;
					outputDesc.pBuffers = &outputBuffer;
					outputDesc.ulVersion = 0u;
					if (useChannelBinding && (tlsContext != null))
					{
						SecPkgContext_Bindings bindings = default(SecPkgContext_Bindings);
						status = SecurityBase.QueryContextAttributes(tlsContext, 26u, &bindings);
						if (status < 0)
						{
							throw new System.SystemException(System.String.Format("Error querying Channel Bindings token for TLS ({0:X8}): {1}", status, QosInterop.GetLastErrorMessage()));
						}
						bindingDesc.cBuffers = 1u;
						bindingDesc.pBuffers = &bindingBuffer;
						bindingDesc.ulVersion = 0u;
						bindingBuffer.BufferType = 14u;
						bindingBuffer.cbBuffer = unchecked((int)bindings.BindingsLength);
						bindingBuffer.pvBuffer = (byte*)bindings.Bindings;
						status = SecurityBase.InitializeSecurityContext(credentials, null, target, requirements, 0u, ConfidentialityFlag, &bindingDesc, 0u, context, &outputDesc, ref contextAttributes, ref expiry);
					}
					else
					{
						status = SecurityBase.InitializeSecurityContext(credentials, null, target, requirements, 0u, ConfidentialityFlag, null, 0u, context, &outputDesc, ref contextAttributes, ref expiry);
					}
					if (status < 0)
					{
						throw new System.SystemException(System.String.Format("Could not initialize security context ({0:X8}): {1}", status, QosInterop.GetLastErrorMessage()));
					}
					// Only status 0 or 590610 copies out a token; any other non-negative status
					// returns null.
					if ((status == 0) || (status == 590610L))
					{
						if (outputBuffer.cbBuffer != 0)
						{
							token = new byte[outputBuffer.cbBuffer];
							global::System.Array.Copy(buffer, 0, token, 0, token.Length);
						}
					}
				}
			}
			return token;
		}

		/// <summary>
		/// Sequential layout matching the identity record AcquireCredentialsHandle reads. Each
		/// length counts bytes without the terminating zero.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private unsafe struct AnsiAuthIdentity
		{
			public byte* User;
			public uint UserLength;
			public byte* Domain;
			public uint DomainLength;
			public byte* Password;
			public uint PasswordLength;
			public uint Flags;
		}

		/// <summary>
		/// Acquires credentials of the package and starts an empty context handle. An empty user
		/// takes the logged-on user's credentials; otherwise user, domain and password are passed
		/// as an ANSI identity. isServer acquires inbound credentials, else outbound ones.
		/// </summary>
		internal static unsafe void AcquirePackageCredentials(string principal, string package, string user, string domainName, string pass, bool isServer, ref SecHandle credentials, ref SecHandle context)
		{
			// Frees whatever handles the caller held before replacing both refs with fresh
			// handles.
			ReleaseHandles(ref credentials, ref context);
			credentials = new SecHandle();
			context = new SecHandle();
			ulong expiry = 0ul;
			int use = isServer ? 1 : 2;
			int status;
			if (string.IsNullOrEmpty(user))
			{
				status = SecurityBase.AcquireCredentialsHandle(principal, package, use, null, null, 0u, 0u, credentials, &expiry);
			}
			else
			{
				// The appended zero terminates each string, and the lengths below subtract it. For
				// example, user "bob" becomes 4 bytes with length 3. Encoding.Default is the ANSI
				// code page on .NET Framework.
				byte[] userBytes = System.Text.Encoding.Default.GetBytes(user + "\0");
				byte[] domainBytes = System.Text.Encoding.Default.GetBytes((domainName ?? "") + "\0");
				byte[] passBytes = System.Text.Encoding.Default.GetBytes((pass ?? "") + "\0");
				fixed (byte* userPtr = userBytes, domainPtr = domainBytes, passPtr = passBytes)
				{
					AnsiAuthIdentity identity = default(AnsiAuthIdentity);
					identity.User = userPtr;
					identity.UserLength = unchecked((uint)(userBytes.Length - 1));
					identity.Domain = domainPtr;
					identity.DomainLength = unchecked((uint)(domainBytes.Length - 1));
					identity.Password = passPtr;
					identity.PasswordLength = unchecked((uint)(passBytes.Length - 1));
					// 1 marks the identity strings as ANSI.
					identity.Flags = 1u;
					status = SecurityBase.AcquireCredentialsHandle(principal, package, use, null, &identity, 0u, 0u, credentials, &expiry);
				}
			}
			// On failure both handles are released and left null before throwing.
			if (status != 0)
			{
				ReleaseHandles(ref credentials, ref context);
				throw new System.SystemException(System.String.Format("Could not acquire credentials ({0:X8}): {1}", status, QosInterop.FormatErrorMessage(status)));
			}
		}

		/// <summary>
		/// Continues the client side of the exchange with the peer's token and returns the next
		/// token to send, or null when the package has nothing more to send.
		/// </summary>
		private static unsafe byte[] InitializeClientContext(string target, byte[] input, bool withTarget, ref SecHandle credentials, ref SecHandle context, ref SecHandle tlsContext, bool useChannelBinding, uint requirements)
		{
			SecBuffer[] inputBuffers = new SecBuffer[2];
			SecBufferDesc inputDesc = default(SecBufferDesc);
			SecBufferDesc outputDesc = default(SecBufferDesc);
			SecBuffer outputBuffer = default(SecBuffer);
			uint contextAttributes = 0u;
			ulong expiry = 0ul;
			byte[] token = null;
			byte[] buffer = new byte[16384];
			// A zeroed handle marks the first call: null is passed as the current context, and
			// context only receives the new one.
			bool first = (context.dwLower == IntPtr.Zero) && (context.dwUpper == IntPtr.Zero);
			int status;
			fixed (byte* bufferPtr = buffer, inputPtr = input)
			{
				fixed (SecBuffer* inputBuffersPtr = inputBuffers)
				{
					outputBuffer.pvBuffer = bufferPtr;
					outputBuffer.BufferType = 2u;
					outputBuffer.cbBuffer = buffer.Length;
					outputDesc.cBuffers = 1u;
					outputDesc.pBuffers = &outputBuffer;
					outputDesc.ulVersion = 0u;
					inputBuffers[0].pvBuffer = inputPtr;
					inputBuffers[0].cbBuffer = input.Length;
					inputBuffers[0].BufferType = 2u;
					inputDesc.cBuffers = 1u;
					inputDesc.pBuffers = inputBuffersPtr;
					inputDesc.ulVersion = 0u;
					if (useChannelBinding && (tlsContext != null))
					{
						SecPkgContext_Bindings bindings = default(SecPkgContext_Bindings);
						status = SecurityBase.QueryContextAttributes(tlsContext, 26u, &bindings);
						if (status < 0)
						{
							throw new System.SystemException(System.String.Format("Error querying Channel Bindings token for TLS ({0:X8}): {1}", status, QosInterop.GetLastErrorMessage()));
						}
						// The bindings go in as a second input buffer beside the peer token.
						// Without them, only one buffer is described.
						inputBuffers[1].BufferType = 14u;
						inputBuffers[1].cbBuffer = unchecked((int)bindings.BindingsLength);
						inputBuffers[1].pvBuffer = (byte*)bindings.Bindings;
						inputDesc.cBuffers = 2u;
					}
					status = SecurityBase.InitializeSecurityContext(credentials, first ? null : context, target, requirements, 0u, ConfidentialityFlag, &inputDesc, 0u, context, &outputDesc, ref contextAttributes, ref expiry);
				}
				if (status < 0)
				{
					throw new System.SystemException(System.String.Format("Could not initialize security context ({0:X8}): {1}", status, QosInterop.GetLastErrorMessage()));
				}
				// Any non-negative status copies out a non-empty token, including completion with
				// a final token.
				if (outputBuffer.cbBuffer != 0)
				{
					token = new byte[outputBuffer.cbBuffer];
					global::System.Array.Copy(buffer, 0, token, 0, token.Length);
				}
			}
			return token;
		}

		/// <summary>
		/// One step of the exchange with the peer's token (empty on the first client step). The
		/// server side accepts, the client side initializes. integrity asks for signed and sealed
		/// messages, which EncryptMessageData and DecryptMessageData need. Returns true once the
		/// context is complete; output holds the token for the peer, or null.
		/// </summary>
		internal static unsafe bool AdvanceContext(string package, string target, bool integrity, byte[] input, bool isServer, ref SecHandle credentials, ref SecHandle context, out byte[] output)
		{
			output = null;
			SecBuffer inputBuffer = default(SecBuffer);
			SecBuffer outputBuffer = default(SecBuffer);
			SecBufferDesc inputDesc = default(SecBufferDesc);
			SecBufferDesc outputDesc = default(SecBufferDesc);
			// For example, true gives 2048 | 2 | 16 | 65536 = 67602, and false gives 2048.
			uint requirements = ConnectionFlag | (integrity ? (IntegrityFlag | ConfidentialityFlag | ReplayDetectFlag) : 0u);
			uint contextAttributes = 0u;
			ulong expiry = 0ul;
			byte[] buffer = new byte[16384];
			// Zeroed handle means first step, as in InitializeClientContext.
			bool first = (context.dwLower == IntPtr.Zero) && (context.dwUpper == IntPtr.Zero);
			// A null or empty input gives a zero-length buffer. The client then passes no input
			// descriptor, while the server still passes the empty one.
			bool hasInput = (input != null) && (input.Length > 0);
			int status;
			fixed (byte* bufferPtr = buffer, inputPtr = input)
			{
				outputBuffer.pvBuffer = bufferPtr;
				outputBuffer.BufferType = 2u;
				outputBuffer.cbBuffer = buffer.Length;
				outputDesc.cBuffers = 1u;
				outputDesc.pBuffers = &outputBuffer;
				outputDesc.ulVersion = 0u;
				inputBuffer.pvBuffer = inputPtr;
				inputBuffer.cbBuffer = hasInput ? input.Length : 0;
				inputBuffer.BufferType = 2u;
				inputDesc.cBuffers = 1u;
				inputDesc.pBuffers = &inputBuffer;
				inputDesc.ulVersion = 0u;
				if (isServer)
				{
					status = SecurityBase.AcceptSecurityContext(credentials, first ? null : context, &inputDesc, requirements, ConfidentialityFlag, context, &outputDesc, ref contextAttributes, ref expiry);
				}
				else
				{
					status = SecurityBase.InitializeSecurityContext(credentials, first ? null : context, target, requirements, 0u, ConfidentialityFlag, hasInput ? &inputDesc : null, 0u, context, &outputDesc, ref contextAttributes, ref expiry);
				}
				if (status < 0)
				{
					throw new System.SystemException(System.String.Format("Could not process the {0} token ({1:X8}): {2}", package, status, QosInterop.FormatErrorMessage(status)));
				}
				if (outputBuffer.cbBuffer != 0)
				{
					output = new byte[outputBuffer.cbBuffer];
					global::System.Array.Copy(buffer, 0, output, 0, output.Length);
				}
			}
			// 590610 is SEC_I_CONTINUE_NEEDED: the peer must answer the output token first.
			return status == 0;
		}

		/// <summary>
		/// Seals a copy of data, so data itself is left unchanged. The header area is 4096 bytes
		/// and the trailer area is as long as data. The package shrinks each cbBuffer to what it
		/// used, and only those counts are copied out. For example, 100 bytes with 60 header bytes
		/// and 16 trailer bytes returns 176 bytes. sequence goes through as the message sequence
		/// number.
		/// </summary>
		public static unsafe byte[] EncryptMessageData(SecHandle context, bool noEncrypt, byte[] data, int sequence)
		{
			SecBufferDesc desc = default(SecBufferDesc);
			SecBuffer[] buffers = new SecBuffer[3];
			byte[] header = new byte[4096];
			byte[] trailer = new byte[data.Length];
			byte[] payload = new byte[data.Length];
			global::System.Array.Copy(data, payload, data.Length);
			fixed (SecBuffer* buffersPtr = buffers)
			{
				fixed (byte* payloadPtr = payload, headerPtr = header, trailerPtr = trailer)
				{
					buffers[0] = default(SecBuffer);
					buffers[0].pvBuffer = headerPtr;
					buffers[0].cbBuffer = header.Length;
					buffers[0].BufferType = 2u;
					buffers[1] = default(SecBuffer);
					buffers[1].pvBuffer = payloadPtr;
					buffers[1].cbBuffer = payload.Length;
					buffers[1].BufferType = 1u;
					buffers[2] = default(SecBuffer);
					buffers[2].pvBuffer = trailerPtr;
					buffers[2].cbBuffer = trailer.Length;
					buffers[2].BufferType = 9u;
					desc.cBuffers = unchecked((uint)buffers.Length);
					desc.pBuffers = buffersPtr;
					desc.ulVersion = 0u;
					// noEncrypt passes the same bit pattern as DecryptedFlag, and
					// DecryptMessageData reports that back.
					int status = SecurityBase.EncryptMessage(context, unchecked((uint)(noEncrypt ? -2147483647 : 0)), &desc,
						unchecked((
						uint)sequence));
					if (status < 0)
					{
						throw new global::System.SystemException(global::System.String.Format("Error Encrypting Data ({0:X8}): {1}", status, QosInterop.GetLastErrorMessage()));
					}
					byte[] result = new byte[buffers[0].cbBuffer + buffers[1].cbBuffer + buffers[2].cbBuffer];
					global::System.Array.Copy(header, result, buffers[0].cbBuffer);
					global::System.Array.Copy(payload, 0, result, buffers[0].cbBuffer, buffers[1].cbBuffer);
					global::System.Array.Copy(trailer, 0, result, buffers[0].cbBuffer + buffers[1].cbBuffer, buffers[2].cbBuffer);
					return result;
				}
			}
		}

		/// <summary>
		/// Expects one array holding the header, payload and trailer from EncryptMessageData. The
		/// package sets the second buffer to the plaintext, which is copied into a new array.
		/// </summary>
		public static unsafe byte[] DecryptMessageData(SecHandle context, byte[] data, int sequence, ref bool noEncrypt)
		{
			SecBufferDesc desc = default(SecBufferDesc);
			SecBuffer[] buffers = new SecBuffer[2];
			fixed (SecBuffer* buffersPtr = buffers)
			{
				fixed (byte* dataPtr = data)
				{
					buffers[0] = default(SecBuffer);
					buffers[0].pvBuffer = dataPtr;
					buffers[0].cbBuffer = data.Length;
					buffers[0].BufferType = 10u;
					buffers[1] = default(SecBuffer);
					buffers[1].pvBuffer = null;
					buffers[1].cbBuffer = 0;
					buffers[1].BufferType = 1u;
					desc.cBuffers = unchecked((uint)buffers.Length);
					desc.pBuffers = buffersPtr;
					desc.ulVersion = 0u;
					uint quality = 0u;
					int status = SecurityBase.DecryptMessage(context, &desc, unchecked((uint)sequence), ref quality);
					if (status < 0)
					{
						throw new global::System.SystemException(global::System.String.Format("Error decrypting message data ({0:X8}): {1}", status, QosInterop.GetLastErrorMessage()));
					}
					// True when any DecryptedFlag bit is set in the returned quality, as happens
					// when the sender sealed with noEncrypt.
					noEncrypt = (quality & DecryptedFlag) != 0;
					byte[] result = new byte[buffers[1].cbBuffer];
					Marshal.Copy(new global::System.IntPtr(buffers[1].pvBuffer), result, 0, buffers[1].cbBuffer);
					return result;
				}
			}
		}

		public SecurityContextHelper() :
				base()
		{
		}
	}
}
