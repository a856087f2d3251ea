/*
 * Models one message as typed sections: header, annotations, properties, application properties, a
 * body and a footer. It either builds an outgoing message through the setters or rebuilds an
 * incoming one from received frames. sR concatenates the frame payloads and sorts each decoded
 * section by its descriptor into the matching field. For outgoing messages, Encode serializes the
 * header, properties and body once, and h hands the cached bytes out in chunks while advancing
 * readOffset. The body is kept as a descriptor-wrapped value whose kind is tracked in valueType:
 * sh renders it as text, and Ao parses text back into it. editLock, set through AX, makes every
 * content setter throw.
 */
using System;
using System.Globalization;

namespace talvoria
{
	internal sealed class RxQ : RBk
	{
		/// <summary>
		/// sR dispatches on these descriptor codes. DescriptorValue, DescriptorData and
		/// DescriptorSequence all end up in body.
		/// </summary>
		private const long DescriptorHeader = 112L;

		private const long DescriptorDeliveryAnnotations = 113L;

		private const long DescriptorMessageAnnotations = 114L;

		private const long DescriptorProperties = 115L;

		private const long DescriptorApplicationProperties = 116L;

		private const long DescriptorData = 117L;

		private const long DescriptorSequence = 118L;

		private const long DescriptorValue = 119L;

		private const long DescriptorFooter = 120L;

		/// <summary>
		/// BuildCompositeJson compares with these kind numbers and passes them to iVe.J, written
		/// there as literals.
		/// </summary>
		private const int JsonString = 2;

		private const int JsonNumber = 3;

		private const int JsonBoolean = 4;

		private const int JsonNull = 5;

		private const int JsonRaw = 6;

		/// <summary>
		/// valueType holds one of these. AI accepts exactly 0..19, and sh and Ao switch on the same
		/// numbers.
		/// </summary>
		private const int TypeNull = 0;

		private const int TypeBoolean = 1;

		private const int TypeUByte = 2;

		private const int TypeUShort = 3;

		private const int TypeUInt = 4;

		private const int TypeULong = 5;

		private const int TypeByte = 6;

		private const int TypeShort = 7;

		private const int TypeInt = 8;

		private const int TypeLong = 9;

		private const int TypeFloat = 10;

		private const int TypeDouble = 11;

		private const int TypeDecimal = 12;

		private const int TypeChar = 13;

		private const int TypeTimestamp = 14;

		private const int TypeUuid = 15;

		private const int TypeBinary = 16;

		private const int TypeString = 17;

		private const int TypeSymbol = 18;

		private const int TypeComposite = 19;

		private string messageTag;

		/// <summary>
		/// Cache filled by sQ on first use. readOffset counts how many of its bytes h has already
		/// copied out.
		/// </summary>
		private byte[] encoded;

		private int readOffset;

		private RVY component;

		private RxY session;

		private RxA link;

		private int deliveryNumber;

		private RxD header;

		private Rxj deliveryAnnotations;

		private Rxj messageAnnotations;

		private Rxl properties;

		private Rxj applicationProperties;

		private Rxj body;

		private Rxj footer;

		/// <summary>
		/// Received frames in arrival order. sR reads their payloads in index order.
		/// </summary>
		private RCi frames = new RCi();

		private bool settled = true;

		private bool complete;

		private long sequence;

		private int valueType;

		/// <summary>
		/// 0 leaves the message editable. 1 and 2 make EnsureEditable throw with the outgoing or
		/// incoming text.
		/// </summary>
		private int editLock;

		/// <summary>
		/// Every property getter returns 0 or "" when there is no properties section, and reading
		/// never creates one.
		/// </summary>
		public long s()
		{
			if (properties != null)
			{
				return properties.s();
			}
			return 0L;
		}

		public string h()
		{
			if (properties != null)
			{
				return properties.c();
			}
			return "";
		}

		public string p()
		{
			if (properties != null)
			{
				return properties.K();
			}
			return "";
		}

		public string e()
		{
			if (properties != null)
			{
				return properties.g();
			}
			return "";
		}

