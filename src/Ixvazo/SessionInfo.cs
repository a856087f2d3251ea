/*
 * Holds the session start parameters exchanged in an "X" command: identity code and password,
 * buffer size, send and receive mode, flags, credit, protocol level and user data. ReadFrom parses
 * a received command at fixed positions and WriteTo emits the same layout of 60 bytes plus the
 * terminator. Public level codes 0 to 3 map to stored protocol levels 1, 2, 4 and 5.
 */
namespace Ixvazo
{
    using System;

    internal sealed class SessionInfo
    {
        private const int ModeBoth = 0;
        private const int ModeSend = 1;
        private const int ModeReceive = 2;
        private const int LevelOne = 1;
        private const int LevelTwo = 2;
        private const int LevelFour = 4;
        private const int LevelFive = 5;
        private string remoteSsidCode;
        private string remotePassword;
        private string userData;
        private string exchangeFlag;
        private string holdFlag;
        private string specialLogicFlag;
        private string sendReceiveMode;
        private string secureFlag;
        private int protocolLevel;
        private int bufferSize;
        private int credit;
        private byte[] terminator;

        public SessionInfo() => Reset();

        /// <summary>
        /// Defaults: level 1, both directions, a 2048-byte buffer, credit 99, exchange flag Y and
        /// the other flags N.
        /// </summary>
        public void Reset()
        {
            remoteSsidCode = "";
            remotePassword = "";
            userData = "";
            exchangeFlag = "Y";
            holdFlag = "N";
            specialLogicFlag = "N";
            sendReceiveMode = "B";
            secureFlag = "N";
            protocolLevel = 1;
            bufferSize = 2048;
            credit = 99;
            terminator = SecurityProvider.CarriageReturnBytes;
        }

        public string GetRemoteSsidCode() => remoteSsidCode;

        public string GetRemotePassword() => remotePassword;

        public string GetExchangeFlag() => exchangeFlag;

        public string GetHoldFlag() => holdFlag;

        public string GetSecureFlag() => secureFlag;

        public string GetSendReceiveMode() => sendReceiveMode;

        public string GetUserData() => userData;

        /// <summary>
        /// B, S and R, compared without case, give 0, 1 and 2; any other mode counts as both, 0.
        /// </summary>
        public int GetSendReceiveCode() => StringHelper.EqualsIgnoreCase(sendReceiveMode, "B") ? 0 : StringHelper.EqualsIgnoreCase(sendReceiveMode, "S") ? 1 : StringHelper.EqualsIgnoreCase(sendReceiveMode, "R") ? 2 : 0;

        public int GetBufferSize() => bufferSize;

        public int GetCredit() => credit;

        /// <summary>
        /// Example: stored level 4 gives code 2; any level outside 1, 2, 4 and 5 is reported as 3.
        /// </summary>
        public int GetProtocolLevelCode() => protocolLevel switch
        {
            1 => 0,
            2 => 1,
            4 => 2,
            5 => 3,
            _ => 3,
        };

        public bool IsSecure() => IsYes(secureFlag);

        public void SetRemoteSsidCode(string value) => remoteSsidCode = value;

        public void SetRemotePassword(string value) => remotePassword = value;

        public void SetExchangeFlag(string value) => exchangeFlag = value;

        public void SetSecureFlag(string value) => secureFlag = value;

        public void SetSendReceiveMode(string value) => sendReceiveMode = value;

        public void SetUserData(string value) => userData = value;

        public void SetSendReceiveCode(int value)
        {
            if (value == 0)
            {
                sendReceiveMode = "B";
            }
            else if (value == 2)
            {
                sendReceiveMode = "R";
            }
            else if (value == 1)
            {
                sendReceiveMode = "S";
            }
            else
            {
                sendReceiveMode = "B";
            }
        }

        public void SetBufferSize(int value) => bufferSize = value;

        public void SetCredit(int value) => credit = value;

