using System;
using System.IO;
namespace talvoria
{
	/// <summary>
	/// Opens an existing zip archive so that new entries can be written to it.
	/// </summary>

	sealed internal class RHx : RHT, RHN
	{

		internal RHO f;

		internal RBQ I;

		public RHx(string path, RlA settings, string charset, RAs zipArchivingSoftware) : base(zipArchivingSoftware)
		{
			A = path;
			kyc = charset;
			RBz file = new RBz(path);

			if (!file.w())
			{
				throw new System.IO.IOException("File " + path + " does not exist or has been deleted.");
			}

			X = new RQA(path, "rw");
			try
			{
				I = X.M();
				//position here defaults to 0
				f = new RHO(I, settings, charset);
				//open and look at all the file headers. This also buffers the entire zip entry file table
				this.e();
				//set up fileOut.
				f.iZ(kxz);
				//set zipEntryTable so future writes can reference this.
				f.h(kya);
			}
			catch (RBi e)
			{
				try
				{
					X.B();
				}
				catch (Exception)
				{
				}
				throw e;
			}
		}

		public void iZ(bool value)
		{
			f.iZ(value);
		}

		public void bl(bool value)
		{
			f.bl(value);
		}

		/// <summary>
		/// Closes the archive and the writer.
		/// The object cannot be used after tG() is called.
		/// </summary>
		public override void tG()
		{
			base.tG();
			f.tG();
		}

		/// <summary>
		/// Starts a new entry. When the archive already has a central directory, new entries
		/// are written from its position on. </summary>
		/// <param name="entry"> - an archive entry that stores meta data. </param>
		/// <exception cref="RBi"> </exception>
		public void bC(RHR entry)
		{
			// A nonzero kyb means the old central directory is still in the file. New entries
			// overwrite it from its offset, and kyb is cleared so this happens only once.
			if (kyb != 0)
			{
				//write from the position of the old central directory
				X.q(kyb);
				I.w(kyb);
				f.bW(kyb);
				f.f();
				kyb = 0;
			}
			//create a new entry
			f.bC(entry);
		}

		/// <exception cref="IOException"> </exception>
		public void B()
		{
			f.X();
		}

		/// <exception cref="IOException"> </exception>
		public void EN(byte[] buf, int offset, int byteCount)
		{
			f.EN(buf, offset, byteCount);
		}

		/// <exception cref="IOException"> </exception>
		public void PC(int oneByte)
		{
			f.PC(oneByte);
		}

		/// <exception cref="IOException"> </exception>
		public void bF(int hi)
		{
			f.bF(hi);
		}

		/// <exception cref="IOException"> </exception>
		public void Py()
		{
			f.Py();
		}

		/// <exception cref="IOException"> </exception>
		public void Pr()
		{
			f.Pr();
		}

		/// <exception cref="RBi"> </exception>
		public void bt(string str)
		{
			f.bt(str);
		}

		/// <exception cref="IOException"> </exception>
		public void bW(long offset)
		{
			f.bW(offset);
		}
	}
}
