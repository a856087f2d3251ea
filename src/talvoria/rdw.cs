namespace talvoria
{
    internal sealed class RDw : RCD
    {
        internal int s;
        internal byte[] v;

        public RDw(byte[] data)
        {
            v = data;
        }

        public byte[] J()
        {
            return v;
        }

        public override void PC(byte[] data)
        {
            EN(data, 0, data.Length);
        }

        public override void EN(byte[] data, int offset, int count)
        {
            // The array grows by count; data is copied in after the existing data.
            int end = v.Length;
            byte[] grown = new byte[count + end];
            RBH.Y(v, 0, grown, 0, end);
            RBH.Y(data, offset, grown, end, count);
            v = grown;
        }

        // Need to take care to avoid extending buffer inappropriately
        // due to never clearing out old data
        public override int tm()
        {
            // Every 64K or so we need to shrink again
            if (s > 65536) {
                byte[] remaining = new byte[v.Length - s];
                RBH.Y(v, s, remaining, 0, (v.Length - s));
                v = remaining;
                s = 0;
            }

            if (s >= v.Length) {
                return -1;
            }
            // Masking gives 0 to 255, keeping -1 free for end of data.
            return v[s++] & 0xFF; // Strip sign bit
        }

        public override int kP(byte[] buffer)
        {
            return EF(buffer, 0, buffer.Length);
        }

        public override int EF(byte[] buffer, int offset, int count)
        {
            int read = 0;
            int value = -1;
            for (; read < count; read++) {
                value = tm();
                if (value == -1) {
                    break;
                }
                // A null buffer lets callers skip bytes without copying them.
                if (buffer != null) {
                    buffer[offset + read] = (byte) value;
                }
            }
            return read;
        }
    }
}
