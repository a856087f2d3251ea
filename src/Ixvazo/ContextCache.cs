/*
 * Keeps a list of shared credential entries, locked on the cache object itself. Lookups match an
 * entry by key and validity, and a sweep drops entries that are both invalid and unreferenced.
 */
using nsoftware.Sys.Internal.Public;
namespace Ixvazo
{
	internal sealed class ContextCache
	{

		public void Add(CachedContext context)
		{
			lock (this)
			{
				entries.Add(context);
			}
		}

		public CachedContext FindContext(string user, string domainName, string target)
		{
			lock (this)
			{
				string key = CachedContext.BuildKey(user, domainName, target);
				foreach (CachedContext entry in entries)
				{
					if ((key == entry.GetKey()) && entry.IsValid())
					{
						return entry;
					}
				}
			}
			return null;
		}

		public void RemoveExpired()
		{
			lock (this)
			{
				// Walking backwards keeps the remaining indices valid after each RemoveAt.
				for (int index = entries.Count - 1; index >= 0; index--)
				{
					CachedContext entry = (CachedContext)entries[index];
					// An entry that an authenticator still holds stays listed, so its credentials
					// are not freed while in use; a later sweep retries it.
					if ((!entry.IsValid()) && (!entry.HasReferences()))
					{
						entries.RemoveAt(index);
						entry.FreeCredentials();
					}
				}
			}
		}
		private System.Collections.ArrayList entries = new System.Collections.ArrayList();

		public ContextCache() :
				base()
		{
		}
	}
}
