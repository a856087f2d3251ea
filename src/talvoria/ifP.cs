/*
 * Joins ticket, user and password with NUL characters, then encodes the result when dxe is set.
 */
using System;
namespace talvoria {
internal sealed class ifP : ifw
{
    public override string Ed(string user, string pwd, string ticket)
    {
        string arg = ticket + "\0" + user + "\0" + pwd;
        if(dxe != -1)
        {
            arg = RHz.v(dxe, arg);
            if(dxe == 1)
            {
                // With dxe equal to 1, CR and LF are stripped from the encoded result.
                arg = arg.Replace("\r", "").Replace("\n", "");
            }
        }
        return arg;
    }
}
}
