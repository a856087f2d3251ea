/*
 * Keeps four flags, two integers and three text fields, each text held in its own TextBuffer
 * behind a Get/Set pair. The constructor runs Reset, so a new record has every flag false, both
 * integers 0 and all three buffers cleared.
 */
namespace Ixvazo
{
	sealed class OptionsRecord
	{
		public OptionsRecord() => Reset();

		public void Reset()
		{
			isEnabled = false;
			visible = false;
			locked = false;
			archived = false;
			level = 0;
			count = 0;
			title.Clear();
			summary.Clear();
			notes.Clear();
		}

		public string GetTitle() => title.GetText();

		public void SetTitle(string value) => title.SetText(value);

		public bool GetIsEnabled() => isEnabled;

		public void SetIsEnabled(bool value) => isEnabled = value;

		public bool GetVisible() => visible;

		public void SetVisible(bool value) => visible = value;

		public bool GetLocked() => locked;

		public void SetLocked(bool value) => locked = value;

		public bool GetArchived() => archived;

		public void SetArchived(bool value) => archived = value;

		public int GetLevel() => level;

		public void SetLevel(int value) => level = value;

		public string GetSummary() => summary.GetText();

		public void SetSummary(string value) => summary.SetText(value);

		public string GetNotes() => notes.GetText();

		public void SetNotes(string value) => notes.SetText(value);

		public int GetCount() => count;

		public void SetCount(int value) => count = value;

		/// <summary>
		/// MemberwiseClone copies only references, so the clone and this record share the same
		/// three TextBuffer objects, while the flags and integers are copied by value.
		/// </summary>
		public object Clone() => MemberwiseClone();

		/// <summary>
		/// Copies all nine fields as values into this record's own buffers, so no buffer ends up
		/// shared; a null other throws at the first call, before anything changes.
		/// </summary>
		public void CopyFrom(OptionsRecord other)
		{
			SetTitle(other.GetTitle());
			SetIsEnabled(other.GetIsEnabled());
			SetVisible(other.GetVisible());
			SetLocked(other.GetLocked());
			SetArchived(other.GetArchived());
			SetLevel(other.GetLevel());
			SetSummary(other.GetSummary());
			SetNotes(other.GetNotes());
			SetCount(other.GetCount());
		}
		private bool isEnabled;
		private bool visible;
		private bool locked;
		private bool archived;
		private int level;
		private int count;
		private TextBuffer title = new TextBuffer();
		private TextBuffer summary = new TextBuffer();
		private TextBuffer notes = new TextBuffer();
	}
}
