/*
 * Holds a single pending client event and delivers it later on demand. Each setter records an
 * event kind and its arguments, overwriting any event not yet delivered; Y() then, inside a lock
 * on the client's r object, clears the kind and calls the matching client method, so a() reports
 * nothing pending from that point on.
 */
using System;
using System.Runtime.CompilerServices;


namespace talvoria {

    internal sealed class RxC {
        /// <summary>Type of message to call when event is fired.</summary>
        private const int Connect = 1;
        /// <summary>Type of message to call when event is fired.</summary>
        private const int Closed = 2;
        /// <summary>Type of message to call when event is fired.</summary>
        private const int Stack = 3;
        /// <summary>Type of message to call when event is fired.</summary>
        private const int Message = 4;
        /// <summary>Type of message to call when event is fired.</summary>
        private const int Payload = 5;

        private RxH client;
        private object sync;
        private int kind;

        private int code;
        private int delRC;
        private int conMethod;
        internal string y;
        internal int U;
        internal byte[] izn;
        internal bool S;
        internal bool izo;
        internal string izp;
        internal int izq;
        /// <summary>
        /// Shared slot: it holds the QoS level for the Connect and Message kinds and the method for
        /// the Stack kind.
        /// </summary>
        internal int M;
        internal string izr;

        internal RxC(RxH client) {
            this.client = client;
            this.sync = ((RHH)client).r;
        }
        internal void Y(int conrc, int delrc, int method, int qosLevel) {
            kind = Connect;
            this.code = conrc;
            this.delRC = delrc;
            this.conMethod = method;
            this.M = qosLevel;
        }
        /// <summary>
        /// Records the same arguments as J; only the client method Y() later calls differs, L here
        /// and q for J.
        /// </summary>
        internal void L(int protocol, string subject, int port, byte[] payload, bool retain, bool duplicate) {
            kind = Closed;
            this.code = protocol;
            this.y = subject;
            this.U = port;
            this.izn = payload;
            this.S = retain;
            this.izo = duplicate;
        }
        internal void g(string host, int port, int method) {
            kind = Stack;
            izp = host;
            izq = port;
            M = method;
        }
        internal void h(string method, int qosLevel) {
            kind = Message;
            this.izr = method;
            this.M = qosLevel;
        }
        internal void J(int protocol, string subject, int port, byte[] payload, bool retain, bool duplicate)
        {
            kind = Payload;
            this.code = protocol;
            this.y = subject;
            this.U = port;
            this.izn = payload;
            this.S = retain;
            this.izo = duplicate;
        }

        /// <summary>
        /// The kind is copied and reset to 0 before dispatch, so an event set from inside the
        /// callback is kept for the next call rather than erased; with nothing pending only
        /// RBR.s(sync) runs.
        /// </summary>
        internal void Y() {
            lock (sync) {
                int kind = this.kind;
                this.kind = 0;
                switch (kind) {
                    case Connect:
                        client.f(this.code, delRC, conMethod, M);
                        break;
                    case Closed:
                        client.L(this.code, y, U, izn, S, izo);
                        break;
                    case Stack:
                        client.o(izp, izq, M);
                        break;
                    case Message:
                        client.h(izr, M);
                        break;
                    case Payload:
                        client.q(this.code, y, U, izn, S, izo);
                        break;
                }
                RBR.s(sync);
            }
        }

        /// <summary>
        /// True when nothing is pending; kind is read here without taking the lock.
        /// </summary>
        internal bool a() {
            return kind == 0;
        }
    }

}
