namespace Ixvazo
{
	/// <summary>
	/// Request context for a list operation.
	/// </summary>
	internal sealed class RequestContext
	{
		private int sequence;
		private TextBuffer listName = new TextBuffer();
		private TextBuffer listItemId = new TextBuffer();
		private TextBuffer webUrl = new TextBuffer();
		private TextBuffer folderPath = new TextBuffer();
		private TextBuffer viewName = new TextBuffer();
		private TextBuffer queryText = new TextBuffer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public RequestContext()
		{
			this.sequence = 0;
		}

		/// <summary>
		/// Get the list name.
		/// </summary>
		/// <returns>The list name.</returns>
		public string GetListName()
		{
			return this.listName.GetText();
		}

		/// <summary>
		/// Get the list item id.
		/// </summary>
		/// <returns>The list item id.</returns>
		public string GetListItemId()
		{
			return this.listItemId.GetText();
		}

		/// <summary>
		/// Get the web URL.
		/// </summary>
		/// <returns>The web URL.</returns>
		public string GetWebUrl()
		{
			return this.webUrl.GetText();
		}

		/// <summary>
		/// Get the folder path.
		/// </summary>
		/// <returns>The folder path.</returns>
		public string GetFolderPath()
		{
			return this.folderPath.GetText();
		}

		/// <summary>
		/// Get the view name.
		/// </summary>
		/// <returns>The view name.</returns>
		public string GetViewName()
		{
			return this.viewName.GetText();
		}

		/// <summary>
		/// Get the query text.
		/// </summary>
		/// <returns>The query text.</returns>
		public string GetQueryText()
		{
			return this.queryText.GetText();
		}

		/// <summary>
		/// Get the sequence number.
		/// </summary>
		/// <returns>The sequence number.</returns>
		public int GetSequence()
		{
			return this.sequence;
		}

		/// <summary>
		/// Set the list name.
		/// </summary>
		/// <param name="b">The list name.</param>
		public void SetListName(string b)
		{
			this.listName.SetText(b);
		}

		/// <summary>
		/// Set the list item id.
		/// </summary>
		/// <param name="b">The list item id.</param>
		public void SetListItemId(string b)
		{
			this.listItemId.SetText(b);
		}

		/// <summary>
		/// Set the web URL.
		/// </summary>
		/// <param name="b">The web URL.</param>
		public void SetWebUrl(string b)
		{
			this.webUrl.SetText(b);
		}

		/// <summary>
		/// Set the folder path.
		/// </summary>
		/// <param name="b">The folder path.</param>
		public void SetFolderPath(string b)
		{
			this.folderPath.SetText(b);
		}

		/// <summary>
		/// Set the view name.
		/// </summary>
		/// <param name="b">The view name.</param>
		public void SetViewName(string b)
		{
			this.viewName.SetText(b);
		}

		/// <summary>
		/// Set the query text.
		/// </summary>
		/// <param name="b">The query text.</param>
		public void SetQueryText(string b)
		{
			this.queryText.SetText(b);
		}

		/// <summary>
		/// Set the sequence number.
		/// </summary>
		/// <param name="b">The sequence number.</param>
		public void SetSequence(int b)
		{
			this.sequence = b;
		}

		/// <summary>
		/// Clone the object.
		/// </summary>
		/// <returns>The cloned object.</returns>
		public object Clone()
		{
			RequestContext copy = (RequestContext)this.MemberwiseClone();
			copy.listName = new TextBuffer(this.listName.GetText());
			copy.listItemId = new TextBuffer(this.listItemId.GetText());
			copy.webUrl = new TextBuffer(this.webUrl.GetText());
			copy.folderPath = new TextBuffer(this.folderPath.GetText());
			copy.viewName = new TextBuffer(this.viewName.GetText());
			copy.queryText = new TextBuffer(this.queryText.GetText());
			return copy;
		}
	}

}
