namespace talvoria
{
	internal sealed class ReP
	{
		public void I()
		{
			this.segmentStart = 0;
			this.ResetState(false);
		}

		/// <summary>
		/// Only segmentStart is zeroed here, so an escape left open when the previous call ended is
		/// still in progress. Its remaining bytes are taken from the start of this array until it
		/// ends, and then segmentStart moves past them.
		/// </summary>
		public byte[] v(byte[] a)
		{
			RBV output = new RBV();
			this.segmentStart = 0;
			for (int i = 0; i < a.Length; i++)
			{
				if (this.inEscape)
				{
					this.sequence.p(a[i]);
					if (this.ProcessSequenceByte(a[i]))
					{
						// The next outside segment starts just after the byte that ended the
						// sequence.
						this.segmentStart = i + 1;
						this.ResetState(false);
					}
				}
				else if (a[i] == 27)
				{
					// The bytes before the escape byte go to output as one segment.
					// ResetState(true) starts an empty sequence, so the 27 itself is never stored
					// and the comparisons below see "[K" rather than the escape byte followed by
					// "[K".
					output.X(a, this.segmentStart, i);
					this.ResetState(true);
				}
			}
			// If the array ends inside an escape, the bytes from segmentStart onward are not
			// passed to output.
			if (!this.inEscape)
			{
				output.X(a, this.segmentStart, a.Length);
			}
			return output.h();
		}

		private bool ProcessSequenceByte(byte a)
		{
			// Once sequence.n accepts either title prefix, no other rule applies and only byte 7
			// ends the sequence.
			if (this.sequence.n(ReP.titlePrefixIconAndTitle) || this.sequence.n(ReP.titlePrefixTitle))
			{
				return a == 7;
			}
			// A character-set designation ends with the designator byte after the parenthesis.
			if (this.sequence.T() == 2u)
			{
				byte first = this.sequence.h()[0];
				if (first == 40 || first == 41)
				{
					this.ReportSequence(first == 40 ? "Font Set G0" : "Font Set G1");
					return true;
				}
			}
			// Byte 34 toggles quoting, and while quoting is on every byte, including ones that
			// would normally end a sequence, returns false to keep collecting.
			if (a == 34)
			{
				this.inQuotes = !this.inQuotes;
			}
			if (this.inQuotes)
			{
				return false;
			}
			// The final byte picks a group and the whole sequence picks the label. For example,
			// "[2J" ends on 74 and matches "Erase Screen". A recognised final byte with no
			// matching label still ends the sequence as unknown.
			string text = "";
			if (a == 99)
			{
				if (this.SequenceEquals("c"))
				{
					text = "Reset Device";
				}
				else if (this.SequenceEquals("[c"))
				{
					text = "Query Device Code";
				}
				else if (this.IsCsiWithParameters())
				{
					text = "Report Device Code";
				}
			}
			else if (a == 110)
			{
				if (this.SequenceEquals("[5n"))
				{
					text = "Query Device Status";
				}
				if (this.SequenceEquals("[0n"))
				{
					text = "Report Device OK";
				}
				if (this.SequenceEquals("[3n"))
				{
					text = "Report Device Failure";
				}
				if (this.SequenceEquals("[6n"))
				{
					text = "Query Cursor Position";
				}
			}
			else if (a == 82)
			{
				if (this.IsCsiWithParameters())
				{
					text = "Report Cursor Position";
				}
			}
			else if (a == 104)
			{
				if (this.SequenceEquals("[7h"))
				{
					text = "Enable Line Wrap";
				}
				else if (this.SequenceEquals("[?12h"))
				{
					text = "Text Cursor Enable Blinking";
				}
				else if (this.SequenceEquals("[?25h"))
				{
					text = "Text Cursor Enable Mode Show";
				}
			}
			else if (a == 108)
			{
				if (this.SequenceEquals("[7l"))
				{
					text = "Disable Line Wrap";
				}
				else if (this.SequenceEquals("[?12l"))
				{
					text = "Text Cursor Disable Blinking";
				}
				else if (this.SequenceEquals("[?25l"))
				{
					text = "Text Cursor Enable Mode Hide";
				}
			}
			else if (a == 40)
			{
				if (this.SequenceEquals("("))
				{
					return false;
				}
			}
			else if (a == 41)
			{
				if (this.SequenceEquals(")"))
				{
					return false;
				}
			}
			else if (a == 72)
			{
				if (this.SequenceEquals("H"))
				{
					text = "Set Tab";
				}
				else if (this.IsCsiWithParameters())
				{
					text = "Cursor Home";
				}
			}
			else if (a == 65)
			{
				if (this.IsCsiWithParameters())
				{
					text = "Cursor Up";
				}
			}
			else if (a == 66)
			{
				if (this.IsCsiWithParameters())
				{
					text = "Cursor Down";
				}
			}
			else if (a == 67)
			{
				if (this.IsCsiWithParameters())
				{
					text = "Cursor Forward";
				}
			}
			else if (a == 68)
			{
				if (this.SequenceEquals("D"))
				{
					text = "Scroll Down";
				}
				else if (this.IsCsiWithParameters())
				{
					text = "Cursor Backward";
				}
			}
			else if (a == 102)
			{
				if (this.IsCsiWithParameters())
				{
					text = "Force Cursor Position";
				}
			}
			else if (a == 115)
			{
				if (this.SequenceEquals("[s"))
				{
					text = "Save Cursor";
				}
			}
			else if (a == 117)
			{
				if (this.SequenceEquals("[u"))
				{
					text = "Unsave Cursor";
				}
			}
			else if (a == 55)
			{
				// Digit 7 is also a parameter, so in "[7h" the sequence "[7" keeps collecting here
				// and the later 104 matches "Enable Line Wrap".
				if (!this.SequenceEquals("7"))
				{
					return false;
				}
				text = "Save Cursor & Attrs";
			}
			else if (a == 56)
			{
				if (!this.SequenceEquals("8"))
				{
					return false;
				}
				text = "Restore Cursor & Attrs";
			}
			else if (a == 114)
			{
				if (this.SequenceEquals("[r"))
				{
					text = "Scroll Screen";
				}
				else if (this.IsCsiWithParameters())
				{
					text = "Scroll Screen";
				}
			}
			else if (a == 77)
			{
				if (this.SequenceEquals("M"))
				{
					text = "Scroll Up";
				}
			}
			else if (a == 103)
			{
				if (this.SequenceEquals("[g"))
				{
					text = "Clear Tab";
				}
				else if (this.SequenceEquals("[3g"))
				{
					text = "Clear All Tabs";
				}
			}
			else if (a == 75)
			{
				if (this.SequenceEquals("[K"))
				{
					text = "Erase End of Line";
				}
				else if (this.SequenceEquals("[1K"))
				{
					text = "Erase Start of Line";
				}
				else if (this.SequenceEquals("[2K"))
				{
					text = "Erase Line";
				}
			}
			else if (a == 74)
			{
				if (this.SequenceEquals("[J"))
				{
					text = "Erase Down";
				}
				else if (this.SequenceEquals("[1J"))
				{
					text = "Erase Up";
				}
				else if (this.SequenceEquals("[2J"))
				{
					text = "Erase Screen";
				}
			}
			else if (a == 105)
			{
				if (this.SequenceEquals("[i"))
				{
					text = "Print Screen";
				}
				else if (this.SequenceEquals("[1i"))
				{
					text = "Print Line";
				}
				else if (this.SequenceEquals("[4i"))
				{
					text = "Stop Print Log";
				}
				else if (this.SequenceEquals("[5i"))
				{
					text = "Start Print Log";
				}
			}
			else if (a != 112)
			{
				if (a == 109)
				{
					if (this.IsCsiWithParameters())
					{
						text = "Set Attribute Mode";
					}
				}
				else if (a == 88)
				{
					if (this.IsCsiWithParameters())
					{
						text = "Erase Character";
					}
				}
				else
				{
					// Any other byte, such as a digit, ';' or '?', leaves the sequence open.
					return false;
				}
			}
			if (text.Length == 0)
			{
				text = "Unknown Escape sequence '" + this.sequence.q() + "'";
			}
			this.ReportSequence(text);
			return true;
		}

