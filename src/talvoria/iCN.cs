namespace talvoria {
using System;
/// <summary>
/// One parsed segment: its schema, ordered fields, raw text, owner and source position, plus
/// serialization and schema checks that report through a callback.
/// </summary>
internal sealed class iCN : iBj {

 //< Attributes
   private int segmentNumber; //< Current index.
   private string segmentId;
   private RTk schema; //< Schema segment associated with this segment.

   private string text;

   private RCi fields = new RCi();
   private RBi owner;
   private bool validateValueFormat;
   private int lineNumber;
   private int columnNumber;
 //< Attributes

 //> scope
   public iCN() {
     this.schema = null;
     this.segmentNumber = 0;
     lineNumber = 0;
     columnNumber = 0;
     owner = null;
   }//< iCN()
   public iCN(int line, int column) : this() {
     lineNumber = line;
     columnNumber = column;
   }//< iCN()
 //< scope

 //> api
   public void J(RTk segmentSchema) {
     this.schema = segmentSchema;
     this.segmentNumber = 0;
     if (this.schema != null) {
       this.segmentId = this.schema.Od();
     } else {
       this.segmentId = null;
     }

     fields.Clear();
     text = null;
     owner = null;
   }//< void J(RTk segmentSchema)
   public RCi s() {
     return fields;
   }//< RCi s()
   public int h() {
     return this.segmentNumber;
   }//< int h()
   public void p(int number) {
     this.segmentNumber = number;
   }//< void p(int number)
   public RTk p() {
     return this.schema;
   }//< RTk p()
   /// <summary>
   /// Rebinds existing fields to the new schema's elements, stopping at whichever of the two runs
   /// out first.
   /// </summary>
   public void e(RTk segmentSchema) {
     this.schema = segmentSchema;
     if (this.schema == null) {
       return;
     }

     if (M() > 0) {
       for (int index = 0; index < M(); index++) {
         if (index >= this.schema.B()) { break; }//< index >= this.schema.B()

         this.s(index).X(this.schema.J(index));
       }//< for (int index = 0; index < M(); index++)
     }//< if (M() > 0)
   }//< void e(RTk segmentSchema)
   /// <summary>
   /// Returns the schema label's text only when its L() is 2; otherwise an empty string.
   /// </summary>
   public string e() {
     if (this.schema == null) { return ""; }//< this.schema == null

     RGV label = this.schema.f();
     if (label != null && label.L() == 2) {
       return label.q();
     }//< label != null && label.L() == 2
     return "";
   }//< string e()
   public string f() {
     if (this.schema != null) {
       return this.schema.q();
     }//< this.schema != null
     return this.D();
   }//< string f()
   public string D() {
     return this.segmentId;
   }//< string D()
   public void n(string id) {
     this.segmentId = id;
   }//< void n(string id)
   public string J() {
     return text;
   }//< string J()
   public void c(string value) {
     text = value;
   }//< void c(string value)
   public RBi B() {
     return owner;
   }//< RBi B()
   public void h(RBi value) {
     owner = value;
   }//< void h(RBi value)
   public bool n() {
     return this.validateValueFormat;
   }//< bool n()
   public void X(bool value) {
     this.validateValueFormat = value;
   }//< void X(bool value)
   public iBQ L(string name) {
     for (int index = 0; index < fields.T(); index++) {
       iBQ field = (iBQ)fields.s(index);
       if (Rim.p(name, field.c()) || Rim.p(name, field.f())) {
         return field;
       }//< Rim.p(name, field.c()) || Rim.p(name, field.f())
     }//< for (int index = 0; index < fields.T(); index++)
     return null;
   }//< iBQ L(string name)
   public iBQ s(int index) {
     return (iBQ)fields.s(index);
   }//< iBQ s(int index)
   public int M() {
     return fields.T();
   }//< int M()
   /// <summary>
   /// Counts fields up to the last one that has data, so trailing empty fields are dropped; an
   /// all-empty segment gives 0.
   /// </summary>
   public int a() {
     int count = M();
     for (; count > 0; count--) {
       iBQ field = this.s(count - 1);
       // A null field or one that is empty with no repeats is treated as trailing and skipped.
       if (field != null && (!field.z() || field.X() > 0)) {
         break;
       }//< field != null && (!field.z() || field.X() > 0)
     }//< for (; count > 0; count--)
     return count;
   }//< int a()
   public iBQ I() {
     if (fields.T() > 0) {
       return (iBQ)fields.s(fields.T() - 1);
     }//< fields.T() > 0
     return null;
   }//< iBQ I()
   public bool w(int index) {
     if (index < 0 || index >= M()) {
       return false;
     }//< index < 0 || index >= M()
     return !Rim.q(this.s(index).B());
   }//< bool w(int index)
   public string z(int index) {
     if (index < 0 || index >= M()) { throw Rim.mp(f(), index); }//< index < 0 || index >= M()

     return this.s(index).B();
   }//< string z(int index)
   public void Y(int index, int value) {
     q(index, value.ToString()??"");
   }//< void Y(int index, int value)
   /// <summary>
   /// Setting a field marked by D() throws rather than overwriting it.
   /// </summary>
   public void q(int index, string value) {
     iBQ field = GetOrCreateField(index);
     if (field == null) {
       throw Rim.mp(f(), index);
     }//< field == null

     if (!field.D()) {
       field.J(value);
     } else {
       throw Rim.mv(f(), index);
     }//< !field.D() ... field.D()
   }//< void q(int index, string value)
   public void a(string name, string value) {
     int index = this.IndexOfElement(name);
     q(index, value);
   }//< void a(string name, string value)
   public string U(int index, int repetition) {
     if (index < 0 || index >= M()) { throw Rim.mp(f(), index); }//< index < 0 || index >= M()

     return this.s(index).T(repetition);
   }//< string U(int index, int repetition)
   /// <summary>
   /// Component writes are refused when the field has its own schema but D() is false.
   /// </summary>
   public void q(int index, int component, string value) {
     iBQ field = GetOrCreateField(index);
     if (field != null) {
       if (field.w() != null && !field.D()) {
         throw Rim.ms(f(), index);
       }//< field.w() != null && !field.D()

       field.q(component, value);
     } else {
       throw Rim.mp(f(), index);
     }//< field != null ... field == null
   }//< void q(int index, int component, string value)
   public void v(string name, string component, string value) {
     int index = this.IndexOfElement(name);
     iBQ field = GetOrCreateField(index);
     if (field != null) {
       field.p(component, value);
     } else {
       throw Rim.mp(f(), index);
     }//< field != null ... field == null
   }//< void v(string name, string component, string value)
   public string g(int index, int component, int subComponent) {
     if (index < 0 || index >= M()) { throw Rim.mp(f(), index); }//< index < 0 || index >= M()

     return this.s(index).c(component, subComponent);
   }//< string g(int index, int component, int subComponent)
   public void c(int index, int component, int subComponent, string value) {
     iBQ field = GetOrCreateField(index);
     if (field != null) {
       if (field.w() != null && !field.D()) {
         throw Rim.ms(f(), index);
       }//< field.w() != null && !field.D()

       field.a(component, subComponent, value);
     } else {
       throw Rim.mp(f(), index);
     }//< field != null ... field == null
   }//< void c(int index, int component, int subComponent, string value)
   public void K(string name, string component, string subComponent, string value) {
     int index = this.IndexOfElement(name);
     iBQ field = GetOrCreateField(index);
     if (field != null) {
       field.e(component, subComponent, value);
     } else {
       throw Rim.mp(f(), index);
     }//< field != null ... field == null
   }//< void K(string name, string component, string subComponent, string value)
   /// <summary>
   /// Field numbers are 1-based; 0, or a segment with no fields, gives the segment's own line. A
   /// number past the end falls back to the last field.
   /// </summary>
   public int AJ(int fieldNumber) {
     if (fieldNumber == 0 || fields.T() == 0) {
       return lineNumber;
     }//< fieldNumber == 0 || fields.T() == 0
     fieldNumber--;
     if (fields.T() <= fieldNumber) {
       return ((iBQ)fields.s(fields.T() - 1)).jB();
     } else {
       return ((iBQ)fields.s(fieldNumber)).jB();
     }//< fields.T() <= fieldNumber ... fields.T() > fieldNumber
   }//< int AJ(int fieldNumber)
   /// <summary>
   /// Past the end, the column points just after the last field's value, so a missing element is
   /// reported where it would have started.
   /// </summary>
   public int Ap(int fieldNumber) {
     if (fieldNumber == 0 || fields.T() == 0) {
       return columnNumber;
     }//< fieldNumber == 0 || fields.T() == 0
     fieldNumber--;
     if (fields.T() <= fieldNumber) {
       return ((iBQ)fields.s(fields.T() - 1)).jw() + I().B().Length;
     } else {
       return ((iBQ)fields.s(fieldNumber)).jw();
     }//< fields.T() <= fieldNumber ... fields.T() > fieldNumber
   }//< int Ap(int fieldNumber)
   public RsQ Ae(int index) {
     if (this.schema == null) {
       return null;
     }//< this.schema == null
     return this.schema.J(index);
   }//< RsQ Ae(int index)
   /// <summary>
   /// Unnamed fields get a name built from the segment id and their 1-based position, e.g. the
   /// third field added gets position 3.
   /// </summary>
   public void An(iBQ field) {
     if (Rim.q(field.c())) {
       field.B(Rim.s(this.D(), M() + 1));
     }//< Rim.q(field.c())
     fields.Add(field);
   }//< void An(iBQ field)
   public void Ac(iBD component) {
     if (fields.T() > 0) {
       ((iBQ)fields.s(fields.T() - 1)).v(component);
     }//< fields.T() > 0
   }//< void Ac(iBD component)
   public void Ah(iBD child) {
     if (fields.T() > 0) {
       iBl element = ((iBQ)fields.s(fields.T() - 1)).a();
       if (element != null && element.p() > 0) {
         element.T(element.p() - 1).TE(child);
       }//< element != null && element.p() > 0
     }//< fields.T() > 0
   }//< void Ah(iBD child)
   public void T() {
     if (fields.T() > 0) {
       ((iBQ)fields.s(fields.T() - 1)).jp();
     }//< fields.T() > 0
   }//< void T()
   /// <summary>
   /// Rewrites the last field's value from its own serialized form, so the call must follow the
   /// field's parsing.
   /// </summary>
   public void AX(Rsj format) {
     if (fields.T() > 0) {
       iBQ field = (iBQ)fields.s(fields.T() - 1);
       System.Text.StringBuilder buf = new System.Text.StringBuilder();
       field.L(format, true, buf);
       field.J(buf.ToString());
     }//< fields.T() > 0
   }//< void AX(Rsj format)
   /// <summary>
   /// Same as AX but for the last child of the last field's element; does nothing if that element
   /// has no children.
   /// </summary>
   public void AL(Rsj format) {
     if (fields.T() > 0) {
       iBl element = ((iBQ)fields.s(fields.T() - 1)).a();
       if (element != null && element.p() > 0) {
         iBD child = element.T(element.p() - 1);
         System.Text.StringBuilder buf = new System.Text.StringBuilder();
         child.I(format, true, buf);
         child.L(buf.ToString());
       }//< element != null && element.p() > 0
     }//< fields.T() > 0
   }//< void AL(Rsj format)
   public void R() {
     for (int index = 0; index < M(); index++) {
       this.s(index).I(0);
     }//< for (int index = 0; index < M(); index++)
   }//< void R()
   public void As(int index) {
     if (GetOrCreateField(index) == null) {
       throw Rim.mp(f(), index);
     }//< GetOrCreateField(index) == null
   }//< void As(int index)
   public override bool GZ(string id) {
     for (int index = 0; index < fields.T(); index++) {
       iBQ field = (iBQ)fields.s(index);
       if (Rim.p(id, field.K())) {
         return !field.jc();
       }//< Rim.p(id, field.K())
     }//< for (int index = 0; index < fields.T(); index++)
     return false;
   }//< bool GZ(string id)
   public override string ToString() {
     return f();
   }//< string ToString()

   ///Appends string representation of this segment as defined by the passed format.
   public void f(Rsj format, int first, bool allData, System.Text.StringBuilder buf) {
     buf.Append(this.D());

     int size = allData ? M() : this.a();
     for (int index = first; index < size; index++) {
       // The first written field takes the segment-id separator when the format has one; every
       // other field takes the element separator. A zero char means no separator.
       if (index == first && format.n() != 0) {
         buf.Append(format.n());
       } else if (format.M() != 0) {
         buf.Append(format.M());
       }//< index == first ... else ...

       iBQ field = this.s(index);
       if (field != null) {
         int repeats = allData ? field.p() : field.X();
         if (repeats > 0) {
           for (int j = 0; j < repeats; j++) {
             // Selects the repeat before writing it, so L serializes repetition j; repeats are
             // joined by the repetition separator, with none after the last.
             field.I(j);
             field.L(format, allData, buf);
             if (j < repeats - 1) {
               buf.Append(format.v());
             }//< j < repeats - 1
           } //< for (int j = 0; j < repeats; j++)
         } else {
           field.L(format, allData, buf);
         }//< repeats > 0 ... repeats <= 0
       }//< field != null
     }//< for (int index = first; index < size; index++)
     // The terminator is only written when the format defines one.
     char segmentDelimiter = format.T();
     if (segmentDelimiter != 0) {
       buf.Append(segmentDelimiter);
     }//< segmentDelimiter != 0
   }//< void f(Rsj format, int first, bool allData, System.Text.StringBuilder buf)

   /// <summary>
   /// Checks each field, then flags a trailing delimiter when the last field is empty yet present;
   /// only the first schema element past the present fields is checked for being required.
   /// </summary>
   public void v(RRl callback, bool allowTrailingDelimiter) {
     if (this.schema == null || callback == null) { return; }//< this.schema == null || callback == null

     int index = 0;
     for (int count = this.M(); index < count; index++) {
       iBQ field = this.s(index);
       field.v(this, index + 1, callback);
       if (!allowTrailingDelimiter && index + 1 == count && field.jc() && field.z()) {
         string message = "Segment has trailing delimiter.";
         callback.H(iBz.iv, message, this.h(), this.D(), "000", "8", "6", count, AJ(count), Ap(count));
       }//< !allowTrailingDelimiter && index + 1 == count && field.jc() && field.z()
     }//< index < count
     if (this.schema.B() > this.M()) {
       RsQ element = this.schema.J(this.M());
       if (!element.L()) {
         string message = "Data Element " + element.v() + " is required, but it's missing.";
         callback.H(iBz.iI, message, this.h(), this.D(), "000", "8", "1", this.M() + 1, AJ(this.M() + 1), Ap(this.M() + 1));
       }//< !element.L()
     }//< this.schema.B() > this.M()
   }//< void v(RRl callback, bool allowTrailingDelimiter)

   /// <summary>
   /// Checks fields against an explicit schema; fields past the schema's length are each reported
   /// as undefined, and only one missing required element is reported.
   /// </summary>
   public void s(RTk segmentSchema, RRl callback) {
     if (segmentSchema == null || callback == null) { return; }//< segmentSchema == null || callback == null

     for (int index = 0; index < this.M(); index++) {
       this.s(index).c(segmentSchema.J(index), index + 1, this, callback);
     }//< index < this.M()

     if (segmentSchema.B() > this.M()) {
       RsQ element = segmentSchema.J(M());
       if (!element.L()) {
         string message = "Data Element " + element.v() + " is required, but it's missing.";
         callback.H(iBz.iI, message, this.h(), this.D(), "000", "8", "1", this.M() + 1, AJ(this.M() + 1), Ap(this.M() + 1));
       }//< !element.L()
     } else {
       if (segmentSchema.B() < this.M()) {
         for (int index = segmentSchema.B(); index < this.M(); index++) {
            iBQ field = this.s(index);
            string message = "Element " + field.c() + " is not defined in the schema, but is present.";
            callback.H(iBz.iv, message, this.h(), this.D(), "000", "8", "13", index + 1, AJ(index + 1), Ap(index + 1));
         }//< index = segmentSchema.B(); index < M(); index++
       }//< segmentSchema.B() < M()
     }//< segmentSchema.B() > M() ... segmentSchema.B() <= M()
   }//< void s(RTk segmentSchema, RRl callback)

   public void Aw(RRl callback) {
     if (this.schema == null || callback == null) { return; }//< this.schema == null || callback == null

     this.schema.c(this, this.h(), this.D(), 0, lineNumber, columnNumber, callback); // segment, number, id, offset, line, column, callback

     for (int index = 0; index < this.M(); index++) {
       this.s(index).M(this.h(), this.D(), index + 1, callback);
     }//< for (int index = 0; index < this.M(); index++)
   }//< void Aw(RRl callback)

   /// <summary>
   /// Recurses into composite types; when the type is L() and the first child reports WT(), the
   /// whole element is skipped.
   /// </summary>
   public static void o(iCN segment, RRl callback, iBk type, int fieldNumber, iBl element) {
     if (type == null || callback == null || element == null || !type.w()) { return; }//< type == null || callback == null || element == null || !type.w()

     iBD child = null;
     if (type.L()) {
       if (element.p() <= 0) {
         return;
       }//< element.p() <= 0
       child = element.T(0);
       if (child.WT()) {
         return;
       }//< child.WT()
     }//< type.L()

     for (int index = 0; index < element.p(); index++) {
       child = element.T(index);
       RsQ childType = type.Y(index);
       if (childType != null) {
         if (childType.w()) {
           o(segment, callback, (iBk)childType, index + 1, child);
         } else {
           Y(segment, callback, (RGN)childType, child.s(), fieldNumber, index + 1);
         }//< childType.w() ... !childType.w()
       } else {
         string message = "Component at " + index.ToString() + " is not required, but is present.";
         callback.H(0, message, segment.h(), segment.D(), "000", "8", "13", fieldNumber, segment.AJ(fieldNumber), segment.Ap(fieldNumber));
       }//< childType == null
     }//< for (int index = 0; index < element.p(); index++)
     // Only the first absent component is checked, so at most one "missing" error is raised per
     // element.
     if (type.h() > element.p()) {
       RsQ missingType = type.Y(element.p());
       if (!missingType.L()) {
         string message = "Component " + missingType.v() + " is required, but it's missing.";
         callback.H(13, message, segment.h(), segment.D(), "000", "8", "1", fieldNumber, segment.AJ(fieldNumber), segment.Ap(fieldNumber));
       }//< !missingType.L()
     }//< type.h() > element.p()
   }//< void o(iCN segment, RRl callback, iBk type, int fieldNumber, iBl element)

   /// <summary>
   /// Length and enumeration are always checked; format checks run only when the segment's
   /// validateValueFormat flag is set and the value is non-empty.
   /// </summary>
   public static void Y(iCN segment, RRl callback, RGN type, string value, int fieldNumber, int componentNumber) {
     if (callback == null || type == null) { return; }//< callback == null || type == null

     if (!IsValidLength(value, type.L(), type.rj(), ((RsQ)type).L())) {
       string[] parts = new string[9] {
         "Value for field ",
         type.v(),
         " has length (",
         (value == null ? 0 : value.Length).ToString(),
         ") outside of range [",
         type.L().ToString(),
         ",",
         type.rj().ToString(),
         "]."
       };
       string message = string.Concat(parts);
       // Code "4" means too short and "5" too long.
       callback.H(iBz.iw, message, segment.h(), segment.D(), "000", "8", (value == null ? 0 : value.Length) < type.L() ? "4" : "5", fieldNumber, segment.AJ(fieldNumber), segment.Ap(fieldNumber));
     }//< !IsValidLength(...)

     if (!type.U(value)) {
       string message = "Value for field " + type.v() + " has value (" + value + ") not included in enumeration.";
       callback.H(iBz.ix, message, segment.h(), segment.D(), "000", "8", "7", fieldNumber, segment.AJ(fieldNumber), segment.Ap(fieldNumber));
     }//< !type.U(value)

     if (segment.n() && value != null && value.Length > 0 && type.J() > 3) {
       int dataType = type.J();
       switch (dataType) {
         default:
           return;
         case 4:
         case 7:
           // A leading minus sign is skipped. Without a dot the rest must satisfy Rim.Y; with a
           // dot, type 4 always fails, and for type 7 both sides of the dot must pass, e.g.
           // "-12.5".
           int start = (value[0] == '-') ? 1 : 0;
           int dot = value.IndexOf('.');
           if ((dot >= 0 || Rim.Y(RHz.IM(value, start))) &&
               (dot < 0 || type.J() != 4 && Rim.Y(RHz.Nv(value, start, dot)) && Rim.Y(RHz.IM(value, dot + 1)))) {
             return;
           }//< valid numeric
           string numericMessage = "Value for field " + type.v() + " is an invalid  decimal numeric.";
           callback.H(iBz.ix, numericMessage, segment.h(), segment.D(), "000", "8", "10", fieldNumber, segment.AJ(fieldNumber), segment.Ap(fieldNumber));
           return;
         case 5:
           // Dates must be 6 or 8 characters, read as yyMMdd or yyyyMMdd.
           if (value.Length == 6 || value.Length == 8) {
             if (Rim.h(value, value.Length == 6 ? "yyMMdd" : "yyyyMMdd")) {
               return;
             } //< valid date
           }//< value.Length == 6 || value.Length == 8
           string dateMessage = "Value for field " + type.v() + " is an invalid date.";
           callback.H(iBz.ix, dateMessage, segment.h(), segment.D(), "000", "8", "8", fieldNumber, segment.AJ(fieldNumber), segment.Ap(fieldNumber));
           return;
         // Times must be 4, 6, 7 or 8 characters, with hours at most 23 and minutes at most 59.
         case 6:
           //< Validate time
           if (value.Length != 4 && value.Length != 6 && value.Length != 7 && value.Length != 8 ||
               (!Rim.Y(value) || Rim.f(RHz.Nv(value, 0, 2)) > 23 || Rim.f(RHz.Nv(value, 2, 4)) > 59)) {
             string timeMessage = "Value for field " + type.v() + " is an invalid time.";
             callback.H(iBz.ix, timeMessage, segment.h(), segment.D(), "000", "8", "9", fieldNumber, segment.AJ(fieldNumber), segment.Ap(fieldNumber));
           }
           break;
       }//< switch (dataType)
     }//< segment.n() && value != null && value.Length > 0 && type.J() > 3
   }//< void Y(iCN segment, RRl callback, RGN type, string value, int fieldNumber, int componentNumber)

   /// <summary>
   /// A null value passes only when optional; an empty optional value always passes. A maxLength of
   /// 0 or less means no upper limit.
   /// </summary>
   private static bool IsValidLength(string value, int minLength, int maxLength, bool optional) {
     if (value == null) {
       return optional;
     }//< value == null
     if (value.Length <= 0 & optional) {
       return true;
     }//< value.Length <= 0 & optional
     if (value.Length < minLength) {
       return false;
     }//< value.Length < minLength
     if (maxLength > 0 && value.Length > maxLength) {
       return false;
     }//< maxLength > 0 && value.Length > maxLength
     return true;
   }//< bool IsValidLength(string value, int minLength, int maxLength, bool optional)
 //< api

 //> internal api
   private RsQ GetFieldSchema(iBQ field, int index) {
     if (field.w() != null) {
       return field.w();
     }//< field.w() != null
     if (this.schema != null) {
       return this.schema.J(index);
     }//< this.schema != null
     return null;
   }//< RsQ GetFieldSchema(iBQ field, int index)
   /// <summary>
   /// Returns -1 when no schema element matches; callers pass that on, and GetOrCreateField then
   /// reads no slot and appends at the end. A null schema throws here.
   /// </summary>
   private int IndexOfElement(string name) {
     for (int index = 0; index < this.schema.B(); index++) {
       if (Rim.U(this.schema.J(index).v(), name)) {
         return index;
       }//< Rim.U(this.schema.J(index).v(), name)
     }//< for (int index = 0; index < this.schema.B(); index++)
     return -1;
   }//< int IndexOfElement(string name)
   /// <summary>
   /// Returns the field at index, creating it when absent; an index past the end first appends
   /// schema-bound empty fillers for every gap so positions stay aligned, e.g. count 2 and index 5
   /// adds fillers at 2, 3 and 4, then the new field at 5.
   /// </summary>
   private iBQ GetOrCreateField(int index) {
     int count = fields.T();
     if (index < 0) { index = count; }//< index < 0
     iBQ field = null;
     if (index < count) {
       field = (iBQ)fields.s(index);
     }//< index < count
     if (field == null) {
       iBQ created = new iBQ();
       ApplySchema(index, created);
       // A null slot inside the list is replaced in place rather than appended, so later fields
       // keep their positions.
       if (index < count) {
         fields.Y(created, index);
       } else if (index >= count) {
         for (int gap = count; gap < index; gap++) {
           iBQ filler = new iBQ();
           ApplySchema(gap, filler);
           fields.Add(filler); // grow each
         }//< for (int gap = count; gap < index; gap++)
         fields.Add(created); // then add
       }//< index < count ... index >= count
       field = (iBQ)fields.s(index);
     }//< field == null
     return field;
   }//< iBQ GetOrCreateField(int index)
   private void ApplySchema(int index, iBQ field) {
     if (this.schema != null) {
       RsQ fieldSchema = this.schema.J(index);
       field.q(fieldSchema);
     }//< this.schema != null
   }//< void ApplySchema(int index, iBQ field)

 //< internal api
}//< class iCN : iBj
}//< namespace talvoria
