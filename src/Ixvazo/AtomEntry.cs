/*
 * Models an Atom entry as a tree of XmlNode fields under one root node, addressed by path keys
 * such as "author/name" or "link@href", and adds date and id helpers used with syndication feeds.
 * AtomEntry getters walk a path with ReadPath, setters build or prune nodes with SetValue and
 * remove, and the four type setters keep a "type" attribute in step with a stored code. The node
 * tree is turned into text by WriteXml, and GetXmlText caches that text until IsDirty is set
 * again. SyndicationDate wraps a DateTime and parses many RSS and Atom date layouts, retrying with
 * a time zone abbreviation swapped for its offset. IdGenerator builds short ids and joins an
 * author name with the domain part of an e-mail address.
 */
namespace Ixvazo {

	/// <summary>
	/// Every field lives as a child node of Element; getters return "" for a missing field and
	/// setters create the missing path, while an empty value removes the field and any ancestors it
	/// leaves empty.
	/// </summary>
	internal sealed class AtomEntry:AtomBase {
		/// <summary>
		/// Namespace given to each element that SetValue creates, and handed to the parser by
		/// LoadXml.
		/// </summary>
		public const  System.String AtomNamespace = "http://www.w3.org/2005/Atom/";
		/// <summary>
		/// Type codes 0 to 3; getTypeAsString and getTypeFromString map them to and from the text,
		/// html, xhtml and application/xml names written in "type" attributes.
		/// </summary>
		protected internal const  int TextContentType = 0;
		protected internal const  int HtmlContentType = 1;
		protected internal const  int XhtmlContentType = 2;
		protected internal const  int XmlContentType = 3;
		public const  System.String AuthorEmail = "author/email";
		public const  System.String AuthorName = "author/name";
		public const  System.String AuthorUri = "author/uri";
		public const  System.String CategoryLabel = "category@label";
		public const  System.String CategoryScheme = "category@scheme";
		public const  System.String CategoryTerm = "category@term";
		public const  System.String Content = "content";
		public const  System.String ContentType = "content@type";
		public const  System.String ContributorEmail = "contributor/email";
		public const  System.String ContributorName = "contributor/name";
		public const  System.String ContributorUri = "contributor/uri";
		public const  System.String Copyright = "copyright";
		public const  System.String Created = "created";
		public const  System.String Id = "id";
		public const  System.String Issued = "issued";
		public const  System.String LinkHref = "link@href";
		public const  System.String LinkHreflang = "link@hreflang";
		public const  System.String LinkLength = "link@length";
		public const  System.String LinkRel = "link@rel";
		public const  System.String LinkTitle = "link@title";
		public const  System.String LinkType = "link@type";
		public const  System.String Modified = "modified";
		public const  System.String Published = "published";
		public const  System.String Rights = "rights";
		public const  System.String RightsType = "rights@type";
		public const  System.String Source = "source";
		public const  System.String Summary = "summary";
		public const  System.String SummaryType = "summary@type";
		public const  System.String Title = "title";
		public const  System.String TitleType = "title@type";
		public const  System.String Updated = "updated";
		/// <summary>
		/// Stored type codes, 0 (text) unless set; the matching getter falls back to them only
		/// while the element carries no "type" attribute.
		/// </summary>
		private  int contentTypeValue;
		private  int rightsTypeValue;
		private  int summaryTypeValue;
		private  int titleTypeValue;
		/// <summary>
		/// Root whose children are the entry's fields; every path key resolves from here and
		/// WriteXml writes its children inside the entry tag.
		/// </summary>
		protected internal XmlNode Element;
		/// <summary>
		/// The enclosing feed node; null makes WriteXml emit an XML declaration, and LoadXml
		/// inserts the parsed node into it when Index is not -1.
		/// </summary>
		private XmlNode parentNode;
		
		public AtomEntry (System.String XML):this(XML, "", "")
		{
		}
		
		public AtomEntry (System.String XML, System.String content):this(XML, content, "")
		{
		}
		
		/// <summary>
		/// Title, content and link are set in that order; an empty argument goes through SetValue's
		/// remove branch, so the shorter constructors, which pass "", create no content or link
		/// node.
		/// </summary>
		public AtomEntry (System.String XML1, System.String content1, System.String url):this(null, null, - 1, "")
		{
			SetTitle(XML1);
			SetContent(content1);
			SetLinkHref(url);
		}
		
		/// <summary>
		/// Builds an empty entry with no feed, Index -1 and no cached text, so the first GetXmlText
		/// writes the XML.
		/// </summary>
		public AtomEntry ():this(null, null, - 1, "")
		{
		}

		/// <summary>
		/// Position at which LoadXml inserts the parsed node into parentNode; -1 means no insert.
		/// The four-argument constructor fills it from its third argument.
		/// </summary>
		public  int Index = - 1;
		/// <summary>
		/// True means xmlStr no longer matches the node tree and GetXmlText must write it again.
		/// </summary>
		public  bool IsDirty = true;

		/// <summary>
		/// Cached XML text returned by GetXmlText while IsDirty is false.
		/// </summary>
		private System.String xmlStr = "";
		/// <summary>
		/// Namespaces written as xmlns declarations on the entry start tag.
		/// </summary>
		private ObjectList namespaceVector = new ObjectList();
		
		/// <summary>
		/// A null fragment is replaced by a new "entry" node under parent, so Element is never null
		/// after this constructor.
		/// </summary>
		public AtomEntry (XmlNode fragment, XmlNode parent, int feedFormat, System.String XMLString)
		{
			if(fragment == null)
			{
				fragment = new XmlNode(parent, "", "entry", "", "entry", new ObjectList(), new ObjectList(), - 1, - 1);
			}
			Element = fragment;
			parentNode = parent;
			
			this.Index = feedFormat;
			// Passing XML text marks the entry clean, so GetXmlText returns that text as given
			// until a setter changes a field; XMLString must not be null.
			if(XMLString.Length > 0)
			{
				IsDirty = false;
			}
			xmlStr = XMLString;
		}
		
		public XmlNode GetElement()
		{
			return Element;
		}
		
		public XmlNode GetFeed()
		{
			return parentNode;
		}
		
		public void  SetFeed(XmlNode parent)
		{
			parentNode = parent;
		}
		
		/// <summary>
		/// Keeps the passed list itself, so later changes to that list show up in WriteXml.
		/// </summary>
		public void  SetNamespaces(ObjectList namespaces)
		{
			this.namespaceVector = namespaces;
		}
		
		/// <summary>
		/// Compares local names only, so a prefixed attribute matches on the part after its prefix;
		/// returns the first match or null.
		/// </summary>
		protected internal XmlAttribute FindAttribute(ObjectList attributes, System.String name)
		{
			for (var i = 0; i < attributes.GetCount(); i++)
			{
				if (((XmlAttribute)attributes.Get(i)).GetLocalName().Equals(name))
				{
					return (XmlAttribute)attributes.Get(i);
				}
			}
			return null;
		}
		
