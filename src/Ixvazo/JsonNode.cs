using System;

namespace Ixvazo
{
	/// <summary>The <code>JsonNode</code> class represents an object in a path
	/// tree or model, linked to its parent and to its siblings.
	/// </summary>
	internal sealed class JsonNode : AtomBase
	{
		/// <summary> Parent object.</summary>
		private JsonNode parent;

		/// <summary> A previous sibling object at the same level.</summary>
		private JsonNode previousSibling;

		/// <summary> A next sibling object at the same level.</summary>
		private JsonNode nextSibling;

		/// <summary> Record the first node of the object.</summary>
		private JsonNode first;

		/// <summary> Record the last node of the object.</summary>
		private JsonNode last;

		/// <summary>Index given at construction.</summary>
		internal int Index;

		internal int Slot;

		/// <summary>Index given at construction, kept as the base.</summary>
		internal int BaseIndex;

		internal bool Marked;

		///<summary>Number of child objects</summary>
		private int length;

		/// <summary>Position of the object found by the last indexed lookup.</summary>
		private int displayOrdinal;

		/// <summary>Tag of the object.</summary>
		private int uniqueIndex;

		/// <summary>Key string buffer.</summary>
		internal TextBuffer2 Key = new TextBuffer2();

		/// <summary>Name of the object.  It MAY BE empty, such as a text object, or the index
		/// of an object with an array structure.</summary>
		private string name = "";

		/// <summary>The constructor. This is an empty constructor.</summary>
		public JsonNode()
		{
		}

		/// <summary>
		/// the constructor. The object has no name.
		///</summary>
		///
		/// <param name="P">input, parent object of this new object.</param>
		/// <param name="tIndex">input, index of the object.</param>
		public JsonNode(JsonNode P, int tIndex):this(P, "", tIndex)
		{
		}

		/// <summary>
		/// the constructor.
		///</summary>
		///
		/// <param name="P">input, parent object of this new object.</param>
		/// <param name="N">input, name of the object. May be an empty.</param>
		/// <param name="tIndex">input, index of the object.</param>
		public JsonNode(JsonNode P, string N, int tIndex)
		{
			name = N;
			parent = P;
			Index = tIndex;
			BaseIndex = tIndex;
		}

		/// <summary>
		/// Return the tag of the object.
		/// </summary>
		public int GetTag()
		{
			return uniqueIndex;
		}

		/// <summary>
		/// Set the tag of the object.
		/// </summary>
		public void SetTag(int i)
		{
			uniqueIndex = i;
		}

		/// <summary>
		/// Return the name of the object.
		/// </summary>
		///
		/// <returns> Return the name of the object.
		///</returns>
		public string GetName()
		{
			return name;
		}

		/// <summary>
		/// Set the name of the object.
		/// </summary>
		///
		/// <param name="N"> Name of the object.</param>
		public void SetName(string N)
		{
			name = N;
		}

		/// <summary>
		/// Get the name of the object, or its position in brackets if it has no name.
		/// </summary>
		private string getArrayIndexPath()
		{
			if (name.Length > 0)
				return name;

			// Nodes without a name use the position from the last indexed lookup that found them,
			// so a path such as "/root/[2]" depends on how the node was reached.
			return "[" + displayOrdinal.ToString() + "]";
		}

		/// <summary>
		/// Return the path name starting from the root, in the bracket style or in the slash style.
		/// </summary>
		public string GetPath(bool xpath)
		{
			if(xpath == false)
				return GetAbsolutePath();

			return GetJsonPath();
		}

		/// <summary>
		/// Return the slash separated path starting from root.
		/// </summary>
		///
		/// <returns> Return the path name of the object.
		///</returns>
		public string GetAbsolutePath()
		{
			string path = "";
			if(parent != null)
				path = parent.GetAbsolutePath();

			return path + "/" + getArrayIndexPath();
		}

		/// <summary>
		/// Return the name of this object in the way of brackets.
		/// "json" is a special name.
		/// Otherwise it gets the position, such as the value of "[0]".
		/// </summary>
		///
		/// <returns> Return the name of the object.
		///</returns>
		private string getObjectNameWithBrackets()
		{
			//put the single quotation into the brackets.
			if(name.Length > 0)
			{
				// The name "json" marks the root and is written as "$", giving paths such as
				// $['store'][1].
				if (name.Equals("json"))
					return "$";

				return "['" + name + "']";
			}

			return "[" + displayOrdinal.ToString() + "]";
		}

