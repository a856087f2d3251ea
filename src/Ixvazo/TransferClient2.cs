/*
 * Presents one BlobClient through a flat set of getters, setters and operations. The constructor
 * creates the client, passing this object in, and applies the starting settings; almost every
 * later method then forwards a single call to that client or to a collection, settings object or
 * certificate holder it returns. Those returned objects are fetched again on each call and changed
 * in place, so the client sees edits at once. Setters and operations turn PgpException into
 * CryptoException, while plain getters and list edits let exceptions through unchanged. Paired
 * switch tables convert integer codes for ciphers, proxy kinds, auth schemes and store types to
 * and from upper-case names, and the callback methods at the end relay their arguments to the
 * handler field when it is set.
 */
namespace Ixvazo {
using System;
using System.IO;
using System.Runtime.CompilerServices;

	
	/// <summary>
	/// Disposing an instance disposes its BlobClient, while Close, Sync and Reset only forward
	/// calls and leave the client in place, so Dispose is the one member that ends the client's
	/// use.
	/// </summary>
	internal class TransferClient2 : IChannelReader, IDataWriter, IBaseWriter2, System.IDisposable 
	{
		/// <summary>
		/// The wrapped client, created once in the constructor and set to null by Dispose. This
		/// instance owns it and disposes it, and every forwarding method reads it without a null
		/// check.
		/// </summary>
		private BlobClient client;
		
		/// <summary>
		/// Receiver for the callback relays at the end of the class; null is allowed and makes each
		/// relay a no-op. It is set by the constructor and replaced by SetEventSink.
		/// </summary>
		private IRequestHandler handler;


		/// <summary>
		/// Integer cipher codes 0 to 12, matching the case labels of GetEncryptionName and
		/// SetEncryptionName; for example TripleDes = 8 pairs with "TRIPLE_DES" and XSalsa20 = 12
		/// with "XSALSA_20".
		/// </summary>
		public const int Aes = 0;

		public const int Blowfish = 1;

		public const int Cast = 2;

		public const int Des = 3;

		public const int Idea = 4;

		public const int Rc2 = 5;

		public const int Rc4 = 6;

		public const int Tea = 7;

		public const int TripleDes = 8;

		public const int Twofish = 9;

		public const int Rijndael = 10;

		public const int ChaCha = 11;

		public const int XSalsa20 = 12;

		/// <summary>
		/// Chains with a null handler, so callbacks are dropped until SetEventSink supplies a
		/// receiver.
		/// </summary>
		public TransferClient2() : this((IRequestHandler) null)
		{
		}

