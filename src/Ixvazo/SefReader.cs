/*
 * Reads SEF text line by line into a new SefFile. Lines starting with a dot select the current
 * section through GetSection. Every other non-blank line goes to ParseLine, which parses it
 * according to that section (the .INI line directly, the others through SchemaParser) and adds the
 * result to the matching SefFile collection. The section, the SefFile being built and the text
 * kind live in instance fields shared across these calls, so one reader runs one parse at a time.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// Reads a SEF file into a SefFile structure.
    /// </summary>
    internal sealed class SefReader : AtomBase
    {
        internal const int IniSection = 0;
        internal const int SetsSection = 1;
        internal const int SegsSection = 2;
        internal const int ComsSection = 3;
        internal const int ElmsSection = 4;
        internal const int CodesSection = 5;
        internal const int TextSection = 6;
        internal const int UnknownSection = 7;

        private SefFile sefFile;
        /// <summary>
        /// Stays at -1 until the first section header; ParseLine matches no branch for -1 or for
        /// the unknown section 7, so those lines are skipped.
        /// </summary>
        private int section = -1;
        private int textKind;

        public SefReader()
        {
            section = -1;
            this.textKind = -1;
        }

        //--------------------------------------------------- ReadFile
        // Parse an internal SEF file.

        public SefFile ReadFile(string path)
        {
            System.IO.TextReader reader = new System.IO.StreamReader(new FileInputStream(path));
            return Parse(reader, true);
        }

        public SefFile ReadStream(ByteStream2 stream)
        {
            // Passes false so Parse leaves the reader, and with it the caller's stream, open;
            // ReadFile passes true because it opened the file itself.
            System.IO.TextReader reader = new System.IO.StreamReader(stream);
            return Parse(reader, false);
        }

        private SefFile Parse(System.IO.TextReader reader, bool closeReader)
        {
            int lineNumber = 0;
            try
            {
                string line = null;
                section = -1;
                sefFile = new SefFile();
                while ((line = reader.ReadLine()) != null)
                {
                    // Counts every line, blank ones and section headers included, so error
                    // messages report the physical line in the source.
                    lineNumber++;
                    if (line.StartsWith(".", System.StringComparison.Ordinal))
                    {
                        section = this.GetSection(line);
                    }
                    else if (line.Trim().Length > 0)
                    {
                        ParseLine(line, lineNumber);
                    }
                }
            }
            catch (PgpException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                // Any other failure, such as an index error in ParseIni, is wrapped with code 1000
                // and the current line number; a PgpException from the parser is rethrown
                // unchanged.
                throw new PgpException(1000, "Error while parsing SEF file at line " + lineNumber + ": " + PgpException.GetMessage(ex));
            }
            finally
            {
                if ((reader != null) && closeReader)
                {
                    reader.Close();
                }
            }
            return this.sefFile;
        }

        private int GetSection(string line)
        {
            int end = line.IndexOf(' ');
            if (end < 0)
            {
                end = line.Length;
            }
            // Uppercasing makes header matching case-insensitive; the numbers returned below equal
            // the section constants declared above.
            string header = StringHelper.Substring(line, 1, end).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            if (header.Equals("INI"))
                return 0;
            else if (header.Equals("SETS"))
                return 1;
            else if (header.Equals("SEGS"))
                return 2;
            else if (header.Equals("COMS"))
                return 3;
            else if (header.Equals("ELMS"))
                return 4;
            else if (header.Equals("CODES"))
                return 5;
            else if (header.StartsWith("TEXT", System.StringComparison.Ordinal))
            {
                // A TEXT header sets textKind from its ending: SETS 0, SEGS 1, COMS 2, ELMS 3. Any
                // other ending returns the unknown section 7 and leaves textKind unchanged.
                if (header.EndsWith("SETS", System.StringComparison.Ordinal))
                {
                    this.textKind = 0;
                }
                else if (header.EndsWith("SEGS", System.StringComparison.Ordinal))
                {
                    this.textKind = 1;
                }
                else if (header.EndsWith("COMS", System.StringComparison.Ordinal))
                {
                    this.textKind = 2;
                }
                else if (header.EndsWith("ELMS", System.StringComparison.Ordinal))
                {
                    this.textKind = 3;
                }
                else
                {
                    return 7;
                }
                return 6;
            }
            return 7;
        }
        private void ParseLine(string line, int lineNumber)
        {
            SegmentReader segmentReader = new SegmentReader(line, lineNumber);
            if (section == 0)
            {
                this.ParseIni(line);
            }
            else if (section == 1)
            {
                this.sefFile.AddElement(SchemaParser.ReadSetDefinition(segmentReader));
            }
            else if (section == 2)
            {
                this.sefFile.AddField(SchemaParser.ReadCompositeSet(segmentReader));
            }
            else if (section == 3)
            {
                this.sefFile.AddSet(SchemaParser.ReadCompositeDefinition(segmentReader));
            }
            else if (section == 4)
            {
                this.sefFile.AddElementInfo(SchemaParser.ReadElementDefinition(segmentReader));
            }
            else if (section == 5)
            {
                this.sefFile.AddSegment(SchemaParser.ReadSegmentDefinition(segmentReader));
            }
            else if (section == 6)
            {
                // textKind comes from the most recent TEXT header, and Parse does not reset it.
                this.sefFile.AddRule(SchemaParser.ReadTextFunction(segmentReader, this.textKind));
            }
        }

        private void ParseIni(string line)
        {
            string[] parts = StringHelper.Split(line, ",", true, true);
            this.sefFile.SetTitle(parts[0].Trim());
            // SetFormType must run before ParseName, which reads the form type. A line with fewer
            // than four comma-separated parts throws here, and Parse reports it with the line
            // number.
            this.sefFile.SetFormType(parts[3].Trim());
            this.sefFile.ParseName(parts[2].Trim());
        }
    }
}
