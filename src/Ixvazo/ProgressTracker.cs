/*
 * Turns a completed byte count into a whole percentage of Total and keeps the last value computed,
 * which starts and resets at -1.
 */
namespace Ixvazo;

internal class ProgressTracker
{
    internal long Total;

    internal long x { get { return Total; } set { Total = value; } }

    private int percent = -1;

    public void SetTotal(long total)
    {
        Total = total;
    }

    public void Reset()
    {
        Total = 0;
        percent = -1;
    }

    internal int ComputePercent(long done)
    {
        // Total 400 and done 100 give 25; if either value is not positive, the previous percentage
        // is returned unchanged.
        if (Total > 0 && done > 0)
        {
            percent = (int)(100 * done / Total);
        }

        return this.percent;
    }

    internal int X(long done)
    {
        return ComputePercent(done);
    }
}