		public long f()
		{
			if (properties != null)
			{
				return properties.f();
			}
			return 0L;
		}

		public string D()
		{
			if (properties != null)
			{
				return properties.o();
			}
			return "";
		}

		public string J()
		{
			return messageTag;
		}

		/// <summary>
		/// Passes the sn() flag, so the result depends on the component's setting.
		/// </summary>
		public string B()
		{
			if (properties != null)
			{
				return properties.M(sn());
			}
			return "";
		}

		public string n()
		{
			if (properties != null)
			{
				return properties.n();
			}
			return "";
		}

		public string M()
		{
			if (properties != null)
			{
				return properties.M();
			}
			return "";
		}

		public string a()
		{
			if (properties != null)
			{
				return properties.h();
			}
			return "";
		}

		public string I()
		{
			if (properties != null)
			{
				return properties.T();
			}
			return "";
		}

		public string T()
		{
			if (properties != null)
			{
				return properties.z();
			}
			return "";
		}

		public long R()
		{
			if (header != null)
			{
				return header.w();
			}
			return 0L;
		}

		public bool X()
		{
			if (header != null)
			{
				return header.I();
			}
			return false;
		}

		public bool U()
		{
			if (header != null)
			{
				return header.Y();
			}
			return false;
		}

		public long o()
		{
			if (properties != null)
			{
				return properties.a();
			}
			return 0L;
		}

		/// <summary>
		/// Returns -1 without a header, while sW below defaults to 4.
		/// </summary>
		public long K()
		{
			if (header != null)
			{
				return header.p();
			}
			return -1L;
		}

		public int sW()
		{
			if (header != null)
			{
				return header.g();
			}
			return 4;
		}

		public bool ss()
		{
			return settled;
		}

		/// <summary>
		/// Each setter calls EnsureEditable before creating the section lazily, so a locked message
		/// throws without gaining an empty section.
		/// </summary>
		public void f(long value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.I(value);
		}

		public void X(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.K(value);
		}

		public void c(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.n(value);
		}

		public void o(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.R(value);
		}

		public void I(long value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.o(value);
		}

		public void U(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.f(value);
		}

		public void D(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.D(value);
		}

		public void L(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.v(value);
		}

		public void J(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.z(value);
		}

		public void q(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.B(value);
		}

		public void h(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.e(value);
		}

		public void s(string value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.L(value);
		}

		public void w(long value)
		{
			EnsureEditable();
			if (properties == null)
			{
				properties = new Rxl();
			}
			properties.w(value);
		}

		/// <summary>
		/// Header setters follow the same lock-then-create order as the property setters.
		/// </summary>
		public void Y(long value)
		{
			EnsureEditable();
			if (header == null)
			{
				header = new RxD();
			}
			header.h(value);
		}

		public void R(bool value)
		{
			EnsureEditable();
			if (header == null)
			{
				header = new RxD();
			}
			header.v(value);
		}

		public void v(bool value)
		{
			EnsureEditable();
			if (header == null)
			{
				header = new RxD();
			}
			header.K(value);
		}

		public void M(long value)
		{
			EnsureEditable();
			if (header == null)
			{
				header = new RxD();
			}
			header.p(value);
		}

		public void z(int value)
		{
			EnsureEditable();
			if (header == null)
			{
				header = new RxD();
			}
			header.B(value);
		}

		/// <summary>
		/// Settled state and the edit lock are not guarded, so they can change on a locked message.
		/// </summary>
		public void Af(bool value)
		{
			settled = value;
		}

		public void AX(int value)
		{
			editLock = value;
		}

