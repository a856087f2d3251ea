/*
 * Wraps a value in an ixO base with a null first argument. Am supplies an iBe built from false and
 * this handler.
 */
namespace talvoria
{
    using System;

    internal sealed class WebServiceHandler : ixO
    {
        public WebServiceHandler(Object value)
            : base(null, value)
        {

        }

        protected internal override ixl Am()
        {
            return new iBe(false, this);
        }
    }
}
