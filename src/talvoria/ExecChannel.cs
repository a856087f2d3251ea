/*
 * Runs one command through an exec request and feeds it input as a step machine shared by Run and
 * Poll. Open sends the request; Run then writes in-memory stdin at step 1, streams the stdin file
 * at step 2, and finishes at step 3. A sync Run loops to the end and throws any stored error. An
 * async run advances one step per Poll and reports through the client.
 */
using System.IO;

namespace talvoria {
    internal sealed class ExecChannel: CommandChannel {
        private RCH stdInFileStream = null;

        public ExecChannel(string name) : base(name) {}
        public override void ResetSettings() {
            base.ResetSettings();
        }

        public override void Open(
            ReB client) {
            base.Open(client);
            client.e(this, "exec", this.GetCommand());
            this.SetCompleted(false);
            this.step = 0;
        }

        public override void CopySettings(
            SessionChannel source) {
            base.CopySettings(source);
        }

        /// <summary>
        /// Only continues a run that has already started. An async caller must call Run once to
        /// leave step 0, and each later Poll then makes one pass.
        /// </summary>
        public override void Poll() {
            if (this.isAsync && this.step != 0) {
                this.Run();
            }
        }

        public string Run() {
            do {
                try {
                    // Once a run is under way, an error set through SetError or stored earlier is
                    // rethrown here, so the catch below reports it and ends the run at step 3.
                    if (this.step != 0 && this.lastError != null) {
                        throw this.lastError;
                    }
                    switch (this.step) {
                        case 0:
                            this.lastError = null;
                            if (this.isAsync) {
                                this.requestId = this.client.QQ();
                            }
                            this.step = 1;
                            break;
                        case 1:
                            // Each pass sends one chunk of in-memory stdin of up to 16384 bytes
                            // and stays at step 1. If EF returns 16384, 16384, 7232 and then 0 for
                            // 40000 bytes, three passes send data and the fourth moves on to the
                            // file.
                            if (this.stdIn != null) {
                                try {
                                    int count = 0;
                                    byte[] buffer = new byte[16384];
                                    if ((count = this.stdIn.EF(buffer, 0, buffer.Length)) > 0) {
                                        this.e(buffer, 0, count);
                                        break;
                                    }
                                }
                                catch (System.IO.IOException ioEx) {
                                    throw new RBi(305, ("Could not send std in to executing command: " + RBi.U(ioEx)));
                                }
                            }
                            // The file is opened only after stdin is exhausted, and step 2 begins
                            // sending it at once. A failure to open it becomes an RBi with code
                            // 305.
                            if (!RHz.Lx(this.GetStdInFile())) {
                                try {
                                    this.stdInFileStream = new RCH(this.GetStdInFile());
                                    this.client.HW("[StdInFile] Start sending \"" + this.stdInFilePath + "\".");
                                    this.bytesSent = 0;
                                }
                                catch(System.Exception openEx) {
                                    throw new RBi(305, ("An I/O exception has occurred: " + RBi.U(openEx)));
                                }
                            }
                            this.step = 2;
                            this.SendStdInFile();
                            break;
                        case 2:
                            this.SendStdInFile();
                            break;
                        case 3:
                            break;
                    }
                }
                catch(System.Exception ex) {
                    // Any failure while closing is ignored, including when no stream is open, so
                    // cleanup never replaces the error being reported.
                    try {
                        this.stdInFileStream.tG();
                    }
                    catch(System.Exception) {}
                    this.stdInFileStream = null;
                    if (ex is RBi) {
                        this.lastError = (RBi)ex;
                    } else {
                        this.lastError = new RBi(ex);
                    }
                    this.client.L(this.requestId, this.lastError.U(), this.lastError.T());
                    this.step = 3;
                }
                // Step 3 calls mN, then waits for the exit only when mF() is non-null and its tO()
                // is positive. Resetting step to 0 lets a later Run start afresh.
                if (this.step == 3) {
                    this.mN();
                    if (this.mF() != null && this.mF().tO() > 0) {
                        this.WaitForExit();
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

        /// <summary>
        /// Sends one chunk of up to 16384 bytes per call and stays at step 2. When a read yields
        /// nothing, or no file is open, the stream is closed and stdInFilePath is cleared so a
        /// later Run does not resend the file, and the run moves to step 3.
        /// </summary>
        private void SendStdInFile() {
            if (this.stdInFileStream != null) {
                try {
                    int count = 0;
                    byte[] buffer = new byte[16384];
                    if ((count = this.stdInFileStream.EF(buffer, 0, buffer.Length)) > 0) {
                        this.e(buffer, 0, count);
                        this.bytesSent += count;
                        this.client.HW("[StdInFile] " + this.bytesSent.ToString() + " bytes sent for \"" + this.stdInFilePath + "\".");
                        return;
                    }
                    this.client.HW("[StdInFile] Finish sending \"" + this.stdInFilePath + "\".");
                }
                catch(System.IO.IOException ioEx) {
                    throw new RBi(305, ("An I/O exception has occurred: " + RBi.U(ioEx)));
                }
                try {
                    this.stdInFileStream.tG();
                }
                catch(System.Exception) {}
                this.stdInFileStream = null;
            }
            this.stdInFilePath = "";
            this.step = 3;
        }

        /// <summary>
        /// Pumps client.p() until completed is set, which OnClose does. If client.Ay() is false
        /// while the command is still running, an RBi with code 1001 is thrown to the caller. A
        /// failure from mq() afterwards is reported through client.L instead.
        /// </summary>
        public void WaitForExit() {
            while (!this.IsCompleted()) {
                ((iGH)this.client).p();
                if (this.IsCompleted()) {
                    break;
                }
                if (!this.client.Ay()) {
                    throw new RBi(1001, "Command execution failed: server disconnected before the process exited.");
                }
            }
            try {
                this.mq();
            }
            catch(RBi error) {
                this.client.L(this.requestId, error.U(), error.T());
            }
        }

        public override void OnClose() {
            this.SetCompleted(true);
            if (this.isAsync) {
                // Async callers get code 0 and an empty message unless lastError is set, along
                // with the exit status stored by OnRequest.
                int code = (this.lastError != null ? this.lastError.U() : 0);
                string message = (this.lastError != null ? this.lastError.T() : "");
                this.client.U(this.requestId, code, message, this.GetExitStatus());
            }
            RBR.s(this.syncRoot);
            this.Reset();
        }
    }

}
