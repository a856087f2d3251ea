/*
 * Reads an OPML file through an XmlStreamParser and reports what it finds to an optional
 * IFieldSink. ApplyConfig resets the parser, loads the file with DOM building on, and walks the
 * tree. Each child of head is reported by its local name and annotation. Each outline element
 * under body is reported with its known attributes, then its outline children are visited with the
 * depth raised by one. Navigation is stateful: every ExpectXPath step down is paired with a ".."
 * step back up, so the parser sits on the parent again after each child. A missing opml root
 * throws ErrMissingRoot.
 */
using System;

namespace Ixvazo
{
internal sealed class OpmlReader : ExpectSession
{
	
	// Constants.
	public const int ErrMissingRoot = 800;
	public const int ErrMissingField = 801;
	
	// Private variables.
	private XmlStreamParser parser;
	/// <summary>
	/// Stays null when the constructor's sink does not implement IFieldSink, and the Raise methods
	/// then report nothing.
	/// </summary>
	private IFieldSink fieldSink;

	// Public methods.
	public OpmlReader(object sink, object owner) : base(owner)
	{
		if (sink is IFieldSink)
		{
			fieldSink = (IFieldSink)sink;
		}
		parser = new XmlStreamParser(null,owner);
	}
	
	/// <summary>
	/// Disposes the parser before handing off to the base class; the parser may be null here if
	/// construction did not complete.
	/// </summary>
	public override void DisposeManaged(bool disposing)
	{
		if (parser != null)
		{
			parser.Dispose();
		}
		base.DisposeManaged(disposing);
	}
	
	public void ApplyConfig(string fileName)
	{
		// ResetParser closes any element left open by an earlier parse and turns on DOM building
		// and content caching before the new file is read.
		this.ResetParser();
		parser.SetBuildDom(true);
		parser.ReadFromFile(fileName);
		ParseDocument();
	}
	
	/// <summary>
	/// Reads the attribute from whichever node the parser is on, so the result depends on where the
	/// last parse or navigation left it.
	/// </summary>
	public string GetValue(string name)
	{
		return parser.GetAttribute(name);
	}
	
	public void GetConfiguration()
	{
		this.ResetParser();
	}
	
	// Private methods.
	private void ResetParser()
	{
		// Closing the open element first keeps a previous, partly walked document from affecting
		// the next load.
		parser.CloseOpenElement();
		parser.SetBuildDom(true);
		parser.SetCacheContent(true);
	}
	
	private void ParseDocument()
	{
		// Moves to the document root so the check below compares the root element's value text
		// with "opml".
		parser.ExpectXPath("/");
		if (!this.IsCurrentElement("opml"))
		{
			throw new PgpException(ErrMissingRoot, "Missing OPML root element.");
		}
		
		// The head section is optional; when absent nothing is reported for it and the walk goes
		// straight to body.
		if (parser.HasNode("head"))
		{
			parser.ExpectXPath("head");
			ObjectList children = parser.GetChildNodes();
			for (int index = 0; index < children.GetCount(); index++)
			{
				XmlNode child = (XmlNode)children.Get(index);
				// Each head child is reported as a name and annotation pair, in document order.
				this.RaiseHeadItem(child.GetLocalName(), child.GetAnnotation());
			}
			// Returns to the opml element so the body lookup below is relative to it and not to
			// head.
			parser.ExpectXPath("..");
		}
		
		if (parser.HasNode("body"))
		{
			parser.ExpectXPath("body");
			int index;
			// Children are addressed by 1-based position ("[1]", "[2]", ...), and the count is
			// read again on each pass while the parser is back on body. Children that are not
			// outline elements are entered and left without being reported.
			for (index = 1; index <= (parser.GetChildNodes()).GetCount(); index++)
			{
				parser.ExpectXPath("[" + index.ToString() + "]");
				if (this.IsCurrentElement("outline"))
				{
					ReadOutline(0);
				}
				parser.ExpectXPath("..");
			}
			parser.ExpectXPath("..");
		}
	}
	
	private void ReadOutline(int depth)
	{
		// Collects only the names of unrecognised attributes, comma-separated; their values are
		// dropped. For example, attributes "a" and "b" give "a,b".
		TextBuffer2 otherAttributes = new TextBuffer2();
		// Each known attribute is reported as an empty string when absent; if an attribute appears
		// twice, the later value wins.
		string text = ("");
		string type = ("");
		string title = ("");
		string url = ("");
		string xmlUrl = ("");
		string htmlUrl = ("");
		string created = ("");
		string description = ("");

		int index;
		// attributeList belongs to the element the parser is on, which the caller has just made an
		// outline element.
		for (index = 0; index < (parser.attributeList).GetCount(); index++)
		{
			XmlAttribute attribute = (XmlAttribute)parser.attributeList.Get(index);
			if (attribute.GetLocalName().Equals("text"))
			{
				text = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("type"))
			{
				type = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("title"))
			{
				title = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("url"))
			{
				url = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("xmlUrl"))
			{
				xmlUrl = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("htmlUrl"))
			{
				htmlUrl = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("created"))
			{
				created = attribute.GetValue();
			}
			else if (attribute.GetLocalName().Equals("description"))
			{
				description = attribute.GetValue();
			}
			else
			{
				if (otherAttributes.Length > 0)
				{
					otherAttributes.AppendText(",");
				}
				otherAttributes.AppendText(attribute.GetLocalName());
			}
		}
		// The outline is reported before its children, so the sink sees parents before
		// descendants. Top-level outlines under body have depth 0.
		this.RaiseOutline(depth, text, type, title, url, xmlUrl, htmlUrl, created, description, otherAttributes.ToText());
		// Nested outlines use the same 1-based positional walk as the body loop, each one depth
		// deeper.
		for (index = 1; index <= (parser.GetChildNodes()).GetCount(); index++)
		{
			parser.ExpectXPath("[" + index.ToString() + "]");
			if (this.IsCurrentElement("outline"))
			{
				ReadOutline((depth + 1));
			}
			parser.ExpectXPath("..");
		}
	}
	
	/// <summary>
	/// Returns the DOM text of the named child and steps back up afterwards. When the child is
	/// absent it returns "", or throws ErrMissingField if required is true.
	/// </summary>
	private string ReadField(string name, bool required)
	{
		if (parser.HasNode(name))
		{
			parser.ExpectXPath(name);
			string value = parser.GetDomText();
			parser.ExpectXPath("..");
			return value;
		}
		else if (required)
		{
			throw new PgpException(ErrMissingField, "Missing required field \"" + name + "\".");
		}
		return "";
	}
	
	private bool IsCurrentElement(string name)
	{
		return (parser.GetValueText().Equals(name));
	}
	
	/// <summary>
	/// Forwards a head item to the sink's NotifyPi when a sink is attached.
	/// </summary>
	protected internal void RaiseHeadItem(string name, string value)
	{
		if (fieldSink != null)
		{
			fieldSink.NotifyPi(name, value);
		}
	}
	
	/// <summary>
	/// Forwards all fields of one outline to the sink in a single call; the sink is responsible for
	/// using depth to rebuild nesting.
	/// </summary>
	protected internal void RaiseOutline(int depth, string text, string type, string title, string url, string xmlUrl, string htmlUrl, string created, string description, string otherAttributes)
	{
		if (fieldSink != null)
		{
			fieldSink.NotifyFullElement(depth, text, type, title, url, xmlUrl, htmlUrl, created, description, otherAttributes);
		}
	}
}

}
