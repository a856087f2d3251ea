/*
 * Turns a stream of EDI characters into segments and handles the envelope bookkeeping around them.
 * FeedChar tracks line and column and keeps the raw text. In the header state it buffers
 * characters in TryEndSegment until the dialect's Ru() value says a header segment is complete;
 * after that it hands characters to the element parser. Finished segments reach ProcessSegment,
 * which sorts them into interchange, group and transaction headers and trailers or body segments,
 * keeps three counters and the control numbers for the trailer checks, and positions body segments
 * in the schema through a SchemaCursor. ProcessSegment also forwards each event to the wrapped
 * ISecurityWriter. Dialect must be set before any character is fed, because almost every step asks
 * the dialect.
 */
namespace Ixvazo
{
	using System;

	/// <summary>
	/// Implements ISecurityWriter itself for two reasons: the constructor, Restart and Dialect
	/// register this instance as the element parser's listener, and the same calls are forwarded to
	/// the wrapped writer.
	/// </summary>
	internal sealed class EdiParser : ISecurityWriter
	{
		public EdiParser(ISecurityWriter c)
		{
			// The wrapped writer may be null; each forwarding method then does nothing.
			this.writer = c;
			this.elementParser.SetListener(this);
			this.dialect = null;
			this.errorSink = null;
			this.schema = null;
			this.state = 0;
			this.segmentCount = 0;
			this.input = new EdiInputSource();
			this.delimitersKnown = false;
			this.inInterchange = false;
			this.inTransaction = false;
			this.reportDetails = false;
			this.validated = false;
			this.allowEmptySegment = false;
			this.segmentTerminator = "";
			this.trackPositions = true;
			this.cursor = null;
			// maxLevel is not set here, so it keeps its default of 0 and all validation in
			// ProcessSegment stays off until MaxLevel(int) or Reset sets it.
			this.ResetCounter(0);
			this.ResetCounter(1);
			this.ResetCounter(2);
		}

		public void Restart(ISecurityWriter c)
		{
			// Reset keeps the current element parser, so the one chosen by the last Dialect call
			// stays in use; dialect is cleared, so Dialect must be called again before more input
			// is fed.
			this.Reset();
			this.elementParser.SetListener(this);
			this.dialect = null;
			this.errorSink = null;
			this.writer = c;
			this.trackPositions = true;
		}

		public string MessageType()
		{
			// Returns interchangeControlNumber, which is set at each interchange header, emptied
			// at its trailer or by Reset, and null before either has happened.
			return this.interchangeControlNumber;
		}

		public string GroupType()
		{
			// Returns transactionControlNumber, which is taken from the last transaction header
			// and emptied with the other control numbers at an interchange trailer.
			return this.transactionControlNumber;
		}

		public bool DelimitersKnown()
		{
			return this.delimitersKnown;
		}

		public void DelimitersKnown(bool c)
		{
			this.delimitersKnown = c;
		}

		public void Dialect(EnvelopeBase c)
		{
			this.dialect = c;
			// A dialect with GetDepth() above 0 gets a MessageScanner and any other dialect gets a
			// plain ElementParser. The new parser takes nothing from the old one, so delimiters
			// and loop definitions set earlier are gone and this call belongs before any input.
			if (this.UsesMessageScanner())
			{
				this.elementParser = new MessageScanner(this.dialect);
			}
			else
			{
				this.elementParser = new ElementParser();
			}
			// The replacement must be registered as listener again, because the earlier
			// registration belongs to the discarded parser.
			this.elementParser.SetListener(this);
		}

		public TransactionSet2 Schema()
		{
			return this.schema;
		}

		public void Schema(TransactionSet2 c)
		{
			this.schema = c;
		}

		public void ErrorSink(ILogEntryWriter c)
		{
			this.errorSink = c;
		}

		public bool ReportDetails()
		{
			return this.reportDetails;
		}

		public void ReportDetails(bool c)
		{
			this.reportDetails = c;
		}

		public bool IsValidated()
		{
			return this.validated;
		}

		public void IsValidated(bool c)
		{
			this.validated = c;
		}

		public bool AllowEmptySegment()
		{
			return this.allowEmptySegment;
		}

		public void AllowEmptySegment(bool c)
		{
			this.allowEmptySegment = c;
		}

		public string SegmentTerminator()
		{
			return this.segmentTerminator;
		}

		public void SegmentTerminator(string c)
		{
			this.segmentTerminator = c;
		}

		public bool TrackPositions()
		{
			return this.trackPositions;
		}

		public void TrackPositions(bool c)
		{
			this.trackPositions = c;
		}

		public string RawText()
		{
			// Holds the characters fed since the last processed segment, because ProcessSegment
			// truncates it at its end.
			if (this.rawText.Length > 0)
			{
				return this.rawText.ToString();
			}
			return "";
		}

		public int MaxLevel()
		{
			return this.maxLevel;
		}

		public void MaxLevel(int c)
		{
			this.maxLevel = c;
		}

