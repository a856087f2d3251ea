/*
 * Holds a first and last name in two text buffers. There is no Reset: the parameterless
 * constructor leaves both buffers as newly built, and the second constructor sets their text.
 * Clone shares the buffers, while CopyFrom copies the text.
 */
using System;

namespace Ixvazo
{
	internal sealed class NamePair : ICloneable
	{
		private TextBuffer firstName = new TextBuffer();

		private TextBuffer lastName = new TextBuffer();

		public NamePair()
		{
		}

		public NamePair(string first, string last)
		{
			firstName.SetText(first);
			lastName.SetText(last);
		}

		public string FirstName()
		{
			return firstName.GetText();
		}

		public void SetFirstName(string value)
		{
			firstName.SetText(value);
		}

		public string LastName()
		{
			return lastName.GetText();
		}

		public void SetLastName(string value)
		{
			lastName.SetText(value);
		}

		public object Clone()
		{
			// Shallow copy: both buffers are shared with the clone.
			return MemberwiseClone();
		}

		public void CopyFrom(NamePair other)
		{
			SetFirstName(other.FirstName());
			SetLastName(other.LastName());
		}
	}
}
