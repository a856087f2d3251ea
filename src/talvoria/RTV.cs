using System;
using System.Text;

namespace talvoria
{
	/// <summary>
	/// Tokenizer for parsing and creating EDI data stream
	/// </summary>
	internal class RTV : RBk
	{
		/// <summary>
		/// Parsing segment.
		/// </summary>
		protected internal const int hxj = 0;

		/// <summary>
		/// Parsing the composition.
		/// </summary>
		protected internal const int b = 1;

		/// <summary>
		/// Parsing parts.
		/// </summary>
		protected internal const int F = 2;

		/// <summary>
		/// Parsing strings.
		/// </summary>
		protected internal const int g = 3;

		/// <summary>
		/// Takes the state values 0 to 3 declared above; the switch in e() uses them as literals.
		/// </summary>
		private int mState; 
		private System.Text.StringBuilder mBuffer = new System.Text.StringBuilder(); 
		private iCN mCurSegment; private iCN mOutSegment; private Rsj mSeparators = new Rsj(); private bool mEscaped; private RTk mDefn; private RRx mCallback;

		/// <summary>
		/// Processes parts.
		/// </summary>
		public RTV()
		{
			M();
			mState = 0;
			mEscaped = false;
			this.mCurSegment = null;
			this.mOutSegment = null;
			mDefn = null;
			mCallback = null;
		}

		/// <summary>
		/// Used to set the callback.
		/// </summary>
		/// <param name="pCallback">Callback to set.</param>
		public void v(RRx pCallback)
		{
			M();
			mCallback = pCallback;
			this.mCurSegment = null;
			this.mOutSegment = null;
			mDefn = null;
		}

		/// <summary>
		/// Assigns the SegSep object.
		/// </summary>
		/// <param name="pSeparators">SegSep object.</param>
		public void B(Rsj pSeparators)
		{
			mSeparators.Gx(pSeparators);
		}

		/// <summary>
		/// Sets the associated segment definition.
		/// </summary>
		/// <param name="pDefn">A segment definition.</param>
		public virtual void uC(RTk pDefn)
		{
			mDefn = pDefn;
		}

		/// <summary>
		/// The outval.
		/// </summary>
		public iCN w()
		{
			return this.mOutSegment;
		}

		/// <summary>
		/// Clear.
		/// </summary>
		public void c()
		{
			ChangeState(0);

			this.mCurSegment = null;
			mDefn = null;
		}

		/// <summary>
		/// Preps the context.
		/// </summary>
		public void M()
		{
			c();
		}

		/// <summary>
		/// Waps up processing.
		/// </summary>
		public virtual void EW()
		{
			if(this.mCurSegment != null)
			{
				Y(this.mCurSegment);
				c();
			}
		}

		/// <summary>
		/// Handle all of the FIXED-WIDTH characters sent in. These are
		/// all of the characters before the SegSep is found. The SegSep
		/// comes first so it can create the Segment and assign an
		/// RObjDef.  All subsequent characters can then be instructed
		/// as to whether to split them as items ore subsegments.
		/// </summary>
		/// <param name="pReader">Pos.</param>
		/// <param name="pText">String.</param>
		public void h(RiG pReader, string pText)
		{
			for(int i = 0; i < pText.Length; i++)
			{
				e(pReader, pText[i]);
			}
		}

		/// <summary>
		/// Parsing states.  Uses SegSep as the ending segment for each of the states instead of waiting
		/// for BlockSep. Process this character.
		/// </summary>
		/// <param name="pReader">Pos.</param>
		/// <param name="pChar">Character to process.</param>
		public void e(RiG pReader, char pChar)
		{
			// The character after an escape is appended literally and skips every separator and
			// state check, so an escaped separator never ends an element or segment.
			int tmpPreState = mState;

			if(mEscaped)
			{
				mBuffer.Append(pChar);
				mEscaped = false; //reset
				return;
			}

			// The escape test runs before the state dispatch, so the escape character itself is
			// never buffered.
			if(pChar == mSeparators.e())
			{
				//cheap checking of escape character

				mEscaped = true;
				return;
			}

			switch(mState)
			{
				case 0:
					VN(pReader, pChar);
					break;
				case 1:
					uA(pChar);
					break;
				case 2:
					ProcessFixedWidth(pChar);
					break;
				case 3:
					ProcessVariableWidth(pChar);
					break;
			}

			if(this.mCurSegment != null)
			{
				// A new element slot opens when the tag ends (state 0 to 1) or when an element or
				// component separator arrives.
				if((tmpPreState == 0 && mState == 1)
					|| (pChar == mSeparators.M() || pChar == mSeparators.n())) //this covers the bit segment names get sent in, for the real composite
				{
					this.mCurSegment.An(new iBQ(pReader.n, pReader.h));
				}
				else if(pChar == mSeparators.v())
				{
					//an open segment bracket was found, restart
					this.mCurSegment.T();
				}
			}

			// Segment terminator. In state 1 the pending element is flushed before the segment is
			// emitted, and state always resets afterwards, even with no current segment.
			if(uF(pChar))
			{
				if(this.mCurSegment != null)
				{
					if(mState == 1 && mBuffer.Length > 0)
					{
						p(pChar);
					}

					Y(this.mCurSegment);
				}

				c();

			}
		}

