using System;
using System.Collections;
using System.Globalization;

namespace Ixvazo
{
/// <summary>
/// A complex structure of AMQP data consisting of a descriptor and bare message body.
/// </summary>
	
	internal class AmqpValue
	{
        public const int CategoryDescribed = 0x00;
        public const int CategoryFixedZero = 0x40;
        public const int CategoryFixedOne = 0x50;
        public const int CategoryFixedTwo = 0x60;
        public const int CategoryFixedFour = 0x70;
        public const int CategoryFixedEight = 0x80;
        public const int CategoryFixedSixteen = 0x90;
        public const int CategoryVariableOne = 0xa0;
        public const int CategoryVariableFour = 0xb0;
        public const int CategoryCompoundOne = 0xc0;
        public const int CategoryCompoundFour = 0xd0;
        public const int CategoryArrayOne = 0xe0;
        public const int CategoryArrayFour = 0xf0;
        
        public const int TypeNull = 0x40;
        public const int TypeTrue = 0x41;
        public const int TypeFalse = 0x42;
        public const int TypeUintZero = 0x43;
        public const int TypeUlongZero = 0x44;
        public const int TypeListZero = 0x45;
        public const int TypeUbyte = 0x50;
        public const int TypeByte = 0x51;
        public const int TypeSmallUint = 0x52;
        public const int TypeSmallUlong = 0x53;
        public const int TypeSmallInt = 0x54;
        public const int TypeSmallLong = 0x55;
        public const int TypeBoolean = 0x56;
        public const int TypeUshort = 0x60;
        public const int TypeShort = 0x61;
        public const int TypeUint = 0x70;
        public const int TypeInt = 0x71;
        public const int TypeFloat = 0x72;
        public const int TypeChar = 0x73;
        public const int TypeDecimal32 = 0x74;
        public const int TypeUlong = 0x80;
        public const int TypeLong = 0x81;
        public const int TypeDouble = 0x82;
        public const int TypeTimestamp = 0x83;
        public const int TypeDecimal64 = 0x84;
        public const int TypeDecimal128 = 0x94;
        public const int TypeUuid = 0x98;
        public const int TypeBinary8 = 0xa0;
        public const int TypeString8 = 0xa1;
        public const int TypeSymbol8 = 0xa3;
        public const int TypeBinary32 = 0xb0;
        public const int TypeString32 = 0xb1;
        public const int TypeSymbol32 = 0xb3;
        public const int TypeList8 = 0xc0;
        public const int TypeMap8 = 0xc1;
        public const int TypeList32 = 0xd0;
        public const int TypeMap32 = 0xd1;
        public const int TypeArray8 = 0xe0;
        public const int TypeArray32 = 0xf0;

        /// <summary>
        /// The type names 'null', 'boolean', 'ubyte', 'ushort', 'uint', 'ulong',
        ///	'byte', 'short', 'int', 'long', 'float', 'double', 'decimal', 'char', 'timestamp',
        ///	'uuid', 'binary', 'string', 'symbol', 'list', 'map' and 'array'.
        /// </summary>
        public const string NameNull = "null";
        public const string NameBoolean = "boolean";
        public const string NameUbyte = "ubyte";
        public const string NameUshort = "ushort";
        public const string NameUint = "uint";
        public const string NameUlong = "ulong";
        public const string NameByte = "byte";
        public const string NameShort = "short";
        public const string NameInt = "int";
        public const string NameLong = "long";
        public const string NameFloat = "float";
        public const string NameDouble = "double";
        public const string NameDecimal = "decimal";
        public const string NameChar = "char";
        public const string NameTimestamp = "timestamp";
        public const string NameUuid = "uuid";
        public const string NameBinary = "binary";
        public const string NameString = "string";
        public const string NameSymbol = "symbol";
        public const string NameList = "list";
        public const string NameMap = "map";
        public const string NameArray = "array";

		
		private const int KindNone = 0;

		private const int KindComplex = 1;

		private const int KindString = 2;

		private const int KindNumber = 3;

		private const int KindBoolean = 4;

		private const int KindNull = 5;

		private const int KindRaw = 6;


/// <summary>
/// The descriptor of described value.
/// </summary>
		
		private AmqpValue descriptor;


/// <summary>
/// The content buffer of value.
/// </summary>
		
		private byte[] content;


/// <summary>
/// The list of child type values.
/// </summary>
		
		private ObjectList elements;


/// <summary>
/// The type of AmqpType.
/// </summary>
		
		private int typeCode = -1;

		//============================================== Constructor ============================================//

		
/// <summary>
/// Default constructor to create AmqpValue.
/// </summary>
		
		public AmqpValue() {
		}

/// <summary>
/// Constructor to create AmqpValue.
/// </summary>
/// <param name="c">
/// The type of AmqpType.
/// </param>
/// <param name="i">
/// The content buffer of value.
/// </param>
		
		public AmqpValue(int c, byte[] i) {
			descriptor = null;
			typeCode = c;
			content = i;
			elements = null;
		}


		//============================================== Primitive ============================================//

/// <summary>
/// Gets the format code of the value.
/// </summary>
/// <returns>
/// The format code of the value.
/// </returns>
		
		public int Condition() {
			// Single-byte codes keep only the high nibble, the width category, so 0x52 becomes
			// 0x50 and 0xd1 becomes 0xd0. The 0xf0 mask equals TypeArray32 numerically and is used
			// here only as a mask.
			if (typeCode <= 0xFF) {
			    return typeCode & TypeArray32;
			}
			// A two-byte code is formed in ReadType as (n << 8) + next byte, so its category sits
			// in bits 12 to 15. For example 0x7f05 gives (0x7000) >> 8 = 0x70.
			return (typeCode & 0xf000) >> 8;
		}


/// <summary>
/// Indicates whether type of the value is 'array' or '0xf0'.
/// </summary>
/// <returns>
/// true if the type is 'array' or '0xf0', else false.
/// </returns>
		
		public bool Description() {
			return Condition() == TypeArray8 || Condition() == TypeArray32;
		}


/// <summary>
/// Indicates whether type of the value is 'list' or '0xd0'.
/// </summary>
/// <returns>
/// true if the type is 'list' or '0xd0', else false.
/// </returns>
		
		public bool Info() {
			return Condition() == TypeList8 || Condition() == TypeList32;
		}


/// <summary>
/// Indicates whether type of the value is 'map' or '0xd1'.
/// </summary>
/// <returns>
/// true if the type is 'map' or '0xd1', else false.
/// </returns>
		
		public bool HasDescription() {
			return typeCode == TypeMap8 || typeCode == TypeMap32;
		}


/// <summary>
/// Gets the length of elements of 'list' or 'map' or 'array' type. This method is valid only when the type is list or map or array.
/// </summary>
/// <returns>
/// The length of elements.
/// </returns>
		
		public int HasInfo() {
			if (elements != null) {
				return elements.GetCount();
			}
			return 0;
		}


/// <summary>
/// Gets the type code of the value.
/// </summary>
/// <returns>
/// The type code of the value.
/// </returns>
		
		public int MaxMessageSize() {
			return typeCode;
		}


/// <summary>
/// Gets the content buffer of the value.
/// </summary>
/// <returns>
/// The value in the form of byte array.
/// </returns>
		
		public byte[] HasError() {
			return content;
		}


/// <summary>
/// Gets the descriptor of the value.
/// </summary>
/// <returns>
/// The descriptor value as AmqpValue type.
/// </returns>
		
		public AmqpValue Source() {
			return descriptor;
		}


/// <summary>
/// Gets the element value of 'list' or 'map' or 'array' type at the specified index.
/// </summary>
/// <param name="c">
/// The index of the element.
/// </param>
/// <returns>
/// The element value as AmqpValue type.
/// </returns>
		
		public AmqpValue SetRemoteChannel(int c) {
			// A negative index is not caught here and goes on to the list lookup.
			if (elements == null || c >= elements.GetCount()) {
				return null;
			}
			return (AmqpValue) elements.Get(c);
		}


/// <summary>
/// Indicates whether an element exists at the index of 'list' or 'map' or 'array' and is not a 'null' value.
/// </summary>
/// <param name="c">
/// The index of amqp element.
/// </param>
/// <returns>
/// true when the element exists and is not 'null', else return false.
/// </returns>
		
		public bool IsElementPresent(int c) {
			// A missing index and an explicit null element both count as absent.
			return SetRemoteChannel(c) != null && !SetRemoteChannel(c).UnsettledMap();
		}


/// <summary>
/// Get the encoding length of amqp data.
/// </summary>
/// <returns>
/// The encoding length.
/// </returns>
		
		public long Outcome() {
			return NextIncomingId().Length;
		}


/// <summary>
/// Destroys this object.
/// </summary>
		
