/*
 * Declares P/Invoke entry points into Secur32.dll for SSPI: acquiring credentials, starting and
 * accepting security contexts, querying context attributes, encrypting and decrypting messages,
 * and releasing contexts and credential handles. Handles pass as two-slot IntPtr arrays or as raw
 * pointers. The managed InitializeSecurityContext overload wraps the array form so callers can
 * keep each handle in one IntPtr. Each import returns the SSPI status as uint and sets
 * SetLastError, so Marshal.GetLastWin32Error is valid right after a failed call.
 */
using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace nsoftware.Sys.Internal.Secur32 {
	
	internal partial class Secur32 {	
		/// <summary>
		/// Array overload: the new credential handle and its expiry come back in two-slot IntPtr
		/// arrays. CharSet.Unicode makes the runtime bind to the wide export and pass wide strings.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern uint AcquireCredentialsHandle(
			[MarshalAs(UnmanagedType.LPTStr)]
			string pszPrincipal,
			[MarshalAs(UnmanagedType.LPTStr)]
			string pszPackage,
			uint fCredentialUse,
			IntPtr pvLogonId,
			[MarshalAs(UnmanagedType.LPArray, SizeConst=4)]
			IntPtr[] pAuthData,
			IntPtr pGetKeyFn,
			IntPtr pvGetKeyArgument,
			[MarshalAs(UnmanagedType.LPArray, SizeConst=2)]
			IntPtr[] phCredential,
			[MarshalAs(UnmanagedType.LPArray, SizeConst=2)]
			IntPtr[] ptsExpiry);
		/// <summary>
		/// IntPtr overload: the caller provides native memory for the auth data, the handle and the
		/// expiry, and sets its size and lifetime.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern uint AcquireCredentialsHandle(
			string pszPrincipal,
			string pszPackage,
			uint fCredentialUse,
			IntPtr pvLogonId,
			IntPtr pAuthData,
			IntPtr pGetKeyFn,
			IntPtr pvGetKeyArgument,
			IntPtr phCredential,
			IntPtr ptsExpiry);
		/// <summary>
		/// Pointer overload, so unsafe callers can pass the address of stack or fixed memory for
		/// the auth data and the credential handle.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern unsafe uint AcquireCredentialsHandle(
			string pszPrincipal,
			string pszPackage,
			uint fCredentialUse,
			IntPtr pvLogonId,
			void* pAuthData,
			IntPtr pGetKeyFn,
			IntPtr pvGetKeyArgument,
			void* phCredential,
			IntPtr ptsExpiry);
		
		/// <summary>
		/// Native import used by the wrapper below. Both handles pass as two-slot arrays, and the
		/// input and output descriptors as SecBufferDesc pointers, so the output buffers can be
		/// updated in place.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern unsafe uint InitializeSecurityContext(
			[MarshalAs(UnmanagedType.LPArray, SizeConst=2)]
			IntPtr[] phCredential,
			IntPtr phContext,
			string pszTargetName,
			uint fContextReq,
			uint Reserved1,
			uint TargetDataRep,
			SecBufferDesc* pInput,
			uint Reserved2,
			[MarshalAs(UnmanagedType.LPArray, SizeConst=2)]
			IntPtr[] phNewContext,
			SecBufferDesc* pOutput,
			out uint pfContextAttr,
			out long ptsExpiry);
		/// <summary>
		/// Each handle goes in as a two-slot array with its upper half set to zero; pNewContext gets the
		/// first slot of the new context back.
		/// </summary>
		internal static unsafe uint InitializeSecurityContext(
			IntPtr pCredential,
			IntPtr pContext,
			string pszTargetName,
			uint fContextReq,
			uint Reserved1,
			uint TargetDataRep,
			SecBufferDesc* pInput,
			uint Reserved2,
			ref IntPtr pNewContext,
			SecBufferDesc* pOutput,
			out uint pfContextAttr,
			out long ptsExpiry) {
			// The current context handle is built in two stack slots, and its address is passed
			// only when pContext is non-zero. A zero pContext sends a null pointer, as on the
			// first call of a handshake.
			IntPtr* phContext = stackalloc IntPtr[2];
			phContext[0] = pContext;
			phContext[1] = IntPtr.Zero;
			// The array starts from the caller's value, so the first slot still holds a meaningful
			// handle after the call.
			IntPtr[] phNewContext = new IntPtr[] { pNewContext, IntPtr.Zero };
			uint status = InitializeSecurityContext(
			  new IntPtr[] { pCredential, IntPtr.Zero },
			  pContext != IntPtr.Zero ? (IntPtr)phContext : IntPtr.Zero,
			  pszTargetName,
			  fContextReq,
			  Reserved1,
			  TargetDataRep,
			  pInput,
			  Reserved2,
			  phNewContext,
			  pOutput,
			  out pfContextAttr,
			  out ptsExpiry);
			// An IntPtr[] is blittable, so it is pinned rather than copied, and the native writes
			// land in phNewContext.
			pNewContext = phNewContext[0];
			return status;
		}
		
		/// <summary>
		/// CharSet.Ansi binds to the ANSI export. pBuffer must point to memory shaped for
		/// ulAttribute, such as SecPkgContext_StreamSizes or SecPkgContext_ConnectionInfo.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		internal static extern unsafe uint QueryContextAttributes(
			IntPtr phContext,
			uint ulAttribute,
			void* pBuffer);
		/// <summary>
		/// The same call with the attribute buffer given as an IntPtr instead of a raw pointer.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		internal static extern unsafe uint QueryContextAttributes(
			IntPtr phContext,
			uint ulAttribute,
			IntPtr pBuffer);
		
		/// <summary>
		/// Server side of the handshake. pInput is passed by value as a copy of the descriptor, but
		/// its buffer pointer still reaches the caller's memory. pOutput comes back as an out
		/// struct.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		internal static extern uint AcceptSecurityContext(
			[MarshalAs(UnmanagedType.LPArray, SizeConst=2)]
			IntPtr[] phCredential,
			IntPtr phContext,
			SecBufferDesc pInput,
			uint fContextReq,
			uint TargetDataRep,
			IntPtr phNewContext,
			out SecBufferDesc pOutput,
			out uint pfContextAttr,
			out long ptsExpiry);
		
		/// <summary>
		/// Releases a security context. phContext points to the handle, not to the handle value.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		internal static extern uint DeleteSecurityContext(
			IntPtr phContext);
		
		/// <summary>
		/// EntryPoint maps the managed name FreeCredentialHandle to the native
		/// FreeCredentialsHandle export.
		/// </summary>
		[DllImport("Secur32.dll", EntryPoint="FreeCredentialsHandle", SetLastError=true)]
		internal static extern uint FreeCredentialHandle(
			IntPtr handle);
			
		/// <summary>
		/// The descriptor passes by ref, so buffer types and lengths can be updated in place. The
		/// memory it points to must stay pinned for the whole call.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		internal static extern uint EncryptMessage(
			IntPtr phContext,
			uint fQOP,
			ref SecBufferDesc pMessage,
			uint MessageSeqNo);
			
		/// <summary>
		/// Works like EncryptMessage, in place through the descriptor, and also returns the
		/// quality-of-protection flags in pfQOP.
		/// </summary>
		[DllImport("Secur32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		internal static extern uint DecryptMessage(
			IntPtr phContext,
			ref SecBufferDesc pMessage,
			uint MessageSeqNo,
			out uint pfQOP);			
	}
}
