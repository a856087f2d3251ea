/*
 * Models a repeatable element and the settings object that surrounds it. iBQ keeps one value
 * string and one component list for each repetition, in parallel lists indexed by repeatIndex.
 * Reads, writes and output act on the selected repetition, while the validators step through every
 * repetition and then select repetition 0. iBU stores parser and output options, and Gi builds a
 * formatter that matches the chosen standard code; later option changes are forwarded to that
 * formatter. iBU also loads schemas into an RGk together with its naming settings and answers
 * named properties in QZ. Errors reported through H are passed to the overridable j, thrown, or
 * dropped, depending on the strictness level.
 */
using System;
using System.Resources;
using System.Text;
using System.Collections.Generic;
namespace talvoria{
     sealed class iBQ:iBj {
        private RsQ schema;
        private int current;
        /// <summary>
        /// repeatCount starts at 1, so an element always has at least one repetition; jp adds one
        /// more.
        /// </summary>
        private int repeatCount;
        private int repeatIndex;
        private int segmentPos;
        private int elementPos;
        private bool useAltName;
        private String name = "";
        private String altName = "";
        /// <summary>
        /// values and lists hold one entry for each repetition, read at position repeatIndex.
        /// </summary>
        private List<String> values = new List<String>();
        private RCi lists = new RCi();
        public iBQ(){
            schema = null;
            current = 0;
            repeatCount = 1;
            repeatIndex = 0;
            iBl first = new iBl();
            lists.Add(first);
            values.Add("");
            useAltName = false;
        }
        public iBQ(int segment, int element)
            : this()
        {
            this.segmentPos = segment;
            elementPos = element;
        }
        public void q(RsQ value){
            L(value, "");
        }
        /// <summary>
        /// Replaces all repetitions with a single fresh one that holds content, and takes name and
        /// altName from the schema, or empty strings without one. Unlike J, a null content is
        /// stored as null.
        /// </summary>
        public void L(RsQ value,String content){
            current = 0;
            repeatCount = 1;
            repeatIndex = 0;
            schema = value;
            if(schema!=null){
                name = schema.v();
                altName = schema.n();
            } else {
                name = "";
                altName = "";
            }
            iBl first=new iBl();
            values.Clear();
            lists.Clear();
            lists.Add(first);
            values.Add(content);
        }
        public String c(){
            if(useAltName && altName.Length>0)
                return altName;
            return name;
        }
        public String K(){
            if(useAltName && w()!=null)
                return w().v();
            if(!RHz.Lx(name))
                return name;
            return altName;
        }
        public void B(String value){
            name = value;
        }
        public String f(){
            return altName;
        }
        public void c(String value){
            altName = value;
        }
        /// <summary>
        /// Component list of the selected repetition.
        /// </summary>
        public iBl a(){
            return (iBl)lists.s(Y());
        }
        /// <summary>
        /// Sets the alt-name flag on every component of every repetition; c() also reads the flag
        /// for the element's own name.
        /// </summary>
        public void e(bool value){
            useAltName = value;
            for(int i=0;i<lists.T();i++){
                iBl list=(iBl)lists.s(i);
                for(int j=0;j<list.p();j++){
                    list.T(j).o(useAltName);
                }
            }
        }
        public String h(){
            return values[Y()];
        }
        /// <summary>
        /// Writes only the value of the selected repetition; null becomes an empty string.
        /// </summary>
        public void J(String value){
            if(value == null)
                value = "";
            values[Y()] = value;
        }
        public char U(){
            String ret= h();
            if(ret!=null && ret.Length>0)
                return ret[0];
            return '\0';
        }
        public int T(){
            return Rim.f(this.h());
        }
        public String B(){
            return this.h();
        }
        /// <summary>
        /// Reads component text in the selected repetition; it never creates components.
        /// </summary>
        public String T(int index){
            if(index<0 || index>=q())
                throw Rim.mq(c(),index);
            return U(index).s();
        }
        /// <summary>
        /// A write may create components in the selected repetition, up to the schema's component
        /// count, with fillers for any gap.
        /// </summary>
        public void q(int index,String value){
            if(index<0 || index>=ComponentLimit())
                throw Rim.mq(c(),index);
            GetOrCreateComponent(index).L(value);
        }
        /// <summary>
        /// Finds the component by name in the schema; when there is no match, the error carries the
        /// cursor.
        /// </summary>
        public void p(String key,String value){
            int i=FindComponentIndex(key);
            if(i<0 || i>=ComponentLimit())
                throw Rim.mq(c(),current);
            GetOrCreateComponent(i).L(value);
        }
        /// <summary>
        /// Reads sub-component sub of component index through iBD.X(int), which does its own bounds
        /// check.
        /// </summary>
        public String c(int index,int sub){
            if(index<0 || index>=q())
                throw Rim.mq(c(),index);
            return U(index).X(sub);
        }
        public void a(int index,int sub,String value){
            if(index<0 || index>=ComponentLimit())
                throw Rim.mq(c(),index);
            GetOrCreateComponent(index).X(sub,value);
        }
        /// <summary>
        /// Two-level write by name: the component is found by key in this schema, then the
        /// sub-component by subKey in that component's schema.
        /// </summary>
        public void e(String key,String subKey,String value){
            int i=FindComponentIndex(key);
            if(i<0 || i>=ComponentLimit())
                throw Rim.mq(c(),current);
            GetOrCreateComponent(i).c(subKey,value);
        }
        public RsQ w()
        {
            return schema;
        }
        /// <summary>
        /// Re-binds the components of each repetition to the composite's components by position.
        /// </summary>
        public void X(RsQ value) {
            schema = value;
            if (schema != null) {
                name = schema.v();
                altName = schema.n();
                if (schema.w()) {//composite
                    iBk composite = (iBk)schema;
                    for (int i = 0; i < values.Count; i++) {
                        iBl list=(iBl)lists.s(i);
                        for (int j = 0; j < list.p(); j++)
                            list.T(j).v(composite.Y(j));
                    }
                }
            }
        }
        /// <summary>
        /// Returns 0 unless there are at least two repetitions, so a single repetition reports as
        /// not repeated.
        /// </summary>
        public int p() {
            if (repeatCount <= 1)
                return 0;
            return repeatCount;
        }
        public int X() {
            int i = repeatCount;
            int saved= Y();
            for (; i > 0; i--) {
                I(i - 1);
                if (this.D() && o() > 0 || !this.D() && !jc()) {
                    break;
                }
            }
            I(saved);
            return i;
        }
        public int Y() {
            return repeatIndex;
        }
        /// <summary>
        /// Rejects indexes outside 0 to repeatCount-1 with error 1022, and sets the component
        /// cursor back to 0.
        /// </summary>
        public void I(int index) {
            if (index < 0 || index >= repeatCount)
                throw new RBi(1022, "Invalid repeat index value.");
            repeatIndex = index;
            current = 0;
        }
        public bool D() {
            if (schema != null)
                return schema.w();
            return q() > 0;
        }
        public iBD U(int index) {
            iBl list=this.a();
            if (list.p() <= index)
                return null;
            return list.T(index);
        }
        public int q() {
            return this.a().p();
        }
        /// <summary>
        /// Counts the components of the selected repetition after dropping trailing empty ones, the
        /// same way iBD.h does, using z() for the element.
        /// </summary>
        public int o() {
            int count = q();
            for (; count > 0; count--) {
                iBD item=U(count - 1);
                if(!(item.WT()) || (!z()&& !item.Ws())){
                    break;
                }
            }
            return count;
        }
        public bool z() {
            return schema == null || schema.L();
        }
        public bool jc() {
            return Rim.q(this.h());
        }
        public String jj() {
            return Rim.a(jE());
        }
        /// <summary>
        /// Type code: 0 without a schema, 9 for a composite, otherwise the simple schema's J()
        /// value.
        /// </summary>
        public int jE() {
            if (this.schema == null)
                return 0;
            if(this.D())
                return 9;
            return ((RGN)this.schema).J();
        }
        public int jK() {
            return current;
        }
        /// <summary>
        /// On a rejected index the error carries the present cursor, not the index that was asked
        /// for.
        /// </summary>
        public void s(int index) {
            if (index < 0 || index >= q())
                throw Rim.mq(name, current);
            current = index;
        }
        /// <summary>
        /// These accessors return empty text when the element is not composite or when the cursor
        /// points past the component list.
        /// </summary>
        public String jG() {
            if (this.D() && U(current) != null)
                return U(current).Y();
            return "";
        }
        public String jf() {
            int j= 0;
            if (this.D() && U(current) != null)
                j = U(current).Wp();
            return Rim.a(j);
        }
        /// <summary>
        /// Falls back to the selected repetition's value when there is no current component.
        /// </summary>
        public String ja() {
            if (this.D() && U(current) != null)
                return U(current).s();
            return this.h();
        }
        public String jh() {
            RsQ item= CurrentSchema();
            if (item!=null)
                return item.q();
            return "";
        }
        public String jU() {
            RsQ item = CurrentSchema();
            if (item != null)
                return item.J();
            return "";
        }
        public String jV(){
            if (schema != null)
                return schema.J();
            return "";
        }
        public String jT() {
            if (schema != null)
                return schema.q();
            return "";
        }
        /// <summary>
        /// Finds the first component in the selected repetition whose display name X() matches key
        /// by Rim.p, and answers whether that component holds text; when nothing matches, the
        /// answer is false.
        /// </summary>
        public override bool GZ(String key) {
            for (int i = 0; i < this.q(); i++) {
                iBD item=this.U(i);
                if (Rim.p(key, item.X()))
                    return !item.WT();
            }
            return false;
        }
        public int jB() {
            return this.segmentPos;
        }
        public int jw() {
            return elementPos;
        }
        /// <summary>
        /// Appends an empty repetition and selects it, so later reads and writes go there; unlike
        /// I, it leaves the component cursor as it was.
        /// </summary>
        public void jp() {
            iBl list = new iBl();
            lists.Add(list);
            values.Add("");
            repeatCount++;
            repeatIndex = repeatCount - 1;
        }
        /// <summary>
        /// A component appended without a schema takes the composite's component at its new
        /// position; if the element's schema is simple, the append is refused with error 1099.
        /// </summary>
        public void v(iBD item) {
            iBl list = a();
            int count = list.p();
            if (item.p() == null && schema != null) {
                if (schema.w()) {
                    item.v(((iBk)schema).Y(count));
                } else {
                    String errors = "Schema says element "+c()+" is simple, but document contains composites.";
                    throw new RBi(1099, errors);
                }
            }
            list.U(item);
        }
        /// <summary>
        /// Writes only the selected repetition. A simple value is left out when it is empty and z()
        /// holds; composite components are joined by output.D(), while iBD joins sub-components
        /// with output.a().
        /// </summary>
        public void L(Rsj output, bool all, StringBuilder sb) {
            if (!this.D()) {
                if(!z() || !jc())
                    RiR.c((RGN)this.schema, this.h(), output, sb);
                return;
            }
            int count = (all ? q() : o());
            for (int j = 0; j < count; j++) {
                U(j).I(output, all, sb);
                if (j < count - 1)
                    sb.Append(output.D());
            }
        }
        /// <summary>
        /// First compares the repetition count with schema.X() and reports error 32, then validates
        /// every repetition, and finally selects repetition 0 whatever was selected before.
        /// Example: 3 repetitions against a limit of 2 give one error 32, and all three repetitions
        /// are still checked.
        /// </summary>
        public void v(iCN info,int position,RRl errs) {
            if (schema == null || errs == null)
                return;
            if (repeatCount > schema.X()) {
                String errors = "Field " + c() + " has " + repeatCount.ToString() + " repetitions, but schema only allows " + schema.X().ToString() + ".";
                errs.H(32, errors, info.h(), info.D(), "000", "8", "12", position, info.AJ(position), info.Ap(position));
            }
            for (int i = 0; i < repeatCount; i++) {
                I(i);
                if (this.D()) {
                    ValidateComposite(info, position, errs);
                } else {
                    iCN.Y(info, errs, (RGN)schema, this.h(), position, 0);
                }
            }
            I(0);
        }
        /// <summary>
        /// Runs the same loop against the given target schema instead of the element's own;
        /// composite targets go to iCN.o along with each repetition's component list.
        /// </summary>
        public void c(RsQ target, int position, iCN info, RRl errs)
        {
            if (target == null || errs == null)
                return;
            if (repeatCount > target.X()) {
                String errors = "Field "+c()+" has "+repeatCount.ToString()+" repetitions, but schema only allows "+target.X().ToString()+".";
                errs.H(32, errors, info.h(), info.D(), "000", "8", "12", position, info.AJ(position), info.Ap(position));
            }
            for (int i = 0; i < repeatCount; i++){
                I(i);
                if (target.w()){
                    iCN.o(info, errs, (iBk)target, position, this.CurrentComponents());
                } else {
                    iCN.Y(info, errs, (RGN)target, this.h(), position, 0);
                }
            }
            I(0);
        }
        /// <summary>
        /// For a composite element, each repetition in turn is handed to the schema's B check
        /// together with the segment and element positions; repetition 0 is selected at the end.
        /// </summary>
        public void M(int index, String key, int position, RRl errs)
        {
            if (schema == null || errs == null || !this.D())
                return;
            iBk composite = (iBk)schema;
            for (int i = 0; i < repeatCount; i++){
                I(i);
                composite.B(this, index, key, position, this.segmentPos, elementPos, errs);
            }
            I(0);
        }
        /// <summary>
        /// Returns the component at index in the selected repetition and creates it when missing;
        /// gaps before index get fillers bound to the schema.
        /// </summary>
        private iBD GetOrCreateComponent(int index) {
            iBl list = this.a();
            iBk composite = (iBk)schema;
            int count = list.p();
            iBD item = null;
            if (index < count)
                item = list.T(index);
            if (item == null) {
                item = new iBD();
                ApplySchema(item, composite, index);
                if (index < count) {
                    list.Y(item,index);
                } else if (index >= count) {
                    for (int i = count; i < index; i++) {
                        iBD filler = new iBD();
                        ApplySchema(filler, composite, i);
                        list.U(filler);
                    }
                    list.U(item);
                }
                item = list.T(index);
            }
            return item;
        }

