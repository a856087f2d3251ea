/*
 * Receives an error code with text, or a long with an int total.
 */
namespace Ixvazo
{
    internal interface IDateReader
    {
        void ReadDateText(int nErrorCode, string strHText);
        void ReadDateValue(long bytes, int nTotalBytes);
    }
}
