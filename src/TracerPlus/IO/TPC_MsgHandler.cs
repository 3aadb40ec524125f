/**********************************************************
 * Server side of the sync exchange, one handler for each
 * accepted client. It takes its client's bytes from the
 * socket server's events, cuts them into a header and the
 * message the header announces, processes each message
 * and answers it. MIROLIX_LiveDataSet is the client side.
 **********************************************************/
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;

using MIROLIX.Data;
using MIROLIX.Helpers;
using MIROLIX.IO;
using MIROLIX.Net;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Each instance serves one TcpClient, but it subscribes to the shared socket server's events,
    /// so it ignores events that belong to other clients. Its state for each connection is the
    /// receive buffer, the count of bytes still to skip, the device from the last login and the
    /// sync process in progress.
    /// </summary>
    public class TPC_MsgHandler : ITPC_MsgHandler
    {
        #region Constructors

        /// <summary>
        /// The socket server's event delegates keep this instance reachable, which is why Main can
        /// discard the new object; the subscriptions are removed when this client's connection
        /// closes.
        /// </summary>
        public TPC_MsgHandler(MIROLIX_SocketServer pSocketServer, TcpClient pTcpClient)
        {
            m_pSocketServer = pSocketServer;
            m_pTcpClient = pTcpClient;
            m_pSocketServer.ClientDataReceived += new SocketClientDataReceived(this._handleClientDataReceived);
            m_pSocketServer.ClientConnectionClosed += new SocketClientConnectionClosed(this._handleClientConnectionClosed);
        }

        #endregion

        #region Public Properties

        public MIROLIX_SocketServer SocketServer
        {
            get { return m_pSocketServer; }
        }

        public MIROLIX_EventLogger EventLogger
        {
            get { return m_pSocketServer.EventLogger; }
        }

        /// <summary>
        /// Built lazily, once per handler, and reused for every header, so its pending fields carry
        /// over between reads; NextExpectedMessage clears them before the object is reused.
        /// </summary>
        public TPC_Msg_Header StaticHeaderMessage
        {
            get
            {
                if (m_pStaticHeaderMsg == null)
                {
                    m_pStaticHeaderMsg = new TPC_Msg_Header(this);
                    m_pStaticHeaderMsg.EventLogger = this.EventLogger;
                }
                return m_pStaticHeaderMsg;
            }
        }

        /// <summary>
        /// When nothing is pending, this resets the shared header message and returns it, so the
        /// next bytes are read as a header.
        /// </summary>
        public TPC_Msg_Base NextExpectedMessage
        {
            get
            {
                if (m_pNextExpectedMessage == null)
                {
                    this.StaticHeaderMessage.PendingMsgID = eTPC_MsgID.Unassigned;
                    this.StaticHeaderMessage.PendingMsgType = eTPC_MsgType.Unassigned;
                    this.StaticHeaderMessage.PendingMsgLength = 0;
                    this.StaticHeaderMessage.ResponseMessage = null;
                    m_pNextExpectedMessage = this.StaticHeaderMessage;
                }
                return m_pNextExpectedMessage;
            }
            set { m_pNextExpectedMessage = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Takes the next message from the bytes received so far: exactly the length of the
        /// pending message, loaded and processed. Returns null until enough bytes have arrived.
        /// The body announced by a header that could not be read is passed over.
        /// </summary>
        public TPC_Msg_Base getNextMessageFromStream()
        {
            // Bytes still owed from a skipped body are dropped first. With 40 owed and 25
            // buffered, 25 are removed, 15 stay owed, and the next check returns null.
            int nSkip = Math.Min(m_nBytesToSkip, m_aIncomingData.Count);
            m_aIncomingData.RemoveRange(0, nSkip);
            m_nBytesToSkip -= nSkip;

            TPC_Msg_Base pExpectedMsg = this.NextExpectedMessage;
            // With a 30-byte message expected and 20 bytes buffered, the method returns null, and
            // those 20 bytes wait for the next read.
            if ((m_nBytesToSkip > 0) || (m_aIncomingData.Count < pExpectedMsg.Length))
            {
                return null;
            }

            // Only the message's own bytes are taken; any bytes after them stay buffered for the
            // next pass of the loop in _handleClientDataReceived.
            byte[] data = m_aIncomingData.GetRange(0, pExpectedMsg.Length).ToArray();
            m_aIncomingData.RemoveRange(0, pExpectedMsg.Length);

            pExpectedMsg.load(data, data.Length);
            // The result is kept because _handleDataRecords answers with an error when the records
            // did not process.
            m_bLastMessageProcessed = pExpectedMsg.processMessage();
            if (!m_bLastMessageProcessed && (pExpectedMsg == m_pStaticHeaderMsg))
            {
                // The announced length was already read from the failed header, so its body is
                // skipped rather than parsed as the next header.
                m_nBytesToSkip = m_pStaticHeaderMsg.PendingMsgLength;
            }
            return pExpectedMsg;
        }

        /// <summary>
        /// Sends a message to this handler's client, preceded by its header.
        /// </summary>
        public bool sendData(TPC_Msg_Base pMsgToSend)
        {
            bool bSuccessful = true;
            try
            {
                // A header message skips this branch, so the recursion goes one level deep. If the
                // header fails to send, the body is not sent.
                if (pMsgToSend.MessageType != eTPC_MsgType.Header)
                {
                    bSuccessful = this.sendData(pMsgToSend.createHeaderMessage());
                }

                if (bSuccessful)
                {
                    byte[] pbDataToSend = pMsgToSend.RawStreamData.ToArray();
                    m_pTcpClient.GetStream().Write(pbDataToSend, 0, pbDataToSend.Length);
                    this.SocketServer.FireClientDataSent(m_pTcpClient, pbDataToSend, pbDataToSend.Length);
                }
            }
            catch (Exception pEx)
            {
                // Write failures are logged and returned as false instead of propagating to the
                // receive loop.
                bSuccessful = false;
                this.EventLogger.logException(pEx);
            }
            return bSuccessful;
        }

        #endregion

        #region Private Methods

        private void _handleClientDataReceived(object sender, TcpClient pClient, byte[] pData, int nDataLen)
        {
            // Every handler receives every client's events, so data from other clients is ignored
            // here.
            if (pClient != m_pTcpClient)
            {
                return;
            }
            try
            {
                // Only the first nDataLen bytes are appended, since pData may be longer than the
                // data that was read.
                m_aIncomingData.AddRange(new ArraySegment<byte>(pData, 0, nDataLen));

                TPC_Msg_Base pMsg;
                // One read can carry several messages or only part of one, so the loop drains
                // every complete message and leaves any remainder buffered.
                while ((pMsg = this.getNextMessageFromStream()) != null)
                {
                    this._handleMessage(pMsg);
                }
            }
            catch (Exception pEx)
            {
                this.EventLogger.logException(pEx);
            }
        }

        private void _handleClientConnectionClosed(object sender, TcpClient pClient)
        {
            if (pClient != m_pTcpClient)
            {
                return;
            }
            // Removing with a new delegate works because delegate equality compares the target and
            // the method; after this, the server no longer calls this handler.
            m_pSocketServer.ClientDataReceived -= new SocketClientDataReceived(this._handleClientDataReceived);
            m_pSocketServer.ClientConnectionClosed -= new SocketClientConnectionClosed(this._handleClientConnectionClosed);
            this.EventLogger.logMessage("Client connection closed.", eMIROLIX_SSLoggingLevel.Normal);
        }

        /// <summary>
        /// Sends the reply a message built itself (the error reply to a bad header, the status
        /// reply), then answers the message by its kind.
        /// </summary>
        private void _handleMessage(TPC_Msg_Base pMsg)
        {
            // The message's own reply is sent before the type check, so a header's reply goes out
            // even though headers are neither counted nor dispatched.
            if (pMsg.ResponseMessage != null)
            {
                this.sendData(pMsg.ResponseMessage);
            }
            if (pMsg.MessageType == eTPC_MsgType.Header)
            {
                return;
            }
            // ServerStatus is shared by all handlers, and the lock keeps their increments from
            // interleaving.
            lock (this.SocketServer.ServerStatus)
            {
                this.SocketServer.ServerStatus.MessagesProcessed++;
            }

            // A message of none of the kinds below is counted but gets no further answer.
            if (pMsg is TPC_Msg_LoginRequest)
            {
                this._handleLoginRequest(pMsg as TPC_Msg_LoginRequest);
            }
            else if (pMsg is TPC_Msg_Logout)
            {
                this._handleLogout();
            }
            else if (pMsg is TPC_Msg_SyncRequest)
            {
                this._handleSyncRequest(pMsg as TPC_Msg_SyncRequest);
            }
            else if (pMsg is TPC_Msg_DataRecords)
            {
                this._handleDataRecords(pMsg as TPC_Msg_DataRecords);
            }
            else if (pMsg is TPC_Msg_OK)
            {
                this._handleOK();
            }
            else if (pMsg is TPC_Msg_CommandRequest)
            {
                this._handleCommandRequest(pMsg as TPC_Msg_CommandRequest);
            }
            else if (pMsg is TPC_Msg_RestartServerRequest)
            {
                this.SocketServer.restartServer();
            }
        }

        private void _handleLoginRequest(TPC_Msg_LoginRequest pLogin)
        {
            // The lock guards the shared device list against other handlers. The name match uses
            // ==, which is case-sensitive, and the loop does not break, so with duplicate names
            // the last match is kept.
            lock (this.SocketServer.Devices)
            {
                foreach (MIROLIX_Device_IP pDevice in this.SocketServer.Devices)
                {
                    if (pDevice.Name == pLogin.DeviceID)
                    {
                        m_pDevice = pDevice;
                    }
                }
                if (m_pDevice == null)
                {
                    m_pDevice = new MIROLIX_Device_IP();
                    this.SocketServer.Devices.Add(m_pDevice);
                }
            }
            // The device's host and port come from the socket's remote end point, not from the
            // login message.
            IPEndPoint pRemoteEndPoint = (IPEndPoint)m_pTcpClient.Client.RemoteEndPoint;
            m_pDevice.EventLogger = this.EventLogger;
            m_pDevice.Name = pLogin.DeviceID;
            m_pDevice.DeviceType = pLogin.DeviceModel;
            m_pDevice.HostName = pRemoteEndPoint.Address.ToString();
            m_pDevice.Port = (uint)pRemoteEndPoint.Port;
            m_pDevice.LastLoginResult = "Login approved.";
            m_pDevice.start();

            TPC_Msg_LoginResponse pResponse = new TPC_Msg_LoginResponse(this);
            // Every login is approved; the reply also passes on the server's version and read
            // timeout.
            pResponse.Approved = true;
            pResponse.ServerVersion = this.SocketServer.ServerVersion;
            pResponse.CommTimeout = this.SocketServer.CommReadTimeout;
            pResponse.createMessage();
            this.sendData(pResponse);
            this.EventLogger.logMessage("Device '" + m_pDevice.Name + "' logged in from " + m_pDevice.HostName + ":" + m_pDevice.Port, eMIROLIX_SSLoggingLevel.Normal);
        }

        private void _handleLogout()
        {
            if (m_pDevice != null)
            {
                m_pDevice.stop();
                this.EventLogger.logMessage("Device '" + m_pDevice.Name + "' logged out.", eMIROLIX_SSLoggingLevel.Normal);
            }
            // The client closes its end in turn; the reader thread then sees the end of the
            // stream and closes this one.
            m_pTcpClient.Client.Shutdown(SocketShutdown.Send);
        }

        private void _handleSyncRequest(TPC_Msg_SyncRequest pRequest)
        {
            // The chosen process stays in m_pSyncProcess until _handleOK clears it, and the data
            // records that arrive in between are merged into it.
            m_pSyncProcess = this._getLiveSyncProcess(pRequest.ProcessID);

            // The begin reply announces one process, and the data request that follows asks the
            // client for its records.
            TPC_Msg_BeginSyncResponse pBegin = new TPC_Msg_BeginSyncResponse(this);
            pBegin.ProcessCount = 1;
            pBegin.createMessage();
            this.sendData(pBegin);

            TPC_Msg_DataRequest pDataRequest = new TPC_Msg_DataRequest(this);
            pDataRequest.createMessage();
            this.sendData(pDataRequest);
        }

        /// <summary>
        /// The server's sync process with this ID; made on first use as a live process whose
        /// data sets take the columns that arrive.
        /// </summary>
        private MIROLIX_SyncProcess _getLiveSyncProcess(int nProcessID)
        {
            // Processes are matched by ID, so clients syncing the same ID share one process and
            // its data sets; lock(m_pSyncProcess) in _handleDataRecords keeps their merges from
            // overlapping.
            lock (this.SocketServer.SyncProcesses)
            {
                foreach (MIROLIX_SyncProcess pExisting in this.SocketServer.SyncProcesses)
                {
                    if (pExisting.ProcessID == nProcessID)
                    {
                        return pExisting;
                    }
                }
                MIROLIX_SyncProcess pProcess = new MIROLIX_SyncProcess();
                pProcess.EventLogger = this.EventLogger;
                pProcess.ProcessID = nProcessID;
                pProcess.Name = "Live process " + nProcessID;
                pProcess.IsLiveProcess = true;
                pProcess.LiveSyncProcessDirection = eMIROLIX_LiveSyncProcessDirection.FromPDA;
                // Both data sets start with no columns and gain them from the records that arrive.
                pProcess.DataSet_Source = this._createLiveDataSet(pProcess.Name + " - source", nProcessID);
                pProcess.DataSet_Dest = this._createLiveDataSet(pProcess.Name + " - destination", nProcessID);
                this.SocketServer.SyncProcesses.Add(pProcess);
                return pProcess;
            }
        }

        private MIROLIX_DataSet _createLiveDataSet(string sName, int nProcessID)
        {
            MIROLIX_DataSet pDataSet = new MIROLIX_DataSet();
            pDataSet.Name = sName;
            pDataSet.ProcessId = nProcessID;
            // Options first: the sync process hands its alerts to them.
            pDataSet.Options = new MIROLIX_DataSet_Options();
            return pDataSet;
        }

        /// <summary>
        /// Loads the records into the process's source data set and merges them into its
        /// destination through the process's field mappings; OK when they were read and merged.
        /// </summary>
        private void _handleDataRecords(TPC_Msg_DataRecords pRecords)
        {
            bool bMerged = false;
            // Nothing is merged when the records failed to process or no sync request came first,
            // and the client then gets the error reply.
            if (m_bLastMessageProcessed && (m_pSyncProcess != null))
            {
                lock (m_pSyncProcess)
                {
                    MIROLIX_DataSet pSource = m_pSyncProcess.DataSet_Source;
                    MIROLIX_DataSet pDest = m_pSyncProcess.DataSet_Dest;
                    bool bNewColumns = false;
                    foreach (DataColumn pCol in pRecords.DataRows.Columns)
                    {
                        // The flag accumulates over all columns. For records with columns A and B,
                        // where the destination has only A, column B sets it.
                        bNewColumns |= !pSource.Columns.Contains(pCol.ColumnName) || !pDest.Columns.Contains(pCol.ColumnName);
                        pSource.addField(pCol.ColumnName);
                        pDest.addField(pCol.ColumnName);
                    }
                    // The default mappings are rebuilt only when some column was new to either
                    // set; otherwise the existing mappings are kept.
                    if (bNewColumns)
                    {
                        m_pSyncProcess.createDefaultMappings();
                    }

                    // The source is cleared on every message so it holds only this message's rows,
                    // while the destination accumulates rows across merges.
                    pSource.Clear();
                    foreach (DataRow pRow in pRecords.DataRows.Rows)
                    {
                        DataRow pSourceRow = pSource.NewRow();
                        foreach (DataColumn pCol in pRecords.DataRows.Columns)
                        {
                            // Values are copied by column name because the source's column order,
                            // built up over earlier messages, can differ from this message's
                            // order.
                            pSourceRow[pCol.ColumnName] = pRow[pCol];
                        }
                        pSource.Rows.Add(pSourceRow);
                    }
                    bMerged = pDest.MIROLIX_Merge(pSource, m_pSyncProcess.FieldMappings, 0, -1, eMIROLIX_SortBy.sbNoSort, null, true);
                    this.EventLogger.logMessage("Merged " + pSource.Rows.Count + " row(s) into process " + m_pSyncProcess.ProcessID +
                        " (" + m_pSyncProcess.Name + "); its destination holds " + pDest.Rows.Count + " row(s).", eMIROLIX_SSLoggingLevel.Normal);
                }
            }

            // The merge result alone decides whether the client gets OK or Error.
            if (bMerged)
            {
                TPC_Msg_OK pOk = new TPC_Msg_OK(this);
                pOk.createMessage();
                this.sendData(pOk);
            }
            else
            {
                TPC_Msg_Error pError = new TPC_Msg_Error(this);
                pError.ErrorMessage = "The data records could not be read or merged.";
                pError.createMessage();
                this.sendData(pError);
            }
        }

        /// <summary>
        /// The client's OK after its records ends the sync.
        /// </summary>
        private void _handleOK()
        {
            // An OK that arrives with no sync in progress gets no reply.
            if (m_pSyncProcess == null)
            {
                return;
            }
            TPC_Msg_SyncComplete pComplete = new TPC_Msg_SyncComplete(this);
            pComplete.SyncSuccessful = true;
            pComplete.SyncResultMsg = "Sync complete for process " + m_pSyncProcess.ProcessID + ".";
            pComplete.createMessage();
            this.sendData(pComplete);
            // Cleared so that a later OK does not end the same sync twice.
            m_pSyncProcess = null;
        }

        private void _handleCommandRequest(TPC_Msg_CommandRequest pRequest)
        {
            // ReaderId is the index the device list reply gave the device.
            MIROLIX_Device_IP pDevice = null;
            lock (this.SocketServer.Devices)
            {
                // An out-of-range ID leaves pDevice null; the replies then keep their defaults,
                // and the device status reply reports not running.
                if ((pRequest.ReaderId >= 0) && (pRequest.ReaderId < this.SocketServer.Devices.Count))
                {
                    pDevice = this.SocketServer.Devices[pRequest.ReaderId];
                }
            }

            TPC_Msg_Base pReply = null;
            switch (pRequest.CommandType)
            {
                case eTPC_CommandRequestType.GetDeviceList:
                    {
                        TPC_Msg_CommandResponse_DeviceList pList = new TPC_Msg_CommandResponse_DeviceList(this);
                        lock (this.SocketServer.Devices)
                        {
                            pList.DeviceList.AddRange(this.SocketServer.Devices);
                        }
                        pReply = pList;
                        break;
                    }
                case eTPC_CommandRequestType.GetVersion:
                    {
                        TPC_Msg_CommandResponse_Version pVersion = new TPC_Msg_CommandResponse_Version(this);
                        pVersion.Version = this.SocketServer.ServerVersion;
                        pReply = pVersion;
                        break;
                    }
                case eTPC_CommandRequestType.StartStopDevice:
                    {
                        TPC_Msg_CommandResponse_StartStopDevice pStartStop = new TPC_Msg_CommandResponse_StartStopDevice(this);
                        if (pDevice != null)
                        {
                            // The command toggles the device: a started device is stopped, and a
                            // stopped one is started.
                            pStartStop.Success = pDevice.Started ? pDevice.stop() : pDevice.start();
                        }
                        pReply = pStartStop;
                        break;
                    }
                case eTPC_CommandRequestType.GetDeviceStatus:
                    {
                        TPC_Msg_CommandResponse_DeviceStatus pStatus = new TPC_Msg_CommandResponse_DeviceStatus(this);
                        pStatus.Running = (pDevice != null) && pDevice.Started;
                        pReply = pStatus;
                        break;
                    }
                case eTPC_CommandRequestType.GetDeviceLastLoginMsg:
                    {
                        TPC_Msg_CommandResponse_DeviceLastLoginMsg pLastLogin = new TPC_Msg_CommandResponse_DeviceLastLoginMsg(this);
                        if (pDevice != null)
                        {
                            pLastLogin.Message = pDevice.LastLoginResult;
                        }
                        pReply = pLastLogin;
                        break;
                    }
            }
            // A CommandType outside the five cases leaves pReply null, so nothing is sent.
            if (pReply != null)
            {
                pReply.createMessage();
                this.sendData(pReply);
            }
        }

        #endregion

        #region Private Variables
        private MIROLIX_SocketServer            m_pSocketServer;
        private TcpClient                       m_pTcpClient;
        /// <summary>
        /// Received bytes not yet consumed as messages; partial messages wait here between reads.
        /// </summary>
        private List<byte>                      m_aIncomingData = new List<byte>();
        /// <summary>
        /// Bytes of a failed header's body still to be discarded; they may arrive over several
        /// reads.
        /// </summary>
        private int                             m_nBytesToSkip = 0;
        private bool                            m_bLastMessageProcessed = false;
        private TPC_Msg_Base                    m_pNextExpectedMessage = null;
        private TPC_Msg_Header                  m_pStaticHeaderMsg = null;
        /// <summary>
        /// The device from the last login on this connection; it is kept after logout.
        /// </summary>
        private MIROLIX_Device_IP               m_pDevice = null;
        private MIROLIX_SyncProcess             m_pSyncProcess = null;
        #endregion
    }
}
