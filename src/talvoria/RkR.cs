/*
 * Canonicalizes XML as one stage of a pipe: AP receives parser events and rewrites each into
 * canonical form, and Vy writes it out with newline rules for top-level nodes. Start tags get
 * their namespace declarations filtered and sorted, and their attributes sorted and escaped. For
 * exclusive methods 2 and 3 the input is handled twice: on pass 0 TrackNamespaces records which
 * prefixes each element uses, keyed by element counter, and EN then starts pass 1, when
 * FilterNamespaces emits only those prefixes. elementCounter must number elements identically in
 * both passes.
 */
namespace talvoria {
	internal sealed class RkR:Rki {
		protected internal const int igf=0;
		protected internal const int N=1;
		/// <summary>
		/// Method code set by the pipe; 2 and 3 select exclusive handling, and only 1, 3 and 5
		/// write event type 3.
		/// </summary>
		private int transformMethod;
		/// <summary>
		/// Set after a top-level event 5 or 3 is written, so a newline precedes the next non-empty
		/// output.
		/// </summary>
		private bool pendingNewline;
		private bool hasOutput;
		private bool preserveWhitespace;
		private bool normalizeLineEndings;
		private bool keepCData;
		/// <summary>
		/// 0 while exclusive mode records namespace use, 1 while it writes output; EN flips it.
		/// </summary>
		private int pass;
		/// <summary>
		/// Counts start tags from 1 in each pass and keys the scopes in namespaceScopes to their
		/// elements.
		/// </summary>
		private int elementCounter;
		/// <summary>
		/// Prefixes from the space-separated list given to e; FilterNamespaces removes each one
		/// once an element has emitted it.
		/// </summary>
		private RBP inclusivePrefixes=new RBP();
		/// <summary>
		/// Scopes pushed one per start tag on pass 0, each holding the prefixes that element must
		/// declare; scopes left empty are dropped.
		/// </summary>
		private RCi namespaceScopes=new RCi();

		public RkR(object parent, object tag) : base(parent, tag) {
			Reset();
		}

		public int U() => transformMethod;

		/// <summary>
		/// Also passes to z whether the new method is exclusive, so that setting follows the
		/// method.
		/// </summary>
		public void o(int method) {
			transformMethod = method;
			z(IsExclusive());
		}

		public string T() => base.v();

		public void X(string value) => base.h(value);

		/// <summary>
		/// Joins the inclusive prefixes with spaces into the shared buffer ifo.
		/// </summary>
		public string p() {
			T(inclusivePrefixes, " ", ifo);
			return ifo.f();
		}

		/// <summary>
		/// A null or empty list leaves the set empty; otherwise the list is split on spaces.
		/// </summary>
		public void e(string prefixes) {
			inclusivePrefixes.e();
			if(prefixes == null ||((RHH)this).T(prefixes)==0)
				return;
			s(prefixes, " ", inclusivePrefixes);
		}

		public bool v() => preserveWhitespace;

		public void s(bool value) => preserveWhitespace = value;

		public bool s() => normalizeLineEndings;

		public void D(bool value) => normalizeLineEndings = value;

		public bool q() => keepCData;

		public void g(bool value) => keepCData = value;

		/// <summary>
		/// Defaults: method 0, line endings normalized, whitespace and CDATA markup not kept.
		/// </summary>
		private void Reset() {
			transformMethod = 0;
			pendingNewline = false;
			hasOutput = false;
			pass = 0;
			elementCounter = 0;
			namespaceScopes.Clear();
			preserveWhitespace = false;
			normalizeLineEndings = true;
			keepCData = false;
		}

