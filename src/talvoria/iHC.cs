/*
 * Wraps an imU client held in P and exposes its operations: most members set the remote name on P
 * with uH when they need one, then forward to P. The constructor and ru both build a fresh P, call
 * uk(true) and ux(2) while ignoring RBi, and set the three header name fields. h points P at a
 * ".as3" work file named by gjm, calls P.w(), and reads that file back through base.L. q writes a
 * ".as3-mdn" file from gjn, checks It() and the connection, then hands the file to P. Callbacks
 * reach the owner only when it is an RiP.
 */
using System;

namespace talvoria
{


	/// <summary>
	/// Sends AS3 messages
	/// </summary>
	internal sealed class iHC : iHQ, iwA, iPP
	{
		/// <summary>
		/// Set in the constructor and replaced in ru; every forwarding member reads the field on
		/// each call, so all of them use the replacement.
		/// </summary>
		internal imU P;
		/// <summary>
		/// Checked by s before calling P.q(); it starts false.
		/// </summary>
		private bool noDisconnect = false;
		/// <summary>
		/// Becomes true only when h prepared the work folder itself; rV reports it and rx clears
		/// it.
		/// </summary>
		private bool workDirCreated = false;
		/// <summary>
		/// Null unless the owner given to the constructor or to GG is an RiP; while it is null,
		/// every callback forwarder returns without doing anything.
		/// </summary>
		private RiP listener;

		/// <summary>
		/// The base receives an iBs, whose t overloads do nothing; errors from configuring P are
		/// dropped, so construction still completes.
		/// </summary>
		public iHC(object owner, object context) : base(new iBs(), context)
		{
			if (owner is RiP)
			{
				this.listener = (RiP)owner;
			}
			this.P = new imU(this, context);
			try
			{
				this.P.uk(true);
				this.P.ux(2);
			}
			catch (RBi)
			{
			}
			Vc = "AS3-From";
			this.Vk = "AS3-To";
			this.VV = "AS3-Version";
		}

		/// <summary>
		/// Only an RiP owner replaces the listener; any other owner keeps the previous listener but
		/// is still passed to the base.
		/// </summary>
		public override void GG(object owner)
		{
			if (owner is RiP)
			{
				this.listener = (RiP)owner;
			}
			base.GG(owner);
		}

		protected internal override bool rV()
		{
			return this.workDirCreated;
		}

		public override void GV(string value)
		{
			this.P.dt(value);
		}

		public override string rG()
		{
			return this.P.AA();
		}
		public void L(string value)
		{
			gjk = value;
		}

		/// <summary>
		/// An empty name throws RBi 1001 before P is touched, and a null name throws
		/// NullReferenceException from Equals. The steps run in order: set the remote name, prepare
		/// the work folder only if gjm.L() is false, build a ".as3" path, call P.w(), then read the
		/// result.
		/// </summary>
		public void h(string requestFile)
		{

			// Verify that we have a filename.
			if (requestFile.Equals(""))
			{
				throw new RBi(1001, "You must set the request filename first.");
			}

			this.P.uH(requestFile);

			if (!gjm.L())
			{
				gjm.M();
				gjm.c();
				workDirCreated = true;
			}

			string a_fileName = gjm.g(".as3");
			this.P.kx(a_fileName);
			this.P.w();

			try
			{
				// Wm is called twice, once for giy and once for the stream placed in base.L; wK
				// runs while that stream is open, and gkh is cleared afterwards.
				giy = this.P.Wm();
				base.L = new RCH(this.P.Wm());
				wK();
				gkh.Clear();
			}
			catch (System.IO.IOException)
			{
				// An IOException while reading becomes RBi with code RHH.X.
				throw new RBi(RHH.X, "Could not read file.");
			}
			finally
			{
				// base.L is closed and cleared whatever the outcome. If closing fails with any
				// exception, it becomes RBi 304 and replaces any exception already in flight.
				if (base.L != null)
				{
					try
					{
						base.L.tG();
						base.L = null;
					}
					catch (System.Exception)
					{
						throw new RBi(304, "Request file stream failed to close.");
					}
				}
			}
		}
		public override void rx()
		{
			base.rx();
			// The flag is reset after the base reset, so rV reports false until h prepares the
			// folder again.
			this.workDirCreated = false;
		}
		/// <summary>
		/// An empty name throws RBi 903. The ".as3-mdn" file is written before the It() and P.Ay()
		/// checks, so RBi 1002 or RBi 0 is raised only after that file has been written.
		/// </summary>
		public void q(string remoteFile)
		{

			string a_fileName = "";

			if (remoteFile.Equals(""))
			{
				throw new RBi(903, "You must specify a remote file.");
			}

			// The folder is prepared unless gjm.Y() or gjm.L() is true.
			if (!(gjm.Y() || gjm.L()))
			{
				gjm.M();
				gjm.c();
			}

			wM();

			RCB a_os = null;
			try
			{
				a_fileName = gjm.g(".as3-mdn");
				a_os = new RCB(a_fileName);
				// File layout: the bytes of gjn.Y() converted by RHz.Hf, then the RHH.laf bytes,
				// then the raw bytes of gjn.X().
				byte[] a_buffer = RHz.Hf(gjn.Y());
				a_os.EN(a_buffer, 0, a_buffer.Length);
				a_os.EN(RHH.laf, 0, RHH.laf.Length);
				a_buffer = gjn.X();
				a_os.EN(a_buffer, 0, a_buffer.Length);
			}
			catch (System.IO.IOException)
			{
				throw new RBi(304, "Could not write file.");
			}
			finally
			{
				// Errors while closing are ignored, but an IOException during writing still
				// surfaces as RBi 304.
				try
				{
					if (!ReferenceEquals(a_os, null))
					{
						a_os.tG();
					}
				}
				catch (System.IO.IOException)
				{

				}
			}

			// A null or empty It() result stops the send with RBi 1002.
			if ((It() == null) || It().Equals(""))
			{
				throw new RBi(1002, "A response was not requested or MDNTo was not specified.");
			}

			if (!(this.P.Ay()))
			{
				throw new RBi(0, "You must connect before.");
			}

			this.P.kx(a_fileName);
			this.P.uH(remoteFile);
			this.P.n();

			// RBz.q is called on the work file only when gjm.Y() is false.
			if (!gjm.Y())
			{
				new RBz(a_fileName).q();
			}
		}

