/*
 * Runs commands in an interactive shell and decides from the output when each one has finished.
 * Open may send a pty request, starts the shell and, when an end prompt or end pattern is set,
 * pumps the client until that end condition first appears. Run writes the command and, with such a
 * condition, pumps until OnStdOut sets completed; OnStdOut also answers the first and second
 * prompts. Incoming bytes pass through the optional decoder before the stdout and stderr handlers,
 * and async runs report through client.U.
 */
namespace talvoria {
    internal sealed class ShellChannel : CommandChannel {
        private bool ptyFlag = false;
        private ReP decoder = null;
        private bool requestPty = true;
        /// <summary>
        /// The default terminal is 80 columns by 24 rows, and ResetSettings restores the same size.
        /// </summary>
        private int columns = 0x50;
        private int rows = 0x18;
        private byte[] terminalModes = RHC.V;
        private byte[] firstPrompt = RHC.V;
        private byte[] firstAnswer = RHC.V;
        private byte[] secondPrompt = RHC.V;
        private byte[] secondAnswer = RHC.V;
        private byte[] endPrompt = RHC.V;
        private string terminalType = "vt100";
        private string endPattern = "";
        /// <summary>
        /// Output checked against the prompts. CopySettings makes the two channels share this one
        /// instance.
        /// </summary>
        private RBV outputBuffer = new RBV();

        public ShellChannel(string name) : base(name) {}
        public void SetRequestPty(
            bool value) {
            this.requestPty = value;
        }

        public void SetPtyFlag(
            bool value) {
            this.ptyFlag = value;
        }

        public void SetColumns(
            int value) {
            this.columns = value;
        }

        public void SetRows(
            int value) {
            this.rows = value;
        }

        public void SetTerminalModes(
            byte[] value) {
            this.terminalModes = value;
        }

        public void SetFirstPrompt(
            byte[] value) {
            this.firstPrompt = value;
        }

        public void SetFirstAnswer(
            byte[] value) {
            this.firstAnswer = value;
        }

        public void SetSecondPrompt(
            byte[] value) {
            this.secondPrompt = value;
        }

        public void SetSecondAnswer(
            byte[] value) {
            this.secondAnswer = value;
        }

        public void SetEndPrompt(
            byte[] value) {
            this.endPrompt = value;
        }

        public void SetTerminalType(
            string value) {
            this.terminalType = value;
        }

        public void SetEndPattern(
            string value) {
            this.endPattern = value;
        }

        public bool GetRequestPty() {
            return this.requestPty;
        }

        public bool GetPtyFlag() {
            return this.ptyFlag;
        }

        public int GetColumns() {
            return this.columns;
        }

        public int GetRows() {
            return this.rows;
        }

        public byte[] GetTerminalModes() {
            return this.terminalModes;
        }

        public byte[] GetFirstPrompt() {
            return this.firstPrompt;
        }

        public byte[] GetFirstAnswer() {
            return this.firstAnswer;
        }

        public byte[] GetSecondPrompt() {
            return this.secondPrompt;
        }

        public byte[] GetSecondAnswer() {
            return this.secondAnswer;
        }

        public byte[] GetEndPrompt() {
            return this.endPrompt;
        }

        public string GetTerminalType() {
            return this.terminalType;
        }

        public string GetEndPattern() {
            return this.endPattern;
        }

        public RBV GetOutputBuffer() {
            return this.outputBuffer;
        }

        public void SetDecoder(
            ReP value) {
            this.decoder = value;
        }

        public ReP GetDecoder() {
            return this.decoder;
        }

        /// <summary>
        /// Restores the defaults and calls B() on outputBuffer. The decoder is kept.
        /// </summary>
        public override void ResetSettings() {
            this.requestPty = true;
            this.ptyFlag = false;
            this.columns = 0x50;
            this.rows = 0x18;
            this.terminalModes = RHC.V;
            this.firstPrompt = RHC.V;
            this.firstAnswer = RHC.V;
            this.secondPrompt = RHC.V;
            this.secondAnswer = RHC.V;
            this.endPrompt = RHC.V;
            this.terminalType = "vt100";
            this.endPattern = "";
            this.outputBuffer.B();
            base.ResetSettings();
        }

