using System;
namespace Ixvazo
{
	
	/// <summary> Delimiters in an interchange.
	/// 
	/// </summary>
	internal sealed class DelimiterSet:AtomBase
	{
		/// <summary>
		/// All delimiters start at '\0', which this class treats as unset.
		/// </summary>
		private char m_cSegment;
		private char m_cComposite;
		private char m_cRepetition;
		private char m_cLL;
		private char m_cDecimalNotation;
		private char m_cRelease;
		private char m_cAlternateDecimalNotation;
		
		public DelimiterSet()
		{
			m_cSegment = '\0';
			m_cComposite = '\0';
			m_cRepetition = '\0';
			m_cLL = '\0';
			m_cDecimalNotation = '\0';
			m_cRelease = '\0';
			m_cAlternateDecimalNotation = '\0';
		}
		
		/// <summary> Reset the delimiters to a blank state.</summary>
		public void  Reset()
		{
			m_cSegment = '\0';
			m_cComposite = '\0';
			m_cRepetition = '\0';
			m_cLL = '\0';
			m_cDecimalNotation = '\0';
			m_cRelease = '\0';
			m_cAlternateDecimalNotation = '\0';
		}
		
		/// <summary> Get Release Character</summary>
		public char GetReleaseCharacter()
		{
			return m_cRelease;
		}
		/// <summary> Set Release Character</summary>
		public void  SetReleaseCharacter(char ch)
		{
			m_cRelease = ch;
		}
		
		/// <summary> Get Repetition Separator</summary>
		public char GetRepetitionSeparator()
		{
			return m_cDecimalNotation;
		}
		
		/// <summary> Set Repetition Separator</summary>
		public void  SetRepetitionSeparator(char ch)
		{
			m_cDecimalNotation = ch;
		}
		
		/// <summary> Get Sub Element Separator</summary>
		public char GetSubElementSeparator()
		{
			return m_cRepetition;
		}
		
		/// <summary> Set Sub Element Separator</summary>
		public void  SetSubElementSeparator(char ch)
		{
			m_cRepetition = ch;
		}
		
		/// <summary> Get Component Separator</summary>
		public char GetComponentSeparator()
		{
			return m_cLL;
		}
		
		/// <summary> Set Component Separator</summary>
		public void  SetComponentSeparator(char ch)
		{
			m_cLL = ch;
		}
		
		/// <summary>Get Element Separator </summary>
		public char GetElementSeparator()
		{
			return m_cComposite;
		}
		/// <summary>Set Element Separator </summary>
		public void  SetElementSeparator(char ch)
		{
			m_cComposite = ch;
		}
		
		/// <summary>Get Segment Terminator </summary>
		public char GetSegmentTerminator()
		{
			return m_cSegment;
		}
		/// <summary>Set Segment Terminator </summary>
		public void  SetSegmentTerminator(char ch)
		{
			m_cSegment = ch;
		}
		
		/// <summary>Get Decimal Mark, falling back to the Element Separator </summary>
		public char GetDecimalMark()
		{
			// A '\0' decimal mark counts as unset, and the element separator is used in its place.
			if (m_cAlternateDecimalNotation != 0)
			{
				return m_cAlternateDecimalNotation;
			}
			return GetElementSeparator();
		}
		/// <summary>Set Decimal Mark </summary>
		public void  SetDecimalMark(char ch)
		{
			m_cAlternateDecimalNotation = ch;
		}
		
		public bool IsTerminatorOrSeparator(char delim)
		{
			// This covers the segment terminator, element separator, repetition separator and
			// decimal mark, but not the release character.
			return (IsSegmentTerminatorChar(delim) || delim == GetElementSeparator() || delim == GetRepetitionSeparator() || delim == GetDecimalMark());
		}
		
		/// <summary> Checks whether the delimiters are blank.</summary>
		/// <returns> Returns true if they are all blank.
		/// </returns>
		public bool IsEmpty()
		{
			// True only when all seven characters are '\0', including the decimal mark and release
			// character.
			return (m_cSegment == 0 && m_cComposite == 0 && m_cRepetition == 0 && m_cLL == 0 && m_cDecimalNotation == 0 && m_cRelease == 0 && m_cAlternateDecimalNotation == 0);
		}
		
		public bool IsDoubledElementSeparator(char ch1, char ch2)
		{
			return ((ch1 == GetElementSeparator()) && (ch2 == GetElementSeparator()));
		}
		
