/*
 * Runs a second pass over the encrypted XML that inserts each queued EncryptedKey text after the
 * end of the element at its XPath. T receives the key texts and paths as lists paired by index,
 * and AP writes the matching entry after passing each event on. Output and the end of the pass are
 * forwarded to the owner.
 */
namespace talvoria
{
    internal sealed class Rkl : Rki
    {
        private Rkw owner;
        private RBP encryptedKeys;
        private RBP xpaths;
        private RBx outputLog = new RBx();

        public Rkl() : base(null, new object())
        {
        }

        /// <summary>
        /// Sets insertEncryptedKey parameter.
        /// </summary>
        public void T(Rkw parent, RBP aliasKeys, RBP xpaths)
        {
            this.owner = parent;
            this.encryptedKeys = aliasKeys;
            this.xpaths = xpaths;

            RBx loadCurrentAdrPath = new RBx();
            // The paths are joined with commas for h.
            for (int i = 0; i < this.xpaths.s(); i++)
            {
                if (loadCurrentAdrPath.n() > 0)
                {
                    loadCurrentAdrPath.f(",");
                }
                loadCurrentAdrPath.f(this.xpaths.L(i));

            }
            h(loadCurrentAdrPath.f());

            e(2);

            this.outputLog.w();

            ((Rmz)this).h(jx("Starting to insert EncryptedKeys. XPaths: {0}.", loadCurrentAdrPath.f()));
            this.je(0, 0);

            this.z();

            this.je(100, 0);
            ((Rmz)this).h("EncryptedData generated.");

            LogOutput();
        }

        private void LogOutput()
        {
            mU("Encrypted XML with encrypted keys:");
            mU(this.outputLog.f());
            this.outputLog.w();
        }

        protected internal override void AP(int eventType, string text, string url, string local, string qname)
        {
            jy(RHz.Hr(text).Length, 0);
            base.AP(eventType, text, url, local, qname);

            // When "/" is among the paths, only its key is inserted, after an end event where B()
            // is 1; all other entries are then ignored.
            if (this.xpaths.J("/") != -1)
            {
                if (eventType == 2 && this.B() == 1)
                {
                    string loadContent = encryptedKeys.L(this.xpaths.J("/"));

                    ((Rmz)this).h(jx("Inserting EncryptedKey at XPath \"/\", content: {0}.", loadContent));

                    this.Vy(0, loadContent);
                }
                
            }
            else if (eventType == 2 && L().a())
            {
                // The key is found through the index of the current path in xpaths.
                string loadContent = encryptedKeys.L(this.xpaths.J(this.M()));

                ((Rmz)this).h(B("Inserting EncryptedKey at XPath \"{0}\", content: {1}.", this.M(), loadContent));

                this.Vy(0, loadContent);
            }
        }

        protected internal override void EN()
        {
            // The owner's EN runs after this pass's own.
            base.EN();
            owner.EN();
        }

        protected internal override void Vy(int type, string text)
        {
            if (q() != null && q().Ek() == 3)
            {
                this.outputLog.f(text);
            }

            // Text goes to the owner's Vy rather than the base, so inserted keys become part of
            // the owner's output.
            owner.Vy(type, text);
        }
    }
}