		/// <summary>
		/// Picks a decoding for a binary body. It uses the charset named in the content type (the
		/// value p() returns) when there is one, and otherwise the component's default. Needs
		/// component to be set, because component.yh() is always called.
		/// </summary>
		private string DecodeBinary(byte[] data)
		{
			string charset = "";
			if (component.yh())
			{
				bool fromContentType = false;
				if (!RHz.Lx(p()))
				{
					string contentType = p().ToLower(CultureInfo.InvariantCulture);
					// Only "utf-8" and "iso-8859" are recognized. For any other charset, FG is
					// called and charset stays as it was, so decoding falls through to Hg.
					if (contentType.Contains("charset"))
					{
						fromContentType = true;
						if (contentType.Contains("utf-8"))
						{
							charset = "utf8";
						}
						else if (contentType.Contains("iso-8859"))
						{
							charset = "8bit";
						}
						else
						{
							component.FG(202, "Unsupported charset in the Content-Type: " + p());
						}
					}
				}
				// Used when there is no content type or it names no charset.
				if (!fromContentType)
				{
					charset = component.yv().ToLower(CultureInfo.InvariantCulture);
				}
			}
			if (RHz.It("utf8", charset))
			{
				return RHz.HN(data);
			}
			if (RHz.It("8bit", charset))
			{
				return RHz.HD(data);
			}
			return RHz.Hg(data);
		}

		/// <summary>
		/// Renders the body as text according to valueType. Returns "" with no body or with
		/// TypeNull.
		/// </summary>
		public string sh()
		{
			if (body == null)
			{
				return "";
			}
			switch (valueType)
			{
				case 0:
					return "";
				case 1:
				{
					if (!body.c())
					{
						return "false";
					}
					return "true";
				}
				case 2:
				{
					return body.B().ToString() ?? "";
				}
				case 3:
				{
					return body.Sa().ToString() ?? "";
				}
				case 4:
				{
					return body.SS().ToString() ?? "";
				}
				case 5:
				{
					// Casting to ulong prints the unsigned value. For example, a stored -1 prints
					// as 18446744073709551615.
					return ((ulong)body.Sy()).ToString() ?? "";
				}
				case 6:
				{
					return body.Sd().ToString() ?? "";
				}
				case 7:
				{
					return body.Sp().ToString() ?? "";
				}
				case 8:
				{
					return body.ST().ToString() ?? "";
				}
				case 9:
				{
					return body.SJ().ToString() ?? "";
				}
				case 10:
				{
					return body.SL().ToString() ?? "";
				}
				case 11:
				{
					return body.Su().ToString() ?? "";
				}
				case 12:
				{
					return RHz.Hg(body.SF());
				}
				case 13:
				{
					return body.SG().ToString() ?? "";
				}
				case 14:
				{
					return body.Sn().ToString() ?? "";
				}
				case 15:
				{
					return body.SE();
				}
				case 16:
				{
					return DecodeBinary(body.Sw());
				}
				case 17:
				{
					return body.SQ();
				}
				case 18:
				{
					return body.Sh();
				}
				case 19:
				{
					// A composite body comes back as its JSON with the outer descriptor removed.
					return se();
				}
			}
			// Reached only when valueType is outside 0..19.
			throw new RBi(202, "Invalid value type.");
		}

