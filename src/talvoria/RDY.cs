/*
 * Entry type used for G in RDQ. It adds a position that starts at -1, X() sets J and uw to -1, and
 * Clone is a shallow MemberwiseClone, which RDQ.J uses to copy entries.
 */
namespace talvoria;

internal sealed class RDY : RDP
{
    private int position = -1;

    public RDY()
    {
    }

    public RDY(string name) : base(name)
    {
    }

    public RDY(string name, string sourcePath) : base(name, sourcePath)
    {
    }

    public RDY(string name, RCD sourceStream) : base(name, sourceStream)
    {
    }

    public void v(int value)
    {
        position = value;
    }

    public int Y()
    {
        return position;
    }

    public void X()
    {
        J(-1L);
        uw(-1L);
    }

    public override object Clone()
    {
        return MemberwiseClone();
    }
}
