/*
 * Wraps an imU client for an iHB base. J writes a ".as3" work file holding the header text Jc
 * followed by the content stream from wQ(), then passes that file to the client. L retrieves a
 * remote file into a ".as3-mdn" work file and hands its bytes to On as an iCC. Work files are
 * named and prepared through glu, and settings not handled here go to the base or the client. Most
 * other members set the remote name with uH and forward to the client, and callbacks reach the
 * owner only when it is an RiO.
 */
using System;

namespace talvoria
{


	/// <summary>
	/// Sends AS3 messages
	/// </summary>
	internal sealed class iHz : iHB, iwA, iPP
	{

		/// <summary>
		/// Null until the constructor body assigns it, so overrides that may run earlier, such as
		/// kO, check for null.
		/// </summary>
		private imU client;
		/// <summary>
		/// Null unless the owner is an RiO; while it is null, each callback forwarder does nothing.
		/// </summary>
		private RiO listener;
		private bool noDisconnect = false;
		/// <summary>
		/// Turns on the size lookup and the progress callbacks in J; set through the
		/// CalculateProcessingPercentDone setting.
		/// </summary>
		private bool calculatePercentDone = false;
		/// <summary>
		/// When true, J connects after building the work file instead of before.
		/// </summary>
		private bool logonAfterProcessing = false;

		/// <summary>
		/// f(ikk.C) runs before the client exists. Client setup errors of any type are dropped, and
		/// ((iGH)this).C reaches the client through kO, the same call the Timeout setting uses.
		/// </summary>
		public iHz(object owner, object context) : base(new iBs(), context)
		{

			this.f(ikk.C);

			client = new imU(this, context);

			try
			{
				client.ux(2);
				client.Jm(3);
				kO(((iGH) this).C);
			}
			catch (System.Exception)
			{

			}

			if (owner is RiO)
			{
				listener = (RiO) owner;
			}
		}
		/// <summary>
		/// When setting.T() is true, a branch returns the current value as text; otherwise it
		/// stores the new value and returns an empty string. Both flag settings answer "True" or
		/// "False", because Convert.ToString(bool) gives the same text that the
		/// LogonAfterProcessing branch spells out. Unknown names go to client.QZ.
		/// </summary>
		protected internal override string QZ(RHB setting)
		{
			if (setting.w("LogFilename"))
			{
				if (setting.T())
				{
					return Ih();
				}
				qu(setting.w());
			}
			else if (setting.w("CalculateProcessingPercentDone"))
			{
				if (setting.T())
				{
					return Convert.ToString(calculatePercentDone);
				}
				calculatePercentDone = setting.U();
			}
			else if (setting.w("LogonAfterProcessing"))
			{
				if (setting.T())
				{
					if (logonAfterProcessing == false)
					{
						return "False";
					}
					else
					{
						return "True";
					}
				}
				logonAfterProcessing = setting.U();
			}
			else if (setting.w("Timeout"))
			{
				if (setting.T())
				{
					return Convert.ToString(client.tO());
				}
				client.kO(setting.D());
			}
			else if (setting.w("MaskSensitive"))
			{
				if (setting.T())
				{
					return Convert.ToString(client.Wi());
				}
				client.JK(setting.U());
			}
			else if (setting.w("LogOptions"))
			{
				return base.QZ(setting);
			}
			else if (setting.w("LogDebug"))
			{
				return base.QZ(setting);
			}
			else
			{
				return client.QZ(setting);
			}
			return "";
		}
		/// <summary>
		/// Sets the three header name fields before the base step runs.
		/// </summary>
		protected internal override void ri()
		{
			JJ = "AS3-From";
			JF = "AS3-To";
			JV = "AS3-Version";
			base.ri();
		}