		public virtual void IncomingWindow() {
			descriptor = null;
			typeCode = -1;
			content = null;
			elements = null;
		}


/// <summary>
/// Adds the original object to this owner object as a element. This method called by the 'main' original as a
/// child.
/// For example, if we want to construct a 'list', the concrete process is as follows:
/// 1. Create a inner AMQP object, whose type is the element type of 'list', \eg 'ulong' or 'null';
/// 2. Create a outter AMQP object, whose type is 'list';
/// 3. Invoke this method to add the inner object to outter original at the specified index as a element.
/// </summary>
/// <param name="c">
/// The element original needed to add to this original.
/// </param>
/// <param name="i">
/// The index at which the value is to be inserted.
/// </param>
		
		public void SetElement(AmqpValue c, int i) {
			if(elements == null) {
				elements = new ObjectList();
			}
			while (elements.GetCount() <= i) elements.Add(null);
			elements.Set(c, i);
		}


/// <summary>
/// Sets the descriptor of this value.
/// </summary>
/// <param name="c">
/// The descriptor AmqpValue object.
/// </param>
		
		public void SetDescriptor(AmqpValue c) {
			descriptor = c;
		}


/// <summary>
/// Sets the type.
/// </summary>
/// <param name="c">
/// The value of type.
/// </param>
		
		public void SetType(int c) {
			typeCode = c;
		}


/// <summary>
/// Sets the content buffer of the value.
/// </summary>
/// <param name="c">
/// The buffer of value.
/// </param>
		
		public void SetContent(byte[] c) {
			content = c;
		}


/// <summary>
/// Indicates whether this object is a 'null' type or not.
/// </summary>
/// <returns>
/// true if this object is a 'null' type, false otherwise.
/// </returns>
		
		public bool UnsettledMap() {
			return typeCode == TypeNull;
		}


/// <summary>
/// Parses the buffer to Boolean value. This method is only used when type is 'boolean'.
/// </summary>
/// <returns>
/// The Boolean value.
/// </returns>
		
		public bool ReceiverSettleMode() {
			if (typeCode == TypeTrue) {
				return true;
			}
			if (typeCode == TypeFalse) {
			    return false;
			}
			if (typeCode == TypeBoolean) {
				return content[0] == 0x01;
			}
			// Only the three boolean codes are accepted. The 0x56 form reads its single byte, and
			// only 0x01 counts as true.
			throw new PgpException(604, "Cannot convert to boolean.");
		}


/// <summary>
/// Parses the buffer to int value. This method is only used when type is 'ubyte'.
/// </summary>
/// <returns>
/// The int value.
/// </returns>
		
		public int Reset() {
			if (typeCode == TypeUbyte) {
				return content[0] & 0xff;
			}
			throw new PgpException(604, "Cannot convert to ubyte.");
		}


/// <summary>
/// Parses the buffer to int value. This method is only used when type is 'ushort'.
/// </summary>
/// <returns>
/// The int value.
/// </returns>
		
		public int OfferedCapabilities() {
			if (typeCode == TypeUshort) {
				return StringHelper.ToInt32(content, 0, 2) & 0xffff;
			}
			throw new PgpException(604, "Cannot convert to ushort.");
		}


/// <summary>
/// Parses the buffer to long value. This method is only used when type is 'uint'.
/// </summary>
/// <returns>
/// The long value.
/// </returns>
		
		public long GetUint() {
			if (typeCode == TypeUintZero) {
				return 0;
			}
			// 0x52 is the small uint form with a one-byte body.
			if (typeCode == 0x52) {
				return content[0] & 0xff;
			}
			if (typeCode == TypeUint) {
				return StringHelper.ToInt32(content, 0, 4) & 0xffffffffL;
			}
			throw new PgpException(604, "Cannot convert to uint.");
		}


/// <summary>
/// Parses the buffer to long value. This method is only used when type is 'ulong'.
/// </summary>
/// <returns>
/// The long value.
/// </returns>
		
		public long GetUlong() {
			if (typeCode == TypeUlongZero) {
				return 0;
			}
			if (typeCode == TypeSmallUlong) {
				return (content[0] & 0xff);
			}
			if (typeCode == TypeUlong) {
				return StringHelper.ReadLongBigEndian(content, 0, 8);
			}
			throw new PgpException(604, "Cannot converter to ulong.");
		}


/// <summary>
/// Parses the buffer to byte value. This method is only used when type is 'byte'.
/// </summary>
/// <returns>
/// The byte value.
/// </returns>
		
		public byte GetByte() {
			if (typeCode == 0x51) {
				return content[0];
			}
			throw new PgpException(604, "Cannot convert to byte.");
		}


/// <summary>
/// Parses the buffer to short. This method is only used when type is 'short'.
/// </summary>
/// <returns>
/// The short value.
/// </returns>
		
		public short GetShort() {
			if (typeCode == TypeShort) {
				return (short) (StringHelper.ToInt32(content, 0, 2));
			}
			throw new PgpException(604, "Cannot convert to short.");
		}


/// <summary>
/// Parses the buffer to int value. This method is only used when type is 'int'.
/// </summary>
/// <returns>
/// The int value.
/// </returns>
		
		public int GetInt() {
			if (typeCode == 0x54) {
				// The small forms hold a signed byte, so the cast to sbyte sign-extends it, for
				// example 0xff gives -1.
				return (sbyte) content[0];
			}
			if (typeCode == TypeInt) {
				return StringHelper.ToInt32(content, 0, 4);
			}
			throw new PgpException(604, "Cannot convert to int.");
		}


/// <summary>
/// Parses the buffer to long value. This method is only used when type is 'long'.
/// </summary>
/// <returns>
/// The long value.
/// </returns>
		
		public long GetLong() {
			if (typeCode == 0x55) {
				return (sbyte) content[0];
			}
			if (typeCode == TypeLong) {
				return StringHelper.ReadLongBigEndian(content, 0, 8);
			}
			throw new PgpException(604, "Cannot convert to long.");
		}


/// <summary>
/// Parses the buffer to float value. This method is only used when type is 'float'.
/// </summary>
/// <returns>
/// The float value.
/// </returns>
		
		public float GetFloat() {
			if (typeCode == 0x72) {
				return BytesToFloat(content);
			}
			throw new PgpException(604, "Cannot convert to float.");
		}


/// <summary>
/// Parses the buffer to double value. This method is only used when type is 'double'.
/// </summary>
/// <returns>
/// The double value.
/// </returns>
		
		public double GetDouble() {
			if (typeCode == TypeDouble) {
				return BytesToDouble(content);
			}
			throw new PgpException(604, "Cannot convert to double.");
		}


/// <summary>
/// Parses the buffer to binary array value. This method is only used when type is 'decimal'.
/// </summary>
/// <returns>
/// The binary array value.
/// </returns>
		
		public byte[] GetDecimal() {
			// An array of a different length throws before the type is checked, and a null content
			// throws NullReferenceException.
			if (content.Length != 4 && content.Length != 8 && content.Length != 16) {
				throw new PgpException(604, "Cannot convert to decimal.");
			}
			if (typeCode != TypeDecimal32 && typeCode != 0x84 && typeCode != TypeDecimal128) {
			    throw new PgpException(604, "Cannot convert to decimal.");
			}
			return content;
		}


/// <summary>
/// Parses the buffer to char. This method is only used when type is 'char'.
/// </summary>
/// <returns>
/// The char value.
/// </returns>
		
		public char GetChar() {
			if (typeCode == 0x73) {
				return BytesToChar(content);
			}
			throw new PgpException(604, "Cannot convert to char.");
		}


/// <summary>
/// Parses the buffer to string. This method is only used when type is 'uuid'.
/// </summary>
/// <returns>
/// The string.
/// </returns>
		
		public string GetUuid() {
			if (typeCode == TypeUuid) {
				return StringHelper.ToHex(content);
			}
			throw new PgpException(604, "Cannot convert to UUID.");
		}


/// <summary>
/// Parses the buffer to binary array value. This method is only used when type is 'binary'.
/// </summary>
/// <returns>
/// The binary array value.
/// </returns>
		
		public byte[] GetBinary() {
			if (typeCode == 0xa0 || typeCode == TypeBinary32) {
				return content;
			}
			throw new PgpException(604, "Cannot convert to binary.");
		}


/// <summary>
/// Parses the buffer to string. This method is only used when type is 'string'.
/// </summary>
/// <returns>
/// The string.
/// </returns>
		
		public string GetString() {
			if (typeCode == TypeString8 || typeCode == TypeString32) {
				return StringHelper.DecodeUtf8(content);
			}
			throw new PgpException(604, "Cannot convert to string.");
		}


/// <summary>
/// Parses the buffer to string. This method is only used when type is 'symbol'.
/// </summary>
/// <returns>
/// Return the string.
/// </returns>
		
		public string GetSymbol() {
			if (typeCode == TypeSymbol8 || typeCode == TypeSymbol32) {
				return StringHelper.DecodeUtf8(content);
			}
			throw new PgpException(604, "Cannot convert to symbol.");
		}


/// <summary>
/// Parses the buffer to symbol array value. This method is only used when type is 'symbol' or 'array'.
/// </summary>
/// <returns>
/// Return the symbol array value.
/// </returns>
		
