/*
 * A mutable holder for one boolean flag, exposed as the public field I.
 */
namespace talvoria
{
    internal sealed class ikN
    {
        public bool I;
    }
}