		public void Reset()
		{
			// Clears all per-document state and sets maxLevel to 1, which turns validation on.
			// Dialect, writer, error sink, reportDetails and trackPositions are kept.
			this.schema = null;
			this.state = 0;
			this.segmentCount = 0;
			this.input = new EdiInputSource();
			this.delimitersKnown = false;
			this.inInterchange = false;
			this.inTransaction = false;
			this.validated = false;
			this.allowEmptySegment = false;
			this.segmentTerminator = "";
			this.cursor = null;
			this.maxLevel = 1;
			this.elementParser.Reset();
			Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
			Hl7Utilities.TruncateBuilder(this.rawText, 0);
			this.ResetCounter(0);
			this.ResetCounter(1);
			this.ResetCounter(2);
			this.interchangeControlNumber = "";
			this.groupControlNumber = "";
			this.transactionControlNumber = "";
		}

		public void StartMessage()
		{
			// In the header state, unless the dialect's Rz() is true, a built interchange header
			// is processed and the parser moves straight to the body state. Input without its own
			// interchange header therefore still opens one.
			if (this.state == 0 && !this.dialect.Rz())
			{
				this.OpenInterchange();
				this.state = 1;
			}
		}

		public void FlushPending()
		{
			// The element parser is flushed before any envelope segment is built.
			this.elementParser.Flush();
			// An open interchange gets a built trailer unless bd() is true. Only when that branch
			// does not run does an open transaction get a built trailer, and then only if bv() is
			// false.
			if (this.inInterchange && !this.dialect.bd())
			{
				this.CloseInterchange();
				return;
			}
			if (this.inTransaction && !this.dialect.bv())
			{
				this.CloseTransaction();
			}
		}

		public void FeedText(string c)
		{
			for (int i = 0; i < c.Length; i++)
			{
				this.FeedChar(c[i]);
			}
		}

		public void FeedChar(char c)
		{
			// A carriage return moves neither line nor column, so CRLF and LF line endings give
			// the same positions. Every character, including one the header buffer skips, goes
			// into rawText.
			if (c == '\n')
			{
				this.input.line += 1;
				this.input.column = 0;
			}
			else if (c != '\r')
			{
				this.input.column += 1;
			}
			this.rawText.Append(c);
			switch (this.state)
			{
			case 0:
				if (!this.TryEndSegment(this.input, c))
				{
					return;
				}
				this.state = 1;
				return;
			case 1:
				// Ru() values 2 and 6 cast the dialect to EdiToXmlConverter and
				// EdiDocumentHandler. Any other dialect type with those values fails the cast.
				if (this.dialect.Ru() == 2)
				{
					this.elementParser.ProcessClosingAngle(this.input, c, (EdiToXmlConverter)this.dialect);
					return;
				}
				if (this.dialect.Ru() == 6)
				{
					this.elementParser.ProcessClosingBrace(this.input, c, (EdiDocumentHandler)this.dialect);
					return;
				}
				this.elementParser.ProcessChar(this.input, c);
				return;
			}
		}

