/*
 * Compresses one file or stream into an archive and extracts archives entry by entry. Method 0
 * uses the Rlz writer and RlC reader, and method 1 uses the LZW coder in RDe. The archive side is
 * base.E or base.Q when these are set, otherwise the file base.P, and for reading also
 * archiveData. The plain side is inputStream or the file fileName. To extract, TT reads a header
 * and TE copies that entry, and z repeats the pair while s reports more. kon is 2 while
 * compressing and 3 while extracting, and setters that see the busy state raise error 125.
 */
using System;

namespace talvoria
{
	internal sealed class RDO : RDf, RAT
	{
		private bool headerRead = false;

		/// <summary>
		/// Zero-based index of the entry being extracted. openReader resets it, and TE advances it
		/// after each completed entry.
		/// </summary>
		private int entryIndex = 0;

		/// <summary>
		/// Plain data source for a() and TK(); when it is null, the file named by fileName is read
		/// instead.
		/// </summary>
		private RCD inputStream = (RCD) null;

		private RlC reader;

		private int compressionMethod = 0;

		/// <summary>
		/// In-memory archive, used only when no stream is set and base.P is empty.
		/// </summary>
		private byte[] archiveData = (byte[]) null;

		private bool suggestName = false;

		private long entryLength = 0;

		protected internal string kpi = "";

		private byte[] inputData = RHH.kzw;

		private string comment = "";

		private string storedName = "";

		/// <summary>
		/// Plain file read when compressing, or the name written under kpi when extracting.
		/// </summary>
		private string fileName = "";

		/// <summary>
		/// These are the only two values h accepts for compressionMethod.
		/// </summary>
		internal const int kpg = 0;

		internal const int G = 1;


		public RDO(object owner, object settings):base(settings)
		{
			if (owner is RAk)
			{
				this.kop = (RAk) owner;
			}
		}


		public void Qd(byte[] data, int offset, int count) 
		{
			this.J(data, count, base.P, base.y);
		}


		public string T() 
		{
			return this.storedName;
		}

		public void g(string value) 
		{
			if (base.T()) 
			{
				this.e(125, "Component is busy.");
			} 
			this.storedName = sB(value);
		}

		public string h() 
		{
			return this.fileName;
		}

		public void s(string value) 
		{
			if (this.kon == 2) 
			{
				this.e(125, "Component is busy.");
			} 

			this.fileName = ss(value);
		}

		/// <summary>
		/// Once a header has been read, returns the entry length from the reader. Before that,
		/// returns the size of the file fileName when it exists, or -1 otherwise.
		/// </summary>
		public long n() 
		{			 
			if (this.headerRead) 
			{
				return this.reader.c();
			}
			else
			{
				RBz file = new RBz(this.h());
				if (file.w())
				{
					return file.t;
				}
			}
			return -1;
		}


		public int g() 
		{
			return this.compressionMethod;
		}

		/// <summary>
		/// Any other value is ignored and leaves the method unchanged.
		/// </summary>
		public void h(int value) 
		{
			if (value == RDO.kpg || value == RDO.G) 
			{
				this.compressionMethod = value;
			} 
		}

		/// <summary>
		/// Uses the given bytes as the plain-data source and keeps them so that K can return them.
		/// </summary>
		public void w(byte[] value) 
		{
			if (base.T()) 
			{
				this.e(125, "Component is busy.");
			} 

			this.v();
			RCD input = new RCj(value);
			this.inputData = value;
			this.n(input);
		}

		public byte[] K() 
		{
			if (this.inputData == null) 
			{
				return RHH.kzw;
			} 
			return this.inputData;
		}

		/// <summary>
		/// Opens a reader only when none is open, taking base.Q (with base.I passed on) first, then
		/// the file base.P, then archiveData. If none of these applies, reader stays null. Whenever
		/// reader was null, entryIndex and headerRead are reset.
		/// </summary>
		private void openReader() 
		{
			if (this.reader == null) 
			{
				try 
				{
					if (base.Q != null) 
					{
						this.reader = new RlC(base.Q); this.reader.U(base.I);
					} 
					else if (!base.P.Equals("")) 
					{
						this.reader = new RlC(new RCH(base.P));
					} 
					else if (this.archiveData != null && this.archiveData.Length != 0) 
					{
						this.reader = new RlC(new RCj(this.archiveData));
					} 
				} 
				catch (System.IO.IOException ex) 
				{
					// A partly built reader is closed before the IOException is rethrown wrapped
					// in RBi.
					try 
					{
						if (this.reader != null) 
						{
							this.reader.tG();
						}
					} 
					catch (System.IO.IOException) 
					{
						//nada
					}
					throw new RBi((System.Exception) ex);
				} 
				this.entryIndex = 0;
				this.headerRead = false;
			}
		}

