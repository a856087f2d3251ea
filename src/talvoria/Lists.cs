/*
 * Holds a tree of values. iBD is a node that either keeps its own text or, when its schema (or,
 * lacking one, its child count) marks it composite, keeps a list of child iBD nodes inherited from
 * iBl. Such a node can write itself through a formatter and check itself against its schema.
 * Children get their schema from the parent composite by position: when appended, when the
 * parent's schema is set, or when created on demand by index or key. iBj only supplies a GZ hook
 * that answers false, and iBA carries a byte payload with a content type, a charset taken from it,
 * text, an identifier, two stream slots and a file name.
 */
using System;
using System.Text;
using System.Collections.Generic;
namespace talvoria{
    /// <summary>
    /// current is a cursor into the children, read by M, z, WY, WX and WD; it changes only through
    /// p(int), which rejects indexes outside the present child count, or when f resets the node.
    /// </summary>
    sealed class iBD:iBl
    {
        private string text;
        private string name;
        private string altName;
        private RsQ schema;
        /// <summary>
        /// When set, Y returns altName instead of name if altName is non-empty, and o pushes the
        /// flag down to the children.
        /// </summary>
        private bool useAltName;
        private int current;
        public iBD() {
            text = "";
            schema = null;
            useAltName = false;
            current = 0;
        }
        public void T(RsQ value)
        {
            f(value, "");
        }
        /// <summary>
        /// Resets the node for a new schema: every child is removed, the cursor goes back to 0, and
        /// name and altName come from the schema, or are empty when there is none; a null content
        /// is stored as an empty string.
        /// </summary>
        public void f(RsQ value, String content)
        {
            schema = value;
            text = content == null ? "" : content;
            current = 0;
            J();
            if (schema != null) {
                name = schema.v();
                altName = schema.n();
            } else {
                name = "";
                altName = "";
            }
        }
        public String Y() {
            if (useAltName && altName.Length > 0) {
                return altName;
            }
            return name;
        }
        /// <summary>
        /// Uses the schema's v() when the alt flag is on and a schema exists; otherwise uses name,
        /// unless RHz.Lx(name) holds, in which case altName is used.
        /// </summary>
        public String X() {
            if (useAltName && p() != null){
                return p().v();
            }
            if (!RHz.Lx(name)) {
                return name;
            }
            return altName;
        }
        public void c(String value)
        {
            name = value;
        }
        public String D() {
            return altName;
        }
        public void Y(String value)
        {
            altName = value;
        }
        /// <summary>
        /// Each existing child receives the flag and passes it on to its own children, so the whole
        /// subtree below agrees.
        /// </summary>
        public void o(bool value)
        {
            useAltName = value;
            for (int i = 0; i < base.p(); i++) {
                T(i).o(useAltName);
            }
        }
        public String s() {
            return this.text;
        }
        public void L(String value){
            this.text = value;
            if (this.text == null) {
                this.text = "";
            }
        }
        /// <summary>
        /// Reads the text of an existing child; unlike the setter below, it never creates children.
        /// </summary>
        public String X(int index){
            if(index>=base.p())
                throw Rim.mq(this.Y(),index);
            return T(index).s();
        }
        /// <summary>
        /// A write may extend the children, up to the schema's component count h() or, without a
        /// schema, any index below 999999999; positions that don't exist yet are filled by
        /// GetOrCreateComponent.
        /// </summary>
        public void X(int index,String value){
            if(index<0 || index>=ComponentLimit())
                throw Rim.mq(this.Y(),index);
            GetOrCreateComponent(index).L(value);
        }
        /// <summary>
        /// The key is matched against the names of the schema's components. With no schema or no
        /// match the index is -1, and the error then reports the cursor rather than an index.
        /// </summary>
        public void c(String key,String value){
            int i=FindComponentIndex(key);
            if(i<0 || i>=ComponentLimit())
                throw Rim.mq(this.Y(),current);
            X(i,value);
        }
        /// <summary>
        /// Returns the first character of the text, or '\0' when the text is empty.
        /// </summary>
        public char T() {
            if (this.text != null && this.text.Length > 0)
                return this.text[0];
            return '\0';
        }
        public int v() {
            return Rim.f(this.text);
        }
        public RsQ p() {
            return schema;
        }
        public void v(RsQ value) {
            schema = value;
            if (schema != null){
                name = schema.v();
                altName = schema.n();
                if(schema.w()){//composite
                    // Children are re-bound by position, so child i takes component i of the
                    // composite.
                    iBk composite=(iBk)schema;
                    for (int i = 0; i < base.p(); i++)
                        T(i).v(composite.Y(i));
                }
            }
        }
        /// <summary>
        /// The schema decides whether the node is composite when there is one; without a schema,
        /// any node that has children counts as composite.
        /// </summary>
        public bool g() {
            if (schema != null)
                return schema.w();
            return base.p() > 0;
        }
        public iBD a(int index) {
            if (base.p() <= index)
                return null;
            return T(index);
        }
        public int q() {
            return base.p();
        }
        /// <summary>
        /// Counts the children left after dropping trailing empty ones. It stops at the first
        /// non-empty child, or at an empty child when neither this node nor that child reports
        /// Ws(). Example: children 'A', '', '' with no schema give count 3, then 2, then 1, and it
        /// stops at 'A'.
        /// </summary>
        public int h() {
            int count = base.p();
            for (; count > 0; count--) {
                iBD item=T(count - 1);
                if(!(item.WT()) || (!Ws() && !item.Ws())){
                    break;
                }
            }
            return count;
        }
        public int e() {
            return current;
        }
        /// <summary>
        /// On a rejected index the error carries the present cursor, not the index that was asked
        /// for.
        /// </summary>
        public void p(int index) {
            if (index < 0 || index >= base.p())
                throw Rim.mq(name, current);
            current = index;
        }
        public String M() {
            if (this.g())
                return a(current).Y();
            return "";
        }
        /// <summary>
        /// Gives the current child's type code, or 0 when the node is not composite, as text
        /// through Rim.a.
        /// </summary>
        public String z() {
            int type = 0;
            if (this.g())
                type = a(current).Wp();
            return Rim.a(type);
        }
        public String WY() {
            if (this.g())
                return a(current).s();
            return this.s();
        }
        public String WX() {
            RsQ item = CurrentSchema();
            if (item != null)
                return item.q();
            return "";
        }
        public String WD() {
            RsQ item = CurrentSchema();
            if (item != null)
                return item.J();
            return "";
        }
        public bool Ws() {
            return schema == null || schema.L();
        }
        public bool WT() {
            return this.text == null || this.text.Length == 0;
        }
        public String Wv() {
            return Rim.a(Wp());
        }
        /// <summary>
        /// Type code: 0 without a schema, 9 for a composite, otherwise the simple schema's own J()
        /// value.
        /// </summary>
        public int Wp() {
            if (schema == null)
                return 0;
            if(this.g())
                return 9;
            return ((RGN)schema).J();
        }
        /// <summary>
        /// A child appended without a schema takes the composite's component at its new position,
        /// which is the current count. If this node's schema is simple, the append is refused with
        /// error 1099. A child that already has a schema is appended unchanged.
        /// </summary>
        public void TE(iBD item) {
            int index=base.p();
            if (item.p() == null && (schema!=null)){
                if(schema.w()){
                    iBk composite=(iBk)schema;
                    item.v(composite.Y(index));
                } else {
                    String errors= "Schema says component "+this.Y()+" is simple, but document contains composites.";
                    throw new RBi(1099, errors);
                }
            }
            U(item);
        }
        /// <summary>
        /// A simple node is written only when it has text or Ws() is false, so an empty value with
        /// Ws() is left out. A composite writes its children joined by output.a(): all of them when
        /// all is set, otherwise only up to h(), which drops trailing empty children.
        /// </summary>
        public void I(Rsj output,bool all, StringBuilder sb) {
            if (!this.g()) {
                if (!Ws() || !WT())
                    RiR.c((RGN)schema, this.s(), output, sb);
                return;
            }
            int count = (all ? q() : h());
            for (int i = 0; i < count; i++) {
                T(i).I(output, all, sb);
                if (i < count - 1)
                    sb.Append(output.a());
            }
        }
        /// <summary>
        /// Composites check their children; a simple node goes to iCN.Y with its text and the
        /// position it was given.
        /// </summary>
        public void U(iCN info,int position,RRl errs) {
            if (this.g()) {
                ValidateComponents(info, position, errs);
                return;
            }
            iCN.Y(info, errs, (RGN)schema, this.s(), position, 0);
        }
        public override Object Clone()
        {
            iBD copy = new iBD();
            // Each child is cloned before it is appended, so the copy owns its own child
            // objects.
            copy.schema = schema;
            copy.name = name;
            copy.altName = altName;
            // o runs before the copy has any children, so here it only sets the flag; each cloned
            // child carries its own.
            copy.o(useAltName);
            if (this.g())
                for (int i = 0; i < base.p(); i++)
                    copy.TE((iBD)T(i).Clone());
            else
                copy.text = this.text;
            return copy;
        }
        /// <summary>
        /// Returns the child at index and creates it when it is missing. Past the end, a filler
        /// bound to the schema is appended for each gap so the new child lands exactly at index.
        /// Example: with 1 child and index 3, fillers go to 1 and 2 and the new node to 3. The cast
        /// requires schema to be null or a composite.
        /// </summary>
        private iBD GetOrCreateComponent(int index) {
            iBk composite = (iBk)schema;
            int count= base.p();
            iBD item = null;
            if (index < count)
                item = T(index);
            if (item == null) {
                item = new iBD();
                ApplySchema(item, composite, index);
                if (index < count) {
                    Y(item, index);
                } else if (index >= count) {
                    for (int i = count; i < index; i++) {
                        iBD filler = new iBD();
                        ApplySchema(filler, composite, i);
                        U(filler);
                    }
                    U(item);
                }
                item = T(index);
            }
            return item;
        }

