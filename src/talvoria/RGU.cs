/*
 * Groups shared character and integer constants, which RGY uses for its defaults.
 */
#pragma warning disable CS0108
namespace talvoria
{
	internal sealed class RGU
	{
		public const char i='\0';
		public const char x='M';
		public const char q='O';
		public const char v='C';
		public const char g='X';
		public const char T='!';
		/// <summary>
		/// Several characters appear twice under different names: b and w are both '.', e and D are
		/// both '$', A and s are both '-', and M and U are both '&amp;'.
		/// </summary>
		public const char b='.';
		public const char e='$';
		public const char A='-';
		public const char M='&';
		public const char w='.';
		public const char J='#';
		public const char r='@';
		public const char D='$';
		public const char s='-';
		public const char U='&';
		public const char F='+';
		public const int S=1;
		public const int L=2;
		public const int hwl=3;
		public const int hwm=4;
		public const int p=5;
		public const int c=6;
		public const int B=7;
		public const int hwn=0;
		public const int hwo=1;
		public const int hwp=0;
		public const int H=1;
		public const int hwq=2;
		public const int f=3;
		public const int u=-2;
		/// <summary>
		/// X equals int.MaxValue.
		/// </summary>
		public const int X=2147483647;
		public const int Y=0;
		public const int a=1;
		public RGU()
		{
		}
	}
}
