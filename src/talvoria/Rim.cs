/*
 * Static helpers used across the parser. They cover null-tolerant string tests and
 * case-insensitive comparison, two-way mapping between type codes and integer constants, and
 * normalization of hash algorithm names. Others handle splitting, padding and identifier
 * sanitizing, per-name counters for unique names, exception factories with fixed error codes, and
 * two routines that write byte data to a path. The only static state is the cached invariant
 * culture. The counter helper J changes the Hashtable it is given, and the writers call tG on the
 * streams they open or receive, ignoring IOException from that call.
 */
using System; 
using System.Collections; 
using System.Globalization; 
using System.IO;
using System.Text; 
namespace talvoria
{
internal sealed class Rim {
   private static CultureInfo invariantCulture = CultureInfo.InvariantCulture; 
   /// <summary>
   /// True for null or a zero-length string; a string of spaces counts as non-empty.
   /// </summary>
   public static bool q(string value) { 
      return value == null || !(value.Length > 0);
   } 
   /// <summary>
   /// Uses string.Equals, which is ordinal; two nulls are equal, and a single null is unequal.
   /// </summary>
   public static bool U(string first, string second) {
      if (first == null) { 
         return second == null;
      } 
      return first.Equals(second); 
   } 
   public static bool T(string first,string second) { 
      return T(first,second,(CultureInfo)null); } 
   public static bool p(string first,string second) { 
      return T(first,second,invariantCulture); 
   } 
   /// <summary>
   /// Two nulls compare equal and one null never matches. Strings of different length are rejected
   /// before any comparison, so a culture that would equate them never gets the chance. A null
   /// culture hands the test to RHz.It, as the two-argument overload does, while p supplies the
   /// invariant culture.
   /// </summary>
   public static bool T(string first,string second,CultureInfo culture) {
      if(first == null || second == null) { 
         return first == second; 
      } 
      if(first.Length != second.Length) { 
         return false; 
      } 
      if (culture == null) { 
         return RHz.It(first, second); 
      } 
      return culture.CompareInfo.Compare(first, second, CompareOptions.IgnoreCase) == 0; 
   } 
   public static string D(string value) { 
      if (value != null) { 
         return invariantCulture.TextInfo.ToLower(value); 
      } 
      return null; 
   } 
   /// <summary>
   /// Convert.ToInt32 returns 0 for a null string and throws FormatException or OverflowException
   /// for text that is not a 32-bit integer.
   /// </summary>
   public static int f(string value) { 
      return Convert.ToInt32(value); 
   } 
   public static string n(int value) { 
      return value.ToString(); 
   } 
   /// <summary>
   /// Upper-cases with the invariant culture, then checks exact codes before the N prefix, so "dt"
   /// gives 5 and "N2" or "NR" gives 4. Unrecognized codes give 0, and a null code throws at
   /// ToUpper.
   /// </summary>
   public static int c(string typeCode) {
      typeCode = typeCode.ToUpper(CultureInfo.InvariantCulture); 
      if(typeCode.Equals("DT")) { 
         return 5; 
      } 
      if(typeCode.Equals("TM")) { 
         return 6; 
      } 
      if(typeCode.Equals("R")) { 
         return 7; 
      } 
      if(typeCode.Equals("ID")) { 
         return 1; 
      } 
      if(typeCode.Equals("AN")) { 
         return 3; 
      } 
      if(typeCode.Equals("A")) { 
         return 2; 
      } 
      if(typeCode.Equals("B")) { 
         return 8; 
      } 
      if(typeCode.StartsWith("N", StringComparison.Ordinal)) { 
         return 4; 
      } 
      return 0; 
   } 
   /// <summary>
   /// Inverse of c for codes 1 to 8, plus 0 as "None" and 9 as "Composite"; any other value yields
   /// an empty string. Round trips lose detail: c("N2") is 4 and a(4) is "N".
   /// </summary>
   public static string a(int type) {
      switch(type) { 
         case 2: 
            return "A"; 
         case 3: 
            return "AN"; 
         case 1: 
            return "ID"; 
         case 4: 
            return "N"; 
         case 7: 
            return "R"; 
         case 5: 
            return "DT"; 
         case 6: 
            return "TM"; 
         case 8: 
            return "B"; 
         case 0: 
            return "None"; 
         case 9: 
            return "Composite"; 
            default: 
            return "";
      } 
   } 
   /// <summary>
   /// Null becomes empty and yields empty. Otherwise the name is lower-cased, so "SHA-256",
   /// "sha256" and its dotted identifier all give "sha-256". SHA-1 normalizes to "sha1" without a
   /// hyphen, unlike the other names, and anything unlisted throws RBi 1099.
   /// </summary>
   public static string e(string algorithm) {
      string result = null; 
      if(algorithm == null) { 
         algorithm = ""; 
      } 
      algorithm = Rim.D(algorithm); 
      if(algorithm.Equals("")) { 
         result = ""; 
      } else if(algorithm.Equals("sha1") || algorithm.Equals("sha-1") || algorithm.Equals("1.3.14.3.2.26")) { 
         result = "sha1"; 
      } else if(algorithm.Equals("md5") || algorithm.Equals("1.2.840.113549.2.5")) { 
         result = "md5"; 
      } else if(algorithm.Equals("sha-256") || algorithm.Equals("sha256") || algorithm.Equals("2.16.840.1.101.3.4.2.1")) { 
         result = "sha-256"; 
      } else if(algorithm.Equals("sha-384") || algorithm.Equals("sha384") || algorithm.Equals("2.16.840.1.101.3.4.2.2")) { 
         result = "sha-384"; 
      } else if(algorithm.Equals("sha-512") || algorithm.Equals("sha512") || algorithm.Equals("2.16.840.1.101.3.4.2.3")) { 
         result = "sha-512"; 
      } else if(algorithm.Equals("sha-224") || algorithm.Equals("sha224") || algorithm.Equals("2.16.840.1.101.3.4.2.4")) { 
         result = "sha-224"; 
      } else { 
         throw new RBi(1099,"Unsupported hash algorithm."); 
      } 
      return result;
   } 
   /// <summary>
   /// A piece is added at each separator, spanning from the previous start to it, and a final piece
   /// only when characters follow the last separator, so "a|b|" and "a|b" both yield two pieces.
   /// Empty text returns an empty array, and null throws at Length.
   /// </summary>
   public static string[] v(string text, char separator) {
      string[] empty = new string[0];
      int length = text.Length; 
      if(length <= 0) {
         return empty;
      } 
      ArrayList parts = new ArrayList(); 
      int start = 0;
      for(int i = 0; i < length; i++) { 
         if(text[i]==separator) { 
            parts.Add(RHz.Nv(text,start,i)); 
            start=i+1; 
         } 
      } 
      if(start < length) { 
         parts.Add(RHz.Nv(text, start, length)); 
      } 
      return (string [])parts.ToArray(typeof(string)); 
   } 
   /// <summary>
   /// Pads only single-character results, so 7 gives prefix + "07" while 42 and -5 are used as they
   /// are.
   /// </summary>
   public static string s(string prefix, int number) {
      string digits = n(number); 
      if (digits.Length == 1) { 
         digits = "0" + digits; 
      } 
      return prefix + digits; 
   } 
   public static bool s(char ch) {
      return ch >= '0' && ch <= '9'; 
   } 
   /// <summary>
   /// Empty text returns true, since no character fails the ASCII digit test.
   /// </summary>
   public static bool Y(string text) {
      for (int i = 0; i < text.Length; i++) { 
         if (!Rim.s(text[i])) { 
            return false; 
         } 
      } 
      return true; 
   } 
   public static bool B(char ch) {
      return char.IsWhiteSpace(ch); 
   } 
   /// <summary>
   /// With alwaysNumber set, each call increments first, giving "name1", "name2" and so on. With it
   /// false, the first call returns the bare name and stores 2, so later calls give "name_2",
   /// "name_3". Both modes write the count back to counters.
   /// </summary>
   public static string J(Hashtable counters, string name, bool alwaysNumber) {
      int count = 0; 
      string result = name; 
      object stored = RBR.K(counters,name); 
      if (stored != null) { 
         count = (int)stored; 
      } 
      if(alwaysNumber) { 
         count++; 
         result = name + count.ToString(); 
      } else { 
         if(count != 0) { 
            result = name + "_" + count.ToString(); 
         } else { 
            count = 1; 
         } 
         count++; 
      } 
      stored=count; 
      RBR.D(counters,name,stored); 
      return result; 
   } 
   public static string p(string path) {
      return new RBz(path).g(); 
   } 
   public static string M(int number, char padChar, int width) {
      return Rim.Y(number.ToString() ?? "", padChar, width); 
   } 
   /// <summary>
   /// Left-pads to width by repeating padChar; text already at or past width comes back unchanged,
   /// e.g. M(42, '0', 3) gives "042" and M(1234, '0', 3) gives "1234".
   /// </summary>
   public static string Y(string text, char padChar, int width) {
      int length = text.Length; 
      if(length >= width) { 
         return text; 
      } 
      string padding="";
      for(int i = 0; i < width - length; i++) {
         padding += padChar.ToString();
      } 
      return padding + text; 
   } 
   public static string q(string prefix, int number) {
      return prefix + Rim.M(number, '0', 2); 
   } 
   public static string J(int number) {
      return Rim.M(number, '0', 3); 
   } 
   public static string I(string name) {
      return Rim.Y(name, '_'); 
   } 
   /// <summary>
   /// A first character that is neither a letter nor '_' gets prefixChar in front of it. Later
   /// characters other than letters, digits, '-', '_' and '.' become '_'; with '_' as prefix, "1a
   /// b" becomes "_1a_b". Null or empty gives an empty string.
   /// </summary>
   public static string Y(string name, char prefixChar) {
      if(Rim.q(name)) { 
         return ""; 
      } 
      StringBuilder builder=new StringBuilder();
      char ch=name[0];
      if(ch != '_' && !Rim.On(ch)) {
         builder.Append(prefixChar);
      } 
      builder.Append(ch); 
      int length = name.Length;
      for(int i = 1; i < length; i++) {
         ch = name[i]; 
         if(Rim.On(ch) || Rim.Oc(ch) || ch == '-' || ch == '_' || ch == '.') {
            builder.Append(ch); 
         } else { 
            builder.Append('_'); 
         } 
      } 
      return builder.ToString(); 
   } 
   /// <summary>
   /// A null provider makes ParseExact use the current culture; any exception, including one for
   /// null text or format, is reported as false.
   /// </summary>
   public static bool h(string text, string format) {
      try { 
         DateTime.ParseExact(text, format, null); 
         return true; 
      } catch(Exception) { 
         return false; 
      } 
   } 
   public static RBi mU(int charsRead, int segmentsRead) {
      return new RBi(1002, "Unexpected end of file found. Chars read " + charsRead.ToString() + ", Segments Read: " + segmentsRead.ToString()); 
   } 
   public static RBi D() {
      return new RBi(1002,"Unexpected end of file found"); 
   } 
   public static RBi mT(string version, string transactionCode) {
      return new RBi(1005,"Could not find schema for spec version " + version + " and transaction code " + transactionCode); 
   } 
   public static RBi z(string tag) {
      return new RBi(1004,"The segment with tag " + tag + " is not defined in the specified schema."); 
   } 
   public static RBi Oq(string message) {
      return new RBi(1010, message); 
   } 
   /// <summary>
   /// The lookup factories share code 1011 and the two composite mismatches share 1020, so only the
   /// message tells these cases apart.
   /// </summary>
   public static RBi mp(string segment, int position) {
      return new RBi(1011,"Segment " + segment + " does not have an element at position " + position.ToString()); 
   } 
   public static RBi mv(string segment, int position) {
      return new RBi(1020,"Element at position " + position.ToString() + " in segment " + segment + " is a composite structure."); 
   } 
   public static RBi ms(string segment, int position) {
      return new RBi(1020,"Element at position " + position.ToString() + " in segment " + segment + " is not a composite structure."); 
   } 
   public static RBi mq(string element, int position) {
      return new RBi(1011,"Element " + element + " does not have a component at position " + position.ToString()); 
   } 
   public static RBi mY(string segment, string field) {
      return new RBi(1011,"Segment " + segment + " does not have a value for field " + field); 
   } 
   public static RBi OD(string message) {
      return new RBi(1044,message); 
   } 
   public static bool Of(string path) {
      return new RBz(path).w(); 
   } 
   public static bool On(char ch) {
      return Char.IsLetter(ch); 
   } 
   public static bool Oc(char ch) {
      return Char.IsDigit(ch); 
   } 
   /// <summary>
   /// Repeats the four As calls until a full pass leaves reader.n() unchanged, so the loop ends
   /// after the first pass that makes no progress.
   /// </summary>
   internal static void Oa(RBx reader) {
      int previous = 0; 
      while (previous != reader.n()) { 
         previous = reader.n(); 
         reader.As(' ');
         reader.As('\t'); 
         reader.As('\r'); 
         reader.As('\n'); 
      } 
   } 
   /// <summary>
   /// Never returns normally: an IOException is wrapped with code 1000 and any other exception with
   /// 1099, passing the original to the RBi constructor.
   /// </summary>
   public static RBi Oe(Exception error) {
      if (error is IOException) { 
         throw new RBi(error,1000,error.Message); 
      } 
      throw new RBi(error,1099,error.Message); 
   } 
   /// <summary>
   /// Optionally writes the header first. It then copies input in 4096-byte chunks until EF returns
   /// zero or less, or writes data when there is no input. Any failure becomes RBi 1000. tG on both
   /// streams runs in finally with IOException ignored, so it cannot replace the first error.
   /// </summary>
   public static void s(byte[] header, bool writeHeader, RCD input, byte[] data, string path) {
      RCB output = null; 
      try {
         output = new RCB(new RBz(path)); 
         if (writeHeader) {
            output.PC(header); 
         } 
         if (input != null) {
            byte[] buffer = new byte[4096]; 
            int read = 0; 
            while ((read = input.EF(buffer, 0, buffer.Length)) > 0) {
               output.EN(buffer, 0, read); 
            } 
         } else { 
            output.PC(data); 
         } 
      } catch (Exception ex) { 
         throw new RBi(1000, RBi.U(ex)); 
      } finally {
         try {
            if (input != null) {
               input.tG(); 
            } 
         } catch (IOException) {
         } 
         try { 
            if (output != null) { 
               output.tG(); 
            } 
         } catch (IOException) {
         } 
      } 
   } 
   /// <summary>
   /// Writes the headers block followed by RHC.d when RHz.Lx(headers) is false. It then writes a
   /// Content-Length line counting body bytes (12 bytes gives "Content-Length: 12"), then RHC.O,
   /// then the body unless it is empty.
   /// </summary>
   public static void L(string headers, byte[] body, string path) {
      RCD output = null; 
      try {
         output = new RCB(path); 
         if (!RHz.Lx(headers)) {
            output.PC(RHz.Hf(headers)); 
            output.PC(RHC.d);
          } 
         output.PC(RHz.Hf("Content-Length: " + body.Length.ToString())); 
         output.PC(RHC.O);
         if (body.Length != 0) {
            output.PC(body); 
         } 
      } catch (FileNotFoundException notFound) { 
         throw new RBi(notFound); 
      } catch (IOException ioError) {
         throw new RBi(ioError);
      } finally {
         if(output!=null) {
            try { 
               output.tG(); 
            } catch(IOException) {
            }
         }
      } 
   } 
   /// <summary>
   /// Setting Length truncates, or extends with '\0' characters when length exceeds the current
   /// length; a negative value throws ArgumentOutOfRangeException.
   /// </summary>
   public static void mh(StringBuilder builder, int length) { 
      builder.Length = length; 
   } 
} 
} 
