/*
 * Wraps the unmanaged calls that a TLS stream layer makes: handshake steps, control tokens and
 * alerts, record encryption and decryption, attribute queries and certificate-chain policy checks.
 * Most methods pin managed arrays or locals with fixed, point SecBuffer descriptors straight into
 * them and return the raw status, leaving error handling to the caller; EncryptTlsRecord throws
 * instead. The handshake and decrypt methods fill caller-owned SecBuffer arrays. CopyExtraData and
 * CopyTokenAndExtraData then read those arrays to move bytes back into the same data array, so
 * they must follow on those arrays while data is unchanged.
 */
using nsoftware.Sys.Internal.Public;
using System;
namespace Ixvazo
{
	internal sealed class SchannelHelpers
	{

		/// <summary>
		/// Sends a four-byte value of 1 as the control token. The buffer points at a local, so the
		/// descriptor is meaningful only during this call.
		/// </summary>
		internal static unsafe int ApplyControlTokenValue(ref SecBuffer buffer, ref SecHandle context)
		{
			SecBufferDesc desc = default(SecBufferDesc);
			uint value = 1u;
			fixed (SecBuffer* bufferPtr = &buffer)
			{
				buffer.pvBuffer = (byte*)&value;
				buffer.BufferType = 2u;
				buffer.cbBuffer = sizeof(uint);
				desc.cBuffers = 1u;
				desc.pBuffers = bufferPtr;
				desc.ulVersion = 0u;
				return WinSSL.ApplyControlToken(context, ref desc);
			}
		}

		/// <summary>
		/// Applies an alert token, with alert type 2 when fatal and 1 otherwise, then runs one more
		/// accept or initialize step whose output descriptor is that same buffer. A negative status
		/// from the control step returns before that step.
		/// </summary>
		internal static unsafe int SendTlsAlert(ref SecBuffer buffer, SecHandle credentials, SecHandle context, uint requirements, bool isServer, bool fatal, uint alertNumber)
		{
			SecBufferDesc desc = default(SecBufferDesc);
			fixed (SecBuffer* bufferPtr = &buffer)
			{
				SCHANNEL_ALERT_TOKEN alert = default(SCHANNEL_ALERT_TOKEN);
				alert.dwTokenType = 2u;
				alert.dwAlertType = fatal ? 2u : 1u;
				alert.dwAlertNumber = alertNumber;
				buffer.pvBuffer = (byte*)&alert;
				buffer.BufferType = 2u;
				buffer.cbBuffer = sizeof(SCHANNEL_ALERT_TOKEN);
				desc.cBuffers = 1u;
				desc.pBuffers = bufferPtr;
				desc.ulVersion = 0u;
				int status = WinSSL.ApplyControlToken(context, ref desc);
				if (status < 0)
				{
					return status;
				}
				uint attributes = 0u;
				ulong expiry = 0ul;
				if (isServer)
				{
					status = SecurityBase.AcceptSecurityContext(credentials, context, null, requirements, 16u, null, &desc, ref attributes,
						ref expiry);
				}
				else
				{
					status = SecurityBase.InitializeSecurityContext(credentials, context, null, requirements,
						0u,
						16u, null,
						0u,
						null,
						&desc,
						ref attributes,
						ref expiry);
				}
				return status;
			}
		}