		/// <summary>
		/// Get the path name starting from the root.
		/// This object name or node name will be put into brackets, with quotations.
		/// Example: $['store']['book'][1]['category']
		/// </summary>
		///
		/// <returns> Return the name of the object.
		///</returns>
		public string GetJsonPath()
		{
			string path = "";
			if (parent != null)
				path = parent.GetJsonPath();

			return path + getObjectNameWithBrackets();
		}

		/// <summary>
		/// Return the number of child objects.
		/// </summary>
		public int GetChildCount()
		{
			return length;
		}

		public JsonNode GetFirstChild()
		{
			return first;
		}

		public JsonNode GetLastChild()
		{
			return last;
		}

		public JsonNode GetNextSibling()
		{
			return nextSibling;
		}

		public JsonNode GetPreviousSibling()
		{
			return previousSibling;
		}

		public JsonNode GetParent()
		{
			return parent;
		}

		/// <summary>
		/// Return the number of child objects.
		/// </summary>
		public int CountChildren()
		{
			return length;
		}

		/// <summary>
		/// Return copies of the child objects, with their names, indexes and keys but without links.
		/// </summary>
		public ObjectList CopyChildren()
		{
			ObjectList copies = new ObjectList(length);
			for (JsonNode p = first; p != null; p = p.nextSibling)
			{
				// Copies have no parent and no siblings, and they are not counted as children of
				// any object.
				JsonNode copy = new JsonNode(null, p.name, p.Index);
				copy.SetKey(p.GetKey());
				copies.Add(copy);
			}
			return copies;
		}

		/// <summary>
		/// Return the number of child objects of the parent, or 0 without a parent.
		/// </summary>
		public int GetParentCount(string Name)
		{
			// The argument is not used; the count covers every child of the parent.
			if (parent != null)
				return parent.length;

			return 0;
		}

		/// <summary>
		/// Return the object found with a slash separated path.
		/// </summary>
		public JsonNode SelectPath(string path)
		{
			return ResolveNode(new PathQuery(path, "/"));
		}

		public JsonNode ResolveNode(PathQuery query)
		{
			return ResolveSegments(query, false, false);
		}

		public JsonNode ResolveNodeMode(PathQuery query, bool matchSelf)
		{
			return ResolveSegments(query, matchSelf, false);
		}

		/// <summary>
		/// Return the object found with the segments of the path.
		/// A segment may hold a position in brackets, counted from 1, or "last()" with an offset.
		/// </summary>
		///
		/// <param name="query">input, the path segments.</param>
		/// <param name="matchSelf">input, whether this object is matched instead of its children.</param>
		/// <param name="zeroBased">input, whether the positions are counted from 0.</param>
		public JsonNode ResolveSegments(PathQuery query, bool matchSelf, bool zeroBased)
		{
			// Each call consumes one segment from the query and recurses into the found node while
			// segments remain, so the walk goes one level per call and stops with null at the
			// first miss.
			JsonNode node = null;
			string segment = query.NextToken();
			if (segment.Equals("."))
			{
				node = this;
			}
			else if (segment.Equals(".."))
			{
				node = parent;
			}
			else
			{
				int position = 0;
				int skip = 0;
				string[] predicate = new string[] { "" };
				segment = splitPredicate(segment, predicate);
				string index = predicate[0];
				if (index.Length > 0 && first != null)
				{
					if (isNumber(index))
					{
						position = parseNumber(index);
						if (zeroBased)
							position++;
						// The bound is checked against the count of all children, not only those
						// with a matching name, so a position within range can still end the loop
						// with null.
						if (position < 1 || position > length)
							return null;

						if (!matchSelf)
						{
							// Positions count only children whose name matches the segment: with
							// children a, b, a, the segment "a[2]" selects the third child.
							for (node = first; node != null; node = node.nextSibling)
							{
								if (node.MatchesName(segment))
									position--;
								if (position == 0)
									break;
							}
							if (node != null)
								node.displayOrdinal = parseNumber(index);
						}
						else if (position != 1)
						{
							return null;
						}
					}
					else if (index.StartsWith("last()", StringComparison.Ordinal))
					{
						skip = 0;
						int ordinal;
						// An offset after "-" counts back from the last matching child; "last()-"
						// with nothing after it gives an offset of 0.
						if ((position = index.IndexOf('-')) > -1)
						{
							string offset = StringHelper.Substring(index, position + 1).Trim();
							if (isNumber(offset))
								skip = parseNumber(offset);
							else
								return null;
						}
						node = last;
						// With 5 children, "last()-1" stores ordinal 4, counted over all children
						// of this object rather than only the matching ones.
						ordinal = node.parent.length - skip;
						for (; node != null; node = node.previousSibling)
						{
							if (node.MatchesName(segment))
							{
								if (skip == 0)
									break;
								skip--;
							}
						}
						if (node != null)
							node.displayOrdinal = ordinal;
					}
					else
					{
						return null;
					}
				}
				else if (!matchSelf)
				{
					for (node = first; node != null; node = node.nextSibling)
					{
						if (node.MatchesName(segment))
							break;
					}
				}
			}

			// This runs after the segment is split, so a predicate is left out of the name
			// compared with this object.
			if (matchSelf && MatchesName(segment))
				node = this;

			// The remaining segments are resolved from the found node as children, never with self
			// matching.
			if (query.HasMoreTokens() && node != null)
				return node.ResolveSegments(query, false, zeroBased);

			return node;
		}

