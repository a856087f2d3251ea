namespace talvoria
{
/// <summary>
/// Reads a segment whose tag is the owner's Et() characters long and whose length may be fixed by
/// its definition.
/// </summary>
internal sealed class Rik : RTV { 
   private int fieldLimit; 
   private int recordLength; 
   private RiR parser; 
   public Rik(RiR owner) : base() { 
      parser = owner; 
      fieldLimit = parser.Et();
      recordLength = -1; 
   } 
   public override void uC(RTk definition) { 
      base.uC(definition); 
      if(definition != null) { 
         // A positive record length makes uF end the record by character count rather than by
         // terminator.
         recordLength = definition.p(); 
      } 
   } 
   public override void EW() { 
      // Appends a newline to a record still on its first field with content before it is closed.
      if(p() == 1 && J() > 0) {
         uA('\n'); 
      } 
      base.EW(); 
   } 
   protected internal override bool uF(char ch) { 
      if(recordLength > 0) { 
         return J() == recordLength; 
      } 
      return base.uF(ch); 
   } 
   protected internal override bool ut(char ch) {
      return false; 
   } 
   protected internal override void VN(RiG input, char ch) {
      base.VN(input, ch); 
      // The segment starts as soon as the tag holds fieldLimit characters (the owner's tag length);
      // no separator follows the tag.
      if(J() == fieldLimit) { 
         uW(input); 
      } 
   } 
   protected internal override void uW(RiG input) {
      // Reset before the base call so the next record does not inherit this fixed length.
      recordLength = -1;
      base.uW(input); 
   } 
   protected internal override void uA(char ch) {
      base.uA(ch); 
      if(parser != null) {
         if(n() == null) {
            // Once the second character arrives with no definition yet, those characters are
            // handed to the parser to choose the definition.
            if(J() == 2) {
               parser.Vj(I());
               K(parser);
            }
         }
      }
   } 
} 
} 
