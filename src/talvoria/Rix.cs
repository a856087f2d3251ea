/*
 * Configures the parser for pipe-delimited messages framed by FHS, BHS and MSH headers and by BTS,
 * FTS and TXE trailers. The constructor fills G with the six tags and builds a fixed definition
 * for each; VV hands these out by tag, and the header and trailer hooks attach them to parsed
 * segments. VA reads a header's delimiters from characters 3 to 7, parses the header through the
 * shared headerReader, then rewrites its first two elements from those delimiters. Control number,
 * version and message type come from fixed element positions of the parsed header. The first
 * header tag read is kept until OV clears it, and El reports whether it was FHS.
 */
namespace talvoria
{
internal sealed class Rix : RiR {
    /// <summary>
    /// The value 10 has three roles: the shortest header VA accepts, the element index VP and Vd
    /// read once segment.M() exceeds it, and the maximum length of the count elements in the TXE,
    /// BTS and FTS definitions. Changing it changes all three.
    /// </summary>
    private const int MinHeaderLength = 10; 
    private const int MaxHeaderFields = 10;
    private const int ControlNumberIndex = 9; 
    /// <summary>
    /// Tag of the trailer whose two elements are defined with empty ids.
    /// </summary>
    private const string TrailerTag = "TXE"; 
    /// <summary>
    /// One reader is reused for every header; VA resets and reconfigures it on each call, so
    /// headers have to be read one at a time.
    /// </summary>
    private RTV headerReader = new RTV();
    private RTk fileHeader = new RTk(); 
    private RTk batchHeader = new RTk(); 
    private RTk messageHeader = new RTk(); 
    private RTk transmissionTrailer = new RTk(); 
    private RTk batchTrailer = new RTk(); 
    private RTk fileTrailer = new RTk(); 
    /// <summary>
    /// Tag of the first header VA sees after construction or OV; later headers do not overwrite it.
    /// </summary>
    private string firstTag = ""; 
    public Rix() : base() { 
        InitializeTags(); 
        InitializeSegments(); 
    } 
    public void o() { 
        base.Oi(); 
        headerReader.v(null); 
    } 
    public override int OG() { 
        return 5; 
    } 
    /// <summary>
    /// Defaults used before a header is read. The same setters receive header characters 3 to 7 in
    /// VA, so a header starting "MSH|^~\&amp;" leaves '|', '^', '~', '\\' and '&amp;' as they are.
    /// </summary>
    public override void Vk(Rsj delimiters) { 
        delimiters.X('\r'); 
        delimiters.c('|'); 
        delimiters.o('^'); 
        delimiters.B('~'); 
        delimiters.f('\\');
        delimiters.I('&');
    }
    /// <summary>
    /// Clears firstTag so the next header VA reads becomes the new first tag, which El then reports
    /// on.
    /// </summary>
    public override void OV() {
        base.OV();
        headerReader.M();
        firstTag = "";
    }
    /// <summary>
    /// Returns element 10 only when segment.M() is greater than 10; a smaller M() gives an empty
    /// string. Vd behaves identically.
    /// </summary>
    public override string VP(iCN segment) {
        if(segment.M() > MinHeaderLength) {
            return segment.z(MinHeaderLength); 
        }
        return "";
    }
    public override string Vd(iCN segment) {
        if(segment.M() > MinHeaderLength) {
            return segment.z(MinHeaderLength); 
        }
        return "";
    }
    /// <summary>
    /// Unlike VP and Vd, there is no M() guard here; element 9 is read directly.
    /// </summary>
    public override string VS(iCN segment) {
        return segment.z(ControlNumberIndex);
    }
    public override string VZ(iCN segment) {
        return "";
    }
    /// <summary>
    /// Joins at most the first two pieces of element 8 with '_'. Pieces "ADT" and "A01" give
    /// "ADT_A01", a single piece stands alone, and no pieces give an empty string.
    /// </summary>
    public override string Vm(iCN segment) {
        iBQ messageType = segment.s(8);
        string result = "";
        if(messageType.q() > 0) {
            result = messageType.T(0); 
            if(messageType.q() > 1) { 
                result = result + "_" + messageType.T(1);
            }
        } 
        return result; 
    } 
    /// <summary>
    /// Only MSH headers set a version. An M() below 12 throws 1102; otherwise element 11's first
    /// piece goes to Vj, or h() of the element when it has no pieces.
    /// </summary>
    public override void VG(iCN segment) { 
        if("MSH".Equals(segment.D())) { 
            if(segment.M() < 12) { 
                throw new RBi(1102,"Invalid segment: Missing elements in MSH or MSH too short."); 
            } 
            iBQ version = segment.s(11);
            if(version.q() > 0) {
                this.Vj(version.T(0));
            } else {
                this.Vj(version.h()); 
            } 
        } 
    }
    public override bool Ou() {
        return false;
    }
    /// <summary>
    /// True only when the first header read since construction or OV was FHS.
    /// </summary>
    public override bool El() {
        return "FHS".Equals(firstTag);
    }
    public override bool EF() {
        return false; 
    } 
    public override bool ul(iCN segment) {  
        return segment.M() > 0; 
    } 
    public override bool OH() { 
        return false; 
    } 
    /// <summary>
    /// Applies X('\r') first, the same value Vk and VA use, then defers to the base.
    /// </summary>
    protected internal override void Vb(Rsj delimiters) { 
        delimiters.X('\r');
        base.Vb(delimiters);
    }
    /// <summary>
    /// A header has to start with FHS, BHS or MSH and be at least 10 characters long; the two
    /// failures throw with codes 1003 and 1102.
    /// </summary>
    public override iCN VA(RiG input, string header) {
        if(!header.StartsWith("FHS",System.StringComparison.Ordinal) && !header.StartsWith("BHS",System.StringComparison.Ordinal) && !header.StartsWith("MSH",System.StringComparison.Ordinal)) { 
            throw new RBi(1003,"Did not find MSH segment.");
        }
        if(header.Length < MinHeaderLength) { 
            throw new RBi(1102,"Invalid segment: Missing elements in MSH or MSH too short.");
        }
        Rsj delimiters = new Rsj();
        // Delimiters start from this.h(), then characters 3 to 7 of the header replace the five
        // separator settings, in the order Vk sets them.
        delimiters.Gx(this.h());
        delimiters.X('\r');
        delimiters.c(header[3]); delimiters.o(header[4]); delimiters.B(header[5]); delimiters.f(header[6]); delimiters.I(header[7]);
        // The tag is the first three characters; the length check above guarantees that they
        // exist.
        string tag = RHz.Nv(header, 0, 3);
        if (firstTag.Length <= 0) { 
            firstTag = tag; 
        } 
        // The shared reader is reset and given this header's delimiters and definition before any
        // text reaches it.
        headerReader.c();
        headerReader.B(delimiters);
        headerReader.uC(this.VV(tag));
        // The text fed to the reader is the tag, delimiters.M() twice, then RHz.IM(header, 8).
        // Whatever the reader parses into the first two elements is overwritten below, so their
        // parsed content does not matter.
        tag += delimiters.M().ToString();
        tag += delimiters.M().ToString();
        tag += RHz.IM(header, 8);
        headerReader.h(input, tag);
        headerReader.EW();
        // Vb runs after EW, so the '\r' setting is reapplied once the header has been read.
        Vb(delimiters);
        iCN segment = headerReader.w();
        // Element 0 receives delimiters.M(), and element 1 the four characters from D, v, e and a,
        // restoring the separator and encoding values taken from the header.
        segment.s(0).J(delimiters.M().ToString());
        iBQ encodingElement = segment.s(1);
        string encoding = "" + delimiters.D() + delimiters.v() + delimiters.e() + delimiters.a();
        encodingElement.J(encoding);
        return segment;
    }
    /// <summary>
    /// Returns the same definition instances built in the constructor, so a change made through one
    /// caller is visible to all; an unknown tag gives null.
    /// </summary>
    public override RTk VV(string tag) {
        if("FHS".Equals(tag)) { return fileHeader; }
        if("BHS".Equals(tag)) { return batchHeader; }
        if("MSH".Equals(tag)) { return messageHeader; }
        if(TrailerTag.Equals(tag)) { return transmissionTrailer; }
        if("BTS".Equals(tag)) { return batchTrailer; }
        if("FTS".Equals(tag)) { return fileTrailer; }
        return null; } 
    public override string Ox() { 
        return "";
    }
    public override void Vu(iCN segment) {
        segment.J(fileHeader);
    }
    public override void Vx(iCN segment) {
        segment.J(batchHeader);
    }
    /// <summary>
    /// The cast requires schema to be an RGV; any other RTf throws InvalidCastException before the
    /// definition is used.
    /// </summary>
    public override void Ql(RTf schema, string name, iCN segment) {
        segment.J(messageHeader);
        messageHeader.L((RGV)schema);
    }
    /// <summary>
    /// The trailer definition is attached to segment; schema, header and count are not used.
    /// </summary>
    public override void rE(RTf schema, iCN header, iCN segment, int count) {
        segment.J(transmissionTrailer);
    }
    /// <summary>
    /// Batch and file trailers go through e rather than J, unlike the header hooks.
    /// </summary>
    public override void QC(iCN header, iCN trailer, int count) {
        trailer.e(batchTrailer);
    }
    public override void EZ(iCN header, iCN trailer, int count) {
        trailer.e(fileTrailer);
    }
    public override void Vi(iCN segment) { 
    }
    /// <summary>
    /// Appends the element. When g() is true, it fetches the element back at index B() - 1 and
    /// passes it to Rii.h with first argument 0, where components use 1. The cast to RGN throws if
    /// the stored element is another type.
    /// </summary>
    private void AddElement(RTk segment, string id, int type, int minLength, int maxLength, bool optional, string description) {
        segment.Y(id, type, minLength, maxLength, optional, description);
        if (this.g()) {
            RGN element = (RGN)segment.J(segment.B() - 1);
            Rii.h(0, element, description); 
        } 
    } 
    private void AddComponent(iBk element, int type, int minLength, int maxLength, bool optional, string description) {
        element.X(type, minLength, maxLength, optional, description);
        if (this.g()) {
            RGN component = (RGN)element.Y(element.h() - 1);
            Rii.h(1, component, description); 
        } 
    } 
    /// <summary>
    /// Components are added before the id is set. A compositeType outside HD, TS, MSG, PT, VID and
    /// CDE leaves the element without components, and Rim.U makes the type names case-sensitive.
    /// </summary>
    private void AddCompositeElement(RTk segment, string id, bool optional, string description, string compositeType) {
        segment.f(compositeType, optional, description);
        iBk element = segment.T(segment.B() - 1);
        if(Rim.U(compositeType, "HD")) { 
            this.AddComponent(element, 3, 1, 20, false, "Namespace ID"); 
            this.AddComponent(element, 3, 1, 199, true, "Universal ID"); 
            this.AddComponent(element, 3, 1, 6, true, "Universal ID Type"); 
        } else if(Rim.U(compositeType, "TS")) {
            this.AddComponent(element, 6, 1, 24, false, "Time"); 
            this.AddComponent(element, 1, 1, 1, true, "Degree Of Precision");
        } else if(Rim.U(compositeType, "MSG")) {
            this.AddComponent(element, 1, 1, 3, false, "Message Code"); 
            this.AddComponent(element, 1, 0, 3, false, "Trigger Event"); 
            this.AddComponent(element, 1, 1, 7, true, "Message Structure"); 
        } else if(Rim.U(compositeType, "PT")) { 
            this.AddComponent(element, 1, 1, 3, false, "Processing Id"); 
            this.AddComponent(element, 1, 1, 3, true, "Processing Mode"); 
        } else if(Rim.U(compositeType, "VID")) { 
            this.AddComponent(element, 1, 1, 8, false, "Version ID"); 
        } else if(Rim.U(compositeType, "CDE")) {
            this.AddComponent(element, 1, 1, 20, false, "Identifier"); 
            this.AddComponent(element, 1, 1, 199, true, "Text");
            this.AddComponent(element, 1, 1, 20, true, "Name Of Coding System"); 
            this.AddComponent(element, 1, 1, 20, true, "Alternate Identifier"); 
            this.AddComponent(element, 1, 1, 199, true, "Alternate Text"); 
            this.AddComponent(element, 1, 1, 20, true, "Name Of Alternate Coding System\n");
        } 
        element.U(id);
    } 

