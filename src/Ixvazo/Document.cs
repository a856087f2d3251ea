/*
 * Exposes one JarArchive through the IValueWriter and ISpanReader interfaces. The constructor
 * builds the archive and sets its defaults. The configuration accessors, the indexed list of
 * JarEntry items, and the append and write calls then all act on that single instance, and most of
 * them rethrow PgpException as CryptoException. Span events go the other way: the ReadSpan methods
 * hand them to an optional IFlagWriter observer. Dispose releases the archive and ends the
 * object's usable life.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class Document : IValueWriter, ISpanReader, IDisposable
	{
		/// <summary>
		/// Created in the constructor and set to null by Dispose. Every member that reads it
		/// afterwards dereferences null, so a disposed Document must not be used again.
		/// </summary>
		private JarArchive archive;
		/// <summary>
		/// May be null, and then the ReadSpan callbacks do nothing. SetObserver can replace it at
		/// any time.
		/// </summary>
		private IFlagWriter observer;
		/// <summary>
		/// Both shorter constructors chain to the three-argument one, passing null for the observer
		/// and owner they lack.
		/// </summary>
		public Document() : this(null)
		{
		}
		public Document(IFlagWriter observer) : this(observer, null)
		{
		}
		public Document(IFlagWriter observer, object owner)
		{
			this.observer = observer;
			try
			{
				// With no owner, the Document itself is passed as both of the archive's arguments.
				archive = new JarArchive(this, owner == null ? this : owner);
				// These settings run in order before the constructor returns, so a new Document
				// starts with them: empty strings for archive file, hash algorithm, base directory
				// and manifest, compression level 4, and streaming and subdirectory recursion
				// turned on.
				archive.SetArchiveFile("");
				archive.SetCompressionLevel(4);
				archive.SetHashAlgorithm("");
				((ArchiveBase)archive).SetBaseDirectory("");
				archive.SetManifest("");
				((ArchiveBase)archive).SetStreamEnabled(true);
				archive.SetRecurseSubdirs(true);
			}
			catch (PgpException)
			{
			}
		}
		/// <summary>
		/// Clearing the field after disposing makes a second Dispose call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (archive != null)
			{
				archive.Dispose();
				archive = null;
			}
		}
		public void SetObserver(IFlagWriter observer)
		{
			this.observer = observer;
		}
		public string GetText()
		{
			return archive.GetArchiveFile();
		}
		/// <summary>
		/// Only PgpException is converted to CryptoException here and in every setter below. Any
		/// other exception propagates unchanged.
		/// </summary>
		public void SetName(string name)
		{
			try
			{
				archive.SetArchiveFile(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetLevel()
		{
			return archive.IsReady();
		}
		public void SetLevel(int level)
		{
			try
			{
				archive.SetCompressionLevel(level);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetFormat()
		{
			return ((ArchiveBase)archive).IsStreamEnabled();
		}
		public void SetFormat(string format)
		{
			try
			{
				archive.SetHashAlgorithm(format);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetSeparator()
		{
			return ((ArchiveBase)archive).GetBaseDirectory();
		}
		public void SetSeparator(string separator)
		{
			try
			{
				((ArchiveBase)archive).SetBaseDirectory(separator);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The list methods work directly on the archive's entry collection without a try block. A
		/// bad index therefore surfaces as whatever that collection raises.
		/// </summary>
		public void RemoveItem(int index)
		{
			archive.GetEntries().RemoveAt(index);
		}
		public void ClearItems()
		{
			archive.GetEntries().Clear();
		}
		/// <summary>
		/// Every item added through these methods is a JarEntry. The indexed accessors below rely
		/// on this when they cast each entry back to JarEntry.
		/// </summary>
		public void AddEmptyItem()
		{
			archive.GetEntries().Add(new JarEntry());
		}
		public void AddNamedItem(string name)
		{
			archive.GetEntries().Add(new JarEntry(name));
		}
		public void AddNameValueItem(string name, string value)
		{
			archive.GetEntries().Add(new JarEntry(name, value));
		}
		/// <summary>
		/// The cast to ByteStream2 is evaluated before the JarEntry is constructed. If the cast
		/// throws, nothing is added to the list.
		/// </summary>
		public void AddStreamItem(string name, Stream stream)
		{
			archive.GetEntries().Add(new JarEntry(name, (ByteStream2)stream));
		}
		public int GetItemCount()
		{
			return archive.GetEntries().Count;
		}
		public long GetLongAt(int index)
		{
			return ((JarEntry)archive.GetEntries()[index]).GetLastModifiedTime();
		}
		/// <summary>
		/// The lookup, the cast and the update all sit inside the try, but an exception from them
		/// that is not a PgpException still escapes unwrapped.
		/// </summary>
		public void SetLongAt(int index, long value)
		{
			try
			{
				((JarEntry)archive.GetEntries()[index]).SetLastModifiedTime(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The entry name (GetStringAt and SetStringAt) and the file path (GetNameAt and SetNameAt)
		/// are separate properties of each JarEntry.
		/// </summary>
		public string GetStringAt(int index)
		{
			return ((JarEntry)archive.GetEntries()[index]).GetEntryName();
		}
		public void SetStringAt(int index, string value)
		{
			try
			{
				((JarEntry)archive.GetEntries()[index]).SetEntryName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public long GetAltLongAt(int index)
		{
			return ((JarEntry)archive.GetEntries()[index]).GetDeclaredSize();
		}
		public string GetNameAt(int index)
		{
			return ((JarEntry)archive.GetEntries()[index]).GetFilePath();
		}
		public void SetNameAt(int index, string name)
		{
			try
			{
				((JarEntry)archive.GetEntries()[index]).SetFilePath(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public long GetOffsetAt(int index)
		{
			return ((JarEntry)archive.GetEntries()[index]).GetSize();
		}
		public byte[] GetBytesAt(int index)
		{
			return ((JarEntry)archive.GetEntries()[index]).GetDataBytes();
		}
		public string GetDecodedAt(int index)
		{
			try
			{
				// Decodes with the same archive.GetEncodingName() value that AppendText uses to encode.
				return TextEncoder.GetString(((JarEntry)archive.GetEntries()[index]).GetDataBytes(), archive.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// A non-null array is cloned before it is stored, so later changes to the caller's array
		/// never reach the entry. Null is stored as null.
		/// </summary>
		public void SetBytesAt(int index, byte[] data)
		{
			try
			{
				((JarEntry)archive.GetEntries()[index]).SetDataBytes(data != null ? (byte[])data.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Unlike SetBytesAt, this stores the result of StringHelper.CopyRange applied to the given
		/// offset and length.
		/// </summary>
		public void SetBytesRangeAt(int index, byte[] data, int offset, int length)
		{
			try
			{
				((JarEntry)archive.GetEntries()[index]).SetDataBytes(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the text with StringHelper.GetBytes, not with the archive's encoding name that
		/// AppendText and GetDecodedAt use.
		/// </summary>
		public void SetTextBytesAt(int index, string text)
		{
			try
			{
				((JarEntry)archive.GetEntries()[index]).SetDataBytes(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public Stream GetStreamAt(int index)
		{
			return (Stream)((JarEntry)archive.GetEntries()[index]).GetDataSource();
		}
		public void SetStreamAt(int index, Stream stream)
		{
			try
			{
				((JarEntry)archive.GetEntries()[index]).SetDataSource((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// AppendBytes, AppendBytesRange and AppendText all end in archive.WriteRaw. They differ
		/// only in how they produce the bytes.
		/// </summary>
		public void AppendBytes(byte[] data)
		{
			try
			{
				archive.WriteRaw(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void AppendBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				archive.WriteRaw(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void AppendText(string text)
		{
			try
			{
				// Encodes with archive.GetEncodingName(), matching GetDecodedAt.
				archive.WriteRaw(TextEncoder.GetBytes(text, archive.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetValue()
		{
			return archive.GetManifest();
		}
		public void SetValue(string value)
		{
			try
			{
				archive.SetManifest(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public bool GetFlag()
		{
			return ((ArchiveBase)archive).IsWriteToFile();
		}
		public void SetFlag(bool value)
		{
			try
			{
				((ArchiveBase)archive).SetStreamEnabled(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public bool GetSwitch()
		{
			return ((ArchiveBase)archive).GetRecurseSubdirs();
		}
		public void SetSwitch(bool value)
		{
			try
			{
				archive.SetRecurseSubdirs(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Each member from here to AppendStream forwards one archive call, with the same
		/// PgpException wrapping and no other logic. The archive call decides the effect, not the
		/// wrapper's name.
		/// </summary>
		public void OpenBlock()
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
		public void Flush()
		{
			try
			{
				archive.Append();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void CloseBlock()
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
		public string Escape(string text)
		{
			try
			{
				return archive.ApplyConfig(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteRaw(string text)
		{
			try
			{
				archive.RemoveEntries(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteName(string name)
		{
			try
			{
				archive.Update(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteEnd()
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
		public void WriteString(string text)
		{
			try
			{
				archive.ProcessPatterns(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void WriteStart()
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
		public void WriteComma()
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
		/// WriteStream sets the archive's input stream and AppendStream sets its output stream. An
		/// InvalidCastException from the ByteStream2 cast passes through unwrapped.
		/// </summary>
		public void WriteStream(Stream stream)
		{
			try
			{
				archive.SetInputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void AppendStream(Stream stream)
		{
			try
			{
				archive.SetOutputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The ReadSpan methods are virtual so a subclass can intercept events. The base versions
		/// read the observer field at call time, so a SetObserver call applies to the next event.
		/// </summary>
		public virtual void ReadSpanFlags(int code, bool[] flags)
		{
			if (observer != null)
			{
				observer.OnBlockStart(code, flags);
			}
		}
		public virtual void ReadSpanCode(int code)
		{
			if (observer != null)
			{
				observer.OnIndent(code);
			}
		}
		public virtual void ReadSpanEntry(string name, int start, int end, string text, bool[] flags)
		{
			if (observer != null)
			{
				observer.OnNamedValue(name, start, end, text, flags);
			}
		}
		public virtual void ReadSpanList(string[] names, bool[] flags)
		{
			if (observer != null)
			{
				observer.OnNames(names, flags);
			}
		}
		public virtual void ReadSpanBlock(byte[] data, string name, long size, int code)
		{
			if (observer != null)
			{
				observer.OnBinaryValue(data, name, size, code);
			}
		}
	}
}
