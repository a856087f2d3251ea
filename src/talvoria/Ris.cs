using System;
using actc;

namespace talvoria
{
	internal sealed class Ris
	{
		private const int Start = 0;
		private const int Root = 1;
		private const int InterchangeMeta = 2;
		private const int InterchangeType = 3;
		private const int Delimiters = 4;
		private const int InterchangeElement = 5;
		private const int Groups = 6;
		private const int Group = 7;
		private const int GroupMeta = 8;
		private const int GroupType = 9;
		private const int GroupElement = 10;
		private const int TransactionSets = 11;
		private const int TransactionSet = 12;
		private const int TransactionSetMeta = 13;
		private const int TransactionSetType = 14;
		private const int TransactionSetElement = 15;
		private const int Segments = 16;
		private const int Segment = 17;
		private const int SegmentType = 18;
		private const int SegmentName = 19;
		private const int SegmentElement = 20;
		private const int Loop = 21;
		private const int LoopSegments = 22;
		private const int ElementValue = 23;
		private const int ElementType = 24;
		private const int Composite = 25;
		private const int Component = 26;
		private const int ComponentValue = 27;
		private const int Trailer = 28;

		private int state;
		private Ris parent;
		private Ris root;
		/// <summary>
		/// This is the segment under construction. It is created on entering a meta, segment or
		/// trailer state and handed upward when the handler closes.
		/// </summary>
		private iCN segment;
		private iBQ element;
		private iBD component;
		private RCi pool;
		private Rsz tables;
		/// <summary>
		/// This holds a finished segment waiting for collection. Rsz.D reads it from the current
		/// handler and sets it back to null.
		/// </summary>
		public iCN htt;
		/// <summary>
		/// This holds a delimiter set parsed from a delimiters entry. Rsz.dE applies it after the
		/// close and then clears it.
		/// </summary>
		public Rsj k;

		public void a(Ris rootHandler, Rsz tabs)
		{
			root = rootHandler;
			pool = new RCi();
			tables = tabs;
		}

		private Ris Reset()
		{
			state = Start;
			segment = null;
			element = null;
			component = null;
			hts = "";
			J = "";
			htt = null;
			this.k = null;
			return this;
		}

		private Ris TakeFromPool()
		{
			if (root.pool.T() > 0)
			{
				int last = root.pool.T() - 1;
				Ris handler = (Ris) root.pool.s(last);
				root.pool.ky(last);
				return handler;
			}
			else
			{
				return null;
			}
		}

		private void ReturnToPool(Ris handler)
		{
			// Reset runs before the handler goes into the pool, so handlers added here come back
			// in Start state with no segment, element or value.
			root.pool.Add(handler.Reset());
		}

		/// <summary>
		/// Opens a child for an entry named label. A label that matches no branch leaves the child
		/// in Start, so its later close does nothing. For example, at Root a label equal to
		/// tables.A gives InterchangeMeta with a new segment, and an empty label under Groups gives
		/// Group.
		/// </summary>
		public Ris I(String label)
		{
			Ris h = TakeFromPool();

			if (h == null)
			{
				h = new Ris();
			}

			h.hts = label;
			h.root = root;
			h.parent = this;
			h.tables = tables;

			switch (state)
			{
				// The first child opened from a fresh handler becomes the document root.
				case Start:
					h.state = Root;
					break;
				case Root:
					if (label.Equals(tables.A))
					{
						h.state = InterchangeMeta;
						h.segment = new iCN();
					}
					else if (label.Equals(tables.hte))
					{
						h.state = Groups;
						break;
					}
					else if (label.Equals(tables.htd))
					{
						h.state = TransactionSets;
						break;
					}
					else if (label.Equals(tables.d))
					{
						h.state = Segments;
						break;
					}
					else if (tables.Oj().J(label))
					{
						h.state = Trailer;
						h.segment = new iCN();
						h.segment.n("/Interchange");
					}
					break;
				case 2:
					if (label.Equals(tables.j))
					{
						h.state = 3;
					}
					else if (label.Equals(tables.K))
					{
						h.state = 4;
					}
					else
					{
						// Any other label under interchange meta becomes an element named by the
						// label. The element is added to the parent's segment when this child
						// closes.
						h.state = 5;
						h.element = new iBQ();
						h.element.B(label);
					}
					break;
				case 5:
				case 10:
				case 15:
				case 20:
					// Inside an element, a type label gives ElementType and a value label gives
					// ElementValue. Closing an ElementType child switches the element itself to
					// Composite.
					if (label.Equals(tables.j))
					{
						h.state = 24;
					}
					else if (label.Equals(tables.c))
					{
						h.state = 23;
					}
					else if (label.Equals(tables.O))
					{
						break;
					}
					break;
				case 6:
					// Only unnamed entries inside a group list open a group. Named entries stay in
					// Start.
					if (label.Length == 0)
					{
						h.state = Group;
					}
					break;
				case Group:
					if (label.Equals(tables.A))
					{
						h.state = 8;
						h.segment = new iCN();
					}
					else if (label.Equals(tables.htd))
					{
						h.state = TransactionSets;
						break;
					}
					else if (tables.Oj().n(label))
					{
						h.state = Trailer;
						h.segment = new iCN();
						h.segment.n("/FunctionalGroup");
					}
					break;
				case 8:
					if (label.Equals(tables.j))
					{
						h.state = 9;
					}
					else
					{
						h.state = 10;
						h.element = new iBQ();
						h.element.B(label);
					}
					break;
				case 11:
					if (label.Length == 0)
					{
						h.state = TransactionSet;
					}
					break;
				case TransactionSet:
					if (label.Equals(tables.A))
					{
						h.state = TransactionSetMeta;
						h.segment = new iCN();
					}
					else if (label.Equals(tables.d))
					{
						h.state = Segments;
						break;
					}
					else if (tables.Oj().D(label))
					{
						h.state = Trailer;
						h.segment = new iCN();
						h.segment.n("/TransactionSet");
					}
					break;
				case 13:
					if (label.Equals(tables.j))
					{
						h.state = TransactionSetType;
					}
					else
					{
						h.state = TransactionSetElement;
						h.element = new iBQ();
						h.element.B(label);
					}
					break;
				case 16:
				// Both the top-level segment list and a loop's segment list open a fresh segment
				// for each unnamed entry.
				case LoopSegments:
					if (label.Length == 0)
					{
						h.state = Segment;
						h.segment = new iCN();
					}
					break;
				case Segment:
				// A trailer reads its type, name and element labels exactly like an ordinary
				// segment.
				case Trailer:
					if (label.Equals(tables.j))
					{
						h.state = SegmentType;
					}
					else if (label.Equals(tables.O))
					{
						break;
					}
					else if (label.Equals(tables.x))
					{
						h.state = SegmentName;
					}
					else
					{
						h.state = SegmentElement;
						h.element = new iBQ();
						h.element.B(label);
					}
					break;
				// Any child of a loop opens its segment list. The loop state was set when a
				// SegmentType value of Loop closed.
				case 21:
					h.state = LoopSegments;
					break;
				case Composite:
					if (label.Equals(tables.O))
					{
						break;
					}
					// Each named entry inside a composite becomes a component named by the label.
					// It is attached to the element when it closes.
					h.component = new iBD();
					h.component.c(label);
					h.state = 26;
					break;
				case Component:
					if (label.Equals(tables.c))
					{
						h.state = ComponentValue;
					}
					break;
			}
			return h;
		}

