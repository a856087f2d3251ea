/*
 * Holds a password string for an AtomBase-derived value, starting empty, readable through K and
 * replaceable through v, where null becomes empty; Clone gives a memberwise copy.
 */
namespace talvoria {
    internal sealed class iTB : Ixvazo.AtomBase {
        private string password = "";

        internal static byte[] IK;

        public iTB() : base() {
        }

        public iTB(string password) : base() {
            this.password = password;
        }

        public string K() {
            return this.password;
        }

        public void v(string value) {
            this.password = value == null ? "" : value;
        }

        public override object Clone() {
            return base.MemberwiseClone();
        }
    }
}