		/// <summary>
		/// An empty name throws RBi 901. The method connects through client.R() only when
		/// client.Ay() is false.
		/// </summary>
		public void L(string remoteFile)
		{
			// Verify that we have a filename.
			if (remoteFile.Equals(""))
			{
				throw new RBi(901, "You must specify a filename.");
			}

			client.uH(remoteFile);

			if (!client.Ay())
			{
				client.R();
			}

			// If glu.L() is true, glu.M() runs; otherwise glu.c() runs unless glu.Y() is true.
			if (!glu.L())
			{
				if (!glu.Y())
				{
					glu.c();
				}
			}
			else
			{
				glu.M();
			}

			string a_MDNFileName = glu.g(".as3-mdn");

			// client.w() runs with the work path already set, before the file is read back.
			client.kx(a_MDNFileName);
			client.w();

			byte[] a_content = null;
			RCH a_fs = null;
			try
			{
				RBz a_file = new RBz(a_MDNFileName);
				a_fs = new RCH(a_file);
				// The buffer size is the file length RBz.t cast to int, and the buffer is passed
				// to a single EF call.
				a_content = new byte[(int) a_file.t];
				a_fs.EF(a_content, 0, a_content.Length);
				// RBz.q is called on the work file only when glu.Y() is false, while the stream is
				// still open.
				if (!glu.Y())
				{
					new RBz(a_MDNFileName).q();
				}
			}
			catch (System.IO.IOException)
			{
				// An IOException from opening or reading becomes RBi 902; errors while closing in
				// the finally are ignored.
				throw new RBi(902, "Could not read temporary file.");
			}
			finally
			{
				try
				{
					if (!ReferenceEquals(a_fs, null))
					{
						a_fs.tG();
					}
				}
				catch (System.IO.IOException)
				{
				}
			}

			// The whole file content reaches On as an iCC with an empty first argument and a false
			// flag.
			On(new iCC("", a_content, false));
		}

		/// <summary>
		/// An empty name throws RBi 903 before wQ() opens the content stream. Any RBi, including
		/// the 904 raised for a write IOException, is logged to Ju and optionally to glu files,
		/// then rethrown. a_fis is closed in the finally if it is still open.
		/// </summary>
		public void J(string remoteFile)
		{

			if (remoteFile.Equals(""))
			{
				throw new RBi(903, "You must specify the remote filename.");
			}
			RCD a_fis = null;
			try
			{
				a_fis = wQ();

				//Add mandatory blank line
				while (!Jc.EndsWith("\r\n\r\n", StringComparison.Ordinal))
				{
					// Appending happens only while Jc lacks a trailing \r\n\r\n, so text that
					// already ends that way is left unchanged.
					Jc = Jc + RHH.d;
				}

				// -1 means the size is unknown; it stays -1 when calculatePercentDone is false.
				long a_file_size = -1;

				if (calculatePercentDone)
				{
					try
					{
						// The size comes from the file named by glg.K() only when glg.w() is null
						// and glg.K() is non-empty; otherwise it comes from the stream's tS(). An
						// IOException leaves it at -1.
						if ((glg.w() == null) && (!(glg.K() == null)) && (!(glg.K().Length == 0)))
						{
							a_file_size = new RBz(glg.K()).t;
						}
						else
						{
							a_file_size = a_fis.tS();
						}
					}
					catch (System.IO.IOException)
					{
						a_file_size = -1;
					}
				}

				// Without logonAfterProcessing the client connects before the work file is
				// written; with it, the connection is made at the check after writing.
				if (!(client.Ay() || (logonAfterProcessing)))
				{
					f();
				}

				string a_fileName = glu.g(".as3");

				try
				{
					RCB a_fos = new RCB(a_fileName);

					a_fos.PC(RHz.Hf(Jc));

					// Content is copied in 64 KiB chunks after the header bytes.
					byte[] a_contents = new byte[65536];

					int a_len = 0;
					long a_bytes_so_far = 0;

					if (calculatePercentDone)
					{
						CE(0);
					}

					while ((a_len = a_fis.EF(a_contents, 0, a_contents.Length)) > 0)
					{
						if (calculatePercentDone)
						{
							a_bytes_so_far += a_len;
							int a_percent_so_far = -1;
							if (a_file_size > 0)
							{
								// Uses integer math and is capped at 100. Example: a size of
								// 200000 after the first full chunk gives 65536 * 100 / 200000 =
								// 32. With the size unknown or zero, the value stays -1.
								a_percent_so_far = (int) (a_bytes_so_far * 100 / a_file_size);
								if (a_percent_so_far > 100)
								{
									a_percent_so_far = 100;
								}
							}
							// Progress runs in this order: CE(0) before the loop, this CA for each
							// chunk, then Cr(0) after the file is closed.
							CA(0, a_bytes_so_far, a_percent_so_far, RHz.Hf("Processing Message"));
						}
						a_fos.EN(a_contents, 0, a_len);
					}

					a_fos.tG();

					if (calculatePercentDone)
					{
						Cr(0);
					}

					// glf is filled from gml.J() only when it is not already set.
					if (glf == null)
					{
						glf = gml.J();
					}

					a_fis.tG();
					// Cleared after closing so that the finally does not close it again.
					a_fis = null;
				}
				catch (System.IO.IOException)
				{
					throw new RBi(904, "Could not write temporary file.");
				}

				if ((!(client.Ay())) && (logonAfterProcessing))
				{
					f();
				}

				client.kx(a_fileName);
				client.uH(remoteFile);
				client.n();

				// RBz.q is called on the work file only when glu.Y() is false.
				if (!glu.Y())
				{
					new RBz(a_fileName).q();
				}
			}
			catch (RBi a_e)
			{
				// Y(iHB.glo) adds the failure to the ".log" file and Y(iHB.glp) adds it to the
				// ".err" file; both may apply.
				Ju = Ju + "[AS3Sender] ERROR: " + a_e.T() + RHH.d;

				if (Y(iHB.glo))
				{
					glu.I(".log", "\r\n\r\nFAILURE: " + a_e.T());
				}
				if (Y(iHB.glp))
				{
					glu.I(".err", "FAILURE: " + a_e.T());
				}

				throw a_e;
			}
			finally
			{
				if (!ReferenceEquals(a_fis, null))
				{
					try
					{
						a_fis.tG();
					}
					catch (System.IO.IOException)
					{

					}
				}
			}
		}