		/// <summary>
		/// Parses text into a body of the current valueType, so AI must be called first. Narrow
		/// integer types keep only their low bits, and every non-composite value is wrapped under
		/// DescriptorValue.
		/// </summary>
		public void Ao(string value)
		{
			EnsureEditable();
			int type = valueType;
			switch (type)
			{
				case 0:
				{
					body = this.WrapAsValue(Rxj.Si());
					break;
				}
				case 1:
				{
					bool flag = ParseBool(value);
					body = this.WrapAsValue(Rxj.J(flag));
					break;
				}
				case 2:
				{
					// Out-of-range input wraps. For example, "300" & 255 gives 44.
					int ubyteValue = (int)(RHz.Hw(value) & 255);
					body = this.WrapAsValue(Rxj.w(ubyteValue));
					break;
				}
				case 3:
				{
					int ushortValue = (int)(RHz.Hw(value) & 65535);
					body = this.WrapAsValue(Rxj.I(ushortValue));
					break;
				}
				case 4:
				{
					long uintValue = RHz.Hw(value) & 0xffffffffL;
					body = this.WrapAsValue(Rxj.B(uintValue));
					break;
				}
				case 5:
				{
					// An unsigned value is stored in a long. "18446744073709551615" becomes -1,
					// and sh prints it back unsigned.
					long ulongValue = ParseULong(value);
					body = this.WrapAsValue(Rxj.T(ulongValue));
					break;
				}
				case 6:
				{
					byte byteValue = (byte)(RHz.Hw(value) & 255);
					body = this.WrapAsValue(Rxj.M(byteValue));
					break;
				}
				case 7:
				{
					// The mask keeps 16 bits, and the cast makes them signed. For example, "40000"
					// becomes -25536.
					short shortValue = (short)(RHz.Hw(value) & 65535);
					body = this.WrapAsValue(Rxj.a(shortValue));
					break;
				}
				case 8:
				{
					int intValue = (int)(RHz.Hw(value) & 4294967295L);
					body = this.WrapAsValue(Rxj.c(intValue));
					break;
				}
				case 9:
				{
					long longValue = RHz.Hw(value);
					body = this.WrapAsValue(Rxj.z(longValue));
					break;
				}
				case 10:
				{
					// float.Parse, double.Parse and bool.Parse use the current culture and throw
					// FormatException on bad text.
					body = this.WrapAsValue(Rxj.nx(this.ParseFloat(value)));
					break;
				}
				case 11:
				{
					body = this.WrapAsValue(Rxj.nn(ParseDouble(value)));
					break;
				}
				case 12:
				{
					byte[] decimalBytes = RHz.HC(value);
					body = this.WrapAsValue(Rxj.nk(decimalBytes));
					break;
				}
				case 13:
				{
					// Takes only the first character. An empty string throws
					// IndexOutOfRangeException.
					char charValue = value[0];
					body = this.WrapAsValue(Rxj.nd(charValue));
					break;
				}
				case 14:
				{
					long timestamp = RHz.Hw(value);
					body = this.WrapAsValue(Rxj.nH(timestamp));
					break;
				}
				case 15:
				{
					body = this.WrapAsValue(Rxj.nG(value));
					break;
				}
				case 16:
				{
					byte[] binaryBytes = RHz.HC(value);
					body = this.WrapAsValue(Rxj.ns(binaryBytes));
					break;
				}
				case 17:
				{
					body = this.WrapAsValue(Rxj.nE(value));
					break;
				}
				case 18:
				{
					body = this.WrapAsValue(Rxj.nq(value));
					break;
				}
				case 19:
				{
					// AU replaces the body without its own EnsureEditable check, so this path
					// relies on the check above.
					this.AU(value);
					break;
				}
				default:
					throw new RBi(202, "Invalid value type.");
			}
		}

		public int sp()
		{
			return valueType;
		}

		/// <summary>
		/// Changes only the kind. The existing body is not converted.
		/// </summary>
		public void AI(int type)
		{
			if (type < 0 || type > 19)
			{
				throw new RBi(202, "Invalid value type.");
			}
			valueType = type;
		}

		/// <summary>
		/// Needs a non-null body. sh guards this, but direct callers must also check.
		/// </summary>
		public string se()
		{
			return StripDescriptor(body.nV(sn()));
		}

		/// <summary>
		/// Always replaces body, after wrapping the JSON in a descriptor through
		/// BuildCompositeJson.
		/// </summary>
		public void AU(string json)
		{
			body = new Rxj();
			json = BuildCompositeJson(json);
			body.nB(json);
		}

		public RxQ()
		{
			sM();
		}

		public RVY sf()
		{
			return component;
		}

		public RxY sD()
		{
			return session;
		}

		public RxA sl()
		{
			return link;
		}

		public int sV()
		{
			return deliveryNumber;
		}

		public void AD(RVY value)
		{
			component = value;
		}

		public void AL(RxY value)
		{
			session = value;
		}

		public void AJ(RxA value)
		{
			link = value;
		}

		public void Aq(int value)
		{
			deliveryNumber = value;
		}

		/// <summary>
		/// The stored element is cast to RVB, so anything else added to frames would throw here.
		/// </summary>
		public RVB Ah(int index)
		{
			return (RVB)frames.s(index);
		}

		public void As(RVB frame)
		{
			frames.Add(frame);
		}

