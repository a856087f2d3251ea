/*
 * Drives a list-style SOAP service on top of the iRG base class, building requests for reading
 * list items, field versions and attachments, adding or deleting attachments, uploading a file,
 * and submitting New, Update or Delete batches. All reads and batch submits share the items
 * collection of iRN field sets: X and the version read add parsed rows to it, and SubmitBatch
 * turns every entry into one batch Method and then, when ReturnItems is on, replaces the
 * collection with the rows the server sends back. Every row read from a response, every attachment
 * URL and every error is passed to the owning iRH. A list name must be set through M before any
 * call that runs CheckListName, and the settings that shape queries and batches are read and
 * written through QZ.
 */
using System;


namespace talvoria
{
    // this class provides a logical abstraction from list web service
    // access and others
    internal sealed class iRw : iRG
    {
        /// <summary>
        /// Set only when the parent passed to the constructor is an iRH; while it stays null, h, o
        /// and FG forward nothing.
        /// </summary>
        private readonly iRH owner;
        ////////////////
        // properties
        // this collection is used to store
        // the items read from or sent to the list
        private RCi items = new RCi();

        // holds the requested list name
        private RBx listName = new RBx();

        // holds the requested query properties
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
        /// <summary>
        /// When not null, I(itemId, fileName) reads the attachment data from this source and
        /// ignores both the local file setting and the given file name.
        /// </summary>
        private RCD attachmentSource;
        private RBx query = new RBx();
        /// <summary>
        /// Paging token: X clears items only while this holds no text, sends it once as the Paging
        /// position and then refills it from the response, so repeated X calls keep appending
        /// pages.
        /// </summary>
        private RBx positionNext = new RBx();
        private RBx scope = new RBx();
        /// <summary>
        /// Holds the raw text of the response entry only while the owner is being notified of that
        /// row, and is emptied again straight after.
        /// </summary>
        private RBx rawEntry = new RBx();
        private RBx rowLimit = new RBx();
        private RBx subfolder = new RBx();
        /// <summary>
        /// When it holds any text, it is placed inside the QueryOptions element as is and replaces
        /// every option X would build (folder, recurrence, paging, scope and DateInUtc).
        /// </summary>
        private RBx queryOptions = new RBx();

        // holds the local file name
        private RBO localFile = new RBO();

        // holds the requested view
        private RBx viewId = new RBx();


        public iRw(object parent, object context) : base(parent, context)
        {
            if (parent is iRH)
            {
                this.owner = (iRH)parent;
            }

            // An RBi thrown during initialization is swallowed, so construction still completes;
            // exceptions of any other type propagate out of the constructor.
            try
            {
                I();
            }
            catch (RBi)
            {
                // compensating for error on instantiation
                // just to activate the error property's objects
            }
        }

        ///////////////////////////////////////////////////
        // methods
        public string a()
        {
            return this.localFile.p();
        }

        public void D(string fileName)
        {
            this.localFile.M(fileName);
        }

        public void L(RCD source)
        {
            this.attachmentSource = source;
        }

        // this routine initializes this object
        public void I()
        {
            // initialize instance variables
            this.localFile.M("");
            // Every string setting is emptied and items is cleared, so after this CheckListName
            // throws until M sets a list name again.
            this.listName.q("");
            this.query.q("");
            this.positionNext.q("");
            this.scope.q("");
            this.rawEntry.q("");
            this.rowLimit.q("");
            this.subfolder.q("");
            this.queryOptions.q("");
            this.items.Clear();
            this.viewId.q("");
            // With these defaults a batch returns its result rows, keeps going after a failed
            // method, and X reads fields under their raw tag names and keeps fields the filter
            // does not name.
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
            this.attachmentSource = null;

            this.tC();
        }

