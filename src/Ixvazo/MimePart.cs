/*
 * Represents one MIME attachment part for signing, encrypting and encoding. Header fields are kept
 * as text buffers, and the body lives in up to three ChannelStreams: current (plain content),
 * cipher (transform output) and encoded (transfer-encoded body), plus an optional external input
 * stream. That input is copied into the current stream the first time hashing, encoding or
 * encryption needs it. Hashing canonicalizes XML content with exclusive C14N and, for the complete
 * transform, hashes header bytes first. Encoded output is the cached header block followed by the
 * body, base64-encoded when encodingMode is 2, and SetContentType clears that cache.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class MimePart : MimeBase
    {
        /// <summary>
        /// Values stored in signatureTransformText; GetTransformIndex and SelectTransform map the
        /// first two to and from the mode constants below.
        /// </summary>
        public const string SignatureTransformUri = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Signature-Transform";
        public const string CompleteSignatureTransformUri = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Complete-Signature-Transform";
        public const string CiphertextTransformUri = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Ciphertext-Transform";
        /// <summary>
        /// Mode numbers accepted by SelectTransform and returned by GetTransformIndex; any other
        /// number is treated like content-only.
        /// </summary>
        public const int SignatureModeContentOnly = 0;
        public const int SignatureModeComplete = 1;
        /// <summary>
        /// Values for attachmentTransformText; DecryptAttachment checks for the complete one to
        /// decide whether the decrypted bytes carry their own headers.
        /// </summary>
        public const string ContentOnlyTransformUri = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Only";
        public const string CompleteTransformUri = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Complete";
        public const string TextXmlMediaType = "text/xml";
        public const string ApplicationXmlMediaType = "application/xml";
        public const string OctetStreamMediaType = "application/octet-stream";
        public const string GzipMediaType = "application/gzip";
        /// <summary>
        /// Only stored and returned by IsRaw and SetRaw.
        /// </summary>
        private bool raw;
        /// <summary>
        /// Plain content of the part, created on demand by GetCurrentStream; SetSource,
        /// SetCurrentStream and DecryptAttachment replace it.
        /// </summary>
        private ChannelStreams currentStream;
        /// <summary>
        /// Output of EncryptAttachment; EncodeToTransferStream reads it in place of the current
        /// stream whenever it is non-empty.
        /// </summary>
        private ChannelStreams cipherStream;
        /// <summary>
        /// Transfer-encoded body, filled by EncodeToTransferStream the first time
        /// GetEncodedStream(true) finds it empty, or written directly by AppendBytes.
        /// </summary>
        private ChannelStreams encodedStream;
        /// <summary>
        /// External content source; WriteContentTo reads it directly, while hashing, encoding and
        /// encryption copy it into the current stream only when that stream is empty.
        /// </summary>
        private ByteStream2 inputStream;
        private ByteStream2 outputStream;
        private bool signed;
        private bool encrypted;
        /// <summary>
        /// Cursor for ReadByte, counting the header bytes first and then the encoded body; nothing
        /// here resets it.
        /// </summary>
        private long readPosition;
        private ByteStream2 readStream;
        /// <summary>
        /// Makes SetSource take effect only on its first call.
        /// </summary>
        private bool sourceSet;
        private TextBuffer descriptionText = new TextBuffer();
        private TextBuffer dispositionText = new TextBuffer();
        /// <summary>
        /// Holds the Content-ID; GetMimeType, SetMimeType, CopyIdTo and IsMimeTypeMatch all work on
        /// this buffer.
        /// </summary>
        private TextBuffer contentIdText = new TextBuffer();
        private TextBuffer locationText = new TextBuffer();
        private TextBuffer contentTypeText = new TextBuffer();
        private TextBuffer contentNameText = new TextBuffer();
        private TextBuffer fileNameText = new TextBuffer();
        /// <summary>
        /// Filled from the source part's content-type parameters by LoadFromPart.
        /// </summary>
        private TextBuffer transferEncodingText = new TextBuffer();
        /// <summary>
        /// Starts at -1; the value 2 selects base64 in EncodeToTransferStream, EncodeCurrent and
        /// the Content-Transfer-Encoding header, and every other value means binary.
        /// </summary>
        private int encodingMode = -1;
        private TextBuffer hashAlgorithmText = new TextBuffer();
        private TextBuffer signatureTransformText = new TextBuffer();
        private TextBuffer attachmentTransformText = new TextBuffer();
        private TextBuffer sourcePathText = new TextBuffer();
        /// <summary>
        /// CloseInput closes the input stream only while this is true.
        /// </summary>
        private bool retained = true;
        private bool appending = true;
        private TextBuffer boundaryText = new TextBuffer();
        /// <summary>
        /// Cached header block, including Content-Transfer-Encoding and the blank separator line;
        /// an empty buffer means BuildEncodedHeaders must rebuild it.
        /// </summary>
        private TextBuffer headerText = new TextBuffer();
        /// <summary>
        /// Set through the three-argument constructor and SetContentId; WriteHeaders does not use
        /// it.
        /// </summary>
        private TextBuffer partIdText = new TextBuffer();
        /// <summary>
        /// Chooses whether BuildDisposition wraps the name and filename values in double quotes.
        /// </summary>
        private bool quoteNames = true;

        /// <summary>
        /// Sets the defaults: the content-only signature transform, the content-only attachment
        /// transform and the hash name "sha256", which CryptoUtilities resolves in TryComputeHash.
        /// </summary>
        public MimePart()
        {
            SelectTransform(SignatureModeContentOnly);
            attachmentTransformText.SetText(ContentOnlyTransformUri);
            hashAlgorithmText.SetText("sha256");
        }

        /// <summary>
        /// Chains to the default constructor first, so the boundary is added on top of the
        /// defaults.
        /// </summary>
        public MimePart(string boundary) : this()
        {
            boundaryText.SetText(boundary);
        }

        /// <summary>
        /// Going through SetContentType also clears the (still empty) header cache.
        /// </summary>
        public MimePart(string boundary, string contentType) : this(boundary)
        {
            SetContentType(contentType);
        }

        /// <summary>
        /// Stores the id in partIdText, not in the Content-ID buffer that WriteHeaders emits.
        /// </summary>
        public MimePart(string boundary, string contentType, string id) : this(boundary, contentType)
        {
            partIdText.SetText(id);
        }

        /// <summary>
        /// Only the first call does anything; later calls are ignored even with a different path.
        /// When a boundary is set, the stream is built from the boundary and given the path
        /// afterwards; otherwise it is built from the path and an empty string. The assignment
        /// replaces currentStream directly, without discarding a stream that GetCurrentStream may
        /// already have created.
        /// </summary>
        public void SetSource(string path)
        {
            if (sourceSet)
            {
                return;
            }
            sourceSet = true;
            sourcePathText.SetText(path);
            if (boundaryText.GetLength() > 0)
            {
                currentStream = new ChannelStreams(boundaryText.ToString());
                currentStream.SetSourcePath(sourcePathText.GetText());
                return;
            }
            currentStream = new ChannelStreams(sourcePathText.GetText(), "");
        }

        public ByteStream2 GetOutputStream()
        {
            return outputStream;
        }

        public void SetOutputStream(ByteStream2 stream)
        {
            outputStream = stream;
        }

        public void SetQuoteNames(bool value)
        {
            quoteNames = value;
        }

        public void CopyDescriptionTo(TextBuffer target)
        {
            target.Assign(descriptionText);
        }

        public void SetDescription(string value)
        {
            descriptionText.SetText(value);
        }

        public void CopyDispositionTo(TextBuffer target)
        {
            target.Assign(dispositionText);
        }

        public string GetDisposition()
        {
            return dispositionText.GetText();
        }

        public void SetDisposition(string value)
        {
            dispositionText.SetText(value);
        }

        public void CopyLocationTo(TextBuffer target)
        {
            target.Assign(locationText);
        }

        public string GetLocation()
        {
            return locationText.GetText();
        }

        public void SetLocation(string value)
        {
            locationText.SetText(value);
        }

        public void CopyIdTo(TextBuffer target)
        {
            target.Assign(contentIdText);
        }

        /// <summary>
        /// Returns the Content-ID buffer, the same text that CopyIdTo copies.
        /// </summary>
        public string GetMimeType()
        {
            return contentIdText.GetText();
        }

        public void SetMimeType(string value)
        {
            contentIdText.SetText(value);
        }

        public void CopyContentTypeTo(TextBuffer target)
        {
            target.Assign(contentTypeText);
        }

        public string GetContentType()
        {
            return contentTypeText.GetText();
        }

        /// <summary>
        /// Clearing headerText forces BuildEncodedHeaders to regenerate the block, so the new type
        /// reaches ReadByte and WriteEncodedTo output.
        /// </summary>
        public void SetContentType(string value)
        {
            contentTypeText.SetText(value);
            headerText.Clear();
        }

        public void SetBoundary(string value)
        {
            boundaryText.SetText(value);
        }

        public string GetBoundary()
        {
            return boundaryText.GetText();
        }

        /// <summary>
        /// An input stream takes priority, and the current stream is then not read at all. An
        /// IOException from the current stream is rethrown wrapped in PgpException.
        /// </summary>
        public void WriteContentTo(ByteBuffer2 output)
        {
            if (inputStream != null)
            {
                WsSecurityUtil.CopyStreamTo(inputStream, output);
                return;
            }
            try
            {
                GetCurrentStream().CopyTo(output);
            }
            catch (IOException exception)
            {
                throw new PgpException(exception);
            }
        }

        /// <summary>
        /// Collects the output of WriteContentTo in memory, so the whole part is held as one array.
        /// </summary>
        public byte[] ToBytes()
        {
            ByteBuffer2 streamBuffer = new ByteBuffer2();
            WriteContentTo(streamBuffer);
            return streamBuffer.ToByteArray();
        }

        public void WriteBytes(byte[] data)
        {
            WriteRange(data, 0, data.Length);
        }

        /// <summary>
        /// Appends to the current stream, creating it if needed; an IOException is rethrown wrapped
        /// in PgpException.
        /// </summary>
        public void WriteRange(byte[] data, int offset, int count)
        {
            try
            {
                GetCurrentStream().Write2(data, offset, count);
            }
            catch (IOException exception)
            {
                throw new PgpException(exception);
            }
        }

        public void SetContentId(string value)
        {
            partIdText.SetText(value);
        }

        public string GetContentId()
        {
            return partIdText.GetText();
        }

        /// <summary>
        /// Passes false so nothing is encoded first; because GetEncodedStream(true) only encodes an
        /// empty stream, bytes appended here are later written out as-is by WriteEncodedTo or
        /// ReadByte.
        /// </summary>
        public void AppendBytes(byte[] data, int offset, int count)
        {
            GetEncodedStream(false).CreateWriteStream().bJ(data, offset, count);
        }

        /// <summary>
        /// An empty id matches any part. Otherwise both sides are wrapped in angle brackets when
        /// they lack a leading '&lt;' and are compared case-insensitively, so a stored "a@b" and an
        /// id of "&lt;A@B&gt;" both become "&lt;a@b&gt;" and "&lt;A@B&gt;", which match.
        /// </summary>
        public bool IsMimeTypeMatch(string id)
        {
            if (StringHelper.IsEmpty(id))
            {
                return true;
            }
            string current = contentIdText.GetText();
            if (!current.StartsWith("<", StringComparison.Ordinal))
            {
                current = "<" + current + ">";
            }
            if (!id.StartsWith("<", StringComparison.Ordinal))
            {
                id = "<" + id + ">";
            }
            return StringHelper.EqualsIgnoreCase(current, id);
        }

        /// <summary>
        /// Emits Content-Description, Content-Disposition, Content-ID, Content-Location and
        /// Content-Type in that order, each followed by CRLF and each skipped when empty.
        /// Description and location are unfolded first so they stay on one line.
        /// BuildEncodedHeaders and the complete signature transform both use this output.
        /// </summary>
        public void WriteHeaders(TextBuffer output)
        {
            TextBuffer description = new TextBuffer();
            CopyDescriptionTo(description);
            description.SetText(HeaderBlock.Unfold(description.GetText()));
            if (description.GetLength() > 0)
            {
                output.Add("Content-Description: ");
                output.Append(description.GetBytes());
                output.Append(PlatformInfo.CrLfBytes);
            }
            TextBuffer disposition = new TextBuffer();
            CopyDispositionTo(disposition);
            if (disposition.GetLength() > 0)
            {
                output.Add("Content-Disposition: ");
                output.Append(disposition.GetBytes());
                output.Append(PlatformInfo.CrLfBytes);
            }
            TextBuffer contentId = new TextBuffer();
            CopyIdTo(contentId);
            if (contentId.GetLength() > 0)
            {
                // Brackets are added only when the ID has neither a leading '<' nor a trailing
                // '>': "x@y" becomes "<x@y>", while "<x@y" is written unchanged.
                if (!contentId.StartsWith("<") && !contentId.EndsWith(">"))
                {
                    TextBuffer contentId2 = new TextBuffer();
                    contentId2.Add("<");
                    contentId2.Add(contentId.GetText());
                    contentId2.Add(">");
                    contentId.Assign(contentId2);
                }
                output.Add("Content-ID: ");
                output.Append(contentId.GetBytes());
                output.Append(PlatformInfo.CrLfBytes);
            }
            TextBuffer contentLocation = new TextBuffer();
            CopyLocationTo(contentLocation);
            if (contentLocation.GetLength() > 0)
            {
                contentLocation.SetText(HeaderBlock.Unfold(contentLocation.GetText()));
                output.Add("Content-Location: ");
                output.Append(contentLocation.GetBytes());
                output.Append(PlatformInfo.CrLfBytes);
            }
            TextBuffer contentType = new TextBuffer();
            CopyContentTypeTo(contentType);
            if (contentType.GetLength() > 0)
            {
                output.Add("Content-Type: ");
                output.Append(contentType.GetBytes());
                output.Append(PlatformInfo.CrLfBytes);
            }
        }

        public bool IsRaw()
        {
            return raw;
        }

        public void SetRaw(bool value)
        {
            raw = value;
        }

        public void SetHashAlgorithm(string value)
        {
            hashAlgorithmText.SetText(value);
        }

        public void SetSignatureTransform(string value)
        {
            signatureTransformText.SetText(value);
        }

        public string GetSignatureTransform()
        {
            return signatureTransformText.GetText();
        }

        /// <summary>
        /// Any URI other than the two signature transforms, including an empty one, reports
        /// content-only (0).
        /// </summary>
        public int GetTransformIndex()
        {
            if (signatureTransformText.Equal(SignatureTransformUri))
            {
                return SignatureModeContentOnly;
            }
            if (signatureTransformText.Equal(CompleteSignatureTransformUri))
            {
                return SignatureModeComplete;
            }
            return SignatureModeContentOnly;
        }

        /// <summary>
        /// An unknown mode falls back to the content-only transform URI.
        /// </summary>
        public void SelectTransform(int mode)
        {
            switch (mode)
            {
            case SignatureModeContentOnly:
                signatureTransformText.SetText(SignatureTransformUri);
                return;
            case SignatureModeComplete:
                signatureTransformText.SetText(CompleteSignatureTransformUri);
                return;
            default:
                signatureTransformText.SetText(SignatureTransformUri);
                return;
            }
        }

        public void SetAttachmentTransform(string value)
        {
            attachmentTransformText.SetText(value);
        }

        /// <summary>
        /// Returns a read stream over the current content. For text/xml or application/xml, the raw
        /// bytes are also copied into the caller's buffer, canonicalized with exclusive C14N,
        /// written back into the stream and reopened for reading. The buffer therefore keeps the
        /// bytes as they were before canonicalization, and TryComputeHash treats a non-empty buffer
        /// as the sign to compute its second digest.
        /// </summary>
        public ByteStream2 CanonicalizeOutput(bool loadInput, ByteBuffer2 buffer)
        {
            ByteStream2 input = null;
            ChannelStreams stream = GetCurrentStream();
            // Input is loaded only when the caller asks for it and the current stream is still
            // empty, so existing content is never mixed with the input.
            if (loadInput && GetInputStream() != null && currentStream.IsEmpty())
            {
                LoadInputIntoCurrent();
            }
            input = stream.CreateReadStream();
            stream.Rewind();
            if (IsTextOrXml(contentTypeText.GetText()))
            {
                WsSecurityUtil.CopyStreamTo(input, buffer);
                string canonical = WsSecurityUtil.CanonicalizeXmlDefault(buffer.ToText(), "", "http://www.w3.org/2001/10/xml-exc-c14n#", "");
                stream.Write3(StringHelper.GetBytes(canonical));
                stream.Rewind();
                input = stream.CreateReadStream();
            }
            else
            {
                contentTypeText.Equal("text/plain");
            }
            return input;
        }

        /// <summary>
        /// Fills digest with the hash of the content read from CanonicalizeOutput. For the complete
        /// signature transform, the header lines and a double CRLF are hashed before that content.
        /// When the content is XML, canonicalDigest (if given) receives a second hash over the same
        /// header prefix and the bytes copied before canonicalization. Returns false, leaving both
        /// outputs untouched, if the algorithm cannot be created or anything fails while hashing.
        /// </summary>
        public bool TryComputeHash(TextBuffer digest, bool withHeaders, TextBuffer canonicalDigest)
        {
            if (withHeaders)
            {
                // withHeaders both fills the cached header block and lets CanonicalizeOutput pull
                // in the input stream.
                BuildEncodedHeaders();
            }
            ByteBuffer2 buffer = new ByteBuffer2();
            ByteStream2 content = CanonicalizeOutput(withHeaders, buffer);
            HashAlgorithm algorithm = null;
            HashAlgorithm algorithm2 = null;
            try
            {
                algorithm = CryptoUtilities.CreateHashAlgorithm(hashAlgorithmText.GetText());
                // The second algorithm exists only when CanonicalizeOutput put XML bytes in the
                // buffer, so canonicalDigest is left unchanged for other media types.
                if (buffer.GetLength() > 0)
                {
                    algorithm2 = CryptoUtilities.CreateHashAlgorithm(hashAlgorithmText.GetText());
                }
                // The header prefix comes from WriteHeaders, not the cached headerText, so it
                // lacks the Content-Transfer-Encoding line.
                if (signatureTransformText.Equal(CompleteSignatureTransformUri))
                {
                    TextBuffer mime = new TextBuffer();
                    WriteHeaders(mime);
                    byte[] headerBytes = mime.GetBytes();
                    byte[] separatorBytes = SecurityProvider.DoubleCrLfBytes;
                    algorithm.TransformBlock(headerBytes, 0, headerBytes.Length, null, 0);
                    algorithm.TransformBlock(separatorBytes, 0, separatorBytes.Length, null, 0);
                    if (algorithm2 != null)
                    {
                        algorithm2.TransformBlock(headerBytes, 0, headerBytes.Length, null, 0);
                        algorithm2.TransformBlock(separatorBytes, 0, separatorBytes.Length, null, 0);
                    }
                }
            }
            catch (CryptoException2)
            {
                return false;
            }
            try
            {
                byte[] hashChunk = new byte[4096];
                while (true)
                {
                    // Reads 4096-byte chunks until the read call returns zero or less.
                    int hashCount = content.qk(hashChunk);
                    if (hashCount <= 0)
                    {
                        break;
                    }
                    algorithm.TransformBlock(hashChunk, 0, hashCount, null, 0);
                }
                // Finalizing with an empty block completes the hash after the streamed chunks.
                algorithm.TransformFinalBlock(new byte[0], 0, 0);
                if (algorithm2 != null)
                {
                    byte[] canonicalBytes = buffer.ToByteArray();
                    algorithm2.TransformFinalBlock(canonicalBytes, 0, canonicalBytes.Length);
                }
            }
            catch (Exception)
            {
                return false;
            }
            digest.SetBytes(CryptoUtilities.GetHashValue(algorithm));
            if (algorithm2 != null && canonicalDigest != null)
            {
                canonicalDigest.SetBytes(CryptoUtilities.GetHashValue(algorithm2));
            }
            return true;
        }

        /// <summary>
        /// Copies media type, Content-ID, disposition, encoding index, field name and file name
        /// from the parsed part. Content-Location and Content-Description are found by an exact,
        /// case-sensitive match on the header name, and a later duplicate header overwrites an
        /// earlier one.
        /// </summary>
        public void LoadFromPart(MimePart2 part)
        {
            contentTypeText.SetText(part.GetMediaType());
            contentIdText.SetText(part.GetContentId());
            dispositionText.SetText(part.GetDisposition());
            for (int i = 0; i < part.GetHeaders().GetCount(); i++)
            {
                TextAccumulator header = (TextAccumulator)part.GetHeaders().Get(i);
                if (header.GetPrefix().Equals("Content-Location"))
                {
                    locationText.SetText(header.GetContent());
                }
                else if (header.GetPrefix().Equals("Content-Description"))
                {
                    descriptionText.SetText(header.GetContent());
                }
            }
            transferEncodingText.SetText(part.GetContentTypeParams());
            encodingMode = part.GetEncodingIndex();
            contentNameText.SetText(part.GetFieldName());
            fileNameText.SetText(part.GetFileName());
        }

        public void CopyTransferEncodingTo(TextBuffer target)
        {
            target.Assign(transferEncodingText);
        }

        public string GetTransferEncoding()
        {
            return transferEncodingText.GetText();
        }

        public void SetEncodingMode(int mode)
        {
            encodingMode = mode;
        }

        public int GetEncodingMode()
        {
            return encodingMode;
        }

        /// <summary>
        /// Creates the content stream from the source path on first use, so callers never see null
        /// here.
        /// </summary>
        public ChannelStreams GetCurrentStream()
        {
            if (currentStream == null)
            {
                currentStream = new ChannelStreams(sourcePathText.GetText(), "");
            }
            return currentStream;
        }

        /// <summary>
        /// The old buffer is discarded only when a different instance replaces it; passing the same
        /// instance back keeps its data.
        /// </summary>
        public void SetCurrentStream(ChannelStreams stream)
        {
            if (currentStream != null && (object)currentStream != (object)stream)
            {
                currentStream.DiscardBuffer();
            }
            currentStream = stream;
        }

        /// <summary>
        /// Reads the whole input into memory before writing it to the current stream, which must
        /// already exist.
        /// </summary>
        private void LoadInputIntoCurrent()
        {
            ByteBuffer2 streamBuffer = new ByteBuffer2();
            WsSecurityUtil.CopyStreamTo(GetInputStream(), streamBuffer);
            currentStream.Write3(streamBuffer.ToByteArray());
        }

        private ChannelStreams GetCipherStream()
        {
            if (cipherStream == null)
            {
                cipherStream = new ChannelStreams(sourcePathText.GetText(), "");
            }
            return cipherStream;
        }

        /// <summary>
        /// Fills encodedStream, which GetEncodedStream must have created. A non-empty cipher stream
        /// is the source; otherwise the current content is used, loading the input first when that
        /// content is empty. Mode 2 base64-encodes through AuthEncodingStream, and any other mode
        /// copies bytes unchanged in 4096-byte chunks.
        /// </summary>
        private void EncodeToTransferStream()
        {
            ByteStream2 input = null;
            ChannelStreams source = GetCipherStream();
            if (!source.IsEmpty())
            {
                source.Rewind();
                input = source.CreateReadStream();
            }
            if (input == null)
            {
                if (GetInputStream() != null && GetCurrentStream().IsEmpty())
                {
                    LoadInputIntoCurrent();
                }
                currentStream.Rewind();
                input = currentStream.CreateReadStream();
            }
            // The write stream is opened before ResetForWrite, matching the order used in
            // EncodeCurrent.
            ByteStream2 stream2 = encodedStream.CreateWriteStream();
            encodedStream.ResetForWrite();
            AuthEncodingStream encoder = new AuthEncodingStream(null, new object());
            encoder.SetInputStream(input);
            encoder.SetOutputStream(stream2);
            if (encodingMode == 2)
            {
                encoder.SetMode(1);
                encoder.EncodeAll();
                return;
            }
            byte[] chunk = new byte[4096];
            while (true)
            {
                int count = input.qk(chunk);
                if (count <= 0)
                {
                    break;
                }
                stream2.bJ(chunk, 0, count);
            }
        }

        /// <summary>
        /// The reverse of encoding: reads encodedStream back into the current stream,
        /// base64-decoding when encodingMode is 2 and copying unchanged otherwise. encodedStream
        /// must already exist, whether through GetEncodedStream or AppendBytes.
        /// </summary>
        public void EncodeCurrent()
        {
            encodedStream.Rewind();
            ByteStream2 input = encodedStream.CreateReadStream();
            ByteStream2 stream2 = GetCurrentStream().CreateWriteStream();
            currentStream.ResetForWrite();
            AuthEncodingStream encoder = new AuthEncodingStream(null, new object());
            encoder.SetInputStream(input);
            encoder.SetOutputStream(stream2);
            if (encodingMode == 2)
            {
                encoder.SetMode(1);
                encoder.DecodeAll();
                return;
            }
            byte[] chunk = new byte[4096];
            while (true)
            {
                int count = input.qk(chunk);
                if (count <= 0)
                {
                    break;
                }
                stream2.bJ(chunk, 0, count);
            }
        }

        /// <summary>
        /// Overwrites the disposition only when a name or filename is set. For example, name "doc"
        /// and filename "a.xml" with quoting on give: attachment; name="doc"; filename="a.xml".
        /// </summary>
        private void BuildDisposition()
        {
            if (contentNameText.GetLength() > 0 || fileNameText.GetLength() > 0)
            {
                dispositionText.SetText("attachment");
                if (contentNameText.GetLength() > 0)
                {
                    if (quoteNames)
                    {
                        dispositionText.Add("; name=\"" + contentNameText.GetText() + "\"");
                    }
                    else
                    {
                        dispositionText.Add("; name=" + contentNameText.GetText());
                    }
                }
                if (fileNameText.GetLength() > 0)
                {
                    if (quoteNames)
                    {
                        dispositionText.Add("; filename=\"" + fileNameText.GetText() + "\"");
                    }
                    else
                    {
                        dispositionText.Add("; filename=" + fileNameText.GetText());
                    }
                }
            }
        }

        /// <summary>
        /// Builds the block once and reuses it until SetContentType clears it. It adds the
        /// disposition, the WriteHeaders lines and a transfer-encoding line of "base64" for mode 2
        /// or "binary" otherwise. The second CRLF supplies the blank line that ends a MIME header
        /// block.
        /// </summary>
        private void BuildEncodedHeaders()
        {
            if (headerText.GetLength() == 0)
            {
                BuildDisposition();
                WriteHeaders(headerText);
                headerText.Append(StringHelper.GetBytes("Content-Transfer-Encoding: "));
                if (encodingMode == 2)
                {
                    headerText.Append(StringHelper.GetBytes("base64"));
                }
                else
                {
                    headerText.Append(StringHelper.GetBytes("binary"));
                }
                headerText.Append(PlatformInfo.CrLfBytes);
                headerText.Append(PlatformInfo.CrLfBytes);
            }
        }

        /// <summary>
        /// Creates the stream on first use; with encode set it fills an empty stream by encoding,
        /// but leaves one that already has data untouched.
        /// </summary>
        private ChannelStreams GetEncodedStream(bool encode)
        {
            if (encodedStream == null)
            {
                encodedStream = new ChannelStreams(sourcePathText.GetText(), "");
            }
            if (encode && encodedStream.IsEmpty())
            {
                EncodeToTransferStream();
            }
            return encodedStream;
        }

        /// <summary>
        /// Writes the header block and then the encoded body in 4096-byte chunks, and afterwards
        /// discards the encoded buffer.
        /// </summary>
        public void WriteEncodedTo(ByteStream2 output)
        {
            BuildEncodedHeaders();
            output.kG(headerText.GetBytes());
            ChannelStreams encoded = GetEncodedStream(true);
            byte[] chunk = new byte[4096];
            encoded.Rewind();
            ByteStream2 input = encoded.CreateReadStream();
            while (true)
            {
                int outLen = input.qk(chunk);
                if (outLen <= 0)
                {
                    break;
                }
                output.bJ(chunk, 0, outLen);
            }
            encoded.DiscardBuffer();
        }

        /// <summary>
        /// Serves the header block byte by byte, then the encoded body. With a 100-byte header,
        /// positions 0 to 99 return header bytes; at position 100 the encoded stream is opened, and
        /// that call and later ones read from it. Returns -1 if the encoded stream was never
        /// opened.
        /// </summary>
        public int ReadByte()
        {
            BuildEncodedHeaders();
            if (readPosition >= 0L && readPosition < headerText.GetLength())
            {
                byte ch = headerText.GetBytes()[(int)readPosition];
                readPosition += 1L;
                return ch;
            }
            if (readPosition == headerText.GetLength())
            {
                ChannelStreams temp = GetEncodedStream(true);
                temp.Rewind();
                readStream = temp.CreateReadStream();
            }
            readPosition += 1;
            if (readStream != null)
            {
                return readStream.ReadByte();
            }
            return -1;
        }

        /// <summary>
        /// Moves the current stream into the cipher slot, discarding any earlier cipher stream, and
        /// runs the key and algorithm transform into a fresh stream. On failure that stream is
        /// discarded and the error is wrapped in PgpException. Without the complete attachment
        /// transform, the result simply becomes the current stream.
        /// </summary>
        public void DecryptAttachment(ByteBuffer3 key, string algorithm, TextBuffer digest)
        {
            if (cipherStream != null)
            {
                cipherStream.DiscardBuffer();
            }
            cipherStream = currentStream;
            cipherStream.Rewind();
            ChannelStreams completedocStream = new ChannelStreams(sourcePathText.GetText(), "");
            try
            {
                WsSecurityUtil.EncryptStream(cipherStream.CreateReadStream(), completedocStream.CreateWriteStream(), algorithm, key);
            }
            catch (Exception exception)
            {
                completedocStream.DiscardBuffer();
                throw new PgpException(exception);
            }
            if (attachmentTransformText.Equal(CompleteTransformUri))
            {
                completedocStream.Rewind();
                try
                {
                    // With the complete transform, the decrypted bytes start with their own header
                    // block, so everything up to the first double CRLF is read as headers and
                    // parsed into this part.
                    BoundaryReader conreader = new BoundaryReader(completedocStream.CreateReadStream(), PlatformInfo.DoubleCrLfBytes);
                    conreader.SetInlineBoundary(false);
                    conreader.SetBoundary(PlatformInfo.DoubleCrLfBytes);
                    byte[] headersBytes = conreader.ReadAllBytes();
                    ParseResult status = new ParseResult(false);
                    if (headersBytes == null || !WsSecurityUtil.WriteDecodedXml(this, headersBytes, status))
                    {
                        throw new PgpException(1224, "Cannot parse the decrypted attachment heaaders.");
                    }
                    try
                    {
                        // ReadPartContent writes into encodedStream, so a fresh stream is put in
                        // its place and then promoted to current content, and the previous encoded
                        // stream is put back.
                        ChannelStreams temp = encodedStream;
                        encodedStream = new ChannelStreams(sourcePathText.GetText(), "");
                        SoapSecurityMessage.ReadPartContent(this, conreader, digest);
                        currentStream = encodedStream;
                        encodedStream = temp;
                        return;
                    }
                    catch (IOException)
                    {
                        throw new PgpException(1224, "Cannot parse the decrypted attachment content.");
                    }
                }
                finally
                {
                    // The intermediate stream is discarded on every exit from the
                    // complete-transform path, including the successful return.
                    completedocStream.DiscardBuffer();
                }
            }
            currentStream = completedocStream;
        }

        /// <summary>
        /// Loads the input when the current stream is empty, then streams the current content
        /// through the key and algorithm transform into the cipher stream, which
        /// EncodeToTransferStream then prefers.
        /// </summary>
        public void EncryptAttachment(ByteBuffer3 key, string algorithm)
        {
            if (GetInputStream() != null && GetCurrentStream().IsEmpty())
            {
                LoadInputIntoCurrent();
            }
            currentStream.Rewind();
            ByteStream2 inStream = currentStream.CreateReadStream();
            ByteStream2 outStream = GetCipherStream().CreateWriteStream();
            WsSecurityUtil.DecryptStream(inStream, outStream, algorithm, key);
        }

        public bool IsSigned()
        {
            return signed;
        }

        public void SetSigned(bool value)
        {
            signed = value;
        }

        public bool IsAppending()
        {
            return appending;
        }

        public void SetAppending(bool value)
        {
            appending = value;
        }

        public void SetEncrypted(bool value)
        {
            encrypted = value;
        }

        public ByteStream2 GetInputStream()
        {
            return inputStream;
        }

        public void SetInputStream(ByteStream2 stream)
        {
            inputStream = stream;
        }

        public void SetContentBytes(byte[] data)
        {
            GetCurrentStream().Write3(data);
        }

        public void WriteCurrentTo(ByteBuffer2 output)
        {
            GetCurrentStream().CopyTo(output);
        }

        /// <summary>
        /// Closes and drops the input stream only when retained is true; errors from closing are
        /// ignored, and the reference is cleared either way.
        /// </summary>
        public void CloseInput()
        {
            if (!retained)
            {
                return;
            }
            if (inputStream != null)
            {
                try
                {
                    inputStream.ou();
                }
                catch (IOException)
                {
                }
                inputStream = null;
            }
        }

        public override string ToString()
        {
            return contentIdText.GetText() + ":" + contentTypeText.GetText();
        }

        /// <summary>
        /// Discards all three stream buffers that exist, then closes the input through CloseInput,
        /// subject to the same retained check.
        /// </summary>
        public void CloseStreams()
        {
            if (currentStream != null)
            {
                currentStream.DiscardBuffer();
            }
            if (cipherStream != null)
            {
                cipherStream.DiscardBuffer();
            }
            if (encodedStream != null)
            {
                encodedStream.DiscardBuffer();
            }
            CloseInput();
        }

        public void CopyContentNameTo(TextBuffer target)
        {
            target.Assign(contentNameText);
        }

        public string GetContentName()
        {
            return contentNameText.GetText();
        }

        public void SetContentName(string value)
        {
            contentNameText.SetText(value);
        }

        public void CopyFileNameTo(TextBuffer target)
        {
            target.Assign(fileNameText);
        }

        public string GetFileName()
        {
            return fileNameText.GetText();
        }

        public void SetFileName(string value)
        {
            fileNameText.SetText(value);
        }

        /// <summary>
        /// Compares case-insensitively, so "Text/XML" counts, but "text/plain" and XML types with a
        /// "+xml" suffix do not.
        /// </summary>
        public static bool IsTextOrXml(string mediaType)
        {
            return StringHelper.EqualsIgnoreCase(mediaType, "text/xml") || StringHelper.EqualsIgnoreCase(mediaType, "application/xml");
        }

        public bool IsRetained()
        {
            return retained;
        }

        public void SetRetained(bool value)
        {
            retained = value;
        }
    }
}
