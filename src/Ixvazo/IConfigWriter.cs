/*
 * Config writer for coded values, names, a flagged byte block, and name-section-key-value entries
 * with an enabled switch.
 */
namespace Ixvazo
{
    internal interface IConfigWriter
    {
        void WriteConfigCode(int code, string value);
        void WriteConfigBlock(byte[] data, string name, string section, string key, bool[] flags);
        void WriteConfigName(string name);
        void WriteConfigEntry(string name, string section, string key, string value, bool enabled);
    }
}