        // This method attaches a file to a given ListItem
        public void I(string itemId, string fileName)
        {
            RBx resultPath = new RBx();
            RBx remoteName = new RBx();
            RBf fileData = new RBf();
            this.c();
            // Throws RBi 903 before any request body is built when no list name is set.
            this.CheckListName();


            // replace local file name provided with a Base64
            // converted version of the actual file
            if (this.attachmentSource != null)
            {
                // The data source is chosen in this order: the attachment source object, then the
                // stored local file when AllowLocalFile is on and a local name is set, and
                // otherwise the fileName argument. For example, with AllowLocalFile on and no
                // local name, the data is read from fileName.
                this.J(this.attachmentSource, fileData);
            }
            else if (this.allowLocalFile)
            {
                if (this.localFile.s() > 0)
                {
                    this.z(this.localFile.p(), fileData);
                }
                else
                {
                    this.z(fileName, fileData);
                }
            }
            else
            {
                this.z(fileName, fileData);
            }


            // extract the file name from the standard file path
            remoteName.q(fileName);
            // The sent name keeps only the text after the slash position AD reports, so
            // "docs/a.txt" is sent as "a.txt"; a name without '/' is sent unchanged.
            if (remoteName.AD('/') >= 0)
            {
                remoteName.R(remoteName.AD('/') + 1);
            }

            this.s("AddAttachment", resultPath);
            this.ii("listName", this.listName.f());
            this.ii("listItemID", itemId);
            this.ii("fileName", remoteName.f());
            this.q("attachment", fileData.h(), fileData.w());
            fileData = null;

            // activate SOAP request
            this.ir(this.cbe.f(), true);
        }


        // This method opens up a new request such that another
        // new item would be added when the Update method is called
        public void g()
        {
            this.c();
            this.CheckListName();
            // Each entry now in items becomes one Method with Cmd New, or Moderate when Moderate
            // is set, and the batch is sent at once by SubmitBatch.
            this.SubmitBatch("New");
        }

        // This method removes an attachment from a given ListItem
        public void U(string itemId, string url)
        {
            RBx resultPath = new RBx();
            this.c();
            this.CheckListName();

            this.s("DeleteAttachment", resultPath);
            this.ii("listName", this.listName.f());
            this.ii("listItemID", itemId);
            this.ii("url", url);

            // activate SOAP request
            this.uN(this.cbe.f());
        }

        // This method submits the collected items for deletion
        public void s()
        {
            this.c();
            this.CheckListName();
            // Sends every entry in items with Cmd Delete, so the entries must identify the rows to
            // remove.
            this.SubmitBatch("Delete");
        }

        // This method retrieves the attachments of a given ListItem
        public void B(string itemId)
        {
            RBx resultPath = new RBx();
            RBx attachmentsPath = new RBx();

            this.c();
            this.CheckListName();

            this.s("GetAttachmentCollection", resultPath);
            this.ii("listName", this.listName.f());
            this.ii("listItemID", itemId);

            this.uN(this.cbe.f());

            attachmentsPath.q(resultPath.f());
            attachmentsPath.f("/Attachments");
            this.IJ(attachmentsPath.f());

            // Entries are addressed with 1-based positions, so for three attachments the paths end
            // in /[1], /[2] and /[3]; each URL goes through ResolvePath before the owner receives
            // it.
            for (int count = this.ya(), index = 0; index < count; index++)
            {
                RBx entryPath = new RBx();
                RBx url = new RBx();
                entryPath.q(attachmentsPath.f());
                entryPath.f("/[");
                entryPath.o(index + 1);
                entryPath.f("]");
                this.IJ(entryPath.f());
                ResolvePath(yg(), url);
                this.h(url.f());
            }

            ((RHH)this).c();
        }

        // This method retrieves the versions of a field of a given ListItem
        public void I(string listId, string itemId, string fieldName)
        {
            RBx resultPath = new RBx();
            RBx versionPath = new RBx();

            // Unlike the other list calls there is no CheckListName here, because the list is
            // named by the listId argument.
            this.c();

            this.s("GetVersionCollection", resultPath);
            this.ii("strlistID", listId);
            this.ii("strlistItemID", itemId);
            this.ii("strFieldName", fieldName);

            this.uN(this.cbe.f());

            // Response rows are parsed only when dzv is true; otherwise nothing is added to items
            // and the owner gets no row calls.
            if (this.dzv)
            {
                versionPath.q(resultPath.f());
                versionPath.f("/Versions/");
                this.IJ(versionPath.f());

                for (int count = this.ya(), index = 0; index < count; index++)
                {
                    versionPath.q(resultPath.f());
                    versionPath.f("/Versions/Version[");
                    versionPath.o(index + 1);
                    versionPath.f("]");
                    this.IJ(versionPath.f());

                    // instantiate a new collection of fields
                    iRN newItem = new iRN();
                    // items is not cleared first, so the versions of each call are added after
                    // whatever the collection already holds.
                    this.items.Add(newItem);
                    iRN current = (iRN)this.items.c();

                    for (int fieldIndex = 0; fieldIndex < this.yf(); fieldIndex++)
                    {
                        string name = this.Iy(fieldIndex);
                        current.q();
                        current.o(name);
                        current.R(this.IA(fieldIndex));
                    }

                    this.rawEntry.q(((ifl)this).f());
                    // The owner gets the version's zero-based index with null id, title and
                    // created values, while rawEntry holds the entry text.
                    o(index, null, null, null);
                    this.rawEntry.w();
                }
            }

            ((RHH)this).c();
        }

