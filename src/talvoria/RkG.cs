/*
 * Chains XML processors into a pipe: Vr hands each processor's output to the next processor in
 * list l, and the last one's output collects in buffer K, which J returns. L and h append
 * processors and bind each one to this pipe and to its position. s and f then feed XML text or a
 * file into the first processor. When a logger is set, Ey logs every processor's input and the
 * final output.
 */
namespace talvoria {
	internal class RkG:Rmz, RkV {
		protected internal RCi l=new RCi();
		protected internal RBx K=new RBx();

		internal RkG() => NS();

		public int T() => l.T();

		public void L(string value, int mode) {
			Rki processor = new Rki(null, new object());
			l.Add(processor);
			Rki added=(Rki)l.s(l.T()-1);

			added.TT((RkV)this);
			added.q(q());
			added.o(l.T()-1);
			added.M(false);
			added.e(mode);
			added.h(value);
			if(added.q()!=null)
				added.z(true);
		}

		public void s(string method, string options, bool preserveWhitespace, bool normalizeLineEndings, string inclusivePrefixes) => h(method, options, preserveWhitespace, normalizeLineEndings, inclusivePrefixes, false);

		public void h(string method, string options, bool preserveWhitespace, bool normalizeLineEndings, string inclusivePrefixes, bool keepCData) {
			RkR processor = new RkR(this, new object());
			l.Add(processor);
			RkR added=(RkR)l.s(l.T()-1);

			added.TT((RkV)this);
			added.q(q());
			((Rks)added).o(l.T()-1);
			added.M(false);
			added.X(options);

			added.o(ParseTransformMethod(method));
			added.s(preserveWhitespace);
			added.D(normalizeLineEndings);
			added.e(inclusivePrefixes);
			added.g(keepCData);
			// Cast to Rmz because RkR.q() returns the keep-CDATA flag, not the logger.
			if(((Rmz)added).q()!=null)
				added.z(true);
		}

		public override void Nd() {
			l.Clear();
			K.w();
		}

		public void s(string xml, bool last) {
			if(l.T() > 0)
				((Rki)l.s(0)).Y(xml, last);

			if(last)
				Ey();
		}

		/// <summary>
		/// Clears K first, so each file run starts from empty output; s(xml, last) does not clear
		/// it.
		/// </summary>
		public void f(string file) {
			K.w();
			if(l.T() >0) {
				Rki first=(Rki)l.s(0);

				first.g(file);
				first.z();
			}

			Ey();
		}

		public virtual string J() => K.f();

		public virtual void Vr(int index, string output) {
			if(index < T()-1)
				((Rki)l.s(index+1)).Y(output, false);
			else
				K.f(output);
		}

		public virtual void uy(int index) {
			if(index < T()-1)
				((Rki)l.s(index+1)).Y("", true);
		}

		/// <summary>
		/// Maps the six accepted names to codes: To gives 2, Tu 3, TW 0, Tm 1, TG 4 and Ti 5; any
		/// other name throws RBi 602.
		/// </summary>
		private int ParseTransformMethod(string method) {
			int result=-1;
			RBx name=new RBx();

			name.q(method);

			if(name.M(To))
				result=2;
			else if(name.M(Tu))
				result=3;
			else if(name.M(TW))
				result=0;
			else if(name.M(Rmz.Tm))
				result=1;
			else if(name.M(Rmz.TG))
				result=4;
			else if(name.M(Rmz.Ti))
				result=5;
			else {
				RBx message=new RBx();
				message.q("The transform method '{0}' is not supported.");
				message.Jl("{0}", method);
				throw new RBi(602, message.f());
			}

			return result;
		}

		protected internal virtual void Ey() {
			if(q()==null)
				return;

			h(jD("The pipe contains {0} XML processors.", l.T()));
			for(int index=0; index < l.T(); index++) {
				Rki processor=(Rki)l.s(index);

				h(jD("Input for processor {0}:", index));
				h(processor.n());
				processor.c("");
			}

			h("Output for the last processor:");
			h(K.f());
		}
	}
}
