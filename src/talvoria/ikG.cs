/*
 * Turns HTML or plain input into a plain-text rendering and a rewritten HTML copy, then packs them
 * with images, linked files and attachments into a MIME message. Input set through ff, M or fx is
 * read by LoadContent. When parseHtml is on, the parser calls back EF, EA, yP, yk and the other
 * handlers, which fill plainText and htmlText and collect image and link items whose references
 * become cid: URLs. WF runs Convert, which marks the object busy under a lock on r and calls L to
 * build the MIME output into a temporary file or memory. It then deletes the temporary file and
 * returns the status to Idle. tC or ResetState starts everything over.
 */
using System;
using System.Globalization;
using System.IO;

namespace talvoria
{
    /**
     * Converts HTML content into plain text and HTML alternatives and builds a MIME message that
     * carries them together with embedded images, linked resources and attachments.
     */
    internal class ikG : ifU, iPB
	{
        private const char LessThanMarker = '\u0001';
        private const char GreaterThanMarker = '\u0002';
        private const char AmpersandMarker = '\u0003';
        private const char NbspMarker = '\u0004';
        private const char QuoteMarker = '\u0005';
        /// <summary>
        /// Values of status, returned by Wt and passed as the mode to Convert.
        /// </summary>
        private const int Idle = 0;
        private const int Converting = 1;
        /// <summary>
        /// Guarded by the lock on r in Convert; any value other than Idle makes a second WF throw
        /// error 166.
        /// </summary>
        private int status = Idle;
        private bool useTempFile = true;
        private bool overrideFileName;
        private bool parseHtml;
        private bool inPre;
        private bool inStyle;
        /// <summary>
        /// Set by L after it builds the message. Convert skips L while this is true and clears it
        /// in its finally block, so each WF conversion rebuilds the output.
        /// </summary>
        private bool converted;
        private bool convertImgDataToCid;
        private bool removeStyleContent;

        protected internal RBz cuf;	// temporary holding file that is used if UseTempFile is enabled
        private RCU plainText;	// plain text built during conversion process
        private RCU htmlText;	// HTML text built during conversion process
        private RCD inputStream;	// input stream holding the content to convert
        private iNz htmlParser;	// parser that reports the HTML content to this object
        /// <summary>
        /// Receives events from the forwarding handlers near the end of the class. It stays null
        /// when the listener object is not an iwj, and events are then dropped.
        /// </summary>
        private iwj listener;
        /// <summary>
        /// Value of the last BASE HREF seen by yP. Relative attribute values are combined with it,
        /// and an absolute base (one containing "://") leaves them unrewritten.
        /// </summary>
        private string baseHref = "";
        private RCi images = new RCi();	// embedded images in message
        private RCi links = new RCi();	// embedded links in message
        private RCi attachments = new RCi();	// attachments added to message
        /// <summary>
        /// MIME headers produced by L for the outermost part; WW appends them to the base headers
        /// and WN clears them.
        /// </summary>
        private string mimeHeaders = "";
        /// <summary>
        /// Directory against which relative image and link paths are resolved in L; fP stores "."
        /// in place of an empty value.
        /// </summary>
        private string currentDirectory = "";
        private string inputFile = "";
        private string inputText = "";
        private string tempFilePath = "";
        /// <summary>
        /// Transfer encoding code given to the text parts in L, readable and writable through the
        /// MessageTextEncoding setting.
        /// </summary>
        private int messageTextEncoding = 1;
        private string outerContentType = "";	// override outer content type - allows subtype control

        /**
         * Create a new converter object.
         */
        public ikG(object listenerObject, object runtime) : base(listenerObject, runtime)
        {
            // Only an iwj listener is kept; any other object is still handed to the base
            // constructor.
            if (listenerObject is iwj)
            {
                listener = (iwj)listenerObject;
            }
            // ResetState creates the buffers and the parser, so every method that touches
            // plainText, htmlText or htmlParser depends on this call.
            ResetState();
        }

        /**
         * Reset all values as if this object had been newly created and set up the output buffers
         * and the HTML parser.
         */
        private void ResetState()
        {
            status = Idle;
            useTempFile = true;
            overrideFileName = false;
            parseHtml = false;
            inPre = false;
            inStyle = false;
            converted = false;
            baseHref = "";

            images = new RCi();
            links = new RCi();
            attachments = new RCi();

            cuf = null;
            plainText = null;
            htmlText = null;
            mimeHeaders = "";
            currentDirectory = "";
            inputFile = "";
            inputText = "";
            tempFilePath = "";
            messageTextEncoding = 1;
            removeStyleContent = false;

            outerContentType = "";

            inputStream = null;
            htmlParser = null;

            // The parser is created with this object as its handler, so its callbacks (EF, yP, yk,
            // Sb and others) write into the two buffers made just above.
            plainText = new RCU();
            htmlText = new RCU();
            htmlParser = new iNz(this, ((RHH)this).r);
            // Comments are reported to Et, and a bare '<' is not rejected while parsing.
            htmlParser.M("HTMLComments=true");
            htmlParser.M("ValidateLessThanSign=false");
        }

        /**
         * Reset all values as if this object had been newly created.
         */
        public override void tC()
        {
            ResetState();
        }

        /**
         * Free up all internal resources used.
         */
        public override void kt(bool disposing)
        {
            // The parser is disposed before the base cleanup; the buffers and item lists get no
            // explicit release here.
            if (htmlParser != null)
            {
                htmlParser.Dispose();
            }

            base.kt(disposing);
        }

        public override void kV(object target)
        {
            // Replaces the listener only when the new target is an iwj. Otherwise the old listener
            // stays and only the base class sees the target.
            if (target is iwj)
            {
                listener = (iwj)target;
            }
            base.kV(target);
        }

        /**
         * Converts the content while tracking the converter status.
         *
         * Throws RBi if conversion fails.
         */
        public override void WF()
        {
            // Runs the full conversion: busy check, MIME build, temporary file cleanup and return
            // to Idle.
            Convert(Converting);
        }

