/*
 * An RNA with tag 11 and value kind 4 whose bytes are algorithm ids. ToString adds a comma and
 * RwY.wA's name for each byte after the inherited Bytes line.
 */
namespace talvoria
{
    internal sealed class RNz : RNA
    {
        public RNz()
        {
            this.s(11, 4, false);
            this.W = 3;
        }

        public override string ToString()
        {
            base.ToString();
            byte[] algorithms = this.c();
            for (int index = 0; index < this.h(); index++)
            {
                this.jgs.f(", ");
                this.jgs.f(RwY.wA(algorithms[index]));
            }

            return this.jgs.f();
        }
    }
}
