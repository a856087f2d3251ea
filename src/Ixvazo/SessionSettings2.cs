/*
 * Wraps one AtomCollectionClient behind a flat set of get, set and action methods, and forwards
 * callbacks to an optional ILinkSender listener. Each accessor reaches one value, either on the
 * client itself or on an object the client hands back: GetDataStream, CleanSession, GetCookies,
 * AttachCurrentThread, GetRequestHeaders, GetProxySettings, GetProxySettings2, GetAbsoluteTimeout,
 * or one of the three certificate getters. Setters and action methods catch PgpException and
 * rethrow it wrapped in CryptoException. Plain getters and the list add, remove and clear methods
 * let exceptions through unchanged. Integer-coded settings have string twins that translate
 * through switch tables, matched case-insensitively on input, and every call needs the client the
 * constructor creates and Dispose discards.
 */
using System;
using System.IO;
using System.Text;

namespace Ixvazo
{
/// <summary>
/// Implements ISinkWriter and IBaseWriter2, whose members are declared elsewhere. The client is
/// handed this instance when it is built. The virtual Raise and Forward methods at the end are the
/// part of the class that talks to the listener rather than to the client.
/// </summary>
internal class SessionSettings2 : ISinkWriter, IBaseWriter2, IDisposable
	{

	/// <summary>
	/// Codes for the authentication scheme stored through SetAuthTypeValue. They equal the literals
	/// in the GetAuthType and SetAuthType switches, but those switches use bare numbers rather than
	/// these constants. A change here therefore has to be repeated there by hand, and in the
	/// GetKeyStore tables, which share 0 to 5.
	/// </summary>
	public const int AuthBasic = 0			;
	public const int AuthDigest = 1			;
	public const int AuthProprietary = 2			;
	public const int AuthNone = 3			;
	public const int AuthNtlm = 4			;
	public const int AuthNegotiate = 5			;
	public const int AuthOAuth = 6			;
	/// <summary>
	/// Codes for the TEXT, HTML and XHTML text kinds. Every text-kind switch in this class uses the
	/// same 0, 1, 2 order with bare numbers, so these constants and those tables must stay in step.
	/// </summary>
	public const int FormatText = 0			;
	public const int FormatHtml = 1			;
	public const int FormatXhtml = 2			;


	/// <summary>
	/// The wrapped client. It is created in the constructor and set to null by Dispose. Every get,
	/// set and action method dereferences it without a null check, so any such call after Dispose
	/// throws NullReferenceException.
	/// </summary>
	private AtomCollectionClient             client;
	/// <summary>
	/// Receiver of forwarded events. It may be null, in which case each Raise and Forward method
	/// silently drops its event. SetListener can replace it at any time.
	/// </summary>
	private ILinkSender              listener;

	/// <summary>
	/// Builds an instance with no listener and with itself as the client's owner; the chain ends in
	/// the three-argument constructor with both arguments null.
	/// </summary>
	public SessionSettings2()
		: this(null)
	{
	}

	/// <summary>
	/// Builds an instance that forwards events to target, with this instance also serving as the
	/// client's owner because the owner argument is null.
	/// </summary>
	public SessionSettings2(ILinkSender target)
		: this(target, null)
	{
	}


	/// <summary>
	/// Stores the listener, builds the client, then writes a fixed set of starting values into it.
	/// </summary>
	public SessionSettings2(ILinkSender target, object owner)
	{
		// The listener is assigned before the client exists, so it is already set when the client
		// receives this instance.
		listener = target;
		try
		{
			// A null owner is replaced by this instance, so the client always receives a non-null
			// owner and this instance twice in the common case.
			client = new AtomCollectionClient(this, (owner == null) ? (this) : owner);
			// The following calls give a new instance its defaults. Text settings start as empty
			// strings, and the auth scheme starts at 0, which GetAuthType reports as BASIC.
			client.SetAccept("");
			client.SetAuthorizationHeader("");
			client.SetAuthScheme(0);
			// Redirect mode 0 is what GetRedirect reports as NEVER, so a fresh instance does not
			// follow redirects unless SetRedirect or SetRedirectValue changes it.
			client.SetFollowRedirects(0);
			client.SetFileName("");
			client.SetPassword("");
			client.ParseIntLenient("");
			// The timeout starts at 60, which GetTimeoutValue returns until SetTimeoutValue
			// changes it; the transfer limit on the next line starts at 0, as GetBufferLength then
			// shows.
			client.SetTimeoutSeconds(60);
			client.SetTransferLimit(0);
			client.SetFileName3("");
			client.SetUserName("");
		}
		catch (PgpException ex)
		{}
	}


	/// <summary>
	/// Releases the client once. The null check turns a second Dispose call into a no-op, and
	/// clearing the field drops this object's reference to the disposed client. The listener is
	/// left in place, so the Raise methods still forward after disposal.
	/// </summary>
	public void Dispose()
	{
		if (client != null)
		{
			client.Dispose();
			client = null;
		}
	}


	/// <summary>
	/// Replaces or clears the event receiver; passing null silences every Raise and Forward method
	/// until a new listener is set.
	/// </summary>
	public void SetListener(ILinkSender target)
	{
		listener = target;
		return;
	}


	/// <summary>
	/// Returns client.GetAccept(), the value SetUserName writes and the constructor starts as an
	/// empty string.
	/// </summary>
	public string GetUserName()
	{
		return client.GetAccept();
	}