        /**
         * Converts the content using the base conversion.
         *
         * Throws RBi if conversion fails.
         */
        public override void tQ()
        {
            // Idle mode skips the status tracking and only calls tk in the base class.
            Convert(Idle);
        }

        /**
         * This method returns the current status of the converter.
         *
         * @return An int representing the current status of the converter object.<PRE>
         * 0 Idle
         * 1 Converting
         */
        public override int Wt()
        {
            return status;
        }

        public override string WW()
        {
            // mimeHeaders is empty until L has run, so before conversion this returns only the
            // base headers.
            return base.WW() + mimeHeaders;
        }

        public string J()
        {
            return tempFilePath;
        }

        public void f(string value)
        {
            // The path is stored after passing through RHz.L; L hands it to RBz.c when a temporary
            // file is created.
            tempFilePath = RHz.L(value);
        }

        public string M()
        {
            return outerContentType;
        }

        public void g(string value)
        {
            outerContentType = value;
        }

        public bool Y()
        {
            return useTempFile;
        }

        public void K(bool value)
        {
            useTempFile = value;
        }

        /**
         * Return true if a temporary holding file will be used during the conversion process.
         * Effectively copies the property value, and allows for a WEB service override.
         *
         * @return Whther a temp file will be used during conversion.
         */
        protected internal virtual bool WA()
        {
            // L checks this method instead of the field, so a subclass can force or disable the
            // temporary file without changing the UseTempFile setting.
            return useTempFile;
        }

