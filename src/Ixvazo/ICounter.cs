/*
 * Single parameterless call that returns a long count.
 */
namespace Ixvazo
{
    internal interface ICounter
    {
        long NextCount();
    }
}
