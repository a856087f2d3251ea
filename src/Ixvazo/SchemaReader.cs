/*
 * Reads a message schema file into a SchemaDocument. Meta elements supply agency, release, version
 * and message type, and the Meta end tag turns them into the document's depth and name. Include
 * elements hand .segment files to an ElementReader and .codelist files to a FieldCodeReader, both
 * writing into the same document. Structure is read only inside a Group named message or starting
 * with message_: nested Groups go on a stack and are attached when they close, while Segments are
 * attached when they open.
 */
using System;

namespace Ixvazo
{
	internal sealed class SchemaReader : XmlStreamParser
	{
		private SchemaDocument document;
		private string release;
		private string agency;
		private string version;
		private string text;
		private string schemaPath;
		private int groupDepth;
		private SchemaNode2 currentNode;
		private ElementReader elementReader;
		private FieldCodeReader fieldCodeReader;
		private ObjectList nodeStack = new ObjectList();

		public SchemaReader(SchemaDocument schemaDocument) : base(null, new object())
		{
			document = schemaDocument;
			elementReader = new ElementReader(schemaDocument);
			fieldCodeReader = new FieldCodeReader(schemaDocument);
			this.groupDepth = -1;
			currentNode = null;
		}

		/// <summary>
		/// Resets the per-file state before reading; the path is kept so includes resolve against
		/// its folder.
		/// </summary>
		public void GetLength(string path)
		{
			this.groupDepth = -1;
			currentNode = null;
			release = null;
			agency = null;
			CloseTagNode();
			SetBuildDom(false);
			nodeStack.Clear();
			schemaPath = path;
			ReadFromFile(path);
		}

		private void LoadInclude(string href)
		{
			// The href is taken relative to the schema file's folder; any extension other than
			// .segment or .codelist, in any case, is ignored.
			FilePath file = new FilePath(new FilePath(schemaPath).GetParent(), href);
			string lowerHref = Hl7Utilities.ToLowerCase(href);
			if (lowerHref.EndsWith(".segment", System.StringComparison.Ordinal))
			{
				elementReader.ApplyConfig(file.GetPath());
			}
			else if (lowerHref.EndsWith(".codelist", System.StringComparison.Ordinal))
			{
				fieldCodeReader.GetLength(file.GetPath());
			}
		}

		private void ApplyMeta()
		{
			// Both agency and release must be known when Meta closes; otherwise reading stops with
			// a schema validation error.
			if (agency == null || release == null)
			{
				throw Hl7Utilities.SchemaValidationError("Schema file is missing required information in the <Meta> element.");
			}

			if (StringHelper.EqualsIgnoreCase(agency, "X12"))
			{
				document.SetDepth(0);
				int number = Hl7Utilities.ParseInt(release);

				// For X12 a release written with a trailing zero loses it, so 4010 becomes 401
				// before padding with '0' to width 5; other agencies prefix the version, so D and
				// 96A give D96A.
				if (release.EndsWith("0", System.StringComparison.Ordinal))
				{
					number /= 10;
				}

				release = Hl7Utilities.PadNumber(number, '0', 5);
				document.SetDocumentName(release);
			}
			else
			{
				document.SetDepth(1);
				release = version + release;
				document.SetDocumentName(release);
			}
		}

		private void ReadNodeAttributes()
		{
			for (int index = 0; index < attributeList.GetCount(); index++)
			{
				XmlAttribute attribute = (XmlAttribute)attributeList.Get(index);

				if (attribute.MatchesName("name"))
				{
					currentNode.SetNodeName(attribute.GetValue());
				}
				else if (attribute.MatchesName("ref"))
				{
					currentNode.SetNodeRef(attribute.GetValue());
				}
				else if (attribute.MatchesName("minOccurs"))
				{
					currentNode.SetMinOccurs(Hl7Utilities.ParseInt(attribute.GetValue()));
				}
				else if (attribute.MatchesName("maxOccurs"))
				{
					string value = attribute.GetValue();
					if (StringHelper.EqualsIgnoreCase(value, "unbounded"))
					{
						currentNode.SetMaxOccurs(-1);
					}
					else
					{
						currentNode.SetMaxOccurs(Hl7Utilities.ParseInt(value));
					}
				}
			}
		}

		private void PushNode(SchemaNode2 node)
		{
			nodeStack.Add(node);
		}

		private SchemaNode2 PeekNode()
		{
			if (nodeStack.GetCount() > 0)
			{
				return (SchemaNode2)nodeStack.Get(nodeStack.GetCount() - 1);
			}
			return null;
		}

		private SchemaNode2 PopNode()
		{
			SchemaNode2 node = PeekNode();

			if (node != null)
			{
				nodeStack.SetCount(nodeStack.GetCount() - 1);
			}

			return node;
		}

		public override void OnStartTag(string nsUri, string localName, string qualifiedName, bool isEmpty)
		{
			// Text is gathered afresh for each element, so at an end tag it holds only the text
			// since the last start tag.
			text = "";
			if (StringHelper.EqualsIgnoreCase(localName, "Include"))
			{
				LoadInclude(GetAttribute("href"));
			}
			else if (this.groupDepth >= 0)
			{

				if (StringHelper.EqualsIgnoreCase(localName, "Segment"))
				{
					currentNode = new SchemaNode2();

					// A segment hangs under the innermost open group, or at the root when only the
					// message group is open.
					SchemaNode2 parent = PeekNode();

					if (parent != null)
					{
						parent.AddChild(currentNode);
					}
					else
					{
						document.AddRootNode(currentNode);
					}
					ReadNodeAttributes();

				}
				else if (StringHelper.EqualsIgnoreCase(localName, "Group"))
				{
					// A nested group is only pushed here; it joins its parent when it closes,
					// after its own segments.
					this.groupDepth++;
					currentNode = new SchemaNode2();
					PushNode(currentNode);
					ReadNodeAttributes();

				}


			}
			else if (StringHelper.EqualsIgnoreCase(localName, "Group"))
			{
				string groupName = Hl7Utilities.ToLowerCase(GetAttribute("name"));

				// The name test ignores case; a Group met before the message group with another
				// name is skipped.
				if (groupName.Equals("message") || groupName.StartsWith("message_", System.StringComparison.Ordinal))
				{
					this.groupDepth = 0;
					nodeStack.Clear();

				}
			}
		}

		public override void OnEndTag(string nsUri, string localName, string qualifiedName, bool isEmpty)
		{
			qualifiedName = Hl7Utilities.ToLowerCase(qualifiedName);
			if (qualifiedName.Equals("release"))
			{
				release = text.Trim();
			}
			else if (qualifiedName.Equals("agency"))
			{
				agency = text.Trim();
			}
			else if (qualifiedName.Equals("version"))
			{
				version = text.Trim();
			}
			else if (qualifiedName.Equals("messagetype"))
			{
				document.SetDocumentType(text.Trim());
			}
			else if (qualifiedName.Equals("meta"))
			{
				ApplyMeta();
			}
			else if (this.groupDepth >= 0)
			{
				SchemaNode2 parent = null;

				if (qualifiedName.Equals("group"))
				{
					this.groupDepth--;
					// Closing the message group brings the depth to -1 and ends structure reading;
					// nothing was pushed for it.
					if (this.groupDepth < 0)
					{
						return;
					}

					currentNode = PopNode();
					parent = PeekNode();

					if (parent != null)
					{
						parent.AddChild(currentNode);
					}
					else
					{
						document.AddRootNode(currentNode);
					}

					currentNode = null;

				}

			}

		}

		public override void OnText(string value)
		{
			text += value;
		}

	}

}
