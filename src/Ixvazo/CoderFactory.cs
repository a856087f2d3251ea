/*
 * Builds a folder's coder list for one entry being written. It picks a compression coder from the
 * entry's method number, puts a BCJ x86 filter before it for executable names, and appends an AES
 * coder when a password string is present.
 */
namespace Ixvazo;
using System;
using System.Globalization;

sealed class CoderFactory{
	public static void ConfigureCoders(FileEntryState a, IStreamSource b, Folder c){
		int d=b.GetItemIndex(a.Kind);
		CoderBase e=null;
		// Method numbers: 1 BZip2, 2 Delta filter, 3 Copy, 4 Deflate, 5 LZMA2, 6 no coder, and
		// anything else LZMA at the entry's level.
		switch(d){
			case 1:
				e=new BZip2Coder(true);
				break;
			case 5:
				Lzma2Encoder n=new Lzma2Encoder();
				n.GetInStream(b.GetCompressionLevel(a.Kind));
				e=n;
				break;
			case 3:
				e=new CopyCoder();
				break;
			case 4:
				e=new DeflateCoder(true);
				break;
			case 2:
				e=new FilterCoder(true, 3);
				break;
			case 6:
				break;
			default:
				LzmaEncoder o=new LzmaEncoder();
				o.SetLevel(b.GetCompressionLevel(a.Kind));
				e=o;
				break;
		}
		c.Methods.AddItem(e);
		if(b.IsCreatingArchive() && IsExecutable(a)){
			long f=50528515;
			FilterCoder g= new FilterCoder(true, f);
			// Inserted at index 0 so it comes before the compressor in the coder list.
			c.Methods.Insert(g, 0);
		}
		if(b.HasName(a.Kind)){
			string i=b.GetItemPath(a.Kind);
			if(i != null && i.Length > 0){
				AesCoder k= new AesCoder(true);
				k.SetPassword(i);
				c.Methods.AddItem(k);
				a.IsCached=true;
				// Bytes are cached under the password string. The first entry with this password
				// stores them, and later entries hand them to SetIv.
				byte[] l=b.GetBinary(i);
				if(l == null || l.Length == 0){
					try{
						k.OutStreamCount();
					}catch(CryptoException2 p){
						throw new PgpException(p);
					}
					b.SetBinary(i, k.ValidateOutputs());
				}else{
					k.SetIv(l);
				}
			}
		}
	}

	private static bool IsExecutable(FileEntryState a){
		// Lower-casing with the invariant culture makes the test case-insensitive, so "Setup.EXE"
		// matches ".exe".
		string b=a.Name.ToLower(CultureInfo.InvariantCulture);
		return b.EndsWith(".exe", StringComparison.Ordinal) || b.EndsWith(".dll", StringComparison.Ordinal) || b.EndsWith(".ocx", StringComparison.Ordinal)
				|| b.EndsWith(".sfx", StringComparison.Ordinal) || b.EndsWith(".sys", StringComparison.Ordinal);
	}
}
