/*
 * Holds a contact's name, email and phone as text buffers and a long rank. Reset, which the
 * constructor runs, sets rank to -1 and clears the buffers. Clone shares buffers with the
 * original, while CopyFrom copies text into this contact's own buffers.
 */
using System;

namespace Ixvazo
{
	internal sealed class Contact : ICloneable
	{
		private long rank;

		private TextBuffer name = new TextBuffer();

		private TextBuffer email = new TextBuffer();

		private TextBuffer phone = new TextBuffer();

		public Contact()
		{
			Reset();
		}

		public void Reset()
		{
			rank = -1L;
			name.Clear();
			email.Clear();
			phone.Clear();
		}

		public string Name()
		{
			return name.GetText();
		}

		public void SetName(string value)
		{
			name.SetText(value);
		}

		public string Email()
		{
			return email.GetText();
		}

		public void SetEmail(string value)
		{
			email.SetText(value);
		}

		public string Phone()
		{
			return phone.GetText();
		}

		public void SetPhone(string value)
		{
			phone.SetText(value);
		}

		public long Rank()
		{
			return rank;
		}

		public void SetRank(long value)
		{
			rank = value;
		}

		/// <summary>
		/// Shallow copy: only rank is duplicated, and the three buffers are shared.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		public void CopyFrom(Contact other)
		{
			this.SetName(other.Name());
			SetEmail(other.Email());
			SetPhone(other.Phone());
			this.SetRank(other.Rank());
		}
	}
}
