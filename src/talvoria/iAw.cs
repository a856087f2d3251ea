/*
 * Implements a client for the Backblaze B2 native API (v2): authorization, bucket and key
 * management, file listing with paging markers, downloads, and simple, per-part and resumable
 * large-file uploads. Public methods call EnsureAuthorized, build an endpoint with BuildApiUrl,
 * add query parameters or a JSON body, and send the request through the inherited g; responses are
 * then read field by field into entity objects and reported to an optional listener. Per-request
 * state such as authKind, headers and query parameters is reset by the rd override after requests,
 * while session state persists until Reset: the auth token, the API and download URLs, and
 * resumable-upload progress. Gd maps server errors to numeric codes, and GZ retries a part once
 * when its upload token has expired.
 */
using System;

namespace talvoria
{
	internal class iAw: iAl, iYe, iYD, iPP
	{
		private const string ApiVersion = "v2";
		private const string AuthorizeUrl = "https://api.backblazeb2.com/b2api/v2/b2_authorize_account";
		/// <summary>
		/// Smallest fragment size J accepts: 5 &lt;&lt; 20 = 5,242,880 bytes.
		/// </summary>
		private const int MinFragmentSize = 5 << 20;
		/// <summary>
		/// Marks an int or long setting as not chosen; for the max-result settings it means the
		/// count parameter is left out of the request.
		/// </summary>
		private const int Unset = -1;
		/// <summary>
		/// authKind values. AO attaches the main token only for AuthMain, and Gd uses the kind to
		/// pick the expired-token code and to decide which stored tokens to clear.
		/// </summary>
		private const int AuthMain = 0;
		private const int AuthDownload = AuthMain+1;
		private const int AuthUpload = AuthDownload+1;
		private const int AuthUploadPart = AuthUpload+1;
		/// <summary>
		/// Listing modes for ListFiles; lastListMode remembers the previous one so a paging marker
		/// is only reused by the same mode.
		/// </summary>
		private const int ListFileNames = 0;
		private const int ListUnfinished = ListFileNames+1;
		private const int ListVersions = ListUnfinished+1;
		/// <summary>
		/// Content type sent when contentType is not set, on simple uploads, large-file starts and
		/// replacing copies.
		/// </summary>
		private const string DefaultContentType = "b2/x-auto";
		/// <summary>
		/// Codes Gd throws for an expired token: 700 main, 701 download, 702 upload. GZ retries a
		/// part only on 702.
		/// </summary>
		private const int ErrAuthExpired = 700;
		private const int ErrDownloadAuthExpired = ErrAuthExpired+1;
		private const int ErrUploadAuthExpired = ErrDownloadAuthExpired+1;
		private const int ErrInvalidParameter = 202;
		private const int ErrServerError = 600;
		private const int ErrAuthFailed = 603;
		private const int HttpGet = 1;
		private const int HttpPost = 2;
		private const int HttpHead = 3;
		/// <summary>
		/// Joins the fields of the resumable upload state and of versionMarker, which holds a file
		/// name and a file id.
		/// </summary>
		private const string UploadStateSeparator = "<#[|]#>";
		private const string AccountIdField = "accountId";
		private const string BucketIdField = "bucketId";
		private const string KeysPath = "/json/keys";
		private const string BucketsPath = "/json/buckets";
		private const string FileIdPath = "/json/fileId";
		private const string FilesPath = "/json/files";
		private const string NextFileIdPath = "/json/nextFileId";
		private const string NextFileNamePath = "/json/nextFileName";
		private const string PartsPath = "/json/parts";
		private bool listWithMetadata = false;
		private int maxAppKeyResults = Unset;
		private int maxPartResults = Unset;
		private int maxResults = Unset;
		private bool sendMetadataOnCopy = false;
		/// <summary>
		/// Simple upload limit in bytes: w(bucketId, fileName) switches to UploadLarge when the
		/// data is larger. Unset (-1) turns the switch off; ParseAuthorization sets it to twice the
		/// recommended part size.
		/// </summary>
		protected internal long fjy = Unset;
		/// <summary>
		/// Next part number of the large upload in progress, 0 when there is none; written out by
		/// iP and restored by iG.
		/// </summary>
		private int partNumber = 0;
		
		/// <summary>
		/// Set only when the constructor's first argument implements iYe; while it is null the
		/// forwarding methods at the end drop every event.
		/// </summary>
		private iYe listener = null;
		/// <summary>
		/// Produces the SHA-1 values sent in upload headers; ComputeSha1 resets and reconfigures it
		/// on each use.
		/// </summary>
		private RmG hasher;
		private iAm account = new iAm();
		private RCi appKeys = new RCi();
		private RCi buckets = new RCi();
		private RCi files = new RCi();
		private RCi metadata = new RCi();
		private RCi parts = new RCi();
		private RCi queryParams = new RCi();
		
		private RBx apiUrl = new RBx();
		private RBx appKeyMarker = new RBx();
		private RBx applicationKey = new RBx();
		private RBx applicationKeyId = new RBx();
		private RBx clientModifiedTime = new RBx();
		private RBx contentType = new RBx();
		private RBx delimiter = new RBx();
		private RBx downloadAuthToken = new RBx();
		private RBx downloadUrl = new RBx();
		private RBf data = new RBf();
		private RBx fileMarker = new RBx();
		private RBx ifRevision = new RBx();
		private RBx partMarker = new RBx();
		private RBx prefix = new RBx();
		private RBx otherHeaders = new RBx();
		private RBx versionMarker = new RBx();
		/// <summary>
		/// Part upload token, large file id and part upload URL of the large upload in progress.
		/// They outlive failed calls so the upload can be resumed, and UploadLarge clears them only
		/// after finishing.
		/// </summary>
		private RBx partUploadToken = new RBx();
		private RBx largeFileId = new RBx();
		private RBx partUploadUrl = new RBx();
		private RBx authToken = new RBx();

		private int authKind;
		/// <summary>
		/// Raised when a stored key or key id is replaced by a different one, so the next
		/// ParseAuthorization applies the recommended part size again even if a fragment size was
		/// already chosen.
		/// </summary>
		private bool refreshPartSize ;
		/// <summary>
		/// True while GZ resends a part; rd then keeps the base request state and clears only
		/// custom headers and query parameters.
		/// </summary>
		private bool retryingPart ;
		private int lastListMode;

		/// <summary>
		/// Takes the listener from the first argument when it implements iYe and passes both
		/// arguments to the hasher before clearing all state.
		/// </summary>
		public iAw(object aa, object ab): base(aa, ab)
		{
			if(aa is iYe)
			{
				listener = (iYe)aa;
			}
			hasher = new RmG(aa, ab);
			Reset();
		}
		
		/// <summary>
		/// Returns every setting and collection to its start value; tW = Unset lets the next
		/// authorization choose the fragment size.
		/// </summary>
		private void Reset()
		{
			refreshPartSize = false;
			authKind = 0;
			tW = Unset;
			lastListMode = Unset;
			listWithMetadata = false;
			maxAppKeyResults = Unset;
			maxPartResults = Unset;
			maxResults = Unset;
			partNumber = 0;
			fps = true;
			sendMetadataOnCopy = false;
			fjy = Unset;
			retryingPart = false;
			account.f();
			apiUrl.w();
			appKeyMarker.w();
			appKeys.Clear();
			applicationKey.w();
			applicationKeyId.w();
			authToken.w();
			partUploadToken.w();
			largeFileId.w();
			partUploadUrl.w();
			buckets.Clear();
			clientModifiedTime.w();
			contentType.w();
			delimiter.w();
			downloadAuthToken.w();
			downloadUrl.w();
			data.a();
			fileMarker.w();
			files.Clear();
			hasher.J();
			ifRevision.w();
			metadata.Clear();
			partMarker.w();
			parts.Clear();
			prefix.w();
			queryParams.Clear();
			otherHeaders.w();
			versionMarker.w();
		}

		public iAm R()
		{
			return account;
		}

		public string T()
		{
			return appKeyMarker.f();
		}

		public void c(string aa)
		{
			appKeyMarker.q(aa);
		}

		public RCi f()
		{
			return appKeys;
		}

		public string w()
		{
			return applicationKey.f();
		}

		/// <summary>
		/// A changed key means a possibly different account, so the part size from the next
		/// authorization is applied again.
		/// </summary>
		public void f(string aa)
		{
			if(applicationKey.n() > 0 && applicationKey.v(aa) == false)
			{
				refreshPartSize = true;
			}
			applicationKey.q(aa);
		}