        // this routine retreives a list of Items from the given list
        public void X()
        {
            RBx resultPath = new RBx();
            RBx itemPath = new RBx();
            RBx viewFields = new RBx();

            this.c();
            this.CheckListName();

            // first chance: prepare SOAP envelope's body
            this.s("GetListItems", resultPath);

            // second chance:
            // GetList Request variables, this variables are declared
            // at the SOAPBodyType level
            this.ii("listName", this.listName.f());
            // The requested view is sent as viewName and also decides below whether the generated
            // viewFields are sent.
            this.ii("viewName", this.viewId.f());
            this.ic("query", this.query.f());

            // start a new collection unless a next page is requested
            if (this.positionNext.n() == 0)
            {
                // Only the first page starts a new collection; a call with a paging token adds its
                // rows after those already read.
                this.items.Clear();

            }

            // check if data should be read from rs:data element or be 
            // extracted from a given viewFields option.
            this.@if(viewFields, this.useRawTagNames);
            // With IncludeFieldsWithViewId on, the generated viewFields are always sent; with it
            // off they are sent only when no view is set. For example, ViewId set and
            // IncludeFieldsWithViewId off gives an empty viewFields value.
            this.ic("viewFields", (includeFieldsWithViewId ? viewFields.f() : (viewId.n() > 0 ? "" : viewFields.f())));

            this.ii("rowLimit", this.rowLimit.f());
            RBx options = new RBx();
            options.q("<QueryOptions>");
            // A non-empty QueryOptions setting replaces the whole generated option set, so paging,
            // folder, scope and DateInUtc settings are then not sent.
            if (this.queryOptions.n() > 0)
            {
                options.f(this.queryOptions.f());
            }
            else
            {
                // set folder variable
                if (this.subfolder.n() > 0)
                {
                    options.f("<Folder>");
                    options.f(this.subfolder.f());
                    options.f("</Folder>");
                }

                // Produce IncludeRecurrence Information
                if (this.expandRecurrence == true)
                {
                    options.f("<ExpandRecurrence>TRUE</ExpandRecurrence>");
                }

                // ListItemCollectionPositionNext Information
                if (this.positionNext.n() > 0)
                {
                    options.f("<Paging ListItemCollectionPositionNext=\"");
                    // The token goes through Gc rather than f, and it is cleared right after it is
                    // placed here; the response read below sets it again.
                    options.Gc(this.positionNext.f());
                    options.f("\" />");
                    this.positionNext.w();
                }

                // view attributes
                if (this.scope.n() > 0)
                {
                    options.f("<ViewAttributes Scope=\"");
                    options.f(this.scope.f());
                    options.f("\" />");
                }

                // DateInUtc
                options.f("<DateInUtc>");
                // DateInUtc is always written as TRUE or FALSE whenever the options are generated.
                options.f(this.dateInUtc ? "TRUE" : "FALSE");
                options.f("</DateInUtc>");
            }
            options.f("</QueryOptions>");
            this.ic("queryOptions", options.f());

            // web server settings <- not used
            this.ii("webID", "");

            // activate SOAP request
            this.uN(this.cbe.f());

            if (this.dzv)
            {
                itemPath.q(resultPath.f());
                itemPath.f("/listitems/rs:data/");
                this.IJ(itemPath.f());

                // obtain new list item collection position variable
                this.positionNext.q(this.ue("ListItemCollectionPositionNext"));

                // read each returned row
                for (int count = this.ya(), index = 0; index < count; index++)
                {
                    itemPath.q(resultPath.f());
                    itemPath.f("/listitems/rs:data/[");
                    itemPath.o(index + 1);
                    itemPath.f("]");
                    this.IJ(itemPath.f());


                    // instantiate a new collection of field
                    iRN newItem = new iRN();
                    this.items.Add(newItem);
                    iRN current = (iRN)this.items.c();

                    for (int fieldIndex = 0; fieldIndex < this.yf(); fieldIndex++)
                    {
                        // update fieldname to view fields name for accurate access to
                        // fieldname
                        string fieldName = this.Iy(fieldIndex);


                        // detect tagname of field if it's not tagname
                        RBx tagName = new RBx();
                        // With UseRawTagNames off, each response field name is passed through n to
                        // get the tag name that is stored instead.
                        if (this.useRawTagNames != true)
                        {
                            // propose temporary field name (without @)
                            RBx proposedName = new RBx();
                            proposedName.q(fieldName);

                            // detect actual shadow name
                            this.n(proposedName, tagName);
                            fieldName = tagName.f();
                        }

                        // iE decides from the field name and IncludeUnspecifiedFields whether the
                        // field is kept; a skipped field adds nothing to the row.
                        if (this.iE(fieldName, this.includeUnspecifiedFields))
                        {
                            current.q();
                            current.o(fieldName); //strFieldName
                            current.R(this.IA(fieldIndex)); //field value
                        }

                    }

                    this.rawEntry.q(((ifl)this).f());
                    // The owner gets the zero-based row index and the ows_ID, ows_Title and
                    // ows_Created values of the current entry.
                    o(index, this.ue("ows_ID"), this.ue("ows_Title"), this.ue("ows_Created"));
                    this.rawEntry.w();
                }
            }

            ((RHH)this).c();
        }