		/// <summary>
		/// Handles only one level, "element@attribute", on a direct child of Element; returns -1
		/// when the child or attribute is missing, otherwise the code for its value, e.g.
		/// type="xhtml" on title gives 2 and an unknown name gives 0.
		/// </summary>
		public int GetAttributeTypeCode(System.String field)
		{
			XmlNode current = Element;
            System.String attName = "";
            attName = StringHelper.Substring(field, field.IndexOf('@') + 1);
            field = StringHelper.Substring(field, 0, field.IndexOf('@'));
            current = current.FindChild(field);
			if (current == null || FindAttribute(current.attributes, attName) == null)
			{
				return - 1;
			}
			return getTypeFromString(FindAttribute(current.attributes, attName).GetValue());
		}

        public System.String ReadPath(System.String field)
		{
			// Walks one child per segment from Element; the attribute name from the last segment
			// that holds '@' is read from the final node.
			var keys = StringHelper.Split(field, "/");
			XmlNode current = Element;
            System.String attName = "";
            
            for ( var li = 0; li < keys.Length; li++)
			{
				var key = keys[li];
                // Only an '@' after the first character splits a segment, so a segment starting
                // with '@' is looked up as an element name.
                if (key.IndexOf('@') > 0)
				{
                    attName = StringHelper.Substring(key, key.IndexOf('@') + 1);
                    key = StringHelper.Substring(key, 0, key.IndexOf('@'));
				}
                current = current.FindChild(key);
                if (current == null)
				{
					// Any missing step yields "", so callers cannot tell an absent field from an
					// empty one.
					return "";
				}
			}
            if (attName.Length > 0)
			{
                if (FindAttribute(current.attributes, attName) == null)
				{
					return "";
				}
                return FindAttribute(current.attributes, attName).GetValue();
			}
            // With no attribute in the key the result is the node's text, not its child elements.
            return current.GetAnnotation();
		}
        
		public System.String GetAuthorEmail()
		{
			return ReadPath(AtomEntry.AuthorEmail);
		}
        
		public System.String GetAuthorName()
		{
			return ReadPath(AtomEntry.AuthorName);
		}
        
		public System.String GetAuthorUri()
		{
			return ReadPath(AtomEntry.AuthorUri);
		}
        
		public System.String GetCategoryLabel()
		{
			return ReadPath(AtomEntry.CategoryLabel);
		}
        
		public System.String GetCategoryScheme()
		{
			return ReadPath(AtomEntry.CategoryScheme);
		}
        
		public System.String GetCategoryTerm()
		{
			return ReadPath(AtomEntry.CategoryTerm);
		}
        
		public System.String GetContent()
		{
			return ReadPath(AtomEntry.Content);
		}
        
		/// <summary>
		/// A "type" attribute in the tree wins over the code stored by SetContentType; -1 from the
		/// lookup means no attribute.
		/// </summary>
		public int GetContentType()
		{
			int i = GetAttributeTypeCode(AtomEntry.ContentType);
			if (i != - 1)
			{
				return i;
			}
			return this.contentTypeValue;
		}
        
		public System.String GetContributorEmail()
		{
			return ReadPath(AtomEntry.ContributorEmail);
		}
        
		public System.String GetContributorName()
		{
			return ReadPath(AtomEntry.ContributorName);
		}
        
		public System.String GetContributorUri()
		{
			return ReadPath(AtomEntry.ContributorUri);
		}
        
		public System.String GetCopyright()
		{
			return ReadPath(AtomEntry.Copyright);
		}
        
		public System.String GetCreated()
		{
			return ReadPath(AtomEntry.Created);
		}
        
		public System.String GetId()
		{
			return ReadPath(AtomEntry.Id);
		}
        
		public System.String GetIssued()
		{
            return ReadPath(AtomEntry.Issued);
		}
        
		public System.String GetLinkHref()
		{
            return ReadPath(AtomEntry.LinkHref);
		}
        
		public System.String GetLinkHreflang()
		{
            return ReadPath(AtomEntry.LinkHreflang);
		}
        
		public System.String GetLinkLength()
		{
            return ReadPath(AtomEntry.LinkLength);
		}
        
		public System.String GetLinkRel()
		{
			return ReadPath(AtomEntry.LinkRel);
		}
        
		public System.String GetLinkTitle()
		{
            return ReadPath(AtomEntry.LinkTitle);
		}
        
		public System.String GetLinkType()
		{
            return ReadPath(AtomEntry.LinkType);
		}
        
		public System.String GetModified()
		{
            return ReadPath(AtomEntry.Modified);
		}
        
		public System.String GetPublished()
		{
            return ReadPath(AtomEntry.Published);
		}
        
		public System.String GetRights()
		{
            return ReadPath(AtomEntry.Rights);
		}
        
		public int GetRightsType()
		{
			int i = GetAttributeTypeCode(AtomEntry.RightsType);
			if (i != - 1)
			{
				return i;
			}
			return this.rightsTypeValue;
		}
        
		public System.String GetSource()
		{
            return ReadPath(AtomEntry.Source);
		}
        
		public System.String GetSummary()
		{
            return ReadPath(AtomEntry.Summary);
		}
        
		public int GetSummaryType()
		{

			int i = GetAttributeTypeCode(AtomEntry.SummaryType);
			if (i != - 1) 
            {
				return i;
			}
			return this.summaryTypeValue;
		}
        
		public System.String GetTitle()
		{
            return ReadPath(AtomEntry.Title);
		}
        
		public int GetTitleType()
		{
			int i = GetAttributeTypeCode(AtomEntry.TitleType);
			if (i != - 1)
			{
				return i;
			}
			return this.titleTypeValue;
		}
        
		public System.String GetUpdated()
		{
            return ReadPath(AtomEntry.Updated);
		}
        
		public void  SetAuthorEmail(System.String XMLString)
		{
            SetValue(AtomEntry.AuthorEmail, XMLString);
		}
        
		public void  SetAuthorName(System.String XMLString)
		{
            SetValue(AtomEntry.AuthorName, XMLString);
		}
        
		public void  SetAuthorUri(System.String XMLString)
		{
            SetValue(AtomEntry.AuthorUri, XMLString);
		}
        
		public void  SetCategoryLabel(System.String XMLString)
		{
            SetValue(AtomEntry.CategoryLabel, XMLString);
		}
        
		public void  SetCategoryScheme(System.String XMLString)
		{
            SetValue(AtomEntry.CategoryScheme, XMLString);
		}
        
		public void  SetCategoryTerm(System.String XMLString)
		{
            SetValue(AtomEntry.CategoryTerm, XMLString);
		}
        