		public string e()
		{
			return applicationKeyId.f();
		}

		public void X(string aa)
		{
			if(applicationKeyId.n() > 0 && applicationKeyId.v(aa) == false)
			{
				refreshPartSize = true;
			}
			applicationKeyId.q(aa);
		}

		public RCi U()
		{
			return buckets;
		}

		public string D()
		{
			return contentType.f();
		}

		public void w(string aa)
		{
			contentType.q(aa);
		}

		public string Y()
		{
			return delimiter.f();
		}

		public void n(string aa)
		{
			delimiter.q(aa);
		}

		public byte[] B()
		{
			return data.h();
		}

		public void Y(byte[] aa)
		{
			data.o(aa);
		}

		public string z()
		{
			return fileMarker.f();
		}

		public void s(string aa)
		{
			fileMarker.q(aa);
		}

		public RCi @is()
		{
			return files;
		}
		public int ii()
		{
			return tW;
		}

		/// <summary>
		/// Accepts 5,242,880 bytes or more; 5,242,879 throws error 202. The value is kept in the
		/// inherited tW.
		/// </summary>
		public void J(int aa)
		{
			if(aa < MinFragmentSize || aa > int.MaxValue)
			{
				throw new RBi(ErrInvalidParameter, string.Format("Valid values for FragmentSize are {0:d} to {1:d}, inclusive.", MinFragmentSize, int.MaxValue));
			}
			tW = aa;
		}

		private int GetMaxAppKeyResults()
		{
			return maxAppKeyResults;
		}

		/// <summary>
		/// -1 leaves maxKeyCount out of b2_list_keys; otherwise 1 to 10000 is required, so 0, -2 or
		/// 10001 throw 202.
		/// </summary>
		private void SetMaxAppKeyResults(int aa)
		{
			if((aa != -1 && aa < 1) || aa > 10000)
			{
				throw new RBi(ErrInvalidParameter, "Valid values for MaxAppKeyResults are -1 or 1-10000 (inclusive).");
			}
			maxAppKeyResults = aa;
		}

		private int GetMaxPartResults()
		{
			return maxPartResults;
		}

		/// <summary>
		/// -1 leaves maxPartCount out of iQ's request; otherwise 1 to 1000.
		/// </summary>
		private void SetMaxPartResults(int aa)
		{
			if((aa != -1 && aa < 1) || aa > 1000)
			{
				throw new RBi(ErrInvalidParameter, "Valid values for MaxPartResults are -1 or 1-1000 (inclusive).");
			}
			maxPartResults = aa;
		}
		
		private int GetMaxResults()
		{
			return maxResults;
		}

		/// <summary>
		/// -1 leaves maxFileCount out; otherwise 1 to 10000, used by ListFiles for the name and
		/// version listings.
		/// </summary>
		private void SetMaxResults(int aa)
		{
			if((aa != -1 && aa < 1) || aa > 10000)
			{
				throw new RBi(ErrInvalidParameter, "Valid values for MaxResults are -1 or 1-10000 (inclusive).");
			}
			maxResults = aa;
		}

		public RCi im()
		{
			return metadata;
		}

		public string ik()
		{
			return otherHeaders.f();
		}

		public void ic(string aa)
		{
			otherHeaders.q(aa);
		}

		public string iV()
		{
			return partMarker.f();
		}

		public void iE(string aa)
		{
			partMarker.q(aa);
		}

		public RCi ix()
		{
			return parts;
		}

		public string @if()
		{
			return prefix.f();
		}

		public void @if(string aa)
		{
			prefix.q(aa);
		}

		public RCi iN()
		{
			return queryParams;
		}

		public string iw()
		{
			return fpg.f();
		}

		public void iX(string aa)
		{
			fpg.q(aa);
		}

		/// <summary>
		/// Serializes a large upload for resuming: largeFileId, separator, partNumber and, when
		/// both are stored, the part upload URL and token. Example: id F at part 3 without a URL
		/// gives F&lt;#[|]#&gt;3. An empty string means no large upload is in progress.
		/// </summary>
		public string iP()
		{
			if(partNumber <= 0 || largeFileId.n() == 0)
			{
				return "";
			}
			fpt.Aq(largeFileId);
			fpt.f(UploadStateSeparator);
			fpt.o(partNumber);
			if(partUploadUrl.n() > 0 && partUploadToken.n() > 0)
			{
				fpt.f(UploadStateSeparator);
				fpt.f(partUploadUrl.f());
				fpt.f(UploadStateSeparator);
				fpt.f(partUploadToken.f());
			}
			return fpt.f();
		}

		/// <summary>
		/// Restores what iP wrote. Only the two- or four-field forms pass, and a part number of 0
		/// or less is rejected. A two-field state leaves any stored URL and token as they are;
		/// UploadLarge requests new ones when they are missing.
		/// </summary>
		public void iG(string aa)
		{
			RBP ab = new RBP();
			n(aa, UploadStateSeparator, ab);
			if(ab.s() != 2 && ab.s() != 4)
			{
				throw new RBi(ErrInvalidParameter, "Invalid ResumableUploadState value.");
			}
			largeFileId.q(ab.L(0));
			partNumber = ab.D(1);
			if(partNumber <= 0)
			{
				throw new RBi(ErrInvalidParameter, "Invalid ResumableUploadState value.");
			}
			if(ab.s() == 4)
			{
				partUploadUrl.q(ab.L(2));
				partUploadToken.q(ab.L(3));
			}
		}

		public long iO()
		{
			return fjy;
		}

		/// <summary>
		/// Any value from -1 up is accepted: -1 disables the switch to large uploads, while 0 sends
		/// any upload whose size IJ reports above zero through UploadLarge.
		/// </summary>
		public void iw(long aa)
		{
			if(aa < Unset)
			{
				throw new RBi(ErrInvalidParameter, "Invalid SimpleUploadLimit value.");
			}
			fjy = aa;
		}

		public string ie()
		{
			return versionMarker.f();
		}

		public void @in(string aa)
		{
			versionMarker.q(aa);
		}

		/// <summary>
		/// Resets the base state first and then this class's own fields.
		/// </summary>
		public override void tC()
		{
			base.tC();
			Reset();
		}

		/// <summary>
		/// Handles this class's configuration names. In each branch, aa.T() being true asks for the
		/// value, which is returned; otherwise the value carried by aa is stored and an empty
		/// string is returned. APIURL and APIVersion are read-only: a set request for them matches
		/// no branch and goes to base.QZ like any unknown name.
		/// </summary>
		protected internal override string QZ(RHB aa)
		{
			if(aa.w("APIURL") && aa.T() == true)
			{
				return apiUrl.f();
			}
			else if(aa.w("APIVersion") && aa.T() == true)
			{
				return ApiVersion;
			}
			else if(aa.w("ClientModifiedTime"))
			{
				if(aa.T() == true)
				{
					return clientModifiedTime.f();
				}
				clientModifiedTime.q(aa.w());
			}
			else if(aa.w("DownloadAuthToken"))
			{
				if(aa.T() == true)
				{
					return downloadAuthToken.f();
				}
				downloadAuthToken.q(aa.w());
			}
			else if(aa.w("DownloadURL"))
			{
				if(aa.T() == true)
				{
					return downloadUrl.f();
				}
				downloadUrl.q(aa.w());
			}
			else if(aa.w("FragmentSize"))
			{
				if(aa.T() == true)
				{
					return ii().ToString();
				}
				// Goes through J so the 5,242,880-byte minimum is enforced for configuration too.
				J(aa.D());
			}
			else if(aa.w("IfRevision"))
			{
				if(aa.T() == true)
				{
					return ifRevision.f();
				}
				ifRevision.q(aa.w());
			}
			else if(aa.w("ListWithMetadata"))
			{
				if(aa.T() == true)
				{
					if(listWithMetadata == false)
					{
						return "False";
					}
					return "True";
				}
				listWithMetadata = aa.U();
			}
			else if(aa.w("MaxAppKeyResults"))
			{
				if(aa.T() == true)
				{
					return GetMaxAppKeyResults().ToString();
				}
				SetMaxAppKeyResults(aa.D());
			}
			else if(aa.w("MaxPartResults"))
			{
				if(aa.T() == true)
				{
					return GetMaxPartResults().ToString();
				}
				SetMaxPartResults(aa.D());
			}
			else if(aa.w("MaxResults"))
			{
				if(aa.T() == true)
				{
					return GetMaxResults().ToString();
				}
				SetMaxResults(aa.D());
			}
			else if(aa.w("ResumableUploadState"))
			{
				if(aa.T() == true)
				{
					return iP();
				}
				iG(aa.w());
			}
			else if(aa.w("SendMetadataOnCopy"))
			{
				if(aa.T() == true)
				{
					if(sendMetadataOnCopy == false)
					{
						return "False";
					}
					return "True";
				}
				sendMetadataOnCopy = aa.U();
			}
			else if(aa.w("SimpleUploadLimit"))
			{
				if(aa.T() == true)
				{
					return iO().ToString();
				}
				iw(aa.Y());
			}
			else
			{
				return base.QZ(aa);
			}
			return "";
		}

