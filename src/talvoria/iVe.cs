/*
 * Parses input from text, a file or a stream through an iVA parser, exposes the parser's query and
 * XPath members, and also writes JSON one token at a time. WriteToken checks each token against
 * the iVD nesting state, adds commas and optional pretty-print indentation, and passes text
 * through Emit to a file, a caller's stream or the outputText buffer. Output is opened on the
 * first token and closed once the top-level value is complete. QZ maps named settings onto the
 * parser and local flags, parser callbacks go to an optional iwz sink, and Mk resets content and
 * writer state between documents.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace talvoria {
    internal sealed class iVe : iGH, iPs {
        public const int A = 0;
        public const int W = 1;
        public const int dgu = 2;
        public const int dgv = 3;
        public const int dgw = 4;
        public const int s = 5;
        public const int C = 6;
        /// <summary>
        /// Token codes for WriteToken; the writer methods pass them as literals, and codes 5
        /// through 9 count as values.
        /// </summary>
        private const int TokenBeginObject = 0;
        private const int TokenEndObject = 1;
        private const int TokenBeginArray = 2;
        private const int TokenEndArray = 3;
        private const int TokenProperty = 4;
        private const int TokenString = 5;
        private const int TokenNumber = 6;
        private const int TokenBool = 7;
        private const int TokenNull = 8;
        private const int TokenRaw = 9;
        public const int j = 0;
        public const int dhb = 1;
        public const int r = 2;
        public const int dhc = 0;
        public const int dhd = 1;
        public const int dhe = 2;
        public const int k = 3;
        public const int N = 4;
        private iVA parser;
        private string inputText = "";
        /// <summary>
        /// Receives written or generated text when no output stream or file is set; OpenOutput
        /// empties it at the start of each document.
        /// </summary>
        private StringBuilder outputText = new StringBuilder();
        private string inputFile = "";
        private string outputFile = "";
        private bool optionFlag;
        /// <summary>
        /// These apply only to streams passed in through jh and jU; streams opened from inputFile
        /// or outputFile are always closed.
        /// </summary>
        private bool closeInputAfterProcess = true;
        private bool closeOutputAfterProcess = true;
        /// <summary>
        /// Decided each time input is opened, set to true for a file or to closeInputAfterProcess
        /// for a caller's stream, and read again in MD's finally block.
        /// </summary>
        private bool closeInputStream;
        private string xPath = "";
        private bool optionEnabled = true;
        private bool escape8BitAscii = true;
        private bool escapeForwardSlashes = true;
        private bool closeOutputStream;
        private RCD inputStream;
        private RCD outputStream;
        /// <summary>
        /// Mk resets this, which is the only way to start a new document once one has finished.
        /// </summary>
        private iVD writerState = new iVD();
        private bool prettyPrint;
        private iwz events;

        /// <summary>
        /// Events are forwarded only when eventSink is an iwz; any RBi thrown by the initial reset
        /// is ignored.
        /// </summary>
        public iVe(object eventSink, object host) : base(host) {
            if (eventSink is iwz) {
                events = (iwz)eventSink;
            }
            parser = new iVA(this, ((RHH)this).r);
            u.p("UTF-8");
            try {
                Mk();
            } catch (RBi) {
            }
        }

        public bool T() => parser.D();

        public void c(bool value) {
            parser.q(value);
        }

        public string M() => inputText;

        public void K(string value) {
            inputText = value;
        }

        public string J() => outputText.ToString();

        public string f(bool clear) {
            string result = outputText.ToString();
            if (clear) {
                outputText.Length = 0;
            }
            return result;
        }

        /// <summary>
        /// OpenOutput empties the buffer, so text placed here is lost once a new document is
        /// written to the buffer.
        /// </summary>
        public void a(string value) {
            outputText = new StringBuilder();
            outputText.Append(value);
        }

        public string Y() => inputFile;

        public void h(string value) {
            inputFile = value;
        }

        public string D() => outputFile;

        public void U(string value) {
            outputFile = value;
        }

        public bool o() => optionFlag;

        public void T(bool value) {
            optionFlag = value;
        }

        public bool g() => optionEnabled;

        public void B(bool value) {
            optionEnabled = value;
        }

        public RCi e() => parser.Ac();

        public int v() => parser.AD();

        public string a() => parser.AU();

        /// <summary>
        /// Accepts only values for which RHz.Lx is true and otherwise throws code 702; the value is
        /// never stored.
        /// </summary>
        public void w(string value) {
            if (!RHz.Lx(value)) {
                throw new RBi(702, "Not yet implemented.");
            }
        }

        public iVl p() => parser.dix;

        public int X() => parser.AX();

        public string c() => xPath;

        public void p(string value) {
            xPath = value;
        }

        public string U() => parser.Ab();

        public string z() => parser.AL();

        public void X(string value) {
            parser.bV(value);
        }

        public string MT() => parser.Aq();

        public string MM() => parser.Ah();

        public void Y(string value) {
            if (!RHz.Lx(value)) {
                throw new RBi(702, "Not yet implemented.");
            }
        }

        public int MJ() => parser.J();

        public bool MY() => parser.v();

        public void D(int value) {
            parser.p(value);
        }

        public void q(bool value) {
            parser.bL(value);
        }

        public void o(bool value) {
            escape8BitAscii = value;
        }

        public void z(bool value) {
            escapeForwardSlashes = value;
        }

        public void jc(bool value) {
            parser.D(value);
        }

        public void jj(bool value) {
            closeInputAfterProcess = value;
        }

        public void jE(bool value) {
            parser.w(value);
        }

        /// <summary>
        /// Resets content, paths and writer state, but leaves the streams set through jh and jU,
        /// the close-after-process flags, the escape options and prettyPrint unchanged.
        /// </summary>
        public void Mk() {
            xPath = "";
            inputText = "";
            outputText = new StringBuilder();
            inputFile = "";
            outputFile = "";
            optionFlag = false;
            optionEnabled = true;
            closeInputStream = false;
            closeOutputStream = false;
            parser.X();
            writerState.K();
        }

        public void MD() {
            // A non-zero InputFormat, read through parser.o, together with T() (named BuildDOM in
            // the message) is rejected before any input is read.
            if (parser.o() != 0 && T()) {
                throw new RBi(202, "When InputFormat is not SINGLE(0), BuildDOM should be set to false.");
            }
            // A file name, tested through T(inputFile), takes priority over a stream given by jh;
            // with neither, inputText goes to the parser in one call.
            if (inputStream != null || T(inputFile) > 0) {
                try {
                    parser.X();
                    if (T(inputFile) > 0) {
                        inputStream = new RCH(inputFile);
                        closeInputStream = true;
                    } else {
                        closeInputStream = closeInputAfterProcess;
                    }
                    TextReader reader = RBR.R(inputStream, u.o());
                    // Input reaches parser.I in chunks of up to 131072 characters until Read
                    // returns 0.
                    char[] buffer = new char[131072];
                    int count = 0;
                    while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
                        parser.I(buffer, 0, count);
                    }
                } catch (IOException ex) {
                    throw new RBi(RHH.X, "Can't read file \"" + inputFile + "\": " + RBi.U(ex));
                } finally {
                    if (closeInputStream && inputStream != null) {
                        try {
                            inputStream.tG();
                        } catch (IOException) {
                        }
                        // Only a closed stream is forgotten; a caller's stream left open stays set
                        // for the next MD.
                        inputStream = null;
                    }
                }
            } else {
                parser.ba(inputText);
            }
            if (xPath.Length > 0 && parser.bi(xPath)) {
                parser.bV(xPath);
                throw new RBi(0, parser.Ah());
            }
        }

        public void Mo() {
            // parser.Aw runs first. The writer must then be untouched (n) or finished (state 4),
            // so the call fails in the middle of a document.
            parser.Aw();
            if (!writerState.n() && writerState.o() != 4) {
                throw new RBi(10232, "Invalid Action: Flush operation is not permitted in the current state.");
            }
            if (outputStream != null) {
                try {
                    outputStream.AV();
                } catch (IOException ex) {
                    throw new RBi(304, RBi.U(ex));
                }
            }
        }

        public void T(char[] buffer, int offset, int count) {
            parser.I(buffer, offset, count);
        }

        public void Ml() => parser.Aw();

        /// <summary>
        /// Emits parser.Az() when prettyPrint is set and parser.AM() otherwise, between OpenOutput
        /// and CloseOutput; writerState is not consulted.
        /// </summary>
        public void Mg() {
            OpenOutput();
            Emit(prettyPrint ? parser.Az() : parser.AM());
            CloseOutput();
        }

        /// <summary>
        /// Each writer method maps to one token code and goes through WriteToken, so all of them
        /// share the same state checks.
        /// </summary>
        public void Me() => WriteToken("{", 0);

        public void MN() => WriteToken("}", 1);

        public void Mv() => WriteToken("[", 2);

        public void Ma() => WriteToken("]", 3);

        public void jK(string name) => WriteToken(name, 4);

        /// <summary>
        /// Maps valueType to a token: 2 is a string, 3 a number, 4 a bool and 5 null, while 0, 1, 6
        /// or any other value is raw text written as given. For a bool, "True " becomes "true"
        /// before WriteToken checks it.
        /// </summary>
        public void p(string value, int valueType) {
            int token = 9;
            switch (valueType) {
            case 0:
                token = 9;
                break;
            case 1:
                token = 9;
                break;
            case 2:
                token = 5;
                break;
            case 3:
                token = 6;
                break;
            case 4:
                token = 7;
                value = value.ToLower(CultureInfo.InvariantCulture).Trim();
                break;
            case 5:
                token = 8;
                break;
            case 6:
                token = 9;
                break;
            }
            WriteToken(value, token);
        }

        /// <summary>
        /// If the value is rejected, the property has already been emitted and the writer is left
        /// waiting in state 2.
        /// </summary>
        public void J(string name, string value, int valueType) {
            jK(name);
            p(value, valueType);
        }

        public void jG(string value) => p(value, 6);

        public void Mr() => parser.Av();

        public void jf(string value) => parser.bN(value);

        public void J(string value, int index) => parser.s(value, index);

        public void M(string value, int first, int second) => parser.Y(value, first, second);

        public void U(string name, string value, int first, int second) => parser.n(name, value, first, second);

        public void ja(string value) => throw new RBi(702, "Not yet implemented.");

        public void jh(RCD stream) {
            inputStream = stream;
        }

        /// <summary>
        /// OpenOutput and Emit use this stream until CloseOutput drops it, which happens when
        /// closeOutputAfterProcess is set.
        /// </summary>
        public void jU(RCD stream) {
            outputStream = stream;
        }

        public bool jV(string path) => parser.bi(path);

        public bool jT(string path) => parser.bK(path);

        public int jB(int index) => parser.As().L(index);

        public string jw(int index) => parser.As().M(index);

        public int MH() => parser.As().e();

        public int Mp() => parser.AY();

        /// <summary>
        /// setting.w selects the name. When setting.T() is true the current value is returned as
        /// text; otherwise a value from setting is stored and "" is returned. Names not listed here
        /// go to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB setting) {
            if (setting.w("CacheContent")) {
                if (setting.T()) {
                    return parser.AG().ToString() ?? "";
                }
                parser.w(setting.U());
            } else if (setting.w("ReturnRawString")) {
                if (setting.T()) {
                    // Inverted in both directions: the setting reports and stores the opposite of
                    // the parser flag.
                    return (!parser.L()).ToString() ?? "";
                }
                parser.a(!setting.U());
            } else if (setting.w("IgnoreExtraChars")) {
                if (setting.T()) {
                    return parser.h().ToString() ?? "";
                }
                parser.U(setting.U());
            } else if (setting.w("FireEventsOnBrackets")) {
                if (setting.T()) {
                    return parser.s().ToString() ?? "";
                }
                parser.D(setting.U());
            } else if (setting.w("XPathZeroBased")) {
                if (setting.T()) {
                    return parser.Y().ToString() ?? "";
                }
                parser.M(setting.U());
            } else if (setting.w("TrackNameStackIndexes")) {
                if (setting.T()) {
                    return parser.w().ToString() ?? "";
                }
                parser.c(setting.U());
            } else if (setting.w("FireEndElementBeforeStackUpdate")) {
                if (setting.T()) {
                    return parser.R().ToString() ?? "";
                }
                parser.R(setting.U());
            } else if (setting.w("StringProcessingOptions")) {
                if (setting.T()) {
                    return MJ().ToString() ?? "";
                }
                D(setting.D());
            } else if (setting.w("XpathNotation")) {
                if (setting.T()) {
                    return parser.q().ToString() ?? "";
                }
                parser.o(setting.D());
            } else if (setting.w("CloseInputStreamAfterProcess")) {
                if (setting.T()) {
                    return closeInputAfterProcess.ToString() ?? "";
                }
                closeInputAfterProcess = setting.U();
            } else if (setting.w("CloseOutputStreamAfterProcess")) {
                if (setting.T()) {
                    return closeOutputAfterProcess.ToString() ?? "";
                }
                closeOutputAfterProcess = setting.U();
            } else if (setting.w("Escape8BitASCII")) {
                if (setting.T()) {
                    return escape8BitAscii.ToString() ?? "";
                }
                escape8BitAscii = setting.U();
            } else if (setting.w("ShowXTextForComplexElement")) {
                if (setting.T()) {
                    return parser.v().ToString() ?? "";
                }
                parser.bL(setting.U());
            } else if (setting.w("RecordStartDelimiter")) {
                if (setting.T()) {
                    return parser.I();
                }
                parser.J(setting.e());
            } else if (setting.w("RecordEndDelimiter")) {
                if (setting.T()) {
                    return parser.U();
                }
                parser.K(setting.e());
            } else if (setting.w("InputFormat")) {
                if (setting.T()) {
                    return parser.o().ToString() ?? "";
                }
                parser.L(setting.D());
            } else if (setting.w("PrettyPrint")) {
                if (setting.T()) {
                    return prettyPrint.ToString() ?? "";
                }
                prettyPrint = setting.U();
            } else if (setting.w("EscapeForwardSlashes")) {
                if (setting.T()) {
                    return escapeForwardSlashes.ToString() ?? "";
                }
                escapeForwardSlashes = setting.U();
            } else {
                // ElementXPath can only be read here; a write falls through to base.QZ.
                if (setting.w("ElementXPath") && setting.T()) {
                    return parser.AJ();
                }
                if (setting.w("FireEventsForXML")) {
                    if (setting.T()) {
                        return parser.M().ToString() ?? "";
                    }
                    // This also writes parser.D, the member that FireEventsOnBrackets and jc set,
                    // so the two settings share that value.
                    parser.D(setting.U());
                    parser.bb(setting.U());
                } else {
                    return base.QZ(setting);
                }
            }
            return "";
        }

        public override void kt(bool disposing) {
            parser?.Dispose();
            base.kt(disposing);
        }

        public override void FG(int code, string message) {
            events?.Nr(code, message);
        }

        public void dO(string value) {
            events?.tx(value);
        }

        public void dE(string value) {
            events?.ti(value);
        }

        public void dQ(string value) {
            events?.tb(value);
        }

        public void dk(string value) {
            events?.tj(value);
        }

        public void jp(string value) {
            events?.tH(value);
        }

        public void Ak() {
            events?.m();
        }

        public void AP() {
            events?.S();
        }

        /// <summary>
        /// Checks token against the current state, opens output at state 0, writes a comma if one
        /// is needed, updates the frames, formats and emits the text, then advances the state and
        /// closes output once the document is finished. Example: "{", property "a", number 1, "}"
        /// moves the state 0, 1, 2, 1, 4. The object's count reaches 1 after the value, so a second
        /// property would get a comma. "}" drops the frame, rootState becomes 4 and output is
        /// closed.
        /// </summary>
        private void WriteToken(string text, int token) {
            // Codes 5 to 9 are values: string, number, bool, null and raw.
            bool isValue = token >= 5 && !(token > 9);
            int state = writerState.o();
            CheckAction(state, token);
            if (state == 0) {
                OpenOutput();
            }
            // A comma goes before a property in an object, or before any value or container in an
            // array, once the current frame has counted an item.
            bool needsComma = state == 1 && token == 4 && writerState.h() > 0 || (state == 3 && (isValue || token == 0 || token == 2) && writerState.h() > 0);
            if (needsComma) {
                Emit(",");
            }
            switch (token) {
            case 0:
                // A container opened as a value counts toward its parent now; scalars are counted
                // only after they are written.
                if (writerState.f()) {
                    writerState.X();
                }
                writerState.T(0);
                writerState.h(1);
                break;
            case 1:
                writerState.c();
                break;
            case 2:
                if (writerState.f()) {
                    writerState.X();
                }
                writerState.T(1);
                break;
            case 3:
                writerState.c();
                break;
            case 4:
                // Names and strings are escaped by iVA.n with both escape options and then quoted;
                // a property also gets the colon.
                text = "\"" + iVA.n(text, escape8BitAscii, escapeForwardSlashes) + "\":";
                break;
            case 5:
                text = "\"" + iVA.n(text, escape8BitAscii, escapeForwardSlashes) + "\"";
                break;
            case 6:
                text = iVA.bx(text);
                break;
            case 7:
                // Only the exact lowercase words pass; p already lowercases and trims values
                // passed as bool type.
                if (!text.Equals("true") && !text.Equals("false")) {
                    throw new RBi(10232, "Bool values must be either 'true' or 'false'.");
                }
                break;
            case 8:
                text = "null";
                break;
            case 9:
                break;
            }
            if (prettyPrint) {
                if (state != 2) {
                    string indent = "";
                    int depth = writerState.I();
                    // Begin tokens have already added their frame, so depth is lowered to keep the
                    // bracket at the parent's indent; end tokens have already dropped theirs. For
                    // example, an object inside an array gives depth 2, lowered to 1, so two
                    // spaces.
                    if (token == 0 || token == 2) {
                        depth--;
                    }
                    for (int i = 0; i < depth; i++) {
                        indent += "  ";
                    }
                    text = indent + text;
                } else {
                    text = " " + text;
                }
                // Every token except the first one and a value after a property is preceded by d.
                if (state != 0 && state != 2) {
                    text = d + text;
                }
            }
            Emit(text);
            // After a scalar or closing bracket, the document is finished (4) at top level; inside
            // an object that was waiting for a value, the object expects a property again.
            if (isValue || token == 1 || token == 3) {
                if (!writerState.f()) {
                    writerState.h(4);
                } else if (writerState.o() == 2) {
                    writerState.h(1);
                }
            }
            if (token == 4) {
                writerState.h(2);
            }
            if (writerState.f() && isValue) {
                writerState.X();
            }
            // A finished document closes output at once, and any later token fails CheckAction in
            // state 4 until Mk resets the writer.
            if (writerState.o() == 4) {
                CloseOutput();
            }
        }

        /// <summary>
        /// Allowed tokens by state: 0 takes any value or begin token, so a lone scalar makes a
        /// whole document; 1 takes only a property or end object; 2 is the same as 0; 3 takes
        /// anything except end object or property; 4 takes nothing.
        /// </summary>
        private void CheckAction(int state, int token) {
            switch (state) {
            case 0:
                if (token == 1 || token == 3 || token == 4) {
                    throw new RBi(10232, "Invalid Action: EndObject, EndArray and Property operations are not permitted in the current state.");
                }
                break;
            case 1:
                if (token != 4 && token != 1) {
                    throw new RBi(10232, "Invalid Action: Only properties may be written in the current state.");
                }
                break;
            case 2:
                if (token == 1 || token == 3 || token == 4) {
                    throw new RBi(10232, "Invalid Action: EndObject, EndArray and Property operations are not allowed in the current state.");
                }
                break;
            case 3:
                if (token == 1 || token == 4) {
                    throw new RBi(10232, "Invalid Action: EndObject and Property operations are not allowed in the current state.");
                }
                break;
            case 4:
                throw new RBi(10232, "Invalid Action: Data cannot be written in the current state.");
            }
        }

        private void OpenOutput() {
            // An outputFile accepted by T wins over a stream given by jU and opens a new stream
            // that is always closed later; a caller's stream is closed only when
            // closeOutputAfterProcess is set.
            if (outputStream != null || T(outputFile) > 0) {
                try {
                    if (T(outputFile) > 0) {
                        outputStream = new RCB(outputFile);
                        closeOutputStream = true;
                    } else {
                        closeOutputStream = closeOutputAfterProcess;
                    }
                } catch (IOException ex) {
                    throw new RBi(RHH.X, "Cannot write file \"" + outputFile + "\": " + RBi.U(ex));
                }
            } else {
                // Without a stream or file the buffer is emptied, so each new document replaces
                // the previous buffered text.
                outputText.Length = 0;
            }
        }

        private void Emit(string text) {
            // The sink's tH sees every piece of text first. When a stream is set, the text goes
            // only to the stream, converted by RHz.Id, and never to outputText.
            jp(text);
            if (outputStream != null) {
                try {
                    outputStream.PC(RHz.Id(text, u.I()));
                    return;
                } catch (IOException ex) {
                    throw new RBi(RHH.X, "Cannot write file \"" + outputFile + "\": " + RBi.U(ex));
                }
            }
            outputText.Append(text);
        }

        /// <summary>
        /// IOExceptions from AV and tG are ignored here, unlike in Mo; a stream that is not to be
        /// closed stays set, so later documents keep writing to it.
        /// </summary>
        private void CloseOutput() {
            if (outputStream != null) {
                try {
                    outputStream.AV();
                } catch (IOException) {
                }
            }
            if (closeOutputStream && outputStream != null) {
                try {
                    outputStream.tG();
                } catch (IOException) {
                }
                outputStream = null;
            }
        }
    }
}
