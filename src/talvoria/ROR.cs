/*
 * Wraps an ROG instance, created in the constructor and held in u, behind the iVm base. Most
 * public members forward a value to u or read one back from it. q and Y load text from mR into u
 * and return one of u's yes/no results. h, mU and mm hand oD and mR to u, run one u operation, and
 * copy u.gE and u.bS back through lr and md. QZ decides which configuration names u answers.
 */
namespace talvoria
{
	internal sealed class ROR : iVm
	{
		internal ROG u;

		public ROR(object owner, object context)
			: base(owner, context)
		{
			u = new ROG(owner, context);
		}

		public void c(iTs value)
		{
			u.M(value);
		}

		public iTs U()
		{
			return u.v();
		}

		public void f(iTs value)
		{
			u.J(value);
		}

		public iTs T()
		{
			return u.o();
		}

		public RCi p()
		{
			return u.bH();
		}

		public void X(string value)
		{
			u.Gp(value);
		}

		public string v()
		{
			return u.bR();
		}

		public void w(string value)
		{
			u.Gh(value);
		}

		public string s()
		{
			return u.bF();
		}

		public void n(iTs value)
		{
			u.n(value);
		}

		/// <summary>
		/// Returns false instead of throwing when RBi is raised, after passing the error to GP. If
		/// mR yields empty text, No is called once and mR is read again before the text goes to u.
		/// </summary>
		public bool q()
		{
			try
			{
				string text = mR();
				if (text.Length == 0)
				{
					No();
					text = mR();
				}
				u.GJ(text);
				return u.bw();
			}
			catch (RBi ex)
			{
				GP(ex);
				return false;
			}
		}

		public bool Y()
		{
			try
			{
				string text = mR();
				if (text.Length == 0)
				{
					No();
					text = mR();
				}
				u.GJ(text);
				return u.bA();
			}
			catch (RBi ex)
			{
				GP(ex);
				return false;
			}
		}

		/// <summary>
		/// h, mU and mm share one order: give u its inputs, run the operation, then copy gE and bS
		/// back, so the copied values come from the finished operation.
		/// </summary>
		public void h()
		{
			u.ei(oD());
			u.GM(mR());
			u.Y();
			lr(u.gE());
			md(u.bS());
		}

		public void mU()
		{
			u.ei(oD());
			u.GM(mR());
			u.w();
			lr(u.gE());
			md(u.bS());
		}

		public void mm()
		{
			u.ei(oD());
			u.GM(mR());
			u.q();
			lr(u.gE());
			md(u.bS());
		}

		internal protected override string QZ(RHB setting)
		{
			// When setting.T() is false and the name is UseCryptoAPI or UseInternalSecurityAPI,
			// the setting goes to both u and the base. The other names listed next go to u alone,
			// and every remaining name goes to the base.
			if (!setting.T() && (setting.w("UseCryptoAPI") || setting.w("UseInternalSecurityAPI")))
			{
				u.h(setting);
				return base.QZ(setting);
			}
			if (setting.w("UseCryptoAPI") || setting.w("UseInternalSecurityAPI") || setting.w("UsePSS") || setting.w("UseOAEP") || setting.w("RequirePSS") || setting.w("RequireOAEP") || setting.w("OAEPRSAHashAlgorithm") || setting.w("OAEPMGF1HashAlgorithm") || setting.w("OAEPParams") || setting.w("NormalizeMIC"))
			{
				return u.h(setting);
			}
			return base.QZ(setting);
		}
	}
}