        // this method returns specified shadow value
        public string Y(int index, string fieldName)
        {
            // Searches the fields of one stored row in order and returns the value of the first
            // field whose name K reports as equal, or "" when none matches. The search moves that
            // row's current field, which afterwards points at the match or at the last field.
            iRN item = (iRN)this.items.s(index);

            for (int fieldIndex = 0; fieldIndex < item.B(); fieldIndex++)
            {
                item.B(fieldIndex);
                if (K(item.n(), fieldName) == 0)
                {
                    return item.M();
                }
            }

            return "";
        }

        // this routine updates the current request in progress.
        public void D()
        {
            this.c();
            this.CheckListName();
            this.SubmitBatch("Update");
        }

        // this routine uploads a generic file to its specified remote location
        public void n(string remoteName)
        {
            // Upload needs either a local file name or a non-null l value, and a non-empty remote
            // name; otherwise RBi with code iRG.t is thrown before any request state is touched.
            if (this.localFile.s() == 0 && ((iVf)this).l == null)
            {
                throw new RBi(iRG.t, "The local filename you provided is invalid.");
            }
            if (remoteName.Length == 0)
            {
                throw new RBi(iRG.t, "The remote filename you provided is invalid.");
            }

            // reinstantiate SOAP
            base.tF();
            this.Ep(1);

            base.R(base.I());
            this.o(this.f());
            base.T();

            base.R();
            if (((iVf)this).l == null)
            {
                // The local file name is handed on only when l is null, so when l is set it is
                // used instead of the file name.
                base.kx(this.a());
            }
            base.M(remoteName);
            this.jU(1);
        }


        // decomposes a virtual url (still works well with UNC)
        // http://host:1212/test1/test2/test3//level1/level2/level3/test.txt
        //
        // Crawling scheme:
        // uri.RelativePath = level1/level2/level3/test.txt
        // uri.Authority = host:1212
        private void ResolvePath(string reference, RBx result)
        {
            RBx remainder = new RBx();
            RBx lastPart = new RBx();
            remainder.q(reference);

            int lastSlash = remainder.AU("/"); // position of last delimiter /
            int doubleSlash = remainder.AU("//"); // position of two subsequent delimiters

            // check for validity of given reference
            if (lastSlash < 0 || doubleSlash < 0 || ((doubleSlash + 1) == lastSlash))
            {
                result.q(reference);
                return;
            }

            // crawling back the reference
            lastPart.q(remainder.Av(lastSlash + 1));
            remainder.p(0, lastSlash);
            this.ResolvePath(remainder.f(), result);
            result.f("/");
            result.GL(lastPart.f());
        }



        /////////////////////////
        // checks
        private void CheckListName()
        {

            // Shared guard for all calls that address the list by name; the error code is 903.
            if (listName.n() == 0)
            {
                throw new RBi(903, "No ListName has been specified.");
            }
        }

