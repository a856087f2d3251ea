/*
 * Holds per-session settings for an RHH subclass: timeouts, a stack of owner threads, culture
 * names, log level and session recording. QZ is the string property gateway that reads or writes
 * each setting by name and passes unknown names to the base. For timeouts, e stamps the start time
 * t and g stamps the interval start cjm. p turns the remaining time into a wait that kk performs
 * in slices of at most 20 ms, throwing when the value is negative. R opens recording, L and o feed
 * it as expect-style script lines, and v closes it.
 */
using System;
namespace talvoria {
	using Global = System.Globalization;
	using System.Threading;
	using IOException = System.IO.IOException;
	using FileShare = System.IO.FileShare;
	internal class iGH:RHH
	{
		/// <summary>
		/// Fallback used when reading the current synchronization context throws.
		/// </summary>
		private static bool defaultGuiAvailable = true;

		/// <summary>
		/// GUI availability is taken as the presence of a SynchronizationContext on the
		/// constructing thread.
		/// </summary>
		private void DetectGuiAvailable()
		{
			try
			{
				//need synchronization object
				kE(System.Threading.SynchronizationContext.Current != null);
				return;
			}
			catch (Exception)
			{
			}
			kE(defaultGuiAvailable);
		}

		/// <summary>
		/// An RBi thrown while detecting the GUI is swallowed, so construction still succeeds.
		/// </summary>
		internal iGH(System.Object z):base(z)
		{
			try
			{
				DetectGuiAvailable();
			}
			catch (RBi xc)
			{
			}
		}

		internal const int A = 0, W = 1, Y = 2;
		/// <summary>
		/// Indexed by the direction constants, so cjj[cjh] is "CLIENT".
		/// </summary>
		internal static string[] cjj = new string[]{"CLIENT", "SERVER", "INFO"};
		
		internal const int cjh = 0; // CLIENT
		internal const int cji = 1; // SERVER
		internal const int s = 2; // INFO

		protected internal iGB E;
		protected internal int C;

		protected internal long t;
		protected internal bool cjk = true;

		protected internal void M(bool value)
		{
			useMasterThread = value;
		}
		
		protected internal bool f()
		{
			return useMasterThread;
		}
		
		/// <summary>
		/// Multiplier applied to C in p; the TimeoutInMilliseconds property switches it between 1
		/// and 1000.
		/// </summary>
		protected internal int F = 1000;
		
		protected internal long cjm;
		
		/// <summary>
		/// Earlier owner threads saved by L and restored by tr, so ownership changes nest.
		/// </summary>
		private RCi threadStack=new RCi();
		protected internal int T;
		
		protected internal System.Threading.Thread cjn;

		protected internal void D(bool value)
		{
			cjo = value;
		}
		
		protected internal bool B()
		{
			return cjo;
		}
		
		private bool guiAvailable;
		protected internal bool cjo;
		private bool useMasterThread = true;
		private bool useCustomEventQueue = true;
		private string recordFileName = "";
		private System.String threadCulture = "";
		protected internal bool cjl;
		private System.String threadUICulture = "";

		private RCB recordFile;
		private int logLevel = 1;

		protected internal RBV r = null;

		public virtual int ty()
		{
			return logLevel;
		}

		public virtual void kr(int level)
		{
			logLevel = level;
		}
		
		internal void o()
		{
			if (useMasterThread)
				L(RBR.X());
		}
		
		internal System.Threading.Thread I()
		{
			return cjn;
		}
		
		/// <summary>
		/// The old owner is pushed only when the thread differs, so repeated calls with the same
		/// thread do not grow the stack; a null owner is pushed too.
		/// </summary>
		internal void L(System.Threading.Thread thread)
		{
			if (!ReferenceEquals(cjn, thread))
			{
				threadStack.T(cjn);
				cjn = thread;
			}
		}
		
		/// <summary>
		/// Pops the last saved owner; with an empty stack the owner becomes null.
		/// </summary>
		internal virtual void tr()
		{
			if (threadStack.T() > 0)
			{
				cjn = (System.Threading.Thread) threadStack.v(threadStack.T() - 1);
				threadStack.ky(threadStack.T() - 1);
			}
			else
			{
				cjn = null;
			}
		}

		public string c()
		{
			return threadCulture;
		}

		public void e(string culture)
		{
			threadCulture = culture;
		}

		public virtual void v(bool value)
		{
			cjl = value;
		}

		public virtual bool a()
		{
			return cjl;
		}

		public System.String X()
		{
			return threadUICulture;
		}

		public void B(System.String culture)
		{
			threadUICulture = culture;
		}

		public void R(System.String fileName)
		{
			recordFileName = fileName;
		}

		public System.String q()
		{
			return recordFileName;
		}

