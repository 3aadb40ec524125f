/**********************************************************
 * Provides a basic socket server functionality.
 **********************************************************/
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;

using MIROLIX.Helpers;
using MIROLIX.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;

namespace MIROLIX.Net
{
    /// <summary>
    /// Accepts TCP clients on a background listener thread and reads each client on its own
    /// background thread, handing every raw read to ClientDataReceived handlers. The listener and
    /// all reader threads report through the Fire methods at the same time, so the counters in
    /// ServerStatus are updated under a lock on that object.
    /// </summary>
    public class MIROLIX_SocketServer : INotifyPropertyChanged
    {
        /// <summary>
        /// Copied into a server's read timeout when the server is constructed, so changing it
        /// affects only servers created afterwards.
        /// </summary>
        public static int INT_DEFAULT_READ_TIMEOUT_SECS = 30;
        public static int INT_DEFAULT_HEARTBEAT_INTERVAL_SECS = 10;
    
        private bool m_bAutoRestartOnSettingsChange = false;
        /// <summary>
        /// IPAddress.Any listens on every local interface.
        /// </summary>
        private System.Net.IPAddress m_pListenIPAddress = IPAddress.Any;
        private int m_nCommReadTimeout = INT_DEFAULT_READ_TIMEOUT_SECS;
        private TcpListener m_pTCPListener = null;
        private Thread m_pListenThread = null;
        /// <summary>
        /// Set by stopServer to end the listener loop; the loop clears it again when it exits.
        /// </summary>
        private bool m_bTerminateListenerThread = false;
        private BindingList<IPAddress> m_pAvailableAddresses = null;
        /// <summary>
        /// Port 0 lets the operating system pick a free port when the listener starts.
        /// </summary>
        private int m_nListenPort = 0;
        private MIROLIX_EventLogger m_pEventLogger = null;
        private MIROLIX_SocketServerStatus m_pServerStatus = null;
        private bool m_bServerPaused = false;
        private List<MIROLIX_Device_IP> m_aDevices = new List<MIROLIX_Device_IP>();
        private List<MIROLIX_SyncProcess> m_aSyncProcesses = new List<MIROLIX_SyncProcess>();

      #region Events

        public event PropertyChangedEventHandler PropertyChanged;
    
        public event SocketServerStarted SocketServerStarted;
        public event SocketServerStopped SocketServerStopped;

        public event SocketClientConnectionAccepted ClientConnectionAccepted;
        public event SocketClientDataReceived ClientDataReceived;
        public event SocketClientDataSent ClientDataSent;
        public event SocketClientConnectionClosed ClientConnectionClosed;
    
        /// <summary>
        /// Raised synchronously on the setter's thread. A change to the listen address or port can
        /// therefore restart the server inside the setter, through _handlePropertyChanged.
        /// </summary>
        public void FirePropertyChanged(string sPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }

        public void FireServerStarted()
        {
            if (SocketServerStarted != null)
            {
                SocketServerStarted(this);
            }
        }

        public void FireServerStopped()
        {
            if (SocketServerStopped != null)
            {
                SocketServerStopped(this);
            }
        }

        /// <summary>
        /// Called from the listener thread with a null sender. The count rises here and falls in
        /// FireClientClosed, and the lock keeps the increment from racing with reader threads that
        /// close at the same moment.
        /// </summary>
        public void FireClientAccepted(object pTPClient, TcpClient pNewClient)
        {
            lock (this.ServerStatus)
            {
                this.ServerStatus.ClientCount++;
            }
            if (ClientConnectionAccepted != null)
            {
                ClientConnectionAccepted(pTPClient, pNewClient);
            }
        }

        /// <summary>
        /// Runs on the client's reader thread. BytesIn grows by nDataLen, not by the buffer size,
        /// so a 10-byte read in a 4096-byte buffer adds 10.
        /// </summary>
        public void FireClientDataReceived(TcpClient pNewClient, byte[] pIncomingData, int nDataLen)
        {
            lock (this.ServerStatus)
            {
                this.ServerStatus.BytesIn += nDataLen;
            }
            if (ClientDataReceived != null)
            {
                ClientDataReceived(this, pNewClient, pIncomingData, nDataLen);
            }
        }

