/*
 * Holds one imported entry: six text buffers and two long indexes, each with a getter and setter.
 * The constructor calls Reset, which leaves both indexes at -1 and every buffer cleared. Unlike
 * the other record types here it has no CopyFrom, so Clone is its only copying path.
 */
using System;

namespace Ixvazo
{
	internal sealed class ImportRecord : ICloneable
	{
		private long firstIndex;

		private long lastIndex;

		private TextBuffer name = new TextBuffer();

		private TextBuffer title = new TextBuffer();

		private TextBuffer path = new TextBuffer();

		private TextBuffer code = new TextBuffer();

		private TextBuffer label = new TextBuffer();

		private TextBuffer note = new TextBuffer();

		public ImportRecord()
		{
			this.Reset();
		}

		/// <summary>
		/// Sets both indexes back to -1 and empties all six buffers, giving the same state a new
		/// record has.
		/// </summary>
		public void Reset()
		{
			firstIndex = -1L;
			lastIndex = -1L;
			name.Clear();
			title.Clear();
			path.Clear();
			code.Clear();
			label.Clear();
			note.Clear();
		}

		public string Name()
		{
			return name.GetText();
		}

		public void SetName(string value)
		{
			name.SetText(value);
		}

		public string Title()
		{
			return title.GetText();
		}

		public void SetTitle(string value)
		{
			title.SetText(value);
		}

		public string Path()
		{
			return path.GetText();
		}

		public void SetPath(string value)
		{
			path.SetText(value);
		}

		public string Code()
		{
			return code.GetText();
		}

		public void SetCode(string value)
		{
			code.SetText(value);
		}

		public string Label()
		{
			return label.GetText();
		}

		public void SetLabel(string value)
		{
			label.SetText(value);
		}

		public string Note()
		{
			return note.GetText();
		}

		public void SetNote(string value)
		{
			note.SetText(value);
		}

		public long FirstIndex()
		{
			return firstIndex;
		}

		public void SetFirstIndex(long value)
		{
			firstIndex = value;
		}

		public long LastIndex()
		{
			return lastIndex;
		}

		public void SetLastIndex(long value)
		{
			lastIndex = value;
		}

		/// <summary>
		/// MemberwiseClone copies the two indexes by value, but the clone holds the same six
		/// TextBuffer objects as this record.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
