/*
 * Builds request frames, passes them through a freshly initialized Dispatcher and parses the
 * replies back into SVCMessage objects for the tests. Send chains SvcBody, Frame, Dispatch and
 * Reply under the usual two-part POS1/BRABEZO header.
 */
using System.Text;
using AlteNor;
using log4net;
using SVCHostAdapter;
using Xunit;

// Dispatcher and the library stand-in keep their state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Frames in and out of Dispatcher, joined as SVCTCPServer.ProcessMessage joins them.
    public static class Frames
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(Frames));

        public static BrabezoServerParameters Settings(string clientID, string pin)
        {
            // Each item id carries a one-letter item type before its number, which replies split
            // apart, M5001 into M and 5001.
            return new BrabezoServerParameters { HostURL = "localhost", HostPort = "8443", ClientID = clientID,
                ClientPIN = pin, MicrosFundGCId = "M5001", MicrosRedeemGCId = "T501",
                MicrosIssuePtsId = "M5002", MicrosRedeemPtsId = "T502" };
        }

        public static byte[] Frame(string header, string body)
        {
            return Encoding.ASCII.GetBytes("\x01" + header + "\x02" + body + "\x03\x04");
        }

        public static string SvcBody(string code, string card, string fields)
        {
            return "<SVCMessage hostName=\"POS1\" sequence=\"01\" timeout=\"30\"><RequestCode>" + code
                + "</RequestCode>" + fields + "<SVAN>" + card + "</SVAN></SVCMessage>";
        }

        public static byte[] Dispatch(byte[] frame)
        {
            // Dispatcher is initialized before every frame, so each dispatch runs with client POS1
            // and PIN 1234.
            Dispatcher.Initialize(Settings("POS1", "1234"), Log);
            ISLMessageBase request = ISLMessageBase.ParseBytes(frame, frame.Length);
            // ISL requests get an ISL reply directly. For SVCS frames, the inner SVCMessage is
            // dispatched and ConvertToResponse wraps the answer back under the request's header.
            if (request is ISLMessage)
                return Dispatcher.DispatchRequest((ISLMessage)request).ToBytes();
            SVCSMessage svcs = (SVCSMessage)request;
            return svcs.ConvertToResponse(Dispatcher.DispatchRequest(svcs.Message)).ToBytes();
        }

        public static SVCMessage Reply(byte[] bytes)
        {
            return ((SVCSMessage)ISLMessageBase.ParseBytes(bytes, bytes.Length)).Message;
        }

        public static SVCMessage Send(string code, string card, string fields = "")
        {
            return Reply(Dispatch(Frame("POS1\x1c" + "BRABEZO", SvcBody(code, card, fields))));
        }
    }
}
