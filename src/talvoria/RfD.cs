/*
 * An Rlk subclass that passes each data chunk it receives through rk to an optional RBx. X
 * attaches or detaches the target and tells the base through c whether one is set. QC calls ky()
 * and then detaches.
 */
namespace talvoria
{
using System;

    internal sealed class RfD : Rlk
    {
        internal RBx I;

        #region Constructors and Destructors

        public RfD(Object owner, Object context) : base(owner, context)
        {
            I = null;
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        public void X(RBx buffer)
        {
            I = buffer;
            // c receives true only when a target is set; X(null) turns it off.
            c(I != null);
        }

        public void QC()
        {
            ky();
            X(null);
        }

        #endregion Public Methods and Operators

        #region Methods

        protected internal override void rk(byte[] data, string name, long position, int length)
        {
            if (I != null)
            {
                // Only the data array goes to the target's X; name, position and length are not
                // used, and the chunk is dropped when no target is set.
                I.X(data);
            }
        }

        #endregion Methods
    }
}
