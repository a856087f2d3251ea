/*
 * Turns a character stream into segments and envelope events. uu and uN feed characters one at a
 * time, keeping line and column in position and the raw text in segmentBuffer. While parseState is
 * 0, h collects a header in headerBuffer until the stopping rule for dialect.OG() fires; in state
 * 1, characters go to the tokenizer. ProcessSegment, also reached through VO, sorts each segment
 * by the dialect's tag checks into interchange, group, transaction and body handling. It keeps
 * three counters and three control numbers, forwards events to handler and, when p() is not 0,
 * checks counts, control numbers and elements. schemaCursor tracks schema position. A dialect must
 * be set with w before characters are fed.
 */
using System;
using System.Text;

namespace talvoria
{
	internal sealed class RRG : RRx
	{
		/// <summary>
		/// validationLevel is not set here, so it stays 0 and the checks guarded by p() != 0 stay
		/// off until q or uv sets it; q sets it to 1.
		/// </summary>
		public RRG(RRx owner)
		{
			handler = owner;
			tokenizer.v(this);
			dialect = null;
			errorSink = null;
			schema = null;
			parseState = 0;
			segmentNumber = 0;
			position = new RiG();
			headerProcessed = false;
			inInterchange = false;
			inTransaction = false;
			extendedValidation = false;
			strictMode = false;
			allowShortHeader = false;
			headerTerminator = "";
			validateElements = true;
			schemaCursor = null;
			ResetCounter(0);
			ResetCounter(1);
			ResetCounter(2);
		}

		/// <summary>
		/// Rebinds to a new owner. q clears the per-document state, then the dialect and error sink
		/// are dropped, so w must be called again before parsing, and D again if reports are
		/// wanted.
		/// </summary>
		public void v(RRx owner)
		{
			q();
			tokenizer.v(this);
			dialect = null;
			errorSink = null;
			handler = owner;
			validateElements = true;
		}

		public string h()
		{
			return interchangeControlNumber;
		}

		public string e()
		{
			return transactionControlNumber;
		}

		public bool v()
		{
			return headerProcessed;
		}

		public void e(bool value)
		{
			headerProcessed = value;
		}

		/// <summary>
		/// Picks the tokenizer for the dialect: Rik when UsesSchemaLookup holds, otherwise a fresh
		/// RTV. The new tokenizer is registered with this parser, since the previous one is
		/// discarded.
		/// </summary>
		public void w(RiR value)
		{
			dialect = value;
			if (UsesSchemaLookup())
			{
				tokenizer = new Rik(dialect);
			}
			else
			{
				tokenizer = new RTV();
			}
			tokenizer.v(this);
		}

		public RTf D()
		{
			return schema;
		}

		public void c(RTf value)
		{
			schema = value;
		}

		public void D(RRl value)
		{
			errorSink = value;
		}

		public bool a()
		{
			return extendedValidation;
		}

		public void R(bool value)
		{
			extendedValidation = value;
		}

		public bool M()
		{
			return strictMode;
		}

		public void o(bool value)
		{
			strictMode = value;
		}

		public bool T()
		{
			return allowShortHeader;
		}

		public void M(bool value)
		{
			allowShortHeader = value;
		}

		public string n()
		{
			return headerTerminator;
		}

		public void J(string value)
		{
			headerTerminator = value;
		}

		public bool J()
		{
			return validateElements;
		}

		public void z(bool value)
		{
			validateElements = value;
		}

		/// <summary>
		/// Returns the raw text collected since the last finished segment, or "" when there is
		/// none.
		/// </summary>
		public string U()
		{
			if (segmentBuffer.Length > 0)
			{
				return segmentBuffer.ToString();
			}
			return "";
		}

		public int p()
		{
			return validationLevel;
		}

		public void uv(int value)
		{
			validationLevel = value;
		}

