/*
 * Models an RSS channel element whose settings are strings stored by key in the base class: each
 * getter returns base.M(key) and each setter calls o(key, value). The constructor runs Ab before
 * applying title and description, so whatever Ab and base.Ab reset happens before those two are
 * set. sO and sc read the image and text-input values and write their XML blocks to an RCU writer,
 * skipping a block whose required values are missing. Clone builds a new channel and copies the
 * children.
 */
using System;
namespace talvoria {
/* An RSS channel. */
internal sealed class ifV : iff
{
    private const string CategoryKey = "category";
    private const string CategoryDomainKey = "category@domain";
    private const string CopyrightKey = "copyright";
    private const string DescriptionKey = "description";
    private const string DocsKey = "docs";
    private const string GeneratorKey = "generator";
    private const string ImageDescriptionKey = "image/description";
    private const string ImageHeightKey = "image/height";
    private const string ImageLinkKey = "image/link";
    private const string ImageTitleKey = "image/title";
    private const string ImageUrlKey = "image/url";
    private const string ImageWidthKey = "image/width";
    private const string LanguageKey = "language";
    private const string LastBuildDateKey = "lastBuildDate";
    private const string LinkKey = "link";
    private const string ManagingEditorKey = "managingEditor";
    private const string PubDateKey = "pubDate";
    private const string SkipDaysKey = "skipDays";
    private const string SkipHoursKey = "skipHours";
    private const string TextInputDescriptionKey = "textInput/description";
    private const string TextInputLinkKey = "textInput/link";
    private const string TextInputNameKey = "textInput/name";
    private const string TextInputTitleKey = "textInput/title";
    private const string TitleKey = "title";
    private const string TtlKey = "ttl";
    private const string WebMasterKey = "webMaster";
    /// <summary>
    /// Clone uses this, so a copy starts from the defaults Ab sets.
    /// </summary>
    public ifV() : this("", "") { }
    public ifV(string title, string description) : base("channel", "")
    {
        Ab();
        base.s = true;
        sd(title);
        T(description);
    }
    /// <summary>
    /// base.Ab runs first, then the generator and docs values are set to fixed texts, so a reset
    /// leaves these two set.
    /// </summary>
    public override void Ab() 
    {
        base.Ab();
        this.R("IPWorks Version 8.0 RSS Component");
        n("http://backend.userland.com/rss2");
    }
    /// <summary>
    /// Getter and setter names do not pair by letter but by key: c() reads category while L(string)
    /// writes it, and Xf() reads title while sd writes it.
    /// </summary>
    public string c() { return base.M(CategoryKey); }
    public string X() { return base.M("category@domain"); }
    public string h() { return base.M(CopyrightKey); }
    public string I() { return base.M("description"); }
    public string f() { return base.M(DocsKey); }
    public string n() { return base.M("generator"); }
    public string K() { return base.M("image/description"); }
    public string o() { return base.M(ImageHeightKey); }
    public string g() { return base.M(ImageLinkKey); }
    public string U() { return base.M(ImageTitleKey); }
    public string q() { return base.M(ImageUrlKey); }
    public string B() { return base.M(ImageWidthKey); }
    public string Y() { return base.M("language"); }
    public string R() { return base.M(LastBuildDateKey); }
    public string T() { return base.M("link"); }
    public string L() { return base.M("managingEditor"); }
    public string z() { return base.M(PubDateKey); }
    public string Xc() { return base.M(SkipDaysKey); }
    public string XX() { return base.M("skipHours"); }
    public string Xh() { return base.M("textInput/description"); }
    public string XV() { return base.M("textInput/link"); }
    public string XI() { return base.M("textInput/name"); }
    public string XP() { return base.M(TextInputTitleKey); }
    public string Xf() { return base.M("title"); }
    public string XS() { return base.M("ttl"); }
    public string XA() { return base.M(WebMasterKey); }

  /// <summary>
  /// Overloads sharing a name can touch different keys: c(string) writes image/link while c() reads
  /// category.
  /// </summary>
  public void L(string value) { o(CategoryKey, value); }
    public void s(string value) { o("category@domain", value); }
    public void B(string value) { o(CopyrightKey, value); }
    public void T(string value) { o("description", value); }
    public void n(string value) { o(DocsKey, value); }
    public void R(string value) { o("generator", value); }
    public void e(string value) { o("image/description", value); }
    public void M(string value) { o(ImageHeightKey, value); }
    public void c(string value) { o(ImageLinkKey, value); }
    public void K(string value) { o(ImageTitleKey, value); }
    public void Y(string value) { o(ImageUrlKey, value); }
    public void z(string value) { o(ImageWidthKey, value); }
    public void sL(string value) { o("language", value); }
    public void ss(string value) { o(LastBuildDateKey, value); }
    public void sB(string value) { o("link", value); }
    public void sF(string value) { o("managingEditor", value); }
    public void sT(string value) { o(PubDateKey, value); }
    public void sV(string value) { o(SkipDaysKey, value); }
    public void su(string value) { o("skipHours", value); }
    public void sn(string value) { o("textInput/description", value); }
    public void sR(string value) { o("textInput/link", value); }
    public void se(string value) { o("textInput/name", value); }
    public void sM(string value) { o(TextInputTitleKey, value); }
    public void sd(string value) { o("title", value); }
    public void sA(string value) { o("ttl", value); }
    public void sj(string value) { o(WebMasterKey, value); }
    /// <summary>
    /// Title, url and link are all required; if any is empty nothing is written, e.g. title and url
    /// set with link empty writes nothing. Description, height and width are each written only when
    /// non-empty.
    /// </summary>
    public void sO(RCU writer)
    {
        if(U().Length == 0 || q().Length == 0 || g().Length == 0)
    {
            return;
    }
        writer.bO("<image>\r\n<title>" + U() + "</title>\r\n");
        writer.bO("<url>" + q() + "</url>\r\n");
        writer.bO("<link>" + g() + "</link>\r\n");
        if(K().Length > 0)
    {
            writer.bO("<description>" + K() + "</description>\r\n");
    }
        if(o().Length > 0)
    {
            writer.bO("<height>" + o() + "</height>\r\n");
    }
        if(B().Length > 0)
    {
            writer.bO("<width>" + B() + "</width>\r\n");
    }
        writer.bO("</image>\r\n");
  }
    /// <summary>
    /// All four values (description, link, name, title) must be non-empty; otherwise nothing is
    /// written, as none is optional.
    /// </summary>
    public void sc(RCU writer)
    {
        if(Xh().Length == 0 || XV().Length == 0 || XI().Length == 0 || XP().Length == 0)
    {
            return;
    }
        // The element name is lowercase textinput although its keys use textInput.
        writer.bO("<textinput>\r\n" + "<description>" + Xh() + "</description>\r\n");
        writer.bO("<link>" + XV() + "</link>\r\n");
        writer.bO("<name>" + XI() + "</name>\r\n");
        writer.bO("<title>" + XP() + "</title>\r\n</textinput>\r\n");
  }
    /// <summary>
    /// Walks the children by index: ICloneable children are cloned through iff.Clone, any other
    /// child is added as the same object, so original and copy share it.
    /// </summary>
    public override object Clone()
    {
        ifV result = new ifV();

        for(int index = 0; index < base.T(); index++)
      {
            if(v(index) is ICloneable)
                {
                    result.Add(((iff)v(index)).Clone());
                }
                else
                {
                    result.Add(v(index));
                }
            }

        return result;
      }
}
}
