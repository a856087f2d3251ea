/*
 * Abstract base whose five virtual callbacks each do nothing, so a subclass overrides only the
 * kinds of received data it handles and silently ignores the rest.
 */
using System;
namespace Ixvazo
{
    internal abstract class DataReceiver : IPartSender
    {
        /// <summary>
        /// Unlike every other callback here, the value comes before the key.
        /// </summary>
        public virtual void OnNumberReceived(int @number, String @key)
        {
        }

        public virtual void OnTextReceived(String @key, String @text)
        {
        }

        public virtual void OnRecordReceived(String @key, String @name, String @kind, String @value)
        {
        }

        public virtual void OnBinaryReceived(String @key, String @name, String @kind, byte[] @data)
        {
        }

        public virtual void OnFlagsListReceived(String @key, String[] @names, String @kind, bool[] @flags)
        {
        }
    }
}