		/// <summary>
		/// Resets per-document state but keeps the dialect, handler, error sink, extendedValidation
		/// and validateElements.
		/// </summary>
		public void q()
		{
			schema = null;
			parseState = 0;
			segmentNumber = 0;
			position = new RiG();
			headerProcessed = false;
			inInterchange = false;
			inTransaction = false;
			strictMode = false;
			allowShortHeader = false;
			headerTerminator = "";
			schemaCursor = null;
			validationLevel = 1;
			tokenizer.M();
			Rim.mh(headerBuffer, 0);
			Rim.mh(segmentBuffer, 0);
			ResetCounter(0);
			ResetCounter(1);
			ResetCounter(2);
			interchangeControlNumber = "";
			groupControlNumber = "";
			transactionControlNumber = "";
		}

		/// <summary>
		/// Unless dialect.OZ() is true, an interchange start is synthesized while still in state 0,
		/// and the parser moves straight to body mode without reading a header.
		/// </summary>
		public void f()
		{
			if (parseState == 0 && !dialect.OZ())
			{
				OpenInterchange();
				parseState = 1;
			}
		}

		/// <summary>
		/// Flushes the tokenizer, then closes what is still open with a synthesized segment. An
		/// open interchange is closed when dialect.El() is false; otherwise an open transaction is
		/// closed when dialect.EF() is false. At most one of the two is closed per call.
		/// </summary>
		public void R()
		{
			tokenizer.EW();
			if (inInterchange && !dialect.El())
			{
				CloseInterchange();
				return;
			}
			if (inTransaction && !dialect.EF())
			{
				CloseTransaction();
			}
		}

		public void uu(string text)
		{
			for (int index = 0; index < text.Length; index++)
			{
				uN(text[index]);
			}
		}

