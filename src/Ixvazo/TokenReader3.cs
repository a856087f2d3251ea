/*
 * Splits records-definition text into tokens that RecordDefinitionParser pulls one at a time with
 * ReadToken and checks with IsToken, RequireToken and ExpectToken. A token is one of three things:
 * a run of characters that IsDelimiter rejects, a single other non-whitespace character, or the
 * text between single quotes with the quotes dropped. PeekChar and ReadChar share one character of
 * lookahead in peeked and keep the line and column counters. Once end of input is seen,
 * endOfStream never resets, so ReadToken keeps returning null. Every parse error reports the
 * current line and column.
 */
using System;
using System.IO;

namespace Ixvazo {

    /**
     * Splits a records definition text into tokens: words, single delimiter
     * characters and single-quoted strings. Tracks line and column for errors.
     */
    internal sealed class TokenReader3 : AtomBase {
        private TextReader reader;
        private int column;
        private int line;
        private bool endOfStream;
        /// <summary>
        /// '\0' means no character is waiting; PeekChar fills it and ReadChar hands it out and
        /// clears it.
        /// </summary>
        private char peeked;

        public TokenReader3() {
            // Column starts at -1 because ReadChar increments before returning, so the first
            // character read is column 0.
            column = -1;
            line = 1;
            endOfStream = false;
            peeked = '\0';
        }

        public TokenReader3(String text) {
            reader = new StringReader(text);
            column = -1;
            line = 1;
            endOfStream = false;
            peeked = '\0';
        }

        public TokenReader3(ByteStream2 stream) {
            reader = new StreamReader((Stream)stream);
            column = -1;
            line = 1;
            endOfStream = false;
            peeked = '\0';
        }

        public void Close() {
            if (reader == null) {
                return;
            }
            try {
                reader.Close();
            } catch (IOException) {
                // Nothing more can be done while closing
            }
            // With the reader cleared, a second Close returns at once.
            reader = null;
        }

        /**
         * Read the next token; it must be present.
         */
        public String ReadRequiredToken(String what) {
            // Unlike ReadToken, end of input here becomes a "Premature end of file while parsing
            // <what>" error instead of a null result.
            String token = ReadToken();
            RequireToken(token, what);
            return token;
        }

        /**
         * Read the next token, or null at the end of the input.
         */
        public String ReadToken() {
            try {
                if (this.IsEndOfStream()) {
                    return null;
                }
                // The end check is repeated after skipping whitespace, so trailing blanks give
                // null rather than an empty token.
                this.SkipWhitespace();
                if (this.IsEndOfStream()) {
                    return null;
                }
                char first = this.ReadChar();
                // A quoted string has no escape and ends at the next single quote; '' yields "",
                // which RequireToken and ExpectToken then treat as missing.
                if (first == '\'') {
                    return this.ReadQuotedString();
                }
                return ReadWord(first);
            } catch (IOException e) {
                throw new PgpException(e);
            }
        }

        public void SkipWhitespace() {
            while (!this.IsEndOfStream()) {
                char next = PeekChar();
                if (this.IsEndOfStream() || !Hl7Utilities.IsWhiteSpaceChar(next)) {
                    break;
                }
                this.ReadChar();
            }
        }

        public bool IsDelimiter(char c) {
            // Any other character, such as '[', ',' or ':', becomes a one-character token in
            // ReadWord.
            bool wordChar = Hl7Utilities.IsLetterChar(c) || Hl7Utilities.IsDigitChar(c) || c == '.';
            return !wordChar;
        }

        public bool IsToken(String token, String expected) {
            // Null or empty never matches; otherwise case is ignored, so "ID" matches "id".
            if (Hl7Utilities.IsNullOrEmpty(token)) {
                return false;
            }
            return StringHelper.EqualsIgnoreCase(token, expected);
        }

        public bool IsEndOfStream() {
            return endOfStream;
        }

        public void RequireToken(String token, String what) {
            if (Hl7Utilities.IsNullOrEmpty(token)) {
                this.ThrowPrematureEnd(what);
            }
        }

        public void ExpectToken(String token, String expected) {
            // A null token is reported as premature end before any comparison, so a missing token
            // and a wrong one give different messages.
            if (Hl7Utilities.IsNullOrEmpty(token)) {
                this.ThrowPrematureEnd(expected);
            }
            if (!StringHelper.EqualsIgnoreCase(token, expected)) {
                this.ThrowExpected(expected, token);
            }
        }

        private String ReadQuotedString() {
            String text = "";
            while (true) {
                char next = this.ReadChar();
                // ReadChar returns '\0' at end of input, so the end flag, not the character,
                // detects an unterminated string.
                if (this.IsEndOfStream()) {
                    this.ThrowPrematureEnd("quoted string");
                }
                if (next == '\'') {
                    break;
                }
                text += next.ToString();
            }
            return text;
        }

        private String ReadWord(char first) {
            String word = first.ToString();
            if (IsDelimiter(first)) {
                return word;
            }
            while (true) {
                char next = PeekChar();
                // The character that ends the word stays in peeked, so "ID:" gives "ID" now and
                // ":" on the next call.
                if (this.IsEndOfStream() || Hl7Utilities.IsWhiteSpaceChar(next) || IsDelimiter(next)) {
                    break;
                }
                word += next.ToString();
                this.ReadChar();
            }
            return word;
        }

        private char PeekChar() {
            // A pending lookahead is returned again without reading, so repeated peeks do not
            // advance the input.
            if (peeked != 0) {
                return peeked;
            }
            int read = reader.Read();
            if (read < 0) {
                endOfStream = true;
                return '\0';
            }
            // A newline bumps the line when it is first taken from the reader, by peek or read, so
            // it is counted once.
            if (read == '\n') {
                line++;
                column = -1;
            }
            peeked = (char)read;
            return peeked;
        }

        private char ReadChar() {
            char pending = peeked;
            peeked = '\0';
            // A peeked character was already counted for lines, so only the column moves here;
            // after a newline it goes from -1 to 0.
            if (pending != 0) {
                column++;
                return pending;
            }
            if (endOfStream) {
                return '\0';
            }
            int read = reader.Read();
            if (read < 0) {
                endOfStream = true;
                return '\0';
            }
            if (read == '\n') {
                line++;
                column = -1;
            }
            column++;
            return (char)read;
        }

        private void ThrowExpected(String expected, String found) {
            this.ThrowParseError("Expected '" + expected + "' but found '" + found + "'.");
        }

        private void ThrowPrematureEnd(String what) {
            this.ThrowParseError("Premature end of file while parsing " + what + ".");
        }

        private void ThrowParseError(String message) {
            // The position is where the reader stands after the offending token, not where that
            // token began.
            message = message + " Line " + line.ToString() + ", Column " + column.ToString() + ".";
            throw Hl7Utilities.SchemaValidationError(message);
        }
    }
}
