/*
 * Drives the Google Drive v3 REST API. Settings live in fields that ResetState sets to defaults
 * and that QZ reads and writes by name. Each public operation checks its arguments, builds a path
 * from the /drive/v3 constants and names query values. For writes it also builds a JSON body
 * through base.E, then passes the path, a method code and the body on to the base class.
 * BuildRequestUrl puts hostName in front of the path unless requestUrlIsAbsolute is set, and it
 * folds every q filter into one. Responses are read by /json paths into the resources,
 * childResources, permissions, changes and sharedDrives collections, with each item also reported
 * to eventSink; uploads use a resumable session kept in resumeUrl, with fpi as the resume offset.
 */
using rsdk;
using System;

namespace talvoria {
  /// <summary>
  /// Besides its own operations, the class implements the iYj callbacks at the end of the file by
  /// forwarding each one to eventSink, so when the owner is not an iYj the operations still run but
  /// no events are raised.
  /// </summary>
  class ijN: iAl, iYj, iYD, iPP {
    public const int i = 0;
    public const int x = 1;
    public const int fwk = 0;
    public const int fwl = 1;
    public const int fwm = 2;
    public const int fwn = 0;
    public const int fwo = 1;
    public const int fwp = 2;
    public const int A = 3;
    private const string AltParam = "alt";
    private const string IncludeItemsFromAllDrivesParam = "includeItemsFromAllDrives";
    private const string PageSizeParam = "pageSize";
    private const string PageTokenParam = "pageToken";
    private const string QueryParam = "q";
    private const string SupportsAllDrivesParam = "supportsAllDrives";
    private const string DriveIdParam = "driveId";
    private const string UseDomainAdminAccessParam = "useDomainAdminAccess";
    bool includeFolderProperties;
    bool includeItemsFromAllDrives;
    /// <summary>
    /// Filter for listing: 0 adds no mimeType query, 1 excludes folders and 2 keeps only folders;
    /// c(int) rejects anything else with code 202.
    /// </summary>
    int listResourcesMode;
    /// <summary>
    /// Corpus selector from 0 to 3, which GetCorpora turns into user, domain, drive or allDrives; 2
    /// also needs sharedDriveId and forces both the driveId and the includeItemsFromAllDrives
    /// values.
    /// </summary>
    int listResourcesScope;
    /// <summary>
    /// The three page-size limits use -1 to mean that no pageSize value is sent; ResetState starts
    /// all three at -1.
    /// </summary>
    int maxPermissionResults;
    int maxResults;
    int maxSharedDriveResults;
    /// <summary>
    /// Read-only result of the last ListResourcesInternal call, taken from /json/incompleteSearch.
    /// </summary>
    bool searchIncomplete;
    bool transferOwnership;
    bool useDomainAdminAccess;
    bool includeAllFields;
    /// <summary>
    /// Tc calls account.M() and then copies the about fields into it; ResetState makes the same M()
    /// call.
    /// </summary>
    ijm account = new ijm();
    /// <summary>
    /// Result collections: each list call either clears or extends its own collection, and each
    /// single-item get (Y, qB, qq) replaces its collection with what it fetched.
    /// </summary>
    RCi changes = new RCi();
    RCi childResources = new RCi();
    RCi permissions = new RCi();
    RCi queryParams = new RCi();
    RCi resources = new RCi();
    RCi sharedDrives = new RCi();
    /// <summary>
    /// changesPageToken and startPageToken are kept apart by the setters q and I; Ti prefers
    /// changesPageToken and falls back to startPageToken.
    /// </summary>
    RBx changesPageToken = new RBx();
    RBx childPageToken = new RBx();
    /// <summary>
    /// Export formats for Docs, Drawings, Sheets and Slides; each is either an extension such as
    /// pdf or an extension,mimeType pair, as read by GetExportMimeType.
    /// </summary>
    RBx docsExportFormat = new RBx();
    RBx drawingsExportFormat = new RBx();
    RBx sheetsExportFormat = new RBx();
    RBx slidesExportFormat = new RBx();
    RBx startPageToken = new RBx();
    RBx permissionPageToken = new RBx();
    /// <summary>
    /// Holds the upload data before UploadResource runs, and the downloaded or custom-request data
    /// after DownloadResource, ExportResource or R.
    /// </summary>
    RBf resourceData = new RBf();
    RBx resourcePageToken = new RBx();
    /// <summary>
    /// Resumable upload session URL, set from the Location header in CreateUploadSession and
    /// settable through K; Tu, UploadInOnePart and GZ send to it with requestUrlIsAbsolute set.
    /// </summary>
    RBx resumeUrl = new RBx();
    RBx sharedDriveId = new RBx();
    RBx sharedDrivePageToken = new RBx();
    /// <summary>
    /// These client times go into request bodies, and when set they suppress the times copied from
    /// a resource in X(name, parentIds) and BuildResourceMetadata.
    /// </summary>
    RBx clientCreatedTime = new RBx();
    RBx clientModifiedTime = new RBx();
    /// <summary>
    /// Base for every relative request path; BuildRequestUrl drops one trailing slash from it.
    /// </summary>
    RBx hostName = new RBx();
    public const int fwt = 0;
    public const int fwu = 1;
    public const int fwv = 2;
    public const int r = 3;
    public const int fww = 0;
    public const int fwx = 1;
    public const int fwy = 2;
    public const int fwz = 3;
    public const int C = 4;
    public const int fxa = 5;
    public const int O = 0;
    public const int H = 1;
    public const int fxb = 2;
    public const int l = 3;
    public const string fwa = "docx";
    public const string k = "png";
    public const string V = "xlsx";
    public const string fwb = "pptx";
    private const string DefaultHostName = "https://www.googleapis.com";
    /// <summary>
    /// Separator for the comma lists of parent and resource Ids that the methods take and that
    /// ParseResource builds.
    /// </summary>
    private const string IdSeparator = ",";
    public const string fwe = "application/vnd.google-apps.folder";
    public const string fwf = "application/vnd.google-apps.document";
    public const string fwg = "application/vnd.google-apps.drawing";
    public const string fwh = "application/vnd.google-apps.form";
    public const string fwi = "application/vnd.google-apps.script";
    public const string D = "application/vnd.google-apps.spreadsheet";
    public const string fwj = "application/vnd.google-apps.presentation";
    public const string fxe = "/drive/v3";
    public const string fxf = "/drive/v3/about";
    public const string fxg = "/drive/v3/changes";
    public const string N = "/drive/v3/files";
    public const string fxh = "/drive/v3/drives";
    public const string kc = "/upload/drive/v3/files";
    const string UploadContentLengthHeader = "X-Upload-Content-Length";
    const string UploadContentTypeHeader = "X-Upload-Content-Type";
    public const string kM = "/json/changes";
    public const string kX = "/json/files";
    public const string ko = "/json/nextPageToken";
    public const string kI = "/json/permissions";
    public const string kB = "/json/drives";
    /// <summary>
    /// Union of the four restriction bits 1, 2, 4 and 8 that X(driveId, name, set, unset) accepts.
    /// </summary>
    const int AllRestrictionFlags = 15;
    /// <summary>
    /// When true, BuildRequestUrl uses the path as the whole URL instead of putting hostName in
    /// front; the rd override clears it after each request unless an export probe is running.
    /// </summary>
    bool requestUrlIsAbsolute;
    /// <summary>
    /// True only while ExportResource sends its first request, so the rd override keeps
    /// requestUrlIsAbsolute and skips base.rd between the two export requests.
    /// </summary>
    bool exportProbeActive;
    /// <summary>
    /// Capability bits, one for each canXxx field that ParseSharedDrive reads, running from 1 for
    /// canAddChildren to 131072 for canTrashChildren in the order listed there.
    /// </summary>
    public const int fxc = 1;
    public const int fxd = 2;
    public const int Z = 4;
    public const int xi = 8;
    public const int xx = 16;
    public const int xq = 32;
    public const int xv = 64;
    public const int xg = 128;
    public const int xT = 256;
    public const int xb = 512;
    public const int xe = 1024;
    public const int xA = 2048;
    public const int xM = 4096;
    public const int xw = 8192;
    public const int xJ = 16384;
    public const int xr = 32768;
    public const int xD = 65536;
    public const int xs = 131072;
    /// <summary>
    /// Restriction bits: 1 adminManagedRestrictions, 2 copyRequiresWriterPermission, 4
    /// domainUsersOnly and 8 driveMembersOnly, the same as in ParseSharedDrive and the update in
    /// X(driveId, ...).
    /// </summary>
    public const int xU = 1;
    public const int xF = 2;
    public const int xC = 4;
    public const int xK = 8;
    /// <summary>
    /// Null unless the owner passed to the constructor implements iYj; every forwarding method at
    /// the end of the class checks it.
    /// </summary>
    iYj eventSink;
    /// <summary>
    /// ResetState runs after the base constructor, so the fields start at the same defaults that tC
    /// restores later.
    /// </summary>
    public ijN(object owner, object context): base(owner, context) {
      if(owner is iYj)
        eventSink = (iYj)owner;
      ResetState();
    }
    /// <summary>
    /// Restores the defaults. IncludeItemsFromAllDrives and IncludeAllFields start true and the
    /// page-size limits start at -1. The export formats become docx, png, xlsx and pptx, hostName
    /// becomes the googleapis base, and every collection, token and client time is emptied.
    /// </summary>
    void ResetState() {
      requestUrlIsAbsolute = false;
      includeFolderProperties = false;
      includeItemsFromAllDrives = true;
      this.listResourcesMode = 0;
      listResourcesScope = 0;
      this.maxPermissionResults = -1;
      maxResults = -1;
      this.maxSharedDriveResults = -1;
      searchIncomplete = false;
      exportProbeActive = false;
      transferOwnership = false;
      useDomainAdminAccess = false;
      includeAllFields = true;
      kW("application/json");
      account.M();
      changes.Clear();
      childResources.Clear();
      changesPageToken.w();
      childPageToken.w();
      docsExportFormat.q(ijN.fwa);
      drawingsExportFormat.q(ijN.k);
      sheetsExportFormat.q(ijN.V);
      slidesExportFormat.q(ijN.fwb);
      hostName.q(ijN.DefaultHostName);
      startPageToken.w();
      permissions.Clear();
      permissionPageToken.w();
      queryParams.Clear();
      resources.Clear();
      resourceData.a();
      resourcePageToken.w();
      resumeUrl.w();
      sharedDriveId.w();
      sharedDrives.Clear();
      this.sharedDrivePageToken.w();
      clientCreatedTime.w();
      clientModifiedTime.w();
    }
    public ijm h() {
      return account;
    }
    public string n() {
      return changesPageToken.f();
    }
    public void q(string value) {
      if(T(value) > 0 && T(this.z()) > 0)
        I("");
      changesPageToken.q(value);
    }
    public string g() {
      return childPageToken.f();
    }
    public void B(string value) {
      childPageToken.q(value);
    }
    public RCi K() {
      return changes;
    }
    public RCi c() {
      return childResources;
    }
    public int s() {
      return this.listResourcesMode;
    }
    /// <summary>
    /// Accepts 0, 1 or 2; any other value throws RBi 202 and leaves the mode unchanged.
    /// </summary>
    public void c(int value) {
      if(value < 0 || value > 2)
        throw new RBi(202, "ListResourcesMode must be set to 0, 1, or 2.");
      this.listResourcesMode = value;
    }
    public int f() {
      return listResourcesScope;
    }
    /// <summary>
    /// Accepts 0 through 3, the values that GetCorpora maps; other values throw RBi 202.
    /// </summary>
    public void e(int value) {
      if(value < 0 || value > 3)
        throw new RBi(202, "ListResourcesScope must be set to 0, 1, 2, or 3.");
      listResourcesScope = value;
    }
    public int o() {
      return this.maxPermissionResults;
    }
    public void J(int value) {
      // Parses as (value != -1 && value < 1) || value > 100, so -1 and 1 through 100 pass while 0
      // and 101 throw; -5 fails on the first part.
      if(value != -1 && value < 1 || value > 100)
        throw new RBi(202, "Valid values for MaxPermissionResults are -1 or 1-100 (inclusive).");
      this.maxPermissionResults = value;
    }
    public int a() {
      return maxResults;
    }
    public void T(int value) {
      // The same check with an upper bound of 1000: -1 turns pageSize off, 1000 passes and 1001
      // throws RBi 202.
      if(value != -1 && value < 1 || value > 1000)
        throw new RBi(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
      maxResults = value;
    }
    public int M() {
      return this.maxSharedDriveResults;
    }
    public void X(int value) {
      if(value != -1 && value < 1 || value > 100)
        throw new RBi(202, "Valid values for MaxSharedDriveResults are -1 or 1-100 (inclusive).");
      this.maxSharedDriveResults = value;
    }
    public string z() {
      return startPageToken.f();
    }
    /// <summary>
    /// Sets the start page token; it mirrors q, so a new start token can reset the changes token
    /// through q("").
    /// </summary>
    public void I(string value) {
      if(T(value) > 0 && T(n()) > 0)
        q("");
      startPageToken.q(value);
    }
    public string TE() {
      return permissionPageToken.f();
    }
    public void U(string value) {
      permissionPageToken.q(value);
    }
    public RCi TT() {
      return permissions;
    }
    public RCi Th() {
      return queryParams;
    }
    public byte[] Tn() {
      return resourceData.h();
    }
    public void s(byte[] value) {
      resourceData.o(value);
    }
    public string Ty() {
      return resourcePageToken.f();
    }
    public void v(string value) {
      resourcePageToken.q(value);
    }
    public RCi Tg() {
      return resources;
    }
    public string TK() {
      return resumeUrl.f();
    }
    public void K(string value) {
      resumeUrl.q(value);
    }
    public string Tl() {
      return sharedDriveId.f();
    }
    public void p(string value) {
      sharedDriveId.q(value);
    }
    public string TV() {
      return this.sharedDrivePageToken.f();
    }
    public void h(string value) {
      this.sharedDrivePageToken.q(value);
    }
    public RCi TQ() {
      return sharedDrives;
    }
    /// <summary>
    /// Resets the base state first and then this class's fields, so settings such as HostName go
    /// back to their defaults.
    /// </summary>
    public override void tC() {
      base.tC();
      ResetState();
    }
    /// <summary>
    /// Named get and set for settings. When property.T() is true the branch returns the current
    /// value as text. Otherwise it stores the given value, and control reaches the final return of
    /// an empty string. Names that no branch matches go to base.QZ.
    /// </summary>
    protected internal override string QZ(RHB property) {
      if(property.w("ClientCreatedTime")) {
        if(property.T())
          return clientCreatedTime.f();
        clientCreatedTime.q(property.w());
      }
      else if(property.w("ClientModifiedTime")) {
        if(property.T())
          return clientModifiedTime.f();
        clientModifiedTime.q(property.w());
      }
      else if(property.w("DocsExportFormat")) {
        if(property.T())
          return docsExportFormat.f();
        docsExportFormat.q(property.w());
      }
      else if(property.w("DrawingsExportFormat")) {
        if(property.T())
          return drawingsExportFormat.f();
        drawingsExportFormat.q(property.w());
      }
      else if(property.w("HostName")) {
        if(property.T())
          return hostName.f();
        hostName.q(property.w());
      }
      else if(property.w("IconLink") && property.T()) {
        // The property index selects an entry in resources; any value outside 0 to count-1 throws
        // RBi 605.
        int index = property.s();
        if(index < 0 || index >= resources.T())
          throw new RBi(605, "Invalid index.");
        return ((ijx) resources.s(index)).K();
      }
      else if(property.w("IncludeFolderProperties")) {
        if(property.T())
          return includeFolderProperties ? "True" : "False";
        // Booleans are stored from property.U() and read back as the strings True or False.
        includeFolderProperties = property.U();
      }
      else if(property.w("IncludeItemsFromAllDrives")) {
        if(property.T())
          return includeItemsFromAllDrives ? "True" : "False";
        includeItemsFromAllDrives = property.U();
      }
      else if(property.w("ListResourcesMode")) {
        if(property.T())
          return this.s() + "";
        // Numeric writes go through the validating setters, so an out-of-range value throws here
        // as well.
        this.c(property.D());
      }
      else if(property.w("ListResourcesScope")) {
        if(property.T())
          return this.f() + "";
        this.e(property.D());
      }
      else if(property.w("MaxPermissionResults")) {
        if(property.T())
          return this.o() + "";
        this.J(property.D());
      }
      else if(property.w("MaxResults")) {
        if(property.T())
          return this.a() + "";
        this.T(property.D());
      }
      else if(property.w("MaxSharedDriveResults")) {
        if(property.T())
          return this.M() + "";
        this.X(property.D());
      }
      else if(property.w("NormalizedFileName") && property.T()) {
        int index = property.s();
        if(index < 0 || index >= resources.T())
          throw new RBi(605, "Invalid index.");
        RBx fileName = new RBx();
        // Builds the name in a scratch RBx; the resource itself is not changed.
        this.GetNormalizedFileName((ijx) resources.s(index), fileName);
        return fileName.f();
      }
      else if(property.w("ResourceKey") && property.T()) {
        int index = property.s();
        if(index < 0 || index >= resources.T())
          throw new RBi(605, "Invalid index.");
        return ((ijx) resources.s(index)).JJ();
      }
      else if(property.w("SearchIncomplete") && property.T())
        return searchIncomplete + "";
      else if(property.w("SharedDriveId")) {
        if(property.T())
          return this.Tl();
        p(property.w());
      }
      else if(property.w("SheetsExportFormat")) {
        if(property.T())
          return sheetsExportFormat.f();
        sheetsExportFormat.q(property.w());
      }
      else if(property.w("SlidesExportFormat")) {
        if(property.T())
          return slidesExportFormat.f();
        slidesExportFormat.q(property.w());
      }
      else if(property.w("TransferOwnership")) {
        if(property.T())
          return transferOwnership ? "True" : "False";
        transferOwnership = property.U();
      }
      else if(property.w("UseDomainAdminAccess")) {
        if(property.T())
          return useDomainAdminAccess ? "True" : "False";
        useDomainAdminAccess = property.U();
      }
      else if(property.w("IncludeAllFields")) {
        if(property.T())
          return includeAllFields ? "True" : "False";
        includeAllFields = property.U();
      }
      else
        return base.QZ(property);
      return "";
    }
    /// <summary>
    /// Adds parents without removing any: UpdateParents gets an empty remove list and parentIds as
    /// the add list.
    /// </summary>
    public void c(string resourceId, string parentIds) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      this.UpdateParents(resourceId, "", parentIds);
    }
    public void f(string name, string value) {
      v(queryParams, name, value, false);
    }
    /// <summary>
    /// Adds a permission on a shared drive. Roles 0 to 5 pass except 3, the value that GetRoleName
    /// turns into owner. permissionType must be 0 or 1, which GetPermissionTypeName names user and
    /// group. B(1) selects ApplyPermission's create branch, and the return is the value read after
    /// J(rw), the same value ApplyPermission stores on the item with g.
    /// </summary>
    public string f(string driveId, int role, int permissionType, string email) {
      this.z(driveId, "Must specify a shared drive Id when calling this method.", true);
      this.QR(email, "Must specify an email when calling this method.");
      if(role < 0 || role > 5 || role == 3)
        throw new RBi(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
      else if(permissionType < 0 || permissionType > 1)
        throw new RBi(202, "Invalid permission type, must be 0 or 1.");
      ijV permission = new ijV();
      permission.D(role);
      permission.f(permissionType);
      permission.w(email);
      permission.B(1);
      ApplyPermission(driveId, permission);
      J(rw);
      return J();
    }
    /// <summary>
    /// Copies a resource under newName into the comma-separated parentIds and returns the value
    /// read after J(rw); the body carries name, parents and a modifiedTime taken from
    /// clientModifiedTime.
    /// </summary>
    public string s(string resourceId, string newName, string parentIds) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      this.QR(newName, "Must specify a new name when calling this method.");
      RBx url = new RBx();
      RBP parents = new RBP();
      url.q(ijN.N);
      url.w('/');
      url.GL(resourceId);
      url.f("/copy");
      n(parentIds, ijN.IdSeparator, parents);
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      ir();
      base.E.Me();
      base.Y("name", newName);
      B("parents", parents, 2);
      p("modifiedTime", clientModifiedTime.f(), 2);
      base.E.MN();
      g(url.f(), 2, base.E.J());
      J(rw);
      return J();
    }
    /// <summary>
    /// Creates a folder: the body names the folder mimeType constant, the parents from parentIds
    /// and the client times.
    /// </summary>
    public string X(string name, string parentIds) {
      this.QR(name, "Must specify a name when calling this method.");
      RBP parents = new RBP();
      n(parentIds, ijN.IdSeparator, parents);
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      ir();
      base.E.Me();
      base.Y("kind", "drive#file");
      base.Y("name", name);
      base.Y("mimeType", ijN.fwe);
      B("parents", parents, 2);
      p("createdTime", clientCreatedTime.f(), 2);
      p("modifiedTime", clientModifiedTime.f(), 2);
      // With IncludeFolderProperties on, the first entry in resources supplies description,
      // starred and the created and modified times, the times only when the matching client time
      // is unset; these are written after the client values.
      if(includeFolderProperties && resources.T() > 0) {
        ijx source = ((ijx) resources.s(0));
        p("createdTime", clientCreatedTime.n() > 0 ? "" : source.h(), 2);
        p("description", source.T(), 2);
        p("modifiedTime", clientModifiedTime.n() > 0 ? "" : source.f(), 2);
        p("starred", source.JT() ? "true" : "", 4);
      }
      base.E.MN();
      g(ijN.N, 2, base.E.J());
      J(rw);
      return J();
    }
    /// <summary>
    /// Creates a shared drive. requestId must not be empty and is passed as a query value. The
    /// return is the value read after J(rw).
    /// </summary>
    public string w(string name, string requestId) {
      this.QR(name, "Must specify a name when calling this method.");
      this.QR(requestId, "Must specify a non-empty request Id when calling this method.");
      this.Qs("requestId", requestId);
      ir();
      base.E.Me();
      base.Y("kind", "drive#drive");
      base.Y("name", name);
      base.E.MN();
      g(ijN.fxh, 2, base.E.J());
      J(rw);
      return J();
    }
    /// <summary>
    /// Deletes a resource by Id with method code 6 and no body.
    /// </summary>
    public void M(string resourceId) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      RBx url = new RBx();
      url.q(ijN.N);
      url.w('/');
      url.GL(resourceId);
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      g(url.f(), 6, "");
    }
    public void qr(string driveId) {
      this.z(driveId, "Must specify a shared drive Id when calling this method.", true);
      RBx url = new RBx();
      url.q(ijN.fxh);
      url.w('/');
      url.GL(driveId);
      g(url.f(), 6, "");
    }
    /// <summary>
    /// Downloads a resource. The metadata fetch comes first, so that folders can be refused with
    /// 607 and so that, when exportMimeType is empty, the stored mimeType can pick an export type.
    /// If a mimeType results, the resource is exported; otherwise the raw content is fetched, using
    /// the size from the metadata.
    /// </summary>
    public void n(string resourceId, string exportMimeType) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      ijx resource = new ijx();
      this.FetchResource(resourceId, "*", resource);
      if(resource.JX() == 1)
        throw new RBi(607, "The specified resource is a folder and cannot be downloaded.");
      RBx mimeType = new RBx();
      RBx extension = new RBx();
      mimeType.q(exportMimeType);
      // An explicit exportMimeType skips GetExportMimeType, so extension stays empty and the
      // target path is left as it is.
      if(mimeType.n() == 0) {
        mimeType.q(resource.v());
        this.GetExportMimeType(mimeType, extension);
      }
      if(mimeType.n() > 0) {
        // Mirrors GetNormalizedFileName: the exported extension goes to fpd.p only when a target
        // path is set and the path copy does not already end with that extension.
        if(fpd.s() > 0 && extension.n() > 0) {
          RBx currentPath = new RBx();
          RBx expectedExtension = new RBx();
          currentPath.q(fpd.f());
          expectedExtension.Aq(extension);
          currentPath.z();
          expectedExtension.z();
          if(!currentPath.z(expectedExtension.f())) {
            fpd.p(extension.f());
            GS(fpd);
          }
        }
        this.ExportResource(resourceId, mimeType.f());
      }
      else
        DownloadResource(resourceId, resource.Jh());
    }
    /// <summary>
    /// Empties the trash with method code 6 on /files/trash.
    /// </summary>
    public void Tr() {
      RBx url = new RBx();
      url.q(ijN.N);
      url.f("/trash");
      g(url.f(), 6, "");
    }
    /// <summary>
    /// Reads the about endpoint, asking for all fields when IncludeAllFields is on, then copies
    /// into account each /json value whose path base.B accepts.
    /// </summary>
    public void Tc() {
      if(includeAllFields)
        this.Qs("fields", "*");
      g(ijN.fxf, 1, "");
      account.M();
      if(base.B("/json/canCreateDrives"))
        account.v(ic());
      if(base.B("/json/storageQuota/usageInDrive"))
        account.B(this.@if());
      if(base.B("/json/user/emailAddress"))
        account.p(J());
      if(base.B("/json/user/displayName"))
        account.K(J());
      if(base.B("/json/user/permissionId"))
        account.h(J());
      if(base.B("/json/storageQuota/limit"))
        account.c(this.@if());
      if(base.B("/json/storageQuota/usage"))
        account.n(this.@if());
      if(base.B("/json/storageQuota/usageInDriveTrash"))
        account.Y(this.@if());
    }
    /// <summary>
    /// Fetches a start page token for changes, passing sharedDriveId as driveId, and stores it
    /// through I, which can clear changesPageToken.
    /// </summary>
    public void Tj() {
      RBx url = new RBx();
      url.q(ijN.fxg);
      url.f("/startPageToken");
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      QX(ijN.DriveIdParam, sharedDriveId.f());
      g(url.f(), 1, "");
      J("/json/startPageToken");
      I(J());
    }
    /// <summary>
    /// Gets one permission. Afterwards permissions holds only that item, its page token is reset
    /// and Cl reports it.
    /// </summary>
    public void Y(string resourceId, string permissionId) {
      this.z(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
      this.z(permissionId, "Must specify a permission Id when calling this method.", true);
      RBx url = new RBx();
      ijV permission = new ijV();
      url.q(ijN.N);
      url.w('/');
      url.GL(resourceId);
      url.f("/permissions/");
      url.GL(permissionId);
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      if(includeAllFields)
        this.Qs("fields", "*");
      T(useDomainAdminAccess, ijN.UseDomainAdminAccessParam, "true");
      g(url.f(), 1, "");
      ParsePermission("/json", permission);
      permissions.Clear();
      U("");
      permissions.Add(permission);
      this.Cl(permission.L(), permission.v(), permission.a(), permission.o(), permission.Y(), permission.c());
    }
    /// <summary>
    /// Gets several resources by comma-separated Id. Every fetch finishes into a local list before
    /// resources is replaced. If an Id throws, the previous collection and resourcePageToken stay
    /// as they were. rd runs in finally in either case.
    /// </summary>
    public void qq(string resourceIds) {
      RBP ids = new RBP();
      n(resourceIds, ijN.IdSeparator, ids);
      try {
        RCi fetched = new RCi();
        for(int index = 0; index < ids.s(); index++) {
          ijx resource = new ijx();
          this.FetchResource(ids.L(index), "*", resource);
          fetched.Add(resource);
        }
        resources.Clear();
        v("");
        for(int index = 0; index < fetched.T(); index++) {
          ijx resource = ((ijx) fetched.s(index));
          resources.Add(resource);
          t(resource.q(), resource.p(), resource.X(), resource.T(), resource.JX(), resource.Jl(), resource.h(), resource.f(), resource.Jh(), resource.Ji());
        }
      }
      finally {
        rd();
      }
    }
    /// <summary>
    /// Gets one shared drive; afterwards sharedDrives holds only that drive and its page token is
    /// reset.
    /// </summary>
    public void qB(string driveId) {
      this.z(driveId, "Must specify a shared drive Id when calling this method.", true);
      RBx url = new RBx();
      ijf drive = new ijf();
      url.q(ijN.fxh);
      url.w('/');
      url.GL(driveId);
      if(includeAllFields)
        this.Qs("fields", "*");
      T(useDomainAdminAccess, ijN.UseDomainAdminAccessParam, "true");
      g(url.f(), 1, "");
      ParseSharedDrive("/json", drive);
      sharedDrives.Clear();
      h("");
      sharedDrives.Add(drive);
      this.CC(drive.a(), drive.g(), drive.R(), drive.L(), drive.p(), drive.B());
    }
    public void Tu() {
      this.QR(resumeUrl.f(), "ResumeURL must be set before calling this method.");
      int originalTimeout = dP();
      RBx originalHeaders = new RBx();
      RBx statusHeaders = new RBx();
      originalHeaders.q(tN());
      statusHeaders.f("Content-Length: 0\r\n");
      statusHeaders.f("Content-Range: bytes */*\r\n");
      Ep(0);
      this.kA(statusHeaders.f());
      try {
        requestUrlIsAbsolute = true;
        g(resumeUrl.f(), 5, "");
      }
      catch(RBi) {
        if(CheckResumeResponse() > 0)
          throw;
      }
      finally {
        Ep(originalTimeout);
        this.kA(originalHeaders.f());
        requestUrlIsAbsolute = false;
      }
    }
    /// <summary>
    /// Lists changes; when neither token is set, Tj fetches a start token first.
    /// </summary>
    public void Ti() {
      if(changesPageToken.n() == 0 && startPageToken.n() == 0)
        this.Tj();
      // changesPageToken wins over startPageToken, and the sharedDriveId filter is only added when
      // IncludeItemsFromAllDrives is on.
      this.Qs(ijN.PageTokenParam, changesPageToken.n() > 0 ? changesPageToken.f() : startPageToken.f());
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      if(includeItemsFromAllDrives) {
        this.Qs(ijN.IncludeItemsFromAllDrivesParam, "true");
        QX(ijN.DriveIdParam, sharedDriveId.f());
      }
      // pageSize is named only when maxResults is not -1.
      X(!(maxResults == -1), ijN.PageSizeParam, maxResults);
      g(ijN.fxg, 1, "");
      // Results are appended only when fow is set and a changes page token was used; otherwise the
      // collection starts empty.
      if(!fow || changesPageToken.n() == 0)
        changes.Clear();
      this.ParseChanges();
      // A nextPageToken continues paging through q. At the end of paging, newStartPageToken goes
      // through I, which can reset the changes token so that the next Ti starts from the new start
      // token.
      if(base.B(ijN.ko))
        q(J());
      else if(base.B("/json/newStartPageToken"))
        I(J());
    }
    /// <summary>
    /// Lists the children of one or more folders. The Ids become an or-joined parents query: a,b
    /// gives 'a' in parents or 'b' in parents. MergeQueryParams later ANDs this with any other q
    /// value, and the shared list path then runs with children true.
    /// </summary>
    public void qc(string folderIds) {
      RBP ids = new RBP();
      n(folderIds, ijN.IdSeparator, ids);
      // Throws 604 when splitting the Ids yields none.
      if(ids.s() == 0)
        throw new RBi(604, "Must supply at least one folder Id when calling this method.");
      RBx query = new RBx();
      for(int index = 0; index < ids.s(); index++) {
        if(index > 0)
          query.f(" or ");
        query.w('\'');
        query.f(EscapeQueryValue(ids.L(index)));
        query.f("' in parents");
      }
      v(fpp, ijN.QueryParam, query.f(), true);
      ListResourcesInternal(true);
    }
    /// <summary>
    /// Lists the parents of a resource: it fetches only the parents field, then loads those Ids
    /// into resources through qq; fpq stays true for both steps and is reset in finally.
    /// </summary>
    public void qe(string resourceId) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      ijx resource = new ijx();
      try {
        fpq = true;
        Et();
        this.FetchResource(resourceId, "parents", resource);
        qq(resource.JB());
      }
      finally {
        fpq = false;
      }
    }
    /// <summary>
    /// Lists the permissions of a file, folder or shared drive one page at a time, then stores the
    /// next page token or an empty string.
    /// </summary>
    public void qW(string resourceId) {
      this.z(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
      RBx url = new RBx();
      url.q(ijN.N);
      url.w('/');
      url.GL(resourceId);
      url.f("/permissions");
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      if(includeAllFields)
        this.Qs("fields", "*");
      QX(ijN.PageTokenParam, permissionPageToken.f());
      X(!(this.maxPermissionResults == -1), ijN.PageSizeParam, this.maxPermissionResults);
      T(useDomainAdminAccess, ijN.UseDomainAdminAccessParam, "true");
      g(url.f(), 1, "");
      if(!fow || permissionPageToken.n() == 0)
        permissions.Clear();
      ParsePermissions();
      U(base.B(ijN.ko) ? J() : "");
    }
    /// <summary>
    /// Lists into resources using the current scope, mode and resourcePageToken.
    /// </summary>
    public void Ts() {
      ListResourcesInternal(false);
    }
    /// <summary>
    /// Lists shared drives one page at a time into sharedDrives, storing the next token or an empty
    /// string.
    /// </summary>
    public void TW() {
      if(includeAllFields)
        this.Qs("fields", "*");
      QX(ijN.PageTokenParam, this.sharedDrivePageToken.f());
      X(!(this.maxSharedDriveResults == -1), ijN.PageSizeParam, this.maxSharedDriveResults);
      T(useDomainAdminAccess, ijN.UseDomainAdminAccessParam, "true");
      g(ijN.fxh, 1, "");
      if(!fow || this.sharedDrivePageToken.n() == 0)
        sharedDrives.Clear();
      this.ParseSharedDrives();
      h(base.B(ijN.ko) ? J() : "");
    }
    /// <summary>
    /// Moves a resource: its current parents are fetched and passed as the remove list, with
    /// parentIds as the add list, in a single UpdateParents call.
    /// </summary>
    public void s(string resourceId, string parentIds) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      ijx resource = new ijx();
      try {
        fpq = true;
        Et();
        this.FetchResource(resourceId, "parents", resource);
        this.UpdateParents(resourceId, resource.JB(), parentIds);
      }
      finally {
        fpq = false;
      }
    }
    /// <summary>
    /// Removes parents only; the add list is empty.
    /// </summary>
    public void J(string resourceId, string parentIds) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      this.UpdateParents(resourceId, parentIds, "");
    }
    /// <summary>
    /// Deletes a shared drive permission by marking a new item with action 3 and passing it to
    /// ApplyPermission.
    /// </summary>
    public void z(string driveId, string permissionId) {
      this.z(driveId, "Must specify a shared drive Id when calling this method.", true);
      this.z(permissionId, "Must specify a permission Id when calling this method.", true);
      ijV permission = new ijV();
      permission.g(permissionId);
      permission.B(3);
      ApplyPermission(driveId, permission);
    }
    public void qJ(string resourceId) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      SetTrashed(resourceId, false);
    }
    /// <summary>
    /// Sends a custom request under /drive/v3. Only six method codes from iAD.a pass. The path
    /// gains a leading slash if it lacks one, so files/abc becomes /drive/v3/files/abc. The
    /// response data goes into resourceData.
    /// </summary>
    public void R(string httpMethod, string requestPath, string body) {
      int method = ((iAD) this).a(httpMethod, 1);
      switch(method) {
      case 1:
      case 3:
      case 2:
      case 5:
      case 7:
      case 6:
        break;
      default:
        throw new RBi(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
      }
      if(T(requestPath) == 0)
        throw new RBi(202, "RequestPath must not be empty.");
      RBx url = new RBx();
      url.q(ijN.fxe);
      if(requestPath[0] != '/')
        url.w('/');
      url.f(requestPath);
      a(false, -1, false);
      this.e(url.f(), method, body, false);
      this.D(resourceData, false);
      if(base.z()) {
        RBx response = new RBx();
        Ie(response);
        this.Gm(response);
      }
    }
    /// <summary>
    /// Hides or unhides a shared drive with method code 2 on /hide or /unhide and no body.
    /// </summary>
    public void ir(string driveId, bool hide) {
      this.z(driveId, "Must specify a shared drive Id when calling this method.", true);
      RBx url = new RBx();
      url.q(ijN.fxh);
      url.w('/');
      url.GL(driveId);
      url.f(hide ? "/hide" : "/unhide");
      g(url.f(), 2, "");
    }
    public void qT(string resourceId) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      SetTrashed(resourceId, true);
    }
    /// <summary>
    /// Applies every item in permissions to resourceId in order, with fpq held true across the
    /// loop. A failure resets fpq and rethrows as RBi with the code from RBi.T(ex) and the failing
    /// index in the message. Earlier items stay applied and later ones are not tried.
    /// </summary>
    public void qX(string resourceId) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      Et();
      fpq = true;
      for(int index = 0; index < permissions.T(); index++) {
        ijV permission = ((ijV) permissions.s(index));
        try {
          ApplyPermission(resourceId, permission);
        }
        catch(System.Exception ex) {
          fpq = false;
          RBx message = new RBx();
          message.q("The following error occurred while processing the Permission item at index ");
          message.o(index);
          message.f(": ");
          message.f(RBi.U(ex));
          throw new RBi(RBi.T(ex), message.f());
        }
      }
      fpq = false;
    }
    /// <summary>
    /// Updates an existing resource from the entry in resources whose Id matches, or throws 604
    /// when none does; UploadResource then sends the metadata and any content.
    /// </summary>
    public void qF(string resourceId) {
      this.z(resourceId, "Must specify a resource Id when calling this method.", true);
      ijx resource = qO(resourceId);
      if(resource == null) {
        RBx message = new RBx();
        message.q("Could not find an item in the Resource");
        message.f("s collection property");
        message.f(" with the specified resource Id.");
        throw new RBi(604, message.f());
      }
      UploadResource("", "", resource, true);
    }
    /// <summary>
    /// Updates a shared drive's name and restrictions; nothing is sent when name, set and unset are
    /// all empty or zero. Each mask may hold only bits 1, 2, 4 and 8, and the two masks may not
    /// overlap. Set 5 with unset 2 passes. Set 16 fails because 16|15 is 31. Set 3 with unset 2
    /// fails on the shared bit 2.
    /// </summary>
    public void X(string driveId, string name, int setRestrictions, int unsetRestrictions) {
      this.z(driveId, "Must specify a shared drive Id when calling this method.", true);
      if(T(name) == 0 && setRestrictions == 0 && unsetRestrictions == 0)
        return;
      if((setRestrictions | ijN.AllRestrictionFlags) != ijN.AllRestrictionFlags)
        throw new RBi(202, "Invalid flag present in SetRestrictions value.");
      if((unsetRestrictions | ijN.AllRestrictionFlags) != ijN.AllRestrictionFlags)
        throw new RBi(202, "Invalid flag present in UnsetRestrictions value.");
      if((setRestrictions & unsetRestrictions) != 0)
        throw new RBi(202, "No flag may be present in both SetRestrictions and UnsetRestrictions.");
      RBx url = new RBx();
      url.q(ijN.fxh);
      url.w('/');
      url.GL(driveId);
      T(useDomainAdminAccess, ijN.UseDomainAdminAccessParam, "true");
      ir();
      base.E.Me();
      p("name", name, 2);
      if(setRestrictions != 0 || unsetRestrictions != 0) {
        base.E.jK("restrictions");
        base.E.Me();
        // A restriction field is written only when Qn finds its bit in either mask, and the value
        // written is what Qn reports for setRestrictions.
        int changed = setRestrictions | unsetRestrictions;
        if(Qn(changed, 1))
          a("adminManagedRestrictions", Qn(setRestrictions, 1));
        if(Qn(changed, 2))
          a("copyRequiresWriterPermission", Qn(setRestrictions, 2));
        if(Qn(changed, 4))
          a("domainUsersOnly", Qn(setRestrictions, 4));
        if(Qn(changed, 8))
          a("driveMembersOnly", Qn(setRestrictions, 8));
        base.E.MN();
      }
      base.E.MN();
      g(url.f(), 7, base.E.J());
    }
    /// <summary>
    /// Changes the role of an existing shared drive permission; action 2 makes ApplyPermission
    /// address the permission by Id and send only the role.
    /// </summary>
    public void T(string driveId, string permissionId, int role) {
      this.z(driveId, "Must specify a shared drive Id when calling this method.", true);
      this.z(permissionId, "Must specify a permission Id when calling this method.", true);
      if(role < 0 || role > 5 || role == 3)
        throw new RBi(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
      ijV permission = new ijV();
      permission.g(permissionId);
      permission.D(role);
      permission.B(2);
      ApplyPermission(driveId, permission);
    }
    /// <summary>
    /// Uploads new content named fileName. The first entry in resources, when there is one,
    /// supplies the metadata, and that entry then receives the value read after J(rw).
    /// </summary>
    public string ii(string fileName, string mimeType) {
      this.QR(fileName, "Must specify a file name to use as the new resource name when calling this method.");
      ijx resource = resources.T() > 0 ? ((ijx) resources.s(0)) : null;
      UploadResource(fileName, mimeType, resource, false);
      J(rw);
      if(resource != null)
        resource.X(J());
      return J();
    }
    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so the backslash added for a quote is not
    /// doubled again: a'b becomes a\'b and a\b becomes a\\b. Null is returned unchanged.
    /// </summary>
    static string EscapeQueryValue(string value) {
      if(value == null)
        return value;
      return value.Replace("\\", "\\\\").Replace("'", "\\'");
    }
    /// <summary>
    /// Sends one permission change, chosen by the action stored on the item: 0 does nothing, 1
    /// creates, 2 updates the role and 3 deletes. Actions 2 and 3 address the permission by
    /// appending permission.L() to the path.
    /// </summary>
    void ApplyPermission(string resourceId, ijV permission) {
      int action = permission.X();
      if(action == 0)
        return;
      RBx url = new RBx();
      url.q(ijN.N);
      url.w('/');
      url.GL(resourceId);
      url.f("/permissions");
      if(action >= 2) {
        url.w('/');
        url.GL(permission.L());
      }
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      T(useDomainAdminAccess, ijN.UseDomainAdminAccessParam, "true");
      ir();
      // Action 2 uses method code 7, action 1 code 2 and any other action code 6; only actions 1
      // and 2 carry a body.
      int method = action == 2 ? 7 : action == 1 ? 2 : 6;
      if(action == 1 || action == 2) {
        // transferOwnership is named only for creates and role updates.
        T(transferOwnership, "transferOwnership", "true");
        RBx value = new RBx();
        base.E.Me();
        GetRoleName(permission.v(), value);
        base.Y("role", value.f());
        if(action == 1) {
          GetPermissionTypeName(permission.a(), value);
          base.Y(rh, value.f());
          // Types 0 and 1, user and group in GetPermissionTypeName, send emailAddress. Type 2
          // sends domain. Types 2 and 3 both send allowFileDiscovery.
          if(permission.a() <= 1)
            base.Y("emailAddress", permission.o());
          else {
            if(permission.a() == 2)
              base.Y("domain", permission.Y());
            a("allowFileDiscovery", permission.c());
          }
        }
        base.E.MN();
      }
      g(url.f(), method, base.E.J());
      // The action goes back to 0, so a second qX over the same collection skips this item; for a
      // create, the value read at rw is stored with g.
      permission.B(0);
      if(action == 1) {
        J(rw);
        permission.g(J());
      }
    }
    /// <summary>
    /// Writes the file metadata body for uploads. For an update, the name comes from the resource,
    /// parents and createdTime are left out, and trashed is sent instead.
    /// </summary>
    void BuildResourceMetadata(string name, string mimeType, ijx resource, bool isUpdate) {
      ir();
      base.E.Me();
      base.Y("kind", "drive#file");
      base.Y("name", name);
      p("mimeType", mimeType, 2);
      if(resource != null) {
        // Items whose JX() is 1, which ParseResource sets for the folder mimeType, skip
        // copyRequiresWriterPermission.
        if(resource.JX() != 1)
          a("copyRequiresWriterPermission", resource.J());
        p("description", resource.T(), 2);
        // A set clientModifiedTime suppresses the resource's own time here, and the client value
        // is then written at the end for both new and updated files.
        p("modifiedTime", clientModifiedTime.n() > 0 ? "" : resource.f(), 2);
        a("starred", resource.JT());
        if(!isUpdate) {
          RBP parents = new RBP();
          p("createdTime", clientCreatedTime.n() > 0 ? "" : resource.h(), 2);
          n(resource.JB(), ijN.IdSeparator, parents);
          B("parents", parents, 2);
        }
        if(isUpdate)
          a("trashed", resource.Ji());
      }
      if(!isUpdate)
        p("createdTime", clientCreatedTime.f(), 2);
      p("modifiedTime", clientModifiedTime.f(), 2);
      base.E.MN();
    }
    /// <summary>
    /// Fetches the raw content with alt=media. When fpi holds a resume offset, a Range header from
    /// that byte is added for this request only: fpi 1000 gives bytes=1000-. The saved headers are
    /// restored in finally.
    /// </summary>
    void DownloadResource(string resourceId, long size) {
      RBx url = new RBx();
      RBx rangeHeaders = new RBx();
      RBx originalHeaders = new RBx();
      try {
        url.q(ijN.N);
        url.w('/');
        url.GL(resourceId);
        this.Qs(ijN.AltParam, "media");
        this.Qs(ijN.SupportsAllDrivesParam, "true");
        Iy(true);
        if(fpi > 0) {
          rangeHeaders.q(tN());
          originalHeaders.q(tN());
          if(rangeHeaders.n() > 0 && !rangeHeaders.z(RHH.d))
            rangeHeaders.f(RHH.d);
          rangeHeaders.f("Range: bytes=");
          rangeHeaders.J(fpi);
          rangeHeaders.f("-\r\n");
          this.kA(rangeHeaders.f());
        }
        X(true, size);
        this.e(url.f(), 1, "", false);
      }
      finally {
        this.kA(originalHeaders.f());
        EI();
      }
      this.D(resourceData, true);
    }
    /// <summary>
    /// Exports a resource as mimeType in two requests. The first uses method code 3, Range bytes=0-
    /// and Accept-Encoding identity, and its Content-Length header sizes the following request with
    /// code 1. exportProbeActive keeps the rd override from resetting state between the two, and
    /// finally clears it on any exit.
    /// </summary>
    void ExportResource(string resourceId, string mimeType) {
      EJ();
      RBx url = new RBx();
      try {
        url.q(ijN.N);
        url.w('/');
        url.GL(resourceId);
        url.f("/export");
        this.Qs("mimeType", mimeType);
        this.Qs(ijN.SupportsAllDrivesParam, "true");
        base.n("Range", "bytes=0-");
        base.n("Accept-Encoding", "identity");
        exportProbeActive = true;
        this.e(url.f(), 3, "", false);
        exportProbeActive = false;
        X(false, ((RHH)this).U(Il("Content-Length")));
        this.e(url.f(), 1, "", false);
      }
      finally {
        exportProbeActive = false;
        EI();
      }
      // When there is neither a target path nor an fpm, Is receives resourceData.
      if(fpd.s() == 0 && fpm == null)
        Is(resourceData);
    }
    /// <summary>
    /// Linear search of resources by Id, returning the first match or null.
    /// </summary>
    protected internal ijx qO(string resourceId) {
      for(int index = 0; index < resources.T(); index++) {
        ijx resource = ((ijx) resources.s(index));
        if(K(resourceId, resource.q()) == 0)
          return resource;
      }
      return null;
    }
    /// <summary>
    /// Only the value drive maps to 1; any other change type, unknown values included, maps to 0.
    /// </summary>
    int ParseChangeType(string value) {
      return K(value, "drive") == 0 ? 1 : 0;
    }
    /// <summary>
    /// Scope 3 is allDrives, 2 is drive and 1 is domain; 0 and any other value fall through to
    /// user.
    /// </summary>
    void GetCorpora(int scope, RBx corpora) {
      switch(scope) {
      case 3:
        corpora.q("allDrives");
        break;
      case 2:
        corpora.q("drive");
        break;
      case 1:
        corpora.q("domain");
        break;
      default:
        corpora.q("user");
        break;
      }
    }
    /// <summary>
    /// Appends the export extension when the resource has both a name and a mimeType that
    /// GetExportMimeType converts, and the name does not already end with that extension. A
    /// document named Report under the default docx format becomes Report.docx. An item whose
    /// mimeType is outside the handled types keeps its name, because both outputs are cleared.
    /// </summary>
    void GetNormalizedFileName(ijx resource, RBx fileName) {
      RBx mimeType = new RBx();
      RBx extension = new RBx();
      fileName.q(resource.p());
      mimeType.q(resource.v());
      if(fileName.n() > 0 && mimeType.n() > 0) {
        this.GetExportMimeType(mimeType, extension);
        if(mimeType.n() > 0 && extension.n() > 0) {
          RBx lowerName = new RBx();
          RBx lowerExtension = new RBx();
          lowerName.Aq(fileName);
          lowerExtension.Aq(extension);
          lowerName.z();
          lowerExtension.z();
          if(!lowerName.z(lowerExtension.f()))
            fileName.f(extension.f());
        }
      }
    }
    /// <summary>
    /// Maps a role name to the number that GetRoleName uses; anything unrecognized, reader
    /// included, becomes 0.
    /// </summary>
    int ParseRole(string value) {
      return K(value, "organizer") == 0 ? 5 : K(value, "fileOrganizer") == 0 ? 4 : K(value, "owner") == 0 ? 3 : K(value, "writer") == 0 ? 2 : K(value, "commenter") == 0 ? 1 : 0;
    }
    void GetRoleName(int role, RBx name) {
      switch(role) {
      case 5:
        name.q("organizer");
        break;
      case 4:
        name.q("fileOrganizer");
        break;
      case 3:
        name.q("owner");
        break;
      case 2:
        name.q("writer");
        break;
      case 1:
        name.q("commenter");
        break;
      default:
        name.q("reader");
        break;
      }
    }
    /// <summary>
    /// anyone is 3, domain 2, group 1 and anything else 0, the reverse of GetPermissionTypeName.
    /// </summary>
    int ParsePermissionType(string value) {
      return K(value, "anyone") == 0 ? 3 : K(value, "domain") == 0 ? 2 : K(value, "group") == 0 ? 1 : 0;
    }
    void GetPermissionTypeName(int permissionType, RBx name) {
      switch(permissionType) {
      case 3:
        name.q("anyone");
        break;
      case 2:
        name.q("domain");
        break;
      case 1:
        name.q("group");
        break;
      default:
        name.q("user");
        break;
      }
    }
    /// <summary>
    /// Fetches one resource with fpq held true; the finally resets fpq even when the fetch throws.
    /// </summary>
    protected internal void f(string resourceId, string fields, ijx resource) {
      try {
        fpq = true;
        Et();
        this.FetchResource(resourceId, fields, resource);
      }
      finally {
        fpq = false;
      }
    }
    /// <summary>
    /// Gets one resource, selecting the given fields, and parses it from the /json root.
    /// </summary>
    void FetchResource(string resourceId, string fields, ijx resource) {
      RBx url = new RBx();
      url.q(ijN.N);
      url.w('/');
      url.GL(resourceId);
      QX("fields", fields);
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      g(url.f(), 1, "");
      ParseResource("/json", resource);
    }
    /// <summary>
    /// Shared listing path for Ts and qc. Scope 2 without sharedDriveId throws 604 before anything
    /// is sent. Child listings and plain listings keep separate page tokens and separate
    /// collections.
    /// </summary>
    void ListResourcesInternal(bool children) {
      if(listResourcesScope == 2 && sharedDriveId.n() == 0)
        throw new RBi(604, "SharedDrive must be set to a valid shared drive Id when ListResourcesScope is set to 2.");
      RBx corpora = new RBx();
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      GetCorpora(listResourcesScope, corpora);
      this.Qs("corpora", corpora.f());
      if(includeAllFields)
        this.Qs("fields", "*");
      QX(ijN.PageTokenParam, children ? childPageToken.f() : resourcePageToken.f());
      X(!(maxResults == -1), ijN.PageSizeParam, maxResults);
      // includeItemsFromAllDrives is forced for scopes 2 and 3, whatever the setting.
      T(listResourcesScope >= 2 || includeItemsFromAllDrives, ijN.IncludeItemsFromAllDrivesParam, "true");
      T(listResourcesScope == 2, ijN.DriveIdParam, sharedDriveId.f());
      // The mode filter is added as one more q value, so with qc MergeQueryParams ANDs it onto the
      // parents query.
      if(this.listResourcesMode == 1)
        v(fpp, ijN.QueryParam, "mimeType != 'application/vnd.google-apps.folder'", true);
      else if(this.listResourcesMode == 2)
        v(fpp, ijN.QueryParam, "mimeType = 'application/vnd.google-apps.folder'", true);
      g(ijN.N, 1, "");
      if((children && (!fow || childPageToken.n() == 0)))
        childResources.Clear();
      else if(!fow || resourcePageToken.n() == 0)
        resources.Clear();
      ParseResources(children);
      if(children)
        B(base.B(ijN.ko) ? J() : "");
      else
        v(base.B(ijN.ko) ? J() : "");
      // Recomputed on every listing; it is true only when the flag is present and true.
      searchIncomplete = base.B("/json/incompleteSearch") && ic();
    }
    /// <summary>
    /// Removes and adds parents in a single update whose returned fields are limited to id and
    /// parents; when both lists come out empty, no request is made.
    /// </summary>
    void UpdateParents(string resourceId, string removeParentIds, string addParentIds) {
      RBx removeParents = new RBx();
      RBx addParents = new RBx();
      this.R(removeParentIds, ijN.IdSeparator, removeParents);
      this.R(addParentIds, ijN.IdSeparator, addParents);
      if(removeParents.n() == 0 && addParents.n() == 0)
        return;
      RBx url = new RBx();
      url.q(ijN.N);
      url.w('/');
      url.GL(resourceId);
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      this.Qs("fields", "id,parents");
      QX("removeParents", removeParents.f());
      QX("addParents", addParents.f());
      ir();
      // The body carries modifiedTime only when a client time is set.
      if(clientModifiedTime.n() > 0) {
        base.E.Me();
        p("modifiedTime", clientModifiedTime.f(), 2);
        base.E.MN();
      }
      g(url.f(), 7, base.E.J());
    }
    /// <summary>
    /// Walks /json/changes by 1-based index, for example /json/changes/[1], adding each change to
    /// changes and reporting it through Cu.
    /// </summary>
    void ParseChanges() {
      RBx path = new RBx();
      path.q(ijN.kM);
      J(path.f());
      for(int count = X(), index = 0; index < count; index++) {
        ijk change = new ijk();
        path.q(ijN.kM);
        path.f("/[");
        path.o(index + 1);
        path.w(']');
        this.ParseChange(path.f(), change);
        changes.Add(change);
        Cu(change.X(), change.o(), change.M(), change.I(), change.B());
      }
    }
    void ParseChange(string path, ijk change) {
      if(L(path, "/removed"))
        change.s(ic());
      if(L(path, "/fileId"))
        change.R(J());
      if(L(path, "/driveId"))
        change.T(J());
      if(L(path, "/time"))
        change.f(J());
      if(L(path, "/changeType"))
        change.w(ParseChangeType(J()));
    }
    void ParsePermissions() {
      RBx path = new RBx();
      path.q(ijN.kI);
      J(path.f());
      for(int count = X(), index = 0; index < count; index++) {
        ijV permission = new ijV();
        path.q(ijN.kI);
        path.f("/[");
        path.o(index + 1);
        path.w(']');
        ParsePermission(path.f(), permission);
        permissions.Add(permission);
        this.Cl(permission.L(), permission.v(), permission.a(), permission.o(), permission.Y(), permission.c());
      }
    }
    void ParsePermission(string path, ijV permission) {
      // Parsed permissions start with action 0, so qX does not resend them until a caller marks
      // them.
      permission.B(0);
      if(L(path, "/allowFileDiscovery"))
        permission.e(ic());
      if(L(path, "/domain"))
        permission.L(J());
      if(L(path, "/emailAddress"))
        permission.w(J());
      if(L(path, "/id"))
        permission.g(J());
      if(L(path, "/role"))
        permission.D(ParseRole(J()));
      if(L(path, "/type"))
        permission.f(ParsePermissionType(J()));
    }
    /// <summary>
    /// The same walk over /json/files, filling childResources or resources and reporting each item
    /// through t.
    /// </summary>
    void ParseResources(bool children) {
      RBx path = new RBx();
      path.q(ijN.kX);
      J(path.f());
      for(int count = X(), index = 0; index < count; index++) {
        ijx resource = new ijx();
        path.q(ijN.kX);
        path.f("/[");
        path.o(index + 1);
        path.w(']');
        ParseResource(path.f(), resource);
        if(children)
          childResources.Add(resource);
        else
          resources.Add(resource);
        t(resource.q(), resource.p(), resource.X(), resource.T(), resource.JX(), resource.Jl(), resource.h(), resource.f(), resource.Jh(), resource.Ji());
      }
    }
    /// <summary>
    /// Each field is copied only when its path exists, so fields missing from the response keep the
    /// item's defaults.
    /// </summary>
    void ParseResource(string path, ijx resource) {
      if(L(path, "/copyRequiresWriterPermission"))
        resource.T(ic());
      if(L(path, "/createdTime"))
        resource.c(J());
      if(L(path, "/description"))
        resource.Y(J());
      if(L(path, "/fullFileExtension"))
        resource.o(J());
      if(L(path, "/iconLink"))
        resource.L(J());
      if(L(path, "/id"))
        resource.X(J());
      if(L(path, "/md5Checksum"))
        resource.v(J());
      if(L(path, "/mimeType")) {
        resource.a(J());
        // TG gets 1 when the mimeType equals the folder constant and 0 otherwise.
        resource.TG(K(resource.v(), ijN.fwe) == 0 ? 1 : 0);
      }
      if(L(path, "/modifiedTime"))
        resource.p(J());
      if(L(path, "/name"))
        resource.TE(J());
      if(L(path, "/originalFilename"))
        resource.TT(J());
      // Only the first owner is read.
      if(L(path, "/owners/[1]/displayName"))
        resource.Tc(J());
      if(L(path, "/owners/[1]/emailAddress"))
        resource.Tb(J());
      // Parent Ids are read by 1-based index and joined with commas, the same form that qq and
      // UpdateParents accept.
      if(L(path, "/parents")) {
        RBx parentsPath = new RBx();
        parentsPath.q(path);
        parentsPath.f("/parents");
        RBP parentIds = new RBP();
        for(int count = X(), index = 1; index <= count; index++) {
          X(parentsPath.f(), index);
          parentIds.p(J());
        }
        J(parentIds, ijN.IdSeparator, parentsPath);
        resource.TN(parentsPath.f());
      }
      if(L(path, "/driveId"))
        resource.TW(J());
      if(L(path, "/resourceKey"))
        resource.Tj(J());
      if(L(path, "/size"))
        resource.TY(this.@if());
      if(L(path, "/starred"))
        resource.TS(ic());
      if(L(path, "/trashed"))
        resource.Tm(ic());
      if(L(path, "/viewedByMe"))
        resource.Ti(ic());
      if(L(path, "/webViewLink"))
        resource.To(J());
    }
    void ParseSharedDrives() {
      RBx path = new RBx();
      path.q(ijN.kB);
      J(path.f());
      for(int count = X(), index = 0; index < count; index++) {
        ijf drive = new ijf();
        path.q(ijN.kB);
        path.f("/[");
        path.o(index + 1);
        path.w(']');
        ParseSharedDrive(path.f(), drive);
        sharedDrives.Add(drive);
        this.CC(drive.a(), drive.g(), drive.R(), drive.L(), drive.p(), drive.B());
      }
    }
    /// <summary>
    /// Capabilities and restrictions become bit masks, and each bit is set only when its field is
    /// present and true. When the object is missing, U and q are not called on the drive.
    /// </summary>
    void ParseSharedDrive(string path, ijf drive) {
      if(L(path, "/capabilities")) {
        RBx capabilitiesPath = new RBx();
        capabilitiesPath.q(path);
        capabilitiesPath.f("/capabilities");
        int capabilities = 0;
        if(L(capabilitiesPath.f(), "/canAddChildren") && ic())
          capabilities |= 1;
        if(L(capabilitiesPath.f(), "/canChangeCopyRequiresWriterPermissionRestriction") && ic())
          capabilities |= 2;
        if(L(capabilitiesPath.f(), "/canChangeDomainUsersOnlyRestriction") && ic())
          capabilities |= 4;
        if(L(capabilitiesPath.f(), "/canChangeDriveBackground") && ic())
          capabilities |= 8;
        if(L(capabilitiesPath.f(), "/canChangeDriveMembersOnlyRestriction") && ic())
          capabilities |= ijN.xx;
        if(L(capabilitiesPath.f(), "/canComment") && ic())
          capabilities |= xq;
        if(L(capabilitiesPath.f(), "/canCopy") && ic())
          capabilities |= xv;
        if(L(capabilitiesPath.f(), "/canDeleteChildren") && ic())
          capabilities |= xg;
        if(L(capabilitiesPath.f(), "/canDeleteDrive") && ic())
          capabilities |= ijN.xT;
        if(L(capabilitiesPath.f(), "/canDownload") && ic())
          capabilities |= xb;
        if(L(capabilitiesPath.f(), "/canEdit") && ic())
          capabilities |= ijN.xe;
        if(L(capabilitiesPath.f(), "/canListChildren") && ic())
          capabilities |= ijN.xA;
        if(L(capabilitiesPath.f(), "/canManageMembers") && ic())
          capabilities |= xM;
        if(L(capabilitiesPath.f(), "/canReadRevisions") && ic())
          capabilities |= ijN.xw;
        if(L(capabilitiesPath.f(), "/canRename") && ic())
          capabilities |= 16384;
        if(L(capabilitiesPath.f(), "/canRenameDrive") && ic())
          capabilities |= xr;
        if(L(capabilitiesPath.f(), "/canShare") && ic())
          capabilities |= ijN.xD;
        if(L(capabilitiesPath.f(), "/canTrashChildren") && ic())
          capabilities |= ijN.xs;
        drive.U(capabilities);
      }
      if(L(path, "/createdTime"))
        drive.T(J());
      if(L(path, "/hidden"))
        drive.p(ic());
      if(L(path, "/id"))
        drive.v(J());
      if(L(path, "/name"))
        drive.s(J());
      if(L(path, "/restrictions")) {
        RBx restrictionsPath = new RBx();
        restrictionsPath.q(path);
        restrictionsPath.f("/restrictions");
        int restrictions = 0;
        if(L(restrictionsPath.f(), "/adminManagedRestrictions") && ic())
          restrictions |= 1;
        if(L(restrictionsPath.f(), "/copyRequiresWriterPermission") && ic())
          restrictions |= 2;
        if(L(restrictionsPath.f(), "/domainUsersOnly") && ic())
          restrictions |= 4;
        if(L(restrictionsPath.f(), "/driveMembersOnly") && ic())
          restrictions |= 8;
        drive.q(restrictions);
      }
    }
    /// <summary>
    /// Returns 0 when the last status contains 308 and a Range header with a dash is present,
    /// moving fpi past the last byte received: bytes=0-524287 gives fpi 524288. Any other response
    /// returns 600, which the callers rethrow.
    /// </summary>
    int CheckResumeResponse() {
      RBx range = new RBx();
      RBx status = new RBx();
      status.q(dv());
      if(status.Ac("308") > 0) {
        range.q(Il("Range"));
        if(range.n() > 0) {
          int dash = range.Ac("-");
          if(dash > 0) {
            range.R(dash + 1);
            fpi = range.ic() + 1;
            return 0;
          }
        }
      }
      return 600;
    }
    /// <summary>
    /// Opens a resumable upload session. X-Upload-Content-Length is added only when fpk is set, and
    /// X-Upload-Content-Type only when T reports a length for contentType. A new file uses method
    /// code 2 on the upload path; an existing Id uses code 7 on that Id. The saved headers come
    /// back in finally, and a missing Location throws 600.
    /// </summary>
    void CreateUploadSession(long length, string contentType, string resourceId) {
      RBx url = new RBx();
      RBx headers = new RBx();
      RBx originalHeaders = new RBx();
      originalHeaders.q(tN());
      headers.q(tN());
      if(headers.n() > 0 && !headers.z(RHH.d))
        headers.f(RHH.d);
      if(fpk) {
        headers.f(ijN.UploadContentLengthHeader);
        headers.f(": ");
        headers.J(length);
        headers.f(RHH.d);
      }
      if(T(contentType) != 0) {
        headers.f(ijN.UploadContentTypeHeader);
        headers.f(": ");
        headers.f(contentType);
        headers.f(RHH.d);
      }
      url.q(ijN.kc);
      if(T(resourceId) > 0) {
        url.w('/');
        url.GL(resourceId);
      }
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      this.Qs("uploadType", "resumable");
      this.kA(headers.f());
      try {
        this.e(url.f(), T(resourceId) == 0 ? 2 : 7, base.E.J(), false);
      }
      finally {
        this.kA(originalHeaders.f());
      }
      resumeUrl.q(Il("Location"));
      if(resumeUrl.n() == 0)
        throw new RBi(600, "Failed to create upload session.");
    }
    /// <summary>
    /// Uploads metadata and content. Resuming with fpk set and an offset in fpi needs resumeUrl, or
    /// it throws 609. When Eb() is true, the data is first written to a temporary file, whose
    /// length then counts and which finally removes.
    /// </summary>
    void UploadResource(string fileName, string mimeType, ijx resource, bool isUpdate) {
      if(fpk && fpi > 0 && resumeUrl.n() == 0)
        throw new RBi(609, "ResumeURL must be set before attempting to resume an upload.");
      ES();
      RBx tempFile = new RBx();
      bool usesTempFile = false;
      long length = IJ(resourceData);
      if(length > 0 || fpn != null) {
        if(Eb()) {
          Ix(tempFile);
          h(tempFile.f(), true, resourceData, fpn);
          usesTempFile = true;
          length = Iu(tempFile.f());
        }
      }
      RBx originalContentType = new RBx();
      RBx originalHeaders = new RBx();
      int originalTimeout = dP();
      try {
        originalContentType.q(tA());
        originalHeaders.q(tN());
        Et();
        fpq = true;
        if(isUpdate)
          BuildResourceMetadata(resource.p(), length > 0 ? resource.v() : "", resource, true);
        else
          BuildResourceMetadata(fileName, mimeType, resource, false);
        // Without content, a single metadata request goes to /files or /files/{id}, and the
        // finally still restores state.
        if(length == 0) {
          RBx url = new RBx();
          url.q(ijN.N);
          if(isUpdate) {
            url.w('/');
            url.GL(resource.q());
          }
          else
            IQ(0);
          this.Qs(ijN.SupportsAllDrivesParam, "true");
          g(url.f(), isUpdate ? 7 : 2, base.E.J());
          return;
        }
        // A resumed chunked upload reuses resumeUrl; every other case opens a fresh session.
        if(!fpk || fpi <= 0) {
          CreateUploadSession(length, mimeType, isUpdate ? resource.q() : "");
        }
        kW(mimeType);
        if(fpk) {
          Ep(0);
          I(length, resourceData, tempFile.f());
          return;
        }
        this.UploadInOnePart(length, tempFile.f());
      }
      finally {
        if(usesTempFile)
          Ic(tempFile.f());
        kW(originalContentType.f());
        this.kA(originalHeaders.f());
        Ep(originalTimeout);
        fpq = false;
        rd();
      }
    }
    /// <summary>
    /// Sets or clears the trashed flag with a one-field body, asking only for id and trashed back.
    /// </summary>
    void SetTrashed(string resourceId, bool trashed) {
      RBx url = new RBx();
      url.q(ijN.N);
      url.w('/');
      url.GL(resourceId);
      this.Qs(ijN.SupportsAllDrivesParam, "true");
      this.Qs("fields", "id,trashed");
      ir();
      base.E.Me();
      a("trashed", trashed);
      base.E.MN();
      g(url.f(), 7, base.E.J());
    }
    /// <summary>
    /// Turns a Google document mimeType into an export type and an extension. For Docs, Drawings,
    /// Sheets and Slides the matching format setting may start with a dot. A value containing a
    /// comma is read as extension,mimeType: md,text/markdown gives text/markdown and .md. Known
    /// extensions map to fixed types and anything else throws 202. Forms and scripts have fixed
    /// exports, and other types clear both outputs.
    /// </summary>
    void GetExportMimeType(RBx mimeType, RBx extension) {
      RBx format = new RBx();
      if(mimeType.v(ijN.fwf)) {
        format.q(docsExportFormat.f());
        if(format.Ao('.') == 0)
          format.R(1);
        int comma;
        if((comma = format.Ao(',')) != -1) {
          mimeType.q(format.Av(comma + 1));
          format.p(0, comma);
        }
        else if(q(format.f(), "docx") == 0)
          mimeType.q("application/vnd.openxmlformats-officedocument.wordprocessingml.document");
        else if(q(format.f(), "epub") == 0)
          mimeType.q("application/epub+zip");
        else if(q(format.f(), "htm") == 0 || q(format.f(), "html") == 0)
          mimeType.q("text/html");
        else if(q(format.f(), "odt") == 0)
          mimeType.q("application/vnd.oasis.opendocument.text");
        else if(q(format.f(), "pdf") == 0)
          mimeType.q("application/pdf");
        else if(q(format.f(), "rtf") == 0)
          mimeType.q("application/rtf");
        else if(q(format.f(), "txt") == 0)
          mimeType.q("text/plain");
        else if(q(format.f(), "zip") == 0)
          mimeType.q("application/zip");
        else
          throw new RBi(202, "Invalid value set for DocsExportFormat setting.");
      }
      else if(mimeType.v(ijN.fwg)) {
        format.q(drawingsExportFormat.f());
        if(format.Ao('.') == 0)
          format.R(1);
        int comma;
        if((comma = format.Ao(',')) != -1) {
          mimeType.q(format.Av(comma + 1));
          format.p(0, comma);
        }
        else if(q(format.f(), "jpg") == 0 || q(format.f(), "jpeg") == 0)
          mimeType.q("image/jpeg");
        else if(q(format.f(), "pdf") == 0)
          mimeType.q("application/pdf");
        else if(q(format.f(), ijN.k) == 0)
          mimeType.q("image/png");
        else if(q(format.f(), "svg") == 0)
          mimeType.q("image/svg+xml");
        else
          throw new RBi(202, "Invalid value set for DrawingsExportFormat setting.");
      }
      else if(mimeType.v(ijN.fwh)) {
        mimeType.q("application/zip");
        format.q("zip");
      }
      else if(mimeType.v(ijN.fwi)) {
        mimeType.q("application/vnd.google-apps.script+json");
        format.q("json");
      }
      else if(mimeType.v(ijN.D)) {
        format.q(sheetsExportFormat.f());
        if(format.Ao('.') == 0)
          format.R(1);
        int comma;
        if((comma = format.Ao(',')) != -1) {
          mimeType.q(format.Av(comma + 1));
          format.p(0, comma);
        }
        else if(q(format.f(), "csv") == 0)
          mimeType.q("text/csv");
        else if(q(format.f(), "ods") == 0)
          mimeType.q("application/vnd.oasis.opendocument.spreadsheet");
        else if(q(format.f(), "pdf") == 0)
          mimeType.q("application/pdf");
        else if(q(format.f(), "tsv") == 0)
          mimeType.q("text/tab-separated-values");
        else if(q(format.f(), ijN.V) == 0)
          mimeType.q("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        else if(q(format.f(), "zip") == 0)
          mimeType.q("application/zip");
        else
          throw new RBi(202, "Invalid value set for SheetsExportFormat setting.");
      }
      else if(mimeType.v(ijN.fwj)) {
        format.q(slidesExportFormat.f());
        if(format.Ao('.') == 0)
          format.R(1);
        int comma;
        if((comma = format.Ao(',')) != -1) {
          mimeType.q(format.Av(comma + 1));
          format.p(0, comma);
        }
        else if(q(format.f(), "odp") == 0)
          mimeType.q("application/vnd.oasis.opendocument.presentation");
        else if(q(format.f(), "pdf") == 0)
          mimeType.q("application/pdf");
        else if(q(format.f(), ijN.fwb) == 0)
          mimeType.q("application/vnd.openxmlformats-officedocument.presentationml.presentation");
        else if(q(format.f(), "txt") == 0)
          mimeType.q("text/plain");
        else
          throw new RBi(202, "Invalid value set for SlidesExportFormat setting.");
      }
      else {
        mimeType.w();
        extension.w();
      }
      // The extension gets a leading dot only when a format was chosen, so pdf yields .pdf.
      if(format.n() > 0) {
        extension.q(".");
        extension.f(format.f());
      }
    }
    /// <summary>
    /// Sends all the content in one request to resumeUrl with Content-Range bytes
    /// 0-(length-1)/length, so 10 bytes give bytes 0-9/10. Nothing is sent for in-memory data with
    /// an empty buffer, and EO runs in finally.
    /// </summary>
    void UploadInOnePart(long length, string fileName) {
      SetContentRangeHeaders(length, 0, length - 1, length);
      bool fromMemory = Iv(fileName);
      if(fromMemory && resourceData.w() == 0)
        return;
      try {
        IQ(length);
        requestUrlIsAbsolute = true;
        if(fromMemory)
          this.AO(resumeUrl.f(), 5, resourceData.h(), resourceData.w(), true);
        else
          g(resumeUrl.f(), 5, "");
      }
      finally {
        EO();
      }
    }
    /// <summary>
    /// Sends one chunk to resumeUrl with its range starting at fpi: a 262144-byte first chunk of
    /// 1000000 gives bytes 0-262143/1000000. A failure that CheckResumeResponse accepts is
    /// swallowed, with fpi taken from the Range header in the response.
    /// </summary>
    protected internal override void GZ(RBf chunk, long totalLength) {
      requestUrlIsAbsolute = true;
      SetContentRangeHeaders(chunk.w(), fpi, ((fpi + chunk.w()) - 1), totalLength);
      try {
        this.AO(resumeUrl.f(), 5, chunk.h(), chunk.w(), true);
        fpi = totalLength;
      }
      catch(RBi) {
        requestUrlIsAbsolute = false;
        if(CheckResumeResponse() > 0)
          throw;
      }
    }
    /// <summary>
    /// Passes to kA a Content-Length line and a Content-Range line built from the four numbers.
    /// </summary>
    void SetContentRangeHeaders(long contentLength, long first, long last, long total) {
      RBx headers = new RBx();
      headers.q("Content-Length: ");
      headers.J(contentLength);
      headers.f("\r\nContent-Range: bytes ");
      headers.J(first);
      headers.w('-');
      headers.J(last);
      headers.w('/');
      headers.J(total);
      headers.f(RHH.d);
      this.kA(headers.f());
    }
    /// <summary>
    /// Combines every q value into one. The q entries already in fpp are removed while walking
    /// backward, so removing one does not shift the entries not yet visited. They are joined with
    /// and in that reverse order, so q A then q B become (B) and (A). User queryParams come next:
    /// their q values are ANDed into the combined value, and all others are passed to Qs by name.
    /// </summary>
    void MergeQueryParams() {
      RBx query = new RBx();
      int queryIndex;
      for(int index = fpp.T() - 1; index >= 0; index--) {
        ijH param = ((ijH) fpp.s(index));
        if(K(param.L(), ijN.QueryParam) == 0) {
          if(query.n() > 0)
            query.f(" and ");
          query.w('(');
          query.f(param.J());
          query.w(')');
          fpp.ky(index);
        }
      }
      queryIndex = -1;
      if(query.n() > 0) {
        queryIndex = fpp.T();
        this.Qs(ijN.QueryParam, query.f());
      }
      for(int index = 0; index < queryParams.T(); index++) {
        ijH param = ((ijH) queryParams.s(index));
        if(K(param.L(), ijN.QueryParam) == 0) {
          // Once a combined q exists, an empty user q is dropped; the first user q with nothing
          // before it becomes the combined entry.
          if(queryIndex >= 0) {
            if(T(param.J()) > 0) {
              ijH existing = ((ijH) fpp.s(queryIndex));
              RBx combined = new RBx();
              combined.w('(');
              combined.f(existing.J());
              combined.f(") and (");
              combined.f(param.J());
              combined.w(')');
              existing.e(combined.f());
            }
            continue;
          }
          queryIndex = fpp.T();
        }
        this.Qs(param.L(), param.J());
      }
    }
    /// <summary>
    /// Builds the full URL into url: hostName without its trailing slash, or nothing when
    /// requestUrlIsAbsolute is set, followed by the path. Any query text already in the path is cut
    /// off and its pairs are passed to Qs, skipping a pair that starts with =. Then fpp is written
    /// out as ?name=value&amp;name=value.
    /// </summary>
    void BuildRequestUrl(string path, RBx url) {
      if(!requestUrlIsAbsolute) {
        url.q(hostName.f());
        if(url.z("/"))
          url.p(0, url.n() - 1);
      }
      else
        url.w();
      url.f(path);
      url.s();
      MergeQueryParams();
      int queryStart = url.Ao('?');
      if(queryStart > -1) {
        RBP pairs = new RBP();
        n(url.Av(queryStart + 1), "&", pairs);
        url.p(0, queryStart);
        RBx name = new RBx();
        RBx value = new RBx();
        for(int index = 0; index < pairs.s(); index++) {
          name.q(pairs.L(index));
          int equals = name.Ao('=');
          if(equals < 0 || equals >= name.n() - 1)
            value.w();
          else if(equals > 0) {
            value.q(name.Av(equals + 1));
            name.p(0, equals);
          }
          else
            continue;
          this.Qs(name.f(), value.f());
        }
      }
      for(int index = 0; index < fpp.T(); index++) {
        ijH param = ((ijH) fpp.s(index));
        url.w(index > 0 ? '&' : '?');
        url.GL(param.L());
        url.w('=');
        url.GL(param.J());
      }
    }
    /// <summary>
    /// A negative length means the whole array. Cleanup in finally runs even on failure, but Et is
    /// skipped while fpq is set, so multi-step operations keep their state across requests.
    /// </summary>
    protected internal override void AO(string path, int method, byte[] data, int length, bool readResponse) {
      if(length < 0)
        length = data.Length;
      RBx url = new RBx();
      try {
        this.BuildRequestUrl(path, url);
        base.jV(url.f());
        B(data, 0, length);
        J(method, readResponse);
      }
      finally {
        if(!fpq)
          Et();
        Ek();
        rd();
      }
    }
    /// <summary>
    /// Skips the reset while an export probe runs; otherwise clears requestUrlIsAbsolute before the
    /// base reset.
    /// </summary>
    protected internal override void rd() {
      if(!exportProbeActive) {
        requestUrlIsAbsolute = false;
        base.rd();
      }
    }
    /// <summary>
    /// Turns an error response into RBi, using /json/error/message when it parses and a fixed text
    /// otherwise. Messages containing Invalid Credentials or Login Required get code 603; all
    /// others get 600.
    /// </summary>
    protected internal override void Gd(RBx response) {
      RBx message = new RBx();
      this.ii();
      try {
        fpy.K(response.f());
        fpy.MD();
        fpy.X("/json/error/message");
        message.q(fpy.MM());
      }
      catch(System.Exception) {
        message.q("Unable to parse the response error from the received data.");
      }
      if(message.Ah("Invalid Credentials") || message.Ah("Login Required"))
        throw new RBi(603, message.f());
      throw new RBi(600, message.f());
    }
    /// <summary>
    /// Each event forwarder does nothing when there is no eventSink.
    /// </summary>
    public void Cu(string fileId, string time, bool removed, string driveId, int changeType) {
      if(eventSink != null)
        eventSink.Cu(fileId, time, removed, driveId, changeType);
    }
    public override void b(int code, int count, bool[] flags) {
      if(eventSink != null)
        eventSink.b(code, count, flags);
    }
    public void Cl(string id, int role, int permissionType, string email, string domain, bool allowFileDiscovery) {
      if(eventSink != null)
        eventSink.Cl(id, role, permissionType, email, domain, allowFileDiscovery);
    }
    public void t(string id, string name, string mimeType, string description, int resourceType, string parentIds, string createdTime, string modifiedTime, long size, bool trashed) {
      if(eventSink != null)
        eventSink.t(id, name, mimeType, description, resourceType, parentIds, createdTime, modifiedTime, size, trashed);
    }
    public void CC(string id, string name, string createdTime, bool hidden, int capabilities, int restrictions) {
      if(eventSink != null)
        eventSink.CC(id, name, createdTime, hidden, capabilities, restrictions);
    }
  }
}
