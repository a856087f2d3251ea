/*
 * Runs a command over an SSH channel and carries its terminal settings, standard streams and exit
 * results. The abstract CommandChannel2 builds on SshClient2. ApplyConfigProperty reads or writes
 * its settings, such as the end-of-line string, terminal modes, terminal size and a file to send
 * as input. Input reaches the channel from WriteInput, a stdin stream drained by GetRecordFile, or
 * a file sent by ParseLong. Output arrives through the channel callbacks: each chunk goes first to
 * an optional stream, then through an optional EscapeSequenceFilter, then to the abstract
 * WriteStdOut or WriteStdErr. EscapeSequenceFilter removes terminal escape sequences and holds an
 * unfinished one over to the next array.
 */
using System;

namespace Ixvazo
{
	abstract class CommandChannel2 : SshClient2
	{
		/// <summary>
		/// Subclasses decide where the text goes; SendText only forwards to this method.
		/// </summary>
		public abstract void WriteText(System.String text);

		/// <summary>
		/// Runs the same reset that Reset uses, so a new instance also releases and drops any
		/// stream the base constructor may have set.
		/// </summary>
		public CommandChannel2(object owner, object context)
			: base(owner, context)
		{
			ResetChannelState();
		}

		/// <summary>
		/// Puts every channel setting back to its default: a "\n" end of line, an empty mode list,
		/// an 80 by 24 terminal, disconnect on close and no filter. It then releases each of the
		/// three streams.
		/// </summary>
		private void ResetChannelState()
		{
			CommandEol = "\n";
			OutputText = "";
			Channel = null;
			EncodedTerminalModes = new byte[1]; // end of list.
			ExitCode = 0;
			ExitSignal = "";
			IsClosed = false;
			TerminalWidth = 80;
			TerminalHeight = 24;
			UsePixelSize = false;
			DisconnectOnChannelClose = true;
			EscapeFilter = null;

			// Each stream's ou() call ignores an IOException, and the field is cleared in any case
			// so a stream is never reused after a reset.
			if (StdInStream != null)
			{
				try
				{
					StdInStream.ou();
				}
				catch (System.IO.IOException)
				{
				}
				StdInStream = null;
			}
			if (StdOutStream != null)
			{
				try
				{
					StdOutStream.ou();
				}
				catch (System.IO.IOException)
				{
				}
				StdOutStream = null;
			}
			if (StdErrStream != null)
			{
				try
				{
					StdErrStream.ou();
				}
				catch (System.IO.IOException)
				{
				}
				StdErrStream = null;
			}
		}

		public System.String GetSynchronizeEvents()
		{
			return OutputText;
		}

		public void SendText(System.String text)
		{
			WriteText(text);
		}

		/// <summary>
		/// Reports whether incoming output is being filtered; SetPlatformSecurityApi is the switch
		/// for this flag.
		/// </summary>
		public bool AttachCurrentThread()
		{
			return EscapeFilter != null;
		}

		/// <summary>
		/// Enabling always makes a fresh filter, so any partial escape sequence held by an earlier
		/// filter is thrown away.
		/// </summary>
		public void SetPlatformSecurityApi(bool enabled)
		{
			if (enabled)
			{
				EscapeFilter = new EscapeSequenceFilter();
			}
			else
			{
				EscapeFilter = null;
			}
		}

		public System.String GetActiveThread()
		{
			return CommandEol;
		}

		/// <summary>
		/// A null end of line is stored as an empty string, so GetActiveThread never returns null.
		/// </summary>
		public void SetEol(System.String eol)
		{
			CommandEol = eol != null ? eol : "";
		}