		/// <summary>
		/// Buffers the header segment and returns true once a complete one has been handed to
		/// ProcessSegment. Leading whitespace and a byte-order mark are skipped while the buffer is
		/// empty; XML (kind 2) keeps its whitespace, which may be an element's content.
		/// </summary>
		public bool TryEndSegment(EdiInputSource c, char f)
		{
			bool result;
			if (this.headerBuffer.Length == 0 && (char.IsWhiteSpace(f) && this.dialect.Ru() != 2 || f == '\ufeff'))
			{
				// A skipped character is already in rawText, because FeedChar appended it before
				// this call.
				result = false;
			}
			else
			{
				this.headerBuffer.Append(f);
				if (this.dialect.Ru() == 0)
				{
					// Value 0 ends the header on a fixed count: the 106th buffered character
					// triggers processing, whatever that character is.
					if (this.headerBuffer.Length >= 106)
					{
						this.EmitBufferedSegment(c);
						Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
						result = true;
					}
					else if (this.AllowEmptySegment() && (f == '\r' || f == '\n' || (this.segmentTerminator.Length > 0 && f == this.segmentTerminator[0])))
					{
						if (this.dialect.Ru() == 0)
						{
							((X12EnvelopeHandler)this.dialect).SetAllowShortElements(true);
						}
						// A CR or LF is cut off, but a terminator character stays. The terminator
						// test comes first: with segmentTerminator "\r", a 40-character buffer
						// ending in CR stays at 40, while one ending in LF becomes 39.
						Hl7Utilities.TruncateBuilder(this.headerBuffer, this.headerBuffer.Length - ((this.segmentTerminator.Length > 0 && f == this.segmentTerminator[0]) ? 0 : 1));
						this.EmitBufferedSegment(c);
						Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
						result = true;
					}
					else
					{
						result = false;
					}
				}
				else if (this.dialect.Ru() == 7)
				{
					// Value 7 ends a header at the dialect's segment terminator or at a CR or LF,
					// whichever comes first.
					if (f == this.dialect.GetDelimiters().GetSegmentTerminator() || f == '\r' || f == '\n')
					{
						this.EmitBufferedSegment(c);
						Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
						result = true;
					}
					else
					{
						result = false;
					}
				}
				else if (this.dialect.Ru() == 1)
				{
					if (this.delimitersKnown)
					{
						// Once delimiters are known, the header ends at a character the dialect's
						// delimiter set counts as a segment terminator. The delimiters are read
						// after ProcessSegment, so the element parser gets whatever the dialect
						// holds at that point.
						if (this.dialect.GetDelimiters().IsSegmentTerminatorChar(f))
						{
							Segment3 segment = this.dialect.ParseSegment(c, this.headerBuffer.ToString());
							this.ProcessSegment(segment);
							this.elementParser.SetDelimiters(this.dialect.GetDelimiters());
							Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
							result = true;
						}
						else
						{
							result = false;
						}
					}
					else if (this.headerBuffer.Length == 9)
					{
						if (this.headerBuffer.ToString().IndexOf("UNA", StringComparison.Ordinal) == 0)
						{
							this.dialect.ParseSegment(c, this.headerBuffer.ToString());
							Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
						}
						this.delimitersKnown = true;
						result = false;
					}
					else
					{
						result = false;
					}
				}
				else if (this.dialect.Ru() == 3)
				{
					char previous = (this.headerBuffer.Length < 2) ? '\0' : this.headerBuffer[this.headerBuffer.Length - 2];
					DelimiterSet delimiters = this.dialect.GetDelimiters();
					// A terminator ends the header only if a buffered character comes before it
					// and that character is not the release character. A terminator right after
					// the release character, or as the first buffered character, stays as data.
					if (delimiters.IsSegmentTerminatorChar(f) && previous != '\0' && !delimiters.IsReleaseCharacter(previous))
					{
						Segment3 segment2 = this.dialect.ParseSegment(c, this.headerBuffer.ToString());
						this.ProcessSegment(segment2);
						this.elementParser.SetDelimiters(this.dialect.GetDelimiters());
						Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
						result = true;
					}
					else
					{
						result = false;
					}
				}
				else if (this.dialect.Ru() == 5)
				{
					// Value 5 ends a header only at CR. When no interchange is open and the
					// segment is not an interchange header, a built interchange header is
					// processed first so that the segment lands inside one.
					if (f == '\r')
					{
						Segment3 segment3 = this.dialect.ParseSegment(c, this.headerBuffer.ToString());
						if (!this.inInterchange && !this.dialect.IsInterchangeHeader(segment3.GetCachedValue()))
						{
							this.OpenInterchange();
						}
						this.ProcessSegment(segment3);
						this.elementParser.SetDelimiters(this.dialect.GetDelimiters());
						this.elementParser.ResetState();
						Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
						result = true;
					}
					else
					{
						result = false;
					}
				}
				else if (this.dialect.Ru() == 2)
				{
					// Value 2 ends at '>'. The buffer is emptied even when ParseSegment returns
					// null; in that case the method returns false and the parser stays in the
					// header state.
					if (f == '>')
					{
						Segment3 segment4 = this.dialect.ParseSegment(c, this.headerBuffer.ToString());
						Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
						if (segment4 != null)
						{
							EdiToXmlConverter converter = (EdiToXmlConverter)this.dialect;
							this.DelimitersKnown(converter.GetHasUna());
							this.ProcessSegment(segment4);
							result = true;
							return result;
						}
					}
					result = false;
				}
				else if (this.dialect.Ru() == 6)
				{
					// Value 6 works like value 2, with '}' as the end character, and takes
					// delimitersKnown from the handler's IsHeaderWritten().
					if (f == '}')
					{
						Segment3 segment5 = this.dialect.ParseSegment(c, this.headerBuffer.ToString());
						Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
						if (segment5 != null)
						{
							EdiDocumentHandler handler = (EdiDocumentHandler)this.dialect;
							this.DelimitersKnown(handler.IsHeaderWritten());
							this.ProcessSegment(segment5);
							result = true;
							return result;
						}
					}
					result = false;
				}
				else
				{
					// Any other value never ends the header here, so characters keep collecting in
					// headerBuffer.
					result = false;
				}
			}
			return result;
		}

		private void EmitBufferedSegment(EdiInputSource c)
		{
			Segment3 segment = this.dialect.ParseSegment(c, this.headerBuffer.ToString());
			this.ProcessSegment(segment);
			// Delimiters are read after ParseSegment and ProcessSegment have run. The caller
			// clears the buffer.
			this.elementParser.SetDelimiters(this.dialect.GetDelimiters());
		}

		private void BeginTransaction(Segment3 c)
		{
			// schema is cleared first, so WriteSecurityPair builds a cursor only if schema has
			// been set again by the time it checks.
			this.schema = null;
			string schemaKey = this.dialect.GetElementValue(c);
			this.WriteSecurityPair(this.dialect, schemaKey);
		}

