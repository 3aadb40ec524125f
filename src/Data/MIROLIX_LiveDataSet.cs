/*
 * Pushes the rows of a DataTable to a sync server on the local machine over TCP as a live-mode
 * client session. A session logs in, sends a sync request, waits for BeginSyncResponse and then
 * RequestData, describes every column as a Text field in a data response, sends the rows in a
 * records message, trades OK messages and waits for SyncComplete. Every outgoing message goes
 * through sendData, which writes the message's header before its body. Every incoming one is read
 * by getNextMessageFromStream, which reads exactly the length of the object held in
 * NextExpectedMessage. The TcpClient, the logged-in flag and the expected-message slot are shared
 * by all these calls, so they are ordered steps of one conversation rather than independent
 * operations.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using MIROLIX.Helpers;
using MIROLIX.TracerPlus.IO;
using MIROLIX.Net;

namespace MIROLIX.Data
{
    /// <summary>
    /// Every message object below is built with this instance passed in as its handler.
    /// </summary>
    public class MIROLIX_LiveDataSet : ITPC_MsgHandler
    {
        #region Public Events

        /// <summary>
        /// Raises MessageReceived for an incoming message; with no subscribers it does nothing.
        /// </summary>
        public void FireMessageReceived(TPC_Msg_Base pIncomingMsg)
        {
            if (MessageReceived != null)
                this.MessageReceived(pIncomingMsg);
        }
        public event ServerMsgReceivedEventHandler MessageReceived;

        #endregion

        #region Public Properties

        /// <summary>
        /// Read timeout in milliseconds, applied to the network stream before every read in
        /// getNextMessageFromStream; with 30000 a reply may take up to 30 seconds before the read
        /// fails and null comes back. Being static, a change affects every instance.
        /// </summary>
        public static int INT_TPCCLIENT_READTIMEOUT = 30000;

        /// <summary>
        /// Table sent by the parameterless sendDataTable overload; the two-argument overload
        /// ignores it and takes its table as a parameter.
        /// </summary>
        public DataTable DataStore
        {
            get { return m_pDataSet; }
            set { m_pDataSet = value; }
        }

		/// <summary>
		/// True only between a login whose response was approved and the next logoutOfTPCServer.
		/// </summary>
		public bool LoggedIn
		{
			get { return m_bLoggedIn; }
		}
		/// <summary>
		/// True while the two-argument sendDataTable runs; LogOutWhenDone reads it to hold off an
		/// immediate logout.
		/// </summary>
		public bool InSend
		{
			get { return m_bInSend; }
		}

        /// <summary>
        /// Outcome text of the last login attempt; every logoutOfTPCServer overwrites it with
        /// "Logged out.".
        /// </summary>
        public string LastLoginResultMessage
        {
            set
            {
                if (value != m_sLastLoginResult)
                {
                    m_sLastLoginResult = value;
                }
            }
            get { return m_sLastLoginResult; }
        }

        public bool LastLoginResult
        {
            set
            {
                if (value != m_bLastLoginResult)
                {
                    m_bLastLoginResult = value;
                }
            }
            get { return m_bLastLoginResult; }
        }

        public bool LogOutWhenDone
        {
            // Ignored entirely while not logged in. Setting true when no send is in progress logs
            // out at once; during a send the flag is only stored, and the two-argument
            // sendDataTable logs out itself after SyncComplete when it is still true.
            set 
            {
                if (!m_bLoggedIn)
                    return;

                m_bLogOutWhenDone = value;
                if (value == true && !this.InSend)
                    logoutOfTPCServer();
            }
            get { return m_bLogOutWhenDone; }
        }

        public MIROLIX_EventLogger EventLogger
        {
            set { m_pEventLogger = value; }
            get { return m_pEventLogger; }
        }
        public MIROLIX_SocketServer SocketServer
        {
            get { return m_pSocketServer; }
        }
        /// <summary>
        /// One header message instance, created on first use and reused for every incoming header.
        /// </summary>
        public TPC_Msg_Header StaticHeaderMessage
        {
            get
            {
                if (m_pStaticHeaderMsg == null)
                {
                    m_pStaticHeaderMsg = new TPC_Msg_Header(this);
                }
                return m_pStaticHeaderMsg;
            }
        }

        public TPC_Msg_Base NextExpectedMessage
        {
            get
            {
                // An empty slot resets the shared header (no pending ID, type or length, no
                // response) and makes it the expected message, so a read with nothing pending
                // starts with a header.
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
            set
            {
                if (value != m_pNextExpectedMessage)
                {
                    m_pNextExpectedMessage = value;
                }
            }
        }
        public TcpClient TCPClient
        {
            set { m_pTcpClient = value; }
            get { return m_pTcpClient; }
        }
        /// <summary>
        /// Write-only; loginToTPCServer connects to this port on 127.0.0.1.
        /// </summary>
        public int Port
        {
            set { m_nPort = value; }
        }
        public int ProfileID
        {
            set { m_nProfileId = value; }
            get { return m_nProfileId; }
        }
        public int ProcessID
        {
            set { m_nProcessId = value; }
            get { return m_nProcessId; }
        }
        public String DeviceID
        {
            set { m_sDeviceId = value; }
            get { return m_sDeviceId; }
        }
        public String DeviceModel
        {
            set { m_sDeviceModel = value; }
            get { return m_sDeviceModel; }
        }

        #endregion

        #region Constructors

        public MIROLIX_LiveDataSet()
        {
            // nothing here
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends DataStore with the same protocol steps as the two-argument overload, but never
        /// logs out on success and does not set InSend. Any unexpected reply or failed step reaches
        /// the catch, which logs out and returns false.
        /// </summary>
        public bool sendDataTable()
        {
            bool bSuccessful = true;
            try
            {
                if (!m_bLoggedIn)
                {
                    if (!loginToTPCServer())
                    {
                        throw new Exception("Login failed");
                    }
                }

                // Clearing the flag never triggers a logout; it only ensures an earlier true value
                // does not linger into this session.
                this.LogOutWhenDone = false;

                // First, send the sync message
                TPC_Msg_SyncRequest pSyncMsg = new TPC_Msg_SyncRequest(this);
                // The sync request carries whatever ProfileID and ProcessID were set on this
                // instance before the call.
                pSyncMsg.ProfileID = this.ProfileID;
                pSyncMsg.ProcessID = this.ProcessID;
                pSyncMsg.createMessage();
                bSuccessful = sendData(pSyncMsg);

                // We should get back a BeginSyncResponse
                TPC_Msg_Base pReceived = null;
                pReceived = getNextMessageFromStream();

                // A null reply (timeout, closed connection or read error) and any other message ID
                // both abort through the catch block.
                if (pReceived == null || pReceived.MessageID != eTPC_MsgID.BeginSyncResponse)
                {
                    // nothing to sync...probably a count of 0
                    throw new Exception("Invalid message while waiting for sync response");
                }

                // Now we need to expect a request for data
                pReceived = getNextMessageFromStream();

                if (pReceived == null || pReceived.MessageID != eTPC_MsgID.RequestData)
                {
                    throw new Exception("Invalid message while waiting for data request");
                }

                // Now we can send the results
                TPC_Msg_DataResponse pResponse = new TPC_Msg_DataResponse(this);
                // Columns are described by position only: ordinal 0 becomes "Field1" with index 1,
                // ordinal 2 becomes "Field3", and every field is declared Text whatever the
                // column's data type.
                foreach (DataColumn p in m_pDataSet.Columns)
                {
                    String sFieldName = String.Format("Field{0}", p.Ordinal + 1);
                    pResponse.addSyncField(sFieldName, p.Ordinal + 1, eMIROLIX_ColExtendedProps_TPDataTypes.Text);
                }
                int nRecordsInTable = m_pDataSet.Rows.Count;

                // RecordsPerMsg equals the row count, so the whole table is announced as one
                // batch; for 250 rows RecordsPerMsg and TotalRecords are both 250.
                pResponse.RecordsPerMsg = m_pDataSet.Rows.Count;
                pResponse.SessionIndex = 0;
                pResponse.RecordCountOnly = false;
                pResponse.TotalRecords = m_pDataSet.Rows.Count;

                pResponse.createMessage();

                int nRecordsSent = 0;

                if (sendData(pResponse))
                {
                    TPC_Msg_DataRecords pDataMsg = new TPC_Msg_DataRecords(this);
                    pDataMsg.RecordsInMessage = pResponse.RecordsPerMsg;
                    pDataMsg.TotalRecords = pResponse.TotalRecords;

                    // Make sure this value is not set up weird
                    if (pDataMsg.RecordsInMessage > pResponse.TotalRecords)
                    {
                        pDataMsg.RecordsInMessage = pResponse.TotalRecords;
                    }

                    // The records message gets a column per source column, by name, and keeps the
                    // source column itself in SyncFields.
                    foreach (DataColumn p in m_pDataSet.Columns)
                    {
                        pDataMsg.DataRows.Columns.Add(p.ColumnName);
                        pDataMsg.SyncFields.Add(p);
                    }

                    // The flush fires when nRecordsSent reaches the row count. With 3 rows it
                    // fires on the third, sends one message holding 3 records and requires OK
                    // back. An empty table sends no records message at all.
                    foreach (DataRow pRow in m_pDataSet.Rows)
                    {
                        if (pRow != null)
                        {
                            pDataMsg.addRow(pRow);
                            ++nRecordsSent;

                            if (nRecordsSent >= nRecordsInTable)
                            {
                                pDataMsg.RecordsInMessage = nRecordsSent;
                                pDataMsg.createMessage();
                                bSuccessful = sendData(pDataMsg);
                                if (bSuccessful)
                                {
                                    pReceived = getNextMessageFromStream();
                                    // make sure we get an OK
                                    bSuccessful = (pReceived != null && pReceived.MessageID == eTPC_MsgID.OK);
                                }

                                if (!bSuccessful)
                                    break;

                                // Clear things for the next batch
                                nRecordsSent = 0;
                                // After a full flush this leaves zero rows, so the remaining-rows
                                // block below is skipped; clearing RawStreamData forces
                                // createMessage to rebuild the bytes for any later batch.
                                pDataMsg.DataRows.Clear();
                                pDataMsg.RawStreamData = null;
                            }
                        }
                    }

                    // take care of remaining bits
                    if (bSuccessful && pDataMsg.DataRows.Rows.Count > 0)
                    {
                        // Reached only when rows were added after the last flush. Here
                        // SyncComplete is accepted as well as OK, and an OK is sent back whichever
                        // of them arrived.
                        pDataMsg.RecordsInMessage = pDataMsg.DataRows.Rows.Count;
                        pDataMsg.createMessage();
                        bSuccessful = sendData(pDataMsg);

                        if (bSuccessful)
                        {
                            pReceived = getNextMessageFromStream();
                            // make sure we get an OK
                            bSuccessful = (pReceived != null && (pReceived.MessageID == eTPC_MsgID.OK || pReceived.MessageID == eTPC_MsgID.SyncComplete));

                            TPC_Msg_OK pOkMsg = new TPC_Msg_OK(this);
                            pOkMsg.createMessage();
                            sendData(pOkMsg);
                        }
                    }

                    // We need to expect a SyncComplete
                    if (bSuccessful)
                    {
                        // The closing OK's send result is not checked; only the SyncComplete reply
                        // decides success.
                        TPC_Msg_OK pOkMsg = new TPC_Msg_OK(this);
                        pOkMsg.createMessage();
                        sendData(pOkMsg);

                        pReceived = getNextMessageFromStream();
                        if (pReceived == null || pReceived.MessageID != eTPC_MsgID.SyncComplete)
                        {
                            throw new Exception("Invalid message while waiting for sync complete");
                        }
                    }
                }
                else
                {
                    throw new Exception("Failed sending the data response.");
                }
            }
            catch (Exception pEx)
            {
                // Logging out closes and drops the TcpClient, so the next call logs in again on a
                // fresh connection.
                logoutOfTPCServer();
                EventLogger.logException(pEx);
                bSuccessful = false;
            }
            return bSuccessful;
        }

        /// <summary>
        /// Sends pTableToSend in one sync session, logging in first when needed and recording that
        /// login's outcome in LastLoginResult and LastLoginResultMessage. Returns true only when
        /// the records were answered with OK and the closing OK with SyncComplete; a thrown step
        /// reaches the catch, which logs out, logs the exception and returns false.
        /// </summary>
        public bool sendDataTable(DataTable pTableToSend, bool bLogoutWhenDone)
        {
            bool bSuccessful = true;
			try
			{
				// Set before LogOutWhenDone is assigned, so a true value is stored instead of
				// logging out mid-exchange; finally clears it on every exit, including the early
				// return below.
				m_bInSend = true;

				if (!m_bLoggedIn)
				{
					if (!loginToTPCServer())
					{
                        // The login outcome is written only when a login was attempted; an
                        // existing session keeps the previous values.
                        LastLoginResult = false;
                        LastLoginResultMessage = "Failed, check registration and log for details.";
						throw new Exception("Login failed");
					}
                    LastLoginResult = true;
                    LastLoginResultMessage = "Successfully logged in.";
				}

				// Assigned after login because the setter ignores values while logged out.
				this.LogOutWhenDone = bLogoutWhenDone;

				// First, send the sync message
				TPC_Msg_SyncRequest pSyncMsg = new TPC_Msg_SyncRequest(this);
				pSyncMsg.ProfileID = this.ProfileID;
				pSyncMsg.ProcessID = this.ProcessID;
				pSyncMsg.createMessage();
				bSuccessful = sendData(pSyncMsg);
                // Unlike the parameterless overload, a failed sync request send aborts here.
                if (!bSuccessful)
                    throw new Exception("Failed sending the sync request. Profile: " + this.ProfileID.ToString() + ", Process: " + this.ProcessID.ToString());

				// We should get back a BeginSyncResponse
				TPC_Msg_Base pReceived = null;
				pReceived = getNextMessageFromStream();

				// The received ID, or "(none)" for a null reply, goes into the exception text so
				// the log shows what arrived instead.
				if (pReceived == null || pReceived.MessageID != eTPC_MsgID.BeginSyncResponse)
				{
                    String sReceivedMsgID = "(none)";
                    if (pReceived != null)
                        sReceivedMsgID = pReceived.MessageID.ToString();
					// nothing to sync...probably a count of 0
					throw new Exception("Invalid message while waiting for sync response. Received Message ID: " +
                        sReceivedMsgID);
				}

				// Now we need to expect a request for data
				pReceived = getNextMessageFromStream();

				if (pReceived == null || pReceived.MessageID != eTPC_MsgID.RequestData)
				{
                    // Possibly the tablet no longer requires registration
                    if (pReceived != null && pReceived.MessageID == eTPC_MsgID.SyncComplete)
                    {
                        // Logged out first, so the reason below is not replaced by "Logged out.".
                        logoutOfTPCServer();
                        // Returning directly bypasses the catch, so this case writes no exception
                        // to the log.
                        LastLoginResult = false;
                        LastLoginResultMessage = "Failed, check registration and log for details (2).";
                        m_bInSend = false;
                        return false;
                    }

                    String sReceivedMsgID = "(none)";
                    if (pReceived != null)
                        sReceivedMsgID = pReceived.MessageID.ToString();
					throw new Exception("Invalid message while waiting for data request. Received Message ID: " +
                        sReceivedMsgID);
				}

				// Now we can send the results
				TPC_Msg_DataResponse pResponse = new TPC_Msg_DataResponse(this);
                // Same position-based Text field list as the parameterless overload.
                foreach (DataColumn pDataCol in pTableToSend.Columns)
                {
                    String sFieldName = String.Format("Field{0}", pDataCol.Ordinal + 1);
                    pResponse.addSyncField(sFieldName, pDataCol.Ordinal + 1, eMIROLIX_ColExtendedProps_TPDataTypes.Text);
                }
				int nRecordsInTable = pTableToSend.Rows.Count;
				
				pResponse.RecordsPerMsg = pTableToSend.Rows.Count;
				pResponse.SessionIndex = 0;
				pResponse.RecordCountOnly = false;
				pResponse.TotalRecords = pTableToSend.Rows.Count;

				pResponse.createMessage();

				int nRecordsSent = 0;

				if (sendData(pResponse))
				{
					TPC_Msg_DataRecords pDataMsg = new TPC_Msg_DataRecords(this);
					pDataMsg.RecordsInMessage = pResponse.RecordsPerMsg;
					pDataMsg.TotalRecords = pResponse.TotalRecords;

					// Make sure this value is not set up weird
					if (pDataMsg.RecordsInMessage > pResponse.TotalRecords)
					{
						pDataMsg.RecordsInMessage = pResponse.TotalRecords;
					}

					foreach (DataColumn pDataCol in pTableToSend.Columns)
					{
						pDataMsg.DataRows.Columns.Add(pDataCol.ColumnName);
						pDataMsg.SyncFields.Add(pDataCol);
					}
					
					foreach (DataRow pRow in pTableToSend.Rows)
					{
						if (pRow != null)
						{
							pDataMsg.addRow(pRow);
							++nRecordsSent;

							// As in the other overload, the batch size equals the row count, so
							// all rows go in one records message that must be answered with OK; a
							// failed send or other reply breaks out with bSuccessful false and
							// skips the closing steps.
							if (nRecordsSent >= nRecordsInTable)
							{
                                pDataMsg.RecordsInMessage = nRecordsSent;
								pDataMsg.createMessage();
								bSuccessful = sendData(pDataMsg);
                                if (bSuccessful)
                                {
                                    pReceived = getNextMessageFromStream();
                                    // make sure we get an OK
                                    bSuccessful = (pReceived != null && pReceived.MessageID == eTPC_MsgID.OK);
                                }

                                if (!bSuccessful)
                                    break;

								// Clear things for the next batch
								nRecordsSent = 0;
								pDataMsg.DataRows.Clear();
								pDataMsg.RawStreamData = null;
							}
						}
					}

					if (bSuccessful)
					{
						// Send an OK when we're done sending records
						TPC_Msg_OK pOkMsg = new TPC_Msg_OK(this);
						pOkMsg.createMessage();
						// The send result is not checked; success now rests on the SyncComplete
						// reply.
						sendData(pOkMsg);

						// We need to expect a SyncComplete
						pReceived = getNextMessageFromStream();
						if (pReceived == null || pReceived.MessageID != eTPC_MsgID.SyncComplete)
						{
							throw new Exception("Invalid message while waiting for sync complete");
						}

						// The getter returns the value passed in; the setter deferred the logout
						// because InSend was true at that point.
						if (LogOutWhenDone == true)
						{
							logoutOfTPCServer();
						}
					}
				}
				else
				{
					throw new Exception("Failed sending the data response.");
				}
			}
			catch (Exception pEx)
			{
				// Logging out also sets LastLoginResultMessage to "Logged out.", replacing a login
				// failure message written earlier in this call.
				logoutOfTPCServer();
				EventLogger.logException(pEx);
				bSuccessful = false;
				m_bInSend = false;
            }
			finally
			{
				m_bInSend = false;
			}

            return bSuccessful;
        }

		/// <summary>
		/// Reads one message sized and typed by NextExpectedMessage, loads the bytes into that
		/// object and lets it process them. When the processed message is a header, it calls itself
		/// once more to read the following message and returns that one instead. Returns null when
		/// there is no connected client, nothing arrived, the read threw or processing threw; a
		/// message whose processMessage returned false is still returned.
		/// </summary>
		public TPC_Msg_Base getNextMessageFromStream()
		{
			// This will Get the next message from the stream based
			// on our current expectation of what the next message should be.
			TPC_Msg_Base pExpectedMsg = this.NextExpectedMessage;
			try
			{
				TcpClient pClient = m_pTcpClient;

				if (pClient == null)
					return null;

				if (!pClient.Connected)
					return null;

				NetworkStream pStream = pClient.GetStream();
				if (pStream == null)
					return null;

				pStream.ReadTimeout = INT_TPCCLIENT_READTIMEOUT;

				int nBytesToRead = 4096;	// a default of 4 K
				if (pExpectedMsg != null)
				{
					// Reading exactly the expected Length keeps the stream aligned on message
					// boundaries: no byte of the next message is consumed.
					nBytesToRead = pExpectedMsg.Length;
				}

				int nBytesRead = 0;
				int nTotalBytesRead = 0;

				int nRemainingBytes = nBytesToRead;

				byte[] data = new byte[nBytesToRead];

				// Loop to receive all the data sent by the client 
				// The server could send a packet of 4096, but the clients
				// read() command may not return that in the read callback.
				// This loop will continue to recall the client read until
				// we have all the bytes for a full message.  By manipulating
				// the buffer array position on a the second param, we can have 
				// the read call append bytes into the byte array.
				try
				{
					while (nRemainingBytes > 0)
					{
						if (!pClient.Connected)
							break;

						// The offset argument appends: with Length 100, a first read of 60 leaves
						// 40 to request at offset 60.
						nBytesRead = pStream.Read(data, nTotalBytesRead, nRemainingBytes);
						nTotalBytesRead += nBytesRead;
						
                        // Disconnected client
                        if (nBytesRead == 0)
                            break;

						nRemainingBytes = nBytesToRead - nTotalBytesRead;
					}
				}
				catch (Exception)
				{
					// A timeout or socket error yields null rather than a partial message.
					return null;
				}

				// Fewer bytes than expected, after a disconnect, are still passed on to load with
				// their actual count.
				if (nTotalBytesRead == 0)
					return null;

				bool bSuccessful = false;
				if (pExpectedMsg != null)
				{
					pExpectedMsg.load(data, nTotalBytesRead);

					bSuccessful = pExpectedMsg.processMessage();
					if (bSuccessful)
					{
						// For a header, the recursive call reads whatever NextExpectedMessage
						// holds by then, which decides the body's type and length.
						if (pExpectedMsg.MessageType == eTPC_MsgType.Header)
						{
							// overkill, but kinda elegant:
							pExpectedMsg = this.getNextMessageFromStream();
						}
					}
				}
			}
			catch (Exception pEx)
			{
				this.EventLogger.logException(pEx);
				pExpectedMsg = null;
			}
			return pExpectedMsg;
		}

        /// <summary>
        /// Opens a new TcpClient to the loopback address on the configured port and sends a
        /// live-mode login built from fixed device values plus DeviceModel and DeviceID. Succeeds
        /// only when the reply is an approved login response; a reply of another type fails the
        /// cast, which the catch logs and turns into false.
        /// </summary>
        public bool loginToTPCServer()
        {
            try
            {
                m_pTcpClient = new TcpClient();
                // Receive timeout in milliseconds for the new socket; reads in
                // getNextMessageFromStream set their own timeout on the stream first.
                m_pTcpClient.ReceiveTimeout = 10; // in ms
                m_pTcpClient.Connect(IPAddress.Parse("127.0.0.1"), m_nPort);

                TPC_Msg_LoginRequest pLogin = new TPC_Msg_LoginRequest(this);
                pLogin.DeviceManuf = "Symbol";
                pLogin.DeviceModel = m_sDeviceModel;
                pLogin.DeviceID = this.DeviceID;
                pLogin.DeviceScreenHeight = 0;
                pLogin.DeviceScreenWidth = 0;
                pLogin.DeviceRegistrationCode = "---";
                pLogin.KeepAliveRequest = true;
                pLogin.LiveMode = true;

                pLogin.createMessage();
                bool bSuccessful = sendData(pLogin);
                if (bSuccessful)
                {
                    TPC_Msg_LoginResponse pLoginResponse = (TPC_Msg_LoginResponse)this.getNextMessageFromStream();
                    if (pLoginResponse != null && pLoginResponse.Approved)
                    {
                        m_bLoggedIn = true;
                        return true;
                    }
                }
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Sends a logout message and closes the socket and the client. The finally block repeats
        /// the close so a throw still leaves no client behind, clears the logged-in flag and sets
        /// LastLoginResultMessage. Returns false only when an exception was caught; with no client
        /// the logout send simply fails inside sendData.
        /// </summary>
        public bool logoutOfTPCServer()
        {
            try
            {
                TPC_Msg_Logout pLogout = new TPC_Msg_Logout(this);
                
                pLogout.createMessage();
                sendData(pLogout);

                if (m_pTcpClient != null)
                {
                    m_pTcpClient.Client.Close();
                    m_pTcpClient.Close();
                    m_pTcpClient = null;
                }
                m_bLoggedIn = false;
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
                return false;
            }
            finally
            {
                if (m_pTcpClient != null)
                {
                    m_pTcpClient.Client.Close();
                    m_pTcpClient.Close();
                    m_pTcpClient = null;
                }

                LastLoginResultMessage = "Logged out.";

                m_bLoggedIn = false;
            }
            return true;
        }

        /// <summary>
        /// Non-header messages recurse once to send their header; that call sees a Header type and
        /// goes straight to writing. The body is written only after the header write succeeded.
        /// </summary>
        public bool sendData(TPC_Msg_Base pMsgToSend)
        {
            bool bSuccessful = true;
            try
            {
                // Look for a header message...if the message is not a header message, then
                // the user intended to use "createHeaderMessage()" first to mark the 
                // current embedded message as pending.  We can just build the header right now and send it
                // off all in one call, or the client programmer can build it and call it manually and
                // then call this routine specifying a header.
                if (pMsgToSend.MessageType != eTPC_MsgType.Header)
                {
                    // Send the header message first...it will store the embedded message as pending
                    bSuccessful = this.sendData(pMsgToSend.createHeaderMessage());
                }

                if (bSuccessful)
                {
                    // Send the actual message next
                    bSuccessful = this._sendData(pMsgToSend.RawStreamData.ToArray());
                }
            }
            catch (Exception pEx)
            {
                bSuccessful = false;
                EventLogger.logException(pEx);
            }
            return bSuccessful;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Writes the whole buffer to the connection's stream and flushes; false when there is no
        /// buffer or client, or when the write throws (logged).
        /// </summary>
        private bool _sendData(byte[] pbDataToSend)
        {
            bool bSuccessful = false;
            try
            {
                if (pbDataToSend == null)
                    return false;

                if (m_pTcpClient == null)
                    return false;

                NetworkStream pStream = m_pTcpClient.GetStream();
                if (pStream == null)
                    return false;

                pStream.Write(pbDataToSend, 0, pbDataToSend.Length);
                pStream.Flush();
                bSuccessful = true;
            }
            catch (Exception pEx)
            {
                EventLogger.logException(pEx);
                bSuccessful = false;
            }
            return bSuccessful;
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Current connection: created by loginToTPCServer, dropped by logoutOfTPCServer, used for
        /// both sending and receiving.
        /// </summary>
        private TcpClient					    m_pTcpClient;
        private MIROLIX_SocketServer                m_pSocketServer;
        protected MIROLIX_EventLogger               m_pEventLogger;
        private int                             m_nProfileId;
        private int                             m_nProcessId;
        private String                          m_sDeviceId;
        private String                          m_sDeviceModel;
		private bool							m_bLoggedIn = false;
        private bool							m_bInSend = false;
        private bool                            m_bLogOutWhenDone = false;
        private int							    m_nPort = MIROLIX_SyncServer.INT_DEFAULT_PORT;
        private bool                            m_bLastLoginResult = false;
        private String                          m_sLastLoginResult = "";


        private DataTable                       m_pDataSet;

        private Thread                          m_pResponseThread;

        /// <summary>
        /// Message the next read will fill; when null, the getter substitutes the reset shared
        /// header.
        /// </summary>
        private TPC_Msg_Base                    m_pNextExpectedMessage = null;
        private TPC_Msg_Header                  m_pStaticHeaderMsg = null;
        #endregion

    }     //close public MIROLIX_LiveDataSet
}         //close namespace