		/// <summary>
		/// Converts CRLF and lone CR to LF when normalizeLineEndings is set, then decodes character
		/// references. When B() is 0 it strips leading whitespace and returns empty text if nothing
		/// else is left. A CR still present adds nothing to the result. Example: "a\r\nb\r" becomes
		/// "a\nb\n".
		/// </summary>
		private string CanonicalizeText(string text) {
			RBx normalized=new RBx();
			int length;
			RBx decoded, result;

			if(normalizeLineEndings) {
				length = ((RHH)this).T(text);
				for(int index=0; index < length; index++) {
					char current=text[index];

					if(current=='\r') {
						// A CR followed by LF is skipped, and the LF is written on the next step.
						if(index+1 < length && text[index+1]=='\n')
							continue;
						current='\n';
					}

					normalized.w(current);
				}
				text = normalized.f();
			}

			decoded=new RBx();
			DecodeEntities(text, decoded);
			text=decoded.f();

			if(B()==0) {
				int start=0;

				length=((RHH)this).T(text);
				start=0;
				for(; start < length; start++) {
					if(!BS(text[start]))
						break;
				}
				if(start < length)
					text=RHz.IM(text, start);
				else
					return "";
			}

			result=new RBx();
			length=((RHH)this).T(text);
			for(int position=0; position < length; position++) {
				char ch=text[position];

				if(ch=='\r') {
					result.f("");
				} else {
					result.w(ch);
				}
			}

			ifo.q(result.f());
			return ifo.f();
		}

		/// <summary>
		/// Rebuilds a processing instruction from its raw text with a state machine. States 0 and 1
		/// skip ahead to '&lt;' and '?', 2 drops whitespace before the target, and 3 copies the
		/// target and data. State 5 collapses a whitespace run to one space, or to none before '?'.
		/// State 4 copies verbatim after the first line break, 6 follows a '?', and 7 ignores
		/// everything after '&gt;'. Example: "&lt;?pi  a   b ?&gt;" becomes "&lt;?pi a b?&gt;".
		/// </summary>
		private string CanonicalizeProcessingInstruction(string text) {
			RBx output=new RBx();
			int state=0;

			for(int length=((RHH)this).T(text), index=0; index < length; index++) {
				char current=text[index];

				switch(state) {
				case 7:
					continue;
				case 0:
					if(current!='<')
						continue;

					output.w(current);
					state=1;
					continue;
				case 1:
					if(current!='?')
						continue;

					output.w(current);
					state=2;
					continue;
				case 2:
					if(BS(current))
						continue;

					output.w(current);
					if(current=='?')
						state=6;
					else
						state=3;
					continue;
				case 3:
					// A line break ends whitespace collapsing; CRLF becomes LF or RHH.d depending
					// on normalizeLineEndings, and the LF is consumed.
					if(current=='\r') {
						if(length > index+1 && text[index+1]=='\n') {
							if(normalizeLineEndings)
								output.w('\n');
							else
								output.f(RHH.d);
							index++;
						} else {
							output.w(normalizeLineEndings ? '\n' : current);
						}
						state=4;
						continue;
					}

					if(current=='\n') {
						output.w(current);
						state=4;
						continue;
					}

					if(BS(current)) {
						state=5;
						continue;
					}

					output.w(current);
					continue;
				case 4:
					output.w(current);
					if(current!='?')
						continue;
					state=6;
					continue;
				case 6:
					output.w(current);
					if(current=='>')
						state=7;
					else
						state=3;
					continue;
				case 5:

					// Leaves the switch so the code below handles the characters after a
					// whitespace run.
					break;
				default:
					continue;
				}

				// Still inside the run: more whitespace is skipped, and the first other character
				// decides whether a single space is written.
				if(BS(current))
					continue;

				if(current=='?') {
					output.w(current);
					state=6;
				} else {
					output.w(' ');
					output.w(current);
					state=3;
				}
			}

			ifo.q(output.f());
			return ifo.f();
		}

		/// <summary>
		/// For kind "CDATA" without keepCData, the content in text is escaped as character data;
		/// '&amp;' is replaced first so the ampersands of the entities added afterwards are not
		/// escaped again. Otherwise raw is written unchanged.
		/// </summary>
		private string FormatCData(string kind, string text, string raw) {
			RBx output=new RBx();

			output.q(text);
			if(jj(kind, "CDATA") && !keepCData) {
				output.Jl("&", "&amp;");
				output.Jl("<", "&lt;");
				output.Jl(">", "&gt;");
			} else {
				output.q(raw);
			}

			ifo.q(output.f());
			return ifo.f();
		}

