/*
 * Hashes the pipe's final output instead of keeping it. Output of the last processor is converted
 * to bytes, counted in digestedLength and fed to hash. When that processor ends, the finished hash
 * is encoded into K, which J then returns. Ey logs the method, each processor's input, the final
 * output captured at log level 3, and the digest.
 */
namespace talvoria {
	internal sealed class RkT:RkG {
		private RmG hash;
		private long digestedLength;
		private RBx digestMethod=new RBx();
		private RBx lastOutput=new RBx();

		public RkT() {
			hash = new RmG(null, new object());
			hash.e(false);
			digestedLength=0;
		}

		public void s(string algorithm) {
			digestMethod.q(algorithm);

			// SHA1, TX and Tv select hash codes 0, 2 and 4; any other name throws RBi 602.
			if(digestMethod.M("SHA1"))
				hash.U(0);
			else if(digestMethod.M(TX))
				hash.U(2);
			else if(digestMethod.M(Tv))
				hash.U(4);
			else {
				RBx message=new RBx();

				message.q("The hash algorithm '{0}' is not supported.");
				message.Jl("{0}", algorithm);
				throw new RBi(602, message.f());
			}
		}

		public void R(long length) => digestedLength=length;

		public long c() => digestedLength;

		public override void Vr(int index, string output) {
			if(index==T()-1) {
				LogDigestInput(output);

				byte[] bytes =RHz.Hr(output);

				digestedLength += bytes.Length;

				hash.Y(bytes, false);
			} else {
				base.Vr(index, output);
			}
		}

		public override void uy(int index) {
			if(index==T()-1) {
				hash.Y(new byte[0], true);
				K.q(RHz.HD(RHz.xe(hash.v())));
			} else {
				base.uy(index);
			}
		}

		protected internal override void Ey() {
			if(q()==null)
				return;

			h(jx("The digest method of the pipe is {0}.", digestMethod.f()));
			h(jD("There are {0} XML processors.", l.T()));
			for(int index=0; index < l.T(); index++) {
				Rki processor=(Rki)l.s(index);

				h(jD("Input for processor {0}:", index));
				h(processor.n());
				processor.c("");
			}

			mU("Output for the last processor:");
			mU(lastOutput.f());
			h("The digest value of the pipe:");
			h(K.f());
			lastOutput.w();
		}

		private void LogDigestInput(string text) {
			if(q()==null || q().Ek()!=3)
				return;
			lastOutput.f(text);
		}
	}
}