		public void K(string value)
		{
			f(value);
		}

		public string X()
		{
			return c();
		}

		public void q(string value)
		{
			base.q(value);
		}

		public void w(string value)
		{
			base.D(value);
		}

		public void FF(string name, int code, string value)
		{
			if (this.listener != null)
			{
				this.listener.Q(name, code, value);
			}
		}
		public override void FG(int code, string message)
		{
			if (this.listener != null)
			{
				this.listener.Cd(code, message);
			}
		}

		public string K()
		{
			return base.I();
		}

		public string I()
		{
			return this.w();
		}

		public RCi g()
		{
			return this.client.Bt();
		}

		public void a(string value)
		{
			this.client.uy(value);
		}

		public long p(string remoteFile)
		{
			this.client.uH(remoteFile);
			return this.client.fU();
		}

		public string o(string remoteFile)
		{
			this.client.uH(remoteFile);
			return this.client.fq();
		}

		public string D()
		{
			return ((iVf) this.client).I();
		}

		public string n()
		{
			return this.client.fa();
		}

		public void U(string remoteFile)
		{
			this.client.uH(remoteFile);
		}

		public string J()
		{
			return this.client.fX();
		}

		public void D(string value)
		{
			this.client.ui(value);
		}
		/// <summary>
		/// Stays in step with the constructor and also clears noDisconnect; calculatePercentDone
		/// and logonAfterProcessing keep their values.
		/// </summary>
		public override void tC()
		{
			base.tC();
			f(ikk.C);
			noDisconnect = false;

			this.client = new imU(this, ((RHH) this).r);

			try
			{
				client.ux(2);
				client.Jm(3);
				kO(((iGH) this).C);
			}
			catch (System.Exception)
			{
			}
		}
		/// <summary>
		/// client.q() is skipped while noDisconnect is true.
		/// </summary>
		public void o()
		{
			if (!noDisconnect)
			{
				this.client.q();
			}
		}

