/*
 * Turns delimited text into Segment3 objects one character at a time, driven by a four-value
 * state: scanning for a tag, reading a field value, reading components and reading sub components.
 * ProcessChar handles the release character, dispatches to the handler for the current state, then
 * adds or trims fields and closes the segment on a terminator. Every state change goes through
 * setState, which also empties the shared text buffer, so a handler must take the buffered text
 * before switching. Finished segments are kept as the last segment and reported to a listener if
 * one is set. ProcessClosingAngle and ProcessClosingBrace instead pass buffered blocks to outside
 * parsers.
 */
using System;
using System.Text;

namespace Ixvazo
{
	/// <summary> Reads delimited segment text one character at a time, builds segments with
	/// their fields and components and reports every finished segment to a listener.
	/// </summary>
	internal class ElementParser : AtomBase
	{
		//Possible states of the parser.
		protected internal const int StateScanning = 0;
		protected internal const int StateReadingValue = 1;
		protected internal const int StateReadingComponent = 2;
		protected internal const int StateReadingRepetition = 3;

		/// <summary>
		/// Selects which handler ProcessChar calls; holds one of the four State constants.
		/// </summary>
		private int state;
		private Segment3 currentContainer;
		private Segment3 lastAssembledContainer;
		/// <summary>
		/// Set after a release character, so the next character goes into the buffer as plain text.
		/// </summary>
		private bool delayCharReading;
		/// <summary>
		/// Applied to each segment when its tag is read; ResetState clears it.
		/// </summary>
		private LoopDefinition rLocation;

		private ISecurityWriter listener;
		private DelimiterSet rInterchangeDelims = new DelimiterSet();

		//Value Storage
		private readonly System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();

		public ElementParser()
		{
			Reset();
			state = StateScanning;
			delayCharReading = false;

			currentContainer = null;
			lastAssembledContainer = null;
			rLocation = null;
			listener = null;
		}

		public void SetListener(ISecurityWriter inLegacy)
		{
			// Clearing the last segment here means GetLastSegment returns null until a new segment
			// is completed.
			Reset();

			listener = inLegacy;
			currentContainer = null;
			lastAssembledContainer = null;
			rLocation = null;
		}

		public void SetDelimiters(DelimiterSet delims)
		{
			rInterchangeDelims.CopyFrom(delims);
		}

		public virtual void SetLoopDefinition(LoopDefinition locInfo)
		{
			rLocation = locInfo;
		}

		public Segment3 GetLastSegment()
		{
			return lastAssembledContainer;
		}

		/// <summary>
		/// Leaves the last completed segment in place, so it can still be read after Flush or a
		/// terminator.
		/// </summary>
		public void ResetState()
		{
			setState(StateScanning);
			currentContainer = null;
			rLocation = null;
		}

		public void Reset()
		{
			ResetState();
		}

		public virtual void Flush()
		{
			if (currentContainer != null)
			{
				// Text left in the buffer at the end of input is ended as if an element separator
				// followed it.
				if (state == StateReadingValue && strBuilder.Length > 0)
				{
					//if the input ends in a text then get it.
					EndValue(rInterchangeDelims.GetElementSeparator());
				}
				CompleteSegment(currentContainer);
				ResetState();
			}
		}



		public void ProcessText(EdiInputSource iBuffer, System.String iString)
		{
			for (int stringIndex = 0; stringIndex < iString.Length; ++stringIndex)
			{
				ProcessChar(iBuffer, iString[stringIndex]);
			}
		}

		/// Reads One Character At a Time. *///
		public void ProcessChar(EdiInputSource rStruct, char rCh)
		{
			// Kept to detect the step from scanning to reading a value further down.
			int prevState = state;

			// The character after a release character is stored literally, even a delimiter or
			// another release character; with '?' as the release character, ?+ puts a plus into
			// the value.
			if (delayCharReading == true)
			{
				strBuilder.Append(rCh);
				delayCharReading = false;
				return;
			}
			else
			{
				if (rCh == rInterchangeDelims.GetReleaseCharacter())
				{
					delayCharReading = true;
					return;
				}
			}

			switch (state)
			{
			    case StateScanning:
				    ReadSegmentTag(rStruct, rCh);
				    break;

			    case StateReadingValue:
				    ReadValue(rCh);
				    break;

			    case StateReadingComponent:
				    doFieldComponent(rCh);
				    break;

			    case StateReadingRepetition:
				    doFieldSubComponent(rCh);
				    break;
			}


			if (currentContainer != null)
			{
				// A field is opened when a tag has just been read and on every element separator
				// or decimal mark. The field is added after the handler ran, so EndValue has
				// already stored the finished value into the previous field. With '+' as
				// separator, in STX+A+B the first '+' opens field 0 and the second stores A there
				// and opens field 1.
				if ((prevState == StateScanning && state == StateReadingValue) ||
				    (rCh == rInterchangeDelims.GetElementSeparator() || rCh == rInterchangeDelims.GetDecimalMark()))
				{
					currentContainer.AddField(new CompositeElement(rStruct.line, rStruct.column));
				}
				else if (rCh == rInterchangeDelims.GetRepetitionSeparator())
				{
					currentContainer.TrimLastField();
				}
			}

			// On a terminator, unfinished text is ended and the segment completed; the state is
			// reset even when no segment was open.
			if (IsSegmentTerminator(rCh) == true)
			{
				if (currentContainer != null)
				{
					if (state == StateReadingValue && strBuilder.Length > 0)
					{
						//if the line ends in a text then get it.
						EndValue(rCh);
					}
					CompleteSegment(currentContainer);
				}

				ResetState();
			}
		}

