/*
 * Holds the file name, content id and content type of one embedded image or linked file, with a
 * getter and setter for each.
 */
using System;

namespace talvoria
{
    /**
	 * Describes an embedded message item: its file name, content id and content type.
	 */
    internal class ikT : RBk
    {
        protected internal string r;
        protected internal string cun;
        protected internal string B;

        public ikT() : this("", "", "")
        {
        }

        /// <summary>
        /// ikG fills all three values when it registers an item; the parameterless constructor uses
        /// empty strings.
        /// </summary>
        public ikT(String fileName, String contentId, String contentType)
        {
            r = fileName;
            cun = contentId;
            B = contentType;
        }

        public string T()
        {
            return r;
        }

        public string M()
        {
            return cun;
        }

        public string J()
        {
            return B;
        }

        public void K(String fileName)
        {
            r = fileName;
        }

        public void q(String contentId)
        {
            cun = contentId;
        }

        public void s(String contentType)
        {
            B = contentType;
        }

        /// <summary>
        /// A shallow copy is enough here because all three fields are strings.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
