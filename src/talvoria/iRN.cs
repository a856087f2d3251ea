using System;

namespace talvoria
{
    // this class represents the fields of one returned item and exposes
    // a generic System.Object class based object model.
    internal sealed class iRN : System.ICloneable
    {
        // the index of the current field
        private int currentIndex;

        // field names, values and raw entries
        private RBP names = new RBP();
        private RBP values = new RBP();
        private RBP rawEntries = new RBP();

        public iRN() : base()
        {
            currentIndex = 0;
        }

        // returns the number of fields
        public int B()
        {
            return this.names.s();
        }

        // returns the index of the current field
        public int T()
        {
            return this.currentIndex;
        }

        // returns the name of the current field
        public string n()
        {
            return this.names.L(currentIndex);
        }

        // returns the value of the current field
        public string M()
        {
            return this.values.L(currentIndex);
        }

        // returns the raw entry of the current field
        public string D()
        {
            return rawEntries.L(currentIndex);
        }

        // sets the number of fields
        public void D(int count)
        {
            this.names.B(count);
            this.values.B(count);
            this.rawEntries.B(count);
        }

        // selects the current field
        public void B(int index)
        {
            this.currentIndex = index;
        }

        // sets the name of the current field
        public void o(string name)
        {
            this.names.L(this.currentIndex, name);
        }

        // sets the value of the current field
        public void R(string value)
        {
            this.values.L(this.currentIndex, value);
        }

        // sets the raw entry of the current field
        public void h(string entry)
        {
            this.rawEntries.L(this.currentIndex, entry);
        }

        // appends a new field and makes it the current one
        public void q()
        {
            this.D(this.B() + 1);
            this.currentIndex = this.B() - 1;
        }

        // cloning this object
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
