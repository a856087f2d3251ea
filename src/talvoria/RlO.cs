namespace talvoria {
    /// <summary>
    /// Feeds input through in steps of a fixed byte count. Each step is handed whole to QS, which
    /// sets the size of the next step with a(n). A size of 0 means finished.
    /// </summary>
    internal class RlO {
        private int bytesNeeded; // number of bytes the next step waits for
        private int position; // start of the unprocessed data in the buffer
        private RBx buffer = new RBx();  // internal buffer

        public RlO() {
            I();
        }

        public bool a() {
            return bytesNeeded == 0;
        }

        public void I() {
            buffer.w();
            bytesNeeded = 0;
            position = 0;
        }

        public int g() {
            return bytesNeeded;
        }

        public void a(int count) {
            bytesNeeded = count;
        }

        /// <summary>
        /// Returns how many of the length bytes passed in were used. Bytes after the final step
        /// stay unused, so the caller can hand them to the next stage.
        /// </summary>
        public int I(byte[] data, int offset, int length) {
            int consumed = offset;
            buffer.J(data, length);

            while (bytesNeeded > 0 && length > 0) {
                int available = buffer.n() - position;
                if (bytesNeeded <= available) {
                    // enough data is buffered for the next step
                    int used = (length + bytesNeeded + position) - buffer.n();
                    consumed += used;
                    length -= used;

                    int count = bytesNeeded;
                    // QS receives the whole buffer array, with the step starting at position, and
                    // may change bytesNeeded before the loop checks it again.
                    QS(buffer.X(), position, count);
                    position += count;
                } else {
                    // not enough data buffered yet
                    consumed += length;
                    length = 0;
                    break;
                }
            }
            return consumed - offset;
        }

        public virtual void QS(byte[] data, int offset, int count) {
        }
    }
}