        /// <summary>
        /// Does no sending itself. It only adds nDataLen to BytesOut and notifies handlers, so
        /// callers invoke it after writing to the client.
        /// </summary>
        public void FireClientDataSent(TcpClient pNewClient, byte[] pOutgoingData, int nDataLen)
        {
            lock (this.ServerStatus)
            {
                this.ServerStatus.BytesOut += nDataLen;
            }
            if (ClientDataSent != null)
            {
                ClientDataSent(this, pNewClient, pOutgoingData, nDataLen);
            }
        }

        /// <summary>
        /// Paired with FireClientAccepted. Each reader thread calls it once, after its loop ends
        /// and the client is closed.
        /// </summary>
        public void FireClientClosed(object Sender, TcpClient pClosingClient)
        {
            lock (this.ServerStatus)
            {
                this.ServerStatus.ClientCount--;
            }
            if (ClientConnectionClosed != null)
            {
                ClientConnectionClosed(Sender, pClosingClient);
            }
        }


      #endregion

      #region Properties

        public bool AutoRestartOnSettingsChange
        {
            get { return m_bAutoRestartOnSettingsChange; }
            set
            {
                if (value != m_bAutoRestartOnSettingsChange)
                {
                    m_bAutoRestartOnSettingsChange = value;
                    FirePropertyChanged("AutoRestartOnSettingsChange");
                }
            }
        }
    
        public int CommReadTimeout
        {
            get { return m_nCommReadTimeout; }
            set
            {
                if (value != m_nCommReadTimeout)
                {
                    m_nCommReadTimeout = value;
                    FirePropertyChanged("CommReadTimeout");
                }
            }
        }

        /// <summary>
        /// GetEntryAssembly can return null, for example when there is no managed entry point. The
        /// exception that follows is turned into "--".
        /// </summary>
        public string ServerVersion
        {
            get 
            {
			    string sVer = "--";
                try
                {
				    sVer = Assembly.GetEntryAssembly().GetName().Version.ToString(); 
			    }
			    catch (Exception)
			    {
				    sVer = "--";
			    }


                return sVer;
            }
        }

        /// <summary>
        /// Created on first read, so logging always has a target even when no logger was assigned.
        /// </summary>
        public MIROLIX_EventLogger EventLogger
        {
            get 
            {
                if (m_pEventLogger == null)
                {
                    m_pEventLogger = new MIROLIX_EventLogger();
                }

                return m_pEventLogger; 
            }
            set { m_pEventLogger = value; }
        }

        public MIROLIX_SocketServerStatus ServerStatus
        {
            get 
            {
                if (m_pServerStatus == null)
                {
                    m_pServerStatus = new MIROLIX_SocketServerStatus();
                }

                return m_pServerStatus; 
            } 
        }
        
        /// <summary>
        /// The devices that have logged in to this server.
        /// </summary>
        public List<MIROLIX_Device_IP> Devices
        {
            get { return m_aDevices; }
        }

        /// <summary>
        /// The sync processes that live data is merged through, found by ProcessID.
        /// </summary>
        public List<MIROLIX_SyncProcess> SyncProcesses
        {
            get { return m_aSyncProcesses; }
        }

        public IPAddress ListenIPAddress
        {
            get { return m_pListenIPAddress; }
            set 
            {
                if (value != m_pListenIPAddress)
                {
                    m_pListenIPAddress = value;
                    FirePropertyChanged("ListenIPAddress");
                }
            }
        }

        public int ListenPort
        {
            get { return m_nListenPort; }
            set 
            {
                if (value != m_nListenPort)
                {
                    m_nListenPort = value;
                    FirePropertyChanged("ListenPort");
                }
            }
        }

