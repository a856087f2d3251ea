using System;
using System.IO;
using System.Globalization;

namespace talvoria
{
	/// <summary>
	/// iBC  - Task log
	///
	/// <H3>Description</H3>
	/// <P>
	/// Task logs contain the data written by a single task.  The log
	/// directory is resolved from the log directory format and the log
	/// file name from the log file name format; both may hold tags
	/// such as %Timestamp%, %Date% and %Date:fmt%.</P>
	///
	/// <DL>
	/// <DT>Notes:
	///     <DD>
	///         <OL>
	///         <LI>Log file names are unique.  If a log file of the same
	///             name exists, a "-n" suffix is added.
	///         <LI>Temporary log file names are created in the system
	///             temp directory while no log file has been created.
	///         </OL>
	/// </DL>
	/// </summary>
	//
	//  Class overview
	//  --------------
	internal sealed class iBC : ROO
	{
		////////////////////////////////////////////////////////////////////////
		//
		// Constructors
		//
		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Constructor.
		/// </summary>
		///
		/// <param name="ns">Optional properties reader.</param> 
		//
		//  CONSTRUCTOR new iBC()
		//  ---------------------
		public iBC(iBz ns)
		{
			m_ns = ns;
		} // CONSTRUCTOR new iBC()


		////////////////////////////////////////////////////////////////////////
		//
		// Class constants
		//
		////////////////////////////////////////////////////////////////////////

		private const string s_TIMESTAMPFMT = "yyyy-MM-dd-HH-mm-ss-fff";


		////////////////////////////////////////////////////////////////////////
		//
		// Class methods
		//
		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Static method to create a timestamp string based on the standard
		/// timestamp format.
		/// </summary>
		///
		/// <returns>Timestamp string.</returns>
		//
		//  STATIC FUNCTION GetTimestampStr()
		//  ---------------------------------
		public static string T()
		{
			return iGj.f(s_TIMESTAMPFMT);
		} // STATIC FUNCTION GetTimestampStr()


		/// <summary>
		/// Static method to create a timestamp string in the default
		/// format.
		/// </summary>
		///
		/// <returns>Timestamp string.</returns>
		//
		//  STATIC FUNCTION GetDefaultTimestampStr()
		//  ----------------------------------------
		public static string J()
		{
			return iGj.f("");
		} // STATIC FUNCTION GetDefaultTimestampStr()


		/// <summary>
		/// Static method to create a timestamp (if an input timestamp
		/// is empty then the default timestamp is used).
		/// </summary>
		///
		/// <param name="fmt">Timestamp format.</param> 
		///
		/// <returns>The timestamp created by fmt.</returns>
		//
		//  STATIC FUNCTION GetTimestampStr()
		//  ---------------------------------
		public static string U(string fmt)
		{
			if (fmt == null || fmt.Trim().Length == 0)
			{
				return J();
			}
			return iGj.f(fmt);
		} // STATIC FUNCTION GetTimestampStr()


		////////////////////////////////////////////////////////////////////////
		//
		// Properties/Attributes
		//
		////////////////////////////////////////////////////////////////////////

		private string m_FileName = "";

		/// <summary>
		/// Clear the name of the log file.
		/// </summary>
		//
		//  METHOD ClearFileName()
		//  ----------------------
		public void M()
		{
			m_FileName = "";
		} // METHOD ClearFileName()


		/// <summary>
		/// Name of the log file.
		/// </summary>
		//
		//  METHOD GetFileName()
		//  --------------------
		public string s()
		{
			return m_FileName;
		} // METHOD GetFileName()


		/// <summary>
		/// Flag to determine if log file has been successfully
		/// created.
		/// </summary>
		//
		//  METHOD Created()
		//  ----------------
		public bool Y()
		{
			return !m_FileName.Equals("");
		} // METHOD Created()


		/// <summary>
		/// Flag to determine if the log directory format is empty.
		/// </summary>
		//
		//  METHOD IsLogFmtEmpty()
		//  ----------------------
		public bool L()
		{
			return m_LogFmt.Length == 0;
		} // METHOD IsLogFmtEmpty()


		/// <summary>
		/// Name of the resolved log parent directory.
		/// </summary>
		//
		//  METHOD GetLogPath()
		//  -------------------
		public string n()
		{
			if (Y())
			{
			    return m_LogPath;
			}
			return m_LogFmt;
		} // METHOD GetLogPath()


		private string m_LogPath = "";

		/// <summary>
		/// Resolution of the log parent directory.
		/// </summary>
		//
		//  METHOD SetLogPath()
		//  -------------------
		public void p(string p)
		{
			m_LogPath = p;
		} // METHOD SetLogPath()


		private string m_LogFmt = "";