        private RsQ CurrentSchema() {
            if (this.D() && U(current) != null)
                return U(current).p();
            return null;
        }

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
        private int ComponentLimit() {
            if (schema == null)
                return 999999999;
            return ((iBk)schema).h();
        }
        private void ApplySchema(iBD item, iBk composite, int index) {
            if (composite != null)
                item.T(composite.Y(index));
        }
        /// <summary>
        /// FillEmptyComposites runs before the errs check, so the element can gain components even
        /// when no errors are collected. Errors here use segmentPos and elementPos as line and
        /// column, where iBD asks info for them.
        /// </summary>
        private void ValidateComposite(iCN info, int position, RRl errs) {
            FillEmptyComposites();
            if (errs == null)
                return;
            if(this.z()){
                if (q() <= 0)
                        return;
                if (U(0).WT())//if empty, never parse sub-elements
                        return;
            }
            for (int i = 0; i < q(); i++){
                this.U(i).U(info, i+1, errs);//component tag numbers start from 1
            }
            if (schema != null){
                iBk composite = (iBk)schema;
                if (composite.h() > q())
                {
                    RsQ missing = composite.Y(q());
                    if (!missing.L())
                    {
                        String errors = "Component " + missing.v() + " is required, but it's missing.";
                        ReportError(errs, 13, errors, info, "1", position, this.segmentPos, elementPos);
                    }
                }
            }
        }
        private void ReportError(RRl errs, int code, String message, iCN info, String kind, int position, int line, int column){
            errs.H(code, message, info.h(), info.D(), "000", "8", kind, position, line, column);
        }
        /// <summary>
        /// Any exception from a() leaves the list null, and null is returned. When the selected
        /// repetition has a value but no components, the value is added as a single component so
        /// the composite check sees it; this changes the element itself.
        /// </summary>
        private iBl CurrentComponents() {
            iBl list = null;
            try {
                list = a();
            } catch (Exception) {
            }
            if (list != null && list.p() <= 0 && !Rim.q(this.h())) {
                iBD item = new iBD();
                item.L(this.h());
                list.U(item);
            }
            return list;
        }
        /// <summary>
        /// For each repetition that has a value but no components, adds one component that holds
        /// the value and is bound to the composite's first component; lists are extended first so
        /// that every value has a list. Example: a composite repetition read as plain ABC gets a
        /// single component ABC.
        /// </summary>
        private void FillEmptyComposites() {
            if (!this.D())
                return;
            RsQ first = ((iBk)this.w()).Y(0);
            int count = values.Count;
            for (int i = 0; i < count; i++) {
                while (lists.T() <= i)
                    lists.Add(new iBl());
                iBl list = (iBl)lists.s(i);
                if (list.p() <= 0 && !Rim.q(values[i])) {
                    iBD item = new iBD();
                    item.L(values[i]);
                    item.v(first);
                    list.U(item);
                }
            }
        }
        /// <summary>
        /// Only the selected repetition is copied, into the copy's single repetition. Its component
        /// objects are appended directly rather than cloned, so both elements share them.
        /// </summary>
        public override Object Clone() {
            iBQ copy = new iBQ();
            copy.schema = schema;
            copy.name = name;
            copy.altName = altName;
            copy.segmentPos = segmentPos;
            copy.elementPos = elementPos;
            copy.e(useAltName);
            if (this.D()) {
                for (int i = 0; i < q(); i++)
                    copy.v(U(i));
            } else {
                copy.J(this.h());
            }
            return copy;
        }
    }
    class iBU : iGH, RRl
    {
        private int standard;
        private int schemaOption;
        /// <summary>
        /// Stored by L and read by X; QZ reports True for UseXMLComments only when it is 1.
        /// </summary>
        private int commentMode;
        /// <summary>
        /// 1 passes reported errors to j, 2 throws them, and any other value drops them.
        /// </summary>
        private int strictValidation = 1;
        private String loopIdentifier = "Loop";
        private String rootElement = "";
        private String schemaVersion = "";
        private String schemaType = "";
        private String dictionaryFile = "";
        private bool repetitionSeparator=true;
        private bool spaceDelimiter=true;
        private bool checkQualifiers = true;
        private bool jsonComments = true;
        private String jsonPrefix="";
        private RGk schemas = new RGk();
        /// <summary>
        /// Formatter used for input and output; Gi replaces it when the standard changes.
        /// </summary>
        private RiR format = new RTw();

