/*
 * Holds the fields of a ServiceHeader document and either turns them into XML text or fills them
 * from a parsed document, in one of two layouts chosen by the value of the inherited h(): 1 gives
 * the ActivityControl/Manifest layout, 0 the ProcessIdentity/TransactionControl layout. Ol writes
 * the prolog and the outer wrapper, then hands the body to WriteV2Header or WriteV1Header. OC
 * dispatches the same way to ReadV2Header or ReadV1Header, which read values by relative path
 * strings and throw RBi on inconsistent content. f restores defaults through the public setters,
 * and the constructor runs it once. Attachments carry extra state: c must be called before a
 * layout-1 read so that listed attachments can be matched to parts of a source message, and
 * attachmentCount records the list size so that Om can raise the inherited t flag when the list
 * changes.
 */
using System;

namespace talvoria
{
	internal sealed class RsR : izH
	{
		private RBx actionInstanceId = new RBx();
		private RBx activityId = new RBx();
		private RBx language = new RBx();
		/// <summary>
		/// Set by c(bool) or by either reader; when true, both writers add the reply section built
		/// from the reply* fields.
		/// </summary>
		private bool isResponse;
		private RBx fromRole = new RBx();
		private RBx fromService = new RBx();
		private RBx replyActionCode = new RBx();
		private RBx replyMessageStandard = new RBx();
		private RBx replyStandardVersion = new RBx();
		private RBx replyInstanceId = new RBx();
		private RBx toRole = new RBx();
		private RBx toService = new RBx();
		/// <summary>
		/// jh and jP always leave exactly one of isAction and isSignal true, while the readers set
		/// each from what they find and throw error 3008 when both are found.
		/// </summary>
		private bool isAction;
		private RBx actionCode = new RBx();
		private RBx actionMessageStandard = new RBx();
		private RBx actionVersion = new RBx();
		private bool isSignal;
		private RBx signalCode = new RBx();
		private RBx signalVersion = new RBx();
		/// <summary>
		/// WriteV2Header writes 0 as Test and 1 as Production; ReadV2Header only ever stores 0 or
		/// 1.
		/// </summary>
		private int usageCode;
		private RBx payloadBindingId = new RBx();
		private RBx pipCode = new RBx();
		private RBx pipInstanceId = new RBx();
		private RBx pipVersion = new RBx();
		private RBx processCode = new RBx();
		/// <summary>
		/// Holds izA entries whose e() and L() are written as the classification code and value of
		/// each QualityOfServiceElement.
		/// </summary>
		private RCi qualityOfService = new RCi();
		/// <summary>
		/// Chooses between KnownInitiatingPartner and UnknownInitiatingPartner in layout 1; the
		/// partner URL is written and read only when this is false.
		/// </summary>
		private bool knownPartner = true;
		private RBx partnerDomain = new RBx();
		private RBx partnerBusinessId = new RBx();
		private RBx partnerLocationId = new RBx();
		private RBx partnerUrl = new RBx();
		private RCi attachments = new RCi();
		/// <summary>
		/// Size of attachments at the last layout-1 write or read; Om compares the current size
		/// against it.
		/// </summary>
		private int attachmentCount;
		private RBx fromPartnerId = new RBx();
		private RBx fromPartnerClass = new RBx();
		private RBx toPartnerId = new RBx();
		private RBx toPartnerClass = new RBx();
		private RBx transactionCode = new RBx();
		private RBx transactionInstanceId = new RBx();
		private RBx timeToAcknowledgeAcceptance = new RBx();
		private RBx timeToAcknowledgeReceipt = new RBx();
		private RBx timeToPerform = new RBx();
		/// <summary>
		/// When false, Ol starts directly with the ServiceHeader element, without the XML
		/// declaration or DOCTYPE line.
		/// </summary>
		private bool writeProlog = true;
		/// <summary>
		/// Set together with attachmentStart and attachmentLocation by c; when null, ReadV2Header
		/// builds new izY entries instead of matching message parts.
		/// </summary>
		private izC sourceMessage;
		private int attachmentStart;
		private string attachmentLocation = "";
		/// <summary>
		/// Runs f, so every new instance starts from the same defaults, including the DUNS partner
		/// domain and action rather than signal mode.
		/// </summary>
		public RsR(object parent) : base(parent, "Service") 
		{
			f();
		}
		/// <summary>
		/// Restores defaults through the public setters. jh(false) first makes the header a signal
		/// and the later jP(false) turns it back into an action, so the end state is isAction true
		/// and isSignal false. ja(0) also sets the inherited t flag. An RBi thrown by any setter is
		/// swallowed and skips the remaining resets; Nd() runs either way. language, writeProlog,
		/// the three time values and the source-message binding keep their current values.
		/// </summary>
		protected internal void f()
		{
			try {
				g("");
				a("");
				v("");
				c(false);
				B("");
				n("");
				D("");
				z("");
				jk("");
				jj("");
				attachments.Clear();
				jh(false);
				jU("");
				jl("");
				jg("");
				jP(false);
				je("");
				ji("");
				jF("");
				ja(0);
				jv("");
				jQ("");
				jc("");
				jm("");
				qualityOfService.Clear();
				jB("DUNS");
				jW("");
				jO("");
				jx("");
				jt(true);
				U("");
				jr("");
				jD("");
				jz("");
				Yk("");
				YY("");
				Yj("");
			}
			catch (RBi) {
			}
			finally {
				Nd();
			}
		}
		/// <summary>
		/// Sets the inherited t flag when the attachment list has gained or lost entries since the
		/// last layout-1 write or read; it never clears the flag.
		/// </summary>
		protected internal override void Om()
		{
			if (attachments.T() != attachmentCount) {
				base.t = true;
			}
		}
		/// <summary>
		/// Binds a parsed message for the next layout-1 read: attachments are searched for in the
		/// list from message.EW(), starting at index firstAttachment, and each match receives
		/// location through M. Call this before OC; the values stay until they are replaced.
		/// </summary>
		public void c(izC message, int firstAttachment, string location)
		{
			sourceMessage = message;
			attachmentStart = firstAttachment;
			attachmentLocation = location;
		}
		/// <summary>
		/// The declaration and DOCTYPE are written only when writeProlog is set. An h() of 1 or 0
		/// picks both the DTD name and the body writer; any other value yields just the
		/// ServiceHeader and ProcessControl pair with nothing inside.
		/// </summary>
		protected internal override string Ol()
		{
			RBx xml = new RBx();
			if (writeProlog) {
				xml.f("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
				if (h() == 1) {
					xml.f("<!DOCTYPE ServiceHeader SYSTEM \"ServiceHeader_MS_V02_00.dtd\">\r\n");
				}
				else if (h() == 0) {
					xml.f("<!DOCTYPE ServiceHeader SYSTEM \"ServiceHeaderPartMessageGuideline.dtd\">\r\n");
				}
			}
			// Each element opened here with L at a depth is closed with B under the same name and
			// depth, and both body writers start at depth 2 inside this pair.
			L(xml, "ServiceHeader", 0, true);
			L(xml, "ProcessControl", 1, true);
			if (h() == 1) {
				WriteV2Header(xml);
			}
			else if (h() == 0) {
				WriteV1Header(xml);
			}
			B(xml, "ProcessControl", 1);
			B(xml, "ServiceHeader", 0);
			return xml.f();
		}
		/// <summary>
		/// Tracks nesting in level: every opening call passes level++ and every closing call
		/// --level, so each balanced pair leaves the depth where it started. ActionControl or
		/// SignalControl stays open across the reply, partner-route and performance sections, which
		/// therefore nest inside it.
		/// </summary>
		private void WriteV1Header(RBx xml)
		{
			int level = 2;
			L(xml, "ProcessIdentity", level++, true);
			q(xml, "GlobalProcessCode", processCode, level);
			q(xml, "GlobalProcessIndicatorCode", pipCode, level);
			n(xml, "initiatingPartner", "GlobalBusinessIdentifier", partnerBusinessId, level);
			q(xml, "InstanceIdentifier", pipInstanceId, level);
			q(xml, "VersionIdentifier", pipVersion, level);
			B(xml, "ProcessIdentity", --level);
			L(xml, "ServiceRoute", level++, true);
			L(xml, "fromService", level++, true);
			n(xml, "BusinessServiceDescription", "GlobalBusinessServiceCode", fromService, level);
			B(xml, "fromService", --level);
			L(xml, "toService", level++, true);
			n(xml, "BusinessServiceDescription", "GlobalBusinessServiceCode", toService, level);
			B(xml, "toService", --level);
			B(xml, "ServiceRoute", --level);
			L(xml, "TransactionControl", level++, true);
			// AttemptCount is always written as the literal 1.
			B(xml, "AttemptCount", "1", level);
			L(xml, "PartnerRoleRoute", level++, true);
			L(xml, "fromRole", level++, true);
			n(xml, "PartnerRoleDescription", "GlobalPartnerRoleClassificationCode", fromRole, level);
			B(xml, "fromRole", --level);
			L(xml, "toRole", level++, true);
			n(xml, "PartnerRoleDescription", "GlobalPartnerRoleClassificationCode", toRole, level);
			B(xml, "toRole", --level);
			B(xml, "PartnerRoleRoute", --level);
			L(xml, "TransactionIdentity", level++, true);
			q(xml, "GlobalTransactionCode", transactionCode, level);
			q(xml, "InstanceIdentifier", transactionInstanceId, level);
			B(xml, "TransactionIdentity", --level);
			// In the action branch, GlobalDocumentFunctionCode records Response or Request from
			// isResponse.
			if (isAction) {
				L(xml, "ActionControl", level++, true);
				L(xml, "ActionIdentity", level++, true);
				q(xml, "GlobalBusinessActionCode", actionCode, level);
				q(xml, "InstanceIdentifier", actionInstanceId, level);
				if (actionVersion.n() > 0) {
					q(xml, "VersionIdentifier", actionVersion, level);
				}
				B(xml, "ActionIdentity", --level);
				if (isResponse) {
					B(xml, "GlobalDocumentFunctionCode", "Response", level);
				}
				else {
					B(xml, "GlobalDocumentFunctionCode", "Request", level);
				}
			}
			else if (isSignal) {
				L(xml, "SignalControl", level++, true);
			}
			// The reply section reuses replyStandardVersion as its optional VersionIdentifier.
			if (isResponse) {
				L(xml, "inResponseTo", level++, true);
				L(xml, "ActionIdentity", level++, true);
				q(xml, "GlobalBusinessActionCode", replyActionCode, level);
				q(xml, "InstanceIdentifier", replyInstanceId, level);
				if (replyStandardVersion.n() > 0) {
					q(xml, "VersionIdentifier", replyStandardVersion, level);
				}
				B(xml, "ActionIdentity", --level);
				B(xml, "inResponseTo", --level);
			}
			// A signal's instance identifier comes from actionInstanceId, the same field an action
			// uses, and ReadV1Header reads it back into that field.
			if (isSignal) {
				q(xml, "InstanceIdentifier", actionInstanceId, level);
			}
			L(xml, "PartnerRoute", level++, true);
			L(xml, "fromPartner", level++, true);
			L(xml, "PartnerDescription", level++, true);
			n(xml, "BusinessDescription", "GlobalBusinessIdentifier", fromPartnerId, level);
			q(xml, "GlobalPartnerClassificationCode", fromPartnerClass, level);
			B(xml, "PartnerDescription", --level);
			B(xml, "fromPartner", --level);
			L(xml, "toPartner", level++, true);
			L(xml, "PartnerDescription", level++, true);
			n(xml, "BusinessDescription", "GlobalBusinessIdentifier", toPartnerId, level);
			q(xml, "GlobalPartnerClassificationCode", toPartnerClass, level);
			B(xml, "PartnerDescription", --level);
			B(xml, "toPartner", --level);
			B(xml, "PartnerRoute", --level);
			// The performance section appears only when at least one of the three time values has
			// n() above zero, and each child is gated the same way; if only timeToPerform is set,
			// the section has a single timeToPerform child.
			if (timeToAcknowledgeAcceptance.n() > 0 || timeToAcknowledgeReceipt.n() > 0 || timeToPerform.n() > 0) {
				L(xml, "PerformanceControlRequest", level++, true);
				if (timeToAcknowledgeAcceptance.n() > 0) {
					n(xml, "timeToAcknowledgeAcceptance", "TimeDuration", timeToAcknowledgeAcceptance, level);
				}
				if (timeToAcknowledgeReceipt.n() > 0) {
					n(xml, "timeToAcknowledgeReceipt", "TimeDuration", timeToAcknowledgeReceipt, level);
				}
				if (timeToPerform.n() > 0) {
					n(xml, "timeToPerform", "TimeDuration", timeToPerform, level);
				}
				B(xml, "PerformanceControlRequest", --level);
			}
			if (isAction) {
				B(xml, "ActionControl", --level);
			}
			else if (isSignal) {
				L(xml, "SignalIdentity", level++, true);
				q(xml, "GlobalBusinessSignalCode", signalCode, level);
				q(xml, "VersionIdentifier", signalVersion, level);
				B(xml, "SignalIdentity", --level);
				B(xml, "SignalControl", --level);
			}
			B(xml, "TransactionControl", --level);
		}
		/// <summary>
		/// Uses fixed depths 2 to 7 instead of a counter. One scratch RBx, value, is refilled for
		/// each attachment field and then for the count.
		/// </summary>
		private void WriteV2Header(RBx xml)
		{
			RBx value = new RBx();
			L(xml, "ActivityControl", 2, true);
			q(xml, "BusinessActivityIdentifier", activityId, 3);
			L(xml, "MessageControl", 3, true);
			n(xml, "fromRole", "GlobalPartnerRoleClassificationCode", fromRole, 4);
			n(xml, "fromService", "GlobalBusinessServiceCode", fromService, 4);
			if (isResponse) {
				L(xml, "inReplyTo", 4, true);
				L(xml, "ActionControl", 5, true);
				L(xml, "ActionIdentity", 6, true);
				q(xml, "GlobalBusinessActionCode", replyActionCode, 7);
				if (replyMessageStandard.n() > 0) {
					L(xml, "messageStandard", "FreeFormText", language.f(), replyMessageStandard, 7);
				}
				if (replyStandardVersion.n() > 0) {
					n(xml, "standardVersion", "VersionIdentifier", replyStandardVersion, 7);
				}
				B(xml, "ActionIdentity", 6);
				n(xml, "messageTrackingID", "InstanceIdentifier", replyInstanceId, 6);
				B(xml, "ActionControl", 5);
				B(xml, "inReplyTo", 4);
			}
			L(xml, "Manifest", 4, true);
			// Each attachment contributes an optional description, its mime type code and a URI.
			for (int i = 0; i < attachments.T(); i++) {
				izY attachment = (izY)attachments.v(i);
				L(xml, "Attachment", 5, true);
				value.q(attachment.J());
				if (value.n() > 0) {
					L(xml, "description", "FreeFormText", language.f(), value, 6);
				}
				value.q(attachment.a());
				q(xml, "GlobalMimeTypeQualifierCode", value, 6);
				value.q(attachment.q());
				// A URI not already marked with cid: is rebuilt as cid: followed by
				// attachment.q(), so a part identified as part1 is written as cid:part1.
				if (!value.Af("cid:")) {
					value.q("cid:");
					value.f(attachment.q());
				}
				q(xml, "UniversalResourceIdentifier", value, 6);
				B(xml, "Attachment", 5);
			}
			// Recording the size here keeps Om from flagging a change until the list is altered
			// again. numberOfAttachments is written from this same count, so the count check in
			// ReadV2Header matches.
			attachmentCount = attachments.T();
			value.q("");
			value.o(attachmentCount);
			n(xml, "numberOfAttachments", "CountableAmount", value, 5);
			L(xml, "ServiceContentControl", 5, true);
			if (isAction) {
				L(xml, "ActionIdentity", 6, true);
				q(xml, "GlobalBusinessActionCode", actionCode, 7);
				if (actionMessageStandard.n() > 0) {
					L(xml, "messageStandard", "FreeFormText", language.f(), actionMessageStandard, 7);
				}
				if (actionVersion.n() > 0) {
					n(xml, "standardVersion", "VersionIdentifier", actionVersion, 7);
				}
				B(xml, "ActionIdentity", 6);
			}
			else if (isSignal) {
				L(xml, "SignalIdentity", 6, true);
				q(xml, "GlobalBusinessSignalCode", signalCode, 7);
				q(xml, "VersionIdentifier", signalVersion, 7);
				B(xml, "SignalIdentity", 6);
			}
			B(xml, "ServiceContentControl", 5);
			B(xml, "Manifest", 4);
			n(xml, "toRole", "GlobalPartnerRoleClassificationCode", toRole, 4);
			n(xml, "toService", "GlobalBusinessServiceCode", toService, 4);
			B(xml, "MessageControl", 3);
			B(xml, "ActivityControl", 2);
			// Only 0 and 1 are mapped; any other usageCode leaves GlobalUsageCode out.
			switch (usageCode) {
			case 0:
				B(xml, "GlobalUsageCode", "Test", 2);
				break;
			case 1:
				B(xml, "GlobalUsageCode", "Production", 2);
				break;
			}
			if (payloadBindingId.n() > 0) {
				n(xml, "partnerDefinedPIPPayloadBindingId", "ProprietaryReferenceIdentifier", payloadBindingId, 2);
			}
			n(xml, "pipCode", "GlobalProcessIndicatorCode", pipCode, 2);
			n(xml, "pipInstanceId", "InstanceIdentifier", pipInstanceId, 2);
			n(xml, "pipVersion", "VersionIdentifier", pipVersion, 2);
			// The QualityOfServiceSpecification block is written only when the list has entries.
			if (qualityOfService.T() > 0) {
				L(xml, "QualityOfServiceSpecification", 2, true);
				for (int i = 0; i < qualityOfService.T(); i++) {
					izA element = (izA)qualityOfService.v(i);
					L(xml, "QualityOfServiceElement", 3, true);
					B(xml, "QualityOfServiceClassificationCode", element.e(), 4);
					B(xml, "Value", element.L(), 4);
					B(xml, "QualityOfServiceElement", 3);
				}
				B(xml, "QualityOfServiceSpecification", 2);
			}
			// The wrapper element name follows knownPartner, and the URL inside it is written only
			// for an unknown partner.
			L(xml, knownPartner ? "KnownInitiatingPartner" : "UnknownInitiatingPartner", 2, true);
			L(xml, "PartnerIdentification", 3, true);
			if (partnerDomain.n() > 0) {
				L(xml, "domain", "FreeFormText", language.f(), partnerDomain, 4);
			}
			q(xml, "GlobalBusinessIdentifier", partnerBusinessId, 4);
			if (partnerLocationId.n() > 0) {
				n(xml, "locationID", "Value", partnerLocationId, 4);
			}
			if (!knownPartner) {
				q(xml, "UniformResourceLocator", partnerUrl, 4);
			}
			B(xml, "PartnerIdentification", 3);
			B(xml, knownPartner ? "KnownInitiatingPartner" : "UnknownInitiatingPartner", 2);
		}
		/// <summary>
		/// Dispatches on h() the same way Ol does; for any other value nothing is read.
		/// </summary>
		protected internal override void OC()
		{
			if (h() == 1) {
				ReadV2Header();
			}
			else if (h() == 0) {
				ReadV1Header();
			}
		}
		/// <summary>
		/// Starts from an absolute path and then moves by relative ones. In each value read, the
		/// third argument climbs back as far as the path descended, so the next read starts from
		/// the same node. Attachments, quality of service and the time values are not read in this
		/// layout.
		/// </summary>
		private void ReadV1Header()
		{
			M("/ServiceHeader/ProcessControl/ProcessIdentity", true);
			a(processCode, "GlobalProcessCode", "..", true);
			a(pipCode, "GlobalProcessIndicatorCode", "..", true);
			a(pipInstanceId, "InstanceIdentifier", "..", true);
			a(pipVersion, "VersionIdentifier", "..", true);
			a(partnerBusinessId, "initiatingPartner/GlobalBusinessIdentifier", "../..", true);
			M("../ServiceRoute", true);
			a(fromService, "fromService/BusinessServiceDescription/GlobalBusinessServiceCode", "../../..", true);
			a(toService, "toService/BusinessServiceDescription/GlobalBusinessServiceCode", "../../..", true);
			M("../TransactionControl/PartnerRoleRoute", true);
			a(fromRole, "fromRole/PartnerRoleDescription/GlobalPartnerRoleClassificationCode", "../../..", true);
			a(toRole, "toRole/PartnerRoleDescription/GlobalPartnerRoleClassificationCode", "../../..", true);
			M("../TransactionIdentity", true);
			a(transactionCode, "GlobalTransactionCode", "..", true);
			a(transactionInstanceId, "InstanceIdentifier", "..", true);
			M("..", true);
			// The assignment inside the condition records whether ActionControl exists; it is
			// optional here, while SignalControl below is required only when no action was found.
			if (isAction = M("ActionControl", false)) {
				M("ActionIdentity", true);
				a(actionCode, "GlobalBusinessActionCode", "..", true);
				a(actionInstanceId, "InstanceIdentifier", "..", true);
				if (Bo("VersionIdentifier")) {
					a(actionVersion, "VersionIdentifier", "..", false);
				}
				M("../..", true);
			}
			// A header must carry one of the two control elements, and finding both raises error
			// 3008.
			if (isSignal = M("SignalControl", !isAction)) {
				M("SignalIdentity", true);
				a(signalCode, "GlobalBusinessSignalCode", "..", true);
				a(signalVersion, "VersionIdentifier", "..", true);
				// The signal's instance identifier sits beside SignalIdentity, hence the ../
				// prefix, and it is stored in actionInstanceId, as WriteV1Header expects.
				a(actionInstanceId, "../InstanceIdentifier", "..", true);
				M("..", true);
			}
			if (isAction && isSignal) {
				throw new RBi(3008, "Cannot specify both a signal and an action.");
			}
			// Moves back into the control element, because PartnerRoute and inResponseTo are
			// nested inside it.
			if (isAction) {
				M("ActionControl", true);
			}
			else if (isSignal) {
				M("SignalControl", true);
			}
			M("PartnerRoute", true);
			a(fromPartnerId, "fromPartner/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier", "../../../..", true);
			a(fromPartnerClass, "fromPartner/PartnerDescription/GlobalPartnerClassificationCode", "../../..", true);
			a(toPartnerId, "toPartner/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier", "../../../..", true);
			a(toPartnerClass, "toPartner/PartnerDescription/GlobalPartnerClassificationCode", "../../..", true);
			// inResponseTo is mandatory when the header carries a signal and optional for an
			// action; isResponse records whether it was found.
			if (isResponse = M("../inResponseTo/ActionIdentity", isSignal)) {
				a(replyActionCode, "GlobalBusinessActionCode", "..", true);
				a(replyInstanceId, "InstanceIdentifier", "..", true);
			}
		}
		/// <summary>
		/// Follows WriteV2Header element by element. It throws error 3008 when the attachment
		/// count, the action/signal choice, the usage code or the partner element are inconsistent,
		/// and error 3006 when an attachment has no matching message part.
		/// </summary>
		private void ReadV2Header()
		{
			M("/ServiceHeader/ProcessControl/ActivityControl", true);
			a(activityId, "BusinessActivityIdentifier", "..", true);
			M("MessageControl", true);
			a(fromRole, "fromRole/GlobalPartnerRoleClassificationCode", "../..", true);
			a(fromService, "fromService/GlobalBusinessServiceCode", "../..", true);
			RBx countText;
			int count;
			RBx usage;
			bool found;
			// An inReplyTo section sets isResponse; its ActionIdentity is optional, but
			// messageTrackingID must be present.
			found = M("inReplyTo/ActionControl", false);
			isResponse = found;
			if (found) {
				if (M("ActionIdentity", false)) {
					a(replyActionCode, "GlobalBusinessActionCode", "..", true);
					if (M("messageStandard", false)) {
						a(replyMessageStandard, "FreeFormText", "../..", true);
					}
					if (M("standardVersion", false)) {
						a(replyStandardVersion, "VersionIdentifier", "../..", true);
					}
					Bj("..");
				}
				a(replyInstanceId, "messageTrackingID/InstanceIdentifier", "../../../..", true);
			}
			M("Manifest", true);
			// Attachments are addressed as Attachment[1], Attachment[2] and so on, with the index
			// taken from the list's current size plus one, so the loop stops at the first missing
			// index. The list must be empty on entry, as f leaves it; otherwise the numbering
			// starts past the header's first entries.
			while (M("Attachment[" + (attachments.T() + 1).ToString() + "]", false)) {
				RBx description = new RBx();
				RBx mimeType = new RBx();
				RBx uri = new RBx();
				if (M("description", false)) {
					a(description, "FreeFormText", "../..", true);
				}
				a(mimeType, "GlobalMimeTypeQualifierCode", "..", true);
				a(uri, "UniversalResourceIdentifier", "../..", true);
				uri.R(4);
				izY attachment = null;
				// With a bound message, the entry is the message part whose content id, after
				// removing one leading < and one trailing >, is accepted by uri.v; for example,
				// <img1> is compared as img1. The search restarts at attachmentStart for every
				// listed attachment.
				if (sourceMessage != null) {
					RCi available = sourceMessage.EW();
					bool matched = false;
					for (int i = attachmentStart; i < available.T() && !matched; i++) {
						attachment = (izY)available.v(i);
						string contentId = attachment.n();
						if (contentId.StartsWith("<", System.StringComparison.Ordinal)) {
							contentId = RHz.IM(contentId, 1);
						}
						if (contentId.EndsWith(">", System.StringComparison.Ordinal)) {
							contentId = RHz.Nv(contentId, 0, contentId.Length - 1);
						}
						matched = uri.v(contentId);
					}
					// When no part matches, the read stops with error 3006, and the attachments
					// found so far stay in the list.
					if (!matched) {
						string message = "Cannot find attachment with matching content id.";
						throw new RBi(3006, message);
					}
					// Matched parts do not receive the header's GlobalMimeTypeQualifierCode; only
					// entries created below, when no message is bound, get it.
					attachment.M(attachmentLocation);
				}
				else {
					attachment = new izY();
					attachment.a(mimeType.f());
				}
				// In both branches the entry then receives the URI and description from the header
				// before it is appended.
				attachment.v(uri.f());
				attachment.e(description.f());
				attachments.T(attachment);
			}
			countText = new RBx();
			a(countText, "numberOfAttachments/CountableAmount", "../..", true);
			count = countText.ii();
			// numberOfAttachments must equal the number of Attachment elements found; for example,
			// a count of 2 with three entries raises error 3008.
			if (count != attachments.T()) {
				throw new RBi(3008, "Invalid number of attachments.");
			}
			attachmentCount = count;
			M("ServiceContentControl", true);
			// ActionIdentity is optional, and SignalIdentity becomes required when it is missing;
			// if both are present, error 3008 is thrown, as in layout 0.
			found = M("ActionIdentity", false);
			isAction = found;
			if (found) {
				a(actionCode, "GlobalBusinessActionCode", "..", true);
				if (M("messageStandard", false)) {
					a(actionMessageStandard, "FreeFormText", "../..", true);
				}
				if (M("standardVersion", false)) {
					a(actionVersion, "VersionIdentifier", "../..", true);
				}
				M("..", true);
			}
			found = M("SignalIdentity", !isAction);
			isSignal = found;
			if (found) {
				a(signalCode, "GlobalBusinessSignalCode", "..", true);
				a(signalVersion, "VersionIdentifier", "../..", true);
			}
			if (isAction && isSignal) {
				throw new RBi(3008, "Cannot specify both a signal and an action.");
			}
			a(toRole, "../../toRole/GlobalPartnerRoleClassificationCode", "../..", true);
			a(toService, "toService/GlobalBusinessServiceCode", "../..", true);
			usage = new RBx();
			a(usage, "../../GlobalUsageCode", "..", true);
			// The usage text must match test or production, which map to 0 and 1; anything else
			// raises error 3008.
			if (usage.M("test")) {
				usageCode = 0;
			}
			else if (usage.M("production")) {
				usageCode = 1;
			}
			else {
				throw new RBi(3008, "Unknown value for GlobalUsageCode.");
			}
			if (M("partnerDefinedPIPPayloadBindingId", false)) {
				a(payloadBindingId, "ProprietaryReferenceIdentifier", "../..", true);
			}
			L(pipCode, "pipCode/GlobalProcessIndicatorCode", true);
			L(pipInstanceId, "../../pipInstanceId/InstanceIdentifier", true);
			a(pipVersion, "../../pipVersion/VersionIdentifier", "../..", true);
			// A present QualityOfServiceSpecification replaces the current list contents, with
			// entries read by index, as for attachments, until one is missing.
			if (M("QualityOfServiceSpecification", false)) {
				qualityOfService.Clear();
				while (M("QualityOfServiceElement[" + (qualityOfService.T() + 1).ToString() + "]", false)) {
					RBx code = new RBx();
					RBx value = new RBx();
					L(code, "QualityOfServiceClassificationCode", true);
					a(value, "../Value", "../..", true);
					qualityOfService.T(new izA(code.f(), value.f()));
				}
				M("..", true);
			}
			// KnownInitiatingPartner is optional; UnknownInitiatingPartner is then required, and
			// finding both raises error 3008.
			knownPartner = M("KnownInitiatingPartner", false);
			if (!knownPartner) {
				M("UnknownInitiatingPartner", true);
			}
			else if (knownPartner && M("../UnknownInitiatingPartner", false)) {
				throw new RBi(3008, "Cannot specify both known and unkwnon partner.");
			}
			M("PartnerIdentification", true);
			// Without a domain element the domain falls back to DUNS, the same default f sets.
			if (M("domain", false)) {
				a(partnerDomain, "FreeFormText/", "../..", true);
			}
			else {
				partnerDomain.q("DUNS");
			}
			// The business identifier is required for a known partner; for an unknown one it is
			// read only when Bo reports it.
			if (knownPartner || Bo("GlobalBusinessIdentifier")) {
				a(partnerBusinessId, "GlobalBusinessIdentifier", "..", true);
			}
			if (M("locationID", false)) {
				a(partnerLocationId, "Value/", "../..", true);
			}
			// Only an unknown partner carries a URL.
			if (!knownPartner) {
				L(partnerUrl, "UniformResourceLocator", true);
			}
			M("..", true);
		}
		public string R()
		{
			return actionInstanceId.f();
		}
		public string M()
		{
			return activityId.f();
		}
		public string p()
		{
			return language.f();
		}
		public string K()
		{
			return fromRole.f();
		}
		public string X()
		{
			return fromService.f();
		}
		public bool L()
		{
			return writeProlog;
		}
		public bool a()
		{
			return isResponse;
		}
		public string g()
		{
			return replyActionCode.f();
		}
		public string df()
		{
			return replyMessageStandard.f();
		}
		public string dd()
		{
			return replyStandardVersion.f();
		}
		public string dy()
		{
			return replyInstanceId.f();
		}
		public string dW()
		{
			return toRole.f();
		}
		public string dc()
		{
			return toService.f();
		}
		public bool dt()
		{
			return isAction;
		}
		public string @do()
		{
			return actionCode.f();
		}
		public string dR()
		{
			return actionMessageStandard.f();
		}
		public string dH()
		{
			return actionVersion.f();
		}
		public bool dM()
		{
			return isSignal;
		}
		public string dN()
		{
			return signalCode.f();
		}
		public string di()
		{
			return signalVersion.f();
		}
		public int dQ()
		{
			return usageCode;
		}
		public string du()
		{
			return payloadBindingId.f();
		}
		public string dp()
		{
			return pipCode.f();
		}
		public string dK()
		{
			return pipInstanceId.f();
		}
		public string dX()
		{
			return pipVersion.f();
		}
		public string dj()
		{
			return processCode.f();
		}
		/// <summary>
		/// Returns the live list, not a copy, so a caller's changes reach the next write.
		/// </summary>
		public RCi dE()
		{
			return qualityOfService;
		}
		public bool dL()
		{
			return knownPartner;
		}
		public string da()
		{
			return partnerDomain.f();
		}
		public string db()
		{
			return partnerBusinessId.f();
		}
		public string dS()
		{
			return partnerLocationId.f();
		}
		public string dg()
		{
			return partnerUrl.f();
		}
		/// <summary>
		/// Returns the live attachment list; adding or removing entries through it makes Om set the
		/// t flag until the next layout-1 write or read records the new size.
		/// </summary>
		public RCi dV()
		{
			return attachments;
		}
		public string dZ()
		{
			return fromPartnerId.f();
		}
		public string yf()
		{
			return fromPartnerClass.f();
		}
		public string yc()
		{
			return toPartnerId.f();
		}
		public string yo()
		{
			return toPartnerClass.f();
		}
		public string yR()
		{
			return transactionCode.f();
		}
		public string yM()
		{
			return transactionInstanceId.f();
		}
		public string yp()
		{
			return timeToAcknowledgeAcceptance.f();
		}
		public string yK()
		{
			return timeToAcknowledgeReceipt.f();
		}
		public string yX()
		{
			return timeToPerform.f();
		}
		public void U(string value)
		{
			B(actionInstanceId, value);
		}
		public void g(string value)
		{
			B(activityId, value);
		}
		public void e(string value)
		{
			B(language, value);
		}
		public void a(string value)
		{
			B(fromRole, value);
		}
		public void v(string value)
		{
			B(fromService, value);
		}
		public void c(bool value)
		{
			isResponse = value;
		}
		public void B(string value)
		{
			B(replyActionCode, value);
		}
		public void n(string value)
		{
			B(replyMessageStandard, value);
		}
		public void D(string value)
		{
			B(replyStandardVersion, value);
		}
		public void z(string value)
		{
			B(replyInstanceId, value);
		}
		public void jk(string value)
		{
			B(toRole, value);
		}
		public void jj(string value)
		{
			B(toService, value);
		}
		public void jY(bool value)
		{
			writeProlog = value;
		}
		/// <summary>
		/// Sets isAction to value and isSignal to its opposite, so jh(true) makes an action header.
		/// </summary>
		public void jh(bool value)
		{
			isSignal = !value;
			isAction = !isSignal;
		}
		public void jU(string value)
		{
			B(actionCode, value);
		}
		public void jl(string value)
		{
			B(actionMessageStandard, value);
		}
		public void jg(string value)
		{
			B(actionVersion, value);
		}
		/// <summary>
		/// The mirror of jh: jP(true) makes a signal header and jP(false) an action header.
		/// </summary>
		public void jP(bool value)
		{
			isAction = !value;
			isSignal = !isAction;
		}
		public void je(string value)
		{
			B(signalCode, value);
		}
		public void ji(string value)
		{
			B(signalVersion, value);
		}
		/// <summary>
		/// Besides storing the code, this sets the inherited t flag directly.
		/// </summary>
		public void ja(int value)
		{
			usageCode = value;
			base.t = true;
		}
		public void jv(string value)
		{
			B(payloadBindingId, value);
		}
		public void jQ(string value)
		{
			B(pipCode, value);
		}
		public void jc(string value)
		{
			B(pipInstanceId, value);
		}
		public void jm(string value)
		{
			B(pipVersion, value);
		}
		public void jF(string value)
		{
			B(processCode, value);
		}
		public void jt(bool value)
		{
			knownPartner = value;
		}
		public void jB(string value)
		{
			B(partnerDomain, value);
		}
		public void jW(string value)
		{
			B(partnerBusinessId, value);
		}
		public void jO(string value)
		{
			B(partnerLocationId, value);
		}
		public void jx(string value)
		{
			B(partnerUrl, value);
		}
		/// <summary>
		/// Replaces the list reference but leaves attachmentCount as it was, so Om compares the new
		/// list's size against the old recorded count.
		/// </summary>
		public void jn(RCi value)
		{
			attachments = value;
		}
		/// <summary>
		/// Replaces the reference; a later layout-1 read that finds a specification clears this
		/// list object before filling it.
		/// </summary>
		public void jS(RCi value)
		{
			qualityOfService = value;
		}
		public void jr(string value)
		{
			B(fromPartnerId, value);
		}
		public void jD(string value)
		{
			B(fromPartnerClass, value);
		}
		public void jz(string value)
		{
			B(toPartnerId, value);
		}
		public void Yk(string value)
		{
			B(toPartnerClass, value);
		}
		public void Yj(string value)
		{
			B(transactionCode, value);
		}
		public void YY(string value)
		{
			B(transactionInstanceId, value);
		}
		public void Yh(string value)
		{
			B(timeToAcknowledgeAcceptance, value);
		}
		public void YU(string value)
		{
			B(timeToAcknowledgeReceipt, value);
		}
		public void Yl(string value)
		{
			B(timeToPerform, value);
		}
	}
}
