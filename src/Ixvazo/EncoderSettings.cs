namespace Ixvazo {
	/// <summary>
	/// LZMA2 encoder options: the dictionary size and the mode, where 0 is uncompressed.
	/// </summary>
	internal sealed class EncoderSettings {
		private int dictionarySize = 8 << 20;
		private int mode = 2;

		public void SetDictionarySize(int dictionarySize) {
			this.dictionarySize = dictionarySize;
		}

		public int GetDictionarySize() {
			return dictionarySize;
		}

		public int GetMode() {
			return mode;
		}
	}
}