		/// <summary>
		/// Walks cursor forward to the schema node that matches the segment's tag, then applies
		/// that node's definition to the segment. Nodes passed over are validated. Exhausted loops
		/// and groups are left through their parent, with ResetSecurity on the writer, and entered
		/// loops and groups are announced with WriteSecurityName. If the walk climbs past the root,
		/// the segment is marked unexpected and gets no definition here.
		/// </summary>
		private void ApplySchemaPosition(Segment3 c)
		{
			if (this.cursor == null)
			{
				return;
			}
			SchemaCursor child = null;
			while (!this.cursor.MatchSegment(c))
			{
				// A group that may still repeat is searched among its children first: a max of 0
				// or below means no limit, otherwise the repeat count must be under max, so a max
				// of 3 with 3 repeats is passed over. A matching child ends the walk and is used
				// below in place of the group's first child.
				if (this.cursor.IsGroupAt() && (this.cursor.GetMaxOccurs() <= 0 || this.cursor.GetRepeatCount() < this.cursor.GetMaxOccurs()))
				{
					child = this.cursor.EnterChild();
					while (!child.MatchSegment(c))
					{
						if (!child.MoveToNextSibling())
						{
							child = null;
							break;
						}
					}
					if (child != null)
					{
						break;
					}
				}
				// When validation is on, a plain segment position that does not match is validated
				// against the segment before the cursor moves on.
				if (!this.cursor.IsGroup() && this.MaxLevel() != 0)
				{
					this.cursor.ValidateElement(this.errorSink, this.segmentCount + 1, c);
				}
				if (!this.cursor.MoveToNextSibling())
				{
					// Leaving the last sibling of a loop or group ends that level for the writer.
					if (this.cursor.IsLoop() || this.cursor.IsGroup())
					{
						this.ResetSecurity();
					}
					this.cursor = this.cursor.GetParentCursor();
					if (this.cursor == null)
					{
						this.ReportUnexpectedSegment(c);
						return;
					}
				}
			}
			// From the matched node down, each loop or group start is entered: its name goes to
			// the writer, its repeat count rises and its occurrence is reported, until the cursor
			// rests on a segment position.
			while (this.cursor.IsLoopAt() || this.cursor.IsGroupAt())
			{
				if (this.cursor.IsLoopAt())
				{
					this.WriteSecurityName(this.cursor.GetSegmentName());
				}
				else
				{
					this.WriteSecurityName(this.cursor.GetGroupLabel());
				}
				this.cursor.IncrementRepeat();
				if (this.MaxLevel() != 0)
				{
					this.cursor.ReportOccurrence(this.errorSink, this.segmentCount + 1, this.cursor.GetTag(), c.GetStartPosition(0), c.GetStartOffset(0));
				}
				if (child == null)
				{
					this.cursor = this.cursor.EnterChild();
				}
				else
				{
					this.cursor = child;
					child = null;
				}
			}
			LoopDefinition definition = this.cursor.GetSegment();
			int savedPosition = c.GetPosition();
			// segmentCount + 1 is the number the next processed segment receives. The segment's
			// own position is restored after validation.
			c.SetPosition(this.segmentCount + 1);
			// With a MessageScanner, schema validation waits until ProcessSegment, which validates
			// against the definition the segment already carries.
			if (!this.UsesMessageScanner() && this.MaxLevel() != 0)
			{
				c.ValidateAgainstSchema(definition, this.errorSink);
			}
			c.ApplySchema(definition);
			c.SetPosition(savedPosition);
			this.cursor.IncrementRepeat();
		}

