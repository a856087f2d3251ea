/*
 * Two setters: an int with a label, and a long with an int.
 */
namespace Ixvazo
{
    internal interface IValueSetter
    {
        void SetText(int step, string label);
        void SetNumber(long step, int percent);
    }
}
