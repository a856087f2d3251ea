/*
 * Recursive-descent readers for SEF schema text, each pulling words from a SegmentReader and
 * building the parsed model objects. One-element arrays share state across calls. tokens carries
 * the last word read back to the caller, which uses it to decide which section follows, and
 * ordinal and position carry running counters through nested calls and groups. Set bodies yield
 * trees of DataElement and SefGroup. Composite and segment definitions yield FieldSpec lists with
 * rule functions and notes. Code sets yield SegmentItem entries, and ParseEntries turns a note
 * string into Delimiters records.
 */
using System;

namespace Ixvazo
{
	
	internal sealed class SchemaParser
	{
		/// <summary>
		/// Reads the form number=type,min,max, and the reader throws when a required part is empty
		/// or a comma is missing.
		/// </summary>
		public static ElementInfo ReadElementDefinition(SegmentReader reader)
		{
			string number = reader.ReadUntil('=');
			reader.RequireNotEmpty(number, "Element number");
			string dataType = reader.ReadWord();
			reader.RequireNotEmpty(dataType, "Element data type");
			reader.RequireToken(reader.ReadWord(), ",");
			string minText = reader.ReadWord();
			int minLength = Hl7Utilities.ParseInt(minText);
			reader.RequireNotEmpty(minText, "Element min length");
			reader.RequireToken(reader.ReadWord(), ",");
			string maxText = reader.ReadWord();
			int maxLength = Hl7Utilities.ParseInt(maxText);
			reader.RequireNotEmpty(maxText, "Element max length");
			return new ElementInfo(number, dataType, minLength, maxLength);
		}

		/// <summary>
		/// Reads number = values, followed by bracketed code sets. Values end at an empty word or
		/// '%'. A value followed by ':' is joined with the next word, and the word after that is
		/// consumed as a separator.
		/// </summary>
		public static Segment2 ReadSegmentDefinition(SegmentReader reader)
		{
			string number = reader.ReadWord();
			reader.RequireNotEmpty(number, "Element number");
			reader.RequireToken(reader.ReadWord(), "=");
			string next = null;
			Segment2 segment = new Segment2(number);
			while (true)
			{
				string value = reader.ReadWord();
				if (value.Length <= 0 || value.Equals("%"))
					break;
				next = reader.ReadWord();
				if (Hl7Utilities.IsNullOrEmpty(next) || Hl7Utilities.EqualsNullSafe(next, "%"))
				{
					segment.AddRawItem(value);
					break;
				}
				if (Hl7Utilities.EqualsNullSafe(next, ":"))
				{
					next = reader.ReadWord();
					segment.AddRawItem(value + ":" + next);
					reader.ReadWord();
				}
				else
					segment.AddRawItem(value);
			}
			// tokens[0] holds the lookahead word between code sets. ReadCodeSet consumes one set
			// plus its '+' rules and leaves the next word behind, so the loop runs until the input
			// is exhausted.
			string[] tokens = new string[] {reader.ReadWord()};
			int i = 1;
			while (tokens[0].Length > 0)
			{
				SegmentItem item = ReadCodeSet(reader, tokens);
				// A set without an explicit index is numbered after the previous one. Sets with no
				// index, then (5), then no index get 1, 5 and 6.
				if (item.GetIndex() == 0)
				{
					item.SetIndex(i);
					i++;
				}
				else
					i = item.GetIndex() + 1;
				segment.AddItem(item);
			}
			return segment;
		}