		/// <summary>
		/// Handles a read or built segment: it numbers the segment, applies its definition,
		/// dispatches on its tag, and validates it when maxLevel is not 0. Built headers and
		/// trailers make it recursive.
		/// </summary>
		private void ProcessSegment(Segment3 c)
		{
			if (c == null)
			{
				return;
			}
			// Positions are 1-based: the first segment processed after Reset gets 1.
			this.segmentCount += 1;
			c.SetPosition(this.segmentCount);
			try
			{
				if (c.GetSchema() == null)
				{
					c.ApplySchema(this.dialect.GetSegmentDefinition(c.GetCachedValue()));
				}
				this.dialect.ApplySegment(c);
			}
			catch (PgpException error)
			{
				// Codes 1101, 1103 and 1104 are reported with the element index one past the last
				// field, and processing goes on. Without an error sink they are rethrown like any
				// other code. Code 1102 is reported and the segment still goes to
				// WriteSecurityToken, with errors there ignored, before the exception is rethrown.
				if (error.GetErrorCode() == 1101 && this.errorSink != null)
				{
					this.errorSink.Report(10, PgpException.GetMessage(error), c.GetPosition(), c.GetCachedValue(), "024", "8", "1", c.GetFieldCount() + 1, c.GetStartPosition(c.GetFieldCount() + 1), c.GetStartOffset(c.GetFieldCount() + 1));
				}
				else if (error.GetErrorCode() == 1103 && this.errorSink != null)
				{
					this.errorSink.Report(12, PgpException.GetMessage(error), c.GetPosition(), c.GetCachedValue(), "014", "8", "8", c.GetFieldCount() + 1, c.GetStartPosition(c.GetFieldCount() + 1), c.GetStartOffset(c.GetFieldCount() + 1));
				}
				else if (error.GetErrorCode() == 1104 && this.errorSink != null)
				{
					this.errorSink.Report(12, PgpException.GetMessage(error), c.GetPosition(), c.GetCachedValue(), "015", "8", "9", c.GetFieldCount() + 1, c.GetStartPosition(c.GetFieldCount() + 1), c.GetStartOffset(c.GetFieldCount() + 1));
				}
				else
				{
					if (error.GetErrorCode() == 1102)
					{
						try
						{
							if (this.errorSink != null)
							{
								this.errorSink.Report(10, PgpException.GetMessage(error), c.GetPosition(), c.GetCachedValue(), "022", "8", "1", c.GetFieldCount() + 1, c.GetStartPosition(c.GetFieldCount() + 1), c.GetStartOffset(c.GetFieldCount() + 1));
							}
							this.WriteSecurityToken(c);
						}
						catch (Exception)
						{
						}
					}
					throw error;
				}
			}
			string text = c.GetCachedValue();
			if (this.dialect.IsInterchangeHeader(text))
			{
				// Interchange header: a still-open interchange is closed first unless bd() is
				// true, and the group and transaction-per-group counters restart.
				if (this.inInterchange && !this.dialect.bd())
				{
					this.CloseInterchange();
				}
				this.inInterchange = true;
				this.WriteSecurityToken(c);
				this.ResetCounter(2);
				this.ResetCounter(1);
				this.interchangeControlNumber = this.dialect.Ak(c);
			}
			else if (this.dialect.IsInterchangeTrailer(text))
			{
				// Interchange trailer: an open transaction is closed first unless bv() is true.
				// After the checks, the control numbers are emptied and state returns to the
				// header state, so the next interchange header is buffered again.
				if (this.inTransaction && !this.dialect.bv())
				{
					this.CloseTransaction();
				}
				this.inInterchange = false;
				this.WriteSecurityKey(c);
				if (this.MaxLevel() != 0)
				{
					this.CheckTotalCount(3, c, 2);
					this.CheckControlNumber(4, c, this.interchangeControlNumber);
				}
				this.interchangeControlNumber = "";
				this.groupControlNumber = "";
				this.transactionControlNumber = "";
				this.state = 0;
			}
			else if (this.dialect.IsGroupHeader(text))
			{
				this.WriteSecurityCert(c);
				this.ResetCounter(1);
				this.IncrementCounter(2);
				this.groupControlNumber = "";
				try
				{
					this.groupControlNumber = this.dialect.At(c);
				}
				catch (PgpException error2)
				{
					if (error2.GetErrorCode() == 1011)
					{
						if (this.errorSink != null)
						{
							this.errorSink.Report(10, PgpException.GetMessage(error2), c.GetPosition(), c.GetCachedValue(), "024", "8", "1", c.GetFieldCount() + 1, c.GetStartPosition(c.GetFieldCount() + 1), c.GetStartOffset(c.GetFieldCount() + 1));
						}
					}
					else
					{
						throw error2;
					}
				}
			}
			else if (this.dialect.IsGroupTrailer(text))
			{
				if (this.inTransaction && !this.dialect.bv())
				{
					this.CloseTransaction();
				}
				// Group trailer: its count is checked against counters[1], the transaction headers
				// seen since the group header.
				this.WriteSecurityHash(c);
				if (this.MaxLevel() != 0)
				{
					this.CheckTotalCount(2, c, 1);
					this.CheckControlNumber(5, c, this.groupControlNumber);
				}
			}
			else if (this.dialect.IsTransactionHeader(text))
			{
				// A transaction still open is closed first unless bv() is true, so two headers in
				// a row get a built trailer between them.
				if (this.inTransaction && !this.dialect.bv())
				{
					this.CloseTransaction();
				}
				this.inTransaction = true;
				this.BeginTransaction(c);
				// When the cursor built by BeginTransaction exists and the header has no
				// definition yet, the cursor's current node supplies the definition and the cursor
				// steps past it.
				if (this.cursor != null && c.GetSchema() == null)
				{
					c.ApplySchema(this.cursor.GetSegment());
					this.cursor.Advance();
				}
				this.WriteSecuritySignature(c);
				this.ResetCounter(0);
				this.IncrementCounter(1);
				// When the inner dialect, or the dialect itself if there is none, answers bG()
				// true, the header also counts toward counters[0].
				if (((this.dialect.GetInnerDialect() != null) ? this.dialect.GetInnerDialect() : this.dialect).bG())
				{
					this.IncrementCounter(0);
				}
				this.transactionControlNumber = this.dialect.Ap(c);
			}
			else if (!this.dialect.IsTransactionTrailer(text))
			{
				// A body segment outside any transaction gets a synthetic transaction header built
				// from the buffered raw text and processed recursively. That starts a new cursor, so
				// the segment is positioned afterwards even when its definition is already known.
				if (!this.inTransaction && !this.dialect.bG())
				{
					Segment3 header = new Segment3(this.input.line, this.input.column);
					header.SetFieldText(0, this.rawText.ToString());
					this.dialect.Wd(null, c.GetCachedValue(), header);
					header.SetCachedValue(this.dialect.GetTransactionHeaderTag());
					this.ProcessSegment(header);
					// The body segment is positioned only if the new header produced a cursor, and
					// ApplySegment then runs a second time with the definition found there.
					if (this.cursor != null)
					{
						this.ApplySchemaPosition(c);
						this.dialect.ApplySegment(c);
					}
				}
				this.IncrementCounter(0);
				// NotifySegment forwards to the writer's WriteSecurityAccess, whereas this class's
				// own WriteSecurityAccess processes a segment.
				this.NotifySegment(c);
				if (this.cursor != null && this.MaxLevel() != 0)
				{
					// With a MessageScanner, schema validation happens here, because
					// ApplySchemaPosition skips it for that parser.
					if (this.UsesMessageScanner() && c.GetSchema() != null)
					{
						c.ValidateAgainstSchema(c.GetSchema(), this.errorSink);
					}
					this.cursor.ReportOccurrence(this.errorSink, c.GetPosition(), c.GetCachedValue(), c.GetStartPosition(0), c.GetStartOffset(0));
				}
				// With more than 2 schema children, a childless last child of kind 1 whose tag
				// equals this segment's tag ends the transaction with a built trailer. For
				// children A, B, X, with X of that form, segment X closes the transaction right
				// after it is handled.
				if (this.inTransaction && !this.dialect.bv() && this.schema != null && this.schema.ChildCount() > 2)
				{
					SchemaNode lastNode = this.schema.GetChild(this.schema.ChildCount() - 1);
					if (lastNode.GetKind() == 1 && lastNode.ChildCount() <= 0 && Hl7Utilities.EqualsNullSafe(lastNode.GetTag(), text))
					{
						this.CloseTransaction();
					}
				}
			}
			else
			{
				// Transaction trailer: the cursor climbs out of each open loop and group, calling
				// ResetSecurity once per level, before the trailer is reported.
				while (this.cursor != null && (this.cursor.IsLoop() || this.cursor.IsGroup()))
				{
					this.ResetSecurity();
					this.cursor = this.cursor.GetParentCursor();
				}
				this.inTransaction = false;
				this.WriteSecurityPolicy(c);
				// When bv() is true, the trailer itself counts toward counters[0] before the count
				// check.
				if (this.dialect.bv())
				{
					this.IncrementCounter(0);
				}
				if (this.MaxLevel() != 0)
				{
					this.CheckTotalCount(1, c, 0);
					this.CheckControlNumber(6, c, this.transactionControlNumber);
				}
			}
			if (this.MaxLevel() != 0)
			{
				c.SetModified(this.validated);
				c.ValidateSegment(this.errorSink, this.trackPositions);
				if (this.reportDetails)
				{
					c.ValidateStructure(this.errorSink);
				}
			}
			// A nested call for a built segment has already cleared rawText by the time the outer
			// call gets here.
			Hl7Utilities.TruncateBuilder(this.rawText, 0);
		}