		/// <summary>
		/// Reports whether another entry can be read. A failure to open is ignored, so a missing or
		/// finished reader simply yields false.
		/// </summary>
		public bool s() 
		{
			try 
			{
				openReader();
			} 
			catch (RBi) 
			{
				//nada it might have already been connected
			}
			if (this.reader == null || ((RAU)this.reader).h()) 
			{
				return false;
			} 
			return this.reader.g();
		}

		/// <summary>
		/// Handles four named properties. When property.T() is true, the current value is returned
		/// as text; otherwise the value is stored and an empty string is returned. A set of
		/// FileDecompressedSize falls through to base.QZ, as do unknown names.
		/// </summary>
		protected internal override string QZ(RHB property) 
		{
			if (property.w("writetoprogressevent")) 
			{
				if (property.T()) 
				{
					return JJ().ToString() ?? "";
				} 
				c(property.U());
			}
			else if (property.w("FileComment")) 
			{
				if (property.T()) 
				{
					return this.comment;
				} 
				this.comment = property.e();
			} 
			else if (property.w("FileDecompressedSize") && property.T()) 
			{
				return n().ToString() ?? "";
			} 
			else if (property.w("SuggestCompressedName"))
			{
				if (property.T())
				{
					return this.suggestName.ToString() ?? "";
				} 
				this.suggestName = property.U();
			} 
			else 
			{
				return base.QZ(property);
			}
			return "";
		}

		/// <summary>
		/// A new archive path drops archiveData and closes any open reader, so the next read
		/// reopens from the new source.
		/// </summary>
		public override void iy(string value) 
		{
			base.iy(value);	 
			this.archiveData = null;

			if (this.reader != null) 
			{
				try 
				{
					this.reader.tG();
				} 
				catch (System.IO.IOException ex) 
				{
					throw new RBi((System.Exception) ex);
				} 
				finally 
				{
					this.reader = null;
				}
			} 
		}

		/// <summary>
		/// Clears base.P so that openReader falls back to these bytes; a set base.Q still comes
		/// first.
		/// </summary>
		public void a(byte[] value) 
		{
			if (base.T()) 
			{
				this.e(125, "Component is busy.");
			} 

			this.v();
			this.archiveData = value;
			base.P = "";
		}

		/// <summary>
		/// Stores the extraction directory, adding RDf.kor when the given path ends in neither a
		/// forward nor a back slash; an empty path stays empty.
		/// </summary>
		public void v(string value) 
		{
			this.kpi = ss(value);
			if (!value.Equals("") && !this.Y(value)) 
			{
				this.kpi = this.kpi + RDf.kor;
			}
		}

		public string f() 
		{
			return this.kpi;
		}

		protected internal bool Y(string value) 
		{
			if (value.Length == 0) 
			{
				return false;
			} 

			char last = value[value.Length - 1];
			return last == '/' || last == '\\';
		}

		public long o() 
		{
			return RBB.B(this.entryLength);
		}

		public void n(RCD value) 
		{
			this.inputStream = value;
		}

		public void p(RCD value) 
		{
			base.Q = value;
		}

		public void K(RCD value) 
		{
			base.E = value;
		}