		public int sJ()
		{
			return frames.T();
		}

		public void Aw(bool value)
		{
			complete = value;
		}

		public bool sy()
		{
			return complete;
		}

		public long sB()
		{
			return sequence;
		}

		public void AY(long value)
		{
			sequence = value;
		}

		/// <summary>
		/// Without a component, the flag defaults to true.
		/// </summary>
		public bool sn()
		{
			if (component != null)
			{
				return component.yT();
			}
			return true;
		}

		/// <summary>
		/// Header and properties are rebuilt with nu, and body goes through ya(). frames is taken
		/// from the other message by assignment. Annotations, application properties, footer, the
		/// encoded cache, readOffset and editLock keep their current values.
		/// </summary>
		public void AR(RxQ other)
		{
			messageTag = other.messageTag;
			if (other.header != null)
			{
				header = new RxD();
				header.nu(other.header);
			}
			if (other.properties != null)
			{
				properties = new Rxl();
				properties.nu(other.properties);
			}
			if (other.body != null)
			{
				body = other.body.ya();
			}
			settled = other.settled;
			component = other.component;
			session = other.session;
			link = other.link;
			deliveryNumber = other.deliveryNumber;
			frames = other.frames;
			complete = other.complete;
			sequence = other.sequence;
			valueType = other.valueType;
			settled = other.settled;
		}

		/// <summary>
		/// Also clears the encoded cache and readOffset, so the next sQ encodes again.
		/// </summary>
		public void sM()
		{
			header = null;
			deliveryAnnotations = null;
			messageAnnotations = null;
			properties = null;
			applicationProperties = null;
			body = null;
			footer = null;
			messageTag = "";
			encoded = null;
			readOffset = 0;
			session = null;
			link = null;
			deliveryNumber = 0;
			frames = new RCi();
			complete = false;
			sequence = 0L;
			valueType = 0;
			settled = true;
			editLock = 0;
			component = null;
		}

		/// <summary>
		/// Serializes header, properties and body in that order. Annotations and footer are not
		/// written.
		/// </summary>
		private byte[] Encode()
		{
			iTz buffer = new iTz();
			if (header != null)
			{
				buffer.Sa(header.Ei());
			}
			if (properties != null)
			{
				// For a non-binary body, clears the property that p() reads and the one set
				// through c(string) before encoding. This changes properties itself.
				if (valueType != TypeBinary)
				{
					properties.n(null);
					properties.K(null);
				}
				buffer.Sa(properties.Ei());
			}
			if (body != null)
			{
				buffer.Sa(body.Ei());
			}
			return buffer.K();
		}

		public int sI()
		{
			return readOffset;
		}

		/// <summary>
		/// Encodes only on the first call. Later edits are not reflected until sM clears the cache.
		/// </summary>
		public byte[] sQ()
		{
			if (encoded == null)
			{
				encoded = Encode();
			}
			return encoded;
		}

		public long sT()
		{
			return sQ().Length;
		}

		/// <summary>
		/// Bytes not yet copied out by h.
		/// </summary>
		public long sC()
		{
			return sT() - readOffset;
		}

		/// <summary>
		/// Copies up to count bytes from the cached encoding into the start of buffer. Returns -1
		/// once all bytes are consumed. For example, with 10 bytes, readOffset 6 and count 8, it
		/// copies 4 bytes and the next call returns -1.
		/// </summary>
		public int h(byte[] buffer, int count)
		{
			if (sC() <= 0)
			{
				return -1;
			}
			int length = (int)((sC() > count) ? count : sC());
			RBH.Y(encoded, readOffset, buffer, 0, length);
			readOffset += length;
			return length;
		}

