namespace talvoria
{
    /// <summary>
    /// Summary description for ProcessorValue.
    /// </summary>
    internal sealed class RTj : RVj
    {
        public RTj(object g, object j) : base(g, j, 3)
        {
        }
    }
}