		public String[] GetSymbolArray() {
			if (UnsettledMap()) {
				return null;
			}
			// A single symbol that is not an array is returned wrapped as a one-item array.
			if (Description() == false) {
		    	return new String[]{GetSymbol()};
			}
			var strs = new String[HasInfo()];
			for (int i = 0; i < HasInfo(); i++) {
			    strs[i] = SetRemoteChannel(i).GetSymbol();
			}
			return strs;
		}


/// <summary>
/// Parses the buffer to map value with symbol keys and string values. This method is only used when type is 'list'.
/// </summary>
/// <returns>
/// Return the map value.
/// </returns>
		
		public Hashtable GetStringMap() {
			if (UnsettledMap()) {
				return null;
			}
			// The map is read from a list-shaped value with keys and values alternating. An odd
			// count cannot pair up and is rejected.
			if (Info() == false || HasInfo() % 2 != 0) {
				throw new PgpException(604, "Parse Map Failed.");
			}
			var map = new Hashtable();
			for (var i = 0; i < HasInfo(); i += 2) {
			    DictionaryHelper.SetValue(map, SetRemoteChannel(i).GetSymbol(), SetRemoteChannel(i + 1).AsString());
			}
			return map;
		}


/// <summary>
/// Parses the buffer to map value with symbol keys and symbol values. This method is only used when type is 'list'.
/// </summary>
/// <returns>
/// Return the map value.
/// </returns>
		
		public Hashtable GetSymbolMap() {
			if (UnsettledMap()) {
				return null;
			}
			if (Info() == false || HasInfo() % 2 != 0) {
				throw new PgpException(604, "Parse Map Failed.");
			}
			var map = new Hashtable();
			for (var i = 0; i < HasInfo(); i += 2) {
				DictionaryHelper.SetValue(map, SetRemoteChannel(i).GetSymbol(), SetRemoteChannel(i + 1).GetSymbol());
			}
			return map;
		}


/// <summary>
/// Parses the buffer to long value. This method is only used when type is 'timestamp'.
/// </summary>
/// <returns>
/// The long value.
/// </returns>
		
		public long GetTimestamp() {
			if (typeCode == TypeTimestamp) {
				return StringHelper.ReadLongBigEndian(content, 0, 8);
			}
			throw new PgpException(604, "Cannot convert to timestamp.");
		}


/// <summary>
/// Gets the message body section type. FRAME, TRANSFER or etc.
/// </summary>
/// <returns>
/// The message body section type.
/// </returns>
		
		public long GetDescriptorCode() {
			if (descriptor != null) {
				return descriptor.GetUlong();
			}
			return 0;
		}


/// <summary>
/// Constructs a 'null' original.
/// </summary>
/// <returns>
/// The 'null' type value.
/// </returns>
		
		public static AmqpValue CreateNull() {
			return new AmqpValue(TypeNull, null);
		}


/// <summary>
/// Constructs a original of a Boolean type value.
/// </summary>
/// <param name="c">
/// The Boolean type value.
/// </param>
/// <returns>
/// The boolean type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue GetModifiedAnnotations(bool c) {
			return new AmqpValue(c ? TypeTrue : TypeFalse, null);
		}


/// <summary>
/// Constructs a original of a 'ubyte' type value.
/// </summary>
/// <param name="c">
/// The 'ubyte' type value.
/// </param>
/// <returns>
/// The 'ubyte' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateUbyte(int c) {
			return new AmqpValue(TypeUbyte, new[]{(byte) (c & 0xff)});
		}


/// <summary>
/// Constructs a original of a 'ushort' type value.
/// </summary>
/// <param name="c">
/// The 'ushort' type value.
/// </param>
/// <returns>
/// The 'ushort' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue SetSenderSettleMode(int c) {
			return new AmqpValue(TypeUshort, ToBytes(c & 0xffff, 2));
		}


/// <summary>
/// Constructs a original of a 'uint' type value.
/// </summary>
/// <param name="c">
/// The 'uint' type value.
/// </param>
/// <returns>
/// The 'uint' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue SetAvailable(long c) {
			if (c == 0) {
				return new AmqpValue(TypeUintZero, null);
			}
			// Values 1 to 255 fit the one-byte small form, while 0 has its own body-less code. A
			// negative argument falls through and is masked to 32 bits.
			if (c <= 0xff && c > 0) {
				return new AmqpValue(0x52, new[]{(byte) (c & 0xff)});
			}
			return new AmqpValue(TypeUint, ToBytes(c & 0xffffffffL, 4));
		}


/// <summary>
/// Constructs a original of a 'ulong' type value.
/// </summary>
/// <param name="c">
/// The 'ulong' type value.
/// </param>
/// <returns>
/// The 'ulong' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue SetDeliveryCount(long c) {
			if (c == 0) {
				return new AmqpValue(TypeUlongZero, null);
			}
			// A negative argument is not small and is written as the full eight bytes.
			if (c <= 0xff && c > 0) {
				return new AmqpValue(TypeSmallUlong, new[]{(byte) (c & 0xff)});
			}
			return new AmqpValue(TypeUlong, ToBytes(c, 8));
		}


/// <summary>
/// Constructs a original of a 'byte' type value.
/// </summary>
/// <param name="c">
/// The 'byte' type value.
/// </param>
/// <returns>
/// The 'byte' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateByte(byte c) {
			return new AmqpValue(0x51, new[]{c});
		}


/// <summary>
/// Constructs a original of a 'short' type value.
/// </summary>
/// <param name="c">
/// The 'short' type value.
/// </param>
/// <returns>
/// The 'short' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateShort(short c) {
			return new AmqpValue(TypeShort, ToBytes(c, 2));
		}


/// <summary>
/// Constructs a original of a 'int' type value.
/// </summary>
/// <param name="c">
/// The 'int' type value.
/// </param>
/// <returns>
/// The 'int' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateInt(int c) {
			// The range -126 to 127 uses the one-byte signed form. The upper bound reuses
			// TypeUlong (0x80) only as the number 128.
			if (c > -0x7f && c < TypeUlong) {
				return new AmqpValue(0x54, new[]{(byte) c});
			}
			return new AmqpValue(TypeInt, ToBytes(c, 4));
		}


/// <summary>
/// Constructs a original of a 'long' type value.
/// </summary>
/// <param name="c">
/// The 'long' type value.
/// </param>
/// <returns>
/// The 'long' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateLong(long c) {
			// This is the same one-byte window as CreateInt: -126 up to 127.
			if (c > -0x7fL && c < 0x80L) {
				return new AmqpValue(TypeSmallLong, new[]{(byte) c});
			}
			return new AmqpValue(TypeLong, ToBytes(c, 8));
		}


/// <summary>
/// Constructs a original of a 'float' type value.
/// </summary>
/// <param name="c">
/// The 'float' type value.
/// </param>
/// <returns>
/// The 'float' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateFloat(float c) {
			return new AmqpValue(0x72, FloatToBytes(c));
		}


/// <summary>
/// Constructs a original of a 'double' type value.
/// </summary>
/// <param name="c">
/// The 'double' type value.
/// </param>
/// <returns>
/// The 'double' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateDouble(double c) {
			return new AmqpValue(TypeDouble, DoubleToBytes(c));
		}


/// <summary>
/// Constructs a original of a 'decimal' type value.
/// </summary>
/// <param name="c">
/// The 'decimal' type value as binary array.
/// </param>
/// <returns>
/// The 'decimal' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateDecimal(byte[] c) {
			if (c.Length == 4) {
				return new AmqpValue(TypeDecimal32, c);
			}
			if (c.Length == 8) {
				return new AmqpValue(0x84, c);
			}
			if (c.Length == 16) {
				return new AmqpValue(TypeDecimal128, c);
			}
			// Only 4, 8 or 16 bytes map to a decimal width. Other lengths return null instead of
			// throwing.
			return null;
		}


/// <summary>
/// Constructs a original of a 'char' type value.
/// </summary>
/// <param name="c">
/// The 'char' type value.
/// </param>
/// <returns>
/// The 'char' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateChar(char c) {
			return new AmqpValue(0x73, CharToBytes(c));
		}


/// <summary>
/// Constructs a original of a 'timestamp' type value.
/// </summary>
/// <param name="c">
/// The time in milliseconds.
/// </param>
/// <returns>
/// The 'timestamp' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateTimestamp(long c) {
			return new AmqpValue(TypeTimestamp, ToBytes(c, 8));
		}


/// <summary>
/// Constructs a original of a 'uuid' type value.
/// </summary>
/// <param name="c">
/// The 'uuid' type value as string.
/// </param>
/// <returns>
/// The 'uuid' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateUuid(string c) {
			var stringBuilder = new TextBuffer();
			for (var i = 0; i < c.Length; i++) {
				if (c[i] != '-') {
				    stringBuilder.Add(c[i] + "");
				}
			}
			// Hyphens are dropped so that only the hex digits are converted to the sixteen content
			// bytes.
			return new AmqpValue(TypeUuid, StringHelper.HexToBytes(stringBuilder.GetText()));
		}


