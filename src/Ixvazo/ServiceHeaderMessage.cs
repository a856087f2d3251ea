/*
 * Holds the fields of a service header and converts them to and from XML in two layouts, chosen by
 * the integer from base.GetContext(). A value of 1 gives the ActivityControl/Manifest layout with
 * DOCTYPE ServiceHeader_MS_V02_00.dtd, and 0 gives the ProcessIdentity/TransactionControl layout.
 * The constructor resets most fields through the class's own parameterless GetContext(), which is
 * a different method from the base one that picks the layout. RenderXml writes the header with the
 * base tag helpers, and ParseXml walks a parsed document with TryReadField and ReadFieldRequiring
 * along relative paths. SetAttachmentSource, called before parsing, lets Manifest entries be
 * matched to MIME parts by content id, and renderedAttachmentCount lets BeforeRender notice
 * attachment changes since the last render or parse.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// Header part built on RnifHeaderBase with the element name "Service". Its state lives in the
    /// fields below, mostly TextBuffer values that the render and parse paths share, so a parsed
    /// header can be rendered again from the same fields.
    /// </summary>
    internal sealed class ServiceHeaderMessage : RnifHeaderBase
    {
        /// <summary>
        /// True when the header answers an earlier action. WriteHeaderV1 then adds inResponseTo and
        /// writes Response as the document function code, and WriteHeaderV2 adds inReplyTo. Both
        /// parsers set it from whether those elements are present.
        /// </summary>
        private bool isResponse;
        /// <summary>
        /// Attachment count at the last V2 render or parse. BeforeRender compares it with the
        /// current list size to notice attachments added or removed since then.
        /// </summary>
        private int renderedAttachmentCount;
        /// <summary>
        /// hasAction and hasSignal pick which content block is written and read. Both parsers throw
        /// 3008 when both blocks are found, and the mode setters always leave exactly one of the
        /// two flags true.
        /// </summary>
        private bool hasAction;
        private bool hasSignal;
        /// <summary>
        /// 0 renders as Test and 1 as Production in WriteHeaderV2, and any other value writes no
        /// GlobalUsageCode element. ParseHeaderV2 accepts only those two words.
        /// </summary>
        private int usageCode;
        /// <summary>
        /// MIME entity whose parts ParseHeaderV2 searches, starting at attachmentStartIndex, for
        /// each Manifest attachment. When it is null, the parser creates new AttachmentPart objects
        /// instead.
        /// </summary>
        private RnifPartEntity attachmentSource;
        private int attachmentStartIndex;
        private TextBuffer actionInstanceId = new TextBuffer();
        private TextBuffer activityId = new TextBuffer();
        /// <summary>
        /// Text handed to the writer with every V2 FreeFormText element: message standards,
        /// attachment descriptions and domain. The reset in GetContext does not change it.
        /// </summary>
        private TextBuffer freeFormTextAttribute = new TextBuffer();
        private TextBuffer fromRole = new TextBuffer();
        private TextBuffer fromService = new TextBuffer();
        private TextBuffer responseActionCode = new TextBuffer();
        private TextBuffer responseMessageStandard = new TextBuffer();
        private TextBuffer responseVersion = new TextBuffer();
        private TextBuffer responseInstanceId = new TextBuffer();
        private TextBuffer toRole = new TextBuffer();
        private TextBuffer toService = new TextBuffer();
        /// <summary>
        /// List of AttachmentPart items. WriteHeaderV2 casts each entry to AttachmentPart, so an
        /// item of another type fails with a cast error at render time.
        /// </summary>
        private ObjectList attachments = new ObjectList();
        private TextBuffer actionCode = new TextBuffer();
        private TextBuffer actionMessageStandard = new TextBuffer();
        private TextBuffer actionVersion = new TextBuffer();
        private TextBuffer signalCode = new TextBuffer();
        private TextBuffer signalVersion = new TextBuffer();
        private TextBuffer payloadBindingId = new TextBuffer();
        private TextBuffer pipCode = new TextBuffer();
        private TextBuffer pipInstanceId = new TextBuffer();
        private TextBuffer pipVersion = new TextBuffer();
        private TextBuffer processCode = new TextBuffer();
        /// <summary>
        /// List of NameValuePair items, rendered in list order as QualityOfServiceElement entries
        /// by WriteHeaderV2.
        /// </summary>
        private ObjectList qualityOfService = new ObjectList();
        private TextBuffer domain = new TextBuffer();
        private TextBuffer initiatingPartnerId = new TextBuffer();
        private TextBuffer locationId = new TextBuffer();
        /// <summary>
        /// Chooses KnownInitiatingPartner or UnknownInitiatingPartner in the V2 layout. Only the
        /// unknown form carries UniformResourceLocator.
        /// </summary>
        private bool knownPartner = true;
        /// <summary>
        /// Transfer encoding passed to ParseTransferEncoding on each matched attachment part during
        /// V2 parsing.
        /// </summary>
        private string attachmentEncoding = "";
        /// <summary>
        /// When false, RenderXml emits neither the XML declaration nor the DOCTYPE line.
        /// </summary>
        private bool includeDeclaration = true;
        private TextBuffer resourceLocator = new TextBuffer();
        private TextBuffer fromPartnerId = new TextBuffer();
        private TextBuffer fromPartnerClassification = new TextBuffer();
        private TextBuffer toPartnerId = new TextBuffer();
        private TextBuffer toPartnerClassification = new TextBuffer();
        private TextBuffer transactionCode = new TextBuffer();
        private TextBuffer transactionInstanceId = new TextBuffer();
        /// <summary>
        /// These three durations are written only by WriteHeaderV1. PerformanceControlRequest
        /// appears when at least one of them is non-empty, and each empty one is left out.
        /// </summary>
        private TextBuffer acknowledgeAcceptanceDuration = new TextBuffer();
        private TextBuffer acknowledgeReceiptDuration = new TextBuffer();
        private TextBuffer performDuration = new TextBuffer();

        /// <summary>
        /// Passes the element name "Service" to the base, then resets the fields. A new header
        /// therefore starts with domain DUNS, a known partner, usage code 0 and action mode.
        /// </summary>
        public ServiceHeaderMessage(object owner)
            : base(owner, "Service")
        {
            GetContext();
        }

        /// <summary>
        /// Resets the header fields to their defaults. SetActionMode(false) runs before
        /// SetSignalMode(false), so the final state is hasAction true and hasSignal false: the
        /// first call gives signal true and action false, and the second flips both. A PgpException
        /// from any setter ends the reset early and is dropped, and CloseOpenElement runs in every
        /// case.
        /// </summary>
        protected internal void GetContext()
        {
            try
            {
                SetActivityId("");
                this.SetFromRole("");
                SetFromService("");
                this.SetResponse(false);
                SetResponseActionCode("");
                this.SetMessageStandard("");
                SetResponseVersion("");
                SetResponseInstanceId("");
                SetToRole("");
                SetToService("");
                attachments.Clear();
                SetActionMode(false);
                SetActionCode("");
                SetActionMessageStandard("");
                SetActionVersion("");
                SetSignalMode(false);
                SetSignalCode("");
                SetSignalVersion("");
                SetProcessCode("");
                // Goes through SetUsageCode, which also sets contentStale.
                SetUsageCode(0);
                SetPayloadBindingId("");
                SetPipCode("");
                SetPipInstanceId("");
                SetPipVersion("");
                qualityOfService.Clear();
                // The domain defaults to DUNS rather than empty, the same value ParseHeaderV2
                // assumes when no domain element is present.
                SetDomain("DUNS");
                SetInitiatingPartnerId("");
                SetLocationId("");
                SetResourceLocator("");
                SetKnownPartner(true);
                this.SetActionInstanceId("");
                SetFromPartnerId("");
                SetFromPartnerClassification("");
                SetToPartnerId("");
                SetToPartnerClassification("");
                // IsXPathValid stores into transactionInstanceId, so this clears the transaction
                // instance id.
                this.IsXPathValid("");
                this.SetTransactionCode("");
            }
            catch (PgpException)
            {
            }
            finally
            {
                // Runs even when the reset stopped on an exception, so the base's close step
                // always follows construction.
                base.CloseOpenElement();
            }
        }

        /// <summary>
        /// Only the attachment count is checked here, so swapping one entry for another while
        /// keeping the count does not set contentStale through this path. For example, a header
        /// rendered with 2 attachments that then gets a third gives 3 != 2, and contentStale
        /// becomes true.
        /// </summary>
        protected internal override void BeforeRender()
        {
            if (attachments.GetCount() != renderedAttachmentCount)
            {
                contentStale = true;
            }
        }

        /// <summary>
        /// Must be called before ParseXml for attachment matching to happen. startIndex skips
        /// leading parts of the source; for example, 1 starts the search at the second part.
        /// </summary>
        public void SetAttachmentSource(RnifPartEntity source, int startIndex, string encoding)
        {
            attachmentSource = source;
            attachmentStartIndex = startIndex;
            attachmentEncoding = encoding;
        }

        /// <summary>
        /// Builds the header text from scratch on each call. A context of 1 writes the V2 body and
        /// 0 the V1 body. Any other value writes only empty ServiceHeader and ProcessControl tags,
        /// with no DOCTYPE.
        /// </summary>
        protected internal override string RenderXml()
        {
            var f = new TextBuffer();
            if (includeDeclaration)
            {
                f.Add("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
                if (base.GetContext() == 1)
                {
                    f.Add("<!DOCTYPE ServiceHeader SYSTEM \"ServiceHeader_MS_V02_00.dtd\">\r\n");
                }
                else if (base.GetContext() == 0)
                {
                    f.Add("<!DOCTYPE ServiceHeader SYSTEM \"ServiceHeaderPartMessageGuideline.dtd\">\r\n");
                }
            }
            // Depth numbers are indentation levels: ServiceHeader sits at 0, ProcessControl at 1,
            // and both layout writers start their children at 2.
            WriteStartTagLine(f, "ServiceHeader", 0, true);
            WriteStartTagLine(f, "ProcessControl", 1, true);
            if (base.GetContext() == 1)
            {
                WriteHeaderV2(f);
            }
            else if (base.GetContext() == 0)
            {
                WriteHeaderV1(f);
            }
            WriteEndTagLine(f, "ProcessControl", 1);
            WriteEndTagLine(f, "ServiceHeader", 0);
            return f.GetText();
        }

        /// <summary>
        /// Writes the V1 ProcessControl body. depth is a running level: a start tag written with
        /// depth++ uses the current level and then raises it for the children. An end tag written
        /// with depth = depth - 1 lowers it first, so each pair lines up. For example,
        /// ProcessIdentity opens at 2, its children sit at 3, and its end tag returns to 2.
        /// </summary>
        private void WriteHeaderV1(TextBuffer f)
        {
            int depth = 2;
            WriteStartTagLine(f, "ProcessIdentity", depth++, true);
            WriteElementFromBuffer(f, "GlobalProcessCode", this.processCode, depth);
            WriteElementFromBuffer(f, "GlobalProcessIndicatorCode", pipCode, depth);
            WriteNestedElement(f, "initiatingPartner", "GlobalBusinessIdentifier", this.initiatingPartnerId, depth);
            WriteElementFromBuffer(f, "InstanceIdentifier", pipInstanceId, depth);
            WriteElementFromBuffer(f, "VersionIdentifier", pipVersion, depth);
            WriteEndTagLine(f, "ProcessIdentity", depth = depth - 1);
            WriteStartTagLine(f, "ServiceRoute", depth++, true);
            WriteStartTagLine(f, "fromService", depth++, true);
            WriteNestedElement(f, "BusinessServiceDescription", "GlobalBusinessServiceCode", fromService, depth);
            WriteEndTagLine(f, "fromService", depth = depth - 1);
            WriteStartTagLine(f, "toService", depth++, true);
            WriteNestedElement(f, "BusinessServiceDescription", "GlobalBusinessServiceCode", toService, depth);
            WriteEndTagLine(f, "toService", depth = depth - 1);
            WriteEndTagLine(f, "ServiceRoute", depth = depth - 1);
            WriteStartTagLine(f, "TransactionControl", depth++, true);
            // AttemptCount is always written as 1.
            this.WriteElementValue(f, "AttemptCount", "1", depth);
            WriteStartTagLine(f, "PartnerRoleRoute", depth++, true);
            WriteStartTagLine(f, "fromRole", depth++, true);
            WriteNestedElement(f, "PartnerRoleDescription", "GlobalPartnerRoleClassificationCode", this.fromRole, depth);
            WriteEndTagLine(f, "fromRole", depth = depth - 1);
            WriteStartTagLine(f, "toRole", depth++, true);
            WriteNestedElement(f, "PartnerRoleDescription", "GlobalPartnerRoleClassificationCode", toRole, depth);
            WriteEndTagLine(f, "toRole", depth = depth - 1);
            WriteEndTagLine(f, "PartnerRoleRoute", depth = depth - 1);
            WriteStartTagLine(f, "TransactionIdentity", depth++, true);
            WriteElementFromBuffer(f, "GlobalTransactionCode", transactionCode, depth);
            WriteElementFromBuffer(f, "InstanceIdentifier", transactionInstanceId, depth);
            WriteEndTagLine(f, "TransactionIdentity", depth = depth - 1);
            // The action and signal wrappers open here but close only after PartnerRoute and
            // PerformanceControlRequest below, so those elements sit inside ActionControl or
            // SignalControl. With neither flag set, they sit directly in TransactionControl.
            if (hasAction)
            {
                WriteStartTagLine(f, "ActionControl", depth++, true);
                WriteStartTagLine(f, "ActionIdentity", depth++, true);
                WriteElementFromBuffer(f, "GlobalBusinessActionCode", actionCode, depth);
                WriteElementFromBuffer(f, "InstanceIdentifier", actionInstanceId, depth);
                // VersionIdentifier is optional and omitted when empty, the same rule used for the
                // inResponseTo version below.
                if (actionVersion.GetLength() > 0)
                {
                    WriteElementFromBuffer(f, "VersionIdentifier", actionVersion, depth);
                }
                WriteEndTagLine(f, "ActionIdentity", depth = depth - 1);
                // The document function code comes from isResponse, not from the action itself.
                this.WriteElementValue(f, "GlobalDocumentFunctionCode", isResponse ? "Response" : "Request", depth);
            }
            else if (hasSignal)
            {
                // For a signal only the wrapper opens here. SignalIdentity is written near the
                // end, just before SignalControl closes.
                WriteStartTagLine(f, "SignalControl", depth++, true);
            }
            if (isResponse)
            {
                WriteStartTagLine(f, "inResponseTo", depth++, true);
                WriteStartTagLine(f, "ActionIdentity", depth++, true);
                WriteElementFromBuffer(f, "GlobalBusinessActionCode", responseActionCode, depth);
                WriteElementFromBuffer(f, "InstanceIdentifier", responseInstanceId, depth);
                if (responseVersion.GetLength() > 0)
                {
                    WriteElementFromBuffer(f, "VersionIdentifier", responseVersion, depth);
                }
                WriteEndTagLine(f, "ActionIdentity", depth = depth - 1);
                WriteEndTagLine(f, "inResponseTo", depth = depth - 1);
            }
            if (hasSignal)
            {
                // A signal reuses actionInstanceId as its own InstanceIdentifier, matching
                // ParseHeaderV1, which reads SignalControl/InstanceIdentifier into the same
                // buffer.
                WriteElementFromBuffer(f, "InstanceIdentifier", actionInstanceId, depth);
            }
            WriteStartTagLine(f, "PartnerRoute", depth++, true);
            WriteStartTagLine(f, "fromPartner", depth++, true);
            WriteStartTagLine(f, "PartnerDescription", depth++, true);
            WriteNestedElement(f, "BusinessDescription", "GlobalBusinessIdentifier", fromPartnerId, depth);
            WriteElementFromBuffer(f, "GlobalPartnerClassificationCode", fromPartnerClassification, depth);
            WriteEndTagLine(f, "PartnerDescription", depth = depth - 1);
            WriteEndTagLine(f, "fromPartner", depth = depth - 1);
            WriteStartTagLine(f, "toPartner", depth++, true);
            WriteStartTagLine(f, "PartnerDescription", depth++, true);
            WriteNestedElement(f, "BusinessDescription", "GlobalBusinessIdentifier", toPartnerId, depth);
            WriteElementFromBuffer(f, "GlobalPartnerClassificationCode", toPartnerClassification, depth);
            WriteEndTagLine(f, "PartnerDescription", depth = depth - 1);
            WriteEndTagLine(f, "toPartner", depth = depth - 1);
            WriteEndTagLine(f, "PartnerRoute", depth = depth - 1);
            // PerformanceControlRequest appears only when at least one of the three durations has
            // text.
            if (acknowledgeAcceptanceDuration.GetLength() > 0 || acknowledgeReceiptDuration.GetLength() > 0 || performDuration.GetLength() > 0)
            {
                WriteStartTagLine(f, "PerformanceControlRequest", depth++, true);
                if (acknowledgeAcceptanceDuration.GetLength() > 0)
                {
                   WriteNestedElement(f, "timeToAcknowledgeAcceptance", "TimeDuration", acknowledgeAcceptanceDuration, depth);
                }
                if (acknowledgeReceiptDuration.GetLength() > 0)
                {
                    WriteNestedElement(f, "timeToAcknowledgeReceipt", "TimeDuration", acknowledgeReceiptDuration, depth);
                }
                if (performDuration.GetLength() > 0)
                {
                    WriteNestedElement(f, "timeToPerform", "TimeDuration", performDuration, depth);
                }
                WriteEndTagLine(f, "PerformanceControlRequest", depth = depth - 1);
            }
            // Closes whichever wrapper was opened above. In the signal case SignalIdentity is
            // written first, so it becomes the last child of SignalControl.
            if (hasAction)
            {
                WriteEndTagLine(f, "ActionControl", depth = depth - 1);
            }
            else if (hasSignal)
            {
                WriteStartTagLine(f, "SignalIdentity", depth++, true);
                WriteElementFromBuffer(f, "GlobalBusinessSignalCode", signalCode, depth);
                WriteElementFromBuffer(f, "VersionIdentifier", signalVersion, depth);
                WriteEndTagLine(f, "SignalIdentity", depth = depth - 1);
                WriteEndTagLine(f, "SignalControl", depth = depth - 1);
            }
            WriteEndTagLine(f, "TransactionControl", depth = depth - 1);
        }

        /// <summary>
        /// Writes the V2 ProcessControl body using fixed indentation levels rather than a running
        /// counter. The order is ActivityControl and MessageControl (roles, services, optional
        /// inReplyTo, Manifest), then usage code, payload binding, PIP fields, quality of service
        /// and initiating partner. buffer is a scratch TextBuffer reused for each attachment value
        /// and for the count.
        /// </summary>
        private void WriteHeaderV2(TextBuffer f)
        {
            TextBuffer buffer = new TextBuffer();
            WriteStartTagLine(f, "ActivityControl", 2, true);
            WriteElementFromBuffer(f, "BusinessActivityIdentifier", activityId, 3);
            WriteStartTagLine(f, "MessageControl", 3, true);
            WriteNestedElement(f, "fromRole", "GlobalPartnerRoleClassificationCode", this.fromRole, 4);
            WriteNestedElement(f, "fromService", "GlobalBusinessServiceCode", fromService, 4);
            if (isResponse)
            {
                WriteStartTagLine(f, "inReplyTo", 4, true);
                WriteStartTagLine(f, "ActionControl", 5, true);
                WriteStartTagLine(f, "ActionIdentity", 6, true);
                WriteElementFromBuffer(f, "GlobalBusinessActionCode", responseActionCode, 7);
                // Message standard and version inside inReplyTo are optional and skipped when
                // empty.
                if (responseMessageStandard.GetLength() > 0)
                {
                    WriteNestedElementBody(f, "messageStandard", "FreeFormText", freeFormTextAttribute.GetText(), responseMessageStandard, 7);
                }
                if (responseVersion.GetLength() > 0)
                {
                    WriteNestedElement(f, "standardVersion", "VersionIdentifier", responseVersion, 7);
                }
                WriteEndTagLine(f, "ActionIdentity", 6);
                WriteNestedElement(f, "messageTrackingID", "InstanceIdentifier", responseInstanceId, 6);
                WriteEndTagLine(f, "ActionControl", 5);
                WriteEndTagLine(f, "inReplyTo", 4);
            }
            WriteStartTagLine(f, "Manifest", 4, true);
            // Each attachment supplies three values: GetHeaderString as an optional description,
            // GetFileName2 as GlobalMimeTypeQualifierCode, and GetContentType as the resource
            // identifier.
            for (int index = 0; index < attachments.GetCount(); index++)
            {
                AttachmentPart attachment = (AttachmentPart)attachments.Get(index);
                WriteStartTagLine(f, "Attachment", 5, true);
                buffer.SetText(attachment.GetHeaderString());
                if (buffer.GetLength() > 0)
                {
                    WriteNestedElementBody(f, "description", "FreeFormText", freeFormTextAttribute.GetText(), buffer, 6);
                }
                buffer.SetText(attachment.GetFileName2());
                WriteElementFromBuffer(f, "GlobalMimeTypeQualifierCode", buffer, 6);
                buffer.SetText(attachment.GetContentType());
                // Adds the cid: prefix unless it is already there: part1 becomes cid:part1, and
                // cid:part1 stays as it is. ParseHeaderV2 strips four characters to undo this.
                if (!buffer.StartsWith("cid:"))
                {
                   buffer.SetText("cid:");
                   buffer.Add(attachment.GetContentType());
                }
                WriteElementFromBuffer(f, "UniversalResourceIdentifier", buffer, 6);
                WriteEndTagLine(f, "Attachment", 5);
            }
            // Recorded here so BeforeRender can compare against it later. The count element below
            // is written from this same number, so it always matches the entries written.
            renderedAttachmentCount = attachments.GetCount();
            buffer.SetText("");
            buffer.Append(renderedAttachmentCount);
            // numberOfAttachments sits inside Manifest after the Attachment entries, at the same
            // level as them.
            WriteNestedElement(f, "numberOfAttachments", "CountableAmount", buffer, 5);
            WriteStartTagLine(f, "ServiceContentControl", 5, true);
            // Only one content block is written; if both flags were true, the action block wins.
            if (hasAction)
            {
                WriteStartTagLine(f, "ActionIdentity", 6, true);
                WriteElementFromBuffer(f, "GlobalBusinessActionCode", actionCode, 7);
                if (actionMessageStandard.GetLength() > 0)
                {
                    WriteNestedElementBody(f, "messageStandard", "FreeFormText", freeFormTextAttribute.GetText(), actionMessageStandard, 7);
                }
                if (actionVersion.GetLength() > 0)
                {
                    WriteNestedElement(f, "standardVersion", "VersionIdentifier", actionVersion, 7);
                }
                WriteEndTagLine(f, "ActionIdentity", 6);
            }
            else if (hasSignal)
            {
                WriteStartTagLine(f, "SignalIdentity", 6, true);
                WriteElementFromBuffer(f, "GlobalBusinessSignalCode", signalCode, 7);
                WriteElementFromBuffer(f, "VersionIdentifier", signalVersion, 7);
                WriteEndTagLine(f, "SignalIdentity", 6);
            }
            WriteEndTagLine(f, "ServiceContentControl", 5);
            WriteEndTagLine(f, "Manifest", 4);
            WriteNestedElement(f, "toRole", "GlobalPartnerRoleClassificationCode", toRole, 4);
            WriteNestedElement(f, "toService", "GlobalBusinessServiceCode", toService, 4);
            WriteEndTagLine(f, "MessageControl", 3);
            WriteEndTagLine(f, "ActivityControl", 2);
            // Usage codes other than 0 and 1 write nothing here.
            switch (usageCode)
            {
                case 0: this.WriteElementValue(f, "GlobalUsageCode", "Test", 2); break;
                case 1: this.WriteElementValue(f, "GlobalUsageCode", "Production", 2); break;
            }
            if (payloadBindingId.GetLength() > 0)
            {
                WriteNestedElement(f, "partnerDefinedPIPPayloadBindingId", "ProprietaryReferenceIdentifier", payloadBindingId, 2);
            }
            WriteNestedElement(f, "pipCode", "GlobalProcessIndicatorCode", pipCode, 2);
            WriteNestedElement(f, "pipInstanceId", "InstanceIdentifier", pipInstanceId, 2);
            WriteNestedElement(f, "pipVersion", "VersionIdentifier", pipVersion, 2);
            // The specification element is left out when the list is empty.
            if (qualityOfService.GetCount() > 0)
            {
                WriteStartTagLine(f, "QualityOfServiceSpecification", 2, true);
                for (int qosIndex = 0; qosIndex < qualityOfService.GetCount(); qosIndex++)
                {
                    NameValuePair element = (NameValuePair)qualityOfService.Get(qosIndex);
                    WriteStartTagLine(f, "QualityOfServiceElement", 3, true);
                    this.WriteElementValue(f, "QualityOfServiceClassificationCode", element.GetName(), 4);
                    this.WriteElementValue(f, "Value", element.GetValue(), 4);
                    WriteEndTagLine(f, "QualityOfServiceElement", 3);
                }
                WriteEndTagLine(f, "QualityOfServiceSpecification", 2);
            }
            // The same flag picks both the opening and closing tag names, so they always match.
            WriteStartTagLine(f, knownPartner ? "KnownInitiatingPartner" : "UnknownInitiatingPartner", 2, true);
            WriteStartTagLine(f, "PartnerIdentification", 3, true);
            if (domain.GetLength() > 0)
            {
                WriteNestedElementBody(f, "domain", "FreeFormText", freeFormTextAttribute.GetText(), domain, 4);
            }
            WriteElementFromBuffer(f, "GlobalBusinessIdentifier", this.initiatingPartnerId, 4);
            if (locationId.GetLength() > 0)
            {
                WriteNestedElement(f, "locationID", "Value", locationId, 4);
            }
            // Only an unknown initiating partner carries a resource locator.
            if (!knownPartner)
            {
                WriteElementFromBuffer(f, "UniformResourceLocator", this.resourceLocator, 4);
            }
            WriteEndTagLine(f, "PartnerIdentification", 3);
            WriteEndTagLine(f, knownPartner ? "KnownInitiatingPartner" : "UnknownInitiatingPartner", 2);
        }

        /// <summary>
        /// Uses the same layout choice as RenderXml. For context values other than 0 and 1, no
        /// field is read.
        /// </summary>
        protected internal override void ParseXml()
        {
            if (base.GetContext() == 1)
            {
                ParseHeaderV2();
                return;
            }
            if (base.GetContext() == 0)
            {
                ParseHeaderV1();
            }
        }

        /// <summary>
        /// Reads the V1 layout. The calls share a current position. TryReadField moves to a path
        /// and reports whether it exists, with its second argument marking the element as required.
        /// ReadFieldRequiring reads the text at a relative path, then climbs by its third argument
        /// from the element it read. For example, GlobalProcessCode with .. returns to
        /// ProcessIdentity, and so does initiatingPartner/GlobalBusinessIdentifier with ../...
        /// </summary>
        private void ParseHeaderV1()
        {
            TryReadField("/ServiceHeader/ProcessControl/ProcessIdentity", true);
            ReadFieldRequiring(this.processCode, "GlobalProcessCode", "..", true);
            ReadFieldRequiring(pipCode, "GlobalProcessIndicatorCode", "..", true);
            ReadFieldRequiring(pipInstanceId, "InstanceIdentifier", "..", true);
            ReadFieldRequiring(pipVersion, "VersionIdentifier", "..", true);
            ReadFieldRequiring(this.initiatingPartnerId, "initiatingPartner/GlobalBusinessIdentifier", "../..", true);
            TryReadField("../ServiceRoute", true);
            ReadFieldRequiring(fromService, "fromService/BusinessServiceDescription/GlobalBusinessServiceCode", "../../..", true);
            ReadFieldRequiring(toService, "toService/BusinessServiceDescription/GlobalBusinessServiceCode", "../../..", true);
            TryReadField("../TransactionControl/PartnerRoleRoute", true);
            ReadFieldRequiring(this.fromRole, "fromRole/PartnerRoleDescription/GlobalPartnerRoleClassificationCode", "../../..", true);
            ReadFieldRequiring(toRole, "toRole/PartnerRoleDescription/GlobalPartnerRoleClassificationCode", "../../..", true);
            TryReadField("../TransactionIdentity", true);
            ReadFieldRequiring(transactionCode, "GlobalTransactionCode", "..", true);
            ReadFieldRequiring(transactionInstanceId, "InstanceIdentifier", "..", true);
            // Climbs from TransactionIdentity back to TransactionControl, so ActionControl and
            // SignalControl are looked up as its children.
            TryReadField("..", true);
            // ActionControl is optional. When it is absent, SignalControl becomes required,
            // because that lookup passes !hasAction.
            if (hasAction = TryReadField("ActionControl", false))
            {
                TryReadField("ActionIdentity", true);
                ReadFieldRequiring(actionCode, "GlobalBusinessActionCode", "..", true);
                ReadFieldRequiring(actionInstanceId, "InstanceIdentifier", "..", true);
                // VersionIdentifier is read only when present, mirroring the writer, which omits
                // it when empty.
                if (this.HasNode("VersionIdentifier"))
                {
                    ReadFieldRequiring(actionVersion, "VersionIdentifier", "..", false);
                }
                // Climbs out of ActionIdentity and ActionControl back to TransactionControl, so
                // the SignalControl check starts from the same place.
                TryReadField("../..", true);
            }
            if (hasSignal = TryReadField("SignalControl", !hasAction))
            {
               TryReadField("SignalIdentity", true);
               ReadFieldRequiring(signalCode, "GlobalBusinessSignalCode", "..", true);
               ReadFieldRequiring(signalVersion, "VersionIdentifier", "..", true);
               // From SignalIdentity, ../InstanceIdentifier reaches SignalControl's own
               // InstanceIdentifier. The value goes into actionInstanceId, the buffer the writer
               // uses for it.
               ReadFieldRequiring(actionInstanceId, "../InstanceIdentifier", "..", true);
               TryReadField("..", true);
            }
            // A header with both wrappers present is rejected with code 3008.
            if (hasAction && hasSignal)
            {
                throw new PgpException(3008, "Cannot specify both a signal and an action.");
            }
            // Re-enters the wrapper found above, because PartnerRoute and inResponseTo sit inside
            // it.
            if (hasAction)
            {
                TryReadField("ActionControl", true);
            }
            else if (hasSignal)
            {
                TryReadField("SignalControl", true);
            }
            TryReadField("PartnerRoute", true);
            // Each climb path has one .. per path level, so every read returns to PartnerRoute.
            ReadFieldRequiring(fromPartnerId, "fromPartner/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier", "../../../..", true);
            ReadFieldRequiring(fromPartnerClassification, "fromPartner/PartnerDescription/GlobalPartnerClassificationCode", "../../..", true);
            ReadFieldRequiring(toPartnerId, "toPartner/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier", "../../../..", true);
            ReadFieldRequiring(toPartnerClassification, "toPartner/PartnerDescription/GlobalPartnerClassificationCode", "../../..", true);
            // From PartnerRoute, ../inResponseTo reaches the sibling inside the same wrapper. It
            // is required for a signal and optional for an action, and isResponse is set from
            // whether it was found, not from GlobalDocumentFunctionCode.
            if (isResponse = TryReadField("../inResponseTo/ActionIdentity", hasSignal))
            {
                ReadFieldRequiring(responseActionCode, "GlobalBusinessActionCode", "..", true);
                ReadFieldRequiring(responseInstanceId, "InstanceIdentifier", "..", true);
            }
        }

        /// <summary>
        /// Reads the V2 layout with the same position-based calls as ParseHeaderV1. Where a climb
        /// path has one more .. than the read path has levels, the position ends one level above
        /// where the read started, and the next relative path depends on that.
        /// </summary>
        private void ParseHeaderV2()
        {
            TryReadField("/ServiceHeader/ProcessControl/ActivityControl", true);
            ReadFieldRequiring(activityId, "BusinessActivityIdentifier", "..", true);
            TryReadField("MessageControl", true);
            ReadFieldRequiring(this.fromRole, "fromRole/GlobalPartnerRoleClassificationCode", "../..", true);
            ReadFieldRequiring(fromService, "fromService/GlobalBusinessServiceCode", "../..", true);
            // isResponse depends only on whether inReplyTo/ActionControl is present. Inside it
            // ActionIdentity is optional, but messageTrackingID is required.
            isResponse = TryReadField("inReplyTo/ActionControl", false);
            if (isResponse)
            {
                if (TryReadField("ActionIdentity", false))
                {
                    ReadFieldRequiring(responseActionCode, "GlobalBusinessActionCode", "..", true);
                    if (TryReadField("messageStandard", false))
                    {
                        ReadFieldRequiring(responseMessageStandard, "FreeFormText", "../..", true);
                    }
                    if (TryReadField("standardVersion", false))
                    {
                        ReadFieldRequiring(responseVersion, "VersionIdentifier", "../..", true);
                    }
                    this.ExpectXPath("..");
                }
                // The four-level climb leaves ActionControl and inReplyTo and returns to
                // MessageControl.
                ReadFieldRequiring(responseInstanceId, "messageTrackingID/InstanceIdentifier", "../../../..", true);
            }
            TryReadField("Manifest", true);
            // Attachment elements are fetched by a 1-based position taken from the list size. For
            // example, with two attachments already in the list, the next lookup is Attachment[3].
            // The loop ends at the first missing index, and new entries are appended to whatever
            // the list already holds.
            while (TryReadField("Attachment[" + (attachments.GetCount() + 1).ToString() + "]", false))
            {
                TextBuffer description = new TextBuffer();
                TextBuffer mimeType = new TextBuffer();
                TextBuffer resourceId = new TextBuffer();
                if (TryReadField("description", false))
                {
                    ReadFieldRequiring(description, "FreeFormText", "../..", true);
                }
                ReadFieldRequiring(mimeType, "GlobalMimeTypeQualifierCode", "..", true);
                // The ../.. climb from UniversalResourceIdentifier leaves the Attachment element,
                // so the next Attachment[n] lookup runs from Manifest.
                ReadFieldRequiring(resourceId, "UniversalResourceIdentifier", "../..", true);
                // Removes the first four characters unconditionally, undoing the cid: prefix the
                // writer adds: cid:part1 becomes part1.
                resourceId.RemoveStart(4);
                AttachmentPart attachment = null;
                if (attachmentSource != null)
                {
                    ObjectList parts = attachmentSource.GetParts();
                    bool found = false;
                    // Scans from attachmentStartIndex and stops at the first part whose content id
                    // equals the resource id after one leading < and one trailing > are removed;
                    // for example, <part1> matches part1. Because the loop condition checks found,
                    // attachment is left on the matched part.
                    for (int partIndex = attachmentStartIndex; partIndex < parts.GetCount() && !found; partIndex++)
                    {
                        attachment = (AttachmentPart)parts.Get(partIndex);
                        string contentId = attachment.GetContentId();
                        if (contentId.StartsWith("<", StringComparison.Ordinal))
                        {
                            contentId = StringHelper.Substring(contentId, 1);
                        }
                        if (contentId.EndsWith(">", StringComparison.Ordinal))
                        {
                            contentId = StringHelper.Substring(contentId, 0, contentId.Length - 1);
                        }
                        found = resourceId.Equal(contentId);
                    }
                    // If none of the scanned parts match, the parser raises 3006.
                    if (!found)
                    {
                        string message = "Cannot find attachment with matching content id.";
                        throw new PgpException(3006, message);
                    }
                    attachment.ParseTransferEncoding(attachmentEncoding);
                }
                else
                {
                    // Without a source, a fresh part holds the MIME type qualifier in FileName2; a
                    // matched part keeps its own value.
                    attachment = new AttachmentPart();
                    attachment.SetFileName2(mimeType.GetText());
                }
                // Both branches store the stripped resource id through SetContentType and the
                // description text through SetContentId2.
                attachment.SetContentType(resourceId.GetText());
                attachment.SetContentId2(description.GetText());
                attachments.AddItem(attachment);
            }
            var countBuffer = new TextBuffer();
            // Read from Manifest, the declared count must equal the number of Attachment elements
            // read, or the parser raises 3008. For example, two entries with a count of 3 fail.
            ReadFieldRequiring(countBuffer, "numberOfAttachments/CountableAmount", "../..", true);
            int count = countBuffer.ToInt();
            if (count != attachments.GetCount())
            {
                throw new PgpException(3008, "Invalid number of attachments.");
            }
            // Recording the count here keeps BeforeRender from marking a freshly parsed header
            // stale.
            renderedAttachmentCount = count;
            TryReadField("ServiceContentControl", true);
            // Follows the same rule as ParseHeaderV1: ActionIdentity is optional, SignalIdentity
            // is then required, and having both is rejected with 3008.
            hasAction = TryReadField("ActionIdentity", false);
            if (hasAction)
            {
                ReadFieldRequiring(actionCode, "GlobalBusinessActionCode", "..", true);
                if (TryReadField("messageStandard", false))
                {
                    ReadFieldRequiring(actionMessageStandard, "FreeFormText", "../..", true);
                }
                if (TryReadField("standardVersion", false))
                {
                    ReadFieldRequiring(actionVersion, "VersionIdentifier", "../..", true);
                }
                TryReadField("..", true);
            }
            hasSignal = TryReadField("SignalIdentity", !hasAction);
            if (hasSignal)
            {
                ReadFieldRequiring(signalCode, "GlobalBusinessSignalCode", "..", true);
                // The ../.. climb from VersionIdentifier returns to ServiceContentControl, like
                // the .. after the action branch, so the toRole path below starts from the same
                // element in both cases.
                ReadFieldRequiring(signalVersion, "VersionIdentifier", "../..", true);
            }
            if (hasAction && hasSignal)
            {
                throw new PgpException(3008, "Cannot specify both a signal and an action.");
            }
            // From ServiceContentControl, ../../toRole goes up through Manifest to MessageControl.
            ReadFieldRequiring(toRole, "../../toRole/GlobalPartnerRoleClassificationCode", "../..", true);
            ReadFieldRequiring(toService, "toService/GlobalBusinessServiceCode", "../..", true);
            TextBuffer usageBuffer = new TextBuffer();
            // GlobalUsageCode is read from ProcessControl, two levels above MessageControl, and
            // matched ignoring case: test gives 0, production gives 1, and anything else raises
            // 3008.
            ReadFieldRequiring(usageBuffer, "../../GlobalUsageCode", "..", true);
            if (usageBuffer.EqualsIgnoreCase("test"))
            {
                usageCode = 0;
            }
            else if (usageBuffer.EqualsIgnoreCase("production"))
            {
                usageCode = 1;
            }
            else
            {
                throw new PgpException(3008, "Unknown value for GlobalUsageCode.");
            }
            if (TryReadField("partnerDefinedPIPPayloadBindingId", false))
            {
                ReadFieldRequiring(payloadBindingId, "ProprietaryReferenceIdentifier", "../..", true);
            }
            // ReadField takes no climb argument, and each following path begins with ../.., so
            // these three reads chain from one PIP element to the next. The last climb returns to
            // ProcessControl.
            ReadField(pipCode, "pipCode/GlobalProcessIndicatorCode", true);
            ReadField(pipInstanceId, "../../pipInstanceId/InstanceIdentifier", true);
            ReadFieldRequiring(pipVersion, "../../pipVersion/VersionIdentifier", "../..", true);
            // The existing quality-of-service list is cleared only when the specification element
            // is present. Its entries are then read by 1-based index, like attachments.
            if (TryReadField("QualityOfServiceSpecification", false))
            {
                qualityOfService.Clear();
                while (TryReadField("QualityOfServiceElement[" + (qualityOfService.GetCount() + 1).ToString() + "]", false))
                {
                    TextBuffer classification = new TextBuffer();
                    TextBuffer value = new TextBuffer();
                    ReadField(classification, "QualityOfServiceClassificationCode", true);
                    // From the classification element, ../Value reaches its sibling, and the ../..
                    // climb returns to QualityOfServiceSpecification for the next index.
                    ReadFieldRequiring(value, "../Value", "../..", true);
                    qualityOfService.AddItem(new NameValuePair(classification.GetText(), value.GetText()));
                }
                TryReadField("..", true);
            }
            // KnownInitiatingPartner is tried first. If it is absent, UnknownInitiatingPartner is
            // required; if it is present, a sibling UnknownInitiatingPartner raises 3008.
            knownPartner = TryReadField("KnownInitiatingPartner", false);
            if (!knownPartner)
            {
                TryReadField("UnknownInitiatingPartner", true);
            }
            else if (knownPartner && TryReadField("../UnknownInitiatingPartner", false))
            {
                throw new PgpException(3008, "Cannot specify both known and unkwnon partner.");
            }
            TryReadField("PartnerIdentification", true);
            // A missing domain element sets DUNS, the same default the reset uses.
            if (TryReadField("domain", false))
            {
                ReadFieldRequiring(domain, "FreeFormText/", "../..", true);
            }
            else
            {
                domain.SetText("DUNS");
            }
            // The identifier is required for a known partner, and for an unknown one it is read
            // only when the node exists.
            if (knownPartner || this.HasNode("GlobalBusinessIdentifier"))
            {
                ReadFieldRequiring(this.initiatingPartnerId, "GlobalBusinessIdentifier", "..", true);
            }
            if (TryReadField("locationID", false))
            {
                ReadFieldRequiring(locationId, "Value/", "../..", true);
            }
            // Only the unknown form reads UniformResourceLocator.
            if (!knownPartner)
            {
                ReadField(this.resourceLocator, "UniformResourceLocator", true);
            }
            TryReadField("..", true);
        }

        /// <summary>
        /// Returns actionInstanceId, which WriteHeaderV1 writes under ActionIdentity or
        /// SignalControl.
        /// </summary>
        public string GetOutputText()
        {
            return actionInstanceId.GetText();
        }

        /// <summary>
        /// Returns activityId, the V2 BusinessActivityIdentifier.
        /// </summary>
        public string IsPlatformSecurityEnabled()
        {
            return activityId.GetText();
        }

        /// <summary>
        /// Returns the FreeFormText attribute text set through ParseIntLenient.
        /// </summary>
        public string GetFreeFormText()
        {
            return freeFormTextAttribute.GetText();
        }

        public string IsWindowsPlatform()
        {
            return this.fromRole.GetText();
        }

        public string IsBuffering()
        {
            return fromService.GetText();
        }

        /// <summary>
        /// Returns includeDeclaration.
        /// </summary>
        public bool GetIgnoreBadAttributePrefixes()
        {
            return includeDeclaration;
        }

        /// <summary>
        /// Returns isResponse.
        /// </summary>
        public bool GetConfiguration()
        {
            return isResponse;
        }

        /// <summary>
        /// Returns responseActionCode.
        /// </summary>
        public string GetCharCount()
        {
            return responseActionCode.GetText();
        }

        /// <summary>
        /// Returns responseMessageStandard, which only the V2 layout reads and writes.
        /// </summary>
        public string WriteFromSources()
        {
            return responseMessageStandard.GetText();
        }

        public string GetResponseVersion()
        {
            return responseVersion.GetText();
        }

        public string GetResponseInstanceId()
        {
            return responseInstanceId.GetText();
        }

        public string GetToRole()
        {
            return toRole.GetText();
        }

        public string GetToService()
        {
            return toService.GetText();
        }

        public bool HasAction()
        {
            return hasAction;
        }

        public string GetActionCode()
        {
            return actionCode.GetText();
        }

        public string GetActionMessageStandard()
        {
            return actionMessageStandard.GetText();
        }

        public string GetActionVersion()
        {
            return actionVersion.GetText();
        }

        public bool HasSignal()
        {
            return hasSignal;
        }

        public string GetSignalCode()
        {
            return signalCode.GetText();
        }

        public string GetSignalVersion()
        {
            return signalVersion.GetText();
        }

        /// <summary>
        /// Returns the raw code. 0 and 1 are the only values WriteHeaderV2 maps to Test and
        /// Production.
        /// </summary>
        public int GetUsageCode()
        {
            return usageCode;
        }

        public string GetPayloadBindingId()
        {
            return payloadBindingId.GetText();
        }

        public string GetPipCode()
        {
            return pipCode.GetText();
        }

        public string GetPipInstanceId()
        {
            return pipInstanceId.GetText();
        }

        public string GetPipVersion()
        {
            return pipVersion.GetText();
        }

        public string GetProcessCode()
        {
            return this.processCode.GetText();
        }

        /// <summary>
        /// Returns the field itself; no copy is made here.
        /// </summary>
        public ObjectList GetQualityOfService()
        {
            return qualityOfService;
        }

        public bool IsKnownPartner()
        {
            return knownPartner;
        }

        public string GetDomain()
        {
            return domain.GetText();
        }

        public string GetInitiatingPartnerId()
        {
            return this.initiatingPartnerId.GetText();
        }

        public string GetLocationId()
        {
            return locationId.GetText();
        }

        public string GetResourceLocator()
        {
            return this.resourceLocator.GetText();
        }

        /// <summary>
        /// Returns the field itself; no copy is made here.
        /// </summary>
        public ObjectList GetAttachments()
        {
            return attachments;
        }

        public string GetFromPartnerId()
        {
            return fromPartnerId.GetText();
        }

        public string GetFromPartnerClassification()
        {
            return fromPartnerClassification.GetText();
        }

        public string GetToPartnerId()
        {
            return toPartnerId.GetText();
        }

        public string GetToPartnerClassification()
        {
            return toPartnerClassification.GetText();
        }

        public string GetTransactionCode()
        {
            return transactionCode.GetText();
        }

        public string GetTransactionInstanceId()
        {
            return transactionInstanceId.GetText();
        }

        public string GetAcknowledgeAcceptanceDuration()
        {
            return acknowledgeAcceptanceDuration.GetText();
        }

        public string GetAcknowledgeReceiptDuration()
        {
            return acknowledgeReceiptDuration.GetText();
        }

        public string GetPerformDuration()
        {
            return performDuration.GetText();
        }

        public void SetActionInstanceId(string value)
        {
            this.SetText(actionInstanceId, value);
        }

        public void SetActivityId(string value)
        {
            this.SetText(activityId, value);
        }

        /// <summary>
        /// Stores the text that WriteHeaderV2 passes with each FreeFormText element.
        /// </summary>
        public void ParseIntLenient(string value)
        {
            this.SetText(freeFormTextAttribute, value);
        }

        public void SetFromRole(string value)
        {
            this.SetText(this.fromRole, value);
        }

        public void SetFromService(string value)
        {
            this.SetText(fromService, value);
        }

        /// <summary>
        /// Assigned directly rather than through the base SetText helper that the text setters use.
        /// </summary>
        public void SetResponse(bool value)
        {
            isResponse = value;
        }

        public void SetResponseActionCode(string value)
        {
            this.SetText(responseActionCode, value);
        }

        /// <summary>
        /// Sets responseMessageStandard, the message standard inside inReplyTo; actions use
        /// SetActionMessageStandard instead.
        /// </summary>
        public void SetMessageStandard(string value)
        {
            this.SetText(responseMessageStandard, value);
        }

        public void SetResponseVersion(string value)
        {
            this.SetText(responseVersion, value);
        }

        public void SetResponseInstanceId(string value)
        {
            this.SetText(responseInstanceId, value);
        }

        public void SetToRole(string value)
        {
            this.SetText(toRole, value);
        }

        public void SetToService(string value)
        {
            this.SetText(toService, value);
        }

        public void SetIncludeDeclaration(bool value)
        {
            includeDeclaration = value;
        }

        /// <summary>
        /// Always leaves the two flags opposite: true gives hasAction true and hasSignal false, and
        /// false gives hasSignal true and hasAction false.
        /// </summary>
        public void SetActionMode(bool value)
        {
            hasAction = !(hasSignal = !value);
        }

        public void SetActionCode(string value)
        {
            this.SetText(actionCode, value);
        }

        public void SetActionMessageStandard(string value)
        {
            this.SetText(actionMessageStandard, value);
        }

        public void SetActionVersion(string value)
        {
            this.SetText(actionVersion, value);
        }

        /// <summary>
        /// Mirror of SetActionMode: true gives hasSignal true and hasAction false, and false gives
        /// the reverse.
        /// </summary>
        public void SetSignalMode(bool value)
        {
            hasSignal = !(hasAction = !value);
        }

        public void SetSignalCode(string value)
        {
            this.SetText(signalCode, value);
        }

        public void SetSignalVersion(string value)
        {
            this.SetText(signalVersion, value);
        }

        /// <summary>
        /// Unlike the text setters, this marks contentStale directly. Values other than 0 and 1 are
        /// stored but render no usage element.
        /// </summary>
        public void SetUsageCode(int value)
        {
            usageCode = value;
            contentStale = true;
        }

        public void SetPayloadBindingId(string value)
        {
            this.SetText(payloadBindingId, value);
        }

        public void SetPipCode(string value)
        {
            this.SetText(pipCode, value);
        }

        public void SetPipInstanceId(string value)
        {
            this.SetText(pipInstanceId, value);
        }

        public void SetPipVersion(string value)
        {
            this.SetText(pipVersion, value);
        }

        public void SetProcessCode(string value)
        {
            this.SetText(this.processCode, value);
        }

        public void SetKnownPartner(bool value)
        {
            knownPartner = value;
        }

        public void SetDomain(string value)
        {
            this.SetText(domain, value);
        }

        public void SetInitiatingPartnerId(string value)
        {
            this.SetText(this.initiatingPartnerId, value);
        }

        public void SetLocationId(string value)
        {
            this.SetText(locationId, value);
        }

        public void SetResourceLocator(string value)
        {
            this.SetText(this.resourceLocator, value);
        }

        /// <summary>
        /// Replaces the list; BeforeRender then compares the new list's count with
        /// renderedAttachmentCount.
        /// </summary>
        public void SetAttachments(ObjectList value)
        {
            attachments = value;
        }

        /// <summary>
        /// Replaces the list used by WriteHeaderV2, whose cast requires every item to be a
        /// NameValuePair.
        /// </summary>
        public void SetQualityOfService(ObjectList value)
        {
            qualityOfService = value;
        }

        public void SetFromPartnerId(string value)
        {
            this.SetText(fromPartnerId, value);
        }

        public void SetFromPartnerClassification(string value)
        {
            this.SetText(fromPartnerClassification, value);
        }

        public void SetToPartnerId(string value)
        {
            this.SetText(toPartnerId, value);
        }

        public void SetToPartnerClassification(string value)
        {
            this.SetText(toPartnerClassification, value);
        }

        public void SetTransactionCode(string value)
        {
            this.SetText(transactionCode, value);
        }

        /// <summary>
        /// Sets transactionInstanceId, the InstanceIdentifier under V1 TransactionIdentity.
        /// </summary>
        public void IsXPathValid(string value)
        {
            this.SetText(transactionInstanceId, value);
        }

        /// <summary>
        /// These durations feed only the PerformanceControlRequest block of WriteHeaderV1.
        /// </summary>
        public void SetAcknowledgeAcceptanceDuration(string value)
        {
            this.SetText(acknowledgeAcceptanceDuration, value);
        }

        public void SetAcknowledgeReceiptDuration(string value)
        {
            this.SetText(acknowledgeReceiptDuration, value);
        }

        public void SetPerformDuration(string value)
        {
            this.SetText(performDuration, value);
        }
    }
}
