/*
 * Turns key and certificate input into entries of a CertificateStore2, and checks server
 * certificates. ImportKeyMaterial is the entry point. It may first replace short input with the
 * contents of a file the input names. It then tries ParsePemBlocks, and when no PEM block is found
 * it falls back, in a fixed order, through binary ASN.1 formats, XML, PPK, JWK and SSH public key
 * forms, stopping at the first that succeeds. ParsePemBlocks walks the text line by line with a
 * small state machine and calls UnwrapPemBlock to split a one-line block into lines before
 * starting over. Results leave through one-element arrays that callers allocate and read after the
 * call. VerifyServerCertificate combines validity, chain, revocation, host name and signature
 * algorithm checks into one numeric result.
 */
using System;
using System.Collections;
using System.Net;
using System.IO;

namespace Ixvazo
{
    internal sealed partial class CertificateEncoding
    {
        /// <summary>
        /// Removes the PEM prefix and sufix.
        /// </summary>
        public static string UnwrapPemBlock(string text)
        {
            // Rebuilds a PEM block as three lines: the header up to its closing dashes, the text
            // between header and footer, and the footer. Any structural mismatch returns an empty
            // string instead of throwing.
            TextBuffer2 result = new TextBuffer2();
            // Trimming first lets the checks below rely on the dashes being the first and last
            // characters of the text.
            text = text.Trim();
            // - and whitespaces
            if (!text.StartsWith("----", StringComparison.Ordinal))
            {
                // error
                return "";
            }

            // The search starts at index 4 so the opening dashes aren't found again. For
            // "-----BEGIN X-----" the first match is at 12, where the closing dashes begin,
            // because index 4 is followed by "BEGI" and is not a four-dash run.
            int headerEnd = text.IndexOf("----", 4, StringComparison.Ordinal);
            if (headerEnd < 0)
            {
                // error
                return "";
            }

            // Continuing the example, headerEnd becomes 16. The label taken from "-----BEGIN
            // X----" has dashes and tabs turned into spaces, BEGIN dropped and is trimmed, giving
            // "X".
            headerEnd = headerEnd + 4;
            string label = StringHelper.Substring(text, 0, headerEnd).Replace('-', ' ').Replace('\t', ' ').Replace("BEGIN", "").Trim();
            // A five-dash header still has one dash left after the four that matched, so headerEnd
            // moves to 17 and the whole "-----BEGIN X-----" becomes the first line.
            if (headerEnd < text.Length && text[headerEnd] == '-')
                headerEnd = headerEnd + 1;

            result.AppendText(StringHelper.Substring(text, 0, headerEnd)).AppendText("\r\n");
            // The footer search starts after the header, so the next four-dash run marks the
            // footer. The base64 alphabet has no dash, so a body of base64 text can't produce an
            // early match.
            int footerStart = text.IndexOf("----", headerEnd, StringComparison.Ordinal);
            if (footerStart < 0)
            {
                // error
                return "";
            }

            result.AppendText(StringHelper.Substring(text, headerEnd, footerStart)).AppendText("\r\n");
            // The footer is everything from its first dash to the end of the text. Any text after
            // the first block therefore stays in it and takes part in the label comparison below.
            string footer = StringHelper.Substring(text, footerStart);
            if (!footer.EndsWith("----", StringComparison.Ordinal))
            {
                // error
                return "";
            }

            // The footer label is cleaned the same way as the header label, with END removed
            // instead of BEGIN, and must equal it exactly. "-----END X-----" gives "X" and matches
            // the header above.
            if (!label.Equals(footer.Replace('-', ' ').Replace('\t', ' ').Replace("END", "").Trim()))
            {
                // error
                return "";
            }

            result.AppendText(footer);
            // The rebuilt block goes back to ParsePemBlocks, which parses it again from position
            // 0.
            return result.ToText();
        }
        /// <summary>
        /// Parses the PEM blocks of the text into their tags, headers and decoded data.
        /// </summary>
        public static bool ParsePemBlocks(string text, ObjectList tags, ObjectList headers, ObjectList payloads)
        {
            // State values: 0 looks for a dashed begin line, 1 checks it and takes the tag, 2
            // peeks at the first content line, 3 collects encapsulated headers, and 4 collects
            // base64 data and checks the footer. ParseDoneState reformats a block written on one
            // line. pos moves forward only through ReadLine, except when ParseDoneState replaces
            // the text and resets it.
            int pos = 0;
            int length = text.Length;
            int state = 0;
            string tag = "";

            Hashtable headerValues = null;
            byte[] payload = null;
            // A one-element array lets ReadLine hand back the line it read while its return value
            // gives the new position.
            string[] line = new string[] { "" };
            // Holds the exact opening dash run of the current block, so the footer must use the
            // same four or five dashes.
            string dashes = "";
            // Any state that sets error ends the loop at the check after the switch. Blocks stored
            // before that point stay in the output lists.
            string error = null;

            TextBuffer buffer = null;
            while (pos < length)
            {
                switch (state)
                {
                    // getting before
                    case 0:
                        {
                            // find known start label
                            tag = "";
                            // Reset for each block so a previous block's tag and dash count never
                            // carry into the next one.
                            dashes = "";
                            pos = CertificateEncoding.SkipWhitespace(text, pos);
                            // get one line
                            pos = CertificateEncoding.ReadLine(text, pos, line);

                            // Trimming lets whitespace around a dashed line pass the start and end
                            // checks.
                            line[0] = line[0].Trim();
                            // Lines not wrapped in dashes are skipped, so text before, between or
                            // after blocks is ignored. The loop comes back to this state with pos
                            // already past the skipped line.
                            if (!line[0].StartsWith("----", StringComparison.Ordinal) || !line[0].EndsWith("----", StringComparison.Ordinal))
                                break;

                            {
                                // When the dashed line was the last line of the text, as when a
                                // whole block sits on one line, the block can't be read line by
                                // line. The text goes to the reformatting state and parsing
                                // restarts at position 0.
                                if (pos == text.Length)
                                {
                                    pos = 0;
                                    state = CertificateEncoding.ParseDoneState;
                                    break;
                                }

                                // The begin line stays in line[0] for state 1, which reads it
                                // without consuming more input.
                                state = 1;
                                break;
                            }
                        }
                    case 1:
                        {
                            // parse begin block
                            string beginLine = line[0];
                            int i;
                            // Counts the leading dashes. "-----BEGIN CERTIFICATE-----" gives five.
                            for (i = 0; i < beginLine.Length; i++)
                            {
                                if (beginLine[i] != '-') break;
                                dashes = dashes + beginLine[i].ToString();
                            }

                            // Only four or five leading dashes are accepted, and the line must end
                            // with the same run. This keeps the footer check in state 4 symmetric
                            // with the header.
                            if (dashes.Length == 4 || dashes.Length == 5)
                            {
                                if (beginLine.EndsWith(dashes, StringComparison.Ordinal))
                                {
                                    // Strips the dash runs from both ends, then takes everything
                                    // after "BEGIN " as the tag. The example above yields
                                    // "CERTIFICATE".
                                    beginLine = StringHelper.Substring(beginLine, dashes.Length, beginLine.Length - dashes.Length).Trim();
                                    if (beginLine.StartsWith("BEGIN ", StringComparison.Ordinal))
                                    {
                                        tag = StringHelper.Substring(beginLine, "BEGIN ".Length).Trim();
                                        state = 2;
                                        break;
                                    }
                                }
                            }


                            // Reached when the dash count, the closing dashes or the BEGIN keyword
                            // don't fit. Parsing stops here.
                            error = "Invalid begin: " + beginLine;
                            break;
                        }
                    case 2:
                        {
                            // get tags and data, the line is read again by the next state
                            CertificateEncoding.ReadLine(text, pos, line);
                            line[0] = line[0].Trim();
                            // A fresh buffer for each block gathers header lines first and base64
                            // data afterwards. headerValues stays null for blocks without headers,
                            // and that null is what gets stored for them.
                            buffer = new TextBuffer();
                            headerValues = null;

                            // A block whose first line is already base64 has no headers and goes
                            // straight to data collection.
                            if (CertificateEncoding.IsBase64String(line[0]))
                            {
                                state = 4;
                                break;
                            }

                            // start with tags
                            if (line[0].Contains(":"))
                            {
                                state = 3;
                                break;
                            }

                            error = "Invalid PEM line: " + line[0];
                            break;
                        }
                    case 3:
                        {
                            // we are in tags now
                            // tag: value | data
                            pos = CertificateEncoding.ReadLine(text, pos, line);
                            line[0] = line[0].Trim();

                            // empty line, next should be data
                            if (line[0].Length == 0)
                            {
                                headerValues = CertificateEncoding.ParseKeyHeaders(buffer.GetText());
                                buffer.Clear();
                                state = 4;
                                break;
                            }

                            // if data
                            if (!buffer.EndsWith("\\") && CertificateEncoding.IsBase64String(line[0]))
                            {
                                headerValues = CertificateEncoding.ParseKeyHeaders(buffer.GetText());
                                // one more row
                                buffer.SetText(line[0]);
                                state = 4;
                                break;
                            }

                            // Header lines are joined with CRLF so ParseKeyHeaders sees them as
                            // separate lines. The first line gets no leading break.
                            if (buffer.GetLength() > 0)
                            {
                                buffer.Add("\r\n");
                            }

                            buffer.Add(line[0]);
                            break;
                        }
                    case 4:
                        {
                            // there could be more data lines or footer
                            pos = CertificateEncoding.ReadLine(text, pos, line);
                            line[0] = line[0].Trim();

                            // Base64 lines are appended without separators, so the buffer holds
                            // one continuous base64 string.
                            if (CertificateEncoding.IsBase64String(line[0]))
                            {
                                // more data
                                buffer.Add(line[0]);
                                break;
                            }

                            // The payload is decoded as soon as a non-base64 line appears, before
                            // that line is checked as a footer.
                            payload = StringHelper.DecodeBase64(buffer.ToString());

                            // should be footer
                            string endLine = line[0];
                            // The footer must use the same dash run as the begin line and name the
                            // same tag. "-----END CERTIFICATE-----" closes a block begun with
                            // "-----BEGIN CERTIFICATE-----", but not one begun with four dashes.
                            if (endLine.StartsWith(dashes, StringComparison.Ordinal) && endLine.EndsWith(dashes, StringComparison.Ordinal))
                            {
                                // Stripping the dashes from both ends leaves "END CERTIFICATE" for
                                // the comparison with "END " plus the tag.
                                endLine = StringHelper.Substring(endLine, dashes.Length, endLine.Length - dashes.Length).Trim();

                                if (endLine.Equals("END " + tag))
                                {
                                    // The three lists are filled in step, so index i in each
                                    // refers to the same block. ReadPemPayload and
                                    // ImportKeyMaterial read them by that shared index.
                                    tags.Add(tag);
                                    headers.Add(headerValues);
                                    payloads.Add(payload);
                                    // and search for next block
                                    state = 0;
                                    break;
                                }
                            }

                            // A non-base64 line that isn't the matching footer ends parsing.
                            error = "Invalid end: " + endLine;
                            break;
                        }

                    case CertificateEncoding.ParseDoneState:
                        {
                            // The one-line block is split into header, body and footer lines and
                            // scanned from the start. If UnwrapPemBlock rejects it, the text
                            // becomes empty and the loop ends.
                            text = UnwrapPemBlock(text);
                            pos = 0;
                            length = text.Length;
                            state = 0;
                            break;
                        }
                }

                // error occured
                if (error != null)
                {
                    break;
                }
            }

            // Success means at least one complete block is in the lists. An error after earlier
            // blocks still returns true. The lists are appended to, not cleared, so entries
            // already in them count as well.
            return tags.GetCount() > 0;
        }
        /// <summary>
        /// Decodes raw PEM object.
        /// </summary>
        public static byte[] ReadPemPayload(string text, string tag)
        {
            // A plain substring test skips parsing when the text can't hold a block with this tag.
            if (text.Contains("BEGIN " + tag) && text.Contains("END " + tag))
            {
                ObjectList tags = new ObjectList();
                ObjectList headers = new ObjectList();
                ObjectList payloads = new ObjectList();

                // ParsePemBlocks returns false only when no block at all was stored.
                if (!ParsePemBlocks(text, tags, headers, payloads))
                {
                    return null;
                }

                int i;
                // The first block whose tag equals the requested one wins, and later blocks with
                // the same tag are never returned. Null results when no tag matches.
                for (i = 0; i < tags.GetCount(); i++)
                {
                    if (tag.Equals(tags.Get(i)))
                    {
                        return (byte[])payloads.Get(i);
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Parses a given PuTTY key file.
        /// </summary>
        public static bool ParsePpkHeaders(string text, Hashtable headers, Hashtable blocks)
        {
            // Each line with a colon is split at its first colon into a trimmed name and value and
            // stored in headers. Lines without a colon are skipped. The Public-Lines and
            // Private-Lines values say how many following lines form each data block.
            int pos = 0;
            int length = text.Length;

            string[] line = new string[] { "" };
            {
                while (pos < length)
                {
                    pos = CertificateEncoding.ReadLine(text, pos, line);
                    line[0] = line[0].Trim();

                    if (line[0].Contains(":"))
                    {
                        int colon = line[0].IndexOf(":", StringComparison.Ordinal);
                        string name = line[0].Substring(0, colon).Trim();
                        string value = line[0].Substring(colon + 1).Trim();

                        DictionaryHelper.SetValue(headers, name, value);

                        // int.Parse throws on a value that isn't a number, and that exception
                        // leaves this method. The next N lines are trimmed and joined without
                        // separators into blocks["Public"], and pos moves past them so they aren't
                        // read as headers.
                        if (name.Equals("Public-Lines"))
                        {
                            int publicLineCount = int.Parse(value);
                            string publicData = "";

                            int i;
                            for (i = 0; i < publicLineCount; i++)
                            {
                                pos = CertificateEncoding.ReadLine(text, pos, line);
                                line[0] = line[0].Trim();
                                publicData = publicData + line[0];
                            }

                            DictionaryHelper.SetValue(blocks, "Public", publicData);
                        }

                        // Same as the public block: the counted lines are read, joined and stored
                        // under "Private", and pos moves past them.
                        if (name.Equals("Private-Lines"))
                        {
                            int privateLineCount = int.Parse(value);
                            string privateData = "";

                            int j;
                            for (j = 0; j < privateLineCount; j++)
                            {
                                pos = CertificateEncoding.ReadLine(text, pos, line);
                                line[0] = line[0].Trim();
                                privateData = privateData + line[0];
                            }

                            DictionaryHelper.SetValue(blocks, "Private", privateData);
                        }
                    }
                }
            }

            // Version 3 files must carry the five common headers and a known key type. They also
            // need either no encryption, or aes256-cbc together with every Argon2 key derivation
            // header. Any other encryption value falls through to false.
            if (headers.ContainsKey("PuTTY-User-Key-File-3"))
            {
                if (!headers.ContainsKey("Encryption") || !headers.ContainsKey("Comment")
                    || !headers.ContainsKey("Public-Lines") || !headers.ContainsKey("Private-Lines")
                    || !headers.ContainsKey("Private-MAC"))
                {
                    return false;
                }

                // The cast relies on the loop above storing every header value as a string.
                string keyType = (string)(DictionaryHelper.Get(headers, "PuTTY-User-Key-File-3"));
                if (!keyType.Equals("ssh-rsa") && !keyType.Equals("ssh-dsa") && !keyType.Equals(CertificateEncoding.DssKeyName) && !keyType.Equals("ssh-ed25519") && !keyType.Equals("ssh-ed448") && !keyType.Equals(CertificateEncoding.EcdsaP256Name) && !keyType.Equals(CertificateEncoding.EcdsaP384Name) && !keyType.Equals("ecdsa-sha2-nistp521"))
                {
                    return false;
                }

                string encryption = (string)(DictionaryHelper.Get(headers, "Encryption"));
                // aes256-cbc needs all five key derivation headers to be present; their values are
                // not checked here.
                if (encryption.Equals("aes256-cbc"))
                {
                    return headers.ContainsKey("Key-Derivation") && headers.ContainsKey("Argon2-Memory") && headers.ContainsKey("Argon2-Passes") && headers.ContainsKey("Argon2-Parallelism") && headers.ContainsKey("Argon2-Salt");
                }

                if (encryption.Equals("none"))
                {
                    return true;
                }
            }
            else if (headers.ContainsKey("PuTTY-User-Key-File-1") || headers.ContainsKey("PuTTY-User-Key-File-2"))
            {
                // Versions 1 and 2 need the same five headers but no Argon2 settings, and accept
                // aes256-cbc or none as encryption.
                if (!headers.ContainsKey("Encryption") || !headers.ContainsKey("Comment")
                    || !headers.ContainsKey("Public-Lines") || !headers.ContainsKey("Private-Lines")
                    || !headers.ContainsKey("Private-MAC"))
                {
                    return false;
                }

                // When both version 1 and version 2 headers appear, the version 1 key type is the
                // one checked.
                string oldKeyType = headers.ContainsKey("PuTTY-User-Key-File-1") ?
                    (string)(DictionaryHelper.Get(headers, "PuTTY-User-Key-File-1")) :
                    (string)(DictionaryHelper.Get(headers, "PuTTY-User-Key-File-2"));

                if (!oldKeyType.Equals("ssh-rsa") && !oldKeyType.Equals("ssh-dsa") && !oldKeyType.Equals(CertificateEncoding.DssKeyName) && !oldKeyType.Equals("ssh-ed25519") && !oldKeyType.Equals("ssh-ed448") && !oldKeyType.Equals(CertificateEncoding.EcdsaP256Name) && !oldKeyType.Equals(CertificateEncoding.EcdsaP384Name) && !oldKeyType.Equals("ecdsa-sha2-nistp521"))
                {
                    return false;
                }

                string oldEncryption = (string)(DictionaryHelper.Get(headers, "Encryption"));
                if (oldEncryption.Equals("aes256-cbc") || oldEncryption.Equals("none"))
                {
                    return true;
                }
            }

            // Reached when no recognized version header exists or the encryption name is not
            // accepted.
            return false;
        }
        /// <summary>
        /// Reads external (input or import) data.
        /// </summary>
        public static void ImportRawData(CertificateStore2 store, byte[] data, string password)
        {
            // Same import without a log and without the one-element result arrays.
            ImportKeyMaterial(store, data, password, null, null, null);
        }
        /// <summary>
        /// Reads external (input or import) data.
        /// </summary>
        public static void ImportKeyMaterial(CertificateStore2 store, byte[] data, string password, TextBuffer log, bool[] fromFile, int[] format)
        {
            // The store is emptied first, so each call replaces its contents. This also applies to
            // the nested call made below for a certificate and key pair.
            store.Reset();
            // isInline picks which code of each format pair goes into format[0]. It becomes false
            // only when the data named an existing file.
            bool isInline = true;
            // fromFile and format are optional one-element arrays used as out values. They are
            // reset here, so an import that finds nothing leaves false and 0 in them.
            if (fromFile != null)
            {
                fromFile[0] = false;
            }

            if (format != null)
            {
                format[0] = 0;
            }

            // In case of short input data, we treat them as probable file names
            if (data.Length < 1024)
            {
                // Input under 1024 bytes is tried as a UTF-8 file name. If no such file exists,
                // the bytes are used as the content itself.
                string fileName = StringHelper.DecodeUtf8(data);
                if (new FilePath(fileName).Exists())
                {
                    if (log != null)
                    {
                        log.Add("Input data is in file format.\r\n");
                    }

                    // From here on, data holds the file contents, and every later parser works on
                    // them.
                    data = ReadFileBytes2(fileName);

                    if (fromFile != null)
                    {
                        fromFile[0] = true;
                    }

                    isInline = false;
                }
            }

            // text feeds the PEM, XML, PPK, JWK and OpenSSH line parsers. data feeds the binary
            // parsers and the final SSH blob attempt.
            string text = StringHelper.ToText(data);
            ObjectList xmlCertificates = new ObjectList();
            ObjectList xmlKeys = new ObjectList();
            ObjectList tags = new ObjectList();
            ObjectList headers = new ObjectList();
            ObjectList payloads = new ObjectList();

            // PEM takes priority. If at least one block parses, the method handles the blocks and
            // returns, and no other format is tried, even when no tag is recognized. No exception
            // is caught in this branch, so a block that fails to load ends the import with that
            // exception, leaving the entries added before it.
            if (ParsePemBlocks(text, tags, headers, payloads))
            {
                if (log != null)
                {
                    log.Add("Parsed PEM input data successfully.\r\n");
                }

                CertificateWrapper lastCertificate = null;
                KeyContainer lastPrivateKey = null;
                int i;
                // Each block gets its own KeyContainer. format[0] is overwritten by each
                // recognized block, so the last one decides the reported format.
                for (i = 0; i < tags.GetCount(); i++)
                {
                    KeyContainer key = new KeyContainer();
                    string tag = (string)(tags.Get(i));
                    Hashtable header = (Hashtable)(headers.Get(i));
                    byte[] payload = (byte[])(payloads.Get(i));
                    if (log != null)
                    {
                        log.Add("current tag: " + tag + "\r\n");
                    }

                    if (tag.Equals("PKCS7"))
                    {
                        Pkcs7Container pkcs7 = new Pkcs7Container();
                        pkcs7.Load(payload);
                        if (format != null)
                        {
                            // PKCS7 blocks report the same named constant pair as DER PKCS7 input
                            // below. They store the whole input data as raw bytes, not just this
                            // block's payload.
                            format[0] = (isInline) ? CertificateEncoding.HeaderLengthOffset : CertificateEncoding.ElementTagRsa;
                        }

                        StoreEntry2 entry = new StoreEntry2();
                        entry.CertificateChainEntry = pkcs7;
                        entry.RawBytes = data;
                        store.AddEntry(entry);
                    }
                    else if (tag.Equals("CERTIFICATE"))
                    {
                        // The certificate entry keeps a freshly PEM-encoded copy of the payload as
                        // its raw bytes. GetFormatName maps 7 and 6 to PEM.
                        CertificateWrapper certificate = new CertificateWrapper(payload);
                        if (format != null)
                        {
                            format[0] = (isInline) ? 7 : 6;
                        }

                        StoreEntry2 entry = new StoreEntry2();
                        entry.CertificateEntry = certificate;
                        entry.RawBytes = StringHelper.PemEncode(payload, "CERTIFICATE");
                        store.AddEntry(entry);

                        // Remembered for the certificate and private key pairing after the loop.
                        lastCertificate = certificate;
                    }
                    else if (tag.Equals("SSH2 ENCRYPTED PRIVATE KEY"))
                    {
                        LoadSshEncryptedKey(key, payload, password);
                        if (format != null)
                        {
                            format[0] = (isInline) ? 7 : 6;
                        }

                        StoreEntry2 entry = new StoreEntry2();
                        entry.Key = key;
                        // Key entries store as raw bytes the key re-exported through ExportPkcs8,
                        // with its hex text turned back into bytes, whatever format the key came
                        // in.
                        entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                        store.AddEntry(entry);
                    }
                    else if (tag.Equals("SSH2 PUBLIC KEY"))
                    {
                        LoadSshPublicKeyBlob(key, payload);
                        if (format != null)
                        {
                            format[0] = (isInline) ? 7 : 6;
                        }

                        StoreEntry2 entry = new StoreEntry2();
                        entry.Key = key;
                        entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                        store.AddEntry(entry);
                    }
                    else if (tag.Equals("OPENSSH PRIVATE KEY"))
                    {
                        LoadOpenSshPrivateKeyV1(key, payload, password);
                        if (format != null)
                        {
                            format[0] = (isInline) ? 7 : 6;
                        }

                        StoreEntry2 entry = new StoreEntry2();
                        entry.Key = key;
                        entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                        store.AddEntry(entry);
                    }
                    else if (tag.Equals("ENCRYPTED PRIVATE KEY") || tag.Equals("PRIVATE KEY"))
                    {
                        // The flag tells the decoder whether the block is the encrypted form, so
                        // both tags share one loader and the password is passed either way.
                        DecodePkcs8PrivateKey(key, payload, false, tag.Equals("ENCRYPTED PRIVATE KEY"), password);
                        if (format != null)
                        {
                            format[0] = (isInline) ? 7 : 6;
                        }

                        StoreEntry2 entry = new StoreEntry2();
                        entry.Key = key;
                        entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                        store.AddEntry(entry);
                        // PKCS8, RSA, DSA and EC private key blocks set lastPrivateKey. The SSH2
                        // and OpenSSH private key blocks don't, so they never take part in the
                        // pairing.
                        lastPrivateKey = key;
                    }
                    else if (tag.Equals("PUBLIC KEY"))
                    {
                        // LoadPublicPem takes PEM text, so the decoded payload is wrapped as PEM
                        // again and converted to a string before loading.
                        LoadPublicPem(key, StringHelper.ToText(StringHelper.PemEncode(payload, "PUBLIC KEY")));
                        if (format != null)
                        {
                            format[0] = (isInline) ? 7 : 6;
                        }

                        StoreEntry2 entry = new StoreEntry2();
                        entry.Key = key;
                        entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                        store.AddEntry(entry);
                    }
                    else
                    {
                        string cipherName = null;
                        byte[] iv = null;
                        // Legacy encrypted blocks name their cipher and IV in a DEK-Info header
                        // written as "cipher,iv". The first field becomes cipherName, and the
                        // second is converted by StringHelper.DecodeText. Without that header,
                        // both stay null when passed to DecryptPemBlock.
                        if (header != null && DictionaryHelper.Get(header, "DEK-Info") != null)
                        {
                            string[] dekInfo = StringHelper.Tokenize((string)(DictionaryHelper.Get(header, "DEK-Info")), ",", true);
                            cipherName = dekInfo[0];
                            iv = StringHelper.DecodeText(8, StringHelper.GetBytes(dekInfo[1]));
                        }

                        if (tag.Equals("RSA PRIVATE KEY"))
                        {
                            // The payload passes through DecryptPemBlock before loading. The type
                            // number passed to LoadKeyWithType is 1 for RSA blocks, 2 for DSA and
                            // 3 for EC.
                            payload = DecryptPemBlock(payload, password, cipherName, iv, false);
                            LoadKeyWithType(key, 1, payload);
                            if (format != null)
                            {
                                format[0] = (isInline) ? 7 : 6;
                            }

                            StoreEntry2 entry = new StoreEntry2();
                            entry.Key = key;
                            entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                            store.AddEntry(entry);
                            lastPrivateKey = key;
                        }
                        else if (tag.Equals("DSA PRIVATE KEY"))
                        {
                            payload = DecryptPemBlock(payload, password, cipherName, iv, false);
                            LoadKeyWithType(key, 2, payload);
                            if (format != null)
                            {
                                format[0] = (isInline) ? 7 : 6;
                            }

                            StoreEntry2 entry = new StoreEntry2();
                            entry.Key = key;
                            entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                            store.AddEntry(entry);
                            lastPrivateKey = key;
                        }
                        else if (tag.Equals("EC PRIVATE KEY"))
                        {
                            payload = DecryptPemBlock(payload, password, cipherName, iv, false);
                            LoadKeyWithType(key, 3, payload);
                            if (format != null)
                            {
                                format[0] = (isInline) ? 7 : 6;
                            }

                            StoreEntry2 entry = new StoreEntry2();
                            entry.Key = key;
                            entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                            store.AddEntry(entry);
                            lastPrivateKey = key;
                        }
                        else if (tag.Equals("RSA PUBLIC KEY"))
                        {
                            // RSA, DSA and EC public key blocks are wrapped again as PEM under
                            // their own tag for LoadPublicPem, like PUBLIC KEY blocks, and get no
                            // decryption step.
                            LoadPublicPem(key, StringHelper.ToText(StringHelper.PemEncode(payload, "RSA PUBLIC KEY")));
                            if (format != null)
                            {
                                format[0] = (isInline) ? 7 : 6;
                            }

                            StoreEntry2 entry = new StoreEntry2();
                            entry.Key = key;
                            entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                            store.AddEntry(entry);
                        }
                        else if (tag.Equals("DSA PUBLIC KEY"))
                        {
                            LoadPublicPem(key, StringHelper.ToText(StringHelper.PemEncode(payload, "DSA PUBLIC KEY")));
                            if (format != null)
                            {
                                format[0] = (isInline) ? 7 : 6;
                            }

                            StoreEntry2 entry = new StoreEntry2();
                            entry.Key = key;
                            entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                            store.AddEntry(entry);
                        }
                        else if (tag.Equals("EC PUBLIC KEY"))
                        {
                            LoadPublicPem(key, StringHelper.ToText(StringHelper.PemEncode(payload, "EC PUBLIC KEY")));
                            if (format != null)
                            {
                                format[0] = (isInline) ? 7 : 6;
                            }

                            StoreEntry2 entry = new StoreEntry2();
                            entry.Key = key;
                            entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                            store.AddEntry(entry);
                        }
                        else if (tag.Equals("SECURITY KEY"))
                        {
                            // The security key parser reads the whole input text with the password
                            // rather than this block's payload, and the entry keeps the full input
                            // data.
                            Pkcs11Store securityKey = new Pkcs11Store();
                            securityKey.Parse(text, password);
                            if (format != null)
                            {
                                // This format code is one named constant, whether or not the data
                                // came from a file.
                                format[0] = CertificateEncoding.IvBlockBytes;
                            }

                            StoreEntry2 entry = new StoreEntry2();
                            entry.SecretKeyEntry = securityKey;
                            entry.RawBytes = data;
                            store.AddEntry(entry);
                        }
                        else if (log != null)
                        {
                            // Unrecognized tags add no entry and are only reported in the log.
                            log.Add("Unknown PEM tag (" + tag + ") was ignored.\r\n");
                        }
                    }
                }

                // Exactly two blocks, one certificate and one tracked private key, are combined
                // into a PKCS#12 blob under the same password and imported again. The nested call
                // resets the store, so the two separate entries are replaced by the result of
                // importing that blob. The nested call gets no format array, so format[0] is set
                // to the PEM code afterwards.
                if (tags.GetCount() == 2 && lastCertificate != null && lastPrivateKey != null)
                {
                    byte[] pkcs12 = CertificateEncoding.CreatePkcs12(lastCertificate.Structure.Certificate, password, lastPrivateKey, null);
                    ImportRawData(store, pkcs12, password);
                    if (format != null)
                    {
                        format[0] = (isInline) ? 7 : 6;
                    }
                }

                // PEM input ends here whether or not any entry was added.
                return;
            }

            // Bare base64 without PEM lines is decoded so the binary parsers below see the encoded
            // bytes. text stays the original string for the text-based parsers.
            if (CertificateEncoding.IsBase64Text(text))
            {
                data = StringHelper.DecodeBase64(text);
            }

            // The ASN.1 parsers run only when data is one complete BER encoding. Each attempt that
            // throws is logged and the next runs. The first success adds one entry and returns.
            if (BerCodec.IsCompleteEncodingChecked(data, true))
            {
                try
                {
                    // No structured way to parse contents, so
                    // try to decode them as PFX
                    Pkcs12Reader pfx = new Pkcs12Reader();
                    // PFX is the first binary format tried, opened with the password.
                    pfx.LoadPkcs12(data, password);
                    if (format != null)
                    {
                        format[0] = (isInline) ? 3 : 2;
                    }

                    StoreEntry2 entry = new StoreEntry2();
                    entry.Pkcs12Entry = pfx;
                    entry.RawBytes = data;
                    store.AddEntry(entry);
                    if (log != null)
                    {
                        log.Add("Successfully parsed ASN.1 input data as PFX certificate.\r\n");
                    }

                    return;
                }
                catch (Exception ex)
                {
                    if (log != null)
                    {
                        log.Add("Parsing ASN.1 input data as PFX certificate failed: " + PgpException.GetMessage(ex) + "\r\n");
                    }

                    // A PgpException with code 500 from the PFX reader ends the import with the
                    // PFX format reported and no entry. The other binary formats are not tried in
                    // that case.
                    if ((ex is PgpException) && ((PgpException)ex).GetErrorCode() == 500)
                    {
                        if (format != null)
                        {
                            format[0] = (isInline) ? 3 : 2;
                        }

                        return;
                    }
                }

                try
                {
                    // Next, the bytes are tried as a single X.509 certificate. Its raw bytes are
                    // stored PEM-encoded, like certificates from PEM input.
                    CertificateWrapper certificate = new CertificateWrapper(data);
                    if (format != null)
                    {
                        format[0] = (isInline) ? 7 : 6;
                    }

                    StoreEntry2 entry = new StoreEntry2();
                    entry.CertificateEntry = certificate;
                    entry.RawBytes = StringHelper.PemEncode(data, "CERTIFICATE");
                    store.AddEntry(entry);
                    if (log != null)
                    {
                        log.Add("Successfully parsed ASN.1 input data as X509 certificate.\r\n");
                    }

                    return;
                }
                catch (Exception ex)
                {
                    if (log != null)
                    {
                        log.Add("Parsing ASN.1 input data as X509 certificate failed: " + PgpException.GetMessage(ex) + "\r\n");
                    }
                }

                try
                {
                    Pkcs7Container pkcs7 = new Pkcs7Container();
                    // Then as a PKCS7 structure, reported with the same named constant pair as PEM
                    // PKCS7 blocks.
                    pkcs7.Load(data);
                    if (format != null)
                    {
                        format[0] = (isInline) ? CertificateEncoding.HeaderLengthOffset : CertificateEncoding.ElementTagRsa;
                    }

                    StoreEntry2 entry = new StoreEntry2();
                    entry.CertificateChainEntry = pkcs7;
                    entry.RawBytes = data;
                    store.AddEntry(entry);
                    if (log != null)
                    {
                        log.Add("Successfully parsed ASN.1 input data as P7B certificate.\r\n");
                    }

                    return;
                }
                catch (Exception ex)
                {
                    if (log != null)
                    {
                        log.Add("Parsing ASN.1 input data as P7B certificate failed: " + PgpException.GetMessage(ex) + "\r\n");
                    }
                }

                try
                {
                    BcfksKeyStoreReader bcfks = new BcfksKeyStoreReader();
                    // The last binary format is a BCFKS key store opened with the password.
                    // GetFormatName maps 22 and 21 to BCFKS.
                    bcfks.LoadStore(data, password);
                    if (format != null)
                    {
                        format[0] = (isInline) ? 22 : 21;
                    }

                    StoreEntry2 entry = new StoreEntry2();
                    entry.BcfksEntry = bcfks;
                    entry.RawBytes = data;
                    store.AddEntry(entry);
                    if (log != null)
                    {
                        log.Add("Successfully parsed ASN.1 input data as PFX certificate.\r\n");
                    }

                    return;
                }
                catch (Exception ex)
                {
                    if (log != null)
                    {
                        log.Add("Parsing ASN.1 input data as BCFKS certificate failed: " + PgpException.GetMessage(ex) + "\r\n");
                    }
                }
            }

            try
            {
                // XML is tried on the text, also for binary input that failed above. The method
                // returns once ParseXmlKeyValues doesn't throw, adding one entry per certificate
                // and per key it found, which may be none.
                CertificateEncoding.ParseXmlKeyValues(text, xmlCertificates, xmlKeys);
                if (format != null)
                {
                    format[0] = (isInline) ? 17 : 16;
                }

                int j;
                for (j = 0; j < xmlCertificates.GetCount(); j++)
                {
                    StoreEntry2 entry = new StoreEntry2();
                    entry.CertificateEntry = (CertificateWrapper)(xmlCertificates.Get(j));
                    // Certificates from XML are stored as PEM of their encoded bytes, the same
                    // form as certificates from PEM input.
                    entry.RawBytes = StringHelper.PemEncode(entry.CertificateEntry.ToBytes(), "CERTIFICATE");
                    store.AddEntry(entry);
                }

                int k;
                for (k = 0; k < xmlKeys.GetCount(); k++)
                {
                    StoreEntry2 entry = new StoreEntry2();
                    entry.Key = (KeyContainer)(xmlKeys.Get(k));
                    // XML keys are stored like every other key, as their PKCS8 export.
                    entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(entry.Key));
                    store.AddEntry(entry);
                }

                if (log != null)
                {
                    log.Add("Successfully parsed ASCII input data as XML.\r\n");
                }

                return;
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Add("Parsing input data as XML failed: " + PgpException.GetMessage(ex) + "\r\n");
                }
            }

            try
            {
                KeyContainer key = new KeyContainer();
                // A PuTTY key file is tried next, with the password.
                CertificateEncoding.LoadPuttyKeyFile(key, text, password);
                if (format != null)
                {
                    format[0] = (isInline) ? CertificateEncoding.CaCompromiseCode : 14;
                }

                StoreEntry2 entry = new StoreEntry2();
                entry.Key = key;
                entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                store.AddEntry(entry);
                if (log != null)
                {
                    log.Add("Successfully parsed ASCII input data as PPK.\r\n");
                }

                return;
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Add("Parsing input data as PPK failed: " + PgpException.GetMessage(ex) + "\r\n");
                }

                // When the failure message equals DecryptFailureMessage, the PPK format is
                // reported and the import stops without an entry, so the JWK and SSH parsers are
                // not tried.
                if (PgpException.GetMessage(ex).Equals(DecryptFailureMessage))
                {
                    if (format != null)
                    {
                        format[0] = (isInline) ? CertificateEncoding.CaCompromiseCode : 14;
                    }

                    return;
                }
            }

            try
            {
                KeyContainer key = new KeyContainer();
                // A JSON Web Key is tried next; no password is involved.
                CertificateEncoding.LoadJsonWebKey(key, text);
                if (format != null)
                {
                    format[0] = (isInline) ? 19 : 18;
                }

                StoreEntry2 entry = new StoreEntry2();
                entry.Key = key;
                entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                store.AddEntry(entry);
                if (log != null)
                {
                    log.Add("Successfully parsed ASCII input data as JWK.\r\n");
                }

                return;
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Add("Parsing input data as JWK failed: " + PgpException.GetMessage(ex) + "\r\n");
                }
            }

            try
            {
                KeyContainer key = new KeyContainer();
                // Then the text is tried as an OpenSSH public key line. It shares its pair of
                // named format constants with the blob attempt below.
                LoadSshPublicKeyLine(key, text);
                if (format != null)
                {
                    format[0] = (isInline) ? CertificateEncoding.Secp256k1CurveId : CertificateEncoding.BcryptRounds;
                }

                StoreEntry2 entry = new StoreEntry2();
                entry.Key = key;
                entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                store.AddEntry(entry);
                if (log != null)
                {
                    log.Add("Successfully parsed ASCII input data as OpenSSH public key.\r\n");
                }

                return;
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Add("Parsing input data as OpenSSH public key failed: " + PgpException.GetMessage(ex) + "\r\n");
                }
            }