        public override void Open(
            ReB client) {
            base.Open(client);
            // The pty request carries the terminal type, size, ptyFlag and the modes converted by
            // RHz.HB, and it is sent before the shell request.
            if (this.requestPty) {
                client.R(this, this.terminalType, this.columns, this.rows, this.ptyFlag, RHz.HB(this.terminalModes));
            }
            client.e(this, "shell", (string)null);
            // With an end condition set, Open blocks until OnStdOut sees that condition, so the
            // shell's startup output is consumed here. Completion, the buffer and step are then
            // reset for Run.
            if (this.endPrompt.Length != 0 || (this.endPattern != null && this.endPattern.Length > 0)) {
                while (!(this.IsCompleted())) {
                    ((iGH)base.client).p();
                }
            }
            base.SetCompleted(false);
            this.GetOutputBuffer().B();
            this.step = 0;
        }

        /// <summary>
        /// Arrays, outputBuffer and decoder are copied by reference, so source and copy share one
        /// buffer and one decoder. The base call then copies the command, line ending and stdin
        /// file path.
        /// </summary>
        public override void CopySettings(
            SessionChannel source) {
            this.requestPty = ((ShellChannel)source).requestPty;
            this.ptyFlag = ((ShellChannel)source).ptyFlag;
            this.columns = ((ShellChannel)source).columns;
            this.rows = ((ShellChannel)source).rows;
            this.terminalModes = ((ShellChannel)source).terminalModes;
            this.firstPrompt = ((ShellChannel)source).firstPrompt;
            this.firstAnswer = ((ShellChannel)source).firstAnswer;
            this.secondPrompt = ((ShellChannel)source).secondPrompt;
            this.secondAnswer = ((ShellChannel)source).secondAnswer;
            this.endPrompt = ((ShellChannel)source).endPrompt;
            this.terminalType = ((ShellChannel)source).terminalType;
            this.endPattern = ((ShellChannel)source).endPattern;
            this.outputBuffer = ((ShellChannel)source).outputBuffer;
            this.decoder = ((ShellChannel)source).decoder;
            base.CopySettings(source);
        }

        /// <summary>
        /// Unlike ExecChannel.Poll, this also runs at step 0, so a command set between polls is
        /// sent by the next Poll.
        /// </summary>
        public override void Poll() {
            if (this.isAsync) {
                this.Run();
            }
        }

        public string Run() {
            do {
                try {
                    switch (this.step) {
                        case 0:
                            // With an empty command an async run stays at step 0; a sync Run
                            // finishes without sending anything.
                            if (!RHz.Lx(this.GetCommand())) {
                                if (this.isAsync) {
                                    this.requestId = this.client.QQ();
                                }
                                // The command already ends in the line ending added by SetCommand
                                // and is written in one call, after which the run skips straight
                                // to step 2.
                                byte[] data = RHz.Hf(this.GetCommand());
                                this.e(data, 0, data.Length);
                                this.step = 2;
                            } else if (!this.isAsync) {
                                this.step = 3;
                            }
                            break;
                        case 2:
                            // Sync runs pump until completed is set. Async runs pump once per Poll
                            // and stay at step 2 until a pass finds completed. With no end prompt
                            // or pattern, the run ends without waiting for any output.
                            if (this.endPrompt.Length != 0 || (this.endPattern != null && this.endPattern.Length > 0)) {
                                do {
                                    ((iGH)this.client).p();
                                }
                                while (!(this.IsCompleted()) && !(this.isAsync));
                                if (this.IsCompleted()) {
                                    this.step = 3;
                                }
                            } else {
                                this.step = 3;
                            }
                            break;
                        case 3:
                            break;
                    }
                }
                catch(System.Exception ex) {
                    if (ex is RBi) {
                        this.lastError = (RBi)ex;
                    } else {
                        this.lastError = new RBi(ex);
                    }
                    this.client.L(this.requestId, this.lastError.U(), this.lastError.T());
                    this.step = 3;
                }
                // Async completion is reported with code 0 and an empty message when no error is
                // stored. The command is then replaced so that the next Poll at step 0 does not
                // resend it.
                if (this.step == 3) {
                    if (this.isAsync) {
                        int code = (this.lastError != null ? this.lastError.U() : 0);
                        string message = (this.lastError != null ? this.lastError.T() : "");
                        this.client.U(this.requestId, code, message, this.GetExitStatus());
                        this.SetCommand("");
                    }
                    this.step = 0;
                    break;
                }
            } while (!(this.isAsync));
            if (!this.isAsync && this.lastError != null) {
                throw this.lastError;
            }
            return this.requestId;
        }

