namespace talvoria {
	/// <summary>
	/// Holds an original file path.
	/// </summary>
internal sealed class ixV : RBk {
		/// <summary>
		/// The parameterless constructor stores an empty string here, not null, so f() returns null
		/// only if a caller passes null.
		/// </summary>
		string path;
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="path">
		/// The original file path.
		/// </param>
		public ixV(string path) {
			this.path = path;
		}
		/// <summary>
		/// Initializes an empty new instance.
		/// </summary>
		public ixV() {
			path = "";
		}
		/// <summary>
		/// Gets the original path.
		/// </summary>
		/// <returns>
		/// A string representing the original file path.
		/// </returns>
		public string f() {
			return path;
		}
		/// <summary>
		/// Sets the original path.
		/// </summary>
		/// <param name="path">
		/// A string representing the original file path.
		/// </param>
		public void v(string path) {
			this.path = path;
		}
		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns>
		/// A copy of this object.
		/// </returns>
		public override object Clone() {
			// A shallow copy is enough because the only field is an immutable string.
			return this.MemberwiseClone();
		}
	}
}
