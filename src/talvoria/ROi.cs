/*
 * Wraps an ROG instance (jpf) behind the ikG base, and runs one of three jpf operations from s, J
 * and z. With UseTempFile off, data is handed over in memory through YY, and the result comes back
 * through ux. With it on, CopyInputToTempFile writes the YY bytes plus the cuf file into a new
 * temp file. jpf then streams that file into a second temp file, which replaces cuf on success.
 * After either path, outputName is taken from jpf.bT, and WW builds its result from it. QZ handles
 * UseTempFile itself and forwards security-related settings to jpf.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed class ROi : ikG
	{
		/// <summary>
		/// Changed only through the UseTempFile setting in QZ. It selects the file-based path in s,
		/// J and z, and it is the value WA reports.
		/// </summary>
		private bool useTempFile;

		internal ROG jpf;

		/// <summary>
		/// Reset from jpf.bT at the end of each successful s, J or z. While it is non-empty, WW
		/// returns YW() followed by it instead of the base value.
		/// </summary>
		private string outputName = "";

		public ROi(object owner, object context)
			: base(owner, context)
		{
			jpf = new ROG(owner, context);
		}

		internal protected override bool WA()
		{
			return useTempFile;
		}

		public void f(iTs value)
		{
			jpf.M(value);
		}

		public iTs c()
		{
			return jpf.v();
		}

		public void X(byte[] value)
		{
			jpf.D(value);
		}

		public void c(bool value)
		{
			jpf.Ge(value);
		}

		public bool f()
		{
			return jpf.bg();
		}

		public void o(string value)
		{
			jpf.f(value);
		}

		public string X()
		{
			return jpf.bI();
		}

		public void I(string value)
		{
			jpf.Gp(value);
		}

		public string w()
		{
			return jpf.bR();
		}

		public void U(bool value)
		{
			jpf.R(value);
		}

		public bool n()
		{
			return jpf.bb();
		}

		public void D(string value)
		{
			jpf.Gh(value);
		}

		public string Y()
		{
			return jpf.bF();
		}

		public override string WW()
		{
			if (outputName.Length > 0)
			{
				return YW() + outputName;
			}
			return base.WW();
		}

		/// <summary>
		/// Splits the RHz.f form of text on RHH.d and splits each piece at its first colon. For
		/// example, "X-Tag: v1" gives name "X-Tag" and value " v1", with the leading space kept. A
		/// piece with no colon becomes a pair with an empty name.
		/// </summary>
		private RCi ParseHeaderList(string text)
		{
			string[] array = RHz.IJ(RHz.f(text), RHH.d);
			RCi rCi = new RCi();
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].IndexOf(":", StringComparison.Ordinal) > -1)
				{
					string name = array[i].Substring(0, array[i].IndexOf(":", StringComparison.Ordinal));
					string value = array[i].Substring(array[i].IndexOf(":", StringComparison.Ordinal) + 1);
					rCi.Add(new iks(name, value));
				}
				else
				{
					rCi.Add(new iks("", array[i]));
				}
			}
			return rCi;
		}

		/// <summary>
		/// done stays false until jpf.I returns, so the finally block can choose between adopting
		/// the output file and deleting it.
		/// </summary>
		public void s()
		{
			L();
			bool done = false;
			if (useTempFile)
			{
				RBz tempFile = null;
				RCD input = null;
				RCD output = null;
				try
				{
					// Receives jpf's output; CopyInputToTempFile creates a separate temp file for
					// the input.
					tempFile = RBz.c("ipw", "tmp");
					try
					{
						input = new RCH(CopyInputToTempFile());
						output = new RCB(tempFile);
					}
					catch (IOException ex)
					{
						// An IOException while opening either stream is rethrown as RBi with code
						// RHH.O.
						throw new RBi(RHH.O, "Error creating temporary file (" + RBi.U(ex, true) + ").");
					}
					jpf.e(input);
					jpf.v(output);
					jpf.GM(base.WW());
					jpf.I();
					done = true;
				}
				finally
				{
					// Both streams are closed before the file swap, and IOExceptions on close are
					// swallowed so the swap or cleanup still runs.
					try
					{
						input?.tG();
						output?.tG();
					}
					catch (IOException)
					{
					}
					// On success, the old cuf file is deleted if it exists, tempFile takes its
					// place, and its bg value goes to the iVf.I member. On failure, the output
					// temp file is deleted.
					if (done)
					{
						if (cuf.w())
						{
							cuf.q();
						}
						cuf = tempFile;
						((iVf)this).I(cuf.bg());
					}
					else if (tempFile != null && tempFile.w())
					{
						tempFile.q();
					}
				}
			}
			else
			{
				// In-memory path: YY supplies the data and ux receives jpf's result.
				jpf.ei(YY());
				jpf.GM(base.WW());
				jpf.I();
				ux(jpf.gE());
			}
			// An exception from the operation skips this line, so outputName keeps its previous
			// value.
			outputName = jpf.bT();
		}

		/// <summary>
		/// Same flow as s, but runs jpf.g.
		/// </summary>
		public void J()
		{
			L();
			bool done = false;
			if (useTempFile)
			{
				RBz tempFile = null;
				RCD input = null;
				RCD output = null;
				try
				{
					tempFile = RBz.c("ipw", "tmp");
					try
					{
						input = new RCH(CopyInputToTempFile());
						output = new RCB(tempFile);
					}
					catch (IOException ex)
					{
						throw new RBi(RHH.O, "Error creating temporary file (" + RBi.U(ex, true) + ").");
					}
					jpf.e(input);
					jpf.v(output);
					jpf.GM(base.WW());
					jpf.g();
					done = true;
				}
				finally
				{
					try
					{
						input?.tG();
						output?.tG();
					}
					catch (IOException)
					{
					}
					if (done)
					{
						if (cuf.w())
						{
							cuf.q();
						}
						cuf = tempFile;
						((iVf)this).I(cuf.bg());
					}
					else if (tempFile != null && tempFile.w())
					{
						tempFile.q();
					}
				}
			}
			else
			{
				jpf.ei(YY());
				jpf.GM(base.WW());
				jpf.g();
				ux(jpf.gE());
			}
			outputName = jpf.bT();
		}

		/// <summary>
		/// Same flow as s, but runs jpf.p.
		/// </summary>
		public void z()
		{
			L();
			bool done = false;
			if (useTempFile)
			{
				RBz tempFile = null;
				RCD input = null;
				RCD output = null;
				try
				{
					tempFile = RBz.c("ipw", "tmp");
					try
					{
						input = new RCH(CopyInputToTempFile());
						output = new RCB(tempFile);
					}
					catch (IOException ex)
					{
						throw new RBi(RHH.O, "Error creating temporary file (" + RBi.U(ex, true) + ").");
					}
					jpf.e(input);
					jpf.v(output);
					jpf.GM(base.WW());
					jpf.p();
					done = true;
				}
				finally
				{
					try
					{
						input?.tG();
						output?.tG();
					}
					catch (IOException)
					{
					}
					if (done)
					{
						if (cuf.w())
						{
							cuf.q();
						}
						cuf = tempFile;
						((iVf)this).I(cuf.bg());
					}
					else if (tempFile != null && tempFile.w())
					{
						tempFile.q();
					}
				}
			}
			else
			{
				jpf.ei(YY());
				jpf.GM(base.WW());
				jpf.p();
				ux(jpf.gE());
			}
			outputName = jpf.bT();
		}

		/// <summary>
		/// YY is captured before ux(RHH.kzw) is called. The new file gets those bytes first and
		/// then the whole cuf file, copied in 64 KB chunks until kP returns 0 or less. An
		/// IOException while copying becomes RBi with code 304.
		/// </summary>
		private RBz CopyInputToTempFile()
		{
			RBz tempFile = null;
			byte[] headers = YY();
			ux(RHH.kzw);
			RCD input = null;
			RCD output = null;
			try
			{
				tempFile = RBz.c("ipw", "tmp");
				try
				{
					input = new RCH(cuf);
					output = new RCB(tempFile);
				}
				catch (IOException ex)
				{
					throw new RBi(RHH.O, "Error creating temporary file (" + RBi.U(ex, true) + ").");
				}
				output.PC(headers);
				byte[] chunk = new byte[65536];
				int count;
				while ((count = input.kP(chunk)) > 0)
				{
					output.EN(chunk, 0, count);
				}
			}
			catch (IOException ex2)
			{
				throw new RBi(304, "Error writing to temporary file (" + RBi.U(ex2, true) + ").");
			}
			finally
			{
				try
				{
					input?.tG();
					output?.tG();
				}
				catch (IOException)
				{
				}
				// Runs whether or not copying succeeded: the old cuf file is deleted and cuf is
				// set to the new file, which is null if creating it failed.
				if (cuf.w())
				{
					cuf.q();
				}
				cuf = tempFile;
			}
			return cuf;
		}

		internal protected override string QZ(RHB setting)
		{
			if (!setting.T() && (setting.w("UseCryptoAPI") || setting.w("UseInternalSecurityAPI")))
			{
				jpf.h(setting);
				return base.QZ(setting);
			}
			// Names answered by jpf alone. The list matches ROR's except that it has
			// SMIMECapabilities where ROR has NormalizeMIC.
			if (setting.w("UseCryptoAPI") || setting.w("UseInternalSecurityAPI") || setting.w("UsePSS") || setting.w("UseOAEP") || setting.w("RequirePSS") || setting.w("RequireOAEP") || setting.w("SMIMECapabilities") || setting.w("OAEPRSAHashAlgorithm") || setting.w("OAEPMGF1HashAlgorithm") || setting.w("OAEPParams"))
			{
				return jpf.h(setting);
			}
			// When setting.T() is false, setting.U() is stored and empty text is returned.
			// Otherwise the current flag is returned as text, "True" or "False".
			if (setting.w("UseTempFile"))
			{
				if (!setting.T())
				{
					useTempFile = setting.U();
					return "";
				}
				return useTempFile.ToString();
			}
			return base.QZ(setting);
		}
	}
}