		/// <summary>
		/// A newline advances the line and resets the column, a carriage return moves neither, and
		/// any other character advances the column. Every character, line breaks included, is kept
		/// in segmentBuffer.
		/// </summary>
		public void uN(char ch)
		{
			if (ch == '\n')
			{
				position.n++;
				position.h = 0;
			}
			else
			{
				switch (ch)
				{
				case '\n':
				case '\r':
					break;
				default:
					position.h++;
					break;
				}
			}
			segmentBuffer.Append(ch);
			// State 0 sends the character to h and switches to body mode once h reports the header
			// done. State 1 hands it to the tokenizer entry point matching dialect.OG(), with the
			// RiT and Rsz variants for 2 and 6. Any other state drops it.
			switch (parseState)
			{
			case 0:
				if (!h(position, ch))
				{
					break;
				}
				parseState = 1;
				return;
			case 1:
				if (dialect.OG() == 2)
				{
					tokenizer.n(position, ch, (RiT)dialect);
					return;
				}
				else if (dialect.OG() == 6)
				{
					tokenizer.J(position, ch, (Rsz)dialect);
					return;
				}
				tokenizer.e(position, ch);
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Returns true when the header has been processed, which makes uN switch to state 1.
		/// Whitespace and the byte-order mark are skipped only while the buffer is empty. After
		/// that skip, the character is appended before the stopping rule for dialect.OG() is
		/// checked.
		/// </summary>
		public bool h(RiG pos, char ch)
		{
			if (headerBuffer.Length == 0)
			{
				if (Char.IsWhiteSpace(ch) || ch == 65279)
				{
					return false;
				}
			}
			headerBuffer.Append(ch);
			if (dialect.OG() == 0)
			{
				// For OG() 0, processing starts once 106 characters are buffered. With T() set, a
				// shorter header also ends at a line break or at the first character of
				// headerTerminator. The line break is cut off, while a terminator character stays
				// in the buffer.
				if (headerBuffer.Length >= 106)
				{
					ProcessHeader(pos);
					Rim.mh(headerBuffer, 0);
					return true;
				}
				else if (T() && (ch == '\r' || ch == '\n' || headerTerminator.Length > 0 && ch == headerTerminator[0]))
				{
					if (dialect.OG() == 0)
					{
						((RTw)dialect).o(true);
					}
					Rim.mh(headerBuffer, headerBuffer.Length - (headerTerminator.Length > 0 && ch == headerTerminator[0] ? 0 : 1));
					ProcessHeader(pos);
					Rim.mh(headerBuffer, 0);
					return true;
				}
			}
			else if (dialect.OG() == 7)
			{
				if (ch == dialect.h().T() || ch == '\r' || ch == '\n')
				{
					ProcessHeader(pos);
					Rim.mh(headerBuffer, 0);
					return true;
				}
			}
			else if (dialect.OG() == 1)
			{
				if (headerProcessed)
				{
					if (dialect.h().e(ch))
					{
						iCN segment = dialect.VA(pos, headerBuffer.ToString());
						ProcessSegment(segment);
						tokenizer.B(dialect.h());
						Rim.mh(headerBuffer, 0);
						return true;
					}
				}
				else
				{
					// Before headerProcessed is set, the first 9 characters are examined once. If
					// they start with "UNA", they are handed to dialect.VA and discarded;
					// otherwise they stay. Either way headerProcessed is set, and false keeps the
					// header accumulating.
					if (headerBuffer.Length == 9)
					{
						if (headerBuffer.ToString().IndexOf("UNA", StringComparison.Ordinal) == 0)
						{
							dialect.VA(pos, headerBuffer.ToString());
							Rim.mh(headerBuffer, 0);
						}
						headerProcessed = true;
					}
					return false;
				}
			}
			else if (dialect.OG() == 3)
			{
				// previous is the character before ch, since ch is already appended. The header
				// ends at a character accepted by delimiters.e only when a previous character
				// exists and delimiters.g rejects it.
				char previous = headerBuffer.Length < 2 ? '\0' : headerBuffer[headerBuffer.Length - 2];
				Rsj delimiters = dialect.h();
				if (delimiters.e(ch) && previous != 0 && !delimiters.g(previous))
				{
					iCN segment = dialect.VA(pos, headerBuffer.ToString());
					ProcessSegment(segment);
					tokenizer.B(dialect.h());
					Rim.mh(headerBuffer, 0);
					return true;
				}
				return false;
			}
			else if (dialect.OG() == 5)
			{
				// Ends at a carriage return. When no interchange is open and dialect.K rejects the
				// tag, an interchange start is synthesized first, so its events precede this
				// segment.
				if (ch == '\r')
				{
					iCN segment = dialect.VA(pos, headerBuffer.ToString());
					if (!inInterchange && !dialect.K(segment.D()))
					{
						OpenInterchange();
					}
					ProcessSegment(segment);
					tokenizer.B(dialect.h());
					tokenizer.c();
					Rim.mh(headerBuffer, 0);
					return true;
				}
			}
			else if (dialect.OG() == 2)
			{
				// The buffer is cleared as soon as '>' arrives, even when dialect.VA returns null;
				// false then keeps header mode and collection restarts. headerProcessed is copied
				// from the dialect before the segment is processed.
				if (ch == '>')
				{
					iCN segment = dialect.VA(pos, headerBuffer.ToString());
					Rim.mh(headerBuffer, 0);
					if (segment != null)
					{
						RiT xmlDialect = (RiT)dialect;
						e(xmlDialect.xP());
						ProcessSegment(segment);
						return true;
					}
				}
			}
			else if (dialect.OG() == 6)
			{
				// Same handling as '>' above, ending at '}' and copying headerProcessed from the
				// Rsz dialect.
				if (ch == '}')
				{
					iCN segment = dialect.VA(pos, headerBuffer.ToString());
					Rim.mh(headerBuffer, 0);
					if (segment != null)
					{
						Rsz jsonDialect = (Rsz)dialect;
						e(jsonDialect.U());
						ProcessSegment(segment);
						return true;
					}
				}
			}
			return false;
		}

		private void ProcessHeader(RiG pos)
		{
			iCN segment = dialect.VA(pos, headerBuffer.ToString());
			ProcessSegment(segment);
			tokenizer.B(dialect.h());
		}

		/// <summary>
		/// Clears the schema before asking the handler through VW, so a transaction whose handler
		/// supplies no schema through c gets no cursor.
		/// </summary>
		private void LoadTransactionSchema(iCN segment)
		{
			schema = null;
			string name = dialect.Vm(segment);
			VW(dialect, name);
		}

		/// <summary>
		/// Moves schemaCursor forward until its entry accepts segment. When s() holds and U() is 0
		/// or below, or M() is below U(), a candidate from z() is stepped with AX() until it
		/// accepts, and dropped if it runs out. Skipped entries are reported through L when c() is
		/// false and validation is on. When AX() fails, the cursor climbs with Af(), firing OP
		/// first if X() or c() holds. Reaching the top reports the segment as unexpected and leaves
		/// the cursor null, so resolution stops until VW builds a new cursor.
		/// </summary>
		private void ResolveSegment(iCN segment)
		{
			if (schemaCursor == null)
			{
				return;
			}
			RGf alternative = null;
			while (!schemaCursor.f(segment))
			{
				if (schemaCursor.s())
				{
					if (schemaCursor.U() <= 0 || schemaCursor.M() < schemaCursor.U())
					{
						alternative = schemaCursor.z();
						while (!alternative.f(segment))
						{
							if (!alternative.AX())
							{
								alternative = null;
								break;
							}
						}
						if (alternative != null)
						{
							break;
						}
					}
				}
				if (!schemaCursor.c() && p() != 0)
				{
					schemaCursor.L(errorSink, segmentNumber + 1, segment);
				}
				if (!schemaCursor.AX())
				{
					if (schemaCursor.X() || schemaCursor.c())
					{
						OP();
					}
					schemaCursor = schemaCursor.Af();
					if (schemaCursor == null)
					{
						ReportUnexpectedSegment(segment);
						return;
					}
				}
			}
			// After a match, the cursor descends while h() or s() holds, announcing each level
			// through Vr and moving into z(), or once into the saved candidate. The entry reached
			// supplies the segment type.
			while (schemaCursor.h() || schemaCursor.s())
			{
				Vr(schemaCursor.h() ? schemaCursor.J() : schemaCursor.q());
				schemaCursor.v();
				if (p() != 0)
				{
					schemaCursor.Y(errorSink, segmentNumber + 1, schemaCursor.o(), segment.AJ(0), segment.Ap(0));
				}
				if (alternative == null)
				{
					schemaCursor = schemaCursor.z();
				}
				else
				{
					schemaCursor = alternative;
					alternative = null;
				}
			}
			RTk segmentType = schemaCursor.w();
			// During the type check the segment carries the number ProcessSegment will assign next
			// (segmentNumber + 1); its previous value is restored afterwards.
			int savedIndex = segment.h();
			segment.p(segmentNumber + 1);
			if (!UsesSchemaLookup() && p() != 0)
			{
				segment.s(segmentType, errorSink);
			}
			segment.e(segmentType);
			segment.p(savedIndex);
			schemaCursor.v();
		}

		/// <summary>
		/// Null segments are ignored. The segment is numbered first, then typed from dialect.VV
		/// when it has no type, and checked with dialect.VG.
		/// </summary>
		private void ProcessSegment(iCN segment)
		{
			if (segment == null)
			{
				return;
			}
			segment.p(++segmentNumber);
			try
			{
				if (segment.p() == null)
				{
					segment.e(dialect.VV(segment.D()));
				}
				dialect.VG(segment);
			}
			catch (RBi ex)
			{
				if (ex.U() == 1101 && errorSink != null)
				{
					errorSink.H(10, RBi.U(ex), segment.h(), segment.D(), "024", "8", "1", segment.M() + 1, segment.AJ(segment.M() + 1), segment.Ap(segment.M() + 1));
				}
				else if (ex.U() == 1103 && errorSink != null)
				{
					errorSink.H(12, RBi.U(ex), segment.h(), segment.D(), "014", "8", "8", segment.M() + 1, segment.AJ(segment.M() + 1), segment.Ap(segment.M() + 1));
				}
				else if (ex.U() == 1104 && errorSink != null)
				{
					errorSink.H(12, RBi.U(ex), segment.h(), segment.D(), "015", "8", "9", segment.M() + 1, segment.AJ(segment.M() + 1), segment.Ap(segment.M() + 1));
				}
				else
				{
					if (ex.U() == 1102)
					{
						try
						{
							if (errorSink != null)
							{
								errorSink.H(10, RBi.U(ex), segment.h(), segment.D(), "022", "8", "1", segment.M() + 1, segment.AJ(segment.M() + 1), segment.Ap(segment.M() + 1));
							}
							VF(segment);
						}
						catch (Exception)
						{
						}
					}
					throw ex;
				}
			}
			string tag = segment.D();
			// Interchange start: a still-open interchange is closed first unless dialect.El() is
			// true. The group and transaction counters restart, and the control number is kept for
			// the matching close.
			if (dialect.K(tag))
			{
				if (inInterchange && !dialect.El())
				{
					CloseInterchange();
				}
				inInterchange = true;
				VF(segment);
				ResetCounter(2);
				ResetCounter(1);
				interchangeControlNumber = dialect.VP(segment);
			}
			else if (dialect.J(tag))
			{
				if (inTransaction && !dialect.EF())
				{
					CloseTransaction();
				}
				inInterchange = false;
				Vt(segment);
				if (p() != 0)
				{
					CheckCount(3, segment, 2);
					CheckControlNumber(4, segment, interchangeControlNumber);
				}
				interchangeControlNumber = "";
				groupControlNumber = "";
				transactionControlNumber = "";
				parseState = 0;
			}
			else if (dialect.I(tag))
			{
				VW(segment);
				ResetCounter(1);
				IncrementCounter(2);
				groupControlNumber = "";
				try
				{
					groupControlNumber = dialect.Vd(segment);
				}
				catch (RBi ex)
				{
					if (ex.U() == 1011 && errorSink != null)
					{
						errorSink.H(10, RBi.U(ex), segment.h(), segment.D(), "024", "8", "1", segment.M() + 1, segment.AJ(segment.M() + 1), segment.Ap(segment.M() + 1));
					}
					else
					{
						throw ex;
					}
				}
			}
			else if (dialect.n(tag))
			{
				if (inTransaction && !dialect.EF())
				{
					CloseTransaction();
				}
				VA(segment);
				if (p() != 0)
				{
					CheckCount(2, segment, 1);
					CheckControlNumber(5, segment, groupControlNumber);
				}
			}
			else if (dialect.g(tag))
			{
				if (inTransaction && !dialect.EF())
				{
					CloseTransaction();
				}
				inTransaction = true;
				LoadTransactionSchema(segment);
				if (schemaCursor != null && segment.p() == null)
				{
					segment.e(schemaCursor.w());
					schemaCursor.f();
				}
				VN(segment);
				ResetCounter(0);
				IncrementCounter(1);
				RiR rules = dialect.Oj() != null ? dialect.Oj() : (RiR)dialect;
				if (rules.EC())
				{
					IncrementCounter(0);
				}
				transactionControlNumber = dialect.VS(segment);
			}
			else if (dialect.D(tag))
			{
				// Transaction end unwinds cursor levels while X() or c() holds, firing OP for
				// each. The trailer itself is counted only when dialect.EF() is true, before the
				// declared count is compared.
				while (schemaCursor != null && (schemaCursor.X() || schemaCursor.c()))
				{
					OP();
					schemaCursor = schemaCursor.Af();
				}
				inTransaction = false;
				Vy(segment);
				if (dialect.EF())
				{
					IncrementCounter(0);
				}
				if (p() != 0)
				{
					CheckCount(1, segment, 0);
					CheckControlNumber(6, segment, transactionControlNumber);
				}
			}
			else
			{
				// A body segment arriving outside a transaction, with dialect.EC() false, triggers
				// a transaction header built from segmentBuffer and processed recursively, which
				// opens the transaction and loads its schema. The segment is then resolved against
				// the new cursor and checked again with dialect.VG.
				if (!inTransaction && !dialect.EC())
				{
					iCN header = new iCN(position.n, position.h);
					header.q(0, segmentBuffer.ToString());
					dialect.Ql(null, segment.D(), header);
					header.n(dialect.v());
					ProcessSegment(header);
					if (schemaCursor != null && segment.p() == null)
					{
						ResolveSegment(segment);
						dialect.VG(segment);
					}
				}
				IncrementCounter(0);
				ub(segment);
				if (schemaCursor != null && p() != 0)
				{
					if (UsesSchemaLookup() && segment.p() != null)
					{
						segment.s(segment.p(), errorSink);
					}
					schemaCursor.Y(errorSink, segment.h(), segment.D(), segment.AJ(0), segment.Ap(0));
				}
				// A transaction also closes right after a body segment whose tag equals Od() of
				// the schema's last entry. This needs that entry's L() to be 1 and X() to be 0 or
				// below, the schema's X() to be above 2, and dialect.EF() to be false.
				if (inTransaction && !dialect.EF() && schema != null && schema.X() > 2)
				{
					RGV last = schema.c(schema.X() - 1);
					if (last.L() == 1 && last.X() <= 0 && Rim.U(last.Od(), tag))
					{
						CloseTransaction();
					}
				}
			}
			// Element checks run after envelope handling, so they see the state set by the branch
			// above.
			if (p() != 0)
			{
				segment.X(strictMode);
				segment.v(errorSink, validateElements);
				if (extendedValidation)
				{
					segment.Aw(errorSink);
				}
			}
			Rim.mh(segmentBuffer, 0);
		}

		private void IncrementCounter(int index)
		{
			counters[index] = counters[index] + 1;
		}

		private void ResetCounter(int index)
		{
			counters[index] = 0;
		}

		private int GetCounter(int index)
		{
			return counters[index];
		}

		/// <summary>
		/// Compares the number in the segment's first element (element.T()) with a counter;
		/// segments without elements are skipped. For example, an interchange with no group start
		/// and 3 transactions has a group counter of 0, so the transaction counter's 3 is compared
		/// instead.
		/// </summary>
		private void CheckCount(int level, iCN segment, int counterIndex)
		{
			if (segment.M() <= 0)
			{
				return;
			}
			iBQ element = segment.s(0);
			int declared = element.T();
			int actual = GetCounter(counterIndex);
			if (counterIndex == 2 && GetCounter(2) == 0)
			{
				actual = GetCounter(1);
			}
			if (declared != actual)
			{
				string message = element.c() + " has an invalid total count number. Actual count was " + GetCounter(counterIndex).ToString();
				ReportError(level, segment, message, "000", "8", "7");
			}
		}

		/// <summary>
		/// Skipped unless rules.OH() is true. Any exception while reading the actual number is
		/// swallowed, leaving actual "", which counts as a mismatch unless expected is also empty;
		/// the message then names segment.f(). Level 4 uses code "001", other levels "000".
		/// </summary>
		private void CheckControlNumber(int level, iCN segment, string expected)
		{
			RiR rules = dialect.Oj() != null ? dialect.Oj() : (RiR)dialect;
			if (!rules.OH())
			{
				return;
			}
			string actual = "";
			iBQ element = null;
			try
			{
				actual = dialect.VZ(segment);
				element = segment.s(1);
			}
			catch (Exception)
			{
			}
			if (!expected.Equals(actual))
			{
				string message = (element == null ? segment.f() : element.c()) + " has an invalid control number. Expected value was: " + expected;
				ReportError(level, segment, message, level == 4 ? "001" : "000", "8", "7");
			}
		}

		/// <summary>
		/// Reports against element 0 of the segment; nothing is sent without an error sink.
		/// </summary>
		private void ReportError(int level, iCN segment, string message, string code, string category, string detail)
		{
			if (errorSink != null)
			{
				errorSink.H(level, message, segment.h(), segment.D(), code, category, detail, 0, segment.AJ(0), segment.Ap(0));
			}
		}

		/// <summary>
		/// True when a dialect is set and its Et() is above 0. This selects the Rik tokenizer and
		/// skips the type check inside ResolveSegment.
		/// </summary>
		private bool UsesSchemaLookup()
		{
			return dialect != null && dialect.Et() > 0;
		}

		/// <summary>
		/// Synthesized segments are created at the current position and sent through
		/// ProcessSegment, so they take the same branches, events and checks as input.
		/// CloseTransaction passes the segment counter; CloseInterchange passes the group count, or
		/// the transaction count when no group was opened.
		/// </summary>
		private void CloseTransaction()
		{
			iCN segment = new iCN(position.n, position.h);
			dialect.rE(null, segment, segment, GetCounter(0));
			segment.n(dialect.c());
			ProcessSegment(segment);
		}

		private void OpenInterchange()
		{
			iCN segment = new iCN(position.n, position.h);
			dialect.Vu(segment);
			segment.n(dialect.e());
			ProcessSegment(segment);
		}

		private void CloseInterchange()
		{
			iCN segment = new iCN(position.n, position.h);
			dialect.EZ(segment, segment, GetCounter(2) == 0 ? GetCounter(1) : GetCounter(2));
			segment.n(dialect.n());
			ProcessSegment(segment);
		}

		/// <summary>
		/// The number in the message is segmentNumber + 1. A fresh cursor scans the whole schema
		/// for any entry accepting the segment, which chooses between the out-of-order and
		/// not-defined messages. The error is attached to the segment through h rather than thrown.
		/// </summary>
		private void ReportUnexpectedSegment(iCN segment)
		{
			string message = "The " + (segmentNumber + 1).ToString() + "th segment with tag " + segment.D();
			if (schema != null)
			{
				bool found = false;
				RGf cursor = new RGf(null, schema, 0);
				while (cursor != null && !(found = cursor.f(segment)))
				{
					if (cursor.h() || cursor.s())
					{
						cursor = cursor.z();
						continue;
					}
					while (cursor != null && !cursor.AX())
					{
						cursor = cursor.Af();
					}
				}
				if (found)
				{
					message = message + " is not in a valid position in the specified schema (" + schema.T() + " " + schema.p() + "). This may indicate that the input file contains segments that are out of order.";
				}
				else
				{
					message = message + " is not defined in the specified schema (" + schema.T() + " " + schema.p() + ").";
				}
			}
			else
			{
				message += " is not defined in the specified schema.";
			}
			segment.h(new RBi(1004, message));
		}

		/// <summary>
		/// Each event method here forwards to handler only when one is set; ub forwards to
		/// handler.VO.
		/// </summary>
		public void VF(iCN segment)
		{
			if (handler != null)
			{
				handler.VF(segment);
			}
		}

		public void Vt(iCN segment)
		{
			if (handler != null)
			{
				handler.Vt(segment);
			}
		}

		public void VW(iCN segment)
		{
			if (handler != null)
			{
				handler.VW(segment);
			}
		}

		public void VA(iCN segment)
		{
			if (handler != null)
			{
				handler.VA(segment);
			}
		}

		public void VN(iCN segment)
		{
			if (handler != null)
			{
				handler.VN(segment);
			}
		}

		public void Vy(iCN segment)
		{
			if (handler != null)
			{
				handler.Vy(segment);
			}
		}

		public void Vr(string name)
		{
			if (handler != null)
			{
				handler.Vr(name);
			}
		}

		public void OP()
		{
			if (handler != null)
			{
				handler.OP();
			}
		}

		public void ub(iCN segment)
		{
			if (handler != null)
			{
				handler.VO(segment);
			}
		}

		/// <summary>
		/// Segments handed in from outside take the same ProcessSegment path as headers.
		/// </summary>
		public void VO(iCN segment)
		{
			ProcessSegment(segment);
		}

		/// <summary>
		/// Notifies the handler, which may supply a schema through c, then starts a fresh cursor at
		/// the schema root. Outside a transaction, with dialect.EC() false, name is resolved
		/// through lookupSegment and the result is passed to the tokenizer.
		/// </summary>
		public void VW(RiR rules, string name)
		{
			if (handler != null)
			{
				handler.VW(rules, name);
			}
			schemaCursor = null;
			if (schema != null)
			{
				schemaCursor = new RGf(null, schema, 0);
				if (!inTransaction && !dialect.EC())
				{
					lookupSegment.J(null);
					lookupSegment.n(name);
					ResolveSegment(lookupSegment);
					tokenizer.uC(lookupSegment.p());
				}
			}
		}

		/// <summary>
		/// Gives the tokenizer a segment type for tag. For OG() 5, the tags "FHS", "BHS" and "MSH"
		/// instead restart header mode, seeding headerBuffer with the tag and delimiters.M().
		/// Otherwise the type comes from dialect.VV, then from the schema cursor when Et() is above
		/// 0, else null.
		/// </summary>
		public void VE(string tag)
		{
			if (dialect.OG() == 5)
			{
				if (Rim.U(tag, "FHS") || Rim.U(tag, "BHS") || Rim.U(tag, "MSH"))
				{
					Rsj delimiters = dialect.h();
					Rim.mh(segmentBuffer, 0);
					Rim.mh(headerBuffer, 0);
					headerBuffer.Append(tag);
					headerBuffer.Append(delimiters.M());
					parseState = 0;
					return;
				}
			}
			RTk segmentType = dialect.VV(tag);
			if (segmentType != null)
			{
				tokenizer.uC(segmentType);
				return;
			}
			if (schemaCursor != null && dialect.Et() > 0)
			{
				lookupSegment.J(null);
				lookupSegment.n(tag);
				ResolveSegment(lookupSegment);
				tokenizer.uC(lookupSegment.p());
				return;
			}
			tokenizer.uC(null);
		}

		/// <summary>
		/// Only segments without a type are resolved, so an existing type is kept.
		/// </summary>
		public void VQ(iCN segment)
		{
			if (segment.p() == null)
			{
				ResolveSegment(segment);
			}
		}

		private const int StateHeader = 0;

		private const int StateBody = 1;

		private const char ByteOrderMark = '\ufeff';

		private const int SegmentCounter = 0;

		private const int TransactionCounter = 1;

		private const int GroupCounter = 2;

		/// <summary>
		/// Filled only while parseState is 0; segmentBuffer below holds every character since the
		/// last finished segment.
		/// </summary>
		private StringBuilder headerBuffer = new StringBuilder();

		private StringBuilder segmentBuffer = new StringBuilder();

		private int parseState;

		private int segmentNumber;

		private bool headerProcessed;

		private bool inInterchange;

		private bool inTransaction;

		private string interchangeControlNumber;

		private string groupControlNumber;

		private string transactionControlNumber;

		private string headerTerminator;

		private bool extendedValidation;

		private bool strictMode;

		private bool allowShortHeader;

		private bool validateElements;

		/// <summary>
		/// Index 0 counts segments in the current transaction, 1 counts transactions since the last
		/// group or interchange start, and 2 counts groups in the current interchange.
		/// </summary>
		private int[] counters = new int[3];

		private RiR dialect;

		private RGf schemaCursor;

		private RRl errorSink;

		private RRx handler;

		private RTV tokenizer = new RTV();

		private RTf schema;

		private int validationLevel;

		private RiG position;

		/// <summary>
		/// Reused for schema lookups by name in VW and VE, reset with J(null) and n before each
		/// use.
		/// </summary>
		private iCN lookupSegment = new iCN();
	}
}
