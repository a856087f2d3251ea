/*
 * Manages documents in a server-side document library: upload, folder creation, check-in,
 * check-out, undo check-out, delete, download, rename, copy, move, item listing, version history,
 * existence checks and document ID lookups. Write operations assemble a URL-encoded "method=..."
 * body and send it through PostRpcRequest, then CheckRpcResponse reads the reply and raises an
 * error when it carries a msg= line. Listing, version and lookup calls instead use SOAP methods
 * such as GetListItems, GetVersions and GetListCollection, and walk the reply with slash-separated
 * element paths. Most operations call PrepareLibrary first, which resolves the library name to a
 * URL once and caches it until the library changes. Settings are read and written by name through
 * QZ, results and progress go to the owner when it implements iRY, and transfers can be encrypted
 * or decrypted with a password or a key and IV.
 */
using System;
using System.Security.Cryptography;
using xRB;
using xRH;

namespace talvoria
{
	/// <summary>
	/// Per-session client: every request reuses the shared request and response buffers below, so
	/// calls on one instance must not overlap.
	/// </summary>
	internal sealed class iRx : iRG
	{
		/// <summary>
		/// Library name as the caller gave it; JY clears libraryUrl whenever it changes so the next
		/// operation resolves the URL again.
		/// </summary>
		private RBx library = new RBx();

		/// <summary>
		/// Raw entry of the list item TE is processing, exposed through the RawEntry setting and
		/// cleared again once that item's event has fired.
		/// </summary>
		private RBx rawEntry = new RBx();

		/// <summary>
		/// Optional folder that limits listings; BuildQueryOptions turns it into the Folder element
		/// of the query options.
		/// </summary>
		private RBx subfolder = new RBx();

		/// <summary>
		/// Item ID taken from the p_ID= part of pagingPosition; v(string) and TE keep the two in
		/// step.
		/// </summary>
		private RBx pagingId = new RBx();

		/// <summary>
		/// When non-empty, sent as the Scope attribute of ViewAttributes in the query options.
		/// </summary>
		private RBx scope = new RBx();

		/// <summary>
		/// The owner, kept only when it implements iRY; while null, every event override below
		/// forwards nothing.
		/// </summary>
		private iRY eventSink;

		/// <summary>
		/// Inserted between meta_info=[ and ] in the put document request built by c(string).
		/// </summary>
		private RBx docMetaInfo = new RBx();

		/// <summary>
		/// Sent as the comment= parameter of the put document request.
		/// </summary>
		private RBx docComment = new RBx();

		/// <summary>
		/// Sent unchanged as the rowLimit parameter of GetListItems.
		/// </summary>
		private RBx rowLimit = new RBx();

		/// <summary>
		/// Cache of the resolved library URL; most request paths are built as this value, "/", then
		/// the escaped document name.
		/// </summary>
		private RBx libraryUrl = new RBx();

		/// <summary>
		/// View passed to GetListItems; while it is set and includeFieldsWithViewId is false,
		/// viewFields is sent empty.
		/// </summary>
		private RBx viewId = new RBx();

		/// <summary>
		/// Sent as lastmodified when checking out through SOAP.
		/// </summary>
		private RBx lastModified = new RBx();

		/// <summary>
		/// Caller-supplied query that replaces the default ID ordering in TE.
		/// </summary>
		private RBx query = new RBx();

		/// <summary>
		/// Paging token from the last listing, for example "Paged=TRUE&amp;p_ID=42", sent back in
		/// the Paging element of the next GetListItems call.
		/// </summary>
		private RBx pagingPosition = new RBx();

		/// <summary>
		/// One iRl per version, filled by JG and cleared at the start of each JG call.
		/// </summary>
		private RCi versions = new RCi();

		/// <summary>
		/// One iRV per listed item when storeDocumentList is on, in the same order as the doc*
		/// lists and selected by documentIndex.
		/// </summary>
		private RCi storedDocumentFields = new RCi();

		/// <summary>
		/// Reply text of the last PostRpcRequest call, which CheckRpcResponse then parses.
		/// </summary>
		private RBx rpcResponse = new RBx();

		/// <summary>
		/// Copy of the body that some operations post instead of posting requestBody directly.
		/// </summary>
		private RBx rpcRequest = new RBx();

		/// <summary>
		/// Scratch buffer in which each operation assembles its RPC body, or the download URL in
		/// kC.
		/// </summary>
		private RBx requestBody = new RBx();

		private RBx documentId = new RBx();

		/// <summary>
		/// Local path that serves as upload source and download target; h() and n() read it through
		/// two different accessors.
		/// </summary>
		private RBO localFile = new RBO();

		/// <summary>
		/// When set, kC downloads from this URL instead of the library path and then clears it, so
		/// it applies to one download only.
		/// </summary>
		private RBx versionUrl = new RBx();

		/// <summary>
		/// Sent as checkoutToLocal when checking out through SOAP.
		/// </summary>
		private bool checkOutToLocal;

		/// <summary>
		/// Routes check-in and check-out through the CheckInFile and CheckOutFile SOAP methods
		/// instead of the RPC endpoint.
		/// </summary>
		private bool useSoap;

		/// <summary>
		/// When true and no query is set, TE sends a query that orders items by ID.
		/// </summary>
		private bool includeOrderById;

		/// <summary>
		/// When true, TE sends the field list as viewFields even if a view is selected.
		/// </summary>
		private bool includeFieldsWithViewId;

		/// <summary>
		/// The eight doc* lists are parallel, one entry per listed item in listing order, filled by
		/// TE only while storeDocumentList is on and read back by index through the Document*
		/// settings.
		/// </summary>
		private RBP docFileNames = new RBP();

		private RBP docFileRefs = new RBP();

		private RBP docCreated = new RBP();

		private RBP docModified = new RBP();

		private RBP docAuthors = new RBP();

		private RBP docCheckedOutBy = new RBP();

		private RBP docVersions = new RBP();

		/// <summary>
		/// Holds the text "True" or "False", depending on whether the item's FSObjType compared
		/// equal to "1".
		/// </summary>
		private RBP docIsFolder = new RBP();

		/// <summary>
		/// Field name and value pairs of the item TE read most recently, used by the DocumentField*
		/// settings while documentIndex is negative.
		/// </summary>
		private iRV currentFields = new iRV();

		/// <summary>
		/// Set by c(string) so the next PostRpcRequest attaches the upload content; PostRpcRequest
		/// clears it after sending, making it one-shot.
		/// </summary>
		private bool uploadPending;

		/// <summary>
		/// When true, library and folder names are looked up through GetListCollection; when false,
		/// ResolveLibraryUrl only filters characters.
		/// </summary>
		private bool resolveLibraryNames;

		/// <summary>
		/// Check-in type for the SOAP check-in; -1 means the CheckinType parameter is left out.
		/// </summary>
		private int checkInType;

		/// <summary>
		/// Lets kC run with neither a local file nor an output stream.
		/// </summary>
		private bool allowTransferEventOnly;

		/// <summary>
		/// -1 selects currentFields; any other value indexes storedDocumentFields. Each listing
		/// resets it to -1.
		/// </summary>
		private int documentIndex;

		/// <summary>
		/// When false, each field name from cbd passes through Y before it is looked up; when true,
		/// names are used as given.
		/// </summary>
		private bool rawFieldNames;

		/// <summary>
		/// When true, TE keeps every listed item in the doc* lists and storedDocumentFields instead
		/// of only raising events.
		/// </summary>
		private bool storeDocumentList;

		/// <summary>
		/// Key and IV are fed through DecodeKeyBytes before use; either a password or a key with an
		/// IV configures encryption.
		/// </summary>
		private RBx encryptionKey = new RBx();

		private RBx encryptionIv = new RBx();

		private RBx encryptionPassword = new RBx();

		/// <summary>
		/// Folder in which Ju creates its temporary file names.
		/// </summary>
		private RBx tempPath = new RBx();

		/// <summary>
		/// Encrypted download target that is decrypted into the local file afterwards; it must be
		/// set in advance to resume an encrypted download.
		/// </summary>
		private RBx downloadTempFile = new RBx();

		/// <summary>
		/// Cipher selector checked against 0 to 9 in GetKeyAndIv and CreateDecryptor, and passed to
		/// the cipher object in CryptFile.
		/// </summary>
		private int algorithm;

		/// <summary>
		/// Number after "&lt;li&gt;status=" in the last RPC reply, or 0 when the reply has none.
		/// </summary>
		private int rpcStatusCode;

		/// <summary>
		/// Byte offset to resume a download from; any value above zero adds a Range header in kC.
		/// </summary>
		private long downloadOffset;

		/// <summary>
		/// Raised while PrepareLibrary runs so the transfer start, end and progress events of its
		/// lookup requests are not forwarded.
		/// </summary>
		public bool cdq;