		/// <summary>
		/// Joins the payloads of all frames into one buffer and then decodes sections until the
		/// buffer is empty. A later section of the same kind replaces an earlier one.
		/// </summary>
		public void sR()
		{
			iTz buffer = new iTz();
			for (int index = 0; index < sJ(); index++)
			{
				buffer.Sa(Ah(index).n());
			}
			buffer.T();
			while (buffer.X() > 0)
			{
				Rxj section = new Rxj();
				section.na(buffer);
				// The section's descriptor code decides which field receives it.
				long descriptor = section.K().Sy();
				if (descriptor == DescriptorHeader)
				{
					header = new RxD();
					header.nu(section);
				}
				else if (descriptor == 113)
				{
					deliveryAnnotations = section;
				}
				else if (descriptor == 114)
				{
					messageAnnotations = section;
				}
				else if (descriptor == 115)
				{
					properties = new Rxl();
					properties.nu(section);
				}
				else if (descriptor == 116)
				{
					applicationProperties = section;
				}
				else if (descriptor == 119 || descriptor == 117 || descriptor == 118)
				{
					// Every body form also sets valueType from the section's encoding, through
					// GetValueType.
					body = section;
					valueType = GetValueType(section);
				}
				else
				{
					// Any unlisted descriptor aborts the parse with error 601. Sections decoded
					// before it are kept.
					if (descriptor != 120)
					{
						throw new RBi(601, "Malformed data.");
					}
					footer = section;
				}
			}
		}

		public string sX()
		{
			if (applicationProperties == null)
			{
				return "";
			}
			// Returns "" when there is no application-properties section.
			return applicationProperties.nV(sn());
		}

		/// <summary>
		/// Builds a JSON object with one member per present section, under the fixed key names
		/// below, each rendered with the sn() flag.
		/// </summary>
		public string sG()
		{
			iVe json = new iVe(null, new object());
			json.Me();
			if (header != null)
			{
				json.J("header", header.nV(sn()), 6);
			}
			if (deliveryAnnotations != null)
			{
				json.J("delivery-annotation", deliveryAnnotations.nV(sn()), 6);
			}
			if (messageAnnotations != null)
			{
				json.J("message-annotation", messageAnnotations.nV(sn()), 6);
			}
			if (properties != null)
			{
				json.J("properties", properties.nV(sn()), 6);
			}
			if (applicationProperties != null)
			{
				json.J("application-properties", applicationProperties.nV(sn()), 6);
			}
			if (body != null)
			{
				json.J("application-data", body.nV(sn()), 6);
			}
			if (footer != null)
			{
				json.J("footer", footer.nV(sn()), 6);
			}
			json.MN();
			return json.J();
		}

		/// <summary>
		/// For JSON with a descriptor: if there is no type, returns the value member's content.
		/// Otherwise it cuts out the first occurrence of the descriptor text plus the comma after
		/// it. JSON without a descriptor is returned unchanged.
		/// </summary>
		private string StripDescriptor(string json)
		{
			iVe parser = new iVe(null, new object());
			parser.c(true);
			parser.K(json);
			parser.MD();
			if (parser.jV("/json/descriptor"))
			{
				if (!parser.jV("/json/type"))
				{
					parser.X("/json/value");
					return parser.MM();
				}
				parser.X("/json/descriptor");
				string descriptor = parser.MT();
				int position = json.IndexOf(descriptor + ",", StringComparison.Ordinal);
				return RHz.Nv(json, 0, position) + RHz.IM(json, position + descriptor.Length + 1);
			}
			return json;
		}

		/// <summary>
		/// Wraps caller JSON in a descriptor object. A typed input keeps its type and value, using
		/// DescriptorSequence for "list", DescriptorData for "binary" and DescriptorValue
		/// otherwise. Untyped input gets DescriptorValue.
		/// </summary>
		private string BuildCompositeJson(string json)
		{
			iVe parser = new iVe(null, new object());
			parser.M("ShowXTextForComplexElement=true");
			parser.c(true);
			parser.K(json);
			parser.MD();
			iVe writer = new iVe(null, new object());
			writer.Me();
			if (parser.jT("json/type"))
			{
				string type = parser.MM();
				if (type.Equals("list"))
				{
					WriteDescriptor(writer, 118L);
				}
				else if (type.Equals("binary"))
				{
					WriteDescriptor(writer, 117L);
				}
				else
				{
					WriteDescriptor(writer, 119L);
				}
				writer.J("type", type, 6);
				parser.X("/json/value");
				writer.J("value", parser.MM(), 6);
			}
			else
			{
				WriteDescriptor(writer, 119L);
				parser.X("/");
				// Only null (5), boolean (4) and string (2) roots are accepted untyped. Any other
				// kind throws "Invalid JSON."
				int kind = parser.X();
				switch (kind)
				{
					case 5:
					{
						WriteTypedValue(writer, "null", "null", 5);
						break;
					}
					case 4:
					{
						WriteTypedValue(writer, "boolean", json, 4);
						break;
					}
					case 2:
					{
						WriteTypedValue(writer, "string", json, 6);
						break;
					}
					default:
						throw new RBi(202, "Invalid JSON.");
				}
			}
			writer.MN();
			return writer.J();
		}

