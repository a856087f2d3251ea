/*
 * Reads an XML test request into a TestCase, then configures an As2Sender from it and sends one
 * message. LoadTestCase parses a file from ReceiveDirectory through ParseTestCaseXml. That method
 * reads the Description, Transmission and Instructions sections and hands the instruction elements
 * to ParseSendInstructions, ParseReceiveInstructions, ParseUploadInstruction and
 * ParseResponseRule. Every method shares one XmlStreamParser whose current node is set by each
 * ExpectXPath call, so each step re-selects its node before reading. Instruction elements are kept
 * only when their ParticipantID equals ParticipantId. ExecuteTestCase needs a loaded test case and
 * reports its outcome as a string, while ArchiveTestCase moves the processed file to
 * ArchiveDirectory.
 */
using System;
using System.Collections;
using System.Xml;

namespace Ixvazo
{
    /// <summary>
    /// Shared integer codes: requirement levels 1 to 3 and upload formats 1 and 2. The two sets
    /// overlap in value, so compare a field only with codes of its own kind. These are static
    /// fields rather than constants, so they can be reassigned at runtime.
    /// </summary>
    internal class RequirementFormatConstants
    {
        public static int AlwaysRequirement = 1;
        public static int WhenFailedRequirement = 2;
        public static int OptionalRequirement = 3;
        public static int TransportFormat = 1;
        public static int PayloadFormat = 2;
    }

    /// <summary>
    /// Requirement holds a requirement code, or 0 when the Requirement attribute was none of
    /// Always, Optional or WhenFailed.
    /// </summary>
    internal class ResponseRule : RequirementFormatConstants
    {
        public int Requirement;
        public string ResponseId;
    }

    /// <summary>
    /// Format is 0 when the Format attribute is neither Transport nor Payload. MultipartIndex stays
    /// 0 when AppliesTo or its attribute is missing or is not an integer.
    /// </summary>
    internal sealed class UploadInstruction : ResponseRule
    {
        public int Format;
        public int MultipartIndex;
    }

    /// <summary>
    /// ParseSendInstructions builds this from the child elements of one Send instruction.
    /// </summary>
    internal sealed class SendInstructions
    {
        public ResponseRule ReportRule;  // Report
        public UploadInstruction TransportUpload;  // Upload
        /// <summary>
        /// Every Upload in Payload format is appended here in document order, while TransportUpload
        /// keeps only the last Transport one.
        /// </summary>
        public ArrayList PayloadUploads = new ArrayList();  // upload payloads

    }

    /// <summary>
    /// ParseReceiveInstructions fills this with Report and Upload children, as for
    /// SendInstructions, plus one rule per Verify aspect.
    /// </summary>
    internal sealed class ReceiveInstructions : ResponseRule
    {
        public ResponseRule ReportRule;  // Report
        public UploadInstruction TransportUpload;
        public ArrayList PayloadUploads = new ArrayList();  // payload
        public ResponseRule EncryptionRule = null; // confidentiality verification
        public ResponseRule SignatureRule = null; // integretity verification
        public ResponseRule CompressionRule = null; // compression verification
        /// <summary>
        /// Each Content-Disposition Verify element adds an entry here, while the other aspects keep
        /// only their last matching element.
        /// </summary>
        public ArrayList ContentDispositionRules = new ArrayList(); // content-disposition verification
    }

    /// <summary>
    /// ParseTestCaseXml returns this object, and LoadTestCase sets FileName afterwards.
    /// </summary>
    internal sealed class TestCase
    {
        /// <summary>
        /// Parallel to PayloadContentTypes: entry i of both lists describes the same payload part.
        /// ExecuteTestCase uses index 0 as the main payload and the rest as attachments.
        /// </summary>
        public ArrayList PayloadFileNames = new ArrayList();  // filenames to upload for send
        public ArrayList PayloadContentTypes = new ArrayList();  // content-types
        public string FileName;                         // filename
        public string Originator;                         // sender
        public string Recipient;                         // receiver
        public string As2From;                         // sender as2
        public string As2To;                         // receiver as2
        public string Url;                         // url for https request
        public string SmtpTo;                         // email address for smtp transport
        public string Protocol;                         // as1 / as2
        public bool UseTls;                           // TLS
        public bool UseCompression;                           // compresion
        public bool IsSigned;                           // sign
        public bool IsEncrypted;                           // encrypt
        public string SymmetricAlgorithm;                         // symm. algorithm
        public string HashAlgorithm;                         // hash algorithm
        public string EncryptionCertFile;                         // encryption cert
        public string SigningCertFile;                         // signing cert
        public bool MdnEnabled;                           // mdn requested
        public string MdnSigningCertFile;                       // mdn signing cert
        public bool MdnSigned;                         // signed mdn
        public bool MdnSync;                           // sync mdn
        public bool AsyncMdnUseHttps;                         // mdn via https
        public bool IsOriginator;                           // exec send test
        public bool IsRecipient;                           // exec recv test
        public byte[] PayloadBytes;
        public SendInstructions SendPayloadRule;                          // send payload instructions / originator
        public SendInstructions SendMdnRule;                            // send mdn instructions / recipient
        public ReceiveInstructions ReceivePayloadRule;                            // receive verification instructions / receiver
        public ReceiveInstructions ReceiveMdnRule;                             // receive verification instructions / sender
        public ResponseRule EvaluateRule;                           // evaluate test element
    }

  
    /// <summary>
    /// Holds the directories, the participant identity and the XML parser used to load one test
    /// case at a time into currentTestCase.
    /// </summary>
    internal sealed class XmlTestCaseRunner : RequirementFormatConstants
    {
        /// <summary>
        /// Null until LoadTestCase succeeds; a failed load keeps the previous value.
        /// </summary>
        private TestCase currentTestCase;