		/// <summary>
		/// data must hold the header, payload and trailer back to back. For example, headerSize 5,
		/// length 100 and trailerSize 36 put the buffers at offsets 0, 5 and 105. Encryption is in
		/// place, and the return value is the sum of the three sizes as the package reports them
		/// after the call.
		/// </summary>
		internal static unsafe int EncryptTlsRecord(byte[] data, int headerSize, int trailerSize, int length, SecHandle context)
		{
			SecBufferDesc desc = default(SecBufferDesc);
			SecBuffer[] buffers = new SecBuffer[4];
			fixed (byte* dataPtr = data)
			{
				buffers[0].pvBuffer = dataPtr;
				buffers[0].cbBuffer = headerSize;
				buffers[0].BufferType = 7u;
				buffers[1].pvBuffer = dataPtr + headerSize;
				buffers[1].cbBuffer = length;
				buffers[1].BufferType = 1u;
				buffers[2].pvBuffer = dataPtr + headerSize + length;
				buffers[2].cbBuffer = trailerSize;
				buffers[2].BufferType = 6u;
				// The empty fourth buffer gives the package a slot to fill.
				buffers[3].pvBuffer = null;
				buffers[3].cbBuffer = 0;
				buffers[3].BufferType = 0u;
				desc.ulVersion = 0u;
				desc.cBuffers = 4u;
				fixed (SecBuffer* buffersPtr = buffers)
				{
					desc.pBuffers = buffersPtr;
					int status = WinSSL.EncryptMessage.Invoke(context, 0u, &desc, 0u);
					if (status < 0)
					{
						throw new NSSystemException("Error encrypting data: " + QosInterop.FormatErrorMessage(status));
					}
				}
				return buffers[0].cbBuffer + buffers[1].cbBuffer + buffers[2].cbBuffer;
			}
		}

		/// <summary>
		/// A single client step. The output buffer is reset for the package to fill, and input,
		/// when given, goes in as one buffer of inputType. A null context is passed as null while a
		/// fresh handle receives the new context. Afterwards context is replaced with that handle
		/// whatever the status.
		/// </summary>
		internal static unsafe int StepInitializeContext(SecHandle credentials, string target, uint requirements, ref uint attributes, ref ulong expiry, ref SecHandle context, byte[] input, uint inputType, ref SecBuffer output)
		{
			SecBufferDesc outputDesc = default(SecBufferDesc);
			output.pvBuffer = null;
			output.BufferType = 2u;
			output.cbBuffer = 0;
			fixed (SecBuffer* outputPtr = &output)
			{
				outputDesc.cBuffers = 1u;
				outputDesc.pBuffers = outputPtr;
				outputDesc.ulVersion = 0u;
				SecHandle newContext = (context == null) ? new SecHandle() : context;
				int status = 0;
				if (input == null)
				{
					status = SecurityBase.InitializeSecurityContext(credentials, context, target, requirements, 0u, 16u, null, 0u, newContext, &outputDesc, ref attributes,
						ref expiry);
				}
				else
				{
					fixed (byte* inputPtr = input)
					{
						SecBuffer inputBuffer = default(SecBuffer);
						inputBuffer = default(SecBuffer);
						inputBuffer.BufferType = inputType;
						inputBuffer.cbBuffer = input.Length;
						inputBuffer.pvBuffer = inputPtr;
						SecBufferDesc inputDesc = default(SecBufferDesc);
						inputDesc = default(SecBufferDesc);
						inputDesc.cBuffers = 1u;
						inputDesc.pBuffers = &inputBuffer;
						inputDesc.ulVersion = 0u;
						status = SecurityBase.InitializeSecurityContext(credentials, context, target, requirements, 0u, 16u, &inputDesc, 0u,
							newContext,
							&outputDesc,
							ref attributes,
							ref expiry);
					}
				}
				context = newContext;
				return status;
			}
		}

		internal static unsafe IntPtr GetBufferPointer(SecBuffer buffer)
		{
			return (IntPtr)buffer.pvBuffer;
		}

		/// <summary>
		/// Releases pvBuffer through the package allocator, so it suits only buffers the package
		/// allocated.
		/// </summary>
		internal static unsafe void FreeBuffer(SecBuffer buffer)
		{
			SecurityBase.FreeContextBuffer((void*)buffer.pvBuffer);
		}