		public void  SetContent(System.String XMLString)
		{
            SetValue(AtomEntry.Content, XMLString);
            // After the value is set, the current type is written onto the element; for an empty
            // value the element is removed instead, so no "type" attribute is left behind.
            setFieldType(AtomEntry.ContentType, GetContentType(), XMLString.Length == 0);
		}
        
		/// <summary>
		/// Stores the code and writes it onto the content element, but only if that element already
		/// exists; e.g. SetContentType(1) then SetContent("x") stores 1 first, and SetContent then
		/// finds no attribute, reads 1 back and writes type="html".
		/// </summary>
		public void  SetContentType(int contentType)
		{
			this.contentTypeValue = contentType;
            setFieldType(AtomEntry.ContentType, contentType, false);
		}
        
		public void  SetContributorEmail(System.String XMLString)
		{
            SetValue(AtomEntry.ContributorEmail, XMLString);
		}
        
		public void  SetContributorName(System.String XMLString)
		{
            SetValue(AtomEntry.ContributorName, XMLString);
		}
        
		public void  SetContributorUri(System.String XMLString)
		{
            SetValue(AtomEntry.ContributorUri, XMLString);
		}
        
		public void  SetCopyright(System.String XMLString)
		{
            SetValue(AtomEntry.Copyright, XMLString);
		}
        
		public void  SetCreated(System.String XMLString)
		{
            SetValue(AtomEntry.Created, XMLString);
		}
        
		public void  SetId(System.String XMLString)
		{
            SetValue(AtomEntry.Id, XMLString);
		}
        
		public void  SetIssued(System.String XMLString)
		{
            SetValue(AtomEntry.Issued, XMLString);
		}

		public void SetLinkHref(System.String XMLString)
        {
			SetValue(AtomEntry.LinkHref, XMLString);
		}

		public void SetLinkHreflang(System.String XMLString)
		{
            SetValue(AtomEntry.LinkHreflang, XMLString);
		}

		public void  SetLinkLength(System.String XMLString)
		{
            SetValue(AtomEntry.LinkLength, XMLString);
		}

		public void  SetLinkRel(System.String XMLString)
		{
			SetValue(AtomEntry.LinkRel, XMLString);
		}
        
		public void  SetLinkTitle(System.String XMLString)
		{
            SetValue(AtomEntry.LinkTitle, XMLString);
		}
        
		public void  SetLinkType(System.String XMLString)
		{
            SetValue(AtomEntry.LinkType, XMLString);
		}
        
		public void  SetModified(System.String XMLString)
		{
            SetValue(AtomEntry.Modified, XMLString);
		}
        
		public void  SetPublished(System.String XMLString)
		{
            SetValue(AtomEntry.Published, XMLString);
		}
        
		public void  SetRights(System.String XMLString)
		{
            SetValue(AtomEntry.Rights, XMLString);
            // Same pattern as SetContent: the stored or present rights type is written onto the
            // new rights node, or the node is dropped when the value is empty.
            setFieldType(AtomEntry.RightsType, GetRightsType(), XMLString.Length == 0);
		}
        
		public void  SetRightsType(int rightsType)
		{
			this.rightsTypeValue = rightsType;
            setFieldType(AtomEntry.RightsType, rightsType, false);
		}
        
		public void  SetSource(System.String XMLString)
		{
            SetValue(AtomEntry.Source, XMLString);
		}
        
		public void  SetSummary(System.String XMLString)
		{
            SetValue(AtomEntry.Summary, XMLString);
            // Keeps the summary's "type" attribute matched to the stored or present code after its
            // text changes.
            setFieldType(AtomEntry.SummaryType, GetSummaryType(), XMLString.Length == 0);
		}
        
		public void  SetSummaryType(int summaryType)
		{
			this.summaryTypeValue = summaryType;
            setFieldType(AtomEntry.SummaryType, summaryType, false);
		}
        
		public void  SetTitle(System.String XMLString)
		{
            SetValue(AtomEntry.Title, XMLString);
            // Keeps the title's "type" attribute matched to the stored or present code after its
            // text changes.
            setFieldType(AtomEntry.TitleType, GetTitleType(), XMLString.Length == 0);
		}
        
		public void  SetTitleType(int titleType)
		{
			this.titleTypeValue = titleType;
            setFieldType(AtomEntry.TitleType, titleType, false);
		}
        
		public void  SetUpdated(System.String XMLString)
		{
            SetValue(AtomEntry.Updated, XMLString);
		}
        
		/// <summary>
		/// Writes type code i as the named attribute of a direct child of Element; the key must
		/// hold '@', as in "content@type". A code outside 0 to 3 is written as an empty value.
		/// </summary>
		private void setFieldType(System.String key, int i, bool removeIfEmpty)
		{
			XmlNode current = Element;
            System.String attName = "";
            attName = StringHelper.Substring(key, key.IndexOf('@') + 1);
            key = StringHelper.Substring(key, 0, key.IndexOf('@'));

            if (removeIfEmpty)
            {
                // Used for an empty value: the element is removed, so the FindChild check below
                // returns and no attribute is written.
                Element.RemoveByName(key);
            }
            if (current.FindChild(key) != null)
            {
                current = current.FindChild(key);
            }
            else
            {
                // No element yet means nothing to mark; the code stays only in the stored field
                // until the element is created.
                return;
            }

            // get the attribute or create it if it doesn't exist
            XmlAttribute xsatt = null;
            xsatt = FindAttribute(current.attributes, attName);
			if (xsatt == null)
			{
				xsatt = new XmlAttribute(attName, "", "", getTypeAsString(i));
				current.attributes.Add(xsatt);
			}
			else
			{
				xsatt.Value = getTypeAsString(i);
			}
			// Set only when an attribute was created or changed.
			IsDirty = true;
		}

