/*
 * Builds and parses the FS-delimited message form used when a frame's message part starts with FS.
 * ParseMessage splits incoming text into a two-character sequence number, a one-character
 * retransmission flag and FS-terminated fields. The first field becomes the action and the rest
 * become parameters. ConvertToResponse copies the routing fields into a new instance with a
 * suffixed action. ToBytes then frames that instance between SOH and EOT for sending.
 */
namespace SVCHostAdapter
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class ISLMessage : ISLMessageBase
    {
        /// <summary>
        /// Holds the whole header text as given, because ParseHeader does no splitting.
        /// </summary>
        private string m_target = "";

        private string m_appSeqNo = "00";

        /// <summary>
        /// A single space means no retransmission, and IsRetransmitted treats any blank value the
        /// same way.
        /// </summary>
        private string m_retranFlag = " ";
        private string m_action = "";
        private List<string> m_parameters = new List<string>();

        public string Target { get { return m_target; } }

        public string AppSeqNo
        {
            get { return m_appSeqNo; }
            set { m_appSeqNo = value; }
        }

        public string RetranFlag
        {
            get { return m_retranFlag; }
            set { m_retranFlag = value; }
        }

        public string Action
        {
            get { return m_action; }
            set { m_action = value; }
        }

        public bool IsRetransmitted
        {
            get { return !string.IsNullOrWhiteSpace(m_retranFlag); }
        }

        public List<string> Parameters
        {
            get { return m_parameters; }
        }

        public ISLMessage(string hdr)
        {
            ParseHeader(hdr);
        }

        public ISLMessage(string hdr, string msg)
        {
            ParseHeader(hdr);
            ParseMessage(msg);
        }

        private void ParseHeader(string hdr)
        {
            m_target = hdr;
        }

        /// <summary>
        /// Expects msg[0] to be the FS that GetMessage checked. A message shorter than four
        /// characters leaves the defaults in place.
        /// </summary>
        private void ParseMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return;
            if (msg.Length < 4) return;

            // Characters 1-2 are the sequence number and character 3 is the flag, so text starting
            // FS, "07", "R" gives AppSeqNo "07" and RetranFlag "R".
            m_appSeqNo = msg.Substring(1, 2);
            m_retranFlag = msg.Substring(3, 1);

            int start = 4;
            int len = 0;
            int count = 0;
            // Each FS closes one field: FS "01" " " "ACT" FS "P1" FS gives action "ACT" and the
            // single parameter "P1". Two adjacent FS add an empty field, and text after the last
            // FS is never stored.
            for (int i = 4; i < msg.Length; i++)
            {
                if (msg[i] == FS)
                {
                    // it's that easy
                    if (count == 0)
                        m_action = msg.Substring(start, len);
                    else
                        m_parameters.Add(msg.Substring(start, len));

                    count++;
                    len = 0;

                    // setting the start position for the next substring.
                    start = i + 1;
                }
                else
                {
                    len++;
                }
            }
        }

        /// <summary>
        /// Keeps the target, sequence number and flag so the reply matches the request. An action
        /// "ACT" with code "00" becomes "ACT-00", and a non-empty msg becomes the only parameter.
        /// </summary>
        public ISLMessage ConvertToResponse(string code, string msg)
        {
            var resp = new ISLMessage(this.Target);
            resp.AppSeqNo = this.AppSeqNo;
            resp.RetranFlag = this.RetranFlag;
            resp.Action = this.Action + '-' + code;
            if (!string.IsNullOrEmpty(msg)) resp.Parameters.Add(msg);
            return resp;
        }

        public byte[] ToBytes()
        {
            // Sizes the buffer for every field plus the framing bytes. Blank fields are skipped
            // when writing, so fewer bytes may be used, which is why the result is copied into a
            // pos-sized array at the end.
            int bufferLen = 9 + Encoding.ASCII.GetByteCount(m_target)
                + Encoding.ASCII.GetByteCount(m_appSeqNo ?? string.Empty)
                + Encoding.ASCII.GetByteCount(m_retranFlag ?? string.Empty)
                + Encoding.ASCII.GetByteCount(m_action ?? string.Empty) + 1;
            for (int i = 0; i < m_parameters.Count; i++)
                bufferLen += Encoding.ASCII.GetByteCount(m_parameters[i]) + 1;
            byte[] buffer = new byte[bufferLen];

            int pos = 0;
            buffer[pos] = SOH; pos++;

            byte[] tmp = Encoding.ASCII.GetBytes(m_target);
            Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
            pos += tmp.Length;

            buffer[pos] = STX; pos++;
            buffer[pos] = FS; pos++;

            if (!string.IsNullOrWhiteSpace(m_appSeqNo))
            {
                tmp = Encoding.ASCII.GetBytes(m_appSeqNo);
                Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
                pos += tmp.Length;
            }

            if (!string.IsNullOrWhiteSpace(m_retranFlag))
            {
                tmp = Encoding.ASCII.GetBytes(m_retranFlag);
                Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
                pos += tmp.Length;
            }
            else
            {
                // Writes a space for a blank flag so the flag position is always filled.
                tmp = Encoding.ASCII.GetBytes(" ");
                Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
                pos += tmp.Length;
            }

            // A blank action is left out together with its FS.
            if (!string.IsNullOrWhiteSpace(m_action))
            {
                tmp = Encoding.ASCII.GetBytes(m_action);
                Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
                pos += tmp.Length;

                buffer[pos] = FS; pos++;
            }

            for (int i = 0; i < m_parameters.Count; i++)
            {
                tmp = Encoding.ASCII.GetBytes(m_parameters[i]);
                Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
                pos += tmp.Length;

                buffer[pos] = FS;
                pos++;
            }

            // Writes these three letters as text before the ETX byte. ParseMessage drops text
            // after the last FS, so this text is not read back as a parameter.
            tmp = Encoding.ASCII.GetBytes("EOT");
            Buffer.BlockCopy(tmp, 0, buffer, pos, tmp.Length);
            pos += tmp.Length;

            buffer[pos] = ETX; pos++;
            buffer[pos] = EOT; pos++;

            byte[] returnBuffer = new byte[pos];
            for (int i = 0; i < returnBuffer.Length; i++)
                returnBuffer[i] = buffer[i];

            return returnBuffer;
        }
    }
}
