namespace Ixvazo {
	/// <summary>
	/// Every callback is an empty virtual, so a subclass overrides only the notifications it needs
	/// and the rest are ignored; being abstract, the class is never used as a sink by itself.
	/// </summary>
	internal abstract class RecordEventSink : IEventSink {
		public virtual void OnNamedIntText(string name, int value, string text) {
		}

		public virtual void OnIndex(int index) {
		}

		public virtual void OnIndexedText(int index, string text) {
		}

		public virtual void OnPairText(string first, string second) {
		}

		public virtual void OnFlagsForName(string name, bool[] flags) {
		}

		public virtual void OnRecordUpdated(string first, string second, string third) {
		}

		public virtual void OnRecordRemoved(string first, string second, string third) {
		}

		public virtual void OnRecordWithSize(string first, string second, string third, string fourth, string fifth, long size) {
		}

		public virtual void OnDetailedRecord(string name, long value, string first, string second, string third, string fourth, string fifth, string sixth, string seventh) {
		}

		public virtual void OnIndexedLabel(int index, string label) {
		}

		/// <summary>
		/// The default ignores data and flags, so a null or empty array reaches here without error
		/// unless an override reads it.
		/// </summary>
		public virtual void OnBinaryPayload(byte[] data, string first, string second, string third, bool[] flags) {
		}

		public virtual void OnTextOnly(string text) {
		}

		public virtual void OnCountChanged(int count) {
		}

		public virtual void OnMixedValues(int first, long second, int third, string text) {
		}
	}
}