        public void SetParticipantId(string participantId)
        {
            ParticipantId = participantId;
        }

        /// <summary>
        /// Each directory setter appends a trailing backslash when it is missing, so C:\in becomes
        /// C:\in\, because paths are later formed by plain concatenation such as ReceiveDirectory +
        /// fileName.
        /// </summary>
        public void SetSendDirectory(string directory)
        {
            if (!directory.EndsWith("\\", StringComparison.Ordinal))
            {
                directory += "\\";
            }
            SendDirectory = directory;
        }

        public string GetSendDirectory()
        {
            return SendDirectory;
        }

        public void SetReceiveDirectory(string directory)
        {
            if (!directory.EndsWith("\\", StringComparison.Ordinal))
            {
                directory += "\\";
            }
            ReceiveDirectory = directory;
        }

        public string GetReceiveDirectory()
        {
            return ReceiveDirectory;
        }

        public void SetPayloadDirectory(string directory)
        {
            if (!directory.EndsWith("\\", StringComparison.Ordinal))
            {
                directory += "\\";
            }
            PayloadDirectory = directory;
        }

        public string GetPayloadDirectory()
        {
            return PayloadDirectory;
        }

        public void SetStagingDirectory(string directory)
        {
            if (!directory.EndsWith("\\", StringComparison.Ordinal))
            {
                directory += "\\";
            }
            StagingDirectory = directory;
        }

        public string GetStagingDirectory()
        {
            return StagingDirectory;
        }

        public void SetArchiveDirectory(string directory)
        {
            if (!directory.EndsWith("\\", StringComparison.Ordinal))
            {
                directory += "\\";
            }
            ArchiveDirectory = directory;
        }

        public string GetArchiveDirectory()
        {
            return ArchiveDirectory;
        }

        public void SetResultDirectory(string directory)
        {
            if (!directory.EndsWith("\\", StringComparison.Ordinal))
            {
                directory += "\\";
            }
            ResultDirectory = directory;
        }

        public string GetResultDirectory()
        {
            return ResultDirectory;
        }

        public void SetLabel(string value)
        {
            Label = value;
        }

        public void SetDescription(string value)
        {
            Description = value;
        }

        public void SetTag(string value)
        {
            Tag = value;
        }

        public void SetOwner(string value)
        {
            Owner = value;
        }

        public void SetSource(string value)
        {
            Source = value;
        }

