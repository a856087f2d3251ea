using System;
namespace talvoria {
internal sealed class ifO : ifw
{
    public override string Ed(string user, string pwd, string ticket)
    {
        // Adds the Bearer prefix only when missing, so it is never doubled.
        if(!ticket.StartsWith("Bearer ", StringComparison.Ordinal))
        {
            ticket = "Bearer " + ticket;
        }
        string arg = "user=" + user + "\u0001" + "auth=" + ticket + "\u0001" + "\u0001";
        if(dxe != -1)
        {
            arg = RHz.HD(RHz.w(RHz.Ho(arg), false));
        }
        return arg;
    }
}
}
