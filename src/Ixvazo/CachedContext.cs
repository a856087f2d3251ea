using nsoftware.Sys.Internal.Public;
using System;
namespace Ixvazo
{
	/// <summary>
	/// Holds a credentials handle shared between authenticators, along with a reference count and
	/// an expiry time.
	/// </summary>
	internal sealed class CachedContext
	{

		private string key;

		private SecHandle credentialsHandle;

		private int referenceCount;

		private bool active;

		private global::System.DateTime expiry;

		private object syncRoot = new object();

		public CachedContext(string user, string domainName, string target, SecHandle credentials)
		{
			key = BuildKey(user, domainName, target);
			credentialsHandle = credentials;
			active = false;
			// Expiry uses local time; with a lifetime of 3600 an entry created at 10:00 stops
			// being valid at 11:00.
			expiry = global::System.DateTime.Now.AddSeconds(NegotiateAuthenticator.GetCacheLifetime());
		}

		public string GetKey()
		{
			return key;
		}

		public SecHandle GetCredentials()
		{
			return credentialsHandle;
		}

		public int AddRef()
		{
			lock (syncRoot)
			{
				CachedContext self = this;
				int count;
				self.referenceCount = (count = self.referenceCount + 1);
				return count;
			}
		}

		public void Release()
		{
			lock (syncRoot)
			{
				// Nothing stops the count from going below zero, and reaching zero does not free
				// anything; RemoveExpired does that.
				referenceCount--;
			}
		}

		public bool HasReferences()
		{
			lock (syncRoot)
			{
				return referenceCount > 0;
			}
		}

		public bool IsValid()
		{
			lock (syncRoot)
			{
				// An entry is valid only while it is both marked active and not yet expired.
				return active && (expiry > global::System.DateTime.Now);
			}
		}

		public void SetActive(bool value)
		{
			lock (syncRoot)
			{
				active = value;
			}
		}

		/// <summary>
		/// A hyphen separates the parts, and the user and domain names are each prefixed with their
		/// length, so for example user "a-b" in domain "c" gives a different key from user "a" in domain "b-c".
		/// </summary>
		public static string BuildKey(string user, string domainName, string target)
		{
			return global::System.String.Format("{0}:{1}-{2}:{3}-{4}", (user ?? "").Length, user, (domainName ?? "").Length, domainName, target);
		}

		public void FreeCredentials()
		{
			lock (syncRoot)
			{
				if (credentialsHandle != null)
				{
					SecurityBase.FreeCredentialsHandle(credentialsHandle);
					credentialsHandle = null;
					active = false;
				}
			}
		}
	}
}
