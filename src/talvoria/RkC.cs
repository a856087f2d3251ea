/*
 * Runs one pass over the document in which every enabled reference of an RkY receives each node's
 * raw text and computes its digest. g is the verify path: it saves the stored digests, recomputes
 * with the Signature element excluded, and compares the two. s is the sign path: it computes
 * without the exclusion and only checks that a digest was produced. Both raise RBi 603 on failure.
 */
namespace talvoria
{
	/// <summary>
	/// Compute the digest values for all references in the signature.
	/// </summary>
	internal sealed class RkC : Rki
	{
		RkY info;
		/// <summary>
		/// Holds the digests read before recomputation, in reference order, so index i matches item
		/// i of info.t, disabled references included.
		/// </summary>
		RBP expectedDigests = new RBP();
		public RkC() : base(null, new object())
		{
		}
		/// <summary>
		/// Each digest is cleared before the pass so that an empty result afterwards points to a
		/// missing element. On a mismatch, the message depends on T of the new digest: zero reports
		/// the element as not found, and any other value reports differing digests.
		/// </summary>
		public void g(RkY signatureInfo, bool firstFlag, bool secondFlag)
		{
			info = signatureInfo;
			expectedDigests.e();
			RBx expected;
			for (int index = 0; index < info.t.T(); index++)
			{
				RVs reference = (RVs)info.t.s(index);
				expectedDigests.p(reference.q());
				reference.v("");
				reference.h(q(), true, firstFlag, secondFlag);
			}
			this.je(0, 0);
			this.z();
			this.je(100, 0);
			expected = new RBx();
			for (int index = 0; index < info.t.T(); index++)
			{
				RVs reference = (RVs)info.t.s(index);
				if (!reference.g())
				{
					expected.q(expectedDigests.L(index));
					if (!expected.v(reference.q()))
					{
						RBx message = new RBx();
						if (((RHH)this).T(reference.q()) == 0)
						{
							message.q("Cannot find XMLElement \"{1}\" with URI \"{0}\".");
							message.Jl("{0}", reference.L());
							message.Jl("{1}", reference.e());
						}
						else
						{
							message.q("Failed to match digest value for the reference with URI \"{0}\": Expected \"{1}\" but was \"{2}\".");
							message.Jl("{0}", reference.L());
							message.Jl("{1}", expected.f());
							message.Jl("{2}", reference.q());
						}
						this.Y(this.jD("Error matching digest {0} value:", index));
						this.Y(message.f());
						throw new RBi(603, message.f());
					}
				}
			}
		}
		/// <summary>
		/// Signing passes false for excludeSignature. An enabled reference whose digest is still
		/// empty after the pass means its element was never reached.
		/// </summary>
		public void s(RkY signatureInfo, bool firstFlag, bool secondFlag)
		{
			info = signatureInfo;
			RBx empty;
			for (int index = 0; index < info.t.T(); index++)
			{
				RVs reference = (RVs)info.t.s(index);
				reference.v("");
				reference.h(q(), false, firstFlag, secondFlag);
			}
			this.je(0, 0);
			this.z();
			this.je(100, 0);
			empty = new RBx();
			for (int index = 0; index < info.t.T(); index++)
			{
				RVs reference = (RVs)info.t.s(index);
				if (!reference.g() && empty.v(reference.q()))
				{
					RBx message = new RBx();
					message.q("Failed to calculate digest value: Cannot find XMLElement \"{1}\" with URI \"{0}\".");
					message.Jl("{0}", reference.L());
					message.Jl("{1}", reference.e());
					throw new RBi(603, message.f());
				}
			}
		}
		/// <summary>
		/// Feeds each node to every enabled reference and does not call base.AP, so this pass emits
		/// no output.
		/// </summary>
		protected internal override void AP(int nodeType, string rawText, string namespaceUri, string elementName, string localName)
		{
			jy(RHz.Hr(rawText).Length, 0);
			for (int index = 0; index < info.t.T(); index++)
			{
				RVs reference = (RVs)info.t.s(index);
				if (!reference.g())
				{
					reference.v(rawText, false);
				}
			}
		}
		/// <summary>
		/// Sends the final call to each enabled reference so it stores its digest, before the base
		/// cleanup runs.
		/// </summary>
		protected internal override void EN()
		{
			for (int index = 0; index < info.t.T(); index++)
			{
				RVs reference = (RVs)info.t.s(index);
				if (!reference.g())
				{
					reference.v("", true);
				}
			}
			base.EN();
		}
	}
}