		/// <summary>
		/// Fills four parallel lists for WriteStartTag: filtered and sorted namespace names with
		/// their escaped values, and sorted attribute names with their escaped values. A blank
		/// namespace name keeps its slot with an empty value, so the indexes of names and values
		/// stay matched.
		/// </summary>
		private void CollectAttributes(RBP namespaceNames, RBP attributeNames, RBP namespaceValues, RBP attributeValues) {
			RBx escaped=new RBx();
			Rmj element=L();

			element.T(namespaceNames);
			element.M(attributeNames);

			// Filtering must precede sorting and value lookup, since it can add, blank or replace
			// names.
			FilterNamespaces(namespaceNames);
			SortNamespaceNames(namespaceNames);
			SortAttributeNames(attributeNames);

			for(int index=0; index < namespaceNames.s(); index++) {
				if(jj(namespaceNames.L(index), "")) {
					namespaceValues.p("");
				} else {
					EscapeAttributeValue(v(namespaceNames.L(index), true), escaped);
					namespaceValues.p(escaped.f());
				}
			}

			for(int position=0; position < attributeNames.s(); position++) {
				EscapeAttributeValue(v(attributeNames.L(position)), escaped);
				attributeValues.p(escaped.f());
			}
		}

		private void WriteEndTag(string name, RBx output) {
			output.f("</");
			output.f(name);
			output.f(">");
		}

		/// <summary>
		/// Bubble sort in place using RBx.Jq, swapping whenever the left name compares greater.
		/// </summary>
		private void SortNamespaceNames(RBP names) {
			RBx first=new RBx();
			RBx second=new RBx();

			for(int round=0; round < names.s()-1; round++) {
				for(int index=0; index < names.s()-round-1; index++) {
					first.q(names.L(index));
					second.q(names.L(index+1));

					if(RBx.Jq(first.f(), second.f())>0) {
						names.L(index, second.f());
						names.L(index+1, first.f());
					}
				}
			}
		}

