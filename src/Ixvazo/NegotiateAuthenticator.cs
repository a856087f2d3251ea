/*
 * Runs one side of an SSPI authentication exchange over the package set by SetPackage, which is
 * Kerberos unless changed. When the static cache is on, it shares credential handles across
 * instances. SetCredentials stores the identity. AcquireCredentials either borrows a live cached
 * entry's handle or acquires new handles, and ProcessToken feeds each peer token through
 * AdvanceContext until it returns true. UpdateCachedContext publishes or deactivates this
 * instance's credentials in the shared cache, and Dispose either drops its reference or frees its
 * own handles. Once a context exists, it serves user-name and token queries and message sealing.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Runtime.InteropServices;
namespace Ixvazo
{
	internal sealed partial class NegotiateAuthenticator : SecurityContextHelper
	{

		private const uint DefaultDcFlags = 0u;

		private const uint ReturnDnsNameFlag = 1073741824u;

		private const string KerberosPackage = "Kerberos";

		private const string NtlmPackage = "NTLM";

		private SecHandle credentialsHandle;

		private SecHandle contextHandle;

		private string targetName;

		private string userName;

		private string password;

		private string domain;

		private CachedContext cachedContext;

		[DllImport("Netapi32.dll", EntryPoint = "DsGetDcName", CharSet = CharSet.Unicode)]
		private static extern uint DsGetDcName(string computerName, string domainName, IntPtr domainGuid, string siteName, uint flags, out IntPtr domainControllerInfo);
		[DllImport("Netapi32.dll", EntryPoint = "NetApiBufferFree", CharSet = CharSet.Unicode)]
		private static extern int NetApiBufferFree(IntPtr buffer);
		private static bool cacheEnabled = false;

		private static ContextCache contextCache = new ContextCache();

		/// <summary>
		/// Seconds. The CachedContext constructor reads this once per entry, so a change only
		/// affects entries created afterwards.
		/// </summary>
		private static int cacheLifetime = 3600;

		private string package = "Kerberos";

		public bool IsKerberos()
		{
			// The comparison is exact, so any other spelling takes the non-Kerberos path in
			// GetCurrentUserName.
			return package == "Kerberos";
		}

		public void SetPackage(string value)
		{
			package = value;
		}

		public static void SetCacheEnabled(bool enabled)
		{
			cacheEnabled = enabled;
		}

		public static bool IsCacheEnabled()
		{
			return cacheEnabled;
		}

		/// <summary>
		/// Entries leave the shared cache only through this sweep, and only once they are inactive
		/// or expired and hold no references.
		/// </summary>
		public static void PurgeCache()
		{
			contextCache.RemoveExpired();
		}

		public static int GetCacheLifetime()
		{
			return cacheLifetime;
		}

		public static void SetCacheLifetime(int seconds)
		{
			cacheLifetime = seconds;
		}

		/// <summary>
		/// domainName is an output slot, not a query input. Its first element, if there is one,
		/// receives the Issuer field with backslashes trimmed from both ends, and FriendlyName is
		/// returned.
		/// </summary>
		public static string LocateDomainController(string[] domainName)
		{
			IntPtr info = IntPtr.Zero;
			try
			{
				uint result = DsGetDcName(null, null, IntPtr.Zero,
					null,
					1073741824u, out info);
				if (result != 0u)
				{
					throw new global::System.SystemException(global::System.String.Format("Could not query for the Domain Controller information ({0:X8}): {1}", result, QosInterop.FormatErrorMessage((int)
						result)));
				}
				StoreEntry entry = (StoreEntry)Marshal.PtrToStructure(info, typeof(StoreEntry));
				if (domainName != null && domainName.Length > 0)
				{
					domainName[0] = entry.Issuer.Trim(new char[] { '\\' });
				}
				return entry.FriendlyName;
			}
			finally
			{
				// The buffer NetApi filled is freed on every path once set, including when
				// marshaling it throws.
				if (info != IntPtr.Zero)
				{
					NetApiBufferFree(info);
				}
			}
		}

		public NegotiateAuthenticator() :
				base()
		{
		}

		/// <summary>
		/// With a cached entry the credential handle belongs to the cache, so only this instance's
		/// context is deleted and its reference dropped. RemoveExpired frees the credentials later.
		/// Without an entry, both handles are freed here.
		/// </summary>
		public override void Dispose()
		{
			if (cachedContext != null)
			{
				if (contextHandle != null)
				{
					SecurityBase.DeleteSecurityContext(contextHandle);
					contextHandle = null;
				}
				cachedContext.Release();
				cachedContext = null;
				credentialsHandle = null;
			}
			else
			{
				ReleaseHandles(ref credentialsHandle, ref contextHandle);
			}
		}

		/// <summary>
		/// The first call with true wraps this instance's credentials in a new entry that holds one
		/// reference, this instance's own. It marks the entry active and adds it to the cache.
		/// Calling with false deactivates an existing entry so FindContext skips it and a later
		/// purge can free it. With caching off nothing happens.
		/// </summary>
		public void UpdateCachedContext(bool active)
		{
			if (cacheEnabled)
			{
				if ((cachedContext == null) & active)
				{
					cachedContext = new CachedContext(userName, domain, targetName, credentialsHandle);
					cachedContext.AddRef();
					cachedContext.SetActive(true);
					contextCache.Add(cachedContext);
				}
				else if ((cachedContext != null) && (!active))
				{
					cachedContext.SetActive(false);
				}
			}
		}

		public void SetCredentials(string user, string domainName, string pass)
		{
			userName = user;
			password = pass;
			domain = domainName;
		}

		/// <summary>
		/// On a cache hit the shared credentials are borrowed with a reference and the context
		/// restarts empty. Otherwise new handles are acquired only when either one is missing, and
		/// flag becomes isServer.
		/// </summary>
		public void AcquireCredentials(string target, bool flag)
		{
			targetName = target;
			if ((credentialsHandle == null) && cacheEnabled)
			{
				cachedContext = contextCache.FindContext(userName, domain, targetName);
				if (cachedContext != null)
				{
					cachedContext.AddRef();
					credentialsHandle = cachedContext.GetCredentials();
					// A zeroed handle makes AdvanceContext treat the next step as the first.
					contextHandle = new SecHandle();
					return;
				}
			}
			if ((credentialsHandle == null) || (contextHandle == null))
			{
				AcquirePackageCredentials(target, package, userName, domain, password, flag, ref credentialsHandle, ref contextHandle);
			}
		}

		/// <summary>
		/// Returns an empty string before any context exists. Kerberos queries attribute 13 into a
		/// HandlePair, and other packages query attribute 1.
		/// </summary>
		public string GetCurrentUserName()
		{
			if (contextHandle == null)
			{
				return "";
			}
			else if (IsKerberos())
			{
				return GetNativeUserName();
			}
			else
			{
				return GetAnsiUserName();
			}
		}

		/// <summary>
		/// The caller owns the returned handle and passes it to CloseToken. IntPtr.Zero means no
		/// context exists yet.
		/// </summary>
		public IntPtr GetSecurityToken()
		{
			if (contextHandle == null)
			{
				return IntPtr.Zero;
			}
			IntPtr token = IntPtr.Zero;
			int status = SecurityBase.QuerySecurityContextToken(contextHandle, out token);
			if (status != 0)
			{
				throw new global::System.SystemException(global::System.String.Format("Error consuming security token ({0:X8}): {1}", status, QosInterop.GetLastErrorMessage()));
			}
			return token;
		}

		public void CloseToken(IntPtr token)
		{
			if (token == IntPtr.Zero)
			{
				return;
			}
			SecurityBase.CloseHandle(token);
		}

		/// <summary>
		/// Acquires credentials first if either handle is missing, then runs one step. option
		/// requests integrity and confidentiality, and flag selects the server side. Repeat with
		/// each peer token until it returns true, sending every non-null output.
		/// </summary>
		public bool ProcessToken(string target, bool option, bool flag, byte[] input, out byte[] output)
		{
			output = null;
			if ((credentialsHandle == null) || (contextHandle == null))
			{
				AcquireCredentials(target, flag);
			}
			return AdvanceContext(package, target, option, input, flag, ref credentialsHandle, ref contextHandle, out output);
		}

		public byte[] EncryptData(byte[] data)
		{
			return EncryptMessageData(contextHandle, false, data, 0);
		}

		/// <summary>
		/// The plaintext is copied up to the shorter length: extra plaintext is dropped and extra
		/// room in output is left untouched.
		/// </summary>
		public void DecryptData(byte[] data, byte[] output)
		{
			bool noEncrypt = false;
			byte[] plain = DecryptMessageData(contextHandle, data, 0, ref noEncrypt);
			global::System.Array.Copy(plain, output, global::System.Math.Min(plain.Length, output.Length));
		}

		/// <summary>
		/// Tries the named domain first and, if that fails, falls back to the computer's own domain
		/// before throwing.
		/// </summary>
		public string LocateDomainControllerFor(string domainName)
		{
			IntPtr info = IntPtr.Zero;
			try
			{
				uint result = DsGetDcName(null, domainName, IntPtr.Zero,
					null,
					1073741824u, out info);
				if (result != 0u)
				{
					result = DsGetDcName(null, null, IntPtr.Zero,
						null,
						1073741824u, out info);
				}
				if (result != 0u)
				{
					throw new global::System.SystemException(global::System.String.Format("Could not query for the Domain Controller information ({0:X8}): {1}", result, QosInterop.FormatErrorMessage((int)
						result)));
				}
				return ((StoreEntry)Marshal.PtrToStructure(info, typeof(StoreEntry))).FriendlyName;
			}
			finally
			{
				if (info != IntPtr.Zero)
				{
					NetApiBufferFree(info);
				}
			}
		}

		private unsafe int QueryNativeNames(SecHandle context, uint attribute, ref HandlePair names)
		{
			fixed (void* namesPtr = &names)
			{
				return SecurityBase.QueryContextAttributes(context, attribute, namesPtr);
			}
		}

		private unsafe int QueryAnsiNames(SecHandle context, uint attribute, ref AnsiNameAttributes names)
		{
			fixed (void* namesPtr = &names)
			{
				return SecurityBase.QueryContextAttributes(context, attribute, namesPtr);
			}
		}

		/// <summary>
		/// Both returned buffers are freed through the package allocator in finally, even after the
		/// name is read. A null first name yields an empty string.
		/// </summary>
		private unsafe string GetNativeUserName()
		{
			HandlePair names = default(HandlePair);
			int status = QueryNativeNames(contextHandle, 13u, ref names);
			if (status != 0)
			{
				throw new global::System.SystemException(global::System.String.Format("Could not query for authenticated user name ({0:X8}): {1}", status, QosInterop.FormatErrorMessage(status)));
			}
			try
			{
				if (names.First != IntPtr.Zero)
				{
					return Marshal.PtrToStringAnsi(names.First);
				}
			}
			finally
			{
				if (names.First != IntPtr.Zero)
				{
					SecurityBase.FreeContextBuffer(names.First.ToPointer());
				}
				if (names.Second != IntPtr.Zero)
				{
					SecurityBase.FreeContextBuffer(names.Second.ToPointer());
				}
			}
			return "";
		}

		/// <summary>
		/// Same pattern with a single name buffer, which is freed after the string is copied out.
		/// </summary>
		private unsafe string GetAnsiUserName()
		{
			AnsiNameAttributes names = default(AnsiNameAttributes);
			int status = QueryAnsiNames(contextHandle, 1u, ref names);
			if (status != 0)
			{
				throw new global::System.SystemException(global::System.String.Format("Could not query for authenticated user name ({0:X8}): {1}", status, QosInterop.FormatErrorMessage(status)));
			}
			try
			{
				if (names.w != IntPtr.Zero)
				{
					return Marshal.PtrToStringAnsi(names.w);
				}
			}
			finally
			{
				if (names.w != IntPtr.Zero)
				{
					SecurityBase.FreeContextBuffer(names.w.ToPointer());
				}
			}
			return "";
		}
	}
}
