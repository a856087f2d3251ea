using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
	/// <summary>
	/// Security support provider calls (secur32.dll, ANSI forms, so name attributes come back as
	/// ANSI strings). Each returns the SECURITY_STATUS code, 0 on success and negative on failure.
	/// A null SecHandle is passed as a null handle pointer; the native side fills in a non-null
	/// one in place.
	/// </summary>
	internal unsafe class SecurityBase : IDisposable
	{
		[DllImport("secur32.dll", EntryPoint = "AcquireCredentialsHandleA", CharSet = CharSet.Ansi)]
		internal static extern int AcquireCredentialsHandle(string pszPrincipal, string pszPackage, int fCredentialUse, void* pvLogonId, void* pAuthData, nuint pGetKeyFn, nuint pvGetKeyArgument, SecHandle phCredential, void* ptsExpiry);

		[DllImport("secur32.dll", EntryPoint = "InitializeSecurityContextA", CharSet = CharSet.Ansi)]
		internal static extern int InitializeSecurityContext(SecHandle phCredential, SecHandle phContext, string pszTargetName, uint fContextReq, uint reserved1, uint targetDataRep, SecBufferDesc* pInput, uint reserved2, SecHandle phNewContext, SecBufferDesc* pOutput, ref uint pfContextAttr, ref ulong ptsExpiry);

		[DllImport("secur32.dll")]
		internal static extern int AcceptSecurityContext(SecHandle phCredential, SecHandle phContext, SecBufferDesc* pInput, uint fContextReq, uint targetDataRep, SecHandle phNewContext, SecBufferDesc* pOutput, ref uint pfContextAttr, ref ulong ptsExpiry);

		[DllImport("secur32.dll", EntryPoint = "QueryContextAttributesA")]
		internal static extern int QueryContextAttributes(SecHandle phContext, uint ulAttribute, void* pBuffer);

		[DllImport("secur32.dll", EntryPoint = "QueryCredentialsAttributesA")]
		internal static extern int QueryCredentialsAttributes(SecHandle phCredential, uint ulAttribute, void* pBuffer);

		[DllImport("secur32.dll")]
		internal static extern int QuerySecurityContextToken(SecHandle phContext, out IntPtr token);

		[DllImport("secur32.dll")]
		internal static extern int EncryptMessage(SecHandle phContext, uint fQOP, SecBufferDesc* pMessage, uint messageSeqNo);

		[DllImport("secur32.dll")]
		internal static extern int DecryptMessage(SecHandle phContext, SecBufferDesc* pMessage, uint messageSeqNo, ref uint pfQOP);

		[DllImport("secur32.dll")]
		internal static extern int DeleteSecurityContext(SecHandle phContext);

		[DllImport("secur32.dll")]
		internal static extern int FreeCredentialsHandle(SecHandle phCredential);

		[DllImport("secur32.dll")]
		internal static extern int FreeContextBuffer(void* pvContextBuffer);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Holds no handles itself; subclasses that keep credentials or contexts release them here.
		/// </summary>
		public virtual void Dispose()
		{
		}
	}
}