        /// <summary>
        /// Creates each missing element along the path in the Atom namespace, then sets either the
        /// named attribute or the final node's text; an empty value removes the field instead.
        /// </summary>
        public void SetValue(System.String key, System.String XMLString)
		{
            // An empty value removes the field and may prune its now-empty parents, so setters
            // cannot store "".
            if (XMLString.Length == 0)
            {
                remove(key);
                return;
            }
			
			var keys = StringHelper.Split(key, "/");
			XmlNode current = Element;
            System.String attName = "";

			for (int li = 0; li < keys.Length; li++)
			{
				var key2 = keys[li];
                // As in ReadPath, only an '@' after the first character marks an attribute, and
                // the last such segment names it.
                if (key2.IndexOf('@') > 0)
				{
                    attName = StringHelper.Substring(key2, key2.IndexOf('@') + 1);
                    key2 = StringHelper.Substring(key2, 0, key2.IndexOf('@'));
				}
                if (current.FindChild(key2) != null)
				{
                    current = current.FindChild(key2);
				}
				else
				{
					// field doesn't currently exist. constuct the hierarchy.
					
					var newFragment = new XmlNode();
					// Missing steps are appended as new children, so "author/email" on an entry
					// with no author creates author and then email inside it.
					newFragment.SetName("", key2, AtomEntry.AtomNamespace);
					current.AppendChild(newFragment);
					current = current.FindChild(key2);
				}
			}
			
            // if this is an attribute, set it's value and return
            if (attName.Length > 0)
			{
                // get the attribute or create it if it  doesn't exist
                XmlAttribute xsatt = null;
                xsatt = FindAttribute(current.attributes, attName);
				
				if (xsatt == null)
				{
					// A missing attribute is added with no prefix and no namespace; an existing
					// one keeps its place in the list and only changes value.
					xsatt = new XmlAttribute(attName, "", "", XMLString);
					current.attributes.Add(xsatt);
				}
				else
				{
					xsatt.Value = XMLString;
				}
				return ;
			}
			
			// not an attribute, set the content of the node to this value
			current.SetAnnotation(XMLString);
			IsDirty = true;
		}
		
		/// <summary>
		/// Removes the field named by key, then walks back up the path removing each node left
		/// empty; returns early if any step or the attribute is missing.
		/// </summary>
		private void  remove(System.String key)
		{
			// splits the passed-in key
			var keys = StringHelper.Split(key, "/");
			XmlNode current = Element;
            System.String attName = "";

			for (var li = 0; li < keys.Length; li++)
			{
				var key2 = keys[li];
                if (key2.IndexOf('@') > 0)
				{
                    attName = StringHelper.Substring(key2, key2.IndexOf('@') + 1);
                    key2 = StringHelper.Substring(key2, 0, key2.IndexOf('@'));
				}
                if (current.FindChild(key2) != null)
				{
                    // The walk stops at the first missing step, so nothing is removed when the
                    // path is only partly there.
                    current = current.FindChild(key2);
				}
				else
				{
					// field doesn't currently exist. no need to remove..
					return ;
				}
			}
			// if this was an attribute, remove it
            if (attName.Length > 0)
			{
                var xsatt = FindAttribute(current.attributes, attName);
				if (xsatt == null)
				{
					return ;
				}
                // Only the attribute goes here; the loop below may still remove its element if
                // nothing else keeps it.
                current.attributes.Remove(xsatt);
			}
			
			// Runs at most once per path segment, so it climbs no higher than the direct child of
			// Element; e.g. removing "author/email" can remove email and then author, leaving
			// Element in place.
			for (var i = keys.Length - 1; i >= 0; i--)
			{
                // A node stays if it has children or any attribute other than "type"; its text
                // does not keep it, so a cleared element is removed together with its text.
                if (current.GetChildCount() != 0 || (current.attributes.GetCount() != 0 && !hasOnlyType(current.attributes)))
				{
                    break;
                }
                var child = current;
                current = current.GetParent();
                // The node is detached from its parent before the walk moves on to judge that
                // parent.
                current.RemoveChild(child);
            }
            IsDirty = true;
		}

        /// <summary> Checks a set of attributes to see if there are only type attributes.
        /// Used when cleaning out empty XML nodes.
        /// </summary>
        private bool hasOnlyType(ObjectList atts)
        {
            // Starts true, so an empty list also counts as only type attributes.
            bool response = true;
            for (int y = 0; y < atts.GetCount(); y++)
            {
                if (!((XmlAttribute)atts.Get(y)).GetLocalName().Equals("type"))
                {
                    response = false;
                }
            }
            return response;
        }
		
		/// <summary>
		/// Returns "" when the entry has no fields, even if cached text exists; otherwise rebuilds
		/// when dirty or when the cache is empty, then stores the result and clears IsDirty.
		/// </summary>
		public System.String GetXmlText()
		{
			if (Element == null || Element.GetChildCount() == 0)
			{
				return "";
			}
			
            if (IsDirty || xmlStr == null || xmlStr.Length <= 0)
			{
                var sb = new ByteBuffer2();
                WriteXml(sb);
                xmlStr = sb.ToText();
			}
			
			IsDirty = false;
			return xmlStr;
		}

        /// <summary>
        /// Parses the text into a new root node, passing the Atom namespace to the parser before
        /// parsing, and makes that node Element; the given text becomes the cache, so GetXmlText
        /// returns it unchanged.
        /// </summary>
        public void LoadXml(System.String XMLStr)
		{
			var xms = new XmlStreamParser(this, new System.Object());
            
			xms.ParseLong(AtomEntry.AtomNamespace);
            xms.Parse(XMLStr, true, false);

            // With Index set, parentNode must not be null; the parsed node is placed into the feed
            // at that position.
            if (Index > - 1)
				parentNode.InsertAt(xms.rootNode, Index);
			Element = xms.rootNode;
            xmlStr = XMLStr;
            IsDirty = false;
		}
        
		/// <summary>
		/// Writes the entry tag with its namespace declarations, then every field through
		/// childrenFieldsToString, indented one tab deeper when the entry sits inside a feed.
		/// </summary>
		public void  WriteXml(ByteBuffer2 buffer)
		{
			System.String indenting = "";
			if (parentNode == null)
			{
				buffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			}
			else
			{
				indenting = "\t";
			}
			buffer.Append("\r\n" + indenting + "<entry");
			// add namespaces
			
			for (var i = 0; i < namespaceVector.GetCount(); i++)
			{
				var ns = (XmlNamespace) namespaceVector.Get(i);
				buffer.Append(" xmlns");
				// An empty prefix, or the prefix "xmlns" itself, is written as the default
				// namespace declaration, with no ":prefix".
				if (ns.GetPrefix().Length > 0 && !ns.GetPrefix().Equals("xmlns"))
				{
					buffer.Append(":");
					buffer.Append(ns.GetPrefix());
				}
				buffer.Append("=\"");
				buffer.Append(ns.GetValue());
				buffer.Append("\"");
			}
			buffer.Append(">");
			
			// add all the fragment's children and data to this node
			childrenFieldsToString(Element, buffer, indenting + "\t");
			buffer.Append("\r\n" + indenting + "</entry>");
		}
		