		/// <summary>
		/// Method 1 goes straight to compressUnix, before the busy check.
		/// </summary>
		public void a() 
		{
			if (this.compressionMethod == 1) 
			{
				compressUnix();
				return;
			}
			if (base.T()) 
			{
				this.e(125, "Component is busy.");
			} 
			RCD output = base.E;
			Rlz writer = null;
			RCD input = this.inputStream;
			try 
			{ 
				if (!this.kl()) 
				{
					return;
				} 
				// Compressing a file onto itself is refused by comparing the bb forms of both
				// paths; with a stream source, the empty sourcePath never matches.
				if (!base.P.Equals("")) 
				{
					string archivePath = new RBz(base.P).bb();
					string sourcePath = (input == null)?new RBz(this.fileName).bb():"";
					if (archivePath.Equals(sourcePath)) 
					{
						this.e(112, "File cannot be compressed to itself.");
					}
				}
				// B lets the caller set skip[0] and cancel before anything is opened.
				bool[] skip = new bool[1]; this.B(0, skip);
				if (skip[0]) return;
				// base.U is the progress total; a stream whose size cannot be read counts as 0.
				if (input == null) 
				{
					base.U = new RBz(this.fileName).t;
				} 
				else 
				{
					try 
					{
						base.U = input.tS();
					} 
					catch (System.Exception) 
					{
						base.U = 0;
					} 
				}
				this.kon = 2;

				if (output == null) output = base.P.Equals("")?(RCD)null:new RCB(base.P);
				// The writer reports progress through this object only when kou is set; otherwise
				// the loop below reports it through J.
				writer = new Rlz(output, base.x, (RAT) (this.kou?this:null ));

				if (input == null) 
				{
					input = new RCH(this.fileName);
				} 

				if (this.storedName.Equals("")) this.storedName = this.defaultCompressedName();

				writer.s(this.comment);
				writer.B(this.storedName);
				if (this.inputStream == null) writer.L(new RBz(this.fileName).v()); 
				writer.D(base.D);
				byte[] buffer = new byte[RDf.f];
				int count;

				// Copies in chunks of RDf.f bytes, stops early when l is raised, and keeps base.y
				// as the running byte count.
				while ((count = input.EF(buffer, 0, RDf.f)) > 0) 
				{ 
					if (this.l) break;
					base.y = base.y + count;
					if (!this.kou) J(null, 0, base.P, base.y);

					writer.EN(buffer, 0, count);
					this.kk(0);
				}			
				input.tG();
			
				writer.tG();
					
				// Output is closed only when base.E was not supplied or base.o is set, so a
				// caller's stream otherwise stays open.
				if (base.E == null || base.o) output.tG();

				// After a cancelled run with base.S set, RBz.q is applied to the partial archive
				// at base.P.
				if (this.l && base.S) 
				{
					new RBz(base.P).q();
					this.l = false;
				} 

				this.kon = 1;
				this.sL(0);
				this.kk(0);
				return;
			} 
			catch (System.Exception ex) 
			{
				// return to original state
				try 
				{
					// Everything opened so far is closed, with close errors ignored, before T
					// reports the original exception.
					if (input != null) 
					{
						input.tG();
					}
					if (writer != null) 
					{
						writer.tG();
					}
					if (output != null) output.tG();
					if (this.reader != null) 
					{
						this.reader.tG();
					}
				} 
				catch (System.Exception) 
				{
					//nada
				}
				T(ex);
				return;
			} 
			finally 
			{
				// kon returns to 1 whether the run finished, was skipped or failed.
				this.kon = 1;
			}
		}

		/// <summary>
		/// Runs the LZW coder from inputStream or fileName into base.E or base.P. Open failures
		/// become RBi codes 112 and 111, and coder I/O errors become code 150.
		/// </summary>
		private void compressUnix() 
		{
			RCD output = base.E;
			if (output == null) 
			{
				try 
				{
					output = new RCB(base.P);
				} 
				catch (System.IO.IOException) 
				{
					throw new RBi(112, "Unable to write to specified archive file.");
				} 
			}
			RCD input = this.inputStream;
			if (input == null) 
			{
				try 
				{
					input = new RCH(this.fileName);
				} 
				catch (System.IO.IOException) 
				{
					throw new RBi(111, "File " + this.fileName + " not found.");
				} 
			}
			try 
			{
				try 
				{
					base.U = input.tS();
				} 
				catch (System.Exception) 
				{
					base.U = 0;
				} 
				RDe.h(input, output, this.kop, base.U);
			} 
			catch (System.IO.IOException ex) 
			{
				throw new RBi(150, ex.Message);
			} 
			finally 
			{
				// Both ends are closed here, including a stream supplied through base.E.
				try 
				{
					if (output != null) 
					{
						output.tG();
					}
					if (input != null) 
					{
						input.tG();
					}
				} 
				catch (System.IO.IOException) 
				{
					//nada
				}
			}
		}

