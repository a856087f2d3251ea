/*
 * Item kinds numbered 0 to 14; None, being zero, is what default fields and new arrays hold, and
 * casts can still produce values outside this range.
 */
namespace Ixvazo
{
    using System;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal enum ItemKind
    {
        None = 0,
        Name = 1,
        Value = 2,
        Type = 3,
        Issuer = 4,
        Subject = 5,
        Serial = 6,
        Extension = 7,
        Usage = 8,
        Policy = 9,
        Key = 10,
        Signature = 11,
        Thumbprint = 12,
        Date = 13,
        Other = 14
    }
}
