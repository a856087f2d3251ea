using System;

namespace Ixvazo {
internal sealed class EdiMessage : AtomBase {
	/* Content-type of this message object. */
	private string contentType = "application/edi-x12";
	/* Content name of this message object. */
	private string contentName = "";
	/* The file name */
	private string fileName = "rfc1767.edi";
	/* The annotation of this message object. */
	private string annotation = "";
	/* The label */
	private string label = "";
	/* Actual message contents. */
	private byte[] data = PlatformInfo.EmptyBytes;
	/* Whether the message has changed. */
	private bool dirty = true;
	/* The origin of the message. */
	private string origin = "";
	/* The parts of the message */
	protected internal ObjectList Parts = new ObjectList();
	/* The character set */
	private string charset;
	/* The content id */
	private string contentId;
	/* The content stream */
	private ByteStream2 contentStream;
	/* The secondary stream */
	private ByteStream2 secondaryStream;
	/* Whether the message is prepared */
	private bool prepared = false;
	/* The current part index */
	private int currentIndex;
	/* The subject of the message */
	private string subject;
	/* The transfer encoding */
	private string transferEncoding;
	/* The content disposition */
	private string contentDisposition;

	/*
	 * Default constructor.
	 */
	public EdiMessage() {
	}

	/*
	 * Message constructor.
	 *
	 * @param newBody The actual message contents.
	 * @param newContentType The message content type.
	 */
	public EdiMessage(byte[] newBody,string newContentType) {
		this.SetData(newBody);
		SetContentType(newContentType);
	}

	/*
	 * Message constructor.
	 *
	 * @param newBody The stream holding the message contents.
	 * @param newContentType The message content type.
	 */
	public EdiMessage(ByteStream2 newBody, string newContentType) {
		this.SetContentStream(newBody);
		SetContentType(newContentType);
	}

	/*
	 * Message constructor.
	 *
	 * @param newBody The actual message contents.
	 * @param newContentType The message content type.
	 * @param newFileName The file name.
	 */
	public EdiMessage(byte[] newBody,string newContentType,string newFileName) : this(newBody, newContentType) {
		SetFileName(newFileName);
	}

	/*
	 * Message constructor.
	 *
	 * @param newBody The stream holding the message contents.
	 * @param newContentType The message content type.
	 * @param newFileName The file name.
	 */
	public EdiMessage(ByteStream2 newBody, string newContentType,string newFileName) : this(newBody,newContentType) {
		SetFileName(newFileName);
	}

	/*
	 * Message constructor.
	 *
	 * @param newContentName The content name.
	 * @param newContentType The message content type.
	 */
	public EdiMessage(string newContentName, string newContentType) {
		SetContentName(newContentName);
		SetContentType(newContentType);
	}

	/*
	 * Message constructor.
	 *
	 * @param newContentName The content name.
	 * @param newContentType The message content type.
	 * @param newFileName The file name.
	 */
	public EdiMessage(string newContentName,string newContentType,string newFileName) : this(newContentName,newContentType) {
		SetFileName(newFileName);
	}

	/*
	 * Returns the contents of the message.
	 *
	 * @return The message data.
	 */
	public byte[] GetData() {
		return data;
	}

	/*
	 * Sets the contents of the message.
	 *
	 * @param newBody The message data.
	 */
	public void SetData(byte[] newBody) {
		this.SetDirty(true);
		data = newBody;
	}

	/*
	 * Sets the contents of the message.
	 *
	 * @param newBody The byte buffer which contains the message data.
	 * @param offset Index in the buffer at which to begin copying.
	 * @param length Count of bytes to copy.
	 */
	public void SetDataRange(byte[] newBody, int offset,int length) {
		this.SetDirty(true);
		data = StringHelper.CopyRange(newBody,offset,length);
	}

	/*
	 * Returns the content type of the message.
	 *
	 * @return The message data content-type.
	 */
	public string GetContentType() {
		return contentType;
	}

	/*
	 * Sets the content type of the message and takes the character set from it.
	 *
	 * @param newContentType The message data content type.
	 */
	public void SetContentType(string newContentType) {
		this.SetDirty(true);
		contentType = newContentType;
		ObjectList parameters = MimeParameter.ParseParameters(newContentType);
		for (int i=0;i < parameters.GetCount();i++) {
			MimeParameter parameter = (MimeParameter)parameters.Get(i);
			if (parameter.MatchesName("charset")) {
				charset = parameter.GetValue();
			}
		}
	}

	/*
	 * Returns the origin of the message.
	 */
	public string GetOrigin() {
		return origin;
	}

	/*
	 * Sets the origin of the message.
	 */
	public void SetOrigin(string newOrigin) {
		origin = newOrigin;
	}

	/*
	 * Returns the label.
	 */
	public string GetLabel() {
		return label;
	}

	/*
	 * Sets the label.
	 */
	public void SetLabel(string newLabel) {
		this.SetDirty(true);
		label = newLabel;
	}

	/*
	 * Returns the content name.
	 */
	public string GetContentName() {
		return contentName;
	}

	/*
	 * Sets the content name and derives the file name from it.
	 */
	public void SetContentName(string newName) {
		this.SetDirty(true);
		contentName = newName;
		SetFileName(new FilePath(newName).GetName());
	}

	/*
	 * Sets the content name without deriving the file name.
	 */
	public void SetContentNameRaw(string newName) {
		this.SetDirty(true);
		contentName = newName;
	}

