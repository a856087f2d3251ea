/*
 * UTCTime or GeneralizedTime element kept as text. The tag check is off so that either tag
 * decodes, and OnDecoded stores the tag it read as expectedTag. UpdateToNow picks the tag from the
 * length of the generated text. GetNormalizedTime expands either form to one four-digit-year form
 * without the trailing Z.
 */
using System.Globalization;
namespace Ixvazo
{
    internal sealed class Asn1Time : Asn1Sequence
    {
        internal string time = "";

        internal string a { get { return time; } set { time = value; } }
        public Asn1Time()
        {
            expectedTag = 23;
            this.SetCheckTag(false);
        }
        public Asn1Time(string value)
        {
            expectedTag = 23;
            time = value;
            this.SetCheckTag(false);
        }
        public void UpdateToNow()
        {
            time = CurrentTimeText();
            // Thirteen characters is the yyMMddHHmmss plus Z form, which takes tag 23; the
            // 15-character form takes tag 24.
            if (time.Length == 13)
            {
                expectedTag = 23;
                return;
            }
            expectedTag = 24;
        }
        private static string CurrentTimeText()
        {
            string utcTime = System.DateTime.UtcNow.ToString("yyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
            string generalizedTime = System.DateTime.UtcNow.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
            // The two-digit-year form is produced only while the current year is below the cutoff
            // checked here.
            if (System.DateTime.UtcNow.Year < 2050)
            {
                return utcTime;
            }
            return generalizedTime;
        }
        public string GetNormalizedTime()
        {
            string normalized = "";
            if (expectedTag == 23 && time.Length == 13)
            {
                // Two-digit years below 50 get the prefix 20 and the rest get 19; either way the
                // result has 14 characters once the Z is trimmed.
                if (int.Parse(StringHelper.Substring(time, 0, 2)) < 50)
                {
                    normalized = "20" + time;
                }
                else
                {
                    normalized = "19" + time;
                }
            }
            else
            {
                if (expectedTag == 24 && time.Length == 15)
                {
                    normalized = time;
                }
                else
                {
                    // Any other combination of tag and length raises an exception.
                    throw new PgpException("Could not parse the ASN.1 Date.");
                }
            }
            if (!normalized.EndsWith("Z", System.StringComparison.Ordinal))
            {
                return normalized;
            }
            return StringHelper.TrimTrailing(normalized, new char[] { 'Z' });
        }
        public override void WriteTo(BerCodec codec)
        {
            codec.WriteTaggedBytes(StringHelper.GetBytes(time), expectedTag);
        }
        protected internal override void OnDecoded()
        {
            time = StringHelper.GetString(content);
            expectedTag = tag;
        }
    }
}
