/*
 * Implements IConfigWriter as an abstract base whose four write methods all do nothing, so a
 * subclass overrides only the calls it handles and silently ignores the rest.
 */
namespace Ixvazo
{
    abstract class MessageHandler : IConfigWriter
    {
        public virtual void WriteConfigCode(int code, string value)
        {
        }

        public virtual void WriteConfigBlock(byte[] data, string name, string section, string key, bool[] flags)
        {
        }

        public virtual void WriteConfigName(string name)
        {
        }

        public virtual void WriteConfigEntry(string name, string section, string key, string value, bool enabled)
        {
        }
    }
}
