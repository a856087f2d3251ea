/*
 * Base state and default hooks for session channels. Subclasses drive their runs through the
 * shared step, isAsync, requestId and lastError fields. Open binds a client and its lock object,
 * and Reset releases them. Every data, request, close and poll hook does nothing here, so only
 * subclasses react to traffic.
 */
namespace talvoria {
    internal  class SessionChannel: ReU {
        public const int StepStart = 0;
        public const int StepSendInput = 1;
        public const int StepSendFile = 2;
        public const int StepDone = 3;
        public const int ModeNone = 0;
        public const int ModeFirst = 1;
        public const int ModeSecond = 2;
        protected internal bool isAsync = false;
        protected internal bool isOpen = false;
        protected internal int counter = 0;
        protected internal int step = 0;
        protected internal ReB client = null;
        protected internal object syncRoot;
        protected internal RBi lastError = null;
        protected internal string requestId = "";

        /// <summary>
        /// The one-argument form has no parent and uses the channel type "session".
        /// </summary>
        public SessionChannel(string name) : base(null, "session", name) {}
        public SessionChannel(ReO parent, string channelType, string name) : base(parent, channelType, name) {}
        public void SetAsync(
            bool value) {
            this.isAsync = value;
        }

        public bool IsAsync() {
            return this.isAsync;
        }

        public bool IsOpen() {
            return this.isOpen;
        }

        public int GetStep() {
            return this.step;
        }

        public void SetError(int code, string message) {
            this.lastError = new RBi(code, message);
        }

        /// <summary>
        /// The channel is marked open and the client stored first. The RHH cast throws
        /// InvalidCastException for any other client type. The channel is then registered through
        /// RBR.D under client.QT() and h(), with a null h() replaced by an empty string. client.YN
        /// is called for every channel except Rei instances.
        /// </summary>
        public virtual void Open(
            ReB client) {
            this.isOpen = true;
            this.client = client;
            this.syncRoot = ((RHH)this.client).r;
            this.WD(client);
            this.z(false);
            this.WY(false);
            RBR.D(client.QT(), (base.h() ?? ""), this);
            if (!(this is Rei)) {
                client.YN(this, null);
            }
        }

        /// <summary>
        /// Clears the binding and run state, including isAsync, so async mode must be set again
        /// after a reset. requestId is left as it is.
        /// </summary>
        public void Reset() {
            this.isOpen = false;
            this.isAsync = false;
            this.counter = 0;
            this.step = 0;
            this.client = null;
            this.syncRoot = null;
            this.lastError = null;
            this.WD(null);
        }

        public virtual void ResetSettings() {}

        public virtual void CopySettings(
            SessionChannel source) {}

        public virtual void Poll() {}

        public virtual void OnClose() {}

        public virtual void OnData(
            iTz packet) {}

        public virtual void OnRequest(
            string requestType, 
            iTz packet, 
            bool[] wantReply) {}

        public virtual void OnExtendedData(
            iTz packet) {}
    }
}
