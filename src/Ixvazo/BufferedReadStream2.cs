using System;

namespace Ixvazo{
    internal sealed class BufferedReadStream2:ByteStream2{
        /// <summary>Where to request characters from.
        /// </summary>
        private ByteStream2 source;
        /// <summary>How many characters have been put into the saved buffer.
        /// </summary>
        private int bufferedCount;
        /// <summary>How many characters have been read in the saved buffer.
        /// </summary>
        private int readPosition;
        /// <summary>The temporary buffer to hold chars that are read.
        /// </summary>
        private byte[] buffer = new byte[65536];
        /// <summary>Store where to read characters from.
        /// </summary>
        public BufferedReadStream2(ByteStream2 b)
        {
            source = b;
        }
        
        /// <summary> Fill the local buffer.
        /// </summary>
        /// <returns>Whether the buffer has chars
        /// </returns>
        public bool EnsureBuffered(){
            // The source is read again only once every buffered byte has been used.
            if (readPosition >= bufferedCount) {
                bufferedCount = source.Read(buffer);
                readPosition = 0;
            }
            return readPosition < bufferedCount;}
        public override int GetRemaining(){
            // The count is the source's, so bytes already read ahead into the buffer are not included.
            return source.GetRemaining();}
        /// <summary> Return one character from the buffer.
        /// </summary>
        /// <returns> One character from the buffer.
        /// </returns>
        public override int ReadByte(){
            if (readPosition >= bufferedCount) {
                bufferedCount = source.Read(buffer);
                readPosition = 0;
            }
            // A zero or negative count from the source is passed back to the caller as end of
            // data.
            if (bufferedCount <= 0) {
                return bufferedCount;}
            return buffer[readPosition++];}
        /// <summary> Read chars from the buffer.
        /// </summary>
        /// <param name="b">The buffer to put them in.
        /// </param>
        /// <returns>How many chars were in the buffer.
        /// </returns>
        public override int Read(byte[] b)
        {
            return ReadRange(b, 0, b.Length);
        }
        /// <summary> Read chars from the buffer.
        /// </summary>
        /// <param name="b">   Where to store the chars.
        /// </param>
        /// <param name="c">Offset from which the buffer starts filling.
        /// </param>
        /// <param name="d">   How many chars to try to fill.
        /// </param>
        /// <returns>How many things were filled.  Can be anywhere from 0..d.
        /// </returns>
        public override int ReadRange(byte[] b, int c, int d) {
            int e = 0;
            for (;e < d; ) {
                if (readPosition >= bufferedCount) {
                    bufferedCount = source.Read(buffer);
                    readPosition = 0;
                }
                // When the source is exhausted, the bytes already copied are returned; -1 is
                // returned only when none were copied.
                if (bufferedCount <= 0) {
                    if (e != 0) {
                        return e;
                    }
                    return -1;
                }
                // Copies as much as the buffer holds, limited by the room left in the request.
                int f = System.Math.Min(bufferedCount - readPosition, d - e);
                SystemUtils.CopyElements(buffer, readPosition, b, c, f);
                readPosition += f;
                c += f;
                e += f;
            }
            return e;}

        /// <summary> Close the buffer.
        /// </summary>
        public override void Close(){
            // Closing this wrapper also closes the source stream.
            source.Close();}
    }
}
