using System;

namespace Ixvazo {
    internal sealed class MimeAttachment : MimePart2 {
        public MimeAttachment(bool flag, MimeDocument document) : base(flag, document) {
        }

        public MimeAttachment() : this("", "", "") {
        }

        public MimeAttachment(string fileName) : this(fileName, "", "") {
        }

        public MimeAttachment(string fileName, string contentType) : this(fileName, contentType, "") {
        }

        public MimeAttachment(string fileName, string contentType, string headers) {
            this.SetFileName(fileName);
            if (contentType.Length > 0) {
                this.ParseContentType(contentType);
            }
            this.SetHeadersFromString(headers);
        }

        /// <summary>
        /// Returns the contents of the part.
        /// @return The part data.
        /// </summary>
        public byte[] GetHeaderString() {
            return GetData();
        }

        /// <summary>
        /// Returns the source stream of the part.
        /// </summary>
        public ByteStream2 GetContentTypeParams() {
            return GetSource();
        }

        /// <summary>
        /// Returns the stream the part is saved to.
        /// </summary>
        public ByteStream2 GetSecondaryPayload() {
            return this.GetSaveSink();
        }

        /// <summary>
        ///  Sets the contents of the part.
        /// @param data The part data.
        /// </summary>
        public void SetContent(byte[] data) {
            SetData(data);
        }

        /// <summary>
        /// Sets the contents of the part.
        /// @param data The byte buffer which contains the part data.
        /// @param offset Index in the buffer at which to begin copying.
        /// @param length Count of bytes to copy.
        /// </summary>
        public void SetContentRange(byte[] data, int offset, int length) {
            this.SetDataRange(data, offset, length);
        }

        /// <summary>
        /// Sets the sink stream of the part.
        /// @param stream The sink stream.
        /// </summary>
        public void SetPrimaryPayload(ByteStream2 stream) {
            this.SetSink(stream);
        }

        /// <summary>
        /// Saves the part to the given stream.
        /// @param stream The stream to save to.
        /// </summary>
        public void SetSecondaryPayload(ByteStream2 stream) {
            this.SaveTo(stream);
        }
    }
}