		/// <summary>
		/// Bubble sort that puts attributes without a prefix first, ordered by local name. Prefixed
		/// ones follow, ordered by the value v returns for "xmlns:" plus the prefix, then by local
		/// name. The two swap tests cannot both fire for one pair: the first needs an empty second
		/// prefix, the second needs both prefixes set.
		/// </summary>
		private void SortAttributeNames(RBP names) {
			RBx firstPrefix=new RBx();
			RBx firstLocal=new RBx();
			RBx secondPrefix=new RBx();
			RBx secondLocal=new RBx();
			RBx first=new RBx();
			RBx second=new RBx();

			for(int round=0; round < names.s()-1; round++) {
				for(int index=0; index < names.s()-round-1; index++) {
					first.q(names.L(index));
					second.q(names.L(index+1));

					K(first.f(), firstPrefix, firstLocal);
					K(second.f(), secondPrefix, secondLocal);
					if(!firstPrefix.v("") && secondPrefix.v("")||firstPrefix.v("")&&secondPrefix.v("")&&RBx.Jq(firstLocal.f(), secondLocal.f())>0) {
						names.L(index, second.f());
						names.L(index+1, first.f());
					}

					if(!firstPrefix.v("") && !secondPrefix.v("")) {
						firstPrefix.q(v(jC("xmlns:", firstPrefix.f()), true));
						secondPrefix.q(v(jC("xmlns:", secondPrefix.f()), true));
						if(RBx.Jq(firstPrefix.f(), secondPrefix.f())>0||RBx.Jq(firstPrefix.f(), secondPrefix.f())==0 && RBx.Jq(firstLocal.f(), secondLocal.f())>0) {
							names.L(index, second.f());
							names.L(index+1, first.f());
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears output and decodes character references, then writes '"' as &amp;quot; and
		/// control characters as hex references; other characters are copied.
		/// </summary>
		private void EscapeAttributeValue(string value, RBx output) {
			RBx source=new RBx();
			RBx decoded=new RBx();

			output.w();
			source.q(value);
			DecodeEntities(source.f(), decoded);
			value=decoded.f();

			for(int length=((RHH)this).T(value), index=0; index < length; index++) {
				char ch=value[index];
				
				if(ch=='"') {
					output.f("&quot;");
				} else if(IsControlChar(ch)) {
					AppendHexCharReference(output, ch);
				} else {
					output.w(ch);
				}
			}
		}

		/// <summary>
		/// Decides which namespace declarations a start tag writes. In exclusive mode the names
		/// become the prefixes recorded for this element on pass 0, or none if its scope was
		/// dropped. They also include any inclusive prefix the element resolves to a non-empty URI,
		/// and that prefix then leaves the inclusive list. Otherwise, an element where a() is true
		/// also gets the declared prefixes it does not itself resolve, and names the element does
		/// not resolve, or that repeat an ancestor's URI, are blanked.
		/// </summary>
		private void FilterNamespaces(RBP names) {
			Rmj element=L();

			if(IsExclusive()) {
				RmY scope=FindScope(elementCounter);
				if(scope==null)
					names.e();
				else
					scope.M(names);

				if(inclusivePrefixes.s() > 0) {
					RBx uri=new RBx();
					RBx name=new RBx();
					RBP declared=new RBP();

					D(declared);

					RBP used=new RBP();
					for(int index=0; index < inclusivePrefixes.s(); index++) {
						name.q("");
						name.f(inclusivePrefixes.L(index));

						uri.w();
						// The token xmlns:#default stands for the default namespace, which is
						// looked up under the empty name.
						if(name.v("xmlns:#default"))
							name.q("");
						element.e(name.f(), uri);
						// If the element does not resolve the prefix but D lists it as declared,
						// the value comes from v.
						if(uri.n()<=0 && declared.J(name.f()) != -1)
							uri.q(v(name.f(), false));

						if(uri.n() > 0) {
							if(names.J(name.f()) < 0)
								names.p(name.f());
							// Records the list index, not the name, so the entry can be taken out
							// of the inclusive list below.
							used.q(index);
							if(IsExclusive()) {
								if(scope==null) {
									// Pass one dropped this element's scope as unused; put it first so
									// RemoveInheritedNamespace takes this element as the one declaring it.
									scope=new RmY();
									scope.h(elementCounter);
									namespaceScopes.GF(0, scope);
								}
								scope.D(name.f());
								// Later scopes then no longer declare this prefix again with the
								// same URI.
								RemoveInheritedNamespace(name.f(), uri.f());
							}
						}
					}

					// Rebuilds the inclusive list without the used entries, so an inclusive prefix
					// is added at one element only.
					if(used.s() > 0) {
						RBP remaining = new RBP();
						for(int candidate=0; candidate < inclusivePrefixes.s(); candidate++) {
							bool matched=false;
							for(int usedIndex=0; usedIndex < used.s(); usedIndex++) {
								if(used.D(usedIndex) == candidate) {
									matched= true;
									break;
								}
							}
							if(!matched)
								remaining.p(inclusivePrefixes.L(candidate));
						}
						inclusivePrefixes.e();
						for(int position=0; position < remaining.s(); position++)
							inclusivePrefixes.p(remaining.L(position));
					}

				}
			} else {
				if(element.a()) {
					RBP declared=new RBP();

					D(declared);

					for(int index=0; index < declared.s(); index++) {
						string prefix=declared.L(index);
						RBx uri=new RBx();

						if(!element.e(prefix, uri)) {
							element.o(prefix, v(prefix, false));
							names.p(prefix);
						}
					}
				}

				RBx current=new RBx();

				for(int position=0; position < names.s(); position++) {
					string name=names.L(position);

					// Names are blanked rather than removed so the list keeps its indexes;
					// WriteStartTag skips blank names.
					if(!element.e(name, current) || IsRedundantNamespace(name, current.f()))
						names.L(position, "");
				}
			}
		}

		/// <summary>
		/// Decodes the reference that begins with '&amp;' at start into result and returns the
		/// index just past it. It returns -1 unless the text is &amp;apos;, &amp;quot; or a decimal
		/// or hexadecimal reference with a value up to 255. Example: "&amp;#x41;" at 0 finds ';' at
		/// 5 and code 0x41 = 65, writes 'A' and returns 6.
		/// </summary>
		private int DecodeCharReference(string text, int start, RBx result) {
			if(start+5 < ((RHH)this).T(text) && Rmz.jM(a(text, start, start+6), "&apos;")) {
				result.q("'");
				return start+6;
			}

			if(start+5 < ((RHH)this).T(text) &&Rmz.jM(a(text, start, start+6), "&quot;")) {
                result.q("\"");
				return start + 6;
			}

			// The numeric forms need at least four characters from start.
			if(start+3 >= ((RHH)this).T(text))
				return -1;
			if(Rmz.jM(a(text, start, start+3), "&#x")) {
				int end=J(text, ";", start+3);

				if(end < 0)
					return -1;

				int code=0;

				for(int index=start+3; index < end; index++) {
					char ch=text[index];

					if(ch >= '0' && ch <= '9')
						code=code*16+(ch-'0');
					else if(ch >= 'a' && ch <= 'f')
						code=code*16+((ch-'a')+10);
					else if(ch >= 'A' && ch <= 'F')
						code=code*16+((ch-'A')+10);
					else
						return -1;
				}

				if(code > 255)
					return -1;
				result.w();
				result.w((char)code);

				return end+1;
			}

			if(Rmz.jM(a(text, start, start+2), "&#")) {
                int end = J(text, ";", start + 2);

                if(end < 0)
					return -1;

				int code=0;

				for(int index=start+2; index < end; index++) {
					char ch=text[index];

					if(ch >= '0' && ch <= '9')
						code=code*10+(ch-'0');
					else
						return -1;
				}

				if(code > 255)
					return -1;
				result.w();
				result.w((char)code);

				return end+1;
			}

			return -1;
		}

		/// <summary>
		/// Repeatedly copies the text before the next '&amp;' and appends the decoded reference. An
		/// '&amp;' that does not start a decodable reference is copied literally, and scanning
		/// resumes after it. Appends to output without clearing it.
		/// </summary>
		private void DecodeEntities(string text, RBx output) {
			RBx reference=new RBx();

			while(true) {
				int ampersand=J(text, "&", 0);
				if(ampersand < 0) {
					output.f(text);
					return;
				}

				output.f(a(text, 0, ampersand));

				int next=DecodeCharReference(text, ampersand, reference);
				if(next < 0) {
					output.f("&");
					text=ju(text, ampersand+1);
				} else {
					output.f(reference.f());
					text=ju(text, next);
				}
			}
		}

		/// <summary>
		/// Writes "&amp;#x", uppercase hex digits and ';', collecting the digits least significant
		/// first and writing them in reverse. Example: 0x1F gives remainders 15 then 1, written as
		/// "&amp;#x1F;".
		/// </summary>
		private void AppendHexCharReference(RBx output, char ch) {
			output.f("&#x");

			RBP digits=new RBP();
			string[] hexDigits= new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };

			//将此处的int代码强行转换成byte类型
			int value=ch&0xFF;
			while(value > 0) {
				int remainder=value%16;
				value/=16;
				digits.p(hexDigits[remainder]);
			}

			for(int index=digits.s()-1; index >= 0; index--)
				output.f(digits.L(index));

			output.f(";");
		}

		/// <summary>
		/// Writes '&lt;' and the name, then each non-blank namespace declaration, then every
		/// attribute as name="value", then '&gt;'; the value lists must be index-aligned with the
		/// name lists.
		/// </summary>
		private void WriteStartTag(string name, RBP namespaceNames, RBP attributeNames, RBP namespaceValues, RBP attributeValues, RBx output) {
			output.f("<");
			output.f(name);

			for(int index=0; index < namespaceNames.s(); index++) {
				if(!Rmz.jM(namespaceNames.L(index), "")) {
					output.f(" ");
					output.f(namespaceNames.L(index));
					output.f("=\"");
					output.f(namespaceValues.L(index));
					output.f("\"");
				}
			}

			for(int position=0; position < attributeNames.s(); position++) {
				output.f(" ");
				output.f(attributeNames.L(position));
				output.f("=\"");
				output.f(attributeValues.L(position));
				output.f("\"");
			}

			output.f(">");
		}

		/// <summary>
		/// True for codes 0 through 31, which include tab, LF and CR, and for 127.
		/// </summary>
		private bool IsControlChar(char ch) {
			int code=ch;
			return code==127 || code >= 0 && code <= 31;
		}

		/// <summary>
		/// A declaration is redundant when the nearest ancestor declaring the same name has the
		/// same URI. The walk starts at the parent and stops after an ancestor for which a() is
		/// true. With no declaring ancestor, only an empty URI is redundant, and a declaration on
		/// an element where a() is true is never redundant.
		/// </summary>
		private bool IsRedundantNamespace(string name, string uri) {
			if(L().a())
				return false;

			RBx declared=new RBx();

			int start=B()-2;
			bool reachedTop=false;
			for(int depth=start; depth >= 0; depth--) {
				if(reachedTop)
					break;
				Rmj ancestor=a(depth);

				if(ancestor.a())
					reachedTop=true;

				if(ancestor.e(name, declared))
					return declared.v(uri);
			}

			if(((RHH)this).T(uri) == 0)
				return true;
			return false;
		}

		private bool IsExclusive() {
			return transformMethod==3 || transformMethod==2;
		}

		/// <summary>
		/// Searches from the newest scope, so the latest scope with this counter wins; returns null
		/// if none matches.
		/// </summary>
		private RmY FindScope(int counter) {
			for(int index=namespaceScopes.T()-1; index >= 0; index--) {
				RmY scope=(RmY)namespaceScopes.s(index);

				if(scope.K()==counter)
					return scope;
			}
			return null;
		}

		/// <summary>
		/// Finds the first scope listing name, then removes name from every later scope where it is
		/// undeclared or has the same URI. Afterwards it drops scopes left with no entries; the
		/// backward loop keeps indexes valid while removing.
		/// </summary>
		private void RemoveInheritedNamespace(string name, string uri) {
            bool found = false;

			for(int index=0; index < namespaceScopes.T(); index++) {
				RmY scope=(RmY)namespaceScopes.s(index);

				if(!found) {
					if(scope.v(name))
						found=true;
				} else {
					RBx declared=new RBx();

					scope.L(name, declared);
					if(declared.n()<=0 || declared.v(uri))
						scope.a(name);
				}
			}

			for(int position=namespaceScopes.T()-1; position >= 0; position--) {
				if(((RmY)namespaceScopes.s(position)).I()==0)
                    namespaceScopes.ky(position);
			}
		}

		/// <summary>
		/// Removes the given scope, matched by reference and searched newest first.
		/// </summary>
		private void RemoveScope(RmY scope) {
			for(int index=namespaceScopes.T()-1; index >= 0; index--) {
				if((RmY)namespaceScopes.s(index)==scope) {
					namespaceScopes.ky(index);
					break;
				}
			}
		}

		/// <summary>
		/// Pass-0 bookkeeping. On a start tag (1) it pushes a scope keyed by elementCounter and
		/// stamps the element with the same counter. It then adds each prefix the element uses that
		/// an ancestor does not already bind to the same URI, plus the element's declarations of
		/// inclusive prefixes. On an end tag (2) it drops the element's scope if nothing was added
		/// to it.
		/// </summary>
		private void TrackNamespaces(int eventType) {
			if(eventType==1) {
				RBP prefixes=new RBP();
				RmY created=new RmY();

				namespaceScopes.Add(created);
				RmY scope=(RmY)namespaceScopes.c();
				Rmj element=L();

				element.g(elementCounter);
				scope.h(elementCounter);
				CollectUsedPrefixes(element, prefixes);
				for(int index=0; index < prefixes.s(); index++) {
					if(!IsNamespaceInScope(prefixes.L(index)))
						scope.D(prefixes.L(index));
				}

				if(inclusivePrefixes.s() > 0) {
					RBP declared= new RBP();

					element.T(declared);
					for(int position=0; position < declared.s(); position++) {
						RBx prefix=new RBx();

						prefix.q(declared.L(position));
						if(prefix.Af("")) {
							prefix.q(ju(prefix.f(), 5));
							if(prefix.Af(":"))
								prefix.q(ju(prefix.f(), 1));
						}

						if(inclusivePrefixes.J(prefix.f())!=-1)
							scope.D(declared.L(position));
					}
				}

				scope.e(element);
			} else if(eventType==2) {
				Rmj current=L();
				RmY currentScope=FindScope(current.c());

				if(currentScope.I()==0) {
                    RemoveScope(currentScope);
				}
			}
		}

		/// <summary>
		/// Gathers one entry for each prefixed attribute and for the element name, skipping
		/// duplicates. An element name without a colon adds the empty entry, while attributes
		/// without a colon add nothing.
		/// </summary>
		private void CollectUsedPrefixes(Rmj element, RBP prefixes) {
			RBx name=new RBx();
			RBx prefix=new RBx();
			RBP attributes=new RBP();

			prefixes.e();

			int colon=-1;

			element.M(attributes);
			for(int index=0; index < attributes.s(); index++) {
				prefix.q("");
				name.q(attributes.L(index));
				colon=name.Ac(":");
				if(colon>0) {
					name.p(0, colon);
					prefix.f(":");
					prefix.f(name.f());
					if(prefixes.J(prefix.f())<0)
                        prefixes.p(prefix.f());
				}
			}

			prefix.q("");
			name.q(element.T());
			colon=name.Ac(":");
			if(colon>0) {
				name.p(0, colon);
				prefix.f(":");
				prefix.f(name.f());
			}

			if(prefixes.J(prefix.f())<0)
				prefixes.p(prefix.f());
		}

		/// <summary>
		/// True when the nearest ancestor whose scope lists name bound it, at that depth, to the
		/// same URI as now, so this element need not declare it. With no such ancestor, true only
		/// when the current URI is empty.
		/// </summary>
		private bool IsNamespaceInScope(string name) {
			for(int depth=B()-2; depth >= 0; depth--) {
				Rmj ancestor=a(depth);
				RmY scope=FindScope(ancestor.c());

				if(scope!=null && scope.v(name)) {
					RBx uri=new RBx();
					uri.q(M(name, depth));
					return uri.v(v(name, true));
				}
			}

			if(jj("", v(name, true)))
				return true;

			return false;
		}

		/// <summary>
		/// Handles each parser event: 1 start tag, 2 end tag, 5 processing instruction, 0 and 4
		/// through CanonicalizeText (4 only with preserveWhitespace), 6 through FormatCData, and 3
		/// written unchanged for methods 1, 3 and 5.
		/// </summary>
		protected internal override void AP(int eventType, string value, string kind, string name, string closingName) {
			// Counted before the pass check so both passes number elements the same way.
			if(eventType==1)
				elementCounter++;

			if(IsExclusive() && pass==0) {
                TrackNamespaces(eventType);
				return;
			}
			if(eventType==1) {
				RBP namespaceNames=new RBP();
				RBP attributeNames=new RBP();
				RBP namespaceValues=new RBP();
				RBP attributeValues=new RBP();
				RBx startTag=new RBx();

				CollectAttributes(namespaceNames, attributeNames, namespaceValues, attributeValues);
				WriteStartTag(name, namespaceNames, attributeNames, namespaceValues, attributeValues, startTag);
                Vy(eventType, startTag.f());
			} else if(eventType==2) {
				RBx endTag=new RBx();
                WriteEndTag(closingName, endTag);
                Vy(eventType, endTag.f());
			} else if(eventType==5) {
                RBx instruction = new RBx();
                instruction.q(CanonicalizeProcessingInstruction(value));
				// The XML declaration, recognized by "xml version", is not written, and neither is
				// an empty result.
				if(instruction.Ah("xml version"))
					return;
				if(instruction.n()==0)
					return;
                Vy(eventType, instruction.f());
			} else if(eventType==3) {
				if(transformMethod==1 || transformMethod==3 || transformMethod==5)
                    Vy(eventType, value);
			} else if(eventType==0) {
                Vy(eventType, CanonicalizeText(value));
			} else if(eventType==6) {
                Vy(eventType, FormatCData(kind, name, value));
			} else if(eventType==4 && preserveWhitespace) {
                Vy(eventType, CanonicalizeText(value));
			}
		}

		/// <summary>
		/// In exclusive mode, the end of pass 0 switches to pass 1, resets the counter and calls TT
		/// and z instead of finishing. The end of pass 1 resets the pass state and then finishes
		/// through the base class.
		/// </summary>
		protected internal override void EN() {
			if(IsExclusive()) {
				if(pass==0) {
					pass=1;
					elementCounter=0;
					TT();
					z();
				} else {
					pass=0;
					elementCounter=0;
					namespaceScopes.Clear();
					base.EN();
				}
			} else {
				base.EN();
			}
		}

		/// <summary>
		/// Top-level events 5 and 3 are separated from earlier output by a newline and set
		/// pendingNewline, so the next non-empty text also starts on a new line. Example: a PI, an
		/// element and a PI at top level give "PI\n&lt;e&gt;&lt;/e&gt;\nPI".
		/// </summary>
		protected internal override void Vy(int eventType, string text) {
			if((eventType==5 || eventType==3) && B()==0) {
				if(hasOutput)
                    Ty("\n");
                Ty(text);
				pendingNewline=true;
			} else {
				if(pendingNewline && ((RHH)this).T(text) > 0) {
					Ty("\n");
					pendingNewline=false;
				}
                Ty(text);
			}

			if(!hasOutput && ((RHH)this).T(text) > 0)
				hasOutput=true;
		}
	}
}
