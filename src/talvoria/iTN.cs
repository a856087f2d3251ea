namespace talvoria {
    using System;

    internal abstract class iTN {
        protected internal isC D;
        protected internal isB P;
        protected internal int u;

        public abstract int tV();

        public isC f() {
            return this.D;
        }

        public isB g() {
            return this.P;
        }

        public int K() {
            return this.u;
        }

        /// <summary>
        /// An empty password is treated the same as a null one and takes the factory without a
        /// password.
        /// </summary>
        protected internal static iis q(string keyType, string keyPassword) {
            if ((keyPassword != null) && keyPassword.Length > 0) {
                return iis.h(keyType, keyPassword);
            }
            return iis.c(keyType);
        }

        /// <summary>
        /// Reverses the array in place and returns that same array, so the caller's buffer is
        /// changed, for example {1,2,3} becomes {3,2,1}.
        /// </summary>
        protected static byte[] Y(byte[] value) {
            Array.Reverse(value, 0, value.Length);

            return value;
        }
    }
}