		/// <summary>
		/// Method 1 holds a single stream and is decoded once. Otherwise the loop runs TT and TE
		/// for each entry until s reports no more.
		/// </summary>
		public void z() 
		{
			((RHH)this).c();
			if (this.compressionMethod == 1) 
			{
				decompressUnix();
				return;
			} 
			openReader();
			((RHH)this).c();
			try 
			{
				while (this.s()) 
				{
					this.TT();
					TE();
				}
			} 
			catch (RBi ex) 
			{
				// Error 102 after at least one entry is reported through base.B as code 154 and
				// ends the loop; on the first entry it is rethrown.
				if ((this.entryIndex > 0) && (ex.U() == 102)) 
				{
					base.B("Trailing garbage data detected.", 154, this.entryIndex, ""); 
				} 
				else 
				{
					throw ex;
				}
			}
			try 
			{
				// Closing and dropping the reader makes a later call start again from the first
				// entry.
				if (this.reader != null) 
				{
					this.reader.tG();
				}
			} 
			catch (System.IO.IOException) 
			{
				//nada
			}
			this.reader = null;
		}


		/// <summary>
		/// Extracts the current entry into kpi plus fileName, reading its header first when needed.
		/// </summary>
		public void TE() 
		{
			this.l = false;
			if (base.T()) 
			{
				this.e(125, "Component is busy.");
			} 
			// An archive stream, path or non-empty archiveData is required; otherwise error 119 is
			// raised.
			if (base.Q == null && base.P.Equals("")) 
			{
				if (this.archiveData == null || this.archiveData.Length == 0) 
				{
					this.e(119, "A valid archive stream or filename must be specified.");
				} 
			} 
			if (this.compressionMethod == 1) 
			{
				decompressUnix();
				return;
			}
			try 
			{
				base.y = 0;
				// base.U is set to the size of the archive file, as the progress total.
				base.U = new RBz(base.P).t;
				openReader();
				this.TT();
				this.kon = 3;

				bool[] skip = new bool[1]; base.B(this.entryIndex, skip);
				// A skipped entry, or one that base.L declines to write, is still read through so
				// that the reader ends up at the next entry.
				if (skip[0]) this.skipEntry((RCD) this.reader, 0);
				else
				{
					if (!this.kpi.Equals("")) new RBz(this.kpi).bS();
					string target = (this.kpi.Length > 0)?this.kpi + this.fileName:this.fileName;
					if (!base.L(target, this.storedName, (RCD) this.reader, this.reader.n(), 0, false)) this.skipEntry((RCD) this.reader, 0);
				}

				// Only a completed entry moves the reader on. sL receives the index before the
				// increment, and clearing headerRead lets the next TT read the following header.
				if (!this.l) 
				{
					this.reader.km();
					this.reader.f();
					this.sL(this.entryIndex++);
					this.kk(0);
				}
				this.kon = 1;
				this.headerRead = false;
				return;
			} 
			catch (System.Exception ex) 
			{
				// return to original state
				try 
				{
					if (this.reader != null) 
					{
						this.reader.tG();
					}
				} 
				catch (System.Exception) 
				{
					//nada
				}
				T(ex);
				return;
			} 
			finally 
			{
				// This leaves kon at 0, overriding the 1 set on success.
				this.kon = 0;
			}
		}

		/// <summary>
		/// Drains the rest of the entry and updates base.y from the reader's position; the cast
		/// requires value to be the RlC reader.
		/// </summary>
		private void skipEntry(RCD value, int unused) 
		{
			byte[] buffer = new byte[RDf.f];

			while (value.EF(buffer, 0, buffer.Length) > 0) 
			{
				if (this.l) break;
				base.y = ((RlC)(object)value).QZ();
				this.kk(0);
			}
		}

