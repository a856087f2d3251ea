namespace Ixvazo {
    /// <summary>
    /// Every handler here has an empty body, so a subclass overrides only the callbacks it cares
    /// about and any other received input is silently ignored.
    /// </summary>
    internal abstract class MessageHandler3 : IPairWriter2 {
        public virtual void OnCodeReceived(int code, string text) {
        }

        public virtual void OnTextReceived(string key, string value) {
        }

        public virtual void OnRecordReceived(string first, string second, string third, string fourth) {
        }

        /// <summary>
        /// The base version does nothing with the data array, so a null or empty array is harmless
        /// unless an override reads it.
        /// </summary>
        public virtual void OnBinaryReceived(string first, string second, string third, byte[] data) {
        }

        public virtual void OnFlagsReceived(string name, string[] keys, string context, bool[] flags) {
        }
    }
}