		/// <summary>
		/// Passes bytes offset..length of data as the input token, with a second empty buffer that
		/// CopyExtraData later inspects. inputBuffers needs at least two elements. The server side
		/// accepts and the client side initializes without a target name.
		/// </summary>
		internal static unsafe int StepSecurityContext(byte[] data, SecBuffer[] inputBuffers, uint requirements, SecHandle credentials, bool isServer, int length, int offset, ref SecBuffer output, ref SecHandle context, ref uint attributes, ref ulong expiry)
		{
			SecBufferDesc inputDesc, outputDesc;
			int status;
			fixed (byte* dataPtr = data)
			{
				inputBuffers[0].pvBuffer = dataPtr + offset;
				inputBuffers[0].cbBuffer = length - offset;
				inputBuffers[0].BufferType = 2u;
				inputBuffers[1].pvBuffer = null;
				inputBuffers[1].cbBuffer = 0;
				inputBuffers[1].BufferType = 0u;
				fixed (SecBuffer* inputPtr = inputBuffers)
				{
					inputDesc.cBuffers = 2u;
					inputDesc.pBuffers = inputPtr;
					inputDesc.ulVersion = 0u;
					output.pvBuffer = null;
					output.BufferType = 2u;
					output.cbBuffer = 0;
					fixed (SecBuffer* outputPtr = &output)
					{
						outputDesc.cBuffers = 1u;
						outputDesc.pBuffers = outputPtr;
						outputDesc.ulVersion = 0u;
						SecHandle newContext = (context == null) ? new SecHandle() : context;
						if (isServer)
						{
							status = SecurityBase.AcceptSecurityContext(credentials, context, &inputDesc, requirements,
								16u,
								newContext, &outputDesc, ref attributes, ref expiry);
						}
						else
						{
							status = SecurityBase.InitializeSecurityContext(credentials, context, null,
								requirements, 0u, 16u,
								&inputDesc, 0u,
								newContext, &outputDesc, ref attributes, ref expiry);
						}
						// context is replaced only when the package wrote a non-zero handle, so a
						// first step that creates nothing leaves a null context null.
						if ((newContext.dwLower != 0) || (newContext.dwUpper != 0))
						{
							context = newContext;
						}
					}
				}
			}
			return status;
		}

		/// <summary>
		/// When the second buffer has type 5 and a non-zero size, its bytes are taken as the tail
		/// of the first buffer's span and moved to offset. For example, a 300-byte first buffer and
		/// 40 reported bytes copy the last 40 of the 300 to offset, which then grows by 40.
		/// </summary>
		internal static unsafe void CopyExtraData(byte[] data, SecBuffer[] buffers, ref int offset)
		{
			fixed (byte* dataPtr = data)
			{
				if ((buffers[1].BufferType == 5u) && (buffers[1].cbBuffer > 0))
				{
					byte* destination = dataPtr + offset;
					byte* source = buffers[0].pvBuffer + buffers[0].cbBuffer - buffers[1].cbBuffer;
					SystemInterop.MoveMemory(destination, source, buffers[1].cbBuffer);
					offset = offset + buffers[1].cbBuffer;
				}
			}
		}

		/// <summary>
		/// Each query pins the caller's struct so the package writes the attribute straight into
		/// it.
		/// </summary>
		internal static unsafe int QueryConnectionInfo(SecHandle context, ref SecPkgContext_ConnectionInfo info)
		{
			fixed (void* infoPtr = &info)
			{
				return SecurityBase.QueryContextAttributes(context, 90u, infoPtr);
			}
		}

		internal static unsafe int QueryStreamSizes(SecHandle context, ref SecPkgContext_StreamSizes sizes)
		{
			fixed (void* sizesPtr = &sizes)
			{
				return SecurityBase.QueryContextAttributes(context, 4u, sizesPtr);
			}
		}

		/// <summary>
		/// certificate is both input and output. The package stores a certificate-context pointer
		/// through the local, and that pointer replaces the caller's value.
		/// </summary>
		internal static unsafe int QueryRemoteCertificate(SecHandle context, ref IntPtr certificate)
		{
			CERT_CONTEXT* certContext = (CERT_CONTEXT*)(void*)certificate;
			int status = SecurityBase.QueryContextAttributes(context, 83u, &certContext);
			certificate = (IntPtr)certContext;
			return status;
		}