		/// <summary>
		/// Writes {type: "ulong", value: code} under "descriptor", passing kind 6, the JsonRaw
		/// value.
		/// </summary>
		private void WriteDescriptor(iVe writer, long code)
		{
			iVe descriptor = new iVe(null, new object());
			descriptor.Me();
			descriptor.J("type", "ulong", 2);
			descriptor.J("value", code.ToString() ?? "", 3);
			descriptor.MN();
			writer.J("descriptor", descriptor.J(), 6);
		}

		private void WriteTypedValue(iVe writer, string type, string value, int kind)
		{
			writer.J("type", type, 2);
			writer.J("value", value, kind);
		}

		/// <summary>
		/// editLock values other than 1 and 2 leave the message editable.
		/// </summary>
		private void EnsureEditable()
		{
			if (editLock == 1)
			{
				throw new RBi(605, "Outgoing messages cannot be edited.");
			}
			if (editLock == 2)
			{
				throw new RBi(605, "Incoming messages cannot be edited.");
			}
		}

		/// <summary>
		/// Builds a new section under DescriptorValue, copying the format from value.w() and the
		/// content from value.h().
		/// </summary>
		private Rxj WrapAsValue(Rxj value)
		{
			Rxj wrapped = new Rxj();
			wrapped.q(Rxj.T(119L));
			wrapped.L(value.w());
			wrapped.R(value.h());
			return wrapped;
		}

		private float ParseFloat(string text)
		{
			return float.Parse(text);
		}

		private double ParseDouble(string text)
		{
			return double.Parse(text);
		}

		private bool ParseBool(string text)
		{
			return bool.Parse(text);
		}

		/// <summary>
		/// Returns 0 when RHz.Lx(text) holds. Otherwise it parses as ulong and keeps the bits in a
		/// long, so large values turn negative.
		/// </summary>
		private long ParseULong(string text)
		{
			if (RHz.Lx(text))
			{
				return 0L;
			}
			return (long)ulong.Parse(text);
		}

		/// <summary>
		/// Maps the body section's w() code to a Type constant, with several codes sharing one
		/// type. Any code not listed counts as TypeComposite.
		/// </summary>
		private int GetValueType(Rxj section)
		{
			switch (section.w())
			{
				case 64:
				{
					return 0;
				}
				case 65:
				case 66:
				case 86:
				{
					return 1;
				}
				case 80:
				{
					return 2;
				}
				case 96:
				{
					return 3;
				}
				case 67:
				case 82:
				case 112:
				{
					return 4;
				}
				case 68:
				case 83:
				case 128:
				{
					return 5;
				}
				case 81:
				{
					return 6;
				}
				case 97:
				{
					return 7;
				}
				case 84:
				case 113:
				{
					return 8;
				}
				case 85:
				case 129:
				{
					return 9;
				}
				case 114:
				{
					return 10;
				}
				case 130:
				{
					return 11;
				}
				case 116:
				case 132:
				case 148:
				{
					return 12;
				}
				case 115:
				{
					return 13;
				}
				case 152:
				{
					return 15;
				}
				case 131:
				{
					return 14;
				}
				case 160:
				case 176:
				{
					return 16;
				}
				case 163:
				case 179:
				{
					return 18;
				}
				case 161:
				case 177:
				{
					return 17;
				}
			}
			return 19;
		}
	}
}