        public override void OnStdErr(
            byte[] data) {
            if (this.client != null) {
                this.client.J(this.requestId, this, data);
            }
        }

        public override void OnStdOut(
            byte[] data) {
            // Each chunk reaches the client before any prompt check, so prompt text that gets
            // answered is still delivered.
            base.OnStdOut(data);
            // The first prompt is checked before the second, and each answer goes to this.h with
            // the line ending appended. completed is recomputed only when neither prompt matches,
            // so a later chunk that meets no end condition sets it back to false. Empty prompts
            // never match.
            if (this.endPrompt.Length != 0 || (this.endPattern != null && this.endPattern.Length > 0)) {
                this.outputBuffer.U(data);
                if (this.EndsWithPrompt(this.outputBuffer.h(), this.firstPrompt)) {
                    this.h(this.AppendLineEnding(this.firstAnswer));
                } else if (this.EndsWithPrompt(this.outputBuffer.h(), this.secondPrompt)) {
                    this.h(this.AppendLineEnding(this.secondAnswer));
                } else {
                    base.SetCompleted((this.EndsWithPrompt(this.outputBuffer.h(), this.endPrompt) || this.MatchesPattern(this.outputBuffer.h(), this.endPattern)));
                }
                this.outputBuffer.I(data);
            }
        }

        public override void OnData(
            iTz packet) {
            byte[] data = packet.Jh();
            // The decoder changes stdout and stderr bytes before prompt matching, so prompts have
            // to be given in their decoded form.
            if (this.decoder != null) {
                data = this.decoder.v(data);
            }
            this.OnStdOut(data);
        }

        public override void OnExtendedData(
            iTz packet) {
            int dataType = packet.a();
            if (dataType == 1) {
                byte[] data = packet.Jh();
                if (this.decoder != null) {
                    data = this.decoder.v(data);
                }
                this.OnStdErr(data);
                return;
            }
            this.client.L(this.requestId, 304, (("Unexpected channel extended data type: " + dataType.ToString()) + "."));
        }

        /// <summary>
        /// The answer goes through RHz.HB and RHz.Hf so that the line ending is added only when it
        /// is missing, compared ordinally as in SetCommand.
        /// </summary>
        private byte[] AppendLineEnding(
            byte[] data) {
            string text = RHz.HB(data);
            if (!text.EndsWith(this.GetLineEnding(), System.StringComparison.Ordinal)) {
                text += this.GetLineEnding();
            }
            return RHz.Hf(text);
        }

        private bool EndsWithPrompt(
            byte[] output, 
            byte[] prompt) {
            // RBV.v is tried on the output as it is, then on a copy with trailing space bytes
            // removed. For "login:  " (8 bytes) the loop stops at length 6, and "login:" is
            // retried. There is no retry when nothing was trimmed or when the output is all
            // spaces.
            if (prompt.Length == 0) {
                return false;
            }
            bool matched = RBV.v(output, prompt);
            if (!matched) {
                int length = output.Length;
                for (; (length > 0) && (output[length - 1] == ((byte)' ')); length--) {}
                if (length > 0 && length < output.Length) {
                    byte[] trimmed = new byte[length];
                    RBH.Y(output, 0, trimmed, 0, length);
                    matched = RBV.v(trimmed, prompt);
                }
            }
            return matched;
        }

        private bool MatchesPattern(
            byte[] output, 
            string pattern) {
            // A new RBT is built from the pattern with option 2 on every call, and the given bytes
            // are converted with RHz.HB before testing. An empty or null pattern gives false.
            if (pattern != null && pattern.Length > 0) {
                RBT regex = new RBT(pattern, 2);
                return regex.g(RHz.HB(output));
            }
            return false;
        }
    }

}