            try
            {
                KeyContainer key = new KeyContainer();
                // The final attempt reads the bytes, not the text, as a bare SSH public key blob.
                // This also covers base64 input decoded above.
                CertificateEncoding.LoadSshPublicKeyBlob(key, data);
                if (format != null)
                {
                    format[0] = (isInline) ? CertificateEncoding.Secp256k1CurveId : CertificateEncoding.BcryptRounds;
                }

                StoreEntry2 entry = new StoreEntry2();
                entry.Key = key;
                entry.RawBytes = StringHelper.FromHexString(CertificateEncoding.ExportPkcs8(key));
                store.AddEntry(entry);
                if (log != null)
                {
                    log.Add("Successfully parsed ASCII input data as SSH public key without header.\r\n");
                }

                return;
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Add("Parsing input data as SSH public key without header failed: " + PgpException.GetMessage(ex) + "\r\n");
                }
            }

            if (log != null)
            {
                // Reaching here leaves the store empty and format[0] at 0.
                log.Add("All attempts to parse the input data failed.\n");
            }
        }
        /// <summary>
        /// Determines whether the input data is in PEM or simply base64 format.
        /// </summary>
        /// <remarks>
        /// True if input data is still in PEM format without PEM tags.
        /// </remarks>
        public static bool IsBase64Text(string text)
        {
            // Accepts text made only of base64 characters, optionally broken into lines, with at
            // most two '=' at the end and a total count that is a multiple of four. "QUJD\r\nREVG"
            // counts 8 and passes. "QUJD REVG" fails because whitespace inside the data must
            // include a line break.
            int pos = 0;
            int length = text.Length;

            char ch = ' ';
            // Leading whitespace is ignored, and empty or all-whitespace text is not base64.
            pos = CertificateEncoding.SkipWhitespace(text, pos);
            if (pos >= length)
            {
                return false;
            }

            int count = 0;
            bool sawLineBreak = false;
            while (true)
            {
                // Consumes one run of base64 alphabet characters and counts them. ch is left
                // holding the character that stopped the run.
                while (pos < length)
                {
                    ch = text[pos];
                    if (!((ch >= 'A') && (ch <= 'Z')) && !((ch >= 'a') && (ch <= 'z')) && !((ch >= '0') && (ch <= '9')) && ch != '+' && ch != '/')
                    {
                        break;
                    }

                    pos++;
                    count++;
                }

                if (pos < length)
                {
                    // A whitespace run between data lines is allowed only if it contains CR or LF.
                    // Spaces or tabs alone mean the text is not one base64 block.
                    if (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n')
                    {
                        sawLineBreak = false;
                        while (pos < length && (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n'))
                        {
                            sawLineBreak = sawLineBreak || ch == '\r' || ch == '\n';
                            pos++;
                            if (pos < length)
                            {
                                ch = text[pos];
                            }
                        }

                        // Whitespace that reaches the end of the text simply ends the scan.
                        if (pos < length)
                        {
                            if (!sawLineBreak)
                            {
                                return false;
                            }

                            // the next line of data follows
                            continue;
                        }
                    }
                    else if (ch == '=')
                    {
                        // One or two '=' end the data. Anything but whitespace after them fails
                        // the final check, so "QQ==QUJD" is rejected.
                        pos++;
                        count++;
                        if (pos < length && text[pos] == '=')
                        {
                            pos++;
                            count++;
                        }
                    }
                    else
                    {
                        // Any other character, such as the dash of a PEM line, rejects the text.
                        return false;
                    }
                }

                break;
            }

            pos = CertificateEncoding.SkipWhitespace(text, pos);
            // Padding counts toward the length, so "QUJDRA==" gives 8 and passes while "QUJDRA="
            // gives 7 and fails. Whitespace is never counted.
            return pos >= length && count > 0 && count % 4 == 0;
        }
        /// <summary>
        /// Returns the generic format description for the specified value.
        /// </summary>
        public static string GetFormatName(int format)
        {
            // For each pair ImportKeyMaterial writes, such as 7 for inline PEM and 6 for PEM from
            // a file, both codes give the same name. 0 and 1 name User and Machine. 20 and any
            // other unlisted value give Unknown.
            switch (format)
            {
                case 0:
                    {
                        return "User";
                    }

                case 1:
                    {
                        return "Machine";
                    }

                case 2:
                case 3:
                    {
                        return "PFX";
                    }

                case 4:
                case 5:
                    {
                        return "JKS";
                    }

                case 6:
                case 7:
                    {
                        return "PEM";
                    }

                case 8:
                case 9:
                    {
                        return "Public Key";
                    }

                case 11:
                case 12: // PKCS#7/P7B
                    {
                        return "P7B";
                    }

                case 10:
                case 13: // ssh2 public key
                    {
                        return "SSH Public Key";
                    }

                case 14:
                case 15: // PPK
                    {
                        return "PPK";
                    }

                case 16:
                case 17:
                    {
                        return "XML";
                    }

                case 18:
                case 19: // JWK
                    {
                        return "JWK";
                    }

                case 21:
                case 22:
                    {
                        return "BCFKS";
                    }

                // The AutoDetect constant is matched by value like the literal cases. It must
                // differ from each of them, or the switch would not compile.
                case CertificateEncoding.AutoDetect:
                    {
                        return "Auto";
                    }
            }

            return "Unknown";
        }
        /// <summary>
        /// Splits text holding multiple PEM certificates.
        /// </summary>
        public static string[] SplitCertificates(string text)
        {
            // Cuts the text at each "-----BEGIN CERTIFICATE-----", so every part starts at a
            // marker, except a first part holding any text before the first marker.
            // "A-----BEGIN…-----BEGIN…" gives three parts: "A" and one starting at each marker.
            // Text with no marker comes back whole as one part, and empty text as one empty
            // string.
            ValueStack parts = new ValueStack();
            int start = 0;
            int next = 0;
            while (true)
            {
                next = text.IndexOf("-----BEGIN CERTIFICATE-----", next, StringComparison.Ordinal);
                // A match at the current start, as at index 0 when the text begins with a marker,
                // is not a cut point; the search just moves on.
                if (next > start)
                {
                    parts.PushString(StringHelper.Substring(text, start, next));
                    start = next;
                }
                else if (next < 0)
                {
                    // start never becomes negative, so the text from the last marker to the end is
                    // always added as the final part.
                    if (start >= 0)
                    {
                        parts.PushString(StringHelper.Substring(text, start));
                    }

                    break;
                }

                // Advancing one character keeps the same marker from matching again.
                next = (next + 1);
            }

            return parts.ToStringArray();
        }
        /// <summary>
        /// Fetches a URL with a GET that follows redirects and returns the body, read in 4096-byte
        /// chunks. Any failure, including the WebException HttpWebRequest raises for error
        /// statuses, is swallowed, so the caller gets whatever was read before it, often an empty
        /// array. A success status other than 200 also yields an empty array.
        /// </summary>
        private static byte[] DownloadBytes(string url)
        {
            HttpWebResponse response = null;
            MemoryStream output = new MemoryStream();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.AllowAutoRedirect = true;
                response = (HttpWebResponse)(request.GetResponse());
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Stream stream = response.GetResponseStream();
                    byte[] chunk = new byte[4096];
                    // Reading stops when Read returns 0, which marks the end of the response
                    // stream.
                    int read = stream.Read(chunk, 0, chunk.Length);
                    while (read > 0)
                    {
                        output.Write(chunk, 0, read);
                        read = stream.Read(chunk, 0, chunk.Length);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (response != null)
                {
                    // Closing the response releases the connection even when reading failed.
                    response.Close();
                }
            }

            return output.ToArray();
        }
        /// <summary>
        /// Verifies a certificate against its chain, the trusted certificates,
        /// the expected server name and the accepted signature algorithms.
        /// </summary>
        public static uint VerifyServerCertificate(CertificateManager2 certificate, ObjectList chain, string trustedCertificates, string options, int flags, string serverName, string allowedAlgorithms, string[] errorMessage, string[] statusMessage)
        {
            // Same checks with revocation left out.
            return VerifyServerCertificate(certificate, chain, trustedCertificates, options, flags, serverName, allowedAlgorithms, errorMessage, statusMessage, false);
        }
        /// <summary>
        /// Verifies a certificate against its chain, the trusted certificates,
        /// the expected server name and the accepted signature algorithms,
        /// optionally checking revocation as well.
        /// </summary>
        public static uint VerifyServerCertificate(CertificateManager2 certificate, ObjectList chain, string trustedCertificates, string options, int flags, string serverName, string allowedAlgorithms, string[] errorMessage, string[] statusMessage, bool checkRevocation)
        {
            // result starts at TlsUtilities.ReservedZero and keeps it only while every check
            // passes. Later stages run only while it still has that value, except the signature
            // algorithm check, which always runs and can replace any earlier result.
            uint result = TlsUtilities.ReservedZero;
            // statusMessage[0] is set to "OK" up front and replaced only by a failing check.
            // errorMessage[0] is written only when an exception escapes chain processing.
            statusMessage[0] = "OK";
            // The lowest bit of flags skips the validity period check. The same flags also go to
            // ValidateWithFlags.
            if ((flags & 1) == 0)
            {
                // A failed validity check sets ErrorCodeFirst, which skips chain building,
                // revocation and name matching below.
                if (certificate.CompareValidity() != 0)
                {
                    statusMessage[0] = "A required certificate is not within its validity period.";
                    result = TlsUtilities.ErrorCodeFirst;
                }
            }

            // Chain entries are PEM strings joined with CRLF into one text. The revocation loop
            // checks certificate as index 0 and chain entries from index 1.
            string chainText = "";
            int i;
            for (i = 0; i < chain.GetCount(); i++)
            {
                if (chainText.Length > 0)
                {
                    chainText += "\r\n";
                }

                chainText += (string)chain.Get(i);
            }



            try
            {
                CertificateChainBuilder builder = new CertificateChainBuilder();
                CertificateManager2 target = certificate;
                // With more than one chain entry, the whole joined chain is loaded as the target
                // to validate, named by the certificate's subject. With one entry or none, the
                // certificate is validated alone.
                if (chain.GetCount() > 1 && chainText.Length > 0)
                {
                    target = new CertificateManager2(9, chainText, "", certificate.GetSubjectNameText());
                }

                if (result == TlsUtilities.ReservedZero)
                {
                    if (!StringHelper.IsEmpty(trustedCertificates))
                    {
                        // Listing of individual certificate objects in a text file.
                        string[] trusted = CertificateEncoding.SplitCertificates(trustedCertificates);
                        // Each part from SplitCertificates is loaded as its own trusted
                        // certificate. When trustedCertificates is empty, no trusted list is set
                        // on the builder.
                        ObjectList trustedList = new ObjectList();
                        for (int j = 0; j < trusted.Length; j++)
                        {
                            CertificateManager2 trustedCertificate = new CertificateManager2(7, trusted[j], "", "*");
                            trustedList.Add(trustedCertificate);
                        }

                        builder.SetTrustedCertificates(trustedList);
                    }

                    // Any nonzero result from ValidateWithFlags is reported as ErrorCodeSecond.
                    // Revocation still runs afterwards when requested.
                    if (builder.ValidateWithFlags(target, options, flags) != 0)
                    {
                        result = TlsUtilities.ErrorCodeSecond;
                        statusMessage[0] = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                    }

                    if (checkRevocation)
                    {
                        // Revocation is checked for the certificate at index 0, for each further
                        // chain entry by its index, and for trusted certificates from index 1 of
                        // the split list on. The first PgpException replaces result with its own
                        // code and message, even after a chain failure.
                        try
                        {
                            CheckCrlSignatureAndRevocation(certificate, 0, target, chain, trustedCertificates);
                            for (int k = 1; k < chain.GetCount(); k++)
                            {
                                // Chain entries are reloaded from their PEM text for each check.
                                CheckCrlSignatureAndRevocation(new CertificateManager2(9, (string)(chain.Get(k)), "", "*"), k, target, chain, trustedCertificates);
                            }

                            if (!StringHelper.IsEmpty(trustedCertificates))
                            {
                                string[] trustedParts = CertificateEncoding.SplitCertificates(trustedCertificates);
                                for (int m = 1; m < trustedParts.Length; m++)
                                {
                                    CheckCrlSignatureAndRevocation(new CertificateManager2(9, trustedParts[m], "", "*"), m, target, chain, trustedCertificates);
                                }
                            }
                        }
                        catch (PgpException pgpEx)
                        {
                            result = (uint)pgpEx.GetErrorCode();
                            statusMessage[0] = pgpEx.GetErrorMessage();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception from loading, building or validating sets errorMessage
                // rather than statusMessage, and sets the result to 275.
                errorMessage[0] = "Error verifying certificate chain: " + PgpException.GetMessage(ex);
                result = 275u;
            }

            // The host name check runs only when every earlier check passed. A match in either the
            // subject common name or the subject alternative names is enough.
            if (result == TlsUtilities.ReservedZero)
            {
                if (!StringHelper.IsEmpty(serverName))
                {
                    if (!TlsUtilities.IsCommonNameMatch(certificate.GetSubjectNameText(), serverName) && !TlsUtilities.IsSubjectAltNameMatch(certificate.GetSubjectAltNamesText(), serverName))
                    {
                        result = 275u;
                        statusMessage[0] = "Server name does not match server certificate";
                    }
                }
            }

            // Runs whatever result the earlier checks gave. An unknown or disallowed algorithm
            // returns 280 at once, replacing any earlier code.
            if (!StringHelper.IsEmpty(allowedAlgorithms) && certificate != null && certificate.GetSignatureAlgorithm() != null)
            {
                string algorithm = certificate.GetSignatureAlgorithm().Trim();

                bool allowed = true;
                // Each known name, compared ignoring case, maps to a hash and key type pair for
                // MatchesAlgorithmPolicy. "ECDSA_SHA256" becomes ("sha256", "ecdsa"), and
                // "RSA_MD5RSA" becomes ("md5", "rsa").
                if (StringHelper.EqualsIgnoreCase(algorithm, "sha1RSA"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha1", "rsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "DATA_STRUCTURE"))
                {
                    // The name "DATA_STRUCTURE" is checked as sha1 with dsa.
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha1", "dsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "dsa-with-sha256"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha256", "dsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_MD5"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "md5", "rsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_MD5RSA"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "md5", "rsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA1RSA"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha1", "rsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA256RSA"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha256", "rsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA384RSA"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha384", "rsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA512RSA"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha512", "rsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "RSA_SHA224RSA"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha224", "rsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_SHA1"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha1", "ecdsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_SHA224"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha224", "ecdsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_SHA256"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha256", "ecdsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_SHA384"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha384", "ecdsa");
                }
                else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_SHA512"))
                {
                    allowed = CertificateEncoding.MatchesAlgorithmPolicy(allowedAlgorithms, "sha512", "ecdsa");
                }
                else
                {
                    // A name outside this list is rejected regardless of what allowedAlgorithms
                    // contains.
                    statusMessage[0] = "Unrecognized server certificate signature algorithm (" + algorithm + ").";
                    return 280u;
                }

                if (!allowed)
                {
                    // The message repeats the allowedAlgorithms string exactly as given.
                    statusMessage[0] = "Unsupported certificate signature algorithm (" + algorithm + "). Supported signature algorithms: " + allowedAlgorithms;
                    return 280u;
                }
            }

            // Otherwise the earlier result stands, including 275 from a name mismatch or an
            // exception.
            return result;
        }
    }
}