        /// <summary>
        /// Returns the position of the first component whose name matches key by Rim.U, or -1 when
        /// there is no schema.
        /// </summary>
        private int FindComponentIndex(String key) {
            if (schema != null){
                iBk composite = (iBk)schema;
                for (int i = 0; i < composite.h(); i++){
                    if (Rim.U(key, composite.Y(i).v()))
                        return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Upper bound for writable indexes: the composite's component count, or 999999999 when
        /// there is no schema.
        /// </summary>
        private int ComponentLimit() {
            if (schema == null)
                return 999999999;
            return ((iBk)schema).h();
        }
        private void ApplySchema(iBD item, iBk composite, int index) {
            if (composite != null)
                item.T(composite.Y(index));
        }
        private RsQ CurrentSchema() {
            if (this.g())
                return a(current).p();
            return null;
        }
        private void ReportError(RRl errs, int code, String message, iCN info, String kind, int position, int line, int column){
            errs.H(code, message, info.h(), info.D(), "000", "8", kind, position, line, column);
        }
        /// <summary>
        /// When Ws() holds and there are no children, or the first child is empty, nothing is
        /// checked. Otherwise every child is checked, and then only the first component past the
        /// present children is tested: if its L() is false, error 13 is reported with the line and
        /// column that info gives for the position.
        /// </summary>
        private void ValidateComponents(iCN info, int position, RRl errs) {
            if (errs == null)
                return;
            if(Ws()){
                if (base.p() <= 0)
                        return;
                if (T(0).WT())//if empty, never parse sub-elements
                        return;
            }
            for (int i = 0; i < base.p(); i++)
            {
                T(i).U(info, i+1, errs);//component tag numbers start from 1
            }
            if (schema != null){
                iBk composite = (iBk)schema;
                if (composite.h() > base.p()){
                    RsQ missing = composite.Y(base.p());
                    if (!missing.L()){
                        String errors = "Sub component " + missing.v() + " is required, but it's missing.";
                        ReportError(errs, 13, errors, info, "1", position, info.AJ(position), info.Ap(position));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Ordered list of iBD children that iBD builds on. Indexes go straight to List&lt;T&gt;, so T
    /// and Y with an index out of range throw ArgumentOutOfRangeException.
    /// </summary>
    class iBl:RBk
    {
        private List<iBD> items = new List<iBD>();
        public iBl() { }
        public void J() {
            items.Clear();
        }
        public int p() {
            return items.Count;
        }
        public void U(iBD item) {
            items.Add(item);
        }
        public iBD T(int index) {
            return items[index];
        }
        public void Y(iBD item, int index) {
            items[index] = item;
        }
    }
    /// <summary>
    /// Base whose GZ answers false; iBQ overrides it to search its components.
    /// </summary>
    class iBj:RBk
    {
        public virtual bool GZ(String x)
        {
            return false;
        }
        public iBj() { }
    }
    class iBA:RBk
    {
        String charset;
        RCD attachment;
        RCD inline;
        /// <summary>
        /// Defaults: the content is RHC.V, the type application/edi-x12, the file name rfc1767.edi,
        /// and text and id are empty.
        /// </summary>
        byte[] content=RHC.V;
        String contentType="application/edi-x12";
        String text="";
        String fileName="rfc1767.edi";
        String cid="";
        public iBA(){ }
        /// <summary>
        /// The constructors set the payload first and then the content type, which also extracts a
        /// charset; the variants with a file argument apply the name last, so it overrides any name
        /// set earlier.
        /// </summary>
        public iBA(byte[] data,String type):this(){
            T(data);
            J(type);
        }
        public iBA(RCD data,String type) : this()
        {
            s(data);
            J(type);
        }
        public iBA(byte[] data, String type, String file)
            : this(data, type)
        {
            v(file);
        }
        public iBA(RCD data,String type,String file):this(data,type){
            v(file);
        }
        public iBA(String data, String type) : this()
        {
            M(data);
            J(type);
        }
        public iBA(String data, String type, String file)
            : this(data, type)
        {
            v(file);
        }
        public byte[] L(){
            return content;
        }

        /// <summary>
        /// A null argument is replaced with RHC.V.
        /// </summary>
        public void T(byte[] newVal){
            content = newVal == null ? RHC.V : newVal;
        }
        public void s(byte[] newVal, int offset, int len){
            content = RHz.D(newVal, offset, len);
        }
        public String J(){
            return this.contentType;
        }
        /// <summary>
        /// Stores the type, then scans the parameters that iki.f parses and takes the value of any
        /// charset parameter; when there is none, the previous charset stays.
        /// </summary>
        public void J(String newVal){
            this.contentType = newVal;
            RCi parts=iki.f(newVal);
            for(int i=0;i<parts.T();i++){
                iki parms=(iki)parts.v(i);
                if(parms.o("charset")){
                    charset=parms.g();
                }
            }
        }
        public String K(){
            return text;
        }
        /// <summary>
        /// Besides storing the text, it passes RBz's p() for that text to v, so the file name can
        /// change too; v ignores a null or empty result.
        /// </summary>
        public void M(String newVal){
            text = newVal;
            v(new RBz(newVal).p());
        }
        public void Y(String newVal){
            text = newVal;
        }
        public String q(){
            return cid;
        }
        public void L(String newVal){
            cid = newVal;
        }
        public RCD w(){
            return this.attachment;
        }
        public void s(RCD newVal){
            attachment = newVal;
        }
        public RCD a(){
            return this.inline;
        }
        public void n(RCD value){
            inline = value;
        }
        public String p(){
            return fileName;
        }
        /// <summary>
        /// Strips leading and trailing double quotes before storing; a null or empty value leaves
        /// the name unchanged. Example: for "a.edi" with quotes (length 7), start becomes 1 and end
        /// 6, and these go to RHz.Nv.
        /// </summary>
        public void v(String newVal){
            if(newVal != null && !newVal.Equals("")){
                int start = 0;
                int end = newVal.Length;
                while(start < newVal.Length && newVal[start]=='"')
                    start++;
                while(end > start && newVal[end-1]=='"')
                    end--;
                fileName = RHz.Nv(newVal, start, end);
            }
        }
        public void w(String newVal){
            charset = newVal;
        }
        /// <summary>
        /// Returns the charset found in the content type or set through w; it stays null until one
        /// of these sets it.
        /// </summary>
        public override String AS()
        {
            return charset;
        }
    }
}
