/**********************************************************
 * Start of the sync server:  MIROLIX.exe [port]
 * Listens on the port (4405 by default, the one that
 * MIROLIX_LiveDataSet connects to), gives every accepted
 * client its own TPC_MsgHandler and runs until Ctrl+C.
 **********************************************************/
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

using MIROLIX.Helpers;
using MIROLIX.Net;
using MIROLIX.TracerPlus.IO;

namespace MIROLIX
{
    public class MIROLIX_SyncServer
    {
        public const int INT_DEFAULT_PORT = 4405;

        private static ManualResetEvent m_pStopRequested = new ManualResetEvent(false);
        private MIROLIX_SocketServer m_pSocketServer = null;

        /// <summary>
        /// Gives every client that the socket server accepts its own message handler.
        /// </summary>
        public MIROLIX_SyncServer(MIROLIX_SocketServer pSocketServer)
        {
            m_pSocketServer = pSocketServer;
            m_pSocketServer.ClientConnectionAccepted += new SocketClientConnectionAccepted(this._handleClientConnectionAccepted);
        }

        public MIROLIX_SocketServer SocketServer
        {
            get { return m_pSocketServer; }
        }

        public static int Main(string[] args)
        {
            int nPort = INT_DEFAULT_PORT;
            if ((args.Length > 0) && !Int32.TryParse(args[0], out nPort))
            {
                Console.Error.WriteLine("Usage: MIROLIX.exe [port]");
                return 1;
            }

            // The event logger writes to every trace listener, so its lines show on the console too.
            Trace.Listeners.Add(new ConsoleTraceListener());
            MIROLIX_EventLogger pEventLogger = new MIROLIX_EventLogger();

            MIROLIX_SocketServer pSocketServer = new MIROLIX_SocketServer(false);
            pSocketServer.EventLogger = pEventLogger;
            pSocketServer.ListenPort = nPort;
            new MIROLIX_SyncServer(pSocketServer);
            if (!pSocketServer.startServer())
            {
                return 1;
            }
            pEventLogger.logMessage("Sync server " + pSocketServer.ServerVersion + " listening on port " + nPort + "; Ctrl+C stops it.", eMIROLIX_SSLoggingLevel.Normal);

            Console.CancelKeyPress += new ConsoleCancelEventHandler(_handleCancelKeyPress);
            m_pStopRequested.WaitOne();

            pSocketServer.stopServer();
            pEventLogger.logMessage("Sync server stopped.", eMIROLIX_SSLoggingLevel.Normal);
            return 0;
        }

        private void _handleClientConnectionAccepted(object sender, TcpClient pNewClient)
        {
            new TPC_MsgHandler(m_pSocketServer, pNewClient);
            m_pSocketServer.EventLogger.logMessage("Client connected: " + pNewClient.Client.RemoteEndPoint, eMIROLIX_SSLoggingLevel.Normal);
        }

        private static void _handleCancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            e.Cancel = true;
            m_pStopRequested.Set();
        }
    }
}
