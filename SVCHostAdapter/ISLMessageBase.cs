/*
 * Recognises an incoming frame and chooses the message type for it. ParseBytes checks the SOH and
 * EOT boundaries and takes the text before STX as the header and the text between STX and ETX as
 * the message. GetMessage then picks a ping, an FS-delimited ISLMessage or an SVCSMessage.
 */
namespace SVCHostAdapter
{
    using System.Text;

    public class ISLMessageBase
    {
        /// <summary>
        /// ASCII control codes that mark frame and field boundaries.
        /// </summary>
        protected const byte SOH = 1;

        protected const byte FS = 28;

        protected const byte STX = 2;

        protected const byte ETX = 3;

        protected const byte EOT = 4;

        public ISLMessageBase()
        {
        }

        public static ISLMessageBase ParseBytes(byte[] bytes, int count)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            string header = string.Empty;
            string message = string.Empty;
            int start = 1;
            int len = 0;

            // Returns null for a missing buffer, a count out of range, or a frame that does not
            // start with SOH and end with EOT.
            if (bytes == null || count < 1 || count > bytes.Length) return null;
            if (bytes[0] != SOH) return null;
            if (bytes[count - 1] != EOT) return null;

            for (int i = 1; i < count; i++)
            {
                if (bytes[i] == STX)
                {
                    header = encoding.GetString(bytes, start, len);

                    // STX directly followed by ETX means an empty message, answered with a ping
                    // that keeps the header.
                    if (bytes[i + 1] == ETX)
                    {
                        ISLPingMessage pingMessage = new ISLPingMessage();
                        pingMessage.Header = header;
                        return pingMessage;
                    }
                  
                    len = 0;
                    start = i + 1;
                }
                else if (bytes[i] == ETX)
                {
                    message = encoding.GetString(bytes, start, len);
                    len = 0;
                    start = i + 1;
                }
                else
                {
                    len++;
                }
            }

            return GetMessage(header, message);
        }

        public static ISLMessageBase GetMessage(string hdr, string msg)
        {
            // An empty message gives a ping without a header. A leading FS selects ISLMessage, and
            // anything else selects SVCSMessage.
            if (string.IsNullOrEmpty(msg)) return new ISLPingMessage();
            if (msg[0] == FS) return new ISLMessage(hdr, msg);
            return new SVCSMessage(hdr, msg);
        }
    }
}
