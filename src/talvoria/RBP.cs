/*
 * Keeps an ordered list of strings in an RCi, with reads that do not fail on a bad index: L
 * returns the empty string and D returns 0. Writers add plain, truncated, formatted or numeric
 * text, and c extends the last entry in place. ToString joins the items as [a,b,c].
 */
using System;
using System.Text;

namespace talvoria
{
    sealed class RBP
    {  
        /// <summary>
        /// Out-of-range indexes and null items both come back as the empty string.
        /// </summary>
        public string L(int index)
        {
            if (index < 0 || index >= items.T()) return "";
            object item=items.v(index);
            return (item != null ? item.ToString() : "");
        }
        public int q(int value)
        {
            // An empty format string gives the default numeric text, so 42 becomes "42".
            items.T(value.ToString(""));
            return 0;
        }
        public int p(string value)
        {
            items.T(value);
            return 0;
        }
        public int a(string value, int length)
        {
            // length is clamped to the string's length, so a("abc", 5) stores "abc" and a("abc",
            // 2) stores the first two chars.
            if ((length) > value.Length) length = value.Length;
            items.T(RHz.Nv(value, 0, length));
            return 0;
        }
        public int c(string suffix)
        {
            // Reads the last item as a string, appends suffix and writes the result back at the
            // same index.
            int last=items.T() - 1;
            string combined=(string)items.v(last) + suffix;
            items.Y(combined, last);
            return 0;
        }
        public int e(string format, params object[] args)
        {
            p(RBx.Jd(format, args));
            return 0;
        }
        public int B(int size)
        {
            items.U(size);
            return 0;
        }
        public int L(int index, string value)
        {
            items.Y(value, index);
            return 0;
        }
        public int v(int index, RBx value)
        {
            return L(index, value.f());
        }
        public int q(int index, int value)
        {
            items.Y(value.ToString(""), index);
            return 0;
        }
        public int s()
        {
            return items.T();
        }
        public void e()
        {
            items.U(0);
        }
        /// <summary>
        /// Any parse failure returns 0, including the empty string that an out-of-range index
        /// yields, so a result of 0 can also mean bad text.
        /// </summary>
        public int D(int index)
        {
            int result=0;
            try
            {
                result=int.Parse(L(index));
            }
            catch(Exception)
            {
                return 0;
            }
            return result;
        }

        public int v(int index)
        {
            return L(index).Length;
        }
        public int f()
        {
            // On an empty list B is not called and 0 is returned; otherwise B gets one less than
            // the current count.
            return (s() > 0) ? B(s() - 1) : 0;
        }

        public int J(string value)
        {
            return items.IndexOf(value);
        }

        public int B(string value, int startIndex)
        {
            return items.IndexOf(value, startIndex);
        }
        /// <summary>
        /// Removes only indexes inside the list; any other index does nothing.
        /// </summary>
        public int f(int index)
        {
            if (index >= 0 && index < items.T())
                items.ky(index);
            return 0;
        }
        public string[] w()
        {
            return (string[])items.ToArray(typeof(string));
        }
        public override string ToString()
        {
            StringBuilder buf = new StringBuilder("[");
            if (items.T() > 0)
            {
                buf.Append(items.v(0).ToString());
                for (int i = 1; i < items.T(); i++)
                {
                    buf.Append(",");
                    buf.Append(items.v(i).ToString());
                }
            }
            buf.Append("]");
            return buf.ToString();
        }

        RCi items=new RCi();
    }
}