		/// <summary>
		/// Each known name is a read when property.T() is true, returning the value as text, and
		/// otherwise a write that ends with an empty result; for example TimeoutInMilliseconds
		/// reads "True" only when F is 1.
		/// </summary>
		protected internal override System.String QZ(RHB property)
		{
			if (property.w("AbsoluteTimeout"))
			{
				if (property.T())
				{
					return a().ToString() ?? "";
				}
				else
				{
					v(property.U());
				}
			}
			else
			if (property.w("UseMasterThread"))
			{
				if (property.T())
				{
					return f().ToString() ?? "";
				}
				else
				{
					M(property.U());
				}
			}
			else
			if (property.w("SynchronizeEvents"))
			{
				if (property.T())
				{
					return B().ToString() ?? "";
				}
				else
				{
					D(property.U());
				}
			}
			else
			if (property.w("TimeoutInMilliseconds"))
			{
				if (property.T())
				{
					return (F == 1).ToString() ?? "";
				}
				else
				{
					F = (property.U()?1:1000);
				}
			}
			else
			if (property.w("GuiAvailable"))
			{
				if (property.T())
				{
					return tP().ToString() ?? "";
				}
				else
				{
					kE(property.U());
				}
			}
			else
			if (property.w("RecordToFile"))
			{
				if (property.T())
				{
					return q();
				}
				else
				{
					R(property.e());
				}
			}
			else
			if (property.w("RecordToString"))
			{
				if (property.T())
				{
					if (r != null)
					{
						return RHz.HB(r.h());
					}
					else
					{
						return "";
					}
				}
				else
				{
					// Any value other than "on", as compared by RHz.It, drops the string recorder
					// and what it has gathered.
					if (RHz.It(property.w(), "on"))
					{
						r = new RBV();
					}
					else
					{
						r = null;
					}
				}
			}
			else
			if (property.w("UseCustomAWTEventQueue"))
			{
				if (property.T())
				{
					return w().ToString() ?? "";
				}
				else
				{
					K(property.U());
				}
			}
			else
			if (property.w("ThreadCulture"))
			{
				if (property.T())
				{
					return c();
				}
				else
				{
					e(property.e());
				}
			}
			else
			if (property.w("ThreadUICulture"))
			{
				if (property.T())
				{
					return X();
				}
				else
				{
					B(property.e());
				}
			}
			else
			if (property.w("UseDaemonThreads"))
			{
				if (property.T())
				{
					return cjk.ToString() ?? "";
				}
				else
				{
					cjk = property.U();
				}
			}
			else
			if (property.w("LogLevel"))
			{
				if (property.T())
				{
					return ty().ToString() ?? "";
				}
				else
				{
					kr(property.D());
				}
			}
			else
			{
				return base.QZ(property);
			}

			
			return "";

		}

		public virtual void kO(int timeout)
		{
			lock (base.r)
			{
				// 2147483 times 1000 is 2147483000, which still fits in an int, so C * F in p
				// cannot overflow.
				if (timeout > 2147483)
					timeout = 2147483;
				C = timeout;
				RBR.s(base.r);
			}
		}
		
		public virtual int tO()
		{
			return C;
		}
		
		/// <summary>
		/// Changing the interval also restarts its stamp through g.
		/// </summary>
		public void n(int interval)
		{
			T = interval;
			g();
		}
		
		public int U()
		{
			return T;
		}
		
		public void K(bool value)
		{
			useCustomEventQueue = value;
		}
		
		public bool w()
		{
			return useCustomEventQueue;
		}
		
		internal virtual void tE()
		{
			lock (base.r)
			{
				// When cjo is set, the current thread may take ownership through o, which also
				// depends on useMasterThread.
				if (cjo)
				{
					o();
				}
				e();
				lan = null; //delete saved exception
			}
		}
		
		internal virtual void e()
		{
			g();
			// A zero stamp means no timeout is running, which p and kQ both test.
			t = (C == 0)?0L:RBH.B();
		}
		
		internal virtual void g()
		{
			cjm = (T == 0)?0L:RBH.B();
		}
		
		public virtual void tQ()
		{
			tk();
		}
		
		internal virtual void tk()
		{
			lock (base.r)
			{
				// Stores an RBi 301 through kZ under the lock, then calls RBR.s on the lock
				// object.
				kZ(new RBi(301, "Interrupted."));
				RBR.s(base.r);
			}
		}
		
		public override void kt(bool interrupt)
		{
			if (interrupt)
			{
				if (!base.I) //only interrupt once
				tk();
			}
		}
		
		public override void kE(bool value)
		{
			lock (base.r)
			{
				guiAvailable = value;
			}
		}
		
		public override bool tP()
		{
			return guiAvailable;
		}

