/*
 * Receives an int with text, or a long with an int.
 */
namespace Ixvazo
{
    internal interface IPairWriter
    {
        void WritePairCode(int reason, string lastSegmentName);
        void WritePairValue(long lng, int reason);
    }
}
