/*
 * Holds at most one pending event for an iVw owner. Each setter records an event code and its
 * arguments, and h later calls the owner method that matches the code while holding the owner's
 * lock object. A second setter call before h replaces the code, so only the latest event is
 * delivered. Fields left over from earlier events stay in place but are not used.
 */
namespace talvoria {
    internal sealed class iVO {
        /// <summary>
        /// These values match the codes the setters assign as literals: 2 is text, 3 is data, 4 and
        /// 5 are the two plain error events, 6 is an error with two arguments, 7 is an error with
        /// text and 8 is an error alone.
        /// </summary>
        private const int EventText = 2;
        private const int EventData = 3;
        private const int EventErrorA = 4;
        private const int EventErrorB = 5;
        private const int EventErrorWithState = 6;
        private const int EventErrorWithText = 7;
        private const int EventErrorOnly = 8;
        private readonly iVw owner;
        private readonly object syncRoot;
        private int pendingEvent;
        private RBi error;
        private string text;
        private object firstArg;
        private object secondArg;
        private byte[] data;
        private string dataArg1;
        private string dataArg2;
        private string message;
        private bool[] flags;

        internal iVO(iVw target) {
            owner = target;
            syncRoot = ((RHH)target).r;
        }

        internal void a(RBi exception) {
            pendingEvent = 4;
            error = exception;
        }

        internal void s(string value, RBi exception) {
            pendingEvent = 7;
            text = value;
            error = exception;
        }

        internal void e(RBi exception) {
            pendingEvent = 5;
            error = exception;
        }

        internal void f(byte[] bytes, string arg1, string arg2, string value, bool[] options) {
            pendingEvent = 3;
            data = bytes;
            dataArg1 = arg1;
            dataArg2 = arg2;
            message = value;
            flags = options;
        }

        internal void L(string value) {
            pendingEvent = 2;
            message = value;
        }

        internal void L(RBi exception, object arg1, object arg2) {
            pendingEvent = 6;
            error = exception;
            firstArg = arg1;
            secondArg = arg2;
        }

        internal void v(RBi exception) {
            pendingEvent = 8;
            error = exception;
            firstArg = null;
            secondArg = null;
        }

        internal void h() {
            lock (syncRoot) {
                int current = pendingEvent;
                // The code is cleared before dispatch, so e already reports no pending event while
                // the owner callback runs; 0 or an unknown code dispatches nothing.
                pendingEvent = 0;
                switch (current) {
                case 2:
                    owner.Tl(message);
                    break;
                case 3:
                    owner.g(data, dataArg1, dataArg2, message, flags);
                    break;
                case 6:
                    owner.L(error, firstArg, secondArg);
                    break;
                case 8:
                    owner.Pt(error);
                    break;
                case 4:
                    owner.Ti(error);
                    break;
                case 7:
                    owner.tL(text, error);
                    break;
                case 5:
                    owner.TX(error);
                    break;
                }
                // RBR.s runs after every dispatch, even when nothing was pending.
                RBR.s(syncRoot);
            }
        }

        /// <summary>
        /// True while no event is waiting for h.
        /// </summary>
        internal bool e() => pendingEvent == 0;
    }
}