		public void ProcessClosingAngle(EdiInputSource iBuffer, char iChar1, EdiToXmlConverter iXmlLexer)
		{
			// Characters pile up in the buffer until '>' arrives; the whole buffered text,
			// including that character, then goes to the lexer.
			strBuilder.Append(iChar1);

			if (iChar1 == '>')
			{
				string[] parser_error = new string[1];

				Segment3 containerSegment = iXmlLexer.ParseText(strBuilder.ToString(), parser_error);
				// The buffer is emptied before the result is checked, so a failed block is
				// discarded either way; a null result with an empty or missing error message is
				// ignored.
				Hl7Utilities.TruncateBuilder(strBuilder, 0);

				if (containerSegment != null)
				{
					currentContainer = containerSegment;
					this.CompleteSegment(currentContainer);
					ResetState();
				}
				else
				{
					if (parser_error[0] != null && parser_error[0].Length > 0)
					{
						throw new PgpException(1099, parser_error[0]);
					}
				}
			}
		}

		public void ProcessClosingBrace(EdiInputSource parseBuffer, char iChar, EdiDocumentHandler textFileParser)
		{
			// Works like ProcessClosingAngle, with '}' ending the block and the document handler
			// reading it.
			strBuilder.Append(iChar);

			if (iChar == '}')
			{
				string[] texterror = new string[1];

				Segment3 segments = textFileParser.ReadDocumentElement(strBuilder.ToString(), texterror);
				Hl7Utilities.TruncateBuilder(strBuilder, 0);

				if (segments != null)
				{
					currentContainer = segments;
					this.CompleteSegment(currentContainer);
					
					ResetState();
				}
				else
				{
					if (texterror[0] != null && texterror[0].Length > 0)
					{
						throw new PgpException(1099, texterror[0]);
					}
				}
			}
		}

		protected internal virtual bool IsSegmentTerminator(char ch)
		{
			return rInterchangeDelims.IsSegmentTerminatorChar(ch);
		}

		protected internal virtual bool IsElementSeparator(char ch)
		{
			return rInterchangeDelims.IsTerminatorOrSeparator(ch);
		}

		protected internal virtual void ReadSegmentTag(EdiInputSource parserBuffer, char rCh)
		{
			// Whitespace is skipped while scanning for a tag, unless that character is the decimal
			// mark.
			if (!Hl7Utilities.IsWhiteSpaceChar(rCh) || rCh == rInterchangeDelims.GetDecimalMark())
			{
				if (IsElementSeparator(rCh))
				{
					StartSegment(parserBuffer);
				}
				else
				{
					// A CR or LF before the first tag character is dropped.
					if (strBuilder.Length == 0)
					{
						if (rCh == '\r' || rCh == '\n')
						{
							return;
						}
					}
					strBuilder.Append(rCh);
				}
			}
		}

		protected internal virtual void StartSegment(EdiInputSource parserBuffer)
		{
			// The start column is the reader column minus the tag length minus one; for example,
			// column 10 with tag STX gives 6.
			currentContainer = new Segment3(parserBuffer.line, parserBuffer.column - strBuilder.Length - 1);
			currentContainer.SetCachedValue(strBuilder.ToString());

			ReportTag(currentContainer.GetCachedValue());

			if (rLocation != null)
			{
				currentContainer.ApplySchema(rLocation);
			}

			// setState empties the buffer, which has already been read as the tag.
			setState(StateReadingValue);
		}

		//--------------States - VALUE-->COMPONENT-->REPETITION-> ...
		protected internal virtual void ReadValue(char rCh)
		{
			if (rInterchangeDelims.IsSubElementSeparatorChar(rCh) || rInterchangeDelims.IsTerminatorOrSeparator(rCh))
			{
				EndValue(rCh);
			}
			else
			{
				strBuilder.Append(rCh);
			}
		}

