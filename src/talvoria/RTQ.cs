namespace talvoria
{
    /// <summary>
    ///  Descripción breve de Processor.
    /// </summary>
    internal sealed class RTQ : RVj
    {
        public RTQ(object g, object j) : base(g, j, 0)
        {
        }
    }
}
