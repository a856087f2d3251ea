namespace Ixvazo
{
	using System;

	/// <summary>
	/// Object that manages SPList Web Services.
	/// </summary>
	internal sealed class ListsServiceClient : SharePointClient2
	{
		private IStatusNotifier notifier;
		private bool returnItems;
		private bool moderate;
		private bool expandRecurrence;
		private bool includeUnspecifiedFields;
		private bool includeFieldsWithViewId;
		private bool continueOnError;
		private bool escapeXml;
		private bool useRawTagNames;
		private bool allowLocalFile;
		private bool dateInUtc;
		private ByteStream2 dataSource;
		private ObjectList rows = new ObjectList();
		private TextBuffer listName = new TextBuffer();
		private TextBuffer query = new TextBuffer();
		private TextBuffer positionNext = new TextBuffer();
		private TextBuffer scope = new TextBuffer();
		private TextBuffer rawEntry = new TextBuffer();
		private TextBuffer rowLimit = new TextBuffer();
		private TextBuffer subfolder = new TextBuffer();
		private TextBuffer queryOptions = new TextBuffer();
		private StringCell localFileName = new StringCell();
		private TextBuffer viewId = new TextBuffer();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="listener">Object that may implement IStatusNotifier to receive event notifications from this class.</param>
		/// <param name="owner">Additional object that can be passed to event handlers as the 'Owner' property value to let event handler identify the context of the callback.</param>
		public ListsServiceClient(object listener, object owner) : base(listener, owner)
		{
			if (listener is IStatusNotifier)
			{
				this.notifier = (IStatusNotifier)listener;
			}
			try
			{
				this.Reset2();
			}
			catch (PgpException)
			{
			}
		}

		public string GetLocalFileName()
		{
			return this.localFileName.GetText();
		}

		public void SetLocalFileName(string fileName)
		{
			this.localFileName.SetText(fileName);
		}

		/// <summary>
		/// Set the stream used as the content of an added attachment.
		/// </summary>
		/// <param name="stream">Stream holding the attachment content.</param>
		public void SetDataSource(ByteStream2 stream)
		{
			this.dataSource = stream;
		}

		/// <summary>
		/// Clear all properties to default state.
		/// </summary>
		public void Reset2()
		{
			this.localFileName.SetText("");
			this.listName.SetText("");
			this.query.SetText("");
			this.positionNext.SetText("");
			this.scope.SetText("");
			this.rawEntry.SetText("");
			this.rowLimit.SetText("");
			this.subfolder.SetText("");
			this.queryOptions.SetText("");
			this.rows.Clear();
			this.viewId.SetText("");
			this.returnItems = true;
			this.moderate = false;
			this.expandRecurrence = false;
			this.includeUnspecifiedFields = true;
			this.includeFieldsWithViewId = false;
			this.continueOnError = true;
			this.escapeXml = false;
			this.useRawTagNames = true;
			this.allowLocalFile = false;
			this.dateInUtc = false;
			this.dataSource = null;
			this.Reset();
		}

		/// <summary>
		/// Add an attachment to the specified list item.
		/// </summary>
		/// <param name="itemId">List item id of the item to which the attachment is added.</param>
		/// <param name="attachmentName">Attachment name to add. This also specifies the file name if a local filename is not specified.</param>
		public void AddAttachment(string itemId, string attachmentName)
		{
			TextBuffer ac = new TextBuffer();
			TextBuffer ad = new TextBuffer();
			ByteBuffer3 ae = new ByteBuffer3();

			this.IsPlatformSecurityEnabled();
			this.EnsureListName();

			if (this.dataSource != null)
			{
				this.CopyStreamToSink(this.dataSource, ae);
			}
			else if (this.allowLocalFile && this.localFileName.Length() > 0)
			{
				this.CopyFileToSink(this.localFileName.GetText(), ae);
			}
			else
			{
				this.CopyFileToSink(attachmentName, ae);
			}

			ad.SetText(attachmentName);
			if (ad.LastIndexOf('/') >= 0)
			{
				ad.RemoveStart(ad.LastIndexOf('/') + 1);
			}

			this.BuildSoapHeaders("AddAttachment", ac);
			this.SetXmlResponse("listName", this.listName.GetText());
			this.SetXmlResponse("listItemID", itemId);
			this.SetXmlResponse("fileName", ad.GetText());
			this.AddBase64Parameter("attachment", ae.GetBytes(), ae.GetLength());
			ae = null;
			this.ExecuteRequestInternal(this.ListsServicePath.GetText(), true);
		}

		/// <summary>
		/// Create the new list items.
		/// </summary>
		public void CreateListItems()
		{
			this.IsPlatformSecurityEnabled();
			this.EnsureListName();
			this.ExecuteBatch("New");
		}

		/// <summary>
		/// Delete an attachment.
		/// </summary>
		/// <param name="itemId">The ID of the list item this attachment is associated with.</param>
		/// <param name="attachmentUrl">The URL of the attachment to delete.</param>
		public void DeleteAttachment(string itemId, string attachmentUrl)
		{
			TextBuffer ac = new TextBuffer();

			this.IsPlatformSecurityEnabled();
			this.EnsureListName();
			this.BuildSoapHeaders("DeleteAttachment", ac);
			this.SetXmlResponse("listName", this.listName.GetText());
			this.SetXmlResponse("listItemID", itemId);
			this.SetXmlResponse("url", attachmentUrl);
			this.ParseLong(this.ListsServicePath.GetText());
		}

		/// <summary>
		/// Delete the selected list items.
		/// </summary>
		public void DeleteListItems()
		{
			this.IsPlatformSecurityEnabled();
			this.EnsureListName();
			this.ExecuteBatch("Delete");
		}

		/// <summary>
		/// Get the attachments on a list item.
		/// </summary>
		/// <param name="itemId">List item id to get the attachments for.</param>
		public void GetAttachments(string itemId)
		{
			TextBuffer ab = new TextBuffer();
			TextBuffer ac = new TextBuffer();
			int ad;
			int ae;

			this.IsPlatformSecurityEnabled();
			this.EnsureListName();

			this.BuildSoapHeaders("GetAttachmentCollection", ab);
			this.SetXmlResponse("listName", this.listName.GetText());
			this.SetXmlResponse("listItemID", itemId);
			this.ParseLong(this.ListsServicePath.GetText());

			ac.SetText(ab.GetText());
			ac.Add("/Attachments");
			SelectPath(ac.GetText());
			ad = GetNodeIndex();
			for (ae = 0; ae < ad; ++ae)
			{
				TextBuffer af = new TextBuffer();
				TextBuffer ag = new TextBuffer();

				af.SetText(ac.GetText());
				af.Add("/[");
				af.Append(ae + 1);
				af.Add("]");
				SelectPath(af.GetText());
				DecodePath(GetBodyContent(), ag);
				ReportAttachment(ag.GetText());
			}
			((SecurityProvider)this).ThrowPendingErrors();
		}

		/// <summary>
		/// Get the versions of the specified field of a list item.
		/// </summary>
		/// <param name="listId">GUID of the list or its title.</param>
		/// <param name="itemId">Id of the list item.</param>
		/// <param name="fieldName">Name of the field to get the versions for.</param>
		public void GetVersionCollection(string listId, string itemId, string fieldName)
		{
			TextBuffer ad = new TextBuffer();
			TextBuffer ae = new TextBuffer();
			int af;
			int ag;

			this.IsPlatformSecurityEnabled();

			this.BuildSoapHeaders("GetVersionCollection", ad);
			this.SetXmlResponse("strlistID", listId);
			this.SetXmlResponse("strlistItemID", itemId);
			this.SetXmlResponse("strFieldName", fieldName);
			this.ParseLong(this.ListsServicePath.GetText());

			if (this.parseResponse)
			{
				ae.SetText(ad.GetText());
				ae.Add("/Versions/");
				SelectPath(ae.GetText());
				af = GetNodeIndex();
				for (ag = 0; ag < af; ++ag)
				{
					ae.SetText(ad.GetText());
					ae.Add("/Versions/Version[");
					ae.Append(ag + 1);
					ae.Add("]");
					SelectPath(ae.GetText());

					ListItemRow ah = new ListItemRow();

					this.rows.Add(ah);
					ListItemRow wa;

					wa = (ListItemRow)this.rows.GetLast();
					for (int ai = 0; ai < GetElementCount(); ++ai)
					{
						string aj = GetItemName(ai);
						wa.AddRow();
						wa.SetName(aj);
						wa.SetValue(this.GetItemValue(ai));
					}

					this.rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());
					ReportRow(ag, null, null, null);
					this.rawEntry.Clear();
				}
			}

			((SecurityProvider)this).ThrowPendingErrors();
		}

		/// <summary>
		/// Get a list of list items in the current list based on the query parameters that are set.
		/// </summary>
		public void GetListItems()
		{
			TextBuffer aa = new TextBuffer();
			TextBuffer ab = new TextBuffer();
			TextBuffer ac = new TextBuffer();
			int ad;
			int ae;

			this.IsPlatformSecurityEnabled();
			this.EnsureListName();

			this.BuildSoapHeaders("GetListItems", aa);
			this.SetXmlResponse("listName", this.listName.GetText());
			this.SetXmlResponse("viewName", this.viewId.GetText());
			this.AddXmlParameter("query", this.query.GetText());
			if (this.positionNext.GetLength() == 0)
			{
				this.rows.Clear();
			}
			this.AppendViewFields(ab, this.useRawTagNames);
			this.AddXmlParameter("viewFields", this.includeFieldsWithViewId ? ab.GetText() : this.viewId.GetLength() > 0 ? "" : ab.GetText());
			this.SetXmlResponse("rowLimit", this.rowLimit.GetText());
			ac.SetText("<QueryOptions>");
			if (this.queryOptions.GetLength() > 0)
			{
				ac.Add(this.queryOptions.GetText());
			}
			else
			{
				if (this.subfolder.GetLength() > 0)
				{
					ac.Add("<Folder>");
					ac.Add(this.subfolder.GetText());
					ac.Add("</Folder>");
				}
				if (this.expandRecurrence)
				{
					ac.Add("<ExpandRecurrence>TRUE</ExpandRecurrence>");
				}
				if (this.positionNext.GetLength() > 0)
				{
					ac.Add("<Paging ListItemCollectionPositionNext=\"");
					ac.AppendXmlAttributeValue(this.positionNext.GetText());
					ac.Add("\" />");
					this.positionNext.Clear();
				}
				if (this.scope.GetLength() > 0)
				{
					ac.Add("<ViewAttributes Scope=\"");
					ac.Add(this.scope.GetText());
					ac.Add("\" />");
				}
				ac.Add("<DateInUtc>");
				ac.Add(this.dateInUtc ? "TRUE" : "FALSE");
				ac.Add("</DateInUtc>");
			}
			ac.Add("</QueryOptions>");
			this.AddXmlParameter("queryOptions", ac.GetText());
			this.SetXmlResponse("webID", "");
			this.ParseLong(this.ListsServicePath.GetText());

			if (this.parseResponse)
			{
				ab.SetText(aa.GetText());
				ab.Add("/listitems/rs:data/");
				SelectPath(ab.GetText());
				this.positionNext.SetText(this.SetServerCaKey("ListItemCollectionPositionNext"));
				ad = GetNodeIndex();
				for (ae = 0; ae < ad; ++ae)
				{
					ab.SetText(aa.GetText());
					ab.Add("/listitems/rs:data/[");
					ab.Append(ae + 1);
					ab.Add("]");
					SelectPath(ab.GetText());

					ListItemRow af = new ListItemRow();

					this.rows.Add(af);
					ListItemRow wa;

					wa = (ListItemRow)this.rows.GetLast();
					for (int ag = 0; ag < GetElementCount(); ++ag)
					{
						string ah = GetItemName(ag);
						TextBuffer ai = new TextBuffer();
						if (!this.useRawTagNames)
						{
							TextBuffer aj = new TextBuffer();
							aj.SetText(ah);
							this.DecodeColumnNames(aj, ai);
							ah = ai.GetText();
						}
						if (this.IsFieldIncluded(ah, this.includeUnspecifiedFields))
						{
							wa.AddRow();
							wa.SetName(ah);
							wa.SetValue(this.GetItemValue(ag));
						}
					}

					this.rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());
					ReportRow(ae, this.SetServerCaKey("ows_ID"), this.SetServerCaKey("ows_Title"), this.SetServerCaKey("ows_Created"));
					this.rawEntry.Clear();
				}
			}

			((SecurityProvider)this).ThrowPendingErrors();
		}

		/// <summary>
		/// Get the specified column value.
		/// </summary>
		/// <param name="index">The index of the list item add event containing the column value.</param>
		/// <param name="columnName">The internal name of the column to retrieve.</param>
		/// <returns>The column value. If the item doesn't have the column an empty string is returned.</returns>
		public string GetItemField(int index, string columnName)
		{
			ListItemRow ac;
			int ad, ae;

			ac = (ListItemRow)this.rows.Get(index);
			ad = ac.GetColumnCount();
			ae = 0;
			while (ae < ad)
			{
				ac.SetRowIndex(ae);
				if (((SecurityProvider)this).CompareOrdinal(ac.GetName(), columnName) == 0)
				{
					return ac.GetValue();
				}
				++ae;
			}
			return "";
		}

		/// <summary>
		/// Update the appropriate list items in bulk manner.
		/// </summary>
		public void UpdateListItems()
		{
			this.IsPlatformSecurityEnabled();
			this.EnsureListName();
			this.ExecuteBatch("Update");
		}

		/// <summary>
		/// Uploads a local file to the selected list.
		/// </summary>
		/// <param name="remoteFileName">Name to save the file as on the web site.</param>
		public void UploadFile(string remoteFileName)
		{
			if ((this.localFileName.Length() == 0) && (this.LocalStream == null))
			{
				throw new PgpException(908, "The local filename you provided is invalid.");
			}
			if (remoteFileName.Length == 0)
			{
				throw new PgpException(908, "The remote filename you provided is invalid.");
			}
			base.ResetTransferState();
			this.SetFollowRedirects(1);
			this.SetUserName(this.IsReady());
			this.SetPassword(this.GetConfiguration());
			this.EnsureFormCookies();
			this.EnsureSpOnlineCookies();
			if (this.LocalStream == null)
			{
				base.SetFileName(this.GetLocalFileName());
			}
			this.SetRequestUrl(remoteFileName);
			this.ExecuteRequest(1);
		}

		private void DecodePath(string urlPath, TextBuffer result)
		{
			TextBuffer ac = new TextBuffer();
			TextBuffer ad = new TextBuffer();
			int ae;
			int af;

			ac.SetText(urlPath);
			ae = ac.LastIndexOf("/");
			af = ac.LastIndexOf("//");
			if (ae < 0 || af < 0 || (af + 1) == ae)
			{
				result.SetText(urlPath);
				return;
			}

			ad.SetText(ac.Substring(ae + 1));
			ac.KeepRange(0, ae);
			DecodePath(ac.GetText(), result);
			result.Add("/");
			result.AppendEncoded(ad.GetText());
		}

		/// <summary>
		/// Verify ListName specified.
		/// </summary>
		/// <exception cref="PgpException">  Exception thrown if ListName not given. </exception>
		private void EnsureListName()
		{
			if (this.listName.GetLength() == 0)
			{
				throw new PgpException(903, "No ListName has been specified.");
			}
		}

		/// <summary>
		/// Build the batch of methods for the list items and submit it with UpdateListItems.
		/// </summary>
		private void ExecuteBatch(string command)
		{
			TextBuffer ab = new TextBuffer();
			TextBuffer ac = new TextBuffer();
			TextBuffer ad = new TextBuffer();
			TextBuffer ae = new TextBuffer();
			TextBuffer af = new TextBuffer();
			int ag;
			int ah;
			int ai;
			int aj;

			if (this.continueOnError)
			{
				ab.SetText("<Batch OnError=\"Continue\"");
			}
			else
			{
				ab.SetText("<Batch OnError=\"Return\"");
			}
			if (this.subfolder.GetLength() > 0)
			{
				ab.Add(" RootFolder=\"");
				ab.Add(this.subfolder.GetText());
				ab.Add("\"");
			}
			if (this.dateInUtc)
			{
				ab.Add(" DateInUtc=\"True\"");
			}
			ab.Add(">");
			ag = this.rows.GetCount();
			ah = 0;
			while (ah < ag)
			{
				ab.Add("<Method ID=\"");
				ab.Append(ah);
				ab.Add("\" Cmd=\"");
				if (this.moderate)
				{
					ab.Add("Moderate");
				}
				else
				{
					ab.Add(command);
				}
				ab.Add("\">");

				ListItemRow wa;

				wa = (ListItemRow)this.rows.Get(ah);
				ai = wa.GetColumnCount();
				aj = 0;
				while (aj < ai)
				{
					wa.SetRowIndex(aj);
					if (((SecurityProvider)this).GetLength(wa.GetTypeName()) == 0)
					{
						ac.SetText(wa.GetName());
						this.EncodeColumnNames(ac, ad);
						ab.Add("<Field Name=\"");
						ab.Add(ad.GetText());
						ab.Add("\">");
						if (this.escapeXml)
						{
							ab.AppendXmlAttributeValue(wa.GetValue());
						}
						else
						{
							ab.Add(wa.GetValue());
						}
						ab.Add("</Field>");
					}
					else
					{
						ab.Add(wa.GetTypeName());
					}
					++aj;
				}
				ab.Add("</Method>");
				++ah;
			}
			ab.Add("</Batch>");

			this.BuildSoapHeaders("UpdateListItems", ae);
			this.SetXmlResponse("listName", this.listName.GetText());
			this.AddXmlParameter("updates", ab.GetText());
			this.ParseLong(this.ListsServicePath.GetText());
			this.AddParameter("UpdateListItems", "");

			if (this.returnItems)
			{
				af.SetText(ae.GetText());
				af.Add("/Results/");
				SelectPath(af.GetText());
				this.rows.Clear();
				ag = GetNodeIndex();
				ah = 0;
				while (ah < ag)
				{
					af.SetText(ae.GetText());
					af.Add("/Results/[");
					af.Append(ah + 1);
					af.Add("]/z:row");
					if (this.HasXPath(af.GetText()))
					{
						SelectPath(af.GetText());

						ListItemRow wa = new ListItemRow();

						this.rows.Add(wa);
						ListItemRow row;

						row = (ListItemRow)this.rows.GetLast();
						for (aj = 0; aj < GetElementCount(); ++aj)
						{
							row.AddRow();
							row.SetName(this.GetItemName(aj));
							row.SetValue(this.GetItemValue(aj));
						}

						this.rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());
						ReportRow(ah, this.SetServerCaKey("ows_ID"), this.SetServerCaKey("ows_Title"), this.SetServerCaKey("ows_Created"));
						this.rawEntry.Clear();
					}
					++ah;
				}
			}
			((SecurityProvider)this).ThrowPendingErrors();
		}

		/// <summary>
		/// Get the list item rows.
		/// </summary>
		/// <returns>The list item rows.</returns>
		public ObjectList GetResultSet()
		{
			return this.rows;
		}

		/// <summary>
		/// Set the list item rows.
		/// </summary>
		/// <param name="itemRows">The new list item rows.</param>
		public void SetResultSet(ObjectList itemRows)
		{
			this.rows = itemRows;
		}

		/// <summary>
		/// Getter for property ListName.
		/// </summary>
		/// <returns>Value of property ListName.</returns>
		public string GetListName()
		{
			return this.listName.GetText();
		}

		/// <summary>
		/// Getter for property ListItemCollectionPositionNext.
		/// </summary>
		/// <returns>Value of property ListItemCollectionPositionNext.</returns>
		public string GetPositionNext()
		{
			return this.positionNext.GetText();
		}

		/// <summary>
		/// Getter for property Query.
		/// </summary>
		/// <returns>Value of property Query.</returns>
		public string GetQuery()
		{
			return this.query.GetText();
		}

		/// <summary>
		/// Setter for property ListName.
		/// </summary>
		/// <param name="value">New value of property ListName.</param>
		public void SetListName(string value)
		{
			this.listName.SetText(value);
		}

		/// <summary>
		/// Setter for property ListItemCollectionPositionNext.
		/// </summary>
		/// <param name="value">New value of property ListItemCollectionPositionNext.</param>
		public void SetPositionNext(string value)
		{
			this.positionNext.SetText(value);
		}

		/// <summary>
		/// Setter for property Query.
		/// </summary>
		/// <param name="value">New value of property Query.</param>
		public void SetQuery(string value)
		{
			this.query.SetText(value);
		}

		/// <summary>
		/// Notify the status notifier, if any, with the most recently retrieved attachment.
		/// </summary>
		/// <param name="attachmentUrl">Attachment value.</param>
		public void ReportAttachment(string attachmentUrl)
		{
			if (this.notifier != null)
			{
				this.notifier.OnMessage(attachmentUrl);
			}
		}

		/// <summary>
		/// Notify the status notifier, if any, with the most recently retrieved list item.
		/// </summary>
		/// <param name="index">List item index.</param>
		/// <param name="itemId">List item unique id.</param>
		/// <param name="title">List item title.</param>
		/// <param name="created">List item creation date and time.</param>
		public void ReportRow(int index, string itemId, string title, string created)
		{
			if (this.notifier != null)
			{
				this.notifier.OnError(index, itemId, title, created);
			}
		}

		/// <summary>
		/// Notify the status notifier, if any, with progress info.
		/// </summary>
		/// <param name="code">Progress code.</param>
		/// <param name="text">Progress text.</param>
		public override void WriteTokenCode(int code, string text)
		{
			if (this.notifier != null)
			{
				this.notifier.OnProgress(code, text);
			}
		}

		/// <summary>
		/// Setter for existing properties based on its name, reflection implementation.
		/// </summary>
		/// <param name="property">Holder of the property name and value(s).</param>
		/// <returns>Empty string if set, requested value if asked for.</returns>
		/// <exception cref="PgpException">  Exception thrown if value invalid for the given property. </exception>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("RowLimit"))
			{
				if (property.IsValueless())
				{
					return this.rowLimit.GetText();
				}
				this.rowLimit.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("RawEntry"))
			{
				if (property.IsValueless())
				{
					return this.rawEntry.GetText();
				}
				this.rawEntry.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("Subfolder"))
			{
				if (property.IsValueless())
				{
					return this.subfolder.GetText();
				}
				this.subfolder.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("ExpandRecurrence"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.expandRecurrence);
				}
				this.expandRecurrence = property.GetBooleanValue();
			}
			else if (property.IsNamed("IncludeUnspecifiedFields"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.includeUnspecifiedFields);
				}
				this.includeUnspecifiedFields = property.GetBooleanValue();
			}
			else if (property.IsNamed("Scope"))
			{
				if (property.IsValueless())
				{
					return this.scope.GetText();
				}
				this.scope.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("QueryOptions"))
			{
				if (property.IsValueless())
				{
					return this.queryOptions.GetText();
				}
				this.queryOptions.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("ViewId"))
			{
				if (property.IsValueless())
				{
					return this.viewId.GetText();
				}
				this.viewId.SetText(property.GetRawValue());
			}
			else if (property.IsNamed("ReturnItems"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.returnItems);
				}
				this.returnItems = property.GetBooleanValue();
			}
			else if (property.IsNamed("Moderate"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.moderate);
				}
				this.moderate = property.GetBooleanValue();
			}
			else if (property.IsNamed("IncludeFieldsWithViewId"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.includeFieldsWithViewId);
				}
				this.includeFieldsWithViewId = property.GetBooleanValue();
			}
			else if (property.IsNamed("ContinueOnError"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.continueOnError);
				}
				this.continueOnError = property.GetBooleanValue();
			}
			else if (property.IsNamed("EscapeXML"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.escapeXml);
				}
				this.escapeXml = property.GetBooleanValue();
			}
			else if (property.IsNamed("UseRawTagNames"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.useRawTagNames);
				}
				this.useRawTagNames = property.GetBooleanValue();
			}
			else if (property.IsNamed("AllowLocalFile"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.allowLocalFile);
				}
				this.allowLocalFile = property.GetBooleanValue();
			}
			else if (property.IsNamed("DateInUtc"))
			{
				if (property.IsValueless())
				{
					return Convert.ToString(this.dateInUtc);
				}
				this.dateInUtc = property.GetBooleanValue();
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			return "";
		}
	}
}