		/// <summary>
		/// Raw name of the log parent directory.
		/// </summary>
		//
		//  METHOD GetLogFmt()
		//  ------------------
		public string v()
		{
			return m_LogFmt;
		} // METHOD GetLogFmt()


		/// <summary>
		/// Set the log parent directory name.
		/// </summary>
		//
		//  METHOD SetLogFmt()
		//  ------------------
		public void R(string f)
		{
			m_LogFmt = f;
		} // METHOD SetLogFmt()


		private string m_LogFileFmt = "%Timestamp%";

		/// <summary>
		/// Raw name of the log file.
		/// </summary>
		//
		//  METHOD GetLogFileFmt()
		//  -----------------------
		public string w()
		{
			return m_LogFileFmt;
		} // METHOD GetLogFileFmt()


		/// <summary>
		/// Sets the raw name for the log file.
		/// </summary>
		//
		//  METHOD SetLogFileFmt()
		//  -----------------------
		public void L(string f)
		{
			m_LogFileFmt = f;
		} // METHOD SetLogFileFmt()


		private bool m_FileNameOnly = false;
		
		/// <summary>
		/// Flag to reserve only the log file name: the log file created
		/// by the create method is deleted again.
		/// </summary>
		//
		//  METHOD GetIncludeFileNameOnly()
		//  -------------------------------
		public bool h()
		{
			return m_FileNameOnly;
		} // METHOD GetIncludeFileNameOnly()


		/// <summary>
		/// Sets the flag to reserve only the log file name.
		/// </summary>
		//
		//  METHOD SetIncludeFileNameOnly()
		//  -------------------------------
		public void a(bool b)
		{
			m_FileNameOnly = b;
		} // METHOD SetIncludeFileNameOnly()


		////////////////////////////////////////////////////////////////////////
		//
		// Methods
		//
		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Insert a string into the log file.
		/// </summary>
		///
		/// <param name="file">Suffix of the file to log to.</param> 
		/// <param name="msg">String to put into the log file.</param> 
		//
		//  METHOD Log()
		//  -------------------------
		public void I(string file, string msg)
		{
			if (msg == null || msg.Length == 0)
			{
				return;
			}
			byte[] m = RHz.Hf(msg);
			WriteLogFile(file, m, 0, m.Length);
			WriteOptionalLogString(file, m, 0, m.Length, true);
		} // METHOD Log()


		/// <summary>
		/// Log bytes to the log file.
		/// </summary>
		///
		/// <param name="file">Suffix of the file to log to.</param> 
		/// <param name="data">Bytes to log.</param> 
		//
		//  METHOD Log()
		//  -------------------------
		public void U(string file, byte[] data)
		{
			c(file, data, 0, data.Length);
		} // METHOD Log()


		/// <summary>
		/// Log bytes to the log file.
		/// </summary>
		///
		/// <param name="file">Suffix of the file to log to.</param> 
		/// <param name="data">Bytes to log.</param> 
		/// <param name="start">Log buffer start to log.</param> 
		/// <param name="numBytes">Number of bytes to log.</param> 
		//
		//  METHOD Log()
		//  -------------------------
		public void c(string file, byte[] data, int start, int numBytes)
		{
			if (data == null || start >= data.Length || numBytes <= 0)
			{
				return;
			}
			numBytes = System.Math.Min(data.Length - start, numBytes);
			if (numBytes <= 0)
			{
				return;
			}
			WriteLogFile(file, data, start, numBytes);
			WriteOptionalLogString(file, data, start, numBytes, false);
		} // METHOD Log()


		/// <summary>
		/// Primary entry to create the log directory and a uniquely
		/// named log file. Exceptions are thrown if there is a problem
		/// creating the files.
		/// </summary>
		//
		//  METHOD CreateLogFile()
		//  ----------------------
		public void c()
		{
			m_LogPath = ApplyTags(m_ns, m_LogFmt);
			String pd = m_LogPath;
			try
			{
				pd = new RBz(pd).bb();
				if (!pd.EndsWith(RBz.e_.ToString() ?? "", StringComparison.Ordinal))
				{
				    pd += RBz.e_.ToString();
				}
				RBz dir = new RBz(pd);
				dir.bS();
			}
			catch (Exception e)
			{
				string m = "Cannot create log directory \"" + pd + "\": "
				    + RBi.U(e);
				throw new RBi(701, m);
			}

			String logPath = m_LogFileFmt;
			if (logPath == null || logPath.Length <= 0)
			{
				logPath = "%Timestamp%";
			}
			logPath = pd + ApplyTags(m_ns, logPath);

            lock (s_logIdLockObj)
			{
				RBz lp = new RBz(logPath + ".log");
				try
				{
					if (lp.w() || !lp.bI())
					{
						int i = 2;
						bool b = false;
						for (; i <= 2000; i++)
						{
							lp = new RBz(logPath + "-" + i.ToString() + ".log");
							if (!lp.w() && lp.bI())
							{
								b = true;
								break;
							}
						}
						if (!b)
						{
							string m = "Cannot create log file in directory \""
								+ pd
								+ "\": access denied or too many duplicate logs detected.";
							throw new RBi(701, m);
						}
						logPath += ("-" + i.ToString());
					}
				}
				catch (IOException e)
				{
					string m = "Cannot create log file in directory \"" + pd + "\": "
						+ RBi.U(e);
					throw new RBi(701, m);
				}
			}
			m_FileName = logPath;
			if (m_FileNameOnly)
			{
			    try
			    {
			        RBz fil = new RBz(m_FileName + ".log");
			        fil.q();
			    }
				catch (Exception)
				{
				}
			}
		} // METHOD CreateLogFile()