		/// <summary>
		/// Keeps the owner as event sink when it implements iRY, then resets state through tC and
		/// sets the defaults that tC leaves alone. An RBi thrown in that block is swallowed, so
		/// construction still completes, although the defaults after the failing call are then
		/// skipped.
		/// </summary>
		public iRx(object owner, object context)
			: base(owner, context)
		{
			if (owner is iRY)
			{
				eventSink = (iRY)owner;
			}
			try
			{
				tC();
				resolveLibraryNames = true;
				checkOutToLocal = false;
				useSoap = false;
				checkInType = -1;
				storeDocumentList = false;
			}
			catch (RBi)
			{
			}
		}

		/// <summary>
		/// Versions gathered by the last JG call.
		/// </summary>
		public RCi T()
		{
			return versions;
		}

		/// <summary>
		/// Local path in the form used as upload source in PostRpcRequest and as download target in
		/// kC.
		/// </summary>
		public string h()
		{
			return localFile.p();
		}

		/// <summary>
		/// Local path in the form CryptFile reads and writes, and from which c(string) derives a
		/// default remote name.
		/// </summary>
		public string n()
		{
			return localFile.f();
		}

		private string GetLibraryName()
		{
			return library.f();
		}

		/// <summary>
		/// Lazily resolves and caches the library URL, falling back to the bare library name when
		/// resolution yields nothing. Unlike PrepareLibrary it neither raises cdq nor rejects an
		/// empty library.
		/// </summary>
		private string GetLibraryUrl()
		{
			if (libraryUrl.n() == 0)
			{
				ResolveLibraryUrl(library.f(), libraryUrl);
				if (libraryUrl.n() == 0)
				{
					libraryUrl.q(library.f());
				}
			}
			return libraryUrl.f();
		}

		public void T(string fileName)
		{
			localFile.M(fileName);
		}

		public int c()
		{
			return algorithm;
		}

		/// <summary>
		/// Selects the cipher used for both encryption and decryption; see GetKeyAndIv for the key
		/// and IV sizes of each value.
		/// </summary>
		public void J(int value)
		{
			algorithm = value;
		}

		public string s()
		{
			return encryptionKey.f();
		}

		public void M(string value)
		{
			encryptionKey.q(value);
		}

		public string f()
		{
			return encryptionIv.f();
		}

		public void Y(string value)
		{
			encryptionIv.q(value);
		}

		public string o()
		{
			return encryptionPassword.f();
		}

		public void L(string value)
		{
			encryptionPassword.q(value);
		}

		public string a()
		{
			return tempPath.f();
		}

		public void s(string value)
		{
			tempPath.q(value);
		}

		public long M()
		{
			return downloadOffset;
		}

		/// <summary>
		/// Sets the resume offset; kC turns any value above zero into a "Range: bytes=N-" header.
		/// </summary>
		public void n(long value)
		{
			downloadOffset = value;
		}

		/// <summary>
		/// Sets the paging ID and rewrites pagingPosition to match. An empty value clears the
		/// position, no existing position gives "Paged=TRUE&amp;p_ID=" plus the value, and an
		/// existing one has only its p_ID value replaced.
		/// </summary>
		public void v(string value)
		{
			pagingId.q(value);
			if (pagingId.n() == 0)
			{
				pagingPosition.w();
			}
			else if (pagingPosition.n() > 0)
			{
				RBx previous = new RBx();
				// The 5 skips past "p_ID="; in "Paged=TRUE&p_ID=42&p_X=1" the match is at 11, so
				// start is 16.
				int start = pagingPosition.Ac("p_ID=") + 5;
				previous.q(pagingPosition.f());
				pagingPosition.p(0, start);
				pagingPosition.f(value);
				// Looks for the next "&" after the old ID, at 18 in the example, so "&p_X=1" is
				// added back after the new ID; with no later "&", nothing is added.
				int end = previous.R("&", start);
				if (end > 0)
				{
					previous.R(end);
					pagingPosition.f(previous.f());
				}
			}
			else
			{
				pagingPosition.f("Paged=TRUE&p_ID=");
				pagingPosition.f(value);
			}
		}

		public string z()
		{
			return subfolder.f();
		}

		public void w(string value)
		{
			subfolder.q(value);
		}

		/// <summary>
		/// Clears per-request state and lists, restores flag defaults and calls the base reset.
		/// useSoap, checkInType, storeDocumentList, checkOutToLocal, resolveLibraryNames and
		/// libraryUrl are not touched here.
		/// </summary>
		public override void tC()
		{
			localFile.h();
			documentId.q("");
			library.q("");
			rawEntry.q("");
			subfolder.q("");
			pagingId.q("");
			scope.q("");
			versions.Clear();
			storedDocumentFields.Clear();
			currentFields.J();
			rpcResponse.q("");
			rpcRequest.q("");
			requestBody.q("");
			viewId.q("");
			query.q("");
			encryptionKey.w();
			encryptionIv.w();
			encryptionPassword.w();
			tempPath.w();
			downloadTempFile.w();
			pagingPosition.w();
			docFileNames.e();
			docFileRefs.e();
			docCreated.e();
			docModified.e();
			docAuthors.e();
			docCheckedOutBy.e();
			docVersions.e();
			docIsFolder.e();
			uploadPending = false;
			includeOrderById = true;
			rawFieldNames = false;
			includeFieldsWithViewId = false;
			allowTransferEventOnly = false;
			cdq = false;
			rpcStatusCode = 0;
			algorithm = 0;
			downloadOffset = 0L;
			// -1 makes the DocumentField* settings read currentFields until a caller picks a
			// stored item.
			documentIndex = -1;
			base.tC();
			// Default comma-separated field list that TE splits and looks up on each item,
			// assigned after the base reset.
			cbd.q("LinkFilename,Created Date,Last Modified,Editor,CheckoutUser,owshiddenversion,FSObjType");
		}

		/// <summary>
		/// Turns an RPC reply into a result: an empty reply raises 909, the status number goes to
		/// rpcStatusCode, and a msg= line raises 909 with that text. Both searches require an index
		/// above zero, so a match at the very start counts as absent.
		/// </summary>
		private void CheckRpcResponse(string response)
		{
			if (((RHH)this).T(response) == 0)
			{
				throw new RBi(909, "Request error, empty http response.");
			}
			RBx message = new RBx();
			RBx status = new RBx();
			f(response, message);
			status.Aq(message);
			int statusIndex = status.Ac("\u003cli\u003estatus=");
			if (statusIndex > 0)
			{
				// 11 is the length of "<li>status="; the number runs up to the next newline.
				status.p(statusIndex + 11, status.a('\n', statusIndex));
				rpcStatusCode = status.ii();
			}
			else
			{
				rpcStatusCode = 0;
			}
			int messageIndex = message.Ac("msg=");
			if (messageIndex > 0)
			{
				// 4 is the length of "msg="; the message text runs up to the next newline and is
				// passed through RHz.HN before being thrown.
				message.p(messageIndex + 4, message.a('\n', messageIndex));
				throw new RBi(909, RHz.HN(message.X()));
			}
		}

		/// <summary>
		/// Posts body as an application/x-vermeer-urlencoded request and copies the reply into
		/// response. The target is cbr when set, otherwise _vti_bin/_vti_aut/author.dll under cbq.
		/// </summary>
		private void PostRpcRequest(RBx body, RBx response)
		{
			tF();
			Ep(1);
			R(I());
			o(base.f());
			kW("application/x-vermeer-urlencoded");
			kA("X-Vermeer-Content-Type: application/x-vermeer-urlencoded");
			EX(0L);
			base.T();
			R();
			bool encrypted = false;
			RBx tempFile = new RBx();
			// Upload from a file: only when a local file is set, no stream dcv is set, and
			// c(string) has marked an upload.
			if (localFile.s() > 0 && dcv == null && uploadPending)
			{
				// A password alone, or both key and IV, triggers encryption into a temporary file
				// that is attached instead of the original.
				if (encryptionPassword.n() > 0 || (encryptionKey.n() > 0 && encryptionIv.n() > 0))
				{
					encrypted = true;
					Ju(tempFile);
					CryptFile(tempFile.f(), true);
					((iVf)this).I(tempFile.f());
				}
				else
				{
					((iVf)this).I(h());
				}
			}
			// Upload from a stream with encryption configured: the stream is encrypted into a
			// temporary file and dcv is cleared with PO(null), so the file is attached in its
			// place.
			if (dcv != null && uploadPending && (encryptionPassword.n() > 0 || (encryptionKey.n() > 0 && encryptionIv.n() > 0)))
			{
				encrypted = true;
				Ju(tempFile);
				CryptFile(tempFile.f(), true, dcv);
				PO(null);
				((iVf)this).I(tempFile.f());
			}
			jl(body.X());
			if (cbr.n() > 0)
			{
				base.M(cbr.f());
				jU(2);
			}
			else
			{
				RBx url = new RBx();
				url.q(cbq.f());
				url.f("_vti_bin/_vti_aut/author.dll");
				base.M(url.f());
				jU(2);
			}
			// The encrypted temporary copy is deleted once the request has completed.
			if (encrypted)
			{
				JE(tempFile.f());
			}
			response.h(dC());
			// Cleared here so later RPC calls such as the check-in after an upload send no
			// content.
			uploadPending = false;
		}

