using System;

namespace talvoria
{
	internal sealed class iRU
	{
		/// <summary>
		/// Column name.
		/// </summary>
		public const int H = 0;	
		/// <summary>
		/// Type.
		/// </summary>
		public const int cfi = 1;
		/// <summary>
		/// Internal name.
		/// </summary>
		public const int P = 2;	
		/// <summary>
		/// Display name.
		/// </summary>
		public const int g = 3;	
		/// <summary>
		/// Required?
		/// </summary>
		public const int x = 4;	
		/// <summary>
		/// Part of base type?
		/// </summary>
		public const int d = 5;	
		/// <summary>
		/// Read only?
		/// </summary>
		public const int Q = 6;	
		/// <summary>
		/// Hidden?
		/// </summary>
		public const int K = 7;	
		/// <summary>
		/// Primary key?
		/// </summary>
		public const int V = 8;	
		/// <summary>
		/// Max length, where applicable.
		/// </summary>
		public const int U = 9;	
		/// <summary>
		/// Filterable, where applicable.
		/// </summary>
		public const int S = 10;
		/// <summary>
		/// Status: new, update, or delete
		/// </summary>
		public const int M = 11;
		/// <summary>
		/// Raw XML override
		/// </summary>
		public const int A = 12;
		
		private int status;

		private RBx columnName = new RBx();
			// Column name
		private RBx internalName = new RBx();
			// Internal name
		private RBx displayName = new RBx();
			// Display name
		private RBx spTypes = new RBx();
			// SP type equivalents
		private RBx physical = new RBx();
			// Physical
		private RBx rawXml = new RBx();
			// Raw

		public iRU()
		{
			status = 0;
		}

		public string f()
		{
			return columnName.f();
		}

		public string B()
		{
			return internalName.f();
		}

		public string o()
		{
			return displayName.f();
		}

		public string I()
		{
			return spTypes.f();
		}

		public string c()
		{
			return physical.f();
		}

		public string X() 
		{
			return rawXml.f();
		}

		public int a()
		{
			return status;
		}

		public void c(string value)
		{
			columnName.q(value);
		}

		public void f(string value)
		{
			internalName.q(value);
		}

		public void X(string value)
		{
			displayName.q(value);
		}

		public void w(string value)
		{
			spTypes.q(value);
		}

		public void n(string value)
		{
			physical.q(value);
		}

		public void Y(string value)
		{
			rawXml.q(value);
		}

		public void s(int value)
		{
			status = value;
		}

		public object q()
		{
			return MemberwiseClone();
		}
	}
}
