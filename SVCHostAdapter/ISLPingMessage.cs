/*
 * Stands for a frame with no message part, carrying only its header text.
 */
namespace SVCHostAdapter
{
    public class ISLPingMessage : ISLMessageBase
    {
        private string m_header;

        public string Header { get => m_header; set => m_header = value; }

        public ISLPingMessage()
        {

        }
    }
}