/// <summary>
/// Constructs a original of a 'binary' type value.
/// </summary>
/// <param name="c">
/// The 'binary' type value as binary array.
/// </param>
/// <returns>
/// The 'binary' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateBinary(byte[] c) {
			// The boundary is strict, so exactly 255 bytes already uses the 32-bit form, even
			// though a one-byte length could hold it.
			if (c.Length < 0xff) {
				return new AmqpValue(0xa0, c);
			}
			return new AmqpValue(TypeBinary32, c);
		}


/// <summary>
/// Constructs a original of a 'string' type value.
/// </summary>
/// <param name="c">
/// The 'string' type value as string object.
/// </param>
/// <returns>
/// The 'string' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateString(string c) {
			var bytes = StringHelper.ToByteArray(c);
			// The choice is made on the encoded byte length, not the character count, because that
			// length is what the prefix records.
			if (bytes.Length < 0xff) {
				return new AmqpValue(TypeString8, bytes);
			}
			return new AmqpValue(TypeString32, bytes);
		}


/// <summary>
/// Constructs a original of a 'symbol' type value.
/// </summary>
/// <param name="c">
/// 'symbol' type value as 'String' object.
/// </param>
/// <returns>
/// Return 'symbol' type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateSymbol(string c) {
			// This compares character count rather than encoded byte count.
			if (c.Length < 0xff) {
				return new AmqpValue(TypeSymbol8, StringHelper.FromHexString(c));
			}
			return new AmqpValue(TypeSymbol32, StringHelper.FromHexString(c));
		}


/// <summary>
/// Constructs a original of a 'symbol' array type.
/// </summary>
/// <param name="c">
/// 'symbol' type values as 'String' objects.
/// </param>
/// <returns>
/// Return 'symbol' array type value as AmqpValue object.
/// </returns>
		
		public static AmqpValue CreateSymbolArray(string[] c) {
			// The code switches to 0xb3 only when some symbol is longer than 255 characters, while
			// CreateSymbol already switches at 255. The check is made before any element is built,
			// because an array shares one element type.
			var symboluLen = 0xa3;
			for (var i = 0; i < c.Length; i++) {
				if (c[i].Length > 0xff) {
					symboluLen = 0xb3;
					break;
				}
			}
			var tempValue = new AmqpValue();
			// The array code is chosen from the element count alone.
			tempValue.SetType(c.Length > 0xff ? TypeArray32 : TypeArray8);
			for (var i = 0; i < c.Length; i++) {
				tempValue.SetElement(new AmqpValue(symboluLen, StringHelper.FromHexString(c[i])), i);
			}
			return tempValue;
		}


/// <summary>
/// Constructs a original of a 'map' type value.
/// </summary>
/// <param name="c">
/// The 'map' type value as Hashtable object with string keys and string values.
/// </param>
/// <returns>
/// The 'map' type value as AmqpValue object.
/// </returns>
public static AmqpValue CreateMap(Hashtable c) {
	var tempValue = new AmqpValue();
	// Keys become symbols and values become strings, stored alternately, so the element count is
	// twice the entry count.
	tempValue.SetType(DictionaryHelper.GetCount(c) > 0xff ? TypeMap32 : TypeMap8);
	var enu = DictionaryHelper.GetKeys(c);
	var elementIndex = 0;
	while (enu.MoveNext()) {
		var key = (string)enu.Current;
		tempValue.SetElement(CreateSymbol(key), elementIndex++);
		tempValue.SetElement(CreateString((string) DictionaryHelper.Get(c, key)), elementIndex++);
	}
	return tempValue;
}

		
/// <summary>
/// Gets the string value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <param name="i">
/// The default value if c is 'null'.
/// </param>
/// <returns>
/// The string value.
/// </returns>
		
		public string ReadString(AmqpValue c, string i) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.AsString();
			}
			return i;
		}


/// <summary>
/// Gets the unsigned int value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <param name="i">
/// The default value if c is 'null'.
/// </param>
/// <returns>
/// The unsigned int value.
/// </returns>
		
		public long ReadUint(AmqpValue c, long i) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.GetUint();
			}
			return i;
		}


/// <summary>
/// Gets the unsigned short value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <param name="i">
/// The default value if c is 'null'.
/// </param>
/// <returns>
/// The unsigned short value.
/// </returns>
		
		public int ReadUshort(AmqpValue c, int i) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.OfferedCapabilities();
			}
			return i;
		}


/// <summary>
/// Gets the string array value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <returns>
/// The string array value.
/// </returns>
		
		public string[] ReadSymbolArray(AmqpValue c) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.GetSymbolArray();
			}
			return null;
		}


/// <summary>
/// Gets the map value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <returns>
/// The map value.
/// </returns>
		
		public Hashtable ReadStringMap(AmqpValue c) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.GetStringMap();
			}
			return null;
		}


/// <summary>
/// Gets the map value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <returns>
/// The map value.
/// </returns>
		
		public Hashtable ReadSymbolMap(AmqpValue c) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.GetSymbolMap();
			}
			return null;
		}


/// <summary>
/// Gets the Boolean value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <param name="i">
/// The default value if c is 'null'.
/// </param>
/// <returns>
/// The Boolean value.
/// </returns>
		
		public bool ReadBoolean(AmqpValue c, bool i) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.ReceiverSettleMode();
			}
			return i;
		}


/// <summary>
/// Gets the unsigned byte value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <returns>
/// The unsigned byte value.
/// </returns>
		
		public int ReadUbyte(AmqpValue c) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.Reset();
			}
			return 0;
		}


/// <summary>
/// Gets the unsigned long value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <param name="i">
/// The default value if c is 'null'.
/// </param>
/// <returns>
/// The unsigned long value.
/// </returns>
		
		public long ReadUlong(AmqpValue c, long i) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.GetUlong();
			}
			return i;
		}


/// <summary>
/// Gets the binary array value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <returns>
/// The binary array value.
/// </returns>
		
		public byte[] ReadBinary(AmqpValue c) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.GetBinary();
			}
			return null;
		}


/// <summary>
/// Gets the 'symbol' value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <param name="i">
/// The default value if c is 'null'.
/// </param>
/// <returns>
/// Return the 'symbol' type value.
/// </returns>
		
		public string ReadSymbol(AmqpValue c, string i) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.GetSymbol();
			}
			return i;
		}


/// <summary>
/// Gets the timestamp value when the input amqp value is not 'null'.
/// </summary>
/// <param name="c">
/// The amqp original.
/// </param>
/// <param name="i">
/// The default value if c is 'null'.
/// </param>
/// <returns>
/// The timestamp value.
/// </returns>
		
		public long ReadTimestamp(AmqpValue c, long i) {
			if (c != null && c.MaxMessageSize() != TypeNull) {
				return c.GetTimestamp();
			}
			return i;
		}


/// <summary>
/// Copies amqp original from the specified original object, including its descriptor and elements.
/// </summary>
/// <param name="c">
/// The amqp original object.
/// </param>
		
		// Second names for the members above, as the performative classes use them.

		public static AmqpValue FromString(string c) { return CreateString(c); }
		public static AmqpValue FromSymbol(string c) { return CreateSymbol(c); }
		public static AmqpValue FromSymbolArray(string[] c) { return CreateSymbolArray(c); }
		public static AmqpValue FromUByte(int c) { return CreateUbyte(c); }
		public static AmqpValue FromMap(Hashtable c) { return CreateMap(c); }
		public static AmqpValue FromTimestamp(long c) { return CreateTimestamp(c); }
		public static AmqpValue FromBinary(byte[] c) { return CreateBinary(c); }

		public void SetTypeCode(int c) { SetType(c); }
		public bool HasElement(int c) { return IsElementPresent(c); }
		public string AsString() { return GetString(); }
		public void ParseJson(string c) { FromJson(c); }

		public string GetString(AmqpValue c, string i) { return ReadString(c, i); }
		public string GetSymbol(AmqpValue c, string i) { return ReadSymbol(c, i); }
		public long GetUInt(AmqpValue c, long i) { return ReadUint(c, i); }
		public long GetULong(AmqpValue c, long i) { return ReadUlong(c, i); }
		public int GetUShort(AmqpValue c, int i) { return ReadUshort(c, i); }
		public int GetUByte(AmqpValue c) { return ReadUbyte(c); }
		public bool GetBool(AmqpValue c, bool i) { return ReadBoolean(c, i); }
		public long GetTimestamp(AmqpValue c, long i) { return ReadTimestamp(c, i); }
		public byte[] GetBinary(AmqpValue c) { return ReadBinary(c); }
		public string[] GetStringArray(AmqpValue c) { return ReadSymbolArray(c); }
		public Hashtable GetMap(AmqpValue c) { return ReadStringMap(c); }
		public Hashtable GetSymbolMap(AmqpValue c) { return ReadSymbolMap(c); }

		public void CopyFrom(AmqpValue c) {
			SetContent(c.HasError());
			SetType(c.MaxMessageSize());
			if (c.Source() != null) {
				// The descriptor is copied deeply, but content is shared by reference.
				SetDescriptor(new AmqpValue());
				Source().CopyFrom(c.Source());
			}
			for (var i = 0; i < c.HasInfo(); i++) {
				var tempOri = new AmqpValue();
				// Null slots are kept as null, so the copy keeps the same length and positions.
				if (c.SetRemoteChannel(i) == null) {
					tempOri = null;
				} else {
					tempOri.CopyFrom(c.SetRemoteChannel(i));
				}
				SetElement(tempOri, i);
			}
		}


		//============================================== Fragment ============================================//

		
		public virtual byte[] NextIncomingId() {
			// The output is the constructor, with its descriptor prefix if any, followed by the
			// body. A null body, as for null, is left out.
			var tempOut = new ByteBuffer4(); // output
			// The body is built first because it settles the width of a compound type code.
			var encodedContent = EncodeContent();
			tempOut.AppendBytes(EncodeType());
			if (encodedContent != null) {
				tempOut.AppendBytes(encodedContent);
			}
			return tempOut.ToArray();
		}


		//============================================== Json ============================================//

		