		/// <summary>
		/// Cancels an unfinished large file; the file id travels as a query parameter of a GET
		/// request.
		/// </summary>
		public void iY(string aa)
		{
			EnsureAuthorized();
			z(aa, "MultipartFileId must be specified when calling this method.", true);
			RBx ab = new RBx();
			BuildApiUrl("b2_cancel_large_file", ab);
			Qs("fileId", aa);
			g(ab.f(), HttpGet, "");
		}

		public void M(string aa, string ab)
		{
			QR(aa, "Name must be specified when calling this method.");
			iAf ac = new iAf();
			ac.n(aa);
			ac.J(ab);
			metadata.Add(ac);
		}

		public void g(string aa, string ab)
		{
			v(queryParams, aa, ab, false);
		}

		/// <summary>
		/// Authorizes with the key id and key, which must both be set. authKind is Unset during
		/// this call, so AO attaches no main token and Gd maps an auth failure to 700 without
		/// clearing anything. ParseAuthorization stores the URLs, account details and token that
		/// later calls rely on.
		/// </summary>
		public void iU()
		{
			QR(applicationKeyId.f(), "The ApplicationKeyId property must be set before calling this method.");
			QR(applicationKey.f(), "The ApplicationKey property must be set before calling this method.");
			jz(0);
			PP(applicationKeyId.f());
			Pd(applicationKey.f());
			authKind = Unset;
			g(AuthorizeUrl, HttpGet, "");
			ParseAuthorization();
		}

		/// <summary>
		/// Finishes a large file. Every part is listed first, 1000 per page, with fpt as the
		/// next-part marker until it comes back empty, and their SHA-1 values are sent in listing
		/// order as partSha1Array.
		/// </summary>
		public void ib(string aa)
		{
			EnsureAuthorized();
			z(aa, "MultipartFileId must be specified when calling this method.", true);
			try
			{
				// fpq stays true for the whole multi-request operation, so AO's finally block
				// skips Et between requests; Et runs once here and fpq is cleared again in
				// finally.
				fpq = true;
				Et();
				RCi ab = new RCi();
				fpt.w();
				do
				{
					ListParts(aa, 1000, false, ab, fpt);
				} while(fpt.n() > 0);
				RBx ac = new RBx();
				BuildApiUrl("b2_finish_large_file", ac);
				ir();
				E.Me();
				Y("fileId", aa);
				E.jK("partSha1Array");
				E.Mv();
				iAN ad = null;
				for(int ae = 0; ae < ab.T(); ae++)
				{
					ad = (iAN)ab.s(ae);
					E.p(ad.I(), 2);
				}
				E.Ma();
				E.MN();
				g(ac.f(), HttpPost, E.J());
			}
			finally
			{
				fpq = false;
				rd();
			}
		}

		/// <summary>
		/// Copies a file and returns the new file id; the range comes from fpg, the value set
		/// through iX. Metadata is replaced only when SendMetadataOnCopy is on and a content type,
		/// modification time or metadata entry exists; otherwise COPY keeps the source's metadata.
		/// </summary>
		public string c(string aa, string ab, string ac)
		{
			EnsureAuthorized();
			z(aa, "SrcFileId must be specified when calling this method.", true);
			z(ac, "DestFileName must be specified when calling this method.", true);
			RBx ad = new RBx();
			BuildApiUrl("b2_copy_file", ad);
			ir();
			E.Me();
			Y("sourceFileId", aa);
			p("destinationBucketId", ab, HttpPost);
			Y("fileName", ac);
			p("range", fpg.f(), HttpPost);
			if(sendMetadataOnCopy == true && (contentType.n() > 0 || clientModifiedTime.n() > 0 || metadata.T() > 0))
			{
				Y("metadataDirective", "REPLACE");
				Y("contentType", contentType.n() > 0 ? contentType.f() : DefaultContentType);
				WriteFileInfo("fileInfo", false);
			}
			else
			{
				Y("metadataDirective", "COPY");
			}
			E.MN();
			g(ad.f(), HttpPost, E.J());
			J(FileIdPath);
			return J();
		}

		/// <summary>
		/// Copies a source file, or the fpg range of it, into part ac of an unfinished large file.
		/// </summary>
		public void f(string aa, string ab, int ac)
		{
			EnsureAuthorized();
			z(aa, "SrcFileId must be specified when calling this method.", true);
			z(ab, "MultipartFileId must be specified when calling this method.", true);
			RBx ad = new RBx();
			BuildApiUrl("b2_copy_part", ad);
			ir();
			E.Me();
			Y("sourceFileId", aa);
			Y("largeFileId", ab);
			I("partNumber", ac);
			p("range", fpg.f(), HttpPost);
			E.MN();
			g(ad.f(), HttpPost, E.J());
		}

		/// <summary>
		/// Creates an application key and returns its id and key joined by a newline. Capabilities
		/// are split on commas into a JSON array; a duration of 0 or less sends no
		/// validDurationInSeconds. A prefix without a bucket id is rejected before any request.
		/// </summary>
		public string K(string aa, string ab, string ac, string ad, long ae)
		{
			EnsureAuthorized();
			QR(aa, "KeyName must be specified when calling this method.");
			QR(ab, "Capabilities cannot be empty.");
			if(((RHH)this).T(ac) == 0 && ((RHH)this).T(ad) > 0)
			{
				throw new RBi(ErrInvalidParameter, "A value must be specified for AllowedBucketId in order to specify a value for AllowedPrefix.");
			}
			RBx af = new RBx();
			RBP ag = new RBP();
			BuildApiUrl("b2_create_key", af);
			n(ab, ",", ag);
			ir();
			E.Me();
			Y(AccountIdField, account.c());
			v("capabilities", ag, HttpPost);
			Y("keyName", aa);
			if(ae > 0)
			{
				T("validDurationInSeconds", ae);
			}
			p(BucketIdField, ac, HttpPost);
			p("namePrefix", ad, HttpPost);
			E.MN();
			g(af.f(), HttpPost, E.J());
			J("/json/applicationKeyId");
			fpt.q(J());
			fpt.w('\n');
			J("/json/applicationKey");
			fpt.f(J());
			return fpt.f();
		}

		/// <summary>
		/// Creates a bucket and returns its id; bucketInfo is written only when metadata entries
		/// exist, as WriteFileInfo adds the modification time to fileInfo objects only.
		/// </summary>
		public string L(string aa, string ab)
		{
			EnsureAuthorized();			
			z(aa, "BucketName must be specified when calling this method.", true);
			// A bucket type for which T() is zero falls back to allPrivate.
			if(((RHH)this).T(ab) == 0)
			{
				ab = "allPrivate";
			}
			RBx ac = new RBx();
			BuildApiUrl("b2_create_bucket", ac);
			ir();
			E.Me();
			Y(AccountIdField, account.c());
			Y("bucketName", aa);
			Y("bucketType", ab);
			WriteFileInfo("bucketInfo", false);
			E.MN();
			g(ac.f(), HttpPost, E.J());
			J("/json/bucketId");
			return J();
		}

		public void iu(string aa)
		{
			EnsureAuthorized();
			z(aa, "KeyId must be specified when calling this method.", true);
			RBx ab = new RBx();
			BuildApiUrl("b2_delete_key", ab);
			Qs("applicationKeyId", aa);
			g(ab.f(), HttpGet, "");
		}

		public void iV(string aa)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			RBx ab = new RBx();
			BuildApiUrl("b2_delete_bucket", ab);
			Qs(AccountIdField, account.c());
			Qs(BucketIdField, aa);
			g(ab.f(), HttpGet, "");
		}

