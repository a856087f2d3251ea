/*
 * Holds a mutable key and value as public fields, set together by the constructor.
 */
namespace Ixvazo
{
	internal sealed class StringPair
    {
        public string Key;

        public string Value;

        public StringPair(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