		/// <summary>
		/// The policy request and status are rebuilt on every call, so fields from an earlier check
		/// don't carry over. serverName stays pinned for the call because the extra policy data
		/// points into it.
		/// </summary>
		internal static unsafe bool VerifyCertificateChainPolicy(string serverName, IntPtr chainContext, uint authType, int flags, ref CERT_CHAIN_POLICY_STATUS status)
		{
			CharPointerInfo extraPolicy = default(CharPointerInfo);
			ChainPolicyRequest request = default(ChainPolicyRequest);
			fixed (char* serverNamePtr = serverName)
			{
				extraPolicy.Length = sizeof(CharPointerInfo);
				extraPolicy.Flags = authType;
				extraPolicy.Reserved = 0u;
				// With bit 31 of flags set, the server-name pointer is null. The sign extension to
				// long keeps that bit testable for negative ints.
				extraPolicy.Text = (flags & 2147483648L) != 0L ? null : serverNamePtr;
				request.y = sizeof(ChainPolicyRequest);
				request.k = flags;
				request.bii = &extraPolicy;
				status.cbSize = sizeof(CERT_CHAIN_POLICY_STATUS);
				status.dwError = 0u;
				status.lChainIndex = 0u;
				status.lElementIndex = 0u;
				status.pvExtraPolicyStatus = null;
				fixed (CERT_CHAIN_POLICY_STATUS* statusPtr = &status)
				{
					return CertApi.T((void*)(IntPtr)4, (void*)chainContext, &request, statusPtr);
				}
			}
		}

		/// <summary>
		/// Points the first of four buffers at data from offset to length and clears the other
		/// three for the package to fill. buffers needs at least four elements, and
		/// CopyTokenAndExtraData reads them afterwards.
		/// </summary>
		internal static unsafe int DecryptTlsRecord(SecBuffer[] buffers, SecHandle context, byte[] data, int offset, int length)
		{
			SecBufferDesc desc;
			fixed (byte* dataPtr = data)
			{
				buffers[0].pvBuffer = dataPtr + offset;
				buffers[0].cbBuffer = length - offset;
				buffers[0].BufferType = 1u;
				buffers[1].pvBuffer = null;
				buffers[1].cbBuffer = 0;
				buffers[1].BufferType = 0u;
				buffers[2].pvBuffer = null;
				buffers[2].cbBuffer = 0;
				buffers[2].BufferType = 0u;
				buffers[3].pvBuffer = null;
				buffers[3].cbBuffer = 0;
				buffers[3].BufferType = 0u;
				desc.ulVersion = 0u;
				desc.cBuffers = 4u;
				fixed (SecBuffer* buffersPtr = buffers)
				{
					desc.pBuffers = buffersPtr;
					return WinSSL.DecryptMessage.Invoke(context, (void*)&desc, 0u, null);
				}
			}
		}

		/// <summary>
		/// Only the first type-1 buffer after index 0 is moved to offset, which then advances past
		/// it. end starts at that new offset, and the first type-5 buffer is appended there. For
		/// example, offset 0 with 50 and 20 bytes gives offset 50 and end 70. MoveMemory copes with
		/// the ranges overlapping inside data.
		/// </summary>
		internal static unsafe void CopyTokenAndExtraData(byte[] data, SecBuffer[] buffers, ref int offset, ref int end)
		{
			fixed (byte* dataPtr = data)
			{
				for (int index = 1; index < buffers.Length; index++)
				{
					if ((buffers[index].BufferType == 1u) && (buffers[index].pvBuffer != null))
					{
						SystemInterop.MoveMemory(dataPtr + offset, buffers[index].pvBuffer, buffers[index].cbBuffer);
						offset = offset + buffers[index].cbBuffer;
						break;
					}
				}
				end = offset;
				for (int index = 1; index < buffers.Length; index++)
				{
					if ((buffers[index].BufferType == 5u) && (buffers[index].pvBuffer != null))
					{
						SystemInterop.MoveMemory(dataPtr + end, buffers[index].pvBuffer, buffers[index].cbBuffer);
						end = end + buffers[index].cbBuffer;
						break;
					}
				}
			}
		}
	}
}