		private void IncrementCounter(int c)
		{
			this.counters[c] = this.counters[c] + 1;
		}

		private void ResetCounter(int c)
		{
			this.counters[c] = 0;
		}

		private int GetCounter(int c)
		{
			return this.counters[c];
		}

		private void CheckTotalCount(int c, Segment3 f, int g)
		{
			// The declared count is read from the first field through GetSeparatorCode(); a
			// trailer without fields is not checked.
			if (f.GetFieldCount() <= 0)
			{
				return;
			}
			CompositeElement element = f.GetField(0);
			int declaredCount = element.GetSeparatorCode();
			int actualCount = this.GetCounter(g);
			// For the interchange check on counter 2, an interchange with no group headers is
			// compared with counters[1] instead, so 4 transactions and no groups expect 4.
			if (g == 2 && this.GetCounter(2) == 0)
			{
				actualCount = this.GetCounter(1);
			}
			if (declaredCount != actualCount)
			{
				string text = element.GetRepetitionValue() + " has an invalid total count number. Actual count was " + this.GetCounter(g).ToString();
				this.ReportError(c, f, text, "000", "8", "7");
			}
		}

		private void CheckControlNumber(int c, Segment3 f, string g)
		{
			// Runs only when the inner dialect, or the dialect itself if there is none, answers
			// Rl() true.
			if (!((this.dialect.GetInnerDialect() != null) ? this.dialect.GetInnerDialect() : this.dialect).Rl())
			{
				return;
			}
			string b = "";
			CompositeElement element = null;
			// An exception while reading the trailer's number leaves it empty and the element
			// null. That counts as a mismatch unless the expected number is empty as well.
			try
			{
				b = this.dialect.Az(f);
				element = f.GetField(1);
			}
			catch (Exception)
			{
			}
			if (!g.Equals(b))
			{
				string text = ((element == null) ? f.GetValue() : element.GetRepetitionValue()) + " has an invalid control number. Expected value was: " + g;
				// Error 4, the interchange check, uses code 001; the group check (5) and the
				// transaction check (6) use 000.
				this.ReportError(c, f, text, (c == 4) ? "001" : "000", "8", "7");
			}
		}

