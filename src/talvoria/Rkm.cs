/*
 * Holds canonicalization and logging settings and runs transforms on request. QZ reads or writes
 * each named setting. For Transform, it splits the stored TransformOptions into type, options and
 * prefixes and hands the setting's value to J, which builds an RkG pipe with one canonicalizing
 * stage and returns its output. VO filters log messages by level, and Fx, QF and Qt report
 * progress through rQ.
 */
using System;

namespace talvoria {
	internal class Rkm : Rki, Rkx {
		/// <summary>
		/// As QZ maps them, igk holds PreserveWhitespace, N NormalizeLineEndings, t
		/// ReadFromProgressEvent, igl WriteToProgressEvent and igm LogLevel.
		/// </summary>
		protected internal bool igk;
		protected internal bool N;
		protected internal bool t;
		protected internal bool m;
		protected internal bool igl;
		protected internal bool o;
		protected internal int igm;
		protected internal long k;
		protected internal int S;
		protected internal int y;
		protected internal int d;

		public virtual void ur(string message) { }

		public virtual void rQ(long bytes, int progress, int state, bool[] cancel) { }

		public bool Y() => igk;

		public void v(bool value) => igk=value;

		public bool X() => N;

		public void M(bool value) => N=value;

		public bool Er() => t;

		public void U(bool value) => t=value;

		public bool EO() => igl;

		public void B(bool value) => igl=value;

		public bool EE() => m;

		public void uO(bool value) => m=value;

		public bool EQ() => o;

		public void uE(bool value) => o=value;

		public int Ek() => igm;

		public void L(int level) => igm=level;

		public long EP() => k;

		public void uQ(long value) => k=value;

		public int D() => S;

		public void a(int value) => S=value;

		public int Ed() => y;

		public void uk(int value) => y=value;

		public int ES() => d;

		public void uP(int value) => d=value;

		/// <summary>
		/// Sends the message only when level is at or below the configured log level.
		/// </summary>
		public void VO(string message, int level) {
			if(level<=igm)
				ur(message);
		}

		/// <summary>
		/// Scales percent into the range from rangeStart to rangeEnd. Example: range 20 to 60 at 50
		/// percent gives 20 + 40*50/100 = 40.
		/// </summary>
		public void Fx(long bytes, int rangeStart, int rangeEnd, int percent, int state, bool[] cancel) {
			k=bytes;
			y=rangeStart;
			d=rangeEnd;
			S=y+((d-y)*percent)/100;

			rQ(k, S, state, cancel);
		}

		public void QF(int progress, int state, bool[] cancel) {
			S=progress;

			rQ(k, S, state, cancel);
		}

		public void Qt(long bytes, int state, bool[] cancel) {
			rQ(bytes, S, state, cancel);
		}

		public void ud(string value) => c(value);

		public string Em() => n();

		public void uS(string value) => s(value);

		/// <summary>
		/// Logs the input source: first a stream with available bytes, then a file name, then
		/// inline XML. An exception from the stream query is ignored.
		/// </summary>
		protected internal void s() {
			try {
				if(C!=null && C.tS()>0) {
					((Rmz)this).h("Input source is a stream. There are "+C.tS()+" available bytes.");
					return;
				}
			} catch(Exception) {
			}

			if(((RHH)this).T(base.T()) > 0) {
				((Rmz)this).h(jC("Input file is: ", base.T()));
				return;
			}

			if(((RHH)this).T(n()) > 0) {
				((Rmz)this).h("Input XML is:");
				((Rmz)this).h(n());
				((Rmz)this).h("End of Input XML.");
			}
		}

		private void RunTransform(string input, string method, string options, string prefixes, RBx output) => J(input, method, options, prefixes, output);

		public void J(string input, string method, string options, string prefixes, RBx output) {
			// Input shorter than 256 characters with no '<' is taken as a file name. Example:
			// "doc.xml" is read as a file, "<a/>" as XML text.
			bool isFileName = ((RHH)this).T(input) < 256 && J(input, "<", 0) < 0;
			RkG pipe = new RkG();

			pipe.s(method, options, igk, N, prefixes);
			if(isFileName)
				pipe.f(input);
			else
				pipe.s(input, true);
			output.q(pipe.J());
		}

		public override void NS() {
			base.NS();

			igk=false;
			N=true;
			t=false;
			igl=false;
			o=false;
			m=false;
			igm=1;
			k=0L;
			S=0;
			y=0;
			d=0;
			q((Rkx)this);
		}

		public virtual void T() { }

		/// <summary>
		/// Splits TransformOptions on commas into type, options and prefixes; prefixes is left
		/// unchanged when there is no third part.
		/// </summary>
		private void ParseTransformOptions(RBx type, RBx options, RBx prefixes) {
			RBP parts=new RBP();

			type.w();
			options.w();
			s(ifp.f(), ",", parts);
			if(parts.s()==0)
				throw new RBi(602, "Transform type must not be empty");
			type.q(parts.L(0));
			if(parts.s()>1)
				options.q(parts.L(1));
			if(parts.s()>2)
				prefixes.q(parts.L(2));
		}

		public Rkm(object parent, object tag) : base(parent, tag) {
			try {
				// An RBi thrown by the reset is caught, so construction still completes.
				NS();
			} catch(RBi) {
			}
		}

		/// <summary>
		/// For Transform when T() is false, runs the transform on the setting's value and returns
		/// the result. For the other names, T() true returns the current value; otherwise the value
		/// is stored and "" is returned. Unknown names go to the base class.
		/// </summary>
		protected internal override string QZ(RHB setting) {
			if(setting.w("Transform") && !setting.T()) {
				RBx type=new RBx();
				RBx options=new RBx();
				RBx prefixes=new RBx();

				ParseTransformOptions(type, options, prefixes);
				if(type.n()==0)
					throw new RBi(602, "Transform type must not be empty");
				M(type.f(), type);
				RunTransform(setting.w(), type.f(), options.f(), prefixes.f(), ifo);
				return ifo.f();
			}

			if(setting.w("TransformOptions")) {
				if(setting.T())
					return ifp.f();
				ifp.q(setting.w());
			} else if(setting.w("LogLevel")) {
				if(setting.T())
					return igm.ToString();
				L(setting.D());
			} else if(setting.w("PreserveWhitespace")) {
				if(setting.T())
					return igk.ToString();
				v(setting.U());
			} else if(setting.w("NormalizeLineEndings")) {
				if(setting.T())
					return N.ToString();
				M(setting.U());
			} else if(setting.w("ReadFromProgressEvent")) {
				if(setting.T())
					return t.ToString();
				U(setting.U());
			} else if(setting.w("WriteToProgressEvent")) {
				if(setting.T())
					return igl.ToString();
				B(setting.U());
			} else {
				return base.QZ(setting);
			}

			return "";
		}
	}
}