		/// <summary>
		/// Hands this handler's result to its parent according to its own state, pools this handler
		/// and returns the parent, which becomes current. The closed handler is already back in the
		/// pool, so callers must not keep using it.
		/// </summary>
		public Ris g()
		{
			switch (state)
			{
				case 3:
					HandleType("Interchange");
					parent.segment.n(J);
					break;
				case 4:
					// RsC.q reads positions 3 to 7 of this text, so at least 8 characters are
					// needed. For example, a 5-character J gives a length of 8, and shorter values
					// are ignored.
					String buf = "UNA" + J;

					if (buf.Length >= 8)
					{
						Rsj mySvc = new Rsj();
						RsC.q(buf, mySvc);
						parent.k = mySvc;
					}
					break;
				case 9:
					HandleType("FunctionalGroup");
					parent.segment.n(J);
					break;
				case 14:
					HandleType("TransactionSet");
					parent.segment.n(J);
					break;
				case SegmentType:
					// A segment typed Loop drops its segment and turns the parent into a Loop, so
					// the parent's next children open LoopSegments lists instead of elements.
					if (J.Equals("Loop"))
					{
						parent.segment = null;
						parent.state = Loop;
					}
					else
					{
						HandleType("Segment");
					}
					break;
				case SegmentName:
					parent.segment.n(J);
					break;
				case 5:
				case 10:
				case 15:
				case 20:
				case Composite:
					// Finished elements, including ones that became composites, are appended to
					// the segment in the parent handler.
					parent.segment.An(element);
					break;
				case ElementValue:
					parent.element.J(J);
					break;
				case ComponentValue:
					parent.component.L(J);
					break;
				case Component:
					parent.element.v(component);
					break;
				case 24:
					HandleType("Composite");
					// Switches the parent element to Composite, so its later named children become
					// components.
					parent.state = Composite;
					break;
				case 2:
				case 8:
				case 13:
				case 17:
					// Publishes the finished segment to the parent's htt, which is where Rsz.D
					// collects it.
					parent.htt = segment;
					break;
				case Trailer:
					// A trailer publishes two levels up. When the enclosing section then closes,
					// that htt is already filled, so no synthetic end segment is made.
					parent.parent.htt = segment;
					break;
				case TransactionSet:
					// When no trailer arrived, a bare end segment named like the closer is
					// produced so the end of the section is still reported.
					if (parent.htt == null)
					{
						parent.htt = CreateTransactionSetEnd();
					}
					break;
				case Group:
					if (parent.htt == null)
					{
						parent.htt = CreateGroupEnd();
					}
					break;
				case Root:
					if (parent.htt == null)
					{
						parent.htt = CreateInterchangeEnd();
					}
					break;
			}
			ReturnToPool(this);
			return parent;
		}

		private void HandleType(String tag)
		{
		}

		private iCN CreateTransactionSetEnd()
		{
			iCN jjc = new iCN();
			jjc.n("/TransactionSet");
			return jjc;
		}

		private iCN CreateGroupEnd()
		{
			iCN jjc = new iCN();
			jjc.n("/FunctionalGroup");
			return jjc;
		}

		private iCN CreateInterchangeEnd()
		{
			iCN jjc = new iCN();
			jjc.n("/Interchange");
			return jjc;
		}

		public String hts = "";
		public String J = "";
	}

}
