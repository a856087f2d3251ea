/*
 * Holds one book entry: seven text buffers, two long ids and a long flags value, each with a
 * getter and setter. The constructor runs Reset, and calling Reset later puts an existing record
 * back into that same starting state. Clone and CopyFrom treat the buffers differently, as noted
 * at each.
 */
using System;

namespace Ixvazo
{
	internal sealed class BookRecord : ICloneable
	{
		private long firstId;

		private long lastId;

		private long flags;

		private TextBuffer title = new TextBuffer();

		private TextBuffer author = new TextBuffer();

		private TextBuffer genre = new TextBuffer();

		private TextBuffer summary = new TextBuffer();

		private TextBuffer language = new TextBuffer();

		private TextBuffer publisher = new TextBuffer();

		private TextBuffer isbn = new TextBuffer();

		public BookRecord()
		{
			Reset();
		}

		/// <summary>
		/// Both ids become -1 while flags becomes 0, so a reset record has no flag bits set.
		/// </summary>
		public void Reset()
		{
			firstId = -1L;
			lastId = -1L;
			flags = 0L;
			title.Clear();
			author.Clear();
			genre.Clear();
			summary.Clear();
			language.Clear();
			publisher.Clear();
			isbn.Clear();
		}

		public string Title()
		{
			return title.GetText();
		}

		public void SetTitle(string value)
		{
			title.SetText(value);
		}

		public string Author()
		{
			return author.GetText();
		}

		public void SetAuthor(string value)
		{
			author.SetText(value);
		}

		public long FirstId()
		{
			return firstId;
		}

		public void SetFirstId(long value)
		{
			firstId = value;
		}

		public string Genre()
		{
			return genre.GetText();
		}

		public void SetGenre(string value)
		{
			genre.SetText(value);
		}

		public string Summary()
		{
			return summary.GetText();
		}

		public void SetSummary(string value)
		{
			summary.SetText(value);
		}

		public string Language()
		{
			return language.GetText();
		}

		public void SetLanguage(string value)
		{
			language.SetText(value);
		}

		public long LastId()
		{
			return lastId;
		}

		public void SetLastId(long value)
		{
			lastId = value;
		}

		public string Publisher()
		{
			return publisher.GetText();
		}

		public void SetPublisher(string value)
		{
			publisher.SetText(value);
		}

		public string Isbn()
		{
			return isbn.GetText();
		}

		public void SetIsbn(string value)
		{
			isbn.SetText(value);
		}

		public long Flags()
		{
			return flags;
		}

		public void SetFlags(long value)
		{
			flags = value;
		}

		/// <summary>
		/// MemberwiseClone copies firstId, lastId and flags by value, but the clone points at the
		/// same seven TextBuffer objects as this record.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Copies all ten fields through the getters and setters into this record's existing
		/// buffers and values; a null other throws NullReferenceException on the first call.
		/// </summary>
		public void CopyFrom(BookRecord other)
		{
			this.SetTitle(other.Title());
			this.SetAuthor(other.Author());
			SetFirstId(other.FirstId());
			SetGenre(other.Genre());
			this.SetSummary(other.Summary());
			SetLanguage(other.Language());
			SetLastId(other.LastId());
			this.SetPublisher(other.Publisher());
			SetIsbn(other.Isbn());
			this.SetFlags(other.Flags());
		}
	}
}
