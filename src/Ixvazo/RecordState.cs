/*
 * Holds one record as nine scalar fields (four flags, two longs, three ints) and sixteen text
 * fields, each text kept in its own TextBuffer and read or written as a string through a Get/Set
 * pair. The constructor runs Reset, which sets every field: flags false, length, priority and
 * weight 0, index and timestamp -1, and every buffer cleared. Clone and CopyFrom both duplicate a
 * record, but they differ in whether the text buffers end up shared.
 */
namespace Ixvazo
{
	sealed class RecordState
	{
		public RecordState() => Reset();

		/// <summary>
		/// Sets all 25 fields, so calling it on a used record leaves it in the same state as a
		/// freshly built one; any field added to the class must be set here too, or its value would
		/// survive a Reset.
		/// </summary>
		public void Reset()
		{
			isActive = false;
			length = 0L;
			isLocked = false;
			isHidden = false;
			priority = 0;
			// Starting index and timestamp at -1 rather than 0 keeps a reset value distinct from a
			// real value of 0.
			index = -1;
			timestamp = -1L;
			isDeleted = false;
			weight = 0;
			name.Clear();
			description.Clear();
			category.Clear();
			tag.Clear();
			owner.Clear();
			source.Clear();
			target.Clear();
			note.Clear();
			alias.Clear();
			label.Clear();
			extra.Clear();
			comment.Clear();
			code.Clear();
			reference.Clear();
			version.Clear();
			signature.Clear();
		}

		public string GetName() => name.GetText();

		public void SetName(string value) => name.SetText(value);

		public string GetDescription() => description.GetText();

		public void SetDescription(string value) => description.SetText(value);

		public bool GetIsActive() => isActive;

		public void SetIsActive(bool value) => isActive = value;

		public string GetCategory() => category.GetText();

		public void SetCategory(string value) => category.SetText(value);

		public string GetTag() => tag.GetText();

		public void SetTag(string value) => tag.SetText(value);

		public string GetOwner() => owner.GetText();

		public void SetOwner(string value) => owner.SetText(value);

		public string GetSource() => source.GetText();

		public void SetSource(string value) => source.SetText(value);

		public string GetTarget() => target.GetText();

		public void SetTarget(string value) => target.SetText(value);

		public string GetNote() => note.GetText();

		public void SetNote(string value) => note.SetText(value);

		public long GetLength() => length;

		public void SetLength(long value) => length = value;

		public string GetAlias() => alias.GetText();

		public void SetAlias(string value) => alias.SetText(value);

		public string GetLabel() => label.GetText();

		public void SetLabel(string value) => label.SetText(value);

		public string GetExtra() => extra.GetText();

		public void SetExtra(string value) => extra.SetText(value);

		public string GetComment() => comment.GetText();

		public void SetComment(string value) => comment.SetText(value);

		public bool GetIsLocked() => isLocked;

		public void SetIsLocked(bool value) => isLocked = value;

		public bool GetIsHidden() => isHidden;

		public void SetIsHidden(bool value) => isHidden = value;

		public int GetPriority() => priority;

		public void SetPriority(int value) => priority = value;

		public int GetIndex() => index;

		public void SetIndex(int value) => index = value;

		public string GetCode() => code.GetText();

		public void SetCode(string value) => code.SetText(value);

		public string GetReference() => reference.GetText();

		public void SetReference(string value) => reference.SetText(value);

		public long GetTimestamp() => timestamp;

		public void SetTimestamp(long value) => timestamp = value;

		public string GetVersion() => version.GetText();

		public void SetVersion(string value) => version.SetText(value);

		public bool GetIsDeleted() => isDeleted;

		public void SetIsDeleted(bool value) => isDeleted = value;

		public string GetSignature() => signature.GetText();

		public void SetSignature(string value) => signature.SetText(value);

		public int GetWeight() => weight;

		public void SetWeight(int value) => weight = value;

		/// <summary>
		/// MemberwiseClone copies field values only, so the sixteen TextBuffer references are
		/// shared: text set through the clone's SetName, for example, goes into the same buffer
		/// this record's GetName reads. The nine scalars are copied and stay independent.
		/// </summary>
		public object Clone() => MemberwiseClone();

		/// <summary>
		/// Copies all 25 fields one accessor pair at a time, passing text as strings into this
		/// record's own buffers, so afterwards no buffer is shared with other. A null other throws
		/// at other.GetName() before anything changes, but an exception in a later setter would
		/// leave the record partly copied.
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
		/// <summary>
		/// The nine scalars are stored directly and copied by value in both Clone and CopyFrom.
		/// </summary>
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
		/// Each text field gets its buffer when the object is built, and no method of the class
		/// replaces it; Reset and the setters change only the buffer's contents.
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
