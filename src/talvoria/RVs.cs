/*
 * Holds one reference's settings: element path, URI, digest method, digest value, a
 * comma-separated transform list and its matching parameter list. It also drives an RkT processor
 * that computes the digest. h configures the processor for a pass; the caller then streams node
 * text through v(text, false) and ends with v("", true), at which point a result replaces the
 * digest value. RkC runs this sequence for every reference.
 */
using System;
using System.Runtime.CompilerServices;

namespace talvoria
{
	/// <summary>
	/// Represents a ds:Reference element of the ds:Signature element.
	/// </summary>
	internal sealed class RVs : ICloneable
	{
		/// <summary>
		/// When true, RkC neither feeds this reference nor checks its digest.
		/// </summary>
		bool disabled;

		RBx elementPath = new RBx();

		RBx uri = new RBx();

		RBx digestMethod = new RBx();

		RBx digestValue = new RBx();

		RBx transforms = new RBx();

		RBx transformParams = new RBx();

		RkT processor = new RkT();
		/// <summary>
		/// Resets the processor and builds its chain from the transform list, pairing the i-th name
		/// with the i-th parameter. ENVELOPED adds a Signature exclusion only when excludeSignature
		/// is set; any other name becomes a transform. A C14N step always ends the chain, with
		/// firstFlag forced true if ENVELOPED came last. For example, "ENVELOPED" alone forces
		/// firstFlag and, since no other transform was added, also calls L(path, 0).
		/// </summary>
		public void h(Rkx source, bool excludeSignature, bool firstFlag, bool secondFlag)
		{
			RBP transformNames = new RBP();
			RBP transformArguments = new RBP();
			this.processor.Nd();
			this.processor.q(source);
			this.processor.R(0L);
			this.processor.s(this.v());
			this.processor.s(this.B(), ",", transformNames);
			this.processor.e(this.J(), ",", transformArguments);
			bool hasOtherTransform = false;
			bool lastEnveloped = false;
			for (int index = 0; index < transformNames.s(); index++)
			{
				if (Rmz.jM("ENVELOPED", transformNames.L(index)))
				{
					lastEnveloped = true;
					if (excludeSignature)
					{
						this.processor.L("Signature", 1);
					}
				}
				else
				{
					lastEnveloped = false;
					hasOtherTransform = true;
					this.processor.s(transformNames.L(index), this.e(), firstFlag, secondFlag, transformArguments.L(index));
				}
			}
			if (lastEnveloped)
			{
				firstFlag = true;
			}
			this.processor.s("C14N", "", firstFlag, secondFlag, "");
			if (!hasOtherTransform)
			{
				this.processor.L(this.e(), 0);
			}
		}
		public RVs(string path, string referenceUri, string method, string value, string transformList)
		{
			this.a();
			this.elementPath.q(path);
			this.uri.q(referenceUri);
			this.digestMethod.q(method);
			this.digestValue.q(value);
			this.transforms.q(transformList);
		}
		public RVs()
		{
			this.a();
		}
		/// <summary>
		/// Defaults are path "/", digest method SHA1 and transform C14N, with empty URI, digest and
		/// parameters, and the reference enabled.
		/// </summary>
		public void a()
		{
			this.elementPath.q("/");
			this.uri.w();
			this.digestMethod.q("SHA1");
			this.digestValue.w();
			this.transforms.q("C14N");
			this.transformParams.w();
			this.disabled = false;
		}
		/// <summary>
		/// The processor result replaces the digest value only on the final call and only when c()
		/// is positive; otherwise the previous value stays.
		/// </summary>
		public void v(string text, bool finish)
		{
			this.processor.s(text, finish);
			if (finish && this.processor.c() > 0L)
			{
				this.v(this.processor.J());
			}
		}
		public string e()
		{
			return this.elementPath.f();
		}
		public string L()
		{
			return this.uri.f();
		}
		public string v()
		{
			return this.digestMethod.f();
		}
		public string q()
		{
			return this.digestValue.f();
		}
		public string B()
		{
			return this.transforms.f();
		}
		public string J()
		{
			return this.transformParams.f();
		}
		public bool g()
		{
			return this.disabled;
		}
		public void U(string value)
		{
			this.elementPath.q(value);
		}
		public void T(string value)
		{
			this.uri.q(value);
		}
		public void p(string value)
		{
			this.digestMethod.q(value);
		}
		public void v(string value)
		{
			this.digestValue.q(value);
		}
		public void s(string value)
		{
			this.transforms.q(value);
		}
		public void q(string value)
		{
			this.transformParams.q(value);
		}
		public void Y(bool value)
		{
			this.disabled = value;
		}
		/// <summary>
		/// The clone copies the five constructor fields plus the parameters. The disabled flag is
		/// reset to false by the constructor's call to a().
		/// </summary>
		public object Clone()
		{
			RVs copy = new RVs(this.elementPath.f(), this.uri.f(), this.digestMethod.f(), this.digestValue.f(), this.transforms.f());
			copy.q(this.J());
			return copy;
		}
	}
}
