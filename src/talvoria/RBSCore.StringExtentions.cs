/*
 * Builds message identifiers. CreateId encodes a seed mixed from RBH.B(), the source's hash and a
 * fresh object's hash, and AppendDomain adds the '@' part of an address to an id that has no '@'
 * yet.
 */
using System;

namespace talvoria
{
    internal sealed class MessageIdHelper
    {
        public static string CreateId(RHH source)
        {
            return MessageIdHelper.CreateId(source, 6);
        }
        public static string CreateId(RHH source, int length)
        {
            // The hash of the new object varies between calls, so two calls with the same source
            // can produce different ids.
            long seed = RBH.B() + source.GetHashCode() + new object().GetHashCode();
            byte[] bytes = RHz.Ho(source.GetHashCode().ToString() + seed.ToString());
            return RHz.HD(RHz.h(8, RHz.h(length, bytes)));
        }
        /// <summary>
        /// When address contains '&lt;', start is set just past it and end to the next '&gt;'. Nv
        /// is used when a '&gt;' follows, and IM otherwise.
        /// </summary>
        public static string AppendDomain(string id, string address)
        {
            if (address.IndexOf("<", StringComparison.Ordinal) >= 0)
            {
                int start = address.IndexOf("<", StringComparison.Ordinal) + 1;
                if (start > 0)
                {
                    int end = address.IndexOf(">", start, StringComparison.Ordinal);
                    if (end > start)
                    {
                        address = RHz.Nv(address, start, end);
                    }
                    else
                    {
                        address = RHz.IM(address, start);
                    }
                }
            }

            // Only an id without '@' is changed. An address with '@' after its first character is
            // cut at that '@' through IM; any other address gets "@" prefixed. The result is
            // appended only if the id does not already contain it, so repeated calls add it only
            // once.
            if (id.IndexOf("@", StringComparison.Ordinal) < 0)
            {
                int at = address.IndexOf("@", StringComparison.Ordinal);
                if (at > 0)
                {
                    address = RHz.IM(address, at);
                }
                else
                {
                    address = "@" + address;
                }

                if (id.IndexOf(address, StringComparison.Ordinal) < 0)
                {
                    id += address;
                }
            }

            return id;
        }
    }
}
