using System;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
	using System;

	/// <summary>
	/// <para>
	/// <br/>  Http digest authentication implementation class.
	/// <br/>  This class generates digest authentication parameters for client side.
	/// <br/>
	/// </para>
	/// </summary>
	internal sealed class DigestAuthenticator
	{
		/// <summary>
		/// Code passed to StringHelper.U to select the digest algorithm; the same code flows into
		/// Digest and DigestPair for A1, A2 and the response.
		/// </summary>
		private const int Md5DigestCode = 6;
		/// <summary>
		/// Code passed to StringHelper.U to hex-encode bytes; used both for digests and for the
		/// 4-byte nonce count.
		/// </summary>
		private const int HexEncodingCode = 8;

		/// <summary>
		/// Incremented before each header is built, so the first header after a challenge sends
		/// count 1; reset to 0 whenever a new cnonce is made.
		/// </summary>
		private int nonceCount;

		/// <summary>
		/// Clears only challenge-derived state; credentials and request info survive so a new
		/// challenge can be answered without setting them again.
		/// </summary>
		public void ResetSession()
			{
					this.realm = "";
					this.qop = "";
					this.nonce = "";
					this.opaque = "";
					this.algorithm = "MD5";
					this.cnonce = "";
					nonceCount = 0;
			}

		public void ResetAll()
			{
					this.ResetSession();
					this.username = "";
					this.password = "";
					this.digestUri = "";
					this.method = "";
					this.entityBody = new byte[0];
			}

		/*
		Http authentication parameters
		 */
		/// <summary>
		/// the 'Realm' parameter
		/// </summary>
		private string realm = "";
		/// <summary>
		/// the 'qop' parameter
		/// </summary>
		private string qop = "";
		/// <summary>
		/// the 'Nonce' parameter
		/// </summary>
		private string nonce = "";
		/// <summary>
		/// the 'Opaque' parameter
		/// </summary>
		private string opaque = "";
		/// <summary>
		/// the 'algorithm' parameter
		/// </summary>
		private string algorithm = "";
		/// <summary>
		/// the 'cnonce' parameter
		/// </summary>
		private string cnonce = "";
		/// <summary>
		/// the 'Username' parameter
		/// </summary>
		private string username = "";
		/// <summary>
		/// the 'Password' parameter
		/// </summary>
		private string password = "";
		/*
		Additional parameters required to calculate response
		 */
		/// <summary>
		/// the <code>digestUri</code> parameter
		/// </summary>
		private string digestUri = "";
		/// <summary>
		/// the http method <code>"GET"</code>, <code>"POST"</code> ...
		/// </summary>
		private string method = "";
		/// <summary>
		/// the <code>entityBody</code>
		/// </summary>
		private byte[] entityBody = new byte[0];


		/// <summary>
		/// the one and only constructor
		/// </summary>
		public DigestAuthenticator()
			{
					this.ResetAll();
			}


		/// <summary>
		/// Set <code>username</code> and <code>password</code>.
		/// These information will be used to calculate response later
		/// </summary>
		/// <param name="username"> the 'username'. </param>
		/// <param name="password"> the 'password'. </param>
		public void SetCredentials(string username, string password)
			{
					this.username = username;
					this.password = password;
			}

		/// <summary>
		/// Set <code>method</code>, <code>digestUri</code> and <code>entityBody</code>.
		/// These information will be used to calculate response later
		/// </summary>
		/// <param name="method"> the http method <code>"GET"</code>, <code>"POST"</code> ... </param>
		/// <param name="digestUri"> the 'digestUri'. </param>
		/// <param name="entityBody"> the 'entityBody'. </param>
		public void SetRequestInfo(string method, string digestUri, byte[] entityBody)
			{
					this.method = method;
					this.digestUri = digestUri;
					this.entityBody = entityBody;
					if (this.entityBody == null)
					{
							this.entityBody = new byte[0];
					}
			}

		/// <summary>
		/// <para>
		/// <br/>  Set parameters from the given WWW-Authenticate Header
		/// <br/>
		/// </para>
		/// </summary>
		/// <param name="fromServer"> the given WWW-Authenticate Header </param>
		public void ParseChallenge(string fromServer)
			{
					// Session state is cleared first so a parameter absent from this challenge
					// cannot keep a value from the previous one.
					this.ResetSession();
					// parse fromServer
					this.qop = ExtractParameter(fromServer, "qop");
					this.algorithm = ExtractParameter(fromServer, "algorithm");
					// A challenge without an algorithm parameter falls back to "MD5".
					if (this.algorithm.Length == 0)
					{
							this.algorithm = "MD5";
					}
					this.realm = ExtractParameter(fromServer, "realm");
					this.nonce = ExtractParameter(fromServer, "nonce");
					this.opaque = ExtractParameter(fromServer, "opaque"); // opaque is option
					// The first listed option equal to "auth" or "auth-int" wins; if none matches,
					// qop stays empty and the qop-less response form is used.
					if (this.qop.Length > 0)
					{
							string[] qopOptions = StringHelper.Tokenize(this.qop, ",", true);
							this.qop = "";
							for (int index = 0; index < qopOptions.Length; index++)
							{
									if (qopOptions[index].Equals("auth") || qopOptions[index].Equals("auth-int"))
									{
											this.qop = qopOptions[index];
											break;
									}
							}
					}
					// A cnonce starting with "*" is kept across challenges; otherwise a fresh one
					// is hashed from the challenge fields plus 16 random bytes, and the nonce
					// count restarts.
					if ((this.qop.Length > 0) && !this.cnonce.StartsWith("*", System.StringComparison.Ordinal))
					{
							this.cnonce = this.qop + this.algorithm + this.realm + this.nonce + this.opaque + CreateRandomToken();
							this.cnonce = Digest(Md5DigestCode, this.cnonce);
							this.nonceCount = 0;
					}
			}


		/// <summary>
		/// calculate response according to Http authentication parameters
		/// </summary>
		/// <returns> string form of response,If given parameters is empty, an empty string is returned. </returns>
		/// <seealso cref= RFC 2069 </seealso>
		/// <seealso cref= RFC 2617 </seealso>
		public string ComputeResponseDigest()
			{
					int algorithmCode = -1;
					string propCnonce = this.cnonce;
					// The leading "*" only marks the cnonce as fixed and is not part of the value
					// sent or hashed.
					if (propCnonce.StartsWith("*", System.StringComparison.Ordinal))
					{
							propCnonce = StringHelper.Substring(propCnonce, 1);
					}
					// calculate A1, A2 & response
					string a1 = "";
					// Only algorithm names beginning with "MD5" set the code and A1; for any other
					// name algorithmCode stays -1 and A1 stays empty.
					if (this.algorithm.StartsWith("MD5", System.StringComparison.Ordinal))
					{
							algorithmCode = Md5DigestCode;
							a1 = this.username + ":" + this.realm + ":" + this.password;
							if (this.algorithm.Equals("MD5-sess"))
							{
									// MD5-sess replaces A1 with
									// H(user:realm:password):nonce:cnonce.
									a1 = Digest(algorithmCode, a1) + ":" + this.nonce + ":" + propCnonce;
							}
					}
					string a2 = this.method + ":" + this.digestUri;
					if (StringHelper.EqualsIgnoreCase(this.qop, "auth-int"))
					{
							// With auth-int, A2 also covers the hash of the request body; an empty
							// body still adds a hash.
							a2 = a2 + ":" + Digest(algorithmCode, StringHelper.GetString(this.entityBody));
					}
					string response = this.nonce + ":";
					if (this.qop.Length > 0)
					{
							// Uses the current count without incrementing;
							// BuildAuthorizationHeader increments before calling this, so both use
							// the same nc value.
							string nc = StringHelper.GetString(StringHelper.Encode(HexEncodingCode, StringHelper.ToBigEndian(this.nonceCount, 4)));
							response = response + nc + ":" + propCnonce + ":" + this.qop + ":";
					}
					response += Digest(algorithmCode, a2);
					{
							// Final response is H(H(A1):nonce[:nc:cnonce:qop]:H(A2)).
							response = DigestPair(algorithmCode, Digest(algorithmCode, a1), response);
					}
					return response;
			}


		/// <summary>
		/// <para>
		/// <br/>  Build the http authentication information that follows
		/// <br/>  "Authorization: "
		/// </para>
		/// </summary>
		/// <returns> the header value </returns>
		public string BuildAuthorizationHeader()
			{
					// Without a username or a nonce from a challenge no header can be built, so an
					// empty string is returned.
					if (this.username.Length == 0 || this.nonce.Length == 0)
					{
							return "";
					}
					TextBuffer2 extraBuffer = new TextBuffer2("Digest username=\"" + this.username + "\"");
					extraBuffer.AppendText(", realm=\"" + this.realm + "\"");
					if (this.qop.Length > 0)
					{
							extraBuffer.AppendText(", qop=\"" + this.qop + "\"");
					}
					extraBuffer.AppendText(", algorithm=\"" + this.algorithm + "\"");
					extraBuffer.AppendText(", uri=\"" + this.digestUri + "\"");
					extraBuffer.AppendText(", nonce=\"" + this.nonce + "\"");
					// The counter is pre-incremented so each header carries a new nc; it is
					// written as 4 bytes hex-encoded, giving eight hex digits.
					byte[] nc = StringHelper.Encode(HexEncodingCode, StringHelper.ToBigEndian(++this.nonceCount, 4));
					extraBuffer.AppendText(", nc=" + StringHelper.GetString(nc));
					string propCnonce = this.cnonce;
					if (propCnonce.StartsWith("*", System.StringComparison.Ordinal))
					{
							propCnonce = StringHelper.Substring(propCnonce, 1);
					}
					// cnonce and nc are sent even when qop is empty, though the response then
					// leaves them out of the hash.
					extraBuffer.AppendText(", cnonce=\"" + propCnonce + "\"");
					// Must come after the increment above so the response hash uses the same nc as
					// the header.
					extraBuffer.AppendText(", response=\"" + this.ComputeResponseDigest() + "\"");
					if (this.opaque.Length > 0)
					{
							extraBuffer.AppendText(", opaque=\"" + this.opaque + "\"");
					}
					return extraBuffer.ToText();
			}

		/// <summary>
		/// extract parameter from the original string
		/// </summary>
		/// <param name="original"> original WWW-Authenticate HTTP Header String </param>
		/// <param name="key"> key value of parameter to be extracted. </param>
		/// <returns> target pparameter, if not found, an empty string is returned. </returns>
		private static string ExtractParameter(string original, string key)
			{
					int start = 0, end = -1;
					int @in = 0;
					// Matches the first occurrence of "key=", so a key that ends another
					// parameter's name, such as "nonce" inside "cnonce", could match that
					// parameter instead.
					start = original.IndexOf(key + "=", StringComparison.Ordinal);
					if (start == -1)
					{
							return "";
					}
					start += key.Length + 1; // Skip '='
					// Indexes past "key=" without a bounds check, so a key at the very end of the
					// input throws.
					if (original[start] == '\"')
					{
							// Quoted value: skip the opening quote and mark that one quote is
							// open, so commas inside it do not end the value.
							start += ++@in;
					}
					for (int i = start; (end == -1) && (i < original.Length); i++)
					{
							switch (original[i])
							{
									case '\"':
											@in--;
											break;
									case ',':
											if (@in == 0)
											{
													end = i;
											}
											// Drops the closing quote that comes just before the
											// separating comma.
											if ((end > 0) && (original[end - 1] == '\"'))
											{
													end--;
											}
											break;
							}
							/* end of switch */
					}
					/* end of for */
					if (end == -1)
					{
							// Last parameter: the value runs to the end of the input, minus a
							// trailing quote.
							end = original.Length;
							if ((end > start) && (original[end - 1] == '\"'))
							{
									end--;
							}
					}
					return StringHelper.Substring(original, start, end);
			}

		/// <summary>
		/// compute the encoded digest over the given String object.
		/// </summary>
		/// <param name="algorithmCode"> code of the digest algorithm </param>
		/// <param name="msg"> String object </param>
		/// <returns> encoded representation of digested results </returns>
		private static string Digest(int algorithmCode, string msg)
			{
					byte[] digest = StringHelper.GetBytes(msg);
					digest = StringHelper.Encode(algorithmCode, digest);
					digest = StringHelper.Encode(HexEncodingCode, digest);
					return StringHelper.GetString(digest);
			}

		/// <summary>
		/// compute the encoded digest over the combined string "left + ":" + right"
		/// </summary>
		/// <param name="algorithmCode"> code of the digest algorithm </param>
		/// <param name="left"> left part of the specific string </param>
		/// <param name="right"> right part of the specific string </param>
		/// <returns> encoded representation of digested results </returns>
		private static string DigestPair(int algorithmCode, string left, string right)
			{
					// Hashes left and right joined by a single colon.
					return Digest(algorithmCode, left + ":" + right);
			}

		private static string CreateRandomToken()
			{
					// 16 random bytes, returned as 32 uppercase hex characters.
					byte[] bytes = new byte[16];
					using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
					{
							generator.GetBytes(bytes);
					}
					return BitConverter.ToString(bytes).Replace("-", "");
			}
	}

}