/// <summary>
/// Gets the type name.
/// </summary>
/// <param name="c">
/// Whether to omit the type name of 'null', 'boolean' and 'string' values.
/// </param>
/// <returns>
/// The type name, or an empty string.
/// </returns>
		
		private string GetTypeName(bool c) {
			if (c) {
				if (typeCode == TypeNull || typeCode == TypeBoolean || typeCode == TypeFalse || typeCode == TypeTrue || typeCode == TypeString32 || typeCode == TypeString8) {
					return "";
				}
			}
			switch (typeCode) {
				case TypeUbyte:
					return NameUbyte;
				case TypeUshort:
					return NameUshort;
				case TypeUintZero:
				case 0x52:
				case TypeUint:
					return NameUint;
				case TypeUlongZero:
				case TypeSmallUlong:
				case TypeUlong:
					return NameUlong;
				case 0x51:
				    return NameByte;
				case TypeShort:
					return NameShort;
				case 0x54:
				case TypeInt:
				    return NameInt;
				case 0x55:
				case TypeLong:
					return NameLong;
				case 0x72:
				    return NameFloat;
				case TypeDouble:
				    return NameDouble;
				case TypeDecimal32:
				case 0x84:
				case TypeDecimal128:
				    return NameDecimal;
				case 0x73:
				    return NameChar;
				case TypeUuid:
				    return NameUuid;
				case TypeTimestamp:
				    return NameTimestamp;
				case 0xa0:
				case TypeBinary32:
				    return NameBinary;
				case TypeSymbol8:
				case TypeSymbol32:
				    return NameSymbol;
				case TypeNull:
				    return NameNull;
				case TypeTrue:
				case TypeFalse:
				case TypeBoolean:
				    return NameBoolean;
				case TypeString8:
				case TypeString32:
				    return NameString;
				case 0x45:
				case 0xc0:
				case 0xd0:
				    return NameList;
				case TypeMap8:
				case TypeMap32:
				    return NameMap;
				case TypeArray8:
				case TypeArray32:
				    return NameArray;
				default:
				    return "";
			}
		}


		/// <summary>
/// Gets the value text.
/// </summary>
/// <param name="c">
/// Whether to omit the type name of 'null', 'boolean' and 'string' values in nested elements.
/// </param>
/// <param name="i">
/// Receives the kind of the value text in its first item.
/// </param>
/// <returns>
/// The value text.
/// </returns>
		
		private string GetValueText(bool c, int[] i) {
			int n = typeCode;
			switch (n) {
				case 80:
					i[0] = 3;
					return Reset() + "";
				case 96:
					i[0] = 3;
					return OfferedCapabilities() + "";
				case 67:
				case 82:
				case 112:
					i[0] = 3;
					return GetUint() + "";
				case 68:
				case 83:
				case 128:
					i[0] = 3;
					return GetUlong() + "";
				case 81:
					i[0] = 3;
					return GetByte() + "";
				case 97:
					i[0] = 3;
					return GetShort() + "";
				case 84:
				case 113:
					i[0] = 3;
					return GetInt() + "";
				case 85:
				case 129:
					i[0] = 3;
					return GetLong() + "";
				case 114:
					i[0] = 3;
					return GetFloat().ToString(CultureInfo.InvariantCulture);
				case 130:
					i[0] = 3;
					return GetDouble().ToString(CultureInfo.InvariantCulture);
				case 116:
				case 132:
				case 148:
					i[0] = 2;
					return StringHelper.ToHex(GetDecimal());
				case 115:
					i[0] = 2;
					return GetChar() + "";
				case 152:
					i[0] = 2;
					return GetUuid();
				case 131:
					i[0] = 3;
					return GetTimestamp() + "";
				case 160:
				case 176:
					i[0] = 2;
					return StringHelper.ToHex(GetBinary());
				case 163:
				case 179:
					i[0] = 2;
					return GetSymbol();
				case 64:
					i[0] = 5;
					return "null";
				case 65:
				case 66:
				case 86:
					i[0] = 4;
					return ReceiverSettleMode() + "";
				case 161:
				case 177:
					i[0] = 2;
					return AsString();
				case 69:
				case 192:
				case 193:
				case 208:
				case 209:
				case 224:
				case 240:
					i[0] = 1;
					// A compound value is rendered as a JSON array of each element's own JSON
					// text. Null slots become JSON null.
					var tempSts = new JsonWriter(null, new object());
					tempSts.WriteStartArray();
					for (var ag = 0; ag < HasInfo(); ag++) {
						if (SetRemoteChannel(ag) == null) {
							tempSts.WriteToken(null, 5);
						} else {
							tempSts.WriteStringValue(SetRemoteChannel(ag).ToJson(c));
						}
					}
					tempSts.WriteEndArray();
					return tempSts.GetOutputText();
				default:
					return "";
			}
		}


		/// <summary>
/// Writes the type name and the value to the JSON writer.
/// </summary>
/// <param name="c">
/// The JSON writer.
/// </param>
/// <param name="i">
/// Whether to omit the type name of 'null', 'boolean' and 'string' values.
/// </param>
		
		private void WriteJson(JsonWriter c, bool i) {
			var typeInfo = GetTypeName(i);
			int[] k = {0};
			var s = GetValueText(i, k);
			// A value with no descriptor and a named type is wrapped in its own object. When a
			// descriptor is present, the enclosing object opened by ToJson holds the type and
			// value fields instead.
			if (descriptor == null && !StringHelper.IsEmpty(typeInfo)) {
				c.WriteStartObject();
			}
			if (StringHelper.IsEmpty(typeInfo)) {
				if (descriptor == null) {
					// A bare null, boolean or string value with the type name omitted is written
					// as a plain JSON token.
					c.WriteToken(s, k[0]);
				} else {
				    c.WritePropertyWithValue("value", s, k[0]);
				}
			} else {
				c.WritePropertyWithValue("type", typeInfo, 2);
				c.WritePropertyWithValue("value", s, k[0]);
			}
			if (descriptor == null && !StringHelper.IsEmpty(typeInfo)) {
				c.WriteEndObject();
			}
		}


		/// <summary>
/// Converts the value, with its descriptor if there is one, to JSON.
/// </summary>
/// <param name="c">
/// Whether to omit the type name of 'null', 'boolean' and 'string' values.
/// </param>
/// <returns>
/// The JSON text.
/// </returns>
		
		public string ToJson(bool c) {
			var tst = new JsonWriter(null, new object());
			if (descriptor == null) {
				WriteJson(tst, c);
			}
			if (descriptor != null) {
			    tst.WriteStartObject();
			    tst.WritePropertyName("descriptor");
			    // Kind 6 (KindRaw) writes the descriptor's JSON text as it is, without quoting it.
			    tst.WriteToken(descriptor.ToJson(c), 6);
				WriteJson(tst, c);
			    tst.WriteEndObject();
			}
			return tst.GetOutputText();
		}


		//============================================== Disassembling ============================================//

		
/// <summary>
/// Reads the value from JSON.
/// </summary>
/// <param name="c">
/// The JSON text.
/// </param>
/// <exception cref="PgpException">
/// The type conversion failed or the JSON type is not supported.
/// </exception>
		
		public void FromJson(string c) {
			var tsr = new JsonWriter(null, new object());
		    tsr.ApplyConfig("ShowXTextForComplexElement=true");
			tsr.SetUseMasterThread(true);
			tsr.SetInputText(c);
			tsr.ProcessInput();
			// The descriptor branch parses the JSON text again for the descriptor, which is a
			// separate nested document.
			if (!HasDescriptor(tsr)) {
				ReadJsonValue(tsr);
			}
			if (HasDescriptor(tsr)) {
				descriptor = new AmqpValue();
				descriptor.FromJson(ReadText(tsr, "/json/descriptor"));
				ReadJsonValue(tsr);
			}
		}


		/// <summary>