		/// <summary>
		/// Reads the header of the current entry. Unix compress doesn't store the
		/// uncompressed filename, so in that case it is guessed.
		/// </summary>
		public void TT() 
		{
			if (base.T()) 
			{
				this.e(125, "Component is busy.");
			} 
			if (base.Q == null && base.P.Equals("")) 
			{
				if (this.archiveData == null || this.archiveData.Length == 0) 
				{
					this.e(119, "A valid archive filename must be specified.");
				} 
			} 
			try 
			{
				// Runs once per entry; repeated calls do nothing until TE clears headerRead.
				if (!this.headerRead) 
				{
					// For method 1 the name comes from the archive path: data.Z gives data,
					// data.bin gives data.bin.uncompressed, and in-memory data gives
					// temp.uncompressed.
					if (this.compressionMethod == 1) 
					{
						string name = "";
						if ((base.P.Equals("")))
						{
							if (this.archiveData == null || this.archiveData.Length == 0)
							{
								// With no path and no bytes, nothing is named and headerRead stays
								// false.
								return;
							}
							name = "temp.uncompressed";
						}
						else
						{
							name = this.sV(base.P);
							if (name.EndsWith(".Z", System.StringComparison.Ordinal))
							{ 
								name = name.Substring(0, name.LastIndexOf(".Z", System.StringComparison.Ordinal));
							} 
							else 
							{
								name = name + ".uncompressed";
							}
						}
						this.storedName = name;
						this.fileName = name;
						this.headerRead = true;
						return;
					}
					openReader();
					if (this.s()) 
					{
						// base.x is passed to the reader before the header is read. A stored name
						// that RHz.Lx accepts is replaced only when SuggestCompressedName is on.
						this.reader.B(base.x);
						this.reader.s();
						this.comment = this.reader.T();
						this.storedName = this.reader.h();

						if (RHz.Lx(this.storedName))
						{
							if (this.suggestName) this.storedName = this.defaultCompressedName();
						} 
						// fileName is rebuilt from storedName here, replacing any earlier value.
						this.fileName = this.defaultDecompressedName();
						this.entryLength = this.reader.n(); 
					} 
					this.headerRead = true;
				} 
			} 
			catch (System.IO.IOException ex) 
			{
				// return to original state
				try 
				{
					// On an I/O failure the reader is closed and dropped so the next call reopens
					// it, and the error is rethrown as RBi.
					if (this.reader != null) 
					{
						this.reader.tG();
					}
				} 
				catch (System.IO.IOException) 
				{
					//nada
				}
				this.reader = null;
				throw new RBi((System.Exception) ex);
			} 
			return;
		}

		/// <summary>
		/// Restores the defaults: clears paths, streams, data, names and flags, and selects method
		/// 0.
		/// </summary>
		public void Th() 
		{
			iy("");
			M(false);
			c(false);
			v("");
			K("");
			l = false;
			h((int)RDO.kpg);
			n((RCD) null);
			archiveData = null;
			this.inputData = RHH.kzw;
			comment = "";
			fileName = "";
			storedName = "";
			entryLength = 0;
			headerRead = false;
		}

		/// <summary>
		/// Uses fileName first, then base.P without a trailing .gz in any case, then base.P plus
		/// .zipped, and passes the result through sV. For example, base.P report.GZ with no
		/// fileName gives report.
		/// </summary>
		private string defaultCompressedName() 
		{
			string name = base.P + ".zipped";

			if (!this.fileName.Equals(""))
			{ 
				name = this.fileName;
			} 
			else if ((base.P.Length > 4) && (base.P.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".gz", System.StringComparison.Ordinal)))
			{
				name = base.P.Substring(0, base.P.Length - 3);
			} 

			return sV(name);
		}

		/// <summary>
		/// Uses storedName first, then base.P without .gz with the entry index added after the
		/// first entry, then base.P with the index and .unzipped. For example, a.gz gives a, a.1
		/// and a.2, and a.bin gives a.bin.0.unzipped.
		/// </summary>
		private string defaultDecompressedName() 
		{
			string name = base.P + "." + this.entryIndex + ".unzipped";
			if (!this.storedName.Equals(""))
			{ 
				name = this.storedName;
			} 
			else if ((base.P.Length > 4) && (base.P.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".gz", System.StringComparison.Ordinal)))
			{
				name = base.P.Substring(0, base.P.Length - 3) + ((this.entryIndex > 0)?"." + this.entryIndex:"");
			} 

