namespace talvoria
{
    /// <summary>
    /// Summary description for PayloadDescription.
    /// </summary>
    internal sealed class RTe : RTO
    {
        public int c;
        public int X;

        public RTe()
        {
        }
    }
}