		/// <summary>
		/// Get a temporary filename.
		/// </summary>
		/// <param name="ext">Extension of the temporary file.</param>
		/// <returns>The log file name with the extension, or a time stamped
		/// file name in the system temp directory if no log file has been
		/// created.</returns>
		//
		//  METHOD TempLogFileName()
		//  ------------------------
		public string g(string ext)
		{
		    if (m_FileName.Length != 0)
		    {
		        return m_FileName + ext;
		    }

			lock (s_fileLockObj)
			{
				String ts = T();
				string s = "";
				if (ts.Equals(s_lastTS))
				{
					s_count++;
					s = ts + s_count.ToString();
				}
				else
				{
					s_lastTS = ts;
					s_count = 0;
					s = ts;
				}
				String fn = s + ext;

                string p = Path.GetTempPath();
                return Path.Combine(p, fn);
			}
		} // METHOD TempLogFileName()


		////////////////////////////////////////////////////////////////////////
		//
		// Private Methods
		//
		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Map a raw string with tags to the actual value in logging.
		/// </summary>
		///
		/// <param name="lo">Properties reader.</param>
		/// <param name="logStr">Input string.</param>
		///
		/// <returns>Tag value which has substitutions for certain
		/// tags.</returns>
		//
		//  METHOD ApplyTags()
		//  ------------------
		//
		//  Notes:
		//  ------
		//  This method recognizes the following properties:
		//
		//    Tag                Description
		//    ---------------    -------------------------------------------
		//    %Timestamp%        current time stamp
		//    %Date%             current date
		//    %Date:fmt%         current date with user-specified fmt
		//    %other%            value from the properties reader, else kept
		//    other              no tags
		//
		private string ApplyTags(iBz lo, string logStr)
		{
			if (logStr == null || logStr.Length <= 1)
			{
				return logStr;
			}
			RCU f = new RCU();
			RCU tag = new RCU();
			bool inTag = false;
			foreach (char xc in logStr.ToCharArray())
			{
				if (inTag)
				{
					if (xc == '%')
					{
						inTag = false;
						string t = tag.p();
						tag.c(0);
						if (RHz.It(t, "Timestamp"))
						{
						    f.bO(T());
	                    }
						else if (RHz.It(t, "Date"))
						{
							f.bO(iGj.f("yyyy-MM-dd"));
						}
						else if (t.ToLower(CultureInfo.InvariantCulture).StartsWith("date:", StringComparison.Ordinal))
						{
							string dateFmt = RHz.IM(t, "date:".Length);
							f.bO(iGj.f(dateFmt));
						}
						else if (!lo.VF(f, t))
						{
						    // If not handled by any key reader.
						    f.bO("%" + t);
						    inTag = true;
						}
					}
					else
					{
						tag.bO(xc);
					}
				}
				else
				{
					if (xc == '%')
					{
						inTag = true;
					}
					else
					{
						f.bO(xc);
					}
				}
			}
			if (inTag)
			{
			    f.bO('%');
			}
			if (tag.U > 0)
			{
			    f.bO(tag.p());
			}
			return f.p();
		} // METHOD ApplyTags()


		//
		//  METHOD ExtToUpperCase()
		//  -----------------------
		private string ExtToUpperCase(string e)
		{
			if (e[0] == '.')
			{
                return RHz.IM(e, 1).ToUpper(CultureInfo.InvariantCulture);
			}
			return e.ToUpper(CultureInfo.InvariantCulture);
		} // METHOD ExtToUpperCase()