		/// <summary>
		/// Handles segment tags.
		/// </summary>
		/// <param name="pReader">String reader.</param>
		/// <param name="pChar">Character to process.</param>
		/// <param name="pSubTypes">ISchemaNode types.</param>
		public void n(RiG pReader, char pChar, RiT pSubTypes)
		{
			mBuffer.Append(pChar);

			if(pChar == '>')
			{
				string[] tmpOut = new string[1];
				iCN tmpNew = pSubTypes.s(mBuffer.ToString(), tmpOut);

				// The buffer is cleared whether or not a match was found. With no match and no
				// message, parsing simply continues.
				Rim.mh(mBuffer, 0);

				if(tmpNew != null)
				{
					this.mCurSegment = tmpNew;
					Y(this.mCurSegment);
					c();
				}
				else if (tmpOut[0] != null && tmpOut[0].Length > 0)
				{
					throw new RBi(1099, tmpOut[0]);					
				}
			}
		}

		/// <summary>
		/// Handles composites.
		/// </summary>
		/// <param name="pReader">String reader.</param>
		/// <param name="pChar">Character to process.</param>
		/// <param name="pDefn">Segment definition.</param>
		public void J(RiG pReader, char pChar, Rsz pDefn)
		{
			mBuffer.Append(pChar);

			if(pChar == '}')
			{
				string[] tmpOut = new string[1];
				iCN tmpNew = pDefn.D(mBuffer.ToString(), tmpOut);

				Rim.mh(mBuffer, 0);

				if(tmpNew != null)
				{
					this.mCurSegment = tmpNew;
					Y(this.mCurSegment);
					c();
				}
				else if(tmpOut[0] != null && tmpOut[0].Length > 0)
				{
					throw new RBi(1099, tmpOut[0]);
				}
			}
		}

		/// <summary>
		/// Detemines if character is a seg sep.
		/// </summary>
		/// <param name="pChar">Char to check.</param>
		protected internal virtual bool uF(char pChar)
		{
			return mSeparators.e(pChar);
		}

		/// <summary>
		/// Determines if character is a block sep.
		/// </summary>
		/// <param name="pChar">Char to check.</param>
		protected internal virtual bool ut(char pChar)
		{
			return mSeparators.q(pChar);
		}

		/// <summary>
		/// Looking for the segment tag little by little till we have enough.
		/// </summary>
		/// <param name="pReader"> Position.</param>
		/// <param name="pChar"> Current character.</param>
		protected internal virtual void VN(RiG pReader, char pChar)
		{
			// Characters Rim.B treats as delimiters are dropped from the tag, except the n()
			// separator.
			if(!Rim.B(pChar) || pChar == mSeparators.n())
			{
				if(ut(pChar))
				{
					uW(pReader);
					return;
				}

				// Line breaks are skipped only before the first tag character; once the tag has
				// started they are kept.
				if(mBuffer.Length == 0)
				{
					//strip any prefixing returns like windows
					if(pChar == '\r' || pChar == '\n')
					{
						return;
					}
				}

				mBuffer.Append(pChar);
			}
		}

		/// <summary>
		/// Creates a new Segment, finalizes for the context to be a simple composite.
		/// </summary>
		/// <param name="pReader">Position.</param>
		protected internal virtual void uW(RiG pReader)
		{
			// The start column backs up over the tag and the separator just read. For example,
			// reader position 4 after "STX+" gives 4 - 3 - 1 = 0.
			this.mCurSegment = new iCN(pReader.n, pReader.h - mBuffer.Length - 1);
			this.mCurSegment.n(mBuffer.ToString());
			this.w(this.mCurSegment.D());
			if(mDefn != null)
			{
				this.mCurSegment.e(mDefn);
			}

			ChangeState(1);
		}

		/// <summary>
		/// Assigns each character to the segment buffer or segment identifier buffer.
		/// </summary>
		/// <param name="pChar">Character.</param>
		protected internal virtual void uA(char pChar)
		{
			if(mSeparators.p(pChar) || mSeparators.q(pChar))
			{
				p(pChar);
				return;
			}

			mBuffer.Append(pChar);
		}

