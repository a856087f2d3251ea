using System.Globalization;

namespace talvoria
{
	internal sealed class iCC : RBk
	{
		private bool isSigned;

		/// <summary>
		/// Index into headerList used by M() and z(); it starts at 0.
		/// </summary>
		private int selectedHeader;

		private string notification = "";

		private string message = "";

		private string receivedMic = "";

		private string originalMessageId = "";

		private string headers = "";

		private byte[] body = RHC.V;

		private string tag = "";

		private string signatureProtocol = "";

		private RCi headerList = new RCi();

		public iCC()
		{
		}

		public iCC(string c, byte[] f)
			: this(c, f, true)
		{
		}

		/// <summary>
		/// j false skips the decoding step; empty c also skips it.
		/// </summary>
		internal iCC(string c, byte[] f, bool j)
		{
			if (j && !RHz.Lx(c))
			{
				RCi rawHeaders = new RCi();
				ifT.U(rawHeaders, c);
				iks header = ifT.p(rawHeaders, "Content-Encoding");
				if (header != null)
				{
					RCQ value = new RCQ();
					// If decoding fails, headers and body are kept as given and the header is not
					// removed.
					if (iHB.p(f, header.T(), value))
					{
						f = value.X();
						rawHeaders.kN(header);
						header = ifT.p(rawHeaders, "Content-Length");
						if (header != null)
						{
							// The length is updated to the decoded size, so a header of 1024
							// becomes 4096 when the body decodes to 4096 bytes.
							header.R(f.Length.ToString() ?? "");
						}
						c = ifT.D(rawHeaders);
					}
				}
			}
			headers = c;
			body = f;
			ixO parser = new ixO(null, new object());
			parser.xd(headers);
			parser.xi(body);
			parser.R();
			headers = parser.EK();
			headerList.Clear();
			headerList.p(parser.EQ());
			// The check is a case-insensitive substring search over the whole parsed header text.
			isSigned = headers.ToLower(CultureInfo.InvariantCulture).IndexOf("multipart/signed", System.StringComparison.Ordinal) != -1;
			if (isSigned)
			{
				signatureProtocol = "";
				RCi signedHeaders = new RCi();
				ifT.U(signedHeaders, headers);
				string text = ROG.T(signedHeaders, "Content-Type");
				// With no ';', IndexOf gives -1, so the start becomes 0 and the whole Content-Type
				// value is parsed as parameters.
				RCi parameters = iki.f(RHz.IM(text, text.IndexOf(";", System.StringComparison.Ordinal) + 1));
				for (int i = 0; i < parameters.T(); i++)
				{
					iki parameter = (iki)parameters.v(i);
					if (parameter.o("protocol"))
					{
						signatureProtocol = parameter.g();
					}
				}
				// Reparsing the first part makes the text and notification searches below run
				// inside the signed content.
				ixl signedPart = parser.xC(0);
				parser.xd(signedPart.v());
				parser.xi(signedPart.T());
				parser.R();
			}
			for (int textIndex = 0; textIndex < parser.EW().T(); textIndex++)
			{
				if (parser.xC(textIndex).J().ToLower(CultureInfo.InvariantCulture).StartsWith("text/", System.StringComparison.Ordinal))
				{
					message = RHz.HB(parser.xC(textIndex).T());
					break;
				}
			}
			for (int k = 0; k < parser.EW().T(); k++)
			{
				if (parser.xC(k).J().ToLower(CultureInfo.InvariantCulture).Equals("message/disposition-notification"))
				{
					notification = RHz.HB(parser.xC(k).T());
					break;
				}
			}
			RCi notificationFields = new RCi();
			ifT.U(notificationFields, notification);
			receivedMic = ROG.T(notificationFields, "Received-Content-MIC");
			string text2 = ROG.T(notificationFields, "Original-Message-ID");
			// num and num2 bound the slice taken from the Original-Message-ID value; a leading '<'
			// moves the start past it.
			int num = 0;
			int num2 = text2.Length;
			if (text2.StartsWith("<", System.StringComparison.Ordinal))
			{
				num++;
			}
			if (text2.StartsWith("<", System.StringComparison.Ordinal))
			{
				num2--;
			}
			originalMessageId = RHz.Nv(text2, num, num2);
		}

		/// <summary>
		/// isSigned stays false and originalMessageId and signatureProtocol stay empty, because
		/// nothing here parses the body.
		/// </summary>
		public iCC(string c, byte[] f, string j, string r, string t)
		{
			headers = c;
			body = f;
			notification = j;
			message = r;
			receivedMic = t;
			LoadHeaderList();
		}

		public string Y()
		{
			return headers;
		}

		public void T(string c)
		{
			headers = c;
		}

		public byte[] X()
		{
			return body;
		}

		public void h(byte[] c)
		{
			body = c;
		}

		public void B(byte[] c, int f, int j)
		{
			body = RHz.D(c, f, j);
		}

		public string D()
		{
			return notification;
		}

		public string s()
		{
			return message;
		}

		public string T()
		{
			return originalMessageId;
		}

		public string v()
		{
			return receivedMic;
		}

		public bool p()
		{
			return isSigned;
		}

		public string g()
		{
			return signatureProtocol;
		}

		public void n(string c)
		{
			tag = c;
		}

		public string q()
		{
			return tag;
		}

		public int h()
		{
			return headerList.T();
		}

		public int e()
		{
			return selectedHeader;
		}

		public void g(int c)
		{
			selectedHeader = c;
		}

		/// <summary>
		/// M() and z() return "" when selectedHeader is outside 0..h()-1.
		/// </summary>
		public string M()
		{
			if (selectedHeader >= 0 && selectedHeader < headerList.T())
			{
				return ((iks)headerList.s(selectedHeader)).U();
			}
			return "";
		}

		public string z()
		{
			if (selectedHeader >= 0 && selectedHeader < headerList.T())
			{
				return ((iks)headerList.s(selectedHeader)).T();
			}
			return "";
		}

		private void LoadHeaderList()
		{
			headerList.Clear();
			if (!RHz.Lx(headers))
			{
				ifT.U(headerList, headers);
			}
		}
	}
}
