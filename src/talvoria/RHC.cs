namespace talvoria
{
	using System;

	/// <summary>This is the standard string helpers for all RootHelper components.</summary>
	internal class RHC
	{
		public static byte[] V = new byte[0];

		/// <returns>Line break of this plaform.</returns>
		public static string Y()
		{
			return System.Environment.NewLine;
		}


		/// <returns>Name of this plaform.</returns>
		public static string h()
		{
			return "DN5";
		}


		/// <returns>Platform description.</returns>
		public static string U()
		{
			return ".NET Standard";
		}


		/// <returns>Version of this plaform.</returns>
		public static int g()
		{
			return 6;
		}


		/// <summary>Eol platform dependent.</summary>
		public static string lbb = Y();

		/// <summary>
		/// Platform line break as bytes.
		/// </summary>
		///
		public static byte[] q = RHz.Hf(lbb);

		/// <summary>
		/// Name of this platform.
		/// </summary>
		///
		public static string u = h();

		/// <summary>Empty string.</summary>
		///
		public const string E = "";

		/// <summary>``Car Riage Return char.</summary>
		public const char laq = '\r';


		/// <summary>`Line Feed char.</summary>
		public const char Q = '\n';


		/// <summary>`White space.</summary>
		public const char a = ' ';


		/// <summary>`Tab char.</summary>
		public const char H = '\t';


		/// <summary>`Colon character.</summary>
		public const char l = ':';


		/// <summary>`Bytes Carriage Return.</summary>
		///
		public const byte lar = 13;


		/// <summary>`Bytes Linefeed.</summary>
		///
		public const byte m = 10;


		/// <summary>`Bytes white-space.</summary>
		///
		public const byte T = 32;


		/// <summary>`Bytes Tab.</summary>
		///
		public const byte las = 9;


		/// <summary>`Bytes colon.</summary>
		///
		public const byte lat = 58;


		/// <summary>`Carriage Return character in String.</summary>
		public static string lau = "\r";


		/// <summary>`Line Feed character in String.</summary>
		public static string lav = "\n";


		/// <summary>`Colon character in String.</summary>
		public static string law = ":";


		/// <summary>
		/// CRLF String represent. `CarriageReturnLineFeed = CarriageReturn + LineFeed.
		/// </summary>
		///
		public static string lax = lau + lav;


		/// <summary>
		/// Carriage-Return Character
		/// </summary>
		public static byte[] lay = new byte[]{13};


		/// <summary>
		/// Line-Feed Character
		/// </summary>
		public static byte[] laz = new byte[]{10};


		/// <summary>
		/// White space
		/// </summary>
		public static byte[] A = new byte[]{32};


		/// <summary>
		/// Tab
		/// </summary>
		public static byte[] lba = new byte[]{9};


		/// <summary>
		/// CR-LF Flag
		/// </summary>
		public static byte[] d = new byte[]{13, 10};


		/// <summary>
		/// Carriage-Return/Line-Feed;Carriage-Return/Line-Feed
		/// </summary>
		public static byte[] O = new byte[]{13, 10, 13, 10};


		/// <summary>Backslash string.</summary>
		public const string b = "\\";


		/// <summary>
		/// Array character for handling char based read and write pointer.
		/// </summary>
		public static char[] I = new char[0];
	}
}