		/// <summary>
		/// Return the object found with a bracket style path.
		/// "@" and "$" stand for this object; positions are counted from 0.
		/// </summary>
		public JsonNode SelectQuery(PathWalker walker)
		{
			JsonNode node = null;
			string segment = walker.Next();
			if (segment.Equals("@") || segment.Equals("$"))
			{
				node = this;
			}
			else
			{
				if (segment.Equals(".."))
					return null;

				int position = 0;
				int skip = 0;
				string[] predicate = new string[] { "" };
				segment = splitPredicate(segment, predicate);
				string index = predicate[0];
				if (index.Length > 0 && first != null)
				{
					if (isNumber(index))
					{
						position = parseNumber(index);
						// A position equal to the child count is out of range, since counting
						// starts at 0.
						if (position < 0 || position >= length)
							return null;

						for (node = first; node != null; node = node.nextSibling)
						{
							if (node.MatchesName(segment))
								position--;
							// The loop stops once the count passes below zero, so with position 1
							// the second matching child is returned.
							if (position < 0)
								break;
						}
						if (node != null)
							node.displayOrdinal = parseNumber(index);
					}
					else if (index.StartsWith("last()", StringComparison.Ordinal))
					{
						skip = 0;
						int ordinal;
						if ((position = index.IndexOf("-", StringComparison.Ordinal)) > -1)
						{
							string offset = StringHelper.Substring(index, position + 1).Trim();
							if (isNumber(offset))
								skip = parseNumber(offset);
							else
								return null;
						}
						node = last;
						ordinal = node.parent.length - skip;
						for (; node != null; node = node.previousSibling)
						{
							if (node.MatchesName(segment))
							{
								if (skip == 0)
									break;
								skip--;
							}
						}
						if (node != null)
							node.displayOrdinal = ordinal;
					}
					else
					{
						return null;
					}
				}
				else
				{
					for (node = first; node != null; node = node.nextSibling)
					{
						if (node.MatchesName(segment))
							break;
					}
				}
			}

			if (walker.HasNext() && node != null)
				return node.SelectQuery(walker);

			return node;
		}

		/// <summary>
		/// Return whether the object's name matches the specified name.
		/// An empty name and "*" match every object.
		/// </summary>
		/// <param name="compareName">input, string, the name to be compared with.
		/// </param>
		public bool MatchesName(string compareName)
		{
			// An empty name or "*" matches every object regardless of its own name.
			if (compareName.Length == 0 || compareName.Equals("*"))
				return true;

			return StringHelper.EqualsIgnoreCase(name, compareName);
		}