/// Sets the type and the value from the parsed JSON.
/// </summary>
/// <param name="c">
/// The parsed JSON.
/// </param>
/// <exception cref="PgpException">
/// The type conversion failed or the JSON type is not supported.
/// </exception>
		
		private void ReadJsonValue(JsonWriter c) {
			if (c.HasPendingElement("/json/type")) {
				c.SetFilterPath("/json/type");
				var typestr = Unquote(c.GetErrorMessage());
				c.SetFilterPath("/json/value");
				if (typestr.Equals("list") || typestr.Equals("map") || typestr.Equals("array")) {
					var items = c.GetDelay();
					for (var i = 0; i < items.GetCount(); i++) {
						var tValue = new AmqpValue();
						// JSON array paths here are one-based, so element i is read from [i + 1].
						tValue.FromJson(ReadText(c, "/json/value/[" + (i + 1) + "]"));
						SetElement(tValue, i);
					}
					// The 8-bit code is chosen only if both the count and the encoded length of
					// this value are below 255. Outcome() encodes the value as it currently
					// stands, after its elements have been set.
					typeCode = typestr.Equals("list") ? TypeList8 : typestr.Equals("map") ? TypeMap8 : TypeArray8;
					var tii = HasInfo() < 0xff && Outcome() < 0xff;
					if (typestr.Equals("list")) {
						typeCode = tii ? TypeList8 : TypeList32;
					}
					if (typestr.Equals("map")) {
						typeCode = tii ? TypeMap8 : TypeMap32;
					}
					if (typestr.Equals("array")) {
						typeCode = tii ? TypeArray8 : TypeArray32;
					}
				} else {
					var valuestr = Unquote(c.GetErrorMessage());
					if (NameUbyte.Equals(typestr)) {
						typeCode = TypeUbyte;
						content = new[]{(byte) (StringHelper.ParseInt32(valuestr) & 0xff)};
					} else if ("byte".Equals(typestr)) {
						typeCode = 0x51;
						// Masking with 0xff keeps all eight bits, so a negative byte keeps its
						// bit pattern, for example -1 becomes 0xff.
						content = new[]{(byte) (StringHelper.ParseInt32(valuestr) & 0xff)};
					} else if ("ushort".Equals(typestr)) {
						typeCode = TypeUshort;
						content = ToBytes(StringHelper.ParseInt32(valuestr) & 0xffff, 2);
					} else if ("short".Equals(typestr)) {
						typeCode = TypeShort;
						// Masking with 0xffff keeps all sixteen bits in the same way, for example -2
						// becomes 0xfffe.
						content = ToBytes(StringHelper.ParseInt32(valuestr) & 0xffff, 2);
					} else if ("uint".Equals(typestr)) {
						var tl = long.Parse(valuestr);
						CopyFrom(SetAvailable(tl));
					} else if ("int".Equals(typestr)) {
						var tl = long.Parse(valuestr);
						// The cast to int keeps only the low 32 bits of the parsed long.
						CopyFrom(CreateInt((int)tl));
					} else if ("ulong".Equals(typestr)) {
						var tl = long.Parse(valuestr);
						CopyFrom(SetDeliveryCount(tl));
					} else if ("long".Equals(typestr)) {
						var tl = long.Parse(valuestr);
						CopyFrom(CreateLong(tl));
					} else if ("timestamp".Equals(typestr)) {
						var tl = long.Parse(valuestr);
						typeCode = TypeTimestamp;
						content = ToBytes(tl, 8);
					} else if ("binary".Equals(typestr)) {
						content = StringHelper.HexToBytes(valuestr);
						typeCode = content.Length < 0xff ? 0xa0 : TypeBinary32;
					} else if ("symbol".Equals(typestr)) {
						content = StringHelper.FromHexString(valuestr);
						typeCode = content.Length < 0xff ? 0xa3 : TypeSymbol32;
					} else if ("null".Equals(typestr)) {
						content = null;
						typeCode = TypeNull;
					} else if ("boolean".Equals(typestr)) {
						content = null;
						typeCode = valuestr.Equals("true") ? TypeTrue : TypeFalse;
					} else if ("string".Equals(typestr)) {
						content = StringHelper.ToByteArray(valuestr);
						typeCode = content.Length < 0xff ? TypeString8 : TypeString32;
					} else if (NameFloat.Equals(typestr)) {
						var tf = float.Parse(valuestr, CultureInfo.InvariantCulture);
						content = FloatToBytes(tf);
						typeCode = 0x72;
					} else if ("double".Equals(typestr)) {
						double td = double.Parse(valuestr, CultureInfo.InvariantCulture);
						content = DoubleToBytes(td);
						typeCode = TypeDouble;
					} else if ("decimal".Equals(typestr)) {
						content = StringHelper.HexToBytes(valuestr);
						// For any other length typeCode is left unchanged while content is already
						// replaced.
						if (content.Length == 4) {
							typeCode = TypeDecimal32;
						}
						else if (content.Length == 8) {
						    typeCode = 0x84;
						}
						else if (content.Length == 16) {
						    typeCode = TypeDecimal128;
						}
					} else if ("char".Equals(typestr)) {
						// Only the first character is kept, and an empty value throws
						// IndexOutOfRangeException.
						content = CharToBytes(valuestr[0]);
						typeCode = 0x73;
					} else if (NameUuid.Equals(typestr)) {
						content = StringHelper.HexToBytes(valuestr);
						typeCode = TypeUuid;
					} else {
						throw new PgpException(202, "Unsupported json type.");
					}
				}
			} else {
				if (c.HasPendingElement("/json/value")) {
					c.SetFilterPath("/json/value");
				} else {
					c.SetFilterPath("/");
				}
				// A value without a type field is taken from its plain JSON kind. Kind 5 is null,
				// 4 is boolean and 2 is string, the same numbers GetValueText reports. Any other
				// kind is rejected.
				var tpe = c.OpenRecordFile();
				if (tpe == 5) {
					typeCode = TypeNull;
				} else if (tpe == 4) {
					typeCode = c.GetErrorMessage().Equals("true") ? TypeTrue : TypeFalse;
				} else if (tpe == 2) {
					content = StringHelper.ToByteArray(Unquote(c.GetErrorMessage()));
					typeCode = content.Length < 0xff ? TypeString8 : TypeString32;
				} else {
					throw new PgpException(202, "Unsupported json type.");
				}
			}
		}


		/// <summary>
/// Indicates whether the parsed JSON holds a descriptor.
/// </summary>
/// <param name="c">
/// The parsed JSON.
/// </param>
/// <returns>
/// true if there is a descriptor, else false.
/// </returns>
		
		private bool HasDescriptor(JsonWriter c) {
			return c.HasPendingElement("/json/descriptor");
		}


		/// <summary>
/// Gets the text at the specified path of the parsed JSON.
/// </summary>
/// <param name="c">
/// The parsed JSON.
/// </param>
/// <param name="i">
/// The path.
/// </param>
/// <returns>
/// The text at the path.
/// </returns>
		
		private string ReadText(JsonWriter c, string i) {
			c.SetFilterPath(i);
			return c.GetErrorMessage();
		}


		/// <summary>
/// Removes the quotes of a JSON string and resolves its escape sequences.
/// </summary>
/// <param name="c">
/// The quoted string.
/// </param>
/// <returns>
/// The unquoted string, or the input if it is not quoted.
/// </returns>
		
		private string Unquote(string c) {
			var beg = 0;
			var end = c.Length;
			// Only text wrapped in quotes is unescaped. Unquoted tokens such as numbers pass
			// through unchanged.
			if (beg < end && c[beg] == '"' && c[end - 1] == '"') {
				beg++;
				end--;
			} else {
				return c;
			}
			if (end - beg < 1) {
				return "";
			}
			var bsi = c.IndexOf('\\', beg);
			if (bsi < 0) {
				return StringHelper.Substring(c, beg, end);
			}

			var sb = new TextBuffer2();
		    // The scan runs until no backslash remains. beg always points just past the last
		    // escape that was consumed.
		    for (; bsi >= 0; bsi = c.IndexOf('\\', beg)) {
		        if (beg < bsi) {
		            sb.AppendText(StringHelper.Substring(c, beg, bsi));
		        }
		        bsi++; /* skip the backslash */
		        beg = bsi + 1;
		        // A trailing lone backslash is kept literally.
		        if (bsi >= end) {
		            sb.AppendChar('\\');
		            break;
		        }
		        var ch = c[bsi];
		        switch (ch) {
		            case '"':
		            case '/':
		            case '\\':
		                sb.AppendChar(ch);
		                continue;
		            case 'b':
		                sb.AppendChar('\b');
		                continue;
		            case 'f':
		                sb.AppendChar('\f');
		                continue;
		            case 'n':
		                sb.AppendChar('\n');
		                continue;
		            case 'r':
		                sb.AppendChar('\r');
		                continue;
		            case 't':
		                sb.AppendChar('\t');
		                continue;
		            case 'u':
		                if (bsi + 4 < end) {
		                    var bs = new byte[2];
		                    bs[0] = (byte) (int.Parse(StringHelper.Substring(c, bsi + 1, bsi + 3),
		                                      NumberStyles.HexNumber) & 0xff);
		                    bs[1] = (byte) (int.Parse(StringHelper.Substring(c, bsi + 3, bsi + 5),
		                                      NumberStyles.HexNumber) & 0xff);
		                    sb.AppendChar((char) (((bs[0] & 0xff) << 8) | (bs[1] & 0xff)));
		                    beg += 4;
		                    continue;
		                }
		                break;
		        }
		        sb.AppendChar('\\');
		        sb.AppendChar(ch);
		    }
			if (beg < end) {
			    sb.AppendText(StringHelper.Substring(c, beg, end));
			}
			return sb.ToText();
		}


		//============================================== Serialization ============================================//

		
