/*
 * Holds the settings for connecting to a server and to Micros as plain strings that callers assign
 * after construction. Nothing here validates, parses or converts the values; the only fixed value
 * is the management system code.
 */
namespace AlteNor
{
    public class BrabezoServerParameters
    {
        /// <summary>
        /// The port is kept as a string with no range or numeric check, so any parsing is left to
        /// whoever reads it.
        /// </summary>
        private string _hostPort;
        public string HostPort
        {
            get { return _hostPort; }
            set { _hostPort = value; }
        }
        private string _hostURL;
        public string HostURL
        {
            get { return _hostURL; }
            set { _hostURL = value; }
        }
        private string _clientID;
        public string ClientID
        {
            get { return _clientID; }
            set { _clientID = value; }
        }
        /// <summary>
        /// This property has no setter and no backing field, so every instance reports
        /// Micros_3700_POS whatever else is set.
        /// </summary>
        public AkrWinLibCLR.ManagementSystemCodes MgmtSystemCode
        {
            get { return AkrWinLibCLR.ManagementSystemCodes.Micros_3700_POS; }
        }
        private string _clientPIN;
        public string ClientPIN
        {
            get { return _clientPIN; }
            set { _clientPIN = value; }
        }

        private string _microsTCPPort;
        public string MicrosTCPPort
        {
            get { return _microsTCPPort; }
            set { _microsTCPPort = value; }
        }
        /// <summary>
        /// This property and the three Micros Id properties after it are separate strings with no
        /// defaults.
        /// </summary>
        private string _microsFundGCId;
        public string MicrosFundGCId
        {
            get { return _microsFundGCId; }
            set { _microsFundGCId = value; }
        }
        private string _microsRedeemGCId;
        public string MicrosRedeemGCId
        {
            get { return _microsRedeemGCId; }
            set { _microsRedeemGCId = value; }
        }
        private string _microsIssuePtsId;
        public string MicrosIssuePtsId
        {
            get { return _microsIssuePtsId; }
            set { _microsIssuePtsId = value; }
        }
        private string _microsRedeemPtsId;
        public string MicrosRedeemPtsId
        {
            get { return _microsRedeemPtsId; }
            set { _microsRedeemPtsId = value; }
        }

        /// <summary>
        /// The empty constructor leaves every string property null until it is assigned, so readers
        /// must set or null-check them.
        /// </summary>
        public BrabezoServerParameters()
        {
        }
    }
}
