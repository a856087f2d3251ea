/*
 * A tree node for feed XML: each instance holds an element name, text content, an attribute list
 * and child FeedNodes kept in the ObjectList it extends. Nodes are loaded from a parser node,
 * where children of image and textinput get prefixed names. WriteTo writes them back as open tag,
 * escaped or raw content, children and close tag. LookupValue and SetValue reach children by path,
 * with name@attr selecting an attribute and name[n] an indexed sibling. isDirty records edits
 * since the last WriteTo.
 */
using System;
using System.Globalization;
namespace Ixvazo{
internal class FeedNode:ObjectList{
public FeedNode(string name,string text){
elementName=name;
content=text;
}
public FeedNode(XmlStreamParser parser,XmlNode node,bool includeChildren){
this.LoadFrom(parser,node,includeChildren);
}
internal bool isDirty;
protected internal void LoadFrom(XmlStreamParser parser,XmlNode node,bool includeChildren){
elementName=node.GetLocalName();
XmlNode parent=node.GetParent();
// Children of image (any case) or textinput become image/name or textInput/name; the write methods
// then skip nodes with these names.
if(parent != null && parent.GetLocalName().ToLower(CultureInfo.InvariantCulture).Equals("image")){
elementName="image/" + elementName;
}else if(parent != null && parent.GetLocalName().Equals("textinput")){
elementName="textInput/" + elementName;
}
// The parser node's attribute list object itself is kept, so SetAttribute also changes that node's
// list.
attributes=node.attributes;
XmlNode current=node;
int capacity=16;
if(includeChildren){
capacity=current.column - current.line;
}
TextBuffer2 buffer=new TextBuffer2(capacity);
// Content is the node's annotation text followed, when includeChildren is set, by the raw source
// of each child, so children appear in content as unparsed markup.
buffer.AppendText(current.annotation.ToString());
if(includeChildren){
for(XmlNode child=current.GetFirstChild(); child != null; child=child.GetNextSibling()){
buffer.AppendText(parser.GetRange(child.depth,child.offset));
}
}
content=buffer.ToText();
}
public const int ModeEscaped=0;
public const int ModeRaw=1;
public string CountChildrenNamed(string name){
int count=0;
for(int i=0; i < this.GetCount(); i++){
if(GetChild(i).GetElementName().Equals(name)){
count++;
}
}
// Counts children whose element name matches exactly and returns the count as a string.
return count.ToString() ?? "";
}
public string LookupValue(string path){
// Example: "source@url" reads attribute url of child source, while "title" reads the title child's
// text. A missing child gives "", and a present child lacking the attribute gives null.
string[] parts=StringHelper.Split(path,"@");
FeedNode node=FindChild(parts[0]);
if(node == null){
return "";
}
if(parts.Length > 1){
return node.GetAttribute(parts[1]);
}
return node.GetText();
}
public void SetValue(string path,string value){
string[] parts=StringHelper.Split(path,"@");
FeedNode node=FindChild(parts[0]);
if(node == null){
// A missing child is created and appended at the end, even when only an attribute is being set.
node=new FeedNode(parts[0],"");
Add((object)node);
}
if(parts.Length > 1){
node.SetAttribute(parts[1],value);
}else{
node.SetText(value);
}
isDirty=true;
}
public string GetElementName(){
return elementName;
}
public string GetText(){
return content;
}
public void SetText(string value){
content=value;
}
public string GetAttribute(string name){
XmlAttribute attribute=this.FindAttribute(name);
if(attribute == null){
return null;
}
return attribute.Value;
}
private XmlAttribute FindAttribute(string name){
for(int i=0; i < attributes.GetCount(); i++){
if(((XmlAttribute)attributes.Get(i)).GetLocalName().Equals(name)){
return (XmlAttribute)attributes.Get(i);
}
}
return null;
}
public void SetAttribute(string name,string value){
XmlAttribute attribute=this.FindAttribute(name);
if(attribute == null){
attributes.Add((object)(attribute=new XmlAttribute()));
attribute.LocalName=name;
}
attribute.Value=value;
}
public FeedNode GetChild(int index){
return (FeedNode)base.Get(index);
}
public FeedNode FindChild(string name){
for(int i=0; i < this.GetCount(); i++){
FeedNode child=GetChild(i);
if(child.GetElementName().Equals(name)){
return child;
}
// Indexed form: the first child whose name is a prefix of the path anchors the count. With
// children title, category, category, "category[1]" matches at index 1 and returns index 2, the
// second category, so same-named children must be adjacent.
if(name.StartsWith(child.GetElementName(),StringComparison.Ordinal) && name.EndsWith("]",StringComparison.Ordinal)){
return GetChild(i + int.Parse(StringHelper.Substring(name,name.IndexOf("[",StringComparison.Ordinal) + 1,name.Length - 1)));
}
}
return null;
}
public void WriteOpenTag(TextBuffer2 buffer){
if(elementName.StartsWith("image/",StringComparison.Ordinal) || elementName.ToLower(CultureInfo.InvariantCulture).StartsWith("textinput/",StringComparison.Ordinal)){
return;
}
buffer.AppendText("<" + elementName);
WriteAttributes(buffer);
if(HasContent()){
// Empty text with children gets a line break after >, so child tags start on a new line; a node
// with neither text nor children is self-closed.
buffer.AppendText(content.Length > 0 ? ">" : ">\r\n");
}else{
buffer.AppendText("/>\r\n");
}
}
public bool HasContent(){
if(content.Length <= 0){
return this.GetCount() > 0;
}
return true;
}
public void WriteAttributes(TextBuffer2 buffer){
for(int i=0; i < attributes.GetCount(); i++){
XmlAttribute attribute=(XmlAttribute)attributes.Get(i);
buffer.AppendText(" ");
if(attribute.Prefix.Length > 0){
buffer.AppendText(attribute.Prefix + ":");
}
// Attribute values are escaped with quotes turned into &quot;.
buffer.AppendText(attribute.LocalName + "=\"" + Escape(attribute.Value,true) + "\"");
}
}
public void WriteCloseTag(TextBuffer2 buffer){
if(elementName.StartsWith("image/",StringComparison.Ordinal) || elementName.ToLower(CultureInfo.InvariantCulture).StartsWith("textinput/",StringComparison.Ordinal)){
return;
}
if(HasContent()){
buffer.AppendText("</" + elementName + ">\r\n");
}
}
public string Render(){
TextBuffer2 buffer=new TextBuffer2();
this.WriteContent(buffer);
return buffer.ToText();
}
public virtual void WriteContent(TextBuffer2 buffer){
if(elementName.StartsWith("image/",StringComparison.Ordinal) || elementName.ToLower(CultureInfo.InvariantCulture).StartsWith("textinput/",StringComparison.Ordinal)){
return;
}
if(HasContent()){
// escapeMode 0 escapes the text and any other value writes it raw; the mode is pushed onto each
// child before it is written, so the root's mode governs the whole subtree.
buffer.AppendText(escapeMode == 0 ? Escape(content,false) : content);
for(int i=0; i < this.GetCount(); i++){
GetChild(i).SetEscapeMode(escapeMode);
GetChild(i).WriteTo(buffer);
}
}
}
public int GetEscapeMode(){
return escapeMode;
}
public void SetEscapeMode(int mode){
escapeMode=mode;
}
public int escapeMode;
public void WriteTo(TextBuffer2 buffer){
this.WriteOpenTag(buffer);
this.WriteContent(buffer);
this.WriteCloseTag(buffer);
// Clearing isDirty here is what lets FeedItem reuse its cached XML.
isDirty=false;
}
public virtual void Reset(){
Clear();
attributes.Clear();
pending.Clear();
// Only the name item is cleared; any other element name survives Reset.
if(elementName.Equals("item")){
elementName="";
}
content="";
isDirty=false;
}
public override object Clone(){
return base.Clone();
}
/// <summary>
/// Replaces &lt;, &gt; and &amp; everywhere, and " only in attribute values; every other character
/// is copied unchanged.
/// </summary>
private static string Escape(string value,bool inAttribute){
TextBuffer2 buffer=new TextBuffer2();
for(int i=0; i < value.Length; i++){
char ch=value[i];
switch(ch){
case '\t':
case '\n':
case '\r':
case ' ':
buffer.AppendChar(ch);
continue;
case '<':
buffer.AppendText("&lt;");
continue;
case '>':
buffer.AppendText("&gt;");
continue;
case '&':
buffer.AppendText("&amp;");
continue;
case '"':
if(inAttribute){
buffer.AppendText("&quot;");
continue;
}
buffer.AppendChar(ch);
continue;
}
buffer.AppendChar(ch);
}
return buffer.ToText();
}
private string elementName="";
private string content="";
internal ObjectList attributes=new ObjectList();
internal ObjectList pending=new ObjectList();
}
}