    /// <summary>
    /// Runs before InitializeSegments in the constructor; G lists the six tags headers first, then
    /// trailers.
    /// </summary>
    private void InitializeTags() { 
        this.G = new string[] {"FHS", "BHS", "MSH", TrailerTag, "BTS", "FTS"};
    } 

    /// <summary>
    /// Each definition is prepared with v() before DefineSegment fills it.
    /// </summary>
    private void InitializeSegments() {
        fileHeader.v();
        batchHeader.v();
        messageHeader.v();
        transmissionTrailer.v();
        batchTrailer.v();
        fileTrailer.v();
        this.DefineSegment("FHS", fileHeader);
        this.DefineSegment("BHS", batchHeader); 
        this.DefineSegment("MSH", messageHeader); 
        this.DefineSegment(TrailerTag, transmissionTrailer); 
        this.DefineSegment("BTS", batchTrailer); 
        this.DefineSegment("FTS", fileTrailer);
    } 

    /// <summary>
    /// Type numbers follow Rim.c: 1 is "ID", 3 "AN", 4 "N" and 6 "TM". FHS and BHS share one layout
    /// that differs only in id prefix. MSH uses TS for element 7 and adds message type, processing
    /// and version composites. An unknown tag gets only its tag set.
    /// </summary>
    private void DefineSegment(string tag, RTk segment) { 
        segment.U(tag);
        segment.B(tag);
        if (Rim.U(tag, "FHS")) {
            this.AddElement(segment, "FHS.1", 3, 1, 1, false, "File Field Separator");
            this.AddElement(segment, "FHS.2", 1, 4, 4, false, "File Encoding Characters");
            this.AddCompositeElement(segment, "FHS.3", true, "File Sending Application", "HD");
            this.AddCompositeElement(segment, "FHS.4", true, "File Sending Facility", "HD");
            this.AddCompositeElement(segment, "FHS.5", true, "File Receiving Application", "HD");
            this.AddCompositeElement(segment, "FHS.6", true, "File Receiving Facility", "HD");
            this.AddElement(segment, "FHS.7", 6, 1, 24, true, "File Creation Date/Time");
            this.AddElement(segment, "FHS.8", 1, 0, 40, true, "File Security");
            this.AddElement(segment, "FHS.9", 1, 0, 20, true, "File Name/ID");
            this.AddElement(segment, "FHS.10", 1, 0, 80, true, "File Header Comment");
            this.AddElement(segment, "FHS.11", 1, 0, 20, true, "File Control ID");
            this.AddElement(segment, "FHS.12", 1, 0, 20, true, "Reference File Control ID");
            this.AddCompositeElement(segment, "FHS.13", true, "File Sending Network Address", "HD");
            this.AddCompositeElement(segment, "FHS.14", true, "File Receiving Network Address", "HD");
        } else if(Rim.U(tag, "BHS")) {
            this.AddElement(segment, "BHS.1", 3, 1, 1, false, "Batch Field Separator");
            this.AddElement(segment, "BHS.2", 1, 4, 4, false, "Batch Encoding Characters");
            this.AddCompositeElement(segment, "BHS.3", true, "Batch Sending Application", "HD");
            this.AddCompositeElement(segment, "BHS.4", true, "Batch Sending Facility", "HD");
            this.AddCompositeElement(segment, "BHS.5", true, "Batch Receiving Application", "HD");
            this.AddCompositeElement(segment, "BHS.6", true, "Batch Receiving Facility", "HD");
            this.AddElement(segment, "BHS.7", 6, 1, 24, true, "Batch Creation Date/Time");
            this.AddElement(segment, "BHS.8", 1, 0, 40, true, "Batch Security");
            this.AddElement(segment, "BHS.9", 1, 0, 20, true, "Batch Name/ID");
            this.AddElement(segment, "BHS.10", 1, 0, 80, true, "Batch Header Comment");
            this.AddElement(segment, "BHS.11", 1, 0, 20, true, "Batch Control ID");
            this.AddElement(segment, "BHS.12", 1, 0, 20, true, "Reference Batch Control ID");
            this.AddCompositeElement(segment, "BHS.13", true, "Batch Sending Network Address", "HD");
            this.AddCompositeElement(segment, "BHS.14", true, "Batch Receiving Network Address", "HD");
        } else if(Rim.U(tag, "MSH")) {
            // Parsed positions are zero-based from MSH.1, since VA writes the separator into
            // element 0 and the encoding characters into element 1. So s(8) is MSH.9 Message Type,
            // s(9) MSH.10 Message Control ID and s(11) MSH.12 Version ID.
            this.AddElement(segment, "MSH.1", 3, 1, 1, false, "Field Separator");
            this.AddElement(segment, "MSH.2", 1, 4, 4, false, "Encoding Characters");
            this.AddCompositeElement(segment, "MSH.3", true, "Sending Application", "HD");
            this.AddCompositeElement(segment, "MSH.4", true, "Sending Facility", "HD");
            this.AddCompositeElement(segment, "MSH.5", true, "Receiving Application", "HD");
            this.AddCompositeElement(segment, "MSH.6", true, "Receiving Facility", "HD");
            this.AddCompositeElement(segment, "MSH.7", true, "Date/Time Of Message", "TS");
            this.AddElement(segment, "MSH.8", 3, 0, 40, true, "Security");
            this.AddCompositeElement(segment, "MSH.9", false, "Message Type", "MSG");
            this.AddElement(segment, "MSH.10", 3, 0, 20, false, "Message Control ID");
            this.AddCompositeElement(segment, "MSH.11", false, "Processing ID", "PT");
            this.AddCompositeElement(segment, "MSH.12", false, "Version ID", "VID");
            this.AddElement(segment, "MSH.13", 4, 0, 15, true, "Sequence Number");
            this.AddElement(segment, "MSH.14", 1, 0, 180, true, "Continuation Pointer");
            this.AddElement(segment, "MSH.15", 1, 0, 2, true, "Accept Acknowledgment Type");
            this.AddElement(segment, "MSH.16", 1, 0, 2, true, "Application Acknowledgment Type");
            this.AddElement(segment, "MSH.17", 1, 0, 2, true, "Country Code");
            this.AddElement(segment, "MSH.18", 1, 0, 6, true, "Character Set");
            this.AddCompositeElement(segment, "MSH.19", true, "Principal Language Of Message", "CDE");
        } else if(Rim.U(tag, TrailerTag)) {
            // Both TXE elements have empty ids and are required counts of type 4.
            this.AddElement(segment, "", 4, 1, MinHeaderLength, false, "Number of Included Segments");
            this.AddElement(segment, "", 4, 1, 5, false, "Number of Included Functional Groups");
        } else if(Rim.U(tag, "BTS")) { 
            // All three BTS elements are required, the comment included, while every FHS and BHS
            // element after the encoding characters is optional.
            this.AddElement(segment, "BTS.1", 4, 1, MinHeaderLength, false, "Batch Message Count");
            this.AddElement(segment, "BTS.2", 1, 1, 80, false, "Batch Comment");
            this.AddElement(segment, "BTS.3", 4, 1, 100, false, "Batch Totals");
        } else if(Rim.U(tag, "FTS")) {
            this.AddElement(segment, "FTS.1", 4, 1, MinHeaderLength, false, "File Batch Count");
            this.AddElement(segment, "FTS.2", 1, 1, 80, false, "File Trailer Comment");
        } 
    } 
} 
} 