		private void ReportError(int c, Segment3 f, string g, string i, string n, string o)
		{
			if (this.errorSink != null)
			{
				this.errorSink.Report(c, g, f.GetPosition(), f.GetCachedValue(), i, n, o, 0, f.GetStartPosition(0), f.GetStartOffset(0));
			}
		}

		private bool UsesMessageScanner()
		{
			return this.dialect != null && this.dialect.GetDepth() > 0;
		}

		private void CloseTransaction()
		{
			Segment3 segment = new Segment3(this.input.line, this.input.column);
			// The built trailer gets counters[0] as its segment count.
			this.dialect.AssignTransactionTrailer(null, segment, segment, this.GetCounter(0));
			segment.SetCachedValue(this.dialect.GetTransactionTrailerTag());
			this.ProcessBuiltSegment(segment);
		}

		private void OpenInterchange()
		{
			Segment3 segment = new Segment3(this.input.line, this.input.column);
			this.dialect.AssignInterchangeDefinition(segment);
			segment.SetCachedValue(this.dialect.GetInterchangeHeaderTag());
			this.ProcessBuiltSegment(segment);
		}

		private void CloseInterchange()
		{
			Segment3 segment = new Segment3(this.input.line, this.input.column);
			// The built interchange trailer counts groups, or transactions when no group header
			// was seen, which is the same rule CheckTotalCount applies.
			this.dialect.AssignInterchangeTrailer(segment, segment, (this.GetCounter(2) == 0) ? this.GetCounter(1) : this.GetCounter(2));
			segment.SetCachedValue(this.dialect.GetInterchangeTrailerTag());
			this.ProcessBuiltSegment(segment);
		}

		/// <summary>
		/// An envelope segment that the input does not carry is built here and processed without
		/// validation, since none of its elements come from the input.
		/// </summary>
		private void ProcessBuiltSegment(Segment3 c)
		{
			int level = this.maxLevel;
			this.maxLevel = 0;
			try
			{
				this.ProcessSegment(c);
			}
			finally
			{
				// The finally restores maxLevel even when ProcessSegment throws, and each nested
				// built segment restores the value it saved.
				this.maxLevel = level;
			}
		}

		private void ReportUnexpectedSegment(Segment3 c)
		{
			// The error is attached to the segment with SetContext rather than thrown. When a
			// schema is set, it is searched depth-first from the root to tell a tag that sits in
			// the wrong place from a tag the schema lacks.
			string text = "The " + (this.segmentCount + 1).ToString() + "th segment with tag " + c.GetCachedValue();
			if (this.schema != null)
			{
				bool found = false;
				SchemaCursor position = new SchemaCursor(null, this.schema, 0);
				while (position != null && !(found = position.MatchSegment(c)))
				{
					if (position.IsLoopAt() || position.IsGroupAt())
					{
						position = position.EnterChild();
						continue;
					}
					while (position != null && !position.MoveToNextSibling())
					{
						position = position.GetParentCursor();
					}
				}
				if (found)
				{
					text = text + " is not in a valid position in the specified schema (" + this.schema.IsRequired() + " " + this.schema.GetMinOccurs() + "). This may indicate that the input file contains segments that are out of order.";
				}
				else
				{
					text = text + " is not defined in the specified schema (" + this.schema.IsRequired() + " " + this.schema.GetMinOccurs() + ").";
				}
			}
			else
			{
				text += " is not defined in the specified schema.";
			}
			c.SetContext(new PgpException(1004, text));
		}