        public iBU(object owner) : base(owner) {
        }
        public String D()
        {
            return format.Ob();
        }
        public int B()
        {
            return this.standard;
        }
        /// <summary>
        /// Replaces the formatter according to the standard code. Codes 0, 2 and 6 take the current
        /// repetition-separator and space-delimiter flags, 6 also takes the prefix and comment
        /// flag, and 0, 1, 2 and 6 take the qualifier check. Options set before this call carry
        /// over only through these fields, so anything given to the old formatter through a(Rsj) is
        /// lost. An unknown code keeps the old formatter while standard still changes.
        /// </summary>
        public virtual void Gi(int value)
        {
            this.standard = value;
            switch (this.standard) {
                default: break;
                case 0:
                    format = new RTw(repetitionSeparator);
                    ((RTw)format).I(this.spaceDelimiter);
                    format.VH(checkQualifiers);
                    break;
                case 7:
                    format = new RsY();
                    break;
                case 1:
                    format = new RsC();
                    format.VH(checkQualifiers);
                    break;
                case 2:
                    format = new RiT(repetitionSeparator);
                    ((RiT)format).I(this.spaceDelimiter);
                    format.VH(checkQualifiers);
                    break;
                case 3:
                    format = new RTx();
                    break;
                case 4:
                    format = new RTN();
                    break;
                case 5:
                    format = new Rix();
                    break;
                case 6:
                    format = new Rsz();
                    ((Rsz)format).U(repetitionSeparator);
                    ((Rsz)format).B(this.spaceDelimiter);
                    ((Rsz)format).v(jsonPrefix);
                    ((Rsz)format).a(this.jsonComments);
                    format.VH(checkQualifiers);
                    break;
            }
        }