        /// <summary>
        /// Inverse of GetProtocolLevelCode; any code outside 0 to 3 selects level 5.
        /// </summary>
        public void SetProtocolLevel(int value)
        {
            switch (value)
            {
                case 0:
                    protocolLevel = 1;
                    break;

                case 1:
                    protocolLevel = 2;
                    break;

                case 2:
                    protocolLevel = 4;
                    break;

                case 3:
                    protocolLevel = 5;
                    break;

                default:
                    protocolLevel = 5;
                    break;
            }
        }

        public void SetSecureFlagFromBool(bool value) => secureFlag = ToYesNo(value);

        private bool IsYes(string value) => StringHelper.EqualsIgnoreCase(value, "Y");

        private string ToYesNo(bool value) => value ? "Y" : "N";

        /// <summary>
        /// The secure flag only counts at protocol level 5 and above.
        /// </summary>
        public bool IsLevelFiveSecure() => protocolLevel >= 5 && IsYes(secureFlag);

        /// <summary>
        /// offset points at the command letter; the level is one digit, and int.Parse throws on a
        /// non-numeric level, buffer size or credit. The secure flag is read only from level 5, and
        /// user data always starts at 52 past the reserved characters.
        /// </summary>
        public void ReadFrom(byte[] data, int offset)
        {
            Reset();
            protocolLevel = int.Parse(StringHelper.ToText(data, offset + 1, 1));
            remoteSsidCode = StringHelper.ToText(data, offset + 2, 25).Trim();
            remotePassword = StringHelper.ToText(data, offset + 27, 8).Trim();
            bufferSize = int.Parse(StringHelper.ToText(data, offset + 35, 5));
            sendReceiveMode = StringHelper.ToText(data, offset + 40, 1).Trim();
            holdFlag = StringHelper.ToText(data, offset + 41, 1).Trim();
            exchangeFlag = StringHelper.ToText(data, offset + 42, 1).Trim();
            specialLogicFlag = StringHelper.ToText(data, offset + 43, 1).Trim();
            credit = int.Parse(StringHelper.ToText(data, offset + 44, 3));
            if (protocolLevel >= 5)
            {
                secureFlag = StringHelper.ToText(data, offset + 47, 1).Trim();
            }
            userData = StringHelper.ToText(data, offset + 52, 8).Trim();
            // Keeps the received one-byte terminator, so WriteTo writes the same byte back.
            terminator = StringHelper.CopyRange(data, offset + 60, 1);
        }

        public void WriteTo(PacketBuffer buffer)
        {
            buffer.WriteString("X");
            // The level is written unpadded; each of the levels 1 to 5 takes one character.
            buffer.WriteString(protocolLevel.ToString() ?? "");
            buffer.WriteFixedString(remoteSsidCode, 25, "Remote SSID code");
            buffer.WriteFixedString(remotePassword, 8, "Remote Password");
            buffer.WriteFixedNumber(bufferSize, 5, "Data Exchange Buffer Size");
            buffer.WriteFixedString(sendReceiveMode, 1, "Send/Receive Capabilities");
            // These three flags are written without width checks, so each must already be one
            // character to keep the later fields in place.
            buffer.WriteString(holdFlag);
            buffer.WriteString(exchangeFlag);
            buffer.WriteString(specialLogicFlag);
            buffer.WriteFixedNumber(credit, 3, "Credit");
            if (protocolLevel >= 5)
            {
                // Y is written only when the secure flag is set, the level check being already met
                // in this branch.
                buffer.WriteString(IsLevelFiveSecure() ? "Y" : "N");
                buffer.WriteFixedString("", 4, "Reserved");
            }
            else
            {
                buffer.WriteFixedString("", 5, "Reserved");
            }
            buffer.WriteFixedString(userData, 8, "User Data");
            buffer.WriteBytes(terminator);
        }

        /// <summary>
        /// AllowsSend is true for B or S and AllowsReceive for B or R, both compared without case.
        /// </summary>
        public bool AllowsSend() => StringHelper.EqualsIgnoreCase(sendReceiveMode, "B") || StringHelper.EqualsIgnoreCase(sendReceiveMode, "S");

        public bool AllowsReceive() => StringHelper.EqualsIgnoreCase(sendReceiveMode, "B") || StringHelper.EqualsIgnoreCase(sendReceiveMode, "R");
    }
}
