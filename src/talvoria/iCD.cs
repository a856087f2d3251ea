/*
 * Holds two strings that start empty or come from the two-argument constructor. D and Y read them
 * back, and B and J replace them, with no checks on the values given.
 */
namespace talvoria
{
    internal sealed class iCD : RBk
    {
        private string first = "";
        private string second = "";

        public iCD()
        {
        }

        public iCD(string firstValue, string secondValue)
        {
            first = firstValue;
            second = secondValue;
        }

        public string D()
        {
            return first;
        }

        public string Y()
        {
            return second;
        }

        public void B(string value)
        {
            first = value;
        }

        public void J(string value)
        {
            second = value;
        }
    }
}
