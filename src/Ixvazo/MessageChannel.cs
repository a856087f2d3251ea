/*
 * Exposes a PgpController through IMessageWriter2. Each public member hands its arguments to the
 * controller or to the object its GetSyncLock returns. The setters and actions turn a PgpException
 * into a CryptoException, while plain getters let it through. Events travel back through the
 * virtual Forward methods, which pass them to an optional IMessageSink listener and drop them when
 * none is set. The controller is built in the constructor with this channel and an owner and is
 * disposed by Dispose, so calls that reach it belong between the two. Several methods copy the
 * caller's byte array before handing it on.
 */
using System;
namespace Ixvazo
{
    internal class MessageChannel : IMessageWriter2, IDisposable
    {

        /// <summary>
        /// Chains with a null listener, so events are dropped until SetListener supplies one.
        /// </summary>
        public MessageChannel() : this((IMessageSink)null) { }

        public MessageChannel(IMessageSink listener) : this(listener, (object)null) { }

        public MessageChannel(IMessageSink listener, object owner)
        {
            this.listener = listener;
            // A PgpException from the PgpController constructor is caught here and leaves
            // controller null; Dispose checks for that case.
            try
            {
                // A null owner is replaced by this channel, which is also passed as the
                // controller's first argument.
                this.controller = new PgpController(this, (owner != null) ? owner : this);
            }
            catch(PgpException) { }
        }

        public void Dispose()
        {
            if(this.controller != null)
            {
                this.controller.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                this.controller = null;
            }
        }

        /// <summary>
        /// May be called at any time; null stops the Forward methods from reaching a listener.
        /// </summary>
        public void SetListener(IMessageSink listener)
        {
            this.listener = listener;
        }

        public void ClearBody()
        {
            try
            {
                // Passing null clears the current key, while the setters below install a new
                // PgpKeyManager built from their own arguments.
                this.controller.SetCurrentKey((PgpKeyManager)null);
            }
            catch(PgpException ex)
            {
                // CryptoException receives the original PgpException, so callers handle a single
                // exception type and the cause is kept.
                throw new CryptoException(ex);
            }
        }

