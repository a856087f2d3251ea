namespace talvoria
{
	internal sealed class ilV : RHH
	{
		public const int faz = 1;

		public const int s = 2;

		public const int B = 0;

		public const int F = 1;

		public const int T = 101;

		public const int V = 102;

		public const int u = 103;

		private ixH ntlm;

		private bool encodeToken;

		private bool decodeToken;

		private bool usePlatformApi;

		/// <summary>
		/// state is 1 only between L and J, and Reset and J set it back to 0. While it is 1, a()
		/// refuses to change the platform flag.
		/// </summary>
		private int state;

		private ilD owner;

		private RBx user = new RBx();

		private RBx password = new RBx();

		private RBx responseToken = new RBx();

		private RBx challengeToken = new RBx();

		private RBx negotiateToken = new RBx();

		private RBx encodedBuffer = new RBx();

		public ilV(object parent, object context)
			: base(context)
		{
			if (parent is ilD)
			{
				owner = (ilD)parent;
			}
			this.ntlm = new ixH(false);
			// Reset leaves state at 0 before a() is called, so the call from the constructor
			// cannot trigger the busy check.
			Reset();
			encodeToken = true;
			decodeToken = true;
			usePlatformApi = false;
			a(usePlatformApi);
		}

		public void h(string value)
		{
			user.q(value);
		}

		public string f()
		{
			return user.f();
		}

		public void e(string value)
		{
			password.q(value);
		}

		public string X()
		{
			return password.f();
		}

		public void v(int value)
		{
			// Only 1 maps to ntlm.e(false). Any other value, such as 0 or 5, is treated the same
			// as 2.
			if (value == 1)
			{
				this.ntlm.e(false);
			}
			else
			{
				this.ntlm.e(true);
			}
		}

		public int c()
		{
			if (!this.ntlm.L())
			{
				return 1;
			}
			return 2;
		}

		public byte[] o()
		{
			if (encodeToken)
			{
				encodedBuffer.h(RHz.w(responseToken.X(), false));
				return encodedBuffer.X();
			}
			return responseToken.X();
		}

		public void D(byte[] value)
		{
			challengeToken.h(value);
			// With DecodeToken off, the challenge is stored exactly as it was passed in.
			if (decodeToken)
			{
				challengeToken.iE();
			}
		}

		public byte[] I()
		{
			if (encodeToken)
			{
				encodedBuffer.h(RHz.w(challengeToken.X(), false));
				return encodedBuffer.X();
			}
			return challengeToken.X();
		}

		public byte[] U()
		{
			if (encodeToken)
			{
				encodedBuffer.h(RHz.w(negotiateToken.X(), false));
				return encodedBuffer.X();
			}
			return negotiateToken.X();
		}

		public void a(bool value)
		{
			if (state != 0 && usePlatformApi != value)
			{
				throw new RBi(101, "Component is busy.");
			}
			usePlatformApi = value;
			this.ntlm.c(usePlatformApi);
		}

		public iTs D()
		{
			return this.ntlm.c();
		}

		public void M(iTs value)
		{
			if (value != null)
			{
				this.ntlm.g(value);
				this.ntlm.w(true);
			}
			else
			{
				this.ntlm.w(false);
			}
		}

		public void L()
		{
			negotiateToken.h(this.ntlm.D("NTLM", user.f(), "", password.f(), "", RHH.kzw, null));
			state = 1;
		}

		public void J()
		{
			if (challengeToken.n() <= 0)
			{
				throw new RBi(u, "ChallengeToken must be specified.");
			}
			// This check fails only when the user and the password are both empty and the platform
			// API is off. A user with an empty password passes.
			if (user.n() <= 0 && password.n() <= 0 && !usePlatformApi)
			{
				throw new RBi(102, "User and password must be specified.");
			}
			responseToken.h(this.ntlm.D("NTLM", user.f(), "", password.f(), "", challengeToken.X(), null));
			state = 0;
		}

		public void q()
		{
			Reset();
		}

		protected internal override string QZ(RHB setting)
		{
			if (setting.w("UsePlatformNTLMAPI"))
			{
				if (setting.T())
				{
					if (!usePlatformApi)
					{
						return "False";
					}
					return "True";
				}
				// This goes through a(), so it throws code 101 while an exchange that L started
				// has not yet been finished by J.
				a(setting.U());
			}
			else if (setting.w("Workstation"))
			{
				if (setting.T())
				{
					return this.ntlm.h();
				}
				this.ntlm.J(setting.w());
			}
			else if (setting.w("EncodeToken"))
			{
				if (setting.T())
				{
					if (!encodeToken)
					{
						return "False";
					}
					return "True";
				}
				encodeToken = setting.U();
			}
			else if (setting.w("DecodeToken"))
			{
				if (setting.T())
				{
					if (!decodeToken)
					{
						return "False";
					}
					return "True";
				}
				decodeToken = setting.U();
			}
			else
			{
				if (!setting.w(""))
				{
					return base.QZ(setting);
				}
				if (setting.T())
				{
					if (!this.ntlm.B())
					{
						return "False";
					}
					return "True";
				}
				this.ntlm.I(setting.U());
			}
			return "";
		}

		private void Reset()
		{
			user.w();
			password.w();
			negotiateToken.w();
			challengeToken.w();
			responseToken.w();
			encodedBuffer.w();
			state = 0;
		}
	}
}
