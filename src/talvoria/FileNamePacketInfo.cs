using System;
using agwu;

namespace talvoria {
	/// <summary>
	/// This class receives a spec for a file name packet
	/// and breaks it out into fields. The client uses it
	/// to tansform the information in a file name packet
	/// for a uniform interface on all platforms.
	/// </summary>
	internal sealed class FileNamePacketInfo {

		/// <summary>
		/// An array of the fields split out from the info string.
		/// </summary>
		private string[] fields;
		
		/// <summary>
		/// The field names listed in order that they appear in the 
		/// info string. The <c>GetInfo()</c> method returns it.
		/// </summary>
		private string info;
		
		/// <summary>
		/// This flag is simply whether there is a valid file size.
		/// </summary>
		private bool hasSize;

		/// <summary>
		/// This is the file size as the server spec'd it.
		/// </summary>
		private long size;

		/// <summary>
		/// The time stamp that the server sent with the packet.
		/// </summary>
		private string date = "";
		/// <summary>
		/// The directory path to the file being transferred.
		/// </summary>
		private string path = "";

		/// <summary>
		/// Only constructor takes the fields definition as a string.
		/// </summary>
		internal FileNamePacketInfo(string info) {
			SetFields(info);
		}

		/// <summary>
		/// Return a string of the file packet info field names.
		/// </summary>
		public string GetInfo() {
			return info;
		}

		/// <summary>
		/// Set the file packet info field names.
		/// </summary>
		public void SetFields(string info) {
			// Loop through the string and add each field to a list.
			RCi v = new RCi();
			// Both space and semicolon are passed as delimiters, so either one separates field
			// names.
			RCk s = new RCk(info, " ;");
			while (s.e()) {
				string str = s.v();
				// Trimming makes the comparisons against "filename", "filetime" and "filesize" in
				// SetFilename work even when the spec has stray whitespace.
				str = str.Trim();
				v.Add((object)str);
			}
			//Then generate an array of String from that.
			fields = (string[])v.ToArray(typeof(string));
			this.info = info;
		}

		/// <summary>
		/// Return true if there is a size field in the packet.
		/// </summary>
		public bool HasSize() {
			return hasSize;
		}

		/// <summary>
		/// Return a file size if there if it's valid.
		/// </summary>
		public long GetSize() {
			return size;
		}

		/// <summary>
		/// Return the time stamp.
		/// </summary>
		public string GetDate() {
			return date;
		}

		/// <summary>
		/// Return the path to the file for transfer.
		/// </summary>
		public string GetPath() {
			return path;
		}

		/// <summary>
		/// Initialize the fields in this object from the file name packet.
		/// </summary>
		public void SetFilename(string packet) {
			RCk s = new RCk(packet, " ;");

			// Split the packet into fields
			for (int idx = 0; idx < fields.Length && s.e(); ++idx) {
				string val = s.v();
				string field = fields[idx];
				// Unlike the field names, the value is not trimmed here.
				if (RHz.It(field, "filename")) {
					this.path = val;
				} else if (RHz.It(field, "filetime")) {
					// Combine the contents of multiple filetime fields
					if (date.Length > 0)
						date += " ";
					// Repeated filetime fields are joined with single spaces. For example, the
					// tokens "x" and "y" give "x y".
					date += val;
				} else if (RHz.It(field, "filesize")) {
					// long.Parse throws on a value that is not numeric or does not fit in a long.
					this.size = long.Parse(val);
					this.hasSize = true;
				}
			}
		}
	}
}