        /// <summary>
        /// Builds one Batch element from items and sends it as UpdateListItems. The batch carries
        /// OnError Continue or Return, a RootFolder when a subfolder is set, and DateInUtc when
        /// that flag is on. For two entries and command Update it holds Method ID="0" Cmd="Update"
        /// and Method ID="1" Cmd="Update", each with its fields; when Moderate is on, every Method
        /// uses Cmd Moderate instead.
        /// </summary>
        private void SubmitBatch(string command)
        {
            RBx batch = new RBx();
            RBx fieldName = new RBx();
            RBx internalName = new RBx();
            RBx resultPath = new RBx();
            RBx rowPath = new RBx();

            if (this.continueOnError == true)
            {
                batch.q("<Batch OnError=\"Continue\"");
            }
            else
            {
                batch.q("<Batch OnError=\"Return\"");
            }

            if (this.subfolder.n() > 0)
            {
                batch.f(" RootFolder=\"");
                batch.f(this.subfolder.f());
                batch.f("\"");
            }
            if (this.dateInUtc == true)
            {
                batch.f(" DateInUtc=\"True\"");
            }
            batch.f(">");

            // loop through different methods                
            for (int method = 0; method < this.items.T(); method++)
            {
                batch.f("<Method ID=\"");
                batch.o(method);
                batch.f("\" Cmd=\"");
                if (this.moderate == true)
                {
                    batch.f("Moderate");
                }
                else
                {
                    batch.f(command);
                }
                batch.f("\">");

                // cast collection in hand to the proper type
                iRN entry = (iRN)items.s(method);

                // loop through the array of fields
                for (int fieldIndex = 0; fieldIndex < entry.B(); fieldIndex++)
                {
                    entry.B(fieldIndex);
                    // When T reports 0 for the field's raw entry, a Field element is written under
                    // the internal name from Y, with the value escaped through Gc when EscapeXML
                    // is on; otherwise the raw entry text is copied into the Method as is and the
                    // name and value are not used.
                    if (((RHH)this).T(entry.D()) == 0)
                    {
                        // get the internal field name
                        fieldName.q(entry.n());
                        this.Y(fieldName, internalName);

                        batch.f("<Field Name=\"");
                        batch.f(internalName.f());
                        batch.f("\">");
                        if (this.escapeXml)
                        {
                            batch.Gc(entry.M());
                        }
                        else
                        {
                            batch.f(entry.M());
                        }
                        batch.f("</Field>");
                    }
                    else
                    {
                        batch.f(entry.D());
                    }
                }
                batch.f("</Method>");
            }
            batch.f("</Batch>");
            this.s("UpdateListItems", resultPath);
            this.ii("listName", this.listName.f());
            this.ic("updates", batch.f());
            this.uN(this.cbe.f());
            this.X("UpdateListItems", "");

            // check pass back results
            if (this.returnItems == true)
            {
                rowPath.q(resultPath.f());
                rowPath.f("/Results/");
                this.IJ(rowPath.f());
                // The submitted entries are dropped here and replaced by the rows the server
                // returns; with ReturnItems off, items keeps the submitted entries.
                items.Clear();
                for (int count = this.ya(), index = 0; index < count; index++)
                {

                    rowPath.q(resultPath.f());
                    rowPath.f("/Results/[");
                    rowPath.o(index + 1);
                    rowPath.f("]/z:row");

                    // Result positions without a z:row are skipped, but the index still advances,
                    // so the indexes passed to the owner can have gaps.
                    if (this.Iu(rowPath.f()))
                    {
                        this.IJ(rowPath.f());

                        // instantiate a new collection of fields
                        iRN newItem = new iRN();
                        items.Add(newItem);
                        iRN current = (iRN)items.c();
                        for (int resultField = 0; resultField < this.yf(); resultField++)
                        {
                            current.q();
                            current.o(this.Iy(resultField));
                            current.R(this.IA(resultField));
                        }
                        this.rawEntry.q(((ifl)this).f());
                        o(index, this.ue("ows_ID"), this.ue("ows_Title"), this.ue("ows_Created"));
                        this.rawEntry.w();
                    }
                }
            }

            ((RHH)this).c();
        }

        public RCi J()
        {
            return this.items;
        }
        public void v(RCi collection)
        {
            // Replaces the collection used by later batch submits and reads; I() clears whatever
            // collection is held at that time.
            items = collection;
        }

        /////////////////////////////////////////
        // properties - message and error related
        public string n()
        {
            return this.listName.f();
        }
        public string R()
        {
            return this.positionNext.f();
        }
        public string z()
        {
            return this.query.f();
        }

