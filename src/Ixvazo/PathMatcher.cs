/*
 * Decides, for each element met in a walk through a tree of NameMaps, whether a path selects it.
 * ParsePath picks one of four modes: everything, a single attribute test, a single name, or an
 * absolute path such as '/a/b[2]' split into NamespaceSelector steps. For absolute paths, a list
 * of NamespaceMatchState objects records partial matches. Advance must be called for each element
 * with its parent, or with null for the root, before Matches is called for that element. Matches
 * adds a state when an element satisfies a step that is not the last, so its children are then
 * tested against the following step.
 */
namespace Ixvazo
{
	/// <summary>
	/// Summary description for PathMatcher.
	/// </summary>
	internal sealed class PathMatcher
	{
		private const int ModePath = 2;
		private const int ModeAll = 3;
		private const int ModeAttribute = 0;
		private const int ModeName = 1;
		/// <summary>
		/// One of the four Mode constants; Reset sets ModeAttribute.
		/// </summary>
		private int mode; /* m_iWildcard */
		private TextBuffer path = new TextBuffer(); /* m_oPathValue */
		private NamespaceSelector selector = new NamespaceSelector(); /* zAttribute */
		private ObjectList selectors = new ObjectList(); /* zAttributeVect */
		/// <summary>
		/// Partial matches ordered from shallowest to deepest anchor; Matches reads only the last
		/// one.
		/// </summary>
		private ObjectList matchStates = new ObjectList(); /* matchPathVect */

		public PathMatcher()
		{
			Reset();
		}

		public void Reset()
		{
			this.mode = ModeAttribute;
			path.Clear();
			selector.Reset();
			selectors.Clear();
			matchStates.Clear();
		}

		public string GetPath()
		{
			return path.GetText();
		}

		public int ParsePath(string value) /* SetPath */
		{
			Reset();
			TextBuffer trimmed = new TextBuffer();
			trimmed.SetText(value);
			trimmed.Trim();
			path.SetText(value);
			int result = 0;
			// An empty path or a bare '/' selects every element.
			if ((trimmed.GetLength() == 0) || (trimmed.Equal("/")))
			{
				this.mode = ModeAll;
			}
			else if (trimmed.StartsWith("@"))
			{
				result = selector.Parse(value);
				if (0 == result)
				{
					this.mode = ModeAttribute;
				}
			}
			else if (trimmed.StartsWith("/"))
			{
				TextBuffer part = new TextBuffer();
				StringTokenizer tokenizer = new StringTokenizer();
				tokenizer.Initialize(value, "/");
				while (tokenizer.HasMoreTokens())
				{
					part.SetText(tokenizer.NextToken());
					part.Trim();
					if (part.GetLength() > 0)
					{
						NamespaceSelector step = new NamespaceSelector();
						result = step.Parse(part.GetText());
						// The first bad step aborts parsing and returns its code, keeping the
						// steps parsed before it.
						if (0 != result)
						{
							return result;
						}

						selectors.Add(step);
					}
				}

				if (result == 0)
				{
					this.mode = selectors.GetCount() == 0 ? ModeAll : ModePath;
				}
			}
			else
			{
				// A bare step is accepted only as a plain name; an attribute condition or an index
				// turns the result into failure.
				result = selector.Parse(value);
				if (selector.HasNameAndValue() || selector.IsPositional())
				{
					result = 1;
				}

				if (0 == result)
				{
					this.mode = ModeName;
				}
			}

			return result;
		}

		/// <summary>
		/// Trace for '/a/b[2]': the root a gets a state at position 1 awaiting 'b', and Matches on
		/// it returns false. The first child b gives indexedCount 1, which differs from 2, so it
		/// fails. The second child b gives indexedCount 2 at the last step, so it returns true.
		/// </summary>
		public bool Matches(NameMap map) /* IsPathMatch */
		{
			if (ModeAll == this.mode)
			{
				return true;
			}
			else if (ModeAttribute == this.mode)
			{
				return selector.MatchesValue(map);
			}
			else if (ModeName == this.mode)
			{
				return selector.MatchesNamespace(map);
			}
			else if (ModePath == this.mode)
			{
				if (matchStates.GetCount() == 0)
				{
					return false;
				}

				NamespaceMatchState state = (NamespaceMatchState) matchStates.GetLast();
				// A state with no recorded child is tested here only for the root: after a
				// one-step path such as '/a', position 1 equals the step count and the root itself
				// matches.
				if (state.GetLastNamespace() == null)
				{
					if (state.GetPosition() >= selectors.GetCount())
					{
						return true;
					}
				}
				else
				{
					if (state.GetPosition() >= selectors.GetCount())
					{
						return false;
					}

					NamespaceSelector step = (NamespaceSelector) selectors.Get(state.GetPosition());
					if (state.Matches(map, step))
					{
						if (state.GetPosition() == (selectors.GetCount() - 1))
						{
							return true;
						}

						// A matched step that is not the last anchors a new state at this element,
						// so its children are compared against the following step.
						NamespaceMatchState next = new NamespaceMatchState();
						next.SetNamespace(map);
						next.SetPosition(state.GetPosition() + 1);
						if ((selectors.GetCount() > state.GetPosition() + 1))
						{
							NamespaceSelector nextStep = (NamespaceSelector) selectors.Get(state.GetPosition() + 1);
							next.SetPendingName(nextStep.GetExpression());
						}

						matchStates.Add(next);
					}
				}
			}
			else
			{
				return false;
			}

			return false;
		}
		
		/// <summary>
		/// Root call (parent null) restarts matching; any other call records current as a child of
		/// the states anchored at parent.
		/// </summary>
		public void Advance(NameMap parent, NameMap current) /* SetSlfDefNS */
		{
			if (this.mode != ModePath)
				return;
			if (parent == null)
			{
				matchStates.Clear();
				NamespaceMatchState state = new NamespaceMatchState();
				state.SetNamespace(current);
				NamespaceSelector first = (NamespaceSelector) selectors.Get(0);
				bool matched = false;
				// A first step with an attribute test or an index is not applied to the root:
				// position 0 leaves it to be tested against the root's children.
				if (first.HasNameAndValue() || first.IsPositional())
				{
					state.SetPosition(0);
					matched = true;
				}
				else if (first.MatchesNamespace(current))
				{
					state.SetPosition(1);
					matched = true;
				}

				if (matched && selectors.GetCount() > state.GetPosition())
				{
					NamespaceSelector pending = (NamespaceSelector) selectors.Get(state.GetPosition());
					state.SetPendingName(pending.GetExpression());
				}

				// If the root fails a plain-name first step, no state exists and Matches returns
				// false for the whole tree.
				if (matched)
				{
					matchStates.Add(state);
				}
			}
			else
			{
				for (int index = 0; index < matchStates.GetCount(); index++)
				{
					NamespaceMatchState state = (NamespaceMatchState) matchStates.Get(index);
					if (state.GetNamespace() == parent)
					{
						state.SetLastNamespace(current);
						// States after this one belong to subtrees the walk has already left, so
						// they are dropped.
						for (int last = matchStates.GetCount() - 1; last > index; last--)
						{
							matchStates.RemoveIndex(last);
						}
					}
				}
			}

			return;
		}
	} /* PathMatcher */
} /* Ixvazo */