        public int o()
        {
            return schemaOption;
        }
        public void K(int value)
        {
            schemaOption = value;
        }
        public int R()
        {
            return strictValidation;
        }
        public void q(int value)
        {
            this.strictValidation = value;
        }
        public bool h()
        {
            return this.repetitionSeparator;
        }
        /// <summary>
        /// The flag is always stored; it is forwarded only to the formatters of standards 0, 2 and
        /// 6, whose types the casts match.
        /// </summary>
        public void s(bool value)
        {
            this.repetitionSeparator = value;
            if (this.standard == 0)
                ((RTw)format).M(value);
            if (this.standard == 2)
                ((RiT)format).K(value);
            if (this.standard == 6)
                ((Rsz)format).U(value);
        }
        public bool v()
        {
            return this.spaceDelimiter;
        }
        public void U(bool value)
        {
            this.spaceDelimiter = value;
            if (this.standard == 0)
                ((RTw)format).I(value);
            if (this.standard == 2)
                ((RiT)format).I(value);
            if (this.standard == 6)
                ((Rsz)format).B(value);
        }
        public String I()
        {
            return jsonPrefix;
        }
        public void h(String value)
        {
            jsonPrefix = value;
            if (this.standard == 6)
                ((Rsz)format).v(value);
        }
        public bool L()
        {
            return checkQualifiers;
        }
        /// <summary>
        /// Forwards the value only when the formatter's current value differs.
        /// </summary>
        public virtual void I(bool value)
        {
            checkQualifiers = value;
            if (format != null){
                if (format.g() != checkQualifiers)
                    format.VH(checkQualifiers);
            }
        }
        public int X()
        {
            return commentMode;
        }
        public void L(int value)
        {
            commentMode = value;
        }
        public bool z()
        {
            return this.jsonComments;
        }
        public void J(bool value)
        {
            this.jsonComments = value;
            if (this.standard == 6)
                ((Rsz)format).a(value);
        }
        public RGk ND()
        {
            return schemas;
        }
        public virtual void Gb(RGk value)
        {
            schemas = value;
        }
        protected internal Rsj NB()
        {
            return format.h();
        }
        protected internal void a(Rsj value)
        {
            format.Vb(value);
        }
        protected internal RiR No()
        {
            return format;
        }
        /// <summary>
        /// Pushes the naming settings into the schema set before loading, so changing those
        /// properties affects only later loads.
        /// </summary>
        public virtual void GH(String file)
        {
            schemas.M(loopIdentifier);
            schemas.D(rootElement);
            schemas.L(schemaVersion);
            schemas.e(schemaType);
            schemas.B(dictionaryFile);
            schemas.D(file, schemaOption);
        }
        /// <summary>
        /// Converts file to target with an iHl set up with the loop identifier and root element
        /// only.
        /// </summary>
        public void v(String file, String target)
        {
            iHl converter = new iHl();
            converter.o(loopIdentifier);
            converter.X(rootElement);
            converter.e(file).h().fU(target);
        }
        public String NR()
        {
            return PrintSchemas();
        }
        public virtual void Gj(RCD stream)
        {
            schemas.M(loopIdentifier);
            schemas.D(rootElement);
            schemas.L(schemaVersion);
            schemas.e(schemaType);
            schemas.B(dictionaryFile);
            schemas.o(stream, schemaOption);
        }

