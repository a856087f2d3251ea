/*
 * Adds a storage-class setting on top of the generic ijB base and forwards two callbacks to an
 * owning iYw. The base gets fresh iYi, iYG and iYT objects from the three factory overrides. The
 * same three RCi lists are reused for the object's whole life. The "StorageClass" setting is
 * translated between integer codes 1–7 and the named values held in lg, and every other setting is
 * passed to the base.
 */
namespace talvoria
{
	internal sealed class ilA : ijB<iYi, iYG, iYT>
	{
		private const int StorageStandard = 1;

		private const int StorageReducedRedundancy = 2;

		private const int StorageStandardIa = 3;

		private const int StorageOneZoneIa = 4;

		private const int StorageIntelligentTiering = 5;

		private const int StorageGlacier = 6;

		private const int StorageDeepArchive = 7;

		private const string ReducedRedundancyName = "REDUCED_REDUNDANCY";

		private const string StandardIaName = "STANDARD_IA";

		private const string OneZoneIaName = "ONEZONE_IA";

		private const string IntelligentTieringName = "INTELLIGENT_TIERING";

		private const string GlacierName = "GLACIER";

		private const string DeepArchiveName = "DEEP_ARCHIVE";

		private iYw owner;

		/// <summary>
		/// The three lists are created once and handed out by rQ, rk and rP on every call, so the
		/// base always sees the same instances.
		/// </summary>
		private RCi firstList = new RCi();

		private RCi secondList = new RCi();

		private RCi thirdList = new RCi();

		public ilA(object parent, object context)
			: base(parent, context, 0)
		{
			// If the parent is not an iYw, owner stays null and both callbacks do nothing.
			if (parent is iYw)
			{
				owner = (iYw)parent;
			}
		}

		protected internal override iYi rr()
		{
			return new iYi();
		}

		protected internal override iYG rO()
		{
			return new iYG();
		}

		protected internal override iYT rE()
		{
			return new iYT();
		}

		protected internal override RCi rQ()
		{
			return firstList;
		}

		protected internal override RCi rk()
		{
			return secondList;
		}

		protected internal override RCi rP()
		{
			return thirdList;
		}

		protected internal override string QZ(RHB setting)
		{
			if (setting.w("StorageClass"))
			{
				// When T() holds, the setting is read and its code is returned as text, such as
				// "3" for STANDARD_IA. Otherwise D() supplies the new code and an empty string is
				// returned.
				if (setting.T())
				{
					return GetStorageClass().ToString() ?? "";
				}
				SetStorageClass(setting.D());
			}
			else
			{
				return base.QZ(setting);
			}
			return "";
		}

		private int GetStorageClass()
		{
			// The names are tested in this order and the first one lg.v accepts wins. If none is
			// accepted, the result is 1.
			if (lg.v("REDUCED_REDUNDANCY"))
			{
				return 2;
			}
			if (lg.v("STANDARD_IA"))
			{
				return 3;
			}
			if (lg.v("ONEZONE_IA"))
			{
				return 4;
			}
			if (lg.v("INTELLIGENT_TIERING"))
			{
				return 5;
			}
			if (lg.v("GLACIER"))
			{
				return 6;
			}
			if (lg.v("DEEP_ARCHIVE"))
			{
				return 7;
			}
			return 1;
		}

		private void SetStorageClass(int storageClass)
		{
			switch (storageClass)
			{
			case 2:
				lg.q("REDUCED_REDUNDANCY");
				break;
			case 3:
				lg.q("STANDARD_IA");
				break;
			case 4:
				lg.q("ONEZONE_IA");
				break;
			case 5:
				lg.q("INTELLIGENT_TIERING");
				break;
			case 6:
				lg.q("GLACIER");
				break;
			case 7:
				lg.q("DEEP_ARCHIVE");
				break;
			// Any code outside 2–7 clears the value through lg.w. That includes 1 and values such
			// as 0 or 99.
			default:
				lg.w();
				break;
			}
		}

		public override void b(int first, int second, bool[] flags)
		{
			if (owner != null)
			{
				owner.b(first, second, flags);
			}
		}

		public override void Cb(int index, string name, string eTag, long size, string storageClass, string lastModified, string versionId)
		{
			if (owner != null)
			{
				owner.CH(index, name, eTag, size, storageClass, lastModified, versionId);
			}
		}
	}
}