		public void c(string value)
		{
			this.client.J(value);
		}

		public void M(string remoteFile)
		{
			this.client.uH(remoteFile);
			this.client.e();
		}

		public void R(string remoteFile)
		{
			this.client.uH(remoteFile);
			this.client.g();
		}
		public void f()
		{
			this.client.R();
		}

		public void a()
		{
			this.client.p();
		}
		public void p()
		{
			this.client.td();
		}

		public void R()
		{
			this.client.tQ();
		}

		public bool v()
		{
			return this.client.Ay();
		}

		public void bL(bool value)
		{
			this.client.kH(value);
		}
		public string s()
		{
			return this.client.fc();
		}

		public void bb(string value)
		{
			this.client.uA(value);
		}
		public string T()
		{
			return this.client.fS();
		}

		public void by(string value)
		{
			this.client.uR(value);
		}

		public string lX()
		{
			return this.client.Bu();
		}

		public void bJ(string value)
		{
			this.client.ku(value);
		}

		public int ll()
		{
			return this.client.Be();
		}

		public void bi(int value)
		{
			this.client.hK(value);
		}
		public int lK()
		{
			return this.client.tO();
		}
		/// <summary>
		/// Forwards only to the client; the base kO is not called.
		/// </summary>
		public override void kO(int value)
		{
			if (this.client != null)
			{
				this.client.kO(value);
			}
		}
		/// <summary>
		/// Unlike kO, applies the value to the base first and then to the client when one exists.
		/// </summary>
		public override void kE(bool value)
		{
			base.kE(value);
			if (this.client != null)
			{
				this.client.kE(value);
			}
		}

		/// <summary>
		/// The callback forwarders pass their arguments unchanged to the RiO listener under its own
		/// method names and do nothing without a listener.
		/// </summary>
		public void CA(string name, string value, bool flag, long size, string text)
		{
			if (this.listener != null)
			{
				this.listener.Q(name, value, flag, size, text);
			}
		}

		public void Cr(int code)
		{
			if (this.listener != null)
			{
				this.listener.V(code);
			}
		}

		public void WA(int code, string message)
		{
			if (this.listener != null)
			{
				this.listener.Cm(code, message);
			}
		}

		public void CE(int code)
		{
			if (this.listener != null)
			{
				this.listener.u(code);
			}
		}

		public void CA(int code, long bytes, int percent, byte[] data)
		{
			if (this.listener != null)
			{
				this.listener.Q(code, bytes, percent, data);
			}
		}

		/// <summary>
		/// Casts the listener to iPP, which throws InvalidCastException if the RiO does not
		/// implement that interface.
		/// </summary>
		public void t(string message)
		{
			if (this.listener != null)
			{
				((iPP) this.listener).t(message);
			}
		}

		public void t(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (this.listener != null)
			{
				((iPP) this.listener).t(data, first, second, third, flags);
			}
		}

		public override void kt(string name, byte[] data)
		{
			if (this.listener != null)
			{
				this.listener.CS(name, data);
			}
		}
		public void bV(ime value)
		{
			if (this.client != null)
			{
				this.client.hi(value);
			}
		}
		/// <summary>
		/// Returns null instead of throwing when no client exists.
		/// </summary>
		public ime lI()
		{
			if (this.client == null)
			{
				return null;
			}
			return this.client.BT();
		}
		public void bK(bool value)
		{
			if (this.client != null)
			{
				this.client.uk(value);
			}
		}
		/// <summary>
		/// The remaining getters and setters call the client without a null check.
		/// </summary>
		public bool lW()
		{
			return this.client.fe();
		}
		public void bq(iTs value)
		{
			this.client.Jy(value);
		}
		public iTs lg()
		{
			return this.client.sH();
		}
		public void bw(iTs value)
		{
			this.client.Pj(value);
		}
		public iTs lD()
		{
			return this.client.Al();
		}
		public int lb()
		{
			return this.client.sx();
		}
		public void ba(int value)
		{
			this.client.Jm(value);
		}
	}
}
