/*
 * Parses a line-based definition file into an RGA. Lines that start with "." switch the current
 * section. Every other non-blank line is parsed by that section's handler in RGB and added to the
 * RGA. Any non-RBi exception becomes an RBi carrying the line number. The current section and the
 * TEXT sub-kind live in fields between lines, so an instance must not parse two readers at once.
 */
#pragma warning disable CS0168
namespace talvoria
{
	using System;

	internal sealed class RGH : RBk
	{
		/// <summary>
		/// These constants hold the same values, 0 to 7, that L returns for the section headers.
		/// </summary>
		internal const int t=0;
		internal const int f=1;
		internal const int B=2;
		internal const int o=3;
		internal const int I=4;
		internal const int j=5;
		internal const int c=6;
		internal const int S=7;
		private RGA W=null;
		/// <summary>
		/// Current section. It stays -1 until the first header, and lines read while k is -1 or 7
		/// match no branch in h and are dropped.
		/// </summary>
		private int k=-1;
		private int X=-1;
		public RGH()
		{
			this.k=-1;
			X=-1;
		}
		public RGA M(string n)
		{
			// This overload owns the reader it opens, so T is asked to close it. D leaves the
			// caller's stream open.
			System.IO.TextReader p=new System.IO.StreamReader((System.IO.Stream)(RCD)new RCH(n));
			return T(p,true);
		}
		public RGA D(RCD n)
		{
			System.IO.TextReader p=new System.IO.StreamReader((System.IO.Stream)n);
			return T(p,false);
		}
		private RGA T(System.IO.TextReader n,bool p)
		{
			int r=0;
			try
			{
				string v=null;
				// The section is reset and a fresh RGA is made on each call, so nothing from an
				// earlier parse carries over.
				this.k=-1;
				W=new RGA();
				while((v=n.ReadLine())!=null)
				{
					r++;
					if(v.StartsWith(".",StringComparison.Ordinal))
					{
						this.k=L(v);
					}
					else if(v.Trim().Length>0)
					{
						h(v,r);
					}
				}
			}
			catch(RBi rTh)
			{
				throw;
			}
			catch(Exception x)
			{
				// An error such as too few fields on an INI line is reported here with the line
				// number counted so far.
				throw new RBi(1000,"Error while parsing SEF file at line "+r.ToString()+": "+RBi.U(x));
			}
			finally
			{
				if(n!=null&&p)
				{
					n.Close();
				}
			}
			return W;
		}
		private int L(string n)
		{
			int p=n.IndexOf(' ');
			if(p<0)
			{
				p=n.Length;
			}
			// The header word runs from index 1 to the first space or the line end. For example,
			// ".SEGS 3" gives p = 5 and maps to 2.
			string r=RHz.Nv(n,1,p).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if(r.Equals("INI"))
			{
				return 0;
			}
			else if(r.Equals("SETS"))
			{
				return 1;
			}
			else if(r.Equals("SEGS"))
			{
				return 2;
			}
			else if(r.Equals("COMS"))
			{
				return 3;
			}
			else if(r.Equals("ELMS"))
			{
				return 4;
			}
			else if(r.Equals("CODES"))
			{
				return 5;
			}
			else if(r.StartsWith("TEXT",StringComparison.Ordinal))
			{
				if(r.EndsWith("SETS",StringComparison.Ordinal))
				{
					X=0;
				}
				else if(r.EndsWith("SEGS",StringComparison.Ordinal))
				{
					X=1;
				}
				else if(r.EndsWith("COMS",StringComparison.Ordinal))
				{
					X=2;
				}
				else if(r.EndsWith("ELMS",StringComparison.Ordinal))
				{
					X=3;
				}
				else
				{
					// A TEXT header with no known suffix is treated like an unknown header, and
					// its lines are ignored.
					return 7;
				}
				return 6;
			}
			else
			{
				return 7;
			}
		}
		private void h(string n,int p)
		{
			RTT r=new RTT(n,p);
			if(this.k==0)
			{
				this.e(n);
			}
			else if(this.k==1)
			{
				W.a(RGB.a(r));
			}
			else if(this.k==2)
			{
				W.U(RGB.B(r));
			}
			else if(this.k==3)
			{
				W.B(RGB.e(r));
			}
			else if(this.k==4)
			{
				W.p(RGB.K(r));
			}
			else if(this.k==5)
			{
				W.Y(RGB.s(r));
			}
			else if(this.k==6)
			{
				W.q(RGB.R(r,X));
			}
		}
		private void e(string n)
		{
			// The line needs at least four comma-separated fields. Field 3 goes through K before
			// field 2 goes through f, because f depends on the mode that K sets.
			string[] p=RHz.w(n,",",true,true);
			W.c(p[0].Trim());
			W.K(p[3].Trim());
			W.f(p[2].Trim());
		}
	}
}