        /// <summary>
        /// Reads the Requirement and ResponseID attributes of the element at path. Any exception
        /// gives null, and so does an element for another participant, so callers must treat null
        /// as meaning there is no rule for this participant.
        /// </summary>
        public ResponseRule ParseResponseRule(string path)
        {
            try
            {
                ResponseRule rule = new ResponseRule();
                xmlParser.ExpectXPath(path);
                // GetAttrValue returns "" for a missing attribute, so an element without
                // ParticipantID matches only when ParticipantId is also empty.
                if (!this.GetAttrValue(path, "ParticipantID").Equals(ParticipantId))
                {
                    return null;
                }
                string participantID = this.GetAttrValue(path, "Requirement");
                string responseId = this.GetAttrValue(path, "ResponseID");
                // Matching is case-sensitive, and an unrecognised value leaves Requirement at 0.
                if (participantID.Equals("Always"))
                {
                    rule.Requirement = RequirementFormatConstants.AlwaysRequirement;
                }
                else
                {
                    if (participantID.Equals("Optional"))
                    {
                        rule.Requirement = RequirementFormatConstants.OptionalRequirement;
                    }
                    else
                    {
                        if (participantID.Equals("WhenFailed"))
                        {
                            rule.Requirement = RequirementFormatConstants.WhenFailedRequirement;
                        }
                    }
                }
                rule.ResponseId = responseId;
                return rule;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds on ParseResponseRule, so the participant filter applies here too, and then adds
        /// Format and MultipartIndex.
        /// </summary>
        public UploadInstruction ParseUploadInstruction(string path)
        {
            try
            {
                ResponseRule rule = this.ParseResponseRule(path);
                if (rule == null)
                {
                    return null;
                }
                UploadInstruction upload = new UploadInstruction();
                upload.Requirement = rule.Requirement;
                upload.ResponseId = rule.ResponseId;
                // Transport maps to 1 and Payload to 2. Anything else leaves Format at 0, and then
                // neither ParseSendInstructions nor ParseReceiveInstructions stores the upload.
                string networkSettings = this.GetAttrValue(path, "Format");
                if (networkSettings.Equals("Transport"))
                {
                    upload.Format = RequirementFormatConstants.TransportFormat;
                }
                else
                {
                    if (networkSettings.Equals("Payload"))
                    {
                        upload.Format = RequirementFormatConstants.PayloadFormat;
                    }
                }
                // A missing AppliesTo reads as "", which Convert.ToInt32 rejects; the catch keeps
                // MultipartIndex at 0 rather than failing the whole upload.
                try
                {
                    string data = path + "/AppliesTo";
                    upload.MultipartIndex = System.Convert.ToInt32(this.GetAttrValue(data, "MultipartIndex"));
                }
                catch
                {
                }
                return upload;
            }
            catch (System.Exception ex)
            {
                DebugLog = DebugLog + "[InSitu.cs] ParseUploadInstructions - Error: " + ex.Message + "\r\n";
                return null;
            }
        }

        /// <summary>
        /// Returns null for another participant's instruction. Otherwise it walks the children by
        /// 1-based position and re-selects each child with ExpectXPath, because ParseResponseRule
        /// and ParseUploadInstruction move the shared parser to other nodes.
        /// </summary>
        public SendInstructions ParseSendInstructions(string path)
        {
            if (!this.GetAttrValue(path, "ParticipantID").Equals(ParticipantId))
            {
                return null;
            }
            SendInstructions instructions = new SendInstructions();
            xmlParser.ExpectXPath(path);
            // The child count is read once, before the loop, while the parser still points at
            // path.
            int PayloadXML = xmlParser.GetChildNodes().Count;
            for (int i = 1; i <= PayloadXML; i++)
            {
                // Builds a positional path such as path + "/[2]" for the second child; the text
                // GetValueText returns for it is compared with the element names.
                string data = path + "/[" + i.ToString() + "]";
                xmlParser.ExpectXPath(data);
                string elementName = xmlParser.GetValueText();
                if (elementName.Equals("Report"))
                {
                    instructions.ReportRule = this.ParseResponseRule(data);
                }
                else
                {
                    if (elementName.Equals("Upload"))
                    {
                        UploadInstruction upload = this.ParseUploadInstruction(data);
                        if (upload != null)
                        {
                            // Uploads with Format 0 are dropped, and null uploads (another
                            // participant or an error) are skipped.
                            if (upload.Format == RequirementFormatConstants.PayloadFormat)
                            {
                                instructions.PayloadUploads.Add(upload);
                            }
                            else
                            {
                                if (upload.Format == RequirementFormatConstants.TransportFormat)
                                {
                                    instructions.TransportUpload = upload;
                                }
                            }
                        }
                    }
                }
            }
            return instructions;
        }
        /// <summary>
        /// Makes two passes over the children. The first collects Report and Upload elements
        /// exactly as ParseSendInstructions does; the second handles Verify elements by their
        /// VerificationAspect attribute.
        /// </summary>
        public ReceiveInstructions ParseReceiveInstructions(string path)
        {
            if (!this.GetAttrValue(path, "ParticipantID").Equals(ParticipantId))
            {
                return null;
            }
            ReceiveInstructions instructions = new ReceiveInstructions();
            xmlParser.ExpectXPath(path);
            int childCount = xmlParser.GetChildNodes().Count;
            for (int i = 1; i <= childCount; i++)
            {
                string data = path + "/[" + i.ToString() + "]";
                xmlParser.ExpectXPath(data);
                string elementName = xmlParser.GetValueText();
                if (elementName.Equals("Report"))
                {
                    instructions.ReportRule = this.ParseResponseRule(data);
                }
                else
                {
                    if (elementName.Equals("Upload"))
                    {
                        UploadInstruction upload = this.ParseUploadInstruction(data);
                        if (upload == null)
                        {
                            continue;
                        }
                        if (upload.Format == RequirementFormatConstants.PayloadFormat)
                        {
                            instructions.PayloadUploads.Add(upload);
                        }
                        else if (upload.Format == RequirementFormatConstants.TransportFormat)
                        {
                            instructions.TransportUpload = upload;
                        }
                    }
                }
            }
            // Errors in the Verify pass are only logged, and the Report and Upload results from
            // the first pass are still returned.
            try
            {
                xmlParser.ExpectXPath(path);
                int verifyChildCount = xmlParser.GetChildNodes().Count;
                for (int j = 1; j <= verifyChildCount; j++)
                {
                    string data = path + "/[" + j.ToString() + "]";
                    xmlParser.ExpectXPath(data);
                    if (xmlParser.GetValueText().Equals("Verify"))
                    {
                        // Encryption, Signature and Compression each overwrite their rule, so the
                        // last matching Verify wins; other aspect names are ignored.
                        string networkSettings = this.GetAttrValue(data, "VerificationAspect");
                        if (networkSettings.Equals("Encryption"))
                        {
                            instructions.EncryptionRule = this.ParseResponseRule(data);
                        }
                        else
                        {
                            if (networkSettings.Equals("Signature"))
                            {
                                instructions.SignatureRule = this.ParseResponseRule(data);
                            }
                            else if (networkSettings.Equals("Compression"))
                            {
                                instructions.CompressionRule = this.ParseResponseRule(data);
                            }
                            else if (networkSettings.Equals("Content-Disposition"))
                            {
                                ResponseRule dispositionRule = this.ParseResponseRule(data);
                                instructions.ContentDispositionRules.Add(dispositionRule);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DebugLog = DebugLog + "[InSitu.cs] ParseReceiveInstructions - Error: " + ex.Message + "\r\n";
            }
            return instructions;
        }

        /// <summary>
        /// Returns the selected node's text, or "" after logging when the selection fails.
        /// </summary>
        private string GetElementValue(string path)
        {
            try
            {
                xmlParser.ExpectXPath(path);
                return xmlParser.GetValueText();
            }
            catch (System.Exception ex)
            {
                DebugLog = DebugLog + "[InSitu.cs] GetElementValue(" + path + ") - Error: " + ex.Message + "\r\n";
                return "";
            }
        }

        /// <summary>
        /// Selects path and returns the named attribute. A missing attribute and any exception both
        /// give "", so callers cannot tell absence from an empty value; errors are appended to
        /// DebugLog.
        /// </summary>
        private string GetAttrValue(string path, string name)
        {
            try
            {
                xmlParser.ExpectXPath(path);
                return this.GetCurrentAttributeValue(name);
            }
            catch (System.Exception ex)
            {
                DebugLog = DebugLog + "[InSitu.cs] GetAttrValue(" + path + ", " + name + ") - Error: " + ex.Message + "\r\n";
                return "";
            }
        }

        /// <summary>
        /// Scans the current node's attributes and returns the first whose local name equals name,
        /// compared case-sensitively; returns "" when none matches.
        /// </summary>
        private string GetCurrentAttributeValue(string name)
        {
            foreach (XmlAttribute attribute in xmlParser.GetAttributeList())
            {
                if (attribute.GetLocalName().Equals(name))
                {
                    return attribute.GetValue();
                }
            }
            return "";
        }

        /// <summary>
        /// The comparison ignores case: "True" or "1" gives true, while "", "yes" or "0" gives
        /// false, so a missing attribute reads as false.
        /// </summary>
        private bool ParseBool(string value)
        {
            value = value.ToLower();
            return value.Equals("true") || value.Equals("1");
        }

        /// <summary>
        /// Reads the whole file into a DOM and fills a TestCase in a fixed order: protocol,
        /// payloads, participants, transport and security settings, MDN settings, headers, then
        /// instructions. Exceptions thrown here propagate, and LoadTestCase wraps them.
        /// </summary>
        public TestCase ParseTestCaseXml(string fileName)
        {
            DebugLog = DebugLog + "[InSitu.cs] Parse XML requested. Filename: " + fileName + "\r\n";
            TestCase testCase = new TestCase();
            testCase.EvaluateRule = null;
            // Prepares the shared parser to build a DOM before ReadFromFile; every later
            // ExpectXPath call selects nodes of this file.
            xmlParser.CloseTagNode();
            xmlParser.SetBuildDom(true);
            xmlParser.ReadFromFile(fileName);
            xmlParser.ExpectXPath(DescriptionPath + "/TargetParticipant");
            xmlParser.GetDomText();
            testCase.Protocol = this.GetAttrValue(DescriptionPath + "/Reason", "Protocol");
            // Only AS2 or AS1, in exact case, is accepted; any other value, including a missing
            // attribute, stops the parse.
            if (!(testCase.Protocol.Equals("AS2") || testCase.Protocol.Equals("AS1")))
            {
                throw new System.Exception("Wrong protocol.");
            }
            // For Multipart-Related, each PayloadPart child adds one file name and one content
            // type. Other child names are skipped, so a payload with no PayloadPart leaves both
            // lists empty.
            if(this.GetAttrValue(TransmissionPath + "/Payload", "Type").Equals("Multipart-Related"))
            {
                xmlParser.ExpectXPath(TransmissionPath + "/Payload");
                int payloadXML = xmlParser.GetChildNodes().Count;
                for (int i = 1; i <= payloadXML; i++)
                {
                    xmlParser.ExpectXPath(TransmissionPath + "/Payload/[" + i.ToString() + "]");
                    if(xmlParser.GetValueText().Equals("PayloadPart"))
                    {
                        string text = this.GetAttrValue((TransmissionPath + "/Payload/[" + i.ToString() + "]"), "Filename");
                        testCase.PayloadFileNames.Add(text);

                        // The content type is "application/" plus the lowercased Type, so XML
                        // gives application/xml, and Binary maps to application/octet-stream.
                        string ipayload = "application/" + this.GetAttrValue((TransmissionPath + "/Payload/[" + i.ToString() + "]"), "Type").ToLower();
                        if(ipayload.Equals("application/binary"))
                        {
                            ipayload = "application/octet-stream";
                        }
                        testCase.PayloadContentTypes.Add(ipayload);
                    }
                }

            } else
            {
                // A single payload adds exactly one entry to each list, even when Filename or Type
                // is missing.
                testCase.PayloadFileNames.Add(this.GetAttrValue(TransmissionPath + "/Payload", "Filename"));
                string attributeValue = "application/" + this.GetAttrValue(TransmissionPath + "/Payload", "Type").ToLower();
                if (attributeValue.Equals("application/binary"))
                {
                    attributeValue = "application/octet-stream";
                }
                testCase.PayloadContentTypes.Add(attributeValue);
            }

            // Prints the payload directory's file names to the console; DirectoryInfo.GetFiles
            // throws when the directory does not exist, which aborts the parse.
            System.IO.DirectoryInfo payloadDirectory = new System.IO.DirectoryInfo(this.GetPayloadDirectory());
            foreach (System.IO.FileInfo payloadFile in payloadDirectory.GetFiles())
            {
                System.Console.WriteLine(payloadFile.Name);
            }

            // Both roles can be true when the originator and recipient carry the same
            // ParticipantID, but at least one must be true or the parse fails.
            testCase.Originator = this.GetAttrValue(TransmissionPath + "/Originator", "ParticipantID");
            testCase.Recipient = this.GetAttrValue(TransmissionPath + "/Recipient", "ParticipantID");
            testCase.IsRecipient = false;
            testCase.IsOriginator = false;
            if (testCase.Originator.Equals(ParticipantId))
            {
                testCase.IsOriginator = true;
            }
            if (testCase.Recipient.Equals(ParticipantId))
            {
                testCase.IsRecipient = true;
            }
            DebugLog = DebugLog + "[InSitu.cs] Sender: " + testCase.Originator + "; Receiver: " + testCase.Recipient + "\r\n";
            if (!testCase.IsOriginator && !testCase.IsRecipient)
            {
                throw new System.Exception("Target system is not the originator or recipient.");
            }
            // Missing flags read as false through ParseBool.
            testCase.UseTls = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/Transport/HTTP", "TLS"));
            testCase.SmtpTo = this.GetAttrValue(TransmissionPath + "/Settings/Transport/SMTP", "To");
            testCase.UseCompression = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity", "Compression"));
            testCase.IsSigned = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity", "Signed"));
            testCase.IsEncrypted = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity", "Encrypted"));
            testCase.Url = this.GetAttrValue(TransmissionPath + "/Settings/Transport/HTTP", "URL");
            DebugLog = DebugLog + "[InSitu.cs] Security: SSL: " + testCase.UseTls.ToString() + " Compression: " + testCase.UseCompression.ToString() + "Sign: " + testCase.IsSigned.ToString() + " Encrypt: " + testCase.IsEncrypted.ToString() + "\r\n";
            // Only 3DES is accepted for encryption and only SHA-1 for signing, and each
            // certificate file name is read only when its feature is on.
            if (testCase.IsEncrypted)
            {
                testCase.SymmetricAlgorithm = this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity/Encryption/SymmetricAlgorithm", "Name");
                if (!testCase.SymmetricAlgorithm.Equals("3DES"))
                {
                    throw new System.Exception("Unsupported symmetric algorithm.");
                }
                testCase.EncryptionCertFile = this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity/Encryption/EncryptionCertificate", "Filename");
            }
            if (testCase.IsSigned)
            {
                testCase.HashAlgorithm = this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity/Signature/HashAlgorithm", "Name");
                if (!testCase.HashAlgorithm.Equals("SHA-1"))
                {
                    throw new System.Exception("Unsupported hashing algorithm.");
                }
                testCase.SigningCertFile = this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity/Signature/SigningCertificate", "Filename");
            }
            try
            {
                // A missing Signed or Sync attribute reads as "", which ParseBool turns into
                // false.
                testCase.MdnSigned = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/MDN", "Signed"));
                if (testCase.MdnSigned)
                {
                    testCase.MdnSigningCertFile = this.GetAttrValue(TransmissionPath + "/Settings/MDN/SigningCertificate", "Filename");
                }
                testCase.MdnSync = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/MDN", "Sync"));
                testCase.MdnEnabled = true;
            }
            catch (System.Exception)  {
                testCase.MdnEnabled = false;
            }
            // Only an asynchronous MDN needs a delivery option. "HTTPS" anywhere in the value, in
            // any case, makes ExecuteTestCase use the HTTPS return URL; an empty value is logged
            // and uses the other URL.
            if (testCase.MdnEnabled && !testCase.MdnSync)
            {
                try
                {
                    string networkSettings = this.GetAttrValue(TransmissionPath + "/Settings/MDN", "Receipt-Delivery-Option");
                    if (networkSettings.Equals(""))
                    {
                        DebugLog += "[InSitu.cs] Error: No Receipt-Delivery-Option for async MDN.\r\n";
                        testCase.AsyncMdnUseHttps = false;
                    }
                    else
                    {
                        DebugLog = DebugLog + "[InSitu.cs] ReceiptDeliveryOption in test case: " + networkSettings + "\r\n";
                        testCase.AsyncMdnUseHttps = !(networkSettings.ToUpper().IndexOf("HTTPS", StringComparison.Ordinal) == -1);
                    }
                }
                catch (System.Exception)
                {
                }
            }
            // Both protocols store into As2From and As2To, but AS1 reads the AS-From and AS-To
            // headers instead.
            if (testCase.Protocol == "AS2")
            {
                testCase.As2From = this.GetAttrValue(TransmissionPath + "/Settings/Headers", "AS2-From");
                testCase.As2To = this.GetAttrValue(TransmissionPath + "/Settings/Headers", "AS2-To");
            }
            else if (testCase.Protocol == "AS1")
            {
                testCase.As2From = this.GetAttrValue(TransmissionPath + "/Settings/Headers", "AS-From");
                testCase.As2To = this.GetAttrValue(TransmissionPath + "/Settings/Headers", "AS-To");
            }
            DebugLog = DebugLog + "[InSitu.cs] AS2From: " + testCase.As2From + "; AS2To: " + testCase.As2To + "\r\n";
            // Each Instructions child for this participant is dispatched by element name and
            // DataType. Send/Payload and Receive/MDN apply to the originator, Send/MDN and
            // Receive/Payload to the recipient, and EvaluateTest fills EvaluateRule; a later
            // matching element replaces an earlier one.
            xmlParser.ExpectXPath(InstructionsPath);
            int instructionCount = xmlParser.GetChildNodes().Count;
            for (int j = 1; j <= instructionCount; j++)
            {
                string data = InstructionsPath + "/[" + j.ToString() + "]";
                // GetAttrValue selects data first, so the filter reads this child's own
                // ParticipantID.
                if (this.GetAttrValue(data, "ParticipantID").Equals(ParticipantId))
                {
                    xmlParser.ExpectXPath(data);
                    if (xmlParser.GetValueText().Equals("Send"))  {
                        if (testCase.IsOriginator && this.GetAttrValue(data, "DataType").Equals("Payload"))
                        {
                            testCase.SendPayloadRule = ParseSendInstructions(data);
                        }
                        if (testCase.IsRecipient && this.GetAttrValue(data, "DataType").Equals("MDN"))
                        {
                            testCase.SendMdnRule = ParseSendInstructions(data);
                        }
                    }
                    if (xmlParser.GetValueText().Equals("Receive"))
                    {
                        if (testCase.IsOriginator && this.GetAttrValue(data, "DataType").Equals("MDN"))
                        {
                            testCase.ReceiveMdnRule = this.ParseReceiveInstructions(data);
                        }
                        if (testCase.IsRecipient && this.GetAttrValue(data, "DataType").Equals("Payload"))
                        {
                            testCase.ReceivePayloadRule = this.ParseReceiveInstructions(data);
                        }
                    }
                    if (xmlParser.GetValueText().Equals("EvaluateTest"))
                    {
                        testCase.EvaluateRule = this.ParseResponseRule(data);
                    }
                }
            }
            DebugLog += "[InSitu.cs] XML was successfully parsed.\r\n";
            return testCase;
        }

        /// <summary>
        /// Null until LoadTestCase succeeds.
        /// </summary>
        public TestCase CurrentTestCase {
            get {
                return currentTestCase;
            }
        }

        /// <summary>
        /// Parses ReceiveDirectory + fileName, which relies on the trailing backslash that
        /// SetReceiveDirectory adds. FileName is set only after a successful parse and holds the
        /// bare name that ArchiveTestCase needs.
        /// </summary>
        public void LoadTestCase(string fileName)
        {
            try
            {
                currentTestCase = this.ParseTestCaseXml(ReceiveDirectory + fileName);
            }
            catch 
            {
                // Any failure is replaced by one exception that carries the whole DebugLog, with a
                // tab inserted before each line break; the original exception is not attached.
                throw new System.Exception("Could not parse test! DebugInfo: " + DebugLog.Replace("\r\n", "\t\r\n"));
            }
            currentTestCase.FileName = fileName;
        }

        /// <summary>
        /// Both getters return "" when no test case is loaded.
        /// </summary>
        public string GetAs2To()
        {
            if (currentTestCase != null)
            {
                return currentTestCase.As2To;
            }
            return "";
        }

        public string GetAs2From()
        {
            if (currentTestCase != null)
            {
                return currentTestCase.As2From;
            }
            return "";
        }

        /// <summary>
        /// Moves the test file from ReceiveDirectory to ArchiveDirectory by copying and then
        /// deleting, and returns "" on success. A failed copy returns its message at once and
        /// leaves the source in place; File.Copy without overwrite also fails when the archive
        /// already holds that name. A failed delete returns " | " plus the message and keeps the
        /// archived copy.
        /// </summary>
        public string ArchiveTestCase(TestCase testCase)
        {
            string text = testCase.FileName;
            string errors = "";
            try
            {
                System.IO.File.Copy(ReceiveDirectory + text, ArchiveDirectory + text);
            }
            catch (System.Exception ex)
            {
                return errors + ex.Message;
            }
            try
            {
                System.IO.File.Delete(ReceiveDirectory + text);
            }
            catch (System.Exception ex)
            {
                errors = errors + " | " + ex.Message;
            }
            return errors;
        }

        /// <summary>
        /// XPath roots for the three sections of the request document.
        /// </summary>
        private static string DescriptionPath = "/InSituTestRequest/Description";
        private static string TransmissionPath = "/InSituTestRequest/Transmission";
        private static string InstructionsPath = "/InSituTestRequest/Instructions";

        /// <summary>
        /// Compared with ParticipantID attributes throughout parsing; an empty value matches only
        /// elements whose attribute is missing or empty.
        /// </summary>
        public string ParticipantId = "";  // participantID
        public string SendDirectory = "";  // workdir
        public string ReceiveDirectory = "";  // orderdir
        public string PayloadDirectory = "";  // attachmentdir
        public string StagingDirectory = "";
        public string ArchiveDirectory = "";  // doneorderdir
        public string ResultDirectory = "";
        public string Label = "";
        public string Description = "";
        public string Tag = "";
        public string Owner = "";
        public string Source = "";
        /// <summary>
        /// The single parser shared by every parse method; its current node changes with each
        /// ExpectXPath call, so methods re-select before reading.
        /// </summary>
        private XmlStreamParser xmlParser = new XmlStreamParser(null, new object());
        /// <summary>
        /// Collects log lines across calls; LoadTestCase and ExecuteTestCase include its whole
        /// content in their error text.
        /// </summary>
        public string DebugLog = "";

        /// <summary>
        /// Configures the sender from currentTestCase in a first try block and sends in a second,
        /// so configuration errors and send errors come back with different prefixes. Returns "OK"
        /// only when SendMessage completes without throwing.
        /// </summary>
        public string ExecuteTestCase(As2Sender sender)
        {
            try
            {
                // The profile store receives the send directory and the "self" partner before the
                // test-case check, and GetOrganization below must then return non-null.
                ProfileStore profileStore = new ProfileStore(null, this);
                profileStore.ParseIntLenient(this.GetSendDirectory());
                profileStore.SelectPartner("self");

                

                if (this.currentTestCase == null)
                {
                    throw new System.Exception("No test case!");
                }
                
                
               
                // The first entry in the payload lists becomes the main payload on the
                // SignatureInfo returned by the sender. An empty list makes the ArrayList indexer
                // throw, which is reported as a configuration error.
                SignatureInfo payloadInfo = sender.IsPlatformSecurityEnabled();
                payloadInfo.SetFileName(this.PayloadDirectory + (string)this.currentTestCase.PayloadFileNames[0]);
                payloadInfo.SetContentType((string)this.currentTestCase.PayloadContentTypes[0]);
                // The remaining entries become attachments built from PayloadDirectory plus the
                // file name; their content types are not used here.
                if (this.currentTestCase.PayloadFileNames.Count > 1) {
                    for (int i = 1; i < this.currentTestCase.PayloadFileNames.Count; i++) {
                        MimeAttachment attachment = new MimeAttachment(this.PayloadDirectory + (string)this.currentTestCase.PayloadFileNames[i]);
                        sender.GetEncodeUrl().Add(attachment);
                    }
                }

                sender.As2From = this.currentTestCase.As2From;
                sender.As2To = this.currentTestCase.As2To;
                sender.SetLogDirectory(this.ResultDirectory);
                DebugLog = DebugLog + "[InSitu.cs] Performing test. AS2From: " + sender.As2From + "; AS2To = " + sender.As2To + "\r\n";

                if (profileStore.GetOrganization() == null)
                {
                    throw new System.Exception("Could not load personal information.");
                }
                sender.SetUrl(this.currentTestCase.Url);

                // Compression format 1 is set only when compression is requested; otherwise the
                // sender's existing setting stays.
                if (this.currentTestCase.UseCompression)
                {
                    sender.SetCompressionFormat(1);
                }
                if (this.currentTestCase.IsSigned)
                {
                    sender.SetSigningCertificate(profileStore.GetEncryptionCert());
                }
                // Without encryption the algorithm is set to "". With encryption, the recipient
                // certificate list is cleared and replaced by the single certificate file named in
                // the test case, resolved against ReceiveDirectory with Path.Combine.
                if (!this.currentTestCase.IsEncrypted)
                {
                    sender.SetEncryptionAlgorithm("");
                }
                else
                {
                    sender.CmsEngine.GetRecordFile().Clear();
                    sender.CmsEngine.GetRecordFile().Add(new CertificateManager2(System.IO.Path.Combine(this.ReceiveDirectory, this.currentTestCase.EncryptionCertFile)));
                }
                // MDNs are requested back to the sender's own As2From. An unsigned MDN clears the
                // MDN options, while a signed one loads the receipt signer certificate from
                // ReceiveDirectory.
                if (this.currentTestCase.MdnEnabled)
                {
                    sender.SetMdnTo(sender.As2From);
                    if (!this.currentTestCase.MdnSigned)
                    {
                        sender.SetMdnOptions("");
                    }
                    else
                    {
                        sender.SetReceiptSignerCertificate(new CertificateManager2(System.IO.Path.Combine(this.ReceiveDirectory, this.currentTestCase.MdnSigningCertFile)));
                    }
                    // For an async MDN the return URL comes from the profile: the AsyncMDNSSLUrl
                    // setting when HTTPS was requested, and GetAsyncMdnUrl otherwise.
                    if (!this.currentTestCase.MdnSync)
                    {
                        if (this.currentTestCase.AsyncMdnUseHttps)
                        {
                            string asyncMdnUrl = profileStore.GetSetting("AsyncMDNSSLUrl");
                            sender.SetAsyncMdnUrl(asyncMdnUrl);
                        }
                        else
                        {
                            sender.SetAsyncMdnUrl(profileStore.GetAsyncMdnUrl());
                        }
                    }
                }
                DebugLog += "[InSitu.cs] Set all InSitu configuration.";
                // The test case and this runner are passed to the sender last, after all other
                // settings.
                sender.SetInSituTest(this.currentTestCase);
                sender.SetInSituInfo(this);
            }
            catch (System.Exception ex)
            {
                return " ERROR: " + ex.Message + "; \r\nDebug Info: " + DebugLog;
            }
            try
            {
                sender.SendMessage();
                DebugLog += "[InSitu.cs] InSitu test was successful.";
                return "OK";
            }
            catch (System.Exception ex)
            {
                // The returned text for a send failure includes the sender's debuginfo value from
                // ApplyConfig.
                return "[InSitu.cs] ERROR in InSitu: " + sender.ApplyConfig("debuginfo") + " - " + ex.Message;
            }
        }

    }
}