        /// <summary>
        /// When no listener exists, the getter builds one for the current address and port. Reading
        /// it after stopServer therefore yields a new, unstarted listener.
        /// </summary>
        public TcpListener TCPListener
        {
            get 
            {
                if (m_pTCPListener == null)
                {
                    m_pTCPListener = new TcpListener(this.ListenIPAddress, this.ListenPort);
                }

                return m_pTCPListener; 
            }
            set 
            {
                if (value != m_pTCPListener)
                {
                    m_pTCPListener = value;
                    // Raising this name never triggers a restart, since _handlePropertyChanged
                    // reacts only to the address and the port.
                    FirePropertyChanged("TCPListener");
                }
            }
        }

        /// <summary>
        /// A thread can be started only once. stopServer sets this to null, so the next read
        /// creates a fresh, unstarted thread that runs _listenForClients.
        /// </summary>
        protected Thread ListenThread
        {
            get 
            {
                if (m_pListenThread == null)
                {
                    m_pListenThread = new Thread(this._listenForClients); 
                    // Background, so the listener never keeps the process alive on exit.
                    m_pListenThread.IsBackground = true;
                }
                return m_pListenThread; 
            }
            set
            {
                if (value != m_pListenThread)
                {
                    m_pListenThread = value;
                }
            }
        }

        public bool TerminateListenerThread
        {
            get { return m_bTerminateListenerThread; }
            set { m_bTerminateListenerThread = value; }
        }

        public bool ServerPaused
        {
            get { return m_bServerPaused; }
            set
            {
                if (value != m_bServerPaused)
                {
                    m_bServerPaused = value;
                    FirePropertyChanged("ServerPaused");
                }
            }
        }

      #endregion


      #region Constructors/Destructors

        /// <summary>
        /// Each handler is removed before it is added, so each one is attached exactly once. With
        /// bAutoStart the server starts through restartServer, whose stop step first runs on a
        /// server that was never started.
        /// </summary>
        public MIROLIX_SocketServer(bool bAutoStart)
        {
            this.PropertyChanged -= this._handlePropertyChanged;  
            this.PropertyChanged += this._handlePropertyChanged;

            //**Debug:
            this.ClientDataReceived -= new SocketClientDataReceived(this._handle_ClientDataReceived_Debug);
            // The debug handler logs every received read as UTF-8 text at Debug level.
            this.ClientDataReceived += new SocketClientDataReceived(this._handle_ClientDataReceived_Debug);
      
            if (bAutoStart)
            {
                // Exceptions are logged, not thrown. A bind failure here therefore leaves the new
                // server Stopped, because the stop step has already set that state, and no error
                // reaches the caller.
                this.restartServer();
            }
        }
        
      #endregion


      #region Public Methods
        
        /// <summary>
        /// Returns false, with the exception logged, when the listener cannot bind or the thread
        /// cannot start.
        /// </summary>
        public bool startServer()
        {
            bool bRV = true;
            try
            {
                // A thread that is still running means the server is up. A second start then
                // becomes a full stop and start, instead of calling Start twice on one thread.
                if (this.ListenThread.IsAlive)
                {
                    bRV = this.restartServer();
                    return bRV;
                }

                // A fresh listener is created on every start because a stopped TcpListener is not
                // reused here and the address or port may have changed. It is started here, so a
                // bind failure such as a port in use makes startServer report failure.
                this.TCPListener = new TcpListener(this.ListenIPAddress, this.ListenPort);
                this.TCPListener.Start();

                this.TerminateListenerThread = false;
                if (this.ListenThread != null)
                {
                    // The loop starts only after the listener has started, so its first Pending
                    // call has a started listener.
                    this.ListenThread.Start();
                }

                this.ServerPaused = false;
                this.ServerStatus.ServerState = eMIROLIX_ServerState.Running;
                // Local time, reset on every successful start or restart.
                this.ServerStatus.RunningSince = DateTime.Now;
                this.FireServerStarted();

            }
            catch (Exception pSSException)
            {
                bRV = false;
                this.EventLogger.logException(pSSException);
            }
            
            return bRV;
        }
        
        public bool pauseServer()
        {
            // Only the flag and the reported state change; the listener and client threads keep
            // running.
            this.ServerPaused = true;
            this.ServerStatus.ServerState = eMIROLIX_ServerState.Paused;
            return true;
        }
        
