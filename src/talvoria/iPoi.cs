/*
 * Wraps an XML parser and writer behind one object, and saves a parsed tree in a binary layout
 * that can be loaded back. iNA holds the input and output settings and feeds the parser from a
 * file, a caller-supplied stream or an in-memory string in ja. It opens the writer lazily through
 * OpenOutput on the first forwarded write call, routes named settings through QZ to the parser,
 * the writer or its own fields, and passes parser events on to an optional listener. iNB nodes
 * keep a doubly linked child list and resolve slash-separated path queries, with iNQ holding
 * attributes and iNC namespace pairs. iNj writes a tree depth-first after a two-byte signature,
 * and iNY reads that same layout back into a new tree.
 */
namespace talvoria
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Xml.Linq;
	using System.Xml.XPath;
	
	/// <summary>
	/// Owns one parser and one writer, both built in the constructor with this object as their
	/// first argument, and keeps the input source, output target and declaration settings that ja
	/// and OpenOutput consume.
	/// </summary>
	internal sealed class iNA:RHH, iPB, iPC
	{
		
		/// <summary>
		/// The same flag goes to the parser, then the writer, then the base class.
		/// </summary>
		override public void  kt(bool value)
		{
			this.parser.kt(value);
			writer.kt(value);
			base.kt(value);
		}
		
		public bool Y()
		{
			return this.parser.bu();
		}

		public void I(bool value)
		{
			this.parser.fn(value);
		}
		
		public string h()
		{
			return inputData;
		}
		public void  g(string value)
		{
			inputData = value;
		}
		
		public System.String U()
		{
			return RHz.HN(writer.f());
		}
		
		
		public void  p(string value)
		{
			inputBuffer = new System.Text.StringBuilder();
			inputBuffer.Append(value);
		}
		
		public System.String g()
		{
			return inputFile;
		}
		public void  Y(string value)
		{
			inputFile = value;
		}
		
		public string e()
		{
			return outputFile;
		}
		public void  w(string value)
		{
			outputFile = value;
		}
		
		public bool a()
		{
			return overwrite;
		}
		public void  q(bool value)
		{
			overwrite = value;
		}
		
		public bool v()
		{
			return this.parser.bv();
		}
		
		public void R(bool value)
		{
			this.parser.fz(value);
		}
		
		public int c()
		{
			return this.parser.Fg();
		}
		public RCi B()
		{
			return this.parser.bY();
		}
		
		public RCi n()
		{
			return new RCi();
		}
		
		public string D()
		{
			return this.parser.bT();
		}
		/// <summary>
		/// The value is never stored; the call only throws error 702 when RHz.Lx returns false for
		/// it. The setters o, L and T below follow the same pattern.
		/// </summary>
		public void  v(string value)
		{
			if (!(RHz.Lx(value)))
			{
				throw new RBi(702, "Not yet implemented.");
			}
		}
		
		public iNB z()
		{
			return this.parser.enx;
		}
		
		public string jk()
		{
			return this.parser.FI();
		}
		
		public string jj()
		{
			return this.parser.Fw();
		}
		
		public void  c(string value)
		{
			this.parser.Bj(value);
		}
		
		public string jY()
		{
			return this.parser.bc();
		}
		
		public string jh()
		{
			return this.parser.FY();
		}
		
		public void  o(string value)
		{
			if (!(RHz.Lx(value)))
			{
				throw new RBi(702, "Not yet implemented.");
			}
		}
		
		public string jU()
		{
			return this.parser.bz();
		}
		
		public void  L(string value)
		{
			if (!(RHz.Lx(value)))
			{
				throw new RBi(702, "Not yet implemented.");
			}
		}
		
		public string jl()
		{
			return this.parser.Fp();
		}
		
		public void  T(string value)
		{
			if (!(RHz.Lx(value)))
			{
				throw new RBi(702, "Not yet implemented.");
			}
		}
		
		public RCi jg()
		{
			return this.parser.bA();
		}
		
		public RCi jP()
		{
			return this.parser.bd();
		}
		
		public iNH je()
		{
			return xmlDeclaration;
		}
		public void  K(iNH value)
		{
			xmlDeclaration = value;
		}

		/// <summary>
		/// Restores every input and output field to its initial value, resets the XML declaration
		/// to version 1.0, utf-8, standalone, and resets both the parser and the writer. The
		/// constructor calls this, so a fresh object starts in the same state as one that has been
		/// reset.
		/// </summary>
		public void ji()
		{
			inputData = "";
			inputBuffer = new System.Text.StringBuilder();
			inputFile = "";
			outputFile = "";
			
			xmlDeclaration.g();
			
			overwrite = false;
			closeInput = false;
			outputStarted = false;
			includeXmlDeclaration = true;
			
			this.parser.NS();
			writer.xx();
		}
		
		/// <summary>
		/// A caller-supplied stream or a file name takes precedence over inputData. Only when
		/// neither is present is the whole string handed to the parser in one call.
		/// </summary>
		public void  ja()
		{
			if (this.inputStream != null || base.T(inputFile) > 0)
			{
				try
				{
					//  Reset the Parser after each document process
					this.parser.NS();
					
					//  Open InputStream
					if (base.T(inputFile) > 0)
					{
						// A file name replaces any stream set through bd. Streams this method
						// opens itself are always closed afterwards.
						this.inputStream = new RCH(inputFile);
						closeInput = true;
					}
					else
					{
						// A stream supplied by the caller is closed only when the
						// CloseInputStreamAfterProcess setting is true, which is its default.
						closeInput = closeInputStreamAfterProcess;
					}
					
					System.IO.TextReader stream = RBR.R(this.inputStream, base.u.o());
					
					// The buffer holds 4096 * 32 = 131072 characters. Each chunk goes to the
					// parser as soon as it is read, so chunk boundaries fall wherever the reader
					// stops, not on markup boundaries.
					char[] cbuf = new char[4096 * 32];
					int charRead = 0;
					while ((charRead = stream.Read(cbuf, 0, cbuf.Length)) > 0)
					{
						string tmp = new string(cbuf, 0, charRead);
						this.parser.fI(tmp);
					}
				}
				catch (System.IO.IOException e)
				{
					// Read failures become RBi with code RHH.X, and the message names inputFile,
					// which is empty when the data came from a caller stream.
					throw new RBi(RHH.X, "Can't read file \"" + inputFile + "\": " + RBi.U(e));
				}
				finally
				{
					// close input stream
					if (closeInput && this.inputStream != null)
					{
						try
						{
							this.inputStream.tG();
						}
						catch (System.IO.IOException)
						{
						}
						// Clearing the field makes the next ja call use inputFile or inputData
						// unless a new stream is set through bd.
						this.inputStream = null;
					}
				}
			}
			else
			{
				// Only inputData is parsed here; the text stored by p is not read by this method.
				this.parser.fI(inputData);
			}
		}
		
		/// <summary>
		/// Clearing outputStarted makes the next write call run OpenOutput again, which reopens the
		/// target and writes the declaration again.
		/// </summary>
		public void jv()
		{
			writer.xP();
			outputStarted = false;
		}

		public void M(string first, string second)
		{
			// Every write method calls OpenOutput first, so the output target and the declaration
			// are set up before the first content reaches the writer.
			OpenOutput();
			writer.D(first, second);
		}
		
		public void jQ()
		{
			OpenOutput();
			writer.xN();
		}
		
		public void f(string first, string second, string third)
		{
			OpenOutput();
			writer.T(first, second, third);
		}
		
		public void z(string value)
		{
			OpenOutput();
			writer.DN(value);
		}
		
		public void bI(System.String value)
		{
			OpenOutput();
			writer.z(value);
		}
		
		public void B(string first, string second, string third)
		{
			OpenOutput();
			writer.B(first, second, third);
		}
		
		public void bb(System.String value)
		{
			OpenOutput();
			writer.q(value);
		}
		
		public void bF(System.String value)
		{
			OpenOutput();
			writer.s(value);
		}
		
		public void bg(System.String value)
		{
			throw new RBi(702, "Not yet implemented.");
		}
		
		public void jc()
		{
			this.parser.fB(true);
		}
		
		public void jm()
		{
			this.parser.fB(false);
		}
		
		public void bp(System.String value)
		{
			throw new RBi(702, "Not yet implemented.");
		}
		
		public void bj(System.String value)
		{
			this.parser.fX(value);
		}
		
		public void bm(System.String value)
		{
			this.parser.fU(value);
		}
		public void bd(RCD stream)
		{
			this.inputStream = stream;
		}
		public void bY(RCD stream)
		{
			this.outputStream = stream;
		}
		
		public bool bS(System.String value)
		{
			return this.parser.Bo(value);
		}
		
		public bool bA(System.String value)
		{
			return this.parser.fd(value);
		}
		
		public System.String bw(System.String value)
		{
			return this.parser.fo(value);
		}
		
		public void  jF()
		{
			this.parser.bj();
		}
		
		/// <summary>
		/// When setting.T() is true, a branch returns the current value as text. Otherwise it
		/// applies the value taken from setting.U(), w() or D() and falls through to return an
		/// empty string. Names not listed here go to base.QZ.
		/// </summary>
		protected internal override System.String QZ(RHB setting)
		{
			// These six names are handled entirely by the parser's own QZ, both for reading and
			// for setting.
			if (setting.w("HTMLComments") || setting.w("ErrorOnEmptyAttr") || setting.w("CheckPendingException") || setting.w("CurrentElementOffset") || setting.w("ValidateLessThanSign") || setting.w("AllowReservedCharacters"))
			{
				return this.parser.QZ(setting);
			}
			else if (setting.w("IgnoreBadAttributePrefixes"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.L());
				}
				else
				{
					this.parser.R(setting.U());
				}
			}
			else if (setting.w("IgnoreBadElementPrefixes"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.T());
				}
				this.parser.v(setting.U());
			}
			else if (setting.w("CacheContent"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.bm());
				}
				this.parser.fw(setting.U());
			}
			else if (setting.w("ResolveXPathOnSet"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.o());
				}
				this.parser.g(setting.U());
			}
			else if (setting.w("CustomNamespace"))
			{
				if (setting.T())
				{
					return "";
				}
				this.parser.e(setting.w());
			}
			else if (setting.w("PreserveWhitespace"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.Y());
				}
				this.parser.c(setting.U());
			}
			else if (setting.w("HasXPath") && !setting.T())
			{
				return System.Convert.ToString(this.parser.Bo(setting.w()));
			}
			else if (setting.w("AllowLeadingDigit"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.bx());
				}
				this.parser.fm(setting.U());
			}
			else if (setting.w("FlushOnEOL"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.bR());
				}
				this.parser.fl(setting.U());
			}
			else if (setting.w("XContents") && setting.T())
			{
				return this.parser.bo();
			}
			else if (setting.w("CloseInputStreamAfterProcess"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(closeInputStreamAfterProcess);
				}
				closeInputStreamAfterProcess = setting.U();
			}
			else if (setting.w("CloseStream") || setting.w("CloseOutputStreamAfterProcess"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(closeOutputStreamAfterProcess);
				}
				closeOutputStreamAfterProcess = setting.U();
			}
			else if (setting.w("QuoteChar"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(writer.L());
				}
				// Only the first character of the supplied text is used, so an empty string throws
				// IndexOutOfRangeException.
				writer.a(setting.w()[0]);
			}
			else if (setting.w("EOL"))
			{
				if (setting.T())
				{
					return writer.v() ?? "";
				}
				writer.R(setting.w());
			}
			else if (setting.w("IncludeXMLDeclaration"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(includeXmlDeclaration);
				}
				includeXmlDeclaration = setting.U();
			}
			else if (setting.w("Indent"))
			{
				if (setting.T())
				{
					return writer.B() ?? "";
				}
				writer.v(setting.w());
			}
			else if (setting.w("ExtraSpaceChars"))
			{
				if (setting.T())
				{
					return this.parser.bE() ?? "";
				}
				this.parser.fv(setting.w());
			}
			else if (setting.w("ExtraNameChars"))
			{
				if (setting.T())
				{
					return this.parser.bq() ?? "";
				}
				this.parser.fR(setting.w());
			}
			else if (setting.w("Offset"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.bN());
				}
			}
			else if (setting.w("IncludeElementPrefix"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.q());
				}
				this.parser.a(setting.U());
			}
			else if (setting.w("DisableEvalEntityEvent"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.R());
				}
				this.parser.q(setting.U());
			}
			else if (setting.w("FireAttributeEvent"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.v());
				}
				this.parser.U(setting.U());
			}
			else if (setting.w("StringProcessingOptions"))
			{
				if (setting.T())
				{
					return System.Convert.ToString(this.parser.c());
				}
				// This is the only setting whose new value comes from setting.D() instead of U()
				// or w().
				this.parser.w(setting.D());
			}
			else if (setting.w("RawText") && setting.T())
			{
				return this.parser.K();
			}
			else
			{
				return base.QZ(setting);
			}
			// Reached by every set request that a branch above handled, and by the read-only
			// branches when asked to set.
			return "";
		}
		
		/// <summary>
		/// Runs its body once per output session, guarded by outputStarted, which jv and ji clear.
		/// </summary>
		private void  OpenOutput()
		{
			if (!outputStarted)
			{
				if (base.T(outputFile) > 0)
				{
					RBz file = new RBz(outputFile);
					// An existing output file is refused unless the Overwrite flag is true. The
					// check is made only for a non-empty file name, so stream output skips it.
					if (!(overwrite) && file.w())
					{
						throw new RBi(304, "OutputFile already exists and Overwrite is False.");
					}
				}
				
				//  Open OutputStream
				writer.f(outputFile);
				//  Set output stream
				writer.w(this.outputStream);
				//  Set CloseOutputStreamAfterProcess
				writer.K(closeOutputStreamAfterProcess);
				
				//  XMLDecl
				if (!(xmlDeclaration.a()) && includeXmlDeclaration)
				{
					// The declaration is written only when the version is non-empty and
					// IncludeXMLDeclaration is true. It passes the version, the negated RHz.Lx
					// result for the encoding, and the standalone flag.
					writer.n(xmlDeclaration.s(), !(RHz.Lx(xmlDeclaration.h())), xmlDeclaration.w());
				}
				// Set only after every step above succeeded, so a throw on an existing file leaves
				// the next write call to try again.
				outputStarted = true;
			}
		}
		
		/// <summary>
		/// This and the event methods below pass each event to the listener unchanged, and drop it
		/// when the constructor received no iPH.
		/// </summary>
		public void  EF(string text)
		{
			if (listener != null)
			{
				listener.OS(((string) text));
			}
		}
		
		public void  Sj(string first, string second)
		{
			if (listener != null)
			{
				listener.SG(((string) first), ((string) second));
			}
		}
		
		public void  EW(string text)
		{
			if (listener != null)
			{
				listener.OG(((string) text));
			}
		}
		
		public void  EA(string text)
		{
			if (listener != null)
			{
				listener.OV(((string) text));
			}
		}
		
		public void  Sb(string text, string[] values)
		{
			if (listener != null)
			{
				listener.SS(((string) text), ((string[]) values));
			}
		}
		
		public void  yP(string first, string second, string third, bool flag)
		{
			if (listener != null)
			{
				listener.yO(((string) first), ((string) second), ((string) third), flag);
			}
		}
		
		public void  yk(string first, string second, string third, bool flag)
		{
			if (listener != null)
			{
				listener.yr(((string) first), ((string) second), ((string) third), flag);
			}
		}
		
		public void  Ey(string text)
		{
			if (listener != null)
			{
				listener.Ox(((string) text));
			}
		}
		
		public void  Et(string text)
		{
			if (listener != null)
			{
				listener.Om(((string) text));
			}
		}
		
		public void  SH(string first, string second)
		{
			if (listener != null)
			{
				listener.Sm(((string) first), ((string) second));
			}
		}
		
		public void  EN(string text)
		{
			if (listener != null)
			{
				listener.Ou(((string) text));
			}
		}
		
		public override void  FG(int code, string text)
		{
			if (listener != null)
			{
				listener.Sd(code, ((string) text));
			}
		}
		
		public void  bq(System.String text)
		{
			if (listener != null)
			{
				listener.Oi(((string) text));
			}
		}
		
		private iwG writer;
		private bool overwrite;
		/// <summary>
		/// True only while ja processes a stream that must be closed when it finishes.
		/// </summary>
		private bool closeInput;
		private RCD inputStream;
		private RCD outputStream;
		/// <summary>
		/// Marks that OpenOutput has already prepared the writer for the current session.
		/// </summary>
		private bool outputStarted;
		private iNz parser;
		private iNH xmlDeclaration = new iNH();
		/// <summary>
		/// The text parsed by ja when neither an input stream nor an input file is set.
		/// </summary>
		private string inputData = "";
		private System.Text.StringBuilder inputBuffer = new System.Text.StringBuilder();
		private string inputFile = "";
		private string outputFile = "";
		/// <summary>
		/// Default for closing caller-supplied input streams; files opened by ja itself are always
		/// closed.
		/// </summary>
		private bool closeInputStreamAfterProcess = true;
		private bool closeOutputStreamAfterProcess = true;
		private bool includeXmlDeclaration = true;
		/// <summary>
		/// Stays null when the object passed to the constructor is not an iPH, which silences every
		/// event method.
		/// </summary>
		private iPH listener;
		
		/// <summary>
		/// The parser and writer must exist before ji runs, because ji resets both.
		/// </summary>
		public iNA(System.Object listener, System.Object owner):base(owner)
		{
			if (listener is iPH)
			{
				this.listener = (iPH) listener;
			}
			parser = new iNz(this, owner);
			writer = new iwG(this, owner);
			try
			{
				// An RBi thrown during the initial reset is swallowed, so construction itself does
				// not fail on it.
				ji();
			}
			catch (RBi)
			{
			}
		}
	}
	
	/// <summary>
	/// Holds one attribute as name, namespace URI, prefix and value, all set to empty strings by
	/// the parameterless constructor.
	/// </summary>
	internal sealed class iNQ : RBk
	{
		internal System.String L;
		internal System.String b;
		internal System.String y;
		internal System.String J;
		public iNQ(string name, string namespaceUri, string prefix, string value)
		{
			L = name;
			this.b = namespaceUri;
			this.y = prefix;
			this.J = value;
		}
		
		public iNQ()
		{
			L = "";
			this.b = "";
			this.y = "";
			this.J = "";
		}
		
		public System.String h()
		{
			return L;
		}
		public void  Y(string name)
		{
			L = name;
		}
		
		public System.String e()
		{
			return this.b;
		}
		public void  h(string namespaceUri)
		{
			this.b = namespaceUri;
		}
		
		public System.String v()
		{
			return y;
		}
		
		public System.String D()
		{
			return this.J;
		}
		public void  U(System.String value)
		{
			this.J = value;
		}
		
		/// <summary>
		/// A name with a colon after its first character is compared against prefix:name, anything
		/// else against the local name alone. For prefix x and name id, both "x:id" and "id" match.
		/// </summary>
		public bool g(System.String name)
		{
			if (name.IndexOf(':') > 0)
			{
				return name.Equals(this.y + ":" + L);
			}
			else
			{
				return name.Equals(L);
			}
		}
		
		/// <summary>
		/// A string is matched by g. Another iNQ is equal when its namespace URI and local name
		/// match, regardless of prefix or value.
		/// </summary>
		public override bool Equals(System.Object other)
		{
			if (other is string)
			{
				return g((System.String) other);
			}
			else if (other is iNQ)
			{
				iNQ ot = (iNQ) other;
				return this.b.Equals(ot.b) && L.Equals(ot.L);
			}
			return base.Equals(other);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		public override System.String ToString()
		{
			RCU sb = new RCU();
			if (this.y.Length > 0)
			{
				sb.bO(this.y + ":");
			}
			//  Note: this is wrong if the value contains both single and double quotes
			char q = (this.J.IndexOf('\"') >= 0)?'\'':'"';
			sb.bO(L + "=" + q + this.J + q);
			return sb.p();
		}
		
		public override System.Object Clone()
		{
			return MemberwiseClone();
		}
	}
	
	/// <summary>
	/// Serialises the tree of an iNz to a file in the layout that iNY reads.
	/// </summary>
	internal sealed class iNj
	{
		public const byte t = 7;
		public const byte emc = 2;

		/// <summary>
		/// The file is created or truncated, then the signature and the whole tree are written
		/// starting from src.enw. Any failure is rethrown as RBi, and errors while closing are
		/// ignored.
		/// </summary>
		public void v(iNz src, System.String fName)
		{
			RCD os = null;
			try
			{
				os = (RCD) RBz.v(fName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
				WriteSignature(os);
				//  write root node
				iNB node = src.enw;
				this.WriteNode(os, node);
			}
			catch (System.Exception e)
			{
				throw new RBi(e);
			}
			finally
			{
				// close OutputStream
				if (os != null)
				{
					try
					{
						os.tG();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
		
		public void  e(iNz src, RCD fw)
		{
		}
		
		private void WriteSignature(RCD os)
		{
			// The two signature bytes are the constants t and emc, which ReadSignature checks for
			// as 7 and 2.
			byte[] signature = new byte[]{t, emc};
			os.EN(signature, 0, signature.Length);
		}
		
		/// <summary>
		/// Each node is written as tag, namespace, content text, attribute count, the attributes,
		/// child count and then each child recursively. The depth of recursion equals the depth of
		/// the tree.
		/// </summary>
		private void  WriteNode(RCD os, iNB node)
		{
			WriteString(os, node.J()); // tag
			WriteString(os, node.g()); // namespace
			WriteString(os, System.Convert.ToString(node.emg));
			
			WriteInt(os, node.j.T()); // attributes.length
			for (int index = 0; index < node.j.T(); index++)
			{
				iNQ attribute = (iNQ) node.j.s(index);
				WriteAttribute(os, attribute);
			}
			// The count comes from childCount, while the loop below follows the sibling links. The
			// reader relies on both describing the same children.
			WriteInt(os, node.tR()); // childNodes.length
			
			for (iNB n = node.tv(); n != null; n = n.tB())
			{
				WriteNode(os, n);
			}
		}
		
		private void  WriteNamespace(RCD os, iNC node)
		{
			WriteString(os, node.B()); // prefix
			WriteString(os, node.D()); // uri
		}
		
		private void  WriteAttribute(RCD os, iNQ node)
		{
			System.String prefix = node.v();
			if (prefix != null && prefix.Length > 0)
			{
				WriteString(os, prefix + ":" + node.h()); // name
			}
			else
			{
				WriteString(os, node.h()); // name
			}
			WriteString(os, node.e()); // namespace
			WriteString(os, node.D()); // value
		}
		
		/// <summary>
		/// Null and empty strings are both written as a zero length with no bytes after it, so both
		/// read back as "".
		/// </summary>
		private void  WriteString(RCD os, System.String s)
		{
			if (s == null || s.Length == 0)
			{
				WriteInt(os, 0);
				return ;
			}
			
			// The length written is the string's character count, followed by the bytes that
			// RHz.Hf produces for it.
			WriteInt(os, s.Length);
			byte[] cBytes = RHz.Hf(s);
			os.EN(cBytes, 0, cBytes.Length);
		}
		
		/// <summary>
		/// Every count and length goes through RHz.HZ, and RHz.L decodes it when reading, taking
		/// four bytes.
		/// </summary>
		private void  WriteInt(RCD os, int txtLen)
		{
			byte[] lenBytes = RHz.HZ(txtLen);
			os.EN(lenBytes, 0, lenBytes.Length);
		}
	}
	
	/// <summary>
	/// Loads a tree written by iNj into an iNz. One instance keeps its namespace list across calls.
	/// </summary>
	internal sealed class iNY
	{
		internal const int A = 4;

		/// <summary>
		/// Opening the file fails with RBi before anything is read; otherwise the stream is always
		/// closed after loading.
		/// </summary>
		public void  Y(iNz src, System.String fName)
		{
			RCD f = null;
			try
			{
				f = (RCD) RBz.v(fName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			}
			catch (System.Exception e)
			{
				throw new RBi(e);
			}
			B(src, f, true);
		}

		/// <summary>
		/// The signature is checked before src is touched, so a wrong file leaves src unchanged.
		/// The rebuilt root is handed over through src.I, and all errors become RBi.
		/// </summary>
		public void  B(iNz src, RCD fr, bool closeAfterProcess)
		{
			try
			{
				ReadSignature(fr);
				src.Nd();
				src.fn(true);
				
				src.I(ReadNode(fr, src, null));
			}
			catch (System.Exception e)
			{
				throw new RBi(e);
			}
			finally
			{
				// close InputStream
				if (closeAfterProcess && fr != null)
				{
					try
					{
						fr.tG();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
		
		private void  ReadSignature(RCD input)
		{
			byte[] signByte = new byte[2];
			bool validSignFlag = (input.EF(signByte, 0, signByte.Length) == signByte.Length);
			
			if (validSignFlag)
			{
				// A short read or any bytes other than 7 followed by 2 both fail with code 204.
				validSignFlag = signByte[0] == 7 && signByte[1] == 2;
			}
			
			if (!validSignFlag)
			{
				throw new RBi(204, "Invalid signature found in file");
			}
		}
		
		/// <summary>
		/// Rebuilds the tree without recursion. One stack holds the nodes still open, the other how
		/// many children each still expects. A node is attached to its parent only once all its
		/// children are read, and children attach in file order.
		/// </summary>
		private iNB ReadNode(RCD input, iNz src, iNB parent)
		{
			iNB root = ReadNodeData(input, src, parent);
			Stack<iNB> open = new Stack<iNB>();
			Stack<int> pending = new Stack<int>();
			open.Push(root);
			pending.Push(ReadCount(input));
			// For a root with two leaf children the steps are: read the root with count 2, then
			// leaf one with 0, attach it, then leaf two with 0, attach it, then pop the root with
			// 0 and stop.
			while (open.Count > 0)
			{
				int left = pending.Pop();
				iNB current = open.Peek();
				if (left == 0)
				{
					open.Pop();
					if (open.Count > 0)
					{
						// U appends to the parent's child list, so siblings end up in the same
						// order as in the file.
						open.Peek().U(current);
					}
					continue;
				}
				pending.Push(left - 1);
				iNB childNode = ReadNodeData(input, src, current);
				open.Push(childNode);
				pending.Push(ReadCount(input));
			}
			return root;
		}
		
		/// <summary>
		/// Reads one node's tag, namespace, content and attributes but not its child count, which
		/// ReadNode reads next.
		/// </summary>
		private iNB ReadNodeData(RCD input, iNz src, iNB parent)
		{
			System.String tag = ReadString(input);
			System.String namespaceUri = ReadString(input);
			iws name = ParseName(src, tag, namespaceUri);
			System.String content = ReadString(input);
			// Every node gets the same namespaces list object as its namespace list, so all nodes
			// of a load share one list.
			iNB node = new iNB(parent, name, ReadAttributes(input, src), namespaces, 0, 0);
			node.emg += content;
			return node;
		}
		
		/// <summary>
		/// Negative counts fail with code 204 instead of reaching a loop or a stack.
		/// </summary>
		private int ReadCount(RCD input)
		{
			int count = ReadInt(input);
			if (count < 0)
			{
				throw new RBi(204, "Invalid count found in file");
			}
			return count;
		}
		
		private RCi ReadAttributes(RCD input, iNz src)
		{
			int attrLen = ReadCount(input);
			RCi attrList = new RCi();
			for (int index = 0; index < attrLen; index++)
			{
				attrList.Add(ReadAttribute(input, src));
			}
			return attrList;
		}
		
		private iNQ ReadAttribute(RCD input, iNz src)
		{
			System.String qualifiedName = ReadString(input);
			System.String namespaceUri = ReadString(input);
			iws name = ParseName(src, qualifiedName, namespaceUri);
			System.String value = ReadString(input);
			return new iNQ(name.W, name.R, name.p, value);
		}
		
		/// <summary>
		/// Reads exactly len bytes in chunks of at most 8192, stopping early if the stream ends,
		/// and decodes them with RHz.NI. Zero gives "" and a negative length fails with code 204.
		/// </summary>
		private System.String ReadString(RCD input)
		{
			int len = ReadInt(input);
			if (len == 0)
			{
				return "";
			}
			if (len < 0)
			{
				throw new RBi(204, "Invalid string length found in file");
			}
			System.IO.MemoryStream buffer = new System.IO.MemoryStream();
			byte[] chunk = new byte[System.Math.Min(len, 8192)];
			int remaining = len;
			while (remaining > 0)
			{
				int read = input.EF(chunk, 0, System.Math.Min(remaining, chunk.Length));
				if (read <= 0)
				{
					break;
				}
				buffer.Write(chunk, 0, read);
				remaining -= read;
			}
			byte[] s = buffer.ToArray();
			return RHz.NI(s, 0, s.Length);
		}
		
		/// <summary>
		/// Splits the tag at its first colon and records the prefix and URI pair. "a:b" gives
		/// prefix "a" and local name "b", while ":b" or "b" keep the whole tag as local name with
		/// an empty prefix.
		/// </summary>
		private iws ParseName(iNz src, System.String tag, System.String uri)
		{
			System.String nLocalName = tag;
			int index = tag.IndexOf((System.Char) ':');
			System.String nPrefix = "";
			if (index > 0)
			{
				nPrefix = tag.Substring(0, (index) - (0));
				nLocalName = tag.Substring(index + 1);
			}
			
			AddNamespace(nPrefix, uri);
			
			return new iws(nPrefix, nLocalName, uri, tag);
		}
		
		/// <summary>
		/// A pair already present with the same prefix and URI is not added again, so the shared
		/// list holds each pair once.
		/// </summary>
		private void  AddNamespace(System.String pf, System.String uri)
		{
			for (int index = 0; index < namespaces.T(); index++)
			{
				iNC pair = (iNC) namespaces.s(index);
				if (pf.Equals(pair.B()) && uri.Equals(pair.D()))
				{
					return ;
				}
			}
			namespaces.Add(new iNC(uri, pf));
		}
		
		/// <summary>
		/// Keeps reading until four bytes arrive, because a single read may return fewer. An empty
		/// read before that fails with code 204.
		/// </summary>
		private int ReadInt(RCD input)
		{
			int total = 0;
			while (total < 4)
			{
				int read = input.EF(intBuffer, total, 4 - total);
				if (read <= 0)
				{
					throw new RBi(204, "Unexpected end of file");
				}
				total += read;
			}
			return RHz.L(intBuffer, 0, 4);
		}
		
		/// <summary>
		/// Reused by every ReadInt call, so one instance must not read two streams at once.
		/// </summary>
		private byte[] intBuffer = new byte[4];
		
		private RCi namespaces = new RCi();
	}
	
	/// <summary>
	/// Holds the version, encoding and standalone flag for the XML declaration; the defaults are
	/// 1.0, utf-8 and true.
	/// </summary>
	internal sealed class iNH : RBk
	{
		
		public iNH()
		{
		}
		
		public iNH(string version, string encoding, bool standalone)
		{
			this.version = version;
			this.encoding = encoding;
			this.standalone = standalone;
		}
		
		public void  g()
		{
			version = "1.0";
			encoding = "utf-8";
			standalone = true;
		}
		
		public string s()
		{
			return version;
		}
		/// <summary>
		/// The setters L and s store null as an empty string.
		/// </summary>
		public void  L(string value)
		{
			version = value == null?"":value;
		}
		
		public string h()
		{
			return encoding;
		}
		public void  s(string value)
		{
			encoding = value == null?"":value;
		}
		
		public bool w()
		{
			return standalone;
		}
		public void  B(bool value)
		{
			standalone = value;
		}
		
		/// <summary>
		/// An empty version makes OpenOutput skip the declaration entirely.
		/// </summary>
		public bool a()
		{
			return version.Length <= 0;
		}
		
		public override System.Object Clone()
		{
			return MemberwiseClone();
		}
		
		private string version = "1.0";
		private string encoding = "utf-8";
		private bool standalone = true;
	}
	
	/// <summary>
	/// A tree node with a doubly linked child list, a child count, a lazily built array of
	/// children, attribute and namespace lists, content text and several integer fields.
	/// </summary>
	internal sealed class iNB : RBk
	{
		
		public iNB()
		{
			emf = new RCi();
			j = new RCi();
			name = new iws();
			ownsName = true;
			emg = "";
		}
		
		public iNB(iNB parent, System.String p, System.String local, System.String u, System.String n, RCi a, RCi c, int off, int d)
		{
			this.parent = parent;
			name = new iws(u, n, p, local);
			ownsName = true;
			j = a;
			emf = c;
			emh = off;
			this.d = d;
			emg = "";
		}
		
		/// <summary>
		/// The node uses the given name as is and marks it not owned, so tn replaces it before the
		/// first change.
		/// </summary>
		internal iNB(iNB parent, iws name, RCi a, RCi c, int off, int d)
		{
			this.parent = parent;
			this.name = name;
			ownsName = false;
			j = a;
			emf = c;
			emh = off;
			this.d = d;
			emg = "";
		}
		
		public int a()
		{
			return emh;
		}
		public void  g(int value)
		{
			emh = value;
		}
		
		public int e()
		{
			return emi;
		}
		public void  s(int value)
		{
			emi = value;
		}
		
		public void  h(int value)
		{
			emj = value;
		}
		
		public int L()
		{
			return emj;
		}
		
		public void  w(int value)
		{
			d = value;
		}
		
		public int v()
		{
			return d;
		}
		
		public RCi q()
		{
			return emf;
		}
		
		public RCi B()
		{
			return j;
		}
		
		public System.String a(System.String attributeName)
		{
			for (int index = 0; index < j.T(); index++)
			{
				iNQ at = (iNQ) j.v(index);
				if (at.h().Equals(attributeName))
				{
					return at.D();
				}
			}
			return "";
		}
		
		public System.String J()
		{
			return name.T;
		}
		
		public System.String g()
		{
			return name.R;
		}
		public void  v(string n)
		{
			tn().R = n;
		}
		
		public System.String n()
		{
			return name.p;
		}
		public void  Y(string p)
		{
			tn().mF(p);
		}
		
		public System.String R()
		{
			return name.B();
		}
		
		public System.String ta()
		{
			return name.W;
		}
		public void  n(string u)
		{
			tn().mt(u);
		}
		
		/// <summary>
		/// Builds the path from the root down by recursing through parents; root a with child b
		/// gives "/a/b" for b.
		/// </summary>
		public System.String te()
		{
			string path = "";
			if (parent != null)
			{
				path = parent.te();
			}
			return path + "/" + J();
		}
		
		public int tL()
		{
			return childCount;
		}
		
		public iNB tv()
		{
			return firstChild;
		}
		
		public iNB tq()
		{
			return lastChild;
		}
		
		public iNB tB()
		{
			return next;
		}
		
		public iNB tJ()
		{
			return previous;
		}
		
		public iNB tg()
		{
			return parent;
		}
		
		/// <summary>
		/// Setters go through here, so a name shared with the code that created the node is
		/// replaced by a new iws built from it, and the change never reaches that code.
		/// </summary>
		internal iws tn()
		{
			if (name == null || !ownsName)
			{
				name = new iws(name);
				ownsName = true;
			}
			return name;
		}
		public void  L(string u, string n, string p)
		{
			name = new iws(u, n, p);
			ownsName = true;
		}
		
		public int tR()
		{
			return childCount;
		}
		
		/// <summary>
		/// The array is built once from the sibling links and reused until an insert or removal
		/// sets t back to null.
		/// </summary>
		public RCi aP()
		{
			if (t == null)
			{
				t = new RCi(childCount);
				for (iNB n = firstChild; n != null; n = n.next)
				{
					t.Add(n);
				}
			}
			return t;
		}
		
		public int p(System.String query)
		{
			if (parent != null)
			{
				return parent.childCount;
			}
			return 0;
		}
		
		/// <summary>
		/// Looks for a namespace whose prefix or URI equals the argument, first on this node and
		/// then up through the parents. It returns the URI, or "" when the root has none.
		/// </summary>
		public System.String K(System.String prefixOrUri)
		{
			for (int index = 0; index < emf.T(); index++)
			{
				iNC mp = (iNC) emf.s(index);
				if (mp.B().Equals(prefixOrUri) || mp.D().Equals(prefixOrUri))
				{
					return mp.D();
				}
			}
			if (parent == null)
			{
				return "";
			}
			else
			{
				return parent.K(prefixOrUri);
			}
		}
		public iNB L(string query)
		{
			return B(new RCk(query, "/"));
		}
		
		public iNB B(RCk st)
		{
			return this.M(st, false);
		}
		
		/// <summary>
		/// Resolves one token from st.v() against this node, then continues from the result while
		/// st.e() is true. With parseOnSet true, the token and filter are checked against this node
		/// itself, and on success this node is the result.
		/// </summary>
		public iNB M(RCk st, bool parseOnSet)
		{
			iNB result = null;
			System.String token = st.v();
			
			if (token.Equals("."))
			{
				result = this;
			}
			else if (token.Equals(".."))
			{
				result = parent;
			}
			else
			{
				//	Name or Name[n] or Name[@attr] or Name(prefix)
				//	or *[n] or *[@attr]
				int si = 0;
				int len = 0;
				System.String ff = "";
				
				// A filter between '[' and the next ']' is cut off from the token and handled
				// below.
				if ((si = token.IndexOf((System.Char) '[')) > - 1)
				{
					len = token.IndexOf((System.Char) ']', si);
					ff = RHz.Nv(token, si + 1, len).Trim();
					token = RHz.Nv(token, 0, si).Trim();
				}
				
				//	Is token(prefix) ?
				if ((si = token.IndexOf((System.Char) ':')) != - 1)
				{
					System.String u = K(RHz.Nv(token, 0, si).Trim());
					if (u.Length == 0)
					{
						return null;
					}
					else
					{
						if (!(u.EndsWith("/")))
						{
							u += '/';
						}
						token = u + RHz.IM(token, si + 1).Trim();
					}
				}
				
				if (parseOnSet && token.Length > 0 && !(this.D(token)))
				{
					return null;
				}
				
				// A filter on a node without children is only evaluated in parseOnSet mode;
				// otherwise result stays null.
				if (ff.Length > 0 && (firstChild != null || parseOnSet))
				{
					// ParseNumber reads the digits as base ten, so "42" gives 4 * 10 + 2 = 42.
					if (IsNumber(ff))
					{
						si = ParseNumber(ff);
						if (firstChild == null & parseOnSet)
						{
							if (si != 1)
							{
								return null;
							}
						}
						else
						{
							// Indexes start at 1 and are checked against the count of all
							// children, even when the token filters by name.
							if (si < 1 || si > childCount)
							{
								return null;
							}
							else if (!(parseOnSet))
							{
								if (token.Length == 0)
								{
									result = (iNB) this.aP().s(si - 1);
								}
								else
								{
									// Counts down on matching children only. For children a, b, a
									// and "a[2]", the second a is returned, and a count that never
									// reaches zero leaves null.
									for (result = firstChild; result != null; result = result.next)
									{
										if (result.D(token))
										{
											si--;
										}
										if (si == 0)
										{
											break;
										}
									}
								}
							}
							else
							{
								if (si != 1)
								{
									return null;
								}
							}
						}
					}
					else if (ff.StartsWith("@"))
					{
						System.String aName = "";
						System.String aValue = "";
						
						if ((si = ff.IndexOf((System.Char) '=', 1)) > 1)
						{
							aName = RHz.Nv(ff, 1, si).Trim();
							si++;
							len = ff.Length - 1;
							char q = ff[len];
							// When the value ends in a quote character, runs of that character are
							// skipped at both ends before trimming, so the comparison uses the
							// text inside the quotes.
							if (q == '"' || q == '\'')
							{
								while (ff[si] == q)
								{
									si++;
								}
								while (ff[len] == q)
								{
									len--;
								}
							}
							aValue = RHz.Nv(ff, si, len + 1).Trim();
						}
						else
						{
							aName = RHz.IM(ff, 1).Trim();
						}
						
						// The first child matching both the name and the attribute is returned, or
						// null when none does.
						if (!(parseOnSet))
						{
							for (result = firstChild; result != null; result = result.next)
							{
								if (result.D(token) && result.I(aName, aValue))
								{
									break;
								}
							}
						}
						else
						{
							if (!(this.I(aName, aValue)))
							{
								return null;
							}
						}
					}
					else if (ff.StartsWith("last()"))
					{
						//	Get last element or child
						len = 0;
						// "last()-n" skips n matching children from the end, so "last()-1" picks
						// the second-to-last match. A non-numeric n gives null.
						if ((si = ff.IndexOf("-")) > - 1)
						{
							System.String s = RHz.IM(ff, si + 1).Trim();
							if (IsNumber(s))
							{
								len = ParseNumber(s);
							}
							else
							{
								return null;
							}
						}
						for (result = lastChild; result != null; result = result.previous)
						{
							if (result.D(token))
							{
								if (len == 0)
								{
									break;
								}
								len--;
							}
						}
					}
					else
					{
						// Any other filter text gives null.
						return null;
					}
				}
				else if (!parseOnSet)
				{
					for (result = firstChild; result != null; result = result.next)
					{
						if (result.D(token))
						{
							break;
						}
					}
				}
			}
			
			if (parseOnSet)
			{
				result = this;
			}
			// The rest of the path is always resolved in normal mode, whatever parseOnSet was.
			if (st.e() && result != null)
			{
				return result.M(st, false);
			}
			else
			{
				return result;
			}
		}
		
		/// <summary>
		/// An empty pattern or "*" matches any node; other patterns are checked by the name's mW.
		/// </summary>
		public bool D(System.String pattern)
		{
			if (pattern.Length == 0 || pattern.Equals("*"))
			{
				return true;
			}
			return name.mW(pattern);
		}
		
		private static bool IsNumber(System.String text)
		{
			for (int index = 0; index < text.Length; index++)
			{
				if (!char.IsDigit(text[index]))
				{
					return false;
				}
			}
			return true;
		}
		
		private static int ParseNumber(System.String text)
		{
			int ret = 0;
			for (int index = 0; index < text.Length; index++)
			{
				ret = ret * 10 + (int) (text[index] - '0');
			}
			return ret;
		}
		
		/// <summary>
		/// A prefix before a colon must equal the attribute's prefix; without one, any prefix
		/// matches. The local name and value must then match exactly.
		/// </summary>
		public bool I(System.String attributeName, string value)
		{
			System.String prefix = "";
			int index = attributeName.IndexOf(':');
			if (index >= 0)
			{
				prefix = RHz.Nv(attributeName, 0, index);
				attributeName = attributeName.Substring(index + 1);
			}
			for (int position = 0; position < j.T(); position++)
			{
				iNQ mp = (iNQ) j.v(position);
				if (prefix.Length > 0 && !(mp.v().Equals(prefix)))
				{
					continue;
				}
				if (mp.h().Equals(attributeName) && mp.D().Equals(value))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Sets the parent link and appends after the current last child.
		/// </summary>
		public void  U(iNB child)
		{
			child.parent = this;
			InsertAfter(lastChild, child);
		}
		
		/// <summary>
		/// The count rises first, and an empty list or a null predecessor puts the child at the
		/// front. Every insert clears the cached array.
		/// </summary>
		private void  InsertAfter(iNB pre, iNB child)
		{
			childCount++;
			if (firstChild == null || lastChild == null || pre == null)
			{
				InsertFirst(child);
				return ;
			}
			iNB nxt = pre.next;
			pre.next = child;
			child.previous = pre;
			child.next = nxt;
			if (nxt == null)
			{
				lastChild = child;
			}
			t = null;
		}
		
		private void  InsertFirst(iNB child)
		{
			if (firstChild == null)
			{
				firstChild = lastChild = child;
				child.next = null;
				child.previous = null;
			}
			else
			{
				child.next = firstChild;
				firstChild.previous = child;
				firstChild = child;
			}
			t = null;
		}
		
		public void  rg(string query)
		{
			iNB result = L(query);
			if (result != null)
			{
				rs(result);
			}
		}
		
		public void  rs(iNB child)
		{
			// A node whose parent is not this one is ignored, so the count never drops for a
			// foreign node.
			if (child.parent != this)
			{
				return ;
			}
			childCount--;
			
			iNB pre = child.previous;
			iNB nxt = child.next;
			
			if (pre == null)
			{
				firstChild = nxt;
			}
			else
			{
				pre.next = nxt;
			}
			
			if (nxt == null)
			{
				lastChild = pre;
			}
			else
			{
				nxt.previous = pre;
			}
			
			t = null;
		}
		
		public void  rh(int index)
		{
			iNB node = ra(index);
			if (node != null)
			{
				rs(node);
			}
			t = null;
		}
		
		/// <summary>
		/// Returns the first child that D accepts, so an empty pattern or "*" gives the first
		/// child.
		/// </summary>
		public iNB rw(string pattern)
		{
			for (iNB child = firstChild; child != null; child = child.next)
			{
				if (child.D(pattern))
				{
					return child;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Walks index steps along the siblings from the first child, using 0-based positions, and
		/// returns null past the end.
		/// </summary>
		public iNB ra(int index)
		{
			iNB child = firstChild;
			while (index-- > 0 && child != null)
			{
				child = child.next;
			}
			return child;
		}
		
		public void  h(iNB child, int index)
		{
			iNB pre = ra(index);
			InsertAfter(pre, child);
		}
		
		public void  K(iNB child, int index)
		{
			h(child, index);
		}
		
		/// <summary>
		/// Detaches every child by clearing its parent link, then empties the list, the count and
		/// the cache.
		/// </summary>
		public void  at()
		{
			for (iNB child = firstChild; child != null; child = child.next)
			{
				child.parent = null;
			}
			firstChild = null;
			lastChild = null;
			t = null;
			childCount = 0;
		}
		
		public System.String aa()
		{
			return System.Convert.ToString(emg);
		}
		public void  rv(string value)
		{
			emg = value;
		}
		
		public override System.Object Clone()
		{
			return MemberwiseClone();
		}
		
		private iNB parent;
		private iNB previous;
		private iNB next;
		private iNB firstChild;
		private iNB lastChild;
		internal RCi emf;
		internal RCi j;
		/// <summary>
		/// Cache for aP; null whenever the child list has changed since it was built.
		/// </summary>
		internal RCi t;
		internal System.String emg;
		internal int emh;
		internal int emi;
		internal int d;
		internal int emj;
		private int childCount;
		/// <summary>
		/// False while the name is shared with the code that passed it to the constructor.
		/// </summary>
		private bool ownsName;
		private iws name;
	}
	
	/// <summary>
	/// Holds one namespace as a URI and prefix pair plus a boolean flag.
	/// </summary>
	internal sealed class iNC : RBk
	{
		
		public iNC():this("", "")
		{
		}
		
		public iNC(string uri, string prefix)
		{
			this.uri = uri;
			this.prefix = prefix;
		}
		
		public System.String D()
		{
			return this.uri;
		}
		public void  Y(string value)
		{
			this.uri = value;
		}
		
		public System.String B()
		{
			return this.prefix;
		}
		public void  a(string value)
		{
			this.prefix = value;
		}
		
		public bool o()
		{
			return flag;
		}
		public void  I(bool value)
		{
			flag = value;
		}
		
		/// <summary>
		/// A string without a colon matches when it equals the URI.
		/// </summary>
		public override bool Equals(System.Object other)
		{
			if (other is string)
			{
				string s = (string) other;
				if (s.IndexOf(':') > 0)
				{
					return (this.prefix + ":" + s).Equals(this.prefix + ":" + this.uri);
				}
				else
				{
					return s.Equals(this.uri);
				}
			}
			return base.Equals(other);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		public override System.String ToString()
		{
			RCU sb = new RCU();
			sb.bO("");
			// The ":prefix" part is left out when the prefix is "xmlns".
			if (!(this.prefix.Equals("xmlns")))
			{
				sb.bO(":" + this.prefix);
			}
			sb.bO("=\"" + this.uri + "\"");
			return sb.p();
		}
		
		public override System.Object Clone()
		{
			return MemberwiseClone();
		}
		
		public bool T(System.String value)
		{
			return RHz.It(this.uri, value);
		}
		private System.String uri;
		private System.String prefix;
		private bool flag;
	}
}
