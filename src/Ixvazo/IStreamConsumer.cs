/*
 * One callback that receives a whole System.IO.Stream.
 */
namespace Ixvazo
{
    using System.IO;
    
    internal interface IStreamConsumer
    {
        void ConsumeStream(Stream stream);
    }
}
