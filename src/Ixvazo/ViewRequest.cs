/*
 * Client for a list's view operations, sent under the names AddView, DeleteView, GetView,
 * GetViewCollection and UpdateView. Callers fill the text buffers through setters, then call one
 * of five entry points. Each entry point sets command, checks the inputs it needs and runs
 * Execute. Execute adds parameters with the base class helpers, calls base.ParseLong with
 * ViewsServicePath, and then reads nodes under basePath back into the same buffers, so after a
 * call those fields hold what was read. Collection results can be kept in parallel stacks and are
 * reported one by one to an owner that is an IAckHandler; ApplyConfigProperty exposes the extra
 * values by name.
 */
namespace Ixvazo
{
    internal sealed class ViewRequest : SharePointClient2
    {
        private const int ViewNameMissingError = 901;
        private const int ViewIdMissingError = 902;
        private const int ViewError = 904;
        private const int InvalidViewTypeError = 906;
        /// <summary>
        /// Mode values for ReadNode: 0 stores the body text, 1 the GetCharsetModeValue result, and
        /// 2 the body wrapped in CalendarViewStyles tags; ReadNode compares the literal values.
        /// </summary>
        private const int ContentText = 0;
        private const int ContentXml = 1;
        private const int ContentCalendarStyles = 2;
        /// <summary>
        /// Command values set by the entry points and dispatched by Execute; 0 does nothing beyond
        /// the list check.
        /// </summary>
        private const int CommandNone = 0;
        private const int CommandAdd = 1;
        private const int CommandDelete = 2;
        private const int CommandGet = 3;
        private const int CommandGetCollection = 4;
        private const int CommandUpdate = 5;
        /// <summary>
        /// Row limit after Reset, and whenever the RowLimit node reads as empty.
        /// </summary>
        private const int DefaultRowLimit = 100;
        private bool makeDefault;
        private int command;
        private int rowLimit;
        /// <summary>
        /// When true, GetViewCollection also fills the five stacks below; it is set through the
        /// StoreViews property.
        /// </summary>
        private bool storeViews;
        /// <summary>
        /// Set only when the owner implements IAckHandler; a null value turns notifications off.
        /// </summary>
        private IAckHandler listener;
        private TextBuffer listName = new TextBuffer();
        private TextBuffer viewName = new TextBuffer();
        private TextBuffer viewId = new TextBuffer();
        private TextBuffer viewUrl = new TextBuffer();
        private TextBuffer viewType = new TextBuffer();
        private TextBuffer viewFields = new TextBuffer();
        private TextBuffer query = new TextBuffer();
        /// <summary>
        /// Prefix for every node path that is read back; Reset clears it, and Execute passes it to
        /// BuildSoapHeaders with each operation name.
        /// </summary>
        private TextBuffer basePath = new TextBuffer();
        private TextBuffer calendarViewData = new TextBuffer();
        private TextBuffer calendarViewStyles = new TextBuffer();
        /// <summary>
        /// Whole-node text of the last view read by GetView or by the collection loop.
        /// </summary>
        private TextBuffer rawEntry = new TextBuffer();
        /// <summary>
        /// Parallel stacks holding one entry per view in collection order, read by index through
        /// ApplyConfigProperty; Reset does not clear them.
        /// </summary>
        private ValueStack viewIds = new ValueStack();
        private ValueStack viewNames = new ValueStack();
        private ValueStack viewTypes = new ValueStack();
        private ValueStack viewUrls = new ValueStack();
        private ValueStack viewDefaults = new ValueStack();
        public ViewRequest(object owner, object context) : base(owner, context)
        {
            if (owner is IAckHandler)
            {
                listener = (IAckHandler)owner;
            }
            // Any PgpException from the first Reset is swallowed, so construction still succeeds.
            try
            {
                this.Reset();
            }
            catch (PgpException)
            {
            }
        }
        public string GetListName()
        {
            return listName.GetText();
        }
        public string GetQuery()
        {
            return query.GetText();
        }
        /// <summary>
        /// Returns the display name buffer; ReadViewProperties fills it from DisplayName, and
        /// AddView sends it as viewName.
        /// </summary>
        public string GetContentType()
        {
            return viewName.GetText();
        }
        /// <summary>
        /// Returns viewId, which holds the view's Name and is sent as viewName by delete, get and
        /// update.
        /// </summary>
        public string GetOtherHeaders()
        {
            return viewId.GetText();
        }
        /// <summary>
        /// Returns the view type text that ValidateViewType checks.
        /// </summary>
        public string GetLogLevel()
        {
            return viewType.GetText();
        }
        /// <summary>
        /// Returns the comma-separated field names.
        /// </summary>
        public string RestorePreviousThread()
        {
            return viewFields.GetText();
        }
        /// <summary>
        /// Returns the view URL text.
        /// </summary>
        public string GetTimeoutSeconds()
        {
            return viewUrl.GetText();
        }
        /// <summary>
        /// Sets the list name, which Execute requires for every command.
        /// </summary>
        public void GetLength(string value)
        {
            listName.SetText(value);
        }
        public void SetQuery(string value)
        {
            query.SetText(value);
        }
        /// <summary>
        /// Sets the display name, which AddView requires.
        /// </summary>
        public void SetThreadCulture(string value)
        {
            viewName.SetText(value);
        }
        /// <summary>
        /// Sets the view's Name, which delete, get and update require.
        /// </summary>
        public void ParseInt(string value)
        {
            viewId.SetText(value);
        }
        public void ApplyConfig(string value)
        {
            viewType.SetText(value);
        }
        /// <summary>
        /// Sets comma-separated field names, which BuildViewFields later splits on commas.
        /// </summary>
        public void SetRangeSpec(string value)
        {
            viewFields.SetText(value);
        }
        public void SetSoapAction(string value)
        {
            viewUrl.SetText(value);
        }
        public bool ResetSession()
        {
            return makeDefault;
        }
        /// <summary>
        /// Sets the flag sent as makeViewDefault by AddView and as the DefaultView attribute by
        /// UpdateView.
        /// </summary>
        public void BoolToBit(bool value)
        {
            makeDefault = value;
        }
        private void RequireListName()
        {
            if (listName.GetLength() == 0)
            {
                throw new PgpException(903, "List not specified.");
            }
        }
        private void RequireViewName()
        {
            if (viewName.GetLength() == 0)
            {
                throw new PgpException(901, "ViewName not specified.");
            }
        }
        private void RequireViewId()
        {
            if (viewId.GetLength() == 0)
            {
                throw new PgpException(902, "ViewId not specified.");
            }
        }
        private void RequireViewFields()
        {
            if (viewFields.GetLength() == 0)
            {
                throw new PgpException(SessionTimeoutCode, "ViewFields not specified.");
            }
        }
        /// <summary>
        /// The comparison is done by EqualToIgnoreCase on the buffer, so any case rules come from
        /// that method; an empty type is rejected the same way as an unknown one.
        /// </summary>
        private void ValidateViewType()
        {
            // Called by IsActive and PrepareUpdateView before Execute.
            if (!viewType.EqualsIgnoreCase("Calendar") && !viewType.EqualsIgnoreCase("Grid") && !viewType.EqualsIgnoreCase("Html"))
            {
                throw new PgpException(InvalidViewTypeError, "Invalid ViewType. ViewType must be one of the values \"Calendar\", \"Grid\" or \"Html\".");
            }
        }
        /// <summary>
        /// Counts child nodes at basePath plus path through GetNodeIndex; any exception yields 0,
        /// so a loop over a missing node runs zero times.
        /// </summary>
        private int CountNodes(string path)
        {
            TextBuffer fullPath = new TextBuffer();
            int count = 0;
            try
            {
                fullPath.SetText(basePath.GetText());
                fullPath.Add(path);
                SelectPath(fullPath.GetText());
                count = this.GetNodeIndex();
            }
            catch (System.Exception)
            {
            }
            return count;
        }
        /// <summary>
        /// Copies Name, DisplayName, Type, Url and DefaultView of the selected node into viewId,
        /// viewName, viewType, viewUrl and makeDefault; unlike CountNodes and ReadNode, it lets
        /// exceptions propagate.
        /// </summary>
        private void ReadViewProperties(string path)
        {
            TextBuffer fullPath = new TextBuffer();
            fullPath.SetText(basePath.GetText());
            fullPath.Add(path);
            SelectPath(fullPath.GetText());
            this.ParseInt(this.LookupPrefix("Name"));
            this.SetThreadCulture(this.LookupPrefix("DisplayName"));
            this.ApplyConfig(this.LookupPrefix("Type"));
            this.SetSoapAction(this.LookupPrefix("Url"));
            this.BoolToBit(this.GetResponseBool("DefaultView"));
        }
        private void ReadNode(string path, int mode, TextBuffer target)
        {
            TextBuffer fullPath = new TextBuffer();
            TextBuffer content = new TextBuffer();
            try
            {
                // The target is cleared first, so a failed read leaves it empty rather than
                // holding stale text.
                target.Clear();
                fullPath.SetText(basePath.GetText());
                fullPath.Add(path);
                SelectPath(fullPath.GetText());
                if (mode == 1)
                {
                    target.SetText(((SoapClientCall)this).GetCharsetModeValue());
                }
                else
                {
                    if (mode == 0)
                    {
                        target.SetText(this.GetBodyContent());
                    }
                    else
                    {
                        if (mode == 2)
                        {
                            content.SetText(this.GetBodyContent());
                            // Empty styles leave the target empty instead of producing an empty
                            // wrapper element.
                            if (content.GetLength() > 0)
                            {
                                target.SetText("<CalendarViewStyles>");
                                target.AppendXmlText(content.GetText());
                                target.Add("</CalendarViewStyles>");
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// An empty read, including a failed one, returns the default, so a missing /View/RowLimit
        /// with default 100 gives 100.
        /// </summary>
        private int ReadIntNode(string path, int defaultValue)
        {
            TextBuffer number = new TextBuffer();
            this.ReadNode(path, 0, number);
            if (number.GetLength() == 0)
            {
                return defaultValue;
            }
            return number.ToInt();
        }
        private void ReadViewFields()
        {
            TextBuffer fieldPath = new TextBuffer();
            int count = this.CountNodes("/View/ViewFields");
            viewFields.Clear();
            // Children are addressed from 1 as basePath + /View/ViewFields/[1], [2] and so on;
            // Name values Title and Created become Title,Created.
            for (int i = 0; i < count; i++)
            {
                fieldPath.SetText(basePath.GetText());
                fieldPath.Add("/View/ViewFields/[");
                fieldPath.Append(i + 1);
                fieldPath.Add("]");
                SelectPath(fieldPath.GetText());
                string fieldName = LookupPrefix("Name");
                if (viewFields.GetLength() > 0)
                {
                    viewFields.Add(",");
                }
                viewFields.Add(fieldName);
            }
        }
        private void BuildViewFields(TextBuffer target)
        {
            StringTokenizer tokenizer = new StringTokenizer();
            target.SetText("<ViewFields>");
            tokenizer.Initialize(viewFields.GetText(), ",");
            // The reverse of ReadViewFields: Title,Created becomes two FieldRef elements inside
            // ViewFields.
            while (tokenizer.HasMoreTokens())
            {
                target.Add("<FieldRef Name=\"");
                target.Add(tokenizer.NextToken());
                target.Add("\" />");
            }
            target.Add("</ViewFields>");
        }
        private void BuildRowLimit(TextBuffer target)
        {
            // SetText overwrites the target, so Execute can reuse one buffer after sending the
            // field list; rowLimit 100 gives a paged RowLimit element with the text 100.
            target.SetText("<RowLimit Paged='TRUE'>");
            target.Append(rowLimit);
            target.Add("</RowLimit>");
        }
        private void AppendAttribute(string name, string value, TextBuffer target)
        {
            // A value whose length is zero is left out; name Url with value x appends a space
            // followed by Url='x'.
            if (((SecurityProvider)this).GetLength(value) > 0)
            {
                target.Add(" ");
                target.Add(name);
                target.Add("='");
                target.Add(value);
                target.Add("'");
            }
        }
        private void BuildViewAttributes()
        {
            TextBuffer attributes = new TextBuffer();
            AppendAttribute("Name", viewId.GetText(), attributes);
            // DefaultView is never empty, so it is always written; the other attributes appear
            // only when set.
            AppendAttribute("DefaultView", makeDefault ? "TRUE" : "FALSE", attributes);
            AppendAttribute("Type", viewType.GetText(), attributes);
            AppendAttribute("DisplayName", viewName.GetText(), attributes);
            AppendAttribute("Url", viewUrl.GetText(), attributes);
            this.AddNamedParameter("View", attributes.GetText(), "");
        }
        private void Execute()
        {
            TextBuffer fields = new TextBuffer();
            TextBuffer viewPath = new TextBuffer();
            int count = 0;
            // The security call and the list-name check run for every command, including 0, which
            // then returns.
            IsPlatformSecurityEnabled();
            RequireListName();
            int currentCommand = command;
            switch (currentCommand)
            {
                // Command 0, or any unknown value, sends nothing.
                default:
                    return;
                case CommandAdd:
                    BuildSoapHeaders("AddView", basePath);
                    // Plain values go through SetXmlResponse, and XML fragments go through
                    // AddXmlParameter.
                    this.SetXmlResponse("listName", listName.GetText());
                    this.SetXmlResponse("viewName", viewName.GetText());
                    BuildViewFields(fields);
                    AddXmlParameter("viewFields", fields.GetText());
                    AddXmlParameter("query", query.GetText());
                    BuildRowLimit(fields);
                    AddXmlParameter("rowLimit", fields.GetText());
                    this.SetXmlResponse("type", viewType.GetText());
                    // Lowercase true or false here, whereas UpdateView's DefaultView attribute
                    // uses TRUE or FALSE.
                    this.SetXmlResponse("makeViewDefault", makeDefault ? "true" : "false");
                    // Every parameter is added before this call, and every node read comes after
                    // it.
                    base.ParseLong(this.ViewsServicePath.GetText());
                    // The add reads back properties, query and fields but not RowLimit, so
                    // rowLimit keeps the value that was sent.
                    ReadViewProperties("/View");
                    this.ReadNode("/View/Query", 1, query);
                    ReadViewFields();
                    return;
                case CommandDelete:
                    BuildSoapHeaders("DeleteView", basePath);
                    this.SetXmlResponse("listName", listName.GetText());
                    // The viewName parameter carries viewId, the view's Name, not the display
                    // name.
                    this.SetXmlResponse("viewName", viewId.GetText());
                    base.ParseLong(this.ViewsServicePath.GetText());
                    return;
                case CommandGet:
                    BuildSoapHeaders("GetView", basePath);
                    this.SetXmlResponse("listName", listName.GetText());
                    this.SetXmlResponse("viewName", viewId.GetText());
                    base.ParseLong(this.ViewsServicePath.GetText());
                    ReadViewProperties("/View");
                    // Raw text of the whole /View node, which ReadViewProperties left selected; it
                    // is kept for the RawEntry property.
                    rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());
                    this.ReadNode("/View/Query", 1, query);
                    // ViewData and CalendarViewStyles stay empty when their nodes are missing,
                    // because ReadNode swallows errors.
                    this.ReadNode("/View/ViewData", 1, calendarViewData);
                    this.ReadNode("/View/CalendarViewStyles", 2, calendarViewStyles);
                    ReadViewFields();
                    rowLimit = ReadIntNode("/View/RowLimit", DefaultRowLimit);
                    return;
                case CommandGetCollection:
                    // The stacks are cleared only when storing, so with StoreViews off they keep
                    // earlier results.
                    if (storeViews)
                    {
                        viewIds.Clear();
                        viewNames.Clear();
                        viewTypes.Clear();
                        viewUrls.Clear();
                        viewDefaults.Clear();
                    }
                    BuildSoapHeaders("GetViewCollection", basePath);
                    this.SetXmlResponse("listName", listName.GetText());
                    base.ParseLong(this.ViewsServicePath.GetText());
                    count = this.CountNodes("/Views");
                    for (int i = 0; i < count; i++)
                    {
                        viewPath.SetText(basePath.GetText());
                        // Each view is selected as basePath + /Views/[i], counting from 1.
                        viewPath.Add("/Views/[");
                        viewPath.Append(i + 1);
                        viewPath.Add("]");
                        SelectPath(viewPath.GetText());
                        rawEntry.SetText(((SoapClientCall)this).GetCharsetModeValue());
                        string itemName = LookupPrefix("Name");
                        string itemDisplayName = LookupPrefix("DisplayName");
                        string itemType = LookupPrefix("Type");
                        string itemUrl = LookupPrefix("Url");
                        bool itemDefault = GetResponseBool("DefaultView");
                        // The values are pushed into all five stacks in the same order, so one
                        // index refers to one view across them.
                        if (storeViews)
                        {
                            viewIds.PushString(itemName);
                            viewNames.PushString(itemDisplayName);
                            viewTypes.PushString(itemType);
                            viewUrls.PushString(itemUrl);
                            viewDefaults.PushString(itemDefault ? "True" : "False");
                        }
                        // The listener hears about every view whether or not StoreViews is on, and
                        // the values are looked up again from the selected node.
                        this.NotifyViewItem(this.LookupPrefix("Name"), this.LookupPrefix("DisplayName"), this.LookupPrefix("Type"), this.LookupPrefix("Url"), this.GetResponseBool("DefaultView"));
                    }
                    return;
                case CommandUpdate:
                    BuildSoapHeaders("UpdateView", basePath);
                    this.SetXmlResponse("listName", listName.GetText());
                    this.SetXmlResponse("viewName", viewId.GetText());
                    // Unlike AddView, the view's properties are sent as attributes of a single
                    // View parameter.
                    BuildViewAttributes();
                    AddXmlParameter("query", query.GetText());
                    BuildViewFields(fields);
                    AddXmlParameter("viewFields", fields.GetText());
                    BuildRowLimit(fields);
                    AddXmlParameter("rowLimit", fields.GetText());
                    base.ParseLong(this.ViewsServicePath.GetText());
                    ReadViewProperties("/View");
                    this.ReadNode("/View/Query", 1, query);
                    ReadViewFields();
                    // A missing RowLimit after an update sets rowLimit back to 100.
                    rowLimit = ReadIntNode("/View/RowLimit", DefaultRowLimit);
                    return;
            }
        }
        public override void Reset()
        {
            // Null buffers are recreated before base.Reset, so the Clear calls below always have
            // an object to work on.
            if (listName == null)
            {
                listName = new TextBuffer();
            }
            if (viewName == null)
            {
                viewName = new TextBuffer();
            }
            if (viewId == null)
            {
                viewId = new TextBuffer();
            }
            if (viewUrl == null)
            {
                viewUrl = new TextBuffer();
            }
            if (viewType == null)
            {
                viewType = new TextBuffer();
            }
            if (rawEntry == null)
            {
                rawEntry = new TextBuffer();
            }
            if (viewFields == null)
            {
                viewFields = new TextBuffer();
            }
            if (query == null)
            {
                query = new TextBuffer();
            }
            if (basePath == null)
            {
                basePath = new TextBuffer();
            }
            if (calendarViewData == null)
            {
                calendarViewData = new TextBuffer();
            }
            if (calendarViewStyles == null)
            {
                calendarViewStyles = new TextBuffer();
            }
            base.Reset();
            listName.Clear();
            viewName.Clear();
            viewId.Clear();
            viewUrl.Clear();
            viewType.Clear();
            viewFields.Clear();
            query.Clear();
            rawEntry.Clear();
            basePath.Clear();
            calendarViewData.Clear();
            calendarViewStyles.Clear();
            // Reset leaves storeViews and the five stacks untouched.
            makeDefault = false;
            command = 0;
            rowLimit = DefaultRowLimit;
        }
        public void IsActive()
        {
            // Add needs viewName, viewFields and a valid type, and Execute checks the list name.
            // The command is set before the checks, so a failed check still leaves it at 1.
            command = 1;
            RequireViewName();
            RequireViewFields();
            ValidateViewType();
            Execute();
        }
        public void SwitchPort()
        {
            // Delete needs only viewId besides the list name.
            command = 2;
            RequireViewId();
            Execute();
        }
        public void OnRequestComplete()
        {
            // Get needs viewId; once it finishes, the view buffers, query, calendar data, raw
            // entry and rowLimit hold what was read.
            command = 3;
            RequireViewId();
            Execute();
        }
        public void PrepareGetViewCollection()
        {
            // No view checks here; only the list name is required.
            command = 4;
            Execute();
        }
        public void PrepareUpdateView()
        {
            // Update needs viewId and a valid type.
            command = 5;
            RequireViewId();
            ValidateViewType();
            Execute();
        }
        public void NotifyViewItem(string id, string displayName, string type, string url, bool isDefault)
        {
            // Without an IAckHandler owner, items are dropped without notice.
            if (listener != null)
            {
                listener.OnCertificateEvent(id, displayName, type, url, isDefault);
            }
        }
        public override void WriteTokenCode(int code, string text)
        {
            // Status codes and text go to the listener's OnStatusChanged when a listener is set.
            if (listener != null)
            {
                listener.OnStatusChanged(code, text);
            }
        }
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            // Properties are matched by name in turn. Most of them are read-only and answer only
            // when valueless, so a value given for one of them falls through to
            // base.ApplyConfigProperty.
            if (property.IsNamed("RowLimit"))
            {
                if (property.IsValueless())
                {
                    return rowLimit.ToString() ?? "";
                }
                // Setting RowLimit falls through to the final empty-string return.
                rowLimit = property.GetIntValue();
            }
            else
            {
                if (property.IsNamed("CalendarViewData") && property.IsValueless())
                {
                    return calendarViewData.GetText();
                }
                else
                {
                    if (property.IsNamed("CalendarViewStyles") && property.IsValueless())
                    {
                        return calendarViewStyles.GetText();
                    }
                    else
                    {
                        if (property.IsNamed("StoreViews"))
                        {
                            if (property.IsValueless())
                            {
                                return storeViews.ToString() ?? "";
                            }
                            // The setting affects only later GetViewCollection calls; stacks that
                            // are already filled stay as they are.
                            storeViews = property.GetBooleanValue();
                            return "";
                        }
                        else
                        {
                            if (property.IsNamed("ViewCount") && property.IsValueless())
                            {
                                // Count of viewIds, which is filled only while StoreViews is on.
                                return viewIds.Count().ToString() ?? "";
                            }
                            else
                            {
                                if (property.IsNamed("ViewId") && property.IsValueless())
                                {
                                    int idIndex = property.GetIndex();
                                    // An index above Count returns an empty string, and any other
                                    // index goes to the stack's ItemAsText; names, types, URLs and
                                    // defaults follow the same pattern.
                                    if (idIndex > viewIds.Count())
                                    {
                                        return "";
                                    }
                                    return viewIds.ItemAsText(idIndex);
                                }
                                else
                                {
                                    if (property.IsNamed("ViewName") && property.IsValueless())
                                    {
                                        int nameIndex = property.GetIndex();
                                        if (nameIndex > viewNames.Count())
                                        {
                                            return "";
                                        }
                                        return viewNames.ItemAsText(nameIndex);
                                    }
                                    else
                                    {
                                        if (property.IsNamed("ViewType") && property.IsValueless())
                                        {
                                            int typeIndex = property.GetIndex();
                                            if (typeIndex > viewTypes.Count())
                                            {
                                                return "";
                                            }
                                            return viewTypes.ItemAsText(typeIndex);
                                        }
                                        else
                                        {
                                            if (property.IsNamed("ViewURL") && property.IsValueless())
                                            {
                                                int urlIndex = property.GetIndex();
                                                if (urlIndex > viewUrls.Count())
                                                {
                                                    return "";
                                                }
                                                return viewUrls.ItemAsText(urlIndex);
                                            }
                                            else
                                            {
                                                if (property.IsNamed("ViewIsDefault") && property.IsValueless())
                                                {
                                                    int defaultIndex = property.GetIndex();
                                                    if (defaultIndex > viewDefaults.Count())
                                                    {
                                                        return "";
                                                    }
                                                    // Entries are the texts True or False pushed by the
                                                    // collection loop.
                                                    return viewDefaults.ItemAsText(defaultIndex);
                                                }
                                                else
                                                {
                                                    if (property.IsNamed("RawEntry") && property.IsValueless())
                                                    {
                                                        // Last raw entry read by GetView or by the
                                                        // collection loop.
                                                        return rawEntry.GetText();
                                                    }
                                                    else
                                                    {
                                                        // Names not handled here go to the base class.
                                                        return base.ApplyConfigProperty(property);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return "";
        }
    }
}
