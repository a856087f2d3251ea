namespace talvoria {
    /// <summary>
    /// Concrete entry type for this component.
    /// </summary>
    internal sealed class RlP : RDP {

        public RlP() {
        }

        public RlP(string str) : base(str) {
        }

        public RlP(string str, string str2) : base(str, str2) {
        }

        public RlP(string str, RCD readerstream) : base(str, readerstream) {
        }
        
        /// <summary>
        /// Makes a copy of the current object.
        /// </summary>
        /// <returns></returns>
        public override object Clone() {
            // Shallow copy. Reference fields such as streams and byte arrays are shared with the
            // original.
            return this.MemberwiseClone();
        }
    }
}