        /// <summary>
        /// Returns false and logs on failure. On a server that never started, the join is skipped
        /// and the getter's freshly built listener is simply stopped.
        /// </summary>
        public virtual bool stopServer()
        {
            bool bRV = true;
            try
            {
                if (this.ListenThread != null)
                {
                    this.TerminateListenerThread = true;
                }
                // Waits for the listener loop to see the flag, so it never polls the listener
                // that is stopped below.
                if ((m_pListenThread != null) && m_pListenThread.IsAlive)
                {
                    m_pListenThread.Join();
                }
            
                if (this.TCPListener.Server.Connected)
                {
                    this.TCPListener.Server.Shutdown(SocketShutdown.Both);
                    this.TCPListener.Server.Disconnect(false);
                    this.TCPListener.Server.Close();
                }

                // Stop releases the port, so a later start can bind it again.
                this.TCPListener.Stop();
                this.TCPListener = null;
                // Clearing the thread makes the next start run on a new thread; startServer
                // replaces the listener in any case.
                this.ListenThread = null;

                this.ServerStatus.ServerState = eMIROLIX_ServerState.Stopped;
                this.FireServerStopped();
            }
            catch (Exception pSSException)
            {
                bRV = false;
                this.EventLogger.logException(pSSException);
            }
            
            return bRV;
        }

        /// <summary>
        /// Stop always runs first, and start runs only if stop succeeded. Either failure logs a
        /// generic error on top of the exception already logged inside stop or start.
        /// </summary>
        public bool restartServer()
        {
            bool bRV = true;
            try
            {
                bRV = this.stopServer();
                if (bRV)
                {
                    bRV = this.startServer();
                }
                if (!bRV)
                {
                    this.EventLogger.logMessage("Unknown error during MIROLIX_SocketServer.restartServer", eMIROLIX_SSLoggingLevel.Error);
                }
            }
            catch (Exception pSSException)
            {
                bRV = false;
                this.EventLogger.logException(pSSException);
            }
            
            return bRV;
        }
        
        public bool disconnectClient(TcpClient pClientToDisconnect)
        {
            bool bRV = true;
            
            try
            {
                if (pClientToDisconnect == null)
                {
                    return false;
                }

                // The remote endpoint is read before Close, because a closed client's socket is
                // disposed and can no longer report it.
                EndPoint pRemoteEndPoint = pClientToDisconnect.Client.RemoteEndPoint;
                // Closing makes the reader thread's blocked or next Read fail. That ends its loop
                // and fires ClientConnectionClosed from that thread.
                pClientToDisconnect.Close();
            
                this.EventLogger.logMessage("Client disconnected: " + ((IPEndPoint)pRemoteEndPoint).Address, eMIROLIX_SSLoggingLevel.Normal);
            }
            catch (Exception pSSException)
            {
                bRV = false;
                this.EventLogger.logException(pSSException);
            }

            return bRV;
        }
      #endregion


      #region Private Methods

        /// <summary>
        /// Runs for every property change of this server, including those made by start and stop.
        /// It restarts only for the listen address or port, and only when
        /// AutoRestartOnSettingsChange is on. Example: with auto-restart on, changing ListenPort
        /// from 5000 to 5001 stops the listener on 5000 and starts one on 5001 before the setter
        /// returns.
        /// </summary>
        protected void _handlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.AutoRestartOnSettingsChange)
            {
                return;
            }
        
            bool restartNeeded = false;
            if (e.PropertyName.Equals("ListenIPAddress", StringComparison.CurrentCultureIgnoreCase))
            {
                restartNeeded = true;
            }
            else if (e.PropertyName.Equals("ListenPort", StringComparison.CurrentCultureIgnoreCase))
            {
                restartNeeded = true;
            }
        
