using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>A stack of scopes holding XML namespaces.</summary>
	internal sealed class ScopeStack
	{
		/// <summary>Retrieves the namespaces of the current scope.</summary>
		/// <returns>List of the XML namespaces of the current scope.</returns>
		public List<XmlNamespace> GetItems() {
			return hashtable;
		}

		/// <summary>Clears this object.</summary>
		public void Reset() {
			hashtables.Clear();
			hashtable = null;
			sleepCount = 0;
		}

		/// <summary>Adds an XML namespace to the current scope.</summary>
		/// <param name="item">The XML namespace to insert.</param>
		public void Add(XmlNamespace item) {
			if (hashtable == null) {
				if (sleepCount > 0) {
					for (int index = 0; index < sleepCount - 1; index++) {
						hashtables.Add(null);
					}
					sleepCount = 0;
				}
				hashtable = new List<XmlNamespace>();
				hashtables.Add(hashtable);
			}
			hashtable.Add(item);
		}

		/// <summary>Opens a new, empty scope.</summary>
		public void Push() {
			hashtable = null;
			sleepCount++;
		}

		/// <summary>Closes the current scope and returns to the previous one.</summary>
		public void Pop() {
			bool wokeUp = false;
			if (sleepCount > 0) {
				sleepCount--;
				if (sleepCount != 0) {
					return;
				}
				wokeUp = true;
			}
			int depth = hashtables.Count;

			if (!wokeUp && depth > 0) {
				depth--;
				hashtables.RemoveAt(depth);
			}
			hashtable = depth > 0 ? hashtables[depth - 1] : null;
		}

		/// <summary>Retrieves an XML namespace by its prefix, innermost scope first.</summary>
		/// <param name="name">Prefix to retrieve.</param>
		/// <returns>The XML namespace for that prefix.</returns>
		public XmlNamespace Find(string name) {
			if (name == null) {
				name = "";
			}

			for (int index1 = hashtables.Count - 1; index1 >= 0; --index1)
			{
				List<XmlNamespace> list = hashtables[index1];
				if (list != null)
				{
					for (int index2 = 0; index2 < list.Count; ++index2)
					{
						XmlNamespace item = list[index2];
						if (name.Equals(item.GetPrefix()))
						{
							return item;
						}
					}
				}
			}
			return null;
		}

		private List<List<XmlNamespace>> hashtables = new List<List<XmlNamespace>>();

		private List<XmlNamespace> hashtable;

		private int sleepCount;

	} // class ScopeStack
}