		/// <summary>
		/// Appends value to result with a backslash before each [ or ] that lacks one, because the
		/// RPC bodies use brackets as list delimiters. "a[1].txt" becomes "a\[1\].txt"; in "a\[1]"
		/// the existing escape is kept and only "]" gains one.
		/// </summary>
		private void EscapeBrackets(string value, RBx result)
		{
			int length = ((RHH)this).T(value);
			for (int index = 0; index < length; index++)
			{
				char current = value[index];
				if (current == '[' || current == ']')
				{
					// Only the immediately preceding character is checked, so an escaped backslash
					// before a bracket still counts as an escape.
					char previous = (index > 0) ? value[index - 1] : '\0';
					if (previous != '\\')
					{
						result.w('\\');
					}
				}
				result.w(current);
			}
		}

		/// <summary>
		/// Uploads the local file or stream as remoteFile, overwriting any existing document and
		/// leaving it checked in.
		/// </summary>
		public void c(string remoteFile)
		{
			RBx fileName = new RBx();
			fileName.q(remoteFile);
			// dcv is set aside while PrepareLibrary runs and restored in finally, even when
			// resolution throws.
			RCD stream = dcv;
			dcv = null;
			try
			{
				PrepareLibrary();
			}
			finally
			{
				dcv = stream;
			}
			// With no remote name, the part after the later of the last "\" or "/" in the local
			// path is used, e.g. "C:\in\a.txt" gives "a.txt".
			if (fileName.n() == 0)
			{
				fileName.q(n());
				int backslash = fileName.AD('\\');
				int slash = fileName.AD('/');
				if (backslash != -1 && backslash > slash)
				{
					fileName.GX(backslash + 1);
				}
				else if (slash != -1)
				{
					fileName.GX(slash + 1);
				}
			}
			ValidateFileNames(n(), fileName.f());
			// Tells PostRpcRequest to attach the upload content to this request.
			uploadPending = true;
			RBx escapedName = new RBx();
			EscapeBrackets(fileName.f(), escapedName);
			requestBody.q("method=put+document%3a5%2e0%2e2%2e6738&service_name=&document=[document_name=");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedName.f());
			requestBody.f(";meta_info=[");
			requestBody.GL(docMetaInfo.f());
			requestBody.f("]]&put_option=overwrite&comment=");
			requestBody.GL(docComment.f());
			requestBody.f("&keep_checked_out=false\n");
			rpcRequest.q(requestBody.f());
			PostRpcRequest(rpcRequest, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Creates folderName under the library; an empty name raises 903.
		/// </summary>
		public void JT(string folderName)
		{
			PrepareLibrary();
			if (((RHH)this).T(folderName) <= 0)
			{
				throw new RBi(903, "The folder name you provided was invalid.");
			}
			RBx escapedName = new RBx();
			EscapeBrackets(folderName, escapedName);
			requestBody.w();
			requestBody.f("method=create+url-directories%3a5%2e0%2e2%2e6738&urldirs=[[url=");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedName.f());
			// Marks the new folder as browsable and scriptable through its meta_info entries.
			requestBody.f(";meta_info=[vti_isbrowsable;BR|true;vti_isscriptable;BR|true]]]");
			rpcRequest.q(requestBody.f());
			PostRpcRequest(rpcRequest, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Checks in remoteFile with a comment, first uploading the local file under that name when
		/// one is set.
		/// </summary>
		public void p(string remoteFile, string comment)
		{
			PrepareLibrary();
			if (remoteFile == null || remoteFile.Length == 0)
			{
				throw new RBi(iRG.t, "The remote filename you provided is invalid.");
			}
			if (localFile.s() != 0)
			{
				c(remoteFile);
			}
			// The SOAP path passes the name unescaped and uses checkInType; the RPC path escapes
			// brackets and always sends keep_checked_out=false.
			if (useSoap)
			{
				CheckInWithSoap(remoteFile, comment, checkInType);
				return;
			}
			RBx escapedName = new RBx();
			EscapeBrackets(remoteFile, escapedName);
			requestBody.q("method=checkin+document%3a5%2e0%2e2%2e6738&document_name=");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedName.f());
			requestBody.f("&comment=");
			requestBody.GL(comment);
			requestBody.f("&keep_checked_out=false\n");
			PostRpcRequest(requestBody, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Calls CheckInFile with the full page URL made of cbq, the library URL and the unescaped
		/// name, and raises 909 unless the returned text matches "true".
		/// </summary>
		private void CheckInWithSoap(string remoteFile, string comment, int type)
		{
			RBx resultPath = new RBx();
			RBx pageUrl = new RBx();
			pageUrl.q(cbq.f());
			pageUrl.GL(GetLibraryUrl());
			pageUrl.f("/");
			pageUrl.GL(remoteFile);
			base.c();
			base.s("CheckInFile", resultPath);
			ii("pageUrl", pageUrl.f());
			ii("comment", comment);
			// -1 is the sentinel for leaving CheckinType out.
			if (type != -1)
			{
				RBx typeText = new RBx();
				typeText.o(type);
				ii("CheckinType", typeText.f());
			}
			uN(cbe.f());
			IJ(resultPath.f());
			RBx result = new RBx();
			result.q(yg());
			result.ir();
			if (!result.v("true"))
			{
				throw new RBi(909, "Check in file failed.");
			}
		}

		/// <summary>
		/// Checks out remoteFile, through CheckOutFile when useSoap is set, otherwise through the
		/// RPC checkout method.
		/// </summary>
		public void JJ(string remoteFile)
		{
			PrepareLibrary();
			if (useSoap)
			{
				CheckOutWithSoap(remoteFile, checkOutToLocal, lastModified.f());
				return;
			}
			RBx escapedName = new RBx();
			EscapeBrackets(remoteFile, escapedName);
			requestBody.q("method=checkout+document%3a5%2e0%2e2%2e6738&document_name=");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedName.f());
			PostRpcRequest(requestBody, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Builds the same page URL as CheckInWithSoap, sends toLocal as "true" or "false", and
		/// raises 909 unless the reply matches "true".
		/// </summary>
		private void CheckOutWithSoap(string remoteFile, bool toLocal, string modified)
		{
			RBx resultPath = new RBx();
			RBx pageUrl = new RBx();
			pageUrl.q(cbq.f());
			pageUrl.GL(GetLibraryUrl());
			pageUrl.f("/");
			pageUrl.GL(remoteFile);
			base.c();
			base.s("CheckOutFile", resultPath);
			ii("pageUrl", pageUrl.f());
			ii("checkoutToLocal", toLocal ? "true" : "false");
			ii("lastmodified", modified);
			uN(cbe.f());
			IJ(resultPath.f());
			RBx result = new RBx();
			result.q(yg());
			result.ir();
			if (!result.v("true"))
			{
				throw new RBi(909, "Check out file failed.");
			}
		}

		/// <summary>
		/// Discards a checkout of remoteFile through the RPC uncheckout method; an empty name is
		/// rejected with iRG.t.
		/// </summary>
		public void Jd(string remoteFile)
		{
			PrepareLibrary();
			if (remoteFile.Length == 0)
			{
				throw new RBi(iRG.t, "The remote filename you provided is invalid.");
			}
			RBx escapedName = new RBx();
			EscapeBrackets(remoteFile, escapedName);
			requestBody.q("method=uncheckout+document%3a5%2e0%2e2%2e6738&rlsshortterm=false&document_name=");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedName.f());
			PostRpcRequest(requestBody, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Deletes remoteFile by sending it as the single entry of url_list in a remove documents
		/// request.
		/// </summary>
		public override void kl(string remoteFile)
		{
			PrepareLibrary();
			if (remoteFile.Length == 0)
			{
				throw new RBi(iRG.t, "The remote filename you provided is invalid.");
			}
			RBx escapedName = new RBx();
			EscapeBrackets(remoteFile, escapedName);
			requestBody.q("method=remove+documents%3a5%2e0%2e2%2e6738&url_list=[");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedName.f());
			requestBody.f("]");
			PostRpcRequest(requestBody, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Downloads remoteFile to the output stream or local file, optionally resuming from
		/// downloadOffset and decrypting on the way.
		/// </summary>
		public override void kC(string remoteFile)
		{
			// The output stream is set aside during PrepareLibrary and restored in finally, so the
			// lookup requests cannot use it.
			RCD outputStream = ((iVf)this).l;
			((iVf)this).l = null;
			try
			{
				PrepareLibrary();
			}
			finally
			{
				((iVf)this).l = outputStream;
			}
			// Either a local file or a stream is required unless allowTransferEventOnly is set.
			if (!allowTransferEventOnly && localFile.s() == 0 && ((iVf)this).l == null)
			{
				throw new RBi(iRG.t, "The local filename you provided is invalid.");
			}
			if (remoteFile.Length == 0)
			{
				throw new RBi(iRG.t, "The remote filename you provided is invalid.");
			}
			tF();
			Ep(1);
			R(I());
			o(base.f());
			base.T();
			R();
			RBx headers = new RBx();
			RBx originalHeaders = new RBx();
			// The current header text is kept so it can be restored after the request, whether it
			// succeeds or not.
			originalHeaders.q(tN());
			bool resume = false;
			// An offset of 1024 appends "Range: bytes=1024-\r\n", preceded by the separator d when
			// the existing headers do not already end with it.
			if (downloadOffset > 0)
			{
				headers.q(tN());
				if (headers.n() > 0 && !headers.z(d))
				{
					headers.f(d);
				}
				headers.f("Range: bytes=");
				headers.J(downloadOffset);
				headers.f("-\r\n");
				resume = true;
			}
			// Unlike uploads, any one of password, IV or key is enough to switch decryption on.
			if (encryptionPassword.n() > 0 || encryptionIv.n() > 0 || encryptionKey.n() > 0)
			{
				if (((iVf)this).l != null)
				{
					// Stream target: the output stream is wrapped in a decrypting ifN so data is
					// decrypted as it arrives.
					ICryptoTransform transform = CreateDecryptor();
					ifN decryptingStream = new ifN(((iVf)this).l, transform);
					PE(decryptingStream);
				}
				else
				{
					// File target: encrypted bytes land in downloadTempFile first. A freshly made
					// temporary file holds none of the bytes already received, so resuming without
					// a given file raises 914.
					if (downloadTempFile.n() == 0)
					{
						if (downloadOffset > 0)
						{
							throw new RBi(914, "DownloadTempFile must be specified when resuming download of an encrypted file.");
						}
						Ju(downloadTempFile);
					}
					kx(downloadTempFile.f());
				}
			}
			else if (((iVf)this).l != null)
			{
				PE(((iVf)this).l);
			}
			else if (localFile.s() > 0)
			{
				kx(h());
			}
			if (versionUrl.n() == 0)
			{
				requestBody.q(cbq.f());
				// When base.K() returns 7, the file is fetched through _layouts/download.aspx with
				// the path as SourceUrl; otherwise it is fetched from its direct path.
				if (base.K() == 7)
				{
					requestBody.f("_layouts/download.aspx?SourceUrl=");
					requestBody.GL(GetLibraryUrl() + "/" + remoteFile);
				}
				else
				{
					requestBody.GL(GetLibraryUrl());
					requestBody.f("/");
					requestBody.GL(remoteFile);
				}
			}
			else
			{
				requestBody.Aq(versionUrl);
			}
			kA(resume ? headers.f() : originalHeaders.f());
			((ikk)this).h(resume);
			base.M(requestBody.f());
			try
			{
				jU(1);
			}
			finally
			{
				// Headers and the resume flag are restored even when the transfer throws.
				kA(originalHeaders.f());
				((ikk)this).h(false);
				// Completes the decrypting stream unless det is set; any failure there becomes
				// error 2801, and PE(null) then detaches the stream.
				if (((iVf)this).l != null && ((iVf)this).l is ifN && !det)
				{
					try
					{
						((iVf)this).l.AV();
					}
					catch (Exception)
					{
						throw new RBi(2801, "Error during decryption.");
					}
				}
				PE(null);
			}
			if (versionUrl.n() > 0)
			{
				versionUrl.w();
			}
			// Decrypts the temporary file into the local file, deletes it and forgets its name so
			// the next download starts fresh.
			if (downloadTempFile.n() > 0)
			{
				CryptFile(downloadTempFile.f(), false);
				JE(downloadTempFile.f());
				downloadTempFile.w();
			}
		}

		/// <summary>
		/// Lists the library's items through GetListItems, raising one item event per row and
		/// optionally storing each row's fields for indexed access.
		/// </summary>
		public void TE()
		{
			RBx resultPath = new RBx();
			RBx itemPath = new RBx();
			RBx queryOptions = new RBx();
			PrepareLibrary();
			base.c();
			base.s("GetListItems", resultPath);
			// The raw library name is sent as listName, not the resolved URL.
			ii("listName", GetLibraryName());
			ii("viewName", viewId.f());
			if (query.n() > 0)
			{
				ic("query", query.f());
			}
			else
			{
				ic("query", includeOrderById ? "\u003cQuery\u003e\u003cOrderBy\u003e\u003cFieldRef Name=\"ID\" /\u003e\u003c/OrderBy\u003e\u003c/Query\u003e" : "");
			}
			RBx fieldRefs = new RBx();
			@if(fieldRefs, rawFieldNames);
			// viewFields carries the field list when includeFieldsWithViewId is set or no view is
			// chosen; otherwise it is empty.
			ic("viewFields", (!includeFieldsWithViewId) ? ((viewId.n() > 0) ? "" : fieldRefs.f()) : fieldRefs.f());
			ii("rowLimit", rowLimit.f());
			BuildQueryOptions(queryOptions);
			ic("queryOptions", queryOptions.f());
			ii("webID", "");
			uN(cbe.f());
			itemPath.q(resultPath.f());
			itemPath.f("/listitems/rs:data/");
			IJ(itemPath.f());
			RBx nextPage = new RBx();
			// The paging ID and position are replaced by the server's next-page token, so the next
			// call continues from there.
			pagingId.w();
			pagingPosition.q(ue("ListItemCollectionPositionNext"));
			nextPage.q(pagingPosition.f());
			if (nextPage.Ac("Paged=TRUE") > -1)
			{
				// For "Paged=TRUE&p_ID=120" start is 16 and no "&" follows, so the rest of the
				// text, "120", becomes pagingId.
				int start = nextPage.Ac("p_ID=") + 5;
				int end = nextPage.R("&", start);
				nextPage.p(start, (end > 0) ? end : nextPage.n());
				pagingId.q(nextPage.f());
			}
			// Stored results are cleared only when storing is on; otherwise the lists from an
			// earlier listing stay as they were.
			if (storeDocumentList)
			{
				docFileNames.e();
				docFileRefs.e();
				docCreated.e();
				docModified.e();
				docAuthors.e();
				docCheckedOutBy.e();
				docVersions.e();
				docIsFolder.e();
				storedDocumentFields.Clear();
			}
			documentIndex = -1;
			RBD fieldList = new RBD();
			RBP queryFieldNames = new RBP();
			RBP fieldNames = new RBP();
			// fieldNames keeps the names as given for reporting, and queryFieldNames the names
			// actually looked up, at the same positions.
			fieldList.D(cbd.f(), ",");
			while (fieldList.n())
			{
				string fieldName = fieldList.J();
				RBx encodedName = new RBx();
				fieldNames.p(fieldName);
				if (!rawFieldNames)
				{
					RBx plainName = new RBx();
					plainName.q(fieldName);
					Y(plainName, encodedName);
					queryFieldNames.p(encodedName.f());
				}
				else
				{
					queryFieldNames.p(fieldName);
				}
			}
			int itemCount = ya();
			for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
			{
				iRV itemFields = new iRV();
				itemPath.q(resultPath.f());
				// Rows are selected by 1-based position within rs:data.
				itemPath.f("/listitems/rs:data/\u005b");
				itemPath.o(itemIndex + 1);
				itemPath.f("]");
				IJ(itemPath.f());
				rawEntry.q(((ifl)this).f());
				currentFields.J();
				for (int fieldIndex = 0; fieldIndex < queryFieldNames.s(); fieldIndex++)
				{
					RBx fieldValue = new RBx();
					RBx attributeName = new RBx();
					attributeName.q("ows_");
					attributeName.f(queryFieldNames.L(fieldIndex));
					// The "ows_"-prefixed attribute is tried first, then the bare name; fields
					// left empty are not recorded.
					GetFieldValue(attributeName.f(), fieldValue);
					if (fieldValue.n() == 0)
					{
						GetFieldValue(queryFieldNames.L(fieldIndex), fieldValue);
					}
					if (fieldValue.n() <= 0)
					{
						continue;
					}
					currentFields.Y(fieldNames.L(fieldIndex), fieldValue.f());
					if (storeDocumentList)
					{
						itemFields.Y(fieldNames.L(fieldIndex), fieldValue.f());
					}
				}
				RBx fileName = new RBx();
				RBx fileRef = new RBx();
				RBx created = new RBx();
				RBx modified = new RBx();
				RBx editor = new RBx();
				RBx checkoutUser = new RBx();
				RBx version = new RBx();
				RBx objectType = new RBx();
				// These fixed fields are read whatever cbd lists, with NameOrTitle as the fallback
				// when LinkFilename is empty.
				GetFieldValue("ows_LinkFilename", fileName);
				if (fileName.n() == 0)
				{
					GetFieldValue("ows_NameOrTitle", fileName);
				}
				GetFieldValue("ows_FileRef", fileRef);
				GetFieldValue("ows_Created_x0020_Date", created);
				GetFieldValue("ows_Last_x0020_Modified", modified);
				GetFieldValue("ows_Editor", editor);
				GetFieldValue("ows_CheckoutUser", checkoutUser);
				GetFieldValue("ows_owshiddenversion", version);
				GetFieldValue("ows_FSObjType", objectType);
				// The item counts as a folder when FSObjType compares equal to "1".
				M(fileName.f(), fileRef.f(), created.f(), modified.f(), editor.f(), checkoutUser.f(), version.f(), ((RHH)this).q(objectType.f(), "1") == 0);
				rawEntry.w();
				if (storeDocumentList)
				{
					docFileNames.p(fileName.f());
					docFileRefs.p(fileRef.f());
					docCreated.p(created.f());
					docModified.p(modified.f());
					docAuthors.p(editor.f());
					docCheckedOutBy.p(checkoutUser.f());
					docVersions.p(version.f());
					docIsFolder.p((((RHH)this).q(objectType.f(), "1") == 0) ? "True" : "False");
					storedDocumentFields.Add(itemFields);
				}
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Renames a document inside the library by a move document request with put_option=edit;
		/// both names are bracket-escaped.
		/// </summary>
		public void v(string oldName, string newName)
		{
			PrepareLibrary();
			RBx escapedOldName = new RBx();
			RBx escapedNewName = new RBx();
			EscapeBrackets(oldName, escapedOldName);
			EscapeBrackets(newName, escapedNewName);
			requestBody.w();
			requestBody.f("method=move+document%3a5%2e0%2e2%2e6738&service_name=/&oldUrl=");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedOldName.f());
			requestBody.f("&newUrl=");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedNewName.f());
			requestBody.f("&url_list=[]&rename_option=findbacklinks&put_option=edit");
			rpcRequest.q(requestBody.f());
			PostRpcRequest(rpcRequest, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Reads an attribute and strips a lookup prefix up to the first ";#": "12;#report.doc"
		/// gives "report.doc", "7;#" gives an empty value, and text without ";#" is kept as is.
		/// </summary>
		private void GetFieldValue(string attributeName, RBx value)
		{
			RBx separator = new RBx();
			value.q(ue(attributeName));
			separator.q(";#");
			int index = value.Ac(separator.f());
			if (index >= 0)
			{
				if (index + separator.n() == value.n())
				{
					value.w();
				}
				else
				{
					value.R(index + separator.n());
				}
			}
		}

		/// <summary>
		/// An empty local name is accepted only when a stream dcv supplies the content; an empty
		/// remote name is always rejected.
		/// </summary>
		private void ValidateFileNames(string localName, string remoteName)
		{
			if (localName.Length == 0 && dcv == null)
			{
				throw new RBi(iRG.t, "The local filename you provided is invalid.");
			}
			if (remoteName.Length == 0)
			{
				throw new RBi(iRG.t, "The remote filename you provided is invalid.");
			}
		}

		/// <summary>
		/// Checks that a library is set and resolves its URL once, keeping cdq raised meanwhile so
		/// the lookup's transfer events stay hidden.
		/// </summary>
		private void PrepareLibrary()
		{
			cdq = true;
			Y();
			if (library.n() == 0)
			{
				throw new RBi(904, "No Library has been specified.");
			}
			if (libraryUrl.n() == 0)
			{
				ResolveLibraryUrl(library.f(), libraryUrl);
				if (libraryUrl.n() == 0)
				{
					libraryUrl.q(library.f());
				}
			}
			cdq = false;
		}

		public string Th()
		{
			return library.f();
		}

		/// <summary>
		/// A different name replaces the library and drops the cached URL; the same name keeps the
		/// cache.
		/// </summary>
		public void JY(string name)
		{
			if (K(name, library.f()) != 0)
			{
				libraryUrl.w();
				library.q(name);
			}
		}

		/// <summary>
		/// Copies a document to targetFolder under newName.
		/// </summary>
		public void o(string documentName, string targetFolder, string newName)
		{
			MoveDocument(documentName, targetFolder, newName, true);
		}

		/// <summary>
		/// Finds the document whose LinkFilename equals fileName, XML-escaped in the query, and
		/// returns its document ID or raises 909. It uses the raw library name and does not call
		/// PrepareLibrary.
		/// </summary>
		public string Jx(string fileName)
		{
			RBx resultPath = new RBx();
			RBx caml = new RBx();
			RBx metaInfo = new RBx();
			RBx entry = new RBx();
			RBx queryOptions = new RBx();
			documentId.q("");
			caml.q("\u003cQuery\u003e\u003cWhere\u003e\u003cEq\u003e\u003cFieldRef Name\u003d\u0027LinkFilename\u0027/\u003e\u003cValue Type\u003d\u0027Text\u0027\u003e");
			caml.f(System.Security.SecurityElement.Escape(fileName));
			caml.f("\u003c/Value\u003e\u003c/Eq\u003e\u003c/Where\u003e\u003c/Query\u003e");
			base.c();
			base.s("GetListItems", resultPath);
			BuildQueryOptions(queryOptions);
			ii("listName", GetLibraryName());
			ic("queryOptions", queryOptions.f());
			ic("query", caml.f());
			uN(cbe.f());
			resultPath.f("/listitems/rs:data");
			// Rows are read only when ItemCount is something other than "0".
			if (K(ue("ItemCount"), "0") != 0)
			{
				resultPath.f("/z:row");
				IJ(resultPath.f());
				metaInfo.q(ue("ows_MetaInfo"));
				if (metaInfo.n() > 0)
				{
					RBD lines = new RBD();
					lines.D(metaInfo.f(), d);
					while (lines.n())
					{
						entry.q(lines.J());
						// The first MetaInfo line that matches _dlc_DocId loses its first 14
						// characters, e.g. "_dlc_DocId:SW|ABC-1-2" gives "ABC-1-2".
						if (entry.Af("_dlc_DocId"))
						{
							entry.R(14);
							documentId.Aq(entry);
							break;
						}
					}
					// ows_UniqueId is the fallback only when MetaInfo exists but holds no document
					// ID line.
					if (documentId.n() == 0)
					{
						documentId.q(ue("ows_UniqueId"));
					}
				}
				else
				{
					// Without MetaInfo, the ID is the trimmed second comma-separated part of
					// _dlc_DocIdUrl, e.g. "url, ABC-1-2" gives "ABC-1-2".
					metaInfo.q(ue("ows__dlc_DocIdUrl"));
					if (metaInfo.n() > 0)
					{
						RBD parts = new RBD();
						int partIndex = 0;
						parts.D(metaInfo.f(), ",");
						while (parts.n())
						{
							entry.q(parts.J());
							if (partIndex > 0)
							{
								entry.Y();
								documentId.Aq(entry);
								break;
							}
							partIndex++;
						}
					}
				}
			}
			if (documentId.n() == 0)
			{
				throw new RBi(909, "Cannot retrieve the Document ID. Please make sure the Document ID Service has been properly configured.");
			}
			return documentId.f();
		}

		/// <summary>
		/// Reports whether an item with this LinkFilename exists; a failed service call returns
		/// false instead of raising.
		/// </summary>
		public bool JO(string fileName)
		{
			RBx resultPath = new RBx();
			RBx caml = new RBx();
			RBx queryOptions = new RBx();
			BuildQueryOptions(queryOptions);
			caml.q("\u003cQuery\u003e\u003cWhere\u003e\u003cEq\u003e\u003cFieldRef Name\u003d\u0027LinkFilename\u0027/\u003e\u003cValue Type\u003d\u0027Text\u0027\u003e");
			caml.f(System.Security.SecurityElement.Escape(fileName));
			caml.f("\u003c/Value\u003e\u003c/Eq\u003e\u003c/Where\u003e\u003c/Query\u003e");
			base.c();
			base.s("GetListItems", resultPath);
			ii("listName", GetLibraryName());
			ic("query", caml.f());
			ic("queryOptions", queryOptions.f());
			try
			{
				uN(cbe.f());
			}
			catch (RBi)
			{
				return false;
			}
			resultPath.f("/listitems/rs:data");
			IJ(resultPath.f());
			if (K(ue("ItemCount"), "0") != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fetches the version history of remoteFile through GetVersions, sent to A rather than
		/// cbe, and raises one version event per entry.
		/// </summary>
		public void JG(string remoteFile)
		{
			RBx resultPath = new RBx();
			RBx fileUrl = new RBx();
			RBx versionPath = new RBx();
			PrepareLibrary();
			versions.Clear();
			base.c();
			base.s("GetVersions", resultPath);
			fileUrl.q(GetLibraryUrl());
			// Adds a slash only when the library URL lacks a trailing one.
			if (!fileUrl.z("/"))
			{
				fileUrl.f("/");
			}
			fileUrl.GL(remoteFile);
			ii("fileName", fileUrl.f());
			uN(A.f());
			resultPath.f("/results");
			IJ(resultPath.f());
			// Three fewer entries than ya() reports under /results are read: a count of 8 reads
			// result[1] through result[5].
			int versionCount = ya() - 3;
			for (int index = 0; index < versionCount; index++)
			{
				iRl fileVersion = new iRl();
				versionPath.q(resultPath.f());
				versionPath.f("/result[");
				versionPath.o(index + 1);
				versionPath.f("]");
				IJ(versionPath.f());
				fileVersion.w(ue("version"));
				fileVersion.f(ue("url"));
				fileVersion.R(ue("createdBy"));
				fileVersion.s(ue("comments"));
				fileVersion.T(ue("created"));
				fileVersion.e(n(ue("size")));
				versions.Add(fileVersion);
				T(fileVersion.v(), fileVersion.B(), fileVersion.p(), fileVersion.c(), fileVersion.K(), fileVersion.h());
			}
			((RHH)this).c();
		}

		/// <summary>
		/// Moves a document to targetFolder under newName.
		/// </summary>
		public void I(string documentName, string targetFolder, string newName)
		{
			MoveDocument(documentName, targetFolder, newName, false);
		}

		/// <summary>
		/// Sends getDocsMetaInfo for documentName; unlike other requests, url_list holds the
		/// escaped name without the library URL in front.
		/// </summary>
		public void JA(string documentName)
		{
			PrepareLibrary();
			RBx escapedName = new RBx();
			if (((RHH)this).T(documentName) == 0)
			{
				throw new RBi(iRG.t, "The document name you provided is invalid.");
			}
			EscapeBrackets(documentName, escapedName);
			requestBody.q("method=getDocsMetaInfo:");
			requestBody.f("\u0026url_list\u003d[");
			requestBody.f(escapedName.f());
			requestBody.f("]");
			requestBody.f("\u0026listHiddenDocs\u003dtrue\u0026listLinkInfo\u003dtrue");
			requestBody.f("\n");
			rpcRequest.q(requestBody.f());
			PostRpcRequest(rpcRequest, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Sends get document with get_option=none; the reply stays in rpcResponse and is not
		/// checked.
		/// </summary>
		public void JL(string documentName)
		{
			PrepareLibrary();
			RBx escapedName = new RBx();
			if (((RHH)this).T(documentName) == 0)
			{
				throw new RBi(iRG.t, "The document name you provided is invalid.");
			}
			EscapeBrackets(documentName, escapedName);
			requestBody.q("method\u003dget document:");
			requestBody.f("\u0026service_name\u003d/");
			requestBody.f("\u0026document_name=");
			requestBody.GL(GetLibraryUrl());
			requestBody.f("/");
			requestBody.GL(escapedName.f());
			requestBody.f("\u0026get_option\u003dnone");
			requestBody.f("\n");
			rpcRequest.q(requestBody.f());
			PostRpcRequest(rpcRequest, rpcResponse);
		}

		/// <summary>
		/// Shared move and copy: the source is the library URL plus the escaped name; the target
		/// folder is the library URL when empty, taken literally when resolution is off, and
		/// resolved otherwise. docopy selects copy or move.
		/// </summary>
		private void MoveDocument(string documentName, string targetFolder, string newName, bool copy)
		{
			PrepareLibrary();
			RBx oldUrl = new RBx();
			RBx newUrl = new RBx();
			RBx escapedName = new RBx();
			RBx escapedNewName = new RBx();
			if (((RHH)this).T(documentName) == 0)
			{
				throw new RBi(iRG.t, "The document name you provided is invalid.");
			}
			if (((RHH)this).T(newName) == 0)
			{
				throw new RBi(iRG.t, "The new document name you provided is invalid.");
			}
			EscapeBrackets(documentName, escapedName);
			oldUrl.q(GetLibraryUrl());
			oldUrl.f("/");
			oldUrl.GL(escapedName.f());
			if (targetFolder == null || targetFolder.Length == 0)
			{
				newUrl.q(GetLibraryUrl());
			}
			else if (!resolveLibraryNames)
			{
				newUrl.q(targetFolder);
			}
			else
			{
				RBx resolvedFolder = new RBx();
				ResolveLibraryUrl(targetFolder, resolvedFolder);
				newUrl.q(resolvedFolder.f());
			}
			EscapeBrackets(newName, escapedNewName);
			newUrl.f("/");
			newUrl.GL(escapedNewName.f());
			requestBody.q("method=move+document%3a5%2e0%2e2%2e6738&service_name=&oldUrl=");
			requestBody.f(oldUrl.f());
			requestBody.f("&newUrl=");
			requestBody.f(newUrl.f());
			requestBody.f("&url_list=[]&rename_option=findbacklinks&docopy=");
			requestBody.f(copy ? "true" : "false");
			requestBody.f("\n");
			rpcRequest.q(requestBody.f());
			PostRpcRequest(rpcRequest, rpcResponse);
			CheckRpcResponse(rpcResponse.f());
		}

		/// <summary>
		/// Maps a library name, optionally followed by a subpath, to a URL. With resolution on, the
		/// first list whose title or URL segment matches the part before the first "/" wins, and
		/// the remainder is appended. With resolution off, only characters from 1 to 128 are kept.
		/// </summary>
		private void ResolveLibraryUrl(string name, RBx result)
		{
			if (resolveLibraryNames)
			{
				RBx resultPath = new RBx();
				RBx listPath = new RBx();
				RBx title = new RBx();
				RBx listUrl = new RBx();
				RBx libraryPart = new RBx();
				RBx remainder = new RBx();
				libraryPart.q(name);
				// "Docs/Reports" splits into "Docs" for matching and "/Reports" for appending; a
				// name with no "/" leaves the remainder empty.
				int slash = libraryPart.Ac("/");
				if (slash != -1)
				{
					remainder.q(name);
					libraryPart.p(0, slash);
					remainder.R(slash);
				}
				base.c();
				base.s("GetListCollection", resultPath);
				uN(cbe.f());
				listPath.q(resultPath.f());
				listPath.f("/Lists");
				IJ(listPath.f());
				int listCount = ya();
				for (int index = 0; index < listCount; index++)
				{
					listPath.q(resultPath.f());
					listPath.f("/Lists/\u005b");
					listPath.o(index + 1);
					listPath.f("]");
					IJ(listPath.f());
					listUrl.q(ue("DefaultViewUrl"));
					title.q(ue("Title"));
					// "/sites/a/Docs/Forms/AllItems.aspx" is cut to "/sites/a/Docs" and then to
					// "Docs"; URLs with no "/Forms/" after position 0 cannot match.
					if (listUrl.Ac("/Forms/") > 0)
					{
						listUrl.p(0, listUrl.AU("/Forms/"));
						listUrl.R(listUrl.AU("/") + 1);
					}
					else
					{
						listUrl.w();
					}
					if (listUrl.n() > 0 && (title.v(libraryPart.f()) || listUrl.v(libraryPart.f())))
					{
						result.q(listUrl.f());
						break;
					}
				}
				// The remainder is appended even when no list matched, in which case result keeps
				// whatever it held before.
				if (remainder.n() > 0)
				{
					result.f(remainder.f());
				}
				EX(X());
				return;
			}
			RBx source = new RBx();
			result.w();
			source.q(name);
			for (int index = 0; index < source.n(); index++)
			{
				char current = source.Az(index);
				if (current > '\0' && current <= '\u0080')
				{
					result.w(current);
				}
			}
		}

		private void CryptFile(string path, bool encrypt)
		{
			CryptFile(path, encrypt, null);
		}

		/// <summary>
		/// Encrypts the local file or the given stream into path, or decrypts path into the local
		/// file. A password takes precedence here; otherwise the decoded IV and key are used.
		/// </summary>
		private void CryptFile(string path, bool encrypt, RCD inputStream)
		{
			Rmi cipher = new Rmi(null, r);
			if (encrypt)
			{
				if (inputStream != null)
				{
					// For a stream source, det is passed to the cipher before the stream.
					cipher.JF(det);
					cipher.Jb(inputStream);
					cipher.JJ(path);
				}
				else
				{
					cipher.JT(n());
					cipher.JJ(path);
				}
			}
			else
			{
				cipher.JY(true);
				cipher.JT(path);
				cipher.JJ(n());
			}
			cipher.s(c());
			if (encryptionPassword.n() > 0)
			{
				cipher.JA(o());
			}
			else
			{
				RBx iv = new RBx();
				RBx key = new RBx();
				DecodeKeyBytes(encryptionIv.X(), iv);
				DecodeKeyBytes(encryptionKey.X(), key);
				cipher.T(iv.X());
				cipher.J(key.X());
			}
			if (encrypt)
			{
				cipher.nu();
			}
			else
			{
				cipher.nI();
			}
			cipher.JY(false);
		}

		/// <summary>
		/// Deletes path quietly: an empty path is ignored and any error while deleting is
		/// swallowed.
		/// </summary>
		public void JE(string path)
		{
			if (path == null || path.Length == 0)
			{
				return;
			}
			try
			{
				new RBz(path).q();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Decodes an encoded key or IV into result. When decoding raises RBi, RHH.kzw is written
		/// to result first, and the decoder output is written in either case; the returned status
		/// is always 0.
		/// </summary>
		private int DecodeKeyBytes(byte[] encoded, RBx result)
		{
			int status = 0;
			ixQ decoder = new ixQ(null, new object());
			decoder.M(false);
			decoder.L(encoded);
			decoder.c(8);
			try
			{
				decoder.R();
			}
			catch (RBi)
			{
				result.h(RHH.kzw);
			}
			result.h(decoder.X());
			return status;
		}

		/// <summary>
		/// Builds the QueryOptions element from subfolder, paging position and scope, leaving each
		/// part out when its value is empty.
		/// </summary>
		private void BuildQueryOptions(RBx options)
		{
			options.q("\u003cQueryOptions\u003e");
			if (subfolder.n() > 0)
			{
				RBx folder = new RBx();
				// With resolution on, a subfolder that matches the library name at its start has
				// that prefix replaced by the resolved URL: library "Docs" resolving to "MyDocs"
				// turns "Docs/Reports" into "MyDocs/Reports".
				if (subfolder.Af(GetLibraryName()) && resolveLibraryNames)
				{
					RBx relativePath = new RBx();
					relativePath.f(subfolder.f());
					relativePath.R(((RHH)this).T(GetLibraryName()));
					folder.f(GetLibraryUrl());
					folder.f(relativePath.f());
				}
				else
				{
					folder.q(subfolder.f());
				}
				options.f("\u003cFolder\u003e");
				uQ(folder);
				options.f(folder.f());
				options.f("\u003c/Folder\u003e");
			}
			if (pagingPosition.n() > 0)
			{
				options.f("\u003cPaging ListItemCollectionPositionNext\u003d\"");
				options.Gc(pagingPosition.f());
				options.f("\" /\u003e");
			}
			if (scope.n() > 0)
			{
				options.f("\u003cViewAttributes Scope\u003d\"");
				options.f(scope.f());
				options.f("\" /\u003e");
			}
			options.f("\u003c/QueryOptions\u003e");
		}

		/// <summary>
		/// Name-based settings. Each branch returns the value when setting.T() holds and otherwise
		/// stores the new one, returning an empty string; names not listed here go to the base
		/// class.
		/// </summary>
		protected internal override string QZ(RHB setting)
		{
			if (setting.w("RowLimit"))
			{
				if (setting.T())
				{
					return rowLimit.f();
				}
				rowLimit.q(setting.e());
			}
			else if (setting.w("RawEntry"))
			{
				if (setting.T())
				{
					return rawEntry.f();
				}
				rawEntry.q(setting.e());
			}
			else if (setting.w("Subfolder"))
			{
				if (setting.T())
				{
					return subfolder.f();
				}
				subfolder.q(setting.e());
			}
			else if (setting.w("DocMetaInfo"))
			{
				if (setting.T())
				{
					return docMetaInfo.f();
				}
				docMetaInfo.q(setting.e());
			}
			else if (setting.w("DocComment"))
			{
				if (setting.T())
				{
					return docComment.f();
				}
				docComment.q(setting.e());
			}
			else if (setting.w("PagingId"))
			{
				if (setting.T())
				{
					return pagingId.f();
				}
				// Stored through v(string) so pagingPosition is rewritten along with the ID.
				v(setting.e());
			}
			else if (setting.w("Scope"))
			{
				if (setting.T())
				{
					return scope.f();
				}
				scope.q(setting.e());
			}
			else if (setting.w("VersionURL"))
			{
				if (setting.T())
				{
					return versionUrl.f();
				}
				versionUrl.q(setting.w());
			}
			else if (setting.w("ResolveLibraryNames"))
			{
				if (setting.T())
				{
					return resolveLibraryNames.ToString();
				}
				resolveLibraryNames = setting.U();
			}
			else if (setting.w("LibraryName"))
			{
				// Reading forces PrepareLibrary and returns the resolved URL; writing sets
				// libraryUrl directly, bypassing resolution.
				if (setting.T())
				{
					PrepareLibrary();
					return libraryUrl.f();
				}
				libraryUrl.q(setting.w());
			}
			else if (setting.w("ViewId"))
			{
				if (setting.T())
				{
					return viewId.f();
				}
				viewId.q(setting.e());
			}
			else if (setting.w("UseSOAP"))
			{
				if (setting.T())
				{
					return useSoap.ToString();
				}
				useSoap = setting.U();
			}
			else if (setting.w("CheckInType"))
			{
				if (setting.T())
				{
					return checkInType.ToString();
				}
				checkInType = setting.D();
			}
			else if (setting.w("CheckOutToLocal"))
			{
				if (setting.T())
				{
					return checkOutToLocal.ToString();
				}
				checkOutToLocal = setting.U();
			}
			else if (setting.w("LastModified"))
			{
				if (setting.T())
				{
					return lastModified.f();
				}
				lastModified.q(setting.w());
			}
			else if (setting.w("StoreDocumentList"))
			{
				if (setting.T())
				{
					return storeDocumentList.ToString();
				}
				storeDocumentList = setting.U();
			}
			else if (setting.w("DocumentCount"))
			{
				// Read-only: the number of items kept by the last stored listing.
				if (setting.T())
				{
					return docFileNames.s().ToString();
				}
			}
			else if (setting.w("DocumentIndex"))
			{
				if (setting.T())
				{
					return documentIndex.ToString();
				}
				documentIndex = setting.D();
			}
			else if (setting.w("DocumentFileName"))
			{
				if (setting.T())
				{
					// Each Document* read takes the item index from the setting and returns an
					// empty string for any index outside the stored list.
					int index = setting.s();
					if (index < 0 || index >= docFileNames.s())
					{
						return "";
					}
					return docFileNames.L(index);
				}
			}
			else if (setting.w("DocumentFileReference"))
			{
				if (setting.T())
				{
					int index = setting.s();
					if (index < 0 || index >= docFileRefs.s())
					{
						return "";
					}
					return docFileRefs.L(index);
				}
			}
			else if (setting.w("DocumentCreated"))
			{
				if (setting.T())
				{
					int index = setting.s();
					if (index < 0 || index >= docCreated.s())
					{
						return "";
					}
					return docCreated.L(index);
				}
			}
			else if (setting.w("DocumentModified"))
			{
				if (setting.T())
				{
					int index = setting.s();
					if (index < 0 || index >= docModified.s())
					{
						return "";
					}
					return docModified.L(index);
				}
			}
			else if (setting.w("DocumentAuthor"))
			{
				if (setting.T())
				{
					int index = setting.s();
					if (index < 0 || index >= docAuthors.s())
					{
						return "";
					}
					return docAuthors.L(index);
				}
			}
			else if (setting.w("DocumentCheckedOutBy"))
			{
				if (setting.T())
				{
					int index = setting.s();
					if (index < 0 || index >= docCheckedOutBy.s())
					{
						return "";
					}
					return docCheckedOutBy.L(index);
				}
			}
			else if (setting.w("DocumentSourceControlVersion"))
			{
				if (setting.T())
				{
					int index = setting.s();
					if (index < 0 || index >= docVersions.s())
					{
						return "";
					}
					return docVersions.L(index);
				}
			}
			else if (setting.w("DocumentIsFolder"))
			{
				if (setting.T())
				{
					int index = setting.s();
					if (index < 0 || index >= docIsFolder.s())
					{
						return "";
					}
					return docIsFolder.L(index);
				}
			}
			else if (setting.w("IncludeOrderById"))
			{
				if (setting.T())
				{
					return includeOrderById.ToString();
				}
				includeOrderById = setting.U();
			}
			else if (setting.w("DocumentFieldCount"))
			{
				if (setting.T())
				{
					// A negative documentIndex reports on the most recent item; an index past the
					// stored items gives "0".
					if (documentIndex < 0)
					{
						return currentFields.T().ToString();
					}
					if (storedDocumentFields.T() > documentIndex)
					{
						return ((iRV)storedDocumentFields.s(documentIndex)).T().ToString();
					}
					return "0";
				}
			}
			else if (setting.w("DocumentFieldName"))
			{
				if (setting.T())
				{
					if (documentIndex < 0)
					{
						return currentFields.c(setting.s());
					}
					if (storedDocumentFields.T() > documentIndex)
					{
						return ((iRV)storedDocumentFields.s(documentIndex)).c(setting.s());
					}
					return "";
				}
			}
			else if (setting.w("DocumentFieldValue"))
			{
				// No read check here: this branch always returns the value for the field index,
				// from currentFields or from the stored item.
				if (documentIndex < 0)
				{
					return currentFields.K(setting.s());
				}
				if (storedDocumentFields.T() > documentIndex)
				{
					return ((iRV)storedDocumentFields.s(documentIndex)).K(setting.s());
				}
				return "";
			}
			else if (setting.w("Query"))
			{
				if (setting.T())
				{
					return query.f();
				}
				query.q(setting.w());
			}
			else if (setting.w("EncryptionKey"))
			{
				if (setting.T())
				{
					return s();
				}
				M(setting.w());
			}
			else if (setting.w("EncryptionIV"))
			{
				if (setting.T())
				{
					return f();
				}
				Y(setting.w());
			}
			else if (setting.w("TempPath"))
			{
				if (setting.T())
				{
					return a();
				}
				s(setting.w());
			}
			else if (setting.w("RPCStatusCode"))
			{
				if (setting.T())
				{
					return rpcStatusCode.ToString();
				}
			}
			else if (setting.w("DownloadTempFile"))
			{
				if (setting.T())
				{
					return downloadTempFile.f();
				}
				downloadTempFile.q(setting.w());
			}
			else if (setting.w("GetDocsMetaInfo"))
			{
				// Action settings: writing a name runs JA or JL at once; reading returns an empty
				// string.
				if (!setting.T())
				{
					JA(setting.w());
				}
			}
			else if (setting.w("GetDocument"))
			{
				if (!setting.T())
				{
					JL(setting.w());
				}
			}
			else if (setting.w("IncludeFieldsWithViewId"))
			{
				if (setting.T())
				{
					return includeFieldsWithViewId.ToString();
				}
				includeFieldsWithViewId = setting.U();
			}
			else if (setting.w("AllowTransferEventOnly"))
			{
				if (setting.T())
				{
					return allowTransferEventOnly.ToString();
				}
				allowTransferEventOnly = setting.U();
			}
			else
			{
				return base.QZ(setting);
			}
			return "";
		}

		/// <summary>
		/// The event overrides below each forward to eventSink only when one was kept in the
		/// constructor.
		/// </summary>
		public override void mj(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.AV(code, message);
			}
		}

		public override void mZ(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.Au(code, message);
			}
		}

		public void M(string fileName, string fileRef, string created, string modified, string author, string checkedOutBy, string version, bool isFolder)
		{
			if (eventSink != null)
			{
				eventSink.V(fileName, fileRef, created, modified, author, checkedOutBy, version, isFolder);
			}
		}

		/// <summary>
		/// Transfer start, end and progress are suppressed while cdq is raised.
		/// </summary>
		public override void Cr(int direction)
		{
			if (eventSink != null && !cdq)
			{
				eventSink.Cr(direction);
			}
		}

		public override void FG(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.FG(code, message);
			}
		}

		public override void CE(int direction)
		{
			if (eventSink != null && !cdq)
			{
				eventSink.CE(direction);
			}
		}

		/// <summary>
		/// Percent done is derived from the byte count by the per-direction helper in dda before
		/// forwarding.
		/// </summary>
		public override void El(int direction, long bytesTransferred, byte[] data)
		{
			CA(direction, bytesTransferred, dda[direction].T(bytesTransferred), data);
		}

		public override void CA(int direction, long bytesTransferred, int percentDone, byte[] data)
		{
			if (eventSink != null && !cdq)
			{
				eventSink.CA(direction, bytesTransferred, percentDone, data);
			}
		}

		public override void FV(string field, string value)
		{
			if (eventSink != null)
			{
				eventSink.Ax(field, value);
			}
		}

		/// <summary>
		/// The base logging runs before the sink sees the entry.
		/// </summary>
		public override void H(int level, string message, string type)
		{
			base.H(level, message, type);
			if (eventSink != null)
			{
				eventSink.FH(level, message, type);
			}
		}

		/// <summary>
		/// The base handling runs first; the sink then receives the same accept array and may
		/// change it.
		/// </summary>
		public override void mH(string certificate, bool[] accept)
		{
			base.mH(certificate, accept);
			if (eventSink != null)
			{
				eventSink.Ai(certificate, accept);
			}
		}

		public override void FV(string first, string second, string third, string fourth, string fifth, bool flag)
		{
			if (eventSink != null)
			{
				eventSink.Ct(first, second, third, fourth, fifth, flag);
			}
		}

		public override void EC(string location, int statusCode, string description)
		{
			if (eventSink != null)
			{
				eventSink.Fj(location, statusCode, description);
			}
		}

		/// <summary>
		/// The fourth argument is not passed on to the sink.
		/// </summary>
		public override void yH(string httpVersion, int statusCode, string description, string extra)
		{
			if (eventSink != null)
			{
				eventSink.FF(httpVersion, statusCode, description);
			}
		}

		public void T(string version, string url, string createdBy, long size, string comments, string created)
		{
			if (eventSink != null)
			{
				eventSink.FP(version, url, createdBy, size, comments, created);
			}
		}

		/// <summary>
		/// Makes a temporary file in tempPath, keeps only its name and deletes the file, so the
		/// caller gets a fresh, unused path.
		/// </summary>
		public void Ju(RBx path)
		{
			RBz tempFile = RBz.c(tempPath.f());
			string fileName = tempFile.bg();
			tempFile.q();
			path.q(fileName);
		}

		/// <summary>
		/// Both key and IV set means they are decoded and used as given; otherwise both are derived
		/// from the password with the sizes for the selected algorithm. Algorithm 0 gets a 32-byte
		/// key and 16-byte IV, algorithm 6 a 256-byte key and no IV, and an unknown value leaves
		/// the arrays null, so derivation fails and raises 2801.
		/// </summary>
		private void GetKeyAndIv(RBx key, RBx iv)
		{
			Ci deriver = new Ci();
			byte[] keyBytes = null;
			byte[] ivBytes = null;
			if (encryptionKey.n() > 0 && encryptionIv.n() > 0)
			{
				DecodeKeyBytes(encryptionKey.X(), key);
				DecodeKeyBytes(encryptionIv.X(), iv);
				return;
			}
			deriver.I(encryptionPassword.f());
			if (algorithm == 0)
			{
				keyBytes = new byte[32];
				ivBytes = new byte[16];
			}
			else if (algorithm == 1)
			{
				keyBytes = new byte[56];
				ivBytes = new byte[8];
			}
			else if (algorithm == 2)
			{
				keyBytes = new byte[16];
				ivBytes = new byte[8];
			}
			else if (algorithm == 3)
			{
				keyBytes = new byte[8];
				ivBytes = new byte[8];
			}
			else if (algorithm == 4)
			{
				keyBytes = new byte[16];
				ivBytes = new byte[8];
			}
			else if (algorithm == 5)
			{
				keyBytes = new byte[16];
				ivBytes = new byte[8];
			}
			else if (algorithm == 6)
			{
				keyBytes = new byte[256];
				ivBytes = new byte[0];
			}
			else if (algorithm == 7)
			{
				keyBytes = new byte[16];
				ivBytes = new byte[8];
			}
			else if (algorithm == 8)
			{
				keyBytes = new byte[24];
				ivBytes = new byte[8];
			}
			else if (algorithm == 9)
			{
				keyBytes = new byte[32];
				ivBytes = new byte[16];
			}
			try
			{
				// Any failure during derivation, including unset arrays, is reported as error
				// 2801.
				deriver.U(10, keyBytes, ivBytes, false);
				key.h(keyBytes);
				iv.h(ivBytes);
			}
			catch (Exception)
			{
				throw new RBi(2801, "Error when get key and iv.");
			}
		}

		/// <summary>
		/// Returns a CBC, PKCS7 decrypting transform for the selected algorithm. When lak is set,
		/// only algorithms 0 and 8 are built through the platform classes, and any failure is
		/// rethrown as RBi with the same message.
		/// </summary>
		private ICryptoTransform CreateDecryptor()
		{
			RBx key = new RBx();
			RBx iv = new RBx();
			GetKeyAndIv(key, iv);
			if (lak)
			{
				try
				{
					if (algorithm == 0)
					{
						SymmetricAlgorithm aes = Yx.jY("AES");
						Yx.X(aes, CipherMode.CBC);
						Yx.w(aes, PaddingMode.PKCS7);
						aes.FeedbackSize = 128;
						return aes.CreateDecryptor(key.X(), iv.X());
					}
					if (algorithm == 8)
					{
						SymmetricAlgorithm tripleDes = Yx.jY("tripledes");
						Yx.X(tripleDes, CipherMode.CBC);
						Yx.w(tripleDes, PaddingMode.PKCS7);
						tripleDes.FeedbackSize = 64;
						return tripleDes.CreateDecryptor(key.X(), iv.X());
					}
					throw new RBi("FIPS does not support this algorithm.");
				}
				catch (Exception ex)
				{
					throw new RBi(ex.Message);
				}
			}
			// Otherwise each algorithm value maps to its own transform class; the last constructor
			// argument is the feedback size, and any value outside 0 to 9 raises 2801.
			if (algorithm == 0)
			{
				return new jT(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 128);
			}
			if (algorithm == 1)
			{
				return new jl(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 64);
			}
			if (algorithm == 2)
			{
				return new jY(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 64);
			}
			if (algorithm == 3)
			{
				return new Yl(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 64);
			}
			if (algorithm == 4)
			{
				return new Bx(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 64);
			}
			if (algorithm == 5)
			{
				return new CT(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 64);
			}
			if (algorithm == 6)
			{
				return new ap(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7);
			}
			if (algorithm == 7)
			{
				return new ism(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 64);
			}
			if (algorithm == 8)
			{
				return new zQ(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 64);
			}
			if (algorithm == 9)
			{
				return new zB(key.X(), iv.X(), CipherMode.CBC, PaddingMode.PKCS7, 128);
			}
			throw new RBi(2801, "Error when get decryptor.");
		}
	}
}
