namespace talvoria
{
    /// <summary>
    /// Summary description for ConformanceProfile.
    /// </summary>
    internal class RTO : RTP
    {
        public int A;
        public string s;

        public RTO()
        {
        }
    }
}
