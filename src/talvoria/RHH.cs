namespace talvoria
{
	using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    
	/// <summary>
	/// All internal components derives from this root object. It contains
	/// common method threads, fields, and routines used internally by all
	/// components contained in this guy.
	/// </summary>
	internal class RHH : IDisposable
	{
		/// <summary>Version</summary>
		///
		public const int Q = 0;


		/// <summary>True macro type for streamlning API conformation.</summary>
		protected static bool E = false;

		/// <summary>
		/// Internal charset conversion byte buffer placeholder.
		/// </summary>
		public static byte[] kzw = new byte[0];


		/// <summary>
		/// Internal charset conversion character buffer placeholder.
		/// </summary>
		public static char[] kzx = new char[0];

		/// <summary>All returned error code. Zero means operation is successful.</summary>
		public const int A = 508;

		/// <summary>Error constant for failed creation of objects</summary>
		public const int Y = 201;

		/// <summary>Error constant when a given parameter is void or invalid</summary>
		public const int kzp = 202;

		/// <summary>Error constant when accessing an object that is not created yet</summary>
		public const int V = 285;

		/// <summary>Error constant when creating a certificate or a public key</summary>
		public const int kzq = 301;

		/// <summary>
		/// FIPS certificate error
		/// </summary>
		public const int kzr = 303;

		/// <summary>
		/// FIPS setup error
		/// </summary>
		public const int kzs = 304;

		/// <summary>
		/// FIPS RSA key pair generator setup error
		/// </summary>
		public const int X = 305;

		/// <summary>
		/// FIPS key derivation function setup error
		/// </summary>
		public const int O = 306;

		/// <summary>Error constant when an object does not have a valid license to function</summary>
		public const int m = 699;

		/// <summary>
		/// Error constant when an internal processing for setting encoding/charset fails.
		/// </summary>
		public const int l = 700;

		/// <summary>
		/// Error constant when an object function has been deprecated.
		/// </summary>
		public const int kzt = 702;

		/// <summary>
		/// Represents no items or something invalid (common as return value if an argument is invalid)
		/// </summary>
		public const int F = -1;

		/// <summary>Flag constant for Files lock between LockRead() or LockWrite().</summary>
		protected internal const int kzu = 65536;

		/// <summary>Flag constant for Files lock block and synchronized operation.</summary>
		protected internal const int G = 1048576;

		/// <summary>Flag constant for Files lock between TryLockRead() or LockTryLockWrite().</summary>
		protected internal const int W = 262144;

		/// <summary>Flags constant for Files lock between LockRead() or LockWrite().</summary>
		protected internal const int kzv = 65536;

		/// <summary>Flag constant for Service multicast packets.</summary>
		protected internal const int i = 16384;

		/// <summary>Empty string constant</summary>
		public const string P = "";

		/// <summary>
		/// Carriage-Return Character (CR)
		/// </summary>
		public static byte[] lad = new byte[]{13};


		/// <summary>
		/// Line-Feed Character (LF)
		/// </summary>
		public static byte[] lae = new byte[]{10};


		/// <summary>
		/// Carriage-Return and Line-Feed (CR-LF)
		/// </summary>
		public static byte[] laf = new byte[]{13, 10};


		/// <summary>
		/// Separated with CR-LF
		/// </summary>
		public static byte[] lag = new byte[]{13, 10, 13, 10};


		/// <summary>Carriage Return character constant</summary>
		public const int k = 13;


		/// <summary>Line Feed character constant</summary>
		public const int kzy = 10;


		/// <summary>Carriage Return string constant</summary>
		public const string t = "\r";


		/// <summary>Line Feed string constant</summary>
		public const string kzz = "\n";


		/// <summary>Carriage return and Line Feed line break string constant</summary>
		public const string d = "\r\n";


		/// <summary>Delimiter constant</summary>
		public const string S = ":";


		/// <summary>Boolean TRUE literal value usually used by function to return into</summary>
		public const int laa = 1;


		/// <summary>Boolean FALSE literal value usually used by function to return into</summary>
		public const int lab = 2;


		/// <summary>Unknown boolean value. Used in time management</summary>
		public const int lac = 3;


		/// <summary>Use the platform security API.</summary>
		public static bool laj;

		/// <summary>
		/// Line break string.
		/// </summary>
		public static string lah = d;

		/// <summary>
		/// Line break as bytes.
		/// </summary>
		///
		public static byte[] w = RHz.Hf(lah);

		/// <summary>Divide value</summary>
		public static string lai = "\\";

		/// <summary>
		/// Use the FIPS compliant API.
		/// </summary>
		public static bool lak = false;

		/// <summary>
		/// Allow weak algorithms.
		/// </summary>
		///
		protected internal static bool lal = true;


		/// <summary>Allow to use the weakest approach to be secured.</summary>
		///
		protected internal static bool lam = true;


		/// <summary>
		/// Random number generator algorithm.
		/// </summary>
		protected internal static int Ai = 1;

		public bool b;

		/// <summary>
		/// Exception value buffer that will be thrown by function.
		/// </summary>
		protected internal RBi lan;

		/// <summary>
		/// Exception value buffer that will be thrown by non-function methods.
		/// </summary>
		protected internal RBi lao;

		/// <summary>
		/// Disposed flag.
		/// </summary>
		protected internal Boolean I = false;

		/// <summary>
		/// Returns value of E.
		/// </summary>
		public static Boolean L()
		{
			return E;
		}


		/// <summary>
		/// Mengembalikan nilai dari properti E jika platform bukan Windows.
		/// </summary>
		public static Boolean s()
		{
			return E && !B();
		}


		/// <summary>
		/// Memeriksa apakah platform saat ini Windows.
		/// </summary>
		public static Boolean B()
		{
			return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
		}


		/// <summary>Enable the way objects uses security.</summary>
		///
		public static void h(Boolean enable)
		{
			if (enable)
			{
				String message = "The 'UsePlatformSecurityAPI' functionality is unavailable in current platform.";
				if (L())
				{
					if (B())
					{
						throw new RBi(kzt, message);
					}
					else
					{
						throw new RBi(kzt, message);
					}
				}
				else
				{
					throw new RBi(kzt, message);
				}
			}
			laj = enable;
		}

		/// <summary>
		/// Mengatur atau menghapus bit pertama flag Ak.
		/// </summary>
		///
		public void e(Boolean enable)
		{
			if (enable)
			{
				Ak |= 1;
			}
			else
			{
				Ak = Ak & ~1;
			}
		}


		/// <summary>
		/// Memodifikasi nilai flag Ak.
		/// </summary>
		///
		public void v(int flags)
		{
			Ak = flags;
		}

		public const int H = 0;
		public const int z = 1;
		public const int AQ = 2;
		public const int AA = 3;
		public const int AY = 0;
		public const int AB = 1;
		public const int AV = 2;
		public const int As = 3;
		public const int AJ = 0;
		public const int AR = 0;
		public const int AX = 1;
		public const int AO = 2;
		public const int Am = 3;
		public const int Al = 1;
		public const int AD = 1;
		public const int AF = 2;
		public const int AU = 4;
		public const int AG = 1073741824;
		public const int AW = 1;
		public const int AE = 2;

		protected internal int Ak;

		/// <summary>
		/// Memeriksa flag Ak atau penggunaan API keamanan internal.
		/// </summary>
		///
		public bool T()
		{
			return Ak != 0 || !laj;
		}

		/// <summary>
		/// Pointer object charset and encoding
		/// </summary>
        protected internal RBs u;
        protected internal RHH(object sync)
		{
			u = new RBs(false);
			Pb(sync);
			Pu(Wd());
		}
		~RHH() { try { Dispose(); } catch (System.Exception) { } }

		/// <summary>
		/// Mendapatkan objek charset.
		/// </summary>
		///
		public RBs n()
		{
			return u;
		}


		/// <summary>
		/// Melepaskan objek.
		/// </summary>
		///
		public void Dispose()
		{
			try
			{
				kt(!I);
			}
			finally
			{
				I = true;
                System.GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Dipanggil saat objek dilepaskan.
		/// </summary>
		///
		public virtual void kt(Boolean disposing)
		{ }


		/// <summary>
		/// Process synchronization object
		/// </summary>
		///
		protected internal object r;

		/// <summary>
		/// Mendapatkan objek sinkronisasi.
		/// </summary>
		///
		public object R()
		{
			return r;
		}


		/// <summary>Set and Modify Synchronization Object.</summary>
		/// <param name="sync">Callback object instance for `syncing` process.</param>
		public virtual void Pb(object sync)
		{
			if (sync == null)
			{
				throw new RBi(kzp, "Synchronization object cannot be null.");
			}
			r = sync;
		}


		/// <summary>
		/// Default charset prepare.
		/// </summary>
		/// <returns>0, Default conversion to UTF-8<br>Otherwise conversion based on system environment.</returns>
		///
		protected internal virtual int Wd()
		{
			if (RHz.M().CodePage == 932)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}


		/// <summary>
		/// Dapat di-override oleh turunan.
		/// </summary>
		///
		public virtual void kE(Boolean value)
		{ }


		/// <summary>
		/// Selalu false secara default.
		/// </summary>
		///
		public virtual bool tP()
		{
			return false;
		}


		/// <summary>
		/// Memodifikasi nilai charset mode.
		/// </summary>
		///
		public virtual void Pu(int mode)
		{
			u.U(mode);
		}


		/// <summary>
		/// Mendapatkan nilai charset mode.
		/// </summary>
		///
		public virtual int e()
		{
			return u.f();
		}


		/// <summary>
		/// Memodifikasi nilai charset.
		/// </summary>
		///
		public virtual void D(string charset)
		{
			u.p(charset);
		}


		/// <summary>
		/// Mendapatkan nilai charset.
		/// </summary>
		public virtual string Ad()
		{
			return u.c();
		}

		/// <summary>
		/// Menyimpan exception pertama yang terjadi.
		/// </summary>
		/// <param name="error">Exception yang terjadi, null untuk menghapus.</param>
		///
		public virtual void kZ(Exception error)
		{
            // Syncronized log setting
            lock(r)
            {
                if (error == null)
                {
                    lan = null;
                    return;
                }
				
				// buffers the very first occurrence of exception,
				// the next come will ignored.
				if (lan == null)
				{
					lan = error is RBi ? (RBi)error : new RBi(error);
				}
			}
		}

		/// <summary>
		/// Melakukan get untuk properti lan.
		/// </summary>
		///
		protected internal RBi M()
		{
			return lan;
		}


		/// <summary>
		/// Melempar exception yang tersimpan lalu menghapusnya.
		/// </summary>
		///
		protected internal void c()
		{
			lock (r)
			{
				if (lan != null)
				{
					try
					{
						throw lan;
					}
					finally
					{
						lan = null;
					}
				}
				if (lao != null)
				{
					try
					{
						throw lao;
					}
					finally
					{
						lao = null;
					}
				}
			}
		}

        /// <summary>Memodifikasi properti lao.</summary>
        /// <param name="error">Nilai baru properti lao.</param>
        public void a(RBi error)
		{
			lao = error;
		}

		/// <summary>
		/// Sets a configuration for extra functionality for this class.
		/// </summary>
		/// <param name="setting">Property setting.</param>
		/// <returns>Property value. </returns>
		/// <exception cref="RBi">If the config has void qualifiers or not supported.</exception>
		///
		protected internal virtual string QZ(RHB setting)
		{
			if (setting.w("UsePlatformSecurityAPI"))
			{
				if (setting.T())
				{
					return laj.ToString() ?? "";
				}
				else
				{
					h(setting.U());
				}
			}
			else if (setting.w("UseInternalSecurityAPI") || setting.w("UseManagedSecurityAPI"))
			{
				if (setting.T())
				{
					return (!laj).ToString() ?? "";
				}
				else
				{
					h(!setting.U());
				}
			}
			else if (setting.w("UseFIPSCompliantAPI"))
			{
				if (setting.T())
				{
					return lak.ToString() ?? "";
				}
				else
				{
					lak = setting.U();
					Yf.T(lak);
				}
			}
			else if (setting.w("CryptoProvider"))
			{
				if (setting.T())
				{
					return Yf.I().CH();
				}
				else
				{
					Yf.p(setting.w());
				}
			}
			else if (setting.w("charset") || setting.w("encoding"))
			{
				if (setting.T())
				{
					return Ad();
				}
				else
				{
					this.D(setting.e());
				}
			}
			else if (setting.w("charsetmode"))
			{
				if (setting.T())
				{
					return this.e().ToString() ?? "";
				}
				else
				{
					Pu(setting.D());
				}
			}
			else if (setting.w("AllowWeakAlgorithms"))
			{
				if (setting.T())
				{
					return lal.ToString() ?? "";
				}
				else
				{
					lal = setting.U();
				}
			}
			else if (setting.w(""))
			{
				if (setting.T())
				{
					return lam.ToString() ?? "";
				}
				else
				{
					lam = setting.U();
				}
			}
			else if (setting.w("RNGAlgorithm"))
			{
				if (setting.T())
				{
					return Ai.ToString() ?? "";
				}
				else
				{
					Ai = setting.D();
				}
			}
			else
			{
				throw new RBi(kzp, "Unknown config property name \"" + setting.f() + "\".");
			}
			return P;
		}

		/// <summary>
		/// Sets a configuration for extra functionality for this class.
		/// </summary>
		/// <param name="setting">PropertySetting The given property.</param>
		/// <returns>Property value. </returns>
		/// <exception cref="RBi">If the config has void qualifiers or not supported.</exception>
		///
		public string M(string setting)
		{
			return QZ(new RHB(setting));
		}


		/// <summary>
		/// Melakukan pemetaan GP.
		/// </summary>
		///
		public virtual void GP(RBi error)
		{
			if (error != null)
			{
				FG(error.U(), error.T());
			}
			else
			{
				FG(0, "OK");
			}
		}


		/// <summary>
		/// Melakukan pemetaan FG.
		/// </summary>
		///
		public virtual void FG(int code, string message)
		{ }


		/// <summary>
		/// Melakukan pemetaan T.
		/// </summary>
		///
		public int T(string text)
		{
			return text.Length;
		}


		/// <summary>
		/// Melakukan pemetaan K.
		/// </summary>
		///
		public virtual int K(string first, string second)
		{
			return System.String.Compare(first, second, System.StringComparison.Ordinal);
		}


		/// <summary>
		/// Melakukan pemetaan q.
		/// </summary>
		///
		public virtual int q(string first, string second)
		{
			return K(first.ToLower(System.Globalization.CultureInfo.InvariantCulture), second.ToLower(System.Globalization.CultureInfo.InvariantCulture));
		}


		/// <summary>
		/// Melakukan pemetaan U.
		/// </summary>
		///
		public virtual int U(string first, string second, int length)
		{
			int firstLength = System.Math.Min(first.Length, length);
			int secondLength = System.Math.Min(second.Length, length);
			return K(RHz.Nv(first.ToLower(System.Globalization.CultureInfo.InvariantCulture), 0, firstLength), RHz.Nv(second.ToLower(System.Globalization.CultureInfo.InvariantCulture), 0, secondLength));
		}


		/// <summary>
		/// Melakukan pemetaan p.
		/// </summary>
		///
		public virtual int p(string first, string second, int length)
		{
			int firstLength = System.Math.Min(first.Length, length);
			int secondLength = System.Math.Min(second.Length, length);
			return K(RHz.Nv(first, 0, firstLength), RHz.Nv(second, 0, secondLength));
		}


		/// <summary>
		/// Melakukan pemetaan n.
		/// </summary>
		///
		public int n(string text)
		{
			if (text == null || text.Length == 0)
			{
				return 0;
			}
			int start = 0;
			int end = 0;
			if ('-' == text[0])
			{
				start++;
			}
			else if ('+' == text[0])
			{
				start++;
			}
			end = start;
			for (; end < text.Length; end++)
			{
				if (text[end] < '0' || text[end] > '9')
				{
					break;
				}
			}
			try
			{
				if ('-' == text[0])
				{
					start--;
				}
				return System.Int32.Parse(RHz.Nv(text, start, end));
			}
			catch (System.Exception)
			{
				return 0;
			}
		}


		/// <summary>
		/// Melakukan pemetaan J.
		/// </summary>
		///
		public int J(string text)
		{
			return n(text);
		}


		/// <summary>
		/// Melakukan pemetaan U.
		/// </summary>
		///
		public long U(string text)
		{
			if (text == null || text.Length == 0)
			{
				return 0L;
			}
			int start = 0;
			int end = 0;
			if ('-' == text[0])
			{
				start++;
			}
			else if ('+' == text[0])
			{
				start++;
			}
			end = start;
			for (; end < text.Length; end++)
			{
				if (text[end] < '0' || text[end] > '9')
				{
					break;
				}
			}
			try
			{
				if ('-' == text[0])
				{
					start--;
				}
				return System.Int64.Parse(RHz.Nv(text, start, end));
			}
			catch (System.Exception)
			{
				return 0L;
			}
		}


		/// <summary>
		/// Melakukan pemetaan p.
		/// </summary>
		///
		public static string p(bool value)
		{
			if (value == false)
			{
				return "0";
			}
			return "1";
		}


		/// <summary>
		/// Melakukan pemetaan q.
		/// </summary>
		///
		public static string q(int value)
		{
			return value.ToString() ?? "";
		}


		/// <summary>
		/// Melakukan pemetaan f.
		/// </summary>
		///
		public static string f(string text)
		{
			return text;
		}
	}
}
