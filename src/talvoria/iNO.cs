/*
 * Splits a list of addresses, separated by commas or semicolons, into display name and address
 * pairs; an address may be written as name <address>. The static c passes existing ixP entries of
 * the given kind to ky and then appends one entry per pair parsed from the text. The static a
 * joins the e() values of the entries of a kind with ", ". An instance is a cursor over the text:
 * each J call parses the next entry, which p and e then return, and a three-state machine carries
 * state across calls.
 */
using System;

namespace talvoria
{
	internal sealed class iNO
	{
		//state
		private const int ExpectToken = 0;

		private const int InToken = 1;

		private const int InAngleAddress = 2;

		/// <summary>
		/// Persists between J calls; every entry that ends on a separator sets it back to
		/// ExpectToken.
		/// </summary>
		private int state;
		private int position;
		private int length;
		private char[] chars;

		public static void c(RCi list, String text, int kind)
		{
			int index;
			// Walks from the end, so when ky is called on a matching entry the indexes still to be
			// visited stay valid.
			for (index = list.T() - 1; index >= 0; index--) {
				if (((ixP)list.s(index)).g() == kind) {
					list.ky(index);
				}
			}
			
			iNO parser = new iNO(text);
			while (parser.J()) {
				list.Add(new ixP(parser.e(), parser.p(), "", kind));
			}
		}
		
		public static String a(RCi list, int kind)
		{
			RCU builder = new RCU();
			int count = list.T();
			for (int index = 0; index < count; index++) {
				ixP pair = (ixP)list.v(index);
				if (pair.g() == kind) {
					if (builder.U != 0) {
						builder.bO(", ");
					}
					builder.bO(pair.e());
				}
			}
			return builder.p();
		}
		
		private String address = "";
		private String displayName = "";

		internal iNO(String text)
		{
			chars = text.ToCharArray();
			length = chars.Length;
		}
		
		/// <summary>
		/// Returns false at the end of the text. Whitespace outside the loop's bookkeeping is
		/// ignored. For "\"Ann\" &lt;a@x&gt;, b@y" the first call yields name Ann and address a@x,
		/// the second yields address b@y with an empty name, and the third returns false.
		/// </summary>
		public bool J()
		{
			if (position == length) {
				return false;
			}

			this.displayName = address = "";

			int start = position;
			int end = position;
			bool inQuotes = false;

			while (position < length) {
				char ch = chars[position++];
				if (!Char.IsWhiteSpace(ch)) {
				    switch (state) {
						case ExpectToken:
						{
						    // Separators left over from the previous entry are skipped.
						    switch (ch) {
						        case ',':
						        case ';':
						        {
						            continue;
						        }
						    }

						    start = position - 1;
						    state = InToken;

						    // Falls into InToken so the entry's first character is handled as part
						    // of the token.
						    goto case InToken;
						}
						case InToken:
						{
						    // '<' splits the name from the address only when unquoted text
						    // precedes it; a leading '<' stays in the address and is stripped at
						    // the end.
						    if (ch == '<' && end > start && !inQuotes) {
						        if (chars[start] == '"') {
						            ++start;
						        }
						        if (chars[end - 1] == '"') {
						            --end;
						        }
						        
						        this.displayName = new String(chars, start, end - start);
						        start = position - 1;
						        state = InAngleAddress;
						    } else if (!char.IsWhiteSpace(ch)) {
						        if (ch == '"') {
						            inQuotes = !inQuotes;
						        }
						        // An unquoted comma or any semicolon, even inside quotes, ends the
						        // entry, and one surrounding '<' '>' pair is removed.
						        if ((!inQuotes && ch == ',') || ch == ';') {
						            if (chars[start] == '<') {
						                ++start;
						            }
						            
						            if (chars[end - 1] == '>') {
						                --end;
						            }
						            
						            address = new String(chars, start, end - start);
						            state = ExpectToken;
						            return true;
						        }

						        // Inside quotes a backslash skips the next character, so an
						        // escaped quote or comma neither toggles quoting nor ends the
						        // entry.
						        if (ch == '\\' && inQuotes && position < length) {
						            ++position;
						        }
						    }
						    
						    end = position;
						    continue;
						}
						case InAngleAddress:
						{
						    if (!char.IsWhiteSpace(ch)) {
						        if (ch == ',' || ch == ';') {
						            if (chars[start] == '<') {
						                ++start;
						            }
						            if (chars[end - 1] == '>') {
						                --end;
						            }
						            
						            address = new String(chars, start, end - start);
						            state = ExpectToken;
						            return true;
						        }
						    }
						    end = position;
						    break;
						}
					}
				}
			}

			// The text ran out inside a token, so what remains is the final entry.
			if (start != end) {
				if (chars[start] == '<') {
					++start;
				}
				if (chars[end - 1] == '>') {
					--end;
				}
				
				address = new String(chars, start, end - start);
			}

			return (start != end);
		}
		
		public String p()
		{
			return address;
		}
		
		public String e()
		{
			return displayName;
		}
	}
}
