/*
 * Exposes a GisbReceiver as a flat set of getters, setters and action methods, and passes two
 * callbacks on to an optional IBlobSender listener. The constructor creates the receiver, giving
 * it this object as its IKeyWriter, and sets six of its settings to start values. Every other
 * member then works on the receiver directly, on its header list from GetHeaders(), or on the
 * object returned by IsReady(). Value setters, FindRootValue and the action methods catch
 * PgpException and rethrow it wrapped in CryptoException. Getters and the header-list add, remove
 * and clear methods let exceptions pass unchanged. After Dispose the receiver field is null, so
 * any later call other than Dispose, SetListener or the two WriteKey methods ends in
 * NullReferenceException.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class DataBlobWrapper : IKeyWriter, System.IDisposable
	{

		/// <summary>
		/// Created once in the constructor and set to null by Dispose; every member except
		/// SetListener and the two WriteKey methods goes through it.
		/// </summary>
		private GisbReceiver receiver;
		/// <summary>
		/// Optional; while it is null, WriteKeyCode and WriteKeyBytes do nothing. SetListener can
		/// replace it at any time.
		/// </summary>
		private IBlobSender listener;

		/// <summary>
		/// Both shorter constructors end in the three-argument one, filling the missing listener
		/// and cookie with null.
		/// </summary>
		public DataBlobWrapper() : this((IBlobSender) null)
		{
		}
	
		public DataBlobWrapper(IBlobSender callback) : this(callback, null)
		{
		}
	
		public DataBlobWrapper(IBlobSender callback, object cookie)
		{
			listener = callback;
			// A PgpException from building or setting up the receiver is caught here and skips the
			// steps after the failing one; if the GisbReceiver constructor itself threw, receiver
			// stays null.
			try
			{
				// The receiver holds this object as its IKeyWriter; when no cookie is given, this
				// object is passed as the cookie as well.
				receiver = new GisbReceiver((IKeyWriter)this, (cookie != null) ? cookie : this);

				// Sets the same six receiver settings that SetRootName, SetRootLabel,
				// SetRootAddress, SetRootPolicy, SetRootHash and SetRootSubject change later: the
				// status text starts as "ok", the other five as empty strings.
				receiver.SetLogFileName("");
				receiver.SetReceiptSecurity("");
				receiver.SetRequestHeaders("");
				receiver.SetStatusText("ok");
				receiver.ApplyConfig("");
				receiver.SetTransactionId("");

			}
			catch (PgpException)
			{
			}
		}
	
		/// <summary>
		/// A second call does nothing, because the first one leaves receiver null.
		/// </summary>
		public void Dispose()
		{
			if (receiver != null)
			{
				receiver.Dispose();
				receiver = null;
			}
		}

		public void SetListener(IBlobSender callback) {
			listener = callback;
		}
	
		/// <summary>
		/// The header list holds EdiPartyInfo items at indexes 0 to GetItemCount() - 1; what
		/// happens outside that range is up to the list returned by GetHeaders().
		/// </summary>
		public void RemoveItemAt(int index)
		{
			receiver.GetHeaders().RemoveAt(index);
		}
	
		public void ClearItems()
		{
			receiver.GetHeaders().Clear();
		}
	
		/// <summary>
		/// Adds an EdiPartyInfo made with its parameterless constructor, to be filled later through
		/// SetItemText and SetItemLabel.
		/// </summary>
		public void AddEmptyItem()
		{
			receiver.GetHeaders().Add((object) new EdiPartyInfo());
		}
	
		public void AddItem(string identifier, string qualifier)
		{
			receiver.GetHeaders().Add((object) new EdiPartyInfo(identifier, qualifier));
		}
	
		public int GetItemCount()
		{
			return receiver.GetHeaders().Count;
		}
	
		/// <summary>
		/// Casts the stored item to EdiPartyInfo, so an item of another type placed in the list by
		/// other code makes the cast throw InvalidCastException.
		/// </summary>
		public string GetItemText(int index)
		{
			return ((EdiPartyInfo) receiver.GetHeaders()[index]).GetIdentifier();
		}
	
		public void SetItemText(int index, string value)
		{
			try
			{
				((EdiPartyInfo) receiver.GetHeaders()[index]).SetIdentifier(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		/// <summary>
		/// An item's identifier and qualifier are read and written separately here; only AddItem
		/// sets both in one step.
		/// </summary>
		public string GetItemLabel(int index)
		{
			return ((EdiPartyInfo) receiver.GetHeaders()[index]).GetQualifier();
		}
	
		public void SetItemLabel(int index, string value)
		{
			try
			{
	
				((EdiPartyInfo) receiver.GetHeaders()[index]).SetQualifier(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		/// <summary>
		/// These three texts are read-only here and come from the receiver's GetFromId,
		/// IsWindowsPlatform and GetDelay.
		/// </summary>
		public string GetLeadingText() {
			return receiver.GetFromId();
		}
	
		public string GetTrailingText() {
			return receiver.IsWindowsPlatform();
		}
	
		public string GetMiddleText() {
			return receiver.GetDelay();
		}
	
		/// <summary>
		/// Every blob member fetches receiver.IsReady() again on each call and works on the object
		/// it returns; none keeps it in a field.
		/// </summary>
		public byte[] GetBlobBytes()
		{
			return receiver.IsReady().GetContent();
		}
	
		public void SetBlobBytes(byte[] value)
		{
				try
				{
					// Clones the array, so later edits to the caller's array do not reach the
					// stored content; null is passed on as null.
					receiver.IsReady().SetContent((value != null) ? (byte[]) value.Clone() : null);
				}
				catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public void SetBlobSegment(byte[] value, int offset, int length)
		{
				try
				{
					// Stores what StringHelper.CopyRange returns for offset and length instead of
					// the whole array.
					receiver.IsReady().SetContent(StringHelper.CopyRange(value, offset, length));
				}
				catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public void SetBlobText(string text)
		{
			try
			{
				// Converts with StringHelper.GetBytes, which gets no encoding name, unlike the
				// root text setters below that use the receiver's GetEncodingName().
				receiver.IsReady().SetContent(StringHelper.GetBytes(text));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public string GetBlobName()
		{
			return receiver.IsReady().GetContentType();
		}
	
		public void SetBlobName(string value)
		{
			try
			{
				receiver.IsReady().SetContentType(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public string GetBlobInfo()
		{
			return receiver.IsReady().GetEncodingName();
		}
	
		public void SetBlobInfo(string value)
		{
			try
			{
				receiver.IsReady().SetEncoding(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		/// <summary>
		/// Returns the stored input source as a Stream; SetBlobStream accepts only streams that are
		/// ByteStream2.
		/// </summary>
		public Stream GetBlobStream()
		{
				return (Stream) receiver.IsReady().GetInputSource();
		}
	
		public void SetBlobStream(Stream stream)
		{
			try
			{
				// The explicit cast throws InvalidCastException for a Stream that is not a
				// ByteStream2; that is not a PgpException, so it leaves unwrapped. A null stream
				// passes the cast.
				receiver.IsReady().SetInputSource((ByteStream2) stream);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public string GetBlobFormat()
		{
			return receiver.IsReady().GetFileName();
		}
	
		public void SetBlobFormat(string value)
		{
			try
			{
				receiver.IsReady().SetFileNameFromParameter(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public Stream GetBlobOutputStream()
		{
				return (Stream) receiver.IsReady().GetOutputTarget();
		}
	
		public void SetBlobOutputStream(Stream stream)
		{
			try
			{
				receiver.IsReady().SetOutputTarget((ByteStream2) stream);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
			
		public string GetRootText() {
			return receiver.GetActiveThread();
		}
	
		public string GetRootName() {
			return receiver.StartTimeoutClock();
		}
	
		public void SetRootName(string value)
		{
			try
			{
				// The receiver's matching getter, GetLogFileName, is exposed as GetRootValue.
				receiver.SetLogFileName(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetRootValue()
		{
			return receiver.GetLogFileName();
		}	
	
		public byte[] GetRootBytes() {
			return receiver.GetPgpOutput();
		}
	
		public void SetRootBytes(byte[] value)
		{
			try
			{		
				// Unlike SetBlobBytes, this makes no Clone before passing the array on.
				receiver.SetPgpOutput(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public void SetRootSegment(byte[] value, int offset, int length)
		{
			try
			{		
				receiver.SetPgpOutput(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public void SetRootTextEncrypted(string text)
		{
			try
			{
				// Encodes with the receiver's current GetEncodingName(), so the same text can give
				// other bytes once that encoding changes; SetRootSignatureText and SetRootKeyText
				// encode the same way.
				receiver.SetPgpOutput(TextEncoder.GetBytes(text, receiver.GetEncodingName()));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetRootLabel()
		{
			return receiver.GetConfiguration();
		}

		public void SetRootLabel(string value)
		{
			try
			{
				receiver.SetReceiptSecurity(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public string GetRootFingerprint() {
			return receiver.GetReceiptReportType();
		}
	
		public byte[] GetRootSignature() {
			return receiver.GetRequestBytes();
		}
	
		public void SetRootSignature(byte[] value)
		{
			try
			{
				receiver.SetRequestBody(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public void SetRootSignatureSegment(byte[] value, int offset, int length)
		{
			try
			{
				receiver.SetRequestBody(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public void SetRootSignatureText(string text)
		{
			try
			{
				receiver.SetRequestBody(TextEncoder.GetBytes(text, receiver.GetEncodingName()));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}
	
		public string GetRootAddress() {
			return receiver.GetRequestHeaders();
		}
	
		public void SetRootAddress(string value)
		{
			try
			{
				receiver.SetRequestHeaders(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetRootPolicy()
		{
				return receiver.GetStatusText();
		}

		public void SetRootPolicy(string value)
		{
				try
				{
					receiver.SetStatusText(value);
				}
				catch (PgpException exception)
				{
					throw new CryptoException(exception);
				}
		}
	
		public byte[] GetRootData()
		{
				return receiver.GetResponseBytes();
		}
	
		public string GetRootAlgorithm()
		{
				return receiver.GetCharsetModeValue();
		}
	
		public byte[] GetRootKeyData()
		{
				return receiver.GetPgpBytes();
		}

		public void SetRootKeyData(byte[] value)
		{
				try
				{
					receiver.SetPgpBytes(value);
				}
				catch (PgpException exception)
				{
					throw new CryptoException(exception);
				}
		}
	
		public void SetRootKeySegment(byte[] value, int offset, int length)
		{
				try
				{
					receiver.SetPgpBytes(StringHelper.CopyRange(value, offset, length));
				}
				catch (PgpException exception)
				{
					throw new CryptoException(exception);
				}
		}
	
		public void SetRootKeyText(string text)
		{
				try
				{
					receiver.SetPgpBytes(TextEncoder.GetBytes(text, receiver.GetEncodingName()));
				}
				catch (PgpException exception)
				{
					throw new CryptoException(exception);
				}
		}
	
		public string GetRootHash()
		{
				return receiver.IsLegacyPlatformSecurity();
		}
	
		public void SetRootHash(string value)
		{
				try
				{
					receiver.ApplyConfig(value);
				}
				catch (PgpException exception)
				{
					throw new CryptoException(exception);
				}
		}
	
		public string GetRootSubject()
		{
				return receiver.GetTransactionId();
		}
	
		public void SetRootSubject(string value)
		{
			try
			{
				receiver.SetTransactionId(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Calls ApplyConfig through the SecurityProvider type and returns its string; SetRootHash
		/// calls ApplyConfig on the receiver directly and uses no result.
		/// </summary>
		public string FindRootValue(string key)
		{
			try
			{
				return ((SecurityProvider) receiver).ApplyConfig(key);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		/// <summary>
		/// Each of these seven action methods makes exactly one receiver call and only adds the
		/// exception wrapping; none of them checks state or call order first.
		/// </summary>
		public void ReleaseRoot()
		{
			try
			{
				receiver.BuildReceipt();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void CommitRoot()
		{
			try
			{
				receiver.ReadRequestParts();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void ValidateRoot()
		{
			try
			{
				receiver.Process();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void ExportRoot()
		{
			try
			{
				receiver.Execute();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void ImportRoot()
		{
			try
			{
				receiver.OnEmptyRequest();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void ResetRoot()
		{
			try
			{
				receiver.ResetState();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void RefreshRoot()
		{
			try
			{
				receiver.ThrowNoHttpEnvironment();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void SetRootPair(string name, string value)
		{
			try
			{
				receiver.SetPgpParam(name, value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// IKeyWriter member, open to the receiver, which holds this object as its IKeyWriter. It
		/// forwards to listener.OnIndexedText when a listener is set and otherwise drops the call;
		/// being virtual, a subclass can handle it without a listener.
		/// </summary>
		public virtual void WriteKeyCode(int maxlength, string value)
		{
			if (listener != null)
			{
				listener.OnIndexedText(maxlength, value);
			}
		}
		/// <summary>
		/// Forwards the same way to OnNamedBytes; the array is passed on without a copy, so the
		/// listener gets the caller's own array.
		/// </summary>
		public virtual void WriteKeyBytes(string prompt, byte[] password)
		{
			if (listener != null)
			{
				listener.OnNamedBytes(prompt, password);
			}
		}
	}
}
