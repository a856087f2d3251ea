/*
 * Receives an int with text, or a long with an int option.
 */
namespace Ixvazo
{
    internal interface IPositionReader
    {
        void ReadPositionText(int nCodeType, string i_zCodeValue);
        void ReadPositionValue(long nElapsedTime, int nOption);
    }
}
