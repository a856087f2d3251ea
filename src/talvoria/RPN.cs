using System;

namespace talvoria
{
	internal sealed class RPN : RCD
	{
		private int algorithm;
		private int position;
		private int count;
		private bool finished;
		private byte[] digest;
		private RCD inner; //Stream
		private iwP messageDigest; //IMessageDigest

		private string url = ""; //URL
		private string urn = ""; //URN
		private string headers = ""; //headers
		private string customData = ""; //customdata

		//buffers
		private byte[] buffer = new byte[65536];

		public RPN(RCD source, string headerText, int alg)
		{
			this.inner = source;
			algorithm = alg;
			this.InitDigest();
			// The header text is made to end with a blank line: "A: b" gains CRLF CRLF, "A: b\r\n"
			// gains one CRLF, and an empty string stays empty, so nothing is prepended.
			if (headerText.Length > 0 && !headerText.EndsWith("\r\n\r\n", System.StringComparison.Ordinal))
			{
				if (headerText.EndsWith("\r\n", System.StringComparison.Ordinal))
				{
					headerText += "\r\n";
				}
				else
				{
					headerText += "\r\n\r\n";
				}
			}
			// The header bytes are hashed before any source data, so the digest covers header and
			// body. count is set to their length, so the first reads are served from buffer before
			// the source is touched.
			byte[] data = RHz.Hf(headerText);
			this.UpdateDigest(data);
			RBH.Y(data, 0, this.buffer, 0, data.Length);
			this.count = data.Length;
		}
		public void o(string urlValue, string urnValue, string headerValues, string customDataValue)
		{
			this.url = urlValue;
			this.urn = urnValue;
			this.headers = headerValues;
			this.customData = customDataValue;
		}
		public byte[] a()
		{
			return digest;
		}
		public byte[] I()
		{
			if (this.digest != null)
			{
				return RHz.w(this.digest, false);
			}
			return null;
		}
		/// <summary>
		/// Returns the next byte as 0 to 255, or -1 once the source is exhausted. After end of data
		/// each call asks the source again through Fill, while the finished flag stops Finish from
		/// repeating its work.
		/// </summary>
		public override int tm()
		{
			//read method
			int value;
			if (this.position >= this.count)
			{
				this.Fill();
			}
			if (this.count <= 0)
			{
				return -1;
			}
			value = this.buffer[this.position++] & 0xFF;
			return value;
		}
		public override int kP(byte[] target)
		{
			return this.EF(target, 0, target.Length);
		}
		/// <summary>
		/// The first byte comes through tm so that end of data yields -1. The rest are copied from
		/// buffer in runs no longer than what is buffered, refilling as needed. A short count is
		/// returned when the source ends partway through the request.
		/// </summary>
		public override int EF(byte[] target, int offset, int length)
		{
			int first = this.tm();
			if (first == -1)
			{
				return -1;
			}
			target[offset] = unchecked((byte)first);
			int total = 1;
			while (total < length)
			{
				if (this.position >= this.count)
				{
					this.Fill();
				}
				if (this.count <= 0)
				{
					break;
				}
				int chunk = System.Math.Min(length - total, this.count - this.position);
				RBR.B(this.buffer, this.position, target, offset + total, chunk);
				total += chunk;
				this.position += chunk;
			}
			return total;
		}
		public override int tS()
		{
			return this.inner.tS();
		}
		public override void tG()
		{
			this.inner.tG();
		}
		/// <summary>
		/// A count of zero or less from the source is treated as end of data; otherwise only the
		/// freshly read bytes are hashed.
		/// </summary>
		private void Fill()
		{
			//read data.  If EOF, then write MIC info.
			this.count = this.inner.EF(this.buffer, 0, this.buffer.Length);
			this.position = 0;
			if (this.count <= 0)
			{
				this.Finish();
			}
			else
			{
				this.UpdateDigest(this.buffer, 0, this.count);
			}
		}
		/// <summary>
		/// Codes map as 1 sha1, 2 md5 (skipped when RHH.lak is set), 3 sha-224, 4 sha-256, 5
		/// sha-384 and 6 sha-512. Any other code leaves messageDigest null, so nothing is hashed,
		/// digest stays null and D returns an empty string.
		/// </summary>
		private void InitDigest()
		{
			try
			{
				if (algorithm == 2 && !RHH.lak)
				{
					this.messageDigest = new iwP("md5");
				}
				if (algorithm == 1)
				{
					this.messageDigest = new iwP("sha1");
				}
				if (algorithm == 4)
				{
					this.messageDigest = new iwP("sha-256");
				}
				if (algorithm == 5)
				{
					this.messageDigest = new iwP("sha-384");
				}
				if (algorithm == 6)
				{
					this.messageDigest = new iwP("sha-512");
				}
				if (algorithm == 3)
				{
					this.messageDigest = new iwP("sha-224");
				}
				if (messageDigest != null) { messageDigest.D(); }
			}
			catch (System.Exception e)
			{
				throw new RBi(ROY.y, "Unknown crypto error: " + RBi.U(e));
			}
		}
		private void UpdateDigest(byte[] data)
		{
			//update hash
			if (messageDigest != null) { messageDigest.L(data); }
		}
		private void UpdateDigest(byte[] data, int offset, int length)
		{
			//update hash
			if (messageDigest != null) { messageDigest.Y(data, offset, length); }
		}
		private void Finish()
		{
			// The flag makes digest capture and the post happen once, since Fill calls Finish on
			// every read at end of data.
			if (!this.finished)
			{
				this.finished = true;
				if (messageDigest != null) { this.digest = messageDigest.L(); }
				//the async process needs the MIC to build the MDN.  Leave a
				//forwarding address (URL,URN,headers ...) and start the process.
				if (!this.url.Equals(""))
				{
					RCU request = new RCU();
					request.bO("<AsyncMDNVerificationData>\n");
					request.bO("<OriginalContentMIC>" + this.D() + "</OriginalContentMIC>\n");
					//don't escape this part
					request.bO("<OriginalMDNOptions>" + this.urn + "</OriginalMDNOptions>\n");
					if (!RHz.Lx(this.customData))
					{
						request.bO("<CustomData>" + this.customData + "</CustomData>\n");
					}
					request.bO("</AsyncMDNVerificationData>\n");
					RBz connection = new RBz(this.url, this.headers);
					byte[] bytes = RHz.Hf(request.p());
					// Write failures are rethrown as RBi, while an IOException from closing the
					// writer is ignored so it cannot replace the outcome.
					RCB writer = null;
					try
					{
						writer = new RCB(connection);
						writer.EN(bytes, 0, bytes.Length);
					}
					catch (System.IO.IOException e)
					{
						throw new RBi(e, ROY.s, RBi.U(e));
					}
					finally
					{
						try
						{
							if (writer != null)
							{
								writer.tG();
							}
						}
						catch (System.IO.IOException) {}
					}
				}
			}
		}
		/// <summary>
		/// Builds the MIC as the text form of I's result followed by the algorithm name and CRLF,
		/// for example ", sha-256\r\n" for code 4. With no digest the result is empty.
		/// </summary>
		public string D()
		{
			string mic = "";
			if (digest != null)
			{
				mic += RHz.HB(this.I());
				if (algorithm == 2)
				{
					mic += ", md5\r\n";
				}
				else if (algorithm == 1)
				{
					mic += ", sha1\r\n";
				}
				else if (algorithm == 4)
				{
					mic += ", sha-256\r\n";
				}
				else if (algorithm == 5)
				{
					mic += ", sha-384\r\n";
				}
				else if (algorithm == 6)
				{
					mic += ", sha-512\r\n";
				}
				else if (algorithm == 3)
				{
					mic += ", sha-224\r\n";
				}
			}
			return mic;
		}
	}
}