		/// <summary>
		/// Reads one bracketed code set, with an optional (n) giving its index. Inside the
		/// brackets, '{' and '}' mark grouped values, '*' marks the set required, '-' sends later
		/// values to includes, '#n' sets the parent index, ',' is skipped and '|' is rejected.
		/// </summary>
		public static SegmentItem ReadCodeSet(SegmentReader reader, string[] tokens)
		{
			SegmentItem item = new SegmentItem();
			reader.RequireToken(tokens[0], "[");
			tokens[0] = reader.ReadWord();
			if (reader.IsMatch(tokens[0], "("))
			{
				tokens[0] = reader.ReadWord();

				item.SetIndex(Hl7Utilities.ParseInt(tokens[0]));
				tokens[0] = reader.ReadWord();
				reader.RequireToken(tokens[0], ")");
				tokens[0] = reader.ReadWord();
			}
			bool inGroup = false;
			bool dashSeen = false;
			while (tokens[0].Length > 0)
			{
				if (reader.IsMatch(tokens[0], "]"))
					break;
				if (reader.IsMatch(tokens[0], "{"))
					inGroup = true;
				else if (reader.IsMatch(tokens[0], "}"))
					inGroup = false;
				else
				{
					string next;
					if (reader.IsMatch(tokens[0], "*"))
					{
						item.SetIsRequired(true);
						next = reader.PeekWord();

						// Contains tests for a substring, so an empty next word, '-', '[', '#' or
						// a run such as '-[' is rejected.
						if ("-[#".Contains(next))
							reader.ThrowParseError("Failed to parse CodeSet.");
					}
					else
					{
						// After a "-" the remaining values go to includes instead of items. The
						// loop continues past the dash, provided the next word is text.
						if (reader.IsMatch(tokens[0], "-"))
						{
							dashSeen = true;
							next = reader.PeekWord();
							if (!reader.IsWordText(next))
								reader.ThrowParseError("Failed to parse CodeSet.");
						}
						else if (!reader.IsMatch(tokens[0], ","))
						{
							if (reader.IsMatch(tokens[0], "#"))
							{
								tokens[0] = reader.ReadWord();
								item.SetParentIndex(Hl7Utilities.ParseInt(tokens[0]));
							}
							else if (reader.IsMatch(tokens[0], "|"))
								reader.ThrowParseError("Failed to parse CodeSet.'|' is not supported.");
							else
							{
								next = reader.PeekWord();
								// A value followed by '-' or ':' and another text word forms one
								// range token, so A - Z becomes A-Z.
								if (reader.IsMatch(next, "-") || reader.IsMatch(next, ":"))
								{
									reader.ReadWord();
									string upper = reader.ReadWord();
									if (!reader.IsWordText(upper))
										reader.ThrowParseError("Failed to parse CodeSet.");
									tokens[0] = tokens[0] + next + upper;
								}
								if (dashSeen)
									item.AddInclude(tokens[0]);
								else
									item.AddItem(tokens[0], inGroup);
							}
						}
					}
				}
				tokens[0] = reader.ReadWord();
			}
			// After ']', any number of '+' usage rules may follow, and each call leaves tokens[0]
			// on the word after its rule.
			tokens[0] = reader.ReadWord();
			while (tokens[0].Length > 0 && reader.IsMatch(tokens[0], "+"))
				item.AddRule(ReadCodeSetUsedPlace(reader, tokens));
			return item;
		}

		/// <summary>
		/// Reads one usage place after '+'. With a leading '/', the mode is 1 and the layout is / /
		/// pattern / / position; otherwise it is text / kind / / / position. Both forms accept an
		/// optional - length.
		/// </summary>
		public static Rule ReadCodeSetUsedPlace(SegmentReader reader, String[] tokens)
		{
			Rule rule = new Rule();
			reader.RequireToken(tokens[0], "+");
			tokens[0] = reader.ReadWord();
			if (reader.IsMatch(tokens[0], "/"))
			{
				rule.mode = 1;
				tokens[0] = reader.ReadWord();
				reader.RequireToken(tokens[0], "/");
				tokens[0] = reader.ReadWord();
				if (!reader.IsWordText(tokens[0]))
					reader.ThrowParseError("Failed to parse CodeSetUsedPlace.");
				rule.pattern = tokens[0];
				tokens[0] = reader.ReadWord();
				reader.RequireToken(tokens[0], "/");
				tokens[0] = reader.ReadWord();
				reader.RequireToken(tokens[0], "/");
				tokens[0] = reader.ReadWord();
				rule.position = Hl7Utilities.ParseInt(tokens[0]);
				tokens[0] = reader.ReadWord();
				if (reader.IsMatch(tokens[0], "-"))
				{
					tokens[0] = reader.ReadWord();
					rule.length = Hl7Utilities.ParseInt(tokens[0]);
					tokens[0] = reader.ReadWord();
				}
			}
			else
			{
				if (!reader.IsWordText(tokens[0]))
					reader.ThrowParseError("Failed to parse CodeSetUsedPlace.");
				rule.text = tokens[0];
				tokens[0] = reader.ReadWord();
				reader.RequireToken(tokens[0], "/");
				tokens[0] = reader.ReadWord();
				rule.kind = Hl7Utilities.ParseInt(tokens[0]);
				tokens[0] = reader.ReadWord();
				reader.RequireToken(tokens[0], "/");
				tokens[0] = reader.ReadWord();
				reader.RequireToken(tokens[0], "/");
				tokens[0] = reader.ReadWord();
				reader.RequireToken(tokens[0], "/");
				tokens[0] = reader.ReadWord();
				rule.position = Hl7Utilities.ParseInt(tokens[0]);
				tokens[0] = reader.ReadWord();
				if (reader.IsMatch(tokens[0], "-"))
				{
					tokens[0] = reader.ReadWord();
					rule.length = Hl7Utilities.ParseInt(tokens[0]);
					tokens[0] = reader.ReadWord();
				}
			}
			return rule;
		}

