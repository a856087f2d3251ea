namespace Ixvazo {
	/// <summary>
	/// Container class for RSS channels.
	/// </summary>
	internal sealed class RssChannel : FeedNode {
		
		//=========================================================================
		// CLASS TAGS
		//=========================================================================
		private const string CategoryTag = "category";
		private const string CategoryDomainTag = "category@domain";
		private const string CopyrightTag = "copyright";
		private const string DescriptionTag = "description";
		private const string DocsTag = "docs";
		private const string GeneratorTag = "generator";
		
		private const string ImageDescriptionTag = "image/description";
		private const string ImageHeightTag = "image/height";
		private const string ImageLinkTag = "image/link";
		private const string ImageTitleTag = "image/title";
		private const string ImageUrlTag = "image/url";
		private const string ImageWidthTag = "image/width";

		private const string LanguageTag = "language";
		private const string LastBuildDateTag = "lastBuildDate";
		private const string LinkTag = "link";
		private const string ManagingEditorTag = "managingEditor";
		private const string PubDateTag = "pubDate";
		private const string SkipDaysTag = "skipDays";
		private const string SkipHoursTag = "skipHours";
		
		private const string TextInputDescriptionTag = "textInput/description";
		private const string TextInputLinkTag = "textInput/link";
		private const string TextInputNameTag = "textInput/name";
		private const string TextInputTitleTag = "textInput/title";
		private const string TitleTag = "title";
		private const string TtlTag = "ttl";
		private const string WebMasterTag = "webMaster";

		//=========================================================================
		/// <summary>
		/// Default constructor.  Calls this("", "").
		/// </summary>
		//=========================================================================
		public RssChannel() : this("", "") {}
	
		//=========================================================================
		/// <summary>
		/// Initializes this instance with a title and a description.
		/// </summary>
		//=========================================================================
		public RssChannel(string title, string description) : base("channel", "") {
			Reset();

			isDirty = true;
			SetTitle(title);
			SetDescription(description);
		}

		//=========================================================================
		/// <summary>
		/// Resets the values of this class.
		/// </summary>
		//=========================================================================
		public override void Reset() {
			base.Reset();
			GetAttribute("IPWorks Version 8.0 RSS Component");
			SetDocs("http://backend.userland.com/rss2");
		}

		//=====================================================================
		// CHANNEL METHODS
		//=====================================================================
		//=========================================================================
		/// <summary>
		/// Gets the category for the channel.
		/// </summary>
		/// <returns>Category.</returns>
		//=========================================================================
		public string GetCategory() {
			return LookupValue(CategoryTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the category domain attribute for the channel.
		/// </summary>
		/// <returns>Category domain.</returns>
		//=========================================================================
		public string GetCategoryDomain() {
			return LookupValue(CategoryDomainTag);
		}
	
		/// <summary>
		/// Gets the copyright for the channel.
		/// </summary>
		/// <returns>Copyright.</returns>
		//=========================================================================
		public string GetText() {
			return LookupValue(CopyrightTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the description for the channel.
		/// </summary>
		/// <returns>Description.</returns>
		//=========================================================================
		public string GetDescription() {
			return LookupValue(DescriptionTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the URL of the RSS documentation file.
		/// </summary>
		/// <returns>URL of documentation of RSS.</returns>
		//=========================================================================
		public string GetDocs() {
			return LookupValue(DocsTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the generator of the channel.
		/// </summary>
		/// <returns>Generator.</returns>
		//=========================================================================
		public string GetGenerator() {
			return LookupValue(GeneratorTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the description of the channel image.
		/// </summary>
		/// <returns>Image description.</returns>
		//=========================================================================
		public string HasContent() {
			return LookupValue(ImageDescriptionTag);
		}
	
		/// <summary>
		/// Gets the image height of the channel.
		/// </summary>
		/// <returns>Image height.</returns>
		//=========================================================================
		public string GetImageHeight() {
			return LookupValue(RssChannel.ImageHeightTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the URL to link to when the Image is clicked.
		/// </summary>
		/// <returns>URL link of image.</returns>
		//=========================================================================
		public string GetImageLink() {
			return LookupValue(ImageLinkTag); 
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the textual title of the image.
		/// </summary>
		/// <returns>Image title.</returns>
		//=========================================================================
		public string GetImageTitle() {
			return LookupValue(ImageTitleTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the URL of an image for channel.
		/// </summary>
		/// <returns>Image URL.</returns>
		//=========================================================================
		public string GetImageUrl() {
			return LookupValue(ImageUrlTag);
		}

		//=========================================================================
		/// <summary>
		/// Gets the width of the image.
		/// </summary>
		/// <returns>Image width.</returns>
		//=========================================================================
		public string GetImageWidth() {
			return LookupValue(ImageWidthTag);
		}

		//=========================================================================
		/// <summary>
		/// Gets the language code that the resources in this RSS are published
		/// in.
		/// </summary>
		/// <returns>Language code.</returns>
		//=========================================================================
		public string GetLanguage() {
			return LookupValue(LanguageTag);
		}

		//=========================================================================
		/// <summary>
		/// Gets the time that the channel content last changed.
		/// </summary>
		/// <returns>Last build date.</returns>
		//=========================================================================
		public string GetLastBuildDate() {
			return LookupValue(LastBuildDateTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the URL of the channel.
		/// </summary>
		/// <returns>Channel URL.</returns>
		//=========================================================================
		public string GetLink() {
			return LookupValue(LinkTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the email of the managing editor of the RSS document.
		/// </summary>
		/// <returns>Managing editor's email.</returns>
		//=========================================================================
		public string GetManagingEditor() {
			return LookupValue(ManagingEditorTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the publication date of the channel in RFC822 format, e.g.
		/// "Sat, 24 Mar 2001 17:23 GMT".
		/// </summary>
		/// <returns>Publication date.</returns>
		//=========================================================================
		public string GetPubDate() {
			return LookupValue(PubDateTag);
		}

		//=========================================================================
		/// <summary>
		/// Weekdays on which the channel should not be read.
		/// </summary>
		/// <returns>Weekdays.</returns>
		//=========================================================================
		public string GetSkipDays() {
			return LookupValue(SkipDaysTag);
		}

		//=========================================================================
		/// <summary>
		/// Hours not to synchronize.
		/// </summary>
		/// <returns>Skip hours value.</returns>
		//=========================================================================
		public string GetSkipHours() {
			return LookupValue(SkipHoursTag);
		}

		//=========================================================================
		/// <summary>
		/// Gets the textual description of the text input.
		/// </summary>
		/// <returns>Text input description.</returns>
		//=========================================================================
		public string GetTextInputDescription() {
			return LookupValue(TextInputDescriptionTag);
		}
	
		/// <summary>
		/// Gets the CGI program that receives TextInput events.
		/// </summary>
		/// <returns>Link for text input field.</returns>
		//=========================================================================
		public string GetTextInputLink() {
			return LookupValue(RssChannel.TextInputLinkTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the name for the textinput.
		/// </summary>
		/// <returns>Name of the text input field.</returns>
		//=========================================================================
		public string GetTextInputName() {
			return LookupValue(TextInputNameTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the title of the text field.
		/// </summary>
		/// <returns>Title.</returns>
		//=========================================================================
		public string GetTextInputTitle() {
			return LookupValue(TextInputTitleTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the name of the RSS channel.
		/// </summary>
		/// <returns>Channel name.</returns>
		//=========================================================================
		public string GetTitle() {
			return LookupValue(TitleTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the number of minutes that a channel may be cached.
		/// </summary>
		/// <returns>TTL for channel.</returns>
		//=========================================================================
		public string GetTtl() {
			return LookupValue(TtlTag);
		}
	
		//=========================================================================
		/// <summary>
		/// Gets the email address for the Web master for the RSS document.
		/// </summary>
		/// <returns>Web master email.</returns>
		//=========================================================================
		public string GetWebMaster() {
			return LookupValue(WebMasterTag);
		}
	
		
	    //=====================================================================
		// CHANNEL SETTERS
		//=====================================================================
		
		//=========================================================================
		/// <summary>
		/// Sets the category of the channel.
		/// </summary>
		/// <param name="value">New category value.</param>
		//=========================================================================
		public void SetCategory(string value) {
			SetValue("category", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the category domain attribute for channel.
		/// </summary>
		/// <param name="value">New category domain attribute</param>
		//=========================================================================
		public void SetCategoryDomain(string value) {
			SetValue("category@domain", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Set the copyright of the RSS document.
		/// </summary>
		/// <param name="value">New copyright information.</param>
		//=========================================================================
		public void SetCopyright(string value) {
			SetValue("copyright", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the description of the channel.
		/// </summary>
		/// <param name="value">New channel description.</param>
		//=========================================================================
		public void SetDescription(string value) {
			SetValue("description", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the URL to a document describing the RSS format.
		/// </summary>
		/// <param name="value">Documentation URL.</param>
		//=========================================================================
		public void SetDocs(string value) {
			SetValue("docs", value);
		}
	
		//=========================================================================
		/// <summary>	
		/// Sets the generator of the channel.
		/// </summary>
		/// <param name="value">New generator information.</param>
		//=========================================================================
		public void GetAttribute(string value) {
			SetValue("generator", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the image description for the image in channel.
		/// </summary>
		/// <param name="value">Image description.</param>
		//=========================================================================
		public void SetImageDescription(string value) {
			SetValue("image/description", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the image height for the channel.
		/// </summary>
		/// <param name="value">Image height.</param>
		//=========================================================================
		public void SetImageHeight(string value) {
			SetValue("image/height", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the URL to link to when the channel image is clicked.
		/// </summary>
		/// <param name="value">Channel image URL link.</param>
		//=========================================================================
		public void SetImageLink(string value) {
			SetValue("image/link", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the image title for the channel.
		/// </summary>
		/// <param name="value">Channel image title.</param>
		//=========================================================================
		public void SetImageTitle(string value) {
			SetValue("image/title", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the URL of the image representing the channel.
		/// </summary>
		/// <param name="value">Channel image URL.</param>
		//=========================================================================
		public void SetImageUrl(string value) {
			SetValue("image/url", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the image width for the channel.
		/// </summary>
		/// <param name="value">Image width.</param>
		//=========================================================================
		public void SetImageWidth(string value) {
			SetValue("image/width", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the language of the items found in channel.
		/// </summary>
		/// <param name="value">Language code.</param>
		//=========================================================================
		public void SetLanguage(string value) {
			SetValue("language", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the date of last update.
		/// </summary>
		/// <param name="value">Date of last update.</param>
		//=========================================================================
		public void SetLastBuildDate(string value) {
			SetValue("lastBuildDate", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the URL of the channel.
		/// </summary>
		/// <param name="value">Channel URL.</param>
		//=========================================================================
		public void SetLink(string value) {
			SetValue("link", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the email address for the person responsible for all editorial
		/// controls in RSS.
		/// </summary>
		/// <param name="value">Email address of managing editor.</param>
		//=========================================================================
		public void SetManagingEditor(string value) {
			SetValue("managingEditor", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the publication date of the channel.<br/><br/>
		/// The format is RFC822:<br/>
		/// Sat, 24 Mar 2001 17:23 GMT
		/// </summary>
		/// <param name="value">Publication date.</param>
		//=========================================================================
		public void SetPubDate(string value) {
			SetValue("pubDate", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the weekday on which the site should not be synchronized.
		/// </summary>
		/// <param name="value">Weekdays.</param>
		//=========================================================================
		public void SetSkipDays(string value) {
			SetValue("skipDays", value);
		}

		//=========================================================================
		/// <summary>
		/// Sets the hours on which the site should not be synchronized.
		/// </summary>
		/// <param name="value">Hours in 24-hour format.</param>
		//=========================================================================
		public void SetSkipHours(string value) {
			SetValue("skipHours", value);
		}

		//=========================================================================
		/// <summary>
		/// Sets the textual description of a text input.
		/// </summary>
		/// <param name="value">Description of text input.</param>
		//=========================================================================
		public void SetTextInputDescription(string value) {
			SetValue("textInput/description", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the CGI program that receives text input data.
		/// </summary>
		/// <param name="value">Text input link.</param>
		//=========================================================================
		public void SetTextInputLink(string value) {
			SetValue("textInput/link", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the name of the textinput.
		/// </summary>
		/// <param name="value">Name of text input.</param>
		//=========================================================================
		public void SetTextInputName(string value) {
			SetValue("textInput/name", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the title of the text input.
		/// </summary>
		/// <param name="value">Title of text input.</param>
		//=========================================================================
		public void SetTextInputTitle(string value) {
			SetValue("textInput/title", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the name of the channel.
		/// </summary>
		/// <param name="value">Name of channel.</param>
		//=========================================================================
		public void SetTitle(string value) {
			SetValue("title", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets the number of minutes that this XML Document may be cached.
		/// </summary>
		/// <param name="value">TTL for channel.</param>
		//=========================================================================
		public void SetTtl(string value) {
			SetValue("ttl", value);
		}
	
		//=========================================================================
		/// <summary>
		/// Sets a contact email address for the Webmaster of the RSS channel.
		/// </summary>
		/// <param name="value">Webmaster email address.</param>
		//=========================================================================
		public void SetWebMaster(string value) {
			SetValue("webMaster", value);
		}
	
		//========================================================================
		// INTERNAL METHODS
		//========================================================================
	
		//=========================================================================
		/// <summary>
		/// Renders a channel image.
		/// </summary>
		/// <param name="output">Output buffer.</param>
		//=========================================================================
		public void WriteImage(TextBuffer2 output) {
			if(GetImageTitle().Length == 0
			 || GetImageUrl().Length == 0
			 || GetImageLink().Length == 0) {
				return;
			}
		
			output.AppendText("<image>\r\n"
				+ "<title>" + GetImageTitle() + "</title>\r\n");
		
			output.AppendText("<url>" + GetImageUrl() + "</url>\r\n"
				+ "<link>" + GetImageLink() + "</link>\r\n");
			if(HasContent().Length > 0) {
				output.AppendText("<description>" + HasContent() + "</description>\r\n");
			}
			if(GetImageHeight().Length > 0) {
				output.AppendText("<height>" + GetImageHeight() + "</height>\r\n");
			}
			if(GetImageWidth().Length > 0) {
				output.AppendText("<width>" + GetImageWidth() + "</width>\r\n");
			}
		
			output.AppendText("</image>\r\n");
		}
	
		//=========================================================================
		/// <summary>
		/// Renders a channel text input.
		/// </summary>
		/// <param name="output">Output buffer.</param>
		//=========================================================================
		public void WriteTextInput(TextBuffer2 output) {
			if(GetTextInputDescription().Length == 0
				|| GetTextInputLink().Length == 0
				|| GetTextInputName().Length == 0
				|| GetTextInputTitle().Length == 0) {
				return;
			}
		
			output.AppendText("<textinput>\r\n"
				+ "<description>" + GetTextInputDescription() + "</description>\r\n");
			output.AppendText("<link>" + GetTextInputLink() + "</link>\r\n"
				+ "<name>" + GetTextInputName() + "</name>\r\n"
				+ "<title>" + GetTextInputTitle() + "</title>\r\n</textinput>\r\n");
		}
	
		//=========================================================================
		/// <summary>
		/// Creates a copy of this instance.
		/// </summary>
		/// <returns>A new instance with the same data as this instance.</returns>
		//=========================================================================
		public override object Clone() {
			var copy = new RssChannel();
			
			for(int m = 0; m < base.GetCount(); m++) {
			    if(base.Get(m) is System.ICloneable) {
			        copy.Add(((FeedNode)(base.Get(m))).Clone());
			    } else {
			        copy.Add(base.Get(m));
			    }
			}
	
			return copy;
		}
	}
}
