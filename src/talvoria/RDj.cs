/*
 * RBi subclass that RDQ catches to end a write or extraction pass quietly.
 */
namespace talvoria;

internal sealed class RDj : RBi
{
    public RDj(string message) : base(message)
    {
    }
}
