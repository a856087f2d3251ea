namespace Ixvazo {
	using System;

	/// <summary>
	/// Holder class for HTTP header values.
	/// </summary>
	internal sealed class HeaderBlock {
		/// <summary> Header values in their raw format as read off a socket. </summary>
		private string rawText = "";

		/// <summary> The HTTP headers in easy-to-understand field-value pairs. </summary>
		private ObjectList headers = new ObjectList();

		/// <summary> Default internal constructor. </summary>
		internal HeaderBlock() {}
	
		//=========================================================================
		/// <summary>
		/// Internal constructor that takes raw headers.
		/// </summary>
		/// <param name="value">Raw header fields.</param>
		//=========================================================================
		internal HeaderBlock(string value) {
			// set the raw data and parse
			SetText(value);
			Parse();
		}

		//=========================================================================
		/// <summary>
		/// Determines whether a character is a space or a horizontal tab.
		/// </summary>
		/// <param name="value">Character to test.</param>
		/// <returns>True for a space or a tab.</returns>
		//=========================================================================
		private static bool IsWhitespace(char value) {
			return value == ' ' || value == '\t';
		}
	
		//=========================================================================
		/// <summary>
		/// Stores raw header information off a socket.
		/// </summary>
		/// <param name="value">The raw information that will be stored.</param>
		//=========================================================================
		public void SetText(string value) {
			rawText = value;
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the item count of the HTTP header fields.
		/// </summary>
		/// <returns>The amount of HTTP header fields within the parsed raw header
		///			  information.</returns>
		//=========================================================================
		public int Count() {
			return headers.GetCount();
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the header name at the specified index.
		/// </summary>
		/// <param name="index">A index within the range of Count().</param>
		/// <returns>Name header found at a specific index (e.g., The "Content-Type"
		///			of "Content-Type: text/html")</returns>
		//=========================================================================
		public string GetName(int index) {
			return ((TextAccumulator)headers.Get(index)).GetPrefix();
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the header value at the specified index.
		/// </summary>
		/// <param name="index">A index within the range of Count().</param>
		/// <returns>Value of the header as found at a specific index (e.g., The text
		///			"text/html" in "Content-Type: text/html").</returns>
		//=========================================================================
		public string GetValue(int index) {
			return ((TextAccumulator)headers.Get(index)).GetContent();
		}
	
		//=========================================================================
		/// <summary>
		/// Parses the raw header text.
		/// </summary>
		//=========================================================================
		public void Parse() {
			ParseInto(headers, rawText);
		}
	
		//=========================================================================
		/// <summary>
		/// Parses the HTTP name from an HTTP header that has not been parsed.
		/// </summary>
		/// <param name="value">Raw (unparsed) HTTP header line.</param>
		/// <returns>HTTP header name value.</returns>
		//=========================================================================
		internal static string ExtractName(string value) {
			string dest;
			int endOfField;
	
			if(value == null || value.Length == 0 || IsWhitespace(value[0])) {
				return "";
			}
			endOfField = value.IndexOf(':');
			if(endOfField == -1) {
				// turn a bad response into a well-formed response
				endOfField = value.Length;
			}
			dest = value.Substring(0, endOfField);
	
			return dest;
		}
	
		//=========================================================================
		/// <summary>
		/// Parses the HTTP value from an HTTP header that has not been parsed.
		/// </summary>
		/// <param name="value">Raw (unparsed) HTTP header line.</param>
		/// <returns>HTTP header value.</returns>
		//=========================================================================
		internal static string ExtractValue(string value) {
			int a;
	
			if(value == null || value.Length == 0 || IsWhitespace(value[0])) {
				return StringHelper.Substring(value, 0);
			}
			a = value.IndexOf(": ", StringComparison.Ordinal);
			if(a != -1) {    // there is normal whitespace after :
				return value.Substring(a+2);
			}
			a = value.IndexOf(':');
			if(a != -1) {   // there is irregular whitespace after :
				return value.Substring(a + 1);
			}
			return "";
		}
	
		//=========================================================================
		/// <summary>
		/// Parses a string of raw data (separated by "\r\n" for headers) into
		/// proper header field=value pairs. Each header is split at the colon into 
		/// the name and value fields, and stored in a list.
		/// </summary>
		/// <param name="nameValues"> The list of header fields that will be populated
		///        while parsing the given header data.
		/// </param>
		/// <param name="rawData">The raw header text to parse.</param>
		//=========================================================================
		public static void ParseInto(ObjectList nameValues, string rawData) {
			ParseLines(nameValues, rawData, null);
		}
	
		//=========================================================================
		/// <summary>
		/// Parses a string of raw data (separated by "\r\n" for headers) into
		/// proper header field=value pairs. Each header is split at the colon into 
		/// the name and value fields, and stored in a list.
		/// </summary>
		/// <param name="nameValues"> The list of header fields that will be populated
		///        while parsing the given header data.
		/// </param>
		/// <param name="rawData">The raw header text to parse.</param>
		/// <param name="warnings">Receives a message for an invalid header line,
		///        if not null.</param>
		//=========================================================================
		public static void ParseLines(ObjectList nameValues, string rawData, string[] warnings) {
			int a;
			string name;
			string value;
	
			// check for a valid value, return if none
			nameValues.Clear();
			if(rawData == null || rawData.Length == 0) {
				return;
			}
	
			// begin parsing
			for(a = 0; a < rawData.Length; ) {
				var rawHeader = "";
				int i;
				bool quoted;
	
				// read up to \r\n followed by non whitespace or end of string
				while(a < rawData.Length) {
					var pos = rawData.IndexOf("\r\n", a, StringComparison.Ordinal);
					if(pos == -1) {
						var start = a;
						a = rawData.Length;
						rawHeader += rawData.Substring(start);
						break;
					}
					rawHeader += StringHelper.Substring(rawData, a, pos);
					a = pos + 2;
					if(a == rawData.Length || !IsWhitespace(rawData[a])) {
						break;
					}
					rawHeader += "\r\n";
				}
				if(rawHeader.Length == 0) {
					continue;
				}
	
				//look for non-quoted colon
				i = 0;
				quoted = false;
				for(; i < rawHeader.Length; i++) {
					var c = rawHeader[i];
					if(c == '"') {
						quoted = !quoted;
					}
					if(c == ':' && !quoted) {
						break;
					}
				}
				if(i >= rawHeader.Length) {
					// leave if no ':'
					if(warnings != null) {
						warnings[0] = "Invalid header line '" + rawHeader + "'.";
					}
					continue;
				}
				name = rawHeader.Substring(0, i++).Trim();

				// skip spaces and tabs after the colon
				for(; i < rawHeader.Length && IsWhitespace(rawHeader[i]); i++) {}

				value = rawHeader.Substring(i).Trim();

				if(name.Length == 0 && nameValues.GetCount() > 0) {
					((TextAccumulator)nameValues.GetLast()).AppendWord(value);
				} else {
					nameValues.AddItem(new TextAccumulator(name, value));
				}
			}
		}
	
	
		//=========================================================================
		/// <summary>
		/// Stringifies a list of headers into the proper HTTP transfer format. 
		/// Each named entry is followed by a colon and each field=value set is
		/// terminated with CRLF.  For example:
		/// <pre>
		/// Connection: close\r\n
		/// Server: Example/2.1\r\n
		/// </pre>
		/// </summary>
		/// <param name="nameValues"> The list of field=value pairs to use for header
		///        formation.
		/// </param>
		/// <returns>A string of stringified HTTP headers.
		/// </returns>
		//=========================================================================
		public static string Serialize(ObjectList nameValues) {
			var result = "";
	
			for(var i = 0; i < nameValues.GetCount(); i++) {
				var header = (TextAccumulator)nameValues.Get(i);
				if(header.GetPrefix().Length > 0) {
					result += header.GetPrefix() + ":";
				}
				result += " " + header.GetContent() + "\r\n";
			}

			return result;
		}
	
		//=========================================================================
		/// <summary>
		/// Determines whether a header of the specified type is found within the
		/// list of given headers, e.g. "Content-Length" or "Content-Type".
		/// </summary>
		/// <param name="nameValues">The list of headers to test for the specified
		///        type.
		/// </param>
		/// <param name="headerName">The type of header name to test for in
		///        the headers passed in.
		/// </param>
		/// <returns> True if the given type is found; otherwise false.
		/// </returns>
		//=========================================================================
		public static bool ContainsHeader(ObjectList nameValues, string headerName) {
			for(var i = 0; i < nameValues.GetCount(); i++)
				if(((TextAccumulator)nameValues.Get(i)).MatchesPrefix(headerName)) {
					return true;
				}
			return false;
		}
	
		//=========================================================================
		/// <summary>
		/// Extracts the entry with a given field name from the list of passed
		/// headers.
		/// </summary>
		/// <param name="nameValues">The list of headers to search for the requested
		///        data.
		/// </param>
		/// <param name="field">The name of the header to search for within
		///        nameValues.
		/// </param>
		/// <returns> The entry of the requested header.  If not found,
		///         null is returned.
		/// </returns>
		//=========================================================================
		public static TextAccumulator FindHeader(ObjectList nameValues, string field) {
			if(nameValues == null) {
				return null;
			}
	
			for(var i = 0; i < nameValues.GetCount(); i++) {
				var header = (TextAccumulator)nameValues.Get(i);
				if(header.MatchesPrefix(field)) {
					return header;
				}
			}
			return null;
		}
	
		//=========================================================================
		/// <summary>
		/// Extracts a value part from an entry with a given field name among the 
		/// passed headers.
		/// </summary>
		/// <param name="nameValues">The list of headers to search for the requested
		///        data.
		/// </param>
		/// <param name="field">The name of the header to search for within
		///        nameValues.
		/// </param>
		/// <returns> The value of the requested header.  If not found, an empty
		///         string is returned.
		/// </returns>
		//=========================================================================
		public static string GetHeaderValue(ObjectList nameValues, string field) {
			var header = FindHeader(nameValues, field);
	
			return (header != null) ? header.GetContent() : "";
		}
	
		//=========================================================================
		/// <summary>
		/// Unfolds a string of headers using the rule of CRLF followed by a space
		/// or tab.  Multiple headers are terminated with CRLF.
		/// </summary>
		/// <param name="headers">Folded headers string.</param>
		/// <returns>Unfolded headers string with CRLF delimitation.</returns>
		//=========================================================================
		public static string Unfold(string headers) {
			var unfolded = "";
			var p = 0;
	
			while(p < headers.Length) {
				var q = headers.IndexOf("\r\n", p, StringComparison.Ordinal);
				if(q < 0) {
					unfolded += headers.Substring(p);
					p = headers.Length;
				} else {
					unfolded += StringHelper.Substring(headers, p, q);
					p = q + 2;
					// check for a space or tab
					if(p < headers.Length && !IsWhitespace(headers[p])) {
						unfolded += "\r\n";
					}
				}
			}
	
			return unfolded;
		}
	}
}