		/// <summary>
		/// Wraps up control information while EST/LST feeds are being generated.
		/// </summary>
		/// <param name="pSeparator">Separator.</param>
		protected internal void p(char pSeparator)
		{
			bool tmpIsLSTType = false;
			// This is the definition part for the element being closed. It is null when there is
			// none, and then only the separator decides whether the element is composite.
			RsQ curItem = this.mCurSegment.Ae(this.mCurSegment.M() - 1);

			//now add it and check if it's a composite
			if(mSeparators.p(pSeparator))
			{
				tmpIsLSTType = true;
			}
			else if(curItem != null)
			{
				tmpIsLSTType = curItem.w();
			}

			iBQ tmpSegItem = this.mCurSegment.I();
			tmpSegItem.X(curItem);

			if(tmpIsLSTType)
			{
				// The state is set directly, not through ChangeState, so the buffer survives and
				// ProcessFixedWidth can consume it along with the separator.
				mState = 2;
				ProcessFixedWidth(pSeparator);
			}
			else
			{
				tmpSegItem.J(mBuffer.ToString());
				ChangeState(1);
			}
		}

		/// <summary>
		/// Length of the buffer.
		/// </summary>
		protected internal int J()
		{
			return mBuffer.Length;
		}

		/// <summary>
		/// Current buffer.
		/// </summary>
		protected internal string I()
		{
			return mBuffer.ToString();
		}

		/// <summary>
		/// State of the tokenizer.
		/// </summary>
		protected internal int p()
		{
			return mState;
		}

		/// <summary>
		/// The associated segment definition.
		/// </summary>
		protected internal RTk n()
		{
			return mDefn;
		}

		/// <summary>
		/// Simplistic callback for when the composite is finished generating.
		/// </summary>
		/// <param name="pSpec">Specification.</param>
		protected internal void K(RiR pSpec)
		{
			if(mCallback != null)
			{
				mCallback.VW(pSpec, this.mCurSegment.D());

				if(mDefn != null)
				{
					// The definition is reattached after the callback so the segment keeps it
					// whatever the callback changed.
					this.mCurSegment.e(mDefn);
				}
			}
		}

		/// <summary>
		/// Handles the processing of the fixed-width parts.
		/// </summary>
		/// <param name="pChar"> Character to process.</param>
		private void ProcessFixedWidth(char pChar)
		{
			if(mSeparators.w(pChar))
			{
				iBD tmpItem = new iBD();
				tmpItem.L(mBuffer.ToString());
				this.mCurSegment.Ac(tmpItem);
				// When R matches, the stored value is emptied and the same character is passed on
				// to variable-width handling, which stores the buffer again.
				if(mSeparators.R(pChar))
				{
					tmpItem.L("");
					ProcessVariableWidth(pChar);
				}
				else if(mSeparators.q(pChar))
				{
					this.mCurSegment.AX(mSeparators);
					ChangeState(1);
				}
				else
				{
					ChangeState(2); //then onto the next fixed-width item
				}
			}
			else
			{
				mBuffer.Append(pChar);
			}
		}

		/// <summary>
		/// Handles the processing of the variable-width parts.
		/// </summary>
		/// <param name="pChar">Character to process.</param>
		private void ProcessVariableWidth(char pChar)
		{
			if(mSeparators.w(pChar))
			{
				iBD tmpItem = new iBD();
				tmpItem.L(mBuffer.ToString());
				this.mCurSegment.Ah(tmpItem);

				if(mSeparators.U(pChar)) //next is also composite
				{
					if(mSeparators.q(pChar))
					{
						this.mCurSegment.AX(mSeparators);
						ChangeState(1);
					}
					else
					{
						this.mCurSegment.AL(mSeparators);
						ChangeState(2);
					}
				}
				else
				{
					ChangeState(3); //back to composite state
				}
			}
			else
			{
				mBuffer.Append(pChar);
			}
		}

		/// <summary>
		/// Helper.
		/// </summary>
		/// <param name="pState">Set state.</param>
		private void ChangeState(int pState)
		{
			// Every state change clears both the escape flag and the buffer.
			mState = pState;
			mEscaped = false;
			Rim.mh(mBuffer, 0);
		}

		/// <summary>
		/// Callback handler.
		/// </summary>
		/// <param name="pSegment">Segment.</param>
		protected internal void Y(iCN pSegment)
		{
			this.mOutSegment = pSegment;
			if(mCallback != null)
			{
				// The segment-level callback always fires before the en-masse one.
				mCallback.VQ(pSegment); //segment level
				mCallback.VO(pSegment); //en-masse
			}
		}

		/// <summary>
		/// Called whenever a new tag is imminent.
		/// </summary>
		/// <param name="pTag">The tag.</param>
		protected internal void w(string pTag)
		{
			if(mCallback != null)
			{
				mCallback.VE(pTag);
			}
		}
	}
}