		//
		//  METHOD WriteLogFile()
		//  ---------------------
		private void WriteLogFile(string suffix, byte[] data, int start, int numBytes)
		{
		    if (m_FileName.Length == 0)
		    {
		        return;
		    }
			RCB log = null;
			try
			{
				log = new RCB((m_FileName + suffix), true);
				log.EN(data, start, numBytes);
			}
			catch (Exception e)
			{
				string m = "Unable to write log file " + m_FileName + ": "
					+ RBi.U(e);
				throw new RBi(701, m);
			}
			finally
			{
				if (log != null)
				{
					try
					{
						log.tG();
					}
					catch (Exception)
					{
					}
				}
			}
		} // METHOD WriteLogFile()


		//
		//  METHOD WriteOptionalLogString()
		//  -------------------------------
		//
		//  Notes:
		//  ------
		//  Passes the logged bytes to the properties reader, if any.  When
		//  trimCRLF is set, leading and trailing CRLF pairs are removed
		//  first and nothing is passed if no bytes remain.
		//
		private void WriteOptionalLogString(string fileSuffix, byte[] data,
		    int start, int numBytes, bool trimCRLF)
		{
			if (m_ns != null)
			{
				if (trimCRLF)
				{
					while (numBytes >= 2)
					{
						if (data[start] == RHH.laf[0] && data[start + 1] == RHH.laf[1])
						{
							start += 2;
							numBytes -= 2;
						}
						else if (data[start + numBytes - 2] == RHH.laf[0]
						    && data[start + numBytes - 1] == RHH.laf[1])
						{
                            numBytes -= 2;
						}
						else
						{
							break;
						}
					}
					if (numBytes <= 0)
					{
						return;
					}
				}

				if (start == 0 && numBytes == data.Length)
				{
					m_ns.kt(ExtToUpperCase(fileSuffix), data);
				}
				else
				{
					byte[] nd = new byte[numBytes];
					RBH.Y(data, start, nd, 0, numBytes);
					m_ns.kt(ExtToUpperCase(fileSuffix), nd);
				}
			}
		} // METHOD WriteOptionalLogString()


		//
		//  CLASS VARIABLES
		//  ---------------
		private iBz m_ns = null;


		//
		//  STATIC CLASS VARIABLES
		//  ----------------------
		//
		//  s_logIdLockObj
		//
		//  MEMBER: Object
		//  VALUE:  lock object used while a unique log file is created
		//
		//  s_fileLockObj
		//
		//  MEMBER: Object
		//  VALUE:  reference to a private lock object used to get a
		//          unique temp file name
		//
		//  s_lastTS, s_count
		//
		//  MEMBER: String, int
		//  VALUE:  s_lastTS: the timestamp of the previous temp file
		//                    name.
		//          s_count:  counter appended to temp file names created
		//                    with the same timestamp.
		//
		private static object s_logIdLockObj = new object();
		private static object s_fileLockObj = new object();
		private static string s_lastTS = "";
		private static int s_count = 0;


		////////////////////////////////////////////////////////////////////////
		//
		// Implementation of ROO
		//
		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Log bytes to the ".dat" file with the given suffix.
		/// </summary>
		//
		//  METHOD LogData()
		//  ----------------
		public void rr(string file, byte[] data, int start, int numBytes)
		{
			c(".dat" + file, data, start, numBytes);
		} // METHOD LogData()


		/// <summary>
		/// Log bytes to the file with the given suffix.
		/// </summary>
		//
		//  METHOD LogRaw()
		//  ---------------
		public void rO(string file, byte[] data, int start, int numBytes)
		{
			c(file, data, start, numBytes);
		} // METHOD LogRaw()


		//
		//  CLASS VARIABLES
		//  ---------------
		private bool m_LogStateAccess = false;
		
		/// <summary>
		/// Flag to determine if logStateAccess.
		/// </summary>
		//
		//  METHOD IsLogStateReadOnly()
		//  -------------------------
		public bool Ot()
		{
			return m_LogStateAccess;
		} // METHOD IsLogStateReadOnly()


		/// <summary>
		/// Sets the log state to be read only.
		/// </summary>
		///
		/// <param name="b">true to make the log state read only.</param>
		//
		//  METHOD SetLogStateReadOnly()
		//  ------------------------
		public void X(bool b)
		{
		    m_LogStateAccess = b;
		} // METHOD SetLogStateReadOnly()


		/// <summary>
		/// Get the number of logged actions.
		/// </summary>
		//
		//  METHOD GetLoggedActionCounts()
		//  ------------------------------
		public int OW()
		{
			return 0;
		} // METHOD GetLoggedActionCounts()


		/// <summary>
		/// Logged actions are not recorded by this log.
		/// </summary>
		//
		//  METHOD AddLoggedAction()
		//  ------------------------
		public void Ej(int inout, String action, String detail)
		{
		} // METHOD AddLoggedAction()
	} // class iBC
} // namespace talvoria