		/// <summary>
		/// Chains with a null owner, which the main constructor replaces with this instance.
		/// </summary>
		public TransferClient2(IRequestHandler handler) : this(handler, (object) null)
		{
		}

		
		/// <summary>
		/// Assigns handler before the client exists, so it is already in place for any callback the
		/// client makes. The client gets this instance as its first argument, and as its second
		/// argument it gets owner, or this instance again when owner is null.
		/// </summary>
		public TransferClient2(IRequestHandler handler, object owner)
		{
			this.handler = handler;
			// A PgpException from any step is swallowed, and the steps after it are skipped; if
			// BlobClient's constructor was the one that threw, client stays null and later calls
			// that touch it throw NullReferenceException.
			try
			{
				this.client = new BlobClient(this, owner == null ? this : owner);
				// The same setter that SetHost forwards to, so a later SetHost call replaces this
				// starting value.
				this.client.SetThreadCulture("");
				// 0 is the Aes constant, so GetEncryptionName reports "AES" until
				// SetEncryptionIndex or SetEncryptionName changes it.
				this.client.SetEncryptionAlgorithm(0);
				((TransferBase)this.client).ApplyConfig("");
				// The flag that IsLogEnabled reads and SetLogEnabled writes, so it starts as
				// false.
				this.client.SetOverwrite(false);
				// The value that GetBufferSize returns and SetBufferSize writes, so it starts at
				// 60.
				this.client.SetTimeoutSeconds(60);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Can be called more than once, because a second call finds client null and does nothing.
		/// Afterwards any method that touches client throws NullReferenceException, while handler
		/// is kept and the relay methods still work.
		/// </summary>
		public void Dispose()
		{
			if (client != null)
			{
				client.Dispose();
				client = null;
			}
		}

		
		/// <summary>
		/// Replaces handler for later callbacks; each relay reads the field at call time, and
		/// passing null silences them. Unlike the other setters, it has no PgpException wrapping
		/// because it never touches client.
		/// </summary>
		public void SetEventSink(IRequestHandler eventSink)
		{
			this.handler = eventSink;
		}

		/// <summary>
		/// Returns client.GetLocalPath(). This class's own GetLocalPath method reads a different
		/// member, GetListMarker, so the two do not return the same value.
		/// </summary>
		public string ReadText()
		{
			return this.client.GetLocalPath();
		}

		/// <summary>
		/// Hands value to client.SetAccessKey and does nothing else; any check on the value happens
		/// inside the client.
		/// </summary>
		public void Execute(string value)
		{
			try
			{
				this.client.SetAccessKey(value);
			}
			catch (PgpException exc)
			{
				// Wrapping used by the setters and operations below: a PgpException becomes a
				// CryptoException built from it, and other exception types, such as
				// InvalidCastException or NullReferenceException, pass through unchanged.
				throw new CryptoException(exc);
			}
		}


		/// <summary>
		/// Header list: each method in this group fetches the collection from
		/// client.StartTimeoutClock() again and edits or reads it in place. The index goes straight
		/// to the collection with no range check in this class.
		/// </summary>
		public void RemoveHeaderAt(int index)
		{
			this.client.StartTimeoutClock().RemoveAt(index);
		}

		/// <summary>
		/// Empties the same collection the other header methods use, so any index a caller held
		/// before this call is no longer valid.
		/// </summary>
		public void ClearHeaders()
		{
			this.client.StartTimeoutClock().Clear();
		}

		/// <summary>
		/// Adds an entry built by the parameterless SignedIdentifierEntry constructor; its fields
		/// can be filled afterwards through the index-based header setters.
		/// </summary>
		public void AddHeader()
		{
			this.client.StartTimeoutClock().Add(new SignedIdentifierEntry());
		}
		
		/// <summary>
		/// Builds the entry with the four strings in the order given; the index-based setters can
		/// still change its fields later.
		/// </summary>
		public void AddHeader(string name, string value, string flag, string note)
		{
			this.client.StartTimeoutClock().Add(new SignedIdentifierEntry(name, value, flag, note));
		}

		/// <summary>
		/// Counted again on each call, so the result also reflects entries added or removed through
		/// client by other code.
		/// </summary>
		public int HeaderCount()
		{
			return this.client.StartTimeoutClock().Count;
		}

		/// <summary>
		/// The name accessor reads the entry's expiry field. The value, flag and note accessors
		/// below map to Id, Permission and Start. If the element is not a SignedIdentifierEntry,
		/// the cast throws InvalidCastException, which is not wrapped.
		/// </summary>
		public string GetHeaderName(int index)
		{
			return ((SignedIdentifierEntry)this.client.StartTimeoutClock()[index]).GetExpiry();
		}

		/// <summary>
		/// Writes the expiry field that GetHeaderName reads. A PgpException raised by the entry's
		/// setter is wrapped, but a failed cast or a bad index raised while reaching the entry is
		/// not a PgpException and passes through.
		/// </summary>
		public void SetHeaderName(int index, string value)
		{
			try
			{
				((SignedIdentifierEntry)this.client.StartTimeoutClock()[index]).SetExpiry(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the entry's Id, the field that SetHeaderValue writes.
		/// </summary>
		public string GetHeaderValue(int index)
		{
			return ((SignedIdentifierEntry)this.client.StartTimeoutClock()[index]).GetId();
		}

		/// <summary>
		/// Writes the entry's Id, so a following GetHeaderValue with the same index returns this
		/// value unless the entry's setter changes it.
		/// </summary>
		public void SetHeaderValue(int index, string value)
		{
			try
			{
				((SignedIdentifierEntry)this.client.StartTimeoutClock()[index]).SetId(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the entry's Permission field, the counterpart of SetHeaderFlag.
		/// </summary>
		public string GetHeaderFlag(int index)
		{
			return ((SignedIdentifierEntry)this.client.StartTimeoutClock()[index]).GetPermission();
		}

		/// <summary>
		/// Writes the entry's Permission field, read back by GetHeaderFlag.
		/// </summary>
		public void SetHeaderFlag(int index, string value)
		{
			try
			{
				((SignedIdentifierEntry)this.client.StartTimeoutClock()[index]).SetPermission(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the entry's Start field, the counterpart of SetHeaderNote.
		/// </summary>
		public string GetHeaderNote(int index)
		{
			return ((SignedIdentifierEntry)this.client.StartTimeoutClock()[index]).GetStart();
		}

		/// <summary>
		/// Writes the entry's Start field, read back by GetHeaderNote.
		/// </summary>
		public void SetHeaderNote(int index, string value)
		{
			try
			{
				((SignedIdentifierEntry)this.client.StartTimeoutClock()[index]).SetStart(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads client.GetRecordFile(), which is not the member that SetDirectory writes.
		/// </summary>
		public string GetDirectory()
		{
			return this.client.GetRecordFile();
		}

		/// <summary>
		/// Forwards to client.SetEncoding, the same setter that SetIdentity reaches through a
		/// TransferBase cast.
		/// </summary>
		public void SetDirectory(string value)
		{
			try
			{
				this.client.SetEncoding(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads client.GetCharsetModeValue(), while SetHost writes through SetThreadCulture, the
		/// setter the constructor first calls.
		/// </summary>
		public string GetHost()
		{
			return this.client.GetCharsetModeValue();
		}

		/// <summary>
		/// Replaces the value the constructor first set through this same client setter.
		/// </summary>
		public void SetHost(string value)
		{
			try
			{
				this.client.SetThreadCulture(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Returns the array from client.IsLegacyPlatformSecurity() with no copy made on this side.
		/// </summary>
		public byte[] GetData()
		{
			return this.client.IsLegacyPlatformSecurity();
		}

		/// <summary>
		/// Passes the caller's array without cloning it, unlike the certificate byte setters
		/// further down, which call Clone() before handing data on.
		/// </summary>
		public void SetData(byte[] data)
		{
			try
			{
				this.client.SetRequestBodyBytes(data);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}
		
		/// <summary>
		/// Sends the result of StringHelper.CopyRange(data, offset, length) instead of the whole
		/// array; an exception from CopyRange that is not a PgpException passes through unwrapped.
		/// </summary>
		public void SetDataRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.SetRequestBodyBytes(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// The text is encoded at this call with the name from client.GetEncodingName(), so set the
		/// encoding on client first; a later change of encoding leaves the bytes already stored
		/// unchanged.
		/// </summary>
		public void SetDataFromText(string text)
		{
			try
			{
				this.client.SetRequestBodyBytes(TextEncoder.GetBytes(text, this.client.GetEncodingName()));
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads client.GetAbsoluteTimeout(); SetBanner writes through a different member,
		/// SetRangeSpec.
		/// </summary>
		public string GetBanner()
		{
			return this.client.GetAbsoluteTimeout();
		}

		/// <summary>
		/// Forwards to client.SetRangeSpec; GetBanner reads GetAbsoluteTimeout instead.
		/// </summary>
		public void SetBanner(string value)
		{
			try
			{
				this.client.SetRangeSpec(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Returns the string from client.UpdateDelayClock(); SetStatus writes through
		/// SetEncryptionIV.
		/// </summary>
		public string GetStatus()
		{
			return this.client.UpdateDelayClock();
		}

		/// <summary>
		/// Forwards to client.SetEncryptionIV; GetStatus reads UpdateDelayClock instead.
		/// </summary>
		public void SetStatus(string value)
		{
			try
			{
				this.client.SetEncryptionIV(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Entry list: each method in this group fetches the collection from
		/// client.AttachCurrentThread() again and works on its RecordState elements in place, with
		/// no range check on the index here.
		/// </summary>
		public void RemoveEntryAt(int index)
		{
			this.client.AttachCurrentThread().RemoveAt(index);
		}

		/// <summary>
		/// Empties the entry collection, so every index a caller held before this call is no longer
		/// valid.
		/// </summary>
		public void ClearEntries()
		{
			this.client.AttachCurrentThread().Clear();
		}

		/// <summary>
		/// Adds an entry built by the parameterless RecordState constructor, and only some of its
		/// fields have setters in this class.
		/// </summary>
		public void AddEntry()
		{
			this.client.AttachCurrentThread().Add(new RecordState());
		}

		/// <summary>
		/// Counted again on each call from the collection the client holds.
		/// </summary>
		public int EntryCount()
		{
			return this.client.AttachCurrentThread().Count;
		}

		/// <summary>
		/// Reads the entry's owner field; SetEntryTitle writes a different field, source, so this
		/// getter does not return what SetEntryTitle stored.
		/// </summary>
		public string GetEntryTitle(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetOwner();
		}

		/// <summary>
		/// Reads the source field, which is the one SetEntryTitle writes.
		/// </summary>
		public string GetEntryPath(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetSource();
		}

		/// <summary>
		/// Writes the source field, which GetEntryPath returns afterwards. A PgpException from the
		/// entry's setter is wrapped, and a failed cast is not.
		/// </summary>
		public void SetEntryTitle(int index, string value)
		{
			try
			{
				((RecordState)this.client.AttachCurrentThread()[index]).SetSource(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the entry's Target field, paired with SetEntryUser.
		/// </summary>
		public string GetEntryUser(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetTarget();
		}

		/// <summary>
		/// Writes the Target field that GetEntryUser reads back.
		/// </summary>
		public void SetEntryUser(int index, string value)
		{
			try
			{
				((RecordState)this.client.AttachCurrentThread()[index]).SetTarget(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Returns the entry's Length as a long, so sizes above int range come through without
		/// truncation.
		/// </summary>
		public long GetEntrySize(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetLength();
		}

		/// <summary>
		/// Reads the entry's Alias field, paired with SetEntryOwner.
		/// </summary>
		public string GetEntryOwner(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetAlias();
		}

		/// <summary>
		/// Writes the Alias field that GetEntryOwner reads back.
		/// </summary>
		public void SetEntryOwner(int index, string value)
		{
			try
			{
				((RecordState)this.client.AttachCurrentThread()[index]).SetAlias(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the entry's Label field, paired with SetEntryGroup.
		/// </summary>
		public string GetEntryGroup(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetLabel();
		}

		/// <summary>
		/// Writes the Label field that GetEntryGroup reads back.
		/// </summary>
		public void SetEntryGroup(int index, string value)
		{
			try
			{
				((RecordState)this.client.AttachCurrentThread()[index]).SetLabel(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// The accessors from here through GetEntryFlags are read-only in this class, so their
		/// values come from whatever filled the collection. This one reads the entry's Extra field.
		/// </summary>
		public string GetEntryModified(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetExtra();
		}

		/// <summary>
		/// Reads the entry's Comment field.
		/// </summary>
		public string GetEntryCreated(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetComment();
		}

		/// <summary>
		/// Reads the entry's IsLocked flag.
		/// </summary>
		public bool IsEntryLocked(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetIsLocked();
		}

		/// <summary>
		/// Reads the entry's IsHidden flag.
		/// </summary>
		public bool IsEntryHidden(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetIsHidden();
		}

		/// <summary>
		/// Returns the entry's Priority as an int, without mapping it to a name.
		/// </summary>
		public int GetEntryMode(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetPriority();
		}

		/// <summary>
		/// Reads the entry's Code field as a string.
		/// </summary>
		public string GetEntryFlags(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetCode();
		}

		/// <summary>
		/// Reads the entry's Reference field, the counterpart of SetEntryTarget.
		/// </summary>
		public string GetEntryTarget(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetReference();
		}

		/// <summary>
		/// Writes the Reference field that GetEntryTarget reads back.
		/// </summary>
		public void SetEntryTarget(int index, string value)
		{
			try
			{
				((RecordState)this.client.AttachCurrentThread()[index]).SetReference(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Returns the entry's Timestamp as a long, unconverted.
		/// </summary>
		public long GetEntryAccessed(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetTimestamp();
		}

		/// <summary>
		/// Reads the entry's Version field.
		/// </summary>
		public string GetEntryLink(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetVersion();
		}

		/// <summary>
		/// Returns the entry's IsDeleted flag.
		/// </summary>
		public bool IsEntryDirectory(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetIsDeleted();
		}

		/// <summary>
		/// Returns the entry's Weight as an int, without mapping it to a name.
		/// </summary>
		public int GetEntryKind(int index)
		{
			return ((RecordState)this.client.AttachCurrentThread()[index]).GetWeight();
		}

		/// <summary>
		/// Rule list: each method in this group fetches the collection from
		/// client.GetPostDataAfterNegotiate() again and works on its LabeledValue elements in
		/// place.
		/// </summary>
		public void RemoveRuleAt(int index)
		{
			this.client.GetPostDataAfterNegotiate().RemoveAt(index);
		}

		/// <summary>
		/// Empties the rule collection, so previously held rule indexes become stale.
		/// </summary>
		public void ClearRules()
		{
			this.client.GetPostDataAfterNegotiate().Clear();
		}

		/// <summary>
		/// Adds a default LabeledValue; its port cannot be set later through this class, because
		/// only the name and action have setters.
		/// </summary>
		public void AddRule()
		{
			this.client.GetPostDataAfterNegotiate().Add(new LabeledValue());
		}

		/// <summary>
		/// The only way in this class to give a rule its port, since GetRulePort has no matching
		/// setter.
		/// </summary>
		public void AddRule(string name, int port)
		{
			this.client.GetPostDataAfterNegotiate().Add(new LabeledValue(name, port));
		}

		/// <summary>
		/// Counted again on each call from the client's collection.
		/// </summary>
		public int RuleCount()
		{
			return this.client.GetPostDataAfterNegotiate().Count;
		}

		/// <summary>
		/// Reads the rule's Label, the field SetRuleName writes.
		/// </summary>
		public string GetRuleName(int index)
		{
			return ((LabeledValue)this.client.GetPostDataAfterNegotiate()[index]).GetLabel();
		}

		/// <summary>
		/// Writes the Label that GetRuleName reads back; a failed cast passes through unwrapped.
		/// </summary>
		public void SetRuleName(int index, string value)
		{
			try
			{
				((LabeledValue)this.client.GetPostDataAfterNegotiate()[index]).SetLabel(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the rule's Id, the value passed as port to AddRule(name, port).
		/// </summary>
		public int GetRulePort(int index)
		{
			return ((LabeledValue)this.client.GetPostDataAfterNegotiate()[index]).GetId();
		}

		/// <summary>
		/// Reads the rule's Rank, the field SetRuleAction writes.
		/// </summary>
		public int GetRuleAction(int index)
		{
			return ((LabeledValue)this.client.GetPostDataAfterNegotiate()[index]).GetRank();
		}

		/// <summary>
		/// Writes the Rank that GetRuleAction reads back, with no range check in this class.
		/// </summary>
		public void SetRuleAction(int index, int value)
		{
			try
			{
				((LabeledValue)this.client.GetPostDataAfterNegotiate()[index]).SetRank(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads client.GetResponseState(); SetRootDirectory writes through SetContainer.
		/// </summary>
		public string GetRootDirectory()
		{
			return this.client.GetResponseState();
		}

		/// <summary>
		/// Forwards to client.SetContainer; GetRootDirectory reads GetResponseState instead.
		/// </summary>
		public void SetRootDirectory(string value)
		{
			try
			{
				this.client.SetContainer(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads client.GetListMarker(), while SetLocalPath calls client.Head, so setting and
		/// reading go through different client members.
		/// </summary>
		public string GetLocalPath()
		{
			return this.client.GetListMarker();
		}

		/// <summary>
		/// Passes value to client.Head; PgpException is wrapped as in the other setters.
		/// </summary>
		public void SetLocalPath(string value)
		{
			try
			{
				this.client.Head(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Slot list: read-only in this class, with each call fetching client.GetContainers() again
		/// and reading one OptionsRecord field.
		/// </summary>
		public int SlotCount()
		{
			return this.client.GetContainers().Count;
		}

		/// <summary>
		/// Reads the record's Title.
		/// </summary>
		public string GetSlotName(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetTitle();
		}

		/// <summary>
		/// Reads the record's IsEnabled flag.
		/// </summary>
		public bool IsSlotEnabled(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetIsEnabled();
		}

		/// <summary>
		/// Reads the record's Visible flag, while IsSlotVisible below reads Locked, so pick the
		/// accessor by the field it returns.
		/// </summary>
		public bool IsSlotActive(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetVisible();
		}

		/// <summary>
		/// Reads the record's Locked flag.
		/// </summary>
		public bool IsSlotVisible(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetLocked();
		}

		/// <summary>
		/// Reads the record's Archived flag.
		/// </summary>
		public bool IsSlotReadOnly(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetArchived();
		}

		/// <summary>
		/// Returns the record's Level, which is unrelated to the index argument used to pick the
		/// record.
		/// </summary>
		public int GetSlotIndex(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetLevel();
		}

		/// <summary>
		/// Reads the record's Summary.
		/// </summary>
		public string GetSlotLabel(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetSummary();
		}

		/// <summary>
		/// Reads the record's Notes.
		/// </summary>
		public string GetSlotValue(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetNotes();
		}

		/// <summary>
		/// Returns the record's own Count field, not the number of slots, which SlotCount gives.
		/// </summary>
		public int GetSlotLength(int index)
		{
			return ((OptionsRecord)this.client.GetContainers()[index]).GetCount();
		}

		/// <summary>
		/// Calls StartTimeoutClock through a SecureTcpClient cast. That call returns an int, while
		/// the uncast call used by the header methods returns a collection, so the cast decides
		/// which member runs; if client is not a SecureTcpClient, an unwrapped InvalidCastException
		/// results.
		/// </summary>
		public int GetCipherType()
		{
			return ((SecureTcpClient)this.client).StartTimeoutClock();
		}

		/// <summary>
		/// Read through a TransferBase cast, which fixes the member that runs to TransferBase's
		/// GetEncryptionAlgorithm.
		/// </summary>
		public int GetEncryptionIndex()
		{
			return ((TransferBase)this.client).GetEncryptionAlgorithm();
		}

		/// <summary>
		/// Maps the current cipher code to its name with the same numbering as the constants above;
		/// for example, a code of 8 returns "TRIPLE_DES".
		/// </summary>
		public string GetEncryptionName()
		{
			try
			{
				// Read once into a local, so the error message reports the same value the switch
				// tested.
				int value = GetEncryptionIndex();
				switch (value)
				{
					case 0:
						return "AES";

					case 1:
						return "BLOWFISH";

					case 2:
						return "CAST";

					case 3:
						return "DES";

					case 4:
						return "IDEA";

					case 5:
						return "RC2";

					case 6:
						return "RC4";

					case 7:
						return "TEA";

					case 8:
						return "TRIPLE_DES";

					case 9:
						return "TWOFISH";

					case 10:
						return "RIJNDAEL";

					case 11:
						return "CHA_CHA";

					case 12:
						return "XSALSA_20";
				}

				// Reached for any code with no case, such as 13 or -1; the catch below turns it
				// into a CryptoException, so callers never see the PgpException itself.
				throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Passes any int to the client unchecked, so a code outside 0 to 12 is rejected, if at
		/// all, by the client, and GetEncryptionName then throws for it.
		/// </summary>
		public void SetEncryptionIndex(int value)
		{
			try
			{
				client.SetEncryptionAlgorithm(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Translates a name to its code and sets it through SetEncryptionIndex, so the client
		/// receives the same integer as a direct SetEncryptionIndex call would send.
		/// </summary>
		public void SetEncryptionName(string value)
		{
			try
			{
				// Checked before ToUpper, which would otherwise throw a NullReferenceException
				// that this catch does not handle.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// ToUpper uses the current culture; for example "Triple_Des" becomes "TRIPLE_DES"
				// and selects 8.
				switch (value.ToUpper())
				{
					case "AES":
						SetEncryptionIndex(0);
						break;

					case "BLOWFISH":
						SetEncryptionIndex(1);
						break;

					case "CAST":
						SetEncryptionIndex(2);
						break;

					case "DES":
						SetEncryptionIndex(3);
						break;

					case "IDEA":
						SetEncryptionIndex(4);
						break;

					case "RC2":
						SetEncryptionIndex(5);
						break;

					case "RC4":
						SetEncryptionIndex(6);
						break;

					case "TEA":
						SetEncryptionIndex(7);
						break;

					case "TRIPLE_DES":
						SetEncryptionIndex(8);
						break;

					case "TWOFISH":
						SetEncryptionIndex(9);
						break;

					case "RIJNDAEL":
						SetEncryptionIndex(10);
						break;

					case "CHA_CHA":
						SetEncryptionIndex(11);
						break;

					case "XSALSA_20":
						SetEncryptionIndex(12);
						break;

					// Unknown names, including the empty string, end here and leave the client's
					// cipher unchanged.
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}

			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		
		/// <summary>
		/// Reads the encoding name through a SecurityProvider cast, which fixes the member that
		/// runs.
		/// </summary>
		public string GetIdentity()
		{
			return ((SecurityProvider)this.client).GetEncodingName();
		}

		
		/// <summary>
		/// Calls SetEncoding through a TransferBase cast; SetDirectory calls client.SetEncoding
		/// without the cast.
		/// </summary>
		public void SetIdentity(string value)
		{
			try
			{
				((TransferBase)this.client).SetEncoding(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

			
		}

		/// <summary>
		/// The cast on null makes the compiler pick the FirewallSettings overload of
		/// SetProxySettings; ClearHandler uses a ProxySettings cast to reach the other overload.
		/// </summary>
		public void ClearCertificate()
		{
			try
			{
				client.SetProxySettings((FirewallSettings)null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Installs a freshly constructed FirewallSettings through the same overload that
		/// ClearCertificate uses.
		/// </summary>
		public void ResetCertificate()
		{
			try
			{
				client.SetProxySettings(new FirewallSettings());
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Proxy group: each accessor fetches client.GetProxySettings() again and reads or writes
		/// one field on it in place. This one returns its auto-detect flag.
		/// </summary>
		public bool IsProxyEnabled()
		{
			return this.client.GetProxySettings().IsAutoDetect();
		}

		/// <summary>
		/// Sets the auto-detect flag on the object GetProxySettings returns; no new settings object
		/// is created.
		/// </summary>
		public void SetProxyEnabled(bool value)
		{
			try
			{
				client.GetProxySettings().SetAutoDetect(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the settings' firewall type code; GetProxyKindName turns it into a name.
		/// </summary>
		public int GetProxyKind()
		{
			return this.client.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// The table has gaps: 0 "NONE", 1 "TUNNEL", 2 "SOCKS4", 3 "SOCKS5" and 10 "SOCKS4A". A
		/// code from 4 to 9 is outside it and leads to a CryptoException.
		/// </summary>
		public string GetProxyKindName()
		{
			try
			{
				int value = GetProxyKind();
				switch (value)
				{
					case 0:
						return "NONE";

					case 1:
						return "TUNNEL";

					case 2:
						return "SOCKS4";

					case 3:
						return "SOCKS5";

					case 10:
						return "SOCKS4A";
				}

				throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Passes the code to the settings object unchecked, so a value such as 5 is stored here
		/// but GetProxyKindName then throws for it.
		/// </summary>
		public void SetProxyKind(int value)
		{
			try
			{
				client.GetProxySettings().SetFirewallType(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Case-insensitive name lookup; for example "socks4a" becomes "SOCKS4A" and sets code 10.
		/// </summary>
		public void SetProxyKindName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "NONE":
						SetProxyKind(0);
						break;

					case "TUNNEL":
						SetProxyKind(1);
						break;

					case "SOCKS4":
						SetProxyKind(2);
						break;

					case "SOCKS5":
						SetProxyKind(3);
						break;

					case "SOCKS4A":
						SetProxyKind(10);
						break;

					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}

			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the settings' Host field, paired with SetProxyHost.
		/// </summary>
		public string GetProxyHost()
		{
			return this.client.GetProxySettings().GetHost();
		}

		/// <summary>
		/// Writes the Host field on the current settings object.
		/// </summary>
		public void SetProxyHost(string value)
		{
			try
			{
				client.GetProxySettings().SetHost(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the settings' Password field, the same one SetProxyUser writes. The
		/// ProxyPassword pair below works on the User field, and each pair reads back its own
		/// writes.
		/// </summary>
		public string GetProxyUser()
		{
			return this.client.GetProxySettings().GetPassword();
		}

		/// <summary>
		/// Writes the settings' Password field, read back by GetProxyUser.
		/// </summary>
		public void SetProxyUser(string value)
		{
			try
			{
				client.GetProxySettings().SetPassword(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the settings' Port as an int.
		/// </summary>
		public int GetProxyPort()
		{
			return this.client.GetProxySettings().GetPort();
		}

		/// <summary>
		/// Writes the port on the current settings object with no range check in this class.
		/// </summary>
		public void SetProxyPort(int value)
		{
			try
			{
				client.GetProxySettings().SetPort(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the settings' User field, the same one SetProxyPassword writes.
		/// </summary>
		public string GetProxyPassword()
		{
			return this.client.GetProxySettings().GetUser();
		}

		/// <summary>
		/// Writes the settings' User field, read back by GetProxyPassword.
		/// </summary>
		public void SetProxyPassword(string value)
		{
			try
			{
				client.GetProxySettings().SetUser(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the result of IsIdle through an HttpRequestClient cast directly; a failed cast
		/// is not wrapped.
		/// </summary>
		public bool IsConnected()
		{
			return ((HttpRequestClient)this.client).IsIdle();
		}

		/// <summary>
		/// Reads client.GetLeaseId(), the value SetServerName writes through SetLeaseId.
		/// </summary>
		public string GetServerName()
		{
			return this.client.GetLeaseId();
		}

		/// <summary>
		/// Forwards to client.SetLeaseId, read back by GetServerName.
		/// </summary>
		public void SetServerName(string value)
		{
			try
			{
				client.SetLeaseId(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the string from client.IsWindowsPlatform(); SetUserName writes through
		/// ApplyConfig instead.
		/// </summary>
		public string GetUserName()
		{
			return this.client.IsWindowsPlatform();
		}

		/// <summary>
		/// Calls ApplyConfig through a TransferBase cast, the same call the constructor makes with
		/// an empty string. ExecuteCommand reaches an ApplyConfig that returns a string through a
		/// SecurityProvider cast instead.
		/// </summary>
		public void SetUserName(string value)
		{
			try
			{
				((TransferBase)this.client).ApplyConfig(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads client.GetLocalHost(), the value SetRemoteVersion writes.
		/// </summary>
		public string GetRemoteVersion()
		{
			return this.client.GetLocalHost();
		}

		/// <summary>
		/// Forwards to client.SetLocalHost, read back by GetRemoteVersion.
		/// </summary>
		public void SetRemoteVersion(string value)
		{
			try
			{
				client.SetLocalHost(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Filter list: each method in this group fetches client.GetMetadata() again and works on
		/// its HeaderEntry elements in place.
		/// </summary>
		public void RemoveFilterAt(int index)
		{
			this.client.GetMetadata().RemoveAt(index);
		}

		/// <summary>
		/// Empties the filter collection, so stored filter indexes become stale.
		/// </summary>
		public void ClearFilters()
		{
			this.client.GetMetadata().Clear();
		}

		/// <summary>
		/// Adds a default HeaderEntry whose pattern and kind can be set later by index.
		/// </summary>
		public void AddFilter()
		{
			this.client.GetMetadata().Add(new HeaderEntry());
		}

		/// <summary>
		/// Builds the entry from pattern and kind; they are read back through GetFilterPattern and
		/// GetFilterKind, which map to the entry's Name and Value.
		/// </summary>
		public void AddFilter(string pattern, string kind)
		{
			this.client.GetMetadata().Add(new HeaderEntry(pattern, kind));
		}

		/// <summary>
		/// Counted again on each call from the client's collection.
		/// </summary>
		public int FilterCount()
		{
			return this.client.GetMetadata().Count;
		}

		/// <summary>
		/// Reads the entry's Name, the field SetFilterPattern writes.
		/// </summary>
		public string GetFilterPattern(int index)
		{
			return ((HeaderEntry)this.client.GetMetadata()[index]).GetName();
		}

		/// <summary>
		/// Writes the entry's Name; a failed cast passes through unwrapped.
		/// </summary>
		public void SetFilterPattern(int index, string value)
		{
			try
			{
				((HeaderEntry)this.client.GetMetadata()[index]).SetName(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the entry's Value, the field SetFilterKind writes.
		/// </summary>
		public string GetFilterKind(int index)
		{
			return ((HeaderEntry)this.client.GetMetadata()[index]).GetValue();
		}

		/// <summary>
		/// Writes the entry's Value; a failed cast passes through unwrapped.
		/// </summary>
		public void SetFilterKind(int index, string value)
		{
			try
			{
				((HeaderEntry)this.client.GetMetadata()[index]).SetValue(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads client.GetResponseHeaders2(), while SetLogPath writes through SetResponseHeaders.
		/// </summary>
		public string GetLogPath()
		{
			return this.client.GetResponseHeaders2();
		}

		/// <summary>
		/// Forwards to client.SetResponseHeaders.
		/// </summary>
		public void SetLogPath(string value)
		{
			try
			{
				client.SetResponseHeaders(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads the Overwrite flag through a TransferBase cast; the constructor starts it at
		/// false.
		/// </summary>
		public bool IsLogEnabled()
		{
			return ((TransferBase)this.client).GetOverwrite();
		}

		/// <summary>
		/// Writes the Overwrite flag that IsLogEnabled reads.
		/// </summary>
		public void SetLogEnabled(bool value)
		{
			try
			{
				client.SetOverwrite(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Block list: read-only in this class, counted from client.GetPageRanges() on each call.
		/// </summary>
		public int BlockCount()
		{
			return this.client.GetPageRanges().Count;
		}

		/// <summary>
		/// Returns the CursorState's Position() as a long.
		/// </summary>
		public long GetBlockSize(int index)
		{
			return ((CursorState)this.client.GetPageRanges()[index]).Position();
		}

		/// <summary>
		/// Returns the CursorState's Span() as a long.
		/// </summary>
		public long GetBlockOffset(int index)
		{
			return ((CursorState)this.client.GetPageRanges()[index]).Span();
		}

		/// <summary>
		/// Range list: fetched from client.GetRequestHeaders() on each call. This class can change
		/// existing TextAccumulator elements but cannot add or remove them.
		/// </summary>
		public int RangeCount()
		{
			return this.client.GetRequestHeaders().Count;
		}

		/// <summary>
		/// Reads the element's Prefix, the field SetRangeName writes.
		/// </summary>
		public string GetRangeName(int index)
		{
			return ((TextAccumulator)this.client.GetRequestHeaders()[index]).GetPrefix();
		}

		/// <summary>
		/// Writes the Prefix in place; a failed cast passes through unwrapped.
		/// </summary>
		public void SetRangeName(int index, string value)
		{
			try
			{
				((TextAccumulator)this.client.GetRequestHeaders()[index]).SetPrefix(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the element's Content, the field SetRangeValue writes.
		/// </summary>
		public string GetRangeValue(int index)
		{
			return ((TextAccumulator)this.client.GetRequestHeaders()[index]).GetContent();
		}

		/// <summary>
		/// Writes the Content in place; a failed cast passes through unwrapped.
		/// </summary>
		public void SetRangeValue(int index, string value)
		{
			try
			{
				((TextAccumulator)this.client.GetRequestHeaders()[index]).SetContent(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads client.GetPrefix(), the value SetTempPath writes.
		/// </summary>
		public string GetTempPath()
		{
			return this.client.GetPrefix();
		}

		/// <summary>
		/// Forwards to client.SetPrefix, read back by GetTempPath.
		/// </summary>
		public void SetTempPath(string value)
		{
			try
			{
				client.SetPrefix(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// The ProxySettings cast on null selects that overload of SetProxySettings, unlike
		/// ClearCertificate's FirewallSettings cast.
		/// </summary>
		public void ClearHandler()
		{
			try
			{
				client.SetProxySettings((ProxySettings)null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Installs a default ProxySettings through the same overload as ClearHandler and
		/// SetHandler.
		/// </summary>
		public void SetDefaultHandler()
		{
			try
			{
				client.SetProxySettings(new ProxySettings());
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		
		/// <summary>
		/// Replaces the whole ProxySettings object with one built from host and port, instead of
		/// editing fields in place.
		/// </summary>
		public void SetHandler(string host, int port)
		{
			try
			{
				client.SetProxySettings(new ProxySettings(host, port));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Same as the two-argument form, but also passes user and password to the ProxySettings
		/// constructor.
		/// </summary>
		public void SetHandler(string host, int port, string user, string password)
		{
			try
			{
				client.SetProxySettings(new ProxySettings(host, port, user, password));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Auth group: each accessor fetches client.GetProxySettings2() again, a different getter
		/// from the proxy group's GetProxySettings. This one returns its scheme index.
		/// </summary>
		public int GetAuthKind()
		{
			return this.client.GetProxySettings2().GetSchemeIndex();
		}

		/// <summary>
		/// Codes 0 to 5 map to "BASIC", "DIGEST", "PROPRIETARY", "NONE", "NTLM" and "NEGOTIATE".
		/// "NONE" is 3 here but 0 in the proxy kind table, so the codes are not interchangeable.
		/// </summary>
		public string GetAuthKindName()
		{
			try
			{
				int value = GetAuthKind();
				switch (value)
				{
					case 0:
						return "BASIC";

					case 1:
						return "DIGEST";

					case 2:
						return "PROPRIETARY";

					case 3:
						return "NONE";

					case 4:
						return "NTLM";

					case 5:
						return "NEGOTIATE";
				}

				throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		
		/// <summary>
		/// Passes the code through unchecked; a value above 5 is stored, but GetAuthKindName then
		/// throws for it.
		/// </summary>
		public void SetAuthKind(int value)
		{
			try
			{
				client.GetProxySettings2().SetSchemeIndex(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Case-insensitive; for example "ntlm" becomes "NTLM" and sets scheme 4.
		/// </summary>
		public void SetAuthKindName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "BASIC":
						this.SetAuthKind(0);
						break;

					case "DIGEST":
						this.SetAuthKind(1);
						break;

					case "PROPRIETARY":
						this.SetAuthKind(2);
						break;

					case "NONE":
						this.SetAuthKind(3);
						break;

					case "NTLM":
						this.SetAuthKind(4);
						break;

					case "NEGOTIATE":
						this.SetAuthKind(5);
						break;

					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}

			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the auto-detect flag of the GetProxySettings2 object, separate from the one
		/// IsProxyEnabled reads.
		/// </summary>
		public bool IsAuthEnabled()
		{
			return this.client.GetProxySettings2().IsAutoDetect();
		}

		/// <summary>
		/// Sets auto-detect on the object from GetProxySettings2, not on the proxy group's
		/// settings.
		/// </summary>
		public void SetAuthEnabled(bool value)
		{
			try
			{
				client.GetProxySettings2().SetAutoDetect(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns that object's Password field, the one SetAuthUser writes.
		/// </summary>
		public string GetAuthUser()
		{
			return this.client.GetProxySettings2().GetPassword();
		}

		/// <summary>
		/// Writes the Password field, read back by GetAuthUser.
		/// </summary>
		public void SetAuthUser(string value)
		{
			try
			{
				client.GetProxySettings2().SetPassword(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns that object's Port as the auth flags value.
		/// </summary>
		public int GetAuthFlags()
		{
			return this.client.GetProxySettings2().GetPort();
		}

		/// <summary>
		/// Writes that object's Port field, read back by GetAuthFlags.
		/// </summary>
		public void SetAuthFlags(int value)
		{
			try
			{
				client.GetProxySettings2().SetPort(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns that object's Host field, the one SetAuthPassword writes.
		/// </summary>
		public string GetAuthPassword()
		{
			return this.client.GetProxySettings2().GetHost();
		}

		/// <summary>
		/// Writes the Host field, read back by GetAuthPassword.
		/// </summary>
		public void SetAuthPassword(string value)
		{
			try
			{
				client.GetProxySettings2().SetHost(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the auth type code; GetAuthModeName maps it to a name.
		/// </summary>
		public int GetAuthMode()
		{
			return this.client.GetProxySettings2().GetAuthType();
		}

		/// <summary>
		/// Codes 0 to 3 map to "AUTOMATIC", "ALWAYS", "NEVER" and "TUNNEL"; any other code becomes
		/// a CryptoException.
		/// </summary>
		public string GetAuthModeName()
		{
			try
			{
				int value = GetAuthMode();
				switch (value)
				{
					case 0:
						return "AUTOMATIC";

					case 1:
						return "ALWAYS";

					case 2:
						return "NEVER";

					case 3:
						return "TUNNEL";
				}

				throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Passes the code through unchecked; a value above 3 is stored, but GetAuthModeName then
		/// throws for it.
		/// </summary>
		public void SetAuthMode(int value)
		{
			try
			{
				client.GetProxySettings2().SetAuthType(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Case-insensitive; for example "Never" becomes "NEVER" and sets mode 2.
		/// </summary>
		public void SetAuthModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "AUTOMATIC":
						SetAuthMode(0);
						break;

					case "ALWAYS":
						SetAuthMode(1);
						break;

					case "NEVER":
						SetAuthMode(2);
						break;

					case "TUNNEL":
						SetAuthMode(3);
						break;

					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}

			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Returns that object's UserName field, the one SetAuthDomain writes.
		/// </summary>
		public string GetAuthDomain()
		{
			return this.client.GetProxySettings2().GetUserName();
		}

		/// <summary>
		/// Writes the UserName field, read back by GetAuthDomain.
		/// </summary>
		public void SetAuthDomain(string value)
		{
			try
			{
				client.GetProxySettings2().SetUserName(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Key list: each method in this group fetches client.GetQueryParameters() again and works
		/// on its SortKey elements in place.
		/// </summary>
		public void RemoveKeyAt(int index)
		{
			this.client.GetQueryParameters().RemoveAt(index);
		}

		/// <summary>
		/// Empties the key collection, so stored key indexes become stale.
		/// </summary>
		public void ClearKeys()
		{
			this.client.GetQueryParameters().Clear();
		}

		/// <summary>
		/// Adds a default SortKey to be filled through SetKeyName and SetKeyValue.
		/// </summary>
		public void AddKey()
		{
			this.client.GetQueryParameters().Add(new SortKey());
		}

		/// <summary>
		/// Builds the SortKey from name and value, read back as KeyPart and ValuePart.
		/// </summary>
		public void AddKey(string name, string value)
		{
			this.client.GetQueryParameters().Add(new SortKey(name, value));
		}

		/// <summary>
		/// Counted again on each call from the client's collection.
		/// </summary>
		public int KeyCount()
		{
			return this.client.GetQueryParameters().Count;
		}

		/// <summary>
		/// Reads the key's KeyPart, the field SetKeyName writes.
		/// </summary>
		public string GetKeyName(int index)
		{
			return ((SortKey)this.client.GetQueryParameters()[index]).GetKeyPart();
		}

		/// <summary>
		/// Writes KeyPart in place; a failed cast passes through unwrapped.
		/// </summary>
		public void SetKeyName(int index, string value)
		{
			try
			{
				((SortKey)this.client.GetQueryParameters()[index]).SetKeyPart(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads the key's ValuePart, the field SetKeyValue writes.
		/// </summary>
		public string GetKeyValue(int index)
		{
			return ((SortKey)this.client.GetQueryParameters()[index]).GetValuePart();
		}

		/// <summary>
		/// Writes ValuePart in place; a failed cast passes through unwrapped.
		/// </summary>
		public void SetKeyValue(int index, string value)
		{
			try
			{
				((SortKey)this.client.GetQueryParameters()[index]).SetValuePart(value);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads client.GetPageRange(), the value SetKeyPath writes.
		/// </summary>
		public string GetKeyPath()
		{
			return this.client.GetPageRange();
		}

		/// <summary>
		/// Forwards to client.SetPageRange, read back by GetKeyPath.
		/// </summary>
		public void SetKeyPath(string value)
		{
			try
			{
				client.SetPageRange(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads client.GetSnapshot(), the value SetKeyFile writes.
		/// </summary>
		public string GetKeyFile()
		{
			return this.client.GetSnapshot();
		}

		/// <summary>
		/// Forwards to client.SetSnapshot, read back by GetKeyFile.
		/// </summary>
		public void SetKeyFile(string value)
		{
			try
			{
				client.SetSnapshot(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Passes null to SetTrustedCertificate, so the next reads through GetTrustedCertificate()
		/// depend on how the client handles a null value.
		/// </summary>
		public void ClearServerCertificate()
		{
			try
			{
				// Only the holder behind SetTrustedCertificate changes; the holder used by the
				// ClientCertificate and PrivateKey methods is separate.
				client.SetTrustedCertificate(null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Replaces the holder with an empty CertificateManager2, so the PublicKey accessors then
		/// read from that new object and not from the previous one.
		/// </summary>
		public void ResetServerCertificate()
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2());
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		
		/// <summary>
		/// Builds the holder from one string through CertificateManager2's string constructor,
		/// which interprets the text.
		/// </summary>
		public void SetServerCertificateText(string encoded)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(encoded));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

			
		}

		
		/// <summary>
		/// The array is cloned first, so changes the caller makes to it afterwards do not reach the
		/// holder; null is passed on as null.
		/// </summary>
		public void SetServerCertificateBytes(byte[] encoded)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(encoded != null ? ((byte[]) encoded.Clone()) : null));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

			
		}

		
		/// <summary>
		/// Builds the holder from a store type, store, password and subject string; the store type
		/// uses the codes listed in GetPublicKeyKindName.
		/// </summary>
		public void SetServerCertificateEntry(int storeType, string store, string password, string subject)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Same as the four-argument form, with an extra options string passed to the constructor.
		/// </summary>
		public void SetServerCertificateEntry(int storeType, string store, string password, string subject, string options)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, options));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Store given by name, certificate given as bytes; the bytes are cloned first.
		/// </summary>
		public void SetServerCertificateEntry(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, encoded != null ? ((byte[]) encoded.Clone()) : null));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Store given as bytes instead of a name; storeData is cloned so the caller can reuse its
		/// buffer.
		/// </summary>
		public void SetServerCertificateKeyBytes(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? ((byte[]) storeData.Clone()) : null, password, subject));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Same as the four-argument byte-store form, with an extra options string.
		/// </summary>
		public void SetServerCertificateKeyBytes(int storeType, byte[] storeData, string password, string subject, string options)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? ((byte[]) storeData.Clone()) : null, password, subject, options));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Both the store bytes and the certificate bytes are cloned independently, and either may
		/// be null.
		/// </summary>
		public void SetServerCertificateBoth(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? ((byte[]) storeData.Clone()) : null, password, encoded != null ? ((byte[]) encoded.Clone()) : null));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Each getter from here to GetPublicKeyStatus reads the object returned by
		/// client.GetTrustedCertificate(). When that object is null, each one throws
		/// NullReferenceException, which is not wrapped.
		/// </summary>
		public string GetPublicKeyText()
		{
			// Text reads the holder's NotAfter value.
			return this.client.GetTrustedCertificate().GetNotAfter();
		}

		public byte[] GetPublicKeyBytes()
		{
			// The getter reads GetPublicBytes, while the setters below write SetKeyData, so what
			// is read back depends on how the holder links the two.
			return this.client.GetTrustedCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Clones data before storing it; null clears through SetKeyData(null) without a clone.
		/// </summary>
		public void SetPublicKeyBytes(byte[] data)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyData(data != null ? ((byte[]) data.Clone()) : null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}
		
		/// <summary>
		/// Stores the slice from StringHelper.CopyRange; a non-PgpException thrown by CopyRange for
		/// a bad offset or length passes through unwrapped.
		/// </summary>
		public void SetPublicKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Unlike SetDataFromText, this does not use the client's encoding name.
		/// </summary>
		public void SetPublicKeyBytesFromText(string text)
		{
			try
			{
				// The bytes are whatever StringHelper.GetLatin1Bytes produces from the text. They
				// are not cloned because that array is new and owned by this call.
				client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(text));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads the holder's NotBefore value.
		/// </summary>
		public string GetPublicKeyHash()
		{
			return this.client.GetTrustedCertificate().GetNotBefore();
		}

		/// <summary>
		/// Reads ExtKeyUsage, the field SetPublicKeyFile writes.
		/// </summary>
		public string GetPublicKeyFingerprint()
		{
			return this.client.GetTrustedCertificate().GetExtKeyUsage();
		}

		/// <summary>
		/// Writes ExtKeyUsage, read back by GetPublicKeyFingerprint.
		/// </summary>
		public void SetPublicKeyFile(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetExtKeyUsage(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads the holder's Md5Fingerprint.
		/// </summary>
		public string GetPublicKeyFormat()
		{
			return this.client.GetTrustedCertificate().GetMd5Fingerprint();
		}

		/// <summary>
		/// Reads the holder's CommonName.
		/// </summary>
		public string GetPublicKeyComment()
		{
			return this.client.GetTrustedCertificate().GetCommonName();
		}

		/// <summary>
		/// Returns the holder's GetPrivateKeyExport() result as a string.
		/// </summary>
		public string GetPublicKeyAlgorithm()
		{
			return this.client.GetTrustedCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns the holder's HasPrivateKey() result.
		/// </summary>
		public bool IsPublicKeyValid()
		{
			return this.client.GetTrustedCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Reads the holder's PrivateKeyInfo.
		/// </summary>
		public string GetPublicKeyAlias()
		{
			return this.client.GetTrustedCertificate().GetPrivateKeyInfo();
		}

		/// <summary>
		/// Reads the holder's PrivateKeyExportXml.
		/// </summary>
		public string GetPublicKeyLabel()
		{
			return this.client.GetTrustedCertificate().GetPrivateKeyExportXml();
		}

		/// <summary>
		/// Reads KeyAlgorithmName, while SetPublicKeyDigest writes through SetStorePasswordIfOpen,
		/// so the two do not form a round trip.
		/// </summary>
		public string GetPublicKeyDigest()
		{
			return this.client.GetTrustedCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Forwards to SetStorePasswordIfOpen on the current holder.
		/// </summary>
		public void SetPublicKeyDigest(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the holder's Version as an int.
		/// </summary>
		public int GetPublicKeyLength()
		{
			return this.client.GetTrustedCertificate().GetVersion();
		}

		/// <summary>
		/// Reads the holder's SerialNumber.
		/// </summary>
		public string GetPublicKeyUsage()
		{
			return this.client.GetTrustedCertificate().GetSerialNumber();
		}

		/// <summary>
		/// Reads the holder's Signature.
		/// </summary>
		public string GetPublicKeyOwner()
		{
			return this.client.GetTrustedCertificate().GetSignature();
		}

		/// <summary>
		/// Reads CertData, the same field the SetPublicKeyData variants write.
		/// </summary>
		public byte[] GetPublicKeyData()
		{
			return this.client.GetTrustedCertificate().GetCertData();
		}

		/// <summary>
		/// Clones data before storing it as CertData; null passes through as null.
		/// </summary>
		public void SetPublicKeyData(byte[] data)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData(data != null ? ((byte[]) data.Clone()) : null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Stores the CopyRange slice as CertData; exceptions from CopyRange that are not
		/// PgpException are not wrapped.
		/// </summary>
		public void SetPublicKeyDataRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Converts text with StringHelper.GetBytes and stores the result as CertData.
		/// </summary>
		public void SetPublicKeyDataFromText(string text)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(text));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads StorePassword, the field SetPublicKeyKind writes.
		/// </summary>
		public string GetPublicKeyKind()
		{
			return this.client.GetTrustedCertificate().GetStorePassword();
		}

		/// <summary>
		/// Writes StorePassword on the current holder.
		/// </summary>
		public void SetPublicKeyKind(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetStorePassword(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the holder's StoreType code, which GetPublicKeyKindName names.
		/// </summary>
		public int GetPublicKeyKindCode()
		{
			return client.GetTrustedCertificate().GetStoreType();
		}

		/// <summary>
		/// Codes 0 to 22 are contiguous, and 99 is "AUTO"; a code from 23 to 98 leads to a
		/// CryptoException, so 99 is the only value above 22 that gets a name.
		/// </summary>
		public string GetPublicKeyKindName()
		{
			try
			{
				int value = GetPublicKeyKindCode();
				switch (value)
				{
					case 0:
						return "USER";

					case 1:
						return "MACHINE";

					case 2:
						return "PFXFILE";

					case 3:
						return "PFXBLOB";

					case 4:
						return "JKSFILE";

					case 5:
						return "JKSBLOB";

					case 6:
						return "PEMKEY_FILE";

					case 7:
						return "PEMKEY_BLOB";

					case 8:
						return "PUBLIC_KEY_FILE";

					case 9:
						return "PUBLIC_KEY_BLOB";

					case 10:
						return "SSHPUBLIC_KEY_BLOB";

					case 11:
						return "P7BFILE";

					case 12:
						return "P7BBLOB";

					case 13:
						return "SSHPUBLIC_KEY_FILE";

					case 14:
						return "PPKFILE";

					case 15:
						return "PPKBLOB";

					case 16:
						return "XMLFILE";

					case 17:
						return "XMLBLOB";

					case 18:
						return "JWKFILE";

					case 19:
						return "JWKBLOB";

					case 20:
						return "SECURITY_KEY";

					case 21:
						return "BCFKSFILE";

					case 22:
						return "BCFKSBLOB";

					case 99:
						return "AUTO";
				}

				throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Stores the code unchecked, so a value such as 50 is kept but GetPublicKeyKindName then
		/// throws for it.
		/// </summary>
		public void SetPublicKeyKindCode(int value)
		{
			try
			{
				client.GetTrustedCertificate().SetStoreType(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Case-insensitive; for example "pfxblob" becomes "PFXBLOB" and sets code 3.
		/// </summary>
		public void SetPublicKeyKindName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "USER":
						SetPublicKeyKindCode(0);
						break;

					case "MACHINE":
						SetPublicKeyKindCode(1);
						break;

					case "PFXFILE":
						SetPublicKeyKindCode(2);
						break;

					case "PFXBLOB":
						SetPublicKeyKindCode(3);
						break;

					case "JKSFILE":
						SetPublicKeyKindCode(4);
						break;

					case "JKSBLOB":
						SetPublicKeyKindCode(5);
						break;

					case "PEMKEY_FILE":
						SetPublicKeyKindCode(6);
						break;

					case "PEMKEY_BLOB":
						SetPublicKeyKindCode(7);
						break;

					case "PUBLIC_KEY_FILE":
						SetPublicKeyKindCode(8);
						break;

					case "PUBLIC_KEY_BLOB":
						SetPublicKeyKindCode(9);
						break;

					case "SSHPUBLIC_KEY_BLOB":
						SetPublicKeyKindCode(10);
						break;

					case "P7BFILE":
						SetPublicKeyKindCode(11);
						break;

					case "P7BBLOB":
						SetPublicKeyKindCode(12);
						break;

					case "SSHPUBLIC_KEY_FILE":
						SetPublicKeyKindCode(13);
						break;

					case "PPKFILE":
						SetPublicKeyKindCode(14);
						break;

					case "PPKBLOB":
						SetPublicKeyKindCode(15);
						break;

					case "XMLFILE":
						SetPublicKeyKindCode(16);
						break;

					case "XMLBLOB":
						SetPublicKeyKindCode(17);
						break;

					case "JWKFILE":
						SetPublicKeyKindCode(18);
						break;

					case "JWKBLOB":
						SetPublicKeyKindCode(19);
						break;

					case "SECURITY_KEY":
						SetPublicKeyKindCode(20);
						break;

					case "BCFKSFILE":
						SetPublicKeyKindCode(21);
						break;

					case "BCFKSBLOB":
						SetPublicKeyKindCode(22);
						break;

					case "AUTO":
						SetPublicKeyKindCode(99);
						break;

					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}

			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads SubjectNameText, while SetPublicKeySerial writes KeyAlias, a different field.
		/// </summary>
		public string GetPublicKeySerial()
		{
			return this.client.GetTrustedCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// Forwards to SetKeyAlias on the current holder.
		/// </summary>
		public void SetPublicKeySerial(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyAlias(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads the holder's SubjectAltNames.
		/// </summary>
		public string GetPublicKeyNote()
		{
			return this.client.GetTrustedCertificate().GetSubjectAltNames();
		}

		/// <summary>
		/// Reads the holder's SubjectKeyHash.
		/// </summary>
		public string GetPublicKeyTag()
		{
			return this.client.GetTrustedCertificate().GetSubjectKeyHash();
		}

		/// <summary>
		/// Reads the holder's SubjectText.
		/// </summary>
		public string GetPublicKeyScope()
		{
			return this.client.GetTrustedCertificate().GetSubjectText();
		}

		/// <summary>
		/// Reads the holder's IssuerHash.
		/// </summary>
		public string GetPublicKeyVersion()
		{
			return this.client.GetTrustedCertificate().GetIssuerHash();
		}

		/// <summary>
		/// Reads KeyUsageName, the field SetPublicKeyRevision writes.
		/// </summary>
		public string GetPublicKeyRevision()
		{
			return this.client.GetTrustedCertificate().GetKeyUsageName();
		}

		/// <summary>
		/// Writes KeyUsageName, read back by GetPublicKeyRevision.
		/// </summary>
		public void SetPublicKeyRevision(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyUsageName(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads KeyUsageFlags as an int, the field SetPublicKeyFlags writes.
		/// </summary>
		public int GetPublicKeyFlags()
		{
			return this.client.GetTrustedCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Writes KeyUsageFlags with no check on the bits in this class.
		/// </summary>
		public void SetPublicKeyFlags(int value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyUsageFlags(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads the holder's SignatureAlgorithm.
		/// </summary>
		public string GetPublicKeyStatus()
		{
			return this.client.GetTrustedCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The ClientCertificate setters replace the holder behind client.SetServerCertificate,
		/// which the PrivateKey accessors read. If GetServerCertificate() then returns null, those
		/// accessors throw NullReferenceException, which is not wrapped.
		/// </summary>
		public void ClearClientCertificate()
		{
			try
			{
				client.SetServerCertificate(null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Replaces that holder with an empty CertificateManager2 for the PrivateKey accessors to
		/// read.
		/// </summary>
		public void ResetClientCertificate()
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2());
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		
		/// <summary>
		/// Same construction as SetServerCertificateText, but the result is stored through
		/// SetServerCertificate.
		/// </summary>
		public void SetClientCertificateText(string encoded)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(encoded));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

			
		}

		
		/// <summary>
		/// Clones encoded before construction, so the caller's later edits do not reach the holder.
		/// </summary>
		public void SetClientCertificateBytes(byte[] encoded)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(encoded != null ? ((byte[]) encoded.Clone()) : null));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

			
		}

		
		/// <summary>
		/// Store type, store name, password and subject, with store type codes as in
		/// GetPrivateKeyKindName.
		/// </summary>
		public void SetClientCertificateEntry(int storeType, string store, string password, string subject)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Adds an options string to the four-argument form.
		/// </summary>
		public void SetClientCertificateEntry(int storeType, string store, string password, string subject, string options)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, options));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Store given by name, certificate given as cloned bytes.
		/// </summary>
		public void SetClientCertificateEntry(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, encoded != null ? ((byte[]) encoded.Clone()) : null));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Store given as cloned bytes with a subject string.
		/// </summary>
		public void SetClientCertificateKeyBytes(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? ((byte[]) storeData.Clone()) : null, password, subject));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Adds an options string to the byte-store form.
		/// </summary>
		public void SetClientCertificateKeyBytes(int storeType, byte[] storeData, string password, string subject, string options)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? ((byte[]) storeData.Clone()) : null, password, subject, options));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Clones both byte arrays independently, and either may be null.
		/// </summary>
		public void SetClientCertificateBoth(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? ((byte[]) storeData.Clone()) : null, password, encoded != null ? ((byte[]) encoded.Clone()) : null));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// The PrivateKey accessors use the same field mapping as the PublicKey ones, applied to
		/// client.GetServerCertificate(). This one reads NotAfter.
		/// </summary>
		public string GetPrivateKeyText()
		{
			return this.client.GetServerCertificate().GetNotAfter();
		}

		/// <summary>
		/// Reads GetPublicBytes, while SetPrivateKeyBytes writes through SetKeyData.
		/// </summary>
		public byte[] GetPrivateKeyBytes()
		{
			return this.client.GetServerCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Clones data before SetKeyData; null passes through.
		/// </summary>
		public void SetPrivateKeyBytes(byte[] data)
		{
			try
			{
				client.GetServerCertificate().SetKeyData(data != null ? ((byte[]) data.Clone()) : null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Stores the CopyRange slice; a non-PgpException for a bad range passes through.
		/// </summary>
		public void SetPrivateKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Converts text with StringHelper.GetBytes, without using the client's encoding name.
		/// </summary>
		public void SetPrivateKeyBytesFromText(string text)
		{
			try
			{
				client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(text));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads the holder's NotBefore.
		/// </summary>
		public string GetPrivateKeyHash()
		{
			return this.client.GetServerCertificate().GetNotBefore();
		}

		/// <summary>
		/// Reads ExtKeyUsage, the field SetPrivateKeyFile writes.
		/// </summary>
		public string GetPrivateKeyFingerprint()
		{
			return this.client.GetServerCertificate().GetExtKeyUsage();
		}

		/// <summary>
		/// Writes ExtKeyUsage, read back by GetPrivateKeyFingerprint.
		/// </summary>
		public void SetPrivateKeyFile(string value)
		{
			try
			{
				client.GetServerCertificate().SetExtKeyUsage(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads the holder's Md5Fingerprint.
		/// </summary>
		public string GetPrivateKeyFormat()
		{
			return this.client.GetServerCertificate().GetMd5Fingerprint();
		}

		/// <summary>
		/// Reads the holder's CommonName.
		/// </summary>
		public string GetPrivateKeyComment()
		{
			return this.client.GetServerCertificate().GetCommonName();
		}

		/// <summary>
		/// Returns the GetPrivateKeyExport() result.
		/// </summary>
		public string GetPrivateKeyAlgorithm()
		{
			return this.client.GetServerCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns HasPrivateKey() for the holder behind GetServerCertificate.
		/// </summary>
		public bool IsPrivateKeyValid()
		{
			return this.client.GetServerCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Reads PrivateKeyInfo.
		/// </summary>
		public string GetPrivateKeyAlias()
		{
			return this.client.GetServerCertificate().GetPrivateKeyInfo();
		}

		/// <summary>
		/// Reads PrivateKeyExportXml.
		/// </summary>
		public string GetPrivateKeyLabel()
		{
			return this.client.GetServerCertificate().GetPrivateKeyExportXml();
		}

		/// <summary>
		/// Reads KeyAlgorithmName, while the setter below writes through SetStorePasswordIfOpen.
		/// </summary>
		public string GetPrivateKeyDigest()
		{
			return this.client.GetServerCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Forwards to SetStorePasswordIfOpen on the current holder.
		/// </summary>
		public void SetPrivateKeyDigest(string value)
		{
			try
			{
				client.GetServerCertificate().SetStorePasswordIfOpen(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the holder's Version.
		/// </summary>
		public int GetPrivateKeyLength()
		{
			return this.client.GetServerCertificate().GetVersion();
		}

		/// <summary>
		/// Reads the holder's SerialNumber.
		/// </summary>
		public string GetPrivateKeyUsage()
		{
			return this.client.GetServerCertificate().GetSerialNumber();
		}

		/// <summary>
		/// Reads the holder's Signature.
		/// </summary>
		public string GetPrivateKeyOwner()
		{
			return this.client.GetServerCertificate().GetSignature();
		}

		/// <summary>
		/// Reads CertData, written by the SetPrivateKeyData variants.
		/// </summary>
		public byte[] GetPrivateKeyData()
		{
			return this.client.GetServerCertificate().GetCertData();
		}

		/// <summary>
		/// Clones data before storing it as CertData.
		/// </summary>
		public void SetPrivateKeyData(byte[] data)
		{
			try
			{
				client.GetServerCertificate().SetCertData(data != null ? ((byte[]) data.Clone()) : null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Stores the CopyRange slice as CertData.
		/// </summary>
		public void SetPrivateKeyDataRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Stores StringHelper.GetBytes(text) as CertData.
		/// </summary>
		public void SetPrivateKeyDataFromText(string text)
		{
			try
			{
				client.GetServerCertificate().SetCertData(StringHelper.GetBytes(text));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads StorePassword, the field SetPrivateKeyKind writes.
		/// </summary>
		public string GetPrivateKeyKind()
		{
			return this.client.GetServerCertificate().GetStorePassword();
		}

		/// <summary>
		/// Writes StorePassword on the current holder.
		/// </summary>
		public void SetPrivateKeyKind(string value)
		{
			try
			{
				client.GetServerCertificate().SetStorePassword(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the StoreType code named by GetPrivateKeyKindName.
		/// </summary>
		public int GetPrivateKeyKindCode()
		{
			return client.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Same table as GetPublicKeyKindName; for example 14 returns "PPKFILE", and 23 leads to a
		/// CryptoException.
		/// </summary>
		public string GetPrivateKeyKindName()
		{
			try
			{
				int value = GetPrivateKeyKindCode();
				switch (value)
				{
					case 0:
						return "USER";

					case 1:
						return "MACHINE";

					case 2:
						return "PFXFILE";

					case 3:
						return "PFXBLOB";

					case 4:
						return "JKSFILE";

					case 5:
						return "JKSBLOB";

					case 6:
						return "PEMKEY_FILE";

					case 7:
						return "PEMKEY_BLOB";

					case 8:
						return "PUBLIC_KEY_FILE";

					case 9:
						return "PUBLIC_KEY_BLOB";

					case 10:
						return "SSHPUBLIC_KEY_BLOB";

					case 11:
						return "P7BFILE";

					case 12:
						return "P7BBLOB";

					case 13:
						return "SSHPUBLIC_KEY_FILE";

					case 14:
						return "PPKFILE";

					case 15:
						return "PPKBLOB";

					case 16:
						return "XMLFILE";

					case 17:
						return "XMLBLOB";

					case 18:
						return "JWKFILE";

					case 19:
						return "JWKBLOB";

					case 20:
						return "SECURITY_KEY";

					case 21:
						return "BCFKSFILE";

					case 22:
						return "BCFKSBLOB";

					case 99:
						return "AUTO";
				}

				throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Stores the code unchecked; only GetPrivateKeyKindName rejects values outside its table.
		/// </summary>
		public void SetPrivateKeyKindCode(int value)
		{
			try
			{
				client.GetServerCertificate().SetStoreType(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Case-insensitive; for example "Auto" becomes "AUTO" and sets 99.
		/// </summary>
		public void SetPrivateKeyKindName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "USER":
						SetPrivateKeyKindCode(0);
						break;

					case "MACHINE":
						SetPrivateKeyKindCode(1);
						break;

					case "PFXFILE":
						SetPrivateKeyKindCode(2);
						break;

					case "PFXBLOB":
						SetPrivateKeyKindCode(3);
						break;

					case "JKSFILE":
						SetPrivateKeyKindCode(4);
						break;

					case "JKSBLOB":
						SetPrivateKeyKindCode(5);
						break;

					case "PEMKEY_FILE":
						SetPrivateKeyKindCode(6);
						break;

					case "PEMKEY_BLOB":
						SetPrivateKeyKindCode(7);
						break;

					case "PUBLIC_KEY_FILE":
						SetPrivateKeyKindCode(8);
						break;

					case "PUBLIC_KEY_BLOB":
						SetPrivateKeyKindCode(9);
						break;

					case "SSHPUBLIC_KEY_BLOB":
						SetPrivateKeyKindCode(10);
						break;

					case "P7BFILE":
						SetPrivateKeyKindCode(11);
						break;

					case "P7BBLOB":
						SetPrivateKeyKindCode(12);
						break;

					case "SSHPUBLIC_KEY_FILE":
						SetPrivateKeyKindCode(13);
						break;

					case "PPKFILE":
						SetPrivateKeyKindCode(14);
						break;

					case "PPKBLOB":
						SetPrivateKeyKindCode(15);
						break;

					case "XMLFILE":
						SetPrivateKeyKindCode(16);
						break;

					case "XMLBLOB":
						SetPrivateKeyKindCode(17);
						break;

					case "JWKFILE":
						SetPrivateKeyKindCode(18);
						break;

					case "JWKBLOB":
						SetPrivateKeyKindCode(19);
						break;

					case "SECURITY_KEY":
						SetPrivateKeyKindCode(20);
						break;

					case "BCFKSFILE":
						SetPrivateKeyKindCode(21);
						break;

					case "BCFKSBLOB":
						SetPrivateKeyKindCode(22);
						break;

					case "AUTO":
						SetPrivateKeyKindCode(99);
						break;

					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}

			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads SubjectNameText, while SetPrivateKeySerial writes KeyAlias.
		/// </summary>
		public string GetPrivateKeySerial()
		{
			return this.client.GetServerCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// Forwards to SetKeyAlias on the current holder.
		/// </summary>
		public void SetPrivateKeySerial(string value)
		{
			try
			{
				client.GetServerCertificate().SetKeyAlias(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads SubjectAltNames.
		/// </summary>
		public string GetPrivateKeyNote()
		{
			return this.client.GetServerCertificate().GetSubjectAltNames();
		}

		/// <summary>
		/// Reads SubjectKeyHash.
		/// </summary>
		public string GetPrivateKeyTag()
		{
			return this.client.GetServerCertificate().GetSubjectKeyHash();
		}

		/// <summary>
		/// Reads SubjectText.
		/// </summary>
		public string GetPrivateKeyScope()
		{
			return this.client.GetServerCertificate().GetSubjectText();
		}

		/// <summary>
		/// Reads IssuerHash.
		/// </summary>
		public string GetPrivateKeyVersion()
		{
			return this.client.GetServerCertificate().GetIssuerHash();
		}

		/// <summary>
		/// Reads KeyUsageName, the field SetPrivateKeyRevision writes.
		/// </summary>
		public string GetPrivateKeyRevision()
		{
			return this.client.GetServerCertificate().GetKeyUsageName();
		}

		/// <summary>
		/// Writes KeyUsageName on the current holder.
		/// </summary>
		public void SetPrivateKeyRevision(string value)
		{
			try
			{
				client.GetServerCertificate().SetKeyUsageName(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads KeyUsageFlags, the field SetPrivateKeyFlags writes.
		/// </summary>
		public int GetPrivateKeyFlags()
		{
			return this.client.GetServerCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Writes KeyUsageFlags with no bit check in this class.
		/// </summary>
		public void SetPrivateKeyFlags(int value)
		{
			try
			{
				client.GetServerCertificate().SetKeyUsageFlags(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads SignatureAlgorithm.
		/// </summary>
		public string GetPrivateKeyStatus()
		{
			return this.client.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Each getter from here to GetHostKeyStatus reads the object returned by
		/// client.GetPeerCertificate(). No method in this class replaces that object; only its
		/// fields are set.
		/// </summary>
		public string GetHostKeyText()
		{
			// Reads through client.GetRemoteCertificate(), with the same field mapping as the
			// PublicKey accessors; this one returns NotAfter.
			return this.client.GetRemoteCertificate().GetNotAfter();
		}

		public byte[] GetHostKeyBytes()
		{
			// Reads GetPublicBytes, while SetHostKeyBytes writes through SetKeyData.
			return this.client.GetRemoteCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Clones data before SetKeyData on the GetRemoteCertificate holder; null passes through.
		/// </summary>
		public void SetHostKeyBytes(byte[] data)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData(data != null ? ((byte[]) data.Clone()) : null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Stores the CopyRange slice; exceptions from CopyRange that are not PgpException pass
		/// through.
		/// </summary>
		public void SetHostKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Stores StringHelper.GetBytes(text) through SetKeyData.
		/// </summary>
		public void SetHostKeyBytesFromText(string text)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(text));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads NotBefore.
		/// </summary>
		public string GetHostKeyHash()
		{
			return this.client.GetRemoteCertificate().GetNotBefore();
		}

		/// <summary>
		/// Reads ExtKeyUsage, the field SetHostKeyFile writes.
		/// </summary>
		public string GetHostKeyFingerprint()
		{
			return this.client.GetRemoteCertificate().GetExtKeyUsage();
		}

		/// <summary>
		/// Writes ExtKeyUsage on the GetRemoteCertificate holder.
		/// </summary>
		public void SetHostKeyFile(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetExtKeyUsage(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads Md5Fingerprint.
		/// </summary>
		public string GetHostKeyFormat()
		{
			return this.client.GetRemoteCertificate().GetMd5Fingerprint();
		}

		/// <summary>
		/// Reads CommonName.
		/// </summary>
		public string GetHostKeyComment()
		{
			return this.client.GetRemoteCertificate().GetCommonName();
		}

		/// <summary>
		/// Returns the GetPrivateKeyExport() result.
		/// </summary>
		public string GetHostKeyAlgorithm()
		{
			return this.client.GetRemoteCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns HasPrivateKey() for the GetRemoteCertificate holder.
		/// </summary>
		public bool IsHostKeyValid()
		{
			return this.client.GetRemoteCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Reads PrivateKeyInfo.
		/// </summary>
		public string GetHostKeyAlias()
		{
			return this.client.GetRemoteCertificate().GetPrivateKeyInfo();
		}

		/// <summary>
		/// Reads PrivateKeyExportXml.
		/// </summary>
		public string GetHostKeyLabel()
		{
			return this.client.GetRemoteCertificate().GetPrivateKeyExportXml();
		}

		/// <summary>
		/// Reads KeyAlgorithmName, while the setter below writes through SetStorePasswordIfOpen.
		/// </summary>
		public string GetHostKeyDigest()
		{
			return this.client.GetRemoteCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Forwards to SetStorePasswordIfOpen on the GetRemoteCertificate holder.
		/// </summary>
		public void SetHostKeyDigest(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns Version.
		/// </summary>
		public int GetHostKeyLength()
		{
			return this.client.GetRemoteCertificate().GetVersion();
		}

		/// <summary>
		/// Reads SerialNumber.
		/// </summary>
		public string GetHostKeyUsage()
		{
			return this.client.GetRemoteCertificate().GetSerialNumber();
		}

		/// <summary>
		/// Reads Signature.
		/// </summary>
		public string GetHostKeyOwner()
		{
			return this.client.GetRemoteCertificate().GetSignature();
		}

		/// <summary>
		/// Reads CertData, written by the SetHostKeyData variants.
		/// </summary>
		public byte[] GetHostKeyData()
		{
			return this.client.GetRemoteCertificate().GetCertData();
		}

		/// <summary>
		/// Clones data before storing it as CertData.
		/// </summary>
		public void SetHostKeyData(byte[] data)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData(data != null ? ((byte[]) data.Clone()) : null);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Stores the CopyRange slice as CertData.
		/// </summary>
		public void SetHostKeyDataRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Stores StringHelper.GetBytes(text) as CertData.
		/// </summary>
		public void SetHostKeyDataFromText(string text)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(text));
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads StorePassword, the field SetHostKeyKind writes.
		/// </summary>
		public string GetHostKeyKind()
		{
			return this.client.GetRemoteCertificate().GetStorePassword();
		}

		/// <summary>
		/// Writes StorePassword on the GetRemoteCertificate holder.
		/// </summary>
		public void SetHostKeyKind(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetStorePassword(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the StoreType code named by GetHostKeyKindName.
		/// </summary>
		public int GetHostKeyKindCode()
		{
			return client.GetRemoteCertificate().GetStoreType();
		}

		/// <summary>
		/// Same table as the other two kind-name getters; for example 7 returns "PEMKEY_BLOB", and
		/// -1 leads to a CryptoException.
		/// </summary>
		public string GetHostKeyKindName()
		{
			try
			{
				int value = GetHostKeyKindCode();
				switch (value)
				{
					case 0:
						return "USER";

					case 1:
						return "MACHINE";

					case 2:
						return "PFXFILE";

					case 3:
						return "PFXBLOB";

					case 4:
						return "JKSFILE";

					case 5:
						return "JKSBLOB";

					case 6:
						return "PEMKEY_FILE";

					case 7:
						return "PEMKEY_BLOB";

					case 8:
						return "PUBLIC_KEY_FILE";

					case 9:
						return "PUBLIC_KEY_BLOB";

					case 10:
						return "SSHPUBLIC_KEY_BLOB";

					case 11:
						return "P7BFILE";

					case 12:
						return "P7BBLOB";

					case 13:
						return "SSHPUBLIC_KEY_FILE";

					case 14:
						return "PPKFILE";

					case 15:
						return "PPKBLOB";

					case 16:
						return "XMLFILE";

					case 17:
						return "XMLBLOB";

					case 18:
						return "JWKFILE";

					case 19:
						return "JWKBLOB";

					case 20:
						return "SECURITY_KEY";

					case 21:
						return "BCFKSFILE";

					case 22:
						return "BCFKSBLOB";

					case 99:
						return "AUTO";
				}

				throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Stores the code unchecked on the GetRemoteCertificate holder.
		/// </summary>
		public void SetHostKeyKindCode(int value)
		{
			try
			{
				client.GetRemoteCertificate().SetStoreType(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Uses the same name table as SetPublicKeyKindName, writing to the object returned by
		/// client.GetPeerCertificate().
		/// </summary>
		public void SetHostKeyKindName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "USER":
						SetHostKeyKindCode(0);
						break;

					case "MACHINE":
						SetHostKeyKindCode(1);
						break;

					case "PFXFILE":
						SetHostKeyKindCode(2);
						break;

					case "PFXBLOB":
						SetHostKeyKindCode(3);
						break;

					case "JKSFILE":
						SetHostKeyKindCode(4);
						break;

					case "JKSBLOB":
						SetHostKeyKindCode(5);
						break;

					case "PEMKEY_FILE":
						SetHostKeyKindCode(6);
						break;

					case "PEMKEY_BLOB":
						SetHostKeyKindCode(7);
						break;

					case "PUBLIC_KEY_FILE":
						SetHostKeyKindCode(8);
						break;

					case "PUBLIC_KEY_BLOB":
						SetHostKeyKindCode(9);
						break;

					case "SSHPUBLIC_KEY_BLOB":
						SetHostKeyKindCode(10);
						break;

					case "P7BFILE":
						SetHostKeyKindCode(11);
						break;

					case "P7BBLOB":
						SetHostKeyKindCode(12);
						break;

					case "SSHPUBLIC_KEY_FILE":
						SetHostKeyKindCode(13);
						break;

					case "PPKFILE":
						SetHostKeyKindCode(14);
						break;

					case "PPKBLOB":
						SetHostKeyKindCode(15);
						break;

					case "XMLFILE":
						SetHostKeyKindCode(16);
						break;

					case "XMLBLOB":
						SetHostKeyKindCode(17);
						break;

					case "JWKFILE":
						SetHostKeyKindCode(18);
						break;

					case "JWKBLOB":
						SetHostKeyKindCode(19);
						break;

					case "SECURITY_KEY":
						SetHostKeyKindCode(20);
						break;

					case "BCFKSFILE":
						SetHostKeyKindCode(21);
						break;

					case "BCFKSBLOB":
						SetHostKeyKindCode(22);
						break;

					case "AUTO":
						SetHostKeyKindCode(99);
						break;

					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}

			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Reads SubjectNameText, while SetHostKeySerial writes KeyAlias.
		/// </summary>
		public string GetHostKeySerial()
		{
			return this.client.GetRemoteCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// Forwards to SetKeyAlias on the GetRemoteCertificate holder.
		/// </summary>
		public void SetHostKeySerial(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyAlias(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads SubjectAltNames.
		/// </summary>
		public string GetHostKeyNote()
		{
			return this.client.GetRemoteCertificate().GetSubjectAltNames();
		}

		/// <summary>
		/// Reads SubjectKeyHash.
		/// </summary>
		public string GetHostKeyTag()
		{
			return this.client.GetRemoteCertificate().GetSubjectKeyHash();
		}

		/// <summary>
		/// Reads SubjectText.
		/// </summary>
		public string GetHostKeyScope()
		{
			return this.client.GetRemoteCertificate().GetSubjectText();
		}

		/// <summary>
		/// Reads IssuerHash.
		/// </summary>
		public string GetHostKeyVersion()
		{
			return this.client.GetRemoteCertificate().GetIssuerHash();
		}

		/// <summary>
		/// Reads KeyUsageName, the field SetHostKeyRevision writes.
		/// </summary>
		public string GetHostKeyRevision()
		{
			return this.client.GetRemoteCertificate().GetKeyUsageName();
		}

		/// <summary>
		/// Writes KeyUsageName on the GetRemoteCertificate holder.
		/// </summary>
		public void SetHostKeyRevision(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyUsageName(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads KeyUsageFlags, the field SetHostKeyFlags writes.
		/// </summary>
		public int GetHostKeyFlags()
		{
			return this.client.GetRemoteCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Writes KeyUsageFlags with no bit check in this class.
		/// </summary>
		public void SetHostKeyFlags(int value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyUsageFlags(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Reads SignatureAlgorithm.
		/// </summary>
		public string GetHostKeyStatus()
		{
			return this.client.GetRemoteCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reads StartByte as a long through a TransferBase cast, so the value is not narrowed.
		/// </summary>
		public long GetMaxBytes()
		{
			return ((TransferBase)this.client).GetStartByte();
		}

		/// <summary>
		/// Forwards the long unchanged to client.SetStartByte, with no range check in this class.
		/// </summary>
		public void SetMaxBytes(long value)
		{
			try
			{
				client.SetStartByte(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns client.GetTimeoutSeconds(), which starts at 60 from the constructor.
		/// </summary>
		public int GetBufferSize()
		{
			return this.client.GetTimeoutSeconds();
		}

		/// <summary>
		/// Replaces the 60 set in the constructor, with no range check on this side.
		/// </summary>
		public void SetBufferSize(int value)
		{
			try
			{
				this.client.SetTimeoutSeconds(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns client.GetUseHttps(), the flag SetCompressionEnabled writes.
		/// </summary>
		public bool IsCompressionEnabled()
		{
			return this.client.GetUseHttps();
		}

		/// <summary>
		/// Forwards to client.SetUseHttps, read back by IsCompressionEnabled.
		/// </summary>
		public void SetCompressionEnabled(bool value)
		{
			try
			{
				this.client.SetUseHttps(value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Passes the pair to client.AddCookie, so nothing is stored in this class.
		/// </summary>
		public void SetTextOption(string name, string value)
		{
			try
			{
				this.client.AddCookie(name, value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Passes name and the int to client.SendEncoded.
		/// </summary>
		public void SetNumberOption(string name, int value)
		{
			try
			{
				this.client.SendEncoded(name, value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Passes the pair to client.AddMetadata; whether it lands in the collection that the
		/// filter methods read through GetMetadata is decided by the client.
		/// </summary>
		public void SetAliasOption(string name, string value)
		{
			try
			{
				this.client.AddMetadata(name, value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Calls client.CompareIgnoreCase with the pair, and any value that call returns is
		/// discarded.
		/// </summary>
		public void SetPathOption(string name, string value)
		{
			try
			{
				this.client.CompareIgnoreCase(name, value);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Forwards name to client.AppendBlock.
		/// </summary>
		public void DeleteRemote(string name)
		{
			try
			{
				this.client.AppendBlock(name);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Forwards name, offset and length unchanged to client.ClearPages.
		/// </summary>
		public void SetRemoteRange(string name, long offset, long length)
		{
			try
			{
				this.client.ClearPages(name, offset, length);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Calls ApplyConfig through a SecurityProvider cast and returns its string, unlike
		/// SetUserName's TransferBase call, which returns nothing here.
		/// </summary>
		public string ExecuteCommand(string command)
		{
			try
			{
				return ((SecurityProvider)client).ApplyConfig(command);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Returns the string from client.StartCopy with the three arguments in the same order.
		/// </summary>
		public string Transform(string name, string source, string options)
		{
			try
			{
				return client.StartCopy(name, source, options);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		
		/// <summary>
		/// Forwards name, kind and size to client.CreateBlob with no checks on this side.
		/// </summary>
		public void WriteRemote(string name, int kind, long size)
		{
			try
			{
				client.CreateBlob(name, kind, size);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Forwards to client.CreateContainer with no arguments, so what it creates depends on
		/// settings made earlier, such as SetRootDirectory.
		/// </summary>
		public void Flush()
		{
			try
			{
				client.CreateContainer();
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns the string from client.CreateSnapshot(name).
		/// </summary>
		public string ReadRemote(string name)
		{
			try
			{
				return client.CreateSnapshot(name);
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Forwards name and mode to client.WriteIntAttribute.
		/// </summary>
		public void SetRemoteMode(string name, int mode)
		{
		    try
		    {
				client.WriteIntAttribute(name, mode);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards to client.DeleteContainer; it does not dispose the client, so the instance
		/// stays usable afterwards, unlike after Dispose.
		/// </summary>
		public void Close()
		{
			try
			{
				client.DeleteContainer();
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Forwards name to client.DownloadBlob; the destination is whatever DownloadStream set
		/// earlier, if anything.
		/// </summary>
		public void MoveRemote(string name)
		{
			try
			{
				client.DownloadBlob(name);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Forwards name to client.FetchAttributes.
		/// </summary>
		public void RemoveRemote(string name)
		{
			try
			{
				client.FetchAttributes(name);
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Unlike the other plain getters, this one wraps PgpException, because
		/// client.GetPublicAccess() can raise it.
		/// </summary>
		public int GetRemoteCount()
		{
			try
			{
				return client.GetPublicAccess();
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}
		}

		/// <summary>
		/// Forwards to client.FetchContainerAttributes; this does not reset any state in this
		/// class.
		/// </summary>
		public void Reset()
		{
			try
			{
				client.FetchContainerAttributes();
				
			}
			catch (PgpException exc)
			{
				throw new CryptoException(exc);
			}

		}

		/// <summary>
		/// Returns client.GetSharedAccessSignatureUri with name, permissions, start and expiry
		/// passed in that order.
		/// </summary>
		public string Lookup(string name, string permissions, string start, string expiry)
		{
		    try
		    {
				return client.GetSharedAccessSignatureUri(name, permissions, start, expiry);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards name and target to client.ReservedOperation.
		/// </summary>
		public void CopyRemote(string name, string target)
		{
		    try
		    {
				client.ReservedOperation(name, target);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards to client.Interrupt with no arguments.
		/// </summary>
		public void Commit()
		{
		    try
		    {
				client.Interrupt();
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards the four arguments to client.PerformLeaseAction in the same order, with no
		/// check on action or duration.
		/// </summary>
		public void CreateRemote(string name, int action, string leaseId, int duration)
		{
		    try
		    {
				client.PerformLeaseAction(name, action, leaseId, duration);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards to client.ListBlobs.
		/// </summary>
		public void Connect()
		{
		    try
		    {
				client.ListBlobs();
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards name and mode to client.PutBlockList.
		/// </summary>
		public void OpenRemote(string name, int mode)
		{
		    try
		    {
				client.PutBlockList(name, mode);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards to client.ListContainers.
		/// </summary>
		public void Disconnect()
		{
		    try
		    {
				client.ListContainers();
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards name to client.ListPageRanges; the results, if stored, are read through
		/// BlockCount, GetBlockSize and GetBlockOffset.
		/// </summary>
		public void MakeDirectory(string name)
		{
            try
            {
				client.ListPageRanges(name);
			}
        catch (PgpException exc)
            {
                throw new CryptoException(exc);
            }

		}

		/// <summary>
		/// Returns the string from client.StageBlock(name, blockId).
		/// </summary>
		public string ResolvePath(string name, string blockId)
		{
		    try
		    {
				return client.StageBlock(name, blockId);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards name and the block list string to client.CommitBlocks.
		/// </summary>
		public void SetRemoteOwner(string name, string blockList)
		{
            try
            {
                client.CommitBlocks(name, blockList);

            }
                catch (PgpException exc)
                {
                    throw new CryptoException(exc);
                }

		}

		/// <summary>
		/// Forwards name and offset to client.WritePages.
		/// </summary>
		public void SetRemoteSize(string name, long offset)
		{
		    try
		    {
				client.WritePages(name, offset);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards to client.Reset; this class's own Reset calls FetchContainerAttributes instead.
		/// </summary>
		public void Sync()
		{
		    try
		    {
				client.Reset();
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards the three strings to client.SendFormatted in order.
		/// </summary>
		public void SetRemoteAttributes(string name, string first, string second)
		{
            try
            {
                client.SendFormatted(name, first, second);
                
            }
                catch (PgpException exc)
                {
                    throw new CryptoException(exc);
                }

		}

		/// <summary>
		/// Forwards the int to client.SetContainerAcl.
		/// </summary>
		public void SetRemoteLimit(int value)
		{
            try
            {
                client.SetContainerAcl(value);
                
            }
                catch (PgpException exc)
                {
                    throw new CryptoException(exc);
                }

		}

		/// <summary>
		/// Casts the Stream to ByteStream2, so any other Stream type throws an unwrapped
		/// InvalidCastException; a null stream passes the cast as null.
		/// </summary>
		public void UploadStream(Stream stream)
		{
		    try
		    {
				client.SetUploadSource2((ByteStream2)stream);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Same cast rule as UploadStream, with the result handed to client.SetDownloadTarget.
		/// </summary>
		public void DownloadStream(Stream stream)
		{
		    try
		    {
				client.SetDownloadTarget((ByteStream2)stream);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards name to client.UndeleteBlob.
		/// </summary>
		public void Upload(string name)
		{
		    try
		    {
				client.UndeleteBlob(name);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards name to client.SetBlobProperties.
		/// </summary>
		public void Download(string name)
		{
		    try
		    {
				client.SetBlobProperties(name);
			}
		catch (PgpException exc)
		    {
		        throw new CryptoException(exc);
		    }

		}

		/// <summary>
		/// Forwards name to client.SetContainerMetadata.
		/// </summary>
		public void Fetch(string name)
		{
            try
            {
                client.SetContainerMetadata(name);
                
            }
                catch (PgpException exc)
                {
                    throw new CryptoException(exc);
                }

		}

		/// <summary>
		/// Forwards the four arguments to client.SetPageProperties in the same order.
		/// </summary>
		public void SetRemoteChunk(string name, long size, int action, long sequence)
		{
            try
            {
                client.SetPageProperties(name, size, action, sequence);
                
            }
                catch (PgpException exc)
                {
                    throw new CryptoException(exc);
                }

		}

		

		/// <summary>
		/// Callback relays: each one is virtual so a subclass can override it, and each passes its
		/// arguments unchanged to one handler method when handler is set, doing nothing otherwise.
		/// This one goes to HandleRequest.
		/// </summary>
		public virtual void OnSessionStarted(string name, string path, int code, string type, long size, string created, string modified, string tag, string state, bool isLocked, bool isDeleted, int kind)
		{
			if (handler != null)
				handler.HandleRequest(name, path, code, type, size, created, modified, tag, state, isLocked, isDeleted, kind);
		}

		
		/// <summary>
		/// Relays text, offset and length to HandleRange.
		/// </summary>
		public virtual void OnDataReceived(string text, int offset, int length)
		{
			if (handler != null)
				handler.HandleRange(text, offset, length);
		}

		/// <summary>
		/// Relays the five values to HandleOption.
		/// </summary>
		public virtual void OnAuthenticated(string name, string value, string detail, bool accepted, int code)
		{
			if (handler != null)
				handler.HandleOption(name, value, detail, accepted, code);
		}

		/// <summary>
		/// Relays count to HandleCode.
		/// </summary>
		public virtual void ForwardCount(int count)
		{
			if (handler != null)
				handler.HandleCode(count);
		}

		
		/// <summary>
		/// Relays code and text to HandleMessage.
		/// </summary>
		public virtual void WriteTokenCode(int code, string text)
		{
			if (handler != null)
				handler.HandleMessage(code, text);
		}

		
		/// <summary>
		/// The flags array is passed by reference, so values the handler writes into it are visible
		/// to whoever called this method.
		/// </summary>
		public virtual void ReportBits(int first, int second, bool[] flags)
		{
			if (handler != null)
				handler.HandleFlags(first, second, flags);
		}

		/// <summary>
		/// Relays the pair to HandlePair.
		/// </summary>
		public virtual void ReportPair(string name, string value)
		{
			if (handler != null)
				handler.HandlePair(name, value);
		}

		
		/// <summary>
		/// Relays the code and both strings to HandleField.
		/// </summary>
		public virtual void ForwardTriple(int code, string first, string second)
		{
			if (handler != null)
				handler.HandleField(code, first, second);
		}

		
		/// <summary>
		/// Relays the five strings to HandleRecord.
		/// </summary>
		public virtual void OnCertificateReceived(string encoded, string subject, string issuer, string status, string extra)
		{
			if (handler != null)
				handler.HandleRecord(encoded, subject, issuer, status, extra);
		}

		/// <summary>
		/// Relays text to HandleName, while ForwardMessage below sends its text to HandleKey.
		/// </summary>
		public virtual void OnMessage(string text)
		{
			if (handler != null)
				handler.HandleName(text);
		}


		/// <summary>
		/// Relays direction, done, total and percent to HandleSpan, with no recomputation of
		/// percent here.
		/// </summary>
		public virtual void ForwardRange(int direction, long done, long total, int percent)
		{
			if (handler != null)
				handler.HandleSpan(direction, done, total, percent);
		}

		/// <summary>
		/// Both data and accept are arrays passed by reference, so a handler that sets entries in
		/// accept changes the caller's array.
		/// </summary>
		public virtual void ForwardBlob(byte[] data, string subject, string issuer, string status, bool[] accept)
		{
			if (handler != null)
				handler.HandleBlock(data, subject, issuer, status, accept);
		}

		/// <summary>
		/// Relays text to HandleKey.
		/// </summary>
		public virtual void ForwardMessage(string text)
		{
			if (handler != null)
				handler.HandleKey(text);
		}

		
		/// <summary>
		/// Relays value to HandleStatus.
		/// </summary>
		public virtual void ForwardLimit(int value)
		{
			if (handler != null)
				handler.HandleStatus(value);
		}

		
		/// <summary>
		/// Passes data without copying, so the handler sees the caller's buffer along with its
		/// offset and length.
		/// </summary>
		public virtual void ForwardChunk(int direction, long offset, int length, byte[] data)
		{
			if (handler != null)
				handler.HandleBuffer(direction, offset, length, data);
		}
	}
}
