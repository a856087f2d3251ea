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

		public void Reset()
		{
			// Both ids reset to -1 and flags to 0, so a reset book has no range and no flags set.
			firstId = -1L;
			lastId = -1L;
			flags = 0L;
			title.B();
			author.B();
			genre.B();
			summary.B();
			language.B();
			publisher.B();
			isbn.B();
		}

		public string Title()
		{
			return title.H();
		}

		public void SetTitle(string value)
		{
			title.m(value);
		}

		public string Author()
		{
			return author.H();
		}

		public void SetAuthor(string value)
		{
			author.m(value);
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
			return genre.H();
		}

		public void SetGenre(string value)
		{
			genre.m(value);
		}

		public string Summary()
		{
			return summary.H();
		}

		public void SetSummary(string value)
		{
			summary.m(value);
		}

		public string Language()
		{
			return language.H();
		}

		public void SetLanguage(string value)
		{
			language.m(value);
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
			return publisher.H();
		}

		public void SetPublisher(string value)
		{
			publisher.m(value);
		}

		public string Isbn()
		{
			return isbn.H();
		}

		public void SetIsbn(string value)
		{
			isbn.m(value);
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
		/// MemberwiseClone shares all seven TextBuffer fields between the copy and the original, so
		/// editing title or any other text on one also edits the other. The three long fields are
		/// copied by value.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Copies every field, texts and the three longs, through the setters. The target keeps its
		/// own buffers, so the two books do not share state afterwards. A null other throws
		/// NullReferenceException before any field is written.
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