		public string e()
		{
			return J();
		}

		public string L()
		{
			return base.g();
		}

		public void a(string value)
		{
			e(value);
		}

		public void FF(string name, int code, string value)
		{
			if (this.listener != null)
			{
				this.listener.O(name, code, value);
			}
		}
		public override void FG(int code, string message)
		{
			if (this.listener != null)
			{
				this.listener.Cr(code, message);
			}
		}

		public string w()
		{
			return base.w();
		}

		public string g()
		{
			return c();
		}

		public void w(string value)
		{
			this.P.uy(value);
		}

		public RCi B()
		{
			return this.P.Bt();
		}

		/// <summary>
		/// Like the other remote-file members, this leaves the remote name set on P for later
		/// calls.
		/// </summary>
		public long T(string remoteFile)
		{
			this.P.uH(remoteFile);
			return this.P.fU();
		}

		public string B(string remoteFile)
		{
			this.P.uH(remoteFile);
			return this.P.fq();
		}

		/// <summary>
		/// The cast throws InvalidCastException if the runtime type of P does not implement iVf.
		/// </summary>
		public string D()
		{
			return ((iVf)this.P).I();
		}

		public string f()
		{
			return this.P.fa();
		}

		public void s(string remoteFile)
		{
			this.P.uH(remoteFile);
		}

		public string o()
		{
			return this.P.fX();
		}

		public void g(string value)
		{
			this.P.ui(value);
		}
		/// <summary>
		/// Must stay in step with the constructor: reset the base first, then build a fresh P on
		/// the context ((RHH)this).r with the same uk, ux and header setup.
		/// </summary>
		public override void ru()
		{
			base.ru();
			P = new imU(this, ((RHH) this).r);
			try
			{
				P.uk(true);
				P.ux(2);
			}
			catch (RBi)
			{
			}
			Vc = "AS3-From";
			Vk = "AS3-To";
			VV = "AS3-Version";
		}
		public void s()
		{
			if (!noDisconnect)
			{
				P.q();
			}
		}

		public void f(string value)
		{
			this.P.J(value);
		}
		
		public void p(string remoteFile)
		{
			this.P.uH(remoteFile);
			this.P.e();
		}

		public void n(string remoteFile)
		{
			this.P.uH(remoteFile);
			this.P.g();
		}

		public void K()
		{
			this.P.R();
		}

		public void M()
		{
			this.P.p();
		}