	/*
	 * Returns the annotation.
	 */
	public string GetAnnotation() {
		return annotation;
	}

	/*
	 * Sets the annotation.
	 */
	public void SetAnnotation(string newAnnotation) {
		this.SetDirty(true);
		annotation = newAnnotation;
	}

	/*
	 * Returns the content stream.
	 */
	public ByteStream2 GetContentStream() {
		return contentStream;
	}

	/*
	 * Sets the content stream.
	 */
	public void SetContentStream(ByteStream2 newStream) {
		this.SetDirty(true);
		contentStream = newStream;
	}

	/*
	 * Returns the secondary stream.
	 */
	public ByteStream2 GetSecondaryStream() {
		return secondaryStream;
	}

	/*
	 * Sets the secondary stream.
	 */
	public void SetSecondaryStream(ByteStream2 newStream) {
		secondaryStream = newStream;
	}

	/*
	 * Returns the file name.
	 */
	public string GetFileName() {
		return fileName;
	}

	/*
	 * Sets the file name, without surrounding quotes.
	 */
	public void SetFileName(string newFileName) {
		this.SetDirty(true);
		if (newFileName != null && !newFileName.Equals("")) {
			int beginOffset = 0;
			int endOffset = newFileName.Length;
			while (beginOffset < newFileName.Length
					&& newFileName[beginOffset] == '\"') {
				beginOffset ++;
			}
			while (endOffset > beginOffset &&
					newFileName[endOffset - 1] == '\"') {
				endOffset --;
			}
			fileName = StringHelper.Substring(newFileName,
					beginOffset, endOffset);
		}
	}

	/*
	 * Sets the character set.
	 */
	public void SetCharset(string newCharset) {
		this.SetDirty(true);
		charset = newCharset;
	}

	/*
	 * Returns the character set.
	 */
	public override string GetCharset() {
		return charset;
	}

	/*
	 * Returns the content id.
	 */
	public string GetContentId() {
		return contentId;
	}

	/*
	 * Sets the content id.
	 */
	public void SetContentId(string newContentId) {
		this.SetDirty(true);
		contentId = newContentId;
	}

	/*
	 * Returns the number of parts.
	 */
	public int GetPartCount() {
		return Parts.GetCount();
	}

	/*
	 * Sets the number of parts.
	 */
	public void SetPartCount(int newSize) {
		this.SetDirty(true);
		if (newSize > Parts.GetCount()) {
			for (int i = Parts.GetCount();i < newSize;i++) {
				Parts.Add(new NamedProperty());
			}
		} else if (newSize < Parts.GetCount()) {
			Parts.SetCount(newSize);
		}
	}

	/*
	 * Returns the current index being used in the part operations.
	 */
	public int GetCurrentIndex() {
		return currentIndex;
	}

	/*
	 * Sets the current index to be used in the part operations.
	 */
	public void SetCurrentIndex(int newIndex) {
		currentIndex = newIndex;
	}

	/*
	 * Returns the name of the part at the current index.
	 */
	public string GetCurrentPartName() {
		return ((NamedProperty)Parts.Get(currentIndex)).GetName();
	}

	/*
	 * Sets the name of the part at the current index.
	 */
	public void SetCurrentPartName(string newName) {
		this.SetDirty(true);
		((NamedProperty)Parts.Get(currentIndex)).SetName(newName);
	}

	/*
	 * Returns the value of the part at the current index.
	 */
	public string GetCurrentPartValue() {
		return ((NamedProperty)Parts.Get(currentIndex)).GetValue();
	}

	/*
	 * Sets the value of the part at the current index.
	 */
	public void SetCurrentPartValue(string newValue) {
		this.SetDirty(true);
		((NamedProperty)Parts.Get(currentIndex)).SetValue(newValue);
	}

	/*
	 * Returns the subject of the message.
	 */
	public string GetSubject() {
		return subject;
	}

	/*
	 * Sets the subject of the message.
	 */
	public void SetSubject(string name) {
		this.SetDirty(true);
		subject = name;
	}

	/*
	 * Returns the transfer encoding.
	 */
	public string GetTransferEncoding() {
		return transferEncoding;
	}

	/*
	 * Sets the transfer encoding.
	 */
	public void SetTransferEncoding(string name) {
		this.SetDirty(true);
		transferEncoding = name;
	}

	/*
	 * Returns the content disposition.
	 */
	public string GetContentDisposition() {
		return contentDisposition;
	}

	/*
	 * Sets the content disposition.
	 */
	public void SetContentDisposition(string code) {
		this.SetDirty(true);
		contentDisposition = code;
	}

	/*
	 * Adds a part to the list of parts.
	 */
	public void AddPart(NamedProperty part) {
		this.SetDirty(true);
		Parts.Add(part);
	}


	/*
	 * Returns the list of parts.
	 */
	public ObjectList GetParts() {
		return Parts;
	}

	/*
	 * Sets whether this message has changed.
	 */
	public void SetDirty(bool value) {
		dirty = value;
	}

	/*
	 * Returns whether this message has changed.
	 */
	public bool IsDirty() {
		return dirty;
	}

	/*
	 * Returns whether this message is prepared.
	 */
	public bool IsPrepared() {
		return prepared;
	}

	/*
	 * Sets whether this message is prepared.
	 */
	public void SetPrepared(bool value) {
		prepared = value;
	}
}

}
