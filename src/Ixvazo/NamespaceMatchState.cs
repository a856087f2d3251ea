/*
 * Holds the progress of one partial path match anchored at one element. It tracks which path step
 * comes next, the latest child seen under the anchor, and how many children have been seen,
 * counting all of them and, separately, those carrying the awaited name. PathMatcher creates these
 * states, passes each child through SetLastNamespace, then asks Matches whether that child
 * satisfies a step.
 */
namespace Ixvazo
{
	/// <summary>
	/// Summary description for NamespaceMatchState.
	/// </summary>
	internal sealed class NamespaceMatchState
	{
		/// <summary>
		/// Element the state is anchored at; PathMatcher.Advance updates the state only for
		/// children whose parent is this exact map.
		/// </summary>
		private NameMap nextNamespace; /* nextElement:nextSearchElement; */
		/// <summary>
		/// Most recent child recorded; Matches rejects any other map instance, compared by
		/// reference.
		/// </summary>
		private NameMap lastNamespace; /* m_LastNode:searchedLastNode; */
		/// <summary>
		/// Children recorded so far, so the third child sees a count of 3; compared with a step's
		/// index when the step has no name.
		/// </summary>
		private int matchCount; /* nMatchElementNumberNow;		    */
		/// <summary>
		/// Recorded children whose name matched pendingName, compared with the index of named steps
		/// such as b[2].
		/// </summary>
		private int indexedCount; /* indexedCount;	 */
		/// <summary>
		/// Index of the next path step to test; -1 after Reset.
		/// </summary>
		private int position; /* lastIndexedPos=-1; */
		private TextBuffer pendingName = new TextBuffer(); /* indexValue;	    */

		public NamespaceMatchState()
		{
			Reset();
		}

		public void Reset()
		{
			pendingName.Clear();
			matchCount = 0;
			indexedCount = 0;
			position = -1;
			nextNamespace = null;
			lastNamespace = null;
		}

		public int GetPosition()
		{
			return position;
		}

		public NameMap GetNamespace()
		{
			return nextNamespace;
		}

		public NameMap GetLastNamespace()
		{
			return lastNamespace;
		}

		public void SetPosition(int value)
		{
			position = value;
		}

		public void SetNamespace(NameMap map)
		{
			nextNamespace = map;
		}

		public void SetPendingName(string name)
		{
			pendingName.SetText(name);
		}

		/// <summary>
		/// Must run for a child before Matches is asked about it, because Matches compares the
		/// identity and counters updated here.
		/// </summary>
		public void SetLastNamespace(NameMap map)
		{
			lastNamespace = map;
			matchCount++;
			if ((pendingName.GetLength() > 0) && NameMatches(map, pendingName.GetText()))
			{
				indexedCount++;
			}
		}

		public bool Matches(NameMap map, NamespaceSelector selector)
		{
			if (lastNamespace != map)
			{
				return false;
			}

			if (selector.HasExpression() && !NameMatches(map, selector.GetExpression()))
			{
				return false;
			}

			if (selector.IsPositional())
			{
				// Without a name the index counts all children: for [3] only the third recorded
				// child passes.
				if (!selector.HasExpression())
				{
					if (matchCount != selector.GetIndex())
					{
						return false;
					}
				}
				else if (indexedCount != selector.GetIndex())
				{
					return false;
				}
			}

			if (selector.HasNameAndValue() && !selector.MatchesValue(map))
			{
				return false;
			}

			return true;
		}
		
        /// <summary>
        /// True on exact equality, or when the current name is longer and ends in ':' plus the
        /// name, so 'ns:item' matches 'item' while ':item' does not.
        /// </summary>
        private bool NameMatches(NameMap map, string name)
		{
			TextBuffer expected = new TextBuffer();
			expected.SetText(name);
			if (expected.Equal(map.GetCurrentName()))
				return true;
			TextBuffer current = new TextBuffer();
			current.Add(map.GetCurrentName());
			TextBuffer suffix = new TextBuffer();
			suffix.Add(":");
			suffix.Add(expected.GetText());
			if (suffix.GetLength() < current.GetLength() && current.EndsWith(suffix.GetText()))
			{
				return true;
			}

			return false;
		}
	} /* NamespaceMatchState */
} /* Ixvazo */
