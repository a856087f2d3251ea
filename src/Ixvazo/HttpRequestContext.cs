/*
 * A MimeDocument built with a null first argument, whose new parts are MimeAttachment objects.
 */
namespace Ixvazo
{
    internal sealed class HttpRequestContext : MimeDocument
    {
        public HttpRequestContext(object n) : base(null, n)
        {
        }

        protected internal override MimePart2 CreateNewPart()
        {
            return new MimeAttachment(false, this);
        }
    }
}