		/// <summary>
		/// Split a segment into its name and the text in brackets.
		/// A backslash escapes "[", "]" and "\".
		/// </summary>
		/// <param name="segment">input, the path segment.</param>
		/// <param name="predicate">output, the text in brackets at index 0.</param>
		/// <returns>the name of the segment.</returns>
		private static string splitPredicate(string segment, string[] predicate)
		{
			// Escapes are handled only when a backslash is present; otherwise the first "[" and
			// the next "]" split the segment. For example, "a\[b[2]" gives the name "a[b" and the
			// predicate "2".
			if (segment.Contains("\\"))
			{
				TextBuffer2 buffer = new TextBuffer2();
				for (int i = 0; i < segment.Length; i++)
				{
					char ch = segment[i];
					if (ch == '\\' && i + 1 < segment.Length)
					{
						char next = segment[i + 1];
						if (next == '[' || next == ']' || next == '\\')
						{
							i++;
							buffer.AppendChar(segment[i]);
							continue;
						}
					}
					if (ch == '[')
					{
						// A "[" with no later "]" is kept as part of the name.
						int close = segment.IndexOf("]", i, StringComparison.Ordinal);
						if (close > i)
						{
							predicate[0] = StringHelper.Substring(segment, i + 1, close);
							break;
						}
					}
					buffer.AppendChar(ch);
				}
				return buffer.ToText();
			}

			if (segment.Contains("["))
			{
				int open = segment.IndexOf("[", StringComparison.Ordinal);
				int close = segment.IndexOf("]", open, StringComparison.Ordinal);
				if (close > open)
				{
					predicate[0] = StringHelper.Substring(segment, open + 1, close);
					return StringHelper.Substring(segment, 0, open);
				}
				return segment;
			}

			return segment;
		}

