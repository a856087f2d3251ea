namespace Ixvazo {
	using System;
	using System.Collections;

	/// <summary>
	/// An RSS feed.  The feed is read from a URL or a file, parsed into the
	/// channel, its items and the document attributes, and can be rendered back
	/// to XML, saved to a file or posted to a URL.
	/// <br/><br/>
	/// Properties of the channel and of the items are addressed by a path with
	/// a forward slash ("/") and optionally an attribute after a "@", for example
	/// "title", "channel/title", "item[1]/link" or "category@domain".
	/// </summary>
	internal sealed class RssFeed : HttpRequestClient, IFieldSink, ICommandReceiver {
		//========================================================================
        // PUBLIC STATIC FINAL VARIABLES
		//========================================================================
		/// <summary>
		/// An error occurred during the execution of this component.
		/// </summary>
		public const int ErrorFormat = 230;
	
		public const int ErrorAlternate = 231;
	
		/// <summary>
		/// An index is out of range.
		/// </summary>
		public const int ErrorIndexRange = 232;
	
		/// <summary>
		/// A request for a property that doesn't exist was made.
		/// </summary>
		public const int ErrorInvalidProperty = 233;
	
		/// <summary>
		/// Version not supported exception value.
		/// </summary>
		private const int UnsupportedVersionCode = 230;
	
		/// <summary>
		/// Prefix stripped from the content before parsing.
		/// </summary>
		private const string ContentPrefix = "ȹƇƑ";

		private const int SourceNone = 0;
		private const int SourceUrl = 1;
		private const int SourceFile = 2;

		public const int KindNone2 = 0;
		public const int KindOptional = 1;
		public const int KindRequired = 2;
		public const int KindWide = 4;

		private const int VersionNone = 0;
		private const int Version091 = 1;
		private const int Version092 = 2;
		private const int Version20 = 3;
	
		/// <summary>
		/// Textual form of each supported version.
		/// </summary>
		private static string[] versionNames;
	
		/// <summary>
		/// Flags for each version supported.
		/// </summary>
		private static int[] versionFlags;
	
		/// <summary>
		/// Occurrence bounds for each channel tag.
		/// </summary>
		private static System.Collections.Hashtable channelRules;

		private static System.Collections.Hashtable channelAttributeRules;
	
		private static System.Collections.Hashtable legacyRules;
	
		/// <summary>
		/// Occurrence bounds for each item tag.
		/// </summary>
		private static System.Collections.Hashtable itemRules;
		
	
		//=========================================================================
		// PROPRIETARY DATA
		//=========================================================================
		/// <summary>
		/// The RSS version as an index into the version names.
		/// </summary>
		private int version;
	
		/// <summary>
		/// Version, attributes or items have changed, rebuild the content.
		/// </summary>
		private bool changed = false;
	
		/// <summary>
		/// XML parser.
		/// </summary>
		private XmlStreamParser parser = null;
	
		/// <summary>
		/// Client used to read and write settings.
		/// </summary>
	    private OpmlReader opmlReader = null;
	
		/// <summary>
		/// Receiver of the events of this component.
		/// </summary>
		private IRecordRelay relay = null;
	
		/// <summary>
		/// Value format.
		/// </summary>
		public int ValueFormat;
	
		/// <summary>
		/// Value format - date64.
		/// </summary>
		public const int ReadModeFirst = 0;
	
		/// <summary>
		/// Value format - rfc822.
		/// </summary>
		public const int ReadModeSecond = 1;
	
		static RssFeed() {
			versionNames = new string[] {"", "0.91", "0.92", HttpRequestClient.Version20String};
			versionFlags = new int[] {0, 1, 2, 4};
			
			channelRules = new System.Collections.Hashtable();
			channelAttributeRules = new System.Collections.Hashtable();
			legacyRules = new System.Collections.Hashtable();

			// building bounds for RSS v 2.0
			DictionaryHelper.SetValue((IDictionary)channelRules, "title", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "link", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "description", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "language", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "copyright", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "managingEditor", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "webMaster", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "pubDate", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "lastBuildDate", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "docs", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "ttl", new FieldRule(4, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "generator", new FieldRule(4, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "rating", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "skipHours", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "skipDays", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "category", new FieldRule(4, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "cloud", new FieldRule(2, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "image/description", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "image/url", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "image/title", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "image/link", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "image/width", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "image/height", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)channelRules, "textInput/title", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "textInput/description", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "textInput/name", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)channelRules, "textInput/link", new FieldRule(1, 1));

			itemRules = new System.Collections.Hashtable();

			DictionaryHelper.SetValue((IDictionary)itemRules, "title", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)itemRules, "description", new FieldRule(1, 1));
			DictionaryHelper.SetValue((IDictionary)itemRules, "link", new FieldRule(1, 0));
			DictionaryHelper.SetValue((IDictionary)itemRules, "author", new FieldRule(4, 0));
			DictionaryHelper.SetValue((IDictionary)itemRules, "comments", new FieldRule(4, 0));
			DictionaryHelper.SetValue((IDictionary)itemRules, "pubDate", new FieldRule(4, 0));
			DictionaryHelper.SetValue((IDictionary)itemRules, "source", new FieldRule(2, 0));
			DictionaryHelper.SetValue((IDictionary)itemRules, "category", new FieldRule(2, 0));
			DictionaryHelper.SetValue((IDictionary)itemRules, "guid", new FieldRule(4, 0));
			DictionaryHelper.SetValue((IDictionary)itemRules, "enclosure", new FieldRule(2, 0));
        }
        
        /// <summary>
		/// Channel properties.
		/// </summary>
		private RssChannel channel = new RssChannel();
		/// <summary>
		/// Storage for document attribute tags.
		/// </summary>
		private ObjectList documentAttributes = new ObjectList();
	
		/// <summary>
		/// Item/Article properties.
		/// </summary>
		private ObjectList items = new ObjectList();
	
		/// <summary>
		/// Item limit.
		/// </summary>
		private int maxItems = -1;
	
		/// <summary>
		/// Additional '&lt;?' prolog tags as found in the content buffer.
		/// </summary>
		private string xmlProlog = "";
	
		/// <summary>
		/// Byte content of the RSS feed.
		/// </summary>
		private byte[] content = SecurityProvider.EmptyBytes;
	
		/// <summary>
		/// Configuration - Check for bad content-type.
		/// </summary>
		private bool checkContentType = true;
	
		//========================================================================
		// CONSTRUCTORS AND CLEANUP.
		//========================================================================
		/// <summary>
		/// Initializes a new instance of the RssFeed class.
		/// </summary>
		public RssFeed(object owner, object context): base(owner, context) {
            if (owner is IRecordRelay) {
                relay = (IRecordRelay)owner;
            }
			SetTransferLimit(0);
			parser = new XmlStreamParser(this, context);
            ByteEncoding.SetCharset("UTF-8");
			
			opmlReader = new OpmlReader(this, context);

			try {
				Reset();
			} catch(PgpException) {}
		}
	
		/// <summary>
		/// Releases the resources used by this instance.
		/// </summary>
		/// <param name="disposing"> If true, managed resources will be explicitly
		///        released as well.  Otherwise, only unmanaged resources are released.
		/// </param>
		public override void DisposeManaged(bool disposing) {
			// Dispose of the parser.
			if(parser != null) {
				parser.Dispose();
			}
		
			// Dispose of the settings client.
			if(opmlReader != null) {
				opmlReader.Dispose();
			}
			
			base.DisposeManaged(disposing);
		}
	
		//========================================================================
		// PUBLIC METHODS
		//========================================================================
		//=========================================================================
		/// <summary>
		/// Sets the RSS content from a string and parses it.
		/// </summary>
		/// <param name="text">RSS content.</param>
		//=========================================================================
        public void ApplyConfig(string text) {
            // Store the content as an array of bytes rather than a string
            content = StringHelper.GetBytes(text);
			ParseContent();
        }
	
		//=========================================================================
		/// <summary>
		/// Returns a current XML representation of the feed in a string.
		/// </summary>
		/// <returns> RSS representation of the current feed.</returns>
		//=========================================================================
        public string GetPostDataAfterNegotiate() {
		    if (HasChanges()) {
				try {
					RenderFeed();
				} catch(PgpException error) {
					content = StringHelper.GetBytes(error.GetErrorMessage());
				}
			}
            return ByteEncoding.Decode(content);
        }

		/// <summary>
		/// Specifies whether the underlying values have changed.
		/// </summary>
		/// <returns>True if changed, otherwise false.</returns>
		private bool HasChanges() {
			// Other aspects of the RSS can also require that the cache be rebuilt.
			if(changed) {
				return true;
			}
		
			// Iterate through each item verifying that it has not been updated.
			for(int m=0; m < items.GetCount(); m++) {
				if(GetItem(m).isDirty==true) {
					return true;
				}
			}
			return false;
		}
	
		//=========================================================================
		/// <summary>
		/// Set the output version of the RSS document.
		/// </summary>
		/// <param name="value"> New RSS version to use.</param>
		//=========================================================================
		public void SetVersion(int value) {
			// Make sure the version is allowed.
			if(value < 0 || value > 3) {
				throw new PgpException(RssFeed.ErrorFormat, "Invalid RSS version.");
			}
		
			// Otherwise change the version.
			version = value;
			changed = true;
		}
	
		//=========================================================================
		/// <summary>
		/// Get the version of the RSS document.
		/// </summary>
		/// <returns> Current version of RSS feed.</returns>
		//=========================================================================
		public int GetActiveThread() {
			return version;
		}
	
		//=========================================================================
		/// <summary>
		/// Get the document attribute at the specified index.
		/// </summary>
		/// <param name="index">Index of attribute.</param>
		/// <returns>Attribute at the specified index.</returns>
		//=========================================================================
		public XmlNamespace GetAttribute(int index) {
			IntToString(index);
			return (XmlNamespace)documentAttributes.Get(index);
		}
	
		//=========================================================================
		/// <summary>
		/// Verifies an index against the maximum index for these attributes.
		/// </summary>
		/// <param name="index">Index to check.</param>
		//=========================================================================
		internal void IntToString(int index) {
			if(index < 0 || index >= documentAttributes.GetCount()) {
				throw new PgpException(232, "Invalid array index.");
			}
			if(documentAttributes.Get(index) == null) {
				documentAttributes.Set(new XmlNamespace(), index);
			}
		}
	
		//=========================================================================
		/// <summary>
		/// Returns the document attributes list.
		/// </summary>
		/// <returns>List of attributes.</returns>
		//=========================================================================
		public ObjectList GetResponseState() {
			return documentAttributes;
		}
	
		//=========================================================================
		/// <summary>
		/// Returns the channel properties of this component.
		/// </summary>
		/// <returns>channel RSS tag contents.</returns>
		//=========================================================================
		public RssChannel GetLocalPath() {
			return channel;
		}

		//=========================================================================
		/// <summary>
		/// Sets the channel properties of this component.
		/// </summary>
		/// <param name="value">New channel.</param>
		//=========================================================================
		public void SetChannel(RssChannel value) {
			this.channel = value;
		}
	
		//=========================================================================
		/// <summary>
		/// Returns the list of items.
		/// </summary>
		/// <returns>Items.</returns>
		//=========================================================================
		public ObjectList GetAbsoluteTimeout() {
			return items;
		}
	
		//=========================================================================
		/// <summary>
		/// Gives the count of how many items exist.
		/// </summary>
		/// <returns>Count of items.</returns>
		//=========================================================================
		public int IsReady() {
			return items.GetCount();
		}
	
		//=========================================================================
		/// <summary>
		/// Verifies an item index against the maximum index for items.
		/// </summary>
		/// <param name="index">Index to check.</param>
		//=========================================================================
		private void CheckItemIndex(int index) {
			if(index < 0 || index >= items.GetCount()) {
				throw new PgpException(232, "Invalid array index.");
			}
		}
	
		//=========================================================================
		/// <summary>
		/// Returns the item at a specified index.
		/// </summary>
		/// <param name="index">Index of the requested item.</param>
		/// <returns>Item at the specified index.</returns>
		//=========================================================================
		private FeedItem GetItem(int index) {
			// Verify index.
			CheckItemIndex(index);
			// Return item at specified index.
			return (FeedItem)items.Get(index);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets format of each value.
		/// </summary>
		/// <param name="value">Value format.</param>
		//=========================================================================
		public void SetValueFormat(int value) {
			if(value == 0 || value == 1) {
				ValueFormat = value;
			} else {
				throw new PgpException(202, "Invalid value for ValueFormat.");
			}
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the format of each value.
		/// </summary>
		/// <returns>Value format.</returns>
		//=========================================================================
		public int GetState() {
			return ValueFormat;
		}
		
		//=========================================================================
		/// <summary>
		/// Gets or sets configuration values.
		/// </summary>
		/// <param name="property">Configuration setting.</param>
	    /// <returns>The value when queried, otherwise an empty string.</returns>
		//=========================================================================
		protected internal override string ApplyConfigProperty(ConfigProperty property) {
            if (property.IsNamed("ValueFormat"))
                if (property.IsValueless())
                    return GetState().ToString();
                else
                    SetValueFormat(property.GetIntValue());
            else if (property.IsNamed("GetPropertyCount"))
                return GetPropertyCount(property.GetRawValue());
            else if ( property.IsNamed("MaxItems")) {
                if (property.IsValueless())
                    return maxItems.ToString();
                else
                    maxItems = property.GetIntValue();
            }
            else if ( property.IsNamed("XMLProlog")) {
                if (property.IsValueless())
                    return xmlProlog;
                else
                {
                    xmlProlog = property.GetRawValue();
                    changed = true;
                }
            }
            else if ( property.IsNamed("ItemAdditionalData") && !property.IsValueless()) {
                int i = property.GetIndex();
                if (i >= 0 && i < items.GetCount())
                    ((FeedItem)items.Get(i)).SetTrailer(property.GetRawValue());
            }
            else if ( property.IsNamed("CheckContentType")) {
                if (property.IsValueless())
                    return (checkContentType).ToString();
                else
                    checkContentType = property.GetBooleanValue();
            }
            else return base.ApplyConfigProperty(property);

			return "";
		}
	
		//=========================================================================
		/// <summary>
		/// Counts the tags of a given name under a tag group.
		/// </summary>
		/// <param name="path">Property path.</param>
		/// <returns>Number of matching tags.</returns>
		//=========================================================================
		private string GetPropertyCount(string path) {
			string[] parts = SplitPropertyPath(path);
			return ResolveNode(parts[0]).CountChildrenNamed(parts[1]);
		}

		private string[] SplitPropertyPath(string path) {
			string[] result = new string[3];
		
			// determine if this is a valid property request
			int n = path.IndexOf("/", StringComparison.Ordinal);
			if(n <= 0) { // request for "channel" properties
				result[0] = "channel";
				n = 0; // in-case properties are requested
			} else if(n > 0) { // request for non-channel properties
				result[0] = path.Substring(0, n);
				path = path.Substring(n+1);
			}
		
			n = path.IndexOf("@", StringComparison.Ordinal);
			if(n < 0) {
				result[1] = path; // found only the tag, with no attribute
				result[2] = "";
			} else {
				result[1] = path.Substring(0, n);
				result[2] = path.Substring(n+1);
			}
	
			return result;
		}

		//=========================================================================
		/// <summary>
		/// Returns the value of a property for an RSS entity.  The property is specified
		/// as a path with a forward slash ("/") using the property name and possibly the
		/// property's attribute after a "@".  For example:
		/// <pre>
		///      channel/title         - the title property of the channel.
		///      title                 - the same as channel/title.
		///      item[10]/link         - the link of the tenth item.  The index
		///                              is one-based and must appear in square brackets.
		///      category@domain       - the domain attribute of the channel category.
		/// </pre>
		/// Paths beginning with "image" or "textInput" refer to the channel.
		/// </summary>
		/// <param name="path">Property to retrieve.</param>
		/// <returns>Property value.</returns>
		//=========================================================================
		public string GetField(string path) {
			// copying leading 'image' or 'textinput' to channel designation
			if(path.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("image", System.StringComparison.Ordinal) ||
				path.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("textinput", System.StringComparison.Ordinal)) {
				path = "channel/" + path;
			}
			string[] parts = SplitPropertyPath(path);
		
			// retrieving the tag for this item
			FeedNode node = ResolveNode(parts[0]).FindChild(parts[1]);
			// verifying that we have content
			if(node == null) {
				throw new PgpException(ErrorInvalidProperty, "Invalid property name (" + path + ").");
			}
		
			// and if an attribute has been requested
			if(parts[2].Length > 0) {
				string attval = node.GetAttribute(parts[2]);
				if(attval == null) {
					throw new PgpException(ErrorInvalidProperty, "Invalid attribute name (" + path + ").");
				}
				return attval;
			}
		
			return node.GetText();
		}
	
		//=========================================================================
		/// <summary>
		/// Sets a value of a property for an RSS tag; by default this value is 
		/// the tag's data.  The property is specified as a path with a forward slash 
		/// ("/") using the property name and possibly the property's attribute after
		/// a "@", as in GetField.  For example:
		/// <pre>
		///    item[1]/author          - Data="Some Writer"
		///    item[1]/link            - Data="http://feed.example/blog/post-one"
		///    channel/title           - Data="Post One."
		/// </pre>
		/// </summary>
		/// <param name="path">Property to set.</param>
		/// <param name="value">New value.</param>
		//=========================================================================
		public void SetField(string path, string value) {
			// copying leading 'image' or 'textinput' to channel designation
			if(path.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("image", System.StringComparison.Ordinal) ||
				path.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("textinput", System.StringComparison.Ordinal)) {
				path = "channel/" + path;
			}

			string[] parts = SplitPropertyPath(path);
			// retrieving the tag for this item
			FeedNode owner = ResolveNode(parts[0]);
			FeedNode node = owner.FindChild(parts[1]);

			// verifying that we have content
			if(node == null) {
				throw new PgpException(ErrorInvalidProperty, "Invalid property name (" + path + ").");
			}
		
			// and if an attribute has been requested
			if(parts[2].Length > 0) {
				node.SetAttribute(parts[2], value);
			} else {
				// otherwise no attribute and a tad easier to set
				node.SetText(value);
			}
			// an edited item is rendered again instead of from its cached XML
			owner.isDirty = true;
			changed = true;
		}
	
		//=========================================================================
		/// <summary>
		/// Retrieves the feed content over HTTP.
		/// </summary>
		/// <param name="url">Address of RSS.</param>
		//=========================================================================
		public void GetLength(string url) {
            Get(url);

            content = StringHelper.Copy(GetResponseBytes());
		}
	
		//=========================================================================
		/// <summary>
		/// Sends the current feed with an HTTP PUT request and keeps the response.
		/// </summary>
		/// <param name="url">Address to send the RSS to.</param>
		//=========================================================================
		public override void Put(string url) {
			SetPostData(ByteEncoding.GetBytes(GetPostDataAfterNegotiate()));
            base.Put(url);

            content = StringHelper.Copy(GetResponseBytes());
        }

		//=========================================================================
		/// <summary>
		/// Parses an RSS from remote URL.
		/// </summary>
		/// <param name="url">Address of RSS.</param>
		//=========================================================================
		public void ParseLong(string url) {
			GetLength(url);
		
			// Atom feeds are not supported.
			if(checkContentType && StringHelper.EqualsIgnoreCase(GetReturnedContentType(), "application/atom+xml")) {
				throw new PgpException(UnsupportedVersionCode, "Cannot parse Atom data.");
			}
		
			ParseContent();
		}
	
		//=========================================================================
		/// <summary>
		/// Adds a new item with a title at the start of the feed.
		/// </summary>
		/// <param name="title"> Title of the item.
		/// </param>
		//=========================================================================
		public void SetServerCaKey(string title) {
			InsertItem(0, title, "", "");
		}

		//=========================================================================
		/// <summary>
		/// Adds a new item at the start of the feed.  See InsertItem for inserting
		/// an item in the middle of a feed.
		/// </summary>
		/// <param name="title"> Title of the item.
		/// </param>
		/// <param name="url"> URL of the item.
		/// </param>
		/// <param name="description"> Description for the item.
		/// </param>
		//=========================================================================
		public void AddItemWithFields(string title, string url, string description) {
			InsertItem(0, title, url, description);
		}

		//=========================================================================
		/// <summary>
		/// Inserts a new item into the feed.
		/// </summary>
		/// <param name="i"> Item index as desired within the feed.
		/// </param>
		/// <param name="title"> Title of the item.
		/// </param>
		/// <param name="url"> URL of the item.
		/// </param>
		/// <param name="description"> Description for the item.
		/// </param>
		//=========================================================================
		public void InsertItem(int i, string title, string url, string description) {
			// Verify the insertion index is valid.
			if(i < 0 || (IsReady() > 0 && i >= IsReady())) {
				throw new PgpException(202, "Index must be between 0 and ItemCount.");
			}
		
			// Insert the item.
			items.InsertAt(new FeedItem(title, url, description), i);
		
			// Indicate properties have changed.
			changed = true;
		}
	
		//=========================================================================
		/// <summary>
		/// Deletes an item from the feed.
		/// </summary>
		/// <param name="i"> Index of the item to be deleted.
		/// </param>
		//=========================================================================
		public void RemoveItem(int i) {
			// Verify the index is valid.
			CheckItemIndex(i);
		
			// Remove the item.
			items.RemoveIndex(i);
		
			// Indicate properties have changed.
			changed = true;
		}

		//=========================================================================
		/// <summary>
		/// Adds an attribute to the RSS document.
		/// </summary>
		/// <param name="name"> Name of the attribute.
		/// </param>
		/// <param name="value"> Value of the attribute.
		/// </param>
		//=========================================================================
		public void AddAttribute(string name, string value) {
			documentAttributes.Add(new XmlNamespace(value, name));
			changed = true;
		}

		//=========================================================================
		/// <summary>
		/// Finds an attribute by name.
		/// </summary>
		/// <param name="name"> Name of attribute.</param>
		/// <returns> Index of attribute in array.</returns>
		//=========================================================================
		internal int PassThrough(string name) {
			for(int m = 0; m < documentAttributes.GetCount(); m++) {
				if(GetAttribute(m).GetPrefix().Equals(name)) {
					return m;
				}
			}
			return -1;
		}
	
		//=========================================================================
		/// <summary>
		/// Allows for configuration of RSS attributes without overwriting the
		/// RSS version attribute.
		/// </summary>
		/// <param name="name">Name of attribute to set.</param>
		/// <param name="value">Value of attribute.</param>
		//=========================================================================
		public void SetAttribute(string name, string value) {
			if(name.Length == 0) {
				GetAttribute(0).SetValue(value);
			} else {
				int i = 0;
				if((i = PassThrough(name)) >= 0) {
					GetAttribute(i).SetValue(value);
				} else {
					AddAttribute(name, value);
				}
			}
			changed = true;
		}
	
		//=========================================================================
		/// <summary>
		/// Resets all the properties to the defaults, including the document
		/// attributes.
		/// </summary>
		//=========================================================================
		public override void Reset() {
			channel.Reset();
			items.Clear();
			content = SecurityProvider.EmptyBytes;
			version = 3; // RSS 2.0 by default
			documentAttributes.Clear();
			parser.CloseTagNode();
			parser.SetBuildDom(true);
			xmlProlog = "";
			changed = false;
            SetValueFormat(0);
            opmlReader.GetConfiguration();
		}
	
		//=========================================================================
		/// <summary>
		/// Reads a value through the settings client.
		/// </summary>
		/// <param name="name">Name of the value.</param>
		//=========================================================================
		public string ReadSetting(string name) {
			return opmlReader.GetValue(name);
		}
	
		//=========================================================================
		/// <summary>
		/// Writes a value through the settings client.
		/// </summary>
		/// <param name="value">Value to apply.</param>
		//=========================================================================
		public void WriteSetting(string value) {
			opmlReader.ApplyConfig(value);
		}
	
		//=========================================================================
		/// <summary>
		/// Receives an RSS from local disk file.
		/// </summary>
		/// <param name="file">Local file containing RSS.</param>
		//=========================================================================
		public void LoadFile(string file) {
			var data = new ByteBuffer2();
		    ByteStream2 stream = null;
			try {
				stream = (ByteStream2)(System.IO.Stream)new DecodingStream(new FileInputStream(file));
				var chunk = new byte[SecurityProvider.FlagSmallest];
				var read = 0;
				while((read = stream.Read(chunk, 0, chunk.Length)) > 0) {
					data.Append(chunk, 0, read);
				}
			} catch(System.IO.IOException) {
				throw new PgpException(305, "Can't read file \"" + file + "\".");
			} finally {
				if(stream != null) {
					try { stream.ou(); }
					catch(System.IO.IOException) { }
				}
			}
			content = data.ToByteArray();
			ParseContent();
		}
	
		//=========================================================================
		/// <summary>
		/// Saves RSS to a local disk file.
		/// </summary>
		/// <param name="file">File to create containing RSS.</param>
		//=========================================================================
		public void SaveFile(string file) {
			ByteStream2 stream = null;
			try {
				stream = (ByteStream2)(System.IO.Stream)new BufferedStream(new FileOutputStream(file));
				stream.kG(ByteEncoding.GetBytes(GetPostDataAfterNegotiate()));
			} catch(System.IO.IOException) {
				throw new PgpException(304, "Can't write to file \"" + file +"\".");
			} finally {
				if(stream != null) {
					try { stream.ou(); }
					catch(System.IO.IOException) { }
				}
			}
		}

		//=========================================================================
		/// <summary>
		/// Determines the grouping of tags based on a tag name provided in a path.
		/// </summary>
		/// <param name="path">Name of tag.</param>
		/// <returns>Channel or item tag group.</returns>
		//=========================================================================
		private FeedNode ResolveNode(string path) {
			if(StringHelper.EqualsIgnoreCase(path, "channel")) {
				return channel;
			} else if(!path.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("item", System.StringComparison.Ordinal)) {
				throw new PgpException(ErrorInvalidProperty, "Invalid property name (" + path + ").");
			}
		
			int n = -1;

			// now quickly extract the index, as we know it's "item"
			if(path.Length > 4) {
				if(path[4] != '[') {
					throw new PgpException(ErrorInvalidProperty, "Invalid property name (" + path + ").");
				}
				n = path.IndexOf("]", 4, StringComparison.Ordinal);
			}
		
			if(n > -1) {
				n = Int32.Parse(StringHelper.Substring(path, 5, n));
				n = n - 1; // item[1] is index 0
			} else {
				throw new PgpException(232, "Invalid array index.");
			}

			return (FeedNode)items.Get(n);
		}
	
		//=========================================================================
		// PRIVATE METHODS
		//=========================================================================
		//=========================================================================
		/// <summary>
		/// Renders the feed as XML and stores it as the current content.
		/// </summary>
		//=========================================================================
		private void RenderFeed() {
			string attributes = (version == 0) ? "" : ("version=\"" + versionNames[version] + "\"");
		
			// default generator
			if(channel.GetGenerator().Equals("")) {
				channel.GetAttribute("IPWorks Version 7.0 RSS Component");
			}
			
			// buffer to allow for dynamic growth
			var result = new TextBuffer2();
		
			// add the prolog if none exist.
			if(xmlProlog != null && xmlProlog.Length > 0) {
				result.AppendText(xmlProlog);
				if(!xmlProlog.EndsWith("\r\n", StringComparison.Ordinal)) {
					result.AppendText("\r\n");
				}
			} else {
				result.AppendText("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
			}
		
			// opening tag with all the attributes
			result.AppendText("<rss " + attributes);
			for(int m = 0; m < documentAttributes.GetCount(); m++) {
				XmlNamespace attribute = GetAttribute(m);
				result.AppendText(" xmlns");
				if(attribute.GetPrefix().Length > 0) {
					result.AppendText(":");
					result.AppendText(attribute.GetPrefix());
				}
				result.AppendText("=\"");
				result.AppendText(attribute.GetValue()); result.AppendText("\"");
			}
			result.AppendText(">\r\n"); // give it a nice new line
		
		
			// generating each of the tags based on the content
			channel.WriteOpenTag(result);
			channel.WriteContent(result);
			channel.WriteImage(result);
			channel.WriteTextInput(result);
		
			// generating all the items
			for(int m = 0; m < items.GetCount(); m++) {
			    if(GetItem(m).isDirty) {
					((FeedNode)items.Get(m)).SetEscapeMode(GetState());
					((FeedNode)items.Get(m)).WriteTo(result);
				} else {
					result.AppendText(GetItem(m).GetElementName());
				}
				
			}

			// finishing by closing the channel.
			channel.WriteCloseTag(result);
			result.AppendText("</rss>");

	        // storing the rendered text as the content.
            content = StringHelper.GetBytes(result.ToText());

			changed = false;
		}
	
		//=========================================================================
		/// <summary>
		/// Parses the RSS content into the channel, items and attributes.
		/// </summary>
		//=========================================================================
		private void ParseContent() {
			// preliminary scan to pick up any encoding info
			var buffer = ByteEncoding.Decode(content);
	    	int prologStart = buffer.IndexOf("<?xml", StringComparison.Ordinal);
	    	int i = buffer.IndexOf("encoding=\"", StringComparison.Ordinal);
	    	i = (i > 0) ? i + 10 : i;
	    	if(prologStart >= 0 && i > 0 && i < buffer.IndexOf(">", prologStart, StringComparison.Ordinal)) {
		    	string encoding = StringHelper.Substring(buffer, i, buffer.IndexOf("\"", i, StringComparison.Ordinal));
		    	ByteEncoding.SetCharset(encoding);
		    	buffer = ByteEncoding.Decode(content);
			}
            // keep the content across the reset
            var saved = StringHelper.Copy(content);
	    	Reset();
	    	content = saved;
        
			if(buffer != null && buffer.Length > 0) {
				if (buffer.StartsWith(RssFeed.ContentPrefix, System.StringComparison.Ordinal))
					buffer = StringHelper.Substring(buffer, RssFeed.ContentPrefix.Length);
				parser.WriteRaw(buffer);
				version = 3; // default to RSS 2.0
		
				// detect the document version here.
				parser.ExpectXPath("/");
				documentAttributes = parser.GetNamespaceList();
				string ver = parser.GetAttribute("version");
				for(int h=0; h<versionNames.Length; h++) {
					if(new string(versionNames[h].ToCharArray()).Equals(ver)) {
						version = h;
					}
				}
			
				// looking at each tag to build the tree
				BuildTree(null, parser.rootNode);
			}

			changed = false;
		}
	
		//=========================================================================
		/// <summary>
		/// Recursively processes the parsed XML nodes.
		/// </summary>
		//=========================================================================
		private void BuildTree(FeedNode parent, XmlNode node) {
			XmlNode part;
			
			for(part = node.GetFirstChild(); part != null; part = part.GetNextSibling()) {
				string name = part.GetLocalName();
				FeedNode listed = null;

				// Process Tag
				if(StringHelper.EqualsIgnoreCase(name, "channel")) {
					channel.LoadFrom(parser, part, false);
					BuildTree(channel, part);
				} else if(StringHelper.EqualsIgnoreCase(name, "image")) {
					BuildTree(channel, part);
				} else if(StringHelper.EqualsIgnoreCase(name, "textInput")) {
					BuildTree(channel, part);
				} else if(StringHelper.EqualsIgnoreCase(name, "item")) {
			    	listed = new FeedItem(parser, part, false);
					if(maxItems == -1 || items.GetCount() < maxItems) {
			    	    items.Add(listed);
					}
					BuildTree(listed, part);
				} else {
					listed = new FeedNode(parser, part, true);
					if(parent != null) {
						parent.Add(listed);
					}
				}
			}
		}

	    public override void OnConnectionStateChanged(int code, string description) {
	        if (relay != null)
	            relay.OnStatusChanged(code, description);
	    }

	    public override void OnConnectionMessage(string host, int port, string message, string detail) {
	        if (relay != null)
	            relay.OnProgress(host, port, message);
	    }

		public override void OnDisconnectionComplete(int code, string description) {
	        if (relay != null)
	            relay.OnDataReceived(code, description);
	    }

		public override void ForwardLimit(int direction) {
	        if (relay != null)
	            relay.OnNumberReceived(direction);
	    }

		public override void OnDataBlock(int direction, long bytes, byte[] data) {
	        if (relay != null)
	            relay.OnLargeDataReceived(direction, bytes, base.ProgressTrackers[direction].ComputePercent(bytes), data);
	    }

		public override void ForwardCount(int direction) {
	        if (relay != null)
	            relay.OnCodeReceived(direction);
	    }

		public override void WriteTokenCode(int code, string message) {
	        if (relay != null)
	            relay.OnMessageReceived(code, message);
	    }

		public override void ReportPair(string field, string value) {
	        if (relay != null)
	            relay.OnNameValueReceived(field, value);
	    }

	    public override void RaiseRedirect(string location, bool[] accept) {
	        if (relay != null)
	            relay.OnFlagsReceived(location, accept);
	    }

		public override void RaiseCookieReceived(string name, string value, string expires, string domain, string path, bool secure) {
	        if (relay != null)
	            relay.OnDetailedReceived(name, value, expires, domain, path, secure);
	    }

	    public override void RaiseStatusLine(string httpVersion, int statusCode, string description) {
	        if (relay != null)
	            relay.OnNamedNumberReceived(httpVersion, statusCode, description);
	    }

		public override void ForwardTriple(int level, string message, string logType) {
	        if (relay != null)
	            relay.OnTripleReceived(level, message, logType);
	    }

	    public void NotifyPi(string name, string value) {
	        if (relay != null)
	            relay.OnPairReceived(name, value);
	    }

		public void NotifyFullElement(int kind, string value1, string value2, string value3, string value4, string value5, string value6, string value7, string value8, string value9) {
	        if (relay != null)
	            relay.OnFullRecordReceived(kind, value1, value2, value3, value4, value5, value6, value7, value8, value9);
	    }

	    public void RaiseWarning(string text) {
			/* Not Implemented. */
		}

		public void RaiseNotice(string text) {
			/* Not Implemented. */
		}

		public void RaiseProgress(string value1, string value2, string value3, bool flag) {
			/* Not Implemented. */
		}

		public void RaiseDebug(string text) {
			/* Not Implemented. */
		}

		public void RaiseListChanged(string name, string[] values) {
			/* Not Implemented. */
		}

		public void RaiseClosed(string text) {
			/* Not Implemented. */
		}

		public void RaiseOpened(string text) {
			/* Not Implemented. */
		}

		public void RaiseLoaded(string text) {
			xmlProlog = xmlProlog + "<?" + text + "?>\r\n";
		}

	    public void RaiseSaved(string name, string value) {
	        /* Not Implemented.*/
	    }

		public void RaiseStateChanged(string value1, string value2, string value3, bool flag) {
	        /* Not Implemented.*/
	    }
	    public void RaiseReset(string name, string value) {
	        /* Not Implemented.*/
	    }
	}
}
