namespace talvoria {
	/// <summary>
	/// Contains basic information about a file.
	/// </summary>
internal sealed class ixN : RBk {
		/// <summary>
		/// The read-only state is kept as text, not as a flag, and it is empty in an empty
		/// instance.
		/// </summary>
		string readOnly;
		string path;
		string fullName;
		/// <summary>
		/// The last modified time is stored as a raw long that this class never reads. Zero is the
		/// empty default.
		/// </summary>
		long lastModified;
		string mimeType;
		string transferEncoding;
		string charset;
		string name;
		string title;
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="path">
		/// The virtual file path.
		/// </param>
		/// <param name="mimeType">
		/// The file mime type.
		/// </param>
		/// <param name="fullName">
		/// The original full file path.
		/// </param>
		/// <param name="transferEncoding">
		/// The transfer encoding type.
		/// </param>
		/// <param name="readOnly">
		/// Whether the original file is read only.
		/// </param>
		/// <param name="lastModified">
		/// The last modified time of the original file.
		/// </param>
		public ixN(
				string path, string mimeType, string fullName, string transferEncoding, string readOnly,
				long lastModified) {
			this.path = path;
			this.mimeType = mimeType;
			this.fullName = fullName;
			this.transferEncoding = transferEncoding;
			this.readOnly = readOnly;
			this.lastModified = lastModified;
			// The short constructor sets charset, name and title to empty strings, so their
			// getters never return null for instances built this way.
			this.charset = "";
			this.name = "";
			this.title = "";
		}
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="path">
		/// The virtual file path.
		/// </param>
		/// <param name="mimeType">
		/// The file mime type.
		/// </param>
		/// <param name="fullName">
		/// The original full file path.
		/// </param>
		/// <param name="transferEncoding">
		/// The transfer encoding type.
		/// </param>
		/// <param name="readOnly">
		/// Whether the original file is read only.
		/// </param>
		/// <param name="lastModified">
		/// The last modified time of the original file.
		/// </param>
		/// <param name="charset">
		/// The charset to specify with the "text/plain"
		/// type.
		/// </param>
		/// <param name="name">
		/// The original file name.
		/// </param>
		/// <param name="title">
		/// The original file title.
		/// </param>
		public ixN(
				string path, string mimeType, string fullName, string transferEncoding, string readOnly,
				long lastModified, string charset, string name, string title) {
			// Arguments are stored exactly as passed. A null argument stays null and its getter
			// returns null.
			this.path = path;
			this.mimeType = mimeType;
			this.fullName = fullName;
			this.transferEncoding = transferEncoding;
			this.readOnly = readOnly;
			this.lastModified = lastModified;
			this.charset = charset;
			this.name = name;
			this.title = title;
		}
		/// <summary>
		/// Initializes an empty new instance.
		/// </summary>
		public ixN() {
			// Every string starts empty and lastModified starts at zero, so an empty instance
			// yields no nulls.
			this.path = "";
			this.mimeType = "";
			this.fullName = "";
			this.transferEncoding = "";
			this.readOnly = "";
			this.lastModified = 0;
			this.charset = "";
			this.name = "";
			this.title = "";
		}
		/// <summary>
		/// Gets the virtual file path.
		/// </summary>
		/// <returns>
		/// A string representing the virtual file path.
		/// </returns>
		public string n() {
			return path;
		}
		/// <summary>
		/// Gets the file mime type.
		/// </summary>
		/// <returns>
		/// A string representing the mime type.
		/// </returns>
		public string J() {
			return mimeType;
		}
		/// <summary>
		/// Gets the original full file path.
		/// </summary>
		/// <returns>
		/// A string representing the original full file path.
		/// </returns>
		public string R() {
			return fullName;
		}
		/// <summary>
		/// Gets the transfer encoding type.
		/// </summary>
		/// <returns>
		/// A string representing the transfer encoding mime type.
		/// </returns>
		public string c() {
			return transferEncoding;
		}
		/// <summary>
		/// Returns whether the original file is read only.
		/// </summary>
		/// <returns>
		/// A string indicating whether the original file is read only.
		/// </returns>
		public string U() {
			return readOnly;
		}
		/// <summary>
		/// Gets the original file last modified time.
		/// </summary>
		/// <returns>
		/// The original file last modified time.
		/// </returns>
		public long s() {
			return lastModified;
		}
		/// <summary>
		/// Gets an optional character set specified with text
		/// attachments.
		/// </summary>
		/// <returns>
		/// A string representing the character set for an
		/// attachment.
		/// </returns>
		public string K() {
			return charset;
		}
		/// <summary>
		/// Gets the original file name.
		/// </summary>
		/// <returns>
		/// A string representing the original file name.
		/// </returns>
		public string w() {
			return name;
		}
		/// <summary>
		/// Gets the title of the original file.  The default
		/// is an empty string.
		/// </summary>
		/// <returns>
		/// A string representing the title of the original file.
		/// </returns>
		public string g() {
			return title;
		}
		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns>
		/// A copy of this object.
		/// </returns>
		public override object Clone() {
			// MemberwiseClone copies every field. All of them are strings or a long, so the copy
			// shares no mutable state with the original.
			return this.MemberwiseClone();
		}
	}
}
