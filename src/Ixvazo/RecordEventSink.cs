namespace Ixvazo {
	/// <summary>
	/// Every callback is an empty virtual, so a subclass overrides only the notifications it needs
	/// and the rest are ignored; being abstract, the class is never used as a sink by itself.
	/// </summary>
	internal abstract class RecordEventSink : IEventSink {
		public virtual void ChannelNamedEvent(string name, int value, string text) {
		}

		public virtual void ChannelCode(int index) {
		}

		public virtual void ChannelStatus(int index, string text) {
		}

		public virtual void ChannelPair(string first, string second) {
		}

		public virtual void ChannelFlags(string name, bool[] flags) {
		}

		public virtual void ChannelTriple(string first, string second, string third) {
		}

		public virtual void ChannelTripleAlt(string first, string second, string third) {
		}

		public virtual void ChannelDetails(string first, string second, string third, string fourth, string fifth, long size) {
		}

		public virtual void ChannelFullDetails(string name, long value, string first, string second, string third, string fourth, string fifth, string sixth, string seventh) {
		}

		public virtual void ChannelLabel(int index, string label) {
		}

		/// <summary>
		/// The default ignores data and flags, so a null or empty array reaches here without error
		/// unless an override reads it.
		/// </summary>
		public virtual void ChannelBlob(byte[] data, string first, string second, string third, bool[] flags) {
		}

		public virtual void ChannelName(string text) {
		}

		public virtual void ChannelIndex(int count) {
		}

		public virtual void ChannelSizedEvent(int first, long second, int third, string text) {
		}
	}
}