        /// <summary>
        /// Each recognised name returns its value as text when a.T() holds, and otherwise applies
        /// a.w() or its parsed form and returns empty text. Names not matched here go to the base.
        /// printSchemas and AddSchemaFilename act in only one direction; in the other they fall
        /// through to the later checks.
        /// </summary>
        protected internal override String QZ(RHB a)
        {
            if (a.w("XsdLoopIdentifier")) {
                if (a.T())
                    return loopIdentifier;
                loopIdentifier = a.w();
                return "";
            }
            if (a.w("XsdRootElement")) {
                if (a.T())
                    return rootElement;
                rootElement = a.w();
                return "";
            }
            if (a.w("ISA11IsRepetitionSeparator")) {
                if (a.T())
                    return ("" + this.h());
                this.s(a.U());
                return "";
            }
            if (a.w("AllowSpaceCharAsComponentDelimiter")) {
                if (a.T())
                    return ("" + this.v());
                U(a.U());
                return "";
            }
            if (a.w("CheckISAQualifiers")) {
                if (a.T())
                    return ("" + this.L());
                I(a.U());
                return "";
            }
            if (a.w("printSchemas")) {
                if (a.T())
                    return this.PrintSchemas();
            }
            if (a.w("SchemaVersion")) {
                if (a.T())
                    return schemaVersion;
                schemaVersion = a.w();
                return "";
            }
            if (a.w("SchemaType")) {
                if (a.T())
                    return schemaType;
                schemaType = a.w();
                return "";
            }
            if (a.w("SchemaDictionaryFile")) {
                if (a.T())
                    return dictionaryFile;
                dictionaryFile = a.w();
                return "";
            }

            if (a.w("AddSchemaFilename") && !a.T()) {
                schemas.z(a.w());
                return "";
            }

            if (a.w("UseXMLComments")) {
                if (a.T()) {
                    if (X() != 1)
                        return ("" + "False");
                    return ("" + "True");
                }
                // Writing the text 2 passes a.D() to L; any other value maps its boolean to 1 or
                // 0.
                if (a.w().Trim().Equals("" + 2)) {
                    L(a.D());
                } else {
                    L(a.U() ? 1 : 0);
                }
                return "";
            }
            if (a.w("OutputCommentsToJSON")) {
                if (a.T())
                    return ("" + this.z());
                J(a.U());
                return "";
            }
            if (a.w("StrictSchemaValidation")) {
                if (a.T())
                    return ("" + this.R());
                SetStrictValidation(a.w());
                return "";
            }

            if (a.w("EDIStandard")) {
                if (a.T())
                    return ("" + this.B());
                this.Gi(a.D());
                return "";
            }

            if (a.w("CacheJSONSchemas")) {
                // The cache flag is static on RRB, so it affects every instance; turning it off
                // also clears the cache.
                if (a.T())
                    return ("" + RRB.k);
                RRB.k = a.U();
                if (!a.U())
                    RRB.I();
                return "";
            }

            if (a.w("ClearSchemaCache")){
                RRB.I();
                return "";
            }

            if (a.w("JSONElementPrefix")){
                if (a.T())
                    return I() ?? "";
                h(a.w());
                return "";
            }
            return base.QZ(a);
        }
        /// <summary>
        /// Dispatch depends on strictValidation: 1 calls j with every argument, 2 throws error 1099
        /// with the message, and anything else drops the error.
        /// </summary>
        public void H(int n, String k, int s, String l, String m, String o, String p, int q, int r, int t)
        {
            if (this.R() == 1)
                j(n, k, s, l, m, o, p, q, r, t);
            else if (this.R() == 2) {
                throw new RBi(1099, k);
            }
        }
        /// <summary>
        /// Empty by default; subclasses override it to receive errors in mode 1.
        /// </summary>
        public virtual void j(int n, String k, int s, String l, String m, String o, String p, int q, int r, int t)
        {
        }
        /// <summary>
        /// Lists each RTf in schemas.o() with a dashed separator between them, followed by its
        /// nested RGV nodes indented 2 spaces per level; items that are not RTf are skipped.
        /// </summary>
        private String PrintSchemas()
        {
            StringBuilder sb = new StringBuilder();
            RCi rl=schemas.o();
            for(int i=0;i<rl.T();i++){
                Object it=rl.s(i);
                if(it is RTf){
                    RTf te=(RTf)it;
                    int indent= 0;
                    if(i>0)
                        sb.Append("\r\n------------------------------------------\r\n");
                    sb.Append(((RGV)te).q());
                    sb.Append(d);
                    indent+=2;
                    for(int j=0;j<te.X();j++){
                        Object to=te.c(j);
                        if(to is RGV)
                            AppendSchemaNode(indent, (RGV)to, sb);
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Each node shows q(), then either [NOT USED] when D() holds or its p() and c() in
        /// brackets. Example: a child of a top-level node gets 4 leading spaces.
        /// </summary>
        private void AppendSchemaNode(int indent, RGV node, StringBuilder sb)
        {
            for (int i = 0; i < indent; i++)
                sb.Append(" ");
            sb.Append(node.q());
            if (node.D())
                sb.Append("[NOT USED]");
            else {
                sb.Append("[");
                sb.Append(node.p());
                sb.Append(",");
                sb.Append(node.c());
                sb.Append("]");
            }
            sb.Append(d);
            indent+= 2;
            for (int i = 0; i < node.X(); i++){
                Object to=node.c(i);
                if(to is RGV)
                    AppendSchemaNode(indent, (RGV)to, sb);
            }
        }
        /// <summary>
        /// Fail (by RHz.It) or 2 gives 2, Warn or 1 gives 1, and anything else gives 0, which drops
        /// errors.
        /// </summary>
        private void SetStrictValidation(String value)
        {
            if(RHz.It(value,"Fail") || value.Equals("2")){
                this.strictValidation= 2;
            }else if(RHz.It(value,"Warn") || value.Equals("1")){
                this.strictValidation = 1;
            }else{
                this.strictValidation = 0;
            }
        }
        /// <summary>
        /// Asks the schema set for an RTf, passing the current formatter along with the value.
        /// </summary>
        internal RTf X(String value)
        {
            return schemas.B(No(), value);
        }
        internal char M(RHB a)
        {
            return this.e(a, false);
        }
        /// <summary>
        /// The property must be exactly one character. An empty value is allowed only when
        /// allowEmpty is set, and it gives '\0'; anything else throws with code 0 and the
        /// property's name.
        /// </summary>
        internal char e(RHB a, bool allowEmpty)
        {
            String dm = a.w();
            if(dm.Length==1)
                return dm[0];
            if( allowEmpty && (dm.Length==0))
                return '\0';
            throw new RBi(0, "Invalid value for property: " + a.f());
        }
    }
}