		/// <summary>
		/// Deletes every version of a file by name. All matching ids are collected first; the loop
		/// then walks them from the last collected to the first, adding the file name and id again
		/// before each request.
		/// </summary>
		public void f(string aa, string ab)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			z(ab, "FileName must be specified when calling this method.", true);
			try
			{
				fpq = true;
				Et();
				RBP ac = new RBP();
				RBx ad = new RBx();
				CollectFileVersionIds(aa, ab, ac);
				BuildApiUrl("b2_delete_file_version", ad);
				for(int ae = ac.s() - 1; ae >= 0; ae--)
				{
					Qs("fileName", ab);
					Qs("fileId", ac.L(ae));
					g(ad.f(), HttpGet, "");
				}
			}
			finally
			{
				fpq = false;
				rd();
			}
		}

		/// <summary>
		/// Deletes one version by id; the request also needs the file name, so GetFileInfo runs
		/// first.
		/// </summary>
		public void it(string aa)
		{
			EnsureAuthorized();
			z(aa, "FileId must be specified when calling this method.", true);
			try
			{
				fpq = true;
				Et();
				iAx ab = new iAx();
				RBx ac = new RBx();
				GetFileInfo(aa, ab);
				BuildApiUrl("b2_delete_file_version", ac);
				Qs("fileName", ab.v());
				Qs("fileId", aa);
				g(ac.f(), HttpGet, "");
			}
			finally
			{
				fpq = false;
				rd();
			}
		}

		/// <summary>
		/// Downloads by bucket and file name. Without a main token: a download token needs a
		/// download URL, a download URL alone needs keys so iU can run, and neither being set also
		/// authorizes. With a main token the download URL must already be known.
		/// </summary>
		public void T(string aa, string ab)
		{
			if(authToken.n() == 0)
			{
				if(downloadAuthToken.n() > 0 && downloadUrl.n() == 0)
				{
					throw new RBi(ErrInvalidParameter, "The DownloadURL config must be set if the DownloadAuthToken config is set.");
				}
				if(downloadAuthToken.n() == 0 && downloadUrl.n() > 0)
				{
					if(applicationKeyId.n() == 0 && applicationKey.n() == 0)
					{
						throw new RBi(ErrInvalidParameter, "The DownloadAuthToken config must be set if the DownloadURL config is set.");
					}
					iU();
				}
				if(downloadAuthToken.n() == 0 && downloadUrl.n() == 0)
				{
					iU();
				}
			}
			else if(downloadUrl.n() == 0)
			{
				throw new RBi(ErrInvalidParameter, "The DownloadURL config cannot be empty; call Authorize() or set it manually.");
			}
			z(aa, "BucketName must be specified when calling this method.", true);
			z(ab, "FileName must be specified when calling this method.", true);
			RBx ac = new RBx();
			ac.q(downloadUrl.f());
			ac.f("/file/");
			ac.GL(aa);
			ac.w('/');
			ac.GL(ab);
			if(downloadAuthToken.n() > 0)
			{
				// With a separate download token, AuthDownload makes an expired token raise 701
				// and leaves authToken intact.
				authKind = AuthDownload;
			}
			Download(ac.f(), downloadAuthToken.n() > 0 ? downloadAuthToken.f() : authToken.f());
		}

		public void @is(string aa)
		{
			EnsureAuthorized();
			z(aa, "FileId must be specified when calling this method.", true);
			RBx ab = new RBx();
			BuildApiUrl("b2_download_file_by_id", ab);
			Qs("fileId", aa);
			Download(ab.f(), authToken.f());
		}

		/// <summary>
		/// Fetches one bucket with its bucketInfo. An empty result throws 600 with a not_found
		/// message; buckets and metadata are cleared and refilled, the bucketInfo pairs going into
		/// metadata.
		/// </summary>
		public void iA(string aa)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			RBx ab = new RBx();
			BuildApiUrl("b2_list_buckets", ab);
			Qs(AccountIdField, account.c());
			Qs(BucketIdField, aa);
			g(ab.f(), HttpGet, "");
			J(BucketsPath);
			if(X() == 0)
			{
				throw new RBi(ErrServerError, "Server Error [not_found]: Bucket not found.");
			}
			metadata.Clear();
			buckets.Clear();
			ParseBuckets(true, true);
		}

		/// <summary>
		/// Returns a download token limited to one bucket and name prefix; validity must be 1 to
		/// 604800 seconds, seven days.
		/// </summary>
		public string X(string aa, string ab, int ac)
		{
			EnsureAuthorized();
			QR(aa, "AllowedBucketId must be specified when calling this method.");
			QR(ab, "AllowedPrefix must be specified when calling this method.");
			if(ac < 1 || ac > 604800)
			{
				throw new RBi(ErrInvalidParameter, "ValidityDuration must be a value in the range 1 to 604800, inclusive");
			}
			RBx ad = new RBx();
			BuildApiUrl("b2_get_download_authorization", ad);
			Qs(BucketIdField, aa);
			Qs("fileNamePrefix", ab);
			QI("validDurationInSeconds", ac);
			g(ad.f(), HttpGet, "");
			J("/json/authorizationToken");
			return J();
		}

		/// <summary>
		/// Loads one file's details, replacing the files collection with that single entry and
		/// metadata with its fileInfo pairs, and raises the file event once.
		/// </summary>
		public void im(string aa)
		{
			EnsureAuthorized();
			z(aa, "FileId must be specified when calling this method.", true);
			iAx ab = new iAx();
			GetFileInfo(aa, ab);
			files.Clear();
			files.Add(ab);
			metadata.Clear();
			m(ab.e(), ab.v(), ab.Y(), ab.M(), ab.o(), ab.I(), ab.w(), ab.c(), ab.X());
			ParseFileInfo("/json/fileInfo", ab.Y(), ab.e(), metadata);
		}

		/// <summary>
		/// Hides a file by name and returns the fileId from the response.
		/// </summary>
		public string p(string aa, string ab)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			z(ab, "FileName must be specified when calling this method.", true);
			RBx ac = new RBx();
			BuildApiUrl("b2_hide_file", ac);
			Qs(BucketIdField, aa);
			Qs("fileName", ab);
			g(ac.f(), HttpGet, "");
			J(FileIdPath);
			return J();
		}

		/// <summary>
		/// Lists keys one page per call. appKeyMarker is the start key id going in and, afterwards,
		/// the next key id, or empty when no page follows. The list is extended rather than
		/// replaced only when fow is true and a marker was given.
		/// </summary>
		public void iD()
		{
			EnsureAuthorized();
			RBx aa = new RBx();
			BuildApiUrl("b2_list_keys", aa);
			Qs(AccountIdField, account.c());
			X(maxAppKeyResults != Unset, "maxKeyCount", maxAppKeyResults);
			QX("startApplicationKeyId", appKeyMarker.f());
			g(aa.f(), HttpGet, "");
			if(fow == false || appKeyMarker.n() == 0)
			{
				appKeys.Clear();
			}
			ParseAppKeys();
			if(h("/json/nextApplicationKeyId", true, appKeyMarker) == false)
			{
				appKeyMarker.w();
			}
		}

		/// <summary>
		/// Lists buckets, replacing the buckets collection; bucketInfo is parsed only with
		/// ListWithMetadata on, and then only reported to the listener, not stored in metadata.
		/// </summary>
		public void il()
		{
			EnsureAuthorized();
			RBx aa = new RBx();
			BuildApiUrl("b2_list_buckets", aa);
			Qs(AccountIdField, account.c());
			QX(BucketIdField, account.o());
			g(aa.f(), HttpGet, "");
			buckets.Clear();
			ParseBuckets(listWithMetadata, false);
		}

		public void iJ(string aa)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			ListFiles(ListFileNames, aa);
		}

		public void id(string aa)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			ListFiles(ListVersions, aa);
		}

		public void iP(string aa)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			ListFiles(ListUnfinished, aa);
		}

		public void iQ(string aa)
		{
			EnsureAuthorized();
			z(aa, "MultipartFileId must be specified when calling this method.", true);
			ListParts(aa, maxPartResults, true, parts, partMarker);
		}

		/// <summary>
		/// Sends any API operation by name with method aa, which must map to GET, HEAD or POST, and
		/// body ac; the response body is handed to D with data.
		/// </summary>
		public void w(string aa, string ab, string ac)
		{
			int ad = ((iAD)this).a(aa, HttpGet);
			switch(ad)
			{
				case HttpGet:
				case HttpHead:
					break;
				default:
					if(ad != HttpPost)
					{
						throw new RBi(ErrInvalidParameter, "HttpMethod must be GET, HEAD, or POST.");
					}
					break;
			}
			QR(ab, "Operation must be specified when calling this method.");
			RBx ae = new RBx();
			BuildApiUrl(ab, ae);
			a(false, Unset, false);
			e(ae.f(), ad, ac, false);
			D(data, false);
			if(base.z())
			{
				RBx af = new RBx();
				Ie(af);
				Gm(af);
			}
		}

		/// <summary>
		/// Starts a large file and returns its file id; the content type defaults to b2/x-auto and
		/// fileInfo carries metadata and the modification time.
		/// </summary>
		public string n(string aa, string ab)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			z(ab, "FileName must be specified when calling this method.", true);
			RBx ac = new RBx();
			BuildApiUrl("b2_start_large_file", ac);
			ir();
			E.Me();
			Y(BucketIdField, aa);
			Y("fileName", ab);
			Y("contentType", contentType.n() > 0 ? contentType.f() : DefaultContentType);
			WriteFileInfo("fileInfo", false);
			E.MN();
			g(ac.f(), HttpPost, E.J());
			J("/json/fileId");
			return J();
		}

		/// <summary>
		/// Updates a bucket's type and/or bucketInfo. Nothing is sent when the type gives T() zero
		/// and ac is false. With ac true bucketInfo is always written, even as an empty object, and
		/// ifRevisionIs makes the update depend on the bucket revision.
		/// </summary>
		public void n(string aa, string ab, bool ac)
		{
			if(((RHH)this).T(ab) == 0 && ac == false)
			{
				return;
			}
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			RBx ad = new RBx();
			BuildApiUrl("b2_update_bucket", ad);
			ir();
			E.Me();
			Y(AccountIdField, account.c());
			Y(BucketIdField, aa);
			p("bucketType", ab, HttpPost);
			if(ac == true)
			{
				WriteFileInfo("bucketInfo", true);
			}
			if(ifRevision.n() > 0)
			{
				T("ifRevisionIs", ifRevision.ic());
			}
			E.MN();
			g(ad.f(), HttpPost, E.J());
		}

		/// <summary>
		/// Uploads data as one file and returns its id. Metadata entries become X-Bz-Info- headers
		/// named after each entry, next to the file name, content type and modification time
		/// headers.
		/// </summary>
		public string w(string aa, string ab)
		{
			EnsureAuthorized();
			z(aa, "BucketId must be specified when calling this method.", true);
			z(ab, "FileName must be specified when calling this method.", true);
			// With a limit set, larger data goes to UploadLarge; for example a limit of
			// 200,000,000 and 250,000,000 bytes of data takes the large path.
			if(fjy != -1)
			{
				ES();
				long ac = IJ(data);
				if(ac > fjy)
				{
					return UploadLarge(aa, ab, ac);
				}
			}
			try
			{
				fpq = true;
				Et();
				RBx ad = new RBx();
				RBx ae = new RBx();
				RBx af = new RBx();
				GetUploadUrl(aa, false, ad, ae);
				af.GL(ab);
				base.n("X-Bz-File-Name", af.f());
				kW(contentType.n() > 0 ? contentType.f() : DefaultContentType);
				Qa("X-Bz-Info-src_last_modified_millis", clientModifiedTime.f());
				iAf ag = null;
				for(int ah = 0; ah < metadata.T(); ah++)
				{
					ag = (iAf)metadata.s(ah);
					fpt.q("X-Bz-Info-");
					fpt.f(ag.f());
					af.w();
					af.GL(ag.B());
					base.n(fpt.f(), af.f());
				}
				// Marks the request as an upload, so AO adds no main token and an expired upload
				// token maps to 702.
				authKind = AuthUpload;
				UploadData(ad.f(), ae.f(), true);
			}
			finally
			{
				fpq = false;
				rd();
			}
			J(FileIdPath);
			return J();
		}

		/// <summary>
		/// Uploads data as part ab of large file aa, using a freshly requested part URL and token.
		/// </summary>
		public void c(string aa, int ab)
		{
			EnsureAuthorized();
			z(aa, "MultipartFileId must be specified when calling this method.", true);
			try
			{
				fpq = true;
				Et();
				RBx ac = new RBx();
				RBx ad = new RBx();
				GetUploadUrl(aa, true, ac, ad);
				R("X-Bz-Part-Number", ab);
				authKind = AuthUpload;
				UploadData(ac.f(), ad.f(), false);
			}
			finally
			{
				fpq = false;
				rd();
			}
		}

		/// <summary>
		/// Writes object aa with the metadata pairs. It is skipped unless forced by ab, metadata
		/// exists, or a modification time applies; the time is added only when K("fileInfo", aa) is
		/// zero, so bucketInfo never carries it.
		/// </summary>
		private void WriteFileInfo(string aa, bool ab)
		{
			bool ac = K("fileInfo", aa) == 0 && clientModifiedTime.n() > 0;
			if(ab == false && metadata.T() == 0 && ac == false)
			{
				return ;
			}
			E.jK(aa);
			E.Me();
			if(ac == true)
			{
				Y("src_last_modified_millis", clientModifiedTime.f());
			}
			iAf ad = null;
			for(int ae = 0; ae < metadata.T(); ae++)
			{
				ad = (iAf)metadata.s(ae);
				Y(ad.f(), ad.B());
			}
			E.MN();
		}

		/// <summary>
		/// Authorizes lazily: when no main token is stored, at start or after Gd cleared an expired
		/// one, iU runs first.
		/// </summary>
		private void EnsureAuthorized()
		{
			if(authToken.n() == 0)
			{
				iU();
			}
		}

		/// <summary>
		/// Example: operation b2_list_buckets gives apiUrl followed by /b2api/v2/b2_list_buckets.
		/// </summary>
		private void BuildApiUrl(string aa, RBx ab)
		{
			ab.q(apiUrl.f());
			ab.f("/b2api/");
			ab.f(ApiVersion);
			ab.w('/');
			ab.f(aa);
		}

		/// <summary>
		/// Sends a GET with the given token and a Range header built by Ig. EI runs even when the
		/// request throws, and D(data, true) runs only after the request returned.
		/// </summary>
		private void Download(string aa, string ab)
		{
			Ig(fpt);
			Qa("Range", fpt.f());
			try
			{
				Iy(true);
				IA(true);
				jS(ab);
				e(aa, HttpGet, "", false);
			}
			finally
			{
				EI();
			}
			D(data, true);
		}

		/// <summary>
		/// Tests a file name in a bucket with a HEAD request on the download URL; any RBi error,
		/// not only a missing file, yields false.
		/// </summary>
		protected internal bool bb(string aa, string ab)
		{
			RBx ac = new RBx();
			ac.q(downloadUrl.f());
			ac.f("/file/");
			ac.GL(aa);
			ac.w('/');
			ac.GL(ab);
			try
			{
				g(ac.f(), HttpHead, "");
				return true;
			}
			catch(RBi)
			{
			}
			return false;
		}

		/// <summary>
		/// Hashes the first available source in this order: buffer ab, path aa, stream fpn, fpd,
		/// then data. Only the stream branch records Ec() before hashing; IP gets -1 otherwise. The
		/// hasher's result is written into ac.
		/// </summary>
		private void ComputeSha1(string aa, RBf ab, RBx ac)
		{
			hasher.J();
			hasher.a(V);
			hasher.U(0);
			hasher.M("CloseInputStreamAfterProcessing=False");
			long ad = -1;
			if(ab != null)
			{
				hasher.Y(ab.h());
			}
			else if(((RHH)this).T(aa) > 0)
			{
				hasher.h(aa);
			}
			else if(fpn != null)
			{
				ad = Ec();
				hasher.v(fpn);
			}
			else if(fpd.s() > 0)
			{
				hasher.h(((iAD)this).f());
			}
			else
			{
				hasher.Y(data.h());
			}
			hasher.n();
			IP(ad);
			ac.h(hasher.v());
			ac.ir();
		}

		private void GetFileInfo(string aa, iAx ab)
		{
			RBx ac = new RBx();
			BuildApiUrl("b2_get_file_info", ac);
			Qs("fileId", aa);
			g(ac.f(), HttpGet, "");
			ParseFile("/json", ab);
		}

		/// <summary>
		/// Shared by the three listing calls. ad is true only when the mode equals the previous
		/// call's and a marker is stored; then the start parameters are sent. account.M(), when it
		/// has a value, becomes the prefix if none is set.
		/// </summary>
		private void ListFiles(int aa, string ab)
		{
			RBx ac = new RBx();
			bool ad = lastListMode == aa && ((aa == ListVersions && versionMarker.n() > 0) || fileMarker.n() > 0);
			if(((RHH)this).T(account.M()) > 0 && prefix.n() == 0)
			{
				prefix.q(account.M());
			}
			Qs(BucketIdField, ab);
			QX(aa == ListUnfinished ? "namePrefix" : rg, prefix.f());
			switch(aa)
			{
				case ListFileNames:
					BuildApiUrl("b2_list_file_names", ac);
					QX("delimiter", delimiter.f());
					X(maxResults != Unset, "maxFileCount", maxResults);
					if(ad)
					{
						Qs("startFileName", fileMarker.f());
					}
					break;
				case ListUnfinished:
					BuildApiUrl("b2_list_unfinished_large_files", ac);
					if(ad)
					{
						Qs("startFileId", fileMarker.f());
					}
					break;
				case ListVersions:
					BuildApiUrl("b2_list_file_versions", ac);
					QX("delimiter", delimiter.f());
					X(maxResults != Unset, "maxFileCount", maxResults);
					if(ad)
					{
						// versionMarker holds a file name and file id joined by the separator, as
						// written below; a marker holding only a name sends startFileName alone.
						RBP ae = new RBP();
						n(versionMarker.f(), UploadStateSeparator, ae);
						Qs("startFileName", ae.L(0));
						T(ae.s() == 2, "startFileId", ae.L(1));
					}
					break;
			}
			g(ac.f(), HttpGet, "");
			// files is replaced unless fow is on and this call continues the previous same-mode
			// listing.
			if(fow == false || lastListMode != aa || ad == false)
			{
				files.Clear();
			}
			ParseFiles();
			switch(aa)
			{
				case ListFileNames:
					if(h(NextFileNamePath, true, fileMarker) == false)
					{
						fileMarker.w();
					}
					break;
				case ListUnfinished:
					if(h(NextFileIdPath, true, fileMarker) == false)
					{
						fileMarker.w();
					}
					break;
				// The next file name becomes versionMarker and a next file id, when present, is
				// appended after the separator: name a.txt and id 4_z give a.txt<#[|]#>4_z.
				case ListVersions:
					if(h(NextFileNamePath, true, versionMarker))
					{
						if(B(NextFileIdPath) && iX() == false)
						{
							versionMarker.f(UploadStateSeparator);
							versionMarker.f(J());
						}
					}
					else
					{
						versionMarker.w();
					}
					break;
			}
			lastListMode = aa;
		}

		/// <summary>
		/// Collects the ids of every version whose name K matches exactly to ab, listing from that
		/// name in pages of 10000 and following nextFileName and nextFileId until both are absent.
		/// </summary>
		private void CollectFileVersionIds(string aa, string ab, RBP ac)
		{
			RBx ad = new RBx();
			RBx ae = new RBx();
			RBx af = new RBx();
			BuildApiUrl("b2_list_file_versions", ad);
			do
			{
				Qs(BucketIdField, aa);
				QI("maxFileCount", 10000);
				Qs(rg, ab);
				QX("startFileName", ae.f());
				QX("startFileId", af.f());
				g(ad.f(), HttpGet, "");
				J(FilesPath);
				for(int ag = X(), ah = 1; ah <= ag; ah++)
				{
					K(FilesPath, ah, "/fileName");
					if(K(ab, J()) == 0)
					{
						K(FilesPath, ah, "/fileId");
						ac.p(J());
					}
				}
				if(h(NextFileNamePath, true, ae) == false)
				{
					ae.w();
				}
				if(h(NextFileIdPath, true, af) == false)
				{
					af.w();
				}
			} while(ae.n() > 0 || af.n() > 0);
		}

		/// <summary>
		/// Lists one page of parts of large file aa. ae is the start part number going in and the
		/// next part number coming out, cleared when none follows. ad is cleared on a fresh start
		/// and, for public listing (ac), whenever fow is false; only public listing raises part
		/// events.
		/// </summary>
		private void ListParts(string aa, int ab, bool ac, RCi ad, RBx ae)
		{
			RBx af = new RBx();
			BuildApiUrl("b2_list_parts", af);
			Qs("fileId", aa);
			X(ae.n() > 0, "startPartNumber", ae.ii());
			X(ab != -1, "maxPartCount", ab);
			g(af.f(), HttpGet, "");
			if((ac && fow == false) || ae.n() == 0)
			{
				ad.Clear();
			}
			ParseParts(ac, ad);
			if(h("/json/nextPartNumber", true, ae) == false)
			{
				ae.w();
			}
		}

		/// <summary>
		/// Fails with 600 unless both apiUrl and downloadUrl are present; the other fields are
		/// optional and fill the account entity and authToken only when found.
		/// </summary>
		private void ParseAuthorization()
		{
			if(g("/json/apiUrl", apiUrl) == false || g("/json/downloadUrl", downloadUrl) == false)
			{
				throw new RBi(ErrServerError, "The server's response did not include the required information.");
			}
			if(B("/json/accountId"))
			{
				account.f(J());
			}
			if(B("/json/allowed/bucketId") && iX() == false)
			{
				account.X(J());
			}
			if(B("/json/allowed/bucketName") && iX() == false)
			{
				account.c(J());
			}
			if(B("/json/allowed/namePrefix") && iX() == false)
			{
				account.o(J());
			}
			if(B("/json/authorizationToken"))
			{
				account.I(J());
				authToken.q(J());
			}
			if(B("/json/allowed/capabilities"))
			{
				RBP ab = new RBP();
				a(ab);
				J(ab, ",", fpt);
				account.U(fpt.f());
			}
			if(B("/json/absoluteMinimumPartSize"))
			{
				account.D(base.@if());
			}
			if(B("/json/recommendedPartSize"))
			{
				long ab = base.@if();
				account.L(ab);
				// Applied only if no fragment size was chosen or a key changed. Example:
				// 100,000,000 gives tW 100,000,000 and a simple upload limit of 200,000,000; a
				// size above int.MaxValue is capped for tW but doubled in full for the limit.
				if(tW == Unset || refreshPartSize)
				{
					tW = ab > int.MaxValue ? int.MaxValue : (int)ab;
					fjy = 2 * ab;
					refreshPartSize = false;
				}
			}
		}

		/// <summary>
		/// Appends one entity per entry of the keys array, using 1-based indexes, and raises the
		/// key event for each; capabilities are joined with commas.
		/// </summary>
		private void ParseAppKeys()
		{
			RBP aa = new RBP();
			J(KeysPath);
			RBx ab = new RBx();
			for(int ac = X(), ad = 1; ad <= ac; ad++)
			{
				X(KeysPath, ad);
				ab.q(base.Y());
				iAk ae = new iAk();
				if(base.L(ab.f(), "/bucketId"))
				{
					ae.K(J());
				}
				if(base.L(ab.f(), "/namePrefix"))
				{
					ae.X(J());
				}
				if(base.L(ab.f(), "/capabilities"))
				{
					a(aa);
					J(aa, ",", fpt);
					ae.f(fpt.f());
				}
				if(base.L(ab.f(), "/expirationTimestamp"))
				{
					ae.v(base.@if());
				}
				if(base.L(ab.f(), "/applicationKeyId"))
				{
					ae.n(J());
				}
				if(base.L(ab.f(), "/keyName"))
				{
					ae.J(J());
				}
				appKeys.Add(ae);
				Fu(ae.Y(), ae.T(), ae.p(), ae.J(), ae.o(), ae.B());
			}
		}

		/// <summary>
		/// aa parses each bucket's bucketInfo and ab also copies those pairs into metadata. Buckets
		/// are appended, so callers clear the collection first.
		/// </summary>
		private void ParseBuckets(bool aa, bool ab)
		{
			J(BucketsPath);
			RBx ac = new RBx();
			for(int ad = X(), ae = 1; ae <= ad; ae++)
			{
				X(BucketsPath, ae);
				ac.q(base.Y());
				iAV af = new iAV();
				if(base.L(ac.f(), "/bucketId"))
				{
					af.c(J());
				}
				if(base.L(ac.f(), "/bucketType"))
				{
					af.f(J());
				}
				if(base.L(ac.f(), "/bucketName"))
				{
					af.X(J());
				}
				if(base.L(ac.f(), "/revision"))
				{
					af.w(base.@if());
				}
				buckets.Add(af);
				rW(af.f(), af.w(), af.X(), af.n());
				if((aa == true) && base.L(ac.f(), "/bucketInfo") && X() > 0)
				{
					ac.q(base.Y());
					ParseFileInfo(ac.f(), af.f(), "", ab ? metadata : null);
				}
			}
		}

		/// <summary>
		/// Appends each listed file and raises the file event; fileInfo pairs are only reported to
		/// the listener, and only with ListWithMetadata on.
		/// </summary>
		private void ParseFiles()
		{
			J(FilesPath);
			RBx aa = new RBx();
			for(int ab = X(), ac = 1; ac <= ab; ac++)
			{
				X(FilesPath, ac);
				aa.q(base.Y());
				iAx ad = new iAx();
				ParseFile(aa.f(), ad);
				files.Add(ad);
				m(ad.e(), ad.v(), ad.Y(), ad.M(), ad.o(), ad.I(), ad.w(), ad.c(), ad.X());
				if(listWithMetadata)
				{
					if(base.L(aa.f(), "/fileInfo") && X() > 0)
					{
						aa.q(base.Y());
						ParseFileInfo(aa.f(), ad.Y(), ad.e(), null);
					}
				}
			}
		}

		/// <summary>
		/// Absent fields leave the entity's values unchanged, and fields guarded by iX() are
		/// skipped when it returns true. contentSha1 is stored only when q compares it with none as
		/// nonzero.
		/// </summary>
		private void ParseFile(string aa, iAx ab)
		{
			if(base.L(aa, "/bucketId"))
			{
				ab.B(J());
			}
			if(base.L(aa, "/contentType") && iX() == false)
			{
				ab.J(J());
			}
			if(base.L(aa, "/uploadTimestamp"))
			{
				ab.h(base.@if());
			}
			if(base.L(aa, "/fileId") && iX() == false)
			{
				ab.T(J());
			}
			if(base.L(aa, "/action"))
			{
				ab.X(J());
			}
			if(base.L(aa, "/contentMd5") && iX() == false)
			{
				ab.K(J());
			}
			if(base.L(aa, "/fileInfo/src_last_modified_millis") && iX() == false)
			{
				ab.q(base.@if());
			}
			if(base.L(aa, "/fileName"))
			{
				ab.s(J());
			}
			if(base.L(aa, "/contentSha1") && iX() == false && ((RHH)this).q("none", J()) != 0)
			{
				ab.v(J());
			}
			if(base.L(aa, "/contentLength"))
			{
				ab.f(base.@if());
			}
		}

		/// <summary>
		/// Walks the name/value pairs under path aa. Each pair is added to ad when ad is given, and
		/// reported through rA with owner ab and ac only when T(ab) is above zero.
		/// </summary>
		private void ParseFileInfo(string aa, string ab, string ac, RCi ad)
		{
			bool ae = ((RHH)this).T(ab) > 0;
			J(aa);
			for(int af = X(), ag = 1; ag <= af; ag++)
			{
				X(aa, ag);
				if(ad != null)
				{
					iAf ah = new iAf();
					ah.n(base.w());
					ah.J(J());
					ad.Add(ah);
				}
				if(ae == true)
				{
					rA(ab, ac, base.w(), J());
				}
			}
		}

		/// <summary>
		/// Appends each part to ab; part events are raised only when aa is true.
		/// </summary>
		private void ParseParts(bool aa, RCi ab)
		{
			J(PartsPath);
			RBx ac = new RBx();
			for(int ad = X(), ae = 1; ae <= ad; ae++)
			{
				X(PartsPath, ae);
				ac.q(base.Y());
				iAN af = new iAN();
				if(base.L(ac.f(), "/uploadTimestamp"))
				{
					af.U(base.@if());
				}
				if(base.L(ac.f(), "/contentMd5") && iX() == false)
				{
					af.T(J());
				}
				if(base.L(ac.f(), "/partNumber"))
				{
					af.p(iE());
				}
				if(base.L(ac.f(), "/contentSha1"))
				{
					af.v(J());
				}
				if(base.L(ac.f(), "/contentLength"))
				{
					af.U(base.@if());
				}
				ab.Add(af);
				if(aa)
				{
					AE(af.J(), af.M(), af.p(), af.c(), af.I());
				}
			}
		}

		/// <summary>
		/// Part uploads (ab true) call b2_get_upload_part_url with the file id, others
		/// b2_get_upload_url with the bucket id. ac first holds the request URL and is then
		/// overwritten with the returned upload URL; ad receives the upload token.
		/// </summary>
		private void GetUploadUrl(string aa, bool ab, RBx ac, RBx ad)
		{
			BuildApiUrl(ab ? "b2_get_upload_part_url" : "b2_get_upload_url", ac);
			Qs(ab ? "fileId" : BucketIdField, aa);
			g(ac.f(), HttpGet, "");
			J("/json/uploadUrl");
			ac.q(J());
			J("/json/authorizationToken");
			ad.q(J());
		}

		/// <summary>
		/// Starts a new large file unless largeFileId was restored from a resume state, then sends
		/// what remains when fpi, the bytes already uploaded, is below the total. When Eb() is
		/// true, h first copies data or fpn to the location Ix put in ad, the total is re-read with
		/// Iu, and Ic runs on it in finally.
		/// </summary>
		private string UploadLarge(string aa, string ab, long ac)
		{
			RBx ad = new RBx();
			bool ae = false;
			try
			{
				fpq = true;
				Et();
				if(largeFileId.n() <= 0)
				{
					largeFileId.q(n(aa, ab));
					partNumber = 1;
				}
				if(fpi < ac)
				{
					if(ac > 0 || fpn != null)
					{
						if(Eb())
						{
							Ix(ad);
							h(ad.f(), true, data, fpn);
							ae = true;
							ac = Iu(ad.f());
						}
					}
					if(partUploadUrl.n() == 0 || partUploadToken.n() == 0)
					{
						GetUploadUrl(largeFileId.f(), true, partUploadUrl, partUploadToken);
					}
					I(ac, data, ad.f());
				}
				// The resume fields are cleared only after b2_finish_large_file succeeds; after an
				// earlier failure largeFileId, partNumber and the part URL and token remain, so
				// ResumableUploadState can report them.
				ib(largeFileId.f());
				fpt.q(largeFileId.f());
				fpi = 0;
				partNumber = 0;
				partUploadUrl.w();
				partUploadToken.w();
				largeFileId.w();
				return fpt.f();
			}
			finally
			{
				fpq = false;
				if(ae)
				{
					Ic(ad.f());
				}
				rd();
			}
		}

		/// <summary>
		/// Sends a prepared upload: optional staging (only for simple uploads, ac), the SHA-1
		/// header and the upload token. When Iv(ad.f()) is true the data buffer is posted directly
		/// through AO; otherwise g sends the request.
		/// </summary>
		private void UploadData(string aa, string ab, bool ac)
		{
			ES();
			RBx ad = new RBx();
			bool ae = false;
			long af = IJ(data);
			if(ac)
			{
				if(af > 0 || fpn != null)
				{
					if(Eb())
					{
						Ix(ad);
						h(ad.f(), true, data, fpn);
						ae = true;
						af = Iu(ad.f());
					}
				}
			}
			try
			{
				IQ(af);
				ComputeSha1(ad.f(), null, fpt);
				base.n("X-Bz-Content-Sha1", fpt.f());
				jS(ab);
				if(Iv(ad.f()))
				{
					AO(aa, HttpPost, data.h(), data.w(), true);
					return ;
				}
				g(aa, HttpPost, "");
			}
			finally
			{
				EO();
				if(ae)
				{
					Ic(ad.f());
				}
			}
		}

		/// <summary>
		/// Uploads one fragment as the next part. The hash is computed once; on 702, an expired
		/// upload token or a busy service per Gd, a new part URL and token are fetched and the part
		/// is sent once more with the same hash. A second failure, or any other error, propagates.
		/// </summary>
		protected internal override void GZ(RBf aa, long ab)
		{
			RBx ac = new RBx();
			try
			{
				ComputeSha1("", aa, ac);
				UploadPart(aa, ac.f());
			}
			catch(RBi ad)
			{
				if(ad.U() == ErrUploadAuthExpired)
				{
					// retryingPart makes rd keep the base request state, so the same fragment can
					// be sent again.
					retryingPart = true;
					rd();
					GetUploadUrl(largeFileId.f(), true, partUploadUrl, partUploadToken);
					UploadPart(aa, ac.f());
				}
				else
				{
					throw;
				}
			}
			finally
			{
				retryingPart = false;
				rd();
			}
		}

		/// <summary>
		/// AuthUploadPart stops AO from adding the main token and lets Gd clear the part URL and
		/// token on expiry. fpi and partNumber advance only after AO returns, so a failed part is
		/// resent under the same number.
		/// </summary>
		private void UploadPart(RBf aa, string ab)
		{
			authKind = AuthUploadPart;
			jS(partUploadToken.f());
			R("X-Bz-Part-Number", partNumber);
			base.n("X-Bz-Content-Sha1", ab);
			AO(partUploadUrl.f(), HttpPost, aa.h(), aa.w(), true);
			fpi += aa.w();
			partNumber++;
		}

		/// <summary>
		/// Rebuilds aa with every query parameter: queryParams entries and the pairs already in
		/// aa's query string go through Qs, then each fpp entry is appended after ? and then after
		/// &amp;, name and value passed through GL. Example: ?a=1&amp;b yields a=1 and b with an
		/// empty value; a pair such as =x with no name is dropped.
		/// </summary>
		private void BuildRequestUrl(string aa, RBx ab)
		{
			ab.q(aa);
			ab.s();
			int ac ;
			for(int ad = 0; ad < queryParams.T(); ad++)
			{
				ijH ae = (ijH)queryParams.s(ad);
				Qs(ae.L(), ae.J());
			}
			ac = ab.Ao('?');
			if(ac > -1)
			{
				RBP af = new RBP();
				n(ab.Av(ac + 1), "&", af);
				ab.p(0, ac);
				RBx ag = new RBx();
				RBx ah = new RBx();
				for(int ai = 0; ai < af.s(); ai++)
				{
					ag.q(af.L(ai));
					int ak = ag.Ao('=');
					if(ak < 0 || ak >= ag.n() - 1)
					{
						ah.w();
					}
					else if(ak > 0)
					{
						ah.q(ag.Av(ak + 1));
						ag.p(0, ak);
					}
					else
					{
						continue;
					}
					Qs(ag.f(), ah.f());
				}
			}
			for(int al = 0; al < fpp.T(); al++)
			{
				ijH am = (ijH)fpp.s(al);
				ab.w(al > 0 ? '&' : '?');
				ab.GL(am.L());
				ab.w('=');
				ab.GL(am.J());
			}
		}

		/// <summary>
		/// Parses otherHeaders line by line into fpo. A line with a colon starts a header, named by
		/// the text before it with the rest as value; a line without one is added to the previous
		/// header's value after a space, and is ignored when no header came before.
		/// </summary>
		protected internal void iH()
		{
			RBx aa = new RBx();
			RBD ab = new RBD();
			ijH ac = null;
			ab.D(otherHeaders.f(), RHH.d);
			ab.L(true);
			while(ab.n())
			{
				aa.q(ab.f());
				int ad = aa.Ao(':');
				if(ad >= 0)
				{
					ac = new ijH();
					ac.U(aa.f(), ad);
					aa.GX(ad + 1);
					aa.Y();
					ac.e(aa.f());
					fpo.Add(ac);
				}
				else if(ac != null)
				{
					aa.Y();
					ac.q(" ");
					ac.q(aa.f());
				}
			}
		}

		/// <summary>
		/// Joins all fpo headers as Name: value lines, each ended by RHH.d, and hands the block to
		/// kA.
		/// </summary>
		private void ApplyHeaders()
		{
			RBx aa = new RBx();
			ijH ab = null;
			for(int ac = 0; ac < fpo.T(); ac++)
			{
				ab = (ijH)fpo.s(ac);
				aa.f(ab.L());
				aa.f(": ");
				aa.f(ab.J());
				aa.f(RHH.d);
			}
			kA(aa.f());
		}

		/// <summary>
		/// A negative length ad means the whole array. Only AuthMain gets the main token here;
		/// other kinds set their token through jS beforehand. The finally block always resets
		/// per-request state through rd, and skips Et while fpq marks a multi-request operation.
		/// </summary>
		protected internal override void AO(string aa, int ab, byte[] ac, int ad, bool ae)
		{
			if(ad < 0)
			{
				ad = ac.Length;
			}
			RBx af = new RBx();
			try
			{
				if(authKind == AuthMain)
				{
					jS(authToken.f());
				}
				BuildRequestUrl(aa, af);
				iH();
				ApplyHeaders();
				jV(af.f());
				B(ac, 0, ad);
				J(ab, ae);
			}
			finally
			{
				if(fpq == false)
				{
					Et();
				}
				Ek();
				rd();
			}
		}

		/// <summary>
		/// Resets per-request state: authKind returns to AuthMain and the credentials, token,
		/// content type and header values are emptied. During a part retry only fpo and queryParams
		/// are cleared instead of calling base.rd.
		/// </summary>
		protected internal override void rd()
		{
			authKind = AuthMain;
			if(retryingPart)
			{
				fpo.Clear();
				queryParams.Clear();
			}
			else
			{
				base.rd();
			}
			PP("");
			Pd("");
			jS("");
			kW("");
			kA("");
			((ikk)this).c("");
		}

		/// <summary>
		/// Turns an error response into an RBi. The message is Server Error [code] followed by the
		/// message when present, or a fixed text when the body cannot be parsed, which then ends in
		/// 600.
		/// </summary>
		protected internal override void Gd(RBx aa)
		{
			RBx ab = new RBx();
			base.ii();
			try
			{
				fpy.K(aa.f());
				fpy.MD();
				fpy.X("/json/code");
				ab.s("Server Error [%s]", new object[]
				{
					J()
				});
				if(B("/json/message") && iX() == false)
				{
					ab.T(": %s", new object[]
					{
						J()
					});
				}
			}
			catch(Exception)
			{
				ab.q("Unable to parse the response error from the received data.");
			}
			// A main token is cleared so EnsureAuthorized authorizes again on the next call; a
			// part upload clears its URL and token. During iU (authKind Unset) no case matches and
			// 700 is thrown with nothing cleared.
			if(ab.Ah("bad_auth_token") || ab.Ah("expired_auth_token"))
			{
				int ac = ErrAuthExpired;
				switch(authKind)
				{
					case AuthMain:
						authToken.w();
						break;
					case AuthDownload:
						ac = ErrDownloadAuthExpired;
						break;
					case AuthUploadPart:
						partUploadToken.w();
						partUploadUrl.w();
						ac = ErrUploadAuthExpired;
						break;
					case AuthUpload:
						ac = ErrUploadAuthExpired;
						break;
				}
				throw new RBi(ac, ab.f());
			}
			// A busy service is reported as 702, so GZ's single retry with a new upload URL covers
			// it too.
			if(ab.Ah("service_unavailable") && ab.Ah("busy"))
			{
				throw new RBi(ErrUploadAuthExpired, ab.f());
			}
			// unauthorized or unsupported maps to 603; any other error to 600.
			if(ab.Ah("unauthorized") || ab.Ah("unsupported"))
			{
				throw new RBi(ErrAuthFailed, ab.f());
			}
			throw new RBi(ErrServerError, ab.f());
		}

		/// <summary>
		/// This and the forwarding methods below pass each event on only when the constructor found
		/// a listener.
		/// </summary>
		public void Fu(string aa, string ab, string ac, string ad, string ae, long af)
		{
			if(listener != null)
			{
				listener.Fu(aa, ab, ac, ad, ae, af);
			}
		}

		public void rW(string aa, string ab, string ac, long ad)
		{
			if(listener != null)
			{
				listener.rW(aa, ab, ac, ad);
			}
		}

		public void m(string aa, string ab, string ac, long ad, string ae, long af, long ag, string ah, string ai)
		{
			if(listener != null)
			{
				listener.m(aa, ab, ac, ad, ae, af, ag, ah, ai);
			}
		}

		public override void b(int aa, int ab, bool[] ac)
		{
			if(listener != null)
			{
				listener.b(aa, ab, ac);
			}
		}

		public void rA(string aa, string ab, string ac, string ad)
		{
			if(listener != null)
			{
				listener.rA(aa, ab, ac, ad);
			}
		}

		public void AE(int aa, string ab, long ac, long ad, string ae)
		{
			if(listener != null)
			{
				listener.AE(aa, ab, ac, ad, ae);
			}
		}
	}
}