            if (restartNeeded == true)
            {
                this.restartServer();
            }
        }

        /// <summary>
        /// Runs on the listener thread until stopServer sets TerminateListenerThread. Any
        /// exception, such as the listener being stopped underneath it, ends the thread after it is
        /// logged.
        /// </summary>
        protected virtual void _listenForClients()
        {
            try
            {
                // startServer has already started the listener.
                while (this.TerminateListenerThread == false)
                {
                    TcpClient pNewClient = null;

                    // Pending is polled instead of blocking in AcceptTcpClient. That way the flag
                    // is checked again between polls, and stopServer's Join can return.
                    if (this.TCPListener.Pending() == true)
                    {
                        pNewClient = this.TCPListener.AcceptTcpClient();

                        // The accepted event fires before the reader thread starts, so the
                        // ClientConnectionAccepted handlers are in place for the client's first data.
                        this.FireClientAccepted(null, pNewClient);

                        Thread pNewClientThread = new Thread(this._handleIncomingClientData);
                        // Background, like the listener, so a connected client never keeps the
                        // process alive on exit.
                        pNewClientThread.IsBackground = true;
                        pNewClientThread.Start(pNewClient);
                    }
                }
            
                // Reset so the flag is false for a later listener thread; startServer also clears
                // it.
                this.TerminateListenerThread = false;
            }
            catch (Exception pSSException)
            {
                this.EventLogger.logException(pSSException);
            }
        }

        /// <summary>
        /// Runs on its own thread for each client, with the TcpClient as its argument. It returns
        /// early, without firing ClientConnectionClosed, when the argument is not a TcpClient.
        /// </summary>
        protected virtual void _handleIncomingClientData(object client)
        {
            try
            {
                TcpClient pTCPClient = client as TcpClient;

                if (pTCPClient == null)
                {
                    return;
                }
            
                NetworkStream pTCPClientStream = pTCPClient.GetStream();
            
                if (pTCPClientStream == null)
                {
                    return;
                }

                int nDataLen = 0;
                while (true)
                {
                    nDataLen = 0;
                    // A new buffer for each read lets handlers keep the array they were given,
                    // because the next read never overwrites it.
                    Byte[] pReadBuffer = new Byte[4096];
                    try
                    {
                        nDataLen = pTCPClientStream.Read(pReadBuffer, 0, 4096);
                    }
                    catch(Exception pSSException)
                    {
                        // Any read failure, such as a reset connection or a client closed by
                        // disconnectClient, ends the loop and falls through to close and report
                        // the client.
                        this.EventLogger.logException(pSSException);
                        break;
                    } 
                    
                    if (nDataLen == 0)
                    {
                      //No data = disconnected client...at least according to MSDN:
                      //http://msdn.microsoft.com/en-us/library/system.net.sockets.networkstream.read.aspx
                        break;
                    }

                    // Each event carries one raw read of up to 4096 bytes, not a whole message; a
                    // message may be split across events or several may share one. A handler
                    // that throws ends this client's loop like a read error.
                    try
                    {
                        this.FireClientDataReceived(pTCPClient, pReadBuffer, nDataLen);
                    }
                    catch (Exception pSSException)
                    {
                        this.EventLogger.logException(pSSException);
                        break;
                    }
                }

                // Close comes before the closed event, so handlers receive a client that is
                // already closed.
                pTCPClient.Close();
                this.FireClientClosed(this, pTCPClient);
            }
            catch (Exception pSSException)
            {
                this.EventLogger.logException(pSSException);
            }
        }

        /// <summary>
        /// Decodes only the first nDataLen bytes, so the unused tail of the buffer is not logged.
        /// This UTF8Encoding does not detect errors, so invalid sequences are replaced instead of
        /// throwing.
        /// </summary>
        private void _handle_ClientDataReceived_Debug(object sender, TcpClient pClient, byte[] pData, int nDataLen)
        {
            try
            {
                UTF8Encoding pEncoder = new UTF8Encoding();
                String sRawData = pEncoder.GetString(pData, 0, nDataLen);
                
                this.EventLogger.logMessage("**Received Raw Data:", eMIROLIX_SSLoggingLevel.Debug);
                this.EventLogger.logMessage(sRawData, eMIROLIX_SSLoggingLevel.Debug);
                
            }
            catch (Exception pSSException)
            {
                this.EventLogger.logException(pSSException);
            }
        }

      #endregion
    }
}
