namespace talvoria {
    
    /// <summary> Handles XML events and writes the resulting text to a stream, a file or a buffer.
    /// </summary>
    internal class Rks:Rmz {
        
        /// <summary>Result code reported to the condition.</summary>
        private int resultCode;
        
        /// <summary>True if output should be written.</summary>
        private bool outputEnabled;
        
        /// <summary>True if output written to a stream or file is also collected.</summary>
        private bool echoOutput;
        
        private bool mirrorEnabled;
        private bool overwrite;

        /// <summary>Amount of output characters written.</summary>
        private long writtenLength;
        
        /// <summary>Condition to notify.</summary>
        private RkV outputCondition;
        
        /// <summary>Input.</summary>
        protected internal RCD C;
        /// <summary>Output.</summary>
        protected internal RCD p;
        /// <summary>Output file stream.</summary>
        private RCD outputStream;
        /// <summary>Mirror output in a file.</summary>
        private RCD mirrorStream;
        
        /// <summary>Filename for the mirrored input.</summary>
        private RBx mirrorFile = new RBx();
        /// <summary>Filename used when no mirror filename is set.</summary>
        private RBx defaultMirrorFile = new RBx();
        
        /// <summary>Name of the file to log output to.</summary>
        private RBx outputFile = new RBx();
        
        /// <summary>Text kept when no mirror file is available.</summary>
        private RBx pendingText = new RBx();
        /// <summary>Collected output.</summary>
        private RBx collectedOutput = new RBx();
        
        public Rks(System.Object owner, System.Object source):base(owner, source) {
            try {
                NS();
            }
            catch (RBi) {
            }
        }
        
        /// <summary> Sets the stream to read input from. </summary>
        /// <param name="stream">a Stream .
        /// </param>
        public void T(RCD stream) {
            C = stream;
        }
        
        /// <summary> Redirects output to a Stream. </summary>
        /// <param name="stream">a Stream .
        /// </param>
        public void h(RCD stream) {
            p = stream;
        }
        
        /// <summary> Reads the input stream and parses.</summary>
        /// <param name="stream">The InputStream to read from.
        /// </param>
        private void ReadStream(RCD stream) {
            int count = 0; // the number of characters read in the last read() operation
            
            try {
                System.IO.StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.GetEncoding(Ad()));
                char[] buffer = new char[4096];
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
                    WriteMirror(new System.String(buffer, 0, count), false);
                    this.e(buffer, count, false);
                }
                