	/// <summary>
	/// Writes through client.SetAccept. A PgpException from the client is rethrown as
	/// CryptoException carrying the original, which is the pattern the setters below follow.
	/// </summary>
	public void SetUserName(string value)
	{
		try
		{
			client.SetAccept(value);
			return;
		}
		catch (PgpException ex)
		{
			// Wrapping keeps callers to one exception type for client failures; other exception
			// types are not caught and pass through as they are.
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetState(). The three SetPassword methods below write through
	/// client.LoadFromBytes rather than a matching setter.
	/// </summary>
	public byte[] GetPassword()
	{
		return client.GetState();
	}


	/// <summary>
	/// Hands value to client.LoadFromBytes as given, with no copy made in this method, unlike the
	/// certificate setters further down, which clone caller arrays first.
	/// </summary>
	public void SetPassword(byte[] value)
	{
		try
		{
			client.LoadFromBytes(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Loads only part of data. data, offset and length go to StringHelper.CopyRange, and its
	/// result goes to LoadFromBytes; this method makes no range checks of its own.
	/// </summary>
	public void SetPasswordSegment(byte[] data, int offset, int length)
	{
		try
		{
			client.LoadFromBytes(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Turns text into bytes before loading it, using the encoding the client reports at the moment
	/// of the call.
	/// </summary>
	public void SetPasswordText(string value)
	{
		try
		{
			// GetEncodingName is read each time, so text loaded before an encoding change stays as
			// it was encoded; to apply a new encoding, call this method again after the change.
			client.LoadFromBytes(TextEncoder.GetBytes(value, client.GetEncodingName()));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetAuthorization(), the value SetHostName writes through
	/// SetAuthorizationHeader; the constructor starts it as an empty string.
	/// </summary>
	public string GetHostName()
	{
		return client.GetAuthorization();
	}


	/// <summary>
	/// Writes through client.SetAuthorizationHeader; the same call the constructor makes with an
	/// empty string.
	/// </summary>
	public void SetHostName(string value)
	{
		try
		{
			client.SetAuthorizationHeader(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Raw scheme code as the client holds it; GetAuthType turns it into a name and does not change
	/// the stored value.
	/// </summary>
	public int GetAuthTypeValue()
	{
		return client.GetAuthScheme();
	}


	/// <summary>
	/// Maps the stored scheme code to its upper-case name, so 4 returns "NTLM" and 6 returns
	/// "OAUTH".
	/// </summary>
	public string GetAuthType()
	{
		try
		{
			// Only 0 through 6 have names. Any other code, such as 7 or -1, leaves the switch
			// without returning and reaches the throw below.
			switch (GetAuthTypeValue())
			{
				case 0:
					return "BASIC";
				case 1:
					return "DIGEST";
				case 2:
					return "PROPRIETARY";
				case 3:
					return "NONE";
				case 4:
					return "NTLM";
				case 5:
					return "NEGOTIATE";
				case 6:
					return "OAUTH";
			}
			// The message reads the code a second time through GetAuthTypeValue; the catch below
			// then wraps this PgpException, so callers see CryptoException.
			throw new PgpException("The Enum value '" + GetAuthTypeValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Passes the code to client.SetAuthScheme with no range check here; GetAuthType will later
	/// throw for any code it cannot name.
	/// </summary>
	public void SetAuthTypeValue(int value)
	{
		try
		{
			client.SetAuthScheme(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Parses a scheme name and stores its code through SetAuthTypeValue.
	/// </summary>
	public void SetAuthType(string value)
	{
		try
		{
			// Null is rejected first because ToUpper on null would throw NullReferenceException,
			// which the PgpException catch does not handle.
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			// ToUpper makes the match ignore letter case: "Ntlm" becomes "NTLM" and stores 4, and
			// "oauth" stores 6.
			switch (value.ToUpper())
			{
				case "BASIC":
					SetAuthTypeValue(0);
					break;
				case "DIGEST":
					SetAuthTypeValue(1);
					break;
				case "PROPRIETARY":
					SetAuthTypeValue(2);
					break;
				case "NONE":
					SetAuthTypeValue(3);
					break;
				case "NTLM":
					SetAuthTypeValue(4);
					break;
				case "NEGOTIATE":
					SetAuthTypeValue(5);
					break;
				case "OAUTH":
					SetAuthTypeValue(6);
					break;
				default:
					// Any other name, including an empty string, ends here and reaches the caller
					// as CryptoException.
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Passes null to client.SetFeed, removing its FeedMetadata; ResetProxy installs a fresh
	/// FeedMetadata instead.
	/// </summary>
	public void ClearProxy()
	{
		try
		{
			client.SetFeed(null);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Installs a new default FeedMetadata on the client through SetFeed, replacing any earlier
	/// one.
	/// </summary>
	public void ResetProxy()
	{
		try
		{
			client.SetFeed(new FeedMetadata());
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Reads the author email of the object client.GetDataStream() returns. That call is repeated
	/// on every access in this group, so each accessor sees whatever object the client holds at the
	/// moment.
	/// </summary>
	public string GetCommandText()
	{
		return client.GetDataStream().GetAuthorEmail();
	}


	/// <summary>
	/// This setter and the following pairs up to SetSubject each read and write one property of the
	/// data-stream object through its matching Get and Set methods, wrapping PgpException on
	/// writes.
	/// </summary>
	public void SetCommandText(string value)
	{
		try
		{
			client.GetDataStream().SetAuthorEmail(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Author name of the data-stream object; SetPathText writes it.
	/// </summary>
	public string GetPathText()
	{
		return client.GetDataStream().GetAuthorName();
	}


	public void SetPathText(string value)
	{
		try
		{
			client.GetDataStream().SetAuthorName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetDataText()
	{
		return client.GetDataStream().GetAuthorUri();
	}


	public void SetDataText(string value)
	{
		try
		{
			client.GetDataStream().SetAuthorUri(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Category label of the data-stream object; SetCharset writes it and does not change any text
	/// encoding in this class.
	/// </summary>
	public string GetCharset()
	{
		return client.GetDataStream().GetCategoryLabel();
	}


	public void SetCharset(string value)
	{
		try
		{
			client.GetDataStream().SetCategoryLabel(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetLabel()
	{
		return client.GetDataStream().GetCategoryScheme();
	}


	public void SetLabel(string value)
	{
		try
		{
			client.GetDataStream().SetCategoryScheme(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Category term of the data-stream object; SetTitle writes it, and GetMimeType further down
	/// reads the object's own title.
	/// </summary>
	public string GetTitle()
	{
		return client.GetDataStream().GetCategoryTerm();
	}


	public void SetTitle(string value)
	{
		try
		{
			client.GetDataStream().SetCategoryTerm(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetNote()
	{
		return client.GetDataStream().GetContributorEmail();
	}


	public void SetNote(string value)
	{
		try
		{
			client.GetDataStream().SetContributorEmail(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetTag()
	{
		return client.GetDataStream().GetContributorName();
	}


	public void SetTag(string value)
	{
		try
		{
			client.GetDataStream().SetContributorName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetRemark()
	{
		return client.GetDataStream().GetContributorUri();
	}


	public void SetRemark(string value)
	{
		try
		{
			client.GetDataStream().SetContributorUri(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Generator value of the data-stream object; SetAlias writes it.
	/// </summary>
	public string GetAlias()
	{
		return client.GetDataStream().GetGenerator();
	}


	public void SetAlias(string value)
	{
		try
		{
			client.GetDataStream().SetGenerator(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetOwner()
	{
		return client.GetDataStream().GetIcon();
	}


	public void SetOwner(string value)
	{
		try
		{
			client.GetDataStream().SetIcon(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetGroup()
	{
		return client.GetDataStream().GetId();
	}


	public void SetGroup(string value)
	{
		try
		{
			client.GetDataStream().SetId(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Link href of the data-stream object. The next five pairs cover its hreflang, length, rel,
	/// title and type, all held as strings.
	/// </summary>
	public string GetRegion()
	{
		return client.GetDataStream().GetLinkHref();
	}


	public void SetRegion(string value)
	{
		try
		{
			client.GetDataStream().SetLinkHref(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetZone()
	{
		return client.GetDataStream().GetLinkHreflang();
	}


	public void SetZone(string value)
	{
		try
		{
			client.GetDataStream().SetLinkHreflang(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetSection()
	{
		return client.GetDataStream().GetLinkLength();
	}


	public void SetSection(string value)
	{
		try
		{
			client.GetDataStream().SetLinkLength(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetFolder()
	{
		return client.GetDataStream().GetLinkRel();
	}


	public void SetFolder(string value)
	{
		try
		{
			client.GetDataStream().SetLinkRel(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetFile()
	{
		return client.GetDataStream().GetLinkTitle();
	}


	public void SetFile(string value)
	{
		try
		{
			client.GetDataStream().SetLinkTitle(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetName()
	{
		return client.GetDataStream().GetLinkType();
	}


	public void SetName(string value)
	{
		try
		{
			client.GetDataStream().SetLinkType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetDescription()
	{
		return client.GetDataStream().GetLogo();
	}


	public void SetDescription(string value)
	{
		try
		{
			client.GetDataStream().SetLogo(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Rights text of the data-stream object. Its integer kind is read separately by
	/// GetBodyFormatValue.
	/// </summary>
	public string GetKey()
	{
		return client.GetDataStream().GetRights();
	}


	public void SetKey(string value)
	{
		try
		{
			client.GetDataStream().SetRights(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Rights-kind code of the data-stream object, decoded by GetBodyFormat with the 0 TEXT, 1
	/// HTML, 2 XHTML table.
	/// </summary>
	public int GetBodyFormatValue()
	{
		return client.GetDataStream().GetRightsKind();
	}


	/// <summary>
	/// Turns the rights-kind code into a name; for example, a stored 2 returns "XHTML".
	/// </summary>
	public string GetBodyFormat()
	{
		try
		{
			switch (GetBodyFormatValue())
			{
				case 0:
					return "TEXT";
				case 1:
					return "HTML";
				case 2:
					return "XHTML";
			}
			// Codes 3 and above, and negative codes, end here; the message re-reads the code, and
			// the catch turns this into CryptoException.
			throw new PgpException("The Enum value '" + GetBodyFormatValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Stores the code through SetRightsKind without checking it; a code outside 0 to 2 makes
	/// GetBodyFormat throw later.
	/// </summary>
	public void SetBodyFormatValue(int value)
	{
		try
		{
			client.GetDataStream().SetRightsKind(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Accepts TEXT, HTML or XHTML in any letter case, then stores 0, 1 or 2 through
	/// SetBodyFormatValue.
	/// </summary>
	public void SetBodyFormat(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			// For example, "html" becomes "HTML" and stores 1; null and any other name end as
			// CryptoException.
			switch (value.ToUpper())
			{
				case "TEXT":
					SetBodyFormatValue(0);
					break;
				case "HTML":
					SetBodyFormatValue(1);
					break;
				case "XHTML":
					SetBodyFormatValue(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Returns the subtitle text of the data-stream object; SetHeaderText writes it, and
	/// GetEncoding decodes the related subtitle-kind code.
	/// </summary>
	public string GetHeaderCount()
	{
		return client.GetDataStream().GetSubtitle();
	}


	public void SetHeaderText(string value)
	{
		try
		{
			client.GetDataStream().SetSubtitle(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Subtitle-kind code of the data-stream object, decoded by GetEncoding.
	/// </summary>
	public int GetEncodingValue()
	{
		return client.GetDataStream().GetSubtitleKind();
	}


	/// <summary>
	/// Same 0 TEXT, 1 HTML, 2 XHTML table as GetBodyFormat, applied to the subtitle kind. For
	/// example, 0 returns "TEXT", and 5 throws.
	/// </summary>
	public string GetEncoding()
	{
		try
		{
			switch (GetEncodingValue())
			{
				case 0:
					return "TEXT";
				case 1:
					return "HTML";
				case 2:
					return "XHTML";
			}
			throw new PgpException("The Enum value '" + GetEncodingValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetEncodingValue(int value)
	{
		try
		{
			client.GetDataStream().SetSubtitleKind(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Mirror of GetEncoding: "xhtml" stores 2 through SetSubtitleKind, and null or an unknown name
	/// ends as CryptoException.
	/// </summary>
	public void SetEncoding(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "TEXT":
					SetEncodingValue(0);
					break;
				case "HTML":
					SetEncodingValue(1);
					break;
				case "XHTML":
					SetEncodingValue(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Returns the title text of the data-stream object; GetContentValue holds the title's kind
	/// code.
	/// </summary>
	public string GetMimeType()
	{
		return client.GetDataStream().GetTitle();
	}


	public void SetMimeType(string value)
	{
		try
		{
			client.GetDataStream().SetTitle(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Title-kind code of the data-stream object, decoded by GetContent with the same three-name
	/// table.
	/// </summary>
	public int GetContentValue()
	{
		return client.GetDataStream().GetTitleKind();
	}


	/// <summary>
	/// Turns the title-kind code into TEXT, HTML or XHTML, throwing on any other code.
	/// </summary>
	public string GetContent()
	{
		try
		{
			switch (GetContentValue())
			{
				case 0:
					return "TEXT";
				case 1:
					return "HTML";
				case 2:
					return "XHTML";
			}
			throw new PgpException("The Enum value '" + GetContentValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetContentValue(int value)
	{
		try
		{
			client.GetDataStream().SetTitleKind(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Parses TEXT, HTML or XHTML in any case and stores the code through SetTitleKind.
	/// </summary>
	public void SetContent(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "TEXT":
					SetContentValue(0);
					break;
				case "HTML":
					SetContentValue(1);
					break;
				case "XHTML":
					SetContentValue(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Updated value of the data-stream object, as a string; SetSubject writes it unparsed.
	/// </summary>
	public string GetSubject()
	{
		return client.GetDataStream().GetUpdated();
	}


	public void SetSubject(string value)
	{
		try
		{
			client.GetDataStream().SetUpdated(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Reports client.IsConnected(); it is not a stored flag and can change without a call to
	/// SetEnabled.
	/// </summary>
	public bool GetEnabled()
	{
		return client.IsConnected();
	}


	/// <summary>
	/// Passes the flag to client.ConnectInternal rather than storing it in this class, so calling
	/// it runs that client method each time.
	/// </summary>
	public void SetEnabled(bool value)
	{
		try
		{
			client.ConnectInternal(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the client's content type; SetAddress writes it.
	/// </summary>
	public string GetAddress()
	{
		return client.GetContentType();
	}


	public void SetAddress(string value)
	{
		try
		{
			client.SetContentType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Removes the cookie at index from the collection client.GetCookies() returns. Nothing is
	/// wrapped here, so whatever that collection throws for a bad index reaches the caller
	/// unchanged.
	/// </summary>
	public void RemoveCredentialAt(int index)
	{
		client.GetCookies().RemoveAt(index);
		return;
	}


	/// <summary>
	/// Empties the client's cookie collection; GetCredentialCount returns 0 afterwards.
	/// </summary>
	public void ClearCredentials()
	{
		client.GetCookies().Clear();
		return;
	}


	/// <summary>
	/// Adds a default-constructed Cookie; its fields are then reached by index through the
	/// credential methods below.
	/// </summary>
	public void AddCredential()
	{
		client.GetCookies().Add(new Cookie());
		return;
	}


	/// <summary>
	/// Adds a Cookie built from name and value, so a separate SetCredentialSecret and
	/// SetCredentialToken call is not needed.
	/// </summary>
	public void AddCredentialPair(string name, string value)
	{
		client.GetCookies().Add(new Cookie(name, value));
		return;
	}


	/// <summary>
	/// Number of cookies the client holds; valid indexes for the methods below run from 0 to this
	/// count minus one.
	/// </summary>
	public int GetCredentialCount()
	{
		return client.GetCookies().Count;
	}


	/// <summary>
	/// Each per-index method casts the element to Cookie, so an entry of another type throws
	/// InvalidCastException. This one returns the cookie's Domain().
	/// </summary>
	public string GetCredentialUser(int index)
	{
		return ((Cookie)client.GetCookies()[index]).Domain();
	}


	/// <summary>
	/// Returns the Expires() value of the cookie at index.
	/// </summary>
	public string GetCredentialDomain(int index)
	{
		return ((Cookie)client.GetCookies()[index]).Expires();
	}


	/// <summary>
	/// Returns the Name() of the cookie at index; SetCredentialSecret writes it.
	/// </summary>
	public string GetCredentialSecret(int index)
	{
		return ((Cookie)client.GetCookies()[index]).Name();
	}


	/// <summary>
	/// Renames the cookie at index through SetName; a PgpException it raises arrives as
	/// CryptoException.
	/// </summary>
	public void SetCredentialSecret(int index, string value)
	{
		try
		{
			((Cookie)client.GetCookies()[index]).SetName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the Path() of the cookie at index.
	/// </summary>
	public string GetCredentialRealm(int index)
	{
		return ((Cookie)client.GetCookies()[index]).Path();
	}


	/// <summary>
	/// Returns the Secure() flag of the cookie at index.
	/// </summary>
	public bool IsCredentialActive(int index)
	{
		return ((Cookie)client.GetCookies()[index]).Secure();
	}


	/// <summary>
	/// Returns the Value() of the cookie at index; SetCredentialToken writes it.
	/// </summary>
	public string GetCredentialToken(int index)
	{
		return ((Cookie)client.GetCookies()[index]).Value();
	}


	/// <summary>
	/// Replaces the value of the cookie at index through SetValue, wrapping PgpException.
	/// </summary>
	public void SetCredentialToken(int index, string value)
	{
		try
		{
			((Cookie)client.GetCookies()[index]).SetValue(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Removes the AtomEntry at index from the list client.CleanSession() returns. This and every
	/// index-based entry method below fetch that list again on each call.
	/// </summary>
	public void RemoveHeaderAt(int index)
	{
		client.CleanSession().RemoveAt(index);
		return;
	}


	/// <summary>
	/// Empties the entry list returned by CleanSession.
	/// </summary>
	public void ClearHeaders()
	{
		client.CleanSession().Clear();
		return;
	}


	/// <summary>
	/// Adds an empty AtomEntry. AddHeaderName, AddHeaderPair and AddHeaderTriple pass one, two or
	/// three strings to the matching AtomEntry constructor instead.
	/// </summary>
	public void AddHeader()
	{
		client.CleanSession().Add(new AtomEntry());
		return;
	}


	/// <summary>
	/// Adds an AtomEntry built from one string.
	/// </summary>
	public void AddHeaderName(string first)
	{
		client.CleanSession().Add(new AtomEntry(first));
		return;
	}


	public void AddHeaderPair(string first, string second)
	{
		client.CleanSession().Add(new AtomEntry(first, second));
		return;
	}


	public void AddHeaderTriple(string first, string second, string third)
	{
		client.CleanSession().Add(new AtomEntry(first, second, third));
		return;
	}


	/// <summary>
	/// Number of entries in the CleanSession list; indexes for the entry methods below run from 0
	/// to this count minus one.
	/// </summary>
	public int GetHeaderTotal()
	{
		return client.CleanSession().Count;
	}


	/// <summary>
	/// Each entry accessor casts the element to AtomEntry; this one returns its author email, and
	/// SetHeaderName writes it.
	/// </summary>
	public string GetHeaderName(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetAuthorEmail();
	}


	public void SetHeaderName(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetAuthorEmail(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetHeaderValue(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetAuthorName();
	}


	public void SetHeaderValue(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetAuthorName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetHeaderPrefix(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetAuthorUri();
	}


	public void SetHeaderPrefix(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetAuthorUri(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetHeaderSuffix(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetCategoryLabel();
	}


	public void SetHeaderSuffix(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetCategoryLabel(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetHeaderAlias(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetCategoryScheme();
	}


	public void SetHeaderAlias(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetCategoryScheme(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetHeaderRemark(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetCategoryTerm();
	}


	public void SetHeaderRemark(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetCategoryTerm(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetHeaderNote(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetContent();
	}


	public void SetHeaderNote(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetContent(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the entry's integer content type as stored; no name table is applied, unlike the
	/// text-kind switches on the data-stream object.
	/// </summary>
	public int GetHeaderOrder(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetContentType();
	}


	/// <summary>
	/// Stores an integer content type on the entry unchecked here; any PgpException from the entry
	/// is wrapped.
	/// </summary>
	public void SetHeaderOrder(int index, int value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetContentType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetHeaderGroup(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetContributorEmail();
	}


	public void SetHeaderGroup(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetContributorEmail(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetHeaderOwner(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetContributorName();
	}


	/// <summary>
	/// Setter paired with GetHeaderOwner; both address the contributor name of the entry at index.
	/// </summary>
	public void SetEntryContributorName(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetContributorName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryContributorUri(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetContributorUri();
	}


	public void SetEntryContributorUri(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetContributorUri(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryCopyright(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetCopyright();
	}


	public void SetEntryCopyright(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetCopyright(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryCreated(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetCreated();
	}


	public void SetEntryCreated(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetCreated(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the entry's XML text as produced by AtomEntry.GetXmlText.
	/// </summary>
	public string GetEntryXmlText(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetXmlText();
	}


	/// <summary>
	/// Hands value to the entry's LoadXml, so parsing happens in AtomEntry and a PgpException from
	/// it arrives here as CryptoException.
	/// </summary>
	public void LoadEntryXml(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).LoadXml(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryId(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetId();
	}


	public void SetEntryId(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetId(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryIssued(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetIssued();
	}


	public void SetEntryIssued(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetIssued(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryLinkHref(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetLinkHref();
	}


	public void SetEntryLinkHref(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetLinkHref(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryLinkHreflang(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetLinkHreflang();
	}


	public void SetEntryLinkHreflang(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetLinkHreflang(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryLinkLength(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetLinkLength();
	}


	public void SetEntryLinkLength(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetLinkLength(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryLinkRel(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetLinkRel();
	}


	public void SetEntryLinkRel(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetLinkRel(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryLinkTitle(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetLinkTitle();
	}


	public void SetEntryLinkTitle(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetLinkTitle(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryLinkType(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetLinkType();
	}


	public void SetEntryLinkType(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetLinkType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryModified(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetModified();
	}


	public void SetEntryModified(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetModified(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryPublished(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetPublished();
	}


	public void SetEntryPublished(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetPublished(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryRights(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetRights();
	}


	public void SetEntryRights(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetRights(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Raw rights-type code of the entry; unlike GetPartIndex, no name lookup is done for list
	/// entries.
	/// </summary>
	public int GetEntryRightsType(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetRightsType();
	}


	public void SetEntryRightsType(int index, int value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetRightsType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntrySource(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetSource();
	}


	public void SetEntrySource(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetSource(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntrySummary(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetSummary();
	}


	public void SetEntrySummary(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetSummary(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Raw summary-type code of the entry, returned without translation to a name.
	/// </summary>
	public int GetEntrySummaryType(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetSummaryType();
	}


	public void SetEntrySummaryType(int index, int value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetSummaryType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryTitle(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetTitle();
	}


	public void SetEntryTitle(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetTitle(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Raw title-type code of the entry; SetEntryTitleType stores a new code without range checks
	/// here.
	/// </summary>
	public int GetEntryTitleType(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetTitleType();
	}


	public void SetEntryTitleType(int index, int value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetTitleType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetEntryUpdated(int index)
	{
		return ((AtomEntry)client.CleanSession()[index]).GetUpdated();
	}


	public void SetEntryUpdated(int index, string value)
	{
		try
		{
			((AtomEntry)client.CleanSession()[index]).SetUpdated(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Passes null to the client's proxy settings so that no FirewallSettings object is set.
	/// </summary>
	public void ClearSecurityContext()
	{
		try
		{
			// The cast picks the SetProxySettings overload that takes FirewallSettings;
			// ClearCertificate passes null through the ProxySettings overload instead.
			client.SetProxySettings((FirewallSettings)null);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Installs a new default FirewallSettings through the same overload.
	/// </summary>
	public void ResetSecurityContext()
	{
		try
		{
			client.SetProxySettings(new FirewallSettings());
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Reads IsAutoDetect from the object client.GetProxySettings() returns. The security accessors
	/// below all go through that call each time.
	/// </summary>
	public bool IsSecurityEnabled()
	{
		return client.GetProxySettings().IsAutoDetect();
	}


	public void SetSecurityEnabled(bool value)
	{
		try
		{
			client.GetProxySettings().SetAutoDetect(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Firewall-type code from the GetProxySettings object, decoded by GetSecurityMode.
	/// </summary>
	public int GetSecurityModeValue()
	{
		return client.GetProxySettings().GetFirewallType();
	}


	/// <summary>
	/// Codes are 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5 and 10 SOCKS4A.
	/// </summary>
	public string GetSecurityMode()
	{
		try
		{
			// Because of the gap, 4 through 9 behave like any unknown code. For example, 4 throws
			// rather than returning a name.
			switch (GetSecurityModeValue())
			{
				case 0:
					return "NONE";
				case 1:
					return "TUNNEL";
				case 2:
					return "SOCKS4";
				case 3:
					return "SOCKS5";
				case 10:
					return "SOCKS4A";
			}
			// The message re-reads the code through GetSecurityModeValue before the catch wraps it
			// as CryptoException.
			throw new PgpException("The Enum value '" + GetSecurityModeValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetSecurityModeValue(int value)
	{
		try
		{
			client.GetProxySettings().SetFirewallType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Parses one of the five mode names in any case and stores its code through
	/// SetSecurityModeValue.
	/// </summary>
	public void SetSecurityMode(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "NONE":
					SetSecurityModeValue(0);
					break;
				case "TUNNEL":
					SetSecurityModeValue(1);
					break;
				case "SOCKS4":
					SetSecurityModeValue(2);
					break;
				case "SOCKS5":
					SetSecurityModeValue(3);
					break;
				// SOCKS4A is the one name whose code is not next in sequence: "socks4a" becomes
				// "SOCKS4A" and stores 10.
				case "SOCKS4A":
					SetSecurityModeValue(10);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public string GetSecurityHost()
	{
		return client.GetProxySettings().GetHost();
	}


	public void SetSecurityHost(string value)
	{
		try
		{
			client.GetProxySettings().SetHost(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the password held by the GetProxySettings object; SetSecurityUser writes it.
	/// </summary>
	public string GetSecurityUser()
	{
		return client.GetProxySettings().GetPassword();
	}


	public void SetSecurityUser(string value)
	{
		try
		{
			client.GetProxySettings().SetPassword(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public int GetSecurityPort()
	{
		return client.GetProxySettings().GetPort();
	}


	public void SetSecurityPort(int value)
	{
		try
		{
			client.GetProxySettings().SetPort(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the user held by the GetProxySettings object; SetSecurityPassword writes it.
	/// </summary>
	public string GetSecurityPassword()
	{
		return client.GetProxySettings().GetUser();
	}


	public void SetSecurityPassword(string value)
	{
		try
		{
			client.GetProxySettings().SetUser(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Redirect code held by the client; the constructor sets it to 0.
	/// </summary>
	public int GetRedirectValue()
	{
		return client.GetFollowRedirects();
	}


	/// <summary>
	/// Codes are 0 NEVER, 1 ALWAYS and 2 SAME_SCHEME, so a new instance reports "NEVER"; any other
	/// code ends as CryptoException.
	/// </summary>
	public string GetRedirect()
	{
		try
		{
			switch (GetRedirectValue())
			{
				case 0:
					return "NEVER";
				case 1:
					return "ALWAYS";
				case 2:
					return "SAME_SCHEME";
			}
			throw new PgpException("The Enum value '" + GetRedirectValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetRedirectValue(int value)
	{
		try
		{
			client.SetFollowRedirects(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Names must match including the underscore: "same_scheme" becomes "SAME_SCHEME" and stores 2,
	/// while "SAMESCHEME" falls to the default branch.
	/// </summary>
	public void SetRedirect(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "NEVER":
					SetRedirectValue(0);
					break;
				case "ALWAYS":
					SetRedirectValue(1);
					break;
				case "SAME_SCHEME":
					SetRedirectValue(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Reports client.IsIdle(); there is no setter, since the value comes from the client.
	/// </summary>
	public bool IsRedirectSecure()
	{
		return client.IsIdle();
	}


	/// <summary>
	/// If-modified-since value held by the client, as a string; SetRedirectTarget writes it
	/// unparsed.
	/// </summary>
	public string GetRedirectTarget()
	{
		return client.GetIfModifiedSince();
	}


	public void SetRedirectTarget(string value)
	{
		try
		{
			client.SetIfModifiedSince(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetFileName(), which the constructor starts as an empty string and
	/// SetRedirectHeader writes.
	/// </summary>
	public string GetRedirectHeader()
	{
		return client.GetFileName();
	}


	public void SetRedirectHeader(string value)
	{
		try
		{
			client.SetFileName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Local host value of the client; SetRedirectPath writes it.
	/// </summary>
	public string GetRedirectPath()
	{
		return client.GetLocalHost();
	}


	public void SetRedirectPath(string value)
	{
		try
		{
			client.SetLocalHost(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Removes the XmlNamespace at index from the list client.AttachCurrentThread() returns; that
	/// list is fetched again for each call in this group.
	/// </summary>
	public void RemoveProxyAt(int index)
	{
		client.AttachCurrentThread().RemoveAt(index);
		return;
	}


	public void ClearProxies()
	{
		client.AttachCurrentThread().Clear();
		return;
	}


	/// <summary>
	/// Adds a default XmlNamespace; its prefix and value can then be written by index.
	/// </summary>
	public void AddProxy()
	{
		client.AttachCurrentThread().Add(new XmlNamespace());
		return;
	}


	/// <summary>
	/// Adds an XmlNamespace built from prefix and value.
	/// </summary>
	public void AddProxyPair(string prefix, string value)
	{
		client.AttachCurrentThread().Add(new XmlNamespace(prefix, value));
		return;
	}


	/// <summary>
	/// Number of namespaces in the AttachCurrentThread list; valid indexes run from 0 to this count
	/// minus one.
	/// </summary>
	public int GetProxyCount()
	{
		return client.AttachCurrentThread().Count;
	}


	/// <summary>
	/// Casts the element to XmlNamespace and returns its prefix; GetProxyPort returns its value.
	/// </summary>
	public string GetProxyHost(int index)
	{
		return ((XmlNamespace)client.AttachCurrentThread()[index]).GetPrefix();
	}


	public void SetProxyHost(int index, string value)
	{
		try
		{
			((XmlNamespace)client.AttachCurrentThread()[index]).SetPrefix(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetProxyPort(int index)
	{
		return ((XmlNamespace)client.AttachCurrentThread()[index]).GetValue();
	}


	public void SetProxyPort(int index, string value)
	{
		try
		{
			((XmlNamespace)client.AttachCurrentThread()[index]).SetValue(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the client's other-headers text; SetProxyUser replaces it as a single string.
	/// </summary>
	public string GetProxyUser()
	{
		return client.GetOtherHeaders();
	}


	public void SetProxyUser(string value)
	{
		try
		{
			client.SetOtherHeaders(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Count of the list client.GetRequestHeaders() returns. This class only reads and edits its
	/// elements and has no methods to add or remove them.
	/// </summary>
	public int GetCertificateCount()
	{
		return client.GetRequestHeaders().Count;
	}


	/// <summary>
	/// Casts the element at index to TextAccumulator and returns its prefix; GetCertificateIssuer
	/// returns its content.
	/// </summary>
	public string GetCertificateSubject(int index)
	{
		return ((TextAccumulator)client.GetRequestHeaders()[index]).GetPrefix();
	}


	public void SetCertificateSubject(int index, string value)
	{
		try
		{
			((TextAccumulator)client.GetRequestHeaders()[index]).SetPrefix(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetCertificateIssuer(int index)
	{
		return ((TextAccumulator)client.GetRequestHeaders()[index]).GetContent();
	}


	public void SetCertificateIssuer(int index, string value)
	{
		try
		{
			((TextAccumulator)client.GetRequestHeaders()[index]).SetContent(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetPassword(), which the constructor starts as an empty string.
	/// </summary>
	public string GetCertificatePath()
	{
		return client.GetPassword();
	}


	public void SetCertificatePath(string value)
	{
		try
		{
			client.SetPassword(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Passes null to the client's proxy settings so that no ProxySettings object is set.
	/// </summary>
	public void ClearCertificate()
	{
		try
		{
			// The cast selects the ProxySettings overload of SetProxySettings rather than the
			// FirewallSettings one used by ClearSecurityContext.
			client.SetProxySettings((ProxySettings)null);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void ResetCertificate()
	{
		try
		{
			client.SetProxySettings(new ProxySettings());
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Replaces the proxy settings with a new ProxySettings built from host and port.
	/// </summary>
	public void SetCertificateWithPort(string host, int port)
	{
		try
		{
			client.SetProxySettings(new ProxySettings(host, port));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Replaces the proxy settings with a new ProxySettings that also carries user and password.
	/// </summary>
	public void SetCertificateDetails(string host, int port, string user, string password)
	{
		try
		{
			client.SetProxySettings(new ProxySettings(host, port, user, password));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Scheme-index code from the object client.GetProxySettings2() returns; the key-store
	/// accessors below all read and write that object.
	/// </summary>
	public int GetKeyStoreValue()
	{
		return client.GetProxySettings2().GetSchemeIndex();
	}


	/// <summary>
	/// Uses GetAuthType's names for 0 to 5 but has no case for 6, so a code of 6 throws here even
	/// though GetAuthType would return "OAUTH".
	/// </summary>
	public string GetKeyStore()
	{
		try
		{
			switch (GetKeyStoreValue())
			{
				case 0:
					return "BASIC";
				case 1:
					return "DIGEST";
				case 2:
					return "PROPRIETARY";
				case 3:
					return "NONE";
				case 4:
					return "NTLM";
				case 5:
					return "NEGOTIATE";
			}
			throw new PgpException("The Enum value '" + GetKeyStoreValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetKeyStoreValue(int value)
	{
		try
		{
			client.GetProxySettings2().SetSchemeIndex(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Accepts the same names as SetAuthType except OAUTH, which falls to the default branch and
	/// ends as CryptoException.
	/// </summary>
	public void SetKeyStore(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "BASIC":
					SetKeyStoreValue(0);
					break;
				case "DIGEST":
					SetKeyStoreValue(1);
					break;
				case "PROPRIETARY":
					SetKeyStoreValue(2);
					break;
				case "NONE":
					SetKeyStoreValue(3);
					break;
				case "NTLM":
					SetKeyStoreValue(4);
					break;
				case "NEGOTIATE":
					SetKeyStoreValue(5);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Auto-detect flag of the GetProxySettings2 object, distinct from the one IsSecurityEnabled
	/// reads from GetProxySettings.
	/// </summary>
	public bool IsKeyStoreEnabled()
	{
		return client.GetProxySettings2().IsAutoDetect();
	}


	public void SetKeyStoreEnabled(bool value)
	{
		try
		{
			client.GetProxySettings2().SetAutoDetect(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetKeyStorePath()
	{
		return client.GetProxySettings2().GetPassword();
	}


	public void SetKeyStorePath(string value)
	{
		try
		{
			client.GetProxySettings2().SetPassword(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Integer port of the GetProxySettings2 object; SetKeyStoreFormatValue stores a new one.
	/// </summary>
	public int GetKeyStoreFormatValue()
	{
		return client.GetProxySettings2().GetPort();
	}


	public void SetKeyStoreFormatValue(int value)
	{
		try
		{
			client.GetProxySettings2().SetPort(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetKeyStoreSecret()
	{
		return client.GetProxySettings2().GetHost();
	}


	public void SetKeyStoreSecret(string value)
	{
		try
		{
			client.GetProxySettings2().SetHost(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Auth-type code of the GetProxySettings2 object, decoded by GetKeyStoreLocation.
	/// </summary>
	public int GetKeyStoreLocationValue()
	{
		return client.GetProxySettings2().GetAuthType();
	}


	/// <summary>
	/// Codes are 0 AUTOMATIC, 1 ALWAYS, 2 NEVER and 3 TUNNEL; a code of 4 or more throws.
	/// </summary>
	public string GetKeyStoreLocation()
	{
		try
		{
			switch (GetKeyStoreLocationValue())
			{
				case 0:
					return "AUTOMATIC";
				case 1:
					return "ALWAYS";
				case 2:
					return "NEVER";
				case 3:
					return "TUNNEL";
			}
			throw new PgpException("The Enum value '" + GetKeyStoreLocationValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetKeyStoreLocationValue(int value)
	{
		try
		{
			client.GetProxySettings2().SetAuthType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// For example, "tunnel" stores 3. ALWAYS and NEVER here map to 1 and 2, not to the redirect
	/// table's codes.
	/// </summary>
	public void SetKeyStoreLocation(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "AUTOMATIC":
					SetKeyStoreLocationValue(0);
					break;
				case "ALWAYS":
					SetKeyStoreLocationValue(1);
					break;
				case "NEVER":
					SetKeyStoreLocationValue(2);
					break;
				case "TUNNEL":
					SetKeyStoreLocationValue(3);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public string GetKeyStoreAlias()
	{
		return client.GetProxySettings2().GetUserName();
	}


	public void SetKeyStoreAlias(string value)
	{
		try
		{
			client.GetProxySettings2().SetUserName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Referer value held by the client; SetKeyStoreHost writes it.
	/// </summary>
	public string GetKeyStoreHost()
	{
		return client.GetReferer();
	}


	public void SetKeyStoreHost(string value)
	{
		try
		{
			client.SetReferer(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetDelay(), a string; SetKeyStoreName writes the matching value through
	/// ParseIntLenient.
	/// </summary>
	public string GetKeyStoreName()
	{
		return client.GetDelay();
	}


	/// <summary>
	/// Passes the text to client.ParseIntLenient, the same call the constructor makes with an empty
	/// string.
	/// </summary>
	public void SetKeyStoreName(string value)
	{
		try
		{
			client.ParseIntLenient(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Empties the accepted-certificate slot by passing null. ResetKeyBlob and the SetKeyBlob
	/// constructor methods below each install a new CertificateManager2 instead.
	/// </summary>
	public void ClearKeyBlob()
	{
		try
		{
			client.SetAcceptedServerCertificate(null);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Installs an empty CertificateManager2 as the accepted certificate.
	/// </summary>
	public void ResetKeyBlob()
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2());
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Builds the accepted certificate from a single encoded string.
	/// </summary>
	public void SetKeyBlobText(string encoded)
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2(encoded));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Clones encoded before building the CertificateManager2, so later changes to the caller's
	/// array do not reach it. A null array is passed on as null because Clone is skipped.
	/// </summary>
	public void SetKeyBlobBytes(byte[] encoded)
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2((byte[])((encoded == null) ? (null) : (encoded.Clone()))));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Builds the accepted certificate from a store type, a store given as a string, its password
	/// and a subject.
	/// </summary>
	public void SetKeyBlobFile(int storeType, string store, string storePassword, string subject)
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetKeyBlobFileSecret(int storeType, string store, string storePassword, string subject, string options)
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, options));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Same as SetKeyBlobFile but with the certificate supplied as bytes, which are cloned first.
	/// </summary>
	public void SetKeyBlobBytesFormat(int storeType, string store, string storePassword, byte[] encoded)
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2(storeType, store, storePassword, (byte[])((encoded == null) ? (null) : (encoded.Clone()))));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetKeyBlobBytesName(int storeType, byte[] store, string storePassword, string subject)
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2(storeType, (byte[])((store == null) ? (null) : (store.Clone())), storePassword, subject));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetKeyBlobBytesSecret(int storeType, byte[] store, string storePassword, string subject, string options)
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2(storeType, (byte[])((store == null) ? (null) : (store.Clone())), storePassword, subject, options));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Both byte arrays, the store and the encoded certificate, are cloned separately, each
	/// null-checked so a null stays null.
	/// </summary>
	public void SetKeyBlobBytesPair(int storeType, byte[] store, string storePassword, byte[] encoded)
	{
		try
		{
			client.SetAcceptedServerCertificate(new CertificateManager2(storeType, (byte[])((store == null) ? (null) : (store.Clone())), storePassword, (byte[])((encoded == null) ? (null) : (encoded.Clone()))));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns GetNotAfter of the accepted certificate. The getters below call
	/// client.GetAcceptedServerCertificate() each time and use whatever object it returns.
	/// </summary>
	public string GetKeyBlobText()
	{
		return client.GetAcceptedServerCertificate().GetNotAfter();
	}


	public byte[] GetKeyBlobBytes()
	{
		return client.GetAcceptedServerCertificate().GetPublicBytes();
	}


	/// <summary>
	/// Edits the current accepted certificate in place through SetKeyData, with a clone of value,
	/// rather than replacing the object as the SetKeyBlob constructor methods do.
	/// </summary>
	public void SetKeyBlobRaw(byte[] value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetKeyData((byte[])((value == null) ? (null) : (value.Clone())));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Sets key data from part of data through StringHelper.CopyRange; no range checks are made in
	/// this method.
	/// </summary>
	public void SetKeyBlobSegment(byte[] data, int offset, int length)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Decodes value with StringHelper.Decode and sets the resulting bytes as key data; a decode
	/// failure raised as PgpException ends as CryptoException.
	/// </summary>
	public void SetKeyBlobEncoded(string value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetKeyData(StringHelper.Decode(value));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetKeyBlobFormat()
	{
		return client.GetAcceptedServerCertificate().GetNotBefore();
	}


	public string GetKeyBlobSubject()
	{
		return client.GetAcceptedServerCertificate().GetExtKeyUsage();
	}


	public void SetKeyBlobPath(string value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetExtKeyUsage(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetKeyBlobIssuer()
	{
		return client.GetAcceptedServerCertificate().GetMd5Fingerprint();
	}


	public string GetKeyBlobSerial()
	{
		return client.GetAcceptedServerCertificate().GetCommonName();
	}


	public string GetKeyBlobThumbprint()
	{
		return client.GetAcceptedServerCertificate().GetPrivateKeyExport();
	}


	/// <summary>
	/// Returns HasPrivateKey of the accepted certificate.
	/// </summary>
	public bool IsKeyBlobValid()
	{
		return client.GetAcceptedServerCertificate().HasPrivateKey();
	}


	public string GetKeyBlobAlgorithm()
	{
		return client.GetAcceptedServerCertificate().GetPrivateKeyInfo();
	}


	public string GetKeyBlobCurve()
	{
		return client.GetAcceptedServerCertificate().GetPrivateKeyExportXml();
	}


	public string GetKeyBlobPublic()
	{
		return client.GetAcceptedServerCertificate().GetKeyAlgorithmName();
	}


	public void SetKeyBlobPublic(string value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetStorePasswordIfOpen(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the integer GetVersion of the accepted certificate.
	/// </summary>
	public int GetKeyBlobBits()
	{
		return client.GetAcceptedServerCertificate().GetVersion();
	}


	public string GetKeyBlobUsage()
	{
		return client.GetAcceptedServerCertificate().GetSerialNumber();
	}


	public string GetKeyBlobPolicy()
	{
		return client.GetAcceptedServerCertificate().GetSignature();
	}


	/// <summary>
	/// Returns GetCertData of the accepted certificate; the three setters below replace it from a
	/// cloned array, a slice or a decoded string.
	/// </summary>
	public byte[] GetKeyBlobData()
	{
		return client.GetAcceptedServerCertificate().GetCertData();
	}


	/// <summary>
	/// Clones value before SetCertData, so the caller can reuse its array afterwards.
	/// </summary>
	public void SetKeyBlobData(byte[] value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetCertData((byte[])((value == null) ? (null) : (value.Clone())));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetKeyBlobDataSegment(byte[] data, int offset, int length)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public void SetKeyBlobDataEncoded(string value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetCertData(StringHelper.Decode(value));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetKeyBlobComment()
	{
		return client.GetAcceptedServerCertificate().GetStorePassword();
	}


	public void SetKeyBlobComment(string value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetStorePassword(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Store-type code of the accepted certificate, decoded by GetKeyType.
	/// </summary>
	public int GetKeyTypeValue()
	{
		return client.GetAcceptedServerCertificate().GetStoreType();
	}


	/// <summary>
	/// Store-type names run 0 to 22 in sequence, plus 99 for AUTO. For example, 14 returns
	/// "PPKFILE".
	/// </summary>
	public string GetKeyType()
	{
		try
		{
			switch (GetKeyTypeValue())
			{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				// 99 is the only code outside the sequence, so 23 through 98 all throw as unknown
				// codes.
				case 99:
					return "AUTO";
			}
			throw new PgpException("The Enum value '" + GetKeyTypeValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetKeyTypeValue(int value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetStoreType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Reverse of GetKeyType. Each name maps back to the code GetKeyType returns for it, such as
	/// "jwkblob" to 19, and the public-key and private-key copies below use the same table.
	/// </summary>
	public void SetKeyType(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "USER":
					SetKeyTypeValue(0);
					break;
				case "MACHINE":
					SetKeyTypeValue(1);
					break;
				case "PFXFILE":
					SetKeyTypeValue(2);
					break;
				case "PFXBLOB":
					SetKeyTypeValue(3);
					break;
				case "JKSFILE":
					SetKeyTypeValue(4);
					break;
				case "JKSBLOB":
					SetKeyTypeValue(5);
					break;
				case "PEMKEY_FILE":
					SetKeyTypeValue(6);
					break;
				case "PEMKEY_BLOB":
					SetKeyTypeValue(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetKeyTypeValue(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetKeyTypeValue(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetKeyTypeValue(10);
					break;
				case "P7BFILE":
					SetKeyTypeValue(11);
					break;
				case "P7BBLOB":
					SetKeyTypeValue(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetKeyTypeValue(13);
					break;
				case "PPKFILE":
					SetKeyTypeValue(14);
					break;
				case "PPKBLOB":
					SetKeyTypeValue(15);
					break;
				case "XMLFILE":
					SetKeyTypeValue(16);
					break;
				case "XMLBLOB":
					SetKeyTypeValue(17);
					break;
				case "JWKFILE":
					SetKeyTypeValue(18);
					break;
				case "JWKBLOB":
					SetKeyTypeValue(19);
					break;
				case "SECURITY_KEY":
					SetKeyTypeValue(20);
					break;
				case "BCFKSFILE":
					SetKeyTypeValue(21);
					break;
				case "BCFKSBLOB":
					SetKeyTypeValue(22);
					break;
				// "auto" in any case stores 99, the value GetKeyType maps back to "AUTO".
				case "AUTO":
					SetKeyTypeValue(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	/// <summary>
	/// Returns GetSubjectNameText of the accepted certificate; SetKeyFormat writes through
	/// SetKeyAlias.
	/// </summary>
	public string GetKeyFormat()
	{
		return client.GetAcceptedServerCertificate().GetSubjectNameText();
	}


	public void SetKeyFormat(string value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetKeyAlias(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetKeyOwner()
	{
		return client.GetAcceptedServerCertificate().GetSubjectAltNames();
	}


	public string GetKeyGroup()
	{
		return client.GetAcceptedServerCertificate().GetSubjectKeyHash();
	}


	public string GetKeyAlias()
	{
		return client.GetAcceptedServerCertificate().GetSubjectText();
	}


	public string GetKeyRemark()
	{
		return client.GetAcceptedServerCertificate().GetIssuerHash();
	}


	public string GetKeyNote()
	{
		return client.GetAcceptedServerCertificate().GetKeyUsageName();
	}


	public void SetKeyNote(string value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetKeyUsageName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Integer key-usage flags of the accepted certificate, returned as stored with no decoding.
	/// </summary>
	public int GetKeyOrder()
	{
		return client.GetAcceptedServerCertificate().GetKeyUsageFlags();
	}


	public void SetKeyOrder(int value)
	{
		try
		{
			client.GetAcceptedServerCertificate().SetKeyUsageFlags(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetKeyPath()
	{
		return client.GetAcceptedServerCertificate().GetSignatureAlgorithm();
	}


	/// <summary>
	/// Empties the server-certificate slot, which is separate from the accepted-certificate slot
	/// the KeyBlob methods use.
	/// </summary>
	public void ClearPublicKey()
	{
		try
		{
			client.SetServerCertificate(null);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Installs an empty CertificateManager2 as the server certificate; the SetPublicKey
	/// constructor methods below build it from their arguments instead.
	/// </summary>
	public void ResetPublicKey()
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2());
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyText(string encoded)
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2(encoded));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Clones encoded before building the server certificate, and a null array is passed on as
	/// null.
	/// </summary>
	public void SetPublicKeyBytes(byte[] encoded)
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2((byte[])((encoded == null) ? (null) : (encoded.Clone()))));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyFile(int storeType, string store, string storePassword, string subject)
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyFileSecret(int storeType, string store, string storePassword, string subject, string options)
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, options));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyBytesFormat(int storeType, string store, string storePassword, byte[] encoded)
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, (byte[])((encoded == null) ? (null) : (encoded.Clone()))));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyBytesName(int storeType, byte[] store, string storePassword, string subject)
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2(storeType, (byte[])((store == null) ? (null) : (store.Clone())), storePassword, subject));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyBytesSecret(int storeType, byte[] store, string storePassword, string subject, string options)
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2(storeType, (byte[])((store == null) ? (null) : (store.Clone())), storePassword, subject, options));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyBytesPair(int storeType, byte[] store, string storePassword, byte[] encoded)
	{
		try
		{
			client.SetServerCertificate(new CertificateManager2(storeType, (byte[])((store == null) ? (null) : (store.Clone())), storePassword, (byte[])((encoded == null) ? (null) : (encoded.Clone()))));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPublicKeyText()
	{
		return client.GetServerCertificate().GetNotAfter();
	}


	public byte[] GetPublicKeyBytes()
	{
		return client.GetServerCertificate().GetPublicBytes();
	}


	/// <summary>
	/// Edits the current server certificate's key data in place with a clone of value, without
	/// replacing the object.
	/// </summary>
	public void SetPublicKeyRaw(byte[] value)
	{
		try
		{
			client.GetServerCertificate().SetKeyData((byte[])((value == null) ? (null) : (value.Clone())));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeySegment(byte[] data, int offset, int length)
	{
		try
		{
			client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public void SetPublicKeyEncoded(string value)
	{
		try
		{
			client.GetServerCertificate().SetKeyData(StringHelper.Decode(value));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPublicKeyFormat()
	{
		return client.GetServerCertificate().GetNotBefore();
	}


	public string GetPublicKeySubject()
	{
		return client.GetServerCertificate().GetExtKeyUsage();
	}


	public void SetPublicKeyPath(string value)
	{
		try
		{
			client.GetServerCertificate().SetExtKeyUsage(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPublicKeyIssuer()
	{
		return client.GetServerCertificate().GetMd5Fingerprint();
	}


	public string GetPublicKeySerial()
	{
		return client.GetServerCertificate().GetCommonName();
	}


	public string GetPublicKeyThumbprint()
	{
		return client.GetServerCertificate().GetPrivateKeyExport();
	}


	public bool IsPublicKeyValid()
	{
		return client.GetServerCertificate().HasPrivateKey();
	}


	public string GetPublicKeyAlgorithm()
	{
		return client.GetServerCertificate().GetPrivateKeyInfo();
	}


	public string GetPublicKeyCurve()
	{
		return client.GetServerCertificate().GetPrivateKeyExportXml();
	}


	public string GetPublicKeyPublic()
	{
		return client.GetServerCertificate().GetKeyAlgorithmName();
	}


	public void SetPublicKeyPublicText(string value)
	{
		try
		{
			client.GetServerCertificate().SetStorePasswordIfOpen(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public int GetPublicKeyBits()
	{
		return client.GetServerCertificate().GetVersion();
	}


	public string GetPublicKeyUsage()
	{
		return client.GetServerCertificate().GetSerialNumber();
	}


	public string GetPublicKeyPolicy()
	{
		return client.GetServerCertificate().GetSignature();
	}


	public byte[] GetPublicKeyData()
	{
		return client.GetServerCertificate().GetCertData();
	}


	public void SetPublicKeyDataBytes(byte[] value)
	{
		try
		{
			client.GetServerCertificate().SetCertData((byte[])((value == null) ? (null) : (value.Clone())));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyDataSegment(byte[] data, int offset, int length)
	{
		try
		{
			client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public void SetPublicKeyDataEncoded(string value)
	{
		try
		{
			client.GetServerCertificate().SetCertData(StringHelper.Decode(value));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPublicKeyComment()
	{
		return client.GetServerCertificate().GetStorePassword();
	}


	public void SetPublicKeyComment(string value)
	{
		try
		{
			client.GetServerCertificate().SetStorePassword(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Store-type code of the server certificate, decoded by GetPublicKeyType.
	/// </summary>
	public int GetPublicKeyTypeValue()
	{
		return client.GetServerCertificate().GetStoreType();
	}


	/// <summary>
	/// Same table as GetKeyType: 0 to 22 in sequence and 99 for AUTO. For example, 8 returns
	/// "PUBLIC_KEY_FILE".
	/// </summary>
	public string GetPublicKeyType()
	{
		try
		{
			switch (GetPublicKeyTypeValue())
			{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				case 99:
					return "AUTO";
			}
			throw new PgpException("The Enum value '" + GetPublicKeyTypeValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPublicKeyTypeValue(int value)
	{
		try
		{
			client.GetServerCertificate().SetStoreType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Same name-to-code table as SetKeyType, writing to the server certificate; "pfxfile" stores
	/// 2.
	/// </summary>
	public void SetPublicKeyTypeName(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "USER":
					SetPublicKeyTypeValue(0);
					break;
				case "MACHINE":
					SetPublicKeyTypeValue(1);
					break;
				case "PFXFILE":
					SetPublicKeyTypeValue(2);
					break;
				case "PFXBLOB":
					SetPublicKeyTypeValue(3);
					break;
				case "JKSFILE":
					SetPublicKeyTypeValue(4);
					break;
				case "JKSBLOB":
					SetPublicKeyTypeValue(5);
					break;
				case "PEMKEY_FILE":
					SetPublicKeyTypeValue(6);
					break;
				case "PEMKEY_BLOB":
					SetPublicKeyTypeValue(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetPublicKeyTypeValue(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetPublicKeyTypeValue(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetPublicKeyTypeValue(10);
					break;
				case "P7BFILE":
					SetPublicKeyTypeValue(11);
					break;
				case "P7BBLOB":
					SetPublicKeyTypeValue(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetPublicKeyTypeValue(13);
					break;
				case "PPKFILE":
					SetPublicKeyTypeValue(14);
					break;
				case "PPKBLOB":
					SetPublicKeyTypeValue(15);
					break;
				case "XMLFILE":
					SetPublicKeyTypeValue(16);
					break;
				case "XMLBLOB":
					SetPublicKeyTypeValue(17);
					break;
				case "JWKFILE":
					SetPublicKeyTypeValue(18);
					break;
				case "JWKBLOB":
					SetPublicKeyTypeValue(19);
					break;
				case "SECURITY_KEY":
					SetPublicKeyTypeValue(20);
					break;
				case "BCFKSFILE":
					SetPublicKeyTypeValue(21);
					break;
				case "BCFKSBLOB":
					SetPublicKeyTypeValue(22);
					break;
				case "AUTO":
					SetPublicKeyTypeValue(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public string GetPublicKeyFormatName()
	{
		return client.GetServerCertificate().GetSubjectNameText();
	}


	public void SetPublicKeyFormatName(string value)
	{
		try
		{
			client.GetServerCertificate().SetKeyAlias(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPublicKeyOwner()
	{
		return client.GetServerCertificate().GetSubjectAltNames();
	}


	public string GetPublicKeyGroup()
	{
		return client.GetServerCertificate().GetSubjectKeyHash();
	}


	public string GetPublicKeyAliasName()
	{
		return client.GetServerCertificate().GetSubjectText();
	}


	public string GetPublicKeyRemarkName()
	{
		return client.GetServerCertificate().GetIssuerHash();
	}


	public string GetPublicKeyNoteName()
	{
		return client.GetServerCertificate().GetKeyUsageName();
	}


	public void SetPublicKeyNoteName(string value)
	{
		try
		{
			client.GetServerCertificate().SetKeyUsageName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public int GetPublicKeyOrderValue()
	{
		return client.GetServerCertificate().GetKeyUsageFlags();
	}


	public void SetPublicKeyOrderValue(int value)
	{
		try
		{
			client.GetServerCertificate().SetKeyUsageFlags(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPublicKeyPathName()
	{
		return client.GetServerCertificate().GetSignatureAlgorithm();
	}


	/// <summary>
	/// The remote certificate has no Clear, Reset or replace methods here. Every PrivateKey method
	/// reads or edits the object client.GetRemoteCertificate() returns.
	/// </summary>
	public string GetPrivateKeyText()
	{
		return client.GetRemoteCertificate().GetNotAfter();
	}


	public byte[] GetPrivateKeyBytes()
	{
		return client.GetRemoteCertificate().GetPublicBytes();
	}


	/// <summary>
	/// Sets the remote certificate's key data from a clone of value, so later edits to the caller's
	/// array do not reach it.
	/// </summary>
	public void SetPrivateKeyRaw(byte[] value)
	{
		try
		{
			client.GetRemoteCertificate().SetKeyData((byte[])((value == null) ? (null) : (value.Clone())));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPrivateKeySegment(byte[] data, int offset, int length)
	{
		try
		{
			client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public void SetPrivateKeyEncoded(string value)
	{
		try
		{
			client.GetRemoteCertificate().SetKeyData(StringHelper.Decode(value));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPrivateKeyFormat()
	{
		return client.GetRemoteCertificate().GetNotBefore();
	}


	public string GetPrivateKeySubject()
	{
		return client.GetRemoteCertificate().GetExtKeyUsage();
	}


	public void SetPrivateKeyPath(string value)
	{
		try
		{
			client.GetRemoteCertificate().SetExtKeyUsage(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPrivateKeyIssuer()
	{
		return client.GetRemoteCertificate().GetMd5Fingerprint();
	}


	public string GetPrivateKeySerial()
	{
		return client.GetRemoteCertificate().GetCommonName();
	}


	public string GetPrivateKeyThumbprint()
	{
		return client.GetRemoteCertificate().GetPrivateKeyExport();
	}


	/// <summary>
	/// Returns HasPrivateKey of the remote certificate.
	/// </summary>
	public bool IsPrivateKeyValid()
	{
		return client.GetRemoteCertificate().HasPrivateKey();
	}


	public string GetPrivateKeyAlgorithm()
	{
		return client.GetRemoteCertificate().GetPrivateKeyInfo();
	}


	public string GetPrivateKeyCurve()
	{
		return client.GetRemoteCertificate().GetPrivateKeyExportXml();
	}


	public string GetPrivateKeyPublic()
	{
		return client.GetRemoteCertificate().GetKeyAlgorithmName();
	}


	public void SetPrivateKeyPublicText(string value)
	{
		try
		{
			client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public int GetPrivateKeyBits()
	{
		return client.GetRemoteCertificate().GetVersion();
	}


	public string GetPrivateKeyUsage()
	{
		return client.GetRemoteCertificate().GetSerialNumber();
	}


	public string GetPrivateKeyPolicy()
	{
		return client.GetRemoteCertificate().GetSignature();
	}


	public byte[] GetPrivateKeyData()
	{
		return client.GetRemoteCertificate().GetCertData();
	}


	public void SetPrivateKeyDataBytes(byte[] value)
	{
		try
		{
			client.GetRemoteCertificate().SetCertData((byte[])((value == null) ? (null) : (value.Clone())));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPrivateKeyDataSegment(byte[] data, int offset, int length)
	{
		try
		{
			client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public void SetPrivateKeyDataEncoded(string value)
	{
		try
		{
			client.GetRemoteCertificate().SetCertData(StringHelper.Decode(value));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPrivateKeyComment()
	{
		return client.GetRemoteCertificate().GetStorePassword();
	}


	public void SetPrivateKeyComment(string value)
	{
		try
		{
			client.GetRemoteCertificate().SetStorePassword(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Store-type code of the remote certificate, decoded by GetPrivateKeyType.
	/// </summary>
	public int GetPrivateKeyTypeValue()
	{
		return client.GetRemoteCertificate().GetStoreType();
	}


	/// <summary>
	/// Same 0 to 22 plus 99 table as GetKeyType, applied to the remote certificate; for example, 3
	/// returns "PFXBLOB".
	/// </summary>
	public string GetPrivateKeyType()
	{
		try
		{
			switch (GetPrivateKeyTypeValue())
			{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				case 99:
					return "AUTO";
			}
			throw new PgpException("The Enum value '" + GetPrivateKeyTypeValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPrivateKeyTypeValue(int value)
	{
		try
		{
			client.GetRemoteCertificate().SetStoreType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Same name-to-code table as SetKeyType, writing to the remote certificate; "security_key"
	/// stores 20.
	/// </summary>
	public void SetPrivateKeyTypeName(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "USER":
					SetPrivateKeyTypeValue(0);
					break;
				case "MACHINE":
					SetPrivateKeyTypeValue(1);
					break;
				case "PFXFILE":
					SetPrivateKeyTypeValue(2);
					break;
				case "PFXBLOB":
					SetPrivateKeyTypeValue(3);
					break;
				case "JKSFILE":
					SetPrivateKeyTypeValue(4);
					break;
				case "JKSBLOB":
					SetPrivateKeyTypeValue(5);
					break;
				case "PEMKEY_FILE":
					SetPrivateKeyTypeValue(6);
					break;
				case "PEMKEY_BLOB":
					SetPrivateKeyTypeValue(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetPrivateKeyTypeValue(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetPrivateKeyTypeValue(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetPrivateKeyTypeValue(10);
					break;
				case "P7BFILE":
					SetPrivateKeyTypeValue(11);
					break;
				case "P7BBLOB":
					SetPrivateKeyTypeValue(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetPrivateKeyTypeValue(13);
					break;
				case "PPKFILE":
					SetPrivateKeyTypeValue(14);
					break;
				case "PPKBLOB":
					SetPrivateKeyTypeValue(15);
					break;
				case "XMLFILE":
					SetPrivateKeyTypeValue(16);
					break;
				case "XMLBLOB":
					SetPrivateKeyTypeValue(17);
					break;
				case "JWKFILE":
					SetPrivateKeyTypeValue(18);
					break;
				case "JWKBLOB":
					SetPrivateKeyTypeValue(19);
					break;
				case "SECURITY_KEY":
					SetPrivateKeyTypeValue(20);
					break;
				case "BCFKSFILE":
					SetPrivateKeyTypeValue(21);
					break;
				case "BCFKSBLOB":
					SetPrivateKeyTypeValue(22);
					break;
				case "AUTO":
					SetPrivateKeyTypeValue(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public string GetPrivateKeyFormatName()
	{
		return client.GetRemoteCertificate().GetSubjectNameText();
	}


	public void SetPrivateKeyFormatName(string value)
	{
		try
		{
			client.GetRemoteCertificate().SetKeyAlias(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPrivateKeyOwner()
	{
		return client.GetRemoteCertificate().GetSubjectAltNames();
	}


	public string GetPrivateKeyGroup()
	{
		return client.GetRemoteCertificate().GetSubjectKeyHash();
	}


	public string GetPrivateKeyAliasName()
	{
		return client.GetRemoteCertificate().GetSubjectText();
	}


	public string GetPrivateKeyRemarkName()
	{
		return client.GetRemoteCertificate().GetIssuerHash();
	}


	public string GetPrivateKeyNoteName()
	{
		return client.GetRemoteCertificate().GetKeyUsageName();
	}


	public void SetPrivateKeyNoteName(string value)
	{
		try
		{
			client.GetRemoteCertificate().SetKeyUsageName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public int GetPrivateKeyOrderValue()
	{
		return client.GetRemoteCertificate().GetKeyUsageFlags();
	}


	public void SetPrivateKeyOrderValue(int value)
	{
		try
		{
			client.GetRemoteCertificate().SetKeyUsageFlags(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPrivateKeyPathName()
	{
		return client.GetRemoteCertificate().GetSignatureAlgorithm();
	}


	/// <summary>
	/// Timeout value of the client; the constructor starts it at 60.
	/// </summary>
	public int GetTimeoutValue()
	{
		return client.GetTimeoutSeconds();
	}


	/// <summary>
	/// Stores a new timeout through client.SetTimeoutSeconds; this method makes no range check.
	/// </summary>
	public void SetTimeoutValue(int value)
	{
		try
		{
			client.SetTimeoutSeconds(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetResponseBytes(); there is no setter, since the content comes from the
	/// client.
	/// </summary>
	public byte[] GetBufferBytes()
	{
		return client.GetResponseBytes();
	}


	/// <summary>
	/// Transfer limit as a long; the constructor starts it at 0.
	/// </summary>
	public long GetBufferLength()
	{
		return client.GetTransferLimit();
	}


	/// <summary>
	/// Stores a new transfer limit through client.SetTransferLimit, wrapping PgpException.
	/// </summary>
	public void SetBufferLength(long value)
	{
		try
		{
			client.SetTransferLimit(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetResponseHeaders() as a single string.
	/// </summary>
	public string GetBufferText()
	{
		return client.GetResponseHeaders();
	}


	/// <summary>
	/// Passes null to client.SetCurrentEntry, leaving no current entry.
	/// </summary>
	public void ClearPart()
	{
		try
		{
			client.SetCurrentEntry(null);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Sets a new empty AtomEntry as the client's current entry.
	/// </summary>
	public void ResetPart()
	{
		try
		{
			client.SetCurrentEntry(new AtomEntry());
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Sets a new AtomEntry built from first as the current entry.
	/// </summary>
	public void SetPartName(string first)
	{
		try
		{
			client.SetCurrentEntry(new AtomEntry(first));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Replaces the current entry with a new AtomEntry(first, second) rather than adding to a list,
	/// unlike AddHeaderPair.
	/// </summary>
	public void AddPartPair(string first, string second)
	{
		try
		{
			client.SetCurrentEntry(new AtomEntry(first, second));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Replaces the current entry with a three-argument AtomEntry, discarding any earlier one.
	/// </summary>
	public void AddPartTriple(string first, string second, string third)
	{
		try
		{
			client.SetCurrentEntry(new AtomEntry(first, second, third));
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// The Part getters and setters below all reach their values through
	/// client.GetAbsoluteTimeout(), while ClearPart, ResetPart and SetPartName go through
	/// client.SetCurrentEntry. This one returns the author email.
	/// </summary>
	public string GetPartName()
	{
		return client.GetAbsoluteTimeout().GetAuthorEmail();
	}


	/// <summary>
	/// Writes the author email of the GetAbsoluteTimeout object; GetPartName reads it back.
	/// </summary>
	public void SetPartValue(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetAuthorEmail(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartType()
	{
		return client.GetAbsoluteTimeout().GetAuthorName();
	}


	public void SetPartType(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetAuthorName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartFormat()
	{
		return client.GetAbsoluteTimeout().GetAuthorUri();
	}


	public void SetPartFormat(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetAuthorUri(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartEncoding()
	{
		return client.GetAbsoluteTimeout().GetCategoryLabel();
	}


	public void SetPartEncoding(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetCategoryLabel(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartCharset()
	{
		return client.GetAbsoluteTimeout().GetCategoryScheme();
	}


	public void SetPartCharset(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetCategoryScheme(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartMime()
	{
		return client.GetAbsoluteTimeout().GetCategoryTerm();
	}


	public void SetPartMime(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetCategoryTerm(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartFileName()
	{
		return client.GetAbsoluteTimeout().GetContent();
	}


	public void SetPartFileName(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetContent(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Content-type code of the GetAbsoluteTimeout object, decoded by GetPartBodyFormat.
	/// </summary>
	public int GetPartBodyFormatValue()
	{
		return client.GetAbsoluteTimeout().GetContentType();
	}


	/// <summary>
	/// Uses the 0 TEXT, 1 HTML, 2 XHTML table; a code of 3 throws.
	/// </summary>
	public string GetPartBodyFormat()
	{
		try
		{
			switch (GetPartBodyFormatValue())
			{
				case 0:
					return "TEXT";
				case 1:
					return "HTML";
				case 2:
					return "XHTML";
			}
			throw new PgpException("The Enum value '" + GetPartBodyFormatValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPartBodyFormatValue(int value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetContentType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// "Text" stores 0 through SetContentType on the GetAbsoluteTimeout object; null or an unknown
	/// name ends as CryptoException.
	/// </summary>
	public void SetPartBodyFormat(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "TEXT":
					SetPartBodyFormatValue(0);
					break;
				case "HTML":
					SetPartBodyFormatValue(1);
					break;
				case "XHTML":
					SetPartBodyFormatValue(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public string GetPartTitle()
	{
		return client.GetAbsoluteTimeout().GetContributorEmail();
	}


	public void SetPartTitle(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetContributorEmail(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartNote()
	{
		return client.GetAbsoluteTimeout().GetContributorName();
	}


	public void SetPartNote(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetContributorName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartTag()
	{
		return client.GetAbsoluteTimeout().GetContributorUri();
	}


	public void SetPartTag(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetContributorUri(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartRemark()
	{
		return client.GetAbsoluteTimeout().GetCopyright();
	}


	public void SetPartRemark(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetCopyright(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartAlias()
	{
		return client.GetAbsoluteTimeout().GetCreated();
	}


	public void SetPartAlias(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetCreated(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns the XML text of the GetAbsoluteTimeout object.
	/// </summary>
	public string GetPartOwner()
	{
		return client.GetAbsoluteTimeout().GetXmlText();
	}


	/// <summary>
	/// Hands value to LoadXml on the GetAbsoluteTimeout object, so parsing happens there and a
	/// PgpException from it is wrapped.
	/// </summary>
	public void SetPartOwner(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().LoadXml(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartGroup()
	{
		return client.GetAbsoluteTimeout().GetId();
	}


	public void SetPartGroup(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetId(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartRegion()
	{
		return client.GetAbsoluteTimeout().GetIssued();
	}


	public void SetPartRegion(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetIssued(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartZone()
	{
		return client.GetAbsoluteTimeout().GetLinkHref();
	}


	public void SetPartZone(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetLinkHref(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartSection()
	{
		return client.GetAbsoluteTimeout().GetLinkHreflang();
	}


	public void SetPartSection(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetLinkHreflang(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartFolder()
	{
		return client.GetAbsoluteTimeout().GetLinkLength();
	}


	public void SetPartFolder(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetLinkLength(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartFile()
	{
		return client.GetAbsoluteTimeout().GetLinkRel();
	}


	public void SetPartFile(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetLinkRel(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartKey()
	{
		return client.GetAbsoluteTimeout().GetLinkTitle();
	}


	public void SetPartKey(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetLinkTitle(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartDescription()
	{
		return client.GetAbsoluteTimeout().GetLinkType();
	}


	public void SetPartDescription(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetLinkType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartEnabledValue()
	{
		return client.GetAbsoluteTimeout().GetModified();
	}


	public void SetPartEnabledValue(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetModified(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartAddress()
	{
		return client.GetAbsoluteTimeout().GetPublished();
	}


	public void SetPartAddress(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetPublished(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartSubject()
	{
		return client.GetAbsoluteTimeout().GetRights();
	}


	public void SetPartSubject(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetRights(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Rights-type code of the GetAbsoluteTimeout object, decoded by GetPartIndex.
	/// </summary>
	public int GetPartIndexValue()
	{
		return client.GetAbsoluteTimeout().GetRightsType();
	}


	/// <summary>
	/// Same three-name table: 1 returns "HTML", and any code other than 0, 1 or 2 throws.
	/// </summary>
	public string GetPartIndex()
	{
		try
		{
			switch (GetPartIndexValue())
			{
				case 0:
					return "TEXT";
				case 1:
					return "HTML";
				case 2:
					return "XHTML";
			}
			throw new PgpException("The Enum value '" + GetPartIndexValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPartIndexValue(int value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetRightsType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Parses TEXT, HTML or XHTML in any case and stores the code through SetRightsType.
	/// </summary>
	public void SetPartIndexName(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "TEXT":
					SetPartIndexValue(0);
					break;
				case "HTML":
					SetPartIndexValue(1);
					break;
				case "XHTML":
					SetPartIndexValue(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public string GetPartContent()
	{
		return client.GetAbsoluteTimeout().GetSource();
	}


	public void SetPartContent(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetSource(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public string GetPartLength()
	{
		return client.GetAbsoluteTimeout().GetSummary();
	}


	public void SetPartLengthText(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetSummary(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Summary-type code of the GetAbsoluteTimeout object, decoded by GetPartCount.
	/// </summary>
	public int GetPartCountValue()
	{
		return client.GetAbsoluteTimeout().GetSummaryType();
	}


	/// <summary>
	/// Same table as GetPartIndex, applied to the summary type; 2 returns "XHTML".
	/// </summary>
	public string GetPartCount()
	{
		try
		{
			switch (GetPartCountValue())
			{
				case 0:
					return "TEXT";
				case 1:
					return "HTML";
				case 2:
					return "XHTML";
			}
			throw new PgpException("The Enum value '" + GetPartCountValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPartCountValue(int value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetSummaryType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPartCountName(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "TEXT":
					SetPartCountValue(0);
					break;
				case "HTML":
					SetPartCountValue(1);
					break;
				case "XHTML":
					SetPartCountValue(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public string GetPartBody()
	{
		return client.GetAbsoluteTimeout().GetTitle();
	}


	public void SetPartBody(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetTitle(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Title-type code of the GetAbsoluteTimeout object, decoded by GetPartSize.
	/// </summary>
	public int GetPartSizeValue()
	{
		return client.GetAbsoluteTimeout().GetTitleType();
	}


	/// <summary>
	/// Same three-name table, applied to the title type; any code outside 0 to 2 ends as
	/// CryptoException.
	/// </summary>
	public string GetPartSize()
	{
		try
		{
			switch (GetPartSizeValue())
			{
				case 0:
					return "TEXT";
				case 1:
					return "HTML";
				case 2:
					return "XHTML";
			}
			throw new PgpException("The Enum value '" + GetPartSizeValue().ToString() + "' is invalid.");
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPartSizeValue(int value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetTitleType(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetPartSizeName(string value)
	{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "TEXT":
					SetPartSizeValue(0);
					break;
				case "HTML":
					SetPartSizeValue(1);
					break;
				case "XHTML":
					SetPartSizeValue(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
		return;
	}


	public string GetPartLabel()
	{
		return client.GetAbsoluteTimeout().GetUpdated();
	}


	public void SetPartLabel(string value)
	{
		try
		{
			client.GetAbsoluteTimeout().SetUpdated(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetCharsetModeValue(); SetCoreText writes through SetFileName3, the call the
	/// constructor makes with an empty string.
	/// </summary>
	public string GetCoreText()
	{
		return client.GetCharsetModeValue();
	}


	/// <summary>
	/// Writes through client.SetFileName3.
	/// </summary>
	public void SetCoreText(string value)
	{
		try
		{
			client.SetFileName3(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetUserName(), which the constructor starts as an empty string.
	/// </summary>
	public string GetCoreTitle()
	{
		return client.GetUserName();
	}


	public void SetCoreTitle(string value)
	{
		try
		{
			client.SetUserName(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// The cast makes AddCookie bind as HttpRequestClient declares it; SetCoreRecordPair calls
	/// AddCookie on the client's own type instead.
	/// </summary>
	public void SetCoreTagPair(string name, string value)
	{
		try
		{
			((HttpRequestClient)client).AddCookie(name, value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Passes prefix and value to client.AddHeader, wrapping PgpException.
	/// </summary>
	public void SetCoreNamePair(string prefix, string value)
	{
		try
		{
			client.AddHeader(prefix, value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Passes value to ApplyConfig through the SecurityProvider type and returns its string.
	/// </summary>
	public string GetCoreValue(string value)
	{
		try
		{
			// The return sits inside the try, so a PgpException from ApplyConfig ends as
			// CryptoException rather than yielding a value.
			return ((SecurityProvider)client).ApplyConfig(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Hands value to client.PostEntry; like the other action methods below, it runs a client
	/// operation rather than storing a setting.
	/// </summary>
	public void SetCoreValue(string value)
	{
		try
		{
			client.PostEntry(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Calls client.PauseBriefly with no arguments, wrapping PgpException.
	/// </summary>
	public void CoreReset()
	{
		try
		{
			client.PauseBriefly();
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Passes value to client.PassThrough.
	/// </summary>
	public void SetCoreKey(string value)
	{
		try
		{
			client.PassThrough(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Returns client.GetPropertyValue(value); this is one of the two getters here that take an
	/// argument and wrap PgpException.
	/// </summary>
	public string GetCoreKey(string value)
	{
		try
		{
			return client.GetPropertyValue(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Hands value to client.PostMedia.
	/// </summary>
	public void SetCoreOwner(string value)
	{
		try
		{
			client.PostMedia(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Calls client.Interrupt, wrapping PgpException.
	/// </summary>
	public void CoreClear()
	{
		try
		{
			client.Interrupt();
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetCoreGroup(string value)
	{
		try
		{
			client.GetLength(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Hands value to client.Put.
	/// </summary>
	public void SetCoreRegion(string value)
	{
		try
		{
			client.Put(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	public void SetCoreZone(string value)
	{
		try
		{
			client.ParseLong(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Hands value to client.LoadFromUrl.
	/// </summary>
	public void SetCoreSection(string value)
	{
		try
		{
			client.LoadFromUrl(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Calls client.Reset; this instance, its listener and the client object itself stay in place.
	/// </summary>
	public void CoreRelease()
	{
		try
		{
			client.Reset();
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Passes name and value to client.AddCookie on the client's own type.
	/// </summary>
	public void SetCoreRecordPair(string name, string value)
	{
		try
		{
			client.AddCookie(name, value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Passes value to client.SetServerCaKey.
	/// </summary>
	public void SetCoreRecord(string value)
	{
		try
		{
			client.SetServerCaKey(value);
			return;
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}


	/// <summary>
	/// Forwards to listener.SetStatusText when a listener is set. Like every method from here down,
	/// it is virtual so a subclass can change or suppress forwarding, and it does nothing when the
	/// listener is null.
	/// </summary>
	public virtual void RaiseHeaderEvent(int code, string description)
	{
		if (listener != null)
		{
			listener.SetStatusText(code, description);
		}
	}


	/// <summary>
	/// Forwards name, code and description to listener.SendEntry.
	/// </summary>
	public virtual void RaiseStatusEvent(string name, int code, string description)
	{
		if (listener != null)
		{
			listener.SendEntry(name, code, description);
		}
	}


	/// <summary>
	/// Forwards code and description to listener.SetErrorText.
	/// </summary>
	public virtual void RaiseMessageEvent(int code, string description)
	{
		if (listener != null)
		{
			listener.SetErrorText(code, description);
		}
	}


	/// <summary>
	/// Forwards the direction value to listener.SetCode.
	/// </summary>
	public virtual void RaiseProgressEvent(int direction)
	{
		if (listener != null)
		{
			listener.SetCode(direction);
		}
	}


	/// <summary>
	/// Forwards code and description to listener.SetLabelText.
	/// </summary>
	public virtual void RaiseErrorEvent(int code, string description)
	{
		if (listener != null)
		{
			listener.SetLabelText(code, description);
		}
	}


	/// <summary>
	/// Forwards a field and value pair to listener.SetNameValue.
	/// </summary>
	public virtual void RaiseLogEvent(string field, string value)
	{
		if (listener != null)
		{
			listener.SetNameValue(field, value);
		}
	}


	/// <summary>
	/// Forwards level, message and kind to listener.SendTriple.
	/// </summary>
	public virtual void RaiseDataEvent(int level, string message, string kind)
	{
		if (listener != null)
		{
			listener.SendTriple(level, message, kind);
		}
	}


	/// <summary>
	/// Passes the accept array itself, not a copy, so any element the listener writes is visible to
	/// whoever called this method afterwards.
	/// </summary>
	public virtual void RaiseFlagsEvent(string location, bool[] accept)
	{
		if (listener != null)
		{
			listener.SetFlags(location, accept);
		}
	}


	/// <summary>
	/// Forwards the six cookie-style fields to listener.SendRecordFlagged unchanged.
	/// </summary>
	public virtual void RaiseDetailsEvent(string name, string value, string expires, string domain, string path, bool secure)
	{
		if (listener != null)
		{
			listener.SendRecordFlagged(name, value, expires, domain, path, secure);
		}
	}


	/// <summary>
	/// Passes the certificate and accept arrays by reference, so a listener that sets accept
	/// elements changes the caller's array; with no listener set, accept is left unchanged.
	/// </summary>
	public virtual void ForwardBlob(byte[] certificate, string subject, string issuer, string status, bool[] accept)
	{
		if (listener != null)
		{
			listener.SendBinaryFlagged(certificate, subject, issuer, status, accept);
		}
	}


	/// <summary>
	/// Forwards the message to listener.SetTitle.
	/// </summary>
	public virtual void ForwardMessage(string message)
	{
		if (listener != null)
		{
			listener.SetTitle(message);
		}
	}


	/// <summary>
	/// Forwards the direction value to listener.SetPriority.
	/// </summary>
	public virtual void RaiseCodeEvent(int direction)
	{
		if (listener != null)
		{
			listener.SetPriority(direction);
		}
	}


	/// <summary>
	/// Forwards name, code and description to listener.SendIndexedText.
	/// </summary>
	public virtual void RaiseNumberEvent(string name, int code, string description)
	{
		if (listener != null)
		{
			listener.SendIndexedText(name, code, description);
		}
	}


	/// <summary>
	/// Forwards direction, transferred count, percentage and the text bytes to listener.SendFrame;
	/// the array is passed by reference, not copied.
	/// </summary>
	public virtual void RaiseBlockEvent(int direction, long transferred, int percentDone, byte[] text)
	{
		if (listener != null)
		{
			listener.SendFrame(direction, transferred, percentDone, text);
		}
	}
	}
}
