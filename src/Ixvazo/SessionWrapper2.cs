/*
 * Two wrapper classes put get/set and action members in front of an owned object. SessionWrapper2
 * owns a SessionCore2 and EventForwarder owns an XmlStreamParser; each builds that object in its
 * constructor, passing itself in, applies default settings and releases it in Dispose. Most
 * members forward one call to the owned object, and setters and actions catch PgpException and
 * rethrow it as a CryptoException built from the original. Each wrapper also holds an optional
 * listener, an IMetricSender or an ILogSender, and its virtual event methods relay calls to that
 * listener when one is set. ListenerBase2 and ValueListenerBase2 are abstract implementations of
 * ILogSender and ISignalSender whose methods do nothing, so subclasses override only what they
 * need. A wrapper is usable only between construction and Dispose, because disposal clears the
 * owned object.
 */
using System;
using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// Most members either read the core or forward one call to it, with the core's method name
    /// often differing from the wrapper's. The On* methods relay events to the optional
    /// IMetricSender.
    /// </summary>
    internal class SessionWrapper2
        : ICommandSender, IDisposable
    {
        /// <summary>
        /// This is null after Dispose, or if a PgpException came from the SessionCore2 constructor.
        /// Every member that dereferences it then throws NullReferenceException.
        /// </summary>
        private SessionCore2 _family;
        /// <summary>
        /// Optional event target. Each On* method checks it for null on every call, so SetListener
        /// can set, replace or clear it at any time.
        /// </summary>
        private IMetricSender _base;

        /// <summary>
        /// Same as passing null for both the listener and the second core argument. No events are
        /// relayed until SetListener is called, and the wrapper itself becomes that second
        /// argument.
        /// </summary>
        public SessionWrapper2():
            this(null)
        {
        }

        /// <summary>
        /// Leaves the second core argument null, which the three-argument constructor replaces with
        /// this wrapper.
        /// </summary>
        public SessionWrapper2(IMetricSender _base):
            this(_base, null)
        {
        }

        public SessionWrapper2(IMetricSender _base, object rose):
            base()
        {
            // The parameter has the same name as the field, so this. is needed to store it.
            this._base = _base;
            // The default configuration is applied in a fixed order right after the core is built.
            // A PgpException from any step stops the steps after it and is not passed to the
            // caller, so the object is still constructed with whatever was applied so far.
            try
            {
                // The core receives this wrapper as its first argument. The second argument is
                // rose when rose is non-null, and this wrapper again when rose is null.
                this._family = new SessionCore2(this, rose != null ? rose : this);
                // The BuildDom flag starts true; SetStrictMode is the only later writer of it in
                // this class.
                this._family.SetBuildDom(true);
                // Each interpolated string turns a Setting value into its string form before the
                // core sees it. The same nine core setters are reached later through SetName,
                // SetTitle, SetBody, SetSubject, SetReplyTo, SetPath, SetHost, SetEncoding and
                // SetMimeType.
                this._family.SetInputData($"{Setting.StyleSheet__ReviewRequired__1}");
                this._family.SetOutputData($"{Setting.Version__ReviewRequired__2}");
                this._family.SetInputFile($"{Setting.MappingMode__ReviewRequired__3}");
                this._family.ParseInt($"{Setting.Encoding__ReviewRequired__4}");
                // The overwrite setting starts false; SetEnabled is the only later writer of it in
                // this class.
                this._family.SetOverwrite(false);
                // The nesting flag starts true; IsHidden and SetHidden read and write this same
                // flag.
                this._family.SetNestingFlag(true);
                this._family.SetValueText($"{Setting.FormLayoutTemplate__ReviewRequired__7}");
                this._family.SetLocalName($"{Setting.Writer__ReviewRequired__8}");
                this._family.ParseIntLenient($"{Setting.Reader__ReviewRequired__9}");
                this._family.SetTextContent($"{Setting.PropertyVisibility__ReviewRequired__10}");
                this._family.SetDomText($"{Setting.NamingMode__ReviewRequired__11}");
            }
            catch (PgpException)
            {
            }
        }

        /// <summary>
        /// A second call finds the field null and does nothing. After disposal every core-backed
        /// member throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (_family != null)
            {
                _family.Dispose();
                // Clearing the field is what makes a repeated Dispose do nothing.
                _family = null;
            }
        }

        /// <summary>
        /// Replaces the target of the On* relays. Passing null stops relaying without touching the
        /// core.
        /// </summary>
        public void SetListener(IMetricSender value)
        {
            _base = value;
        }

        /// <summary>
        /// Returns the core's sync-lock value; nothing in this class writes it.
        /// </summary>
        public bool IsReady()
        {
            return _family.GetSyncLock();
        }

        /// <summary>
        /// Writes the BuildDom flag that the constructor starts at true. Like every setter here, it
        /// catches only PgpException and rethrows it as CryptoException carrying the original;
        /// other exception types pass through unchanged.
        /// </summary>
        public void SetStrictMode(bool value)
        {
            try
            {
                _family.SetBuildDom(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Name maps to the core's input data, the value SetName writes and the constructor seeds
        /// from settings.
        /// </summary>
        public string GetName()
        {
            return _family.GetInputData();
        }

        public void SetName(string value)
        {
            try
            {
                _family.SetInputData(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Title maps to the core's output data, and SetTitle is its writer.
        /// </summary>
        public string GetTitle()
        {
            return _family.GetOutputData();
        }

        public void SetTitle(string value)
        {
            try
            {
                _family.SetOutputData(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Header members work on the core's namespace list of XmlNamespace entries, where the
        /// header name is the prefix and the header value is the namespace value. Indexes reach the
        /// list unchecked, so any range error comes from the list itself.
        /// </summary>
        public void RemoveHeaderAt(int index)
        {
            _family.GetNamespaceList().RemoveAt(index);
        }

        public void ClearHeaders()
        {
            _family.GetNamespaceList().Clear();
        }

        /// <summary>
        /// Appends an entry made with the parameterless XmlNamespace constructor; SetHeaderName and
        /// SetHeaderValue fill it in later.
        /// </summary>
        public void AddHeader()
        {
            _family.GetNamespaceList().Add(new XmlNamespace());
        }

        /// <summary>
        /// XmlNamespace takes the value first and the name second, the reverse of this method's
        /// parameters. For example, AddHeaderValue("p", "urn:x") appends XmlNamespace("urn:x",
        /// "p").
        /// </summary>
        public void AddHeaderValue(string name, string value)
        {
            _family.GetNamespaceList().Add(new XmlNamespace(value, name));
        }

        public int GetHeaderCount()
        {
            return _family.GetNamespaceList().Count;
        }

        /// <summary>
        /// The cast needs every list entry to be an XmlNamespace. Any other object throws
        /// InvalidCastException, which is not converted.
        /// </summary>
        public string GetHeaderName(int index)
        {
            return ((XmlNamespace)_family.GetNamespaceList()[index]).GetPrefix();
        }

        /// <summary>
        /// Only a PgpException becomes a CryptoException. A bad index or a failed cast fails with
        /// its own exception type.
        /// </summary>
        public void SetHeaderValue(int index, string value)
        {
            try
            {
                ((XmlNamespace)_family.GetNamespaceList()[index]).SetValue(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetHeaderValue(int index)
        {
            return ((XmlNamespace)_family.GetNamespaceList()[index]).GetValue();
        }

        public void SetHeaderName(int index, string value)
        {
            try
            {
                ((XmlNamespace)_family.GetNamespaceList()[index]).SetPrefix(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Body maps to the core's input file, which the constructor seeds and SetBody writes.
        /// </summary>
        public string GetBody()
        {
            return _family.GetInputFile();
        }

        public void SetBody(string value)
        {
            try
            {
                _family.SetInputFile(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the string result of the core's IsReady.
        /// </summary>
        public string GetSubject()
        {
            return _family.IsReady();
        }

        /// <summary>
        /// Passes the text to the core's ParseInt, the same call the constructor makes with its
        /// default.
        /// </summary>
        public void SetSubject(string value)
        {
            try
            {
                _family.ParseInt(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the core's charset mode value, which this class never writes directly.
        /// </summary>
        public bool IsEnabledFlag()
        {
            return _family.GetCharsetModeValue();
        }

        /// <summary>
        /// Writes the overwrite setting, which the constructor starts at false.
        /// </summary>
        public void SetEnabled(bool value)
        {
            try
            {
                _family.SetOverwrite(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the nesting flag that SetHidden writes and the constructor starts at true.
        /// </summary>
        public bool IsHidden()
        {
            return _family.GetNestingFlag();
        }

        public void SetHidden(bool value)
        {
            try
            {
                _family.SetNestingFlag(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Attachment members use the core's attribute list of XmlAttribute entries. This class
        /// changes that list only by removing, clearing or appending, and has no setter for an
        /// entry's fields.
        /// </summary>
        public void RemoveAttachmentAt(int index)
        {
            _family.GetAttributeList().RemoveAt(index);
        }

        public void ClearAttachments()
        {
            _family.GetAttributeList().Clear();
        }

        /// <summary>
        /// Appends a default XmlAttribute, whose fields cannot be set through this class.
        /// </summary>
        public void AddAttachment()
        {
            _family.GetAttributeList().Add(new XmlAttribute());
        }

        public int GetAttachmentCount()
        {
            return _family.GetAttributeList().Count;
        }

        /// <summary>
        /// Name, type, path and data map to the attribute's local name, namespace URI, prefix and
        /// value. Each cast throws InvalidCastException on an entry that is not an XmlAttribute.
        /// </summary>
        public string GetAttachmentName(int index)
        {
            return ((XmlAttribute)_family.GetAttributeList()[index]).GetLocalName();
        }

        public string GetAttachmentType(int index)
        {
            return ((XmlAttribute)_family.GetAttributeList()[index]).GetNamespaceUri();
        }

        public string GetAttachmentPath(int index)
        {
            return ((XmlAttribute)_family.GetAttributeList()[index]).GetPrefix();
        }

        public string GetAttachmentData(int index)
        {
            return ((XmlAttribute)_family.GetAttributeList()[index]).GetValue();
        }

        /// <summary>
        /// Recipient members use the core's child node list of XmlNode entries. As with
        /// attachments, entries added here keep their default fields.
        /// </summary>
        public void RemoveRecipientAt(int index)
        {
            _family.GetChildNodes().RemoveAt(index);
        }

        public void ClearRecipients()
        {
            _family.GetChildNodes().Clear();
        }

        public void AddRecipient()
        {
            _family.GetChildNodes().Add(new XmlNode());
        }

        public int GetRecipientCount()
        {
            return _family.GetChildNodes().Count;
        }

        public string GetRecipientName(int index)
        {
            return ((XmlNode)_family.GetChildNodes()[index]).GetLocalName();
        }

        /// <summary>
        /// Email maps to the node's namespace name, kind to its prefix and role to its annotation.
        /// </summary>
        public string GetRecipientEmail(int index)
        {
            return ((XmlNode)_family.GetChildNodes()[index]).GetNamespaceName();
        }

        public string GetRecipientKind(int index)
        {
            return ((XmlNode)_family.GetChildNodes()[index]).GetPrefix();
        }

        public string GetRecipientRole(int index)
        {
            return ((XmlNode)_family.GetChildNodes()[index]).GetAnnotation();
        }

        /// <summary>
        /// Address members use the list the core's GetEmptyList returns, whose entries are
        /// StringHolder.
        /// </summary>
        public void RemoveAddressAt(int index)
        {
            _family.GetEmptyList().RemoveAt(index);
        }

        public void ClearAddresses()
        {
            _family.GetEmptyList().Clear();
        }

        public void AddAddress()
        {
            _family.GetEmptyList().Add(new StringHolder());
        }

        /// <summary>
        /// Wraps the text in a new StringHolder; AddAddress instead appends one built without a
        /// value.
        /// </summary>
        public void AddAddressFrom(string value)
        {
            _family.GetEmptyList().Add(new StringHolder(value));
        }

        public int GetAddressCount()
        {
            return _family.GetEmptyList().Count;
        }

        public string GetAddressValue(int index)
        {
            return ((StringHolder)_family.GetEmptyList()[index]).GetValue();
        }

        /// <summary>
        /// Changes an existing StringHolder in place, so the list keeps the same count.
        /// </summary>
        public void SetAddressValue(int index, string value)
        {
            try
            {
                ((StringHolder)_family.GetEmptyList()[index]).SetValue(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reply-to maps to the core's value text, which the constructor seeds.
        /// </summary>
        public string GetReplyTo()
        {
            return _family.GetValueText();
        }

        public void SetReplyTo(string value)
        {
            try
            {
                _family.SetValueText(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Each of the three signature methods replaces the core's whole declaration: this one with
        /// null, CreateSignature with a default Credential, and SetCredentials with one built from
        /// its arguments. The cast gives the null the type Credential for overload resolution.
        /// </summary>
        public void ClearSignature()
        {
            try
            {
                _family.SetDeclaration((Credential)null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void CreateSignature()
        {
            try
            {
                _family.SetDeclaration(new Credential());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The arguments reach the Credential constructor in the order user, secret, flag.
        /// </summary>
        public void SetCredentials(string user, string secret, bool flag)
        {
            try
            {
                _family.SetDeclaration(new Credential(user, secret, flag));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The credential accessors act on whatever declaration the core holds, so one of the three
        /// methods above must have set it first. If GetDeclaration returns null, these calls throw
        /// NullReferenceException, which is not converted. The user maps to the declaration's
        /// version.
        /// </summary>
        public string GetCredentialsUser()
        {
            return _family.GetDeclaration().GetVersion();
        }

        public void SetCredentialsUser(string value)
        {
            try
            {
                _family.GetDeclaration().SetVersion(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The flag maps to the declaration's standalone value.
        /// </summary>
        public bool GetCredentialsFlag()
        {
            return _family.GetDeclaration().GetStandalone();
        }

        public void SetCredentialsFlag(bool value)
        {
            try
            {
                _family.GetDeclaration().SetStandalone(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The secret maps to the declaration's encoding value.
        /// </summary>
        public string GetCredentialsSecret()
        {
            return _family.GetDeclaration().GetEncoding();
        }

        public void SetCredentialsSecret(string value)
        {
            try
            {
                _family.GetDeclaration().SetEncoding(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Path maps to the core's local name, which the constructor seeds.
        /// </summary>
        public string GetPath()
        {
            return _family.GetLocalName();
        }

        public void SetPath(string value)
        {
            try
            {
                _family.SetLocalName(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Host maps to the core's parent name.
        /// </summary>
        public string GetHost()
        {
            return _family.GetParentName();
        }

        /// <summary>
        /// Port maps to the core's last path; this class has no setter for it.
        /// </summary>
        public string GetPort()
        {
            return _family.GetLastPath();
        }

        /// <summary>
        /// Passes the value to ParseIntLenient, the call the constructor seeds with its default.
        /// </summary>
        public void SetHost(string value)
        {
            try
            {
                _family.ParseIntLenient(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Encoding maps to the core's text content.
        /// </summary>
        public string GetEncoding()
        {
            return _family.GetTextContent();
        }

        public void SetEncoding(string value)
        {
            try
            {
                _family.SetTextContent(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Charset maps to the core's prefix text and has no setter in this class.
        /// </summary>
        public string GetCharset()
        {
            return _family.GetPrefixText();
        }

        /// <summary>
        /// The MIME type maps to the core's DOM text, which the constructor seeds.
        /// </summary>
        public string GetMimeType()
        {
            return _family.GetDomText();
        }

        public void SetMimeType(string value)
        {
            try
            {
                _family.SetDomText(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Each operation method below forwards to one core call whose name differs from the
        /// wrapper's. This one returns whatever ApplyConfig returns for the name.
        /// </summary>
        public string FindHeader(string name)
        {
            try
            {
                return _family.ApplyConfig(name);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Connect ends an element through WriteEndElement, and Disconnect finishes parsing.
        /// </summary>
        public void Connect()
        {
            try
            {
                _family.WriteEndElement();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Disconnect()
        {
            try
            {
                _family.FinishParsing();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the core's attribute lookup for the name.
        /// </summary>
        public string ResolveName(string name)
        {
            try
            {
                return _family.GetAttribute(name);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns what the core's HasNode reports for the value.
        /// </summary>
        public bool IsMatch(string value)
        {
            try
            {
                return _family.HasNode(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Register and Unregister reach unrelated core calls: Register calls ReplaceNode and
        /// Unregister calls ParseWithReader.
        /// </summary>
        public void Register(string value)
        {
            try
            {
                _family.ReplaceNode(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Unregister(string value)
        {
            try
            {
                _family.ParseWithReader(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Flush runs ParseInput on the core; Commit is the member that calls FlushOutput.
        /// </summary>
        public void Flush()
        {
            try
            {
                _family.ParseInput();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The three strings reach WriteAttribute in the same order, and Replace does the same with
        /// WriteElement.
        /// </summary>
        public void Transform(string first, string second, string third)
        {
            try
            {
                _family.WriteAttribute(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Hands the value unchanged to the core's PassThrough.
        /// </summary>
        public void Validate(string value)
        {
            try
            {
                _family.PassThrough(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Writes the value as a comment through the core.
        /// </summary>
        public void RemoveEntry(string value)
        {
            try
            {
                _family.WriteComment(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Replace(string first, string second, string third)
        {
            try
            {
                _family.WriteElement(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Prepare writes the value through WriteRaw, while Import writes it through WriteString.
        /// </summary>
        public void Prepare(string value)
        {
            try
            {
                _family.WriteRaw(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Import(string value)
        {
            try
            {
                _family.WriteString(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Export hands the value to the core's RemoveNode.
        /// </summary>
        public void Export(string value)
        {
            try
            {
                _family.RemoveNode(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Easy to confuse: this Reset calls SkipNode, Stop calls the core's own Reset, and Start
        /// calls CloseNode.
        /// </summary>
        public void Reset()
        {
            try
            {
                _family.SkipNode();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Start()
        {
            try
            {
                _family.CloseNode();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Stop()
        {
            try
            {
                _family.Reset();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Commit is the wrapper's only route to the core's FlushOutput.
        /// </summary>
        public void Commit()
        {
            try
            {
                _family.FlushOutput();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Builds the core's DOM from the value.
        /// </summary>
        public void Open(string value)
        {
            try
            {
                _family.BuildDomFrom(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The stream must be a ByteStream2. Any other Stream fails the cast with
        /// InvalidCastException before the core is reached, and that exception is not converted.
        /// </summary>
        public void LoadStream(System.IO.Stream stream)
        {
            try
            {
                _family.SetInputStream((ByteStream2)stream);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Follows the same cast rule as LoadStream, but the stream becomes the core's output.
        /// </summary>
        public void SaveStream(System.IO.Stream stream)
        {
            try
            {
                _family.SetOutputStream((ByteStream2)stream);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Starts an element from the name and value through WriteStartElement.
        /// </summary>
        public void AddPair(string name, string value)
        {
            try
            {
                _family.WriteStartElement(name, value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the core's XPath validity check for the value.
        /// </summary>
        public bool HasEntry(string value)
        {
            try
            {
                return _family.IsXPathValid(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Each On* relay checks the listener on every call and drops the event while none is set,
        /// so events raised before SetListener are lost. The relays are virtual, so a subclass can
        /// handle events itself. Listener names differ: this one reaches OnText and OnNotice
        /// reaches OnComment.
        /// </summary>
        public virtual void OnWarning(string text)
        {
            if (_base != null)
            {
                _base.OnText(text);
            }
        }

        public virtual void OnNotice(string text)
        {
            if (_base != null)
            {
                _base.OnComment(text);
            }
        }

        /// <summary>
        /// All four arguments, the flag included, reach OnAttribute in the same order.
        /// </summary>
        public virtual void OnProgress(string first, string second, string third, bool flag)
        {
            if (_base != null)
            {
                _base.OnAttribute(first, second, third, flag);
            }
        }

        public virtual void OnDebug(string text)
        {
            if (_base != null)
            {
                _base.OnCdata(text);
            }
        }

        /// <summary>
        /// The numeric code and its text reach OnProcessing unchanged.
        /// </summary>
        public virtual void OnItemChanged(int code, string text)
        {
            if (_base != null)
            {
                _base.OnProcessing(code, text);
            }
        }

        /// <summary>
        /// The array is passed by reference without copying, so the listener and the caller share
        /// the same elements.
        /// </summary>
        public virtual void OnListChanged(string name, string[] items)
        {
            if (_base != null)
            {
                _base.OnArray(name, items);
            }
        }

        /// <summary>
        /// OnClosed reaches OnNotation and OnOpened reaches OnEntity.
        /// </summary>
        public virtual void OnClosed(string text)
        {
            if (_base != null)
            {
                _base.OnNotation(text);
            }
        }

        public virtual void OnOpened(string text)
        {
            if (_base != null)
            {
                _base.OnEntity(text);
            }
        }

        /// <summary>
        /// OnLoaded reaches OnDeclaration and OnSaved reaches OnPair.
        /// </summary>
        public virtual void OnLoaded(string text)
        {
            if (_base != null)
            {
                _base.OnDeclaration(text);
            }
        }

        public virtual void OnSaved(string name, string value)
        {
            if (_base != null)
            {
                _base.OnPair(name, value);
            }
        }

        /// <summary>
        /// OnStateChanged reaches OnNamedAttribute, with the same argument order OnProgress uses
        /// for OnAttribute.
        /// </summary>
        public virtual void OnStateChanged(string first, string second, string third, bool flag)
        {
            if (_base != null)
            {
                _base.OnNamedAttribute(first, second, third, flag);
            }
        }

        /// <summary>
        /// OnReset reaches OnLabel.
        /// </summary>
        public virtual void OnReset(string name, string value)
        {
            if (_base != null)
            {
                _base.OnLabel(name, value);
            }
        }

        /// <summary>
        /// OnCompleted reaches OnTail.
        /// </summary>
        public virtual void OnCompleted(string text)
        {
            if (_base != null)
            {
                _base.OnTail(text);
            }
        }
    }

    /// <summary>
    /// Every ILogSender method here does nothing, so a subclass overrides only the events it needs.
    /// Such a subclass can be given to EventForwarder, whose twelve relay methods call these same
    /// twelve methods.
    /// </summary>
    internal abstract class ListenerBase2
        : ILogSender
    {
        public virtual void OnWarning(string a)
        {
        }

        public virtual void OnNotice(string a)
        {
        }

        public virtual void OnProgress(string a, string b, string c, bool d)
        {
        }

        public virtual void OnDebug(string a)
        {
        }

        /// <summary>
        /// The code and text arrive exactly as EventForwarder.WriteTokenCode passes them.
        /// </summary>
        public virtual void OnItemChanged(int a, string b)
        {
        }

        public virtual void OnListChanged(string a, string[] b)
        {
        }

        public virtual void OnClosed(string a)
        {
        }

        public virtual void OnOpened(string a)
        {
        }

        public virtual void OnLoaded(string a)
        {
        }

        public virtual void OnSaved(string a, string b)
        {
        }

        public virtual void OnStateChanged(string a, string b, string c, bool d)
        {
        }

        public virtual void OnReset(string a, string b)
        {
        }
    }

    /// <summary>
    /// Works like SessionWrapper2 but for an XmlStreamParser: it builds the parser with itself as
    /// first argument, exposes the parser's settings and lists, and converts PgpException to
    /// CryptoException. Its Raise* methods and WriteTokenCode relay to an optional ILogSender.
    /// </summary>
    internal class EventForwarder
        : ICommandReceiver, IDisposable
    {
        /// <summary>
        /// This is null after Dispose, or if the parser constructor threw PgpException. Members
        /// that use it then throw NullReferenceException.
        /// </summary>
        private XmlStreamParser _Style;
        /// <summary>
        /// Checked for null on every relay call, so SetListener can swap it at any time.
        /// </summary>
        private ILogSender _listener;

        /// <summary>
        /// Chains down with nulls; the three-argument form substitutes this forwarder for a null
        /// rose.
        /// </summary>
        public EventForwarder():
            this(null)
        {
        }

        public EventForwarder(ILogSender listener):
            this(listener, null)
        {
        }

        public EventForwarder(ILogSender listener, object rose):
            base()
        {
            _listener = listener;
            // Four defaults are applied in order. A PgpException stops the remaining steps and is
            // not passed on.
            try
            {
                // As with SessionCore2, the parser gets this object first, then rose, or this
                // object again when rose is null.
                _Style = new XmlStreamParser(this, rose != null ? rose : this);
                _Style.SetBuildDom(true);
                _Style.SetDefaultFlag(true);
                _Style.SetNestingFlag(true);
                // Interpolation turns the setting into a string; SetPreamble later calls the same
                // ExpectXPath.
                _Style.ExpectXPath($"{Setting.CodePage__ReviewRequired__12}");
            }
            catch (PgpException)
            {
            }
        }

        /// <summary>
        /// A repeated call finds the field null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_Style != null)
            {
                _Style.Dispose();
                _Style = null;
            }
        }

        public void SetListener(ILogSender value)
        {
            _listener = value;
        }

        /// <summary>
        /// Reads the BuildDom flag that SetVerbose writes and the constructor starts at true.
        /// </summary>
        public bool IsRunning()
        {
            return _Style.GetBuildDom();
        }

        public void SetVerbose(bool value)
        {
            try
            {
                _Style.SetBuildDom(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Label and note map to the parser's extra name characters and extra start characters.
        /// </summary>
        public string GetLabel()
        {
            return _Style.GetExtraNameChars();
        }

        public void SetLabel(string value)
        {
            try
            {
                _Style.SetExtraNameChars(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetNote()
        {
            return _Style.GetExtraStartChars();
        }

        public void SetNote(string value)
        {
            try
            {
                _Style.SetExtraStartChars(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the default flag that SetLocked writes and the constructor starts at true.
        /// </summary>
        public bool IsLocked()
        {
            return _Style.GetDefaultFlag();
        }

        public void SetLocked(bool value)
        {
            try
            {
                _Style.SetDefaultFlag(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Item members read and edit the parser's namespace list the way the header members of
        /// SessionWrapper2 do, but they never add or remove entries.
        /// </summary>
        public int GetItemCount()
        {
            return _Style.GetNamespaceList().Count;
        }

        public string GetItemName(int index)
        {
            return ((XmlNamespace)_Style.GetNamespaceList()[index]).GetPrefix();
        }

        public void SetItemName(int index, string value)
        {
            try
            {
                ((XmlNamespace)_Style.GetNamespaceList()[index]).SetPrefix(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetItemValue(int index)
        {
            return ((XmlNamespace)_Style.GetNamespaceList()[index]).GetValue();
        }

        public void SetItemValue(int index, string value)
        {
            try
            {
                ((XmlNamespace)_Style.GetNamespaceList()[index]).SetValue(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the parser's position.
        /// </summary>
        public int GetLimit()
        {
            return _Style.GetPosition();
        }

        /// <summary>
        /// IsFull and SetAutoSort read and write the same nesting flag, which starts true.
        /// </summary>
        public bool IsFull()
        {
            return _Style.GetNestingFlag();
        }

        public void SetAutoSort(bool value)
        {
            try
            {
                _Style.SetNestingFlag(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Tag members read the parser's attribute list: kind is the namespace URI, value the
        /// prefix and data the value. An entry that is not an XmlAttribute fails the cast.
        /// </summary>
        public int GetTagCount()
        {
            return _Style.GetAttributeList().Count;
        }

        public string GetTagName(int index)
        {
            return ((XmlAttribute)_Style.GetAttributeList()[index]).GetLocalName();
        }

        public string GetTagKind(int index)
        {
            return ((XmlAttribute)_Style.GetAttributeList()[index]).GetNamespaceUri();
        }

        public string GetTagValue(int index)
        {
            return ((XmlAttribute)_Style.GetAttributeList()[index]).GetPrefix();
        }

        public string GetTagData(int index)
        {
            return ((XmlAttribute)_Style.GetAttributeList()[index]).GetValue();
        }

        /// <summary>
        /// Group members read the parser's child node list: kind is the namespace name, value the
        /// prefix and data the annotation.
        /// </summary>
        public int GetGroupCount()
        {
            return _Style.GetChildNodes().Count;
        }

        public string GetGroupName(int index)
        {
            return ((XmlNode)_Style.GetChildNodes()[index]).GetLocalName();
        }

        public string GetGroupKind(int index)
        {
            return ((XmlNode)_Style.GetChildNodes()[index]).GetNamespaceName();
        }

        public string GetGroupValue(int index)
        {
            return ((XmlNode)_Style.GetChildNodes()[index]).GetPrefix();
        }

        public string GetGroupData(int index)
        {
            return ((XmlNode)_Style.GetChildNodes()[index]).GetAnnotation();
        }

        /// <summary>
        /// Caption, description and footer read the parser's value text, local name and parent
        /// name.
        /// </summary>
        public string GetCaption()
        {
            return _Style.GetValueText();
        }

        public string GetDescription()
        {
            return _Style.GetLocalName();
        }

        public string GetFooter()
        {
            return _Style.GetParentName();
        }

        /// <summary>
        /// Preamble reads the last path, while SetPreamble writes through ExpectXPath.
        /// </summary>
        public string GetPreamble()
        {
            return _Style.GetLastPath();
        }

        public void SetPreamble(string value)
        {
            try
            {
                _Style.ExpectXPath(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Epilogue, origin and source read the parser's text content, prefix text and DOM text.
        /// </summary>
        public string GetEpilogue()
        {
            return _Style.GetTextContent();
        }

        public string GetOrigin()
        {
            return _Style.GetPrefixText();
        }

        public string GetSource()
        {
            return _Style.GetDomText();
        }

        /// <summary>
        /// Passes the buffer, offset and count through unchanged; this method checks none of them.
        /// </summary>
        public void WriteChars(char[] buffer, int offset, int count)
        {
            try
            {
                _Style.WriteChars(buffer, offset, count);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Lookup returns the parser's attribute value for the name, and Find returns ApplyConfig's
        /// result.
        /// </summary>
        public string Lookup(string name)
        {
            try
            {
                return _Style.GetAttribute(name);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string Find(string name)
        {
            try
            {
                return _Style.ApplyConfig(name);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Finish()
        {
            try
            {
                _Style.FinishParsing();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// HasKey uses HasXPathNode, while Contains uses IsXPathValid; the two are separate parser
        /// calls.
        /// </summary>
        public bool HasKey(string value)
        {
            try
            {
                return _Style.HasXPathNode(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// RemoveNamed writes the value through WriteRaw, and Rename passes it to ParseWithReader.
        /// </summary>
        public void RemoveNamed(string value)
        {
            try
            {
                _Style.WriteRaw(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Rename(string value)
        {
            try
            {
                _Style.ParseWithReader(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Passes the value to the parser's ReadFromFile.
        /// </summary>
        public void Insert(string value)
        {
            try
            {
                _Style.ReadFromFile(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The stream must be a ByteStream2. Another Stream type throws InvalidCastException before
        /// the parser is reached, and that exception is not converted.
        /// </summary>
        public void LoadStream(System.IO.Stream stream)
        {
            try
            {
                _Style.ReadFromStream((ByteStream2)stream);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The flag goes to ExitNode; Compact calls CloseTagNode.
        /// </summary>
        public void SetCompressed(bool value)
        {
            try
            {
                _Style.ExitNode(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void Compact()
        {
            try
            {
                _Style.CloseTagNode();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Builds the parser's DOM from the value.
        /// </summary>
        public void Assign(string value)
        {
            try
            {
                _Style.BuildDomFrom(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public bool Contains(string value)
        {
            try
            {
                return _Style.IsXPathValid(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Each relay calls the listener method with the same name minus the Raise prefix, except
        /// WriteTokenCode, which reaches OnItemChanged. Each one drops the event while no listener
        /// is set and is virtual so a subclass can intercept it.
        /// </summary>
        public virtual void RaiseWarning(string text)
        {
            if (_listener != null)
            {
                _listener.OnWarning(text);
            }
        }

        public virtual void RaiseNotice(string text)
        {
            if (_listener != null)
            {
                _listener.OnNotice(text);
            }
        }

        /// <summary>
        /// All four arguments reach OnProgress in the same order.
        /// </summary>
        public virtual void RaiseProgress(string first, string second, string third, bool flag)
        {
            if (_listener != null)
            {
                _listener.OnProgress(first, second, third, flag);
            }
        }

        public virtual void RaiseDebug(string text)
        {
            if (_listener != null)
            {
                _listener.OnDebug(text);
            }
        }

        public virtual void WriteTokenCode(int code, string text)
        {
            if (_listener != null)
            {
                _listener.OnItemChanged(code, text);
            }
        }

        /// <summary>
        /// The array is passed by reference without copying.
        /// </summary>
        public virtual void RaiseListChanged(string name, string[] items)
        {
            if (_listener != null)
            {
                _listener.OnListChanged(name, items);
            }
        }

        public virtual void RaiseClosed(string text)
        {
            if (_listener != null)
            {
                _listener.OnClosed(text);
            }
        }

        public virtual void RaiseOpened(string text)
        {
            if (_listener != null)
            {
                _listener.OnOpened(text);
            }
        }

        public virtual void RaiseLoaded(string text)
        {
            if (_listener != null)
            {
                _listener.OnLoaded(text);
            }
        }

        public virtual void RaiseSaved(string name, string value)
        {
            if (_listener != null)
            {
                _listener.OnSaved(name, value);
            }
        }

        public virtual void RaiseStateChanged(string first, string second, string third, bool flag)
        {
            if (_listener != null)
            {
                _listener.OnStateChanged(first, second, third, flag);
            }
        }

        public virtual void RaiseReset(string name, string value)
        {
            if (_listener != null)
            {
                _listener.OnReset(name, value);
            }
        }
    }

    /// <summary>
    /// Every ISignalSender method here does nothing, so a subclass overrides only the signals it
    /// handles.
    /// </summary>
    internal abstract class ValueListenerBase2
        : ISignalSender
    {
        public virtual void OnIndexedValue(int index, string value)
        {
        }

        /// <summary>
        /// The position, offset, count and flags array arrive as the caller passes them, and the
        /// base ignores all of them.
        /// </summary>
        public virtual void OnBlockReceived(long position, int offset, int count, bool[] flags)
        {
        }

        public virtual void OnFlagChanged(string name, bool value)
        {
        }

        public virtual void OnTextReceived(string text)
        {
        }
    }
}