		/// <summary>
		/// Activity always restarts the interval stamp; unless cjl (AbsoluteTimeout) is set, it
		/// also restarts a running timeout, so the timeout then measures inactivity.
		/// </summary>
		public virtual void kQ(int count)
		{
			g();
			if (!cjl && t != 0L)
			{
				// =0 means uninitialized
				e();
			}
		}
		
		public virtual void td()
		{
			kk(50);
		}
		
		internal void p()
		{
			// Example: t = 10000, C = 5, F = 1000 and RBH.B() = 12000 gives 10000 + 5000 - 12000 =
			// 3000; past the deadline the value turns negative and kk throws Timeout, and with no
			// running timeout it waits 100.
			int tmout = (t == 0L)?(100):(int) (t + C * F - RBH.B());
			kk(tmout);
		}
		
		/// <summary>
		/// Waits at most 20 ms per call, calling base.c before and after, so longer waits take
		/// repeated calls.
		/// </summary>
		internal virtual void kk(int milliseconds)
		{
			lock (base.r)
			{
				if (milliseconds < 0)
				{
					throw new RBi(201, "Timeout.");
				}
				base.c();
				if (milliseconds > 0)
				{
					RBR.f(base.r, (milliseconds > 20)?20:milliseconds);
				}
				base.c();
			}
		}
		
		internal void R()
		{
			// Any earlier file is closed first; a failure to open becomes RBi 303.
			v();
			if (recordFileName.Length > 0)
			{
				try
				{
					recordFile = new RCB(recordFileName, true, FileShare.ReadWrite);
				}
				catch (IOException xc)
				{
					throw new RBi(303, "Error opening file specified by RecordToFile.");
				}
			}
			if (r != null)
			{
				r.B(); //start recording
			}
		}
		
		/// <summary>
		/// Close errors are ignored, and the field is cleared in every case.
		/// </summary>
		internal void v()
		{
			if (recordFile != null)
			{
				try
				{
					recordFile.tG();
				}
				catch (IOException xc)
				{
				}
				finally
				{
					recordFile = null;
				}
			}
		}
		
		/// <summary>
		/// Data goes to both the file and the string recorder when both are active; a failed file
		/// write becomes RBi 304.
		/// </summary>
		internal void I(byte[] data)
		{
			if (recordFile != null)
			{
				try
				{
					recordFile.PC(data);
				}
				catch (IOException xc)
				{
					throw new RBi(304, "Error writing recorded data to file.");
				}
			}
			if (r != null)
			{
				r.U(data);
			}
		}
		
		internal void q(int direction, byte[] data)
		{
			v(direction, data, 0, data.Length);
		}
		
		internal void v(int direction, byte[] data, int offset, int length)
		{
			L(direction, data, offset, length, "");
		}
		
		/// <summary>
		/// Client data becomes an expect -exact line and server data a send -nonewline line, each
		/// holding the escaped data and then the escaped pattern in quotes. Nothing is written when
		/// neither recorder is active or when data and pattern are both empty, and other directions
		/// such as INFO are ignored.
		/// </summary>
		internal void L(int direction, byte[] data, int offset, int length, System.String pattern)
		{
			if (recordFile != null || r != null)
			{
				if (length > 0 || pattern.Length > 0)
				{
					switch (direction)
					{
						
						case (int) iGH.cjh: // CLIENT
							I(RHz.Hf("\r\nexpect -exact \""));
							o(RHz.D(data, offset, length));
							o(RHz.Ho(pattern));
							I(RHz.Hf("\"\r\n"));
							break;
						
						case (int) iGH.cji: // SERVER
							I(RHz.Hf("\r\nsend -nonewline \""));
							o(RHz.D(data, offset, length));
							o(RHz.Ho(pattern));
							I(RHz.Hf("\"\r\n"));
							break;
						
					}
				}
			}
		}
		
		/// <summary>
		/// CR and LF are dropped; other bytes below space or above 'z' become a backslash and three
		/// octal digits (0x7F gives \177, 0xFF gives \377). Because '{' and '}' lie above 'z', they
		/// take the octal form before the special-character check, while \ $ " [ ] get a plain
		/// backslash.
		/// </summary>
		internal void o(byte[] data)
		{
			var single = new byte[1];
			for (int i = 0; i < data.Length; i++)
			{
				char ch = (char) data[i];
				switch (ch)
				{
					
					case '\n':
						break;
					
					case '\r':
						break;
					
					default:
						if (ch < ' ' || ch > 'z')
						{
							int code = data[i];
							System.String val = "" + "\\" + (code >> 6 & 0x07) + (code >> 3 & 0x07) + (code & 0x07);
							I(RHz.Hf(val));
							continue;
						}
						break;
					
				}
				if (ch == '\\' || ch == '$' || ch == '"' || ch == '{' || ch == '}' || ch == '[' || ch == ']')
				{
					I(RHz.Hf("\\"));
				}
				single[0] = data[i];
				I(single);
			}
		}
	}
}