		/// <summary>
		/// Decodes EncodedTerminalModes into readable "opcode=value" pairs joined by commas, the
		/// same form SetTerminalModes parses. For example, "3=127,4=8" round-trips through both
		/// methods. The default single zero byte gives "".
		/// </summary>
		public System.String IsReady()
		{
			ByteBuffer4 modes = new ByteBuffer4(EncodedTerminalModes);
			byte opcode = 0;
			TextBuffer2 text = new TextBuffer2();
			// Each entry is one opcode byte followed by an Int32; a zero opcode ends the list, so
			// the Int32 is read only after a nonzero byte.
			while ((opcode = modes.ReadByte()) != 0)
			{
				if (text.Length > 0)
				{
					text.AppendText(",");
				}
				text.AppendText(opcode.ToString() + "=" + modes.ReadInt32().ToString());
			}
			return text.ToText();
		}

		/// <summary>
		/// Builds the binary mode list from text such as "3=127,4=8". byte.Parse and int.Parse
		/// throw on non-numeric text, and byte.Parse also throws on an opcode above 255.
		/// </summary>
		public void SetTerminalModes(System.String value)
		{
			System.String[] pairs = StringHelper.Tokenize(value, ",", true);
			ByteBuffer4 modes = new ByteBuffer4();
			for (var i = 0; i < pairs.Length; i++)
			{
				System.String[] parts = StringHelper.Tokenize(pairs[i], "=", true);
				byte opcode = byte.Parse(parts[0]);
				// A zero opcode would be read back as the end of the list, so parsing stops there
				// and later pairs are dropped.
				if (opcode == 0)
				{
					break;
				}
				modes.AppendByte(opcode);
				modes.AppendInt32(int.Parse(parts[1]));
			}
			// The closing zero is always written, so even an empty string produces a valid empty
			// list.
			modes.AppendByteInt(0);
			EncodedTerminalModes = modes.ToArray();
		}

		public int IsWindowsPlatform()
		{
			return ExitCode;
		}

		public string GetAbsoluteTimeout()
		{
			return ExitSignal;
		}

		/// <summary>
		/// With an open channel the bytes go out at once. Before that, they become the stdin stream
		/// that GetRecordFile sends later, and they replace any stream set earlier.
		/// </summary>
		public void WriteInput(byte[] data)
		{
			if (Channel != null)
			{
				Channel.SendBuffered(data, 0, data.Length);
				return;
			}
			StdInStream = new ByteArrayDataSource(data);
		}

		/// <summary>
		/// Channel must already be set; unlike ReceiveRange, this method has no null check.
		/// </summary>
		public void WriteRaw(byte[] bytes, int offset, int length)
		{
			Channel.SendBuffered(bytes, offset, length);
		}

		public void SetStdInStream(ByteStream2 stream)
		{
			StdInStream = stream;
		}

		public void SetStdOutStream(ByteStream2 stream)
		{
			StdOutStream = stream;
		}

		public void SetStdErrStream(ByteStream2 stream)
		{
			StdErrStream = stream;
		}

		/// <summary>
		/// Copies the whole stdin stream to the channel until Read returns 0 or less. An
		/// IOException becomes PgpException 305 with the cause kept. Channel must be non-null when
		/// a stream is present.
		/// </summary>
		protected internal void GetRecordFile()
		{
			if (StdInStream != null)
			{
				try
				{
					var read = 0;
					// Chunks are SecurityProvider.FlagSmallest bytes long; a larger stream is sent
					// over several SendBuffered calls.
					byte[] buffer = new byte[SecurityProvider.FlagSmallest];
					while ((read = StdInStream.Read(buffer, 0, buffer.Length)) > 0)
					{
						Channel.SendBuffered(buffer, 0, read);
					}
				}
				catch (System.IO.IOException e)
				{
					System.String message = "Could not send std in to executing command: " + PgpException.GetMessage(e);
					throw new PgpException(e, 305, message);
				}
			}
		}

