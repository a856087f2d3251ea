/*
 * Represents a PUBLISH packet, either decoded from received bytes or built for sending. Decoding
 * reads the topic and, above QoS 0, the packet identifier; w() later re-walks the variable header
 * to return the payload. Building writes the flags, topic and identifier at construction and
 * leaves the property block and payload to EH, so properties set through B or p must be in place
 * before the first EH call. Properties are parallel name and value lists, with user properties
 * held as "key:value" strings.
 */
using System;
using System.Runtime.CompilerServices;

namespace talvoria {

    internal sealed class Rxz : Rfs {
        private string Subject;
        private int propLength;
        private long creationTime;
        private bool readPropertyLength = false;
        private byte[] emptyProperties = RHH.kzw;
        private RBP properties = new RBP();
        private RBP values = new RBP();
        public Rxz(byte[] header) : base(header) {
            this.Subject = this.z();
            if (K() > 0) {
                this.s(this.DN());
            }
            // Set to 6 for QoS 2 and 5 otherwise; X(int) overwrites it.
            this.propLength = this.K() == 2 ? 6 : 5;
        }
        public Rxz(bool first, int qos, bool retain, string subject, int length, byte[] options) : base(3) {
            // DUP is set only for nonzero QoS, and the identifier is written only above QoS 0;
            // options is kept as the payload EH appends.
            Y(qos != 0 & first);
            this.D(qos);
            base.X(retain);
            this.v(subject);
            if (qos > 0) {
                g(length);
            }
            this.emptyProperties = options;
            this.s(length);
            this.Subject = subject;
            this.propLength = -1;
        }

        public string f() {
            return this.Subject;
        }
        public int X() {
            return this.propLength;
        }
        public bool c() {
            return this.v();
        }
        public bool o() {
            return this.R();
        }

        public long I() {
            return this.creationTime;
        }

        public int U() {
            int n = this.properties.J("PayloadFormatIndicator");
            if (n < 0) {
                return 0;
            }
            return this.values.D(n);
        }
        public string D() {
            int n = this.properties.J("ContentType");
            if (n < 0) {
                return "";
            }
            return this.values.L(n);
        }
        public string L() {
            int n = this.properties.J("ResponseTopic");
            if (n < 0) {
                return "";
            }
            return this.values.L(n);
        }
        public string J() {
            int n = this.properties.J("CorrelationData");
            if (n < 0) {
                return "";
            }
            return this.values.L(n);
        }
        public int q() {
            int n = this.properties.J("MessageExpInterval");
            if (n < 0) {
                return 0;
            }
            return this.values.D(n);
        }
        /// <summary>
        /// Joins every SubscriptionIdentifier value in list order, searching on from just past each
        /// match: values 3 and 7 give "3,7", none gives "".
        /// </summary>
        public string h() {
            string s = "";
            int pos = this.properties.J("SubscriptionIdentifier");
            while (pos >= 0) {
                s = s + this.values.D(pos).ToString() + ",";
                pos = this.properties.B("SubscriptionIdentifier", pos = pos + 1);
            }
            if (s.EndsWith(",", System.StringComparison.Ordinal)) {
                s = RHz.Nv(s, 0, s.Length - 1);
            }
            return s;
        }
        public int s() {
            int n = this.properties.J("TopicAlias");
            if (n < 0) {
                return 0;
            }
            return this.values.D(n);
        }
        public void o(RBP properties, RBP values) {
            properties.e();
            values.e();
            for (int i = 0; i < this.properties.s(); i++) {
                if (RHz.It(this.properties.L(i), "UserProperty")) {
                    // Stored user properties are "key:value" strings; a missing key or value
                    // becomes "".
                    string[] kv = RHz.w(this.values.L(i), ":", true, false);
                    properties.p(kv.Length != 0 ? kv[0] : "");
                    values.p(kv.Length > 1 ? kv[1] : "");
                }
            }
        }
        /// <summary>
        /// base.s() is called because this class's own s() returns the topic alias. What remains
        /// after the topic, identifier and property block is the payload: remaining length 12, a
        /// 3-byte topic and QoS 1 leave 12 - 5 - 2 = 5 bytes.
        /// </summary>
        public byte[] w() {
            base.s();
            int leftLen = this.a();
            int strLen = this.DN();
            this.q(strLen);
            leftLen -= strLen + 2;
            if (K() > 0) {
                strLen = this.DN();
                leftLen -= 2;
            }
            if (this.readPropertyLength) {
                int propStart = this.DD();
                int pl = this.DC();
                this.q(pl);
                leftLen -= this.DD() - propStart;
            }
            return this.q(leftLen);
        }

        public void X(int expiry) {
            propLength = expiry;
            // Also stamps the creation time returned by I().
            this.creationTime = RBH.B();
        }
        public void K(bool value) {
            this.readPropertyLength = value;
        }
        public void B(RBP properties, RBP values) {
            this.properties.e();
            this.values.e();
            // A null argument leaves both lists empty; otherwise values needs at least as many
            // entries as properties.
            if (properties == null || values == null) {
                return;
            }
            for (int i = 0; i < properties.s(); i++) {
                this.properties.p(properties.L(i));
                this.values.p(values.L(i));
            }
        }
        public void p(RBP properties, RBP values) {
            // Walking backwards keeps each removal from shifting entries not yet visited.
            for (int i = this.properties.s() - 1; i >= 0; i--) {
                if (RHz.It(this.properties.L(i), "UserProperty")) {
                    this.properties.f(i);
                    this.values.f(i);
                }
            }
            for (int i1 = 0; i1 < properties.s(); i1++) {
                this.properties.p("UserProperty");
                this.values.p(properties.L(i1) + ":" + values.L(i1));
            }
        }

        public override byte[] EH() {
            // Only the first encoding appends the property block and then the payload, after the
            // identifier the constructor wrote.
            if (a() < 0) {
                if (this.readPropertyLength) {
                    iTz opts = new iTz();
                    RxH.v(opts, this.properties, this.values);
                    T(opts.K());
                }
                T(this.emptyProperties);
            }
            return base.EH();
        }
    }

}