		/// <summary>
		/// Accepts a sequence whose first byte is 91, the '[' that opens strings such as "[c", when
		/// RHz.IJ returns at least one element for the bytes after it split on ";".
		/// </summary>
		private bool IsCsiWithParameters()
		{
			byte[] array = this.sequence.h();
			if (array[0] != 91)
			{
				return false;
			}
			string[] array2 = RHz.IJ(RHz.NL(array, 1, array.Length - 1), ";");
			if (array2.Length == 0)
			{
				return false;
			}
			return true;
		}

		private void ReportSequence(string a)
		{
		}

		/// <summary>
		/// Returns false as soon as sequence.T() differs from the string's length. Otherwise it
		/// compares sequence.h() against RHz.Ho(a) through RHz.Iw.
		/// </summary>
		private bool SequenceEquals(string a)
		{
			if (this.sequence.T() != (uint)a.Length)
			{
				return false;
			}
			byte[] array = this.sequence.h();
			byte[] array2 = RHz.Ho(a);
			return RHz.Iw(array, array2);
		}

		/// <summary>
		/// Called with true on an escape byte to begin collecting, and with false after a sequence
		/// ends. Quoting is always cleared so it never carries into the next sequence.
		/// </summary>
		private void ResetState(bool a)
		{
			this.sequence.B();
			this.inEscape = a;
			this.inQuotes = false;
		}

		private const byte EscapeByte = 27;

		private const byte BellByte = 7;

		private bool inEscape;

		private int segmentStart;

		private bool inQuotes;

		private RBV sequence = new RBV();

		private static byte[] titlePrefixIconAndTitle = new byte[] { 93, 48, 59 };

		private static byte[] titlePrefixTitle = new byte[] { 93, 50, 59 };
	}
}
