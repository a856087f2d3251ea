/*
 * Adapts an RBQ store as the RHl sink used by RHP, passing writes straight through and supporting
 * named marks in the store. Marks are kept as parallel name and position lists. br seeks to a mark
 * while remembering where it was, and PQ returns there.
 */
using System;

namespace talvoria
{
    internal sealed class RHe : RHl
    {
        private bool commitOnFlush;

        internal long M;

        public void bA(bool value)
        {
            this.commitOnFlush = value;
        }

        internal RCi A = new RCi();
        internal RCi W = new RCi();

        private RBQ store;
        public RHe(RBQ store)
        {
            this.store = store;
        }

        public void Qi(byte[] buffer, int offset, int count)
        {
            this.store.e(buffer, offset, count);
        }

        /// <summary>
        /// Passthrough all write functions
        /// </summary>
        public void bN(int value)
        {
            this.store.c(value);
        }

        public void PO()
        {
            //no op, for subclassing
        }

        /// <summary>
        /// Calls store.w with the current position. If commitOnFlush is set, it then commits
        /// through store.v, even when store.w throws.
        /// </summary>
        public void PE()
        {
            try
            {
                this.store.w(this.store.e());
            }
            finally
            {
                if (this.commitOnFlush)
                {
                    this.store.v();
                }

            }
        }

        /// <summary>
        /// Marks the current position under the given name.
        /// </summary>
        public void by(string name)
        {
            this.A.Add(name);
            this.W.Add(this.store.e());
        }

        /// <summary>
        /// Moves back to the position last marked under the given name.
        /// </summary>
        public bool br(string name)
        {
            // Saves the current position in M, then seeks to the latest mark with this name, so
            // duplicate names resolve to the newest mark.
            this.M = this.store.e();
            for (int index = this.A.T() - 1; index >= 0; index--)
            {
                if (((string)this.A.s(index)).Equals(name))
                {
                    this.store.e((long)this.W.s(index));
                    return true;
                }

            }

            return false;


        }

        public void v()
        {
            this.store.w(this.store.e());
        }

        public void PQ()
        {
            this.store.e(this.M);
        }

        /// <summary>
        /// Always false, so this sink by itself never makes RHP set the data-descriptor flag.
        /// </summary>
        public bool Pk()
        {
            return false;
        }

    }

}
