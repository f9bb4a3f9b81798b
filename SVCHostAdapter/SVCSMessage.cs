/*
 * Carries an SVCMessage payload routed between an originator and a target. The header is split
 * into originator and target, and the payload is passed to SVCMessage.Deserialize. ToBytes
 * serializes the payload back and frames it as SOH, originator, FS, target, STX, payload, ETX,
 * EOT. ConvertToResponse keeps both routing names in the same order around a new payload.
 */
namespace SVCHostAdapter
{
    using System;
    using System.Text;

    public class SVCSMessage : ISLMessageBase
    {
        private string m_originator;
        private string m_target = "";

        private SVCMessage m_message;

        public string Originator { get { return m_originator; } set { m_originator = value; } }

        public string Target { get { return m_target; } set { m_target = value; } }

        /// <summary>
        /// Joins originator and target with a space and then turns every space into FS, so a space
        /// inside either name also becomes FS.
        /// </summary>
        public string Header
        {
            get
            {
                string header = string.Format("{0} {1}", m_originator, m_target);
                header = header.Replace(' ', Convert.ToChar(FS));
                return header;
            }
        }

        public SVCMessage Message { get { return m_message; } set { m_message = value; } }

        public SVCSMessage()
        {
        }

        public SVCSMessage(string hdr)
        {
            ParseHeader(hdr);
        }

        public SVCSMessage(string hdr, string msg)
        {
            ParseHeader(hdr);
            ParseMessage(msg);
        }

        /// <summary>
        /// The header is originator, FS, target. Fields after the second are ignored, and a header
        /// with no FS sets only the originator, leaving the target empty.
        /// </summary>
        private void ParseHeader(string hdr)
        {
            string[] split = hdr.Split(Convert.ToChar(FS));
            if (split.Length > 0) m_originator = split[0];
            if (split.Length > 1) m_target = split[1];
        }

        private void ParseMessage(string msg)
        {
            m_message = SVCMessage.Deserialize(msg);
        }

        /// <summary>
        /// Originator and target are copied unchanged, not swapped.
        /// </summary>
        public SVCSMessage ConvertToResponse(SVCMessage msg)
        {
            SVCSMessage resp = new SVCSMessage();
            resp.Originator = this.Originator;
            resp.Target = this.Target;
            resp.Message = msg;
            return resp;
        }

        public byte[] ToBytes()
        {
            string svcMessage = SVCMessage.Serialize(m_message);

            // Counts five framing bytes plus one byte per character, which matches the ASCII bytes
            // copied for plain ASCII text.
            int len = 5 + m_originator.Length + m_target.Length + svcMessage.Length;
            byte[] buffer = new byte[len];
          
            int pos = 0;
            buffer[pos++] = SOH;

            byte[] tmp = Encoding.ASCII.GetBytes(m_originator);
            Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
            pos += tmp.Length;

            buffer[pos++] = FS;

            tmp = Encoding.ASCII.GetBytes(m_target);
            Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
            pos += tmp.Length;

            buffer[pos++] = STX;

            tmp = Encoding.ASCII.GetBytes(svcMessage);
            Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
            pos += tmp.Length;

            buffer[pos++] = ETX;
            buffer[pos++] = EOT;

            return buffer;
        }
    }
}
