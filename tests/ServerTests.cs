/*
 * Runs a real SVCTCPServer on port 5561 and talks to it over loopback TCP. The tests send a
 * funding request, start a second server on the busy port, split a frame over two writes, check
 * the ping echo and stop the server. xUnit builds a new instance per test, so the constructor
 * writes the config JSON and creates a server each time, and Dispose deletes the file. Every test
 * stops its server so the next one can bind the port.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using SVCHostAdapter;
using Xunit;
using static Tests.Frames;

namespace Tests
{
    // Starts SVCTCPServer as MainForm does, with Brabezo.Config at the very path it reads.
    public class ServerTests : IDisposable
    {
        private const int Port = 5561;
        private readonly string configPath = Application.StartupPath + "\\Brabezo.Config";
        private readonly SVCTCPServer server;

        public ServerTests()
        {
            var settings = Settings("POS1", "1234");
            settings.MicrosTCPPort = Port.ToString();
            File.WriteAllText(configPath, JsonConvert.SerializeObject(settings));
            server = new SVCTCPServer(Log);
        }

        public void Dispose()
        {
            File.Delete(configPath);
        }

        private static byte[] Exchange(byte[] frame, int split = 0)
        {
            TcpClient client = null;
            // Connecting retries every 100 ms while the server comes up. The filter lets the 51st
            // failure through, so the wait is about five seconds at most.
            for (int tries = 0; client == null; tries++)
            {
                try { client = new TcpClient("127.0.0.1", Port); }
                catch (SocketException) when (tries < 50) { System.Threading.Thread.Sleep(100); }
            }
            using (client)
            using (var reply = new MemoryStream())
            {
                // With split set, the first bytes go out alone, and the 200 ms pause makes the
                // frame arrive in two parts.
                if (split > 0) { client.GetStream().Write(frame, 0, split); System.Threading.Thread.Sleep(200); }
                client.GetStream().Write(frame, split, frame.Length - split);
                // Reads until the server closes the connection, so each exchange holds one reply.
                client.GetStream().CopyTo(reply);
                return reply.ToArray();
            }
        }

        [Fact]
        public void Start_ListensOnTheConfiguredPortAndAnswers()
        {
            try
            {
                SVCMessage reply = Reply(Exchange(Frame("POS1\x1c" + "BRABEZO", SvcBody("SV_ISSUE", "6000001", "<Amount>25.00</Amount>"))));

                Assert.Equal("A", reply.ResponseCode.Code);
                Assert.Equal(25.0, reply.AccountBalance);

                // A second server on the busy port fails in its constructor, not in a thread of its own
                var memory = new log4net.Appender.MemoryAppender();
                log4net.Config.BasicConfigurator.Configure(log4net.LogManager.CreateRepository("busy"), memory);
                new SVCTCPServer(log4net.LogManager.GetLogger("busy", "busy")).Stop();
                Assert.DoesNotContain(memory.GetEvents(), e => e.RenderedMessage.StartsWith("Listening"));

                // A frame past 4096 bytes that comes in two parts is read whole
                byte[] big = Frame("POS1\x1c" + "BRABEZO", SvcBody("SV_BALANCE_INQUIRY", "6000001", "<TraceID>" + new string('7', 5000) + "</TraceID>"));
                Assert.Equal(25.0, Reply(Exchange(big, 2000)).AccountBalance);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void Stop_FreesThePort()
        {
            // One exchange first shows that the server was up before Stop.
            Exchange(Frame("HDR", ""));
            server.Stop();

            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", Port));
            // Binding the same port again checks that Stop released the listening socket.
            var listener = new TcpListener(System.Net.IPAddress.Any, Port);
            listener.Start();
            listener.Stop();
        }

        [Fact]
        public void Ping_IsEchoedByteForByte()
        {
            try
            {
                byte[] ping = Frame("HDR", "");

                Assert.Equal(ping, Exchange(ping));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