		/// <summary>
		/// Sends the named local file as command input. When there is no channel yet, or its close
		/// was already sent, only the name is kept in PendingStdIn and the method returns before
		/// the try, so the finally does not clear it.
		/// </summary>
		protected internal void ParseLong(System.String fileName)
		{
			if (Channel == null || Channel.IsCloseSent())
			{
				PendingStdIn = fileName;
				return;
			}
			FileInputStream input = null;
			bool stopped = false;
			try
			{
				input = new FileInputStream(fileName);
				var read = 0;
				long total = 0L;
				byte[] buffer = new byte[SecurityProvider.FlagSmallest];
				LogInfo("[StdInFile] Start sending \"" + fileName + "\".");
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					Channel.SendBuffered(buffer, 0, read);
					total += read;
					LogInfo("[StdInFile] " + total.ToString() + " bytes sent for \"" + fileName + "\".");
					// LastError is checked after each chunk, so a failure reported during sending
					// stops the loop after at most one more chunk and skips the "Finish" log line.
					if (LastError != null)
					{
						LogInfo("[StdInFile] " + LastError.GetErrorMessage());
						stopped = true;
						break;
					}
				}
				if (!stopped)
				{
					LogInfo("[StdInFile] Finish sending \"" + fileName + "\".");
				}
			}
			catch (System.IO.IOException e)
			{
				throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage(e));
			}
			finally
			{
				if (input != null)
				{
					try
					{
						input.ou();
					}
					catch (System.Exception)
					{
					}
					input = null;
				}
				// Cleared on success, on a stop and on an I/O failure alike, so the pending name
				// never outlives one send attempt.
				PendingStdIn = "";
			}
		}

		public override void Reset()
		{
			// The channel state is reset before the base reset runs.
			ResetChannelState();
			base.Reset();
		}

		/// <summary>
		/// When Channel is null the data is dropped without error, through the check in
		/// ReceiveRange.
		/// </summary>
		public override void SendBytes(byte[] data)
		{
			ReceiveRange(data, 0, data.Length);
		}

		public virtual void ReceiveRange(byte[] bytes, int offset, int length)
		{
			if (Channel != null)
				Channel.SendBuffered(bytes, offset, length);
		}

		public override void Interrupt()
		{
			RaiseInterrupt();
		}

		/// <summary>
		/// Each known property works in two modes: with no value it returns the current setting as
		/// text, and with a value it stores the value and returns "". Names it does not know go to
		/// the base class.
		/// </summary>
		protected internal override System.String ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("CommandEOL"))
			{
				if (property.IsValueless())
				{
					return GetActiveThread();
				}
				SetEol(property.GetRawValue());
			}
			else if (property.IsNamed("TerminalModes"))
			{
				if (property.IsValueless())
				{
					return IsReady();
				}
				SetTerminalModes(property.GetRawValue());
			}
			else if (property.IsNamed("EncodedTerminalModes"))
			{
				if (property.IsValueless())
				{
					// Unlike TerminalModes, this form hands over the raw mode bytes as a string
					// through StringHelper, with no "opcode=value" parsing.
					return StringHelper.GetString(EncodedTerminalModes);
				}
				EncodedTerminalModes = StringHelper.GetBytes(property.GetRawValue());
			}
			else if (property.IsNamed("TerminalWidth"))
			{
				if (property.IsValueless())
				{
					return TerminalWidth.ToString();
				}
				TerminalWidth = property.GetIntValue();
			}
			else if (property.IsNamed("TerminalHeight"))
			{
				if (property.IsValueless())
				{
					return TerminalHeight.ToString();
				}
				TerminalHeight = property.GetIntValue();
			}
			else if (property.IsNamed("TerminalUsePixel"))
			{
				if (property.IsValueless())
				{
					return UsePixelSize.ToString();
				}
				UsePixelSize = property.GetBooleanValue();
			}
			else if (property.IsNamed("StdInFile") && !property.IsValueless())
			{
				// A valueless StdInFile matches no branch here, so it falls to the base class
				// instead of returning a value.
				ParseLong(property.GetRawValue());
			}
			else if (property.IsNamed("DisconnectOnChannelClose"))
			{
				if (property.IsValueless())
				{
					return DisconnectOnChannelClose.ToString();
				}
				DisconnectOnChannelClose = property.GetBooleanValue();
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		/// <summary>
		/// Clears the collected output and the closed flag before ResetSession, so the next session
		/// starts without stale results.
		/// </summary>
		internal void GetDelay()
		{
			OutputText = "";
			IsClosed = false;
			ResetSession();
		}

		protected internal static System.String NullString = "\0";

		/// <summary>
		/// NullBytes is built once, at type initialization, from the one-character NullString.
		/// </summary>
		protected internal static byte[] NullBytes = StringHelper.GetBytes(NullString);

		protected internal System.String CommandEol = "\n";

		protected internal System.String OutputText = "";
		protected internal System.String PendingStdIn = "";

		/// <summary>
		/// The single zero byte is an empty terminal-mode list for IsReady and for sending.
		/// </summary>
		protected internal byte[] EncodedTerminalModes = new byte[]{ (byte) (0x00)};

		/// <summary>
		/// The callbacks below act only on events whose channel is this same object, by reference;
		/// events for other channels are ignored.
		/// </summary>
		protected internal SshChannel Channel = null;

		protected internal int ExitCode = 0;

		protected internal string ExitSignal = "";
		protected internal bool IsClosed = false;

		protected internal ByteStream2 StdInStream;
		protected internal ByteStream2 StdOutStream;
		protected internal ByteStream2 StdErrStream;

		protected internal int TerminalWidth = 80;
		protected internal int TerminalHeight = 24;
		protected internal bool UsePixelSize = false;
		protected internal bool DisconnectOnChannelClose = true;

		protected internal EscapeSequenceFilter EscapeFilter = null;

		/// <summary>
		/// IsClosed is set before DictionaryHelper.Commit(SyncLock) is called, and the optional
		/// disconnect comes last.
		/// </summary>
		protected internal override void OnChannelClosed(SshChannel channel)
		{
			if ((System.Object) channel == (System.Object) Channel)
			{
				IsClosed = true;
				DictionaryHelper.Commit(SyncLock);
				if (DisconnectOnChannelClose)
				{
					Disconnect2();
				}
			}
		}

		// Handles data from channel
		protected internal override void OnChannelData(SshChannel channel, ByteBuffer4 buf)
		{
			if ((System.Object) channel == (System.Object) Channel)
			{
				// The payload is read as one length-prefixed block from the message buffer.
				byte[] data = buf.ReadLengthPrefixed();
				if (StdOutStream != null)
				{
					try
					{
						// The stream receives the bytes before filtering, while WriteStdOut gets
						// the filtered bytes when a filter is on.
						StdOutStream.bJ(data, 0, data.Length);
					}
					catch (System.IO.IOException e)
					{
						// A failed write is reported as code 304, and the stream is dropped so
						// later chunks skip it; output still reaches WriteStdOut.
						WriteTokenCode(304, "Could not write to StdOutStream: " + PgpException.GetMessage(e));
						StdOutStream = null;
					}
				}
				if (EscapeFilter != null)
				{
					data = EscapeFilter.Filter(data);
				}
				WriteStdOut(data);
			}
		}

		// Handles extended data from channel
		protected internal override void OnChannelExtendedData(SshChannel channel, ByteBuffer4 buf)
		{
			if ((System.Object) channel == (System.Object) Channel)
			{
				// Only extended data type 1 is passed on to the stderr path; any other type is
				// reported as error 304 and its data is not read.
				var type = buf.ReadInt32();
				if (type == 1)
				{
					byte[] data = buf.ReadLengthPrefixed();
					if (StdErrStream != null)
					{
						try
						{
							StdErrStream.bJ(data, 0, data.Length);
						}
						catch (System.IO.IOException e)
						{
							WriteTokenCode(304, "Could not write to StdErrStream: " + PgpException.GetMessage(e));
							StdErrStream = null;
						}
					}
					if (EscapeFilter != null)
					{
						data = EscapeFilter.Filter(data);
					}
					WriteStdErr(data);
				}
				else
				{
					WriteTokenCode(304, "Unexpected channel extended data type: " + type.ToString() + ".");
				}
			}
		}

		// Handles channel requests
		protected internal override void OnGlobalRequest(SshChannel channel, System.String requestType, ByteBuffer4 buf, bool[] reply)
		{
			// Requests for other channels, and unrecognised request types, fall through and get a
			// positive reply.
			if ((System.Object) channel == (System.Object) Channel)
			{
				if (requestType.Equals("exit-status"))
				{
					ExitCode = buf.ReadInt32();
				}
				else if (requestType.Equals("exit-signal"))
				{
					// Four fields are read in order; only the third, decoded as UTF-8, is kept as
					// ExitSignal.
					buf.ReadString();
					buf.ReadBool();
					ExitSignal = buf.ReadEncoded("UTF-8");
					buf.ReadString();
				}
				else if (IsOpenSshCompatible() && requestType.Equals("keepalive@openssh.com"))
				{
					// With OpenSSH compatibility on, this keepalive gets a negative reply and
					// skips the default positive reply below.
					reply[0] = false;
					return ;
				}
			}
			reply[0] = true;
		}

		public abstract void WriteStdErr(byte[] data);

		public abstract void WriteStdOut(byte[] data);
	}

	/// <summary>
	/// Strips terminal escape sequences from byte arrays. An Esc starts a sequence; the bytes after
	/// it, but not the Esc itself, gather in sequence until IsSequenceComplete accepts the current
	/// byte. Only then does plain output resume.
	/// </summary>
	internal sealed class EscapeSequenceFilter
	{
		const byte Escape = 27; // Esc
		const byte Bell = 7; // Bell

		/// <summary>
		/// Holds the bytes of the sequence being parsed; it persists between Filter calls so a
		/// sequence split across two arrays is still removed whole.
		/// </summary>
		private ByteBuffer2 sequence = new ByteBuffer2();
		private bool inQuote;             // Is inside a quote
		private bool inEscape;            // Was one <esc> found in the last sequence
		private int segmentStart = 0;     // index of the first byte after the last sequence
		private static byte[] WindowTitlePrefix = new byte[]{(byte) (93), (byte) (50), (byte) (59)}; // ]2;
		private static byte[] IconAndWindowTitlePrefix = new byte[]{(byte) (93), (byte) (48), (byte) (59)}; // ]0;

		/// <summary> clears all states of the stream - call this if any tramission errors occur
		/// 
		/// </summary>
		public void Reset()
		{
			// Drops any collected sequence and leaves escape mode, so the next byte is treated as
			// plain output.
			segmentStart = 0;
			ResetSequence(false);
		}

		/// <summary> Main Parsing Loop</summary>
		/// <summary> Removes console escape sequences from the byte array. A sequence that is not</summary>
		/// <summary> complete is kept and continued with the next array</summary>
		public byte[] Filter(byte[] data)
		{
			// Example: "ab", Esc, "[2Jcd" becomes "abcd". At the Esc, "ab" is copied and escape
			// mode starts; "[" and "2" do not complete the sequence, "J" does, so output resumes
			// after it, and "cd" is copied at the end.
			ByteBuffer2 output = new ByteBuffer2();
			segmentStart = 0;
			for (var i = 0; i < data.Length; i++)
			{
				// The bytes of a sequence go only into sequence and never to output; segmentStart
				// moves past the byte that completes it.
				if (inEscape)
				{
					sequence.Append(data[i]);
					if (IsSequenceComplete(data[i]))
					{
						segmentStart = (i + 1);
						ResetSequence(false);
					}
					continue;
				}
				// Plain bytes are not copied one by one; each run is copied in bulk when an Esc
				// arrives or when the array ends.
				if (data[i] == Escape)
				{
					output.Append(data, segmentStart, i);
					ResetSequence(true);
					continue;
				}
			}
			// If the array ends inside a sequence, its tail is held in sequence and left out of
			// output; the next call starts in escape mode.
			if (!inEscape)
			{
				output.Append(data, segmentStart, data.Length);
			}

			return output.ToByteArray();
		}

		/// <summary> check if contents of stream have a valid </summary>
		/// <summary> console sequence</summary>
		private bool IsSequenceComplete(byte b)
		{
			// A window-title sequence can hold letters that would otherwise end it, so it
			// completes only at the Bell byte.
			if (sequence.HasPrefix(IconAndWindowTitlePrefix) || sequence.HasPrefix(WindowTitlePrefix))
			{
				return b == Bell;
			}
			// A character-set designation ends with the designator byte after the parenthesis.
			if (sequence.GetLength() == 2)
			{
				byte first = sequence.ToByteArray()[0];
				if (first == ((byte) (40)) || first == ((byte) (41)))
				{
					HandleSequence(first == ((byte) (40)) ? "Font Set G0" : "Font Set G1");
					return true;
				}
			}
			// Each double quote toggles quote mode; while it is on, no byte completes the
			// sequence, so quoted text is swallowed with it.
			if (b == (byte) ('"'))
			{
				inQuote = !inQuote;
			}
			if (inQuote)
			{
				return false;
			}

			System.String tmp = "";

			// The current byte is treated as the possible final byte. For each byte listed, the
			// sequence counts as complete whatever label is chosen. Apart from the cases that
			// return false directly, other bytes such as digits, ";" and "[" leave it open.
			if(b == ((byte) (99)) )
			{
				if (Matches("c"))
				{
					tmp = "Reset Device";
				}
				else if (Matches("[c"))
				{
					tmp = "Query Device Code";
				}
				else if (IsCsiSequence())
				{
					tmp = "Report Device Code";
				}
			}
			else if(b == ((byte) (110)) )
			{
				if (Matches("[5n"))
				{
					tmp = "Query Device Status";
				}
				if (Matches("[0n"))
				{
					tmp = "Report Device OK";
				}
				if (Matches("[3n"))
				{
					tmp = "Report Device Failure";
				}
				if (Matches("[6n"))
				{
					tmp = "Query Cursor Position";
				}
			}
			else if(b == ((byte) (82)) )
			{
				if (IsCsiSequence())
				{
					tmp = "Report Cursor Position";
				}
			}
			else if(b == ((byte) (104)) )
			{
				if (Matches("[7h"))
				{
					tmp = "Enable Line Wrap";
				}
				else if (Matches("[?12h"))
				{
					tmp = "Text Cursor Enable Blinking";
				}
				else if (Matches("[?25h"))
				{
					tmp = "Text Cursor Enable Mode Show";
				}
			}
			else if(b == ((byte) (108)) )
			{
				if (Matches("[7l"))
				{
					tmp = "Disable Line Wrap";
				}
				else if (Matches("[?12l"))
				{
					tmp = "Text Cursor Disable Blinking";
				}
				else if (Matches("[?25l"))
				{
					tmp = "Text Cursor Enable Mode Hide";
				}
			}
			else if(b == ((byte) (40)) )
			{
				// Only a lone "(" returns false here and waits for its designator byte. Any other
				// sequence ending in this byte falls through as complete under an unknown label.
				if (Matches("("))
				{
					return false;
				}
			}
			else if(b == ((byte) (41)) )
			{
				if (Matches(")"))
				{
					return false;
				}
			}
			else if(b == ((byte) 72) )
			{
				if (Matches("H"))
				{
					tmp = "Set Tab";
				}
				else if (IsCsiSequence())
				{
					tmp = "Cursor Home";
				}
			}
			else if(b == ((byte) 65) )
			{
				if (IsCsiSequence())
				{
					tmp = "Cursor Up";
				}
			}
			else if(b == ((byte) 66) )
			{
				if (IsCsiSequence())
				{
					tmp = "Cursor Down";
				}
			}
			else if(b == ((byte) 67) )
			{
				if (IsCsiSequence())
				{
					tmp = "Cursor Forward";
				}
			}
			else if(b == ((byte) 68) )
			{
				if (Matches("D"))
				{
					tmp = "Scroll Down";
				}
				else if (IsCsiSequence())
				{
					tmp = "Cursor Backward";
				}
			}
			else if(b == ((byte) 102) )
			{
				if (IsCsiSequence())
				{
					tmp = "Force Cursor Position";
				}
			}
			else if(b == ((byte) 115) )
			{
				if (Matches("[s"))
				{
					tmp = "Save Cursor";
				}
			}
			else if(b == ((byte) 117) )
			{
				if (Matches("[s"))
				{
					tmp = "Unsave Cursor";
				}
			}
			else if(b == ((byte) 55) )
			{
				// A sequence that ends in this digit completes only when the whole sequence
				// matches; otherwise the digit is taken as a parameter and parsing goes on.
				if (Matches("7"))
				{
					tmp = "Save Cursor & Attrs";
				}
				else
					return false;
			}
			else if(b == ((byte) 56) )
			{
				if (Matches("8"))
				{
					tmp = "Restore Cursor & Attrs";
				}
				else
					return false;
			}
			else if(b == ((byte) 114) )
			{
				if (Matches("[r"))
				{
					tmp = "Scroll Screen";
				}
				else if (IsCsiSequence())
				{
					tmp = "Scroll Screen";
				}
			}
			else if(b == ((byte) 77) )
			{
				if (Matches("M"))
				{
					tmp = "Scroll Up";
				}
			}
			else if(b == ((byte) (103)) )
			{
				if (Matches("[g"))
				{
					tmp = "Clear Tab";
				}
				else if (Matches("[3g"))
				{
					tmp = "Clear All Tabs";
				}
			}
			else if(b == ((byte) 75) )
			{
				if (Matches("[K"))
				{
					tmp = "Erase End of Line";
				}
				else if (Matches("[1K"))
				{
					tmp = "Erase Start of Line";
				}
				else if (Matches("[2K"))
				{
					tmp = "Erase Line";
				}
			}
			else if(b == ((byte) 74) )
			{
				if (Matches("[J"))
				{
					tmp = "Erase Down";
				}
				else if (Matches("[1J"))
				{
					tmp = "Erase Up";
				}
				else if (Matches("[2J"))
				{
					tmp = "Erase Screen";
				}
			}
			else if(b == ((byte) 105) )
			{
				if (Matches("[i"))
				{
					tmp = "Print Screen";
				}
				else if (Matches("[1i"))
				{
					tmp = "Print Line";
				}
				else if (Matches("[4i"))
				{
					tmp = "Stop Print Log";
				}
				else if (Matches("[5i"))
				{
					tmp = "Start Print Log";
				}
			}
			else if(b == ((byte) 112) )
			{
			}
			else if(b == ((byte) 109) )
			{
				if (IsCsiSequence())
				{
					tmp = "Set Attribute Mode";
				}
			}
			else if(b == ((byte) 88) )
			{
				if (IsCsiSequence())
				{
					tmp = "Erase Character";
				}
			}
			else
			{
				return false;
			}
			// Every completed sequence gets a label; one that matched no pattern is described with
			// its own text.
			if (tmp.Length == 0)
				tmp = "Unknown Escape sequence '" + sequence.ToText() + "'";

			HandleSequence(tmp);
			return true;
		}

		private bool IsCsiSequence()
		{
			// The first byte must be "["; callers reach this method only after at least one byte
			// has been appended, so index 0 exists.
			byte[] arg = sequence.ToByteArray();
			if (arg[0] != ((byte) '['))
				return false;
			var text = StringHelper.ToText(arg, 1, arg.Length - 1);
			var parameters = StringHelper.Split(text, ";");
			if (parameters.Length == 0)
				return false;
			return true;
		}

		private void HandleSequence(System.String msg)
		{
		}

		private bool Matches(System.String str)
		{
			// The length is checked first, so different lengths fail without building the
			// comparison bytes.
			if (sequence.GetLength() != str.Length)
				return false;

			byte[] arg = sequence.ToByteArray();

			byte[] toTrigger = StringHelper.FromHexString(str);

			return StringHelper.BytesEqual(arg, toTrigger);
		}

		private void ResetSequence(bool escaping)
		{
			// Quote state is cleared together with the bytes, so a quote left open never carries
			// into the next sequence.
			sequence.Clear();
			inEscape = escaping;
			inQuote = false;
		}
	}
}