		public static FieldSpec ReadCompositeRef(SegmentReader reader, int[] ordinal)
		{
			FieldSpec spec = new FieldSpec();
			string token = reader.ReadWord();
			if (reader.IsMatch(token, "["))
				token = reader.ReadWord();
			if (Hl7Utilities.IsNullOrEmpty(token))
				return null;
			if (reader.IsSymbolText(token))
			{
				spec.SetCode(token[0]);
				token = reader.ReadWord();
				reader.RequireNotEmpty(token, "ID");
			}
			spec.SetLabel(token);
			token = reader.ReadWord();
			bool separatorSet = false;
			bool ordinalSet = false;
			while (!reader.IsMatch(token, "]") && !Hl7Utilities.IsNullOrEmpty(token))
			{
				if (reader.IsMatch(token, "@"))
				{
					token = reader.ReadWord();
					reader.RequireNotEmpty(token, "Ordinal");
					ordinal[0] = Hl7Utilities.ParseInt(token);
					spec.SetStart(ordinal[0]);
					ordinalSet = true;
				}
				else if (reader.IsMatch(token, ";"))
				{
					token = reader.ReadWord();
					// When a symbol follows a marker, the loop continues without reading again, so
					// that symbol is handled as the next marker. Thus ',,5' skips the separator
					// and sets repeat 5.
					if (reader.IsSymbolText(token))
						continue;
					spec.SetPosition(Hl7Utilities.ParseInt(token));
				}
				else if (reader.IsMatch(token, ":"))
				{
					token = reader.ReadWord();
					if (reader.IsSymbolText(token))
						continue;
					spec.SetLimit(Hl7Utilities.ParseInt(token));
				}
				else if (reader.IsMatch(token, ","))
				{
					token = reader.ReadWord();
					if (reader.IsSymbolText(token))
					{
						separatorSet = true;
						continue;
					}
					if (!separatorSet)
					{
						spec.SetSeparator(token[0]);
						separatorSet = true;
					}
					else
						spec.SetRepeat(Hl7Utilities.ParseInt(token));
				}
				token = reader.ReadWord();
			}
			if (reader.IsMatch(token, "]"))
			{
				// Without '@', the shared counter advances by one, so after '@7' the next unmarked
				// reference gets 8.
				if (!ordinalSet)
				{
					ordinal[0]++;
					spec.SetStart(ordinal[0]);
				}
				return spec;
			}
			return null;
		}

		/// <summary>
		/// Reads '[' references and '{n ...}' repeats until some other word, which stays in
		/// tokens[0] for the caller.
		/// </summary>
		public static void ReadSegmentRefs(SegmentReader reader, ObjectList list, String[] tokens, int[] ordinal)
		{
			while (true)
			{
				tokens[0] = reader.ReadWord();
				if (reader.IsMatch(tokens[0], "["))
					list.Add(ReadCompositeRef(reader, ordinal));
				else
				{
					if (!reader.IsMatch(tokens[0], "{"))
						break;
					// The repeated block is read once and its specs are appended count times, so
					// the copies are the same FieldSpec objects and ordinal advances only once per
					// parsed reference. {3 [a][b]} adds a, b, a, b, a, b.
					ObjectList repeated = new ObjectList();
					tokens[0] = reader.ReadWord();
					int count = Hl7Utilities.ParseInt(tokens[0]);
					ReadSegmentRefs(reader, repeated, tokens, ordinal);
					for (int i = 0; i < count; i++)
					{
						for (int j = 0; j < repeated.GetCount(); j++)
							list.Add(repeated.Get(j));
					}
				}
			}
		}