                // to flush the output stream
                WriteMirror("", true);
                this.e(buffer, 0, true);
            }
            catch (System.IO.IOException ex) {
                throw new RBi(ex, RHH.X, RBi.U(ex));
            }
        }
        public System.String T() {
            return defaultMirrorFile.f();
        }
        public System.String h() {
            return outputFile.f();
        }
        public System.String n() {
            return pendingText.f();
        }
        public System.String g() {
            return collectedOutput.f();
        }
        public System.String K() {
            return mirrorFile.f();
        }
        public int c() {
            return resultCode;
        }
        public bool s() {
            return outputEnabled;
        }
        public bool f() {
            return echoOutput;
        }
        public bool o() {
            return mirrorEnabled;
        }
        public bool a() {
            return overwrite;
        }
        public long M() {
            return writtenLength;
        }
        public void g(System.String value) {
            defaultMirrorFile.q(value);
        }
        public void K(System.String value) {
            outputFile.q(value);
        }
        public void c(System.String value) {
            pendingText.q(value);
        }
        public void s(System.String value) {
            collectedOutput.q(value);
        }
        public void f(System.String value) {
            mirrorFile.q(value);
        }
        public void o(int value) {
            resultCode = value;
        }
        public void a(bool value) {
            outputEnabled = value;
        }
        /// <summary>Enable collecting the output written to a stream or file.
        /// </summary>
        public void M(bool value) {
            echoOutput = value;
        }
        public void z(bool value) {
            mirrorEnabled = value;
        }
        public void TE(bool value) {
            overwrite = value;
        }
        public void TT(RkV value) {
            outputCondition = value;
        }
        
        /// <summary> Mirrors and emits a piece of text. </summary>
        /// <param name="text">The text to handle.
        /// </param>
        /// <param name="finish">True if this is the last piece.
        /// </param>
        public void Y(System.String text, bool finish) {
            WriteMirror(text, finish);
            Emit(text, ((RHH)this).T(text), finish);
        }
        
        /// <summary> Processes the available input.</summary>
        public void z() {
            Rkx chain;
            if (C != null) {
                int available = -1;
                try {
                    available = C.tS();
                }
                catch (System.IO.IOException ) {
                }
                if (available > 0) {
                    ReadStream(C);
                    return ;
                }
            }
            chain = q();
            if (chain != null && chain.Er() && !chain.EE()) {
                ReplayChain();
            }
            else if (mirrorFile.n() > 0) {
                ReadFile(mirrorFile.f());
            }
            else if (defaultMirrorFile.n() > 0) {
                ReadFile(defaultMirrorFile.f());
            }
            else if (pendingText.n() > 0) {
                Emit(pendingText.f(), pendingText.n(), true);
            }
        }
        
        /// <summary> Takes over the input and file settings of another handler.
        /// </summary>
        /// <param name="other">An existing handler.
        /// </param>
        public void Th(Rks other) {
            T(other.C);
            this.f(other.K());
            g(other.T());
            c(other.n());
        }
        
        /// <summary> Intialiser common to object construction and resetting.</summary>
        public override void NS() {
            base.NS();
            X(true);
            c(true);
            fw(true);
            resultCode = -1;
            outputEnabled = true;
            echoOutput = false;
            writtenLength = 0;
            outputCondition = null;
            ifq = null;
        }
        
        private void Emit(System.String text, int length, bool finish) {
            this.e(text.ToCharArray(), length, finish);
        }
        
        private void ReadFile(System.String fileName) {
            int count = 0; // the number of characters read in the last read() operation
            
            System.IO.TextReader reader = null;
            try {
                reader = RBR.R(new RCw(new RCH(fileName)), Ad());
                char[] buffer = new char[10000];
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
                    this.e(buffer, count, false);
                    ((RHH)this).c();
                }
                // to flush the output stream
                this.e(buffer, 0, true);
            }
            catch (System.IO.IOException ex) {
                throw new RBi(ex, 303, "Could not parse XML file: " + RBi.U(ex));
            }
            finally {
                if (reader != null) {
                    try {
                        reader.Close();
                    }
                    catch (System.IO.IOException ) {
                    }
                }
            }
        }
        
        private void ReplayChain() {
            Rkx chain = q();
            if (chain == null) {
                return ;
            }
            bool[] state = new bool[2];
            state[0] = false;
            while (!state[0]) {
                chain.ud("");
                chain.QF(- 1, 1, state);
                System.String line = chain.Em();
                WriteMirror(line, false);
                Emit(line, ((RHH)this).T(line), false);
            }
            chain.uO(true);
            WriteMirror("", true);
            Emit("", 0, true);
        }
        
        private void WriteMirror(System.String text, bool close) {
            if (mirrorEnabled || mirrorFile.n() > 0) {
                System.String fileName = mirrorFile.n() > 0?mirrorFile.f():defaultMirrorFile.f();
                if (((RHH)this).T(fileName) > 0) {
                    try {
                        if (mirrorStream == null) {
                            mirrorStream = new RCB(fileName);
                        }
                        mirrorStream.PC(RHz.Hr(text));
                        mirrorStream.AV();
                        if (close && mirrorStream != null) {
                            try {
                                mirrorStream.tG();
                            }
                            catch (System.Exception ) {
                            }
                            mirrorStream = null;
                        }
                    }
                    catch (System.Exception ex) {
                        try {
                            mirrorStream.tG();
                        }
                        catch (System.Exception ) {
                        }
                        mirrorStream = null;
                        throw new RBi(V, B("Failed to write XML to file \"{0}\": {1}.", fileName, RBi.U(ex)));
                    }
                }
                else {
                    pendingText.f(text);
                }
            }
        }
        
        public override void SH(System.String text) {
            this.Ak(0, base.K(), text, null, null);
        }
        
        public override void GG(System.String first, System.String second) {
        }
        
        public override void Sb(System.String text) {
        }
        
        public override void Sj(System.String text) {
            this.Ak(4, base.K(), text, null, null);
        }
        
        public override void Gm(System.String text, RCU data) {
        }
        
        public override void rC(System.String name, System.String value, System.String data, bool flag) {
            this.Ak(1, base.K(), name, value, data);
        }
        
        public override void rF(System.String name, System.String value, System.String data, bool flag) {
            this.Ak(2, base.K(), name, value, data);
        }
        
        public override void SZ(System.String text) {
            this.Ak(5, base.K(), text, null, null);
        }
        
        public override void ml(System.String text) {
            this.Ak(3, base.K(), text, null, null);
        }
        
        public override void GV(System.String name, System.String value) {
            this.Ak(6, base.K(), name, value, null);
        }
        
        public override void mC(System.String text) {
            this.Ak(7, base.K(), text, null, null);
        }
        
        public override void FG(int code, System.String text) {
        }

        /// <summary> Used by the event catcher to record an event. Override this to extend the
        /// nature of the recorded event and/or provide an alternative means of generating output.
        /// </summary>
        /// <param name="eventType">The event type.
        /// </param>
        /// <param name="output">The text to output.
        /// </param>
        /// <param name="name">Optional event related data.
        /// </param>
        /// <param name="value">Optional event related data.
        /// </param>
        /// <param name="data">Optional event related data.
        /// </param>
        protected internal virtual void Ak(int eventType, System.String output, System.String name, System.String value, System.String data) {
            this.AP(eventType, output, name, value, data);
        }
        
        protected internal virtual void AP(int eventType, System.String output, System.String name, System.String value, System.String data) {
            Vy(eventType, output);
        }
        
        /* This is the implementation for writing the text content. */
        
        protected internal virtual void e(char[] buffer, int length, bool finish) {

            int start = 0;
            // Skip a leading byte order mark
            if (writtenLength == 0 && length > 0 && buffer[0] == '\uFEFF') {
                start++;
                length--;
            }

            writtenLength += length;

            this.D(buffer, start, length);
            if (finish) {
                EN();
            }
        }
        
        protected internal virtual void Vy(int eventType, System.String output) {
            Ty(output);
        }
        
        protected internal virtual void EN() {
            
            bj();
            
            TT();
            
            Rkx chain = q();
            if (chain != null && chain.EO() && chain.EQ()) {
                bool[] state = new bool[2];
                state[0] = true;
                chain.uS("");
                chain.QF(- 1, 2, state);
                chain.uE(false);
            }
            
            if (outputCondition != null) {
                outputCondition.uy(resultCode);
            }
        }

        /// <summary> Closes the output file.</summary>
        protected internal void TT() {
            if (outputStream != null) {
                try {
                    outputStream.tG();
                }
                catch (System.Exception ) {
                }
                outputStream = null;
            }
            
            // Reset length to defaults
            writtenLength = 0;
        }
        
        protected internal void Ty(System.String text) {
            
            if (outputEnabled) {
                if (p != null) {
                    try {
                        p.PC(RHz.Hr(text));
                        p.AV();
                    }
                    catch (System.Exception ex) {
                        throw new RBi(V, this.jx("Failed to write XML to output stream \"{0}\".", RBi.U(ex)));
                    }
                    
                    if (echoOutput) {
                        collectedOutput.f(text);
                    }
                    return ;
                }
                else {
                    Rkx chain = q();
                    if (chain != null && chain.EO() && chain.EQ()) {
                        bool[] state = new bool[2];
                        state[0] = false;
                        chain.uS(text);
                        chain.QF(- 1, 2, state);
                    }
                    
                    if (outputFile.n() > 0) {
                        // verify whether output file should be overwritten
                        if (outputStream == null && !a() && new RBz(outputFile.f()).w()) {
                            throw new RBi(111, "OutputFile already exists and Overwrite is False.");
                        }
                        try {
                            if (outputStream == null) {
                                outputStream = new RCB(outputFile.f());
                            }
                            outputStream.PC(RHz.Hr(text));
                            outputStream.AV();
                        }
                        catch (System.Exception ex) {
                            this.TT();
                            throw new RBi(V, B("Failed to write XML to file \"{0}\": {1}.", outputFile.f(), RBi.U(ex)));
                        }
                        if (echoOutput) {
                            collectedOutput.f(text);
                        }
                    }
                    else {
                        collectedOutput.f(text);
                    }
                }
            }
            
            if (outputCondition != null) {
                outputCondition.Vr(resultCode, text);
            }
        }
    }
}
