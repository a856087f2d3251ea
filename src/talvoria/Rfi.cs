/*
 * Builds the body of a SUBSCRIBE or UNSUBSCRIBE packet on the Rfs encoder and reads the trailing
 * per-topic bytes of a reply packet. The constructor sets the fixed-header QoS bits, writes the
 * two-byte packet identifier and stores the topic-list string, QoS-list string and delimiter. EH
 * later splits and validates those strings and appends the optional property block and the topics,
 * before the base class writes the remaining length. Type 10 counts as unsubscribe; other types
 * get a requested-QoS byte after each topic.
 */
using System;
using System.Runtime.CompilerServices;

namespace talvoria {

    internal sealed class Rfi : Rfs {
        private int subCount;
        private bool unsubscribing;
        private string[] subjects;
        private int[] qos;
        private byte[] options;
        private bool readPropertyLength;
        private int subscriberID;
        private string domain = "";
        private string subject = "";
        private string subjectDelimiter = ",";
        /// <summary>
        /// Per-topic option bytes OR-ed into each requested-QoS byte; an empty array leaves the QoS
        /// byte unchanged.
        /// </summary>
        private byte[] emptyProperties = RHH.kzw;

        /// <summary>
        /// D(1) makes the first byte (type &lt;&lt; 4) | 0x02; the identifier is written here so it
        /// precedes everything EH appends.
        /// </summary>
        public Rfi(int type, int packetID, string subject, string dom, string delim) : base(type) {
            this.D(1);
            this.s(packetID);
            g(packetID);
            this.subjectDelimiter = delim;
            unsubscribing = type == 10;
            domain = dom;
            this.subject = subject;
        }
        public string s() {
            return domain;
        }
        public string e() {
            return subject;
        }
        public int f() {
            return subCount;
        }
        public string[] w() {
            return subjects;
        }
        public int[] I() {
            return this.qos;
        }
        public byte[] p() {
            return options;
        }
        public bool K() {
            return unsubscribing;
        }
        public void X(int id) {
            subCount = id;
        }
        public void I(byte[] data) {
            options = data;
        }
        public void M(bool flag) {
            this.readPropertyLength = flag;
        }
        public void c(int length) {
            subscriberID = length;
        }
        public void R(byte[] encodedOptions) {
            emptyProperties = encodedOptions;
        }
        /// <summary>
        /// Reads the bytes after a reply's identifier and property block: from the remaining length
        /// it subtracts the two-byte identifier and, when readPropertyLength is set, the varint
        /// plus the bytes it covers. Example: remaining length 8 with property length 2 gives 8 - 2
        /// - 3 = 3 bytes.
        /// </summary>
        public void h(Rfs src) {
            int propStart = src.a();
            src.DN();
            propStart -= 2;
            if (this.readPropertyLength) {
                int propStStart = src.DD();
                int propLen = src.DC();
                if (propLen > 0) {
                    src.q(propLen);
                }
                propStart -= src.DD() - propStStart;
            }
            options = src.q(propStart);
        }
        public void p(Rfs src) {
            this.h(src);
        }

        private string[] ParseTopics(string subject, string delim)
        {
            if (subject == null || subject.Length == 0) {
                throw new RBi(503, "Must supply at least one topic filter.");
            }
            string[] subjects = this.Split(subject, delim);
            for (int i = 0; i < subjects.Length; i++) {
                this.ValidateTopic(subjects[i]);
            }
            return subjects;
        }

        private int[] ParseQos(string qos)
        {
            string[] q = RHz.w(qos, ",", true, false);
            int[] qa = new int[q.Length];
            for (int i = 0; i < qa.Length; i++) {
                qa[i] = RHz.xs(q[i]);
                if (qa[i] > 2 || qa[i] < 0) {
                    throw new RBi(505, "Invalid QoS '" + qa[i].ToString() + "' in '" + qos + "'; must be 0, 1, or 2.");
                }
            }
            return qa;
        }