		public bool IsSeparatorChar(char delim)
		{
			return (IsSubElementSeparatorChar(delim) || IsTerminatorOrSeparator(delim));
		}
		public bool IsDelimiterChar(char delim)
		{
			return (IsComponentSeparatorChar(delim) || IsSeparatorChar(delim));
		}
		
		/// <summary> Checks if the character is the Segment Terminator.</summary>
		/// <param name="delim">character to check.
		/// </param>
		/// <returns> Returns true if the character is the Segment Terminator,
		/// or a line break when no terminator is set.
		/// </returns>
		public bool IsSegmentTerminatorChar(char delim)
		{
			// When no terminator is set, both CR and LF end a segment. Once a terminator is set,
			// only that character does.
			return (((delim == this.GetSegmentTerminator()) || ((this.GetSegmentTerminator() == '\0') && ((delim == '\r') || (delim == '\n')))));
		}
		
		/// <summary> Checks if the character is the Release Character.</summary>
		/// <param name="delim">character to check.
		/// </param>
		/// <returns> Returns true if the character is the Release Character.
		/// </returns>
		public bool IsReleaseCharacter(char delim)
		{
			return (delim == GetReleaseCharacter());
		}
		
		public bool IsSubElementSeparatorChar(char delim)
		{
			return (delim == this.GetSubElementSeparator());
		}
		
		public bool IsComponentSeparatorChar(char delim)
		{
			return delim == this.GetComponentSeparator();
		}
		
		/// <summary> Returns true if ch is one of the defined delimiters.</summary>
		/// <param name="ch">Character to test:</param>
		/// <returns> true if ch is a delimiter
		/// </returns>
		public bool IsAnyDefinedChar(char ch)
		{
			// Unset delimiters are '\0', so a NUL character in a value matches them and is treated
			// as a delimiter.
			return ch == GetSegmentTerminator() || ch == GetElementSeparator() || ch == GetRepetitionSeparator() || ch == GetReleaseCharacter() || ch == GetSubElementSeparator() || ch == GetComponentSeparator() || ch == GetDecimalMark();
		}
		
		/// <summary> Escapes all instances of the delimiters by prefixing them with the release character.
		/// 
		/// </summary>
		/// <param name="attrValue">Attribute data
		/// </param>
		/// <param name="attr">internal storage for the attribute data. Output variable.
		/// </param>
		public void  EscapeValue(System.String attrValue, System.Text.StringBuilder attr)
		{
			// A null value appends nothing and raises no error.
			if (attrValue == null)
				return ;
			int len = attrValue.Length;
			char ch;
			for (int i = 0; i < len; i++)
			{
				ch = attrValue[i];
				if (IsAnyDefinedChar(ch))
				{
					// Any delimiter in a value needs a release character; without one, error 1099
					// is raised and the value stays only partly appended.
					if (GetReleaseCharacter() == 0)
					{
						System.String sMessage = "A delimiter is present in the document (" + ch + "), but no release character has been set, or this standard does not support it. If the standard allows for a release character, define it, or remove the delimiter (" + ch + ") from the values to translate this document.";
						throw new PgpException(1099, sMessage);
					}
					// The release character is written just before the delimiter. Example: release
					// '?' and element separator '*' turn "A*B" into "A?*B".
					attr.Append(GetReleaseCharacter()); //escape it
				}
				attr.Append(ch);
			}
		}
		
		/// <summary> Copy the contents of a delimiter set into this one.  All contents of this
		/// set are replaced by the contents of the given set.
		/// 
		/// </summary>
		/// <param name="mXmTemplate">Set from which to copy.
		/// </param>
		public void  CopyFrom(DelimiterSet mXmTemplate)
		{
			// Base data is copied first, then all seven characters are replaced, including unset
			// '\0' ones.
			base.CopyBaseFrom(mXmTemplate);
			this.m_cSegment = mXmTemplate.m_cSegment;
			this.m_cComposite = mXmTemplate.m_cComposite;
			this.m_cRepetition = mXmTemplate.m_cRepetition;
			this.m_cLL = mXmTemplate.m_cLL;
			this.m_cDecimalNotation = mXmTemplate.m_cDecimalNotation;
			this.m_cRelease = mXmTemplate.m_cRelease;
			this.m_cAlternateDecimalNotation = mXmTemplate.m_cAlternateDecimalNotation;
		}
	}
}
