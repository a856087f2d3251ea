/*
 * Holds one remote command's settings and results, and turns incoming channel traffic into client
 * callbacks. Command, line ending and stdin sources are set before a run, and CopySettings carries
 * them to another channel. OnData and OnExtendedData pass bytes to OnStdOut and OnStdErr, which
 * forward them with requestId. OnRequest stores the exit status or signal. OnClose sets completed
 * and resets the shared channel state, which subclasses watch through IsCompleted.
 */
namespace talvoria {
    internal  class CommandChannel: SessionChannel {
        public const int CommandStart = 0;
        public const int CommandSendInput = 1;
        public const int CommandSendFile = 2;
        public const int CommandWaitPrompt = 2;
        public const int CommandDone = 3;
        private bool completed = false;
        private int exitStatus = 0;
        /// <summary>
        /// Stdin-file bytes written so far. ExecChannel zeroes this when it opens the file and adds
        /// the size of each chunk it sends.
        /// </summary>
        protected internal long bytesSent = 0;
        protected internal RCD stdIn = null;
        private string command = "";
        private string lineEnding = RHC.lav;
        private string exitSignal = "";
        protected internal string stdInFilePath = "";

        public CommandChannel(string name) : base(name) {}
        /// <summary>
        /// Puts every per-run field, including the inherited step, back to its starting value, so
        /// stdin data, exit status and exit signal are cleared too.
        /// </summary>
        public override void ResetSettings() {
            this.completed = false;
            this.exitStatus = 0;
            this.bytesSent = 0;
            this.step = 0;
            this.command = "";
            this.lineEnding = RHC.lav;
            this.stdInFilePath = "";
            this.stdIn = null;
            this.exitSignal = "";
        }

        /// <summary>
        /// Copies only the command, line ending and stdin file path; in-memory stdin, exit results
        /// and completion are left alone. The casts throw InvalidCastException when source is not a
        /// CommandChannel.
        /// </summary>
        public override void CopySettings(
            SessionChannel source) {
            this.command = ((CommandChannel)source).command;
            this.lineEnding = ((CommandChannel)source).lineEnding;
            this.stdInFilePath = ((CommandChannel)source).stdInFilePath;
        }

        public void SetCompleted(
            bool value) {
            this.completed = value;
        }

        public void SetExitStatus(
            int value) {
            this.exitStatus = value;
        }

        public void SetLineEnding(
            string value) {
            this.lineEnding = value;
        }

        public void SetStdInFile(
            string path) {
            this.stdInFilePath = path;
        }

        public bool IsCompleted() {
            return this.completed;
        }

        public int GetExitStatus() {
            return this.exitStatus;
        }

        public string GetCommand() {
            return this.command;
        }

        public string GetLineEnding() {
            return this.lineEnding;
        }

        public string GetExitSignal() {
            return this.exitSignal;
        }

        public string GetStdInFile() {
            return this.stdInFilePath;
        }

        public void SetCommand(
            string command) {
            // Appends the line ending that is current at call time, at most once, using an ordinal
            // comparison. With a line ending of "\n", "ls" becomes "ls\n" and "ls\n" is stored
            // unchanged. A later SetLineEnding does not rewrite a command already stored.
            if (!RHz.Lx(command) && !command.EndsWith(this.lineEnding, System.StringComparison.Ordinal)) {
                command += this.lineEnding;
            }
            this.command = command;
        }

        public void SetStdIn(
            byte[] data) {
            if (data == null) {
                this.stdIn = null;
            } else {
                this.stdIn = new RCj(data);
            }
        }

        public virtual void OnStdErr(
            byte[] data) {
            if (base.client != null) {
                base.client.J(this.requestId, (ReU)this, data);
            }
        }

        public virtual void OnStdOut(
            byte[] data) {
            if (base.client != null) {
                base.client.K(this.requestId, (ReU)this, data);
            }
        }

        public override void OnClose() {
            this.completed = true;
            // RBR.s has to receive syncRoot before Reset sets that field to null.
            RBR.s(base.syncRoot);
            this.Reset();
        }

        public override void OnData(
            iTz packet) {
            byte[] data = packet.Jh();
            this.OnStdOut(data);
        }

        public override void OnExtendedData(
            iTz packet) {
            int dataType = packet.a();
            // Only extended data type 1 is delivered, as stderr. Any other type is reported to the
            // client with code 304, and its bytes are dropped.
            if (dataType == 1) {
                byte[] data = packet.Jh();
                this.OnStdErr(data);
                return;
            }
            base.client.L(this.requestId, 304, (("Unexpected channel extended data type: " + dataType.ToString()) + "."));
        }

        public override void OnRequest(
            string requestType, 
            iTz packet, 
            bool[] wantReply) {
            // Every request leaves wantReply[0] true except the keepalive request while
            // client.QR() is true. When QR() is false, a keepalive also gets true.
            if (requestType.Equals("exit-status")) {
                this.exitStatus = packet.a();
            } else if (requestType.Equals("exit-signal")) {
                // Reads the fields in order and keeps only the UTF-8 error message (the third
                // field) in exitSignal.
                packet.JJ();
                packet.f();
                this.exitSignal = packet.Sn("UTF-8");
                packet.JJ();
            } else if (base.client.QR() && requestType.Equals("keepalive@openssh.com")) {
                wantReply[0] = false;
                return;
            }
            wantReply[0] = true;
        }
    }
}