        public void SetBodyText(string text)
        {
            try
            {
                this.controller.SetCurrentKey(new PgpKeyManager(text));
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetBodyBytes(byte[] data)
        {
            try
            {
                // The copy keeps later changes the caller makes to data from reaching the key
                // manager; a null array stays null rather than being cloned.
                this.controller.SetCurrentKey(new PgpKeyManager((data != null) ? (byte[])data.Clone() : null));
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHeader(string first, string second)
        {
            try
            {
                this.controller.SetCurrentKey(new PgpKeyManager(first, second));
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHeaderParts(string first, string second, string third, string fourth)
        {
            try
            {
                // The four strings reach PgpKeyManager in the order they arrive.
                this.controller.SetCurrentKey(new PgpKeyManager(first, second, third, fourth));
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetBinaryBody(byte[] data, string text)
        {
            try
            {
                // Same copy rule as SetBodyBytes, with text passed alongside the copied bytes.
                this.controller.SetCurrentKey(new PgpKeyManager((data != null) ? (byte[])data.Clone() : null, text));
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetContentType()
        {
            // Getters have no try block, so a PgpException raised while reading reaches the caller
            // unwrapped; this one returns the armored public key of the GetSyncLock object.
            return this.controller.GetSyncLock().GetArmoredPublicKey();
        }

        public string GetCharset()
        {
            return this.controller.GetSyncLock().GetPublicKeyText();
        }

        public byte[] GetRawBody()
        {
            return this.controller.GetSyncLock().GetKeyBytes();
        }

        public void SetRawBody(byte[] data)
        {
            try
            {
                // Unlike SetBodyBytes, this passes a copy of data to AddKeyBytes on the
                // GetSyncLock object instead of installing a new current key.
                this.controller.GetSyncLock().AddKeyBytes((data != null) ? (byte[])data.Clone() : null);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetBodySegment(byte[] data, int offset, int count)
        {
            try
            {
                // Hands AddKeyBytes whatever StringHelper.CopyRange builds from data, offset and
                // count, rather than the whole array.
                this.controller.GetSyncLock().AddKeyBytes(StringHelper.CopyRange(data, offset, count));
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The text is turned into bytes by StringHelper.GetLatin1Bytes before it is added as key
        /// bytes.
        /// </summary>
        public void SetEncodedBody(string text)
        {
            try
            {
                this.controller.GetSyncLock().AddKeyBytes(StringHelper.GetBytes(text));
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetMediaType()
        {
            return this.controller.GetSyncLock().GetSubkeyText();
        }

        public string GetSubject()
        {
            return this.controller.GetSyncLock().GetPrimaryText();
        }

        public string GetSender()
        {
            return this.controller.GetSyncLock().GetSecretKeyText();
        }

        public string GetRecipient()
        {
            return this.controller.GetSyncLock().GetSignatureText();
        }

        public string GetTimestamp()
        {
            return this.controller.GetSyncLock().GetKeyIdText();
        }

        public void SetSubject(string text)
        {
            try
            {
                // Writes through SetKeyId; the matching read is GetTimestamp, which calls
                // GetKeyIdText.
                this.controller.GetSyncLock().SetKeyId(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetOrigin()
        {
            return this.controller.GetSyncLock().GetSignerText();
        }

        public string GetIdentifier()
        {
            return this.controller.GetSyncLock().GetUserIdsText();
        }

        public int GetPriority()
        {
            // Returns the user ID count of the GetSyncLock object.
            return this.controller.GetSyncLock().GetUserIdCount();
        }

        public bool IsFlagged()
        {
            // Returns the IsEncryptionCapable result of the GetSyncLock object.
            return this.controller.GetSyncLock().IsEncryptionCapable();
        }

        public string GetCategory()
        {
            return this.controller.GetSyncLock().GetRevokerText();
        }

        public bool IsAcknowledged()
        {
            // Returns whether the GetSyncLock object reports a secret key through HasSecretKey.
            return this.controller.GetSyncLock().HasSecretKey();
        }

        public string GetOwner()
        {
            return this.controller.GetSyncLock().GetTrustText();
        }

        public int GetRevision()
        {
            // Returns the creation time from the GetSyncLock object as an int.
            return this.controller.GetSyncLock().GetCreationTime();
        }

        public string GetLocation()
        {
            return this.controller.GetSyncLock().GetFingerprintText();
        }

        public void SetOwnerName(string text)
        {
            try
            {
                // Passes text to AddUserId on the GetSyncLock object.
                this.controller.GetSyncLock().AddUserId(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetDisplayName()
        {
            // Reads from the controller itself rather than through GetSyncLock.
            return this.controller.GetOutput();
        }

        public void SetDisplayName(string text)
        {
            try
            {
                this.controller.AddRevoker(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKey(string text)
        {
            try
            {
                // Only the side effects and exceptions of GetLength matter here; any value it
                // returns is dropped.
                this.controller.GetLength(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCount(int count)
        {
            try
            {
                this.controller.SetKeyExpiration(count);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetFilter(string text)
        {
            try
            {
                // As with SetKey, any value ParseInt returns is dropped.
                this.controller.ParseInt(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string Convert(string text)
        {
            try
            {
                // Calls ApplyConfig through a SecurityProvider reference and returns its result;
                // Remove below calls it on the controller directly and discards the result.
                return ((SecurityProvider)this.controller).ApplyConfig(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetPair(string first, string second)
        {
            try
            {
                // first and second reach CreateKey in the order given.
                this.controller.CreateKey(first, second);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Commit()
        {
            try
            {
                // Runs the controller's AddSubkey on whatever state earlier calls have left on it.
                this.controller.AddSubkey();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Append(string text)
        {
            try
            {
                // Append passes text to the controller's DeleteKey.
                this.controller.DeleteKey(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetFlag(string text, bool flag)
        {
            try
            {
                // flag is passed through with text to ExportPublicKey; SetOption does the same for
                // ExportSecretKey.
                this.controller.ExportPublicKey(text, flag);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetOption(string text, bool flag)
        {
            try
            {
                this.controller.ExportSecretKey(text, flag);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Assign(string first, string second)
        {
            try
            {
                // first and second reach UnlockKey unchanged and in order.
                this.controller.UnlockKey(first, second);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void WriteBinary(byte[] data, string text)
        {
            try
            {
                // No copy is made here, unlike SetBodyBytes: data goes to ImportKeyData as given,
                // as do both arrays in Merge.
                this.controller.ImportKeyData(data, text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string ReadKey()
        {
            try
            {
                // Returns the string result of the controller's IsLegacyPlatformSecurity, wrapped
                // like the setters on failure.
                return this.controller.IsLegacyPlatformSecurity();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string ReadValue()
        {
            try
            {
                return this.controller.ListSignatures();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string ReadName()
        {
            try
            {
                return this.controller.ListSubkeys();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Remove(string text)
        {
            try
            {
                this.controller.ApplyConfig(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Merge(byte[] first, byte[] second)
        {
            try
            {
                this.controller.ImportKeyringBytes(first, second);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Finish()
        {
            try
            {
                // Finish calls the controller's Reset.
                this.controller.Reset();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string Lookup(string text)
        {
            try
            {
                // Returns the controller's RevokeKey result for text.
                return this.controller.RevokeKey(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Discard(string text)
        {
            try
            {
                // Discard passes text to the controller's SetEncoding.
                this.controller.SetEncoding(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Replace(string first, string second)
        {
            try
            {
                // first and second reach SignUserId in the order given.
                this.controller.SignUserId(first, second);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public bool Contains(string text)
        {
            try
            {
                // Returns the bool result of the controller's ParseLong.
                return this.controller.ParseLong(text);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each Forward method is virtual so a subclass can intercept events. It passes its
        /// arguments unchanged to the listener method of the same shape and does nothing while
        /// listener is null.
        /// </summary>
        public virtual void ForwardInfo(int code, string text)
        {
            if(this.listener != null)
            {
                this.listener.OnInfo(code, text);
            }
        }

        public virtual void ForwardRecord(string first, string second, string third, bool flag, string fourth, int number, string fifth)
        {
            if(this.listener != null)
            {
                this.listener.OnRecord(first, second, third, flag, fourth, number, fifth);
            }
        }

        /// <summary>
        /// items reaches the listener as the same array reference, not a copy.
        /// </summary>
        public virtual void ForwardBatch(string first, string second, string[] items)
        {
            if(this.listener != null)
            {
                this.listener.OnBatch(first, second, items);
            }
        }

        public virtual void ForwardDetail(string first, string second, string third, string fourth, string fifth, string sixth, string seventh, int firstNumber, int secondNumber)
        {
            if(this.listener != null)
            {
                this.listener.OnDetail(first, second, third, fourth, fifth, sixth, seventh, firstNumber, secondNumber);
            }
        }

        public virtual void ForwardClosed(string text)
        {
            if(this.listener != null)
            {
                this.listener.OnClosed(text);
            }
        }

        /// <summary>
        /// All ten arguments keep their positions, including the two ints and the trailing bool.
        /// </summary>
        public virtual void ForwardSummary(string first, string second, string third, int firstNumber, string fourth, int secondNumber, string fifth, string sixth, string seventh, bool flag)
        {
            if(this.listener != null)
            {
                this.listener.OnSummary(first, second, third, firstNumber, fourth, secondNumber, fifth, sixth, seventh, flag);
            }
        }

        /// <summary>
        /// Owned by this channel: created in the constructor, disposed and cleared by Dispose, and
        /// null if creation failed.
        /// </summary>
        PgpController controller;
        /// <summary>
        /// Optional event target from the constructor or SetListener.
        /// </summary>
        IMessageSink listener;
    }
}