/// <summary>
/// Deserializes the value from the specified serialization object.
/// </summary>
/// <param name="c">
/// The serialization object.
/// </param>
		
		public void Deserialize(ByteBuffer4 c) {
			ReadType(c);
			ReadContent(c);
		}


/// <summary>
/// Deserializes the type from the specified serialization object.
/// </summary>
/// <param name="c">
/// The serialization object.
/// </param>
		private void ReadType(ByteBuffer4 c) {
			var n = c.ReadByte() & 0xff;
			// A zero code byte marks a described value. The descriptor is a full value in its own
			// right and is read recursively, then the real constructor byte follows.
			if (n == 0) { // described type
				descriptor = new AmqpValue();
				descriptor.Deserialize(c);
				n = c.ReadByte() & 0xff;
			}
			// A leading byte whose low nibble is 0xf takes one more byte to form an extended
			// two-byte code. EncodeType writes such codes back with AppendUInt16 because they are
			// larger than 0xFF.
			typeCode = (((n & 0xf) == 0xf) ? (n << 8) + (c.ReadByte() & 0xff) : n);
		}


/// <summary>
/// Deserializes the data of AMQP type from the specified serialization object.
/// </summary>
/// <param name="c">
/// The serialization object.
/// </param>
/// <exception cref="PgpException">
/// Failed when the deserialization handler encounters unrecognized serialization objects
/// during deserialization.
/// </exception>
		private void ReadContent(ByteBuffer4 c) {
			var n = Condition();
			// Condition() has already folded the low nibble away, so every code from 0x40 through
			// 0xbf lands here. That covers the fixed-width widths 0x40 to 0x90 and both
			// variable-width widths 0xa0 and 0xb0. Maps (0xc1, 0xd1) fold to 0xc0 and 0xd0, so
			// they are read as lists.
			if (n >= TypeNull && n <= TypeBinary32) { // for one unit width
				ReadPrimitive(c);
			} else if (n == TypeList8 || n == TypeList32) { // for one unit unfixed width
				ReadCompound(c);
			} else if (n == TypeArray8 || n == TypeArray32) {
				ReadArray(c);
			} else {
				throw new PgpException(604, "Malformed data");
			}
		}


/// <summary>
/// Deserializes the list or map type data from the specified serialization object.
/// </summary>
/// <param name="c">
/// The serialization object.
/// </param>
/// <exception cref="PgpException">
/// Failed when the deserialization handler encounters unrecognized serialization objects
/// during deserialization.
/// </exception>
		private void ReadCompound(ByteBuffer4 c) {
			var n = Condition();
			int s = 0;
			int o = 0;
			elements = new ObjectList();
			if (n == TypeList8) {
				s = c.ReadByte() & 0xff;
				o = c.ReadByte() & 0xff;
				// The size field counts the count field too. Subtracting the count width (1 or 4)
				// leaves the number of bytes the elements take, and the position check at the end
				// relies on that.
				s--;
			} else if (n == TypeList32) {
				s = c.ReadInt32();
				o = c.ReadInt32();
				s -= 4;
			} else {
				throw new PgpException(604, "Malformed data.");
			}
			// This is checked before any element is read, so a size that points past the buffer
			// fails at once rather than partway through.
			CheckLength(c, s);
			// Each element needs at least one byte, so a count larger than the remaining size
			// cannot be valid. Rejecting it stops a forged count from driving a long loop.
			if (o < 0 || o > s) {
				throw new PgpException(604, "Malformed data.");
			}
			var current = c.GetPosition();
			for (int i = 0; i < o; i++) {
				var cac = new AmqpValue();
				cac.Deserialize(c);
				elements.Add(cac);
			}
			// The elements must consume exactly the declared size. A mismatch means the size field
			// or the element encodings are wrong.
			if (c.GetPosition() - current != s) {
				throw new PgpException(604, "Malformed data.");
			}
		}


		/// <summary>
/// Deserializes the AMQP type data values from the specified serialization object.
/// </summary>
/// <param name="c">
/// The serialization object.
/// </param>
/// <exception cref="PgpException">
/// Failed when the deserialization handler encounters unrecognized serialization objects
/// during deserialization.
/// </exception>
		private void ReadPrimitive(ByteBuffer4 c) {
			switch (Condition()) {
				case TypeNull:
					content = null;
					break;
				case 0x50:
					content = c.ReadBytes(1);
					break;
				case 0x60:
					content = c.ReadBytes(2);
					break;
				case 0x70:
					content = c.ReadBytes(4);
					break;
				case 0x80:
					content = c.ReadBytes(8);
					break;
				case 0x90:
					content = c.ReadBytes(16);
					break;
				case 0xa0: {
					var len = c.ReadByte() & 0xff;
					CheckLength(c, len);
					content = c.ReadBytes(len);
					break;
				}
				case 0xb0: {
					// The 32-bit length can be negative or too large. CheckLength rejects both
					// before any allocation.
					var len = c.ReadInt32();
					CheckLength(c, len);
					content = c.ReadBytes(len);
					break;
				}
				default:
					throw new PgpException(604, "Malformed data.");
			}
		}


		/// <summary>
/// Deserializes the array type data from the specified serialization object.
/// </summary>
/// <param name="c">
/// The serialization object.
/// </param>
/// <exception cref="PgpException">
/// Failed when the deserialization handler encounters unrecognized serialization objects
/// during deserialization.
/// </exception>
		private void ReadArray(ByteBuffer4 c) {
			var n = Condition();
			int s = 0;
			int o = 0;
			elements = new ObjectList();
			if (n == TypeArray8) {
				s = c.ReadByte() & 0xff;
				o = c.ReadByte() & 0xff;
				s--;
			} else if (n == TypeArray32) {
				s = c.ReadInt32();
				o = c.ReadInt32();
				s -= 4;
			} else {
				throw new PgpException(604, "Malformed data.");
			}
			CheckLength(c, s);
			var current = c.GetPosition();
			var top = new AmqpValue();
			// An array carries a single shared constructor, with its optional descriptor, before
			// the element bodies. Each element then reads only its content using that type.
			top.ReadType(c);
			// A null element type takes zero bytes per element, so the count cannot be bounded by
			// the size in that case.
			if (o < 0 || (top.Condition() != TypeNull && o > s)) {
				throw new PgpException(604, "Malformed data.");
			}
			for (int i = 0; i < o; i++) {
				var cac = new AmqpValue();
				cac.SetType(top.MaxMessageSize());
				cac.SetDescriptor(top.Source());
				cac.ReadContent(c);
				elements.Add(cac);
			}
			// The size includes the shared constructor bytes, because current was taken before
			// ReadType.
			if ((c.GetPosition() - current) != s) {
				throw new PgpException(604, "Malformed data.");
			}
		}


		/// <summary>
/// Serializes the type, with its descriptor if there is one.
/// </summary>
/// <returns>
/// The serialization result.
/// </returns>
		private byte[] EncodeType() {
			var tos = new ByteBuffer4(); // output
			if (descriptor != null) {
				// A zero byte ahead of the descriptor bytes is what ReadType checks for to
				// recognise a described value.
				tos.AppendByteInt(0); // the user-define type is tagged by Uint 0.
				tos.AppendBytes(descriptor.NextIncomingId());
			}
			// Codes above 0xFF are the extended two-byte form built by ReadType and need both
			// bytes written back.
			if (typeCode > 0xFF) {
				tos.AppendUInt16(typeCode);
			} else {
				tos.AppendByteInt(typeCode & 0xff);
			}
			return tos.ToArray();
		}


		/// <summary>
/// Serializes the data of the value.
/// </summary>
/// <returns>
/// The serialization result.
/// </returns>
/// <exception cref="PgpException">
/// Failed when the type of the value is not recognized.
/// </exception>
		private byte[] EncodeContent() {
			var n = Condition();
			if (n >= TypeNull && n <= TypeBinary32) { // for one unit width
				return EncodePrimitive();
			}
			if (n == TypeList8 || n == TypeList32) { // for one unit unfixed width
				return EncodeCompound();
			}
			if (n == TypeArray8 || n == TypeArray32) {
				return EncodeArray();
			}
			throw new PgpException(604, "Malformed data");
		}


		/// <summary>
