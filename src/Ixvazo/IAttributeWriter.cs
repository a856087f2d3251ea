/*
 * One call passing an ItemKind array beside an object array.
 */
namespace Ixvazo
{
    internal interface IAttributeWriter
    {
        void WriteAttributes(ItemKind[] p0, object[] p1);
    }
}
