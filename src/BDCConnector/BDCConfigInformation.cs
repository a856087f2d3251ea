/*
 * Adapts an AccessController's settings and output channels to the AdapterConfigInformation base.
 * The constructor copies the controller's current configuration through the base setters. From
 * then on, errors, log text and output lines go to that same controller, so it must be non-null
 * for Error and PutOutputString.
 */
using IdentityManager;
using DataAccess;

namespace BDCConnector {
    internal sealed class BDCConfigInformation : AdapterConfigInformation {
        private AccessController currentAdapter;
        public BDCConfigInformation(AccessController ad, object o)
            : base(null, o) {
            currentAdapter = ad;
            SetMaxEntriesToReturn(currentAdapter.GetMaxEntriesToReturn());
            SetChangeLog(currentAdapter.GetUseChangeLog());
            SetConfigFileLocation(currentAdapter.GetConfigFileLocation());
            SetFullListing(currentAdapter.GetFullListing());
            // Only whether the controller has a full-search configuration carries over; a fresh
            // Config is created rather than the controller's one being shared.
            if (currentAdapter.fullSearch == null) {
                fullSearch = null;
            } else {
                fullSearch = new Config();
            }
            SetSearchOperator(currentAdapter.GetSearchOperator());
            SetUiCultureName(currentAdapter.GetUiCultureName());
            SetPollingInterval(currentAdapter.GetPollingInterval());
            Log("GuiAvailable=" + currentAdapter.GetValue("GuiAvailable"));
        }

        public override void Error(string message) {
            currentAdapter.Error(message);
        }

        public override void Error(byte[] bytes, string dirName, string dirId, string moreInfo, bool[] displayTabs) {
            currentAdapter.Error(bytes, dirName, dirId, moreInfo, displayTabs);
        }

        public override void OutputLogMessage(int outMode) {
            // Log output is written only when the controller acts as a proxy; with no controller
            // or a non-proxy one nothing happens.
            if (currentAdapter != null && currentAdapter.AmProxy() == true) {
                string builder = "\r\n==============================================================\r\n";
                byte[] strToBytes = IdmConvert.StrToBytes(builder);
                // Mode 0 writes the separator as text and mode 1 as bytes, each only if that
                // stream already holds data; any other mode writes nothing.
                if (outMode == 0 && currentAdapter.GetOutputStreamSize() > 0) {
                    currentAdapter.OutputMessageLog(builder);
                    return;
                }
                if (outMode == 1 && currentAdapter.GetOutputByteMTStreamSize() > 0) {
                    currentAdapter.AppendOutputByteMTStreamContents(strToBytes, strToBytes.Length);
                }
            }
        }

        public override void ClearLogMessage(int outMode) {
            if (currentAdapter != null && currentAdapter.AmProxy() == true) {
                // Mode 0 flushes the accumulated log as text; every other mode, not just 1, sends
                // it as bytes.
                if (outMode == 0) {
                    currentAdapter.OutputMessageLog(GetMessageLog());
                    return;
                }
                currentAdapter.AppendOutputByteMTStreamContents(GetMessageLogBytes(), GetMessageLogBytes().Length);
            }
        }

        /// <summary>
        /// The message ID and format are ignored; the value goes into the controller's output
        /// buffer followed by the web line break.
        /// </summary>
        public override void PutOutputString(int messageID, string value2, string fmt) {
            currentAdapter.outputBuffer.Append(value2);
            currentAdapter.outputBuffer.Append(IdentityManager.IdentityManager.WEB_NEW_LINE);
        }

        protected internal override void LoadAll() {
            // Url and login are saved before the base reload and restored afterwards, so values
            // loaded by base.LoadAll never replace them.
            string url = connection.GetUrl();
            string login = connection.GetLogin();
            base.LoadAll();
            connection.SetUrl(url);
            connection.SetLogin(login);
        }
    }
}
