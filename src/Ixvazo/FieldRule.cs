namespace Ixvazo {
	/// <summary>
	/// Occurrence bounds of a tag in the RSS tree.
	/// </summary>
	internal sealed class FieldRule {
		//=========================================================================
        // PROPRIETARY DATA
		//=========================================================================
		/// <summary>
		/// Maximum number of occurrences allowed.
		/// </summary>
		private int max;
	
		/// <summary>
		/// Minimum number of occurrences allowed.
		/// </summary>
		private int min;
	
		//=========================================================================
		// CONSTRUCTORS AND CLEANUP
		//=========================================================================
		//=========================================================================
		/// <summary>
		/// Instantiates a new FieldRule.
		/// </summary>
		/// <param name="max">Maximum number of occurrences allowed.</param>
		/// <param name="min">Minimum number of occurrences allowed.</param>
		//=========================================================================
		internal FieldRule(int max, int min) {
			this.max = max;
			this.min = min;
		}
	
		//=========================================================================
		// CONFIGURATION
		//=========================================================================
		//=========================================================================
		/// <summary>
		/// Specifies whether property is within the maximum.
		/// </summary>
		/// <param name="value">Current count of property</param>
		/// <returns>True if property is not above maximum value.</returns>
		//=========================================================================
		public bool WithinMax(int value) {
			return (value <= max);
		}
	
		//=========================================================================
		/// <summary>
		/// Specifies whether property reaches the minimum.
		/// </summary>
		/// <param name="value">Current count of property</param>
		/// <returns>True if property is not below minimum value.</returns>
		//=========================================================================
		public bool AboveMin(int value) {
			return (value >= min);
		}
	}
}
