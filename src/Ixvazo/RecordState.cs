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
			name.B();
			description.B();
			category.B();
			tag.B();
			owner.B();
			source.B();
			target.B();
			note.B();
			alias.B();
			label.B();
			extra.B();
			comment.B();
			code.B();
			reference.B();
			version.B();
			signature.B();
		}

		public string GetName() => name.H();

		public void SetName(string value) => name.m(value);

		public string GetDescription() => description.H();

		public void SetDescription(string value) => description.m(value);

		public bool GetIsActive() => isActive;

		public void SetIsActive(bool value) => isActive = value;

		public string GetCategory() => category.H();

		public void SetCategory(string value) => category.m(value);

		public string GetTag() => tag.H();

		public void SetTag(string value) => tag.m(value);

		public string GetOwner() => owner.H();

		public void SetOwner(string value) => owner.m(value);

		public string GetSource() => source.H();

		public void SetSource(string value) => source.m(value);

		public string GetTarget() => target.H();

		public void SetTarget(string value) => target.m(value);

		public string GetNote() => note.H();

		public void SetNote(string value) => note.m(value);

		public long GetLength() => length;

		public void SetLength(long value) => length = value;

		public string GetAlias() => alias.H();

		public void SetAlias(string value) => alias.m(value);

		public string GetLabel() => label.H();

		public void SetLabel(string value) => label.m(value);

		public string GetExtra() => extra.H();

		public void SetExtra(string value) => extra.m(value);

		public string GetComment() => comment.H();

		public void SetComment(string value) => comment.m(value);

		public bool GetIsLocked() => isLocked;

		public void SetIsLocked(bool value) => isLocked = value;

		public bool GetIsHidden() => isHidden;

		public void SetIsHidden(bool value) => isHidden = value;

		public int GetPriority() => priority;

		public void SetPriority(int value) => priority = value;

		public int GetIndex() => index;

		public void SetIndex(int value) => index = value;

		public string GetCode() => code.H();

		public void SetCode(string value) => code.m(value);

		public string GetReference() => reference.H();

		public void SetReference(string value) => reference.m(value);

		public long GetTimestamp() => timestamp;

		public void SetTimestamp(long value) => timestamp = value;

		public string GetVersion() => version.H();

		public void SetVersion(string value) => version.m(value);

		public bool GetIsDeleted() => isDeleted;

		public void SetIsDeleted(bool value) => isDeleted = value;

		public string GetSignature() => signature.H();

		public void SetSignature(string value) => signature.m(value);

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
