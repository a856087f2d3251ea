/*
 * Adds a META-INF/ directory and META-INF/MANIFEST.MF to an archive being written. kC inserts
 * either entry at the front of the entry list when it is missing, and Vj writes both entries
 * itself. The manifest field holds the manifest text: kF loads it from the archive, and kC or ir
 * applies it to the entry. Entry names are compared case-insensitively, with or without a leading
 * slash.
 */
namespace talvoria
{
	using System;
	internal sealed class RDD : Rlw
	{
		/// <summary>
		/// These extra field bytes are attached only to the META-INF/ header that Vj writes.
		/// </summary>
		private void initExtra()
		{
			this.metaDirExtra = new byte[4];
			this.metaDirExtra[0] = 0xfe;
			this.metaDirExtra[1] = 0xca;
			this.metaDirExtra[2] = 0;
			this.metaDirExtra[3] = 0;
		}
		
		private byte[] metaDirExtra = new byte[0];
		
		private string manifest = "";
		
		private bool writeMetaDir = false;

		private bool writeDefaultManifest = false;

		/// <summary>
		/// Sets the encoding to UTF-8 and takes the owner as kop only when it is an RAx.
		/// </summary>
		public RDD(object owner, object settings):base(owner,settings)
		{
			initExtra();
			K("UTF-8");
			if (owner is RAx)
			{
				base.kop = (RAx) owner;
			}
		}
		
		
		
		/// <summary>
		/// This is the manifest body written when the manifest entry has no content of its own.
		/// </summary>
		private byte[] e()
		{
			return RHz.Hf("Manifest-Version: 1.0\n\n");
		}
		
		
		public string f()
		{
			return this.manifest;
		}
		
		public void q(string value)
		{
			if (base.kon == 2)
			{
				e(125, "Component is busy.");
			}
			manifest = sB(value);
		}
		
		
		
		protected internal override void kN()
		{
			((RDV)this).G.Add(new RDl());
		}
		
		public override void kC()
		{
			if (((RDf)this).T())
			{
				this.e(125, "Component is busy.");
			}

			int metaDirIndex = -1;
			int manifestIndex = -1;
			for (int i = 0; i < ((RDV)this).G.T() &&
			(metaDirIndex == -1 || manifestIndex == -1); i++)
			{
				string entryName = ((RDl)((RDV)this).G.v(i)).w();
				if (entryName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("META-INF/"))
				{
					metaDirIndex = i;
				}
				else if (entryName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("/META-INF/"))
				{
					metaDirIndex = i;
				}
				else if (entryName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("META-INF/MANIFEST.MF") ||
					entryName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("/META-INF/MANIFEST.MF"))
				{
					manifestIndex = i;
				}	
			}

			if (manifestIndex == -1)
			{
				((RDV)this).G.GF(0, new RDl());
				((RDl)((RDV)this).G.v(0)).M("META-INF/MANIFEST.MF");
				((RDl)((RDV)this).G.v(0)).ue(this.manifest);
				((RDl)((RDV)this).G.v(0)).D(32);
				((RDl)((RDV)this).G.v(0)).R("");
				manifestIndex = 0;
			}
			
			// Inserting the directory at index 0 pushes the manifest down one slot, whether it was
			// just added or was already there, so manifestIndex is incremented. When both entries
			// were missing, the order becomes META-INF/ followed by MANIFEST.MF.
			if (metaDirIndex == -1)
			{
				((RDV)this).G.GF(0, new RDl());
				((RDl)((RDV)this).G.v(0)).M("META-INF/");
				((RDl)((RDV)this).G.v(0)).ue("");
				((RDl)((RDV)this).G.v(0)).D(16);
				((RDl)((RDV)this).G.v(0)).R("");
				manifestIndex++;
			}
			
			if (!this.manifest.Equals(""))
			{
				((RDl)((RDV)this).G.v(manifestIndex)).ue(this.manifest);
			}

			this.writeMetaDir = true;
			// Vj writes the built-in manifest only when the manifest entry still has empty content
			// at this point.
			this.writeDefaultManifest = ((RDl)((RDV)this).G.v(manifestIndex)).DN().Equals("");

			base.kC();
		}

		
		
		/// <summary>
		/// After the base call, copies the content of the first manifest entry found into manifest,
		/// or leaves manifest empty when there is none.
		/// </summary>
		public override void kF()
		{
			base.kF();
			manifest = "";
			for (int i = 0; i < ((RDV)this).G.T(); i++)
			{
				string entryName = ((RDl)((RDV)this).G.v(i)).w();
				entryName = entryName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (entryName.Equals("META-INF/MANIFEST.MF") || entryName.Equals("/META-INF/MANIFEST.MF"))
				{
					manifest = ((RDl)((RDV)this).G.v(i)).DN();
					return;
				}
			}
		}
		
		
		protected internal override void Vj(int index, RHN s)
		{
			string entryName = ((RDl)((RDV)this).G.v(index)).w();
			entryName = entryName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// Only the first META-INF/ entry is handled here, because the flag is then cleared.
			// Its header carries metaDirExtra and no data. A /META-INF/ entry does not match this
			// test and goes to base.Vj.
			if (this.writeMetaDir && entryName.Equals("META-INF/"))
			{
				B(index, new bool[1]);
				
				this.writeMetaDir = false;
				
				RHR header = new RHR("META-INF/");
				header.TK(this.metaDirExtra);
				header.n(8);
				header.Xd();
				header.TQ(16);
				s.bC(header);
				s.Py();
				sL(index);
				return;
			}
			else if (this.writeDefaultManifest && entryName.Equals("META-INF/MANIFEST.MF")) //note that this will add a manifest even if one was not passed.
			{
				// Writes the built-in manifest text instead of the entry's own data; clearing the
				// flag again limits this to one entry.
				B(index, new bool[1]);
				
				this.writeDefaultManifest = false;
				
				RHR header = new RHR("META-INF/MANIFEST.MF");
				header.n(8);
				header.Xd();
				s.bC(header);
				byte[] manifestBytes = e();
				s.EN(manifestBytes, 0, manifestBytes.Length);
				s.Py();
				sL(index);
				return;
			}
			base.Vj(index, s);
		}

		protected internal override void ir(int index)
		{
			/*
			* currently overridden because we want to check if a manifest file exists,
			* and because we want to be able to override the manifest entry's contents
			*/
			string entryName = ((RDl)((RDV)this).G.v(index)).w();
			entryName = entryName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
		
			if (entryName.Equals("META-INF/MANIFEST.MF") || entryName.Equals("/META-INF/MANIFEST.MF"))
			{
				// With a manifest set and l not raised, the entry goes through v with its current
				// and new content instead of base.ir, and any IOException is passed to T.
				if (!this.manifest.Equals("")  && !((RDf)this).l)
				{
					try
					{
						string current = ((RDl)((RDV)this).G.v(index)).DN();
						v(current, this.manifest, kqy.c(index), kqy.v(index).Xg(), index);
					}
					catch (System.IO.IOException ex)
					{
						T(ex);
					}
					return;
				}
			}
			base.ir(index);
		}
		
		
		/// <summary>
		/// Resets the base, then clears the manifest and restores UTF-8.
		/// </summary>
		public override void ky()
		{
			base.ky();
			q("");
			K("UTF-8");
		}
		
		
		public void D(byte[] value)
		{
			uc(value);
		}
	}
}
