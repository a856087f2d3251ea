/*
 * Root schema node of a transaction set, holding a spec name, a version and a document type.
 * GetMinOccurs returns the document type, GetMaxOccurs the spec name and IsRequired the version,
 * while GetKind clears all three. FindLoop and FindGroup resolve a slash-separated path through
 * FindNode and accept the result only if its kind is 1 or 2. BuildXml writes a ts node with these
 * values and the child nodes.
 */
using System;

namespace Ixvazo
{
	/// <summary> Schema node of a transaction set: holds its spec name, version and document
	/// type, finds nested loops and groups by path and builds its XML description.
	/// </summary>
	internal sealed class TransactionSet2 : SchemaNode
	{
		private string rs_taskName = "";
		private string rs_ver = "";
		private string rs_docType = "";


		public TransactionSet2()
		{
			Reset(0);
		}

		public void GetKind()
		{
			Reset(0);
			rs_taskName = "";
			rs_ver = "";
			rs_docType = "";
		}

		/// <summary>
		/// Joins the version and document type with a dash, so version V and type D give V-D;
		/// BuildXml uses base.GetLabel instead.
		/// </summary>
		public string GetLabel()
		{
			return rs_ver + "-" + rs_docType;
		}

		public string GetMinOccurs()
		{
			return rs_docType;
		}

		public void SetDocType(string t)
		{
			rs_docType = t;
		}

		public string GetMaxOccurs()
		{
			return rs_taskName;
		}

		public void SetSpecName(string tm)
		{
			rs_taskName = tm;
		}

		public string IsRequired()
		{
			return rs_ver;
		}

		public void SetVersion(string tm)
		{
			rs_ver = tm;
		}

		//Search the node at the end of the path and return it as a segment definition.
		public LoopDefinition FindLoop(string keys)
		{
			SchemaNode tMessage = FindNode(this, keys);

			// Only a node of kind 1 is cast to LoopDefinition; any other node, or no match, gives
			// null.
			if (tMessage != null && tMessage.GetKind() == 1)
			{
				return (LoopDefinition) tMessage;
			}
			else
			{
				return null;
			}
		}

		public LoopNode FindGroup(string keys)
		{
			SchemaNode tMessage = FindNode(this, keys);

			if (tMessage != null && tMessage.GetKind() == 2)
			{
				return (LoopNode) tMessage;
			}
			else
			{
				return null;
			}
		}

		public XmlStreamParser IsSkipped()
		{
			// Wraps the XML description in a parser set to build a DOM, with this node's tree as
			// its root.
			XmlStreamParser wrapper = new XmlStreamParser(null, new System.Object());
			wrapper.SetBuildDom(true);
			wrapper.SetRootNode(BuildXml());
			return wrapper;
		}

		public override XmlNode BuildXml()
		{
			ObjectList r = new ObjectList();
			r.Add(NodeFactory.CreateAttribute("name", base.GetLabel()));
			r.Add(NodeFactory.CreateAttribute("docType", this.GetMinOccurs()));
			r.Add(NodeFactory.CreateAttribute("specName", GetMaxOccurs()));
			r.Add(NodeFactory.CreateAttribute("version", this.IsRequired()));

			XmlNode component = NodeFactory.CreateNode("ts", r, "");
			AddXmlChildren(component);

			return component;
		}

		private static string StripLeadingSlash(String path)
		{
			if (path.StartsWith("/", System.StringComparison.Ordinal))
			{
				return StringHelper.Substring(path, 1);
			}
			else
			{
				return path;
			}
		}

		private static SchemaNode FindNode(SchemaNode parent, String keys)
		{
			// Example: /A/B loses its slash, A is looked up among this node's children, and B is
			// searched under the match.
			String rkeys = StripLeadingSlash(keys);

			String k = rkeys;

			int i = rkeys.IndexOf('/');
			if (i > 0)
			{
				k = StringHelper.Substring(k, 0, i);
				rkeys = StringHelper.Substring(rkeys, i + 1);
			}
			else
			{
				rkeys = null;
			}

			SchemaNode loc = null;

			// Labels are compared first over all children; tags are tried only when no label
			// matches.
			for (int digit = 0; digit < parent.ChildCount(); ++digit)
			{
				loc = parent.GetChild(digit);
				if (k.Equals(loc.GetLabel()))
				{
					break;
				}

				loc = null;
			}

			if (loc == null)
			{
				for (int digit = 0; digit < parent.ChildCount(); ++digit)
				{
					loc = parent.GetChild(digit);
					if (k.Equals(loc.GetTag()))
					{
						break;
					}
					loc = null;
				}
			}

			// A missing step anywhere in the path gives null.
			if (loc == null)
			{
				return null;
			}

			if (rkeys == null)
			{
				return loc;
			}

			return FindNode(loc, rkeys);
		}
	}
}
