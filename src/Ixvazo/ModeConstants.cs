/*
 * Named integer values for a mode setting: zero unset, one active.
 */
namespace Ixvazo;

internal sealed class ModeConstants
{
    internal const int Unset = 0;

    internal const int Active = 1;
}
