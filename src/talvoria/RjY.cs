/*
 * Builds the encoder chain for one archive entry into folder.t. The entry's method from options
 * picks the main coder; an executable name can put a BCJ filter in front of it, and a password
 * appends an RYU encryption coder. The key for that coder is cached per password, so later entries
 * with the same password reuse it.
 */
namespace talvoria
{
    
    
    internal sealed class RjY
    {
        
        public static void I(RYQ entry, RjC options, RjP folder)
        {
            int method = options.iV(entry.kwr);
            RYs coder = null;
            // Method numbers: 1 BZip2, 2 Delta, 3 Copy, 4 Deflate, 5 RYD with the entry's level, 6
            // no coder; any other value, 0 included, selects RYR with the entry's level.
            switch (method)
            {
                case 1:
                    coder = new RYf(true);
                    break;
                case 5:
                    RYD lzma2Coder = new RYD();
                    lzma2Coder.q(options.im(entry.kwr));
                    coder = lzma2Coder;
                    break;
                case 3:
                    coder = new RYN();
                    break;
                case 4:
                    coder = new RYw(true);
                    break;
                case 2:
                    coder = new RYP(true, 3);
                    break;
                case 6:
                    break;
                default:
                    RYR lzmaCoder = new RYR();
                    lzmaCoder.c(options.im(entry.kwr));
                    coder = lzmaCoder;
                    break;
            }
            folder.t.X(coder);
            if (options.kx())
            {
                if (IsExecutable(entry))
                {
                    long filterId = 50528515;
                    RYP filter = new RYP(true, filterId);
                    // Inserted at index 0, so with no explicit bind pairs RYx.BindSequentially
                    // makes it the first coder, its output feeding the compressor.
                    folder.t.v(filter, 0);
                }
            }
            if (options.ix(entry.kwr))
            {
                string password = options.iS(entry.kwr);
                if (((password != null) 
                            && (password.Length > 0)))
                {
                    RYU aesCoder = new RYU(true);
                    aesCoder.R(password);
                    folder.t.X(aesCoder);
                    // entry.H is set once an encryption coder has been added.
                    entry.H = true;
                    byte[] key = options.iG(password);
                    // A cached key from an earlier entry with the same password is installed with
                    // f, and v is skipped.
                    if (((key != null) 
                                && (key.Length != 0)))
                    {
                        aesCoder.f(key);
                        return;
                    }

                    try
					{
                        aesCoder.v();
					}
                    catch (YV ex)
					{
                        throw new RBi(ex);
					}
                    // The new key from e() is cached under the password for later entries.
                    options.uW(password, aesCoder.e());
                }
            }
        }
        
        /// <summary>
        /// Matches names ending in .exe, .dll, .ocx, .sfx or .sys regardless of case: "Setup.EXE"
        /// becomes "setup.exe" and matches.
        /// </summary>
        private static bool IsExecutable(RYQ entry)
        {
            string name = entry.E.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            return ((((name.EndsWith(".exe", System.StringComparison.Ordinal) 
                        || name.EndsWith(".dll", System.StringComparison.Ordinal)) 
                        || name.EndsWith(".ocx", System.StringComparison.Ordinal)) 
                        || name.EndsWith(".sfx", System.StringComparison.Ordinal)) 
                        || name.EndsWith(".sys", System.StringComparison.Ordinal));
        }
    }
}
