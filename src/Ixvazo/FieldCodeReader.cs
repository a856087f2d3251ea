/*
 * Reads a code list file: each Field element collects the Code attributes of its Value elements,
 * and at the Field's end tag the list is stored in the SchemaDocument under the Field's Name
 * attribute. Tag names match without regard to case.
 */
namespace Ixvazo
{
	internal sealed class FieldCodeReader : XmlStreamParser
	{

		private SchemaDocument document;
		private ObjectList codes;
		private string fieldName;

		public FieldCodeReader(SchemaDocument schemaDocument) : base(null, new object())
		{
			document = schemaDocument;
		}

		public void GetLength(string path)
		{
			fieldName = null;
			codes = null;
			CloseTagNode();
			SetBuildDom(false);
			ReadFromFile(path);
		}

		public override void OnStartTag(string nsUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (StringHelper.EqualsIgnoreCase(localName, "Field"))
			{
				codes = new ObjectList();
				fieldName = GetAttribute("Name");
			}
			else if (StringHelper.EqualsIgnoreCase(localName, "Value"))
			{
				codes.Add(GetAttribute("Code"));
			}
		}

		public override void OnEndTag(string nsUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (StringHelper.EqualsIgnoreCase(localName, "Field"))
			{
				// A Field with no Value elements stores an empty list.
				document.AddNodeList(fieldName, codes);
				fieldName = null;
				codes = null;
			}
		}
	}

}
