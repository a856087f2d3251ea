/*
 * Keeps the namespace data of one element. It holds an id, the declarations made by the element
 * itself as copied from a NameMap, and a list of namespace values used so far in the tree, each
 * held once. Lookups run through NameMap.TryLookup over the two declaration stacks. The used list
 * changes through AddUsed and RemoveUsed and can be copied out in the order its values were added.
 * Reset clears everything and sets the id to -1.
 */
using System;
using System.Xml;

namespace Ixvazo
{
	/// <summary>
	/// Summary description for XmlElementInfo.
	/// Data include:
	/// XmlElementId: Xml element ID 
	/// UsedNS: NSColl items, namespaces has been defined until now.
	/// </summary>
	internal sealed class NamespaceScope  /* XmlElementInfo */
	{
		private int elementId; /* m_iXmlElementId */
		/// <summary>
		/// Filled by ExportNamespaces and searched, together with elementNamespaceValues, by
		/// TryMatch.
		/// </summary>
		private ValueStack elementNamespaces = new ValueStack(); /* m_oEleNS */ /* 本元素定义的 NS */
		private ValueStack elementNamespaceValues = new ValueStack(); /* m_oEleNSValue */
		/// <summary>
		/// Holds each value at most once, since AddUsed checks IsUsed before pushing.
		/// </summary>
		private ValueStack usedNamespaces = new ValueStack(); /* m_usedNS */ /* 当前 DOM 树已定义过的 NS */

		public NamespaceScope()
		{
			Reset();
		}

		public void Reset()
		{
			usedNamespaces.Clear();
			elementId = -1;
			elementNamespaces.Clear();
			elementNamespaceValues.Clear();
		}

		public int GetElementId() /* GetXmlElementId */
		{
			return elementId;
		}

		public void SetElementId(int id) /* SetXmlElementId */
		{
			elementId = id;
		}

		/// <summary>
		/// Fills both declaration stacks from the map; TryMatch only sees what was exported here.
		/// </summary>
		public void ExportNamespaces(NameMap map) /* GetEleNS */
		{
			map.CopyPrimaryTo(elementNamespaces);
			map.CopyMissingPrimaryValues(elementNamespaceValues);
		}

		/// <summary>
		/// The value buffer is passed straight to NameMap.TryLookup, which receives both
		/// declaration stacks.
		/// </summary>
		public bool TryMatch(string name, TextBuffer value) /* SearchNSValue */
		{
			return NameMap.TryLookup(elementNamespaces, elementNamespaceValues, name, value);
		}

		/// <summary>
		/// Linear scan over the used values, so the cost grows with the size of the list.
		/// </summary>
		public bool IsUsed(string value) /* NSValueExist */
		{
			TextBuffer text = new TextBuffer();
			text.SetText(value);
			for (int index = 0; index < usedNamespaces.Count(); index++)
			{
				if (text.Equal(usedNamespaces.ItemAsText(index)))
					return true;
			}

			return false;
		}

		public int GetUsedCount() /* GetUsedNSCount */
		{
			return usedNamespaces.Count();
		}

		public void AddUsed(string value) /* AppendNS2Used */
		{
			if (!IsUsed(value))
			{
				usedNamespaces.PushString(value);
			}
		}

		/// <summary>
		/// Scans from the newest entry and removes only the first hit, which is the only copy
		/// because AddUsed keeps values unique; an absent value leaves the list unchanged.
		/// </summary>
		public void RemoveUsed(string value) /* RemoveNSValueFromUsed */
		{
			TextBuffer text = new TextBuffer();
			text.SetText(value);
			for (int index = usedNamespaces.Count() - 1; index >= 0; index--)
			{
				if (text.Equal(usedNamespaces.ItemAsText(index)))
				{
					usedNamespaces.Discard(index);

					return;
				}
			}
		}

		/// <summary>
		/// The target is cleared first, so it ends up holding exactly the used values, in the order
		/// they were added.
		/// </summary>
		public void CopyUsedTo(ValueStack target) /* GetUsedNS */
		{
			target.Clear();
			for (int index = 0; index < usedNamespaces.Count(); index++)
			{
				target.PushString(usedNamespaces.ItemAsText(index));
			}
		}

		public override string ToString()
		{
			TextBuffer text = new TextBuffer();
			text.SetText("XmlElementId:");
			text.Add((elementId).ToString() ?? "");
			text.Add(" UsedNS:");
			text.Add(usedNamespaces.ToString());
			text.Add(" EleNS:");
			text.Add(elementNamespaces.ToString());

			return text.ToString();
		}
	} /* XmlElementInfo */

} /* Ixvazo */
