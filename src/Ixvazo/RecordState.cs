namespace Ixvazo
{
	/// <summary>
	/// Holds one item's state. Flag and number fields are stored directly. Each text field lives in
	/// its own TextBuffer that this record creates.
	/// </summary>
	sealed class RecordState
	{
		/// <summary>
		/// Field initializers run before this body, so every buffer exists by the time Reset
		/// reaches it.
		/// </summary>
		public RecordState() => Reset();

		/// <summary>
		/// Puts every field back to its starting value. Index and timestamp go to -1, not 0, so a
		/// reset record does not match one where they were set to 0.
		/// </summary>
		public void Reset()
		{
			isActive = false;
			length = 0L;
			isLocked = false;
			isHidden = false;
			priority = 0;
			index = -1;
			timestamp = -1L;
			isDeleted = false;
			weight = 0;
			name.ClearContent();
			description.ClearContent();
			category.ClearContent();
			tag.ClearContent();
			owner.ClearContent();
			source.ClearContent();
			target.ClearContent();
			note.ClearContent();
			alias.ClearContent();
			label.ClearContent();
			extra.ClearContent();
			comment.ClearContent();
			code.ClearContent();
			reference.ClearContent();
			version.ClearContent();
			signature.ClearContent();
		}

		public string GetName() => name.ToText();

		public void SetName(string value) => name.SetContent(value);

		public string GetDescription() => description.ToText();

		public void SetDescription(string value) => description.SetContent(value);

		public bool GetIsActive() => isActive;

		public void SetIsActive(bool value) => isActive = value;

		public string GetCategory() => category.ToText();

		public void SetCategory(string value) => category.SetContent(value);

		public string GetTag() => tag.ToText();

		public void SetTag(string value) => tag.SetContent(value);

		public string GetOwner() => owner.ToText();

		public void SetOwner(string value) => owner.SetContent(value);

		public string GetSource() => source.ToText();

		public void SetSource(string value) => source.SetContent(value);

		public string GetTarget() => target.ToText();

		public void SetTarget(string value) => target.SetContent(value);

		public string GetNote() => note.ToText();

		public void SetNote(string value) => note.SetContent(value);

		public long GetLength() => length;

		public void SetLength(long value) => length = value;

		public string GetAlias() => alias.ToText();

		public void SetAlias(string value) => alias.SetContent(value);

		public string GetLabel() => label.ToText();

		public void SetLabel(string value) => label.SetContent(value);

		public string GetExtra() => extra.ToText();

		public void SetExtra(string value) => extra.SetContent(value);

		public string GetComment() => comment.ToText();

		public void SetComment(string value) => comment.SetContent(value);

		public bool GetIsLocked() => isLocked;

		public void SetIsLocked(bool value) => isLocked = value;

		public bool GetIsHidden() => isHidden;

		public void SetIsHidden(bool value) => isHidden = value;

		public int GetPriority() => priority;

		public void SetPriority(int value) => priority = value;

		public int GetIndex() => index;

		public void SetIndex(int value) => index = value;

		public string GetCode() => code.ToText();

		public void SetCode(string value) => code.SetContent(value);

		public string GetReference() => reference.ToText();

		public void SetReference(string value) => reference.SetContent(value);

		public long GetTimestamp() => timestamp;

		public void SetTimestamp(long value) => timestamp = value;

		public string GetVersion() => version.ToText();

		public void SetVersion(string value) => version.SetContent(value);

		public bool GetIsDeleted() => isDeleted;

		public void SetIsDeleted(bool value) => isDeleted = value;

		public string GetSignature() => signature.ToText();

		public void SetSignature(string value) => signature.SetContent(value);

		public int GetWeight() => weight;

		public void SetWeight(int value) => weight = value;

		/// <summary>
		/// MemberwiseClone is shallow, so the clone holds the same TextBuffer objects as this
		/// record. Setting a text field on either one changes both. Only the flag and number fields
		/// are independent copies.
		/// </summary>
		public object Clone() => MemberwiseClone();

		/// <summary>
		/// Copies field by field through the getters and setters, so this record keeps its own
		/// buffer objects rather than taking other's. Any new field must be added here and in
		/// Reset, or it will keep a stale value. A null other throws on the first getter.
		/// </summary>
		public void CopyFrom(RecordState other)
		{
			SetName(other.GetName());
			SetDescription(other.GetDescription());
			SetIsActive(other.GetIsActive());
			SetCategory(other.GetCategory());
			SetTag(other.GetTag());
			this.SetOwner(other.GetOwner());
			SetSource(other.GetSource());
			SetTarget(other.GetTarget());
			SetNote(other.GetNote());
			this.SetLength(other.GetLength());
			SetAlias(other.GetAlias());
			this.SetLabel(other.GetLabel());
			SetExtra(other.GetExtra());
			this.SetComment(other.GetComment());
			SetIsLocked(other.GetIsLocked());
			this.SetIsHidden(other.GetIsHidden());
			SetPriority(other.GetPriority());
			SetIndex(other.GetIndex());
			this.SetCode(other.GetCode());
			SetReference(other.GetReference());
			this.SetTimestamp(other.GetTimestamp());
			SetVersion(other.GetVersion());
			this.SetIsDeleted(other.GetIsDeleted());
			this.SetSignature(other.GetSignature());
			SetWeight(other.GetWeight());
		}
		private bool isActive;
		private long length;
		private bool isLocked;
		private bool isHidden;
		private int priority;
		private int index;
		private long timestamp;
		private bool isDeleted;
		private int weight;
		/// <summary>
		/// These buffers are created once per instance and are never replaced; Reset and the
		/// setters only change their contents.
		/// </summary>
		private TextBuffer name = new TextBuffer();
		private TextBuffer description = new TextBuffer();
		private TextBuffer category = new TextBuffer();
		private TextBuffer tag = new TextBuffer();
		private TextBuffer owner = new TextBuffer();
		private TextBuffer source = new TextBuffer();
		private TextBuffer target = new TextBuffer();
		private TextBuffer note = new TextBuffer();
		private TextBuffer alias = new TextBuffer();
		private TextBuffer label = new TextBuffer();
		private TextBuffer extra = new TextBuffer();
		private TextBuffer comment = new TextBuffer();
		private TextBuffer code = new TextBuffer();
		private TextBuffer reference = new TextBuffer();
		private TextBuffer version = new TextBuffer();
		private TextBuffer signature = new TextBuffer();
	}
}
