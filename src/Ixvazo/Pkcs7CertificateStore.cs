/*
 * Loads PKCS #7 certificate bundles from a file path, from text armor or from raw DER, wraps each
 * certificate in a bag, and orders the bags into an issuer chain. FindBySubjectKey then picks one
 * certificate by name or raw bytes and fills a SessionSettings from it. OpenStore turns every
 * input form into DER and hands it to LoadCertificates, which calls OrderChain; TakeLinked is the
 * subject-to-issuer matching step that both ordering walks share. Static helpers build a
 * signed-data ContentInfo and append encoded certificates to it. The supporting types are a
 * session that forwards key material to a CipherSuite, a time-limited cache keyed by a content
 * digest, and a list-backed stack.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Ixvazo
{
	/// <summary>
	/// Holds a CipherSuite with an enabled flag, option flags and a counter; Configure or SetSigner
	/// must run before Update, Verify, GetResult, Finish or GetSignature, because those calls
	/// dereference Signer.
	/// </summary>
	internal sealed class SigningSession
	{
		/// <summary>
		/// Passed by value when the suite is created or cloned, so changing it afterwards does not
		/// affect the current Signer.
		/// </summary>
		private bool enabled = true;
		public CipherSuite Signer;
		private int flags;
		private bool started;
		private long counter;
		public void SetEnabled(bool value)
		{
			enabled = value;
		}
		public bool IsEnabled()
		{
			return enabled;
		}
		public void Configure(int suiteId)
		{
			Signer = CipherSuite.CreateSuite(suiteId, enabled);
		}
		public void SetSigner(CipherSuite suite)
		{
			Signer = suite.CloneInitialized(enabled);
		}
		public int GetFlags()
		{
			return flags;
		}
		public void SetFlags(int value)
		{
			flags = value;
		}
		/// <summary>
		/// Marks the session started and rewinds the counter, so the next NextCounter call returns
		/// 0.
		/// </summary>
		public void Reset()
		{
			started = true;
			counter = 0L;
		}
		public bool IsStarted()
		{
			return started;
		}
		/// <summary>
		/// Post-increment: after Reset, successive calls return 0, 1, 2 and so on.
		/// </summary>
		public long NextCounter()
		{
			long value = counter;
			this.counter = value + 1L;
			return value;
		}
		public void Update(byte[] data)
		{
			Signer.SetMacKey(data);
		}
		public void Verify(byte[] key, byte[] iv)
		{
			Signer.SetKeyAndIv(key, iv);
		}
		public byte[] GetResult()
		{
			return Signer.GetKeyBytes();
		}
		public void Finish(byte[] data)
		{
			Signer.SetFixedIv(data);
		}
		public byte[] GetSignature()
		{
			return Signer.GetFixedIv();
		}
	}
	/// <summary>
	/// Holds cached content and its key, stamped with the creation time in Unix milliseconds; the
	/// cache stores it under a digest of the content, not under the lookup key.
	/// </summary>
	internal sealed class CacheEntry
	{
		private byte[] content;
		private byte[] key;
		private long createdAt;
		private string lookupKey;
		/// <summary>
		/// Lifetime in milliseconds: 36,000,000 ms is 10 hours after creation.
		/// </summary>
		public const long Lifetime = 36000000L;
		public CacheEntry(byte[] content, byte[] key)
		{
			this.content = content;
			this.key = key;
			createdAt = SystemUtils.GetUnixTimeMillis();
		}
		public byte[] GetContent()
		{
			return content;
		}
		public byte[] GetKey()
		{
			return this.key;
		}
		public void SetLookupKey(string value)
		{
			lookupKey = value;
		}
		public bool MatchesKey(string value)
		{
			return value != null && value.Equals(lookupKey);
		}
		public string GetHashKey()
		{
			return CacheEntry.ComputeHash(content);
		}
		/// <summary>
		/// Null or empty content is invalid whatever its age; an entry created at t ms stops being
		/// valid at t + 36,000,000.
		/// </summary>
		public bool IsValid()
		{
			return content != null && content.Length != 0 && SystemUtils.GetUnixTimeMillis() < createdAt + Lifetime;
		}
		/// <summary>
		/// A null other counts as newer, which lets Prune take the first entry it sees as the
		/// initial oldest.
		/// </summary>
		public bool IsOlderThan(CacheEntry other)
		{
			return other == null || createdAt < other.createdAt;
		}
		/// <summary>
		/// Turns the digest of data into the cache key string, so equal content always maps to the
		/// same key and a later Add replaces the earlier entry.
		/// </summary>
		public static string ComputeHash(byte[] data)
		{
			return StringHelper.BytesToString(AuthEncodingStream.Digest(data, true));
		}
		/// <summary>
		/// Compares byte by byte and returns false at the first length or byte mismatch.
		/// </summary>
		public bool ContentEquals(byte[] other)
		{
			if (other.Length != content.Length)
			{
				return false;
			}
			for (int i = 0; i < other.Length; i++)
			{
				if (other[i] != content[i])
				{
					return false;
				}
			}
			return true;
		}
	}
	/// <summary>
	/// Cache of CacheEntry objects keyed by content digest; Add and Get both hold syncRoot, and
	/// Prune runs only inside the lock taken by Add.
	/// </summary>
	internal sealed class CertificateCache
	{
		public const int DefaultCapacity = 200;
		private Hashtable entries = new Hashtable();
		private object syncRoot = new object();
		/// <summary>
		/// Capacity is read only when Add checks the count, so lowering it does not shrink the
		/// cache until the next Add.
		/// </summary>
		private int capacity = 200;
		public int GetCapacity()
		{
			return this.capacity;
		}
		public void SetCapacity(int value)
		{
			this.capacity = value;
		}
		/// <summary>
		/// Pruning runs only when the count exceeds capacity after insertion; with a capacity of
		/// 200, the 201st distinct entry triggers it.
		/// </summary>
		public void Add(CacheEntry entry)
		{
			lock (syncRoot)
			{
				DictionaryHelper.Put(entries, entry.GetHashKey(), entry);
				if (DictionaryHelper.Count(entries) > this.capacity)
				{
					Prune();
				}
			}
		}
		/// <summary>
		/// An expired entry is cleared on lookup and reported as missing, so callers receive only
		/// entries that were valid at lookup time.
		/// </summary>
		public CacheEntry Get(byte[] content)
		{
			CacheEntry result;
			lock (syncRoot)
			{
				string hashKey = CacheEntry.ComputeHash(content);
				CacheEntry entry = (CacheEntry)DictionaryHelper.Get(entries, hashKey);
				if (entry != null && !entry.IsValid())
				{
					DictionaryHelper.Put(entries, hashKey, null);
					entry = null;
				}
				result = entry;
			}
			return result;
		}
		/// <summary>
		/// One pass collects every expired key and finds the single oldest entry; the removals
		/// happen after the enumeration ends, so the table is not changed while its keys are being
		/// walked.
		/// </summary>
		private void Prune()
		{
			CacheEntry oldest = null;
			IEnumerator enumerator = DictionaryHelper.GetKeyEnumerator(entries);
			ObjectList expired = new ObjectList();
			while (enumerator.MoveNext())
			{
				string hashKey = (string)enumerator.Current;
				CacheEntry entry = (CacheEntry)DictionaryHelper.Get(entries, hashKey);
				if (entry != null)
				{
					if (!entry.IsValid())
					{
						expired.Add(hashKey);
					}
					if (entry.IsOlderThan(oldest))
					{
						oldest = entry;
					}
				}
			}
			if (oldest != null)
			{
				DictionaryHelper.Put(entries, oldest.GetHashKey(), null);
			}
			for (int i = 0; i < expired.Size(); i++)
			{
				DictionaryHelper.Put(entries, (string)expired.GetItem(i), null);
			}
		}
	}
	/// <summary>
	/// LIFO stack over an ObjectList whose last item is the top.
	/// </summary>
	internal sealed class ObjectStack
	{
		public const int StackEmptyError = 3501;
		private ObjectList items = new ObjectList();
		public void Push(object item)
		{
			items.Add(item);
		}
		/// <summary>
		/// Popping an empty stack throws PgpException with code 3501 instead of an index error.
		/// </summary>
		public object Pop()
		{
			if (IsEmpty())
			{
				throw new PgpException(ObjectStack.StackEmptyError, "Stack is empty.");
			}
			object result = items.GetItem(Count() - 1);
			items.RemoveIndex(Count() - 1);
			return result;
		}
		public object Peek()
		{
			if (IsEmpty())
			{
				throw new PgpException(ObjectStack.StackEmptyError, "Stack is empty.");
			}
			return items.GetItem(Count() - 1);
		}
		public int Count()
		{
			return items.Size();
		}
		public bool IsEmpty()
		{
			return Count() == 0;
		}
		public void Clear()
		{
			items.Clear();
		}
		/// <summary>
		/// Depth counts from the top: PeekAt(0) equals Peek and PeekAt(1) is the item below it;
		/// depth is not range-checked here.
		/// </summary>
		public object PeekAt(int depth)
		{
			return items.GetItem(Count() - depth - 1);
		}
	}
	/// <summary>
	/// Certificate store filled from a PKCS #7 signed-data blob; the certificates sit in the
	/// certificates list inherited from PrivateKeyStore and are ordered root first after loading.
	/// </summary>
	internal sealed class Pkcs7CertificateStore : PrivateKeyStore, IMessageSession, IDisposable
	{
		protected internal Pkcs7CertificateStore()
		{
		}
		/// <summary>
		/// sourceType 11 means data holds a UTF-8 file path whose contents replace data; a missing
		/// file raises 303 and a read failure raises 305.
		/// </summary>
		public override void OpenStore(int sourceType, byte[] data, string password)
		{
			if (sourceType == 11)
			{
				string text = StringHelper.DecodeUtf8(data);
				FilePath filePath = new FilePath(text);
				if (!filePath.Exists())
				{
					throw new PgpException(303, "Could not open file (" + filePath.GetPath() + ").");
				}
				try
				{
					data = CertificateEncoding.ReadFileBytes2(text);
				}
				catch (Exception)
				{
					throw new PgpException(305, "Could not read file (" + filePath.GetPath() + ").");
				}
			}
			// This armor form is recognized only when the marker starts at byte 0; any other input
			// falls through to the text check or is parsed as binary.
			byte[] beginMarker = StringHelper.GetBytes("-----BEGIN PKCS7-----");
			byte[] endMarker = StringHelper.GetBytes("-----END PKCS7-----");
			if (ByteBuffer2.RegionMatches(beginMarker, 0, data, 0, beginMarker.Length))
			{
				int start = beginMarker.Length;
				// Skips the CR/LF right after the marker; for "-----BEGIN
				// PKCS7-----\r\nAB==\r\n-----END PKCS7-----", start becomes 23.
				while (start < data.Length && (data[start] == 13 || data[start] == 10))
				{
					start++;
				}
				int end = ByteBuffer2.IndexOf(data, endMarker);
				if (end < 0)
				{
					throw new PgpException(0, "Cannot find '-----END PKCS7-----' in the P7B file.");
				}
				// Steps back from the end marker past trailing CR/LF; in the example the marker
				// sits at 29, so end moves to 26 and bytes 23..26 ("AB==") are decoded.
				end--;
				while (end >= 0 && (data[end] == 13 || data[end] == 10))
				{
					end--;
				}
				data = StringHelper.DecodeBase64Bytes(StringHelper.SubArray(data, start, end - start + 1));
			}
			else if (StringHelper.IsText(data))
			{
				string text = StringHelper.DecodeUtf8(data);
				// The second armor form is searched for anywhere in the UTF-8 text, and all
				// whitespace is stripped from its body before decoding.
				int start = text.IndexOf("-----BEGIN PKCS #7 SIGNED DATA-----", StringComparison.Ordinal);
				if (start >= 0)
				{
					int end = text.IndexOf("-----END PKCS #7 SIGNED DATA-----", start, StringComparison.Ordinal);
					if (end > start)
					{
						start += "-----BEGIN PKCS #7 SIGNED DATA-----".Length;
						text = StringHelper.Substring(text, start, end);
						text = text.Replace("\r", "").Replace("\n", "").Replace("\t", "")
							.Replace(" ", "");
						// A failed decode is ignored, so LoadCertificates receives the original
						// bytes unchanged.
						try
						{
							data = StringHelper.DecodeBase64(text);
						}
						catch (Exception)
						{
						}
					}
				}
			}
			LoadCertificates(data);
		}
		/// <summary>
		/// Requires the outer ContentInfo to carry SignedDataContent, raising 271 otherwise; each
		/// certificate is appended after any already in the list, with LocalKeyId set to its
		/// display name, and then the whole list is chain-ordered.
		/// </summary>
		private void LoadCertificates(byte[] data)
		{
			ContentInfo contentInfo = new ContentInfo();
			contentInfo.DecodeComplete(data);
			if (!(contentInfo.Body.Inner is SignedDataContent))
			{
				throw new PgpException(271, "Blob is not a correct PKCS7 structure.");
			}
			SignedDataContent signedData = (SignedDataContent)contentInfo.Body.Inner;
			for (int i = 0; i < signedData.Certificates.Size(); i++)
			{
				CertificateBag bag = new CertificateBag();
				bag.Certificate = (CertificateChoice)signedData.Certificates.GetItem(i);
				bag.LocalKeyId = PrivateKeyStore.GetDisplayName(bag.Certificate);
				this.certificates.Add(bag);
			}
			OrderChain(this.certificates);
		}
		/// <summary>
		/// This reorders the list in place, root first. The first loop walks upward from item 0,
		/// prepending each issuer it finds. The second loop starts from the tail and
		/// appends certificates issued by the current one. For example, [leaf, root, mid] becomes
		/// [root, mid, leaf]. Entries reached by neither walk are dropped when the list is rebuilt.
		/// Lists of zero or one item are left untouched.
		/// </summary>
		private void OrderChain(ObjectList list)
		{
			if (list.Size() <= 1)
			{
				return;
			}
			ObjectList chain = new ObjectList();
			CertificateBag current = (CertificateBag)list.GetItem(0);
			list.RemoveIndex(0);
			chain.Add(current);
			while (true)
			{
				CertificateBag next = TakeLinked(current, list, true);
				if (next == null)
				{
					break;
				}
				current = next;
				chain.InsertAt(current, 0);
			}
			// The tail of chain is the original item 0, because the first walk only prepended, so
			// the downward walk restarts from that certificate.
			current = (CertificateBag)chain.GetItem(chain.Size() - 1);
			while (true)
			{
				CertificateBag next = TakeLinked(current, list, false);
				if (next == null)
				{
					break;
				}
				current = next;
				chain.Add(current);
			}
			list.Clear();
			for (int i = 0; i < chain.Size(); i++)
			{
				list.Add(chain.GetItem(i));
			}
		}
		/// <summary>
		/// Removes and returns the first entry that issued bag (findIssuer true) or was issued by
		/// bag (false), comparing names with case-sensitive Equals. Because each match is removed,
		/// no certificate is linked twice, so the walks in OrderChain end even on a self-signed
		/// root or a name cycle.
		/// </summary>
		private CertificateBag TakeLinked(CertificateBag bag, ObjectList list, bool findIssuer)
		{
			string subjectName = PrivateKeyStore.GetDisplayName(bag.Certificate);
			string issuerName = GetIssuerName(bag.Certificate);
			if (findIssuer)
			{
				for (int i = 0; i < list.Size(); i++)
				{
					CertificateBag candidate = (CertificateBag)list.GetItem(i);
					string candidateSubject = PrivateKeyStore.GetDisplayName(candidate.Certificate);
					if (issuerName.Equals(candidateSubject))
					{
						list.RemoveIndex(i);
						return candidate;
					}
				}
			}
			else
			{
				for (int j = 0; j < list.Size(); j++)
				{
					CertificateBag candidate = (CertificateBag)list.GetItem(j);
					string candidateIssuer = GetIssuerName(candidate.Certificate);
					if (subjectName.Equals(candidateIssuer))
					{
						list.RemoveIndex(j);
						return candidate;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Scans every certificate and keeps the last qualifying one. "*" matches all of them, so
		/// the final entry wins; exact or normalized case-insensitive name matches and raw-byte
		/// matches replace any earlier match; a substring match counts only while nothing has
		/// matched yet.
		/// </summary>
		public override SessionSettings FindBySubjectKey(string subject, byte[] keyBytes)
		{
			CertificateBag match = null;
			SessionSettings settings;
			for (int i = 0; i < this.certificates.Size(); i++)
			{
				CertificateBag bag = (CertificateBag)this.certificates.GetItem(i);
				string name = PrivateKeyStore.GetDisplayName(bag.Certificate);
				if (subject.Equals("*"))
				{
					match = bag;
				}
				else if (StringHelper.EqualsIgnoreCase(name, subject) || StringHelper.EqualsIgnoreCase(CertificateEncoding.NormalizeDistinguishedName(name), CertificateEncoding.NormalizeDistinguishedName(subject)))
				{
					match = bag;
				}
				else if (match == null && (name.ToLower(CultureInfo.InvariantCulture).IndexOf(subject.ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal) > -1 || CertificateEncoding.NormalizeDistinguishedName(name).ToLower(CultureInfo.InvariantCulture).IndexOf(CertificateEncoding.NormalizeDistinguishedName(subject.ToLower(CultureInfo.InvariantCulture)), StringComparison.Ordinal) > -1))
				{
					match = bag;
				}
				if (StringHelper.BytesEqual(keyBytes, this.GetRawBytes(bag.Certificate)))
				{
					match = bag;
				}
			}
			settings = new SessionSettings();
			// Copies the matched certificate's fields and its MD5, SHA-1 and SHA-256 digests into
			// settings; currentSubject and resultBytes change only on success, because the
			// no-match path throws 272 first.
			if (match != null)
			{
				this.currentSubject = PrivateKeyStore.GetDisplayName(match.Certificate);
				byte[] rawBytes = this.GetRawBytes(match.Certificate);
				settings.SetPayload(rawBytes);
				settings.SetUserName(this.GetNotBefore(match.Certificate));
				settings.SetPassword(this.GetNotAfter(match.Certificate));
				settings.SetCertificateStore(this.GetExtensions(match.Certificate));
				settings.SetHost(this.GetIssuerName(match.Certificate));
				settings.SetAuthData(this.GetSubjectName(match.Certificate));
				settings.SetPort(match.LocalKeyId);
				settings.SetRealm(this.GetSignatureName(match.Certificate));
				settings.SetRetryCount(this.GetVersionNumber(match.Certificate));
				settings.SetServerName(this.GetFingerprint(match.Certificate));
				settings.SetLanguage(this.GetSubjectKeyId(match.Certificate));
				settings.SetResource(this.currentSubject);
				settings.SetAuthMechanism(PrivateKeyStore.GetDisplayNameHex(match.Certificate));
				settings.SetNonce(CertificateEncoding.ComputeHashHex("MD5", rawBytes));
				settings.SetToken(CertificateEncoding.ComputeHashHex("SHA1", rawBytes));
				settings.SetCookie(CertificateEncoding.ComputeHashHex("SHA256", rawBytes));
				settings.SetSessionId(this.GetCertificateVersion(match.Certificate));
				settings.SetVersion(match.FriendlyName);
			}
			else
			{
				throw new PgpException(272, "Cannot find specified certificate.");
			}
			this.resultBytes = settings.GetPayload();
			return settings;
		}
		/// <summary>
		/// Builds an empty PKCS #7 container whose outer type is 1.2.840.113549.1.7.2
		/// (signed-data), wrapping inner content type 1.2.840.113549.1.7.1 (data), ready for
		/// AddCertificate.
		/// </summary>
		public static ContentInfo CreateSignedData()
		{
			ContentInfo contentInfo = new ContentInfo();
			contentInfo.Body = new TaggedContent();
			SignedDataContent signedData = new SignedDataContent();
			contentInfo.Body.Inner = signedData;
			signedData.CertificateList.ContentType.Value = "1.2.840.113549.1.7.1";
			signedData.CertificateList.ContentType.SetIncludeHeader(false);
			signedData.CertificateList.Body.SetIncludeHeader(false);
			contentInfo.ContentType.Value = "1.2.840.113549.1.7.2";
			return contentInfo;
		}
		/// <summary>
		/// Creates the same signed-data skeleton as CreateSignedData when the body or inner content
		/// is missing, then decodes certificateBytes and appends the certificate; an Inner of any
		/// other type fails the cast.
		/// </summary>
		public static void AddCertificate(ContentInfo contentInfo, byte[] certificateBytes)
		{
			if (contentInfo.Body == null)
			{
				contentInfo.Body = new TaggedContent();
			}
			SignedDataContent signedData = (SignedDataContent)contentInfo.Body.Inner;
			if (signedData == null)
			{
				signedData = new SignedDataContent();
				contentInfo.Body.Inner = signedData;
				signedData.CertificateList.ContentType.Value = "1.2.840.113549.1.7.1";
				signedData.CertificateList.ContentType.SetIncludeHeader(false);
				signedData.CertificateList.Body.SetIncludeHeader(false);
				contentInfo.ContentType.Value = "1.2.840.113549.1.7.2";
			}
			CertificateChoice choice = new CertificateChoice();
			SignedCertificateBody certificate = new SignedCertificateBody();
			certificate.DecodeComplete(certificateBytes);
			choice.Certificate = certificate;
			signedData.Certificates.AddItem(choice);
		}
		/// <summary>
		/// Returns the raw bytes of the first certificate whose issuer is the subject of another
		/// entry and whose subject issues none of the others; for [root, mid, leaf] that is leaf.
		/// It returns null for an empty or single-entry list, when no entry qualifies, or when any
		/// step throws.
		/// </summary>
		public byte[] GetRootCertificate()
		{
			if (this.certificates.Size() == 0)
			{
				return null;
			}
			try
			{
				string[] issuers = new string[this.certificates.Size()];
				string[] subjects = new string[this.certificates.Size()];
				for (int i = 0; i < this.certificates.Size(); i++)
				{
					issuers[i] = this.GetIssuerName(((CertificateBag)this.certificates.GetItem(i)).Certificate);
					subjects[i] = PrivateKeyStore.GetDisplayName(((CertificateBag)this.certificates.GetItem(i)).Certificate);
				}
				for (int j = 0; j < this.certificates.Size(); j++)
				{
					bool hasIssuer = false;
					bool isIssuer = false;
					int k = 0;
					// Stops scanning once both flags are set; skipping k == j keeps a self-signed
					// certificate from counting as its own issuer.
					while (k < this.certificates.Size() && (!hasIssuer || !isIssuer))
					{
						if (k != j)
						{
							if (!hasIssuer && issuers[j].Equals(subjects[k]))
							{
								hasIssuer = true;
							}
							if (!isIssuer && subjects[j].Equals(issuers[k]))
							{
								isIssuer = true;
							}
						}
						k++;
					}
					if (hasIssuer && !isIssuer)
					{
						return this.GetRawBytes(((CertificateBag)this.certificates.GetItem(j)).Certificate);
					}
				}
				return null;
			}
			catch (Exception)
			{
			}
			return null;
		}
	}
}
