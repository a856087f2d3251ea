/*
 * Collects the text of every Signature element, matched by name in namespace Rmz.E, in one pass.
 * At a start tag it writes a rebuilt start tag carrying the element's attributes and the namespace
 * declarations in scope, so each fragment can be processed without its ancestors. Later nodes are
 * appended raw until the closing tag, and Y returns the fragments in document order.
 */
namespace talvoria
{
	/// <summary>
	/// Search for all signature elements in the signature document.
	/// </summary>
	internal sealed class RkH : Rki
	{
		/// <summary>
		/// True between a Signature start tag and its closing tag.
		/// </summary>
		bool insideSignature;
		RBP signatures = new RBP();
		RBx currentSignature = new RBx();
		public RkH() : base(null, new object())
		{
		}
		/// <summary>
		/// Clears result and internal state first, so a second call does not mix in earlier
		/// findings.
		/// </summary>
		public void Y(RBP result)
		{
			Y("Finding all signature elements.");
			currentSignature.w();
			signatures.e();
			this.insideSignature = false;
			result.e();
			this.je(0, 0);
			this.z();
			this.je(100, 0);
			Y(this.jD("{0} signature elements found.", signatures.s()));
			for (int index = 0; index < signatures.s(); index++)
			{
				result.p(signatures.L(index));
				((Rmz)this).h(this.jD("Signarue {0}:", index));
				((Rmz)this).h(signatures.L(index));
			}
			Y("Finished finding signature elements.");
		}
		/// <summary>
		/// The closing-tag check comes first, so the end tag is appended and the fragment stored
		/// rather than taking the raw-append branch. Start tags are checked only outside a capture.
		/// </summary>
		protected internal override void AP(int nodeType, string rawText, string namespaceUri, string elementName, string localName)
		{
			jy(RHz.Hr(rawText).Length, 0);
			if (nodeType == 2 && f(elementName, "Signature", Rmz.E))
			{
				this.insideSignature = false;
				currentSignature.f(rawText);
				signatures.p(currentSignature.f());
				currentSignature.w();
				return;
			}
			if (this.insideSignature)
			{
				currentSignature.f(rawText);
				return;
			}
			if (nodeType == 1 && f(elementName, "Signature", Rmz.E))
			{
				this.insideSignature = true;
				RBx startTag = new RBx();
				((Rmz)this).h("Found Signature element, starting to normalize");
				AppendStartTag(elementName, startTag);
				currentSignature.f(startTag.f());
				((Rmz)this).h("Normalize succeeded.");
				this.mU(this.jx("Signature value with ancestor namespace: {0}", startTag.f()));
			}
		}
		/// <summary>
		/// Fetches two name lists from the scope (M and T) and the inherited names from D. Each
		/// name gets a looked-up value, or an empty one when the lookup fails, which keeps names
		/// and values aligned by index. Writes the T list, then the inherited names, then the M
		/// list.
		/// </summary>
		void AppendStartTag(string elementName, RBx output)
		{
			RBP namespaceNames = new RBP();
			RBP namespaceValues = new RBP();
			RBP attributeNames = new RBP();
			RBP attributeValues = new RBP();
			RBP inheritedNames = new RBP();
			RBP inheritedValues = new RBP();
			Rmj scope = this.L();
			scope.M(namespaceNames);
			scope.T(attributeNames);
			this.D(inheritedNames);
			RBx buffer;
			for (int index = 0; index < inheritedNames.s(); index++)
			{
				inheritedValues.p(v(inheritedNames.L(index), false));
			}
			buffer = new RBx();
			for (int index = 0; index < namespaceNames.s(); index++)
			{
				buffer.w();
				if (scope.s(namespaceNames.L(index), buffer))
				{
					namespaceValues.p(buffer.f());
				}
				else
				{
					namespaceValues.p("");
				}
			}
			for (int index = 0; index < attributeNames.s(); index++)
			{
				buffer.w();
				if (scope.e(attributeNames.L(index), buffer))
				{
					attributeValues.p(buffer.f());
				}
				else
				{
					attributeValues.p("");
				}
			}
			output.f("<");
			output.f(elementName);
			AppendAttributes(attributeNames, attributeValues, output);
			AppendAttributes(inheritedNames, inheritedValues, output);
			AppendAttributes(namespaceNames, namespaceValues, output);
			output.f(">");
		}
		/// <summary>
		/// Writes name="value" pairs, each with a leading space, skipping entries whose name
		/// matches "". For example, Id with s1 gives ' Id="s1"'.
		/// </summary>
		void AppendAttributes(RBP names, RBP values, RBx output)
		{
			for (int index = 0; index < names.s(); index++)
			{
				if (!Rmz.jM(names.L(index), ""))
				{
					output.f(" ");
					output.f(names.L(index));
					output.f("=\"");
					output.f(values.L(index));
					output.f("\"");
				}
			}
		}
	}
}