		/// <summary>
		/// Writes each child of node in order and recurses into children that have their own
		/// children; each level adds one tab to the indent.
		/// </summary>
		private void  childrenFieldsToString(XmlNode node, ByteBuffer2 buffer, System.String indenting)
		{
			if (node.GetChildCount() > 0)
			{
				for (var i = 0; i < node.GetChildCount(); i++)
				{
					XmlNode child = node.ChildAt(i);
					
                    // Elements are written by local name only, while the attributes below keep
                    // their prefix.
                    buffer.Append("\r\n" + indenting + "<" + child.GetLocalName());

                    for (int yy = 0; yy < child.attributes.GetCount(); yy++)
                    {
                        var curAtt = (XmlAttribute)child.attributes.Get(yy);
                        var attName = (curAtt.GetPrefix().Length > 0)?(curAtt.GetPrefix() + ":" + curAtt.GetLocalName()):curAtt.GetLocalName();
                        // Attribute values are escaped with quotes turned into entities, since
                        // they are written inside double quotes.
                        buffer.Append(" " + attName + "=\"" + escapeElementXml(curAtt.GetValue(), true) + "\"");
                    }
					
					// An element with neither children nor text is written as a self-closing tag.
					if (child.GetChildCount() == 0 && child.GetAnnotation().Length == 0)
					{
						buffer.Append("/>");
					}
					else
					{
						buffer.Append(">");
						if (child.GetChildCount() > 0)
						{
							// Child elements take precedence: an element with both children and
							// text is written with its children only, and its closing tag goes on
							// a new indented line.
							childrenFieldsToString(child, buffer, indenting + "\t");
							buffer.Append("\r\n" + indenting + "</" + child.GetLocalName() + ">");
						}
						else if (child.GetAnnotation().Length > 0)
						{
							// Text is written inline, so the closing tag follows the value on the
							// same line.
							addValue(child, buffer);
							buffer.Append("</" + child.GetLocalName() + ">");
						}
					}
				}
			}
		}

        /// <summary>
        /// Writes a node's text according to its "type" attribute: no attribute, text or html are
        /// escaped; xhtml and application/xml are written as raw markup.
        /// </summary>
        private void addValue(XmlNode fragment, ByteBuffer2 buffer)
        {
            // if no type specified, write the value as text
            if(FindAttribute(fragment.attributes, "type") == null)
			{
				buffer.Append(escapeElementXml(fragment.GetAnnotation(), false));
				return ;
			}
			var type = FindAttribute(fragment.attributes, "type").GetValue();
			// Any type name other than html, xhtml or application/xml maps to 0 and is escaped as
			// plain text.
			switch (getTypeFromString(type))
			{
				
				case 0:  var plain = (fragment.GetAnnotation()); buffer.Append(escapeElementXml(plain, false)); break;
				
				case 1:  var html = (fragment.GetAnnotation()); buffer.Append(escapeElementXml(html, false)); break;
				
				case 2:  var xhtml = (fragment.GetAnnotation());
					// Wraps the value in an XHTML div unless "div" occurs before the first '>',
					// e.g. "<div>hi</div>" is kept as is, while "<p>div</p>" (first '>' at 2,
					// "div" at 3) is wrapped.
					if ((xhtml.IndexOf("div", System.StringComparison.Ordinal) < 0) || (xhtml.IndexOf(">", System.StringComparison.Ordinal) < xhtml.IndexOf("div", System.StringComparison.Ordinal)))
					{
						xhtml = "<div xmlns=\"http://www.w3.org/1999/xhtml\">" + xhtml + "</div>";
					}
					buffer.Append(xhtml);
					break;
				
				// The value is appended unescaped, so it must already be well-formed XML.
				case 3:  var other = (fragment.GetAnnotation()); buffer.Append(other); break;
				
				default: buffer.Append(fragment.GetAnnotation()); break;
				
			}
		}

        /// <summary>
        /// Escapes '&lt;', '&gt;' and '&amp;' everywhere and '"' only in attributes; apostrophes
        /// and other characters pass through unchanged.
        /// </summary>
        private static System.String escapeElementXml(System.String str, bool inAttribute)
        {
            TextBuffer2 s = new TextBuffer2();
            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                switch (ch)
                {
                    case '<':
                        s.AppendText("&lt;");
                        break;

                    case '>':
                        s.AppendText("&gt;");
                        break;

                    case '&':
                        s.AppendText("&amp;");
                        break;

                    case '"':
                        if (inAttribute)
                        {
                            s.AppendText("&quot;");
                        }
                        else
                        {
                            s.AppendChar(ch);
                        }
                        break;

                    default:
                        s.AppendChar(ch);
                        break;
                }
            }
            return s.ToText();
        }
		
		/// <returns> The type name written to the feed for the given type code:
		/// one of text, html, xhtml or application/xml.
		/// </returns>
		private System.String getTypeAsString(int i)
		{
			switch (i)
			{
				
				case 0:  return "text";
				
				case 1:  return "html";
				
				case 2:  return "xhtml";
				
				case 3:  return "application/xml";
				
				default: return "";
				
			}
		}

		/// <summary>
		/// Case-insensitive; "text", an empty string and any unknown name all return 0.
		/// </summary>
		private int getTypeFromString(System.String str)
		{
			if (StringHelper.EqualsIgnoreCase(str, "html"))
			{
				return 1;
			}
			if (StringHelper.EqualsIgnoreCase(str, "xhtml"))
			{
				return 2;
			}
			if (StringHelper.EqualsIgnoreCase(str, "application/xml"))
			{
				return 3;
			}
			return 0;
		}