		/// <summary>
		/// Reads number = refs, then optional '+' rule functions and ',' separated notes.
		/// ApplyCompositeDelimiters later chooses a note by index.
		/// </summary>
		public static ElementSet ReadCompositeDefinition(SegmentReader reader)
		{
			string number = reader.ReadWord();
			reader.RequireNotEmpty(number, "Composite Number");
			ElementSet set = new ElementSet(number);
			reader.RequireToken(reader.ReadWord(), "=");
			ObjectList specs = set.GetSpecs();
			string[] tokens = new string[1];
			int[] ordinal = new int[1];
			ReadSegmentRefs(reader, specs, tokens, ordinal);
			// With "+", rule functions are read until a symbol character is reached. tokens[0] is
			// then advanced past the rules, so a "," notes section can follow the "+" section.
			if (reader.IsMatch(tokens[0], "+"))
			{
				while (true)
				{
					ElementRule rule = ReadCompositeFunction(reader);
					if (rule == null)
						break;
					set.AddRef(rule);
				}
				tokens[0] = reader.ReadWord();
			}
			if (reader.IsMatch(tokens[0], ","))
			{
				while (true)
				{
					// Notes are read up to each comma; an empty note is still kept unless the
					// reader has reached the end.
					string note = reader.ReadUntil(',');
					if (Hl7Utilities.IsNullOrEmpty(note) && reader.IsAtEnd())
						break;
					set.AddNote(note);
				}
			}
			return set;
		}

		/// <summary>
		/// Peeks without consuming. 'D' starts a list-form rule read up to ')', and any other
		/// non-symbol character starts a single rule with its digits. A symbol returns null, ending
		/// the caller's loop.
		/// </summary>
		public static ElementRule ReadCompositeFunction(SegmentReader reader)
		{
			ElementRule rule = new ElementRule();
			char first = reader.PeekChar();
			if (first == 'D')
			{
				string code = reader.ReadWord();
				string arguments = reader.ReadUntil(')');
				rule.Parse(code, arguments);
				return rule;
			}
			if (!reader.IsSymbol(first))
			{
				string digits = reader.ReadDigits(1);
				rule.Parse(first.ToString(), digits);
				return rule;
			}
			return null;
		}

		/// <summary>
		/// Same grammar as ReadCompositeDefinition, but it fills a Segment whose codes are later
		/// indexed by an element's '*' mask.
		/// </summary>
		public static Segment ReadCompositeSet(SegmentReader reader)
		{
			string number = reader.ReadWord();
			reader.RequireNotEmpty(number, "Composite Number");
			Segment segment = new Segment(number);
			reader.RequireToken(reader.ReadWord(), "=");
			ObjectList elements = segment.GetElements();
			string[] tokens = new string[1];
			int[] ordinal = new int[1];
			ReadSegmentRefs(reader, elements, tokens, ordinal);
			if (reader.IsMatch(tokens[0], "+"))
			{
				while (true)
				{
					ElementRule rule = ReadCompositeFunction(reader);
					if (rule == null)
						break;
					segment.AddFunction(rule);
				}
				// As in ReadCompositeDefinition, this read advances past the rules, so a "," can
				// follow the "+" section.
				tokens[0] = reader.ReadWord();
			}
			if (reader.IsMatch(tokens[0], ","))
			{
				while (true)
				{
					string code = reader.ReadUntil(',');
					if (Hl7Utilities.IsNullOrEmpty(code) && reader.IsAtEnd())
						break;
					segment.AddCode(code);
				}
			}
			return segment;
		}

