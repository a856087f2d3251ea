namespace talvoria
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Text;

    /// <summary>
    /// All state lives in the fields at the end of the class. `inputFormat` and `outputFormat` hold
    /// the internal codes below, while `q`/`s` and `h`/`Y` may expose a different numbering when
    /// `guu` is set. Both directions share the single `ediStandard` field, so changing the EDI
    /// standard for one side changes it for the other.
    /// </summary>
    internal class iCP : iBU, RiY, RRx
    {
        /// <summary>
        /// Internal format codes stored in `inputFormat` and `outputFormat`. When `guu` is true,
        /// callers see another numbering: external 0 is `FormatXml` (1 here), external 1 is
        /// `FormatJson`, and external 2 to 6 mean `FormatEdi` with `ediStandard` 0 to 4.
        /// </summary>
        private const int FormatEdi = 0;
        private const int FormatXml = 1;
        private const int FormatJson = 2;
        /// <summary>
        /// Bit flags OR-ed into `openLevels`. Each is a distinct power of two, so interchange,
        /// group and transaction can be marked open together. For example, a value of 7 means all
        /// three are open and 3 means interchange and group. `CheckComplete` tests them after
        /// parsing.
        /// </summary>
        private const int InterchangeOpen = 1;
        private const int GroupOpen = 2;
        private const int TransactionOpen = 4;

        public iCP(object listener, object owner) : base(owner)
        {
            // Any object that is not an `Rij` is ignored without error, so every listener callback
            // below becomes a no-op.
            if (listener != null && listener is Rij)
            {
                this.listener = (Rij)listener;
            }

            // The parser gets this instance twice: once through its constructor and once cast to
            // `RRl` through `D`. The writer gets it as its first argument.
            parser = new RRG(this);
            parser.D((RRl)this);
            writer = new iCO(this, new object());
            currentSegment = null;

            // `ResetState` never touches these options, so they survive `OF` and only change
            // through `QZ` or by building a new instance.
            closeStreamAfterTranslate = true;
            crossFieldValidation = false;
            fieldDatatypeValidation = false;
            includeFooters = true;
            inputEncoding = "ASCII";
            xmlNamespace = "http://www.nsoftware.com";

            // With `guu` set, the format accessors use the external numbering, and `EG` also
            // rejects an input format equal to the output format.
            guu = true;
            outputDelimitersAttr = true;
            includeMeta = true;
            includeNullAttr = true;

            this.expandQualifierValues = false;

            // `ResetState` does not clear delimiters, so this call is what starts a new instance
            // with no custom delimiters.
            ResetDelimiters();

            this.ResetState();
        }

        private void ResetState()
        {
            this.overwrite = false;
            inputFormat = 0;
            // The defaults are EDI input and XML output. `ediStandard` is assigned directly
            // instead of through `e`, so a delimiter set that is already stored is not discarded
            // by this reset.
            outputFormat = 1;
            inputData = "";
            inputFile = "";
            outputBuffer.w();
            outputFile = "";

            inputStream = null;
            outputStream = null;

            // -1 means no rule is selected; `EE` clamps this value into the valid range whenever
            // it is read.
            selectedRule = -1;
            ediStandard = 1;
            // Default output option 3. It reaches the writer through `z` and again on every run in
            // `ConfigureTranslation`.
            outputOption = 3;
            openLevels = 0;
            customDelimiters = false;
            useSchemaId = false;
            preserveWhitespace = false;
            allowShortIsa = false;
            isaDelimiter = "";

            alwaysOutputGroup = false;

            busy = false;

            currentSegment = null;

            // Empties the loop path and both rule lists together, so the name and value lists stay
            // parallel (both empty).
            loopPath.Clear();
            this.ruleNames.Clear();
            ruleValues.Clear();
            declaredTypes.Clear();
            // Also resets the parser and writer and clears the schema caches that `BuildSchema`
            // refills, so no state carries over from a previous translation or schema build.
            parser.q();
            writer.JM();
            this.dataTypes.Clear();
            typeDefinitions.w();
        }

        public string c()
        {
            return inputData;
        }

        public void q(string value)
        {
            inputData = value;
        }

        public string M()
        {
            return inputFile;
        }

        public void D(string value)
        {
            inputFile = value;
        }

        /// <summary>
        /// Returns what `Fr` appended to `outputBuffer`. That only happens when no output stream
        /// was set for the run, and `EG` clears the buffer at the start of each translation.
        /// </summary>
        public string J()
        {
            return outputBuffer.f();
        }

        public void f(string value)
        {
            outputBuffer.q(value);
        }

        public string I()
        {
            return outputFile;
        }

        public void n(string value)
        {
            outputFile = value;
        }

        public string p()
        {
            return inputEncoding;
        }

        public void c(string value)
        {
            inputEncoding = value;
        }

        public string n()
        {
            return outputEncoding;
        }

        public void a(string value)
        {
            outputEncoding = value;
        }

        public int f()
        {
            return ediStandard;
        }

        public void e(int value)
        {
            // Acts only on a real change. Setting the same standard again keeps custom delimiters
            // configured through `QZ`, while switching standards drops them so `GetDelimiters`
            // rebuilds defaults for the new standard.
            if (ediStandard != value)
            {
                ediStandard = value;
                ResetDelimiters();
            }
        }

        public int q()
        {
            // Maps internal state to the external numbering. XML gives 0, JSON gives 1, and EDI
            // gives 2 plus `ediStandard` for standards 0 to 4, so EDI with `ediStandard` 1 returns
            // 3.
            if (guu)
            {
                if (inputFormat == FormatXml)
                {
                    return 0;
                }
                else if (inputFormat == FormatJson)
                {
                    return 1;
                }
                else if (inputFormat == FormatEdi)
                {
                    if (ediStandard == 0)
                    {
                        return 2;
                    }
                    if (ediStandard == 1)
                    {
                        return 3;
                    }
                    if (ediStandard == 2)
                    {
                        return 4;
                    }
                    if (ediStandard == 3)
                    {
                        return 5;
                    }
                    if (ediStandard == 4)
                    {
                        return 6;
                    }
                }
                // Reached for EDI with a standard outside 0 to 4 (for example 5, which only
                // `ComponentType` can set), and for an unknown format code.
                return 3;
            }
            return inputFormat;
        }
        public void s(int value)
        {
            // Inverse of `q`. External values 2 to 6 call `e(value - 2)` before marking EDI, so
            // the shared standard, and with it any custom delimiters, changes for the output side
            // as well. External 0 is XML, and every other value, including 1 and negatives,
            // becomes JSON.
            if (guu)
            {
                if (value == 2)
                {
                    this.e(0);
                    inputFormat = FormatEdi;
                }
                else if (value == 3)
                {
                    this.e(1);
                    inputFormat = FormatEdi;
                }
                else if (value == 4)
                {
                    this.e(2);
                    inputFormat = FormatEdi;
                }
                else if (value == 5)
                {
                    this.e(3);
                    inputFormat = FormatEdi;
                }
                else if (value == 6)
                {
                    this.e(4);
                    inputFormat = FormatEdi;
                }
                else if (value == 0)
                {
                    inputFormat = FormatXml;
                }
                else
                {
                    inputFormat = FormatJson;
                }
            }
            else
            {
                // Without `guu`, the value is stored as an internal code with no mapping or range
                // check.
                inputFormat = value;
            }
        }

        public int h()
        {
            // Same mapping as `q`, except that the fallback for an unmatched case is 0 rather than
            // 3.
            if (guu)
            {
                if (outputFormat == FormatXml)
                {
                    return 0;
                }
                else if (outputFormat == FormatJson)
                {
                    return 1;
                }
                else if (outputFormat == FormatEdi)
                {
                    if (ediStandard == 0)
                    {
                        return 2;
                    }
                    if (ediStandard == 1)
                    {
                        return 3;
                    }
                    if (ediStandard == 2)
                    {
                        return 4;
                    }
                    if (ediStandard == 3)
                    {
                        return 5;
                    }
                    if (ediStandard == 4)
                    {
                        return 6;
                    }
                }
                return 0;
            }
            return outputFormat;
        }

        public void Y(int value)
        {
            // Same mapping as `s`. Choosing an EDI output here also resets `ediStandard` for the
            // input, for example `Y(4)` after `s(3)` leaves both sides on standard 2.
            if (guu)
            {
                if (value == 2)
                {
                    this.e(0);
                    outputFormat = FormatEdi;
                }
                else if (value == 3)
                {
                    this.e(1);
                    outputFormat = FormatEdi;
                }
                else if (value == 4)
                {
                    this.e(2);
                    outputFormat = FormatEdi;
                }
                else if (value == 5)
                {
                    this.e(3);
                    outputFormat = FormatEdi;
                }
                else if (value == 6)
                {
                    this.e(4);
                    outputFormat = FormatEdi;
                }
                else if (value == 0)
                {
                    outputFormat = FormatXml;
                }
                else
                {
                    outputFormat = FormatJson;
                }
            }
            else
            {
                outputFormat = value;
            }
        }

        public int Eu()
        {
            // Number of renaming rules. `ruleNames` and `ruleValues` always grow and shrink
            // together, so either count would do.
            return this.ruleNames.T();
        }

        public int EE()
        {
            // Clamps `selectedRule` into the list and stores the result back, so reading it has a
            // side effect. With 3 rules, a stored 7 becomes 2 and -1 becomes 0. With no rules the
            // value becomes -1.
            if (Eu() == 0)
            {
                selectedRule = -1;
            }
            else if (selectedRule >= Eu())
            {
                selectedRule = (Eu() - 1);
            }
            else if (selectedRule < 0)
            {
                selectedRule = 0;
            }

            return selectedRule;
        }

        public void B(int index)
        {
            // Stored without validation; `EE` brings it into range on the next read.
            selectedRule = index;
        }

        public string EV()
        {
            // An empty list gives "" instead of an index error, because `EE` would return -1 here.
            if (Eu() == 0)
            {
                return "";
            }

            int index = EE();
            // Joins name and value with a colon, the same form that `ParseRule` splits and `Oa`
            // writes out.
            return (String)(this.ruleNames.s(index)) + ":" + (String)(ruleValues.s(index));
        }

        public void p(string rule)
        {
            // Ignored when there are no rules or when `Rim.q` holds for the argument, so this can
            // only edit an existing rule, never add one.
            if (Eu() == 0 || Rim.q(rule))
            {
                return;
            }

            int index = EE();
            String[] name = new String[1];
            String[] value = new String[1];
            // A rule whose first colon has nothing on either side, or that has no colon, makes
            // `ParseRule` return false and leaves the selected rule as it was.
            if (ParseRule(rule, name, value))
            {
                // Writes name and value at the same index in both lists so the pair stays aligned.
                this.ruleNames.Y(name[0], index);
                ruleValues.Y(value[0], index);
            }
        }

        public bool Ex()
        {
            return this.overwrite;
        }

        public void J(bool value)
        {
            this.overwrite = value;
        }

        public bool Ew()
        {
            return useSchemaId;
        }

        public void I(bool value)
        {
            useSchemaId = value;
        }

        public override void Gi(int type)
        {
            // Maps a reader type to the shared standard: 0 to 1, 1 to 0, 3 to 2, 4 to 3, 5 to 4.
            // Types 2 and 6 (XML and JSON in `ConfigureTranslation`) and 7 keep the current
            // standard. `ConfigureTranslation` relies on this: for `ediStandard` 2 it calls
            // `Gi(3)`, which sets 2 again and so leaves the delimiters alone.
            int standard = ediStandard;

            switch (type)
            {
                case 0:
                    standard = 1;
                    break;
                case 1:
                    standard = 0;
                    break;
                case 3:
                    standard = 2;
                    break;
                case 4:
                    standard = 3;
                    break;
                case 5:
                    standard = 4;
                    break;
            }

            // Runs before `base.Gi`, so any delimiter reset triggered by a change of standard
            // happens before the new reader is configured below.
            this.e(standard);

            base.Gi(type);

            RiR reader = No();

            // Kind-2 readers are cast to `RiT`, the type the XML branches of
            // `ConfigureTranslation` use. They receive the three meta XML strings, the value of
            // `X()` and the whitespace option.
            if (reader.OG() == 2)
            {
                RiT xmlReader = (RiT)(reader);
                xmlReader.J(ixMetaXml);
                xmlReader.o(gsMetaXml);
                xmlReader.f(this.txMetaXml);

                xmlReader.g(X());
                xmlReader.n(preserveWhitespace);
            }

            // Custom delimiters go to the reader only after `QZ` has stored them. Otherwise the
            // reader keeps whatever its own setup gave it.
            if (customDelimiters)
            {
                reader.Vb(GetDelimiters());
            }

            // The parser is pointed at the reader last, after every reader option above is in
            // place.
            parser.w(reader);
        }

        public int Ec()
        {
            return outputOption;
        }

        public void z(int value)
        {
            // Forwarded at once as well as stored. `ConfigureTranslation` forwards it again on
            // every run, so the writer and this field cannot drift apart across a translation.
            outputOption = value;
            writer.q(value);
        }

        public bool Eb()
        {
            return this.expandQualifierValues;
        }

        public void Oq(bool value)
        {
            this.expandQualifierValues = value;
        }

        public bool EM()
        {
            return closeStreamAfterTranslate;
        }

        public void OD(bool value)
        {
            closeStreamAfterTranslate = value;
        }

        public void EG()
        {

            // Only the busy check comes before the format checks. The flag itself is set further
            // down, so exceptions from validation or configuration leave it false.
            CheckBusy();

            // XML to JSON and JSON to XML are rejected whatever `guu` is, while identical input
            // and output formats are rejected only under the external numbering.
            if ((inputFormat == FormatXml && outputFormat == FormatJson) || (inputFormat == FormatJson && outputFormat == FormatXml))
            {
                throw new RBi(1105, "Translation between JSON and XML is not supported.");
            }
            else if (guu && inputFormat == outputFormat)
            {
                throw new RBi(1105, "InputFormat and OutputFormat must be different.");
            }

            // Resetting must come before configuring, because `PrepareTranslation` clears the
            // parser and writer that `ConfigureTranslation` then sets up.
            PrepareTranslation();
            ConfigureTranslation();

            // Clears text left from an earlier run, so `J` only returns this run's output when no
            // stream is used.
            outputBuffer.w();

            busy = true;
            // Starts from `CloseStreamAfterTranslate`, but is forced on when this method opens the
            // output file itself. A file created here is therefore closed even with that option
            // off.
            bool closeOutput = closeStreamAfterTranslate;
            try
            {
                // A stream set through `Os` takes precedence over `outputFile`; the file is only
                // opened when no stream is set.
                if (outputStream == null && !Rim.q(outputFile))
                {
                    closeOutput = true;
                    outputStream = CreateOutputFile(outputFile);
                }

                // Input precedence: stream from `Oe` first, then `inputFile`, then the `inputData`
                // string. The earlier sources hide the later ones while they are set.
                if (inputStream != null)
                {
                    ParseStream(inputStream);
                }
                else if (!Rim.q(inputFile))
                {
                    ParseFile(inputFile);
                }
                else
                {
                    this.ParseString(inputData);
                }

                // Runs only after a parse that did not throw. It turns leftover partial segments
                // or unclosed envelopes into errors.
                CheckComplete();
            }
            finally
            {
                // The `finally` block clears `busy` even when parsing fails, so the instance stays
                // usable after an error.
                busy = false;

                if (closeOutput && outputStream != null)
                {
                    try
                    {
                        // An `IOException` while closing is swallowed. The field is nulled only
                        // after a close that did not throw, so a caller-supplied stream has to be
                        // set again before the next run.
                        outputStream.tG();
                        outputStream = null;
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        public void Of(string fileName)
        {
            // Writes the XML Schema built from the loaded transaction schemas to `fileName`. The
            // output file is opened before the schema is built, so an existing file is refused, or
            // replaced when `overwrite` is set, even if no schema is loaded.
            CheckBusy();

            busy = true;

            RCD output = null;
            try
            {
                output = CreateOutputFile(fileName);

                PrepareTranslation();
                ConfigureTranslation();

                RCi transactions = this.ND().o();
                // At least one transaction schema must be loaded through `ND()`; otherwise error
                // 1005 is thrown and the opened file is still closed in `finally`.
                if (transactions.T() == 0)
                {
                    throw new RBi(1005, "No schema.");
                }

                StringBuilder schema = new StringBuilder();

                BuildSchema(schema, transactions);

                try
                {
                    // Only failures while writing the bytes are wrapped as error 304 with the
                    // inner message. Errors from opening the file or building the schema reach the
                    // caller as they were thrown.
                    output.PC(RHz.Hf(schema.ToString()));
                    output.AV();
                }
                catch (Exception ex)
                {
                    throw new RBi(304, "Failed to write bytes to output stream (" + RBi.U(ex) + ").");
                }
            }
            finally
            {
                busy = false;

                // The output is always closed here, whether or not the schema was written.
                if (output != null)
                {
                    try
                    {
                        output.tG();
                        output = null;
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        public virtual void OF()
        {
            // Clears the meta XML strings and restores the default namespace before the shared
            // reset. Options that `ResetState` leaves alone (encodings, validation flags, footer
            // and meta settings, stored renaming text) keep their values.
            ixMetaXml = "";
            gsMetaXml = "";
            this.txMetaXml = "";
            xmlNamespace = "http://www.nsoftware.com";
            this.ResetState();
        }

        public void On(string rule)
        {
            // Appends without a duplicate check. `RenameElement` uses the first rule whose name
            // matches, so a later rule with the same name has no effect.
            String[] name = new String[1];
            String[] value = new String[1];
            if (ParseRule(rule, name, value))
            {
                this.ruleNames.Add(name[0]);
                ruleValues.Add(value[0]);
            }
        }

        public override void GH(string value)
        {
            // Passes the value to the base and to the writer, so the input side and the output
            // side see the same setting.
            base.GH(value);
            writer.GH(value);
        }

        public override void Gb(RGk schemas)
        {
            // The schemas go to both sides, as in `GH` above.
            base.Gb(schemas);
            writer.Gb(schemas);
        }

        public void Oc(string fileName)
        {
            // The existing rules are cleared before any reading. A file that cannot be read
            // therefore leaves the list empty rather than unchanged.
            this.ruleNames.Clear();
            ruleValues.Clear();

            int start = 0;
            int position = 0;

            try
            {
                byte[] data;

                // The text stored by `Oa` (or set through `RenamingRulesData`) is used only when
                // `Rim.q` holds for the file name and that text is not empty. Otherwise the named
                // file is read in full into a byte array.
                if (Rim.q(fileName) && renamingRulesData.Length > 0)
                {
                    data = RHz.Hr(renamingRulesData);
                }
                else
                {
                    RCH file = new RCH(fileName);
                    data = new byte[file.tS()];
                    file.EF(data, 0, data.Length);
                }

                for (; position < data.Length;)
                {
                    // CR and LF both end a line, and a zero-length span is skipped. For
                    // "a:b\r\nc:d" the CR at 3 emits "a:b", the LF at 4 only moves `start` to 5,
                    // and the end emits "c:d".
                    if (data[position] == 13 || data[position] == 10)
                    {
                        if ((position - start) > 0)
                        {
                            string line = RHz.NX(data, start, position - start);
                            On(line);
                            position++;
                            start = position;
                        }
                        else
                        {
                            position++;
                            start = position;
                        }
                    }
                    else
                    {
                        position++;
                    }
                }

                // The last line needs no line break at the end of the data; any text after the
                // final CR or LF is handled here.
                if ((position - start) > 0)
                {
                    string lastLine = RHz.NX(data, start, position - start);
                    On(lastLine);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including I/O errors and errors raised by `On`, is reported under
                // the single code `RHH.X` with the inner message.
                throw new RBi(RHH.X, "Failed to read renaming rules (" + RBi.U(ex) + ").");
            }
        }

        public void Oa(string fileName)
        {
            CheckBusy();

            busy = true;

            RCD output = null;
            try
            {
                // With an empty file name the rules go to an in-memory `RCQ` instead of a file,
                // and the `finally` block copies that text into `renamingRulesData`, so `Oc` with
                // an empty name can read it back.
                if (Rim.q(fileName))
                {
                    output = new RCQ();
                }
                else
                {
                    output = CreateOutputFile(fileName);
                }
            }
            catch (Exception ex)
            {
                // This first `try` has no `finally` of its own, so `busy` is cleared and the
                // output released here before the error is rethrown wrapped in `RBi`.
                busy = false;
                if (output != null)
                {
                    try
                    {
                        output.tG();
                        output = null;
                    }
                    catch (IOException)
                    {
                    }
                }

                throw new RBi(ex);
            }

            try
            {
                // Writes one "name:value" line per rule, ending each with `RHH.d`, the same line
                // form that `Oc` splits on CR or LF.
                for (int count = this.ruleNames.T(), index = 0; index < count; index++)
                {
                    String name = (String)(this.ruleNames.s(index));
                    String value = (String)(ruleValues.s(index));

                    output.PC(RHz.Hr(name + ":" + value + RHH.d));
                    output.AV();
                }
            }
            catch (Exception ex)
            {
                throw new RBi(304, "Failed to save renaming rules (" + RBi.U(ex) + ").");
            }
            finally
            {
                busy = false;

                // Runs after a failed write too, so the in-memory text keeps whatever was written
                // before the error.
                if (Rim.q(fileName))
                {
                    renamingRulesData = RHz.HN(((RCQ)output).X());
                }
                if (output != null)
                {
                    try
                    {
                        output.tG();
                        output = null;
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        public void Oe(RCD stream)
        {
            // Used by the next `EG` in place of `inputFile` and `inputData` for as long as it is
            // set.
            inputStream = stream;
        }

        public void Os(RCD stream)
        {
            // `EG` nulls this field after it closes the stream, so with
            // `CloseStreamAfterTranslate` on, the stream only serves one run.
            outputStream = stream;
        }

        public override void Gj(RCD stream)
        {
            // After the base loads from the stream, the writer is given the same schema set so
            // both sides work from it.
            base.Gj(stream);
            writer.Gb(this.ND());
        }

        public string ES()
        {
            // Always throws error 702, whatever the state.
            throw new RBi(702, "This functionality is not yet implemented.");
        }

        protected internal override string QZ(RHB config)
        {
            // Each key is handled the same way. When `config.T()` holds, the current value is
            // returned, with booleans turned into strings by `+ ""` (for example "True").
            // Otherwise the value from `config` is stored. This first test stands apart from the
            // else-if chain below, so after a set of it control goes on into that chain instead of
            // returning "".
            if (config.w("Encoding"))
            {
                if (config.T())
                {
                    return p();
                }

                c((String)(config.w()));
            }

            if (config.w("OutputEncoding"))
            {
                if (config.T())
                {
                    return n();
                }

                a((String)(config.w()));
            }
            else if (config.w("CrossFieldValidationEnabled"))
            {
                if (config.T())
                {
                    return crossFieldValidation + "";
                }

                crossFieldValidation = (bool)(config.U());
            }
            else if (config.w("FieldDatatypeValidationEnabled"))
            {
                if (config.T())
                {
                    return fieldDatatypeValidation + "";
                }

                fieldDatatypeValidation = (bool)(config.U());
            }
            else if (config.w("RenamingRulesData"))
            {
                if (config.T())
                {
                    return renamingRulesData;
                }

                renamingRulesData = (String)(config.w());
            }
            else if (config.w("CloseStreamAfterTranslate"))
            {
                if (config.T())
                {
                    return closeStreamAfterTranslate + "";
                }

                closeStreamAfterTranslate = (bool)(config.U());
            }
            else if (config.w("ComponentType"))
            {
                if (config.T())
                {
                    return f() + "";
                }

                this.e(config.D());
            }
            else if (config.w("IXMetaXML"))
            {
                if (config.T())
                {
                    return ixMetaXml;
                }
                ixMetaXml = (String)(config.w());
            }
            else if (config.w("GSMetaXML"))
            {
                if (config.T())
                {
                    return gsMetaXml;
                }
                gsMetaXml = (String)(config.w());
            }
            else if (config.w("TXMetaXML"))
            {
                if (config.T())
                {
                    return this.txMetaXml;
                }
                this.txMetaXml = (String)(config.w());
            }
            else if (config.w("XsdLoopIdentifier") || config.w("XsdRootElement") || config.w("SchemaDictionaryFile") || config.w("UseXMLComments"))
            {
                writer.QZ(config);
                return base.QZ(config);
            }
            else if (config.w("IncludeFooters"))
            {
                if (config.T())
                {
                    return includeFooters + "";
                }

                includeFooters = (bool)(config.U());
            }
            else if (config.w("AllowShortISA"))
            {
                if (config.T())
                {
                    return allowShortIsa + "";
                }

                allowShortIsa = (bool)(config.U());
            }
            else if (config.w("ISADelimiter"))
            {
                if (config.T())
                {
                    // `?? ""` keeps a query from returning null when a null value was stored.
                    return isaDelimiter ?? "";
                }

                isaDelimiter = (String)(config.w());
            }
            else if (config.w("AllowTrailingSeparator"))
            {
                // This option lives on the parser, not in a field of this class, and is read and
                // written there directly.
                if (config.T())
                {
                    return parser.J() + "";
                }

                parser.z((bool)(config.U()));
            }
            else if (config.T() && config.w("EDIStandardVersion"))
            {
                return this.D();
            }
            else if (config.w("ElementDelimiter"))
            {
                if (config.T())
                {
                    return GetDelimiters().M() + "";
                }

                // The object from `GetDelimiters`, possibly a fresh default set, is stored before
                // being changed. Later delimiter keys then edit the same object, so setting the
                // element and then the segment delimiter keeps both values until `e` changes the
                // standard.
                delimiters = GetDelimiters();
                delimiters.c(M(config));
                customDelimiters = true;
            }
            else if (config.w("SegmentDelimiter"))
            {
                if (config.T())
                {
                    return GetDelimiters().T() + "";
                }

                delimiters = GetDelimiters();
                delimiters.X(e(config, true));
                customDelimiters = true;
            }
            else if (config.w("ComponentDelimiter"))
            {
                if (config.T())
                {
                    return GetDelimiters().D() + "";
                }

                delimiters = GetDelimiters();
                delimiters.o(M(config));
                customDelimiters = true;
            }
            else if (config.w("ReleaseChar"))
            {
                if (config.T())
                {
                    return GetDelimiters().e() + "";
                }

                delimiters = GetDelimiters();
                delimiters.f(M(config));
                customDelimiters = true;
            }
            else if (config.w("RepetitionChar"))
            {
                if (config.T())
                {
                    return GetDelimiters().v() + "";
                }

                delimiters = GetDelimiters();
                delimiters.B(e(config, true));
                customDelimiters = true;
            }
            else if (config.w("ExpandQualifierValues"))
            {
                if (config.T())
                {
                    return Eb() + "";
                }

                // Stored here and also pushed to the writer at once, because the writer keeps its
                // own copy of this flag.
                Oq((bool)(config.U()));
                writer.U(Eb());
            }
            else if (config.w("IncludeUNA") || config.w("IncludeEmptyElements"))
            {
                // Both keys are owned entirely by the writer, for reads and for sets.
                return writer.QZ(config);
            }
            else if (config.w("Namespace"))
            {
                if (config.T())
                {
                    return xmlNamespace;
                }
                xmlNamespace = (String)(config.w());
            }
            else if (config.w("UseSchemaId"))
            {
                if (config.T())
                {
                    return useSchemaId + "";
                }

                useSchemaId = (bool)(config.U());
            }
            else if (config.w("PreserveWhitespace"))
            {
                if (config.T())
                {
                    return preserveWhitespace + "";
                }

                preserveWhitespace = (bool)(config.U());
            }
            else if (config.w("GenerateXMLEDI") && config.T())
            {
                return GenerateSampleXml();
            }
            else if (config.w("GenerateXMLEDIIncludeMeta"))
            {
                if (config.T())
                {
                    return includeMeta + "";
                }

                includeMeta = (bool)(config.U());
            }
            else if (config.w("GenerateXMLEDIIncludeNullAttr"))
            {
                if (config.T())
                {
                    return includeNullAttr + "";
                }

                includeNullAttr = (bool)(config.U());
            }
            else if (config.w("GetFieldValue") && config.T())
            {
                // The path string from `config.R()` is resolved against the most recent segment
                // seen by the event handlers.
                return GetFieldValue(config.R());
            }
            else if (config.w("AlwaysOutputFunctionalGroup"))
            {
                if (config.T())
                {
                    return alwaysOutputGroup + "";
                }

                alwaysOutputGroup = (bool)(config.U());
            }
            else if (config.w("OutputDelimitersAttrInXML"))
            {
                if (config.T())
                {
                    return outputDelimitersAttr + "";
                }

                outputDelimitersAttr = (bool)(config.U());
            }
            else if (config.w("LastIXControlNumber"))
            {
                // Read-only value taken from the parser. A set of this key, or of the next one,
                // does nothing and returns "".
                if (config.T())
                {
                    return parser.h() + "";
                }
            }
            else if (config.w("LastTransactionControlNumber"))
            {
                if (config.T())
                {
                    return parser.e() + "";
                }
            }
            else
            {
                // Keys not recognised here are left to the base class.
                return base.QZ(config);
            }

            return "";
        }

        private bool ParseRule(string rule, string[] name, string[] value)
        {
            // Name and value come back through one-element arrays. Only the first colon is
            // located, using an ordinal search.
            int separator = rule.IndexOf(":", StringComparison.Ordinal);
            if (separator >= 0)
            {
                name[0] = RHz.Nv(rule, 0, separator);
                value[0] = RHz.IM(rule, separator + 1);
            }
            else
            {
                name[0] = "";
                value[0] = "";
            }

            // True when either part has text. A string with no colon sets both parts to "" and
            // returns false, so callers add or change nothing.
            return name[0].Length > 0 || value[0].Length > 0;
        }

        private void ResetDelimiters()
        {
            // Dropping the stored object makes the next `GetDelimiters` build defaults for the
            // current standard.
            customDelimiters = false;
            delimiters = null;
        }

        private Rsj GetDelimiters()
        {
            // When nothing is stored, a fresh default set is built and returned without being
            // kept. Until a delimiter key stores one, each call hands out a new object.
            if (delimiters == null)
            {
                Rsj defaults = new Rsj();

                // Standards 0 to 4 each have a provider that fills the defaults. For any other
                // value, such as 5, the `Rsj` is returned without any defaults applied.
                if (ediStandard == 0)
                {
                    new RsC().Vk(defaults);
                }
                else if (ediStandard == 1)
                {
                    new RTw().Vk(defaults);
                }
                else if (ediStandard == 2)
                {
                    new RTx().Vk(defaults);
                }
                else if (ediStandard == 3)
                {
                    new RTN().Vk(defaults);
                }
                else if (ediStandard == 4)
                {
                    new Rix().Vk(defaults);
                }

                return defaults;
            }

            return delimiters;
        }

        private int GetControlCount(iCN segment)
        {
            // A segment with no elements gives a count of 0 instead of an index error. Otherwise
            // the value of the first element is converted by `Rim.f`.
            if (segment.M() <= 0)
            {
                return 0;
            }

            return Rim.f(segment.s(0).B());
        }

        private void CheckBusy()
        {
            // Raises error 1100 while a run is under way, so no translation, schema export or rule
            // save can start until the flag is cleared.
            if (busy)
            {
                throw new RBi(1100, "Component is busy.");
            }
        }

        private void ParseString(string data)
        {
            // `f` before and `R` after the characters is the same sequence that the stream and
            // file paths use.
            parser.f();
            for (int index = 0; index < data.Length; index++)
            {
                parser.uN(data[index]);
            }
            parser.R();
        }

        private void ParseStream(RCD stream)
        {
            StreamReader reader = null;
            try
            {
                // The stream is decoded with `inputEncoding` by name, so an unknown encoding name
                // fails in `Encoding.GetEncoding` before any parsing.
                reader = new StreamReader((Stream)stream, Encoding.GetEncoding(inputEncoding));
                char[] buffer = new char[10000];
                int count;

                parser.f();
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int index = 0; index < count; index++)
                    {
                        parser.uN(buffer[index]);
                    }
                    // `kk(0)` is called once per chunk of up to 10000 characters, and only on this
                    // stream path; file and string input do not call it.
                    this.kk(0);
                }
                parser.R();
            }
            catch (IOException ex)
            {
                // Only `IOException` is wrapped (code 303); other exceptions, such as from the
                // encoding lookup, reach the caller unchanged.
                throw new RBi(ex, 303, RBi.U(ex));
            }
        }

        private void ParseFile(string fileName)
        {
            TextReader reader = null;

            try
            {
                // The file is opened through `RBR.R` with `inputEncoding` and is read in chunks of
                // up to 10000 characters.
                reader = RBR.R(new RCH(fileName), inputEncoding);

                char[] buffer = new char[10000];
                int count;

                parser.f();
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int index = 0; index < count; index++)
                    {
                        parser.uN(buffer[index]);
                    }
                }
                parser.R();
            }
            catch (IOException ex)
            {
                throw new RBi(ex, 303, "Could not parse EDI file: " + RBi.U(ex));
            }
            finally
            {
                // The reader is closed in every case; a failure while closing is ignored so it
                // cannot hide a parse error.
                if (reader != null)
                {
                    try
                    {
                        reader.Close();
                        reader = null;
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void CheckComplete()
        {
            // Leftover text in `parser.U()` that is more than whitespace fails first with error
            // 1014. Open levels are then checked from the innermost out, so the message names the
            // deepest unclosed envelope; an open transaction is reported even if its group is also
            // open.
            if (parser.U().Trim().Length > 0)
            {
                throw new RBi(1014, "Invalid input: Document contains incomplete segments.");
            }

            if ((openLevels & TransactionOpen) != 0)
            {
                throw new RBi(1015, "Invalid input: Document contains an open transaction set.");
            }

            if ((openLevels & GroupOpen) != 0)
            {
                throw new RBi(1015, "Invalid input: Document contains an open functional group.");
            }

            if ((openLevels & InterchangeOpen) != 0)
            {
                throw new RBi(1015, "Invalid input: Document contains an open interchange.");
            }
        }

        private void ConfigureTranslation()
        {
            // An empty `outputEncoding` means the writer uses the input encoding.
            writer.L(outputEncoding.Length > 0 ? n() : p());
            ((iBU)writer).I(this.L());

            // Each standard pairs with one reader type code: 0 with 1, 1 with 0, 5 with 7, 2 with
            // 3, 3 with 4, 4 with 5. With EDI input, this side gets that code and the writer
            // becomes JSON (6) or XML (2) carrying the same code. For ediStandard 2 to XML that
            // means `Gi(3)`, `writer.Gi(2)` and `v(3)`. With XML (2) or JSON (6) input the roles
            // swap. A standard outside 0 to 5 configures neither side here.
            if (ediStandard == 0)
            {
                if (inputFormat == FormatEdi)
                {
                    this.Gi(1);

                    if (outputFormat == FormatJson)
                    {
                        writer.Gi(6);
                        ((Rsz)(writer.No())).q(1);
                    }
                    else if (outputFormat == FormatXml)
                    {
                        writer.Gi(2);
                        RiT xmlWriter = (RiT)(writer.No());
                        xmlWriter.v(1);
                        xmlWriter.X(xmlNamespace);
                        xmlWriter.R(outputDelimitersAttr);
                    }
                }
                else if (inputFormat == FormatXml)
                {
                    this.Gi(2);
                    writer.Gi(1);
                }
                else if (inputFormat == FormatJson)
                {
                    this.Gi(6);
                    ((Rsz)(No())).q(1);
                    writer.Gi(1);
                }
            }
            else if (ediStandard == 1)
            {
                if (inputFormat == FormatEdi)
                {
                    this.Gi(0);

                    if (outputFormat == FormatJson)
                    {
                        writer.Gi(6);
                        ((Rsz)(writer.No())).q(0);
                    }
                    else if (outputFormat == FormatXml)
                    {
                        writer.Gi(2);
                        RiT xmlWriter = (RiT)(writer.No());
                        xmlWriter.v(0);
                        xmlWriter.X(xmlNamespace);
                        xmlWriter.R(outputDelimitersAttr);
                    }
                }
                else if (inputFormat == FormatXml)
                {
                    this.Gi(2);
                    writer.Gi(0);
                }
                else if (inputFormat == FormatJson)
                {
                    this.Gi(6);
                    ((Rsz)(No())).q(0);
                    writer.Gi(0);
                }
            }
            else if (ediStandard == 5)
            {
                if (inputFormat == FormatEdi)
                {
                    this.Gi(7);

                    if (outputFormat == FormatJson)
                    {
                        writer.Gi(6);
                        ((Rsz)(writer.No())).q(7);
                    }
                    else if (outputFormat == FormatXml)
                    {
                        writer.Gi(2);
                        RiT xmlWriter = (RiT)(writer.No());
                        xmlWriter.v(7);
                        xmlWriter.X(xmlNamespace);
                        xmlWriter.R(outputDelimitersAttr);
                    }
                }
                else if (inputFormat == FormatXml)
                {
                    this.Gi(2);
                    writer.Gi(7);
                }
                else if (inputFormat == FormatJson)
                {
                    this.Gi(6);
                    ((Rsz)(No())).q(7);
                    writer.Gi(7);
                }
            }
            else if (ediStandard == 2)
            {
                if (inputFormat == FormatEdi)
                {
                    this.Gi(3);

                    if (outputFormat == FormatJson)
                    {
                        writer.Gi(6);
                        ((Rsz)(writer.No())).q(3);
                    }
                    else if (outputFormat == FormatXml)
                    {
                        writer.Gi(2);
                        RiT xmlWriter = (RiT)(writer.No());
                        xmlWriter.v(3);
                        xmlWriter.X(xmlNamespace);
                        xmlWriter.R(outputDelimitersAttr);
                    }
                }
                else if (inputFormat == FormatXml)
                {
                    this.Gi(2);
                    writer.Gi(3);
                }
                else if (inputFormat == FormatJson)
                {
                    this.Gi(6);
                    ((Rsz)(No())).q(3);
                    writer.Gi(3);
                }
            }
            else if (ediStandard == 3)
            {
                if (inputFormat == FormatEdi)
                {
                    this.Gi(4);

                    if (outputFormat == FormatJson)
                    {
                        writer.Gi(6);
                        ((Rsz)(writer.No())).q(4);
                    }
                    else if (outputFormat == FormatXml)
                    {
                        writer.Gi(2);
                        RiT xmlWriter = (RiT)(writer.No());
                        xmlWriter.v(4);
                        xmlWriter.X(xmlNamespace);
                        xmlWriter.R(outputDelimitersAttr);
                    }
                }
                else if (inputFormat == FormatXml)
                {
                    // For standards 3 and 4 with XML input, the input reader is also given the
                    // type code through `v`; the other standards skip this step.
                    this.Gi(2);
                    writer.Gi(4);
                    ((RiT)(No())).v(4);
                }
                else if (inputFormat == FormatJson)
                {
                    this.Gi(6);
                    ((Rsz)(No())).q(4);
                    writer.Gi(4);
                }
            }
            else if (ediStandard == 4)
            {
                if (inputFormat == FormatEdi)
                {
                    this.Gi(5);

                    if (outputFormat == FormatJson)
                    {
                        writer.Gi(6);
                        ((Rsz)(writer.No())).q(5);
                    }
                    else if (outputFormat == FormatXml)
                    {
                        writer.Gi(2);
                        RiT xmlWriter = (RiT)(writer.No());
                        xmlWriter.v(5);
                        xmlWriter.X(xmlNamespace);
                        xmlWriter.R(outputDelimitersAttr);
                    }
                }
                else if (inputFormat == FormatXml)
                {
                    this.Gi(2);
                    writer.Gi(5);
                    ((RiT)(No())).v(5);
                }
                else if (inputFormat == FormatJson)
                {
                    this.Gi(6);
                    ((Rsz)(No())).q(5);
                    writer.Gi(5);
                }
            }

            // Custom delimiters apply to the output writer as well; otherwise the writer keeps its
            // own defaults.
            if (customDelimiters)
            {
                writer.a(delimiters);
            }

            // These settings are applied after the writer's reader type is chosen, so they land on
            // the configured writer.
            writer.q(outputOption);
            writer.w(useSchemaId);
            writer.R(true);
            ((iBU)writer).q(0);

            // Validation and ISA options are copied to the parser on every run, so changes made
            // through `QZ` take effect from the next translation.
            parser.uv(this.R());
            parser.M(allowShortIsa);
            parser.J(isaDelimiter);
            parser.R(crossFieldValidation);
            parser.o(fieldDatatypeValidation);
        }

        private void PrepareTranslation()
        {
            // Both sides are cleared before the writer receives the base settings from `I()` and
            // `z()`. The open-level mask and loop path are emptied so nothing from a failed
            // earlier run leaks into this one.
            parser.q();
            writer.JM();
            writer.h(base.I());
            writer.J(this.z());

            busy = false;
            openLevels = 0;
            loopPath.Clear();
        }

        private string RenameElement(string name)
        {
            // Renaming applies only while the input is EDI, and this includes schema and sample
            // generation. The first rule whose name is equal (ordinal, case-sensitive) wins, so a
            // rule "N1:Party" turns "N1" into "Party".
            if (inputFormat == FormatEdi)
            {
                for (int count = this.ruleNames.T(), index = 0; index < count; index++)
                {
                    if (name.Equals(this.ruleNames.s(index)))
                    {
                        return (String)(ruleValues.s(index));
                    }
                }
            }

            // No matching rule, or non-EDI input, returns the name unchanged.
            return name;
        }

        private string GetLoopPath(string name)
        {
            // Joins the open loop names, outermost first, with "/" in front of the name. With
            // loops "L1" and "L2" open, "N1" becomes "L1/L2/N1", and with none open it stays "N1".
            int count = loopPath.T();
            if (count == 0)
            {
                return name;
            }

            String path = "";
            for (int index = 0; index < count; index++)
            {
                path += (String)(loopPath.s(index)) + "/";
            }

            path += name;
            return path;
        }

        private RCD CreateOutputFile(string fileName)
        {
            if (Rim.q(fileName))
            {
                throw new RBi(1000, "The file name cannot be empty.");
            }

            // An existing file is refused with error 304 unless `overwrite` is set.
            if (!this.overwrite && Rim.Of(fileName))
            {
                throw new RBi(304, "File exists and overwrite is set to false.");
            }

            RCD output = null;
            try
            {
                // The original exception is replaced by error 304 naming the file, so its message
                // is not passed on.
                output = new RCB(fileName);
            }
            catch (Exception)
            {
                throw new RBi(304, "Failed to create output stream for the file '" + fileName + "'.");
            }

            return output;
        }

        private void WriteInterchangeStart(iCN segment)
        {
            RiR target = writer.No();
            // Only when both `parser.v()` and `writer.c()` hold: the writer is told `h(true)`,
            // and, unless custom delimiters were configured, the output reader takes the
            // delimiters reported by the input reader.
            if (parser.v() && writer.c())
            {
                writer.h(true);

                if (customDelimiters == false)
                {
                    RiR source = No();
                    target.Vb(source.h());
                }
            }

            writer.v("");
            // The interchange header's elements are written only when the output reader's `OZ()`
            // allows it.
            if (target.OZ())
            {
                WriteElements(segment);
            }
        }
        private void WriteInterchangeEnd(iCN segment)
        {
            // The parser flag tested here is cleared at the end of each interchange.
            if (parser.v())
            {
                parser.e(false);
            }
            RiR reader = No();
            // The inner reader from `Oj()` is consulted when present, so the decision uses the
            // reader that knows the trailer segment.
            RiR baseReader = (reader.Oj() != null ? reader.Oj() : reader);
            // The trailer is written when footers are wanted for EDI input and `El()` holds, or
            // whenever the base reader's `ul` accepts the segment.
            if (((reader.El() && includeFooters) && inputFormat == FormatEdi) || ((baseReader.ul(segment))))
            {
                WriteSegmentData(segment, true);
            }

            writer.JL();
            writer.s(false);
        }

        private void WriteGroupStart(iCN segment)
        {
            // The group is opened on the writer before its header elements are written into it.
            writer.Jx();
            WriteElements(segment);
        }

        private void WriteGroupEnd(iCN segment)
        {
            RiR reader = No();
            RiR baseReader = (reader.Oj() != null ? reader.Oj() : reader);
            // Same rule as the interchange end, but without the `El()` test.
            if ((includeFooters && inputFormat == FormatEdi) || (baseReader.ul(segment)))
            {
                WriteSegmentData(segment, true);
            }
            writer.JA();
        }

        private void WriteTransactionStart(iCN segment)
        {
            RiR reader = No();
            RiR target = writer.No();
            // The transaction code comes from the input reader. The output reader receives the
            // input reader's `Ob()` value before the code reaches the writer.
            String code = reader.Vm(segment);
            target.Vj((reader.Ob()));
            writer.M(code);

            if (target.EC())
            {
                WriteElements(segment);
            }
        }

        private void WriteTransactionEnd(iCN segment)
        {
            // Unlike the group and interchange ends, there is no `ul` fallback here: the trailer
            // is written only for EDI input with footers on and `EF()` true.
            if (No().EF() && includeFooters && inputFormat == FormatEdi)
            {
                WriteSegmentData(segment, true);
            }
            writer.JG();
        }

        private void WriteLoopStart(string name)
        {
            writer.Af(name);
        }

        private void WriteLoopEnd()
        {
            writer.JE();
        }

        private void WriteSegment(iCN segment)
        {
            WriteSegmentData(segment, false);
        }

        private void WriteSegmentData(iCN segment, bool isEnvelope)
        {
            // An error held by the segment is thrown when `p()` is null and `B()` is not, which
            // stops the run at that segment.
            if (segment.p() == null && segment.B() != null)
            {
                throw segment.B();
            }

            string name = RenameElement(segment.f());
            // A segment whose renamed name gives `T` of 0 is dropped from the output, along with
            // all of its elements.
            if (name != null && T(name) == 0)
            {
                return;
            }

            // For EDI input the path is built from the original tag. When `K` reports the renamed
            // and original names as differing, both are passed so the writer can record the
            // original. For other inputs, renaming never applies, so the name is used as it is.
            if (inputFormat == FormatEdi)
            {
                string path = this.GetLoopPath(segment.f());
                if (K(name, segment.f()) == 0)
                {
                    writer.D(path, null, null, isEnvelope);
                }
                else
                {
                    writer.D(path, name, segment.f(), isEnvelope);
                }
            }
            else
            {
                string path = this.GetLoopPath(name);
                writer.D(path, null, null, isEnvelope);
            }

            // Elements are written between the segment open and `JO`, which ends the segment.
            WriteElements(segment);
            writer.JO();
        }

        /// <summary>
        /// Errors while writing elements are passed on to the caller, so the run fails instead of
        /// truncating output.
        /// </summary>
        private void WriteElements(iCN segment)
        {
            // Each element is renamed on its own. An element is written when its name is null or
            // when `T` reports non-zero for it, and the renamed name is what the writer receives.
            try
            {
                for (int count = segment.M(), index = 0; index < count; index++)
                {
                    iBQ element = segment.s(index);
                    string name = RenameElement(element.c());
                    if (name == null || T(name) != 0)
                    {
                        writer.B(element, name);
                    }
                }
            }
            catch (Exception)
            {
                // `throw;` keeps the original exception and stack trace intact.
                throw;
            }
        }

        private void BuildSchema(StringBuilder schema, RCi transactions)
        {
            // Standard 1 takes its envelope headers from `RTw` ("ISA" and "GS"); every other
            // standard takes them from `RsC` ("UNB" and "UNG"). The three caches are cleared first
            // so types declared by an earlier build are not skipped.
            bool isX12 = ediStandard == 1;
            declaredTypes.Clear();
            typeDefinitions.w();
            this.dataTypes.Clear();

            // Interchange

            schema
                .Append(
                    "<?xml version=\"1.0\"?>\r\n" +
                    "<xs:schema attributeFormDefault=\"unqualified\" \r\n" +
                    "  elementFormDefault=\"qualified\"\r\n" +
                    "  xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"\r\n" +
                    "  targetNamespace=\"" + xmlNamespace + "\"\r\n" +
                    "  xmlns=\"" + xmlNamespace + "\">\r\n"
                    );
            schema
                .Append(
                    "  <xs:element name=\"Interchange\">\r\n" +
                    "    <xs:complexType>\r\n" +
                    "      <xs:sequence>\r\n" +
                    "        <xs:element name=\"Meta\">\r\n" +
                    "          <xs:complexType>\r\n" +
                    "            <xs:sequence>\r\n"
                    );

            string indent = "              ";

            RTk interchangeHeader;
            RTk groupHeader;
            if (isX12)
            {
                RTw x12 = new RTw();
                x12.VH(Eb());
                interchangeHeader = x12.VV("ISA");
                groupHeader = x12.VV("GS");
            }
            else
            {
                RsC edifact = new RsC();
                edifact.VH(Eb());
                interchangeHeader = edifact.VV("UNB");
                groupHeader = edifact.VV("UNG");
            }

            // Header items of kind 1 become simple elements and kind 2 become composites; any
            // other kind is left out of the schema.
            for (int index = 0; index < interchangeHeader.B(); index++)
            {
                RsQ item = interchangeHeader.J(index);
                if (item.rH() == 1)
                {
                    AppendElementSchema(schema, indent, (RGN)item, null);
                }
                else if (item.rH() == 2)
                {
                    AppendCompositeSchema(schema, indent, (iBk)item, null);
                }
            }

            schema
                .Append(
                    "            </xs:sequence>\r\n" +
                    "          </xs:complexType>\r\n" +
                    "        </xs:element>\r\n"
                    );

            schema
                .Append(
                    "        <xs:choice>\r\n" +
                    "          <xs:element name=\"FunctionalGroup\" type=\"functionalgroup\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n" +
                    "          <xs:element name=\"TransactionSet\" type=\"transactionset\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n" +
                    "        </xs:choice>\r\n"
                    );

            // For EDI input the writer's own reader is the XML or JSON one, so its inner reader is
            // used to find the trailer tags.
            RiR reader = writer.No();
            if (inputFormat == FormatEdi)
            {
                // For EDI input the writer's reader is XML or JSON, and its inner reader provides
                // the trailer tags.
                reader = reader.Oj();
            }
            if (reader != null)
            {
                // The interchange trailer is looked up by the tag from `n()`. It appears in the
                // schema only when `includeFooters` is on and the reader knows the tag, and it is
                // adjusted through `Y(0)` and `q(1)` before it is emitted.
                RTk trailer = reader.VV(reader.n());
                if (trailer != null && includeFooters)
                {
                    indent = "        ";
                    trailer.Y(0);
                    trailer.q(1);
                    AppendSegmentSchema(schema, indent, trailer);
                }
            }

            schema
                .Append(
                    "      </xs:sequence> \r\n" +
                    "      <xs:attribute name=\"Delimiters\" type=\"xs:string\"/>\r\n" +
                    "    </xs:complexType>\r\n" +
                    "  </xs:element>\r\n"
                    );

            // Functional Group

            schema
                .Append(
                    "  <xs:complexType name=\"functionalgroup\">\r\n" +
                    "    <xs:sequence>\r\n" +
                    "      <xs:element name=\"Meta\">\r\n" +
                    "        <xs:complexType>\r\n" +
                    "          <xs:sequence>\r\n"
                    );

            indent = "            ";

            for (int index = 0; index < groupHeader.B(); index++)
            {
                RsQ item = groupHeader.J(index);
                if (item.rH() == 1)
                {
                    AppendElementSchema(schema, indent, (RGN)item, null);
                }
                else if (item.rH() == 2)
                {
                    AppendCompositeSchema(schema, indent, (iBk)item, null);
                }
            }

            schema
                .Append(
                    "          </xs:sequence>\r\n" +
                    "        </xs:complexType>\r\n" +
                    "      </xs:element>\r\n"
                    );

            schema
                .Append(
                    "      <xs:element name=\"TransactionSet\" type=\"transactionset\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n"
                    );

            if (reader != null)
            {
                // Same step for the group trailer, using the tag from `B()`.
                RTk trailer = reader.VV(reader.B());
                if (trailer != null && includeFooters)
                {
                    indent = "      ";
                    trailer.Y(0);
                    trailer.q(1);
                    AppendSegmentSchema(schema, indent, trailer);
                }
            }

            schema
                .Append(
                    "    </xs:sequence>\r\n" +
                    "  </xs:complexType>\r\n"
                    );

            // Transaction Set

            indent = "  ";

            // The named types collected in `typeDefinitions` and `dataTypes` are written after the
            // main structure, so every type definition follows the elements that refer to it.
            AppendTransactionSetType(schema, indent, transactions);
            schema.Append(typeDefinitions.f());
            for (int index = 0; index < this.dataTypes.T(); index++)
            {
                ((iCw)this.dataTypes.s(index)).U(schema, indent);
            }

            schema.Append("</xs:schema>");
        }

        private void AppendTransactionSetType(StringBuilder schema, string indent, RCi transactions)
        {
            RCi typeNames = new RCi();
            schema.Append(indent + "<xs:complexType name=\"transactionset\">\r\n");

            // With several transaction schemas, an instance holds any one of them (choice); with a
            // single schema it is a plain sequence.
            if (transactions.T() > 1)
            {
                schema.Append(indent + "  <xs:choice>\r\n");
            }
            else
            {
                schema.Append(indent + "  <xs:sequence>\r\n");
            }

            for (int index = 0; index < transactions.T(); index++)
            {
                string name = RiT.lW((RTf)transactions.s(index));
                // Each transaction gets its own type name: a name "X" from `RiT.lW` gives
                // "X-Type".
                string typeName = name + "-Type";
                schema.Append(indent + "    <xs:element name=\"" + name + "\" type=\"" + typeName + "\"/>\r\n");
                typeNames.Add(typeName);
            }
            if ((transactions.T() > 1))
            {
                schema.Append(indent + "  </xs:choice>\r\n");
            }
            else
            {
                schema.Append(indent + "  </xs:sequence>\r\n");
            }

            schema.Append(indent + "</xs:complexType>\r\n");

            for (int index = 0; index < transactions.T(); index++)
            {
                AppendTransactionType(schema, indent, (RTf)transactions.s(index), (String)(typeNames.s(index)));
            }
        }

        private void AppendTransactionType(StringBuilder schema, String indent, RTf transaction, String typeName)
        {
            schema
                .Append(
                    indent +
                    "<xs:complexType name=\"" + typeName + "\">\r\n" +
                    indent +
                    "  <xs:sequence>\r\n" +
                    indent +
                    "    <xs:element name=\"Meta\" minOccurs=\"1\" maxOccurs=\"1\">\r\n" +
                    indent +
                    "      <xs:complexType>\r\n" +
                    indent +
                    "        <xs:sequence>\r\n"
                    );

            String childIndent = indent + "          ";

            // Item 0 of a transaction is taken as its header and becomes the Meta block; the body
            // loop below starts at item 1.
            RTk header = (RTk)transaction.c(0);
            for (int index = 0; index < header.B(); index++)
            {
                RsQ item = header.J(index);
                if (item.rH() == 1)
                {
                    AppendElementSchema(schema, childIndent, (RGN)item, null);
                }
                else if (item.rH() == 2)
                {
                    AppendCompositeSchema(schema, childIndent, (iBk)item, null);
                }
            }

            schema
                .Append(
                    indent +
                    "        </xs:sequence>\r\n" +
                    indent +
                    "      </xs:complexType>\r\n" +
                    indent +
                    "    </xs:element>\r\n"
                    );

            childIndent = (indent + "    ");

            RiR reader = writer.No();
            if (inputFormat == FormatEdi)
            {
                reader = reader.Oj();
            }
            int count = transaction.X();
            // With footers off, the last item is dropped when its tag equals the reader's `c()`,
            // so the trailer is left out of the schema.
            if (includeFooters == false && reader != null && reader.c().Equals(transaction.c(count - 1).Od()))
            {
                count--;
            }

            for (int index = 1; index < count; index++)
            {
                RGV item = transaction.c(index);

                // Kind 2 items are loops (recursive) and kind 1 items are segments; other kinds
                // are skipped.
                if (item.L() == 2)
                {
                    AppendLoopSchema(schema, childIndent, (RGT)item);
                }
                else if (item.L() == 1)
                {
                    AppendSegmentSchema(schema, childIndent, (RTk)(item));
                }
            }

            schema
                .Append(indent + "  </xs:sequence>\r\n");

            schema
                .Append(
                    indent +
                    "  <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"TransactionSet\"/>\r\n" +
                    indent +
                    "</xs:complexType>\r\n"
                    );
        }

        private void AppendLoopSchema(StringBuilder schema, String indent, RGT loop)
        {
            // Loops whose `D()` holds are left out, together with everything nested in them.
            if (loop.D())
            {
                return;
            }

            schema
                .Append(
                    indent +
                    "<xs:element name=\"" + loop.q() + "\" minOccurs=\"" + loop.p() + "\" maxOccurs=\"" + FormatMaxOccurs(loop) + "\">\r\n" +
                    indent +
                    "  <xs:complexType>\r\n" +
                    indent +
                    "    <xs:sequence>\r\n"
                    );

            String childIndent = indent + "      ";

            for (int index = 0; index < loop.X(); index++)
            {
                RGV item = loop.c(index);
                if (item.L() == 2)
                {
                    AppendLoopSchema(schema, childIndent, (RGT)item);
                }
                else if (item.L() == 1)
                {
                    AppendSegmentSchema(schema, childIndent, (RTk)(item));
                }
            }

            schema
                .Append(
                    indent +
                    "    </xs:sequence>\r\n" +
                    indent +
                    "    <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"Loop\"/>\r\n" +
                    indent +
                    "  </xs:complexType>\r\n" +
                    indent +
                    "</xs:element>\r\n"
                    );
        }

        private string FormatMaxOccurs(RGV item)
        {
            // -1 is written as "unbounded"; any other count is written as a number, for example 5
            // as "5".
            if (item.c() == -1)
            {
                return "unbounded";
            }

            return item.c() + "";
        }

        private string FormatElementMaxOccurs(RsQ item)
        {
            if (item.X() == -1)
            {
                return "unbounded";
            }

            return item.X() + "";
        }

        private string GetNillable(RGN element)
        {
            // The nillable attribute is added only when the element's `RsQ`-side `L()` is true and
            // its own `L()` is above zero.
            if (((RsQ)(element)).L() && element.L() > 0)
            {
                return "nillable=\"true\"";
            }

            return "";
        }

        private void AppendSegmentSchema(StringBuilder schema, string indent, RTk segment)
        {
            if (segment.D())
            {
                return;
            }

            // Renamed by the same rules as the data, and skipped when `T` gives 0, so schema and
            // output agree on which segments exist.
            string name = RenameElement(segment.Od());
            if (name != null && T(name) == 0)
            {
                return;
            }

            schema
                .Append(
                    indent +
                    "<xs:element name=\"" + name + "\" minOccurs=\"" + ((RGV)segment).p() + "\" maxOccurs=\"" + FormatMaxOccurs(segment) + "\">\r\n" +
                    indent +
                    "  <xs:complexType>\r\n" +
                    indent +
                    "    <xs:sequence>\r\n"
                    );

            String childIndent = indent + "      ";

            StringBuilder elements = new StringBuilder();
            ArrayList seen = new ArrayList();
            String[] elementName = new String[1];

            // Each child is rendered into its own buffer so that repeated names can be kept once.
            // An unnamed child still counts, through its index, but emits nothing.
            for (int index = 0; index < segment.B(); index++)
            {
                RsQ item = segment.J(index);

                StringBuilder itemSchema = new StringBuilder();

                if (item.rH() == 1)
                {
                    AppendElementSchema(itemSchema, childIndent, (RGN)item, elementName);
                }
                else if (item.rH() == 2)
                {
                    AppendCompositeSchema(itemSchema, childIndent, (iBk)item, elementName);
                }

                if (elementName[0] == null || elementName[0].Length <= 0)
                {
                    seen.Add(index);
                }
                else if (seen.IndexOf(elementName[0]) < 0)
                {
                    elements.Append(itemSchema);
                    seen.Add(elementName[0]);
                }
            }

            // Fewer entries in `seen` than children means some names repeated. In that case the
            // children go inside an unbounded choice: for items A, B, A, `seen` holds 2 entries
            // against 3 children, and only A and B are written.
            if ((seen.Count < segment.B()))
            {
                schema.Append(indent + "      <xs:choice maxOccurs=\"unbounded\">\r\n");
            }

            schema.Append(elements);

            if ((seen.Count < segment.B()))
            {
                schema.Append(indent + "      </xs:choice>\r\n");
            }

            schema
                .Append(
                    indent +
                    "    </xs:sequence>\r\n" +
                    indent +
                    "    <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"Segment\" use=\"required\"/>\r\n"
                    );

            // When the segment was renamed, a required fixed `SegmentName` attribute keeps the
            // original tag.
            if (K(name, segment.Od()) != 0)
            {
                schema
                    .Append(
                        indent +
                        "    <xs:attribute name=\"SegmentName\" type=\"xs:string\" fixed=\"" + segment.Od() +
                        "\" use=\"required\"/>\r\n"
                        );
            }

            schema
                .Append(
                    indent +
                    "    <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n" +
                    indent +
                    "  </xs:complexType>\r\n" +
                    indent +
                    "</xs:element>\r\n"
                    );
        }

        private void AppendElementSchema(StringBuilder schema, string indent, RGN element, string[] elementName)
        {
            // Uses the schema id when `useSchemaId` is set and `T` gives a non-zero value for it,
            // otherwise `v()`, then applies renaming and `Rim.I`.
            string name = Rim.I(RenameElement((useSchemaId && T(element.n()) > 0) ? element.n() : element.v()));
            // The name is reported to the caller even when it is empty, which is how the caller
            // spots an unnamed item.
            if (elementName != null && elementName.Length != 0)
            {
                elementName[0] = name;
            }

            if (name.Length <= 0)
            {
                return;
            }

            schema
                .Append(
                    indent +
                    "<xs:element name=\"" + name + "\" type=\"" + name + "\" minOccurs=\"" + element.f() + "\" maxOccurs=\"" + FormatElementMaxOccurs(element) + "\" " +
                    GetNillable(element) + "/>\r\n"
                    );

            // Each type name is defined only once per build, through `declaredTypes`. The
            // definition goes into `typeDefinitions`, which `BuildSchema` appends at the end.
            if (declaredTypes.IndexOf(name) < 0)
            {
                String definition;
                // With expanded qualifier values on and `element.q()` true, the type is a mixed
                // complex type holding a Code and a Value child; otherwise it is simple content
                // that extends the data type.
                if (Eb() && element.q())
                {
                    definition =
                        "  <xs:complexType name=\"" + name + "\" mixed=\"true\">\r\n" +
                        "    <xs:sequence>\r\n" +
                        "      <xs:element name=\"Code\" type=\"" + GetDataType(element) + "\" minOccurs=\"0\" maxOccurs=\"1\" />\r\n" +
                        "      <xs:element name=\"Value\" type=\"xs:string\" minOccurs=\"0\" maxOccurs=\"1\" />\r\n" +
                        "    </xs:sequence>\r\n" +
                        "    <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n" +
                        "  </xs:complexType>\r\n";
                }
                else
                {
                    definition =
                        "  <xs:complexType name=\"" + name + "\">\r\n" +
                        "    <xs:simpleContent>\r\n" +
                        "      <xs:extension base=\"" + GetDataType(element) + "\">\r\n" +
                        "        <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n" +
                        "      </xs:extension>\r\n" +
                        "    </xs:simpleContent>\r\n" +
                        "  </xs:complexType>\r\n";
                }
                declaredTypes.Add(name);
                typeDefinitions.f(definition);
            }
        }

        private void AppendCompositeSchema(StringBuilder schema, string indent, iBk composite, string[] elementName)
        {
            string name = Rim.I(RenameElement((useSchemaId && T(composite.n()) > 0) ? composite.n() : composite.v()));
            if (elementName != null && elementName.Length != 0)
            {
                elementName[0] = name;
            }

            if (name.Length <= 0)
            {
                return;
            }

            schema
                .Append(
                    indent +
                    "<xs:element name=\"" + name + "\" type=\"" + name + "\" minOccurs=\"" + composite.f() + "\" maxOccurs=\"" + FormatElementMaxOccurs(composite) +
                    "\" />\r\n"
                    );

            if (declaredTypes.IndexOf(name) < 0)
            {
                StringBuilder components = new StringBuilder();
                ArrayList seen = new ArrayList();
                String[] componentName = new String[1];

                // Children use a fixed six-space indent because they land in a top-level type
                // definition, not at the caller's nesting depth.
                for (int index = 0; index < composite.h(); index++)
                {
                    RsQ item = composite.Y(index);

                    StringBuilder itemSchema = new StringBuilder();

                    if (item.w())
                    {
                        // A nested composite writes its own type definition to `typeDefinitions`
                        // during this loop, so it ends up ahead of the parent definition written
                        // below.
                        AppendCompositeSchema(itemSchema, "      ", (iBk)item, componentName);
                    }
                    else
                    {
                        AppendElementSchema(itemSchema, "      ", (RGN)item, componentName);
                    }

                    if (componentName[0] == null || componentName[0].Length <= 0)
                    {
                        seen.Add(index);
                    }
                    else if (seen.IndexOf(componentName[0]) < 0)
                    {
                        components.Append(itemSchema);
                        seen.Add(componentName[0]);
                    }
                }
                typeDefinitions.f("  <xs:complexType name=\"");
                typeDefinitions.f(name);
                typeDefinitions.f("\">\r\n");
                typeDefinitions.f("    <xs:sequence>\r\n");

                // Repeated component names give the same unbounded choice wrapper as in
                // `AppendSegmentSchema`.
                if ((seen.Count < composite.h()))
                {
                    typeDefinitions.f("      <xs:choice maxOccurs=\"unbounded\">\r\n");
                }

                typeDefinitions.f(components + "");

                if ((seen.Count < composite.h()))
                {
                    typeDefinitions.f("      </xs:choice>\r\n");
                }

                typeDefinitions.f("    </xs:sequence>\r\n");
                typeDefinitions.f("    <xs:attribute name=\"");
                typeDefinitions.f("type");
                typeDefinitions.f("\" type=\"xs:string\" fixed=\"");
                typeDefinitions.f("Composite");
                typeDefinitions.f("\"/>\r\n");
                typeDefinitions.f("    <xs:attribute name=\"");
                typeDefinitions.f("desc");
                typeDefinitions.f("\" type=\"xs:string\"/>\r\n");
                typeDefinitions.f("  </xs:complexType>\r\n");

                // The name is recorded only after the whole definition has been written.
                declaredTypes.Add(name);
            }
        }

        private string GetDataType(RGN element)
        {
            // The data type is built from the element's `L()` and `rj()`. When `dataType.L()`
            // holds, the element falls back to "xs:string" and nothing is recorded.
            iCw dataType = new iCw(element.L(), element.rj());
            if (!dataType.L())
            {
                for (int index = 0; index < this.dataTypes.T(); index++)
                {
                    // When an equal type is already recorded, the new object is not added, which
                    // keeps one definition per distinct type. Its `s()` name is still what gets
                    // returned.
                    if (dataType.L((iCw)this.dataTypes.s(index)))
                    {
                        return dataType.s();
                    }
                }

                this.dataTypes.Add(dataType);
                return dataType.s();
            }

            return "xs:string";
        }

        private string GenerateSampleXml()
        {
            RCi transactions = this.ND().o();
            if (transactions.T() == 0)
            {
                throw new RBi(1005, "No schema.");
            }

            // Only the last loaded transaction schema is used for the sample.
            RTf transaction = (RTf)(transactions.s(transactions.T() - 1));

            RiR reader = No();
            // `VH` is set on the live input reader and stays set after the sample is built.
            reader.VH(this.expandQualifierValues);

            RTk interchangeHeader = reader.VV(reader.e());
            RTk groupHeader = reader.VV(reader.a());

            StringBuilder xml = new StringBuilder();
            String indent = "  ";
            String newLine = RHH.d;

            xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xml.Append(newLine);
            // "Delimiters1" is a literal value written into every sample.
            xml.Append("<Interchange Delimiters=\"Delimiters1\" xmlns=\"" + xmlNamespace + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            xml.Append(newLine);
            // The interchange Meta block needs both `includeMeta` and the reader's `OZ()`. The
            // group Meta below needs only `includeMeta`.
            if ((includeMeta && reader.OZ()))
            {
                xml.Append(indent);
                xml.Append("<Meta>");
                xml.Append(newLine);
                AppendSampleSegment(xml, indent + indent, indent, newLine, interchangeHeader, true);
                xml.Append(indent);
                xml.Append("</Meta>");
                xml.Append(newLine);
            }

            if ((alwaysOutputGroup))
            {
                xml.Append(indent);
                xml.Append("<FunctionalGroup>");
                xml.Append(newLine);
                if ((includeMeta))
                {
                    xml.Append(indent + indent);
                    xml.Append("<Meta>");
                    xml.Append(newLine);
                    AppendSampleSegment(xml, indent + indent + indent, indent, newLine, groupHeader, true);
                    xml.Append(indent + indent);
                    xml.Append("</Meta>");
                    xml.Append(newLine);
                }
            }

            // The TransactionSet is indented two steps whether or not a FunctionalGroup wraps it.
            xml.Append(indent + indent);
            xml.Append("<TransactionSet>");
            xml.Append(newLine);

            AppendSampleTransaction(xml, indent + indent + indent, indent, newLine, transaction);

            xml.Append(indent + indent);
            xml.Append("</TransactionSet>");
            xml.Append(newLine);
            if ((alwaysOutputGroup))
            {
                xml.Append(indent);
                xml.Append("</FunctionalGroup>");
                xml.Append(newLine);
            }

            xml.Append("</Interchange>");
            return xml.ToString();
        }

        private string GetFieldValue(string path)
        {
            iCN segment = currentSegment;
            // Reads from `currentSegment`, the last segment passed to an event handler. Null comes
            // back when there is none or it has no elements.
            if (segment == null || segment.M() <= 0)
            {
                return null;
            }

            // The path holds one to four comma-separated indexes. Any other count, and any index
            // out of range, returns null.
            string[] parts = RHz.NB(path, ",", true);
            if (parts.Length == 0 || parts.Length > 4)
            {
                return null;
            }

            int index = RHz.xs(parts[0]);
            if (index < 0 || index >= segment.M())
            {
                return null;
            }

            iBQ element = segment.s(index);
            if (parts.Length == 1)
            {
                // A single index returns that element's `B()`. For example "2" gives element 2's
                // value.
                return element.B();
            }

            index = RHz.xs(parts[1]);
            // Index 0 is allowed here even when `element.p()` is 0; higher values must be below
            // `p()`.
            if (index < 0 || (index > 0 && index >= element.p()))
            {
                return null;
            }

            // Changes the element's state through `I` before the value is read, so the selection
            // stays on the element afterwards.
            element.I(index);
            if (parts.Length == 2)
            {
                return element.B();
            }

            index = RHz.xs(parts[2]);
            if (index < 0 || index >= element.q())
            {
                return null;
            }

            // "2,0,1" selects element 2, calls `I(0)` and returns component 1's `s()`; a fourth
            // index reads inside that component through `X`.
            iBD component = element.U(index);
            if (parts.Length == 3)
            {
                return component.s();
            }

            index = RHz.xs(parts[3]);
            if (index < 0 || index >= component.q())
            {
                return null;
            }

            return component.X(index);
        }
        private void AppendSampleTransaction(StringBuilder xml, string indent, string step, string newLine, RTf transaction)
        {
            xml.Append(indent);
            xml.Append("<" + RiT.lW(transaction) + " " + TypeAttribute("TransactionSet") + ">");
            xml.Append(newLine);

            RTk header = (RTk)transaction.c(0);
            xml.Append(indent + step);
            xml.Append("<Meta>");
            xml.Append(newLine);
            AppendSampleSegment(xml, indent + step + step, step, newLine, header, true);
            xml.Append(indent + step);
            xml.Append("</Meta>");
            xml.Append(newLine);

            for (int index = 1; index < transaction.X(); index++)
            {
                RGV item = transaction.c(index);
                // A kind-3 item with children is replaced by its first child, so the sample shows
                // only the first alternative.
                if (item.L() == 3 && item.X() > 0)
                {
                    item = item.c(0);
                }
                if (item.L() == 2)
                {
                    AppendSampleLoop(xml, indent + step, step, newLine, (RGT)item);
                }
                else
                {
                    if (item.L() == 1)
                    {
                        AppendSampleSegment(xml, indent + step, step, newLine, (RTk)item, false);
                    }
                }
            }

            xml.Append(indent);
            xml.Append("</" + RiT.lW(transaction) + ">");
            xml.Append(newLine);
        }

        private void AppendSampleLoop(StringBuilder xml, string indent, string step, string newLine, RGT loop)
        {
            if (loop.D())
            {
                return;
            }

            xml.Append(indent);
            xml.Append("<" + loop.q() + " " + TypeAttribute("Loop") + ">");
            xml.Append(newLine);

            for (int index = 0; index < loop.X(); index++)
            {
                RGV item = loop.c(index);
                if (item.L() == 3 && item.X() > 0)
                {
                    item = item.c(0);
                }
                if (item.L() == 2)
                {
                    AppendSampleLoop(xml, indent + step, step, newLine, (RGT)item);
                }
                else
                {
                    if (item.L() == 1)
                    {
                        AppendSampleSegment(xml, indent + step, step, newLine, (RTk)item, false);
                    }
                }
            }

            xml.Append(indent);
            xml.Append("</" + loop.q() + ">");
            xml.Append(newLine);
        }

        private void AppendSampleSegment(StringBuilder xml, string indent, string step, string newLine, RTk segment, bool isMeta)
        {
            // With footers off, any segment whose `q()` the reader's `D` accepts is left out of
            // the sample.
            if (includeFooters == false && No().D(segment.q()))
            {
                return;
            }

            // Meta content has no wrapping segment tag, so its elements sit at the caller's indent
            // instead of one step deeper.
            String childIndent = ((isMeta) ? indent : indent + step);

            if ((isMeta == false))
            {
                xml.Append(indent);
                xml.Append("<" + segment.Od() + " " + TypeAttribute("Segment") + ">");
                xml.Append(newLine);
            }

            for (int index = 0; index < segment.B(); index++)
            {
                RsQ item = segment.J(index);
                if (item.rH() == 1)
                {
                    AppendSampleElement(xml, childIndent, step, newLine, (RGN)item);
                }
                else
                {
                    if (item.rH() == 2)
                    {
                        AppendSampleComposite(xml, childIndent, step, newLine, (iBk)item);
                    }
                }
            }

            if ((isMeta == false))
            {
                xml.Append(indent);
                xml.Append("</" + segment.Od() + ">");
                xml.Append(newLine);
            }
        }

        private void AppendSampleElement(StringBuilder xml, string indent, string step, string newLine, RGN element)
        {
            string name = Rim.I(RenameElement((useSchemaId && T(element.n()) > 0) ? element.n() : element.v()));
            if (name.Length <= 0)
            {
                return;
            }

            string value = GetSampleValue(element);
            // `xsi:nil="false"` is written only for nillable elements with a non-empty sample
            // value and only when `includeNullAttr` is on. Empty values become a self-closing tag
            // without it.
            bool addNil = includeNullAttr && GetNillable(element).Length > 0;

            if (value.Length > 0)
            {
                xml.Append(indent);
                // An empty `desc` attribute is added when `X()` is 0.
                xml.Append("<" + name + ((X() == 0) ? " desc=\"\"" : "") + ((addNil ? " xsi:nil=\"false\"" : "")) + ">");
                xml.Append(value);
                xml.Append("</" + name + ">");
            }
            else
            {
                xml.Append(indent);
                xml.Append("<" + name + ((X() == 0) ? " desc=\"\"" : "") + "/>");
            }

            xml.Append(newLine);
        }

        private void AppendSampleComposite(StringBuilder xml, string indent, string step, string newLine, iBk composite)
        {
            string name = Rim.I(RenameElement((useSchemaId && T(composite.n()) > 0) ? composite.n() : composite.v()));
            if (name.Length <= 0)
            {
                return;
            }

            xml.Append(indent);
            // A composite gets the same `desc` rule as an element, along with a fixed "Composite"
            // type attribute.
            xml.Append("<" + name + " " + TypeAttribute("Composite") + ((X() == 0) ? " desc=\"\"" : "") + ">");
            xml.Append(newLine);

            for (int index = 0; index < composite.h(); index++)
            {
                RsQ item = composite.Y(index);
                if (item.w())
                {
                    AppendSampleComposite(xml, indent + step, step, newLine, (iBk)item);
                }
                else
                {
                    AppendSampleElement(xml, indent + step, step, newLine, (RGN)item);
                }
            }

            xml.Append(indent);
            xml.Append("</" + name + ">");
            xml.Append(newLine);
        }

        private string TypeAttribute(string type)
        {
            return "type=\"" + type + "\"";
        }

        private string GetSampleValue(RGN element)
        {
            System.Text.StringBuilder value = new System.Text.StringBuilder();
            // `L()` lowercase x's followed by uppercase X's up to `rj()`. L 2 and rj 5 gives
            // "xxXXX".
            for (int index = 0; index < element.L(); index++)
            {
                value.Append("x");
            }
            if (element.rj() - element.L() < 128)
            {
                for (int index = element.L(); index < element.rj(); index++)
                {
                    value.Append("X");
                }
            }
            else
            {
                // A gap of 128 or more is shortened: L 0 and rj 256 gives sixteen X's followed by
                // "....(256)".
                value.Append("XXXXXXXXXXXXXXXX....(").Append(element.rj() - element.L()).Append(")");
            }
            // With expanded qualifiers, a qualifier element's sample is wrapped as a Code child
            // followed by an empty Value.
            if ((this.expandQualifierValues && element.q()))
            {
                return "<Code>" + value.ToString() + "</Code><Value/>";
            }

            return value.ToString();
        }

        public void VF(iCN segment)
        {
            currentSegment = segment;
            // Marks the interchange open before anything is written, so `CheckComplete` sees it
            // until `Vt` clears the bit.
            openLevels |= InterchangeOpen;

            RiR target = writer.No();
            RiR source = No();

            // A value passes between a kind-1 `RsC` reader and an XML (2) or JSON (6) one. A
            // kind-1 source hands its `q()` to the target. A kind-1 target receives `xA()` from an
            // XML source or `g()` from a JSON source.
            if (source.OG() == 1)
            {
                RsC edifactSource = (RsC)source;
                if (target.OG() == 2)
                {
                    ((RiT)target).a(edifactSource.q());
                }
                else if (target.OG() == 6)
                {
                    ((Rsz)target).h(edifactSource.q());
                }
            }
            else if (target.OG() == 1)
            {
                RsC edifactTarget = (RsC)target;
                if (source.OG() == 2)
                {
                    RiT xmlSource = (RiT)source;
                    edifactTarget.a(xmlSource.xA());
                }
                else if (source.OG() == 6)
                {
                    Rsz jsonSource = (Rsz)source;
                    edifactTarget.a(jsonSource.g());
                }
            }

            // The listener hears about the interchange before anything is written for it.
            string data = source.VP(segment);
            B(segment.D(), data, parser.U());

            WriteInterchangeStart(segment);
        }

        public void Vt(iCN segment)
        {
            RiR reader = No();
            // A group that was opened on the caller's behalf (see `VN`) is closed first, with the
            // reader's `B()` tag, an empty control number and a count of 0.
            if ((alwaysOutputGroup && ((openLevels & GroupOpen) != 0)))
            {
                openLevels &= ~GroupOpen;
                a(reader.B(), "", 0, "");
                writer.AD(false);
            }
            currentSegment = segment;
            openLevels &= ~InterchangeOpen;

            String controlNumber = "";
            try
            {
                controlNumber = reader.VZ(segment);
            }
            catch (RBi)
            {
                // A missing control number is reported through `H` with code 10, at the position
                // one past the last element, and processing goes on with an empty value.
                H(10, "IX End Control Number is missing.", segment.h(), segment.D(), "000", "8", "1", segment.M() + 1, segment.AJ(segment.M() + 1), segment.Ap(segment.M() + 1));
            }

            h(segment.D(), controlNumber, parser.U());

            WriteInterchangeEnd(segment);
        }

        public void VW(iCN segment)
        {
            currentSegment = segment;

            // The group bit is set before the listener call and the write.
            openLevels |= GroupOpen;
            String controlNumber = No().Vd(segment);
            w(segment.D(), controlNumber, parser.U());
            WriteGroupStart(segment);
        }

        public void VA(iCN segment)
        {
            currentSegment = segment;
            openLevels &= ~GroupOpen;
            RiR reader = No();

            String controlNumber = "";
            try
            {
                controlNumber = reader.VZ(segment);
            }
            catch (RBi)
            {
                H(10, "GS End Control Number is missing.", segment.h(), segment.D(), "000", "8", "1", segment.M() + 1, segment.AJ(segment.M() + 1), segment.Ap(segment.M() + 1));
            }

            // The group trailer's control count is the converted value of its first element.
            a(segment.D(), controlNumber, GetControlCount(segment), parser.U());
            WriteGroupEnd(segment);
        }

        public void VN(iCN segment)
        {
            RiR reader = No();

            // With `AlwaysOutputFunctionalGroup` on and no group open, a group is opened under the
            // reader's `a()` tag with empty values, so each transaction sits inside a group in the
            // output.
            if ((alwaysOutputGroup && (openLevels & GroupOpen) == 0))
            {
                openLevels |= GroupOpen;
                w(reader.a(), "", "");
                writer.AD(true);
            }

            currentSegment = segment;
            openLevels |= TransactionOpen;

            // For a "UNH" segment the writer's value is first cleared, then set to component 3 of
            // element 1 when element 1 has at least four components.
            if ("UNH".Equals(segment.D()))
            {
                writer.D("");
                if (segment.M() >= 2)
                {
                    iBQ element = segment.s(1);
                    if (element.q() >= 4)
                    {
                        iBD component = element.U(3);
                        writer.D(component.s());
                    }
                }
            }

            // Control number and code both come from the input reader before the listener call and
            // the write.
            String controlNumber = reader.VS(segment);
            String code = reader.Vm(segment);
            B(segment.D(), controlNumber, code, parser.U());

            WriteTransactionStart(segment);
        }

        public void Vy(iCN segment)
        {
            currentSegment = segment;
            openLevels &= ~TransactionOpen;
            RiR reader = No();

            String controlNumber = "";
            try
            {
                controlNumber = reader.VZ(segment);
            }
            catch (RBi)
            {
                H(10, "TX End Control Number is missing.", segment.h(), segment.D(), "000", "8", "1", segment.M() + 1, segment.AJ(segment.M() + 1), segment.Ap(segment.M() + 1));
            }

            // The same first-element count as for groups is reported for transactions.
            L(segment.D(), controlNumber, GetControlCount(segment), parser.U());
            WriteTransactionEnd(segment);
        }

        public void Vr(string name)
        {
            // The listener is told first, then the writer. The name is pushed afterwards, so
            // segments inside the loop get a path that includes it.
            qY(name);
            WriteLoopStart(name);
            loopPath.Add(name);
        }

        public void OP()
        {
            En();
            WriteLoopEnd();

            // Pops the innermost loop name; this relies on start and end events arriving in nested
            // pairs.
            loopPath.ky(loopPath.T() - 1);
        }

        public void VO(iCN segment)
        {
            currentSegment = segment;
            // `currentSegment` is updated first, so `GetFieldValue` called from the listener sees
            // this segment.
            h(segment.D(), segment.f(), segment.e(), parser.U());
            WriteSegment(segment);
        }

        public void VE(string value)
        {
        }

        public void VQ(iCN segment)
        {
        }

        public void VW(RiR reader, string name)
        {
            // When no schema is known for the name, the listener is asked through the overridable
            // `VW(name, version)` and the lookup is retried. The result is passed to the parser
            // even if it is still null.
            RTf schema = X(name);

            if (schema == null)
            {
                VW(name, this.D());
                schema = X(name);
            }

            parser.c(schema);
        }

        public void Fr(byte[] data)
        {
            // Bytes go straight to the output stream when one is open. Otherwise they are decoded
            // with `writer.v()` and appended to `outputBuffer`, which `J` reads.
            if (outputStream != null)
            {
                try
                {
                    outputStream.PC(data);
                }
                catch (Exception)
                {
                    // The original exception is replaced by a fixed error 1000 message.
                    throw new RBi(1000, "Failed to write output data to output stream.");
                }
            }
            else
            {
                outputBuffer.f(RHz.IN(data, writer.v()));
            }
        }

        /// <summary>
        /// Each forwarding hook below does nothing when no listener was given.
        /// </summary>
        public override void FG(int level, string message)
        {
            if (this.listener != null)
            {
                this.listener.tb(level, message);
            }
        }
        public virtual void VW(string name, string version)
        {
            if (this.listener != null)
            {
                this.listener.tH(name, version);
            }
        }
        /// <summary>
        /// Line and column are dropped; the listener only receives the other eight values.
        /// </summary>
        public override void j(int code, string message, int segmentNumber, string segmentTag, string technicalCode, string segmentCode, string elementCode, int elementPosition, int line, int column)
        {
            if (this.listener != null)
            {
                this.listener.t(code, message, segmentNumber, segmentTag, technicalCode, segmentCode, elementCode, elementPosition);
            }
        }

        public virtual void O(int code, string message, int segmentNumber, string segmentTag, string segmentCode, string elementCode, int elementPosition)
        {
            if (this.listener != null)
            {
                // The technical code is always "000" on this path.
                this.listener.t(code, message, segmentNumber, segmentTag, "000", segmentCode, elementCode, elementPosition);
            }
        }

        public virtual void B(string tag, string data, string segment)
        {
            if (this.listener != null)
            {
                this.listener.CH(tag, data, segment);
            }
        }

        public virtual void w(string tag, string controlNumber, string segment)
        {
            if (this.listener != null)
            {
                this.listener.Cb(tag, controlNumber, segment);
            }
        }

        public virtual void B(string tag, string controlNumber, string code, string segment)
        {
            if (this.listener != null)
            {
                this.listener.FG(tag, controlNumber, code, segment);
            }
        }

        public virtual void qY(string name)
        {
            if (this.listener != null)
            {
                this.listener.FN(name);
            }
        }

        public virtual void En()
        {
            if (this.listener != null)
            {
                this.listener.y();
            }
        }

        public virtual void L(string tag, string controlNumber, int count, string segment)
        {
            if (this.listener != null)
            {
                this.listener.FS(tag, controlNumber, count, segment);
            }
        }

        public virtual void a(string tag, string controlNumber, int count, string segment)
        {
            if (this.listener != null)
            {
                this.listener.Fd(tag, controlNumber, count, segment);
            }
        }

        public virtual void h(string tag, string controlNumber, string segment)
        {
            if (this.listener != null)
            {
                this.listener.Ci(tag, controlNumber, segment);
            }
        }

        public virtual void h(string tag, string name, string loopName, string segment)
        {
            if (this.listener != null)
            {
                this.listener.Fm(tag, name, loopName, segment);
            }
        }

        /// <summary>
        /// When true, `EG` and the writers create or replace an existing output file; when false,
        /// `CreateOutputFile` refuses it.
        /// </summary>
        private bool overwrite;
        private int inputFormat;
        private int outputFormat;
        /// <summary>
        /// Null until a delimiter key is set through `QZ`; `customDelimiters` is true exactly when
        /// this holds a stored set.
        /// </summary>
        private Rsj delimiters;
        private bool includeFooters;
        private bool closeStreamAfterTranslate;
        private bool crossFieldValidation;
        private bool fieldDatatypeValidation;
        private bool expandQualifierValues;
        /// <summary>
        /// Index into the rule lists, or -1; it is only trusted after `EE` clamps it.
        /// </summary>
        private int selectedRule;
        private int ediStandard;
        private int outputOption;
        /// <summary>
        /// Mask of the `InterchangeOpen`, `GroupOpen` and `TransactionOpen` bits;
        /// `PrepareTranslation` clears it at the start of each run.
        /// </summary>
        private int openLevels;
        private string isaDelimiter;
        private bool customDelimiters;
        private bool useSchemaId;
        private bool preserveWhitespace;
        private bool allowShortIsa;
        private bool alwaysOutputGroup;
        private bool outputDelimitersAttr;
        private bool includeMeta;
        private bool includeNullAttr;
        /// <summary>
        /// Set around translation, schema export and rule saving; `CheckBusy` refuses to start a
        /// new run while it is true.
        /// </summary>
        private bool busy;
        private RRG parser;
        private iCO writer;
        /// <summary>
        /// The last segment handed to an event handler; `GetFieldValue` reads from it.
        /// </summary>
        private iCN currentSegment;
        private RCD inputStream;
        private RCD outputStream;
        private Rij listener;
        /// <summary>
        /// `protected internal`, so subclasses and the assembly can switch between external and
        /// internal format numbering.
        /// </summary>
        protected internal bool guu;
        private string inputData = "";
        private string inputFile = "";
        private RBx outputBuffer = new RBx();
        private string outputFile = "";
        /// <summary>
        /// Text of renaming rules saved by `Oa` with an empty file name, or set through `QZ`; `Oc`
        /// reads it when given no file name.
        /// </summary>
        private string renamingRulesData = "";
        private string inputEncoding = "ASCII";
        private string outputEncoding = "";
        private string ixMetaXml = "";
        private string gsMetaXml = "";
        private string txMetaXml = "";
        private string xmlNamespace = "http://www.nsoftware.com";
        /// <summary>
        /// Names of the currently open loops, outermost first, used by `GetLoopPath`.
        /// </summary>
        private RCi loopPath = new RCi();
        /// <summary>
        /// Rule names and values kept as parallel lists, so index i of one always pairs with index
        /// i of the other.
        /// </summary>
        private RCi ruleNames = new RCi();
        private RCi ruleValues = new RCi();
        /// <summary>
        /// Distinct data types found while building a schema, each emitted once at the end of
        /// `BuildSchema`.
        /// </summary>
        private RCi dataTypes = new RCi();
        /// <summary>
        /// Type names already defined in the current schema build, so each is written to
        /// `typeDefinitions` only once.
        /// </summary>
        private RCi declaredTypes = new RCi();
        private RBx typeDefinitions = new RBx();
   }
}
