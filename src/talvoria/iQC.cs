/*
 * Base for components that keep two iNA documents. fse collects name/value entries through L and
 * the typed helpers. b is loaded from incoming data in Gm and is read or navigated by path. e
 * resets both documents and the scratch RBx; the constructor and tC run it so each cycle starts
 * empty. QZ maps named X... requests onto b's readers and path setter. The path helpers build
 * indexed paths and read values or attributes, restoring b's current path afterwards.
 */
namespace talvoria
{
	internal abstract class iQC : iAD
	{
		#pragma warning disable
		protected internal iNA fse;
		#pragma warning restore
		
		#pragma warning disable
		protected internal iNA b;
		#pragma warning restore

		#pragma warning disable
		/// <summary>
		/// Whitespace flag, read and set through QZ's XMLPreserveWhitespace. M copies it into b's
		/// options, so a change takes effect at the next M call, which runs from e or Gm.
		/// </summary>
		protected internal bool fsf;
		#pragma warning restore

		private RBx buffer = new RBx();


		#pragma warning disable
		public iQC(object parent, object context) :
		#pragma warning restore

			base(parent, context)

		{

			fse = new iNA(parent, context);
			b = new iNA(parent, context);

			// e runs M while fsf still has its default false, so b starts with
			// PreserveWhitespace=false.
			e();

			fsf = false;
		}

		protected internal void e()
		{
			K();
			M();

			buffer.w();
		}

		#pragma warning disable
		public RCi L()
		{
			return b.B();
		}
		#pragma warning restore

		public int w()
		{
			return b.c();
		}

		public string g()
		{
			return b.D();
		}

		public string B()
		{
			return b.jk();
		}

		#pragma warning disable
		public string D()
		{
			return b.jj();
		}
		#pragma warning restore

		public void n(string path)
		{
			b.c(path);
		}

		#pragma warning disable
		public string f()
		{
			return b.jY();
		}
		#pragma warning restore

		public string o()
		{
			return b.jh();
		}

		public override void tC()
		{
			base.tC();

			e();
		}

		/// <summary>
		/// Each recognized name returns its value when request.T() is true. Otherwise the XPath and
		/// XMLPreserveWhitespace branches apply the request's value, and every handled branch that
		/// returns nothing ends in the empty string. Unknown names go to the base class.
		/// </summary>
		protected internal override string QZ(RHB request)
		{
			if (request.w("XChildCount")) {
				if (request.T()) {
					return this.w().ToString() + "";
				}
			}
			else if (request.w("XChildName")) {
				if (request.T()) {
					// An out-of-range index, for example 3 when w() is 3, skips the lookup and
					// yields the empty string instead of throwing.
					int index = request.s();

					if (index >= 0 && index < this.w()) {
						return ((iVl)this.L().s(index)).e();
					}
				}
			}
			else if (request.w("XChildXText")) {
				if (request.T()) {
					int index = request.s();

					if (index >= 0 && index < this.w()) {
						return ((iVl)this.L().s(index)).GG();
					}
				}
			}
			else if (request.w("XElement")) {
				if (request.T()) {
					return g();
				}
			}
			else if (request.w("XParent")) {
				if (request.T()) {
					return B();
				}
			}
			else if (request.w("XPath")) {
				if (request.T()) {
					return D();
				}

				n(request.w());
			}
			else if (request.w("XSubTree")) {
				if (request.T()) {
					return f();
				}
			}
			else if (request.w("XText")) {
				if (request.T()) {
					return o();
				}
			}
			else if (request.w("XMLPreserveWhitespace")) {
				if (request.T()) {
					if (fsf == false) {
						return "False";
					}
					else {
						return "True";
					}
				}

				fsf = request.U();
			}
			else {
				return base.QZ(request);
			}

			return "";
		}

		#pragma warning disable
		protected internal bool s()
		{
			buffer.q(KC());

			return buffer.Ah("application/xml");
		}
		#pragma warning restore

		/// <summary>
		/// M resets b first, so empty data leaves b freshly reset rather than holding the previous
		/// content.
		/// </summary>
		protected internal override void Gm(RBx data)
		{
			M();

			if (data.n() == 0) {
				return;
			}

			b.g(data.f());
			b.ja();
		}

		internal void K()
		{
			fse.ji();

			fse.I(true);
		}

		internal void L(string name, string value)
		{
			fse.B(name, "", value);
		}

		#pragma warning disable
		/// <summary>
		/// Adds the entry only when name and value are both non-null and T gives a positive result
		/// for each; otherwise nothing is added.
		/// </summary>
		internal void s(string name, string value)
		{
			if (name == null || T(name) <= 0) {
				return;
			}

			if (value == null || T(value) <= 0) {
				return;
			}

			L(name, value);
		}
		#pragma warning restore

		#pragma warning disable
		internal void B(string name, bool value)
		{
			L(name, value ? "true" : "false");
		}
		#pragma warning restore

		internal void T(string name, int value)
		{
			L(name, value.ToString() + "");
		}

		internal void n(string name, long value)
		{
			L(name, value.ToString() + "");
		}

		/// <summary>
		/// Clears b and then sets its options in this order. The whitespace option is read from fsf
		/// at the moment of the call.
		/// </summary>
		internal void M()
		{
			b.ji();

			b.I(true);
			b.M("StringProcessingOptions=1");

			if (fsf == true) {
				b.M("PreserveWhitespace=true");
			}
			else {
				b.M("PreserveWhitespace=false");
			}

			b.M("ResolveXPathOnSet=False");
		}

		#pragma warning disable
		internal bool v()
		{
			return q("true", o()) == 0;
		}
		#pragma warning restore

		internal int xe()
		{
			buffer.q(o());

			return buffer.ii();
		}

		internal long xx()
		{
			buffer.q(o());

			return buffer.ic();
		}

		#pragma warning disable
		internal bool xH()
		{
			return q("null", o()) == 0;
		}
		#pragma warning restore

		internal void R(string path, string suffix)
		{
			n(path + suffix);
		}

		internal void e(string path, int index)
		{
			a(path, index, "");
		}

		internal void a(string path, int index, string suffix)
		{
			// Builds an indexed step and makes it b's current path. For example, path "/items",
			// index 2 and suffix "/name" give "/items/[2]/name".
			n(path + "/[" + index.ToString() + "]" + suffix);
		}

		internal bool J(string path)
		{
			return b.bS(path);
		}

		internal bool M(string path, string suffix)
		{
			return J(path + suffix);
		}

		/// <summary>
		/// Saves b's current path, moves to path, reads attribute into result, then restores the
		/// saved path. If the move fails it returns false without reading; otherwise it returns
		/// true only when the value read is non-empty.
		/// </summary>
		internal bool I(string path, string attribute, RBx result)
		{
			string savedPath = b.jj();

			if (R(path) == false) {
				return false;
			}

			result.q(b.bw(attribute));

			b.c(savedPath);

			return result.n() > 0;
		}

		/// <summary>
		/// Same save, move and restore as I, but reads the element text. It returns true after a
		/// successful move even if the text is empty.
		/// </summary>
		internal bool c(string path, RBx result)
		{
			string savedPath = b.jj();

			if (R(path) == false) {
				return false;
			}

			result.q(b.jh());

			b.c(savedPath);

			return true;
		}

		internal bool R(string path)
		{
			return b.bA(path);
		}

		internal bool K(string path, string suffix)
		{
			return R(path + suffix);
		}

		internal bool g(string path, int index, string suffix)
		{
			return R(path + "/[" + index.ToString() + "]" + suffix);
		}
	}
}
