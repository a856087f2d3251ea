namespace talvoria
{
	internal sealed class iQj : ijA
	{
		private iQH listener;

		public iQj(object owner, object context, iQH eventListener) : base(owner, context)
		{
			listener = eventListener;
		}

		private bool Exists(string name)
		{
			try
			{
				this.LM(name);
				return true;
			}
			catch (RBi)
			{
			}
			return false;
		}

		private void SetDrive(RBx drive)
		{
			// An empty drive means no bucket was given, so the call fails before any request.
			if (drive.n() == 0)
			{
				throw new RBi(604, "RemotePath must be specified.");
			}
			base.h(drive.f());
		}

		public void p(string path)
		{
			RBx drive = new RBx();
			RBx name = new RBx();
			iAD.D(path, drive, name, true);
			SetDrive(drive);
			Lh(name.f());
		}

		public void K(string path)
		{
			RBx drive = new RBx();
			RBx name = new RBx();
			iAD.D(path, drive, name, true);
			SetDrive(drive);
			LN(name.f());
		}

		public void U(string path, bool recursive)
		{
			RBx drive = new RBx();
			RBx name = new RBx();

			// get the directory and file
			iAD.D(path, drive, name, true);

			// With no drive, the bucket list itself is listed instead of objects.
			if (drive.n() == 0)
			{
				this.RN();
				return;
			}

			base.h(drive.f());

			// A "/" delimiter limits listing to one level; without it all nested objects are
			// returned.
			if (!recursive)
			{
				EL("/");
			}

			if (name.n() > 0)
			{
				// A trailing '/' is added so the name acts as a prefix for objects inside that
				// folder.
				if (!name.z("/"))
					name.f("/");
				Ev(name.f());
				Li(true);
			}

			try
			{
				do
				{
					this.RP();
				} while (((RHH)this).T(this.ik()) > 0);
			}
			finally
			{
				EL("");
				Ev("");
				EY("");
				Li(false);
			}


		}

		public void h(string path)
		{
			RBx drive = new RBx();
			RBx name = new RBx();
			// Extract the drive and the remote object from the full remote name
			iAD.D(path, drive, name, true);
			// Make sure the drive was not NULL
			SetDrive(drive);
			// An empty name means the path is just the bucket, so the bucket itself is the target.
			if (name.n() == 0)
			{
				this.Rk();
				return;
			}
			if (!name.z("/"))
				name.f("/");

			LW(name.f());
		}

		public void c(string path)
		{
			RBx drive = new RBx();
			RBx name = new RBx();
			// Extract the drive and the remote object from the full remote name
			iAD.D(path, drive, name, true);
			// Make sure the drive was not NULL
			SetDrive(drive);
			// With only a bucket given, every object in it is deleted first, then the bucket.
			if (name.n() == 0)
			{
				try
				{
					do
					{
						// Each pass lists from the start; pages kept from before are not deleted twice.
						EY("");
						this.RP();
						for (int i = 0; i < this.rk().T(); i++)
						{
							Lh(((iYG)this.rk().s(i)).D());
						}
					} while (((RHH)this).T(this.ik()) > 0);
				}
				finally
				{
					EY("");
				}
				this.RV();
				return;
			}
			if (!name.z("/"))
				name.f("/");

			Lh(name.f());
		}

		public void T(string path, string newName)
		{
			// Linode doesn't support moving/renaming files
			throw new RBi(iAD.W, "RenameFile is not supported for Linode.");
		}

		public void p(string path, bool allowExisting)
		{
			RBx drive = new RBx();
			RBx name = new RBx();
			// Extract the drive and the remote object from the full remote name
			iAD.D(path, drive, name, true);
			// Make sure the drive was not NULL
			SetDrive(drive);
			// The existence check runs only when an existing item is not allowed; otherwise
			// creation proceeds regardless.
			if (!allowExisting && Exists(name.f()))
			{
				// Item with the same name already exists.
				throw new RBi(608, "Item with the same name already exists.");
			}
			LW(name.f());
		}

	}
	// end of class
}
// end namespace
