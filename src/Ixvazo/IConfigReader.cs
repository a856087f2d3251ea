/*
 * Configuration reader callbacks whose parameters are only named p0 to p6, so each parameter's
 * type and position is the whole contract.
 */
namespace Ixvazo
{
    internal interface IConfigReader
    {
        void ReadConfigCode(int p0, string p1);
        void ReadConfigEntry(string p0, int p1, string p2);
        void ReadConfigValue(int p0, string p1);
        void ReadConfigLabel(int p0, string p1);
        void ReadConfigPair(int p0, string p1, string p2);
        void ReadConfigList(string[] p0);
        void ReadConfigGroup(string p0, string p1, string p2, string[] p3, bool p4);
        /// <summary>
        /// Five adjacent string arguments, so a swapped pair still compiles; keep the declared
        /// order.
        /// </summary>
        void ReadConfigSegment(byte[] p0, string p1, string p2, string p3, string p4, string p5, bool[] p6);
        void ReadConfigName(string p0);
        void ReadConfigBytes(byte[] p0);
        void ReadConfigData(byte[] p0);
    }
}
