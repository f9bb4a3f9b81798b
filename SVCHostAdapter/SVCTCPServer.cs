/*
 * Runs the TCP front end. The constructor loads JSON settings from Brabezo.Config beside the
 * executable, initializes Dispatcher with them, and starts a listener on the configured port with
 * a background accept thread. Each accepted connection gets its own thread, which reads one frame
 * ending in byte 4, hands it to ProcessMessage, writes back any reply and closes the connection.
 * ProcessMessage answers pings by echo and passes ISL and SVC requests to Dispatcher, which runs
 * them one at a time. Stop sets stopToken, closes the listening socket to break the blocking
 * accept, and waits until the accept thread clears running.
 */
namespace SVCHostAdapter
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Net.Sockets;
    using System.Threading;
    using System.Windows.Forms;
    using System.IO;
    using System.IO.Ports;
    using AlteNor;
    using log4net;
    using Newtonsoft.Json;
    
    public class SVCTCPServer
    {
        TcpListener tcpListener;
        Thread listenThread;
        ILog logger;

        bool stopToken = false;
        /// <summary>
        /// The accept thread sets running itself and clears it in its finally block; Stop polls it
        /// to know when that thread has finished.
        /// </summary>
        bool running = false;

        public SVCTCPServer(ILog theLogger)
        {
            if (theLogger == null)
                throw new ArgumentNullException("logger");

            logger = theLogger;

            try
            {
                BrabezoServerParameters serverParams;

                string configFilePath;
                string jsonData;
                try
                {
                    // Assume the config file is in the same directory as the Windows Service .EXE module
                    configFilePath = Application.StartupPath + "\\Brabezo.Config";
    
                    logger.DebugFormat("Loading configuration from file {0}", configFilePath);

                    jsonData = System.IO.File.ReadAllText(configFilePath);

                    serverParams = JsonConvert.DeserializeObject<BrabezoServerParameters>(jsonData);
                }
                catch (Exception configEx)
                {
                    logger.FatalFormat("While Initializing SVCTCPServer - reading configuration: {0}", configEx.Message);

                    // If the config file is missing or unreadable, or its JSON cannot be
                    // deserialized, the error is logged and the constructor returns with no
                    // listener or thread started, and Dispatcher is not initialized.
                    return;
                }

                SVCMessage._SVC_HostVersion = "1.00.0";

                // Dispatcher is initialized before the listener starts, so the first request
                // already finds the configured service.
                Dispatcher.Initialize(serverParams, logger);

                // Int32.Parse throws for a non-numeric MicrosTCPPort, and the outer catch logs it.
                // By then Dispatcher is already initialized, but nothing is listening.
                int port = Int32.Parse(serverParams.MicrosTCPPort);
            
                // IPAddress.Any accepts connections on every local interface.
                tcpListener = new TcpListener(System.Net.IPAddress.Any, port);
                tcpListener.Start();
                
                listenThread = new Thread(new ThreadStart(ListenForClients));
                listenThread.Start();

                logger.InfoFormat("Listening for Micros on port {0}.", port);
            }
            catch (Exception ex)
            {
                logger.FatalFormat("While Initializing SVCTCPServer: {0}", ex.Message);

                return; 
            }
        } // constructor

        public void Stop()
        {
            // Send stop token!
            logger.Debug("Setting stop token");
            stopToken = true;
            // Closing the listener's socket makes the pending AcceptTcpClient throw a
            // SocketException, which ListenForClients swallows as its normal way out. If the
            // constructor failed before starting the listener, tcpListener is null and nothing is
            // closed.
            if (tcpListener != null)
                tcpListener.Server.Close();

            // Wait for service and it's thread to shut-down!
            while (this.running == true)
            {
                logger.Debug("Waiting for SVC listener to shut down");
                Thread.Sleep(1000);
            }
        }

        private void ListenForClients()
        {
            running = true;

            try
            {
                // stopToken is read only between connections; a blocked accept is ended by Stop
                // closing the socket.
                while (!stopToken)
                {

                    logger.Debug("Waiting for client connection...");

                    //blocks until a client has connected to the server
                    TcpClient client = this.tcpListener.AcceptTcpClient();

                    //create a thread to handle communication 
                    //with connected client
                    Thread clientThread = new Thread(new ParameterizedThreadStart(HandleClientCommunication));
                    
                    logger.Debug("Starting client thread...");
                    
                    // Client threads are not kept anywhere, so Stop does not wait for requests
                    // already being handled.
                    clientThread.Start(client);
                }

            }
            catch (SocketException)
            {

            }
            catch (Exception ex)
            {
                logger.FatalFormat("ListenForClients: {0}", ex.Message);
            }
            finally
            {
                // running is cleared in finally so Stop's wait ends however the loop exits: by the
                // token, a socket error or any other exception.
                running = false;
                this.tcpListener.Stop();
            }
        } // ListenForClients

        /// <summary>
        /// Returns the bytes to send back, or null for no reply. Null comes back when the frame is
        /// not recognized, when it parses to a type none of the branches handle, or when anything
        /// throws.
        /// </summary>
        private byte[] ProcessMessage(byte[] message, int bytesRead)
        {
            try
            {
                ISLMessageBase islMsg = null;
                byte[] responseBytes = null; 

                System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();

                logger.DebugFormat("Processing message: {0}", encoder.GetString(message, 0, bytesRead));

                // Convert bytes into ISL message object - converted bytes represent an SVC message
                islMsg = ISLMessageBase.ParseBytes(message, bytesRead);
                
                if (islMsg == null)
                {
                    logger.Debug("Message not recoginized...ignoring!"); 
                }
                else if (islMsg is ISLPingMessage)
                {
                    // The buffer can be larger than the frame, so only the first bytesRead bytes
                    // are echoed.
                    logger.Debug("Processing ping message...");
                    // Just ECHO the request back
                    responseBytes = message.Take(bytesRead).ToArray();
                }
                else if (islMsg is ISLMessage)
                {
                    logger.Debug("Dispatching ISL message...");
                    ISLMessage responseMsg = Dispatcher.DispatchRequest(islMsg as ISLMessage);

                    // Convert response message into bytes and send back to cliend
                    responseBytes = responseMsg.ToBytes();
                }
                else if (islMsg is SVCSMessage)
                {
                    logger.Debug("Dispatching SVC message...");

                    // An SVCS message wraps an SVC message: the inner message is dispatched and
                    // its reply is wrapped again with ConvertToResponse.
                    SVCSMessage svcsMsg = islMsg as SVCSMessage;

                    // Dispatch the SVC message and get a response
                    SVCMessage responseMsg = Dispatcher.DispatchRequest(svcsMsg.Message);
                    
                    // Build an SVCS response
                    SVCSMessage svcsResponse = svcsMsg.ConvertToResponse(responseMsg);

                    // Convert response message into bytes and send back to cliend
                    responseBytes = svcsResponse.ToBytes(); 
                }
                
                if (responseBytes != null)
                    logger.DebugFormat("Returning buffer: {0}", encoder.GetString(responseBytes));

                return responseBytes;
            }
            catch (Exception ex)
            {
                logger.Error("Message threw exception!", ex);
            }

            // Default return... Do not send a response to client
            logger.Debug("Returning NULL");

            return null;

        } // ProcessMessage

        private void HandleClientCommunication(object client)
        {
            TcpClient tcpClient = client as TcpClient;

            try
            {
                NetworkStream clientStream = tcpClient.GetStream(); 
               
                byte[] requestBuffer = new byte[4096];

                int bytesRead = 0;

                try
                {
                    // A frame may come in several reads: read on until its closing EOT (4) or the
                    // end of the stream, growing the buffer as it fills.
                    int read;
                    do
                    {
                        // The buffer doubles whenever it fills; for example, a first chunk of
                        // exactly 4096 bytes with no trailing 4 grows it to 8192 before the next
                        // read.
                        if (bytesRead == requestBuffer.Length)
                            Array.Resize(ref requestBuffer, requestBuffer.Length * 2);
                        read = clientStream.Read(requestBuffer, bytesRead, requestBuffer.Length - bytesRead);
                        bytesRead += read;
                    } while (read > 0 && requestBuffer[bytesRead - 1] != 4);
                }
                catch (Exception ex)
                {
                    logger.Error("Client stream threw exception reading!", ex);
                    // The exception is rethrown to the outer catch, which logs it again and closes
                    // the connection without processing anything.
                    throw ex;
                }

                // Zero bytes means the client closed the connection before sending anything, so
                // nothing is processed or written.
                if (bytesRead > 0)
                {
                    // Process the request data...
                    byte[] responseBuffer = ProcessMessage(requestBuffer, bytesRead);

                    // If necessary, send back a response
                    if (responseBuffer != null)
                    {
                        // Send back response
                        logger.Debug("Writing response to client...");
                        clientStream.Write(responseBuffer, 0, responseBuffer.Length);

                        logger.Debug("Flushing client stream...");
                        clientStream.Flush();
                    }
                    else
                    {
                        logger.Debug("Message response is NULL!");
                    }
                    
                }
            }
            catch (Exception ex)
            {
                logger.Error("Exception thrown while reading and processing message!", ex);
            }
            finally
            {
                logger.Debug("Closing client connection...");
                // Each connection carries at most one request and one reply, and it is closed here
                // on every path.
                tcpClient.Close();
            }

        } // HandleClientCommunication
    }
}