			name = this.sV(name);
			return name;
		}

		/// <summary>
		/// Decodes LZW data into kpi plus fileName and calls TT first to get the names unless kon
		/// is 1.
		/// </summary>
		private void decompressUnix() 
		{
			if (base.T()) 
			{
				this.e(125, "Component is busy.");
			} 

			if (base.P.Equals("")) 
			{ 
				if (this.archiveData == null || this.archiveData.Length == 0) 
				{
					this.e(119, "A valid archive filename must be specified.");
				}
			} 

			if (this.kon != 1) 
			{
				this.TT();
			}

			RCD input = null;
			RCD output = null;
			bool closeInput = true;
			try 
			{
				if (base.Q != null) 
				{
					// A caller's stream is closed afterwards only when base.I is true.
					input = base.Q; closeInput = base.I;
				} 
				else if (!base.P.Equals("")) 
				{
					input = new RCH(base.P);
				} 
				else 
				{
					input = new RCj(this.archiveData);
				} 
				output = new RCB(this.kpi + this.fileName);
			} 
			catch (System.IO.IOException) 
			{
				// Any I/O failure while opening either side is reported as a missing archive with
				// code 119.
				throw new RBi(119, "Archive file " + base.P + " was not found.");
			} 
			try 
			{
				try 
				{
					base.U = input.tS();
				} 
				catch (System.Exception) 
				{
					base.U = 0;
				} 
				RDe.e(input, output, this.kop, base.U);
			} 
			catch (System.IO.IOException ex) 
			{
				throw new RBi((System.Exception) ex);
			} 
			finally 
			{
				try 
				{
					if (closeInput)
					{
						if (input != null) 
						{
							input.tG();
						}
					}

					if (output != null) 
					{
						output.tG();
					} 
				} 
				catch (System.IO.IOException) 
				{
					// ignore
				}
			}
		}

	
		/// <summary>
		/// Adds another member to the existing file base.P, which is opened through RCB with a
		/// second argument of true. Not allowed for method 1, for in-memory archives or without a
		/// path.
		/// </summary>
		public void TK() 
		{
			if (this.compressionMethod == 1) 
			{
				throw new RBi(702, "Append is not supported by the UnixCompress compression method.");
			} 
			if (this.archiveData != null && (this.archiveData.Length != 0)) 
			{
				this.e(121, "Append not supported for in-memory archives.");
			} 
			if (base.P.Length == 0) 
			{
				this.e(119, "A valid archive filename must be specified.");
			} 
			if (base.T()) 
			{
				this.e(125, "Component is busy.");
			} 

			bool[] skip = new bool[1]; this.B(0, skip);
			if (skip[0]) return;

			RCD output = null;
			Rlz writer = null;
			RCD input = this.inputStream;
			try 
			{ 
				base.y = 0;
				if (!base.P.Equals("")) 
				{
					string archivePath = new RBz(base.P).bb();
					string sourcePath = (input == null)?new RBz(this.fileName).bb():"";
					if (archivePath.Equals(sourcePath)) 
					{
						this.e(112, "File cannot be compressed to itself.");
					}
				}

				if (input == null) 
				{
					base.U = new RBz(this.fileName).t;
				} 
				else 
				{
					try 
					{
						base.U = input.tS();
					} 
					catch (System.Exception) 
					{
						base.U = 0;
					} 
				}

				this.kon = 2;
				output = (base.P.Equals(""))?(RCD)null:new RCB(base.P, true);
				writer = new Rlz(output, base.x, (RAT) (this.kou?this:null ));

				if (input == null) 
				{
					input = new RCH(this.fileName);
				} 
				if (this.storedName.Equals("")) this.storedName = this.defaultCompressedName();

				writer.s(this.comment);
				writer.B(this.storedName);
				if (this.inputStream == null) writer.L(new RBz(this.fileName).v());

				writer.D(base.D);
				byte[] buffer = new byte[RDf.f];
				int count;

				while ((count = input.EF(buffer, 0, RDf.f)) > 0) 
				{ 
					if (this.l) break;
					base.y = base.y + count;
					if (!this.kou) J(null, 0, base.P, base.y);

					writer.EN(buffer, 0, count);
					this.kk(0);
				}			
				input.tG();
			
				writer.tG();
				// Unlike a(), output is always closed, because this method always opens it.
				output.tG();

				if (this.l && base.S) 
				{
					new RBz(base.P).q();
					this.l = false;
				} 

				this.kon = 1;
				this.sL(0);
				return;
			} 
			catch (System.Exception ex) 
			{
				// return to original state
				try 
				{
					if (input != null) 
					{
						input.tG();
					}
					if (writer != null) 
					{
						writer.tG();
					}
					if (output != null) 
					{
						output.tG();
					}
					if (this.reader != null) 
					{
						this.reader.tG();
					}
				} 
				catch (System.Exception) 
				{
					//nada
				}
				T(ex);
				return;
			} 
			finally 
			{
				this.kon = 1;
			}
		}

		/// <summary>
		/// Closes and drops the reader and rethrows a close error as RBi; reader is null afterwards
		/// even on failure.
		/// </summary>
		protected internal override void kO() 
		{
			if (this.reader != null) 
			{
				try 
				{
					this.reader.tG();
				}
				catch (System.Exception ex) 
				{
					throw new RBi(ex);
				} 
				finally 
				{
					this.reader = null;
				}
			} 
		}
	}
}