        // property set
        public void M(string name)
        {
            this.listName.q(name);
        }
        public void Y(string position)
        {
            this.positionNext.q(position);
        }
        public void g(string text)
        {
            query.q(text);
        }
        public void h(string url)
        {
            // Attachment URLs are forwarded to the owner's yF and dropped when there is no owner.
            if (this.owner != null)
            {
                this.owner.yF(url);
            }
        }
        public void o(int index, string id, string title, string created)
        {
            if (this.owner != null)
            {
                // Row notifications go to the owner's AV and are dropped when there is no owner.
                this.owner.AV(index, id, title, created);
            }
        }

        // bubbling error feedback to a higher level in object hierarchy
        public override void FG(int code, string message)
        { // catching generic passback from abstract class iRG
            if (this.owner != null)
            {
                // Errors raised through the iRG base are sent to the owner's kk, and are dropped
                // when there is no owner.
                this.owner.kk(code, message);
            }
        }

        /// <summary>
        /// Handles reads and writes of named settings: when the property's T() is true the current
        /// value is returned, otherwise the value is stored from e() for text settings or U() for
        /// flags and "" is returned. Names not listed here fall through to the base class.
        /// </summary>
        protected internal override string QZ(RHB property)
        {
            if (property.w("RowLimit"))
            {
                if (property.T() == true)
                {
                    return this.rowLimit.f();
                }
                this.rowLimit.q(property.e());
            }
            else if (property.w("RawEntry"))
            {
                if (property.T() == true)
                {
                    return this.rawEntry.f();
                }
                this.rawEntry.q(property.e());
            }
            else if (property.w("Subfolder"))
            {
                if (property.T() == true)
                {
                    return this.subfolder.f();
                }
                this.subfolder.q(property.e());
            }
            else if (property.w("ExpandRecurrence"))
            {
                if (property.T() == true)
                {
                    // A flag is read back as "True" or "False" through bool.ToString.
                    return this.expandRecurrence.ToString() ?? "";
                }
                this.expandRecurrence = property.U();
            }
            else if (property.w("IncludeUnspecifiedFields"))
            {
                if (property.T() == true)
                {
                    return this.includeUnspecifiedFields.ToString() ?? "";
                }
                this.includeUnspecifiedFields = property.U();
            }
            else if (property.w("Scope"))
            {
                if (property.T() == true)
                {
                    return this.scope.f();
                }
                this.scope.q(property.e());
            }
            else if (property.w("QueryOptions"))
            {
                if (property.T() == true)
                {
                    return this.queryOptions.f();
                }
                this.queryOptions.q(property.e());
            }
            else if (property.w("ViewId"))
            {
                if (property.T() == true)
                {
                    return this.viewId.f();
                }
                // A non-empty ViewId is sent as viewName and, unless IncludeFieldsWithViewId is
                // on, suppresses the generated viewFields in X.
                this.viewId.q(property.e());
            }
            else if (property.w("ReturnItems"))
            {
                if (property.T() == true)
                {
                    return this.returnItems.ToString() ?? "";
                }
                this.returnItems = property.U();
            }
            else if (property.w("Moderate"))
            {
                if (property.T() == true)
                {
                    return this.moderate.ToString() ?? "";
                }
                this.moderate = property.U();
            }
            else if (property.w("IncludeFieldsWithViewId"))
            {
                if (property.T() == true)
                {
                    return this.includeFieldsWithViewId.ToString() ?? "";
                }
                this.includeFieldsWithViewId = property.U();
            }
            else if (property.w("ContinueOnError"))
            {
                if (property.T() == true)
                {
                    return this.continueOnError.ToString() ?? "";
                }
                this.continueOnError = property.U();
            }
            else if (property.w("EscapeXML"))
            {
                if (property.T() == true)
                {
                    return this.escapeXml.ToString() ?? "";
                }
                this.escapeXml = property.U();
            }
            else if (property.w("UseRawTagNames"))
            {
                if (property.T() == true)
                {
                    return this.useRawTagNames.ToString() ?? "";
                }
                // Turning this off makes X map every field name through n before storing it.
                this.useRawTagNames = property.U();
            }
            else if (property.w("AllowLocalFile"))
            {
                if (property.T() == true)
                {
                    return this.allowLocalFile.ToString() ?? "";
                }
                this.allowLocalFile = property.U();
            }
            else if (property.w("DateInUtc"))
            {
                if (property.T() == true)
                {
                    return this.dateInUtc.ToString() ?? "";
                }
                this.dateInUtc = property.U();
            }
            else
            {
                // Any name not matched above, including the local file and list name settings held
                // in this class, is handled by iRG's QZ.
                return base.QZ(property);
            }

            // no return value
            return "";
        }
    }
}
