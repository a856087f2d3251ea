namespace talvoria
{
	using System;
    using System.Globalization;
    
	/// <summary>
	/// NameValuePair is a class for mapping name and value, divide by splitter on parameter string.
	/// </summary>
    internal sealed class RHB
	{
		/// <summary>
		/// True if the given string has no delimiter.
		/// </summary>
		private bool noDelimiter = false;

		/// <summary>
		/// Create a paired name and content based on given string.
		/// </summary>
		/// <param name="text">String to parse</param>
		public RHB(string text) : this(text, false)
		{
		}

		private string name = "";
		private string content = "";
		private int flagNumber = -1;
		private string flag = "";

		/// <param name="text">String to parse</param>
		/// <param name="unescape">True if escape sequences in a quoted value are to be parsed.</param>
		public RHB(string text, bool unescape)
		{
			if (text == null || text.Length == 0)
			{
				return;
			}
			int delimiter = text.IndexOf("=", System.StringComparison.Ordinal);

			// No delimiter found, raise empty success!
			if (delimiter == -1)
			{
				noDelimiter = true;
				name = text.Trim();
			}
			else
			{
				name = RHz.Nv(text, 0, delimiter).Trim();
				if (delimiter < text.Length - 1)
				{
					content = RHz.IM(text, delimiter + 1).Trim();
				}
				if (content.StartsWith("\"", System.StringComparison.Ordinal))
				{
					int end = content.Length;
					if (content[end - 1] == '"')
					{
						end--;
					}
					content = RHz.Nv(content, 1, end);

					// Unescape \r, \n and \t sequences.
					if (unescape)
					{
						RCU builder = new RCU();
						for (int index = 0; index < content.Length; index++)
						{
							if (content[index] == '\\' && index + 1 < content.Length)
							{
								index++;
								if (content[index] == 'r')
								{
									builder.bO('\r');
								}
								else if (content[index] == 'n')
								{
									builder.bO('\n');
								}
								else if (content[index] == 't')
								{
									builder.bO('\t');
								}
								else
								{
									builder.bO(content[index]);
								}
							}
							else
							{
								builder.bO(content[index]);
							}
						}
						content = builder.p();
					}
				}
			}

			// Create flag setting
			delimiter = name.IndexOf("[", System.StringComparison.Ordinal);
			if (delimiter != -1)
			{
				int close = name
				.IndexOf("]", delimiter, System.StringComparison.Ordinal);
				if (close < 0)
				{
					close = name.Length;
				}
				if (close != delimiter)
				{
					flag = RHz.Nv(name, delimiter + 1, close).Trim();
				}
				name = RHz.Nv(name, 0, delimiter)
				 + (close == name.Length ? "" : RHz.IM(name, (close + 1)));
			}
		}

		/// <summary>
		/// Get an integer from the flag value.
		/// </summary>
		///
		public int s()
		{
			if (flagNumber < 0)
			{
				try
				{
					flagNumber = System.Int32.Parse(flag);
				}
				catch (System.Exception)
				{ }
			}
			return flagNumber;
		}

		/// <summary>
		/// Get the flag value.
		/// </summary>
		///
		public string R()
		{
			return flag;
		}

		/// <summary>
		/// True if the given string has no delimiter.
		/// </summary>
		///
		public bool T()
		{
			return noDelimiter;
		}

		/// <summary>
		/// Checks the name of property setting.
		/// </summary>
		///
		public bool w(string other)
		{
			return RHz.It(name, other);
		}

		/// <summary>Get name of propert setting.</summary>
		///
		public string f()
		{
			return name;
		}

		/// <summary>Get value of property of setting.</summary>
		///
		public string w()
		{
			return content;
		}

		/// <summary>Get value of propert setting.</summary>
		///
		public string e()
		{
			return content;
		}

		/// <summary>Get value of propert setting as Boolean.</summary>
		/// <exception cref="RBi">If the value does not valid as boolean.</exception>
		///
		public bool U()
		{
			string lowered = content.ToLower(CultureInfo.InvariantCulture).Trim();
			if (lowered.Equals("1") || lowered.Equals("yes") || lowered.Equals("true"))
			{
				return true;
			}
			else if (lowered.Equals("0") || lowered.Equals("no") || lowered.Equals("false"))
			{
				return false;
			}
			else
			{
				throw new RBi(RHH.kzp, "Error parsing boolean value \"" + name + "\": [" + content + "]");
			}
		}

		/// <summary>Get value of propert setting as integer.</summary>
		/// <exception cref="RBi">If the value does not valid as integer.</exception>
		///
		public int D()
		{
			string lowered = content.ToLower(CultureInfo.InvariantCulture).Trim();
			if (lowered.Equals("1") || lowered.Equals("yes") || lowered.Equals("true"))
			{
				return 1;
			}
			else if (lowered.Equals("0") || lowered.Equals("no") || lowered.Equals("false"))
			{
				return 0;
			}
			else
			{
				try
				{
					if (lowered.StartsWith("0x", System.StringComparison.Ordinal))
					{
						return (int)RHz.Hs(RHz.IM(lowered, 2));
					}
					else
					{
						return System.Int32.Parse(lowered);
					}
				}
				catch (System.Exception)
				{
					throw new RBi(RHH.kzp, "Error parsing integer value \"" + name + "\": [" + content + "]");
				}
			}
		}

		/// <summary>Get value of propert setting as long.</summary>
		/// <exception cref="RBi">If the value does not valid as long.</exception>
		///
		public long Y()
		{
			string lowered = content.ToLower(CultureInfo.InvariantCulture).Trim();
			try
			{
				if (lowered.StartsWith("0x", System.StringComparison.Ordinal))
				{
					return RHz.HK(RHz.IM(lowered, 2));
				}
				else
				{
					return System.Int64.Parse(lowered);
				}
			}
			catch (System.Exception)
			{
				throw new RBi(RHH.kzp, "Error parsing long value \"" + name + "\": [" + content + "]");
			}
		}
	}
}