		public override System.Object Clone()
		{
			// MemberwiseClone is shallow, so the copy shares Element, parentNode and the namespace
			// list with this entry.
			return this.MemberwiseClone();
		}

    }

	/// <summary> Holds a date and has some static methods to ease
	/// date parsing and formatting for RSS and Atom.
	/// </summary>
    internal sealed class SyndicationDate
	{
		/// <summary>This is the format most commonly used in RSS</summary>
		public const  System.String UsDateFormat = "MM/dd/yyyy HH:mm:ss";
		
		/// <summary>rfc 822 uses 2 digits to represent a year, used for RSS</summary>
		public const  System.String RfcShortYearFormat = "ddd, d MMM yy HH:mm:ss zzz";
		
		/// <summary>rfc 822 uses 4 digits to represent a year, used for Atom</summary>
		public const  System.String RfcDateFormat = "ddd, d MMM yyyy HH:mm:ss zzz";
		/// <summary>rfc 822 uses 2 digits to represent a year, used for RSS</summary>
		public const  System.String RfcShortDateNoDayFormat = "d MMM yy HH:mm:ss zzz";
		
		/// <summary>rfc 822 uses 4 digits to represent a year, used for Atom</summary>
		public const  System.String RfcDateNoDayFormat = "d MMM yyyy HH:mm:ss zzz";
        
		/// <summary>Used by some English blogs</summary>
		public const  System.String DashDateFormat = "dd-MMM-yyyy HH:mm:ss";
        
		/// <summary>Used for applications needing a unique id based on date</summary>
		public const  System.String CompactFormat = "yyyyMMddHHmmssffff";
        
		/// <summary>rfc 3339 date format</summary>
		public const  System.String IsoFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
        
		/// <summary>Holds the date we're abstracting.</summary>
		private System.DateTime date;
		
		/// <summary> Returns a date that matches one of the dateFormat strings or null
		/// if the string can't be successfully parsed
		/// </summary>
		internal static System.Object TryParseDate(System.String s)
		{
			// Returns the parsed DateTime boxed as an object, or null if no format in DateFormats
			// matches; unlike ParseDate it does not retry with time zone abbreviations.
			try
			{
				// Parsing uses the en-US culture, so month and day names must be English;
				// AllowWhiteSpaces lets extra spaces around and inside the text pass.
				var date = System.DateTime.ParseExact(s, DateFormats, defaultFormat, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
				return date;
			}
			catch (System.Exception)
			{
			}
			return null;
		}
		
		/// <summary>
		/// Compares against the zero-tick value that default(DateTime) also has.
		/// </summary>
		private static bool IsDefDate(System.DateTime dTime)
		{
			return dTime == defDate;
		}
		
		/// <summary> Generates today's date, formatted using the US date format.
		/// 
		/// <p>This method returns a date in Local Date&amp;Time.</p>
		/// </summary>
		public static System.String FormatDefaultNow()
		{
			return FormatNow(UsDateFormat);
		}
		
		/// <summary> Generates today's date. You will need to pass the method a valid date format (and need to test your format
		/// with a lot of feeds, since different blogs use different formats). 
		/// It uses the current local timezone for the calculations.
		/// </summary>
		public static System.String FormatNow(System.String dateFormat)
		{
			// Formats the current local time through FormatDate, so offsets come out without a
			// colon.
			return new SyndicationDate().Format(dateFormat);
		}
		
		/// <summary> Parses a String to create a date.
		/// 
		/// Tries every known date / time format before failing.
		/// </summary>
		/// <param name="dateString">Date string you want to parse</param>
		internal static System.DateTime ParseDate(System.String dateString)
		{
			// Tries all of DateFormats with the abbreviation retry, and throws if none matches.
			return ParseDateLenient(dateString, true);
		}
		
		/// <summary> Parses a String to create a date.
		/// 
		/// Tries every known date / time format before failing.
		/// </summary>
		/// <param name="dateString">Date string you want to parse</param>
		internal static System.DateTime ParseDateLenient(System.String dateString, bool useDefaultOnFailure)
		{
			// Uses the shared DateFormats list.
			return ParseDateWithFormats(dateString, DateFormats, useDefaultOnFailure);
        }

        /// <summary> Parses a String to create a date.
        /// 
        /// Tries the given date / time formats, then again with a trailing
        /// time zone abbreviation replaced by its offset, before failing.
        /// </summary>
        /// <param name="dateString">Date string you want to parse</param>
        /// <param name="dateFs">The list of date formats to use</param>
        internal static System.DateTime ParseDateWithFormats(System.String dateString, System.String[] dateFs, bool useDefaultOnFailure)
        {
            try
            {

                // First pass: the string as given against every format.
                return System.DateTime.ParseExact(dateString, dateFs, defaultFormat, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
            }
            catch (System.Exception)
            {
                try
                {
					// Pairs of abbreviation and offset, the abbreviation at even positions and its
					// offset right after it.
					System.String[] s1 = {
										"ACDT", "+10:30", "ACST", "+09:30", "ADT", "-03:00", "AEDT", "+11:00", "AEST", "+10:00", "AHDT", "-09:00", "AHST", "-10:00", "AST", "-04:00", "AT", "-02:00", "AWDT", "+09:00", "AWST", "+08:00", "BAT", "+03:00", "BDST", "+02:00", "BET", "-11:00", "BST", "-03:00", "BT", "+03:00", "BZT2", "-03:00", "CADT", "+10:30", "CAST", "+09:30", "CAT", "-10:00", "CCT", "+08:00", "CDT", "-05:00", "CED", "+02:00", "CET", "+01:00", "CEST", "+02:00", "CST", "-06:00", "EAST", "+10:00", "EDT", "-04:00", "EED", "+03:00", "EET", "+02:00", "EEST", "+03:00", "EST", "-05:00", "FST", "+02:00", "FWT", "+01:00", "GMT", "+00:00", "GST", "+10:00", "HDT", "-09:00", "HST", "-10:00"
                    };
                    var timeZonesShortNames = new System.Collections.Generic.List<string>(s1);

                    System.String[] s2 = {
													"IDLE", "+12:00", "IDLW", "-12:00", "IST", "+05:30", "IT", "+03:30", "JST", "+09:00", "JT", "+07:00", "MDT", "-06:00", "MED", "+02:00", "MET", "+01:00", "MEST", "+02:00", "MEWT", "+01:00", "MST", "-07:00", "MT", "+08:00", "NDT", "-02:30", "NFT", "-03:30", "NT", "-11:00", "NST", "+06:30", "NZ", "+11:00", "NZST", "+12:00", "NZDT", "+13:00", "NZT", "+12:00", "PDT", "-07:00", "PST", "-08:00", "ROK", "+09:00", "SAD", "+10:00", "SAST", "+09:00", "SAT", "+09:00", "SDT", "+10:00", "SST", "+02:00", "SWT", "+01:00", "USZ3", "+04:00", "USZ4", "+05:00", "USZ5", "+06:00", "USZ6", "+07:00", "UT", "-00:00", "UTC", "-00:00", "UZ10", "+11:00", "WAT", "-01:00", "WET", "-00:00", "WST", "+08:00", "YDT", "-08:00", "YST", "-09:00", "ZP4", "+04:00", "ZP5", "+05:00", "ZP6", "+06:00", "Z", "+00:00"};
                    timeZonesShortNames.AddRange(s2);
                    var found = false;
					var matchIndex = 0;
					// Chooses the longest abbreviation the upper-cased string ends with, so "...
					// 16:48:18 CEST" matches CEST (+02:00) rather than EST, though both are
					// suffixes.
					for (var i = 0; i < timeZonesShortNames.Count; i += 2)
					{

						if (dateString.ToUpper().EndsWith(timeZonesShortNames[i], System.StringComparison.Ordinal)
							&& (!found || timeZonesShortNames[i].Length > timeZonesShortNames[matchIndex].Length))
						{
							found = true;
							matchIndex = i;
						}
					}
					if (found)
					{
						// Swaps the abbreviation for its offset, e.g. "Sun, 5 Jan 2003 16:48:18
						// EST" becomes "Sun, 5 Jan 2003 16:48:18 -05:00", which the zzz formats
						// can then read.
						dateString = dateString.Substring(0, (dateString.Length - timeZonesShortNames[matchIndex].Length) - (0)) + timeZonesShortNames[matchIndex + 1];
						// A second failure here is caught below and leads to the throw.
						return System.DateTime.ParseExact(dateString, dateFs, defaultFormat, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
					}
				}
				catch (System.Exception)
				{
					// no luck
				}
			}
			// Reached when both passes fail or no abbreviation matched.
			throw new PgpException(202, "Date string is in an unknown format.");
		}
		
		/// <summary>Parses a Date object to produce a formatted string using the given format.</summary>
		/// <param name="date">Date you want to format</param>
		/// <param name="dateFormat">Format you want</param>
		/// <returns> A String, representing the input date/time in a given format
		/// </returns>
		internal static System.String FormatDate(System.DateTime date, System.String dateFormat)
		{
			try
			{
				var tempRest = defaultFormat;
				// Formats with the en-US culture, then strips the colon from any signed offset, so
				// "+01:00" becomes "+0100"; a layout without an offset passes unchanged.
				return PatternMatcher.Replace(date.ToString(dateFormat, tempRest), "([+-]\\d\\d):(\\d\\d)", "$1$2");
			}
			catch (System.Exception)
			{
			}
			// An invalid format string surfaces as this exception rather than the original
			// FormatException.
			throw new PgpException(202, "Could not understand date format string.");
		}
		
		/// <summary> Removes a comment in parentheses from the date string, parses it
		/// and returns the local time in the US date format.
		/// </summary>
		internal static System.String NormalizeToLocal(System.String input)
		{
			// removes comments only.
			int commentStart = input.IndexOf('(');
			int commentEnd = input.IndexOf(')');
			// Only the first '(' and the first ')' after it are used, so "Mon, 3 Mar 2003 14:26:08
			// -0500 (EST)" loses " (EST)" before parsing.
			if (commentStart > - 1 && commentEnd > commentStart)
			{
				input = StringHelper.Substring(input, 0, commentStart) + StringHelper.Substring(input, commentEnd + 1);
			}

            // A parsed offset already gives local time; a string without a zone comes back
            // Unspecified, which ToLocalTime treats as UTC.
            var date = ParseDate(input);
            // convert to local time
            date = date.ToLocalTime();
            return FormatDate(date, UsDateFormat);
        }

        public static System.String FormatCurrentDefault()
        {
            // An empty format makes DateTime.ToString use the general "G" pattern of the en-US
            // culture.
            return FormatNow("");
        }

        public static System.String FormatAs(System.String format)
        {
            return FormatNow(format);
        }

        public static int GetOffsetHoursFor(System.DateTime d)
        {
            // The zero-tick default date stands for now, so callers can pass an unset date and
            // still get the current offset.
            var n = (IsDefDate(d)) ? System.DateTime.Now : d;
            // Returns only the whole hours of the local offset, so +05:30 gives 5 and -03:30 gives
            // -3.
            return System.TimeZoneInfo.Local.GetUtcOffset(n).Hours;
        }

        public static SyndicationDate CreateNow()
        {
            return new SyndicationDate();
        }
		
		/// <summary> Empty constructor.
		/// 
		/// Creates a date object and sets it's date to today's date.
		/// </summary>
		public SyndicationDate()
			: this(System.DateTime.Now)
		{
		}

		/// <summary>Constructor.</summary>
		/// <param name="date">A date object representing the time you want to hold.</param>
		public SyndicationDate(System.DateTime date)
		{
			this.date = date;
		}
		
		/// <summary> Constructor.
		/// 
		/// Parses the passed-in string, trying every known date / time format.
		/// </summary>
		/// <param name="dateString">A String you want to represent as a date.</param>
		public SyndicationDate(System.String dateString)
			: this(ParseDate(dateString))
		{
		}

        /// <summary> Constructor.
        /// <p>Constructs the date object with the date constructed from the milliseconds</p>
        /// </summary>
        /// <param name="date">A long (milliseconds)</param>
        public SyndicationDate(long date)
        {
            // The long is milliseconds since 1970-01-01 UTC; the result is stored as local time.
            var converter = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            converter = converter.AddMilliseconds(date);
            this.date = converter.ToLocalTime();
        }
		
		/// <summary> Constructor.
		/// 
		/// Parses the passed-in string using the specified date format string
		/// </summary>
		/// <param name="dateString">A String you want to represent as a date.</param>
        /// <param name="dateFormat">The format for the dateString</param>
        public SyndicationDate(System.String dateString, System.String dateFormat)
            : this(ParseDateWithFormats(dateString, new System.String[] { dateFormat }, false))
		{
		}
		
		/// <returns> A String representation of the date in the US date format.
		/// </returns>
		public override System.String ToString()
		{
			return Format(UsDateFormat);
		}
		
		/// <summary> Formats this Date using the specified format.
		/// </summary>
		/// <returns> A String representing the date.
		/// </returns>
		public System.String Format(System.String dateFormat)
		{
			return FormatDate(GetDateTime(), dateFormat);
		}

		public System.DateTime GetDateTime()
		{
			return date;
		}
		
		/// <summary>Returns the moment in time, represented by this date, in milliseconds since 1970 (UTC).</summary>
		public System.Int64 GetUtcUnixMilliseconds()
		{
			var converter = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			// ToUniversalTime treats an Unspecified date as local; the cast drops any fraction of
			// a millisecond.
			return (long)(GetDateTime().ToUniversalTime() - converter).TotalMilliseconds;
		}

		public System.Int64 GetUnixMilliseconds()
		{
			var converter = new System.DateTime(1970, 1, 1, 0, 0, 0);
			// The epoch here has no kind, so the stored wall-clock value is measured with no time
			// zone conversion.
			return (long)(GetDateTime() - converter).TotalMilliseconds;
		}

        /// <summary> Formats this Date using the specified GMT date format.
        /// </summary>
        /// <returns> A String representing the GMT representation of this date.
        /// </returns>
        public System.String FormatUtc(System.String dateFormatGMT)
        {
			return FormatDate(GetDateTime().ToUniversalTime(), dateFormatGMT);
        }

        public int GetOffsetHours()
        {
            return GetOffsetHoursFor(GetDateTime());
        }

        public System.String GetOffsetString()
        {
            // Built from whole hours only, so minutes are always written as ":00".
            var curTimeZone = GetOffsetHours();
            System.String zoneString;
            if (curTimeZone <= 0)
            {
                zoneString = (-curTimeZone).ToString() ?? "";
            } 
            else
            {
                zoneString =( curTimeZone).ToString()  ?? "";
            }
            
            // Pads to two digits, e.g. -5 gives "-05:00", -10 gives "-10:00", 0 gives "+00:00" and
            // 12 gives "+12:00".
            if (curTimeZone <= - 10)
            {
                return "-" + zoneString + ":00";
            }
            else if (curTimeZone < 0)
            {
                return "-0" + zoneString + ":00";
            }
            else if (curTimeZone < 10)
            {
                return "+0" + zoneString + ":00";
            }
            else
            {
                return "+" + zoneString + ":00";
            }
        }

		public int GetDay() 
		{
			return GetDateTime().Day;
        }

		public int GetDayOfWeek() 
		{
			// Cast from System.DayOfWeek, so Sunday is 0 and Saturday is 6.
			return (int)GetDateTime().DayOfWeek;
        }

		public int GetDayOfYear() 
		{
			return GetDateTime().DayOfYear;
        }

        public int GetHour()
        {
            return GetDateTime().Hour;
        }

        public int GetHourOfDay()
        {
            // Same value as GetHour: the 24-hour hour.
            return GetDateTime().Hour;
        }

        public int GetMillisecond()
        {
            return GetDateTime().Millisecond;
        }

        public int GetMinute()
        {
            return GetDateTime().Minute;
        }

        public int GetMonth()
        {
            return GetDateTime().Month;
        }

        public int GetSecond()
        {
            return GetDateTime().Second;
        }

        public int GetYear()
        {
            return GetDateTime().Year;
        }

        public SyndicationDate AddDays(int offset)
        {
            // Each Add method changes this instance and returns it, so calls can be chained.
            date = date.AddDays((double)offset);
            return this;
        }

        public SyndicationDate AddHours(int offset)
        {
            date = date.AddHours((double)offset);
            return this;
        }

        public SyndicationDate AddMilliseconds(System.Int64 offset)
        {
            date = date.AddMilliseconds((double)offset);
            return this;
        }

        public SyndicationDate AddMinutes(int offset)
        {
            date = date.AddMinutes((double)offset);
            return this;
        }
        
        public SyndicationDate AddMonths(int offset)
        {
            // DateTime.AddMonths clamps to the month's last day, so January 31 plus one month
            // gives the end of February.
            date = date.AddMonths(offset);
            return this;
        }
        
        public SyndicationDate AddSeconds(int offset)
        {
            date = date.AddSeconds((double)offset);
            return this;
        }
        
        public SyndicationDate AddYears(int offset)
        {
            date = date.AddYears(offset);
            return this;
        }
        
        public int CompareTo2(SyndicationDate compareWith)
        {
			// DateTime.CompareTo compares ticks only, so a local and a UTC date with equal ticks
			// compare as equal.
			return GetDateTime().CompareTo(compareWith.GetDateTime());
        }

        /// <summary>
        /// ParseExact accepts a string that matches any entry; the repeated RFC layouts differ only
        /// in the offset specifier (zzz, zz or z), so offsets written with different precision
        /// parse.
        /// </summary>
        public static System.String[] DateFormats = { 
                    RfcShortYearFormat, RfcDateFormat,
                    RfcShortDateNoDayFormat, RfcDateNoDayFormat,
                    UsDateFormat,
                    "ddd, d MMM yy HH:mm:ss zz", "ddd, d MMM yyyy HH:mm:ss zz",
                    "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz",
                    "ddd, d MMM yy HH:mm:ss z", "ddd, d MMM yyyy HH:mm:ss z",
                    "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                    "dddd, MMMM dd, yyyy h:mm:ss tt",
                    "dddd, MMMM dd yyyy h:mm tt",
                    "R", // Sun, 05 Jan 2003 16:48:18 GMT
                    "s", //2003-01-05T15:08:25 
                    "U", //Monday, March 03, 2003 2:26:08 PM
                    "u", //2003-03-06 20:08:41Z 
                    "G", // 3/3/2003 2:25:25 PM
                    "g", // 3/3/2003 2:26 PM
                    "F", // Monday, March 03, 2003 2:26:27 PM
                    "f", // Monday, March 03, 2003 2:27 PM
                    "yyMMddHHmmssZ",
                    "yyyyMMddHHmmssZ",
                    "yyMMddHHmmsszzzz",
                    "yyyyMMddHHmmsszzzz",
                    "yyyyMMddHHmmssffff",
                    DashDateFormat // English Date Format
                };


        /// <summary>
        /// en-US names and patterns are used for all parsing and formatting here, whatever the
        /// machine's culture.
        /// </summary>
        private static System.Globalization.DateTimeFormatInfo defaultFormat = new System.Globalization.CultureInfo("en-US").DateTimeFormat;

        /// <summary>
        /// Zero ticks, the value default(DateTime) also has; IsDefDate uses it to spot an unset
        /// date.
        /// </summary>
        private static System.DateTime defDate = new System.DateTime(0);

	}

    /// <summary>
    /// Static helpers for building ids and for joining author names with e-mail domains.
    /// </summary>
    internal sealed class IdGenerator
    {

        public static System.String CreateId(SecurityProvider caller)
        {
            // Passes 6 as idSize.
            return CreateIdOfLength(caller, 6);
        }

        public static System.String CreateIdOfLength(SecurityProvider caller, int idSize)
        {
            // Mixes the current time with the caller's hash code and the hash code of a fresh
            // object.
            long tempLong = SystemUtils.GetUnixTimeMillis() + caller.GetHashCode() + new object().GetHashCode();
            var tempBytes = StringHelper.FromHexString(caller.GetHashCode().ToString() + tempLong.ToString());
            // The bytes are encoded with idSize first and then with 8 before being turned into
            // text.
            return StringHelper.ToText(StringHelper.Encode(8, StringHelper.Encode(idSize, tempBytes)));
        }

        /// <summary> Appends the domain part of the e-mail address ("@" and what follows)
        /// to the author name when the author holds no "@" yet. An address given in
        /// angle brackets is taken from inside them.
        /// </summary>
        public static System.String NormalizeKey(System.String author, System.String email)
        {
            // 1st, find out if there is an angle bracket we ignore everything before it.
            if (email.IndexOf('<') >= 0)
            {
                // Everything before the first '<' is dropped; without a matching '>' after it, the
                // rest of the string is kept.
                var beginning = email.IndexOf('<') + 1;
                if (beginning > 0)
                {
                    var ending = email.IndexOf('>', beginning);
                    if (ending > beginning)
                    {
                        email = StringHelper.Substring(email, beginning, ending);
                    }
                    else
                    {
                        email = StringHelper.Substring(email, beginning);
                    }
                }
            }


            // An author that already holds '@' is returned unchanged.
            if (author.IndexOf('@') < 0)
            {
                var at = email.IndexOf('@');
                // From the '@' on is kept, e.g. author "bob" with email "x@y" becomes "bob@y"; an
                // email with no '@' is appended with "@" put in front.
                if (at > 0)
                {
                    email = StringHelper.Substring(email, at);
                }
                else
                {
                    email = "@" + email;
                }
                // avoids appending the address again when the author already holds it
                if (author.IndexOf(email, System.StringComparison.Ordinal) < 0)
                {
                    author += email;
                }
            }
            return author;
        }
    }
}
