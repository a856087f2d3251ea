/*
 * Describes a DXS/DXE envelope for the RiR framework: two schemas built at construction, default
 * delimiters, and accessors that read control values from fixed element positions. VA takes the
 * delimiters from the raw header text, parses it against the DXS schema and derives a version from
 * the third element, which Ou later compares. VG enforces length limits and fixed codes on a
 * parsed DXS, and Vi requires control numbers on tags matched by K or g.
 */
using System;
namespace talvoria
{
	internal sealed class RsY : RiR
	{
		private RTV parser = new RTV();
		private RTk headerSchema = new RTk();
		private RTk trailerSchema = new RTk();
		public RsY()
		{
			this.InitSegmentTags();
			this.InitSchemas();
		}
		public override int OG()
		{
			return 7;
		}
		public override void Vk(Rsj delimiters)
		{
			// Defaults are '*' between elements, '~' ending a segment, '>' for components, '^' for
			// repetitions, and no release character.
			delimiters.c('*');
			delimiters.X('~');
			delimiters.o('>');
			delimiters.B('^');
			delimiters.f('\0');
		}
		public override void OV()
		{
			base.OV();
			this.parser.M();
		}
		public override string VP(iCN segment)
		{
			return segment.z(3);
		}
		public override string Vd(iCN segment)
		{
			return "";
		}
		public override string VS(iCN segment)
		{
			return segment.z(1);
		}
		public override string Vm(iCN segment)
		{
			return segment.z(0);
		}
		public override void VG(iCN segment)
		{
			if ("DXS".Equals(segment.D()))
			{
				// At least six elements are needed because indexes 1 and 5 are read below.
				if (segment.M() < 6)
				{
					throw new RBi(1102, "Invalid segment: Missing elements in DXS or DXS too short.");
				}
				for (int i = 0; i < segment.M(); i++)
				{
					iBQ element = segment.s(i);
					RGN definition = (RGN)((object)element.w());
					if (definition != null)
					{
						string text = element.h();
						// Only values longer than the definition's rj() fail, and elements without
						// an RGN definition are skipped.
						if (text.Length > definition.rj())
						{
							string msg = string.Concat(new string[]
							{
								"Value for field ",
								definition.v(),
								" has length (",
								text.Length.ToString(),
								") outside of range [",
								definition.L().ToString(),
								",",
								definition.rj().ToString(),
								"]."
							});
							throw new RBi(1099, msg);
						}
					}
				}
				string text2 = segment.s(1).h();
				if (!text2.Equals("DX"))
				{
					throw new RBi(1106, "DXS02 should be 'DX'.");
				}
				text2 = segment.s(5).h();
				if (!text2.Equals("P") && !text2.Equals("T"))
				{
					throw new RBi(1107, "DXS06 should be 'P' or 'T'.");
				}
			}
		}
		public override bool Ou()
		{
			string version = this.Ob();
			if (Rim.q(version))
			{
				return false;
			}
			int num = Rim.f(version);
			// Returns false when no version is recorded, and otherwise true when Rim.f gives 402
			// or more.
			return num >= 402;
		}
		public override iCN VA(RiG ri, string msg)
		{
			if (!msg.StartsWith("DXS", System.StringComparison.Ordinal))
			{
				throw new RBi(1003, "Did not find DXS segment");
			}
			// The character after "DXS" is the element separator and the last character of the
			// text is the terminator; e.g. "DXS*...~" yields '*' and '~'.
			char separator = msg[3];
			Rsj rsj = new Rsj();
			char terminator = msg[msg.Length - 1];
			// Starts from the current delimiters, overrides these two, and clears the component
			// and repetition separators for header parsing.
			rsj.Gx(this.h());
			rsj.c(separator);
			rsj.X(terminator);
			rsj.o('\0');
			rsj.B('\0');
			RTk rTk = this.VV("DXS");
			this.parser.c();
			this.parser.B(rsj);
			this.parser.uC(rTk);
			this.parser.h(ri, msg);
			this.parser.EW();
			iCN iCN = this.parser.w();
			if (iCN.M() >= 2)
			{
				string text = iCN.s(2).h();
				// Strips a trailing "UCS" and then one trailing "0": "004020UCS" becomes "004020"
				// and then "00402", which is passed to Vj.
				if (text.EndsWith("UCS", System.StringComparison.Ordinal))
				{
					text = RHz.Nv(text, 0, text.Length - 3);
					if (text.EndsWith("0", System.StringComparison.Ordinal))
					{
						text = RHz.Nv(text, 0, text.Length - 1);
					}
					this.Vj(text);
				}
			}
			this.Vb(rsj);
			return iCN;
		}
		public override RTk VV(string tag)
		{
			if ("DXS".Equals(tag))
			{
				return this.headerSchema;
			}
			if ("DXE".Equals(tag))
			{
				return this.trailerSchema;
			}
			return null;
		}
		public override string Ox()
		{
			return "";
		}
		public override void Vu(iCN segment)
		{
			segment.J(this.VV("DXS"));
		}
		public override void Vx(iCN segment)
		{
		}
		public override void EZ(iCN source, iCN target, int index)
		{
			base.EZ(source, target, index);
			string text = target.z(0);
			// Swaps the first two elements of the copied segment after the base copy.
			target.q(0, target.z(1));
			target.q(1, text);
		}
		public override void Ql(RTf definition, string msg, iCN segment)
		{
			if (definition != null)
			{
				segment.J(definition.B(0));
			}
			else
			{
				// Without a definition the segment is named "ST" directly; in both cases element 0
				// receives msg.
				segment.n("ST");
			}
			segment.q(0, msg);
		}
		public override void Vi(iCN segment)
		{
			if (this.K(segment.D()))
			{
				// Tags accepted by K need element index 3 and tags accepted by g need index 1;
				// otherwise Rim.mY builds the error.
				if (!segment.w(3))
				{
					throw Rim.mY(segment.f(), "Control Number");
				}
			}
			else if (this.g(segment.D()) && !segment.w(1))
			{
				throw Rim.mY(segment.f(), "Control Number");
			}
		}
		private void DefineSegment(string tag, RTk schema)
		{
			schema.U(tag);
			schema.B(tag);
			if (Rim.U(tag, "DXS"))
			{
				// Arguments are the name, type code, minimum length, maximum length, optional flag
				// and description, passed straight to schema.Y.
				this.AddElement(schema, "DXS01", 3, 1, 10, false, "Communications ID");
				this.AddElement(schema, "DXS02", 1, 2, 2, false, "Functional Identifier Code");
				this.AddElement(schema, "DXS03", 3, 1, 12, false, "Version/Release/Industry Identifier Code");
				this.AddElement(schema, "DXS04", 0, 1, 5, false, "Transmission Control Number");
				this.AddElement(schema, "DXS05", 3, 1, 10, true, "Communications ID");
				this.AddElement(schema, "DXS06", 1, 1, 1, true, "Test Indicator");
				return;
			}
			if (Rim.U(tag, "DXE"))
			{
				this.AddElement(schema, "DXE01", 4, 1, 5, false, "Transmission Control Number");
				this.AddElement(schema, "DXE02", 4, 1, 6, false, "Number of Transaction Sets Included");
			}
		}
		private void AddElement(RTk schema, string name, int type, int minLength, int maxLength, bool optional, string description)
		{
			schema.Y(name, type, minLength, maxLength, optional, description);
		}
		private void InitSegmentTags()
		{
			// The empty strings leave the second and fifth entries without a tag.
			base.G = new string[]
			{
				"DXS",
				"",
				"ST",
				"SE",
				"",
				"DXE"
			};
		}
		private void InitSchemas()
		{
			this.headerSchema.v();
			this.trailerSchema.v();
			this.DefineSegment("DXS", this.headerSchema);
			this.DefineSegment("DXE", this.trailerSchema);
		}
	}
}