		protected internal void EndValue(char rCh)
		{
			bool finalState = false;

			// The definition is looked up by the index of the last field, the one this value
			// belongs to, since ProcessChar adds the next field only after this call returns.
			FieldDefinitionBase keyLocation = currentContainer.GetElementDefinition(currentContainer.GetFieldCount() - 1);

			// A sub-element separator always makes the value composite; otherwise the field
			// definition decides, and a field without a definition stays simple.
			if (rInterchangeDelims.IsSubElementSeparatorChar(rCh))
			{
				finalState = true;
			}
			else
			{
				if (keyLocation != null)
				{
					finalState = keyLocation.IsComposite();
				}
			}

			CompositeElement fp = currentContainer.GetLastField();
			fp.SetSchemaElement(keyLocation);

			//A composite value goes on in the component state with the same character.
			if (finalState)
			{
				state = StateReadingComponent;
				doFieldComponent(rCh);
				return;
			}

			// A simple value is stored as the field's text, then setState empties the buffer.
			fp.SetCurrentSeparator(strBuilder.ToString());
			setState(StateReadingValue);
		}


		protected internal int BufferLength()
		{
			return strBuilder.Length;
		}

		protected internal string BufferText()
		{
			return strBuilder.ToString();
		}

		protected internal int GetState()
		{
			return state;
		}

		protected internal LoopDefinition GetLoopDefinition()
		{
			return rLocation;
		}

		protected internal void ReportSegment(EnvelopeBase inLegacy)
		{
			if (listener != null)
			{
				listener.WriteSecurityPair(inLegacy, currentContainer.GetCachedValue());

				if (rLocation != null)
				{
					// After the listener has been told, the loop definition is applied again to
					// the current segment.
					currentContainer.ApplySchema(rLocation);
				}
			}
		}

		private void doFieldComponent(char rCh)
		{
			// On a delimiter the buffered text becomes a new component; any other character is
			// buffered.
			if (rInterchangeDelims.IsDelimiterChar(rCh))
			{
				Component2 tempField = new Component2();
				tempField.SetValue(strBuilder.ToString());
				currentContainer.AddComponent(tempField);

				if (rInterchangeDelims.IsComponentSeparatorChar(rCh))
				{
					tempField.SetValue("");
					doFieldSubComponent(rCh);
				}
				else if (rInterchangeDelims.IsTerminatorOrSeparator(rCh))
				{
					// A separator or terminator ends the whole field, which is serialized with the
					// delimiters before the parser goes back to reading values.
					currentContainer.SerializeLastField(rInterchangeDelims);
					setState(StateReadingValue);
				}
				else
				{
					setState(StateReadingComponent);
				}
			}
			else
			{
				strBuilder.Append(rCh);
			}
		}

		private void doFieldSubComponent(char rCh)
		{
			if (rInterchangeDelims.IsDelimiterChar(rCh))
			{
				Component2 tempField = new Component2();
				tempField.SetValue(strBuilder.ToString());
				currentContainer.AddComponentToLastField(tempField);

				// Separators end either the whole field or only the current component; other
				// delimiters keep collecting sub components.
				if (rInterchangeDelims.IsSeparatorChar(rCh))
				{
					if (rInterchangeDelims.IsTerminatorOrSeparator(rCh))
					{
						currentContainer.SerializeLastField(rInterchangeDelims);
						setState(StateReadingValue);
					}
					else
					{
						currentContainer.SerializeLastComponent(rInterchangeDelims);
						setState(StateReadingComponent);
					}
				}
				else
				{
					setState(StateReadingRepetition);
				}
			}
			else
			{
				strBuilder.Append(rCh);
			}
		}


		/// ********This Function clears the buffer after setting the state **************///
		private void setState(int newState)
		{
			// Clearing the release flag here also means that ResetState drops a pending release
			// character.
			state = newState;
			delayCharReading = false;
			Hl7Utilities.TruncateBuilder(strBuilder, 0);
		}

		protected internal void CompleteSegment(Segment3 lastContainer)
		{
			// The segment is kept even with no listener, which is how BatchFormat reads its parse
			// result through GetLastSegment.
			lastAssembledContainer = lastContainer;
			if (listener != null)
			{
				// The listener receives the ticket call before the access call for each finished
				// segment.
				listener.WriteSecurityTicket(lastContainer);
				listener.WriteSecurityAccess(lastContainer);
			}
		}

		protected internal void ReportTag(string containerName)
		{
			if (listener != null)
			{
				listener.WriteSecurityLabel(containerName);
			}
		}
	}
}