		public static DataElement ReadElementRef(SegmentReader reader, int[] ordinal)
		{
			DataElement element = new DataElement();
			string token = reader.ReadWord();
			if (reader.IsMatch(token, "["))
				token = reader.ReadWord();
			if (Hl7Utilities.IsNullOrEmpty(token))
				return null;
			if (reader.IsSymbolText(token))
			{
				element.SetKind(token[0]);
				token = reader.ReadWord();
				reader.RequireNotEmpty(token, "ID");
			}
			element.SetName(token);
			token = reader.ReadWord();
			bool markerSet = false;
			bool ordinalSet = false;
			while (!reader.IsMatch(token, "]") && !Hl7Utilities.IsNullOrEmpty(token))
			{
				if (reader.IsMatch(token, "*"))
				{
					token = reader.ReadWord();
					reader.RequireNotEmpty(token, "Mask");
					element.SetLength(Hl7Utilities.ParseInt(token));
				}
				else if (reader.IsMatch(token, "@"))
				{
					token = reader.ReadWord();
					reader.RequireNotEmpty(token, "Ordinal");
					ordinal[0] = Hl7Utilities.ParseInt(token);
					element.SetOffset(ordinal[0]);
					ordinalSet = true;
				}
				else if (reader.IsMatch(token, ","))
				{
					token = reader.ReadWord();
					// ',,' leaves the marker unset and makes the following word the repeat.
					if (reader.IsMatch(token, ","))
					{
						markerSet = true;
						continue;
					}
					if (!markerSet)
					{
						element.SetMarker(token[0]);
						markerSet = true;
					}
					else if (reader.IsMatch(token, ">"))
					{
						// '>' means an unbounded repeat, stored as 200000, and the word after '>'
						// is read here and discarded.
						reader.ReadWord();
						element.SetRepeat(200000);
					}
					else
						element.SetRepeat(Hl7Utilities.ParseInt(token));
				}
				token = reader.ReadWord();
			}
			if (reader.IsMatch(token, "]"))
			{
				if (!ordinalSet)
				{
					ordinal[0]++;
					element.SetOffset(ordinal[0]);
				}
				return element;
			}
			return null;
		}

