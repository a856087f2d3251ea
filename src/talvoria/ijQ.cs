/*
 * Wraps Microsoft Graph drive and item operations. Request paths are built from the selected drive
 * (drive id, group, site, user or the signed-in user) and the selected item (remote id, remote
 * path or special folder), then sent through the inherited HTTP machinery. JSON replies are parsed
 * into drive and resource lists, and each parsed entry is also forwarded to the owner's event
 * sink. Listing methods keep paging markers (next links and the delta link) so a later call can
 * continue from the previous page. Uploads either send an empty file directly or open an upload
 * session, whose resume URL and next expected offset are tracked across calls. Per-request flags
 * (absolute URL, raw URL, omitted authorization, query re-encoding) are set just before one
 * request and cleared again by rd.
 */
namespace talvoria
{
internal class ijQ : iAl, iYz, iYD, iPP
{
	private const string ConflictFail="fail";
	private const string ConflictRename="rename";
	private const string ConflictReplace="replace";
	private const string DefaultEndpoint="https://graph.microsoft.com";
	private const string ApiVersion="/v1.0";
	private const string ListSeparator=";";
	/// <summary>
	/// Shared small codes. They are the quota states 0–3 returned by ParseQuotaState, the
	/// ListDrivesScope values 0–2 and the drive types. fzj and fzk also appear elsewhere as plain 0
	/// and 1 (a loop stop value, a method code passed to g).
	/// </summary>
	public const int fzj=0;
	public const int fzk=1;
	public const int A=2;
	public const int fzl=3;
	private const string QuotaNormal="normal";
	private const string QuotaNearing="nearing";
	private const string QuotaCritical="critical";
	private const string QuotaExceeded="exceeded";
	public const int fzn=0;
	public const int h=1;
	public const int S=2;
	private const string DrivePersonal="personal";
	private const string DriveBusiness="business";
	private const string DriveDocumentLibrary="documentLibrary";
	private const string LinkScopeAnonymous="anonymous";
	private const string LinkScopeOrganization="organization";
	public const int fzq=0;
	public const int fzr=1;
	public const int x=2;
/*Private*/
	private const int ListDelta=0;
	private const int ListChildren=1;
	private const int ListSearch=2;
	private const int ListShared=3;
	private const string GroupODataType="#microsoft.graph.group";
	private const string ConflictBehaviorParam="@microsoft.graph.conflictBehavior";
	private const string SelectParam="$select";
	private const string TopParam="$top";
	/// <summary>
	/// JSON paths are read under a "/json" root. "[%d]" is filled with a 1-based index, because
	/// every loop over value entries runs from 1 to the count.
	/// </summary>
	private const string DeltaLinkPath="/json/@odata.deltaLink";
	private const string NextLinkPath="/json/@odata.nextLink";
	private const string ValuePath="/json/value";
	private const string ValueItemPath="/json/value/[%d]";
	private const string RemoteItemPath="/json/value/[%d]/remoteItem";
	/// <summary>
	/// 0 lists the user's (or signed-in user's) drives, 1 group drives (or /drives when no
	/// GroupId), 2 site drives (or the root site's); see jH.
	/// </summary>
	private int listDrivesScope;
	private bool listSharedResources;
	/// <summary>
	/// -1 means no $top is sent. Otherwise the value is sent as $top, but only on a first page
	/// built from scratch, not on marker URLs.
	/// </summary>
	private int maxResults;
	private bool renameIfExists;
	/// <summary>
	/// Receives drive and resource events. It is only set when the owner implements iYz; otherwise
	/// Cm, P and b do nothing.
	/// </summary>
	private iYz eventSink;
	/// <summary>
	/// The four flags below apply to exactly one request. reencodeQuery re-encodes an existing
	/// query, omitAuthorization sends without the stored authorization value, absoluteUrl skips the
	/// endpoint prefix, and rawUrl skips all query processing. rd clears them all.
	/// </summary>
	private bool reencodeQuery;
	private bool omitAuthorization;
	private bool absoluteUrl;
	private bool rawUrl;
	/// <summary>
	/// -1 matches no list type, so the first listing after a reset always clears resources.
	/// </summary>
	private int lastListType;
	private RCi drives=new RCi();
	private RCi customQueryParams=new RCi();
	private RCi resources=new RCi();
	/// <summary>
	/// Next-page link of a delta listing. It and deltaLink are kept mutually exclusive by their
	/// setters L and J.
	/// </summary>
	private RBx resourceMarker=new RBx();
	private RBx copyResourceId=new RBx();
	private RBx copyPercentDone=new RBx();
	private RBx copyStatus=new RBx();
	private RBx copyStatusUrl=new RBx();
	private RBx copyToDrive=new RBx();
	private RBx createLinkScope=new RBx();
	private RBx driveId=new RBx();
	private RBx driveMarker=new RBx();
	private RBx endpoint=new RBx();
	private RBx groupId=new RBx();
	private RBx deltaLink=new RBx();
	private RBx relativePath=new RBx();
	private RBx remoteId=new RBx();
	private RBx remotePath=new RBx();
	private RBf uploadData=new RBf();
	private RBx childrenMarker=new RBx();
	private RBx resumeUrl=new RBx();
	private RBx searchMarker=new RBx();
	private RBx siteId=new RBx();
	private RBx clientCreatedTime=new RBx();
	private RBx clientModifiedTime=new RBx();
	private RBx uploadExpDate=new RBx();
	private RBx userId=new RBx();
	private RBx specialFolder=new RBx();
	private RBx conflictBehavior=new RBx();
//Public
	public ijQ(object owner,object arg):
		base(owner,arg)
	{
		// The owner doubles as event sink when it implements the interface, so parsed drives and
		// items reach it through Cm and P.
		if(owner is iYz)
		{
			this.eventSink=(iYz)owner;
		}
		this.Reset();
	}
/*Private*/
	private void Reset()
	{
		// Restores every setting to its default. The constructor calls this and tC calls it after
		// the base reset, so both leave the object in the same state.
		this.reencodeQuery=false;
		this.omitAuthorization=false;
		this.absoluteUrl=false;
		this.rawUrl=false;
		// -1 forces the next listing to clear resources instead of appending.
		this.lastListType=-1;
		this.listDrivesScope=0;
		this.listSharedResources=false;
		this.maxResults=-1;
		this.renameIfExists=false;
		this.kW("application/json");
		this.Ep(1);
		this.resourceMarker.w();
		this.conflictBehavior.w();
		this.copyResourceId.w();
		this.copyPercentDone.w();
		this.copyStatus.w();
		this.copyStatusUrl.w();
		this.copyToDrive.w();
		// Link scope defaults to anonymous; the setter q only accepts anonymous or organization.
		this.createLinkScope.q(ijQ.LinkScopeAnonymous);
		this.driveId.w();
		this.drives.Clear();
		this.driveMarker.w();
		// The endpoint always holds a value; setting an empty one in B restores this default.
		this.endpoint.q(ijQ.DefaultEndpoint);
		this.groupId.w();
		this.fpp.Clear();
		this.deltaLink.w();
		this.relativePath.w();
		this.remoteId.w();
		this.remotePath.w();
		this.resources.Clear();
		this.uploadData.a();
		this.childrenMarker.w();
		this.resumeUrl.w();
		this.searchMarker.w();
		this.siteId.w();
		this.clientCreatedTime.w();
		this.clientModifiedTime.w();
		this.uploadExpDate.w();
	}
//Public
	public string D()
	{
		return this.resourceMarker.f();
	}
	public void L(string marker)
	{
		// Setting a non-empty marker while a delta link exists clears the delta link through
		// J(""). J's own check does nothing for an empty link, so the two setters never recurse,
		// and at most one of the pair drives the next delta request.
		if(((RHH)this).T(marker)>0&&((RHH)this).T(this.w())>0)
		{
			this.J("");
		}
		this.resourceMarker.q(marker);
	}
	public string L()
	{
		return this.copyResourceId.f();
	}
	public string e()
	{
		return this.copyPercentDone.f();
	}
	public string B()
	{
		return this.copyStatus.f();
	}
	public string v()
	{
		return this.createLinkScope.f();
	}
	/// <summary>
	/// The scope is passed through ir() on a copy before the check. Anything other than the two
	/// accepted names throws code 202 and leaves the stored scope unchanged.
	/// </summary>
	public void q(string scope)
	{
		RBx value=new RBx();
		value.q(scope);
		value.ir();
		if(!value.v(ijQ.LinkScopeAnonymous)&&!value.v(ijQ.LinkScopeOrganization))
		{
			throw new RBi(202,"CreateLinkScope must be set to \"anonymous\" or \"organization\".");
		}
		this.createLinkScope.q(value.f());
	}
	public string R()
	{
		return this.driveId.f();
	}
	public void p(string id)
	{
		this.driveId.q(id);
	}
	public RCi n()
	{
		return this.drives;
	}
	public string K()
	{
		return this.driveMarker.f();
	}
	public void c(string marker)
	{
		this.driveMarker.q(marker);
	}
	public string I()
	{
		return this.endpoint.f();
	}
	public void B(string url)
	{
		this.endpoint.q(url);
		this.endpoint.Y();
		if(this.endpoint.n()==0)
		{
			this.endpoint.q(ijQ.DefaultEndpoint);
			return;
		}
		if(this.endpoint.z("/"))
		{
			this.endpoint.p(0,this.endpoint.n()-1);
		}
	}
	public int o()
	{
		return this.listDrivesScope;
	}
	/// <summary>
	/// Accepts only 0, 1 or 2 (fzj..A); any other value throws 202 and keeps the old scope.
	/// </summary>
	public void D(int scope)
	{
		if(scope<ijQ.fzj||scope>ijQ.A)
		{
			throw new RBi(202,"ListDrivesScope must be set to 0, 1, or 2.");
		}
		this.listDrivesScope=scope;
	}
	public int f()
	{
		return this.maxResults;
	}
	/// <summary>
	/// For example, 0 and 1001 throw 202, while -1, 1 and 1000 are stored.
	/// </summary>
	public void v(int count)
	{
		if((count!=-1&&count<ijQ.fzk)||count>1000)
		{
			throw new RBi(202,"Valid values for MaxResults are -1 or 1-1000 (inclusive).");
		}
		this.maxResults=count;
	}
	public string w()
	{
		return this.deltaLink.f();
	}
	public void J(string link)
	{
		// Mirror of L(string): a non-empty delta link clears any pending next-page marker, so the
		// next delta listing starts from this link.
		if(((RHH)this).T(link)>0&&((RHH)this).T(this.D())>0)
		{
			this.L("");
		}
		this.deltaLink.q(link);
	}
	public RCi z()
	{
		return this.customQueryParams;
	}
	public string jM()
	{
		return this.remoteId.f();
	}
	public void f(string id)
	{
		this.remoteId.q(id);
	}
	public string jj()
	{
		return this.remotePath.f();
	}
	public void X(string path)
	{
		this.remotePath.q(path);
	}
	public bool jt()
	{
		return this.renameIfExists;
	}
	public void Y(bool value)
	{
		this.renameIfExists=value;
	}
	public byte[] jx()
	{
		return this.uploadData.h();
	}
	public void a(byte[] data)
	{
		this.uploadData.o(data);
	}
	public string jC()
	{
		return this.childrenMarker.f();
	}
	public void w(string marker)
	{
		this.childrenMarker.q(marker);
	}
	public RCi ju()
	{
		return this.resources;
	}
	public string jD()
	{
		return this.resumeUrl.f();
	}
	public void o(string url)
	{
		this.resumeUrl.q(url);
	}
	public string jL()
	{
		return this.searchMarker.f();
	}
	public void n(string marker)
	{
		this.searchMarker.q(marker);
	}
	/// <summary>
	/// Base state is reset first, then this class's fields, including the default endpoint, link
	/// scope and content type.
	/// </summary>
	public override void tC()
	{
		base.tC();
		this.Reset();
	}
	/// <summary>
	/// Property bridge by name. In each branch, when prop.T() is true the current value is
	/// returned; otherwise the value read from prop is stored and the method falls through to
	/// return "". Names not matched here go to the base class.
	/// </summary>
	protected internal override string QZ(RHB prop)
	{
		if(prop.w("ClientCreatedTime"))
		{
			if(prop.T())
			{
				return this.clientCreatedTime.f();
			}
			this.clientCreatedTime.q(prop.w());
		}
		else if(prop.w("ClientModifiedTime"))
		{
			if(prop.T())
			{
				return this.clientModifiedTime.f();
			}
			this.clientModifiedTime.q(prop.w());
		}
		else if(prop.w("CopyStatusUrl"))
		{
			if(prop.T())
			{
				return this.copyStatusUrl.f();
			}
			this.copyStatusUrl.q(prop.w());
		}
		else if(prop.w("CopyToDrive"))
		{
			if(prop.T())
			{
				return this.copyToDrive.f();
			}
			this.copyToDrive.q(prop.w());
		}
		else if(prop.w("CreateLinkScope"))
		{
			if(prop.T())
			{
				return this.v();
			}
			this.q(prop.w());
		}
		else if(prop.w("Endpoint"))
		{
			if(prop.T())
			{
				return this.I();
			}
			this.B(prop.w());
		}
		else if(prop.w("GroupId"))
		{
			if(prop.T())
			{
				return this.groupId.f();
			}
			this.groupId.q(prop.w());
		}
		else if(prop.w("ListDrivesScope"))
		{
			if(prop.T())
			{
				return this.o().ToString()??"";
			}
			// Stored through D(int), so an out-of-range scope throws here as well.
			this.D(prop.D());
		}
		else if(prop.w("ListSharedResources"))
		{
			if(prop.T())
			{
				if(!this.listSharedResources)
				{
					return "False";
				}
				return "True";
			}
			this.listSharedResources=prop.U();
		}
		else if(prop.w("MaxResults"))
		{
			if(prop.T())
			{
				return this.f().ToString()??"";
			}
			// Stored through v(int), so values outside -1 or 1..1000 are rejected.
			this.v(prop.D());
		}
		else if(prop.w("RelativePath"))
		{
			if(prop.T())
			{
				return this.relativePath.f();
			}
			this.relativePath.q(prop.w());
		}
		else if(prop.w("RenameIfExists"))
		{
			if(prop.T())
			{
				if(!this.jt())
				{
					return "False";
				}
				return "True";
			}
			this.Y(prop.U());
		}
		else if(prop.w("ResourceClientCreatedTime")&&prop.T())
		{
			int index=prop.s();
			if(index<0||index>=this.resources.T())
			{
				throw new RBi(605,"Invalid index.");
			}
			return ((ijY)this.resources.s(index)).g();
		}
		else if(prop.w("ResourceClientModifiedTime")&&prop.T())
		{
			int index=prop.s();
			if(index<0||index>=this.resources.T())
			{
				throw new RBi(605,"Invalid index.");
			}
			return ((ijY)this.resources.s(index)).s();
		}
		else if(prop.w("SiteId"))
		{
			if(prop.T())
			{
				return this.siteId.f();
			}
			this.siteId.q(prop.w());
		}
		else if(prop.w("SubSites")&&prop.T())
		{
			RBx subSites=new RBx();
			this.ListSubSites(subSites);
			return subSites.f();
		}
		else if(prop.w("UploadExpDate"))
		{
			if(prop.T())
			{
				return this.uploadExpDate.f();
			}
			this.uploadExpDate.q(prop.w());
		}
		else if(prop.w("UsersGroups")&&prop.T())
		{
			RBx groups=new RBx();
			this.ListUserGroups(groups);
			return groups.f();
		}
		else if(prop.w("Range"))
		{
			if(prop.T())
			{
				return this.fpg.f();
			}
			this.fpg.q(prop.e());
		}
		else if(prop.w("UserId"))
		{
			if(prop.T())
			{
				return this.userId.f();
			}
			this.userId.q(prop.e());
		}
		else if(prop.w("SpecialFolders"))
		{
			if(prop.T())
			{
				return this.specialFolder.f();
			}
			this.specialFolder.q(prop.e());
		}
		else
		{
			return base.QZ(prop);
		}
		return "";
	}
	public void je()
	{
		// The resume URL is used as-is, without the stored authorization value, and is sent with
		// method code 6, the same code jy uses on an item URL. Afterwards the resume URL,
		// expiration and offset fpi are cleared, so a later upload starts a new session.
		this.QR(this.resumeUrl.f(),"ResumeURL must be set before calling this method.");
		this.omitAuthorization=this.absoluteUrl=this.reencodeQuery=true;
		this.e(this.resumeUrl.f(),6,"",false);
		this.resumeUrl.w();
		this.uploadExpDate.w();
		this.fpi=0;
	}
	public void L(string name,string value)
	{
		// Stored parameters are added to every non-raw request in BuildRequestUrl, not only to the
		// next one.
		this.v(this.customQueryParams,name,value,false);
	}
	/// <summary>
	/// Copies the selected item; at least one of newName or parentId must be non-empty. The copy
	/// runs asynchronously, and its monitor URL is kept in copyStatusUrl for jA.
	/// </summary>
	public void s(string parentId,string newName)
	{
		this.CheckResourceSelected();
		if(newName==null||((RHH)this).T(newName)==0)
		{
			if(parentId==null||((RHH)this).T(parentId)==0)
			{
				throw new RBi(604,"At least one of NewName or ParentId must be specified when calling this method.");
			}
		}
		this.MoveOrCopy(parentId,newName,true);
	}
	/// <summary>
	/// Creates a folder under the selected item (or drive root) by posting to its children. Only
	/// rename or fail is sent as conflict behavior here, never replace, even though
	/// UpdateConflictBehavior is also called. Client times are included only when at least one is
	/// set.
	/// </summary>
	public string K(string folderName)
	{
		this.QR(folderName,"FolderName must be specified when calling this method.");
		RBx url=new RBx();
		this.BuildResourceUrl("children","",url);
		this.UpdateConflictBehavior();
		this.ir();
		base.E.Me();
		base.E.J(ijQ.ConflictBehaviorParam,this.renameIfExists?ijQ.ConflictRename:ijQ.ConflictFail,2);
		base.E.J("name",folderName,2);
		if(this.clientCreatedTime.n()>0||this.clientModifiedTime.n()>0)
		{
			base.E.jK("fileSystemInfo");
			base.E.Me();
			this.p("createdDateTime",this.clientCreatedTime.f(),2);
			this.p("lastModifiedDateTime",this.clientModifiedTime.f(),2);
			base.E.MN();
		}
		base.E.J("folder","{}",0);
		base.E.MN();
		this.g(url.f(),2,base.E.J());
		base.J(base.rw);
		return this.J();
	}
	/// <summary>
	/// Posts to createLink with type view or edit and the current link scope, and returns the
	/// link's webUrl from the reply.
	/// </summary>
	public string g(bool viewOnly)
	{
		this.CheckResourceSelected();
		RBx url=new RBx();
		this.BuildResourceUrl("createLink","",url);
		this.ir();
		base.E.Me();
		base.E.J(base.rh,viewOnly?"view":"edit",2);
		base.E.J("scope",this.createLinkScope.f(),2);
		base.E.MN();
		this.g(url.f(),2,base.E.J());
		base.J("/json/link/webUrl");
		return this.J();
	}
	public void jy()
	{
		this.CheckResourceSelected();
		RBx url=new RBx();
		this.BuildResourceUrl("","",url);
		this.g(url.f(),6,"");
	}
	/// <summary>
	/// Item metadata is fetched first to learn its type and size. A folder (type not 0) throws 607,
	/// and the size is passed on to DownloadContent.
	/// </summary>
	public void jB()
	{
		this.CheckResourceSelected();
		ijY resource=new ijY();
		this.s(this.jM(),this.jj(),this.relativePath.f(),resource);
		if(resource.Qs()!=0)
		{
			throw new RBi(607,"The currently selected resource is a folder and cannot be downloaded.");
		}
		this.DownloadContent(resource.Qg());
	}
	public void jv()
	{
		// L("latest") also clears any stored delta link. ListResources then turns the marker into
		// a token=latest query on a freshly built delta URL and clears the marker.
		this.L("latest");
		this.jn();
	}
	/// <summary>
	/// Fetches one drive from the same drive URL that item requests use, replaces the drives list
	/// with it and raises Cm for it.
	/// </summary>
	public void jG()
	{
		RBx url=new RBx();
		ijj drive=new ijj();
		this.BuildDriveUrl(url);
		this.g(url.f(),1,"");
		this.ParseDrive("/json",drive);
		this.drives.Clear();
		this.drives.Add(drive);
		this.Cm(drive.s(),drive.X(),drive.g(),drive.z(),drive.D(),drive.T());
	}
	/// <summary>
	/// Fetches the selected item, replaces resources with that single entry and raises P for it.
	/// </summary>
	public void jR()
	{
		this.CheckResourceSelected();
		ijY resource=new ijY();
		this.s(this.jM(),this.jj(),this.relativePath.f(),resource);
		this.resources.Clear();
		this.resources.Add(resource);
		this.P(resource.QQ(),resource.Ql(),resource.Qu(),resource.J(),resource.Qs(),resource.D(),resource.QH(),resource.Qg(),resource.R(),resource.T());
	}
	public void jn()
	{
		this.ListResources(ijQ.ListDelta,"");
	}
	public void jH()
	{
		// A stored next link is followed as an absolute raw URL with no $top. Otherwise the path
		// comes from ListDrivesScope, and $top is added only to this first page.
		RBx url=new RBx();
		if(this.driveMarker.n()>0)
		{
			this.absoluteUrl=this.rawUrl=true;
			url.q(this.driveMarker.f());
		}
		else
		{
			switch(this.listDrivesScope)
			{
			case ijQ.fzk:
				if(this.groupId.n()>0)
				{
					url.q("/groups/");
					url.GL(this.groupId.f());
					url.f("/drives");
				}
				else
				{
					url.q("/drives");
				}
				break;
			case ijQ.A:
				if(this.siteId.n()>0)
				{
					url.q("/sites/");
					url.GL(this.siteId.f());
					url.f("/drives");
				}
				else
				{
					url.q("/sites/root/drives");
				}
				break;
			default:
				if(this.userId.n()>0)
				{
					url.s("/users/%s/drives",this.userId.f());
				}
				else
				{
					url.q("/me/drives");
				}
				break;
			}
			if(this.maxResults>0)
			{
				this.QI(ijQ.TopParam,this.maxResults);
			}
		}
		this.g(url.f(),1,"");
		// Results accumulate only when fow is set and this call continued from a next link; any
		// fresh listing starts from an empty list.
		if(!this.fow||this.driveMarker.n()==0)
		{
			this.drives.Clear();
		}
		this.ParseDrives();
		// An empty marker after the call means the last page was reached.
		this.c(base.B(ijQ.NextLinkPath)?this.J():"");
	}
	public void jK()
	{
		// ListSharedResources switches between children of the selected item and sharedWithMe.
		// Both use childrenMarker for paging.
		this.ListResources(this.listSharedResources?ijQ.ListShared:ijQ.ListChildren,"");
	}
	public void T(string parentId)
	{
		this.CheckResourceSelected();
		// Moves the selected item under parentId. A parent of "root" is resolved to the drive
		// root's real id inside MoveOrCopy.
		this.z(parentId,"ParentId must be specified when calling this method.",true);
		this.MoveOrCopy(parentId,"",false);
	}
	public void jA()
	{
		// Polls the copy monitor URL without the stored authorization. Either percentageComplete
		// or percentComplete is accepted. A returned resourceId forces status "completed", and
		// "completed" forces "100.0", so callers can test either value.
		this.QR(this.copyStatusUrl.f(),"CopyStatusURL must be set before calling this method.");
		this.omitAuthorization=this.absoluteUrl=this.reencodeQuery=true;
		this.g(this.copyStatusUrl.f(),1,"");
		if(!this.g("/json/percentageComplete",this.copyPercentDone)&&!this.g("/json/percentComplete",this.copyPercentDone))
		{
			this.copyPercentDone.w();
		}
		if(!this.g("/json/status",this.copyStatus))
		{
			this.copyStatus.w();
		}
		if(!this.g("/json/resourceId",this.copyResourceId))
		{
			this.copyResourceId.w();
		}
		if(this.copyResourceId.n()>0)
		{
			this.copyStatus.q("completed");
		}
		if(this.copyStatus.v("completed"))
		{
			this.copyPercentDone.q("100.0");
		}
	}
	public void jQ()
	{
		// Asks the upload session for its state; ParseUploadStatus then updates the expiration and
		// the next offset fpi.
		this.QR(this.resumeUrl.f(),"ResumeURL must be set before calling this method.");
		this.omitAuthorization=this.absoluteUrl=this.reencodeQuery=true;
		this.g(this.resumeUrl.f(),ijQ.fzk,"");
		this.ParseUploadStatus();
	}
	public void e(string query)
	{
		this.ListResources(ijQ.ListSearch,query);
	}
	public void s(string httpMethod,string requestPath,string requestBody)
	{
		// Only method codes 1, 2, 3, 5, 6 and 7 pass; the check maps them to GET, HEAD, POST, PUT,
		// PATCH and DELETE.
		int method=((iAD)this).a(httpMethod,1);
		switch(method)
		{
		case 1:
		case 2:
		case 3:
		case 5:
		case 6:
		case 7:
			break;
		default:
			throw new RBi(202,"HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
		}
		if(((RHH)this).T(requestPath)==0)
		{
			throw new RBi(202,"RequestPath must not be empty.");
		}
		RBx url=new RBx();
		// A path that starts with the endpoint is sent as an absolute URL with its query
		// re-encoded. Any other path gets a leading "/" if needed and is placed after endpoint
		// plus /v1.0: "me/drive" becomes ".../v1.0/me/drive".
		if(((RHH)this).T(requestPath)>=this.endpoint.n()&&U(this.endpoint.f(),requestPath,this.endpoint.n())==0)
		{
			url.q(requestPath);
			this.absoluteUrl=this.reencodeQuery=true;
		}
		else
		{
			if(requestPath[0]!='/')
			{
				url.w('/');
			}
			url.f(requestPath);
		}
		this.a(false,-1,false);
		this.e(url.f(),method,requestBody,false);
		this.D(this.uploadData,false);
		// Response headers are collected and passed to Gm only when base.z() holds.
		if(base.z())
		{
			RBx headers=new RBx();
			this.Ie(headers);
			this.Gm(headers);
		}
	}
	public void jI()
	{
		this.CheckResourceSelected();
		// The item must already be in resources (from a listing or jR), matched by RemoteId or
		// else RemotePath. Otherwise 604 is thrown naming the key used.
		ijY resource=this.FindResource(this.remoteId.f(),this.remotePath.f());
		if(resource==null)
		{
			RBx message=new RBx();
			message.q("Could not find an item in the Resource");
			message.f("s collection property");
			message.T(" with the specified resource %s.",this.remoteId.n()>0?"id":base.rr);
			throw new RBi(604,message.f());
		}
		// Metadata is patched first. For a file, the patch reply is parsed into a fresh resource,
		// which then receives the new content as a replacement.
		this.UpdateResourceMetadata(resource);
		if(resource.Qs()!=0)
		{
			return;
		}
		ijY updated=new ijY();
		this.ParseResource("/json",updated);
		this.UploadResource(updated,false);
	}
	/// <summary>
	/// Uploads new content under the selected location with the given name and returns the value at
	/// base.rw from the final reply.
	/// </summary>
	public string LS(string fileName)
	{
		this.QR(fileName,"FileName must be specified when calling this method.");
		ijY resource=new ijY();
		resource.z(fileName);
		this.UploadResource(resource,true);
		base.J(base.rw);
		return this.J();
	}
/*Private*/
	private void AppendPath(string path,RBx url)
	{
		// Empty paths add nothing. Backslashes become "/", and the first path added to a URL
		// starts a ":" path segment, so "/me/drive/root" plus "docs\\a.txt" yields
		// "/me/drive/root:/docs/a.txt" without a doubled slash.
		if(((RHH)this).T(path)==0)
		{
			return;
		}
		RBx normalized=new RBx();
		normalized.q(path);
		normalized.Y();
		normalized.Jl("\\\\","/");
		normalized.Jl("\\","/");
		if(!url.Ah(":"))
		{
			url.w(':');
		}
		if(url.z("/")&&normalized.Af("/"))
		{
			normalized.R(1);
		}
		else if(!url.z("/")&&!normalized.Af("/"))
		{
			url.w('/');
		}
		url.GL(normalized.f());
	}
	private void BuildDriveUrl(RBx url)
	{
		// Precedence is DriveId, then GroupId, then SiteId, then UserId, then the signed-in user's
		// drive; only the first non-empty one is used.
		if(this.driveId.n()>0)
		{
			url.q("/drives/");
			url.GL(this.driveId.f());
			return;
		}
		if(this.groupId.n()>0)
		{
			url.q("/groups/");
			url.GL(this.groupId.f());
			url.f("/drive");
			return;
		}
		if(this.siteId.n()>0)
		{
			url.q("/sites/");
			url.GL(this.siteId.f());
			url.f("/drive");
			return;
		}
		if(this.userId.n()>0)
		{
			url.s("/users/%s/drive",this.userId.f());
			return;
		}
		url.q("/me/drive");
	}
	private void BuildResourceUrl(string action,string name,RBx url)
	{
		this.BuildUrl(action,this.jM(),this.jj(),this.relativePath.f(),name,url);
	}
	private void BuildItemUrl(string action,string itemId,string itemPath,RBx url)
	{
		this.BuildUrl(action,itemId,itemPath,"","",url);
	}
	/// <summary>
	/// The item is addressed by id (with an optional relative path), else by path under root, else
	/// by special folder, else as the root itself. A name, if given, is appended as a further path
	/// part.
	/// </summary>
	private void BuildUrl(string action,string itemId,string itemPath,string relative,string name,RBx url)
	{
		this.BuildDriveUrl(url);
		if(((RHH)this).T(itemId)>0)
		{
			url.f("/items/");
			url.GL(itemId);
			this.AppendPath(relative,url);
		}
		else if(((RHH)this).T(itemPath)>0)
		{
			url.f("/root");
			this.AppendPath(itemPath,url);
		}
		else if(this.specialFolder.n()>0)
		{
			url.T("/special/%s",this.specialFolder.f());
			this.AppendPath(itemPath,url);
		}
		else
		{
			url.f("/root");
		}
		this.AppendPath(name,url);
		// In path form, the action is placed after a closing ":" with any trailing "/" removed
		// first. For example, "/me/drive/root:/a.txt" plus "content" becomes
		// "/me/drive/root:/a.txt:/content"; id form simply gets "/content".
		if(((RHH)this).T(action)>0)
		{
			if(url.Ah(":"))
			{
				if(url.z("/"))
				{
					url.p(0,url.n()-1);
				}
				url.w(':');
			}
			if(!url.z("/"))
			{
				url.w('/');
			}
			url.f(action);
		}
	}
	private void MoveOrCopy(string parentId,string newName,bool copy)
	{
		RBx url=new RBx();
		RBx headers=new RBx();
		RBx savedHeaders=new RBx();
		savedHeaders.q(this.tN());
		// A copy adds "Prefer: respond-async" to the caller's headers, after making sure they end
		// with a line break. The caller's headers are saved and restored in the finally block
		// below.
		if(copy)
		{
			headers.q(this.tN());
			if(headers.n()>0&&!headers.z(RHH.d))
			{
				headers.f(RHH.d);
			}
			headers.f("Prefer: respond-async\r\n");
		}
		this.BuildResourceUrl(copy?"copy":"","",url);
		this.UpdateConflictBehavior();
		this.ir();
		base.E.Me();
		base.E.J(ijQ.ConflictBehaviorParam,this.conflictBehavior.f(),2);
		if(copy)
		{
			this.p("name",newName,2);
		}
		if(((RHH)this).T(parentId)>0)
		{
			RBx savedDrive=new RBx();
			RBx targetId=new RBx();
			targetId.q(parentId);
			base.E.jK("parentReference");
			base.E.Me();
			// For a cross-drive copy, driveId is swapped to the target drive only while "root" is
			// resolved, so the root id comes from the target drive. The finally block restores it
			// even if resolution fails.
			if(copy&&this.copyToDrive.n()>0)
			{
				base.E.J("driveId",this.copyToDrive.f(),2);
				savedDrive.q(this.driveId.f());
				this.driveId.q(this.copyToDrive.f());
			}
			try
			{
				this.ResolveRootId(targetId);
			}
			finally
			{
				if(copy&&this.copyToDrive.n()>0)
				{
					this.driveId.q(savedDrive.f());
				}
			}
			base.E.J("id",targetId.f(),2);
			base.E.MN();
		}
		base.E.MN();
		try
		{
			this.kA(headers.f());
			// A copy is posted to the item's copy action with code 2; a move is sent to the item
			// URL itself with code 7.
			this.g(url.f(),copy?2:7,base.E.J());
		}
		finally
		{
			this.kA(savedHeaders.f());
		}
		if(copy)
		{
			// A copy without a Location header in the reply throws 600, since jA has nothing to
			// poll.
			this.copyStatusUrl.q(this.Il("Location"));
			if(this.copyStatusUrl.n()==0)
			{
				throw new RBi(600,"Server did not return copy status monitor URL.");
			}
		}
	}
	private void DownloadContent(long size)
	{
		RBx url=new RBx();
		RBx headers=new RBx();
		RBx savedHeaders=new RBx();
		RBx range=new RBx();
		savedHeaders.q(this.tN());
		try
		{
			this.BuildResourceUrl("content","",url);
			this.Iy(true);
			// A Range header is added when resuming (fpi above 0) or when the Range property is
			// set; the header's value comes from Ig.
			if(this.fpi>0||this.fpg.n()>0)
			{
				headers.q(this.tN());
				savedHeaders.q(this.tN());
				if(headers.n()>0&&!headers.z(RHH.d))
				{
					headers.f(RHH.d);
				}
				this.Ig(range);
				headers.f("Range: ");
				headers.X(range.X());
				headers.f(RHH.d);
				this.kA(headers.f());
			}
			this.X(true,size);
			this.e(url.f(),ijQ.fzk,"",false);
		}
		finally
		{
			this.kA(savedHeaders.f());
			this.EI();
		}
		this.D(this.uploadData,true);
	}
	private int ParseQuotaState(string state)
	{
		// Maps "normal" to 0, "nearing" to 1 and "critical" to 2. Any other text, including
		// "exceeded", maps to 3.
		if(this.K(state,ijQ.QuotaNormal)==0)
		{
			return ijQ.fzj;
		}
		if(this.K(state,ijQ.QuotaNearing)==0)
		{
			return ijQ.fzk;
		}
		if(this.K(state,ijQ.QuotaCritical)==0)
		{
			return ijQ.A;
		}
		return ijQ.fzl;
	}
	private int ParseDriveType(string type)
	{
		// "personal" is 0 and "business" is 1; every other type, such as documentLibrary, is 2.
		if(this.K(type,ijQ.DrivePersonal)==0)
		{
			return ijQ.fzj;
		}
		if(this.K(type,ijQ.DriveBusiness)==0)
		{
			return ijQ.fzk;
		}
		return ijQ.A;
	}
	private ijY FindResource(string id,string path)
	{
		bool hasId=((RHH)this).T(id)>0;
		// Entries are scanned in list order. The path is compared for every entry whether or not
		// an id was given, so the first entry matching either the id or the path wins.
		for(int index=0;index<this.resources.T();index++)
		{
			ijY resource=(ijY)this.resources.s(index);
			if(hasId&&this.K(id,resource.QQ())==0)
			{
				return resource;
			}
			if(this.K(path,resource.Qu())==0)
			{
				return resource;
			}
		}
		return null;
	}
//Protected
	protected internal void s(string itemId,string itemPath,string relative,ijY resource)
	{
		// Fetches one item's metadata by id, path or relative path and fills the given resource
		// from the reply root.
		RBx url=new RBx();
		this.BuildUrl("",itemId,itemPath,relative,"",url);
		this.g(url.f(),ijQ.fzk,"");
		this.ParseResource("/json",resource);
	}
	private void ListSubSites(RBx result)
	{
		RBx url=new RBx();
		RBP ids=new RBP();
		url.q("/sites");
		// With a SiteId the sub-sites of that site are listed. Without one, an empty search
		// parameter is sent to /sites. Only ids are selected.
		if(this.siteId.n()>0)
		{
			url.T("/%s/sites",this.siteId.f());
		}
		else
		{
			this.Qs("search","");
		}
		this.Qs(ijQ.SelectParam,"id");
		this.g(url.f(),ijQ.fzk,"");
		base.J(ijQ.ValuePath);
		int count=this.X();
		while(count>0)
		{
			for(int index=1;index<=count;index++)
			{
				this.K(ijQ.ValuePath,index,"/id");
				ids.p(this.J());
			}
			// Next links are followed as absolute raw URLs until a page has none. The ids from all
			// pages are joined with ";".
			if(this.g(ijQ.NextLinkPath,url))
			{
				this.absoluteUrl=this.rawUrl=true;
				this.g(url.f(),ijQ.fzk,"");
				count=this.X();
			}
			else
			{
				count=ijQ.fzj;
			}
		}
		this.J(ids,ijQ.ListSeparator,result);
	}
	private void ListUserGroups(RBx result)
	{
		RBx url=new RBx();
		RBP ids=new RBP();
		if(this.userId.n()>0)
		{
			url.s("/users/%s/memberOf",this.userId.f());
		}
		else
		{
			url.q("/me/memberOf");
		}
		this.Qs(ijQ.SelectParam,"id");
		this.g(url.f(),ijQ.fzk,"");
		base.J(ijQ.ValuePath);
		int count=this.X();
		while(count>0)
		{
			for(int index=1;index<=count;index++)
			{
				this.K(ijQ.ValuePath,index,"/@odata.type");
				// memberOf can return other object kinds, so only entries whose @odata.type is the
				// group type contribute ids.
				if(this.K(ijQ.GroupODataType,this.J())==0)
				{
					this.K(ijQ.ValuePath,index,"/id");
					ids.p(this.J());
				}
			}
			if(this.g(ijQ.NextLinkPath,url))
			{
				this.absoluteUrl=this.rawUrl=true;
				this.g(url.f(),ijQ.fzk,"");
				count=this.X();
			}
			else
			{
				count=ijQ.fzj;
			}
		}
		this.J(ids,ijQ.ListSeparator,result);
	}
	private void ListResources(int listType,string query)
	{
		RBx url=new RBx();
		// fromMarker stays true when the request URL is a server-provided link. Such URLs are sent
		// absolute and raw, and receive no $top.
		bool fromMarker=true;
		switch(listType)
		{
		case ijQ.ListDelta:
			// "latest" is a request, not a link: it becomes token=latest, and the emptied marker
			// lets a stored delta link or a fresh delta URL be used.
			if(this.resourceMarker.M("latest"))
			{
				this.Qs("token","latest");
				this.resourceMarker.w();
			}
			if(this.resourceMarker.n()>0)
			{
				url.q(this.resourceMarker.f());
			}
			else if(this.deltaLink.n()>0)
			{
				url.q(this.deltaLink.f());
			}
			else
			{
				this.BuildItemUrl("delta","","",url);
				fromMarker=false;
			}
			break;
		case ijQ.ListChildren:
			if(this.childrenMarker.n()>0)
			{
				url.q(this.childrenMarker.f());
			}
			else
			{
				this.BuildResourceUrl("children","",url);
				fromMarker=false;
			}
			break;
		case ijQ.ListShared:
			if(this.childrenMarker.n()>0)
			{
				url.q(this.childrenMarker.f());
			}
			else
			{
				if(this.userId.n()>0)
				{
					url.s("/users/%s/drive/sharedWithMe",this.userId.f());
				}
				else
				{
					url.q("/me/drive/sharedWithMe");
				}
				fromMarker=false;
			}
			break;
		case ijQ.ListSearch:
			if(this.searchMarker.n()>0)
			{
				url.q(this.searchMarker.f());
			}
			else
			{
				this.BuildResourceUrl("search","",url);
				// The query text is placed inside search(q='...') on the selected item's URL.
				url.f("(q='");
				url.GL(query);
				url.f("')");
				fromMarker=false;
			}
			break;
		}
		if(!fromMarker&&this.maxResults>0)
		{
			this.QI(ijQ.TopParam,this.maxResults);
		}
		this.absoluteUrl=this.rawUrl=fromMarker;
		this.g(url.f(),ijQ.fzk,"");
		// Resources accumulate only when fow is set, the previous call was the same list type and
		// this call continued from a marker. Switching from children to search, for example,
		// always clears.
		if(!this.fow||this.lastListType!=listType||!fromMarker)
		{
			this.resources.Clear();
		}
		this.ParseResources();
		switch(listType)
		{
		case ijQ.ListDelta:
			// L is called before J. A middle page stores its nextLink, while J("") only empties
			// the delta link. The last page empties the marker and stores the deltaLink, ready for
			// a later delta call.
			this.L(base.B(ijQ.NextLinkPath)?this.J():"");
			this.J(base.B(ijQ.DeltaLinkPath)?this.J():"");
			break;
		case ijQ.ListChildren:
		case ijQ.ListShared:
			this.w(base.B(ijQ.NextLinkPath)?this.J():"");
			break;
		case ijQ.ListSearch:
			this.n(base.B(ijQ.NextLinkPath)?this.J():"");
			break;
		}
		this.lastListType=listType;
	}
	private void ParseDrives()
	{
		RBx path=new RBx();
		base.J(ijQ.ValuePath);
		// Each value entry becomes a drive, is appended to drives and is raised through Cm.
		for(int count=this.X(),index=1;index<=count;index++)
		{
			ijj drive=new ijj();
			path.s(ijQ.ValueItemPath,index);
			this.ParseDrive(path.f(),drive);
			this.drives.Add(drive);
			this.Cm(drive.s(),drive.X(),drive.g(),drive.z(),drive.D(),drive.T());
		}
	}
	private void ParseDrive(string path,ijj drive)
	{
		if(base.L(path,"/quota/deleted"))
		{
			drive.v(this.@if());
		}
		if(base.L(path,"/description"))
		{
			drive.e(this.J());
		}
		if(base.L(path,"/id"))
		{
			drive.w(this.J());
		}
		if(base.L(path,"/name"))
		{
			drive.c(this.J());
		}
		// When both a user and a group owner are present, the group fields are read later and
		// overwrite the user's id and name.
		if(base.L(path,"/owner/user/id"))
		{
			drive.D(this.J());
		}
		if(base.L(path,"/owner/user/displayName"))
		{
			drive.R(this.J());
		}
		if(base.L(path,"/owner/group/id"))
		{
			drive.D(this.J());
		}
		if(base.L(path,"/owner/group/displayName"))
		{
			drive.R(this.J());
		}
		if(base.L(path,"/quota/remaining"))
		{
			drive.o(this.@if());
		}
		if(base.L(path,"/quota/state"))
		{
			drive.M(this.ParseQuotaState(this.J()));
		}
		if(base.L(path,"/quota/total"))
		{
			drive.J(this.@if());
		}
		if(base.L(path,"/driveType"))
		{
			drive.z(this.ParseDriveType(this.J()));
		}
		if(base.L(path,"/quota/used"))
		{
			drive.uv(this.@if());
		}
	}
	private void ParseResources()
	{
		RBx path=new RBx();
		base.J(ijQ.ValuePath);
		for(int count=this.X(),index=1;index<=count;index++)
		{
			ijY resource=new ijY();
			// While ListSharedResources is set, each entry is read from its remoteItem subtree,
			// whatever list type produced the reply.
			path.s(this.listSharedResources?ijQ.RemoteItemPath:ijQ.ValueItemPath,index);
			this.ParseResource(path.f(),resource);
			this.resources.Add(resource);
			this.P(resource.QQ(),resource.Ql(),resource.Qu(),resource.J(),resource.Qs(),resource.D(),resource.QH(),resource.Qg(),resource.R(),resource.T());
		}
	}
	private void ParseResource(string path,ijY resource)
	{
		RBx parentPath=new RBx();
		if(base.L(path,"/folder/childCount"))
		{
			resource.D(this.iE());
		}
		if(base.L(path,"/fileSystemInfo/createdDateTime"))
		{
			resource.L(this.J());
		}
		if(base.L(path,"/fileSystemInfo/lastModifiedDateTime"))
		{
			resource.B(this.J());
		}
		if(base.L(path,"/file/hashes/crc32Hash"))
		{
			resource.n(this.J());
		}
		if(base.L(path,"/createdDateTime"))
		{
			resource.R(this.J());
		}
		// Deleted is true when a /deleted object exists, whatever its content.
		resource.v(base.L(path,"/deleted"));
		if(base.L(path,"/description"))
		{
			resource.M(this.J());
		}
		if(base.L(path,"/parentReference/driveId"))
		{
			resource.Y(this.J());
		}
		if(base.L(path,"/eTag"))
		{
			resource.g(this.J());
		}
		if(base.L(path,"/id"))
		{
			resource.w(this.J());
		}
		if(base.L(path,"/file/mimeType"))
		{
			resource.K(this.J());
		}
		if(base.L(path,"/lastModifiedDateTime"))
		{
			resource.c(this.J());
		}
		if(base.L(path,"/name"))
		{
			resource.z(this.J());
		}
		if(base.L(path,"/parentReference/id"))
		{
			resource.Dt(this.J());
		}
		resource.DA("");
		// Only the text after the first ":" of the parent path is kept, so "/drive/root:/Docs"
		// gives "/Docs". When that part is non-empty, the full path becomes "/Docs/" plus the
		// name; at the root it stays "".
		if(base.L(path,"/parentReference/path"))
		{
			parentPath.q(this.J());
			resource.DD(parentPath.Av(parentPath.Ao(':')+1));
			if(parentPath.n()>0)
			{
				parentPath.s("%s/%s",resource.QI(),resource.Ql());
				resource.DA(parentPath.f());
			}
		}
		if(base.L(path,"/file/hashes/quickXorHash"))
		{
			resource.DL(this.J());
		}
		if(base.L(path,"/file/hashes/sha1Hash"))
		{
			resource.Du(this.J());
		}
		if(base.L(path,"/size"))
		{
			resource.DF(this.@if());
		}
		// Type 0 means a /file object exists; anything else is 1. Callers such as jB treat
		// non-zero as a folder.
		resource.DB(!base.L(path,"/file")?ijQ.fzk:ijQ.fzj);
		if(base.L(path,"/webUrl"))
		{
			resource.DE(this.J());
		}
		// h is tried with 2, 1 and 0 in turn, stopping at the first value for which z() is
		// non-empty.
		for(int index=ijQ.A;index>=ijQ.fzj;index--)
		{
			resource.h(index);
			if(((RHH)this).T(resource.z())>0)
			{
				break;
			}
		}
	}
	private void ParseUploadStatus()
	{
		RBx range=new RBx();
		// The first entry of nextExpectedRanges gives the next offset. For example, "327680-" sets
		// fpi to 327680; text with no "-", or one starting with "-", throws 600.
		this.fpy.X("/json/expirationDateTime");
		this.uploadExpDate.q(this.fpy.MM());
		this.fpy.X("/json/nextExpectedRanges/[1]");
		range.q(this.fpy.MM());
		int dash=range.Ao('-');
		if(dash>ijQ.fzj)
		{
			range.p(ijQ.fzj,dash);
			this.fpi=range.ic();
			return;
		}
		throw new RBi(600,"Could not parse upload response.");
	}
	private void UpdateConflictBehavior()
	{
		// Rename wins over replace (fpe), and fail is the fallback when neither is set.
		this.conflictBehavior.q(this.renameIfExists?ijQ.ConflictRename:this.fpe?ijQ.ConflictReplace:ijQ.ConflictFail);
	}
	private void CreateUploadSession(ijY resource,bool isNew)
	{
		RBx url=new RBx();
		RBx headers=new RBx();
		RBx savedHeaders=new RBx();
		savedHeaders.q(this.tN());
		headers.q(this.tN());
		if(headers.n()>0&&!headers.z(RHH.d))
		{
			headers.f(RHH.d);
		}
		// Existing items send their eTag as If-Match, so the session fails if the item changed
		// since it was read.
		if(!isNew&&((RHH)this).T(resource.R())>0)
		{
			headers.T("If-Match: %s\r\n",resource.R());
		}
		// A new file's session is built under the selected location with the new name. An existing
		// file's session is built from its own path, and existing items always use replace.
		if(isNew)
		{
			this.BuildResourceUrl("createUploadSession",resource.Ql(),url);
		}
		else
		{
			this.BuildItemUrl("createUploadSession","",resource.Qu(),url);
		}
		this.UpdateConflictBehavior();
		this.ir();
		base.E.Me();
		base.E.jK("item");
		base.E.Me();
		base.E.J(ijQ.ConflictBehaviorParam,isNew?this.conflictBehavior.f():ijQ.ConflictReplace,2);
		if(isNew)
		{
			base.E.J("name",resource.Ql(),2);
			if(this.clientCreatedTime.n()>0||this.clientModifiedTime.n()>0)
			{
				base.E.jK("fileSystemInfo");
				base.E.Me();
				this.p("createdDateTime",this.clientCreatedTime.f(),2);
				this.p("lastModifiedDateTime",this.clientModifiedTime.f(),2);
				base.E.MN();
			}
		}
		base.E.MN();
		base.E.MN();
		try
		{
			this.kA(headers.f());
			this.g(url.f(),2,base.E.J());
		}
		finally
		{
			this.kA(savedHeaders.f());
		}
		// The session reply must carry both expirationDateTime and uploadUrl. They become
		// uploadExpDate and resumeUrl for later chunk calls.
		if(!this.g("/json/expirationDateTime",this.uploadExpDate)||!this.g("/json/uploadUrl",this.resumeUrl))
		{
			throw new RBi(600,"Failed to create upload session.");
		}
	}
	private void ResolveRootId(RBx id)
	{
		// Only an id equal to "root" under M is replaced, by the real root id of the drive from
		// BuildDriveUrl.
		if(!id.M("root"))
		{
			return;
		}
		RBx url=new RBx();
		this.BuildDriveUrl(url);
		url.f("/root");
		this.Qs(ijQ.SelectParam,"id");
		this.g(url.f(),ijQ.fzk,"");
		base.J(base.rw);
		id.q(this.J());
	}
	private void UploadResource(ijY resource,bool isNew)
	{
		// Resuming (fpk set with an offset above 0) needs the resume URL from an earlier session,
		// or 609 is thrown.
		if(this.fpk&&this.fpi>0&&this.resumeUrl.n()==0)
		{
			throw new RBi(609,"ResumeURL must be set before attempting to resume an upload.");
		}
		this.ES();
		RBx tempFile=new RBx();
		bool tempCreated=false;
		long size=this.IJ(this.uploadData);
		// Folders are never uploaded. Empty content is skipped only for existing items; a new
		// empty file still goes on to be created.
		if(resource.Qs()!=0||size==0&&!isNew)
		{
			return;
		}
		if(size>0||this.fpn!=null)
		{
			if(this.Eb())
			{
				this.Ix(tempFile);
				this.h(tempFile.f(),true,this.uploadData,this.fpn);
				tempCreated=true;
				size=this.Iu(tempFile.f());
			}
		}
		RBx savedContentType=new RBx();
		RBx savedHeaders=new RBx();
		int savedSetting=this.dP();
		try
		{
			savedContentType.q(this.tA());
			savedHeaders.q(this.tN());
			this.Et();
			this.fpq=true;
			// Empty content is sent in one code-5 request to the content URL with the conflict
			// behavior as a query parameter; no upload session is created.
			if(size==0)
			{
				RBx url=new RBx();
				this.BuildResourceUrl("content",resource.Ql(),url);
				this.UpdateConflictBehavior();
				this.Qs(ijQ.ConflictBehaviorParam,this.conflictBehavior.f());
				this.kW("application/octet-stream");
				try
				{
					this.IQ(0);
					this.g(url.f(),5,"");
				}
				finally
				{
					this.EO();
				}
				return;
			}
			// A new session is opened unless an upload is being resumed from a known offset, in
			// which case the stored resume URL is reused.
			if(!this.fpk||this.fpi<=0)
			{
				this.CreateUploadSession(resource,isNew);
			}
			this.kW("application/octet-stream");
			if(this.fpk)
			{
				this.Ep(0);
				this.I(size,this.uploadData,tempFile.f());
				return;
			}
			this.UploadWhole(size,tempFile.f());
		}
		finally
		{
			// Content type, headers and the saved setting are restored whether the upload
			// succeeded or not, and a temporary file created above is removed.
			if(tempCreated)
			{
				this.Ic(tempFile.f());
			}
			this.kW(savedContentType.f());
			this.kA(savedHeaders.f());
			this.Ep(savedSetting);
			this.fpq=false;
			this.rd();
		}
	}
	private void CheckResourceSelected()
	{
		// Either RemoteId or RemotePath must be set; both empty throws 604.
		if(this.remoteId.n()==0&&this.remotePath.n()==0)
		{
			throw new RBi(604,"A resource must be selected using RemoteId or RemotePath before attempting this operation.");
		}
	}
	private void UpdateResourceMetadata(ijY resource)
	{
		RBx url=new RBx();
		RBx headers=new RBx();
		RBx savedHeaders=new RBx();
		RBx parentId=new RBx();
		savedHeaders.q(this.tN());
		headers.q(this.tN());
		if(headers.n()>0&&!headers.z(RHH.d))
		{
			headers.f(RHH.d);
		}
		// The eTag is sent as If-Match, so the update fails if the item changed after it was
		// listed.
		if(((RHH)this).T(resource.R())>0)
		{
			headers.T("If-Match: %s\r\n",resource.R());
		}
		this.BuildItemUrl("",resource.QQ(),resource.Qu(),url);
		this.UpdateConflictBehavior();
		this.ir();
		base.E.Me();
		base.E.J(ijQ.ConflictBehaviorParam,this.conflictBehavior.f(),2);
		base.E.J("name",resource.Ql(),2);
		this.p("description",resource.J(),2);
		parentId.q(resource.Qb());
		// A parent id wins and "root" is resolved to a real id. Without one, a parent path becomes
		// "/drive/root:" plus the path; with neither, no parentReference is sent.
		this.ResolveRootId(parentId);
		if(parentId.n()>0)
		{
			base.E.jK("parentReference");
			base.E.Me();
			base.E.J("id",parentId.f(),2);
			base.E.MN();
		}
		else if(((RHH)this).T(resource.QI())>0)
		{
			parentId.q("/drive/root:");
			parentId.f(resource.QI());
			base.E.jK("parentReference");
			base.E.Me();
			base.E.J(base.rr,parentId.f(),2);
			base.E.MN();
		}
		if(this.clientCreatedTime.n()>0||this.clientModifiedTime.n()>0)
		{
			base.E.jK("fileSystemInfo");
			base.E.Me();
			this.p("createdDateTime",this.clientCreatedTime.f(),2);
			this.p("lastModifiedDateTime",this.clientModifiedTime.f(),2);
			base.E.MN();
		}
		base.E.MN();
		try
		{
			this.kA(headers.f());
			this.g(url.f(),7,base.E.J());
		}
		finally
		{
			this.kA(savedHeaders.f());
		}
		// After the patch, the resource keeps the client times that were sent.
		if(this.clientCreatedTime.n()>0)
		{
			resource.L(this.clientCreatedTime.f());
		}
		if(this.clientModifiedTime.n()>0)
		{
			resource.B(this.clientModifiedTime.f());
		}
	}
	private void UploadWhole(long size,string sourcePath)
	{
		// The whole file is one range. For a 1000-byte file the header reads "Content-Range: bytes
		// 0-999/1000".
		this.SetContentRange(0,size-1,size);
		bool buffered=this.Iv(sourcePath);
		// When Iv reports buffered data, an empty buffer sends nothing.
		if(buffered&&this.uploadData.w()==0)
		{
			return;
		}
		try
		{
			this.IQ(size);
			this.omitAuthorization=this.absoluteUrl=this.reencodeQuery=true;
			if(buffered)
			{
				this.AO(this.resumeUrl.f(),5,this.uploadData.h(),this.uploadData.w(),true);
				return;
			}
			this.g(this.resumeUrl.f(),5,"");
		}
		finally
		{
			this.EO();
		}
	}
//Internal
	protected internal override void GZ(RBf chunk,long offset)
	{
		// Each chunk goes to the resume URL without the stored authorization, with a range
		// starting at fpi. For example, fpi 0 and a 320-byte chunk give "bytes 0-319/" followed by
		// offset.
		this.omitAuthorization=this.absoluteUrl=this.reencodeQuery=true;
		this.SetContentRange(this.fpi,this.fpi+chunk.w()-1,offset);
		this.AO(this.resumeUrl.f(),5,chunk.h(),chunk.w(),true);
		this.fpi=offset;
		RBx status=new RBx();
		status.q(this.dv());
		// A 202 reply carries the session state again, so the next expected range from the server
		// replaces the offset set just above.
		if(status.Ah("202"))
		{
			this.ParseUploadStatus();
		}
	}
	private void SetContentRange(long first,long last,long total)
	{
		RBx header=new RBx();
		header.f("Content-Range: bytes ");
		header.J(first);
		header.w('-');
		header.J(last);
		header.w('/');
		header.J(total);
		header.f(RHH.d);
		this.kA(header.f());
	}
	private void BuildRequestUrl(string path,RBx url)
	{
		// Relative paths get endpoint plus /v1.0 in front; absolute ones are used as given. A raw
		// URL stops after this step, keeping its query untouched.
		if(!this.absoluteUrl)
		{
			url.q(this.endpoint.f());
			url.f(ijQ.ApiVersion);
		}
		url.f(path);
		url.s();
		if(this.rawUrl)
		{
			return;
		}
		for(int index=0;index<this.customQueryParams.T();index++)
		{
			ijH param=(ijH)this.customQueryParams.s(index);
			this.Qs(param.L(),param.J());
		}
		// An existing query is cut off the URL and each pair is passed back through Qs. A pair
		// with no "=" or ending in "=" gets an empty value, and a pair starting with "=" is
		// dropped, e.g. "=x".
		int queryStart=url.Ao('?');
		if(queryStart>-1)
		{
			RBP pairs=new RBP();
			this.n(url.Av(queryStart+1),"&",pairs);
			url.p(0,queryStart);
			RBx key=new RBx();
			RBx value=new RBx();
			for(int pairIndex=0;pairIndex<pairs.s();pairIndex++)
			{
				key.q(pairs.L(pairIndex));
				int separator=key.Ao('=');
				if(separator<0||separator>=key.n()-1)
				{
					value.w();
				}
				else
				{
					if(separator<=0)
					{
						continue;
					}
					value.q(key.Av(separator+1));
					key.p(0,separator);
				}
				if(this.reencodeQuery)
				{
					key.@if();
					value.@if();
					if(RHz.Lg(value.X()))
					{
						value.s(value.X());
					}
				}
				this.Qs(key.f(),value.f());
			}
		}
		// The query is rebuilt from the fpp entries, "?" before the first and "&" before the rest,
		// with names and values added through GL.
		for(int paramIndex=0;paramIndex<this.fpp.T();paramIndex++)
		{
			ijH param=(ijH)this.fpp.s(paramIndex);
			url.w(paramIndex>0?'&':'?');
			url.GL(param.L());
			url.w('=');
			url.GL(param.J());
		}
	}
	protected internal override void AO(string url,int method,byte[] data,int length,bool flag)
	{
		// A negative length means the whole array is sent.
		if(length<0)
		{
			length=data.Length;
		}
		RBx requestUrl=new RBx();
		RBx savedAuthorization=new RBx();
		try
		{
			// The authorization value is blanked only for this request and restored in finally,
			// and only if the saved value is non-empty.
			if(this.omitAuthorization)
			{
				savedAuthorization.q(this.KB());
				this.jS("");
			}
			this.BuildRequestUrl(url,requestUrl);
			this.jV(requestUrl.f());
			this.B(data,0,length);
			this.J(method,flag);
		}
		finally
		{
			if(savedAuthorization.n()>0)
			{
				this.jS(savedAuthorization.f());
			}
			// Et is skipped while UploadResource is in progress (fpq), so its settings survive
			// across chunk requests.
			if(!this.fpq)
			{
				this.Et();
			}
			this.Ek();
			this.rd();
		}
	}
	protected internal override void rd()
	{
		// Clearing the four flags here limits every flag set before a request to that single
		// request.
		this.reencodeQuery=this.omitAuthorization=this.absoluteUrl=this.rawUrl=false;
		base.rd();
	}
	protected internal override void Gd(RBx response)
	{
		RBx message=new RBx();
		this.ii();
		try
		{
			this.fpy.K(response.f());
			this.fpy.MD();
			// The message shape is "Server Error [code]: message" or "Server Error: message". If
			// the body cannot be parsed, a fixed message is used instead.
			message.q("Server Error");
			if(base.B("/json/error/code"))
			{
				message.T(" [%s]: ",this.J());
			}
			else
			{
				message.f(": ");
			}
			this.fpy.X("/json/error/message");
			message.f(this.fpy.MM());
		}
		catch(System.Exception)
		{
			message.q("Unable to parse the response error from the received data.");
		}
		// Messages containing accessDenied, unauthenticated or Unauthorized throw 603; every other
		// error throws 600.
		if(message.Ah("accessDenied")||message.Ah("unauthenticated")||message.Ah("Unauthorized"))
		{
			throw new RBi(603,message.f());
		}
		throw new RBi(600,message.f());
	}
//Public
	public void Cm(string driveId,string driveName,string description,int driveType,string ownerId,string ownerName)
	{
		// Forwards drive events to the sink; without a sink the call does nothing.
		if(this.eventSink!=null)
		{
			this.eventSink.Cm(driveId,driveName,description,driveType,ownerId,ownerName);
		}
	}
	public override void b(int eventId,int param,bool[] result)
	{
		if(this.eventSink!=null)
		{
			this.eventSink.b(eventId,param,result);
		}
	}
	public void P(string resourceId,string name,string path,string description,int resourceType,string parentId,string modifiedTime,long size,string eTag,bool deleted)
	{
		// Forwards each parsed item to the sink, with the same fields ParseResource filled in.
		if(this.eventSink!=null)
		{
			this.eventSink.P(resourceId,name,path,description,resourceType,parentId,modifiedTime,size,eTag,deleted);
		}
	}
}
}
