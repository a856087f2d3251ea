/*
 * Buffers single-byte writes in a 1000-byte array and forwards all bytes, in order, to an optional
 * RCD output and an optional RAT listener. Named positions are kept only when there is an output,
 * no listener, and an underlying stream that can seek. With them a caller can seek back, patch
 * bytes and then return to the end.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace talvoria
{
    internal sealed class RHD : RHl {
        internal long D;
        private RCD output;
        private RAT listener;
        /// <summary>
        /// Number of bytes pending in kyt; every other write path sends them first, so the bytes
        /// keep their order.
        /// </summary>
        internal int u;

        private bool closeOnFlush;
        public void bA(bool b){ closeOnFlush = b; }

        /// <summary>
        /// Parallel lists: r holds mark names and i holds the stream position at the same index.
        /// </summary>
        internal RCi r = new RCi();
        internal RCi i = new RCi();
        internal byte[] kyt = new byte[1000];

        public RHD (RCD stream, RAT observer) {
            output = stream;
            listener = observer;
        }

        public void Qi(byte[] buffer, int offset, int count) {
            if (u != 0) {
                if (output != null) output.EN(kyt, 0, u);
                if (listener != null) listener.Qd(kyt, 0, u);
                u = 0;
            }
            if (count != 0) {
                if (output != null) output.EN(buffer, offset, count);
                if (listener != null) listener.Qd(buffer, offset, count);
            }
        }

        /// <summary>
        /// Example: when kyt already holds 1000 bytes, those are sent before the new byte becomes
        /// kyt[0].
        /// </summary>
        public void bN (int value) {
            if (u == kyt.Length) {
                if (output != null) output.EN(kyt, 0, kyt.Length);
                if (listener != null) listener.Qd(kyt, 0, kyt.Length);
                u = 0;
            }
            kyt[u++] = (byte)value;
        }

        public void PO () {
            Qi(null, 0, 0);
            if (output != null) output.AV();
        }

        public void PE () {
            Qi(null, 0, 0);
            if (output != null && closeOnFlush) output.tG();
        }

        /// <summary>
        /// Sends pending bytes first so that Position includes them; does nothing when named
        /// seeking is unavailable.
        /// </summary>
        public void by (string name) {
            if      (output != null && listener == null && output.A.CanSeek) {
                Qi(null, 0, 0);
                r.Add(name);
                i.Add(output.A.Position);
            }
        }
        /// <summary>
        /// Saves the current position in D for PQ, then seeks to the most recent mark with this
        /// name, so a later duplicate wins.
        /// </summary>
        public bool br (string name) {
            // Only basic underlying stream seeks support
            if      (listener != null || output == null || !output.A.CanSeek) return false;
            Qi(null, 0, 0);
            D = output.A.Position;
            for (int index=this.r.T()-1; index >= 0; --index)
                // return back TRUE only if name match it is.
                if (((string)r.s(index)).Equals(name))
            {
                output.A.Seek((long)this.i.s(index),SeekOrigin.Begin);
                return true;
            }

            return false;
        }
        public void PQ () {
            // Only basic underlying stream seeks support
            if      (listener != null || output == null || !output.A.CanSeek) return;
            Qi(null, 0, 0);
            output.A.Seek(D,SeekOrigin.Begin);
        }
        /// <summary>
        /// True when named seeking is unavailable; RHP takes this as a reason to set the
        /// data-descriptor flag.
        /// </summary>
        public bool Pk () {
            return listener == null && output != null && output.A.CanSeek ? false : true;
        }
    }
}
