/*
 * Wraps one TarArchive and exposes its settings, entry list and operations through get and set
 * methods. Setters and operations forward one call to the archive and rewrap a PgpException as a
 * CryptoException, while getters and the list-editing methods forward without a try block.
 * Per-entry accessors take an index into archive.GetEntries() and cast that element to TarEntry.
 * Span events that reach this object through ISpanReader are relayed to an optional ItemListener.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class ItemSet : ArchiveReporter, ISpanReader, System.IDisposable
	{
		/// <summary>
		/// Null after Dispose or if the TarArchive constructor threw; every accessor dereferences
		/// it.
		/// </summary>
		private TarArchive archive;
		/// <summary>
		/// Optional; each ReadSpan relay checks it before forwarding.
		/// </summary>
		private ItemListener listener;


		#region Constructors

		public ItemSet()
			: this((ItemListener)null, (object)null)
		{
		}

		public ItemSet(ItemListener clb)
			: this(clb, (object)null)
		{
		}


		/// <summary>
		/// A null objParent makes this instance the parent passed to TarArchive, which also
		/// receives this instance as its first argument.
		/// </summary>
		public ItemSet(ItemListener clb, object objParent)
		{
			listener = clb;

			// A PgpException from any default is swallowed, so construction succeeds but the later
			// defaults may be skipped.
			try
			{
				archive = new TarArchive(this, (objParent == null)? (object)this : objParent);

				// Defaults: empty archive file, hash algorithm and base directory, with stream
				// enabled and subdirectory recursion on and gzip off.
				archive.SetArchiveFile("");
				archive.SetHashAlgorithm("");
				archive.SetBaseDirectory("");
				archive.SetStreamEnabled(true);
				archive.SetRecurseSubdirs(true);
				archive.SetGzip(false);
			}
			catch (PgpException)
			{
			}
		}

		#endregion // Constructors

        #region IDisposable implementation

		public void Dispose()
		{
			// Nulling the field makes a second Dispose a no-op.
			if (archive != null)
			{
				archive.Dispose();
				archive = null;
			}
		}

        #endregion //IDisposable implementation

		#region Client callbacks

		public void SetListener(ItemListener clb)
		{
			listener = clb;
		}


		#endregion // Client callbacks

		#region Propeties

		public string GetText()
		{
			return archive.GetArchiveFile();
		}


		public void SetText(string data)
		{
			try
			{
				archive.SetArchiveFile(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the archive's IsStreamEnabled result, a string, which reflects the setting
		/// SetSealed writes.
		/// </summary>
		public string GetValue()
		{
			return archive.IsStreamEnabled();
		}


		/// <summary>
		/// Writes the archive's hash algorithm setting, empty after construction.
		/// </summary>
		public void SetLabel(string data)
		{
			try
			{
				archive.SetHashAlgorithm(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Casts to ArchiveBase and reads the base directory, which is the value SetValue writes.
		/// </summary>
		public string ReadLabel()
		{
			return ((ArchiveBase)archive).GetBaseDirectory();
		}


		public void SetValue(string data)
		{
			try
			{
				archive.SetBaseDirectory(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		#region Collection Items

		/// <summary>
		/// List edits go straight to the entry list with no try block, so anything the list throws
		/// for a bad index propagates unwrapped.
		/// </summary>
		public void RemoveItemAt(int index)
		{
			archive.GetEntries().RemoveAt(index);
		}


		public void ClearItems()
		{
			archive.GetEntries().Clear();
		}


		/// <summary>
		/// Each Add variant builds a TarEntry with a different constructor and adds it to the entry
		/// list: empty, with a name, with a name and string, or with a name and a stream cast to
		/// ByteStream2.
		/// </summary>
		public void AddItem()
		{
			archive.GetEntries().Add(new TarEntry());
		}


		public void AddNamedItem(string name)
		{
			archive.GetEntries().Add(new TarEntry(name));
		}

		public void AddPair(string name, string value)
		{
			archive.GetEntries().Add(new TarEntry(name, value));
		}

		public void AddStreamItem(string name, System.IO.Stream value)
		{
			archive.GetEntries().Add(new TarEntry(name, (ByteStream2)value));
		}


		public int GetItemCount()
		{
			return archive.GetEntries().Count;
		}

		#region Collection Item

		/// <summary>
		/// Indexed accessors cast the entry at index to TarEntry, and as getters let any indexer or
		/// cast exception propagate unwrapped.
		/// </summary>
		public long GetItemNumber(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetLastModifiedTime();
		}


		/// <summary>
		/// Stores the long on the entry as its last-modified time.
		/// </summary>
		public void SetItemNumber(int index, long data)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetLastModifiedTime(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetItemText(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetEntryName();
		}


		public void SetItemText(int index, string data)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetEntryName(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetItemLength and GetItemOffset have no setters; they read the entry's declared size and
		/// GetSize respectively.
		/// </summary>
		public long GetItemLength(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetDeclaredSize();
		}

		public string GetItemName(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetFilePath();
		}


		public void SetItemName(int index, string data)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetFilePath(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public long GetItemOffset(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetSize();
		}

		public string GetItemTag(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetLinkName();
		}


		public void SetItemTag(int index, string data)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetLinkName(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		#region binary Item data

		public byte[] GetItemBytes(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetDataBytes();
		}


		/// <summary>
		/// Decodes with the archive's current encoding name, the same one SetPayloadText uses,
		/// while SetItemEncodedText converts through StringHelper.ToBytes.
		/// </summary>
		public string GetItemDecoded(int index)
		{
			try
			{
				return TextEncoder.GetString(((TarEntry)archive.GetEntries()[index]).GetDataBytes(), archive.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Clones the array so later changes by the caller do not reach the entry; a null array is
		/// passed on as null.
		/// </summary>
		public void SetItemBytes(int index, byte[] data)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetDataBytes(data != null? ((byte[]) data.Clone()) : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Stores the CopyRange result over data, offset and size, not the whole array.
		/// </summary>
		public void SetItemBytesRange(int index, byte[] data, int offset, int size)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetDataBytes(StringHelper.CopyRange(data, offset, size));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void SetItemEncodedText(int index, string strText)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetDataBytes(StringHelper.ToBytes(strText));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion // binary Item data

		/// <summary>
		/// The value string is read as the entry's mode string and written through SetPermissions.
		/// </summary>
		public string GetItemValue(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetModeString();
		}


		public void SetItemValue(int index, string data)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetPermissions(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetItemKey(int index)
		{
			return ((TarEntry)archive.GetEntries()[index]).GetMagic();
		}


		public void SetItemKey(int index, string data)
		{
			try
			{
				((TarEntry)archive.GetEntries()[index]).SetMagic(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion // Collection Item

		#endregion // Collection Items

		/// <summary>
		/// Reads IsWriteToFile through the ArchiveBase cast, while SetSealed writes
		/// SetStreamEnabled, the setting GetValue reads.
		/// </summary>
		public bool IsSealed()
		{
			return ((ArchiveBase)archive).IsWriteToFile();
		}


		public void SetSealed(bool data)
		{
			try
			{
				archive.SetStreamEnabled(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The compression flag is the archive's subdirectory recursion, on by default.
		/// </summary>
		public bool IsCompressed()
		{
			return archive.GetRecurseSubdirs();
		}


		public void SetCompressed(bool data)
		{
			try
			{
				archive.SetRecurseSubdirs(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		#region binary Payload
		/// <summary>
		/// The payload is loaded by LoadFromBytes; the Range and Text variants differ only in how
		/// the array is built.
		/// </summary>
		public void SetPayload(byte[] data)
		{
			try
			{
				archive.LoadFromBytes(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void SetPayloadRange(byte[] data, int offset, int size)
		{
			try
			{
				archive.LoadFromBytes(StringHelper.CopyRange(data, offset, size));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Encodes with the archive's encoding name at call time.
		/// </summary>
		public void SetPayloadText(string strText)
		{
			try
			{
				archive.LoadFromBytes(TextEncoder.GetBytes(strText, archive.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion // binary Payload

		/// <summary>
		/// The authenticated flag is the archive's gzip setting, off by default.
		/// </summary>
		public bool IsAuthenticated()
		{
			return archive.IsGzip();
		}


		public void SetAuthenticated(bool data)
		{
			try
			{
				archive.SetGzip(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion // Propeties

		#region Methods

		/// <summary>
		/// Each method below forwards to one archive call, such as Commit to RequestAbort and Flush
		/// to Test, and rewraps only a PgpException.
		/// </summary>
		public void Commit()
		{
			try
			{
				archive.RequestAbort();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void Associate(string name, string value)
		{
			try
			{
				archive.AppendFile(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void Finish()
		{
			try
			{
				archive.ValidateEntries();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public string Lookup(string strValue)
		{
			try
			{
				return archive.ApplyConfig(strValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void Register(string strValue)
		{
			try
			{
				archive.DeleteEntries(strValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void Attach(string strValue)
		{
			try
			{
				archive.Update(strValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void Flush()
		{
			try
			{
				archive.Test();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void Rename(string strValue)
		{
			try
			{
				archive.ProcessPatterns(strValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void Reset()
		{
			try
			{
				archive.ResetState();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void Rewind()
		{
			try
			{
				archive.BeginProcessing();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// LoadFrom and SaveTo cast the Stream to ByteStream2 before handing it over; exceptions
		/// other than PgpException, including one from the cast, are not rewrapped.
		/// </summary>
		public void LoadFrom(System.IO.Stream inputstream)
		{
			try
			{
				archive.SetSourceStream((ByteStream2)inputstream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void SaveTo(System.IO.Stream outputstream)
		{
			try
			{
				archive.SetOutputStream((ByteStream2)outputstream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion // Methods

		#region Messages

		#region MessageHandler methods

		/// <summary>
		/// Relays pass their arguments unchanged and in order, so the flags array reaches the
		/// listener as the same reference. A null listener drops the event.
		/// </summary>
		public virtual void ReadSpanFlags(int value, bool[] flags)
		{
			if (listener != null)
				listener.OnSpanFlags(value, flags);
		}


		public virtual void ReadSpanCode(int code)
		{
			if (listener != null)
				listener.OnSpanCode(code);
		}


		public virtual void ReadSpanEntry(string name, int first, int second, string text, bool[] flags)
		{
			if (listener != null)
				listener.OnSpanEntry(name, first, second, text, flags);
		}


		public virtual void ReadSpanList(string[] items, bool[] flags)
		{
			if (listener != null)
				listener.OnSpanList(items, flags);
		}


		public virtual void ReadSpanBlock(byte[] data, string text, long number, int code)
		{
			if (listener != null)
				listener.OnSpanBlock(data, text, number, code);
		}


		#endregion //MessageHandler methods

		#endregion // Messages
	}

} // end namespace