		/// <summary>
		/// Reads a set body until '}' or end of input. '^' words are skipped, and '+n' and '-n'
		/// replace the position step. '{' opens a SefGroup with an optional name and an optional
		/// ':n' or ':&gt;' level before its recursive body.
		/// </summary>
		public static void ReadSegmentBody(SegmentReader reader, ObjectList list, String[] tokens, int[] position, int[] step, int[] ordinal)
		{
			while (true)
			{
				tokens[0] = reader.ReadWord();
				if (!reader.IsMatch(tokens[0], "^"))
				{
					if (reader.IsMatch(tokens[0], "+"))
					{
						tokens[0] = reader.ReadWord();
						step[0] = Hl7Utilities.ParseInt(tokens[0]);
					}
					else if (reader.IsMatch(tokens[0], "-"))
					{
						tokens[0] = reader.ReadWord();
						step[0] = -1 * Hl7Utilities.ParseInt(tokens[0]);
					}
					else if (reader.IsMatch(tokens[0], "{"))
					{
						SefGroup group = new SefGroup();
						tokens[0] = reader.PeekWord();
						if (!reader.IsSymbolText(tokens[0]))
						{
							group.SetName(reader.ReadWord());
							tokens[0] = reader.PeekWord();
						}
						if (reader.IsMatch(tokens[0], ":"))
						{
							tokens[0] = reader.ReadWord();
							tokens[0] = reader.ReadWord();
							if (reader.IsMatch(tokens[0], ">"))
							{
								tokens[0] = reader.ReadWord();
								// ':>' stores int.MaxValue as an unbounded level.
								group.SetLevel(2147483647);
							}
							else
								group.SetLevel(Hl7Utilities.ParseInt(tokens[0]));
							tokens[0] = reader.PeekWord();
						}
						ReadSegmentBody(reader, group.GetChildren(), tokens, position, step, ordinal);
						group.Normalize();
						list.Add(group);
					}
					else
					{
						if (reader.IsMatch(tokens[0], "}") || reader.IsAtEnd())
							break;
						DataElement element = ReadElementRef(reader, ordinal);
						// The position advances before each reference, even one that fails to
						// parse. With the default step of 10, the first three references get 10,
						// 20 and 30, and after '+5' the next gets 35.
						position[0] += step[0];
						if (element != null)
						{
							element.SetIndex(position[0]);
							list.Add(element);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads name = body, starting the position at 0 with a step of 10.
		/// </summary>
		public static TransactionSet ReadSetDefinition(SegmentReader reader)
		{
			string name = reader.ReadWord();
			reader.RequireNotEmpty(name, "Set Name");
			TransactionSet set = new TransactionSet(name);
			reader.RequireToken(reader.ReadWord(), "=");
			int[] position = new int[1];
			int[] step = new int[] {10};
			int[] ordinal = new int[1];
			ObjectList list = set.GetElementList();
			string[] tokens = new string[1];
			ReadSegmentBody(reader, list, tokens, position, step, ordinal);
			return set;
		}

		/// <summary>
		/// Turns a note string into Delimiters entries, one per leading word, until the reader is
		/// empty.
		/// </summary>
		public static ObjectList ParseEntries(string text)
		{
			ObjectList list = new ObjectList();
			SegmentReader reader = new SegmentReader(text);
			while (true)
			{
				Delimiters entry = ParseEntry(reader);
				if (entry == null)
					break;
				list.Add(entry);
			}
			return list;
		}

		/// <summary>
		/// Each entry is a marker word, an optional letter requirement and then either
		/// [min:max:occurrence] or '*' flags. Missing numbers stay -2, so brackets holding 1:35
		/// give min 1, max 35 and occurrence -2.
		/// </summary>
		private static Delimiters ParseEntry(SegmentReader reader)
		{
			string token = reader.ReadWord();
			if (Hl7Utilities.IsNullOrEmpty(token))
				return null;
			char requirement = '\0';
			char marker = token[0];
			int min = -2;
			int max = -2;
			int occurrence = -2;
			int flags = -2;
			token = reader.PeekWord();
			if (!Hl7Utilities.IsNullOrEmpty(token) && token.Length > 0 && Hl7Utilities.IsLetterChar(token[0]))
			{
				requirement = token[0];
				reader.ReadWord();
				token = reader.PeekWord();
			}
			if (reader.IsMatch(token, "["))
			{
				reader.ReadWord();
				token = reader.ReadUntil(']');
				string[] parts = Hl7Utilities.SplitString(token, ':');
				if (parts.Length != 0 && parts[0].Length > 0)
					min = Hl7Utilities.ParseInt(parts[0]);
				if (parts.Length > 1 && parts[1].Length > 0)
					max = Hl7Utilities.ParseInt(parts[1]);
				if (parts.Length > 2 && parts[2].Length > 0)
					occurrence = Hl7Utilities.ParseInt(parts[2]);
			}
			else if (reader.IsMatch(token, "*"))
			{
				reader.ReadWord();
				flags = Hl7Utilities.ParseInt(reader.ReadWord());
			}
			return new Delimiters(marker, requirement, min, max, occurrence, flags);
		}

		/// <summary>
		/// Reads where, what and text, separated by commas. What must parse as an integer and
		/// becomes the weight. Backslash-r and backslash-n sequences in the text become real line
		/// breaks, and where is split on '~'. After the kind's leading fields, an integer field is
		/// a length followed by prefix, width and offset; otherwise the prefix comes first. For
		/// kind 2, where A~X~4 gives label A, prefix X and width 4.
		/// </summary>
		public static SefRecord ReadTextFunction(SegmentReader reader, int kind)
		{
			string where = reader.ReadUntil(',');
			reader.RequireNotEmpty(where, "WHERE the text is");
			string what = reader.ReadUntil(',').Trim();
			reader.RequireNotEmpty(what, "WHAT the text is");
			if (!IsInteger(what))
				reader.ThrowParseError(what + " cannot be parsed as integer");
			string text = reader.ReadUntil('\0').Replace("\\r", "\r").Replace("\\n", "\n");
			SefRecord record = new SefRecord();
			record.SetKind(kind);
			record.SetCode(text);
			record.SetWeight(Hl7Utilities.ParseInt(what));
			ObjectList parts = new ObjectList();
			AddTokens(where, "~", parts);
			int count = parts.GetCount();
			switch (kind)
			{
				// Kind 0 leads with name, ordinal and level before the optional length.
				case 0:
					if (count > 0)
						record.SetName((string) parts.Get(0));
					if (count > 1)
						record.SetOrdinal(Hl7Utilities.ParseInt((string) parts.Get(1)));
					if (count > 2)
						record.SetLevel(Hl7Utilities.ParseInt((string) parts.Get(2)));
					if (count > 3)
					{
						if (IsInteger((string) parts.Get(3)))
						{
							record.SetLength(Hl7Utilities.ParseInt((string) parts.Get(3)));
							if (count > 4)
								record.SetPrefix((string) parts.Get(4));
							if (count > 5)
								record.SetWidth(Hl7Utilities.ParseInt((string) parts.Get(5)));
							if (count > 6)
								record.SetOffset(Hl7Utilities.ParseInt((string) parts.Get(6)));
						}
						else
						{
							record.SetPrefix((string) parts.Get(3));
							if (count > 4)
								record.SetWidth(Hl7Utilities.ParseInt((string) parts.Get(4)));
							if (count > 5)
								record.SetOffset(Hl7Utilities.ParseInt((string) parts.Get(5)));
						}
					}
					break;
				// Kind 1 leads with description and level.
				case 1:
					if (count > 0)
						record.SetDescription((string) parts.Get(0));
					if (count > 1)
						record.SetLevel(Hl7Utilities.ParseInt((string) parts.Get(1)));
					if (count > 2)
					{
						if (IsInteger((string) parts.Get(2)))
						{
							record.SetLength(Hl7Utilities.ParseInt((string) parts.Get(2)));
							if (count > 3)
								record.SetPrefix((string) parts.Get(3));
							if (count > 4)
								record.SetWidth(Hl7Utilities.ParseInt((string) parts.Get(4)));
							if (count > 5)
								record.SetOffset(Hl7Utilities.ParseInt((string) parts.Get(5)));
						}
						else
						{
							record.SetPrefix((string) parts.Get(2));
							if (count > 3)
								record.SetWidth(Hl7Utilities.ParseInt((string) parts.Get(3)));
							if (count > 4)
								record.SetOffset(Hl7Utilities.ParseInt((string) parts.Get(4)));
						}
					}
					break;
				case 2:
					if (count > 0)
						record.SetLabel((string) parts.Get(0));
					if (count > 1)
					{
						if (IsInteger((string) parts.Get(1)))
						{
							record.SetLength(Hl7Utilities.ParseInt((string) parts.Get(1)));
							if (count > 2)
								record.SetPrefix((string) parts.Get(2));
							if (count > 3)
								record.SetWidth(Hl7Utilities.ParseInt((string) parts.Get(3)));
							if (count > 4)
								record.SetOffset(Hl7Utilities.ParseInt((string) parts.Get(4)));
						}
						else
						{
							record.SetPrefix((string) parts.Get(1));
							if (count > 2)
								record.SetWidth(Hl7Utilities.ParseInt((string) parts.Get(2)));
							if (count > 3)
								record.SetOffset(Hl7Utilities.ParseInt((string) parts.Get(3)));
						}
					}
					break;
				// Kind 3 leads with a format. Other kinds leave the record with only kind, code
				// and weight set.
				case 3:
					if (count > 0)
						record.SetFormat((string) parts.Get(0));
					if (count > 1)
					{
						if (IsInteger((string) parts.Get(1)))
						{
							record.SetLength(Hl7Utilities.ParseInt((string) parts.Get(1)));
							if (count > 2)
								record.SetPrefix((string) parts.Get(2));
							if (count > 3)
								record.SetWidth(Hl7Utilities.ParseInt((string) parts.Get(3)));
							if (count > 4)
								record.SetOffset(Hl7Utilities.ParseInt((string) parts.Get(4)));
						}
						else
						{
							record.SetPrefix((string) parts.Get(1));
							if (count > 2)
								record.SetWidth(Hl7Utilities.ParseInt((string) parts.Get(2)));
							if (count > 3)
								record.SetOffset(Hl7Utilities.ParseInt((string) parts.Get(3)));
						}
					}
					break;
			}
			return record;
		}

		/// <summary>
		/// Adds each token, trimmed, in order.
		/// </summary>
		private static void AddTokens(string text, string delimiters, ObjectList list)
		{
			StringTokenizer tokenizer = new StringTokenizer(text, delimiters, false);
			while (tokenizer.HasMoreTokens())
				list.Add(tokenizer.ReadNextToken().Trim());
		}

		/// <summary>
		/// Returns true only when Int32.Parse succeeds, so null, non-numeric and out-of-range text
		/// all give false.
		/// </summary>
		private static bool IsInteger(string text)
		{
			try
			{
				Int32.Parse(text);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