		/// <summary>
		/// Dispatches on the setting name. When setting.T() is true, a branch returns the current
		/// value; otherwise it applies the value and falls through to the final empty string.
		/// SignatureType and EncryptionType only report, so assigning them does nothing. The four
		/// log and require names go to the base, and any other name goes to P.QZ. Example: Timeout
		/// with T() false passes setting.D() to P.kO and returns "".
		/// </summary>
		protected internal override string QZ(RHB setting)
		{
			if (setting.w("SignatureType"))
			{
				if (setting.T())
				{
					return wc();
				}
			}
			else if (setting.w("EncryptionType"))
			{
				if (setting.T())
				{
					return II();
				}
			}
			else if (setting.w("UseIPv6"))
			{
				if (setting.T())
				{
					return Convert.ToString(this.P.sn());
				}
				this.P.Ji(setting.U());
			}
			else if (setting.w("LogFilename"))
			{
				if (setting.T())
				{
					return wy();
				}
				uk(setting.w());
			}
			else if (setting.w("Timeout"))
			{
				if (setting.T())
				{
					return Convert.ToString(this.P.tO());
				}
				this.P.kO(setting.D());
			}
			else if (setting.w("MaskSensitive"))
			{
				if (setting.T())
				{
					return Convert.ToString(this.P.Wi());
				}
				this.P.JK(setting.U());
			}
			else if (setting.w("LogOptions"))
			{
				return base.QZ(setting);
			}
			else if (setting.w("LogDebug"))
			{
				return base.QZ(setting);
			}
			else if (setting.w("RequireEncrypt"))
			{
				return base.QZ(setting);
			}
			else if (setting.w("RequireSign"))
			{
				return base.QZ(setting);
			}
			else
			{
				return this.P.QZ(setting);
			}
			return "";
		}

		public void v()
		{
			this.P.td();
		}

		internal override void tk()
		{
			this.P.tk();
		}
		public bool xe()
		{
			return this.P.Ay();
		}
		public void X(bool value)
		{
			this.P.kH(value);
		}
		public string xx()
		{
			return this.P.fc();
		}
		public void o(string value)
		{
			this.P.uA(value);
		}
		public string xH()
		{
			return this.P.fS();
		}
		public void K(string value)
		{
			this.P.uR(value);
		}
		public string xL()
		{
			return this.P.Bu();
		}
		public void U(string value)
		{
			this.P.ku(value);
		}
		public int xu()
		{
			return this.P.Be();
		}
		public void M(int value)
		{
			this.P.hK(value);
		}
		public int xt()
		{
			return this.P.tO();
		}
		public void yL(int value)
		{
			this.P.kO(value);
		}

		/// <summary>
		/// The callback forwarders pass their arguments unchanged to the RiP listener under its own
		/// method names and do nothing when no listener is set.
		/// </summary>
		public void CA(string name, string value, bool flag, long size, string text)
		{
			if (this.listener != null)
			{
				this.listener.r(name, value, flag, size, text);
			}
		}

		public void Cr(int code)
		{
			if (this.listener != null)
			{
				this.listener.P(code);
			}
		}

		public override void kt(string name, byte[] data)
		{
			if (this.listener != null)
			{
				this.listener.CO(name, data);
			}
		}

		public void WA(int code, string message)
		{
			if (this.listener != null)
			{
				this.listener.CE(code, message);
			}
		}

		public void CE(int code)
		{
			if (this.listener != null)
			{
				this.listener.d(code);
			}
		}

		public void CA(int code, long bytes, int percent, byte[] data)
		{
			if (this.listener != null)
			{
				this.listener.O(code, bytes, percent, data);
			}
		}

		/// <summary>
		/// The listener is cast to iPP; the cast throws InvalidCastException if the RiP does not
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

		/// <summary>
		/// yh and yq skip the call when P is null, while the other P accessors do not check.
		/// </summary>
		public void yh(ime value)
		{
			if (this.P != null)
			{
				this.P.hi(value);
			}
		}
		public ime xw()
		{
			return this.P.BT();
		}
		public void yq(bool value)
		{
			if (this.P != null)
			{
				this.P.uk(value);
			}
		}
		public bool xg()
		{
			return this.P.fe();
		}
		public void ya(iTs value)
		{
			this.P.Jy(value);
		}
		public iTs xC()
		{
			return this.P.sH();
		}
		public void yw(iTs value)
		{
			this.P.Pj(value);
		}
		public iTs xA()
		{
			return this.P.BL();
		}
		public int xP()
		{
			return this.P.sx();
		}
		public void yT(int value)
		{
			this.P.Jm(value);
		}
	}

}
