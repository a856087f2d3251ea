/*
 * Holds a mutable header name and value pair; the header table stores these as its built-in and
 * added entries.
 */
namespace Ixvazo
{
    internal sealed class HeaderField
    {
        private string name;
        private string value;

        public HeaderField(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name() => this.name;

        public void SetName(string name)
        {
            this.name = name;
        }

        public string Value() => this.value;

        public void SetValue(string value)
        {
            this.value = value;
        }
    }
}