        /**
         * Code behind to convert MimeContents to PlainText and HTML, that builds the actual MIME data.
         *
         * Throws RBi if conversion fails.
         */
        protected internal void L()
        {
            // Holds either a stream over the temporary file or an in-memory RCQ; the finally block
            // closes it whatever happens.
            RCD output = null;

            try
            {
                // Create a temporary holding file
                if (WA())
                {
                    // A failure to open the stream is turned into RBi with code RHH.O. The file
                    // object is kept in cuf so Convert can delete it afterwards.
                    cuf = RBz.c(tempFilePath);
                    try
                    {
                        output = new RCP(new RCB(cuf));
                    }
                    catch (IOException)
                    {
                        throw new RBi(RHH.O, "Error creating temporary file.");
                    }
                }
                else
                {
                    output = new RCQ();
                }

                // Create the message holding charset, parts, and attachments.
                ixO alternativePart = null;
                ixO message = new ixO(null, ((RHH)this).r);	// used to knit everything together.
                // One part for the body plus one per item. With 2 images, 1 attachment and no
                // links this is 4, and the body sits at index 0.
                int partCount = 1 + images.T() + attachments.T() + links.T();	// total message parts always 1 + images and other attachments

                // If this is a message body with no "attachments", only output as plain text.
                if (partCount == 1 && htmlText.U == 0)
                {	// no MIME attachments
                    // No items and no HTML: the plain text alone becomes the output, and the
                    // headers are passed to uk.
                    base.PN(plainText.p());
                    uk(WW());
                }
                // Otherwise, create a multipart/mixed message
                else
                {
                    message.M("MaxParts=" + partCount + 3);
                    // The part list is emptied and refilled with exactly partCount blank parts, so
                    // the index-based setters below can address parts 0 to partCount-1.
                    message.EW().Clear();
                    for (int index = 0; index < partCount; ++index)
                    {
                        message.EW().Add(new ixl());
                    }

                    // If there's any HTML data, output it together with the plain text.
                    if (htmlText.U > 0)
                    {
                        // A two-part multipart/alternative container: index 0 holds the plain text
                        // and index 1 the HTML, both using messageTextEncoding.
                        alternativePart = new ixO(null, ((RHH)this).r);
                        alternativePart.EW().Add(new ixl());
                        alternativePart.EW().Add(new ixl());
                        alternativePart.Pu(((RHH)this).e());
                        alternativePart.xA("multipart/alternative");
                        // Both texts go through u.c before being stored as part bodies, and u.I
                        // supplies the charset parameter when it is not empty.
                        alternativePart.YE(0, u.c(plainText.p()));
                        alternativePart.U(0, "text/plain");
                        alternativePart.c(0, messageTextEncoding);
                        alternativePart.YE(1, u.c(htmlText.p()));
                        alternativePart.c(1, messageTextEncoding);
                        alternativePart.U(1, "text/html");
                        String charset = u.I();
                        if (charset.Length > 0)
                        {
                            alternativePart.K(0, "charset=\"" + charset + "\"");
                            alternativePart.K(1, "charset=\"" + charset + "\"");
                        }
                        if (partCount > 1)
                        {
                            // When other parts are present, the container is finished with EB. Its
                            // body (EG), encoding code 4 and headers (EK) then become part 0 of
                            // the outer message.
                            alternativePart.EB();
                            message.YE(0, alternativePart.EG());
                            message.c(0, 4);
                            message.YQ(0, alternativePart.EK());
                        }
                        else
                        {
                            alternativePart.xy(output);	// Let mailpart write out its own headers and body
                            // Without other parts, the alternative container is the whole message:
                            // it writes itself to output, and its headers become the outer
                            // headers.
                            mimeHeaders = alternativePart.EK();
                            base.PN("\r\nThis is a message encoded in MIME format.\r\n\r\n");
                            if (WA())
                            {
                                base.I(cuf.bg());
                            }
                        }
                    }
                    // There are no HTML contents. Output only plain text, if any content exists
                    else if (partCount > 1)
                    {
                        // Plain-text body with items: part 0 carries the text as text/plain, with
                        // a charset parameter when u.I is not empty.
                        if (u.I().Length != 0)
                        {
                            message.K(0, "charset=\"" + u.I() + "\"");
                        }
                        message.YE(0, plainText == null ? "" : u.c(plainText.p()));
                        message.U(0, "text/plain");
                        message.c(0, messageTextEncoding);
                    }
                    else
                    {
                        base.PN(plainText.p());	// only content is a plaintext string
                    }

                    // Add Body content if the message has multiple body parts
                    if (partCount > 1)
                    {
                        // The OuterMimeContentType setting wins. Otherwise any embedded image
                        // makes the message multipart/related, and attachments or links alone give
                        // multipart/mixed.
                        if (outerContentType.Length > 0)
                        {
                            message.xA(outerContentType);
                        }
                        else
                        {
                            if (images.T() > 0)
                            {
                                message.xA("multipart/related");
                            }
                            else
                            {
                                message.xA("multipart/mixed");
                            }
                        }
                        int partIndex = 1;	// 1-based index where the attachments begin

                        // images
                        for (int imageIndex = 0; imageIndex < images.T(); ++imageIndex)
                        {
                            // Each image goes to its own part after the body, and its file name is
                            // resolved against currentDirectory first.
                            String fileName = z(imageIndex).T();
                            fileName = ResolvePath(fileName);

                            byte[] data = z(imageIndex).M();
                            // data embedded from item's Data property
                            if (data != null && data.Length != 0)
                            {
                                // Images taken from a data: URL carry their own bytes, so they
                                // need no file; the content type comes from the item.
                                message.YE(partIndex, ((ikR)images.v(imageIndex)).M());
                                message.U(partIndex, ((ikT)z(imageIndex)).J());
                            }
                            // references a file path in the item's FileName property
                            else
                            {
                                // File-based images must exist on disk; otherwise RBi 303 stops
                                // the build.
                                CheckFileExists(fileName);
                                message.n(partIndex, fileName);
                            }
                            String contentId = ((ikT)z(imageIndex)).M();
                            // The content id is wrapped in angle brackets and the part is marked
                            // inline, so the HTML's cid: references can find it.
                            message.g(partIndex, "<" + contentId + ">");
                            message.B(partIndex, "inline");
                            ++partIndex;
                        }

                        // other attachments
                        for (int attachmentIndex = 0; attachmentIndex < n(); ++attachmentIndex)
                        {
                            // Attachment objects go into the part list as they are, each taking
                            // the slot at partIndex.
                            RCi parts = message.EW();
                            imO attachment = (imO)attachments.s(attachmentIndex);
                            if (overrideFileName)
                            {
                                attachment.dd(attachment.p());
                            }

                            parts.Y(attachment, partIndex);
                            ++partIndex;
                        }
                        // embedded links
                        for (int linkIndex = 0; linkIndex < links.T(); ++linkIndex)
                        {
                            string linkPath, linkCid;
                            // The content id is looked up with the unresolved name, the same form
                            // yP recorded. Only after that is the path resolved for reading.
                            linkPath = GetLinkFileName(linkIndex);

                            linkCid = GetLinkCid(linkIndex, linkPath);
                            linkPath = ResolvePath(linkPath);

                            CheckFileExists(linkPath);
                            message.n(partIndex, linkPath);
                            message.g(partIndex, "<" + linkCid + ">");
                            message.c(partIndex, 2);
                            String extension = "";
                            // The extension starts at the last dot, so "style.min.css" gives
                            // ".css". The comparison is case-sensitive, so ".CSS" falls through to
                            // the stored content type.
                            if (linkPath.LastIndexOf(".", StringComparison.Ordinal) >= 0)
                            {
                                extension = RHz.IM(linkPath, linkPath.LastIndexOf(".", StringComparison.Ordinal));
                            }
                            if (extension.Equals(".css"))
                            {
                                message.c(partIndex, 1);
                                message.U(partIndex, "text/css");
                            }
                            else
                            {
                                message.c(partIndex, 2);
                                message.U(partIndex, GetLinkContentType(linkIndex));
                            }
                            ++partIndex;
                        }
                        // Write out the message using MailPart's xy method to properly write out headers
                        message.xy(output);
                        // The outer part's headers are kept for WW, and only a fixed preamble goes
                        // into the text. When a temporary file is used, its path is handed to the
                        // base class through I.
                        mimeHeaders = message.EK();
                        base.PN("\r\nThis is a message encoded in MIME format.\r\n\r\n");
                        if (WA())
                        {
                            base.I(cuf.bg());
                        }
                    }
                }
                // Add contents to MimeStream if a holding file is not used
                if (!WA())
                {
                    // Without a temporary file, the in-memory output is turned into text by RHz.HB
                    // and appended to the base text set just before.
                    base.PN(base.Wy() + RHz.HB(((RCQ)output).X()));
                }

                // Set only when every step above succeeded; an exception leaves it false.
                converted = true;
            }
            finally
            {
                // Errors while closing are swallowed, so they cannot replace an exception thrown
                // by the build.
                if (output != null)
                {
                    try
                    {
                        output.tG();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /**
         * Perform a conversion of the content.
         */
        private void Convert(int mode)
        {
            // tQ passes Idle, which delegates to tk and never touches status. WF passes
            // Converting, and any other mode does nothing.
            if (mode == Idle)
            {
                tk();
                return;
            }
            else if (mode != Converting)
            {
                return; // return because only these actions are supported presently.
            }

            // Update state
            object lockObject = ((RHH)this).r;
            var lockTaken = false;
            try
            {
                // The lock on r makes the busy check and the status change one step, so two
                // concurrent WF calls cannot both start.
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                if (status != Idle)
                {
                    throw new RBi(166, "Busy performing current action.");
                }
                // tE runs before status changes, while the lock is still held.
                tE();
                status = mode;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }

            // code behind & cleanup the current execution state
            try
            {
                if (!converted)
                {
                    L();
                }
                // ue(3) runs only if L did not throw; the finally block runs either way.
                ue(3);
            }
            finally
            {
                // Cleared so that the next WF builds a new message.
                converted = false;
                // Free the temporary file, if it was used
                if (cuf != null)
                {
                    try
                    {
                        cuf.q();
                    }
                    catch (Exception)
                    {
                        // A failed delete is reported through GP as error 304 instead of being
                        // thrown, and cuf is dropped regardless.
                        GP(new RBi(304, "Could not delete temporary file \"" + cuf.p() + "\"."));
                    }
                    // effectively ignore the exception;
                    cuf = null;
                }

                // Update state
                lockObject = ((RHH)this).r;
                lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                    // Status goes back to Idle under the same lock even when L failed, so the
                    // object can be used again.
                    status = Idle;
                    tr();
                    ((RHH)this).c();
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }
        }


        /**
         * Clear all headers.  This should only be called from within this class.  It is not a property.
         */
        protected internal override void WN()
        {
            // Clearing headers here also drops every attachment.
            if (attachments != null)
            {
                attachments.Clear();
            }

            base.WN();
            mimeHeaders = "";
        }

        // Reads or writes a configuration setting by name.
        protected internal override string QZ(RHB setting)
        {
            // Each branch reads when setting.T() is true and returns the value. Otherwise it
            // writes and falls through to return an empty string.
            if (setting.w("CurrentDirectory"))
            {
                if (setting.T()) return JJ();
                this.fP(setting.w());
            }
            else if (setting.w("TempFilePath"))
            {
                if (setting.T()) return J();
                this.f(setting.w());
            }
            else if (setting.w("OuterMimeContentType"))
            {
                if (setting.T()) return M();
                g(setting.w());
            }
            else if (setting.w("OverrideFilename"))
            {
                if (setting.T()) return v().ToString();
                Y(setting.U());
            }
            else if (setting.w("AttachmentType"))
            {
                // The attachment index for this setting comes from setting.s().
                int index = setting.s();
                if (setting.T()) return ((ixl)(imO)attachments.s(index)).J();
                ((imO)attachments.s(index)).M(setting.w());
            }

            else if (setting.w("MessageTextEncoding"))
            {
                if (setting.T()) return messageTextEncoding.ToString();
                messageTextEncoding = setting.D();
            }
            else if (setting.w("HTMLComments"))
            {
                // HTMLComments is handed to the parser, which holds that option.
                return htmlParser.QZ(setting);
            }
            else if (setting.w("UseTempFile"))
            {
                if (setting.T()) return Y().ToString();
                K(setting.U());
            }
            else if (setting.w("AttachmentEncoding"))
            {
                int index = setting.s();
                if (setting.T()) return ((imO)attachments.s(index)).f().ToString();
                ((imO)attachments.s(index)).K(setting.D());
            }
            else if (setting.w("ConvertImgData2CID"))
            {
                if (setting.T()) return convertImgDataToCid.ToString();
                convertImgDataToCid = setting.U();
            }
            else if (setting.w("RemoveStyleContent"))
            {
                if (setting.T()) return removeStyleContent.ToString();
                removeStyleContent = setting.U();
            }
            else // no matching id
            {
                // Unknown names go to the base class, and its result is returned as is.
                return base.QZ(setting);
            }
            return "";
        }

        /**
         * Set the content of the object to be the content of another InputStream.
         *
         * @param stream The stream that contains the input.
         */
        public void M(RCD stream)
        {
            // The stream is used only when no input text is set, because LoadContent prefers
            // inputText.
            inputStream = stream;

            LoadContent();
        }

        /* Throws if the given file does not exist. */
        private void CheckFileExists(String path)
        {
            // RBz(path).w() is the existence test; a missing file raises RBi 303 with the path in
            // the message.
            if (!new RBz(path).w())
            {
                throw new RBi(303, "File '" + path + "' does not exist.");
            }
        }

        // ----- Modify Attachments -----

        /**
         * Return a list containing any attachments that have been added.
         *
         * @return ArrayList A list of attachments to be in the converted message.
         */
        public RCi s() {
            return attachments;
        }

        /**
         * Get the attachment at the given index.
         *
         * @return The attachment.
         */
        public imO c(int index) {
            // J checks the index and creates the entry on first access, so a valid index yields an
            // existing attachment.
            J(index);
            return (imO)attachments.v(index);
        }

        /**
         * Validate the attachment index and create the attachment if it has not been set yet.
         */
        internal void J(int index)
        {
            // Valid indexes run from 0 to count-1, so the list must already have been sized, for
            // example by R.
            if (index < 0 || index >= attachments.T())
            {
                throw new RBi(202, "Invalid AttachmentIndex.");
            }

            // Slots created by resizing can hold null; they are filled lazily with a new imO.
            if (attachments.v(index) == null)
            {
                attachments.Y(new imO(), index);
            }
        }

        /**
         * The number of parts currently contained by this object.
         *
         * @return The number of parts that have been added to this object.
         */
        public int n() {
            return attachments.T();
        }

        /**
         * Resize the attachment list.
         */
        private void ResizeAttachments(int count)
        {
            // Negative counts are ignored; any other count resizes the list.
            if (count >= 0)
            {
                attachments.U(count);
            }
        }

        // ----- Modify OverrideFilename -----
        public bool v()
        {
            return overrideFileName;
        }

        public void Y(bool value)
        {
            overrideFileName = value;
        }

        // ----- Modify Attachment -----
        /**
         * Add an attachment part.
         */
        public void R(String fileName)
        {
            // Grows the list by one, then c creates the new last entry and s sets its file name.
            // With 2 attachments, the new one lands at index 2.
            ResizeAttachments(n() + 1);
            c(n() - 1).s(fileName);
        }

        // ----- Modify Images -----

        /**
         * Clear the embedded images and links of this object.
         */
        private void ClearEmbeddedItems()
        {
            images.Clear();
            links.Clear();
        }

        /**
         * Set the content of the object. The input data can either come from the input text, the input stream or a file.
         */
        private void LoadContent()
        {
            // Every load discards images and links found in earlier content, because yP registers
            // them again while parsing.
            this.ClearEmbeddedItems();

            // Reset output buffers
            plainText.c(0);
            // Both output buffers are emptied, so new content does not append to the old.
            htmlText.c(0);

            // Reset the PRE and STYLE tracking.
            inPre = false;
            inStyle = false;

            baseHref = ("");
            // The parser is reset and given the base path from Ad() before any chunk arrives.
            htmlParser.Nd();

            // Apply the base path
            htmlParser.D(Ad());

            TextReader reader;
            int count;
            char[] buffer = new char[4096];

            // Read from the text, the stream or the file and pass the content on.
            try
            {
                // Sources are tried in order: inputText if not empty, then inputStream, then
                // inputFile. If all are unset, the buffers stay empty.
                if (inputText.Length > 0 || inputStream != null)
                {
                    if (inputText.Length > 0)
                    {
                        reader = new StringReader(inputText);
                    }
                    else
                    {
                        reader = RBR.R(inputStream, u.I());
                    }
                    // Reads in chunks of up to 4096 chars until Read returns 0.
                    while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // With parseHtml on, chunks go to the parser and reach the buffers through
                        // its callbacks. With it off, the raw text is copied into htmlText and
                        // plainText stays empty.
                        if (parseHtml)
                        {
                            htmlParser.D(buffer, 0, count);
                        }
                        else
                        {
                            htmlText.Qb(buffer, 0, count);
                        }
                    }
                }
                else if (inputFile.Length > 0)
                {
                    RCD fileStream = null;

                    try
                    {
                        // The file stream is closed in the finally block, and a failure to close
                        // is ignored.
                        fileStream = new RCw(new RCH(inputFile));
                        reader = RBR.R(fileStream, u.I());
                        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (parseHtml)
                            {
                                htmlParser.D(buffer, 0, count);
                            }
                            else
                            {
                                htmlText.Qb(buffer, 0, count);
                            }
                        }
                    }
                    finally
                    {
                        try
                        {
                            if (fileStream != null)
                            {
                                fileStream.tG();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (IOException)
            {
                // Any IOException from reading the text, stream or file becomes RBi with code
                // RHH.X.
                throw new RBi(RHH.X, "Cannot read file.");
            }

            // Called once, after all chunks have been passed to the parser.
            htmlParser.BB(false);
        }

        /**
         * Get the embedded image at the given index.
         *
         * @return The embedded image.
         */
        public ikR z(int index) {
            // fH checks the index and creates a missing entry, as J does for attachments.
            fH(index);
            return ((ikR)images.v(index));
        }

        /**
         * Validate the image index and create the image if it has not been set yet.
         */
        internal void fH(int index)
        {
            if (index < 0 || index >= images.T())
            {
                throw new RBi(202, "Inavlid ImageIndex.");
            }

            if (images.v(index) == null)
            {
                images.Y(new ikR(), index);
            }
        }

        public RCi c() {
            return images;
        }

        public string JT()
        {
            // Returns the HTML built by the parser callbacks, or the raw input when parseHtml was
            // off during loading.
            return htmlText.p();
        }

        public void ff(string text)
        {
            inputText = text;
            LoadContent();
        }

        public string JJ()
        {
            return currentDirectory;
        }

        public void fP(string directory)
        {
            // An empty directory becomes ".", so ResolvePath always has a base.
            if (directory.Equals(""))
            {
                directory = ".";
            }
            currentDirectory = directory;
        }

        /* Check for and add the current path unless the new file path is explicit. */
        private string ResolvePath(String path)
        {
            // Rooted paths are returned trimmed and unchanged; others are joined to
            // currentDirectory through RBz.
            path = path.Trim();
            if (Path.IsPathRooted(path))
            {
                return path;
            }
            return new RBz(currentDirectory, path).bg();
        }

        public string Jd()
        {
            return inputFile;
        }

        public void fx(String fileName)
        {
            // Content is loaded before the directory is set. The directory is then everything up
            // to and including the last RBz.k separator; a name with no separator yields "", which
            // fP turns into ".".
            inputFile = RHz.L(fileName);
            LoadContent();

            if (fileName.Length > 0)
            {
                fP(fileName.Substring(0, fileName.LastIndexOf(RBz.k, StringComparison.Ordinal) + 1));
            }
        }

        private string MakeContentId(string value)
        {
            // Letters and digits are copied as characters. Every other character goes through the
            // int overload of bO, so its numeric code is written in place of the character.
            RCU builder = new RCU();
            for (int index = 0; index < value.Length; ++index)
            {
                char ch = value[index];
                if (char.IsLetterOrDigit(ch))
                {
                    builder.bO(ch);
                }
                else
                {
                    builder.bO((int)ch);
                }
            }
            return builder.p();
        }

        private int FindByFileName(String fileName, RCi items)
        {
            // Linear search using exact, case-sensitive equality on each item's file name; returns
            // -1 when none matches.
            for (int index = 0; index < items.T(); ++index)
            {
                if (((ikT)items.v(index)).T().Equals(fileName))
                {
                    return index;
                }
            }
            return -1;
        }

        private String GetContentId(int index, RCi items, string fileName)
        {
            // The name is normalized with RHz.c(3, ...) first, so lookups and new items both use
            // that form.
            fileName = RHz.c(3, fileName);
            // An index of -1 or past the end means the caller has no position, so the item is
            // searched by name; yP passes -1.
            if (index == -1 || index >= items.T())
            {
                index = FindByFileName(fileName, items);
            }
            if (index == -1)
            {
                // The extension starts at the first dot, so "logo.v2.png" gives ".v2.png". That
                // matches none of the image types, so the item is stored as application/binary.
                String extension = fileName.IndexOf(".", StringComparison.Ordinal) >= 0 ? RHz.IM(fileName, fileName.IndexOf(".", StringComparison.Ordinal)) : "";
                if (RHz.It(extension, ".GIF"))
                {
                    items.Add(new ikR(fileName, MakeContentId(fileName), "image/gif"));
                }
                else if (RHz.It(extension, ".JPG") || RHz.It(extension, ".JPEG"))
                {
                    items.Add(new ikR(fileName, MakeContentId(fileName), "image/jpeg"));
                }
                else if (RHz.It(extension, ".PNG"))
                {
                    items.Add(new ikR(fileName, MakeContentId(fileName), "image/png"));
                }
                else if (RHz.It(extension, ".BMP"))
                {
                    items.Add(new ikR(fileName, MakeContentId(fileName), "image/bmp"));
                }
                else
                {
                    items.Add(new ikR(fileName, MakeContentId(fileName), "application/binary"));
                }
                // A new item is appended, so its index is the last one.
                index = items.T() - 1;
            }
            String contentId = ((ikT)(ikR)items.v(index)).M();
            // An item that has no content id gets one built from the file name. It is stored, so
            // later calls return the same id.
            if (contentId == null)
            {
                ((ikT)(ikR)items.v(index)).q(contentId = MakeContentId(fileName));
            }
            return contentId;
        }

        private string ConvertDataUrl(String url)
        {
            // Returns an empty string for anything that is not a base64 data URL; yP reports that
            // case through FG.
            if (!url.StartsWith("data:", StringComparison.Ordinal))
            {
                return "";
            }
            // Splits "data:image/png;base64,..." into media type "image/png", encoding "base64"
            // and the payload after the comma.
            url = RHz.IM(url, "data:".Length);
            int position = url.IndexOf(";", StringComparison.Ordinal);
            if (position < 0)
            {
                return "";
            }
            string mediaType = RHz.Nv(url, 0, position);
            url = RHz.IM(url, position + 1).Trim();
            position = url.IndexOf(",", StringComparison.Ordinal);
            if (position < 0)
            {
                return "";
            }
            string encoding = RHz.Nv(url, 0, position).Trim();
            url = RHz.IM(url, position + 1).Trim();
            if (!RHz.It(encoding, "base64"))
            {
                return "";
            }
            byte[] bytes = RHz.v(url);
            // The id joins the media type, passed through MakeContentId, with RHz.Hg of iwP.B
            // applied to the decoded bytes, so identical payloads give the same id.
            String contentId = "data-" + MakeContentId(mediaType) + "-sha1-" + RHz.Hg(iwP.B(bytes));
            // An image whose file name equals this id is reused and its content id returned, so
            // repeated data URLs do not add another image.
            int existing = FindByFileName(contentId, images);
            if (existing >= 0)
            {
                return ((ikT)(ikR)images.s(existing)).M();
            }
            images.Add(new ikR(bytes, contentId, mediaType));
            return contentId;
        }

        private String GetImageCid(int index, String fileName)
        {
            return GetContentId(index, images, fileName);
        }

        private String GetLinkCid(int index, String fileName)
        {
            return GetContentId(index, links, fileName);
        }

        private String GetLinkFileName(int index)
        {
            return ((ikT)links.v(index)).T();
        }

        private String GetLinkContentType(int index)
        {
            return ((ikT)links.v(index)).J();
        }

        // ----- Modify PlainText -----

        public override string Wy()
        {
            // Returns the plain text built so far, which L reads when it assembles the message.
            return plainText.p();
        }

        public override void PN(string text)
        {
            // Replaces the plain text; null leaves it empty.
            plainText.c(0);
            if (text != null)
            {
                plainText.bO(text);
            }
        }

        public bool JM()
        {
            return parseHtml;
        }

        /// <summary>
        /// Must be set before the input is loaded, because LoadContent reads it while passing
        /// chunks on.
        /// </summary>
        public void fU(bool value)
        {
            parseHtml = value;
        }

        // Combine two internet paths
        private static string CombinePaths(string basePath, string path)
        {
            // An empty base (as RHz.Lx judges it) returns the path as given, and an empty path
            // returns the base.
            if (RHz.Lx(basePath))
            {
                return path;
            }
            if (RHz.Lx(path))
            {
                return basePath;
            }
            // A path with a drive letter, such as "D:\img\a.png", is already complete.
            if (path.Length > 1 && path[1] == ':')
            {
                return path;
            }
            // A leading slash keeps the base only up to its first separator. For example, base
            // "C:\site\pages" with "\img\a.png" becomes "C:\" plus "img\a.png", giving
            // "C:\img\a.png".
            if (path.StartsWith("/", StringComparison.Ordinal) || path.StartsWith("\\", StringComparison.Ordinal))
            {
                int position = basePath.IndexOf("/", StringComparison.Ordinal);
                if (position < 0)
                {
                    position = basePath.IndexOf("\\", StringComparison.Ordinal);
                }
                if (position >= 0)
                {
                    basePath = RHz.Nv(basePath, 0, position + 1);
                }
                path = RHz.IM(path, 1);
            }
            // A separator is added only when the base does not already end in one, so "dir" plus
            // "a.png" gives "dir/a.png".
            if (!basePath.EndsWith("/", StringComparison.Ordinal) && !basePath.EndsWith("\\", StringComparison.Ordinal))
            {
                basePath += "/";
            }
            return basePath + path;
        }

        public override void yH(string name, int code, string text, string detail)
        {
            // This handler and those below forward events to the listener when one is set and drop
            // them otherwise.
            if (listener != null)
            {
                listener.NV(name, code, text);
            }
        }

        public override void WA(int code, string message)
        {
            if (listener != null)
            {
                listener.QC(code, message);
            }
        }

        public override void CE(int code)
        {
            if (listener != null)
            {
                listener.NO(code);
            }
        }

        public override void El(int index, long position, byte[] data)
        {
            // The data is stored in dza before the listener is called. The listener receives
            // dda[index].T(position), not the raw bytes.
            dza = data;
            if (listener != null)
            {
                listener.Nu(index, position, dda[index].T(position));
            }
        }

        public override void Cr(int index)
        {
            if (listener != null)
            {
                listener.Nr(index);
            }
        }

        public override void FG(int code, string message)
        {
            if (listener != null)
            {
                listener.Ql(code, message);
            }
        }

        public void EF(String text)
        {
            // Starts as true when the plain text already ends with a space or newline, so leading
            // whitespace in this text adds no second space.
            bool lastWasSpace = false;
            if (plainText.U > 0)
            {
                char last = RHz.IF(plainText, plainText.U - 1);
                if (last == ' ' || last == '\n')
                {
                    lastWasSpace = true;
                }
            }

            // With RemoveStyleContent on, text inside a STYLE element is dropped from both
            // outputs.
            if (removeStyleContent && inStyle)
            {
                return;
            }

            var chars = text;
            for (int index = 0; index < chars.Length; ++index)
            {
                char ch = chars[index];
                switch (ch)
                {
                    // Whitespace is always kept in the HTML. In plain text outside PRE, a run such
                    // as "a \n\t b" collapses to one space, giving "a b"; inside PRE each
                    // character is copied.
                    case '\t':
                    case '\n':
                    case '\r':
                        htmlText.bO(ch);
                        if (inPre)
                        {
                            plainText.bO(ch);
                        }
                        else if (!lastWasSpace)
                        {
                            plainText.bO(' ');
                        }
                        lastWasSpace = true;
                        continue;
                    // Marker characters from Sb become the literal character in plain text and the
                    // entity reference again in the HTML.
                    case '\u0001':
                        plainText.bO('<');
                        lastWasSpace = false;
                        htmlText.bO("&lt;");
                        continue;
                    case '\u0002':
                        plainText.bO('>');
                        lastWasSpace = false;
                        htmlText.bO("&gt;");
                        continue;
                    case '\u0003':
                        plainText.bO('&');
                        lastWasSpace = false;
                        htmlText.bO("&amp;");
                        continue;
                    // A non-breaking space counts as whitespace for the collapsing rule, but it is
                    // always written, even after another space.
                    case '\u0004':
                        plainText.bO(' ');
                        lastWasSpace = true;
                        htmlText.bO("&nbsp;");
                        continue;
                    case '\u0005':
                        plainText.bO('"');
                        lastWasSpace = false;
                        htmlText.bO("&quot;");
                        continue;
                    case ' ':
                        htmlText.bO(ch);
                        if (inPre)
                        {
                            plainText.bO(ch);
                        }
                        else if (!lastWasSpace)
                        {
                            plainText.bO(' ');
                        }
                        lastWasSpace = true;
                        continue;
                    default:
                        // output to plain text and HTML
                        plainText.bO(ch);
                        lastWasSpace = false;
                        htmlText.bO(ch);
                        continue;
                }
            }
        }

        public void Sj(String name, string value)
        {
        }

        public void EW(String text)
        {
        }

        public void EA(string text)
        {
            // Adds one space to the plain text unless it is empty or already ends in a space or
            // newline. The text itself goes only to the HTML.
            if (plainText.U > 0)
            {	// output a space if the last output char wasnt a space
                char last = RHz.IF(plainText, plainText.U - 1);
                if (last != ' ' && last != '\n')
                {
                    plainText.bO(' ');
                }
            }

            htmlText.bO(text);
        }

        public void Sb(String entityName, String[] result)
        {
            // Only these five entity names are replaced, each with the marker that EF and yP
            // recognise; for any other name, result is left untouched.
            if (RHz.It(entityName, "lt"))
            {
                result[0] = "\u0001";
                return;
            }
            if (RHz.It(entityName, "gt"))
            {
                result[0] = "\u0002";
                return;
            }
            if (RHz.It(entityName, "amp"))
            {
                result[0] = "\u0003";
                return;
            }
            if (RHz.It(entityName, "nbsp"))
            {
                result[0] = "\u0004";
                return;
            }
            if (RHz.It(entityName, "quot"))
            {
                result[0] = "\u0005";
                return;
            }
            return;
        }

        public void yP(String nameSpace, string prefix, string tagName, bool selfClosing)
        {
            // The tag is rebuilt from its name and attributes, and attribute values may be
            // rewritten to cid: references on the way.
            htmlText.bO("<").bO(tagName);
            bool isImg = RHz.It(tagName, "IMG");
            bool isLink = RHz.It(tagName, "LINK");
            bool isBody = RHz.It(tagName, "BODY");
            bool isBase = RHz.It(tagName, "BASE");
            if (RHz.It(tagName, "PRE"))
            {
                inPre = true;
            }
            // The STYLE flag set here decides whether EF drops text when RemoveStyleContent is on;
            // yk clears both flags.
            if (RHz.It(tagName, "Style"))
            {
                inStyle = true;
            }
            // Attributes of the current tag are taken from htmlParser.env.
            for (int attrIndex = 0; attrIndex < htmlParser.env.T(); ++attrIndex)
            {
                iNQ attribute = (iNQ)htmlParser.env.v(attrIndex);
                String attrName = attribute.h();
                String attrValue = attribute.D();
                if (attrValue.ToLower(CultureInfo.InvariantCulture).StartsWith("file:///", StringComparison.Ordinal))
                {
                    attrValue = RHz.IM(attrValue, 8);
                }
                htmlText.bO(" " + attrName);
                // An attribute with an empty value is written as its bare name.
                if (attrValue.Length > 0)
                {
                    // A value is absolute if it contains "://", or if it is not a data: URL and
                    // BASE HREF set an absolute base. Absolute values are never turned into cid:
                    // references.
                    bool isAbsolute = attrValue.IndexOf("://", StringComparison.Ordinal) >= 0;
                    if (!isAbsolute && !RHz.Lx(baseHref) && !attrValue.StartsWith("data:", StringComparison.Ordinal))
                    {
                        isAbsolute = baseHref.IndexOf("://", StringComparison.Ordinal) >= 0;
                    }
                    // A value with a double quote after its first character is wrapped in single
                    // quotes; otherwise double quotes are used.
                    char quote = attrValue.IndexOf("\"", StringComparison.Ordinal) > 0 ? '\'' : '\"'; // default to "
                    htmlText.bO("=" + quote);
                    if (isImg && !isAbsolute && RHz.It(attrName, "SRC"))
                    {
                        // Inline data: images are kept unless ConvertImgData2CID is on, in which
                        // case they become parts too. A failed conversion is reported through FG
                        // and writes nothing between the quotes.
                        if (attrValue.StartsWith("data:", StringComparison.Ordinal))
                        {
                            if (convertImgDataToCid)
                            {
                                String contentId = ConvertDataUrl(attrValue);
                                if (RHz.Lx(contentId))
                                {
                                    FG(0, "Failed to convert IMG data to CID: " + attrValue);
                                }
                                else
                                {
                                    htmlText.bO("cid:" + contentId);
                                }
                            }
                            else
                            {
                                htmlText.bO(attrValue);
                            }
                        }
                        else
                        {
                            // Relative image sources are combined with baseHref and registered as
                            // images, and the value becomes cid: plus the id from GetImageCid.
                            htmlText.bO("cid:" + GetImageCid(-1, CombinePaths(baseHref, attrValue)));
                        }
                    }
                    else if (isLink && !isAbsolute && RHz.It(attrName, "HREF") && attrValue[0] != '/')
                    {
                        // Relative LINK HREFs become linked parts; a value starting with '/' takes
                        // the last branch instead and is written as it is.
                        htmlText.bO("cid:" + GetLinkCid(-1, CombinePaths(baseHref, attrValue)));
                    }
                    else if (isBody && !isAbsolute && RHz.It(attrName, "BACKGROUND"))
                    {
                        // A BODY BACKGROUND with an image extension is stored as an image;
                        // anything else is stored as a link.
                        if (IsImageFile(attrValue))
                        {
                            htmlText.bO("cid:" + GetImageCid(-1, CombinePaths(baseHref, attrValue)));
                        }
                        else
                        {
                            htmlText.bO("cid:" + GetLinkCid(-1, CombinePaths(baseHref, attrValue)));
                        }
                    }
                    else if (isBase && RHz.It(attrName, "HREF"))
                    {
                        // BASE HREF is written out unchanged and affects only the attributes that
                        // come after it.
                        baseHref = attrValue;
                        htmlText.bO(attrValue);
                    }
                    else
                    {
                        // Other values are written as they are, with marker characters turned back
                        // into entity references.
                        var valueChars = attrValue.ToCharArray();
                        for (int charIndex = 0; charIndex < valueChars.Length; ++charIndex)
                        {
                            switch (valueChars[charIndex])
                            {
                                case '\u0001':
                                    htmlText.bO("&lt;");
                                    continue;
                                case '\u0002':
                                    htmlText.bO("&gt;");
                                    continue;
                                case '\u0003':
                                    htmlText.bO("&amp;");
                                    continue;
                                case '\u0004':
                                    htmlText.bO("&nbsp;");
                                    continue;
                                case '\u0005':
                                    htmlText.bO("&quot;");
                                    continue;
                            }
                            htmlText.bO(valueChars[charIndex]);
                        }
                    }
                    htmlText.bO(quote);
                }
            }
            htmlText.bO(">");

            // Plain-text layout: P adds a blank line, block and list tags add RHH.d, and cells and
            // list items get a two-space indent. LI, DT and DD get both the break and the indent.
            if (RHz.It(tagName, "P"))
            {
                plainText.bO("\r\n\r\n");
            }
            else if (RHz.It(tagName, "BR") || RHz.It(tagName, "LI") || RHz.It(tagName, "DT") || RHz.It(tagName, "DD") || RHz.It(tagName, "UL") || RHz.It(tagName, "H1") || RHz.It(tagName, "H2") || RHz.It(tagName, "H3") || RHz.It(tagName, "H4") || RHz.It(tagName, "H5") || RHz.It(tagName, "H6") || RHz.It(tagName, "H7") || RHz.It(tagName, "H8") || RHz.It(tagName, "H9") || RHz.It(tagName, "DIV") || RHz.It(tagName, "OL") || RHz.It(tagName, "TR"))
            {
                plainText.bO(RHH.d);
            }
            if (RHz.It(tagName, "TD") || RHz.It(tagName, "TH") || RHz.It(tagName, "LI") || RHz.It(tagName, "DT") || RHz.It(tagName, "DD"))
            {
                plainText.bO("  ");
            }
        }

        public void yk(String nameSpace, string prefix, string tagName, bool implied)
        {
            // Closing PRE or STYLE ends the matching mode in EF.
            if (RHz.It(tagName, "PRE"))
            {
                inPre = false;
            }
            if (RHz.It(tagName, "Style"))
            {
                inStyle = false;
            }
            if (!implied)
            { // Missing end tags will be handled automatically by the start tag condition
                htmlText.bO("</" + tagName + ">");
            }
        }

        public void Ey(String instruction)
        {
            // Processing instructions, comments and declarations are copied into the HTML
            // unchanged and never reach the plain text.
            htmlText.bO("<?").bO(instruction).bO(">");
        }

        public void Et(String comment)
        {
            htmlText.bO("<!--").bO(comment).bO("-->");
        }

        public void SH(String keyword, string content)
        {
            // Keywords beginning with "if", and "endif", are written as "<![keyword]>". Other
            // sections keep their content between the brackets.
            if (keyword.ToLower(CultureInfo.InvariantCulture).StartsWith("if", StringComparison.Ordinal) || RHz.It(keyword, "endif"))
            {
                htmlText.bO("<![").bO(keyword).bO("]>");
                return;
            }
            htmlText.bO("<![ ").bO(keyword).bO(" [").bO(content).bO("]]>");
            return;
        }

        public void EN(String declaration)
        {
            htmlText.bO("<!").bO(declaration).bO(">");
        }

        private bool IsImageFile(string path)
        {
            // The test ignores case and surrounding whitespace, and only jpg, jpeg, bmp, png and
            // gif count as images.
            path = path.ToLower(CultureInfo.InvariantCulture).Trim();
            if (path.EndsWith(".jpg", StringComparison.Ordinal) || path.EndsWith(".bmp", StringComparison.Ordinal) || path.EndsWith(".png", StringComparison.Ordinal) || path.EndsWith(".gif", StringComparison.Ordinal) || path.EndsWith(".jpeg", StringComparison.Ordinal))
            {
                return true;
            }
            return false;
        }


    }
}