/// Serializes the single unit data of the value.
/// </summary>
/// <returns>
/// The serialization result.
/// </returns>
/// <exception cref="PgpException">
/// Failed when the type of the value is not recognized.
/// </exception>
		private byte[] EncodePrimitive() {
			var n = Condition();
			// Null carries no body, so NextIncomingId emits only the constructor byte.
			if (n == TypeNull) {
				return null;
			}
			// Every fixed-width category, 0x50 through 0x90 (144), stores its bytes with no length
			// prefix. The caller must have set content to exactly the width the category implies,
			// or the reader will misalign.
			if (n > TypeNull && n <= 144) {
				return content;
			}
			if (n == 0xa0 || n == TypeBinary32) {
				var tos = new ByteBuffer4();
				// The length prefix is one byte for 0xa0 and four bytes for 0xb0. The 0xa0 form
				// therefore only holds lengths up to 255.
				tos.AppendBytes(ToBytes(content.Length, (n == 0xa0) ? 1 : 4));
				tos.AppendBytes(content);
				return tos.ToArray();
			}
			throw new PgpException(604, "Malformed data");
		}


		/// <summary>
/// Serializes the list or map data of the value.
/// </summary>
/// <returns>
/// The serialization result.
/// </returns>
/// <exception cref="PgpException">
/// Failed when the value is not a list or a map.
/// </exception>
		private byte[] EncodeCompound() {
			if (Info()) {
				var counterTos = new ByteBuffer4();
				var tos = new ByteBuffer4();
				for (var i = 0; i < HasInfo(); i++) {
					var at = (AmqpValue) elements.Get(i);
					if (at == null) {
						// A null slot left by SetElement padding is encoded as the single null
						// constructor byte.
						tos.AppendByteInt(TypeNull);
					} else {
						tos.AppendBytes(at.NextIncomingId());
					}
				}
				// The short form is chosen only when both the byte size plus the count byte and
				// the element count fit in one byte. Example: 10 bytes of elements with 3 items
				// gives header 0x0b 0x03.
				if (tos.GetLength() < 0xff && HasInfo() <= 0xff) {
					// The size written includes the count field width (1 here, 4 below), matching
					// the subtraction done in ReadCompound.
					typeCode = (typeCode & 0x0f) | TypeList8;
					counterTos.AppendByteInt(tos.GetLength() + 1);
					counterTos.AppendByteInt(HasInfo());
					counterTos.AppendBytes(tos.ToArray());
				} else {
					typeCode = (typeCode & 0x0f) | TypeList32;
					counterTos.AppendInt32(tos.GetLength() + 4);
					counterTos.AppendInt32(HasInfo());
					counterTos.AppendBytes(tos.ToArray());
				}
				return counterTos.ToArray();
			}
			throw new PgpException(604, "Malformed data");
		}


		/// <summary>
/// Serializes the array data of the value.
/// </summary>
/// <returns>
/// The serialization result.
/// </returns>
/// <exception cref="PgpException">
/// Failed when the value is not an array.
/// </exception>
		private byte[] EncodeArray() {
			if (Description()) {
				var counterTos = new ByteBuffer4();
				var tos = new ByteBuffer4();
				// The first element supplies the shared constructor for the whole array. An empty
				// array uses the null constructor, and elements of differing types would be encoded
				// under the first element's type.
				var unified = HasInfo() > 0 ? (AmqpValue) elements.Get(0) : CreateNull();
				var shared = unified.EncodeType();
				var n = unified.MaxMessageSize();
				// True, false, uint zero and ulong zero hold their value in the code, which an array
				// shares, so the array takes the sized code and each element gets a body.
				if (n == TypeTrue || n == TypeFalse || n == TypeUintZero || n == TypeUlongZero) {
					shared[shared.Length - 1] = (byte) (n == TypeUintZero ? TypeUint : n == TypeUlongZero ? TypeUlong : TypeBoolean);
				}
				tos.AppendBytes(shared);
				for (var i = 0; i < HasInfo(); i++) {
					var at = ((AmqpValue) elements.Get(i)).EncodeContent();
					if (at == null) {
						// Null takes no room in the body, as ReadArray expects.
						var m = ((AmqpValue) elements.Get(i)).MaxMessageSize();
						at = m == TypeTrue ? new byte[]{1} : m == TypeFalse ? new byte[]{0} : m == TypeUintZero ? new byte[4] : m == TypeUlongZero ? new byte[8] : new byte[0];
					}
					tos.AppendBytes(at);
				}
				// The same one-byte versus four-byte header rule applies as for lists, with the
				// size counting the shared constructor bytes too.
				if (tos.GetLength() < 0xff && HasInfo() <= 0xff) {
					typeCode = TypeArray8;
					counterTos.AppendByteInt(tos.GetLength() + 1);
					counterTos.AppendByteInt(HasInfo());
					counterTos.AppendBytes(tos.ToArray());
				} else {
					typeCode = TypeArray32;
					counterTos.AppendInt32(tos.GetLength() + 4);
					counterTos.AppendInt32(HasInfo());
					counterTos.AppendBytes(tos.ToArray());
				}
				return counterTos.ToArray();
			}
			throw new PgpException(604, "Malformed data");
		}


		//============================================== helper ============================================//

/// <summary>
/// Transforms long value into byte array.
/// </summary>
/// <param name="c">
/// The value to be transformed
/// </param>
/// <param name="i">
/// The length of return byte array.
/// </param>
/// <returns>
/// Return the buffer value;
/// </returns>
		private static byte[] ToBytes(long c, int i) {
			return StringHelper.ToBigEndian(c, i);
		}


		/// <summary>
/// Checks that a length read from the serialization object fits in its remaining data.
/// </summary>
/// <param name="c">
/// The serialization object.
/// </param>
/// <param name="n">
/// The length to check.
/// </param>
		private static void CheckLength(ByteBuffer4 c, long n) {
			if (n < 0 || n > (long) c.GetLength() - (long) c.GetPosition()) {
				throw new PgpException(604, "Malformed data.");
			}
		}


/// <summary>
/// Transforms float value into big-endian bytes.
/// </summary>
/// <param name="c">
/// The float value to be transformed.
/// </param>
/// <returns>
/// Return the bytes of float value.
/// </returns>
		private static byte[] FloatToBytes(float c) {
			var bytes = System.BitConverter.GetBytes(c);
			if (System.BitConverter.IsLittleEndian) {
			    System.Array.Reverse(bytes);
			}
			return bytes;
		}


		/// <summary>
/// Transforms double value into big-endian bytes.
/// </summary>
/// <param name="c">
/// The double value to be transformed.
/// </param>
/// <returns>
/// Return the bytes of double value.
/// </returns>
		private static byte[] DoubleToBytes(double c) {
			byte[] bytes = BitConverter.GetBytes(c);
			if (BitConverter.IsLittleEndian) {
				System.Array.Reverse(bytes);
			}
			return bytes;
		}


		/// <summary>
/// Transforms big-endian bytes into float value.
/// </summary>
/// <param name="c">
/// The bytes to be transformed.
/// </param>
/// <returns>
/// The float value of the bytes.
/// </returns>
		private static float BytesToFloat(byte[] c) {
			if (c == null || c.Length != 4) {
				throw new PgpException(202, "The byte array cannot be converted to float.");
			}
			// The bytes are reversed on a copy, so the stored content keeps its big-endian order.
			var bytes = StringHelper.Copy(c);
			if (System.BitConverter.IsLittleEndian) {
			    System.Array.Reverse(bytes);
			}
			return BitConverter.ToSingle(bytes, 0);
		}


		/// <summary>
/// Transforms big-endian bytes into double value.
/// </summary>
/// <param name="c">
/// The bytes to be transformed.
/// </param>
/// <returns>
/// Return the double of the bytes.
/// </returns>
		private static double BytesToDouble(byte[] c) {
			if (c == null || c.Length != 8) {
			    throw new PgpException(202, "The byte array cannot be converted to float.");
			}
			var tds = StringHelper.Copy(c);
			if (System.BitConverter.IsLittleEndian) {
			    System.Array.Reverse(tds);
			}
			return System.BitConverter.ToDouble(tds, 0);
		}


		/// <summary>
/// Transforms char value into UTF-32 bytes.
/// </summary>
/// <param name="c">
/// The char value to be transformed.
/// </param>
/// <returns>
/// Return bytes of char.
/// </returns>
		private static byte[] CharToBytes(char c) {
			try {
				// UTF-32 gives four bytes per char. A lone surrogate cannot be encoded on its own.
				return new System.Text.UTF32Encoding(true, false).GetBytes(new[]{c});
			} catch (Exception e) {
				throw new PgpException(e);
			}
		}


		/// <summary>
/// Transforms UTF-32 bytes into char value.
/// </summary>
/// <param name="c">
/// The bytes to be transformed.
/// </param>
/// <returns>
/// Return char value of the bytes.
/// </returns>
		private static char BytesToChar(byte[] c) {
			try {
			    // Only the first decoded char is returned.
			    return new System.Text.UTF32Encoding(true, false).GetString(c)[0];
			} catch (Exception e) {
				throw new PgpException(e);
			}
		}
		public AmqpValue Copy() {
			AmqpValue copy = new AmqpValue();
			copy.CopyFrom(this);
			return copy;
		}
	}
}
