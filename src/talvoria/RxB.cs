using System.Runtime.CompilerServices;

namespace talvoria {
    internal sealed class RxB : iND {

        private RxH client;

        private bool rtorlelixing;
        public RxB(RxH client) : base(null, ((RHH)client).r) {
            this.client = client;
            this.Init();
        }

        /// <summary>
        /// Sets the rtorlelix flag for the length of the base call and clears it in the finally
        /// block, so it is cleared even when the call throws.
        /// </summary>
        public void p() {
            rtorlelixing = true;
            try {
                base.WP();
            }
            finally {
                rtorlelixing = false;
            }
        }

        public override void mj(int rc, string status) {
            client.mj(rc, status);
        }
        public override void mZ(int rc, string status) {
            // The base handler runs before the client sees the event.
            base.mZ(rc, status);
            client.mZ(rc, status);
        }
        public override void FG(int rc, string reason) {
            client.FG(rc, reason);
        }
        public override void ti() {
            client.ti();
        }
        public override void t(string fname) {
            client.t(fname);
        }
        /// <summary>
        /// Packet data is passed on to the client only while no rtorlelix is running, so traffic
        /// from the rtorlelix itself stays hidden.
        /// </summary>
        public override void Eu(int protocol, byte[] packet, bool read) {
            if (!rtorlelixing) {
                client.GW(packet, read);
            }
        }
        public override void yH(string subject, int protocol, string domain, string target) {
            client.yH(subject, protocol, domain, target);
        }
        public override void t(byte[] data, string subject, string domain, string target, bool[] end) {
            client.t(data, subject, domain, target, end);
        }

        private void Init() {
            h("mqtt");
            B(2);
            ((iGH) this).D(false);
        }
    }

}