        /// <summary>
        /// Only non-empty pieces are kept, so leading, trailing or repeated delimiters add nothing:
        /// "a,,b" with "," yields a and b.
        /// </summary>
        private string[] Split(string topics, string delim)
        {
            RCi list = new RCi();
            int pos = 0;
            while ((pos = topics.IndexOf(delim, System.StringComparison.Ordinal)) >= 0) {
                if (pos > 0) {
                    list.Add((object) RHz.Nv(topics, 0, pos));
                    topics = RHz.IM(topics, pos);
                }
                topics = RHz.IM(topics, delim.Length);
            }
            if (topics.Length > 0) {
                list.Add((object) topics);
            }
            return (string[]) (object) list.ToArray(typeof (string));
        }

        private void ValidateTopic(string topic) {
            // The 1..65535 range applies to the encoded byte count, as written in the length
            // prefix, not to the character count.
            int ci = RHz.Hr(topic).Length;
            if (ci < 1 || ci > 65535) {
                throw new RBi(503, "Topic filter must be between '1' and '65535' characters long.");
            }
            if (topic.Contains("#")) {
                if (topic.Length == 1) {
                    return;
                }
                int hPos = topic.IndexOf("#", System.StringComparison.Ordinal);
                // '#' must be the last character and follow '/': "a/#" passes, "a#" and "#/a"
                // fail, and a second '#' fails because the first is then not last.
                if (topic.Length - 1 != hPos || topic[hPos - 1] != '/') {
                    throw new RBi(503, "Invalid usage of '#' wildcard in topic filter.");
                }
            }
            char[] rs = topic.ToCharArray();
            int ca = rs.Length;
            for (int i = 0; i < ca; i++) {
                int ch1 = i - 1 < 0 ? 0 : (int) rs[i - 1];
                int ch2 = i + 1 >= ca ? 0 : (int) rs[i + 1];
                // '+' needs '/' or a string end on each side, where a neighbour outside the string
                // counts as 0: "a/+/b" passes, "a+" fails.
                if (rs[i] == '+' && (ch1 != 47 && ch1 != 0 || ch2 != 47 && ch2 != 0)) {
                    throw new RBi(503, "Invalid usage of '+' wildcard in topic filter.");
                }
            }
        }

        public override byte[] EH()
        {
            // Appends the body only before the first encoding, so repeated calls return the same
            // bytes.
            if (a() < 0) {
                bool sub = !unsubscribing;
                if (this.readPropertyLength) {
                    iTz optionWriter = new iTz();
                    RBP properties = new RBP();
                    RBP values = new RBP();
                    if (subscriberID > 0) {
                        properties.p("SubscriptionIdentifier");
                        values.q(subscriberID);
                    }
                    RxH.v(optionWriter, properties, values);
                    T(optionWriter.K());
                }
                subjects = ParseTopics(subject, subjectDelimiter);
                qos = this.ParseQos(domain);
                // One QoS is copied to every topic, e.g. topics "a,b,c" with "2" give 2,2,2; other
                // mismatches fail with 202. Unsubscribe skips this check, though its QoS list is
                // still range-checked.
                if (sub && subjects.Length != qos.Length) {
                    if (qos.Length == 1) {
                        int qosVal = qos[0];
                        qos = new int[subjects.Length];
                        for (int i = 0; i < subjects.Length; i++) {
                            qos[i] = qosVal;
                        }
                    }
                    else {
                        throw new RBi(202, "Topic filter count must match requested topic QoS value count.");
                    }
                }
                if (this.readPropertyLength && sub && emptyProperties.Length != 0 && emptyProperties.Length != subjects.Length) {
                    throw new RBi(202, "Subscription options count must match topic filters count.");
                }
                for (int i = 0; i < subjects.Length; i++) {
                    this.v(subjects[i]);
                    if (sub) {
                        if (emptyProperties.Length > i) {
                            // The QoS fills the low two bits and the option byte is OR-ed in, e.g.
                            // QoS 1 with option 0x04 writes 0x05.
                            p((qos[i] & 0x03) | emptyProperties[i]);
                        }
                        else {
                            p(qos[i] & 0x03);
                        }
                    }
                }
            }
            return base.EH();
        }
    }

}