		/// <summary>
		/// An empty string counts as a number here; callers that need a value check the length
		/// first.
		/// </summary>
		private static bool isNumber(string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsDigit(text[i]))
					return false;
			}
			return true;
		}

		private static int parseNumber(string text)
		{
			int value = 0;
			// Each digit is added to the running value in base 10, so "42" gives 4 * 10 + 2.
			for (int i = 0; i < text.Length; i++)
				value = value * 10 + (text[i] - '0');

			return value;
		}

		/// <summary>
		/// Add a child object at the end.
		/// </summary>
		public void AddChild(JsonNode newChild)
		{
			// The parent is set before linking, so the child reports this object as its parent
			// once it is in the list.
			newChild.parent = this;
			insertAfter(last, newChild);
		}

		/// <summary>
		/// Insert an object relative to this object.
		/// </summary>
		///
		/// <param name="newChild">input, a new child object</param>
		/// <param name="where">input, 0 = older sibling, 1 = newer sibling,
		/// 2 = first child, 3 = last child</param>
		public bool InsertRelative(JsonNode newChild, int where)
		{
			newChild.parent = this;
			// Cases 0 and 1 place the object among this object's siblings and need a parent; other
			// values of "where" insert nothing and still return true.
			switch (where)
			{
				case 0:
					if(parent == null)
						return false;
					newChild.parent = parent;
					parent.insertAfter(previousSibling, newChild);
					break;
				case 1:
					if(parent == null)
						return false;
					newChild.parent = parent;
					parent.insertAfter(this, newChild);
					break;
				case 2:
					length++;
					addFirst(newChild);
					break;
				case 3:
					insertAfter(last, newChild);
					break;
			}
			return true;
		}

		/// <summary>
		///	Insert a node after another node given.
		/// Without a reference node it is added as the first child.
		/// </summary>
		///
		/// <param name="refChild">input, new child will be inserted after this node</param>
		/// <param name="newChild">input, new child node will be inserted after the specified node</param>
		private void insertAfter(JsonNode refChild, JsonNode newChild)
		{
			// The count is raised here, before linking, because addFirst leaves it unchanged.
			length++;

			// A missing reference node, or an empty list, puts the new child at the front.
			if (first == null || last == null || refChild == null)
			{
				addFirst(newChild);
				return ;
			}

			JsonNode next = refChild.nextSibling;
			refChild.nextSibling = newChild;
			newChild.previousSibling = refChild;
			newChild.nextSibling = next;
			// Only an insertion after the current last child moves the end of the list.
			if(next == null)
				last = newChild;
			else
				next.previousSibling = newChild;
		}

		/// <summary>
		/// Add a new node as the first child.
		/// </summary>
		/// <param name="newChild">input, new child node will be added as the first child</param>
		private void addFirst(JsonNode newChild)
		{
			// The first child of an empty list is both first and last, with no siblings.
			if(first == null)
			{
				first = last = newChild;
				newChild.previousSibling = newChild.nextSibling = null;
				return;
			}

			newChild.nextSibling = first;
			first.previousSibling = newChild;
			first = newChild;
		}

		/// <summary>
		/// Clear the child nodes.</summary>
		public void Reset()
		{
			length = 0;
			first = null;
			last = null;
		}

		/// <summary>
		/// Remove the child node found with a slash separated path.
		/// </summary>
		/// <param name="path">The path of the object</param>
		public void RemoveByPath(string path)
		{
			JsonNode child = SelectPath(path);
			if (child != null)
				RemoveChild(child);
		}

		/// <summary>
		/// Remove a child node from the container.</summary>
		public void RemoveChild(JsonNode child)
		{
			// The reference comparison rejects nodes that belong to another parent, which leaves
			// the count unchanged.
			if ((object)child.parent != this)
				return ;

			length--;

			// The removed child keeps its own parent and sibling links; only its neighbours and
			// this list are relinked.
			JsonNode priority = child.previousSibling;
			JsonNode node = child.nextSibling;
			if (priority == null)
				first = node;
			else
				priority.nextSibling = node;
			if (node == null)
				last = priority;
			else
				node.previousSibling = priority;
		}

		/// <summary>
		/// Remove the child node with a specified index.
		/// </summary>
		public void RemoveAt(int index)
		{
			JsonNode child = GetChildAt(index);
			if (child != null)
				RemoveChild(child);
		}

		/// <summary>
		/// Return the first child node matching the specified name.
		/// </summary>
		///
		/// <param name="Component">input, The target object name.
		/// </param>
		/// <returns> JsonNode, The target child node.
		/// </returns>
		public JsonNode FindFirstByName(string Component)
		{
			for (JsonNode p = first; p != null; p = p.nextSibling)
			{
				if (p.MatchesName(Component) == true)
					return p;
			}

			return null;
		}

		/// <summary>
		/// Return the child node with a specified index.
		/// </summary>
		///
		/// <param name="index">input, the specify index</param>
		/// <returns> JsonNode, The target child node.
		/// </returns>
		public JsonNode GetChildAt(int index)
		{
			//Move to the specified index
			JsonNode node = first;
			// A negative index returns the first child, and an index past the end returns null.
			while (index-- > 0 && node != null)
				node = node.nextSibling;

			return node;
		}

		/// <summary>
		/// Insert a child node after the node at a specified index of the container.
		/// </summary>
		///
		/// <param name="newChild">input, the node to be inserted.</param>
		/// <param name="index">input, specify index.</param>
		public void InsertAtIndex(JsonNode newChild, int index)
		{
			// An index past the end gives no reference node, so the new child goes first instead
			// of last.
			JsonNode specifiedChild = GetChildAt(index);
			insertAfter(specifiedChild, newChild);
		}

		/// <summary>
		/// Same as InsertAtIndex.
		/// </summary>
		///
		/// <param name="newChild">input, the node to be inserted.</param>
		/// <param name="index">input, specify index.</param>
		public void InsertAtIndexAlias(JsonNode newChild, int index)
		{
			InsertAtIndex(newChild, index);
		}

		/// <summary>
		/// Get the key of this object.
		/// </summary>
		public string GetKey()
		{
			return Key.ToText();
		}

		/// <summary>
		/// Set the key of this object.
		/// </summary>
		/// <param name="path">input, key.
		/// </param>
		public void SetKey(string path)
		{
			// The key is replaced, not appended to.
			Key.SetLength(0);
			Key.AppendText(path);
		}

		/// <summary>
		/// Return a shallow copy.
		/// </summary>
		///
		/// <returns> object, cloned object.
		///</returns>
		public override object Clone()
		{
			// The copy shares the Key buffer and the parent, sibling and child links with this
			// object, so changing the key of one changes both.
			return MemberwiseClone();
		}
	}
}
