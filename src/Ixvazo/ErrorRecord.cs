/*
 * Holds a numeric reason code and free text, and WriteTo writes them as an "F" command whose shape
 * depends on the protocol level it is given.
 */
namespace Ixvazo
{
    internal sealed class ErrorRecord
    {
        private int reasonCode;
        private string reasonText;

        public ErrorRecord() => Reset();

        public void Reset()
        {
            reasonCode = 0;
            reasonText = "";
        }

        public int GetReasonCode() => reasonCode;

        public string GetReasonText() => reasonText;

        public void SetReasonCode(int value) => reasonCode = value;

        public void SetReasonText(string value) => reasonText = value;

        public void WriteTo(PacketBuffer buffer, int level)
        {
            // A zero code is written as the literal two digits "00"; any other code is formatted
            // by OdetteMessages.FormatCode.
            string code = (reasonCode == 0) ? "00" : OdetteMessages.FormatCode(reasonCode);

            // Level 3 adds a three-digit byte count and the reason text before the carriage
            // return, level 0 writes code only with no terminator, and every other level writes
            // the code followed by a carriage return.
            if (level == 3)
            {
                byte[] reasonBytes = StringHelper.ToByteArray((reasonCode == 0) ? "" : OdetteMessages.GetAbortText(reasonCode, reasonText));
                buffer.WriteString("F");
                buffer.WriteString(code);
                buffer.WriteFixedNumber(reasonBytes.Length, 3, "ESID reson");
                buffer.WriteBytes(reasonBytes);
                buffer.WriteBytes(SecurityProvider.CarriageReturnBytes);
            }
            else if (level == 0)
            {
                buffer.WriteString("F");
                buffer.WriteString(code);
            }
            else
            {
                buffer.WriteString("F");
                buffer.WriteString(code);
                buffer.WriteBytes(SecurityProvider.CarriageReturnBytes);
            }
        }
    }
}