		/// <summary>
		/// Each forwarding method below does nothing when there is no writer.
		/// </summary>
		public void WriteSecurityToken(Segment3 c)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecurityToken(c);
			}
		}

		public void WriteSecurityKey(Segment3 c)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecurityKey(c);
			}
		}

		public void WriteSecurityCert(Segment3 c)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecurityCert(c);
			}
		}

		public void WriteSecurityHash(Segment3 c)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecurityHash(c);
			}
		}

		public void WriteSecuritySignature(Segment3 c)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecuritySignature(c);
			}
		}

		public void WriteSecurityPolicy(Segment3 c)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecurityPolicy(c);
			}
		}

		public void WriteSecurityName(string c)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecurityName(c);
			}
		}

		public void ResetSecurity()
		{
			if (this.writer != null)
			{
				this.writer.ResetSecurity();
			}
		}

		public void NotifySegment(Segment3 c)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecurityAccess(c);
			}
		}

		public void WriteSecurityAccess(Segment3 c)
		{
			// Unlike the forwarders, this method processes the given segment itself instead of
			// passing it to the writer.
			this.ProcessSegment(c);
		}

		public void WriteSecurityPair(EnvelopeBase c, string f)
		{
			if (this.writer != null)
			{
				this.writer.WriteSecurityPair(c, f);
			}
			// After forwarding, the cursor is rebuilt at the schema root if a schema is set.
			// BeginTransaction sets inTransaction before calling here, so the lookup below runs
			// only for calls made outside a transaction while bG() is false.
			this.cursor = null;
			if (this.schema != null)
			{
				this.cursor = new SchemaCursor(null, this.schema, 0);
				if (!this.inTransaction && !this.dialect.bG())
				{
					this.lookupSegment.Initialize(null);
					this.lookupSegment.SetCachedValue(f);
					this.ApplySchemaPosition(this.lookupSegment);
					this.elementParser.SetLoopDefinition(this.lookupSegment.GetSchema());
				}
			}
		}

		public void WriteSecurityLabel(string c)
		{
			// For value 5, the tags FHS, BHS and MSH switch back to the header state. Both buffers
			// restart, with the tag and the element separator in headerBuffer, so TryEndSegment
			// reads the rest of that segment up to CR.
			if (this.dialect.Ru() == 5 && (Hl7Utilities.EqualsNullSafe(c, "FHS") || Hl7Utilities.EqualsNullSafe(c, "BHS") || Hl7Utilities.EqualsNullSafe(c, "MSH")))
			{
				DelimiterSet delimiters = this.dialect.GetDelimiters();
				Hl7Utilities.TruncateBuilder(this.rawText, 0);
				Hl7Utilities.TruncateBuilder(this.headerBuffer, 0);
				this.headerBuffer.Append(c);
				this.headerBuffer.Append(delimiters.GetElementSeparator());
				this.state = 0;
				return;
			}
			// Otherwise the element parser gets the dialect's definition for the tag. Failing
			// that, with a cursor and a dialect of depth above 0, it gets the definition found by
			// positioning the scratch segment; failing both, it gets null.
			LoopDefinition definition = this.dialect.GetSegmentDefinition(c);
			if (definition != null)
			{
				this.elementParser.SetLoopDefinition(definition);
				return;
			}
			if (this.cursor != null && this.dialect.GetDepth() > 0)
			{
				this.lookupSegment.Initialize(null);
				this.lookupSegment.SetCachedValue(c);
				this.ApplySchemaPosition(this.lookupSegment);
				this.elementParser.SetLoopDefinition(this.lookupSegment.GetSchema());
				return;
			}
			this.elementParser.SetLoopDefinition(null);
		}

		public void WriteSecurityTicket(Segment3 c)
		{
			// A segment that already carries a definition is not positioned again, so the cursor
			// does not advance twice for one segment.
			if (c.GetSchema() == null)
			{
				this.ApplySchemaPosition(c);
			}
		}

		private const int StateHeader = 0;

		private const int StateBody = 1;

		private const char ByteOrderMark = '\ufeff';

		/// <summary>
		/// StateHeader while header characters go to headerBuffer, StateBody while the element
		/// parser reads characters.
		/// </summary>
		private int state;

		private int segmentCount;

		/// <summary>
		/// Characters of the header segment in progress, emptied after each completed header.
		/// </summary>
		private System.Text.StringBuilder headerBuffer = new System.Text.StringBuilder();

		private bool delimitersKnown;

		private bool inInterchange;

		private bool inTransaction;

		private string interchangeControlNumber;

		private string groupControlNumber;

		private string transactionControlNumber;

		private string segmentTerminator;

		private bool reportDetails;

		private bool validated;

		private bool allowEmptySegment;

		private bool trackPositions;

		private EnvelopeBase dialect;

		private TransactionSet2 schema;

		private SchemaCursor cursor;

		private ILogEntryWriter errorSink;

		private ISecurityWriter writer;

		private System.Text.StringBuilder rawText = new System.Text.StringBuilder();

		/// <summary>
		/// 0 turns off segment validation and the count and control number checks; Reset sets it to
		/// 1.
		/// </summary>
		private int maxLevel;

		private EdiInputSource input;

		private const int TransactionCounter = 0;

		private const int GroupCounter = 1;

		private const int InterchangeCounter = 2;

		/// <summary>
		/// counters[0] counts the body segments of the current transaction, plus its header and
		/// trailer when bG() or bv() is true. counters[1] counts transaction headers since the last
		/// group or interchange header, and counters[2] counts group headers since the last
		/// interchange header.
		/// </summary>
		private int[] counters = new int[3];

		private ElementParser elementParser = new ElementParser();

		/// <summary>
		/// Scratch segment reused for schema lookups by tag; Initialize(null) clears it before each
		/// use.
		/// </summary>
		private Segment3 lookupSegment = new Segment3();
	}
}
