/*
 * Manages the views of a named list through the remote operations AddView, DeleteView, GetView,
 * GetViewCollection and UpdateView. Callers fill the view properties through the public setters,
 * then call jU, jl, jg, jP or je. Each of these stores its action, checks the properties it needs
 * and calls Execute, which checks the list name, adds the parameters, hands j.f() to uN and then
 * reads results under xpathRoot back into the same fields. GetViewCollection reports each view to
 * an iRz owner through B and can also keep the results in the stored lists that QZ exposes.
 */
using System;

namespace talvoria {
    internal sealed class iRA : iRG {
        /// <summary>
        /// Error codes thrown by the Check methods; 903 for a missing list is written inline in
        /// CheckList.
        /// </summary>
        private const int ErrorViewNameMissing = 901;
        private const int ErrorViewIdMissing = 902;
        private const int ErrorViewFieldsMissing = 904;
        private const int ErrorInvalidViewType = 906;
        /// <summary>
        /// Modes for ReadElement: text content, XML content, or text wrapped in a
        /// CalendarViewStyles element.
        /// </summary>
        private const int ReadText = 0;
        private const int ReadXml = 1;
        private const int ReadStyles = 2;
        /// <summary>
        /// Values of action, set by the public entry points; with ActionNone, Execute returns after
        /// its checks.
        /// </summary>
        private const int ActionNone = 0;
        private const int ActionAdd = 1;
        private const int ActionDelete = 2;
        private const int ActionGet = 3;
        private const int ActionGetCollection = 4;
        private const int ActionUpdate = 5;
        /// <summary>
        /// Row limit restored by tC and used when a response gives no RowLimit text.
        /// </summary>
        private const int DefaultRowLimit = 100;
        private bool defaultView;
        private int action;
        private int rowLimit;
        /// <summary>
        /// When true, GetViewCollection resets and refills the stored lists; it is read and written
        /// through QZ as "StoreViews".
        /// </summary>
        private bool storeViews;
        /// <summary>
        /// The owner cast to iRz, or null when the owner is not one; B and FG then do nothing.
        /// </summary>
        private iRz events;
        private RBx listName = new RBx();
        private RBx viewDisplayName = new RBx();
        private RBx viewId = new RBx();
        private RBx viewUrl = new RBx();
        private RBx viewType = new RBx();
        private RBx viewFields = new RBx();
        private RBx query = new RBx();
        /// <summary>
        /// Prefix for every path read from a response; each path is xpathRoot followed by a /View
        /// or /Views suffix.
        /// </summary>
        private RBx xpathRoot = new RBx();
        private RBx viewData = new RBx();
        private RBx calendarStyles = new RBx();
        /// <summary>
        /// XML of the view read by GetView, or of the last view visited by GetViewCollection.
        /// </summary>
        private RBx rawEntry = new RBx();
        /// <summary>
        /// Parallel lists filled per view by GetViewCollection when storeViews is set; one index
        /// addresses the same view in each list.
        /// </summary>
        private RBP storedIds = new RBP();
        private RBP storedNames = new RBP();
        private RBP storedTypes = new RBP();
        private RBP storedUrls = new RBP();
        private RBP storedDefaults = new RBP();
        /// <summary>
        /// Any RBi raised by the reset is swallowed, so construction still succeeds.
        /// </summary>
        public iRA(object owner, object context) : base(owner, context) {
            if (owner is iRz) {
                events = (iRz)owner;
            }
            try {
                tC();
            } catch (RBi) {
            }
        }
        public string Y() {
            return listName.f();
        }
        public string h() {
            return query.f();
        }
        public string U() {
            return viewDisplayName.f();
        }
        public string g() {
            return viewId.f();
        }
        public string e() {
            return viewType.f();
        }
        public string a() {
            return viewFields.f();
        }
        public string v() {
            return viewUrl.f();
        }
        public void T(string value) {
            listName.q(value);
        }
        public void h(string value) {
            query.q(value);
        }
        public void n(string value) {
            viewDisplayName.q(value);
        }
        public void g(string value) {
            viewId.q(value);
        }
        public void K(string value) {
            viewType.q(value);
        }
        public void c(string value) {
            viewFields.q(value);
        }
        public void s(string value) {
            viewUrl.q(value);
        }
        public bool c() {
            return defaultView;
        }
        public void f(bool value) {
            defaultView = value;
        }
        private void CheckList() {
            if (listName.n() == 0) {
                throw new RBi(903, "List not specified.");
            }
        }
        private void CheckViewName() {
            if (viewDisplayName.n() == 0) {
                throw new RBi(ErrorViewNameMissing, "ViewName not specified.");
            }
        }
        private void CheckViewId() {
            if (viewId.n() == 0) {
                throw new RBi(ErrorViewIdMissing, "ViewId not specified.");
            }
        }
        private void CheckViewFields() {
            if (viewFields.n() == 0) {
                throw new RBi(ErrorViewFieldsMissing, "ViewFields not specified.");
            }
        }
        private void CheckViewType() {
            // The type passes only if viewType.M is true for one of the three names; an empty type
            // fails, so both Add and Update need a type.
            if (!viewType.M("Calendar") && !viewType.M("Grid") && !viewType.M("Html")) {
                throw new RBi(ErrorInvalidViewType, "Invalid ViewType. ViewType must be one of the values \"Calendar\", \"Grid\" or \"Html\".");
            }
        }
        /// <summary>
        /// Any exception while locating the path yields 0, so loops over a missing section run zero
        /// times.
        /// </summary>
        private int CountChildren(string path) {
            RBx fullPath = new RBx();
            int count = 0;
            try {
                fullPath.q(xpathRoot.f());
                fullPath.f(path);
                IJ(fullPath.f());
                count = ya();
            } catch (System.Exception) {
            }
            return count;
        }
        /// <summary>
        /// Unlike ReadElement this does not catch, so an exception from IJ, Ig or ut reaches the
        /// caller of the operation.
        /// </summary>
        private void ReadView(string path) {
            RBx fullPath = new RBx();
            fullPath.q(xpathRoot.f());
            fullPath.f(path);
            IJ(fullPath.f());
            g(Ig("Name"));
            n(Ig("DisplayName"));
            K(Ig("Type"));
            this.s(Ig("Url"));
            f(ut("DefaultView"));
        }
        /// <summary>
        /// target.w() runs first and any later exception is swallowed, so a failed read leaves
        /// target as w() left it.
        /// </summary>
        private void ReadElement(string path, int mode, RBx target) {
            RBx fullPath = new RBx();
            RBx text = new RBx();
            try {
                target.w();
                fullPath.q(xpathRoot.f());
                fullPath.f(path);
                IJ(fullPath.f());
                if (mode == ReadXml) {
                    target.q(((ifl)this).f());
                } else if (mode == ReadText) {
                    target.q(yg());
                } else if (mode == ReadStyles) {
                    text.q(yg());
                    if (text.n() > 0) {
                        target.q("<CalendarViewStyles>");
                        target.GI(text.f());
                        target.f("</CalendarViewStyles>");
                    }
                }
            } catch (System.Exception) {
            }
        }
        /// <summary>
        /// Returns defaultValue when no text was read, e.g. a missing RowLimit gives 100; otherwise
        /// the text is converted by ii.
        /// </summary>
        private int ReadInt(string path, int defaultValue) {
            RBx text = new RBx();
            ReadElement(path, ReadText, text);
            if (text.n() == 0) {
                return defaultValue;
            }
            return text.ii();
        }
        private void ReadViewFields() {
            RBx path = new RBx();
            int count = CountChildren("/View/ViewFields");
            viewFields.w();
            for (int index = 0; index < count; index++) {
                path.q(xpathRoot.f());
                // XPath positions start at 1, hence index + 1: the first field is
                // /View/ViewFields/[1].
                path.f("/View/ViewFields/[");
                path.o(index + 1);
                path.f("]");
                IJ(path.f());
                string fieldName = Ig("Name");
                // Names are joined with commas, the separator BuildViewFields passes to tokens.D,
                // so a field list read back has the form the builders use.
                if (viewFields.n() > 0) {
                    viewFields.f(",");
                }
                viewFields.f(fieldName);
            }
        }
        /// <summary>
        /// Builds one FieldRef per comma-separated token inside ViewFields, e.g. "Title,Created"
        /// gives &lt;ViewFields&gt;&lt;FieldRef Name="Title" /&gt;&lt;FieldRef Name="Created"
        /// /&gt;&lt;/ViewFields&gt;.
        /// </summary>
        private void BuildViewFields(RBx buffer) {
            RBD tokens = new RBD();
            buffer.q("<ViewFields>");
            tokens.D(viewFields.f(), ",");
            while (tokens.n()) {
                buffer.f("<FieldRef Name=\"");
                buffer.f(tokens.J());
                buffer.f("\" />");
            }
            buffer.f("</ViewFields>");
        }
        /// <summary>
        /// With the default this gives &lt;RowLimit Paged='TRUE'&gt;100&lt;/RowLimit&gt;.
        /// </summary>
        private void BuildRowLimit(RBx buffer) {
            buffer.q("<RowLimit Paged='TRUE'>");
            buffer.o(rowLimit);
            buffer.f("</RowLimit>");
        }
        /// <summary>
        /// Adds a leading space and name='value' only when RHH.T gives a positive result for value,
        /// e.g. viewId V1 adds  Name='V1'.
        /// </summary>
        private void AppendAttribute(string name, string value, RBx buffer) {
            if (((RHH)this).T(value) > 0) {
                buffer.f(" ");
                buffer.f(name);
                buffer.f("='");
                buffer.f(value);
                buffer.f("'");
            }
        }
        /// <summary>
        /// Called only for Update; the collected attributes go to M as those of a View element.
        /// </summary>
        private void WriteViewAttributes() {
            RBx attributes = new RBx();
            AppendAttribute("Name", viewId.f(), attributes);
            AppendAttribute("DefaultView", defaultView ? "TRUE" : "FALSE", attributes);
            AppendAttribute("Type", viewType.f(), attributes);
            AppendAttribute("DisplayName", viewDisplayName.f(), attributes);
            AppendAttribute("Url", viewUrl.f(), attributes);
            M("View", attributes.f(), "");
        }
        private void Execute() {
            RBx buffer = new RBx();
            RBx path = new RBx();
            int count = 0;
            // base.c() runs before any check, and CheckList applies to every action, the
            // collection fetch included.
            base.c();
            CheckList();
            int current = action;
            switch (current) {
            // ActionNone or any unknown value returns without building a request.
            default:
                return;
            case ActionAdd:
                this.s("AddView", xpathRoot);
                this.ii("listName", listName.f());
                this.ii("viewName", viewDisplayName.f());
                // BuildViewFields and BuildRowLimit each begin with buffer.q, and each result is
                // passed to ic before the next builder runs, so these pairs must stay in this
                // order.
                BuildViewFields(buffer);
                ic("viewFields", buffer.f());
                ic("query", query.f());
                BuildRowLimit(buffer);
                ic("rowLimit", buffer.f());
                this.ii("type", viewType.f());
                // Add sends lower-case "true"/"false", while Update's attributes use
                // "TRUE"/"FALSE" and the stored defaults use "True"/"False".
                this.ii("makeViewDefault", defaultView ? "true" : "false");
                uN(j.f());
                // The created view is read back into the id, display name, type, url, default
                // flag, query and field list; rowLimit keeps the value that was sent.
                ReadView("/View");
                ReadElement("/View/Query", ReadXml, query);
                ReadViewFields();
                return;
            case ActionDelete:
                this.s("DeleteView", xpathRoot);
                this.ii("listName", listName.f());
                // Delete and Get name the view by viewId under viewName, while Add sends the
                // display name under that parameter.
                this.ii("viewName", viewId.f());
                uN(j.f());
                return;
            case ActionGet:
                this.s("GetView", xpathRoot);
                this.ii("listName", listName.f());
                this.ii("viewName", viewId.f());
                uN(j.f());
                ReadView("/View");
                // rawEntry is taken right after ReadView's IJ call, before the ReadElement calls
                // select other paths.
                rawEntry.q(((ifl)this).f());
                ReadElement("/View/Query", ReadXml, query);
                ReadElement("/View/ViewData", ReadXml, viewData);
                ReadElement("/View/CalendarViewStyles", ReadStyles, calendarStyles);
                ReadViewFields();
                rowLimit = ReadInt("/View/RowLimit", DefaultRowLimit);
                return;
            case ActionGetCollection:
                if (storeViews) {
                    // e() runs on the stored lists only when storeViews is on; with it off they
                    // keep what an earlier stored fetch left.
                    storedIds.e();
                    storedNames.e();
                    storedTypes.e();
                    storedUrls.e();
                    storedDefaults.e();
                }
                this.s("GetViewCollection", xpathRoot);
                this.ii("listName", listName.f());
                uN(j.f());
                // Each child of /Views is one view, visited by its 1-based position.
                count = CountChildren("/Views");
                for (int index = 0; index < count; index++) {
                    path.q(xpathRoot.f());
                    path.f("/Views/[");
                    path.o(index + 1);
                    path.f("]");
                    IJ(path.f());
                    rawEntry.q(((ifl)this).f());
                    string entryId = Ig("Name");
                    string entryName = Ig("DisplayName");
                    string entryType = Ig("Type");
                    string entryUrl = Ig("Url");
                    bool entryDefault = ut("DefaultView");
                    if (storeViews) {
                        storedIds.p(entryId);
                        storedNames.p(entryName);
                        storedTypes.p(entryType);
                        storedUrls.p(entryUrl);
                        storedDefaults.p(entryDefault ? "True" : "False");
                    }
                    // Every view goes to B whether or not storeViews is set; B's arguments are
                    // read again from the same path rather than taken from the locals.
                    B(Ig("Name"), Ig("DisplayName"), Ig("Type"), Ig("Url"), ut("DefaultView"));
                }
                return;
            // Update sends the attributes, query, fields and row limit, then reads back the view,
            // query, fields and rowLimit, which falls back to 100 when absent.
            case ActionUpdate:
                this.s("UpdateView", xpathRoot);
                this.ii("listName", listName.f());
                this.ii("viewName", viewId.f());
                WriteViewAttributes();
                ic("query", query.f());
                BuildViewFields(buffer);
                ic("viewFields", buffer.f());
                BuildRowLimit(buffer);
                ic("rowLimit", buffer.f());
                uN(j.f());
                ReadView("/View");
                ReadElement("/View/Query", ReadXml, query);
                ReadViewFields();
                rowLimit = ReadInt("/View/RowLimit", DefaultRowLimit);
                return;
            }
        }
        /// <summary>
        /// Null fields are recreated before base.tC, then each view field and xpathRoot gets w(),
        /// the flag and action are reset and rowLimit goes back to 100; storeViews and the stored
        /// lists are left as they are.
        /// </summary>
        public override void tC() {
            if (listName == null) {
                listName = new RBx();
            }
            if (viewDisplayName == null) {
                viewDisplayName = new RBx();
            }
            if (viewId == null) {
                viewId = new RBx();
            }
            if (viewUrl == null) {
                viewUrl = new RBx();
            }
            if (viewType == null) {
                viewType = new RBx();
            }
            if (rawEntry == null) {
                rawEntry = new RBx();
            }
            if (viewFields == null) {
                viewFields = new RBx();
            }
            if (query == null) {
                query = new RBx();
            }
            if (xpathRoot == null) {
                xpathRoot = new RBx();
            }
            if (viewData == null) {
                viewData = new RBx();
            }
            if (calendarStyles == null) {
                calendarStyles = new RBx();
            }
            base.tC();
            listName.w();
            viewDisplayName.w();
            viewId.w();
            viewUrl.w();
            viewType.w();
            viewFields.w();
            query.w();
            rawEntry.w();
            xpathRoot.w();
            viewData.w();
            calendarStyles.w();
            defaultView = false;
            action = ActionNone;
            rowLimit = DefaultRowLimit;
        }
        /// <summary>
        /// Add needs a display name, a field list and a valid type, on top of the list name checked
        /// in Execute.
        /// </summary>
        public void jU() {
            action = ActionAdd;
            CheckViewName();
            CheckViewFields();
            CheckViewType();
            Execute();
        }
        /// <summary>
        /// Delete needs only viewId besides the list name.
        /// </summary>
        public void jl() {
            action = ActionDelete;
            CheckViewId();
            Execute();
        }
        public void jg() {
            action = ActionGet;
            CheckViewId();
            Execute();
        }
        /// <summary>
        /// The collection fetch needs nothing beyond the list name.
        /// </summary>
        public void jP() {
            action = ActionGetCollection;
            Execute();
        }
        public void je() {
            action = ActionUpdate;
            CheckViewId();
            CheckViewType();
            Execute();
        }
        /// <summary>
        /// Forwards one view's values to events.WN when the owner is an iRz.
        /// </summary>
        public void B(string id, string displayName, string type, string url, bool isDefault) {
            if (events != null) {
                events.WN(id, displayName, type, url, isDefault);
            }
        }
        public override void FG(int code, string message) {
            if (events != null) {
                events.Pl(code, message);
            }
        }
        /// <summary>
        /// Each branch returns a value when setting.T() is true; when it is false, RowLimit stores
        /// setting.D() and StoreViews stores setting.U(). Other names with a false T(), and any
        /// unmatched name, go to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB setting) {
            if (setting.w("RowLimit")) {
                if (setting.T()) {
                    return rowLimit.ToString() ?? "";
                }
                // After a RowLimit write, control falls out of the if and returns "" at the end.
                rowLimit = setting.D();
            } else {
                if (setting.w("CalendarViewData") && setting.T()) {
                    return viewData.f();
                }
                if (setting.w("CalendarViewStyles") && setting.T()) {
                    return calendarStyles.f();
                }
                if (setting.w("StoreViews")) {
                    if (setting.T()) {
                        return storeViews.ToString() ?? "";
                    }
                    storeViews = setting.U();
                    return "";
                }
                if (setting.w("ViewCount") && setting.T()) {
                    return storedIds.s().ToString() ?? "";
                }
                if (setting.w("ViewId") && setting.T()) {
                    // An index above the list's s() count returns ""; otherwise L(index) on the
                    // matching list supplies the value, and the same index addresses the same view
                    // in each list.
                    int index = setting.s();
                    if (index > storedIds.s()) {
                        return "";
                    }
                    return storedIds.L(index);
                }
                if (setting.w("ViewName") && setting.T()) {
                    int index = setting.s();
                    if (index > storedNames.s()) {
                        return "";
                    }
                    return storedNames.L(index);
                }
                if (setting.w("ViewType") && setting.T()) {
                    int index = setting.s();
                    if (index > storedTypes.s()) {
                        return "";
                    }
                    return storedTypes.L(index);
                }
                if (setting.w("ViewURL") && setting.T()) {
                    int index = setting.s();
                    if (index > storedUrls.s()) {
                        return "";
                    }
                    return storedUrls.L(index);
                }
                if (setting.w("ViewIsDefault") && setting.T()) {
                    int index = setting.s();
                    if (index > storedDefaults.s()) {
                        return "";
                    }
                    return storedDefaults.L(index);
                }
                if (setting.w("RawEntry") && setting.T()) {
                    return rawEntry.f();
                }
                return base.QZ(setting);
            }
            return "";
        }
    }
}
