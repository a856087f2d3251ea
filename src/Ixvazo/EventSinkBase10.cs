namespace Ixvazo {
    /// <summary>
    /// Every handler is an empty virtual, so a derived sink overrides only the notifications it
    /// needs and the rest are silently ignored.
    /// </summary>
    abstract class EventSinkBase10 : EventSink {
        public virtual void OnMessage(string message) {
        }
        public virtual void OnWarning(string message) {
        }
        public virtual void OnRequest(string name, string value, string detail, bool flag) {
        }
        public virtual void OnStatus(int code, string description) {
        }
        public virtual void OnError(string message) {
        }
        public virtual void OnPayload(byte[] data, string name, string type, string detail, bool[] flags) {
        }
        public virtual void OnNotice(string message) {
        }
        public virtual void OnResponse(string name, string value, string detail, bool flag) {
        }
        /// <summary>
        /// Protected, so only derived sinks can construct one.
        /// </summary>
        protected EventSinkBase10() {
        }
    }
}
