/*
 * Represents an RSS-style item element as a FeedNode whose children are addressed by path
 * constants: a plain name selects a child's text, and name@attr selects one of its attributes.
 * Items are built from values, from a parser node, or by Parse on item XML. The XML text is cached
 * in xml and rebuilt through WriteTo only while isDirty is set. An optional trailer string is
 * written after the children. Several methods reuse FeedNode method names and parameters, some
 * with other return types, so they hide rather than override them; code typed as FeedNode still
 * reaches the base versions.
 */
using System;
namespace Ixvazo{
internal sealed class FeedItem:FeedNode{
public FeedItem():this("","",""){
}
public FeedItem(string title,string description):this(title,description,""){
}
public const string Title="title";
public const string Description="description";
public const string Link="link";
public const string Author="author";
public const string Comments="comments";
public const string PublishDate="pubDate";
public const string Source="source";
public const string SourceUrl="source@url";
public const string Category="category";
public const string CategoryDomain="category@domain";
public const string Guid="guid";
public const string GuidIsPermaLink="guid@isPermaLink";
public const string EnclosureLength="enclosure@length";
public const string EnclosureType="enclosure@type";
public const string EnclosureUrl="enclosure@url";
private string xml="";
private string trailer="";
private bool isPermaLink=true;
public FeedItem(string title,string description,string link):base("item",""){
// isDirty is set so the first GetElementName call renders the item instead of returning the empty
// cache.
isDirty=true;
SetTitle(title);
// FeedItem's one-argument GetAttribute stores the description.
GetAttribute(description);
this.SetLink(link);
}
internal FeedItem(XmlStreamParser parser,XmlNode node,bool includeChildren):base(parser,node,includeChildren){
// The node's namespace declarations are copied onto the <item> start tag, so the cached XML keeps
// its prefixes when read on its own.
TextBuffer2 builder=new TextBuffer2("<item");
ObjectList namespaces=node.namespaces;
for(int i=0; i < namespaces.GetCount(); i++){
XmlNamespace ns=(XmlNamespace)namespaces.Get(i);
if(ns.GetPrefix().Length > 0){
builder.AppendText(" xmlns:" + ns.GetPrefix() + "=\"" + ns.GetValue() + "\"");
}else{
builder.AppendText(" xmlns=\"" + ns.GetValue() + "\"");
}
}
builder.AppendText(">" + parser.GetRange(node.depth,node.offset) + "</item>");
xml=builder.ToText();
}
/// <summary>
/// Hides FeedNode.GetElementName; calls through a FeedNode reference, as in FindChild, still get
/// the element name, not this XML.
/// </summary>
public string GetElementName(){
if(isDirty){
TextBuffer2 buffer=new TextBuffer2();
this.WriteTo(buffer);
xml=buffer.ToText();
}
return xml;
}
public void Parse(string text){
this.Reset();
XmlStreamParser parser=new XmlStreamParser(this,new object());
parser.Parse(text,true);
XmlNode root=parser.rootNode;
// Root attributes and text are loaded without children, then each child element becomes its own
// FeedNode loaded with its children.
this.LoadFrom(parser,root,false);
for(XmlNode child=root.GetFirstChild(); child != null; child=child.GetNextSibling()){
FeedNode node=new FeedNode(parser,child,true);
if(node != null){
Add((object)node);
}
}
// The input text becomes the cache, so GetElementName returns it unchanged until an edit sets
// isDirty.
xml=text;
isDirty=false;
}
public string GetText(){
return this.LookupValue(Author);
}
public string HasContent(){
return this.LookupValue(Category);
}
public string Render(){
return this.LookupValue(CategoryDomain);
}
public string GetEscapeMode(){
return this.LookupValue(Comments);
}
public string GetDescription(){
return this.LookupValue(Description);
}
public string GetEnclosureLength(){
return this.LookupValue(EnclosureLength);
}
public string GetEnclosureType(){
return this.LookupValue(EnclosureType);
}
public string GetEnclosureUrl(){
return this.LookupValue(EnclosureUrl);
}
public string GetGuid(){
return this.LookupValue(Guid);
}
public bool IsPermaLink(){
// A stored isPermaLink attribute wins and refreshes the cached flag, with only an exact "true"
// counting as true; otherwise the flag, true by default, is returned.
if(this.LookupValue(GuidIsPermaLink).Length > 0){
isPermaLink=this.LookupValue(GuidIsPermaLink).Equals("true");
}
return isPermaLink;
}
public string GetLink(){
return this.LookupValue("link");
}
public string GetPublishDate(){
return this.LookupValue(PublishDate);
}
public string GetSource(){
return this.LookupValue(Source);
}
public string GetSourceUrl(){
return this.LookupValue(SourceUrl);
}
public string GetTitle(){
return this.LookupValue(Title);
}
public void SetAuthor(string value){
SetValue(Author,value);
}
public void SetCategory(string value){
SetValue(Category,value);
}
public void SetCategoryDomain(string value){
SetValue(CategoryDomain,value);
}
public void SetComments(string value){
SetValue(Comments,value);
}
public void GetAttribute(string value){
SetValue(Description,value);
}
public void SetEnclosureLength(string value){
SetValue(EnclosureLength,value);
}
public void SetEnclosureType(string value){
SetValue(EnclosureType,value);
}
public void SetEnclosureUrl(string value){
SetValue(EnclosureUrl,value);
}
public void SetGuid(string value){
SetValue(Guid,value);
// An empty guid blanks the isPermaLink attribute; otherwise the current flag is written, so
// SetIsPermaLink called before SetGuid still takes effect.
if(value.Length == 0){
SetValue(GuidIsPermaLink,"");
return;
}
SetValue(GuidIsPermaLink,isPermaLink ? "true" : "false");
}
public void SetIsPermaLink(bool value){
isPermaLink=value;
// The attribute is only written while a guid exists; otherwise the flag waits for SetGuid.
if(this.GetGuid().Length > 0){
SetValue(GuidIsPermaLink,value ? "true" : "false");
}
}
public void SetLink(string value){
SetValue("link",value);
}
public void SetPublishDate(string value){
SetValue(PublishDate,value);
}
public void SetSource(string value){
SetValue(Source,value);
}
public void SetSourceUrl(string value){
SetValue(SourceUrl,value);
}
public void SetTitle(string value){
SetValue(Title,value);
}
public void SetTrailer(string value){
trailer=value;
isDirty=true;
}
public override object Clone(){
// Children that implement ICloneable are cloned and others are added by reference; the trailer is
// copied too.
FeedItem copy=new FeedItem();
for(int i=0; i < base.GetCount(); i++){
if(((ObjectList)this).Get(i) is System.ICloneable){
copy.Add(((FeedNode)((ObjectList)this).Get(i)).Clone());
}else{
copy.Add(((ObjectList)this).Get(i));
}
}
copy.SetTrailer(this.trailer);
return copy;
}
public override void WriteContent(TextBuffer2 buffer){
base.WriteContent(buffer);
// The trailer follows the children and ends with CRLF.
if(trailer.Length > 0){
buffer.AppendText(trailer + "\r\n");
}
}
}
}
