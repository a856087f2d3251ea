/*
 * Declares an abstract QA that subclasses must implement, and passes g to the RHH constructor.
 */
namespace talvoria
{
using System;

        internal abstract class Rfl : RHH
        {
                #region Constructors

                public Rfl(Object g) : base(g)
                {
                }

                #endregion Constructors

                #region Abstract Methods

                public abstract void QA(string logType, string logDirectory, String[] logFiles);

                #endregion Abstract Methods
        }
}
